// Stand-in for the Unity engine (not the engine): values, the camera's view, geometry, textures and the application,
// with only the members that the app's scripts, its start and the player call.
using System;
using System.IO;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color green { get { return new Color(0, 1, 0, 1); } }
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public struct Plane
	{
		public Vector3 normal;
		public float distance;
		public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal; distance = -(inNormal.x * inPoint.x + inNormal.y * inPoint.y + inNormal.z * inPoint.z); }
		public float GetDistanceToPoint(Vector3 p) { return normal.x * p.x + normal.y * p.y + normal.z * p.z + distance; }
	}

	public struct Bounds
	{
		public Vector3 center, extents;
		public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = new Vector3(size.x / 2, size.y / 2, size.z / 2); }
	}

	public class RectTransform : Component
	{
		/// <summary>
		/// A settable field here, while Unity's RectTransform.rect is read-only.
		/// </summary>
		public Rect rect;
	}

	public class Collider : Component
	{
		public Vector3 size = new Vector3(1, 1, 1);
		public Bounds bounds { get { return new Bounds(transform.position, size); } }
	}

	public class Camera : Behaviour
	{
		// Half the size of the fixed box that the camera sees, around its position.
		public static readonly Vector3 vista = new Vector3(540, 960, 1000);
		public static Camera main { get; internal set; }
		/// <summary>
		/// The first camera made becomes main here, while Unity's Camera.main is the enabled camera
		/// tagged MainCamera.
		/// </summary>
		public Camera() { if (main == null) main = this; }
	}

	public static class GeometryUtility
	{
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			// The planes bound a fixed box around the camera, not a frustum from its projection as
			// in Unity.
			Vector3 min = camera.transform.position - Camera.vista, max = camera.transform.position + Camera.vista;
			return new[] {
				new Plane(new Vector3(1, 0, 0), min), new Plane(new Vector3(-1, 0, 0), max),
				new Plane(new Vector3(0, 1, 0), min), new Plane(new Vector3(0, -1, 0), max),
				new Plane(new Vector3(0, 0, 1), min), new Plane(new Vector3(0, 0, -1), max) };
		}

		// True when the box is inside the planes or crosses them.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			foreach (Plane p in planes)
			{
				Vector3 n = p.normal, e = bounds.extents;
				float radio = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
				if (p.GetDistanceToPoint(bounds.center) + radio < 0) return false;
			}
			return true;
		}
	}

	public class Texture2D : Object
	{
		public int width, height;
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class Sprite : Object
	{
		public Texture2D texture;
		public Rect rect;
		/// <summary>
		/// The pivot is ignored here, while Unity's sprite keeps it.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
	}

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		/// <summary>
		/// Settable here, but read-only in Unity.
		/// </summary>
		public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "persistentData");
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		// No browser here: the address is logged.
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
		public static void Quit() { EngineLoop.quit = true; }
	}
}
