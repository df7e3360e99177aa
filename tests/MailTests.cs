/*
 * Sends one queued email through the scheduler's Email Outbox job to a local mail server started
 * for the test. The database's mail account is pointed at that server and a message is queued with
 * AddToOutbox. The job then runs once through ScheduledJob.Start. The test checks that the server
 * received it, that the outbox is empty, and that the day's scheduler log records the send.
 */
using System;
using System.IO;
using cysafen;
using MailServer;
using StScheduler;
using Xunit;

namespace Tests
{
    // The scheduler service's Email Outbox job against the mail server stand-in (stubs/Mail).
    public class MailTests
    {
        [Fact]
        public void EmailOutboxJobDeliversTheQueuedNotification()
        {
            using (TestDatabase Db = new TestDatabase())
            using (LocalMailServer Server = LocalMail.Start())
            {
                LocalMail.PointAccountAt(Db.Gv, "localhost", Server);
                Assert.True(new EmailOutboxSet(Db.Gv).AddToOutbox("", "", "office@example.com", "bob@example.com", "Weekly report", "Attached.", "", "Report", out string sError), sError);
                // A unique database name gives each run its own logs folder, which the finally
                // block deletes.
                JobScheduler Scheduler = new JobScheduler { GlobalVars = Db.Gv, sDatabaseName = "mailtests-" + Guid.NewGuid().ToString("N") };
                try
                {
                    new ScheduledJob(Scheduler, "Email Outbox", "RunTaskOutboxEmailNotifications", JobScheduler.SCHEDULE_PERIOD.MINUTE2).Start();

                    StoredMail Mail = Assert.Single(Server.Mailbox);
                    Assert.Equal(new[] { "bob@example.com" }, Mail.To);
                    Assert.Equal("Weekly report", Mail.Header("Subject"));
                    // An empty string from QueryRecentOutboxItem means no item is left waiting.
                    Assert.Equal("", new EmailOutboxSet(Db.Gv).QueryRecentOutboxItem());
                    Assert.Contains("Email outbox: Email from outbox: office@example.com, To: bob@example.com, Subject: Weekly report",
                        File.ReadAllText(Scheduler.GetLogsFilePathname(DateTime.Now.Date)));
                }
                finally
                {
                    Directory.Delete(Scheduler.GetLogsDirectoryPathname(), true);
                }
            }
        }
    }
}
