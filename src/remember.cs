/*
 * Runs the password-recovery flow across three panels, shown one at a time. rememberCodigo checks
 * the email and fetches a remember record, keeping its id and code. A record with estado 1 moves
 * the user to the second panel, where validateCodigo compares the five typed fields with that
 * code. A match opens the third panel. There changePass checks that both passwords agree, and
 * passwordCoroutine writes the new password to the appuser whose id came from the remember record.
 */
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class remember : MonoBehaviour {
    public GameObject pnlUno;
    public GameObject pnlDos;
    public GameObject pnlTres;

    public GameObject inputEmail;
    public GameObject n1;
    public GameObject n2;
    public GameObject n3;
    public GameObject n4;
    public GameObject n5;
    private string idRemember;
    private string correoRemember;
    public GameObject pass1;
    public GameObject pass2;
    manager m;
    private string codigoRemember;
    public void Awake()
    {
        m = Camera.main.GetComponent<manager>();
        // Every instance starts on the first panel.
        goPnlUno();
    }
    private string getStrWsParams(string usuario)
    {
        // The email sits inside single quotes in the where clause, which is why it passes through
        // sqlStr.
        return "method=get&res=remember&param={\"@where\":\"email='" + sqlStr(usuario) + "'\"}";
    }

    private string sqlStr(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return str;
        }
        // Each ' is doubled, e.g. a'b becomes a''b; null or empty input is returned as is.
        return str.Replace("'", "''");
    }
    public void rememberCodigo()
    {
        m.sendMsj("loading", null);
        StartCoroutine(ingresarCoroutine());
    }
    private bool validar() {
        // Only emptiness is checked here, not the address format.
        if (inputEmail.GetComponent<InputField>().text == string.Empty)
        {
            m.sendMsj("error", "El correo esta vacio");
            return false;
        }
        correoRemember = inputEmail.GetComponent<InputField>().text;
        return true;
    }
    IEnumerator ingresarCoroutine()
    {
        if (validar())
        {
            WWW w = m.getWWWJson("get","remember", getStrWsParams(correoRemember));
            yield return w;
            Debug.Log(w.error);
            if (!string.IsNullOrEmpty(w.error))
            {
                m.sendMsj("error", w.error + w.url);
            }
            else
            {
                if (w.text == "[]")
                {

                    m.sendMsj("error", "Acceso Incorrecto");
                }
                else
                {

                    JSONObject jsonRegistros = new JSONObject(w.text);
                    if (!jsonRegistros.IsNull)
                    {
                        Debug.Log(jsonRegistros);
                        string id = string.Empty;
                        string cod = string.Empty;
                        string estadoR = string.Empty;
                        // The last record returned supplies the id, code and estado.
                        foreach (var obj in jsonRegistros.list)
                        {
                            id = obj.GetField("id").str;
                            cod = obj.GetField("codigo").str;
                            estadoR = obj.GetField("estado").str;         
                        }
                        // Any estado other than 1 is reported as an email that does not exist.
                        if (estadoR == "1")
                        {
                            m.sendMsj("loading", string.Empty, false);
                            Debug.Log("codigo: " + cod);
                            idRemember = id;
                            codigoRemember = cod;
                            goPnlDos();
                            m.sendMsj("info", "Ve a tu correo para verificar el codigo de solicitud");
                        }
                        else
                        {
                            m.sendMsj("error", "Verifique su correo ya que no existe");

                        }

                    }
                    else
                    {
                        Debug.Log("IS NULL");
                        m.sendMsj("error", "Verifique su correo ya que no existe");
                        

                    }
                }
            }
        }
    }
    public void validateCodigo() {
        string n1text = n1.GetComponent<InputField>().text;
        string n2text = n2.GetComponent<InputField>().text;
        string n3text = n3.GetComponent<InputField>().text;
        string n4text = n4.GetComponent<InputField>().text;
        string n5text = n5.GetComponent<InputField>().text;
        // Built from the first field, a dash and the other four fields, e.g. X, 1, 2, 3, 4 gives
        // X-1234; case is ignored.
        string cod = n1text+"-"+n2text+n3text+n4text+n5text;
        if (cod.ToLower().Equals(codigoRemember.ToLower()))
        {
            goPnlTres();
        }
        else {
            m.sendMsj("error", "Codigo invalido verifica tu codigo o vuelve a enviar otro codigo");
        }
    }

    public void changePass() {

            string pass1Str = pass1.GetComponent<InputField>().text;
            string pass2Str = pass2.GetComponent<InputField>().text;
            // The comparison is exact and case-sensitive; two empty fields also match.
            if (pass1Str.Equals(pass2Str))
            {
                m.sendMsj("loading",null);
                StartCoroutine(passwordCoroutine());

            }
            else {
                m.sendMsj("error", "Tus contraseña no coinciden, verifica los dos datos");
            }

    }

    IEnumerator passwordCoroutine()
    {
        string pass1Str = pass1.GetComponent<InputField>().text;
        // Backslashes and then quotes are escaped so the password stays one JSON string; unlike
        // pStrL in registro, no encodeUTF8 is applied.
        yield return Camera.main.GetComponent<manager>().callServiceCoroutine("method=put&res=appuser&param={\"@where\":\"id=" + idRemember + "\",\"password\":\"" + pass1Str.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}");
        // Only [] counts as success, and every reply except {"id":0} ends on the login panel.
        if (Camera.main.GetComponent<manager>().wText == "{\"id\":0}")
        {
            Camera.main.GetComponent<manager>().sendMsj("error", "Conexion inestable por favor vuelva a intentarlo más tarde");
        }
        else if (Camera.main.GetComponent<manager>().wText == "[]")
        {
            m.sendMsj("loading", string.Empty, false);
            Camera.main.GetComponent<manager>().sendMsj("success", "Contraseña exitosamente modificada");
            Camera.main.GetComponent<listaViews>().activarPaneles(panelsReferencia.panels.pnlLogin);
        }
        else {
            Camera.main.GetComponent<manager>().sendMsj("error", "Conexion inestable por favor vuelva a intentarlo más tarde");
            listaViews l = Camera.main.GetComponent<listaViews>();
            l.activarPaneles(panelsReferencia.panels.pnlLogin);
        }
    }
    /// <summary>
    /// After each of these three calls, exactly one panel is active.
    /// </summary>
    public void goPnlUno()
    {
        pnlUno.SetActive(true);
        pnlDos.SetActive(false);
        pnlTres.SetActive(false);
    }
    public void goPnlDos()
    {
        pnlUno.SetActive(false);
        pnlDos.SetActive(true);
        pnlTres.SetActive(false);
    }
    public void goPnlTres()
    {
        pnlUno.SetActive(false);
        pnlDos.SetActive(false);
        pnlTres.SetActive(true);
    }
}
