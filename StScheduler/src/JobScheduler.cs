/*
 * Runs a fixed set of background maintenance tasks for one database in an endless polling loop.
 * Run logs in as an admin user and registers ten ScheduledJob entries, each naming one of the
 * public RunTask methods here. Every 30 seconds it asks the jobs, in list order, whether one is
 * due, and runs the first due job on the calling thread. Each task builds its own data set from
 * the shared GlobalVars, reports warnings and errors through WriteLogFileLine, and catches its own
 * exceptions so the loop keeps going. Logs are per-day text files in a folder named after
 * sDatabaseName, with the newest line first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using cysafen;

namespace StScheduler
{
	public class JobScheduler
	{
		/// <summary>
		/// Run periods for ScheduledJob. The "specific to" parts of the later values come from
		/// ScheduledJob.RunExactlyAt; while that is unset, each period simply counts from the job's
		/// last start.
		/// </summary>
		public enum SCHEDULE_PERIOD
		{
			NONE = 0,
			MINUTE1,
			MINUTE2,
			MINUTE5,
			HOUR,       // Can be specific to minute
			DAY,        // Can be specific to hour
			WEEK,       // Can be specific to day and hour
			MONTH,      // Can be specific to day(day of month) and hour
			YEAR,       // Can be specific to month, day, and hour
		};

		/// <summary>
		/// Names the log subfolder under Databases, so scheduler instances for different databases
		/// write to separate log files.
		/// </summary>
		public string sDatabaseName = "[No name]";
		/// <summary>
		/// Passed to every data set the tasks create. Its UserLogin is filled in by
		/// LoginToStDatabaseAsAdmin, and when GlobalVars is null the login step is skipped.
		/// </summary>
		public GlobalVars GlobalVars = null;
		public DatabaseConnection DatabaseConnection = null;

		/// <summary>
		/// List order is priority: RunJobs starts only the first due job per pass, so a due job
		/// earlier in the list always goes ahead of later ones.
		/// </summary>
		public List<ScheduledJob> ScheduledJobs = new List<ScheduledJob>();

		//########################################################################

		public void Run()
		{
			// Blocks forever. Login comes before the jobs are added and run, because tasks such as
			// the email checks pass GlobalVars.UserLogin along.
			WriteLogFileLine("*** Started ******************");
      LoginToStDatabaseAsAdmin();
			AddInternalScheduledJobs();

			while (true)
			{
				// One pass every 30 seconds. A due job runs inside RunJobs on this thread, so a
				// long task pushes back the next pass by its own run time.
				Thread.Sleep(1000 * 30);		// 30 seconds
				RunJobs();
			}
		}

		//-----------------------------------------------------------------------

		private void RunJobs()
		{
			// At most one job runs per pass. At startup every job has LastRun at its minimum value
			// and counts as due. The ten jobs therefore run one per pass in list order, and the
			// first full round takes about ten passes (five minutes plus run time).
			foreach (ScheduledJob Job in ScheduledJobs)
			{
				if (Job.ShouldRunNow())
				{
					Job.Start();
					return;
				}	// End of if the job should run now

				Thread.Sleep(0);
			}	// End of jobs to perhaps run
		}

		//-----------------------------------------------------------------------

		private void AddInternalScheduledJobs()
		{
			// Each string names a public method of this class, found later by reflection. Renaming
			// a RunTask method without changing its string makes the job throw inside
			// ScheduledJob.DoWork, where the exception is caught, and that task never runs.
			ScheduledJobs.Add(new ScheduledJob(this, "Kill Timers", "RunTaskKillTimers", SCHEDULE_PERIOD.MINUTE5));
			ScheduledJobs.Add(new ScheduledJob(this, "Restart Timers", "RunTaskRestartTimers", SCHEDULE_PERIOD.MINUTE5));
			ScheduledJobs.Add(new ScheduledJob(this, "Email Outbox", "RunTaskOutboxEmailNotifications", SCHEDULE_PERIOD.MINUTE2));
			ScheduledJobs.Add(new ScheduledJob(this, "Email Notifications", "RunTaskDailyEmailNotifications", SCHEDULE_PERIOD.HOUR));
			ScheduledJobs.Add(new ScheduledJob(this, "Scheduled Exports", "RunTaskScheduledExports", SCHEDULE_PERIOD.HOUR));
			ScheduledJobs.Add(new ScheduledJob(this, "Scheduled Imports", "RunTaskScheduledImports", SCHEDULE_PERIOD.HOUR));
			ScheduledJobs.Add(new ScheduledJob(this, "Scheduled Reports", "RunTaskScheduledReports", SCHEDULE_PERIOD.HOUR));
			ScheduledJobs.Add(new ScheduledJob(this, "Scheduled Scripts", "RunTaskScheduledScripts", SCHEDULE_PERIOD.MINUTE5));
			ScheduledJobs.Add(new ScheduledJob(this, "Time Off Accruals", "RunTaskTimeOffAccruals", SCHEDULE_PERIOD.DAY));
			ScheduledJobs.Add(new ScheduledJob(this, "Delete Old Logs", "RunTaskDeleteOldLogs", SCHEDULE_PERIOD.DAY));
		}

		//-----------------------------------------------------------------------

		private void LoginToStDatabaseAsAdmin()
		{
			try
			{
				if (GlobalVars == null) return;

				string sErrorUserNotFound = "";

				UserSet UserSet = new UserSet(GlobalVars);
				// The ref argument lets the query fill GlobalVars.UserLogin in place. On success
				// that login gets the admin and superuser flags, so later tasks see an admin,
				// superuser login.
				if (UserSet.QuerySupportLoginAdminUser(ref GlobalVars.UserLogin, out sErrorUserNotFound))
				{
					GlobalVars.UserLogin.bAdmin     = true;
					GlobalVars.UserLogin.bSuperuser = true;
          
					WriteLogFileLine("Admin login: " + GlobalVars.UserLogin.sUsername + ", " + GlobalVars.UserLogin.sUserId);
				}
				else
				{
					WriteLogFileLine("No admin user to log in with!");
				}
			}
			catch (Exception ex)
			{
				// Failure is only logged; Run still adds and runs the jobs without an admin login.
				WriteLogFileLine("LoginToStDatabaseAsAdmin: " + ex.Message + " " + ex.StackTrace);
			}
		}

		//-----------------------------------------------------------------------

		public void RunTaskOutboxEmailNotifications()
		{
			// Check for email notifications in the email outbox to send

			try
			{
				EmailOutboxSet EmailOutboxSet = new EmailOutboxSet(GlobalVars);
				// Handles a single outbox id per call, on a two-minute period; a null or empty id
				// means nothing is waiting.
				string sOutboxId = EmailOutboxSet.QueryRecentOutboxItem();
				if (string.IsNullOrEmpty(sOutboxId)) return;

				string sError = "";
				string sWarning = "";
				EmailOutboxSet.CheckSendEmail(sOutboxId, out sWarning, out sError);

				if (!string.IsNullOrEmpty(sWarning))
					WriteLogFileLine("Email outbox: " + sWarning);

				if (!string.IsNullOrEmpty(sError))
					WriteLogFileLine("Email outbox error: " + sError);
			}
			catch (Exception ex)
			{
				WriteLogFileLine("RunTaskOutboxEmailNotifications: " + ex.Message + " " + ex.StackTrace);
			}
		}

		//-----------------------------------------------------------------------

		public void RunTaskDailyEmailNotifications()
		{
			// Check for email notifications to send

			string sError;

			// One try covers all nine checks, so an exception in one skips the remaining checks
			// until the next hourly run. An error returned through sError is only logged, and the
			// next check still runs.
			try
			{
				WriteLogFileLine("Check email notifications");
				EmailNotifications EmailNotifications = new EmailNotifications(GlobalVars);

				// Check notification with no event, daily

				sError = "";
				EmailNotifications.CheckSendUnsubmittedTimesheetEmails(GlobalVars.UserLogin, out sError);
				// CheckWriteLogFileLine writes nothing when sError is empty, so successful checks
				// leave no log line.
				CheckWriteLogFileLine("CheckSendUnsubmittedTimesheetEmails error: ", sError);

				sError = "";
				EmailNotifications.CheckSendListOfUnsubmittedTimesheetsEmails(GlobalVars.UserLogin, out sError);
				CheckWriteLogFileLine("CheckSendListOfUnsubmittedTimesheetsEmails error: ", sError);

				sError = "";
				EmailNotifications.CheckSendTimesheetWeeklyHoursEmails(GlobalVars.UserLogin, out sError);
				CheckWriteLogFileLine("CheckSendTimesheetWeeklyHoursEmails error: ", sError);

				sError = "";
				EmailNotifications.CheckSendTimesheetDailyHoursEmails(GlobalVars.UserLogin, out sError);
				CheckWriteLogFileLine("CheckSendTimesheetDailyHoursEmails error: ", sError);

				sError = "";
				EmailNotifications.CheckSendUpcomingTaskEmails(GlobalVars.UserLogin, out sError);
				CheckWriteLogFileLine("CheckSendUpcomingTaskEmails error: ", sError);

				sError = "";
				EmailNotifications.CheckSendTasksDueWithinDateRangeEmails(GlobalVars.UserLogin, out sError);
				CheckWriteLogFileLine("CheckSendTasksDueWithinDateRangeEmails error: ", sError);

				sError = "";
				EmailNotifications.CheckSendUpcomingProjectMilestonesEmails(GlobalVars.UserLogin, out sError);
				CheckWriteLogFileLine("CheckSendUpcomingProjectMilestonesEmails error: ", sError);

				sError = "";
				EmailNotifications.CheckSendProjectHoursExceededEmails(GlobalVars.UserLogin, out sError);
				CheckWriteLogFileLine("CheckSendProjectHoursExceededEmails error: ", sError);

				sError = "";
				EmailNotifications.CheckSendProjectCostExceededEmails(GlobalVars.UserLogin, out sError);
				CheckWriteLogFileLine("CheckSendProjectCostExceededEmails error: ", sError);
			}
			catch (Exception ex)
			{
				WriteLogFileLine("RunTaskDailyEmailNotifications: " + ex.Message + " " + ex.StackTrace);
			}
		}

		//-----------------------------------------------------------------------

		public void RunTaskScheduledReports()
		{
			// Check for scheduled reports to send

			string sError;
			string sWarning;

			try
			{
				WriteLogFileLine("Check scheduled reports");

				// RunScheduledReports decides which reports are due and sends them; this method
				// only logs the warning and error it returns.
				ScheduledReportSet ScheduledReportSet = new ScheduledReportSet(GlobalVars);

				sError   = "";
				sWarning = "";
				ScheduledReportSet.RunScheduledReports(out sWarning, out sError);

				if (!string.IsNullOrEmpty(sWarning))
					WriteLogFileLine("Scheduled reports: " + sWarning);

				if (!string.IsNullOrEmpty(sError))
					WriteLogFileLine("Scheduled reports error: " + sError);
			}
			catch (Exception ex)
			{
				WriteLogFileLine("RunTaskScheduledReports: " + ex.Message + " " + ex.StackTrace);
			}
		}

		//-----------------------------------------------------------------------

		public void RunTaskScheduledExports()
		{
			// Check for scheduled exports to run

			try
			{
				WriteLogFileLine("Check scheduled exports");
				ScheduledExportSet ExportSet = new ScheduledExportSet(GlobalVars);
				// Loads every scheduled export, and each row is reloaded by its GUID below. A
				// missing or empty table under sDbTable means there is nothing to do.
				ExportSet.QueryAll();
				DataTable dataTable = ExportSet.Tables[ExportSet.sDbTable];
				if ((dataTable == null) || (dataTable.Rows.Count == 0)) return;

				foreach (DataRow dr in dataTable.Rows)
				{
					try
					{
					string sGuid = dr["GUID"].ToString();
					// Each row becomes its own full export set, so the due checks and the export
					// itself work on that single record.
					ScheduledExportSet ScheduledExportSet = new BaseDataSet(GlobalVars).GetScheduledExportSet(sGuid, true);

					if (ScheduledExportSet != null)
					{
						// Runs only when ShouldRunExport is true and HasRunExport is false; both
						// checks live in ScheduledExportSet.
						if (ScheduledExportSet.ShouldRunExport() && !ScheduledExportSet.HasRunExport())
						{
							string sError = "";
							string sWarning = "";
							string sColumnDataTypeError = "";

							// The Google Sheets path returns no separate error, so sError stays
							// empty there and only its warning can be logged.
							if (ScheduledExportSet.HasGoogleSheetsDestination())
							{
								// Use Google export
								GoogleSheetsServiceAccntExporter GoogleExporter = new GoogleSheetsServiceAccntExporter(GlobalVars);
								GoogleExporter.RunGoogleSheetsExport(ScheduledExportSet, out sWarning, out sColumnDataTypeError);
							}
							else
							{
								// Run export
								ScheduledExportSet.RunExport(out sWarning, out sColumnDataTypeError, out sError);
							}

							if (!string.IsNullOrEmpty(sWarning))
								WriteLogFileLine("Scheduled exports: " + sWarning);

							if (!string.IsNullOrEmpty(sError))
								WriteLogFileLine("Scheduled exports error: " + sError);
						}	// End of if the scheduled export should run

						Thread.Sleep(0);
					}	// End of the scheduled export exists
					}
					catch (Exception ex)
					{
						// One failed export does not stop the rest
						WriteLogFileLine("RunTaskScheduledExports: " + ex.Message + " " + ex.StackTrace);
					}

				}	// End of scheduled export loop
			}
			catch (Exception ex)
			{
				// Reached only by failures in the query or table lookup, since each row has its
				// own catch.
				WriteLogFileLine("RunTaskScheduledExports: " + ex.Message + " " + ex.StackTrace);
			}
		}

		//-----------------------------------------------------------------------

		public void RunTaskScheduledImports()
		{
			// Check for scheduled imports to run

			try
			{
				WriteLogFileLine("Check scheduled imports");
				ScheduledImportSet ImportSet = new ScheduledImportSet(GlobalVars);
				// Same flow as RunTaskScheduledExports, except that Google Sheets is a source here
				// rather than a destination.
				ImportSet.QueryAll();
				DataTable dataTable = ImportSet.Tables[ImportSet.sDbTable];
				if ((dataTable == null) || (dataTable.Rows.Count == 0)) return;

				foreach (DataRow dr in dataTable.Rows)
				{
					try
					{
					string sGuid = dr["GUID"].ToString();
					ScheduledImportSet ScheduledImportSet = new BaseDataSet(GlobalVars).GetScheduledImportSet(sGuid, true);

					if (ScheduledImportSet != null)
					{
						if (ScheduledImportSet.ShouldRunImport() && !ScheduledImportSet.HasRunImport())
						{
							string sError = "";
							string sWarning = "";
							string sColumnDataTypeError = "";

							// As with exports, the Google path fills no sError.
							if (ScheduledImportSet.HasGoogleSheetsSource())
							{
								// Use Google import
								GoogleSheetsServiceAccntImporter GoogleImporter = new GoogleSheetsServiceAccntImporter(GlobalVars);
								GoogleImporter.RunGoogleSheetsImport(ScheduledImportSet, out sWarning, out sColumnDataTypeError);
							}
							else
							{
								// Run import
								ScheduledImportSet.RunImport(out sWarning, out sColumnDataTypeError, out sError);
							}

							if (!string.IsNullOrEmpty(sWarning))
								WriteLogFileLine("Scheduled imports: " + sWarning);

							if (!string.IsNullOrEmpty(sError))
								WriteLogFileLine("Scheduled imports error: " + sError);
						}	// End of if the scheduled import should run

						Thread.Sleep(0);
					}	// End of the scheduled import exists
					}
					catch (Exception ex)
					{
						// One failed import does not stop the rest
						WriteLogFileLine("RunTaskScheduledImports: " + ex.Message + " " + ex.StackTrace);
					}

				}	// End of scheduled import loop
			}
			catch (Exception ex)
			{
				WriteLogFileLine("RunTaskScheduledImports: " + ex.Message + " " + ex.StackTrace);
			}
		}

		//-----------------------------------------------------------------------

		public void RunTaskScheduledScripts()
		{
			// Check for scheduled scripts to run

			string sError;
			string sWarning;

			try
			{
				WriteLogFileLine("Check scheduled scripts");

				// RunScheduledScripts chooses and runs the due scripts; this method only logs the
				// warning and error it returns.
				ScheduledScriptSet ScheduledScriptSet = new ScheduledScriptSet(GlobalVars);

				sError   = "";
				sWarning = "";
				ScheduledScriptSet.RunScheduledScripts(out sWarning, out sError);

				if (!string.IsNullOrEmpty(sWarning))
					WriteLogFileLine("Scheduled scripts: " + sWarning);

				if (!string.IsNullOrEmpty(sError))
					WriteLogFileLine("Scheduled scripts error: " + sError);
			}
			catch (Exception ex)
			{
				WriteLogFileLine("RunTaskScheduledScripts: " + ex.Message + " " + ex.StackTrace);
			}
		}

		//-----------------------------------------------------------------------

		public void RunTaskTimeOffAccruals()
		{
			// Run the time off accrual processing of the time off policies active and for the user logged in

			string sError;

			try
			{
				WriteLogFileLine("Check time off accruals");

				TimeOffPolicySet TimeOffPolicySet = new TimeOffPolicySet(GlobalVars);

				sError = "";
				// Only the returned error is logged here.
				TimeOffPolicySet.RunInThreadTimeOffAccruals(out sError);

				if (!string.IsNullOrEmpty(sError))
					WriteLogFileLine("Time Off accrual updates: " + sError);
			}
			catch (Exception ex)
			{
				WriteLogFileLine("RunTaskTimeOffAccruals: " + ex.Message + " " + ex.StackTrace);
			}
		}

		//-----------------------------------------------------------------------

		public void RunTaskKillTimers()
		{
			// Run killing long timers

			string sError;

			try
			{
				WriteLogFileLine("Check kill timers");

				sError = "";
				List<string> listMessages = new List<string>();

				UserSet UserSet = new UserSet(GlobalVars);
				// Which timers get stopped is decided inside UserSet; only sError reaches the log
				// from here.
				UserSet.CheckKillUserTimers(out sError, out listMessages);

				if (!string.IsNullOrEmpty(sError))
					WriteLogFileLine("Kill timers: " + sError);
			}
			catch (Exception ex)
			{
				WriteLogFileLine("RunTaskKillTimers: " + ex.Message + " " + ex.StackTrace);
			}
		}
		
		//-----------------------------------------------------------------------
		
		public void RunTaskRestartTimers()
		{
			// Run restarting timers

			string sError;

			try
			{
				WriteLogFileLine("Check restart timers");

				sError = "";
				List<string> listMessages = new List<string>();

				UserSet UserSet = new UserSet(GlobalVars);
				UserSet.CheckRestartUserTimers(out sError, out listMessages);

				if (!string.IsNullOrEmpty(sError))
					WriteLogFileLine("Restart timers: " + sError);
			}
			catch (Exception ex)
			{
				WriteLogFileLine("RunTaskRestartTimers: " + ex.Message + " " + ex.StackTrace);
			}
		}
		
		//-----------------------------------------------------------------------
		
		public void RunTaskDeleteOldLogs()
		{
			// Delete logs that are old

			try
			{
				WriteLogFileLine("Delete old log files");

				// Passed to DeleteLogsOlderThan, which checks the 30 daily files that come before
				// this many days ago.
				int nBackDays = 30;

				DeleteLogsOlderThan(nBackDays);
			}
			catch (Exception ex)
			{
				WriteLogFileLine("RunTaskDeleteOldLogs: " + ex.Message + " " + ex.StackTrace);
			}
		}

		//-----------------------------------------------------------------------

		public string GetLogsDirectoryPathname()
		{
			// The path is the program's log folder, then Databases, then the database name.
			// CreateDirectory does nothing when the folder already exists, so every log write can
			// call this.
			string sSubDir = Path.Combine(Path.Combine(Program.GetLogsDirectoryPathname(), "Databases"), sDatabaseName);
			Directory.CreateDirectory(sSubDir);
			return sSubDir;
		}
		
		//-----------------------------------------------------------------------
		
		public string GetLogsFilePathname(DateTime Date)
		{
			string sDir = GetLogsDirectoryPathname();

			// The short date depends on the current culture and can contain slashes, backslashes
			// or colons, none of which are allowed in file names, so they become dashes. A
			// month/day/year date gives a month-day-year.txt name, one file per calendar day.
			string sFile = Date.ToShortDateString();
			sFile = sFile.Replace("/", "-");
			sFile = sFile.Replace("\\", "-");
			sFile = sFile.Replace(":", "-");

			return Path.Combine(sDir, sFile + ".txt");
		}

		//-----------------------------------------------------------------------

		public void WriteLogFileLine(string sText)
		{
			try
			{
				// Uses today's file. Each call reads the whole file, puts the new line on top and
				// writes everything back.
				string sPathFile = GetLogsFilePathname(DateTime.Now.Date);
				string sContents = "";
				
				if (File.Exists(sPathFile))
				{
					sContents = File.ReadAllText(sPathFile);
				}
				
				string sLine = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToString("HH:mm:ss") + " " + sText;
				sContents = (sLine + "\r\n") + sContents;

				// Caps the file at 20000 characters by cutting from the end. This drops the oldest
				// lines and may leave the last kept line partial.
				if (sContents.Length > 20000)
				{
					sContents = sContents.Substring(0, 20000);
				}
				
				File.WriteAllText(sPathFile, sContents);
			}
			catch (Exception ex)
			{
				// Logging failures go only to the console, so a failed log write never throws into
				// a task.
				Console.WriteLine("WriteLogFileLine: " + ex.Message + " " + ex.StackTrace);
			}
		}

		//-----------------------------------------------------------------------

		public void CheckWriteLogFileLine(string sPrefix, string sText)
		{
			// Null or empty text writes nothing, so callers can pass an error string without
			// checking it.
			if (string.IsNullOrEmpty(sText)) return;
			WriteLogFileLine(sPrefix + sText);
		}

		//-----------------------------------------------------------------------

		public void DeleteLogsOlderThan(int nDays)
		{
			DateTime Date = DateTime.Now.Date;
			// Math.Abs makes a negative count act like a positive one. With nDays 30, the loop
			// checks the files dated 30 through 59 days back and leaves older files alone; because
			// the delete task runs daily, the window moves forward one day each run.
			Date = Date.AddDays(-Math.Abs(nDays));
			
			// The 30 files checked are a fixed count, not tied to nDays.
			for (int nDay = 0; nDay < 30; nDay++)
			{
			string sTest = GetLogsFilePathname(Date);
				if (File.Exists(sTest))
				{
					File.Delete(sTest);
				}
				
				Date = Date.AddDays(-1);
				Thread.Sleep(0);
			}
		}
	}
}
