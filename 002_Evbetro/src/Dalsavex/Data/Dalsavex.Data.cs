/*
 * Maps one database table record onto a derived object: the record's values sit in moRiga, and
 * derived classes copy them into their own properties with FromRecToObject and back with
 * FromObjToRec. Loading fills moRiga either from a supplied row or from the first row of a query.
 * Saving validates the object and picks insert or update, from an unset key or from whether a
 * select by WhereCondition returns a table. It then builds the SQL text by reflecting over
 * properties named ms, mn, mb or md plus the column name, and reloads the object from the
 * database. Every statement runs between DB.Open and DB.Close.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Dalsavex.Data
{
    /// <summary>
    /// Base per classi astratte che gestiscono un record di un database.
    /// </summary>
    [Serializable()]
    public abstract class BaseObject : IDisposable
    {
        /// <summary>
        /// Abilita la gestione differenziata per il proprio tipo di oggetti
        /// </summary>
        public abstract string Tablename { get; }

        /// <summary>
        /// Restituisce il valore della chiave del record gestito (come stringa)
        /// </summary>
        public abstract string Key { get; }

        /// <summary>
        /// Restituisce il nome della chiave della tabella che questo oggetto rappresenta
        /// </summary>
        public abstract string Tablekey { get; }

        /// <summary>
        /// Specifica se la primary key della tabela che l'oggetto rappresenta è un autoincrement
        /// </summary>
        protected abstract bool isPkIdentity { get; }

        /// <summary>
        /// Restituisce il nome fisico dell'oggetto
        /// </summary>
        public abstract string ObjectName { get; }

        /// <summary>
        /// Indica se l'oggetto è stato disposto
        /// </summary>
        private bool pDisposing = false;

        /// <summary>
        /// Instance ID univoco per l'oggetto corrente
        /// </summary>
        protected readonly int pInstanceID = 0;

        /// <summary>
        /// Genera un instanceID unico
        /// </summary>
        /// <returns>Restituisce un intero univoco per l'oggetto</returns>
        private static int NewInstanceID()
        {
            // The counter is static, so identifiers grow across every BaseObject subclass
            // together. It is incremented before being returned, so the first object gets 1.
            pnUltimoInstanceID++;
            return pnUltimoInstanceID;
        }

        /// <summary>
        /// Gestore del database in cui è definito il record
        /// </summary>
        private DB pDb;
        /// <summary>
        /// Every query goes through this handler, so it must be set before moRiga is first read or
        /// any Load, Save or Delete runs. The base constructor assigns it as its first step.
        /// </summary>
        protected DB DB { set { pDb = value; } get { return pDb; } }

        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="pDB">Oggetto database utilizzato</param>
        public BaseObject(DB pDB)
        {
            // DB is assigned before Clear() so that a derived Clear that reads moRiga can already
            // build the empty row through the lazy getter.
            this.DB = pDB;
            // Clear is abstract and runs from the base constructor, so it executes before the
            // bodies of derived constructors.
            Clear();
            // The identifier is assigned after Clear, so inside Clear pInstanceID is still 0.
            pInstanceID = BaseObject.NewInstanceID();
        }

        /// <summary>
        /// Costruttore che carica l'oggetto tramite un filtro
        /// </summary>
        public BaseObject(string filtro, DB DB) : this(DB)
        {
            // Runs after the whole base chain (DB, Clear, instance id), so the filtered load
            // starts from a cleared object.
            Load(filtro);
        }

        /// <summary>
        /// Costruttore che carica l'oggetto da un registro
        /// </summary>
        public BaseObject(DataRow origa, DB DB) : this(DB)
        {
            // The row is also assigned here because Load is virtual, so an override that does not
            // set moRiga still finds the row in place.
            moRiga = origa;
            Load(origa);
        }


        /// <summary>
        /// Registro di riferimento per l'oggetto corrente. Il registro è inizializzato alla creazione dell'oggetto al
        /// massimo con il suo schema e non con valori assegnati
        /// </summary>
        private DataRow pdr;
        /// <summary>
        /// The getter creates the row lazily. On the first read, while the object is not disposed,
        /// it asks DB for an empty row from "select * from Tablename limit 0", which carries the
        /// table's columns but no values.
        /// </summary>
        protected DataRow moRiga
        {
            get
            {
                // The pDisposing check stops a read after Dispose from rebuilding the row that
                // Dispose just cleared.
                if (!pDisposing && (pdr == null))
                    pdr = DB.GetDataRowVuota(string.Format("select * from {0} limit 0", Tablename));
                return pdr;
            }
            set { pdr = value; }
        }



      /// <summary>
      /// Writes a single column. It checks that the column exists, copies the object's properties
      /// into the row, and builds " Field=value," through StringUpdateField. It then runs an UPDATE
      /// on the record matched by WhereCondition.
      /// </summary>
      protected void UpdateField(string FieldName)
        {
            string sQuery = null;
            string sFields = null;

            // A missing column throws before any database access.
            if (!moRiga.ContainsKey(FieldName))
                throw new NullReferenceException(string.Format("La tabella {0} dell'oggetto {1} non contiene il campo {2}", Tablename, ObjectName, FieldName));
            // FromObjToRec must run first, otherwise the row still holds the values of the last
            // load and the UPDATE would write them back unchanged.
            FromObjToRec();

            sFields = StringUpdateField(FieldName);
            // Strips the trailing comma that StringUpdateField always adds. For example " Nome=V,"
            // is trimmed and cut to "Nome=V".
            if (sFields.Trim().Substring(sFields.Trim().Length - 1) == ",")
                sFields = sFields.Trim().Substring(0, sFields.Trim().Length - 1);

            sQuery = string.Format("Update {0} set {1} where {2}", Tablename, sFields, WhereCondition);
            DB.Open();
            DB.ExecuteNonQuery(sQuery);
            DB.Close();
        }
        /// <summary>
        /// Carica i dati di un oggetto passando il registro da cui prendere i campi di questo oggetto
        /// </summary>
        public virtual void Load(DataRow dr)
        {
            // No query here: the given row replaces moRiga and the properties are filled from it.
            moRiga = dr;
            FromRecToObject();
        }

        /// <summary>
        /// Effettua una query su:  select * from <tablename> where <valori passati come argomento>. 
        /// Devono essere passati i valori che caratterizzano la where clause. Si può chiamare il metodo in due modi, 
        /// passando tutta la query o passando solo la parte di where.
        /// </summary>
        /// <param name="filtro">
        /// Passare: La clausula WHERE di una query: id>0 and cognome='Rossi' 
        /// o alternativamente passare l'intera query che parta con select. 
        /// È il metodo stesso a riconoscere la presenza nella query del Select.
        /// </param>
        public virtual void Load(string filtro)
        {
            string sSql = null;
            DataTable dt = null;

            // A filter shorter than six characters cannot start with "select", so it is treated as
            // a WHERE clause. This test also keeps Substring(0, 6) from failing on short input.
            // For example "id=5" becomes "select * from T where id=5".
            if (filtro.Length < 6)
            {
                sSql = string.Format("select * from {0} where {1}", Tablename, filtro);
            }
            else if (filtro.Substring(0, 6).ToLower() == "select")
            {
                // The prefix test is case-insensitive, so "SELECT name FROM x" is run verbatim.
                // Its table need not be Tablename, and the first row's columns become the row.
                sSql = filtro;
            }
            else
            {
                sSql = string.Format("select * from {0} where {1}", Tablename, filtro);
            }

            // Close sits in finally so the connection is closed even when the query throws.
            DB.Open();
            try
            {
                dt = DB.GetDataTable(sSql);
            }
            finally
            {
                DB.Close();
            }

            // With no rows the method only logs to the Unity console, and moRiga keeps its
            // previous row or the empty schema row. With several rows only the first is used.
            if (dt.Rows.Count == 0)
                UnityEngine.Debug.Log(string.Format("Impossibile trovare il {0} con {1}", ObjectName, filtro));
            else
                moRiga = dt.Rows[0];

            // Runs whether or not a row was found, so on a miss the properties are refilled from
            // the old or empty row.
            FromRecToObject();
        }

        /// <summary>
        /// Effettua una query su:  select * from <tablename> where <WhereCondition>
        /// e carica l'oggetto con il primo record trovato.
        /// </summary>
        public virtual void Load()
        {
            // Same as Load(string), but the filter is WhereCondition built from the current Key,
            // so Key must already be set. SaveObject uses it to reload after writing.
            string sSql = null;
            DataTable dt = null;
            sSql = string.Format("select * from {0} where {1} ", Tablename, WhereCondition);

            DB.Open();
            dt = DB.GetDataTable(sSql);
            DB.Close();

            if (dt.Rows.Count == 0)
                UnityEngine.Debug.Log(string.Format("Impossibile trovare il {0} con {1}", ObjectName, WhereCondition));
            else
                moRiga = dt.Rows[0];

            FromRecToObject();
        }

        /// <summary>
        /// A key that parses as a long greater than zero is formatted as a number, anything else as
        /// text. For example Key "42" gives Tablekey=NumToDb(42), while "0", "-3" or "ABC" go
        /// through TextToDb.
        /// </summary>
        public virtual string WhereCondition
        {
            get
            {
                long nKey;
                if (long.TryParse(Key, out nKey) && nKey > 0)
                    return (string.Format("{0}={1}", Tablekey, DB.DBFormat.NumToDb(nKey)));
                else
                    return (string.Format("{0}={1}", Tablekey, DB.DBFormat.TextToDb(Key)));
            }
        }

        /// <summary>
        /// Copies the row's values into the derived object's properties. Every load path ends with
        /// this call.
        /// </summary>
        public abstract void FromRecToObject();

        /// <summary>
        /// Copies the properties back into the row. SaveObject and UpdateField call it before
        /// building any SQL, because the SQL values are read from the row.
        /// </summary>
        public abstract void FromObjToRec();
        /// <summary>
        /// Called from the base constructor to reset the derived state.
        /// </summary>
        public abstract void Clear();
        /// <summary>
        /// Acts as the gate in SaveObject: false skips all database work and only logs.
        /// </summary>
        public abstract bool Validate();

        /// <summary>
        /// Delegates to the virtual SaveObject so subclasses can replace the save logic.
        /// </summary>
        public virtual void Save()
        {
                SaveObject();
        }

        /// <summary>
        /// Salva un oggetto gestito da una classe che deriva da BaseObject.
        /// Il controllo della validità dei dati immessi è gestito dalla classe che deriva da questa tramite Validate.
        /// Il record viene salvato come insert se nuovo, altrimenti come update.
        /// </summary>
        protected virtual void SaveObject()
        {
            if (Validate())
            {
                bool IsNew = false;
                string sQuery = null;
                DataTable dtable = null;

                DB.Open();
                try
                {
                    FromObjToRec();

                    // A null key, or one equal to int.MinValue as text ("-2147483648"), marks a
                    // new record without querying the database.
                    if (Key == null || Key == int.MinValue.ToString())
                    {
                        IsNew = true;
                    }
                    else
                    {
                        // Otherwise it selects the row's first column by WhereCondition, and an
                        // insert is chosen only when ExecuteQuery returns null.
                        sQuery = string.Format("select {0} from {1} where {2}", moRiga.Keys.ToList()[0],Tablename, WhereCondition);
                        dtable = DB.ExecuteQuery(sQuery);
                        if (dtable == null)
                            IsNew = true;
                        else
                            IsNew = false;
                    }

                    // BuildUpdateQuery returns an empty string when there is nothing to set, and
                    // then no statement runs.
                    sQuery = BuildUpdateQuery(IsNew);

                    if(!string.IsNullOrEmpty(sQuery)) DB.ExecuteQuery(sQuery);

                    // For a new record with an identity key, the generated id is read while the
                    // connection is still open. It is written into the row and then into the
                    // properties, so Key now names the inserted record.
                    if (IsNew & isPkIdentity)
                    {
                        moRiga[Tablekey] = DB.LastInsertRowId();
                        FromRecToObject();
                    }
                }
                finally
                {
                    // Closing in finally keeps the connection from staying open if the insert or
                    // update throws.
                    DB.Close();
                }
                try
                {
                    // Reloads from the database with the possibly new key, so the object reflects
                    // the stored values. Errors are logged and rethrown.
                    if (!string.IsNullOrEmpty(Key))
                        Load();
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.Log(ex.Message);
                    throw;
                }
            }
            else
            {
                // No exception is thrown, so Save returns normally after a failed validation.
                UnityEngine.Debug.Log("Impossibile salvare l'oggetto " + ObjectName + ". L'oggetto non ha passato i controlli di validazione.");
            }
        }

        /// <summary>
        /// Cancella il record che rappresenta questo oggetto. Va fatto un override per operare eventuali cancellazioni di 
        /// parti di un record collegato o fare un log della cancellazione.
        /// </summary>
        public virtual void Delete()
        {
            // Removes every row that WhereCondition matches. Exceptions are logged and rethrown.
            try
            {
                string sQuery = null;
                sQuery = string.Format("delete from {0} where {1}", Tablename, WhereCondition);
                DB.Open();
                DB.ExecuteNonQuery(sQuery);
                DB.Close();
            }
            catch (System.Exception exc)
            {
                UnityEngine.Debug.Log(exc.Message);
                throw;
            }
        }

        /// <summary>
        /// The insert branch lists the row's columns and picks each value's formatting from the
        /// type of the matching property. The update branch joins StringUpdateField snippets for
        /// every non-key column. For example, columns ID, Nome and Eta with key ID give "UPDATE T
        /// SET  Nome=V1, Eta=V2 where ID=...".
        /// </summary>
        private string BuildUpdateQuery(bool isnew)
        {
            string sField = null;
            System.Text.StringBuilder sbr = new System.Text.StringBuilder();
            int nFieldToUpdate = 0;

            if (isnew)
            {
                // Set to 1 so the insert text is always returned.
                nFieldToUpdate = 1;
                sbr.AppendFormat("INSERT INTO {0} (", Tablename);
                StringBuilder sbValori = new StringBuilder();
                StringBuilder sbColonne = new StringBuilder();
                foreach (string iter in moRiga.Keys.ToList())
                {
                    sField = iter;
                    // The key column is left out only when it is an identity, so the database
                    // generates it. Without an identity, every column including the key is
                    // inserted. The comparison ignores case.
                    if ((isPkIdentity && sField.ToLower() != Tablekey.ToLower()) | !isPkIdentity)
                    {
                        sbColonne.AppendFormat("{0},", sField);
                        // Properties are tried with the prefixes ms, mn, mb and md in that order,
                        // and the first one found wins. Every column therefore needs a matching
                        // property, or pi stays null and reading PropertyType throws.
                        System.Reflection.PropertyInfo pi = this.GetType().GetProperty("ms" + sField);
                        if (pi == null)
                        {
                            pi = this.GetType().GetProperty("mn" + sField);
                            if (pi == null)
                            {
                                pi = this.GetType().GetProperty("mb" + sField);
                                if (pi == null)
                                {
                                    pi = this.GetType().GetProperty("md" + sField);
                                }
                            }
                        }
                        // The property supplies only the type. The value always comes from the
                        // row, so FromObjToRec must have copied it there.
                        switch (pi.PropertyType.Name)
                        {
                            // For nullable types, the inner type is found by searching the full
                            // type name. No value, and types other than those listed, are written as null.
                            case "Nullable`1":
                                if (moRiga[sField] == null || moRiga[sField] is DBNull)
                                    sbValori.Append(" null,");
                                else if (pi.PropertyType.FullName.Contains("Int32")) 
                                    sbValori.AppendFormat(" {0},", DB.DBFormat.NumToDb(Convert.ToInt32(moRiga[sField])));
                                else if (pi.PropertyType.FullName.Contains("Int64")) 
                                    sbValori.AppendFormat(" {0},", DB.DBFormat.NumToDb(Convert.ToInt64(moRiga[sField])));
                                else if (pi.PropertyType.FullName.Contains("Double") || pi.PropertyType.FullName.Contains("Float") || pi.PropertyType.FullName.Contains("Single")) 
                                    sbValori.AppendFormat(" {0},", DB.DBFormat.NumToDb(Convert.ToDouble(moRiga[sField])));
                                else if (pi.PropertyType.FullName.Contains("Boolean")) 
                                    sbValori.AppendFormat(" {0},", DB.DBFormat.BoolToDb(Convert.ToBoolean(moRiga[sField])));
                                else if (pi.PropertyType.FullName.Contains("DateTime")) 
                                    sbValori.AppendFormat(" {0},", DB.DBFormat.DateTodb(Convert.ToString(moRiga[sField]), false));
                                else 
                                    sbValori.Append(" null,");
                                
                                break;
                            // Convert.ToString turns null or DBNull into an empty string, so a
                            // String column is inserted as TextToDb("") rather than NULL.
                            case "String":
                                sbValori.AppendFormat(" {0},", DB.DBFormat.TextToDb(Convert.ToString(moRiga[sField])));
                                break;
                            case "DateTime":
                                sbValori.AppendFormat(" {0},", DB.DBFormat.DateTodb(Convert.ToString(moRiga[sField]), false));
                                break;
                            case "Boolean":
                                // This passes the text form to BoolToDb, while the nullable branch
                                // passes a bool.
                                sbValori.AppendFormat(" {0},", DB.DBFormat.BoolToDb(moRiga[sField].ToString()));
                                break;
                            // DBNull in a non-nullable numeric column makes Convert.ToInt32 throw,
                            // so such columns need a value.
                            case "Int32":
                                sbValori.AppendFormat(" {0},", DB.DBFormat.NumToDb(Convert.ToInt32(moRiga[sField])));
                                break;
                            case "Int64":
                                sbValori.AppendFormat(" {0},", DB.DBFormat.NumToDb(Convert.ToInt64(moRiga[sField])));
                                break;
                            case "Double":
                                sbValori.AppendFormat(" {0},", DB.DBFormat.NumToDb(Convert.ToDouble(moRiga[sField])));
                                break;
                            // Float and Single are both widened to double before formatting.
                            case "Float":
                                sbValori.AppendFormat(" {0},", DB.DBFormat.NumToDb(Convert.ToDouble(moRiga[sField])));
                                break;
                            case "Single":
                                sbValori.AppendFormat(" {0},", DB.DBFormat.NumToDb(Convert.ToDouble(moRiga[sField])));
                                break;
                            // For example, a decimal property has the type name "Decimal" and
                            // lands here, so it is inserted as null.
                            default:
                                //Se non è previsto il campo lo setto con null.
                                sbValori.Append(" null,");
                                break;
                        }
                    }
                }
                // Drops the final comma from both lists and joins them. At least one column must
                // qualify, since Remove on an empty builder would throw.
                sbr.Append(sbColonne.Remove(sbColonne.Length - 1, 1).ToString() + ") VALUES (" + sbValori.Remove(sbValori.Length - 1, 1).ToString() + ")");
            }
            else
            {
                sbr.AppendFormat("UPDATE {0} SET ", Tablename);
                foreach (string iter in moRiga.Keys.ToList())
                {
                    sField = iter;
                    // The key column never appears in SET and only identifies the record through
                    // WhereCondition. The comparison ignores case.
                    if (sField.ToLower() != Tablekey.ToLower())
                    {
                        nFieldToUpdate += 1;
                        sbr.Append(StringUpdateField(sField));
                    }
                }
                
                // Removes the last snippet's comma, so "Eta=V2," followed by " where" reads
                // "Eta=V2 where". With no non-key columns the count stays 0 and the text is
                // discarded.
                sbr = sbr.Remove(sbr.Length - 1, 1);
                sbr.AppendFormat(" where {0} ", WhereCondition);
            }
            // An empty result means the row holds only the key column, and SaveObject then runs no
            // statement.
            if (nFieldToUpdate == 0)
            {
                return string.Empty;
            }
            else
            {
                return sbr.ToString();
            }
        }

        /// <summary>
        /// Builds the same INSERT as BuildUpdateQuery but skips the columns named in
        /// ColonneDaEscludere. It also fills stringaModifiche with one "column = value" line per
        /// inserted column. The description lines read from row, while the SQL values come from
        /// moRiga.
        /// </summary>
        private string BuildInsertQuery(DB db, DataRow row, string[] ColonneDaEscludere, ref string stringaModifiche)
        {
            stringaModifiche = string.Empty;
            string sField = null;
            System.Text.StringBuilder sbr = new System.Text.StringBuilder();
            int nFieldToUpdate = 0;

            nFieldToUpdate = 1;
            sbr.AppendFormat("INSERT INTO {0} (", Tablename);
            StringBuilder sbValori = new StringBuilder();
            StringBuilder sbColonne = new StringBuilder();
            bool Accetta = false;


            foreach (string iter in moRiga.Keys.ToList())
            {
                sField = iter;
                
                Accetta = true;
                // The loop does not stop at the first match; any match, compared without case,
                // excludes the column.
                foreach (string sColonnaEsclusa in ColonneDaEscludere)
                {
                    if (sField.ToLower() == sColonnaEsclusa.ToLower())
                        Accetta = false;
                }
                if (!Accetta)
                    continue;
                
                sbColonne.AppendFormat("{0},", sField);
                // DBNull is written as "NULL", so a column Nome holding Rossi adds the line "Nome
                // = Rossi".
                stringaModifiche = stringaModifiche + sField + " = " + (object.ReferenceEquals(row[sField], DBNull.Value) ? "NULL" : row[sField].ToString()) + Environment.NewLine;

                System.Reflection.PropertyInfo pi = this.GetType().GetProperty("ms" + sField);
                if (pi == null)
                {
                    pi = this.GetType().GetProperty("mn" + sField);
                    if (pi == null)
                    {
                        pi = this.GetType().GetProperty("mb" + sField);
                        if (pi == null)
                        {
                            pi = this.GetType().GetProperty("md" + sField);
                        }
                    }
                }
                // Uses the same type-to-format mapping as the insert branch of BuildUpdateQuery,
                // including null for unlisted types.
                switch (pi.PropertyType.Name)
                {
                    case "Nullable`1":
                        if (moRiga[sField] == null || moRiga[sField] is DBNull)
                            sbValori.Append(" null,");
                        else if (pi.PropertyType.FullName.Contains("Int32"))
                            sbValori.AppendFormat(" {0},", DB.DBFormat.NumToDb(Convert.ToInt32(moRiga[sField])));
                        else if (pi.PropertyType.FullName.Contains("Int64"))
                            sbValori.AppendFormat(" {0},", DB.DBFormat.NumToDb(Convert.ToInt64(moRiga[sField])));
                        else if (pi.PropertyType.FullName.Contains("Double") || pi.PropertyType.FullName.Contains("Float") || pi.PropertyType.FullName.Contains("Single"))
                            sbValori.AppendFormat(" {0},", DB.DBFormat.NumToDb(Convert.ToDouble(moRiga[sField])));
                        else if (pi.PropertyType.FullName.Contains("Boolean"))
                            sbValori.AppendFormat(" {0},", DB.DBFormat.BoolToDb(Convert.ToBoolean(moRiga[sField])));
                        else if (pi.PropertyType.FullName.Contains("DateTime"))
                            sbValori.AppendFormat(" {0},", DB.DBFormat.DateTodb(Convert.ToString(moRiga[sField]), false));
                        else
                            sbValori.Append(" null,");
                        break;
                    case "String":
                        sbValori.AppendFormat(" {0},", DB.DBFormat.TextToDb(Convert.ToString(moRiga[sField])));
                        break;
                    case "DateTime":
                        sbValori.AppendFormat(" {0},", DB.DBFormat.DateTodb(Convert.ToString(moRiga[sField]), false));
                        break;
                    case "Boolean":
                        sbValori.AppendFormat(" {0},", DB.DBFormat.BoolToDb(moRiga[sField].ToString()));
                        break;
                    case "Int32":
                        sbValori.AppendFormat(" {0},", DB.DBFormat.NumToDb(Convert.ToInt32(moRiga[sField])));
                        break;
                    case "Int64":
                        sbValori.AppendFormat(" {0},", DB.DBFormat.NumToDb(Convert.ToInt64(moRiga[sField])));
                        break;
                    case "Double":
                        sbValori.AppendFormat(" {0},", DB.DBFormat.NumToDb(Convert.ToDouble(moRiga[sField])));
                        break;
                    case "Float":
                        sbValori.AppendFormat(" {0},", DB.DBFormat.NumToDb(Convert.ToDouble(moRiga[sField])));
                        break;
                    case "Single":
                        sbValori.AppendFormat(" {0},", DB.DBFormat.NumToDb(Convert.ToDouble(moRiga[sField])));
                        break;
                    default:
                        //Se non è previsto il campo lo setto con null.
                        sbValori.Append(" null,");
                        break;
                }
            }
            sbr.Append(sbColonne.Remove(sbColonne.Length - 1, 1).ToString() + ") VALUES (" + sbValori.Remove(sbValori.Length - 1, 1).ToString() + ")");

            if (nFieldToUpdate == 0)
                return string.Empty;
            else
                return sbr.ToString();

        }

        /// <summary>
        /// Stampa in modalità testuale l'oggetto corrente elencando le proprietà leggibili e i loro valori.
        /// </summary>
        /// <param name="o">Oggetto Dalsavex.Data.BaseObject</param>
        /// <returns></returns>
        public static string Base_Object_ToString(BaseObject o)
        {
            // Lists every public readable property as "Name = value" lines. A getter that throws
            // is swallowed after "Name = " has been appended and before the newline, so the next
            // property continues on the same line.
            string s = null;
            s = "Oggetto: " + o.ObjectName + Environment.NewLine;

            foreach (PropertyInfo pi in o.GetType().GetProperties())
            {
                if (pi.CanRead)
                {
                    try
                    {
                        s = s + pi.Name;
                        s = s + " = ";
                        s = s + pi.GetValue(o, null) + Environment.NewLine;
                    }
                    catch
                    {
                    }
                }
            }
            return s;
        }

        /// <summary>
        /// Returns "NULL" for DBNull or a null reference, otherwise the value's text.
        /// </summary>
        private string IsNull(object val)
        {
            if (object.ReferenceEquals(val, DBNull.Value) || val == null)
                return "NULL";
            else
                return val.ToString();
        }

        /// <summary>
        /// DBNull becomes null; any other value is unboxed directly, so its boxed type must be
        /// exactly T (a boxed long read as int throws). A null argument throws on Equals.
        /// </summary>
        public static Nullable<T> CheckDbNull<T>(object pReaderVar) where T : struct,IComparable
        {
            if (pReaderVar.Equals(System.DBNull.Value))
                return null;
            else
                return (T)pReaderVar;
        }

        /// <summary>
        /// Returns " Field=value," with a trailing comma that the callers strip. The property is
        /// found with the same ms, mn, mb, md lookup and serves only to choose the format.
        /// </summary>
        private string StringUpdateField(string Fieldname)
        {
            string sqlSnippet = null;
            PropertyInfo pi;
            pi = this.GetType().GetProperty("ms" + Fieldname);             
            if (pi == null)
            {
                pi = this.GetType().GetProperty("mn" + Fieldname);
                if (pi == null)
                {
                    pi = this.GetType().GetProperty("mb" + Fieldname);
                    if (pi == null)
                    {
                        pi = this.GetType().GetProperty("md" + Fieldname);
                    }
                }
            }
            switch (pi.PropertyType.Name)
            {
                case "Nullable`1":
                    // A nullable property with no value is written as NULL, a value by its inner type.
                    if (moRiga[Fieldname] == null || moRiga[Fieldname] is DBNull)
                        sqlSnippet = string.Format(" {0}=NULL,", Fieldname);
                    else if (pi.PropertyType.FullName.Contains("Int32"))
                        sqlSnippet = string.Format(" {0}={1},", Fieldname, DB.DBFormat.NumToDb(Convert.ToInt32(moRiga[Fieldname])));
                    else if (pi.PropertyType.FullName.Contains("Int64"))
                        sqlSnippet = string.Format(" {0}={1},", Fieldname, DB.DBFormat.NumToDb(Convert.ToInt64(moRiga[Fieldname])));
                    else if (pi.PropertyType.FullName.Contains("Double") || pi.PropertyType.FullName.Contains("Float") || pi.PropertyType.FullName.Contains("Single"))
                        sqlSnippet = string.Format(" {0}={1},", Fieldname, DB.DBFormat.NumToDb(Convert.ToDouble(moRiga[Fieldname])));
                    else if (pi.PropertyType.FullName.Contains("Boolean"))
                        sqlSnippet = string.Format(" {0}={1},", Fieldname, DB.DBFormat.BoolToDb(Convert.ToBoolean(moRiga[Fieldname])));
                    else if (pi.PropertyType.FullName.Contains("DateTime"))
                        sqlSnippet = string.Format(" {0}={1},", Fieldname, DB.DBFormat.DateTodb(Convert.ToString(moRiga[Fieldname]), false));
                    else
                        sqlSnippet = string.Format(" {0}=NULL,", Fieldname);
                    break;
                // Calls ToString on the row value directly, so DBNull becomes empty text while a
                // null reference throws.
                case "String":
                    sqlSnippet = string.Format(" {0}={1},", Fieldname, DB.DBFormat.TextToDb(moRiga[Fieldname].ToString()));
                    break;
                case "DateTime":
                    sqlSnippet = string.Format(" {0}={1},", Fieldname, DB.DBFormat.DateTodb(Convert.ToString(moRiga[Fieldname]), false));
                    break;
                case "Boolean":
                    sqlSnippet = string.Format(" {0}={1},", Fieldname, DB.DBFormat.BoolToDb(moRiga[Fieldname].ToString()));
                    break;
                case "Int32":
                    sqlSnippet = string.Format(" {0}={1},", Fieldname, DB.DBFormat.NumToDb(Convert.ToInt32(moRiga[Fieldname])));
                    break;
                case "Int64":
                    sqlSnippet = string.Format(" {0}={1},", Fieldname, DB.DBFormat.NumToDb(Convert.ToInt64(moRiga[Fieldname])));
                    break;
                case "Double":
                    sqlSnippet = string.Format(" {0}={1},", Fieldname, DB.DBFormat.NumToDb(Convert.ToDouble(moRiga[Fieldname])));
                    break;
                case "Float":
                    sqlSnippet = string.Format(" {0}={1},", Fieldname, DB.DBFormat.NumToDb(Convert.ToDouble(moRiga[Fieldname])));
                    break;
                case "Single":
                    sqlSnippet = string.Format(" {0}={1},", Fieldname, DB.DBFormat.NumToDb(Convert.ToDouble(moRiga[Fieldname])));
                    break;
                // Unlike the insert path, which writes null for unlisted types, this path sends
                // the value through Convert.ToInt32. A decimal 3.7 is therefore written as 4.
                default:
                    sqlSnippet = string.Format(" {0}={1},", Fieldname, DB.DBFormat.NumToDb(Convert.ToInt32(moRiga[Fieldname])));
                    break;
            }
            return (sqlSnippet);
        }

        /// <summary>
        /// The shared counter that NewInstanceID advances for every new BaseObject.
        /// </summary>
        private static int pnUltimoInstanceID = 0;
        /// <summary>
        /// Returns ToString by default. Subclasses can override it for a richer debug text.
        /// </summary>
        public virtual string TostringDebug()
        {
            return this.ToString();
        }

        /// <summary>
        /// The flag is set before reading moRiga so the getter returns the stored row instead of
        /// running the schema query again.
        /// </summary>
        public virtual void Dispose() {
            pDisposing = true;
            if (moRiga != null)
                moRiga = null;
        }
    }
}
