/*
 * Writes the current local date and time to a connected device over the IRDA interface each time
 * the panel is enabled. It reports the outcome in the StatusText and TextSyncDataOra labels, in
 * the language set in the preferences. The IRDA calls are yielded inside coroutines run by
 * IRDAManager's shared CoRoutinePro. Their outcome is read afterwards from that runner's
 * ReturnVal, which may hold an Exception, the expected IrdaResult or something else. A read
 * counterpart fetches the device's date and time the same way and only logs it.
 */
using Evbetro;
using Evbetro.IrdaApi;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

public class PnlDataOra : MonoBehaviour {

    public GameObject btnPulsante;
    public GameObject PanelBkg1;
    public GameObject PanelBkg2;
    IRDAManager _irda;
    /// <summary>
    /// Taken from IRDAManager.CoRoutine when the component is created. Both coroutines depend on
    /// its ReturnVal after each yielded IRDA call.
    /// </summary>
    CoRoutinePro coRoutine = IRDAManager.CoRoutine;

    /// <summary>
    /// Each enable resets Globals.PollingCounter to 0 and starts a fresh write.
    /// </summary>
    void OnEnable()
    {
        Globals.PollingCounter = 0;
        coRoutine.StartCoRoutine(CrtWrite(), null, 0.025f, true);
    }

    /// <summary>
    /// Reads the device clock only when both the interface and the device were found; otherwise
    /// StatusText asks for a device to be connected. Result stays DateTime.MinValue unless
    /// ReturnVal holds an IrdaResult&lt;DateTime&gt;, and an Exception ends the coroutine after a
    /// log.
    /// </summary>
    IEnumerator CrtRead()
    {
        if (Globals.InterfaceFound && Globals.DeviceFound)
        {
            _irda = IRDAManager.Instance;
            IrdaResult<DateTime> Result = new IrdaResult<DateTime>(DateTime.MinValue);

            // The outcome of this call is not taken from the yield itself but from
            // coRoutine.ReturnVal just below.
            yield return _irda.ReadDataTime();
            if (coRoutine.ReturnVal is System.Exception)
            {
                var e = coRoutine.ReturnVal as Exception;
                Debug.Log(e.Message + " Impossibile leggere data e ora");
                yield return null;
                yield break;
            }
            else if (coRoutine.ReturnVal is IrdaResult<DateTime>)
            {
                Result = (IrdaResult<DateTime>)coRoutine.ReturnVal;
                Debug.Log("---- LETTURA DATA e ORA DEL DISPOSITIVO "+Result.Data);
            }
            else
            {
                Debug.Log("unhandled value");
            }

            yield return null;
        }
        else
        {
            GameObject.Find("StatusText").GetComponent<Text>().text = ScriptLocalization.Get("CollegareUnDispositivo");
        }
    }

    /// <summary>
    /// Sends DateTime.Now to the device. StatusText asks for a device to be connected in three
    /// cases: the interface or device is missing, the call ends with an Exception, or it returns an
    /// unexpected value. Otherwise both labels report success or failure according to
    /// Result.Result.
    /// </summary>
    IEnumerator CrtWrite()
    {
        IrdaResult<bool> Result = new IrdaResult<bool>(false);
        if (Globals.InterfaceFound && Globals.DeviceFound)
        {
            _irda = IRDAManager.Instance;
            
            yield return _irda.WriteDateTime(DateTime.Now);

            if (coRoutine.ReturnVal is System.Exception)
            {
                var e = coRoutine.ReturnVal as Exception;
                Debug.Log(e.Message + " Impossibile scrivere data e ora");
                GameObject.Find("StatusText").GetComponent<Text>().text = ScriptLocalization.Get("CollegareUnDispositivo");
                yield return null;
                yield break;
            }
            else if (coRoutine.ReturnVal is IrdaResult<bool>)
            {
                Result = (IrdaResult<bool>)coRoutine.ReturnVal;
                if (Result.Result)
                {
                    // Language IDs 1 to 5 each have their own messages; any other ID falls back to
                    // the same Italian texts as 1.
                    switch (Globals.ApplicationPreference.mnID_Lingua)
                    {
                        case 1:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Impostata ora corrente sul dispositivo";
                            GameObject.Find("TextSyncDataOra").GetComponent<Text>().text = "Sincronizzazione effettuata";
                            break;
                        case 2:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Time set correctly";
                            GameObject.Find("TextSyncDataOra").GetComponent<Text>().text = "synchronization done";
                            break;
                        case 3:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Temps réglé correctement";
                            GameObject.Find("TextSyncDataOra").GetComponent<Text>().text = "synchronisation effectuée";
                            break;
                        case 4:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Zeit richtig eingestellt";
                            GameObject.Find("TextSyncDataOra").GetComponent<Text>().text = "Synchronisation getan";
                            break;
                        case 5:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Tiempo ajustado correctamente";
                            GameObject.Find("TextSyncDataOra").GetComponent<Text>().text = "sincronización de hecho";
                            break;
                        default:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Impostata ora corrente sul dispositivo";
                            GameObject.Find("TextSyncDataOra").GetComponent<Text>().text = "Sincronizzazione effettuata";
                            break;
                    }
                }
                else
                {
                    // Failure messages follow the same language mapping, with the same Italian
                    // fallback.
                    switch (Globals.ApplicationPreference.mnID_Lingua)
                    {
                        case 1:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Problemi nell'impostare i dati sul dispositivo";
                            GameObject.Find("TextSyncDataOra").GetComponent<Text>().text = "Sincronizzazione interrotta";
                            break;
                        case 2:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Communication problems with the device";
                            GameObject.Find("TextSyncDataOra").GetComponent<Text>().text = "synchronization interrupted";
                            break;
                        case 3:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "problèmes de communication avec le dispositif";
                            GameObject.Find("TextSyncDataOra").GetComponent<Text>().text = "synchronisation interrompue";
                            break;
                        case 4:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Kommunikationsprobleme mit dem Gerät";
                            GameObject.Find("TextSyncDataOra").GetComponent<Text>().text = "Synchronisation unterbrochen";
                            break;
                        case 5:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "problemas de comunicación con el dispositivo";
                            GameObject.Find("TextSyncDataOra").GetComponent<Text>().text = "sincronización interrumpida";
                            break;
                        default:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Problemi nell'impostare i dati sul dispositivo";
                            GameObject.Find("TextSyncDataOra").GetComponent<Text>().text = "Sincronizzazione interrotta";
                            break;
                    }
                }
                // The button caption becomes OK after either outcome, and Result is yielded back
                // to the runner.
                btnPulsante.GetComponentInChildren<Text>().text = "OK";
                yield return Result;
            }
            else
            {
                Debug.Log("unhandled value");
                GameObject.Find("StatusText").GetComponent<Text>().text = ScriptLocalization.Get("CollegareUnDispositivo");
                yield return Result;
                yield break;
            }
        }
        else
        {
            GameObject.Find("StatusText").GetComponent<Text>().text = ScriptLocalization.Get("CollegareUnDispositivo");
            // Result is still false here, since no write was attempted.
            yield return Result;
        }

    }
}
