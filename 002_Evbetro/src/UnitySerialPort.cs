using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Evbetro;
using UnityEngine;

/// <summary>
/// The serial port of the IrDA USB interface (ComPort), opened 8N1 at 115200 baud. Mono's
/// SerialPort raises no DataReceived, so a reader thread raises SerialDataParseEvent with each
/// chunk of bytes read; handlers run on that thread.
/// </summary>
public class UnitySerialPort : MonoBehaviour
{
    public const int BaudRate = 115200;

    public delegate void SerialDataParseEventHandler(List<byte> rawData);
    public delegate void SerialPortSentDataEventHandler(string data);

    public static event SerialDataParseEventHandler SerialDataParseEvent;
    public static event SerialPortSentDataEventHandler SerialPortSentDataEvent;
    public static event SerialPortSentDataEventHandler SerialPortSentLineDataEvent;

    public static UnitySerialPort Instance;

    /// <summary>
    /// Name of the interface's port (e.g. /dev/ttyUSB0 or COM3), set by the host.
    /// </summary>
    public string ComPort;

    /// <summary>
    /// The open port, null when closed.
    /// </summary>
    public SerialPort SerialPort { get; set; }

    private Thread reader;
    private volatile bool reading;

    private void Awake()
    {
        Instance = this;
    }

    public void PopulateComPorts()
    {
        Globals.InterfaceFound = File.Exists(ComPort) || SerialPort.GetPortNames().Contains(ComPort);
    }

    /// <summary>
    /// On failure SerialPort stays null, so the interface poll tries again.
    /// </summary>
    public void OpenSerialPort()
    {
        try
        {
            var port = new SerialPort(ComPort, BaudRate, Parity.None, 8, StopBits.One);
            // The reader wakes this often to see whether it must stop.
            port.ReadTimeout = 100;
            port.Open();
            SerialPort = port;
        }
        catch (Exception ex)
        {
            Debug.LogError("Apertura porta " + ComPort + " fallita: " + ex.Message);
            return;
        }

        reading = true;
        reader = new Thread(ReadSerialPort);
        reader.IsBackground = true;
        reader.Start(SerialPort);
    }

    public void CloseSerialPort()
    {
        reading = false;
        reader.Join();
        SerialPort.Close();
        SerialPort = null;
    }

    /// <summary>
    /// Raises SerialDataParseEvent with bytes read from the port.
    /// </summary>
    public static void ParseSerialData(List<byte> rawData)
    {
        var handler = SerialDataParseEvent;
        if (handler != null)
            handler(rawData);
    }

    private void ReadSerialPort(object state)
    {
        var port = (SerialPort)state;
        var buffer = new byte[1024];

        while (reading)
        {
            int count;
            try
            {
                count = port.Read(buffer, 0, buffer.Length);
            }
            catch (TimeoutException)
            {
                continue;
            }
            catch (Exception ex)
            {
                // The port was closed elsewhere or the interface was pulled out.
                Debug.Log("Lettura porta " + ComPort + " terminata: " + ex.Message);
                return;
            }

            // A failing handler must not stop the reader (nor, on this thread, the program).
            try
            {
                ParseSerialData(buffer.Take(count).ToList());
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString());
            }
        }
    }
}
