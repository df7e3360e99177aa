/*
 * Manages lock date ranges that are stored as rows of the Timesheets table with Locked = 1, where
 * each lock starts at SheetDate and covers LockDays whole days, ending exclusively on SheetDate
 * plus LockDays. The constructor wires positional OleDb commands to the shared DataAdapter.
 * QueryLockedTimesheets and IsInLockedDateRange each swap in a filtered SELECT before calling
 * Fill. IsInLockedDateRange reports whether a date range overlaps an active lock and builds the
 * prompt to show for it. The remaining overrides expose lock start, lock end, user and project as
 * property-grid and grid-column values, translating them to and from the underlying columns
 * through the Get and Set helpers.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;

namespace cysafen
{
	/// <summary>
	/// Lock windows are ordinary Timesheets rows: this set treats SheetDate as the lock start and
	/// LockDays as its length, and every row it creates or lists carries Locked = 1.
	/// </summary>
	public class TimesheetLockDatesSet : BaseDataSet
	{
		// #### Start Here - Constructor ####
		public TimesheetLockDatesSet(GlobalVars gv)
			: base(gv)
		{
			// Configure base properties:
			sDbTable = "Timesheets";
			// SheetDate doubles as the record name, which matches GetName returning the start date
			// as a short date string.
			sDbNameColumn = "SheetDate";
			sImageName = Images.CALENDAR_ENABLED;
			sDisplayName = "Lock Date Range";
			sDisplayNamePlural = "Lock Date Ranges";
			sDisplayDesc = "Lock time and expenses for specified dates";
			sDbOrderBy = "SheetDate";
			InterestedTypes = new List<Type>() { typeof(TaskSet), typeof(ExpenseSet), typeof(UserSet) };

			// Configure fill adapter commands:
			SelectCommand = new OleDbCommand("SELECT * FROM Timesheets ORDER BY SheetDate", this.Connection);
            // CommandTimeout is in seconds. This unfiltered SELECT loads every Timesheets row,
            // locked or not, until QueryLockedTimesheets replaces it.
            SelectCommand.CommandTimeout = 30;
			DataAdapter.SelectCommand = SelectCommand;

			// Configure update adapter commands:
			UpdateCommand = new OleDbCommand("UPDATE Timesheets SET Created = ?, Modified = ?, SheetDate = ?, EndDate = ?, SubmitDate = ?, ApproveDate = ?, RejectDate = ?, LockDate = ?, Submitted = ?, Approved = ?, Rejected = ?, Locked = ?, OwnerID = ?, ApproveUserID = ?, RejectUserID = ?, LockUserID = ?, LockProjectID = ?, AssignedUserID = ?, ApprProjTimeIDs = ?, ApprProjExpIDs = ?, Notes = ?, History = ?, LockDays = ? WHERE (GUID = ?)", this.Connection);
			// OleDb binds '?' placeholders by position, not by name, so these parameters must stay
			// in exactly the order the columns appear in the UPDATE text, with GUID last to feed
			// the WHERE clause. Each source column name tells DataAdapter.Update which DataRow
			// column supplies the value.
			UpdateCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
			UpdateCommand.Parameters.Add(new OleDbParameter("SheetDate", OleDbType.DBTimeStamp, 8, "SheetDate"));
			UpdateCommand.Parameters.Add(new OleDbParameter("EndDate", OleDbType.DBTimeStamp, 8, "EndDate"));
			UpdateCommand.Parameters.Add(new OleDbParameter("SubmitDate", OleDbType.DBTimeStamp, 8, "SubmitDate"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ApproveDate", OleDbType.DBTimeStamp, 8, "ApproveDate"));
			UpdateCommand.Parameters.Add(new OleDbParameter("RejectDate", OleDbType.DBTimeStamp, 8, "RejectDate"));
			UpdateCommand.Parameters.Add(new OleDbParameter("LockDate", OleDbType.DBTimeStamp, 8, "LockDate"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Submitted", OleDbType.Integer, 4, "Submitted"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Approved", OleDbType.Integer, 4, "Approved"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Rejected", OleDbType.Integer, 4, "Rejected"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Locked", OleDbType.Integer, 4, "Locked"));
			UpdateCommand.Parameters.Add(new OleDbParameter("OwnerID", OleDbType.VarWChar, 255, "OwnerID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ApproveUserID", OleDbType.VarWChar, 255, "ApproveUserID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("RejectUserID", OleDbType.VarWChar, 255, "RejectUserID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("LockUserID", OleDbType.VarWChar, 255, "LockUserID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("LockProjectID", OleDbType.VarWChar, 255, "LockProjectID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("AssignedUserID", OleDbType.VarWChar, 255, "AssignedUserID"));
			// The size 1073741823 lets these long-text columns carry values far beyond the
			// 255-character limit used for ids and Notes.
			UpdateCommand.Parameters.Add(new OleDbParameter("ApprProjTimeIDs", OleDbType.VarWChar, 1073741823, "ApprProjTimeIDs"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ApprProjExpIDs", OleDbType.VarWChar, 1073741823, "ApprProjExpIDs"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Notes", OleDbType.VarWChar, 255, "Notes"));
			UpdateCommand.Parameters.Add(new OleDbParameter("History", OleDbType.VarWChar, 1073741823, "History"));
			UpdateCommand.Parameters.Add(new OleDbParameter("LockDays", OleDbType.Integer, 4, "LockDays"));
			UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

			// Configure insert adapter commands:
			InsertCommand = new OleDbCommand("INSERT INTO Timesheets ([GUID], [Created], [Modified], [SheetDate], [EndDate], [SubmitDate], [ApproveDate], [RejectDate], [LockDate], [Submitted], [Approved], [Rejected], [Locked], [OwnerID], [ApproveUserID], [RejectUserID], [LockUserID], [LockProjectID], [AssignedUserID], [ApprProjTimeIDs], [ApprProjExpIDs], [Notes], [History], [LockDays]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", this.Connection);
			// In the INSERT, GUID is the first listed column, so its parameter comes first here,
			// the reverse of the UPDATE ordering.
			InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
			InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
			InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
			InsertCommand.Parameters.Add(new OleDbParameter("SheetDate", OleDbType.DBTimeStamp, 8, "SheetDate"));
			InsertCommand.Parameters.Add(new OleDbParameter("EndDate", OleDbType.DBTimeStamp, 8, "EndDate"));
			InsertCommand.Parameters.Add(new OleDbParameter("SubmitDate", OleDbType.DBTimeStamp, 8, "SubmitDate"));
			InsertCommand.Parameters.Add(new OleDbParameter("ApproveDate", OleDbType.DBTimeStamp, 8, "ApproveDate"));
			InsertCommand.Parameters.Add(new OleDbParameter("RejectDate", OleDbType.DBTimeStamp, 8, "RejectDate"));
			InsertCommand.Parameters.Add(new OleDbParameter("LockDate", OleDbType.DBTimeStamp, 8, "LockDate"));
			InsertCommand.Parameters.Add(new OleDbParameter("Submitted", OleDbType.Integer, 4, "Submitted"));
			InsertCommand.Parameters.Add(new OleDbParameter("Approved", OleDbType.Integer, 4, "Approved"));
			InsertCommand.Parameters.Add(new OleDbParameter("Rejected", OleDbType.Integer, 4, "Rejected"));
			InsertCommand.Parameters.Add(new OleDbParameter("Locked", OleDbType.Integer, 4, "Locked"));
			InsertCommand.Parameters.Add(new OleDbParameter("OwnerID", OleDbType.VarWChar, 255, "OwnerID"));
			InsertCommand.Parameters.Add(new OleDbParameter("ApproveUserID", OleDbType.VarWChar, 255, "ApproveUserID"));
			InsertCommand.Parameters.Add(new OleDbParameter("RejectUserID", OleDbType.VarWChar, 255, "RejectUserID"));
			InsertCommand.Parameters.Add(new OleDbParameter("LockUserID", OleDbType.VarWChar, 255, "LockUserID"));
			InsertCommand.Parameters.Add(new OleDbParameter("LockProjectID", OleDbType.VarWChar, 255, "LockProjectID"));
			InsertCommand.Parameters.Add(new OleDbParameter("AssignedUserID", OleDbType.VarWChar, 255, "AssignedUserID"));
			InsertCommand.Parameters.Add(new OleDbParameter("ApprProjTimeIDs", OleDbType.VarWChar, 1073741823, "ApprProjTimeIDs"));
			InsertCommand.Parameters.Add(new OleDbParameter("ApprProjExpIDs", OleDbType.VarWChar, 1073741823, "ApprProjExpIDs"));
			InsertCommand.Parameters.Add(new OleDbParameter("Notes", OleDbType.VarWChar, 255, "Notes"));
			InsertCommand.Parameters.Add(new OleDbParameter("History", OleDbType.VarWChar, 1073741823, "History"));
			InsertCommand.Parameters.Add(new OleDbParameter("LockDays", OleDbType.VarWChar, 255, "LockDays"));

			// Configure delete adapter commands:
			DeleteCommand = new OleDbCommand("DELETE FROM Timesheets WHERE ([GUID] = ?)", this.Connection);
			// Deletes match on GUID alone, so each lock row is identified only by its GUID.
			DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

			// Link up the DataAdapter:
			DataAdapter.SelectCommand = SelectCommand;
			// With all four commands attached, a single DataAdapter.Update call can write added,
			// modified and deleted rows back through the matching command.
			DataAdapter.UpdateCommand = UpdateCommand;
			DataAdapter.InsertCommand = InsertCommand;
			DataAdapter.DeleteCommand = DeleteCommand;
		}

		/// <summary>
		/// Returns a new instance of this same set built from the current GlobalVars; it has the
		/// constructor's unfiltered SELECT and has not been filled.
		/// </summary>
		protected override BaseDataSet CreateInstance()
		{
			return new TimesheetLockDatesSet(this.GlobalVars);
		}

		/// <summary>
		/// Every new row is created as a lock (Locked = 1) with the submit, approve and reject
		/// flags cleared. This is what makes it visible to the Locked = 1 filters in
		/// QueryLockedTimesheets, IsInLockedDateRange and BuildWhereClause. The values are written
		/// as strings into these integer flag columns.
		/// </summary>
		public override void InitRowEnd(ref DataRow NewRow)
		{
			NewRow["Submitted"] = "0";
			NewRow["Approved"] = "0";
			NewRow["Rejected"] = "0";
			NewRow["Locked"] = "1";
		}

		/// <summary>
		/// Replaces this instance's SELECT with a filtered one and fills it, so later fills on this
		/// instance keep the filter. A date whose year is 1970 or earlier means no bound on that
		/// side. StartDate is inclusive and EndDate exclusive, so StartDate Mar 1 and EndDate Apr 1
		/// keeps locks starting anywhere in March. Results come newest first.
		/// </summary>
		public void QueryLockedTimesheets(string sFilterUserId, DateTime StartDate, DateTime EndDate)
		{
			string sUserIdWhereClause = "";
			// Because this clause is never empty, each date bound below is always joined with AND.
			sUserIdWhereClause += "(Locked = 1)";
			if (!String.IsNullOrEmpty(sFilterUserId))
			{
				// An empty or null user id skips the owner condition, so locks of every owner are
				// returned.
				AddUserWhereClause(sFilterUserId, "Timesheets.OwnerID", ref sUserIdWhereClause);
			}
			string sWhereClause = sUserIdWhereClause;
			if (StartDate.Year > 1970)
			{
				if (!String.IsNullOrEmpty(sWhereClause))
				{
					sWhereClause += " AND\r\n    ";
				}
				sWhereClause += " Timesheets.SheetDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true);
			}
			if (EndDate.Year > 1970)
			{
				if (!String.IsNullOrEmpty(sWhereClause))
				{
					sWhereClause += " AND\r\n    ";
				}
				sWhereClause += " Timesheets.SheetDate < " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true);
			}
			SelectCommand = new OleDbCommand(String.Concat("SELECT * FROM Timesheets WHERE ", sWhereClause, " ORDER BY SheetDate DESC"), this.Connection);
			DataAdapter.SelectCommand = SelectCommand;
			Fill();
		}

		/// <summary>
		/// Returns true when a fetched lock window overlaps the checked range, and then sets
		/// Prompt. Users allowed to bypass get a yes/no bypass question with
		/// bCanSetValueAfterPrompt true. Everyone else gets a cancel-only message with the flag
		/// false. When no window overlaps, it returns false with Prompt null and the flag true.
		/// </summary>
		public bool IsInLockedDateRange(UserLogin UserLogin, DateTime CheckStartDate, DateTime CheckEndDate,
			string sCheckLockedProjectId, string sCheckLockedUserId,
			out bool bCanSetValueAfterPrompt, out Prompt Prompt)
		{
			Prompt = null;
			bCanSetValueAfterPrompt = true;

			UserSet LoggedInUserSet = new UserSet(GlobalVars);
			bool bLoggedInUserInAdmin = LoggedInUserSet.LoggedInUserIsAdmin(UserLogin);
			bool bLoggedInUserCanBypassLockedDateRangeSecurity = LoggedInUserSet.LoggedInUserHasRight(UserLogin, UserSet.UR_BYPASS_LOCKS);
			// Bypass needs both admin status and the UR_BYPASS_LOCKS right; the right alone is not
			// enough.
			if (!bLoggedInUserInAdmin)
			{
				bLoggedInUserCanBypassLockedDateRangeSecurity = false;
			}

			// Get all the lock date windows starting on or before the start date:
			string sUserIdWhereClause = "";
			// Only active locks with a positive length that start on or before CheckStartDate are
			// fetched; windows starting after CheckStartDate are never considered.
			sUserIdWhereClause += "Locked = 1 AND LockDays > 0";
			sUserIdWhereClause += " AND ";
			sUserIdWhereClause += "Timesheets.SheetDate <= " + Globals.BuildSQLQueryDateString(GlobalVars, CheckStartDate, true);
			string sWhereClause = sUserIdWhereClause;
			// A separate instance is filled so the rows and SELECT command already held by this
			// instance are left untouched.
			TimesheetLockDatesSet TimesheetLockDatesSet = new TimesheetLockDatesSet(GlobalVars);
			TimesheetLockDatesSet.SelectCommand = new OleDbCommand(String.Concat("SELECT * FROM Timesheets WHERE ", sWhereClause, " ORDER BY SheetDate DESC"), TimesheetLockDatesSet.Connection);
			TimesheetLockDatesSet.DataAdapter.SelectCommand = TimesheetLockDatesSet.SelectCommand;

			TimesheetLockDatesSet.Fill();
			// If the fill produced no Timesheets table, no lock can apply and the range is treated
			// as unlocked.
			if (TimesheetLockDatesSet.Tables == null || TimesheetLockDatesSet.Tables.Count == 0 || TimesheetLockDatesSet.Tables[TimesheetLockDatesSet.sDbTable] == null)
			{
				return false;
			}
			// Rows arrive newest start first. Locks whose exclusive end falls before the check
			// start are skipped.
			foreach (DataRow TimesheetLockDateRow in TimesheetLockDatesSet.Tables[TimesheetLockDatesSet.sDbTable].Rows)
			{
				DateTime LockStartDate = Globals.StringToDateTime(TimesheetLockDateRow["SheetDate"]);
				// Rows whose start date parses to a year before 1970, or whose LockDays is not
				// positive, cannot form a window and are skipped.
				if (LockStartDate.Year < 1970)
				{
					continue;
				}
				int iLockDays = Globals.StringToLong(TimesheetLockDateRow["LockDays"]);
				if (iLockDays <= 0)
				{
					continue;
				}
				// The start is cut to midnight so a time stored with SheetDate does not shift the
				// window. For example, SheetDate Mar 1 15:00 with LockDays 7 gives a window from
				// Mar 1 00:00 up to, but not including, Mar 8 00:00.
				LockStartDate = LockStartDate.Date;
				DateTime LockEndDate = LockStartDate.AddDays(iLockDays); /* Note: lock end day is not counted in the lock. */
				// A window whose exclusive end equals CheckStartDate is not skipped here, but it
				// still fails the range tests below because both use < LockEndDate.
				if (LockEndDate < CheckStartDate)
				{
					// This lock period ended before the start date, so skip it:
					continue;
				}

				// Each end of the checked range is tested on its own. With the Mar 1 to Mar 8
				// window, a check time of Mar 7 23:59 is inside while Mar 8 00:00 is not.
				bool bStartIsInDateRange = (CheckStartDate >= LockStartDate && CheckStartDate < LockEndDate);
				bool bEndIsInDateRange = (CheckEndDate >= LockStartDate && CheckEndDate < LockEndDate);
				// The first matching window decides the prompt text and the result. Because of the
				// DESC order, that is the window with the latest start.
				if ((bStartIsInDateRange || bEndIsInDateRange))
				{
					// The 'Lock end' shown is the exclusive end day, LockStartDate plus LockDays.
					string sMsg = string.Format("Error: The date range is locked!\r\n\r\nThis record falls within a locked date range, and cannot be used.\r\n\r\nSee your administrator about locked ranges.\r\n\r\nLock start: {0}\r\nLock end: {1}\r\n\r\nDate: {2}",
                        LockStartDate.ToShortDateString(), LockEndDate.ToShortDateString(), CheckStartDate.ToShortDateString());
					// Only the yes/no variant leaves bCanSetValueAfterPrompt true, signalling that
					// the value may still be set after the prompt.
					if (bLoggedInUserCanBypassLockedDateRangeSecurity)
					{
						sMsg += "\r\n\r\nBypass lock?";
						Prompt = Prompt.SimpleYesNoConfirmation("Locked Date Range", sMsg);
						bCanSetValueAfterPrompt = true;
					}
					else
					{
						Prompt = Prompt.SimpleCancelMessage("Locked Date Range", sMsg);
						bCanSetValueAfterPrompt = false;
					}

					// Range falls within the lock, so we cannot allow the record to be added/changed:
					return true;
				}
			}
			// No lock windows overlap our range:
			return false;
		}

		/// <summary>
		/// Build a dynamic where clause based upon what the user has chosen in the filter.
		/// </summary>
		public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
		{
			string sWhereClause = "";
			// The auto-filter text is rebuilt on every call and stays empty unless default dates
			// are supplied below.
			DisplayOptions.sAutoFilter = "";

			DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Created"), "Timesheets.Created", ref sWhereClause);
			AddUserWhereClause(DisplayOptions.GetFilterValue("Users"), "Timesheets.OwnerID", ref sWhereClause);
			DateTime StartDate;
			DateTime EndDate;
			DisplayOptions.GetWhereClauseDates(DisplayOptions.GetFilterValue("Date range"), "Timesheets.SheetDate", out StartDate, out EndDate);
			// A year before 1970 marks an unset date. When both dates are unset and defaults are
			// allowed, the range runs from two months before now to one day after now, keeping the
			// time of day. At Jun 15 10:00 that is Apr 15 10:00 inclusive to Jun 16 10:00
			// exclusive, and the same range becomes the auto-filter text. When defaults are not
			// allowed, no date condition is added.
			if (StartDate.Year < 1970 && EndDate.Year < 1970)
			{
				// No Start or End filter was specified, so supply some default start/end dates:
				if (DisplayOptions.bSupplyDefaultDatesWhenNone)
				{
					DisplayOptions.AutoFilterStartDate = DateTime.Now.AddMonths(-2);
					DisplayOptions.AutoFilterEndDate = DateTime.Now.AddDays(+1);
					if (!String.IsNullOrEmpty(sWhereClause))
					{
						sWhereClause += " AND\r\n    ";
					}
					sWhereClause += "Timesheets.SheetDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, DisplayOptions.AutoFilterStartDate, true);
					sWhereClause += " AND ";
					sWhereClause += "Timesheets.SheetDate <  " + Globals.BuildSQLQueryDateString(GlobalVars, DisplayOptions.AutoFilterEndDate, true);
					DisplayOptions.sAutoFilter += DisplayOptions.AutoFilterStartDate.ToShortDateString() + " - " + DisplayOptions.AutoFilterEndDate.ToShortDateString();
				}
			}
			else
			{
				if (!String.IsNullOrEmpty(sWhereClause))
				{
					sWhereClause += " AND\r\n    ";
				}
				// Each bound is added only if its year is after 1970, and the inner AND only when
				// both are present, so a start-only or end-only filter produces a single
				// comparison.
				if (StartDate.Year > 1970)
				{
					sWhereClause += "Timesheets.SheetDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true);
				}
				if (StartDate.Year > 1970 && EndDate.Year > 1970)
				{
					sWhereClause += " AND ";
				}
				if (EndDate.Year > 1970)
				{
					sWhereClause += "Timesheets.SheetDate <  " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true);
				}
			}

			// Always put filter that it must be locked:
			if (!String.IsNullOrEmpty(sWhereClause))
			{
				sWhereClause += " AND\r\n    ";
			}
			// Locked = 1 is appended in every case, so the returned clause is never empty and
			// never includes non-lock timesheet rows.
			sWhereClause += "Locked = 1";
			return sWhereClause;
		}

		public override string GetName()
		{
			// A lock has no name column of its own, so it is named by its start date in short date
			// form.
			return GetStartDateAsString();
		}

		/// <summary>
		/// Get the locked user's name.
		/// </summary>
		public string GetLockedUserName()
		{
			// A new UserSet is built on each call to turn the OwnerID into a display name.
			string sUserId = GetOwnerId();
			UserSet UserSet = new UserSet(GlobalVars);
			return UserSet.GetUserName(sUserId);
		}

		/// <summary>
		/// Get the locked project's name.
		/// </summary>
		public string GetLockedProjectName()
		{
			// Resolved through a fresh ProjectSet on each call, reading LockProjectID rather than
			// OwnerID.
			string sProjectId = GetValue("LockProjectID");
			ProjectSet ProjectSet = new ProjectSet(GlobalVars);
			return ProjectSet.GetProjectName(sProjectId);
		}

		/// <summary>
		/// Get the lock owner user id.
		/// </summary>
		public string GetOwnerId()
		{
			return GetValue("OwnerID");
		}
		public override DateTime GetStartDate()
		{
			return GetValueAsDateTime("SheetDate");
		}
		/// <summary>
		/// Get the lock start date.
		/// </summary>
		public DateTime GetLockStartDate()
		{
			return GetStartDate();
		}

		/// <summary>
		/// Get the end date. Note: this is not used for filter records.
		/// </summary>
		public DateTime GetEndDate()
		{
			// This reads the EndDate column, not LockDays. When EndDate has no usable value, the
			// result is the start day plus seven days, so SheetDate Mar 1 15:00 with no EndDate
			// yields Mar 8 00:00.
			DateTime StartDate = GetStartDate();
			DateTime EndDate = GetValueAsDateTime("EndDate");
			if (EndDate.Year < 1970)
			{
				// This is not really used anymore:
				EndDate = StartDate.Date.AddDays(7);
			}
			return EndDate;
		}
		/// <summary>
		/// Get the lock end date.
		/// </summary>
		public DateTime GetLockEndDate()
		{
			// The lock end is derived from LockDays, never from the EndDate column. Negative
			// LockDays are clamped to 0, giving an end equal to the start. The result is the
			// exclusive end day, so start Mar 1 with LockDays 7 gives Mar 8. Unlike
			// IsInLockedDateRange, the start is not cut to midnight here.
			DateTime LockStartDate = GetLockStartDate();
            int iNumDaysToLock = GetValueAsInt("LockDays");
			iNumDaysToLock = Math.Max(iNumDaysToLock, 0);
			return LockStartDate.AddDays(iNumDaysToLock);
		}
		/// <summary>
		/// Get start date as a string.
		/// </summary>
		public string GetStartDateAsString()
		{
			DateTime DateTime = GetStartDate();
			return DateTime.ToShortDateString();
		}
		/// <summary>
		/// Get end date as a string.
		/// </summary>
		public string GetEndDateAsString()
		{
			DateTime DateTime = GetEndDate();
			return DateTime.ToShortDateString();
		}
		/// <summary>
		/// Set the lock start date.
		/// </summary>
		public void SetLockStartDate(object obj)
		{
			// Values that do not give a year of 1970 or later leave SheetDate unchanged. The
			// stored value is the date formatted as a short date string, so any time of day is
			// dropped. LockDays is not touched, so the lock end moves with the start.
			DateTime Date = Globals.StringToDateTime(obj);
			if (Date.Year < 1970)
			{
				return;
			}
			string sDateTime = Date.ToShortDateString();
			SetValue("SheetDate", sDateTime);
		}
		/// <summary>
		/// Set the lock end date.
		/// This sets the number of days from the lock start date.
		/// </summary>
		public void SetLockEndDate(object obj)
		{
			// The end is stored as a day count from the current lock start, so the start must be
			// set first; setting the end before the start computes LockDays against the old start.
			// An end before the start is clamped to it, giving 0 days. Fractional days are
			// truncated: start Mar 1 00:00 and end Mar 8 12:00 give 7.5 days, stored as 7.
			DateTime Date = Globals.StringToDateTime(obj);
			if (Date.Year < 1970)
			{
				return;
			}

			DateTime StartDate = GetLockStartDate();
			if (Date < StartDate)
			{
				Date = StartDate;
			}

			TimeSpan DateSpan = Date - StartDate;
			int iLockDays = (int) DateSpan.TotalDays;
			SetValue("LockDays", (long) iLockDays);
		}
		public string GetLockedDatesAsString()
		{
			// The second date is the exclusive end day, so a 7-day lock from Mar 1 reads as Mar 1
			// - Mar 8.
			DateTime StartDate = GetLockStartDate();
			DateTime EndDate = GetLockEndDate();
			return StartDate.ToShortDateString() + " - " + EndDate.ToShortDateString();
		}
		/// <summary>
		/// Set the locked user id from an object, which will be verified against the user list.
		/// </summary>
		public void SetOwnerUserId(object obj)
		{
			// Accepts a TreeListItem, whose Value holds the id, or a string holding an id or a
			// name. Any other non-null type falls back to the current OwnerID, and null changes
			// nothing.
			if (obj == null)
			{
				return;
			}
			string sUserId = GetValue("OwnerID");
			if (obj is TreeListItem)
			{
				sUserId = ((TreeListItem) obj).Value.ToString();
			}else if (obj is String)
			{
				sUserId = (String) obj;
			}
			// The 'All users' text clears OwnerID at once, and that cleared value stays even if
			// the verification below then returns early.
			if (sUserId == "All users")
			{
				sUserId = "";
				SetValue("OwnerID", sUserId);
			}
			UserSet UserSet = new UserSet(GlobalVars);
			// A value that is not a known id is looked up again as a name or id; if that still
			// fails, OwnerID keeps the value it had before this check.
			if (!UserSet.VerifyUserId(sUserId))
			{
				UserSet UserNameSet = new UserSet(GlobalVars);
				sUserId = UserNameSet.QueryByNameOrId(sUserId);
				if (!UserNameSet.VerifyUserId(sUserId))
				{
					// Could not find a user id that matches, so we cannot modify it:
					return;
				}
			}
			SetValue("OwnerID", sUserId);
		}
		/// <summary>
		/// Set a locked user owner.
		/// </summary>
		public void SetLockedUserIdUpdate(object obj)
		{
			// Pure pass-through to SetOwnerUserId, used by SetPropertyObjectValue and
			// UIActionPrepareForEdit.
			SetOwnerUserId(obj);
		}
		/// <summary>
		/// Set the locked user Project Id.
		/// </summary>
		public void SetProjectId(object obj)
		{
			// Follows the same resolution rules as SetOwnerUserId, applied to LockProjectID.
			// TreeListItem values and strings are accepted, 'All projects' clears the column at
			// once, and an unresolvable name leaves the project id as it was before verification.
			if (obj == null)
			{
				return;
			}
			string sProjectId = GetValue("LockProjectID");
			if (obj is TreeListItem)
			{
				sProjectId = ((TreeListItem) obj).Value.ToString();
			}else if (obj is String)
			{
				sProjectId = (String) obj;
			}
			if (sProjectId == "All projects")
			{
				sProjectId = "";
				SetValue("LockProjectID", sProjectId);
			}
			ProjectSet ProjectSet = new ProjectSet(GlobalVars);
			if (!ProjectSet.VerifyProjectId(sProjectId))
			{
				ProjectSet ProjectNameSet = new ProjectSet(GlobalVars);
				sProjectId = ProjectNameSet.QueryByNameOrId(sProjectId);
				if (!ProjectNameSet.VerifyProjectId(sProjectId))
				{
					// Could not find a project id that matches, so we cannot modify it:
					return;
				}
			}
			SetValue("LockProjectID", sProjectId);
		}
		/// <summary>
		/// Set a locked user Project.
		/// </summary>
		public void SetLockedProjectIdUpdate(object obj)
		{
			SetProjectId(obj);
		}
		/// <summary>
		/// Prepare for editing a timesheet lock.
		/// </summary>
		public override void UIActionPrepareForEdit(BaseDisplayOptions DisplayOptions, bool bNewRecord, out string sDisplayUIMsg)
		{
			// Existing records are returned untouched. Only a new record is seeded from the
			// current Users and Projects filter values, and an empty filter leaves its column
			// unchanged. The message output is always empty.
			sDisplayUIMsg = "";
			if (!bNewRecord)
			{
				return;
			}
			if (DisplayOptions != null)
			{
				string sUserId = DisplayOptions.GetFilterValue("Users");
				string sProjectId = DisplayOptions.GetFilterValue("Projects");
				if (!String.IsNullOrEmpty(sUserId))
				{
					SetLockedUserIdUpdate(sUserId);
				}
				if (!String.IsNullOrEmpty(sProjectId))
				{
					SetLockedProjectIdUpdate(sProjectId);
				}
				// Locked is set to 1 again here, matching InitRowEnd; with no DisplayOptions this
				// step is skipped.
				SetValue("Locked", "1");
			}
		}

		public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
		{
			List<MenuCmdItem> MenuCmdItems = new List<MenuCmdItem>();
			// With no current record the menu is empty, and the base items are not added either.
			if (!HasRecord())
			{
				return MenuCmdItems;
			}
			// Admin status here comes straight from GlobalVars.UserLogin, not from the UserSet
			// lookup used in IsInLockedDateRange.
			bool bLoggedInUserIsAdmin = (GlobalVars.UserLogin != null && GlobalVars.UserLogin.bAdmin);
			string sFilterDateRange = GetLockedDatesAsString();
			MenuCmdItem TimesheetLockMenuCmdItem = new MenuCmdItem("Locked Date Range: " + sFilterDateRange, Images.TIMESHEET);
			TimesheetLockMenuCmdItem.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));
			// The delete command carries its confirmation prompt with it, quoting the same start -
			// end text as the menu title.
			TimesheetLockMenuCmdItem.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this,
				Prompt.SimpleYesNoConfirmation("Delete Date Range Lock",
					string.Format("Are you sure you want to delete the locked date range?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?", sFilterDateRange))));
			MenuCmdItems.Add(TimesheetLockMenuCmdItem);

			// Admin user:
			if (bLoggedInUserIsAdmin)
			{
				// Each admin entry names its action by a string such as ShowUsersGridView instead
				// of pointing at a record.
				MenuCmdItem AdminMenuCmdItem = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, this, this);
				AdminMenuCmdItem.Items.Add(new MenuCmdItem("Users", Images.RECORD_USER_ENABLED, this, "ShowUsersGridView"));
				AdminMenuCmdItem.Items.Add(new MenuCmdItem("Pay periods", Images.CALENDAR_ENABLED, this, "ShowPayPeriodsGridView"));
				AdminMenuCmdItem.Items.Add(new MenuCmdItem("Approve time and expenses", Images.TIMESHEET, this, "ShowApproveTimesheetsGridView"));
				MenuCmdItems.Add(AdminMenuCmdItem);
			}

			// Base items follow this set's own items, separated by a '-' entry that is added only
			// when the base returns at least one item.
			List<MenuCmdItem> BaseMenuCmdItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
			if (BaseMenuCmdItems != null && BaseMenuCmdItems.Count > 0)
			{
				MenuCmdItems.Add(new MenuCmdItem("-", ""));
				MenuCmdItems.AddRange(BaseMenuCmdItems);
			}
			return MenuCmdItems;
		}
        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
			// No list-level commands are offered, and the base list is not consulted.
			return new List<MenuCmdItem>();
        }
		/// <summary>
		/// On custom Menu command.
		/// </summary>
		public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
		{
			PostProcessMenuCmdItem = null;
			// The GUID assigned here is only a starting value; the out values the caller receives
			// are whatever the base call assigns.
			sNewRecordId = GetGUID();
			base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
			return;
		}
		/// <summary>
		/// Perform set up logic on all the grid columns after they have been created.
		/// </summary>
		public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
		{
			GridColumns GridColumns = base.InitializeGridColumns(Options);
			// Grids sort oldest lock first by SheetDate, although the SELECTs built in this class
			// order newest first.
			GridColumns.sSortDbColumn = "Timesheets.SheetDate";
			GridColumns.bSortAscending = true;
			return GridColumns;
		}
		public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
		{
			// Columns come from GetPropertyDescriptors, so the four lock properties appear
			// alongside the base ones. The lock start column is headed Name because GetName
			// returns the start date.
			List<GridColumn> AllGridColumns = CreateGridColumnsFromPropertyDescriptors();
			GridColumn GridColumn = FindGridColumnByDbName(AllGridColumns, "LockStartDate_Property");
			if (GridColumn != null)
			{
				GridColumn.sHeader = "Name";
			}
			return AllGridColumns;
		}
		public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
		{
			List<GridColumn> GridColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);
			// The four lock columns are appended after the base defaults in this order: start,
			// end, user, project.
			FindAndAddGridColumnByDbColumn(AllGridColumns, GridColumns, "LockStartDate_Property");
			FindAndAddGridColumnByDbColumn(AllGridColumns, GridColumns, "LockEndDate_Property");
			FindAndAddGridColumnByDbColumn(AllGridColumns, GridColumns, "LockedUser_Property");
			FindAndAddGridColumnByDbColumn(AllGridColumns, GridColumns, "LockedProject_Property");
			return GridColumns;
		}
		/// <summary>
		/// Convert a Property from within the class to a Db column.
		/// </summary>
		public override string GetDbColumnFromProperty(string sProperty)
		{
			// Maps the four virtual properties to SQL columns. The Users and Projects columns only
			// resolve because GetJoinsList adds those joins.
			switch (sProperty)
			{
				case "LockStartDate_Property":
					return "Timesheets.SheetDate";
				case "LockEndDate_Property":
					return "Timesheets.EndDate";
				case "LockedUser_Property":
					return "Users.[User]";
				case "LockedProject_Property":
					return "Projects.[Name]";
				default:
					return base.GetDbColumnFromProperty(sProperty);
			}
		}
		public override List<string> GetJoinsList()
		{
			// LEFT OUTER joins keep locks whose OwnerID or LockProjectID is empty or matches no
			// row, so locks for all users or all projects still appear.
			return new List<string>() {
				"LEFT OUTER JOIN Users ON (Timesheets.OwnerID = Users.GUID)",
                "LEFT OUTER JOIN Projects ON (Timesheets.LockProjectID = Projects.GUID)"
			};
		}
		/// <summary>
		/// No summary rows are added for lock ranges.
		/// </summary>
		public override void InsertSummaryRows(RecordsetGridDisplayOptions DisplayOptions)
		{
		}
		/// <summary>
		/// Set special row based objects on the datarow.
		/// </summary>
		public override void SetSpecialRowObjects(DataRow Row, RecordsetGridDisplayOptions DisplayOptions, bool bForceReload = true)
		{
			// A null row is ignored. After the base fills its columns, the row's GUID is used to
			// fetch a set holding that lock; if that set is null or has no record, the row keeps
			// the base values.
			if (Row == null)
			{
				return;
			}
			base.SetSpecialRowObjects(Row, DisplayOptions, bForceReload);
			string sGUID = Row["GUID"].ToString();
			TimesheetLockDatesSet ChildRecordset = GetTimesheetLockDatesSet(sGUID, false);
			if (ChildRecordset == null || !ChildRecordset.HasRecord())
			{
				return;
			}

			// .. set special properties on the Row:
			Row[BaseDataSet.COL_RECORDSET] = ChildRecordset;
			// The row keeps a reference to that set and shows its start date as the name.
			Row[BaseDataSet.COL_NAME] = ChildRecordset.GetName();
			Row[BaseDataSet.COL_IMAGENAME] = ChildRecordset.GetImageName();
		}
		// Table Properties:
		/// <summary>
		/// Convert a grid view to a data grid view.
		/// </summary>
		public override DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
		{
			DataGridViewAttributes Attributes = base.GetDataGridViewAttributes(bGroupRecords, bTotalsAtTop);
			// The raw OwnerID column is hidden because the user is shown by name through
			// LockedUser_Property.
			Attributes.HiddenColumns.Add("OwnerID");
			return Attributes;
		}
		/// <summary>
		/// Get a property object value.
		/// </summary>
		public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
		{
			// User and project values are returned as TreeListItem pairs of display name and id,
			// the same shape that SetOwnerUserId and SetProjectId read back through Value.
			switch (sDbColumn)
			{
				case "LockStartDate_Property":
					return GetLockStartDate();
				case "LockEndDate_Property":
					return GetLockEndDate();
				case "LockedUser_Property":
					return new TreeListItem(GetLockedUserName(), GetValue("OwnerID"));
				case "LockedProject_Property":
					return new TreeListItem(GetLockedProjectName(), GetValue("LockProjectID"));
				default:
					return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
			}
		}
		/// <summary>
		/// Set a property object value.
		/// </summary>
		public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
		{
			// Each virtual property routes to its setter, so all validation and clamping live in
			// those methods; other columns go to the base.
			switch (sDbColumn)
			{
				case "LockStartDate_Property":
					SetLockStartDate(obj);
					break;
				case "LockEndDate_Property":
					SetLockEndDate(obj);
					break;
				case "LockedUser_Property":
					SetLockedUserIdUpdate(obj);
					break;
				case "LockedProject_Property":
					SetLockedProjectIdUpdate(obj);
					break;
				default:
					base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
					break;
			}
		}
		/// <summary>
		/// Get combo box list choices.
		/// </summary>
		public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
		{
			// Refreshes the global project or user set and stores it back in GlobalVars. It then
			// asks that set for choices with an All option and no None option, whatever flags the
			// caller passed.
			switch (sDbColumn)
			{
				case "LockedProject_Property":
					{
						GlobalVars.GlobalProjectSet = GetGlobalProjectSet(true);
						return GlobalVars.GlobalProjectSet.GetPropertyComboBoxListChoices("", true, false);
					}
				case "LockedUser_Property":
					{
						GlobalVars.GlobalUserSet = GetGlobalUserSet(true);
						return GlobalVars.GlobalUserSet.GetPropertyComboBoxListChoices("", true, false);
					}
				default:
					return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
			}
		}
		/// <summary>
		/// Get properties list.
		/// </summary>
		public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
		{
			// Adds the four virtual properties in two categories, lock dates and lock specifics,
			// ordered 1 and 2 within each category. The names given here are the keys used by the
			// property Get and Set switches and by GetDbColumnFromProperty.
			List<RecordsetPropertyDescriptor> Props = base.GetPropertyDescriptors();
			Props.Add(new RecordsetPropertyDescriptor(this, "Lock start", "LockStartDate_Property", new Attribute[]
			{
				new CategorySorterAttribute("Lock dates", 1, 6),
				new DescriptionAttribute("Pay period start date"),
				new BrowsableAttribute(true),
				new PropertyOrderAttribute(1)
			}));
			Props.Add(new RecordsetPropertyDescriptor(this, "Lock end", "LockEndDate_Property", new Attribute[]
			{
				new CategorySorterAttribute("Lock dates", 1, 6),
				new DescriptionAttribute("Pay period end date"),
				new BrowsableAttribute(true),
				new PropertyOrderAttribute(2)
			}));
			Props.Add(new RecordsetPropertyDescriptor(this, "User", "LockedUser_Property", new Attribute[]
			{
				new CategorySorterAttribute("Lock specifics", 2, 6),
				new DescriptionAttribute("The person this range is locked for"),
				new BrowsableAttribute(true),
				new PropertyOrderAttribute(1)
			}));
			Props.Add(new RecordsetPropertyDescriptor(this, "Project", "LockedProject_Property", new Attribute[]
			{
				new CategorySorterAttribute("Lock specifics", 2, 6),
				new DescriptionAttribute("The project this range is locked for"),
				new BrowsableAttribute(true),
				new PropertyOrderAttribute(2)
			}));
			return Props;
		}

	}
}
