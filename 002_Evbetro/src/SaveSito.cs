using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Validates a new dive site before saving. The name is always required, and the coordinates must
/// be either both empty or both numbers with a comma (an optional minus, digits, a comma, digits).
/// </summary>
public class SaveSito : MonoBehaviour {

    public GameObject PanelAggiungiSito;
    public GameObject PnlFiltriAperto;
    public GameObject PanelBkg1;
    public GameObject PanelBkg2;

    public void SaveDataSito()
    {
        // Dots become commas, so "45.3" and "45,3" are both accepted by the comma pattern below.
        string latitudine = PanelAggiungiSito.GetComponent<PnlAggiungiSito>().InputDataLatitudine.GetComponent<InputField>().text.Replace(".", ",");
        string longitudine = PanelAggiungiSito.GetComponent<PnlAggiungiSito>().InputDataLongitudine.GetComponent<InputField>().text.Replace(".", ",");
        string nomesito = PanelAggiungiSito.GetComponent<PnlAggiungiSito>().InputFieldNomeSito.GetComponent<InputField>().text;
        PanelAggiungiSito.GetComponent<PnlAggiungiSito>().InputDataLatitudineText.GetComponent<Text>().color = new Color32(50, 50, 50, 255);
        PanelAggiungiSito.GetComponent<PnlAggiungiSito>().InputDataLongitudineText.GetComponent<Text>().color = new Color32(50, 50, 50, 255);

        // A site with no coordinates is allowed, but only when both coordinates are empty.
        if (string.IsNullOrEmpty(latitudine) && string.IsNullOrEmpty(longitudine) && (nomesito != string.Empty))
        {
            PanelAggiungiSito.SendMessage("SaveData");
            PanelAggiungiSito.SetActive(false);
            PanelBkg1.SetActive(false);
            PanelBkg2.SetActive(false);
            if (PnlFiltriAperto.activeSelf)
            {
                // Refreshes the open filter panel so its dropdown lists the new site.
                PnlFiltriAperto.SendMessage("fillDropdown");
            }
        }
        else if (System.Text.RegularExpressions.Regex.IsMatch(latitudine, @"^-?\d+\,\d+$", System.Text.RegularExpressions.RegexOptions.IgnoreCase) &&
            System.Text.RegularExpressions.Regex.IsMatch(longitudine, @"^-?\d+\,\d+$", System.Text.RegularExpressions.RegexOptions.IgnoreCase) &&
            (nomesito != string.Empty))
        {
            PanelAggiungiSito.SendMessage("SaveData");
            PanelAggiungiSito.SetActive(false);
            PanelBkg1.SetActive(false);
            PanelBkg2.SetActive(false);
            if (PnlFiltriAperto.activeSelf)
            {
                PnlFiltriAperto.SendMessage("fillDropdown");
            }
        }
        else {
            // Each coordinate that is not such a number is turned red, and one that passes is reset
            // to grey. An empty name alone turns nothing red.
            PanelAggiungiSito.GetComponent<PnlAggiungiSito>().InputDataLatitudineText.GetComponent<Text>().color = (!System.Text.RegularExpressions.Regex.IsMatch(latitudine, @"^-?\d+\,\d+$", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) ? new Color32(255, 0, 0, 255) : new Color32(50, 50, 50, 255);
            PanelAggiungiSito.GetComponent<PnlAggiungiSito>().InputDataLongitudineText.GetComponent<Text>().color = (!System.Text.RegularExpressions.Regex.IsMatch(longitudine, @"^-?\d+\,\d+$", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) ? new Color32(255, 0, 0, 255) : new Color32(50, 50, 50, 255); 
        }
    }
}
