using System;

namespace Evbetro.IrdaApi
{
    /// <summary>
    /// Start value of the CRC-16 (MinProt and XModem Crc16Ccitt).
    /// </summary>
    public enum InitialCrcValue
    {
        Zeros = 0
    }

    /// <summary>
    /// Outcome of an IrdaApi operation (IrdaResult.ErrorCode).
    /// </summary>
    public enum ErrorCodeType
    {
        NoError,
        GenericError,
        SerialPortNotSet,
        CommunicationBusy,
        TimeoutComunication
    }

    /// <summary>
    /// Unit system of the device, as the byte of RD_UM_SYSTEM / WR_UM_SYSTEM.
    /// </summary>
    public enum UMSystemType
    {
        SI = 0,
        Imperial = 1
    }

    /// <summary>
    /// Time format of the device, as the byte of RD_TIME_FORMAT / WR_TIME_FORMAT.
    /// </summary>
    public enum TimeFormatType
    {
        H24 = 0,
        H12 = 1
    }

    /// <summary>
    /// Type of a profile frame: its two low bits.
    /// </summary>
    public enum FrameRawType
    {
        ScubaDepthFrame = 0,
        FreeDepthFrame = 1,
        FreeSurfaceFrame = 2,
        TemperatureFrame = 3
    }

    /// <summary>
    /// Dive type in a logbook header (byte 2 of the mini header).
    /// </summary>
    public enum HeaderRawType
    {
        Air = 0,
        Ean = 1,
        Free = 2,
        Gauge = 3
    }

    /// <summary>
    /// A profile frame that cannot be decoded.
    /// </summary>
    public class FrameFormatException : Exception
    {
    }

    /// <summary>
    /// A logbook header of the wrong length or that cannot be decoded.
    /// </summary>
    public class HeaderFormatException : Exception
    {
    }
}
