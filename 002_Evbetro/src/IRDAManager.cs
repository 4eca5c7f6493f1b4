/*
 * Watches a serial interface and the device behind it from a Unity scene, and exposes the device
 * commands to the rest of the app. A polling loop run by Unity refreshes the ports and opens one.
 * Once a port is open, the loop probes for a device through a fixed base API object. A successful
 * probe yields the serial number, model and firmware, which pick a version-specific API object for
 * every later command. Found, not-found and lost-connection outcomes go through three static
 * events, which update the shared Globals flags, the database record, and the status icons and
 * text. Device work runs on the static CoRoutinePro, which Update pumps and whose single Catch
 * handler and ReturnVal all its routines share, so each routine sets Catch before yielding and
 * reads ReturnVal right after.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using Evbetro;
using Evbetro.Data;
using Evbetro.IrdaApi;
using Evbetro.IrdaApi.Data;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Timer = System.Timers.Timer;

/// <summary>
/// Awake stores this component in the static Instance, and Start subscribes its handlers to static
/// events. A second copy in the scene would therefore run every event handler twice.
/// </summary>
public class IRDAManager : MonoBehaviour {

    public delegate void DeviceFoundEventHandler();

    public delegate void DeviceNotFoundEventHandler();

    public delegate void IrdaLost();

    /// <summary>
    /// The events are invoked without a null check, so the subscriptions made in Start must come
    /// before the first poll that can raise them.
    /// </summary>
    public static event DeviceFoundEventHandler DeviceFoundEvent;
    public static event DeviceNotFoundEventHandler DeviceNotFoundEvent;
    public static event IrdaLost IrdaLostConnectionEvent;

    public GameObject IconaDeviceDisconnesso;
    public GameObject IconaDeviceConnesso;
    public GameObject IconaConnessioneKO;
    public GameObject IconaConnessioneOK;
    public GUIManager GuiManager;
    public GameObject PanelIstruzioniAggiornamento;
    public GameObject BtnRimozioneSicura;
    public GameObject PanelRimozioneSicura;

    public string OutputString;
    public static IRDAManager Instance;

    /// <summary>
    /// Every device routine here shares this object. It only advances when Update calls its Update,
    /// and that happens only while the serial port object is non-null.
    /// </summary>
    public static CoRoutinePro CoRoutine = new CoRoutinePro();

    private UnitySerialPort _unitySerialPort;
    private string PortOpenStatus;
    private Device _connectedDevice;
    /// <summary>
    /// _irdaApiBase is a fixed IrdaApiV0 used for probing and for leaving the link.
    /// _irdaApiActiveVersion is rebuilt for each identified device and runs all other commands, so
    /// it stays null until the first successful identification.
    /// </summary>
    private IrdaApiBase _irdaApiBase;
    private IrdaApiBase _irdaApiActiveVersion;

    private void Awake() {
        Instance = this;
    }

    private void Start() {
        _unitySerialPort = UnitySerialPort.Instance;
        UnitySerialPort.SerialDataParseEvent += UnitySerialPort_SerialDataParseEvent;
        UnitySerialPort.SerialPortSentDataEvent += UnitySerialPort_SerialPortSentDataEvent;
        UnitySerialPort.SerialPortSentLineDataEvent += UnitySerialPort_SerialPortSentLineDataEvent;

        DeviceFoundEvent += OnDeviceFound;
        DeviceNotFoundEvent += OnDeviceNotFound;
        IrdaLostConnectionEvent += OnConnectionIrdaLost;


        // The probe object is built and hooked to OnTimeoutBase before polling starts, because
        // CheckDevicePresence calls it on the first cycle that has an open port.
        _irdaApiBase = new IrdaApiV0();
        _irdaApiBase.timeOutTimer.Elapsed += OnTimeoutBase;
        _irdaApiBase.CoRoutine = CoRoutine;

        StartCheckingInterface();
    }

    private void Update() {
        // With no port object the method returns before CoRoutine.Update, so routines scheduled on
        // CoRoutine pause until a port exists again.
        if (_unitySerialPort.SerialPort == null) {
            PortOpenStatus = "Open Port";
            return;
        } else {
            var isOpen = _unitySerialPort.SerialPort.IsOpen;

            if (!isOpen) {
                PortOpenStatus = "Open Port";
            } else {
                if (isOpen) {
                    PortOpenStatus = "Close Port";
                }
            }
        }

        CoRoutine.Update();

    }

    private void OnApplicationQuit() {
        StopCheckingInterface();
        // Unhooking the timer handlers keeps a late Elapsed callback from touching the API objects
        // during shutdown. The half-second sleep then blocks the main thread before exit.
        _irdaApiBase.timeOutTimer.Elapsed -= OnTimeoutBase;
        if (_irdaApiActiveVersion != null)
        {
            _irdaApiActiveVersion.timeOutTimer.Elapsed -= OnTimeout;
            _irdaApiActiveVersion.CoRoutine = null;
            _irdaApiActiveVersion = null;
        }
        Thread.Sleep(500);
    }


    #region serial core

    public void StartCheckingInterface() {
        // The routine is started by name so that StopCheckingInterface can stop it with the string
        // overload of StopCoroutine, which only stops routines started by name.
        StartCoroutine("CheckInterfacePresence");
    }

    public void StopCheckingInterface() {
        try {
            StopCoroutine("CheckInterfacePresence");
        } catch (Exception ex) {
            if (Globals.isDebug)
                print(ex.Message);
        }
    }

    /// <summary>
    /// Polls forever: refresh ports, wait two seconds, then either show the connect prompt, drop a
    /// port whose interface is gone, try to open a port, or check for a device once the port is open.
    /// </summary>
    private IEnumerator CheckInterfacePresence() {
        while (true) {
            _unitySerialPort.PopulateComPorts();

            yield return new WaitForSeconds(2f);

            // Branch order matters. A missing interface with no port shows the connect prompt. A
            // missing interface with a port still set raises the lost-connection event, which
            // closes and drops the port, so later passes take the first branch while the interface
            // stays missing. A found interface without a port opens one, and only an open port
            // goes on to the device check. A port object that exists but is closed does nothing on
            // this pass.
            if (Globals.InterfaceFound == false && _unitySerialPort.SerialPort == null) {
                GameObject.Find("StatusText").GetComponent<Text>().text = ScriptLocalization.Get("CollegareInterfacciaUSB");

                IconaConnessioneKO.SetActive(true);
                IconaConnessioneOK.SetActive(false);
                BtnRimozioneSicura.SetActive(false);
            } else if (Globals.InterfaceFound == false) {
                IrdaLostConnectionEvent();
            } else if (_unitySerialPort.SerialPort == null) {
                _unitySerialPort.OpenSerialPort();
            } else if (_unitySerialPort.SerialPort.IsOpen) {
                IconaConnessioneKO.SetActive(false);
                IconaConnessioneOK.SetActive(true);
                BtnRimozioneSicura.SetActive(true);
                // Waiting on the device check adds its five-second pause, so a cycle with an open
                // port lasts about seven seconds plus frame time.
                yield return StartCoroutine(CheckDevicePresence());
            }
            yield return null;
        }
    }

    private IEnumerator CheckDevicePresence() {
        // searchingDevice keeps a second DeviceSearch from being scheduled while one is still
        // running on CoRoutine.
        if (Globals.InterfaceFound && Globals.DeviceFound == false && !searchingDevice) {
            StartSearchDevice();
        }

        if (Globals.DeviceFound) {
            IconaDeviceDisconnesso.SetActive(false);
            IconaDeviceConnesso.SetActive(true);

            // No connection check is scheduled during a synch, so PollingCounter does not grow and
            // the forced disconnect below cannot fire.
            if (!Globals.IsSynching) {
                CoRoutine.StartCoRoutine(CheckDeviceConnected(), null, 0.025f, true);
            }
        } else {
            IconaDeviceDisconnesso.SetActive(true);
            IconaDeviceConnesso.SetActive(false);

            GuiManager.PanelSincronizza.SetActive(false);
        }
        yield return new WaitForSeconds(5f);

        // PollingCounter counts finished connection checks and is reset to 0 only by OnDeviceFound
        // and OnDeviceNotFound. A device that keeps answering with the same serial raises neither
        // event. After 12 checks, about 84 s at seven seconds each, the link is left with
        // ExitPcLink and the device is reported as not found, so the next cycle searches again.
        // The test is for exactly 12.
        if (Globals.PollingCounter == 12) {
            CoRoutine.StartCoRoutine(DisconnectDevice(), null, 0.025f, true);
        }
    }

    #endregion


    #region Device Methods

    public void StartSearchDevice() {
        GameObject.Find("StatusText").GetComponent<Text>().text = ScriptLocalization.Get("InAttesaDiConnessione");
        CoRoutine.StartCoRoutine(DeviceSearch(), null, 0.025f, true);
    }

    /// <summary>
    /// This flag is set while DeviceSearch, or a serial-change rebuild in CheckDeviceConnected, is
    /// running. It is cleared at their end, and DeviceSearch's Catch handler also clears it.
    /// </summary>
    private bool searchingDevice = false;

    private IEnumerator DeviceSearch() {
        var testResult = new IrdaResult<IEnumerable<byte>>(false);
        ushort _firmware = 0;
        byte _model = 0;
        uint _seriaNumber = 0;

        // Catch is a single shared slot on CoRoutine, and this handler replaces whatever another
        // routine set. It clears searchingDevice and hands the exception back, and the code below
        // treats an Exception in ReturnVal as a failed probe.
        CoRoutine.Catch = delegate (Exception e) {
            searchingDevice = false;
            return e;
        };

        searchingDevice = true;
        yield return _irdaApiBase.TestComunication2();
        if (CoRoutine.ReturnVal is Exception) {
            var e = CoRoutine.ReturnVal as Exception;
            if (Globals.isDebug)
                Debug.Log(e.Message + " Errore deviceSearch, testComunication");
            // After a failed probe, testResult keeps its initial false result, so execution
            // continues into the not-found branch at the end.
            yield return null;
        } else if (CoRoutine.ReturnVal is IrdaResult<IEnumerable<byte>>)
            testResult = (IrdaResult<IEnumerable<byte>>)CoRoutine.ReturnVal;
        else if (Globals.isDebug)
            Debug.Log("unhandled value");

        CoRoutinePro.WaitForSeconds(0.1f);

        if (testResult.Result) {
            var raw = testResult.Data.ToArray();
            try
            {
                // The reply holds the serial number in bytes 0 to 3 (byte 0 lowest), the model in
                // byte 4, and the firmware in bytes 5 and 6 (byte 6 high). For example, raw[5] =
                // 0x84 and raw[6] = 0x03 give 0x0384, which is 900. A reply shorter than seven
                // bytes throws IndexOutOfRangeException, which the catch rethrows unchanged.
                _firmware = (ushort)(raw[6] << 8 | raw[5]);
                OnFWFound(_firmware);

                _model = raw[4];
                OnModelFound(_model);

                _seriaNumber = (uint)(raw[3] << 24 | raw[2] << 16 | raw[1] << 8 | raw[0]);
                OnSNFound(_seriaNumber);

            }
            catch (Exception)
            {

                throw;
            }
            try
            {
                // The old object is unhooked from OnTimeout first. OnTimeout writes to whatever
                // _irdaApiActiveVersion points at, so a late timer on the old object would
                // otherwise flag the new one.
                if (_irdaApiActiveVersion != null)
                {
                    _irdaApiActiveVersion.timeOutTimer.Elapsed -= OnTimeout;
                    _irdaApiActiveVersion.CoRoutine = null;
                    _irdaApiActiveVersion = null;
                }

                // Firmware of 900 or above, such as the 900 in the example, always gets IrdaApiV2
                // without a list lookup. The identification values are copied onto the new object
                // so OnDeviceFound can read them.
                if (_firmware >= 900)
                {
                    _irdaApiActiveVersion = new IrdaApiV2();
                    _irdaApiActiveVersion.resultReadFW = new IrdaResult<int>(_firmware);
                    _irdaApiActiveVersion.resultReadSN = new IrdaResult<uint>(_seriaNumber);
                    _irdaApiActiveVersion.resultModel = new IrdaResult<byte>(_model);
                }
                else
                {
                    // Below 900, the firmware and model pair must appear exactly once in
                    // Globals.DeviceCompatibilityList. No match leaves the field null.
                    // SingleOrDefault throws on more than one match, and the empty catch absorbs
                    // that with the field still null.
                    DeviceCompatibility _deviceCompatibility = Globals.DeviceCompatibilityList.SingleOrDefault(s => s.FirmwareVersion == _firmware && s.Model == _model);
                    if (_deviceCompatibility != null)
                    {
                        switch (_deviceCompatibility.RevApi)
                        {
                            case (int)Globals.ApiVersionSupportedType.VERSIONE_API_0:
                                _irdaApiActiveVersion = new IrdaApiV0();
                                break;
                            case (int)Globals.ApiVersionSupportedType.VERSIONE_API_1:
                                _irdaApiActiveVersion = new IrdaApiV1();
                                break;
                            case (int)Globals.ApiVersionSupportedType.VERSIONE_API_2:
                                _irdaApiActiveVersion = new IrdaApiV2();
                                break;
                            // An unlisted RevApi leaves the field null, so the assignments below
                            // throw NullReferenceException and the empty catch again leaves the
                            // field null.
                            default:
                                break;
                        }
                        _irdaApiActiveVersion.resultReadFW = new IrdaResult<int>(_firmware);
                        _irdaApiActiveVersion.resultReadSN = new IrdaResult<uint>(_seriaNumber);
                        _irdaApiActiveVersion.resultModel = new IrdaResult<byte>(_model);
                    }
                }
            }
            catch (Exception)
            {
            }

            // A null object here means no API matched this firmware and model, so the update
            // instructions open and the device is reported as not found. The timer and CoRoutine
            // are hooked before the event because OnDeviceFound reads the object's identification
            // data and starts CheckNewDives on it.
            if (_irdaApiActiveVersion != null)
            {
                _irdaApiActiveVersion.timeOutTimer.Elapsed += OnTimeout;
                _irdaApiActiveVersion.CoRoutine = CoRoutine;
                DeviceFoundEvent();
            }
            else
            {
                GuiManager.OpenPopup(PanelIstruzioniAggiornamento);
                DeviceNotFoundEvent();
            }
        }
        else {
            // SerialPortNotSet only silences the debug log, and the not-found event is raised
            // either way.
            if (testResult.ErrorCode != ErrorCodeType.SerialPortNotSet && Globals.isDebug)
                Debug.Log("Nessun Device trovato.");
            DeviceNotFoundEvent();
        }
        searchingDevice = false;
    }

    /// <summary>
    /// Re-probes the known device on each cycle, parsing the reply as DeviceSearch does. The API
    /// object is rebuilt only when the serial number differs from Globals.ConnectedDevice. An
    /// unchanged serial raises no event, which is what lets PollingCounter reach 12.
    /// </summary>
    private IEnumerator CheckDeviceConnected() {
        var testResult = new IrdaResult<IEnumerable<byte>>(false);
        ushort _firmware = 0;
        byte _model = 0;
        uint _seriaNumber = 0;

        CoRoutine.Catch = delegate (Exception e) {
            return e;
        };
        // While the probe object is busy with a command, nothing is sent, yet the counter at the
        // end still grows.
        if (!_irdaApiBase.commandRun) {
            yield return _irdaApiBase.TestComunication2();
            if (CoRoutine.ReturnVal is Exception) {
                var e = CoRoutine.ReturnVal as Exception;
                if (Globals.isDebug)
                    Debug.Log(e.Message + " Errore deviceSearch, testComunication");
                yield return null;
            } else if (CoRoutine.ReturnVal is IrdaResult<IEnumerable<byte>>)
                testResult = (IrdaResult<IEnumerable<byte>>)CoRoutine.ReturnVal;
            else if (Globals.isDebug)
                Debug.Log("unhandled value");

            if (testResult.Result) {

                var raw = testResult.Data.ToArray();
                try
                {
                    _firmware = (ushort)(raw[6] << 8 | raw[5]);

                    _model = raw[4];

                    _seriaNumber = (uint)(raw[3] << 24 | raw[2] << 16 | raw[1] << 8 | raw[0]);

                }
                catch (Exception)
                {

                    throw;
                }
                if (Globals.isDebug)
                    Debug.Log("DEVICE ANCORA CONNESSO.");

                // With no stored device, a reply changes nothing. The comparison uses the serial
                // number as a decimal string, the same form OnDeviceFound saves.
                if (Globals.ConnectedDevice != null)
                {
                    if (Globals.ConnectedDevice.msserial_number != _seriaNumber.ToString()) {
                        // Marks a rebuild as running so CheckDevicePresence does not start a
                        // DeviceSearch in parallel.
                        searchingDevice = true;
                        try
                        {
                            if (_irdaApiActiveVersion != null)
                            {
                                _irdaApiActiveVersion.timeOutTimer.Elapsed -= OnTimeout;
                                _irdaApiActiveVersion.CoRoutine = null;
                                _irdaApiActiveVersion = null;
                            }

                            if (_firmware >= 900)
                            {
                                _irdaApiActiveVersion = new IrdaApiV2();
                                _irdaApiActiveVersion.resultReadFW = new IrdaResult<int>(_firmware);
                                _irdaApiActiveVersion.resultReadSN = new IrdaResult<uint>(_seriaNumber);
                                _irdaApiActiveVersion.resultModel = new IrdaResult<byte>(_model);
                            }
                            else
                            {
                                DeviceCompatibility _deviceCompatibility = Globals.DeviceCompatibilityList.SingleOrDefault(s => s.FirmwareVersion == _firmware && s.Model == _model);
                                if (_deviceCompatibility != null)
                                {
                                    switch (_deviceCompatibility.RevApi)
                                    {
                                        case (int)Globals.ApiVersionSupportedType.VERSIONE_API_0:
                                            _irdaApiActiveVersion = new IrdaApiV0();
                                            break;
                                        case (int)Globals.ApiVersionSupportedType.VERSIONE_API_1:
                                            _irdaApiActiveVersion = new IrdaApiV1();
                                            break;
                                        case (int)Globals.ApiVersionSupportedType.VERSIONE_API_2:
                                            _irdaApiActiveVersion = new IrdaApiV2();
                                            break;
                                        default:
                                            break;
                                    }
                                    _irdaApiActiveVersion.resultReadFW = new IrdaResult<int>(_firmware);
                                    _irdaApiActiveVersion.resultReadSN = new IrdaResult<uint>(_seriaNumber);
                                    _irdaApiActiveVersion.resultModel = new IrdaResult<byte>(_model);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }

                        // Cleared before the events, so one that throws does not stop later searches.
                        searchingDevice = false;
                        if (_irdaApiActiveVersion != null)
                        {
                            _irdaApiActiveVersion.timeOutTimer.Elapsed += OnTimeout;
                            _irdaApiActiveVersion.CoRoutine = CoRoutine;
                            DeviceFoundEvent();
                        }
                        else
                        {
                            GuiManager.OpenPopup(PanelIstruzioniAggiornamento);
                            DeviceNotFoundEvent();
                        }
                    }
                }
            }
            else {
                if (Globals.isDebug)
                    Debug.Log("Nessun Device trovato.");
                // A failed probe, including one whose exception reached ReturnVal, reports the
                // device as gone.
                DeviceNotFoundEvent();
            }
        } else {
            if (Globals.isDebug)
                Debug.Log("CHECK CONNECTION BUT COMMAND IS RUNNING");
        }
        // This runs on every path, including when the check was skipped because a command was
        // running.
        Globals.PollingCounter += 1;
    }

    private IEnumerator DisconnectDevice() {
        var testResult = new IrdaResult<bool>(false);

        CoRoutine.Catch = delegate (Exception e) {
            return e;
        };
        // ExitPcLink goes through the base object. DeviceNotFoundEvent then clears DeviceFound and
        // the counter, so the next device check starts a new search.
        if (!_irdaApiBase.commandRun) {
            yield return _irdaApiBase.ExitPcLink();

            DeviceNotFoundEvent();
        } else {
            if (Globals.isDebug)
                Debug.Log("CHECK CONNECTION BUT COMMAND IS RUNNING");
        }
    }

    public void DisconnectInterface(GameObject panelRimozioneSicura) {
        // A running synch is asked to stop through the shared StopSynch flag rather than being
        // interrupted, and the port closes two seconds later.
        if (Globals.IsSynching) {
            Globals.StopSynch = true;
        }
        CoRoutine.StartCoRoutine(_disconnectInterface(panelRimozioneSicura), null, 0.025f, true);
    }

    private IEnumerator _disconnectInterface(GameObject panelRimozioneSicura) {
        yield return new WaitForSeconds(2f);
        // The remove button stays hidden until the polling loop shows it again for an open port.
        _unitySerialPort.CloseSerialPort();
        GuiManager.OpenPopup(panelRimozioneSicura);
        GameObject.Find("StatusText").GetComponent<Text>().text = ScriptLocalization.Get("CollegareInterfacciaUSB");
        BtnRimozioneSicura.SetActive(false);
    }

    #endregion

    /// <summary>
    /// The three serial handlers only log, and only when Globals.isDebug is set.
    /// </summary>
    private void UnitySerialPort_SerialDataParseEvent(List<byte> rawData) {
        if (Globals.isDebug)
            print("Data Recieved IRDAManager - " + rawData.Count + " bytes.");
    }

    private void UnitySerialPort_SerialPortSentDataEvent(string data) {
        if (Globals.isDebug)
            print("Sent data: " + data);
    }

    private void UnitySerialPort_SerialPortSentLineDataEvent(string data) {
        if (Globals.isDebug)
            print("Sent data as line: " + data);
    }

    /// <summary>
    /// Runs after each identification and reads the log headers with the active API. If any headers
    /// come back, the user is asked to confirm a synch. An exception only sets the status text
    /// asking for a device and raises no event.
    /// </summary>
    private IEnumerator CheckNewDives() {
        var logHeader = new IrdaResult<IEnumerable<HeaderMiniRaw>>(ErrorCodeType.GenericError);

        CoRoutine.Catch = delegate (Exception e) {
            return e;
        };

        yield return _irdaApiActiveVersion.ReadLogHeaders();
        if (CoRoutine.ReturnVal is Exception) {
            GameObject.Find("StatusText").GetComponent<Text>().text = ScriptLocalization.Get("CollegareUnDispositivo");
        } else if (CoRoutine.ReturnVal is IrdaResult<IEnumerable<HeaderMiniRaw>>) {
            logHeader = (IrdaResult<IEnumerable<HeaderMiniRaw>>)CoRoutine.ReturnVal;
            if (logHeader.Data != null && logHeader.Data.Count() > 0) {
                if (Globals.isDebug)
                    Debug.Log("Trovati " + logHeader.Data.Count() + " headers da scaricare");

                GuiManager.OpenConfermaSynch();
            }
        }
    }

    /// <summary>
    /// System.Timers.Timer raises Elapsed on a thread-pool thread unless a synchronizing object is
    /// set, so these handlers only set flags. timeoutError marks the failure, and clearing
    /// commandRun frees the object for the next command, which CheckDeviceConnected and
    /// DisconnectDevice check before sending.
    /// </summary>
    private void OnTimeoutBase(object sender, ElapsedEventArgs e) {
        _irdaApiBase.timeoutError = true;
        _irdaApiBase.commandRun = false;
    }

    /// <summary>
    /// Reads the field at call time, which is why the old object is unhooked before the field is
    /// replaced.
    /// </summary>
    private void OnTimeout(object sender, ElapsedEventArgs e)
    {
        _irdaApiActiveVersion.timeoutError = true;
        _irdaApiActiveVersion.commandRun = false;
    }

    #region LogEvent Method
    /// <summary>
    /// Looks up the identified device in the database by serial string and model. A known device
    /// gets its last-synch time updated and the logbook selection cleared. An unknown device is
    /// saved as a new record named after its serial number, with NewDeviceFound set.
    /// </summary>
    public void OnDeviceFound() {
        Globals.ConnectedDevice = null;
        Globals.PollingCounter = 0;
        _connectedDevice = Device.GetBySerialNumber(Globals.Db,_irdaApiActiveVersion.resultReadSN.Data.ToString(),_irdaApiActiveVersion.resultModel.Data);
        if (_connectedDevice != null) {
            // The time is stored as the current culture's text form of local time.
            _connectedDevice.msultima_sincronizzazione = DateTime.Now.ToString();
            _connectedDevice.Save();
            Globals.ConnectedDevice = _connectedDevice;
            Globals.DeviceFound = true;
            Globals.LogbookDataSelected = null;
            if (Globals.isDebug)
                Debug.Log("Device FOUND " + Globals.DeviceFound);

        } else {
            try
            {
                _connectedDevice = new Device(Globals.Db);
                _connectedDevice.msfw_version = _irdaApiActiveVersion.resultReadFW.Data.ToString();
                _connectedDevice.msserial_number = _irdaApiActiveVersion.resultReadSN.Data.ToString();
                _connectedDevice.mnmodel_type = _irdaApiActiveVersion.resultModel.Data;
                _connectedDevice.msname = _irdaApiActiveVersion.resultReadSN.Data.ToString();
                _connectedDevice.msultima_sincronizzazione = DateTime.Now.ToString();
                _connectedDevice.Save();

                Globals.ConnectedDevice = _connectedDevice;
                Globals.DeviceFound = true;
                Globals.NewDeviceFound = true;
            }
            catch (System.Exception e)
            {
                // With no stored device there is nothing to show or check: the next poll searches again.
                Debug.LogError(e.Message);
                return;
            }
            finally {
                // Because this is in finally, the rename dialog opens for every new device, even
                // when saving failed and the method returns early.
                GuiManager.OpenCambiaNome();
            }

            if (Globals.isDebug)
                Debug.Log("New device Found!");
        }

        // Reached only with a device record set. The status text reloads the record to show its
        // current name.
        GuiManager.Fill_DropDownDevice();

        // Language IDs 1 to 5 pick the sentence, and any other ID uses the same text as 1.
        switch (Globals.ApplicationPreference.mnID_Lingua)
        {
            case 1:
                GameObject.Find("StatusText").GetComponent<Text>().text = "Dispositivo " + Device.GetBySerialNumber(Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type).msname + " collegato";
                break;
            case 2:
                GameObject.Find("StatusText").GetComponent<Text>().text = "Device " + Device.GetBySerialNumber(Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type).msname + " connected";
                break;
            case 3:
                GameObject.Find("StatusText").GetComponent<Text>().text = "Appareil " + Device.GetBySerialNumber(Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type).msname + " connecté";
                break;
            case 4:
                GameObject.Find("StatusText").GetComponent<Text>().text = "Angeschlossene " + Device.GetBySerialNumber(Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type).msname + " gerät";
                break;
            case 5:
                GameObject.Find("StatusText").GetComponent<Text>().text = "Dispositivo " + Device.GetBySerialNumber(Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type).msname + " conectado";
                break;
            default:
                GameObject.Find("StatusText").GetComponent<Text>().text = "Dispositivo " + Device.GetBySerialNumber(Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type).msname + " collegato";
                break;
        }
        


        // Scheduled last, so the header check runs with the API object and the device record
        // already in place.
        CoRoutine.StartCoRoutine(CheckNewDives(), null, 0.025f, true);
    }

    /// <summary>
    /// Also reached from the lost-connection handler, from DisconnectDevice and from every failed
    /// command wrapper below. Resetting PollingCounter here restarts the count toward the forced
    /// disconnect.
    /// </summary>
    public void OnDeviceNotFound() {
        Globals.DeviceFound = false;
        Globals.IsSynching = false;
        IconaDeviceDisconnesso.SetActive(true);
        IconaDeviceConnesso.SetActive(false);
        Globals.PollingCounter = 0;
        if (Globals.isDebug)
            Debug.Log("Device NOT FOUND " + Globals.DeviceFound);
    }

    /// <summary>
    /// The polling loop invokes this when the interface is missing while a port object remains.
    /// Setting SerialPort to null makes the loop show the connect prompt and halts CoRoutine, which
    /// Update only pumps while the port object exists.
    /// </summary>
    public void OnConnectionIrdaLost() {
        Globals.InterfaceFound = false;
        if (_unitySerialPort.SerialPort != null) {
            if (_unitySerialPort.SerialPort.IsOpen) {
                _unitySerialPort.SerialPort.Close();
            }
            _unitySerialPort.SerialPort = null;
        }
        // A command whose write failed on the lost port never gets a reply nor a timeout.
        _irdaApiBase.commandRun = false;
        if (Globals.isDebug)
            Debug.Log("CONNESSIONE PERSA!!!");
        OnDeviceNotFound();
    }

    /// <summary>
    /// These three methods log the identification values parsed in DeviceSearch.
    /// </summary>
    private void OnSNFound(uint sn) {
        if (Globals.isDebug)
            Debug.Log("Device SN " + sn);
    }

    private void OnFWFound(int fw) {
        if (Globals.isDebug)
            Debug.Log("Device FW " + fw);
    }

    private void OnModelFound(uint model) {
        if (Globals.isDebug)
            Debug.Log("Model Number " + model);
    }

    /// <summary>
    /// Each of the eight wrappers below follows one pattern. It sets CoRoutine.Catch to hand
    /// exceptions back, runs the matching command on the active API object, and reports the device
    /// as not found if ReturnVal holds an Exception. They need an identified device, since
    /// _irdaApiActiveVersion is null until then.
    /// </summary>
    public IEnumerator ReadDataTime() {
        CoRoutine.Catch = delegate (Exception e) {
            return e;
        };
        yield return _irdaApiActiveVersion.ReadDataTime();
        if (CoRoutine.ReturnVal is Exception) {
            DeviceNotFoundEvent();
        }
    }

    public IEnumerator WriteDateTime(DateTime dateTime) {
        CoRoutine.Catch = delegate (Exception e) {
            return e;
        };
        yield return _irdaApiActiveVersion.WriteDateTime(dateTime);
        if (CoRoutine.ReturnVal is Exception) {
            DeviceNotFoundEvent();
        }
    }

    public IEnumerator ReadTimeFormat() {
        CoRoutine.Catch = delegate (Exception e) {
            return e;
        };
        yield return _irdaApiActiveVersion.ReadTimeFormat();
        if (CoRoutine.ReturnVal is Exception) {
            DeviceNotFoundEvent();
        }
    }

    public IEnumerator WriteTimeFormat(TimeFormatType format) {
        CoRoutine.Catch = delegate (Exception e) {
            return e;
        };
        yield return _irdaApiActiveVersion.WriteTimeFormat(format);
        if (CoRoutine.ReturnVal is Exception) {
            DeviceNotFoundEvent();
        }
    }
    public IEnumerator ReadUMSystem() {
        CoRoutine.Catch = delegate (Exception e) {
            return e;
        };
        yield return _irdaApiActiveVersion.ReadUMSystem();
        if (CoRoutine.ReturnVal is Exception) {
            DeviceNotFoundEvent();
        }
    }

    public IEnumerator writeUMSystem(UMSystemType umSystem) {
        CoRoutine.Catch = delegate (Exception e) {
            return e;
        };
        yield return _irdaApiActiveVersion.writeUMSystem(umSystem);
        if (CoRoutine.ReturnVal is Exception) {
            DeviceNotFoundEvent();
        }
    }

    public IEnumerator ReadLogHeaders() {
        CoRoutine.Catch = delegate (Exception e) {
            return e;
        };
        yield return _irdaApiActiveVersion.ReadLogHeaders();
        if (CoRoutine.ReturnVal is Exception) {
            DeviceNotFoundEvent();
        }
    }

    /// <summary>
    /// The headers passed in select which logs to read. A failure that reaches ReturnVal reports
    /// the device as gone, which also clears IsSynching.
    /// </summary>
    public IEnumerator ReadLog(List<HeaderMiniRaw> headerLogList) {
        CoRoutine.Catch = delegate (Exception e) {
            return e;
        };
        yield return _irdaApiActiveVersion.ReadLog(headerLogList);
        if (CoRoutine.ReturnVal is Exception) {
            DeviceNotFoundEvent();
        }
    }
    #endregion
}
