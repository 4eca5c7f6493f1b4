/*
 * Downloads dive logbooks from a connected device over a serial port and stores them in the local
 * database, for three dive kinds: free, gauge and scuba. Each Download*Logbook coroutine first
 * checks that a device is found, the serial port is set and no command is running. It then sends
 * RD_LOGBOOK with the two-byte dive id, waits for a 0x21 reply, receives the XModem payload and
 * splits it into a fixed-size header and a list of frames. Each Download*DiveAsync coroutine runs
 * the matching logbook download, maps the header to a dive record, saves it and writes one
 * profile-point row per frame in a single batched statement. Results pass between nested
 * coroutines through the shared CoRoutine.ReturnVal, so each step reads it right after the yield
 * that produced it; timeouts are rethrown as exceptions rather than yielded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Evbetro.Data;
using Evbetro.IrdaApi.Data;
using Evbetro.IrdaApi.Frame;
using Newtonsoft.Json;
using System.Text;

namespace Evbetro.IrdaApi
{
    /// <summary>
    /// Overrides the download coroutines of IrdaApiBase for one protocol version. The serial port,
    /// busy flag, command and XModem helpers, receive buffers and frame-to-point converters used
    /// here are not declared in this class and are inherited.
    /// </summary>
    public class IrdaApiV1 : IrdaApiBase
    {
        /// <summary>
        /// Yields an IrdaResult&lt;FreeLogbookRaw&gt;: an error code when a guard fails, the reply
        /// is not 0x21 or no data arrives, otherwise the parsed header and frames. Timeouts and
        /// receive errors are thrown instead of yielded.
        /// </summary>
        public override IEnumerator DownloadFreeLogbook(ushort id)
        {
            // Starts as GenericError; every branch that reaches the final yield assigns it again.
            IrdaResult<FreeLogbookRaw> result = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);

            // The handler hands any caught exception back unchanged, so a failure inside a nested
            // coroutine shows up as an Exception object in CoRoutine.ReturnVal, which is checked
            // after each nested yield below.
            CoRoutine.Catch = exception => { return exception; };

            // The three guards each yield an error result and stop before anything is written to
            // the port.
            if (!Globals.DeviceFound)
            {
                if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: Device lost.");
                yield return new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
                yield break;
            }

            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: SerialPort = Null");
                yield return new IrdaResult<FreeLogbookRaw>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }

            // While commandRun is set, CommunicationBusy is returned instead of sending a second
            // command on the same link.
            if(commandRun)
            {
                if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: precedente comando ancora in esecuzione");
                yield return new IrdaResult<FreeLogbookRaw>(ErrorCodeType.CommunicationBusy);
                yield break;
            }

            // BitConverter.GetBytes on a ushort gives two bytes in host byte order. On a
            // little-endian host, id 5 becomes {0x05, 0x00} and id 300 becomes {0x2C, 0x01}.
            var payload = new List<byte>(BitConverter.GetBytes(id));
            // Waits up to TIMEOUT_MIN_PROT for the command exchange. The device's reply is read
            // below from minProtCommandReceive.
            yield return sendMinProtCommand(RD_LOGBOOK, payload, TIMEOUT_MIN_PROT);

            // ReturnVal now holds whatever the send coroutine ended with. A "TimeoutException" is
            // matched by message text and rethrown as a new exception with the same message, which
            // the calling DownloadFreeDiveAsync matches the same way.
            if (CoRoutine.ReturnVal is Exception)
            {
                var error = (Exception)CoRoutine.ReturnVal;

                if (error.Message == "TimeoutException")
                {
                    UnityEngine.Debug.LogError("Timeout DownloadScubaLogbook.");
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                // 0x21 is treated as ACK. Any other reply code goes to the NACK branch and yields
                // GenericError without starting the XModem transfer.
                if (minProtCommandReceive == 0x21)
                {
                    if (Globals.isDebug) UnityEngine.Debug.Log("ACK ricevuto");

                    // The XModem transfer starts only after the ACK. The received bytes are read
                    // from xModemDataReceive once this coroutine finishes.
                    yield return receiveXModemData(TIMEOUT_XMODEM);

                    if (CoRoutine.ReturnVal is Exception)
                    {
                        var error = (Exception)CoRoutine.ReturnVal;

                        if (error.Message == "TimeoutException")
                        {
                            UnityEngine.Debug.LogError("Timeout DownloadScubaLogbook, receiveXModemData.");
                            throw new Exception("TimeoutException");
                        }

                        // Receive errors keep their own message when rethrown, so a caller can
                        // tell them apart from timeouts.
                        if (error.Message == "ReceiveErrorException")
                        {
                            UnityEngine.Debug.LogError("Errore di ricezione DownloadScubaLogbook, receiveXModemData.");
                            throw new Exception("ReceiveErrorException");
                        }
                    }
                    else
                    {
                        if (Globals.isDebug) UnityEngine.Debug.Log("xModemDataReceive.Count " + xModemDataReceive.Count);

                        // An empty transfer yields GenericError instead of building a header from
                        // zero bytes.
                        if (xModemDataReceive.Count > 0)
                        {
                            // The first FREE_HEADER_RAW_DIMENSION bytes form the header and the
                            // rest go to framesExtrator. With fewer bytes than the header size,
                            // Take returns all of them and Skip returns an empty list.
                            var freeHeaderRaw = new FreeHeaderRaw1(xModemDataReceive.Take(FreeHeaderRaw1.FREE_HEADER_RAW_DIMENSION).ToList());
                            var freeFrames = framesExtrator(xModemDataReceive.Skip(FreeHeaderRaw1.FREE_HEADER_RAW_DIMENSION).ToList());
                            result = new IrdaResult<FreeLogbookRaw>(new FreeLogbookRaw(freeHeaderRaw, freeFrames));
                        }
                        else
                        {
                            result = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
                        }
                    }
                }
                else
                {
                    if (Globals.isDebug) UnityEngine.Debug.Log("NACK ricevuto ");                
                    result = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
                }

                // Reached only on the non-exception path, after the ACK or NACK branch has set
                // result.
                yield return result;
            }
        }

        /// <summary>
        /// Runs the same exchange as DownloadFreeLogbook, but parses the payload as a
        /// GaugeHeaderRaw1 followed by frames and yields an IrdaResult&lt;GaugeLogbookRaw&gt;.
        /// </summary>
        public override IEnumerator DownloadGaugeLogbook(ushort id)
        {
            IrdaResult<GaugeLogbookRaw> result = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);

            CoRoutine.Catch = exception => { return exception; };

            if (!Globals.DeviceFound)
            {
                if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: Device lost.");
                yield return new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
                yield break;
            }

            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: SerialPort = Null");
                yield return new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }

            if (commandRun)
            {
                if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: precedente comando ancora in esecuzione");
                yield return new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.CommunicationBusy);
                yield break;
            }

            var payload = new List<byte>(BitConverter.GetBytes(id));
            yield return sendMinProtCommand(RD_LOGBOOK, payload, TIMEOUT_MIN_PROT);

            // The timeout log here is printed only in debug mode, but the exception is rethrown
            // either way.
            if (CoRoutine.ReturnVal is Exception)
            {
                var error = (Exception)CoRoutine.ReturnVal;

                if (error.Message == "TimeoutException")
                {
                    if (Globals.isDebug) UnityEngine.Debug.LogError("Timeout downloadGaugeLogbook.");
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                // Same ACK test as the other downloads: only 0x21 continues to the data transfer.
                if (minProtCommandReceive == 0x21)
                {
                    if (Globals.isDebug) UnityEngine.Debug.Log("ACK ricevuto");

                    yield return receiveXModemData(TIMEOUT_XMODEM);

                    if (CoRoutine.ReturnVal is Exception)
                    {
                        var error = (Exception)CoRoutine.ReturnVal;

                        if (error.Message == "TimeoutException")
                        {
                            UnityEngine.Debug.LogError("Timeout downloadGaugeLogbook, receiveXModemData.");
                            throw new Exception("TimeoutException");
                        }

                        if (error.Message == "ReceiveErrorException")
                        {
                            UnityEngine.Debug.LogError("Errore di ricezione downloadGaugeLogbook, receiveXModemData.");
                            throw new Exception("ReceiveErrorException");
                        }
                    }
                    else
                    {
                        if (Globals.isDebug) UnityEngine.Debug.Log("xModemDataReceive.Count " + xModemDataReceive.Count);

                        if (xModemDataReceive.Count > 0)
                        {
                            // The header split uses GAUGE_HEADER_RAW_DIMENSION, so the frame list
                            // starts right after the gauge header.
                            var gaugeHeaderRaw = new GaugeHeaderRaw1(xModemDataReceive.Take(GaugeHeaderRaw1.GAUGE_HEADER_RAW_DIMENSION).ToList());
                            var gaugeFrames = framesExtrator(xModemDataReceive.Skip(GaugeHeaderRaw1.GAUGE_HEADER_RAW_DIMENSION).ToList());
                            result = new IrdaResult<GaugeLogbookRaw>(new GaugeLogbookRaw(gaugeHeaderRaw, gaugeFrames));
                        }
                        else
                        {
                            result = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
                        }
                    }
                }
                else
                {
                    if (Globals.isDebug) UnityEngine.Debug.Log("NACK ricevuto ");                
                    result = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
                }

                yield return result;
            }
        }

        /// <summary>
        /// Runs the same exchange as the other logbook downloads, parsing a ScubaHeaderRaw1
        /// followed by frames into an IrdaResult&lt;ScubaLogbookRaw&gt;.
        /// </summary>
        public override IEnumerator DownloadScubaLogbook(ushort id)
        {
            IrdaResult<ScubaLogbookRaw> result = new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);

            CoRoutine.Catch = exception => { return exception; };

            if (!Globals.DeviceFound)
            {
                if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: Device lost.");
                yield return new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);
                yield break;
            }

            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: SerialPort = Null");
                yield return new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }

            if (commandRun)
            {
                if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: precedente comando ancora in esecuzione");
                yield return new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.CommunicationBusy);
                yield break;
            }

            var payload = new List<byte>(BitConverter.GetBytes(id));
            yield return sendMinProtCommand(RD_LOGBOOK, payload, TIMEOUT_MIN_PROT);

            if (CoRoutine.ReturnVal is Exception)
            {
                var error = (Exception)CoRoutine.ReturnVal;

                if (error.Message == "TimeoutException")
                {
                    UnityEngine.Debug.LogError("Timeout DownloadScubaLogbook.");
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                if (minProtCommandReceive == 0x21)
                {
                    if (Globals.isDebug) UnityEngine.Debug.Log("ACK ricevuto");

                    yield return receiveXModemData(TIMEOUT_XMODEM);

                    if (CoRoutine.ReturnVal is Exception)
                    {
                        var error = (Exception)CoRoutine.ReturnVal;

                        if (error.Message == "TimeoutException")
                        {
                            UnityEngine.Debug.LogError("Timeout DownloadScubaLogbook, receiveXModemData.");
                            throw new Exception("TimeoutException");
                        }

                        if (error.Message == "ReceiveErrorException")
                        {
                            UnityEngine.Debug.LogError("Errore di ricezione DownloadScubaLogbook, receiveXModemData.");
                            throw new Exception("ReceiveErrorException");
                        }
                    }
                    else
                    {
                        if (Globals.isDebug) UnityEngine.Debug.Log("xModemDataReceive.Count " + xModemDataReceive.Count);

                        if (xModemDataReceive.Count > 0)
                        {
                            // The header split uses SCUBA_HEADER_RAW_DIMENSION; the remaining
                            // bytes become the scuba frames.
                            var scubaHeaderRaw = new ScubaHeaderRaw1(xModemDataReceive.Take(ScubaHeaderRaw1.SCUBA_HEADER_RAW_DIMENSION).ToList());
                            var scubaFrames = framesExtrator(xModemDataReceive.Skip(ScubaHeaderRaw1.SCUBA_HEADER_RAW_DIMENSION).ToList());
                            result = new IrdaResult<ScubaLogbookRaw>(new ScubaLogbookRaw(scubaHeaderRaw, scubaFrames));
                        }
                        else
                        {
                            result = new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);
                        }
                    }
                }
                else
                {
                    if (Globals.isDebug) UnityEngine.Debug.Log("NACK ricevuto ");                
                    result = new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);
                }

                yield return result;
            }
        }

        /// <summary>
        /// Downloads one free dive and stores it. Yields true after the rows are written and false
        /// when the device result reports failure; a download timeout is rethrown.
        /// </summary>
        public override IEnumerator DownloadFreeDiveAsync(int id)
        {
            IrdaResult<FreeLogbookRaw> log = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
            bool result = false;

            CoRoutine.Catch = exception => { return exception; };

            if (Globals.isDebug) UnityEngine.Debug.Log("Inizio download log Free ID: " + id);

            // The int id is cast to ushort, which in the default unchecked context wraps values
            // above 65535: 65536 becomes 0 and 70000 becomes 4464.
            yield return DownloadFreeLogbook((ushort)id);

            if (CoRoutine.ReturnVal is Exception)
            {
                var error = (Exception)CoRoutine.ReturnVal;

                if (error.Message == "TimeoutException")
                {
                    if (Globals.isDebug) UnityEngine.Debug.Log("Timeout DownloadFreeDiveAsync.");
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                if (Globals.isDebug) UnityEngine.Debug.Log("Download log Free ID " + id + " completato con successo, Inizio salvataggio su DB");
                // ReturnVal here is the result yielded by DownloadFreeLogbook, so the cast type
                // must match what that coroutine yields.
                log = (IrdaResult<FreeLogbookRaw>)CoRoutine.ReturnVal;

                if (!log.Result)
                {
                    if (Globals.isDebug) UnityEngine.Debug.Log("Errore durante il download log Free ID: " + id);
                }
                else
                {
                    var dbFreeDive = FreeHeaderRawToFreeDive(log.Data.Header as FreeHeaderRaw1);
                    // Saved before the points are built, because each point INSERT embeds
                    // dbFreeDive.mnID as read after this call.
                    dbFreeDive.Save();

                    var points = FrameRawToFreeProfilePoints(log.Data.Frames);

                    var sqlInsert = new StringBuilder();
                    // totSec is the running sum of point durations. totSecPrec holds that sum as
                    // it stood before the current point.
                    double totSec = 0;
                    double totSecPrec = 0;
                    foreach (var p in points)
                    {
                        totSec += p.Time.TotalSeconds;
                        // For a zero-depth point with a nonzero duration, an extra row is written
                        // first at the previous elapsed time with TimeTicks 0. Example: if
                        // totSecPrec is 30 and the point lasts 60 s, rows at 30 and 90 seconds are
                        // written, both with the same Sequence.
                        if (p.Time.TotalSeconds > 0 && p.mnDepth == 0)
                        {
                            // Depth is divided by 10, so a raw 123 becomes 12.3. Commas are
                            // replaced with points so cultures that use a decimal comma still
                            // produce valid SQL numbers.
                            sqlInsert.Append("INSERT INTO FreeProfilePoint (ID_FreeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds) VALUES (" + dbFreeDive.mnID + "," + p.mnSequence + "," + (p.mnDepth / 10f).ToString().Replace(",", ".") + "," + p.mnTemperature.ToString().Replace(",", ".") + ",0," + totSecPrec.ToString() + ")$$$");
                        } 
                        sqlInsert.Append("INSERT INTO FreeProfilePoint (ID_FreeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds) VALUES (" + dbFreeDive.mnID + "," + p.mnSequence + "," + (p.mnDepth / 10f).ToString().Replace(",", ".") + "," + p.mnTemperature.ToString().Replace(",", ".") + "," + p.mnTimeTicks + "," + totSec.ToString() + ")$$$");
                        // Yields once per point so a long profile is built across several
                        // coroutine steps instead of one.
                        yield return null;
                        totSecPrec = totSec;
                    }

                    // Saves the dive again with the total elapsed seconds truncated to int, for
                    // example 90.7 becomes 90. Any exception is swallowed, so the point rows below
                    // are inserted even if this update fails.
                    try
                    {
                        dbFreeDive.mnTotalElapsedSeconds = (int)totSec;
                        dbFreeDive.Save();
                    }
                    catch (Exception)
                    {
                    }
                    

                    // All point statements go to the database in one ExecuteNonQuery call, each
                    // terminated by "$$$". The connection is opened just for this batch.
                    Globals.Db.Open();
                    Globals.Db.ExecuteNonQuery(sqlInsert.ToString());
                    Globals.Db.Close();

                    result = true;

                    if (Globals.isDebug) UnityEngine.Debug.Log("Salvataggio log Free ID " + id + " completato con successo.");
                }
                yield return result;
            }
        }

        /// <summary>
        /// Builds an unsaved FreeDive from the header. Fields the header does not carry are set to
        /// 0, and the diver name is looked up by the connected device's serial number.
        /// </summary>
        private FreeDive FreeHeaderRawToFreeDive(FreeHeaderRaw1 freeHeaderRaw)
        {
            return new FreeDive(Globals.Db)
            {
                mnProgressiveNumber = freeHeaderRaw.Id,
                mnDiveType = (int)DiveTypes.Free,
                msDiveStart = freeHeaderRaw.DateStart.ToString("dd/MM/yyyy HH:mm:ss"),
                DiveLenght = freeHeaderRaw.DiveTime,
                msID_Device = Globals.ConnectedDevice.msserial_number,
                mnID_Subacqueo = 0,
                msNomeSub = Device.GetSubByDeviceSN(Globals.Db, Globals.ConnectedDevice.msserial_number),
                mnAirTemperature = 0,
                mnID_Sito = 0
            };
        }

        /// <summary>
        /// Same flow as DownloadFreeDiveAsync for gauge dives, but writes exactly one
        /// GaugeProfilePoint row per point, with no extra zero-depth rows.
        /// </summary>
        public override IEnumerator DownloadGaugeDiveAsync(int id)
        {
            IrdaResult<GaugeLogbookRaw> log = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
            bool result = false;

            CoRoutine.Catch = exception => { return exception; };

            if (Globals.isDebug) UnityEngine.Debug.Log("Inizio download log Gauge ID: " + id);

            yield return DownloadGaugeLogbook((ushort)id);

            if (CoRoutine.ReturnVal is Exception)
            {
                var error = (Exception)CoRoutine.ReturnVal;

                if (error.Message == "TimeoutException")
                {
                    if (Globals.isDebug) UnityEngine.Debug.LogError("Timeout DownloadGaugeDiveAsync.");
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                if (Globals.isDebug) UnityEngine.Debug.Log("Download log Gauge ID " + id + " completato con successo, Inizio salvataggio su DB");
                log = (IrdaResult<GaugeLogbookRaw>)CoRoutine.ReturnVal;

                if (!log.Result)
                {
                    if (Globals.isDebug) UnityEngine.Debug.LogError("Errore durante il download log Gauge ID: " + id);
                }
                else
                {
                    var dbGaugeDive = GaugeHeaderRawToGaugeDive(log.Data.Header as GaugeHeaderRaw1);
                    // Saved first because the INSERTs below embed dbGaugeDive.mnID.
                    dbGaugeDive.Save();

                    var points = FrameRawToGaugeProfilePoints(log.Data.Frames);

                    var sqlInsert = new StringBuilder();
                    double totSec = 0;
                    foreach (var p in points)
                    {
                        // ElapsedSeconds on each row is the cumulative duration including the
                        // current point. For durations 10, 10 and 20, the rows get 10, 20 and 40.
                        totSec += p.Time.TotalSeconds;
                        sqlInsert.Append("INSERT INTO GaugeProfilePoint (ID_GaugeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds) VALUES (" + dbGaugeDive.mnID + "," + p.mnSequence + "," + (p.mnDepth / 10f).ToString().Replace(",", ".") + "," + p.mnTemperature.ToString().Replace(",", ".") + "," + p.mnTimeTicks + "," + totSec.ToString() + ")$$$");
                        yield return null;
                    }

                    try
                    {
                        // Failure to store the total is ignored, and the batch insert still runs.
                        dbGaugeDive.mnTotalElapsedSeconds = (int)totSec;
                        dbGaugeDive.Save();
                    }
                    catch (Exception)
                    {
                    }

                    Globals.Db.Open();
                    Globals.Db.ExecuteNonQuery(sqlInsert.ToString());
                    Globals.Db.Close();

                    result = true;

                    if (Globals.isDebug) UnityEngine.Debug.Log("Salvataggio log Gauge ID " + id + " completato con successo.");
                }
            }
            // Sits outside the else, so false is also yielded when the download ended with a
            // non-timeout exception.
            yield return result;
        }

        /// <summary>
        /// Builds an unsaved GaugeDive from the header with type DiveTypes.Gauge. Site and diver
        /// ids are 0, and the diver name comes from the device serial lookup.
        /// </summary>
        private GaugeDive GaugeHeaderRawToGaugeDive(GaugeHeaderRaw1 gaugeHeaderRaw)
        {
            return new GaugeDive(Globals.Db)
            {
                mnProgressiveNumber = gaugeHeaderRaw.Id,
                mnDiveType = (int)DiveTypes.Gauge,
                msDiveStart = gaugeHeaderRaw.DateStart.ToString("dd/MM/yyyy HH:mm:ss"),
                DiveLenght = gaugeHeaderRaw.DiveTime,
                msID_Device = Globals.ConnectedDevice.msserial_number,
                mnID_Subacqueo = 0,
                msNomeSub = Device.GetSubByDeviceSN(Globals.Db, Globals.ConnectedDevice.msserial_number),
                mnID_Sito = 0
            };
        }

        /// <summary>
        /// Same flow as the free and gauge versions for scuba dives. Each row also stores the gas
        /// in use at that point.
        /// </summary>
        public override IEnumerator DownloadScubaDiveAsync(int id)
        {
            IrdaResult<ScubaLogbookRaw> log = new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);
            bool result = false;

            CoRoutine.Catch = exception => { return exception; };

            if (Globals.isDebug) UnityEngine.Debug.Log("Inizio download log Scuba ID: " + id);

            yield return DownloadScubaLogbook((ushort)id);

            if (CoRoutine.ReturnVal is Exception)
            {
                var error = (Exception)CoRoutine.ReturnVal;

                if (error.Message == "TimeoutException")
                {
                    UnityEngine.Debug.LogError("Timeout DownloadScubaDiveAsync.");
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                if (Globals.isDebug) UnityEngine.Debug.Log("Download log Scuba ID " + id + " completato con successo, Inizio salvataggio su DB");
                log = (IrdaResult<ScubaLogbookRaw>)CoRoutine.ReturnVal;

                if (!log.Result)
                {
                    if (Globals.isDebug) UnityEngine.Debug.LogError("Errore durante il download log Scuba ID: " + id);
                }
                else
                {
                    var dbDive = ScubaHeaderRawToScubaDive(log.Data.Header as ScubaHeaderRaw1);
                    // Saved first so dbDive.mnID is available to every ScubaProfilePoint INSERT.
                    dbDive.Save();

                    var points = FrameRawToScubaProfilePoints(log.Data.Frames);

                    var sqlInsert = new StringBuilder();
                    double totSec = 0;
                    foreach (var p in points)
                    {
                        totSec += p.Time.TotalSeconds;
                        
                        // One row per point, with no zero-depth gap rows; GasInUse is written as
                        // the raw value from the point.
                        sqlInsert.Append("INSERT INTO ScubaProfilePoint (ID_ScubaDive, Sequence, Depth, Temperature, TimeTicks, GasInUse, ElapsedSeconds) VALUES (" + dbDive.mnID + "," + p.mnSequence + "," + (p.mnDepth / 10f).ToString().Replace(",", ".") + "," + p.mnTemperature.ToString().Replace(",", ".") + "," + p.mnTimeTicks + "," + p.mnGasInUse + "," + totSec.ToString() + ")$$$");
                        yield return null;
                    }

                    try
                    {
                        // The truncated total is stored by a second Save, and any failure there is
                        // swallowed.
                        dbDive.mnTotalElapsedSeconds = (int)totSec;
                        dbDive.Save();
                    }
                    catch (Exception)
                    {
                    }

                    Globals.Db.Open();
                    Globals.Db.ExecuteNonQuery(sqlInsert.ToString());
                    Globals.Db.Close();

                    result = true;

                    if (Globals.isDebug) UnityEngine.Debug.Log("Salvataggio log Scuba ID " + id + " completato con successo.");
                }
                yield return result;
            }
        }

        /// <summary>
        /// Maps a scuba header to an unsaved ScubaDive, scaling raw fixed-point fields and turning
        /// header flags into 1/0 integers for storage.
        /// </summary>
        private ScubaDive ScubaHeaderRawToScubaDive(ScubaHeaderRaw1 scubaHeaderRaw)
        {
            var dbDive = new ScubaDive(Globals.Db);
            dbDive.mnProgressiveNumber = scubaHeaderRaw.Id;
            // Any nonzero Mode maps to dive type 1, and 0 stays 0.
            dbDive.mnDiveType = scubaHeaderRaw.Mode == 0 ? 0 : 1;
            // The '/' and ':' in this custom pattern are replaced by the current culture's date
            // and time separators.
            dbDive.msDiveStart = scubaHeaderRaw.DateStart.ToString("dd/MM/yyyy HH:mm:ss");
            dbDive.DiveLenght = scubaHeaderRaw.DiveTime;
            dbDive.mnLvlAltitudine = scubaHeaderRaw.Altitude;
            dbDive.mnLvlSafetyFactor = scubaHeaderRaw.SafetyFactor;
            dbDive.mnDeepStopEnabled = scubaHeaderRaw.DeepStopEnable ? 1 : 0;
            dbDive.msID_Device = Globals.ConnectedDevice.msserial_number;
            dbDive.mnID_Subacqueo = 0;
            dbDive.msNomeSub = Device.GetSubByDeviceSN(Globals.Db, Globals.ConnectedDevice.msserial_number);
            dbDive.mnID_Sito = 0;
            dbDive.mnCNSStart = scubaHeaderRaw.CnsStart;
            dbDive.mnRgbm_Enne = scubaHeaderRaw.RgbnEnne;
            dbDive.mnPMaxPrecedente = scubaHeaderRaw.RgbnPMaxLastDive;
            // A zero surface time is stored as 24 hours.
            dbDive.SurfaceTime = scubaHeaderRaw.SurfaceTime.Ticks == 0 ? new TimeSpan(24, 0, 0) : scubaHeaderRaw.SurfaceTime;

            // Tissue values are divided by 2^14 = 16384, so a raw 16384 becomes 1.0 and 24576
            // becomes 1.5. All nine tissues are scaled the same way, in order.
            double divTissue = Math.Pow(2, 14);
            List<double> tissues = new List<double>();
            tissues.Add(scubaHeaderRaw.Tissue1 / divTissue);
            tissues.Add(scubaHeaderRaw.Tissue2 / divTissue);
            tissues.Add(scubaHeaderRaw.Tissue3 / divTissue);
            tissues.Add(scubaHeaderRaw.Tissue4 / divTissue);
            tissues.Add(scubaHeaderRaw.Tissue5 / divTissue);
            tissues.Add(scubaHeaderRaw.Tissue6 / divTissue);
            tissues.Add(scubaHeaderRaw.Tissue7 / divTissue);
            tissues.Add(scubaHeaderRaw.Tissue8 / divTissue);
            tissues.Add(scubaHeaderRaw.Tissue9 / divTissue);
            dbDive.PTissueStart = tissues.ToArray();

            // Two gases come from the header; the third slot is filled with 0.
            dbDive.MixPercOssigeno = new int[] { scubaHeaderRaw.Gas1O2Perc, scubaHeaderRaw.Gas2O2Perc, 0 };
            // PPO2 limits are divided by 10, so a raw 14 becomes 1.4; the third slot is 0.
            dbDive.MixPPO2Max = new float[] { scubaHeaderRaw.Gas1PPO2Max / 10f, scubaHeaderRaw.Gas2PPO2Max / 10f, 0 };
            // The remaining boolean flags are stored as 1 for true and 0 for false.
            dbDive.mnStopMode = scubaHeaderRaw.StopMode ? 1 : 0;
            dbDive.mnDecoStopViolation = scubaHeaderRaw.DecoStopViolation ? 1 : 0;
            dbDive.mnDecoStopTempViolation = scubaHeaderRaw.DecoStopTempViolation ? 1 : 0;
            dbDive.mnStartSpeedFactorAlarmStatus = scubaHeaderRaw.StartSpeedFactorAlarmStatus ? 1 : 0;

            return dbDive;
        }
    }
}
