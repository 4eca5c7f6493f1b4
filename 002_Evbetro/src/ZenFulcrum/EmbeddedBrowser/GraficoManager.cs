/*
 * Shows one stored dive in three embedded browser charts and a set of Unity UI panels.
 * changeSelectedDive records which dive to show. FillDtable loads its profile rows and its header,
 * extreme and site rows from the database. StartFillData turns those rows into a JSON point array
 * for the two main browsers and fills the summary fields. For scuba dives it also runs the
 * decompression algorithm over every row through renderGraficoSecondario, then registers the
 * browser callbacks. The "fillDetails" callback maps a chart point back to a row and sends that
 * row's tissue data to the second browser. The "getZoomedDive" callback narrows the row window and
 * runs StartFillData again, as do scorriTuffo and resetZoom.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Paroxe.SuperCalendar;
using Evbetro.Algo;
using Evbetro.Data;
using I2.Loc;
using Dalsavex.Data;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Evbetro.ViewModel;
using System.Collections.ObjectModel;
using ZenFulcrum.EmbeddedBrowser;
using System.Globalization;



namespace ZenFulcrum.EmbeddedBrowser
{
    [RequireComponent(typeof(Browser))]
    public class GraficoManager : MonoBehaviour
    {
        #region Riferimenti elementi della scena
        public GameObject NumeroTuffo;
        public GameObject pnlGenerale;
        public GameObject DataInizio;
        public GameObject OraInizio;
        public GameObject Durata;
        public GameObject ProfonditaMax;
        public GameObject TemperaturaMin;
        public GameObject NomeSub;
        public GameObject pnlPuntoImmersione;
        public GameObject NomePuntoImmersione;
        public GameObject TemperaturaAria;
        public Text UMTemperaturaAria;
        public GameObject SelectMeteo;
        public GameObject SelectVisibilita;
        public GameObject SelectCorrente;
        public GameObject _PanelTempoNDL;
        public GameObject _PanelPercentO2;
        public GameObject _PanelProssimaSosta;
        public GameObject _PanelProssimaSostaProfonda;
        public GameObject _PanelDettaglioTuffo;
        public GameObject _PanelTessuti;
        public GameObject _lblProfondita;
        public GameObject _lblTemperatura;
        public GameObject _lblTempoImmersione;
        public GameObject _titTempoNDL;
        public GameObject _lblTempoNDL;
        public GameObject _lblPercentO2;
        public GameObject _lblProssimaSosta;
        public GameObject _lblProssimaSostaProfonda;
        public GameObject _lblVelocitaDiscesa;
        public GameObject _lblVelocitaRisalita;
        public GameObject _lblProfonditaMax;
        public GameObject _lblDurataTuffo;
        public GameObject ErrorePenalizzazione;			       
		public GameObject pnlErroreAlgoritmo;		       
		public GameObject ErrInizioImmersione;		       
		public GameObject ErrDuranteImmersione;		       
		public GameObject pnlImpostazioni;
        public GameObject Gas_1;
        public GameObject Gas_2;
        public GameObject SafetyFactor;
        public GameObject Altitudine;
        public GameObject pnlNote;
        public GameObject TestoNote;
        public GameObject Loader;
        public GameObject BtnReset;
        /// <summary>
        /// Found by GameObject name in Start. _panelBrowser and _panelBrowserLight receive the
        /// profile chart, and _panelBrowser2 receives the per-point tissue chart. Start must have
        /// run before StartFillData sends anything.
        /// </summary>
        private Browser _panelBrowser, _panelBrowser2, _panelBrowserLight;
        #endregion

        #region Variabili di controllo visualizzazione
        /// <summary>
        /// Number of dips found in a free dive session. It is copied from _nTuffi after an unzoomed
        /// pass of StartFillData and shown as the total in the NumeroTuffo label.
        /// </summary>
        private int _diveCount = 0;
        /// <summary>
        /// One-based slot in _elencoTuffi of the dip that is highlighted and measured. scorriTuffo
        /// keeps it within 1.._diveCount for steps of -1 and 1.
        /// </summary>
        private int _selectedtDive = 1;
        /// <summary>
        /// Unit suffixes added to labels. They are reset from the application preference on every
        /// fill, so a unit change takes effect at the next fill.
        /// </summary>
        private string _umDistanza;
        private string _umTemperatura;
        /// <summary>
        /// Last tissue JSON built by generaGrafico2. It is sent to the second browser again when
        /// fillDetails receives an index that cannot be used.
        /// </summary>
        private string _grafico2 = string.Empty;
        /// <summary>
        /// Cap on the number of chart points. When the row count reaches it, _stepPunti becomes
        /// rows divided by the cap and each point skips rows. For example, 2,500,000 rows give a
        /// step of 2.5 and 1,000,000 points.
        /// </summary>
        private int _recordMassimiDaVisualizzare = 1000000;
        /// <summary>
        /// Rows per chart point, kept as a float. fillDetails and getZoomedDive multiply chart
        /// indices by it to get row indices in _dtDetails.
        /// </summary>
        private float _stepPunti = 1;
        /// <summary>
        /// 1 means the full profile, and each accepted zoom selection adds 1. Above 1,
        /// StartFillData sizes the chart from _dtDetailsZoomed and does not split the profile into
        /// dips again.
        /// </summary>
        private int _zoomLevel = 1;
        /// <summary>
        /// Highest _elencoTuffi slot used by dip detection. Counting starts at 1, so slot 0 is
        /// never filled.
        /// </summary>
        private int _nTuffi = 1;

        #endregion

        #region Variabili di controllo esecuzione
        /// <summary>
        /// Every profile row of the dive, ordered by Sequence then ID. Chart indices, zoom windows,
        /// dip ranges and algorithm points all refer to positions in this table.
        /// </summary>
        private DataTable _dtDetails;
        /// <summary>
        /// Rows between the zoom window's boundary IDs. Only its row count is read, to size the
        /// zoomed chart.
        /// </summary>
        private DataTable _dtDetailsZoomed;
        /// <summary>
        /// Single rows filled by FillDtable: header columns of the dive, deepest point, coldest and
        /// warmest point, and site name.
        /// </summary>
        private DataRow _drHeader, _drPMax, _drTMin, _drTMax, _drSub, _drSito;
        /// <summary>
        /// Number of chart points planned for the current pass, bounded by
        /// _recordMassimiDaVisualizzare.
        /// </summary>
        private int _numero_record;
        /// <summary>
        /// Selects tables, columns and panels. 0 and 1 read the scuba tables, 2 reads the free dive
        /// tables, and any other value reads the gauge tables. With 0, StartFillData and FillDtable
        /// do nothing while _idDive is also 0.
        /// </summary>
        private int _diveType;
        /// <summary>
        /// Database ID of the shown dive. 0 makes FillDtable and StartFillData return at once.
        /// </summary>
        private int _idDive;
        /// <summary>
        /// Algorithm output for scuba dives: one point for the state before any row, then one point
        /// per row. It is empty for other dive types or after an algorithm failure. The array copy
        /// gives getTissueValues indexed access.
        /// </summary>
        private IEnumerable<ScubaSimulatedProfilePointViewModel> _profilePoints;
        private ScubaSimulatedProfilePointViewModel[] _profilePointsArray;
        /// <summary>
        /// Number of points the charting loop actually emitted. This can exceed the planned count
        /// when surface rows add extra points.
        /// </summary>
        private int _recordDaVisualizzare;
        /// <summary>
        /// Zoom window in chart point indices. getZoomedDive shifts both ends by the indices the
        /// chart reports.
        /// </summary>
        private int _endIndex;
        private int _startIndex;
        /// <summary>
        /// Zoom window in _dtDetails row indices. The charting loop starts reading at
        /// _startIndexComplete.
        /// </summary>
        private int _startIndexComplete;
        private int _endIndexComplete;
        /// <summary>
        /// Parts of the dive's semicolon-separated gas fields: index 0 is the first mix and index 1
        /// the second. renderGraficoSecondario fills them during StartFillData, before the gas
        /// labels are built from them.
        /// </summary>
        private string[] _MixPercOssigeno;
        private string[] _MixPPO2Max;
        /// <summary>
        /// 200 slots created by FillDtable. Each slot holds the start and end row index of one dip
        /// of a free dive session, numbered from 1.
        /// </summary>
        private Tuffo[] _elencoTuffi;
        #endregion

        #region Variabili di controllo algoritmo
        public const string MaxTissuePressurePropertyName = "MaxTissuePressure";
        private double _maxTissuePressure;
        #endregion

        #region Proprietà di massima pressione nei tessuti
        /// <summary>
        /// Highest tissue pressure over all algorithm points, computed in renderGraficoSecondario.
        /// getTissueValues sends it with every point, so the tissue chart keeps one scale while the
        /// user moves along the profile.
        /// </summary>
        public double MaxTissuePressure
        {
            get { return _maxTissuePressure; }
            set
            {
                if (_maxTissuePressure == value)
                    return;

                _maxTissuePressure = value;
            }
        }
        #endregion

        #region Start, inzializzazione variabili oggetto
        /// <summary>
        /// Sets unit suffixes and finds the three Browser components by name. It zeroes the dive
        /// type and ID so that fill calls do nothing until changeSelectedDive has run.
        /// </summary>
        void Start()
        {
            this._umDistanza = " m";
            this._umTemperatura = " °C";
            if (Evbetro.Globals.ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
            {
                this._umDistanza = " ft";
                this._umTemperatura = " °F";
            }
            this.UMTemperaturaAria.text = this._umTemperatura;
            this._diveType = 0;
            this._idDive = 0;
            this._panelBrowser = GameObject.Find("BrowserGUI").GetComponent<Browser>();
            this._panelBrowser2 = GameObject.Find("BrowserGUI2").GetComponent<Browser>();
            this._panelBrowserLight = GameObject.Find("BrowserGUI_Light").GetComponent<Browser>();
        }
        #endregion

        #region Caricamento del datatable
        /// <summary>
        /// Loads everything StartFillData reads for the dive chosen with changeSelectedDive. It
        /// resets zoom, selection and dip slots, then runs six queries inside one database open and
        /// close. It must run before StartFillData for each newly chosen dive.
        /// </summary>
        public void FillDtable()
        {
            _umDistanza = " m";
            _umTemperatura = " °C";

            if (Evbetro.Globals.ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
            {
                _umDistanza = " ft";
                _umTemperatura = " °F";
            }
            UMTemperaturaAria.text = _umTemperatura;

            // With no dive selected it returns before touching zoom state or the database, so the
            // previous tables stay in place.
            if (_idDive == 0)
            {
                return;
            }

            BtnReset.SetActive(false);

            this._startIndex = 0;
            this._endIndex = 0;
            this._startIndexComplete = 0;
            this._endIndexComplete = 0;
            this._zoomLevel = 1;

            this._selectedtDive = 1;
            // Every slot gets its own Tuffo, so dip detection can write start and end indices
            // without creating objects. Numbering from 1 leaves room for 199 dips.
            this._elencoTuffi = new Tuffo[200];
            this._diveCount = 0;
            for (int i = 0; i < 200; i++)
            {
                this._elencoTuffi[i] = new Tuffo(i);
            }

            Evbetro.Globals.Db.Open();

            // Cases 0 and 1 run identical scuba queries. These add GasInUse per row and the header
            // columns the algorithm needs. The free and gauge cases read only the common header
            // columns. Sorting by Depth or Temperature with LIMIT 1 picks each extreme row.
            switch (_diveType)
            {
                case 0://tuffo pallini ChromiDive
                    _dtDetails = Evbetro.Globals.Db.GetDataTable("SELECT ScubaProfilePoint.ID, ScubaProfilePoint.Sequence, ScubaProfilePoint.Depth, ScubaProfilePoint.Temperature, ScubaProfilePoint.TimeTicks,ElapsedSeconds, ScubaProfilePoint.GasInUse FROM ScubaProfilePoint WHERE ID_ScubaDive = " + this._idDive + " ORDER BY Sequence, ID");
                    _drPMax = Evbetro.Globals.Db.GetDataRow("SELECT ScubaProfilePoint.Depth AS PMax FROM ScubaProfilePoint  WHERE ID_ScubaDive = " + this._idDive + " ORDER BY Depth DESC LIMIT 1");
                    _drTMin = Evbetro.Globals.Db.GetDataRow("SELECT ScubaProfilePoint.Temperature AS TMin FROM ScubaProfilePoint  WHERE ID_ScubaDive = " + this._idDive + " ORDER BY Temperature LIMIT 1");
                    _drTMax = Evbetro.Globals.Db.GetDataRow("SELECT ScubaProfilePoint.Temperature AS TMax FROM ScubaProfilePoint  WHERE ID_ScubaDive = " + this._idDive + " ORDER BY Temperature DESC LIMIT 1");
                    // Filtering on the dive ID after the LEFT JOIN from Siti returns the site name
                    // of that dive only.
                    _drSito = Evbetro.Globals.Db.GetDataRow("SELECT nome_sito FROM Siti LEFT JOIN ScubaDive ON Siti.ID = ScubaDive.ID_Sito WHERE  ScubaDive.ID = " + this._idDive + "  LIMIT 1");
                    _drHeader = Evbetro.Globals.Db.GetDataRow("SELECT ScubaDive.ProgressiveNumber, ScubaDive.DiveStart, ScubaDive.TotalElapsedSeconds, ScubaDive.Weather, ScubaDive.AirTemperature, ScubaDive.Current, ScubaDive.Visibility,ScubaDive.CNSStart,ScubaDive.Rgbm_Enne,ScubaDive.LvlAltitudine,ScubaDive.LvlSafetyFactor,ScubaDive.DeepStopEnabled,ScubaDive.MixPercOssigenoSerialize,ScubaDive.MixPPO2MaxSerialize,ScubaDive.SurfaceTimeTicks,ScubaDive.PMaxPrecedente,ScubaDive.PTissueStartSerialize, ScubaDive.Note, ScubaDive.NomeSub FROM ScubaDive WHERE ID = " + this._idDive);
                    break;
                case 1://tuffo air ChromiDive
                    _dtDetails = Evbetro.Globals.Db.GetDataTable("SELECT ScubaProfilePoint.ID, ScubaProfilePoint.Sequence, ScubaProfilePoint.Depth, ScubaProfilePoint.Temperature, ScubaProfilePoint.TimeTicks,ElapsedSeconds, ScubaProfilePoint.GasInUse FROM ScubaProfilePoint WHERE ID_ScubaDive = " + this._idDive + " ORDER BY Sequence, ID");
                    _drPMax = Evbetro.Globals.Db.GetDataRow("SELECT ScubaProfilePoint.Depth AS PMax FROM ScubaProfilePoint  WHERE ID_ScubaDive = " + this._idDive + " ORDER BY Depth DESC LIMIT 1");
                    _drTMin = Evbetro.Globals.Db.GetDataRow("SELECT ScubaProfilePoint.Temperature AS TMin FROM ScubaProfilePoint  WHERE ID_ScubaDive = " + this._idDive + " ORDER BY Temperature LIMIT 1");
                    _drTMax = Evbetro.Globals.Db.GetDataRow("SELECT ScubaProfilePoint.Temperature AS TMax FROM ScubaProfilePoint  WHERE ID_ScubaDive = " + this._idDive + " ORDER BY Temperature DESC LIMIT 1");
                    _drSito = Evbetro.Globals.Db.GetDataRow("SELECT nome_sito FROM Siti LEFT JOIN ScubaDive ON Siti.ID = ScubaDive.ID_Sito WHERE  ScubaDive.ID = " + this._idDive + "  LIMIT 1");
                    _drHeader = Evbetro.Globals.Db.GetDataRow("SELECT ScubaDive.ProgressiveNumber,  ScubaDive.DiveStart, ScubaDive.TotalElapsedSeconds, ScubaDive.Weather, ScubaDive.AirTemperature, ScubaDive.Current, ScubaDive.Visibility,ScubaDive.CNSStart,ScubaDive.Rgbm_Enne,ScubaDive.LvlAltitudine,ScubaDive.LvlSafetyFactor,ScubaDive.DeepStopEnabled,ScubaDive.MixPercOssigenoSerialize,ScubaDive.MixPPO2MaxSerialize,ScubaDive.SurfaceTimeTicks,ScubaDive.PMaxPrecedente,ScubaDive.PTissueStartSerialize, ScubaDive.Note, ScubaDive.NomeSub FROM ScubaDive WHERE ID = " + this._idDive);
                    break;
                case 2://tuffo  FreeChromiDive
                    _dtDetails = Evbetro.Globals.Db.GetDataTable("SELECT FreeProfilePoint.ID, FreeProfilePoint.Sequence, FreeProfilePoint.Depth, FreeProfilePoint.Temperature, FreeProfilePoint.TimeTicks, ElapsedSeconds FROM FreeProfilePoint WHERE ID_FreeDive = " + this._idDive + " ORDER BY Sequence, ID");
                    _drPMax = Evbetro.Globals.Db.GetDataRow("SELECT FreeProfilePoint.Depth PMax FROM FreeProfilePoint WHERE ID_FreeDive = " + this._idDive + " ORDER BY Depth DESC LIMIT 1");
                    _drTMin = Evbetro.Globals.Db.GetDataRow("SELECT FreeProfilePoint.Temperature AS TMin FROM FreeProfilePoint WHERE ID_FreeDive = " + this._idDive + " ORDER BY Temperature LIMIT 1");
                    _drTMax = Evbetro.Globals.Db.GetDataRow("SELECT FreeProfilePoint.Temperature AS TMax FROM FreeProfilePoint WHERE ID_FreeDive = " + this._idDive + " ORDER BY Temperature DESC LIMIT 1");
                    _drSito = Evbetro.Globals.Db.GetDataRow("SELECT nome_sito FROM Siti LEFT JOIN FreeDive ON Siti.ID = FreeDive.ID_Sito WHERE  FreeDive.ID = " + this._idDive + "  LIMIT 1");
                    _drHeader = Evbetro.Globals.Db.GetDataRow("SELECT FreeDive.ProgressiveNumber, FreeDive.DiveStart, FreeDive.TotalElapsedSeconds, FreeDive.Weather, FreeDive.AirTemperature, FreeDive.Current, FreeDive.Visibility, FreeDive.Note, FreeDive.NomeSub FROM FreeDive WHERE ID = " + this._idDive);
                    break;
                default: //tuffo air Gauge
                    _dtDetails = Evbetro.Globals.Db.GetDataTable("SELECT GaugeProfilePoint.ID, GaugeProfilePoint.Sequence, GaugeProfilePoint.Depth, GaugeProfilePoint.Temperature, GaugeProfilePoint.TimeTicks,ElapsedSeconds FROM GaugeProfilePoint WHERE ID_GaugeDive = " + this._idDive + " ORDER BY Sequence, ID");
                    _drPMax = Evbetro.Globals.Db.GetDataRow("SELECT GaugeProfilePoint.Depth AS PMax FROM GaugeProfilePoint  WHERE ID_GaugeDive = " + this._idDive + " ORDER BY Depth DESC LIMIT 1");
                    _drTMin = Evbetro.Globals.Db.GetDataRow("SELECT GaugeProfilePoint.Temperature AS TMin FROM GaugeProfilePoint  WHERE ID_GaugeDive = " + this._idDive + " ORDER BY Temperature LIMIT 1");
                    _drTMax = Evbetro.Globals.Db.GetDataRow("SELECT GaugeProfilePoint.Temperature AS TMax FROM GaugeProfilePoint  WHERE ID_GaugeDive = " + this._idDive + " ORDER BY Temperature DESC LIMIT 1");
                    _drSito = Evbetro.Globals.Db.GetDataRow("SELECT nome_sito FROM Siti LEFT JOIN GaugeDive ON Siti.ID = GaugeDive.ID_Sito WHERE  GaugeDive.ID = " + this._idDive + "  LIMIT 1");
                    _drHeader = Evbetro.Globals.Db.GetDataRow("SELECT GaugeDive.ProgressiveNumber,  GaugeDive.DiveStart, GaugeDive.TotalElapsedSeconds, GaugeDive.Weather, GaugeDive.AirTemperature, GaugeDive.Current, GaugeDive.Visibility, GaugeDive.Note, GaugeDive.NomeSub FROM GaugeDive WHERE ID = " + this._idDive);
                    break;
            }

            Evbetro.Globals.Db.Close();
        }
        #endregion

        #region Riempimento del dataset
        /// <summary>
        /// Builds and sends the profile chart and fills every label from the tables loaded by
        /// FillDtable. scorriTuffo, resetZoom and the getZoomedDive callback call it again. Each
        /// call re-registers both browser callbacks and reruns the algorithm.
        /// </summary>
        public void StartFillData()
        {
            if (this._idDive == 0)
            {
                return;
            }
            this._umDistanza = " m";
            this._umTemperatura = " °C";
            if (Evbetro.Globals.ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
            {
                this._umDistanza = " ft";
                this._umTemperatura = " °F";
            }
            if (Evbetro.Globals.isDebug)
            {
                Debug.Log("ID DIVE = " + this._idDive);
            }

            TimeSpan durataTuffo;
            DateTime dataInizio;
            TimeSpan elapseDettaglio;
            System.Text.StringBuilder grafico1Dettagli = new StringBuilder();
            System.Text.StringBuilder grafico1TuffiZoom = new StringBuilder();
            
            //Torno ai pannelli totali e svuoto le caselle dei dati sempre
            this.Durata.GetComponent<Text>().text = string.Empty;
            // Summary fields are cleared first, so a value left empty below, such as air
            // temperature, does not show data from the previous dive.
            this.ProfonditaMax.GetComponent<Text>().text = string.Empty;
            this.TemperaturaMin.GetComponent<Text>().text = string.Empty;
            this.NomeSub.GetComponent<InputField>().text = string.Empty;
            this.NomePuntoImmersione.GetComponent<Text>().text = string.Empty;
            this.TemperaturaAria.GetComponent<InputField>().text = string.Empty;
            this.SelectMeteo.GetComponent<Dropdown>().value = 0;
            this.SelectVisibilita.GetComponent<Dropdown>().value = 0;
            this.SelectCorrente.GetComponent<Dropdown>().value = 0;
            this.Gas_1.GetComponent<Text>().text = string.Empty;
            this.Gas_2.GetComponent<Text>().text = string.Empty;
            this.SafetyFactor.GetComponent<Text>().text = string.Empty;
            this.Altitudine.GetComponent<Text>().text = string.Empty;
            this.TestoNote.GetComponent<InputField>().text = string.Empty;

            _lblProfondita.GetComponent<Text>().text = " ";
            _lblTemperatura.GetComponent<Text>().text = " ";
            _lblTempoImmersione.GetComponent<Text>().text = " ";
            _lblTempoNDL.GetComponent<Text>().text = " ";
            _titTempoNDL.GetComponent<Text>().text = ScriptLocalization.Get("TitoloPnlTempoNDL");
            _lblPercentO2.GetComponent<Text>().text = " ";
            _lblProssimaSostaProfonda.GetComponent<Text>().text = " ";
            _lblProssimaSosta.GetComponent<Text>().text = " ";

            this.ErrorePenalizzazione.SetActive(false);
		    this.pnlErroreAlgoritmo.SetActive(false);
		    this.ErrInizioImmersione.SetActive(false);
		    this.ErrDuranteImmersione.SetActive(false);

            // Speed, max depth and duration labels are cleared only at full view. The free dive
            // branch further down refills them for the selected dip.
            if (this._zoomLevel == 1)
            {
                this._lblVelocitaDiscesa.GetComponent<Text>().text = " ";
                this._lblVelocitaRisalita.GetComponent<Text>().text = " ";
                this._lblProfonditaMax.GetComponent<Text>().text = " ";
                this._lblDurataTuffo.GetComponent<Text>().text = " ";
            }
            // TotalElapsedSeconds is read as a count of seconds for the duration field.
            durataTuffo = TimeSpan.FromSeconds(double.Parse(_drHeader["TotalElapsedSeconds"].ToString()));
            // DiveStart is cut at fixed positions: day 0-1, month 3-4, year 6-9, hour 11-12,
            // minute 14-15, second 17-18, as in "dd/MM/yyyy HH:mm:ss". Text with another layout
            // throws here.
            dataInizio = new DateTime(int.Parse(_drHeader["DiveStart"].ToString().Substring(6, 4)), int.Parse(_drHeader["DiveStart"].ToString().Substring(3, 2)), int.Parse(_drHeader["DiveStart"].ToString().Substring(0, 2)), int.Parse(_drHeader["DiveStart"].ToString().Substring(11, 2)), int.Parse(_drHeader["DiveStart"].ToString().Substring(14, 2)), int.Parse(_drHeader["DiveStart"].ToString().Substring(17, 2)));

            // Reads the second row, so a profile with fewer than two rows throws here before
            // anything is sent.
            long t0 = long.Parse(_dtDetails[1]["TimeTicks"].ToString());

            // Line colors written into point objects. coloreArancio marks the selected dip, or a
            // nonzero gas for dive type 1, and colorePaviera marks the rest.
            string colorePaviera = "#289ae8";
            string coloreArancio = "#9aeb1b";
            // isInTuffo turns true at the first nonzero depth and stays true for the whole pass.
            // doppioRecord marks that the last row handled was at the surface, so the next nonzero
            // row opens a new dip.
            bool isInTuffo = false;
            bool doppioRecord = false;
            float profondita = 0;
            int GasInUse = 0;
            float prof_max = 0;
            int increment_x = 0;
            // Reading starts at the zoom window's first row, which is 0 at full view.
            int elemento_massimo = _startIndexComplete;
            _numero_record = 0;
            _recordDaVisualizzare = 0;

            // A zoomed pass sizes the chart from the zoomed sub-table and keeps the dips found
            // earlier. A full pass restarts dip detection with dip 1 opening at row 0.
            if (_zoomLevel > 1)
            {
                BtnReset.SetActive(true);
                _numero_record = _dtDetailsZoomed.Rows.Count;
            }
            else
            {
                _numero_record = _dtDetails.Rows.Count;
                this._nTuffi = 1;
                this._elencoTuffi[_nTuffi].mnStartIndex = 0;
            }
            // On the first pass the row window ends at the last planned point.
            if (this._endIndexComplete == 0)
            {
                this._endIndexComplete = this._numero_record - 1;
            }
            // Example: 1,500,000 rows against the cap of 1,000,000 give a step of 1.5 and
            // 1,000,000 planned points. Below the cap each point is one row.
            if (_numero_record >= _recordMassimiDaVisualizzare)
            {
                _stepPunti = float.Parse(_numero_record.ToString()) / float.Parse(_recordMassimiDaVisualizzare.ToString());
                _numero_record = _recordMassimiDaVisualizzare;
            }
            else
            {
                _stepPunti = 1;
            }

            if (_endIndex == 0)
            {
                this._endIndex = (this._numero_record - 1);
            }
            
            // The array is built by hand. Each point is an object with optional lineColor, then
            // date, column-1 for depth and column-2 for temperature.
            grafico1Dettagli.Append("[");
            try
            {
                // The loop runs through increment_x = 0 to _numero_record inclusive. Points 0 and
                // 1 both show the start row, because the advance below targets increment_x × step
                // from the start.
                while (increment_x <= this._numero_record)
                {
                    // Keeps reads inside the table when the zoom start plus the point count runs
                    // past the last row. In that case the last row is repeated.
                    if (elemento_massimo >= this._dtDetails.Rows.Count)
                    {
                        elemento_massimo = this._dtDetails.Rows.Count - 1;
                    }

                    // Hours, minutes and seconds of the elapsed time become the point's "date"
                    // label. TimeSpan.Hours is 0-23, so the day part is not shown.
                    elapseDettaglio = TimeSpan.FromSeconds(double.Parse(this._dtDetails[elemento_massimo]["ElapsedSeconds"].ToString()));

                    profondita = float.Parse(_dtDetails[elemento_massimo]["Depth"].ToString());
                    if (increment_x > 0)
                    {
                        grafico1Dettagli.Append(",");
                    }
                    grafico1Dettagli.Append("{");
                    // For free dives only the first point and points around surface rows carry a
                    // lineColor. The color depends on whether the row lies in the selected dip's
                    // row range.
                    if (this._diveType == 2)
                    {
                        if (Math.Abs(profondita) > 0)
                        {
                            isInTuffo = true;
                        }

                        // First point: orange when unzoomed with dip 1 selected, or when zoomed
                        // and the start row lies inside the selected dip. The else branch gives
                        // blue for the opposite cases.
                        if (increment_x == 0 && ((_zoomLevel == 1 && _selectedtDive == 1) || (_zoomLevel > 1 && this._elencoTuffi[_selectedtDive].mnStartIndex <= elemento_massimo && this._elencoTuffi[_selectedtDive].mnEndIndex >= elemento_massimo)))
                        {
                            grafico1Dettagli.Append("\"lineColor\": \"" + coloreArancio + "\",");
                        }
                        else
                        {
                            if (increment_x == 0 && ((_zoomLevel == 1 && _selectedtDive != 1) || (_zoomLevel > 1 && (this._elencoTuffi[_selectedtDive].mnStartIndex > elemento_massimo || this._elencoTuffi[_selectedtDive].mnEndIndex < elemento_massimo))))
                            {
                                grafico1Dettagli.Append("\"lineColor\": \"" + colorePaviera + "\",");

                            }

                            if (isInTuffo)
                            {

                                // A nonzero row right after a surface row opens a dip. A full pass
                                // records this row as the start of the next slot. A zoomed pass
                                // only colors it by whether it lies before the selected dip's end.
                                if (doppioRecord && Math.Abs(profondita) > 0)
                                {
                                    doppioRecord = false;
                                    if (_zoomLevel == 1)
                                    {
                                        this._nTuffi += 1;
                                        this._elencoTuffi[_nTuffi].mnStartIndex = elemento_massimo;
                                    }
                                    else
                                    {
                                        if (this._elencoTuffi[_selectedtDive].mnStartIndex <= elemento_massimo && this._elencoTuffi[_selectedtDive].mnEndIndex > elemento_massimo)
                                        {
                                            grafico1Dettagli.Append("\"lineColor\": \"" + coloreArancio + "\",");
                                        }
                                        else
                                        {
                                            grafico1Dettagli.Append("\"lineColor\": \"" + colorePaviera + "\",");

                                        }

                                    }

                                }

                                // On a full pass a surface row closes the current dip. If the next
                                // row is also at the surface, the end moves to that row; the check
                                // is skipped for the last two rows. Example: depths 3.2, 0, 0, 1.1
                                // at rows 10-13 close the dip at row 12 and open the next one at
                                // row 13.
                                if (profondita == 0 && increment_x != 0 && _zoomLevel == 1)
                                {
                                    this._elencoTuffi[_nTuffi].mnEndIndex = elemento_massimo;
                                    if (elemento_massimo < this._dtDetails.Rows.Count - 2)
                                    {
                                        float nextProf = float.Parse(_dtDetails[elemento_massimo + 1]["Depth"].ToString());
                                        if (nextProf == 0)
                                        {
                                            this._elencoTuffi[this._nTuffi].mnEndIndex = elemento_massimo + 1;
                                        }
                                    }
                                }
                                // Every surface row arms doppioRecord. It is colored orange when
                                // it lies from one row before the selected dip's start up to its
                                // end, or when it is the end row of the last dip.
                                if (profondita == 0)
                                {
                                    doppioRecord = true;
                                    if ((this._elencoTuffi[_selectedtDive].mnStartIndex - 1 <= elemento_massimo && this._elencoTuffi[_selectedtDive].mnEndIndex > elemento_massimo) || (_selectedtDive == this._diveCount && this._elencoTuffi[_selectedtDive].mnEndIndex == elemento_massimo))
                                    {
                                        grafico1Dettagli.Append("\"lineColor\": \"" + coloreArancio + "\",");
                                    }
                                    else
                                    {
                                        grafico1Dettagli.Append("\"lineColor\": \"" + colorePaviera + "\",");
                                    }
                                }

                            }
                        }
                        // The selected dip's max depth is recomputed on every free dive point over
                        // its rows, with the end row excluded. Only the value from the last
                        // iteration feeds the labels after the loop.
                        prof_max = 0;
                        for (int i = this._elencoTuffi[_selectedtDive].mnStartIndex; i < this._elencoTuffi[_selectedtDive].mnEndIndex; i++)
                        {
                            if (float.Parse(_dtDetails[i]["Depth"].ToString()) > prof_max)
                            {
                                prof_max = float.Parse(_dtDetails[i]["Depth"].ToString());
                            }
                        }
                    }
                    // Dive type 1 colors every point by its GasInUse value, orange when nonzero
                    // and blue when zero, and the chart follows it.
                    if (this._diveType == 1)
                    {
                        if (int.Parse(_dtDetails[elemento_massimo]["GasInUse"].ToString()) != 0)
                        {
                            grafico1Dettagli.Append("\"lineColor\": \"" + coloreArancio + "\",");
                        }
                        else
                        {
                            grafico1Dettagli.Append("\"lineColor\": \"" + colorePaviera + "\",");
                        }
                        GasInUse = int.Parse(_dtDetails[elemento_massimo]["GasInUse"].ToString());
                    }

                    grafico1Dettagli.Append("\"date\": \"" + elapseDettaglio.Hours.ToString("00") + ":" + elapseDettaglio.Minutes.ToString("00") + ":" + elapseDettaglio.Seconds.ToString("00") + "\",");

                    // Depth is stored with one decimal and sent as text. Imperial units pass depth
                    // × 10 to DmSwToUMConverter. Commas become dots so the number does not depend
                    // on the culture's decimal separator.
                    string strValue = _dtDetails[elemento_massimo]["Depth"].ToString();
                    if (Evbetro.Globals.ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
                        strValue = Evbetro.Converter.DmSwToUMConverter.Instance.Convert((float.Parse(_dtDetails[elemento_massimo]["Depth"].ToString()) * 10).ToString(), null).ToString();
                    grafico1Dettagli.Append("\"column-1\": \"" + strValue.Replace(",", ".") + "\",");

                    // column-2 is the last field and has no trailing comma. Temperature goes
                    // through CelsiusToUMConverter with the same comma replacement.
                    grafico1Dettagli.Append("\"column-2\": \"" + Evbetro.Converter.CelsiusToUMConverter.Instance.Convert(_dtDetails[elemento_massimo]["Temperature"].ToString(), null).ToString().Replace(",", ".") + "\"");
                    grafico1Dettagli.Append("}");

                    int oldEndComplete = (int)((float)(increment_x * _stepPunti)) + _startIndexComplete;
                    // Advances to row increment_x × step + start, never past the last row. Once
                    // dives have begun, a handled surface row stops the advance one row later.
                    // With a step above 1 it also takes back the point index, so the row after a
                    // surface row always gets an extra point.
                    while (elemento_massimo < (int)((float)(increment_x * _stepPunti)) + _startIndexComplete && elemento_massimo < this._dtDetails.Rows.Count - 1)
                    {
                        if (isInTuffo && (float.Parse(_dtDetails[elemento_massimo]["Depth"].ToString()) == 0))
                        {
                            elemento_massimo++;
                            if (_stepPunti > 1)
                            {
                                increment_x--;
                            }
                            break;
                        }
                        elemento_massimo++;
                    }
                    increment_x++;
                    // Counts emitted points, including the extra ones after surface rows.
                    _recordDaVisualizzare++;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                throw;
            }

            // Only a full pass sets the dip count, so zooming and dip selection keep the dips
            // found at full view.
            if (_zoomLevel <= 1)
            {
                this._diveCount = this._nTuffi;
                // A session whose last dip has no surface row after it: that dip ends with the profile.
                if (this._elencoTuffi[this._nTuffi].mnEndIndex == 0)
                {
                    this._elencoTuffi[this._nTuffi].mnEndIndex = this._dtDetails.Rows.Count;
                }
            }
            // The step is recomputed as planned points divided by emitted points only when no more
            // points than planned were emitted. Otherwise the earlier step remains for fillDetails
            // and getZoomedDive.
            if (_numero_record >= this._recordDaVisualizzare)
            {
                _stepPunti = float.Parse(_numero_record.ToString()) / float.Parse(this._recordDaVisualizzare.ToString());
                _numero_record = this._recordDaVisualizzare;
            }

            grafico1Dettagli.Append("]");

            // Free dive labels describe the selected dip. Speeds use rows from its start to its
            // end index minus 2. Duration runs from its start row to the row before its end index.
            // Example: start 13 and end 40 give Elapsed[39] − Elapsed[13].
            if (this._diveType == 2)
            {
                // Max depth is passed as depth × 10 text, which calcolaVDiscesa and
                // calcolaVRisalita compare as a string with each row's depth × 10.
                this._lblVelocitaDiscesa.GetComponent<Text>().text = calcolaVDiscesa(this._dtDetails, (prof_max * 10).ToString(), this._elencoTuffi[this._selectedtDive].mnStartIndex, this._elencoTuffi[this._selectedtDive].mnEndIndex - 2);
                this._lblVelocitaRisalita.GetComponent<Text>().text = calcolaVRisalita(this._dtDetails, (prof_max * 10).ToString(), this._elencoTuffi[this._selectedtDive].mnStartIndex, this._elencoTuffi[this._selectedtDive].mnEndIndex - 2);
                this._lblProfonditaMax.GetComponent<Text>().text = prof_max.ToString("N1") + this._umDistanza;
                if (Evbetro.Globals.ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
                {
                    this._lblProfonditaMax.GetComponent<Text>().text = Convert.ToDouble(Evbetro.Converter.DmSwToUMConverter.Instance.Convert((prof_max * 10).ToString(), null)).ToString("N0") + this._umDistanza;
                }

                TimeSpan elapse;
                elapse = new TimeSpan();
                double totSeconds = double.Parse(this._dtDetails[this._elencoTuffi[this._selectedtDive].mnEndIndex - 1]["ElapsedSeconds"].ToString()) - double.Parse(this._dtDetails[this._elencoTuffi[this._selectedtDive].mnStartIndex]["ElapsedSeconds"].ToString());
                elapse = TimeSpan.FromSeconds(totSeconds);
                this._lblDurataTuffo.GetComponent<Text>().text = elapse.ToString();
            } 
            
            // Axis limits: 3 degrees below the coldest reading and 5 units past the deepest point,
            // converted for imperial. Example: TMin 14 and PMax 22.4 give 11 and 27.4.
            float tDown = float.Parse(_drTMin["TMin"].ToString()) - 3;
			float pUp = float.Parse(_drPMax["PMax"].ToString()) + 5;
            if (Evbetro.Globals.ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
            {
                pUp = float.Parse(Evbetro.Converter.DmSwToUMConverter.Instance.Convert((pUp * 10).ToString(), null).ToString());
            }

            
            // Both main browsers get the same arguments through impostaDati. These are the point
            // JSON, start date and time, site name, temperature range, depth limit, unit system,
            // dive type and language ID.
            _panelBrowser.CallFunction(
				"impostaDati",
				grafico1Dettagli.ToString(),
				dataInizio.ToString("dd/MM/yyyy HH:mm"),
				_drSito["nome_sito"].ToString(),
				Evbetro.Converter.CelsiusToUMConverter.Instance.Convert(tDown.ToString(), null).ToString(),
				Evbetro.Converter.CelsiusToUMConverter.Instance.Convert(_drTMax["TMax"].ToString(), null).ToString(),
				pUp.ToString(),
				Evbetro.Globals.ApplicationPreference.mnUM,
                this._diveType,
                Evbetro.Globals.ApplicationPreference.mnID_Lingua);

            _panelBrowserLight.CallFunction(
                "impostaDati",
                grafico1Dettagli.ToString(),
                dataInizio.ToString("dd/MM/yyyy HH:mm"),
                _drSito["nome_sito"].ToString(),
                Evbetro.Converter.CelsiusToUMConverter.Instance.Convert(tDown.ToString(), null).ToString(),
                Evbetro.Converter.CelsiusToUMConverter.Instance.Convert(_drTMax["TMax"].ToString(), null).ToString(),
                pUp.ToString(),
                Evbetro.Globals.ApplicationPreference.mnUM,
                this._diveType,
                Evbetro.Globals.ApplicationPreference.mnID_Lingua);

            // Scuba types show the NDL, O2, stop and tissue panels. Free dives show only the dip
            // detail panel, and any other type hides all of them.
            switch (this._diveType)
            {
                case 0://tuffo pallini
                    _PanelTempoNDL.SetActive(true);
                    _PanelPercentO2.SetActive(true);
                    _PanelProssimaSosta.SetActive(true);
                    _PanelProssimaSostaProfonda.SetActive(true);
                    _PanelDettaglioTuffo.SetActive(false);
                    _PanelTessuti.SetActive(true);
                    break;
                case 1://tuffo air
                    _PanelTempoNDL.SetActive(true);
                    _PanelPercentO2.SetActive(true);
                    _PanelProssimaSosta.SetActive(true);
                    _PanelProssimaSostaProfonda.SetActive(true);
                    _PanelDettaglioTuffo.SetActive(false);
                    _PanelTessuti.SetActive(true);
                    break;
                case 2://tuffo free
                    _PanelTempoNDL.SetActive(false);
                    _PanelPercentO2.SetActive(false);
                    _PanelProssimaSosta.SetActive(false);
                    _PanelProssimaSostaProfonda.SetActive(false);
                    _PanelDettaglioTuffo.SetActive(true);
                    _PanelTessuti.SetActive(false);
                    break;
                default:
                    _PanelTempoNDL.SetActive(false);
                    _PanelPercentO2.SetActive(false);
                    _PanelProssimaSosta.SetActive(false);
                    _PanelProssimaSostaProfonda.SetActive(false);
                    _PanelDettaglioTuffo.SetActive(false);
                    _PanelTessuti.SetActive(false);
                    break;
            }

            // Reruns the algorithm over the whole profile and replaces both the point list and its
            // array. It also fills the gas arrays used just below.
            _profilePoints = this.renderGraficoSecondario(this._idDive);
            this._profilePointsArray = _profilePoints.ToArray();


            // Shows the selected dip and the total as "n/m".
            this.NumeroTuffo.GetComponent<Text>().text = this._selectedtDive + "/" + this._diveCount;
            this.DataInizio.GetComponent<Paroxe.SuperCalendar.Calendar>().DateTime = dataInizio;
            this.OraInizio.GetComponent<Paroxe.SuperCalendar.Calendar>().DateTime = dataInizio;
            this.Durata.GetComponent<Text>().text = durataTuffo.ToString();
            this.ProfonditaMax.GetComponent<Text>().text = float.Parse(_drPMax["PMax"].ToString()).ToString("N1") + this._umDistanza;
            if (Evbetro.Globals.ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
            {
                this.ProfonditaMax.GetComponent<Text>().text = float.Parse(Evbetro.Converter.DmSwToUMConverter.Instance.Convert((float.Parse(_drPMax["PMax"].ToString()) * 10), null).ToString()).ToString("N1") + this._umDistanza;
            }
            this.TemperaturaMin.GetComponent<Text>().text = float.Parse(Evbetro.Converter.CelsiusToUMConverter.Instance.Convert(_drTMin["TMin"].ToString(), null).ToString()).ToString("N1") + this._umTemperatura;
            this.NomeSub.GetComponent<InputField>().text = _drHeader["NomeSub"].ToString();
            this.NomePuntoImmersione.GetComponent<Text>().text = _drSito["nome_sito"].ToString();
            // A stored value of "999" leaves the field empty instead of being converted.
            if (_drHeader["AirTemperature"].ToString() != "999")
            {
                this.TemperaturaAria.GetComponent<InputField>().text = Evbetro.Converter.CelsiusToUMConverter.Instance.Convert(_drHeader["AirTemperature"].ToString(), null).ToString();
            }
            else
            {
                this.TemperaturaAria.GetComponent<InputField>().text = string.Empty;
            }
            // The stored integers are used directly as dropdown option indices.
            this.SelectMeteo.GetComponent<Dropdown>().value = int.Parse(_drHeader["Weather"].ToString());
            this.SelectVisibilita.GetComponent<Dropdown>().value = int.Parse(_drHeader["Visibility"].ToString());
            this.SelectCorrente.GetComponent<Dropdown>().value = int.Parse(_drHeader["Current"].ToString());

            // Gas lines show the O2 percentage, then " - " and the PPO2 limit. Safety factor and
            // altitude show the enum member name of the stored level, and Enum.GetName gives null
            // for a level with no member.
            if (this._diveType == 0 || this._diveType == 1)
            {
                if (_MixPercOssigeno[0] != null)
                {
                    Gas_1.GetComponent<Text>().text = _MixPercOssigeno[0] + "%";
                }
                if (_MixPercOssigeno[1] != null)
                {
                    Gas_2.GetComponent<Text>().text = _MixPercOssigeno[1] + "%";
                }
                if (_MixPPO2Max[0] != null)
                {
                    Gas_1.GetComponent<Text>().text += " - " + _MixPPO2Max[0] + " PPO2";
                }
                if (_MixPPO2Max[1] != null)
                {
                    Gas_2.GetComponent<Text>().text += " - " + _MixPPO2Max[1] + " PPO2";
                }
                SafetyFactor.GetComponent<Text>().text = Enum.GetName(typeof(LvlSafetyFactor), int.Parse(_drHeader["LvlSafetyFactor"].ToString()));
                Altitudine.GetComponent<Text>().text = Enum.GetName(typeof(LvlAltitude), int.Parse(_drHeader["LvlAltitudine"].ToString()));
            }
            TestoNote.GetComponent<InputField>().text = _drHeader["Note"].ToString();

            // Registered again on every StartFillData call. The main chart calls it with a point
            // index when the user moves along the profile.
            this._panelBrowser.RegisterFunction(
                "fillDetails", args =>
                {
                    if (args[0].ToString() != string.Empty && float.Parse((string)args[0]) >= 0)
                    {
                        // The chart reports a zero-based point index. Its first two points both
                        // show the first row, so point n shows row n - 1 scaled by _stepPunti, as
                        // the charting loop above steps. Example: point 9 with a step of 2.0 and
                        // no zoom gives row 16. Indices past the last row are ignored and the
                        // previous second chart is sent again.
                        int indexDeep = this._startIndexComplete + (int)(Math.Max(float.Parse((string)args[0]) - 1, 0) * _stepPunti);
                        if (indexDeep < this._dtDetails.Rows.Count)
                        {
                            this._grafico2 = generaGrafico2(indexDeep);
                        }
                    }

                    // Sends the latest tissue JSON, or the previous one when the index was
                    // rejected. An empty string, as for non-scuba dives, sends nothing.
                    if (this._grafico2 != string.Empty)
                    {
                        this._panelBrowser2.CallFunction("aggiornaDatiGrafico2", this._grafico2);
                    }
                    
                }
            );

            // The tissue chart starts at row 0 on every fill, including after a zoom.
            this._grafico2 = generaGrafico2(0);

            if (this._grafico2 != string.Empty)
            {
                this._panelBrowser2.CallFunction("aggiornaDatiGrafico2", this._grafico2);
            }
            
            // The main chart calls this with the start and end point indices of a selection. An
            // empty argument leaves the zoom unchanged.
            this._panelBrowser.RegisterFunction(
                "getZoomedDive", args =>
                {
                    int inizioZoomIdRelativo = 0;
                    int fineZoomIdRelativo = 0;
                    if ((string)args[0] != string.Empty && (string)args[1] != string.Empty)
                    {
                        this._zoomLevel += 1;
                        inizioZoomIdRelativo = int.Parse((string)args[0]);
                        fineZoomIdRelativo = int.Parse((string)args[1]);
                        // _endIndex is taken from the old _startIndex before that one moves.
                        // Example: start 100 and arguments 20 and 50 give end 150 and start 120.
                        _endIndex = _startIndex + int.Parse((string)args[1]);
                        _startIndex += int.Parse((string)args[0]);
                        Debug.Log("INDICI RELATIVI: start " + inizioZoomIdRelativo + "--- end " + fineZoomIdRelativo);
                        Debug.Log("INDICI ASSOLUTI: start " + _startIndex + "--- end " + _endIndex);
                        Debug.Log("STEP PUNTI: " + _stepPunti);

                        // Row window: the start moves by the first argument × step, with a floor
                        // of 0. The end adds the width × step and is held at the last row.
                        // Example: step 2, start 0, arguments 20 and 50 give rows 40 to 100.
                        _startIndexComplete += (int)(float.Parse((string)args[0]) * _stepPunti);
                        if (_startIndexComplete < 0)
                        {
                            _startIndexComplete = 0;
                        }

                        _endIndexComplete = _startIndexComplete + (int)((_endIndex - _startIndex) * _stepPunti);
                        if (_endIndexComplete >= this._dtDetails.Rows.Count)
                        {
                            _endIndexComplete = this._dtDetails.Rows.Count - 1;
                        }
                        Debug.Log("INDICI ADEGUATI: start " + _startIndexComplete + "--- end " + _endIndexComplete);

                        // The boundary rows' IDs limit the sub-query, which selects rows by ID
                        // range.
                        int idStart = int.Parse(this._dtDetails[_startIndexComplete]["ID"].ToString());
                        int idEnd = int.Parse(this._dtDetails[_endIndexComplete]["ID"].ToString());

                        Evbetro.Globals.Db.Open();

                        switch (this._diveType)
                        {
                            case 0:
                                this._dtDetailsZoomed = Evbetro.Globals.Db.GetDataTable("SELECT ScubaProfilePoint.ID, ScubaProfilePoint.Sequence, ScubaProfilePoint.Depth, ScubaProfilePoint.Temperature, ScubaProfilePoint.TimeTicks, ScubaProfilePoint.ElapsedSeconds, ScubaProfilePoint.GasInUse FROM ScubaProfilePoint WHERE ID_ScubaDive = " + this._idDive + " AND ScubaProfilePoint.ID >= " + idStart + " AND ScubaProfilePoint.ID <= " + idEnd + " ORDER BY Sequence, ID");
                                break;
                            case 1:
                                this._dtDetailsZoomed = Evbetro.Globals.Db.GetDataTable("SELECT ScubaProfilePoint.ID, ScubaProfilePoint.Sequence, ScubaProfilePoint.Depth, ScubaProfilePoint.Temperature, ScubaProfilePoint.TimeTicks, ScubaProfilePoint.ElapsedSeconds, ScubaProfilePoint.GasInUse FROM ScubaProfilePoint WHERE ID_ScubaDive = " + this._idDive + " AND ScubaProfilePoint.ID >= " + idStart + " AND ScubaProfilePoint.ID <= " + idEnd + " ORDER BY Sequence, ID");
                                break;
                            case 2:
                                this._dtDetailsZoomed = Evbetro.Globals.Db.GetDataTable("SELECT FreeProfilePoint.ID, FreeProfilePoint.Sequence, FreeProfilePoint.Depth, FreeProfilePoint.Temperature, FreeProfilePoint.TimeTicks, FreeProfilePoint.ElapsedSeconds FROM FreeProfilePoint WHERE ID_FreeDive = " + this._idDive + " AND FreeProfilePoint.ID >= " + idStart + " AND FreeProfilePoint.ID <= " + idEnd + " ORDER BY Sequence, ID");
                                break;
                            default:
                                this._dtDetailsZoomed = Evbetro.Globals.Db.GetDataTable("SELECT GaugeProfilePoint.ID, GaugeProfilePoint.Sequence, GaugeProfilePoint.Depth, GaugeProfilePoint.Temperature, GaugeProfilePoint.TimeTicks, GaugeProfilePoint.ElapsedSeconds FROM GaugeProfilePoint WHERE ID_GaugeDive = " + this._idDive + " AND GaugeProfilePoint.ID >= " + idStart + " AND GaugeProfilePoint.ID <= " + idEnd + " ORDER BY Sequence, ID");
                                break;
                        }

                        Evbetro.Globals.Db.Close();
                        // Reruns the fill with _zoomLevel above 1 and without FillDtable, so
                        // _dtDetails and the dips found stay as they are.
                        this.StartFillData();
                    }
                }
            );
            // Clears the status text found by name once the fill is done.
            GameObject.Find("StatusText").GetComponent<Text>().text = string.Empty;
        }

        /// <summary>
        /// Updates the depth, temperature and time labels for one row. For scuba dives it also
        /// fills the NDL, O2 and stop labels and returns that point's tissue JSON; otherwise it
        /// returns an empty string. index is used both as a row of _dtDetails and as a position in
        /// _profilePoints. Position index there holds the algorithm state after row index − 1, and
        /// position 0 holds the state before any row.
        /// </summary>
        private string generaGrafico2(int index)
        {
            string tissues_list = string.Empty;
            if (this._dtDetails.Rows[index] != null)
            {
                DataRow currentRow = this._dtDetails.Rows[index];
                TimeSpan elapseDettaglio;
                elapseDettaglio = TimeSpan.FromSeconds(double.Parse(currentRow["ElapsedSeconds"].ToString()));

                // Imperial depth is shown in whole units and metric depth with one decimal.
                if (Evbetro.Globals.ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
                {
                    _lblProfondita.GetComponent<Text>().text = (Convert.ToDouble(Evbetro.Converter.DmSwToUMConverter.Instance.Convert((float.Parse(currentRow["Depth"].ToString()) * 10).ToString(), null))).ToString("N0") + this._umDistanza;
                }
                else
                {
                    _lblProfondita.GetComponent<Text>().text = Convert.ToDouble(currentRow["Depth"]).ToString("N1") + this._umDistanza;
                }

                _lblTemperatura.GetComponent<Text>().text = Convert.ToDouble(Evbetro.Converter.CelsiusToUMConverter.Instance.Convert(currentRow["Temperature"].ToString(), null)).ToString("N1") + this._umTemperatura;
                _lblTempoImmersione.GetComponent<Text>().text = elapseDettaglio.ToString();

                // With no algorithm points, as for free or gauge dives or after an algorithm
                // failure, only the basic labels change and the caller receives an empty string.
                if(_profilePoints.Any()){
                    switch (this._diveType)
                    {
                        case 0://tuffo pallini
                            // Below one minute of NDL the panel switches its title and shows total
                            // time instead.
                            if (_profilePoints.ElementAt(index).NDLTime.TotalMinutes < 1)
                            {
                                _titTempoNDL.GetComponent<Text>().text = ScriptLocalization.Get("TitoloTempoTotal");
                                _lblTempoNDL.GetComponent<Text>().text = _profilePoints.ElementAt(index).TotalTime.TotalMinutes.ToString("N0") + " min.";
                            }
                            else
                            {
                                _titTempoNDL.GetComponent<Text>().text = ScriptLocalization.Get("TitoloPnlTempoNDL");
                                _lblTempoNDL.GetComponent<Text>().text = _profilePoints.ElementAt(index).NDLTime.TotalMinutes.ToString("N0") + " min.";
                            }
                            _lblPercentO2.GetComponent<Text>().text = _profilePoints.ElementAt(index).GasInUse.PercentageO2.ToString() + "%";
                            // Shows the first deep stop as depth and minutes. In imperial units
                            // the metric text is replaced with the foot depth, and "---" means
                            // there is no deep stop.
                            if (_profilePoints.ElementAt(index).DeepStop.Count() > 0)
                            {
                                _lblProssimaSostaProfonda.GetComponent<Text>().text = ((decimal.Parse(_profilePoints.ElementAt(index).DeepStop.First().DepthMtSw.ToString())).ToString("N0")) + this._umDistanza + " - " + _profilePoints.ElementAt(index).DeepStop.First().StopTime.TotalMinutes.ToString("N0") + " min.";
                                if (Evbetro.Globals.ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
                                {
                                    _lblProssimaSostaProfonda.GetComponent<Text>().text = ((decimal.Parse(_profilePoints.ElementAt(index).DeepStop.First().DepthFootSw.ToString())).ToString("N0")) + this._umDistanza + " - " + _profilePoints.ElementAt(index).DeepStop.First().StopTime.TotalMinutes.ToString("N0") + " min.";
                                }
                            }
                            else
                            {
                                _lblProssimaSostaProfonda.GetComponent<Text>().text = "---";
                            }
                            // Same layout for the first decompression stop.
                            if (_profilePoints.ElementAt(index).DecoStop.Count() > 0)
                            {
                                _lblProssimaSosta.GetComponent<Text>().text = (decimal.Parse(_profilePoints.ElementAt(index).DecoStop.First().DepthMtSw.ToString())).ToString("N0") + this._umDistanza + " - " + _profilePoints.ElementAt(index).DecoStop.First().StopTime.TotalMinutes.ToString("N0") + " min.";
                                if (Evbetro.Globals.ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
                                {
                                    _lblProssimaSosta.GetComponent<Text>().text = (decimal.Parse(_profilePoints.ElementAt(index).DecoStop.First().DepthFootSw.ToString())).ToString("N0") + this._umDistanza + " - " + _profilePoints.ElementAt(index).DecoStop.First().StopTime.TotalMinutes.ToString("N0") + " min.";
                                }
                            }
                            else
                            {
                                _lblProssimaSosta.GetComponent<Text>().text = "---";
                            }

                            tissues_list = this.getTissueValues(index);
                            break;

                        // Dive type 1 fills the same labels the same way as type 0.
                        case 1:
                            if (_profilePoints.ElementAt(index).NDLTime.TotalMinutes < 1)
                            {
                                _titTempoNDL.GetComponent<Text>().text = ScriptLocalization.Get("TitoloTempoTotal");
                                _lblTempoNDL.GetComponent<Text>().text = _profilePoints.ElementAt(index).TotalTime.TotalMinutes.ToString("N0") + " min.";
                            }
                            else
                            {
                                _titTempoNDL.GetComponent<Text>().text = ScriptLocalization.Get("TitoloPnlTempoNDL");
                                _lblTempoNDL.GetComponent<Text>().text = _profilePoints.ElementAt(index).NDLTime.TotalMinutes.ToString("N0") + " min.";
                            }
                            _lblPercentO2.GetComponent<Text>().text = _profilePoints.ElementAt(index).GasInUse.PercentageO2.ToString() + "%";
                            if (_profilePoints.ElementAt(index).DeepStop.Count() > 0)
                            {
                                _lblProssimaSostaProfonda.GetComponent<Text>().text = ((decimal.Parse(_profilePoints.ElementAt(index).DeepStop.First().DepthMtSw.ToString())).ToString("N0")) + this._umDistanza + " - " + _profilePoints.ElementAt(index).DeepStop.First().StopTime.TotalMinutes.ToString("N0") + " min.";
                                if (Evbetro.Globals.ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
                                {
                                    _lblProssimaSostaProfonda.GetComponent<Text>().text = ((decimal.Parse(_profilePoints.ElementAt(index).DeepStop.First().DepthFootSw.ToString())).ToString("N0")) + this._umDistanza + " - " + _profilePoints.ElementAt(index).DeepStop.First().StopTime.TotalMinutes.ToString("N0") + " min.";
                                }
                            }
                            else
                            {
                                _lblProssimaSostaProfonda.GetComponent<Text>().text = "---";
                            }
                            if (_profilePoints.ElementAt(index).DecoStop.Count() > 0)
                            {
                                _lblProssimaSosta.GetComponent<Text>().text = (decimal.Parse(_profilePoints.ElementAt(index).DecoStop.First().DepthMtSw.ToString())).ToString("N0") + this._umDistanza + " - " + _profilePoints.ElementAt(index).DecoStop.First().StopTime.TotalMinutes.ToString("N0") + " min.";
                                if (Evbetro.Globals.ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
                                {
                                    _lblProssimaSosta.GetComponent<Text>().text = (decimal.Parse(_profilePoints.ElementAt(index).DecoStop.First().DepthFootSw.ToString())).ToString("N0") + this._umDistanza + " - " + _profilePoints.ElementAt(index).DecoStop.First().StopTime.TotalMinutes.ToString("N0") + " min.";
                                }
                            }
                            else
                            {
                                _lblProssimaSosta.GetComponent<Text>().text = "---";
                            }

                            tissues_list = this.getTissueValues(index);
                            break;
                    }
                }
            }
            return tissues_list;
        }

        /// <summary>
        /// Only records which dive to show. FillDtable and then StartFillData must follow for the
        /// screen to change.
        /// </summary>
        public void changeSelectedDive(int dtype, int id_dive)
        {
            this._diveType = dtype;
            this._idDive = id_dive;
        }

        /// <summary>
        /// Moves the selected dip by n. A step of -1 at dip 1 or +1 at the last dip is ignored.
        /// Example: with 3 dips, dip 3 and n = 1 stay at 3. It then refills at the current zoom,
        /// which recolors the chart and recomputes the dip labels.
        /// </summary>
        public void scorriTuffo(int n)
        {
            bool canChange = false;
            if (n == -1 && this._selectedtDive == 1)
            {
                canChange = true;
            }
            if (n == 1 && this._selectedtDive == this._diveCount)
            {
                canChange = true;
            }

            if (!canChange)
            {
                this._selectedtDive = this._selectedtDive + n;
            }

            this.NumeroTuffo.GetComponent<Text>().text = this._selectedtDive + "/" + this._diveCount;

			this.StartFillData();


        }

        /// <summary>
        /// Returns to the full profile and resets the dip count. The StartFillData call then finds
        /// the dips again from row 0.
        /// </summary>
        public void resetZoom()
        {
            this._zoomLevel = 1;
            BtnReset.SetActive(false);
            this._startIndex = 0;
            this._endIndex = 0;
            this._startIndexComplete = 0;
            this._endIndexComplete = 0;
            this._zoomLevel = 1;
            this._nTuffi = 1;
            StartFillData();
        }
        #endregion

        #region Metodi per il calcolo velocità di discesa/risalita
        /// <summary>
        /// Descent speed is max depth divided by the time from the dip's start, 2 s earlier when
        /// that time is above 0, to the first row at max depth. If no row matches, the end row's
        /// time is used. Example: "154" at a start of 100 s and max at 160 s gives 15.4 / 62 × 60 ≈
        /// 14.9, shown as "15 m/min".
        /// </summary>
        private string calcolaVDiscesa(DataTable dtDetails, string prof_max_dm, int inizioTuffo, int fineTuffo) 
        {
            TimeSpan t_discesa;
            t_discesa = new TimeSpan();

            double dA = double.Parse(_dtDetails.Rows[inizioTuffo]["ElapsedSeconds"].ToString());
            double dP = double.Parse(_dtDetails.Rows[fineTuffo]["ElapsedSeconds"].ToString());
            for (int i = inizioTuffo; i < fineTuffo; i++)
            {
                if (float.Parse(dtDetails[i]["Depth"].ToString()) > 0)
                {
                    // Matches by comparing text of depth × 10 with the passed max, so both must
                    // format the same way.
                    if ((float.Parse(dtDetails[i]["Depth"].ToString()) * 10).ToString() == prof_max_dm)
                    {
                        dP = double.Parse(dtDetails[i]["ElapsedSeconds"].ToString());
                        break;
                    }
                }
            }
            if (dA > 0)
                dA = dA - 2;
            t_discesa = TimeSpan.FromSeconds(dP - dA);
            float depth = (float.Parse(prof_max_dm) / 10);
            if (Evbetro.Globals.ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
            {
                // In imperial units the undivided value is used, and the speed is then passed
                // through DmSwToUMConverter.
                depth = (float.Parse(prof_max_dm));
            }
            float speed = depth / (float)t_discesa.TotalSeconds;
            float speedPerMinute = speed * 60;

            string avgDown = speedPerMinute.ToString("N0");
            if (Evbetro.Globals.ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
            {
                avgDown = Evbetro.Converter.DmSwToUMConverter.Instance.Convert(Math.Round(decimal.Parse(avgDown), 0), null).ToString();
            }
            return avgDown + this._umDistanza + "/min";
        }

        /// <summary>
        /// Ascent speed scans backward from the end row down to the row after the start for the
        /// last row at max depth. It divides max depth by the time from there to the end row.
        /// Example: max left at 400 s, end at 460 s, depth 15.4 gives "15 m/min".
        /// </summary>
        private string calcolaVRisalita(DataTable dtDetails, string prof_max_dm, int inizioTuffo, int fineTuffo) 
        {
            TimeSpan t_risalita;
            t_risalita = new TimeSpan();

            double dA = double.Parse(dtDetails[fineTuffo]["ElapsedSeconds"].ToString());
            double dP = double.Parse(dtDetails[fineTuffo]["ElapsedSeconds"].ToString());
            for (int i = fineTuffo; i > inizioTuffo; i--)
            {
                if ((float.Parse(dtDetails[i]["Depth"].ToString()) * 10).ToString() == prof_max_dm)
                {
                    dA = double.Parse(dtDetails[i]["ElapsedSeconds"].ToString());
                    break;
                }
            }
            t_risalita = TimeSpan.FromSeconds(dP - dA);
            float depth = (float.Parse(prof_max_dm) / 10);
            if (Evbetro.Globals.ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
            {
                depth = (float.Parse(prof_max_dm));
            }
            float speed = depth / (float)t_risalita.TotalSeconds;
            float speedPerMinute = speed * 60;

            string avgUp = speedPerMinute.ToString("N0");
            if (Evbetro.Globals.ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
            {
                avgUp = Evbetro.Converter.DmSwToUMConverter.Instance.Convert(Math.Round(decimal.Parse(avgUp),0), null).ToString();
            }
            return avgUp + this._umDistanza + "/min";
        }
        #endregion

        /// <summary>
        /// Runs only for dive types 0 and 1 and returns an empty list otherwise. It loads the
        /// stored dive, sets the alarm panels from its flags and builds the algorithm setup from
        /// its stored parameters. It then feeds every profile row through the algorithm. Any
        /// failure while processing a row discards all points and shows the algorithm error panels.
        /// </summary>
        private IEnumerable<ScubaSimulatedProfilePointViewModel> renderGraficoSecondario(int idScubaDive)
        {
            List<ScubaSimulatedProfilePointViewModel> result = new List<ScubaSimulatedProfilePointViewModel>();
            if (this._diveType < 2)
            {
                ScubaDive dive = new ScubaDive(idScubaDive, Evbetro.Globals.Db);

                this.ErrorePenalizzazione.SetActive((dive.mnStartSpeedFactorAlarmStatus == 1) ? true : false);			    
			    this.pnlErroreAlgoritmo.SetActive((dive.mnStopMode == 1 || dive.mnDecoStopViolation == 1) ? true : false);			    
			    this.ErrInizioImmersione.SetActive((dive.mnStopMode == 1) ? true : false);			    
				this.ErrDuranteImmersione.SetActive((dive.mnDecoStopViolation == 1) ? true : false);

                // Start pressures are stored separated by semicolons and may use decimal commas.
                // For example, "1,2;0,8" becomes 1.2 and 0.8 under the invariant culture.
                string[] tmpStartPressure = dive.msPTissueStartSerialize.Split(';');
                Collection<double> tissuesStartPressure = new Collection<double>();
                for (int i = 0; i < tmpStartPressure.Length; i++)
                {
                    tissuesStartPressure.Add(double.Parse(tmpStartPressure[i].Replace(',', '.'), CultureInfo.InvariantCulture));
                }

                AlgoSetup setup = new AlgoSetup()
                {
                    UmSystem = Evbetro.Globals.ApplicationPreference.mnUM == (int)UmSystemType.MetricSystem ? AlgoUmSystemType.MetricSystem : AlgoUmSystemType.ImperialSystem,
                    Altitude = (LvlAltitude)dive.mnLvlAltitudine,
                    SafetyFactor = (LvlSafetyFactor)dive.mnLvlSafetyFactor,
                    DeepStopEnabled = dive.mnDeepStopEnabled == 1 ? true : false,
                    SurfaceTime = TimeSpan.FromTicks(long.Parse(dive.mnSurfaceTimeTicks.ToString())),
                    Rgbm_Enne = dive.mnRgbm_Enne,
                    MaxPressurePrevDive = double.Parse(dive.mnPMaxPrecedente.ToString()),
                    StartPressureN2 = tissuesStartPressure,
                    SpeedFactorPenalization = dive.mnStartSpeedFactorAlarmStatus == 1 ? true : false
                };

                this._MixPercOssigeno = dive.msMixPercOssigenoSerialize.Split(';');
                this._MixPPO2Max = dive.msMixPPO2MaxSerialize.Split(';');
                // The first mix is always added. The second is added only when the stored dive's
                // own type is 1.
                setup.GasMixAviable.Add(new MixGas(int.Parse(_MixPercOssigeno[0]), float.Parse(_MixPPO2Max[0])));
                if (dive.mnDiveType == 1)
                {
                    setup.GasMixAviable.Add(new MixGas(int.Parse(_MixPercOssigeno[1]), float.Parse(_MixPPO2Max[1])));
                }

                AlgoManager algo = new AlgoManager(setup);
                ScubaSimulatedProfilePointViewModel point;
                AlgoStatus status = algo.GetStatus();
                UmSystemType um = Evbetro.Globals.ApplicationPreference.mnUM == (int)UmSystemType.MetricSystem ? UmSystemType.MetricSystem : UmSystemType.ImperialSystem;
                
                // The first point uses row 0's depth and temperature with the state before any
                // update. The list is therefore one point longer than the table.
                point = new ScubaSimulatedProfilePointViewModel(
                    (int)(float.Parse(this._dtDetails[0]["Depth"].ToString()) * 10),
                    float.Parse(this._dtDetails[0]["Temperature"].ToString()),
                    status.DiveTime,
                    um,
                    status);
                result.Add(point);
                foreach (DataRow row in this._dtDetails.Rows)
                {
                    try
                    {
                        if (row != null)
                        {
                            // Each row passes its time ticks, depth × 10 truncated to an integer
                            // (12.37 becomes 123) and its gas index to the algorithm.
                            status = algo.AlgoUpdate(TimeSpan.FromTicks(long.Parse(row["TimeTicks"].ToString())),
                                (int)(float.Parse(row["Depth"].ToString()) * 10),
                                int.Parse(row["GasInUse"].ToString()));

                            point = new ScubaSimulatedProfilePointViewModel(
                                (int)(float.Parse(row["Depth"].ToString()) * 10),
                                float.Parse(row["Temperature"].ToString()),
                                status.DiveTime,
                                um,
                                status);
                            result.Add(point);

                        }
                    }
                    catch (Exception)
                    {
                        result = new List<ScubaSimulatedProfilePointViewModel>();
                        this.pnlErroreAlgoritmo.SetActive(true);
						this.ErrInizioImmersione.SetActive(true);		            
                        break;
                    }
                }

                // The maximum is rebuilt from 0 on every run, taking each point's highest tissue
                // pressure.
                this.MaxTissuePressure = 0;
                foreach (ScubaSimulatedProfilePointViewModel eleme in result)
                {
                    double peak = eleme.TissueValue.Max(t => t.TissuePressure);
                    this.MaxTissuePressure = this.MaxTissuePressure < peak ? peak : this.MaxTissuePressure;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the comma-joined objects for the tissue chart without outer brackets. The first
        /// object carries maxtissuevalue, then comes one object per tissue with a two-digit
        /// category from "01" and its pressure to two decimals. indexPoint follows the same
        /// position rule as in generaGrafico2.
        /// </summary>
        private string getTissueValues(int indexPoint)
        {
            System.Text.StringBuilder returnText = new StringBuilder();
            int tissueNumber = 1;
            bool equals = false;
            string comparer = null;
            returnText.Append("{\"maxtissuevalue\": \"" + this.MaxTissuePressure.ToString("N2").Replace(",", ".") + "\",\"dummy\": 0},");
            foreach (Tissue p in this._profilePointsArray[indexPoint].TissueValue)
            {
                double value = double.Parse(p.TissuePressure.ToString());
                if (comparer == null)
                {
                    comparer = value.ToString("N2");
                }
                else
                {
                    if (comparer != value.ToString("N2"))
                    {
                        equals = true;
                    }
                }
                comparer = value.ToString("N2");
                returnText.Append("{\"category\": \"" + tissueNumber.ToString("00") + "\",\"column-1\": " + value.ToString("N2").Replace(",", ".") + "},");
                tissueNumber = tissueNumber + 1;
            }
            // Drops the trailing comma left after the last object.
            returnText.Remove(returnText.Length - 1, 1);
            return returnText.ToString();
        }

    }
}
