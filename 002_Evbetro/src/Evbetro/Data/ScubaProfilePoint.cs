/*
 * Maps one row of the ScubaProfilePoint table, a sample tied to a dive through ID_ScubaDive, onto
 * a BaseObject subclass. The two mapping methods copy columns by name between the row and the
 * fields. The sample time is stored as ticks and exposed as the TimeSpan Time. An extra
 * constructor fills a point from sample values, and GetFirst returns the point with the highest
 * ID.
 */
using System;
using Dalsavex.Data;

namespace Evbetro.Data
{
    public class ScubaProfilePoint : BaseObject
    {
        private int pnID;
        private int pnID_ScubaDive;
        private int pnSequence;
        private float pnDepth;
        private float pnTemperature;
        private long pnTimeTicks;
        private int pnGasInUse;
        private long pnElapsedSeconds;

        public ScubaProfilePoint(DB db) : base(db) { }
        public ScubaProfilePoint(int Id, DB db) : base("ID=" + Id, db) { }
        public ScubaProfilePoint(DataRow dr, DB db) : base(dr, db) { }
        /// <summary>
        /// Builds a point from sample values: the int depth widens to float, and the duration is
        /// stored as ticks through Time. The ID, the dive link and ElapsedSeconds are not set here
        /// and are left for the caller to assign.
        /// </summary>
        public ScubaProfilePoint(DB db, int sequence, int depth, float temperature, TimeSpan duration, int gasInUse) : base(db)
        {
            pnSequence = sequence;
            pnDepth = depth;
            pnTemperature = temperature;
            Time = duration;
            pnGasInUse = gasInUse;
        }

        public int mnID
        {
            get { return pnID; }
            set { pnID = value; }
        }

        public int mnID_ScubaDive
        {
            get { return pnID_ScubaDive; }
            set { pnID_ScubaDive = value; }
        }

        public int mnSequence
        {
            get { return pnSequence; }
            set { pnSequence = value; }
        }

        public float mnDepth
        {
            get { return pnDepth; }
            set { pnDepth = value; }
        }

        public float mnTemperature
        {
            get { return pnTemperature; }
            set { pnTemperature = value; }
        }

        public long mnTimeTicks
        {
            get { return pnTimeTicks; }
            set { pnTimeTicks = value; }
        }

        public int mnGasInUse
        {
            get { return pnGasInUse; }
            set { pnGasInUse = value; }
        }

        public long mnElapsedSeconds
        {
            get { return pnElapsedSeconds; }
            set { pnElapsedSeconds = value; }
        }

        public TimeSpan Time
        {
            // Uses the same ticks scheme as the dive durations: 90 seconds is 900,000,000 ticks,
            // and reading that back gives 90 seconds.
            get { return TimeSpan.FromTicks(pnTimeTicks); }
            set { pnTimeTicks = value.Ticks; }
        }

        /// <summary>
        /// The ID as text: 8 gives "8", and a cleared point gives "-2147483648".
        /// </summary>
        public override string Key { get { return mnID.ToString(); } }

        protected override bool isPkIdentity { get { return true; } }

        public override string ObjectName { get { return "ScubaProfilePoint"; } }

        public override string Tablekey { get { return "ID"; } }

        public override string Tablename { get { return "ScubaProfilePoint"; } }

        /// <summary>
        /// Reads each column by name from moRiga. ID_ScubaDive is the dive ID that ties this point
        /// to its ScubaDive row.
        /// </summary>
        public override void FromRecToObject()
        {
            DB.GetDbValue(moRiga["ID"], ref pnID);
            DB.GetDbValue(moRiga["ID_ScubaDive"], ref pnID_ScubaDive);
            DB.GetDbValue(moRiga["Sequence"], ref pnSequence);
            DB.GetDbValue(moRiga["Depth"], ref pnDepth);
            DB.GetDbValue(moRiga["Temperature"], ref pnTemperature);
            DB.GetDbValue(moRiga["TimeTicks"], ref pnTimeTicks);
            DB.GetDbValue(moRiga["GasInUse"], ref pnGasInUse);
            DB.GetDbValue(moRiga["ElapsedSeconds"], ref pnElapsedSeconds);
        }

        public override void FromObjToRec()
        {
            moRiga["ID"] = DB.SetDbValue(mnID, false);
            moRiga["ID_ScubaDive"] = DB.SetDbValue(mnID_ScubaDive, false);
            moRiga["Sequence"] = DB.SetDbValue(mnSequence, true);
            moRiga["Depth"] = DB.SetDbValue(mnDepth, true);
            moRiga["Temperature"] = DB.SetDbValue(mnTemperature, true);
            moRiga["TimeTicks"] = DB.SetDbValue(mnTimeTicks, true);
            moRiga["GasInUse"] = DB.SetDbValue(mnGasInUse, true);
            moRiga["ElapsedSeconds"] = DB.SetDbValue(mnElapsedSeconds, true);
        }

        /// <summary>
        /// The ID goes to Int32.MinValue, while every other field, the dive link included, becomes
        /// 0.
        /// </summary>
        public override void Clear()
        {
            pnID = Int32.MinValue;
            pnID_ScubaDive = 0;
            pnSequence = 0;
            pnDepth = 0;
            pnTemperature = 0;
            pnTimeTicks = 0;
            pnGasInUse = 0;
            pnElapsedSeconds = 0;
        }

        public override bool Validate()
        {
            return true;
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

        public static ScubaProfilePoint GetFirst(DB db)
        {
            // Descending order with LIMIT 1 returns the point with the largest ID. Only that ID is
            // read, and the rest comes through the Id constructor.
            string sQry = "SELECT ID FROM ScubaProfilePoint ORDER BY ID DESC LIMIT 1";
            DataRow dr = null;

            try
            {
                db.Open();

                dr = db.GetDataRow(sQry);

                db.Close();

                if (dr != null && !ReferenceEquals(dr, DBNull.Value))
                {
                    return new ScubaProfilePoint(Convert.ToInt32(dr["ID"]), db);
                }

                return null;
            }
            catch (Exception)
            {
                // Every exception becomes null, the same result as an empty table: opening,
                // querying, closing, converting or constructing.
                return null;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
