/*
 * Sends SaveData to PanelImpostaUM, then hides that panel and both background panels.
 */
using UnityEngine;

public class SaveUM : MonoBehaviour {

	public GameObject  PanelImpostaUM;
	public GameObject PanelBkg1;
	public GameObject PanelBkg2;

	public void saveDataUm(){
		PanelImpostaUM.SendMessage ("SaveData");
		PanelImpostaUM.SetActive (false);
		PanelBkg1.SetActive (false);
		PanelBkg2.SetActive (false);
	}
}
