/*
 * Sends SaveData to PanelImpostaLingua, then hides that panel along with both background panels.
 */
using UnityEngine;

public class SaveLingua : MonoBehaviour {

	public GameObject PanelImpostaLingua;
	public GameObject PanelBkg1;
	public GameObject PanelBkg2;

	public void saveDataLingua(){
		PanelImpostaLingua.SendMessage ("SaveData");
		PanelImpostaLingua.SetActive (false);
		PanelBkg1.SetActive (false);
		PanelBkg2.SetActive (false);
	}
}
