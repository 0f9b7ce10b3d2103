/*
 * Drives the sign-up form. It collects name, email, phone, password, gender and an optional birth
 * date, checks them, creates the appuser record and then logs the new user in. registrar starts
 * registraCourotine, which runs validar and then guardarRegistro only if valido is set; guardado
 * decides whether the welcome message and the pnlPost panel follow. The day, month and year
 * pickers share one listBox, filled from dictionaries built in Awake, and the choice comes back
 * through listBoxReturn. Values sent in JSON go through pStrL, and values placed in quoted where
 * clauses go through sqlStr.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class registro : MonoBehaviour {
    public GameObject inpNombreApellido;
    public GameObject inpCorreo;
    public GameObject inpTelefono;
    public GameObject inpContrasena;
    public GameObject inpHombre;
    public GameObject inpMujer;
    public GameObject btnDia;
    public GameObject btnMes;
    public GameObject btnAno;
    public GameObject listBox;

    public string NombreApellido;
    public string Correo;
    public string Telefono;
    public string Contrasena;
    public string Dia;
    public string Mes;
    public string Ano;

    /// <summary>
    /// Result flags written by validar and guardarRegistro, and read by registraCourotine after
    /// each of them finishes.
    /// </summary>
    public bool valido;
    public bool guardado;

    /// <summary>
    /// Sent as genero; Awake sets it through changeGenero(0).
    /// </summary>
    public string Sexo = "0";
    private Dictionary<int, string> dias;
    private Dictionary<int, string> meses;
    private Dictionary<int, string> anos;
    manager m;
    void Awake() {
        m = Camera.main.GetComponent<manager>();
        // Sets the default gender so that the check mark and Sexo agree from the start.
        changeGenero(0);
        addDays();
        addMonts();
        addYears();

    }

    public void registrar()
    {
        // Reset so that a later failed run cannot reuse true left over from an earlier success and
        // show the welcome again.
        guardado = false;
        Camera.main.GetComponent<manager>().sendMsj("loading", null);
        StartCoroutine(registraCourotine());
        
    }

    IEnumerator registraCourotine()
    {
        yield return StartCoroutine(validar());
        if (valido)
        {
            yield return StartCoroutine(guardarRegistro());
        }
        // This is read even when validation failed; guardado is false then, because registrar
        // cleared it.
        if (guardado)
        {
            m.sendMsj("success", "Bienvenido "+m.decodeUTF8(m.usuario.nombre) +" al App Raltavex");
            Camera.main.GetComponent<listaViews>().activarPaneles(panelsReferencia.panels.pnlPost);
        }
    }

    IEnumerator validar()
    {
        valido = false;
        // Checks name, then email, then password, and stops at the first failure with its own
        // message; the phone is optional.
        if (inpNombreApellido.GetComponent<InputField>().text == string.Empty)
        {
            Camera.main.GetComponent<manager>().sendMsj("error", "Parece que has olvidado colocar tu nombre");
        }
        else if (inpCorreo.GetComponent<InputField>().text == string.Empty || !Camera.main.GetComponent<manager>().isValidEmail(inpCorreo.GetComponent<InputField>().text))
        {
            Camera.main.GetComponent<manager>().sendMsj("error", "El correo colocado no es valido");
        }
        else if (inpContrasena.GetComponent<InputField>().text == string.Empty)
        {
            Camera.main.GetComponent<manager>().sendMsj("error", "Ingresa tu nueva contraseña");
        }
        else
        {
            Correo = inpCorreo.GetComponent<InputField>().text;
            Telefono  = inpTelefono.GetComponent<InputField>().text;
            yield return Camera.main.GetComponent<manager>().callServiceCoroutine("method=get&res=appuser&param={\"@where\":\"email='" + sqlStr(Correo) + (Telefono == string.Empty ? string.Empty : "' or telefono='" + sqlStr(Telefono)) + "'\"}");
            // Any reply other than an empty array is reported as the email or phone already being
            // in use.
            if (Camera.main.GetComponent<manager>().wText != "[]")
            {
                Camera.main.GetComponent<manager>().sendMsj("error", "Este correo o teléfono ya esta en uso");
            }
            else
            {
                valido = true;
            }

        }
         
    }

    IEnumerator guardarRegistro()
    {
        NombreApellido = pStrL(inpNombreApellido.GetComponent<InputField>().text);
        Correo = pStrL(inpCorreo.GetComponent<InputField>().text);
        Telefono = pStrL(inpTelefono.GetComponent<InputField>().text);
        Contrasena = pStrL(inpContrasena.GetComponent<InputField>().text);
        Dia = pStrL(btnDia.transform.Find("Key").GetComponent<Text>().text);
        Mes = pStrL(btnMes.transform.Find("Key").GetComponent<Text>().text);
        Ano = pStrL(btnAno.transform.Find("Key").GetComponent<Text>().text);
        string fechaNac = Ano + "-" + Mes + "-" + Dia;
        // Only all three pickers left at 0 means no date was given. A partly chosen date such as
        // 0-5-12 fails TryParse below and stops the registration.
        if (fechaNac == "0-0-0")
        {
            fechaNac = string.Empty;
        }
        else if (!System.DateTime.TryParse(fechaNac, out _))
        {
            m.sendMsj("error", "La fecha de nacimiento no es valida");
            // Leaves guardado false, so registraCourotine ends after this error message.
            yield break;
        }
        // Fields were already run through pStrL, so a typed quote arrives as \" inside its JSON
        // string.
        yield return Camera.main.GetComponent<manager>().callServiceCoroutine("method=post&res=appuser&param={\"nombre\":\"" + NombreApellido + "\",\"email\":\"" + Correo + "\",\"telefono\":\"" + Telefono + "\",\"password\":\"" + Contrasena + "\",\"genero\":\"" + Sexo + "\",\"fechaNac\":\"" + fechaNac + "\"}");
        // {"id":0} is treated as a failed insert; any other reply moves on to logging in.
        if (Camera.main.GetComponent<manager>().wText == "{\"id\":0}")
        {
            Camera.main.GetComponent<manager>().sendMsj("error", "Conexion inestable por favor vuelva a intentarlo más tarde");
            guardado = false;
        }
        else
        {
            // Logs in with the stored email and password. The email value is tried both as email
            // and as phone, and the pStrL results also pass through sqlStr.
            WWW w = m.getWWWJson("get", "appuser", getStrWsParams(Correo, Contrasena));
            yield return w;
            Debug.Log(w.error);
            // On a request error, guardado stays false and no welcome follows.
            if (!string.IsNullOrEmpty(w.error))
            {
                m.sendMsj("error", w.error + w.url);
            }
           
            else if (w.text != "[]")
            {

                JSONObject jsonRegistros = new JSONObject(w.text);
                if (!jsonRegistros.IsNull)
                {
                    // Fills m.usuario from the reply. This is the only place that sets guardado,
                    // and the welcome message reads the name from m.usuario.
                    m.usuario.Nuevo(jsonRegistros);
                    guardado = true;
                }
            }
        }

    }
    private string getStrWsParams(string usuario, string password)
    {
        // For user x and password p, this builds (email='x' or telefono='x') and password='p'.
        return "method=get&res=appuser&param={\"@where\":\"(email='" + sqlStr(usuario) + "' or telefono='"+sqlStr(usuario)+"') and password='" + sqlStr(password) + "'\"}";
    }

    private string sqlStr(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return str;
        }
        return str.Replace("'", "''");
    }
    public void changeGenero(int Genero) {
       
        if (Genero == 0)
        {
            inpMujer.transform.Find("Text").GetComponent<Text>().text = "✓ Mujer";
            inpHombre.transform.Find("Text").GetComponent<Text>().text = "Hombre";
        }
        else {
            inpHombre.transform.Find("Text").GetComponent<Text>().text = "✓ Hombre";
            inpMujer.transform.Find("Text").GetComponent<Text>().text = "Mujer";
        }
        // Genero 0 marks Mujer and any other value marks Hombre; the number itself is kept as text
        // in Sexo.
        Sexo = Genero.ToString();

    }

    public void showDias()
    {
        listBox.SetActive(true);
        listBox.GetComponent<listBox>().show(dias, btnDia.transform.Find("Key").gameObject,btnDia.transform.Find("Text").gameObject);
    }
    public void showMeses()
    {
        listBox.SetActive(true);
        listBox.GetComponent<listBox>().show(meses, btnMes.transform.Find("Key").gameObject,btnMes.transform.Find("Text").gameObject);
    }
    public void showAnos()
    {
        listBox.SetActive(true);
        listBox.GetComponent<listBox>().show(anos, btnAno.transform.Find("Key").gameObject,btnAno.transform.Find("Text").gameObject);
    }
    public void listBoxReturn(string value, string keyCallBack)
    {

        // keyCallBack selects the dictionary and button. value must be an integer string, because
        // int.Parse throws otherwise, and a key missing from the dictionary leaves the label
        // unchanged.
        if (keyCallBack == "dias")
        {
            string dia = string.Empty;
            if (dias.TryGetValue(int.Parse(value), out dia))
            {
                btnDia.transform.GetChild(0).GetComponent<Text>().text = dia;
            }

        }
        if (keyCallBack == "meses")
        {
            string mes = string.Empty;
            if (meses.TryGetValue(int.Parse(value), out mes))
            {
                btnMes.transform.GetChild(0).GetComponent<Text>().text = mes;
            }
        }
        if (keyCallBack == "anos")
        {
            string ano = string.Empty;
            if (anos.TryGetValue(int.Parse(value), out ano))
            {
                btnAno.transform.GetChild(0).GetComponent<Text>().text = ano;
            }
        }
        // The list box is hidden after every callback, including one whose key matched nothing.
        listBox.SetActive(false);
    }

    public void addDays()
    {
        dias = new Dictionary<int, string>();
        // Every month gets days 1 to 31; whether a day fits its month is checked only by TryParse
        // when saving.
        for (int i = 1; i <= 31; i++)
        {

            dias.Add(i, i.ToString());
        }
    }
    public void addMonts()
    {
        meses = new Dictionary<int, string>();
        // Keys 1 to 12 map to the Spanish month names.
        for (int i = 1; i <= 12; i++)
        {
            if (i == 1)
            {
                meses.Add(i, "Enero");
                continue;
            }
            if (i == 2)
            {
                meses.Add(i, "Febrero");
                continue;
            }
            if (i == 3)
            {
                meses.Add(i, "Marzo");
                continue;
            }
            if (i == 4)
                {
                meses.Add(i, "Abril");
                continue;
                }
            if (i == 5)
            {
                meses.Add(i, "Mayo");
                continue;
            }
            if (i == 6)
            {
                meses.Add(i, "Junio");
                continue;
            }
            if (i == 7)
            {
                meses.Add(i, "Julio");
                continue;
            }
            if (i == 8)
            {
                meses.Add(i, "Agosto");
                continue;
            }
            if (i == 9)
            {
                meses.Add(i, "Septiembre");
                continue;
            }
            if (i == 10)
            {
                meses.Add(i, "Octubre");
                continue;
            }
            if (i == 11)
            {
                meses.Add(i, "Noviembre");
                continue;
            }
            if (i == 12)
            {
                meses.Add(i, "Diciembre");
                continue;
            }
        }
    }
    public void addYears()
    {
        // Keys run from the current year down to 100 years earlier, 101 entries in all, newest
        // first.
        int yearNow = int.Parse(System.DateTime.Now.ToString("yyyy"));
        anos = new Dictionary<int, string>();
        for (int i = yearNow; i >= (yearNow - 100); i--)
        {

            anos.Add(i, i.ToString());
        }
    }

    private string pStrL(string str)
    {
        // Backslashes are doubled before quotes are escaped; the reverse order would double the
        // backslash added for each quote. For example, a"b becomes a\"b and a\b becomes a\\b, and
        // the result then goes through encodeUTF8.
        return Camera.main.GetComponent<manager>().encodeUTF8(str.Replace("\\", "\\\\").Replace("\"", "\\\""));
    }
}
