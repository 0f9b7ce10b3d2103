/*
 * Builds one test's world and takes it down again. The constructor starts the service in a
 * temporary folder and sends Console output into a log; Abrir starts the app in that same folder,
 * Hacer and Tienda act as the person and the store, and the getters read the screen and the log.
 * Parallel runs are off for the assembly because the console redirection, reachability and
 * EngineLoop are process-wide.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The service replacement on a free port with a temporary database, and the app in the player against it.
public sealed class Escenario : IDisposable
{
	static readonly HttpClient http = new HttpClient();
	readonly TextWriter consola = Console.Out;
	readonly StringWriter log = new StringWriter();
	public readonly Servicio servicio;
	public readonly string carpeta = Directory.CreateTempSubdirectory().FullName;
	public readonly string url;
	public Jugador app;

	public Escenario()
	{
		// Port 0 makes the system choose a free port, which is released at once so the service can
		// bind it.
		var libre = new TcpListener(IPAddress.Loopback, 0);
		libre.Start();
		int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
		libre.Stop();
		url = "http://127.0.0.1:" + puerto + "/";
		File.WriteAllBytes(Path.Combine(carpeta, "img.png"), Convert.FromHexString("89504E470D0A1A0A0000000D4948445200000002000000030806000000"));
		servicio = new Servicio(puerto, Path.Combine(carpeta, "datos.db"), carpeta);
		Console.SetOut(log);
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
	}

	public void Abrir() { app = new Jugador(url, carpeta); }

	public void Hacer(params string[] lineas)
	{
		// Ejecutar answers an empty string on success, and "? line" for an unknown command or for
		// a path with no matching button or field, so such a step fails here.
		foreach (string l in lineas) Assert.Equal("", app.Ejecutar(l));
	}

	// What the store does through the same service.
	public string Tienda(string metodo, string res, string param)
	{
		return http.GetStringAsync(url + "svc/clienteVIP/?method=" + metodo + "&res=" + res + "&param=" + Uri.EscapeDataString(param)).Result;
	}

	public void Miembro(string email = "ana@x.com", string telefono = "5551234")
	{
		Tienda("post", "appuser", "{\"email\":\"" + email + "\",\"nombre\":\"Ana\",\"password\":\"clave\",\"telefono\":\"" + telefono + "\",\"genero\":\"0\",\"fechaNac\":\"1990-5-7\"}");
	}

	public void Entrar(string usuario, string clave)
	{
		Hacer("type pnlLogin/inpCorreoTelefono " + usuario, "type pnlLogin/inpPassword " + clave, "tap pnlLogin/btnIngresar");
	}

	public string Mensaje
	{
		get
		{
			GameObject padre = Camera.main.GetComponent<manager>().padreMsj;
			// Null when the message parent is hidden; otherwise exactly one child must be active,
			// or Single throws.
			return padre.activeSelf ? padre.transform.Cast<Transform>().Single(t => t.gameObject.activeSelf).Find("Texto").GetComponent<Text>().text : null;
		}
	}

	public string Panel { get { return Camera.main.GetComponent<listaViews>().referencias.Single(r => r.vista.activeSelf).paneles.ToString(); } }

	public string Texto(string ruta) { return Jugador.Buscar(ruta)?.GetComponent<Text>().text; }

	public string Log { get { return log.ToString(); } }

	// The code that the mail would carry, as the app logged it.
	public string[] Codigo { get { return Regex.Matches(Log, @"codigo: (\d)-(\d)(\d)(\d)(\d)").Last().Groups.Values.Skip(1).Select(g => g.Value).ToArray(); } }

	public void Dispose()
	{
		Console.SetOut(consola);
		servicio.Detener();
		try { Directory.Delete(carpeta, true); } catch (IOException) { }
	}
}
