// Stand-in for the share-sheet plug-in's component: a phone's share sheet is not rebuilt, the text given is logged.
using UnityEngine;

public class NativeShare : MonoBehaviour
{
	public void ShareScreenshotWithText(string text)
	{
		Debug.Log("Compartir: " + text);
	}
}
