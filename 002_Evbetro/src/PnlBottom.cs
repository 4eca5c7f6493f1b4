/*
 * Drives the bottom editing area of a dive record. It fills two Table widgets with divers and dive
 * sites from the global data tables. When a row is clicked, it writes the chosen name into a
 * visible Text and the row's ID into a separate selection Text. SaveData later parses those
 * selection Texts, together with the selected dive's ID and type, and loads the matching FreeDive,
 * GaugeDive or ScubaDive. It copies in the fields of whichever panels are active, saves the dive
 * and refreshes the lists. Picking a site also clears and recentres the OnlineMaps map, so a new
 * pick must happen before SaveData for its ID to be stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Evbetro;
using Evbetro.Data;
using Evbetro.Algo;
using Dalsavex.Data;
using LORMETRO.Widgets.Table;
using Newtonsoft.Json;


public class PnlBottom : MonoBehaviour {

    /// <summary>
    /// Set each time the matching list is opened, by looking the widget up by GameObject name; null
    /// until then.
    /// </summary>
    Table tableSub = null;
    Table tableSiti = null;
    public GUIManager GuiManager;
    public GameObject BtnSelezionaSub;
    public GameObject BtnSelezionaSito;
    public GameObject PnlSelezionaSub;
    public GameObject PnlSelezionaSito;
    public GameObject PnlGenerale;
    public GameObject PnlPuntoImmersione;
    public GameObject PnlNote;
    public GameObject PnlImpostazioni;
    public GameObject If_NomeSub;

    /// <summary>
    /// Passed to both tables' initialize; nothing here ever adds entries to it, so it stays empty.
    /// </summary>
    private Dictionary<string, Sprite> spriteDict = new Dictionary<string, Sprite>();

    /// <summary>
    /// SaveData takes only the day, month and year of _dataInizio and only the hour, minute and
    /// second of _oraInizio when it builds the start string.
    /// </summary>
    DateTime _dataInizio;
    DateTime _oraInizio;
    /// <summary>
    /// Parsed from the SelectedDiveType Text at the start of each SaveData: 2 selects FreeDive, 3
    /// selects GaugeDive and any other value selects ScubaDive.
    /// </summary>
    int _diveType;
    void Start () {
    }

    /// <summary>
    /// Shows the diver picker and rebuilds its table from Globals.DtSubacquei, so the list reflects
    /// that table's rows at the moment of opening.
    /// </summary>
    public void OpenListaSub()
    {
        PnlSelezionaSub.SetActive(true);
        // The table is handed over as a JSON string, which SetupTableSub turns back into a
        // DataTable before reading rows.
        SetupTableSub(JsonConvert.SerializeObject(Globals.DtSubacquei));
    }

    /// <summary>
    /// Same as OpenListaSub, for the dive sites in Globals.DtSiti.
    /// </summary>
    public void OpenListaSiti()
    {
        PnlSelezionaSito.SetActive(true);
        SetupTableSiti(JsonConvert.SerializeObject(Globals.DtSiti));
    }

    /// <summary>
    /// Rebuilds the GrigliaSub table with a single text column showing each diver's 'nome'. Each
    /// row's uid is its position as a string, so the third row gets "2". onSubSelectedWithCol
    /// parses that uid back into an index into Globals.DtSubacquei, so the global table must keep
    /// the same row order between opening the list and clicking a row.
    /// </summary>
    private void SetupTableSub(string dt)
    {
        Dalsavex.Data.DataTable dtt = JsonConvert.DeserializeObject<Dalsavex.Data.DataTable>(dt);

        // GameObject.Find only returns active objects, so an object named GrigliaSub must be
        // active when the list is opened.
        tableSub = GameObject.Find("GrigliaSub").GetComponent<Table>();
        // Clear the table first, so we can recreate the rows.
        tableSub.reset();

        // Add columns, which will represent our data.
        Column nameColumn = tableSub.addTextColumn("Nome Subacqueo", null, -1, -1);

        // Set horizontal alignment (this is optional).
        nameColumn.horAlignment = Column.HorAlignment.LEFT;

        // Initialize the engine.
        tableSub.initialize(onSubSelectedWithCol, spriteDict, false, null);

        // With no rows the loop is skipped and the table is rendered with no data rows.
        if (dtt.Rows.Count > 0)
        {
            for (int i = 0; i < dtt.Rows.Count; i++)
            {
                Datum datum = Datum.Body(i.ToString());
                // Add the value into the row.
                datum.elements.Add(dtt.Rows[i]["nome"].ToString());
                
                // Add row into the table.
                tableSub.data.Add(datum, true);
            }
        }
        // Start table rendering.
        tableSub.startRenderEngine();
    }

    /// <summary>
    /// Mirror of SetupTableSub for GrigliaSiti, showing 'nome_sito'; the uids are row positions in
    /// Globals.DtSiti, read back by onSitoSelectedWithCol.
    /// </summary>
    private void SetupTableSiti(string dt)
    {
        Dalsavex.Data.DataTable dtt = JsonConvert.DeserializeObject<Dalsavex.Data.DataTable>(dt);

        tableSiti = GameObject.Find("GrigliaSiti").GetComponent<Table>();
        // Clear the table first, so we can recreate the rows.
        tableSiti.reset();

        // Add columns, which will represent our data.
        Column nameColumn = tableSiti.addTextColumn("-----", null, -1, -1);

        // Set horizontal alignment (this is optional).
        nameColumn.horAlignment = Column.HorAlignment.LEFT;

        // Initialize the engine.
        tableSiti.initialize(onSitoSelectedWithCol, spriteDict, false, null);

        if (dtt.Rows.Count > 0)
        {
            for (int i = 0; i < dtt.Rows.Count; i++)
            {
                Datum datum = Datum.Body(i.ToString());
                // Add the value into the row.
                datum.elements.Add(dtt.Rows[i]["nome_sito"].ToString());
                
                // Add row into the table.
                tableSiti.data.Add(datum, true);
            }
        }

        // Start table rendering.
        tableSiti.startRenderEngine();
    }

    /// <summary>
    /// Row-click handler for the diver table, acting only when a column is passed. It maps the uid
    /// back to a row of Globals.DtSubacquei and shows 'nome' and 'cognome', joined by a space, in
    /// txtSubacqueo. It stores the row's ID text in SelectedSubacqueo, which SaveData parses as
    /// id_sub, and then closes the picker.
    /// </summary>
    private void onSubSelectedWithCol(Datum datum, Column column)
    {
        string text = "-1";
        if (column != null)
        {
            // Note that if you have a function for datum selection without column we call with null column value,
            // thus you need to check if value is set to avoid exception.
            text = column.idx.ToString();

            DataRow drow = Globals.DtSubacquei[Int32.Parse(datum.uid)];
            Evbetro.Data.Subacqueo subacqueo = new Subacqueo(Int32.Parse(drow["ID"].ToString()), Globals.Db);
            GameObject.Find("pnlGenerale/txtSubacqueo").GetComponent<Text>().text = drow["nome"].ToString() + " " + drow["cognome"].ToString();
            GameObject.Find("SelectedSubacqueo").GetComponent<Text>().text = drow["ID"].ToString();
            PnlSelezionaSub.SetActive(false);
        }
    }

    /// <summary>
    /// Row-click handler for the site table. It shows 'nome_sito' and stores the row ID in
    /// SelectedPuntoImmersione, which SaveData parses as id_sito. It then closes the picker and
    /// loads the site through Sito to read its coordinates for the map.
    /// </summary>
    private void onSitoSelectedWithCol(Datum datum, Column column)
    {
        string text = "-1";
        if (column != null)
        {
            // Note that if you have a function for datum selection without column we call with null column value,
            // thus you need to check if value is set to avoid exception.
            text = column.idx.ToString();

            Dalsavex.Data.DataRow drow = Globals.DtSiti[Convert.ToInt32(datum.uid)];
            Evbetro.Data.Sito sito = new Sito(Int32.Parse(drow["ID"].ToString()), Globals.Db);
            GameObject.Find("pnlPuntoImmersione/txtPuntoImmersione").GetComponent<Text>().text = drow["nome_sito"].ToString();
            GameObject.Find("SelectedPuntoImmersione").GetComponent<Text>().text = drow["ID"].ToString();
            PnlSelezionaSito.SetActive(false);

            // Every existing marker is removed first, so after this call the map holds only the
            // single marker added below.
            OnlineMaps api = GameObject.Find("Map").GetComponent<OnlineMaps>();
            api.RemoveAllMarkers();
            // Coordinates are used only if both strings are non-empty and both pass
            // float.TryParse, which follows the current culture's number format. In every other
            // case the map is centred on (0, 0) with a 'Sito non impostato' marker.
            if (sito.mslatitudine != String.Empty && sito.mslongitudine != String.Empty)
            {
                float longitudine;
                float latitudine;
                
                bool goodLongitudine = float.TryParse(sito.mslongitudine, out longitudine);
                bool goodLatitudine = float.TryParse(sito.mslatitudine, out latitudine);
                if (goodLongitudine && goodLatitudine)
                {
                    api.zoom = 7;
                    // The Vector2 is built as (longitude, latitude). Zoom is set to 7 only on this
                    // path; the fallback branches leave the current zoom as it is.
                    api.position = new Vector2(float.Parse(sito.mslongitudine), float.Parse(sito.mslatitudine));
                    api.AddMarker(new Vector2(float.Parse(sito.mslongitudine), float.Parse(sito.mslatitudine)), sito.msnome_sito);
                }
                else
                {
                    api.position = new Vector2(0 , 0);
                    api.AddMarker(new Vector2(0, 0), "Sito non impostato");
                }
            }
            else
            {
                api.position = new Vector2(0, 0);
                api.AddMarker(new Vector2(0, 0), "Sito non impostato");
            }
        }
    }

    /// <summary>
    /// Copies the editor's input into the selected dive and saves it. The four selection Texts are
    /// parsed with Convert.ToInt32 before the try block, so a non-numeric one throws a
    /// FormatException without the ERRORE log. Each panel's controls are read only while that panel
    /// is active in the hierarchy. Fields belonging to an inactive panel keep the values the dive
    /// object was loaded with.
    /// </summary>
    public void SaveData()
    {
        _diveType = Convert.ToInt32(GameObject.Find("SelectedDiveType").GetComponent<Text>().text);
        string pnlGenerale_diveStart = String.Empty;
        int dropDownCorrente = 0;
        int dropDownVisibilita = 0;
        int dropDownMeteo = 0;
        string inputTempAria = String.Empty;
        int selectedDiveId = Convert.ToInt32(GameObject.Find("SelectedDiveID").GetComponent<Text>().text);
        String pnlNote_note = String.Empty;
        // id_sito and id_sub come from the Texts written by the two row-click handlers.
        Int32 id_sito = Convert.ToInt32(GameObject.Find("SelectedPuntoImmersione").GetComponent<Text>().text);
        Int32 id_sub = Convert.ToInt32(GameObject.Find("SelectedSubacqueo").GetComponent<Text>().text);
        if (PnlPuntoImmersione.activeInHierarchy) {
            dropDownCorrente = Convert.ToInt32(GameObject.Find("pnlPuntoImmersione/DropdownCorrente").GetComponent<Dropdown>().value);
            dropDownVisibilita = Convert.ToInt32(GameObject.Find("pnlPuntoImmersione/DropdownVisibilita").GetComponent<Dropdown>().value);
            dropDownMeteo = Convert.ToInt32(GameObject.Find("pnlPuntoImmersione/DropdownMeteo").GetComponent<Dropdown>().value);
            inputTempAria = GameObject.Find("pnlPuntoImmersione/InputFieldTempAria").GetComponent<InputField>().text;
        }
        if (PnlGenerale.activeInHierarchy) {
            // Date comes from the date calendar and time from the time calendar, e.g. 5 March 2018
            // and 09:07:03 give "05/03/2018 09:07:03". Both are read here, as the calendars show the
            // dive's start when no date or time has been picked.
            _dataInizio = GameObject.Find("pnlGenerale/DataInizio").GetComponent<Paroxe.SuperCalendar.Calendar>().DateTime;
            _oraInizio = GameObject.Find("pnlGenerale/OraInizio").GetComponent<Paroxe.SuperCalendar.Calendar>().DateTime;
            pnlGenerale_diveStart = _dataInizio.Day.ToString("00") + "/" + _dataInizio.Month.ToString("00") + "/" + _dataInizio.Year + " " + _oraInizio.Hour.ToString("00") + ":" + _oraInizio.Minute.ToString("00") + ":" + _oraInizio.Second.ToString("00");
        }
        if (PnlNote.activeInHierarchy) {
            pnlNote_note = GameObject.Find("pnlNote/InputNote").GetComponent<InputField>().text;
        }
        try
        {
            // The three branches differ only in the class loaded, each built from selectedDiveId
            // and Globals.Db: 2 gives FreeDive, 3 gives GaugeDive and any other value gives
            // ScubaDive.
            switch (_diveType)
            {
                case 2:
                    Evbetro.Data.FreeDive cdF = new FreeDive(selectedDiveId, Globals.Db);
                    if (PnlPuntoImmersione.activeInHierarchy) {
                        cdF.mnCurrent = dropDownCorrente;
                        cdF.mnVisibility = dropDownVisibilita;
                        cdF.mnWeather = dropDownMeteo;
                        // If the field is empty, 999 is stored. Text that float.TryParse rejects
                        // leaves mnAirTemperature at its loaded value. A parsed number goes
                        // through TemperatureConverter.FahrenheitToCelsius when the unit
                        // preference is ImperialSystem, and is stored as entered otherwise.
                        if (inputTempAria != String.Empty)
                        {
                            float tempAria = 0;
                            if (float.TryParse(inputTempAria, out tempAria))
                            {
                                if (Globals.ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
                                {
                                    cdF.mnAirTemperature = Evbetro.Converter.TemperatureConverter.FahrenheitToCelsius(tempAria);
                                }
                                else
                                {
                                    cdF.mnAirTemperature = tempAria;
                                }
                            }
                        }
                        else
                        {
                            cdF.mnAirTemperature = 999;
                        }
                        cdF.mnID_Sito = id_sito;
                    }
                    if (PnlGenerale.activeInHierarchy) {
                        // Free text from If_NomeSub, stored next to the diver ID picked from the
                        // list.
                        cdF.msNomeSub = If_NomeSub.GetComponent<InputField>().text;
                        cdF.msDiveStart = pnlGenerale_diveStart;
                        cdF.mnID_Subacqueo = id_sub;
                    }
                    if (PnlNote.activeInHierarchy)
                    {
                        cdF.msNote = pnlNote_note;
                    }
                    // Save runs once, after every active panel has been copied into cdF.
                    cdF.Save();

                    break;
                case 3:
                    Evbetro.Data.GaugeDive cdG = new GaugeDive(selectedDiveId, Globals.Db);
                    if (PnlPuntoImmersione.activeInHierarchy) {
                        cdG.mnCurrent = dropDownCorrente;
                        cdG.mnVisibility = dropDownVisibilita;
                        cdG.mnWeather = dropDownMeteo;
                        if (inputTempAria != String.Empty)
                        {
                            float tempAria = 0;
                            if (float.TryParse(inputTempAria, out tempAria))
                            {
                                if (Globals.ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
                                {
                                    cdG.mnAirTemperature = Evbetro.Converter.TemperatureConverter.FahrenheitToCelsius(tempAria);
                                }
                                else
                                {
                                    cdG.mnAirTemperature = tempAria;
                                }
                            }
                        }
                        else
                        {
                            cdG.mnAirTemperature = 999;
                        }
                        cdG.mnID_Sito = id_sito;
                    }
                    if (PnlGenerale.activeInHierarchy) {
                        cdG.msNomeSub = If_NomeSub.GetComponent<InputField>().text;
                        cdG.msDiveStart = pnlGenerale_diveStart;
                        cdG.mnID_Subacqueo = id_sub;
                    }
                        
                    if (PnlNote.activeInHierarchy)
                    {
                        cdG.msNote = pnlNote_note;
                    }
                    cdG.Save();
                    break;
                default:
                    Evbetro.Data.ScubaDive cdS = new ScubaDive(selectedDiveId, Globals.Db);
                    if (PnlPuntoImmersione.activeInHierarchy) {
                        cdS.mnCurrent = dropDownCorrente;
                        cdS.mnVisibility = dropDownVisibilita;
                        cdS.mnWeather = dropDownMeteo;
                        if (inputTempAria != String.Empty)
                        {
                            float tempAria = 0;
                            if (float.TryParse(inputTempAria, out tempAria))
                            {
                                if (Globals.ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
                                {
                                    cdS.mnAirTemperature = Evbetro.Converter.TemperatureConverter.FahrenheitToCelsius(tempAria);
                                }
                                else
                                {
                                    cdS.mnAirTemperature = tempAria;
                                }
                            }
                        }
                        else
                        {
                            cdS.mnAirTemperature = 999;
                        }
                        cdS.mnID_Sito = id_sito;
                    }
                    if (PnlGenerale.activeInHierarchy) {
                        cdS.msNomeSub = If_NomeSub.GetComponent<InputField>().text;
                        cdS.msDiveStart = pnlGenerale_diveStart;
                        cdS.mnID_Subacqueo = id_sub;
                    }
                        
                    if (PnlNote.activeInHierarchy)
                    {
                        cdS.msNote = pnlNote_note;
                    }
                    cdS.Save();
                    break;
            }
        }
        catch (Exception ex)
        {
            // Failures while loading or saving are logged and rethrown, so the refresh steps below
            // run only after a successful save.
            Debug.Log("ERRORE: " + ex.Message);
            throw;
        }
        // All three fill methods run and ScrollerController gets a Reload message before the
        // confirmation panel is shown.
        FreeDive.fillFreeDive();
        GaugeDive.fillGaugeDive();
        ScubaDive.fillScubaDive();
        GameObject.Find("ScrollerController").SendMessage("Reload");
        GuiManager.PanelConferma.SetActive(true);
    }

    /// <summary>
    /// Stores the DateTime of the calendar raising the change. SaveData reads both calendars
    /// directly again whenever the general panel is active.
    /// </summary>
    public void OnCalendarDataInizioChanged()
    {
        _dataInizio = Paroxe.SuperCalendar.Calendar.Current.DateTime;
    }

    /// <summary>
    /// Time counterpart of OnCalendarDataInizioChanged.
    /// </summary>
    public void OnCalendarOraInizioChanged()
    {
        _oraInizio = Paroxe.SuperCalendar.Calendar.Current.DateTime;
    }

    /// <summary>
    /// Builds a sample dive and sends it through ApiControllerService.uploadDive. The profile has
    /// one point every 20 time units from 0 to 2400 inclusive, 121 points in all, each at
    /// temperature 16. Depth rises by 1 per point while k is below 1200 and falls afterwards, so it
    /// reads 0 at k=0, 60 at k=1200 and 0 again at k=2400.
    /// </summary>
    public void connessioneWS()
    {
        //web service
        DanUser user = new DanUser();
        Dive dive = new Dive();
        GasSwitch gass = new GasSwitch();
        user.dan_id = "<dan-id>";
        user.dan_password = "<dan-password>";
        dive.computercode = "BB01";
        // Local clock formatted as year-month-day, then T, then hour:minute:second.
        dive.startime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
        int test = 1;
        dive.divetype = 2; // 1=Scuba, 2=Freedive, 3 = Gauge
        gass.id = 1;
        gass.o2 = 18;
        gass.he = 45;
        var gassList = new List<GasSwitch>();
        gass.volume = 0;
        gassList.Add(gass);
        dive.gasswitches = gassList.ToArray();
        int k;
        float depth = 0;
        var profileList = new List<Profile>();
        for (k = 0; k <= 2400; k += 20)
        {
            Profile profile = new Profile();
            profile.time = k;
            profile.depth = depth;
            profile.temperature = 16;
            // Only the first point carries gas switch id 1 and ppo2 1.3.
            if (k == 0)
            {
                profile.gasswitch_id = 1;
                profile.ppo2 = 1.3f;
            }
            profileList.Add(profile);
            // Each point records the depth before this step, so the change shows from the next
            // point on.
            if (k < 1200) depth += 1;
            else depth -= 1;
        }
        dive.profile = profileList.ToArray();
        string sessionID = "<session-id>";

        // The reply string is logged on success; any exception is only logged and not rethrown.
        try
        {
            ApiControllerService service = new ApiControllerService();
            string risposta = service.uploadDive(user, sessionID, dive, test);
            Debug.Log("PRIMO " + risposta);
        }
        catch (Exception e)
        {
            Debug.LogError("ERRORE PRIMO --- " + e.Message);
        }
    }

    /// <summary>
    /// Waits for the WWW request to complete, then logs success when error is null or the error
    /// text otherwise.
    /// </summary>
    IEnumerator PostRequest(WWW www)
    {
        yield return www;
        if (www.error == null)
        {
            Debug.Log("Session Saved");
        }
        else
        {
            Debug.Log("WWW Error: " + www.error);
        }
    }
}
