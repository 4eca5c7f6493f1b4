using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using UnityEngine;
using System.Linq;
using System.Collections;



namespace Evbetro.IrdaApi.XModem
{ 
    /// <summary>
    /// Class that represent the XModem Protocol.
    /// The data is divided in packets whose payload size is given by the packet type;
    /// shorter payloads are completed with padding.
    ///     
    /// Every transmission by US to XModem device need to FIRST receive a C (0x43) from it. After that, the
    /// communication begin.
    /// 
    /// Warning!
    /// This XMODEM implementation is a synchronous implementation. 
    /// That means:
    ///     1. When we transmit a PACKET, we wait to receive an ACK byte from the device.
    ///     2. When we receive a PACKET, we answer with an ACK, or with a NAK if the packet is not valid.
    /// </summary>
    public class XModemProtocol : IDisposable
    {      
        /// <summary>
        /// SOH code
        /// </summary>
        public const byte SOH = 0x01;
        
        /// <summary>
        /// ACK code
        /// </summary>
        public const byte ACK = 0x06;
        
        /// <summary>
        /// NAK code
        /// </summary>
        public const byte NAK = 0x15;
        
        /// <summary>
        /// C code
        /// </summary>
        public const byte C = 0x43;
        
        /// <summary>
        /// EOT code
        /// </summary>
        public const byte EOT = 0x04;
        
        /// <summary>
        /// CAN code
        /// </summary>
        public const byte CAN = 0x18;
                
        /// <summary>
        /// Padding Byte
        /// </summary>
        public const byte VAL_PADDING = 0xFF;      
        
        /// <summary>
        /// The amount of time to wait for the START CHAR (0x43) 
        /// </summary>
        public const int TIMEOUT_START_CHAR = 100000;

        /// <summary>
        /// The amount of time to wait for the ACK CHAR (0x06)
        /// </summary>
        public const int TIMEOUT_WAIT_ACK = 100000;   
        
        /// <summary>
        /// The amount of time to wait for the first CHAR of the complete packet
        /// </summary>
        public const int TIMEOUT_WAIT_RECEIVE_PACKET = 100000;

        
        /// <summary>
        /// Amount of times we try to send a packet before an error
        /// </summary>
        public const int SEND_MAX_RETRY_NUMBER = 5;
        /// <summary>
        /// Consecutive bad frames allowed. The counter is raised before the &lt; test, so errors 1
        /// to 4 each get a NAK and the 5th sends CAN. A good frame resets the count.
        /// </summary>
        public const int RECEIVE_MAX_RETRY_NUMBER = 5;

        /// <summary>
        /// Internal status of protocol 
        /// </summary>
        private enum ProtocolStatus
        {
            /// <summary>
            /// Send a START CHAR (C)
            /// </summary>
            SendStartChar = 0, 
            
            /// <summary>
            /// Send a new packet to the device
            /// </summary>
            SendNewPacket = 1,
            
            /// <summary>
            /// Retry to send the same packet again
            /// </summary>
            RetrySendPacket = 2,
            
            /// <summary>
            /// Send an ACK on the Tx data line
            /// </summary>
            SendAck = 3,
            
            /// <summary>
            /// Send an ACK to the EOT from the device
            /// </summary>
            SendAckEot = 4,
            
            /// <summary>
            /// Send an ACK to a CAN from the device
            /// </summary>
            SendAckCan = 5,
            
            /// <summary>
            /// Send a NAK on the Tx data line
            /// </summary>
            SendNak = 6,

            /// <summary>
            /// Send the End of Transmition (EOT)
            /// </summary>
            SendEot = 7,

            /// <summary>
            /// Retry to send the End of Transmition (EOT)
            /// </summary>
            RetrySendEot = 8,
            
            /// <summary>
            /// Send abort command
            /// </summary>
            SendCan = 9,

            /// <summary>
            /// Wait until we receive the START CHAR from the device
            /// </summary>
            WaitStartChar = 10,
            
            /// <summary>
            /// Wait until we receive an ACK from the device
            /// </summary>
            WaitAck = 11,

            /// <summary>
            /// Wait until the device send an ACK to the EOT command
            /// </summary>
            WaitAckEot = 12,
            
            /// <summary>
            /// Wait until we receive a BYTE from the device
            /// </summary>
            WaitReceivePacket = 13,
            
            /// <summary>
            /// End of tranfert, abort or...
            /// </summary>
            EndTranfert = 14, 
            
            /// <summary>
            /// No data in tranfert
            /// </summary>
            NoDataTranfert = 15
        }

        /// <summary>
        /// Serial port for data read and write
        /// </summary>
        private SerialPort port;

        /// <summary>
        /// XModem implentation type, Modem7, XModem, 1KXModem, XModem1k
        /// </summary>
        private PacketType packetType;

        /// <summary>
        /// the transfert de los buffer that containt all the XModemPacket to be transfered
        /// </summary>
        private List<XModemPacket> dataTxBuffer = new List<XModemPacket>();

        /// <summary>
        /// The reception buffer that will receive all the IrPacket from the 
        /// device
        /// </summary>
        private List<XModemPacket> dataRxBuffer = new List<XModemPacket>();

        /// <summary>
        /// Rx buffer to hold the bytes of the packet being received
        /// </summary>
        private List<byte> rxBuffer = new List<byte>();

        /// <summary>
        /// Last number packet sendend or received
        /// </summary>
        private int lastPacketNumber;

        /// <summary>
        /// Current protocol status
        /// </summary>
        private ProtocolStatus status = ProtocolStatus.NoDataTranfert;

        /// <summary>
        /// Timer for timeout
        /// </summary>
        private System.Timers.Timer timerTimeout = new System.Timers.Timer();

        /// <summary>
        /// Counter retry for sending packet
        /// </summary>
        private int sendRetryCounter;

        /// <summary>
        /// Counter retry for receiving packet
        /// </summary>
        private int receiveRetryCounter;

        /// <summary>
        /// Constructor for the XModem Protocol. This class required a SerialPort openend and a
        /// XModem type.
        /// </summary>
        /// <param name="port">Asynchronous SerialPort, already oppened</param>
        /// <param name="type">XModem type</param>
        public XModemProtocol(SerialPort port, PacketType type)
        {
            // The port is used as given. CheckPort reopens it at each Send or Receive if it has
            // been closed.
            this.port = port;
            // The numeric value of packetType is used as the payload size in bytes, both when
            // splitting data and when sizing received frames.
            this.packetType = type;

            // Subscribed once here. The same timer is reused for every wait and only stopped,
            // never recreated, so OnTimerEvent reads the current status to decide which error to
            // raise.
            this.timerTimeout.Elapsed += new ElapsedEventHandler(OnTimerEvent);
                        
            this.TotPacketSend = 0; 
            this.TotErrorPacketReceived = 0;
            this.TotErrorPacketSend = 0;
        }

        /// <summary>
        /// Transmission End Event for funzione like Event or Delegate in other
        /// programming language
        /// </summary>
        public event EventHandler TrasmitionEnd;

        /// <summary>
        /// Transmission Packet Event for funzione like Event or Delegate in other
        /// programming language
        /// </summary>
        public event EventHandler TrasmitionPacket;

        /// <summary>
        /// Transmission Error Event for funzione like Event or Delegate in other
        /// programming language
        /// </summary>
        public event EventHandler TrasmitionError;

        /// <summary>
        /// Receive End Event for funzione like Event or Delegate in other
        /// programming language
        /// </summary>
        public event EventHandler ReceiveEnd;
        
        /// <summary>
        /// Event received for every packet receved. Use it to do a progress bar
        /// </summary>
        public event EventHandler ReceivePacket;

        /// <summary>
        /// Error Received EVENT
        /// </summary>
        public event EventHandler ErrorReceive;

        /// <summary>
        /// Byte received from the device
        /// </summary>
        public IEnumerable<byte> DataReceived { get; private set; }

        /// <summary>
        /// Total number of packed to be send
        /// </summary>
        public int TotPacketToSend
        {
            // Count of packets built by the last Send. It is zero after ResetProtocol or during a
            // Receive.
            get
            {
                return this.dataTxBuffer.Count;
            }
        }

        /// <summary>
        /// Total number of packet send to the device in the 
        /// same packet session, not the amount of total packet send from 
        /// the object
        /// </summary>
        public int TotPacketSend { get; private set; }

        /// <summary>
        /// Percentuage of current packet send
        /// </summary>
        public int PercPacketSend
        {
            get
            {
                // The divisor is TotPacketToSend, so read this only while a Send has packets
                // buffered. Integer math: 2 of 3 packets sent gives 66.
                return (this.TotPacketSend * 100) / this.TotPacketToSend;
            }
        }

        /// <summary>
        /// Total number of packet received in the transmition
        /// </summary>
        public int TotPacketReceived
        {
            get
            {
                return this.dataRxBuffer.Count;
            }      
        }

        /// <summary>
        /// Total number of error packet recevided
        /// </summary>
        public int TotErrorPacketReceived { get; private set; }

        /// <summary>
        /// Total number of error packet send
        /// </summary>
        public int TotErrorPacketSend { get; private set; }

        /// <summary>
        /// Tranfert the data to transfer. Automatically it divide the  
        /// data in pacchetto based on the packet type (XModem, XModem128, 1KXModem, XModem1K)
        /// </summary>
        /// <param name="data"></param>
        public void Send(IEnumerable<byte> data)
        {
            // Clears buffers, counters and status first. A transfer still running is dropped, and
            // the status test below sees NoDataTranfert.
            ResetProtocol();

            if (this.status == ProtocolStatus.NoDataTranfert)
            {
                // Calculate total number of packet
                int totPacchetto = data.Count() / (int)this.packetType + 1;

                // Reset buffer e cartella in modo da riempirlo con
                // i PackagetMessageIr da trasmettere
                this.dataTxBuffer.Clear();

                // The packet count is length / payload size + 1. With a 128-byte type, 300 bytes
                // give 3 packets (128, 128, 44). 256 bytes also give 3, the last with an empty
                // payload.
                for (int i = 0; i < totPacchetto; i++)
                {
                    var payload = data.Skip(i * (int)this.packetType)
                        .Take((int)this.packetType)
                        .ToList();

                    // Packet numbers are 1-based and cast to byte, so the 256th packet carries 0
                    // and numbering wraps. SendPacket indexes this list with lastPacketNumber - 1.
                    this.dataTxBuffer.Add(new XModemPacket((byte)(i + 1), payload, this.packetType));
                }

                // Reset retry counter
                this.sendRetryCounter = 0;

                // Set new status
                this.status = ProtocolStatus.WaitStartChar;

                // This must come before the Discard calls, which need an open port. The input is
                // emptied so stale bytes are not taken for the device's C or ACK.
                CheckPort("Send");
                
                // Register on event for received serial port data, once however often this is called
                UnitySerialPort.SerialDataParseEvent -= OnDataReceive;
                UnitySerialPort.SerialDataParseEvent += OnDataReceive;

                // Discard buffer port
                this.port.DiscardInBuffer();
                this.port.DiscardOutBuffer();

                // Start timeout
                this.timerTimeout.Interval = TIMEOUT_START_CHAR;
                // Timer.Interval is in milliseconds, so the 100000 constants mean 100 s. AutoReset
                // keeps its default of true, so Elapsed repeats every interval until Stop.
                this.timerTimeout.Start();
            }
            else
            {
                throw new ProtocolBusyException("Il protocollo è occupato da una diversa operazione");
            }
        }

        /// <summary>
        /// Enter on a receive status and start to receive packet
        /// from the serial port
        /// </summary>
        public void Receive()
        {
            // Receive mode: the device sends frames, and each one is answered with ACK or NAK.
            ResetProtocol();
            
            if (this.status == ProtocolStatus.NoDataTranfert)
            {
                CheckPort("Receive");

                // Register on event for received serial port data, once however often this is called
                UnitySerialPort.SerialDataParseEvent -= OnDataReceive;
                UnitySerialPort.SerialDataParseEvent += OnDataReceive;

                // Discard buffer port
                this.port.DiscardInBuffer();
                this.port.DiscardOutBuffer();

                // Set new status and 
                this.status = ProtocolStatus.SendStartChar;

                // Writes nothing. It only arms the start timeout and waits for the device's first
                // frame.
                this.SendStartChar();
            }
            else
            {
                throw new ProtocolBusyException("Il protocollo è occupato da una diversa operazione");
            }
        }

        /// <summary>
        /// Reset the XModem protocol
        /// </summary>
        public void ResetProtocol()
        {
            // Neither stops the timer nor detaches the serial handler. With status NoDataTranfert,
            // later ticks and bytes fall into the default branches and do nothing.
            this.status = ProtocolStatus.NoDataTranfert;
            this.lastPacketNumber = 0;
            this.sendRetryCounter = 0;
            this.receiveRetryCounter = 0;
            
            this.dataRxBuffer.Clear();
            this.dataTxBuffer.Clear();
            this.rxBuffer.Clear();

            this.TotPacketSend = 0;           
            this.TotErrorPacketReceived = 0;
            this.TotErrorPacketSend = 0;
        }

        /// <summary>
        /// Metto a posto il risutato togliendo i primi 2 byte di lenght 
        /// e il padding
        /// </summary>
        public void DeStuffingResult()
        {
            // Call only after ReceiveEnd. DataReceived must be set and hold at least two bytes.
            var array = DataReceived.ToArray();
            // Bytes 0 and 1 are a little-endian length. For example, 0x10 and 0x02 give 0x0210 =
            // 528 data bytes, and everything after them, padding included, is cut.
            int len = ((array[1] << 8) | array[0]);
            // Take stops at the end of the data, so a length larger than what arrived returns only
            // what is there.
            DataReceived = array.Skip(2).Take(len).ToList();
        }

        /// <summary>
        /// Metodo Dispose: Unregister some delegate before closing
        /// </summary>
        public void Dispose()
        {
            // Also detaches the handler added at every Send and Receive. The event is static, so
            // until this runs, the object keeps being called.
            this.timerTimeout.Dispose();
            UnitySerialPort.SerialDataParseEvent -= OnDataReceive;
        }

        /// <summary>
        /// Execute some operation based on the actual protocol status
        /// </summary>
        /// <param name="sender">SerialPort object</param>
        /// <param name="e">Serial Parameters</param>
        private void OnDataReceive(object sender, SerialDataReceivedEventArgs e)
        {
            // Get number of bytes to read and exit if no bytes to read
            int numberByteRx = this.port.BytesToRead;
            // This overload reads the bytes from the port itself, while the List<byte> overload
            // gets them already read. Both drive the same state machine.
            if (numberByteRx == 0)
                return;

            // Read bytes
            var tmpBuffer = new Byte[numberByteRx];
            // Reads everything available. In the wait states only the first byte of the read is
            // tested, and the rest is dropped.
            this.port.Read(tmpBuffer, 0, numberByteRx);

            if (Globals.isDebug)
                Debug.Log("XModemProtocol --- OnDataReceive EVENT - Status: " + this.status);
            
            switch (this.status)
            {
                case ProtocolStatus.WaitStartChar:
                    // Any other first byte is ignored, and the start timeout keeps running.
                    if (tmpBuffer[0] == XModemProtocol.C)
                    {
                        // Stop timer
                        this.timerTimeout.Stop();

                        // Set new status and send SOH
                        this.status = ProtocolStatus.SendNewPacket;
                        this.SendPacket();
                    }
                    break;

                case ProtocolStatus.WaitAck:
                    if (tmpBuffer[0] == XModemProtocol.ACK)
                    {
                        // Stop timer
                        this.timerTimeout.Stop();

                        this.TotPacketSend++;
                        this.OnTrasmitionPacket();

                        // lastPacketNumber counts packets already sent, starting at 1, so packets
                        // remain while it is below the list size.
                        if (this.dataTxBuffer.Count > this.lastPacketNumber)
                        {
                            // Invio un nuovo pacchetto
                            this.status = ProtocolStatus.SendNewPacket;
                            this.SendPacket();
                        }
                        else
                        {
                            // Invio al richiesta di EOT
                            this.status = ProtocolStatus.SendEot;
                            this.SendEndOfTrasmition();
                        }
                    }
                    else if (tmpBuffer[0] == XModemProtocol.NAK)
                    {
                        // Stop timer
                        this.timerTimeout.Stop();

                        // A NAK does not advance lastPacketNumber. RetrySendPacket rewrites the
                        // same entry, and each rewrite counts against SEND_MAX_RETRY_NUMBER.
                        this.TotErrorPacketSend++;
                        
                        // Do a retry to send again the same packet to the device
                        this.status = ProtocolStatus.RetrySendPacket;
                        this.SendPacket();
                    }
                    break;

                case ProtocolStatus.WaitAckEot:
                    if (tmpBuffer[0] == XModemProtocol.ACK)
                    {
                        // Stop timer
                        this.timerTimeout.Stop();

                        // Set new status and end the transmission
                        this.status = ProtocolStatus.EndTranfert;
                        this.EndOfTrasmition();
                    }
                    else if (tmpBuffer[0] == XModemProtocol.NAK)
                    {
                        // Stop timer
                        this.timerTimeout.Stop();

                        // Ritrasmetto ancora l'EOT
                        this.status = ProtocolStatus.RetrySendEot;
                        this.SendEndOfTrasmition();
                    }
                    break;

                case ProtocolStatus.WaitReceivePacket:
                    // Add all data received from the serail port
                    this.rxBuffer.AddRange(tmpBuffer);

                    // Bytes accumulate across reads until a full frame is there. EOT and CAN are
                    // recognised only as the first byte of the buffer, that is, between frames.
                    switch (this.rxBuffer.First())
                    {
                        // I received an EOD from the device. Send an ACK to
                        // confirm it
                        case XModemProtocol.EOT:
                            this.status = ProtocolStatus.SendAckEot;
                            this.SendAckEot();
                            break;

                        // Or I have received an CAN from the device. Send an
                        // ACK and an error event the code in the user space
                        // need to handle the receiption
                        case XModemProtocol.CAN:
                            this.status = ProtocolStatus.SendAckCan;
                            this.SendAckCan();
                            break;

                        // It's a new packet
                        default:
                            try
                            {
                                // A frame is the payload size plus 5 framing bytes, e.g. 133 bytes
                                // for a 128-byte type. Partial data does not restart the timer, so
                                // the whole frame must arrive within one timeout of the previous
                                // ACK or NAK.
                                if (this.rxBuffer.Count >= (int)this.packetType + 5)
                                {
                                    // Stop timeout
                                    this.timerTimeout.Stop();

                                    // Generate XModemPacket; a block sent again because our ACK was lost is acknowledged
                                    // but not added twice.
                                    var packet = new XModemPacket(this.rxBuffer.Take((int)this.packetType + 5).ToArray());
                                    if (this.dataRxBuffer.Count == 0 || this.dataRxBuffer.Last().BlockNumber != packet.BlockNumber)
                                        this.dataRxBuffer.Add(packet);
                                    // Clearing also drops any bytes past this frame.
                                    this.rxBuffer.Clear();
                                    this.receiveRetryCounter = 0;

                                    // Raised before the ACK is written, so handlers run while the
                                    // device is still waiting.
                                    this.OnReceivePacket();

                                    // Send an ACK to the device
                                    this.status = ProtocolStatus.SendAck;
                                    this.SendAck();
                                }
                            }
                            catch (System.ArgumentException)
                            {
                                // The XModemPacket constructor signals a frame it rejects with
                                // ArgumentException.
                                if (Globals.isDebug)
                                    Debug.Log("errore nella creazione di un pacchetto ");
                                this.receiveRetryCounter++;
                                this.TotErrorPacketReceived++;

                                if (this.receiveRetryCounter < RECEIVE_MAX_RETRY_NUMBER)
                                {
                                    // The partial frame is discarded so the resent one starts at
                                    // buffer position 0.
                                    this.rxBuffer.Clear();
                                    this.status = ProtocolStatus.SendNak;
                                    this.SendNak();
                                }
                                else
                                {
                                    if (Globals.isDebug)
                                        Debug.Log("Abortisco la comunicazione e genero una eccezione ");
                                    // After CAN the status is NoDataTranfert, so later bytes and
                                    // ticks are ignored.
                                    this.status = ProtocolStatus.SendCan;
                                    this.SendAbortCommand();
                                    this.OnErrorReceive();
                                }
                            }
                            break;
                    }
                    break;                
                    
                // Do Nothing
                default:
                    break;
            }
        }
        

        /// <summary>
        /// The same state machine, fed with bytes the serial wrapper has already read. Keep both
        /// overloads in step when changing either.
        /// </summary>
        private void OnDataReceive(List<byte> RawData)
        {
            if (Globals.isDebug)
                Debug.Log("XModemProtocol --- OnDataReceive EVENT - Status: " + this.status + " - numberByteRx: " + RawData.Count);
            
            int numberByteRx = RawData.Count;
            // An empty notification is ignored, and the status stays as it is.
            if (numberByteRx == 0)
                return;

            // Read bytes
            var tmpBuffer = RawData.ToArray();

            switch (this.status)
            {
                case ProtocolStatus.WaitStartChar:
                    if (tmpBuffer[0] == XModemProtocol.C)
                    {
                        // Stop timer
                        this.timerTimeout.Stop();

                        // Set new status and send SOH
                        this.status = ProtocolStatus.SendNewPacket;
                        this.SendPacket();
                    }
                    break;

                case ProtocolStatus.WaitAck:
                    if (tmpBuffer[0] == XModemProtocol.ACK)
                    {
                        // Stop timer
                        this.timerTimeout.Stop();

                        this.TotPacketSend++;
                        this.OnTrasmitionPacket();

                        if (this.dataTxBuffer.Count > this.lastPacketNumber)
                        {
                            // Invio un nuovo pacchetto
                            this.status = ProtocolStatus.SendNewPacket;
                            this.SendPacket();
                        }
                        else
                        {
                            // Invio al richiesta di EOT
                            this.status = ProtocolStatus.SendEot;
                            this.SendEndOfTrasmition();
                        }
                    }
                    else if (tmpBuffer[0] == XModemProtocol.NAK)
                    {
                        // Stop timer
                        this.timerTimeout.Stop();

                        this.TotErrorPacketSend++;

                        // Do a retry to send again the same packet to the device
                        this.status = ProtocolStatus.RetrySendPacket;
                        this.SendPacket();
                    }
                    break;

                case ProtocolStatus.WaitAckEot:
                    if (tmpBuffer[0] == XModemProtocol.ACK)
                    {
                        // Stop timer
                        this.timerTimeout.Stop();

                        // Set new status and end the transmission
                        this.status = ProtocolStatus.EndTranfert;
                        this.EndOfTrasmition();
                    }
                    else if (tmpBuffer[0] == XModemProtocol.NAK)
                    {
                        // Stop timer
                        this.timerTimeout.Stop();

                        // Ritrasmetto ancora l'EOT
                        this.status = ProtocolStatus.RetrySendEot;
                        this.SendEndOfTrasmition();
                    }
                    break;

                case ProtocolStatus.WaitReceivePacket:
                    // Add all data received from the serail port
                    this.rxBuffer.AddRange(tmpBuffer);

                    switch (this.rxBuffer.First())
                    {
                        // I received an EOD from the device. Send an ACK to
                        // confirm it
                        case XModemProtocol.EOT:
                            this.status = ProtocolStatus.SendAckEot;
                            this.SendAckEot();
                            break;

                        // Or I have received an CAN from the device. Send an
                        // ACK and an error event the code in the user space
                        // need to handle the receiption
                        case XModemProtocol.CAN:
                            this.status = ProtocolStatus.SendAckCan;
                            this.SendAckCan();
                            break;
                        default:
                            try
                            {
                                if (this.rxBuffer.Count >= (int)this.packetType + 5)
                                {
                                    if (Globals.isDebug)
                                        Debug.Log("raggiunto il numero di byte necessari per un pacchetto ");

                                     // Stop timeout
                                    this.timerTimeout.Stop();

                                    // Generate XModemPacket; a block sent again because our ACK was lost is acknowledged
                                    // but not added twice.
                                    var packet = new XModemPacket(this.rxBuffer.Take((int)this.packetType + 5).ToArray());
                                    if (this.dataRxBuffer.Count == 0 || this.dataRxBuffer.Last().BlockNumber != packet.BlockNumber)
                                        this.dataRxBuffer.Add(packet);
                                    this.rxBuffer.Clear();
                                    this.receiveRetryCounter = 0;

                                    this.OnReceivePacket();

                                    // Send an ACK to the device
                                    this.status = ProtocolStatus.SendAck;
                                    this.SendAck();
                                }
                            }
                            catch (System.ArgumentException)
                            {
                                if (Globals.isDebug)
                                    Debug.Log("errore nella creazione di un pacchetto ");
                                this.receiveRetryCounter++;
                                this.TotErrorPacketReceived++;

                                if (this.receiveRetryCounter < RECEIVE_MAX_RETRY_NUMBER)
                                {
                                    this.rxBuffer.Clear();
                                    this.status = ProtocolStatus.SendNak;
                                    this.SendNak();
                                }
                                else
                                {
                                    if (Globals.isDebug)
                                        Debug.Log("Abortisco la comunicazione e genero una eccezione ");
                                    this.status = ProtocolStatus.SendCan;
                                    this.SendAbortCommand();
                                    this.OnErrorReceive();
                                }
                            }
                            break;
                    }
                    break;

                // Do Nothing
                default:
                    break;
            }
        }

        /// <summary>
        /// Send an ACK to the received CAN 
        /// </summary>
        private void SendAckCan()
        {
            // Acknowledges the device's abort, leaves receive mode and reports it through
            // ErrorReceive, not ReceiveEnd. DataReceived is left unchanged.
            Byte[] byteData = new Byte[1] { XModemProtocol.ACK };
            this.port.Write(byteData, 0, 1);

            this.status = ProtocolStatus.NoDataTranfert;
            this.OnErrorReceive();
        }

        /// <summary>
        /// Send an ACK to the received EODD ad ebd the rx mode
        /// </summary>
        private void SendAckEot()
        {
            // The ACK goes out first. Payloads are then joined into DataReceived before
            // ReceiveEnd, so handlers can read it.
            Byte[] byteData = new Byte[1] { XModemProtocol.ACK };
            this.port.Write(byteData, 0, 1);

            this.status = ProtocolStatus.EndTranfert;

            // Set the data received in ReceiveData
            this.ReceiveDataFormatter();

            this.OnReceiveEnd();
        }

        /// <summary>
        /// Generate the IEnumerable by all the XModemPacket
        /// </summary>
        private void ReceiveDataFormatter()
        {
            var data = new List<byte>();

            // Payloads are joined in arrival order with their padding. DeStuffingResult strips the
            // padding using the length prefix.
            this.dataRxBuffer.ForEach((p) =>
            {
                data.AddRange(p.Payload);
            });

            this.DataReceived = data;
        }

        /// <summary>
        /// Transmit an abort command to the device
        /// </summary>
        private void SendAbortCommand()
        {
            // Aborts without waiting for an answer. No ErrorReceive is raised here; the caller
            // raises it.
            Byte[] byteData = new Byte[1] { XModemProtocol.CAN };
            this.port.Write(byteData, 0, 1);

            this.status = ProtocolStatus.NoDataTranfert;
        }

        /// <summary>
        /// Send a NAK
        /// </summary>
        private void SendNak()
        {
            // Re-arms the packet timeout while the device resends the frame.
            Byte[] byteData = new Byte[1] { XModemProtocol.NAK };
            this.port.Write(byteData, 0, 1);

            // Set new waiting for the packet
            this.status = ProtocolStatus.WaitReceivePacket;

            // Start timeout
            this.timerTimeout.Interval = TIMEOUT_WAIT_RECEIVE_PACKET;
            this.timerTimeout.Start();
        }

        /// <summary>
        /// Send an ACK
        /// </summary>
        private void SendAck()
        {
            // Re-arms for the next frame or the closing EOT, both handled by the same state.
            Byte[] byteData = new Byte[1] { XModemProtocol.ACK };
            this.port.Write(byteData, 0, 1);

            // Set new waiting for the packet
            this.status = ProtocolStatus.WaitReceivePacket;

            // Start timeout
            this.timerTimeout.Interval = TIMEOUT_WAIT_RECEIVE_PACKET;
            this.timerTimeout.Start();
        }

        /// <summary>
        /// Evento per la gestione del TIMEOUT
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTimerEvent(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread, possibly at the same time as a serial handler. Neither
            // the timer nor the status is changed here; stopping is left to the event handlers.
            switch (this.status)
            {
                // Error handle: We have not encounter the START CHAR
                case ProtocolStatus.WaitStartChar:
                    // Sending side: no C arrived within TIMEOUT_START_CHAR.
                    this.OnTrasmitionError();
                    break;

                // Error handle: We have not encounter to the packet reveived
                case ProtocolStatus.WaitAck:
                case ProtocolStatus.WaitAckEot:
                    this.OnTrasmitionError();
                    break;
              
                // Error handle: Timeout receiving packet
                case XModemProtocol.ProtocolStatus.WaitReceivePacket:
                    // Receiving side. This includes the wait for the first frame, since
                    // SendStartChar uses this status.
                    this.OnErrorReceive();
                    break;

                // Do nothing
                default:
                    break;
            }
        }

        /// <summary>
        /// Send a single XModemPackeyt
        /// </summary>
        private void SendPacket()
        {
            // SendNewPacket advances to the next packet, and RetrySendPacket rewrites the current
            // one. Any other status writes nothing.
            switch (this.status)
            {
                // Send a new packet to the device
                case ProtocolStatus.SendNewPacket:
                    // Incremented before indexing, so packet n is dataTxBuffer[n - 1]. The retry
                    // count restarts for each new packet.
                    this.lastPacketNumber++;
                    this.sendRetryCounter = 0;

                    this.port.Write(this.dataTxBuffer[this.lastPacketNumber-1].Serialize(), 0, this.dataTxBuffer[this.lastPacketNumber - 1].PacketLen);

                    // Cambio stato per dire che sono in attesa dell'ACK
                    this.status = ProtocolStatus.WaitAck;

                    // Start timeout
                    this.timerTimeout.Interval = TIMEOUT_WAIT_ACK;
                    this.timerTimeout.Start();
                    break;

                // Re-send the same packet
                case ProtocolStatus.RetrySendPacket:
                    // Counted before the test, so up to 5 resends follow the first write, 6 writes
                    // in all. The next NAK raises TrasmitionError and nothing more is written.
                    this.sendRetryCounter++;

                    if (this.sendRetryCounter > SEND_MAX_RETRY_NUMBER)
                    {
                        this.OnTrasmitionError();   
                    }
                    else
                    {
                        this.port.Write(this.dataTxBuffer[this.lastPacketNumber - 1].Serialize(), 0, this.dataTxBuffer[this.lastPacketNumber - 1].PacketLen);

                        // Cambio stato per dire che sono in attesa dell'ACK
                        this.status = ProtocolStatus.WaitAck;

                        // Start timeout
                        this.timerTimeout.Interval = TIMEOUT_WAIT_ACK;
                        this.timerTimeout.Start();
                    }
                    break;

                // Do nothing
                default:
                    break;
            }
        }

        /// <summary>
        /// Handle and trasmition the EOT
        /// </summary>
        private void SendEndOfTrasmition()
        {
            // SendEot starts a fresh count, and RetrySendEot increments it.
            if (this.status == ProtocolStatus.SendEot)
            {
                this.sendRetryCounter = 0;
            }
            else if (this.status == ProtocolStatus.RetrySendEot)
            {
                this.sendRetryCounter++;

                if (this.sendRetryCounter > SEND_MAX_RETRY_NUMBER)
                {
                    this.OnTrasmitionError();
                    return;
                }
            }

            Byte[] byteData = new Byte[1] { XModemProtocol.EOT };
            this.port.Write(byteData, 0, 1);

            // Cambio stato per dire che sono in attesa dell'ACK sull'eod
            this.status = ProtocolStatus.WaitAckEot;

            // Start timeout
            this.timerTimeout.Interval = TIMEOUT_WAIT_ACK;
            // The wait for the EOT's ACK uses the same timeout as packet ACKs.
            this.timerTimeout.Start();
        }
        
        /// <summary>
        /// Handle the end of the data tranfert. Execute any code need at the 
        /// end of the comunication like logging, blocking, etc...
        /// </summary>
        private void EndOfTrasmition()
        {
            this.OnTrasmitionEnd();
        }

        /// <summary>
        /// Begin the communication waiting for the first packet from the device
        /// </summary>
        private void SendStartChar()
       {
            // Cambio stato per dire che sono in attesa del pacchetto
            this.status = ProtocolStatus.WaitReceivePacket;

            // Start timeout
            this.timerTimeout.Interval = TIMEOUT_START_CHAR;
            // The first frame is awaited under TIMEOUT_START_CHAR. Later frames use
            // TIMEOUT_WAIT_RECEIVE_PACKET, set by SendAck and SendNak.
            this.timerTimeout.Start();
        }
        
        /// <summary>
        /// Generate the TrasmitionEnd event
        /// </summary>
        protected virtual void OnTrasmitionEnd()
        {
            // All events pass null EventArgs, so handlers read the state from the sender's
            // properties.
            if (this.TrasmitionEnd != null)
            {
                this.TrasmitionEnd(this, null);
            }
        }

        /// <summary>
        /// Generate the TrasmitionPacket event
        /// </summary>
        protected virtual void OnTrasmitionPacket()
        {
            if (this.TrasmitionPacket != null)
            {
                this.TrasmitionPacket(this, null);
            }
        }

        /// <summary>
        /// Generate the TrasmitionError event
        /// </summary>
        protected virtual void OnTrasmitionError()
        {
            if (this.TrasmitionError != null)
            {
                this.TrasmitionError(this, null);
            }
        }
        
        /// <summary>
        /// Generate the ReceiveEnd event
        /// </summary>
        protected virtual void OnReceiveEnd()
        {
            if (this.ReceiveEnd != null)
            {
                this.ReceiveEnd(this, null);
            }
        }

        /// <summary>
        /// Generate the ReceivePacket event
        /// </summary>
        protected virtual void OnReceivePacket()
        {
            if (this.ReceivePacket != null)
            {
                this.ReceivePacket(this, null);
            }
        }

        /// <summary>
        /// Generate the ErrorReceive event
        /// </summary>
        protected virtual void OnErrorReceive()
        {
            if (this.ErrorReceive != null)
            {
                this.ErrorReceive(this, null);
            }
        }

        private void CheckPort(string caller)
        {
            // A closed port is reopened and DTR is driven false, true, false with 10, 10 and 100
            // ms pauses. This blocks the caller about 120 ms before any traffic.
            if (!this.port.IsOpen)
            {
                Debug.Log("porta chiusa. la riapro - XModemProtocol - " + caller);

                this.port.Open();
                this.port.DtrEnable = false;
                Thread.Sleep(10);
                this.port.DtrEnable = true;
                Thread.Sleep(10);
                this.port.DtrEnable = false;
                Thread.Sleep(100);
            }
        }
    }
}
