using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dalsavex.Data
{
    /// <summary>
    /// Righe del risultato di una query, nell'ordine in cui la query le dà.
    /// </summary>
    public class DataTable
    {
        public List<DataRow> Rows = new List<DataRow>();

        public DataRow this[int index]
        {
            get { return Rows[index]; }
        }
    }

    /// <summary>
    /// Una riga: nome della colonna e valore, nell'ordine delle colonne; NULL è DBNull.Value.
    /// </summary>
    public class DataRow : Dictionary<string, object>
    {
        /// <summary>
        /// JSON scrive DBNull come null: dopo la lettura torna DBNull.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            foreach (string key in new List<string>(Keys))
                if (this[key] == null)
                    this[key] = DBNull.Value;
        }
    }
}
