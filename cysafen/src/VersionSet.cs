/*
 * Wraps the Version table, which holds one row per database upgrade with its version number, time,
 * user, verified flag and comment. The constructor wires select, insert, update and delete
 * commands into the data adapter. GetLatestVersion reads the highest stored version, and the check
 * methods compare it with a required version. SetDatabaseVersion appends a row only when the new
 * version is higher, writing it through CreateRecord, SetValue for each column and then Update.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Data.OleDb;

namespace cysafen
{
	public class VersionSet : cysafen.BaseDataSet
	{
		public VersionSet(GlobalVars gv) : base(gv)
		{
			sDbTable = "Version";

			SelectCommand = new OleDbCommand("SELECT * FROM Version ORDER BY Version DESC", Connection);
			SelectCommand.CommandTimeout = 30;

			// OleDb binds parameters by position, not by name, so each Parameters.Add must follow
			// the order of the ? marks. Version is added last here because it fills the WHERE
			// clause. The last constructor argument names the DataRow column that supplies each
			// value.
			UpdateCommand = new OleDbCommand("UPDATE Version SET [Upgraded] = ?, [By] = ?, [Verified] = ?, [Comment] = ? WHERE ([Version] = ?)", Connection);
			UpdateCommand.Parameters.Add(new OleDbParameter("Upgraded", OleDbType.DBTimeStamp, 8, "Upgraded"));
			UpdateCommand.Parameters.Add(new OleDbParameter("By", OleDbType.VarWChar, 50, "By"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Verified", OleDbType.Boolean, 1, "Verified"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Comment", OleDbType.VarWChar, 255, "Comment"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Version", OleDbType.Double, 8, "Version"));

			InsertCommand = new OleDbCommand("INSERT INTO Version ([Version], [Upgraded], [By], [Verified], [Comment]) VALUES (?, ?, ?, ?, ?)", Connection);
			InsertCommand.Parameters.Add(new OleDbParameter("Version", OleDbType.Double, 8, "Version"));
			InsertCommand.Parameters.Add(new OleDbParameter("Upgraded", OleDbType.DBTimeStamp, 8, "Upgraded"));
			InsertCommand.Parameters.Add(new OleDbParameter("By", OleDbType.VarWChar, 50, "By"));
			InsertCommand.Parameters.Add(new OleDbParameter("Verified", OleDbType.Boolean, 1, "Verified"));
			InsertCommand.Parameters.Add(new OleDbParameter("Comment", OleDbType.VarWChar, 255, "Comment"));

			DeleteCommand = new OleDbCommand("DELETE FROM Version WHERE ([Version] = ?)", Connection);
			DeleteCommand.Parameters.Add(new OleDbParameter("Version", OleDbType.Double, 8, "Version"));

			DataAdapter.SelectCommand = SelectCommand;
			DataAdapter.InsertCommand = InsertCommand;
			DataAdapter.UpdateCommand = UpdateCommand;
			DataAdapter.DeleteCommand = DeleteCommand;
		}

		protected override BaseDataSet CreateInstance()
		{
			return new VersionSet(GlobalVars);
		}

		public override string CreateRecord()
		{
			QueryTop1();
	
			DataTable dt = Tables[sDbTable];
			if (dt == null)
				return "";
	
			// Rows.Clear removes rows outright instead of marking them deleted. The adapter
			// therefore sends no DELETE for them, and Update writes only the new row, which is in
			// the Added state.
			dt.Rows.Clear();
			DataRow dr = dt.NewRow();
			if (dr != null)
				dt.Rows.Add(dr);
	
			return "";
		}

		public override void Update()
		{
			try
			{
				DataAdapter.Update(this, sDbTable);	
			}
			catch (Exception e)
			{
				// RejectChanges returns every table in this set to its last accepted state,
				// dropping the unsaved row before the exception is passed on.
				RejectChanges();
				throw e;
			}
		}

		public double GetLatestVersion ()
		{
			// Invoke database version table
			double dDbVersion = 0;
			
			try
			{
				SelectCommand = new OleDbCommand("SELECT * FROM Version ORDER BY Version DESC", Connection);
				DataAdapter.SelectCommand = SelectCommand;
				Fill();

				DataTable dt = Tables["Version"];
				// Rows are sorted by Version descending, so row 0 holds the highest version. An
				// empty table, or any exception in the try block, yields 0.
				if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
					return 0;

				dDbVersion = Globals.StringToDouble(dt.Rows[0]["Version"].ToString());
			}
			catch (Exception ex) 
			{
				string sError = ex.Message;
				dDbVersion = 0;		
			}
			
			return dDbVersion;
		}

		public bool CheckLatestVersionGreaterThan (double dCheckVersion)
		{
			string sError = "";
			if (!CheckLatestVersionGreaterThan (dCheckVersion, ref sError))
				throw new ArgumentException (sError);
			return true;
		}

		public bool CheckLatestVersionGreaterThan (double dCheckVersion, ref string sError)
		{
			sError = "";
			
			// A separate VersionSet runs the query, so the rows loaded in this instance are left
			// untouched.
			VersionSet vi = new VersionSet (GlobalVars);
			double dDbVersion = vi.GetLatestVersion();
			
			// A result of 0, meaning the version could not be read, passes the check. With 5.10
			// stored and 5.20 required, the call fails with a message showing 5.20; an equal
			// version passes.
			if (dDbVersion > 0 && dDbVersion < dCheckVersion)
			{
				sError = "You must install FenmeNex version " + dCheckVersion.ToString ("F2") + " to use this function.";
				return false;
			}

			return true;
		}

		public void SetDatabaseVersion(double dNewVersion)
		{
			double dCurVersion = GetLatestVersion();
			// Versions only move forward: with 5.30 stored, asking for 5.30 or 5.20 writes
			// nothing, while 5.40 appends a row.
			if (dNewVersion <= dCurVersion)
				return;

			string sUsername = "";
			if (GlobalVars.UserLogin != null)
				sUsername = GlobalVars.UserLogin.sUsername;
			if (string.IsNullOrEmpty(sUsername))
				sUsername = "Unknown";

			CreateRecord();
			string sTime = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString();
			SetValue("Upgraded", sTime);
			SetValue("By", sUsername);
			// F2 gives two decimal places, so 5.4 is stored as 5.40.
			SetValue("Version", dNewVersion.ToString("F2"));
			SetValue("Verified", "true");

			SetValue("Comment", "ST Build date: " + Version.BuildDateAsText);
			Update();
		}
	}
}
