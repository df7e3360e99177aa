/*
 * Stores and reads rows of the AnetDebug event table through a data adapter, and provides a static
 * Log helper that records one event per call. The constructor builds select, update, insert and
 * delete commands from the column constants, so edits made through the adapter go through those
 * commands. Log takes a separate path. It filters by level against a trace threshold passed by the
 * caller, builds a literal INSERT with single quotes doubled, and runs it through ExecuteSql on a
 * new instance. It then closes that instance's connection however the call ends.
 */
using System;
using System.Data;

namespace cysafen
{
	/// <summary>
	/// Data access for the AnetDebug table.
	/// Each row is one event emitted by the Authorize.net integration:
	///   Source  - component name
	///   Message - human-readable description of the step
	///   Payload - request/response body
	///   Level   - Debug | Info | Warning | Error
	/// </summary>
	public class AnetDebugSet : BaseDataSet
	{
		/// <summary>
		/// These column names feed both the adapter commands and the literal INSERT in Log, so
		/// renaming one changes both SQL paths.
		/// </summary>
		public const string COL_SOURCE           = "Source";
		public const string COL_MESSAGE          = "Message";
		public const string COL_PAYLOAD          = "Payload";
		public const string COL_LOGLEVEL         = "Level";
		public const string COL_USERID           = "UserID";
		public const string COL_ANETACCOUNTID    = "AnetAccountID";
		public const string COL_INVOICEID        = "InvoiceID";
		public const string COL_ANETRESPONSECODE = "AnetResponseCode";

		/// <summary>
		/// The table name, the GUID key column and the display name are set first, because every
		/// command text below is built from sDbTable.
		/// </summary>
		public AnetDebugSet(GlobalVars gv) : base(gv)
		{
			sDbTable      = "AnetDebug";
			sDbNameColumn = "GUID";
			sDisplayName  = "Authorize.net Debug";

			// The default select puts the newest rows first by ordering on Created descending.
			SelectCommand = new System.Data.OleDb.OleDbCommand(
					"SELECT * FROM " + sDbTable + " ORDER BY [Created] DESC",
					Connection);
			SelectCommand.CommandTimeout = 30;
			DataAdapter.SelectCommand = SelectCommand;

			UpdateCommand = new System.Data.OleDb.OleDbCommand(
					"UPDATE " + sDbTable + " SET " +
					"Modified=?, " +
					COL_SOURCE + "=?, " + COL_MESSAGE + "=?, " + COL_PAYLOAD + "=?, " +
					COL_LOGLEVEL + "=?, " + COL_USERID + "=?, " + COL_ANETACCOUNTID + "=?, " +
					COL_INVOICEID + "=?, " + COL_ANETRESPONSECODE + "=? " +
					"WHERE (GUID=?)", Connection);
			// OleDb binds ? placeholders by position, not by name, so these Add calls must follow
			// the order of the SET list, with GUID last for the WHERE clause.
			UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Modified", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Modified"));
			UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_SOURCE,           System.Data.OleDb.OleDbType.VarWChar,  255,  COL_SOURCE));
			UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_MESSAGE,          System.Data.OleDb.OleDbType.VarWChar, 4000,  COL_MESSAGE));
			UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_PAYLOAD,          System.Data.OleDb.OleDbType.VarWChar,    0,  COL_PAYLOAD));
			UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_LOGLEVEL,         System.Data.OleDb.OleDbType.VarWChar,   50,  COL_LOGLEVEL));
			UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_USERID,           System.Data.OleDb.OleDbType.VarWChar,  255,  COL_USERID));
			UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_ANETACCOUNTID,    System.Data.OleDb.OleDbType.VarWChar,  255,  COL_ANETACCOUNTID));
			UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_INVOICEID,        System.Data.OleDb.OleDbType.VarWChar,  255,  COL_INVOICEID));
			UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_ANETRESPONSECODE, System.Data.OleDb.OleDbType.VarWChar,   50,  COL_ANETRESPONSECODE));
			UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID",               System.Data.OleDb.OleDbType.VarWChar,  255,  "GUID"));

			// Created is written only by the insert and never by the update command, so a row
			// keeps its first timestamp through later adapter updates.
			InsertCommand = new System.Data.OleDb.OleDbCommand(
					"INSERT INTO " + sDbTable +
					" ([GUID],[Created],[Modified]," +
					"[" + COL_SOURCE + "],[" + COL_MESSAGE + "],[" + COL_PAYLOAD + "],[" + COL_LOGLEVEL + "]," +
					"[" + COL_USERID + "],[" + COL_ANETACCOUNTID + "],[" + COL_INVOICEID + "],[" + COL_ANETRESPONSECODE + "])" +
					" VALUES (?,?,?,?,?,?,?,?,?,?,?)", Connection);
			// The eleven parameters follow the INSERT column order, GUID first, to match the
			// eleven placeholders.
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID",               System.Data.OleDb.OleDbType.VarWChar,  255,  "GUID"));
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Created",            System.Data.OleDb.OleDbType.DBTimeStamp, 8,   "Created"));
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Modified",           System.Data.OleDb.OleDbType.DBTimeStamp, 8,   "Modified"));
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_SOURCE,           System.Data.OleDb.OleDbType.VarWChar,  255,  COL_SOURCE));
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_MESSAGE,          System.Data.OleDb.OleDbType.VarWChar, 4000,  COL_MESSAGE));
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_PAYLOAD,          System.Data.OleDb.OleDbType.VarWChar,    0,  COL_PAYLOAD));
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_LOGLEVEL,         System.Data.OleDb.OleDbType.VarWChar,   50,  COL_LOGLEVEL));
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_USERID,           System.Data.OleDb.OleDbType.VarWChar,  255,  COL_USERID));
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_ANETACCOUNTID,    System.Data.OleDb.OleDbType.VarWChar,  255,  COL_ANETACCOUNTID));
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_INVOICEID,        System.Data.OleDb.OleDbType.VarWChar,  255,  COL_INVOICEID));
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_ANETRESPONSECODE, System.Data.OleDb.OleDbType.VarWChar,   50,  COL_ANETRESPONSECODE));

			DeleteCommand = new System.Data.OleDb.OleDbCommand(
					"DELETE FROM " + sDbTable + " WHERE ([GUID]=?)", Connection);
			DeleteCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID", System.Data.OleDb.OleDbType.VarWChar, 255, "GUID"));

			DataAdapter.UpdateCommand = UpdateCommand;
			DataAdapter.InsertCommand = InsertCommand;
			DataAdapter.DeleteCommand = DeleteCommand;
		}

		/// <summary>
		/// Returns a new set over the same GlobalVars, which the constructor configures with the
		/// same commands.
		/// </summary>
		protected override BaseDataSet CreateInstance()
		{
			return new AnetDebugSet(GlobalVars);
		}

		/// <summary>
		/// Best-effort fire-and-forget logger. Never throws - a failed log must not
		/// crash the caller.
		/// </summary>
		public static void Log(GlobalVars gv,
		                       string sSource,
			                   string sMessage,
			                   string sLevel = "Info",
			                   string sPayload = "",
			                   string sUserID = "",
			                   string sAnetAccountID = "",
			                   string sInvoiceID = "",
			                   string sAnetResponseCode = "",
			                   int nTraceLevel = 0)
		{
			// Declared outside the try so that the finally block can close this instance's
			// connection even when building or running the insert throws.
			AnetDebugSet ds = null;
			try
			{
				// Without GlobalVars no set can be built, so the call does nothing.
				if (gv == null) return;

				// Filter by trace level: Error=0, Warning=1, Info/Debug=2. Error level always logs.
				if (!string.Equals(sLevel, "Error", StringComparison.OrdinalIgnoreCase) &&
					LevelToInt(sLevel) > nTraceLevel)
				{
					// With nTraceLevel 1, Warning maps to 1 and is written, while Info maps to 2
					// and returns here. With the default threshold of 0, only Error rows are
					// written. An unrecognised level such as Verbose counts as 2.
					return;
				}

				// Each call builds its own set, so log calls share no adapter state.
				ds = new AnetDebugSet(gv);

				// Created and Modified get the same UTC text stamp.
				string sGuid     = Guid.NewGuid().ToString();
				string sNow      = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
				// An empty or null optional identifier becomes SQL NULL. A non-empty one is quoted
				// with embedded quotes doubled, so O'Brien becomes 'O''Brien'.
				string sUserPart = string.IsNullOrEmpty(sUserID) ? "NULL" : "'" + sUserID.Replace("'","''") + "'";
				string sAnetPart = string.IsNullOrEmpty(sAnetAccountID) ? "NULL" : "'" + sAnetAccountID.Replace("'","''") + "'";
				string sInvPart  = string.IsNullOrEmpty(sInvoiceID) ? "NULL" : "'" + sInvoiceID.Replace("'","''") + "'";
				string sRspPart  = string.IsNullOrEmpty(sAnetResponseCode) ? "NULL" : "'" + sAnetResponseCode.Replace("'","''") + "'";

				// Source, message, payload and level are always quoted strings, so an empty
				// payload is stored as an empty string, not NULL. A null value in any of these
				// four throws on Replace and lands in the catch.
				string sSql = "INSERT INTO " + ds.sDbTable +
					" ([GUID],[Created],[Modified],[" + COL_SOURCE + "],[" + COL_MESSAGE + "],[" + COL_PAYLOAD + "]," +
					"[" + COL_LOGLEVEL + "],[" + COL_USERID + "],[" + COL_ANETACCOUNTID + "]," +
					"[" + COL_INVOICEID + "],[" + COL_ANETRESPONSECODE + "]) " +
					"VALUES ('" + sGuid + "','" + sNow + "','" + sNow + "','" + sSource.Replace("'","''") + "','" + sMessage.Replace("'","''") + "','" + sPayload.Replace("'","''") + "','" + sLevel.Replace("'","''") + "',"
					+ sUserPart + "," + sAnetPart + "," + sInvPart + "," + sRspPart + ")";

				// The string ExecuteSql returns is not inspected, so a rejected insert passes as
				// silently as an exception.
				ds.ExecuteSql(sSql);
			}
			catch
			{
				// Best-effort logging: never throw for a broken AnetDebug table
			}
			finally
			{
				// Runs on every exit: an early return, success or a swallowed exception. It closes
				// the connection only if it is not already closed.
				if (ds != null && ds.Connection != null && ds.Connection.State != System.Data.ConnectionState.Closed)
				{
					ds.Connection.Close();
				}
			}
		}

		/// <summary>
		/// Maps a level name to the threshold scale Log uses, ignoring case: Error 0, Warning 1,
		/// anything else 2.
		/// </summary>
		private static int LevelToInt(string sLevel)
		{
			if (string.Equals(sLevel, "Error",   StringComparison.OrdinalIgnoreCase)) return 0;
			if (string.Equals(sLevel, "Warning", StringComparison.OrdinalIgnoreCase)) return 1;
			return 2; // Info + Debug
		}
	}
}
