/*
 * Saves nothing itself: it hides PanelSosteProfonde (found by name, so it must be active) and both
 * background panels, and shows GuiManager.PanelConferma.
 */
using UnityEngine;

public class SaveSosteProfonde : MonoBehaviour {

	public GUIManager GuiManager;
	public GameObject PanelBkg1;
	public GameObject PanelBkg2;

	public void saveData(){
		GameObject.Find ("PanelSosteProfonde").SetActive (false);
		GuiManager.PanelConferma.SetActive (true);
		PanelBkg1.SetActive (false);
		PanelBkg2.SetActive (false);
	}
}
