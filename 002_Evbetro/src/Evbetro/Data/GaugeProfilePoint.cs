/*
 * Stores one sample of a gauge dive's depth profile, with sequence, depth, temperature, time and
 * elapsed seconds, in the GaugeProfilePoint table. mnID_GaugeDive carries the id of the parent
 * dive. Fields move to and from the base row moRiga through FromObjToRec and FromRecToObject.
 * GetFirst fetches the point with the highest ID.
 */
using System;
using Dalsavex.Data;

namespace Evbetro.Data
{
	public class GaugeProfilePoint : BaseObject
	{
		private int pnID;
		/// <summary>
		/// Holds the ID of the parent GaugeDive record; the sample constructor does not set it.
		/// </summary>
		private int pnID_GaugeDive;
		private int pnSequence;
		private float pnDepth;
		private float pnTemperature;
		/// <summary>
		/// Raw TimeSpan ticks, read and written through the Time property.
		/// </summary>
		private long pnTimeTicks;
		private long pnElapsedSeconds;

		#region Public Properties
		public int mnID
		{
			get {
				return pnID;
			}

			set {
				pnID = value;
			}
		}

		public int mnID_GaugeDive
		{
			get {
				return pnID_GaugeDive;
			}

			set {
				pnID_GaugeDive = value;
			}
		}

		public int mnSequence
		{
			get {
				return pnSequence;
			}

			set {
				pnSequence = value;
			}
		}

		public float mnDepth
		{
			get {
				return pnDepth;
			}

			set {
				pnDepth = value;
			}
		}

		public float mnTemperature
		{
			get {
				return pnTemperature;
			}

			set {
				pnTemperature = value;
			}
		}

		public long mnTimeTicks
		{
			get {
				return pnTimeTicks;
			}

			set {
				pnTimeTicks = value;
			}
		}

		public long mnElapsedSeconds
		{
			get {
				return pnElapsedSeconds;
			}

			set {
				pnElapsedSeconds = value;
			}
		}

		/// <summary>
		/// Goes through mnTimeTicks; for example, 10 s becomes 100,000,000 ticks.
		/// </summary>
		public TimeSpan Time {
			get {
				return TimeSpan.FromTicks (mnTimeTicks);
			}
			set {
				mnTimeTicks = value.Ticks;
			}
		}

		public override string Key {
			get { return mnID.ToString (); }
		}

		protected override bool isPkIdentity {
			get {
				return true;
			}
		}

		public override string ObjectName {
			get { return "GaugeProfilePoint"; }
		}

		public override string Tablekey {
			get {
				return "ID";
			}
		}

		public override string Tablename {
			get {
				return "GaugeProfilePoint";
			}
		}
		#endregion Public Properties

		#region CTor
		public GaugeProfilePoint (DB db) : base (db)
		{
		}

		/// <summary>
		/// The base receives the filter string "ID=" + Id, for example "ID=7".
		/// </summary>
		public GaugeProfilePoint (int Id, DB db) : base("ID=" + Id, db)
		{
		}

		public GaugeProfilePoint (DataRow dr, DB db) : base (dr, db)
		{
		}

		/// <summary>
		/// Builds a point from one sample. It sets only sequence, depth, temperature and time, so
		/// callers assign mnID_GaugeDive and mnElapsedSeconds separately.
		/// </summary>
		public GaugeProfilePoint (DB db, int sequence, int depth, float temperature, TimeSpan duration) : base (db)
		{
			pnSequence = sequence;
			// Depth arrives as an int and is widened to float, so this constructor cannot pass a
			// fractional depth.
			pnDepth = depth;
			pnTemperature = temperature;
			Time = duration;
		}
		#endregion CTor

		#region Metodi di SelectObject
		/// <summary>
		/// Column names must match those in FromObjToRec and in the GaugeProfilePoint table.
		/// </summary>
		public override void FromRecToObject ()
		{
			DB.GetDbValue (moRiga ["ID"], ref pnID);
			DB.GetDbValue (moRiga ["ID_GaugeDive"], ref pnID_GaugeDive);
			DB.GetDbValue (moRiga ["Sequence"], ref pnSequence);
			DB.GetDbValue (moRiga ["Depth"], ref pnDepth);
			DB.GetDbValue (moRiga ["Temperature"], ref pnTemperature);
			DB.GetDbValue (moRiga ["TimeTicks"], ref pnTimeTicks);
			DB.GetDbValue (moRiga ["ElapsedSeconds"], ref pnElapsedSeconds);
		}

		/// <summary>
		/// Every column except ID and ID_GaugeDive passes true as the second SetDbValue argument.
		/// </summary>
		public override void FromObjToRec ()
		{
			moRiga ["ID"] = DB.SetDbValue (mnID, false);
			moRiga ["ID_GaugeDive"] = DB.SetDbValue (mnID_GaugeDive, false);
			moRiga ["Sequence"] = DB.SetDbValue (mnSequence, true);
			moRiga ["Depth"] = DB.SetDbValue (mnDepth, true);
			moRiga ["Temperature"] = DB.SetDbValue (mnTemperature, true);
			moRiga ["TimeTicks"] = DB.SetDbValue (mnTimeTicks, true);
			moRiga ["ElapsedSeconds"] = DB.SetDbValue (mnElapsedSeconds, true);
		}
		#endregion Metodi Select Object
		
		#region Metodi Virtuali
		/// <summary>
		/// ID goes to int.MinValue, unlike the other fields, which go to 0.
		/// </summary>
		public override void Clear ()
		{
			pnID = int.MinValue;
			pnID_GaugeDive = 0;
			pnSequence = 0;
			pnDepth = 0;
			pnTemperature = 0;
			pnTimeTicks = 0;
			pnElapsedSeconds = 0;
		}

		public override bool Validate ()
		{
			return true;
		}
		#endregion Metodi Virtuali

		public static bool RisultaUtilizzato(DB db, int ID)
		{
			try
			{
				return false;
			}

			catch (Exception ex)
			{
				return true;
			}
		}

		/// <summary>
		/// Returns the point with the highest ID, or null when the table is empty or anything
		/// throws.
		/// </summary>
		public static GaugeProfilePoint GetFirst (DB db)
		{
			string sql = "SELECT ID FROM GaugeProfilePoint ORDER BY ID DESC LIMIT 1";
			DataRow dtr = null;

			try
			{

				db.Open ();
				try
				{
					dtr = db.GetDataRow(sql);
				}
				finally
				{
					// The connection closes before the object is constructed.
					db.Close ();
				}

				if(dtr != null && !object.ReferenceEquals(dtr, DBNull.Value))
				{

						return new GaugeProfilePoint (Convert.ToInt32 (dtr ["ID"]), db);
				}

				else
				{

					return null;
				}

			}

			catch (Exception ex) 
			{
				// Any failure in open, query, conversion or construction ends as null.
				return null;
			}

            
		}

		public override void Dispose ()
		{

			base.Dispose ();
		}
	}
}
