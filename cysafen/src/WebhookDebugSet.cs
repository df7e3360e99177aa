/*
 * Maps the WebhookDebug table onto a BaseDataSet and offers a static Log helper that writes trace
 * rows to it. The constructor sets the table metadata, then builds select, update, insert and
 * delete commands and hands them to the inherited DataAdapter. Each OleDb command matches its ?
 * placeholders to parameters by the order they were added. Log checks the entry's level against
 * gv.nWebhooksTraceLevel, then builds a throwaway set only to run a literal INSERT through
 * ExecuteSql, so the adapter commands play no part in logging. Any exception inside Log is
 * swallowed.
 */
namespace cysafen
{
    /// <summary>
    /// Debug/trace log entry for webhook and API activity.
    /// </summary>
    public class WebhookDebugSet : BaseDataSet
    {
        #region Column name constants

        public const string COL_CREATED  = "Created";
        public const string COL_MODIFIED = "Modified";
        public const string COL_SOURCE   = "Source";
        public const string COL_MESSAGE  = "Message";
        public const string COL_LOGLEVEL = "Level";       // "Info" / "Error" / "Warning"
        public const string COL_PAYLOAD  = "Payload";

        #endregion

        #region Constructor

        /// <summary>
        /// Connection and DataAdapter are inherited from BaseDataSet, and every command built here
        /// is bound to that same connection.
        /// </summary>
        public WebhookDebugSet(GlobalVars gv) : base(gv)
        {
            sDbTable      = "WebhookDebug";
            sDbNameColumn = "GUID";
            sDisplayName  = "Webhook Debug";

            // Rows come back newest first because they are ordered by Created descending.
            SelectCommand = new System.Data.OleDb.OleDbCommand(
                "SELECT * FROM WebhookDebug ORDER BY [Created] DESC",
                Connection);
            // CommandTimeout is in seconds, so a fetch that runs past 30 seconds fails instead of
            // waiting on.
            SelectCommand.CommandTimeout = 30;
            DataAdapter.SelectCommand = SelectCommand;

            // OleDb parameters are positional: the six SET values are added first and GUID last,
            // so the Add calls below must follow the ? order of this statement.
            UpdateCommand = new System.Data.OleDb.OleDbCommand(
                "UPDATE WebhookDebug SET Created = ?, Modified = ?, Source = ?, Message = ?, Level = ?, Payload = ? " +
                "WHERE (GUID = ?)",
                Connection);
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_CREATED,  System.Data.OleDb.OleDbType.DBTimeStamp, 8,  COL_CREATED));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_MODIFIED, System.Data.OleDb.OleDbType.DBTimeStamp, 8,  COL_MODIFIED));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_SOURCE,   System.Data.OleDb.OleDbType.VarWChar,   255, COL_SOURCE));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_MESSAGE,  System.Data.OleDb.OleDbType.VarWChar,   4000, COL_MESSAGE));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_LOGLEVEL, System.Data.OleDb.OleDbType.VarWChar,   50,  COL_LOGLEVEL));
            // Size 0 declares no length for Payload, unlike the 4000 given to Message.
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_PAYLOAD,  System.Data.OleDb.OleDbType.VarWChar,   0,   COL_PAYLOAD));
            // GUID is the row key, added last so it fills the ? in the WHERE clause.
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID",        System.Data.OleDb.OleDbType.VarWChar,   255, "GUID"));

            InsertCommand = new System.Data.OleDb.OleDbCommand(
                "INSERT INTO WebhookDebug " +
                "([GUID],[Created],[Modified],[Source],[Message],[Level],[Payload]) " +
                "VALUES (?,?,?,?,?,?,?)",
                Connection);
            // Here GUID is added first, matching its place at the head of the INSERT column list.
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID",       System.Data.OleDb.OleDbType.VarWChar,   255, "GUID"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_CREATED,  System.Data.OleDb.OleDbType.DBTimeStamp, 8,  COL_CREATED));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_MODIFIED, System.Data.OleDb.OleDbType.DBTimeStamp, 8,  COL_MODIFIED));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_SOURCE,   System.Data.OleDb.OleDbType.VarWChar,   255, COL_SOURCE));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_MESSAGE,  System.Data.OleDb.OleDbType.VarWChar,   4000, COL_MESSAGE));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_LOGLEVEL, System.Data.OleDb.OleDbType.VarWChar,   50,  COL_LOGLEVEL));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_PAYLOAD,  System.Data.OleDb.OleDbType.VarWChar,   0,   COL_PAYLOAD));

            // Rows are deleted by GUID alone.
            DeleteCommand = new System.Data.OleDb.OleDbCommand(
                "DELETE FROM WebhookDebug WHERE ([GUID] = ?)",
                Connection);
            DeleteCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID", System.Data.OleDb.OleDbType.VarWChar, 255, "GUID"));

            // Without these assignments, a DataAdapter.Update over changed, added or deleted rows
            // would have no command to run for them.
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }

        /// <summary>
        /// Lets the base class obtain a new set of this same type, built with the same GlobalVars.
        /// </summary>
        protected override BaseDataSet CreateInstance()
        {
            return new WebhookDebugSet(this.GlobalVars);
        }

        #endregion

        #region Static helper

        /// <summary>
        /// Write a trace entry to the debug log, if the current trace level permits it.
        ///   Level 0 = Off       (nothing is written)
        ///   Level 1 = Errors    (Error only)
        ///   Level 2 = Warnings+ (Warning + Error)
        ///   Level 3 = All       (Info + Warning + Error)
        /// Errors are always written at level 1 or above; Warning at level 2+; Info only at 3.
        /// </summary>
        public static void Log(GlobalVars gv, string sSource, string sMessage, string sLevel = "Info", string sPayload = "", bool bAlwaysLog = false)
        {
            // A null sSource, sMessage, sLevel or sPayload throws on Replace and ends up in the
            // catch below, so that entry is silently not written.
            try
            {
                // Without gv there is no trace level to compare against, so the entry is dropped.
                if (gv == null) return;

                // Respect global trace level (0=Off never writes, 1=Error only, 2=Warning+, 3=All)
                if (!bAlwaysLog && LevelToInt(sLevel) > gv.nWebhooksTraceLevel) return;

                // Execution gets here only if the level passed the check or bAlwaysLog was set.
                // With trace level 2, "Warning" maps to 2 and passes, while "Info" maps to 3 and
                // was dropped. Trace level 0 drops every entry unless bAlwaysLog is true.
                WebhookDebugSet set = new WebhookDebugSet(gv);

                // Each entry gets a fresh GUID as its key.
                string sGUID    = System.Guid.NewGuid().ToString();
                // Created and Modified both receive this one value: 24-hour local time to the
                // second.
                string sNow     = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                // Every text value is wrapped in single quotes with any inner quote doubled, so
                // it's becomes it''s. The default empty sPayload is stored as empty text, not
                // NULL.
                string sSql =
                    "INSERT INTO WebhookDebug " +
                    "([GUID],[Created],[Modified],[Source],[Message],[Level],[Payload]) VALUES (" +
                    "'" + sGUID + "'," +
                    "'" + sNow + "'," +
                    "'" + sNow + "'," +
                    "'" + sSource.Replace("'", "''") + "'," +
                    "'" + sMessage.Replace("'", "''") + "'," +
                    "'" + sLevel.Replace("'", "''") + "'," +
                    "'" + sPayload.Replace("'", "''") + "')";

                // ExecuteSql runs the literal statement; the set's own InsertCommand and adapter
                // are never used on this path.
                set.ExecuteSql(sSql);
            }
            catch
            {
                // Never let logging crash the caller
            }
        }

        /// <summary>
        /// Maps a level name to the lowest trace level that lets it through. Matching is exact and
        /// case-sensitive, so "error" or "Debug" falls to the default of 3 and is written only at
        /// trace level 3.
        /// </summary>
        private static int LevelToInt(string sLevel)
        {
            switch (sLevel)
            {
                case "Error":   return 1;
                case "Warning": return 2;
                default:        return 3;  // Info or anything else
            }
        }

        #endregion
    }
}
