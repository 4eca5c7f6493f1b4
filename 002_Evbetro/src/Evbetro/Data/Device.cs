/*
 * Maps one Device row to typed fields and back: FromRecToObject copies the inherited row moRiga
 * into the fields through DB.GetDbValue, FromObjToRec writes them back through DB.SetDbValue, and
 * Clear sets the defaults. The static finders and ProgressiveNumberDiveCollection each wrap a
 * single query in DB.Open and DB.Close, and because those calls nest, a caller that already opened
 * the connection keeps it open. Dives are found through the serial number, not through ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalsavex.Data;

namespace Evbetro.Data {
    /// <summary>
    /// Record of one row in the Device table, keyed by the integer ID column. A device is known by
    /// serial number and model; its dives point to it through their ID_Device (the serial number).
    /// </summary>
    public class Device : BaseObject
    {
        #region Variabili interne

        /// <summary>
        /// FromRecToObject and FromObjToRec read and write each field under the column of the same
        /// name; Clear leaves pnID at int.MinValue and every string empty.
        /// </summary>
        private int pnID;
        private int pnmodel_type;
        private string psfw_version;
        private string psserial_number;
        private string psname;
        private string psultima_sincronizzazione;
        private string psNomeSub;
        private string psDan_ID;
        private string psDan_Password;

        #endregion Variabili interne

        #region Costruttori e distruttori
        public Device(DB db)
            :base(db)
        { }

        /// <summary>
        /// dr comes from DB.GetDataRow, so its keys are the query's column names; Trova uses SELECT
        /// *, which supplies every column that FromRecToObject reads.
        /// </summary>
        public Device(DataRow dr, DB db)
            : base(dr, db)
        { }
        #endregion Costruttori e distruttori

        #region Proprietà pubbliche
        public int mnID
        {
            get { return pnID; }
            set { pnID = value; }
        }

        public int mnmodel_type
        {
            get { return pnmodel_type; }
            set { pnmodel_type = value; }
        }

        public string msfw_version
        {
            get { return psfw_version; }
            set { psfw_version = value; }
        }

        public string msserial_number
        {
            get { return psserial_number; }
            set { psserial_number = value; }
        }

        public string msname
        {
            get { return psname; }
            set { psname = value; }
        }

        public string msultima_sincronizzazione
        {
            get { return psultima_sincronizzazione; }
            set { psultima_sincronizzazione = value; }
        }

        public string msNomeSub
        {
            get { return psNomeSub; }
            set { psNomeSub = value; }
        }

        public string msDan_ID
        {
            get { return psDan_ID; }
            set { psDan_ID = value; }
        }

        public string msDan_Password
        {
            get { return psDan_Password; }
            set { psDan_Password = value; }
        }

        /// <summary>
        /// Dive lists of this device, set by FreeDive.fillFreeDive, GaugeDive.fillGaugeDive and
        /// ScubaDive.fillScubaDive.
        /// </summary>
        public DataTable DtFree { get; set; }
        public DataTable DtGauge { get; set; }
        public DataTable DtScuba { get; set; }

        /// <summary>
        /// ProgressiveNumber of every dive of this device stored in the database, read at each access.
        /// </summary>
        public IEnumerable<int> ProgressiveNumberDiveCollection
        {
            get
            {
                // If the caller already holds the connection open, the Close below only lowers the
                // open count and leaves the connection open.
                DB.Open();
                // The one serial number is bound to @p0 and used in all three selects. UNION ALL
                // keeps duplicates, so a ProgressiveNumber found in two tables is listed twice,
                // and with no ORDER BY the order of the rows is not fixed.
                DataTable dt = DB.GetDataTable("SELECT ProgressiveNumber FROM FreeDive WHERE ID_Device = @p0 UNION ALL SELECT ProgressiveNumber FROM GaugeDive WHERE ID_Device = @p0 UNION ALL SELECT ProgressiveNumber FROM ScubaDive WHERE ID_Device = @p0", msserial_number);
                DB.Close();
                // SQLite returns integers as long, so Convert.ToInt32 narrows each value; the list
                // is built here, so enumerating it again runs no new query.
                return dt.Rows.Select(r => Convert.ToInt32(r["ProgressiveNumber"])).ToList();
            }
        }

        #endregion Proprietà pubbliche

        #region Proprietà private

        /// <summary>
        /// The ID as text, for example "12" for ID 12, or "-2147483648" after Clear.
        /// </summary>
        public override string Key
        {
            get { return mnID.ToString(); }
        }

        protected override bool isPkIdentity
        {
            get { return true; }
        }

        public override string ObjectName
        {
            get { return "Device"; }
        }

        public override string Tablekey
        {
            get { return "ID"; }
        }

        public override string Tablename
        {
            get { return "Device"; }
        }

        #endregion Proprietà private

        #region Metodi predefiniti

        /// <summary>
        /// GetDbValue converts each value to the field's type with Convert.ChangeType and skips
        /// DBNull, so a NULL column keeps the field's current value; a column absent from the row
        /// makes the dictionary indexer throw.
        /// </summary>
        public override void FromRecToObject()
        {
            DB.GetDbValue(moRiga["ID"], ref pnID);
            DB.GetDbValue(moRiga["model_type"], ref pnmodel_type);
            DB.GetDbValue(moRiga["fw_version"], ref psfw_version);
            DB.GetDbValue(moRiga["serial_number"], ref psserial_number);
            DB.GetDbValue(moRiga["name"], ref psname);
            DB.GetDbValue(moRiga["ultima_sincronizzazione"], ref psultima_sincronizzazione);
            DB.GetDbValue(moRiga["NomeSub"], ref psNomeSub);
            DB.GetDbValue(moRiga["Dan_ID"], ref psDan_ID);
            DB.GetDbValue(moRiga["Dan_Password"], ref psDan_Password);
        }

        /// <summary>
        /// Both int fields and serial_number are written as non-nullable, so an empty serial number
        /// is stored as '' while an empty name becomes NULL.
        /// </summary>
        public override void FromObjToRec()
        {
            moRiga["ID"] = DB.SetDbValue(mnID, false);
            moRiga["model_type"] = DB.SetDbValue(mnmodel_type, false);
            moRiga["fw_version"] = DB.SetDbValue(msfw_version, true);
            moRiga["serial_number"] = DB.SetDbValue(msserial_number, false);
            moRiga["name"] = DB.SetDbValue(msname, true);
            moRiga["ultima_sincronizzazione"] = DB.SetDbValue(msultima_sincronizzazione, true);
            moRiga["NomeSub"] = DB.SetDbValue(msNomeSub, true);
            moRiga["Dan_ID"] = DB.SetDbValue(msDan_ID, true);
            moRiga["Dan_Password"] = DB.SetDbValue(msDan_Password, true);
        }

        public override void Clear()
        {
            pnID = int.MinValue;
            pnmodel_type = 0;
            psfw_version = string.Empty;
            psserial_number = string.Empty;
            psname = string.Empty;
            psultima_sincronizzazione = string.Empty;
            psNomeSub = string.Empty;
            psDan_ID = string.Empty;
            psDan_Password = string.Empty;
        }

        /// <summary>
        /// Accepts any record.
        /// </summary>
        public override bool Validate()
        {
            return true;
        }

        #endregion Metodi predefiniti

        #region Metodi pubblici statici

        /// <summary>
        /// Returns the device with the highest ID, so the newest one, or null when there is none.
        /// </summary>
        static public Device GetFirst(DB db)
        {
            // ORDER BY ID DESC with LIMIT 1 picks the largest ID, for example 7 among 3, 5 and 7.
            return Trova(db, "SELECT * FROM Device ORDER BY ID DESC LIMIT 1");
        }

        /// <summary>
        /// Returns the device with this serial number and model, or null when it is not stored.
        /// </summary>
        static public Device GetBySerialNumber(DB db, string serialNumber, int model)
        {
            // The serial number and the model must both match, so the same serial number stored
            // under another model gives null.
            return Trova(db, "SELECT * FROM Device WHERE serial_number = @p0 AND model_type = @p1", serialNumber, model);
        }

        /// <summary>
        /// Diver name stored for the device with this serial number; empty when there is none.
        /// </summary>
        static public string GetSubByDeviceSN(DB db, string serialNumber)
        {
            db.Open();
            // With no ORDER BY, when several models share the serial number, the row returned is
            // whichever one SQLite yields first.
            DataRow dr = db.GetDataRow("SELECT NomeSub FROM Device WHERE serial_number = @p0", serialNumber);
            db.Close();
            // A NULL NomeSub also gives the empty string, because DBNull.Value.ToString() returns
            // it.
            return dr == null ? string.Empty : dr["NomeSub"].ToString();
        }

        private static Device Trova(DB db, string sql, params object[] args)
        {
            db.Open();
            DataRow dr = db.GetDataRow(sql, args);
            db.Close();
            // The Device is built after Close, from the row that is already read into memory.
            return dr == null ? null : new Device(dr, db);
        }
        #endregion Metodi pubblici statici
    }
}
