// Stand-in for the Unity engine's web requests (not the engine): real HTTP GETs to the address given, with only the
// members that the app's scripts call.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
	public class WWW : YieldInstruction
	{
		readonly UnityWebRequest peticion;

		public WWW(string url)
		{
			peticion = new UnityWebRequest(url);
			peticion.SendWebRequest();
		}

		public string url { get { return peticion.url; } }
		public string text { get { return peticion.isDone ? Encoding.UTF8.GetString(peticion.datos) : string.Empty; } }
		public string error { get { return peticion.isDone ? peticion.error : null; } }
		internal override bool keepWaiting { get { return !peticion.isDone; } }
	}
}

namespace UnityEngine.Networking
{
	public class UnityWebRequest
	{
		static readonly HttpClient cliente = new HttpClient();
		Task tarea;
		internal byte[] datos = new byte[0];
		public string url;
		public string error;
		public bool isNetworkError, isHttpError;

		public UnityWebRequest(string url) { this.url = url; }

		public bool isDone { get { return tarea != null && tarea.IsCompleted; } }

		// The reply is held in managed memory only; nothing is left to release.
		public void Dispose() { }

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			tarea = Pedir();
			EngineLoop.peticiones.Add(this);
			return new UnityWebRequestAsyncOperation { peticion = this };
		}

		// A failed connection or an HTTP status of 400 or more sets error.
		async Task Pedir()
		{
			try
			{
				HttpResponseMessage r = await cliente.GetAsync(url).ConfigureAwait(false);
				datos = await r.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				if ((int)r.StatusCode >= 400)
				{
					isHttpError = true;
					error = (int)r.StatusCode + " " + r.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				isNetworkError = true;
				error = e.Message;
			}
		}
	}

	public class UnityWebRequestAsyncOperation : YieldInstruction
	{
		internal UnityWebRequest peticion;
		internal override bool keepWaiting { get { return !peticion.isDone; } }
	}

	public static class UnityWebRequestTexture
	{
		public static UnityWebRequest GetTexture(string uri) { return new UnityWebRequest(uri); }
	}

	public static class DownloadHandlerTexture
	{
		// The texture's size is read from a PNG's header; the picture itself is not decoded.
		public static Texture2D GetContent(UnityWebRequest www)
		{
			byte[] d = www.datos;
			bool png = d.Length >= 24 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G';
			return new Texture2D(png ? d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19] : 0, png ? d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23] : 0);
		}
	}
}
