/*
 * Maps one row of the Subacquei table to a Subacqueo object for the Dalsavex BaseObject layer,
 * holding the nome, cognome, Dan_ID and Dan_Password strings under an integer ID. FromRecToObject
 * and FromObjToRec copy the five columns between moRiga and private fields, and Clear resets those
 * fields. The overridden table and key properties point the base at the ID column of Subacquei.
 * The static fillSubacquei loads all rows into Globals.DtSubacquei, and GetFirst finds one ID and
 * builds an object for it, each keeping its query between Open and Close.
 */
using System;
using Dalsavex;
using Dalsavex.Data;

namespace Evbetro.Data {
    public class Subacqueo : BaseObject
    {
        #region Variabili interne

        /// <summary>
        /// Backing fields, one per Subacquei column, shared by the row mapping methods and Clear.
        /// </summary>
        private int pnID;
        private string psnome;
        private string pscognome;
        private string psDan_ID;
        private string psDan_Password;

        #endregion Variabili interne

        #region Costruttori e distruttori
        public Subacqueo(DB db)
            :base(db)
        { }

        /// <summary>
        /// Passes the condition text "ID=" plus Id to the base, so Id 4 gives "ID=4".
        /// </summary>
        public Subacqueo(int Id, DB db)
            : base("ID=" + Id, db)
        {
        }

        public Subacqueo(DataRow dr, DB db)
            : base(dr, db)
        { }
        #endregion Costruttori e distruttori

        #region Proprietà pubbliche
        public int mnID
        {
            get { return pnID; }
            set { pnID = value; }
        }
        
        public string msnome
        {
            get { return psnome; }
            set { psnome = value; }
        }
        
        public string mscognome
        {
            get { return pscognome; }
            set { pscognome = value; }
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

        #endregion Proprietà pubbliche

        #region Proprietà private

        public override string Key
        {
            // Uses the integer ID as text, so a cleared object reports "-2147483648".
            get { return mnID.ToString(); }
        }

        protected override bool isPkIdentity
        {
            get { return true; }
        }

        public override string ObjectName
        {
            get { return "Subacquei"; }
        }

        public override string Tablekey
        {
            get { return "ID"; }
        }

        public override string Tablename
        {
            get { return "Subacquei"; }
        }

        #endregion Proprietà private

        #region Metodi predefiniti

        public override void FromRecToObject()
        {
            #region Assegnazione valori riga ad oggetto

            // Values are read by ref into the fields directly, so the column names here must match
            // the table and the SELECT in fillSubacquei.
            DB.GetDbValue(moRiga["ID"], ref pnID);
            DB.GetDbValue(moRiga["nome"], ref psnome);
            DB.GetDbValue(moRiga["cognome"], ref pscognome);
            DB.GetDbValue(moRiga["Dan_ID"], ref psDan_ID);
            DB.GetDbValue(moRiga["Dan_Password"], ref psDan_Password);
            #endregion Assegnazione valori riga ad oggetto
        }

        public override void FromObjToRec()
        {
            #region Assegnazione valori oggetto a riga

            // Mirrors FromRecToObject column for column, so loading and saving an unchanged object
            // writes back the same values.
            moRiga["ID"] = DB.SetDbValue(mnID, false);
            moRiga["nome"] = DB.SetDbValue(msnome, true);
            moRiga["cognome"] = DB.SetDbValue(mscognome, true);
            moRiga["Dan_ID"] = DB.SetDbValue(msDan_ID, true);
            moRiga["Dan_Password"] = DB.SetDbValue(msDan_Password, true);
            #endregion Assegnazione valori oggetto a riga

        }

        public override void Clear()
        {
            #region Azzera valori
            // Integer ID becomes int.MinValue and every string becomes empty, not null.
            pnID = int.MinValue;
            psnome = string.Empty;
            pscognome = string.Empty;
            psDan_ID = string.Empty;
            psDan_Password = string.Empty;
            #endregion Azzera valori

        }

        public override bool Validate()
        {
            #region Validazione dei dati
            return true;

            #endregion Validazione dei dati

        }

        public static void fillSubacquei()
        {
            Globals.Db.Open();
            // The finally block closes Globals.Db even when GetDataTable throws, so the shared
            // connection is not left open for the next caller, while the exception still
            // propagates.
            try
            {
                // Rows come back sorted by nome, and the new table replaces any earlier
                // Globals.DtSubacquei.
                string sql = @"SELECT ID, nome, cognome, Dan_ID, Dan_Password FROM Subacquei ORDER BY nome";
                Globals.DtSubacquei = Globals.Db.GetDataTable(sql);
            }
            finally
            {
                Globals.Db.Close();
            }
        }

        #endregion Metodi predefiniti

        #region Metodi privati
        public static bool RisultaUtilizzato(DB db,
                                            int ID)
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
        #endregion Metodi privati

        #region Metodi pubblici statici

        static public Subacqueo GetFirst(DB db)
        {
            // There is no ID>0 filter, so the largest ID wins whatever its sign: IDs -1, 2 and 7
            // yield 7.
            string sql = @"SELECT ID FROM Subacquei ORDER BY ID DESC LIMIT 1";

            DataRow dr = null;
            try
            {
                db.Open();
                // The inner finally closes db before the null test, and a failing query still
                // reaches the outer catch after the close has run.
                try
                {
                    dr = db.GetDataRow(sql);
                }
                finally
                {
                    db.Close();
                }

                if (dr != null && !object.ReferenceEquals(dr, DBNull.Value))
                {
                    // The ID is converted to int and passed to the Id constructor together with
                    // the now closed db.
                    return new Subacqueo(Convert.ToInt32(dr["ID"]), db);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                // Open, query and conversion errors all end here and return null, just like an
                // empty table.
                return null;
            }
        }
        #endregion metodi pubblici statici

        #region Metodi overridden
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion Metodi overridden
    }
}
