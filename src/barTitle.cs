/*
 * At start, shows the man button when the current user's genero flag is true and the woman button
 * otherwise.
 */
using UnityEngine;

public class barTitle : MonoBehaviour {
	public GameObject btnMan;
	public GameObject btnWoman;

	private manager m;

	void Awake(){m = Camera.main.GetComponent<manager>();}
	// Use this for initialization
	void Start () {
		btnMan.SetActive(m.usuario.genero);
		btnWoman.SetActive(!m.usuario.genero);
	}
}
