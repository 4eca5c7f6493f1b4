/*
 * Decodes a 92-byte dive header, two bytes longer than the 90-byte layout, into read-only
 * properties and prints them as text. The constructor verifies the length and reads every field at
 * a fixed offset with the LEndTo extension. It maps any decoding failure, including an invalid
 * calendar date, to HeaderFormatException. Fields at offsets 0 through 86 sit where ScubaHeaderRaw
 * reads them, and the checksum moves to offsets 90-91. HeaderDimension reports the size through
 * IHeaderRaw, and ToString also prints the start speed factor alarm flag.
 */
using Evbetro.IrdaApi.Extension;
using Evbetro.IrdaApi.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evbetro.IrdaApi.Data
{
    public class ScubaHeaderRaw1 : IHeaderRaw
    {
        /// <summary>
        /// Buffers of any other length are rejected up front, so the fixed offsets below stay
        /// inside the buffer; the highest bytes read are 90-91.
        /// </summary>
        public const int SCUBA_HEADER_RAW_DIMENSION = 92;


        /// <summary>
        /// Offsets are absolute positions in the buffer, so inserting or widening a field means
        /// moving every later offset.
        /// </summary>
        public ScubaHeaderRaw1(IEnumerable<byte> buffer)
        {
            // Count() enumerates the entire sequence; each later read enumerates it again when it
            // builds its own array.
            if (buffer.Count() != SCUBA_HEADER_RAW_DIMENSION)
                throw new HeaderFormatException();

            // The try covers every read, so index errors from LEndTo and range errors from
            // DateTime are reported the same way.
            try
            {
                Id = buffer.LEndTo<ushort>(0);

                // Both addresses are four-byte unsigned values, at offsets 2-5 and 6-9.
                ProfileStartAddress = buffer.LEndTo<uint>(2);
                ProfileEndAddress = buffer.LEndTo<uint>(6);

                ProfileSampleNumber = buffer.LEndTo<ushort>(10);

                // Year, month and day come from bytes 12-15 and serve both the start and the end
                // timestamp.
                var dateStartYear = buffer.LEndTo<ushort>(12);
                var dateStartMonth = buffer.LEndTo<byte>(14);
                var dateStartDay = buffer.LEndTo<byte>(15);

                var dateStartHour = buffer.LEndTo<byte>(16);
                var dateStartMinute = buffer.LEndTo<byte>(17);


                // A stored month of 13 or a day of 0 makes this constructor throw; seconds are
                // always 0.
                DateStart = new DateTime(dateStartYear, dateStartMonth, dateStartDay, dateStartHour, dateStartMinute, 0);


                dateStartHour = buffer.LEndTo<byte>(18);
                dateStartMinute = buffer.LEndTo<byte>(19);

                // Built from the start date plus the end hour and minute from bytes 18-19.
                DateEnd = new DateTime(dateStartYear, dateStartMonth, dateStartDay, dateStartHour, dateStartMinute, 0);

                // Crossing midnight: start 22:50 and end 01:05 first give an end before the start,
                // so one day is added and the end lands at 01:05 the next day.
                if (DateEnd < DateStart)
                    DateEnd = DateEnd.AddDays(1);


                // The value at offsets 20-21 counts seconds: raw 3600 gives one hour, and raw
                // 65535, the upper limit, gives 18 h 12 min 15 s.
                DiveTime = new TimeSpan(0, 0, buffer.LEndTo<ushort>(20));

                Mode = buffer.LEndTo<byte>(22);

                // Any non-zero byte reads as true.
                StopMode = buffer.LEndTo<bool>(23);

                Altitude = buffer.LEndTo<byte>(24);
                SafetyFactor = buffer.LEndTo<byte>(25);

                Gas1PPO2Max = buffer.LEndTo<byte>(26);
                Gas1O2Perc = buffer.LEndTo<byte>(27);
                Gas2PPO2Max = buffer.LEndTo<byte>(28);
                Gas2O2Perc = buffer.LEndTo<byte>(29);

                Autozero = buffer.LEndTo<ushort>(30);

                CnsStart = buffer.LEndTo<byte>(32);

                RgbnEnne = buffer.LEndTo<byte>(33);
                RgbnPMaxLastDive = buffer.LEndTo<byte>(34);

                // Read as minutes rather than seconds: raw 90 gives 1 h 30 min.
                SurfaceTime = new TimeSpan(0, buffer.LEndTo<ushort>(35), 0);


                // Nine contiguous four-byte unsigned values at 37, 41 and so on up to 69, ending
                // at byte 72.
                Tissue1 = buffer.LEndTo<uint>(37);
                Tissue2 = buffer.LEndTo<uint>(41);
                Tissue3 = buffer.LEndTo<uint>(45);
                Tissue4 = buffer.LEndTo<uint>(49);
                Tissue5 = buffer.LEndTo<uint>(53);
                Tissue6 = buffer.LEndTo<uint>(57);
                Tissue7 = buffer.LEndTo<uint>(61);
                Tissue8 = buffer.LEndTo<uint>(65);
                Tissue9 = buffer.LEndTo<uint>(69);

                MaxDepth = buffer.LEndTo<ushort>(73);
                AverageDepth = buffer.LEndTo<ushort>(75);
                // Signed and stored in tenths: raw -12 gives -1.2f, and raw 250 gives 25.0f.
                MinTemperature = buffer.LEndTo<short>(77) / 10.0f;
                MaxSpeedLvl = buffer.LEndTo<byte>(79);

                // One byte per flag, at offsets 80-84.
                DecoDive = buffer.LEndTo<bool>(80);
                DecoStopTempViolation = buffer.LEndTo<bool>(81);
                DecoStopViolation = buffer.LEndTo<bool>(82);
                MaxPPO2Violation = buffer.LEndTo<bool>(83);
                DeepStopEnable = buffer.LEndTo<bool>(84);

                CnsEnd = buffer.LEndTo<byte>(85);

                StartSpeedFactorAlarmStatus = buffer.LEndTo<bool>(86);

                // Taken from the last two bytes of the 92-byte buffer, where the 90-byte layout
                // keeps its checksum at 88.
                Crc = buffer.LEndTo<ushort>(90);
            }
            catch (Exception)
            {
                // Only the exception type reaches the caller; the inner cause is not passed on.
                throw new HeaderFormatException();
            }

        }



        /// <summary>
        /// Equal to the constant checked in the constructor.
        /// </summary>
        public int HeaderDimension
        {
            get { return SCUBA_HEADER_RAW_DIMENSION; }
        }



        public int Id { get; private set; }

        public uint ProfileStartAddress { get; private set; }
        public uint ProfileEndAddress { get; private set; }

        public int ProfileSampleNumber { get; private set; }

        public DateTime DateStart { get; private set; }
        public DateTime DateEnd { get; private set; }

        public TimeSpan DiveTime { get; private set; }

        public int Mode { get; private set; }
        public bool StopMode { get; private set; }

        public int Altitude { get; private set; }
        public int SafetyFactor { get; private set; }

        public int Gas1PPO2Max { get; private set; }
        public int Gas1O2Perc { get; private set; }
        public int Gas2PPO2Max { get; private set; }
        public int Gas2O2Perc { get; private set; }

        public int Autozero { get; private set; }

        public int CnsStart { get; private set; }

        public int RgbnEnne { get; private set; }
        public int RgbnPMaxLastDive { get; private set; }

        public TimeSpan SurfaceTime { get; private set; }


        public uint Tissue1 { get; private set; }
        public uint Tissue2 { get; private set; }
        public uint Tissue3 { get; private set; }
        public uint Tissue4 { get; private set; }
        public uint Tissue5 { get; private set; }
        public uint Tissue6 { get; private set; }
        public uint Tissue7 { get; private set; }
        public uint Tissue8 { get; private set; }
        public uint Tissue9 { get; private set; }

        public int MaxDepth { get; private set; }
        public int AverageDepth { get; private set; }
        public float MinTemperature { get; private set; }
        public int MaxSpeedLvl { get; private set; }

        public bool DecoDive { get; private set; }
        public bool DecoStopTempViolation { get; private set; }
        public bool DecoStopViolation { get; private set; }
        public bool MaxPPO2Violation { get; private set; }
        public bool DeepStopEnable { get; private set; }

        public int CnsEnd { get; private set; }

        public bool StartSpeedFactorAlarmStatus { get; private set; }

        public int Crc { get; private set; }


        /// <summary>
        /// Joins one labelled line per field. Dive time prints as total minutes, so 90 seconds
        /// shows as 1.5, and booleans print as True or False.
        /// </summary>
        public override string ToString()
        {
            string text = string.Empty;

            text += string.Format("Id: {0} \n", Id);

            text += string.Format("Profile Add: {0} - {1} \n", ProfileStartAddress, ProfileEndAddress);
            text += string.Format("Sample Nr: {0} \n", ProfileSampleNumber);

            text += string.Format("Inizio: {0} \n", DateStart.ToString());
            text += string.Format("Fine: {0} \n", DateEnd.ToString());
            text += string.Format("Durata (Min): {0} \n", DiveTime.TotalMinutes);
            text += string.Format("Modalità: {0} \n", Mode);
            text += string.Format("Stop Mode: {0} \n", StopMode);

            text += string.Format("Altitudine: {0} \n", Altitude);
            text += string.Format("Safety Factor: {0} \n", SafetyFactor);

            text += string.Format("Gas1 PPO2 Max: {0} \n", Gas1PPO2Max);
            text += string.Format("Gas1 O2%: {0} \n", Gas1O2Perc);
            text += string.Format("Gas2 PPO2 Max: {0} \n", Gas2PPO2Max);
            text += string.Format("Gas2 O2%: {0} \n", Gas2O2Perc);

            text += string.Format("Autozero: {0} \n", Autozero);

            text += string.Format("Cns Start: {0} \n", CnsStart);

            text += string.Format("Rgbn-Enne: {0} \n", RgbnEnne);
            text += string.Format("Rgbn - PMax LastDive: {0} \n", RgbnPMaxLastDive);

            text += string.Format("Surface Time: {0} \n", SurfaceTime.TotalMinutes);

            text += string.Format("Tessuti: {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8} \n", Tissue1, Tissue2, Tissue3, Tissue4, Tissue5, Tissue6, Tissue7, Tissue8, Tissue9);

            text += string.Format("Max Depth: {0} \n", MaxDepth);
            text += string.Format("Average Depth: {0} \n", AverageDepth);
            text += string.Format("Min Temperature: {0} \n", MinTemperature);
            text += string.Format("Max Speed Lvl: {0} \n", MaxSpeedLvl);

            text += string.Format("Deco Dive: {0} \n", DecoDive);
            text += string.Format("Deco Stop Temp Violation: {0} \n", DecoStopTempViolation);
            text += string.Format("Deco Stop Violation: {0} \n", DecoStopViolation);
            text += string.Format("Max PPO2 Violation: {0} \n", MaxPPO2Violation);
            text += string.Format("Deep Stop Enable: {0} \n", DeepStopEnable);

            text += string.Format("CNS End: {0} \n", CnsEnd);

            text += string.Format("Start Speed Factor Alarm Status: {0} \n", StartSpeedFactorAlarmStatus);

            text += string.Format("CRC: {0} \n", Crc);

            return text;
        }


    }
}
