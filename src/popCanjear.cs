/*
 * Polls the server for a pending redemption request that belongs to the current user, and lets the
 * user accept or reject it. OnEnable shows the user id and sets buscarCanje. Update then starts
 * consultCanje on every frame. consultCanje clears the flag, runs getCanje, waits tiempoEspera
 * seconds, and sets the flag again only if nothing was found. getCanje stores idCanje and puntos
 * and shows the confirm panel. aceptoCanje and denegoCanje then update that same record, so they
 * depend on getCanje having filled those fields first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class popCanjear : MonoBehaviour {
    public GameObject codigo;
    public GameObject confirm;
    public GameObject ptsConfirm;
    public GameObject ptsPnl;
    /// <summary>
    /// Gate for polling: the next consultCanje only queries while this is true, and it is cleared
    /// before the query so that runs started in the meantime return at once.
    /// </summary>
    public bool buscarCanje;
    /// <summary>
    /// Set by getCanje; once it is true, consultCanje stops re-arming buscarCanje, so polling halts
    /// until activeCanje or OnEnable sets the gate again.
    /// </summary>
    public bool encontrado;
    private string idCanje;
    private int puntos;
    private manager m;
    float tiempoEspera = 5f;
    void Awake()
    {
        m = Camera.main.GetComponent<manager>();
    }
    void OnEnable()
    {
        codigo.GetComponent<Text>().text = "Codigo: " + m.usuario.id;
        buscarCanje = true;
    }
    void Update()
    {
        // A new consultCanje starts every frame, but only a run that finds buscarCanje true sends
        // a request; this gate is what limits the request rate.
        StartCoroutine("consultCanje");
    }
    public void activeCanje() {
        buscarCanje = true;
    }
    public void disableCanje()
    {
        buscarCanje = false;
    }
    IEnumerator consultCanje() {

        if (buscarCanje)
        {
            // Cleared before yielding, so the coroutines started on the following frames skip the
            // query while this one waits.
            buscarCanje = false;
            yield return StartCoroutine("getCanje");
            yield return new WaitForSeconds(tiempoEspera);
            // With tiempoEspera at 5, a miss schedules the next request about five seconds after
            // the previous reply arrived.
            if (!encontrado)
            {
                buscarCanje = true;
            }
        }
    }
   
    IEnumerator getCanje() {
        // Requests at most one type-5 action for this user that is still unconfirmed (confirmada
        // 0).
        WWW wCanje = Camera.main.GetComponent<manager>().getWWWJson("get", "accion", "{\"idTipo\":\"5\",\"idAppUser\":\"" + m.usuario.id + "\",\"confirmada\":\"0\",\"@limit\":\"1\"}");
       
        yield return wCanje;
        if (string.IsNullOrEmpty(wCanje.error))
        {
            Debug.Log(wCanje.text);
            JSONObject JAccionCompra = new JSONObject(wCanje.text);
            // An empty JSON array means there is no pending request, and polling goes on.
            if (wCanje.text != "[]" && JAccionCompra != null)
            {
                Debug.Log(JAccionCompra.str);
                // With @limit 1 there is at most one entry; if several came back, the last one
                // would set idCanje and puntos.
                foreach (var obj in JAccionCompra.list)
                {
                    Debug.Log(obj.GetField("id").str + " Id Canje");
                    Debug.Log(obj.GetField("puntos").str + " Puntos");
                    idCanje = obj.GetField("id").str;
                    puntos = int.Parse(obj.GetField("puntos").str);
                }


                ptsConfirm.GetComponent<Text>().text = puntos.ToString() + " Puntos";


                encontrado =  true;
                confirm.SetActive(true);
                
            }
            else
            {
                 encontrado =  false;
                
                Debug.Log("No hay registros");
            }
        }
        else
        {
            Camera.main.GetComponent<manager>().sendMsj("warning", "Revisa tu conexion a internet");
        }
    }

    public void aceptoCanje()
    {
        Camera.main.GetComponent<manager>().sendMsj("loading", null);
        StartCoroutine("setConfirmado");
    }
    IEnumerator setConfirmado() {

        // The check uses the locally cached balance before any request. With 120 points and a
        // request of 50, the put is sent; with 40, a warning is shown and the record stays
        // unconfirmed.
        if (m.usuario.puntos >= puntos)
        {
            WWW wCanjeConf = Camera.main.GetComponent<manager>().getWWWJson("put", "accion", "{\"@where\":\"id=" + idCanje + "\",\"confirmada\":\"1\",\"idAppUser\":\"" + m.usuario.id + "\"}");
                       
            yield return wCanjeConf;
            if (string.IsNullOrEmpty(wCanjeConf.error))
            {
                // The new balance is computed locally, e.g. 120 - 50 = 70, and written to both the
                // label and m.usuario.
                int PuntosNuevos = m.usuario.puntos - puntos;
                ptsPnl.GetComponent<Text>().text = PuntosNuevos.ToString() + " Puntos";
                m.usuario.puntos = PuntosNuevos;
                Camera.main.GetComponent<manager>().sendMsj("success", "Canjeado");
                // Deactivating the panel stops Update and its coroutines, so polling ends until
                // OnEnable runs again.
                gameObject.SetActive(false);
            }
            else
            {
                Camera.main.GetComponent<manager>().sendMsj("warning", "Revisa tu conexion a internet");
            }
        }
        else {
            Camera.main.GetComponent<manager>().sendMsj("warning", "Tus puntos son insuficientes, sigue comprando en tu tienda favorita");
        }
    }
    public void denegoCanje()
    {
        Camera.main.GetComponent<manager>().sendMsj("loading", null);
        StartCoroutine("denegarAccionCanje");
    }
    IEnumerator denegarAccionCanje()
    {
         // Marks the same record as rejected with confirmada -1; unlike the accept path, this
         // checks no points and sends no user id.
         WWW wCanjeConf = Camera.main.GetComponent<manager>().getWWWJson("put", "accion", "{\"@where\":\"id=" + idCanje + "\",\"confirmada\":\"-1\" }");
        yield return wCanjeConf;
        if (string.IsNullOrEmpty(wCanjeConf.error))
        {
            Camera.main.GetComponent<manager>().sendMsj("success", "El canje ha sido cancelado");
            gameObject.SetActive(false);
        }
        else
        {
            Camera.main.GetComponent<manager>().sendMsj("warning", "Revisa tu conexion a internet");
        }
    }

}
