using System;
using System.IO;
using cysafen;
using MailServer;
using Xunit;

namespace Tests
{
    // A database for one test: an SQLite file in a temp folder through the OleDb stand-in, its
    // tables made by the program's DatabaseUpgrader.
    internal sealed class TestDatabase : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "fenmenex-" + Guid.NewGuid().ToString("N"));
        public readonly GlobalVars Gv = new GlobalVars();

        public TestDatabase()
        {
            Directory.CreateDirectory(Dir);
            Gv.sSQLConnect = "Data Source=" + Path.Combine(Dir, "FenmeNex.sqlite");
            Gv.UserLogin = new UserLogin(Gv);
            DatabaseUpgrader Upgrader = new DatabaseUpgrader(Gv);
            for (int i = 0; i < Upgrader.GetNumColumns(); i++)
                Upgrader.ColumnExists(i, true, out string sError);
        }

        public void Dispose()
        {
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }


    // The mail server stand-in (stubs/Mail) with the "localhost" certificate that its setup-cert.sh
    // makes and puts in Mono's trust store; it takes mail after STARTTLS and the login ann / s3cret.
    internal static class LocalMail
    {
        public static LocalMailServer Start()
        {
            return new LocalMailServer(LocalMailServer.LoadCertificate(), "ann", "s3cret");
        }

        // The database's e-mail account (SMTP authentication, as a new account has) set to that server.
        public static void PointAccountAt(GlobalVars Gv, string sHost, LocalMailServer Server)
        {
            EmailAccountsSet Account = new EmailAccountsSet(Gv);
            Account.GetEmailAccount();
            Account.SetSmtp(sHost);
            Account.SetSmtpPort(Server.SmtpPort.ToString());
            Account.SetUsername("ann");
            Account.SetPassword(Globals.EncryptText(0, "s3cret"));
            Account.Update();
        }
    }

    public class PeopleTests
    {
        [Fact]
        public void UserLogsInWithStoredPasswordAndWrongPasswordIsRefused()
        {
            using (TestDatabase Db = new TestDatabase())
            {
                // The first login of an empty database creates that user (and its workgroup).
                UserLogin Login = new UserLogin(Db.Gv) { sUsername = "ann" };
                Assert.True(new UserSet(Db.Gv).CheckUserLogin(ref Login, out string sError), sError);
                UserSet Ann = new UserSet(Db.Gv);
                Ann.QueryByName("ann");
                Ann.SetPassword("s3cret");
                Ann.Update();

                Login = new UserLogin(Db.Gv) { sUsername = "ann", sPassword = "s3cret" };
                Assert.True(new UserSet(Db.Gv).CheckUserLogin(ref Login, out sError), sError);
                Assert.Equal(Ann.GetValue("GUID"), Login.sUserId);

                Login = new UserLogin(Db.Gv) { sUsername = "ann", sPassword = "wrong" };
                Assert.False(new UserSet(Db.Gv).CheckUserLogin(ref Login, out sError));
                Assert.Equal("Username or password is incorrect", sError);
            }
        }

        // A new user "ann" made by the first login of an empty database; returns its id.
        private static string FirstLogin(TestDatabase Db)
        {
            UserLogin Login = new UserLogin(Db.Gv) { sUsername = "ann" };
            Assert.True(new UserSet(Db.Gv).CheckUserLogin(ref Login, out string sError), sError);
            Db.Gv.UserLogin = Login;
            return Login.sUserId;
        }

        [Fact]
        public void TimeLogStartedAndStoppedIsTotalledAndLockedWeekRefusesEdit()
        {
            using (TestDatabase Db = new TestDatabase())
            {
                string sUserId = FirstLogin(Db);
                TaskSet Timelogs = new TaskSet(Db.Gv);
                string sTimelogId = "";
                Assert.True(Timelogs.StartTimerByValues(sUserId, "", "", "", "", ref sTimelogId, 0), "start");
                // the timer has run for an hour and a half
                TaskSet Running = new TaskSet(Db.Gv);
                Running.QueryById(sTimelogId);
                DateTime Started = DateTime.Now.AddMinutes(-90);
                Running.SetValue("StartTime", Started.ToString());
                Running.Update();
                string sStoppedId = "";
                Timelogs.StopTimerByUser(sUserId, false, false, ref sStoppedId);
                Assert.Equal(sTimelogId, sStoppedId);

                DateTime WeekStart = Started.Date.AddDays(-(int)Started.DayOfWeek);
                double dHours = new TaskSet(Db.Gv).QueryTotalByDbColumn("Tasks.Duration", WeekStart, WeekStart.AddDays(7), sUserId, "", "", "", "", "", "");
                Assert.InRange(dHours, 1.49, 1.51);

                // lock seven days from the day before the time log: an edit of it is refused
                DateTime LockStart = Started.Date.AddDays(-1);
                TimesheetLockDatesSet Locks = new TimesheetLockDatesSet(Db.Gv);
                Locks.CreateRecord();
                Locks.SetLockStartDate(LockStart);
                Locks.SetLockEndDate(LockStart.AddDays(7));
                Locks.Update();
                Assert.True(Locks.IsInLockedDateRange(Db.Gv.UserLogin, Started, Started, "", sUserId, out bool bCanSet, out Prompt LockPrompt));
                Assert.Contains("locked", LockPrompt.sPrompt);
                Assert.False(Locks.IsInLockedDateRange(Db.Gv.UserLogin, LockStart.AddDays(7), LockStart.AddDays(7), "", sUserId, out bCanSet, out LockPrompt));
                TaskSet Edit = new TaskSet(Db.Gv);
                Edit.QueryById(sTimelogId);
                Edit.CanSaveRecord(null, out string sError);
                Assert.Contains("The date range is locked", sError);
            }
        }

        [Fact]
        public void TimeLogUnderAnOlderLongerLockIsRefusedToAUserWithoutAdminRights()
        {
            using (TestDatabase Db = new TestDatabase())
            {
                string sUserId = FirstLogin(Db);
                // ann, made an ordinary user, logs in again
                UserSet Ann = new UserSet(Db.Gv);
                Ann.QueryById(sUserId);
                Ann.SetValue("Admin", "0");
                Ann.Update();
                FirstLogin(Db);
                TaskSet Timelog = new TaskSet(Db.Gv);
                string sTimelogId = Timelog.CreateRecord();
                Timelog.SetValue("UserID", sUserId);
                Timelog.SetValue("StartTime", DateTime.Today.AddDays(-20).AddHours(8).ToString());
                Timelog.SetValue("EndTime", DateTime.Today.AddDays(-20).AddHours(10).ToString());
                Timelog.SetValue("Duration", "7200");
                Timelog.Update();

                // a four-week lock from 30 days back covers the day; a later two-day lock ended before it
                foreach (int nStart in new[] { -30, -24 })
                {
                    TimesheetLockDatesSet Lock = new TimesheetLockDatesSet(Db.Gv);
                    Lock.CreateRecord();
                    Lock.SetLockStartDate(DateTime.Today.AddDays(nStart));
                    Lock.SetLockEndDate(DateTime.Today.AddDays(nStart == -30 ? -2 : -22));
                    Lock.Update();
                }

                TaskSet Edit = new TaskSet(Db.Gv);
                Edit.QueryById(sTimelogId);
                Assert.False(Edit.CanSaveRecord(null, out string sError));
                Assert.Contains("The date range is locked", sError);
            }
        }

        [Fact]
        public void TimeLogPastedOntoAnotherIsResetAndTheOtherKeepsItsDescription()
        {
            using (TestDatabase Db = new TestDatabase())
            {
                string sUserId = FirstLogin(Db);
                TaskSet Target = new TaskSet(Db.Gv);
                Target.CreateRecord();
                Target.SetValue("UserID", sUserId);
                Target.SetValue("Desc", "site visit");
                Target.Update();
                TaskSet Pasted = new TaskSet(Db.Gv);
                string sPastedId = Pasted.CreateRecord();
                Pasted.SetValue("UserID", sUserId);
                Pasted.SetValue("Desc", "invoiced work");
                Pasted.Update();

                var PastedIds = new System.Collections.Generic.List<string>();
                Target.Paste(Pasted, ref PastedIds);

                Assert.Equal("site visit", Target.GetValue("Desc"));
                TaskSet Read = new TaskSet(Db.Gv);
                Read.QueryById(sPastedId);
                Assert.Equal("", Read.GetValue("Desc"));
            }
        }

        // A finished time log of the user: nHours from 8:00 on the day.
        private static void AddTimelog(TestDatabase Db, string sUserId, DateTime Day, double dHours)
        {
            TaskSet Timelog = new TaskSet(Db.Gv);
            Timelog.CreateRecord();
            Timelog.SetValue("UserID", sUserId);
            Timelog.SetValue("StartTime", Day.AddHours(8).ToString());
            Timelog.SetValue("EndTime", Day.AddHours(8 + dHours).ToString());
            Timelog.SetValue("Duration", ((long)(dHours * 3600)).ToString());
            Timelog.Update();
        }

        // A "Vacation" reason and, not yet saved, the user's policy for it that earns 2 hours each week.
        private static TimeOffPolicySet NewVacationPolicyOf2HoursAWeek(TestDatabase Db, string sUserId, out string sReasonId)
        {
            TimeOffReasonSet Reason = new TimeOffReasonSet(Db.Gv);
            sReasonId = Reason.CreateRecord();
            Reason.SetValue("Name", "Vacation");
            Reason.Update();

            TimeOffPolicySet Policy = new TimeOffPolicySet(Db.Gv);
            Policy.CreateRecord();
            Policy.SetValue("UserID", sUserId);
            Policy.SetValue("ReasonID", sReasonId);
            Policy.SetEarnPeriod("2");
            Policy.SetEarnHours(2);
            return Policy;
        }

        [Fact]
        public void OvertimeIsComputedForAWeekOverTheLimit()
        {
            using (TestDatabase Db = new TestDatabase())
            {
                string sUserId = FirstLogin(Db);
                // a new rule is "weekly hours exceed a specified limit" of 40; its hours are overtime
                OvertimeSet Rule = new OvertimeSet(Db.Gv);
                Rule.CreateRecord();
                Rule.SetValue("Name", "Weekly OT");
                Rule.SetResultType("1");
                Rule.Update();

                DateTime Monday = new DateTime(2024, 3, 4);
                for (int nDay = 0; nDay < 5; nDay++)
                    AddTimelog(Db, sUserId, Monday.AddDays(nDay), 9);

                OvertimeWeekCacheEntry Week = new OvertimeSet(Db.Gv).GetUserWeekOvertime(sUserId, Monday);
                double dTotal = 0, dOvertime = 0;
                foreach (OvertimeTimelogHours Hours in Week.TimelogHours.Values)
                {
                    dTotal += Hours.dTotalHrs;
                    dOvertime += Hours.dOTHrs;
                }
                Assert.Equal(45, dTotal, 3);
                Assert.Equal(5, dOvertime, 3);
            }
        }

        [Fact]
        public void TimeOffAccruesOnThePolicyAndAnApprovedRequestIsTakenFromIt()
        {
            using (TestDatabase Db = new TestDatabase())
            {
                string sUserId = FirstLogin(Db);

                // 2 hours each week, last accrued two weeks ago with 10 hours available
                TimeOffPolicySet Policy = NewVacationPolicyOf2HoursAWeek(Db, sUserId, out string sReasonId);
                Policy.SetAvailableHoursNoUpdate(10);
                Policy.SetLastUpdate(DateTime.Today.AddDays(-14).AddHours(8));
                Policy.Update();

                Policy = new TimeOffPolicySet(Db.Gv);
                Policy.QueryEmployeeReasonPolicy(sUserId, sReasonId);
                Assert.True(Policy.AccrueHours());
                Assert.Equal(14, Policy.GetAvailableHours(), 3);
                // a second run on the same day changes nothing
                Assert.False(Policy.AccrueHours());

                // an 8-hour request (new requests are submitted), then approved
                TimeOffSet Request = new TimeOffSet(Db.Gv);
                Request.CreateRecord();
                Request.SetValue("UserID", sUserId);
                Request.SetValue("ReasonID", sReasonId);
                Request.Update();
                Assert.False(Request.IsApproved());
                Request.SetStatusUpdate("3");
                Request.Update();
                Assert.True(Request.IsApproved());

                Policy = new TimeOffPolicySet(Db.Gv);
                Policy.QueryEmployeeReasonPolicy(sUserId, sReasonId);
                Assert.Equal(6, Policy.GetAvailableHours(), 3);
            }
        }

        [Fact]
        public void MonthlyResetOnThe31stLeavesTheBalanceBeforeItsDayInAThirtyDayMonth()
        {
            using (TestDatabase Db = new TestDatabase())
            {
                string sUserId = FirstLogin(Db);

                // 2 hours each week, reset monthly on the 31st to 4 carried over; last accrued on
                // 27 March 2025 with 10 hours available, run as of 10 April 2025
                TimeOffPolicySet Policy = NewVacationPolicyOf2HoursAWeek(Db, sUserId, out string sReasonId);
                Policy.SetResetAt("2");
                Policy.SetValue("AccrueDay", "31");
                Policy.SetCarryOverHours(4);
                Policy.SetAvailableHoursNoUpdate(10);
                Policy.SetLastUpdate(new DateTime(2025, 3, 27, 8, 0, 0));
                Policy.Update();

                Policy = new TimeOffPolicySet(Db.Gv);
                Policy.QueryEmployeeReasonPolicy(sUserId, sReasonId);
                TimeOffPolicySet.DeferTimeOffEndDate = new DateTime(2025, 4, 10, 8, 0, 0);
                try
                {
                    Assert.True(Policy.AccrueHours());
                }
                finally
                {
                    TimeOffPolicySet.DeferTimeOffEndDate = new DateTime();
                }
                Assert.Equal(14, Policy.GetAvailableHours(), 3);
            }
        }

        [Fact]
        public void OutboxSendsQueuedNotificationToTheLocalServerAndMarksItSent()
        {
            using (TestDatabase Db = new TestDatabase())
            using (LocalMailServer Server = LocalMail.Start())
            {
                string sUserId = FirstLogin(Db);
                LocalMail.PointAccountAt(Db.Gv, "localhost", Server);
                EmailOutboxSet Outbox = new EmailOutboxSet(Db.Gv);
                Assert.True(Outbox.AddToOutbox(sUserId, sUserId, "office@example.com", "ann@example.com", "Timesheet reminder", "Please submit.", "", "Timesheet", out string sError), sError);
                string sEmailId = Outbox.QueryRecentOutboxItem();

                Assert.True(Outbox.CheckSendEmail(sEmailId, out string sStatus, out sError), sError);
                // the server took it after STARTTLS (a certificate check with no error) and the login
                StoredMail Mail = Assert.Single(Server.Mailbox);
                Assert.Equal("ann", Mail.AuthUser);
                Assert.Equal(new[] { "ann@example.com" }, Mail.To);
                Assert.Equal("Timesheet reminder", Mail.Header("Subject"));
                // marked sent: moved to the sent items with its result, gone from the outbox
                Assert.Equal("", Outbox.QueryRecentOutboxItem());
                EmailSentSet Sent = new EmailSentSet(Db.Gv);
                Assert.Equal(1, Sent.QueryAll());
                Assert.Equal("1", Sent.GetValue("EmailSuccess"));
                Assert.Equal("Success", Sent.GetValue("EmailResult"));
                Assert.Equal("Timesheet reminder", Sent.GetValue("EmailSubject"));
            }
        }

        [Fact]
        public void OutboxRefusesAServerWhoseCertificateIsNotForTheAccountsHost()
        {
            using (TestDatabase Db = new TestDatabase())
            using (LocalMailServer Server = LocalMail.Start())
            {
                string sUserId = FirstLogin(Db);
                // the certificate names "localhost", not "127.0.0.1": the TLS check fails
                LocalMail.PointAccountAt(Db.Gv, "127.0.0.1", Server);
                EmailOutboxSet Outbox = new EmailOutboxSet(Db.Gv);
                Assert.True(Outbox.AddToOutbox(sUserId, sUserId, "office@example.com", "ann@example.com", "Timesheet reminder", "Please submit.", "", "Timesheet", out string sError), sError);
                string sEmailId = Outbox.QueryRecentOutboxItem();

                // nothing is delivered; the notification stays queued with the attempt and its error
                Assert.False(Outbox.CheckSendEmail(sEmailId, out string sStatus, out sError));
                Assert.NotEqual("", sError);
                Assert.Empty(Server.Mailbox);
                EmailOutboxSet Queued = new EmailOutboxSet(Db.Gv);
                Queued.QueryById(sEmailId);
                Assert.Equal("0", Queued.GetValue("EmailSuccess"));
                Assert.Equal("1", Queued.GetValue("SendAttempts"));
                Assert.Equal(sError, Queued.GetValue("EmailResult"));
            }
        }
    }
}
