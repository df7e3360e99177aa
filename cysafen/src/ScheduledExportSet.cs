/*
 * Stores and runs scheduled exports as a data set over the ScheduledExports table, built on
 * BaseDataSet. It wires the OLE DB select, insert, update and delete commands and serves the
 * property grid through its getters, setters and descriptors. A scheduler pass calls
 * RunScheduledExports, which loads every record and reloads each one on its own. A record runs
 * only if ShouldRunExport accepts it (active flag, within an hour of the export time, day rule)
 * and HasRunExport does not block it; then RunExport is called. RunExport checks the record with
 * CanRunExport, may run a named sequence through CheckRunSequence, builds rows with
 * BuildExportDataTable, writes them to a file, email, SQL destination or FTP, and saves LastExport
 * and LastResults. A thread-static list of GUIDs of running sequences stops a sequence from
 * starting itself again on the same thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.ComponentModel;

namespace cysafen
{
/// <summary>
/// Holds one or more ScheduledExports rows. Each method reads and writes the current row through
/// the inherited GetValue and SetValue, keyed by column name.
/// </summary>
public class ScheduledExportSet : BaseDataSet
    {
		/// <summary>
		/// Date last given to TestDate. It lives only on this instance and is not a table column.
		/// Its default, year 1, makes TestDate stop early until it gets a date from 1970 onward.
		/// </summary>
		public DateTime LastTestDate;
		/// <summary>
		/// Message shown by TestResults_Property. Only TestDate assigns it.
		/// </summary>
		public string LastTestResults = "";

		// GUIDs of the sequences now running on this thread.
		[ThreadStatic]
		private static List<string> oRunningSequences;

        /// <summary>
        /// OLE DB uses positional "?" placeholders, so each command's parameters must be added in
        /// the order their columns appear in its SQL text. The last argument of each OleDbParameter
        /// names the DataRow column whose value DataAdapter.Update binds to that placeholder.
        /// </summary>
        public ScheduledExportSet(GlobalVars gv): base(gv)
        {
            // Dataset info
            sDbTable = "ScheduledExports";
			// The brackets quote the column name inside SQL built from this value.
			sDbNameColumn = "[Name]";
			bEnsureUniqueName = true;
			sImageName = Images.EXPORT;
			sDisplayName = "Scheduled export";
			sDisplayNamePlural = "Scheduled exports";
			sDisplayDesc = "Export data on a recurring day and time";
			sDbOrderBy = "ScheduledExports.[Name]";

			// Select command
			SelectCommand = new OleDbCommand("SELECT * FROM ScheduledExports ORDER BY Name", Connection);
			// Commands that take longer than 30 seconds fail with a timeout.
			SelectCommand.CommandTimeout = 30;
			DataAdapter.SelectCommand = SelectCommand;

			// Update command
			UpdateCommand = new OleDbCommand("UPDATE ScheduledExports SET Modified = ?, [Name] = ?, Description = ?, Active = ?, ExportPath = ?, ExportPathAdd = ?, SqlConnectSrc = ?, SqlConnectDst = ?, SqlQuerySrc = ?, SqlTableSrc = ?, SqlTableDst = ?, SqlWhereSrc = ?, SqlColumnsDst = ?, ColumnLayout = ?, Settings = ?, ExportTime = ?, Frequency = ?, DaysMap = ?, OnDay = ?, OnNthTime = ?, OnDayOfWeek = ?, OnMonth = ?, DayType = ?, Email = ?, SequenceNames = ?, GoogleSheetId = ?, GoogleSheetName = ?, GoogleDriveFolder = ?, LastExport = ?, LastResults = ?, FtpConnectionID = ?, FtpRemotePath = ?, AfterScriptID = ?, AfterActionMap = ? WHERE (GUID = ?)", Connection);
			// There are 34 SET parameters, from Modified through AfterActionMap, in the same order
			// as the SET list. The GUID for the WHERE clause comes last. Adding a column means
			// inserting its parameter at the matching position.
			UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
			// Long text columns get size 1073741823 (2^30 − 1), while short text columns get 255.
			// A value longer than its parameter size is cut to that size when sent.
			UpdateCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 1073741823, "Description"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ExportPath", OleDbType.VarWChar, 255, "ExportPath"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ExportPathAdd", OleDbType.Integer, 4, "ExportPathAdd"));
			UpdateCommand.Parameters.Add(new OleDbParameter("SqlConnectSrc", OleDbType.VarWChar, 1073741823, "SqlConnectSrc"));
			UpdateCommand.Parameters.Add(new OleDbParameter("SqlConnectDst", OleDbType.VarWChar, 1073741823, "SqlConnectDst"));
			UpdateCommand.Parameters.Add(new OleDbParameter("SqlQuerySrc", OleDbType.VarWChar, 1073741823, "SqlQuerySrc"));
			UpdateCommand.Parameters.Add(new OleDbParameter("SqlTableSrc", OleDbType.VarWChar, 255, "SqlTableSrc"));
			UpdateCommand.Parameters.Add(new OleDbParameter("SqlTableDst", OleDbType.VarWChar, 255, "SqlTableDst"));
			UpdateCommand.Parameters.Add(new OleDbParameter("SqlWhereSrc", OleDbType.VarWChar, 1073741823, "SqlWhereSrc"));
			UpdateCommand.Parameters.Add(new OleDbParameter("SqlColumnsDst", OleDbType.VarWChar, 1073741823, "SqlColumnsDst"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ColumnLayout", OleDbType.VarWChar, 1073741823, "ColumnLayout"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Settings", OleDbType.VarWChar, 255, "Settings"));
			// Only the hour, minute and second of ExportTime matter to scheduling.
			// ExportAtThisTime moves them onto the date being checked.
			UpdateCommand.Parameters.Add(new OleDbParameter("ExportTime", OleDbType.DBTimeStamp, 8, "ExportTime"));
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
			UpdateCommand.Parameters.Add(new OleDbParameter("LastExport", OleDbType.DBTimeStamp, 8, "LastExport"));
			UpdateCommand.Parameters.Add(new OleDbParameter("LastResults", OleDbType.VarWChar, 255, "LastResults"));
			UpdateCommand.Parameters.Add(new OleDbParameter("FtpConnectionID", OleDbType.VarWChar, 255, "FtpConnectionID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("FtpRemotePath", OleDbType.VarWChar, 255, "FtpRemotePath"));
			UpdateCommand.Parameters.Add(new OleDbParameter("AfterScriptID", OleDbType.VarWChar, 255, "AfterScriptID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("AfterActionMap", OleDbType.VarWChar, 255, "AfterActionMap"));
			// Binds to the WHERE (GUID = ?) placeholder, so only the row with this GUID is
			// updated.
			UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

			// Insert command
			InsertCommand = new OleDbCommand("INSERT INTO ScheduledExports ([GUID], [Created], [Modified], [Name], Description, Active, ExportPath, ExportPathAdd, SqlConnectSrc, SqlConnectDst, SqlQuerySrc, SqlTableSrc, SqlTableDst, SqlWhereSrc, SqlColumnsDst, ColumnLayout, Settings, ExportTime, Frequency, DaysMap, OnDay, OnNthTime, OnDayOfWeek, OnMonth, DayType, Email, SequenceNames, GoogleSheetId, GoogleSheetName, GoogleDriveFolder, LastExport, LastResults, FtpConnectionID, FtpRemotePath, AfterScriptID, AfterActionMap) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);
			// The 36 insert parameters start with GUID and Created, then follow the same column
			// order as the update list. Each must line up with one "?" in the VALUES list.
			InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
			InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
			InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
			InsertCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
			InsertCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 1073741823, "Description"));
			InsertCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
			InsertCommand.Parameters.Add(new OleDbParameter("ExportPath", OleDbType.VarWChar, 255, "ExportPath"));
			InsertCommand.Parameters.Add(new OleDbParameter("ExportPathAdd", OleDbType.Integer, 4, "ExportPathAdd"));
			InsertCommand.Parameters.Add(new OleDbParameter("SqlConnectSrc", OleDbType.VarWChar, 1073741823, "SqlConnectSrc"));
			InsertCommand.Parameters.Add(new OleDbParameter("SqlConnectDst", OleDbType.VarWChar, 1073741823, "SqlConnectDst"));
			InsertCommand.Parameters.Add(new OleDbParameter("SqlQuerySrc", OleDbType.VarWChar, 1073741823, "SqlQuerySrc"));
			InsertCommand.Parameters.Add(new OleDbParameter("SqlTableSrc", OleDbType.VarWChar, 255, "SqlTableSrc"));
			InsertCommand.Parameters.Add(new OleDbParameter("SqlTableDst", OleDbType.VarWChar, 255, "SqlTableDst"));
			InsertCommand.Parameters.Add(new OleDbParameter("SqlWhereSrc", OleDbType.VarWChar, 1073741823, "SqlWhereSrc"));
			InsertCommand.Parameters.Add(new OleDbParameter("SqlColumnsDst", OleDbType.VarWChar, 1073741823, "SqlColumnsDst"));
			InsertCommand.Parameters.Add(new OleDbParameter("ColumnLayout", OleDbType.VarWChar, 1073741823, "ColumnLayout"));
			InsertCommand.Parameters.Add(new OleDbParameter("Settings", OleDbType.VarWChar, 255, "Settings"));
			InsertCommand.Parameters.Add(new OleDbParameter("ExportTime", OleDbType.DBTimeStamp, 8, "ExportTime"));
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
			InsertCommand.Parameters.Add(new OleDbParameter("LastExport", OleDbType.DBTimeStamp, 8, "LastExport"));
			InsertCommand.Parameters.Add(new OleDbParameter("LastResults", OleDbType.VarWChar, 255, "LastResults"));
			InsertCommand.Parameters.Add(new OleDbParameter("FtpConnectionID", OleDbType.VarWChar, 255, "FtpConnectionID"));
			InsertCommand.Parameters.Add(new OleDbParameter("FtpRemotePath", OleDbType.VarWChar, 255, "FtpRemotePath"));
			InsertCommand.Parameters.Add(new OleDbParameter("AfterScriptID", OleDbType.VarWChar, 255, "AfterScriptID"));
			InsertCommand.Parameters.Add(new OleDbParameter("AfterActionMap", OleDbType.VarWChar, 255, "AfterActionMap"));

			// Delete command
			DeleteCommand = new OleDbCommand("DELETE FROM ScheduledExports WHERE ([GUID] = ?)", Connection);
			// Rows are deleted by GUID alone.
			DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

			// Set DataAdapter
			DataAdapter.SelectCommand = SelectCommand;
			// DataAdapter.Update picks among these commands by each row's state: added rows get
			// InsertCommand, changed rows UpdateCommand, and deleted rows DeleteCommand.
			DataAdapter.UpdateCommand = UpdateCommand;
			DataAdapter.InsertCommand = InsertCommand;
			DataAdapter.DeleteCommand = DeleteCommand;
        }
		/// <summary>
		/// Lets base-class code create a new set of this same type that shares this GlobalVars.
		/// </summary>
		protected override BaseDataSet CreateInstance()
		{
			return new ScheduledExportSet(GlobalVars);
		}
		/// <summary>
		/// Defaults for a new row, all stored as strings. Active is on. Frequency 0 is treated like
		/// weekly by ExportOnThisDay. DaysMap 0 means no weekday is selected, so a weekly schedule
		/// never matches until a day bit is set. OnDay starts at 1.
		/// </summary>
		public override void InitRowEnd(ref DataRow NewRow)
		{
			NewRow["Active"] = "1";
			NewRow["ExportPathAdd"] = "0";
			NewRow["Frequency"] = "0";
			NewRow["DaysMap"] = "0";
			NewRow["OnDay"] = "1";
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
		/// True as soon as an ID is stored, even if no FTP record has that ID. CanRunExport is the
		/// method that checks the record exists.
		/// </summary>
		public bool HasFtpConnection()
		{
			return !string.IsNullOrEmpty(GetFtpConnectionId());
		}
		/// <summary>
		/// Returns null when no record matches the stored ID. Every caller here checks for that.
		/// </summary>
		public FtpConnectionsSet LoadFtpConnection()
		{
			return FtpConnectionsSet.LoadById(GlobalVars, GetFtpConnectionId());
		}
		/// <summary>
		/// Shows an empty name when the stored ID no longer resolves to a record.
		/// </summary>
		public string GetFtpConnectionName()
		{
			FtpConnectionsSet Conn = LoadFtpConnection();
			if (Conn == null)
			{
				return "";
			}
			return Conn.GetValue("Name");
		}
		/// <summary>
		/// Accepts the TreeListItem picked in the dropdown, whose Value is the ID, or any object
		/// through ToString. A null argument leaves the stored ID untouched. Text equal to the
		/// inherited sNoItems entry, compared ignoring case, clears the column to null.
		/// </summary>
		public void SetFtpConnectionId(object obj)
		{
			if (obj == null)
			{
				return;
			}
			string sID = "";
			if (obj is TreeListItem)
			{
				sID = ((TreeListItem)obj).Value.ToString();
			}
			else
			{
				sID = obj.ToString();
			}
			if (string.Compare(sID, sNoItems, true) == 0)
			{
				SetValue("FtpConnectionID", null);
				return;
			}
			SetValue("FtpConnectionID", sID);
		}
		/// <summary>
		/// Runs every due export once and gathers the results. Result texts are joined with one
		/// CRLF, and error texts with a blank line between them. For example, two exports reporting
		/// "A" and "B" give sExportStatus "A\r\nB". RunExport's return value is not used here; only
		/// its out strings are collected.
		/// </summary>
		public void RunScheduledExports(out string sExportStatus, out string sError)
		{
			sExportStatus = "";
			sError = "";

			// A separate set is queried so that this instance's own row is not replaced by the
			// full table.
			ScheduledExportSet ExportSet = new ScheduledExportSet(GlobalVars);
			ExportSet.QueryAll();
			DataTable dt = ExportSet.Tables[ExportSet.sDbTable];
			if (dt == null || dt.Rows.Count == 0)
			{
				return;
			}
			foreach (DataRow dr in dt.Rows)
			{
				// Each record is reloaded into its own set, so the Update() inside RunExport
				// writes only that record.
				ScheduledExportSet RecSet = new BaseDataSet(GlobalVars).GetScheduledExportSet(dr["GUID"].ToString(), true);
				if (RecSet == null)
				{
					continue;
				}
				if (!RecSet.ShouldRunExport())
				{
					continue;
				}
				// Checked only after ShouldRunExport has passed. It asks
				// EmailStatusSet.CheckAndSetStatus about this GUID and today's date, and skips the
				// export when that call reports a status.
				if (RecSet.HasRunExport())
				{
					continue;
				}
				string sResults = "";
				string sRunError = "";
				string sSqlScript = "";
				RecSet.RunExport(out sResults, out sSqlScript, out sRunError);
				if (!string.IsNullOrEmpty(sResults))
				{
					if (!string.IsNullOrEmpty(sExportStatus))
						sExportStatus = sExportStatus + "\r\n";
					sExportStatus = sExportStatus + sResults;
				}
				if (!string.IsNullOrEmpty(sRunError))
				{
					if (!string.IsNullOrEmpty(sError))
						sError = sError + "\r\n\r\n";
					sError = sError + sRunError;
				}
				// Sleep(0) gives the rest of the time slice to other ready threads between
				// exports.
				System.Threading.Thread.Sleep(0);
			}

		}
		/// <summary>
		/// All three tests must pass: the Active flag, the hour window around ExportTime, and the
		/// day rule. Time and day are judged from the current time converted to the user's time
		/// zone.
		/// </summary>
		public bool ShouldRunExport()
		{
			if (!GetActive())
			{
				return false;
			}
			// this is just set to convert the value in DB to user time zone
			DateTime dtNow = new BaseDataSet(GlobalVars).ConvertDateWithUserTimeZone(DateTime.Now, false);
			// Checks the time window before the day rule, so the day rule is not evaluated outside
			// the window.
			if (!ExportAtThisTime(dtNow))
			{
				return false;
			}
			return ExportOnThisDay(dtNow);
		}
		/// <summary>
		/// Puts the stored time of day on CheckTime's date and accepts anything within 60 minutes
		/// either side. With export time 09:00, a check at 09:45 is 45 minutes away and returns
		/// true, while 10:30 is 90 minutes away and returns false. The window never crosses
		/// midnight: for export time 23:30, a check at 00:15 compares against 23:30 of that same
		/// day, 1395 minutes away, and returns false.
		/// </summary>
		public bool ExportAtThisTime(DateTime CheckTime)
		{
			// An empty or invalid ExportTime yields the default value, midnight, so the window
			// becomes 00:00 to 01:00 of CheckTime's date.
			DateTime dtExportTime = GetExportTime();

			// set export time to today with export time hour
			dtExportTime = new DateTime(CheckTime.Year, CheckTime.Month, CheckTime.Day, dtExportTime.Hour, dtExportTime.Minute, dtExportTime.Second);

			// The difference is negative when CheckTime is earlier than the export time. Math.Abs
			// makes the window equal on both sides.
			double nBeteenTotalMinutes = (CheckTime - dtExportTime).TotalMinutes;
			return (Math.Abs(nBeteenTotalMinutes) <= 60);
		}
		/// <summary>
		/// Frequency picks the rule. 0 and 1 use the weekday bits in DaysMap, 2 needs the day of
		/// month, 3 needs the day and month, and 4 asks PayPeriodSet. Any other value falls through
		/// to the nth-weekday or specific-day test, combined with a month test. Because every check
		/// is an exact match, OnDay 31 with Frequency 2 matches only months that have a 31st.
		/// </summary>
		public bool ExportOnThisDay(DateTime CheckTime)
		{
			// .NET numbers weekdays Sunday = 0 through Saturday = 6. IsDayInDaysMap moves Sunday
			// to 7.
			int nDayOfWeek = (int)CheckTime.DayOfWeek;
			int nDayType = GetValueAsInt("DayType");
			int nOnMonth = GetValueAsInt("OnMonth");
			int nOnDay = GetValueAsInt("OnDay");
			int nOnDayOfWeek = GetValueAsInt("OnDayOfWeek");
			int nOnNthTime = GetValueAsInt("OnNthTime");
			int Frequency = GetValueAsInt("Frequency");

			// Value 0, listed as "None" among the recurrence choices, is still checked against
			// DaysMap here, just like weekly.
			if (Frequency == 1 || Frequency == 0) // weekly on day of week
			{
				return IsDayInDaysMap(nDayOfWeek);
			}

			if (Frequency == 2) // monthly on day of month
			{
				return (nOnDay == CheckTime.Day);
			}

			if (Frequency == 3) // yearly on month and day
			{
				// For example, OnDay 29 with OnMonth 2 matches only 29 February, so only in leap
				// years.
				return (nOnDay == CheckTime.Day && nOnMonth == CheckTime.Month);
			}

			if (Frequency == 4) // start of pay period
			{
				return PayPeriodSet.QueryIsStartOfAnyPayPeriod(GlobalVars, CheckTime, true);
			}

			// Only Frequency values that are not 0 to 4 reach this point.
			bool bOnDayTest = false;
			bool bOnMonthTest = false;
			int CheckDay = CheckTime.Day;
			int CheckMonth = CheckTime.Month;

			// DayType 1 compares the day of the month. Otherwise the nth-occurrence count is
			// worked out only when CheckTime's weekday equals OnDayOfWeek; if it does not,
			// bOnDayTest stays false.
			if (nDayType == 1) // specific day of month
			{
				bOnDayTest = (CheckDay == nOnDay);
			}
			else if (nDayOfWeek == nOnDayOfWeek) // specific, nth occurrance day of week
			{
				bool bLastTime = false;
				int nNthOccurrence = GetNthOccurrence(CheckTime, out bLastTime);
				// OnNthTime 1 to 4 needs exactly that occurrence, and 5 or more means the last one
				// in the month. The count is at least 1 whenever the weekdays match, so OnNthTime
				// 0 never matches.
				if (nOnNthTime < 5)
				{
					bOnDayTest = (nNthOccurrence == nOnNthTime);
				}
				else
				{
					bOnDayTest = bLastTime;
				}
			}

			// Frequency 2 accepts any month. Every other value needs CheckTime.Month (1 to 12) to
			// equal OnMonth, so the default OnMonth of 0 never matches.
			if (Frequency == 2) // monthly
			{
				bOnMonthTest = true;
			}
			else
			{
				bOnMonthTest = (CheckMonth == nOnMonth);
			}
			return bOnDayTest && bOnMonthTest;
		}
		/// <summary>
		/// DaysMap uses bits 1 to 7 for Monday to Sunday, the same numbering as Mon_Property to
		/// Sun_Property in SetDayOfWeek. Bit 0 is never tested. For example, Monday and Friday set
		/// gives DaysMap 2 + 32 = 34, and Friday (5) tests (34 &gt;&gt; 5) &amp; 1 = 1.
		/// </summary>
		private bool IsDayInDaysMap(int iDayOfWeek)
		{
			if (iDayOfWeek == 0)
			{
				iDayOfWeek = 7; // sunday is special - set it to 7th position, system uses sunday = 0
			}
			return GetDayOfWeek(iDayOfWeek);
		}
		/// <summary>
		/// Same Sunday-to-7 mapping, but it tests a map passed in by the caller instead of the
		/// stored DaysMap column.
		/// </summary>
		private bool IsDayInDaysMap(int nDaysMap, DayOfWeek nFindDayOfWeek)
		{
			int iDayOfWeek = (int)nFindDayOfWeek;
			if (iDayOfWeek == 0)
			{
				iDayOfWeek = 7; // sunday is special - set it to 7th position, system uses sunday = 0
			}

			return (((nDaysMap >> iDayOfWeek) & 1) != 0);
		}
		/// <summary>
		/// Starts at day 1 of CheckTime's month and counts each day on CheckTime's weekday up to
		/// and including CheckTime.Day. Finding a later day on that weekday inside the month clears
		/// bLastTime. If the 1st is a Tuesday, the Tuesdays are 1, 8, 15, 22 and 29. Checking the
		/// 15th counts 1, 8, 15 for a result of 3, then sees 22 and sets bLastTime false. Checking
		/// the 29th returns 5, and the loop leaves the month with bLastTime still true.
		/// </summary>
		private int GetNthOccurrence(DateTime CheckTime, out bool bLastTime)
		{
			// Starts as true and is cleared only when a later matching weekday is found in the
			// month.
			bLastTime = true;
			DateTime dtBegin = CheckTime;
			dtBegin = new DateTime(dtBegin.Year, dtBegin.Month, 1, 8, 0, 0); // start of month

			DayOfWeek nFindDayOfWeek = CheckTime.DayOfWeek;
			int nNthOccurrence = 0;
			while (dtBegin.Month == CheckTime.Month)
			{
				if (dtBegin.DayOfWeek == nFindDayOfWeek)
				{
					if (dtBegin.Day > CheckTime.Day)
					{
						bLastTime = false;
						break;
					}
					nNthOccurrence++;
				}
				dtBegin = dtBegin.AddDays(1);
				if (nNthOccurrence > 6)
				{
					break; // max
				}
			}
			return nNthOccurrence;
		}
		/// <summary>
		/// The status key is the record name, or a fixed fallback when the name is empty. The GUID
		/// and today's date identify the run. The return value is exactly what CheckAndSetStatus
		/// puts in bHasSetStatus; the initial true is always overwritten because it is an out
		/// argument.
		/// </summary>
		public bool HasRunExport()
		{
			// Uses the machine's local date without converting it, unlike ShouldRunExport, which
			// converts to the user's time zone.
			DateTime dtNow = DateTime.Now.Date;
			string sKey = GetName();
			if (string.IsNullOrEmpty(sKey))
			{
				sKey = "SCHEDULED-EXPORT";
			}
			string sGUID = GetGUID();
			string sStatus = "";
			string sError = "";
			bool bHasSetStatus = true;
			EmailStatusSet EmailStatus = new EmailStatusSet(GlobalVars);
			EmailStatus.CheckAndSetStatus(sGUID, dtNow, sKey, out sStatus, true, DateTime.Now, out sError, out bHasSetStatus);
			return bHasSetStatus;
		}
		public bool GetActive()
		{
			return GetValueAsBool("Active");
		}
		/// <summary>
		/// Accepts a plain string or the multiline editor control that GetPropertyObjectValue hands
		/// out, and reads the control's text. Any other type, or null, leaves the column unchanged.
		/// </summary>
		public void SetDescription(object obj)
		{
			string val = obj as string;
			if (val != null)
			{
				SetValue("Description", val);
				return;
			}
			MultilineRecordsetTextProperty ctrl = obj as MultilineRecordsetTextProperty;
			if (ctrl != null)
			{
				SetValue("Description", ctrl.GetValue());
				return;
			}
		}
		/// <summary>
		/// Same string-or-editor rule as SetDescription, applied to the source connection column.
		/// </summary>
		public void SetSqlConnectSrc(object obj)
		{
			string val = obj as string;
			if (val != null)
			{
				SetValue("SqlConnectSrc", val);
				return;
			}
			MultilineRecordsetTextProperty ctrl = obj as MultilineRecordsetTextProperty;
			if (ctrl != null)
			{
				SetValue("SqlConnectSrc", ctrl.GetValue());
				return;
			}
		}
		/// <summary>
		/// This text is later passed directly to new OleDbConnection in ExportRecordsetToSql.
		/// Whether it is empty also decides HasSqlExportValues.
		/// </summary>
		public void SetSqlConnectDst(object obj)
		{
			string val = obj as string;
			if (val != null)
			{
				SetValue("SqlConnectDst", val);
				return;
			}
			MultilineRecordsetTextProperty ctrl = obj as MultilineRecordsetTextProperty;
			if (ctrl != null)
			{
				SetValue("SqlConnectDst", ctrl.GetValue());
				return;
			}
		}
		/// <summary>
		/// This value becomes the table name after INSERT INTO in ExportRecordsetToSql.
		/// </summary>
		public void SetSqlTableDst(object obj)
		{
			string val = obj as string;
			if (val != null)
			{
				SetValue("SqlTableDst", val);
				return;
			}
			MultilineRecordsetTextProperty ctrl = obj as MultilineRecordsetTextProperty;
			if (ctrl != null)
			{
				SetValue("SqlTableDst", ctrl.GetValue());
				return;
			}
		}
		/// <summary>
		/// A comma-separated list of destination columns. CanRunExport and ExportRecordsetToSql
		/// require as many entries as ColumnLayout has.
		/// </summary>
		public void SetSqlColumnsDst(object obj)
		{
			string val = obj as string;
			if (val != null)
			{
				SetValue("SqlColumnsDst", val);
				return;
			}
			MultilineRecordsetTextProperty ctrl = obj as MultilineRecordsetTextProperty;
			if (ctrl != null)
			{
				SetValue("SqlColumnsDst", ctrl.GetValue());
				return;
			}
		}
		/// <summary>
		/// Holds either a JSON filter or a plain WHERE fragment; BuildExportDataTable tells the two
		/// apart by their shape.
		/// </summary>
		public void SetSqlWhereSrc(object obj)
		{
			string val = obj as string;
			if (val != null)
			{
				SetValue("SqlWhereSrc", val);
				return;
			}
			MultilineRecordsetTextProperty ctrl = obj as MultilineRecordsetTextProperty;
			if (ctrl != null)
			{
				SetValue("SqlWhereSrc", ctrl.GetValue());
				return;
			}
		}
		/// <summary>
		/// When this is not empty, it replaces the table-based query completely in both
		/// BuildExportDataTable and the SQL branch of RunExport.
		/// </summary>
		public void SetSqlQuerySrc(object obj)
		{
			string val = obj as string;
			if (val != null)
			{
				SetValue("SqlQuerySrc", val);
				return;
			}
			MultilineRecordsetTextProperty ctrl = obj as MultilineRecordsetTextProperty;
			if (ctrl != null)
			{
				SetValue("SqlQuerySrc", ctrl.GetValue());
				return;
			}
		}
		/// <summary>
		/// A comma-separated list of property names. It sets the grid layout for file exports and
		/// also gives the source side of the SQL column mapping.
		/// </summary>
		public void SetColumnLayout(object obj)
		{
			string val = obj as string;
			if (val != null)
			{
				SetValue("ColumnLayout", val);
				return;
			}
			MultilineRecordsetTextProperty ctrl = obj as MultilineRecordsetTextProperty;
			if (ctrl != null)
			{
				SetValue("ColumnLayout", ctrl.GetValue());
				return;
			}
		}
		/// <summary>
		/// Checks only the destination connection. The destination table and columns are checked by
		/// CanRunExport.
		/// </summary>
		public bool HasSqlExportValues()
		{
			return !string.IsNullOrEmpty(GetValue("SqlConnectDst"));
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
			if (!string.IsNullOrEmpty(sSheetName))
			{
				return sSheetName;
			}
			return "Sheet1";
		}
		/// <summary>
		/// Either a sheet ID or a Drive folder is enough to count as a Google Sheets destination.
		/// </summary>
		public bool HasGoogleSheetsDestination()
		{
			return !string.IsNullOrEmpty(GetGoogleSheetId()) || !string.IsNullOrEmpty(GetGoogleDriveFolder());
		}
		/// <summary>
		/// Returns the default DateTime, year 1, when the stored text is empty or not a valid date.
		/// Callers treat any year up to 1970 as "no time set".
		/// </summary>
		public DateTime GetExportTime()
		{
			DateTime dt = default(DateTime);
			string sTime = GetValue("ExportTime");
			if (Globals.IsValidDate(sTime))
			{
				dt = Globals.StringToDateTime(sTime);
			}
			return dt;
		}
		public string GetExportTimeAsText()
		{
			DateTime dt = GetExportTime();
			if (dt.Year > 1970)
			{
				return dt.ToShortTimeString();
			}
			return "";
		}
		/// <summary>
		/// Only string input is handled. Text that does not parse, or parses to a year up to 1970,
		/// leaves the stored value as it was. A valid time is stored as short date plus short time
		/// in the current culture. Only its time part is used later for scheduling.
		/// </summary>
		public void SetExportTime(object obj)
		{
			string val = obj as string;
			if (val != null)
			{
				DateTime dt = default(DateTime);
				if (Globals.IsValidDate(val))
				{
					dt = Globals.StringToDateTime(val);
				}
				if (dt.Year > 1970)
				{
					SetValue("ExportTime", dt.ToShortDateString() + " " + dt.ToShortTimeString());
				}
				return;
			}
		}
		public string GetExportName()
		{
			return GetValue("Name");
		}
		public string GetExportPathname()
		{
			return GetValue("ExportPath");
		}
		/// <summary>
		/// Splits the stored path into folder, base name and extension. When ExportPathAdd is 1, it
		/// adds "-" and the current short date to the base name. For example, "C:\out\report.csv"
		/// becomes "C:\out\report-&lt;short date&gt;.csv". A bare "report.csv" has an empty folder,
		/// so Path.Combine returns just the name; CheckFixExportPathnameWithDownloadsFolder can
		/// then place it in a folder.
		/// </summary>
		public string GetExportPathnameWithOptions()
		{
			string sValue = GetValue("ExportPath");
			if (string.IsNullOrEmpty(sValue))
			{
				return "";
			}

			string sDir = Path.GetDirectoryName(sValue);
			string fn = Path.GetFileNameWithoutExtension(sValue);
			string sExt = Path.GetExtension(sValue);

			string sAdd = "";
			int nAddToName = GetValueAsInt("ExportPathAdd");
			if (nAddToName != 0)
			{ 
				if (nAddToName == 1)
                {
					sAdd = "-" + DateTime.Now.ToShortDateString();
				}
			}
			// Short date formats can contain characters such as '/', which are not allowed in file
			// names. ReplaceInvalidChars is applied to the added text only.
			sAdd = Globals.ReplaceInvalidChars(sAdd);
			fn = fn + sAdd;
			sValue = Path.Combine(sDir, fn);
			sValue += sExt;

			return sValue;
		}
		public string GetSqlWhereSrc()
		{
			return GetValue("SqlWhereSrc");
		}
		public string GetSqlQuerySrc()
		{
			return GetValue("SqlQuerySrc");
		}
		/// <summary>
		/// Returns the caller's placeholder when no path is stored; the grid passes two spaces.
		/// </summary>
		public string GetExportPathFileNameOnly(string sNone)
		{
			string sValue = GetValue("ExportPath");
			if (!string.IsNullOrEmpty(sValue))
			{
				return Path.GetFileName(sValue);
			}
			return sNone;
		}
		/// <summary>
		/// Takes a string, or the Text of a file-path or directory property control. Any other
		/// object type, or null, leaves sLocalPath null, and null is stored.
		/// </summary>
		public void SetExportPath(object obj)
		{
			string sLocalPath = obj as string;

			FileOpenPathProperty op = obj as FileOpenPathProperty;
			if (op != null)
			{
				sLocalPath = op.Text;
			}
			DirectoryProperty dp = obj as DirectoryProperty;
			if (dp != null)
			{
				sLocalPath = dp.Text;
			}
			SetValue("ExportPath", sLocalPath);
		}
		/// <summary>
		/// Returns the folder part of the stored path, without the date suffix added by
		/// GetExportPathnameWithOptions.
		/// </summary>
		public string GetExportDirectory()
		{
			string sValue = GetValue("ExportPath");
			if (string.IsNullOrEmpty(sValue))
			{
				return "";
			}
			sValue = Path.GetDirectoryName(sValue);
			return sValue;
		}
		/// <summary>
		/// The first matching destination wins, in this order: a local path, email only, SQL,
		/// Google Sheets (rejected), FTP only. After a successful write, LastExport and LastResults
		/// are saved, any email is sent, and a status text is put together. Every early return
		/// leaves LastExport unchanged.
		/// </summary>
		public bool RunExport(out string sExportStatus, out string sResultsSql, out string sError)
		{
			sExportStatus = "";
			sResultsSql = "";
			sError = "";
			if (!CanRunExport(out sError))
			{
				return false;
			}
			// A record whose sequence names all match runs those exports instead of its own. It
			// succeeds only if no sequence error was reported.
			if (CheckRunSequence(true, out sExportStatus, out sError))
			{
				return string.IsNullOrEmpty(sError);
			}
			string sName = GetName();
			string sExportPath = GetExportPathnameWithOptions();
			// Only a bare file name is moved into the downloads temp exports folder; a full path
			// comes back unchanged.
			sExportPath = CheckFixExportPathnameWithDownloadsFolder(sExportPath);
			bool bSendExportAsEmailAttachment = !string.IsNullOrEmpty(GetValue("Email"));
			string sExportResults = "";
			byte[] DataBytes = null;
			BaseDataSet SrcRecordset = null;
			// The data table is built before a destination is chosen. A failure returns the
			// builder's sError.
			DataTable SrcDataTable = BuildExportDataTable(out sResultsSql, out sError);
			if (SrcDataTable == null)
			{
				return false;
			}

			// An empty path stays empty after CheckFixExportPathnameWithDownloadsFolder, so this
			// test still tells whether any export path was set.
			if (!string.IsNullOrEmpty(sExportPath))
			{
				if (System.IO.File.Exists(sExportPath))
				{
					// The old file is deleted first, so the existence check after exporting
					// reflects this run only.
					System.IO.File.Delete(sExportPath);
				}
				DataTableExporter Exporter = new DataTableExporter(GlobalVars);
				// The flag passed is true in this branch, where a path is set, and false in the
				// branches without a path, which use only the DataBytes output.
				if (!Exporter.ExportToFile(SrcDataTable, sExportPath, true, out DataBytes, out sExportResults, out sError))
				{
					return false;
				}
				// A missing file is accepted when an email address is set, because the bytes can
				// still be sent as an attachment.
				if (!System.IO.File.Exists(sExportPath) && !bSendExportAsEmailAttachment)
				{
					sError = "Could not export the file at this location:\r\n\r\n" + sExportPath + "\r\n\r\nFile does not exist!";
					return false;
				}
				// Upload to FTP if configured
				if (HasFtpConnection() && DataBytes != null)
				{
					FtpConnectionsSet FtpConn = LoadFtpConnection();
					if (FtpConn != null)
					{
						string sFtpError = "";
						// Without a stored FtpRemotePath, the local file name is used as the
						// remote path.
						string sRemotePath = string.IsNullOrEmpty(GetFtpRemotePath()) ? Path.GetFileName(sExportPath) : GetFtpRemotePath();
						// An FTP upload failure returns before LastExport and LastResults are
						// saved.
						if (!FtpConn.UploadFile(DataBytes, sRemotePath, Path.GetFileName(sExportPath), out sFtpError))
						{
							sError = sFtpError;
							return false;
						}
						sExportResults = sExportResults + (string.IsNullOrEmpty(sExportResults) ? "" : "\r\n") + "FTP uploaded to: '" + sRemotePath + "'";
					}
				}
			}
			else if (bSendExportAsEmailAttachment)
			{
				// Email only: the rows are exported into DataBytes with an empty path, and
				// CheckSendExportAsEmailAttachment attaches them later.
				DataTableExporter Exporter = new DataTableExporter(GlobalVars);
				if (!Exporter.ExportToFile(SrcDataTable, sExportPath, false, out DataBytes, out sExportResults, out sError))
				{
					return false;
				}
			}
			else if (HasSqlExportValues())
			{
				// The SQL branch runs its own source query, separate from SrcDataTable. It uses
				// the registered recordset for the table, or a plain BaseDataSet when only a
				// custom query is given.
				string sTable = GetValue("SqlTableSrc") ?? "";
				string sSelectWhere = GetSqlWhereSrc();
				string sQuerySql = GetSqlQuerySrc();

				SrcRecordset = new BaseDataSet(GlobalVars).CreateRecordSetFromTable(sTable);
				if (SrcRecordset == null)
				{
					if (string.IsNullOrEmpty(sQuerySql))
					{
						sError = "Cannot create a recordset for: " + sTable;
						return false;
					}
					SrcRecordset = new BaseDataSet(GlobalVars);
					SrcRecordset.sDbTable = sTable;
				}
				// For table "Tasks" with filter "Active = 1", this gives "SELECT * FROM Tasks
				// WHERE Active = 1". A custom query replaces it completely. The filter text is
				// used as stored here, whereas BuildExportDataTable first runs it through
				// CheckReplaceRelativeDates.
				string sSrcSqlQuery = "SELECT * FROM " + SrcRecordset.sDbTable + (string.IsNullOrEmpty(sSelectWhere) ? "" : " WHERE " + sSelectWhere);
				if (!string.IsNullOrEmpty(sQuerySql))
				{
					sSrcSqlQuery = sQuerySql;
				}
				SrcRecordset.QuerySql(sSrcSqlQuery);
				if (!ExportRecordsetToSql(SrcRecordset, out sExportResults, out sError))
				{
					return false;
				}
			}
			else if (HasGoogleSheetsDestination())
			{
				// Google Sheets destinations are not written by this method; such a record always
				// ends here with an error.
				sError = "Google Sheets export must be run from StScheduler.exe or the FenmeNex Windows Edition.";
				return false;
			}
			else if (HasFtpConnection())
			{
				// No local export path but has FTP
				DataTableExporter Exporter = new DataTableExporter(GlobalVars);
				// No local path, so the flag is false and the data exists only in DataBytes for
				// the upload.
				if (!Exporter.ExportToFile(SrcDataTable, sExportPath, false, out DataBytes, out sExportResults, out sError))
				{
					return false;
				}
				FtpConnectionsSet FtpConn = LoadFtpConnection();
				if (FtpConn != null && DataBytes != null)
				{
					string sFtpError = "";
					string sRemotePath = string.IsNullOrEmpty(GetFtpRemotePath()) ? Path.GetFileName(sExportPath) : GetFtpRemotePath();
					if (!FtpConn.UploadFile(DataBytes, sRemotePath, Path.GetFileName(sExportPath), out sFtpError))
					{
						sError = sFtpError;
						return false;
					}
					sExportResults = sExportResults + (string.IsNullOrEmpty(sExportResults) ? "" : "\r\n") + "FTP uploaded to: " + sRemotePath;
				}
			}
			else
			{
				// None of the supported destinations is configured.
				sError = "No export path or SQL database values provided";
				return false;
			}

			// LastExport is stored in the user's time zone, as short date plus short time.
			DateTime dtNow = new BaseDataSet(GlobalVars).ConvertDateWithUserTimeZone(DateTime.Now, false);
			SetValue("LastExport", dtNow.ToShortDateString() + " " + dtNow.ToShortTimeString());
			SetValue("LastResults", sExportResults);
			// Writes this record back through UpdateCommand, keyed by GUID.
			Update();

			string sExportError = "";
			// The email is sent after the save, so a failed email does not undo LastExport. Its
			// status text is added to sExportStatus; with no Email set, that text is "No 'To'
			// email address". Any mail error stays in sError even though the method returns true.
			CheckSendExportAsEmailAttachment(sName, out sExportError, DataBytes, out sError);

			sExportStatus = "File exported: " + GetExportName();
			// The path line is left out whenever an FTP connection is set.
			if (!HasFtpConnection())
			{
				sExportStatus = sExportStatus + "\r\nPath: " + sExportPath;
			}
			if (!string.IsNullOrEmpty(sExportResults))
			{
				sExportStatus = sExportStatus + "\r\n" + sExportResults;
			}
			if (!string.IsNullOrEmpty(sExportError))
			{
				sExportStatus = sExportStatus + "\r\n" + sExportError;
			}
			return true;
		}
		/// <summary>
		/// Checks run in this order: sequence first, then at least one destination, then settings
		/// for the first destination found (path, SQL or Google), then the source, then the FTP
		/// record. A record whose sequence names all match returns true without the other checks.
		/// </summary>
		public bool CanRunExport(out string sError)
		{
			sError = "";
			string sExportPath = GetExportPathnameWithOptions();
			sExportPath = CheckFixExportPathnameWithDownloadsFolder(sExportPath);
			string sSqlDest = GetValue("SqlConnectDst");
			string sSqlTable = GetValue("SqlTableDst");
			string sSqlColumns = GetValue("SqlColumnsDst");
			bool bExportPath = !string.IsNullOrEmpty(sExportPath);
			bool bEmailAddress = !string.IsNullOrEmpty(GetValue("Email"));
			bool bSqlExport = !string.IsNullOrEmpty(sSqlDest);
			bool bGoogleSheetsExport = HasGoogleSheetsDestination();
			string sTempStatus = "";

			if (CheckRunSequence(false, out sTempStatus, out sError))
			{
				return true;
			}
			// Some sequence names matched and some did not; CheckRunSequence has already set the
			// message.
			if (!string.IsNullOrEmpty(sError))
			{
				return false;
			}

			// At least one of export path, SQL destination, email, Google Sheets or FTP must be
			// set.
			if (!bExportPath && !bSqlExport && !bEmailAddress && !bGoogleSheetsExport && !HasFtpConnection())
			{
				sError = "This schedule has no export destination. Set the export path, SQL connection, email, Google Sheet ID, or FTP connection.";
				return false;
			}

			// Only the first destination type present is checked. With both a path and SQL set,
			// the SQL table and columns are not checked here.
			if (bExportPath)
			{
				string sParent = Path.GetDirectoryName(sExportPath);
				if (!Directory.Exists(sParent))
				{
					// A missing folder is allowed when an email address is set, since the export
					// can still be sent as bytes.
					if (!bEmailAddress)
					{
						sError = "The \"Export path\" directory does not exist. Therefore, the results cannot be saved in this folder.\r\n\r\n" + sParent;
						return false;
					}
				}
			}
			else if (bSqlExport)
			{
				if (string.IsNullOrEmpty(sSqlTable))
				{
					sError = "The destination SQL table is missing.";
					return false;
				}
				if (string.IsNullOrEmpty(sSqlColumns))
				{
					sError = "The destination SQL columns are missing.";
					return false;
				}
				// The source and destination column lists must have the same number of entries.
				if (!CheckSqlDstColumnsWithSrcColumns(out sError))
				{
					return false;
				}
			}
			else if (bGoogleSheetsExport)
			{
				// Gets the Google integration settings, creating them if needed, and requires a
				// service account.
				GoogleIntegrationSet Config = GoogleIntegrationSet.GetOrCreate(GlobalVars);
				if (!Config.HasServiceAccount())
				{
					sError = "Google Sheets export requires a service account. Configure it in Tools > Google Integration.";
					return false;
				}
			}

			string sSql = GetSqlQuerySrc();
			string sTable = GetValue("SqlTableSrc");

			// Every destination needs either a source query or a source table.
			if (string.IsNullOrEmpty(sSql) && string.IsNullOrEmpty(sTable))
			{
				sError = "No source Sql table has been supplied.";
				return false;
			}

			// Validate FTP connection exists and has a server
			if (HasFtpConnection())
			{
				// Turns a stale or empty FTP setup into a clear error before RunExport tries to
				// upload.
				FtpConnectionsSet Conn = LoadFtpConnection();
				if (Conn == null)
				{
					sError = "The FTP connection record could not be found. Check the FTP connection ID.";
					return false;
				}
				if (!Conn.HasServer())
				{
					sError = "The selected FTP connection has no server address.";
					return false;
				}
			}

			return true;
		}
		/// <summary>
		/// Changes only a bare file name: its empty folder is replaced by the downloads temp
		/// exports folder, if that folder exists. For example, "report.csv" becomes "&lt;temp
		/// exports&gt;\report.csv". "D:\missing\report.csv" comes back unchanged because its folder
		/// is not empty, and "" stays "".
		/// </summary>
		public string CheckFixExportPathnameWithDownloadsFolder(string sExportPathname)
		{
			string sExportPath = "";
			if (!string.IsNullOrEmpty(sExportPathname))
			{
				sExportPath = Path.GetDirectoryName(sExportPathname);
			}
			if (!Directory.Exists(sExportPath))
			{
				string sTempDir = Globals.GetDownloadsTempExportsDirectory();
				if (string.IsNullOrEmpty(sExportPath))
				{
					sExportPath = sTempDir;
				}
				if (!string.IsNullOrEmpty(sExportPathname) && Directory.Exists(sExportPath))
				{
					sExportPathname = Path.Combine(sExportPath, sExportPathname);
				}
			}
			return sExportPathname;
		}
		/// <summary>
		/// Treats SequenceNames as a comma-separated list of export names, each trimmed and looked
		/// up with QueryByName. All names matching one record each means a sequence: it returns
		/// true, and with bRunNames it also runs them. Some matching returns false with an error.
		/// None matching returns false with no error, so the record runs as an ordinary export. For
		/// example, "Daily, Weekly" is looked up as "Daily" and "Weekly".
		/// </summary>
		public bool CheckRunSequence(bool bRunNames, out string sExportStatus, out string sError)
		{
			sError = "";
			sExportStatus = "";
			string sNames = GetValue("SequenceNames");
			string[] Names = sNames.Split(',');
			if (Names == null || Names.Length == 0)
			{
				return false;
			}
			int nFoundCount = 0;
			List<string> sFoundNames = new List<string>();
			List<string> sNotFoundNames = new List<string>();
			foreach (string sName in Names)
			{
				ScheduledExportSet ExportSet = new ScheduledExportSet(GlobalVars);
				ExportSet.QueryByName(sName.Trim());
				if (ExportSet.HasOneRecord())
				{
					nFoundCount++;
					sFoundNames.Add(sName.Trim());
				}
				else
				{
					sNotFoundNames.Add(sName.Trim());
				}
			}
			// A partial match is reported as an error listing every name that was not found, one
			// per line.
			if (nFoundCount > 0)
			{
				if (nFoundCount != Names.Length)
				{
					if (sNotFoundNames.Count > 0)
					{
						sError = "Some of the names in the sequence do not match Scheduled Exports.";
						sError = sError + "\r\n\r\n" + "Check these names:";
						sError = sError + "\r\n\r\n" + string.Join("\r\n", sNotFoundNames);
						return false;
					}
				}
			}

			// all Schedule Names match?
			if (nFoundCount > 0 && nFoundCount == Names.Length)
			{
				// CanRunExport passes false, which only confirms this is a sequence. RunExport
				// passes true to actually run it.
				if (bRunNames)
				{
					bool bHasIssues = false;
					string sRunGUID = GetGUID();
					// A [ThreadStatic] field's initializer would run only on the first thread, so
					// the list is created on first use in each thread.
					if (oRunningSequences == null)
						oRunningSequences = new List<string>();
					// Catches a sequence that names itself, directly or through another sequence
					// on the same thread. It returns true with an error set, and RunExport turns
					// that into false. For example, if sequence S lists "S", the inner run finds
					// S's GUID already in the list and stops.
					if (oRunningSequences.Contains(sRunGUID))
					{
						sError = "The sequence " + GetName() + " is already running and cannot run itself again.";
						return true;
					}
					// The GUID is added before the child exports start and removed in finally, so
					// an exception in a child does not leave it marked as running.
					oRunningSequences.Add(sRunGUID);
					try
					{
					foreach (string sName in Names)
					{
						ScheduledExportSet ExportSet = new ScheduledExportSet(GlobalVars);
						ExportSet.QueryByName(sName.Trim());
						if (ExportSet.HasOneRecord())
						{
							string sResults;
							string sSql;
							string Error;
							// Each child goes through the full RunExport, including its own
							// checks. A failure keeps only the latest error and status, and the
							// loop continues with the next name.
							if (!ExportSet.RunExport(out sResults, out sSql, out Error))
							{
								bHasIssues = true;
								sError = "Error running: " + sName.Trim() + "\r\n\r\n" + Error;
								sExportStatus = "Export failed: " + sName.Trim();
							}
						}
					}
					}
					finally
					{
						oRunningSequences.Remove(sRunGUID);
					}
					// When every child succeeds, the status lists the names that ran and any
					// earlier error text is cleared.
					if (!bHasIssues)
					{
						sExportStatus = "Success!" + "\r\n\r\n" + string.Join("\r\n", sFoundNames);
						sError = "";
					}
				}
				// Returns true both after running and after checking only.
				return true;
			}
			return false;
		}
		/// <summary>
		/// Both lists must be present and have the same number of comma-separated entries. For
		/// example, "A,B,C" against "x,y" gives the message ending "3, 2".
		/// </summary>
		public bool CheckSqlDstColumnsWithSrcColumns(out string sError)
		{
			sError = "";

			string sSrcColumns = GetValue("ColumnLayout");
			string sDstColumns = GetValue("SqlColumnsDst");

			if (string.IsNullOrEmpty(sSrcColumns))
			{
				sError = "A source column layout is required";
				return false;
			}
			if (string.IsNullOrEmpty(sDstColumns))
			{
				sError = "A destination column layout is required";
				return false;
			}

			string[] aSrcColumns = sSrcColumns.Split(',');
			string[] aDstColumns = sDstColumns.Split(',');

			if (aSrcColumns == null || aDstColumns == null || aSrcColumns.Length == 0 || aSrcColumns.Length != aDstColumns.Length)
			{
				sError = "Number of source columns must match number of SQL destination columns: " + aSrcColumns.Length.ToString() + ", " + aDstColumns.Length.ToString();
				return false;
			}
			return true;
		}
		/// <summary>
		/// Sends the export to the Email column's address. It attaches the file on disk if it
		/// exists, otherwise the bytes passed in. sSendExportStatus always describes what happened;
		/// sError carries only the mail sender's message.
		/// </summary>
		public void CheckSendExportAsEmailAttachment(string sSubject, out string sSendExportStatus, byte[] AttachmentBytes, out string sError)
		{
			sSendExportStatus = "";
			sError = "";

			string sTo = GetValue("Email");
			// No recipient is not treated as an error: only the status is set and nothing is sent.
			if (string.IsNullOrEmpty(sTo))
			{
				sSendExportStatus = "No 'To' email address";
				return;
			}
			if (string.IsNullOrEmpty(sSubject))
			{
				// A fixed subject is used when the caller passes an empty one.
				sSubject = "FenmeNex Scheduled Export";
			}

			// The path is worked out the same way as in RunExport, so the body and attachment name
			// match the file that was written.
			string sExportPath = GetExportPathnameWithOptions();
			sExportPath = CheckFixExportPathnameWithDownloadsFolder(sExportPath);

			// Gives up only when there is neither a file on disk nor attachment bytes.
			if (!File.Exists(sExportPath))
			{
				if (AttachmentBytes == null)
				{
					sSendExportStatus = "Attachment not exist: " + sExportPath;
					if (AttachmentBytes == null)
					{
						sSendExportStatus = sSendExportStatus + ", and no attachment data";
					}
					return;
				}
			}

			// The sender starts as the recipient and is replaced by the logged-in user's address.
			// CheckQueryAnotherEmailAddress may then change it through the ref argument.
			string sFrom = sTo;
			if (GlobalVars.UserLogin != null)
			{
				sFrom = GlobalVars.UserLogin.sEmail;
			}
			UserSet.CheckQueryAnotherEmailAddress(GlobalVars, sTo, ref sFrom);

			string sBody = "The attached file was exported by FenmeNex: '" + Path.GetFileName(sExportPath) + "'";
			sBody = sBody + "\n" + "Export path: \"" + sExportPath + "\"";
			sBody = sBody + "\n" + "\n" + "Do not reply to this email.  It was sent automatically by the FenmeNex scheduler.";

			EmailAccountsSet EmailAccount = new EmailAccountsSet(GlobalVars);
			bool bSendSuccess = EmailAccount.CheckSetupAndSendEmail(sFrom, sTo, sSubject, sBody, sExportPath, AttachmentBytes, out sError);
			// Removes every "Success" in the returned text, so a message that is just "Success"
			// becomes empty and is not appended below.
			sError = sError.Replace("Success", "");
			sSendExportStatus = "Emailed to: " + sTo + ", From: " + sFrom;
			if (bSendSuccess)
			{
				sSendExportStatus = sSendExportStatus + " (success)";
			}
			else
			{
				sSendExportStatus = sSendExportStatus + " (failed)";
			}
			if (!string.IsNullOrEmpty(sError))
			{
				sSendExportStatus = sSendExportStatus + "\r\n" + "\r\n" + sError;
			}
			// Gives up the rest of the time slice to other ready threads after sending.
			System.Threading.Thread.Sleep(0);
		}
		/// <summary>
		/// Copies each source row into the destination table with one parameterized INSERT per row.
		/// The values come from the full record, loaded by GUID, for each property in ColumnLayout.
		/// Guard failures return false with an empty sError; only load and insert failures and
		/// thrown exceptions set a message.
		/// </summary>
		public bool ExportRecordsetToSql(BaseDataSet SrcRecordset, out string sExportResults, out string sError)
		{
			sExportResults = "";
			sError = "";
			try
			{
				if (SrcRecordset == null)
				{
					return false;
				}

				if (SrcRecordset.Tables == null || SrcRecordset.Tables.Count == 0)
				{
					return false;
				}

				string sDbDest = GetValue("SqlConnectDst");
				string sTableDest = GetValue("SqlTableDst");
				string sColumnsDest = GetValue("SqlColumnsDst");

				if (string.IsNullOrEmpty(sDbDest))
				{
					return false;
				}

				if (string.IsNullOrEmpty(sTableDest))
				{
					return false;
				}

				if (string.IsNullOrEmpty(sColumnsDest))
				{
					return false;
				}

				// Get source records
				DataTable SrcTable = SrcRecordset.Tables[SrcRecordset.sDbTable];
				if (SrcTable == null || SrcTable.Rows == null || SrcTable.Rows.Count == 0)
				{
					return false;
				}

				// The position in ColumnLayout pairs each source property with a destination
				// column. For example, layout "Name,Due" with destination "TaskName,DueDate"
				// inserts two values into two placeholders: Name into TaskName and Due into
				// DueDate.
				string[] aDisplayPropNames = GetValue("ColumnLayout").Split(',');
				string[] ColumnsDest = sColumnsDest.Split(',');

				if (aDisplayPropNames == null || ColumnsDest == null || aDisplayPropNames.Length == 0 || aDisplayPropNames.Length != ColumnsDest.Length)
				{
					return false;
				}

				// brackets here so that SQL will accept spaces in column names
				string sDbColumns = Globals.DbColumnArrayToCsvWithBrackets(ColumnsDest);

				// Turns the property names into the database column names that
				// GetPropertyObjectValueAsString expects.
				string[] DbColumns = SrcRecordset.GetDbColumnsFromPropertyNames(aDisplayPropNames);

				// Both counters go up together after each successful insert, so the "updated"
				// figure, nMax − nSem, comes out as 0.
				int nSem = 0;
				int nMax = 0;
				foreach (DataRow dr in SrcTable.Rows)
				{
					// The source table must have a GUID column, because each row is reloaded as a
					// full record.
					string sGuid = dr["GUID"].ToString();
					BaseDataSet recSet = SrcRecordset.GetRecordSet(sGuid, SrcRecordset.sDbTable, true);
					if (recSet == null)
					{
						sError = "A record in the export list cannot be loaded";
						return false;
					}
					string sValues = "";
					List<string> aValues = new List<string>();

					foreach (string sDbCol in DbColumns)
					{
						string sValue = recSet.GetPropertyObjectValueAsString(sDbCol.Trim());
						if (!string.IsNullOrEmpty(sValues))
						{
							sValues += ",";
						}
						sValues = sValues + "?";
						// Null values are sent as empty strings.
						aValues.Add(sValue ?? "");
					}
					string sSql = "INSERT INTO " + sTableDest + "(";
					sSql = sSql + sDbColumns + ") ";
					sSql = sSql + "VALUES(" + sValues + ")";

					try
					{
						BaseDataSet recSetSave = new BaseDataSet(GlobalVars);
						// A new connection is opened to the destination for every row and closed
						// after its insert.
						recSetSave.Connection = new OleDbConnection(sDbDest);
						recSetSave.Connection.Open();
						OleDbCommand cmd = new OleDbCommand(sSql, recSetSave.Connection);
						foreach (string sValue in aValues)
						{
							// Every value is sent as a string. Parameters are filled in the same
							// order as the "?" marks.
							cmd.Parameters.AddWithValue("?", sValue);
						}
						cmd.ExecuteNonQuery();
						recSetSave.Connection.Close();
						nSem++;
						nMax++;
					}
					catch (Exception ex)
					{
						// The first failing row stops the export. Rows already inserted stay,
						// because no transaction wraps them.
						sError = "ExportRecordsetToSql INSERT INTO" + "\r\n\r\n" + ex.Message + "\r\n\r\n" + sSql;
						return false;
					}
				}
				// For 12 rows this reads "Exported 12 records (12 new, 0 updated)".
				sExportResults = "Exported " + nMax.ToString() + " records (" + nSem.ToString() + " new, " + (nMax - nSem).ToString() + " updated)";
				return true;
			}
			catch(Exception ex)
			{
				// Any exception not caught per row is reported with its stack trace.
				sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
			}
			return false;
		}
		/// <summary>
		/// Builds rows in one of three ways. A source table registered with
		/// CreateRecordSetFromTable uses grid display options. A table named "timesheet" uses
		/// TaskSet with timesheet options. A custom SQL query is run as written. On every path, the
		/// property-column headers are replaced at the end.
		/// </summary>
		public DataTable BuildExportDataTable(out string sResultsSql, out string sError)
		{
			sResultsSql = "";
			sError = "";
			string sSql = GetSqlQuerySrc();
			string sSelectWhere = GetSqlWhereSrc();
			string sTable = GetValue("SqlTableSrc") ?? "";
			string sLayout = GetValue("ColumnLayout");
			DataTable SrcDataTable = null;
			BaseDataSet SrcRecordset = null;
			// A filter counts as JSON only if it starts with "{", ends with "}", and contains "[",
			// "]", ":" and a double quote. For example, {"Status":["Open"]} qualifies, while "Due
			// > [Today]" does not because it does not start with "{".
			bool bIsFilterJson = !string.IsNullOrEmpty(sSelectWhere) && sSelectWhere.StartsWith("{") && sSelectWhere.EndsWith("}") &&
				sSelectWhere.Contains("[") && sSelectWhere.Contains("]") && sSelectWhere.Contains(":") && sSelectWhere.Contains("\"");

			if (!bIsFilterJson)
			{
				// Only a plain WHERE filter goes through CheckReplaceRelativeDates, which rewrites
				// it in place through ref.
				CheckReplaceRelativeDates(ref sSelectWhere);
			}

			if (string.IsNullOrEmpty(sSql))
			{
				SrcRecordset = new BaseDataSet(GlobalVars).CreateRecordSetFromTable(sTable);
				if (SrcRecordset == null)
				{
					// Matched ignoring case, and used only when the name is not registered.
					// Columns come from ProjectTaskSet's full column list before the layout string
					// picks among them.
					if (sTable.ToLower() == "timesheet")
					{
						SrcRecordset = new TaskSet(GlobalVars);
						TimesheetGridDisplayOptions Options = new TimesheetGridDisplayOptions(GlobalVars);
						List<GridColumn> CoreColumns = (new ProjectTaskSet(GlobalVars)).GetAllGridColumns(Options);
						Options.SetAllColumns(CoreColumns);
						Options.BuildDisplayColumnsFromLayoutString(sLayout, null);
						if (bIsFilterJson)
						{
							Options.BuildFilterFromJsonString(sSelectWhere);
						}
						else
						{
							Options.SetCustomWhereFilter(sSelectWhere);
						}
						// Sets grouping and totals flags from Settings, plus the six
						// timesheet-only flags because Options is TimesheetGridDisplayOptions.
						SetDisplayOptionSettings(Options);
						SrcDataTable = SrcRecordset.BuildGridDataTable(Options, out sResultsSql);
					}
					else
					{
						sError = "Cannot create a recordset for: " + sTable;
						return null;
					}
				}
				else
				{
					// Set up gridcolumns based on display options
					RecordsetGridDisplayOptions Options = new RecordsetGridDisplayOptions(GlobalVars);
					// Columns must be set up before the layout string can choose and order display
					// columns from them.
					Options.Columns = SrcRecordset.InitializeGridColumns(Options);
					Options.BuildDisplayColumnsFromLayoutString(sLayout, SrcRecordset);
					if (bIsFilterJson)
					{
						Options.BuildFilterFromJsonString(sSelectWhere);
					}
					else
					{
						Options.SetCustomWhereFilter(sSelectWhere);
					}
					SetDisplayOptionSettings(Options);

					// Build the datatable of query results in Src recordset
					SrcDataTable = SrcRecordset.BuildGridDataTable(Options, out sResultsSql);

					// Fill property columns with their per-row values
					ResolvePropertyColumnsPerRow(SrcRecordset, Options, SrcDataTable);
				}
			}
			else
			{
				// Use custom query
				sResultsSql = sSql;
				// A custom query uses a plain BaseDataSet. Its sDbTable is the stored source
				// table, which may be empty, and only the first result table is exported.
				SrcRecordset = new BaseDataSet(GlobalVars);
				SrcRecordset.sDbTable = sTable;
				SrcRecordset.QuerySql(sSql);
				if (SrcRecordset.Tables != null && SrcRecordset.Tables.Count > 0)
				{
					SrcDataTable = SrcRecordset.Tables[0];
				}
				SrcRecordset.AddStGridColumnsByColumnName();
			}

			// Reached when grid building gave no table or the custom query returned none.
			if (SrcDataTable == null)
			{
				sError = "Data table could not be built from query results";
				return null;
			}

			// Replace data table column headers of property columns with property names
			SrcRecordset.ReplaceDataTableColumnHeaderTags(SrcDataTable);
			return SrcDataTable;
		}

		// Property columns that are not resolved per row in exports
		private static readonly HashSet<string> NonExportableGridPropertyColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"AttachmentsPreview_Property",
			"Sparkline7_Property",
			"Sparkline30_Property",
		};

		/// <summary>
		/// Fills the computed "_Property" columns cell by cell. For each row with a GUID, it loads
		/// the full record and writes GetPropertyObjectValueAsString into each selected column.
		/// This costs one record load per row. A row that throws is skipped, so the export keeps
		/// going.
		/// </summary>
		private void ResolvePropertyColumnsPerRow(BaseDataSet SrcRecordset, RecordsetGridDisplayOptions DisplayOptions, DataTable DataTable)
		{
			if (SrcRecordset == null || DisplayOptions == null || DisplayOptions.Columns == null || DataTable == null)
			{
				return;
			}
			if (DisplayOptions.Columns.DisplayGridColumns == null || DataTable.Rows.Count == 0)
			{
				return;
			}

			// Keeps a display column only if its database name contains "_Property" after the
			// first character, it is not in the excluded set, and the table has a column with its
			// header.
			List<GridColumn> aPropertyColumns = DisplayOptions.Columns.DisplayGridColumns
				.Where(gc => gc.sDbColumn.IndexOf("_Property") > 0 && !NonExportableGridPropertyColumns.Contains(gc.sDbColumn) && DataTable.Columns.Contains(gc.sHeader))
				.ToList();

			if (aPropertyColumns.Count == 0)
			{
				return;
			}

			foreach (DataRow dr in DataTable.Rows)
			{
				string sGuid = dr["GUID"].ToString();
				if (string.IsNullOrEmpty(sGuid))
				{
					continue;
				}
				try
				{
					BaseDataSet recSet = SrcRecordset.GetRecordSet(sGuid, SrcRecordset.sDbTable, true);
					if (recSet == null)
					{
						continue;
					}
					foreach (GridColumn gc in aPropertyColumns)
					{
						dr[gc.sHeader] = recSet.GetPropertyObjectValueAsString(DisplayOptions, gc.sDbColumn);
					}
				}
				catch (Exception)
				{
					// Row-level failure shouldn't kill the whole export
				}
			}
		}
		/// <summary>
		/// Stores the Frequency code: the Value of a picked TreeListItem, or a raw string. Other
		/// object types write back the current value unchanged.
		/// </summary>
		public void SetRecurrence(object obj)
		{
			if (obj == null)
			{
				return;
			}
			string sTemp = GetValue("Frequency");
			if (obj is TreeListItem)
			{
				sTemp = ((TreeListItem)obj).Value.ToString();
			}
			else if (obj is string)
			{
				sTemp = (string)obj;
			}
			SetValue("Frequency", sTemp);
		}
		public void SetRecurrenceUpdate(object obj)
		{
			SetRecurrence(obj);
		}
		/// <summary>
		/// Maps each display label to its stored Frequency code, from "None" = 0 to "Start of pay
		/// period" = 4.
		/// </summary>
		public static Dictionary<string, string> GetRecurrenceDbValueTranslation()
		{
			Dictionary<string, string> aValues = new Dictionary<string, string>() { { "None", "0" }, { "Weekly", "1" }, { "Monthly", "2" }, { "Yearly", "3" }, { "Start of pay period", "4" } };
			return aValues;
		}
		/// <summary>
		/// Turns the label/code pairs into TreeListItem choices for the Recurrence dropdown.
		/// </summary>
		public static TypeConverter.StandardValuesCollection GetRecurrenceChoices()
		{
			Dictionary<string, string> aValues = GetRecurrenceDbValueTranslation();
			ArrayList aItems = new ArrayList();
			foreach (string sKey in aValues.Keys)
			{
				string sValue = aValues[sKey];
				aItems.Add(new TreeListItem(sKey, sValue));
			}
			return new TypeConverter.StandardValuesCollection(aItems);
		}
		public int GetRecurrence()
		{
			return GetValueAsInt("Frequency");
		}
		/// <summary>
		/// Converts the Frequency code into its label, with "Weekly" passed as the fallback text.
		/// </summary>
		public string GetRecurrenceAsString()
		{
			return GetItemChoiceAsText(GetRecurrenceChoices(), "Frequency", "Weekly");
		}
		/// <summary>
		/// Tests one bit of DaysMap: bits 1 to 7 stand for Monday to Sunday.
		/// </summary>
		public bool GetDayOfWeek(int iDayOfWeek)
		{
			int nDaysMap = GetValueAsInt("DaysMap");
			return (((nDaysMap >> iDayOfWeek) & 1) & 1) == 1;
		}
		/// <summary>
		/// A bool argument sets or clears the bit; any other object type counts as true. Clearing
		/// ANDs with the inverted mask. For example, DaysMap 34 with bit 5 cleared gives 34 &amp;
		/// ~32 = 2, and then setting bit 3 gives 2 | 8 = 10.
		/// </summary>
		public void SetDayOfWeek(object obj, int nBit)
		{
			bool bTemp = true;
			if (obj is bool)
			{
				bTemp = (bool)obj;
			}
			int n = 1 << nBit;
			if (bTemp == false)
			{
				n = ~n;
			}

			int nDaysMap = GetValueAsInt("DaysMap");
			if (bTemp)
			{
				nDaysMap |= n;
			}
			else
			{
				nDaysMap &= n;
			}
			SetValue("DaysMap", (long)nDaysMap);
		}
		public int GetMonth()
		{
			return GetValueAsInt("OnMonth");
		}
		/// <summary>
		/// Converts OnMonth into its month label, with "Unknown" passed as the fallback text.
		/// </summary>
		public string GetMonthAsString()
		{
			return GetItemChoiceAsText(Globals.GetMonthChoices(), "OnMonth", "Unknown");
		}
		/// <summary>
		/// Same rules as SetRecurrence, but for the OnMonth column.
		/// </summary>
		public void SetMonth(object obj)
		{
			if (obj == null)
			{
				return;
			}
			string sTemp = GetValue("OnMonth");
			if (obj is TreeListItem)
			{
				sTemp = ((TreeListItem)obj).Value.ToString();
			}
			else if (obj is string)
			{
				sTemp = (string)obj;
			}
			SetValue("OnMonth", sTemp);
		}
		public void SetMonthUpdate(object obj)
		{
			SetMonth(obj);
		}
		public bool GetGroupSettings()
        {
			return HasSettingsValue("GR");
		}
		public bool GetTotalsAtTopSettings()
        {
			return HasSettingsValue("TT");
		}
		public bool GetTotalsAtBotSettings()
        {
			return HasSettingsValue("TB");
		}
		/// <summary>
		/// Uppercases the stored list and looks for sSetting as a substring. sSetting itself is not
		/// uppercased, so callers must pass uppercase codes. For example, a stored "gr,tb" gives
		/// true for "GR" and false for "TT".
		/// </summary>
		public bool HasSettingsValue(string sSetting)
		{
			bool bValue = false;
			string sValue = GetValue("Settings");
			if (!string.IsNullOrEmpty(sValue))
			{
				sValue = sValue.ToUpper();
				bValue = (sValue.IndexOf(sSetting) >= 0);
			}
			return bValue;
		}
		public void SetGroupSettings(object obj)
        {
			SetSettingsValue(obj, "GR");
		}
		public void SetTotalsAtTopSettings(object obj)
        {
			SetSettingsValue(obj, "TT");
		}
		public void SetTotalsAtBotSettings(object obj)
        {
			SetSettingsValue(obj, "TB");
		}
		/// <summary>
		/// Adds the code only when it is missing, and removes it whenever obj converts to false.
		/// Settings therefore holds each code at most once.
		/// </summary>
		public void SetSettingsValue(object obj, string sSetting)
		{
			bool bMustHave = Globals.StringToBool(obj);
			bool bHaveIt = HasSettingsValue(sSetting);

			string sSettings = GetValue("Settings");

			if (bMustHave && !bHaveIt)
			{
				sSettings = Globals.AddToCommaSepList(sSettings, sSetting, false);
			}
			else if (!bMustHave)
			{
				sSettings = Globals.RemoveFromCommaSepList(sSettings, sSetting);
			}
			SetValue("Settings", sSettings);
		}
		/// <summary>
		/// Copies the two-letter codes from Settings into the display option flags. Timesheet
		/// options also get the ST, SB, ET, EB, OT and OB flags.
		/// </summary>
		public void SetDisplayOptionSettings(RecordsetGridDisplayOptions DisplayOptions)
		{
			if(DisplayOptions == null)
            {
				return;
            }

			DisplayOptions.bGroupRecords = HasSettingsValue("GR");
			DisplayOptions.bTotalsAtTop = HasSettingsValue("TT");
			DisplayOptions.bTotalsAtBot = HasSettingsValue("TB");

			if(DisplayOptions is TimesheetGridDisplayOptions)
            {
				TimesheetGridDisplayOptions options = (TimesheetGridDisplayOptions)DisplayOptions;
				options.bScheduledAtTop = HasSettingsValue("ST");
				options.bScheduledAtBot = HasSettingsValue("SB");
				options.bExceedsScheduleAtTop = HasSettingsValue("ET");
				options.bExceedsScheduleAtBot = HasSettingsValue("EB");
				options.bOvertimeTotalsAtTop = HasSettingsValue("OT");
				options.bOvertimeTotalsAtBot = HasSettingsValue("OB");
			}
		}
		/// <summary>
		/// Takes a DateTime or a string; other types keep the previous LastTestDate. It tests only
		/// the day rule, not Active or the time window. Dates before 1970 leave the last message as
		/// it was.
		/// </summary>
		public void TestDate(object obj)
		{
			if (obj is DateTime)
            {
				LastTestDate = (DateTime)obj;
			}
			else if(obj is string)
            {
				LastTestDate = Globals.StringToDateTime(obj);
			}
			if(LastTestDate.Year < 1970)
            {
				return;
			}
			if (ExportOnThisDay(LastTestDate))
            {
				LastTestResults = "Will run on this date";
				return;
            }
			LastTestResults = "Will not run on this date";
		}
        #region Load, build, save
        /// <summary>
        /// Filters only on Active, using the grid's "Active" filter value.
        /// </summary>
        public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
		{
			string sWhere = "";

			// Show active or notdefault
			AddActiveWhereClause(DisplayOptions.GetFilterValue("Active"), "ScheduledExports.Active", ref sWhere);

			return sWhere;
		}
		/// <summary>
		/// Sorts by name, ascending. It also changes this instance's sDbNameColumn from "[Name]" to
		/// "Name".
		/// </summary>
		public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
		{
			GridColumns Columns = base.InitializeGridColumns(Options);

			// Set up sorting for this recordset
			Columns.sSortDbColumn = "ScheduledExports.[Name]";
			Columns.bSortAscending = true;
			sDbNameColumn = "Name";

			return Columns;
		}
        /// <summary>
        /// The path and directory columns are filled in by GetPropertyObjectValue rather than
        /// selected from the table, so sorting is turned off for them.
        /// </summary>
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
		{
			List<GridColumn> CoreColumns = CreateGridColumnsFromPropertyDescriptors();

			GridColumn dcPath = FindGridColumnByDbName(CoreColumns, "ExportPath_Property");
			if (dcPath != null)
			{
				dcPath.bCanSortBy = false;
			}
			GridColumn dcDir = FindGridColumnByDbName(CoreColumns, "ExportDir_Property");
			if (dcDir != null)
			{
				dcDir.bCanSortBy = false;
			}
			return CoreColumns;
		}
        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
		{
			List<GridColumn> DefaultColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

			this.FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultColumns, "ScheduledExports.[Name]");
			this.FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultColumns, "ExportPath_Property");
			this.FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultColumns, "Recurrence_Property");
			this.FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultColumns, "ScheduledExports.[Active]");
			return DefaultColumns;
		}
		/// <summary>
		/// Adds Frequency to the grid SELECT. Both hidden-column methods keep it out of view.
		/// </summary>
		public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect)
		{
			sSelect += ",\r\n    Frequency";
		}
		/// <summary>
		/// Frequency is always hidden. Name is also hidden when the grid neither groups nor shows
		/// totals at the top.
		/// </summary>
		public override void GetHiddenGroupColumns(out System.Collections.ArrayList HiddenColumns, bool bGroupRecords, bool bTotalsAtTop)
		{
			HiddenColumns = new ArrayList();
			HiddenColumns.Add("Frequency");

			// No group, no totals at top
			if (!bGroupRecords && !bTotalsAtTop)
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
        #endregion Load, build, save

        #region Related functions

        /// <summary>
        /// Does nothing when the new name equals the current one, ignoring case. An empty name
        /// becomes the current name plus " - copy". QueryUniqueName may change the name before it
        /// is saved with Update().
        /// </summary>
        public void RenameAndUpdate(string sNewName)
		{
			string sName = GetName();
			if (string.Compare(sName, sNewName, true) == 0)
			{
				return;
			}
			if (string.IsNullOrEmpty(sNewName))
			{
				sNewName = sName + " - copy";
			}
			sNewName = new ScheduledExportSet(GlobalVars).QueryUniqueName(sNewName);
			SetValue("Name", sNewName);
			Update();
		}
		/// <summary>
		/// Copies every column of the source row, including Active, LastExport and LastResults,
		/// into a newly created record. It then replaces GUID, Name, Created and Modified. Returns
		/// the new GUID, or "" when the source or the new row cannot be loaded.
		/// </summary>
		public string Duplicate(string sRecordId, string sNewName)
		{
			ScheduledExportSet SrcRecordset = new ScheduledExportSet(GlobalVars);
			SrcRecordset.QueryById(sRecordId);
			DataTable SrcDataTable = SrcRecordset.Tables[SrcRecordset.sDbTable];
			if (SrcDataTable == null || SrcDataTable.Rows.Count == 0)
			{
				return "";
			}
			string sSrcName = SrcRecordset.GetName();
			if (string.IsNullOrEmpty(sNewName))
			{
				sNewName = sSrcName + " - copy";
			}
			sNewName = new ScheduledExportSet(GlobalVars).QueryUniqueName(sNewName);

			// Create a new record
			ScheduledExportSet DstRecordset = new ScheduledExportSet(GlobalVars);
			// CreateRecord returns the GUID of a new row, which the lines below fill in.
			string sGUID = DstRecordset.CreateRecord();

			// remove the extra tables and fix the table
			DataTable NewTable = DstRecordset.Tables[SrcRecordset.sDbTable];
			if (NewTable == null || NewTable.Rows.Count == 0)
			{
				return "";
			}
			DateTime dtNow = DateTime.Now;
			string sNow = dtNow.ToShortDateString() + " " + dtNow.ToLongTimeString();

			// Ensure the name is unique
			BaseDataSet queryset = new BaseDataSet(GlobalVars);
			// Checks uniqueness a second time, leaving out the new record's own GUID.
			sNewName = queryset.QueryUniqueName(sNewName, sGUID, this.sDbTable);

			// ItemArray copies values by position, so both tables must have the same columns in
			// the same order.
			NewTable.Rows[0].ItemArray = SrcDataTable.Rows[0].ItemArray;
			NewTable.Rows[0]["GUID"] = sGUID;
			NewTable.Rows[0]["Name"] = sNewName;
			NewTable.Rows[0]["Created"] = sNow;
			NewTable.Rows[0]["Modified"] = sNow;

			DstRecordset.Update();
			return sGUID;
		}
		public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
		{
			List<MenuCmdItem> MenuCmdItems = new List<MenuCmdItem>();   // Declare the main items list
			if (!HasRecord())
			{
				return MenuCmdItems;
			}

			// The Admin submenu is added only when the selected recordset is the ScheduledExports
			// table, ignoring case.
			bool bIsScheduledExports = (SelectedRecordset != null && SelectedRecordset.sDbTable.ToLower() == "scheduledexports");
			MenuCmdItem cmi = new MenuCmdItem("Scheduled export: " + GetName(), Images.EXPORT, SelectedRecordset, this);

			cmi.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));
			cmi.Items.Add(new MenuCmdItem("New scheduled export", Images.ADD, this, typeof(ScheduledExportSet), context: null));
			cmi.Items.Add(new MenuCmdItem("Rename", null, SelectedRecordset, this, prompt: Prompt.PromptForValue("Rename scheduled export", "Enter a new name to proceed.", GetName(), false)));
			cmi.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, prompt: Prompt.YesNoWithDoubleVerification("Delete scheduled export", "Are you sure you want to delete the scheduled export?" + "\r\n" + "    " + GetName() + "\r\n\r\n" + "This cannot be undone." + "\r\n\r\n" + "Do you wish to proceed?", Prompt.sDoubleVerifyYES)));
			cmi.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this, Prompt.PromptForValue("Duplicate scheduled export", "Are you sure you want to duplicate this scheduled export?" + "\r\n" + "Enter a new name to proceed.", GetName() + " - Copy", false)));

			cmi.Items.Add(new MenuCmdItem("-"));
			// These menu texts must exactly match the case labels in PerformMenuItem, which
			// switches on the text.
			cmi.Items.Add(new MenuCmdItem("Run export now", null, SelectedRecordset, this));
			cmi.Items.Add(new MenuCmdItem("Get SQL script", null, SelectedRecordset, this));
			MenuCmdItems.Add(cmi);

			if (bIsScheduledExports)
			{
				MenuCmdItem AdminCmi = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, SelectedRecordset, this);
				AdminCmi.Items.Add(new MenuCmdItem("Scheduled Imports", Images.IMPORT, this, "ShowScheduledImports"));
				AdminCmi.Items.Add(new MenuCmdItem("Scheduled Reports", Images.REPORT, this, "ShowScheduledReports"));
				AdminCmi.Items.Add(new MenuCmdItem("Scheduled Scripts", Images.RECORD_SCRIPT_ENABLED, this, "ShowScheduledScripts"));
				AdminCmi.Items.Add(new MenuCmdItem("-"));
				AdminCmi.Items.Add(new MenuCmdItem("Ftp Connections", Images.EXPORT, this, "ShowFtpConnections"));
				MenuCmdItems.Add(AdminCmi);
			}

			List<MenuCmdItem> CoreMenuCmdItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
			if (CoreMenuCmdItems != null && CoreMenuCmdItems.Count > 0)
			{
				MenuCmdItems.Add(new MenuCmdItem("-"));
				MenuCmdItems.AddRange(CoreMenuCmdItems);
			}
			return MenuCmdItems;
		}
		public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
		{
			return new List<MenuCmdItem>()
			{
				new MenuCmdItem("New scheduled export", Images.ADD, this, typeof(ScheduledExportSet), context: null),
			};
		}
		/// <summary>
		/// Finds the action by menu text. sNewRecordId stays this record's GUID unless Duplicate
		/// returns a different one. Text not listed here goes to the base class.
		/// </summary>
		public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
		{
			PostProcessMenuCmdItem = null;
			sNewRecordId = GetGUID();
			string sGUID = GetGUID();
			string sName = GetName();
			string sResults = "";
			string Sql = "";
			string Error = "";

			switch (sMenuText)
			{
				// The prompt's value replaces the name only when it was entered and is not empty.
				// Otherwise Duplicate gets the current name and makes it unique.
				case ("Duplicate"):
					if (MenuCmdItem != null)
					{
						if (MenuCmdItem.Prompt != null)
						{
							if (MenuCmdItem.Prompt.bValueEntered)
							{
								if (!string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
								{ 
									sName = MenuCmdItem.Prompt.sValue;
								}
							}
						}
					}
					sNewRecordId = Duplicate(sGUID, sName);
					break;
				case ("Rename"):
					if (MenuCmdItem != null)
					{
						if (MenuCmdItem.Prompt != null)
						{
							if (MenuCmdItem.Prompt.bValueEntered)
							{
								if (!string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
								{ 
									sName = MenuCmdItem.Prompt.sValue;
								}
							}
						}
					}
					RenameAndUpdate(sName);
					break;
				// MenuCmdItem must not be null here, because the result dialog is stored in its
				// Prompt.
				case ("Run export now"):
					{
						if (RunExport(out sResults, out Sql, out Error))
						{
							MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Run Export", sResults);
						}
						else
						{
							MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Run Export", "Export results:" + "\r\n\r\n" + Error);
						}
						break;
					}
				// Getting the SQL script runs a full export: the file is written, email is sent
				// and LastExport is saved, all before the SQL text is shown.
				case ("Get SQL script"):
					if (RunExport(out sResults, out Sql, out Error))
					{
						MenuCmdItem.Prompt = Prompt.PromptForValue(GetName(), "SQL Script", Sql, true);
					}
					else
					{
						MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Run Export", "Export results:" + "\r\n\r\n" + Error);
					}
					break;
				default: // core
					base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
					break;
			}
		}
		/// <summary>
		/// Maps each property key to the object the grid shows. SQL fields get 750×600 multiline
		/// editors, and the weekday keys read DaysMap bits 1 to 7. Unknown keys go to the base
		/// class.
		/// </summary>
		public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
		{
			switch (sDbColumn)
			{
				case ("Description_Property"):
					return new MultilineRecordsetTextProperty(this, "Description", 0, 0);
				case ("SqlWhereSrc_Property"):
					return new MultilineRecordsetTextProperty(this, "SqlWhereSrc", 750, 600);
				case ("SqlQuerySrc_Property"):
					return new MultilineRecordsetTextProperty(this, "SqlQuerySrc", 750, 600);
				case ("ColumnLayout_Property"):
					return new MultilineRecordsetTextProperty(this, "ColumnLayout", 750, 600);
				case ("SqlConnectDst_Property"):
					return new MultilineRecordsetTextProperty(this, "SqlConnectDst", 750, 600);
				case ("SqlTableDst_Property"):
					return new MultilineRecordsetTextProperty(this, "SqlTableDst", 750, 600);
				case ("SqlColumnsDst_Property"):
					return new MultilineRecordsetTextProperty(this, "SqlColumnsDst", 750, 600);
				case ("ExportPath_Property"):
					// Shows two spaces as the file name when no path is stored.
					return new FileSavePathProperty(GetValue("ExportPath"), GetExportPathFileNameOnly("  "));
				case ("ExportDir_Property"):
					return GetExportDirectory();
				case ("ExportTime_Property"):
					return GetExportTimeAsText();
				case ("Recurrence_Property"):
					return new TreeListItem(GetRecurrenceAsString(), GetValue("Frequency"));
				case ("Mon_Property"):
					return GetDayOfWeek(1);
				case ("Tue_Property"):
					return GetDayOfWeek(2);
				case ("Wed_Property"):
					return GetDayOfWeek(3);
				case ("Thu_Property"):
					return GetDayOfWeek(4);
				case ("Fri_Property"):
					return GetDayOfWeek(5);
				case ("Sat_Property"):
					return GetDayOfWeek(6);
				case ("Sun_Property"):
					return GetDayOfWeek(7);
				case ("Month_Property"):
					return new TreeListItem(GetMonthAsString(), GetValue("OnMonth"));
				case ("Group_Property"):
					return HasSettingsValue("GR");
				case ("TotalsTop_Property"):
					return HasSettingsValue("TT");
				case ("TotalsBot_Property"):
					return HasSettingsValue("TB");
				case ("ScheduledTop_Property"):
					return HasSettingsValue("ST");
				case ("ScheduledBot_Property"):
					return HasSettingsValue("SB");
				case ("ExceedsTop_Property"):
					return HasSettingsValue("ET");
				case "ExceedsBot_Property":
					return HasSettingsValue("EB");
				case ("OvertimeTop_Property"):
					return HasSettingsValue("OT");
				case ("OvertimeBot_Property"):
					return HasSettingsValue("OB");
				// This key has no "_Property" suffix, matching the descriptor registered under
				// "SequenceNames".
				case "SequenceNames":
					return new MultilineRecordsetTextProperty(this, "SequenceNames", 0, 0);
				case ("FtpConnection_Property"):
					return new TreeListItem(GetFtpConnectionName(), GetFtpConnectionId());
				case ("TestDate_Property"):
					return LastTestDate;
				case ("TestResults_Property"):
					return LastTestResults;
			}
			return base.GetPropertyObjectValue(DisplayOptions, sDbColumn); // core
		}
		/// <summary>
		/// Sends each grid edit to its setter. ExportDir_Property is read-only and ignored. Plain
		/// columns such as FtpRemotePath and GoogleSheetId go to the base class.
		/// </summary>
		public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
		{
			switch (sDbColumn)
			{
				case ("FtpConnection_Property"):
					SetFtpConnectionId(obj); break;
				case ("Description_Property"):
					SetDescription(obj); break;
				case ("SqlWhereSrc_Property"):
					SetSqlWhereSrc(obj); break;
				case ("SqlQuerySrc_Property"):
					SetSqlQuerySrc(obj); break;
				case ("ColumnLayout_Property"):
					SetColumnLayout(obj); break;
				case ("SqlConnectDst_Property"):
					SetSqlConnectDst(obj); break;
				case ("SqlTableDst_Property"):
					SetSqlTableDst(obj); break;
				case ("SqlColumnsDst_Property"):
					SetSqlColumnsDst(obj); break;
				case ("ExportPath_Property"):
					SetExportPath(obj); break;
				case ("ExportDir_Property"):
					break;
				case ("ExportTime_Property"):
					SetExportTime(obj); break;
				case ("Recurrence_Property"):
					SetRecurrenceUpdate(obj); break;
				case ("Mon_Property"):
					SetDayOfWeek(obj, 1); break;
				case ("Tue_Property"):
					SetDayOfWeek(obj, 2); break;
				case ("Wed_Property"):
					SetDayOfWeek(obj, 3); break;
				case ("Thu_Property"):
					SetDayOfWeek(obj, 4); break;
				case ("Fri_Property"):
					SetDayOfWeek(obj, 5); break;
				case ("Sat_Property"):
					SetDayOfWeek(obj, 6); break;
				case ("Sun_Property"):
					SetDayOfWeek(obj, 7); break;
				case ("Month_Property"):
					SetMonth(obj); break;
				case ("Group_Property"):
					SetSettingsValue(obj, "GR"); break;
				case ("TotalsTop_Property"):
					SetSettingsValue(obj, "TT"); break;
				case ("TotalsBot_Property"):
					SetSettingsValue(obj, "TB"); break;
				case ("ScheduledTop_Property"):
					SetSettingsValue(obj, "ST"); break;
				case ("ScheduledBot_Property"):
					SetSettingsValue(obj, "SB"); break;
				case ("ExceedsTop_Property"):
					SetSettingsValue(obj, "ET"); break;
				case ("ExceedsBot_Property"):
					SetSettingsValue(obj, "EB"); break;
				case ("OvertimeTop_Property"):
					SetSettingsValue(obj, "OT"); break;
				case ("OvertimeBot_Property"):
					SetSettingsValue(obj, "OB"); break;
				case ("TestDate_Property"):
					TestDate(obj); break;
				default:
					base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj); break; // core
			}
		}
		/// <summary>
		/// Dropdown choices for Recurrence, Month and FTP connection. The FTP list is loaded with a
		/// none entry, because the third argument is true.
		/// </summary>
		public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
		{
			switch (sDbColumn)
			{
				case ("Recurrence_Property"):
					return GetRecurrenceChoices();
				case ("Month_Property"):
					return Globals.GetMonthChoices();
				case ("FtpConnection_Property"):
					FtpConnectionsSet FtpSet = new FtpConnectionsSet(GlobalVars);
					FtpSet.QueryAll();
					return FtpSet.GetPropertyComboBoxListChoices("", false, true);
			}

			return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
		}
		/// <summary>
		/// The descriptor list depends on the Frequency stored when it is built. Weekday rows
		/// appear only for weekly (1), Month only for yearly (3), and Day of month for monthly or
		/// yearly. Frequency 0 shows no weekday rows, although ExportOnThisDay still checks DaysMap
		/// for it.
		/// </summary>
		public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
		{
			List<RecordsetPropertyDescriptor> aProps = base.GetPropertyDescriptors();

			int Frequency = GetRecurrence();
			bool bWeekly = (Frequency == 1);
			bool bMonthly = (Frequency == 2);
			bool bYearly = (Frequency == 3);

			// SchedulerExports fields
			aProps.Add(new RecordsetPropertyDescriptor(this, "Name", "Name",
				new Attribute[] {new CategorySorterAttribute("Name and Description", 1, 8),
					new DescriptionAttribute("Scheduled export name"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(1),
				}
			));
			
			// The "_Property" key sends reads and writes through the multiline editor cases of
			// GetPropertyObjectValue and SetPropertyObjectValue.
			aProps.Add(new RecordsetPropertyDescriptor(this, "Description", "Description_Property",
				new Attribute[] {new CategorySorterAttribute("Name and Description", 1, 8),
					new DescriptionAttribute("Details about the export"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(2),
					new TypeConverterAttribute(typeof(TextValueStringConverter)),
				}
			));
			
			aProps.Add(new RecordsetPropertyDescriptor(this, "Active", "Active",
				new Attribute[] {new CategorySorterAttribute("Name and Description", 1, 8),
					new DescriptionAttribute("Should the export be run periodically"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(3),
					new ColumnValueTypeAttribute(typeof(bool)),
					new TypeConverterAttribute(typeof(YesNoConverter)),
				}
			));
			
			aProps.Add(new RecordsetPropertyDescriptor(this, "Email", "Email",
				new Attribute[] {new CategorySorterAttribute("Name and Description", 1, 8),
					new DescriptionAttribute("Send the exported file to this address"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(5),
				}
			));
			
			// Edited through SetExportPath, which accepts a string or a path control's Text.
			aProps.Add(new RecordsetPropertyDescriptor(this, "Export path", "ExportPath_Property",
				new Attribute[] {new CategorySorterAttribute("Export Information", 2, 8),
					new DescriptionAttribute("Where to put the results when running the export"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(1),
					new TypeConverterAttribute(typeof(TextValueStringConverter)),
				}
			));

			// Read-only, because its value is derived from Export path.
			aProps.Add(new RecordsetPropertyDescriptor(this, "Export directory", "ExportDir_Property",
				new Attribute[] {new CategorySorterAttribute("Export Information", 2, 8),
					new DescriptionAttribute("Where to put the results when running the export"),
					new BrowsableAttribute(true),
					new ReadOnlyAttribute(true),
					new PropertyOrderAttribute(2),
				}
			));

			// Matches the FtpConnection_Property cases in GetPropertyComboBoxListChoices,
			// GetPropertyObjectValue and SetPropertyObjectValue.
			aProps.Add(new RecordsetPropertyDescriptor(this, "FTP connection", "FtpConnection_Property",
				new Attribute[] {new CategorySorterAttribute("Export Information", 2, 8),
					new DescriptionAttribute("FTP connection to use for file transfer"),
					new BrowsableAttribute(true),
					new TypeConverterAttribute(typeof(DropdownTypeConverter)),
					new PropertyOrderAttribute(5),
				}
			));

			// A plain column read and written by the base class. When it is empty, the local file
			// name is used as the remote path.
			aProps.Add(new RecordsetPropertyDescriptor(this, "FTP remote path", "FtpRemotePath",
				new Attribute[] {new CategorySorterAttribute("Export Information", 2, 8),
					new DescriptionAttribute("Remote file path on the FTP server"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(6),
				}
			));

			aProps.Add(new RecordsetPropertyDescriptor(this, "Google Sheet Id", "GoogleSheetId",
				new Attribute[] {new CategorySorterAttribute("Export Information", 2, 8),
					new DescriptionAttribute("Get Google Sheet ID from Google Drive URL"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(10),
				}
			));

			aProps.Add(new RecordsetPropertyDescriptor(this, "Google Sheet Name", "GoogleSheetName",
				new Attribute[] {new CategorySorterAttribute("Export Information", 2, 8),
					new DescriptionAttribute("Sheet name to export to. Sheet will be overwritten"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(11),
				}
			));

			aProps.Add(new RecordsetPropertyDescriptor(this, "Google Drive Folder", "GoogleDriveFolder",
				new Attribute[] {new CategorySorterAttribute("Export Information", 2, 8),
					new DescriptionAttribute("Google Drive folder of sheet to be overwritten"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(12),
				}
			));

			// Shown as yes/no; GetExportPathnameWithOptions adds the date only when the stored
			// value is 1.
			aProps.Add(new RecordsetPropertyDescriptor(this, "Add date to export name", "ExportPathAdd",
				new Attribute[] {new CategorySorterAttribute("Export Information", 2, 8),
					new DescriptionAttribute("Add the current date to the export filename so it will be unique"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(20),
					new ColumnValueTypeAttribute(typeof(bool)),
					new TypeConverterAttribute(typeof(YesNoConverter)),
				}
			));

			// A table name registered for CreateRecordSetFromTable, or "timesheet", which
			// BuildExportDataTable treats on its own.
			aProps.Add(new RecordsetPropertyDescriptor(this, "Data table", "SqlTableSrc",
				new Attribute[] {new CategorySorterAttribute("Database query", 3, 8),
					new DescriptionAttribute("Query this data table"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(1),
				}
			));

			aProps.Add(new RecordsetPropertyDescriptor(this, "Filter string", "SqlWhereSrc_Property",
				new Attribute[] {new CategorySorterAttribute("Database query", 3, 8),
					new DescriptionAttribute("Query this data table"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(2),
					new TypeConverterAttribute(typeof(TextValueStringConverter))
				}
			));
			aProps.Add(new RecordsetPropertyDescriptor(this, "Column layout", "ColumnLayout_Property",
				new Attribute[] {new CategorySorterAttribute("Database query", 3, 8),
					new DescriptionAttribute("Query this data table"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(3),
					new TypeConverterAttribute(typeof(TextValueStringConverter)),
				}
			));

			aProps.Add(new RecordsetPropertyDescriptor(this, "SQL source query", "SqlQuerySrc_Property",
				new Attribute[] {new CategorySorterAttribute("Database query", 3, 8),
					new DescriptionAttribute("Full SQL script to query database"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(10),
					new TypeConverterAttribute(typeof(TextValueStringConverter)),
				}
			));
			
			// Each setting in this category is stored as a two-letter code in the Settings column
			// through SetSettingsValue.
			aProps.Add(new RecordsetPropertyDescriptor(this, "Group records", "Group_Property",
				new Attribute[] {new CategorySorterAttribute("Grid settings", 4, 8),
					new DescriptionAttribute("Group records in export file"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(1),
					new ColumnValueTypeAttribute(typeof(bool)),
					new TypeConverterAttribute(typeof(YesNoConverter)),
				}
			));
			
			aProps.Add(new RecordsetPropertyDescriptor(this, "Totals at top", "TotalsTop_Property",
				new Attribute[] {new CategorySorterAttribute("Grid settings", 4, 8),
					new DescriptionAttribute("Group records in export file"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(2),
					new ColumnValueTypeAttribute(typeof(bool)),
					new TypeConverterAttribute(typeof(YesNoConverter)),
				}
			));
			
			aProps.Add(new RecordsetPropertyDescriptor(this, "Totals at bottom", "TotalsBot_Property",
				new Attribute[] {new CategorySorterAttribute("Grid settings", 4, 8),
					new DescriptionAttribute("Group records in export file"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(3),
					new ColumnValueTypeAttribute(typeof(bool)),
					new TypeConverterAttribute(typeof(YesNoConverter)),
				}
			));
			// These timesheet flags take effect only when the display options are
			// TimesheetGridDisplayOptions.
			aProps.Add(new RecordsetPropertyDescriptor(this, "Scheduled totals at top", "ScheduledTop_Property",
				new Attribute[] {new CategorySorterAttribute("Grid settings", 4, 8),
					new DescriptionAttribute("Group records in export file"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(4),
					new ColumnValueTypeAttribute(typeof(bool)),
					new TypeConverterAttribute(typeof(YesNoConverter)),
				}
			));
			
			aProps.Add(new RecordsetPropertyDescriptor(this, "Scheduled totals at bottom", "ScheduledBot_Property",
				new Attribute[] {new CategorySorterAttribute("Grid settings", 4, 8),
					new DescriptionAttribute("Group records in export file"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(5),
					new ColumnValueTypeAttribute(typeof(bool)),
					new TypeConverterAttribute(typeof(YesNoConverter)),
				}
			));
			
			aProps.Add(new RecordsetPropertyDescriptor(this, "Exceeds schedule at top", "ExceedsTop_Property",
				new Attribute[] {new CategorySorterAttribute("Grid settings", 4, 8),
					new DescriptionAttribute("Group records in export file"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(6),
					new ColumnValueTypeAttribute(typeof(bool)),
					new TypeConverterAttribute(typeof(YesNoConverter)),
				}
			));
			
			aProps.Add(new RecordsetPropertyDescriptor(this, "Exceeds schedule at bottom", "ExceedsBot_Property",
				new Attribute[] {new CategorySorterAttribute("Grid settings", 4, 8),
					new DescriptionAttribute("Group records in export file"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(7),
					new ColumnValueTypeAttribute(typeof(bool)),
					new TypeConverterAttribute(typeof(YesNoConverter)),
				}
			));
			aProps.Add(new RecordsetPropertyDescriptor(this, "Overtime totals at top", "OvertimeTop_Property",
				new Attribute[] {new CategorySorterAttribute("Grid settings", 4, 8),
				new DescriptionAttribute("Group records in export file"),
				new BrowsableAttribute(true),
				new PropertyOrderAttribute(8),
				new ColumnValueTypeAttribute(typeof(bool)),
				new TypeConverterAttribute(typeof(YesNoConverter)),
				}
			));
			aProps.Add(new RecordsetPropertyDescriptor(this, "Overtime totals at bottom", "OvertimeBot_Property",
				new Attribute[] {new CategorySorterAttribute("Grid settings", 4, 8),
				new DescriptionAttribute("Group records in export file"),
				new BrowsableAttribute(true),
				new PropertyOrderAttribute(9),
				new ColumnValueTypeAttribute(typeof(bool)),
				new TypeConverterAttribute(typeof(YesNoConverter)),
				}
			));
			// Recurrence changes which Schedule rows this method adds, because it reads Frequency
			// when building the list.
			aProps.Add(new RecordsetPropertyDescriptor(this, "Recurrence", "Recurrence_Property",
				new Attribute[] {new CategorySorterAttribute("Schedule", 5, 8),
					new DescriptionAttribute("Run this export periodically at this time"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(1),
				}
			));
			// Weekday rows appear only for weekly, Frequency 1.
			if (bWeekly)
			{
				aProps.Add(new RecordsetPropertyDescriptor(this, "Monday", "Mon_Property",
					new Attribute[] {new CategorySorterAttribute("Schedule", 5, 8),
						new DescriptionAttribute("Run this export on Mondays"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(10),
						new ColumnValueTypeAttribute(typeof(bool)),
						new TypeConverterAttribute(typeof(YesNoConverter)),
					}
				));
				
				aProps.Add(new RecordsetPropertyDescriptor(this, "Tuesday", "Tue_Property",
					new Attribute[] {new CategorySorterAttribute("Schedule", 5, 8),
						new DescriptionAttribute("Run this export on Tuesdays"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(11),
						new ColumnValueTypeAttribute(typeof(bool)),
						new TypeConverterAttribute(typeof(YesNoConverter)),
					}
				));

				aProps.Add(new RecordsetPropertyDescriptor(this, "Wednesday", "Wed_Property",
					new Attribute[] {new CategorySorterAttribute("Schedule", 5, 8),
						new DescriptionAttribute("Run this export on Wednesday"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(12),
						new ColumnValueTypeAttribute(typeof(bool)),
						new TypeConverterAttribute(typeof(YesNoConverter)),
					}
				));

				aProps.Add(new RecordsetPropertyDescriptor(this, "Thursday", "Thu_Property",
					new Attribute[] {new CategorySorterAttribute("Schedule", 5, 8),
						new DescriptionAttribute("Run this export on Thursday"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(13),
						new ColumnValueTypeAttribute(typeof(bool)),
						new TypeConverterAttribute(typeof(YesNoConverter)),
					}
				));
				
				aProps.Add(new RecordsetPropertyDescriptor(this, "Friday", "Fri_Property",
					new Attribute[] {new CategorySorterAttribute("Schedule", 5, 8),
						new DescriptionAttribute("Run this export on Friday"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(14),
						new ColumnValueTypeAttribute(typeof(bool)),
						new TypeConverterAttribute(typeof(YesNoConverter)),
					}
				));
				
				aProps.Add(new RecordsetPropertyDescriptor(this, "Saturday", "Sat_Property",
					new Attribute[] {new CategorySorterAttribute("Schedule", 5, 8),
						new DescriptionAttribute("Run this export on Saturday"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(15),
						new ColumnValueTypeAttribute(typeof(bool)),
						new TypeConverterAttribute(typeof(YesNoConverter)),
					}
				));
				
				aProps.Add(new RecordsetPropertyDescriptor(this, "Sunday", "Sun_Property",
					new Attribute[] {new CategorySorterAttribute("Schedule", 5, 8),
						new DescriptionAttribute("Run this export on Sunday"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(16),
						new ColumnValueTypeAttribute(typeof(bool)),
						new TypeConverterAttribute(typeof(YesNoConverter)),
					}
				));
			}
			
			// Month is shown only for yearly, Frequency 3.
			if (bYearly)
			{
				aProps.Add(new RecordsetPropertyDescriptor(this, "Month of year", "Month_Property",
					new Attribute[] {new CategorySorterAttribute("Schedule", 5, 8),
						new DescriptionAttribute("Which month of each year should the export be run"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(20),
					}
				));
			}
			
			// Day of month edits OnDay directly as a plain column.
			if (bMonthly || bYearly)
			{
				aProps.Add(new RecordsetPropertyDescriptor(this, "Day of month", "OnDay",
					new Attribute[] {new CategorySorterAttribute("Schedule", 5, 8),
						new DescriptionAttribute("Which day of each month should the export be run"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(30),
					}
				));
			}
			
			aProps.Add(new RecordsetPropertyDescriptor(this, "Export time", "ExportTime_Property",
				new Attribute[] {new CategorySorterAttribute("Schedule", 5, 8),
					new DescriptionAttribute("What time of day should this be run"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(40),
				}
			));
			
			// When every listed name matches an existing export, running this record runs those
			// exports instead of its own.
			aProps.Add(new RecordsetPropertyDescriptor(this, "Sequence names", "SequenceNames",
				new Attribute[] {new CategorySorterAttribute("Sequence", 6, 8),
					new DescriptionAttribute("Run all named records in a sequence"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(1),
					new TypeConverterAttribute(typeof(TextValueStringConverter)),
				}
			));
			
			// Written by RunExport after a successful export, in the user's time zone.
			aProps.Add(new RecordsetPropertyDescriptor(this, "Last export", "LastExport",
				new Attribute[] {new CategorySorterAttribute("Results", 7, 8),
					new DescriptionAttribute("When was the last export"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(1),
				}
			));

			aProps.Add(new RecordsetPropertyDescriptor(this, "Export results", "LastResults",
				new Attribute[] {new CategorySorterAttribute("Results", 7, 8),
					new DescriptionAttribute("When was the last export"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(2),
				}
			));
			// Setting a date calls TestDate, which shows the day-rule verdict in Test results.
			aProps.Add(new RecordsetPropertyDescriptor(this, "Test date", "TestDate_Property",
				new Attribute[] {new CategorySorterAttribute("Results", 7, 8),
					new DescriptionAttribute("Try this date"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(3),
					new PropertyTypeAttribute(typeof(DateTime)),
					new ColumnValueTypeAttribute(typeof(DateTime)),
				}
			));
			// Read-only; TestDate is the only method that writes this value.
			aProps.Add(new RecordsetPropertyDescriptor(this, "Test results", "TestResults_Property",
				new Attribute[] {new CategorySorterAttribute("Results", 7, 8),
					new DescriptionAttribute("Results of test"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(4),
					new ReadOnlyAttribute(true),
				}
			));

			return aProps;
		}
        #endregion Related functions
    }
}
