/*
 * Maps one Localita row, a locality name with its ID_Nazione, to typed fields and back through
 * DB.GetDbValue and DB.SetDbValue on the inherited row moRiga. PnlAggiungiLocalita builds it from
 * the db alone for a new locality, or with an Id to edit an existing one, then sets the name and
 * calls Save.
 */
using Dalsavex.Data;

namespace Evbetro.Data {
    /// <summary>
    /// Record of one row in the Localita table, keyed by the integer ID column.
    /// </summary>
    public class Localita : BaseObject
    {
        #region Variabili interne

        private int pnID;
        private int pnID_Nazione;
        private string psnome_localita;

        #endregion Variabili interne

        #region Costruttori e distruttori
        public Localita(DB db)
            :base(db)
        { }

        /// <summary>
        /// The base receives the text ID= followed by the number, for example ID=7 for Id 7.
        /// </summary>
        public Localita(int Id, DB db)
            : base("ID=" + Id, db)
        {
        }
        #endregion Costruttori e distruttori

        #region Proprietà pubbliche
        public int mnID
        {
            get { return pnID; }
            set { pnID = value; }
        }

        public int mnID_Nazione
        {
            get { return pnID_Nazione; }
            set { pnID_Nazione = value; }
        }

        public string msnome_localita
        {
            get { return psnome_localita; }
            set { psnome_localita = value; }
        }

        #endregion Proprietà pubbliche

        #region Proprietà private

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
            get { return "Localita"; }
        }

        public override string Tablekey
        {
            get { return "ID"; }
        }

        public override string Tablename
        {
            get { return "Localita"; }
        }

        #endregion Proprietà private

        #region Metodi predefiniti

        /// <summary>
        /// A NULL column leaves the field as it was, since GetDbValue skips DBNull.
        /// </summary>
        public override void FromRecToObject()
        {
            DB.GetDbValue(moRiga["ID"], ref pnID);
            DB.GetDbValue(moRiga["ID_Nazione"], ref pnID_Nazione);
            DB.GetDbValue(moRiga["nome_localita"], ref psnome_localita);
        }

        public override void FromObjToRec()
        {
            // ID_Nazione is written as non-nullable, so 0 stays 0 rather than NULL, while an empty
            // nome_localita becomes NULL.
            moRiga["ID"] = DB.SetDbValue(mnID, false);
            moRiga["ID_Nazione"] = DB.SetDbValue(mnID_Nazione, false);
            moRiga["nome_localita"] = DB.SetDbValue(msnome_localita, true);
        }

        public override void Clear()
        {
            // After Clear the ID is int.MinValue, so Key reads "-2147483648".
            pnID = int.MinValue;
            pnID_Nazione = 0;
            psnome_localita = string.Empty;
        }

        /// <summary>
        /// Accepts any record.
        /// </summary>
        public override bool Validate()
        {
            return true;
        }

        #endregion Metodi predefiniti
    }
}
