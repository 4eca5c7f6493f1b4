/*
 * Checks the device link one layer at a time. MinProtocol framing and a full XModemProtocol
 * receive are both fed through the static UnitySerialPort.ParseSerialData, with XModem's ACKs read
 * back over a socat pseudo-terminal pair. XModemPacket building and parsing, the two-byte frame
 * split of IrdaApiBase.framesExtrator, and the player started with no interface are checked
 * alongside. Assertions that follow a ParseSerialData call rely on the bytes having been handled
 * before that call returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Evbetro.IrdaApi;
using Evbetro.IrdaApi.MinProt;
using Evbetro.IrdaApi.XModem;
using Xunit;

public class DeviceLinkTests
{
    [Fact]
    public void MinProtocolDeliversOneReplyFromAStuffedSplitFrameAndNoneFromABadCrc()
    {
        var received = new List<MinProtCommand>();
        // Stuffed on the wire: AA AA AA 04 21 AA AA 55 AA 01 50 BE 55.
        var wire = new MinProtFrame(0x21, new byte[] { 0xAA, 0xAA, 0xAA, 0x01 }).FrameSerialize();
        // The copy keeps every delimiter and flips only the low bit of the next-to-last byte, so
        // it still reads as a frame but must fail its CRC check.
        var badCrc = (byte[])wire.Clone();
        badCrc[badCrc.Length - 2] ^= 1;

        // The handler is subscribed only while this using block lives. Assert.Single below shows
        // that the full frame fed again after Dispose adds nothing, just as the bad-CRC copy adds
        // nothing.
        using (new MinProtocol(null, (s, e) => received.Add(e.FrameCommand)))
        {
            // Split inside a stuffed run, after some noise.
            UnitySerialPort.ParseSerialData(new List<byte> { 0x00, 0xAA }.Concat(wire.Take(7)).ToList());
            UnitySerialPort.ParseSerialData(wire.Skip(7).ToList());
            UnitySerialPort.ParseSerialData(badCrc.ToList());
        }
        UnitySerialPort.ParseSerialData(wire.ToList());

        // Only the split frame gives a command, and its payload comes back with the stuffing byte
        // removed.
        var reply = Assert.Single(received);
        Assert.Equal(0x21, reply.Command);
        Assert.Equal(new byte[] { 0xAA, 0xAA, 0xAA, 0x01 }, reply.Payload);
    }

    [Fact]
    public void XModemPacketBuiltForSendingIsAcceptedBack()
    {
        var frame = new XModemPacket(1, new List<byte> { 1, 2, 3 }, PacketType.PacketLen512).Serialize();

        var packet = new XModemPacket(frame);

        // 517 = SOH (1) + block number (1) + its complement (1) + 512 data bytes + 2 CRC bytes,
        // even for a three-byte payload.
        Assert.Equal(517, packet.PacketLen);
        Assert.Equal(new byte[] { 1, 2, 3, XModemProtocol.VAL_PADDING }, packet.Payload.Take(4));
        Assert.Equal(frame, packet.Serialize());
    }

    /// <summary>
    /// One flipped bit at each kind of position: 0 is SOH, 1 the block number, 2 its complement, 3
    /// to 514 the data, 515 and 516 the CRC.
    /// </summary>
    [Theory]
    [InlineData(0)]   // SOH
    [InlineData(2)]   // 255 - block number
    [InlineData(100)] // data
    [InlineData(516)] // CRC
    public void XModemPacketDamagedIsRefused(int damaged)
    {
        var frame = new XModemPacket(1, new List<byte> { 1, 2, 3 }, PacketType.PacketLen512).Serialize();
        frame[damaged] ^= 0x10;

        Assert.Throws<ArgumentException>(() => new XModemPacket(frame));
    }

    /// <summary>
    /// Needs socat and, for Mono's SerialPort to open a pseudo-terminal, mono started with
    /// LD_PRELOAD=stubs/device/ptyshim.so.
    /// </summary>
    [Fact]
    public void XModemProtocolReceivingTwoPacketsAndEotYieldsTheJoinedDataOnceEachTime()
    {
        // As a dive download: a two-byte length, then the data (600 bytes: two packets).
        var data = Enumerable.Range(0, 600).Select(i => (byte)i).ToList();
        // The length prefix is little-endian: 0x58 + 0x02 × 256 = 600. The 602 bytes fill block 1
        // with 512 and leave 90 for block 2, which padding tops up to 512.
        var transfer = new List<byte> { 0x58, 0x02 }.Concat(data).ToList();
        var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string near = Path.Combine(dir, "near"), far = Path.Combine(dir, "far");
        var socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + near + " pty,raw,echo=0,link=" + far) { UseShellExecute = false });
        try
        {
            for (int i = 0; i < 50 && !(File.Exists(near) && File.Exists(far)); i++)
                Thread.Sleep(100);

            using (var device = new SerialPort(far) { ReadTimeout = 2000 })
            using (var port = new SerialPort(near))
            {
                device.Open();
                port.Open();
                // What the device has received: each answer, then nothing more.
                var buffer = new byte[16];
                // Reads until n bytes have arrived, then waits 200 ms and checks that nothing else
                // came. This catches an extra ACK or a NAK as well as a missing one.
                Action<int> acks = n =>
                {
                    var replies = new List<byte>();
                    while (replies.Count < n)
                        replies.AddRange(buffer.Take(device.Read(buffer, 0, buffer.Length)));
                    Thread.Sleep(200);
                    Assert.Equal(Enumerable.Repeat(XModemProtocol.ACK, n), replies);
                    Assert.Equal(0, device.BytesToRead);
                };
                using (var xModem = new XModemProtocol(port, PacketType.PacketLen512))
                {
                    bool ended = false;
                    xModem.ReceiveEnd += (s, e) => ended = true;
                    xModem.Receive();

                    // Block 1 comes twice, as when the device missed our ACK: acknowledged again, kept once.
                    var first = new XModemPacket(1, transfer.Take(512).ToList(), PacketType.PacketLen512).Serialize().ToList();
                    UnitySerialPort.ParseSerialData(first);
                    UnitySerialPort.ParseSerialData(first);
                    UnitySerialPort.ParseSerialData(new XModemPacket(2, transfer.Skip(512).ToList(), PacketType.PacketLen512).Serialize().ToList());
                    UnitySerialPort.ParseSerialData(new List<byte> { XModemProtocol.EOT });

                    Assert.True(ended);
                    // DeStuffingResult runs before DataReceived is read. The result drops the two
                    // length bytes and all padding, leaving exactly the 600 data bytes.
                    xModem.DeStuffingResult();
                    Assert.Equal(data, xModem.DataReceived);
                    // Four ACKs: block 1 twice, block 2, and the EOT.
                    acks(4);

                    // A second transfer on the same object.
                    ended = false;
                    // Receive again must start from empty; the one-byte result below shows nothing
                    // of the first transfer remains.
                    xModem.Receive();
                    UnitySerialPort.ParseSerialData(new XModemPacket(1, new List<byte> { 0x01, 0x00, 0x2A }, PacketType.PacketLen512).Serialize().ToList());
                    UnitySerialPort.ParseSerialData(new List<byte> { XModemProtocol.EOT });

                    Assert.True(ended);
                    xModem.DeStuffingResult();
                    Assert.Equal(new byte[] { 0x2A }, xModem.DataReceived);
                    acks(2);
                }
            }
        }
        finally
        {
            socat.Kill();
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void FramesExtratorSplitsFramesByTypeAndRefusesAnOddLength()
    {
        var api = new IrdaApiBase();
        // 12.3 m scuba depth, 5.0 m free depth, 30 s surface, 21.5 °C.
        var bytes = new byte[] { 0xEC, 0x01, 0xC9, 0x00, 0x7A, 0x00, 0x5F, 0x03 };

        var frames = api.framesExtrator(bytes);

        Assert.Equal(
            new[] { FrameRawType.ScubaDepthFrame, FrameRawType.FreeDepthFrame, FrameRawType.FreeSurfaceFrame, FrameRawType.TemperatureFrame },
            frames.Select(f => f.FrameType).ToArray());
        // Seven bytes leave half a frame, which is refused with FrameFormatException rather than
        // dropped.
        Assert.Throws<FrameFormatException>(() => api.framesExtrator(bytes.Take(7)));
    }

    [Fact]
    public void WithNoInterfaceTheProgramAsksForItAndShowsItAbsent()
    {
        // No port is given, so the player runs with no interface. Removing \r lets the multi-line
        // expectation match on either line ending.
        string output = Evbetro.Tests.PlayerRun.Run(new[] { "wait 3", "show StatusText", "show IconaConnessioneKO",
            "show IconaConnessioneOK", "show BtnRimozioneSicura" }).Replace("\r", "");

        Assert.Contains("StatusText active=true inHierarchy=true\nText.text = Collegare l'interfaccia USB", output);
        Assert.Contains("IconaConnessioneKO active=true", output);
        Assert.Contains("IconaConnessioneOK active=false", output);
        Assert.Contains("BtnRimozioneSicura active=false", output);
    }
}
