/*
 * Handles picking one row of a list: it copies this row's Key and Text labels into the two result
 * Text objects, then hides the list panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonVertical : MonoBehaviour {
	public GameObject panelContent;
	public GameObject keyResultObject;
	public GameObject textResultObject;

	public void click(){
		keyResultObject.GetComponent<Text> ().text = transform.Find ("Key").GetComponent<Text>().text;
		textResultObject.GetComponent<Text> ().text = transform.Find ("Text").GetComponent<Text>().text;
		panelContent.SetActive (false);
	}
}
