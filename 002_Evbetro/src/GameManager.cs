/*
 * Sets the screen's starting state and lets callers switch the visible tab and bottom navigation
 * item through GuiManager. Inizializza selects Tab1 and NavGenerale, passes them to GuiManager,
 * calls OpenCloseFilter with BtnChiudiFiltri, and shows the disconnected device and failed
 * connection icons. changeTAB and changeBottomNav record each new choice in a private field before
 * forwarding it to GuiManager.
 */
using UnityEngine;
using UnityEngine.UI;

/*
 * Classe GameManager 
 * attiva il tab principale e il Nav item principale.
 */



public class GameManager : MonoBehaviour
{

    public GUIManager     GuiManager;
    public GameObject     Tab1;
    public GameObject     Tab2;
    public GameObject     Tab3;
    public GameObject     NavGenerale;
    public GameObject     NavPuntoImmersione;
    public GameObject     NavImpostazioni;
    public GameObject     NavNote;
    public GameObject     BtnChiudiFiltri;
    public GameObject     BtnApriFiltri;


    //BtnImpostazioni MENU



    //Suunto
    public GameObject BtnSincronizza;
    public GameObject BtnChiudiSincronizza;

    //Personalizzazione
    public GameObject BtnDataOra;
    public GameObject BtnChiudiDataOra;
    public GameObject BtnCambiaNome;
    public GameObject BtnChiudiCambiaNome;
    public GameObject BtnFormatoOra;
    public GameObject BtnChiudiFormatoOra;

    //UnitàMisura
    public GameObject BtnImpostaUM;
    public GameObject BtnChiudiImpostaUM_Device;
    public GameObject BtnSosteProfonde;
    public GameObject BtnChiudiSosteProfonde;

    public GameObject BtnImpostaLingua;
    public GameObject BtnChiudiImpostaLingua;

    public GameObject BtnImpostaUMImperiali;
    public GameObject BtnChiudiImpostaUM_PC;

    //Utilità
    public GameObject BtnSubacquei;
    public GameObject BtnChiudiSubacquei;

    public GameObject BtnAggiungiSub;
    public GameObject BtnChiudiAggiungiSub;

    public GameObject BtnLocalita;
    public GameObject BtnChiudiLocalita;

    public GameObject BtnAggiungiLoc;
    public GameObject BtnChiudiAggiungiLoc;

    public GameObject BtnSiti;
    public GameObject BtnChiudiSiti;

    public GameObject BtnAggiungiSito;
    public GameObject BtnChiudiAggiungiSito;

    // private variables
    private GameObject _activeTAB;
    private GameObject _activeBottomNav;
    private DropdownDeviceManager _ddm;

    public void Inizializza()
    {
        // Tab1 and NavGenerale are the starting selection, so GuiManager must be assigned before
        // this runs.
        _activeTAB = Tab1;
        _activeBottomNav = NavGenerale;
        GuiManager.SetTabActive(_activeTAB);
        GuiManager.SetBottomNavActive(_activeBottomNav);
        GuiManager.OpenCloseFilter(BtnChiudiFiltri);
     
        // GameObject.Find returns only active objects, so each of these four icons must be active
        // when this runs; otherwise SetActive is called on null and throws.
        GameObject.Find("IconaDeviceDisconnesso").SetActive(true);
        GameObject.Find("IconaDeviceConnesso").SetActive(false);
        GameObject.Find("IconaConnessioneKO").SetActive(true);
        GameObject.Find("IconaConnessioneOK").SetActive(false);
    }

    /// <summary>
    /// GO is stored and forwarded as given, with no check, so a null reaches
    /// GuiManager.SetTabActive unchanged.
    /// </summary>
    public void changeTAB(GameObject GO)
    {
        _activeTAB = GO;
        GuiManager.SetTabActive(_activeTAB);
    }

    public void changeBottomNav(GameObject GO)
    {
        // Same pattern as changeTAB, applied to the bottom navigation selection.
        _activeBottomNav = GO;
        GuiManager.SetBottomNavActive(_activeBottomNav);
    }
}
