/*
 * Sends SaveData to PanelAggiungiSub, then hides that panel and both background panels.
 */
using UnityEngine;

public class SaveSub : MonoBehaviour {

	public GameObject PanelAggiungiSub;
	public GameObject PanelBkg1;
	public GameObject PanelBkg2;


	public void saveDataSub(){
		PanelAggiungiSub.SendMessage ("SaveData");
		PanelAggiungiSub.SetActive (false);
		PanelBkg1.SetActive (false);
		PanelBkg2.SetActive (false);
	}
}
