// Stand-in for the Unity engine (not the engine): objects, components, the frame loop and coroutines, with only
// the members that the app's scripts, its start and the player call, behaving as the engine does where they rest on it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace UnityEngine
{
	public class Object
	{
		string nombre;
		public virtual string name { get { return nombre; } set { nombre = value; } }

		// Copies the object with its children and their components; references into the original point to the copy.
		public static T Instantiate<T>(T original) where T : Object
		{
			// Only a GameObject can be copied in this stub, and any other Object fails the cast.
			// Unity's Instantiate also copies components.
			GameObject go = (GameObject)(Object)original;
			var mapa = new Dictionary<object, object>();
			GameObject copia = go.Copiar(mapa);
			copia.name = go.name + "(Clone)";
			foreach (var par in mapa.ToArray())
				if (par.Key is GameObject o) ((GameObject)par.Value).activo = o.activeSelf;
				else if (!(par.Key is Transform)) CopiarCampos((Component)par.Key, (Component)par.Value, mapa);
			copia.Refrescar();
			return (T)(Object)copia;
		}

		static void CopiarCampos(Component de, Component a, Dictionary<object, object> mapa)
		{
			for (Type t = de.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object v = f.GetValue(de);
					if (v != null && mapa.TryGetValue(v, out object n)) v = n;
					else if (v is UnityEvent e) v = e.Copiar(mapa);
					f.SetValue(a, v);
				}
		}

		// Takes effect at the end of the frame.
		public static void Destroy(Object obj)
		{
			// Only GameObjects can be destroyed here, and a component passed in fails the cast.
			// Unity's Destroy removes just that component.
			EngineLoop.porDestruir.Add((GameObject)obj);
		}

		public override string ToString() { return name; }
	}

	public class GameObject : Object
	{
		internal bool activo = true;
		bool enJerarquia;
		internal readonly List<Component> componentes = new List<Component>();
		public Transform transform { get; }

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			EngineLoop.objetos.Add(this);
			Refrescar();
		}

		public bool activeSelf { get { return activo; } }
		public bool activeInHierarchy { get { return activo && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			activo = value;
			Refrescar();
		}

		// Sends Awake (once) and OnEnable, or stops coroutines and sends OnDisable, when the object's state in the hierarchy changes.
		internal void Refrescar()
		{
			bool ahora = activeInHierarchy;
			if (ahora == enJerarquia) return;
			enJerarquia = ahora;
			foreach (var mb in componentes.OfType<MonoBehaviour>().ToArray())
			{
				if (!enJerarquia) { EngineLoop.Detener(mb); mb.Mensaje("OnDisable"); continue; }
				if (!mb.despierto) { mb.despierto = true; mb.Mensaje("Awake"); }
				if (enJerarquia) mb.Mensaje("OnEnable");
			}
			foreach (Transform hijo in transform) hijo.gameObject.Refrescar();
		}

		public T GetComponent<T>()
		{
			return componentes.OfType<T>().FirstOrDefault();
		}

		public T AddComponent<T>() where T : Component
		{
			T c = (T)Activator.CreateInstance(typeof(T), true);
			c.gameObject = this;
			foreach (var f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
				if (f.FieldType == typeof(string) && f.GetValue(c) == null) f.SetValue(c, string.Empty);
			componentes.Add(c);
			if (enJerarquia && c is MonoBehaviour mb)
			{
				mb.despierto = true;
				mb.Mensaje("Awake");
				mb.Mensaje("OnEnable");
			}
			return c;
		}

		internal GameObject Copiar(Dictionary<object, object> mapa)
		{
			var copia = new GameObject(name);
			copia.SetActive(false);
			mapa[this] = copia;
			mapa[transform] = copia.transform;
			copia.transform.localPosition = transform.localPosition;
			copia.transform.localScale = transform.localScale;
			foreach (var c in componentes)
			{
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.gameObject = copia;
				copia.componentes.Add(n);
				mapa[c] = n;
			}
			foreach (Transform hijo in transform) hijo.gameObject.Copiar(mapa).transform.SetParent(copia.transform);
			return copia;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
	}

	public class Behaviour : Component { }

	public class MonoBehaviour : Behaviour
	{
		internal bool despierto, iniciado;
		static readonly Dictionary<(Type, string), MethodInfo> metodos = new Dictionary<(Type, string), MethodInfo>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return EngineLoop.Iniciar(this, routine);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine((IEnumerator)Metodo(GetType(), methodName).Invoke(this, null));
		}

		public void SendMessage(string methodName, object value)
		{
			bool recibido = false;
			foreach (var mb in gameObject.componentes.OfType<MonoBehaviour>())
			{
				MethodInfo m = Metodo(mb.GetType(), methodName);
				if (m == null) continue;
				recibido = true;
				EngineLoop.Proteger(() => m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { value }));
			}
			if (!recibido) Debug.Log("SendMessage " + methodName + " has no receiver!");
		}

		// Messages are found by name, whatever their access.
		internal void Mensaje(string nombre)
		{
			MethodInfo m = Metodo(GetType(), nombre);
			if (m != null && m.GetParameters().Length == 0) EngineLoop.Proteger(() => m.Invoke(this, null));
		}

		static MethodInfo Metodo(Type tipo, string nombre)
		{
			if (!metodos.TryGetValue((tipo, nombre), out MethodInfo m))
			{
				for (Type t = tipo; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == nombre);
				metodos[(tipo, nombre)] = m;
			}
			return m;
		}
	}

	public class Transform : Component, IEnumerable
	{
		readonly List<Transform> hijos = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);
		public Transform parent { get; private set; }
		/// <summary>
		/// The world position here is the plain sum of local positions. Unity also applies each
		/// parent's rotation and scale.
		/// </summary>
		public Vector3 position { get { return parent == null ? localPosition : parent.position + localPosition; } }
		public int childCount { get { return hijos.Count; } }

		public Transform GetChild(int index) { return hijos[index]; }

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string parte in n.Split('/'))
				if ((t = t.hijos.FirstOrDefault(h => h.name == parte)) == null) return null;
			return t;
		}

		public void SetParent(Transform p)
		{
			parent?.hijos.Remove(this);
			parent = p;
			p?.hijos.Add(this);
			gameObject.Refrescar();
		}

		public void SetAsFirstSibling()
		{
			// A root object has no parent here, so this throws. In Unity, a root object is moved
			// to the top of the scene's list.
			parent.hijos.Remove(this);
			parent.hijos.Insert(0, this);
		}

		public IEnumerator GetEnumerator() { return hijos.ToArray().GetEnumerator(); }
	}

	public class YieldInstruction
	{
		internal virtual bool keepWaiting { get { return false; } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour dueño;
		internal IEnumerator rutina;
		internal object espera;
		internal int cuadro;
		internal bool hecha, fallida;
		// One that failed is never waited out, as in the engine.
		internal override bool keepWaiting { get { return !hecha || fallida; } }

		internal bool Lista()
		{
			if (espera is YieldInstruction y) return !y.keepWaiting;
			return EngineLoop.cuadro > cuadro;
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		readonly float hasta;
		public WaitForSeconds(float seconds) { hasta = EngineLoop.time + seconds; }
		internal override bool keepWaiting { get { return EngineLoop.time < hasta; } }
	}

	// The engine's frame loop, run frame by frame by the player and by tests.
	public static class EngineLoop
	{
		internal static readonly List<GameObject> objetos = new List<GameObject>();
		internal static readonly List<GameObject> porDestruir = new List<GameObject>();
		internal static readonly List<UnityWebRequest> peticiones = new List<UnityWebRequest>();
		static readonly List<Coroutine> rutinas = new List<Coroutine>();
		internal static int cuadro;
		public static float time { get; private set; }
		public static bool quit;
		public static IEnumerable<GameObject> objects { get { return objetos.ToArray(); } }
		// A web request is under way until the frame after it has ended.
		public static bool busy { get { return peticiones.Count > 0; } }

		public static void NewScene()
		{
			objetos.Clear();
			porDestruir.Clear();
			peticiones.Clear();
			rutinas.Clear();
			Camera.main = null;
			cuadro = 0;
			time = 0;
			quit = false;
		}

		public static void Step(float dt)
		{
			cuadro++;
			time += dt;
			var terminadas = peticiones.Where(p => p.isDone).ToList();
			var vivos = objetos.Where(o => o.activeInHierarchy).SelectMany(o => o.componentes.OfType<MonoBehaviour>()).ToList();
			foreach (var mb in vivos)
				if (!mb.iniciado && mb.gameObject.activeInHierarchy) { mb.iniciado = true; mb.Mensaje("Start"); }
			foreach (var mb in vivos)
				if (mb.gameObject.activeInHierarchy) mb.Mensaje("Update");
			foreach (var c in rutinas.ToArray())
				if (!c.hecha && c.Lista()) Avanzar(c);
			rutinas.RemoveAll(c => c.hecha);
			peticiones.RemoveAll(terminadas.Contains);
			foreach (var o in porDestruir.ToArray())
			{
				// Destroyed objects get OnDisable but no OnDestroy here, while Unity also sends
				// OnDestroy.
				o.SetActive(false);
				o.transform.SetParent(null);
				Quitar(o);
			}
			porDestruir.Clear();
		}

		static void Quitar(GameObject o)
		{
			objetos.Remove(o);
			foreach (Transform hijo in o.transform) Quitar(hijo.gameObject);
		}

		internal static Coroutine Iniciar(MonoBehaviour mb, IEnumerator rutina)
		{
			if (!mb.gameObject.activeInHierarchy)
			{
				Debug.Log("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { dueño = mb, rutina = rutina };
			rutinas.Add(c);
			Avanzar(c);
			return c;
		}

		// A coroutine that ends resumes at once those that wait for it.
		static void Avanzar(Coroutine c)
		{
			try
			{
				if (c.rutina.MoveNext())
				{
					c.espera = c.rutina.Current is IEnumerator anidada ? Iniciar(c.dueño, anidada) : c.rutina.Current;
					c.cuadro = cuadro;
					return;
				}
			}
			catch (Exception e)
			{
				Debug.Log(e);
				c.hecha = c.fallida = true;
				return;
			}
			c.hecha = true;
			foreach (var w in rutinas.Where(r => r.espera == c && !r.hecha).ToArray()) Avanzar(w);
		}

		internal static void Detener(MonoBehaviour mb)
		{
			foreach (var c in rutinas) if (c.dueño == mb) c.hecha = true;
		}

		internal static void Proteger(Action accion)
		{
			try { accion(); }
			catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
			catch (Exception e) { Debug.Log(e); }
		}
	}
}
