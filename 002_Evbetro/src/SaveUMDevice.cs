/*
 * Sends SaveData to PanelImpostaUMDevice, which does the saving, then hides it and both background
 * panels.
 */
using UnityEngine;
using UnityEngine.UI;

public class SaveUMDevice : MonoBehaviour {

	public GameObject PanelImpostaUMDevice;
	public GameObject PanelBkg1;
	public GameObject PanelBkg2;


	public void saveDataUm(){
		PanelImpostaUMDevice.SendMessage ("SaveData");
		PanelImpostaUMDevice.SetActive (false);
		PanelBkg1.SetActive (false);
		PanelBkg2.SetActive (false);
	}
}
