/*
 * Drives the main window's interface. It switches the top tabs and the bottom navigation panels,
 * opens and closes popups over two background panels, and shows or hides a device blocker every
 * frame from Globals.DeviceFound. It also backs up and restores the local database as JSON. Backup
 * reads eleven tables through Globals.Db and writes every value as a JSON string. Restore runs in
 * a coroutine: it parses the file, deletes current rows and replays each record as an INSERT in
 * batches, yielding frames and advancing a loading bar, then reloads Globals and the language from
 * the database.
 */
using UnityEngine;
using UnityEngine.UI;
using Evbetro;
using Dalsavex.Data;
using I2.Loc;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class GUIManager : MonoBehaviour {

    public GameObject PanelConferma;

    public GameObject PanelConfermaSynch;

    public GameObject PanelDeviceDisconnesso;

    /// <summary>
    /// PanelBkg1 and PanelBkg2 are shown together by OpenPopup, OpenConfermaSynch and
    /// OpenCambiaNome, and are hidden together by ClosePopup.
    /// </summary>
    public GameObject PanelBkg1;
    public GameObject PanelBkg2;
    /// <summary>
    /// PanelBlocker and TextBlocker cover the interface while DBToJson runs and for the whole life
    /// of CrtnRestore. They are hidden again when each of these ends.
    /// </summary>
    public GameObject PanelBlocker;
    public GameObject TextBlocker;
    /// <summary>
    /// Its Image fillAmount is reset to 0 by JsonToDB and raised one step for every 500 restored
    /// rows.
    /// </summary>
    public GameObject LoadingBar;

    /// <summary>
    /// Update toggles this every frame through UpdateDeviceBlocker. It is visible whenever
    /// Globals.DeviceFound is false.
    /// </summary>
    public GameObject PanelBlockerDevice;

    /// <summary>
    /// SetTabActive gives TabSpenta to every tab and TabAccesa only to the selected one.
    /// </summary>
    public Sprite TabSpenta;
    public Sprite TabAccesa;

    /// <summary>
    /// Exactly one of these three is activated by SetTabActive, chosen by the clicked tab's name.
    /// </summary>
    public GameObject SchedaLogbook;
    public GameObject SchedaDevice;
    public GameObject SchedaPcSetup;

    public GameObject MainCanvas;

    public GameObject PnlGenerale;
    public GameObject PnlPuntoImmersione;
    public GameObject PnlImpostazioni;
    public GameObject PnlNote;
    public GameObject PnlFiltriAperto;
    public GameObject PnlFiltriChiuso;

    public GameObject PanelSincronizza;
    public GameObject PanelDataOra;
    public GameObject PanelCambiaNome;
    public GameObject PanelFormatoOra;
    public GameObject PanelImpostaUM;
    public GameObject PanelSosteProfonde;
    public GameObject PanelImpostaUMImperiali;

    public GameObject PanelListaSubacquei;
    public GameObject PanelAggiungiSub;

    public GameObject PanelListaSiti;
    public GameObject PanelAggiungiSito;

    public GameObject TextDebug;

    private GameObject _activeTAB = null;
    private GameObject _activeBottomNav = null;

    /// <summary>
    /// Looked up again on each Fill_DropDownDevice call and kept only as the target of the fill
    /// message.
    /// </summary>
    private DropdownDeviceManager _ddm;

    /// <summary>
    /// Whitelist of top-level backup keys that CrtnRestore turns into INSERT statements, compared
    /// ignoring case. Any other key in the file is skipped, though its rows still count toward the
    /// progress total.
    /// </summary>
    private static readonly string[] BackupTables = { "ConfigEvbetroUCI", "Subacquei", "Device", "Localita", "Siti", "FreeDive", "FreeProfilePoint", "GaugeDive", "GaugeProfilePoint", "ScubaDive", "ScubaProfilePoint" };

    /// <summary>
    /// Wraps a value in single quotes and doubles any embedded quote. Each "$" is moved out of the
    /// literal as a char(36) concatenation, so no "$" appears inside the quotes and a value cannot
    /// form the "$$$" sequence that separates statements. Example: O'Brien$x becomes 'O''Brien' ||
    /// char(36) || 'x'.
    /// </summary>
    private static string SqlLiteral(string value)
    {
        return "'" + value.Replace("'", "''").Replace("$", "' || char(36) || '") + "'";
    }

    /// <summary>
    /// Runs every frame, so the device blocker follows Globals.DeviceFound with at most one frame
    /// of delay.
    /// </summary>
    void Update()
    {
        if (Globals.DeviceFound)
        {
            UpdateDeviceBlocker(false);
        }else
        {
            UpdateDeviceBlocker(true);
        }
    }

    /// <summary>
    /// Resets every object tagged "tabs" to the inactive look and hides every object tagged
    /// "schede", then marks GO as active and shows its content. FindGameObjectsWithTag returns only
    /// active objects, so content that is already hidden is not touched. A null GO leaves every tab
    /// inactive and every content panel hidden.
    /// </summary>
    public void SetTabActive(GameObject GO)
    {
        GameObject[] TAB_GO = GameObject.FindGameObjectsWithTag("tabs");
        GameObject[] TAB_Schede = GameObject.FindGameObjectsWithTag("schede");

        foreach (GameObject g in TAB_GO)
        {
            g.GetComponent<Button>().image.fillAmount = 0.915f;
            g.GetComponent<Image>().sprite = TabSpenta;
        }

        foreach (GameObject s in TAB_Schede)
        {
            s.SetActive(false);
        }

        if (GO != null)
        {
            GO.GetComponent<Button>().image.fillAmount = 1f;
            GO.GetComponent<Image>().sprite = TabAccesa;

            switch (GO.name)
            {
                case "Tab2":
                    SchedaDevice.SetActive(true);
                    break;
                case "Tab3":
                    SchedaPcSetup.SetActive(true);
                    break;
                // Any tab name other than Tab2 or Tab3 opens the logbook. The logbook also
                // refreshes the device dropdown and sends the graph panel its two fill messages in
                // this order.
                default:
                    SchedaLogbook.SetActive(true);
                    Fill_DropDownDevice();
                    // GameObject.Find only finds active objects, so PanelGrafico has to be active
                    // when the logbook tab is chosen.
                    GameObject.Find("PanelGrafico").SendMessage("FillDtable");
                    GameObject.Find("PanelGrafico").SendMessage("StartFillData");
                    break;
            }
        }
    }

    /// <summary>
    /// Does nothing when the dropdown is missing or inactive. When a device is connected, it finds
    /// that device's row index in Device ordered by name, refills the dropdown and selects that
    /// index. Without a device, it only refills the dropdown.
    /// </summary>
    public void Fill_DropDownDevice()
    {
        if (GameObject.Find("PanelLeft/DropdownDevices") != null)
        {
            if (Globals.ConnectedDevice != null)
            {
                Globals.Db.Open();
                DataTable dt = Globals.Db.GetDataTable("SELECT ID, serial_number || ' - ' || name as dev, serial_number FROM Device ORDER BY name");
                Globals.Db.Close();

                // Stays 0, so the first entry is selected, when no row has the connected device's
                // serial number. Example: rows A (serial 200) and B (serial 100) with serial 100
                // connected give selDevice 1.
                int selDevice = 0;
                for (int n = 0; n < dt.Rows.Count; n++)
                {
                    if (dt[n]["serial_number"].ToString() == Globals.ConnectedDevice.msserial_number)
                    {
                        selDevice = n;
                        break;
                    }
                }

                _ddm = GameObject.Find("PanelLeft/DropdownDevices").GetComponent<DropdownDeviceManager>();
                // SendMessage calls FillDropdownDevices right away, so the options exist before
                // the value below is set.
                _ddm.SendMessage("FillDropdownDevices");

                // selDevice indexes this query's rows but is applied to the dropdown's options, so
                // both lists have to be in the same order for the right device to be selected.
                GameObject.Find("PanelLeft/DropdownDevices").GetComponent<Dropdown>().value = selDevice;
            }
            else
            {
                _ddm = GameObject.Find("PanelLeft/DropdownDevices").GetComponent<DropdownDeviceManager>();
                _ddm.SendMessage("FillDropdownDevices");
            }
        }
    }

    /// <summary>
    /// Enables every "BottomNav" button and hides every "BottomPanel" object, then disables the
    /// clicked button so it shows as the current one. The button's name picks the panel to show,
    /// and any unlisted name falls back to PnlGenerale.
    /// </summary>
    public void SetBottomNavActive(GameObject GO)
    {
        GameObject[] BottomNav_GO = GameObject.FindGameObjectsWithTag("BottomNav");
        GameObject[] BottomPanel_GO = GameObject.FindGameObjectsWithTag("BottomPanel");

        foreach (GameObject g in BottomNav_GO)
        {
            g.GetComponent<Button>().interactable = true;
        }

        foreach (GameObject p in BottomPanel_GO)
        {
            p.SetActive(false);
        }

        if (GO != null)
        {
            GO.GetComponent<Button>().interactable = false;

            switch (GO.name)
            {
                case "btnPuntoImmersione":
                    PnlPuntoImmersione.SetActive(true);
                    // Markers are cleared first, so the map only ever shows the single marker
                    // added below.
                    GameObject.Find("Map").GetComponent<OnlineMaps>().RemoveAllMarkers();
                    float lon, lat;
                    if (Globals.LogbookDataSelected != null)
                    {
                        if (Globals.LogbookDataSelected.Latitude != string.Empty && Globals.LogbookDataSelected.Longitude != string.Empty)
                        {
                            // TryParse uses the current culture, so the decimal separator expected
                            // in the stored coordinates depends on the system settings.
                            bool lonParsed = float.TryParse(Globals.LogbookDataSelected.Longitude, out lon);
                            bool latParsed = float.TryParse(Globals.LogbookDataSelected.Latitude, out lat);
                            if (lonParsed && latParsed)
                            {
                                // With valid coordinates the map zooms to 7 and centres on them.
                                // The Vector2 takes longitude as x and latitude as y.
                                GameObject.Find("Map").GetComponent<OnlineMaps>().zoom = 7;
                                // float.Parse uses the same culture as the TryParse calls above,
                                // so it yields the same values they already checked.
                                GameObject.Find("Map").GetComponent<OnlineMaps>().position = new Vector2(float.Parse(Globals.LogbookDataSelected.Longitude), float.Parse(Globals.LogbookDataSelected.Latitude));
                                GameObject.Find("Map").GetComponent<OnlineMaps>().AddMarker(new Vector2(float.Parse(Globals.LogbookDataSelected.Longitude), float.Parse(Globals.LogbookDataSelected.Latitude)), Globals.LogbookDataSelected.NomeSitoImmersione);
                            }else
                            {
                                // An unparsable coordinate, an empty coordinate or no selected
                                // dive all end the same way: the map centres on 0,0 with a "Sito
                                // non impostato" marker, and the zoom is left unchanged.
                                GameObject.Find("Map").GetComponent<OnlineMaps>().position = new Vector2(0f, 0f);
                                GameObject.Find("Map").GetComponent<OnlineMaps>().AddMarker(new Vector2(0f, 0f), "Sito non impostato");
                            }
                        }else
                        {
                            GameObject.Find("Map").GetComponent<OnlineMaps>().position = new Vector2(0f, 0f);
                            GameObject.Find("Map").GetComponent<OnlineMaps>().AddMarker(new Vector2(0f, 0f), "Sito non impostato");
                        }
                    }else
                    {
                        GameObject.Find("Map").GetComponent<OnlineMaps>().position = new Vector2(0f, 0f);
                        GameObject.Find("Map").GetComponent<OnlineMaps>().AddMarker(new Vector2(0f, 0f), "Sito non impostato");
                    }
                    break;
                case "btnImpostazioni":
                    PnlImpostazioni.SetActive(true);
                    break;
                case "btnNote":
                    PnlNote.SetActive(true);
                    break;
                default:
                    PnlGenerale.SetActive(true);
                    GameObject.Find("PanelGrafico").SendMessage("FillDtable");
                    GameObject.Find("PanelGrafico").SendMessage("StartFillData");
                    break;
            }
        }
    }

    /// <summary>
    /// Only the name "btnApriFiltri" expands the filters and refreshes their dropdown. Any other
    /// caller collapses them.
    /// </summary>
    public void OpenCloseFilter(GameObject GO)
    {
        if (GO.name == "btnApriFiltri")
        {
            PnlFiltriAperto.SetActive(true);
            PnlFiltriChiuso.SetActive(false);
            PnlFiltriAperto.SendMessage("fillDropdown");
        }else
        {
            PnlFiltriAperto.SetActive(false);
            PnlFiltriChiuso.SetActive(true);
        }
    }

    public void OpenPopup(GameObject GO)
    {
        PanelBkg1.SetActive(true);
        PanelBkg2.SetActive(true);
        // GO is activated before the switch, so GameObject.Find, which sees only active objects,
        // can reach objects inside the popup.
        GO.SetActive(true);

        switch (GO.name)
        {
            // The popups with empty cases only need to be shown, with no setup.
            case "PanelCredits":

                break;
            case "PanelIstruzioniAggiornamento":

                break;
            case "PanelConfermaSynch":

                break;
            case "PanelImpostaUM":

                break;
            case "PanelListaLocalita":

                break;
            case "PanelImpostaLingua":
                // The list popups get their Globals data serialized to a JSON string and sent to
                // the matching SetupTable handler on AppManager.
                GameObject.Find("AppManager").SendMessage("SetupTableLingue", JsonConvert.SerializeObject(Globals.DtLingue));
                break;
            case "PanelListaSubacquei":
                GameObject.Find("AppManager").SendMessage("SetupTableSub", JsonConvert.SerializeObject(Globals.DtSubacquei));
                break;
            case "PanelListaSiti":
                GameObject.Find("AppManager").SendMessage("SetupTableSiti", JsonConvert.SerializeObject(Globals.DtSiti));
                break;
            // The "add" popups start from empty input fields, and the list's SelectedID text is
            // reset to "0".
            case "PanelAggiungiSub":
                GameObject.Find("InputFieldNomeSub").GetComponent<InputField>().text = String.Empty;
                GameObject.Find("InputFieldCognomeSub").GetComponent<InputField>().text = String.Empty;
                GameObject.Find("InputFieldDanID").GetComponent<InputField>().text = String.Empty;
                GameObject.Find("InputFieldDanPassword").GetComponent<InputField>().text = String.Empty;
                GameObject.Find("PanelListaSubacquei/SelectedID").GetComponent<Text>().text = "0";
                break;
            case "PanelAggiungiLoc":
                GameObject.Find("InputFieldNomeLocalita").GetComponent<InputField>().text = String.Empty;
                GameObject.Find("PanelListaLocalita/SelectedID").GetComponent<Text>().text = "0";
                break;
            case "PanelAggiungiSito":
                GameObject.Find("InputFieldNomeSito").GetComponent<InputField>().text = String.Empty;
                GameObject.Find("InputDataLatitudine").GetComponent<InputField>().text = String.Empty;
                GameObject.Find("InputDataLongitudine").GetComponent<InputField>().text = String.Empty;
                GameObject.Find("PanelListaSiti/SelectedID").GetComponent<Text>().text = "0";
                break;
            // Any popup not named above needs a connected device. Without one, the popup is hidden
            // again and the status asks for a device, while both background panels stay shown.
            default:
                if (Globals.ConnectedDevice == null)
                {
                    GO.SetActive(false);
                    GameObject.Find("StatusText").GetComponent<Text>().text = ScriptLocalization.Get("CollegareUnDispositivo");
                }
                break;
        }
    }

    /// <summary>
    /// Hides both backgrounds and GO. Closing PanelSincronizza during a sync also sets
    /// Globals.StopSynch, which requests that the running sync stop. The panel is hidden whether or
    /// not a sync is running.
    /// </summary>
    public void ClosePopup(GameObject GO)
    {
        PanelBkg1.SetActive(false);
        PanelBkg2.SetActive(false);

        if (GO.name == "PanelSincronizza")
        {
            if (Globals.IsSynching)
            {
                Globals.StopSynch = true;
                GO.SetActive(false);
            }else
            {
                GO.SetActive(false);
            }
        }else
        {
            GO.SetActive(false);
        }
    }

    public void CloseConferma()
    {
        PanelConferma.SetActive(false);
    }

    public void CloseDeviceDisconnesso()
    {
        PanelDeviceDisconnesso.SetActive(false);
    }

    public void OpenConfermaSynch()
    {
        PanelBkg1.SetActive(true);
        PanelBkg2.SetActive(true);
        PanelConfermaSynch.SetActive(true);
    }

    /// <summary>
    /// Swaps the confirmation for the sync panel. The backgrounds opened by OpenConfermaSynch stay
    /// visible.
    /// </summary>
    public void CommitSynch()
    {
        PanelConfermaSynch.SetActive(false);
        PanelSincronizza.SetActive(true);
    }

    public void OpenCambiaNome()
    {
        PanelBkg1.SetActive(true);
        PanelBkg2.SetActive(true);
        PanelCambiaNome.SetActive(true);
        // FillData is sent after activation, so the panel fills its fields each time it opens.
        PanelCambiaNome.SendMessage("FillData");
    }

    public void UpdateDeviceBlocker(bool visible)
    {
        PanelBlockerDevice.SetActive(visible);
    }

    //BACKUP - RESTORE

    public void BackUp()
    {
        // Starts in the Desktop folder with EvbetroUCI.json as the default name. The chosen path
        // goes to DBToJson.
        FileBrowser.SaveFilePanel("Save Backup", "Save Backup", System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), "EvbetroUCI.json", new string[] { "json" }, null,
        (bool canceled, string filePath) => {
            if (canceled)
            {
                if (Globals.isDebug) Debug.Log("[Save File] Canceled");
                return;
            }

            if (Globals.isDebug) Debug.Log("[Save File] You can now save the file to the path: " + filePath);
            DBToJson(filePath);
        });
    }

    /// <summary>
    /// The chosen path goes to JsonToDB, which starts the restore coroutine. Cancelling only logs
    /// in debug mode.
    /// </summary>
    public void Restore()
    {
        FileBrowser.OpenFilePanel("Load Backup", System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), new string[] { "json" }, null,
        (bool canceled, string filePath) => {
            if (canceled)
            {
                if (Globals.isDebug) Debug.Log("[Open File] Canceled");
                return;
            }
            if (Globals.isDebug) Debug.Log("[Open File] Selected file: " + filePath);
            JsonToDB(filePath);
        });
    }

    /// <summary>
    /// Builds the whole backup in memory and writes it in one call at the end. A failure before the
    /// write therefore leaves no file, and any exception is reported as BackupCorrotto in the
    /// status.
    /// </summary>
    public void DBToJson(string path)
    {
        PanelBlocker.SetActive(true);
        TextBlocker.SetActive(true);

        try
        {
            // The extension check is a plain substring search. "backup" becomes "backup.json",
            // while "backup.json.old" is kept as it is.
            if (path.IndexOf(".json") == -1) path += ".json";
            DataTable dtConfigEvbetroUCI, dtSub, dtDevice, dtLoc, dtSite, dtFreeDive, dtFreeDiveProfilePoint, dtGaugeDive, dtGaugeDiveProfilePoint, dtScubaDive, dtScubaDiveProfilePoint;
            StringBuilder dataToBeWrittenOnTheFile = new StringBuilder();

            int c = 0;

            // All eleven queries run on one open connection, which is closed before any text is
            // built.
            Globals.Db.Open();
            dtConfigEvbetroUCI       = Globals.Db.GetDataTable("SELECT ID, ID_Lingua, UM FROM ConfigEvbetroUCI");
            dtDevice                = Globals.Db.GetDataTable("SELECT ID, model_type, fw_version, serial_number, name, ultima_sincronizzazione, NomeSub, Dan_ID, Dan_Password FROM Device");
            dtFreeDive              = Globals.Db.GetDataTable("SELECT ID, ProgressiveNumber, DiveType, DiveStart, DiveLenghtTicks, Weather, AirTemperature, Current, Visibility, Note, ID_Subacqueo, ID_Sito, ID_Device, NomeSub, TotalElapsedSeconds FROM FreeDive");
            dtFreeDiveProfilePoint  = Globals.Db.GetDataTable("SELECT ID, ID_FreeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds FROM FreeProfilePoint");
            dtGaugeDive             = Globals.Db.GetDataTable("SELECT ID, ProgressiveNumber, DiveType, DiveStart, DiveLenghtTicks, Weather, AirTemperature, Current, Visibility, Note, ID_Subacqueo, ID_Sito, ID_Device, NomeSub, TotalElapsedSeconds FROM GaugeDive");
            dtGaugeDiveProfilePoint = Globals.Db.GetDataTable("SELECT ID, ID_GaugeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds FROM GaugeProfilePoint");
            dtScubaDive             = Globals.Db.GetDataTable("SELECT ID, ProgressiveNumber, DiveType, DiveStart, DiveLenghtTicks, Weather, AirTemperature, Current, Visibility, CNSStart, Rgbm_Enne, LvlAltitudine, LvlSafetyFactor, DeepStopEnabled, MixPercOssigenoSerialize, MixPPO2MaxSerialize, SurfaceTimeTicks, PMaxPrecedente, PTissueStartSerialize, Note, ID_Subacqueo, ID_Sito, ID_Device, NomeSub, TotalElapsedSeconds, StopMode, DecoStopViolation, DecoStopTempViolation, StartSpeedFactorAlarmStatus FROM ScubaDive");
            dtScubaDiveProfilePoint = Globals.Db.GetDataTable("SELECT ID, ID_ScubaDive, Sequence, Depth, Temperature, TimeTicks, GasInUse, ElapsedSeconds FROM ScubaProfilePoint");
            dtLoc                   = Globals.Db.GetDataTable("SELECT ID, ID_Nazione, nome_localita FROM Localita");
            dtSite                  = Globals.Db.GetDataTable("SELECT ID, ID_Localita, nome_sito, latitudine, longitudine FROM Siti");
            dtSub                   = Globals.Db.GetDataTable("SELECT ID, nome, cognome, Dan_ID, Dan_Password FROM Subacquei");
            Globals.Db.Close();

            c = 0;
            // ConfigEvbetroUCI must stay the first key, because restore checks for it in that
            // position.
            dataToBeWrittenOnTheFile.Append("{\"ConfigEvbetroUCI\":[");
            foreach (DataRow dataRow in dtConfigEvbetroUCI.Rows)
            {
                // Serializing the keys gives text such as ["ID","ID_Lingua","UM"]. Dropping the
                // brackets and splitting on commas leaves names that still carry their quotes,
                // ready to use as JSON keys. keys[i] is paired with values[i] by position.
                string[] keys = JsonConvert.SerializeObject(dataRow.Keys).Replace("[", String.Empty).Replace("]", String.Empty).Split(',');
                object[] values = new object[dataRow.Values.Count];
                dataRow.Values.CopyTo(values, 0);

                // c counts the objects written so far, so a comma goes only between objects and
                // never before the first.
                if (c != 0) dataToBeWrittenOnTheFile.Append(",");
                dataToBeWrittenOnTheFile.Append("{");

                for (int i = 0; i < dataRow.Count; i++)
                {
                    if (i != 0) dataToBeWrittenOnTheFile.Append(",");
                    // Every value is written as a JSON string, whatever its column type: escaped, and
                    // numbers with a decimal point whatever the culture, so a restore reads them back.
                    dataToBeWrittenOnTheFile.Append(keys[i] + ":" + JsonConvert.ToString(Convert.ToString(values[i], CultureInfo.InvariantCulture)));
                }
                dataToBeWrittenOnTheFile.Append("}");
                c++;
            }
            // The newline after each table is harmless, because restore joins lines with no
            // separator and the break falls between JSON tokens.
            dataToBeWrittenOnTheFile.AppendLine("],");


            //Subacquei
            c = 0;
            dataToBeWrittenOnTheFile.Append("\"Subacquei\":[");
            foreach (DataRow dataRow in dtSub.Rows)
            {
                string[] keys = JsonConvert.SerializeObject(dataRow.Keys).Replace("[", String.Empty).Replace("]", String.Empty).Split(',');
                object[] values = new object[dataRow.Values.Count];
                dataRow.Values.CopyTo(values, 0);

                if (c != 0) dataToBeWrittenOnTheFile.Append(",");
                dataToBeWrittenOnTheFile.Append("{");

                for (int i = 0; i < dataRow.Count; i++)
                {
                    if (i != 0) dataToBeWrittenOnTheFile.Append(",");
                    dataToBeWrittenOnTheFile.Append(keys[i] + ":" + JsonConvert.ToString(Convert.ToString(values[i], CultureInfo.InvariantCulture)));
                }
                dataToBeWrittenOnTheFile.Append("}");
                c++;
            }
            dataToBeWrittenOnTheFile.AppendLine("],");

            //Device
            c = 0;
            dataToBeWrittenOnTheFile.Append("\"Device\":[");
            foreach (DataRow dataRow in dtDevice.Rows)
            {
                string[] keys = JsonConvert.SerializeObject(dataRow.Keys).Replace("[", String.Empty).Replace("]", String.Empty).Split(',');
                object[] values = new object[dataRow.Values.Count];
                dataRow.Values.CopyTo(values, 0);

                if (c != 0) dataToBeWrittenOnTheFile.Append(",");
                dataToBeWrittenOnTheFile.Append("{");

                for (int i = 0; i < dataRow.Count; i++)
                {
                    if (i != 0) dataToBeWrittenOnTheFile.Append(",");
                    dataToBeWrittenOnTheFile.Append(keys[i] + ":" + JsonConvert.ToString(Convert.ToString(values[i], CultureInfo.InvariantCulture)));
                }
                dataToBeWrittenOnTheFile.Append("}");
                c++;
            }
            dataToBeWrittenOnTheFile.AppendLine("],");

            //Località
            c = 0;
            dataToBeWrittenOnTheFile.Append("\"Localita\":[");
            foreach (DataRow dataRow in dtLoc.Rows)
            {
                string[] keys = JsonConvert.SerializeObject(dataRow.Keys).Replace("[", String.Empty).Replace("]", String.Empty).Split(',');
                object[] values = new object[dataRow.Values.Count];
                dataRow.Values.CopyTo(values, 0);

                if (c != 0) dataToBeWrittenOnTheFile.Append(",");
                dataToBeWrittenOnTheFile.Append("{");

                for (int i = 0; i < dataRow.Count; i++)
                {
                    if (i != 0) dataToBeWrittenOnTheFile.Append(",");
                    dataToBeWrittenOnTheFile.Append(keys[i] + ":" + JsonConvert.ToString(Convert.ToString(values[i], CultureInfo.InvariantCulture)));
                }
                dataToBeWrittenOnTheFile.Append("}");
                c++;
            }
            dataToBeWrittenOnTheFile.AppendLine("],");

            //Siti
            c = 0;
            dataToBeWrittenOnTheFile.Append("\"Siti\":[");
            foreach (DataRow dataRow in dtSite.Rows)
            {
                string[] keys = JsonConvert.SerializeObject(dataRow.Keys).Replace("[", String.Empty).Replace("]", String.Empty).Split(',');
                object[] values = new object[dataRow.Values.Count];
                dataRow.Values.CopyTo(values, 0);

                if (c != 0) dataToBeWrittenOnTheFile.Append(",");
                dataToBeWrittenOnTheFile.Append("{");

                for (int i = 0; i < dataRow.Count; i++)
                {
                    if (i != 0) dataToBeWrittenOnTheFile.Append(",");
                    dataToBeWrittenOnTheFile.Append(keys[i] + ":" + JsonConvert.ToString(Convert.ToString(values[i], CultureInfo.InvariantCulture)));
                }
                dataToBeWrittenOnTheFile.Append("}");
                c++;
            }
            dataToBeWrittenOnTheFile.AppendLine("],");



            //FreeDive
            c = 0;
            dataToBeWrittenOnTheFile.Append("\"FreeDive\":[");
            foreach (DataRow dataRow in dtFreeDive.Rows)
            {
                string[] keys = JsonConvert.SerializeObject(dataRow.Keys).Replace("[", String.Empty).Replace("]", String.Empty).Split(',');
                object[] values = new object[dataRow.Values.Count];
                dataRow.Values.CopyTo(values, 0);

                if (c != 0) dataToBeWrittenOnTheFile.Append(",");
                dataToBeWrittenOnTheFile.Append("{");

                for (int i = 0; i < dataRow.Count; i++)
                {
                    if (i != 0) dataToBeWrittenOnTheFile.Append(",");
                    dataToBeWrittenOnTheFile.Append(keys[i] + ":" + JsonConvert.ToString(Convert.ToString(values[i], CultureInfo.InvariantCulture)));
                }
                dataToBeWrittenOnTheFile.Append("}");
                c++;
            }
            dataToBeWrittenOnTheFile.AppendLine("],");

            c = 0;
            dataToBeWrittenOnTheFile.Append("\"FreeProfilePoint\":[");
            foreach (DataRow dataRow in dtFreeDiveProfilePoint.Rows)
            {
                string[] keys = JsonConvert.SerializeObject(dataRow.Keys).Replace("[", String.Empty).Replace("]", String.Empty).Split(',');
                object[] values = new object[dataRow.Values.Count];
                dataRow.Values.CopyTo(values, 0);

                if (c != 0) dataToBeWrittenOnTheFile.Append(",");
                dataToBeWrittenOnTheFile.Append("{");

                for (int i = 0; i < dataRow.Count; i++)
                {
                    if (i != 0) dataToBeWrittenOnTheFile.Append(",");
                    // Profile points are written without JSON escaping: the value's own text is
                    // used, with every comma turned into a dot. For example, 12,5 becomes "12.5".
                    // A null column value makes ToString throw, which ends the backup in the catch
                    // below.
                    dataToBeWrittenOnTheFile.Append(keys[i] + ":\"" + values[i].ToString().Replace(",", ".") + "\"");
                }
                dataToBeWrittenOnTheFile.Append("}");
                c++;
            }
            dataToBeWrittenOnTheFile.AppendLine("],");


            //GaugeDive
            c = 0;
            dataToBeWrittenOnTheFile.Append("\"GaugeDive\":[");
            foreach (DataRow dataRow in dtGaugeDive.Rows)
            {
                string[] keys = JsonConvert.SerializeObject(dataRow.Keys).Replace("[", String.Empty).Replace("]", String.Empty).Split(',');
                object[] values = new object[dataRow.Values.Count];
                dataRow.Values.CopyTo(values, 0);

                if (c != 0) dataToBeWrittenOnTheFile.Append(",");
                dataToBeWrittenOnTheFile.Append("{");

                for (int i = 0; i < dataRow.Count; i++)
                {
                    if (i != 0) dataToBeWrittenOnTheFile.Append(",");
                    dataToBeWrittenOnTheFile.Append(keys[i] + ":" + JsonConvert.ToString(Convert.ToString(values[i], CultureInfo.InvariantCulture)));
                }
                dataToBeWrittenOnTheFile.Append("}");
                c++;
            }
            dataToBeWrittenOnTheFile.AppendLine("],");

            c = 0;
            dataToBeWrittenOnTheFile.Append("\"GaugeProfilePoint\":[");
            foreach (DataRow dataRow in dtGaugeDiveProfilePoint.Rows)
            {
                string[] keys = JsonConvert.SerializeObject(dataRow.Keys).Replace("[", String.Empty).Replace("]", String.Empty).Split(',');
                object[] values = new object[dataRow.Values.Count];
                dataRow.Values.CopyTo(values, 0);

                if (c != 0) dataToBeWrittenOnTheFile.Append(",");
                dataToBeWrittenOnTheFile.Append("{");

                for (int i = 0; i < dataRow.Count; i++)
                {
                    if (i != 0) dataToBeWrittenOnTheFile.Append(",");
                    dataToBeWrittenOnTheFile.Append(keys[i] + ":\"" + values[i].ToString().Replace(",", ".") + "\"");
                }
                dataToBeWrittenOnTheFile.Append("}");
                c++;
            }
            dataToBeWrittenOnTheFile.AppendLine("],");


            //ScubaDive
            c = 0;
            dataToBeWrittenOnTheFile.Append("\"ScubaDive\":[");
            foreach (DataRow dataRow in dtScubaDive.Rows)
            {
                string[] keys = JsonConvert.SerializeObject(dataRow.Keys).Replace("[", String.Empty).Replace("]", String.Empty).Split(',');
                object[] values = new object[dataRow.Values.Count];
                dataRow.Values.CopyTo(values, 0);

                if (c != 0) dataToBeWrittenOnTheFile.Append(",");
                dataToBeWrittenOnTheFile.Append("{");

                for (int i = 0; i < dataRow.Count; i++)
                {
                    if (i != 0) dataToBeWrittenOnTheFile.Append(",");
                    dataToBeWrittenOnTheFile.Append(keys[i] + ":" + JsonConvert.ToString(Convert.ToString(values[i], CultureInfo.InvariantCulture)));
                }
                dataToBeWrittenOnTheFile.Append("}");
                c++;
            }
            dataToBeWrittenOnTheFile.AppendLine("],");

            c = 0;
            dataToBeWrittenOnTheFile.Append("\"ScubaProfilePoint\":[");
            foreach (DataRow dataRow in dtScubaDiveProfilePoint.Rows)
            {
                string[] keys = JsonConvert.SerializeObject(dataRow.Keys).Replace("[", String.Empty).Replace("]", String.Empty).Split(',');
                object[] values = new object[dataRow.Values.Count];
                dataRow.Values.CopyTo(values, 0);

                if (c != 0) dataToBeWrittenOnTheFile.Append(",");
                dataToBeWrittenOnTheFile.Append("{");

                for (int i = 0; i < dataRow.Count; i++)
                {
                    if (i != 0) dataToBeWrittenOnTheFile.Append(",");
                    dataToBeWrittenOnTheFile.Append(keys[i] + ":\"" + values[i].ToString().Replace(",", ".") + "\"");
                }
                dataToBeWrittenOnTheFile.Append("}");
                c++;
            }
            // The last table closes both its array and the top-level object.
            dataToBeWrittenOnTheFile.AppendLine("]}");

            // WriteAllText replaces any existing file at path.
            File.WriteAllText(path, dataToBeWrittenOnTheFile.ToString());
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
            GameObject.Find("StatusText").GetComponent<Text>().text = ScriptLocalization.Get("BackupCorrotto");
        }

        // The blockers are hidden whether or not the write succeeded; a failure is shown in the
        // status.
        PanelBlocker.SetActive(false);
        TextBlocker.SetActive(false);
    }

    /// <summary>
    /// Prepares the blockers and loading bar, then starts CrtnRestore. StartCoroutine runs the
    /// coroutine right away up to its first yield, so the file is already read and parsed before
    /// the status text below is set. The coroutine later replaces that status with its own.
    /// </summary>
    public void JsonToDB(string path)
    {
        PanelBlocker.SetActive(true);
        TextBlocker.SetActive(true);
        LoadingBar.GetComponent<Image>().fillAmount = 0f;

        // Paired with the timestamp logged when CrtnRestore finishes.
        Debug.Log(DateTime.Now.ToString());
        StartCoroutine(CrtnRestore(path));

        GameObject.Find("StatusText").GetComponent<Text>().text = ScriptLocalization.Get("RipristinoDatabase");
    }

    /// <summary>
    /// Validates the backup, empties the tables, then rebuilds them from the file as INSERT
    /// statements joined by "$$$". Statements run in batches of 5000 rows, and the coroutine yields
    /// a frame every 500 rows. Whatever the outcome, it then reloads Globals from the database and
    /// hides the blockers.
    /// </summary>
    IEnumerator CrtnRestore(String path)
    {
        StringBuilder sqlInsert = new StringBuilder();

        // Reading and parsing happen before the first yield, so they run inside the JsonToDB call.
        // Lines are joined with no separator.
        // A file that cannot be read or is not JSON leaves backup null and is reported as a corrupt
        // backup below.
        JObject backup = null;
        try
        {
            String[] lines = File.ReadAllLines(path);
            String json = String.Join(String.Empty, lines);
            backup = JObject.Parse(json);
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is JsonReaderException) { }
        // A one-second pause comes after parsing and before any row is deleted.
        yield return new WaitForSeconds(1f);

        // The first property serializes as "ConfigEvbetroUCI": [...], with the opening quote at
        // index 0, so the name starts at index 1. A backup is accepted only when ConfigEvbetroUCI
        // is its first key, which is the order DBToJson writes.
        if (backup != null && backup.First.ToString().IndexOf("ConfigEvbetroUCI") == 1)
        {
            Globals.Db.Open();
            // Statements are separated by "$$$", the same separator used for the insert batches.
            // The ConfigEvbetroUCI row with id 1 is kept, and so are Localita, Siti and Subacquei
            // rows with ID of 0 or less. Every other table is emptied completely.
            Globals.Db.ExecuteNonQuery("DELETE FROM ConfigEvbetroUCI WHERE id <> 1$$$" +
                "DELETE FROM Device$$$" +
                "DELETE FROM FreeDive$$$" +
                "DELETE FROM FreeProfilePoint$$$" +
                "DELETE FROM GaugeDive$$$" +
                "DELETE FROM GaugeProfilePoint$$$" +
                "DELETE FROM ScubaDive$$$" +
                "DELETE FROM ScubaProfilePoint$$$" +
                "DELETE FROM Localita WHERE ID > 0$$$" +
                "DELETE FROM Siti WHERE ID > 0$$$" +
                "DELETE FROM Subacquei WHERE ID > 0$$$");
            Globals.Db.Close();

            // Sets how many rows are built between frame yields and between loading-bar steps.
            int costanteResetSpinner = 500;
            //INSERT
            int counterRighe = 0;
            int counterSpinner = 0;

            float totRecord = 0;
            float proporzione = 0;

            // Each top-level child is a JProperty, and iterating it yields its array value.
            // Count() on that array gives the table's row count, so totRecord is the number of
            // rows across all keys. Example: tables of 2, 1000 and 4000 rows give 5002.
            foreach (JToken property in backup.Children())
            {
                foreach (JToken propertyChild in property)
                {
                    totRecord = totRecord + propertyChild.Count();
                }
            }

            // Works out to 500 / totRecord, the bar fraction for one step of 500 rows. With 5002
            // rows that is about 0.09996. When the file holds no rows, totRecord is 0 and the
            // result is positive infinity.
            proporzione = float.Parse(costanteResetSpinner.ToString()) * 100 / totRecord / 100;

            // The bar starts one step ahead, before any row is inserted.
            LoadingBar.GetComponent<Image>().fillAmount = proporzione;
            foreach (JToken property in backup.Children())
            {
                JProperty prop = property as JProperty;
                if (prop == null || !BackupTables.Contains(prop.Name, StringComparer.OrdinalIgnoreCase)) continue;

                foreach (JToken propertyChild in property)
                {
                    foreach (JToken propertyGrandChild in propertyChild)
                    {
                        // The table name comes from the file, quoted as an SQL identifier with
                        // embedded double quotes doubled. It has already matched a BackupTables
                        // entry, ignoring case.
                        sqlInsert.Append("INSERT INTO \"" + prop.Name.Replace("\"", "\"\"") + "\" values(");

                        // The INSERT has no column list, so values go in by the table's column
                        // order. The SELECT lists in DBToJson therefore have to follow each
                        // table's column order.
                        for (int i = 0; i < propertyGrandChild.Count(); i++)
                        {
                            if (i != 0) sqlInsert.Append(",");
                            // Every value, numbers included, is inserted as a quoted text literal.
                            // ElementAt walks the record's values from the start on each call.
                            sqlInsert.Append(SqlLiteral(propertyGrandChild.Values().ElementAt(i).ToString()));
                        }
                        // Each statement ends with the "$$$" separator and a newline.
                        sqlInsert.AppendLine(")$$$");

                        counterRighe++;
                        counterSpinner++;

                        // Every 500 built rows, the coroutine gives up one frame and raises the
                        // bar by one step.
                        if (counterSpinner == costanteResetSpinner)
                        {
                            yield return null;
                            counterSpinner = 0;
                            LoadingBar.GetComponent<Image>().fillAmount = LoadingBar.GetComponent<Image>().fillAmount+proporzione;
                        }

                        // Every 5000 rows the buffer is executed. On success the counter and
                        // buffer reset. After a failed batch the counter passes 5000 and never
                        // equals it again, so every later row also waits for the final execute.
                        if (counterRighe == 5000)
                        {
                            // The yield comes before the try because C# does not allow yield
                            // return inside a try block that has a catch clause.
                            yield return null;
                            try
                            {
                                Globals.Db.Open();
                                Globals.Db.ExecuteNonQuery(sqlInsert.ToString());
                                Globals.Db.Close();

                                counterRighe = 0;
                                sqlInsert.Length = 0;
                                GameObject.Find("StatusText").GetComponent<Text>().text = ScriptLocalization.Get("RipristinoDatabase");
                            }
                            catch (Exception)
                            {
                                // The rows stay in the buffer and go with the remainder below.
                                Globals.Db.Close();
                            }
                        }
                    }
                }
            }

            try
            {
                // Runs what is left after the last full batch. An empty remainder is skipped.
                if (sqlInsert.ToString().Length > 0 && sqlInsert.ToString().IndexOf("INSERT") != -1)
                {
                    Globals.Db.Open();
                    Globals.Db.ExecuteNonQuery(sqlInsert.ToString());
                    Globals.Db.Close();
                }
                // Success is reported only when the remainder, if any, ran without an exception.
                GameObject.Find("StatusText").GetComponent<Text>().text = ScriptLocalization.Get("RipristinoEffettuato");
            }
            catch (Exception)
            {
                Globals.Db.Close();
                GameObject.Find("StatusText").GetComponent<Text>().text = ScriptLocalization.Get("BackupCorrotto");
            }
        }else
        {
            // Reached for an unreadable or unparsable file, or one whose first key is not
            // ConfigEvbetroUCI. In that case no rows were deleted.
            GameObject.Find("StatusText").GetComponent<Text>().text = ScriptLocalization.Get("BackupCorrotto");
        }

        // Runs after every outcome, including a rejected file, so Globals always reflect what the
        // database now holds.
        Globals.ConnectedDevice = Evbetro.Data.Device.GetFirst(Globals.Db);

        // The dive lists are reloaded only when the database has a device. The divers and sites
        // below are reloaded in every case.
        if (Globals.ConnectedDevice != null)
        {
            Evbetro.Data.FreeDive.fillFreeDive();
            Evbetro.Data.GaugeDive.fillGaugeDive();
            Evbetro.Data.ScubaDive.fillScubaDive();
        }

        Evbetro.Data.Subacqueo.fillSubacquei();
        Evbetro.Data.Sito.fillSiti();

        Globals.ApplicationPreference = new Evbetro.Data.ConfigEvbetroUCI(Globals.Db);

        // Language ids 1 to 5 select a localization language. Any other id leaves the current
        // language unchanged.
        switch (Globals.ApplicationPreference.mnID_Lingua)
        {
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
        }

        // Asks the scroller to rebuild from the data just reloaded.
        GameObject.Find("ScrollerController").SendMessage("Reload");

        PanelBlocker.SetActive(false);
        TextBlocker.SetActive(false);
        Debug.Log(DateTime.Now.ToString());
        // Ends the coroutine after a final frame.
        yield return null;
    }
}
