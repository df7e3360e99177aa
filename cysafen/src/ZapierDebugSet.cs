/*
 * Writes diagnostic records to the ZapierDebug table and also exposes that table as an editable
 * set through BaseDataSet. The constructor wires select, update, insert and delete commands, with
 * positional OLE DB parameters, onto the adapter. The static Log bypasses those commands: it
 * filters by a numeric trace level from GlobalVars, builds one literal INSERT, and swallows any
 * failure.
 */
using System.Data.OleDb;

namespace cysafen
{
    /// <summary>
    /// Direct-insert logger for ZapierDebug table.
    /// Logs unconditionally at Error and Warning levels.
    /// Info and Debug levels are gated by GlobalVars.nZapierTraceLevel.
    /// </summary>
    public class ZapierDebugSet : BaseDataSet
    {
        // Column name constants — must match DB exactly
        public const string COL_CREATED   = "Created";
        public const string COL_MODIFIED  = "Modified";
        public const string COL_SOURCE    = "Source";
        public const string COL_MESSAGE   = "Message";
        /// <summary>
        /// The constant's name refers to the trace level, but the database column it names is
        /// Level.
        /// </summary>
        public const string COL_TRACELEVEL= "Level";
        public const string COL_PAYLOAD   = "Payload";

        public ZapierDebugSet(GlobalVars gv) : base(gv)
        {
            sDbTable      = "ZapierDebug";
            sDbNameColumn = "GUID";
            sDisplayName  = "Zapier Debug";

            // Rows come back newest first, with a 30-second command limit.
            SelectCommand = new OleDbCommand(
                "SELECT * FROM ZapierDebug ORDER BY [Created] DESC", Connection);
            SelectCommand.CommandTimeout = 30;
            DataAdapter.SelectCommand = SelectCommand;

            // OLE DB binds ? placeholders by position, not by name, so the parameters below must
            // be added in the SQL's column order. GUID goes last here because the WHERE clause is
            // last. The fourth argument ties each parameter to the DataRow column of that name
            // when the adapter saves changes.
            UpdateCommand = new OleDbCommand(
                "UPDATE ZapierDebug SET " +
                "Created = ?, Modified = ?, Source = ?, Message = ?, Level = ?, Payload = ? " +
                "WHERE (GUID = ?)", Connection);
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_CREATED,   OleDbType.DBTimeStamp, 8,    COL_CREATED));
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_MODIFIED,  OleDbType.DBTimeStamp, 8,    COL_MODIFIED));
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_SOURCE,    OleDbType.VarWChar,    255,  COL_SOURCE));
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_MESSAGE,   OleDbType.VarWChar,    4000, COL_MESSAGE));
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_TRACELEVEL,OleDbType.VarWChar,    50,   COL_TRACELEVEL));
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_PAYLOAD,   OleDbType.VarWChar,    0,    COL_PAYLOAD));
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID",        OleDbType.VarWChar,    255,  "GUID"));

            // GUID is added first here because it leads the column list.
            InsertCommand = new OleDbCommand(
                "INSERT INTO ZapierDebug ([GUID],[Created],[Modified],[Source],[Message],[Level],[Payload]) " +
                "VALUES (?,?,?,?,?,?,?)", Connection);
            InsertCommand.Parameters.Add(new OleDbParameter("GUID",        OleDbType.VarWChar,    255,  "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_CREATED,   OleDbType.DBTimeStamp, 8,    COL_CREATED));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_MODIFIED,  OleDbType.DBTimeStamp, 8,    COL_MODIFIED));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_SOURCE,    OleDbType.VarWChar,    255,  COL_SOURCE));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_MESSAGE,   OleDbType.VarWChar,    4000, COL_MESSAGE));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_TRACELEVEL,OleDbType.VarWChar,    50,   COL_TRACELEVEL));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_PAYLOAD,   OleDbType.VarWChar,    0,    COL_PAYLOAD));

            DeleteCommand = new OleDbCommand(
                "DELETE FROM ZapierDebug WHERE ([GUID] = ?)", Connection);
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }

        protected override BaseDataSet CreateInstance()
        {
            return new ZapierDebugSet(this.GlobalVars);
        }

        // ------------------------------------------------------------------
        // Static convenience logger
        // Error and Warning are always logged.
        // Other levels are logged when bAlwaysLog is true or the trace level allows them.
        // ------------------------------------------------------------------
        public static void Log(GlobalVars gv, string sSource, string sMessage,
                               string sLevel = "Info", string sPayload = "",
                               bool bAlwaysLog = false)
        {
            try
            {
                if (gv == null) return;
                // Error maps to 1, Warning to 2 and every other level to 3. A message is written
                // when that number is at most nZapierTraceLevel. At trace level 2, Error and
                // Warning are written and Info is skipped; at 0 nothing is written unless
                // bAlwaysLog is true.
                if (!bAlwaysLog && LevelToInt(sLevel) > gv.nZapierTraceLevel) return;

                ZapierDebugSet ds   = new ZapierDebugSet(gv);
                string sGuid        = System.Guid.NewGuid().ToString();
                // This is local time as text, and Created and Modified receive the same value.
                string sNow         = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                // Single quotes are doubled so that values containing apostrophes stay inside
                // their literals. A null source, message, level or payload throws at Replace, and
                // the catch below drops it.
                string insertSql =
                    "INSERT INTO ZapierDebug ([GUID],[Created],[Modified],[Source],[Message],[Level],[Payload]) " +
                    "VALUES ('" + sGuid + "','" + sNow + "','" + sNow + "','" +
                    sSource.Replace("'", "''") + "','" + sMessage.Replace("'", "''") + "','" +
                    sLevel.Replace("'", "''") + "','" + sPayload.Replace("'", "''") + "')";

                ds.ExecuteSql(insertSql);
            }
            catch { }
        }

        private static int LevelToInt(string sLevel)
        {
            // The match is case-sensitive, so "error" or "Debug" fall through to 3.
            switch (sLevel)
            {
                case "Error":   return 1;
                case "Warning": return 2;
                default:        return 3;
            }
        }
    }
}
