/*
 * Downloads the device logbook when the panel opens. It reads the log headers, passes them to
 * IRDAManager.ReadLog, and reports the outcome through the button label, the StatusText object and
 * the LoadingBar image. Globals.IsSynching marks a running sync, and while it is set, Update
 * copies Globals.Progress into the bar.
 */
using Evbetro;
using Evbetro.Algo;
using Evbetro.Data;
using Evbetro.IrdaApi;
using Evbetro.IrdaApi.Data;
using I2.Loc;
using Dalsavex.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class PnlSincronizzaLogbook : MonoBehaviour {
    public GameObject btnPulsante;
    public GameObject PanelIstruzioniAvvio;

    private IRDAManager irdaManager;
    IrdaResult<uint> resultReadSN;

    CoRoutinePro CoRoutine = IRDAManager.CoRoutine;

    /// <summary>
    /// Without a device, the object named PanelSincronizza is hidden and the start instructions are
    /// shown instead, so no read starts.
    /// </summary>
    void OnEnable() {
        Globals.PollingCounter = 0;
        if (Globals.DeviceFound) {
            Globals.Progress = 0;
            btnPulsante.GetComponentInChildren<Text>().text = ScriptLocalization.Get("InterrompiSincronizzazione");
            GameObject.Find("LoadingBar").GetComponent<Image>().fillAmount = 0;

            CoRoutine.StartCoRoutine(readLog(), null, .025f, true);
            Globals.IsSynching = true;
        } else {
            GameObject.Find("PanelSincronizza").SetActive(false);
            PanelIstruzioniAvvio.SetActive(true);
        }
    }

    void Update() {
        // A Progress of 0 leaves the bar at the 0 set in OnEnable. A value above 0 is copied
        // straight to fillAmount, which Image treats as a 0 to 1 fraction.
        if (Globals.IsSynching && Globals.Progress > 0) {
            GameObject.Find("LoadingBar").GetComponent<Image>().fillAmount = Globals.Progress;
        }
    }

    IEnumerator readLog() {
        irdaManager = IRDAManager.Instance;
        IrdaResult<IEnumerable<HeaderMiniRaw>> logHeader = new IrdaResult<IEnumerable<HeaderMiniRaw>>(ErrorCodeType.GenericError);

        // Sets the shared coroutine's Catch handler to return the exception unchanged. It stays
        // set for later users of that coroutine, and the branches below test ReturnVal for an
        // Exception.
        CoRoutine.Catch = (Exception e) => e;
        yield return irdaManager.ReadLogHeaders();

        // There are three outcomes. An Exception stops the sync with the CollegareUnDispositivo
        // text, a header result continues the download, and any other value runs no branch and
        // leaves IsSynching as it is.
        if (CoRoutine.ReturnVal is Exception) {
            GameObject.Find("StatusText").GetComponent<Text>().text = ScriptLocalization.Get("CollegareUnDispositivo");
            Globals.IsSynching = false;
        } else if (CoRoutine.ReturnVal is IrdaResult<IEnumerable<HeaderMiniRaw>>) {
            logHeader = (IrdaResult<IEnumerable<HeaderMiniRaw>>)CoRoutine.ReturnVal;
            // Null or empty header data counts as a finished sync with nothing to download.
            if (logHeader.Data != null && logHeader.Data.Count() > 0) {
                if (Globals.isDebug) {
                    Debug.Log("Trovati " + logHeader.Data.Count() + " headers da scaricare");
                }
                yield return irdaManager.ReadLog(logHeader.Data.ToList());
                // ReadLog yields true for a completed sync; false, or the exception it ended with,
                // means the sync stopped early.
                if (!(CoRoutine.ReturnVal is bool) || !(bool)CoRoutine.ReturnVal) {
                    if (Globals.isDebug) {
                        Debug.LogError("Problemi durante la sincronizzazione. Probabilmente è stata interrotta");
                    }
                    Globals.IsSynching = false;
                    // Both outcomes fill the bar and relabel the button "OK"; only the message key
                    // differs.
                    btnPulsante.GetComponentInChildren<Text>().text = "OK";
                    GameObject.Find("StatusText").GetComponent<Text>().text = ScriptLocalization.Get("SincronizzazioneInterrotta");
                    GameObject.Find("LoadingBar").GetComponent<Image>().fillAmount = 1f;
                } else {
                    btnPulsante.GetComponentInChildren<Text>().text = "OK";
                    GameObject.Find("StatusText").GetComponent<Text>().text = ScriptLocalization.Get("SincronizzazioneTerminata");
                    GameObject.Find("LoadingBar").GetComponent<Image>().fillAmount = 1f;
                    Globals.IsSynching = false;
                }
            } else {
                btnPulsante.GetComponentInChildren<Text>().text = "OK";
                GameObject.Find("StatusText").GetComponent<Text>().text = ScriptLocalization.Get("SincronizzazioneTerminata");
                GameObject.Find("LoadingBar").GetComponent<Image>().fillAmount = 1f;
                Globals.IsSynching = false;
            }
        }
    }
}
