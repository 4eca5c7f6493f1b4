/*
 * Mirrors the unit system stored on the device onto two toggles and writes a new choice back. Both
 * steps run as coroutines on the shared IRDAManager.CoRoutine: each yields a device call, then
 * branches on whether ReturnVal is an Exception or the expected IrdaResult. The choice lives in
 * _um as 0 for SI and 1 for anything else. CrtRead sets it, or the toggles set it through setUM,
 * and SaveDataCR turns it back into a UMSystemType.
 */
using Evbetro;
using Evbetro.Algo;
using Evbetro.Data;
using Evbetro.IrdaApi;
using Dalsavex.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class PnlImpostaUMDevice : MonoBehaviour {
    public GameObject ToggleMetriche;
    public GameObject ToggleImperiali;
    public GUIManager GuiManager;

    /// <summary>
    /// 0 means SI and any other value means Imperial. This int is separate from the UmSystemType
    /// used by the app's own preference.
    /// </summary>
    private int _um;
    IRDAManager irda;

    CoRoutinePro CoRoutine = IRDAManager.CoRoutine;

    void OnEnable() {
        Globals.PollingCounter = 0;
        CoRoutine.StartCoRoutine(CrtRead(), null, .025f, true);
    }

    /// <summary>
    /// On an Exception or an unexpected ReturnVal, the toggles keep their current state and _um is
    /// not changed.
    /// </summary>
    IEnumerator CrtRead() {
        irda = IRDAManager.Instance;
        IrdaResult<UMSystemType> umResult = new IrdaResult<UMSystemType>(ErrorCodeType.GenericError);

        yield return irda.ReadUMSystem();

        if (CoRoutine.ReturnVal is Exception) {
            Exception e = CoRoutine.ReturnVal as Exception;

            Debug.Log(e.Message + " Impossibile leggere data e ora");
            yield return null;
            yield break;
        } else if (CoRoutine.ReturnVal is IrdaResult<UMSystemType>) {
            umResult = (IrdaResult<UMSystemType>)CoRoutine.ReturnVal;

            UMSystemType umformat = umResult.Data;

            if (Globals.isDebug) {
                Debug.Log("---- LETTURA UM DISPOSITIVO " + umformat);
            }
            // Example: a device reporting SI gives 0 and checks the metric toggle, while any other
            // value gives 1 and checks the imperial one.
            _um = umformat == UMSystemType.SI ? 0 : 1;

            if (Globals.isDebug) {
                Debug.Log("UM IMPOSTATA SU DISPOSITIVO " + _um);
            }
            // Toggle states are set from _um. The save path reads _um again through
            // setUM.
            if (_um == 0) {
                ToggleMetriche.GetComponent<Toggle>().isOn = true;
                ToggleImperiali.GetComponent<Toggle>().isOn = false;
            } else {
                ToggleMetriche.GetComponent<Toggle>().isOn = false;
                ToggleImperiali.GetComponent<Toggle>().isOn = true;
            }
        } else {
            Debug.Log("unhandled value");
        }
    }

    /// <summary>
    /// Called by the toggles. The value is not validated, and SaveDataCR treats anything other than
    /// 0 as Imperial.
    /// </summary>
    public void setUM(int um) {
        _um = um;
    }

    /// <summary>
    /// Resets the polling counter and starts SaveDataCR on the shared coroutine.
    /// </summary>
    public void SaveData() {
        Globals.PollingCounter = 0;
        CoRoutine.StartCoRoutine(SaveDataCR(), null, .025f, true);
    }

    IEnumerator SaveDataCR() {
        IrdaResult<bool> Result = new IrdaResult<bool>(false);
        irda = IRDAManager.Instance;
        // Without both an interface and a device, no write is attempted and the
        // CollegareUnDispositivo text is shown.
        if (Globals.InterfaceFound && Globals.DeviceFound) {
            UMSystemType newUm = _um == 0 ? UMSystemType.SI : UMSystemType.Imperial;

            yield return irda.writeUMSystem(newUm);

            if (CoRoutine.ReturnVal is Exception) {
                Exception e = CoRoutine.ReturnVal as Exception;

                Debug.Log(e.Message + " Impossibile scrivere formato data");
                yield return null;
                yield break;
            } else if (CoRoutine.ReturnVal is IrdaResult<bool>) {
                Result = (IrdaResult<bool>)CoRoutine.ReturnVal;
                // On success, the status text is set from the CollegareUnDispositivo key and the
                // confirmation panel opens. On failure, mnID_Lingua picks one of five messages,
                // and any other id uses the case 1 text.
                if (Result.Result) {
                    GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.ScriptLocalization.Get("CollegareUnDispositivo");
                    GuiManager.PanelConferma.SetActive(true);
                } else {
                    switch (Globals.ApplicationPreference.mnID_Lingua) {
                        case 1:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Problemi nell'impostare i dati sul dispositivo";
                            break;
                        case 2:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Communication problems with the device";
                            break;
                        case 3:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "problèmes de communication avec le dispositif";
                            break;
                        case 4:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Kommunikationsprobleme mit dem Gerät";
                            break;
                        case 5:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "problemas de comunicación con el dispositivo";
                            break;
                        default:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Problemi nell'impostare i dati sul dispositivo";
                            break;
                    }
                }
                if (Globals.isDebug) {
                    Debug.Log("SALVATAGGIO UM SU DEVICE -> newUm= " + newUm);
                }
            } else {
                Debug.Log("unhandled value");
            }
        } else {
            GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.ScriptLocalization.Get("CollegareUnDispositivo");
        }
    }
}
