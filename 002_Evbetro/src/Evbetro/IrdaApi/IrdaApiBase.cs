/*
 * Talks to a device that records dives over a serial port. Short requests and replies travel as
 * MinProtocol frames, and bulk logbook data arrives by XModem using PacketType.PacketLen512. The
 * public routines are Unity-style IEnumerator coroutines driven through the CoRoutinePro held in
 * CoRoutine. Each one checks the port and the commandRun busy flag, sends one command through
 * sendMinProtCommand, reads the reply that onMinProtReceive left in shared fields, and yields an
 * IrdaResult. Errors come back as an exception in CoRoutine.ReturnVal, which the caller inspects
 * after every nested yield. ReadLogHeaders identifies the device and picks the unsaved dive
 * headers, then ReadLog downloads those dives through overridable routines whose frames
 * framesExtrator and the FrameRawTo helpers turn into profile points.
 */
using Evbetro.Data;
using Evbetro.IrdaApi.Data;
using Evbetro.IrdaApi.Extension;
using Evbetro.IrdaApi.Interface;
using Evbetro.IrdaApi.MinProt;
using Evbetro.IrdaApi.XModem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Timers;
using UnityEngine;
using UnityEngine.UI;

namespace Evbetro.IrdaApi
{
    /// <summary>
    /// Base class holding the transport, reply handling and frame decoding for derived classes; the
    /// three Download...Logbook and three Download...DiveAsync routines are virtual and empty here.
    /// Only one exchange can be in flight, because all routines share the reply fields and the
    /// single timer.
    /// </summary>
    public class IrdaApiBase
    {
        // Comandi MinProtocol
        protected const int TEST_CONNECTION = 0x00;
        /// <summary>
        /// Command codes sent as the MinProtocol command byte. In the routines below, a reply whose
        /// command byte equals RD_HEADER_LOGBOOK (0x21) is taken as the acknowledgement, whatever
        /// command was sent, and any other command byte takes the NACK branch.
        /// </summary>
        protected const int RD_FW_VERSION = 0x01;
        protected const int RD_HARDWARE_VERSION = 0x02;
        protected const int WR_HARDWARE_VERSION = 0x03;
        protected const int WR_EVBETRO_SN = 0x04;
        protected const int RD_EVBETRO_SN = 0x05;
        protected const int WR_ACS_SN = 0x06;
        protected const int RD_ACS_SN = 0x07;
        protected const int RESET_BATTERY_CHANGE = 0x08;
        protected const int RD_BATTERY_CHANGE = 0x09;
        protected const int WR_TIMECALIB_VALUE = 0x0A;
        protected const int RD_TIMECALIB_VALUE = 0x0B;
        protected const int WR_MEMORY = 0x0C;
        protected const int RD_PRESSURE = 0x0D;
        protected const int RD_TEMPERATURE = 0x0E;
        protected const int RD_AUTOZERO = 0x0F;
        protected const int WR_UM_SYSTEM = 0x10;
        protected const int RD_UM_SYSTEM = 0x11;
        protected const int RD_SYSTEM_TIME = 0x12;
        protected const int WR_SYSTEM_TIME = 0x13;
        protected const int WR_TIME_FORMAT = 0x14;
        protected const int RD_TIME_FORMAT = 0x15;
        protected const int RD_VBATTERY_RAW = 0x16;
        protected const int RD_HIST_MAXDEPTH = 0x17;
        protected const int RD_HIST_DIVETIME = 0x18;
        protected const int RESET_ALGO = 0x19;
        protected const int GO_TO_SLEEP_MODE = 0x1A;
        protected const int REBOOT_DEVICE = 0x1B;
        protected const int START_BOOTLOADER = 0x1C;
        protected const int EXIT_PCLINK = 0x1D;
        protected const int SOFT_FACTORY_RESET = 0x1E;
        protected const int HARD_FACTORY_RESET = 0x1F;
        protected const int RD_MEMORY = 0x20;
        protected const int RD_HEADER_LOGBOOK = 0x21;
        protected const int RD_LOGBOOK = 0x22;
        protected const int RD_MODEL = 0x26;
        /// <summary>
        /// Wait limits in milliseconds, written to timeOutTimer.Interval: 2000 ms for a MinProtocol
        /// reply and 5000 ms for an XModem transfer, the latter also reapplied after each received
        /// XModem packet.
        /// </summary>
        protected const int TIMEOUT_MIN_PROT = 2000;
        protected const int TIMEOUT_XMODEM = 5000;

        /// <summary>
        /// Shared serial wrapper taken from UnitySerialPort.Instance. Its SerialPort can be null;
        /// each command routine checks for that before sending and yields SerialPortNotSet instead
        /// of touching the port.
        /// </summary>
        protected UnitySerialPort unitySerialPort = UnitySerialPort.Instance;
        /// <summary>
        /// Kept in a field so onXModemReceiveEnd can read the data from the receiver that raised
        /// the event. receiveXModemData replaces it with a new instance on each call and disposes
        /// it when its using block ends.
        /// </summary>
        private XModemProtocol xModem512;
        /// <summary>
        /// The MinProtocol instance for the current command, created in sendMinProtCommand with
        /// onMinProtReceive as its reply callback and disposed when that call's using block ends.
        /// </summary>
        private MinProtocol minProt;
        /// <summary>
        /// Lock object used only by the commandRun property, which the coroutine sets and the
        /// receive callbacks clear.
        /// </summary>
        private object commandRunLock = new object();
        /// <summary>
        /// Set by onXModemErrorReceive and turned into a ReceiveErrorException by
        /// receiveXModemData. It is cleared at the start of each transfer, so an error from an
        /// earlier transfer does not fail the next one.
        /// </summary>
        private bool xModemReceiveError = false;
        /// <summary>
        /// Payload of the latest MinProtocol reply, stored by onMinProtReceive. The read routines
        /// index into it after an ACK, so a reply shorter than the bytes they read raises
        /// IndexOutOfRangeException at that point.
        /// </summary>
        private byte[] minProtPayloadReceive;
        /// <summary>
        /// Command byte of the latest reply. The routines compare it with RD_HEADER_LOGBOOK to
        /// choose between the ACK and NACK branches.
        /// </summary>
        protected byte minProtCommandReceive;
        /// <summary>
        /// Bytes of the last complete XModem transfer, copied in onXModemReceiveEnd.
        /// DownloadHeaderMini consumes it by replacing it with ever shorter lists as it cuts out
        /// records.
        /// </summary>
        protected List<byte> xModemDataReceive;
        /// <summary>
        /// Wait timer shared by MinProtocol and XModem exchanges. Its Interval, in milliseconds, is
        /// set before each Start, and it is stopped once each wait loop ends.
        /// </summary>
        public System.Timers.Timer timeOutTimer = new System.Timers.Timer();
        /// <summary>
        /// Filled by ReadLogHeaders from the bytes of the TEST_CONNECTION reply. They keep their
        /// previous value until that decoding has run once.
        /// </summary>
        public IrdaResult<uint> resultReadSN;
        public IrdaResult<byte> resultModel;
        public IrdaResult<int> resultReadFW;
        /// <summary>
        /// Cleared at the start of each MinProtocol command and checked after the wait loops in
        /// sendMinProtCommand and receiveXModemData. When it is true, those routines throw an
        /// exception whose message is TimeoutException.
        /// </summary>
        public bool timeoutError = false;

        /// <summary>
        /// Runner whose Catch handler and ReturnVal carry exceptions and results between nested
        /// coroutines. It must be assigned before any command routine runs, because they all write
        /// CoRoutine.Catch, and doing that through a null reference throws NullReferenceException.
        /// </summary>
        public CoRoutinePro CoRoutine;

        /// <summary>
        /// Does no setup. The serial wrapper comes from UnitySerialPort.Instance in a field
        /// initialiser, and CoRoutine is assigned from outside.
        /// </summary>
        public IrdaApiBase()
        {
        }

        private bool _commandRun;
        /// <summary>
        /// Busy flag for the single command slot. It is true from the moment a command starts until
        /// a receive callback clears it. Command routines that find it true yield CommunicationBusy
        /// instead of sending, and the wait loops poll it once per yield, so the lock keeps the
        /// read and the write consistent between the two sides.
        /// </summary>
        public bool commandRun
        {
            get
            {
                lock (commandRunLock)
                {
                    return _commandRun;
                }
            }
            set
            {
                lock (commandRunLock)
                {
                    _commandRun = value;
                }
            }
        }

        /// <summary>
        /// Sends a command with no payload. It installs a handler that logs and returns the
        /// exception, then delegates to the payload overload. If an exception is left in
        /// CoRoutine.ReturnVal, it throws a fresh TimeoutException, whatever the original message
        /// was.
        /// </summary>
        protected IEnumerator sendMinProtCommand(byte command, int timeoutMs)
        {
            // The handler logs and hands the exception back unchanged. The nested call below
            // installs its own handler in place of this one.
            CoRoutine.Catch = (e) =>
            {
                Debug.Log("eccezione in sendMinProtCommand 1");
                return e;
            };

            yield return sendMinProtCommand(command, null, timeoutMs);


            // Callers compare the exception message with the literal TimeoutException, so the text
            // thrown here has to match that string exactly.
            if (CoRoutine.ReturnVal is Exception)
                throw new Exception("TimeoutException");
        }

        /// <summary>
        /// Runs one MinProtocol request and waits for its reply. A new MinProtocol is built on the
        /// port with onMinProtReceive as its callback. The routine then yields until commandRun is
        /// cleared, stops the timer, and throws TimeoutException if timeoutError is set. On success
        /// the reply is in minProtCommandReceive and minProtPayloadReceive for the caller to read.
        /// </summary>
        protected IEnumerator sendMinProtCommand(byte command, IEnumerable<byte> payload, int timeoutMs)
        {
            if (Globals.isDebug)
                Debug.Log("sendMinProtCommand --- serial port " + unitySerialPort.SerialPort.IsOpen + " command run " + commandRun);

            // Replaces whatever Catch handler the caller set. The calling routine reads the
            // outcome afterwards from CoRoutine.ReturnVal.
            CoRoutine.Catch = e =>
            {
                Debug.LogError("eccezione in sendMinProtCommand 2");
                return e;
            };

            // The using block disposes this MinProtocol when the routine completes or throws, so
            // each command owns its own instance and its callback registration.
            using (minProt = new MinProtocol(unitySerialPort.SerialPort, onMinProtReceive))
            {
                // The flag is raised before Send. A reply that arrives straight away clears it in
                // its callback, and raising the flag after sending could overwrite that, leaving
                // the loop below waiting for a reply that had already come.
                commandRun = true;
                timeoutError = false;
                // timeoutError is reset so a timeout from an earlier command cannot fail this one.
                // Interval is set before Start so the new limit applies to this wait.
                timeOutTimer.Interval = timeoutMs;

                // A null payload selects the command-only frame constructor. An empty array still
                // goes through the payload constructor.
                if (payload != null)
                    minProt.Send(new MinProtCommand(command, payload.ToArray()));
                else
                    minProt.Send(new MinProtCommand(command));

                timeOutTimer.Start();

                // The loop ends only when commandRun becomes false. Each pass yields once, letting
                // the runner continue other work between checks.
                while (commandRun)
                {
                    yield return null;
                }
                // The timer is stopped once the wait is over, and timeoutError is checked only
                // after that, so a timeout is reported once commandRun has also been cleared.
                timeOutTimer.Stop();

                if (timeoutError)
                {
                    if (Globals.isDebug)
                        Debug.LogError("Timeout sendMinProtCommand");
                    throw new Exception("TimeoutException");
                }

                if (Globals.isDebug)
                    Debug.Log("Risposta ricevuta correttamente");
            }
        }

        /// <summary>
        /// Reply callback given to MinProtocol. It stores the reply command and payload before
        /// clearing commandRun. That order matters: clearing the flag releases the waiting
        /// coroutine, which reads these two fields right away.
        /// </summary>
        private void onMinProtReceive(object sender, CommandReceiveEventArg e)
        {
            if (Globals.isDebug)
                Debug.Log("onMinProtReceive sollevato");

            minProtCommandReceive = e.FrameCommand.Command;
            minProtPayloadReceive = e.FrameCommand.Payload;

            commandRun = false;
        }

        /// <summary>
        /// Receives one XModem transfer on the serial port and waits for it to finish. It
        /// subscribes the end, error and per-packet handlers, starts the receiver, then yields
        /// until onXModemReceiveEnd or onXModemErrorReceive clears commandRun. Afterwards it throws
        /// TimeoutException if timeoutError is set, or else ReceiveErrorException if the error
        /// handler ran. On success the data is in xModemDataReceive.
        /// </summary>
        protected IEnumerator receiveXModemData(int timeoutMs)
        {
            CoRoutine.Catch = e =>
            {
                return e;
            };

            using (xModem512 =
                new XModemProtocol(
                    unitySerialPort.SerialPort,
                    PacketType.PacketLen512))
            {
                // Raised before Receive, as in sendMinProtCommand, so an early end or error event
                // clearing the flag is not overwritten.
                commandRun = true;
                xModemReceiveError = false;

                // All three handlers are attached before Receive is called, so no event raised by
                // the transfer is missed.
                xModem512.ReceiveEnd += onXModemReceiveEnd;
                xModem512.ErrorReceive += onXModemErrorReceive;
                xModem512.ReceivePacket += onXModemPacketReceive;
                xModem512.Receive();

                // The timer starts only after Receive. onXModemPacketReceive later restarts it
                // with TIMEOUT_XMODEM on each packet.
                timeOutTimer.Interval = timeoutMs;
                timeOutTimer.Start();

                while (commandRun)
                {
                    yield return null;
                }

                timeOutTimer.Stop();

                // The timeout is tested before the receive error, so if both flags are set the
                // caller sees TimeoutException.
                if (timeoutError)
                {
                    if (Globals.isDebug)
                        Debug.Log("receiveXModemData TimeoutException");

                    throw new Exception("TimeoutException");

                }

                if (xModemReceiveError)
                {
                    if (Globals.isDebug)
                        Debug.Log("receiveXModemData ReceiveErrorException");

                    throw new Exception("ReceiveErrorException");
                }
            }
        }

        /// <summary>
        /// End-of-transfer handler. DeStuffingResult is called on the receiver before its
        /// DataReceived is copied, and only then is commandRun cleared, so the waiting coroutine
        /// finds the list ready. ToList builds a new list, which stays usable after the receiver is
        /// disposed at the end of receiveXModemData.
        /// </summary>
        private void onXModemReceiveEnd(object sender, EventArgs e)
        {
            if (Globals.isDebug)
                Debug.Log("onXModemReceiveEnd");

            xModem512.DeStuffingResult();
            xModemDataReceive = xModem512.DataReceived.ToList();

            commandRun = false;
        }

        /// <summary>
        /// Error handler. It marks the transfer as failed and releases the wait; xModemDataReceive
        /// keeps whatever it held before.
        /// </summary>
        private void onXModemErrorReceive(object sender, EventArgs e)
        {
            if (Globals.isDebug)
                Debug.Log("onXModemErrorReceive");

            xModemReceiveError = true;

            commandRun = false;
        }

        /// <summary>
        /// Per-packet handler. Stopping, setting Interval and starting again restarts the
        /// countdown, so the interval is measured from the latest packet rather than from the start
        /// of the transfer.
        /// </summary>
        private void onXModemPacketReceive(object sender, EventArgs e)
        {
            if (Globals.isDebug)
                Debug.Log("onXModemPacketReceive");

            timeOutTimer.Stop();
            timeOutTimer.Interval = TIMEOUT_XMODEM;
            timeOutTimer.Start();

        }

        /// <summary>
        /// Cuts a byte buffer into 16-bit raw frames and builds the typed frame for each one. The
        /// two low bits of each value select the type, and a value not matching one of the four
        /// cases throws FrameFormatException, as does an odd buffer length. For example, 6 bytes
        /// give 3 frames, 5 bytes throw before any frame is read, and an empty buffer returns an
        /// empty list.
        /// </summary>
        public IEnumerable<IFrameRaw> framesExtrator(IEnumerable<byte> buffer)
        {
            var listFrame = new List<IFrameRaw>();

            // The length is checked up front, so an odd buffer fails before any frame is built
            // rather than after the last full pair.
            if (buffer.Count() % 2 == 1)
                throw new FrameFormatException();

            for (int i = 0, count = buffer.Count() / 2; i < count; i++)
            {
                // Each pass reads a ushort from the start of the current buffer, which the Skip
                // below then shortens by the two bytes just used.
                var frame = buffer.LEndTo<ushort>();
                // Masking with 0x0003 keeps only the two lowest bits, so the type value is 0 to 3.
                // The whole 16-bit value, type bits included, is passed to the frame constructor.
                switch ((FrameRawType)(frame & 0x0003))
                {
                    case FrameRawType.ScubaDepthFrame:
                        listFrame.Add(new ScubaDepthFrame(frame));
                        break;
                    case FrameRawType.FreeDepthFrame:
                        listFrame.Add(new FreeDepthFrame(frame));
                        break;
                    case FrameRawType.FreeSurfaceFrame:
                        listFrame.Add(new FreeSurfaceFrame(frame));
                        break;
                    case FrameRawType.TemperatureFrame:
                        listFrame.Add(new TemperatureFrame(frame));
                        break;
                    default:
                        throw new FrameFormatException();
                }


                // ToList materialises the remainder, so buffer does not become a growing chain of
                // deferred Skip calls over the original sequence that Count and LEndTo would have
                // to walk again.
                buffer = buffer.Skip(2).ToList();
            }

            return listFrame;
        }

        /// <summary>
        /// Sends TEST_CONNECTION and yields an IrdaResult&lt;bool&gt;. It gives true on ACK and
        /// GenericError on any other reply command. It yields SerialPortNotSet or CommunicationBusy
        /// before sending, and throws TimeoutException on a timeout instead of yielding a result.
        /// </summary>
        public IEnumerator TestComunication()
        {
            var result = new IrdaResult<bool>(false);

            if (Globals.isDebug)
            {
                Debug.Log("testComunication --- serial port: " + unitySerialPort.SerialPort.IsOpen + " - command run: " + commandRun);
            }

            CoRoutine.Catch = e =>
            {
                return e;
            };

            // Controllo se dispositivo seriale è assegnato
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    Debug.Log("Errore: Nessuna porta seriale aperta");

                // Early exits yield an error result and end the routine without sending anything
                // or changing commandRun.
                yield return new IrdaResult<bool>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }

            // Controllo se precendente comando ha terminato
            if (commandRun)
            {
                if (Globals.isDebug)
                    Debug.Log("Errore: precedente comando ancora in esecuzione");

                // A running command is not interrupted. This call gives up with CommunicationBusy
                // and leaves the pending exchange and its reply fields alone.
                yield return new IrdaResult<bool>(ErrorCodeType.CommunicationBusy);
                yield break;
            }

            yield return sendMinProtCommand(TEST_CONNECTION, TIMEOUT_MIN_PROT);

            // Cattura timeout eccezione
            if (CoRoutine.ReturnVal is Exception)
            {
                Exception e = (Exception)CoRoutine.ReturnVal;

                if (e.Message == "TimeoutException")
                {
                    if (Globals.isDebug)
                        Debug.Log("Timeout comunicazione con il target.");
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                // The reply command stored by onMinProtReceive decides the outcome.
                // RD_HEADER_LOGBOOK counts as ACK, and any other byte gives GenericError.
                if (minProtCommandReceive == RD_HEADER_LOGBOOK)
                {
                    if (Globals.isDebug)
                        Debug.Log("ACK ricevuto");

                    result = new IrdaResult<bool>(true);
                }
                else
                {
                    if (Globals.isDebug)
                        Debug.Log("NACK ricevuto ");

                    result = new IrdaResult<bool>(ErrorCodeType.GenericError);
                }

                yield return result;
            }
        }

        /// <summary>
        /// Same exchange as TestComunication, but on ACK it yields the reply payload itself.
        /// ReadLogHeaders decodes the serial number from bytes 0 to 3, the model from byte 4 and
        /// the firmware from bytes 5 and 6 of this payload.
        /// </summary>
        public IEnumerator TestComunication2()
        {

            var result = new IrdaResult<IEnumerable<byte>>(false);

            if (Globals.isDebug)
            {
                Debug.Log("testComunication --- serial port: " + unitySerialPort.SerialPort.IsOpen + " - command run: " + commandRun);
            }

            CoRoutine.Catch = e =>
            {
                return e;
            };

            // Controllo se dispositivo seriale è assegnato
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    Debug.Log("Errore: Nessuna porta seriale aperta");

                yield return new IrdaResult<IEnumerable<byte>>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }

            // Controllo se precendente comando ha terminato
            if (commandRun)
            {
                if (Globals.isDebug)
                    Debug.Log("Errore: precedente comando ancora in esecuzione");

                yield return new IrdaResult<IEnumerable<byte>>(ErrorCodeType.CommunicationBusy);
                yield break;
            }

            yield return sendMinProtCommand(TEST_CONNECTION, TIMEOUT_MIN_PROT);

            // Cattura timeout eccezione
            if (CoRoutine.ReturnVal is Exception)
            {
                Exception e = (Exception)CoRoutine.ReturnVal;

                if (e.Message == "TimeoutException")
                {
                    if (Globals.isDebug)
                        Debug.Log("Timeout comunicazione con il target.");
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                // Riceve frame, estrae comando, controlla ACK; NACK o altro
                if (minProtCommandReceive == RD_HEADER_LOGBOOK)
                {
                    if (Globals.isDebug)
                        Debug.Log("ACK ricevuto");

                    // The stored payload array is passed on as it is, without copying.
                    result = new IrdaResult<IEnumerable<byte>>(minProtPayloadReceive);
                }
                else
                {
                    if (Globals.isDebug)
                        Debug.Log("NACK ricevuto ");

                    result = new IrdaResult<IEnumerable<byte>>(ErrorCodeType.GenericError);
                }

                yield return result;
            }
        }

        /// <summary>
        /// Fetches the logbook header table. After the checks for a found device, a set port and no
        /// running command, it sends RD_HEADER_LOGBOOK and, on ACK, receives the table by XModem.
        /// The bytes are cut into HeaderMiniRaw records, and records with Id 0 are dropped. It
        /// yields the list, or GenericError when the device is lost, on NACK or when no data
        /// arrived; timeouts and receive errors are thrown.
        /// </summary>
        public IEnumerator DownloadHeaderMini()
        {
            // Imposta un risultato di default
            var result = new IrdaResult<IEnumerable<HeaderMiniRaw>>(ErrorCodeType.GenericError);

            // Gestione eccezioni
            CoRoutine.Catch = (e) =>
            {
                return e;
            };

            //Controllo se dispositivo non trovato
            if (!Globals.DeviceFound)
            {
                // Unlike the single-reply routines, this one also requires Globals.DeviceFound. A
                // lost device yields GenericError before the port is checked.
                if (Globals.isDebug)
                    Debug.LogError("Errore: Device lost.");

                yield return new IrdaResult<IEnumerable<HeaderMiniRaw>>(ErrorCodeType.GenericError);

                yield break;
            }

            //Controllo se esiste la porta seriale
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    Debug.LogError("Errore: SerialPort = Null");

                yield return new IrdaResult<IEnumerable<HeaderMiniRaw>>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }

            //Controllo se precedente comando ha terminato
            if (commandRun)
            {
                if (Globals.isDebug)
                    Debug.LogError("Errore: precedente comando ancora in esecuzione");

                yield return new IrdaResult<IEnumerable<HeaderMiniRaw>>(ErrorCodeType.CommunicationBusy);
                yield break;
            }

            // Invia comando MinProtocol, inizio transazione XModem 
            yield return sendMinProtCommand(RD_HEADER_LOGBOOK, TIMEOUT_MIN_PROT);

            // Cattura timeout eccezione
            if (CoRoutine.ReturnVal is Exception)
            {
                Exception e = (Exception)CoRoutine.ReturnVal;

                if (e.Message == "TimeoutException")
                {
                    if (Globals.isDebug)
                        Debug.LogError("Timeout downloadHeaderMini.");
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                // Riceve frame, estrae comando, controlla ACK; NACK o altro
                if (minProtCommandReceive == RD_HEADER_LOGBOOK)
                {
                    // Comando ACK ricevuto, inizia ricezione dati XModem
                    if (Globals.isDebug)
                        Debug.Log("ACK ricevuto");

                    // Inizio recezione header completa, se ottiene risposta completa decodifica, 
                    // altrimenti esce con errore
                    yield return receiveXModemData(TIMEOUT_XMODEM);

                    // Cattura timeout eccezione
                    if (CoRoutine.ReturnVal is Exception)
                    {
                        // The message text separates a timeout from a transfer error. Each is
                        // rethrown under its own name, and ReadLogHeaders picks it up from
                        // CoRoutine.ReturnVal.
                        Exception e = (Exception)CoRoutine.ReturnVal;
                        if (e.Message == "TimeoutException")
                        {
                            Debug.LogError("Timeout downloadHeaderMini, receiveXModemData.");
                            result = new IrdaResult<IEnumerable<HeaderMiniRaw>>(ErrorCodeType.TimeoutComunication);
                            throw new Exception("TimeoutException");
                        }
                        else if (e.Message == "ReceiveErrorException")
                        {
                            Debug.LogError("Errore di ricezione downloadHeaderMini, receiveXModemData.");
                            result = new IrdaResult<IEnumerable<HeaderMiniRaw>>(ErrorCodeType.GenericError);
                            throw new Exception("ReceiveErrorException");
                        }
                    }
                    else
                    {
                        if (Globals.isDebug)
                            Debug.Log("xModemDataReceive.Count " + xModemDataReceive.Count);

                        // Dati ricevuti correttamente, li estrae e li scompatta in una lista di Headers
                        if (xModemDataReceive.Count > 0)
                        {
                            List<HeaderMiniRaw> listHeadersRaw = new List<HeaderMiniRaw>();

                            // The record length is HEADER_MIN_RAW_DIMENSION, or 23 bytes.
                            // For example, 50 bytes give 2 headers, and the 4 trailing bytes are
                            // ignored.
                            for (int i = 0, count = xModemDataReceive.Count() / HeaderMiniRaw.HEADER_MIN_RAW_DIMENSION; i < count; i++)
                            {
                                // Take reads the bytes of the next record, then the list is
                                // rebuilt without them, so each pass starts at the following
                                // record.
                                listHeadersRaw.Add(new HeaderMiniRaw(xModemDataReceive.Take(HeaderMiniRaw.HEADER_MIN_RAW_DIMENSION)));
                                xModemDataReceive = xModemDataReceive.Skip(HeaderMiniRaw.HEADER_MIN_RAW_DIMENSION).ToList();
                            }

                            // For example, from three records with Ids 5, 0 and 6 the yielded list
                            // holds Ids 5 and 6, in that order.
                            listHeadersRaw = listHeadersRaw.Where(h => h.Id != 0).ToList();

                            result = new IrdaResult<IEnumerable<HeaderMiniRaw>>(listHeadersRaw);

                        }
                        else
                        {
                            // A transfer that ended with no bytes yields GenericError rather than
                            // an empty list.
                            result = new IrdaResult<IEnumerable<HeaderMiniRaw>>(ErrorCodeType.GenericError);
                        }
                    }
                }
                else
                {
                    if (Globals.isDebug)
                        Debug.Log("NACK ricevuto ");

                    result = new IrdaResult<IEnumerable<HeaderMiniRaw>>(ErrorCodeType.GenericError);
                }

                yield return result;
            }
        }

        /// <summary>
        /// Sends RD_MODEL and, on ACK, yields the first payload byte as the model. A NACK gives
        /// GenericError, and a timeout is thrown.
        /// </summary>
        public IEnumerator ReadModelEvbetro()
        {
            var result = new IrdaResult<byte>(ErrorCodeType.GenericError);

            // Gestione eccezioni
            CoRoutine.Catch = e =>
            {
                return e;
            };

            // Controllo se dispositivo seriale è assegnato
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    Debug.Log("creata altra porta seriale");

                yield return new IrdaResult<uint>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }

            // Controllo se precendente comando ha terminato
            if (commandRun)
            {
                yield return new IrdaResult<uint>(ErrorCodeType.CommunicationBusy);
                yield break;
            }

            yield return sendMinProtCommand(RD_MODEL, TIMEOUT_MIN_PROT);

            // Cattura timeout eccezione
            if (CoRoutine.ReturnVal is Exception)
            {
                Exception e = (Exception)CoRoutine.ReturnVal;

                if (e.Message == "TimeoutException")
                {
                    if (Globals.isDebug)
                        Debug.Log("Timeout comunicazione con il target.");
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                // Riceve frame, estrae comando, controlla ACK; NACK o altro
                if (minProtCommandReceive == RD_HEADER_LOGBOOK)
                {
                    if (Globals.isDebug)
                        Debug.Log("ACK ricevuto");

                    // Only byte 0 is read. An empty payload raises IndexOutOfRangeException here.
                    byte model = minProtPayloadReceive[0];

                    result = new IrdaResult<byte>(model);
                }
                else
                {
                    if (Globals.isDebug)
                        Debug.Log("NACK ricevuto ");

                    result = new IrdaResult<byte>(ErrorCodeType.GenericError);
                }

                yield return result;
            }
        }

        /// <summary>
        /// Sends RD_EVBETRO_SN and, on ACK, builds the serial number from the first four payload
        /// bytes. A NACK gives GenericError, and a timeout is thrown.
        /// </summary>
        public IEnumerator ReadSNEvbetro()
        {
            var result = new IrdaResult<uint>(ErrorCodeType.GenericError);

            // Gestione eccezioni
            CoRoutine.Catch = e =>
            {
                return e;
            };

            // Controllo se dispositivo seriale è assegnato
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    Debug.Log("creata altra porta seriale");

                yield return new IrdaResult<uint>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }

            // Controllo se precendente comando ha terminato
            if (commandRun)
            {
                yield return new IrdaResult<uint>(ErrorCodeType.CommunicationBusy);
                yield break;
            }

            yield return sendMinProtCommand(RD_EVBETRO_SN, TIMEOUT_MIN_PROT);

            // Cattura timeout eccezione
            if (CoRoutine.ReturnVal is Exception)
            {
                Exception e = (Exception)CoRoutine.ReturnVal;

                if (e.Message == "TimeoutException")
                {
                    if (Globals.isDebug)
                        Debug.Log("Timeout comunicazione con il target.");
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                // Riceve frame, estrae comando, controlla ACK; NACK o altro
                if (minProtCommandReceive == RD_HEADER_LOGBOOK)
                {
                    if (Globals.isDebug)
                        Debug.Log("ACK ricevuto");

                    // Byte 0 is the least significant, so the payload 78 56 34 12 gives
                    // 0x12345678. Each byte is cast to uint before it is shifted, so byte 3
                    // shifted by 24 bits lands in an unsigned value.
                    uint sn = (uint)minProtPayloadReceive[3] << 24 | (uint)minProtPayloadReceive[2] << 16 | (uint)minProtPayloadReceive[1] << 8 | (uint)minProtPayloadReceive[0];

                    result = new IrdaResult<uint>(sn);
                }
                else
                {
                    if (Globals.isDebug)
                        Debug.Log("NACK ricevuto ");

                    result = new IrdaResult<uint>(ErrorCodeType.GenericError);
                }

                yield return result;
            }
        }

        /// <summary>
        /// Sends WR_EVBETRO_SN with the number as four bytes and yields true on ACK. A NACK gives
        /// GenericError, and a timeout is thrown.
        /// </summary>
        public IEnumerator WriteSNEvbetro(uint serialNumber)
        {
            var result = new IrdaResult<bool>(false);

            // 0x3F is not the ACK value 0x21, so the ACK test below passes only if a reply stores
            // 0x21 after this point.
            minProtCommandReceive = 0x3F;

            // Gestione eccezioni
            CoRoutine.Catch = e =>
            {
                return e;
            };

            // Controllo se dispositivo seriale è assegnato
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    Debug.Log("creata altra porta seriale");

                yield return new IrdaResult<bool>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }

            // Controllo se precendente comando ha terminato
            if (commandRun)
            {
                yield return new IrdaResult<bool>(ErrorCodeType.CommunicationBusy);
                yield break;
            }

            // Least significant byte first, which mirrors ReadSNEvbetro. 0x04030201 is sent as 01
            // 02 03 04.
            var payload = new byte[]
                {
                    (byte) (serialNumber & 0xFF),
                    (byte) ((serialNumber >> 8) & 0xFF),
                    (byte) ((serialNumber >> 16) & 0xFF),
                    (byte) ((serialNumber >> 24) & 0xFF)
                };

            yield return sendMinProtCommand(WR_EVBETRO_SN, payload, TIMEOUT_MIN_PROT);

            // Cattura timeout eccezione
            if (CoRoutine.ReturnVal is Exception)
            {
                Exception e = (Exception)CoRoutine.ReturnVal;

                if (e.Message == "TimeoutException")
                {
                    if (Globals.isDebug)
                        Debug.Log("Timeout comunicazione con il target.");
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                // Riceve frame, estrae comando, controlla ACK; NACK o altro
                if (minProtCommandReceive == RD_HEADER_LOGBOOK)
                {
                    if (Globals.isDebug)
                        Debug.Log("ACK ricevuto");

                    result = new IrdaResult<bool>(true);
                }
                else
                {
                    if (Globals.isDebug)
                        Debug.Log("NACK ricevuto ");

                    result = new IrdaResult<bool>(ErrorCodeType.GenericError);
                }

                yield return result;
            }
        }

        /// <summary>
        /// Sends RD_FW_VERSION and, on ACK, yields the firmware version built from the first two
        /// payload bytes. A NACK gives GenericError, and a timeout is thrown.
        /// </summary>
        public IEnumerator ReadVersionFW()
        {
            // Imposta un risultato di default
            IrdaResult<int> result = new IrdaResult<int>(ErrorCodeType.GenericError);

            // ACK default
            minProtCommandReceive = 0x3F;

            // Gestione eccezioni
            CoRoutine.Catch = e =>
            {
                return e;
            };

            // Controllo se dispositivo seriale è assegnato
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    Debug.Log("creata altra porta seriale");

                yield return new IrdaResult<int>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }

            // Controllo se precendente comando ha terminato
            if (commandRun)
            {
                yield return new IrdaResult<int>(ErrorCodeType.CommunicationBusy);
                yield break;
            }

            // Invio integrazione comando
            yield return sendMinProtCommand(RD_FW_VERSION, TIMEOUT_MIN_PROT);

            // Cattura timeout eccezione
            if (CoRoutine.ReturnVal is Exception)
            {
                Exception e = (Exception)CoRoutine.ReturnVal;

                if (e.Message == "TimeoutException")
                {
                    if (Globals.isDebug)
                        Debug.Log("Timeout comunicazione con il target.");
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                // Riceve frame, estrae comando, controlla ACK; NACK o altro
                if (minProtCommandReceive == RD_HEADER_LOGBOOK)
                {
                    if (Globals.isDebug)
                        Debug.Log("ACK ricevuto");

                    // Byte 1 is the high byte, so the payload 05 01 gives 0x0105, which is 261.
                    int fw = minProtPayloadReceive[1] << 8 | minProtPayloadReceive[0];

                    result = new IrdaResult<int>(fw);
                }
                else
                {
                    if (Globals.isDebug)
                        Debug.Log("NACK ricevuto ");

                    result = new IrdaResult<int>(ErrorCodeType.GenericError);
                }

                yield return result;
            }
        }

        /// <summary>
        /// Sends RD_SYSTEM_TIME and decodes seven payload bytes into a DateTime. Unlike its sibling
        /// routines, this one yields a TimeoutComunication result on a timeout instead of throwing.
        /// </summary>
        public IEnumerator ReadDataTime()
        {
            // Imposta un risultato di default
            var result = new IrdaResult<DateTime>(ErrorCodeType.GenericError);

            // Gestione eccezioni
            CoRoutine.Catch = e =>
            {
                return e;
            };

            // Controllo se esiste la porta seriale
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    Debug.Log("Errore: SerialPort = Null");

                yield return new IrdaResult<DateTime>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }

            // Controllo se precendente comando ha terminato
            if (commandRun)
            {
                if (Globals.isDebug)
                    Debug.Log("Errore: precedente comando ancora in esecuzione");

                yield return new IrdaResult<DateTime>(ErrorCodeType.CommunicationBusy);
                yield break;
            }

            yield return sendMinProtCommand(RD_SYSTEM_TIME, TIMEOUT_MIN_PROT);

            // Cattura timeout eccezione
            if (CoRoutine.ReturnVal is Exception)
            {
                Exception e = (Exception)CoRoutine.ReturnVal;

                if (e.Message == "TimeoutException")
                {
                    if (Globals.isDebug)
                        Debug.Log("Timeout comunicazione con il target.");

                    yield return new IrdaResult<DateTime>(ErrorCodeType.TimeoutComunication);
                    yield break;
                }
            }
            else
            {

                // Riceve frame, estrae comando, controlla ACK; NACK o altro
                if (minProtCommandReceive == RD_HEADER_LOGBOOK)
                {
                    if (Globals.isDebug)
                        Debug.Log("ACK ricevuto");

                    // The year comes from the start of the payload through LEndTo<ushort>. Month,
                    // day, hour, minute and second follow at indices 2 to 6, the same layout
                    // WriteDateTime sends.
                    var year = minProtPayloadReceive.LEndTo<ushort>();
                    var month = minProtPayloadReceive[2];
                    var day = minProtPayloadReceive[3];
                    var hour = minProtPayloadReceive[4];
                    var min = minProtPayloadReceive[5];
                    var sec = minProtPayloadReceive[6];

                    // The DateTime constructor throws ArgumentOutOfRangeException for impossible
                    // values such as month 0 or hour 24, so a malformed reply ends the routine
                    // with that exception.
                    var date = new DateTime(year, month, day, hour, min, sec);

                    result = new IrdaResult<DateTime>(date);

                    if (Globals.isDebug)
                        Debug.Log("Read DateTime " + date.ToString());
                }
                else
                {
                    if (Globals.isDebug)
                        Debug.Log("NACK ricevuto ");

                    result = new IrdaResult<DateTime>(ErrorCodeType.GenericError);
                }

                yield return result;
            }
        }

        /// <summary>
        /// Sends WR_SYSTEM_TIME with a seven-byte payload built from the given DateTime and yields
        /// true on ACK. Only the fields down to whole seconds are sent; milliseconds and
        /// DateTime.Kind are not.
        /// </summary>
        public IEnumerator WriteDateTime(DateTime dateTime)
        {
            var result = new IrdaResult<bool>(false);

            // Gestione eccezioni
            CoRoutine.Catch = e =>
            {
                return e;
            };

            // Controllo se esiste la porta seriale
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    Debug.Log("Errore: SerialPort = Null");

                yield return new IrdaResult<bool>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }

            // Controllo se precendente comando ha terminato
            if (commandRun)
            {
                if (Globals.isDebug)
                    Debug.Log("Errore: precedente comando ancora in esecuzione");

                yield return new IrdaResult<bool>(ErrorCodeType.CommunicationBusy);
                yield break;
            }

            // The layout is year low byte, year high byte, then month, day, hour, minute and
            // second at one byte each. Every field except the year is at most 59, so one byte
            // holds it; the year is split as year & 0xFF followed by year >> 8.
            var payload = new byte[]
                {
                    (byte) (dateTime.Year & 0xFF),
                    (byte) ((dateTime.Year >> 8) & 0xFF),
                    (byte) (dateTime.Month & 0xFF),
                    (byte) (dateTime.Day & 0xFF),
                    (byte) (dateTime.Hour & 0xFF),
                    (byte) (dateTime.Minute & 0xFF),
                    (byte) (dateTime.Second & 0xFF)
                };

            yield return sendMinProtCommand(WR_SYSTEM_TIME, payload, TIMEOUT_MIN_PROT);

            // Cattura timeout eccezione
            if (CoRoutine.ReturnVal is Exception)
            {
                Exception e = (Exception)CoRoutine.ReturnVal;

                if (e.Message == "TimeoutException")
                {
                    if (Globals.isDebug)
                        Debug.Log("Timeout writeDateTime.");
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                // Riceve frame, estrae comando, controlla ACK; NACK o altro
                if (minProtCommandReceive == RD_HEADER_LOGBOOK)
                {
                    if (Globals.isDebug)
                        Debug.Log("ACK ricevuto");

                    result = new IrdaResult<bool>(true);
                }
                else
                {
                    if (Globals.isDebug)
                        Debug.Log("NACK ricevuto ");

                    result = new IrdaResult<bool>(ErrorCodeType.GenericError);
                }

                yield return result;
            }
        }


        /// <summary>
        /// Sends RD_UM_SYSTEM and yields the first payload byte cast to UMSystemType. An enum cast
        /// does not check that the value is a defined member, so an unknown byte is passed on as
        /// its number.
        /// </summary>
        public IEnumerator ReadUMSystem()
        {
            // Imposta un risultato di default
            var result = new IrdaResult<UMSystemType>(ErrorCodeType.GenericError);

            // Gestione eccezioni
            CoRoutine.Catch = e =>
            {
                return e;
            };

            // Controllo se esiste la porta seriale
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    Debug.Log("Errore: SerialPort = Null");

                yield return new IrdaResult<bool>(ErrorCodeType.SerialPortNotSet);

                yield break;
            }

            // Controllo se precendente comando ha terminato
            if (commandRun)
            {
                if (Globals.isDebug)
                    Debug.Log("Errore: precedente comando ancora in esecuzione");

                yield return new IrdaResult<bool>(ErrorCodeType.CommunicationBusy);
                yield break;
            }

            yield return sendMinProtCommand(RD_UM_SYSTEM, TIMEOUT_MIN_PROT);

            // Cattura timeout eccezione
            if (CoRoutine.ReturnVal is Exception)
            {
                Exception e = (Exception)CoRoutine.ReturnVal;

                if (e.Message == "TimeoutException")
                {
                    if (Globals.isDebug)
                        Debug.Log("Timeout writeDateTime.");
                    throw new Exception("TimeoutException");
                }
            }
            else
            {

                // Riceve frame, estrae comando, controlla ACK; NACK o altro
                if (minProtCommandReceive == RD_HEADER_LOGBOOK)
                {
                    if (Globals.isDebug)
                        Debug.Log("ACK ricevuto");

                    var umSystem = (UMSystemType)minProtPayloadReceive[0];

                    result = new IrdaResult<UMSystemType>(umSystem);

                    if (Globals.isDebug)
                        Debug.Log("Read UM System " + umSystem);
                }
                else
                {
                    if (Globals.isDebug)
                        Debug.Log("NACK ricevuto ");

                    result = new IrdaResult<UMSystemType>(ErrorCodeType.GenericError);
                }

                yield return result;
            }
        }

        /// <summary>
        /// Sends WR_UM_SYSTEM with the setting as a single byte and yields true on ACK. A NACK
        /// gives GenericError, and a timeout is thrown.
        /// </summary>
        public IEnumerator writeUMSystem(UMSystemType umSystem)
        {

            // Imposta un risultato di default
            var result = new IrdaResult<bool>(false);

            // Gestione eccezioni
            CoRoutine.Catch = e =>
            {
                return e;
            };

            // Controllo se esiste la porta seriale
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    Debug.Log("Errore: SerialPort = Null");

                yield return new IrdaResult<bool>(ErrorCodeType.SerialPortNotSet);

                yield break;
            }

            // Controllo se precendente comando ha terminato
            if (commandRun)
            {
                if (Globals.isDebug)
                    Debug.Log("Errore: precedente comando ancora in esecuzione");

                yield return new IrdaResult<bool>(ErrorCodeType.CommunicationBusy);
                yield break;
            }

            // The enum is cast to byte with no range check. In the default unchecked context only
            // its low eight bits are sent.
            var payload = new byte[]
                {
                    (byte) umSystem
                };

            yield return sendMinProtCommand(WR_UM_SYSTEM, payload, TIMEOUT_MIN_PROT);

            // Cattura timeout eccezione
            if (CoRoutine.ReturnVal is Exception)
            {
                Exception e = (Exception)CoRoutine.ReturnVal;

                if (e.Message == "TimeoutException")
                {
                    if (Globals.isDebug)
                        Debug.Log("Timeout writeDateTime.");
                    throw new Exception("TimeoutException");
                }
            }
            else
            {

                // Riceve frame, estrae comando, controlla ACK; NACK o altro
                if (minProtCommandReceive == RD_HEADER_LOGBOOK)
                {
                    if (Globals.isDebug)
                        Debug.Log("ACK ricevuto");

                    result = new IrdaResult<bool>(true);
                }
                else
                {
                    if (Globals.isDebug)
                        Debug.Log("NACK ricevuto ");

                    result = new IrdaResult<bool>(ErrorCodeType.GenericError);
                }

                yield return result;
            }
        }

        

        /// <summary>
        /// Sends RD_TIME_FORMAT and yields the first payload byte as a TimeFormatType. A NACK gives
        /// GenericError, and a timeout is thrown.
        /// </summary>
        public IEnumerator ReadTimeFormat()
        {

            // Imposta un risultato di default
            var result = new IrdaResult<TimeFormatType>(ErrorCodeType.GenericError);

            // Gestione eccezioni
            CoRoutine.Catch = e =>
            {
                return e;
            };

            // Controllo se esiste la porta seriale
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    Debug.Log("Errore: SerialPort = Null");

                yield return new IrdaResult<bool>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }

            // Controllo se precendente comando ha terminato
            if (commandRun)
            {
                if (Globals.isDebug)
                    Debug.Log("Errore: precedente comando ancora in esecuzione");

                yield return new IrdaResult<bool>(ErrorCodeType.CommunicationBusy);
                yield break;
            }

            yield return sendMinProtCommand(RD_TIME_FORMAT, TIMEOUT_MIN_PROT);

            // Cattura timeout eccezione
            if (CoRoutine.ReturnVal is Exception)
            {
                Exception e = (Exception)CoRoutine.ReturnVal;

                if (e.Message == "TimeoutException")
                {
                    if (Globals.isDebug)
                        Debug.Log("Timeout writeDateTime.");
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                // Riceve frame, estrae comando, controlla ACK; NACK o altro
                if (minProtCommandReceive == RD_HEADER_LOGBOOK)
                {
                    if (Globals.isDebug)
                        Debug.Log("ACK ricevuto");

                    // Byte 0 is cast with no validation. It is the counterpart of the single byte
                    // that WriteTimeFormat sends.
                    var timeFormat = (TimeFormatType)minProtPayloadReceive[0];

                    result = new IrdaResult<TimeFormatType>(timeFormat);

                    if (Globals.isDebug)
                        Debug.Log("Read time format " + timeFormat);
                }
                else
                {
                    if (Globals.isDebug)
                        Debug.Log("NACK ricevuto ");

                    result = new IrdaResult<TimeFormatType>(ErrorCodeType.GenericError);
                }

                yield return result;
            }
        }

        /// <summary>
        /// Sends WR_TIME_FORMAT with the format as one byte and yields true on ACK. A NACK gives
        /// GenericError, and a timeout is thrown.
        /// </summary>
        public IEnumerator WriteTimeFormat(TimeFormatType format)
        {

            // Imposta un risultato di default
            var result = new IrdaResult<bool>(false);

            // Gestione eccezioni
            CoRoutine.Catch = e =>
            {
                return e;
            };

            // Controllo se esiste la porta seriale
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    Debug.Log("Errore: SerialPort = Null");

                yield return new IrdaResult<bool>(ErrorCodeType.SerialPortNotSet);

                yield break;
            }

            // Controllo se precendente comando ha terminato
            if (commandRun)
            {
                if (Globals.isDebug)
                    Debug.Log("Errore: precedente comando ancora in esecuzione");

                yield return new IrdaResult<bool>(ErrorCodeType.CommunicationBusy);
                yield break;
            }

            // One byte carries the enum value, the same layout that ReadTimeFormat decodes.
            var payload = new byte[]
                {
                    (byte) format
                };

            yield return sendMinProtCommand(WR_TIME_FORMAT, payload, TIMEOUT_MIN_PROT);

            // Cattura timeout eccezione
            if (CoRoutine.ReturnVal is Exception)
            {
                Exception e = (Exception)CoRoutine.ReturnVal;

                if (e.Message == "TimeoutException")
                {
                    if (Globals.isDebug)
                        Debug.Log("Timeout writeDateTime.");

                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                // Riceve frame, estrae comando, controlla ACK; NACK o altro
                if (minProtCommandReceive == RD_HEADER_LOGBOOK)
                {
                    if (Globals.isDebug)
                        Debug.Log("ACK ricevuto");

                    result = new IrdaResult<bool>(true);

                    if (Globals.isDebug)
                        Debug.Log("Write time format.");
                }
                else
                {
                    if (Globals.isDebug)
                        Debug.Log("NACK ricevuto ");

                    result = new IrdaResult<bool>(ErrorCodeType.GenericError);
                }

                yield return result;
            }
        }

        /// <summary>
        /// Sends RD_HARDWARE_VERSION and yields the hardware version built from the first two
        /// payload bytes. A NACK gives GenericError, and a timeout is thrown.
        /// </summary>
        public IEnumerator ReadVersionHardware()
        {

            // Imposta un risultato di default
            var result = new IrdaResult<int>(ErrorCodeType.GenericError);

            // Gestione eccezioni
            CoRoutine.Catch = e =>
            {
                return e;
            };

            // Controllo se esiste la porta seriale
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    Debug.Log("Errore: SerialPort = Null");

                yield return new IrdaResult<bool>(ErrorCodeType.SerialPortNotSet);

                yield break;
            }

            // Controllo se precendente comando ha terminato
            if (commandRun)
            {
                if (Globals.isDebug)
                    Debug.Log("Errore: precedente comando ancora in esecuzione");

                yield return new IrdaResult<bool>(ErrorCodeType.CommunicationBusy);
                yield break;
            }

            yield return sendMinProtCommand(RD_HARDWARE_VERSION, TIMEOUT_MIN_PROT);

            // Cattura timeout eccezione
            if (CoRoutine.ReturnVal is Exception)
            {
                Exception e = (Exception)CoRoutine.ReturnVal;

                if (e.Message == "TimeoutException")
                {
                    if (Globals.isDebug)
                        Debug.Log("Timeout writeDateTime.");
                    throw new Exception("TimeoutException");
                }
            }
            else
            {

                // Riceve frame, estrae comando, controlla ACK; NACK o altro
                if (minProtCommandReceive == RD_HEADER_LOGBOOK)
                {
                    if (Globals.isDebug)
                        Debug.Log("ACK ricevuto");

                    // Byte 1 is the high byte, so 02 00 gives 2 and 00 01 gives 256.
                    var versionHardware = minProtPayloadReceive[1] << 8 | minProtPayloadReceive[0];

                    result = new IrdaResult<int>(versionHardware);

                    if (Globals.isDebug)
                        Debug.Log("Read Version Hardware " + versionHardware);
                }
                else
                {
                    if (Globals.isDebug)
                        Debug.Log("NACK ricevuto ");

                    result = new IrdaResult<int>(ErrorCodeType.GenericError);
                }

                yield return result;
            }
        }

        

        /// <summary>
        /// Sends EXIT_PCLINK with no payload and yields true on ACK. A NACK gives GenericError, and
        /// a timeout is thrown.
        /// </summary>
        public IEnumerator ExitPcLink()
        {
            // Imposta un risultato di default
            var result = new IrdaResult<bool>(false);

            // Gestione eccezioni
            CoRoutine.Catch = e =>
            {
                return e;
            };

            // Controllo se esiste la porta seriale
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    Debug.Log("Errore: SerialPort = Null");

                yield return new IrdaResult<bool>(ErrorCodeType.SerialPortNotSet);

                yield break;
            }

            // Controllo se precendente comando ha terminato
            if (commandRun)
            {
                if (Globals.isDebug)
                    Debug.Log("Errore: precedente comando ancora in esecuzione");

                yield return new IrdaResult<bool>(ErrorCodeType.CommunicationBusy);
                yield break;
            }

            yield return sendMinProtCommand(EXIT_PCLINK, TIMEOUT_MIN_PROT);

            // Cattura timeout eccezione
            if (CoRoutine.ReturnVal is Exception)
            {
                Exception e = (Exception)CoRoutine.ReturnVal;

                if (e.Message == "TimeoutException")
                {
                    if (Globals.isDebug)
                        Debug.Log("Timeout writeDateTime.");
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                // Riceve frame, estrae comando, controlla ACK; NACK o altro
                if (minProtCommandReceive == RD_HEADER_LOGBOOK)
                {
                    if (Globals.isDebug)
                        Debug.Log("ACK ricevuto");

                    result = new IrdaResult<bool>(true);

                    if (Globals.isDebug)
                        Debug.Log("Exit PC Link");
                }
                else
                {
                    if (Globals.isDebug)
                        Debug.Log("NACK ricevuto ");

                    result = new IrdaResult<bool>(ErrorCodeType.GenericError);
                }

                yield return result;
            }
        }


        // Corutine comunicazione con Satellit
        public IEnumerator ReadLogHeaders()
        {
            // Starts a sync when an interface and a device are flagged as found. It runs
            // TestComunication2, decodes serial number, model and firmware, loads or creates the
            // matching Device record and makes it Globals.ConnectedDevice. It then runs
            // DownloadHeaderMini and keeps only headers whose Id is not yet among the device's
            // dive numbers and that have profile samples. That list is yielded for ReadLog;
            // failures recorded in error end in a TimeoutException unless a stop was requested.
            List<HeaderMiniRaw> headerLogList = new List<HeaderMiniRaw>();
            var result = new IrdaResult<IEnumerable<HeaderMiniRaw>>(ErrorCodeType.GenericError);
            var testResult = new IrdaResult<IEnumerable<byte>>(false);
            ushort _firmware = 0;
            Byte _model = 0;
            uint _serialNumber = 0;
            // Records failures of the nested routines. It is acted on only at the end, after the
            // stop-request handling.
            bool error = false;

            // Gestione eccezioni
            CoRoutine.Catch = e =>
            {
                return e;
            };

            if (Globals.isDebug)
                Debug.Log("Start CoRoutine ReadLogHeaders");

            

            // Controllo se interfaccia e device trovati
            if (Globals.InterfaceFound && Globals.DeviceFound)
            {
                var logHeader = new IrdaResult<IEnumerable<HeaderMiniRaw>>(ErrorCodeType.GenericError);

                // Tentativo di comunicazione, in relazione al risultato si imposta il Device Found
                yield return TestComunication2();
                // When the test ends in an exception, error is set, the routine yields once and
                // then carries on with testResult unchanged.
                if (CoRoutine.ReturnVal is Exception)
                {
                    Exception e = CoRoutine.ReturnVal as Exception;

                    if (Globals.isDebug)
                        Debug.Log((e.Message + " Errore deviceSearch, testComunication"));
                    error = true;
                    yield return null;
                }
                else if (CoRoutine.ReturnVal is IrdaResult<IEnumerable<byte>>)
                {
                    testResult = (IrdaResult<IEnumerable<byte>>)CoRoutine.ReturnVal;
                }
                else
                {
                    error = true;
                    if (Globals.isDebug)
                        Debug.Log("unhandled value");
                }
                

                CoRoutinePro.WaitForSeconds(.1f);

                // When testResult.Result is false, identification and the header download are
                // skipped, and result keeps its GenericError default.
                if (testResult.Result)
                {
                    var payloadReceive = testResult.Data.ToArray();
                    try
                    {
                        // Payload layout: bytes 0 to 3 hold the serial number with byte 0 least
                        // significant, byte 4 holds the model, and bytes 5 and 6 hold the firmware
                        // with byte 6 high. For example, 0x10 and 0x02 at bytes 5 and 6 give
                        // 0x0210, which is 528. A payload shorter than 7 bytes raises
                        // IndexOutOfRangeException, which the catch rethrows unchanged.
                        _firmware = (ushort)(payloadReceive[6] << 8 | payloadReceive[5]);
                        _model = payloadReceive[4];
                        _serialNumber = (uint)payloadReceive[3] << 24 | (uint)payloadReceive[2] << 16 | (uint)payloadReceive[1] << 8 | (uint)payloadReceive[0];
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    //controlla se il dispositivo è già nel DB, in questo caso non ne crea uno nuovo
                    Device _connectedDevice = Device.GetBySerialNumber(Globals.Db, _serialNumber.ToString(), _model);

                    // For a known device, the last-sync text is updated and saved, and the
                    // selected logbook entry is cleared. The new-device branch below does not
                    // clear LogbookDataSelected.
                    if (_connectedDevice != null)
                    {
                        _connectedDevice.msultima_sincronizzazione = DateTime.Now.ToString();
                        _connectedDevice.Save();
                        Globals.ConnectedDevice = _connectedDevice;
                        Globals.DeviceFound = true;
                        Globals.LogbookDataSelected = null;
                        if (Globals.isDebug)
                            Debug.Log("Device FOUND " + Globals.DeviceFound);
                    }
                    else
                    {
                        // If saving fails, the error is logged and the header read ends with it.
                        try
                        {
                            _connectedDevice = new Device(Globals.Db);
                            _connectedDevice.msfw_version = _firmware.ToString();
                            _connectedDevice.msserial_number = _serialNumber.ToString();
                            _connectedDevice.mnmodel_type = _model;
                            // The serial number string is used both as the stored serial number
                            // and as the initial display name.
                            _connectedDevice.msname = _serialNumber.ToString();
                            _connectedDevice.msultima_sincronizzazione = DateTime.Now.ToString();
                            _connectedDevice.Save();
                            Globals.ConnectedDevice = _connectedDevice;
                            Globals.DeviceFound = true;
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e.Message);
                            throw;
                        }
                        
                        if (Globals.isDebug)
                            Debug.Log("New device Found!");
                    }

                    // Cached for other code to read without another round trip.
                    resultReadFW = new IrdaResult<int>(_firmware);
                    resultReadSN = new IrdaResult<uint>(_serialNumber);
                    resultModel = new IrdaResult<byte>(_model);

                    // Download Header Logbook, se ottiene risposta completa, decodifica, 
                    // altrimenti esce con errore
                    yield return DownloadHeaderMini();

                    // When the header download ends in an exception, the sync is marked failed,
                    // headerLogList stays empty and result keeps GenericError.
                    if (CoRoutine.ReturnVal is Exception)
                    {
                        Exception e = CoRoutine.ReturnVal as Exception;

                        if (Globals.isDebug)
                            Debug.LogError((e.Message + " Impossibile leggere Log"));
                        error = true;

                    }
                    else if (CoRoutine.ReturnVal is IrdaResult<IEnumerable<HeaderMiniRaw>>)
                    {
                        // The list from DownloadHeaderMini has no Id-0 records; it is narrowed
                        // further below.
                        logHeader = (IrdaResult<IEnumerable<HeaderMiniRaw>>)CoRoutine.ReturnVal;
                        if (Globals.isDebug)
                            Debug.Log("--- HEADER " + logHeader.Result + " | " + logHeader.Data.ToString() + " | " + logHeader.Data.Count());

                        headerLogList.Clear();
                        // Headers are filtered only when some arrived and no stop was requested.
                        // Otherwise headerLogList stays empty and the empty list is yielded.
                        if (logHeader.Data != null && logHeader.Data.Count() > 0 && !Globals.StopSynch)
                        {
                            FreeDive.fillFreeDive();
                            GaugeDive.fillGaugeDive();
                            ScubaDive.fillScubaDive();

                            foreach (var header in logHeader.Data)
                            {
                                if (Globals.isDebug)
                                    Debug.Log("HEADER ID " + header.Id);

                                // A header is kept when no stored dive number equals its Id and it
                                // has at least one profile sample. For example, with stored
                                // numbers 3 and 4 and headers 3, 4 and 5, only header 5 is kept,
                                // and only if its ProfileSampleNumber is above 0.
                                if ((Globals.ConnectedDevice.ProgressiveNumberDiveCollection.Where(prog => prog == header.Id).Count() == 0) && header.ProfileSampleNumber > 0)
                                {
                                    headerLogList.Add(header);
                                }
                            }
                        }
                        
                        // An empty list is a valid result here and is yielded without an error.
                        result = new IrdaResult<IEnumerable<HeaderMiniRaw>>(headerLogList);
                    }
                    else
                    {
                        if (Globals.isDebug)
                            Debug.LogError("unhandled value");
                        error = true;
                    }
                        
                }
            }
            else
            {
                // With no interface or device flagged, the status label shows a localized prompt.
                // GameObject.Find returns null when no active object is named StatusText, and
                // GetComponent would then throw.
                GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.ScriptLocalization.Get("CollegareUnDispositivo");
            }

            // A stop request overrides any error. The flags are reset, and the current result is
            // yielded instead of an exception.
            if (Globals.StopSynch)
            {
                Globals.StopSynch = false;
                error = false;
                Globals.IsSynching = false;
            }

            // Every failure recorded in error is reported as TimeoutException, whatever its cause,
            // and marks syncing as finished.
            if (error)
            {
                Globals.IsSynching = false;
                throw new Exception("TimeoutException");
            }
                


            yield return result;
        }

        /// <summary>
        /// Downloads the dives for the headers chosen by ReadLogHeaders one at a time through
        /// DownloadLogAsync, advancing Globals.Progress, then refreshes the dive lists and the
        /// scroller. It stops at the first failed download. It yields the last download's bool, or
        /// false when nothing was downloaded, and throws TimeoutException for a failure unless a
        /// stop was requested.
        /// </summary>
        public IEnumerator ReadLog(List<HeaderMiniRaw> headerLogList)
        {
            // Presuppone che i dati ci siano
            float percCompleted = 0;
            int logRead = 0;

            bool error = false;
            bool result = false;

            // Gestione eccezioni
            CoRoutine.Catch = e =>
            {
                return e;
            };

            if (Globals.isDebug)
                Debug.Log("Start CoRoutine ReadLog");

            // Progress restarts at 0 and gains one step per header in the loop below.
            Globals.Progress = 0;

            //Controllo se dispositivo non trovato
            if (!Globals.DeviceFound)
            {
                if (Globals.isDebug)
                    Debug.LogError("Errore: Device lost.");

                error = true;
            }
            else if (headerLogList.Count == 0)
            {
                // An empty list is not an error. Nothing is downloaded, and false is yielded after
                // the refresh.
                if(Globals.isDebug)
                    Debug.Log("ZERO HEADER");

                CoRoutinePro.WaitForSeconds(.1f);
            }
            else
            {
                // The step is 1 divided by the header count; the count goes through its string
                // form before being parsed as a float. With 4 headers the step is 0.25, and
                // Progress reaches 1 after the fourth, headers without samples included.
                float progress = (1f / float.Parse(headerLogList.Count.ToString()));

                foreach (var log in headerLogList)
                {
                    // Feedback downloading progress
                    Globals.Progress += progress;
                    CoRoutinePro.WaitForSeconds(.1f);
                    percCompleted = ((float)logRead / (float)headerLogList.Count) * 100;

                    // Headers without samples are skipped, but they still count toward logRead and
                    // the progress step.
                    if (log.ProfileSampleNumber > 0)
                    {
                        // Download Log
                        yield return DownloadLogAsync(log);

                        // Three outcomes stop the loop: an exception, a false result, or a value
                        // that is neither. Each of them sets error.
                        if (CoRoutine.ReturnVal is Exception)
                        {
                            Exception e = CoRoutine.ReturnVal as Exception;

                            if (Globals.isDebug)
                                Debug.LogError((e.Message + " Impossibile leggere Log"));
                            error = true;
                            break;
                        }
                        else if (CoRoutine.ReturnVal is bool)
                        {
                            // result keeps the value of the latest download, so after a complete
                            // run it is true.
                            result = (bool)CoRoutine.ReturnVal;
                            if ((bool)CoRoutine.ReturnVal == false)
                            {
                                if (Globals.isDebug)
                                    Debug.LogError("Impossibile leggere Log");

                                error = true;
                                break;
                            }
                        }
                        else
                        {
                            if (Globals.isDebug)
                                Debug.LogError("unhandled value");
                            error = true;
                            break;
                        }
                            
                    }

                    logRead++;

                }
            }

            if (Globals.isDebug)
                Debug.Log("---- LETTURA LOGBOOK TERMINATA");


            // The dive lists are refilled and the scroller reloaded even after a failure or a
            // stop, so the view is refreshed after partial downloads too.
            FreeDive.fillFreeDive();
            GaugeDive.fillGaugeDive();
            ScubaDive.fillScubaDive();

            // This needs an active object named ScrollerController that carries that component;
            // otherwise GetComponent is called on null and throws.
            GameObject.Find("ScrollerController").GetComponent<ScrollerController>().Reload();

            // A stop request clears error and forces result to false, so a stopped sync yields
            // false instead of throwing.
            if (Globals.StopSynch)
            {
                Globals.StopSynch = false;
                Globals.IsSynching = false;
                error = false;
                result = false;
            }

            if (error)
            {
                Globals.IsSynching = false;
                throw new Exception("TimeoutException");
            }
                

            yield return result;
        }


        /// <summary>
        /// Sends one header to the download routine for its type: Air and Ean go to
        /// DownloadScubaDiveAsync, Free to DownloadFreeDiveAsync and Gauge to
        /// DownloadGaugeDiveAsync. It yields false when the device is lost, a stop is requested or
        /// the nested routine left an exception. Otherwise it yields the nested routine's ReturnVal
        /// cast to bool.
        /// </summary>
        private IEnumerator DownloadLogAsync(HeaderMiniRaw headerMini)
        {
            bool result = false;

            // Gestione eccezioni
            CoRoutine.Catch = (e) =>
            {
                return e;
            };

            //Controllo se dispositivo non trovato
            if (!Globals.DeviceFound)
            {
                if (Globals.isDebug)
                    Debug.LogError("Errore: Device lost.");

                result = false;
            }
            else if(Globals.StopSynch)
            {
                // A stop request is handled like a lost device: no download starts, and false is
                // yielded.
                result = false;
            }
            else
            {
                // Esegue la chiamata in funzione del tipo sul Header
                switch (headerMini.Type)
                {
                    // Air and Ean share the scuba download, and the header Id is passed as the
                    // dive to fetch.
                    case HeaderRawType.Air:
                    case HeaderRawType.Ean:
                        yield return DownloadScubaDiveAsync(headerMini.Id);
                        break;
                    case HeaderRawType.Free:
                        yield return DownloadFreeDiveAsync(headerMini.Id);
                        break;
                    case HeaderRawType.Gauge:
                        yield return DownloadGaugeDiveAsync(headerMini.Id);
                        break;
                }

                if (CoRoutine.ReturnVal is Exception)
                {
                    Exception e = (Exception)CoRoutine.ReturnVal;

                    if(Globals.isDebug)
                        Debug.LogError("DownloadLogAsync - " +  e.Message);

                    result = false;
                }
                else
                {
                    // The cast throws InvalidCastException if the nested routine left anything
                    // other than a bool or an exception in ReturnVal.
                    result = (bool)CoRoutine.ReturnVal;
                }
            }

            yield return result;
        }

        /// <summary>
        /// Ends at once without yielding a value. Derived classes can override this and the two
        /// other Download...Logbook routines.
        /// </summary>
        public virtual IEnumerator DownloadScubaLogbook(ushort id)
        {
            yield break;
        }
        public virtual IEnumerator DownloadFreeLogbook(ushort id)
        {
            yield break;
        }
        public virtual IEnumerator DownloadGaugeLogbook(ushort id)
        {
            yield break;
        }

        /// <summary>
        /// Ends at once in this class. DownloadLogAsync calls it for Free headers and casts what is
        /// left in CoRoutine.ReturnVal to bool.
        /// </summary>
        public virtual IEnumerator DownloadFreeDiveAsync(int id)
        {
            yield break;
        }

        /// <summary>
        /// Turns decoded frames into free-dive profile points numbered from 0. A depth frame gives
        /// a point at its depth with a fixed 2-second interval. A surface frame gives a point at
        /// depth 0 with the frame's own SurfaceTime. Temperature frames only set the temperature
        /// used by later points, and other frame types are ignored.
        /// </summary>
        protected ICollection<FreeProfilePoint> FrameRawToFreeProfilePoints(IEnumerable<IFrameRaw> frames)
        {
            var profiles = new List<FreeProfilePoint>();

            // Points before the first temperature frame get 0.0.
            var temperatura = 0.0f;
            var samplenumber = 0;
            // The fixed interval applies to depth samples; surface points carry their own duration
            // instead.
            var ts = new TimeSpan(0, 0, 2);


            foreach (var frame in frames)
            {
                switch (frame.FrameType)
                {
                    case FrameRawType.FreeDepthFrame:
                        // as gives null if the object is not a FreeDepthFrame despite its
                        // FrameType, and reading Depth would then throw NullReferenceException.
                        var freeDepthFrame = frame as FreeDepthFrame;
                        profiles.Add(
                            new FreeProfilePoint(
                                Globals.Db,
                                samplenumber,
                                freeDepthFrame.Depth,
                                temperatura,
                                ts));
                        // samplenumber counts points, not frames. For Temp, Depth, Surface, Temp,
                        // Depth the points are numbered 0, 1 and 2, the first two with the first
                        // temperature and the last with the second.
                        samplenumber++;
                        break;
                    case FrameRawType.FreeSurfaceFrame:
                        var freeSurfaceFrame = frame as FreeSurfaceFrame;

                        profiles.Add(
                            new FreeProfilePoint(
                                Globals.Db,
                                samplenumber,
                                0,
                                temperatura,
                                freeSurfaceFrame.SurfaceTime));
                        samplenumber++;
                        break;
                    case FrameRawType.TemperatureFrame:
                        temperatura = ((TemperatureFrame)frame).Temperature;
                        break;
                    default:
                        break;
                }
            }

            return profiles;
        }

        /// <summary>
        /// Ends at once in this class. DownloadLogAsync calls it for Gauge headers and casts what
        /// is left in CoRoutine.ReturnVal to bool.
        /// </summary>
        public virtual IEnumerator DownloadGaugeDiveAsync(int id)
        {
            yield break;
        }

        /// <summary>
        /// Gauge conversion. Only ScubaDepthFrame entries become points, each with the latest
        /// temperature and a fixed interval; free-dive frames are ignored.
        /// </summary>
        protected ICollection<GaugeProfilePoint> FrameRawToGaugeProfilePoints(IEnumerable<IFrameRaw> frames)
        {
            var profiles = new List<GaugeProfilePoint>();

            var temperatura = 0.0f;
            var samplenumber = 0;
            // The fixed interval is 5 seconds per sample, where the free-dive conversion uses 2.
            var ts = new TimeSpan(0, 0, 5);


            foreach (var frame in frames)
            {
                switch (frame.FrameType)
                {
                    case FrameRawType.ScubaDepthFrame:
                        //Flags: contiene le informazioni sulla profondità compresa di segno, compensazione pressione atmosferica effettuata, dive type
                        var scubaDepthFrame = frame as ScubaDepthFrame;
                        profiles.Add(
                            new GaugeProfilePoint(
                                Globals.Db,
                                samplenumber,
                                scubaDepthFrame.Depth,
                                temperatura,
                                ts));
                        // Only depth frames advance the sample number; temperature frames in
                        // between do not.
                        samplenumber++;
                        break;
                    case FrameRawType.TemperatureFrame:
                        temperatura = ((TemperatureFrame)frame).Temperature;
                        break;
                    default:
                        break;
                }
            }

            return profiles;
        }


        /// <summary>
        /// Ends at once in this class. DownloadLogAsync calls it for Air and Ean headers and casts
        /// what is left in CoRoutine.ReturnVal to bool.
        /// </summary>
        public virtual IEnumerator DownloadScubaDiveAsync(int id)
        {
            yield break;
        }

        /// <summary>
        /// Same as the gauge conversion, but each point also takes the frame's Gas value.
        /// </summary>
        protected ICollection<ScubaProfilePoint> FrameRawToScubaProfilePoints(IEnumerable<IFrameRaw> frames)
        {
            var profiles = new List<ScubaProfilePoint>();

            var temperatura = 0.0f;
            var samplenumber = 0;
            var ts = new TimeSpan(0, 0, 5);


            foreach (var frame in frames)
            {
                switch (frame.FrameType)
                {
                    case FrameRawType.ScubaDepthFrame:
                        //Flags: contiene le informazioni sulla profondità compresa di segno, compensazione pressione atmosferica effettuata, dive type
                        var scubaDepthFrame = frame as ScubaDepthFrame;

                        profiles.Add(
                            new ScubaProfilePoint(
                                Globals.Db,
                                samplenumber,
                                scubaDepthFrame.Depth,
                                temperatura,
                                ts,
                                scubaDepthFrame.Gas));
                        // For example, the frames Temp, Depth, Depth give points 0 and 1, both
                        // with that temperature, a 5-second interval and each frame's own Gas.
                        samplenumber++;
                        break;
                    case FrameRawType.TemperatureFrame:
                        temperatura = ((TemperatureFrame)frame).Temperature;
                        break;
                    default:
                        break;
                }
            }

            return profiles;
        }
    }
}
