/*
 * Edits the signed-in user's profile. OnEnable copies the manager's user into the inputs, the
 * gender labels and three date buttons, whose Key child holds the number and whose Text child
 * holds the label. registrar runs validar, which checks the inputs and asks the service for
 * another user with the same email or phone. It then runs guardarRegistro, which sends a put for
 * this user's id and reloads the user. The two coroutines report back through validado and
 * guardada, which registraCourotine reads after each one finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class profile : MonoBehaviour
{
    public GameObject objNombreApellido;
    public GameObject objCorreo;
    public GameObject objTelefono;
    public GameObject objContrasena;
    public GameObject objHombre;
    public GameObject objMujer;
    public GameObject buttonDia;
    public GameObject buttonMes;
    public GameObject buttonAno;
    public GameObject prefListBox;

    public string nombreUser;
    public string email;
    public string tel;
    public string contra;
    /// <summary>
    /// Gender as "0" or "1" text, changed only through changeGenero and sent as genero.
    /// </summary>
    public string sex = "0";
    public string dia;
    public string mes;
    public string ano;
    /// <summary>
    /// Results of validar and guardarRegistro; registrar clears both before each attempt so a
    /// previous success isn't read.
    /// </summary>
    public bool validado;
    public bool guardada;
    /// <summary>
    /// Number-to-label lists for the date pickers, rebuilt by addDays, addMonts and addYears.
    /// </summary>
    Dictionary<int, string> misDias;
    Dictionary<int, string> misMeses;
    Dictionary<int, string> misAnos;
    manager mana;

    void OnEnable()
    {
        mana = Camera.main.GetComponent<manager>();
        loadUser();
    }

    public void loadUser()
    {
        objNombreApellido.GetComponent<InputField>().text = mana.usuario.nombre;
        objCorreo.GetComponent<InputField>().text = mana.usuario.email;
        // A phone of 0 is shown as an empty field.
        objTelefono.GetComponent<InputField>().text = mana.usuario.telefono == 0 ? string.Empty : mana.usuario.telefono.ToString();
        objContrasena.GetComponent<InputField>().text = mana.usuario.password;
        // Convert.ToInt32 turns true into 1 and false into 0, so a false genero checks Mujer.
        changeGenero(System.Convert.ToInt32(mana.usuario.genero));
        if (mana.usuario.fechaNac != string.Empty)
        {
            // The stored text is parsed with the current culture and throws if it isn't a date; a
            // value with day 17 and month 5 makes the add methods select 17 and Mayo.
            System.DateTime fechaFormateada = System.Convert.ToDateTime(mana.usuario.fechaNac);
            int day = fechaFormateada.Day;
            Debug.Log(day);
            int month = fechaFormateada.Month;
            Debug.Log(month);
            int year = fechaFormateada.Year;
            Debug.Log(year);
            addDays(day);
            addMonts(month);
            addYears(year);                    
        }
        else
        {
            
            Debug.Log("Fecha vacia");
            // Without a stored date the keys become "0" and the labels become placeholders; the
            // add methods get 0, which builds the lists without selecting anything.
            buttonDia.transform.Find("Key").GetComponent<Text>().text = "0";
            buttonMes.transform.Find("Key").GetComponent<Text>().text = "0";
            buttonAno.transform.Find("Key").GetComponent<Text>().text = "0";
            buttonDia.transform.Find("Text").GetComponent<Text>().text = "Dia";
            buttonMes.transform.Find("Text").GetComponent<Text>().text = "Mes";
            buttonAno.transform.Find("Text").GetComponent<Text>().text = "Año";
            addYears(0);
            addDays(0);
            addMonts(0);
        }
    }

    public void registrar()
    {
        guardada = false;
        validado = false;
        Camera.main.GetComponent<manager>().sendMsj("loading", null, true);
        StartCoroutine(registraCourotine());
    }

    IEnumerator registraCourotine()
    {
        // validar reports its own error messages; when it fails, or guardarRegistro stops early,
        // guardada stays false and no success message appears.
        yield return StartCoroutine(validar());
        if (validado)
        {
            yield return StartCoroutine(guardarRegistro());

        }
        if (guardada)
        {
            mana.sendMsj("success","Perfil actualizado con exito",true);
            Camera.main.GetComponent<listaViews>().activarPaneles(panelsReferencia.panels.pnlPost);
        }
    }
    public void closeSession()
    {
        mana.dieSession();
    }
    IEnumerator validar()
    {
        validado = false;
        // Checks run in order and only the first failing one is reported; the email must also pass
        // the manager's isValidEmail.
        if (objNombreApellido.GetComponent<InputField>().text == string.Empty)
        {
            Camera.main.GetComponent<manager>().sendMsj("error", "Parece que has olvidado colocar tu nombre", true);
        }
        else if (objCorreo.GetComponent<InputField>().text == string.Empty || !Camera.main.GetComponent<manager>().isValidEmail(objCorreo.GetComponent<InputField>().text))
        {
            Camera.main.GetComponent<manager>().sendMsj("error", "El correo colocado no es valido", true);
        }
        else if (objContrasena.GetComponent<InputField>().text == string.Empty)
        {
            Camera.main.GetComponent<manager>().sendMsj("error", "Ingresa tu contraseña", true);
        }
        else
        {

            email = objCorreo.GetComponent<InputField>().text;
            tel = objTelefono.GetComponent<InputField>().text;
            // With an empty phone the condition is (email='x') and id <> N; otherwise it is
            // (email='x' or telefono='y') and id <> N, so the user's own row never counts as a
            // conflict.
            yield return Camera.main.GetComponent<manager>().callServiceCoroutine("method=get&res=appuser&param={\"@where\":\"(email='" + email.Replace("'", "''") + (tel == string.Empty ? string.Empty : "' or telefono='" + tel.Replace("'", "''")) + "') and id <> " + mana.usuario.id + "\"}");
            // wText holds the response text left by callServiceCoroutine; "[]" means no other user
            // has that email or phone.
            if (Camera.main.GetComponent<manager>().wText != "[]")
            {
                Camera.main.GetComponent<manager>().sendMsj("error", "Este correo o teléfono ya esta en uso", true);
            }
            else
            {
                validado = true;
            }

        }
    }

    IEnumerator guardarRegistro()
    {
        // Every value passes through the manager's encodeUTF8 before it goes into the request.
        nombreUser = pStrL(objNombreApellido.GetComponent<InputField>().text);
        email = pStrL(objCorreo.GetComponent<InputField>().text);
        tel = pStrL(objTelefono.GetComponent<InputField>().text);
        contra = pStrL(objContrasena.GetComponent<InputField>().text);
        // The date comes from the buttons' Key children, not from their labels.
        dia = pStrL(buttonDia.transform.Find("Key").GetComponent<Text>().text);
        mes = pStrL(buttonMes.transform.Find("Key").GetComponent<Text>().text);
        ano = pStrL(buttonAno.transform.Find("Key").GetComponent<Text>().text);
        // Keys are joined as year-month-day. All three at "0" gives "0-0-0" and clears the date,
        // while a partial or impossible choice, such as month 0 or day 31 with month 2, fails
        // TryParse and stops the save before any request.
        string fechaNac = ano + "-" + mes + "-" + dia;
        if (fechaNac == "0-0-0")
        {
            fechaNac = string.Empty;
        }
        else if (!System.DateTime.TryParse(fechaNac, out _))
        {
            mana.sendMsj("error", "La fecha de nacimiento no es valida", true);
            yield break;
        }
        // The put targets the row whose id equals the current user's, and every field is sent, an
        // empty fechaNac included.
        string parametros = "method=put&res=appuser&param=" + "{\"@where\":\"id=" + mana.usuario.id + "\"," +
                                         "\"nombre\":\"" + nombreUser + "\"," +
                                         "\"email\":\"" + email + "\"," +
                                         "\"telefono\":\"" + tel + "\"," +
                                         "\"password\":\"" + contra + "\"," +
                                         "\"genero\":\"" + sex + "\"," +
                                         "\"fechaNac\":\"" + fechaNac + "\"" +
                                         "}";
        yield return Camera.main.GetComponent<manager>().callServiceCoroutine(parametros);

        // A response of {"id":0} is taken as a failed write.
        if (Camera.main.GetComponent<manager>().wText == "{\"id\":0}")
        {
            Camera.main.GetComponent<manager>().sendMsj("error", "Conexion inestable por favor vuelva a intentarlo más tarde", true);
            guardada = false;
        }
        else
        {
            // The user is reloaded by querying with the new email and password, so mana.usuario
            // reflects what the service stored; an empty answer leaves guardada false without a
            // message.
            WWW w = mana.getWWWJson("get", "appuser", getStrWsParams(email, contra));
            yield return w;
            Debug.Log(w.error);
            if (!string.IsNullOrEmpty(w.error))
            {
                mana.sendMsj("error", w.error + w.url, true);
            }
            else
            {
                if (w.text != "[]")
                {

                    JSONObject jsonRegistros = new JSONObject(w.text);
                    if (!jsonRegistros.IsNull)
                    {
                        mana.usuario.Nuevo(jsonRegistros);
                        guardada = true;
                    }
                }
            }
        }

    }

    string getStrWsParams(string usuario, string password)
    {
        // Unlike the login screen's version, only single quotes are doubled here.
        usuario = usuario == null ? null : usuario.Replace("'", "''");
        password = password == null ? null : password.Replace("'", "''");
        return "method=get&res=appuser&param={\"@where\":\"(email='" + usuario + "' or telefono='" + usuario + "') and password='" + password + "'\"}";
    }

    /// <summary>
    /// 0 checks Mujer and any other value checks Hombre; sex keeps the number as text, so
    /// changeGenero(1) stores "1".
    /// </summary>
    public void changeGenero(int Genero)
    {

        if (Genero == 0)
        {
            objMujer.transform.Find("Text").GetComponent<Text>().text = "✓ Mujer";
            objHombre.transform.Find("Text").GetComponent<Text>().text = "Hombre";
        }
        else
        {
            objHombre.transform.Find("Text").GetComponent<Text>().text = "✓ Hombre";
            objMujer.transform.Find("Text").GetComponent<Text>().text = "Mujer";
        }
        sex = Genero.ToString();
    }

    /// <summary>
    /// Each picker opens the shared list box with its dictionary and the button's Key and Text
    /// objects.
    /// </summary>
    public void showDias()
    {
        prefListBox.SetActive(true);
        prefListBox.GetComponent<listBox>().show(misDias, buttonDia.transform.Find("Key").gameObject, buttonDia.transform.Find("Text").gameObject);
    }

    public void showMeses()
    {
        prefListBox.SetActive(true);
        prefListBox.GetComponent<listBox>().show(misMeses, buttonMes.transform.Find("Key").gameObject, buttonMes.transform.Find("Text").gameObject);
    }

    public void showAnos()
    {
        prefListBox.SetActive(true);
        prefListBox.GetComponent<listBox>().show(misAnos, buttonAno.transform.Find("Key").gameObject, buttonAno.transform.Find("Text").gameObject);
    }

    /// <summary>
    /// keyCallBack picks the dictionary, then value is parsed as a number and looked up, and the
    /// label goes into the button's first child. A non-numeric value throws before the list box
    /// closes; an unknown number changes no label but still closes it.
    /// </summary>
    public void listBoxReturn(string value, string keyCallBack)
    {
        if (keyCallBack == "dias")
        {
            string valor = string.Empty;
            if (misDias.TryGetValue(int.Parse(value), out valor))
            {
                buttonDia.transform.GetChild(0).GetComponent<Text>().text = valor;
            }
        }
        if (keyCallBack == "meses")
        {
            string valor = string.Empty;
            if (misMeses.TryGetValue(int.Parse(value), out valor))
            {
                buttonMes.transform.GetChild(0).GetComponent<Text>().text = valor;
            }
        }
        if (keyCallBack == "anos")
        {
            string valor = string.Empty;
            if (misAnos.TryGetValue(int.Parse(value), out valor))
            {
                buttonAno.transform.GetChild(0).GetComponent<Text>().text = valor;
            }
        }
        prefListBox.SetActive(false);
    }

    /// <summary>
    /// Days 1 to 31 are offered whatever the month; day 0 or a number outside that range selects
    /// nothing.
    /// </summary>
    public void addDays(int day)
    {        
        misDias = new Dictionary<int, string>();
        for (int i = 1;i<= 31; i++)
        {
            misDias.Add(i, i.ToString());
            if (day != 0 && day == i)
            {
                buttonDia.transform.Find("Key").GetComponent<Text>().text= i.ToString();
                buttonDia.transform.Find("Text").GetComponent<Text>().text= i.ToString();
            }
        }
    }

    /// <summary>
    /// Keys 1 to 12 map to Spanish month names; the matching month sets the label inside the switch
    /// and the Key after it.
    /// </summary>
    public void addMonts(int mes)
    {
        misMeses = new Dictionary<int, string>();
        for (int i = 1; i <= 12; i++)
        {
            switch (i)
            {
                case 1:
                    misMeses.Add(i, "Enero");
                    if (mes != 0 && mes == i)
                    {
                        buttonMes.transform.Find("Text").GetComponent<Text>().text="Enero";
                    }
                    break;
                case 2:
                    misMeses.Add(i, "Febrero");
                    if (mes != 0 && mes == i)
                    {
                        buttonMes.transform.Find("Text").GetComponent<Text>().text = "Febrero";
                    }
                    break;
                case 3:
                    misMeses.Add(i, "Marzo");
                    if (mes != 0 && mes == i)
                    {
                        buttonMes.transform.Find("Text").GetComponent<Text>().text = "Marzo";
                    }
                    break;
                case 4:
                    misMeses.Add(i, "Abril");
                    if (mes != 0 && mes == i)
                    {
                        buttonMes.transform.Find("Text").GetComponent<Text>().text = "Abril";
                    }
                    break;
                case 5:
                    misMeses.Add(i, "Mayo");
                    if (mes != 0 && mes == i)
                    {
                        buttonMes.transform.Find("Text").GetComponent<Text>().text = "Mayo";
                    }
                    break;
                case 6:
                    misMeses.Add(i, "Junio");
                    if (mes != 0 && mes == i)
                    {
                        buttonMes.transform.Find("Text").GetComponent<Text>().text = "Junio";
                    }
                    break;
                case 7:
                    misMeses.Add(i, "Julio");
                    if (mes != 0 && mes == i)
                    {
                        buttonMes.transform.Find("Text").GetComponent<Text>().text = "Julio";
                    }
                    break;
                case 8:
                    misMeses.Add(i, "Agosto");
                    if (mes != 0 && mes == i)
                    {
                        buttonMes.transform.Find("Text").GetComponent<Text>().text = "Agosto";
                    }
                    break;
                case 9:
                    misMeses.Add(i, "Septiembre");
                    if (mes != 0 && mes == i)
                    {
                        buttonMes.transform.Find("Text").GetComponent<Text>().text = "Septiembre";
                    }
                    break;
                case 10:
                    misMeses.Add(i, "Octubre");
                    if (mes != 0 && mes == i)
                    {
                        buttonMes.transform.Find("Text").GetComponent<Text>().text = "Octubre";
                    }
                    break;
                case 11:
                    misMeses.Add(i, "Noviembre");
                    if (mes != 0 && mes == i)
                    {
                        buttonMes.transform.Find("Text").GetComponent<Text>().text = "Noviembre";
                    }
                    break;
                case 12:
                    misMeses.Add(i, "Diciembre");
                    if (mes != 0 && mes == i)
                    {
                        buttonMes.transform.Find("Text").GetComponent<Text>().text = "Diciembre";
                    }
                    break;
            }
            if (mes != 0 && mes == i)
            {
                buttonMes.transform.Find("Key").GetComponent<Text>().text = i.ToString();
            }
        }
    }

    public void addYears(int anio)
    {
        // If the current year is Y, the list holds Y down to Y-100, 101 entries; a year outside
        // that range leaves the button unchanged.
        int anoactial = int.Parse(System.DateTime.Now.ToString("yyyy"));
        misAnos = new Dictionary<int, string>();
        for (int i = anoactial; i >= (anoactial - 100); i--)
        {
            misAnos.Add(i, i.ToString());
            if (anio != 0 && anio == i)
            {
                buttonAno.transform.Find("Key").GetComponent<Text>().text = i.ToString();
                buttonAno.transform.Find("Text").GetComponent<Text>().text = i.ToString();
            }
        }
    }

    /// <summary>
    /// Used for every field that guardarRegistro sends.
    /// </summary>
    string pStrL(string str)
    {
        return Camera.main.GetComponent<manager>().encodeUTF8(str);
    }
}
