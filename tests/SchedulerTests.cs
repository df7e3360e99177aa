using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Reflection;
using cysafen;
using StScheduler;
using Xunit;

namespace Tests
{
    // The scheduler service (StScheduler) on small databases of the OleDb stand-in, kept in a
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

        // A database whose first login made the admin "ann" (its id in sUserId).
        private GlobalVars NewDatabaseWithAnn(out string sUserId)
        {
            GlobalVars gv = NewDatabase("Sched");
            UserLogin Login = new UserLogin(gv) { sUsername = "ann" };
            string sError;
            Assert.True(new UserSet(gv).CheckUserLogin(ref Login, out sError), sError);
            sUserId = Login.sUserId;
            return gv;
        }

        // A scheduler on the database with GlobalVars of its own, as each worker thread gets them,
        // logged in as JobScheduler.Run logs in before it adds its jobs.
        private JobScheduler LoggedInScheduler(GlobalVars gv)
        {
            GlobalVars Own = new GlobalVars { sSQLConnect = gv.sSQLConnect, sSQLConnectServer = sServer, sSQLConnectDatabase = gv.sSQLConnectDatabase, sHistorySource = "Sch" };
            Own.UserLogin = new UserLogin(Own);
            JobScheduler Scheduler = NewJobScheduler(Own);
            typeof(JobScheduler).GetMethod("LoginToStDatabaseAsAdmin", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Scheduler, null);
            return Scheduler;
        }

        // One job started as the scheduler's loop starts it; returns the day's log.
        private static string RunJob(JobScheduler Scheduler, string sName, string sFunction)
        {
            new ScheduledJob(Scheduler, sName, sFunction, JobScheduler.SCHEDULE_PERIOD.HOUR).Start();
            return File.ReadAllText(Scheduler.GetLogsFilePathname(DateTime.Now.Date));
        }

        // The end of an INSERT of nValues values and a schedule that is active weekly on every day
        // (DaysMap bits 1..7).
        private static string Due(int nValues)
        {
            return "[Active], [Frequency], [DaysMap], [DayType]) VALUES (" + string.Join(", ", new string('?', nValues).ToCharArray()) + ", 1, 1, 254, 0)";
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
        public void WeeklyJobAtAnExactTimeIsDueAWeekAfterItsRun()
        {
            ScheduledJob Job = new ScheduledJob(new JobScheduler(), "Delete Old Logs", "RunTaskDeleteOldLogs", JobScheduler.SCHEDULE_PERIOD.WEEK);
            Job.RunExactlyAt = DateTime.Today.AddDays(-1).AddHours(8);   // yesterday's weekday at 08:00
            Job.LastRun = Job.RunExactlyAt.AddSeconds(30);
            Job.SetupRunNext();
            Assert.Equal(DateTime.Today.AddDays(6).AddHours(8), Job.RunNext);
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

        [Fact]
        public void KillTimersJobStopsATimerLeftRunningSinceYesterdayAtTheKillTime()
        {
            GlobalVars gv = NewDatabaseWithAnn(out string sUserId);
            Exec(gv.sSQLConnect, "UPDATE Users SET KillTimer = ? WHERE GUID = ?", 2, sUserId); // 00:00:02
            DateTime Start = DateTime.Today.AddDays(-1).AddHours(9);
            Exec(gv.sSQLConnect, "INSERT INTO Tasks (GUID, Created, Modified, StartTime, Duration, UserID) VALUES (?, ?, ?, ?, ?, ?)", "T1", Start, Start, Start, 0, sUserId);

            JobScheduler Scheduler = LoggedInScheduler(gv);
            string sLog = RunJob(Scheduler, "Kill Timers", "RunTaskKillTimers");

            Assert.Equal(DateTime.Today.AddSeconds(2), Convert.ToDateTime(Scalar(gv.sSQLConnect, "SELECT EndTime FROM Tasks WHERE GUID = 'T1'")));
            Assert.Equal(4L, Convert.ToInt64(Scalar(gv.sSQLConnect, "SELECT StopType FROM Tasks WHERE GUID = 'T1'")));
            Assert.Contains("Kill timers: Killed timer for ann", sLog);
        }

        [Fact]
        public void RestartTimersJobRestartsAKilledTimerAtTheRestartTime()
        {
            GlobalVars gv = NewDatabaseWithAnn(out string sUserId);
            Exec(gv.sSQLConnect, "UPDATE Users SET RsrtTimer = ? WHERE GUID = ?", 3, sUserId); // 00:00:03
            DateTime Start = DateTime.Today;
            Exec(gv.sSQLConnect, "INSERT INTO Tasks (GUID, Created, Modified, StartTime, EndTime, Duration, StopType, UserID, [Desc]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)",
                "T1", Start, Start, Start, Start.AddSeconds(2), 2, 4, sUserId, "night shift");

            JobScheduler Scheduler = LoggedInScheduler(gv);
            string sLog = RunJob(Scheduler, "Restart Timers", "RunTaskRestartTimers");

            Assert.Equal(DateTime.Today.AddSeconds(3), Convert.ToDateTime(Scalar(gv.sSQLConnect, "SELECT StartTime FROM Tasks WHERE GUID <> 'T1' AND EndTime IS NULL")));
            Assert.Contains("Restart timers: Restarted timer for ann", sLog);
        }

        [Fact]
        public void DailyNotificationsJobQueuesTheUnsubmittedTimesheetReminder()
        {
            GlobalVars gv = NewDatabaseWithAnn(out string sUserId);
            // ann asks for notification 1 (timesheet not submitted) and has not submitted last week's
            Exec(gv.sSQLConnect, "UPDATE Users SET Emails = ?, Email = ? WHERE GUID = ?", "1", "ann@example.com", sUserId);

            JobScheduler Scheduler = LoggedInScheduler(gv);
            RunJob(Scheduler, "Email Notifications", "RunTaskDailyEmailNotifications");

            Assert.Equal(EmailNotifications.EMAIL_SUBJECT_NOTSUB, Scalar(gv.sSQLConnect, "SELECT EmailSubject FROM EmailOutbox WHERE EmailTo = 'ann@example.com'"));
            // a second run in the same week queues nothing more
            RunJob(Scheduler, "Email Notifications", "RunTaskDailyEmailNotifications");
            Assert.Equal(1L, Convert.ToInt64(Scalar(gv.sSQLConnect, "SELECT COUNT(*) FROM EmailOutbox")));
        }

        [Fact]
        public void ScheduledExportsJobWritesTheDueExportOnceAndLogsIt()
        {
            GlobalVars gv = NewDatabaseWithAnn(out string sUserId);
            string sDir = OleDbConnection.GetServerFolder(sServer);
            Exec(gv.sSQLConnect, "INSERT INTO Tasks (GUID, Created, Modified, StartTime, EndTime, Duration, [Desc], UserID) VALUES (?, ?, ?, ?, ?, ?, ?, ?)",
                "T1", DateTime.Now, DateTime.Now, DateTime.Today, DateTime.Today.AddHours(1), 3600, "alpha", sUserId);
            foreach (var Export in new[] { new { Id = "DUE", At = DateTime.Now }, new { Id = "LATER", At = DateTime.Now.AddHours(5) } })
                Exec(gv.sSQLConnect, "INSERT INTO ScheduledExports (GUID, Created, Modified, [Name], ExportPath, SqlTableSrc, ColumnLayout, ExportTime, " + Due(8),
                    Export.Id, DateTime.Now, DateTime.Now, "Export " + Export.Id, Path.Combine(sDir, Export.Id + ".csv"), "Tasks", "Tasks.[Desc],Actual_Property", Export.At);

            JobScheduler Scheduler = LoggedInScheduler(gv);
            string sLog = RunJob(Scheduler, "Scheduled Exports", "RunTaskScheduledExports");
            Assert.Contains("alpha", File.ReadAllText(Path.Combine(sDir, "DUE.csv")));
            Assert.False(File.Exists(Path.Combine(sDir, "LATER.csv")));
            Assert.Contains("Scheduled exports: File exported: Export DUE", sLog);
            Assert.DoesNotContain("Scheduled exports error", sLog);

            // already run for this time: the next pass leaves it alone
            File.Delete(Path.Combine(sDir, "DUE.csv"));
            RunJob(Scheduler, "Scheduled Exports", "RunTaskScheduledExports");
            Assert.False(File.Exists(Path.Combine(sDir, "DUE.csv")));
        }

        [Fact]
        public void ScheduledImportsJobImportsTheDueFile()
        {
            GlobalVars gv = NewDatabaseWithAnn(out string sUserId);
            string sCsv = Path.Combine(OleDbConnection.GetServerFolder(sServer), "clients.csv");
            File.WriteAllText(sCsv, "Company name,Description\r\nAcme,first\r\n");
            Exec(gv.sSQLConnect, "INSERT INTO ScheduledImports (GUID, Created, Modified, [Name], ImportPath, DataType, ImportTime, " + Due(7),
                "I1", DateTime.Now, DateTime.Now, "Clients in", sCsv, (int)ScheduledImportSet.iImportTypes.Clients, DateTime.Now);

            JobScheduler Scheduler = LoggedInScheduler(gv);
            string sLog = RunJob(Scheduler, "Scheduled Imports", "RunTaskScheduledImports");

            Assert.Equal("first", Scalar(gv.sSQLConnect, "SELECT Description FROM Clients WHERE [Company name] = 'Acme'"));
            Assert.Contains("Scheduled imports: Data imported: Clients in", sLog);
            Assert.DoesNotContain("Scheduled imports error", sLog);
        }

        [Fact]
        public void ScheduledReportsJobExportsTheDueReport()
        {
            GlobalVars gv = NewDatabaseWithAnn(out string sUserId);
            // cysafen loads rptdata.dll from its own folder (the test runner's shadow copy)
            string sBeside = Path.Combine(Globals.AssemblyDirectory(), "rptdata.dll");
            if (!File.Exists(sBeside))
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rptdata.dll"), sBeside);
            string sReport = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Reports", "Time logs", "List, by employee.rpx");
            string sOut = Path.Combine(OleDbConnection.GetServerFolder(sServer), "report.txt");
            Exec(gv.sSQLConnect, "INSERT INTO ReportSchedules (GUID, Created, Modified, [Name], ReportPath, ExportPath, ReportTime, " + Due(7),
                "R1", DateTime.Now, DateTime.Now, "Weekly logs", sReport, sOut, DateTime.Now);

            JobScheduler Scheduler = LoggedInScheduler(gv);
            string sLog = RunJob(Scheduler, "Scheduled Reports", "RunTaskScheduledReports");

            Assert.True(File.Exists(sOut), sLog);
            Assert.Contains("Scheduled reports: Report exported:", sLog);
        }

        [Fact]
        public void ScheduledReportWithOnlyAnEmailAddressIsMailed()
        {
            GlobalVars gv = NewDatabaseWithAnn(out string sUserId);
            string sBeside = Path.Combine(Globals.AssemblyDirectory(), "rptdata.dll");
            if (!File.Exists(sBeside))
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rptdata.dll"), sBeside);
            string sReport = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Reports", "Time logs", "List, by employee.rpx");
            Exec(gv.sSQLConnect, "INSERT INTO ReportSchedules (GUID, Created, Modified, [Name], ReportPath, Email, ReportTime, " + Due(7),
                "R1", DateTime.Now, DateTime.Now, "Weekly logs", sReport, "bob@example.com", DateTime.Now);

            using (MailServer.LocalMailServer Server = LocalMail.Start())
            {
                LocalMail.PointAccountAt(gv, "localhost", Server);
                string sStatus, sError;
                ScheduledReportSet Schedule = new ScheduledReportSet(gv);
                Schedule.QueryById("R1");
                Assert.True(Schedule.RunReport(out sStatus, out sError), sError);
                Assert.Equal(new[] { "bob@example.com" }, Assert.Single(Server.Mailbox).To);
            }
        }

        [Fact]
        public void ScheduledScriptsJobRunsTheDueScriptAndSavesItsRun()
        {
            GlobalVars gv = NewDatabaseWithAnn(out string sUserId);
            Exec(gv.sSQLConnect, "INSERT INTO Clients (GUID, Created, Modified, [Company name], Description) VALUES (?, ?, ?, ?, ?)", "C1", DateTime.Now, DateTime.Now, "Acme", "open");
            Exec(gv.sSQLConnect, "INSERT INTO Scripts (GUID, Created, Modified, [Name], Active, ScriptType, Script) VALUES (?, ?, ?, ?, ?, ?, ?)",
                "S1", DateTime.Now, DateTime.Now, "Close clients", 1, (int)Globals.EScriptType.ScriptSQL, "UPDATE Clients SET Description = 'closed'");
            Exec(gv.sSQLConnect, "INSERT INTO ScheduledScripts (GUID, Created, Modified, [Name], ScriptID, SavePath, RunTime, " + Due(7),
                "SS1", DateTime.Now, DateTime.Now, "Nightly close", "S1", Path.Combine(OleDbConnection.GetServerFolder(sServer), "script.txt"), DateTime.Now);

            JobScheduler Scheduler = LoggedInScheduler(gv);
            string sLog = RunJob(Scheduler, "Scheduled Scripts", "RunTaskScheduledScripts");

            Assert.Equal("closed", Scalar(gv.sSQLConnect, "SELECT Description FROM Clients WHERE GUID = 'C1'"));
            Assert.False(Scalar(gv.sSQLConnect, "SELECT LastRun FROM ScheduledScripts WHERE GUID = 'SS1'") is DBNull);
            Assert.Contains("Scheduled scripts: Script: Close clients", sLog);
        }

        // "Run script now" and the sequences take RunScript's result: a script that fails is a failed run.
        [Fact]
        public void ScheduledScriptThatFailsIsAFailedRunWithItsError()
        {
            GlobalVars gv = NewDatabaseWithAnn(out string sUserId);
            Exec(gv.sSQLConnect, "INSERT INTO Scripts (GUID, Created, Modified, [Name], Active, ScriptType, Script) VALUES (?, ?, ?, ?, ?, ?, ?)",
                "S1", DateTime.Now, DateTime.Now, "Count", 1, (int)Globals.EScriptType.ScriptSQL, "SELECT COUNT(*) AS RETURN_VALUE FROM NoSuchTable");
            Exec(gv.sSQLConnect, "INSERT INTO ScheduledScripts (GUID, Created, Modified, [Name], ScriptID, SavePath, RunTime, " + Due(7),
                "SS1", DateTime.Now, DateTime.Now, "Nightly count", "S1", Path.Combine(OleDbConnection.GetServerFolder(sServer), "count.txt"), DateTime.Now);
            ScheduledScriptSet Schedule = new ScheduledScriptSet(gv);
            Assert.Equal(1, Schedule.QueryById("SS1"));

            Assert.False(Schedule.RunScript(out string sStatus, out string sError));
            Assert.Contains("NoSuchTable", sError);
        }

        [Fact]
        public void TimeOffAccrualsJobAddsTheDueHoursUnderTheSchedulersAdminLogin()
        {
            GlobalVars gv = NewDatabaseWithAnn(out string sUserId);
            TimeOffReasonSet Reason = new TimeOffReasonSet(gv);
            string sReasonId = Reason.CreateRecord();
            Reason.SetValue("Name", "Vacation");
            Reason.Update();
            // 2 hours each week, last accrued two weeks ago with 10 hours available
            TimeOffPolicySet Policy = new TimeOffPolicySet(gv);
            Policy.CreateRecord();
            Policy.SetValue("UserID", sUserId);
            Policy.SetValue("ReasonID", sReasonId);
            Policy.SetEarnPeriod("2");
            Policy.SetEarnHours(2);
            Policy.SetAvailableHoursNoUpdate(10);
            Policy.SetLastUpdate(DateTime.Today.AddDays(-14).AddHours(8));
            Policy.Update();

            JobScheduler Scheduler = LoggedInScheduler(gv);
            string sLog = RunJob(Scheduler, "Time Off Accruals", "RunTaskTimeOffAccruals");

            Assert.Contains("Time Off Updated: ann Vacation Available Old: 10.000, New: 14.000", sLog);
        }

        [Fact]
        public void DeleteOldLogsJobRemovesDayLogsFromThirtyDaysBack()
        {
            JobScheduler Scheduler = NewJobScheduler(NewDatabase("Sched"));
            string sOld = Scheduler.GetLogsFilePathname(DateTime.Today.AddDays(-35));
            string sRecent = Scheduler.GetLogsFilePathname(DateTime.Today.AddDays(-10));
            File.WriteAllText(sOld, "old");
            File.WriteAllText(sRecent, "recent");

            RunJob(Scheduler, "Delete Old Logs", "RunTaskDeleteOldLogs");

            Assert.False(File.Exists(sOld));
            Assert.True(File.Exists(sRecent));
        }
    }
}
