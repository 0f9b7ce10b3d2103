/*
 * Fills a container with one button for each dictionary entry and links every button back to the
 * caller's result objects. show stores the options and the two result targets, then createOpcions
 * rebuilds the list. Clicking a generated row runs ButtonVertical.click, which copies that row's
 * labels into the targets and hides this listBox's object.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class listBox : MonoBehaviour {
	public GameObject prefabPadre;
	public GameObject prefabButton;
	public Dictionary<int,string> opciones;
	GameObject textResultObject;
	GameObject keyResultObject;
	public void show(Dictionary<int,string> opciones, GameObject keyResultObject,GameObject textResultObject){
		this.opciones = opciones;
		this.keyResultObject = keyResultObject;
		this.textResultObject = textResultObject;
		createOpcions();
	}
	public void createOpcions(){
		// Clears the rows left by an earlier show call so repeated calls don't stack duplicates.
		foreach(Transform child in prefabPadre.transform){
			Destroy(child.gameObject);
		}
		foreach(var opcion in opciones){
			
			GameObject prefab =  Instantiate(prefabButton);
			prefab.transform.SetParent(prefabPadre.transform); // setting button's parent to your container
			prefab.SetActive(true);
			// The value goes to the visible Text label, and the key, as a string, goes to the Key
			// label that is later copied back.
			prefab.transform.Find("Text").GetComponent<Text>().text = opcion.Value;
			prefab.transform.Find("Key").GetComponent<Text>().text = opcion.Key.ToString();
			prefab.transform.GetComponent<ButtonVertical>().keyResultObject = keyResultObject;
			prefab.transform.GetComponent<ButtonVertical>().textResultObject = textResultObject;
			// Each row hides this listBox's own object when clicked, not the container.
			prefab.transform.GetComponent<ButtonVertical>().panelContent = transform.gameObject;
			prefab.transform.localScale = new Vector3(1,1,1);
			prefab.transform.localPosition = new Vector3(prefabPadre.transform.localPosition.x,prefabPadre.transform.localPosition.y, 0f);
			prefab.SetActive(true);
		}
	}
}
