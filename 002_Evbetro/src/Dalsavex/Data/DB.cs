using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace Dalsavex.Data
{
    /// <summary>
    /// Gestore del database SQLite. Open e Close si possono annidare: la connessione si apre al primo
    /// Open e si chiude quando l'ultimo Close la rilascia, così un Close interno non chiude quella di
    /// chi ha aperto prima.
    /// </summary>
    public class DB
    {
        /// <summary>
        /// Scrive i valori come letterali SQL.
        /// </summary>
        public readonly DBFormat DBFormat = new DBFormat();

        private readonly SqliteConnection pConnection;
        private int pnAperture = 0;

        public DB(string path)
        {
            pConnection = new SqliteConnection("Data Source=" + path);
        }

        public void Open()
        {
            if (pnAperture == 0)
                pConnection.Open();
            pnAperture++;
        }

        public void Close()
        {
            if (pnAperture > 0 && --pnAperture == 0)
                pConnection.Close();
        }

        /// <summary>
        /// Esegue la query; i valori args sono legati ai parametri @p0, @p1...
        /// </summary>
        public DataTable GetDataTable(string sql, params object[] args)
        {
            DataTable dt = new DataTable();
            using (SqliteCommand cmd = Command(sql, args))
            using (SqliteDataReader rd = cmd.ExecuteReader())
            {
                while (rd.Read())
                    dt.Rows.Add(Riga(rd, false));
            }
            return dt;
        }

        /// <summary>
        /// Prima riga del risultato, o null se non ce ne sono.
        /// </summary>
        public DataRow GetDataRow(string sql, params object[] args)
        {
            DataTable dt = GetDataTable(sql, args);
            return dt.Rows.Count == 0 ? null : dt[0];
        }

        /// <summary>
        /// Riga con le colonne della query e tutti i valori DBNull.
        /// </summary>
        public DataRow GetDataRowVuota(string sql)
        {
            using (SqliteCommand cmd = Command(sql))
            using (SqliteDataReader rd = cmd.ExecuteReader())
                return Riga(rd, true);
        }

        /// <summary>
        /// Esegue la query e ne restituisce le righe, o null quando non ne dà (anche per INSERT e UPDATE).
        /// </summary>
        public DataTable ExecuteQuery(string sql)
        {
            DataTable dt = GetDataTable(sql);
            return dt.Rows.Count == 0 ? null : dt;
        }

        /// <summary>
        /// Esegue in una transazione ogni istruzione del testo separata da "$$$". Un'istruzione che fallisce
        /// è scritta nel log e saltata; l'errore arriva al chiamante solo se nessuna istruzione è riuscita.
        /// </summary>
        public void ExecuteNonQuery(string sql)
        {
            int nRiuscite = 0;
            SqliteException primoErrore = null;
            using (SqliteTransaction tr = pConnection.BeginTransaction())
            {
                foreach (string istruzione in sql.Split(new string[] { "$$$" }, StringSplitOptions.None))
                {
                    if (istruzione.Trim().Length == 0)
                        continue;
                    try
                    {
                        using (SqliteCommand cmd = Command(istruzione))
                            cmd.ExecuteNonQuery();
                        nRiuscite++;
                    }
                    catch (SqliteException ex)
                    {
                        UnityEngine.Debug.LogWarning(ex.Message + ": " + istruzione);
                        if (primoErrore == null)
                            primoErrore = ex;
                    }
                }
                tr.Commit();
            }
            if (nRiuscite == 0 && primoErrore != null)
                throw primoErrore;
        }

        /// <summary>
        /// ID generato dall'ultimo INSERT sulla connessione aperta.
        /// </summary>
        public long LastInsertRowId()
        {
            using (SqliteCommand cmd = Command("select last_insert_rowid()"))
                return (long)cmd.ExecuteScalar();
        }

        /// <summary>
        /// Copia nel campo il valore letto, convertito al tipo del campo; DBNull lascia il campo com'è.
        /// </summary>
        public void GetDbValue<T>(object value, ref T field)
        {
            if (!(value is DBNull))
                field = (T)Convert.ChangeType(value, typeof(T));
        }

        /// <summary>
        /// Valore da mettere nella riga. nullable: la colonna ammette NULL, quindi un testo vuoto diventa DBNull;
        /// null diventa sempre DBNull.
        /// </summary>
        public object SetDbValue(object value, bool nullable)
        {
            if (value == null || (nullable && value as string == string.Empty))
                return DBNull.Value;
            return value;
        }

        private SqliteCommand Command(string sql, params object[] args)
        {
            SqliteCommand cmd = new SqliteCommand(sql, pConnection);
            for (int i = 0; i < args.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, args[i]);
            return cmd;
        }

        private static DataRow Riga(SqliteDataReader rd, bool vuota)
        {
            DataRow dr = new DataRow();
            for (int i = 0; i < rd.FieldCount; i++)
                dr[rd.GetName(i)] = vuota ? DBNull.Value : rd.GetValue(i);
            return dr;
        }
    }

    /// <summary>
    /// Letterali SQL scritti allo stesso modo in ogni cultura (punto decimale, date ISO).
    /// </summary>
    public class DBFormat
    {
        public string TextToDb(string value)
        {
            return "'" + value.Replace("'", "''") + "'";
        }

        public string NumToDb(long value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public string NumToDb(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public string BoolToDb(bool value)
        {
            return value ? "1" : "0";
        }

        public string BoolToDb(string value)
        {
            return BoolToDb(bool.Parse(value));
        }

        /// <summary>
        /// Data (letta nella cultura corrente) come 'yyyy-MM-dd HH:mm:ss', o solo 'yyyy-MM-dd'; vuota è NULL.
        /// </summary>
        public string DateTodb(string value, bool soloData)
        {
            if (value == string.Empty)
                return "NULL";
            return "'" + DateTime.Parse(value).ToString(soloData ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }
    }
}
