/*
 * Stores a chosen language id and switches the active I2 localization language right away. On save
 * it writes the id to the configuration store and the shared preferences, then refills the
 * PnlPuntoImmersione dropdowns so they read the new language.
 */
using Evbetro;
using Evbetro.Algo;
using Evbetro.Data;
using I2.Loc;
using Dalsavex.Data;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class PnlImpostaLingua : MonoBehaviour {
    public GUIManager GuiManager;
    public GameObject PnlPuntoImmersione;

    int _idLingua;

    /// <summary>
    /// Ids 1 to 5 change CurrentLanguage. Any other id leaves it unchanged but is still kept in
    /// _idLingua and saved.
    /// </summary>
    public void setLingua(int idLingua) {
        _idLingua = idLingua;
        switch (_idLingua) {
            case 1:
                LocalizationManager.CurrentLanguage = "Italian";
                break;
            case 2:
                LocalizationManager.CurrentLanguage = "English";
                break;
            case 3:
                LocalizationManager.CurrentLanguage = "French";
                break;
            case 4:
                LocalizationManager.CurrentLanguage = "German";
                break;
            case 5:
                LocalizationManager.CurrentLanguage = "Spanish";
                break;
            default:
                break;
        }
    }

    public void SaveData() {
        ConfigEvbetroUCI config = new ConfigEvbetroUCI(1, Globals.Db);
        config.mnID_Lingua = _idLingua;
        config.Save();

        Globals.ApplicationPreference.mnID_Lingua = _idLingua;
        // This must come after setLingua, because FillDropdown picks its column from
        // CurrentLanguage.
        PnlPuntoImmersione.GetComponent<PnlPuntoImmersione>().FillDropdown();
        GuiManager.PanelConferma.SetActive(true);
    }
}
