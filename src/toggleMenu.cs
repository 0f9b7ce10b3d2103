/*
 * Makes this object's Button switch the menu object between active and inactive on each click.
 */
using UnityEngine;
using UnityEngine.UI;

public class toggleMenu : MonoBehaviour {
	public GameObject menu;
	// Use this for initialization
	void Awake () {
		GetComponent<Button> ().onClick.AddListener (() => {
			menu.SetActive(!menu.activeSelf);
			Debug.Log("Show Menu");
		});
	}
}
