/*
 * Sends SaveData to PanelFormatoOra, then hides it and both background panels. It is found by
 * name, so it must be active.
 */
using UnityEngine;

public class SaveFormatoOra : MonoBehaviour {

	public GameObject PanelFormatoOra;
	public GameObject PanelBkg1;
	public GameObject PanelBkg2;

	public void saveData(){
		PanelFormatoOra.SendMessage ("SaveData");
		GameObject.Find ("PanelFormatoOra").SetActive (false);
		PanelBkg1.SetActive (false);
		PanelBkg2.SetActive (false);
	}
}
