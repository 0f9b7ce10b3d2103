/*
 * Signs a user in from an email-or-phone field and a password field. ingresar shows a loading
 * message and runs a coroutine that validates both inputs and queries appuser for a row whose
 * email or phone and password match. It then loads the answer into the manager's shared user,
 * saves it to session.txt and opens the post panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class login : MonoBehaviour
{
    public GameObject inputCorreoTelefono;
    public GameObject inputPassword;
    private string correoTelefono;
    private string password;
    private manager m;

    void Update()
    {
        if (inputCorreoTelefono.GetComponent<InputField>().isFocused)
        {
            inputCorreoTelefono.GetComponent<Image>().color = Color.green;
        }
    }

    public void Awake()
    {
        m = Camera.main.GetComponent<manager>();
    }

    /// <summary>
    /// Both values go inside a single-quoted literal within a JSON string, so single quotes are
    /// doubled and backslashes and double quotes get a backslash; the same user text is compared
    /// against both email and telefono.
    /// </summary>
    string getStrWsParams(string usuario, string password)
    {
        usuario = usuario == null ? null : usuario.Replace("'", "''").Replace("\\", "\\\\").Replace("\"", "\\\"");
        password = password == null ? null : password.Replace("'", "''").Replace("\\", "\\\\").Replace("\"", "\\\"");
        return "method=get&res=appuser&param={\"@where\":\"(email='" + usuario + "' or telefono='" + usuario + "') and password='" + password + "'\"}";
    }

    public void callPolitic()
    {
        Application.OpenURL(m.politicasCondiciones);
    }

    public void ingresar()
    {
        m.sendMsj("loading", null, true);
        StartCoroutine(ingresarCoroutine());
    }

    bool validar()
    {
        
        if (inputCorreoTelefono.GetComponent<InputField>().text == string.Empty)
        {
            m.sendMsj("error", "El correo o teléfono esta vacio", true);
            return false;
        }
        if (inputPassword.GetComponent<InputField>().text == string.Empty)
        {
            m.sendMsj("error", "La contraseña se encuentra vacia", true);
            return false;
        }
        // The cached values are only updated once both fields are non-empty.
        correoTelefono = inputCorreoTelefono.GetComponent<InputField>().text;
        password = inputPassword.GetComponent<InputField>().text;
        return true;
    }

    IEnumerator ingresarCoroutine()
    {
        if (validar())
        {
            WWW w = m.getWWWJson("get", "appuser", getStrWsParams(correoTelefono, password));
            yield return w;
            Debug.Log(w.error);
            if (!string.IsNullOrEmpty(w.error))
            {
                m.sendMsj("error", w.error + w.url, true);
            }
            else
            {
                // "[]" means no row matched the credentials.
                if (w.text == "[]")
                {
                    m.sendMsj("error", "Acceso Incorrecto", true);
                }
                else
                {
                    JSONObject jsonRegistros = new JSONObject(w.text);
                    if (!jsonRegistros.IsNull)
                    {
                        m.usuario.Nuevo(jsonRegistros);
                        // The stored copy has the password field set to null; this only happens
                        // when the raw JSON contains the password exactly as held in usuario.
                        m.saveTxt("session.txt", w.text.Replace("\"password\":\"" + m.usuario.password + "\"", "\"password\":null"));
                    }
                    m.sendMsj("success","Bienvenido " + m.decodeUTF8(m.usuario.nombre) + " al App Raltavex",true);
                    listaViews l = Camera.main.GetComponent<listaViews>();
                    l.activarPaneles(panelsReferencia.panels.pnlPost);
                }
            }


        }
    }
}
