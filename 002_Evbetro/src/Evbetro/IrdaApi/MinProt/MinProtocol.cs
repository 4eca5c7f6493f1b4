using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace Evbetro.IrdaApi.MinProt
{
    /// <summary>
    /// One MinProt exchange on the interface's port. Send writes a frame; the bytes read by
    /// UnitySerialPort (possibly split over several reads) are searched for AA AA AA, de-stuffed
    /// (the byte after every two consecutive AA of the body is dropped) and cut at 8 + L bytes;
    /// each frame with a good CRC is handed to the handler, until Dispose.
    /// </summary>
    public class MinProtocol : IDisposable
    {
        private const byte START_CHAR = 0xAA;
        private const int NUMBER_START_CHAR = 3;
        private const int CONTROL_POSITION = 3;

        private readonly SerialPort port;
        private readonly EventHandler<CommandReceiveEventArg> commandReceive;
        /// <summary>
        /// The frame being read, de-stuffed, start marker included.
        /// </summary>
        private readonly List<byte> frame = new List<byte>();
        /// <summary>
        /// Consecutive START_CHAR in the body.
        /// </summary>
        private int startRun;
        private bool disposed;

        public MinProtocol(SerialPort port, EventHandler<CommandReceiveEventArg> commandReceive)
        {
            this.port = port;
            this.commandReceive = commandReceive;
            UnitySerialPort.SerialDataParseEvent += OnDataReceive;
        }

        public void Send(MinProtCommand command)
        {
            var buffer = new MinProtFrame(command).FrameSerialize();
            port.Write(buffer, 0, buffer.Length);
        }

        public void Dispose()
        {
            UnitySerialPort.SerialDataParseEvent -= OnDataReceive;
            // Taken under the lock, so a read being parsed on the reader thread cannot deliver
            // after this returns.
            lock (frame)
            {
                disposed = true;
            }
        }

        private void OnDataReceive(List<byte> rawData)
        {
            lock (frame)
            {
                if (disposed)
                    return;

                foreach (var b in rawData)
                {
                    // Looking for the start marker.
                    if (frame.Count < NUMBER_START_CHAR)
                    {
                        if (b == START_CHAR)
                            frame.Add(b);
                        else
                            frame.Clear();
                        continue;
                    }

                    // After two START_CHAR of the body comes a stuff byte, or a third START_CHAR:
                    // then a new frame starts and the broken one is dropped.
                    if (startRun == 2)
                    {
                        startRun = 0;
                        if (b == START_CHAR)
                            frame.RemoveRange(NUMBER_START_CHAR, frame.Count - NUMBER_START_CHAR);
                        continue;
                    }

                    // A longer run of START_CHAR before the control byte (never AA, at most 15).
                    if (frame.Count == NUMBER_START_CHAR && b == START_CHAR)
                        continue;

                    frame.Add(b);
                    startRun = b == START_CHAR ? startRun + 1 : 0;

                    if (frame.Count == 8 + frame[CONTROL_POSITION])
                    {
                        Deliver(frame.ToArray());
                        frame.Clear();
                        startRun = 0;
                    }
                }
            }
        }

        private void Deliver(byte[] buffer)
        {
            MinProtFrame received;
            try
            {
                // Checks the length and the CRC.
                received = new MinProtFrame(buffer);
            }
            catch (ArgumentException)
            {
                return;
            }
            commandReceive(this, new CommandReceiveEventArg(received.GetCommand()));
        }
    }
}
