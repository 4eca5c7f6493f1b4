/*
 * Decodes a fixed 38-byte header record into read-only properties, with the same layout as
 * FreeHeaderRaw for bytes 0–30, plus a best-dip duration at 31–32 and the Crc moved to 36–37. The
 * constructor rejects any other length, reads each field at its offset with LEndTo, and wraps
 * every parsing failure in HeaderFormatException. ToString lists the decoded values, giving the
 * best-dip time in seconds and the other durations in minutes.
 */
using Evbetro.IrdaApi.Extension;
using Evbetro.IrdaApi.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evbetro.IrdaApi.Data
{
    public class FreeHeaderRaw1 : IHeaderRaw
    {
        /// <summary>
        /// Exact byte length the constructor accepts; four bytes longer than FreeHeaderRaw, with
        /// the Crc in the last two bytes.
        /// </summary>
        public const int FREE_HEADER_RAW_DIMENSION = 38;

        #region public properties
        public int HeaderDimension
        {
            get { return FREE_HEADER_RAW_DIMENSION; }
        }

        public int Id { get; private set; }

        public uint ProfileStartAddress { get; private set; }

        public uint ProfileEndAddress { get; private set; }

        public int ProfileSampleNumber { get; private set; }

        public DateTime DateStart { get; private set; }

        public DateTime DateEnd { get; private set; }

        public TimeSpan SessionTime { get; private set; }

        public int DiveNumber { get; private set; }

        public int MaxDepth { get; private set; }

        public float MinTemperature { get; private set; }

        public TimeSpan SurfaceTime { get; private set; }

        public TimeSpan DiveTime { get; private set; }

        public TimeSpan BestDipTime { get; private set; }

        public int Crc { get; private set; }
        #endregion

        #region contructor
        /// <summary>
        /// Initialize a new istance taking as input the buffer, and so arranging it
        /// </summary>
        /// <param name="buffer">Input Buffer coming from computer</param>
        /// <exception cref="HeaderFormatException">Buffer input doesn't respect code semantic</exception>
        public FreeHeaderRaw1(IEnumerable<byte> buffer)
        {
            // The length check runs before any read, so a 34-byte buffer meant for FreeHeaderRaw
            // is rejected here.
            if (buffer.Count() != FreeHeaderRaw1.FREE_HEADER_RAW_DIMENSION)
                throw new HeaderFormatException();
            try
            {
                this.Id = buffer.LEndTo<ushort>(0);
                this.ProfileStartAddress = buffer.LEndTo<uint>(2);
                this.ProfileEndAddress = buffer.LEndTo<uint>(6);
                this.ProfileSampleNumber = buffer.LEndTo<ushort>(10);
                // Year is 16 bits at 12–13, then single bytes for month, day, start hour and start
                // minute; the end time reuses the same date with its own hour and minute from
                // 18–19.
                Int32 year = buffer.LEndTo<ushort>(12); int month = buffer.LEndTo<byte>(14); int day = buffer.LEndTo<byte>(15); int h = buffer.LEndTo<byte>(16); int m = buffer.LEndTo<byte>(17);
                DateStart = new DateTime(year, month, day, h, m, 0);
                h = buffer.LEndTo<byte>(18); m = buffer.LEndTo<byte>(19);
                DateEnd = new DateTime(year, month, day, h, m, 0);
                // An end time before the start time is moved one day forward: start 23:40 and end
                // 00:05 give a 25-minute span that crosses midnight.
                if (DateEnd < DateStart) DateEnd = DateEnd.AddDays(1d); //mezzanotte
                SessionTime = new TimeSpan(0, 0, buffer.LEndTo<ushort>(20));
                DiveNumber = buffer.LEndTo<byte>(22);
                MaxDepth = buffer.LEndTo<ushort>(23);
                // Signed tenths: a raw -40 gives -4.0, so temperatures below zero decode
                // correctly.
                MinTemperature = (float)buffer.LEndTo<short>(25) / 10f;
                SurfaceTime = new TimeSpan(0, 0, buffer.LEndTo<ushort>(27));
                DiveTime = new TimeSpan(0, 0, buffer.LEndTo<ushort>(29));
                // Best-dip time is a 16-bit count of seconds, at most 65535 s; a raw 95 gives 1
                // minute 35 seconds.
                BestDipTime = new TimeSpan(0, 0, buffer.LEndTo<ushort>(31));
                // Bytes 33–35 are skipped. The Crc is read from the last two bytes and kept as is;
                // it is not verified here.
                this.Crc = buffer.LEndTo<ushort>(36);
            }
            catch (Exception)
            {
                // Errors such as an invalid date from DateTime are turned into
                // HeaderFormatException, so callers see one exception type for every bad header.
                throw new HeaderFormatException();
            }
        }
        #endregion

        /// <summary>
        /// Builds one line per field ending in "\n"; dates use the current culture's default
        /// format, and TotalMinutes can show fractions, such as 1.5 for 90 seconds.
        /// </summary>
        public override string ToString()
        {
            String res = String.Empty;
            res += String.Format("Id: {0} \n", Id);
            res += String.Format("Profile Add: {0} - {1} \n", ProfileStartAddress, ProfileEndAddress);
            res += String.Format("Sample Nr: {0} \n", ProfileSampleNumber);
            res += String.Format("Inizio: {0} \n", DateStart.ToString());
            res += String.Format("Fine: {0} \n", DateEnd.ToString());
            res += String.Format("Durata sessione (Min): {0} \n", SessionTime.TotalMinutes);
            res += String.Format("Numero tuffi: {0} \n", DiveNumber);
            res += String.Format("Max Depth: {0} \n", MaxDepth);
            res += String.Format("Min Temperature: {0} \n", MinTemperature);
            res += String.Format("Tempo di superficie(Min): {0} \n", SurfaceTime.TotalMinutes);
            res += String.Format("Tempo di profondità(Min): {0} \n", DiveTime.TotalMinutes);
            res += String.Format("Tempo del tuffo più lungo in secondi(Sec): {0} \n", BestDipTime.TotalSeconds);
            res += String.Format("CRC: {0} \n", Crc);
            return res;
        }
    }
}
