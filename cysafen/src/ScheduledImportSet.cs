/*
 * Stores and runs scheduled data imports kept in the ScheduledImports table, using positional
 * OleDb commands that are bound to the base recordset's data adapter. A scheduler calls
 * RunScheduledImports, which reloads every record and, for each one that is active, inside its
 * time window and on a matching day, calls RunImport. RunImport first checks the source with
 * CanRunImport. If SequenceNames fully resolves, it runs that named sequence of other imports
 * instead. Otherwise it reads from FTP, a local file or a SQL query, hands the data to
 * ImportRecordset, saves LastImport and LastResults, and may email the results. The rest of the
 * class feeds the property grid, grid columns and record menus, turning UI values such as
 * TreeListItem choices and weekday checkboxes into the stored integer columns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Threading;

using System.IO;


using System.ComponentModel;
using System.ComponentModel.Design;

using System.Runtime.Serialization.Json;


namespace cysafen
{
	/// <summary>
	/// One instance wraps one or more ScheduledImports rows. Most getters and setters act on the
	/// current row through the base GetValue and SetValue.
	/// </summary>
	public class ScheduledImportSet : BaseDataSet
	{
		// Stored Frequency, DayType and DataType numbers (see the DbValueTranslation lists below).
		public enum iRecurrenceTypes { None = 0, Weekly = 1, Monthly = 2, Yearly = 3, StartOfPayPeriod = 4 }
		/// <summary>
		/// Values of the DayType column; they are read only in the fallback branch at the end of
		/// ImportOnThisDay.
		/// </summary>
		public enum iDayTypes { NthDayOfWeek = 0, DayOfMonth = 1 }
		/// <summary>
		/// ProjectTasks is 1 and the others follow in order up to MSProjectMPP = 8. A stored
		/// DataType of 0 ("None") has no member here.
		/// </summary>
		public enum iImportTypes { ProjectTasks = 1, Projects, TimeLogs, Inventory, Expenses, Users, Clients, MSProjectMPP }
		/// <summary>
		/// In-memory only: LastTestDate and LastTestResults are not columns in any SQL command
		/// below, so they are lost when the instance is discarded.
		/// </summary>
		public DateTime LastTestDate = new DateTime();
		public string LastTestResults = "";
		// GUIDs of the sequences now running on this thread.
		[ThreadStatic]
		private static List<string> oRunningSequences;
		public ScheduledImportSet(GlobalVars gv) : base(gv)
		{
	      // Also used as the key into Tables[] by RunScheduledImports and Duplicate, so it must
	      // match the table name that the select fills.
	      sDbTable = "ScheduledImports";
	      sDbNameColumn = "[Name]";

	      bEnsureUniqueName = true;

	      sImageName = Images.IMPORT;
	      sDisplayName = "Scheduled import";
	      sDisplayNamePlural = "Scheduled imports";
	      sDisplayDesc = "Import data on a recurring day and time";
			sDbOrderBy = "ScheduledImports.[Name]";

	      // Loads every column, so ItemArray copies in Duplicate carry every field, including
	      // LastImport and LastResults.
	      SelectCommand = new OleDbCommand("SELECT * FROM ScheduledImports ORDER BY Name", Connection);
	      SelectCommand.CommandTimeout = 30;

	      DataAdapter.SelectCommand = SelectCommand;

	      // OleDb binds '?' placeholders by position, not by name, so the Parameters.Add calls
	      // below must follow this SET list exactly, with GUID last for the WHERE clause.
	      UpdateCommand = new OleDbCommand("UPDATE ScheduledImports SET Modified = ?, [Name] = ?, Description = ?, Active = ?, ImportPath = ?, SqlConnectSrc = ?, SqlConnectDst = ?, SqlQuerySrc = ?, DataType = ?, ImportTime = ?, Frequency = ?, DaysMap = ?, OnDay = ?, OnNthTime = ?, OnDayOfWeek = ?, OnMonth = ?, DayType = ?, Email = ?, SequenceNames = ?, GoogleSheetId = ?, GoogleSheetName = ?, GoogleDriveFolder = ?, LastImport = ?, LastResults = ?, FtpConnectionID = ?, FtpRemotePath = ?, AfterScriptID = ?, AfterActionMap = ? WHERE (GUID = ?)", Connection);
	      UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
	      UpdateCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
	      UpdateCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 1073741823, "Description"));
	      UpdateCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
	      UpdateCommand.Parameters.Add(new OleDbParameter("ImportPath", OleDbType.VarWChar, 255, "ImportPath"));
	      UpdateCommand.Parameters.Add(new OleDbParameter("SqlConnectSrc", OleDbType.VarWChar, 1073741823, "SqlConnectSrc"));
	      UpdateCommand.Parameters.Add(new OleDbParameter("SqlConnectDst", OleDbType.VarWChar, 1073741823, "SqlConnectDst"));
	      UpdateCommand.Parameters.Add(new OleDbParameter("SqlQuerySrc", OleDbType.VarWChar, 1073741823, "SqlQuerySrc"));
	      UpdateCommand.Parameters.Add(new OleDbParameter("DataType", OleDbType.Integer, 4, "DataType"));
	      UpdateCommand.Parameters.Add(new OleDbParameter("ImportTime", OleDbType.DBTimeStamp, 8, "ImportTime"));
	      UpdateCommand.Parameters.Add(new OleDbParameter("Frequency", OleDbType.Integer, 4, "Frequency"));
	      UpdateCommand.Parameters.Add(new OleDbParameter("DaysMap", OleDbType.Integer, 4, "DaysMap"));
	      UpdateCommand.Parameters.Add(new OleDbParameter("OnDay", OleDbType.Integer, 4, "OnDay"));
	      UpdateCommand.Parameters.Add(new OleDbParameter("OnNthTime", OleDbType.Integer, 4, "OnNthTime"));
	      UpdateCommand.Parameters.Add(new OleDbParameter("OnDayOfWeek", OleDbType.Integer, 4, "OnDayOfWeek"));
	      UpdateCommand.Parameters.Add(new OleDbParameter("OnMonth", OleDbType.Integer, 4, "OnMonth"));
	      UpdateCommand.Parameters.Add(new OleDbParameter("DayType", OleDbType.Integer, 4, "DayType"));
	      UpdateCommand.Parameters.Add(new OleDbParameter("Email", OleDbType.VarWChar, 255, "Email"));
	      UpdateCommand.Parameters.Add(new OleDbParameter("SequenceNames", OleDbType.VarWChar, 1073741823, "SequenceNames"));
			UpdateCommand.Parameters.Add(new OleDbParameter("GoogleSheetId", OleDbType.VarWChar, 255, "GoogleSheetId"));
			UpdateCommand.Parameters.Add(new OleDbParameter("GoogleSheetName", OleDbType.VarWChar, 255, "GoogleSheetName"));
			UpdateCommand.Parameters.Add(new OleDbParameter("GoogleDriveFolder", OleDbType.VarWChar, 255, "GoogleDriveFolder"));
	      UpdateCommand.Parameters.Add(new OleDbParameter("LastImport", OleDbType.DBTimeStamp, 8, "LastImport"));
	      UpdateCommand.Parameters.Add(new OleDbParameter("LastResults", OleDbType.VarWChar, 255, "LastResults"));
	      UpdateCommand.Parameters.Add(new OleDbParameter("FtpConnectionID", OleDbType.VarWChar, 255, "FtpConnectionID"));
	      UpdateCommand.Parameters.Add(new OleDbParameter("FtpRemotePath", OleDbType.VarWChar, 255, "FtpRemotePath"));
	      UpdateCommand.Parameters.Add(new OleDbParameter("AfterScriptID", OleDbType.VarWChar, 255, "AfterScriptID"));
	      UpdateCommand.Parameters.Add(new OleDbParameter("AfterActionMap", OleDbType.VarWChar, 255, "AfterActionMap"));
	      // Matches the final '?' in WHERE (GUID = ?); moving it would update the wrong row or no
	      // row.
	      UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

	      // Thirty columns and thirty placeholders. Each parameter added below must keep this
	      // column order, starting with GUID, Created and Modified.
	      InsertCommand = new OleDbCommand("INSERT INTO ScheduledImports ([GUID], [Created], [Modified], [Name], Description, Active, ImportPath, SqlConnectSrc, SqlConnectDst, SqlQuerySrc, DataType, ImportTime, Frequency, DaysMap, OnDay, OnNthTime, OnDayOfWeek, OnMonth, DayType, Email, SequenceNames, GoogleSheetId, GoogleSheetName, GoogleDriveFolder, LastImport, LastResults, FtpConnectionID, FtpRemotePath, AfterScriptID, AfterActionMap) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);

	      InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
	      InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
	      InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
	      InsertCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
	      InsertCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 1073741823, "Description"));
	      InsertCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
	      InsertCommand.Parameters.Add(new OleDbParameter("ImportPath", OleDbType.VarWChar, 255, "ImportPath"));
	      InsertCommand.Parameters.Add(new OleDbParameter("SqlConnectSrc", OleDbType.VarWChar, 1073741823, "SqlConnectSrc"));
	      InsertCommand.Parameters.Add(new OleDbParameter("SqlConnectDst", OleDbType.VarWChar, 1073741823, "SqlConnectDst"));
	      InsertCommand.Parameters.Add(new OleDbParameter("SqlQuerySrc", OleDbType.VarWChar, 1073741823, "SqlQuerySrc"));
	      InsertCommand.Parameters.Add(new OleDbParameter("DataType", OleDbType.Integer, 4, "DataType"));
	      InsertCommand.Parameters.Add(new OleDbParameter("ImportTime", OleDbType.DBTimeStamp, 8, "ImportTime"));
	      InsertCommand.Parameters.Add(new OleDbParameter("Frequency", OleDbType.Integer, 4, "Frequency"));
	      InsertCommand.Parameters.Add(new OleDbParameter("DaysMap", OleDbType.Integer, 4, "DaysMap"));
	      InsertCommand.Parameters.Add(new OleDbParameter("OnDay", OleDbType.Integer, 4, "OnDay"));
	      InsertCommand.Parameters.Add(new OleDbParameter("OnNthTime", OleDbType.Integer, 4, "OnNthTime"));
	      InsertCommand.Parameters.Add(new OleDbParameter("OnDayOfWeek", OleDbType.Integer, 4, "OnDayOfWeek"));
	      InsertCommand.Parameters.Add(new OleDbParameter("OnMonth", OleDbType.Integer, 4, "OnMonth"));
	      InsertCommand.Parameters.Add(new OleDbParameter("DayType", OleDbType.Integer, 4, "DayType"));
	      InsertCommand.Parameters.Add(new OleDbParameter("Email", OleDbType.VarWChar, 255, "Email"));
	      InsertCommand.Parameters.Add(new OleDbParameter("SequenceNames", OleDbType.VarWChar, 1073741823, "SequenceNames"));
			InsertCommand.Parameters.Add(new OleDbParameter("GoogleSheetId", OleDbType.VarWChar, 255, "GoogleSheetId"));
			InsertCommand.Parameters.Add(new OleDbParameter("GoogleSheetName", OleDbType.VarWChar, 255, "GoogleSheetName"));
			InsertCommand.Parameters.Add(new OleDbParameter("GoogleDriveFolder", OleDbType.VarWChar, 255, "GoogleDriveFolder"));
	      InsertCommand.Parameters.Add(new OleDbParameter("LastImport", OleDbType.DBTimeStamp, 8, "LastImport"));
	      InsertCommand.Parameters.Add(new OleDbParameter("LastResults", OleDbType.VarWChar, 255, "LastResults"));
	      InsertCommand.Parameters.Add(new OleDbParameter("FtpConnectionID", OleDbType.VarWChar, 255, "FtpConnectionID"));
	      InsertCommand.Parameters.Add(new OleDbParameter("FtpRemotePath", OleDbType.VarWChar, 255, "FtpRemotePath"));
	      InsertCommand.Parameters.Add(new OleDbParameter("AfterScriptID", OleDbType.VarWChar, 255, "AfterScriptID"));
	      InsertCommand.Parameters.Add(new OleDbParameter("AfterActionMap", OleDbType.VarWChar, 255, "AfterActionMap"));

	      // Rows are deleted by GUID only, so the GUID column must be unique.
	      DeleteCommand = new OleDbCommand("DELETE FROM ScheduledImports WHERE ([GUID] = ?)", Connection);
	      DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

	      // These four commands are what the adapter uses when the set is filled and when changed
	      // rows are written back.
	      DataAdapter.SelectCommand = SelectCommand;
	      DataAdapter.UpdateCommand = UpdateCommand;
	      DataAdapter.InsertCommand = InsertCommand;
	      DataAdapter.DeleteCommand = DeleteCommand;

		}

		protected override BaseDataSet CreateInstance()
		{
			return new ScheduledImportSet(GlobalVars);
		}
		/// <summary>
		/// Defaults for a newly created row. Frequency 0 is None, which ImportOnThisDay treats like
		/// Weekly and checks against DaysMap. With DaysMap 0 no weekday bit is set, so a new record
		/// matches no day until weekdays are ticked.
		/// </summary>
		public override void InitRowEnd(ref DataRow NewRow)
		{
			string sNow = DateTime.Now.ToString();

			// Values are written as strings; the integer columns take them as "1" and "0".
			NewRow["Active"] = "1";
			NewRow["Frequency"] = "0";
			NewRow["DaysMap"] = "0";
			NewRow["OnDay"] = "0";
			NewRow["OnNthTime"] = "0";
			NewRow["OnDayOfWeek"] = "0";
			NewRow["OnMonth"] = "0";
			NewRow["DayType"] = "0";
		}
		public string GetFtpConnectionId()
		{
			return GetValue("FtpConnectionID");
		}
		public string GetFtpRemotePath()
		{
			return GetValue("FtpRemotePath");
		}
		/// <summary>
		/// True when an FTP connection ID is stored; RunImport checks this before the import path.
		/// </summary>
		public bool HasFtpConnection()
		{
			return !string.IsNullOrEmpty(GetFtpConnectionId());
		}
		/// <summary>
		/// Returns null when no FTP connection is found for the stored ID; RunImport and
		/// GetFtpConnectionName both check for null.
		/// </summary>
		public FtpConnectionsSet LoadFtpConnection()
		{
			return FtpConnectionsSet.LoadById(GlobalVars, GetFtpConnectionId());
		}
		/// <summary>
		/// Gives an empty name when the connection cannot be loaded, so the property grid shows a
		/// blank entry instead of failing.
		/// </summary>
		public string GetFtpConnectionName()
		{
			FtpConnectionsSet SelectedFtpConnectionSet = LoadFtpConnection();
			if (SelectedFtpConnectionSet == null)
				return "";

			return SelectedFtpConnectionSet.GetValue("Name");
		}
		/// <summary>
		/// Accepts a TreeListItem from the FTP dropdown or any other object by its text. A null
		/// input leaves the current value unchanged.
		/// </summary>
		public void SetFtpConnectionId(object obj)
		{
			if (obj == null)
				return;

			string sFtpConnectionId = obj is TreeListItem ? ((TreeListItem)obj).Value.ToString() : obj.ToString();
			// Choosing the entry whose text equals sNoItems (compared case-insensitively) clears
			// the column, which turns off the FTP branch in RunImport and CanRunImport.
			if (string.Compare(sFtpConnectionId, sNoItems, true) == 0)
			{
				SetValue("FtpConnectionID", (string)null);
				return;
			}

			SetValue("FtpConnectionID", sFtpConnectionId);
		}
		#region Auto run imports
		/// <summary>
		/// Checks every stored import once and runs those that are due. Status texts are joined
		/// with single line breaks and errors with blank lines. For example, two runs give "Data
		/// imported: A…\r\nData imported: B…".
		/// </summary>
		public void RunScheduledImports(out string sImportStatus, out string sError)
		{
			sImportStatus = "";
			sError = "";

			// A separate set is used only to list GUIDs, so this instance's own current row is
			// left untouched.
			ScheduledImportSet Recordset = new ScheduledImportSet(GlobalVars);
			Recordset.QueryAll();

			DataTable Rows = Recordset.Tables[Recordset.sDbTable];
			if ((Rows == null) || (Rows.Rows.Count == 0))
				return;

			foreach (DataRow Row in Rows.Rows)
			{
				string sGUID = Row["GUID"].ToString();
				// Each row is reloaded by GUID into its own set, so RunImport's SetValue and
				// Update act on that record alone.
				ScheduledImportSet ImportRecordset = new BaseDataSet(GlobalVars).GetScheduledImportSet(sGUID, true);
				if (ImportRecordset == null) continue;
				// Skips inactive records and those outside the ±60 minute window or not on a
				// matching day.
				if (!ImportRecordset.ShouldRunImport()) continue;

				// Skips the record when the bRunNow flag returned by
				// EmailStatusSet.CheckAndSetStatus is true.
				if (ImportRecordset.HasRunImport()) continue;

				string sImportResults = "";
				string sResultsSql = "";
				string sImportError = "";
				// The return value is not checked. Whatever text comes back in sImportResults or
				// sImportError is collected, whether or not the run succeeded.
				ImportRecordset.RunImport(out sImportResults, out sResultsSql, out sImportError);

				if (!string.IsNullOrEmpty(sImportResults))
				{
					if (!string.IsNullOrEmpty(sImportStatus)) sImportStatus += "\r\n";
					sImportStatus += sImportResults;
				}
				if (!string.IsNullOrEmpty(sImportError))
				{
					if (!string.IsNullOrEmpty(sError)) sError += "\r\n\r\n";
					sError += sImportError;
				}

				// Yields the rest of the thread's time slice between imports.
				Thread.Sleep(0);
			}
		}
		/// <summary>
		/// Combines the Active flag, the time window and the day rule. Unlike TestDate, it checks
		/// the time of day as well.
		/// </summary>
		public bool ShouldRunImport()
		{
			if (!GetActive()) return false;

			// The current time is converted through ConvertDateWithUserTimeZone, so the schedule
			// is judged in that converted time rather than raw machine time.
			DateTime LocalTime = new BaseDataSet(GlobalVars).ConvertDateWithUserTimeZone(DateTime.Now, false);

			// Determine if we should run it now
			if (!ImportAtThisTime(LocalTime)) return false;
			if (!ImportOnThisDay(LocalTime)) return false;

			return true;
		}
		/// <summary>
		/// Only the hour, minute and second of ImportTime are used; its stored date is ignored.
		/// </summary>
		public bool ImportAtThisTime(DateTime CheckTime)
		{ 
			DateTime CheckImportTime = GetImportTime();
			// The import time is moved onto CheckTime's calendar date so the two can be compared
			// directly.
			CheckImportTime = new DateTime(CheckTime.Year, CheckTime.Month, CheckTime.Day, CheckImportTime.Hour, CheckImportTime.Minute, CheckImportTime.Second);

			double nDiffTotalMinutes = (CheckTime - CheckImportTime).TotalMinutes;
			// Any time within 60 minutes before or after the import time counts. With 09:30 set,
			// 10:15 gives 45 and passes, while 10:45 gives 75 and fails. The window does not wrap
			// past midnight: 23:30 set and checked at 00:10 gives -1400 minutes.
			if (Math.Abs(nDiffTotalMinutes) > 60) return false;

			return true;
		}
		/// <summary>
		/// Decides whether CheckTime's date matches the recurrence stored in Frequency. Frequency
		/// values 0 to 4 each return from their own branch. The code after those branches runs only
		/// for any other Frequency value.
		/// </summary>
		public bool ImportOnThisDay(DateTime CheckTime)
		{
			// .NET numbers Sunday 0 through Saturday 6; IsDayInDaysMap turns Sunday into 7 to
			// match the DaysMap bits.
			int iDayOfWeek = (int)CheckTime.DayOfWeek;
			int iDayType = GetValueAsInt("DayType");
			int iOnMonth = GetValueAsInt("OnMonth");
			int iOnDay = GetValueAsInt("OnDay");
			int nOnDayOfWeek = GetValueAsInt("OnDayOfWeek");
			int nOnNth = GetValueAsInt("OnNthTime");
			int iFrequecy = GetValueAsInt("Frequency");

			// None (0) is handled exactly like Weekly, so both depend only on the weekday bits in
			// DaysMap.
			if ((iFrequecy == (int)iRecurrenceTypes.Weekly) || (iFrequecy == (int)iRecurrenceTypes.None))
			{
				return IsDayInDaysMap(iDayOfWeek);
			}
			else if (iFrequecy == (int)iRecurrenceTypes.Monthly)
			{
				// This is an exact day match. OnDay 31 therefore matches only months that have a
				// 31st, and OnDay 0 matches no day.
				return (iOnDay == CheckTime.Day);
			}
			else if (iFrequecy == (int)iRecurrenceTypes.Yearly)
			{
				return ((iOnDay == CheckTime.Day) && (iOnMonth == CheckTime.Month));
			}
			else if (iFrequecy == (int)iRecurrenceTypes.StartOfPayPeriod)
			{
				// Pay-period starts are looked up from PayPeriodSet; the other recurrence fields
				// are not used for this type.
				return PayPeriodSet.QueryIsStartOfAnyPayPeriod(GlobalVars, CheckTime, true);
			}

			// Fallback rule: a day of the month or an Nth weekday, combined with a month check.
			bool bDayOfMonth = false;
			bool bDayOfWeek = false;

			int iDay = CheckTime.Day;
			int iMonth = CheckTime.Month;

			bool bLastOccurrenceOfDay = false;

			if (iDayType == (int)iDayTypes.DayOfMonth)
				bDayOfMonth = (iDay == iOnDay);

			else if (iDayOfWeek == nOnDayOfWeek)
			{
				// Reached when DayType is not DayOfMonth and CheckTime falls on the stored
				// OnDayOfWeek.
				bool bLastWeekOfMonth = false;
				int nOccurance = GetNthOccurrence(CheckTime, out bLastWeekOfMonth);

				// OnNthTime 1 to 4 must equal the occurrence count. A value of 5 or more means
				// "last such weekday of the month". For example, with 5, Tuesday the 29th matches
				// when no Tuesday follows it in that month.
				if (nOnNth < 5)
					bDayOfMonth = (nOccurance == nOnNth);
				else
					bDayOfMonth = bLastWeekOfMonth;
			}

			// The month must also equal OnMonth unless Frequency is Monthly. Frequency 2 always
			// returns earlier, though, so in this fallback the month is always compared.
			if (iFrequecy == (int)iRecurrenceTypes.Monthly)
				bDayOfWeek = true;
			else
				bDayOfWeek = (iMonth == iOnMonth);
			
			return (bDayOfMonth && bDayOfWeek);
		}
		/// <summary>
		/// DaysMap uses bit 1 for Monday through bit 7 for Sunday, and bit 0 is unused. Sunday's 0
		/// is therefore shifted to 7 before the bit is read.
		/// </summary>
		bool IsDayInDaysMap(int iDayOfWeek)
		{
			if (iDayOfWeek == 0) { iDayOfWeek = 7; }
			return GetDayOfWeek(iDayOfWeek);
		}
		/// <summary>
		/// Same bit test as above, but for a DaysMap value and a DayOfWeek passed in rather than
		/// the stored column.
		/// </summary>
		bool IsDayInDaysMap(int nDaysMap, DayOfWeek nFindDayOfWeek)
		{
			int iDayOfWeek = (int)nFindDayOfWeek;
			if (iDayOfWeek == 0) { iDayOfWeek = 7; }
			int nBit = (nDaysMap >> iDayOfWeek) & 0x1;
			return (nBit != 0);
		}
		/// <summary>
		/// Counts how many times CheckTime's weekday has occurred in its month, up to and including
		/// CheckTime's day. For Tuesday the 15th in a month with Tuesdays 1, 8, 15, 22 and 29, it
		/// returns 3 and sets bLastTime false on reaching the 22nd.
		/// </summary>
		int GetNthOccurrence(DateTime CheckTime, out bool bLastTime)
		{
			bLastTime = true;

			DateTime ltTime = CheckTime;
			// Starts from the first day of the month. The 08:00 time does not matter because only
			// Day, Month and DayOfWeek are compared.
			ltTime = new DateTime(ltTime.Year, ltTime.Month, 1, 8, 0, 0);
			DayOfWeek wyFindDayOfWeek = CheckTime.DayOfWeek;
			int nFound = 0;
			while (ltTime.Month == CheckTime.Month) {
				if (ltTime.DayOfWeek == wyFindDayOfWeek) {
					// Finding the same weekday later in the month means CheckTime's day is not its
					// last occurrence. Without such a hit, bLastTime stays true, as for Tuesday
					// the 29th.
					if (ltTime.Day > CheckTime.Day) {
						bLastTime = false;
						break;
					}

					nFound++;
				}

				ltTime = ltTime.AddDays(1);
				if (nFound > 6) break;
			}

			return nFound;
		}
		/// <summary>
		/// Returns the bRunNow flag produced by EmailStatusSet.CheckAndSetStatus for this record's
		/// GUID and today's date; RunScheduledImports skips the record when it is true.
		/// </summary>
		public bool HasRunImport()
		{
			// Uses the machine's DateTime.Now date, not the user-time-zone time that
			// ShouldRunImport uses.
			DateTime Date = DateTime.Now.Date;

			string sName = GetName();
			// A record with no name is reported to the status table under a fixed label.
			if (string.IsNullOrEmpty(sName)) sName = "SCHEDULED-IMPORT";

			string sId = GetGUID();
			string sMessage = "";
			string errmsg = "";
			bool bRunNow = true;

			EmailStatusSet mailStatus = new EmailStatusSet(GlobalVars);
			mailStatus.CheckAndSetStatus(sId, Date, sName, 
				out sMessage, true, DateTime.Now, 
				out errmsg, out bRunNow);

			return bRunNow;
		}
		#endregion
		#region Test dates
		/// <summary>
		/// Lets the property grid preview the day rule for a chosen date. Only ImportOnThisDay is
		/// used, so Active, the import time and the daily run check are ignored.
		/// </summary>
		public void TestDate(object obj)
		{
			if (obj is DateTime)
			{
				LastTestDate = (DateTime)obj;
			}
			else if (obj is string)
			{
				LastTestDate = Globals.StringToDateTime(obj);
			}

			// A date before 1970, including a default DateTime from a failed parse, leaves
			// LastTestResults unchanged.
			if (LastTestDate.Year < 1970)
				return;

			if (ImportOnThisDay(LastTestDate))
				LastTestResults = "Will run on this date";
			else
				LastTestResults = "Will not run on this date";
		}

		#endregion
		#region Getters and Setters
		public bool GetActive()
		{
			return GetValueAsBool("Active");
		}

		/// <summary>
		/// Takes either plain text or the multiline editor object that GetPropertyObjectValue
		/// returns. Any other type is ignored and the column stays as it was.
		/// </summary>
		public void SetDescription(object obj)
		{
			string sDescription = obj as string;
			if (sDescription != null)
			{
				SetValue("Description", sDescription);
				return;
			}

			MultilineRecordsetTextProperty MultilinePropertyObj = obj as MultilineRecordsetTextProperty;
			if (MultilinePropertyObj != null)
			{
				SetValue("Description", MultilinePropertyObj.GetValue());
				return;
			}
		}

		/// <summary>
		/// Same two accepted input types as SetDescription, applied to the SQL connect string used
		/// by ImportSqlData.
		/// </summary>
		public void SetSqlConnectSrc(object obj)
		{
			string sText = obj as string;
			if (sText != null)
			{
				SetValue("SqlConnectSrc", sText);
				return;
			}

			MultilineRecordsetTextProperty MultilinePropertyObj = obj as MultilineRecordsetTextProperty;
			if (MultilinePropertyObj != null)
			{
				SetValue("SqlConnectSrc", MultilinePropertyObj.GetValue());
				return;
			}
		}

		/// <summary>
		/// Same pattern for the SQL query that ReplaceSqlTags later expands before it is run.
		/// </summary>
		public void SetSqlQuerySrc(object obj)
		{
			string sText = obj as string;
			if (sText != null)
			{
				SetValue("SqlQuerySrc", sText);
				return;
			}

			MultilineRecordsetTextProperty MultilinePropertyObj = obj as MultilineRecordsetTextProperty;
			if (MultilinePropertyObj != null)
			{
				SetValue("SqlQuerySrc", MultilinePropertyObj.GetValue());
				return;
			}
		}

		/// <summary>
		/// Returns a default DateTime (year 1) when the stored value is not a valid date.
		/// ImportAtThisTime then compares against 00:00:00.
		/// </summary>
		public DateTime GetImportTime()
		{
			DateTime ltOldDate;
			ltOldDate = new DateTime();

			string sOldDate = GetValue("ImportTime");
			if (Globals.IsValidDate(sOldDate))
				ltOldDate = Globals.StringToDateTime(sOldDate);

			return ltOldDate;
		}

		/// <summary>
		/// The year test tells a real stored time from the year-1 default, so an unset time shows
		/// as blank.
		/// </summary>
		public string GetImportTimeAsText()
		{
			DateTime ltOldDate = GetImportTime();
			if (ltOldDate.Year > 1970)
				return ltOldDate.ToShortTimeString();

			return "";
		}

		/// <summary>
		/// Only string input is handled. The value is stored as short date plus short time, for
		/// example "3/4/2024 9:30 AM" in a US culture, and the seconds are dropped.
		/// </summary>
		public void SetImportTime(object obj)
		{
			string sDate = obj as string;
			if (sDate != null)
			{
				DateTime ltDate;
				ltDate = new DateTime();

				if (Globals.IsValidDate(sDate))
					ltDate = Globals.StringToDateTime(sDate);

				// Unparseable text or a year before 1971 leaves the existing ImportTime unchanged.
				if (ltDate.Year > 1970)
					SetValue("ImportTime", ltDate.ToShortDateString() + " " + ltDate.ToShortTimeString());

				return;
			}
		}

		public string GetGoogleSheetId()
		{
			return GetValue("GoogleSheetId");
		}

		public string GetGoogleDriveFolder()
		{
			return GetValue("GoogleDriveFolder");
		}

		/// <summary>
		/// Falls back to "Sheet1" when no sheet name is stored.
		/// </summary>
		public string GetGoogleSheetName()
		{
			string sSheetName = GetValue("GoogleSheetName");
			if (!string.IsNullOrEmpty(sSheetName)) return sSheetName;
			return "Sheet1";
		}

		/// <summary>
		/// A stored sheet ID alone makes a Google source; CanRunImport and RunImport both test
		/// this.
		/// </summary>
		public bool HasGoogleSheetsSource()
		{
			return !string.IsNullOrEmpty(GetGoogleSheetId());
		}

		public string GetImportName()
		{
			return GetValue("Name");
		}

		public string GetImportPathname()
		{
			return GetValue("ImportPath");
		}
		public string GetSqlQuerySrc()
		{
			return GetValue("SqlQuerySrc");
		}
		/// <summary>
		/// Returns just the file part, for example "tasks.csv" from a full path, or sNone when no
		/// path is stored.
		/// </summary>
		public string GetImportPathFileNameOnly(string sNone)
		{
			string sPathname = GetValue("ImportPath");
			if (!string.IsNullOrEmpty(sPathname))
				return Path.GetFileName(sPathname);

			return sNone;
		}

		/// <summary>
		/// Accepts a string, a FileOpenPathProperty or a DirectoryProperty. Any other object leaves
		/// sPath null, and that null is then written to ImportPath.
		/// </summary>
		public void SetImportPath(object obj)
		{
			string sPath = obj as string;
			FileOpenPathProperty FileProperty = obj as FileOpenPathProperty;
			DirectoryProperty Directory = obj as DirectoryProperty;

			if (FileProperty != null)
				sPath = FileProperty.Text;

			if (Directory != null)
				sPath = Directory.Text;

			SetValue("ImportPath", sPath);
		}

		#endregion

		#region Primary worker functions

		/// <summary>
		/// Runs one import and records its outcome. Sources are tried in this order: a fully
		/// matched sequence, FTP, local file, then SQL. On failure it returns false with sError
		/// set, before LastImport, LastResults or the email are touched.
		/// </summary>
		public bool RunImport(out string sImportStatus, out string sResultsSql, out string sError)
		{
			sImportStatus = "";
			sResultsSql = "";
			sError = "";

			// Ready to go?
			if (!CanRunImport(out sError)) return false;

			// Run a sequence of imports?
			//
			if (CheckRunSequence(true, out sImportStatus, out sError))
				return (string.IsNullOrEmpty(sError));

			// Reached only when the record is not a fully matched sequence.
			string sImportName = GetName();
			// Derived from DataType; ImportRecordset receives the recordset type name as a string.
			string sRecordsetType = GetImportRecordsetType();
			string sPathname = GetImportPathname();

			int nTasksUpdated = 0;
			int nRelatedUpdated = 0;

			bool bResult = false;
			string sResults;
			DateTime oLocalTime;
			string sSendImportStatus;

			// FTP takes priority: when a connection ID is set, ImportPath supplies only the local
			// file name.
			if (HasFtpConnection())
			{
				// Download the file from FTP into a temp local file, then import from there
				FtpConnectionsSet FtpConnection = LoadFtpConnection();
				if (FtpConnection == null)
				{
					sError = "The FTP connection record could not be found. Check the FTP connection ID.";
					return false;
				}
				string sFileName = Path.GetFileName(GetImportPathname());
				string sRemote = GetFtpRemotePath();
				// ImportPath "C:\Data\tasks.csv" gives "tasks.csv". With no ImportPath, the remote
				// path's file name is used. The download lands in the user's temp folder under
				// that name.
				string sTargetFile = !string.IsNullOrEmpty(sFileName) ? sFileName : Path.GetFileName(sRemote);
				string sTempDir = Path.GetTempPath();
				string sLocalFile = Path.Combine(sTempDir, sTargetFile);

				string sFtpError = "";
				// DownloadFile is given the remote path, the local target and the file name; any
				// failure text it returns becomes this method's error.
				if (!FtpConnection.DownloadFile(sRemote, sLocalFile, sFileName, out sFtpError))
				{
					sError = sFtpError;
					return false;
				}

				byte[] bytes = File.ReadAllBytes(sLocalFile);
				ImportRecordset Importer = new ImportRecordset(GlobalVars);
				bResult = Importer.ImportWithRelated(sRecordsetType, sLocalFile, bytes, out nTasksUpdated, out nRelatedUpdated, out sError);

				// A failed delete is ignored, so a locked temp file does not turn a finished
				// import into a failure.
				try { File.Delete(sLocalFile); } catch { }

				// Returns before LastImport is written, so a failed FTP import leaves the previous
				// results in place.
				if (!bResult) return false;
				// Only the display text changes. Remote "/in/data.csv" shows as "FTP:
				// '/in/data.csv'", and an empty remote path shows the home-directory label.
				sPathname = "FTP: " + (!string.IsNullOrEmpty(sRemote) ? "'" + sRemote + "'" : "{Home Directory}");
			}
			else if (HasImportPathname())
			{
				// Get the import information
				if (string.IsNullOrEmpty(sPathname)) { sError = "Import path does not exist"; return false; }
				// A missing file is reported with its full path rather than silently treated as
				// empty.
				if (!File.Exists(sPathname)) { sError = "Import file does not exist: " + sPathname; return false; }

				// Import the data from MSP file or CSV file...
				byte[] bytes = File.ReadAllBytes(sPathname);
				ImportRecordset Importer = new ImportRecordset(GlobalVars);
				bResult = Importer.ImportWithRelated(sRecordsetType, sPathname, bytes, out nTasksUpdated, out nRelatedUpdated, out sError);
				if (!bResult) return false;
			}
			else if (HasImportSqlValues())
			{
				// SQL is used only when both the connect string and the query are set, and neither
				// ImportPath nor an FTP connection is set.
				bResult = ImportSqlData(out nTasksUpdated, out nRelatedUpdated, out sError);
				if (!bResult) return false;
				// Replaces the display path only; the email step derives its own path text
				// separately.
				sPathname = "SQL database";
			}
			else
			{
				// RunImport has no Google Sheets branch, so a sheet-only record always ends here
				// with an explanatory error.
				if (HasGoogleSheetsSource())
				{
					sError = "Google Sheets import must be run from StScheduler.exe or the FenmeNex Windows Edition.";
					return false;
				}
				// The record has no usable source of any kind.
				sError = "Import settings are not complete. Provide a pathname, SQL connect string, or Google Sheet ID.";
				return false;
			}

			// Write results to table...
			if (bResult)
				sResults = nTasksUpdated.ToString() + " tasks updated";
			else
				sResults = sError;

			// Builds the summary. With 12 tasks and 1 related record it reads "12 tasks updated, 1
			// related record updated."; with 0 related records it is just "12 tasks updated.".
			if (bResult)
			{
				if (nRelatedUpdated > 0)
					sResults += ", " + nRelatedUpdated + " related record" + (nRelatedUpdated == 1 ? "" : "s") + " updated";
				sResults += ".";

				// A successful importer may still return text in sError; it is kept as a note in
				// the stored results.
				if (!string.IsNullOrEmpty(sError))
					sResults += "\r\n\r\nNote: " + sError;
			}

			// LastImport is saved in the user-time-zone time as short date and time.
			// ReplaceSqlTags later reads it back for TAG_SQLLASTIMPORT.
			oLocalTime = new BaseDataSet(GlobalVars).ConvertDateWithUserTimeZone(DateTime.Now, false);
			SetValue("LastImport", oLocalTime.ToShortDateString() + " " + oLocalTime.ToShortTimeString());
			SetValue("LastResults", sResults);

			// Writes the LastImport and LastResults values set just above to the row.
			Update();

			// Send email if requested...
			sSendImportStatus = "";
			// Reuses sError for the email outcome, replacing the importer's note, which is already
			// kept inside sResults.
			CheckSendImportResultsEmail(sImportName, sResults, out sSendImportStatus, out sError);

			// Return!
			sImportStatus = "Data imported: " + GetImportName() + "\r\nPath: " + sPathname;
			// The status text holds the name, the display path, the counts and, when an email was
			// sent, its line.
			if (!string.IsNullOrEmpty(sResults))
				sImportStatus += "\r\n" + sResults;

			if (!string.IsNullOrEmpty(sSendImportStatus))
				sImportStatus += "\r\n" + sSendImportStatus;

			// Returns true even if the email fails; that error, if any, is passed back through
			// sError.
			return true;
		}


		/// <summary>
		/// True for any non-empty stored path. Whether the file exists is checked later in
		/// RunImport.
		/// </summary>
		public bool HasImportPathname()
		{
			if (string.IsNullOrEmpty(GetImportPathname()))
				return false;

			return true;
		}

		/// <summary>
		/// Decides whether RunImport may start. A fully matched sequence is accepted before the
		/// record's own sources are looked at. A partly matched one fails with the list of unknown
		/// names.
		/// </summary>
		public bool CanRunImport(out string sError)
		{
			sError = "";

			string sPathname = GetImportPathname();

			string sImportStatus = "";
			string sStatusError = "";
			// Calls CheckRunSequence with bRunNames false, so nothing runs here; it only finds out
			// whether the names all resolve.
			if (CheckRunSequence(false, out sImportStatus, out sStatusError))
				return true;

			if (!string.IsNullOrEmpty(sStatusError))
			{
				sError = sStatusError;
				return false;
			}

			// A stored path is enough on its own, and the other sources are only checked when it
			// is empty.
			if (string.IsNullOrEmpty(sPathname))
			{
				if (HasImportSqlValues()) return true;
				if (HasGoogleSheetsSource())
				{
					// Google Sheets passes only when a service account is configured. RunImport
					// will still stop at its Google Sheets message.
					GoogleIntegrationSet google = GoogleIntegrationSet.GetOrCreate(GlobalVars);
					if (!google.HasServiceAccount())
					{
						sError = "Google Sheets import requires a service account. Configure it in Tools > Google Integration.";
						return false;
					}
					return true;
				}
				if (HasFtpConnection()) return true;
				sError = "This schedule has no import source. Set the import path, SQL connection, Google Sheet ID, or FTP connection.";
				return false;
			}

			return true;
		}

		/// <summary>
		/// Resolves the comma-separated SequenceNames into other scheduled imports. When every name
		/// matches exactly one record, it returns true, and with bRunNames it also runs them in
		/// order. When it returns false, the caller treats the record as an ordinary single import.
		/// </summary>
		public bool CheckRunSequence(bool bRunNames, out string sImportStatus, out string sError)
		{
			sError = "";
			sImportStatus = "";

			string sImportNames = GetValue("SequenceNames");
			string[] SequenceArray = sImportNames.Split(',');
			if (SequenceArray == null) return false;
			if (SequenceArray.Length == 0) return false;

			ScheduledImportSet CheckRecordset;
			List<string> FoundRecordsets = new List<string>();
			List<string> NameErrors = new List<string>();

			int nFound = 0;
			foreach (string IName in SequenceArray)
			{
				CheckRecordset = new ScheduledImportSet(GlobalVars);
				// Names are trimmed before lookup, so "Daily A, Daily B" gives the two names
				// "Daily A" and "Daily B".
				CheckRecordset.QueryByName(IName.Trim());
				if (CheckRecordset.HasOneRecord())
				{
					nFound++;
					FoundRecordsets.Add(IName.Trim());
				}
				else
				{
					NameErrors.Add(IName.Trim());
				}
			}

			// Partial match: with "A, B, Missing", two names are found and one is not. The call
			// fails and lists "Missing". When no names match at all, nFound is 0, no error is
			// raised and the method returns false below.
			if ((nFound > 0) && (nFound != SequenceArray.Length) && (NameErrors.Count > 0))
			{
				sError = "Some of the names in the sequence do not match Scheduled Imports.\r\n\r\n" +
					"Check these names:\r\n\r\n" + string.Join("\r\n", NameErrors);
				return false;
			}

			// A sequence can be defined in the record that is running
			if ((nFound > 0) && (nFound == SequenceArray.Length))
			{
				// Run the other named imports
				if (bRunNames)
				{
					bool bError = false;
					// The GUID, not the name, is recorded, so renaming a record during a run does
					// not get around the loop check.
					string sRunGUID = GetGUID();
					if (oRunningSequences == null)
						oRunningSequences = new List<string>();
					// Guards against self-reference. If a sequence lists its own name, the nested
					// RunImport gets here, returns true with sError set, and RunImport returns
					// false, so the outer loop marks that entry as failed.
					if (oRunningSequences.Contains(sRunGUID))
					{
						sError = "The sequence " + GetName() + " is already running and cannot run itself again.";
						return true;
					}
					// Added before the loop, and the finally block removes it even when a nested
					// import throws.
					oRunningSequences.Add(sRunGUID);
					try
					{
					foreach (string SOtherName in SequenceArray)
					{
						ScheduledImportSet RecordsetToRun = new ScheduledImportSet(GlobalVars);
						RecordsetToRun.QueryByName(SOtherName.Trim());
						if (RecordsetToRun.HasOneRecord())
						{
							string sNewImportStatus = "";
							string sNewResultsSql = "";
							string sNewError = "";
							// Each named import goes through the full RunImport, with its own
							// checks, saved results and email. The loop carries on after a
							// failure.
							if (!RecordsetToRun.RunImport(out sNewImportStatus, out sNewResultsSql, out sNewError))
							{
								bError = true;
								// Each failure overwrites sError and sImportStatus, so only the
								// last failing name is reported.
								sError = "Error running: " + SOtherName.Trim() + "\r\n\r\n" + sNewError;
								sImportStatus = "Import failed: " + SOtherName.Trim();
							}
						}
					}
					}
					finally
					{
						oRunningSequences.Remove(sRunGUID);
					}

					// On full success the error text is cleared and the status lists the names
					// that were found.
					if (bError == false)
					{
						sImportStatus = "Success!\r\n\r\n" + string.Join("\r\n", FoundRecordsets);
						sError = "";
					}
				}

				// Also returns true when bRunNames is false; this is how CanRunImport accepts a
				// sequence record without checking its own sources.
				return true;
			}

			return false;
		}

		/// <summary>
		/// Sends the results email when the Email column is set; otherwise it returns with both
		/// outputs empty.
		/// </summary>
		public void CheckSendImportResultsEmail(string sSubject, string sImportResults, out string sSendImportStatus, out string sError)
		{
			sSendImportStatus = "";
			sError = "";

			string sToEmail = GetValue("Email");
			if (string.IsNullOrEmpty(sToEmail)) return;

			if (string.IsNullOrEmpty(sSubject)) sSubject = "FenmeNex Scheduled Import";

			string sPathname = GetImportPathname();
			// With no path but SQL settings present, the email names the source "SQL database".
			if (string.IsNullOrEmpty(sPathname) && HasImportSqlValues()) sPathname = "SQL database";

			string sFromEmail = sToEmail;
			// The sender is the logged-in user's address when there is one; otherwise the
			// recipient address is used as the sender too.
			if (GlobalVars.UserLogin != null) sFromEmail = GlobalVars.UserLogin.sEmail;
			string sBody = string.Format("Data was imported by FenmeNex: '{0}'\nImport path: \"{1}\"\nResults: {2}.\n\n" +
				"Do not reply to this email.  It was sent automatically by the FenmeNex scheduler.",
				Path.GetFileName(sPathname), sPathname, sImportResults);

			EmailAccountsSet EmailSet = new EmailAccountsSet(GlobalVars);
			// The import path is also passed to CheckSetupAndSendEmail, along with the sender,
			// recipient, subject and body.
			EmailSet.CheckSetupAndSendEmail(sFromEmail, sToEmail, sSubject, sBody, sPathname, null, out sError);
			// Any "Success" text in the returned message is removed, so RunImport passes back only
			// other text through sError.
			sError = sError.Replace("Success", "");

			// This status is set whenever an address exists, even if sError now holds a send
			// failure.
			sSendImportStatus = "Import file emailed to: " + sToEmail;

			// Yields the rest of the time slice before returning.
			Thread.Sleep(0);
		}


		/// <summary>
		/// Takes a TreeListItem from the recurrence dropdown (its Value holds the stored number) or
		/// a raw string. Other types write back the current value.
		/// </summary>
		public void SetRecurrence(object obj)
		{
			if (obj == null) return;

			// Type is string or TreeListItem
			string sNew = GetValue("Frequency");

			if (obj is TreeListItem)
			{
				TreeListItem OwnerItem = (TreeListItem)obj;
				sNew = OwnerItem.Value.ToString();
			}
			else if (obj is string)
			{
				sNew = (string)obj;
			}

			SetValue("Frequency", sNew);
		}
		/// <summary>
		/// Property-grid entry point for Recurrence; the actual change is made by SetRecurrence.
		/// </summary>
		public void SetRecurrenceUpdate(object obj)
		{
			int nWas = GetRecurrence();
			SetRecurrence(obj);
			int nNow = GetRecurrence();
		}

		/// <summary>
		/// The display text and stored Frequency value for each recurrence; the numbers match
		/// iRecurrenceTypes.
		/// </summary>
		public static Dictionary<string, string> GetRecurrenceDbValueTranslation()
		{
			Dictionary<string, string> Items = new Dictionary<string, string>();
			Items.Add("None", "0");	// very important, default is 0
			Items.Add("Weekly", "1");
			Items.Add("Monthly", "2");
			Items.Add("Yearly", "3");
			Items.Add("Start of pay period", "4");

			return Items;
		}
		/// <summary>
		/// Wraps each pair as a TreeListItem so the dropdown shows the text and returns the number
		/// to SetRecurrence.
		/// </summary>
		public static System.ComponentModel.TypeConverter.StandardValuesCollection GetRecurrenceChoices()
		{
			Dictionary<string,string> Items = GetRecurrenceDbValueTranslation();
			ArrayList ComboItems = new ArrayList();
			foreach (string Key in Items.Keys)
			{
				string sValue = Items[Key];
				ComboItems.Add(new TreeListItem(Key, sValue));
			}

			System.ComponentModel.TypeConverter.StandardValuesCollection TimeChoices = new System.ComponentModel.TypeConverter.StandardValuesCollection(ComboItems);
			return TimeChoices;
		}
		public int GetRecurrence()
		{
			return GetValueAsInt("Frequency");
		}
		/// <summary>
		/// Converts the stored Frequency into its dropdown text through the recurrence choices.
		/// </summary>
		public string GetRecurrenceAsString()
		{
			return GetItemChoiceAsText(GetRecurrenceChoices(), "Frequency", "Weekly");
		}
		/// <summary>
		/// Reads one DaysMap bit, with 1 for Monday through 7 for Sunday. For example, DaysMap 34
		/// (bits 1 and 5) is true for Monday and Friday only.
		/// </summary>
		public bool GetDayOfWeek(int iDayOfWeek)
		{
			int nDaysMap = GetValueAsInt("DaysMap");
			int nBit = (nDaysMap >> iDayOfWeek) & 0x1;

			return (nBit == 1);
		}

		/// <summary>
		/// Sets or clears one DaysMap bit. Starting from 34 (Monday and Friday), setting Wednesday
		/// (bit 3) gives 42. Clearing Friday from 42 gives 42 &amp; ~32 = 10.
		/// </summary>
		public void SetDayOfWeek(object obj, int nBit)
		{
			bool bValue = true;
			// Any non-bool input, including null, leaves bValue true and sets the bit.
			if (obj is bool)
				bValue = (bool)obj;

			int nMask = (1 << nBit);	// 0000000100
			if (!bValue)
				nMask = ~nMask;

			int nDaysMap = GetValueAsInt("DaysMap");

			// To clear, nMask has already been inverted, so the AND keeps every bit except nBit.
			if (bValue)
				nDaysMap |= nMask;
			else
				nDaysMap &= nMask;

			// Stored as a long; the other integer columns are written from strings.
			SetValue("DaysMap", (long)nDaysMap);
		}

		public int GetMonth()
		{
			return GetValueAsInt("OnMonth");
		}

		/// <summary>
		/// Looks up the OnMonth text in the shared month choices.
		/// </summary>
		public string GetMonthAsString()
		{
			return GetItemChoiceAsText(Globals.GetMonthChoices(), "OnMonth", "Unknown");
		}

		/// <summary>
		/// Same pattern as SetRecurrence, for the month used by the Yearly rule.
		/// </summary>
		public void SetMonth(object obj)
		{
			if (obj == null) return;

			// Type is string or TreeListItem
			string sNew = GetValue("OnMonth");

			if (obj is TreeListItem)
			{
				TreeListItem OwnerItem = (TreeListItem)obj;
				sNew = OwnerItem.Value.ToString();
			}
			else if (obj is string)
			{
				sNew = (string)obj;
			}

			SetValue("OnMonth", sNew);
		}
		public void SetMonthUpdate(object obj)
		{
			int nWas = GetMonth();
			SetMonth(obj);
			int nNow = GetMonth();
		}


		/// <summary>
		/// Same pattern for DataType, which chooses the recordset type passed to ImportRecordset.
		/// </summary>
		public void SetDataType(object obj)
		{
			if (obj == null) return;

			// Type is string or TreeListItem
			string sNew = GetValue("DataType");

			if (obj is TreeListItem)
			{
				TreeListItem OwnerItem = (TreeListItem)obj;
				sNew = OwnerItem.Value.ToString();
			}
			else if (obj is string)
			{
				sNew = (string)obj;
			}

			SetValue("DataType", sNew);
		}

		/// <summary>
		/// The display text and stored DataType value for each type; "None" (0) is outside
		/// iImportTypes.
		/// </summary>
		public static Dictionary<string, string> GetDataTypeDbValueTranslation()
		{
			Dictionary<string, string> Items = new Dictionary<string, string>();
			Items.Add("None", "0");	// very important, default is 0
			Items.Add("Project Tasks", ((int)iImportTypes.ProjectTasks).ToString());
			Items.Add("Projects", ((int)iImportTypes.Projects).ToString());
			Items.Add("Time logs", ((int)iImportTypes.TimeLogs).ToString());
			Items.Add("Inventory", ((int)iImportTypes.Inventory).ToString());
			Items.Add("Expenses", ((int)iImportTypes.Expenses).ToString());
			Items.Add("Users", ((int)iImportTypes.Users).ToString());
			Items.Add("Clients", ((int)iImportTypes.Clients).ToString());
			Items.Add("MS Project MPP Tasks", ((int)iImportTypes.MSProjectMPP).ToString());
			return Items;
		}
		public static System.ComponentModel.TypeConverter.StandardValuesCollection GetDataTypeChoices()
		{
			Dictionary<string, string> Items = GetDataTypeDbValueTranslation();
			ArrayList ComboItems = new ArrayList();
			foreach (string Key in Items.Keys)
			{
				string sValue = Items[Key];
				ComboItems.Add(new TreeListItem(Key, sValue));
			}

			System.ComponentModel.TypeConverter.StandardValuesCollection TimeChoices = new System.ComponentModel.TypeConverter.StandardValuesCollection(ComboItems);
			return TimeChoices;
		}
		public int GetDataType()
		{
			return GetValueAsInt("DataType");
		}
		public DateTime GetLastImport()
		{
			return GetValueAsDateTime("LastImport");
		}

		public string GetDataTypeAsString()
		{
			return GetItemChoiceAsText(GetDataTypeChoices(), "DataType", "None");
		}

		/// <summary>
		/// Turns DataType into the full type name of the target recordset class. MSProjectMPP, None
		/// and any unknown value all give ProjectTaskSet, the same as ProjectTasks.
		/// </summary>
		public string GetImportRecordsetType()
		{
			switch (GetDataType())
			{
				case (int)iImportTypes.ProjectTasks:
					return typeof(ProjectTaskSet).ToString();

				case (int)iImportTypes.Projects:
					return typeof(ProjectSet).ToString();

				case (int)iImportTypes.TimeLogs:
					return typeof(TaskSet).ToString();

				case (int)iImportTypes.Inventory:
					return typeof(InventorySet).ToString();

				case (int)iImportTypes.Expenses:
					return typeof(ExpenseSet).ToString();

				case (int)iImportTypes.Users:
					return typeof(UserSet).ToString();

				case (int)iImportTypes.Clients:
					return typeof(ClientSet).ToString();

				case (int)iImportTypes.MSProjectMPP:
					return typeof(ProjectTaskSet).ToString();
			}

			return typeof(ProjectTaskSet).ToString();
		}
		/// <summary>
		/// Both the connect string and the query must be non-empty.
		/// </summary>
		public bool HasImportSqlValues()
		{
			// Both must be set...
			string sSource = GetValue("SqlConnectSrc");
			string sQuery = GetValue("SqlQuerySrc");
			return ((!string.IsNullOrEmpty(sSource)) && (!string.IsNullOrEmpty(sQuery)));
		}
		/// <summary>
		/// Runs the stored query against the stored connect string, turns the rows into
		/// comma-separated lines and imports them. Any exception is caught and returned as its
		/// message plus stack trace.
		/// </summary>
		public bool ImportSqlData(out int nTasksUpdated, out int nRelatedUpdated, out string sError)
		{
			// This function takes the data from the query and converts it to a CSV file recordset...
			sError = "";
			nTasksUpdated = 0;
			nRelatedUpdated = 0;

			try
			{
				string sSource = GetValue("SqlConnectSrc");
				string sQuery = GetValue("SqlQuerySrc");

				// A missing connect string or query returns true with zero counts instead of an
				// error.
				if (string.IsNullOrEmpty(sSource)) return true;
				if (string.IsNullOrEmpty(sQuery)) return true;

				// Date tags are replaced before the query is run, so a query can select only rows
				// changed since the last import.
				sQuery = ReplaceSqlTags(sQuery);

				BaseDataSet DstTaskSet = new BaseDataSet(GlobalVars);
				// The query runs on a new OleDb connection built from the record's own connect
				// string, not on the application's database.
				DstTaskSet.Connection = new System.Data.OleDb.OleDbConnection(sSource);
				DstTaskSet.QuerySql(sQuery);

				List<string> DataArray = BuildImportDataFromSqlQueryResults(DstTaskSet);
				// Fewer than two lines means a header with no data rows. That case is treated as
				// success with zero updates.
				if ((DataArray == null) || (DataArray.Count < 2)) return true;

				string sRecordsetType = GetImportRecordsetType();

				ImportRecordset Importer = new ImportRecordset(GlobalVars);
				// The lines are handed over with ',' as the separator, matching how
				// BuildImportDataFromSqlQueryResults joins them.
				return Importer.ImportWithRelated(sRecordsetType, DataArray, ',', out nTasksUpdated, out nRelatedUpdated, out sError);
			}
			catch(Exception ex)
			{
				sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
				return false;
			}

		}
		/// <summary>
		/// Builds CSV text from the first table: a header line of column names, then one line per
		/// row. An empty or missing table gives an empty list, or just the header when there are no
		/// rows.
		/// </summary>
		public List<string> BuildImportDataFromSqlQueryResults(BaseDataSet SrcRecordset)
		{
			List<string> StringLines = new List<string>();

			if (SrcRecordset == null) return StringLines;
			if (SrcRecordset.Tables == null) return StringLines;
			if (SrcRecordset.Tables.Count == 0) return StringLines;

			DataTable Table1 = SrcRecordset.Tables[0];
			if (Table1 == null) return StringLines;
			if (Table1.Columns == null) return StringLines;
			if (Table1.Columns.Count == 0) return StringLines;

			// Header...
			string sHeader = "";
			foreach (DataColumn InventoryColumn in Table1.Columns)
			{
				if (!string.IsNullOrEmpty(sHeader)) sHeader += ",";
				// Header names are joined as they are, without quoting.
				sHeader += InventoryColumn.ColumnName;
			}
			StringLines.Add(sHeader);

			if (Table1.Rows == null) return StringLines;
			if (Table1.Rows.Count == 0) return StringLines;

			string sData;
			string sItemValue;
			int i;

			foreach (DataRow InventoryRow in Table1.Rows)
			{
				sData = "";
				for (i = 0; i < InventoryRow.ItemArray.Length; i++)
				{
					sItemValue = "";
					// Each value is written as its ToString text, and DBNull gives an empty
					// string.
					object oVal = InventoryRow.ItemArray[i];
					if (oVal != null) sItemValue = oVal.ToString();
					// Values containing a comma, quote, CR or LF are quoted, and inner quotes are
					// doubled. For example, 5,3 becomes "5,3", and say "hi" becomes "say ""hi"""
					// wrapped in outer quotes.
					if (sItemValue.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) >= 0)
						sItemValue = "\"" + sItemValue.Replace("\"", "\"\"") + "\"";

					if (i > 0) sData += ",";
					sData += sItemValue;
				}

				StringLines.Add(sData);
			}

			return StringLines;
		}

		/// <summary>
		/// Expands two placeholder tokens in the SQL text. TAG_SQLDATETIME becomes the current time
		/// and TAG_SQLLASTIMPORT becomes the stored LastImport, each through
		/// Globals.BuildSQLQueryDateTimeString. Any relative-date tags are then handled by
		/// CheckReplaceRelativeDates.
		/// </summary>
		public string ReplaceSqlTags(string sSql)
		{
			sSql = sSql.Replace("TAG_SQLDATETIME", Globals.BuildSQLQueryDateTimeString(GlobalVars, DateTime.Now, true));	// UTC Date Passed In
			sSql = sSql.Replace("TAG_SQLLASTIMPORT", Globals.BuildSQLQueryDateTimeString(GlobalVars, GetLastImport(), false));

			CheckReplaceRelativeDates(ref sSql);

			return sSql;
		}
		#endregion
		#region Grid routines
		/// <summary>
		/// Sorts the grid by name in ascending order.
		/// </summary>
		public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
		{
			GridColumns Columns = base.InitializeGridColumns(Options);

			Columns.sSortDbColumn = "ScheduledImports.[Name]";
			Columns.bSortAscending = true;

			// Overwrites the bracketed "[Name]" set in the constructor with the plain column name
			// from this point on.
			sDbNameColumn = "Name";

			return Columns;
		}

		public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
		{
			return CreateGridColumnsFromPropertyDescriptors();
		}

		/// <summary>
		/// Adds four default columns, found by their DB column keys: name, import path, recurrence
		/// and active.
		/// </summary>
		public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
		{
			List<GridColumn> DefaultGridColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);
			FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "ScheduledImports.[Name]");
			FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "ImportPath_Property");
			FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "Recurrence_Property");
			FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "ScheduledImports.[Active]");
			return DefaultGridColumns;
		}

		/// <summary>
		/// Adds Frequency to the grid query; it is then hidden by the two methods below.
		/// </summary>
		public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect)
		{
			sSelect += ",\r\n    Frequency";
		}
		/// <summary>
		/// Frequency is always hidden, and Name is also hidden when records are neither grouped nor
		/// totalled at the top.
		/// </summary>
		public override void GetHiddenGroupColumns(out ArrayList HiddenColumns, bool bGroupRecords, bool bTotalsAtTop)
		{
			HiddenColumns = new ArrayList();

			HiddenColumns.Add("Frequency");
			if ((!bGroupRecords) && (!bTotalsAtTop))
			{
				HiddenColumns.Add("Name");
			}
		}

		public override DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
		{
			DataGridViewAttributes Attributes = base.GetDataGridViewAttributes(bGroupRecords, bTotalsAtTop);
			Attributes.HiddenColumns.Add("Folder");
			Attributes.HiddenColumns.Add("Frequency");
			return Attributes;
		}
		#endregion
		#region Menus
		/// <summary>
		/// Renames the current record and saves it. A name that differs only in letter case is
		/// ignored.
		/// </summary>
		public void RenameAndUpdate(string sNewName)
		{
			string sOldName = GetName();
			if (string.Compare(sOldName, sNewName, true) == 0) return;  // same names...

			if (string.IsNullOrEmpty(sNewName))
				sNewName = sOldName + " - copy";

			// Get rid of duplicates
			sNewName = new ScheduledImportSet(GlobalVars).QueryUniqueName(sNewName);
			// The name has already been made unique by QueryUniqueName, so bEnsureUniqueName is
			// not relied on alone.
			SetValue("Name", sNewName);
			Update();
		}

		/// <summary>
		/// Copies the record with sRecordId into a new record and returns the new GUID, or "" when
		/// the source or the new row cannot be loaded. An empty sNewName becomes the old name plus
		/// " - copy".
		/// </summary>
		public string Duplicate(string sRecordId, string sNewName)
		{
			// Get the original record
			ScheduledImportSet SrcRecordset = new ScheduledImportSet(GlobalVars);
			SrcRecordset.QueryById(sRecordId);
			DataTable SrcTable = SrcRecordset.Tables[SrcRecordset.sDbTable];
			if ((SrcTable == null) || (SrcTable.Rows.Count == 0))
			{
				return "";
			}

			// Determine the new name...
			string sOldName = SrcRecordset.GetName();

			if (string.IsNullOrEmpty(sNewName))
				sNewName = sOldName + " - copy";

			// Get rid of duplicates
			sNewName = new ScheduledImportSet(GlobalVars).QueryUniqueName(sNewName);

			// Make new record
			ScheduledImportSet DstRecordset = new ScheduledImportSet(GlobalVars);
			// CreateRecord both inserts the row and returns its new GUID; the row is then filled
			// from the source.
			string sId = DstRecordset.CreateRecord();
			DataTable DstTable = DstRecordset.Tables[SrcRecordset.sDbTable];
			if ((DstTable == null) || (DstTable.Rows.Count == 0))
			{
				return "";
			}

			// Copy record
			DateTime ldNow;
			ldNow = new DateTime();
			ldNow = DateTime.Now;
			string sNow = ldNow.ToShortDateString() + " " + ldNow.ToLongTimeString();

			// Get available name
			BaseDataSet QueryRecordset = new BaseDataSet(GlobalVars);
			// A second uniqueness check that passes the new record's ID and the table name to the
			// base QueryUniqueName.
			sNewName = QueryRecordset.QueryUniqueName(sNewName, sId, SrcRecordset.sDbTable);

			// Update fields... keep same date, time
			DstTable.Rows[0].ItemArray = SrcTable.Rows[0].ItemArray;
			// After the whole ItemArray copy, the GUID, name and dates are set again; without this
			// the copy would keep the source's GUID. Schedule, source and last-results fields stay
			// as they were copied.
			DstTable.Rows[0]["GUID"] = sId;
			DstTable.Rows[0]["Name"] = sNewName;
			DstTable.Rows[0]["Created"] = sNow;
			DstTable.Rows[0]["Modified"] = sNow;

			// Writes the copied fields into the new row.
			DstRecordset.Update();

			return sId;
		}

		/// <summary>
		/// Builds the right-click menu for one record. The item texts must match the case labels in
		/// PerformMenuItem, and texts with no case there, such as Properties or Delete, go to the
		/// base class.
		/// </summary>
		public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
		{
			List<MenuCmdItem> MenuCmdItems = new List<MenuCmdItem>();

			if (!HasRecord())
			{
				return MenuCmdItems;
			}

			// The Admin submenu is shown only when the selected recordset is a ScheduledImports
			// set; the comparison ignores letter case.
			bool bSelectedRunningSet = ((SelectedRecordset != null) && (SelectedRecordset.sDbTable.ToLower() == "scheduledimports"));

			MenuCmdItem MainItem = new MenuCmdItem("Scheduled import: " + GetName(), Images.IMPORT, SelectedRecordset, this);

			MainItem.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));
			MainItem.Items.Add(new MenuCmdItem("New scheduled import", Images.ADD, this, typeof(ScheduledImportSet)));
			// The rename prompt is filled in with the current name, and PerformMenuItem reads the
			// entered value back from the prompt.
			MainItem.Items.Add(new MenuCmdItem("Rename", null, SelectedRecordset, this, Prompt.PromptForValue("Rename scheduled import", "Enter a new name to proceed.", GetName(), false)));
			MainItem.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, Prompt.YesNoWithDoubleVerification("Delete scheduled import", string.Format("Are you sure you want to delete the scheduled import?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?", GetName()), Prompt.sDoubleVerifyYES)));
			MainItem.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this, Prompt.PromptForValue("Duplicate scheduled import", "Are you sure you want to duplicate this scheduled import?\r\nEnter a new name to proceed.", GetName() + " - Copy", false)));
			MainItem.Items.Add(new MenuCmdItem("-"));

			MainItem.Items.Add(new MenuCmdItem("Run import now", null, SelectedRecordset, this));

			MenuCmdItems.Add(MainItem);

			if (bSelectedRunningSet)
			{
				MenuCmdItem TasksItem = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, SelectedRecordset, this);

				TasksItem.Items.Add(new MenuCmdItem("Scheduled Exports", Images.EXPORT, this, "ShowScheduledExports"));
				TasksItem.Items.Add(new MenuCmdItem("Scheduled Reports", Images.REPORT, this, "ShowScheduledReports"));
				TasksItem.Items.Add(new MenuCmdItem("Scheduled Scripts", Images.RECORD_SCRIPT_ENABLED, this, "ShowScheduledScripts"));
				TasksItem.Items.Add(new MenuCmdItem("-"));
				TasksItem.Items.Add(new MenuCmdItem("Ftp Connections", Images.EXPORT, this, "ShowFtpConnections"));

				MenuCmdItems.Add(TasksItem);
			}

			// Insert default baseclass menu items
			List<MenuCmdItem> BaseMenuItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
			// Base-class items follow after a separator, but only when the base returns at least
			// one.
			if ((BaseMenuItems != null) && (BaseMenuItems.Count > 0))
			{
				MenuCmdItems.Add(new MenuCmdItem("-"));
				MenuCmdItems.AddRange(BaseMenuItems);
			}

			return MenuCmdItems;
		}

		public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
		{
			List<MenuCmdItem> MenuCmdItems = new List<MenuCmdItem>();
			MenuCmdItems.Add(new MenuCmdItem("New scheduled import", Images.ADD, this, typeof(ScheduledImportSet)));
			return MenuCmdItems;
		}

		/// <summary>
		/// Carries out a chosen menu command. The Duplicate and Rename prompts supply the new name,
		/// and the import commands put their outcome into MenuCmdItem.Prompt for display.
		/// </summary>
		public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, 
			out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
		{
			PostProcessMenuCmdItem = null;
			// Stays the current GUID unless Duplicate replaces it with the new record's GUID, or
			// with "" on failure.
			sNewRecordId = GetGUID();	// assume new record will get same SID as original record

			string sId = GetGUID();					// Current recordset ID
			string sName = GetName();					// Current Recordset 

			// Results of import go here...
			string sImportStatus;
			string sResultsSql;
			string sError;

			string sUser = "";
			if (GlobalVars.UserLogin != null) sUser = GlobalVars.UserLogin.sUserId;
			
			switch (sMenuText)
			{
				case "Duplicate":
				{
					// The prompt's value is used only when a value was entered and it is not
					// empty; otherwise the current name is passed on.
					if ((MenuCmdItem != null) && (MenuCmdItem.Prompt != null))
					{
						if ((MenuCmdItem.Prompt.bValueEntered == true) && (!string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue)))
							sName = MenuCmdItem.Prompt.sValue;
					}

					sNewRecordId = Duplicate(sId, sName);
					break;
				}
				case "Rename":
				{
					if ((MenuCmdItem != null) && (MenuCmdItem.Prompt != null))
					{
						if ((MenuCmdItem.Prompt.bValueEntered == true) && (!string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue)))
							sName = MenuCmdItem.Prompt.sValue;
					}

					RenameAndUpdate(sName);
					break;
				}

				case "Run import now":
				{
					// On failure the prompt shows sError; on success it shows the full status text
					// built by RunImport.
					if (!RunImport(out sImportStatus, out sResultsSql, out sError))
					{
						MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Run Import", "Import results:\r\n\r\n" + sError);
						break;
					}
					MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Run Import", sImportStatus);
					break;
				}
				// Runs the whole import, just like "Run import now", before showing sResultsSql in
				// a value prompt.
				case "Get SQL script":
				{
					if (!RunImport(out sImportStatus, out sResultsSql, out sError))
					{
						MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Run Import", "Import results:\r\n\r\n" + sError);
						break;
					}
					MenuCmdItem.Prompt = Prompt.PromptForValue(GetName(), "SQL Script", sResultsSql, true);
					break;
				}

				default:
					base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
					break;
			}
		}
		#endregion
		#region Properties
		/// <summary>
		/// Maps each property-grid key, most ending in "_Property", to the object that grid
		/// displays; unknown keys fall through to the base class.
		/// </summary>
		public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
		{
			switch (sDbColumn)
			{
				case "Description_Property": return new MultilineRecordsetTextProperty(this, "Description", 0, 0);
				case "SqlConnectSrc_Property": return new MultilineRecordsetTextProperty(this, "SqlConnectSrc", 750, 600);
				case "SqlQuerySrc_Property": return new MultilineRecordsetTextProperty(this, "SqlQuerySrc", 750, 600);

				case "DataType_Property":
					{
						string sValue = GetValue("DataType");
						return new TreeListItem(GetDataTypeAsString(), sValue);
					}

				case "ImportPath_Property":
					{
						// The dropdown text is just the file name, with two spaces shown when no
						// path is stored.
						return new FileOpenPathProperty(GetValue("ImportPath"), GetImportPathFileNameOnly("  "));
					}

				case "ImportTime_Property": return GetImportTimeAsText();

				case "Recurrence_Property":
					{
						string sValue = GetValue("Frequency");
						return new TreeListItem(GetRecurrenceAsString(), sValue);
					}

				// Monday to Sunday read bits 1 to 7, the same layout as IsDayInDaysMap.
				case "Mon_Property": return GetDayOfWeek(1);
				case "Tue_Property": return GetDayOfWeek(2);
				case "Wed_Property": return GetDayOfWeek(3);
				case "Thu_Property": return GetDayOfWeek(4);
				case "Fri_Property": return GetDayOfWeek(5);
				case "Sat_Property": return GetDayOfWeek(6);
				case "Sun_Property": return GetDayOfWeek(7);

				case "Month_Property":
					{
						string sValue = GetValue("OnMonth");
						return new TreeListItem(GetMonthAsString(), sValue);
					}

				// The key matches the SequenceNames descriptor below, which uses the column name
				// itself instead of a "_Property" key.
				case "SequenceNames": return new MultilineRecordsetTextProperty(this, "SequenceNames", 0, 0);
				case "FtpConnection_Property":
					{
						string sValue = GetFtpConnectionId();
						// The item pairs the connection's name for display with its ID, which
						// SetFtpConnectionId reads back from Value.
						return new TreeListItem(GetFtpConnectionName(), sValue);
					}


				case "TestDate_Property": return LastTestDate;
				case "TestResults_Property": return LastTestResults;


				default: return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
			}
		}

		/// <summary>
		/// Routes edits from the property grid to the typed setters. Each weekday key passes its
		/// DaysMap bit number to SetDayOfWeek.
		/// </summary>
		public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
		{
			switch (sDbColumn)
			{
				case "FtpConnection_Property": SetFtpConnectionId(obj); break;
				case "Description_Property": SetDescription(obj); break;
				case "SqlConnectSrc_Property": SetSqlConnectSrc(obj); break;
				case "SqlQuerySrc_Property": SetSqlQuerySrc(obj); break;
				case "DataType_Property": SetDataType(obj); break;
				case "ImportPath_Property": SetImportPath(obj); break;
				case "ImportTime_Property": SetImportTime(obj); break;

				case "Recurrence_Property": SetRecurrenceUpdate(obj); break;

				case "Mon_Property": SetDayOfWeek(obj, 1); break;
				case "Tue_Property": SetDayOfWeek(obj, 2); break;
				case "Wed_Property": SetDayOfWeek(obj, 3); break;
				case "Thu_Property": SetDayOfWeek(obj, 4); break;
				case "Fri_Property": SetDayOfWeek(obj, 5); break;
				case "Sat_Property": SetDayOfWeek(obj, 6); break;
				case "Sun_Property": SetDayOfWeek(obj, 7); break;

				case "Month_Property": SetMonth(obj); break;


				// Setting a test date recomputes LastTestResults at once, so the read-only results
				// row updates straight away.
				case "TestDate_Property": TestDate(obj); break;

				default: base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj); break;
			}
		}


		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
		{
			switch (sDbColumn)
			{
				case "DataType_Property": return GetDataTypeChoices();
				case "Recurrence_Property": return GetRecurrenceChoices();
				case "Month_Property": return Globals.GetMonthChoices();
				// Lists every FTP connection with a "none" choice; picking it clears the
				// connection in SetFtpConnectionId.
				case "FtpConnection_Property":
					FtpConnectionsSet FtpSet = new FtpConnectionsSet(GlobalVars);
					FtpSet.QueryAll();
					return FtpSet.GetPropertyComboBoxListChoices("", false, true);
				default: return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
			}
		}

		/// <summary>
		/// Builds the property-grid rows. Some rows depend on the current Frequency, so the grid
		/// has to be rebuilt after the recurrence changes.
		/// </summary>
		public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
		{
			List<RecordsetPropertyDescriptor> Descriptors = base.GetPropertyDescriptors();

			// Important to set these before we set the Descriptors list
			int nRecurrenceType = GetRecurrence();

			// Only these three recurrences change which rows are shown; None and
			// start-of-pay-period add no extra rows.
			bool bFrequencyWeekly = (nRecurrenceType == (int)iRecurrenceTypes.Weekly);
			bool bFrequencyMonthly = (nRecurrenceType == (int)iRecurrenceTypes.Monthly);
			bool bFrequencyYearly = (nRecurrenceType == (int)iRecurrenceTypes.Yearly);


			Descriptors.Add(new RecordsetPropertyDescriptor(this, "Name", "Name",
				new Attribute[] 
				{ 
					new CategorySorterAttribute("Name and Description", 1, 8), 
					new DescriptionAttribute("Scheduled import name"), 
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(1),
				}));

			Descriptors.Add(new RecordsetPropertyDescriptor(this, "Description", "Description_Property", 
				new Attribute[] 
				{ 
					new CategorySorterAttribute("Name and Description", 1, 8), 
					new DescriptionAttribute("Details about the import"), 
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(2),
					new TypeConverterAttribute(typeof(TextValueStringConverter))
				}
				));

			// Stored as an integer but shown as Yes or No through the bool value type and
			// YesNoConverter.
			Descriptors.Add(new RecordsetPropertyDescriptor(this, "Active", "Active", 
				new Attribute[] 
				{ 
					new CategorySorterAttribute("Name and Description", 1, 8), 
					new DescriptionAttribute("Should the import be run periodically"), 
					new BrowsableAttribute(true), 
					new PropertyOrderAttribute(3),
					new ColumnValueTypeAttribute(typeof(bool)),
					new TypeConverterAttribute(typeof(YesNoConverter))
				}));
			Descriptors.Add(new RecordsetPropertyDescriptor(this, "Email", "Email", 
				new Attribute[] 
				{ 
					new CategorySorterAttribute("Name and Description", 1, 8), 
					new DescriptionAttribute("Send the import results to this address"), 
					new BrowsableAttribute(true), 
					new PropertyOrderAttribute(5),
				}));



			// Uses the ImportPath_Property key, so edits go through SetImportPath and display
			// through FileOpenPathProperty.
			Descriptors.Add(new RecordsetPropertyDescriptor(this, "Import path", "ImportPath_Property", 
				new Attribute[] 
				{ 
					new CategorySorterAttribute("Import Information", 2, 8), 
					new DescriptionAttribute("Where to find the import data"), 
					new BrowsableAttribute(true),
					new TypeConverterAttribute(typeof(TextValueStringConverter)),
					new PropertyOrderAttribute(1)
				}));
			// The dropdown choices come from GetPropertyComboBoxListChoices, which lists every FTP
			// connection.
			Descriptors.Add(new RecordsetPropertyDescriptor(this, "FTP connection", "FtpConnection_Property", 
				new Attribute[] 
				{ 
					new CategorySorterAttribute("Import Information", 2, 8), 
					new DescriptionAttribute("FTP connection to use for file transfer"), 
					new BrowsableAttribute(true),
					new TypeConverterAttribute(typeof(DropdownTypeConverter)),
					new PropertyOrderAttribute(2),
				}));
			Descriptors.Add(new RecordsetPropertyDescriptor(this, "FTP remote path", "FtpRemotePath",
				new Attribute[]
				{
					new CategorySorterAttribute("Import Information", 2, 8),
					new DescriptionAttribute("Remote file path on the FTP server"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(3),
				}));
			Descriptors.Add(new RecordsetPropertyDescriptor(this, "Data type", "DataType_Property", 
				new Attribute[] 
				{ 
					new CategorySorterAttribute("Import Information", 2, 8), 
					new DescriptionAttribute("What type of information is being imported"), 
					new BrowsableAttribute(true), 
					new PropertyOrderAttribute(4),
				}));
			Descriptors.Add(new RecordsetPropertyDescriptor(this, "SQL source connect string", "SqlConnectSrc_Property", 
				new Attribute[] 
				{ 
					new CategorySorterAttribute("Import Information", 2, 8), 
					new DescriptionAttribute("SQL database to connect from"), 
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(5),
				}));
			Descriptors.Add(new RecordsetPropertyDescriptor(this, "SQL source query", "SqlQuerySrc_Property", 
				new Attribute[] 
				{ 
					new CategorySorterAttribute("Import Information", 2, 8), 
					new DescriptionAttribute("SQL query string"), 
					new BrowsableAttribute(true), 
					new PropertyOrderAttribute(6),
				}));
			// This row and the next two edit their columns directly by name, with no custom
			// setter.
			Descriptors.Add(new RecordsetPropertyDescriptor(this, "Google Sheet Id", "GoogleSheetId",
				new Attribute[] 
				{ 
					new CategorySorterAttribute("Import Information", 2, 8), 
					new DescriptionAttribute("Get Google Sheet ID from Google Drive URL"), 
					new BrowsableAttribute(true), 
					new PropertyOrderAttribute(10),
				}));
			Descriptors.Add(new RecordsetPropertyDescriptor(this, "Google Sheet Name", "GoogleSheetName",
				new Attribute[] 
				{ 
					new CategorySorterAttribute("Import Information", 2, 8), 
					new DescriptionAttribute("Sheet name to import from"), 
					new BrowsableAttribute(true), 
					new PropertyOrderAttribute(11),
				}));

			Descriptors.Add(new RecordsetPropertyDescriptor(this, "Google Drive Folder", "GoogleDriveFolder",
				new Attribute[] 
				{ 
					new CategorySorterAttribute("Import Information", 2, 8), 
					new DescriptionAttribute("Google Drive folder of sheet to be imported"), 
					new BrowsableAttribute(true), 
					new PropertyOrderAttribute(12),
				}));


			// Changing this row goes through SetRecurrenceUpdate.
			Descriptors.Add(new RecordsetPropertyDescriptor(this, "Recurrence", "Recurrence_Property", 
				new Attribute[] 
				{ 
					new CategorySorterAttribute("Schedule", 4, 8), 
					new DescriptionAttribute("Run this import periodically at this time"), 
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(1),
				}));

			// Weekday checkboxes are listed only for Weekly. With any other Frequency the stored
			// DaysMap is kept but not shown.
			if (bFrequencyWeekly)
			{
				Descriptors.Add(new RecordsetPropertyDescriptor(this, "Monday", "Mon_Property", 
					new Attribute[] 
					{ 
						new CategorySorterAttribute("Schedule", 4, 8), 
						new DescriptionAttribute("Run this import on Mondays"), 
						new BrowsableAttribute(true), 
						new PropertyOrderAttribute(10),
						new ColumnValueTypeAttribute(typeof(bool)),
						new TypeConverterAttribute(typeof(YesNoConverter))
					}));
				Descriptors.Add(new RecordsetPropertyDescriptor(this, "Tuesday", "Tue_Property", 
					new Attribute[] 
					{ 
						new CategorySorterAttribute("Schedule", 4, 8), 
						new DescriptionAttribute("Run this import on Tuesdays"), 
						new BrowsableAttribute(true), 
						new PropertyOrderAttribute(11),
						new ColumnValueTypeAttribute(typeof(bool)),
						new TypeConverterAttribute(typeof(YesNoConverter))
					}));
				Descriptors.Add(new RecordsetPropertyDescriptor(this, "Wednesday", "Wed_Property", 
					new Attribute[] 
					{ 
						new CategorySorterAttribute("Schedule", 4, 8), 
						new DescriptionAttribute("Run this import on Wednesday"), 
						new BrowsableAttribute(true), 
						new PropertyOrderAttribute(12),
						new ColumnValueTypeAttribute(typeof(bool)),
						new TypeConverterAttribute(typeof(YesNoConverter))
					}));
				Descriptors.Add(new RecordsetPropertyDescriptor(this, "Thursday", "Thu_Property", 
					new Attribute[] 
					{ 
						new CategorySorterAttribute("Schedule", 4, 8), 
						new DescriptionAttribute("Run this import on Thursday"), 
						new BrowsableAttribute(true), 
						new PropertyOrderAttribute(13),
						new ColumnValueTypeAttribute(typeof(bool)),
						new TypeConverterAttribute(typeof(YesNoConverter))
					}));
				Descriptors.Add(new RecordsetPropertyDescriptor(this, "Friday", "Fri_Property", 
					new Attribute[] 
					{ 
						new CategorySorterAttribute("Schedule", 4, 8), 
						new DescriptionAttribute("Run this import on Friday"), 
						new BrowsableAttribute(true), 
						new PropertyOrderAttribute(14),
						new ColumnValueTypeAttribute(typeof(bool)),
						new TypeConverterAttribute(typeof(YesNoConverter))
					}));
				Descriptors.Add(new RecordsetPropertyDescriptor(this, "Saturday", "Sat_Property", 
					new Attribute[] 
					{ 
						new CategorySorterAttribute("Schedule", 4, 8), 
						new DescriptionAttribute("Run this import on Saturday"), 
						new BrowsableAttribute(true), 
						new PropertyOrderAttribute(15),
						new ColumnValueTypeAttribute(typeof(bool)),
						new TypeConverterAttribute(typeof(YesNoConverter))
					}));
				Descriptors.Add(new RecordsetPropertyDescriptor(this, "Sunday", "Sun_Property", 
					new Attribute[] 
					{ 
						new CategorySorterAttribute("Schedule", 4, 8), 
						new DescriptionAttribute("Run this import on Sunday"), 
						new BrowsableAttribute(true), 
						new PropertyOrderAttribute(16),
						new ColumnValueTypeAttribute(typeof(bool)),
						new TypeConverterAttribute(typeof(YesNoConverter))
					}));
			}

			// The month row appears only for Yearly, the only recurrence whose day test reads
			// OnMonth.
			if (bFrequencyYearly)
			{
				Descriptors.Add(new RecordsetPropertyDescriptor(this, "Month of year", "Month_Property", 
					new Attribute[] 
					{ 
						new CategorySorterAttribute("Schedule", 4, 8), 
						new DescriptionAttribute("Which month of each year should the import be run"), 
						new BrowsableAttribute(true), 
						new PropertyOrderAttribute(20),
					}));
			}

			// OnDay is shown for Monthly and Yearly, the two rules that compare it with the
			// calendar day.
			if (bFrequencyYearly || bFrequencyMonthly)
			{
				Descriptors.Add(new RecordsetPropertyDescriptor(this, "Day of month", "OnDay", 
					new Attribute[] 
					{ 
						new CategorySorterAttribute("Schedule", 4, 8), 
						new DescriptionAttribute("Which day of each month should the import be run"), 
						new BrowsableAttribute(true), 
						new PropertyOrderAttribute(30),
					}));
			}


			// Shown as short time text and written through SetImportTime, which drops seconds.
			Descriptors.Add(new RecordsetPropertyDescriptor(this, "Import time", "ImportTime_Property", 
				new Attribute[] 
				{ 
					new CategorySorterAttribute("Schedule", 4, 8), 
					new DescriptionAttribute("What time of day should this be run"), 
					new BrowsableAttribute(true), 
					new PropertyOrderAttribute(40),
				}));
			// Comma-separated names of other scheduled imports. They must all match existing
			// records, or CheckRunSequence reports the unknown ones.
			Descriptors.Add(new RecordsetPropertyDescriptor(this, "Sequence names", "SequenceNames",
				new Attribute[]
				{
					new CategorySorterAttribute("Sequence", 5, 8),
					new DescriptionAttribute("Run all named records in a sequence"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(1),
					new TypeConverterAttribute(typeof(TextValueStringConverter))
				}));

			Descriptors.Add(new RecordsetPropertyDescriptor(this, "Last import", "LastImport", 
				new Attribute[] 
				{ 
					new CategorySorterAttribute("Results", 6, 8), 
					new DescriptionAttribute("When was the last import"), 
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(1)
				}));

			Descriptors.Add(new RecordsetPropertyDescriptor(this, "Import results", "LastResults", 
				new Attribute[] 
				{ 
					new CategorySorterAttribute("Results", 6, 8), 
					new DescriptionAttribute("When was the last import"), 
					new BrowsableAttribute(true), 
					new PropertyOrderAttribute(2),
				}));
			// Typed as DateTime so the grid offers a date editor; the chosen value reaches
			// TestDate through SetPropertyObjectValue.
			Descriptors.Add(new RecordsetPropertyDescriptor(this, "Test date", "TestDate_Property", 
				new Attribute[] 
				{ 
					new CategorySorterAttribute("Results", 6, 8), 
					new DescriptionAttribute("Try this date"), 
					new BrowsableAttribute(true), 
					new PropertyOrderAttribute(3),
					new PropertyTypeAttribute(typeof(DateTime)),
					new ColumnValueTypeAttribute(typeof(DateTime))
				}));

			// Read-only text filled in by TestDate.
			Descriptors.Add(new RecordsetPropertyDescriptor(this, "Test results", "TestResults_Property", 
				new Attribute[] 
				{ 
					new CategorySorterAttribute("Results", 6, 8), 
					new DescriptionAttribute("Results of test"), 
					new BrowsableAttribute(true), 
					new PropertyOrderAttribute(4),
					new ReadOnlyAttribute(true) 
				}));
			
			return Descriptors;
		}
		#endregion
	}
}
