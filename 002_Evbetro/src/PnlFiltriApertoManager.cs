/*
 * Keeps the dive list's filter state in public fields: a date range, diver name text, selected
 * site index and four dive-type flags. It fills them from the filter panel's controls when filters
 * are applied, and restores defaults in both the fields and the controls when they are cleared.
 * After either action it sends Reload to the ScrollerController.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Paroxe.SuperCalendar;

public class PnlFiltriApertoManager : MonoBehaviour
{

    GameObject _nomeSubacqueo;
    GameObject _dropdownSito;
    GameObject _checkAir;
    GameObject _checkNitrox;
    GameObject _checkFree;
    GameObject _checkGauge;
    ScrollerController _sc;
    GUIManager _gm;

    public DateTime? data_da;
    public DateTime? data_a;
    public string nomeSubacqueo;
    public int idSitoImmersione;
    /// <summary>
    /// Index 0 follows FlagTipoAria, 1 FlagTipoNitrox, 2 FlagTipoApnea and 3 FlagTipoGauge.
    /// </summary>
    public bool[] diveTypes = new bool[4];


    /// <summary>
    /// Runs after Awake. It takes both date bounds from the two calendars' current values, clears
    /// the name and site, and sets every type flag.
    /// </summary>
    void Start()
    {
        diveTypes = new bool[4];
        data_da = GameObject.Find("PnlFiltriAperto/Calendar").GetComponent<Calendar>().DateTime;
        data_a = GameObject.Find("PnlFiltriAperto/Calendar2").GetComponent<Calendar>().DateTime;
        nomeSubacqueo = String.Empty;
        idSitoImmersione = 0;
        diveTypes[0] = true;
        diveTypes[1] = true;
        diveTypes[2] = true;
        diveTypes[3] = true;
    }

    /// <summary>
    /// Caches the controller, the GUIManager and the panel's controls by path. GameObject.Find only
    /// sees active objects, so these objects must be active when Awake runs.
    /// </summary>
    void Awake()
    {
        _sc = GameObject.Find("ScrollerController").GetComponent<ScrollerController>();
        _gm= GameObject.Find("AppManager").GetComponent<GUIManager>();
        _nomeSubacqueo= GameObject.Find("PnlFiltriAperto/nomeSubacqueo");
        _dropdownSito = GameObject.Find("PnlFiltriAperto/DropdownPuntoImmersione");
        _checkAir = GameObject.Find("PnlFiltriAperto/FlagTipoAria");
        _checkNitrox = GameObject.Find("PnlFiltriAperto/FlagTipoNitrox");
        _checkFree = GameObject.Find("PnlFiltriAperto/FlagTipoApnea");
        _checkGauge = GameObject.Find("PnlFiltriAperto/FlagTipoGauge");
    }

    /// <summary>
    /// Refills the site dropdown from Globals.DtSiti in row order. Setting value to 1 and then 0
    /// forces a value change, so the dropdown refreshes to the first option even if it was already
    /// at 0.
    /// </summary>
    private void fillDropdown()
    {
        Dropdown dropdown = GameObject.Find("DropdownPuntoImmersione").GetComponent<Dropdown>();
        dropdown.options.Clear();
        foreach (Dalsavex.Data.DataRow dr in Evbetro.Globals.DtSiti.Rows)
        {
            dropdown.options.Add(new Dropdown.OptionData() { text = dr["nome_sito"].ToString() });
        }
        dropdown.value = 1;
        dropdown.value = 0;
    }
    public void ApplicaFiltriClick()
    {
        nomeSubacqueo = _nomeSubacqueo.GetComponent<InputField>().text;
        // Stores the option's position in the dropdown, not the site's ID; 0 is the first option.
        idSitoImmersione = _dropdownSito.GetComponent<Dropdown>().value;
        if (_checkAir.GetComponent<Toggle>().isOn)
        {
            diveTypes[0] = true;
        }
        else
        {
            diveTypes[0] = false;
        }
        if (_checkNitrox.GetComponent<Toggle>().isOn)
        {
            diveTypes[1] = true;
        }
        else
        {
            diveTypes[1] = false;
        }
        if (_checkFree.GetComponent<Toggle>().isOn)
        {
            diveTypes[2] = true;
        }
        else
        {
            diveTypes[2] = false;
        }
        if (_checkGauge.GetComponent<Toggle>().isOn)
        {
            diveTypes[3] = true;
        }
        else
        {
            diveTypes[3] = false;
        }
        _sc.SendMessage("Reload");
    }

    /// <summary>
    /// Clears all filters. The start bound goes to a fixed date and the end bound to today at
    /// midnight, and the controls are reset to match. The list is then reloaded and the panel is
    /// toggled through GUIManager.OpenCloseFilter.
    /// </summary>
    public void RimuoviFiltriClick()
    {
        data_da = new DateTime(2017, 1, 1);
        data_a = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
        nomeSubacqueo = String.Empty;
        idSitoImmersione = 0;
        diveTypes[0] = true;
        diveTypes[1] = true;
        diveTypes[2] = true;
        diveTypes[3] = true;
        _nomeSubacqueo.GetComponent<InputField>().text = String.Empty;
        _dropdownSito.GetComponent<Dropdown>().value = 0;
        _checkAir.GetComponent<Toggle>().isOn = true;
        _checkNitrox.GetComponent<Toggle>().isOn = true;
        _checkFree.GetComponent<Toggle>().isOn = true;
        _checkGauge.GetComponent<Toggle>().isOn = true;
        _sc.SendMessage("Reload");
        _gm.OpenCloseFilter(GameObject.Find("PnlFiltriAperto/btnChiudiFiltri"));
    }

    /// <summary>
    /// Takes the raising calendar's DateTime as the start bound; OnCalendarDateChanged2 does the
    /// same for the end bound.
    /// </summary>
    public void OnCalendarDateChanged()
    {
        data_da = Calendar.Current.DateTime;
    }

    public void OnCalendarDateChanged2()
    {
        data_a = Calendar.Current.DateTime;
    }
}
