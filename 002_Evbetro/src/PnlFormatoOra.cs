/*
 * Reads the device's time format into one Toggle when the panel is enabled, and writes the
 * Toggle's state back to the device on save. Both paths run as coroutines on the CoRoutinePro
 * shared through IRDAManager.CoRoutine. Each one yields a device call and then inspects
 * CoRoutine.ReturnVal, which holds either an Exception or an IrdaResult. Toggle on stands for H12
 * and off for H24. Outcomes are written to the scene object named StatusText, and a successful
 * save also shows GuiManager.PanelConferma.
 */
using Evbetro;
using Evbetro.Algo;
using Evbetro.Data;
using Evbetro.IrdaApi;
using I2.Loc;
using Dalsavex.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class PnlFormatoOra : MonoBehaviour {
    public GameObject ToggleFormatoOra;
    public GUIManager GuiManager;

    IRDAManager irda;

    /// <summary>
    /// This instance is shared with the other panels that read IRDAManager.CoRoutine, so its
    /// ReturnVal and Catch are common state.
    /// </summary>
    CoRoutinePro CoRoutine = IRDAManager.CoRoutine;

    /// <summary>
    /// irda is assigned before the coroutine starts because CrtRead calls irda.ReadTimeFormat.
    /// </summary>
    void OnEnable() {
        Globals.PollingCounter = 0;
        irda = IRDAManager.Instance;
        CoRoutine.StartCoRoutine(CrtRead(), null, .025f, true);
    }

    IEnumerator CrtRead() {
        // Starts as a GenericError result and is yielded unchanged on the exception branch and the
        // unhandled branch.
        IrdaResult<TimeFormatType> Result = new IrdaResult<TimeFormatType>(ErrorCodeType.GenericError);
        // Without both an interface and a device, no read is made and only the
        // CollegareUnDispositivo status text is shown.
        if (Globals.InterfaceFound && Globals.DeviceFound) {
            yield return irda.ReadTimeFormat();

            // ReturnVal is tested for an Exception first, then for the expected result type. Any
            // other value goes to the last else.
            if (CoRoutine.ReturnVal is Exception) {
                Exception e = CoRoutine.ReturnVal as Exception;

                Debug.Log(e.Message + " Impossibile leggere formato data");
                GameObject.Find("StatusText").GetComponent<Text>().text = ScriptLocalization.Get("CollegareUnDispositivo");
                yield return Result;
                yield break;
            } else if (CoRoutine.ReturnVal is IrdaResult<TimeFormatType>) {
                Result = (IrdaResult<TimeFormatType>)CoRoutine.ReturnVal;

                TimeFormatType formato = Result.Data;
                // Only H24 turns the toggle off. Every other value, H12 included, turns it on, and
                // SaveDataCR maps on back to H12.
                ToggleFormatoOra.GetComponent<Toggle>().isOn = formato == TimeFormatType.H24 ? false : true;

                if (Globals.isDebug) {
                    Debug.Log("---- LETTURA TIME FORMAT DISPOSITIVO " + formato);
                }
            } else {
                Debug.Log("unhandled value");
                GameObject.Find("StatusText").GetComponent<Text>().text = ScriptLocalization.Get("CollegareUnDispositivo");
                yield return Result;
                yield break;
            }
            yield return null;
        } else {
            GameObject.Find("StatusText").GetComponent<Text>().text = ScriptLocalization.Get("CollegareUnDispositivo");
        }
    }

    public void SaveData() {
        Globals.PollingCounter = 0;
        CoRoutine.StartCoRoutine(SaveDataCR(), null, .025f, true);
    }

    /// <summary>
    /// Writes the format chosen by the toggle. Every path that reaches the end yields Result last,
    /// while the exception branch stops early after yielding a GenericError result.
    /// </summary>
    public IEnumerator SaveDataCR() {
        IrdaResult<bool> Result = new IrdaResult<bool>(false);
        if (Globals.InterfaceFound && Globals.DeviceFound) {
            // This is the inverse of the read mapping: on becomes H12 and off becomes H24.
            TimeFormatType formatoDaImpostare = ToggleFormatoOra.GetComponent<Toggle>().isOn ? TimeFormatType.H12 : TimeFormatType.H24;

            yield return irda.WriteTimeFormat(formatoDaImpostare);

            if (CoRoutine.ReturnVal is Exception) {
                Exception e = CoRoutine.ReturnVal as Exception;

                Debug.Log(e.Message + " Impossibile scrivere formato data");
                yield return new IrdaResult<bool>(ErrorCodeType.GenericError);
                yield break;
            } else if (CoRoutine.ReturnVal is IrdaResult<bool>) {
                Result = (IrdaResult<bool>)CoRoutine.ReturnVal;
                // Result.Result true means the write was accepted. The message language comes from
                // mnID_Lingua: ids 1 to 5 pick a text, and any other id gets the same text as case
                // 1.
                if (Result.Result) {
                    switch (Globals.ApplicationPreference.mnID_Lingua) {
                        case 1:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Impostato formato ora corrente sul dispositivo";
                            break;
                        case 2:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Setting time format done!";
                            break;
                        case 3:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Définition du format de l'heure";
                            break;
                        case 4:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Einstellen des Zeitformats";
                            break;
                        case 5:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Ajuste del formato de tiempo hecho";
                            break;
                        default:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Impostato formato ora corrente sul dispositivo";
                            break;
                    }
                    GuiManager.PanelConferma.SetActive(true);
                } else {
                    switch (Globals.ApplicationPreference.mnID_Lingua) {
                        case 1:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Problemi nell'impostare i dati sul dispositivo";
                            break;
                        case 2:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Failed while setting time format";
                            break;
                        case 3:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Échec de la définition du format d'heure";
                            break;
                        case 4:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Zeiteinstellung fehlgeschlagen";
                            break;
                        case 5:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Error al configurar el formato de hora";
                            break;
                        default:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Problemi nell'impostare i dati sul dispositivo";
                            break;
                    }
                    // After this error result is yielded, the coroutine continues, logs in debug
                    // mode, and finally yields Result, whose Result field is false.
                    yield return new IrdaResult<bool>(ErrorCodeType.GenericError);
                }
                if (Globals.isDebug) {
                    Debug.Log("SALVATAGGIO TIME FORMAT SU DEVICE -> newTF= " + formatoDaImpostare);
                }
            } else {
                Debug.Log("unhandled value");
            }
        } else {
            GameObject.Find("StatusText").GetComponent<Text>().text = ScriptLocalization.Get("CollegareUnDispositivo");
        }
        yield return Result;
    }
}
