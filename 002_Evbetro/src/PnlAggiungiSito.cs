/*
 * Saves a dive site from the panel's name, latitude and longitude fields, then clears the fields
 * and refreshes the site and dive lists and the on-screen table. A hidden text holding an ID
 * chooses the action: "0" creates a new site, and any other number loads that site and overwrites
 * it.
 */
using Evbetro;
using Evbetro.Data;
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.UI;

public class PnlAggiungiSito : MonoBehaviour
{
  public GameObject InputFieldNomeSito;
  public GameObject InputDataLatitudine;
  public GameObject InputDataLatitudineText;
  public GameObject InputDataLongitudine;
  public GameObject InputDataLongitudineText;
  public GUIManager GuiManager;

  private void Awake()
  {
    // The two coordinate texts turn dark grey only if the latitude field is active at Awake.
    if (!this.InputDataLatitudine.activeSelf)
      return;
    this.InputDataLatitudineText.GetComponent<Text>().color = new Color32(50, 50, 50, byte.MaxValue);
    this.InputDataLongitudineText.GetComponent<Text>().color = new Color32(50, 50, 50, byte.MaxValue);
  }

  public void SaveData()
  {
    string nomeSito = this.InputFieldNomeSito.GetComponent<InputField>().text;
    // Dots become commas, so "45.12" is stored as "45,12".
    string latitudine = this.InputDataLatitudine.GetComponent<InputField>().text.Replace(".", ",");
    string longitudine = this.InputDataLongitudine.GetComponent<InputField>().text.Replace(".", ",");
    Sito sito = new Sito(Globals.Db);
    // A non-numeric ID text throws here, before anything is saved.
    int selectedId = Convert.ToInt32(GameObject.Find("PanelListaSiti/SelectedID").GetComponent<Text>().text);
    if (selectedId != 0)
      sito = new Sito(selectedId, Globals.Db);
    sito.msnome_sito = nomeSito;
    sito.mslatitudine = latitudine;
    sito.mslongitudine = longitudine;
    sito.Save();
    this.InputFieldNomeSito.GetComponent<InputField>().text = string.Empty;
    // Resetting to "0" makes the next save create a new site.
    GameObject.Find("PanelListaSiti/SelectedID").GetComponent<Text>().text = "0";
    this.InputDataLatitudine.GetComponent<InputField>().text = string.Empty;
    this.InputDataLongitudine.GetComponent<InputField>().text = string.Empty;
    Sito.fillSiti();
    FreeDive.fillFreeDive();
    GaugeDive.fillGaugeDive();
    ScubaDive.fillScubaDive();
    // The site table is refilled above before it is serialized to JSON for SetupTableSiti, and the
    // scroller is then reloaded.
    GameObject.Find("AppManager").SendMessage("SetupTableSiti", JsonConvert.SerializeObject(Globals.DtSiti));
    GameObject.Find("ScrollerController").SendMessage("Reload");
    this.GuiManager.PanelConferma.SetActive(true);
  }
}
