using Evbetro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Receives FillData from GUIManager.OpenCambiaNome: shows the connected device's stored name and
/// diver in the fields SaveNomeDevice reads.
/// </summary>
public class PnlCambiaNome : MonoBehaviour
{
  public GameObject if_nomeDev;
  public GameObject if_nomeSub;

  public void FillData()
  {
    // SaveNomeDevice writes the names straight to the Device table, so the device is reloaded.
    Globals.ConnectedDevice.Load();
    this.if_nomeDev.GetComponent<InputField>().text = Globals.ConnectedDevice.msname;
    this.if_nomeSub.GetComponent<InputField>().text = Globals.ConnectedDevice.msNomeSub;
  }
}
