/*
 * Writes MCP debug, audit and auth-failure rows to the McpDebug table, either through the
 * data-adapter commands built in the constructor or through the static helpers that insert
 * directly. Log filters by level, clips fields to their column sizes, inserts the row and then
 * checks whether a retention run is due. LogEvent and LogAuthFailure skip the level filter, and
 * auth failures are capped per connection string within a 60-second window. Gate guards both
 * per-connection maps, LastPruneUtc and FailureWindows. Retention runs on a background task that
 * deletes old rows in batches and then prunes the OAuth store.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Threading.Tasks;

namespace cysafen
{
	public class McpDebugSet : BaseDataSet
	{
		public const string COL_CREATED = "Created";
		public const string COL_MODIFIED = "Modified";
		public const string COL_SOURCE = "Source";
		public const string COL_MESSAGE = "Message";
		public const string COL_PAYLOAD = "Payload";
		public const string COL_LOGLEVEL = "Level";
		public const string COL_USERID = "UserID";
		public const string COL_KEYID = "KeyID";
		public const string COL_TOOLNAME = "ToolName";
		public const string COL_RESULTROWS = "ResultRows";

		/// <summary>
		/// Zero or below turns off debug-row deletion in PruneRun, though the OAuth prune still
		/// runs; at 30, rows created more than 30 days before the run are removed.
		/// </summary>
		public static int RetentionDays = 30;
		public const int MaxAuthFailureRowsPerMinute = 60;
		/// <summary>
		/// With 5000 rows per batch and at most 200 batches, one run deletes at most 1,000,000
		/// rows.
		/// </summary>
		private const int PruneBatchRows = 5000;
		private const int PruneMaxBatches = 200;

		private static readonly object Gate = new object();
		/// <summary>
		/// Keyed by connection string; it is written under Gate so the check and the claim in
		/// PruneIfDue happen together.
		/// </summary>
		private static readonly ConcurrentDictionary<string, DateTime> LastPruneUtc = new ConcurrentDictionary<string, DateTime>();
		/// <summary>
		/// A plain Dictionary, so it is only read or written inside lock (Gate).
		/// </summary>
		private static readonly Dictionary<string, FailureWindow> FailureWindows = new Dictionary<string, FailureWindow>();

		private class FailureWindow
		{
			public int Rows;
			/// <summary>
			/// MinValue makes the first failure for a connection start a fresh window, since the
			/// elapsed time is far above 60 seconds.
			/// </summary>
			public DateTime StartUtc = DateTime.MinValue;
		}

		public McpDebugSet(GlobalVars gv) : base(gv)
		{
			sDbTable = "McpDebug";
			sDbNameColumn = "GUID";
			sDisplayName = "MCP Debug";
			SelectCommand = new OleDbCommand("SELECT * FROM McpDebug ORDER BY [Created] DESC", Connection);
			SelectCommand.CommandTimeout = 30;

			DataAdapter.SelectCommand = SelectCommand;
			// OleDb binds ? placeholders by position, so the order of Parameters.Add must match
			// the SET list, with GUID last for the WHERE clause.
			UpdateCommand = new OleDbCommand("UPDATE McpDebug SET Created = ?, Modified = ?, Source = ?, Message = ?, Payload = ?, Level = ?, UserID = ?, KeyID = ?, ToolName = ?, ResultRows = ? WHERE (GUID = ?)", Connection);
			UpdateCommand.Parameters.Add(new OleDbParameter(COL_CREATED, OleDbType.DBTimeStamp, 8, COL_CREATED));
			UpdateCommand.Parameters.Add(new OleDbParameter(COL_MODIFIED, OleDbType.DBTimeStamp, 8, COL_MODIFIED));
			UpdateCommand.Parameters.Add(new OleDbParameter(COL_SOURCE, OleDbType.VarWChar, 255, COL_SOURCE));
			UpdateCommand.Parameters.Add(new OleDbParameter(COL_MESSAGE, OleDbType.VarWChar, 4000, COL_MESSAGE));
			UpdateCommand.Parameters.Add(new OleDbParameter(COL_PAYLOAD, OleDbType.VarWChar, 0, COL_PAYLOAD));
			UpdateCommand.Parameters.Add(new OleDbParameter(COL_LOGLEVEL, OleDbType.VarWChar, 50, COL_LOGLEVEL));
			UpdateCommand.Parameters.Add(new OleDbParameter(COL_USERID, OleDbType.VarWChar, 255, COL_USERID));
			UpdateCommand.Parameters.Add(new OleDbParameter(COL_KEYID, OleDbType.VarWChar, 255, COL_KEYID));
			UpdateCommand.Parameters.Add(new OleDbParameter(COL_TOOLNAME, OleDbType.VarWChar, 100, COL_TOOLNAME));
			UpdateCommand.Parameters.Add(new OleDbParameter(COL_RESULTROWS, OleDbType.Integer, 4, COL_RESULTROWS));
			UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

			// Here GUID is bound first to match the column list; the insert in Log uses the same
			// column order.
			InsertCommand = new OleDbCommand("INSERT INTO McpDebug ([GUID],[Created],[Modified],[Source],[Message],[Payload],[Level],[UserID],[KeyID],[ToolName],[ResultRows]) VALUES (?,?,?,?,?,?,?,?,?,?,?)", Connection);
			InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
			InsertCommand.Parameters.Add(new OleDbParameter(COL_CREATED, OleDbType.DBTimeStamp, 8, COL_CREATED));
			InsertCommand.Parameters.Add(new OleDbParameter(COL_MODIFIED, OleDbType.DBTimeStamp, 8, COL_MODIFIED));
			InsertCommand.Parameters.Add(new OleDbParameter(COL_SOURCE, OleDbType.VarWChar, 255, COL_SOURCE));
			InsertCommand.Parameters.Add(new OleDbParameter(COL_MESSAGE, OleDbType.VarWChar, 4000, COL_MESSAGE));
			InsertCommand.Parameters.Add(new OleDbParameter(COL_PAYLOAD, OleDbType.VarWChar, 0, COL_PAYLOAD));
			InsertCommand.Parameters.Add(new OleDbParameter(COL_LOGLEVEL, OleDbType.VarWChar, 50, COL_LOGLEVEL));
			InsertCommand.Parameters.Add(new OleDbParameter(COL_USERID, OleDbType.VarWChar, 255, COL_USERID));
			InsertCommand.Parameters.Add(new OleDbParameter(COL_KEYID, OleDbType.VarWChar, 255, COL_KEYID));
			InsertCommand.Parameters.Add(new OleDbParameter(COL_TOOLNAME, OleDbType.VarWChar, 100, COL_TOOLNAME));
			InsertCommand.Parameters.Add(new OleDbParameter(COL_RESULTROWS, OleDbType.Integer, 4, COL_RESULTROWS));

			DeleteCommand = new OleDbCommand("DELETE FROM McpDebug WHERE ([GUID] = ?)", Connection);
			DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

			DataAdapter.UpdateCommand = UpdateCommand;
			DataAdapter.InsertCommand = InsertCommand;
			DataAdapter.DeleteCommand = DeleteCommand;
		}

		protected override BaseDataSet CreateInstance() { return new McpDebugSet(GlobalVars); }

		// Records a debug row when the configured trace level permits it. Best-effort:
		// any failure is swallowed so debug capture can never break a tool call.
		public static void Log(GlobalVars gv, int nTraceLevel, string sSource, string sMessage,
			string sLevel = "Info", string sPayload = "", string sUserId = "", string sKeyId = "", string sToolName = "", int nResultRows = -1, bool bAlwaysLog = false)
		{
			try
			{
				if (gv == null) return;
				// With trace level 2, Error (1) and Warning (2) pass, while Info or any other
				// level maps to 3 and is dropped.
				if (!bAlwaysLog && LevelToInt(sLevel) > nTraceLevel) return;
				DateTime now = DateTime.UtcNow;
				// Payload is not clipped; a negative nResultRows and empty user, key or tool
				// values are stored as NULL, and the tool name is clipped before that check.
				McpDb.NonQuery(gv, "INSERT INTO McpDebug ([GUID],[Created],[Modified],[Source],[Message],[Payload],[Level],[UserID],[KeyID],[ToolName],[ResultRows]) VALUES (?,?,?,?,?,?,?,?,?,?,?)",
					Guid.NewGuid().ToString(), now, now, Clip(sSource, 255), Clip(sMessage, 4000), sPayload ?? "", Clip(sLevel, 50),
					NullIfEmpty(sUserId), NullIfEmpty(sKeyId), NullIfEmpty(Clip(sToolName, 100)),
					nResultRows < 0 ? (object)null : nResultRows);
				// Reached only after the insert succeeds, so a failing insert never triggers a
				// retention check.
				PruneIfDue(gv);
			}
			catch (Exception) { }
		}

		// Always-on lifecycle/audit trail, recorded regardless of the trace level.
		// High-volume diagnostic tagging belongs in Log(), not here.
		public static void LogEvent(GlobalVars gv, string sMessage, string sUserId = "", string sKeyId = "")
		{
			// The trace level of 0 has no effect because bAlwaysLog bypasses the level filter.
			Log(gv, 0, "McpAdmin", sMessage, "Info", "", sUserId, sKeyId, "", -1, bAlwaysLog: true);
		}

		public static void LogAuthFailure(GlobalVars gv, string sMessage, string sIp = "")
		{
			try
			{
				string sTenant = gv?.sSQLConnect ?? "";
				lock (Gate)
				{
					DateTime now = DateTime.UtcNow;
					if (!FailureWindows.TryGetValue(sTenant, out FailureWindow w)) FailureWindows[sTenant] = w = new FailureWindow();
					// The window is fixed rather than sliding and restarts at the first failure
					// after 60 seconds have passed.
					if ((now - w.StartUtc).TotalSeconds > 60) { w.StartUtc = now; w.Rows = 0; }
					// Once 60 rows are logged in the current window, further failures are dropped
					// and the counter stops at the cap.
					if (w.Rows >= MaxAuthFailureRowsPerMinute) return;
					w.Rows++;
				}
				// Always records, independent of the trace level.
				Log(gv, 0, "McpAuth", string.IsNullOrEmpty(sIp) ? sMessage : sMessage + " [address " + sIp + "]", "Warning",
					bAlwaysLog: true);
			}
			catch (Exception) { }
		}

		// One retention run per hour per connection, run out of band so
		// the tool call that notices a stale stamp is never the one that pays the delete.
		private static void PruneIfDue(GlobalVars gv)
		{
			string sTenant = gv.sSQLConnect ?? "";
			lock (Gate)
			{
				// Because the check and the stamp happen under one lock, concurrent calls on the
				// same connection start at most one run per hour.
				if (LastPruneUtc.TryGetValue(sTenant, out DateTime last) && (DateTime.UtcNow - last).TotalMinutes < 60) return;
				LastPruneUtc[sTenant] = DateTime.UtcNow;  // claim the interval before running
			}
			// The task is not awaited, so the calling log write returns before the delete starts.
			Task.Run(() => PruneRun(gv, sTenant));
		}

		// Deletes debug rows past retention in bounded batches, then sweeps expired
		// OAuth rows. Batched because an unbounded delete against a months-old table
		// would stall the box on the first run.
		public static void PruneRun(GlobalVars gv, string sTenant)
		{
			try
			{
				if (RetentionDays > 0)
				{
					DateTime cutoff = DateTime.UtcNow.AddDays(-RetentionDays);
					for (int i = 0; i < PruneMaxBatches; i++)
					{
						// NonQuery returns the affected-row count; a batch below 5000 means no
						// older rows remain, so the loop stops early.
						int n = McpDb.NonQuery(gv, "DELETE TOP (" + PruneBatchRows + ") FROM McpDebug WHERE [Created] < ?", cutoff);
						if (n < PruneBatchRows) break;
					}
				}
			}
			catch (Exception)
			{
				// Back off so a persistent failure (e.g. McpDebug not yet provisioned on
				// this database) does not immediately re-fire the task on the next call.
				lock (Gate) { LastPruneUtc[sTenant ?? ""] = DateTime.UtcNow.AddMinutes(-50); }
			}
			// Runs in its own try, whether or not the debug delete succeeded.
			try { McpOAuthStore.PruneNow(gv); } catch (Exception) { }
		}

		private static int LevelToInt(string sLevel)
		{
			// The match is case-sensitive, so "error" falls to the default value of 3.
			switch (sLevel)
			{
				case "Error": return 1;
				case "Warning": return 2;
				default: return 3;
			}
		}

		private static string Clip(string s, int nMax)
		{
			s = s ?? "";
			// For example, a 300-character source keeps only its first 255 characters, and null
			// becomes an empty string.
			return s.Length > nMax ? s.Substring(0, nMax) : s;
		}

		/// <summary>
		/// Empty strings are stored as NULL rather than as empty text.
		/// </summary>
		private static object NullIfEmpty(string s) { return string.IsNullOrEmpty(s) ? (object)null : s; }
	}
}
