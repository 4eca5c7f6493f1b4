/*
 * Decodes a fixed 34-byte header record from the device into read-only properties, all set once in
 * the constructor. The constructor checks the length first. It then reads each field at a fixed
 * byte offset with LEndTo, builds the start and end times from one shared date, and turns second
 * counts into TimeSpan values. Any failure while reading is reported as HeaderFormatException, and
 * ToString renders the fields as labelled text lines.
 */
using Evbetro.IrdaApi.Extension;
using Evbetro.IrdaApi.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evbetro.IrdaApi.Data
{
    public class FreeHeaderRaw : IHeaderRaw
    {
        /// <summary>
        /// Exact byte length the constructor requires; the last field, Crc, sits at offsets 32–33.
        /// </summary>
        public const int FREE_HEADER_RAW_DIMENSION = 34;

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

        public int Crc { get; private set; }
        #endregion

        #region contructor
        /// <summary>
        /// Initialize a new istance taking as input the buffer, and so arranging it
        /// </summary>
        /// <param name="buffer">Input Buffer coming from computer</param>
        /// <exception cref="HeaderFormatException">Buffer input doesn't respect code semantic</exception>
        public FreeHeaderRaw(IEnumerable<byte> buffer)
        {
            // The length is checked before any field is read, so a 33- or 35-byte buffer is
            // rejected at once.
            if (buffer.Count() != FreeHeaderRaw.FREE_HEADER_RAW_DIMENSION)
                throw new HeaderFormatException();
            try
            {
                this.Id = buffer.LEndTo<ushort>(0);
                this.ProfileStartAddress = buffer.LEndTo<uint>(2);
                this.ProfileEndAddress = buffer.LEndTo<uint>(6);
                this.ProfileSampleNumber = buffer.LEndTo<ushort>(10);
                // Start and end share the year, month and day from bytes 12–15 and differ only in
                // hour and minute (16–17 for start, 18–19 for end); seconds are always 0.
                Int32 year = buffer.LEndTo<ushort>(12); int month = buffer.LEndTo<byte>(14); int day = buffer.LEndTo<byte>(15); int h = buffer.LEndTo<byte>(16); int m = buffer.LEndTo<byte>(17);
                DateStart = new DateTime(year, month, day, h, m, 0);
                h = buffer.LEndTo<byte>(18); m = buffer.LEndTo<byte>(19);
                DateEnd = new DateTime(year, month, day, h, m, 0);
                // Only hour and minute are stored for the end, so an end earlier than the start is
                // taken as past midnight: start 23:50 and end 00:20 give an end on the next day,
                // 30 minutes later.
                if (DateEnd < DateStart) DateEnd = DateEnd.AddDays(1d); //mezzanotte
                // Durations at offsets 20, 27 and 29 are whole seconds in an unsigned 16-bit
                // value, so each is at most 65535 s, about 18.2 hours.
                SessionTime = new TimeSpan(0, 0, buffer.LEndTo<ushort>(20));
                DiveNumber = buffer.LEndTo<byte>(22);
                MaxDepth = buffer.LEndTo<ushort>(23);
                // Temperature is a signed count of tenths: a raw -123 gives -12.3 and a raw 215
                // gives 21.5.
                MinTemperature = (float)buffer.LEndTo<short>(25) / 10f;
                SurfaceTime = new TimeSpan(0, 0, buffer.LEndTo<ushort>(27));
                DiveTime = new TimeSpan(0, 0, buffer.LEndTo<ushort>(29));
                // Byte 31 is skipped. The Crc is stored as read; nothing here checks it against
                // the other bytes.
                this.Crc = buffer.LEndTo<ushort>(32);
            }
            catch (Exception)
            {
                // Any exception from the reads or from DateTime, such as month 13 or day 31 in
                // April, surfaces as HeaderFormatException, and the inner exception is not kept.
                throw new HeaderFormatException();
            }
        }
        #endregion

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
            res += String.Format("CRC: {0} \n", Crc);
            return res;
        }
    }
}
