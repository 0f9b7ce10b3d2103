/*
 * Switches the visible screen. activarPaneles turns on the vista whose enum entry matches and
 * turns off every other one. It then applies that entry's menu, top bar and title settings. Start
 * opens the login panel, and buttons and manager call activarPaneles through the main camera.
 */
using UnityEngine;
using UnityEngine.UI;

public class listaViews : MonoBehaviour {
	public GameObject topBar;
	public GameObject Menu;
	public GameObject topBarTexto;
	public panelsReferencia[] referencias = new panelsReferencia[0];
	// Use this for initialization
	void Start () {
		activarPaneles (panelsReferencia.panels.pnlLogin);
	}
	public void activarPaneles(panelsReferencia.panels panelActivo){
		for(int i =0; i< referencias.Length;i++){
			referencias[i].vista.SetActive(panelActivo == referencias[i].paneles);
			if(panelActivo == referencias[i].paneles){
				// The menu and top bar are only toggled together when Menu is assigned.
				if(Menu != null){
					Menu.SetActive(referencias[i].showMenu);
					topBar.SetActive(referencias[i].showMenu);

				}
				// The title is only changed, and its visibility only set, when its current text
				// differs from the entry's textMenu.
				if(topBarTexto != null)
					if(topBarTexto.GetComponent<Text>().text != referencias[i].textMenu){
					Debug.Log("cambio txt"+ topBarTexto.GetComponent<Text>().text);
					topBarTexto.SetActive(referencias[i].showMenu);
					topBarTexto.GetComponent<Text>().text = referencias[i].textMenu;
				}
				
			}
		}
	}
}
/// <summary>
/// Serializable so the referencias array can be edited entry by entry in the Inspector.
/// </summary>
[System.Serializable]
public class panelsReferencia{
	public enum panels {pnlLogin,pnlRegistro,pnlPost,pnlPerfil,pnlPuntos,pnlRemenber};
	public panels paneles;
	public GameObject vista;
	public string textMenu;
	public bool showMenu = true;

}
