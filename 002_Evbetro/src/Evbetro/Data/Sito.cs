/*
 * Maps one row of the Siti table to a Sito object for the Dalsavex BaseObject layer.
 * FromRecToObject copies the columns of moRiga into private fields, and FromObjToRec writes them
 * back. The overridden Tablename, Tablekey and isPkIdentity tell the base which table and key
 * column to use. The static helpers query the database directly: fillSiti loads every site into
 * Globals.DtSiti, and GetFirst looks up one ID and builds a Sito from it, each opening the
 * connection before its query and closing it after.
 */
using System;
using Dalsavex;
using Dalsavex.Data;

namespace Evbetro.Data {
    public class Sito : BaseObject
    {
        #region Variabili interne

        /// <summary>
        /// Backing fields, one per column of Siti, read and written by FromRecToObject,
        /// FromObjToRec and Clear.
        /// </summary>
        private int pnID;
        private int pnID_Localita;
        private string psnome_sito;
        private string pslatitudine;
        private string pslongitudine;

        #endregion Variabili interne

        #region Costruttori e distruttori
        public Sito(DB db)
            :base(db)
        { }

        /// <summary>
        /// Builds the text "ID=" followed by Id, so 12 gives "ID=12", and hands it to the base
        /// constructor with db.
        /// </summary>
        public Sito(int Id, DB db)
            : base("ID=" + Id, db)
        {
        }

        public Sito(DataRow dr, DB db)
            : base(dr, db)
        { }
        #endregion Costruttori e distruttori

        #region Proprietà pubbliche
        public int mnID
        {
            get { return pnID; }
            set { pnID = value; }
        }
        
        public int mnID_Localita
        {
            get { return pnID_Localita; }
            set { pnID_Localita = value; }
        }
        
        public string msnome_sito
        {
            get { return psnome_sito; }
            set { psnome_sito = value; }
        }
        
        public string mslatitudine
        {
            get { return pslatitudine; }
            set { pslatitudine = value; }
        }
        
        public string mslongitudine
        {
            get { return pslongitudine; }
            set { pslongitudine = value; }
        }

        #endregion Proprietà pubbliche

        #region Proprietà private

        public override string Key
        {
            // After Clear the key is "-2147483648", because mnID then holds int.MinValue.
            get { return mnID.ToString(); }
        }

        protected override bool isPkIdentity
        {
            get { return true; }
        }

        public override string ObjectName
        {
            get { return "Siti"; }
        }

        public override string Tablekey
        {
            get { return "ID"; }
        }

        public override string Tablename
        {
            get { return "Siti"; }
        }

        #endregion Proprietà private

        #region Metodi predefiniti

        public override void FromRecToObject()
        {
            #region Assegnazione valori riga ad oggetto

            // Column names must match the Siti table, and values go by ref straight into the
            // backing fields without passing through the property setters.
            DB.GetDbValue(moRiga["ID"], ref pnID);
            DB.GetDbValue(moRiga["ID_Localita"], ref pnID_Localita);
            DB.GetDbValue(moRiga["nome_sito"], ref psnome_sito);
            DB.GetDbValue(moRiga["latitudine"], ref pslatitudine);
            DB.GetDbValue(moRiga["longitudine"], ref pslongitudine);
            #endregion Assegnazione valori riga ad oggetto
        }

        public override void FromObjToRec()
        {
            #region Assegnazione valori oggetto a riga

            // Writes the same five columns that FromRecToObject reads, so a read followed by a
            // write keeps every field.
            moRiga["ID"] = DB.SetDbValue(mnID, false);
            moRiga["ID_Localita"] = DB.SetDbValue(mnID_Localita, false);
            moRiga["nome_sito"] = DB.SetDbValue(msnome_sito, true);
            moRiga["latitudine"] = DB.SetDbValue(mslatitudine, true);
            moRiga["longitudine"] = DB.SetDbValue(mslongitudine, true);
            #endregion Assegnazione valori oggetto a riga

        }

        public override void Clear()
        {
            #region Azzera valori
            // int.MinValue lies outside the ID>0 range that GetFirst searches, and strings reset
            // to empty rather than null.
            pnID = int.MinValue;
            pnID_Localita = int.MinValue;
            psnome_sito = string.Empty;
            pslatitudine = string.Empty;
            pslongitudine = string.Empty;
            #endregion Azzera valori

        }

        public override bool Validate()
        {
            #region Validazione dei dati
            return true;

            #endregion Validazione dei dati

        }

        public static void fillSiti()
        {
            // Globals.Db is shared, so it is opened just for this query and closed once the table
            // is filled, and the result replaces whatever Globals.DtSiti held.
            Globals.Db.Open();

            string sql = @"SELECT ID, ID_Localita, nome_sito, latitudine, longitudine FROM Siti ORDER BY nome_sito";

            Globals.DtSiti = Globals.Db.GetDataTable(sql);

            Globals.Db.Close();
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

        static public Sito GetFirst(DB db)
        {
            // Descending order with LIMIT 1 picks the largest positive ID, so IDs 3, 8 and 5 yield
            // 8.
            string sql = @"SELECT ID FROM Siti WHERE ID>0 ORDER BY ID DESC LIMIT 1";

            DataRow dr = null;
            try
            {
                db.Open();
                dr = db.GetDataRow(sql);
                db.Close();

                if (dr != null && !object.ReferenceEquals(dr, DBNull.Value))
                {
                    // db is already closed at this point, and the ID is handed to the Id
                    // constructor, which builds its condition from it.
                    return new Sito(Convert.ToInt32(dr["ID"]), db);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                // Any failure while opening, querying or converting yields null, the same result
                // as an empty table.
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
