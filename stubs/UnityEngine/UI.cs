// Stand-in for the Unity engine's UI, events and scene libraries (not the engine): only the members that the app's
// scripts, its start and the player call.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text = string.Empty;
	}

	public class InputField : MonoBehaviour
	{
		public string text = string.Empty;
		public bool isFocused;
	}

	public class Image : MonoBehaviour
	{
		public Sprite sprite;
		public Color color;
	}

	public class Button : MonoBehaviour
	{
		public UnityEvent onClick = new UnityEvent();
	}

	public class GridLayoutGroup : MonoBehaviour
	{
		public Vector2 cellSize;
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		List<UnityAction> oyentes = new List<UnityAction>();

		public void AddListener(UnityAction call) { oyentes.Add(call); }

		public void Invoke()
		{
			foreach (UnityAction oyente in oyentes.ToArray()) EngineLoop.Proteger(() => oyente());
		}

		// A listener bound to a copied component is bound to its copy.
		internal UnityEvent Copiar(Dictionary<object, object> mapa)
		{
			return new UnityEvent { oyentes = oyentes.Select(o => o.Target != null && mapa.TryGetValue(o.Target, out object copia) ? (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), copia, o.Method) : o).ToList() };
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager { }
}
