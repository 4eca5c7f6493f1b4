using System;
using System.Collections.Generic;
using System.Linq;

namespace Evbetro.IrdaApi.XModem
{
    /// <summary>
    /// Payload size of an XModem packet, in bytes.
    /// </summary>
    public enum PacketType
    {
        PacketLen512 = 512
    }

    /// <summary>
    /// A Send or Receive asked while another transfer is running.
    /// </summary>
    public class ProtocolBusyException : Exception
    {
        public ProtocolBusyException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// One XModem packet: SOH, block number, 255 - block number, the payload (padded with
    /// VAL_PADDING to the packet size), then the CRC-16 of the payload (Crc16Ccitt, Zeros) in the
    /// byte order of ComputeChecksumBytes.
    /// </summary>
    public class XModemPacket
    {
        private readonly byte blockNumber;

        public XModemPacket(byte blockNumber, List<byte> payload, PacketType type)
        {
            this.blockNumber = blockNumber;
            Payload = payload.Concat(Enumerable.Repeat(XModemProtocol.VAL_PADDING, (int)type - payload.Count)).ToArray();
        }

        /// <summary>
        /// Reads a received packet; throws ArgumentException when its length, header, block
        /// complement or CRC is wrong.
        /// </summary>
        public XModemPacket(byte[] frame)
        {
            int size = (int)PacketType.PacketLen512;

            if (frame.Length != size + 5 || frame[0] != XModemProtocol.SOH || frame[2] != (byte)(255 - frame[1]))
                throw new ArgumentException("Pacchetto XModem non valido", "frame");

            Payload = frame.Skip(3).Take(size).ToArray();

            if (!Checksum().SequenceEqual(frame.Skip(3 + size)))
                throw new ArgumentException("CheckSum non corretta", "frame");

            blockNumber = frame[1];
        }

        public byte[] Payload { get; private set; }

        public byte BlockNumber
        {
            get
            {
                return blockNumber;
            }
        }

        public int PacketLen
        {
            get
            {
                return Payload.Length + 5;
            }
        }

        public byte[] Serialize()
        {
            var buffer = new List<byte> { XModemProtocol.SOH, blockNumber, (byte)(255 - blockNumber) };
            buffer.AddRange(Payload);
            buffer.AddRange(Checksum());
            return buffer.ToArray();
        }

        private byte[] Checksum()
        {
            return new Crc16Ccitt(InitialCrcValue.Zeros).ComputeChecksumBytes(Payload);
        }
    }
}
