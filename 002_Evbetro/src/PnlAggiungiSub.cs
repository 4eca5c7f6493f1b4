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
    GameObject.Find("PanelListaSubacquei/SelectedID").GetComponent<Text>().text = "0";
  }

  public void SaveData()
  {
    string str1 = this.InputFieldNomeSub.GetComponent<InputField>().text.ToString();
    string str2 = this.InputFieldCognomeSub.GetComponent<InputField>().text.ToString();
    string str3 = this.InputFieldDanID.GetComponent<InputField>().text.ToString();
    string str4 = this.InputFieldDanPass.GetComponent<InputField>().text.ToString();
    Subacqueo subacqueo = new Subacqueo(Globals.Db);
    // SelectedID "0" means a new diver, and any other value is the id being edited. Non-numeric
    // text makes Convert.ToInt32 throw FormatException.
    int num = Convert.ToInt32(GameObject.Find("PanelListaSubacquei/SelectedID").GetComponent<Text>().text);
    if (num != 0)
      subacqueo = new Subacqueo(Convert.ToInt32(num), Globals.Db);
    subacqueo.msnome = str1;
    subacqueo.mscognome = str2;
    subacqueo.msDan_ID = str3;
    subacqueo.msDan_Password = str4;
    subacqueo.Save();
    // Fields are cleared by scene name through GameObject.Find, not through the assigned
    // references. Each name must exist in the scene, or Find returns null.
    GameObject.Find("InputFieldNomeSub").GetComponent<InputField>().text = string.Empty;
    GameObject.Find("InputFieldCognomeSub").GetComponent<InputField>().text = string.Empty;
    GameObject.Find("InputFieldDanID").GetComponent<InputField>().text = string.Empty;
    GameObject.Find("InputFieldDanPassword").GetComponent<InputField>().text = string.Empty;
    GameObject.Find("PanelListaSubacquei/SelectedID").GetComponent<Text>().text = "0";
    // Divers are refilled before the dive lists and before DtSubacquei is serialized for
    // AppManager.
    Subacqueo.fillSubacquei();
    FreeDive.fillFreeDive();
    GaugeDive.fillGaugeDive();
    ScubaDive.fillScubaDive();
    GameObject.Find("AppManager").SendMessage("SetupTableSub", (object) JsonConvert.SerializeObject((object) Globals.DtSubacquei));
    GameObject.Find("ScrollerController").SendMessage("Reload");
    this.GuiManager.PanelConferma.SetActive(true);
  }
}
