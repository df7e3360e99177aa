using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using cysafen;
using StScheduler;
using Xunit;

namespace Tests
{
    // The scheduler service (011_StScheduler) on small databases of the OleDb stand-in, kept in a
    // server folder of their own that is removed afterwards.
    public class SchedulerTests : IDisposable
    {
        private readonly string sServer = "schedtests-" + Guid.NewGuid().ToString("N");
        private readonly List<string> LogDirs = new List<string>();

        public void Dispose()
        {
            foreach (string sDir in LogDirs)
                try { Directory.Delete(sDir, true); } catch (IOException) { }
            try { Directory.Delete(OleDbConnection.GetServerFolder(sServer), true); } catch (IOException) { }
        }

        private string Connect(string sDatabase)
        {
            return "Provider=SQLOLEDB;Data Source=" + sServer + ";Initial Catalog=" + sDatabase + ";Integrated Security=SSPI;";
        }

        private static int Exec(string sConnect, string sSql, params object[] Values)
        {
            using (OleDbConnection Cn = new OleDbConnection(sConnect))
            using (OleDbCommand Cmd = new OleDbCommand(sSql, Cn))
            {
                foreach (object v in Values) Cmd.Parameters.AddWithValue("p", v);
                Cn.Open();
                return Cmd.ExecuteNonQuery();
            }
        }

        private static object Scalar(string sConnect, string sSql)
        {
            using (OleDbConnection Cn = new OleDbConnection(sConnect))
            using (OleDbCommand Cmd = new OleDbCommand(sSql, Cn))
            {
                Cn.Open();
                return Cmd.ExecuteScalar();
            }
        }

        // A database with the program's tables, as DatabaseUpgrader creates them.
        private GlobalVars NewDatabase(string sDatabase)
        {
            GlobalVars gv = new GlobalVars();
            gv.sSQLConnect = Connect(sDatabase);
            gv.sSQLConnectServer = sServer;
            gv.sSQLConnectDatabase = sDatabase;
            gv.sHistorySource = "Sch";
            gv.UserLogin = new UserLogin(gv);
            DatabaseUpgrader Upgrader = new DatabaseUpgrader(gv);
            string sError;
            for (int i = 0; i < Upgrader.GetNumColumns(); i++)
                Upgrader.ColumnExists(i, true, out sError);
            return gv;
        }

        private JobScheduler NewJobScheduler(GlobalVars gv)
        {
            JobScheduler Scheduler = new JobScheduler();
            Scheduler.GlobalVars = gv;
            Scheduler.sDatabaseName = sServer;
            LogDirs.Add(Scheduler.GetLogsDirectoryPathname());
            return Scheduler;
        }

        [Fact]
        public void EmailOutboxJobRecordsTheFailedAttemptWithoutAnEmailAccount()
        {
            GlobalVars gv = NewDatabase("Sched");
            Exec(gv.sSQLConnect, "INSERT INTO EmailOutbox ([GUID], [EmailFrom], [EmailTo], [EmailSubject], [EmailBody], [SendAttempts]) VALUES (?, ?, ?, ?, ?, ?)",
                "E1", "ann@example.com", "bob@example.com", "Timesheet", "Please submit", 0);

            ScheduledJob Job = new ScheduledJob(NewJobScheduler(gv), "Email Outbox", "RunTaskOutboxEmailNotifications", JobScheduler.SCHEDULE_PERIOD.MINUTE2);
            Assert.True(Job.ShouldRunNow());
            Job.Start();

            // no email account: the send fails, is counted and stamped, and is not marked sent
            Assert.Equal(1L, Convert.ToInt64(Scalar(gv.sSQLConnect, "SELECT SendAttempts FROM EmailOutbox WHERE GUID = 'E1'")));
            Assert.Equal(0L, Convert.ToInt64(Scalar(gv.sSQLConnect, "SELECT EmailSuccess FROM EmailOutbox WHERE GUID = 'E1'")));
            Assert.False(Scalar(gv.sSQLConnect, "SELECT EmailTime FROM EmailOutbox WHERE GUID = 'E1'") is DBNull);
            Assert.False(Job.bInProgress);
        }

        [Fact]
        public void JobNotYetDueIsNotRun()
        {
            ScheduledJob Job = new ScheduledJob(new JobScheduler(), "Kill Timers", "RunTaskKillTimers", JobScheduler.SCHEDULE_PERIOD.MINUTE5);
            Job.LastRun = DateTime.Now.AddMinutes(-4);
            Assert.False(Job.ShouldRunNow());
            Job.LastRun = DateTime.Now.AddMinutes(-6);
            Assert.True(Job.ShouldRunNow());
            Job.bInProgress = true;
            Assert.False(Job.ShouldRunNow());
        }

        [Fact]
        public void CustomerCatalogueListsActiveCustomersAndRefusesUnverifiedLicence()
        {
            GlobalVars gv = new GlobalVars();
            gv.UserLogin = new UserLogin(gv);
            StCustomersDatabase Catalogue = new StCustomersDatabase(gv);
            Catalogue.DatabaseConnection.sSQLConnectServer = sServer;
            Catalogue.DatabaseConnection.sSQLConnectDatabase = "Customers";
            Catalogue.DatabaseConnection.BuildConnectString();
            string sConnect = Catalogue.DatabaseConnection.sSQLConnect;
            Exec(sConnect, "CREATE TABLE StCustomers ([CustomerID] nvarchar(50), [DatabaseName] nvarchar(255), [Active] bit)");
            Exec(sConnect, "INSERT INTO StCustomers ([CustomerID], [DatabaseName], [Active]) VALUES (?, ?, ?)", "C1", "CustA", true);
            Exec(sConnect, "INSERT INTO StCustomers ([CustomerID], [DatabaseName], [Active]) VALUES (?, ?, ?)", "C2", "CustB", false);

            Assert.Equal(new List<string> { "CustA" }, Catalogue.QueryActiveCustomerDatabases());

            DatabaseConnection CustomerConnection;
            string sError;
            Assert.False(Catalogue.CheckCustomerDatabaseFromServerDatabase("C2", out CustomerConnection, out sError));
            Assert.Null(CustomerConnection);
            Assert.Contains("not active", sError);
            Assert.True(Catalogue.CheckCustomerDatabaseFromServerDatabase("C1", out CustomerConnection, out sError));
            Assert.Equal("CustA", CustomerConnection.sSQLConnectDatabase);

            // CustA holds no licence that verifies: refused, nothing verified or valid
            CustomerLicenseVars LicenseVars = new CustomerLicenseVars();
            string sLicenseError = "";
            Assert.False(Catalogue.CheckCustomerLicenseFromServerDatabase("C1", ref LicenseVars, ref sLicenseError));
            Assert.False(LicenseVars.bLicenseVerified);
            Assert.False(LicenseVars.bLicenseValid);
            Assert.NotEqual("", sLicenseError);
        }
    }
}
