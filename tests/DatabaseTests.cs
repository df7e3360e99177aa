using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using cysafen;
using Xunit;

namespace Tests
{
    // The database as the program opens, creates, fills, empties and replicates it (DatabaseConnection,
    // DatabaseUpgrader, BaseDataSet, the sample data, DatabaseReplicator) over the OleDb stand-in.
    // Tests that set FENMENEX_DB_DIR (here and in OleDbTests) run alone, after the others, so
    // no other test's database moves while they run.
    [CollectionDefinition("FENMENEX_DB_DIR", DisableParallelization = true)]
    public class DbDirCollection { }

    [Collection("FENMENEX_DB_DIR")]
    public class DatabaseTests : IDisposable, IClassFixture<DatabaseTests.AccessDatabase>
    {
        // An Access-path database made once for the class (the Access upgrade checks column by
        // column, which is slow): a new .accdb, its File DSN, connected and upgraded by Connect.
        public sealed class AccessDatabase : IDisposable
        {
            public readonly string Dir = Path.Combine(Path.GetTempPath(), "dbtests-access-" + Guid.NewGuid().ToString("N"));
            public readonly string sAccdb;
            public readonly DatabaseConnection Conn;

            public AccessDatabase()
            {
                Directory.CreateDirectory(Dir);
                GlobalVars Gv = new GlobalVars();
                Gv.UserLogin = new UserLogin(Gv);
                sAccdb = Path.Combine(Dir, "FenmeNex.accdb");
                File.WriteAllBytes(sAccdb, new byte[0]);
                string sDsn = Path.Combine(Dir, "FenmeNex MDB.dsn");
                Assert.True(new DatabaseConnection { GlobalVars = Gv }.CreateNewMsAccessFileDsn(sDsn, sAccdb));
                Conn = Connect(Gv, sDsn);
            }

            public void Dispose()
            {
                try { Directory.Delete(Dir, true); } catch (IOException) { }
            }
        }

        private readonly AccessDatabase Access;

        private readonly string Dir = Path.Combine(Path.GetTempPath(), "dbtests-" + Guid.NewGuid().ToString("N"));
        private readonly string sOldDbDir = Environment.GetEnvironmentVariable("FENMENEX_DB_DIR");

        public DatabaseTests(AccessDatabase Access)
        {
            this.Access = Access;
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("FENMENEX_DB_DIR", Path.Combine(Dir, "servers"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("FENMENEX_DB_DIR", sOldDbDir);
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }

        // FormSQLDatabase's steps for a new connection: the database is created if missing and
        // its File DSN written.
        private string CreateSqlDsn(GlobalVars Gv, string sDatabase)
        {
            string sDsn = Path.Combine(Dir, sDatabase + ".dsn");
            DatabaseConnection Setup = new DatabaseConnection { GlobalVars = Gv, sSQLConnectServer = "localhost", bSQLConnectWindowsAuth = true, sFileDsnPathname = sDsn };
            Assert.True(Setup.CheckCreateSqlDatabase(sDatabase, out string sError), sError);
            Setup.sSQLConnectDatabase = sDatabase;
            Setup.bFileDsnCredentials = true;
            Assert.True(Setup.CheckCreateSqlFileDsn());
            return sDsn;
        }

        // The start-up path (StScheduler's and FormDatabase's): read the File DSN, connect, and
        // upgrade the database as FormDatabaseUpgrader does when its version is behind.
        internal static DatabaseConnection Connect(GlobalVars Gv, string sDsn)
        {
            DatabaseConnection Conn = new DatabaseConnection { GlobalVars = Gv, UserLogin = Gv.UserLogin, dExeVersion = cysafen.Version.dVer, sFileDsnPathname = sDsn };
            Assert.True(Conn.LoadFileDsnConnectionValues(out string sResults), sResults);
            Assert.True(Conn.CheckConnection(out sResults), sResults);
            Gv.sSQLConnect = Conn.sSQLConnect;
            Gv.bMsAccess = Conn.IsMsAccess() && !Conn.IsSqlServer();
            if (Conn.CheckMustUpdateDatabaseVersion())
            {
                DatabaseUpgrader Upgrader = new DatabaseUpgrader(Gv) { DatabaseConnection = Conn };
                for (int i = 0; i < Upgrader.GetNumColumns(); i++)
                    Assert.True(Upgrader.ColumnExists(i, true, out string sError), sError);
                Upgrader.RunUpgradeScripts();
                Upgrader.UpdateDatabaseVersionNumber();
            }
            return Conn;
        }

        private static string AddClient(GlobalVars Gv, string sName)
        {
            ClientSet Client = new ClientSet(Gv);
            Client.CreateRecord();
            Client.SetValue("Company name", sName);
            Client.Update();
            return Client.GetGUID();
        }

        [Fact]
        public void NewSqlDatabaseFromFileDsnGetsAllTablesAndItsVersion()
        {
            GlobalVars Gv = new GlobalVars();
            Gv.UserLogin = new UserLogin(Gv);
            DatabaseConnection Conn = Connect(Gv, CreateSqlDsn(Gv, "FenmeNex"));

            Assert.True(File.Exists(Path.Combine(Dir, "servers", "localhost", "FenmeNex.sqlite")));
            Assert.Equal("SQL Server", Conn.GetDatabaseTypeAsString());
            Assert.False(Conn.CheckMustUpdateDatabaseVersion());
            Assert.Equal(cysafen.Version.dVer, Conn.dDbVersion);
            BaseDataSet Base = new BaseDataSet(Gv);
            Assert.True(Base.CheckDatabaseTableExists("SampleData", out string sExists));
            Assert.True(Base.CheckDatabaseTableExists("Tasks", out sExists));
        }

        // bc.exe asks the database for 23.05, the highest version any part of the code asks for.
        [Fact]
        public void UpgradedDatabasePassesTheHighestVersionCheck()
        {
            GlobalVars Gv = new GlobalVars();
            Gv.UserLogin = new UserLogin(Gv);
            Connect(Gv, CreateSqlDsn(Gv, "Versions"));

            string sMsg = "";
            Assert.Equal(23.05, new VersionSet(Gv).GetLatestVersion());
            Assert.True(new VersionSet(Gv).CheckLatestVersionGreaterThan(23.05, ref sMsg), sMsg);
        }

        [Fact]
        public void RecordsWrittenThroughTheSetsReadBackWithTheirTypes()
        {
            GlobalVars Gv = new GlobalVars();
            Gv.UserLogin = new UserLogin(Gv);
            Connect(Gv, CreateSqlDsn(Gv, "Records"));

            string sClientId = AddClient(Gv, "O'Neil Ltd");
            ProjectSet Project = new ProjectSet(Gv);
            Project.CreateRecord();
            Project.SetValue("Name", "Shed");
            Project.SetValue("ClientID", sClientId);
            Project.SetValue("MileageRate", "0.58");
            Project.Update();
            string sProjectId = Project.GetGUID();
            var TaskIds = new List<string>();
            foreach (string sName in new[] { "Walls", "Roof" })
            {
                ProjectTaskSet Task = new ProjectTaskSet(Gv);
                Task.CreateRecord();
                Task.SetValue("Name", sName);
                Task.SetValue("ProjectID", sProjectId);
                Task.Update();
                TaskIds.Add(Task.GetGUID());
            }
            TaskSet Log = new TaskSet(Gv);
            Log.CreateRecord();
            Log.SetValue("ProjectID", sProjectId);
            Log.SetValue("ProjectTaskID", TaskIds[1]);
            Log.SetValue("StartTime", new DateTime(2026, 12, 13, 9, 0, 0).ToString());
            Log.SetValue("EndTime", new DateTime(2026, 12, 13, 11, 30, 0).ToString());
            Log.SetValue("Duration", "9000");
            Log.SetValue("Billable", "1");
            Log.Update();

            ClientSet Clients = new ClientSet(Gv);
            Assert.Equal(sClientId, Clients.QueryByName("O'Neil Ltd"));
            ProjectTaskSet Tasks = new ProjectTaskSet(Gv);
            Assert.Equal(2, Tasks.QueryByIdsIn(TaskIds));
            Assert.Equal(2, Tasks.QueryRecordCount("ProjectID = '" + sProjectId + "'"));
            ProjectSet Projects = new ProjectSet(Gv);
            Assert.Equal(1, Projects.QuerySql("SELECT * FROM Projects WHERE ClientID = '" + sClientId + "'"));
            Assert.Equal(0.58m, Projects.Tables["Projects"].Rows[0]["MileageRate"]);
            TaskSet Logs = new TaskSet(Gv);
            Assert.Equal(1, Logs.QuerySql("SELECT * FROM Tasks WHERE StartTime >= '2026-12-13' AND ProjectTaskID = '" + TaskIds[1] + "'"));
            DataRow Row = Logs.Tables["Tasks"].Rows[0];
            Assert.Equal(new DateTime(2026, 12, 13, 11, 30, 0), Row["EndTime"]);
            Assert.Equal(9000, Row["Duration"]);
            Assert.Equal(true, Row["Billable"]);
            Assert.Equal(Log.GetValueAsDateTime("Created").Date, Logs.QueryMostRecentCreationDate("Tasks").Date);
        }

        // A copy of the class's Access database, opened through its own File DSN.
        private DatabaseConnection CopyOfAccessDatabase(GlobalVars Gv, string sName)
        {
            string sAccdb = Path.Combine(Dir, sName + ".accdb");
            File.Copy(Access.sAccdb, sAccdb);
            string sDsn = Path.Combine(Dir, sName + ".dsn");
            Assert.True(new DatabaseConnection { GlobalVars = Gv }.CreateNewMsAccessFileDsn(sDsn, sAccdb));
            return Connect(Gv, sDsn);
        }

        [Fact]
        public void AccessDsnCreatesAndReadsBack()
        {
            Assert.Equal("MS Access", Access.Conn.GetDatabaseTypeAsString());
            Assert.False(Access.Conn.CheckMustUpdateDatabaseVersion());
            GlobalVars Gv = new GlobalVars();
            Gv.UserLogin = new UserLogin(Gv);
            CopyOfAccessDatabase(Gv, "Copy");
            Assert.True(Gv.bMsAccess);
            string sClientId = AddClient(Gv, "Access Client");
            ClientSet Clients = new ClientSet(Gv);
            Assert.Equal(1, Clients.QueryById(sClientId));
            Assert.Equal("Access Client", Clients.GetValue("Company name"));
            Assert.IsType<DateTime>(Clients.Tables["Clients"].Rows[0]["Created"]);
        }

        [Fact]
        public void FileDsnWithoutServerNameIsRefused()
        {
            string sDsn = Path.Combine(Dir, "NoServer.dsn");
            IniFile Ini = new IniFile(sDsn);
            Ini.Write("SERVER", "", "ODBC");
            Ini.Write("DATABASE", "FenmeNex", "ODBC");
            GlobalVars Gv = new GlobalVars();
            DatabaseConnection Conn = new DatabaseConnection { GlobalVars = Gv, sFileDsnPathname = sDsn };
            Assert.False(Conn.LoadFileDsnConnectionValues(out string sResults));
            Assert.Equal("Cannot determine database type from File DSN", sResults);
            Assert.False(Conn.CheckConnection(out sResults));
            Assert.Equal("CheckConnection: Connection failed!", sResults);
            Assert.False(Conn.bConnectionSuccess);
        }

        // The start's registry lookup (LoadSettingsFromReg) keeps a stored File DSN that exists
        // when no DSN named after the stored data source is found; the registry is put back after.
        [Fact]
        public void StoredFileDsnStaysWhenNoneIsNamedAfterTheDataSource()
        {
            const string sKey = @"SOFTWARE\Renvotix\FenmeNex\Database";
            string[] Names = { "File DSN Credentials", "File DSN Path", "DataSource" };
            string[] Saved = Array.ConvertAll(Names, n => Globals.GetRegKey(sKey, n) ?? "");
            string sDsn = Path.Combine(Dir, "FenmeNex SQL.dsn");
            File.WriteAllText(sDsn, "[ODBC]\r\nDRIVER=SQL Server\r\nSERVER=localhost\r\nDATABASE=FenmeNex\r\n");
            try
            {
                Globals.SetRegKey(sKey, "File DSN Credentials", "1");
                Globals.SetRegKey(sKey, "File DSN Path", sDsn);
                Globals.SetRegKey(sKey, "DataSource", "Branch Office");
                DatabaseConnection Conn = new DatabaseConnection { GlobalVars = new GlobalVars() };
                Conn.LoadSettingsFromReg();
                Assert.Equal(sDsn, Conn.sFileDsnPathname);
            }
            finally
            {
                for (int i = 0; i < Names.Length; i++) Globals.SetRegKey(sKey, Names[i], Saved[i]);
            }
        }

        [Fact]
        public void SampleDataInstallsExpiresAfterThirtyDaysAndIsWiped()
        {
            GlobalVars Gv = new GlobalVars();
            Gv.UserLogin = new UserLogin(Gv);
            Connect(Gv, CreateSqlDsn(Gv, "Sample"));
            UserLogin Login = new UserLogin(Gv) { sUsername = "ann" };
            Assert.True(new UserSet(Gv).CheckUserLogin(ref Login, out string sError), sError);
            Gv.UserLogin = Login;

            SampleDataResult Result = new SampleDataBuilder(Gv).Install(new List<string>());
            Assert.True(Result.bSuccess, Result.sError);
            Assert.True(Result.nTimeLogs > 0 && Result.nProjectTasks > 0 && Result.nInvoices > 0);
            SampleDataWiper Wiper = new SampleDataWiper(Gv);
            Assert.Equal(Result.Total(), Wiper.Inspect().nSampleRows);
            Assert.Equal(SampleDataExpiryOutcome.Active, Wiper.CheckExpiry(out SampleDataState State, out SampleDataInspection Insp));
            Assert.Equal(30, State.DaysLeft());

            // thirty days on, the untouched sample goes by itself
            SampleDataSet Mark = new SampleDataSet(Gv);
            Assert.Equal(1, Mark.QueryById(SampleData.STATE_ID));
            Mark.SetValue(SampleDataSet.COL_EXPIRES, SampleData.FormatDateTime(DateTime.Now.AddMinutes(-1)));
            Mark.Update();
            Assert.Equal(SampleDataExpiryOutcome.AutoRemoved, Wiper.CheckExpiry(out State, out Insp));
            Assert.Equal(0, Wiper.Inspect().nSampleRows);
            Assert.False(SampleDataSet.ReadState(Gv).bExists);
        }

        [Fact]
        public void ReplicatorCopiesAnAccessDatabaseIntoASqlDatabase()
        {
            GlobalVars Gv = new GlobalVars();
            Gv.UserLogin = new UserLogin(Gv);
            DatabaseConnection Old = CopyOfAccessDatabase(Gv, "Old");
            string sClientId = AddClient(Gv, "Moved Client");

            string sSqlDsn = CreateSqlDsn(Gv, "New");
            DatabaseConnection Sql = Connect(Gv, sSqlDsn);

            DatabaseReplicator Replicator = new DatabaseReplicator(Gv) { Connection1 = Old, Connection2 = Sql, bOneWayReplication = true };
            Replicator.PrepareForReplication(out string sError);
            Assert.True(Replicator.bReadyToReplicate, sError);
            Assert.Contains("Clients", Replicator.ReplicationTables);
            string sErrors = "";
            for (int n = 0; n < 100000 && !Replicator.IsReplicationEnded(); n++)
            {
                Replicator.ProcessRecord(out string sResults, out string sStepErrors, out string sUpdates, out int nPercent);
                sErrors += sStepErrors;
            }
            Assert.Equal("", sErrors);

            Gv.sSQLConnect = Sql.sSQLConnect;
            Gv.bMsAccess = false;
            ClientSet Clients = new ClientSet(Gv);
            Assert.Equal(1, Clients.QueryById(sClientId));
            Assert.Equal("Moved Client", Clients.GetValue("Company name"));
        }
    }
}
