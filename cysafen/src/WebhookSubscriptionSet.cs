/*
 * Stores webhook subscriptions in the WebhookSubscriptions table, where each row links a UserID
 * and an event-type string to a target URL, a secret, an Active flag and a TraceLevel, keyed by a
 * GUID. The constructor registers positional OleDb select, insert, update and delete commands with
 * the inherited DataAdapter, so the set can load and save rows in bulk. Subscribe, DeleteByGuid
 * and ToggleActive instead build one SQL statement each and run it through ExecuteSql. The query
 * methods share a single SelectCommand: each overwrites its text, calls Fill, then puts back the
 * default newest-first query over the whole table. GetTargets hands back URL and secret pairs as a
 * list, and ReadTraceLevel hands back a single number.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

namespace cysafen
{

	public class WebhookSubscriptionSet : BaseDataSet
	{
		/// <summary>
		/// Column names double as OleDb parameter names and as the source columns that tie each
		/// parameter to a DataRow field in the constructor.
		/// </summary>
		public const string COL_CREATED = "Created";
		public const string COL_MODIFIED = "Modified";
		public const string COL_USERID = "UserID";
		public const string COL_EVENTTYPE = "EventType";
		public const string COL_TARGETURL = "TargetUrl";
		public const string COL_SECRET = "Secret";
		public const string COL_ACTIVE = "Active";
		public const string COL_TRACELEVEL = "TraceLevel";

		/// <summary>
		/// Event-type strings stored in EventType and matched exactly by QueryByEventType and
		/// GetTargets; each entity has a created, updated and deleted form.
		/// </summary>
		public const string EVENT_PROJECT_CREATED = "project.created";
		public const string EVENT_PROJECT_UPDATED = "project.updated";
		public const string EVENT_PROJECT_DELETED = "project.deleted";
		public const string EVENT_TASK_CREATED = "task.created";
		public const string EVENT_TASK_UPDATED = "task.updated";
		public const string EVENT_TASK_DELETED = "task.deleted";
		public const string EVENT_TIMELOG_CREATED = "timelog.created";
		public const string EVENT_TIMELOG_UPDATED = "timelog.updated";
		public const string EVENT_TIMELOG_DELETED = "timelog.deleted";
		public const string EVENT_EXPENSE_CREATED = "expense.created";
		public const string EVENT_EXPENSE_UPDATED = "expense.updated";
		public const string EVENT_EXPENSE_DELETED = "expense.deleted";
		public const string EVENT_USER_CREATED = "user.created";
		public const string EVENT_USER_UPDATED = "user.updated";
		public const string EVENT_USER_DELETED = "user.deleted";
		public const string EVENT_INVENTORY_CREATED = "inventory.created";
		public const string EVENT_INVENTORY_UPDATED = "inventory.updated";
		public const string EVENT_INVENTORY_DELETED = "inventory.deleted";
		public const string EVENT_INVOICE_CREATED = "invoice.created";
		public const string EVENT_INVOICE_UPDATED = "invoice.updated";
		public const string EVENT_INVOICE_DELETED = "invoice.deleted";
		public const string EVENT_BILLINGRATE_CREATED = "billingrate.created";
		public const string EVENT_BILLINGRATE_UPDATED = "billingrate.updated";
		public const string EVENT_BILLINGRATE_DELETED = "billingrate.deleted";
		public const string EVENT_SUBPROJECT_CREATED = "subproject.created";
		public const string EVENT_SUBPROJECT_UPDATED = "subproject.updated";
		public const string EVENT_SUBPROJECT_DELETED = "subproject.deleted";
		public const string EVENT_CLIENT_CREATED = "client.created";
		public const string EVENT_CLIENT_UPDATED = "client.updated";
		public const string EVENT_CLIENT_DELETED = "client.deleted";
		public const string EVENT_CATEGORY_CREATED = "category.created";
		public const string EVENT_CATEGORY_UPDATED = "category.updated";
		public const string EVENT_CATEGORY_DELETED = "category.deleted";

		public WebhookSubscriptionSet(GlobalVars gv)
			: base(gv)
		{
			sDbTable = "WebhookSubscriptions";
			sDbNameColumn = "GUID";
			sDisplayName = "Webhook Subscription";

			// Default load of every subscription, newest Created first, with a 30-second timeout;
			// every query method restores exactly this text after its own Fill.
			SelectCommand = new OleDbCommand("SELECT * FROM WebhookSubscriptions ORDER BY [Created] DESC", Connection);
			SelectCommand.CommandTimeout = 30;
			DataAdapter.SelectCommand = SelectCommand;

			// OleDb binds ? placeholders by position, not by name, so parameters must be added in
			// placeholder order: the eight data columns, then GUID for the WHERE clause.
			// Reordering the Add calls would write values into the wrong columns.
			UpdateCommand = new OleDbCommand("UPDATE WebhookSubscriptions SET Created = ?, Modified = ?, UserID = ?, EventType = ?, TargetUrl = ?, Secret = ?, Active = ?, TraceLevel = ? WHERE (GUID = ?)", Connection);
			UpdateCommand.Parameters.Add(new OleDbParameter(COL_CREATED, OleDbType.DBTimeStamp, 8, COL_CREATED));
			UpdateCommand.Parameters.Add(new OleDbParameter(COL_MODIFIED, OleDbType.DBTimeStamp, 8, COL_MODIFIED));
			UpdateCommand.Parameters.Add(new OleDbParameter(COL_USERID, OleDbType.VarWChar, 255, COL_USERID));
			UpdateCommand.Parameters.Add(new OleDbParameter(COL_EVENTTYPE, OleDbType.VarWChar, 100, COL_EVENTTYPE));
			UpdateCommand.Parameters.Add(new OleDbParameter(COL_TARGETURL, OleDbType.VarWChar, 1000, COL_TARGETURL));
			UpdateCommand.Parameters.Add(new OleDbParameter(COL_SECRET, OleDbType.VarWChar, 255, COL_SECRET));
			UpdateCommand.Parameters.Add(new OleDbParameter(COL_ACTIVE, OleDbType.Integer, 4, COL_ACTIVE));
			UpdateCommand.Parameters.Add(new OleDbParameter(COL_TRACELEVEL, OleDbType.Integer, 4, COL_TRACELEVEL));
			UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

			// GUID is added first here because it is the first column in the INSERT list; sizes
			// match UpdateCommand (100 for EventType, 1000 for TargetUrl, 255 for the other text
			// columns).
			InsertCommand = new OleDbCommand("INSERT INTO WebhookSubscriptions ([GUID],[Created],[Modified],[UserID],[EventType],[TargetUrl],[Secret],[Active],[TraceLevel]) VALUES (?,?,?,?,?,?,?,?,?)", Connection);
			InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
			InsertCommand.Parameters.Add(new OleDbParameter(COL_CREATED, OleDbType.DBTimeStamp, 8, COL_CREATED));
			InsertCommand.Parameters.Add(new OleDbParameter(COL_MODIFIED, OleDbType.DBTimeStamp, 8, COL_MODIFIED));
			InsertCommand.Parameters.Add(new OleDbParameter(COL_USERID, OleDbType.VarWChar, 255, COL_USERID));
			InsertCommand.Parameters.Add(new OleDbParameter(COL_EVENTTYPE, OleDbType.VarWChar, 100, COL_EVENTTYPE));
			InsertCommand.Parameters.Add(new OleDbParameter(COL_TARGETURL, OleDbType.VarWChar, 1000, COL_TARGETURL));
			InsertCommand.Parameters.Add(new OleDbParameter(COL_SECRET, OleDbType.VarWChar, 255, COL_SECRET));
			InsertCommand.Parameters.Add(new OleDbParameter(COL_ACTIVE, OleDbType.Integer, 4, COL_ACTIVE));
			InsertCommand.Parameters.Add(new OleDbParameter(COL_TRACELEVEL, OleDbType.Integer, 4, COL_TRACELEVEL));

			DeleteCommand = new OleDbCommand("DELETE FROM WebhookSubscriptions WHERE ([GUID] = ?)", Connection);
			DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

			// With these commands set, a DataAdapter update sends added, changed and deleted rows
			// using the parameters above, each filled from the row column named as its source.
			DataAdapter.UpdateCommand = UpdateCommand;
			DataAdapter.InsertCommand = InsertCommand;
			DataAdapter.DeleteCommand = DeleteCommand;
		}

		protected override BaseDataSet CreateInstance()
		{
			// Builds a fresh set on the same GlobalVars, with its own commands created by the
			// constructor.
			return new WebhookSubscriptionSet(this.GlobalVars);
		}

		public string GetTargetUrl()
		{
			return GetValue(COL_TARGETURL);
		}

		public string GetEventType()
		{
			return GetValue(COL_EVENTTYPE);
		}

		public string GetUserID()
		{
			return GetValue(COL_USERID);
		}

		public string GetSecret()
		{
			return GetValue(COL_SECRET);
		}

		/// <summary>
		/// Active is an integer column; the queries, ReadTraceLevel and ToggleActive treat exactly
		/// 1 as active.
		/// </summary>
		public int GetActive()
		{
			return GetValueAsInt(COL_ACTIVE);
		}

		public int GetTraceLevel()
		{
			return GetValueAsInt(COL_TRACELEVEL);
		}

		public bool QueryByGuid(string sGuid)
		{
			try
			{
				// Single quotes are doubled so the value stays one SQL literal, e.g. ab'c becomes
				// 'ab''c'. There is no Active filter, so inactive rows are found too.
				string sql = "SELECT * FROM WebhookSubscriptions WHERE [GUID] = '" + sGuid.Replace("'", "''") + "'";
				SelectCommand.CommandText = sql;
				DataAdapter.SelectCommand = SelectCommand;
				Fill();
				// The default text goes back before HasRecord, so later plain Fill calls load the
				// whole table again.
				SelectCommand.CommandText = "SELECT * FROM WebhookSubscriptions ORDER BY [Created] DESC";
				DataAdapter.SelectCommand = SelectCommand;
				return HasRecord();
			}
			catch (Exception ex)
			{
				// Any failure, including a null argument reaching Replace, leaves its message in
				// sReportError and is reported as no record.
				sReportError = ex.Message;
				return false;
			}
		}

		public bool QueryByEventType(string sEventType)
		{
			try
			{
				// Only Active = 1 rows match, so a subscription switched off by ToggleActive is
				// left out here but still found by QueryByGuid and QueryByUserID.
				string sql = "SELECT * FROM WebhookSubscriptions WHERE [EventType] = '" + sEventType.Replace("'", "''") + "' AND [Active] = 1";
				SelectCommand.CommandText = sql;
				DataAdapter.SelectCommand = SelectCommand;
				Fill();
				SelectCommand.CommandText = "SELECT * FROM WebhookSubscriptions ORDER BY [Created] DESC";
				DataAdapter.SelectCommand = SelectCommand;
				return HasRecord();
			}
			catch (Exception ex)
			{
				sReportError = ex.Message;
				return false;
			}
		}

		public bool QueryByUserID(string sUserID)
		{
			try
			{
				// Returns the user's active and inactive subscriptions sorted by event type, e.g.
				// project.created before task.created.
				string sql = "SELECT * FROM WebhookSubscriptions WHERE [UserID] = '" + sUserID.Replace("'", "''") + "' ORDER BY [EventType]";
				SelectCommand.CommandText = sql;
				DataAdapter.SelectCommand = SelectCommand;
				Fill();
				SelectCommand.CommandText = "SELECT * FROM WebhookSubscriptions ORDER BY [Created] DESC";
				DataAdapter.SelectCommand = SelectCommand;
				return HasRecord();
			}
			catch (Exception ex)
			{
				sReportError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Collects the target URL and secret of each active subscription to one event type. Rows
		/// with an empty or null URL are skipped, and a null secret comes back as an empty string
		/// because DBNull converts to empty text. On failure sReportError holds the message, and
		/// the list keeps only the pairs added before the error.
		/// </summary>
		public List<(string TargetUrl, string Secret)> GetTargets(string sEventType)
		{
			List<(string TargetUrl, string Secret)> query_result = new List<(string, string)>();
			try
			{
				// Uses the same filter as QueryByEventType: an exact event-type match and Active =
				// 1.
				string sql = "SELECT [TargetUrl],[Secret] FROM WebhookSubscriptions WHERE [EventType] = '" + sEventType.Replace("'", "''") + "' AND [Active] = 1";
				SelectCommand.CommandText = sql;
				DataAdapter.SelectCommand = SelectCommand;
				Fill();
				SelectCommand.CommandText = "SELECT * FROM WebhookSubscriptions ORDER BY [Created] DESC";
				DataAdapter.SelectCommand = SelectCommand;
				// Rows are read from the table named by sDbTable; if no such table exists after
				// Fill, the list stays empty.
				DataTable table = Tables[sDbTable];
				if (table != null)
				{
					foreach (DataRow row in table.Rows)
					{
						string target = row[COL_TARGETURL].ToString();
						string secret = row[COL_SECRET].ToString();
						if (!string.IsNullOrEmpty(target))
							query_result.Add((target, secret));
					}
				}
			}
			catch (Exception ex)
			{
				sReportError = ex.Message;
			}
			return query_result;
		}

		public int ReadTraceLevel()
		{
			try
			{
				// Takes MAX over active rows only, so active rows with TraceLevel 0, 2 and 1 give
				// 2.
				string sql = "SELECT MAX(TraceLevel) AS RETURN_VALUE FROM WebhookSubscriptions WHERE Active = 1";
				string value = ExecuteSqlWithResult(sql);
				int result;
				// A result that does not parse as an int gives 0, as does any exception.
				return int.TryParse(value, out result) ? result : 0;
			}
			catch { return 0; }
		}

		public bool Subscribe(string sUserID, string sEventType, string sTargetUrl, string sSecret, out string sGuid, out string sError)
		{
			sError = "";
			sGuid = "";
			try
			{
				// The GUID is assigned before the insert runs, so a false return can still leave
				// an unused value in sGuid.
				sGuid = Guid.NewGuid().ToString();
				// Created and Modified both get the same local time, written as year-month-day
				// hours:minutes:seconds text.
				string sNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
				// Each text value has its single quotes doubled; a new subscription always starts
				// with Active 1 and TraceLevel 0.
				string sql = "INSERT INTO WebhookSubscriptions ([GUID],[Created],[Modified],[UserID],[EventType],[TargetUrl],[Secret],[Active],[TraceLevel]) VALUES ('"
					+ sGuid + "','" + sNow + "','" + sNow + "','"
					+ sUserID.Replace("'", "''") + "','"
					+ sEventType.Replace("'", "''") + "','"
					+ sTargetUrl.Replace("'", "''") + "','"
					+ sSecret.Replace("'", "''") + "',1,0)";
				string err = ExecuteSql(sql);
				// ExecuteSql reports failure as a non-empty string, so null or empty counts as
				// success.
				if (!string.IsNullOrEmpty(err))
				{
					sError = err;
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				sError = ex.Message;
				return false;
			}
		}

		public bool DeleteByGuid(string sGuid, out string sError)
		{
			sError = "";
			try
			{
				string sql = "DELETE FROM WebhookSubscriptions WHERE [GUID] = '" + sGuid.Replace("'", "''") + "'";
				// The ExecuteSql text goes straight out as sError, and success means that text is
				// null or empty.
				sError = ExecuteSql(sql);
				return string.IsNullOrEmpty(sError);
			}
			catch (Exception ex)
			{
				sError = ex.Message;
				return false;
			}
		}

		public bool ToggleActive(string sGuid, out string sError)
		{
			sError = "";
			try
			{
				string sNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
				// bMsAccess selects the IIF form, otherwise the CASE form is used. Both turn 1
				// into 0 and any other value, including 0 or NULL, into 1.
				string cond = this.GlobalVars.bMsAccess
					? "IIF(Active = 1, 0, 1)"
					: "CASE WHEN Active = 1 THEN 0 ELSE 1 END";
				// Modified is refreshed in the same statement; a GUID matching no row changes
				// nothing, and the return value then depends only on what ExecuteSql reports.
				string sql = "UPDATE WebhookSubscriptions SET Active = " + cond + ", Modified = '" + sNow + "' WHERE [GUID] = '" + sGuid.Replace("'", "''") + "'";
				sError = ExecuteSql(sql);
				return string.IsNullOrEmpty(sError);
			}
			catch (Exception ex)
			{
				sError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// All 33 event types, covering eleven entities with created, updated and deleted each, in
		/// the same order as the constants above.
		/// </summary>
		public static readonly string[] AllEventTypes = new string[]
		{
			EVENT_PROJECT_CREATED, EVENT_PROJECT_UPDATED, EVENT_PROJECT_DELETED,
			EVENT_TASK_CREATED, EVENT_TASK_UPDATED, EVENT_TASK_DELETED,
			EVENT_TIMELOG_CREATED, EVENT_TIMELOG_UPDATED, EVENT_TIMELOG_DELETED,
			EVENT_EXPENSE_CREATED, EVENT_EXPENSE_UPDATED, EVENT_EXPENSE_DELETED,
			EVENT_USER_CREATED, EVENT_USER_UPDATED, EVENT_USER_DELETED,
			EVENT_INVENTORY_CREATED, EVENT_INVENTORY_UPDATED, EVENT_INVENTORY_DELETED,
			EVENT_INVOICE_CREATED, EVENT_INVOICE_UPDATED, EVENT_INVOICE_DELETED,
			EVENT_BILLINGRATE_CREATED, EVENT_BILLINGRATE_UPDATED, EVENT_BILLINGRATE_DELETED,
			EVENT_SUBPROJECT_CREATED, EVENT_SUBPROJECT_UPDATED, EVENT_SUBPROJECT_DELETED,
			EVENT_CLIENT_CREATED, EVENT_CLIENT_UPDATED, EVENT_CLIENT_DELETED,
			EVENT_CATEGORY_CREATED, EVENT_CATEGORY_UPDATED, EVENT_CATEGORY_DELETED
		};
	}

}
