/*
 * Copies rows between two OLE DB databases, matching them by a GUID column and copying a row when
 * it is missing on the other side or has a newer Modified value there. PrepareForReplication must
 * run first to check both connections and build the table list. The caller then calls
 * ProcessRecord once per step until IsReplicationEnded returns true. The cursor fields
 * nCurrentDatabase, nCurrentTable and nCurrentRecord first walk every table of database 1 into
 * database 2 and then, unless bOneWayReplication is set, every table of database 2 into database
 * 1.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;
using System.DirectoryServices;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;

namespace cysafen {
    public class DatabaseReplicator {
        /// <summary>
        /// Format arguments {0} and {1} are the two connections' dDbVersion values, formatted with
        /// two decimals by CheckSameDatabaseVersions.
        /// </summary>
        public const string ERR_DIFFDBVERSIONS = "Replication cannot proceed. Both database versions must be the same.\r\n\r\nConsider upgrading FenmeNex to the latest version, then connect to each database.\r\n\r\nChoose File, Database within ST to connect to a database. When ST restarts, that database will be upgraded to the latest version. Perform this connection with both databases to ensure they are the same version. Replication cannot continue until both databases are the same version.\r\n\r\nDatabase 1 version: {0}\r\nDatabase 2 version: {1}";
        /// <summary>
        /// Format arguments {0} to {3} are the server and database names of connection 1 and then
        /// of connection 2.
        /// </summary>
        public const string ERR_SAMEDATABASES = "Replication cannot proceed. The database connections are the same.\r\n\r\nYou must have two different databases to replicate between. Change one of the database connections shown below.\r\n\r\nDatabase 1:\r\n{0}\r\n{1}\r\n\r\nDatabase 2:\r\n{2}\r\n{3}\n\n";
        public GlobalVars GlobalVars;
        /// <summary>
        /// Set true only at the end of PrepareForReplication, when every check passed and at least
        /// one table survived the probe query.
        /// </summary>
        public bool bReadyToReplicate;
        /// <summary>
        /// When set, only the database 1 to database 2 pass runs, because IsReplicationEnded
        /// reports the end as soon as the cursor flips to database 2.
        /// </summary>
        public bool bOneWayReplication;
        public bool bDatabasesConnectionsSame;
        /// <summary>
        /// Holds the rows of the current table as read from the source database; it is replaced
        /// with an empty set on every table change.
        /// </summary>
        public DataSet CurrentDataSet;
        public DataTable CurrentDataTable;
        /// <summary>
        /// Holds the target database's rows for one GUID, refilled for every processed record.
        /// </summary>
        public DataSet SecondDataSet;
        public DataTable SecondDataTable;
        public DatabaseConnection Connection1 = new DatabaseConnection();
        public DatabaseConnection Connection2 = new DatabaseConnection();
        public bool bIncludeDateTimeInResults = true;
        public bool bIncludeDatabaseInResults = true;
        /// <summary>
        /// Table names come from database 1 only, and the same names are queried on database 2
        /// during the reverse pass.
        /// </summary>
        public List<string> ReplicationTables = new List<string>();
        public string sCurrentTable = "";
        /// <summary>
        /// 1 means Connection1 is the source and Connection2 the target; 2 means the reverse.
        /// </summary>
        public int nCurrentDatabase = 1;
        /// <summary>
        /// Both start at -1, so the first ProcessRecord call sees no current record and moves to
        /// table 0 before any row is read.
        /// </summary>
        public int nCurrentTable = -1;
        public int nCurrentRecord = -1;
        /// <summary>
        /// Acts as a filter only when its year is above 2000, so the default value turns it off;
        /// for example 2000-12-31 reads every row, while 2001-01-01 reads only rows with a later
        /// Modified.
        /// </summary>
        public DateTime RecordsLaterThan = new DateTime(2000, 1, 1);

        public DatabaseReplicator(GlobalVars gv) {
            this.GlobalVars = gv;
        }

        /// <summary>
        /// Resets the cursor and then runs its checks in order, stopping at the first failure:
        /// connection success, distinct databases, matching versions, then the table list. sError
        /// carries the message of the check that stopped it.
        /// </summary>
        public void PrepareForReplication(out string sError) {
            sError = "";
            this.bReadyToReplicate = false;

            this.Connection1.GlobalVars = this.GlobalVars;
            this.Connection2.GlobalVars = this.GlobalVars;

            this.sCurrentTable = "";
            this.nCurrentDatabase = 1;
            this.nCurrentTable = -1;
            this.nCurrentRecord = -1;
            this.CurrentDataSet = new DataSet();
            this.CurrentDataTable = new DataTable();

            // If either connection failed, this returns with sError empty, so the caller has to
            // read the connections' own error state.
            if (this.Connection1.bConnectionSuccess == false ||
                this.Connection2.bConnectionSuccess == false) {
                return;
            }

            if (this.CheckSameDatabases(out sError)) {
                return;
            }

            if (!this.CheckSameDatabaseVersions(out sError)) {
                return;
            }

            // The shared MS Access flag is set from Connection1 here because table discovery and
            // probing both run against Connection1.
            SetMSAccessStatusFromConnection(Connection1);
            this.BuildTableList();

            this.RemoveNonReplicatedTables();
            if (this.ReplicationTables.Count > 0) {
                this.bReadyToReplicate = true;
            }
        }

        /// <summary>
        /// Copies the connection's MS Access status into the shared GlobalVars.bMsAccess. When the
        /// connection is null or has no connect string, the previous flag value is kept.
        /// </summary>
        private void SetMSAccessStatusFromConnection(DatabaseConnection DatabaseConnection) {
            if(DatabaseConnection == null) { return; }
            if(String.IsNullOrEmpty(DatabaseConnection.sSQLConnect)) { return; }
            this.GlobalVars.bMsAccess = DatabaseConnection.IsMsAccess();
        }

        /// <summary>
        /// Returns false, with bReadyToReplicate cleared and a formatted message, only when both
        /// versions are known and differ. A version of zero or below on either side counts as
        /// unknown and passes, so 0 against 3.5 is accepted.
        /// </summary>
        public bool CheckSameDatabaseVersions(out string sError) {
            sError = "";

            if (this.Connection1.dDbVersion > 0 &&
                this.Connection2.dDbVersion > 0 &&
                this.Connection1.dDbVersion != this.Connection2.dDbVersion) {
                this.bReadyToReplicate = false;
                sError = string.Format(
                    ERR_DIFFDBVERSIONS,
                    this.Connection1.dDbVersion.ToString("F2"),
                    this.Connection2.dDbVersion.ToString("F2"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when the two connections point to the same server and database, which is
        /// the failure case. It also records the result in bDatabasesConnectionsSame.
        /// </summary>
        public bool CheckSameDatabases(out string sError) {
            sError = "";

            // string.Compare without options is culture-sensitive and case-sensitive, so server
            // names differing only in case count as different, and two null values count as equal.
            bool bServerSame = string.Compare(this.Connection1.sSQLConnectServer, this.Connection2.sSQLConnectServer) == 0;
            bool bDatabaseSame = string.Compare(this.Connection1.sSQLConnectDatabase, this.Connection2.sSQLConnectDatabase) == 0;
            if (bServerSame && bDatabaseSame) {
                this.bReadyToReplicate = false;
                this.bDatabasesConnectionsSame = true;
                sError = string.Format(
                    ERR_SAMEDATABASES,
                    this.Connection1.sSQLConnectServer,
                    this.Connection1.sSQLConnectDatabase,
                    this.Connection2.sSQLConnectServer,
                    this.Connection2.sSQLConnectDatabase);
                return true;
            }

            this.bDatabasesConnectionsSame = false;
            return false;
        }

        /// <summary>
        /// Reads the schema of database 1 and keeps only entries whose TABLE_TYPE is exactly TABLE,
        /// which leaves out views and system tables. Any failure is stored on Connection1 as its
        /// error and clears its success flag.
        /// </summary>
        private void BuildTableList() {
            try {
                SetMSAccessStatusFromConnection(Connection1);
                OleDbConnection conn = new OleDbConnection(this.Connection1.sSQLConnect);
                conn.Open();
                DataTable schema = conn.GetSchema("Tables");
                conn.Close();

                this.ReplicationTables = new List<string>();
                foreach (DataRow row in schema.Rows) {
                    string tableName = (string)row["TABLE_NAME"];
                    if ((string)row["TABLE_TYPE"] == "TABLE") {
                        this.ReplicationTables.Add(tableName);
                    }
                }
            } catch (Exception ex) {
                this.Connection1.sConnectionError = ex.Message;
                this.Connection1.bConnectionSuccess = false;
            }
        }

        /// <summary>
        /// Removes every table whose probe query against database 1 throws, so only tables that
        /// accept a query naming GUID, Created and Modified remain.
        /// </summary>
        private void RemoveNonReplicatedTables() {
            // The loop runs backwards so that RemoveAt(i) only shifts entries that have already
            // been visited.
            for (int i = this.ReplicationTables.Count - 1; i >= 0; i--) {
                string sTable = this.ReplicationTables[i];
                try {
                    SetMSAccessStatusFromConnection(Connection1);
                    OleDbConnection conn = new OleDbConnection(this.Connection1.sSQLConnect);
                    OleDbDataAdapter oAdapter = new OleDbDataAdapter();
                    string sThirtyYearsAgo = Globals.BuildSQLQueryDateString(this.GlobalVars, new DateTime(1970, 1, 1), true);
                    // The Created condition limits the probe to rows before 1970, so it returns
                    // few or no rows. Only the success or failure of the query matters here.
                    OleDbCommand oOleSelect = new OleDbCommand("SELECT GUID, Created, Modified FROM [" + sTable + "] WHERE Created < " + sThirtyYearsAgo, conn);
                    oAdapter.SelectCommand = oOleSelect;
                    // Probe rows land in CurrentDataSet; SetupNextTable replaces that set before
                    // any real table is read.
                    oAdapter.Fill(this.CurrentDataSet, sTable);
                } catch (Exception ex1) {
                    string msg = ex1.Message;
                    this.ReplicationTables.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Returns the local short date and long time, with an optional trailing space, or an empty
        /// string when bIncludeDateTimeInResults is off.
        /// </summary>
        private string GetTimeStampAsString(bool bAddSpaceAtEnd) {
            if (!bIncludeDateTimeInResults) {
                return "";
            }
            DateTime dtNow = DateTime.Now;
            string sDateTime = dtNow.ToShortDateString() + " " + dtNow.ToLongTimeString() + (bAddSpaceAtEnd ? " " : "");
            return sDateTime;
        }

        /// <summary>
        /// The number shown is the source database of the current pass, for example "Database: 2"
        /// while copying from Connection2 into Connection1.
        /// </summary>
        private string GetCurrentDatabaseAsString() {
            if (!bIncludeDatabaseInResults) {
                return "";
            }
            return "Database: " + nCurrentDatabase.ToString();
        }

        /// <summary>
        /// Moves to the next row and reports the end of the table once the index reaches
        /// Rows.Count. Example: with 3 rows and nCurrentRecord 2, the index becomes 3, which is
        /// reset to 0 with bEndOfTable true.
        /// </summary>
        private void SetupNextRecord(ref bool bEndOfTable, ref string sErrors) {
            try {
                bEndOfTable = false;
                nCurrentRecord = nCurrentRecord + 1;

                if (nCurrentRecord >= this.CurrentDataTable.Rows.Count) {
                    nCurrentRecord = 0;
                    bEndOfTable = true;
                }
            } catch (Exception ex) {
                sErrors = sErrors + ex.Message;
            }
        }

        /// <summary>
        /// Moves to the next table and wraps past the last one, flipping the source database.
        /// Example: with 3 tables and nCurrentTable 2, the index becomes 3, wraps to 0, and
        /// nCurrentDatabase goes from 1 to 2.
        /// </summary>
        private void SetupNextTable(ref bool bEndOfTables, ref string sErrors) {
            try {
                bEndOfTables = false;
                this.nCurrentTable = this.nCurrentTable + 1;

                if (this.nCurrentTable >= this.ReplicationTables.Count) {
                    bEndOfTables = true;
                    this.nCurrentTable = 0;
                    this.nCurrentDatabase = this.nCurrentDatabase == 1 ? 2 : 1;
                }

                // Fresh, empty containers make the next QueryCurrentTable fill start clean. Until
                // that fill, CurrentDataTable has zero rows.
                this.sCurrentTable = this.ReplicationTables[this.nCurrentTable];
                this.CurrentDataSet = new DataSet();
                this.CurrentDataTable = new DataTable();
            } catch (Exception ex) {
                sErrors = sErrors + ex.Message;
            }
        }

        /// <summary>
        /// Advances the cursor by one record, and on to the next table when the current table is
        /// exhausted. An empty table list only adds an error and leaves the cursor as it was.
        /// </summary>
        private void SetupNextQueryVars(ref string sErrors) {
            if (this.ReplicationTables == null || this.ReplicationTables.Count == 0) {
                sErrors = sErrors + "No tables are available for replication";
                return;
            }

            bool bEndOfTable = false;
            this.SetupNextRecord(ref bEndOfTable, ref sErrors);

            bool bEndOfTables = false;
            if (bEndOfTable) {
                this.SetupNextTable(ref bEndOfTables, ref sErrors);
            }
        }

        /// <summary>
        /// Loads all rows of sCurrentTable from the current source database into CurrentDataSet. It
        /// returns false with a timestamped error if the query fails.
        /// </summary>
        private bool QueryCurrentTable(ref string sErrors) {
            try {
                string sqlWhere = "";

                SetMSAccessStatusFromConnection(nCurrentDatabase == 1 ? this.Connection1 : this.Connection2);

                // The WHERE clause is built by appending pieces, and only the Modified filter
                // exists, so sqlWhere is either empty or one condition.
                if (this.RecordsLaterThan.Year > 2000) {
                    if (!string.IsNullOrEmpty(sqlWhere)) { sqlWhere = sqlWhere + " AND "; }
                    sqlWhere = sqlWhere + "Modified > " + Globals.BuildSQLQueryDateTimeString(this.GlobalVars, this.RecordsLaterThan, true); 
                }

                if (!string.IsNullOrEmpty(sqlWhere)) { sqlWhere = " WHERE " + sqlWhere; }
                OleDbConnection conn = new OleDbConnection(nCurrentDatabase == 1 ? this.Connection1.sSQLConnect : this.Connection2.sSQLConnect);
                OleDbDataAdapter oAdapter = new OleDbDataAdapter();
                OleDbCommand oOleSelect = new OleDbCommand("SELECT * FROM [" + sCurrentTable + "]" + sqlWhere, conn);

                oAdapter.SelectCommand = oOleSelect;
                oAdapter.Fill(this.CurrentDataSet, this.sCurrentTable);
                if (this.CurrentDataSet.Tables != null && this.CurrentDataSet.Tables.Count > 0 && this.CurrentDataSet.Tables[this.sCurrentTable] != null) {
                    CurrentDataTable = this.CurrentDataSet.Tables[this.sCurrentTable];
                }

                // This starts ProcessRecord at the first row. If the fill fails, CurrentDataTable
                // stays empty with zero rows, so the next call moves on to the following table.
                this.nCurrentRecord = 0;
                int nRecordsInTable = this.CurrentDataTable.Rows.Count;
                return true;
            } catch (Exception ex) {
                sErrors = sErrors + GetTimeStampAsString(true) + sCurrentTable + " " + nCurrentDatabase.ToString() + " " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Counts finished tables over the whole run. Example: 5 tables, two-way, on database 2 at
        /// table 3 gives (3 + 5) * 100 / 10 = 80.
        /// </summary>
        private int GetPercentComplete() {
            if (IsReplicationEnded()) {
                return 100;
            }
            if (nCurrentTable < 0 || ReplicationTables == null || ReplicationTables.Count <= 0) {
                return 0;
            }

            int nTotalTables = ReplicationTables.Count * 2;
            if (bOneWayReplication) { nTotalTables = ReplicationTables.Count; }

            // nCurrentTable is the table being worked on, so it equals the number of tables
            // finished in the current pass.
            int nCompletedTables = nCurrentTable;
            if (nCurrentDatabase == 2 && bOneWayReplication == false) {
                nCompletedTables = nCompletedTables + ReplicationTables.Count;
            }

            int nPercentComplete = (nCompletedTables * 100) / nTotalTables;
            nPercentComplete = Math.Max(0, nPercentComplete);
            nPercentComplete = Math.Min(100, nPercentComplete);
            return nPercentComplete;
        }

        /// <summary>
        /// One-way runs end as soon as the cursor reaches database 2. Two-way runs end only in
        /// database 2 on the last table with the record index at or past the row count.
        /// </summary>
        public bool IsReplicationEnded() {
            if(bOneWayReplication && nCurrentDatabase == 2) {
                return true;
            }

            bool bSecondDatabaseCurrent = nCurrentDatabase == 2;
            bool bLastTableCurrent = nCurrentTable >= (this.ReplicationTables.Count - 1);
            // With an empty current table Rows.Count is 0, so this is true at any position from 0.
            bool bLastRecordCurrent = nCurrentRecord >= this.CurrentDataTable.Rows.Count;
            return bSecondDatabaseCurrent && bLastTableCurrent && bLastRecordCurrent;
        }

        /// <summary>
        /// Performs one step per call and reports through the out parameters. A step either opens
        /// the next table, returning a "Begin table" line, or copies a single row into the opposite
        /// database. The percentage is computed before the cursor moves.
        /// </summary>
        public void ProcessRecord(out string sResults, out string sErrors, out string sUpdates, out int nPercentComplete) {
            sResults = "";
            sErrors = "";
            sUpdates = "";
            nPercentComplete = 0;

            try {
                nPercentComplete = GetPercentComplete();

                // On the first call nCurrentRecord is -1, so the cursor moves to table 0 of
                // database 1 and loads it. Later, an index equal to Rows.Count means the current
                // table is done.
                if(nCurrentRecord < 0 || nCurrentRecord >= CurrentDataTable.Rows.Count) {
                    this.SetupNextQueryVars(ref sErrors);
                    this.QueryCurrentTable(ref sErrors);
                    sResults = GetTimeStampAsString(true) + "Begin table: " + sCurrentTable + " " + this.GetCurrentDatabaseAsString();
                    return;
                }

                DataRow CurrentRow = this.CurrentDataTable.Rows[nCurrentRecord];
                string sGuid = CurrentRow["GUID"].ToString();

                // Rows without a GUID cannot be matched in the other database, so they are skipped
                // with a warning that is returned as both the result and the error.
                if (sGuid == null || sGuid.Length == 0) {
                    sErrors = GetTimeStampAsString(true) + "Warning: No GUID in record, " + sCurrentTable + " " + this.GetCurrentDatabaseAsString();
                    sResults = sErrors;
                    nCurrentRecord = nCurrentRecord + 1;
                    return;
                }
                
                QueryAndUpdateSecondDatabaseRecord(CurrentRow, sGuid, out sResults, out sErrors, ref sUpdates);
                nCurrentRecord = nCurrentRecord + 1;
            } catch (Exception ex) {
                sResults = GetTimeStampAsString(true) + ex.Message;
                sErrors = GetTimeStampAsString(true) + ex.Message;
            }
        }

        /// <summary>
        /// Builds "UPDATE [table] SET [c1] = ?, ... WHERE GUID = ?" from the target table's
        /// columns. OLE DB binds ? placeholders by position, so parameters are added in column
        /// order, with the GUID last.
        /// </summary>
        private OleDbCommand CreateUpdateCommand(DataTable CreateFromDataTable, string sTable, string sGuid, OleDbConnection Connection, OleDbDataAdapter DataAdapter) {
            string sUpdateSQL = "UPDATE [" + sTable + "] SET ";
            string sParams = "";

            foreach (DataColumn col in CreateFromDataTable.Columns) {
                if (sParams.Length > 0) { sParams = sParams + ", "; }
                sParams = sParams + "[" + col.ColumnName + "] = ?";
            }
            sUpdateSQL = sUpdateSQL + sParams + " WHERE GUID = ?";

            OleDbCommand oUpdateCommand;
            oUpdateCommand = new OleDbCommand(sUpdateSQL, Connection);
            foreach (DataColumn col in CreateFromDataTable.Columns) {
                OleDbType columnType = OleDbTypeMap.GetType(col.DataType);

                // Parameter size comes from row 0's value. Strings take their current length (for
                // example "Smith" gives 5), floating and DateTime values take 8, and everything
                // else takes 4. A DBTimeStamp column is forced to 8 whatever its value.
                int maxColLength = 4;
                object valueObject = CreateFromDataTable.Rows[0][col.ColumnName];
                if (valueObject is string) {
                    string valueString = ((string)valueObject);
                    maxColLength = valueString.Length;
                } else if (valueObject is decimal || valueObject is double || valueObject is System.Single || valueObject is float) {
                    maxColLength = 8;
                } else if (valueObject is DateTime) {
                    maxColLength = 8;
                }
                if(columnType == OleDbType.DBTimeStamp) {
                    maxColLength = 8;
                }

                // The last argument is the SourceColumn, so during DataAdapter.Update each
                // parameter takes its value from the same-named column of the row being saved.
                OleDbParameter oParam = new OleDbParameter(col.ColumnName, columnType, maxColLength, col.ColumnName);
                if (valueObject is decimal || valueObject is double || valueObject is System.Single || valueObject is float) {
                    oParam.Precision = 24;
                    oParam.Scale = 8;
                }
                oUpdateCommand.Parameters.Add(oParam);
            }
            // The WHERE value is fixed to the GUID being processed instead of being read from the
            // row.
            oUpdateCommand.Parameters.AddWithValue("WhereGUID", sGuid);

            DataAdapter.UpdateCommand = oUpdateCommand;
            return oUpdateCommand;
        }

        /// <summary>
        /// Builds "INSERT INTO [table] ([c1], ...) VALUES (?, ...)" with one positional parameter
        /// per column. Sizes and precision follow the same rules as CreateUpdateCommand.
        /// </summary>
        private OleDbCommand CreateInsertCommand(System.Data.DataTable CreateFromDataTable, string sTable, OleDbConnection Connection, OleDbDataAdapter DataAdapter) {
            string sInsertSQL = "INSERT INTO [" + sTable + "] ";
            string sCols = "";
            string sParams = "";

            foreach (DataColumn col in CreateFromDataTable.Columns) {
                if (sCols.Length > 0) { sCols = sCols + ", "; }
                sCols = sCols + "[" + col.ColumnName + "]";

                if (sParams.Length > 0) { sParams = sParams + ", "; }
                sParams = sParams + "?";
            }
            sInsertSQL = sInsertSQL + "(" + sCols + ") VALUES (" + sParams + ")";

            OleDbCommand oInsertCommand;
            oInsertCommand = new OleDbCommand(sInsertSQL, Connection);
            foreach (DataColumn col in CreateFromDataTable.Columns) {
                OleDbType columnType = OleDbTypeMap.GetType(col.DataType);

                int maxColLength = 4;
                object valueObject = CreateFromDataTable.Rows[0][col.ColumnName];
                if (valueObject is string) {
                    string valueString = ((string)valueObject);
                    maxColLength = valueString.Length;
                } else if (valueObject is decimal || valueObject is double || valueObject is System.Single || valueObject is float) {
                    maxColLength = 8;
                } else if (valueObject is DateTime) {
                    maxColLength = 8;
                }
                if (columnType == OleDbType.DBTimeStamp) {
                    maxColLength = 8;
                }

                OleDbParameter oParam = new OleDbParameter(col.ColumnName, columnType, maxColLength, col.ColumnName);
                if (valueObject is decimal || valueObject is double || valueObject is System.Single || valueObject is float) {
                    oParam.Precision = 24;
                    oParam.Scale = 8;
                }
                // Lets columns blanked to DBNull during the copy, such as dates before 1970, be
                // inserted as NULL.
                oParam.IsNullable = true;
                oInsertCommand.Parameters.Add(oParam);
            }

            DataAdapter.InsertCommand = oInsertCommand;
            return oInsertCommand;
        }

        /// <summary>
        /// Looks up the row with the same GUID in the opposite database, copies CurrentRow into it
        /// when the copy is warranted, and saves it through the adapter. It returns false with the
        /// error text appended to sResults on any failure.
        /// </summary>
        private bool QueryAndUpdateSecondDatabaseRecord(DataRow CurrentRow, string sGuid, out string sResults, out string sErrors, ref string sUpdates) {
            sResults = GetTimeStampAsString(true) + "Processing " + sCurrentTable + " GUID: " + sGuid + " " + this.GetCurrentDatabaseAsString();
            sErrors = "";
            sUpdates = "";

            string sExtraInfo = "";

            try {
                this.SecondDataSet = new DataSet();
                this.SecondDataTable = new DataTable();
                SetMSAccessStatusFromConnection(nCurrentDatabase == 1 ? Connection1 : Connection2);
                // The target is always the connection that is not the current source, whereas the
                // MS Access flag above was taken from the source connection.
                OleDbConnection conn = new OleDbConnection(nCurrentDatabase == 1 ? this.Connection2.sSQLConnect : this.Connection1.sSQLConnect);
                OleDbDataAdapter oAdapter = new OleDbDataAdapter();
                OleDbCommand oOleSelect = new OleDbCommand("SELECT * FROM [" + sCurrentTable + "] WHERE GUID = ?", conn);
                oOleSelect.Parameters.AddWithValue("GUID", sGuid);

                oAdapter.SelectCommand = oOleSelect;
                oAdapter.Fill(this.SecondDataSet, sCurrentTable);
                if (this.SecondDataSet.Tables != null && this.SecondDataSet.Tables.Count > 0 && this.SecondDataSet.Tables[this.sCurrentTable] != null) {
                    this.SecondDataTable = this.SecondDataSet.Tables[sCurrentTable];
                }

                bool bInsertRecord = false;

                // If no rows, add a new row for inserting
                if (this.SecondDataTable.Rows.Count == 0) {
                    this.SecondDataTable.Rows.Clear();
                    DataRow newRow = this.SecondDataTable.NewRow();
                    this.SecondDataTable.Rows.Add(newRow);
                    bInsertRecord = true;
                }
          
                // After the step above, row 0 is either the existing target row or the new blank
                // row to insert.
                DataRow Referred = this.SecondDataTable.Rows[0];
                bool bContinue1 = true;

                // The row is copied unless both Modified values pass Globals.IsValidDate and the
                // source's value is not later. Equal timestamps therefore give "no change".
                string sModified1 = CurrentRow["Modified"].ToString();
                string sModified2 = Referred["Modified"].ToString();
                bool valid1 = Globals.IsValidDate(sModified1);
                bool valid2 = Globals.IsValidDate(sModified2);

                if (valid1 && valid2) {
                    DateTime modified1 = Globals.StringToDateTime(sModified1);
                    DateTime modified2 = Globals.StringToDateTime(sModified2);
                    bContinue1 = (modified1 > modified2);
                }

                if (bContinue1) {
                    // Columns are matched by name from the source table, so a source column
                    // missing on the target throws, and the column name is reported through
                    // sExtraInfo.
                    foreach (DataColumn col in this.CurrentDataTable.Columns) {
                        sExtraInfo = "Copy database column: '" + col.ColumnName + "'";
                        object valueObject = CurrentRow[col.ColumnName];
                        if (valueObject == null) {
                            valueObject = System.DBNull.Value;
                        } else if (valueObject is System.DateTime) {
                            // DateTime values before 1970 are written as DBNull rather than
                            // copied.
                            if(((DateTime)valueObject).Year < 1970) {
                                valueObject = System.DBNull.Value;
                            }
                        }
                        Referred[col.ColumnName] = valueObject;
                        sExtraInfo = "";
                    }

                    // Both commands are attached, and DataAdapter.Update picks one by row state:
                    // the added row is inserted and a changed existing row is updated.
                    OleDbCommand oUpdateCommand = CreateUpdateCommand(this.SecondDataTable, this.sCurrentTable, sGuid, conn, oAdapter);
                    OleDbCommand oInsertCommand = CreateInsertCommand(this.SecondDataTable, this.sCurrentTable, conn, oAdapter);
                    sExtraInfo = bInsertRecord ? "While inserting record" : "While updating record";
                    oAdapter.Update(this.SecondDataSet, this.sCurrentTable);
                    sExtraInfo = "";

                    if (bInsertRecord) {
                        sUpdates = GetTimeStampAsString(true) + "Inserted " + sGuid + " into " + sCurrentTable + ", " + this.GetCurrentDatabaseAsString();
                    } else {
                        sUpdates = GetTimeStampAsString(true) + "Updated " + sGuid + " in " + sCurrentTable + ", " + this.GetCurrentDatabaseAsString();
                    }
                    sResults = sResults + (bInsertRecord ? "  (inserted)" : "  (updated)");
                } else {
                    sResults = sResults + "  (no change)";
                }
                return true;
            } catch (Exception ex) {
                // The error line names the table, GUID and source database, plus the step held in
                // sExtraInfo when the failure happened during a column copy or the save.
                sErrors = sErrors + GetTimeStampAsString(true) + sCurrentTable + ", GUID: " + sGuid + ", " + this.GetCurrentDatabaseAsString() + ", " + ex.Message;
                if (!string.IsNullOrEmpty(sExtraInfo)) {
                    sErrors = sErrors + " Extra info: " + sExtraInfo;
                }
                sResults = sResults + sErrors;
                return false;
            }
        }
    }
}
