// Stand-in for the app's web service (svc/clienteVIP): a small working replacement that keeps the data in SQLite and
// answers method=get|put|post&res=TABLE&param=JSON as the app's scripts ask; any other path is a file of a folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

public class Servicio
{
	readonly HttpListener http = new HttpListener();
	readonly SqliteConnection db;
	readonly string carpeta;

	public Servicio(int puerto, string baseDatos, string carpeta)
	{
		this.carpeta = carpeta;
		db = new SqliteConnection("Data Source=" + baseDatos);
		db.Open();
		using (var esquema = new StreamReader(typeof(Servicio).Assembly.GetManifestResourceStream("schema.sql")))
			Comando(esquema.ReadToEnd()).ExecuteNonQuery();
		http.Prefixes.Add("http://127.0.0.1:" + puerto + "/");
		http.Start();
		new Thread(Escuchar) { IsBackground = true }.Start();
	}

	public void Detener()
	{
		http.Close();
	}

	void Escuchar()
	{
		while (true)
		{
			HttpListenerContext c;
			try { c = http.GetContext(); }
			catch (Exception) { db.Close(); return; }
			try { Atender(c); }
			catch (Exception e) { Responder(c, 500, e.Message); }
		}
	}

	void Atender(HttpListenerContext c)
	{
		string[] url = c.Request.RawUrl.Split('?', 2);
		if (url[0].TrimEnd('/') != "/svc/clienteVIP")
		{
			string archivo = Path.Combine(carpeta, Uri.UnescapeDataString(url[0]).TrimStart('/'));
			if (!File.Exists(archivo)) { Responder(c, 404, "No existe"); return; }
			c.Response.OutputStream.Write(File.ReadAllBytes(archivo));
			c.Response.Close();
			return;
		}
		// A key given twice takes its last value; "+" reads as a space.
		var q = new Dictionary<string, string>();
		foreach (string par in (url.Length > 1 ? url[1] : "").Split('&'))
		{
			string[] kv = par.Split('=', 2);
			if (kv.Length == 2) q[Uri.UnescapeDataString(kv[0].Replace('+', ' '))] = Uri.UnescapeDataString(kv[1].Replace('+', ' '));
		}
		string metodo = q.GetValueOrDefault("method"), tabla = q.GetValueOrDefault("res");
		try
		{
			Responder(c, 200, metodo == "get" ? Get(tabla, q.GetValueOrDefault("param")) : metodo == "put" ? Put(tabla, q["param"]) : Post(tabla, q["param"]));
		}
		catch (Exception e)
		{
			if (metodo == "get") Responder(c, 500, e.Message);
			else Responder(c, 200, "{\"id\":0}");
		}
	}

	// Keys that begin with @ are SQL that the app gives; every other key is a column with its value.
	static Dictionary<string, string> Leer(string param)
	{
		var campos = new Dictionary<string, string>();
		if (!string.IsNullOrEmpty(param))
			foreach (JsonProperty p in JsonDocument.Parse(param).RootElement.EnumerateObject())
				campos[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.ValueKind == JsonValueKind.Null ? null : p.Value.GetRawText();
		return campos;
	}

	SqliteCommand Comando(string sql, IEnumerable<string> valores = null)
	{
		SqliteCommand cmd = db.CreateCommand();
		cmd.CommandText = sql;
		int i = 0;
		foreach (string v in valores ?? Enumerable.Empty<string>()) cmd.Parameters.AddWithValue("$p" + i++, (object)v ?? DBNull.Value);
		return cmd;
	}

	static string Columna(string nombre)
	{
		return "\"" + nombre.Replace("\"", "\"\"") + "\"";
	}

	string Get(string tabla, string param)
	{
		var campos = Leer(param);
		var columnas = campos.Where(p => !p.Key.StartsWith("@")).ToList();
		var condiciones = columnas.Select((p, i) => Columna(p.Key) + " = $p" + i).ToList();
		if (campos.ContainsKey("@where")) condiciones.Insert(0, "(" + campos["@where"] + ")");
		string sql = "SELECT * FROM " + Columna(tabla)
			+ (condiciones.Count > 0 ? " WHERE " + string.Join(" AND ", condiciones) : "")
			+ (campos.ContainsKey("@order") ? " ORDER BY " + campos["@order"] : "")
			+ (campos.ContainsKey("@limit") ? " LIMIT " + campos["@limit"] : "");
		var filas = new List<string>();
		using (SqliteDataReader r = Comando(sql, columnas.Select(p => p.Value)).ExecuteReader())
			while (r.Read())
				filas.Add("{" + string.Join(",", Enumerable.Range(0, r.FieldCount).Select(i =>
					Texto(r.GetName(i)) + ":" + Texto(r.IsDBNull(i) ? null : Convert.ToString(r.GetValue(i), CultureInfo.InvariantCulture)))) + "}");
		return "[" + string.Join(",", filas) + "]";
	}

	string Put(string tabla, string param)
	{
		var campos = Leer(param);
		var columnas = Valores(tabla, campos);
		string sql = "UPDATE " + Columna(tabla) + " SET " + string.Join(", ", columnas.Select((p, i) => Columna(p.Key) + " = $p" + i))
			+ (campos.ContainsKey("@where") ? " WHERE " + campos["@where"] : "");
		return Comando(sql, columnas.Select(p => p.Value)).ExecuteNonQuery() > 0 ? "[]" : "null";
	}

	string Post(string tabla, string param)
	{
		var columnas = Valores(tabla, Leer(param));
		string sql = "INSERT INTO " + Columna(tabla) + " (" + string.Join(", ", columnas.Select(p => Columna(p.Key)))
			+ ") VALUES (" + string.Join(", ", columnas.Select((p, i) => "$p" + i)) + "); SELECT last_insert_rowid();";
		return "{\"id\":" + Comando(sql, columnas.Select(p => p.Value)).ExecuteScalar() + "}";
	}

	// The columns to write; a numeric column given an empty string stores 0.
	List<KeyValuePair<string, string>> Valores(string tabla, Dictionary<string, string> campos)
	{
		var numericas = new HashSet<string>();
		using (SqliteDataReader r = Comando("SELECT name FROM pragma_table_info($p0) WHERE type IN ('INTEGER', 'REAL', 'NUMERIC')", new[] { tabla }).ExecuteReader())
			while (r.Read()) numericas.Add(r.GetString(0));
		return campos.Where(p => !p.Key.StartsWith("@"))
			.Select(p => new KeyValuePair<string, string>(p.Key, p.Value == "" && numericas.Contains(p.Key) ? "0" : p.Value)).ToList();
	}

	// Strings as the service wrote them: slashes and letters past ASCII escaped.
	static string Texto(string s)
	{
		if (s == null) return "null";
		var b = new StringBuilder("\"");
		foreach (char ch in s)
			b.Append(ch == '"' || ch == '\\' || ch == '/' ? "\\" + ch : ch < 32 || ch > 126 ? "\\u" + ((int)ch).ToString("x4") : ch.ToString());
		return b.Append('"').ToString();
	}

	static void Responder(HttpListenerContext c, int estado, string texto)
	{
		c.Response.StatusCode = estado;
		if (estado != 200) c.Response.StatusDescription = Regex.Replace(texto, "[^\\x20-\\x7e]", " ");
		c.Response.ContentType = "application/json; charset=utf-8";
		c.Response.OutputStream.Write(Encoding.UTF8.GetBytes(texto));
		c.Response.Close();
	}

	static void Main(string[] args)
	{
		if (args.Length < 2)
		{
			Console.WriteLine("uso: server PUERTO BASE.db [CARPETA]");
			return;
		}
		new Servicio(int.Parse(args[0]), args[1], args.Length > 2 ? args[2] : ".");
		Console.WriteLine("Servicio en http://127.0.0.1:" + args[0] + "/svc/clienteVIP/");
		Thread.Sleep(Timeout.Infinite);
	}
}
