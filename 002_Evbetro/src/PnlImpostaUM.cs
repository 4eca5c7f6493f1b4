/*
 * Keeps the app's unit-system choice. Awake shows the stored preference on two toggles, setUM
 * records a new choice, and SaveData persists it, resets the two unit converters and updates
 * Globals.ApplicationPreference.mnUM.
 */
using Evbetro;
using Evbetro.Algo;
using Evbetro.Converter;
using Evbetro.Data;
using Evbetro.IrdaApi;
using Dalsavex.Data;
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class PnlImpostaUM : MonoBehaviour {
    public GameObject ToggleMetriche;
    public GameObject ToggleImperiali;
    public GUIManager GuiManager;

    private UmSystemType _um;

    void Awake() {
        // Only MetricSystem selects the metric toggle, and any other stored value selects the
        // imperial one. Exceptions raised while setting the toggles are swallowed.
        _um = (UmSystemType)Globals.ApplicationPreference.mnUM;
        try {
            if (_um == UmSystemType.MetricSystem) {
                ToggleMetriche.GetComponent<Toggle>().isOn = true;
                ToggleImperiali.GetComponent<Toggle>().isOn = false;
            } else {
                ToggleMetriche.GetComponent<Toggle>().isOn = false;
                ToggleImperiali.GetComponent<Toggle>().isOn = true;
            }
        } catch (Exception) {
        }
    }

    public void setUM(int um) {
        // The int is cast straight to UmSystemType, with no range check.
        _um = (UmSystemType)um;
    }

    public void SaveData() {
        ConfigEvbetroUCI config = new ConfigEvbetroUCI(1, Globals.Db);
        config.mnUM = (int)_um;
        config.Save();

        CelsiusToUMConverter.Reset();
        DmSwToUMConverter.Reset();

        Globals.ApplicationPreference.mnUM = (int)_um;
        GuiManager.PanelConferma.SetActive(true);
    }


}
