/*
 * Maps the ODataDebug table onto the shared BaseDataSet adapter and also offers a standalone
 * logger for the same table. The constructor builds parameterised select, insert, update and
 * delete commands keyed on the GUID column and hands them to the inherited DataAdapter. Batch
 * edits can then go through the adapter, while Log builds a new set and runs its insert command
 * directly. Log checks each entry's level against the configured trace level before touching the
 * database, and it swallows every exception it meets.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace cysafen
{
    /// <summary>
    /// Data access for the ODataDebug diagnostic table.
    /// </summary>
    public class ODataDebugSet : BaseDataSet
    {
        /// <summary>
        /// Each column name is used both as the parameter name and as the source column from which
        /// the adapter reads each row's value.
        /// </summary>
        public const string COL_CREATED = "Created";
        public const string COL_MODIFIED = "Modified";
        public const string COL_SOURCE = "Source";
        public const string COL_MESSAGE = "Message";
        public const string COL_PAYLOAD = "Payload";
        public const string COL_USERID = "UserID";
        public const string COL_ENTITYSET = "EntitySet";
        public const string COL_ROWCOUNT = "RowCount";

        /// <summary>
        /// OLE DB binds "?" placeholders by position, not by name, so each command's Parameters.Add
        /// calls must stay in the same order as the columns in its SQL text. If either side is
        /// reordered, values go into the wrong columns without any error.
        /// </summary>
        public ODataDebugSet(GlobalVars gv) : base(gv)
        {
            this.sDbTable = "ODataDebug";
            this.sDbNameColumn = "GUID";
            this.sDisplayName = "OData Debug";
            // Rows load newest first by Created, and the query waits up to 30 seconds.
            this.SelectCommand = new OleDbCommand("SELECT * FROM ODataDebug ORDER BY [Created] DESC", this.Connection);
            this.SelectCommand.CommandTimeout = 30;
            this.DataAdapter.SelectCommand = this.SelectCommand;
            // GUID is added last because it fills the WHERE placeholder, which comes after the
            // nine SET values.
            this.UpdateCommand = new OleDbCommand("UPDATE ODataDebug SET Created = ?, Modified = ?, Source = ?, Message = ?, Payload = ?, Level = ?, UserID = ?, EntitySet = ?, RowCount = ? WHERE (GUID = ?)", this.Connection);
            this.UpdateCommand.Parameters.Add(new OleDbParameter(COL_CREATED, OleDbType.DBTimeStamp, 8, COL_CREATED));
            this.UpdateCommand.Parameters.Add(new OleDbParameter(COL_MODIFIED, OleDbType.DBTimeStamp, 8, COL_MODIFIED));
            this.UpdateCommand.Parameters.Add(new OleDbParameter(COL_SOURCE, OleDbType.VarWChar, 255, COL_SOURCE));
            this.UpdateCommand.Parameters.Add(new OleDbParameter(COL_MESSAGE, OleDbType.VarWChar, 4000, COL_MESSAGE));
            this.UpdateCommand.Parameters.Add(new OleDbParameter(COL_PAYLOAD, OleDbType.VarWChar, 0, COL_PAYLOAD));
            this.UpdateCommand.Parameters.Add(new OleDbParameter("Level", OleDbType.VarWChar, 50, "Level"));
            this.UpdateCommand.Parameters.Add(new OleDbParameter(COL_USERID, OleDbType.VarWChar, 255, COL_USERID));
            this.UpdateCommand.Parameters.Add(new OleDbParameter(COL_ENTITYSET, OleDbType.VarWChar, 100, COL_ENTITYSET));
            this.UpdateCommand.Parameters.Add(new OleDbParameter(COL_ROWCOUNT, OleDbType.Integer, 4, COL_ROWCOUNT));
            this.UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            // Here GUID comes first to match the column list, and Log relies on this order when it
            // sets Parameters[0] through [9].
            this.InsertCommand = new OleDbCommand("INSERT INTO ODataDebug ([GUID],[Created],[Modified],[Source],[Message],[Payload],[Level],[UserID],[EntitySet],[RowCount]) VALUES (?,?,?,?,?,?,?,?,?,?)", this.Connection);
            this.InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            this.InsertCommand.Parameters.Add(new OleDbParameter(COL_CREATED, OleDbType.DBTimeStamp, 8, COL_CREATED));
            this.InsertCommand.Parameters.Add(new OleDbParameter(COL_MODIFIED, OleDbType.DBTimeStamp, 8, COL_MODIFIED));
            this.InsertCommand.Parameters.Add(new OleDbParameter(COL_SOURCE, OleDbType.VarWChar, 255, COL_SOURCE));
            this.InsertCommand.Parameters.Add(new OleDbParameter(COL_MESSAGE, OleDbType.VarWChar, 4000, COL_MESSAGE));
            this.InsertCommand.Parameters.Add(new OleDbParameter(COL_PAYLOAD, OleDbType.VarWChar, 0, COL_PAYLOAD));
            this.InsertCommand.Parameters.Add(new OleDbParameter("Level", OleDbType.VarWChar, 50, "Level"));
            this.InsertCommand.Parameters.Add(new OleDbParameter(COL_USERID, OleDbType.VarWChar, 255, COL_USERID));
            this.InsertCommand.Parameters.Add(new OleDbParameter(COL_ENTITYSET, OleDbType.VarWChar, 100, COL_ENTITYSET));
            this.InsertCommand.Parameters.Add(new OleDbParameter(COL_ROWCOUNT, OleDbType.Integer, 4, COL_ROWCOUNT));
            this.DeleteCommand = new OleDbCommand("DELETE FROM ODataDebug WHERE ([GUID] = ?)", this.Connection);
            this.DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            this.DataAdapter.UpdateCommand = this.UpdateCommand;
            this.DataAdapter.InsertCommand = this.InsertCommand;
            this.DataAdapter.DeleteCommand = this.DeleteCommand;
        }

        /// <summary>
        /// Gives the base class a new set of this same type that uses the caller's GlobalVars.
        /// </summary>
        protected override BaseDataSet CreateInstance()
        {
            return new ODataDebugSet(this.GlobalVars);
        }

        /// <summary>
        /// Lightweight standalone log write — used from code paths that don’t have a live
        /// row buffer. Writes the entry immediately.
        /// </summary>
        public static void Log(GlobalVars gv, string sSource, string sMessage,
            string sLevel = "Info", string sPayload = "",
            string sUserID = "", string sEntitySet = "", int nRowCount = -1, bool bAlwaysLog = false)
        {
            try
            {
                // Without GlobalVars there is no trace level to check and no set to build, so
                // nothing is written. After this, an entry passes when its level rank is at most
                // gv.nODataTraceLevel, or when bAlwaysLog is set. For example, with a trace level
                // of 2, Error and Warning are written, while Info returns early.
                if (gv == null) { return; }
                // Respect the configured trace level: Error (1), Warning (2), anything else (3)
                if (!bAlwaysLog && LevelToInt(sLevel) > gv.nODataTraceLevel) { return; }
                // Each call builds a new set and fills its insert command's parameters itself.
                ODataDebugSet oSet = new ODataDebugSet(gv);
                string sGuid = Guid.NewGuid().ToString();
                DateTime dtNow = DateTime.UtcNow;
                // Drops the sub-second ticks so that Created and Modified land on a whole second.
                // For example, 12:00:05.73 UTC has 7,300,000 ticks past the second removed, which
                // gives 12:00:05.00.
                dtNow = dtNow.AddTicks(-(dtNow.Ticks % TimeSpan.TicksPerSecond));
                // A null or empty user or entity-set value is stored as database NULL rather than
                // as an empty string. Any negative row count, including the default -1, is also
                // stored as NULL.
                object oUid = string.IsNullOrEmpty(sUserID) ? (object)DBNull.Value : sUserID;
                object oEs = string.IsNullOrEmpty(sEntitySet) ? (object)DBNull.Value : sEntitySet;
                object oRc = nRowCount < 0 ? (object)DBNull.Value : nRowCount;
                OleDbCommand cmd = oSet.InsertCommand;
                // The indexes follow the insert command's column order: 0 GUID, 1 Created, 2
                // Modified, and so on through 9 RowCount.
                cmd.Parameters[0].Value = sGuid;
                cmd.Parameters[1].Value = dtNow;
                cmd.Parameters[2].Value = dtNow;
                cmd.Parameters[3].Value = sSource;
                cmd.Parameters[4].Value = sMessage;
                cmd.Parameters[5].Value = sPayload;
                cmd.Parameters[6].Value = sLevel;
                cmd.Parameters[7].Value = oUid;
                cmd.Parameters[8].Value = oEs;
                cmd.Parameters[9].Value = oRc;
                bool bOpened = false;
                // Opens the connection only when it is not already open. bOpened lets the finally
                // block close only a connection that this call opened, so a connection that was
                // already open stays open.
                if (cmd.Connection.State != ConnectionState.Open)
                {
                    cmd.Connection.Open();
                    bOpened = true;
                }
                try
                {
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    if (bOpened) { cmd.Connection.Close(); }
                }
            }
            catch { /* swallow any errors — debug log must never crash the request */ }
        }

        /// <summary>
        /// Maps a level name to its rank for the trace-level check. Matching is exact and
        /// case-sensitive, so "error", null or any other unknown name ranks 3 like Info and is the
        /// first to be filtered out.
        /// </summary>
        private static int LevelToInt(string sLevel)
        {
            switch (sLevel)
            {
                case "Error": return 1;
                case "Warning": return 2;
                default: return 3; // "Info" and anything unknown
            }
        }
    }
}
