/*
 * Maps one row of the GaugeDive table to typed fields and back. FromRecToObject copies columns out
 * of the base class row moRiga, and FromObjToRec writes the fields back into it, with the same
 * column names on both sides. The static helper fillGaugeDive loads every gauge dive of the
 * connected device into Globals.ConnectedDevice.DtGauge, joined with site and device data.
 * GetFirst returns the record with the highest ID, or null.
 */
using System;
using Dalsavex.Data;

namespace Evbetro.Data
{
	/// <summary>
	/// The overrides Tablename, Tablekey and ObjectName give the base class the table name, the key
	/// column and the object name, and isPkIdentity returning true reports ID as an identity key.
	/// </summary>
	public class GaugeDive : BaseObject
	{
		private int pnID;
		private int pnProgressiveNumber;
		private int pnDiveType;
		/// <summary>
		/// Dive start is kept as text and is stored and read back without parsing.
		/// </summary>
		private string psDiveStart;
		/// <summary>
		/// Holds raw TimeSpan ticks, shared with the DiveLenght property, so both views always
		/// agree.
		/// </summary>
		private long pnDiveLenghtTicks;
		private int pnWeather;
		private float pnAirTemperature;
		private int pnCurrent;
		private int pnVisibility;
		private string psNote;
		private int pnID_Subacqueo;
		private int pnID_Sito;
		/// <summary>
		/// In fillGaugeDive this value is compared with Device.serial_number and with the connected
		/// device's serial.
		/// </summary>
		private string psID_Device;
		private string psNomeSub;
		private int pnTotalElapsedSeconds;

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

		public int mnProgressiveNumber
		{
			get {
				return pnProgressiveNumber;
			}

			set {
				pnProgressiveNumber = value;
			}
		}

		public int mnDiveType
		{
			get {
				return pnDiveType;
			}

			set {
				pnDiveType = value;
			}
		}

		public string msDiveStart {
			get {
				return psDiveStart;
			}

			set {
				psDiveStart = value;
			}
		}

		public long mnDiveLenghtTicks
		{
			get {
				return pnDiveLenghtTicks;
			}

			set {
				pnDiveLenghtTicks = value;
			}
		}

		public int mnWeather
		{
			get {
				return pnWeather;
			}

			set {
				pnWeather = value;
			}
		}

		public float mnAirTemperature
		{
			get {
				return pnAirTemperature;
			}

			set {
				pnAirTemperature = value;
			}
		}

		public int mnCurrent
		{
			get {
				return pnCurrent;
			}

			set {
				pnCurrent = value;
			}
		}

		public int mnVisibility
		{
			get {
				return pnVisibility;
			}

			set {
				pnVisibility = value;
			}
		}

		public string msNote {
			get {
				return psNote;
			}

			set {
				psNote = value;
			}
		}

		public int mnID_Subacqueo
		{
			get {
				return pnID_Subacqueo;
			}

			set {
				pnID_Subacqueo = value;
			}
		}

		public int mnID_Sito
		{
			get {
				return pnID_Sito;
			}

			set {
				pnID_Sito = value;
			}
		}

		public string msID_Device {
			get {
				return psID_Device;
			}

			set {
				psID_Device = value;
			}
		}

		/// <summary>
		/// 1 tick is 100 ns, so a 45-minute dive is stored as 27,000,000,000 and read back as
		/// 00:45:00.
		/// </summary>
		public TimeSpan DiveLenght {
			get {
				return TimeSpan.FromTicks (pnDiveLenghtTicks);
			}

			set {
				pnDiveLenghtTicks = value.Ticks;
			}
		}

		public string msNomeSub {
			get {
				return psNomeSub;
			}

			set {
				psNomeSub = value;
			}
		}

		public int mnTotalElapsedSeconds
		{
			get {
				return pnTotalElapsedSeconds;
			}

			set {
				pnTotalElapsedSeconds = value;
			}
		}

		/// <summary>
		/// The key is the ID as text; after Clear it is "-2147483648".
		/// </summary>
		public override string Key {
			get { return mnID.ToString (); }
		}

		protected override bool isPkIdentity {
			get {
				return true;
			}
		}

		public override string ObjectName {
			get { return "GaugeDive"; }
		}

		public override string Tablekey {
			get {
				return "ID";
			}
		}

		public override string Tablename {
			get {
				return "GaugeDive";
			}
		}
		#endregion Public Properties

		#region CTor
		public GaugeDive (DB db) : base (db)
		{
		}

		/// <summary>
		/// Hands the base class a filter string built from the id, for example Id 42 gives "ID=42".
		/// </summary>
		public GaugeDive (int Id, DB db) : base("ID=" + Id, db)
		{
		}

		public GaugeDive (DataRow dr, DB db) : base (dr, db)
		{
		}
		#endregion CTor

		#region Metodi di SelectObject
		/// <summary>
		/// Each column of moRiga is read into its field by reference through DB.GetDbValue. The
		/// names here, in FromObjToRec and in the SQL of fillGaugeDive must match the GaugeDive
		/// table.
		/// </summary>
		public override void FromRecToObject ()
		{
			DB.GetDbValue (moRiga ["ID"], ref pnID);
			DB.GetDbValue (moRiga ["ProgressiveNumber"], ref pnProgressiveNumber);
			DB.GetDbValue (moRiga ["DiveType"], ref pnDiveType);
			DB.GetDbValue (moRiga ["DiveStart"], ref psDiveStart);
			DB.GetDbValue (moRiga ["DiveLenghtTicks"], ref pnDiveLenghtTicks);
			DB.GetDbValue (moRiga ["Weather"], ref pnWeather);
			DB.GetDbValue (moRiga ["AirTemperature"], ref pnAirTemperature);
			DB.GetDbValue (moRiga ["Current"], ref pnCurrent);
			DB.GetDbValue (moRiga ["Visibility"], ref pnVisibility);
			DB.GetDbValue (moRiga ["Note"], ref psNote);
			DB.GetDbValue (moRiga ["ID_Subacqueo"], ref pnID_Subacqueo);
			DB.GetDbValue (moRiga ["ID_Sito"], ref pnID_Sito);
			DB.GetDbValue (moRiga ["ID_Device"], ref psID_Device);
			DB.GetDbValue (moRiga ["NomeSub"], ref psNomeSub);
			DB.GetDbValue(moRiga["TotalElapsedSeconds"], ref pnTotalElapsedSeconds);
		}

		/// <summary>
		/// The second argument of SetDbValue is true only for DiveType, DiveStart, Weather and
		/// Note. When you add a column, choose it per column, since this class gives no rule for
		/// it.
		/// </summary>
		public override void FromObjToRec ()
		{
			moRiga ["ID"] = DB.SetDbValue (mnID, false);
			moRiga ["ProgressiveNumber"] = DB.SetDbValue (mnProgressiveNumber, false);
			moRiga ["DiveType"] = DB.SetDbValue (mnDiveType, true);
			moRiga ["DiveStart"] = DB.SetDbValue (msDiveStart, true);
			moRiga ["DiveLenghtTicks"] = DB.SetDbValue (mnDiveLenghtTicks, false);
			moRiga ["Weather"] = DB.SetDbValue (mnWeather, true);
			moRiga ["AirTemperature"] = DB.SetDbValue (mnAirTemperature, false);
			moRiga ["Current"] = DB.SetDbValue (mnCurrent, false);
			moRiga ["Visibility"] = DB.SetDbValue (mnVisibility, false);
			moRiga ["Note"] = DB.SetDbValue (msNote, true);
			moRiga ["ID_Subacqueo"] = DB.SetDbValue (mnID_Subacqueo, false);
			moRiga ["ID_Sito"] = DB.SetDbValue (mnID_Sito, false);
			moRiga ["ID_Device"] = DB.SetDbValue (msID_Device, false);
			moRiga ["NomeSub"] = DB.SetDbValue (msNomeSub, false);
			moRiga ["TotalElapsedSeconds"] = DB.SetDbValue(mnTotalElapsedSeconds, false);
		}
		#endregion Metodi Select Object
		
		#region Metodi Virtuali
		/// <summary>
		/// ID is reset to int.MinValue, other numbers to 0, and strings to empty, except the device
		/// id.
		/// </summary>
		public override void Clear ()
		{
			pnID = int.MinValue;
			pnProgressiveNumber = 0;
			pnDiveType = 0;
			psDiveStart = string.Empty;
			pnDiveLenghtTicks = 0;
			pnWeather = 0;
			pnAirTemperature = 0;
			pnCurrent = 0;
			pnVisibility = 0;
			psNote = string.Empty;
			pnID_Subacqueo = 0;
			pnID_Sito = 0;
			// The device id resets to "0" rather than to an empty string.
			psID_Device = "0";
			psNomeSub = string.Empty;
			pnTotalElapsedSeconds = 0;
		}

		public override bool Validate ()
		{
			return true;
		}
		#endregion Metodi Virtuali

        /// <summary>
        /// Does nothing when no device is connected, and DtGauge then keeps its previous value.
        /// </summary>
        public static void fillGaugeDive()
        {
			if(Globals.ConnectedDevice != null)
			{
				Globals.Db.Open();
				try
				{
					// The LEFT JOINs keep dives that have no matching site or device, with null
					// columns. Rows are filtered by the device serial formatted through TextToDb
					// and sorted by ProgressiveNumber, highest first. The table holds only the
					// listed columns.
					Globals.ConnectedDevice.DtGauge = Globals.Db.GetDataTable("SELECT GaugeDive.ID, ID_Sito, ID_Subacqueo, GaugeDive.NomeSub, ProgressiveNumber, DiveType, DiveStart, DiveLenghtTicks, Weather, AirTemperature, Current, Visibility, Note, Device.name, Siti.nome_sito, Siti.latitudine, Siti.longitudine FROM GaugeDive LEFT JOIN Siti ON GaugeDive.ID_Sito = Siti.ID LEFT JOIN Device ON GaugeDive.ID_Device = Device.serial_number  WHERE GaugeDive.ID_Device=" + Globals.Db.DBFormat.TextToDb(Globals.ConnectedDevice.msserial_number) + " ORDER BY ProgressiveNumber DESC");
				}
				finally
				{
					// Runs even when the query throws, so the connection is closed and the
					// exception still propagates.
					Globals.Db.Close();
				}
				if(Globals.isDebug)
				{
					// Logs only in debug mode, after closing, for example "3 record Gauge Dive".
					UnityEngine.Debug.Log(Globals.ConnectedDevice.DtGauge.Rows.Count+" record Gauge Dive");
				}
			}
			
		}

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
		/// Despite its name, this returns the gauge dive with the highest ID, or null when the
		/// table is empty or any step throws.
		/// </summary>
		public static GaugeDive GetFirst (DB db)
		{
			string sql = "SELECT ID FROM GaugeDive ORDER BY ID DESC LIMIT 1";
			DataRow dtr = null;

			try
			{

				db.Open ();
				try
				{
					// Only the ID is read; the full object comes from the ID constructor
					// afterwards.
					dtr = db.GetDataRow(sql);
				}
				finally
				{
					// The connection is closed before the GaugeDive is constructed.
					db.Close ();
				}

				if(dtr != null && !object.ReferenceEquals(dtr, DBNull.Value))
				{

						// For example, a top ID of 12 builds new GaugeDive(12, db), which passes
						// "ID=12" to the base.
						return new GaugeDive (Convert.ToInt32 (dtr ["ID"]), db);
				}

				else
				{

					return null;
				}

			}

			catch (Exception ex) 
			{
				// Failures from Open, the query, the conversion or the constructor all become null
				// here.
				return null;
			}

            
		}

		public override void Dispose ()
		{

			// Cleanup is left entirely to the base class.
			base.Dispose ();
		}
	}
}
