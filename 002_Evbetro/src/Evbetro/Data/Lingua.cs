/*
 * Maps one row of the Lingue table, with its ID and lingua columns, onto a BaseObject subclass.
 * FromRecToObject copies the columns into the private fields, FromObjToRec writes them back, and
 * the overrides name the table and its ID key. Static helpers load the whole table into
 * Globals.DtLingue and fetch the row with the highest ID.
 */
using System;
using Dalsavex.Data;

namespace Evbetro.Data
{
    public class Lingua : BaseObject
    {
        private int pnID;
        private string pslingua;

        public Lingua(DB db) : base(db) { }
        /// <summary>
        /// Passes the condition text built from Id to the base constructor, so an Id of 7 becomes
        /// "ID=7".
        /// </summary>
        public Lingua(int Id, DB db) : base("ID=" + Id, db) { }
        public Lingua(DataRow dr, DB db) : base(dr, db) { }

        public int mnID
        {
            get { return pnID; }
            set { pnID = value; }
        }

        public string mslingua
        {
            get { return pslingua; }
            set { pslingua = value; }
        }

        /// <summary>
        /// The ID as text: 12 gives "12", and after Clear the key is "-2147483648".
        /// </summary>
        public override string Key { get { return mnID.ToString(); } }

        protected override bool isPkIdentity { get { return true; } }

        public override string ObjectName { get { return "Lingue"; } }

        public override string Tablekey { get { return "ID"; } }

        public override string Tablename { get { return "Lingue"; } }

        public override void FromRecToObject()
        {
            DB.GetDbValue(moRiga["ID"], ref pnID);
            DB.GetDbValue(moRiga["lingua"], ref pslingua);
        }

        public override void FromObjToRec()
        {
            moRiga["ID"] = DB.SetDbValue(mnID, false);
            moRiga["lingua"] = DB.SetDbValue(mslingua, true);
        }

        public override void Clear()
        {
            pnID = Int32.MinValue;
            pslingua = null;
        }


        public override bool Validate()
        {
            return true;
        }

        public static void fillLingue()
        {
            // Globals.Db is opened before the query and closed in finally, so the connection is
            // released even if the query throws. The exception then reaches the caller, and
            // Globals.DtLingue keeps its previous value because the assignment never runs.
            Globals.Db.Open();
            try
            {
                Globals.DtLingue = Globals.Db.GetDataTable("SELECT ID, lingua FROM Lingue ORDER BY ID");
            }
            finally
            {
                Globals.Db.Close();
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

        public static Lingua GetFirst(DB db)
        {
            // Sorting by ID descending and taking one row means the result is the Lingua with the
            // highest ID, not the lowest. Only the ID column is read, and the object is built from
            // it through the Id constructor.
            string sQry = "SELECT ID FROM Lingue ORDER BY ID DESC LIMIT 1";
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
                    return new Lingua(Convert.ToInt32(dr["ID"]), db);
                }

                return null;
            }
            catch (Exception)
            {
                // Any failure becomes null, the same result as an empty table: opening, querying,
                // converting the ID or constructing the object.
                return null;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
