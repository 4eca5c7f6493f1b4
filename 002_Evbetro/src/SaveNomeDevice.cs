/*
 * Writes the connected device's new name and diver name to the Device table, then clears the
 * inputs and closes the panel. With no device connected it only shows a warning in StatusText.
 */
using UnityEngine;
using UnityEngine.UI;
using Evbetro;

public class SaveNomeDevice : MonoBehaviour {

	public GUIManager GuiManager;
	public GameObject PanelBkg1;
	public GameObject PanelBkg2;
	public GameObject if_nomeDev;
	public GameObject if_nomeSub;

	/// <summary>
	/// Each non-empty field is written by its own UPDATE matched on serial_number and model_type.
	/// An empty field leaves its column unchanged.
	/// </summary>
	public void saveData(){
		string newname= if_nomeDev.GetComponent<InputField>().text;
		string newsub= if_nomeSub.GetComponent<InputField>().text;
		// A null serial number means no device is connected, and the panel then stays open.
		if (Globals.ConnectedDevice.msserial_number != null) {
			
			if (newname != string.Empty) {
				Globals.Db.Open ();
				Globals.Db.ExecuteQuery ("UPDATE Device SET name = " + Globals.Db.DBFormat.TextToDb (newname.ToString ()) + " WHERE serial_number = " + Globals.Db.DBFormat.TextToDb (Globals.ConnectedDevice.msserial_number.ToString ()) + " AND model_type = " + Globals.ConnectedDevice.mnmodel_type);
				Globals.Db.Close ();
			}

			if (newsub != string.Empty) {
				Globals.Db.Open ();
				Globals.Db.ExecuteQuery ("UPDATE Device SET NomeSub = " + Globals.Db.DBFormat.TextToDb (newsub.ToString ()) + " WHERE serial_number = " + Globals.Db.DBFormat.TextToDb (Globals.ConnectedDevice.msserial_number.ToString ()) + " AND model_type = " + Globals.ConnectedDevice.mnmodel_type);
				Globals.Db.Close ();
			}


			// PanelConferma is shown only when Globals.NewDeviceFound is false.
			if (!Globals.NewDeviceFound) {
				GuiManager.PanelConferma.SetActive (true);
			}

			// The status line changes only when both fields were filled. Language ID 1 gets its
			// own wording, IDs 2 to 5 share the English one, and other IDs leave the status as it
			// was.
			if (newname != string.Empty && newsub != string.Empty) {
				switch (Globals.ApplicationPreference.mnID_Lingua) {
				case 1: GameObject.Find ("StatusText").GetComponent<Text> ().text= "Assegnato il nome '"+newname+"' al dispositivo collegato. Subacqueo: "+ newsub; break;
				case 2: GameObject.Find ("StatusText").GetComponent<Text> ().text= "Connected device renamed in "+newname+ ". Scuba name is "+ newsub; break;
                case 3: GameObject.Find("StatusText").GetComponent<Text>().text = "Connected device renamed in " + newname + ". Scuba name is " + newsub; break;
                case 4: GameObject.Find("StatusText").GetComponent<Text>().text = "Connected device renamed in " + newname + ". Scuba name is " + newsub; break;
                case 5: GameObject.Find("StatusText").GetComponent<Text>().text = "Connected device renamed in " + newname + ". Scuba name is " + newsub; break;
                default: break;
				}
			}
			//resetto e chiudo pannello
			if_nomeDev.GetComponent<InputField>().text = string.Empty;
			if_nomeSub.GetComponent<InputField>().text = string.Empty;
			// GameObject.Find returns only active objects, so PanelCambiaNome must be active here.
			GameObject.Find ("PanelCambiaNome").SetActive (false);
			PanelBkg1.SetActive (false);
			PanelBkg2.SetActive (false);
		} else {
			// Language ID 1 gets one warning text, and any other ID gets the English one.
			if (Globals.ApplicationPreference.mnID_Lingua==1){
				GameObject.Find ("StatusText").GetComponent<Text> ().text= "ATTENZIONE: Collegare un dispositivo!";
			}else{
				GameObject.Find ("StatusText").GetComponent<Text> ().text= "WARNING: Device not connected!";
			}
		}
	}
}
