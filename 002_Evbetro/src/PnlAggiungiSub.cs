/*
 * Saves a diver from the panel's first-name, last-name, ID and password fields, then clears the
 * fields and refreshes the diver and dive lists and the on-screen table. A hidden text holding an
 * ID chooses the action: "0" inserts a new diver, and any other number loads that diver and
 * overwrites it.
 */
using Evbetro;
using Evbetro.Data;
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.UI;

public class PnlAggiungiSub : MonoBehaviour
{
  public GameObject InputFieldNomeSub;
  public GameObject InputFieldCognomeSub;
  public GameObject InputFieldDanID;
  public GameObject InputFieldDanPass;
  public GUIManager GuiManager;

  private void Awake()
  {
    // Starting at "0" opens the panel in create mode.
    GameObject.Find("PanelListaSubacquei/SelectedID").GetComponent<Text>().text = "0";
  }

  public void SaveData()
  {
    string nome = this.InputFieldNomeSub.GetComponent<InputField>().text;
    string cognome = this.InputFieldCognomeSub.GetComponent<InputField>().text;
    string danId = this.InputFieldDanID.GetComponent<InputField>().text;
    string danPassword = this.InputFieldDanPass.GetComponent<InputField>().text;
    Subacqueo subacqueo = new Subacqueo(Globals.Db);
    // A non-numeric ID text throws here, before anything is saved.
    int selectedId = Convert.ToInt32(GameObject.Find("PanelListaSubacquei/SelectedID").GetComponent<Text>().text);
    if (selectedId != 0)
      subacqueo = new Subacqueo(selectedId, Globals.Db);
    subacqueo.msnome = nome;
    subacqueo.mscognome = cognome;
    subacqueo.msDan_ID = danId;
    subacqueo.msDan_Password = danPassword;
    subacqueo.Save();
    // The fields are cleared through scene lookups by object name, not through the assigned
    // references.
    GameObject.Find("InputFieldNomeSub").GetComponent<InputField>().text = string.Empty;
    GameObject.Find("InputFieldCognomeSub").GetComponent<InputField>().text = string.Empty;
    GameObject.Find("InputFieldDanID").GetComponent<InputField>().text = string.Empty;
    GameObject.Find("InputFieldDanPassword").GetComponent<InputField>().text = string.Empty;
    // Resetting to "0" makes the next save create a new diver.
    GameObject.Find("PanelListaSubacquei/SelectedID").GetComponent<Text>().text = "0";
    Subacqueo.fillSubacquei();
    FreeDive.fillFreeDive();
    GaugeDive.fillGaugeDive();
    ScubaDive.fillScubaDive();
    // The diver table is refilled above before it is serialized to JSON for SetupTableSub.
    GameObject.Find("AppManager").SendMessage("SetupTableSub", JsonConvert.SerializeObject(Globals.DtSubacquei));
    GameObject.Find("ScrollerController").SendMessage("Reload");
    this.GuiManager.PanelConferma.SetActive(true);
  }
}
