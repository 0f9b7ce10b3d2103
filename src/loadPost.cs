/*
 * Fills a scrolling grid with post panels page by page. Update checks two marker objects, one
 * below and one above the grid, against the camera's view. When a marker is visible and its flag
 * allows, getOlds or getNews builds a query, getPost fetches it through the manager, and
 * createPost adds one panel per post and moves the idLastPost and idTopPost bounds. The showOld
 * and showNew flags are cleared when a request starts and set again once its panels exist, so each
 * marker runs one request at a time. A repeating coroutine checks every 15 seconds for posts newer
 * than idTopPost.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class loadPost : MonoBehaviour
{
    public GameObject pnlPadreScroll;
    public GameObject pnlGrid;
    public GameObject pnlPostPrefab;
    public GameObject ventana;
    Texture2D curImage;
    public GameObject txtAyudaDown;
    public GameObject loadOlds;
    public GameObject txtAyudaUp;
    public GameObject loadNews;
    int LimitPost = 4;
    /// <summary>
    /// Lowest id loaded by older-page requests; getOlds sends it as the id&lt; bound and leaves out
    /// the where clause while it equals the empty string.
    /// </summary>
    public string idLastPost;
    /// <summary>
    /// Highest id shown; it is the id&gt; bound for newer posts, and polling does nothing while it
    /// is empty.
    /// </summary>
    public string idTopPost = string.Empty;
    /// <summary>
    /// Frustum planes of the main camera, computed once in Start and reused by every Update.
    /// </summary>
    Plane[] rangoVisible;
    JSONObject jsonService;
    string txtService;
    bool showOld = true;
    public bool showNew = true;
    float sleepUntil;
    /// <summary>
    /// Re-enabling the component lets both markers trigger again, even after an empty page switched
    /// them off.
    /// </summary>
    void OnEnable()
    {
        showOld = true;
        showNew = true;
    }

    void Start()
    {
        RectTransform w = pnlPadreScroll.GetComponent<RectTransform>();
        GridLayoutGroup grid = pnlGrid.GetComponent<GridLayoutGroup>();
        // Each cell is half the panel width and about 1.618 times as tall; a 1000-unit panel gives
        // cells of 500 by 809.
        int size = (int)System.Math.Round(w.rect.width / 2, 0);
        int alto = (int)System.Math.Round(w.rect.width / 2 * 1.6180033, 0);
        grid.cellSize = new Vector2(size, alto);
        rangoVisible = GeometryUtility.CalculateFrustumPlanes(Camera.main);
        txtAyudaDown.SetActive(true);
        loadOlds.SetActive(true);
        StartCoroutine(hayNuevosPost());

    }

    void Update()
    {
        
        // The marker needs a Collider; the flag is cleared before the request so later frames
        // don't start another one while it runs.
        if (GeometryUtility.TestPlanesAABB(rangoVisible, loadOlds.GetComponent<Collider>().bounds) && showOld)
        {
            showOld = false;
            getOlds();
        }
        if (GeometryUtility.TestPlanesAABB(rangoVisible, loadNews.GetComponent<Collider>().bounds) && showNew)
        {
            showNew = false;
            getNews();
        }
    }
    /// <summary>
    /// On a non-empty answer this only reveals the upper marker; the posts themselves load once
    /// that marker is seen. Each cycle starts a fresh copy of the coroutine instead of looping.
    /// </summary>
    IEnumerator hayNuevosPost()
    {
        
        yield return new WaitForSeconds(15f);
        if (!string.IsNullOrEmpty(idTopPost))
        {
            WWW w = Camera.main.GetComponent<manager>().getWWWJson(
                          "get",
                          "post",
                          "{\"@limit\":\"" + LimitPost + "\",\"@where\":\"id>" + idTopPost + "\"}"
                      );
            yield return w;
            if (string.IsNullOrEmpty(w.error) && w.text != "[]")
            {
                Debug.Log(w.text);
                JSONObject jsonService = new JSONObject(w.text);
                if (jsonService != null)
                {
                    txtAyudaUp.SetActive(true);
                    loadNews.SetActive(true);
                }
            }
        }

        StartCoroutine(hayNuevosPost());
    }

    public void getNews()
    {
        Debug.Log("Traigo nuevos post");
        StartCoroutine(getPost(
            "{\"@limit\":\"" + LimitPost + "\",\"@where\":\"id>" + idTopPost + "\"}",
            true));
    }

    public void getOlds()
    {
        // With LimitPost 4 and idLastPost "120" the second form is {"@order":"id
        // desc","@limit":"4","@where":"id<120"}.
        string urlService = "{\"@order\":\"id desc\",\"@limit\":\"" + LimitPost + "\"}";
        if (idLastPost != string.Empty)
        {
            urlService = "{\"@order\":\"id desc\",\"@limit\":\"" + LimitPost + "\",\"@where\":\"id<" + idLastPost + "\"}";
        }
        StartCoroutine(getPost(urlService));
    }

    /// <summary>
    /// An answer of "[]" ends that direction: its marker and hint are hidden and the flag stays
    /// false. After a request error both cached results are null, so nothing is created and the
    /// flag also stays false until OnEnable.
    /// </summary>
    IEnumerator getPost(string urlService, bool news = false)
    {
        //call to service
        Debug.Log(urlService);
        WWW w = Camera.main.GetComponent<manager>().getWWWJson(
                       "get",
                       "post",
                       urlService);
        yield return w;
        if (string.IsNullOrEmpty(w.error))
        {
            txtService = w.text;
            if (w.text != "[]")
            {
                Debug.Log(w.text);
                jsonService = new JSONObject(w.text);
            }
        }
        else
        {
            txtService = null;
            jsonService = null;
            Camera.main.GetComponent<manager>().sendMsj("error", "Fallo en getPost " + w.error + " \n " + w.url, true);
        }
        //Call to create 
        if (txtService != "[]")
        {
            if (jsonService != null)
            {
                Debug.Log(txtService);
                // The flag is restored only after createPost has finished, image downloads
                // included.
                yield return StartCoroutine(createPost(jsonService, news));
                if (news)
                {
                    showNew = true;
                }
                else
                {
                    showOld = true;
                }
            }

        }
        else
        {
            Debug.Log("Mensaje");
            if (news)
            {
                txtAyudaUp.SetActive(false);
                loadNews.SetActive(false);
                showNew = false;
            }
            else
            {
                loadOlds.SetActive(false);
                txtAyudaDown.SetActive(false);
                showOld = false;
            }
        }

    }

    /// <summary>
    /// The texture is handed back through curImage because a coroutine returns nothing; clearing it
    /// first keeps a failed download from reusing the previous post's image, so callers must yield
    /// on this coroutine before reading it.
    /// </summary>
    IEnumerator loadTextureFromUrl(string url)
    {
        curImage = null;
        UnityWebRequest www = UnityWebRequestTexture.GetTexture(url);
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            // Get downloaded texture
            curImage = DownloadHandlerTexture.GetContent(www);            
        }
        www.Dispose();
    }

    /// <summary>
    /// Each panel stays inactive while it is filled. Newer posts are moved to the top one by one,
    /// so the last one processed ends up first. A missing Facebook or web link hides the first or
    /// second child of pnlSend, and backslashes are stripped from links and image addresses.
    /// </summary>
    IEnumerator createPost(JSONObject json, bool news)
    {
        foreach (JSONObject post in json.list)
        {
            Debug.Log("Id: " + post.GetField("id").str);
            GameObject pnlPost = Instantiate(pnlPostPrefab);
            pnlPost.transform.SetParent(pnlGrid.transform);
            if (news)
            {
                pnlPost.transform.SetAsFirstSibling();
            }
            pnlPost.SetActive(false);
            pnlPost.transform.Find("txtTitle").GetComponent<Text>().text = Camera.main.GetComponent<manager>().decodeUTF8(post.GetField("titulo").str);
            pnlPost.transform.Find("txtDes").GetComponent<Text>().text = Camera.main.GetComponent<manager>().decodeUTF8(post.GetField("mensaje").str);
            if (!post.GetField("info").IsNull && post.GetField("info").str != string.Empty)
            {
                pnlPost.transform.Find("txtInfo").GetComponent<Text>().text = Camera.main.GetComponent<manager>().decodeUTF8(post.GetField("info").str);
            }
            pnlPost.transform.Find("txtId").GetComponent<Text>().text = post.GetField("id").str;
            if (!post.GetField("linkFb").IsNull && post.GetField("linkFb").str != string.Empty)
            {
                pnlPost.transform.Find("txtFb").GetComponent<Text>().text = post.GetField("linkFb").str.Replace("\\", string.Empty);
            }
            else
            {
                pnlPost.transform.Find("pnlSend").transform.GetChild(0).gameObject.SetActive(false);
            }
            if (!post.GetField("linkWeb").IsNull && post.GetField("linkWeb").str != string.Empty)
            {
                pnlPost.transform.Find("txtFbPage").GetComponent<Text>().text = post.GetField("linkWeb").str.Replace("\\", string.Empty);
            }
            else
            {
                pnlPost.transform.Find("pnlSend").transform.GetChild(1).gameObject.SetActive(false);
            }
            if (!post.GetField("linkImg").IsNull)
            {
                string urlImg = post.GetField("linkImg").str.Replace("\\", string.Empty);
                yield return StartCoroutine(loadTextureFromUrl(urlImg));
                if (curImage != null)
                {
                    Sprite foto = Sprite.Create(curImage, new Rect(0, 0, curImage.width,curImage.height),
                                     new Vector2(0, 0));
                    pnlPost.transform.Find("pnlImg").transform.Find("imgPublish").GetComponent<Image>().sprite = foto;
                }
            }

            pnlPost.GetComponent<pnlPublicacion>().ventana = ventana;
            pnlPost.transform.localScale = new Vector3(1, 1, 1);
            pnlPost.transform.localPosition = new Vector3(pnlGrid.transform.localPosition.x, pnlGrid.transform.localPosition.y, 0);
            pnlPost.name = post.GetField("id").str;
            pnlPost.SetActive(true);
            // The first post ever loaded sets idTopPost, every post of a newer batch overwrites
            // it, and every post of an older batch overwrites idLastPost; an older page 120, 119,
            // 118, 117 leaves idLastPost at "117".
            if (idTopPost == string.Empty)
            {
                idTopPost = post.GetField("id").str;
            }
            else if (news)
            {
                idTopPost = post.GetField("id").str;
            }
            if (!news)
            {
                idLastPost = post.GetField("id").str;
            }
        }

    }
}
