/*
 * Acts on one post panel built by createPost, reading the title, description, info, links and id
 * back from the panel's own text children. showBig copies the image and texts into the shared
 * enlarged window. share opens that window and then shares the title with the web link, and link
 * opens the Facebook link text.
 */
using UnityEngine;
using UnityEngine.UI;
public class pnlPublicacion : MonoBehaviour
    {
    public GameObject ventana;
    public string textCustomUser;
    string titulo;
    string idFb;
    string idFbPage;

    public void showBig()
    {
        ventana.SetActive(true);
        ventana.transform.Find("pnlImg").transform.Find("imgPublish").GetComponent<Image>().sprite = transform.Find("pnlImg").transform.Find("imgPublish").GetComponent<Image>().sprite;
        ventana.transform.Find("Title").GetComponent<Text>().text = transform.Find("txtTitle").GetComponent<Text>().text;
        ventana.transform.Find("Des").GetComponent<Text>().text = transform.Find("txtDes").GetComponent<Text>().text;
        ventana.transform.Find("PanelInfo").GetChild(0).transform.Find("Text").GetComponent<Text>().text = transform.Find("txtInfo").GetComponent<Text>().text;
    }

    public void share()
    {
        showBig();
        idFbPage = transform.Find("txtFbPage").GetComponent<Text>().text;
        titulo = transform.Find("txtTitle").GetComponent<Text>().text;
        GetComponent<NativeShare>().ShareScreenshotWithText("Raltavex Premium Outlet Store - " + titulo + " \n " + idFbPage);
    }

    public void link()
    {
        idFb = transform.Find("txtFb").GetComponent<Text>().text;
        idFbPage = transform.Find("txtFbPage").GetComponent<Text>().text;
        Debug.Log(idFb);
        // txtFb holds whatever createPost wrote from linkFb; when that was empty, its button was
        // hidden.
        Application.OpenURL(idFb);
    }

    public string getIdPost()
    {
        return transform.Find("txtId").GetComponent<Text>().text;
    }
}
