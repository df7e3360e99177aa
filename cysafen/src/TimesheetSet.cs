/*
 * Reads and writes rows of the Timesheets table, one row per owner and sheet date, holding submit,
 * approve, reject and lock flags together with their dates, acting user IDs, notes and a history
 * string. Query methods rebuild the SELECT command from a WHERE string and refill the set. The
 * long SubmitTimesheet overload finds or creates the row for a date and owner, applies flag
 * changes, appends history and saves it. The approve, reject and lock entry points either call
 * that overload or clear every status column on the loaded row. For the approvals grid,
 * InsertSummaryRows replaces the loaded table with grouped sections built from separate
 * TimesheetSet instances. Employee activity rows are in-memory records whose GUID starts with
 * USERACTIVITYPREFIX and which are kept in GlobalVars.RecordSetDictionary, so Update and Reload
 * skip them, QueryById copies them, and approval for them goes through TaskSet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Drawing;

namespace cysafen
{
	/// <summary>
	/// Timesheet record set. Approved and Rejected hold small bit fields rather than plain
	/// booleans: approving time passes bit 1 and approving expenses passes bit 2, so an Approved
	/// value of 3 means both.
	/// </summary>
	public class TimesheetSet : BaseDataSet
	{
		/// <summary>
		/// GUID prefix for synthetic employee-activity records, built as this prefix plus a user ID
		/// in BuildEmployeeActivityTimesheetTables. Any GUID starting with it is treated as not
		/// being a row of the Timesheets table.
		/// </summary>
		public const string USERACTIVITYPREFIX = "USER_ACTIVITY_";

		/// <summary>
		/// Fills the base-class fields that name the table, its name and order columns, image and
		/// display texts, then builds the four adapter commands against this.Connection.
		/// </summary>
		public TimesheetSet(GlobalVars gv) : base(gv)
		{
			sDbTable              = "Timesheets";
			sDbNameColumn         = "SheetDate";
			sImageName            = Images.TIMESHEET;
			sDisplayName          = "Timesheet approval";
			sDisplayNamePlural    = "Timesheet approvals";
			sDisplayDesc          = "Timesheet submit, approval, lock";
			sDbOrderBy            = "SheetDate";
			// These four record types are the ones this set reads from: tasks for hours, time off
			// and expenses for totals, and users for names and managers.
			InterestedTypes       = new List<Type>() { typeof(TaskSet), typeof(TimeOffSet), typeof(ExpenseSet), typeof(UserSet) };
			
			// Default query loads every timesheet ordered by sheet date. Each Query method below
			// replaces SelectCommand, so after one runs the adapter keeps that filtered command
			// until another replaces it.
			SelectCommand = new OleDbCommand("SELECT * FROM Timesheets ORDER BY SheetDate", this.Connection);
			// Commands give up after 30 seconds.
			SelectCommand.CommandTimeout = 30;
			this.DataAdapter.SelectCommand = SelectCommand;
			
			// OleDb binds ? markers by position, not by name, so the Parameters.Add calls below
			// must follow the SET list exactly, with GUID added last for the WHERE clause. The
			// fourth constructor argument names the DataTable column whose value the adapter reads
			// from each changed row.
			UpdateCommand = new OleDbCommand("UPDATE Timesheets SET Created = ?, Modified = ?, SheetDate = ?, EndDate = ?, SubmitDate = ?, ApproveDate = ?, RejectDate = ?, LockDate = ?, Submitted = ?, Approved = ?, Rejected = ?, Locked = ?, OwnerID = ?, ApproveUserID = ?, RejectUserID = ?, LockUserID = ?, LockProjectID = ?, AssignedUserID = ?, ApprProjTimeIDs = ?, ApprProjExpIDs = ?, Notes = ?, History = ?, LockDays = ? WHERE (GUID = ?)", this.Connection);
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
			// The three long text columns (ApprProjTimeIDs, ApprProjExpIDs, History) are given the
			// size 1073741823, while ID and Notes columns use 255.
			UpdateCommand.Parameters.Add(new OleDbParameter("ApprProjTimeIDs", OleDbType.VarWChar, 1073741823, "ApprProjTimeIDs"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ApprProjExpIDs", OleDbType.VarWChar, 1073741823, "ApprProjExpIDs"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Notes", OleDbType.VarWChar, 255, "Notes"));
			UpdateCommand.Parameters.Add(new OleDbParameter("History", OleDbType.VarWChar, 1073741823, "History"));
			UpdateCommand.Parameters.Add(new OleDbParameter("LockDays", OleDbType.Integer, 4, "LockDays"));
			UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
			
			// In the INSERT, GUID comes first in the column list, so here its parameter is added
			// first; the remaining parameters follow the column list in order.
			InsertCommand = new OleDbCommand("INSERT INTO Timesheets ([GUID], [Created], [Modified], [SheetDate], [EndDate], [SubmitDate], [ApproveDate], [RejectDate], [LockDate], [Submitted], [Approved], [Rejected], [Locked], [OwnerID], [ApproveUserID], [RejectUserID], [LockUserID], [LockProjectID], [AssignedUserID], [ApprProjTimeIDs], [ApprProjExpIDs], [Notes], [History], [LockDays]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", this.Connection);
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
			
			// Deletes match on GUID alone.
			DeleteCommand = new OleDbCommand("DELETE FROM Timesheets WHERE ([GUID] = ?)", this.Connection);
			DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
			
			// With all four commands attached, the adapter writes added, changed and deleted rows
			// of the table through them when the set is saved.
			this.DataAdapter.SelectCommand = this.SelectCommand;
			this.DataAdapter.UpdateCommand = this.UpdateCommand;
			this.DataAdapter.InsertCommand = this.InsertCommand;
			this.DataAdapter.DeleteCommand = this.DeleteCommand;
		}

		/// <summary>
		/// Returns an empty set of the same kind that shares this set's GlobalVars; no rows are
		/// copied.
		/// </summary>
		override protected BaseDataSet CreateInstance()
		{
			return new TimesheetSet(GlobalVars);
		}

		/// <summary>
		/// Doubles every single quote so the value can be placed inside a '...' SQL literal, e.g.
		/// a'b becomes a''b. Null stays null, and string concatenation renders that as nothing, so
		/// the clause compares against ''.
		/// </summary>
		private static string EscapeSql(string sValue)
		{
			if (sValue == null)
				return null;
			return sValue.Replace("'", "''");
		}

		///////////////////////////////////////////////////
		// BaseDataSet data manipulation methods
		///////////////////////////////////////////////////

		public override void InitRowEnd(ref DataRow NewRow)
		{
			// Every new row starts with all four flags at 0. The Submitted > 0 test in the query
			// methods therefore leaves it out until it is submitted.
			NewRow["Submitted"] = "0";
			NewRow["Approved"] = "0";
			NewRow["Rejected"] = "0";
			NewRow["Locked"] = "0";
		}

		/// <summary>
		/// Save guard. Outside a delete, a row with no GUID, or an employee-activity record that
		/// has no table row behind it, is not written. Deletes always reach the base Update.
		/// </summary>
		public override void Update()
		{
			if(!bDeleting)
			{
				string sGUID = this.GetGUID();
				if(string.IsNullOrEmpty(sGUID))
					return;
				if (sGUID.StartsWith(TimesheetSet.USERACTIVITYPREFIX))
					return;
			}

			base.Update();
		}

		/// <summary>
		/// Refetches the current record by its GUID. Empty and synthetic GUIDs return without
		/// touching the loaded data, because there is nothing in the table to fetch.
		/// </summary>
		public override void Reload()
		{
			string sGUID = this.GetValue("GUID");
			if(string.IsNullOrEmpty(sGUID))
				return;
			if (sGUID.StartsWith(TimesheetSet.USERACTIVITYPREFIX))
				return;
			this.QueryById(sGUID);
		}

		/// <summary>
		/// Synthetic IDs are served from GlobalVars.RecordSetDictionary instead of the database.
		/// Other IDs, and synthetic ones that are not registered or are not a TimesheetSet, go to
		/// the base lookup.
		/// </summary>
		public override int QueryById(string sId)
		{
			if (string.IsNullOrEmpty(sId))
				return base.QueryById(sId);
			if (sId.StartsWith(TimesheetSet.USERACTIVITYPREFIX))
				if (GlobalVars.RecordSetDictionary.ContainsKey(sId))
					if (GlobalVars.RecordSetDictionary[sId] is TimesheetSet)
					{
						TimesheetSet DataSet = GlobalVars.RecordSetDictionary[sId] as TimesheetSet;
						if (DataSet == null)
							return 0;
						// An empty registered record gives 0 and leaves this set's tables
						// untouched.
						if (DataSet.GetNumRecords() == 0)
							return 0;
						// Clone copies only the schema. Each row is then added from its ItemArray
						// as a new DataRow, so later edits here do not change the registered
						// record's rows.
						Tables.Clear();
						Tables.Add(DataSet.Tables[0].Clone());
						Tables[0].Rows.Clear();
						foreach(DataRow Row in DataSet.Tables[0].Rows)
							Tables[0].Rows.Add(Row.ItemArray);
						// Reports 1 found record.
						return 1;
					}
			return base.QueryById(sId);
		}
		
		/// <summary>
		/// Loads submitted sheets waiting for approval by sAssignedId: those assigned to that user,
		/// plus sheets assigned to nobody that no one has approved yet.
		/// </summary>
		public void QueryPendingTimesheetsByUserId(string sAssignedId, string sFilterUserId, DateTime StartDate, DateTime EndDate)
		{
			string where = "";

			//submitted and notset/empty, and assigned match
			//submitted and notset/empty, and assigned notset/empty, and managerID notset/empty

			where += "((AssignedUserID = '" + EscapeSql(sAssignedId) + "') OR ((AssignedUserID = '' OR AssignedUserID IS NULL) AND (ApproveUserID = '' OR ApproveUserID IS NULL)))";

			// An empty sFilterUserId leaves owners unrestricted; otherwise AddUserWhereClause
			// narrows Timesheets.OwnerID.
			if (!string.IsNullOrEmpty(sFilterUserId))
			{
				AddUserWhereClause(sFilterUserId, "Timesheets.OwnerID", ref where);
			}	

			// A year of 1970 or earlier counts as no bound, which covers default DateTime values.
			// Start is inclusive and end is exclusive: a start of day 1 and an end of day 8 keep
			// sheets dated days 1 through 7.
			if (StartDate.Year > 1970)
			{
				where += " AND\r\n    ";
				where += " Timesheets.SheetDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate);
			}
			if (EndDate.Year > 1970)
			{
				where += " AND\r\n    ";
				where += " Timesheets.SheetDate < " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate);
			}

			where += " AND\r\n    ";
			where += "(SubmitDate IS NOT NULL AND Submitted > 0)";

			// Newest sheets come first. The filtered command stays on the adapter after Fill.
			this.SelectCommand = new OleDbCommand("SELECT * FROM Timesheets WHERE " + where + " ORDER BY SheetDate DESC", Connection);
			this.DataAdapter.SelectCommand = this.SelectCommand;
			this.Fill();
		}

		/// <summary>
		/// Loads submitted sheets approved by sApprovedId. The date bounds apply to ApproveDate,
		/// not to SheetDate.
		/// </summary>
		public void QueryApprovedTimesheetsByUserId(string sApprovedId, string sFilterUserId, DateTime StartDate, DateTime EndDate)
		{
			string where = "";
			where += "(ApproveUserID = '" + EscapeSql(sApprovedId) + "')";

			if (!string.IsNullOrEmpty(sFilterUserId))
			{
				AddUserWhereClause(sFilterUserId, "Timesheets.OwnerID", ref where);
			}

			if (StartDate.Year > 1970)
			{
				where += " AND\r\n    ";
				where += " Timesheets.ApproveDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate);
			}
			if (EndDate.Year > 1970)
			{
				where += " AND\r\n    ";
				where += " Timesheets.ApproveDate < " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate);
			}

			where += " AND\r\n    ";
			where += "(SubmitDate IS NOT NULL AND Submitted > 0)";

			this.SelectCommand = new OleDbCommand("SELECT * FROM Timesheets WHERE " + where + " ORDER BY SheetDate DESC", Connection);
			this.DataAdapter.SelectCommand = this.SelectCommand;
			this.Fill();
		}

		/// <summary>
		/// Loads every submitted sheet that has an approver, within the ApproveDate bounds, and
		/// returns the distinct approver IDs through ApproveUserIds. The list is empty, not null,
		/// when nothing matches.
		/// </summary>
		public void QueryApprovedTimesheets(string sFilterUserId, DateTime StartDate, DateTime EndDate, out List<string> ApproveUserIds)
		{
			ApproveUserIds = new List<string>();

			string where = "";
			where += "(ApproveUserID <> '' AND ApproveUserID IS NOT NULL)";

			if (!string.IsNullOrEmpty(sFilterUserId))
			{
				AddUserWhereClause(sFilterUserId, "Timesheets.OwnerID", ref where);
			}

			if (StartDate.Year > 1970)
			{
				where += " AND\r\n    ";
				where += " Timesheets.ApproveDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate);
			}
			if (EndDate.Year > 1970)
			{
				where += " AND\r\n    ";
				where += " Timesheets.ApproveDate < " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate);
			}

			where += " AND\r\n    ";
			where += "(SubmitDate IS NOT NULL AND Submitted > 0)";

			SelectCommand = new OleDbCommand("SELECT * FROM Timesheets WHERE " + where + " ORDER BY SheetDate DESC", Connection);
			DataAdapter.SelectCommand = this.SelectCommand;
			Fill();

			// The table can be absent after Fill, for example when the query returned nothing or
			// failed; the out list then stays empty.
			if (Tables == null || (Tables.Count == 0))
				return;
			if (Tables[sDbTable] == null)
				return;
			// IDs are listed in order of first appearance in the SheetDate-descending result;
			// IndexOf keeps repeats out. Rows approved by U1, U2, U1 yield [U1, U2].
			foreach (DataRow Row in Tables[sDbTable].Rows)
			{
				string sUserId = Row["ApproveUserID"].ToString();
				if (!string.IsNullOrEmpty(sUserId))
				{
					if (ApproveUserIds.IndexOf(sUserId) < 0)
						ApproveUserIds.Add(sUserId);
				}
			}
		}

		/// <summary>
		/// Loads submitted sheets rejected by sRejectedId, with the date bounds applied to
		/// RejectDate.
		/// </summary>
		public void QueryRejectedTimesheetsByUserId(string sRejectedId, string sFilterUserId, DateTime StartDate, DateTime EndDate)
		{
			string where = "";
			where += "(RejectUserID = '" + EscapeSql(sRejectedId) + "')";

			if (!string.IsNullOrEmpty(sFilterUserId))
			{
				AddUserWhereClause(sFilterUserId, "Timesheets.OwnerID", ref where);
			}

			if (StartDate.Year > 1970)
			{
				where += " AND\r\n    ";
				where += " Timesheets.RejectDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate);
			}
			if (EndDate.Year > 1970)
			{
				where += " AND\r\n    ";
				where += " Timesheets.RejectDate < " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate);
			}

			where += " AND\r\n    ";
			where += "(SubmitDate IS NOT NULL AND Submitted > 0)";

			this.SelectCommand = new OleDbCommand("SELECT * FROM Timesheets WHERE " + where + " ORDER BY SheetDate DESC", Connection);
			this.DataAdapter.SelectCommand = this.SelectCommand;
			this.Fill();
		}

		/// <summary>
		/// Same scheme as QueryApprovedTimesheets, but over rejected sheets: it collects distinct
		/// RejectUserID values within the RejectDate bounds.
		/// </summary>
		public void QueryRejectedTimesheets(string sFilterUserId, DateTime StartDate, DateTime EndDate, out List<string> RejectUserIds)
		{
			RejectUserIds = new List<string>();

			string where = "";
			where += "(RejectUserID <> '' AND RejectUserID IS NOT NULL)";

			if (!string.IsNullOrEmpty(sFilterUserId))
			{
				AddUserWhereClause(sFilterUserId, "Timesheets.OwnerID", ref where);
			}

			if (StartDate.Year > 1970)
			{
				where += " AND\r\n    ";
				where += " Timesheets.RejectDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate);
			}
			if (EndDate.Year > 1970)
			{
				where += " AND\r\n    ";
				where += " Timesheets.RejectDate < " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate);
			}

			where += " AND\r\n    ";
			where += "(SubmitDate IS NOT NULL AND Submitted > 0)";

			SelectCommand = new OleDbCommand("SELECT * FROM Timesheets WHERE " + where + " ORDER BY SheetDate DESC", Connection);
			DataAdapter.SelectCommand = this.SelectCommand;
			Fill();

			if (Tables == null || (Tables.Count == 0))
				return;
			if (Tables[sDbTable] == null)
				return;
			foreach (DataRow Row in Tables[sDbTable].Rows)
			{
				string sUserId = Row["RejectUserID"].ToString();
				if (!string.IsNullOrEmpty(sUserId))
				{
					if (RejectUserIds.IndexOf(sUserId) < 0)
						RejectUserIds.Add(sUserId);
				}
			}
		}

		/// <summary>
		/// Collects the distinct owners of submitted sheets whose SubmitDate falls in the bounds.
		/// Rows with an empty or null OwnerID are excluded in SQL and again in the loop.
		/// </summary>
		public void QuerySubmittedTimesheets(string sFilterUserId, DateTime StartDate, DateTime EndDate, out List<string> SubmittedUserIds)
		{
			SubmittedUserIds = new List<string>();

			string where = "";
			where += "(OwnerID <> '' AND OwnerID IS NOT NULL)";

			if (!string.IsNullOrEmpty(sFilterUserId))
			{
				AddUserWhereClause(sFilterUserId, "Timesheets.OwnerID", ref where);
			}

			if (StartDate.Year > 1970)
			{
				where += " AND\r\n    ";
				where += " Timesheets.SubmitDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate);
			}
			if (EndDate.Year > 1970)
			{
				where += " AND\r\n    ";
				where += " Timesheets.SubmitDate < " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate);
			}

			where += " AND\r\n    ";
			where += "(SubmitDate IS NOT NULL AND Submitted > 0)";

			SelectCommand = new OleDbCommand("SELECT * FROM Timesheets WHERE " + where + " ORDER BY SheetDate DESC", Connection);
			DataAdapter.SelectCommand = this.SelectCommand;
			Fill();

			// Same guard as in the approved and rejected variants: a missing table leaves the list
			// empty.
			if (Tables == null || (Tables.Count == 0))
				return;
			if (Tables[sDbTable] == null)
				return;
			foreach (DataRow Row in Tables[sDbTable].Rows)
			{
				string sUserId = Row["OwnerID"].ToString();
				if (!string.IsNullOrEmpty(sUserId))
				{
					if (SubmittedUserIds.IndexOf(sUserId) < 0)
						SubmittedUserIds.Add(sUserId);
				}
			}
		}

		/// <summary>
		/// Loads one owner's submitted sheets, with the bounds on SubmitDate.
		/// BuildRecentlySubmittedTimesheetTables calls it once per submitter.
		/// </summary>
		public void QuerySubmittedTimesheetsByUserId(string sSubmittedId, string sFilterUserId, DateTime StartDate, DateTime EndDate)
		{
			string where = "";
			where += "(OwnerID = '" + EscapeSql(sSubmittedId) + "')";

			if (!string.IsNullOrEmpty(sFilterUserId))
			{
				AddUserWhereClause(sFilterUserId, "Timesheets.OwnerID", ref where);
			}

			if (StartDate.Year > 1970)
			{
				where += " AND\r\n    ";
				where += " Timesheets.SubmitDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate);
			}
			if (EndDate.Year > 1970)
			{
				where += " AND\r\n    ";
				where += " Timesheets.SubmitDate < " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate);
			}

			where += " AND\r\n    ";
			where += "(SubmitDate IS NOT NULL AND Submitted > 0)";

			this.SelectCommand = new OleDbCommand("SELECT * FROM Timesheets WHERE " + where + " ORDER BY SheetDate DESC", Connection);
			this.DataAdapter.SelectCommand = this.SelectCommand;
			this.Fill();
		}

		// Update all sheet dates for an owner that match given criteria
		public void QueryUpdateByUserId(string sOwnerId, DateTime OldStartDate, DateTime OldEndDate, DateTime NewStartDate, DateTime NewEndDate)
		{
			// Rows owned by sOwnerId and rows with no owner at all are both candidates for the
			// date change.
			string where = "";
			where += "((Timesheets.OwnerID = '" + EscapeSql(sOwnerId) + "')";
			where += " OR Timesheets.OwnerID = '' OR Timesheets.OwnerID IS NULL)";

			// All four dates are formatted up front; only the old ones are checked against the
			// 1970 sentinel.
			string sOldStartDate = Globals.BuildSQLQueryDateString(GlobalVars, OldStartDate);
			string sOldEndDate   = Globals.BuildSQLQueryDateString(GlobalVars, OldEndDate);

			string sNewStartDate = Globals.BuildSQLQueryDateString(GlobalVars, NewStartDate);
			string sNewEndDate   = Globals.BuildSQLQueryDateString(GlobalVars, NewEndDate);

			// The old start must match SheetDate exactly. The old end matches either EndDate or a
			// null EndDate. When neither old date is set, every row of the owner and every
			// ownerless row receives the new dates.
			if (OldStartDate.Year > 1970)
			{
				where += " AND ";
				where += "Timesheets.SheetDate = " + sOldStartDate;
			}
			if (OldEndDate.Year > 1970)
			{
				where += " AND ";
				where += "((Timesheets.EndDate = " + sOldEndDate + ")";
				where += " OR (Timesheets.EndDate IS NULL))";
			}
			// The new start and end are written as given; no sentinel check is applied to them.
			string sql = "UPDATE Timesheets SET SheetDate = " + sNewStartDate + ", EndDate = " + sNewEndDate + " WHERE " + where;

            // The statement runs through a separate BaseDataSet, so this set's SelectCommand and
            // loaded rows are left alone. Rows already loaded here keep their old dates until
            // refilled.
            BaseDataSet DataSet = new BaseDataSet(GlobalVars);
			DataSet.ExecuteSql(sql);
		}

		/// <summary>
		/// Central writer for status changes. bSetValue decides whether the chosen flags are set or
		/// cleared, and nApprove and nReject are bit masks. It returns false only when no
		/// Timesheets table came back from the query; otherwise it saves and returns true.
		/// </summary>
		public bool SubmitTimesheet(DateTime SheetDate, int iLockDays, string sOwnerUserId,
								   string sUserId, string sAssignToTimesheetManagerId, string sLockProjectID,
								   bool bSetValue,
								   bool bSubmit,
								   int nApprove,
								   int nReject,
								   bool bLock, string sNotes)
		{
			//Check if a timesheet exists for this date and owner
			//If not, create it new

			string sSheetDate = SheetDate.ToShortDateString();
			// The row is keyed by an exact SheetDate match plus OwnerID. Ownerless rows are not
			// matched here, unlike in GetStatus.
			string sSheetDateWhere = "SheetDate = " + Globals.BuildSQLQueryDateString(GlobalVars, SheetDate);

			string sql = "";
			sql += sSheetDateWhere;

			sql += " AND ";
			sql += "(OwnerID = '" + EscapeSql(sOwnerUserId) + "')";

            this.SelectCommand = new OleDbCommand("SELECT * FROM Timesheets WHERE " + sql, Connection);
			this.DataAdapter.SelectCommand = this.SelectCommand;
			this.Fill();
			
			DataTable table = Tables["Timesheets"];
			if (table == null)
				return false;

			// When no row exists for this date and owner, a blank row is added, and the SetValue
			// calls below fill it.
			bool bRowExists = (table.Rows.Count > 0);

			if (!bRowExists)
			{
				DataRow NewRow = table.NewRow();
				table.Rows.Add(NewRow);
			}

			DateTime Now = DateTime.Now;
			// Timestamps are written as the local default DateTime text of the moment this call
			// started.
			string sNow  = Now.ToString();
			
			// sUserName holds the login's sUserId, an ID and not a display name. ApproveUserID,
			// RejectUserID and LockUserID receive this ID.
			string sUserName = "";
			if (this.GlobalVars.UserLogin != null)
				sUserName = this.GlobalVars.UserLogin.sUserId;

			// A new row gets an upper-case GUID and zeroed flags and LockDays, so the bit
			// arithmetic below starts from 0.
			if (!bRowExists)
			{
				string sNewTimesheetId = Guid.NewGuid().ToString().ToUpper();
				this.SetValue("GUID",    sNewTimesheetId);
				this.SetValue("Created", sNow);
				this.SetValue("Submitted", 0L);
				this.SetValue("Approved", 0L);
				this.SetValue("Rejected", 0L);
				this.SetValue("Locked", 0L);
				this.SetValue("SubmitDate", null);
				this.SetValue("LockDays",	0L);
			}

			// These five columns are written on every call. Approve and lock calls, which pass
			// empty notes, therefore replace Notes with an empty value, and AssignedUserID always
			// takes the caller's value.
			this.SetValue("Modified", sNow);
			this.SetValue("SheetDate", sSheetDate);
			this.SetValue("OwnerID",  sOwnerUserId);
			this.SetValue("AssignedUserID", sAssignToTimesheetManagerId);
			this.SetValue("Notes", sNotes);

			// Submit handling. Submitted follows bSetValue. SubmitDate is refreshed when no
			// approval bits are passed or when none is stored, so a submit combined with an
			// approval keeps an existing submit time. Clearing the submit with nApprove 0 nulls
			// SubmitDate.
			if (bSubmit)
			{
				string strDate = GetValue("SubmitDate");
				this.SetValue("Submitted",  bSetValue);
				if (nApprove == 0 || string.IsNullOrEmpty(strDate))
					this.SetValue("SubmitDate", (bSetValue ? sNow : null));
				// Only a plain submit, with no approve, reject or lock, records the owner in
				// History; the other blocks record sUserId instead.
				if (nApprove == 0 && nReject == 0 && !bLock)
				{
					AddHistory(sOwnerUserId);
				}
			}

			// Bits are merged into the stored value. Approved 1 with nApprove 2 and bSetValue true
			// gives 3; clearing nApprove 1 from 3 leaves 2.
			if (nApprove > 0)
			{
				int nApprovedType = Globals.StringToLong(this.GetValue("Approved"));
				if (bSetValue)
					nApprovedType |= nApprove;
				else nApprovedType &= (~nApprove);
				// Any remaining approval wipes the rejection, so a sheet is never left both
				// approved and rejected.
				if (nApprovedType != 0)
				{
					this.SetValue("Rejected",   0L);
					this.SetValue("RejectDate", null);
					this.SetValue("RejectUserID",    null);
				}
				this.SetValue("Approved",    nApprovedType.ToString());
				// When the result is 0, the approval date and approver are nulled; otherwise both
				// are stamped with this call's time and login ID.
				this.SetValue("ApproveDate", (nApprovedType != 0) ? sNow : null);
				this.SetValue("ApproveUserID",    (nApprovedType != 0) ? sUserName : null);
				AddHistory(sUserId);
			}

			// Mirror of the approval block for Rejected. A nonzero rejection resets Approved to 0
			// as a whole, dropping both the time and the expense bits.
			if (nReject > 0)
			{
				int nRejectedType = Globals.StringToLong(this.GetValue("Rejected"));
				if (bSetValue)
					nRejectedType |= nReject;
				else nRejectedType &= (~nReject);
				if (nRejectedType != 0)
				{
					this.SetValue("Approved",   0L);
					this.SetValue("ApproveDate", null);
					this.SetValue("ApproveUserID",    null);
				}
				this.SetValue("Rejected",   nRejectedType.ToString());
				this.SetValue("RejectDate", (nRejectedType != 0) ? sNow : null);
				this.SetValue("RejectUserID",    (nRejectedType != 0) ? sUserName : null);
				AddHistory(sUserId);
			}

			// Lock handling. Locked, LockDate, LockUserID and LockProjectID follow bSetValue, but
			// LockDays is written in both cases.
			if (bLock)
			{
				this.SetValue("Locked",		bSetValue);
				this.SetValue("LockDate",	bSetValue ? sNow : null);
				this.SetValue("LockUserID",	bSetValue ? sUserName : null);
				this.SetValue("LockProjectID", bSetValue ? sLockProjectID : null);
				this.SetValue("LockDays",	iLockDays);
				AddHistory(sUserId);
			}
			
			// One save covers every change above. For an employee-activity GUID the overridden
			// Update skips it, although the method still returns true.
			this.Update();

			return true;
		}
		
		/// <summary>
		/// Employee-activity records cannot be submitted here and return false. Other records use
		/// their own sheet date and owner.
		/// </summary>
		public bool SubmitTimesheet(bool bSubmit)
		{
			if (IsEmployeeActivityRecord())
				return false;

			DateTime SheetDate = this.GetStartDate();
			string sOwnerId  = this.GetOwnerId();
			return SubmitTimesheet(SheetDate, sOwnerId, bSubmit);
		}

		/// <summary>
		/// Submitting from this path is refused with an exception. Unsubmitting clears every status
		/// flag, date and acting user on the currently loaded row and saves it; Notes, History,
		/// LockDays and LockProjectID keep their values.
		/// </summary>
		public bool SubmitTimesheet(DateTime SheetDate, string sOwnerUserId, bool bSubmit)
		{
			if (bSubmit)
			{
				throw new Exception("Employees must submit timesheets from the Timesheets page.");
			}

				this.SetValue("Submitted", "0");
				this.SetValue("SubmitDate", null);
				this.SetValue("Approved", "0");
				this.SetValue("ApproveDate", null);
				this.SetValue("ApproveUserID", null);
				this.SetValue("AssignedUserID", null);
				this.SetValue("AssignedUserID", null);
				this.SetValue("Rejected", "0");
				this.SetValue("RejectDate", null);
				this.SetValue("RejectUserID", null);
				this.SetValue("Locked", "0");
				this.SetValue("LockDate", null);
				this.SetValue("LockUserID", null);
				this.Update();
			
			return true;
		}

		/// <summary>
		/// Employee-activity records approve by flagging their tasks through TaskSet; real
		/// timesheets use the dated overload.
		/// </summary>
		public bool ApproveTimesheet(bool bApprove)
		{
			if (IsEmployeeActivityRecord())
				return ApproveEmployeeActivity(bApprove);

			DateTime SheetDate = this.GetStartDate();
			string sOwnerId = this.GetOwnerId();
			return ApproveTimesheet(SheetDate, sOwnerId, bApprove);
		}

		/// <summary>
		/// Returns false when the date is unset or no owner is given. Unapproving acts on the
		/// loaded row and does not look the row up by SheetDate and sOwnerUserId.
		/// </summary>
		public bool ApproveTimesheet(DateTime SheetDate, string sOwnerUserId, bool bApprove)
		{
			if (SheetDate.Year < 1970)
				return false;

			if (string.IsNullOrEmpty(sOwnerUserId))
				return false;

			// A logged-in user is required. The value GetTimesheetManagerId returns for the
			// logged-in user becomes the sheet's new AssignedUserID.
			string sMgrId = GlobalVars.UserLogin.sUserId;
			string sOwnerId = GetGlobalUserSet(false).GetTimesheetManagerId(sMgrId);
			if (bApprove)
			{
                // nApprove 1 sets the time bit only; bSubmit false leaves the submit state alone.
                return SubmitTimesheet(SheetDate, 0, sOwnerUserId, sMgrId, sOwnerId, "", true, false, 1, 0, false, "");
			}

			// Unapproving resets the whole status, not just approval: rejection, lock and
			// assignment are cleared too.
			this.SetValue("Approved", "0");
			this.SetValue("ApproveDate", null);
			this.SetValue("ApproveUserID", null);
			this.SetValue("AssignedUserID", null);
			this.SetValue("AssignedUserID", null);
			this.SetValue("Rejected", "0");
			this.SetValue("RejectDate", null);
			this.SetValue("RejectUserID", null);
			this.SetValue("Locked", "0");
			this.SetValue("LockDate", null);
			this.SetValue("LockUserID", null);
			this.Update();
			return true;
		}

		/// <summary>
		/// Writes the approved flag (1 or 0) onto the owner's tasks between the record's start and
		/// end dates via TaskSet.QueryUpdateApproved and returns its result. Any error text it
		/// reports is discarded.
		/// </summary>
		public bool ApproveEmployeeActivity(bool bApprove)
		{
			string sError = "";

			string sOwnerId  = GetOwnerId();
			DateTime OwnerStartDate	= GetStartDate();
			DateTime OwnerEndDate	= GetEndDate();
			int iApproved = (bApprove ? 1 : 0);

			TaskSet Tasks = new TaskSet(GlobalVars);
			return Tasks.QueryUpdateApproved(iApproved, sOwnerId, OwnerStartDate, OwnerEndDate, out sError);
		}

		/// <summary>
		/// Asks TaskSet for the approver and approval date of the owner's tasks in the record's
		/// date range. Its boolean result is used elsewhere as the record's approved state.
		/// </summary>
		public bool GetApprovedTimeEmployeeActivity(out string sApprovedById, out DateTime ApprovedDate)
		{
			string sError = "";

			string sOwnerId  = GetOwnerId();
			DateTime OwnerStartDate	= GetStartDate();
			DateTime OwnerEndDate	= GetEndDate();

			TaskSet Tasks = new TaskSet(GlobalVars);
			return Tasks.QueryApproved(sOwnerId, OwnerStartDate, OwnerEndDate, out sApprovedById, out ApprovedDate, out sError);
		}

		/// <summary>
		/// True only for a GUID starting with USERACTIVITYPREFIX.
		/// </summary>
		public bool IsEmployeeActivityRecord()
		{
			string sGUID = GetGUID();
			if (string.IsNullOrEmpty(sGUID))
				return false;
			if (sGUID.StartsWith(TimesheetSet.USERACTIVITYPREFIX))
				return true;
			return false;
		}

		public bool ApproveExpenses(bool bApprove)
		{
			DateTime SheetDate = this.GetStartDate();
			string sOwnerId = this.GetOwnerId();
			return ApproveExpenses(SheetDate, sOwnerId, bApprove);
		}

		/// <summary>
		/// Approval sets expense bit 2 through the central writer, with the same guards and
		/// assignment rule as ApproveTimesheet.
		/// </summary>
		public bool ApproveExpenses(DateTime SheetDate, string sOwnerUserId, bool bApprove)
		{
            if (SheetDate.Year < 1970)
                return false;

            if (string.IsNullOrEmpty(sOwnerUserId))
                return false;

            string sMgrId = GlobalVars.UserLogin.sUserId;
            string sOwnerId = GetGlobalUserSet(false).GetTimesheetManagerId(sMgrId);
            if (bApprove)
			{
                return SubmitTimesheet(SheetDate, 0, sOwnerUserId, sMgrId, sOwnerId, "", true, false, 2, 0, false, "");
			}

            return true;
		}

		public bool RejectTimesheet(bool bReject, string sNotes)
		{
			DateTime SheetDate = this.GetStartDate();
			string sOwnerId  = this.GetOwnerId();
			return RejectTimesheet(SheetDate, sOwnerId, sNotes, bReject);
		}

		/// <summary>
		/// Rejecting sets reject bit 1 with the given notes, which also clears approval. The
		/// rejection email goes out only after a successful write, naming the logged-in user, the
		/// owner, the sheet date and the notes.
		/// </summary>
		public bool RejectTimesheet(DateTime SheetDate, string sOwnerUserId, string sNotes, bool bReject)
		{
			if (SheetDate.Year < 1970)
				return false;

			if (string.IsNullOrEmpty(sOwnerUserId))
				return false;

			EmailNotifications Email = new EmailNotifications(GlobalVars);

			string sMgrId = GlobalVars.UserLogin.sUserId;
			UserSet User = GetGlobalUserSet(false);
			string sOwnerId = User.GetTimesheetManagerId(sMgrId);
			if (bReject)
			{
				bool bSuccess = SubmitTimesheet(SheetDate, 0, sOwnerUserId, sMgrId, sOwnerId, "", true, false, 0, 1, false, sNotes);
				if (bSuccess)
				{
					Email.CheckSendTimesheetRejectedEmail(GlobalVars.UserLogin, GlobalVars.UserLogin.sUserId, sOwnerUserId, SheetDate, sNotes);
				}
				return bSuccess;
			}

			// Un-rejecting clears every status column on the loaded row, the same reset that
			// ApproveTimesheet uses.
			this.SetValue("Approved", "0");
			this.SetValue("ApproveDate", null);
			this.SetValue("ApproveUserID", null);
			this.SetValue("AssignedUserID", null);
			this.SetValue("AssignedUserID", null);
			this.SetValue("Rejected", "0");
			this.SetValue("RejectDate", null);
			this.SetValue("RejectUserID", null);
			this.SetValue("Locked", "0");
			this.SetValue("LockDate", null);
			this.SetValue("LockUserID", null);
			this.Update();
			return true;
		}

		public bool LockTimesheet(bool bLock)
		{
			DateTime SheetDate = this.GetStartDate();
			string sOwnerId  = this.GetOwnerId();
			return LockTimesheet(SheetDate, sOwnerId, bLock);
		}

		/// <summary>
		/// Locking passes LockDays 0 and an empty project. LoadLockedDates reads 0 as a seven-day
		/// lock, and IsLockedDate reads an empty project as covering every project.
		/// </summary>
		public bool LockTimesheet(DateTime SheetDate, string sOwnerUserId, bool bLock)
		{
			if (SheetDate.Year < 1970)
				return false;

			if (string.IsNullOrEmpty(sOwnerUserId))
				return false;

			string sMgrId = GlobalVars.UserLogin.sUserId;
			string sOwnerId = GetGlobalUserSet(false).GetTimesheetManagerId(sMgrId);
			if (bLock)
			{
				return SubmitTimesheet(SheetDate, 0, sOwnerUserId, sMgrId, sOwnerId, "", true, false, 0, 0, bLock, "");
			}

			// Unlocking clears all status columns, not only the lock fields.
			this.SetValue("Approved", "0");
			this.SetValue("ApproveDate", null);
			this.SetValue("ApproveUserID", null);
			this.SetValue("AssignedUserID", null);
			this.SetValue("AssignedUserID", null);
			this.SetValue("Rejected", "0");
			this.SetValue("RejectDate", null);
			this.SetValue("RejectUserID", null);
			this.SetValue("Locked", "0");
			this.SetValue("LockDate", null);
			this.SetValue("LockUserID", null);
			this.Update();
			return true;
		}

		/// <summary>
		/// Prepends "&lt;short date&gt; &lt;name&gt;" to History. The name comes from the user
		/// record for sUserId, falling back to the login's username. Nothing is added when no name
		/// is found.
		/// </summary>
		private void AddHistory(string sUserId)
		{
			string sUserName = "";

			UserSet User = GetUserSet(sUserId, false);
			if (User != null)
				sUserName = User.GetName();
			else if (this.GlobalVars.UserLogin != null)
				sUserName = this.GlobalVars.UserLogin.sUsername;
			if (!string.IsNullOrEmpty(sUserName))
			{
				string sDate = DateTime.Now.ToShortDateString();
				string sHistory = GetValue("History");
				string sNewInfo = sDate + " " + sUserName;
				// If today's entry for this name is already in the text, nothing changes.
				// Otherwise "D2 U2" goes in front of "D1 U1" to give "D2 U2, D1 U1".
				if (sHistory.IndexOf(sNewInfo) < 0)
				{
					if (sHistory.Length > 0)
						sHistory = ", " + sHistory;
					sHistory = sNewInfo + sHistory;
					SetValue("History", sHistory);
				}
			}
		}

		/// <summary>
		/// Same history rule, but written straight into a given DataRow and always using the
		/// login's username. ApproveAll uses it while it loops over rows.
		/// </summary>
		private void AddHistory(DataRow Row)
		{
			string sUserName = this.GlobalVars.UserLogin.sUsername;
			if (sUserName != null && sUserName.Length > 0)
			{
				DateTime Now = DateTime.Now;
				string sHistory;
				sHistory = Row["History"].ToString();
				string sDate = Now.ToShortDateString();
				string sNewInfo = sDate + " " + sUserName;
				if (sHistory.IndexOf(sNewInfo) < 0)
				{
					if (sHistory.Length > 0)
						sHistory = ", " + sHistory;
					sHistory = sNewInfo + sHistory;
					Row["History"] = sHistory;
				}
			}
		}

		/// <summary>
		/// Looks up the sheet for a date and owner and reports its status through the ref
		/// parameters. It returns false only when the query yields no table; a true result with an
		/// empty sTimesheetId means no sheet matched.
		/// </summary>
		public bool GetStatus(DateTime SheetDate, string sOwnerUserId, bool bRequireSubmitDate, out string sTimesheetId,
							ref bool bIsSubmitted,
							ref int	nApprove,
							ref int	nReject,
							ref bool bLock,
							ref string sApproveUserId,
							ref string sRejectUserId,
							ref string sApprProjTimeIDs,
							ref string sApprProjExpIDs,
							ref string sHistory,
							ref string sStatusNotes)
		{
			// Defaults are set first, so callers see not-submitted, zero bits and empty strings
			// when no row matches.
			sTimesheetId = "";
			bIsSubmitted = false;
			nApprove = 0;
			nReject = 0;
			bLock = false;
			sApproveUserId = "";
			sRejectUserId = "";
			sApprProjTimeIDs = "";
			sApprProjExpIDs = "";
			sStatusNotes = "";

			string sSheetDate = SheetDate.ToShortDateString();
			
			string sSheetDateWhere =  "SheetDate = " + Globals.BuildSQLQueryDateString(GlobalVars, SheetDate);
			string sql = "";
			sql += sSheetDateWhere;
			sql += " AND ";
			// Unlike SubmitTimesheet, ownerless rows also match the owner here.
			sql += "(OwnerID = '" + EscapeSql(sOwnerUserId) + "' OR OwnerID = '' OR OwnerID IS NULL)";

			// With bRequireSubmitDate, only sheets whose SubmitDate is later than
			// EarliestValidDate count, which leaves out rows never submitted.
			if (bRequireSubmitDate)
			{
				sql += " AND ";
				DateTime EarliestValidDate = new DateTime(2000, 01, 01, 00, 00, 00);
				sql += "(SubmitDate > " + Globals.BuildSQLQueryDateString(this.GlobalVars, EarliestValidDate) + ")";
			}

            this.SelectCommand = new OleDbCommand("SELECT * FROM Timesheets WHERE " + sql, Connection);
			this.DataAdapter.SelectCommand = this.SelectCommand;
			this.Fill();

            DataTable table = Tables["Timesheets"];
			if (table == null)
				return false;

			if (table.Rows.Count > 0)
			{
				sTimesheetId 		= GetValue("GUID");
				string sSubmitted	= GetValue("Submitted");
				string sApproved	= GetValue("Approved");
				string sRejected	= GetValue("Rejected");
				string sLocked		= GetValue("Locked");
				sApproveUserId		= GetValue("ApproveUserID");
				sRejectUserId		= GetValue("RejectUserID");
				sHistory			= GetValue("History");
				sStatusNotes		= GetValue("Notes");
				sApprProjTimeIDs	= GetValue("ApprProjTimeIDs");
				sApprProjExpIDs		= GetValue("ApprProjExpIDs");
						
				// Submitted and Locked count as true only for the exact text "1", while Approved
				// and Rejected keep their raw bit values for the caller to test.
				bIsSubmitted		= ((sSubmitted == "1") ? true : false);
				nApprove			= Globals.StringToLong(sApproved);
				nReject				= Globals.StringToLong(sRejected);
				bLock				= ((sLocked == "1") ? true : false);
			}
			return true;
		}
		
		/// <summary>
		/// Collects every locked sheet relevant to an owner into five caller-owned lists. Entries
		/// are appended, not reset, and index i in each list describes the same lock.
		/// </summary>
		public bool LoadLockedDates(string sOwnerUserId, 
									ref ArrayList StartDates, 
									ref ArrayList EndDates, 
									ref ArrayList UserGuids, 
									ref ArrayList ProjIDs, 
									ref ArrayList LockGuids)
		{
			string sql = "";
			sql += "(Locked = 1)";
			
			// An empty owner ID loads every locked sheet. Otherwise the owner's own locks,
			// ownerless locks, and locks on every ID GetParentIds returns for that owner all
			// apply.
			if (sOwnerUserId.Length > 0)
			{
				sql += " AND ";
				sql += "(";
				sql += "OwnerID = '" + EscapeSql(sOwnerUserId) + "'" + " OR OwnerID = '' OR OwnerID IS NULL";
				List<string> ParentIds = new List<string> ();
				GetGlobalUserSet(false).GetParentIds(sOwnerUserId, ref ParentIds);
				for (int i=0; i<ParentIds.Count; i++)
					sql += " OR OwnerID = '" + EscapeSql(ParentIds[i]) + "'";
				sql += ")";
			}

            this.SelectCommand = new OleDbCommand("SELECT * FROM Timesheets WHERE " + sql + " ORDER BY SheetDate DESC", Connection);
			this.DataAdapter.SelectCommand = this.SelectCommand;
			this.Fill();

			DataTable table = Tables["Timesheets"];
			if (table == null)
				return false;

			foreach (DataRow Row in table.Rows)
			{
				int			iLockDays      = 0;
				DateTime	StartLockDate;
				string		sOwnerUserId2;
				string		sProjId;
				string		sLockGuid;

				sLockGuid	   = Row["GUID"]      as string;
				iLockDays	   = Globals.StringToLong(Row["LockDays"]);
				StartLockDate  = Globals.StringToDateTime(Row["SheetDate"]);
				sOwnerUserId2  = Row["OwnerID"]   as string;
				sProjId		   = Row["LockProjectID"] as string;
				// A LockDays value over 365 or of 0 becomes 7. The end is inclusive: a start on
				// day 1 with LockDays 7 ends on day 7.
				if (iLockDays > 365)
					iLockDays = 0;
				if (iLockDays == 0)
					iLockDays = 7;
				DateTime EndLockDate = StartLockDate;
				EndLockDate = EndLockDate.AddDays(iLockDays);
				EndLockDate = EndLockDate.AddDays(-1);

				string sStartDate = StartLockDate.ToShortDateString();
				string sEndDate = EndLockDate.ToShortDateString();

				StartDates.Add(StartLockDate);
				EndDates.Add(EndLockDate);
				UserGuids.Add(sOwnerUserId2);
				ProjIDs.Add(sProjId);
				LockGuids.Add(sLockGuid);
			}
			return true;
		}

		/// <summary>
		/// True when Time falls inside any lock loaded for sOwnerID, with the project rule applied.
		/// </summary>
		public bool IsLockedDate(string sOwnerID, string sFindProjectID, DateTime Time)
		{
			ArrayList StartLockDates = new ArrayList();
			ArrayList EndLockDates	= new ArrayList();
			ArrayList UserGuids		= new ArrayList();
			ArrayList LockGuids		= new ArrayList();
			ArrayList ProjIDs		= new ArrayList();

			LoadLockedDates(sOwnerID, ref StartLockDates, ref EndLockDates, ref UserGuids, ref ProjIDs, ref LockGuids);
			
			int nNumLocks = StartLockDates.Count;
			for (int i=0; i<nNumLocks; i++)
			{
				DateTime StartLockDate = (DateTime)StartLockDates[i];
				DateTime EndLockDate   = (DateTime)EndLockDates[i];
				string sProjId		   = (string)ProjIDs[i];

				string sTime = Time.ToShortDateString();
				string sSt = StartLockDate.ToShortDateString();
				string sEn = EndLockDate.ToShortDateString();

				// Both bounds are inclusive and compared with the time of day. A lock matches when
				// no project is asked for, when the lock names no project, or when the IDs are
				// equal ignoring case.
				if (Time >= StartLockDate && Time <= EndLockDate)
				if (sFindProjectID == null ||
					sFindProjectID.Length <= 0||
					sProjId == null ||
					sProjId.Length <= 0 ||
					string.Compare(sFindProjectID, sProjId, true)==0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Adds or removes one project ID in a sheet's comma-separated list of approved projects,
		/// time or expense list according to bTime. Like SubmitTimesheet, it creates the row for
		/// this date and owner when none exists.
		/// </summary>
		public bool ApproveProject(DateTime SheetDate, string sOwnerUserId, string sProjectID, bool bTime, bool bApprove)
		{
			//Check if a timesheet exists for this date and owner
			//If not, create it new

			string sSheetDate = SheetDate.ToShortDateString();
			string sSheetDateWhere =  "SheetDate = " + Globals.BuildSQLQueryDateString(GlobalVars, SheetDate);

			string sql = "";
			sql += sSheetDateWhere;

			sql += " AND ";
			sql += "(OwnerID = '" + EscapeSql(sOwnerUserId) + "')";

            this.SelectCommand = new OleDbCommand("SELECT * FROM Timesheets WHERE " + sql, Connection);
			this.DataAdapter.SelectCommand = this.SelectCommand;
			this.Fill();

			DataTable table = Tables["Timesheets"];
			if (table == null)
				return false;

			bool bRowExists = (table.Rows.Count > 0);

			if (!bRowExists)
			{
				DataRow NewRow = table.NewRow();
				table.Rows.Add(NewRow);
			}

			DateTime Now = DateTime.Now;
			string sNow  = Now.ToString();

            if (!bRowExists)
			{
				string sNewTimesheetId = Guid.NewGuid().ToString().ToUpper();
				this.SetValue("GUID",    sNewTimesheetId);
				this.SetValue("Created", sNow);
				this.SetValue("Submitted", 0L);
				this.SetValue("Approved", 0L);
				this.SetValue("Rejected", 0L);
				this.SetValue("Locked", 0L);
				this.SetValue("SubmitDate", null);
				this.SetValue("LockDays",	0L);
			}

			this.SetValue("Modified", sNow);
			this.SetValue("SheetDate", sSheetDate);
			this.SetValue("OwnerID", sOwnerUserId);

			// Both lists are read and both are written back, so only the chosen one changes.
			string sApprProjTimeIDs	  = GetValue("ApprProjTimeIDs");
			string sApprProjExpIDs	  = GetValue("ApprProjExpIDs");

			if (bApprove)
			{
				if (bTime)
				{
					// An ID is appended with a comma separator only if it does not already appear.
					if (sApprProjTimeIDs.IndexOf(sProjectID) < 0)
					{
						if (sApprProjTimeIDs.Length > 0)
							sApprProjTimeIDs += ",";
						sApprProjTimeIDs += sProjectID;
					}
				}
				else
				{
					if (sApprProjExpIDs.IndexOf(sProjectID) < 0)
					{
						if (sApprProjExpIDs.Length > 0)
							sApprProjExpIDs += ",";
						sApprProjExpIDs += sProjectID;
					}
				}
			}
			else
			{
				if (bTime)
				{
					// Removal deletes "ID," first, then a bare ID. Removing B from "A,B,C" gives
					// "A,C".
					sApprProjTimeIDs = sApprProjTimeIDs.Replace(sProjectID+",", "");
					sApprProjTimeIDs = sApprProjTimeIDs.Replace(sProjectID, "");
				}
				else
				{
					sApprProjExpIDs = sApprProjExpIDs.Replace(sProjectID+",", "");
					sApprProjExpIDs = sApprProjExpIDs.Replace(sProjectID, "");
				}
			}

			this.SetValue("ApprProjTimeIDs", sApprProjTimeIDs);
			this.SetValue("ApprProjExpIDs", sApprProjExpIDs);

			this.Update();

			return true;
		}

		/// <summary>
		/// Bulk approval of submitted sheets whose SheetDate equals Start. When sAssignedID is
		/// given, only sheets assigned to that user or unassigned and unapproved are included, the
		/// same test as the pending query.
		/// </summary>
		public void ApproveAll(DateTime Start, DateTime End, string sAssignedID, string sNewAssignID)
		{
			string sWhere = "";

			if (!string.IsNullOrEmpty(sAssignedID))
			{
				if (sWhere.Length > 0)
					sWhere += " AND ";
				sWhere += "((AssignedUserID = '" + EscapeSql(sAssignedID) + "') OR ((AssignedUserID = '' OR AssignedUserID IS NULL) AND (ApproveUserID = '' OR ApproveUserID IS NULL)))";
			}

				if (sWhere.Length > 0)
					sWhere += " AND ";
				// Only submitted sheets qualify, whether or not an assignee is given.
				sWhere += "(SubmitDate IS NOT NULL AND Submitted > 0)";

			string sStart = Start.ToShortDateString();
			string sDateFilter = "(SheetDate = " + Globals.BuildSQLQueryDateString(GlobalVars, Start) + ")";
			if (sWhere.Length > 0)
				sWhere += " AND ";
			sWhere += sDateFilter;

			this.SelectCommand = new OleDbCommand("SELECT * FROM Timesheets WHERE " + sWhere + " ORDER BY SheetDate DESC", Connection);
			this.DataAdapter.SelectCommand = this.SelectCommand;
			this.Fill();

			DateTime Now = DateTime.Now;
			string sDateTime = Now.ToShortDateString() + " " + Now.ToLongTimeString();

			DataTable table = Tables["Timesheets"];
			if (table == null)
				return;

			int nNumTimesheets = table.Rows.Count;
			// Each sheet becomes Approved 1, the time-only value, whatever bits it held, with
			// rejection cleared. The approver is recorded as sAssignedID and the sheet is
			// reassigned to sNewAssignID.
			for (int i=0; i<nNumTimesheets; i++)
			{
				table.Rows[i]["Modified"] = sDateTime;
				table.Rows[i]["Approved"] = "1";
				table.Rows[i]["Rejected"] = "0";

				table.Rows[i]["RejectUserID"] = "";
				table.Rows[i]["RejectDate"] = System.DBNull.Value;

				table.Rows[i]["ApproveUserID"] = sAssignedID;
				table.Rows[i]["ApproveDate"] = sDateTime;

				table.Rows[i]["AssignedUserID"] = sNewAssignID;
				AddHistory(table.Rows[i]);
			}

			// One save writes every changed row back through the adapter's UPDATE command.
			this.Update();
		}

		/// <summary>
		/// Moves sheet dates through QueryUpdateByUserId and always reports true.
		/// </summary>
		public bool ReplaceDates(string sOwnerId, DateTime OldStart, DateTime OldEnd, DateTime NewStart, DateTime NewEnd)
		{
			QueryUpdateByUserId(sOwnerId, OldStart, OldEnd, NewStart, NewEnd);
			return true;
		}

		/// <summary>
		/// Builds the grid filter from display options: created-date range, owner filter, then
		/// sheet-date range. When no sheet dates are given and defaults are requested, it supplies
		/// the last two months up to tomorrow.
		/// </summary>
		public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
		{
			string sql = "";

			// sAutoFilter is cleared on every build so a previous default range is not shown
			// again.
			DisplayOptions.sAutoFilter = "";
			DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Created"), "Timesheets.Created", ref sql);
			
			// ownerid
			AddUserWhereClause(DisplayOptions.GetFilterValue("Users"), "Timesheets.OwnerID", ref sql);

			DateTime StartDate, EndDate;
			DisplayOptions.GetWhereClauseDates(DisplayOptions.GetFilterValue("Date range"), "Timesheets.SheetDate", out StartDate, out EndDate);

			if (StartDate.Year < 1970 && EndDate.Year < 1970)
			{
				if (DisplayOptions.bSupplyDefaultDatesWhenNone)
				{
					// The default window is recorded in AutoFilterStartDate and AutoFilterEndDate.
					// The summary-row builders later fall back to these values when the filter has
					// no dates.
					DisplayOptions.AutoFilterStartDate = DateTime.Now.AddMonths(-2);
					DisplayOptions.AutoFilterEndDate = DateTime.Now.AddDays(1);
					if (!string.IsNullOrEmpty(sql))
						sql += " AND\r\n    ";
					sql += "Timesheets.SheetDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, DisplayOptions.AutoFilterStartDate);
					sql += " AND ";
					sql += "Timesheets.SheetDate <  " + Globals.BuildSQLQueryDateString(GlobalVars, DisplayOptions.AutoFilterEndDate);
					DisplayOptions.sAutoFilter += DisplayOptions.AutoFilterStartDate.ToShortDateString() + " - " + DisplayOptions.AutoFilterEndDate.ToShortDateString();
				}
			}
			else
			{
				// With one or both bounds set, each is added on its own, joined by AND only when
				// both are present; the end is exclusive.
				if (!string.IsNullOrEmpty(sql))
					sql += " AND\r\n    ";
				if (StartDate.Year > 1970)
					sql += "Timesheets.SheetDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate);
				if (StartDate.Year > 1970 && EndDate.Year > 1970)
					sql += " AND ";
				if (EndDate.Year > 1970)
					sql += "Timesheets.SheetDate <  " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate) + "";
			}

			return sql;
		}

		/// <summary>
		/// A timesheet's display name is its owner's user name, so grid rows show the person, not
		/// the date.
		/// </summary>
		public override string GetName()
		{
			return GetUserName();
		}

		/// <summary>
		/// Looks up the OwnerID value through a fresh UserSet on every call.
		/// </summary>
		public override string GetUserName()
		{
			string sOwnerGUID = GetValue("OwnerID");
			UserSet User = new UserSet(GlobalVars);
			return User.GetUserName(sOwnerGUID);
		}

		public string GetOwnerId()
		{
			return GetValue("OwnerID");
		}

		public string GetLockedUserName()
		{
			string sOwnerGUID = GetOwnerId();
			UserSet User = new UserSet(GlobalVars);
			return User.GetUserName(sOwnerGUID);
		}

		public string GetLockedProjectName()
		{
			string sProjGUID = GetValue("LockProjectID");
			ProjectSet Projects = new ProjectSet(GlobalVars);
			return Projects.GetProjectName(sProjGUID);
		}

		public override DateTime GetStartDate()
		{
			return GetValueAsDateTime("SheetDate");
		}

		public DateTime GetLockStartDate()
		{
			return GetStartDate();
		}

		/// <summary>
		/// A sheet without an EndDate is taken to last seven days: a start on day 1 gives an end on
		/// day 8.
		/// </summary>
		public DateTime GetEndDate()
		{
			DateTime StartDate = GetStartDate();
			DateTime EndDate   = GetValueAsDateTime("EndDate");
			if (EndDate.Year < 1970)
			{
				EndDate = StartDate.Date.AddDays(7);
			}

			return EndDate;
		}

		/// <summary>
		/// Writes the short-date text without saving. Synthetic activity records get their range
		/// through this method and SetEndDateNoUpdate.
		/// </summary>
		public override void SetStartDateNoUpdate(DateTime StartDate)
		{
			string sStartDate = StartDate.ToShortDateString();
			SetValue("SheetDate", sStartDate);
		}

		public override void SetEndDateNoUpdate(DateTime EndDate)
		{
			string sEndDate = EndDate.ToShortDateString();
			SetValue("EndDate", sEndDate);
		}

		public DateTime GetSubmitDate()
		{
			return GetValueAsDateTime("SubmitDate");
		}

		/// <summary>
		/// Lock end is start plus LockDays, with negatives clamped to 0 and no seven-day default.
		/// LockDays 7 from day 1 gives day 8, and LockDays 0 gives the start itself.
		/// </summary>
		public DateTime GetLockEndDate()
		{
			DateTime StartDate = GetLockStartDate();
			int iLockDays = GetValueAsInt("LockDays");
			iLockDays = Math.Max(iLockDays, 0);
			DateTime EndDate = StartDate.AddDays(iLockDays);
			return EndDate;
		}

		public string GetStartDateAsString()
		{
			return GetStartDate().ToShortDateString();
		}

		public string GetEndDateAsString()
		{
			return GetEndDate().ToShortDateString();
		}

		/// <summary>
		/// Inclusive last day for display: a day-1 start with no EndDate ends on day 8 and shows
		/// day 7. The result is never earlier than the start.
		/// </summary>
		public string GetEndDateMinusOneDayAsString()
		{
			DateTime StartDate = GetStartDate();
			DateTime EndDate   = GetEndDate();
			EndDate = EndDate.AddDays(-1);
			if (EndDate < StartDate)
				EndDate = StartDate;
			return EndDate.ToShortDateString();
		}

		/// <summary>
		/// Dates before 1970 are ignored and leave SheetDate as it was.
		/// </summary>
		public void SetLockStartDate(object obj)
		{
			DateTime StartDate = Globals.StringToDateTime(obj);
			if (StartDate.Year < 1970)
			{
				return;
			}

			string sStartDate = StartDate.ToShortDateString();
			SetValue("SheetDate", sStartDate);
		}

		/// <summary>
		/// Stores the whole days from lock start to EndDate, clamped so the end is never before the
		/// start. Start day 1 and end day 8 store LockDays 7, which GetLockEndDate turns back into
		/// day 8.
		/// </summary>
		public void SetLockEndDate(object obj)
		{
			DateTime EndDate = Globals.StringToDateTime(obj);
			if (EndDate.Year < 1970)
			{
				return;
			}

			DateTime StartDate = GetLockStartDate();
			if (EndDate < StartDate)
				EndDate = StartDate;
			TimeSpan Span = EndDate - StartDate;
			int iLockDays = (int)Span.TotalDays;
			SetValue("LockDays", iLockDays);
		}

		public string GetAssignedToUserName()
		{
			string sProjGUID = GetValue("AssignedUserID");
			UserSet Users = new UserSet(GlobalVars);
			return Users.GetUserName(sProjGUID);
		}

		public void SetLockedUserIdUpdate(object obj)
		{
			SetOwnerUserId(obj);
		}

		/// <summary>
		/// Accepts a tree item, whose Value is used, or a plain string; any other type keeps the
		/// current OwnerID. A value that is not a known user ID is resolved as a name or ID, and if
		/// it still fails verification nothing is written.
		/// </summary>
		public void SetOwnerUserId(object obj)
		{
			if (obj == null)
				return;

			string sId = GetValue("OwnerID");
			if (obj is TreeListItem)
				sId = ((TreeListItem)obj).Value.ToString();
			else if (obj is string)
				sId = (string)obj;
			UserSet Users = new UserSet(GlobalVars);
			if (!Users.VerifyUserId(sId))
			{
				UserSet User2 = new UserSet(GlobalVars);
				sId = User2.QueryByNameOrId(sId);
				if (!User2.VerifyUserId(sId))
					return;
			}
            SetValue("OwnerID", sId);
		}

		/// <summary>
		/// Same resolution rules as SetOwnerUserId, applied to LockProjectID with project lookups.
		/// </summary>
		public void SetProjectId(object obj)
		{
			if (obj == null)
				return;

			string sId = GetValue("LockProjectID");
			if (obj is TreeListItem)
				sId = ((TreeListItem)obj).Value.ToString();
			else if (obj is string)
				sId = (string)obj;
			ProjectSet Projects = new ProjectSet(GlobalVars);
			if (!Projects.VerifyProjectId(sId))
			{
				ProjectSet Proj2 = new ProjectSet(GlobalVars);
				sId = Proj2.QueryByNameOrId(sId);
				if (!Proj2.VerifyProjectId(sId))
					return;
			}
			SetValue("LockProjectID", sId);
		}

		public void SetLockedProjectIdUpdate(object obj)
		{
			SetProjectId(obj);
		}

		/// <summary>
		/// Activity records take their approval date from their tasks; real sheets read
		/// ApproveDate.
		/// </summary>
		public DateTime GetApproveDate()
		{
			if (IsEmployeeActivityRecord())
			{
				string sApprovedById;
				DateTime ApprDate;
				GetApprovedTimeEmployeeActivity(out sApprovedById, out ApprDate);
				return ApprDate;
			}
			return GetValueAsDateTime("ApproveDate");
		}

		/// <summary>
		/// Unset dates, before 1970, display as empty text.
		/// </summary>
		public string GetApproveDateAsString()
		{
			DateTime dt = GetApproveDate();
			if (dt.Year < 1970)
				return "";
			return dt.ToShortDateString() + " " + dt.ToShortTimeString();
		}

		/// <summary>
		/// For activity records the approver ID comes from the tasks and replaces the stored
		/// ApproveUserID.
		/// </summary>
		public string GetApprovedByUserName()
		{
			string sUserGUID = GetValue("ApproveUserID");
			if (IsEmployeeActivityRecord())
			{
				DateTime ApprDate;
				GetApprovedTimeEmployeeActivity(out sUserGUID, out ApprDate);
			}
			UserSet Users = new UserSet(GlobalVars);
			return Users.GetUserName(sUserGUID);
		}

		public string GetRejectedByUserName()
		{
			string sUserGUID = GetValue("RejectUserID");
			UserSet Users = new UserSet(GlobalVars);
			return Users.GetUserName(sUserGUID);
		}

		/// <summary>
		/// Activity records count as approved when TaskSet reports approved tasks. Real sheets need
		/// the time bit, meaning an Approved value of 1 or 3.
		/// </summary>
		public bool GetTimesheetApprovedAsBool()
		{
			if (IsEmployeeActivityRecord())
			{
				string sApprovedById;
				DateTime ApprDate;
				return GetApprovedTimeEmployeeActivity(out sApprovedById, out ApprDate);
			}
			int nApprovedType = Globals.StringToLong(GetValue("Approved"));
			return (nApprovedType == 1 || nApprovedType == 3);
		}

		/// <summary>
		/// Expenses count as approved for an Approved value of 2 or 3.
		/// </summary>
		public bool GetExpensesApprovedAsBool()
		{
			int nApprovedType = Globals.StringToLong(GetValue("Approved"));
			return (nApprovedType == 2 || nApprovedType == 3);
		}

		/// <summary>
		/// Property-grid setter. Because the short SubmitTimesheet overload routes here, true ends
		/// in the exception from the three-argument overload, and false clears every status column.
		/// </summary>
		public void SetTimesheetSubmitted(object obj)
		{
			if (obj == null)
				return;
			bool b = Globals.StringToBool(obj);

			SubmitTimesheet(b);
		}

		/// <summary>
		/// Null leaves the record unchanged; any other value is converted to a boolean and passed
		/// to the full approve or unapprove path.
		/// </summary>
		public void SetTimesheetApproved(object obj)
		{
			if (obj == null)
				return;
			bool b = Globals.StringToBool(obj);

			ApproveTimesheet(b);
		}

		public DateTime GetRejectDate()
		{
			return GetValueAsDateTime("RejectDate");
		}

		public string GetRejectDateAsString()
		{
			DateTime dt = GetRejectDate();
			if (dt.Year < 1970)
				return "";
			return dt.ToShortDateString() + " " + dt.ToShortTimeString();
		}

		/// <summary>
		/// Rejection from the grid carries empty notes.
		/// </summary>
		public void SetTimesheetRejected(object obj)
		{
			if (obj == null)
				return;
			bool b = Globals.StringToBool(obj);

			RejectTimesheet(b, "");
		}

		public void SetTimesheetLocked(object obj)
		{
			if (obj == null)
				return;
			bool bLock = Globals.StringToBool(obj);

			LockTimesheet(bLock);
		}

		public void SetExpensesApproved(object obj)
		{
			if (obj == null)
				return;
			bool b = Globals.StringToBool(obj);

			ApproveExpenses(b);
		}

		/// <summary>
		/// Record's total is logged task duration plus time off between its start and end. Real
		/// sheets move the end to the following midnight so the whole last day counts, while
		/// activity records use their stored end as is.
		/// </summary>
		public double GetTotalHours()
		{
			DateTime StartDate = GetStartDate();
			DateTime EndDate = GetEndDate();
			string sOwnerId  = GetOwnerId();
			if (!IsEmployeeActivityRecord())
			{
				// A day-1 start with no EndDate reaches day 8, then day 9, so tasks dated days 1
				// through 8 are summed.
				if (EndDate.Year > 1970)
					EndDate = EndDate.Date.AddDays(1);
			}
			double hours = 0;
			TaskSet Worklog = new TaskSet(GlobalVars);

			double worklogHours = Worklog.QueryTotalByDbColumn("Tasks.Duration", StartDate, EndDate, sOwnerId, "", "", "", "", "", "");
			
			hours = GetTotalTimeoffHours();

			return worklogHours+hours;
		}

		/// <summary>
		/// The record's numeric value is its total hours.
		/// </summary>
		public override double GetValue()
		{
			return GetTotalHours();
		}

		/// <summary>
		/// Sums Expenses.Amount for the owner from the start to the midnight after the end date.
		/// </summary>
		public double GetTotalExpenses()
		{
			ExpenseSet Expenses = new ExpenseSet(GlobalVars);
			string sDbColumn = "Expenses.Amount";
			DateTime StartDate = GetStartDate();
			DateTime EndDate = GetEndDate();
			EndDate = EndDate.Date;
			return Expenses.QueryTotalByDbColumn(sDbColumn, StartDate, EndDate.AddDays(1), GetOwnerId(), "", "", "", "", "", "", "");
		}

		/// <summary>
		/// Unlike GetTotalHours, the end is always pushed to the next midnight, activity records
		/// included. The owner filter is set only when an owner exists.
		/// </summary>
		public double GetTotalTimeoffHours()
		{
			DateTime StartDate = GetStartDate();
			DateTime EndDate = GetEndDate();
			string sOwnerId  = GetOwnerId();
			if (EndDate.Year > 1970)
				EndDate = EndDate.Date.AddDays(1);
			double hours = 0;
			TimeOffSet Timeoffs = new TimeOffSet(GlobalVars);
			RecordsetDisplayOptions Options = new RecordsetDisplayOptions(GlobalVars);
			if (!string.IsNullOrEmpty(sOwnerId))
				Options.SetFilterValue("Users", sOwnerId);
            // A null result counts as 0 hours.
            RecordSetListValue ListValue = Timeoffs.QueryTotalHours(Options, StartDate, EndDate, "");
            if (ListValue != null)
            {
                hours = ListValue.DoubleValue;
            }
			return hours;
		}

		public string GetTotalHoursAsString()
		{
			// Two decimal places; expenses below are formatted as currency in the current culture.
			return GetTotalHours().ToString("F2");
		}

		public string GetTotalExpensesAsString()
		{
			return GetTotalExpenses().ToString("c");
		}

		public string GetTotalTimeoffAsString()
		{
			return GetTotalTimeoffHours().ToString("F2");
		}

		/// <summary>
		/// Finds the pay period covering this sheet's dates. It returns empty text when the columns
		/// are missing, a date is unset or no period matches, and otherwise the first match's GUID.
		/// </summary>
		public string GetCurrentPayPeriodId()
		{
			if (!HasColumn("SheetDate"))
				return "";
			if (!HasColumn("EndDate"))
				return "";

			DateTime StartDate = GetStartDate();
			DateTime EndDate = GetEndDate();
			if (StartDate.Year < 1970 || EndDate.Year < 1970)
				return "";

			PayPeriodSet PayPeriods = new PayPeriodSet(GlobalVars);
			if (PayPeriods.QueryByDates(StartDate, EndDate) == 0)
				return "";
			DataTable Table = PayPeriods.Tables[PayPeriods.sDbTable];
			if (Table == null || Table.Rows == null || Table.Rows.Count == 0)
				return "";
			DataRow Row = Table.Rows[0];
			string sPayPeriodId = Row["GUID"].ToString();

			return sPayPeriodId;
		}

		/// <summary>
		/// Resolves the pay period ID to its record set, or null when there is none. Each call
		/// repeats the pay-period query.
		/// </summary>
		public PayPeriodSet GetCurrentPayPeriod()
		{
			string sPayPeriodId = GetCurrentPayPeriodId();
			if (string.IsNullOrEmpty(sPayPeriodId))
				return null;

			return GetPayPeriodSet(sPayPeriodId, true);
		}

		public bool GetPayPeriodApprovedAsBool()
		{
			PayPeriodSet PayPeriod = GetCurrentPayPeriod();
			if (PayPeriod == null)
				return false;
			return PayPeriod.GetValueAsBool("Approved");
		}

		/// <summary>
		/// Changes the whole pay period's approval and saves it immediately, independent of this
		/// sheet's own save.
		/// </summary>
		public void SetPayPeriodApproved(object obj)
		{
			PayPeriodSet PayPeriod = GetCurrentPayPeriod();
			if (PayPeriod == null)
				return;

			bool b = Globals.StringToBool(obj);
			PayPeriod.SetApproved(b);
			PayPeriod.Update();
		}

		public string GetPayPeriodStatus()
		{
			PayPeriodSet PayPeriod = GetCurrentPayPeriod();
			if (PayPeriod == null)
				return "";
			return PayPeriod.GetApprovedStatus();
		}

		/// <summary>
		/// Renders "start - end" of the pay period, or empty text when either date is unset.
		/// </summary>
		public string GetPayPeriodDatesAsString()
		{
			PayPeriodSet PayPeriod = GetCurrentPayPeriod();
			if (PayPeriod == null)
				return "";
			DateTime StartDate = PayPeriod.GetStartDate();
			DateTime EndDate = PayPeriod.GetEndDate();
			if (StartDate.Year < 1970 || EndDate.Year < 1970)
				return "";

			string sRet = "";
			sRet += StartDate.ToShortDateString();
			sRet += " - ";
			sRet += EndDate.ToShortDateString();

			return sRet;
		}

        /// <summary>
        /// Context menu for one record: properties, delete with confirmation, approve, reject with
        /// a notes prompt, and the new-window entries. Admins also get an Admin submenu, and base
        /// items follow after a separator.
        /// </summary>
        public override System.Collections.Generic.List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            List<MenuCmdItem> MenuItems = new System.Collections.Generic.List<MenuCmdItem>();
            // With no current record the menu is empty.
            if (!HasRecord())
                return MenuItems;

            UserLogin CurrentUser = GlobalVars.UserLogin;
            bool bAdmin = (CurrentUser != null && CurrentUser.bAdmin);

            MenuCmdItem MenuCmdTimesheets = new MenuCmdItem("Timesheet approvals: " + GetStartDateAsString(), Images.TIMESHEET);
            MenuCmdTimesheets.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));
            MenuCmdTimesheets.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, Prompt.SimpleYesNoConfirmation("Delete Timesheet Activity", string.Format("Are you sure you want to delete the timesheet activity record?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?", GetName() + " - " + GetStartDateAsString()))));
            MenuCmdTimesheets.Items.Add(new MenuCmdItem("-", ""));

            MenuCmdTimesheets.Items.Add(new MenuCmdItem("Approve this timesheet", Images.PROPERTIES_ENABLED, SelectedRecordset, this));
            // The prompt's answer becomes the rejection notes, read back in PerformMenuItem.
            MenuCmdTimesheets.Items.Add(new MenuCmdItem("Reject this timesheet",  null, SelectedRecordset, this, Prompt.PromptForValue("Reject Timesheet", "Why was this timesheet rejected?", "")));

            AddNewTimesheetWindow(MenuCmdTimesheets);
            AddNewTimelogsWindow(MenuCmdTimesheets);

            MenuItems.Add(MenuCmdTimesheets);

            if (bAdmin)
            {
                MenuCmdItem MenuCmdAdmin = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, this, this);
                MenuCmdAdmin.Items.Add(new MenuCmdItem("Users", Images.RECORD_USER_ENABLED, this, "ShowUsersGridView"));
                MenuCmdAdmin.Items.Add(new MenuCmdItem("Lock date ranges", Images.CALENDAR_ENABLED, this, "ShowLockDateRangesGridView"));
                MenuCmdAdmin.Items.Add(new MenuCmdItem("Pay periods", Images.CALENDAR_ENABLED, this, "ShowPayPeriodsGridView"));
                MenuItems.Add(MenuCmdAdmin);
            }

            // Base items are appended after a separator only when the base returns any.
            List<MenuCmdItem> MenuDataset = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            if (MenuDataset != null)
            {
                if (MenuDataset.Count > 0)
                    MenuItems.Add(new MenuCmdItem("-", ""));
                MenuItems.AddRange(MenuDataset);
            }

            return MenuItems;
        }

        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            return new List<MenuCmdItem>();
        }

        /// <summary>
        /// Dispatches on menu text, so the case labels must match the captions used when the menu
        /// was built. sNewRecordId defaults to this record's GUID, and every other caption goes to
        /// the base class.
        /// </summary>
        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            PostProcessMenuCmdItem = null;
            sNewRecordId = this.GetGUID();

            switch (sMenuText)
            {
                case "Approve this timesheet":
                    ApproveTimesheet(true);
                    break;
                case "Reject this timesheet":
                    string sNotes = "";
                    if (MenuCmdItem != null && MenuCmdItem.Prompt != null)
                        sNotes = MenuCmdItem.Prompt.sValue;
                    RejectTimesheet(true, sNotes);
                    break;
                default:
                    base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
                    break;
            }
        }

        /// <summary>
        /// Adds a separator and a window entry showing the owner's timesheet grid over the sheet's
        /// start-to-end range. Nothing is added for a sheet with no owner.
        /// </summary>
        private void AddNewTimesheetWindow(MenuCmdItem Menu)
        {
            string sOwnerGuid = GetValue("OwnerID");
            if (string.IsNullOrEmpty(sOwnerGuid))
                return;

            MenuCmdItem MenuCmdSetDates = new MenuCmdItem("-", "");
            Menu.Items.Add(MenuCmdSetDates);
            MenuCmdItem MenuCmdNewTimesheet = new MenuCmdItem("New Window: Timesheet for " + GetUserName(), "");

            NewWindowInfo Info = new NewWindowInfo();
            TimesheetGridDisplayOptions Options = new TimesheetGridDisplayOptions(GlobalVars);
            Options.SetFilterValue("Users", GetValue("OwnerID"));
            Options.SetFilterValue("Date range", GetStartDateAsString() + " - " + GetEndDateAsString());

            // A fresh GUID makes each window's content description unique.
            string sContentDescription = Guid.NewGuid().ToString().ToUpper();
            Info.Recordset        = new TaskSet(GlobalVars);
            Info.DisplayOptionsOptions = Options;
            Info.sTitle           = "Timesheet";
            Info.ContentType      = CONTENTTYPE.TIMESHEET;
            Info.sContentDescription = BaseDataSet.CONTENTTYPE.GRIDWINDOW.ToString() + "-" + sContentDescription;
            MenuCmdNewTimesheet.NewWindowInfo = Info;

            MenuCmdNewTimesheet.TargetRecordset = this;
            MenuCmdNewTimesheet.SenderRecordset = this;
            Menu.Items.Add(MenuCmdNewTimesheet);
        }

        /// <summary>
        /// Like the timesheet entry, but it opens the time-log grid, using the inclusive last day
        /// as the end of the range.
        /// </summary>
        private void AddNewTimelogsWindow(MenuCmdItem Menu)
        {
            string sOwnerGuid = GetValue("OwnerID");
            if (string.IsNullOrEmpty(sOwnerGuid))
                return;

            MenuCmdItem MenuCmdNewTimelogs = new MenuCmdItem("New Window: Time logs for " + GetUserName(), "");

            NewWindowInfo Info = new NewWindowInfo();
            RecordsetGridDisplayOptions Options = new RecordsetGridDisplayOptions(GlobalVars);
            Options.SetFilterValue("Users", GetValue("OwnerID"));
            Options.SetFilterValue("Date range", GetStartDateAsString() + " - " + GetEndDateMinusOneDayAsString());
            string sContentDescription = Guid.NewGuid().ToString().ToUpper();
            Info.Recordset        = new TaskSet(GlobalVars);
            Info.DisplayOptionsOptions = Options;
            Info.sTitle           = "Time logs";
            Info.ContentType      = CONTENTTYPE.TIMELOGGRID;
            Info.sContentDescription = BaseDataSet.CONTENTTYPE.GRIDWINDOW.ToString() + "-" + sContentDescription;
            MenuCmdNewTimelogs.NewWindowInfo = Info;

            MenuCmdNewTimelogs.TargetRecordset = this;
            MenuCmdNewTimelogs.SenderRecordset = this;
            Menu.Items.Add(MenuCmdNewTimelogs);
        }

        /// <summary>
        /// Grids start sorted by sheet date, oldest first.
        /// </summary>
        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            GridColumns AllGridColumns = base.InitializeGridColumns(Options);
            AllGridColumns.sSortDbColumn = "Timesheets.SheetDate";
            AllGridColumns.bSortAscending = true;
            return AllGridColumns;
        }

        /// <summary>
        /// All columns come from the property descriptors, plus the owner's name from the Users
        /// table, which GetJoinsList joins in.
        /// </summary>
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            List<GridColumn> AllGridColumns = new List<GridColumn>();
            string sTable;

            AllGridColumns = CreateGridColumnsFromPropertyDescriptors();

            sTable = "[Users].[User]";
            AddGridColumn(ref AllGridColumns, sTable, "Name", "", GridColumn.GRID_TOTAL.GT_NONE, 0);

            return AllGridColumns;
        }

        /// <summary>
        /// Default view: owner name, start, hours, submitted, time-approved and approver.
        /// </summary>
        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            List<GridColumn> DefaultGridColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "[Users].[User]");
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "Start_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "Hours_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "Submitted_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "Approved_TS_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "ApprovedBy_Property");

            return DefaultGridColumns;
        }

        /// <summary>
        /// Maps property names to SQL columns. Computed values such as hours, expenses, time off
        /// and assignee have no column of their own and resolve to SheetDate; the pay-period
        /// properties resolve to Approved.
        /// </summary>
        public override string GetDbColumnFromProperty(string sProperty)
        {
            switch (sProperty)
            {
                case "User_Property":               return "Users.[User]";
                case "Start_Property":              return "Timesheets.SheetDate";
                case "End_Property":                return "Timesheets.EndDate";
                case "Submitted_Property":          return "Timesheets.Submitted";
                case "Approved_TS_Property":        return "Timesheets.Approved";
                case "Approved_EX_Property":        return "Timesheets.Approved";
                case "Rejected_Property":           return "Timesheets.Rejected";
                case "Locked_Property":             return "Timesheets.Locked";
                case "Hours_Property":              return "Timesheets.SheetDate";
                case "Expenses_Property":           return "Timesheets.SheetDate";
                case "Timeoff_Property":            return "Timesheets.SheetDate";
                case "AssignedTo_Property":         return "Timesheets.SheetDate";
                case "ApprovedBy_Property":         return "Timesheets.ApproveUserID";
                case "RejectedBy_Property":         return "Timesheets.RejectUserID";
                case "PayPeriodApprove_Property":    return "Timesheets.Approved";
                case "PayPeriodStatus_Property":    return "Timesheets.Approved";
                case "PayPeriodDates_Property":     return "Timesheets.Approved";
            }
            return base.GetDbColumnFromProperty(sProperty);
        }

        /// <summary>
        /// Joins Users on OwnerID so owner columns such as [Users].[User] are available to grid
        /// queries.
        /// </summary>
        public override List<string> GetJoinsList()
		{
			List<string> Joins = new List<string>();
			Joins.Add("LEFT OUTER JOIN Users ON (Timesheets.OwnerID = Users.GUID)");
			return Joins;
		}

        /// <summary>
        /// Replaces the loaded table with a grouped approvals view: pending for the logged-in user,
        /// then approved-by and rejected-by groups, recently submitted, recently locked and
        /// employee activity. Every section is cloned from the current table's schema, so that
        /// table must be loaded before this runs.
        /// </summary>
        public override void InsertSummaryRows(RecordsetGridDisplayOptions DisplayOptions)
        {
            if (GlobalVars.UserLogin == null)
                return;

            List<string> LoggedInUserAssignedUserIds = new List<string>();
            OrgObjectSet FolderAssignments = new OrgObjectSet(GlobalVars);
            // IDs assigned to the logged-in user in the org structure. An empty list means no
            // restriction when choosing which approvers, rejecters and employees to show.
            FolderAssignments.QueryObjectAssignments(GlobalVars.UserLogin.sUserId, out LoggedInUserAssignedUserIds);

            string sUserId = GlobalVars.UserLogin.sUserId;

            DataTable PendingTimesheets = BuildPendingApprovals(sUserId, DisplayOptions);
            DataTable CombinedTables = Tables[0].Clone();
            foreach (DataRow Row in PendingTimesheets.Rows)
            {
                DataRow CombinedRow = CombinedTables.NewRow();
                // Rows are copied by cloned value arrays because a DataRow cannot belong to two
                // tables.
                CombinedRow.ItemArray = (object[])Row.ItemArray.Clone();
                CombinedTables.Rows.Add(CombinedRow);
            }

            List<DataTable> ApprovedTimesheets = BuildApprovedTimesheetTables(DisplayOptions, LoggedInUserAssignedUserIds);
            foreach (DataTable ApprovedTimesheetTable in ApprovedTimesheets)
            {
                foreach (DataRow Row in ApprovedTimesheetTable.Rows)
                {
                    DataRow CombinedRow = CombinedTables.NewRow();
                    CombinedRow.ItemArray = (object[])Row.ItemArray.Clone();
                    CombinedTables.Rows.Add(CombinedRow);
                }
            }

            List<DataTable> RejectedTimesheets = BuildRejectedTimesheetTables(DisplayOptions, LoggedInUserAssignedUserIds);
            foreach (DataTable RejectedTimesheetTable in RejectedTimesheets)
            {
                foreach (DataRow Row in RejectedTimesheetTable.Rows)
                {
                    DataRow CombinedRow = CombinedTables.NewRow();
                    CombinedRow.ItemArray = (object[])Row.ItemArray.Clone();
                    CombinedTables.Rows.Add(CombinedRow);
                }
            }

            List<DataTable> RecentlySubmittedTimesheets = BuildRecentlySubmittedTimesheetTables(DisplayOptions, LoggedInUserAssignedUserIds);
            foreach (DataTable SubmittedTimesheetTable in RecentlySubmittedTimesheets)
            {
                foreach (DataRow Row in SubmittedTimesheetTable.Rows)
                {
                    DataRow CombinedRow = CombinedTables.NewRow();
                    CombinedRow.ItemArray = (object[])Row.ItemArray.Clone();
                    CombinedTables.Rows.Add(CombinedRow);
                }
            }

            List<DataTable> RecentlyLockedTimesheets = BuildRecentlyLockedTimesheetTables(DisplayOptions, LoggedInUserAssignedUserIds);
            foreach (DataTable LockedTimesheetTable in RecentlyLockedTimesheets)
            {
                foreach (DataRow Row in LockedTimesheetTable.Rows)
                {
                    DataRow CombinedRow = CombinedTables.NewRow();
                    CombinedRow.ItemArray = (object[])Row.ItemArray.Clone();
                    CombinedTables.Rows.Add(CombinedRow);
                }
            }

            List<DataTable> EmployeeActivityTimesheets = BuildEmployeeActivityTimesheetTables(DisplayOptions, LoggedInUserAssignedUserIds);
            foreach (DataTable EmployeeActivityTimesheetTable in EmployeeActivityTimesheets)
            {
                foreach (DataRow Row in EmployeeActivityTimesheetTable.Rows)
                {
                    DataRow CombinedRow = CombinedTables.NewRow();
                    CombinedRow.ItemArray = (object[])Row.ItemArray.Clone();
                    CombinedTables.Rows.Add(CombinedRow);
                }
            }

            // The combined table becomes the only table in the set.
            Tables.Clear();
            Tables.Add(CombinedTables);
        }

        /// <summary>
        /// Builds the "Pending for &lt;user&gt;" section: a level-0 header row for the user,
        /// followed by their pending sheets at level 1 or a placeholder row when there are none.
        /// </summary>
        private DataTable BuildPendingApprovals(string sPendingUserId, RecordsetGridDisplayOptions DisplayOptions)
        {
            if (Tables == null || Tables.Count == 0)
                return new DataTable();

            UserSet User = GetUserSet(sPendingUserId, false);
            if (User == null)
                return new DataTable();

            DateTime StartDate, EndDate;
            // Dates are resolved in stages: the filter range first, then the auto-filter range
            // from BuildWhereClause, then Globals.LastDays(30) for the start and 30 days after the
            // start for the end.
            DisplayOptions.GetWhereClauseDates(DisplayOptions.GetFilterValue("Date range"), "Timesheets.SheetDate", out StartDate, out EndDate);
            if (StartDate.Year < 1970)
                StartDate = DisplayOptions.AutoFilterStartDate;
            if (EndDate.Year < 1970)
                EndDate = DisplayOptions.AutoFilterEndDate;
            if (StartDate.Year < 1970)
            {
                StartDate = Globals.LastDays(30);
            }
            if (EndDate.Year < 1970)
            {
                EndDate = StartDate.AddDays(30);
            }

            TimesheetSet Timesheets = new TimesheetSet(GlobalVars);
            Timesheets.QueryPendingTimesheetsByUserId(sPendingUserId, DisplayOptions.GetFilterValue("Users"), StartDate, EndDate);

            Timesheets.AddSpecialGroupColumns();
            Timesheets.SetRowRecordsetValues();
            DataTable Table = Timesheets.Tables[0];

            DataTable TempGridTable = Tables[0].Clone();
                DataRow NewRow = TempGridTable.NewRow();
                NewRow[COL_GUID] = User.GetGUID();
                NewRow[COL_DBTABLE] = User.sDbTable;
                NewRow[COL_RECORDSET] = User;
                NewRow[COL_NAME] = "Pending for " + User.GetName();
                NewRow[COL_IMAGENAME] = User.GetImageName();
                NewRow[COL_SUMMARY] = true;
                NewRow[COL_GROUP] = true;
                NewRow[COL_LEVEL] = 0;
                NewRow[COL_ROWHEIGHTMULT] = ROWHEIGHTMULT;
                TempGridTable.Rows.Add(NewRow);

            // The placeholder carries a fixed non-GUID ID so it cannot be taken for a record.
            if (Timesheets.Tables != null && Timesheets.Tables[Timesheets.sDbTable].Rows.Count > 0)
                AddToDataTable(TempGridTable, Timesheets.Tables[Timesheets.sDbTable], 1);
            else
            {
                DataRow EmptyRow = TempGridTable.NewRow();
                EmptyRow[COL_NAME] = "No timesheets pending approval";
                EmptyRow[COL_GUID] = "NOGUID-1";
                EmptyRow[COL_IMAGENAME] = User.GetImageName();
                EmptyRow[COL_SUMMARY] = false;
                EmptyRow[COL_GROUP] = false;
                EmptyRow[COL_LEVEL] = 1;
                TempGridTable.Rows.Add(EmptyRow);
            }

            return TempGridTable;
        }

        /// <summary>
        /// Appends grid rows for the timesheets in AddFromTable. Each row's GUID is resolved to a
        /// TimesheetSet, and rows whose record cannot be found are skipped.
        /// </summary>
        public override void AddToDataTable(DataTable AddToTable, DataTable AddFromTable, int nAddLevel)
        {
            if (AddToTable == null)
                return;
            if (AddFromTable == null)
                return;

            List<RecordsetPropertyDescriptor> PropertyDescriptors = GetPropertyDescriptors();

            foreach (DataRow Row in AddFromTable.Rows)
            {
                string sGuid = Row["GUID"].ToString();
                TimesheetSet Timesheet = GetTimesheetSet(sGuid, false);
                if (Timesheet != null)
                {
                    DataRow NewRow = AddToTable.NewRow();
                    foreach (DataColumn Column in AddToTable.Columns)
                    {
                        string sColumn = Column.ColumnName;
                        object val = null;
                        // Columns backed by a property descriptor take the record's formatted
                        // property value; other columns copy the source value when the source has
                        // that column and are left null otherwise.
                        RecordsetPropertyDescriptor PropertyDescriptor = RecordsetPropertyDescriptor.FindPropertyByName(PropertyDescriptors, sColumn);
                        if (PropertyDescriptor != null)
                            val = Timesheet.GetPropertyObjectFormattedValue(PropertyDescriptor);
                        else if (AddFromTable.Columns[sColumn] != null)
                            val = Row[sColumn];
                        // Boolean grid columns are coerced with StringToBool, so text flags such
                        // as "1" store as true.
                        if (AddToTable.Columns[sColumn].DataType == typeof(bool))
                            val = Globals.StringToBool(val);
                        NewRow[sColumn] = val;
                    }
                    NewRow[COL_NAME] = Timesheet.GetName();
                    // Levels nest under the section header: a row carrying level 0 is placed at 0
                    // + nAddLevel, so 1 for the callers in this file.
                    NewRow[COL_LEVEL] = Globals.StringToLong(NewRow[COL_LEVEL]) + nAddLevel;
                    AddToTable.Rows.Add(NewRow);
                }
            }
        }

        /// <summary>
        /// One section per approver found in the date range, each with a green header and that
        /// approver's sheets below it, or a placeholder when the approver has none.
        /// </summary>
        private List<DataTable> BuildApprovedTimesheetTables(RecordsetGridDisplayOptions DisplayOptions, List<string> LoggedInUserAssignedUserIds)
        {
            List<DataTable> AllTables = new List<DataTable>();
            UserSet Users = GetGlobalUserSet(false);

            DateTime StartDate, EndDate;
            DisplayOptions.GetWhereClauseDates(DisplayOptions.GetFilterValue("Date range"), "Timesheets.SheetDate", out StartDate, out EndDate);
            if (StartDate.Year < 1970)
                StartDate = DisplayOptions.AutoFilterStartDate;
            if (EndDate.Year < 1970)
                EndDate = DisplayOptions.AutoFilterEndDate;
            if (StartDate.Year < 1970)
            {
                StartDate = Globals.LastDays(30);
            }
            if (EndDate.Year < 1970)
            {
                EndDate = StartDate.AddDays(30);
            }

            List<string> ApproveUserIds;
            TimesheetSet Timesheets2 = new TimesheetSet(GlobalVars);
            Timesheets2.QueryApprovedTimesheets(DisplayOptions.GetFilterValue("Users"), StartDate, EndDate, out ApproveUserIds);
            foreach (string sApprovedById in ApproveUserIds)
            {
                // Approvers are shown when the logged-in user has no assignments, or when the
                // approver is in any of the assigned groups.
                if (LoggedInUserAssignedUserIds.Count == 0 ||
                    Users.IsThisUserInAnyGroup(sApprovedById, LoggedInUserAssignedUserIds))
                {
                    TimesheetSet Timesheets = new TimesheetSet(GlobalVars);
                    Timesheets.QueryApprovedTimesheetsByUserId(sApprovedById, DisplayOptions.GetFilterValue("Users"), StartDate, EndDate);
                    Timesheets.AddSpecialGroupColumns();
                    Timesheets.SetRowRecordsetValues();
                    DataTable Table = Timesheets.Tables[0];

                    UserSet User = GetUserSet(sApprovedById, false);
                    if (User != null)
                    {
                        DataTable TempGridTable = Tables[0].Clone();
                        DataRow NewRow = TempGridTable.NewRow();
                        NewRow[COL_GUID] = User.GetGUID();
                        NewRow[COL_DBTABLE] = User.sDbTable;
                        NewRow[COL_RECORDSET] = User;
                        NewRow[COL_NAME] = "Approved by " + User.GetName();
                        NewRow[COL_IMAGENAME] = User.GetImageName();
                        NewRow[COL_SUMMARY] = true;
                        NewRow[COL_GROUP] = true;
                        NewRow[COL_LEVEL] = 0;
                        NewRow[COL_ROWHEIGHTMULT] = ROWHEIGHTMULT;
                        // The header colour is stored as the ARGB integer text of the colour after
                        // it passes through Globals.SwapRedAndBlue.
                        NewRow[COL_ROWBKCOLOR] = Globals.SwapRedAndBlue(Color.LightGreen).ToArgb().ToString();

                        TempGridTable.Rows.Add(NewRow);

                        if (Timesheets.Tables != null && Timesheets.Tables[Timesheets.sDbTable].Rows.Count > 0)
                            AddToDataTable(TempGridTable, Timesheets.Tables[Timesheets.sDbTable], 1);
                        else
                        {
                            DataRow EmptyRow = TempGridTable.NewRow();
                            EmptyRow[COL_NAME] = "No timesheets approved";
                            EmptyRow[COL_GUID] = "NOGUID-2";
                            EmptyRow[COL_IMAGENAME] = User.GetImageName();
                            EmptyRow[COL_SUMMARY] = false;
                            EmptyRow[COL_GROUP] = false;
                            EmptyRow[COL_LEVEL] = 1;
                            TempGridTable.Rows.Add(EmptyRow);
                        }

                        AllTables.Add(TempGridTable);
                    }
                }
            }

            return AllTables;
        }

        /// <summary>
        /// Same layout as the approved sections, built per rejecter with a red header and the
        /// RejectDate bounds.
        /// </summary>
        private List<DataTable> BuildRejectedTimesheetTables(RecordsetGridDisplayOptions DisplayOptions, List<string> LoggedInUserAssignedUserIds)
        {
            List<DataTable> AllTables = new List<DataTable>();
            UserSet Users = GetGlobalUserSet(false);

            DateTime StartDate, EndDate;
            DisplayOptions.GetWhereClauseDates(DisplayOptions.GetFilterValue("Date range"), "Timesheets.SheetDate", out StartDate, out EndDate);
            if (StartDate.Year < 1970)
                StartDate = DisplayOptions.AutoFilterStartDate;
            if(EndDate.Year < 1970)
                EndDate = DisplayOptions.AutoFilterEndDate;
            if (StartDate.Year < 1970)
            {
                StartDate = Globals.LastDays(30);
            }
            if (EndDate.Year < 1970)
            {
                EndDate = StartDate.AddDays(30);
            }

            List<string> RejectUserIds;
            TimesheetSet Timesheets2 = new TimesheetSet(GlobalVars);
            Timesheets2.QueryRejectedTimesheets(DisplayOptions.GetFilterValue("Users"), StartDate, EndDate, out RejectUserIds);
            foreach (string sRejectedById in RejectUserIds)
            {
                if (LoggedInUserAssignedUserIds.Count == 0 ||
                    Users.IsThisUserInAnyGroup(sRejectedById, LoggedInUserAssignedUserIds))
                {
                    TimesheetSet Timesheets = new TimesheetSet(GlobalVars);
                    Timesheets.QueryRejectedTimesheetsByUserId(sRejectedById, DisplayOptions.GetFilterValue("Users"), StartDate, EndDate);
                    Timesheets.AddSpecialGroupColumns();
                    Timesheets.SetRowRecordsetValues();
                    DataTable Table = Timesheets.Tables[0];

                    UserSet User = GetUserSet(sRejectedById, false);
                    if (User != null)
                    {
                        DataTable TempGridTable = Tables[0].Clone();
                        DataRow NewRow = TempGridTable.NewRow();
                        NewRow[COL_GUID] = User.GetGUID();
                        NewRow[COL_DBTABLE] = User.sDbTable;
                        NewRow[COL_RECORDSET] = User;
                        NewRow[COL_NAME] = "Rejected by " + User.GetName();
                        NewRow[COL_IMAGENAME] = User.GetImageName();
                        NewRow[COL_SUMMARY] = true;
                        NewRow[COL_GROUP] = true;
                        NewRow[COL_LEVEL] = 0;
                        NewRow[COL_ROWHEIGHTMULT] = ROWHEIGHTMULT;
                        NewRow[COL_ROWBKCOLOR] = Globals.SwapRedAndBlue(Color.IndianRed).ToArgb().ToString();
                        TempGridTable.Rows.Add(NewRow);

                        if (Timesheets.Tables != null && Timesheets.Tables[Timesheets.sDbTable].Rows.Count > 0)
                            AddToDataTable(TempGridTable, Timesheets.Tables[Timesheets.sDbTable], 1);
                        else
                        {
                            DataRow EmptyRow = TempGridTable.NewRow();
                            EmptyRow[COL_NAME] = "No timesheets rejected";
                            EmptyRow[COL_GUID] = "NOGUID-3";
                            EmptyRow[COL_IMAGENAME] = User.GetImageName();
                            EmptyRow[COL_SUMMARY] = false;
                            EmptyRow[COL_GROUP] = false;
                            EmptyRow[COL_LEVEL] = 1;
                            TempGridTable.Rows.Add(EmptyRow);
                        }
                        AllTables.Add(TempGridTable);
                    }
                }
            }

            return AllTables;
        }

        /// <summary>
        /// Single "Recently submitted" section over a fixed window that ignores the date filter.
        /// Every visible submitter's sheets go under the one header.
        /// </summary>
        private List<DataTable> BuildRecentlySubmittedTimesheetTables(RecordsetGridDisplayOptions DisplayOptions, List<string> LoggedInUserAssignedUserIds)
        {
            List<DataTable> AllTables = new List<DataTable>();
            UserSet Users = GetGlobalUserSet(false);

            DateTime StartDate, EndDate;
            // The window starts at Globals.LastDays(21) and runs 22 days forward.
            StartDate = Globals.LastDays(3*7);
            EndDate = StartDate.AddDays(22);

            List<string> SubmittedUserIds;
            TimesheetSet Timesheets2 = new TimesheetSet(GlobalVars);
            Timesheets2.QuerySubmittedTimesheets(DisplayOptions.GetFilterValue("Users"), StartDate, EndDate, out SubmittedUserIds);

            DataTable TempGridTable = Tables[0].Clone();
            DataRow NewRow = TempGridTable.NewRow();
            NewRow[COL_GUID] = "NOGUID-4";
            NewRow[COL_DBTABLE] = "NOTABLE";
            NewRow[COL_RECORDSET] = null;
            NewRow[COL_NAME] = "Recently submitted timesheets";
            NewRow[COL_IMAGENAME] = this.GetImageName();
            NewRow[COL_SUMMARY] = true;
            NewRow[COL_GROUP] = true;
            NewRow[COL_LEVEL] = 0;
            NewRow[COL_ROWHEIGHTMULT] = ROWHEIGHTMULT;
            NewRow[COL_ROWBKCOLOR] = Globals.SwapRedAndBlue(Color.PaleGreen).ToArgb().ToString();
            TempGridTable.Rows.Add(NewRow);

            AllTables.Add(TempGridTable);

            // The "none" row appears only when nobody submitted. When submitters exist but all are
            // filtered out, the header stands alone.
            if (SubmittedUserIds.Count > 0)
            {
                foreach (string Id in SubmittedUserIds)
                {
                    if (LoggedInUserAssignedUserIds.Count == 0 ||
                        Users.IsThisUserInAnyGroup(Id, LoggedInUserAssignedUserIds))
                    {
                        TimesheetSet Timesheets = new TimesheetSet(GlobalVars);
                        Timesheets.QuerySubmittedTimesheetsByUserId(Id, DisplayOptions.GetFilterValue("Users"), StartDate, EndDate);
                        Timesheets.AddSpecialGroupColumns();
                        Timesheets.SetRowRecordsetValues();
                        DataTable Table = Timesheets.Tables[0];

                        UserSet User = GetUserSet(Id, false);
                        if (User != null)
                        {
                            if (Timesheets.Tables != null && Timesheets.Tables[Timesheets.sDbTable].Rows.Count > 0)
                                AddToDataTable(TempGridTable, Timesheets.Tables[Timesheets.sDbTable], 1);
                        }
                    }
                }
            }
            else
            {
                DataRow EmptyRow = TempGridTable.NewRow();
                EmptyRow[COL_NAME] = "No timesheets submitted";
                EmptyRow[COL_GUID] = "NOGUID-5";
                EmptyRow[COL_IMAGENAME] = this.GetImageName();
                EmptyRow[COL_SUMMARY] = false;
                EmptyRow[COL_GROUP] = false;
                EmptyRow[COL_LEVEL] = 1;
                TempGridTable.Rows.Add(EmptyRow);
            }

            return AllTables;
        }

        /// <summary>
        /// Section for locks from TimesheetLockDatesSet over Globals.LastDays(90) plus 90 days. The
        /// section is left out entirely when there are no locks.
        /// </summary>
        private List<DataTable> BuildRecentlyLockedTimesheetTables(RecordsetGridDisplayOptions DisplayOptions, List<string> LoggedInUserAssignedUserIds)
        {
            List<DataTable> AllTables = new List<DataTable>();

            DateTime StartDate, EndDate;
            StartDate = Globals.LastDays(90);
            EndDate = StartDate.AddDays(90);

            TimesheetLockDatesSet Locks = new TimesheetLockDatesSet(GlobalVars);
            Locks.QueryLockedTimesheets(DisplayOptions.GetFilterValue("Users"), StartDate, EndDate);
            if (Locks.Tables == null)
                return AllTables;
            if (Locks.Tables.Count == 0)
                return AllTables;
            if (Locks.Tables[0].Rows.Count == 0)
                return AllTables;

            DataTable TempGridTable = Tables[0].Clone();
            DataRow NewRow = TempGridTable.NewRow();
            NewRow[COL_NAME] = "Recently locked timesheets";
            NewRow[COL_GUID] = "NOGUID-6";
            NewRow[COL_IMAGENAME] = Locks.GetImageName();
            NewRow[COL_SUMMARY] = true;
            NewRow[COL_GROUP] = true;
            NewRow[COL_LEVEL] = 0;
            NewRow[COL_ROWHEIGHTMULT] = ROWHEIGHTMULT;
            NewRow[COL_ROWBKCOLOR] = Globals.SwapRedAndBlue(Color.LightCoral).ToArgb().ToString();
            TempGridTable.Rows.Add(NewRow);

            AllTables.Add(TempGridTable);

            foreach (DataRow Row in Locks.Tables[0].Rows)
            {
                string sGuid = Row["GUID"].ToString();

                // A LockDays value of 0 or less is shown as seven days.
                int nLockDays = Globals.StringToLong(Row["LockDays"]);
                if (nLockDays <= 0) nLockDays = 7;
                string sLockDate = Row["LockDate"].ToString(); //This is DATE TIME for locking the pay period, not the range of the timesheet itself
                if (string.IsNullOrEmpty(sLockDate))
                    sLockDate = Row["SheetDate"].ToString();
                if (!string.IsNullOrEmpty(sLockDate))
                {
                    DateTime dtStart = Globals.StringToDateTime(sLockDate);
                    // The displayed range is start plus LockDays with no minus one: from day 1
                    // with LockDays 7 it reads day 1 - day 8.
                    DateTime dtEnd   = dtStart.AddDays(nLockDays);
                    string sValue = dtStart.ToShortDateString() + " - " + dtEnd.ToShortDateString();
                    DataRow NewTableRow = TempGridTable.NewRow();
                    NewTableRow[COL_DBTABLE] = Locks.sDbTable;
                    NewTableRow[COL_GUID] = sGuid;
                    NewTableRow[COL_RECORDSET] = GetTimesheetLockDatesSet(sGuid, false);
                    NewTableRow[COL_NAME] = sValue;
                    NewTableRow[COL_IMAGENAME] = Locks.GetImageName();
                    NewTableRow[COL_LEVEL] = 1;
                    TempGridTable.Rows.Add(NewTableRow);
                }
            }

            return AllTables;
        }

        /// <summary>
        /// Builds one synthetic read-only timesheet per visible active user for the chosen date
        /// range, so hours, time off and approval can be shown for people who have no timesheet
        /// row.
        /// </summary>
        private List<DataTable> BuildEmployeeActivityTimesheetTables(RecordsetGridDisplayOptions DisplayOptions, List<string> LoggedInUserAssignedUserIds)
        {
            List<DataTable> AllTables = new List<DataTable>();
            UserSet Users = GetGlobalUserSet(true);

            DateTime StartDate, EndDate;
            string sSheetDateRange = DisplayOptions.GetFilterValue("Date range");
            // The header label uses the filter text with "~" shown as "-", except for "All dates".
            if (!string.IsNullOrEmpty(sSheetDateRange) && string.Compare(sSheetDateRange, "All dates", true) != 0)
                sSheetDateRange = sSheetDateRange.Replace("~", "-");

            DisplayOptions.GetWhereClauseDates(DisplayOptions.GetFilterValue("Date range"), "Timesheets.SheetDate", out StartDate, out EndDate);
            // With no dates at all, the range becomes last week according to the login's week
            // start, and the label says so.
            if (StartDate.Year < 1970 && EndDate.Year < 1970)
            {
		        Globals.GetLastWeek(GlobalVars.UserLogin.WeekStart, out StartDate, out EndDate);
        		sSheetDateRange = "Last week";
            }

            DataTable TempGridTable = Tables[0].Clone();
            DataRow NewRow = TempGridTable.NewRow();
            NewRow[COL_GUID] = "NOGUID-7";
            NewRow[COL_DBTABLE] = "NOTABLE";
            NewRow[COL_RECORDSET] = null;
            NewRow[COL_NAME] = "Employee Activity: " + sSheetDateRange;
            NewRow[COL_IMAGENAME] = this.GetImageName();
            NewRow[COL_SUMMARY] = true;
            NewRow[COL_GROUP] = true;
            NewRow[COL_LEVEL] = 0;
            NewRow[COL_ROWHEIGHTMULT] = ROWHEIGHTMULT;
            NewRow[COL_ROWBKCOLOR] = Globals.SwapRedAndBlue(Color.BlanchedAlmond).ToArgb().ToString();
            TempGridTable.Rows.Add(NewRow);

            AllTables.Add(TempGridTable);

            TreeListItem TreeGroup = new TreeListItem();
            UserSet Users2 = new UserSet(GlobalVars);

            // Only active users are listed, narrowed by UserSet's own filter built from the same
            // display options.
            string sWhere = Users2.BuildWhereClause(DisplayOptions);
            string sFilter = "Active = 1";
            if (!string.IsNullOrEmpty(sWhere))
            {
                sFilter += " AND ";
                sFilter += sWhere;
            }

            string sql = "SELECT * FROM " + Users2.sDbTable + " WHERE " + sFilter + " ORDER BY [Users].[User]";
            Users2.QuerySql(sql);

            // Users come back arranged by folder, and their indent levels drive the grid nesting.
            foreach (TreeListItem UserItem in Users2.BuildArrayListByFolder(TreeGroup, 0, false, false))
            {
                if (UserItem == null)
                    continue;
                string sUserId = UserItem.Value as string;
                if (string.IsNullOrEmpty(sUserId))
                    continue;

                UserSet User = GetUserSet(sUserId, false);
                if (User == null)
                    continue;
                // Top-level groups are skipped; other groups appear as summary rows.
                if (User.IsTopLevelGroup())
                    continue;

                bool bIsGroup = User.IsGroup();

                bool bIsMe = (sUserId == GlobalVars.UserLogin.sUserId);
                // The logged-in user always sees their own row, even when restrictions apply.
                if (LoggedInUserAssignedUserIds.Count == 0 ||
                    Users.IsThisUserInAnyGroup(sUserId, LoggedInUserAssignedUserIds) ||
                    bIsMe)
                {
                    // The synthetic GUID is the prefix plus the user ID, so the overrides in this
                    // class recognise it and never save it.
                    string sGuid = USERACTIVITYPREFIX + sUserId;
                    TimesheetSet TempTimesheet = new TimesheetSet(GlobalVars);
                    TempTimesheet.CreateRecord();
                    TempTimesheet.SetValue("GUID", sGuid);
                    TempTimesheet.SetValue("OwnerID", sUserId);
                    TempTimesheet.SetStartDateNoUpdate(StartDate);
                    TempTimesheet.SetEndDateNoUpdate(EndDate);
                    TempTimesheet.bReadOnly = true;

                    // Registering the record in RecordSetDictionary lets QueryById find it later.
                    // Rebuilding replaces the entry for the same user.
                    GlobalVars.RecordSetDictionary[sGuid] = TempTimesheet;
                    DataRow NewTableRow = TempGridTable.NewRow();
                    NewTableRow[COL_NAME] = User.GetName();
                    NewTableRow[COL_GUID] = sGuid;
                    NewTableRow[COL_DBTABLE] = this.sDbTable;
                    NewTableRow[COL_RECORDSET] = TempTimesheet;
                    NewTableRow[COL_IMAGENAME] = User.GetImageName();
                    NewTableRow[COL_SUMMARY] = bIsGroup;
                    NewTableRow[COL_GROUP] = bIsGroup;
                    // Folder indent levels are reduced by one so the top folder lines up with
                    // level 0 of this section.
                    NewTableRow[COL_LEVEL] = UserItem.IndentLevel - 1;
                    TempGridTable.Rows.Add(NewTableRow);
                    // Calculated columns such as hours are filled from TempTimesheet, which is
                    // stored in the row's recordset column.
                    SetCalculatedRowPropertyValues(NewTableRow, DisplayOptions);
                }
            }

            return AllTables;
        }

        public override DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
        {
            DataGridViewAttributes Attributes = base.GetDataGridViewAttributes(bGroupRecords, bTotalsAtTop);
            // OwnerID stays in the data but is not displayed.
            Attributes.HiddenColumns.Add("OwnerID");
            return Attributes;
        }

        /// <summary>
        /// Reads computed properties by name; the names must match those in GetPropertyDescriptors,
        /// and unknown names go to the base class.
        /// </summary>
        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            switch (sDbColumn)
            {
                case "User_Property":               return GetUserName();
                case "AssignedTo_Property":         return GetAssignedToUserName();
                case "ApprovedBy_Property":         return GetApprovedByUserName();
                case "RejectedBy_Property":         return GetRejectedByUserName();
                case "Start_Property":              return GetStartDate();
                case "SubmitDate_Property":         return GetSubmitDate();
                case "ApproveDate_Property":        return GetApproveDateAsString();
                case "RejectDate_Property":         return GetRejectDateAsString();
                case "End_Property":                return GetEndDate();
                case "LockStartDate_Property":      return GetLockStartDate();
                case "LockEndDate_Property":        return GetLockEndDate();
                case "Submitted_Property":          return GetValueAsBool("Submitted");
                case "Approved_TS_Property":        return GetTimesheetApprovedAsBool();
                case "Approved_EX_Property":        return GetExpensesApprovedAsBool();
                case "Rejected_Property":           return GetValueAsBool("Rejected");
                case "Locked_Property":             return GetValueAsBool("Locked");
                case "Hours_Property":              return GetTotalHoursAsString();
                case "Expenses_Property":           return GetTotalExpensesAsString();
                case "Timeoff_Property":            return GetTotalTimeoffAsString();
                case "LockedUser_Property":         return new TreeListItem(GetLockedUserName(), GetValue("OwnerID"));
                case "LockedProject_Property":      return new TreeListItem(GetLockedProjectName(), GetValue("LockProjectID"));
                case "PayPeriodApprove_Property":   return GetPayPeriodApprovedAsBool();
                case "PayPeriodStatus_Property":    return GetPayPeriodStatus();
                case "PayPeriodDates_Property":     return GetPayPeriodDatesAsString();
            }
            return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
        }

        /// <summary>
        /// Writes computed properties. Status flags run the full submit, approve, reject or lock
        /// workflows, which save immediately, while the lock fields and owner are set without
        /// saving.
        /// </summary>
        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            switch (sDbColumn)
            {
                case "Submitted_Property":          SetTimesheetSubmitted(obj);     break;
                case "Approved_TS_Property":        SetTimesheetApproved(obj);      break;
                case "Approved_EX_Property":        SetExpensesApproved(obj);       break;
                case "Rejected_Property":           SetTimesheetRejected(obj);      break;
                case "Locked_Property":             SetTimesheetLocked(obj);        break;
                case "LockedUser_Property":         SetLockedUserIdUpdate(obj);     break;
                case "LockedProject_Property":      SetLockedProjectIdUpdate(obj);  break;
                case "LockStartDate_Property":      SetLockStartDate(obj);          break;
                case "LockEndDate_Property":        SetLockEndDate(obj);            break;
                case "PayPeriodApprove_Property":   SetPayPeriodApproved(obj);      break;
                // Pay-period status and dates are display-only, so writes to them are ignored.
                case "PayPeriodStatus_Property":                                    break;
                case "PayPeriodDates_Property":                                     break;
                default:
                    base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
                    break;
            }
        }

        /// <summary>
        /// Refreshes the global project or user set and stores it in GlobalVars before listing
        /// choices. Projects offer a "none" choice and users do not.
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
        {
            switch (sDbColumn)
            {
                case "LockedProject_Property":
                    GlobalVars.GlobalProjectSet = GetGlobalProjectSet(true);
                    return GlobalVars.GlobalProjectSet.GetPropertyComboBoxListChoices("", false, true);
                case "LockedUser_Property":
                    GlobalVars.GlobalUserSet = GetGlobalUserSet(true);
                    return GlobalVars.GlobalUserSet.GetPropertyComboBoxListChoices("", false, false);
            }
            return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
        }

        /// <summary>
        /// Adds this record type's browsable properties grouped into seven ordered categories.
        /// Editability depends on approval rights and on whether a matching pay period exists.
        /// </summary>
        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            List<RecordsetPropertyDescriptor> PropertyDescriptors = base.GetPropertyDescriptors();
            UserSet Users = new UserSet(GlobalVars);
            // Status fields are editable only for an admin who also holds the UR_TS_APPR right;
            // everyone else sees them read-only.
            bool bCanApprove = (GlobalVars.UserLogin != null && GlobalVars.UserLogin.bAdmin && Users.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_TS_APPR));
            // This runs a pay-period query each time descriptors are built.
            bool bHasPayPeriod = (GetCurrentPayPeriod() != null);

            string sNameCategory     = "Name and Description";
            string sStatusCategory   = "Status";
            string sActivityCategory = "Activity";
            string sEventsCategory   = "Events";
            string sManagersCategory = "Managers";
            string sPayPeriodCategory = "Pay Period";
            string sHistoryCategory  = "History";

            // CategorySorterAttribute gives each category's position out of seven, and
            // PropertyOrderAttribute sets the order within a category.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "User", "User_Property", new Attribute[] {
                new CategorySorterAttribute(sNameCategory, 1, 7), new DescriptionAttribute("The person that submitted this timesheet"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(1), new ReadOnlyAttribute(true) }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Pay period start", "Start_Property", new Attribute[] {
                new CategorySorterAttribute(sNameCategory, 1, 7), new DescriptionAttribute("Pay period start date"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(2), new ReadOnlyAttribute(true) }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Pay period end", "End_Property", new Attribute[] {
                new CategorySorterAttribute(sNameCategory, 1, 7), new DescriptionAttribute("Pay period end date"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(3), new ReadOnlyAttribute(true) }));

            // Boolean status columns display as Yes/No, and edits go through
            // SetPropertyObjectValue into the status workflows.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Submitted", "Submitted_Property", new Attribute[] {
                new CategorySorterAttribute(sStatusCategory, 2, 7), new DescriptionAttribute("Has this employee timesheet been submitted"),
                new ReadOnlyAttribute(!bCanApprove), new BrowsableAttribute(true), new PropertyOrderAttribute(1),
                new ColumnValueTypeAttribute(typeof(bool)), new TypeConverterAttribute(typeof(YesNoConverter)) }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Approve Time", "Approved_TS_Property", new Attribute[] {
                new CategorySorterAttribute(sStatusCategory, 2, 7), new DescriptionAttribute("Has this employee timesheet been approved"),
                new ReadOnlyAttribute(!bCanApprove), new BrowsableAttribute(true), new PropertyOrderAttribute(3),
                new ColumnValueTypeAttribute(typeof(bool)), new TypeConverterAttribute(typeof(YesNoConverter)) }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Approve Expenses", "Approved_EX_Property", new Attribute[] {
                new CategorySorterAttribute(sStatusCategory, 2, 7), new DescriptionAttribute("Has this employee expenses been approved"),
                new ReadOnlyAttribute(!bCanApprove), new BrowsableAttribute(true), new PropertyOrderAttribute(4),
                new ColumnValueTypeAttribute(typeof(bool)), new TypeConverterAttribute(typeof(YesNoConverter)) }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Rejected", "Rejected_Property", new Attribute[] {
                new CategorySorterAttribute(sStatusCategory, 2, 7), new DescriptionAttribute("Has this employee timesheet been rejected"),
                new ReadOnlyAttribute(!bCanApprove), new BrowsableAttribute(true), new PropertyOrderAttribute(5),
                new ColumnValueTypeAttribute(typeof(bool)), new TypeConverterAttribute(typeof(YesNoConverter)) }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Locked", "Locked_Property", new Attribute[] {
                new CategorySorterAttribute(sStatusCategory, 2, 7), new DescriptionAttribute("Has this employee timesheet been locked"),
                new ReadOnlyAttribute(!bCanApprove), new BrowsableAttribute(true), new PropertyOrderAttribute(6),
                new ColumnValueTypeAttribute(typeof(bool)), new TypeConverterAttribute(typeof(YesNoConverter)) }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Notes", "Notes", new Attribute[] {
                new CategorySorterAttribute(sStatusCategory, 2, 7), new DescriptionAttribute("Details about this employee timesheet"),
                new ReadOnlyAttribute(!bCanApprove), new BrowsableAttribute(true), new PropertyOrderAttribute(7) }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Hours", "Hours_Property", new Attribute[] {
                new CategorySorterAttribute(sActivityCategory, 3, 7), new DescriptionAttribute("Total hours logged in this time period"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(1), new ReadOnlyAttribute(true) }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Expenses", "Expenses_Property", new Attribute[] {
                new CategorySorterAttribute(sActivityCategory, 3, 7), new DescriptionAttribute("Total expenses logged in this time period"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(2), new ReadOnlyAttribute(true) }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Time off", "Timeoff_Property", new Attribute[] {
                new CategorySorterAttribute(sActivityCategory, 3, 7), new DescriptionAttribute("Total time off in this time period"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(3), new ReadOnlyAttribute(true) }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Submit date", "SubmitDate_Property", new Attribute[] {
                new CategorySorterAttribute(sEventsCategory, 4, 7), new DescriptionAttribute("When was this timesheet submitted"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(1), new PropertyTypeAttribute(typeof(DateTime)),
                new ColumnValueTypeAttribute(typeof(DateTime)), new ReadOnlyAttribute(true) }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Approval date", "ApproveDate_Property", new Attribute[] {
                new CategorySorterAttribute(sEventsCategory, 4, 7), new DescriptionAttribute("When was this timesheet approved"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(2), new PropertyTypeAttribute(typeof(DateTime)),
                new ColumnValueTypeAttribute(typeof(DateTime)), new ReadOnlyAttribute(true) }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Rejected date", "RejectDate_Property", new Attribute[] {
                new CategorySorterAttribute(sEventsCategory, 4, 7), new DescriptionAttribute("When was this timesheet rejected"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(3), new PropertyTypeAttribute(typeof(DateTime)),
                new ColumnValueTypeAttribute(typeof(DateTime)), new ReadOnlyAttribute(true) }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Locked start", "LockStartDate_Property", new Attribute[] {
                new CategorySorterAttribute(sEventsCategory, 4, 7), new DescriptionAttribute("When was this timesheet locked"),
                new ReadOnlyAttribute(!bCanApprove), new PropertyTypeAttribute(typeof(DateTime)),
                new ColumnValueTypeAttribute(typeof(DateTime)), new BrowsableAttribute(true), new PropertyOrderAttribute(4) }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Locked end", "LockEndDate_Property", new Attribute[] {
                new CategorySorterAttribute(sEventsCategory, 4, 7), new DescriptionAttribute("When was this timesheet locked"),
                new ReadOnlyAttribute(!bCanApprove), new BrowsableAttribute(true), new PropertyOrderAttribute(5) }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Locked user", "LockedUser_Property", new Attribute[] {
                new CategorySorterAttribute(sEventsCategory, 4, 7), new DescriptionAttribute("The person this range is locked for"),
                new ReadOnlyAttribute(!bCanApprove), new BrowsableAttribute(true), new PropertyOrderAttribute(6) }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Locked project", "LockedProject_Property", new Attribute[] {
                new CategorySorterAttribute(sEventsCategory, 4, 7), new DescriptionAttribute("The project this range is locked for"),
                new ReadOnlyAttribute(!bCanApprove), new BrowsableAttribute(true), new PropertyOrderAttribute(7) }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Pending approval by", "AssignedTo_Property", new Attribute[] {
                new CategorySorterAttribute(sManagersCategory, 5, 7), new DescriptionAttribute("Manager who is assigned to approve this timesheet"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(1), new ReadOnlyAttribute(true) }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Approved by", "ApprovedBy_Property", new Attribute[] {
                new CategorySorterAttribute(sManagersCategory, 5, 7), new DescriptionAttribute("Manager who approved this timesheet last"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(2), new ReadOnlyAttribute(true) }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Rejected by", "RejectedBy_Property", new Attribute[] {
                new CategorySorterAttribute(sManagersCategory, 5, 7), new DescriptionAttribute("Manager who approved this timesheet last"),
                new BrowsableAttribute(true), new PropertyOrderAttribute(2), new ReadOnlyAttribute(true) }));

            // Pay-period approval can be edited only when this sheet's dates match a pay period.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Approve pay period", "PayPeriodApprove_Property", new Attribute[] {
                new CategorySorterAttribute(sPayPeriodCategory, 6, 7), new DescriptionAttribute("Has the entire pay period been approved"),
                new ReadOnlyAttribute(!bHasPayPeriod), new BrowsableAttribute(true), new PropertyOrderAttribute(1),
                new ColumnValueTypeAttribute(typeof(bool)), new TypeConverterAttribute(typeof(YesNoConverter)) }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Pay period dates", "PayPeriodDates_Property", new Attribute[] {
                new CategorySorterAttribute(sPayPeriodCategory, 6, 7), new DescriptionAttribute("Full dates of pay period"),
                new ReadOnlyAttribute(true), new BrowsableAttribute(true), new PropertyOrderAttribute(2) }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Pay period status", "PayPeriodStatus_Property", new Attribute[] {
                new CategorySorterAttribute(sPayPeriodCategory, 6, 7), new DescriptionAttribute("When was this pay period approved"),
                new ReadOnlyAttribute(true), new BrowsableAttribute(true), new PropertyOrderAttribute(3) }));

            // History is shown in the last category.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "History", "History", new Attribute[] {
                new CategorySorterAttribute(sHistoryCategory, 7, 7), new DescriptionAttribute("Event history"),
                new BrowsableAttribute(true), new ReadOnlyAttribute(!bCanApprove), new PropertyOrderAttribute(1), new ReadOnlyAttribute(true) }));

            return PropertyDescriptors;
        }
    }
}
