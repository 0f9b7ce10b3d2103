// Stand-in for the engine's player on a phone: builds the app's scene with its start (inicio.crearEscena) and runs
// frames, about 30 a second, until Application.Quit or the end of its input. Lines on standard input are the person's
// taps and typing: type PATH TEXT, tap PATH, wait SECONDS, screen.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class Jugador
{
	const float cuadro = 1 / 30f;

	// The app talks to the service given, never to the address written in manager.cs.
	public Jugador(string servicio, string carpeta)
	{
		EngineLoop.NewScene();
		manager.domine = servicio;
		Application.persistentDataPath = carpeta;
		inicio.crearEscena();
		Esperar();
	}

	public string Ejecutar(string linea)
	{
		string[] p = linea.Trim().Split(' ', 3);
		if (p[0] == "screen") return Pantalla();
		GameObject go = p[0] != "wait" && p.Length > 1 ? Buscar(p[1]) : null;
		if (p[0] == "wait")
			for (float t = 0; t < float.Parse(p[1], CultureInfo.InvariantCulture); t += cuadro) EngineLoop.Step(cuadro);
		else if (p[0] == "type" && go?.GetComponent<InputField>() != null) go.GetComponent<InputField>().text = p.Length > 2 ? p[2] : "";
		else if (p[0] == "tap" && go?.GetComponent<Button>() != null) go.GetComponent<Button>().onClick.Invoke();
		else return "? " + linea + "\n";
		Esperar();
		return "";
	}

	// Runs frames until no web request is under way, and none begins in the next two frames.
	void Esperar()
	{
		for (int quietos = 0; quietos < 2; quietos = EngineLoop.busy ? 0 : quietos + 1)
		{
			EngineLoop.Step(cuadro);
			if (EngineLoop.busy) Thread.Sleep(2);
		}
	}

	// An active object by its path of names; siblings of the same name are told apart as name[i].
	public static GameObject Buscar(string ruta)
	{
		return EngineLoop.objects.FirstOrDefault(o => o.activeInHierarchy && Ruta(o.transform) == ruta);
	}

	static string Ruta(Transform t)
	{
		var hermanos = (t.parent == null ? EngineLoop.objects.Select(o => o.transform).Where(h => h.parent == null) : t.parent.Cast<Transform>())
			.Where(h => h.name == t.name).ToList();
		string nombre = hermanos.Count > 1 ? t.name + "[" + hermanos.IndexOf(t) + "]" : t.name;
		return t.parent == null ? nombre : Ruta(t.parent) + "/" + nombre;
	}

	static string Pantalla()
	{
		var s = new StringBuilder();
		foreach (GameObject o in EngineLoop.objects.Where(o => o.activeInHierarchy))
			s.AppendLine(Ruta(o.transform) + (o.GetComponent<Text>() != null ? ": " + o.GetComponent<Text>().text : "")
				+ (o.GetComponent<InputField>() != null ? " [" + o.GetComponent<InputField>().text + "]" : ""));
		return s.ToString();
	}

	static void Main(string[] args)
	{
		if (args.Length < 1)
		{
			Console.WriteLine("uso: player URL_DEL_SERVICIO [CARPETA_DE_DATOS]");
			return;
		}
		var jugador = new Jugador(args[0], args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "player"));
		var lineas = new BlockingCollection<string>();
		new Thread(() =>
		{
			string l;
			while ((l = Console.ReadLine()) != null) lineas.Add(l);
			lineas.CompleteAdding();
		}) { IsBackground = true }.Start();
		while (!EngineLoop.quit && !lineas.IsCompleted)
		{
			if (lineas.TryTake(out string linea, 33)) Console.Write(jugador.Ejecutar(linea));
			else EngineLoop.Step(cuadro);
		}
	}
}
