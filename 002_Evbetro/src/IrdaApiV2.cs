/*
 * Downloads dive logbooks (Free, Gauge and Scuba) from the connected device as Unity coroutines
 * and stores them in the local database. Each Download*Logbook method checks the device, serial
 * port and busy flag, then sends RD_LOGBOOK with the logbook id. On an ACK it receives the XModem
 * payload into the base-held xModemDataReceive buffer and splits it into a typed header plus
 * frames, wrapped in an IrdaResult. Each Download*DiveAsync method runs the matching logbook
 * download as a nested coroutine and converts the header into a dive entity. It then builds one
 * batch of INSERT statements for the profile points and executes it on Globals.Db. Results and
 * failures pass between the nested routines through CoRoutine.ReturnVal, and timeouts are rethrown
 * as plain Exceptions identified only by their Message text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Evbetro;
using Evbetro.Algo;
using Evbetro.Data;
using Evbetro.IrdaApi;
using Evbetro.IrdaApi.Interface;
using Evbetro.IrdaApi.MinProt;
using Evbetro.IrdaApi.Frame;
using Evbetro.IrdaApi.Data;
using System.Text;
using System.Linq;
using UnityEngine;

/// <summary>
/// Overrides the logbook download hooks of IrdaApiBase and relies on its serial port, commandRun
/// flag, reply code and XModem receive buffer.
/// </summary>
public  class IrdaApiV2 : IrdaApiBase
{
	/// <summary>
	/// Inizializza l'API per il device EVOLUTION
	/// </summary>
	public IrdaApiV2()
		: base()
	{
	}

	#region Download Dive

	/// <summary>
	/// Scarica dal device il logbook Free indicato.
	/// </summary>
	/// <param name="id"></param>
	public override IEnumerator DownloadFreeLogbook(ushort id)
	{
		// Preset to a failure so that a non-timeout exception from the send, which is not
		// rethrown, still yields a failure result.
		IrdaResult<FreeLogbookRaw> result = new IrdaResult<FreeLogbookRaw> (ErrorCodeType.GenericError);
		
		// The handler hands the caught exception back as a value, so every check after a nested
		// yield looks for an Exception in CoRoutine.ReturnVal instead of catching it.
		CoRoutine.Catch = delegate(Exception e) {
			return e;
		};

		// The guards run in order: lost device, missing serial port, then a command still running.
		// Each yields a failure code and stops before anything is sent.
		if (!Globals.DeviceFound)
		{
			if(Globals.isDebug) Debug.LogError("Errore: Device lost.");
			yield return new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
			yield break;
		}
		else if (unitySerialPort.SerialPort == null)
		{
			if(Globals.isDebug) Debug.LogError("Errore: SerialPort = Null");
			yield return new IrdaResult<FreeLogbookRaw> (ErrorCodeType.SerialPortNotSet);
			yield break;
		}
        else if (this.commandRun)
		{
			if(Globals.isDebug) Debug.LogError("Errore: precedente comando ancora in esecuzione");
			yield return new IrdaResult<FreeLogbookRaw> (ErrorCodeType.CommunicationBusy);
			yield break;
		}
		// BitConverter writes the ushort id as two bytes in machine byte order; on a little-endian
		// machine id 258 becomes the bytes 0x02, 0x01.
		List<byte> payload = new List<byte> (BitConverter.GetBytes (id));
		// The reply code is not taken from this yield but from base.minProtCommandReceive, which
		// the nested send leaves set.
		yield return sendMinProtCommand(RD_LOGBOOK, payload, TIMEOUT_MIN_PROT);
		
		// Only the "TimeoutException" message is rethrown; an exception with any other message
		// yields the failure result.
		if (CoRoutine.ReturnVal is Exception) {
			Exception e = ((Exception)CoRoutine.ReturnVal);
			if (e.Message == "TimeoutException") {
				Debug.LogError ("Timeout DownloadScubaLogbook.");
				throw new Exception ("TimeoutException");
			}
			yield return result;
		}
		else 
		{
			// A reply code of 33 is the branch logged as ACK; any other code is logged as NACK and
			// yields GenericError.
			if (base.minProtCommandReceive == 33) {
				if(Globals.isDebug) Debug.Log("ACK ricevuto");
				// The nested receive fills xModemDataReceive, which the header and frame split
				// below reads.
				yield return receiveXModemData(TIMEOUT_XMODEM);

				// Timeout and receive errors are rethrown by message. An exception with any other
				// message leaves result at its preset GenericError, which is then yielded.
				if (CoRoutine.ReturnVal is Exception) {
					Exception e = ((Exception)CoRoutine.ReturnVal);
					if (e.Message == "TimeoutException") {
						Debug.LogError ("Timeout DownloadScubaLogbook, receiveXModemData.");
						throw new Exception ("TimeoutException");
					}
					else if (e.Message == "ReceiveErrorException")
					{
						Debug.LogError ("Errore di ricezione DownloadScubaLogbook, receiveXModemData.");
						throw new Exception ("ReceiveErrorException");
					}
				}
				else {
					if(Globals.isDebug) Debug.Log("xModemDataReceive.Count " + xModemDataReceive.Count);
					// An empty buffer after a successful transfer still counts as a failure.
					if (xModemDataReceive.Count > 0)
					{
						// The first FREE_HEADER_RAW_DIMENSION bytes form the header and the rest
						// go to framesExtrator. With a header size of H and 500 bytes received,
						// bytes 0 to H-1 are the header and 500-H bytes become frames.
						FreeHeaderRaw1 header = new FreeHeaderRaw1(xModemDataReceive
                                                                   .Take(FreeHeaderRaw1.FREE_HEADER_RAW_DIMENSION)
                                                                   .ToList());
						IEnumerable<IFrameRaw> frames = this.framesExtrator(xModemDataReceive
                                                             .Skip(FreeHeaderRaw1.FREE_HEADER_RAW_DIMENSION)
                                                             .ToList());
						result = new IrdaResult<FreeLogbookRaw>(new FreeLogbookRaw(header, frames));
					}
					else
					{
						result = new IrdaResult<FreeLogbookRaw> (ErrorCodeType.GenericError);
					}
				}	
			}
			else {
				if(Globals.isDebug) Debug.Log("NACK ricevuto ");
				result = new IrdaResult<FreeLogbookRaw> (ErrorCodeType.GenericError);
			}
			yield return result;
		}
		yield break;
	}

	/// <summary>
	/// Same sequence as DownloadFreeLogbook; only the header type and the header size used to split
	/// the XModem buffer differ.
	/// </summary>
	public override IEnumerator DownloadGaugeLogbook(ushort id)
	{
		IrdaResult<GaugeLogbookRaw> result = new IrdaResult<GaugeLogbookRaw> (ErrorCodeType.GenericError);

		CoRoutine.Catch = delegate(Exception e) {
			return e;
		};

		if (!Globals.DeviceFound)
		{
			if(Globals.isDebug) Debug.LogError("Errore: Device lost.");
			yield return new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
			yield break;
		}
		else if (unitySerialPort.SerialPort == null)
		{
			if(Globals.isDebug) Debug.LogError("Errore: SerialPort = Null");
			yield return new IrdaResult<GaugeLogbookRaw> (ErrorCodeType.SerialPortNotSet);
			yield break;
		}
        else if (this.commandRun)
		{
			if(Globals.isDebug) Debug.LogError("Errore: precedente comando ancora in esecuzione");
			yield return new IrdaResult<GaugeLogbookRaw> (ErrorCodeType.CommunicationBusy);
			yield break;
		}
		List<byte> payload = new List<byte> (BitConverter.GetBytes (id));
		yield return sendMinProtCommand(RD_LOGBOOK, payload, TIMEOUT_MIN_PROT);

		// Only a timeout is rethrown here; any other exception yields the preset GenericError
		// result.
		if (CoRoutine.ReturnVal is Exception) {
			Exception e = ((Exception)CoRoutine.ReturnVal);
			if (e.Message == "TimeoutException") {
				if(Globals.isDebug) Debug.LogError ("Timeout downloadGaugeLogbook.");
				throw new Exception ("TimeoutException");
			}
			yield return result;
		}
		else 
		{
			if (base.minProtCommandReceive == 33) {
				if(Globals.isDebug) Debug.Log("ACK ricevuto");
				yield return receiveXModemData(TIMEOUT_XMODEM);

				if (CoRoutine.ReturnVal is Exception) {
					Exception e = ((Exception)CoRoutine.ReturnVal);
					if (e.Message == "TimeoutException") {
						Debug.LogError ("Timeout downloadGaugeLogbook, receiveXModemData.");
						throw new Exception ("TimeoutException");
					}
					else if (e.Message == "ReceiveErrorException")
					{
						Debug.LogError ("Errore di ricezione downloadGaugeLogbook, receiveXModemData.");
						throw new Exception ("ReceiveErrorException");
					}
				}
				else {
					if(Globals.isDebug) Debug.Log("xModemDataReceive.Count " + xModemDataReceive.Count);
					if (xModemDataReceive.Count > 0)
					{
						// The buffer is split at GAUGE_HEADER_RAW_DIMENSION: the header bytes come
						// first, and the remainder is parsed into frames.
						GaugeHeaderRaw1 header = new GaugeHeaderRaw1(xModemDataReceive
                                                                   .Take(GaugeHeaderRaw1.GAUGE_HEADER_RAW_DIMENSION)
                                                                   .ToList());
						IEnumerable<IFrameRaw> frames = this.framesExtrator(xModemDataReceive
                                                             .Skip(GaugeHeaderRaw1.GAUGE_HEADER_RAW_DIMENSION)
                                                             .ToList());
						result = new IrdaResult<GaugeLogbookRaw>(new GaugeLogbookRaw(header, frames));
					}
					else
					{
						result = new IrdaResult<GaugeLogbookRaw> (ErrorCodeType.GenericError);
					}
				}	
			}
			else {
				if(Globals.isDebug) Debug.Log("NACK ricevuto ");
				result = new IrdaResult<GaugeLogbookRaw> (ErrorCodeType.GenericError);
			}
			yield return result;
		}
	}

	/// <summary>
	/// Scarica dal device il logbook Scuba indicato.
	/// </summary>
	/// <param name="id"></param>
	public override IEnumerator DownloadScubaLogbook(ushort id)
	{
		// Same sequence as the other logbook downloads, with the Scuba header type and size.
		IrdaResult<ScubaLogbookRaw> result = new IrdaResult<ScubaLogbookRaw> (ErrorCodeType.GenericError);

		CoRoutine.Catch = delegate(Exception e) {
			return e;
		};

		if (!Globals.DeviceFound)
		{
			if(Globals.isDebug) Debug.LogError("Errore: Device lost.");
			yield return new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);
			yield break;
		}
		else if (unitySerialPort.SerialPort == null)
		{
			if(Globals.isDebug) Debug.LogError("Errore: SerialPort = Null");
			yield return new IrdaResult<ScubaLogbookRaw> (ErrorCodeType.SerialPortNotSet);
			yield break;
		}
        else if (this.commandRun)
        {
            if (Globals.isDebug) Debug.LogError("Errore: precedente comando ancora in esecuzione");
            yield return new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.CommunicationBusy);
            yield break;
        }
		
		List<byte> payload = new List<byte> (BitConverter.GetBytes (id));
		yield return sendMinProtCommand(RD_LOGBOOK, payload, TIMEOUT_MIN_PROT);

		if (CoRoutine.ReturnVal is Exception) {
			Exception e = ((Exception)CoRoutine.ReturnVal);
			if (e.Message == "TimeoutException") {
				Debug.LogError ("Timeout DownloadScubaLogbook.");
				throw new Exception ("TimeoutException");
			}
			yield return result;
		}
		else 
		{
			if (base.minProtCommandReceive == 33) {
				if(Globals.isDebug) Debug.Log("ACK ricevuto");
				yield return receiveXModemData(TIMEOUT_XMODEM);

				if (CoRoutine.ReturnVal is Exception) {
					Exception e = ((Exception)CoRoutine.ReturnVal);
					if (e.Message == "TimeoutException") {
						Debug.LogError ("Timeout DownloadScubaLogbook, receiveXModemData.");
						throw new Exception ("TimeoutException");
					}
					else if (e.Message == "ReceiveErrorException")
					{
						Debug.LogError ("Errore di ricezione DownloadScubaLogbook, receiveXModemData.");
						throw new Exception ("ReceiveErrorException");
					}
				}
				else {
					if(Globals.isDebug) Debug.Log("xModemDataReceive.Count " + xModemDataReceive.Count);
					if (xModemDataReceive.Count > 0)
					{
						// The split point is SCUBA_HEADER_RAW_DIMENSION; the frames after it are
						// parsed by the same framesExtrator used for the other dive types.
						ScubaHeaderRaw1 header = new ScubaHeaderRaw1 (xModemDataReceive
                                                            .Take(ScubaHeaderRaw1.SCUBA_HEADER_RAW_DIMENSION)
                                                            .ToList());
						IEnumerable<IFrameRaw> frames = this.framesExtrator (xModemDataReceive
                                                             .Skip(ScubaHeaderRaw1.SCUBA_HEADER_RAW_DIMENSION)
                                                             .ToList());
						result = new IrdaResult<ScubaLogbookRaw> (new ScubaLogbookRaw (header, frames));
					}
					else
					{
						result = new IrdaResult<ScubaLogbookRaw> (ErrorCodeType.GenericError);
					}
				}	
			}
			else {
				if(Globals.isDebug) Debug.Log("NACK ricevuto ");
				result = new IrdaResult<ScubaLogbookRaw> (ErrorCodeType.GenericError);
			}
			yield return result;
		}
	}

	/// <summary>
	/// Downloads the free dive async.
	/// </summary>
	/// <returns>The free dive async.</returns>
	/// <param name="id">Logbook id.</param>
	public override IEnumerator DownloadFreeDiveAsync(int id)
	{
		// Preset to a failure and replaced by the value DownloadFreeLogbook yields last.
		IrdaResult<FreeLogbookRaw> log = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
		bool result = false;
		CoRoutine.Catch = delegate (Exception e)
		{
			return e;
		};

		// Download del logbook
		if(Globals.isDebug) Debug.Log("Inizio download log Free ID: " + id);
		// The cast to ushort wraps large ids, so an id of 65537 requests logbook 1.
		yield return DownloadFreeLogbook((ushort)id);
		// Only a timeout is rethrown. Any other exception leaves this branch with no value yielded
		// after the nested call.
		if (CoRoutine.ReturnVal is Exception)
		{
			Exception e = ((Exception)CoRoutine.ReturnVal);
			if (e.Message == "TimeoutException")
			{
				if(Globals.isDebug) Debug.Log("Timeout DownloadFreeDiveAsync.");
				throw new Exception("TimeoutException");
			}
		}
		else
		{
			if(Globals.isDebug) Debug.Log("Download log Free ID " + id + " completato con successo, Inizio salvataggio su DB");
			// CoRoutine.ReturnVal holds the last IrdaResult yielded by DownloadFreeLogbook when no
			// exception was handed back.
			log = (IrdaResult<FreeLogbookRaw>)CoRoutine.ReturnVal;
			if (!log.Result)
			{
				if(Globals.isDebug) Debug.Log("Errore durante il download log Free ID: " + id);
			}
			else
			{
				// The header is cast with "as"; a header of another type would give null to the
				// converter.
				FreeDive freeDive = FreeHeaderRawToFreeDive((log.Data.Header as FreeHeaderRaw1));
				// Saved before the loop because every INSERT built below embeds freeDive.mnID.
				freeDive.Save();
				ICollection<FreeProfilePoint> profile = FrameRawToFreeProfilePoints(log.Data.Frames);
				StringBuilder sqlInsert = new StringBuilder();
				// totSec accumulates each point's duration, so ElapsedSeconds is a running total;
				// totSecPrec keeps the total as it stood before the current point.
				double totSec = 0;
				double totSecPrec = 0;
				foreach (var spp in profile)
				{
					totSec += spp.Time.TotalSeconds;
                    // A zero-depth point with a positive duration gets an extra row first, with
                    // TimeTicks 0 at the previous elapsed time. With durations 2 s then 3 s and
                    // the second at depth 0, rows are written at 2 (extra, ticks 0) and 5, both
                    // with the second point's Sequence.
                    if (spp.Time.TotalSeconds > 0 && spp.mnDepth == 0)
                    {
                        sqlInsert.Append("INSERT INTO FreeProfilePoint (ID_FreeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds) VALUES ("
                                            + freeDive.mnID + ","
                                            + spp.mnSequence + "," + (spp.mnDepth / 10f).ToString().Replace(",", ".") + "," + spp.mnTemperature.ToString().Replace(",", ".") + ","
                                            + "0,"
                                            + totSecPrec
                                            + ")$$$");
                    }
					// Depth is stored divided by ten, so a raw 125 becomes 12.5. Commas are
					// replaced because ToString follows the current culture, which may use a comma
					// as the decimal separator. Each statement ends with "$$$" inside the single
					// batch string.
					sqlInsert.Append("INSERT INTO FreeProfilePoint (ID_FreeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds) VALUES ("
                                            + freeDive.mnID + ","
                                            + spp.mnSequence + "," + (spp.mnDepth / 10f).ToString().Replace(",", ".") + "," + spp.mnTemperature.ToString().Replace(",", ".") + ","
											+ spp.mnTimeTicks + ","
											+ totSec
											+ ")$$$");
					yield return null; // Effettuo questa operazione a frame differenti per evitare ANR.
                    // Updated only after the row is appended, so the next point's extra row uses
                    // this point's total.
                    totSecPrec = totSec;
				}
				// Any failure while saving the total duration is swallowed and the profile insert
				// still runs.
				try
				{
					freeDive.mnTotalElapsedSeconds = (int)totSec;
					freeDive.Save();
				} catch (Exception) {}
				// The finally closes the connection even when the batch insert throws.
				Globals.Db.Open();
				try
				{
					Globals.Db.ExecuteNonQuery(sqlInsert.ToString());
				}
				finally
				{
					Globals.Db.Close();
				}
				result = true;
				if(Globals.isDebug) Debug.Log("Salvataggio log Free ID " + id + " completato con successo.");
			}
			// Yields true only after the header and the batch insert are both stored; a failed
			// download yields false.
			yield return result;
		}
	}
	/// <summary>
	/// Fills a FreeDive from the raw header. The start date is written as a "dd/MM/yyyy HH:mm:ss"
	/// string, the diver and site ids and air temperature are set to 0, and the diver name is
	/// looked up by the connected device's serial number.
	/// </summary>
	private FreeDive FreeHeaderRawToFreeDive(FreeHeaderRaw1 freeHeaderRaw)
	{
		return new FreeDive (Globals.Db)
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
	/// Downloads the gauge dive async.
	/// </summary>
	/// <returns>The gauge dive async.</returns>
	/// <param name="id">Logbook id.</param>
	public override IEnumerator DownloadGaugeDiveAsync(int id)
	{
		// Same flow as DownloadFreeDiveAsync, but without the extra zero-depth rows.
		IrdaResult<GaugeLogbookRaw> log = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
		bool result = false;
		CoRoutine.Catch = delegate(Exception e)
		{
			return e;
		};

		// Download del logbook
		if(Globals.isDebug) Debug.Log("Inizio download log Gauge ID: " + id);
		yield return DownloadGaugeLogbook((ushort)id);
		// Only a timeout is rethrown; any other exception falls through to the final yield with
		// result still false.
		if (CoRoutine.ReturnVal is Exception)
		{
			Exception e = ((Exception)CoRoutine.ReturnVal);
			if (e.Message == "TimeoutException")
			{
				if(Globals.isDebug) Debug.LogError("Timeout DownloadGaugeDiveAsync.");
				throw new Exception("TimeoutException");
			}
		}
		else
		{
			if(Globals.isDebug) Debug.Log("Download log Gauge ID " + id + " completato con successo, Inizio salvataggio su DB");
			log = (IrdaResult<GaugeLogbookRaw>)CoRoutine.ReturnVal;
			if (!log.Result)
			{
				if(Globals.isDebug) Debug.LogError("Errore durante il download log Gauge ID: " + id);
			}
			else
			{
				// Saved first so the inserts can use gaugeDive.mnID.
				GaugeDive gaugeDive = GaugeHeaderRawToGaugeDive((log.Data.Header as GaugeHeaderRaw1));
				gaugeDive.Save();
				ICollection<GaugeProfilePoint> profile = FrameRawToGaugeProfilePoints(log.Data.Frames);
				StringBuilder sqlInsert = new StringBuilder();
				double totSec = 0;
				foreach (var spp in profile)
				{
					// Running total of durations; for example, points of 4 s and 6 s are stored
					// with ElapsedSeconds 4 and 10.
					totSec += spp.Time.TotalSeconds;
					sqlInsert.Append("INSERT INTO GaugeProfilePoint (ID_GaugeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds) VALUES ("
                                     + gaugeDive.mnID + ","
                                     + spp.mnSequence + "," + (spp.mnDepth / 10f).ToString().Replace(",", ".") + "," + spp.mnTemperature.ToString().Replace(",", ".") + ","
					                 + spp.mnTimeTicks + ","
					                 + totSec
					                 + ")$$$");
					yield return null; // Effettuo questa operazione a frame differenti per evitare ANR.
				}
				try
				{
					gaugeDive.mnTotalElapsedSeconds = (int)totSec;
					gaugeDive.Save();
				} catch (Exception) {}
				Globals.Db.Open();
				try
				{
					Globals.Db.ExecuteNonQuery(sqlInsert.ToString());
				}
				finally
				{
					Globals.Db.Close();
				}
				result = true;
				if(Globals.isDebug) Debug.Log("Salvataggio log Gauge ID " + id + " completato con successo.");
			}
		}
		// Placed outside the branches, so it yields false for a failed download or a non-timeout
		// exception as well as true after a save.
		yield return result;
	}
	/// <summary>
	/// Same mapping as the Free converter, except that no air temperature is assigned.
	/// </summary>
	private GaugeDive GaugeHeaderRawToGaugeDive(GaugeHeaderRaw1 gaugeHeaderRaw)
	{
		return new GaugeDive (Globals.Db)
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
	/// Downloads the scuba dive async.
	/// </summary>
	/// <returns>The scuba dive async.</returns>
	/// <param name="id">Logbook id.</param>
	public override IEnumerator DownloadScubaDiveAsync(int id)
	{
		// Same flow as the Gauge dive download, adding the gas in use to each profile row.
		IrdaResult<ScubaLogbookRaw> log = new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);
		bool result = false;
		CoRoutine.Catch = delegate (Exception e)
		{
			return e;
		};

		// Download del logbook
		if(Globals.isDebug) Debug.Log("Inizio download log Scuba ID: " + id);
		yield return DownloadScubaLogbook((ushort)id);
		// Only a timeout is rethrown; any other exception leaves this method without a yielded
		// value.
		if (CoRoutine.ReturnVal is Exception)
		{
			Exception e = ((Exception)CoRoutine.ReturnVal);
			if (e.Message == "TimeoutException")
			{
				Debug.LogError("Timeout DownloadScubaDiveAsync.");
				throw new Exception("TimeoutException");
			}
		}
		else
		{
			if(Globals.isDebug) Debug.Log("Download log Scuba ID " + id + " completato con successo, Inizio salvataggio su DB");
			log = (IrdaResult<ScubaLogbookRaw>)CoRoutine.ReturnVal;
			if (!log.Result)
			{
				if(Globals.isDebug) Debug.LogError("Errore durante il download log Scuba ID: " + id);
			}
			else
			{
				// Saved before the loop because each INSERT embeds scubaDive.mnID.
				ScubaDive scubaDive = ScubaHeaderRawToScubaDive(log.Data.Header as ScubaHeaderRaw1);
				scubaDive.Save();
				ICollection<ScubaProfilePoint> profile = FrameRawToScubaProfilePoints(log.Data.Frames);
				StringBuilder sqlInsert = new StringBuilder();
				double totSec = 0;
				foreach (var spp in profile)
				{
					totSec += spp.Time.TotalSeconds;
					// Same conversions as the other profiles: depth divided by ten, culture commas
					// replaced, and a running ElapsedSeconds total.
					sqlInsert.Append("INSERT INTO ScubaProfilePoint (ID_ScubaDive, Sequence, Depth, Temperature, TimeTicks, GasInUse, ElapsedSeconds) VALUES ("
                                     + scubaDive.mnID + ","
                                     + spp.mnSequence + "," + (spp.mnDepth / 10f).ToString().Replace(",", ".") + "," + spp.mnTemperature.ToString().Replace(",", ".") + ","
					                 + spp.mnTimeTicks + ","
					                 + spp.mnGasInUse + ","
					                 + totSec
					                 + ")$$$");
					yield return null; // Effettuo questa operazione a frame differenti per evitare ANR.
				}
				try
				{
					scubaDive.mnTotalElapsedSeconds = (int)totSec;
					scubaDive.Save();
				} catch (Exception) {}
				Globals.Db.Open();
				try
				{
					Globals.Db.ExecuteNonQuery(sqlInsert.ToString());
				}
				finally
				{
					Globals.Db.Close();
				}
				result = true;
				if(Globals.isDebug) Debug.Log("Salvataggio log Scuba ID " + id + " completato con successo.");
			}
			// Yields true only when the header and profile were both stored.
			yield return result;
		}
	}
	/// <summary>
	/// Unlike the other converters, this one also carries the decompression state over from the
	/// header: tissue loads, CNS, RGBM values and the gas mixes.
	/// </summary>
	private ScubaDive ScubaHeaderRawToScubaDive(ScubaHeaderRaw1 scubaHeaderRaw)
	{
		ScubaDive sDive = new ScubaDive(Globals.Db);

		sDive.mnProgressiveNumber = scubaHeaderRaw.Id;
		// Mode 0 maps to Nitrox; every other mode value maps to Air.
		sDive.mnDiveType = scubaHeaderRaw.Mode == 0 ? (int)DiveTypes.Nitrox : (int)DiveTypes.Air;
		sDive.msDiveStart = scubaHeaderRaw.DateStart.ToString("dd/MM/yyyy HH:mm:ss");
		sDive.DiveLenght = scubaHeaderRaw.DiveTime;
		sDive.mnLvlAltitudine = scubaHeaderRaw.Altitude;
		sDive.mnLvlSafetyFactor = scubaHeaderRaw.SafetyFactor;
		sDive.mnDeepStopEnabled = scubaHeaderRaw.DeepStopEnable ? 1 : 0;
		sDive.msID_Device = Globals.ConnectedDevice.msserial_number;
		sDive.mnID_Subacqueo = 0;
		sDive.msNomeSub = Device.GetSubByDeviceSN(Globals.Db, Globals.ConnectedDevice.msserial_number);
		sDive.mnID_Sito = 0;
		
		sDive.mnCNSStart = scubaHeaderRaw.CnsStart;
		sDive.mnRgbm_Enne = scubaHeaderRaw.RgbnEnne;
		sDive.mnPMaxPrecedente = scubaHeaderRaw.RgbnPMaxLastDive;
		// A surface time of zero ticks is stored as 24 hours.
		sDive.SurfaceTime = scubaHeaderRaw.SurfaceTime.Ticks == 0
                            ? new TimeSpan(24, 0, 0)
                            : scubaHeaderRaw.SurfaceTime;

		// Raw tissue values are divided by 2^14 = 16384, so a raw 8192 becomes 0.5.
		double divTissue = System.Math.Pow(2, 14);
		List<double> pTissueStart = new List<double>();
		pTissueStart.Add(scubaHeaderRaw.Tissue1 / divTissue);
		pTissueStart.Add(scubaHeaderRaw.Tissue2 / divTissue);
		pTissueStart.Add(scubaHeaderRaw.Tissue3 / divTissue);
		pTissueStart.Add(scubaHeaderRaw.Tissue4 / divTissue);
		pTissueStart.Add(scubaHeaderRaw.Tissue5 / divTissue);
		pTissueStart.Add(scubaHeaderRaw.Tissue6 / divTissue);
		pTissueStart.Add(scubaHeaderRaw.Tissue7 / divTissue);
		pTissueStart.Add(scubaHeaderRaw.Tissue8 / divTissue);
		pTissueStart.Add(scubaHeaderRaw.Tissue9 / divTissue);
		sDive.PTissueStart = pTissueStart.ToArray();
		
		// The third mix slot is always filled with 0; only two gases come from the header.
		sDive.MixPercOssigeno = new int[] {
            scubaHeaderRaw.Gas1O2Perc,
            scubaHeaderRaw.Gas2O2Perc
            ,0
        };
		// PPO2 limits are stored in tenths, so a raw 14 becomes 1.4.
		sDive.MixPPO2Max = new float[] {
            scubaHeaderRaw.Gas1PPO2Max / 10f,
            scubaHeaderRaw.Gas2PPO2Max / 10f
            ,0
        };

        // Boolean header flags are stored as integers, 1 for true and 0 for false.
        sDive.mnStopMode = scubaHeaderRaw.StopMode == true ? 1 : 0;
        sDive.mnDecoStopViolation = scubaHeaderRaw.DecoStopViolation == true ? 1 : 0;
        sDive.mnDecoStopTempViolation = scubaHeaderRaw.DecoStopTempViolation == true ? 1 : 0;
        sDive.mnStartSpeedFactorAlarmStatus = scubaHeaderRaw.StartSpeedFactorAlarmStatus == true ? 1 : 0;


        return sDive;
    }
	#endregion Donwload Dive
}
