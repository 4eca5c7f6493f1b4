/*
 * Maps one row of the ScubaDive table onto a BaseObject subclass. FromRecToObject and FromObjToRec
 * copy the columns by name between the row and the private fields. Three array-valued settings are
 * stored as ';'-joined strings, and the typed properties parse or rebuild those strings on each
 * access. Two durations are stored as tick counts and exposed as TimeSpan. The static
 * fillScubaDive loads the connected device's dives, with site name and coordinates, into that
 * device's DtScuba; GetFirst returns the dive with the highest ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalsavex.Data;
using UnityEngine;

namespace Evbetro.Data
{
    public class ScubaDive : BaseObject
    {
        /// <summary>
        /// FromRecToObject, FromObjToRec and Clear do not touch this collection, so the row mapping
        /// neither fills nor saves these points.
        /// </summary>
        public virtual ICollection<ScubaProfilePoint> ProfilePoints { get; set; }

        /// <summary>
        /// Comma-separated property paths. IncludeAllProperty is IncludePlaceProperty plus Diver,
        /// Device and ProfilePoints, and both strings end with a trailing comma.
        /// </summary>
        public const string IncludeAllProperty = "Place,Place.Location,Place.Location.Nation,Diver,Device,ProfilePoints,";
        public const string IncludePlaceProperty = "Place,Place.Location,Place.Location.Nation,";

        private int pnID;
        private int pnProgressiveNumber;
        private int pnDiveType;
        private string psDiveStart;
        /// <summary>
        /// The duration is kept as TimeSpan ticks (100 ns units) so it fits a single long column;
        /// DiveLenght converts to and from it.
        /// </summary>
        private long pnDiveLenghtTicks;
        private int pnWeather;
        private float pnAirTemperature;
        private int pnCurrent;
        private int pnVisibility;
        private int pnCNSStart;
        private int pnRgbm_Enne;
        private int pnLvlAltitudine;
        private int pnLvlSafetyFactor;
        private int pnDeepStopEnabled;
        /// <summary>
        /// These are the text forms of the three arrays, with elements joined by ';'. The row
        /// mapping reads and writes these strings, not the arrays below.
        /// </summary>
        private string psMixPercOssigenoSerialize;
        private string psMixPPO2MaxSerialize;
        private string psPTissueStartSerialize;
        private long pnSurfaceTimeTicks;
        private int pnPMaxPrecedente;
        private string psNote;
        private int pnID_Subacqueo;
        private int pnID_Sito;
        private string psID_Device;
        private string psNomeSub;
        private int pnTotalElapsedSeconds;
        private int pnStopMode;
        private int pnDecoStopViolation;
        private int pnDecoStopTempViolation;
        private int pnStartSpeedFactorAlarmStatus;

        /// <summary>
        /// Only the array property setters assign these fields, and nothing reads them back: the
        /// getters reparse the strings instead.
        /// </summary>
        private double[] pTissueStart;
        private int[] mixPercOssigeno;
        private float[] mixPPO2Max;

        public ScubaDive(DB db) : base(db) { }
        /// <summary>
        /// Hands the base constructor the condition text for that ID, e.g. "ID=15" for Id 15.
        /// </summary>
        public ScubaDive(int Id, DB db) : base("ID=" + Id, db) { }
        public ScubaDive(DataRow dr, DB db) : base(dr, db) { }

        public int mnID
        {
            get { return pnID; }
            set { pnID = value; }
        }

        public int mnProgressiveNumber
        {
            get { return pnProgressiveNumber; }
            set { pnProgressiveNumber = value; }
        }

        public int mnDiveType
        {
            get { return pnDiveType; }
            set { pnDiveType = value; }
        }

        public string msDiveStart
        {
            get { return psDiveStart; }
            set { psDiveStart = value; }
        }

        public long mnDiveLenghtTicks
        {
            get { return pnDiveLenghtTicks; }
            set { pnDiveLenghtTicks = value; }
        }

        public int mnWeather
        {
            get { return pnWeather; }
            set { pnWeather = value; }
        }

        public float mnAirTemperature
        {
            get { return pnAirTemperature; }
            set { pnAirTemperature = value; }
        }

        public int mnCurrent
        {
            get { return pnCurrent; }
            set { pnCurrent = value; }
        }

        public int mnVisibility
        {
            get { return pnVisibility; }
            set { pnVisibility = value; }
        }

        public int mnCNSStart
        {
            get { return pnCNSStart; }
            set { pnCNSStart = value; }
        }

        public int mnRgbm_Enne
        {
            get { return pnRgbm_Enne; }
            set { pnRgbm_Enne = value; }
        }

        public int mnLvlAltitudine
        {
            get { return pnLvlAltitudine; }
            set { pnLvlAltitudine = value; }
        }

        public int mnLvlSafetyFactor
        {
            get { return pnLvlSafetyFactor; }
            set { pnLvlSafetyFactor = value; }
        }

        public int mnDeepStopEnabled
        {
            get { return pnDeepStopEnabled; }
            set { pnDeepStopEnabled = value; }
        }

        public string msMixPercOssigenoSerialize
        {
            get { return psMixPercOssigenoSerialize; }
            set { psMixPercOssigenoSerialize = value; }
        }

        public string msMixPPO2MaxSerialize
        {
            get { return psMixPPO2MaxSerialize; }
            set { psMixPPO2MaxSerialize = value; }
        }

        public string msPTissueStartSerialize
        {
            get { return psPTissueStartSerialize; }
            set { psPTissueStartSerialize = value; }
        }

        public long mnSurfaceTimeTicks
        {
            get { return pnSurfaceTimeTicks; }
            set { pnSurfaceTimeTicks = value; }
        }

        public int mnPMaxPrecedente
        {
            get { return pnPMaxPrecedente; }
            set { pnPMaxPrecedente = value; }
        }

        public string msNote
        {
            get { return psNote; }
            set { psNote = value; }
        }

        public int mnID_Subacqueo
        {
            get { return pnID_Subacqueo; }
            set { pnID_Subacqueo = value; }
        }

        public int mnID_Sito
        {
            get { return pnID_Sito; }
            set { pnID_Sito = value; }
        }

        public string msID_Device
        {
            get { return psID_Device; }
            set { psID_Device = value; }
        }

        public TimeSpan DiveLenght
        {
            // TimeSpan.FromTicks rebuilds the duration from the stored long. 27,000,000,000 ticks
            // reads as 45 minutes, and setting 45 minutes stores that number back.
            get { return TimeSpan.FromTicks(pnDiveLenghtTicks); }
            set { pnDiveLenghtTicks = value.Ticks; }
        }

        public TimeSpan SurfaceTime
        {
            // Uses the same ticks scheme as DiveLenght, for the SurfaceTimeTicks column; e.g. 1 h
            // 30 min is stored as 54,000,000,000.
            get { return TimeSpan.FromTicks(pnSurfaceTimeTicks); }
            set { pnSurfaceTimeTicks = value.Ticks; }
        }
 
        public double[] PTissueStart
        {
            get { return Array.ConvertAll(psPTissueStartSerialize.Split(';'), Convert.ToDouble); }
            set
            {
                pTissueStart = value;
                // Stores the array and rewrites the serialized text from each value's
                // current-culture ToString, joined by ';'. With '.' as the decimal separator,
                // {1.5, 2.25} becomes "1.5;2.25". A null array throws in Select.
                psPTissueStartSerialize = string.Join(";", pTissueStart.Select(p => p.ToString()).ToArray());
            }
        }

        public int[] MixPercOssigeno
        {
            // Parses the ';'-separated text into ints, e.g. "21;32;100" into {21, 32, 100}. Empty
            // or null text fails as it does for PTissueStart, and a piece with a decimal part
            // throws FormatException.
            get { return Array.ConvertAll(psMixPercOssigenoSerialize.Split(';'), Convert.ToInt32); }
            set
            {
                mixPercOssigeno = value;
                // Rebuilds the text from the integers, so {21, 32} is written as "21;32".
                psMixPercOssigenoSerialize = string.Join(";", mixPercOssigeno.Select(p => p.ToString()).ToArray());
            }
        }

        public float[] MixPPO2Max
        {
            get { return Array.ConvertAll(psMixPPO2MaxSerialize.Split(';'), target => (float)Convert.ToDouble(target)); }
            set
            {
                mixPPO2Max = value;
                // Floats are written with float.ToString, so {1.4f, 1.6f} becomes "1.4;1.6" where
                // '.' is the decimal separator.
                psMixPPO2MaxSerialize = string.Join(";", mixPPO2Max.Select(p => p.ToString()).ToArray());
            }
        }

        public string msNomeSub
        {
            get { return psNomeSub; }
            set { psNomeSub = value; }
        }

        public int mnTotalElapsedSeconds
        {
            get { return pnTotalElapsedSeconds; }
            set { pnTotalElapsedSeconds = value; }
        }

        public int mnStopMode
        {
            get { return pnStopMode; }
            set { pnStopMode = value; }
        }

        public int mnDecoStopViolation
        {
            get { return pnDecoStopViolation; }
            set { pnDecoStopViolation = value; }
        }

        public int mnDecoStopTempViolation
        {
            get { return pnDecoStopTempViolation; }
            set { pnDecoStopTempViolation = value; }
        }

        public int mnStartSpeedFactorAlarmStatus
        {
            get { return pnStartSpeedFactorAlarmStatus; }
            set { pnStartSpeedFactorAlarmStatus = value; }
        }

        /// <summary>
        /// The ID as text: 57 gives "57", and a cleared object gives "-2147483648".
        /// </summary>
        public override string Key { get { return mnID.ToString(); } }

        protected override bool isPkIdentity { get { return true; } }

        public override string ObjectName { get { return "ScubaDive"; } }

        public override string Tablekey { get { return "ID"; } }

        public override string Tablename { get { return "ScubaDive"; } }

        /// <summary>
        /// Copies every column by name from moRiga into the backing fields, including the three
        /// serialized strings. The array properties reflect the row only after this runs.
        /// </summary>
        public override void FromRecToObject()
        {
            DB.GetDbValue(moRiga["ID"], ref pnID);
            DB.GetDbValue(moRiga["ProgressiveNumber"], ref pnProgressiveNumber);
            DB.GetDbValue(moRiga["DiveType"], ref pnDiveType);
            DB.GetDbValue(moRiga["DiveStart"], ref psDiveStart);
            DB.GetDbValue(moRiga["DiveLenghtTicks"], ref pnDiveLenghtTicks);
            DB.GetDbValue(moRiga["Weather"], ref pnWeather);
            DB.GetDbValue(moRiga["AirTemperature"], ref pnAirTemperature);
            DB.GetDbValue(moRiga["Current"], ref pnCurrent);
            DB.GetDbValue(moRiga["Visibility"], ref pnVisibility);
            DB.GetDbValue(moRiga["CNSStart"], ref pnCNSStart);
            DB.GetDbValue(moRiga["Rgbm_Enne"], ref pnRgbm_Enne);
            DB.GetDbValue(moRiga["LvlAltitudine"], ref pnLvlAltitudine);
            DB.GetDbValue(moRiga["LvlSafetyFactor"], ref pnLvlSafetyFactor);
            DB.GetDbValue(moRiga["DeepStopEnabled"], ref pnDeepStopEnabled);
            DB.GetDbValue(moRiga["MixPercOssigenoSerialize"], ref psMixPercOssigenoSerialize);
            DB.GetDbValue(moRiga["MixPPO2MaxSerialize"], ref psMixPPO2MaxSerialize);
            DB.GetDbValue(moRiga["PTissueStartSerialize"], ref psPTissueStartSerialize);
            DB.GetDbValue(moRiga["SurfaceTimeTicks"], ref pnSurfaceTimeTicks);
            DB.GetDbValue(moRiga["PMaxPrecedente"], ref pnPMaxPrecedente);
            DB.GetDbValue(moRiga["Note"], ref psNote);
            DB.GetDbValue(moRiga["ID_Subacqueo"], ref pnID_Subacqueo);
            DB.GetDbValue(moRiga["ID_Sito"], ref pnID_Sito);
            DB.GetDbValue(moRiga["ID_Device"], ref psID_Device);
            DB.GetDbValue(moRiga["NomeSub"], ref psNomeSub);
            DB.GetDbValue(moRiga["TotalElapsedSeconds"], ref pnTotalElapsedSeconds);
            DB.GetDbValue(moRiga["StopMode"], ref pnStopMode);
            DB.GetDbValue(moRiga["DecoStopViolation"], ref pnDecoStopViolation);
            DB.GetDbValue(moRiga["DecoStopTempViolation"], ref pnDecoStopTempViolation);
            DB.GetDbValue(moRiga["StartSpeedFactorAlarmStatus"], ref pnStartSpeedFactorAlarmStatus);
        }

        /// <summary>
        /// Writes each field back under the same column names FromRecToObject reads. The arrays
        /// reach the row only through their serialized strings, so an array property must be
        /// assigned, not its returned array edited, before this call.
        /// </summary>
        public override void FromObjToRec()
        {
            moRiga["ID"] = DB.SetDbValue(mnID, false);
            moRiga["ProgressiveNumber"] = DB.SetDbValue(mnProgressiveNumber, false);
            moRiga["DiveType"] = DB.SetDbValue(mnDiveType, true);
            moRiga["DiveStart"] = DB.SetDbValue(msDiveStart, true);
            moRiga["DiveLenghtTicks"] = DB.SetDbValue(mnDiveLenghtTicks, false);
            moRiga["Weather"] = DB.SetDbValue(mnWeather, true);
            moRiga["AirTemperature"] = DB.SetDbValue(mnAirTemperature, false);
            moRiga["Current"] = DB.SetDbValue(mnCurrent, false);
            moRiga["Visibility"] = DB.SetDbValue(mnVisibility, false);
            moRiga["CNSStart"] = DB.SetDbValue(mnCNSStart, true);
            moRiga["Rgbm_Enne"] = DB.SetDbValue(mnRgbm_Enne, true);
            moRiga["LvlAltitudine"] = DB.SetDbValue(mnLvlAltitudine, false);
            moRiga["LvlSafetyFactor"] = DB.SetDbValue(mnLvlSafetyFactor, false);
            moRiga["DeepStopEnabled"] = DB.SetDbValue(mnDeepStopEnabled, false);
            moRiga["MixPercOssigenoSerialize"] = DB.SetDbValue(msMixPercOssigenoSerialize, true);
            moRiga["MixPPO2MaxSerialize"] = DB.SetDbValue(msMixPPO2MaxSerialize, true);
            moRiga["PTissueStartSerialize"] = DB.SetDbValue(msPTissueStartSerialize, true);
            moRiga["SurfaceTimeTicks"] = DB.SetDbValue(mnSurfaceTimeTicks, false);
            moRiga["PMaxPrecedente"] = DB.SetDbValue(mnPMaxPrecedente, false);
            moRiga["Note"] = DB.SetDbValue(msNote, true);
            moRiga["ID_Subacqueo"] = DB.SetDbValue(mnID_Subacqueo, false);
            moRiga["ID_Sito"] = DB.SetDbValue(mnID_Sito, false);
            moRiga["ID_Device"] = DB.SetDbValue(msID_Device, false);
            moRiga["NomeSub"] = DB.SetDbValue(msNomeSub, false);
            moRiga["TotalElapsedSeconds"] = DB.SetDbValue(mnTotalElapsedSeconds, false);
            moRiga["StopMode"] = DB.SetDbValue(mnStopMode, false);
            moRiga["DecoStopViolation"] = DB.SetDbValue(mnDecoStopViolation, false);
            moRiga["DecoStopTempViolation"] = DB.SetDbValue(mnDecoStopTempViolation, false);
            moRiga["StartSpeedFactorAlarmStatus"] = DB.SetDbValue(mnStartSpeedFactorAlarmStatus, false);
        }

        /// <summary>
        /// Resets numbers to 0 and text to empty, with two exceptions: the ID goes to
        /// Int32.MinValue and the device id to the text "0". The three serialized strings become
        /// empty, so the array getters throw until those strings are set again.
        /// </summary>
        public override void Clear()
        {
            pnID = Int32.MinValue;
            pnProgressiveNumber = 0;
            pnDiveType = 0;
            psDiveStart = string.Empty;
            pnDiveLenghtTicks = 0;
            pnWeather = 0;
            pnAirTemperature = 0;
            pnCurrent = 0;
            pnVisibility = 0;
            pnCNSStart = 0;
            pnRgbm_Enne = 0;
            pnLvlAltitudine = 0;
            pnLvlSafetyFactor = 0;
            pnDeepStopEnabled = 0;
            psMixPercOssigenoSerialize = string.Empty;
            psMixPPO2MaxSerialize = string.Empty;
            psPTissueStartSerialize = string.Empty;
            pnSurfaceTimeTicks = 0;
            pnPMaxPrecedente = 0;
            psNote = string.Empty;
            pnID_Subacqueo = 0;
            pnID_Sito = 0;
            psID_Device = "0";
            psNomeSub = string.Empty;
            pnTotalElapsedSeconds = 0;
            pnStopMode = 0;
            pnDecoStopViolation = 0;
            pnDecoStopTempViolation = 0;
            pnStartSpeedFactorAlarmStatus = 0;
        }

        public override bool Validate()
        {
            return true;
        }

        /// <summary>
        /// Touches no database when no device is connected. Otherwise it replaces that device's
        /// DtScuba with its dives, highest ProgressiveNumber first.
        /// </summary>
        public static void fillScubaDive()
        {
            if (Globals.ConnectedDevice != null)
            {
                Globals.Db.Open();
                try
                {
                    // The filter compares ID_Device with the connected device's serial number
                    // after TextToDb formats it for the SQL text. The LEFT JOIN keeps dives whose
                    // site row is missing, with nome_sito, latitudine and longitudine then null.
                    // Current is bracketed so it is read as a column name.
                    Globals.ConnectedDevice.DtScuba = Globals.Db.GetDataTable("SELECT ScubaDive.ID, ID_Sito, ID_Subacqueo, ScubaDive.NomeSub, ProgressiveNumber, DiveType, DiveStart, DiveLenghtTicks, Weather, AirTemperature, [Current], Visibility, CNSStart, Rgbm_Enne, LvlAltitudine, LvlSafetyFactor, DeepStopEnabled, MixPercOssigenoSerialize, MixPPO2MaxSerialize, SurfaceTimeTicks, PMaxPrecedente, PTissueStartSerialize, Note, ID_Device, Siti.nome_sito, Siti.latitudine, Siti.longitudine FROM ScubaDive LEFT JOIN Siti ON ScubaDive.ID_Sito = Siti.ID LEFT JOIN Device ON ScubaDive.ID_Device = Device.serial_number " +
                        " WHERE ScubaDive.ID_Device=" + Globals.Db.DBFormat.TextToDb(Globals.ConnectedDevice.msserial_number) + " ORDER BY ProgressiveNumber DESC");
                }
                finally
                {
                    // Closing in finally releases the connection even if the query throws; the
                    // exception then leaves the method before the debug log.
                    Globals.Db.Close();
                }
            }

            // The device check is repeated because the count is read through ConnectedDevice,
            // which is null when no load took place.
            if (Globals.isDebug && Globals.ConnectedDevice != null)
            {
                Debug.Log(Globals.ConnectedDevice.DtScuba.Rows.Count + " record Scuba Dive");
            }
        }

        public static bool RisultaUtilizzato(DB db, int ID)
        {
            try
            {
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }

        public static ScubaDive GetFirst(DB db)
        {
            // Descending order with LIMIT 1 selects the row with the highest ID, so the name
            // notwithstanding, this returns the last dive by ID.
            string sQry = "SELECT ID FROM ScubaDive ORDER BY ID DESC LIMIT 1";
            DataRow dr = null;

            try
            {
                db.Open();
                try
                {
                    dr = db.GetDataRow(sQry);
                }
                finally
                {
                    db.Close();
                }

                if (dr != null && !ReferenceEquals(dr, DBNull.Value))
                {
                    // Only the ID is fetched; the dive itself is built through the Id constructor,
                    // which receives "ID=" plus that value.
                    return new ScubaDive(Convert.ToInt32(dr["ID"]), db);
                }

                return null;
            }
            catch (Exception)
            {
                // Any exception is swallowed and reported as null, the same as an empty table:
                // opening, querying, converting or constructing.
                return null;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
