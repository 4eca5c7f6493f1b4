using Evbetro;
using Evbetro.Data;
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Receives SaveData from SaveLocalita: saves the typed locality as a new row, or updates the one
/// PanelListaLocalita/SelectedID names.
/// </summary>
public class PnlAggiungiLocalita : MonoBehaviour
{
  public GameObject InputFieldNomeLocalita;
  public GUIManager GuiManager;

  public void SaveData()
  {
    Localita localita = new Localita(Globals.Db);
    // SelectedID holds "0" for a new locality or the id of the locality being edited.
    int selectedId = Convert.ToInt32(GameObject.Find("PanelListaLocalita/SelectedID").GetComponent<Text>().text);
    if (selectedId != 0)
      localita = new Localita(selectedId, Globals.Db);
    localita.msnome_localita = this.InputFieldNomeLocalita.GetComponent<InputField>().text;
    localita.Save();
    this.InputFieldNomeLocalita.GetComponent<InputField>().text = string.Empty;
    GameObject.Find("PanelListaLocalita/SelectedID").GetComponent<Text>().text = "0";
    this.GuiManager.PanelConferma.SetActive(true);
  }
}
