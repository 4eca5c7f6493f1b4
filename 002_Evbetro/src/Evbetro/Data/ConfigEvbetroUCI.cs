using System;
using Dalsavex.Data;

namespace Evbetro.Data
{
    /// <summary>
    /// Classe che rappresenta/gestisce la tabella ConfigEvbetroUCI a livello di codice.
    /// </summary>
    public class ConfigEvbetroUCI : BaseObject
    {
        /// <summary>
        /// Rappresenta il campo ID
        /// </summary>
        private int pnID;

        /// <summary>
        /// Rappresenta il campo ID_Lingua
        /// </summary>
        private int pnID_Lingua;

        /// <summary>
        /// Rappresenta il campo UM
        /// </summary>
        private int pnUM;

        /// <summary>
        /// Costruttore di default
        /// </summary>
        /// <param name="db">Riferimento all'oggetto DB di connessione alla base dati.</param>
        public ConfigEvbetroUCI(DB db)
            : base(db)
        {
            // Only the newest row counts: ORDER BY ID DESC with LIMIT 1 picks the highest ID. Just
            // the key is read here, and the full record is loaded by key below.
            string sSql = "SELECT ID FROM ConfigEvbetroUCI ORDER BY ID DESC LIMIT 1";
            DataRow dr = null;

            // Any exception is swallowed, so a failed read gives back an object with no
            // configuration loaded instead of an error.
            try
            {
                db.Open();
                try
                {
                    dr = db.GetDataRow(sSql);
                }
                finally
                {
                    db.Close();
                }

                // No row means no configuration was found, and the fields are left untouched.
                if (dr != null && !object.ReferenceEquals(dr, DBNull.Value))
                {
                    // The values are copied field by field from a second instance loaded through
                    // the ID constructor. Any new column must also be copied here.
                    ConfigEvbetroUCI oConfig = new ConfigEvbetroUCI(Convert.ToInt32(dr["ID"]), db);
                    pnID = oConfig.mnID;
                    pnID_Lingua = oConfig.mnID_Lingua;
                    pnUM = oConfig.mnUM;
                }
                else
                {
                    // Nessuna configurazione Trovata
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Costruttore dell'oggetto letto dalla base dati, filtrando per campo IDENTITY
        /// </summary>
        /// <param name="Id">ID univoco del record da caricare</param>
        /// <param name="db">Riferimento all'oggetto DB di connessione alla base dati.</param>
        public ConfigEvbetroUCI(int Id, DB db)
            : base("ID=" + Id, db)
        {
        }

        /// <summary>
        /// Costruttore dell'oggetto creato partendo da una determinata riga dati letta su tabella.
        /// </summary>
        /// <param name="dr">riga di dati da mappare sull'oggetto</param>
        /// <param name="db">Riferimento all'oggetto DB di connessione alla base dati.</param>
        public ConfigEvbetroUCI(DataRow dr, DB db)
            : base(dr, db)
        {
        }

        #region Proprietà

        /// <summary>
        /// Proprietà di accesso rapido al codice del record 
        /// </summary>
        public int mnID
        {
            get { return pnID; }
            set { pnID = value; }
        }

        /// <summary>
        /// Proprietà di accesso rapido al codice della lingua
        /// </summary>
        public int mnID_Lingua
        {
            get { return pnID_Lingua; }
            set { pnID_Lingua = value; }
        }

        /// <summary>
        /// Proprietà di accesso rapido al sistema di unita' di misura
        /// </summary>
        public int mnUM
        {
            get { return pnUM; }
            set { pnUM = value; }
        }

        /// <summary>
        /// Valore della chiave primaria attualmente in uso
        /// </summary>
        public override string Key
        {
            // After Clear this reads "-2147483648".
            get { return mnID.ToString(); }
        }

        /// <summary>
        /// La tabella ha una chiave primaria auto incremento.
        /// </summary>
        protected override bool isPkIdentity
        {
            // The database assigns ID, so a caller does not pick the key of a new record.
            get { return true; }
        }

        /// <summary>
        /// Proprietà per la lettura del nome dell'oggetto.
        /// </summary>
        public override string ObjectName
        {
            get
            {
                return "ConfigEvbetroUCI";
            }
        }

        /// <summary>
        /// Proprietà per la lettura del campo chiave della tabella.
        /// </summary>
        public override string Tablekey
        {
            get
            {
                return "ID";
            }
        }

        /// <summary>
        /// Proprietà per la lettura del nome della tabella.
        /// </summary>
        public override string Tablename
        {
            get
            {
                return "ConfigEvbetroUCI";
            }
        }

        #endregion

        #region funzioni

        /// <summary>
        /// Metodo per il travaso delle informazioni dal recordset ADO all'oggetto.
        /// </summary>
        public override void FromRecToObject()
        {
            // These column names must stay in step with FromObjToRec and the ConfigEvbetroUCI
            // table.
            DB.GetDbValue(moRiga["ID"], ref pnID);
            DB.GetDbValue(moRiga["ID_Lingua"], ref pnID_Lingua);
            DB.GetDbValue(moRiga["UM"], ref pnUM);
        }

        /// <summary>
        /// Metodo per il travaso delle informazioni dall'oggetto al recordset ADO.
        /// </summary>
        public override void FromObjToRec()
        {
            moRiga["ID"] = DB.SetDbValue(this.mnID, false);
            moRiga["ID_Lingua"] = DB.SetDbValue(this.mnID_Lingua, false);
            moRiga["UM"] = DB.SetDbValue(this.mnUM, false);
        }

        /// <summary>
        /// Metodo per la reinizializzazione dell'oggetto.
        /// </summary>
        public override void Clear()
        {
            // ID goes to int.MinValue rather than 0, while language and unit go back to 0.
            pnID = int.MinValue;
            pnID_Lingua = 0;
            pnUM = 0;
        }

        public override bool Validate()
        {
            // Every combination is accepted, including UM values that match no UmSystemType.
            return true;
        }

        /// <summary>
        /// Verifica se la configurazione specificata risulta utilizzata: non lo risulta mai.
        /// </summary>
        public static bool RisultaUtilizzato(DB db, int ID)
        {
            // The result is false for every db and ID.
            return false;
        }

        /// <summary>
        /// Procedura di liberazione delle variabili di memoria utilizzate e in particolar modo la connessione al 
        /// database.
        /// </summary>
        public override void Dispose()
        {
            // Nothing beyond what the base class holds is released here.
            base.Dispose();
        }

        #endregion
    }
}
