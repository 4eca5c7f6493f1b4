/*
 * Fills three Dropdowns from the WeatherCondition, VisibilityCondition and CurrentCondition
 * tables, using a column named after the current I2 language. Awake caches the Dropdown components
 * and fills them once. PnlImpostaLingua calls FillDropdown again after a language change, and old
 * options are cleared first.
 */
using Evbetro;
using Evbetro.Algo;
using Evbetro.Data;
using I2.Loc;
using Dalsavex.Data;
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class PnlPuntoImmersione : MonoBehaviour {
    public GameObject SelectMeteo;
    public GameObject SelectVisibilita;
    public GameObject SelectCorrente;
    Dropdown _SelectMeteo;
    Dropdown _SelectVisibilita;
    Dropdown _SelectCorrente;

    void Awake() {
        _SelectMeteo = SelectMeteo.GetComponent<Dropdown>();
        _SelectVisibilita = SelectVisibilita.GetComponent<Dropdown>();
        _SelectCorrente = SelectCorrente.GetComponent<Dropdown>();

        FillDropdown();
    }

    public void FillDropdown() {
        // Each Dropdown is cleared only if it exists and has options. A missing Dropdown is
        // skipped here and again when options are added.
        if (_SelectMeteo != null && _SelectMeteo.options.Count > 0) {
            _SelectMeteo.ClearOptions();
        }
        if (_SelectVisibilita != null && _SelectVisibilita.options.Count > 0) {
            _SelectVisibilita.ClearOptions();
        }

        if (_SelectCorrente != null && _SelectCorrente.options.Count > 0) {
            _SelectCorrente.ClearOptions();
        }

        // The column name is the text of CurrentLanguage before its first space, so "English
        // (United States)" selects the English column. CurrentLanguage must therefore contain a
        // space.
        string languageDecription = I2.Loc.LocalizationManager.CurrentLanguage.ToString().Substring(0, I2.Loc.LocalizationManager.CurrentLanguage.ToString().IndexOf(" "));

        // The database is opened once for all three queries and closed before any options are
        // built.
        Globals.Db.Open();
        DataTable outMeteoTable = Globals.Db.GetDataTable("SELECT " + languageDecription + " FROM WeatherCondition ORDER BY ID");
        DataTable outVisibilitaTable = Globals.Db.GetDataTable("SELECT " + languageDecription + " FROM VisibilityCondition ORDER BY ID");
        DataTable outCorrenteTable = Globals.Db.GetDataTable("SELECT " + languageDecription + " FROM CurrentCondition ORDER BY ID");
        Globals.Db.Close();

        // Rows come back ordered by ID, so option index i matches the i-th row of each table.
        for (int i = 0; i < outMeteoTable.Rows.Count; i++) {
            Dropdown.OptionData optionData = new Dropdown.OptionData();
            optionData.text = outMeteoTable[i][languageDecription].ToString();
            if (_SelectMeteo != null) {
                _SelectMeteo.options.Add(optionData);
            }
        }

        for (int i = 0; i < outVisibilitaTable.Rows.Count; i++) {
            Dropdown.OptionData optionData = new Dropdown.OptionData();
            optionData.text = outVisibilitaTable[i][languageDecription].ToString();
            if (_SelectVisibilita != null) {
                _SelectVisibilita.options.Add(optionData);
            }
        }

        for (int i = 0; i < outCorrenteTable.Rows.Count; i++) {
            Dropdown.OptionData optionData = new Dropdown.OptionData();
            optionData.text = outCorrenteTable[i][languageDecription].ToString();
            if (_SelectCorrente != null) {
                _SelectCorrente.options.Add(optionData);
            }
        }
    }
}
