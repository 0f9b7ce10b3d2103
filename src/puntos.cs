/*
 * Handles the points screen: adding points from a purchase code, and the email verification that
 * must succeed before the points list is shown. OnEnable chooses the panel from
 * m.usuario.verificado. agregarPuntos checks the code and looks up an unclaimed type-4 action;
 * setPuntos then assigns that action to the user and adds its points locally. sendEmail and
 * verificaCoroutine fetch a verification record and keep its id and code in private fields.
 * confirmarCodigo compares the five typed fields with that code, and changeVerificarCoroutine puts
 * verificado 1 on the appuser whose id matches the stored record id.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Text.RegularExpressions;

public class puntos : MonoBehaviour
{
    public GameObject pnlScroll;
    public GameObject pnlVerificacion;
    private string emailVerificacion;
    private string idVerificacion;
    private string codigoVerificacion;
    public GameObject    n1;
    public GameObject    n2;
    public GameObject    n3;
    public GameObject    n4;
    public GameObject    n5;
    public GameObject puntosString;
    manager m;
    void Awake()
    {
        m = Camera.main.GetComponent<manager>();
    }
    void OnEnable()
    {
        // Only verificado equal to 1 shows the scroll panel and refreshes the balance; any other
        // value shows the verification panel.
        if (m.usuario.verificado == 1)
        {
            pnlScroll.SetActive(true);
            pnlVerificacion.SetActive(false);
           
            Camera.main.GetComponent<manager>().actualizarPuntos(puntosString);
        }
        else
        {
            pnlScroll.SetActive(false);
            pnlVerificacion.SetActive(true);
        }
    }
    public GameObject codAgregar;
    int puntosSum;

    public void initAgregarPuntos()
    {
        Camera.main.GetComponent<manager>().sendMsj("loading", null);
        StartCoroutine("agregarPuntos");
    }
    IEnumerator agregarPuntos() {
        string codigo = codAgregar.GetComponent<InputField>().text;
        // Only ASCII digits pass, so an empty field is rejected here too, and only digits reach
        // the @where clause built below.
        if (codigo == null || !Regex.IsMatch(codigo, "^[0-9]+$"))
        {
            Camera.main.GetComponent<manager>().sendMsj("error", "Verifica tu codigo");
            yield break;
        }
        // Looks for a type-4 action with this id that has no user yet; a code that is already
        // claimed, or belongs to another type, returns an empty array.
        WWW w = m.getWWWJson("get","accion", "{\"@where\":\"id="+codigo+" and idTipo=4 and idAppUser is null\"}");
        yield return w;
       
        if (string.IsNullOrEmpty(w.error))
        {
            
            Debug.Log("Asigna el cliente a la accion | " + w.text);
            if (w.text != "[]")
            {
                JSONObject JAccionCompra = new JSONObject(w.text);
                // Waited on so that the final message of this run comes from setPuntos.
                yield return StartCoroutine(setPuntos(JAccionCompra));

            }else {
                Camera.main.GetComponent<manager>().sendMsj("error", "Verifica tu codigo");
            }
        }
        else
        {
            Camera.main.GetComponent<manager>().sendMsj("error", "Revise su conexion a internet");
        }

    }
    IEnumerator setPuntos(JSONObject JAccionCompra) {
        // If the list is empty these defaults remain, so the put targets id -1 and no points are
        // added.
        int idAccion =-1;
        int puntos = 0;
        foreach (var obj in JAccionCompra.list)
        {
            idAccion = int.Parse(obj.GetField("id").str) ;
             puntos = int.Parse(obj.GetField("puntos").str);
        }

        // Claims the action by writing the current user id into it.
        WWW wResult = m.getWWWJson("put","accion", "{\"idAppUser\":\""+m.usuario.id.ToString()+"\",\"@where\":\"id="+idAccion.ToString()+"\"}");
        yield return wResult;
        Debug.Log("Resultado: " + wResult.text);
        if (!string.IsNullOrEmpty(wResult.error))
        {
            m.sendMsj("error", "Revise su conexion a internet");
        }
        else if (wResult.text != "null")
        {
            m.usuario.puntos += puntos;
            puntosString.GetComponent<Text>().text = m.usuario.puntos.ToString() + " Puntos";
            m.sendMsj("success", "Tus puntos han sido agregados");

        }
        else {
            m.sendMsj("error", "Codigo ya utilizado, revisa tu codigo y vuelve a intentarlo");
        }
    }
    public void sendEmail() {
        m.sendMsj("loading", null);
        string correo = m.usuario.email;
        // An empty stored email stops here, with a message that points the user to the profile.
        if (!correo.Equals(string.Empty))
        {
            emailVerificacion = correo;
            StartCoroutine(verificaCoroutine());
        }
        else {
            m.sendMsj("error", "No tienes un correo registrado, ve a tu perfil a agregar uno");
        }
    }

    private string getStrWsParams(string usuario)
    {
        // The email sits inside single quotes in the where clause, which is why it passes through
        // sqlStr.
        return "method=get&res=verification&param={\"@where\":\"email='" + sqlStr(usuario) + "'\"}";
    }

    private string sqlStr(string str)
    {
        // Null and empty strings are returned unchanged; otherwise each ' is doubled, e.g. O'Neil
        // becomes O''Neil.
        if (string.IsNullOrEmpty(str))
        {
            return str;
        }
        return str.Replace("'", "''");
    }
    IEnumerator verificaCoroutine()
    {
        WWW w = m.getWWWJson("get", "verification", getStrWsParams(emailVerificacion));
        yield return w;
        Debug.Log(w.error);

        if (!string.IsNullOrEmpty(w.error))
        {
            m.sendMsj("error", w.error + w.url);
        }
        else
        {
            // An empty array means there is no verification record for that email.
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
                    string estadoV = string.Empty;
                    // If several records come back, the id, code and estado of the last one are
                    // kept.
                    foreach (var obj in jsonRegistros.list)
                    {
                        id = obj.GetField("id").str;
                        cod = obj.GetField("codigo").str;
                        estadoV = obj.GetField("estado").str;
                    }
                    // Only estado 1 is accepted. The code is then kept for confirmarCodigo and the
                    // loading message is cleared.
                    if (estadoV.Equals("1"))
                    {
                        m.sendMsj("loading", string.Empty, false);
                        Debug.Log("codigo: " + cod);
                        idVerificacion = id;
                        codigoVerificacion = cod;
                        m.sendMsj("info", "Ve a tu correo para obtener el codigo de confirmacion");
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

    
    public void confirmarCodigo()
    {
        string n1text = n1.GetComponent<InputField>().text;
        string n2text = n2.GetComponent<InputField>().text;
        string n3text = n3.GetComponent<InputField>().text;
        string n4text = n4.GetComponent<InputField>().text;
        string n5text = n5.GetComponent<InputField>().text;
        // Joins the first field, a dash and the other four fields, e.g. A, B, C, D, E gives
        // A-BCDE; the comparison ignores case.
        string cod = n1text + "-" + n2text + n3text + n4text + n5text;
        // This fails while no code has been fetched, because codigoVerificacion is still null.
        if (codigoVerificacion != null && cod.ToLower().Equals(codigoVerificacion.ToLower()))
        {
            guardarVerificacion();
        }
        else
        {
            m.sendMsj("error", "Codigo invalido verifica tu codigo o vuelve a enviar otro codigo");
        }
    }
    public  void guardarVerificacion()
    {
        StartCoroutine(changeVerificarCoroutine());
    }

    IEnumerator changeVerificarCoroutine()
    {
        string verificadoStr = "1";
        yield return Camera.main.GetComponent<manager>().callServiceCoroutine("method=put&res=appuser&param={\"@where\":\"id=" + idVerificacion + "\",\"verificado\":\"" + verificadoStr + "\"}");
        // callServiceCoroutine leaves the reply in m.wText. Only [] counts as success; {"id":0}
        // and any other body are reported as a connection problem.
        if (Camera.main.GetComponent<manager>().wText == "{\"id\":0}")
        {
            Camera.main.GetComponent<manager>().sendMsj("error", "Conexion inestable por favor vuelva a intentarlo más tarde");
        }
        else if (Camera.main.GetComponent<manager>().wText == "[]")
        {
            m.sendMsj("loading", string.Empty, false);
            Camera.main.GetComponent<manager>().sendMsj("success", "Verificado exitosamente");
            m.usuario.verificado = 1;
            pnlScroll.SetActive(true);
            pnlVerificacion.SetActive(false);
            Camera.main.GetComponent<manager>().actualizarPuntos(puntosString);
        }
        else {
            // An unexpected reply also sends the user back to the login panel.
            Camera.main.GetComponent<manager>().sendMsj("error", "Conexion inestable por favor vuelva a intentarlo más tarde");
            listaViews l = Camera.main.GetComponent<listaViews>();
            l.activarPaneles(panelsReferencia.panels.pnlLogin);
        }

    }
}
