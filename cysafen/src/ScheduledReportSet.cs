/*
 * Stores report schedules in the ReportSchedules table through an OleDb adapter, decides for each
 * schedule whether its report is due, and runs it. RunScheduledReports reloads every schedule. For
 * each one, ShouldRunReport checks the Active flag, a window of one hour either side of
 * ReportTime, and the day rule chosen by Frequency. HasRunReport then consults a per-day status
 * through EmailStatusSet before RunReport is called. RunReport first calls CanRunReport, which
 * validates paths, loads the report and puts the schedule's filter onto
 * PerformOperationsDisplayOptions; it then exports, optionally uploads over FTP, and emails the
 * file. The rest maps record columns to property-grid values, grid columns and context-menu
 * commands such as Rename, Duplicate and Run report now.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Threading;

namespace cysafen
{
	/// <summary>
	/// RunScheduledReports loads a separate instance per GUID before calling ShouldRunReport,
	/// HasRunReport and RunReport, because those methods read single column values of the
	/// instance's record through GetValue.
	/// </summary>
	public class ScheduledReportSet : BaseDataSet
	{
		/// <summary>
		/// Last date entered in the Test date property. It is held in memory only, is not part of
		/// the Insert or Update commands, and starts at the default DateTime of year 1.
		/// </summary>
		public DateTime LastTestDate = new DateTime();
		/// <summary>
		/// Text shown by the read-only Test results property. Only TestDate assigns it, and it
		/// stays empty until a test date from 1970 onward is entered.
		/// </summary>
		public string LastTestResults = "";
		// Constructor method

		public ScheduledReportSet(GlobalVars gv)
			: base(gv)
		{
			// Specify the name of the database table associated with this class
			sDbTable = "ReportSchedules";

			// Specify the display name to use for the database record, etc. used for record names during deletion, etc.
			sDbNameColumn = "[Name]";

			// Specify that the device name needs to be checked/verified to be unique before updates are performed
			bEnsureUniqueName = true;

			// Specify the image to display with this data type in the interface
			sImageName = Images.RECORD_SCHEDULEDREPORT_ENABLED;

			// Name to display for the record type. Examples: employee test, company, etc.  
			sDisplayName = "Scheduled report";

			// Name to display for the plural. Examples: company tests, companies, etc.
			sDisplayNamePlural = "Scheduled reports";

			// Description for the table / record
			sDisplayDesc = "Run reports on a recurring day and time";

			// Set the default order for this table in the explorer interface. If empty, defaults to name order
			sDbOrderBy = "ReportSchedules.[Name]";

			// The select returns every column, so the adapter's table holds all the source columns
			// that the Insert and Update parameters name.
			SelectCommand = new OleDbCommand("SELECT * FROM ReportSchedules ORDER BY Name", Connection);
			SelectCommand.CommandTimeout = 30;
			DataAdapter.SelectCommand = SelectCommand;

			// Set up the command for Update
			UpdateCommand = new OleDbCommand("UPDATE ReportSchedules SET Modified = ?, [Name] = ?, Description = ?, Active = ?, ReportPath = ?, ExportPath = ?, ExportFormat = ?, FilterSql = ?, FilterText = ?, FilterStartDate = ?, FilterEndDate = ?, ReportTime = ?, Summary = ?, Frequency = ?, DaysMap = ?, OnDay = ?, OnNthTime = ?, OnDayOfWeek = ?, OnMonth = ?, DayType = ?, Email = ?, FtpConnectionID = ?, FtpRemotePath = ?, AfterScriptID = ?, AfterActionMap = ? WHERE (GUID = ?)", Connection);
			// OleDb binds ? placeholders by position, not by parameter name. These Add calls must
			// stay in the same order as the SET list, with GUID last to fill the WHERE clause: 26
			// parameters for 26 placeholders. The last constructor argument names the DataTable
			// column the adapter reads each value from.
			UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 1073741823, "Description"));
			// Active and Summary are 4-byte integers holding 0 or 1. Frequency, DaysMap and the
			// On* columns below carry the day rules that ReportOnThisDay reads.
			UpdateCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ReportPath", OleDbType.VarWChar, 255, "ReportPath"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ExportPath", OleDbType.VarWChar, 255, "ExportPath"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ExportFormat", OleDbType.Integer, 4, "ExportFormat"));
			UpdateCommand.Parameters.Add(new OleDbParameter("FilterSql", OleDbType.VarWChar, 1073741823, "FilterSql"));
			UpdateCommand.Parameters.Add(new OleDbParameter("FilterText", OleDbType.VarWChar, 1073741823, "FilterText"));
			// FilterStartDate and FilterEndDate are bound as text, while ReportTime, Created and
			// Modified are bound as timestamps.
			UpdateCommand.Parameters.Add(new OleDbParameter("FilterStartDate", OleDbType.VarWChar, 255, "FilterStartDate"));
			UpdateCommand.Parameters.Add(new OleDbParameter("FilterEndDate", OleDbType.VarWChar, 255, "FilterEndDate"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ReportTime", OleDbType.DBTimeStamp, 8, "ReportTime"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Summary", OleDbType.Integer, 4, "Summary"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Frequency", OleDbType.Integer, 4, "Frequency"));
			// DaysMap is a bit set over weekdays: bit 1 is Monday through bit 7 Sunday, and bit 0
			// is not used by the weekday toggles.
			UpdateCommand.Parameters.Add(new OleDbParameter("DaysMap", OleDbType.Integer, 4, "DaysMap"));
			UpdateCommand.Parameters.Add(new OleDbParameter("OnDay", OleDbType.Integer, 4, "OnDay"));
			UpdateCommand.Parameters.Add(new OleDbParameter("OnNthTime", OleDbType.Integer, 4, "OnNthTime"));
			UpdateCommand.Parameters.Add(new OleDbParameter("OnDayOfWeek", OleDbType.Integer, 4, "OnDayOfWeek"));
			UpdateCommand.Parameters.Add(new OleDbParameter("OnMonth", OleDbType.Integer, 4, "OnMonth"));
			UpdateCommand.Parameters.Add(new OleDbParameter("DayType", OleDbType.Integer, 4, "DayType"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Email", OleDbType.VarWChar, 255, "Email"));
			UpdateCommand.Parameters.Add(new OleDbParameter("FtpConnectionID", OleDbType.VarWChar, 255, "FtpConnectionID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("FtpRemotePath", OleDbType.VarWChar, 255, "FtpRemotePath"));
			UpdateCommand.Parameters.Add(new OleDbParameter("AfterScriptID", OleDbType.VarWChar, 255, "AfterScriptID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("AfterActionMap", OleDbType.VarWChar, 255, "AfterActionMap"));
			UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

			// Set up the command for add new record
			InsertCommand = new OleDbCommand("INSERT INTO ReportSchedules ([GUID], [Created], [Modified], [Name], Description, Active, ReportPath, ExportPath, ExportFormat, FilterSql, FilterText, FilterStartDate, FilterEndDate, ReportTime, Summary, Frequency, DaysMap, OnDay, OnNthTime, OnDayOfWeek, OnMonth, DayType, Email, FtpConnectionID, FtpRemotePath, AfterScriptID, AfterActionMap) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);
			// The 27 parameters follow the INSERT column list one to one. Unlike the update, GUID
			// and Created come first. A new row must already hold its GUID, because this command
			// generates none.
			InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
			InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
			InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
			InsertCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
			InsertCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 1073741823, "Description"));
			InsertCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
			InsertCommand.Parameters.Add(new OleDbParameter("ReportPath", OleDbType.VarWChar, 255, "ReportPath"));
			InsertCommand.Parameters.Add(new OleDbParameter("ExportPath", OleDbType.VarWChar, 255, "ExportPath"));
			InsertCommand.Parameters.Add(new OleDbParameter("ExportFormat", OleDbType.Integer, 4, "ExportFormat"));
			InsertCommand.Parameters.Add(new OleDbParameter("FilterSql", OleDbType.VarWChar, 1073741823, "FilterSql"));
			InsertCommand.Parameters.Add(new OleDbParameter("FilterText", OleDbType.VarWChar, 1073741823, "FilterText"));
			InsertCommand.Parameters.Add(new OleDbParameter("FilterStartDate", OleDbType.VarWChar, 255, "FilterStartDate"));
			InsertCommand.Parameters.Add(new OleDbParameter("FilterEndDate", OleDbType.VarWChar, 255, "FilterEndDate"));
			InsertCommand.Parameters.Add(new OleDbParameter("ReportTime", OleDbType.DBTimeStamp, 8, "ReportTime"));
			InsertCommand.Parameters.Add(new OleDbParameter("Summary", OleDbType.Integer, 4, "Summary"));
			InsertCommand.Parameters.Add(new OleDbParameter("Frequency", OleDbType.Integer, 4, "Frequency"));
			InsertCommand.Parameters.Add(new OleDbParameter("DaysMap", OleDbType.Integer, 4, "DaysMap"));
			InsertCommand.Parameters.Add(new OleDbParameter("OnDay", OleDbType.Integer, 4, "OnDay"));
			InsertCommand.Parameters.Add(new OleDbParameter("OnNthTime", OleDbType.Integer, 4, "OnNthTime"));
			InsertCommand.Parameters.Add(new OleDbParameter("OnDayOfWeek", OleDbType.Integer, 4, "OnDayOfWeek"));
			InsertCommand.Parameters.Add(new OleDbParameter("OnMonth", OleDbType.Integer, 4, "OnMonth"));
			InsertCommand.Parameters.Add(new OleDbParameter("DayType", OleDbType.Integer, 4, "DayType"));
			InsertCommand.Parameters.Add(new OleDbParameter("Email", OleDbType.VarWChar, 255, "Email"));
			InsertCommand.Parameters.Add(new OleDbParameter("FtpConnectionID", OleDbType.VarWChar, 255, "FtpConnectionID"));
			InsertCommand.Parameters.Add(new OleDbParameter("FtpRemotePath", OleDbType.VarWChar, 255, "FtpRemotePath"));
			InsertCommand.Parameters.Add(new OleDbParameter("AfterScriptID", OleDbType.VarWChar, 255, "AfterScriptID"));
			InsertCommand.Parameters.Add(new OleDbParameter("AfterActionMap", OleDbType.VarWChar, 255, "AfterActionMap"));

			// Set up the command for Delete
			DeleteCommand = new OleDbCommand("DELETE FROM ReportSchedules WHERE ([GUID] = ?)", Connection);
			// The delete matches on GUID alone, so every row sharing that GUID is removed.
			DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

			// DataAdapter.Update uses InsertCommand for added rows, UpdateCommand for modified
			// rows and DeleteCommand for deleted rows, so all three are attached before any Update
			// call. SelectCommand is assigned a second time here along with them.
			DataAdapter.SelectCommand = SelectCommand;
			DataAdapter.UpdateCommand = UpdateCommand;
			DataAdapter.InsertCommand = InsertCommand;
			DataAdapter.DeleteCommand = DeleteCommand;
		}

		protected override BaseDataSet CreateInstance()
		{
			// Gives the base class a new, empty instance bound to the same GlobalVars; the
			// constructor only sets up commands, so no rows are carried over.
			return new ScheduledReportSet(GlobalVars);
		}

		// Specify the default values that should be placed in certain columns whenever a new record is created
		override public void InitRowEnd(ref DataRow NewRow)
		{
        	// A new record gets Frequency 0 and DaysMap 0. ReportOnThisDay treats Frequency 0 like
        	// weekly, and no DaysMap bit is set, so the record is active but never due until a
        	// weekday bit is switched on. The grid shows those toggles only once Recurrence is
        	// Weekly.
        	NewRow["Active"] = "1";
        	NewRow["ExportFormat"] = "0";
        	NewRow["Summary"] = "0";
        	NewRow["Frequency"] = "0";
        	NewRow["DaysMap"] = "0";
        	NewRow["OnDay"] = "0";
        	NewRow["OnNthTime"] = "0";
        	NewRow["OnDayOfWeek"] = "0";
        	NewRow["OnMonth"] = "0";
        	NewRow["DayType"] = "0";
		}

		#region FTP Connection

		public string GetFtpConnectionId()
		{
			// An empty value means no FTP upload for this schedule. RunReport and CanRunReport
			// decide this through HasFtpConnection.
			return GetValue("FtpConnectionID");
		}

		public string GetFtpRemotePath()
		{
			return GetValue("FtpRemotePath");
		}

		public bool HasFtpConnection()
		{
			return !string.IsNullOrEmpty(GetFtpConnectionId());
		}

		public FtpConnectionsSet LoadFtpConnection()
		{
			// Looks up the FtpConnectionsSet record by the stored ID; callers in this class treat
			// a null result as a missing record.
			return FtpConnectionsSet.LoadById(GlobalVars, GetFtpConnectionId());
		}

		public string GetFtpConnectionName()
		{
			FtpConnectionsSet conn = LoadFtpConnection();
			// A connection record that can't be loaded shows as an empty name in the FTP
			// connection property instead of raising an error.
			if (conn == null) return "";
			return conn.GetValue("Name");
		}

		public void SetFtpConnectionId(object obj)
		{
			// A null value leaves the stored ID unchanged.
			if (obj == null) return;
			// Dropdown selections arrive as TreeListItem, whose Value holds the ID; anything else
			// is used through ToString.
			string value = (obj is TreeListItem) ? ((TreeListItem)(obj)).Value.ToString() : obj.ToString();
			// Picking the sNoItems entry, compared without regard to case, stores null, which
			// makes HasFtpConnection false and turns the upload off.
			if (string.Compare(value, sNoItems, true) == 0) { SetValue("FtpConnectionID", null); return; }
			SetValue("FtpConnectionID", value);
		}

		#endregion

		#region Report to file...

		public void RunScheduledReports(out string sReportStatus, out string sError)
		{
			// Both outputs start empty and gather one entry per report run, so an empty
			// sReportStatus after return means no report was exported.
			sReportStatus = "";
			sError = "";

			// The shared schedule list on GlobalVars is refreshed first, so schedules added or
			// changed since the last pass are seen. A null result ends the pass with nothing run.
			GlobalVars.GlobalReportScheduleSet = GetGlobalReportScheduleSet(true);
			if (GlobalVars.GlobalReportScheduleSet == null) return;

			DataTable tbl = GlobalVars.GlobalReportScheduleSet.Tables[GlobalVars.GlobalReportScheduleSet.sDbTable];
			// No table or no rows means there are no schedules, and both outputs stay empty.
			if (tbl == null || tbl.Rows.Count == 0) return;

			foreach (DataRow row in tbl.Rows)
			{
				string sGUID = row["GUID"].ToString();
				// Each schedule is reloaded into its own ScheduledReportSet by GUID, since the due
				// checks and RunReport work on the instance they are called on. A schedule that
				// can't be loaded is skipped.
				ScheduledReportSet reportSchedule = GetReportScheduleSet(sGUID, true);
				if (reportSchedule == null) continue;
				// The due test comes before HasRunReport, so the per-day status in EmailStatusSet
				// is only consulted for schedules whose day and time window match. The window is
				// two hours wide, so repeated passes see the same schedule as due many times;
				// HasRunReport is the check that stops a second run.
				if (reportSchedule.ShouldRunReport())
				{
					if (!reportSchedule.HasRunReport())
					{
						string sEachReportStatus = "";
						string sEachError = "";
						// A failed report doesn't stop the loop: its error is collected and the
						// next schedule is tried.
						reportSchedule.RunReport(out sEachReportStatus, out sEachError);
						if (!string.IsNullOrEmpty(sEachReportStatus))
						{
							// Statuses are joined by a single line break, while errors below are
							// separated by a blank line.
							if (!string.IsNullOrEmpty(sReportStatus)) sReportStatus += "\r\n";
							sReportStatus += sEachReportStatus;
						}
						if (!string.IsNullOrEmpty(sEachError))
						{
							if (!string.IsNullOrEmpty(sError)) sError += "\r\n\r\n";
							sError += sEachError;
						}

						// Sleep(0) gives up the rest of this thread's time slice between reports.
						Thread.Sleep(0);
					}
					else
					{
						// The report has already been run.  Don't run the same scheduled report twice.
					}
				}

			}
		}

		public bool ShouldRunReport()
		{
			// An inactive schedule is never due, whatever its time or day settings.
			if (!GetActive()) return false;

			BaseDataSet baseDataSet = new BaseDataSet(GlobalVars);
			// Both checks below receive this same converted time, so the time window and the day
			// rule agree on which day it is.
			DateTime CheckTime = baseDataSet.ConvertDateWithUserTimeZone(DateTime.Now, false); // Get the current time, adjust to the current user's time

			// The day rule, which for Frequency 4 queries pay periods, is only evaluated inside
			// the time window.
			if (!ReportAtThisTime(CheckTime)) return false;
			return ReportOnThisDay(CheckTime);
		}

		/// <summary>
		/// Only the hour, minute and second of ReportTime matter: they are moved onto CheckTime's
		/// date, and the window is 60 minutes either side, inclusive. Example: ReportTime 08:00 is
		/// true from 07:00 to 09:00, so 08:45 matches and 09:30, 90 minutes away, doesn't. The
		/// window doesn't cross midnight: for 23:30, a check at 00:15 compares against 23:30 of the
		/// new day, 1395 minutes away, and returns false.
		/// </summary>
		public bool ReportAtThisTime(DateTime CheckTime)
		{
			// An unset or unparseable ReportTime comes back as the default DateTime, so the window
			// is then centred on midnight, 00:00 to 01:00.
			DateTime TimeOfDay = GetReportTime();

			// Put todays date with the specified time of day.
			TimeOfDay = new DateTime(CheckTime.Year, CheckTime.Month, CheckTime.Day, TimeOfDay.Hour, TimeOfDay.Minute, TimeOfDay.Second);

			// Check if current time is within 60 minutes of the specified time.
			return Math.Abs((CheckTime - TimeOfDay).TotalMinutes) <= 60.0;
		}

		/// <summary>
		/// Dates only, no times, which is why TestDate can use it to preview a single day.
		/// Frequency 0 and 1 test the weekday bit in DaysMap, 2 compares OnDay with the day of the
		/// month, 3 compares OnDay and OnMonth, and 4 asks PayPeriodSet whether CheckTime starts a
		/// pay period. DayType, OnDayOfWeek and OnNthTime are used only for Frequency values
		/// outside 0 to 4.
		/// </summary>
		public bool ReportOnThisDay(DateTime CheckTime)
		{
			// Get the current day of week
			int nDayOfWeek = (int)CheckTime.DayOfWeek;

			int nDayType = GetValueAsInt("DayType");
			int nOnMonth = GetValueAsInt("OnMonth");
			int nOnDay = GetValueAsInt("OnDay");
			int nOnDayOfWeek = GetValueAsInt("OnDayOfWeek");
			int nOnNthTime = GetValueAsInt("OnNthTime");

			int nRecurrence = GetValueAsInt("Frequency");

			// Frequency 0, listed as "None" in the recurrence choices, is handled the same as 1
			// (Weekly), so such a schedule still runs on the weekdays set in DaysMap.
			if (nRecurrence == 1 || nRecurrence == 0)
			{
				// Weekly
				return IsDayInDaysMap(nDayOfWeek); // Check if the day is in the bitmask
			}
			else if (nRecurrence == 2)
			{
				// Monthly
				return (nOnDay == CheckTime.Day);
			}
			else if (nRecurrence == 3)
			{
				// Yearly
				return (nOnDay == CheckTime.Day && nOnMonth == CheckTime.Month);
			}
			else if (nRecurrence == 4)
			{
				// Pay period
				return PayPeriodSet.QueryIsStartOfAnyPayPeriod(GlobalVars, CheckTime, true);
			}

			// From here Frequency is outside 0 to 4. Example of the Nth-weekday rule: DayType 0,
			// OnDayOfWeek 2 (Tuesday) and OnNthTime 3, checked on Tuesday the 15th of a month
			// starting on a Tuesday. Tuesdays fall on the 1st, 8th and 15th, the count is 3, and
			// the day matches. OnNthTime of 5 or more means the last such weekday of the month
			// instead.
			bool bDayMatches = false;
			bool bMonthMatches = false;
			int CurrentDay = CheckTime.Day;
			int CurrentMonth = CheckTime.Month;

			if (nDayType == 1)
			{
				// On Specific day of month
				bDayMatches = (CurrentDay == nOnDay);
			}
			else
			{
				// OnDayOfWeek uses .NET numbering, Sunday 0 to Saturday 6, unlike DaysMap, where
				// Sunday is bit 7.
				if (nDayOfWeek != nOnDayOfWeek) return false;
				// On Nth instance of day in month
				bool bLastNthTime = false;
				int nNthTime = GetNthOccurrence(CheckTime, out bLastNthTime);
				if (nOnNthTime < 5) bDayMatches = (nNthTime == nOnNthTime);
				else bDayMatches = bLastNthTime;
			}

			// Frequency 2 has already returned above, so for values reaching here the month must
			// equal OnMonth.
			if (nRecurrence == 2)
			{
				// On specific day of every month
				bMonthMatches = true;
			}
			else
			{
				// On specific months
				bMonthMatches = (CurrentMonth == nOnMonth);
			}

			return bDayMatches && bMonthMatches;
		}

		/// <summary>
		/// Maps .NET DayOfWeek onto DaysMap bits: Monday 1 to Saturday 6 keep their numbers, and
		/// Sunday becomes bit 7. Example: Mondays and Fridays ticked gives DaysMap 2 + 32 = 34, and
		/// a Friday check reads bit 5 of 34, which is set.
		/// </summary>
		private bool IsDayInDaysMap(int iDayOfWeek)
		{
			// For this method only, convert Sunday from 0 to 7 so it is more consistent with books, people, etc.
			if (iDayOfWeek == 0) iDayOfWeek = 7;

			return GetDayOfWeek(iDayOfWeek);
		}

		/// <summary>
		/// Same bit layout as the other overload, but it reads a DaysMap value passed in rather
		/// than the record's column.
		/// </summary>
		private bool IsDayInDaysMap(int nDaysMap, DayOfWeek nFindDayOfWeek)
		{
			// This method uses [NET Framework] day of week parameters

			int nBitIdx = (int)nFindDayOfWeek;

			// For this method only, convert Sunday from 0 to 7 so it is more consistent with books, people, etc.
			if (nBitIdx == 0) nBitIdx = 7;

			// Shifts the wanted bit down to position 0 and tests it. For example, DaysMap 130
			// (bits 1 and 7) checked for Sunday gives 130 >> 7 = 1, so the result is true.
			return ((nDaysMap >> nBitIdx) & 1) > 0;
		}

		/// <summary>
		/// Get the number of times a specific day of week occurs in a month 
		/// </summary>
		/// <param name="CheckTime"></param>
		/// <param name="bLastTime">Sets to true if the day in the month is the "last" day of the month</param>
		/// <returns></returns>
		private int GetNthOccurrence(DateTime CheckTime, out bool bLastTime)
		{
			// Start at the 1st of the month
			bLastTime = true;
			DateTime CurrentDateTime = CheckTime;
			// The walk starts on the 1st of CheckTime's month. The 08:00 time plays no part, since
			// only Day, Month and DayOfWeek are compared.
			CurrentDateTime = new DateTime(CurrentDateTime.Year, CurrentDateTime.Month, 1, 8, 0, 0);
			DayOfWeek LookFor = CheckTime.DayOfWeek;
			int DayCount = 0;

			// Iterate the days in the month, looking for days that match the desired day of week
			while (CurrentDateTime.Month == CheckTime.Month)
			{
				// Matching weekdays up to and including CheckTime's day are counted, so the count
				// is at least 1, because CheckTime itself matches. A matching weekday after
				// CheckTime means it isn't the last. Example: with Tuesdays on the 1st, 8th, 15th,
				// 22nd and 29th, the 15th gives 3 with bLastTime false. The 29th gives 5, the loop
				// ends at the month change, and bLastTime stays true.
				if (CurrentDateTime.DayOfWeek == LookFor)
				{
					if (CurrentDateTime.Day > CheckTime.Day)
					{
						bLastTime = false;
						break;
					}
					DayCount++;
				}
				CurrentDateTime = CurrentDateTime.AddDays(1);
				if (DayCount > 6)
				{
					// Safety valve pops if we loop too long.
					// This should never happen.  Put here to prevent inadvertent coding mistakes
					// from causing the program to quickly crash due to infinite looping.
					break;
				}
			}

			return DayCount;
		}

		/// <summary>
		/// Asks EmailStatusSet about this schedule's GUID and today's date and returns its
		/// bActionAlreadyTaken output; RunScheduledReports skips the run when it is true. Today
		/// here is DateTime.Now.Date on this machine, while ShouldRunReport works in the user's
		/// time zone.
		/// </summary>
		public bool HasRunReport()
		{
			DateTime dtToday = DateTime.Now.Date;
			string sRecName = GetName();
			// A record with no name is passed to the status call under a fixed placeholder name.
			if (string.IsNullOrEmpty(sRecName)) sRecName = "SCHEDULED-REPORT";
			string sRecGUID = GetGUID();
			string sStatus = "";
			string sActionTaken = "";
			bool bActionAlreadyTaken = true;
			EmailStatusSet statusSet = new EmailStatusSet(GlobalVars);
			statusSet.CheckAndSetStatus(sRecGUID, dtToday, sRecName, out sStatus, true, DateTime.Now, out sActionTaken, out bActionAlreadyTaken);
			return bActionAlreadyTaken;
		}

		/// <summary>
		/// Accepts a DateTime, or a string parsed by Globals.StringToDateTime; any other type keeps
		/// the previous LastTestDate. Dates before 1970, including the default year-1 value, leave
		/// LastTestResults as it was. Only ReportOnThisDay is evaluated, so Active, the time window
		/// and the per-day status don't affect the result.
		/// </summary>
		public void TestDate(object obj)
		{
			if (obj is DateTime) LastTestDate = (DateTime)obj;
			else if (obj is string) LastTestDate = Globals.StringToDateTime(obj);
			if (LastTestDate.Year < 1970) return;

			if (ReportOnThisDay(LastTestDate))
			{
				LastTestResults = "Will run on this date";
			}
			else
			{
				LastTestResults = "Will not run on this date";
			}
		}

		/// <summary>
		/// The Active integer column read as a bool; InitRowEnd sets it to 1 for new records.
		/// </summary>
		public bool GetActive()
		{
			return GetValueAsBool("Active");
		}

		/// <summary>
		/// Takes plain text, or the MultilineRecordsetTextProperty editor object that
		/// GetPropertyObjectValue hands out. Any other value, null included, leaves Description
		/// unchanged.
		/// </summary>
		public void SetDescription(object obj)
		{
            string sValue = obj as string;
            if (sValue != null)
            {
				SetValue("Description", sValue);
                return;
            }

			MultilineRecordsetTextProperty textProp = obj as MultilineRecordsetTextProperty;
			if (textProp != null)
			{
				SetValue("Description", textProp.GetValue());
				return;
			}
		}

		/// <summary>
		/// Accepts the same two forms as SetDescription. CanRunReport later passes the stored text
		/// on as the "Custom where" filter value.
		/// </summary>
		public void SetFilterSql(object obj)
		{
            string sValue = obj as string;
            if (sValue != null)
            {
				SetValue("FilterSql", sValue);
                return;
            }

			MultilineRecordsetTextProperty textProp = obj as MultilineRecordsetTextProperty;
			if (textProp != null)
			{
				SetValue("FilterSql", textProp.GetValue());
				return;
			}
		}

		/// <summary>
		/// Returns the default DateTime (0001-01-01 00:00) when ReportTime is empty or not a valid
		/// date; callers compare Year with 1970 to detect that.
		/// </summary>
		public DateTime GetReportTime()
		{
			DateTime ret = new DateTime();
			string sTime = GetValue("ReportTime");
			if (Globals.IsValidDate(sTime)) ret = Globals.StringToDateTime(sTime);
			return ret;
		}

		/// <summary>
		/// Blank for an unset time; otherwise only the time part is shown, in the current culture's
		/// short time format.
		/// </summary>
		public string GetReportTimeAsText()
		{
			DateTime dt = GetReportTime();
			if (dt.Year > 1970) return dt.ToShortTimeString();
			return "";
		}

		/// <summary>
		/// Only strings are accepted. Text that isn't a valid date, or whose year is 1970 or
		/// earlier, leaves ReportTime unchanged. The value is stored with a date part in short date
		/// and time formats, and ReportAtThisTime uses only its hour, minute and second.
		/// </summary>
		public void SetReportTime(object obj)
		{
            string sValue = obj as string;
            if (sValue != null)
			{
				DateTime dt = new DateTime();
				if (Globals.IsValidDate(sValue)) dt = Globals.StringToDateTime(sValue);
				if (dt.Year > 1970) SetValue("ReportTime", (dt.ToShortDateString() + " " + dt.ToShortTimeString()));
                return;
            }
		}

		public string GetReportName()
		{
			return GetValue("Name");
		}

		public string GetReportPathname()
		{
			return GetValue("ReportPath");
		}

		/// <summary>
		/// A schedule with only an email address exports to a file named after the schedule, which
		/// CheckFixExportPathnameWithDownloadsFolder places in the downloads temp exports folder.
		/// </summary>
		public string GetExportPathname()
		{
			// When only Email is set, the name is the schedule name passed through
			// ReplaceInvalidChars plus ".pdf", with no directory part.
			string sExportPath = GetValue("ExportPath");
			if (string.IsNullOrEmpty(sExportPath) && !string.IsNullOrEmpty(GetValue("Email")))
				sExportPath = Globals.ReplaceInvalidChars(GetReportName()) + ".pdf";
			return sExportPath;
		}

		/// <summary>
		/// Resolves ReportPath in this order: a ReportSet record found by that path, then an
		/// existing file, both returned unchanged. Only when the directory is empty or no longer
		/// exists does it try Globals.CheckReportReportsSubfolderTags, then a recursive search of
		/// the exe reports folder for the file name. Example: "C:\Old\Sales.rpt" with C:\Old gone
		/// returns the first Sales.rpt found there. If the directory exists but the file doesn't,
		/// the stored path comes back as is.
		/// </summary>
		public string GetReportPathWithFullDirectory()
		{
			string sRptPath = GetValue("ReportPath");

			BaseDataSet baseSet = new BaseDataSet(GlobalVars);
			ReportSet rptSet = baseSet.GetReportSet(sRptPath, true);
			if (rptSet != null) return sRptPath;

			if (System.IO.File.Exists(sRptPath)) return sRptPath;

			if (!string.IsNullOrEmpty(sRptPath))
			{
				string sFilename = System.IO.Path.GetFileName(sRptPath);
				string sDirectory = System.IO.Path.GetDirectoryName(sRptPath);
				if (!string.IsNullOrEmpty(sFilename))
				{
					if (string.IsNullOrEmpty(sDirectory) || !System.IO.Directory.Exists(sDirectory))
					{
						string sRptPathFixed = Globals.CheckReportReportsSubfolderTags(sRptPath);
						if (System.IO.File.Exists(sRptPathFixed))
						{
							return sRptPathFixed;
						}

						string sReportExeDir = Globals.GetExeReportsDirectory();
						if (System.IO.Directory.Exists(sReportExeDir))
						{
							// AllDirectories scans every subfolder; when several reports share the
							// file name, the first path GetFiles returns is used.
							string[] sFiles = System.IO.Directory.GetFiles(sReportExeDir, sFilename, System.IO.SearchOption.AllDirectories);
							if (sFiles != null && sFiles.Length > 0)
								return sFiles[0];
						}
					}
				}
			}

			return sRptPath;
		}

		/// <summary>
		/// sNone is returned when ReportPath is empty; GetPropertyObjectValue passes two spaces
		/// here.
		/// </summary>
		public string GetReportPathFileNameOnly(string sNone)
		{
			string sRptPath = GetValue("ReportPath");
			if (!string.IsNullOrEmpty(sRptPath))
			{
				return System.IO.Path.GetFileName(sRptPath);
			}
			return sNone;
		}

		public string GetExportPathFileNameOnly(string sNone)
		{
			string sExportPath = GetValue("ExportPath");
			if (!string.IsNullOrEmpty(sExportPath))
			{
				return System.IO.Path.GetFileName(sExportPath);
			}
			return sNone;
		}

		/// <summary>
		/// Accepts a string, or the FileOpenPathProperty or DirectoryProperty editor objects, using
		/// their Text. Any other type, or null, leaves sRptPath null, and that null is written to
		/// ReportPath.
		/// </summary>
		public void SetReportPath(object obj)
		{
			string sRptPath = obj as string;
			FileOpenPathProperty FileOpenPathProp = obj as FileOpenPathProperty;
			DirectoryProperty DirProp = obj as DirectoryProperty;
			if (FileOpenPathProp != null) sRptPath = FileOpenPathProp.Text;
			if (DirProp != null) sRptPath = DirProp.Text;
			SetValue("ReportPath", sRptPath);
		}

		/// <summary>
		/// Same conversion as SetReportPath, written to ExportPath, so other types or null also
		/// clear the column.
		/// </summary>
		public void SetExportPath(object obj)
		{
			string sExportPath = obj as string;
			FileOpenPathProperty FileOpenPathProp = obj as FileOpenPathProperty;
			DirectoryProperty DirProp = obj as DirectoryProperty;
			if (FileOpenPathProp != null) sExportPath = FileOpenPathProp.Text;
			if (DirProp != null) sExportPath = DirProp.Text;
			SetValue("ExportPath", sExportPath);
		}

		/// <summary>
		/// CanRunReport validates and loads the report, the export is written and must exist, an
		/// FTP upload runs if configured, then email. A failed upload returns false before any
		/// email is sent. The email step's error can remain in sError even when this returns true,
		/// and its status, error text included, is appended to sReportStatus.
		/// </summary>
		public bool RunReport(out string sReportStatus, out string sError)
		{
			sReportStatus = "";
			sError = "";

			// CanRunReport is also the step that stores FilterSql and FilterText on
			// PerformOperationsDisplayOptions before ExportRptReport is called.
			if (!CanRunReport(out sError)) return false;

			string sName = GetName();
			string sRptPath = GetReportPathWithFullDirectory();
			// With only an email set, this is the schedule name plus .pdf, which
			// CheckFixExportPathnameWithDownloadsFolder below turns into a path in the downloads
			// temp exports folder.
			string sExportPath = GetExportPathname();
			string sSendEMailTo = GetValue("Email");

			bool bSaveExport = !string.IsNullOrEmpty(sExportPath);

			BaseDataSet baseSet = new BaseDataSet(GlobalVars);
			ReportSet reportSet = baseSet.GetReportSet(sRptPath, true);
			if (bSaveExport)
			{
				string sDirectory = Path.GetDirectoryName(sExportPath);
				// A path whose directory is missing or empty is moved into the downloads temp
				// exports folder when that exists. CheckSendReportAsEmailAttachment repeats this
				// same adjustment, so it looks for the same file.
				sExportPath = CheckFixExportPathnameWithDownloadsFolder(sExportPath);
			}

			if (!ExportRptReport(sRptPath, sExportPath, out sError)) return false;

			// ExportRptReport returning true is not enough; the file must actually exist at the
			// resolved path.
			if (!System.IO.File.Exists(sExportPath))
			{
				sError = "The report could not export the file at this location:\r\n\r\n" + sExportPath;
				return false;
			}

			// FTP upload after export
			string sFtpStatus = "";
			if (HasFtpConnection())
			{
				FtpConnectionsSet ftpConn = LoadFtpConnection();
				if (ftpConn != null)
				{
					string sFtpError = "";
					// With no FTP remote path set, the file is uploaded under the export file's
					// own name.
					string sRemotePath = !string.IsNullOrEmpty(GetFtpRemotePath()) ? GetFtpRemotePath() : Path.GetFileName(sExportPath);
					if (!ftpConn.UploadFile(sExportPath, sRemotePath, out sFtpError))
					{
						sError = sFtpError;
						return false;
					}
					sFtpStatus = "FTP uploaded to: " + sRemotePath;
				}
			}

			string sSendReportStatus = "";
			// The schedule name becomes the email subject; nothing is sent when Email is empty.
			CheckSendReportAsEmailAttachment(sName, out sSendReportStatus, out sError);

			sReportStatus = "Report exported: " + GetReportName() + "\r\nPath: " + sExportPath;
			if (!string.IsNullOrEmpty(sFtpStatus)) sReportStatus += "\r\n" + sFtpStatus;
			if (!string.IsNullOrEmpty(sSendReportStatus)) sReportStatus += "\r\n" + sSendReportStatus;

			return true;
		}

		/// <summary>
		/// Checks that a report path is set, that it names an existing file or a ReportSet record,
		/// that an export path or email exists, that the export folder is usable, that the report
		/// can be created and loaded, and that any FTP connection exists and has a server. It
		/// returns at the first failure with a message in sError. It also writes the filter values
		/// and loads the report, and the context menu calls it whenever it is built.
		/// </summary>
		public bool CanRunReport(out string sError)
		{
			sError = "";

			string sRptPath = GetReportPathWithFullDirectory();
			string sExportPath = GetExportPathname();
			string sSendEMailTo = GetValue("Email");
			// GetExportPathname already substitutes the name plus .pdf when only Email is set, so
			// bSaveExport is true in that case as well.
			bool bSaveExport = !string.IsNullOrEmpty(sExportPath);
			bool bSendEmailAfter = !string.IsNullOrEmpty(sSendEMailTo);

			if (string.IsNullOrEmpty(sRptPath))
			{
				sError = "This schedule has no report associated with it." + "\r\n\r\n" +
						"Set the \"Report path\" property before using this schedule.";
				return false;
			}

			BaseDataSet baseSet = new BaseDataSet(GlobalVars);
			ReportSet reportSet = baseSet.GetReportSet(sRptPath, true);

			if (!(System.IO.File.Exists(sRptPath) || reportSet != null))
			{
				sError = "The report file associated with this schedule does not exist." + "\r\n\r\n" +
							"Pathname:" + "\r\n" + sRptPath;
				return false;
			}

			if (!(bSaveExport || bSendEmailAfter))
			{
				sError = "This schedule has no export path associated with it." + "\r\n\r\n" +
						"Set the \"Export path\" property before using this schedule.";
				return false;
			}

			if (bSaveExport)
			{
				string sDirectory = Path.GetDirectoryName(sExportPath);
				// The folder check is skipped when an email address is set. Otherwise a path with
				// no directory is tested against the downloads temp exports folder. For example,
				// "Sales.pdf" passes if that folder exists, while "D:\Missing\Sales.pdf" fails
				// because its own directory is tested.
				if (!Directory.Exists(sDirectory) && !bSendEmailAfter)
				{
					string sTempDirectory = Globals.GetDownloadsTempExportsDirectory();
					if (string.IsNullOrEmpty(sDirectory)) sDirectory = sTempDirectory;

					if (!Directory.Exists(sDirectory))
					{
						sError = "The \"Export path\" directory does not exist. Therefore, the report results cannot be saved in this folder." + "\r\n\r\n" + sDirectory;
						return false;
					}
				}
			}

			string sLookFilter = GetValue("FilterSql");
			string sLookFilterText = GetValue("FilterText");
			// The options object is created only when absent and then kept on the instance; these
			// two filter values overwrite whatever an earlier call stored.
			if (PerformOperationsDisplayOptions == null) PerformOperationsDisplayOptions = new BaseDisplayOptions(GlobalVars);
			PerformOperationsDisplayOptions.SetFilterValue("Custom where", sLookFilter);
			PerformOperationsDisplayOptions.SetFilterValue("Custom where text", sLookFilterText);

			// Create the report
			object RptReport = CreateRptReportIntance(out sError);
			// A report that can't be created or loaded fails the check with the error those calls
			// return.
			if (RptReport == null) return false;

			// Load the report file
			if (!LoadRptReport(RptReport, sRptPath, out sError)) return false;

			// Validate FTP connection configuration
			if (HasFtpConnection())
			{
				FtpConnectionsSet ftpConn = LoadFtpConnection();
				// RunReport skips the upload without error when the record can't be loaded, so a
				// missing record is reported only here.
				if (ftpConn == null)
				{
					sError = "The FTP connection record could not be found. Check the FTP connection ID.";
					return false;
				}
				if (!ftpConn.HasServer())
				{
					sError = "The selected FTP connection has no server address.";
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Sends the exported file as an attachment when Email is set and the file exists at the
		/// same resolved path RunReport used; otherwise it returns with an empty status. The sender
		/// is the logged-in user's address if there is one, else the recipient, and
		/// UserSet.CheckQueryAnotherEmailAddress may still replace it.
		/// </summary>
		public void CheckSendReportAsEmailAttachment(string sSubject, out string sSendReportStatus, out string sError)
		{
			sSendReportStatus = "";
			sError = "";

			string sSendEMailTo = GetValue("Email");
			if (string.IsNullOrEmpty(sSendEMailTo)) return;

			string sExportPath = GetExportPathname();
			sExportPath = CheckFixExportPathnameWithDownloadsFolder(sExportPath);
			if (!File.Exists(sExportPath)) return;

			// An empty schedule name gets a fixed subject instead.
			if (string.IsNullOrEmpty(sSubject)) sSubject = "FenmeNex Scheduled Report";

			string sFrom = sSendEMailTo;
			if (GlobalVars.UserLogin != null)
			{
				sFrom = GlobalVars.UserLogin.sEmail;
			}
			UserSet.CheckQueryAnotherEmailAddress(GlobalVars, sSendEMailTo, ref sFrom);

			string sBody = string.Format("The attached report was created by FenmeNex: '{0}'\nExport path: \"{1}\"\n\nDo not reply to this email.  It was sent automatically by the FenmeNex scheduler.", Path.GetFileName(sExportPath), sExportPath);
			EmailAccountsSet emailTesterSet = new EmailAccountsSet(GlobalVars);
			bool bSendSuccess = emailTesterSet.CheckSetupAndSendEmail(sFrom, sSendEMailTo, sSubject, sBody, sExportPath, null, out sError);
			// A message that is only "Success" becomes empty this way and so is not appended as an
			// error below.
			sError = sError.Replace("Success", "");
			sSendReportStatus = "Emailed to: " + sSendEMailTo + ", From: " + sFrom;
			if (bSendSuccess) sSendReportStatus += " (success)";
			else sSendReportStatus += " (failed)";
			if (!string.IsNullOrEmpty(sError)) sSendReportStatus += "\r\n\r\n" + sError;
			Thread.Sleep(0);
		}

		/// <summary>
		/// Leaves the path unchanged when its directory exists. With no directory part, the file
		/// name is combined with the downloads temp exports folder, if that folder exists. A
		/// non-empty directory that doesn't exist is also left unchanged, because Path.Combine is
		/// reached only when sDirectory exists. Example: "Sales.pdf" with a temp folder "D:\Tmp"
		/// becomes "D:\Tmp\Sales.pdf".
		/// </summary>
		public string CheckFixExportPathnameWithDownloadsFolder(string sExportPathname)
		{
			string sDirectory = "";
			// Empty input never reaches Path.GetDirectoryName; sDirectory stays empty and the temp
			// folder is used instead.
			if (!string.IsNullOrEmpty(sExportPathname))
			{
				sDirectory = Path.GetDirectoryName(sExportPathname);
			}
			if (!Directory.Exists(sDirectory))
			{
				string sTempDirectory = Globals.GetDownloadsTempExportsDirectory();
				if (string.IsNullOrEmpty(sDirectory)) sDirectory = sTempDirectory;
				if (Directory.Exists(sDirectory))
				{
					sExportPathname = Path.Combine(sDirectory, sExportPathname);
				}
			}
			return sExportPathname;
		}

		/// <summary>
		/// A null value is ignored. A TreeListItem supplies its Value, a string is stored as given,
		/// and any other type writes back the current Frequency unchanged.
		/// </summary>
		public void SetRecurrence(object obj)
		{
			if (obj == null) return;
			string sFrequency = GetValue("Frequency");
			if (obj is TreeListItem) sFrequency = ((TreeListItem)obj).Value.ToString();
			else if (obj is string) sFrequency = (string)obj;
			SetValue("Frequency", sFrequency);
		}

		/// <summary>
		/// The Recurrence property setter routes here. GetPropertyDescriptors reads Frequency each
		/// time it builds the list, so a change alters which Schedule fields the next build lists.
		/// </summary>
		public void SetRecurrenceUpdate(object obj)
		{
			int Org = GetRecurrence();
			SetRecurrence(obj);
			int New = GetRecurrence();
		}

		// Specify which database field values are mapped to which string text
		public static Dictionary<string, string> GetRecurrenceDbValueTranslation()
		{
			// Keys are display texts and values the strings stored in Frequency. ReportOnThisDay
			// reads 0 and 1 the same way, and only 1 brings up the weekday toggles in the property
			// grid.
			return new Dictionary<string, string>()
			{
				{ "None", "0" },
				{ "Weekly", "1" },
				{ "Monthly", "2" },
				{ "Yearly", "3" },
				{ "Start of pay period", "4" },
			};
		}

		public static TypeConverter.StandardValuesCollection GetRecurrenceChoices()
		{
			// One TreeListItem per entry holds the display text and the stored value;
			// SetRecurrence stores the selected item's Value.
			Dictionary<string, string> Lookup = GetRecurrenceDbValueTranslation();
			ArrayList Choices = new ArrayList();
			foreach (string sText in Lookup.Keys)
			{
				string sDbValue = Lookup[sText];
				Choices.Add(new TreeListItem(sText, sDbValue));
			}
			return new TypeConverter.StandardValuesCollection(Choices);
		}

		public int GetRecurrence()
		{
			return GetValueAsInt("Frequency");
		}

		public string GetRecurrenceAsString()
		{
			return GetItemChoiceAsText(GetRecurrenceChoices(), "Frequency", "Weekly");
		}

		/// <summary>
		/// Reads bit iDayOfWeek of DaysMap, Monday as bit 1 up to Sunday as bit 7. Example: DaysMap
		/// 34 is true for 1 and 5 and false for the others.
		/// </summary>
		public bool GetDayOfWeek(int iDayOfWeek)
		{
			int nMap = GetValueAsInt("DaysMap");
			return (((nMap >> iDayOfWeek) & 1) & 1) == 1;
		}

		/// <summary>
		/// A non-bool value counts as switching the day on. Setting ORs in 1 &lt;&lt; nBit;
		/// clearing ANDs with the inverted mask, which keeps every other bit. Example: DaysMap 34
		/// with Friday (bit 5) cleared is 34 &amp; ~32 = 2, and then ticking Sunday (bit 7) gives 2
		/// | 128 = 130.
		/// </summary>
		public void SetDayOfWeek(object obj, int nBit)
		{
			bool bSet = true;
			if (obj is bool) bSet = (bool)obj;

			int Mask = (1 << nBit);
			if (!bSet) Mask = ~Mask;

			int nMap = GetValueAsInt("DaysMap");
			if (bSet) nMap |= Mask; // Set bits which are 1s in this number
			else nMap &= Mask; // Clear bits which are 0s in this number

			SetValue("DaysMap", nMap);
		}

		public int GetMonth()
		{
			return GetValueAsInt("OnMonth");
		}

		public string GetMonthAsString()
		{
			// The text comes from the same Globals.GetMonthChoices list the Month dropdown offers.
			return GetItemChoiceAsText(Globals.GetMonthChoices(), "OnMonth", "Unknown");
		}

		/// <summary>
		/// Same rules as SetRecurrence, applied to OnMonth.
		/// </summary>
		public void SetMonth(object obj)
		{
			if (obj == null) return;
			string OnMonth = GetValue("OnMonth");
			if (obj is TreeListItem) OnMonth = ((TreeListItem)obj).Value.ToString();
			else if (obj is string) OnMonth = (string)obj;
			SetValue("OnMonth", OnMonth);
		}

		public void SetMonthUpdate(object obj)
		{
			int Org = GetMonth();
			SetMonth(obj);
			int New = GetMonth();
		}

		#endregion

		#region Grid setup...
		public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
		{
			GridColumns grid = base.InitializeGridColumns(Options);

			// Besides sorting by name ascending, this switches sDbNameColumn from the bracketed
			// "[Name]" set in the constructor to plain "Name" on this instance.
			grid.sSortDbColumn = "ReportSchedules.[Name]";
			grid.bSortAscending = true;
			this.sDbNameColumn = "Name";

			return grid;
		}

		public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
		{
			// Columns are generated from property descriptors rather than listed here.
			return CreateGridColumnsFromPropertyDescriptors();
		}

		public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
		{
			List<GridColumn> DefaultGridColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

			// Default columns are the name, report path, recurrence and active flag; the _Property
			// names are synthetic columns served by GetPropertyObjectValue.
			FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "ReportSchedules.[Name]");
			FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "ReportPath_Property");
			FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "Recurrence_Property");
			FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "ReportSchedules.[Active]");

			return DefaultGridColumns;
		}

		public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect)
		{
			// Frequency is added to the grid query even though it is hidden from view below, so
			// each grid row carries the recurrence value.
			sSelect += ",\r\n    Frequency";
		}

		public override void GetHiddenGroupColumns(out System.Collections.ArrayList HiddenColumns, bool bGroupRecords, bool bTotalsAtTop)
		{
			HiddenColumns = new System.Collections.ArrayList();
			HiddenColumns.Add("Folder");
			HiddenColumns.Add("Frequency");
			// Name is also hidden when records are neither grouped nor totalled at the top.
			if (!bGroupRecords && !bTotalsAtTop) HiddenColumns.Add("Name");
		}

		public override DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
		{
			// Folder and Frequency are hidden in the grid view as well, in addition to whatever
			// the base hides.
			DataGridViewAttributes DGVAttributes = base.GetDataGridViewAttributes(bGroupRecords, bTotalsAtTop);
			DGVAttributes.HiddenColumns.Add("Folder");
			DGVAttributes.HiddenColumns.Add("Frequency");
			return DGVAttributes;
		}

		/// <summary>
		/// The name comparison ignores case, so renaming "Sales" to "SALES" returns without
		/// changing anything. An empty new name becomes the current name plus " - copy".
		/// QueryUniqueName on a fresh instance then settles the final name before Update writes it.
		/// </summary>
		public void RenameAndUpdate(string sNewName)
		{
			// If the name is not changing, leave now
			string sCurName = GetName();
			if (String.Compare(sCurName, sNewName, true) == 0) return;

			// Get a unique name
			if (String.IsNullOrEmpty(sNewName)) sNewName = sCurName + " - copy";
			sNewName = new ScheduledReportSet(GlobalVars).QueryUniqueName(sNewName);

			// Update current record
			SetValue("Name", sNewName);
			Update();
		}

		/// <summary>
		/// Copies one schedule into a new record and returns the new GUID, or an empty string if
		/// the source or the new row can't be loaded. The name is made unique twice: once before
		/// the record exists, and again through BaseDataSet.QueryUniqueName with the new GUID and
		/// the table name.
		/// </summary>
		public string Duplicate(string sRecordId, string sNewName)
		{
			// Get the parent records first, so they can be appended
			ScheduledReportSet ExistingSchedSet = new ScheduledReportSet(GlobalVars);
			ExistingSchedSet.QueryById(sRecordId);
			DataTable ExistingSchedTbl = ExistingSchedSet.Tables[ExistingSchedSet.sDbTable];
			if (ExistingSchedTbl == null || ExistingSchedTbl.Rows.Count == 0) return "";
			string sCurName = ExistingSchedSet.GetName();
			if (String.IsNullOrEmpty(sNewName)) sNewName = sCurName + " - copy";
			sNewName = new ScheduledReportSet(GlobalVars).QueryUniqueName(sNewName);

			// Set up the insert
			ScheduledReportSet NewScheduleSet = new ScheduledReportSet(GlobalVars);
			string NewGUID = NewScheduleSet.CreateRecord();
			DataTable NewSchedTbl = NewScheduleSet.Tables[ExistingSchedSet.sDbTable];
			if (NewSchedTbl == null || NewSchedTbl.Rows.Count == 0) return "";

			// Get current time for insert
			DateTime dtNow = new DateTime();
			dtNow = DateTime.Now;
            string sTime = dtNow.ToShortDateString() + " " + dtNow.ToLongTimeString();

			// Save a new schedule based on the original one
			BaseDataSet baseSet = new BaseDataSet(GlobalVars);
			sNewName = baseSet.QueryUniqueName(sNewName, NewGUID, sDbTable);
			// ItemArray copies every column, GUID included, so GUID, Name, Created and Modified
			// have to be set after the copy, not before.
			NewSchedTbl.Rows[0].ItemArray = ExistingSchedTbl.Rows[0].ItemArray;
			NewSchedTbl.Rows[0]["GUID"] = NewGUID;
			NewSchedTbl.Rows[0]["Name"] = sNewName;
			NewSchedTbl.Rows[0]["Created"] = sTime;
			NewSchedTbl.Rows[0]["Modified"] = sTime;

			NewScheduleSet.Update();
			// The shared schedule list on GlobalVars is refreshed so later scheduler passes
			// include the copy.
			GetGlobalReportScheduleSet(true); // Have the global report schedule be updated 

			return NewGUID;
		}

		/// <summary>
		/// Returns an empty list when no record is loaded. Building the menu calls CanRunReport
		/// through AddNewDisplayReportWindow, which loads the report file each time.
		/// </summary>
		public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
		{
			List<MenuCmdItem> MenuItems = new List<MenuCmdItem>();
			if (!HasRecord()) return MenuItems;
			// The Admin submenu is added only when the selected recordset is the ReportSchedules
			// table itself, compared in lower case.
			bool bSelectedIsReportRoot = (SelectedRecordset != null && SelectedRecordset.sDbTable.ToLower() == "reportschedules");

			// Main context menu
			// Main Properties command
			MenuCmdItem DevicesMainMenu = new MenuCmdItem("Scheduled report: " + GetName(), Images.RECORD_SCHEDULEDREPORT_ENABLED, SelectedRecordset, this, null);
			DevicesMainMenu.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this, null));

			// Add command
			DevicesMainMenu.Items.Add(new MenuCmdItem("New scheduled report", Images.ADD, this, typeof(ScheduledReportSet), null));

			// Rename command
			DevicesMainMenu.Items.Add(new MenuCmdItem("Rename", null, SelectedRecordset, this, Prompt.PromptForValue("Rename scheduled report", "Enter a new name to proceed.", GetName(), false)));

			// Delete command			
			DevicesMainMenu.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, Prompt.YesNoWithDoubleVerification("Delete scheduled report", String.Format("Are you sure you want to delete the scheduled report?" + "\r\n" + "    {0}" + "\r\n" + "\r\n" + "This cannot be undone." + "\r\n" + "\r\n" + "Do you wish to proceed?", GetName()), Prompt.sDoubleVerifyYES)));

			// Duplicate command
			DevicesMainMenu.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this, Prompt.PromptForValue("Duplicate scheduled report", "Are you sure you want to duplicate this scheduled report?" + "\r\n" + "Enter a new name to proceed.", GetName() + " - Copy", false)));


			// Separator
			DevicesMainMenu.Items.Add(new MenuCmdItem("-", "", null, null, null));

			// Run report, with options
			AddNewDisplayReportWindow(DevicesMainMenu);

			// The texts "Run report now", "Rename" and "Duplicate" must match the case labels in
			// PerformMenuItem exactly, since the handler switches on the menu text.
			DevicesMainMenu.Items.Add(new MenuCmdItem("Run report now", null, SelectedRecordset, this, null));

			MenuItems.Add(DevicesMainMenu);

			if (bSelectedIsReportRoot)
			{
				MenuCmdItem ReportSchedulesMenu = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, SelectedRecordset, this, null);

				ReportSchedulesMenu.Items.Add(new MenuCmdItem("Scheduled Imports", Images.IMPORT, this, "ShowScheduledImports", null));
				ReportSchedulesMenu.Items.Add(new MenuCmdItem("Scheduled Exports", Images.EXPORT, this, "ShowScheduledExports", null));
				ReportSchedulesMenu.Items.Add(new MenuCmdItem("Scheduled Scripts", Images.RECORD_SCRIPT_ENABLED, this, "ShowScheduledScripts", null));
				ReportSchedulesMenu.Items.Add(new MenuCmdItem("-", "", null, null, null));
				ReportSchedulesMenu.Items.Add(new MenuCmdItem("Ftp Connections", Images.EXPORT, this, "ShowFtpConnections", null));

				MenuItems.Add(ReportSchedulesMenu);
			}

			// Base-class commands come after the schedule's own menus, behind a separator, and
			// only when the base returns any.
			List<MenuCmdItem> InitItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
			if (InitItems != null && InitItems.Count > 0)
			{
				MenuItems.Add(new MenuCmdItem("-", "", null, null, null));
				MenuItems.AddRange(InitItems);
			}

			return MenuItems;
		}

		public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
		{
			return new List<MenuCmdItem> {
				new MenuCmdItem("New scheduled report", Images.ADD, this, typeof(ScheduledReportSet), null)
			};
		}

		/// <summary>
		/// The item is added before the check, so it appears even when the report can't run; it
		/// then only shows an OK prompt with the CanRunReport error. Otherwise it carries the
		/// AddReportViewToDock action with the resolved report path as its single parameter.
		/// </summary>
		private void AddNewDisplayReportWindow(MenuCmdItem Menu)
		{
			MenuCmdItem RunNowWithWindowMenu = new MenuCmdItem("New Window: Display report", "");
			RunNowWithWindowMenu.TargetRecordset = this;
			RunNowWithWindowMenu.SenderRecordset = this;
			Menu.Items.Add(RunNowWithWindowMenu);

			// sReportError is not a local, so the message from the last check stays on the
			// instance after the menu is built.
			sReportError = "";
			if (!CanRunReport(out sReportError))
			{
				RunNowWithWindowMenu.Prompt = Prompt.SimpleOKConfirmation("Display Report", "This report cannot be displayed.\r\n\r\n" + sReportError);
				return;
			}

			string sRptPath = GetReportPathWithFullDirectory();
			RunNowWithWindowMenu.PerformMenuAction = "AddReportViewToDock";
			RunNowWithWindowMenu.PerformMenuActionParameters = new object[] { sRptPath };
		}

		public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
		{
			PostProcessMenuCmdItem = null;
			// sNewRecordId defaults to this record's GUID; only Duplicate replaces it, with the
			// new GUID or an empty string.
			sNewRecordId = GetGUID();
			string sRecGUID = GetGUID();
			string sRecName = GetName();
			switch (sMenuText)
			{
				case "Duplicate":
					{
						// Get the return value from the prompt object
						if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !String.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
						{
							// Without an entered value the current name is passed on, and
							// Duplicate derives a unique name from it through QueryUniqueName.
							sRecName = MenuCmdItem.Prompt.sValue;
						}

						// Update the record and the interface
						sNewRecordId = Duplicate(sRecGUID, sRecName);
						break;
					}
				case "Rename":
					{
						// Get the return value from the prompt object
						if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !String.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
						{
							// Without an entered value the current name is passed, which makes
							// RenameAndUpdate return at once.
							sRecName = MenuCmdItem.Prompt.sValue;
						}

						// Update the record and the interface
						RenameAndUpdate(sRecName);
						break;
					}
				case "Run report now":
					{
						string sReportStatus, sError;
						// The outcome is reported through the item's Prompt, which replaces any
						// prompt the item carried.
						if (RunReport(out sReportStatus, out sError))
						{
							if (string.IsNullOrEmpty(sReportStatus)) sReportStatus = "Check results at:\r\n    " + GetExportPathname();
							MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Run Report", "The report ran successfully!\r\n\r\n" + sReportStatus);
						}
						else
						{
							MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Run Report", "Report results:\r\n\r\n" + sError);
						}
						break;
					}
				default:
					// Every other command, including Properties, New scheduled report and Delete,
					// goes to the base class.
					base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
					break;
			}
		}

		/// <summary>
		/// Maps the synthetic *_Property names used by the descriptors to editable values: editor
		/// objects for text and paths, TreeListItems pairing display text with the stored value for
		/// dropdowns, and bools for the weekday toggles. Test date and Test results come from the
		/// in-memory fields, not from the record.
		/// </summary>
		public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
		{
			switch (sDbColumn)
			{
				case "Description_Property": return new MultilineRecordsetTextProperty(this, "Description", 0, 0);
				// The full stored path goes in first, and the file name alone comes from
				// GetReportPathFileNameOnly, with two spaces when the path is empty.
				case "ReportPath_Property": return new FileOpenPathProperty(GetValue("ReportPath"), GetReportPathFileNameOnly("  "));
				case "ExportPath_Property": return new FileSavePathProperty(GetValue("ExportPath"), GetExportPathFileNameOnly("  "));
				case "ReportTime_Property": return GetReportTimeAsText();
				case "FilterSql_Property": return new MultilineRecordsetTextProperty(this, "FilterSql", 0, 0);
				case "Recurrence_Property": return new TreeListItem(GetRecurrenceAsString(), GetValue("Frequency"));
				// Monday to Sunday read DaysMap bits 1 to 7, the same layout IsDayInDaysMap uses.
				case "Mon_Property": return GetDayOfWeek(1);
				case "Tue_Property": return GetDayOfWeek(2);
				case "Wed_Property": return GetDayOfWeek(3);
				case "Thu_Property": return GetDayOfWeek(4);
				case "Fri_Property": return GetDayOfWeek(5);
				case "Sat_Property": return GetDayOfWeek(6);
				case "Sun_Property": return GetDayOfWeek(7);
				case "Month_Property": return new TreeListItem(GetMonthAsString(), GetValue("OnMonth"));
				case "FtpConnection_Property": return new TreeListItem(GetFtpConnectionName(), GetFtpConnectionId());
				case "TestDate_Property": return LastTestDate;
				case "TestResults_Property": return LastTestResults;
				default: return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
			}
		}

		/// <summary>
		/// Each case is the counterpart of a getter in GetPropertyObjectValue with the same name,
		/// and each setter decides which value types it accepts. Setting Test date evaluates that
		/// date at once and updates Test results.
		/// </summary>
		public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
		{
			switch (sDbColumn)
			{
				case "FtpConnection_Property": SetFtpConnectionId(obj); break;
				case "Description_Property": SetDescription(obj); break;
				case "ReportPath_Property": SetReportPath(obj); break;
				case "ExportPath_Property": SetExportPath(obj); break;
				case "FilterSql_Property": SetFilterSql(obj); break;
				case "ReportTime_Property": SetReportTime(obj); break;
				case "Recurrence_Property": SetRecurrenceUpdate(obj); break;
				// Day toggles write bits 1 to 7, the same numbers GetPropertyObjectValue reads.
				case "Mon_Property": SetDayOfWeek(obj, 1); break;
				case "Tue_Property": SetDayOfWeek(obj, 2); break;
				case "Wed_Property": SetDayOfWeek(obj, 3); break;
				case "Thu_Property": SetDayOfWeek(obj, 4); break;
				case "Fri_Property": SetDayOfWeek(obj, 5); break;
				case "Sat_Property": SetDayOfWeek(obj, 6); break;
				case "Sun_Property": SetDayOfWeek(obj, 7); break;
				case "Month_Property": SetMonth(obj); break;
				case "TestDate_Property": TestDate(obj); break;
				default: base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj); break;
			}
		}

		public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
		{
			switch (sDbColumn)
			{
				case "Recurrence_Property": return GetRecurrenceChoices();
				case "Month_Property": return Globals.GetMonthChoices();
				case "FtpConnection_Property":
					{
						// The FTP list is rebuilt from all FtpConnectionsSet records on each call,
						// with bAddNoneOption passed as true whatever the caller's flags.
						FtpConnectionsSet ftpSet = new FtpConnectionsSet(GlobalVars);
						ftpSet.QueryAll();
						return ftpSet.GetPropertyComboBoxListChoices("", false, true);
					}
				default: return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
			}
		}

		/// <summary>
		/// The list depends on the stored Frequency when it is built: weekday toggles only for 1,
		/// Month of year only for 3, Day of month for 2 or 3. Frequency 0 shows no weekday toggles
		/// even though ReportOnThisDay then uses DaysMap, and Frequency 4 adds no schedule fields
		/// beyond Recurrence and Report time.
		/// </summary>
		public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
		{
			List<RecordsetPropertyDescriptor> Props = base.GetPropertyDescriptors();

			int nRecurrence = GetRecurrence();
			bool bDaysOfWeek = (nRecurrence == 1);
			bool bMonthlyStuff = (nRecurrence == 2);
			bool bYearlyStuff = (nRecurrence == 3);

			// Report name and description
			Props.Add(new RecordsetPropertyDescriptor(this, "Name", "Name",
				new Attribute[]{
						new CategorySorterAttribute("Name and Description", 1, 8),
						new DescriptionAttribute("Scheduled report name"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(1)
				})
			);
			// Description goes through Description_Property, so the grid edits it with the
			// multiline editor object rather than the raw column.
			Props.Add(new RecordsetPropertyDescriptor(this, "Description", "Description_Property",
				new Attribute[]{
						new CategorySorterAttribute("Name and Description", 1, 8),
						new DescriptionAttribute("Details about the report"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(2),
						new TypeConverterAttribute(typeof(TextValueStringConverter))
				})
			);

			// Active and Summary are integer columns shown as yes/no through
			// ColumnValueTypeAttribute(bool) and YesNoConverter.
			Props.Add(new RecordsetPropertyDescriptor(this, "Active", "Active",
				new Attribute[]{
						new CategorySorterAttribute("Name and Description", 1, 8),
						new DescriptionAttribute("Should the report be run periodically"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(3),
						new ColumnValueTypeAttribute(typeof(bool)),
						new TypeConverterAttribute(typeof(YesNoConverter))
				})
			);

			// Report options
			Props.Add(new RecordsetPropertyDescriptor(this, "Summary (no detail)", "Summary",
				new Attribute[]{
						new CategorySorterAttribute("Name and Description", 1, 8),
						new DescriptionAttribute("Only show summary information, no detail"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(4),
						new ColumnValueTypeAttribute(typeof(bool)),
						new TypeConverterAttribute(typeof(YesNoConverter))
				})
			);

			// A non-empty Email also lets a schedule run without an export path, since
			// GetExportPathname then supplies a file name.
			Props.Add(new RecordsetPropertyDescriptor(this, "Email", "Email",
				new Attribute[]{
						new CategorySorterAttribute("Name and Description", 1, 8),
						new DescriptionAttribute("Send the report to this address"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(5)
				})
			);

			// Report information
			Props.Add(new RecordsetPropertyDescriptor(this, "Report path", "ReportPath_Property",
				new Attribute[]{
						new CategorySorterAttribute("Report Information", 2, 8),
						new DescriptionAttribute("Location of the report on disc"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(1)
				})
			);
			Props.Add(new RecordsetPropertyDescriptor(this, "Export path", "ExportPath_Property",
				new Attribute[]{
						new CategorySorterAttribute("Report Information", 2, 8),
						new DescriptionAttribute("Where to put the results when running the report"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(2)
				})
			);
			// Its choices come from GetPropertyComboBoxListChoices, and SetFtpConnectionId stores
			// the selected item's Value.
			Props.Add(new RecordsetPropertyDescriptor(this, "FTP connection", "FtpConnection_Property",
				new Attribute[]{
						new CategorySorterAttribute("Report Information", 2, 8),
						new DescriptionAttribute("FTP connection to use for file transfer"),
						new BrowsableAttribute(true),
						new TypeConverterAttribute(typeof(DropdownTypeConverter)),
						new PropertyOrderAttribute(3)
				})
			);
			// Left empty, RunReport uploads under the export file's own name.
			Props.Add(new RecordsetPropertyDescriptor(this, "FTP remote path", "FtpRemotePath",
				new Attribute[]{
						new CategorySorterAttribute("Report Information", 2, 8),
						new DescriptionAttribute("Remote file path on the FTP server"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(4)
				})
			);

			Props.Add(new RecordsetPropertyDescriptor(this, "Filter text", "FilterText",
				new Attribute[]{
						new CategorySorterAttribute("Report Information", 2, 8),
						new DescriptionAttribute("Display this filter text on the report"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(5)
				})
			);
			// This text is passed to the report as the "Custom where" filter by CanRunReport.
			Props.Add(new RecordsetPropertyDescriptor(this, "Filter Sql", "FilterSql_Property",
				new Attribute[]{
						new CategorySorterAttribute("Report Information", 2, 8),
						new DescriptionAttribute("Database SQL script to filter report by"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(6)
				})
			);
			Props.Add(new RecordsetPropertyDescriptor(this, "Filter start date", "FilterStartDate",
				new Attribute[]{
						new CategorySorterAttribute("Report Information", 2, 8),
						new DescriptionAttribute("Filter the report by this starting date"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(7)
				})
			);
			Props.Add(new RecordsetPropertyDescriptor(this, "Filter end date", "FilterEndDate",
				new Attribute[]{
						new CategorySorterAttribute("Report Information", 2, 8),
						new DescriptionAttribute("Filter the report by this ending date"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(8)
				})
			);

			// Recurring schedule
			Props.Add(new RecordsetPropertyDescriptor(this, "Recurrence", "Recurrence_Property",
				new Attribute[]{
						new CategorySorterAttribute("Schedule", 3, 8),
						new DescriptionAttribute("Run this report periodically at this time"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(2)
				})
			);

			if (bDaysOfWeek)
			{
				// Each weekday entry edits one DaysMap bit through Mon_Property to Sun_Property.
				Props.Add(new RecordsetPropertyDescriptor(this, "Monday", "Mon_Property",
					new Attribute[]{
							new CategorySorterAttribute("Schedule", 3, 8),
							new DescriptionAttribute("Run this report on Mondays"),
							new BrowsableAttribute(true),
							new PropertyOrderAttribute(10),
							new ColumnValueTypeAttribute(typeof(bool)),
							new TypeConverterAttribute(typeof(YesNoConverter))
					})
				);
				Props.Add(new RecordsetPropertyDescriptor(this, "Tuesday", "Tue_Property",
					new Attribute[]{
							new CategorySorterAttribute("Schedule", 3, 8),
							new DescriptionAttribute("Run this report on Tuesdays"),
							new BrowsableAttribute(true),
							new PropertyOrderAttribute(11),
							new ColumnValueTypeAttribute(typeof(bool)),
							new TypeConverterAttribute(typeof(YesNoConverter))
					})
				);
				Props.Add(new RecordsetPropertyDescriptor(this, "Wednesday", "Wed_Property",
					new Attribute[]{
							new CategorySorterAttribute("Schedule", 3, 8),
							new DescriptionAttribute("Run this report on Wednesday"),
							new BrowsableAttribute(true),
							new PropertyOrderAttribute(12),
							new ColumnValueTypeAttribute(typeof(bool)),
							new TypeConverterAttribute(typeof(YesNoConverter))
					})
				);
				Props.Add(new RecordsetPropertyDescriptor(this, "Thursday", "Thu_Property",
					new Attribute[]{
							new CategorySorterAttribute("Schedule", 3, 8),
							new DescriptionAttribute("Run this report on Thursday"),
							new BrowsableAttribute(true),
							new PropertyOrderAttribute(13),
							new ColumnValueTypeAttribute(typeof(bool)),
							new TypeConverterAttribute(typeof(YesNoConverter))
					})
				);
				Props.Add(new RecordsetPropertyDescriptor(this, "Friday", "Fri_Property",
					new Attribute[]{
							new CategorySorterAttribute("Schedule", 3, 8),
							new DescriptionAttribute("Run this report on Friday"),
							new BrowsableAttribute(true),
							new PropertyOrderAttribute(14),
							new ColumnValueTypeAttribute(typeof(bool)),
							new TypeConverterAttribute(typeof(YesNoConverter))
					})
				);
				Props.Add(new RecordsetPropertyDescriptor(this, "Saturday", "Sat_Property",
					new Attribute[]{
							new CategorySorterAttribute("Schedule", 3, 8),
							new DescriptionAttribute("Run this report on Saturday"),
							new BrowsableAttribute(true),
							new PropertyOrderAttribute(15),
							new ColumnValueTypeAttribute(typeof(bool)),
							new TypeConverterAttribute(typeof(YesNoConverter))
					})
				);
				Props.Add(new RecordsetPropertyDescriptor(this, "Sunday", "Sun_Property",
					new Attribute[]{
							new CategorySorterAttribute("Schedule", 3, 8),
							new DescriptionAttribute("Run this report on Sunday"),
							new BrowsableAttribute(true),
							new PropertyOrderAttribute(16),
							new ColumnValueTypeAttribute(typeof(bool)),
							new TypeConverterAttribute(typeof(YesNoConverter))
					})
				);
			}

			if (bYearlyStuff)
			{
				Props.Add(new RecordsetPropertyDescriptor(this, "Month of year", "Month_Property",
					new Attribute[]{
							new CategorySorterAttribute("Schedule", 3, 8),
							new DescriptionAttribute("Which month of each year should the report be run"),
							new BrowsableAttribute(true),
							new PropertyOrderAttribute(20)
					})
				);
			}

			if (bMonthlyStuff  || bYearlyStuff)
			{
				Props.Add(new RecordsetPropertyDescriptor(this, "Day of month", "OnDay",
					new Attribute[]{
							new CategorySorterAttribute("Schedule", 3, 8),
							new DescriptionAttribute("Which day of each month should the report be run"),
							new BrowsableAttribute(true),
							new PropertyOrderAttribute(30)
					})
				);
			}

			// Shown for every Frequency, because ShouldRunReport applies the time window whatever
			// the day rule.
			Props.Add(new RecordsetPropertyDescriptor(this, "Report time", "ReportTime_Property",
				new Attribute[]{
						new CategorySorterAttribute("Schedule", 3, 8),
						new DescriptionAttribute("What time of day should this be run"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(40)
				})
			);


			// Test date
			Props.Add(new RecordsetPropertyDescriptor(this, "Test date", "TestDate_Property",
				new Attribute[]{
						new CategorySorterAttribute("Results", 7, 8),
						new DescriptionAttribute("Try this date"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(3),
						new PropertyTypeAttribute(typeof(DateTime)),
						new ColumnValueTypeAttribute(typeof(DateTime))
				})
			);
			// Read-only; it changes only when a Test date is set.
			Props.Add(new RecordsetPropertyDescriptor(this, "Test results", "TestResults_Property",
				new Attribute[]{
						new CategorySorterAttribute("Results", 7, 8),
						new DescriptionAttribute("Results of test"),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(4),
						new ReadOnlyAttribute(true)
				})
			);

			return Props;
		}
		#endregion
	}

    // End of class
}
// End of namespace
