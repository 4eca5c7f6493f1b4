/*
 * Decodes a fixed 38-byte gauge header record into read-only properties, all set once in the
 * constructor. After an exact length check, each field is read at a fixed offset with LEndTo. The
 * start and end times are built from one shared date, and the dive time and a chrono value become
 * TimeSpans. Any failure while reading is reported as HeaderFormatException, and ToString renders
 * the fields as labelled text lines.
 */
using Evbetro.IrdaApi.Extension;
using Evbetro.IrdaApi.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evbetro.IrdaApi.Data
{
    /// <summary>
    /// This raw type is applyed for:
    /// 1=  ...
    /// 2= any new codes
    /// </summary>
    public class GaugeHeaderRaw : IHeaderRaw
    {
        /// <summary>
        /// Exact byte length the constructor requires; the Crc occupies offsets 36–37.
        /// </summary>
        public const int GAUGE_HEADER_RAW_DIMENSION = 38;

        #region public properties
        public int HeaderDimension
        {
            get { return GaugeHeaderRaw.GAUGE_HEADER_RAW_DIMENSION; }
        }

        public int Id { get; private set; }

        public uint ProfileStartAddress { get; private set; }

        public uint ProfileEndAddress { get; private set; }

        public int ProfileSampleNumber { get; private set; }

        public DateTime DateStart { get; private set; }

        public DateTime DateEnd { get; private set; }

        public TimeSpan DiveTime { get; private set; }

        public int Autozero { get; private set; }

        public int MaxDepth { get; private set; }

        public int AverageDepth { get; private set; }

        public float MinTemperature { get; private set; }

        public int MaxSpeedLvl { get; private set; }

        public TimeSpan LastChrono { get; private set; }

        public int Crc { get; private set; }
        #endregion

        /// <summary>
        /// Initialize a new istance of GaugeHeaderRaw taking as input the buffer, and so arranging it
        /// </summary>
        /// <param name="buffer">Input Buffer coming from computer</param>
        /// <exception cref="HeaderFormatException">Buffer input doesn't respect code semantic</exception>
        public GaugeHeaderRaw(IEnumerable<byte> buffer)
        {
            // The length is checked before any field is read, so a buffer of any other size fails
            // without a partial decode.
            if (buffer.Count() != GaugeHeaderRaw.GAUGE_HEADER_RAW_DIMENSION)
                throw new HeaderFormatException();
            try
            {
                Id = buffer.LEndTo<UInt16>(0);
                ProfileStartAddress = buffer.LEndTo<UInt32>(2);
                ProfileEndAddress = buffer.LEndTo<UInt32>(6);
                ProfileSampleNumber = buffer.LEndTo<UInt16>(10);
                // Both times share the year (12–13), month (14) and day (15); start hour and
                // minute are at 16–17, end hour and minute at 18–19, and seconds are always 0.
                Int32 year = buffer.LEndTo<UInt16>(12); int month = buffer.LEndTo<byte>(14); int day = buffer.LEndTo<byte>(15); int h = buffer.LEndTo<byte>(16); int m = buffer.LEndTo<byte>(17);
                DateStart = new DateTime(year, month, day, h, m, 0);
                h = buffer.LEndTo<byte>(18); m = buffer.LEndTo<byte>(19);
                DateEnd = new DateTime(year, month, day, h, m, 0);
                // A shared date means an end earlier than the start is treated as past midnight:
                // start 23:55 and end 00:10 give a 15-minute span ending on the next day.
                if (DateEnd < DateStart) DateEnd = DateEnd.AddDays(1d); //mezzanotte
                // Dive time is a 16-bit count of seconds, at most 65535 s; a raw 2700 gives 45
                // minutes.
                DiveTime = new TimeSpan(0, 0, buffer.LEndTo<ushort>(20));
                Autozero = buffer.LEndTo<UInt16>(22);
                MaxDepth = buffer.LEndTo<UInt16>(24);
                AverageDepth = buffer.LEndTo<UInt16>(26);
                // Signed tenths: a raw 183 gives 18.3 and a raw -15 gives -1.5.
                MinTemperature = (float) buffer.LEndTo<Int16>(28) / 10f;
                MaxSpeedLvl = buffer.LEndTo<byte>(30);
                // The chrono is hours from bytes 31–32, minutes from 33 and seconds from 34;
                // TimeSpan carries over out-of-range parts, so 1 h, 75 min and 0 s give 2:15:00.
                LastChrono = new TimeSpan(buffer.LEndTo<UInt16>(31), buffer.LEndTo<byte>(33), buffer.LEndTo<byte>(34));
                // Byte 35 is skipped. The Crc is kept as read and not verified here.
                this.Crc = buffer.LEndTo<UInt16>(36);
            }
            catch (Exception)
            {
                // Any exception from the reads or from DateTime, such as day 0, surfaces as
                // HeaderFormatException without the inner exception.
                throw new HeaderFormatException();
            }
        }

        /// <summary>
        /// Builds one line per field ending in "\n"; the dive time is shown in minutes, and the
        /// chrono in TimeSpan's default format.
        /// </summary>
        public override string ToString()
        {
            String res = String.Empty;
            res += String.Format("Id: {0} \n", Id);
            res += String.Format("Profile Add: {0} - {1} \n", ProfileStartAddress, ProfileEndAddress);
            res += String.Format("Sample Nr: {0} \n", ProfileSampleNumber);
            res += String.Format("Inizio: {0} \n", DateStart.ToString());
            res += String.Format("Fine: {0} \n", DateEnd.ToString());
            res += String.Format("Durata (Min): {0} \n", DiveTime.TotalMinutes);
            res += String.Format("Autozero: {0} \n", Autozero);
            res += String.Format("Max Depth: {0} \n", MaxDepth);
            res += String.Format("Average Depth: {0} \n", AverageDepth);
            res += String.Format("Min Temperature: {0} \n", MinTemperature);
            res += String.Format("Max Speed Lvl: {0} \n", MaxSpeedLvl);
            res += String.Format("Cronometro: {0} \n", LastChrono);
            res += String.Format("CRC: {0} \n", Crc);
            return res;
        }
    }
}
