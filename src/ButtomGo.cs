/*
 * Hooks this object's Button so each click asks the main camera's listaViews to show the
 * configured panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtomGo : MonoBehaviour {
	public panelsReferencia.panels panel;
	
	void Awake () {
		GetComponent<Button> ().onClick.AddListener (() => {
			
			Camera.main.GetComponent<listaViews>().activarPaneles(panel);

		});
	}
	
}
