/*
 * Runs the app's session, web service calls and on-screen messages. Start checks connectivity and
 * restores a saved session from a local file. A coroutine then fetches the user record, fills
 * Usuario, saves it and opens the post panel. Requests are built by appending percent-encoded
 * parameters to webSite, and results are reported through sendMsj, which shows one message panel
 * under padreMsj at a time.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

public class manager : MonoBehaviour {
	public Usuario usuario;
	/// <summary>
	/// Shared base that the three URL fields below are built from when the component is created.
	/// </summary>
	public static string domine = "http://www.telvevio.example/";
	public string politicasCondiciones = domine;
	/// <summary>
	/// Already ends with a query string and an ampersand, so callers only append name=value pairs.
	/// </summary>
	public string webSite  = domine + "svc/clienteVIP/?idCliente=2&";
	public string webSiteImg = domine + "clientevip/raltavex/img/post/";

	public GameObject padreMsj;
	public GameObject mjsSuccess;
	public GameObject mjsWarn;
	public GameObject mjsError;
	public GameObject mjsInfo;
	public GameObject mjsLoading;
	public bool primeraVez;
	public string wText;
	public string wError;
	public string urlService;
	
	void Awake(){
		usuario = Camera.main.GetComponent<Usuario>();
		Debug.Log("HI");
	}
	void Start(){
		validateSession ();
	}
	public void validateSession(){
		if (isConnectedNetwork ()) {
			string sessionJson = readText ("session.txt");
			JSONObject response = new JSONObject (sessionJson);
			// A parsed session restores the user at once, then shows loading while the server copy
			// is fetched.
			if (!response.IsNull) {
				usuario.Nuevo (response);
				sendMsj ("loading");
				StartCoroutine (loadSessionCoroutine ());
			}
		} else {
			sendMsj("error","Conectate a internet para utilizar la aplicación");
		}
	}

	IEnumerator loadSessionCoroutine(){
		
		// Filters the appuser resource with a where clause on the stored user id.
		WWW wAppUser = getWWWJson ("get", "appuser", "method=get&res=appuser&param={\"@where\":\"id='" + usuario.id + "'\"}");
		yield return wAppUser;
		Debug.Log (wAppUser.error);
		if (!string.IsNullOrEmpty (wAppUser.error)) {
			// Passing enabled false hides the loading panel before the error is shown.
			sendMsj ("loading", string.Empty, false);
			sendMsj ("error", wAppUser.error + wAppUser.url);
		}else {
			// An empty JSON array means no record matched that id.
			if(wAppUser.text == "[]"){
				sendMsj ("error", "Acceso Incorrecto");
			}else{
				JSONObject jsonAppUser = new JSONObject(wAppUser.text);
				if(!jsonAppUser.IsNull){
					usuario.Nuevo(jsonAppUser);
					Debug.Log(wAppUser.text);
					// The password value is replaced with null before the response is written to
					// the session file.
					saveTxt("session.txt",wAppUser.text.Replace("\"password\":\"" + usuario.password + "\"", "\"password\":null"));
				}
				sendMsj("success","Bienvenido " + decodeUTF8(usuario.nombre) + " al App Raltavex");
				listaViews viewList = Camera.main.GetComponent<listaViews>();
				viewList.activarPaneles(panelsReferencia.panels.pnlPost);
			}
		}
	}
	public void dieSession(){
		if (isConnectedNetwork ()) {
			// Writes an empty line over the session file, then returns to the login panel.
			saveTxt ("session.txt", string.Empty);
			listaViews viewList = Camera.main.GetComponent<listaViews> ();
			viewList.activarPaneles (panelsReferencia.panels.pnlLogin);
		} else {
			sendMsj("error","Conectate a internet para cerrar sesión");
		}
	}	

	/// <summary>
	/// Returns true as soon as the coroutine starts, and the points label is updated later when the
	/// response arrives.
	/// </summary>
	public bool actualizarPuntos(GameObject txtPts = null){
		StartCoroutine(actPuntos(txtPts));
		return true;
	}
	IEnumerator actPuntos(GameObject txtPts = null){
		int idAppUser = usuario.id;
		WWW wPts =  Camera.main.GetComponent<manager>().getWWWJson("get", "appuser","{\"@where\":\"id="+idAppUser+"\"}");
		yield return wPts;
		if(string.IsNullOrEmpty(wPts.error)){
			Debug.Log(wPts.text);
			JSONObject jsonPts = new JSONObject(wPts.text);
			if(wPts.text != "[]"){
				usuario.Nuevo(jsonPts);
				if(txtPts != null)
					txtPts.GetComponent<Text>().text = usuario.puntos +" Puntos";
			}else{
				sendMsj("warning","Fallo en servicio de comunicacion");
			}
		}else{
			sendMsj("warning","Conexion fallida vuelve a intentarlo mas tarde");
		}
	}
	public void callService(string parametros){
		StartCoroutine(callServiceCoroutine(parametros));
	}
	public IEnumerator callServiceCoroutine(string parametros){
		urlService = webSite + parseUrl(parametros);
		Debug.Log("WS: "+urlService);
		WWW www = new WWW (urlService);
		yield return www;
		wText = www.text;
		wError = www.error;
		Debug.Log("TextoWS: "+ wText);
		Debug.Log("ErrorWS: "+ wError);
	}

	/// <summary>
	/// Hides every child of padreMsj and then shows only the chosen panel. With enabled false it
	/// hides them all and returns false. Unknown tipo values fall back to the info panel.
	/// </summary>
	public bool sendMsj(string tipo, string msj = null,bool enabled = true){
		foreach(Transform msg in padreMsj.transform){
			msg.gameObject.SetActive(false);
		}
		padreMsj.SetActive(enabled);
		if(!enabled) return enabled;
		switch(tipo){
		case "success":
			setMessage(mjsSuccess, msj,enabled);
			break;
		case "warning":
			setMessage(mjsWarn, msj,enabled);
			break;
		case "error":
			setMessage(mjsError, msj,enabled);
			break;
		case "loading":
			setMessage(mjsLoading, msj,enabled);
			break;
		default:
			setMessage(mjsInfo, msj,enabled);
			break;
		}
		return enabled;
	}
	
	private void setMessage(GameObject pnlMjs,string msj,bool enabled){
		pnlMjs.SetActive(enabled);
		// A null msj keeps the panel's previous text.
		if (msj != null) {
			pnlMjs.transform.Find("Texto").GetComponent<Text>().text = msj;
		}
	}

	public void dieApp(){
		Application.Quit();
	}
	
	public string encodeUTF8(string value){
		StringBuilder builder = new StringBuilder();
		foreach (char c in value) {
			if (c > 127) {
				string encodedValue = "\\u" + ((int)c).ToString ("x4");
				builder.Append (encodedValue);
			}else {
				builder.Append (c);
			}
		}
		return builder.ToString();
	}
	public string decodeUTF8(string value)
	{
		string pattern = @"\\u(?<Value>[a-zA-Z0-9]{4})";
		return Regex.Replace(
			value,
			pattern,
			m => ((char)int.Parse(m.Groups["Value"].Value, System.Globalization.NumberStyles.HexNumber)).ToString());
	}

	/// <summary>
	/// Files live in a data folder under persistentDataPath, which is created if needed. An
	/// existing file is deleted, then data is written followed by a line terminator.
	/// </summary>
	public void saveTxt(string fileName,string data){
		string path = Application.persistentDataPath + "/data/";
		Debug.Log (path);
		if (!Directory.Exists (path)) {
			Directory.CreateDirectory (path);
		}
		fileName = path + fileName;
		if (File.Exists (fileName)) {
			Debug.Log ("Overwrite");
			File.Delete (fileName);
		}
		StreamWriter stream = File.CreateText(fileName);

		stream.WriteLine (data);
		stream.Close();
	}

	/// <summary>
	/// Joins all lines with no separator between them. A missing file gives an empty string.
	/// </summary>
	public string readText(string fileName){
		fileName = Application.persistentDataPath + "/data/" + fileName;
		Debug.Log (fileName);
		if (File.Exists (fileName)) {
			StreamReader stream = File.OpenText(fileName);
			string text = string.Empty;
			string line = string.Empty;
			// The loop starts with an empty line so it runs at least once. The final null read
			// appends nothing.
			while( line != null)
			{
				Debug.Log (line);
				// read the line
				line = stream.ReadLine();
				text += line;
			}
			Debug.Log (text);
			stream.Close();
			return text;
		}
		return string.Empty;
	}
	public string parseUrl(string url){
		// Only these seven characters are percent-encoded, for example {"a"} becomes
		// %7B%22a%22%7D. The ampersand and equals sign stay as they are, so they still split
		// parameters.
		url = url.Replace ("\"", "%22").Replace (" ", "%20").Replace ("{", "%7B").Replace ("}", "%7D").Replace ("'", "%27").Replace ("<", "%3C").Replace (">", "%3E");
		return url;
	}
	public bool isValidEmail(string email){		
		// The local part allows single dots between the allowed characters but not at the ends.
		// The domain needs at least one dot, and every label starts with a letter.
		Regex regex = new Regex(@"^[-!#$%&'*+/0-9=?A-Z^_a-z{|}~](\.?[-!#$%&'*+/0-9=?A-Z^_a-z{|}~])*@[a-zA-Z](-?[a-zA-Z0-9])*(\.[a-zA-Z](-?[a-zA-Z0-9])*)+$");
		return regex.IsMatch(email);
	}
	/// <summary>
	/// Starts the request and returns the WWW right away, and callers yield on it to wait for the
	/// response.
	/// </summary>
	public WWW getWebObject(string parametros){		
		string url = webSite + parseUrl(parametros);
		Debug.Log(url);
		WWW www = new WWW(url);
		if (!string.IsNullOrEmpty (www.error)) {
			SendMessage("error","Error servicio" + www.text);	
		}
		return www;
	}
	public WWW getWWWJson(string method, string res, string param){
		return getWebObject("method="+ method +"&res="+ res+"&param="+ param);
	}
	public WWW getWWWJson(string method, string res){
		return getWebObject ("method=" + method + "&res=" + res);
	}
	/// <summary>
	/// Checks only that the device reports some network reachability, not that the server answers.
	/// </summary>
	public bool isConnectedNetwork(){
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			return false;
		}
		return true;
	}
}
