/*
 * Sends SaveData to PanelAggiungiLocalita, which does the actual saving, then hides it and both
 * background panels.
 */
using UnityEngine;

public class SaveLocalita : MonoBehaviour {

	public GameObject PanelAggiungiLocalita;
	public GameObject PanelBkg1;
	public GameObject PanelBkg2;


	public void saveDataLocalita(){
        PanelAggiungiLocalita.SendMessage("SaveData");
		PanelAggiungiLocalita.SetActive (false);
		PanelBkg1.SetActive (false);
		PanelBkg2.SetActive (false);
    }
}
