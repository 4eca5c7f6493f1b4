/*
 * Downloads dive logbooks from a connected device over the serial port and stores them as dive
 * records and profile points in the database, as Unity coroutines. Each logbook download checks
 * the device and port, sends an RD_LOGBOOK command carrying the requested id, waits for an
 * acknowledge byte, and then receives the logbook by XModem. It splits the received bytes into a
 * fixed-size header and frames. The DiveAsync methods run a logbook download as a nested
 * coroutine, map the header to a dive entity, and batch one insert per profile point into a single
 * database call. Results and errors pass between coroutines through CoRoutine.ReturnVal and
 * exceptions identified by their message text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System;
using System.Text;
using System.Threading;

using UnityEngine;

using Evbetro;
using Evbetro.IrdaApi;
using Evbetro.IrdaApi.Data;
using Evbetro.IrdaApi.Frame;

using Evbetro.Data;

/// <summary>
/// Implements the IrdaApiBase download coroutines for free, gauge and scuba logbooks, relying on
/// the serial port, command state, timeouts and receive buffers inherited from the base class.
/// </summary>
public class IrdaApiV0 : IrdaApiBase
{
	public IrdaApiV0() : base() {}

    /// <summary>
    /// Yields one IrdaResult&lt;ScubaLogbookRaw&gt; on every completed path. A timeout or receive
    /// error is rethrown as an Exception with the same message, so callers must test
    /// CoRoutine.ReturnVal for an Exception before casting it.
    /// </summary>
    public override IEnumerator DownloadScubaLogbook(ushort id)
    {
        IrdaResult<ScubaLogbookRaw> result = new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);
        
        // The handler returns the caught exception unchanged; the checks after each nested yield
        // then look for an Exception in CoRoutine.ReturnVal.
        CoRoutine.Catch = (e) => {
            return e;
        };
        
        // The three guards run in order and each ends the coroutine with its own error result
        // before anything is sent: device lost, then port not set, then busy.
        if (!Globals.DeviceFound)
        {
            if (Globals.isDebug) Debug.LogError("Errore: Device lost.");
            yield return new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);
            yield break;
        }
        
        if (unitySerialPort.SerialPort == null)
        {
            if (Globals.isDebug) Debug.LogError("Errore: SerialPort = Null");
            yield return new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.SerialPortNotSet);
            yield break;
        }

        // A command already in progress makes this call return CommunicationBusy instead of
        // interleaving a second exchange on the same port.
        if (commandRun)
        {
            if (Globals.isDebug) Debug.LogError("Errore: precedente comando ancora in esecuzione");
            yield return new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.CommunicationBusy);
            yield break;
        }

        // A ushort gives two bytes in the platform's byte order; on a little-endian machine id 258
        // becomes 0x02, 0x01.
        var payload = new List<byte>(BitConverter.GetBytes(id));

        // The same RD_LOGBOOK command serves all three logbook kinds, and the id payload selects
        // the entry. The reply byte is left in minProtCommandReceive.
        yield return sendMinProtCommand(RD_LOGBOOK, payload, TIMEOUT_MIN_PROT);

        if (CoRoutine.ReturnVal is Exception)
        {
            var e = (Exception)CoRoutine.ReturnVal;
            // Only the TimeoutException message is rethrown here, to the caller of this coroutine.
            if (e.Message == "TimeoutException")
            {
                Debug.LogError("Timeout DownloadScubaLogbook.");
                throw new Exception("TimeoutException");
            }
        }
        else
        {
            // 0x21 is the only reply treated as an acknowledge. Every other byte goes to the NACK
            // branch and gives a GenericError result.
            if (minProtCommandReceive == 0x21)
            {
                if (Globals.isDebug) Debug.Log("ACK ricevuto");

                // The logbook body arrives by XModem into xModemDataReceive. That step can end
                // with either a timeout or a receive error, and each is rethrown separately.
                yield return receiveXModemData(TIMEOUT_XMODEM);
				if (CoRoutine.ReturnVal is Exception)
				{
					var e = (Exception)CoRoutine.ReturnVal;
                    if (e.Message == "TimeoutException")
                    {
                        Debug.LogError("Timeout DownloadScubaLogbook, receiveXModemData.");
                        throw new Exception("TimeoutException");
                    }
                    if (e.Message == "ReceiveErrorException")
                    {
                        Debug.LogError("Errore di ricezione DownloadScubaLogbook, receiveXModemData.");
                        throw new Exception("ReceiveErrorException");
                    }
				} else
				{
                    if (Globals.isDebug) Debug.Log("xModemDataReceive.Count " + xModemDataReceive.Count);

                    if (xModemDataReceive.Count > 0)
                    {
    					// The first SCUBA_HEADER_RAW_DIMENSION bytes form the header and all
    					// remaining bytes go to framesExtrator. With a header size of N and 100
    					// bytes received, frames get 100 − N bytes. If fewer than N bytes arrive,
    					// Take returns them all and Skip returns an empty list.
    					var header = new ScubaHeaderRaw(xModemDataReceive.Take(ScubaHeaderRaw.SCUBA_HEADER_RAW_DIMENSION).ToList());
                        var frames = framesExtrator(xModemDataReceive.Skip(ScubaHeaderRaw.SCUBA_HEADER_RAW_DIMENSION).ToList());
    					result = new IrdaResult<ScubaLogbookRaw>(new ScubaLogbookRaw(header, frames));
                    } else
                    {
                        // An XModem transfer that completes with no bytes is reported as
                        // GenericError, not as an empty logbook.
                        result = new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);
                    }
				}
            }
            else 
            {
                // The NACK path still yields a result below, so the caller sees a failed
                // IrdaResult and no exception.
                if (Globals.isDebug) Debug.Log("NACK ricevuto ");
                result = new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);
            }


            // The result stays GenericError unless the acknowledge and a non-empty transfer both
            // succeeded.
            yield return result;
            yield break;
        }
    }

	/// <summary>
	/// Same exchange as DownloadScubaLogbook, with the same guards, command, acknowledge check and
	/// error handling, but it parses the header as FreeHeaderRaw and yields
	/// IrdaResult&lt;FreeLogbookRaw&gt;.
	/// </summary>
	public override IEnumerator DownloadFreeLogbook(ushort id)
	{
		IrdaResult<FreeLogbookRaw> result = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
			
        CoRoutine.Catch = (e) => {
            return e;
        };
			
		if (!Globals.DeviceFound)
		{
            if (Globals.isDebug) Debug.LogError("Errore: Device lost.");
            yield return new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
            yield break;
        }

        if (unitySerialPort.SerialPort == null)
        {
            if (Globals.isDebug) Debug.LogError("Errore: SerialPort = Null");
            yield return new IrdaResult<FreeLogbookRaw>(ErrorCodeType.SerialPortNotSet);
            yield break;
        }

        if (commandRun)
        {
            if (Globals.isDebug) Debug.LogError("Errore: precedente comando ancora in esecuzione");
            yield return new IrdaResult<FreeLogbookRaw>(ErrorCodeType.CommunicationBusy);
            yield break;
        }

        var payload = new List<byte>(BitConverter.GetBytes(id));

        yield return sendMinProtCommand(RD_LOGBOOK, payload, TIMEOUT_MIN_PROT);

        if (CoRoutine.ReturnVal is Exception)
        {
            var e = (Exception)CoRoutine.ReturnVal;
            if (e.Message == "TimeoutException")
            {
                Debug.LogError("Timeout DownloadScubaLogbook.");
                throw new Exception("TimeoutException");
            }
        }
        else
        {
            if (minProtCommandReceive == 0x21)
            {
                if (Globals.isDebug) Debug.Log("ACK ricevuto");

                yield return receiveXModemData(TIMEOUT_XMODEM);
				if (CoRoutine.ReturnVal is Exception)
				{
					var e = (Exception)CoRoutine.ReturnVal;
                    if (e.Message == "TimeoutException")
                    {
                        Debug.LogError("Timeout DownloadScubaLogbook, receiveXModemData.");
                        throw new Exception("TimeoutException");
                    }
                    if (e.Message == "ReceiveErrorException")
                    {
                        Debug.LogError("Errore di ricezione DownloadScubaLogbook, receiveXModemData.");
                        throw new Exception("ReceiveErrorException");
                    }
				} else
				{
                    if (Globals.isDebug) Debug.Log("xModemDataReceive.Count " + xModemDataReceive.Count);

                    if (xModemDataReceive.Count > 0)
                    {
                        // The header size comes from FreeHeaderRaw, so the split between header
                        // and frames differs from the scuba logbook.
                        var header = new FreeHeaderRaw(xModemDataReceive.Take(FreeHeaderRaw.FREE_HEADER_RAW_DIMENSION).ToList());
                        var frames = framesExtrator(xModemDataReceive.Skip(FreeHeaderRaw.FREE_HEADER_RAW_DIMENSION).ToList());
                        result = new IrdaResult<FreeLogbookRaw>(new FreeLogbookRaw(header, frames));
                    } else
                    {
                        result = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
                    }
				}
            }
            else 
            {
                if (Globals.isDebug) Debug.Log("NACK ricevuto ");
                result = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
            }


            yield return result;
            yield break;
        }
	}

	/// <summary>
	/// Gauge variant of the logbook exchange. Only the header type and the header size used to
	/// split the buffer differ from the other two.
	/// </summary>
	public override IEnumerator DownloadGaugeLogbook(ushort id)
	{
		IrdaResult<GaugeLogbookRaw> result = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
			
        CoRoutine.Catch = (e) => {
            return e;
        };
			
		if (!Globals.DeviceFound)
		{
            if (Globals.isDebug) Debug.LogError("Errore: Device lost.");
            yield return new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
            yield break;
        }

        if (unitySerialPort.SerialPort == null)
        {
            if (Globals.isDebug) Debug.LogError("Errore: SerialPort = Null");
            yield return new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.SerialPortNotSet);
            yield break;
        }

        if (commandRun)
        {
            if (Globals.isDebug) Debug.LogError("Errore: precedente comando ancora in esecuzione");
            yield return new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.CommunicationBusy);
            yield break;
        }

        var payload = new List<byte>(BitConverter.GetBytes(id));

        yield return sendMinProtCommand(RD_LOGBOOK, payload, TIMEOUT_MIN_PROT);

        if (CoRoutine.ReturnVal is Exception)
        {
            var e = (Exception)CoRoutine.ReturnVal;
            if (e.Message == "TimeoutException")
            {
                if (Globals.isDebug) Debug.LogError("Timeout downloadGaugeLogbook.");
                throw new Exception("TimeoutException");
            }
        }
        else
        {
            if (minProtCommandReceive == 0x21)
            {
                if (Globals.isDebug) Debug.Log("ACK ricevuto");

                yield return receiveXModemData(TIMEOUT_XMODEM);
				if (CoRoutine.ReturnVal is Exception)
				{
					var e = (Exception)CoRoutine.ReturnVal;
                    if (e.Message == "TimeoutException")
                    {
                        Debug.LogError("Timeout downloadGaugeLogbook, receiveXModemData.");
                        throw new Exception("TimeoutException");
                    }
                    if (e.Message == "ReceiveErrorException")
                    {
                        Debug.LogError("Errore di ricezione downloadGaugeLogbook, receiveXModemData.");
                        throw new Exception("ReceiveErrorException");
                    }
				} else
				{
                    if (Globals.isDebug) Debug.Log("xModemDataReceive.Count " + xModemDataReceive.Count);

                    if (xModemDataReceive.Count > 0)    
                    {
                        // The GaugeHeaderRaw size decides where the frames begin in the received
                        // buffer.
                        var header = new GaugeHeaderRaw(xModemDataReceive.Take(GaugeHeaderRaw.GAUGE_HEADER_RAW_DIMENSION).ToList());
                        var frames = framesExtrator(xModemDataReceive.Skip(GaugeHeaderRaw.GAUGE_HEADER_RAW_DIMENSION).ToList());
                        result = new IrdaResult<GaugeLogbookRaw>(new GaugeLogbookRaw(header, frames));
                    } else
                    {
                        result = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
                    }
				}
            }
            else 
            {
                if (Globals.isDebug) Debug.Log("NACK ricevuto ");
                result = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
            }


            yield return result;
            yield break;
        }
	}
		
    /// <summary>
    /// Downloads one free-dive logbook, then saves a FreeDive row and its profile points. It yields
    /// true only after both are written and false after a failed download. A timeout from the
    /// nested download is rethrown with the same message.
    /// </summary>
    public override IEnumerator DownloadFreeDiveAsync(int id)
    {
        IrdaResult<FreeLogbookRaw> log = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);

        bool result = false;

        CoRoutine.Catch = (e) => {
            return e;
        };

        if (Globals.isDebug) Debug.Log("Inizio download log Free ID: " + id);
        // The int id is cast to ushort before sending, so values above 65535 wrap: 70000 becomes
        // 4464.
        yield return DownloadFreeLogbook((ushort)id);

        if (CoRoutine.ReturnVal is Exception)
        {
            var e = (Exception)CoRoutine.ReturnVal;
            if (e.Message == "TimeoutException")
            {
                if (Globals.isDebug) Debug.Log("Timeout DownloadFreeDiveAsync.");
                throw new Exception("TimeoutException");
            }
        }
        else
        {
			if (Globals.isDebug) Debug.Log("Download log Free ID " + id + " completato con successo, Inizio salvataggio su DB");

			// The nested coroutine's last yielded value is the IrdaResult, so this cast relies on
			// the exception check above having failed.
			log = (IrdaResult<FreeLogbookRaw>)CoRoutine.ReturnVal;

			if (!log.Result)
			{
                if (Globals.isDebug) Debug.Log("Errore durante il download log Free ID: " + id);
			} else
			{
                // The dive is saved before the loop, and every insert built below embeds the mnID
                // read from it after that save.
                FreeDive freeDive = FreeHeaderRawToFreeDive(log.Data.Header as FreeHeaderRaw);
				freeDive.Save();

                // Frames are converted to profile points whose Time is read below as a per-point
                // interval in seconds.
                ICollection<FreeProfilePoint> profile = FrameRawToFreeProfilePoints(log.Data.Frames);

				StringBuilder sqlInsert = new StringBuilder();

                // totSec accumulates the intervals into ElapsedSeconds; totSecPrec keeps the total
                // from before the current point for the extra row.
                double totSec = 0;
                double totSecPrec = 0;

                foreach (var spp in profile)
				{
                    totSec += spp.Time.TotalSeconds;

                    // For a point at depth 0 with a positive interval, an extra row is written
                    // first with TimeTicks 0 and the previous total. If the total was 10 and this
                    // point lasts 5 s, rows with ElapsedSeconds 10 and then 15 are stored, both
                    // with the same Sequence.
                    if (spp.Time.TotalSeconds > 0 && spp.mnDepth == 0) {
                        sqlInsert.Append("INSERT INTO FreeProfilePoint (ID_FreeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds) VALUES ("
										+ freeDive.mnID + ","
										+ spp.mnSequence + ","
										+ (spp.mnDepth / 10F).ToString().Replace(",", ".") + ","
										+ spp.mnTemperature.ToString().Replace(",", ".") + ",0,"
										+ totSecPrec + ")$$$");
                    }



					// Depth is stored divided by 10, so a raw 123 becomes 12.3. Commas are
					// replaced so cultures with a comma decimal separator still produce valid SQL
					// numbers. Each statement ends with the $$$ separator used by the batch
					// execute.
					sqlInsert.Append("INSERT INTO FreeProfilePoint (ID_FreeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds) VALUES ("
										+ freeDive.mnID + ","
										+ spp.mnSequence + ","
										+ (spp.mnDepth / 10F).ToString().Replace(",", ".") + ","
										+ spp.mnTemperature.ToString().Replace(",", ".") + ","
										+ spp.mnTimeTicks + ","
										+ totSec + ")$$$");

					// Yielding null once per point spreads building long profiles across frames
					// instead of blocking one frame.
					yield return null;

					// Updated after the yield so the next point's extra row sees this point's
					// cumulative total.
					totSecPrec = totSec;
				}

                // The total duration is written with a second save; any exception here is
                // swallowed, and the profile inserts still run.
                try
                {
                    freeDive.mnTotalElapsedSeconds = (int)totSec;
                    freeDive.Save();
                } catch (Exception)
                { }

				// All profile inserts go to the database in one ExecuteNonQuery call between Open
				// and Close.
				Globals.Db.Open();
				Globals.Db.ExecuteNonQuery(sqlInsert.ToString());
				Globals.Db.Close();

				result = true;
                if (Globals.isDebug) Debug.Log("Salvataggio log Free ID " + id + " completato con successo.");
			}

			// Yields false when log.Result is false, and true after the save.
			yield return result;
		}
    }

    /// <summary>
    /// Builds a FreeDive from the device header and the connected device. The diver and site ids
    /// and the air temperature are set to 0.
    /// </summary>
    private FreeDive FreeHeaderRawToFreeDive(FreeHeaderRaw freeHeaderRaw)
    {
        FreeDive freeDive = new FreeDive(Globals.Db);
		freeDive.mnProgressiveNumber = freeHeaderRaw.Id;
		freeDive.mnDiveType = (int)DiveTypes.Free;
        // Start time is stored as text in day/month/year 24-hour format.
        freeDive.msDiveStart = freeHeaderRaw.DateStart.ToString("dd/MM/yyyy HH:mm:ss");
		freeDive.DiveLenght = freeHeaderRaw.DiveTime;
		
		freeDive.msID_Device = Globals.ConnectedDevice.msserial_number;
        freeDive.mnID_Subacqueo = 0;
        // The diver name is looked up from the connected device's serial number, which is also
        // stored as the device id.
        freeDive.msNomeSub = Device.GetSubByDeviceSN(Globals.Db, Globals.ConnectedDevice.msserial_number);

        freeDive.mnAirTemperature = 0;
        freeDive.mnID_Sito = 0;

        return freeDive;
    }

    /// <summary>
    /// Gauge counterpart of DownloadFreeDiveAsync, without the extra surface row. Each point gets
    /// one insert with its cumulative ElapsedSeconds.
    /// </summary>
    public override IEnumerator DownloadGaugeDiveAsync(int id)
    {
        IrdaResult<GaugeLogbookRaw> log = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);

        bool result = false;

        CoRoutine.Catch = (e) => {
            return e;
        };

        if (Globals.isDebug) Debug.Log("Inizio download log Gauge ID: " + id);
        yield return DownloadGaugeLogbook((ushort)id);

        if (CoRoutine.ReturnVal is Exception)
        {
            var e = (Exception)CoRoutine.ReturnVal;
            if (e.Message == "TimeoutException")
            {
                if (Globals.isDebug) Debug.LogError("Timeout DownloadGaugeDiveAsync.");
                throw new Exception("TimeoutException");
            }
        }
        else
        {
            if (Globals.isDebug) Debug.Log("Download log Gauge ID " + id + " completato con successo, Inizio salvataggio su DB");

            log = (IrdaResult<GaugeLogbookRaw>)CoRoutine.ReturnVal;

            if (!log.Result)
            {
                if (Globals.isDebug) Debug.LogError("Errore durante il download log Gauge ID: " + id);
            }
            else
            {
                GaugeDive gaugeDive = GaugeHeaderRawToGaugeDive(log.Data.Header as GaugeHeaderRaw);
                gaugeDive.Save();

                ICollection<GaugeProfilePoint> profile = FrameRawToGaugeProfilePoints(log.Data.Frames);

                StringBuilder sqlInsert = new StringBuilder();

                // Running total of point intervals: intervals of 2 s and 3 s give ElapsedSeconds 2
                // and then 5.
                double totSec = 0;

                foreach (var spp in profile)
                {
                    totSec += spp.Time.TotalSeconds;

                    sqlInsert.Append("INSERT INTO GaugeProfilePoint (ID_GaugeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds) VALUES ("
                                        + gaugeDive.mnID + ","
                                        + spp.mnSequence + ","
                                        + (spp.mnDepth / 10F).ToString().Replace(",", ".") + ","
                                        + spp.mnTemperature.ToString().Replace(",", ".") + ","
                                        + spp.mnTimeTicks + ","
                                        + totSec + ")$$$");

                    // One frame yield per point, as in the free-dive loop.
                    yield return null;
                }

                try
                {
                    gaugeDive.mnTotalElapsedSeconds = (int)totSec;
                    gaugeDive.Save();
                }
                catch (Exception)
                { }

                Globals.Db.Open();
                Globals.Db.ExecuteNonQuery(sqlInsert.ToString());
                Globals.Db.Close();

                result = true;
                if (Globals.isDebug) Debug.Log("Salvataggio log Gauge ID " + id + " completato con successo.");
            }
        }
		// This yield sits outside the else branch, so a non-timeout exception from the download
		// still yields false here.
		yield return result;
    }

    private GaugeDive GaugeHeaderRawToGaugeDive(GaugeHeaderRaw gaugeHeaderRaw)
    {
        GaugeDive gaugeDive = new GaugeDive(Globals.Db);
		gaugeDive.mnProgressiveNumber = gaugeHeaderRaw.Id;
        gaugeDive.mnDiveType = (int)DiveTypes.Gauge;
        gaugeDive.msDiveStart = gaugeHeaderRaw.DateStart.ToString("dd/MM/yyyy HH:mm:ss");
        gaugeDive.DiveLenght = gaugeHeaderRaw.DiveTime;

        gaugeDive.msID_Device = Globals.ConnectedDevice.msserial_number;
        gaugeDive.mnID_Subacqueo = 0;
        gaugeDive.msNomeSub = Device.GetSubByDeviceSN(Globals.Db, Globals.ConnectedDevice.msserial_number);

        gaugeDive.mnID_Sito = 0;

        return gaugeDive;
    }

    /// <summary>
    /// Scuba counterpart of the DiveAsync flow; each profile row also records the gas in use.
    /// </summary>
    public override IEnumerator DownloadScubaDiveAsync(int id)
    {
        IrdaResult<ScubaLogbookRaw> log = new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);

        bool result = false;

        CoRoutine.Catch = (e) => {
            return e;
        };

        if (Globals.isDebug) Debug.Log("Inizio download log Scuba ID: " + id);
        yield return DownloadScubaLogbook((ushort)id);

        if (CoRoutine.ReturnVal is Exception)
        {
            var e = (Exception)CoRoutine.ReturnVal;
            if (e.Message == "TimeoutException")
            {
                Debug.LogError("Timeout DownloadScubaDiveAsync.");
                throw new Exception("TimeoutException");
            }
        }
        else
        {
            if (Globals.isDebug) Debug.Log("Download log Scuba ID " + id + " completato con successo, Inizio salvataggio su DB");

            log = (IrdaResult<ScubaLogbookRaw>)CoRoutine.ReturnVal;

            if (!log.Result)
            {
                if (Globals.isDebug) Debug.LogError("Errore durante il download log Scuba ID: " + id);
            }
            else
            {
                ScubaDive scubaDive = ScubaHeaderRawToScubaDive(log.Data.Header as ScubaHeaderRaw);
                scubaDive.Save();

                ICollection<ScubaProfilePoint> profile = FrameRawToScubaProfilePoints(log.Data.Frames);

                StringBuilder sqlInsert = new StringBuilder();

                double totSec = 0;

                foreach (var spp in profile)
                {
                    totSec += spp.Time.TotalSeconds;

                    // Same row layout as gauge points, plus the GasInUse column taken from the
                    // point.
                    sqlInsert.Append("INSERT INTO ScubaProfilePoint (ID_ScubaDive, Sequence, Depth, Temperature, TimeTicks, GasInUse, ElapsedSeconds) VALUES ("
                                        + scubaDive.mnID + ","
                                        + spp.mnSequence + ","
                                        + (spp.mnDepth / 10F).ToString().Replace(",", ".") + ","
                                        + spp.mnTemperature.ToString().Replace(",", ".") + ","
                                        + spp.mnTimeTicks + ","
                                        + spp.mnGasInUse + ","
                                        + totSec + ")$$$");

                    yield return null;
                }

                try
                {
                    scubaDive.mnTotalElapsedSeconds = (int)totSec;
                    scubaDive.Save();
                }
                catch (Exception)
                { }

				Globals.Db.Open();
				Globals.Db.ExecuteNonQuery(sqlInsert.ToString());
				Globals.Db.Close();

                result = true;
                if (Globals.isDebug) Debug.Log("Salvataggio log Scuba ID " + id + " completato con successo.");
            }
			yield return result;
        }
    }

    /// <summary>
    /// Builds a ScubaDive from the header, copying decompression settings, tissue loads and gas
    /// mixes alongside the common fields.
    /// </summary>
    private ScubaDive ScubaHeaderRawToScubaDive(ScubaHeaderRaw scubaHeaderRaw)
    {
        ScubaDive scubaDive = new ScubaDive(Globals.Db);
		scubaDive.mnProgressiveNumber = scubaHeaderRaw.Id;
        // Mode 0 maps to dive type 0 and every other mode value maps to 1.
        scubaDive.mnDiveType = scubaHeaderRaw.Mode == 0 ? 0 : 1;
        scubaDive.msDiveStart = scubaHeaderRaw.DateStart.ToString("dd/MM/yyyy HH:mm:ss");
        scubaDive.DiveLenght = scubaHeaderRaw.DiveTime;

        scubaDive.mnLvlAltitudine = scubaHeaderRaw.Altitude;
        scubaDive.mnLvlSafetyFactor = scubaHeaderRaw.SafetyFactor;
        scubaDive.mnDeepStopEnabled = scubaHeaderRaw.DeepStopEnable == true ? 1 : 0;

        scubaDive.msID_Device = Globals.ConnectedDevice.msserial_number;
        scubaDive.mnID_Subacqueo = 0;
        scubaDive.msNomeSub = Device.GetSubByDeviceSN(Globals.Db, Globals.ConnectedDevice.msserial_number);

        scubaDive.mnID_Sito = 0;

        scubaDive.mnCNSStart = scubaHeaderRaw.CnsStart;
        scubaDive.mnRgbm_Enne = scubaHeaderRaw.RgbnEnne;

        scubaDive.mnPMaxPrecedente = scubaHeaderRaw.RgbnPMaxLastDive;
        // A zero surface time is stored as 24 hours instead of zero.
        scubaDive.SurfaceTime = scubaHeaderRaw.SurfaceTime.Ticks == 0 ? new TimeSpan(24, 0, 0) : scubaHeaderRaw.SurfaceTime;
        // Each raw tissue value is divided by 2^14 = 16384, so a raw 16384 becomes 1.0 and a raw
        // 8192 becomes 0.5.
        double divTissue = Math.Pow(2, 14);
        List<double> tissues = new List<double>();
        tissues.Add(((scubaHeaderRaw.Tissue1 / divTissue)));
        tissues.Add(((scubaHeaderRaw.Tissue2 / divTissue)));
        tissues.Add(((scubaHeaderRaw.Tissue3 / divTissue)));
        tissues.Add(((scubaHeaderRaw.Tissue4 / divTissue)));
        tissues.Add(((scubaHeaderRaw.Tissue5 / divTissue)));
        tissues.Add(((scubaHeaderRaw.Tissue6 / divTissue)));
        tissues.Add(((scubaHeaderRaw.Tissue7 / divTissue)));
        tissues.Add(((scubaHeaderRaw.Tissue8 / divTissue)));
        tissues.Add(((scubaHeaderRaw.Tissue9 / divTissue)));
        scubaDive.PTissueStart = tissues.ToArray();
        // The header carries two gases; the third slot of each mix array is filled with 0.
        scubaDive.MixPercOssigeno = new int[]{ scubaHeaderRaw.Gas1O2Perc, scubaHeaderRaw.Gas2O2Perc, 0 };
        // PPO2 limits are stored in tenths, so a raw 14 becomes 1.4.
        scubaDive.MixPPO2Max = new float[]{ scubaHeaderRaw.Gas1PPO2Max / 10F, scubaHeaderRaw.Gas2PPO2Max / 10F, 0 };
        // Header flags are stored as 1 for true and 0 for false.
        scubaDive.mnStopMode = scubaHeaderRaw.StopMode == true ? 1 : 0;
        scubaDive.mnDecoStopViolation = scubaHeaderRaw.DecoStopViolation == true ? 1 : 0;
        scubaDive.mnDecoStopTempViolation = scubaHeaderRaw.DecoStopTempViolation == true ? 1 : 0;
        scubaDive.mnStartSpeedFactorAlarmStatus = scubaHeaderRaw.StartSpeedFactorAlarmStatus == true ? 1 : 0;

        return scubaDive;
    }
}
