// Stand-in for the JSON library's JSONObject class, written from the app's calls: new JSONObject(text), IsNull,
// list, GetField, str and ToString. str of a string value is its text as it stands between the quotes, escapes left in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public class JSONObject
{
	enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	Type type = Type.NULL;
	List<string> keys;
	public List<JSONObject> list;
	public string str;

	JSONObject() { }

	// Empty or malformed text gives a null object.
	public JSONObject(string text)
	{
		try
		{
			int i = 0;
			JSONObject o = Leer(text, ref i);
			type = o.type;
			list = o.list;
			keys = o.keys;
			str = o.str;
		}
		catch (Exception)
		{
			type = Type.NULL;
		}
	}

	public bool IsNull { get { return type == Type.NULL; } }

	public JSONObject GetField(string name)
	{
		int i = keys == null ? -1 : keys.IndexOf(name);
		return i < 0 ? null : list[i];
	}

	public override string ToString()
	{
		switch (type)
		{
			case Type.NULL: return "null";
			case Type.STRING: return "\"" + str + "\"";
			case Type.ARRAY: return "[" + string.Join(",", list) + "]";
			case Type.OBJECT: return "{" + string.Join(",", keys.Select((k, i) => "\"" + k + "\":" + list[i])) + "}";
			default: return str;
		}
	}

	static JSONObject Leer(string s, ref int i)
	{
		var o = new JSONObject();
		Blancos(s, ref i);
		if (i >= s.Length) return o;
		char c = s[i];
		if (c == '{' || c == '[')
		{
			char cierre = c == '{' ? '}' : ']';
			o.type = c == '{' ? Type.OBJECT : Type.ARRAY;
			o.list = new List<JSONObject>();
			o.keys = c == '{' ? new List<string>() : null;
			i++;
			Blancos(s, ref i);
			if (s[i] == cierre) { i++; return o; }
			while (true)
			{
				if (o.keys != null)
				{
					Blancos(s, ref i);
					o.keys.Add(Cadena(s, ref i));
					Blancos(s, ref i);
					if (s[i++] != ':') throw new FormatException();
				}
				o.list.Add(Leer(s, ref i));
				Blancos(s, ref i);
				char sigue = s[i++];
				if (sigue == cierre) return o;
				if (sigue != ',') throw new FormatException();
			}
		}
		if (c == '"')
		{
			o.type = Type.STRING;
			o.str = Cadena(s, ref i);
			return o;
		}
		int inicio = i;
		while (i < s.Length && ",]} \t\r\n".IndexOf(s[i]) < 0) i++;
		string literal = s.Substring(inicio, i - inicio);
		if (literal == "null") return o;
		if (literal != "true" && literal != "false") double.Parse(literal, CultureInfo.InvariantCulture);
		o.type = literal == "true" || literal == "false" ? Type.BOOL : Type.NUMBER;
		o.str = literal;
		return o;
	}

	static string Cadena(string s, ref int i)
	{
		if (s[i] != '"') throw new FormatException();
		int inicio = ++i;
		while (s[i] != '"') i += s[i] == '\\' ? 2 : 1;
		return s.Substring(inicio, i++ - inicio);
	}

	static void Blancos(string s, ref int i)
	{
		while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
	}
}
