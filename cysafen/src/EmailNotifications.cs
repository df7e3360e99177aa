/*
 * Turns timesheet, time-off, task, project and assignment events into notification emails by
 * choosing recipients from the global user set and queuing each message with
 * EmailOutboxSet.AddToOutbox. Event methods build one body and route it to the affected user's
 * next email manager when there is one, and otherwise to admins or assignees. Periodic checks
 * first claim a record with EmailStatusSet.CheckAndSetStatus for a user, period and notification
 * key. They query hours, tasks, costs or milestones only when that record reports the email as
 * unsent, and after queuing they call SetStatus with the record id. Failures surface only through
 * out sError strings, which later steps often overwrite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Diagnostics;

namespace cysafen
{
    /// <summary>
    /// Keeps no state beyond GlobalVars. Each method builds fresh data-set objects from that
    /// context, so one instance can serve many calls in any order.
    /// </summary>
    public class EmailNotifications
    {
        /// <summary>
        /// This context is handed to every BaseDataSet, EmailOutboxSet, EmailStatusSet, TaskSet and
        /// other set built here. The constructor must set it before any method runs.
        /// </summary>
        public GlobalVars GlobalVars;

        /// <summary>
        /// SetStatus stores this text when AddToOutbox returned true and left sError empty. In
        /// every other case the stored status text is the error message itself.
        /// </summary>
        public const string EMAIL_SUCCESS = "Success";

        /// <summary>
        /// Each notification kind has its own subject line. The unsubmitted reminder uses
        /// EMAIL_SUBJECT_NOTSUB, while the notice to managers about a submitted timesheet uses
        /// EMAIL_SUBJECT_SUBMIT as both subject and description.
        /// </summary>
        public const string EMAIL_SUBJECT_NOTSUB = "FenmeNex® Reminder: Submit Timesheet";
        public const string EMAIL_SUBJECT_TIMEOFF = "FenmeNex® Notification: Time Off Request";
        public const string EMAIL_SUBJECT_HOURS = "FenmeNex® Reminder: Timesheet Hours";
        public const string EMAIL_SUBJECT_SUBMIT = "FenmeNex® Reminder: Submit Timesheet";
        public const string EMAIL_SUBJECT_REJECT = "FenmeNex® Reminder: Timesheet Rejected";
        /// <summary>
        /// Subject of the single weekly digest each subscribed admin receives, listing the direct
        /// reports who have no timesheet.
        /// </summary>
        public const string EMAIL_SUBJECT_ALLNOTSUBMITTED = "Timesheets Not Submitted";
        public const string EMAIL_SUBJECT_TASK_PERC = "FenmeNex® Reminder: Task percentage exceeded";
        public const string EMAIL_SCHEDULEDREPORT_SUBJECT = "FenmeNex Scheduled Report";

        public const string EMAIL_SUBJECT_UPTASKS = "FenmeNex® Reminder: Upcoming Tasks";
        public const string EMAIL_SUBJECT_DUETASKS = "FenmeNex® Reminder: Tasks Due Soon";

        public const string EMAIL_SUBJECT_ASSNPROJ = "FenmeNex® Notification: Project Assignment";
        public const string EMAIL_SUBJECT_UPCMG_MILE = "FenmeNex® Notification: Upcoming Project Milestones";

        public const string EMAIL_SUBJECT_HOURS_EXCEED = "FenmeNex® Notification: Project Hours Exceeded";
        public const string EMAIL_SUBJECT_COST_EXCEED = "FenmeNex® Notification: Project Cost Exceeded";

        /// <summary>
        /// Body templates are filled with string.Format, so the numbered slots must match the
        /// argument order at each call site. This one takes the submitter's name, hours, submit
        /// time, and the start and end dates joined with " - ".
        /// </summary>
        public const string EMAIL_BODY_SUBMIT = "This is an automated email from FenmeNex®.\n\nA user has submitted a timesheet.\n\nUser: {0}\nHours: {1}\nSubmitted: {2}\nTimesheet: {3}";
        public const string EMAIL_BODY_NOTSUB = "This is an automated email reminder from FenmeNex®.\n\nYour timesheet has not yet been submitted.  Please check your timesheet, and submit it at your earliest convenience.  Thank you!\n\nUser: {0}\nTimesheet date: {1}";
        /// <summary>
        /// Seven slots, filled by CheckSendTimeOffSubmittedEmails in this order: employee name,
        /// begin, end, hours, reason, available balance and earn text.
        /// </summary>
        public const string EMAIL_BODY_TIMEOFF = "This is an automated email from FenmeNex®.\n\nA user has submitted a new time off request.\n\nUser: {0}\nBegin: {1}\nEnd: {2}\nHours: {3}\nReason: {4}\nAvailable now: {5}\nEarn: {6}";
        /// <summary>
        /// Nine slots: the same fields as EMAIL_BODY_TIMEOFF, with the modifier's name inserted
        /// after the employee's and the status name added at the end.
        /// </summary>
        public const string EMAIL_BODY_TIMEOFFMOD = "This is an automated email from FenmeNex®.\n\nA time off request has been modified.\n\nUser: {0}\nModified by: {1}\n\nBegin: {2}\nEnd: {3}\nHours: {4}\nReason: {5}\nAvailable now: {6}\nEarn: {7}\nStatus: {8}";
        /// <summary>
        /// Shares its slot layout with EMAIL_BODY_OVER, so SendTimesheetHoursEmail can pick either
        /// one with the same five arguments: name, timesheet date, expected hours, found hours and
        /// check time.
        /// </summary>
        public const string EMAIL_BODY_INSUFICIFIENT_HOURS = "This is an automated email reminder from FenmeNex®.\n\nYour timesheet may have insufficient hours.  Please check your timesheet, and enter your working hours.  Thank you!\n\nUser: {0}\nTimesheet date: {1}\nHours expected: {2}\nHours found: {3}\n\nChecked: {4}";
        public const string EMAIL_BODY_OVER = "This is an automated email reminder from FenmeNex®.\n\nYour timesheet may contain too many hours.  Please check your timesheet for the expected number of hours.  Thank you!\n\nUser: {0}\nTimesheet date: {1}\nHours expected: {2}\nHours found: {3}\n\nChecked: {4}";
        /// <summary>
        /// Slots {0} and {3} both receive the same percentage, and {4} is the estimate scaled by
        /// it. For example, 90 with a 200.00 estimate shows 180.00.
        /// </summary>
        public const string EMAIL_BODY_HOURS_EXCEED = "This is an automated email from FenmeNex®.\n\nActual project hours exceed {0}% of the estimate.\n\nProject: {1}\nEstimate: {2}\n{3}% of Estimate: {4}\nActual: {5}";
        public const string EMAIL_BODY_REJECT = "This is an automated email from FenmeNex®.\n\nYour timesheet has been rejected.  Please examine your time and expenses for accuracy.\n\nTimesheet: {0}\nManager: {1}\nNotes: {2}";
        /// <summary>
        /// Uses \r\n line breaks, matching the CRLF-joined list of names that fills slot {1}.
        /// </summary>
        public const string EMAIL_BODY_ALLNOTSUBMITTED = "These users did not submit timesheets for: {0}.\r\n\r\n{1}";
        public const string EMAIL_BODY_TASKWARN = "This is an automated email from FenmeNex®.\n\nThe following task has exceeded the warning level.\n\nTask: {0}\nProject: {1}\nClient: {2}\nUser: {3}\nWarning level: {4}\nNew percent complete: {5}\nNew actual work: {6}";
        /// <summary>
        /// Scheduler bodies put the item name in single quotes and the path in double quotes.
        /// </summary>
        public const string EMAIL_BODY_SCHEDULEDREPORT = "The attached report was created by FenmeNex: '{0}'\nExport path: \"{1}\"\n\nDo not reply to this email.  It was sent automatically by the FenmeNex scheduler.";
        public const string EMAIL_BODY_SCHEDULEDEXPORT = "The attached file was exported by FenmeNex: '{0}'\nExport path: \"{1}\"\n\nDo not reply to this email.  It was sent automatically by the FenmeNex scheduler.";
        public const string EMAIL_BODY_SCHEDULEDIMPORT = "Data was imported by FenmeNex: '{0}'\nImport path: \"{1}\"\nResults: {2}.\n\nDo not reply to this email.  It was sent automatically by the FenmeNex scheduler.";
        public const string EMAIL_BODY_SCHEDULEDSCRIPT = "Script results:\n{0}\n\nScript:\n{1}\n\nDo not reply to this email.  It was sent automatically by the FenmeNex scheduler.";
        public const string EMAIL_BODY_SCHEDULEDSCRIPTWITHPATH = "Script results:\n{0}\n\nScript:\n{1}\n\nSave path:\n\"{2}\"\n\nDo not reply to this email.  It was sent automatically by the FenmeNex scheduler.";
        /// <summary>
        /// Slot {1} is the newline-joined list built by SendUpcomingTasksEmail, with one "Start:
        /// date, project, task" entry per line.
        /// </summary>
        public const string EMAIL_BODY_UPTASKS = "This is an automated email from FenmeNex®.\n\nThe following tasks are assigned to you, and are scheduled to start soon.  \n\nUser: {0}\n{1}";
        public const string EMAIL_BODY_DUETASKS = "This is an automated email from FenmeNex®.\n\nThe following tasks are assigned to you, and are due soon.  \n\nUser: {0}\n{1}";
        /// <summary>
        /// Slot {1} holds the project's full assignment text from OrgObjectSet, not just the user
        /// being notified. EMAIL_BODY_UNASSNPROJ uses the same layout.
        /// </summary>
        public const string EMAIL_BODY_ASSNPROJ = "This is an automated email from FenmeNex®.\n\nYou have been assigned to a project.\n\n    Project: {0}\n    Assigned: {1}\n    Assign by: {2}";
        public const string EMAIL_BODY_UNASSNPROJ = "This is an automated email from FenmeNex®.\n\nYou have been unassigned from a project.\n\n    Project: {0}\n    Assigned: {1}\n    Unassign by: {2}";
        /// <summary>
        /// Slot {0} is the day window, 30 or 45 in this class's checks. Slot {2} is the prepared
        /// milestone text returned by MilestoneSet.
        /// </summary>
        public const string EMAIL_BODY_UPCMG_MILE = "This is an automated email from FenmeNex®.\n\nMilestones due within {0} days\n\nProject: {1}\n{2}";
        /// <summary>
        /// Same layout as EMAIL_BODY_HOURS_EXCEED, but the amounts passed in are already formatted
        /// as currency.
        /// </summary>
        public const string EMAIL_BODY_COST_EXCEED = "This is an automated email from FenmeNex®.\n\nActual project costs exceed {0}% of the estimate.\n\nProject: {1}\nEstimate: {2}\n{3}% of Estimate: {4}\nActual: {5}";

        /// <summary>
        /// Used as both error and status text when the recipient has no address. Some callers
        /// append a space and the recipient's name.
        /// </summary>
        public const string EMAIL_NO_ADDR = "No email address for user";

        /// <summary>
        /// Short descriptions stored with email status records. EMAIL_TIME_HOURS is formatted with
        /// the expected hours, giving for example "Timesheet hours less than 37.50".
        /// </summary>
        public const string EMAIL_SUBMIT = "Submit Timesheet";
        public const string EMAIL_TIMEOFF = "Time off request";
        public const string EMAIL_CHECK_NOTIFY = "Checked for notification";
        public const string EMAIL_TIME_HOURS = "Timesheet hours less than {0}";
        /// <summary>
        /// These two use &lt;br&gt; line breaks, unlike the \n-separated email bodies above.
        /// </summary>
        public const string TW_WARN_LIMIT = "Warning limit: {0}%<br>New percentage: {1}%";
        public const string TW_ERROR_LIMIT = "Error limit: {0}%<br>New percentage: {1}%";

        /// <summary>
        /// Descriptions written to status records by the upcoming-task and due-task senders,
        /// whatever description the callers pass in.
        /// </summary>
        public const string EMAIL_UPCOMING_TASKS = "Upcoming tasks";
        public const string EMAIL_DUESOON_TASKS = "Tasks due soon";

        /// <summary>
        /// Only stores the shared context. No data is loaded until a method runs.
        /// </summary>
        public EmailNotifications(GlobalVars gv )
        {
            GlobalVars = gv;
        }
        //-----------------------------------------------------------
        // Send Notifications
        //-----------------------------------------------------------
        public void CheckSendToUsers(int iNotification, bool bAdminsOnly, string sSubject, string sBody, string sDescription, string sNotification )
        {
            // Look through all users
            BaseDataSet dataSet = new BaseDataSet(GlobalVars);
            // Queues the same subject and body to each non-workgroup user, or only admins when
            // bAdminsOnly is set, provided the user has an address and is opted into
            // iNotification.
            UserSet userSet =  dataSet.GetGlobalUserSet(false);
            EmailOutboxSet emailOutboxSet = new EmailOutboxSet(GlobalVars);

            int nUser = -1;
            foreach (DataRow row in userSet.Tables["Users"].Rows)
            {
                nUser++;


                string sName = row["User"].ToString();
                string sToUserId = row["GUID"].ToString();
                string sEmailId = row["ParentUID"].ToString();
                string active = row["Active"].ToString().ToLower();
                string bWorkgroup = row["Workgroup"].ToString();
                string bAdmin = row["Admin"].ToString();
                bool bActive = Globals.StringToBool(active);
                bool bIsWorkgroup = Globals.StringToBool(bWorkgroup);
                bool bIsAdmin = Globals.StringToBool(bAdmin);

                // skip workgroups
                if (bIsWorkgroup)
                    continue;

                if (bAdminsOnly)
                {
                    if (bIsAdmin == false)
                        continue;
                }

                // The sender defaults to the recipient. When GetNextEmailManager names someone,
                // that manager's GUID becomes the sender, so user U with manager M gets an email
                // from M to U.
                string sEmailFromUserId = sToUserId;
                string sNextEmailManager = userSet.GetNextEmailManager(sToUserId);
                if (!string.IsNullOrEmpty(sNextEmailManager))
                {
                    sEmailFromUserId = sNextEmailManager;
                }

                // Users without an address are skipped before any sender fallback is worked out.
                string sToEmail = userSet.GetValue(sToUserId, "Email");
                if (string.IsNullOrEmpty(sToEmail))
                    continue;

                // the email manager sends the email if there is one
                string sFromEmail = userSet.GetValue(sEmailFromUserId, "Email");
                // When the manager has no address, the message becomes a self-addressed email from
                // the user. The sender GUID and sender address are reset together so they stay
                // consistent.
                if (string.IsNullOrEmpty(sFromEmail))
                {
                    
                    // Sending email to user, which is the from user
                    sEmailFromUserId = sToUserId;
                    sFromEmail = sToEmail;
                }

                // The opt-in test is made against the recipient's id, not the sender's.
                if (userSet.HasEmailNotification(sToUserId, iNotification, true) == false)
                    continue;

                string sError = "";

                // The boolean result and sError are ignored, so one failed queue entry does not
                // stop the loop.
                emailOutboxSet.AddToOutbox(sEmailFromUserId, sToUserId, sFromEmail, sToEmail, sSubject, sBody, "", sNotification, out sError );
                // Sleep(0) gives up the rest of the thread's time slice to other ready threads
                // between queued emails.
                System.Threading.Thread.Sleep(0);

            }

            // we don't care if any fail

        }

        public void CheckSendToManagerOrAdmins(int iNotification, string sFromUserId, string sSubject, string sBody, string sDescription, string sNotification )
        {
            // Look through all users
            BaseDataSet dataSet = new BaseDataSet(GlobalVars);
            // Routes one message about sFromUserId. If that user has a next email manager, only
            // the manager receives it. Otherwise each admin other than the sender who has an
            // address and the iNotification opt-in receives it. The sender fields always belong to
            // the original user.
            EmailOutboxSet emailOutboxSet = new EmailOutboxSet(GlobalVars);
            UserSet userSet = dataSet.GetGlobalUserSet(false);

            // The sender's address is looked up once, before the loop, because it is the same for
            // every recipient.
            string sFromEmail = userSet.GetValue(sFromUserId, "Email");
            string sNextManager = userSet.GetNextEmailManager(sFromUserId);

            int nUser = -1;
            foreach (DataRow row in userSet.Tables["Users"].Rows)
            {
                nUser++;


                string sName = row["User"].ToString();
                string sToUserId = row["GUID"].ToString();
                string sEmailId = row["ParentUID"].ToString();
                string active = row["Active"].ToString().ToLower();
                string bWorkgroup = row["Workgroup"].ToString();
                string bAdmin = row["Admin"].ToString();
                bool bActive = Globals.StringToBool(active);
                bool bIsWorkgroup = Globals.StringToBool(bWorkgroup);
                bool bIsAdmin = Globals.StringToBool(bAdmin);

                // skip workgroups
                if (bIsWorkgroup && sNextManager.Length == 0)
                    continue;

                // With a manager, the row's own identity is discarded: the first row is repurposed
                // as the manager, and the loop stops at the second row. At most one email is
                // queued. For example, if the manager lacks an address, row 0 continues and row 1
                // hits the nUser > 0 break.
                if (sNextManager.Length > 0)
                {
                    // The email manager of the user gets the email
                    sToUserId = sNextManager;
                    if (nUser > 0)
                        break;
                }
                else
                {
                    // If not next manager then check the Admin flag
                    if (bIsAdmin == false)
                        continue;

                    // An admin who triggered the notice does not receive their own copy.
                    if (sFromUserId == sToUserId)
                        continue;
                }

                string sToEmail = userSet.GetValue(sToUserId, "Email");
                // In the admin branch, a skipped recipient does not end the loop, and the next
                // admin row is tried.
                if (sToEmail.Length == 0)
                    continue;

                if (userSet.HasEmailNotification(sToUserId, iNotification, true) == false)
                    continue;

                string sError = "";

                // this doesn't send email from the user/manager, it sends email to the manager
                emailOutboxSet.AddToOutbox(sFromUserId, sToUserId, sFromEmail, sToEmail, sSubject, sBody, "", sNotification, out sError);

                // Once the manager's email is queued, the loop ends immediately, before the yield
                // below.
                if (sNextManager.Length > 0)
                    break;

                System.Threading.Thread.Sleep(0);

            }

            // we don't care if any fail

        }

        //------------------------------------------------------------------------------------------
        // Timesheet Submitted
        //------------------------------------------------------------------------------------------

        public bool CheckSendTimesheetHasBeenSubmittedEmail(UserLogin UserLogin, DateTime TimesheetStartDate, DateTime TimesheetEndDate, out string sError)
        {
            // Notifies about a submitted timesheet for UserLogin's user over the given start and
            // end dates. Returns false when inputs or user data are missing, when the submitter
            // has UE_NO_TS_SUBMIT set, or on an exception (message in sError). Otherwise it
            // returns true, even if nothing was queued.
            sError = "";
            try
            {
                BaseDataSet dataSet = new BaseDataSet(GlobalVars);
                EmailOutboxSet emailOutboxSet = new EmailOutboxSet(GlobalVars);
                TaskSet taskSet = new TaskSet(GlobalVars);

                if (UserLogin == null)
                    return false;

                UserSet userSet = dataSet.GetUserSet(UserLogin.sUserId, false);
                if (userSet == null)
                    return false;

                UserSet globalUserSet = dataSet.GetGlobalUserSet(false);
                if (globalUserSet == null)
                    return false;

                DataTable dataTable = globalUserSet.Tables[globalUserSet.sDbTable];
                if (dataTable == null)
                    return false;

                double dHours = 0;
                // TaskSet sums the period's timesheet hours, which are shown with two decimals, so
                // 37.5 appears as "37.50" in the body.
                taskSet.QueryTimesheetHours(UserLogin.sUserId, TimesheetStartDate, TimesheetEndDate, true, out dHours);
                string sHours = dHours.ToString("F2");

                // Here a true result means the submitter opted out of submit notices, so nothing
                // is sent. The sense is the reverse of the recipient opt-in checks inside the
                // loop.
                if (globalUserSet.HasEmailNotification(UserLogin.sUserId, UserSet.UE_NO_TS_SUBMIT, true) == true)
                    return false;            

                // An empty manager id selects the admin branch in the loop. A non-empty one sends
                // the single email to that manager.
                string sManagerId = globalUserSet.GetNextEmailManager(UserLogin.sUserId);

                UserSet managerUserSet = dataSet.GetUserSet(sManagerId, false);
                string sManagerName = "";
                if (managerUserSet != null)
                    sManagerName = managerUserSet.GetName();

                // The email always comes from the submitter's GUID and address, whoever receives
                // it.
                string sFromUserGuid = UserLogin.sUserId;
                string sFromEmail = userSet.GetEmail();

                string sStartDate = TimesheetStartDate.ToShortDateString();
                string sEndDate = TimesheetEndDate.ToShortDateString();

                string sNotification = UserSet.UE_SUBMIT_TIMESHEET.ToString();
                string sDescription = EMAIL_SUBJECT_SUBMIT;

                string sBody;
                string sBodyName = userSet.GetName();
                // The submitted time is the server's local clock at the moment of the call,
                // formatted by the current culture.
                sBody = string.Format(EMAIL_BODY_SUBMIT, sBodyName, sHours, DateTime.Now.ToString(), sStartDate + " - " + sEndDate);

                int nEmailForManagerOnce = 0;

                // Walks the global user table. Because sManagerId is fixed for the whole call,
                // every pass takes the same branch below.
                foreach (DataRow row in dataTable.Rows)
                {
                    string sToUserId = row["GUID"].ToString();

                    UserSet UserSetTo = dataSet.GetUserSet(sToUserId, false);

                    // In the manager branch the row only drives the loop. Its user is replaced by
                    // the manager, and the break after AddToOutbox ends the loop once the
                    // manager's email is queued.
                    if (false == string.IsNullOrEmpty(sManagerId))
                    {
                        // If there is an email manager, then make sure the manager is the 
                        // one who gets the email once only
                        sToUserId = sManagerId;
                        UserSetTo = dataSet.GetUserSet(sToUserId, false);
                        if (nEmailForManagerOnce > 0)
                            break;
                    }
                    else
                    {
                        // If not an email manager, make sure it's an admin
                        if (false == UserSetTo.IsAdmin())
                            continue;
                        // Skip yourself
                        if (string.Compare(UserLogin.sUserId, sToUserId, true) == 0)
                            continue;
                    }
                    
                    string sToEmail = UserSetTo.GetEmail();

                    if (string.IsNullOrEmpty(sToEmail))
                        continue;

                    // Skip if the set email notification for this user is false
                    if (globalUserSet.HasEmailNotification(sToUserId, UserSet.UE_SUBMIT_TIMESHEET, true) == false)
                        continue;

                    // The recipient id passed to the outbox is the GUID read from the recipient's
                    // own record, not the raw row value.
                    sToUserId = UserSetTo.GetGUID();

                    // Each AddToOutbox call overwrites sError, so only the last attempt's message
                    // remains. The method still returns true.
                    emailOutboxSet.AddToOutbox(sFromUserGuid, sToUserId, sFromEmail, sToEmail, sDescription, sBody, "", sNotification, out sError);

                    if (string.IsNullOrEmpty(sManagerId) == false)
                        break;

                    // Counts queued admin emails. It is reached only in the admin branch, because
                    // the manager branch breaks just above.
                    nEmailForManagerOnce++;

                    System.Threading.Thread.Sleep(0);

                }
            }
            catch (System.Exception e)
            {
                sError = e.Message;
                return false;
            }

            return true;

        }

        //------------------------------------------------------------------------------------------
        // When a task gets completed
        //------------------------------------------------------------------------------------------
        public void CheckSendCompletedTask(string sFromUserId, string sProjectTaskId)
        {
            // Emails each assigned user once a task is marked complete, skipping the user who
            // completed it and any group entries. Nothing happens if either id is empty, the task
            // id does not resolve to exactly one record, or Completed is false.
            if (string.IsNullOrEmpty(sFromUserId))
                return;

            if (string.IsNullOrEmpty(sProjectTaskId))
                return;

            BaseDataSet dataSet = new BaseDataSet(GlobalVars);
            EmailOutboxSet emailOutboxSet = new EmailOutboxSet(GlobalVars);

            // GetNumRecords must be exactly 1, so a missing or ambiguous task id ends the call
            // before any user data is read.
            ProjectTaskSet projectTaskSet = dataSet.GetProjectTaskSet(sProjectTaskId, true);
            if (projectTaskSet.GetNumRecords() != 1)
                return;

            UserSet globalUserSet = dataSet.GetGlobalUserSet(false);
            if (globalUserSet == null)
                return;

            bool bCompleted = Globals.StringToBool(projectTaskSet.GetValue("Completed"));
            if (bCompleted == false)
                return;

            List<string> assignedUsers = new List<string>();
            // Fills assignedUsers from the task's assignments. An empty list ends the call before
            // the body is built.
            projectTaskSet.GetAssignedUsersAsActualUsers(out assignedUsers);

            if (assignedUsers.Count == 0)
                return;

            string sFromUsername = globalUserSet.GetValue(sFromUserId, "User");
            string sFromEmail = globalUserSet.GetValue(sFromUserId, "Email");

            // Make the body
            string sTaskName = projectTaskSet.GetValue("Name");
            string sProjectName = dataSet.GetProjectName(projectTaskSet.GetValue("ProjectID"));
            string sClientName = dataSet.GetClientName(projectTaskSet.GetValue("ClientID"));
            // ActualWork is divided by 3600 to give hours. For example, a stored 5400 becomes 1.5
            // and is shown as "1.50h".
            double n = Globals.StringToDouble(projectTaskSet.GetValue("ActualWork")) / 3600.0;
            string sActualWork = n.ToString("F2")+"h";

            // A task whose project name lookup comes back null or empty is labelled "All projects"
            // in the body.
            if (sProjectName == null || sProjectName.Length == 0)
                sProjectName = "All projects";

            // Settings
            string sNotification = UserSet.UE_TASK_COMPLETED.ToString();
            string sSubject = "FenmeNex®: Task completed";
            string sBody = string.Format("This is an automated email from FenmeNex®.\n\nThe following task has been marked as complete.\n\nTask: {0}\nProject: {1}\nClient: {2}\nUser: {3}\nActual work: {4}", sTaskName, sProjectName, sClientName, sFromUsername, sActualWork);

            for (int n1 = 0; n1 < assignedUsers.Count; n1++)
            {
                string sUserId = assignedUsers[n1].ToString();

                // The compare ignores case, so the completer is skipped even when the GUID casing
                // differs.
                if (string.Compare(sUserId, sFromUserId, true) == 0)
                    continue;

                // Ids that no longer resolve to a user set are skipped silently.
                UserSet userSet = dataSet.GetUserSet(sUserId, false);
                if (userSet != null)
                {
                    // Ignore groups:
                    if (userSet.IsGroup())
                        continue;

                    string sToEmail = userSet.GetValue("Email");
                    if (string.IsNullOrEmpty(sToEmail) == false)
                    {
                        string sError = "";
                        // Each assignee gets a separate outbox entry. Send errors are discarded.
                        emailOutboxSet.AddToOutbox(sFromUserId, sUserId, sFromEmail, sToEmail, sSubject, sBody, "", sNotification, out sError);
                        System.Threading.Thread.Sleep(0);
                    }
                }
            }
        }

        //--------------------------------------------------------
        // Send unsubmitted timesheet request for all users with email & enabled
        //--------------------------------------------------------
        public bool CheckSendUnsubmittedTimesheetEmails(UserLogin UserLogin, out string sError)
        {
            // An admin-only periodic check. For last week, from Globals.LastWeek to
            // Globals.ThisWeek of the login's week start, it reminds each active, opted-in,
            // non-workgroup user who has no timesheet. Returns false for a missing or non-admin
            // login, an empty user table or an exception, and true otherwise.
            sError = "";

            if (UserLogin == null || !UserLogin.bAdmin )
                return false;

            System.Threading.Thread.Sleep(0);
            try
            {
                BaseDataSet dataSet = new BaseDataSet(GlobalVars);

                DateTime dtNow = DateTime.Now;
                // The status record is keyed on the end date (the start of this week), while the
                // timesheet lookup and the email body use the start of last week.
                DateTime dtTimesheetDate = Globals.LastWeek(UserLogin.WeekStart );
                DateTime dtTimesheetEndDate = Globals.ThisWeek(UserLogin.WeekStart);

                string sStartDate = dtTimesheetDate.ToShortDateString();
                string sEndDate = dtTimesheetEndDate.ToShortDateString();

                // The notification code doubles as the status record's notification key, so these
                // reminders are tracked apart from other notices.
                string sNotification = UserSet.UE_NOT_SUBMITED.ToString();
                string sDescription = UserSet.UE_NAME_NOT_SUBMITED;
                string sEmailMarksId = "";
                bool bError = false;
                // These ref and out targets are declared once, outside the loop, and shared by
                // every GetStatus call. Only bHasTimesheet is read afterwards.
                bool bHasTimesheet = false;
                int nRejected = 0;
                int nTotalRejected = 0;
                bool bTimesheetLocked = false;
                string sTimesheetLockReason = "";
                string sEmailSent = "";
                string sStatusCode = "";
                string sApprovalTime = "";
                string sApprovalNotes = "";
                string sSatusCode = "";
                string sNotes = "";

                UserSet userSetGeneral = dataSet.GetGlobalUserSet(false);
                // Uses the table named by sDbTable. A missing or empty table returns false,
                // because there is no one to check.
                DataTable dataTable = userSetGeneral.Tables[userSetGeneral.sDbTable];
                if (dataTable == null)
                    return false;
                if (dataTable.Rows.Count == 0)
                    return false;

                // Look through all users
                foreach(DataRow row in dataTable.Rows )                           
                {
                    string sToUserId = row["GUID"].ToString();
                    string sName = row["User"].ToString();
                    bool bIsWorkgroup = Globals.StringToBool(row["Workgroup"].ToString());
                    bool bActive = Globals.StringToBool(row["Active"].ToString());

                    // skip workgroups
                    if (bIsWorkgroup)
                        continue;

                    if (!bActive)
                        continue;

                    // see if this user wants to be notified about unsubmitted timesheets
                    if (userSetGeneral.HasEmailNotification(sToUserId, UserSet.UE_NOT_SUBMITED, true) == false)
                        continue;

                    // if it doesn't exist yet, make an entry; go on only if the email hasn't been sent yet
                    bool bEmailSent = true;
                    // The key is the user, the week end date and the notification code.
                    // sDescription and sEmailMarksId are replaced by the record's values, and
                    // sEmailMarksId is the id that SendTimesheetSubmitEmail later marks.
                    EmailStatusSet emailStatusSet = new EmailStatusSet(GlobalVars);
                    if (emailStatusSet.CheckAndSetStatus(sToUserId, dtTimesheetEndDate, sNotification, out sDescription, true, dtTimesheetEndDate, out sEmailMarksId, out bEmailSent) && !bEmailSent)
                    {
                        // now check the timesheet for existence
                        TimesheetSet timesheetSet = new TimesheetSet(GlobalVars);
                        // GetStatus is asked about last week's start date. Only a true return with
                        // bHasTimesheet false leads to a reminder, so a failed lookup sends
                        // nothing.
                        if (timesheetSet.GetStatus(dtTimesheetDate, sToUserId, bError, out sStatusCode, ref bHasTimesheet, ref nRejected, ref nTotalRejected,
                            ref bTimesheetLocked, ref sTimesheetLockReason, ref sEmailSent, ref sApprovalTime, ref sApprovalNotes, ref sSatusCode, ref sNotes) == true)
                        {
                            // send if the timesheet wasn't submitted
                            if (!bHasTimesheet)
                            {
                                // Passes the record id from CheckAndSetStatus so the send can mark
                                // this week's record. sError keeps only the most recent failure.
                                SendTimesheetSubmitEmail(UserLogin, sToUserId, dtTimesheetDate, sNotification, sEmailMarksId, out sError);
                            }
                        }
                    }

                    System.Threading.Thread.Sleep(0);

                } // for

            }
            catch (System.Exception e)
            {
                sError = e.Message;
                return false;
            }

            return true;
        }

        // email timesheet has not been submitted
        private bool SendTimesheetSubmitEmail(UserLogin UserLogin, string sToUserId, DateTime TimesheetDate, string sNotification, string sEmailStatusRecordId, out string sError)
        {
            // Queues one unsubmitted-timesheet reminder to sToUserId and records the outcome on
            // sEmailStatusRecordId. Returns true once the status is written, even if no email was
            // queued. Returns false for a missing login or user set, or on an exception.
            sError = "";
            if (UserLogin == null)
                return false;

            BaseDataSet dataSet = new BaseDataSet(GlobalVars);
            EmailOutboxSet emailOutboxSet = new EmailOutboxSet(GlobalVars);

            UserSet globalUserSet = dataSet.GetGlobalUserSet(false);
            if (globalUserSet == null)
                return false;

            try
            {
                UserSet userSetTo = dataSet.GetUserSet(sToUserId, false);
                if (userSetTo == null)
                    return false;

                string sToName = userSetTo.GetName();
                // By default the reminder comes from the logged-in admin's name, address and GUID.
                string sFromName = UserLogin.sUsername;
                string sFromEmailAddr = UserLogin.sEmail;
                string sFromUserGuid = UserLogin.sUserId;

                // If the recipient's next email manager loads, the manager becomes the sender. The
                // address comes from GetEmailFrom, falling back to GetEmail when that is empty,
                // and the GUID comes from the manager's record.
                string sManagerId = globalUserSet.GetNextEmailManager(sToUserId);
                UserSet newUser = dataSet.GetUserSet(sManagerId, false);
                if (null != newUser)
                {
                    sFromEmailAddr = newUser.GetEmailFrom();

                    if (string.IsNullOrEmpty(sFromEmailAddr))
                        sFromEmailAddr = newUser.GetEmail();

                    sFromUserGuid = newUser.GetGUID();
                }

                string sStartDate = TimesheetDate.ToShortDateString();

                bool bSent = false;
                string sSubject = EMAIL_SUBJECT_NOTSUB;
                string sBody = string.Format(EMAIL_BODY_NOTSUB, sToName, sStartDate);

                string sToEmail = userSetTo.GetEmail();
                string sDescription = EMAIL_SUBMIT;

                // With no address, nothing is queued, and sError becomes EMAIL_NO_ADDR followed by
                // a space and the recipient's name.
                if (!string.IsNullOrEmpty(sToEmail))
                {
                    bSent = emailOutboxSet.AddToOutbox(sFromUserGuid, sToUserId, sFromEmailAddr, sToEmail, sSubject, sBody, "", sDescription, out sError);
                }
                else
                {
                    sError = EMAIL_NO_ADDR + " " + sToName;
                }

                // The status text is the error message, or EMAIL_SUCCESS when the email was queued
                // with no error. A queued email that still set sError is recorded with that error
                // text.
                string sEmailStatus = sError;

                if ((bSent == true) && (string.IsNullOrEmpty(sError)))
                {
                    sEmailStatus = EMAIL_SUCCESS;
                }

                EmailStatusSet emailStatusSet = new EmailStatusSet(GlobalVars);
                // Marks the record claimed earlier with the recipient, the sender actually used,
                // the EMAIL_SUBMIT description, the status text and the bSent flag.
                emailStatusSet.SetStatus(sEmailStatusRecordId, sToUserId, sFromUserGuid, sNotification, sDescription, sEmailStatus, bSent);

                System.Threading.Thread.Sleep(0);

                return true;
            }
            catch (System.Exception e)
            {
                sError = e.Message;
                return false;

            }

        }


        public void CheckSendTimesheetWeeklyHoursEmails(UserLogin UserLogin, out string sError)
        {
            // Runs the weekly hours check once per threshold: six "below" levels (40, 37.5, 35,
            // 30, 25 and 20 hours) and three "above" levels (40, 45 and 50). Each level has its
            // own code and status record. For example, 33 hours can trigger below-40, below-37.5
            // and below-35 for a user subscribed to all three, but not below-30.
            sError = "";
            string sErr = "";

            // CheckAddToError gathers each run's error, so sError ends up as a CRLF-separated list
            // of the non-empty messages.
            CheckSendTimesheetWeeklyHoursEmails(UserLogin, UserSet.UE_BELOW_40HOURS, UserSet.UE_NAME_BELOW_40HOURS, 40, true, out sErr); CheckAddToError(sErr, ref sError);
            CheckSendTimesheetWeeklyHoursEmails(UserLogin, UserSet.UE_BELOW_37HOURS, UserSet.UE_NAME_BELOW_37HOURS, 37.5, true, out sErr); CheckAddToError(sErr, ref sError);
            CheckSendTimesheetWeeklyHoursEmails(UserLogin, UserSet.UE_BELOW_35HOURS, UserSet.UE_NAME_BELOW_35HOURS, 35, true, out sErr); CheckAddToError(sErr, ref sError);
            CheckSendTimesheetWeeklyHoursEmails(UserLogin, UserSet.UE_BELOW_30HOURS, UserSet.UE_NAME_BELOW_30HOURS, 30, true, out sErr); CheckAddToError(sErr, ref sError);
            CheckSendTimesheetWeeklyHoursEmails(UserLogin, UserSet.UE_BELOW_25HOURS, UserSet.UE_NAME_BELOW_25HOURS, 25, true, out sErr); CheckAddToError(sErr, ref sError);
            CheckSendTimesheetWeeklyHoursEmails(UserLogin, UserSet.UE_BELOW_20HOURS, UserSet.UE_NAME_BELOW_20HOURS, 20, true, out sErr); CheckAddToError(sErr, ref sError);
            CheckSendTimesheetWeeklyHoursEmails(UserLogin, UserSet.UE_ABOVE_40HOURS, UserSet.UE_NAME_ABOVE_40HOURS, 40, false, out sErr); CheckAddToError(sErr, ref sError);
            CheckSendTimesheetWeeklyHoursEmails(UserLogin, UserSet.UE_ABOVE_45HOURS, UserSet.UE_NAME_ABOVE_45HOURS, 45, false, out sErr); CheckAddToError(sErr, ref sError);
            CheckSendTimesheetWeeklyHoursEmails(UserLogin, UserSet.UE_ABOVE_50HOURS, UserSet.UE_NAME_ABOVE_50HOURS, 50, false, out sErr); CheckAddToError(sErr, ref sError);

        }

        public void CheckSendTimesheetDailyHoursEmails(UserLogin UserLogin, out string sError)
        {
            // The daily check delegates to the yesterday-hours routine, and its boolean result is
            // discarded.
            CheckSendTimesheetYesterdayHoursEmails(UserLogin, out sError);
        }

        /// <summary>
        /// Appends only non-empty messages and puts CRLF between entries. Starting from "", adding
        /// "A" gives "A", and then adding "B" gives "A\r\nB".
        /// </summary>
        private void CheckAddToError(string sError, ref string sAllErrors)
        {
            if (string.IsNullOrEmpty(sError))
                return;

            if (!string.IsNullOrEmpty(sAllErrors))
                sAllErrors += "\r\n";

            sAllErrors += sError;
        }

        private bool CheckSendTimesheetWeeklyHoursEmails(UserLogin UserLogin, int iNotification, string sDescription, double dExpectHours, bool bCheckForLessHours, out string sError)
        {
            // Checks last week's hours for each active, non-group user subscribed to
            // iNotification. It queues an hours email when the total is below dExpectHours
            // (bCheckForLessHours true) or above it (false). Only an admin login proceeds. Returns
            // false on missing data or an exception, and true otherwise.
            sError = "";

            System.Threading.Thread.Sleep(0);

            try
            {
                BaseDataSet dataSet = new BaseDataSet(GlobalVars);

                if (UserLogin == null)
                    return false;

                if (!UserLogin.bAdmin)
                    return false;

                UserSet fromUserSet = dataSet.GetUserSet(UserLogin.sUserId, false);
                if (fromUserSet == null)
                    return false;

                UserSet globalUserSet = dataSet.GetGlobalUserSet(false);
                if (globalUserSet == null)
                    return false;

                DataTable dataTable = globalUserSet.Tables[globalUserSet.sDbTable];
                if (dataTable == null)
                    return false;

                // The week bounds come from the login's configured week start. Status records are
                // keyed on dtEndLastWeek, while the email shows dtLastWeek.
                DateTime dtLastWeek = Globals.LastWeek(UserLogin.WeekStart);
                DateTime dtEndLastWeek = Globals.ThisWeek(UserLogin.WeekStart);

                string sStartDate = dtLastWeek.ToShortDateString();
                string sEndDate = dtEndLastWeek.ToShortDateString();

                // The threshold's code, as text, is the status key, which keeps each level's
                // record separate.
                string sNotification = iNotification.ToString();
                string sDescription2 = dExpectHours.ToString("F2");

                string sEmailStatusRecordGuid;

                // Iterate through all users
                foreach (DataRow row in dataTable.Rows)
                {
                    string sToUserId = row["GUID"].ToString();

                    UserSet toUserSet = dataSet.GetUserSet(sToUserId, false);
                    if (toUserSet == null)
                        continue;

                    string sName = toUserSet.GetName();

                    if (toUserSet.IsGroup() == true)
                        continue;

                    if (toUserSet.IsActive() == false)
                        continue;

                    // Skip if the set email notification for this user is false
                    if (globalUserSet.HasEmailNotification(sToUserId, iNotification, true) == false)
                        continue;

                    // there should be only one per week per user
                    string sStatusDescription = "";
                    bool bEmailSent = true;
                    EmailStatusSet emailStatusSet = new EmailStatusSet(GlobalVars);
                    // The key is the user, the end of last week and this level's code, so each
                    // level is sent at most once per user per week, independently of the other
                    // levels.
                    if ((emailStatusSet.CheckAndSetStatus(sToUserId, dtEndLastWeek, sNotification, out sStatusDescription, 
                        true, dtEndLastWeek, out sEmailStatusRecordGuid, out bEmailSent) == true) && (!bEmailSent))
                    {
                        double dHours = 0;
                        // Hours are queried over the seven days from last week's start. If the
                        // query returns false, neither branch below runs.
                        bool bGetHours = GetLastWeekHours(UserLogin, sToUserId, out dHours);

                        // For timesheet having less hours
                        if (bGetHours && bCheckForLessHours && (dHours < dExpectHours))
                        {
                            // The test is strictly less than: with 37.5 expected, 36.25 hours
                            // sends an email and 37.50 does not.
                            SendTimesheetHoursEmail(UserLogin, sToUserId, dtLastWeek, sNotification, sDescription, dExpectHours, bCheckForLessHours, dHours, sEmailStatusRecordGuid, out sError);
                        }

                        // or more hours
                        if (bGetHours && (!bCheckForLessHours) && (dHours > dExpectHours))
                        {
                            // The test is strictly greater than: with 45 expected, 45.00 hours
                            // sends nothing and 45.25 sends an email.
                            SendTimesheetHoursEmail(UserLogin, sToUserId, dtLastWeek, sNotification, sDescription, dExpectHours, bCheckForLessHours, dHours, sEmailStatusRecordGuid, out sError);
                        }
                    }

                    System.Threading.Thread.Sleep(0);

                } // for

            }
            catch (System.Exception e)
            {
                sError = e.Message;
                return false;
            }

            return true;
        }

        private bool SendTimesheetHoursEmail(UserLogin UserLogin, string sUserId, DateTime TimesheetDate, string sNotification, string sDescription, double dExpectHours, bool bCheckForLessHours, double dActaulHours, string sStatusRecordGuid, out string sError)
        {
            // Builds the under-hours or over-hours email for sUserId and records the outcome on
            // sStatusRecordGuid. Both the weekly check and the yesterday check use it. Returns
            // true after the status is written, and false for a missing or non-admin login,
            // missing user sets, or an exception.
            sError = "";

            try
            {
                if (UserLogin == null)
                    return false;

                if (!UserLogin.bAdmin)
                    return false;

                BaseDataSet dataSet = new BaseDataSet(GlobalVars);              
                EmailOutboxSet emailOutboxSet = new EmailOutboxSet(GlobalVars);

                // The sender is always the logged-in admin's own record here, unlike the
                // unsubmitted reminder, which switches to the email manager.
                UserSet fromUserSet = dataSet.GetUserSet(UserLogin.sUserId, false);
                if (fromUserSet == null)
                    return false;

                UserSet userSetTo = dataSet.GetUserSet(sUserId, false);
                if (userSetTo == null)
                    return false;

                string sToName = userSetTo.GetName();
                string sToUserGuid = userSetTo.GetGUID();
                string sToEmail = userSetTo.GetEmail();

                string sFromName = fromUserSet.GetName();
                string sFromEmailAddr = fromUserSet.GetEmail();
                string sFromUserGuid = fromUserSet.GetGUID();

                string sStartDate = TimesheetDate.ToShortDateString();

                bool bSent = false;
                string sSubject = EMAIL_SUBJECT_HOURS;
                string sBody;
                string sEmployeeHours = dActaulHours.ToString("F2");
                string sExpectHours = dExpectHours.ToString("F2");
                // The check time uses the local clock in short date and short time form.
                string sDateTime = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();

                if (bCheckForLessHours == true)
                {
                    sBody = string.Format(EMAIL_BODY_INSUFICIFIENT_HOURS, sToName, sStartDate, sExpectHours, sEmployeeHours, sDateTime);
                }
                else
                {
                    sBody = string.Format(EMAIL_BODY_OVER, sToName, sStartDate, sExpectHours, sEmployeeHours, sDateTime);
                }

                // The incoming sDescription is replaced. Both directions record "Timesheet hours
                // less than" plus the expected hours, so an expected 40 gives "Timesheet hours
                // less than 40.00".
                sDescription = string.Format(EMAIL_TIME_HOURS, sExpectHours);

                if (!string.IsNullOrEmpty(sToEmail))
                {
                    bSent = emailOutboxSet.AddToOutbox(sFromUserGuid, sToUserGuid, sFromEmailAddr, sToEmail, sSubject, sBody, "", sNotification, out sError);
                }
                else
                {
                    sError = EMAIL_NO_ADDR + " " + sToName;
                }

                string sEmailStatus = sError;

                if ((bSent == true) && (string.IsNullOrEmpty(sError)))
                {
                    sEmailStatus = EMAIL_SUCCESS;
                }

                EmailStatusSet emailStatusSet = new EmailStatusSet(GlobalVars);
                // The status is written against sUserId as passed in, while the outbox entry uses
                // the GUID read from the recipient's record.
                emailStatusSet.SetStatus(sStatusRecordGuid, sUserId, sFromUserGuid, sNotification, sDescription, sEmailStatus, bSent);

                System.Threading.Thread.Sleep(0);
            }
            catch (System.Exception e)
            {
                sError = e.Message;
                return false;
            }

            return true;
        }

        private bool CheckSendTimesheetYesterdayHoursEmails(UserLogin UserLogin, out string sError)
        {
            // A daily check. For each active, non-group user subscribed to UE_YESTERDAY_BELOW with
            // hours scheduled yesterday, it compares the hours logged yesterday with the schedule.
            // It sends an under-hours email when fewer were logged. At most one status record is
            // claimed per user per day.
            sError = "";

            System.Threading.Thread.Sleep(0);

            try
            {
                BaseDataSet dataSet = new BaseDataSet(GlobalVars);

                if (UserLogin == null)
                    return false;

                if (!UserLogin.bAdmin)
                    return false;

                UserSet fromUserSet = dataSet.GetUserSet(UserLogin.sUserId, false);
                if (fromUserSet == null)
                    return false;

                UserSet globalUserSet = dataSet.GetGlobalUserSet(false);
                if (globalUserSet == null)
                    return false;

                DataTable dataTable = globalUserSet.Tables[globalUserSet.sDbTable];
                if (dataTable == null)
                    return false;

                DateTime dtNow = Globals.GetToday();
                DateTime dtYesterday = Globals.GetYesterday();

                string sStartDate = dtYesterday.ToShortDateString();

                string sNotification = UserSet.UE_YESTERDAY_BELOW.ToString();

                string sEmailStatusRecordGuid;

                // Iterate through all users
                foreach (DataRow row in dataTable.Rows)
                {
                    string sToUserId = row["GUID"].ToString();

                    UserSet toUserSet = dataSet.GetUserSet(sToUserId, false);
                    if (toUserSet == null)
                        continue;

                    string sName = toUserSet.GetName();

                    if (toUserSet.IsGroup() == true)
                        continue;
                    if (toUserSet.IsActive() == false)
                        continue;

                    // Skip if the set email notification for this user is false
                    if (globalUserSet.HasEmailNotification(sToUserId, UserSet.UE_YESTERDAY_BELOW, true) == false)
                        continue;

                    // what should they have done yesterday?
                    ScheduleSet scheduleSet = new ScheduleSet(GlobalVars);
                    // Scheduled hours come from ScheduleSet over the span from yesterday to today.
                    // Zero or less skips the user before any status record is created.
                    double dHoursScheduled = scheduleSet.GetScheduledHours(sToUserId, dtYesterday, dtNow);
                    string sHoursScheduled = dHoursScheduled.ToString("F2");
                    if (dHoursScheduled <= 0)
                        continue;

                    // there should be only one per day per user
                    string sStatusDescription = "";
                    bool bEmailSent = true;
                    EmailStatusSet emailStatusSet = new EmailStatusSet(GlobalVars);
                    // The key is the user, yesterday's date and the UE_YESTERDAY_BELOW code.
                    if ((emailStatusSet.CheckAndSetStatus(sToUserId, dtYesterday, sNotification, out sStatusDescription,
                        true, dtYesterday, out sEmailStatusRecordGuid, out bEmailSent) == true) && (!bEmailSent))
                    {
                        double dHours = 0;
                        // For example, 8.00 scheduled and 6.50 logged sends an email, while 8.00
                        // logged does not. The scheduled value is passed on as the expected hours.
                        if (GetYesterdayHours(sToUserId, out dHours) && (dHours < dHoursScheduled))
                        {
                            // UE_NAME_YESTERDAY_BELOW is passed as the description, but
                            // SendTimesheetHoursEmail replaces it with the "less than" text before
                            // recording.
                            SendTimesheetHoursEmail(UserLogin, sToUserId, dtYesterday, sNotification, UserSet.UE_NAME_YESTERDAY_BELOW, dHoursScheduled, true, dHours, sEmailStatusRecordGuid, out sError);
                        }
                    }

                    System.Threading.Thread.Sleep(0);

                } // for

            }
            catch (System.Exception e)
            {
                sError = e.Message;
                return false;
            }

            return true;
        }

        private bool GetYesterdayHours(string sUserId, out double dHours)
        {
            // Sums timesheet hours from yesterday to the following day and returns the query's
            // success flag. dHours starts at 0.
            dHours = 0;
            DateTime dtYesterday = Globals.GetYesterday();
            TaskSet taskSet = new TaskSet(GlobalVars);
            return taskSet.QueryTimesheetHours(sUserId, dtYesterday, dtYesterday.AddDays(1), true, out dHours);
        }

        private bool GetLastWeekHours(UserLogin UserLogin, string sUserId, out double dHours)
        {
            // The window starts at last week's start for the login's week start and spans seven
            // days, the week the weekly status records are keyed on.
            dHours = 0;

            DateTime dtLastWeek = Globals.LastWeek(UserLogin.WeekStart);
            TaskSet taskSet = new TaskSet(GlobalVars);
            return taskSet.QueryTimesheetHours(sUserId, dtLastWeek, dtLastWeek.AddDays(7), true, out dHours);
        }

        //--------------------------------------------------------
        // ONE Send list of unsubmitted timesheet request for all users
        //--------------------------------------------------------
        public bool CheckSendListOfUnsubmittedTimesheetsEmails(UserLogin UserLogin, out string sError)
        {
            // An admin-only weekly digest. Each active admin subscribed to UE_ALLNOT_SUBMITED gets
            // one email listing active direct reports with no timesheet for last week. Every
            // digest is sent from the logged-in admin.
            sError = "";

            if (UserLogin == null)
                return false;
            if (!UserLogin.bAdmin)
                return false;

            System.Threading.Thread.Sleep(0);
            try
            {
                BaseDataSet dataSet = new BaseDataSet(GlobalVars);
                EmailOutboxSet emailOutboxSet = new EmailOutboxSet(GlobalVars);

                UserSet fromUserSet = dataSet.GetUserSet(UserLogin.sUserId, false);
                if (fromUserSet == null)
                    return false;

                bool bSent = false;

                string sFromName = fromUserSet.GetName();
                string sFromEmailAddr = fromUserSet.GetEmail();
                string sFromUserGuid = fromUserSet.GetGUID();

                DateTime dtLastWeek = Globals.LastWeek(UserLogin.WeekStart);
                DateTime dtEndLastWeek = Globals.ThisWeek(UserLogin.WeekStart);
                string sStartDate = dtLastWeek.ToShortDateString();
                string sEndDate = dtEndLastWeek.ToShortDateString();

                string sNotification = UserSet.UE_ALLNOT_SUBMITED.ToString();
                string sDescription = UserSet.UE_ALLNOT_SUBMITED.ToString();
                string sEmailMarkStatusGuid = "";

                UserSet g_userSet = dataSet.GetGlobalUserSet(false);
                // Reads the first table of the global user set, rather than the sDbTable lookup
                // used elsewhere. A set with no tables returns false.
                if (g_userSet.Tables == null || g_userSet.Tables.Count == 0)
                    return false;

                DataTable dataTable = g_userSet.Tables[0];

                // Look through managers
                foreach (DataRow rowManager in dataTable.Rows)
                {
                    string sToManagerId = rowManager["GUID"].ToString();

                    UserSet toManagerUserSet = dataSet.GetUserSet(sToManagerId, false);
                    if (toManagerUserSet == null)
                        continue;

                    string sToManagerName = toManagerUserSet.GetName();

                    if (toManagerUserSet.IsGroup() == true)
                        continue;
                    if (toManagerUserSet.IsActive() == false)
                        continue;
                    // Only admins are treated as managers here, so a non-admin with direct reports
                    // gets no digest.
                    if (toManagerUserSet.IsAdmin() == false) // not an administrator
                        continue;
                    if (g_userSet.HasEmailNotification(sToManagerId, UserSet.UE_ALLNOT_SUBMITED, true) == false) // admin not notified
                        continue;

                    // check email status table
                    bool bEmailSent = true;
                    EmailStatusSet emailStatusSet = new EmailStatusSet(GlobalVars);
                    // Claims this admin's record for the week end date. A failed claim or an
                    // already sent digest skips the admin before the inner scan.
                    if (emailStatusSet.CheckAndSetStatus(sToManagerId, dtEndLastWeek, sNotification, out sDescription, true, dtEndLastWeek, out sEmailMarkStatusGuid, out bEmailSent) == false)
                        continue;

                    // skip if the email was already sent
                    if (bEmailSent)
                        continue;

                    string sNames = "";

                    // look through all the users who report to this manager
                    foreach (DataRow rowUser in dataTable.Rows)                           
                    {
                        // For each admin, the whole user table is scanned again, loading a user
                        // set for every row.
                        string sToUserId = rowUser["GUID"].ToString();

                        UserSet toUserSet = dataSet.GetUserSet(sToUserId, false);
                        if (toUserSet == null)
                            continue;

                        string sFromUsername = toUserSet.GetName();

                        if (toUserSet.IsGroup() == true)
                            continue;
                        if (toUserSet.IsActive() == false)
                            continue;
                        // The admin's own row is excluded, using a compare that ignores case.
                        if (string.Compare(sToManagerId, sToUserId, true) == 0)
                            continue;
                        // The direct-report test compares the user's manager id with the admin's
                        // GUID. This compare is case-sensitive, unlike the self check above, so
                        // the ids must match exactly.
                        if (string.Compare(sToManagerId, toUserSet.GetManagerId()) != 0)
                            continue;

                        // now check the timesheet for existence
                        bool bError = false;
                        bool bHasTimesheet = false;
                        int nRejected = 0;
                        int nTotalRejected = 0;
                        bool bTimesheetLocked = false;
                        string sStatusCode = "";
                        string sTimesheetLockReason = "";
                        string sEmailSent = "";
                        string sApprovalTime = "";
                        string sApprovalNotes = "";
                        string sSatusCode = "";
                        string sNotes = "";

                        TimesheetSet timesheetSet = new TimesheetSet(GlobalVars);
                        if (timesheetSet.GetStatus(dtLastWeek, sToUserId, bError, out sStatusCode, ref bHasTimesheet, ref nRejected, ref nTotalRejected,
                            ref bTimesheetLocked, ref sTimesheetLockReason, ref sEmailSent, ref sApprovalTime, ref sApprovalNotes, ref sSatusCode, ref sNotes) == true)
                        {
                            // list the user if the timesheet wasn't submitted
                            if (!bHasTimesheet)
                            {
                                // Names are joined with CRLF, so two reports give "A\r\nB", which
                                // fits the \r\n layout of EMAIL_BODY_ALLNOTSUBMITTED.
                                if (sNames.Length > 0)
                                    sNames += "\r\n";
                                sNames += sFromUsername;
                            }
                        }

                        System.Threading.Thread.Sleep(0);

                    } // end of looking through user

                    // All the names of the people that didn't submit last week
                    if (sNames.Length > 0)
                    {
                        // With no missing timesheets, nothing is queued and SetStatus is not
                        // called for this admin.
                        string sSubject = EMAIL_SUBJECT_ALLNOTSUBMITTED;
                        // The body shows only the start date of last week.
                        string sBody = string.Format(EMAIL_BODY_ALLNOTSUBMITTED, sStartDate, sNames);

                        string sToEmail = toManagerUserSet.GetEmail();
                        string sToGuid = toManagerUserSet.GetGUID();

                        if (!string.IsNullOrEmpty(sToEmail))
                        {
                            bSent = emailOutboxSet.AddToOutbox(sFromUserGuid, sToGuid, sFromEmailAddr, sToEmail, sSubject, sBody, "", sNotification, out sError);
                        }
                        else
                        {
                            bSent = false;
                            // Unlike the per-user reminders, this missing-address error does not
                            // name the admin.
                            sError = EMAIL_NO_ADDR;
                        }

                        string sEmailStatus = sError;
                        if ((bSent == true) && (string.IsNullOrEmpty(sError)))
                        {
                            sEmailStatus = EMAIL_SUCCESS;
                        }

                        emailStatusSet.SetStatus(sEmailMarkStatusGuid, sToGuid, sFromUserGuid, sNotification, sDescription, sEmailStatus, bSent);

                        System.Threading.Thread.Sleep(0);
                    }

                } // for each users' manager

            }
            catch (System.Exception e)
            {
                // The caught error includes the stack trace. The method still returns true, so
                // callers must read sError to detect a failure.
                sError = e.Message + "\r\n\r\n" + e.StackTrace;
            }

            return true;
        }

        public void CheckSendUpcomingTaskEmails(UserLogin UserLogin, out string sError)
        {
            // Runs the upcoming-task check for two windows: the seven days from next week's start,
            // and tomorrow alone. Each window has its own notification code. The second call's
            // sError replaces the first's.
            sError = "";

            if (UserLogin == null)
                return;

            // NextWeek gives the start of the following week for the login's configured week
            // start.
            DateTime dtThisWeek = Globals.NextWeek(UserLogin.WeekStart);

            DateTime dtTomorrow = Globals.GetTomorrow();

            CheckSendUpcomingTaskEmails(UserLogin, dtThisWeek, dtThisWeek.AddDays(7), UserSet.UE_TASKS_UPNEXTWEEK, UserSet.UE_TASKS_UPNEXTWEEK.ToString(), UserSet.UE_NAME_TASKS_UPNEXTWEEK, out sError);

            CheckSendUpcomingTaskEmails(UserLogin, dtTomorrow, dtTomorrow.AddDays(1), UserSet.UE_TASKS_UPTOMORROW, UserSet.UE_TASKS_UPTOMORROW.ToString(), UserSet.UE_NAME_TASKS_UPTOMORROW, out sError);
        }

        public void CheckSendUpcomingTaskEmails(UserLogin UserLogin, DateTime DateRangeStart, DateTime DateRangeEnd, int nNotification, string sNotification, string sDescription, out string sError)
        {
            // Emails each active, non-workgroup user subscribed to nNotification a list of their
            // tasks whose start date QueryByDates places between DateRangeStart and DateRangeEnd.
            // At most one email goes to each user per range start.
            sError = "";

            System.Threading.Thread.Sleep(0);

            try
            {
                BaseDataSet dataSet = new BaseDataSet(GlobalVars);

                // The caller's sDescription is replaced here, and CheckAndSetStatus overwrites it
                // again below.
                sDescription = EMAIL_UPCOMING_TASKS;

                string sEmailStatusRecordGuid;

                UserSet g_userSet = dataSet.GetGlobalUserSet(false);            
                DataTable dataTable = g_userSet.Tables[g_userSet.sDbTable];
                if (dataTable == null)
                    return;
                if (dataTable.Rows.Count == 0)
                    return;

                // Iterate through all users
        foreach (DataRow row in dataTable.Rows)
        {
            string sToUserId = row["GUID"].ToString();
            string sName = row["User"].ToString();
            bool bIsWorkgroup = Globals.StringToBool(row["Workgroup"].ToString());
            bool bIsActive = Globals.StringToBool(row["Active"].ToString());

            // skip workgroups
            if (bIsWorkgroup)
                continue;

            if (!bIsActive)
                continue;

            // see if this user wants to be notified about upcoming tasks
            if (g_userSet.HasEmailNotification(sToUserId, nNotification, true) == false)
                continue;

                        // there should be only one per period per user
                        bool bEmailSent = true;
                        EmailStatusSet emailStatusSet = new EmailStatusSet(GlobalVars);
                        // The key is the user, DateRangeStart and the notification string. The
                        // tomorrow and next-week checks therefore keep separate records even when
                        // their ranges overlap.
                        if ((emailStatusSet.CheckAndSetStatus(sToUserId, DateRangeStart, sNotification, out sDescription, true, DateRangeStart, out sEmailStatusRecordGuid, out bEmailSent) == true) && (!bEmailSent))
                        {
                            // find all the tasks starting within the date range
                            ProjectTaskSet projectTaskSet = new ProjectTaskSet(GlobalVars);
                            // Loads all tasks with a start date in the range, then keeps those
                            // assigned to this user. The date query runs once for each user who
                            // gets this far.
                            List<ProjectTaskSet> projectTaskList = GetTasksAssignedToUser(projectTaskSet.QueryByDates("ProjectTasks.StartDate", DateRangeStart, DateRangeEnd), sToUserId);

                            if (projectTaskList != null && projectTaskList.Count > 0)
                            {
                                // When no tasks match, no email is sent and the claimed record is
                                // not updated.
                                SendUpcomingTasksEmail(UserLogin, sToUserId, projectTaskList, nNotification, sNotification, EMAIL_UPCOMING_TASKS, sEmailStatusRecordGuid);
                            }
                        }

                        System.Threading.Thread.Sleep(0);

                    } // for

            }
            catch (System.Exception e)
            {
                // An exception ends the whole loop, and the remaining users are not checked.
                sError = e.Message;
                return;
            }
        }

        private void SendUpcomingTasksEmail(UserLogin UserLogin, string sToUserId, List<ProjectTaskSet> ProjectTaskList, int nNotification, string sNotification, string sDescription, string sEmailStatusRecordId)
        {
            // Queues one task-list email to sToUserId from the logged-in user's name, address and
            // GUID, then records the outcome on sEmailStatusRecordId. Returns silently when the
            // login or recipient is missing.
            if (UserLogin == null)
                return;

            BaseDataSet dataSet = new BaseDataSet(GlobalVars);
            EmailOutboxSet emailOutboxSet = new EmailOutboxSet(GlobalVars);

            UserSet userSetTo = dataSet.GetUserSet(sToUserId, false);
            if (userSetTo == null)
                return;

            string sName = userSetTo.GetName();

            string sFromUsername = UserLogin.sUsername;
            string sFromEmail = UserLogin.sEmail;
            string sFromUserGuid = UserLogin.sUserId;

            bool bSent = false;

            string sBody, sEmailStatus;

            // Make the body
            string sTasks = "";
            // Each task with a resolvable project adds a line "Start: <date>, <project>, <task>".
            // Lines are separated by \n with no trailing newline, and tasks without a project are
            // left out.
            foreach (ProjectTaskSet projectTaskSet in ProjectTaskList)
            {
                ProjectSet projectSet = projectTaskSet.GetProjectSet();
                if (projectSet == null)
                    continue;

                if (!string.IsNullOrEmpty(sTasks))
                    sTasks += "\n";

                string sDate = projectTaskSet.GetStartDateOnlyAsString();

                sTasks += "Start: ";
                sTasks += sDate;
                sTasks += ", ";
                sTasks += projectSet.GetName();
                sTasks += ", ";
                sTasks += projectTaskSet.GetName();
            }

            // Settings
            string sSubject = EMAIL_SUBJECT_UPTASKS;
            sBody = string.Format(EMAIL_BODY_UPTASKS, sName, sTasks);

            string sError;

            string sToEmail = userSetTo.GetEmail();
            // The status description is always EMAIL_UPCOMING_TASKS, whatever the caller passed.
            sDescription = EMAIL_UPCOMING_TASKS;

            if (!string.IsNullOrEmpty(sToEmail))
            {
                bSent = emailOutboxSet.AddToOutbox(sFromUserGuid, sToUserId, sFromEmail, sToEmail, sSubject, sBody, "", sNotification, out sError);
            }
            else
            {
                sError = EMAIL_NO_ADDR;
            }

            sEmailStatus = sError;
            if ((bSent == true) && (string.IsNullOrEmpty(sError)))
            {
                sEmailStatus = EMAIL_SUCCESS;
            }

            EmailStatusSet emailStatusSet = new EmailStatusSet(GlobalVars);
            emailStatusSet.SetStatus(sEmailStatusRecordId, sToUserId, sFromUserGuid, sNotification, sDescription, sEmailStatus, bSent);

            System.Threading.Thread.Sleep(0);
        }


        // Keeps only the tasks whose actual assigned users include sUserId
        private List<ProjectTaskSet> GetTasksAssignedToUser(List<ProjectTaskSet> ProjectTaskList, string sUserId)
        {
            // A null input gives an empty list rather than null. Matching against assigned users
            // ignores case.
            List<ProjectTaskSet> userTasks = new List<ProjectTaskSet>();
            if (ProjectTaskList == null)
                return userTasks;

            foreach (ProjectTaskSet task in ProjectTaskList)
            {
                List<string> assignedUsers = new List<string>();
                task.GetAssignedUsersAsActualUsers(out assignedUsers);
                // Exists stops at the first match, so a task that lists the user twice is still
                // added only once.
                if (assignedUsers != null && assignedUsers.Exists(s => string.Compare(s, sUserId, true) == 0))
                    userTasks.Add(task);
            }

            return userTasks;
        }

        //---------------------------------------------------------
        // Tasks Due
        //---------------------------------------------------------
        public void CheckSendTasksDueWithinDateRangeEmails(UserLogin UserLogin, out string sError)
        {
            // Runs the due-task check for three windows: all of last week, all of this week, and
            // yesterday alone. Each uses its own notification code and status key. Only the last
            // call's sError survives.
            sError = "";

            if (UserLogin == null)
                return;

            DateTime dtStartLastWeek = Globals.LastWeek(UserLogin.WeekStart);
            DateTime dtStartThisWeek = Globals.ThisWeek(UserLogin.WeekStart);
            DateTime dtYesterday = Globals.GetYesterday();

            CheckSendTasksDueWithinDateRangeEmails(UserLogin, dtStartLastWeek, dtStartLastWeek.AddDays(7), UserSet.UE_TASKS_DUELASTWEEK, UserSet.UE_TASKS_DUELASTWEEK.ToString(), UserSet.UE_NAME_TASKS_DUELASTWEEK, out sError);
            CheckSendTasksDueWithinDateRangeEmails(UserLogin, dtStartThisWeek, dtStartThisWeek.AddDays(7), UserSet.UE_TASKS_DUETHISWEEK, UserSet.UE_TASKS_DUETHISWEEK.ToString(), UserSet.UE_NAME_TASKS_DUETHISWEEK, out sError);
            CheckSendTasksDueWithinDateRangeEmails(UserLogin, dtYesterday, dtYesterday.AddDays(1), UserSet.UE_TASKS_DUEYESTERDAY, UserSet.UE_TASKS_DUEYESTERDAY.ToString(), UserSet.UE_NAME_TASKS_DUEYESTERDAY, out sError);
        }

        public void CheckSendTasksDueWithinDateRangeEmails(UserLogin UserLogin, DateTime DateRangeStart, DateTime DateRangeEnd, int nNotification, string sNotification, string sDescription, out string sError)
        {
            // Follows the same flow as the upcoming-task check, but filters on
            // ProjectTasks.DueDate and lists due dates. Records are keyed by the user,
            // DateRangeStart and the notification string.
            sError = "";

            System.Threading.Thread.Sleep(0);

            try
            {
                BaseDataSet dataSet = new BaseDataSet(GlobalVars);

                sDescription = EMAIL_DUESOON_TASKS;

                string sEmailStatusRecordGuid;

                UserSet g_userSet = dataSet.GetGlobalUserSet(false);
                DataTable dataTable = g_userSet.Tables[g_userSet.sDbTable];
                if (dataTable == null)
                    return;
                if (dataTable.Rows.Count == 0)
                    return;

                // Iterate through all users
                foreach (DataRow row in dataTable.Rows)
                {
                    string sToUserId = row["GUID"].ToString();
                    string sName = row["User"].ToString();
                    bool bIsWorkgroup = Globals.StringToBool(row["Workgroup"].ToString());
                    bool bIsActive = Globals.StringToBool(row["Active"].ToString());

                    // skip workgroups
                    if (bIsWorkgroup)
                        continue;

                    if (!bIsActive)
                        continue;

                    // see if this user wants to be notified about tasks due
                    if (g_userSet.HasEmailNotification(sToUserId, nNotification, true) == false)
                        continue;

                        // there should be only one per period per user
                        bool bEmailSent = true;
                        EmailStatusSet emailStatusSet = new EmailStatusSet(GlobalVars);
                        if ((emailStatusSet.CheckAndSetStatus(sToUserId, DateRangeStart, sNotification, out sDescription, true, DateRangeStart, out sEmailStatusRecordGuid, out bEmailSent) == true) && (!bEmailSent))
                        {
                            // find all the tasks due within the date range
                            ProjectTaskSet projectTaskSet = new ProjectTaskSet(GlobalVars);
                            // Loads all tasks due in the range, then keeps those assigned to this
                            // user.
                            List<ProjectTaskSet> projectTaskList = GetTasksAssignedToUser(projectTaskSet.QueryByDates("ProjectTasks.DueDate", DateRangeStart, DateRangeEnd), sToUserId);

                            if (projectTaskList != null && projectTaskList.Count > 0)
                            {
                                // "Tasks due" is passed as the description, but the send replaces
                                // it with EMAIL_DUESOON_TASKS.
                                SendTasksDueWithinDateRangeEmail(UserLogin, sToUserId, projectTaskList, nNotification, sNotification, "Tasks due", sEmailStatusRecordGuid);
                            }
                        }

                        System.Threading.Thread.Sleep(0);

                    } // for

            }
            catch (System.Exception e)
            {
                // sError gets the message only, without a stack trace, and the remaining users are
                // not checked.
                sError = e.Message;
            }

        }

        private void SendTasksDueWithinDateRangeEmail(UserLogin UserLogin, string sToUserId, List<ProjectTaskSet> ProjectTaskList, int nNotification, string sNotification, string sDescription, string sEmailStatusRecordId)
        {
            // Mirrors SendUpcomingTasksEmail, using "Due:" lines, the due-date accessor, and the
            // due-soon subject and body.
            if (UserLogin == null)
                return;

            BaseDataSet dataSet = new BaseDataSet(GlobalVars);
            EmailOutboxSet emailOutboxSet = new EmailOutboxSet(GlobalVars);

            UserSet userSetTo = dataSet.GetUserSet(sToUserId, false);
            if (userSetTo == null)
                return;

            string sName = userSetTo.GetName();

            string sFromUsername = UserLogin.sUsername;
            string sFromEmail = UserLogin.sEmail;
            string sFromUserGuid = UserLogin.sUserId;

            bool bSent = false;
            string sBody, sEmailStatus;

            // Make the body
            string sTasks = "";
            // Each task with a project adds "Due: <date>, <project>, <task>", and lines are
            // separated by \n.
            foreach (ProjectTaskSet projectTaskSet in ProjectTaskList)
            {
                ProjectSet projectSet = projectTaskSet.GetProjectSet();
                if (projectSet == null)
                    continue;

                if (!string.IsNullOrEmpty(sTasks))
                    sTasks += "\n";

                string sDate = projectTaskSet.GetDueDateOnlyAsString();

                sTasks += "Due: ";
                sTasks += sDate;
                sTasks += ", ";
                sTasks += projectSet.GetName();
                sTasks += ", ";
                sTasks += projectTaskSet.GetName();
            }

            // Settings
            string sSubject = EMAIL_SUBJECT_DUETASKS;
            sBody = string.Format(EMAIL_BODY_DUETASKS, sName, sTasks);

            string sError;

            string sToEmail = userSetTo.GetEmail();

            sDescription = EMAIL_DUESOON_TASKS;

            if (!string.IsNullOrEmpty(sToEmail))
            {
                bSent = emailOutboxSet.AddToOutbox(sFromUserGuid, sToUserId, sFromEmail, sToEmail, sSubject, sBody, "", sNotification, out sError);
            }
            else
            {
                sError = EMAIL_NO_ADDR;
            }

            sEmailStatus = sError;
            if ((bSent == true) && (string.IsNullOrEmpty(sError)))
            {
                sEmailStatus = EMAIL_SUCCESS;
            }

            EmailStatusSet emailStatusSet = new EmailStatusSet(GlobalVars);
            emailStatusSet.SetStatus(sEmailStatusRecordId, sToUserId, sFromUserGuid, sNotification, sDescription, sEmailStatus, bSent);

            System.Threading.Thread.Sleep(0);
        }
        //---------------------------------------------------------
        // Check hours exceeded
        //---------------------------------------------------------
        public void CheckSendProjectHoursExceededEmails(UserLogin UserLogin, out string sError)
        {
            // A weekly project check. For each active project with a positive quoted duration and
            // a manager, it compares total logged hours with the quote. It emails the manager at
            // the 100% level, or at the 90% level when no 100% notice went out now or earlier this
            // week. Only levels the manager subscribed to are tested.
            sError = "";

            bool bSent = false;
            // Declared outside the loop, but both are reset for each project after the manager
            // check.
            bool bHandled = false;

            try
            {
                if (UserLogin == null)
                    return;

                if (string.IsNullOrEmpty(UserLogin.sUserId))
                    return;

                // Look through all projects
                BaseDataSet dataSet = new BaseDataSet(GlobalVars);

                DateTime dtNow = Globals.GetToday();
                DateTime dtThisWeek = Globals.ThisWeek(UserLogin.WeekStart);

                string sThisWeek = dtThisWeek.ToShortDateString();

                int nPerc = 100;
                string sNotification = "";
                
                string sDescription = "";
                string sEmailMarksId = "";
                
                UserSet globalUserSet = dataSet.GetGlobalUserSet(true);
                if (globalUserSet == null)
                    return;

                if (dataSet.GetGlobalProjectSet(true) == null)
                    return;

                // The project table is read from the GlobalVars project set once
                // GetGlobalProjectSet has returned non-null.
                DataTable dataTable = dataSet.GlobalVars.GlobalProjectSet.Tables[dataSet.GlobalVars.GlobalProjectSet.sDbTable];
                if (dataTable == null || dataTable.Rows == null || dataTable.Rows.Count == 0)
                    return;

                for (int n = 0; n < dataTable.Rows.Count; n++)
                {
                    string sProjectId = dataTable.Rows[n]["GUID"].ToString();

                    if (string.IsNullOrEmpty(sProjectId))
                        continue;

                    ProjectSet projectSet = dataSet.GetProjectSet(sProjectId, true);
                    if (projectSet == null)
                        continue;

                    string sProjectName = projectSet.GetName();

                    if (!projectSet.IsActive())
                        continue;

                    // get quoted hours
                    double dQuotedHours = projectSet.GetQuotedDuration();
                    // Projects without a positive quote are skipped. A zero quote would give a
                    // zero threshold that any logged hours exceed.
                    if (dQuotedHours <= 0)
                        continue;

                    UserSet managerSet = projectSet.GetManagerSet();
                    if (managerSet == null)
                        continue;

                    bSent = false;
                    bHandled = false;

                    string sGuid = managerSet.GetGUID();

                    System.Threading.Thread.Sleep(0);

                    if (globalUserSet.HasEmailNotification(sGuid, UserSet.UE_HOURS_EXCEED_100, true))
                    {
                        nPerc = 100;
                        sNotification = UserSet.UE_HOURS_EXCEED_100.ToString();
                        // The marks id joins the code and the project name with "-", so records
                        // are kept per project and per level. The same variable then receives the
                        // record id from CheckAndSetStatus.
                        sEmailMarksId = sNotification + "-" + sProjectName;
                        sDescription = UserSet.UE_NAME_HOURS_EXCEED_100;

                        bool bEmailSent = true;
                        EmailStatusSet emailStatusSet = new EmailStatusSet(GlobalVars);
                        // The key is the manager, this week's start and the combined id.
                        // DateTime.Now is passed as the second date.
                        bool bCreated = emailStatusSet.CheckAndSetStatus(sGuid, dtThisWeek, sEmailMarksId, out sDescription, true, DateTime.Now, out sEmailMarksId, out bEmailSent);
                        // bHandled becomes true when this week's 100% notice was already sent,
                        // which stops the 90% check below.
                        bHandled = bCreated && bEmailSent;

                        // send only if the email hasn't been sent yet
                        if (bCreated && !bEmailSent)
                        {
                            // The cast keeps the division in floating point, since with integers
                            // 90 / 100 would be 0. For example, a 200-hour quote gives a 100%
                            // threshold of 200.00.
                            double dCheckValue = dQuotedHours * ((double)nPerc / 100.0);

                            // query all the hours spent on this project
                            double dQueriedHours = projectSet.QueryTotalHours(new BaseDisplayOptions(GlobalVars));
                            // The test is strictly greater than. 200.00 logged hours on a 200-hour
                            // quote does not trigger; 210 does, and bHandled then suppresses the
                            // 90% check.
                            if (dQueriedHours > dCheckValue)
                            {
                                bSent = SendProjectHoursExceededEmail(UserLogin, sProjectId, dQuotedHours, dQueriedHours, nPerc, sNotification, sEmailMarksId, out sError);
                                bHandled = true;
                            }
                        }
                    }

                    // Reached when the 100% notice was not subscribed to, not yet due, or could
                    // not be claimed. For example, a 200-hour quote with 185 logged fails the 100%
                    // test and passes the 90% threshold of 180.
                    if ((!bSent) && (!bHandled))
                    {
                        if (globalUserSet.HasEmailNotification(sGuid, UserSet.UE_HOURS_EXCEED_90, true))
                        {
                            nPerc = 90;
                            sNotification = UserSet.UE_HOURS_EXCEED_90.ToString();
                            sEmailMarksId = sNotification + "-" + sProjectName;
                            sDescription = UserSet.UE_NAME_HOURS_EXCEED_90;

                            bool bEmailSent = true;
                            EmailStatusSet emailStatusSet = new EmailStatusSet(GlobalVars);
                            bool bCreated = emailStatusSet.CheckAndSetStatus(sGuid, dtThisWeek, sEmailMarksId, out sDescription, true, DateTime.Now, out sEmailMarksId, out bEmailSent);
                            bHandled = bCreated && bEmailSent;

                            // send only if the email hasn't been sent yet
                            if (bCreated && !bEmailSent)
                            {                                
                                double dCheckValue = dQuotedHours * ((double)nPerc / 100.0);

                                // query all the hours spent on this project
                                double dQueriedHours = projectSet.QueryTotalHours(new BaseDisplayOptions(GlobalVars));
                                if (dQueriedHours > dCheckValue)
                                {
                                    bSent = SendProjectHoursExceededEmail(UserLogin, sProjectId, dQuotedHours, dQueriedHours, nPerc, sNotification, sEmailMarksId, out sError);
                                    bHandled = true;
                                }
                            }
                        }
                    }

                }
            }
            catch (System.Exception e)
            {
                // The error includes the stack trace, and an exception ends the scan of the
                // remaining projects.
                sError = e.Message + "\r\n\r\n" + e.StackTrace;
            }
        }

        private bool SendProjectHoursExceededEmail(UserLogin UserLogin, string sProjectId, double dProjectHours, double dQueriedProjectHours, int nCheckPerc, 
            string sNotification, string sRecordGuid, out string sError)
        {
            // Queues the hours-exceeded email to the project's manager from the logged-in user,
            // marks sRecordGuid, and returns whether AddToOutbox reported success. All hour
            // figures are shown with two decimals.
            sError = "";

            try
            {
                if (string.IsNullOrEmpty(sProjectId))
                    return false;

                if (UserLogin == null)
                    return false;

                BaseDataSet dataSet = new BaseDataSet(GlobalVars);
                EmailOutboxSet emailOutboxSet = new EmailOutboxSet(GlobalVars);

                UserSet fromUserSet = dataSet.GetUserSet(UserLogin.sUserId, false);
                if (fromUserSet == null)
                    return false;

                ProjectSet projectSet = dataSet.GetProjectSet(sProjectId, false);
                if (projectSet == null)
                    return false;

                UserSet managerUserSet = projectSet.GetManagerSet();
                if (managerUserSet == null)
                    return false;

                string sToName = managerUserSet.GetName();
                string sToUserGuid = managerUserSet.GetGUID();

                string sFromName = fromUserSet.GetName();
                string sFromEmailAddr = fromUserSet.GetEmail();
                string sFromUserGuid = fromUserSet.GetGUID();
                string sToEmail = managerUserSet.GetEmail();

                string sProjectName = projectSet.GetName();

                bool bSent = false;
                string sEmailSubject = EMAIL_SUBJECT_HOURS_EXCEED;
                string sBody;
                string sExpectedHours = dProjectHours.ToString("F2");
                string sQueriedHours = dQueriedProjectHours.ToString("F2");
                // Recomputes the threshold the same way the caller did, so the body shows the
                // value that was actually compared.
                double dCheckValue = dProjectHours * ((double)nCheckPerc / 100.0);
                string sCheckExpected = dCheckValue.ToString("F2");

                sEmailSubject = EMAIL_SUBJECT_HOURS_EXCEED;
                sBody = string.Format(EMAIL_BODY_HOURS_EXCEED, nCheckPerc, sProjectName, sExpectedHours, nCheckPerc, sCheckExpected, sQueriedHours);

                string sDescription = EMAIL_SUBJECT_HOURS_EXCEED;

                if (!string.IsNullOrEmpty(sToEmail))
                {
                    bSent = emailOutboxSet.AddToOutbox(sFromUserGuid, sToUserGuid, sFromEmailAddr, sToEmail, sEmailSubject, sBody, "", sNotification, out sError);
                }
                else
                {
                    sError = EMAIL_NO_ADDR;
                }

                string sEmailStatus = sError;

                if ((bSent == true) && (string.IsNullOrEmpty(sError)))
                {
                    sEmailStatus = EMAIL_SUCCESS;
                }

                EmailStatusSet emailStatusSet = new EmailStatusSet(GlobalVars);
                // The notification stored is the code plus "-" plus the project name, the same
                // combined key the caller used when claiming the record.
                emailStatusSet.SetStatus(sRecordGuid, sToUserGuid, sFromUserGuid, sNotification + "-" + sProjectName, sDescription, sEmailStatus, bSent);

                System.Threading.Thread.Sleep(0);

                return bSent;
            }
            catch (System.Exception e)
            {
                sError = e.Message + "\r\n\r\n" + e.StackTrace;
                return false;
            }
        }        
        //---------------------------------------------------------
        // Check cost exceeded
        //---------------------------------------------------------
        public void CheckSendProjectCostExceededEmails(UserLogin UserLogin, out string sError)
        {
            // Applies the same two-level 100% and 90% logic as the hours check, comparing the
            // quoted cost with QueryTotalCost and using the UE_COST_EXCEED codes and the cost
            // send.
            sError = "";

            bool bSent = false;
            bool bHandled = false;

            try
            {
                if (UserLogin == null)
                    return;

                if (string.IsNullOrEmpty(UserLogin.sUserId))
                    return;

                BaseDataSet dataSet = new BaseDataSet(GlobalVars);

                DateTime dtNow = Globals.GetToday();
                DateTime dtThisWeek = Globals.ThisWeek(UserLogin.WeekStart);

                string sThisWeek = dtThisWeek.ToShortDateString();

                int nPerc = 100;
                string sNotification = "";

                string sDescription = "";
                string sEmailMarksId = "";
                
                UserSet globalUserSet = dataSet.GetGlobalUserSet(true);
                if (globalUserSet == null)
                    return;

                if (dataSet.GetGlobalProjectSet(true) == null)
                    return;

                DataTable dataTable = dataSet.GlobalVars.GlobalProjectSet.Tables[dataSet.GlobalVars.GlobalProjectSet.sDbTable];
                if (dataTable == null || dataTable.Rows == null || dataTable.Rows.Count == 0)
                    return;

                for (int n = 0; n < dataTable.Rows.Count; n++)
                {
                    string sProjectId = dataTable.Rows[n]["GUID"].ToString();

                    if (string.IsNullOrEmpty(sProjectId))
                        continue;

                    ProjectSet projectSet = dataSet.GetProjectSet(sProjectId, true);
                    if (projectSet == null)
                        continue;

                    string sProjectName = projectSet.GetName();

                    if (!projectSet.IsActive())
                        continue;

                    // get quoted cost
                    double dQuotedCost = projectSet.GetQuotedCost();
                    if (dQuotedCost <= 0)
                        continue;

                    UserSet managerSet = projectSet.GetManagerSet();
                    if (managerSet == null)
                        continue;

                    bSent = false;
                    bHandled = false;

                    string sGuid = managerSet.GetGUID();

                    System.Threading.Thread.Sleep(0);

                    if (globalUserSet.HasEmailNotification(sGuid, UserSet.UE_COST_EXCEED_100, true))
                    {
                        nPerc = 100;
                        sNotification = UserSet.UE_COST_EXCEED_100.ToString();
                        sEmailMarksId = sNotification + "-" + sProjectName;
                        sDescription = UserSet.UE_NAME_COST_EXCEED_100;

                        bool bEmailSent = true;
                        EmailStatusSet emailStatusSet = new EmailStatusSet(GlobalVars);
                        bool bCreated = emailStatusSet.CheckAndSetStatus(sGuid, dtThisWeek, sEmailMarksId, out sDescription, true, DateTime.Now, out sEmailMarksId, out bEmailSent);
                        bHandled = bCreated && bEmailSent;

                        // send only if the email hasn't been sent yet
                        if (bCreated && !bEmailSent)
                        {
                            // For example, a quote of 10,000 gives thresholds of 10,000 and 9,000.
                            // An actual cost of 9,500 fails the 100% test and then sends the 90%
                            // notice.
                            double dCheckValue = dQuotedCost * ((double)nPerc / 100.0);

                            // query all the cost spent on this project
                            double dQueriedCost = projectSet.QueryTotalCost(new BaseDisplayOptions(GlobalVars));
                            if (dQueriedCost > dCheckValue)
                            {
                                bSent = SendProjectCostExceeded(UserLogin, sProjectId, dQuotedCost, dQueriedCost, nPerc, sNotification, sEmailMarksId, out sError);
                                bHandled = true;
                            }
                        }
                    }

                    if ((!bSent) && (!bHandled))
                    {
                        if (globalUserSet.HasEmailNotification(sGuid, UserSet.UE_COST_EXCEED_90, true))
                        {
                            nPerc = 90;
                            sNotification = UserSet.UE_COST_EXCEED_90.ToString();
                            sEmailMarksId = sNotification + "-" + sProjectName;
                            sDescription = UserSet.UE_NAME_COST_EXCEED_90;

                            bool bEmailSent = true;
                            EmailStatusSet emailStatusSet = new EmailStatusSet(GlobalVars);
                            bool bCreated = emailStatusSet.CheckAndSetStatus(sGuid, dtThisWeek, sEmailMarksId, out sDescription, true, DateTime.Now, out sEmailMarksId, out bEmailSent);
                            bHandled = bCreated && bEmailSent;

                            // send only if the email hasn't been sent yet
                            if (bCreated && !bEmailSent)
                            {
                                double dCheckValue = dQuotedCost * ((double)nPerc / 100.0);

                                // query all the cost spent on this project
                                double dQueriedCost = projectSet.QueryTotalCost(new BaseDisplayOptions(GlobalVars));
                                if (dQueriedCost > dCheckValue)
                                {
                                    bSent = SendProjectCostExceeded(UserLogin, sProjectId, dQuotedCost, dQueriedCost, nPerc, sNotification, sEmailMarksId, out sError);
                                    bHandled = true;
                                }
                            }
                        }
                    }

                }
            }
            catch (System.Exception e)
            {
                sError = e.Message + "\r\n\r\n" + e.StackTrace;
            }
        }

        //---------------------------------------------------------
        // Send cost exceeded
        //---------------------------------------------------------
        private bool SendProjectCostExceeded(UserLogin UserLogin, string sProjectId, double dProjectCost, double dQueriedProjectCost, int nCheckPerc, 
            string sNotification, string sRecordGuid, out string sError)
        {
            // Works like the hours send, but records the project name in the status notification
            // and formats amounts differently.
            sError = "";

            try
            {
                if (string.IsNullOrEmpty(sProjectId))
                    return false;

                BaseDataSet dataSet = new BaseDataSet(GlobalVars);
                EmailOutboxSet emailOutboxSet = new EmailOutboxSet(GlobalVars);

                if (UserLogin == null)
                    return false;

                UserSet fromUserSet = dataSet.GetUserSet(UserLogin.sUserId, false);
                if (fromUserSet == null)
                    return false;

                ProjectSet projectSet = dataSet.GetProjectSet(sProjectId, false);
                if (projectSet == null)
                    return false;

                UserSet managerUserSet = projectSet.GetManagerSet();
                if (managerUserSet == null)
                    return false;

                string sToName = managerUserSet.GetName();
                string sToUserGuid = managerUserSet.GetGUID();

                string sFromName = fromUserSet.GetName();
                string sFromEmailAddr = fromUserSet.GetEmail();
                string sFromUserGuid = fromUserSet.GetGUID();
                string sToEmail = managerUserSet.GetEmail();

                string sProjectName = projectSet.GetName();

                bool bSent = false;
                string sEmailSubject = EMAIL_SUBJECT_COST_EXCEED;
                string sBody;
                // The "c" format uses the current culture's currency symbol and separators, so the
                // amounts follow the server's locale.
                string sExpectedCost = dProjectCost.ToString("c");
                string sQueriedCost = dQueriedProjectCost.ToString("c");
                double dCheckValue = dProjectCost * ((double)nCheckPerc / 100.0);
                string sCheckExpected = dCheckValue.ToString("c");

                sEmailSubject = EMAIL_SUBJECT_COST_EXCEED;
                sBody = string.Format(EMAIL_BODY_COST_EXCEED, nCheckPerc, sProjectName, sExpectedCost, nCheckPerc, sCheckExpected, sQueriedCost);

                string sDescription = EMAIL_SUBJECT_COST_EXCEED;

                if (!string.IsNullOrEmpty(sToEmail))
                {
                    bSent = emailOutboxSet.AddToOutbox(sFromUserGuid, sToUserGuid, sFromEmailAddr, sToEmail, sEmailSubject, sBody, "", sNotification, out sError);
                }
                else
                {
                    sError = EMAIL_NO_ADDR;
                }

                string sEmailStatus = sError;

                if ((bSent == true) && (string.IsNullOrEmpty(sError)))
                {
                    sEmailStatus = EMAIL_SUCCESS;
                }

                EmailStatusSet emailStatusSet = new EmailStatusSet(GlobalVars);
                emailStatusSet.SetStatus(sRecordGuid, sToUserGuid, sFromUserGuid, sNotification + "-" + sProjectName, sDescription, sEmailStatus, bSent);

                System.Threading.Thread.Sleep(0);

                return bSent;
            }
            catch (System.Exception e)
            {
                sError = e.Message + "\r\n\r\n" + e.StackTrace;
                return false;
            }
        }
        //------------------------------------------------------------
        // Check upcoming milestones
        //------------------------------------------------------------
        public void CheckSendUpcomingProjectMilestonesEmails(UserLogin UserLogin, out string sError)
        {
            // Runs the milestone check twice, for 30 and 45 days. A manager subscribed to both
            // gets separate emails, and the 45-day call's sError replaces the 30-day one.
            CheckUpcomingProjectMilestones(UserLogin, 30, out sError);
            CheckUpcomingProjectMilestones(UserLogin, 45, out sError);

        }

        //---------------------------------------------------------
        // Check upcoming milestones within a number of days
        //---------------------------------------------------------
        public void CheckUpcomingProjectMilestones(UserLogin UserLogin, int nWithinDays, out string sError)
        {
            // There is no try block here, so an exception from any lookup reaches the caller.
            sError = "";

            BaseDataSet dataSet = new BaseDataSet(GlobalVars);

            DateTime dtNow = Globals.GetToday();
            DateTime dtThisWeek = Globals.ThisWeek(UserLogin.WeekStart);

            string sNotification = "";
            string sEmailMarksId = "";

            if (dataSet.GetGlobalProjectSet(true) == null)
                return;

            UserSet globalUserSet = dataSet.GetGlobalUserSet(true);
            if (globalUserSet == null)
                return;

            DataTable dataTable = dataSet.GlobalVars.GlobalProjectSet.Tables[dataSet.GlobalVars.GlobalProjectSet.sDbTable];
            if (dataTable == null || dataTable.Rows == null || dataTable.Rows.Count == 0)
                return;

            for (int n = 0; n < dataTable.Rows.Count; n++)
            {
                string sProjectId = dataTable.Rows[n]["GUID"].ToString();

                if (string.IsNullOrEmpty(sProjectId))
                    continue;

                ProjectSet projectSet = dataSet.GetProjectSet(sProjectId, true);
                if (projectSet == null)
                    continue;

                string sProjectName = projectSet.GetName();

                if (!projectSet.IsActive())
                    continue;

                UserSet managerSet = projectSet.GetManagerSet();
                if (managerSet == null)
                    continue;

                // The manager must also be active, a check the hours and cost loops do not make.
                if (false == managerSet.IsActive())
                    continue;

                string sGuid = managerSet.GetGUID();

                string sName;
                int notify;

                // Defaults to the 45-day codes, which the switch changes only for 30. Any other
                // day count is tracked under the 45-day notification while still querying its own
                // window.
                notify = UserSet.UE_UPCOMING_MILE_45;
                sName = UserSet.UE_NAME_UPCOMING_MILE_45;

                switch (nWithinDays)
                {
                    case 30:
                        notify = UserSet.UE_UPCOMING_MILE_30;
                        sName = UserSet.UE_NAME_UPCOMING_MILE_30;
                        break;
                    case 45:
                        notify = UserSet.UE_UPCOMING_MILE_45;
                        sName = UserSet.UE_NAME_UPCOMING_MILE_45;
                        break;
                }

                if (globalUserSet.HasEmailNotification(sGuid, notify, true))
                {
                    sNotification = notify.ToString();
                    sEmailMarksId = sNotification + "-" + sProjectName;
                    
                    bool bEmailSent = true;
                    EmailStatusSet emailStatusSet = new EmailStatusSet(GlobalVars);
                    // sName is passed as the out description, which overwrites the name chosen
                    // above. Keying on this week's start means each project is reported at most
                    // once per week for each window.
                    bool bCreated = emailStatusSet.CheckAndSetStatus(sGuid, dtThisWeek, sEmailMarksId, out sName, true, DateTime.Now, out sEmailMarksId, out bEmailSent);

                    // send only if the email hasn't been sent yet
                    if (bCreated && (!bEmailSent))
                    {
                        int nMilestones = 0;
                        string sMilestones = "";

                        MilestoneSet milestoneSet = new MilestoneSet(GlobalVars);
                        // Returns a count and prepared text. Only a true result leads to an email;
                        // otherwise the claimed record is not updated.
                        bool bFound = milestoneSet.QueryUpcomingProjectMilestones(sProjectId, nWithinDays, out nMilestones, out sMilestones);
                        if (bFound)
                        {
                            SendUpcomingProjectMilestones(UserLogin, sProjectId, nWithinDays, nMilestones, sMilestones, sNotification, sEmailMarksId, out sError);
                        }
                    }
                }

                System.Threading.Thread.Sleep(0);
            }
        }

        //---------------------------------------------------------
        // Send upcoming milestones
        //---------------------------------------------------------
        public bool SendUpcomingProjectMilestones(UserLogin UserLogin, string sProjectId, int nWithinDays, int nMilestones, string sMilestones, 
            string sNotification, string sRecordGuid, out string sError)
        {
            // The send used by the milestone check. It emails the project's manager from the
            // logged-in user with the day window, project name and milestone text, then marks
            // sRecordGuid. Returns whether AddToOutbox reported success.
            sError = "";

            if (UserLogin == null)
                return false;

            if (string.IsNullOrEmpty(UserLogin.sUserId))
                return false;

            BaseDataSet dataSet = new BaseDataSet(GlobalVars);
            EmailOutboxSet emailOutboxSet = new EmailOutboxSet(GlobalVars);

            UserSet fromUserSet = dataSet.GetUserSet(UserLogin.sUserId, false);
            if (fromUserSet == null)
                return false;

            if (string.IsNullOrEmpty(sProjectId))
                return false;

            ProjectSet projectSet = dataSet.GetProjectSet(sProjectId, false);
            if (projectSet == null)
                return false;

            UserSet managerUserSet = projectSet.GetManagerSet();
            if (managerUserSet == null)
                return false;

            string sToName = managerUserSet.GetName();
            string sToUserGuid = managerUserSet.GetGUID();

            string sFromName = fromUserSet.GetName();
            string sFromEmailAddr = fromUserSet.GetEmail();
            string sFromUserGuid = fromUserSet.GetGUID();
            string sToEmail = managerUserSet.GetEmail();

            string sProjectName = projectSet.GetName();

            bool bSent = false;
            string sEmailSubject = EMAIL_SUBJECT_UPCMG_MILE;
            string sBody;

            sEmailSubject = EMAIL_SUBJECT_UPCMG_MILE;
            sBody = string.Format(EMAIL_BODY_UPCMG_MILE, nWithinDays, sProjectName, sMilestones);

            string sDescription = EMAIL_SUBJECT_UPCMG_MILE;

            if (!string.IsNullOrEmpty(sToEmail))
            {
                bSent = emailOutboxSet.AddToOutbox(sFromUserGuid, sToUserGuid, sFromEmailAddr, sToEmail, sEmailSubject, sBody, "", sNotification, out sError);
            }
            else
            {
                sError = EMAIL_NO_ADDR;
            }

            string sEmailStatus = sError;

            if ((bSent == true) && (string.IsNullOrEmpty(sError)))
            {
                sEmailStatus = EMAIL_SUCCESS;
            }

            EmailStatusSet emailStatusSet = new EmailStatusSet(GlobalVars);
            emailStatusSet.SetStatus(sRecordGuid, sToUserGuid, sFromUserGuid, sNotification + "-" + sProjectName, sDescription, sEmailStatus, bSent);

            System.Threading.Thread.Sleep(0);

            return bSent;
        }

        //-----------------------------------------------------
        // Send email when a time off has been submitted
        //-----------------------------------------------------
        public bool CheckSendTimeOffSubmittedEmails(string sTimeOffId, out string sError)
        {
            // Notifies about a new time off request. The body, with the request's dates, hours,
            // reason and policy balances, goes from the employee's GUID and address to the
            // employee's next email manager, or, if there is none, to each admin other than the
            // employee. Returns false for an empty id, missing data, the UE_NO_TO_REQUEST opt-out,
            // or an exception.
            sError = "";

            if (string.IsNullOrEmpty(sTimeOffId))
                return false;

            try
            {
                BaseDataSet dataSet = new BaseDataSet(GlobalVars);
                EmailOutboxSet emailOutboxSet = new EmailOutboxSet(GlobalVars);

                UserSet userSetGeneral = dataSet.GetGlobalUserSet(false);
                if (userSetGeneral == null)
                    return false;

                DataTable dataTable = userSetGeneral.Tables[userSetGeneral.sDbTable];
                if (dataTable == null)
                    return false;

                TimeOffSet timeOffSet = dataSet.GetTimeOffSet(sTimeOffId, false);
                if (timeOffSet == null)
                    return false;

                string sEmployeeId = timeOffSet.GetEmployeeId();
                UserSet fromUserSet = timeOffSet.GetEmployeeUserSet();
                if (fromUserSet == null)
                    return false;

                // The user sets the from user since this is a notification to the supervisor or admin
                string sSentFromUser = sEmployeeId;
                // Always send from user's email
                string sSentFromEmail = fromUserSet.GetEmail();

                // Return if employee has chosen not to notify
                if (userSetGeneral.HasEmailNotification(sEmployeeId, UserSet.UE_NO_TO_REQUEST, true) == true)
                    return false;

                // An empty result selects the admin branch, and a non-empty one routes a single
                // email to that manager.
                string sManagerId = userSetGeneral.GetNextEmailManager(sEmployeeId);

                string sNotification = UserSet.UE_TIME_OFF_REQ.ToString();
                string sSubject = EMAIL_SUBJECT_TIMEOFF;
                string sBody;

                string sFromName = fromUserSet.GetName();
                string sBegin = timeOffSet.GetBeginDateAsString();
                string sEnd = timeOffSet.GetEndDateAsString();
                string sHours = timeOffSet.GetHoursOffAsString();
                string sReason = timeOffSet.GetReasonName();
                string sAvailable = timeOffSet.GetAvailableFromPolicyAsString();
                string sEarn = timeOffSet.GetEarnTextFromPolicyAsString();

                sBody = string.Format(EMAIL_BODY_TIMEOFF, sFromName, sBegin, sEnd, sHours, sReason, sAvailable, sEarn);

                int nEmailForManagerOnce = 0;

                foreach (DataRow row in dataTable.Rows)
                {
                    string sToUserId = row["GUID"].ToString();
                    string sToEmail = "";

                    UserSet toUserSet = dataSet.GetUserSet(sToUserId, false);

                    // send message to manager if there is one
                    if (false == string.IsNullOrEmpty(sManagerId))
                    {
                        sToUserId = sManagerId;
                        toUserSet = dataSet.GetUserSet(sToUserId, false);
                        // Uses the same single-manager pattern as the submitted-timesheet notice:
                        // the break after AddToOutbox ends the loop once the manager's email is
                        // queued.
                        if (nEmailForManagerOnce > 0)
                            break;
                    }
                    else
                    {
                        if (false == toUserSet.IsAdmin())
                            continue;
                        // Skip yourself
                        if (string.Compare(sEmployeeId, sToUserId, true) == 0)
                            continue;
                    }

                    sToEmail = toUserSet.GetEmail();

                    if (string.IsNullOrEmpty(sToEmail))
                        continue;

                    // The recipient, whether manager or admin, must have opted into
                    // UE_TIME_OFF_REQ.
                    if (userSetGeneral.HasEmailNotification(sToUserId, UserSet.UE_TIME_OFF_REQ, true) == false)
                        continue;

                    sToUserId = toUserSet.GetGUID();

                    // Each call overwrites sError, and the method returns true regardless of the
                    // queue results.
                    emailOutboxSet.AddToOutbox(sSentFromUser, sToUserId, sSentFromEmail, sToEmail, sSubject, sBody, "", sNotification, out sError);

                    if (string.IsNullOrEmpty(sManagerId) == false)
                        break;

                    nEmailForManagerOnce++;

                    System.Threading.Thread.Sleep(0);

                } // for


            }
            catch (System.Exception e)
            {
                sError = e.Message;
                return false;
            }

            return true;
        }

        //-----------------------------------------------------
        // Send email when a time off has been modified
        //-----------------------------------------------------
        public bool CheckSendTimeOffModifiedEmails(string sTimeOffId, string sModifyUserId, out string sError)
        {
            // Sends a change notice to the employee and to the employee's next email manager,
            // skipping whichever of them made the change. For example, a manager's edit notifies
            // only the employee, and the employee's edit notifies only the manager. Returns true
            // unless a lookup fails or an exception occurs.
            sError = "";

            try
            {
                BaseDataSet dataSet = new BaseDataSet(GlobalVars);

                TimeOffSet timeOffSet = dataSet.GetTimeOffSet(sTimeOffId, true);
                if (timeOffSet == null)
                    return false;

                UserSet userSetGeneral = dataSet.GetGlobalUserSet(false);
                if (userSetGeneral == null)
                    return false;

                string sEmployeeId = timeOffSet.GetEmployeeId();

                // Send to the employee
                if (string.Compare(sModifyUserId, sEmployeeId, true) != 0)
                {
                    // The second send's sError replaces this one's, and neither send's boolean
                    // result is checked.
                    SendTimeOffModifiedEmailToUser(sTimeOffId, sEmployeeId, sModifyUserId, out sError);
                }

                string sManagerId = userSetGeneral.GetNextEmailManager(sEmployeeId);

                // send to manager
                if ((false == string.IsNullOrEmpty(sManagerId)) && (string.Compare(sModifyUserId, sManagerId, true) != 0))
                {
                    SendTimeOffModifiedEmailToUser(sTimeOffId, sManagerId, sModifyUserId, out sError);
                }

                System.Threading.Thread.Sleep(0);

                return true;
            }
            catch (System.Exception e)
            {
                sError = e.Message;
                return false;
            }
        }
        /// <summary>
        /// Emails one recipient about the change from the modifier's GUID and address. Returns
        /// false when a lookup fails, the recipient lacks the UE_TIME_OFF_MOD opt-in, or the
        /// recipient has no address. Returns true once AddToOutbox is called, whatever its result.
        /// </summary>
        private bool SendTimeOffModifiedEmailToUser(string sTimeOffId, string sSendToUserId, string sModifyUserId, out string sError)
        {
            sError = "";

            try
            {
                BaseDataSet dataSet = new BaseDataSet(GlobalVars);
                EmailOutboxSet emailOutboxSet = new EmailOutboxSet(GlobalVars);

                // The time off record is loaded again here with false, while the caller loaded it
                // with true.
                TimeOffSet timeOffSet = dataSet.GetTimeOffSet(sTimeOffId, false);
                if (timeOffSet == null)
                    return false;

                string sEmployeeId = timeOffSet.GetEmployeeId();
                UserSet employeeUserSet = timeOffSet.GetEmployeeUserSet();
                if (employeeUserSet == null)
                    return false;

                UserSet toUserSet = dataSet.GetUserSet(sSendToUserId, false);
                if (toUserSet == null)
                    return false;

                UserSet modifyUserSet = dataSet.GetUserSet(sModifyUserId, false);
                if (modifyUserSet == null)
                    return false;

                UserSet globalUserSet = dataSet.GetGlobalUserSet(false);
                if (globalUserSet == null)
                    return false;

                if (false == globalUserSet.HasEmailNotification(sSendToUserId, UserSet.UE_TIME_OFF_MOD, true))
                    return false;

                string sToEmail = toUserSet.GetEmail();
                string sFromEmail = modifyUserSet.GetEmail();

                if (string.IsNullOrEmpty(sToEmail))
                    return false;

                string sNotification = UserSet.UE_TIME_OFF_MOD.ToString();
                // The subject is the same one used for new requests, and only the body says the
                // request was modified.
                string sSubject = EMAIL_SUBJECT_TIMEOFF;
                string sBody;

                string sBeginDate = timeOffSet.GetBeginDateAsString();
                string sEndDate = timeOffSet.GetEndDateAsString();
                string sHours = timeOffSet.GetHoursOffAsString();
                string sReason = timeOffSet.GetReasonName();
                string sAvailable = timeOffSet.GetAvailableFromPolicyAsString();
                string sEarn = timeOffSet.GetEarnTextFromPolicyAsString();
                string sStatus = timeOffSet.GetStatusName();

                string sEmployeeName = employeeUserSet.GetName();
                string sModifyName = modifyUserSet.GetName();

                sBody = string.Format(EMAIL_BODY_TIMEOFFMOD, sEmployeeName, sModifyName, sBeginDate, sEndDate, sHours, sReason, sAvailable, sEarn, sStatus);

                string sFromUserGuid = sModifyUserId;
                string sToUserGuid = sSendToUserId;

                emailOutboxSet.AddToOutbox(sFromUserGuid, sToUserGuid, sFromEmail, sToEmail, sSubject, sBody, "", sNotification, out sError);

                System.Threading.Thread.Sleep(0);

                return true;
            }
            catch (System.Exception e)
            {
                sError = e.Message;
                return false;
            }
        }
        //-------------------------------------------------------
        // Send emails using project members and orgs
        //-------------------------------------------------------

        // This function is used to watch people who have been 
        // assigned or unassigned
        public void CheckQueueAssignToProject(UserLogin UserLogin, string sProjectId, List<string> BeforeAssignUserIds, List<string> AfterAssignUserIds )
        {
            // Compares the lists before and after a change with
            // BaseDataSet.IsAvailableInHierarchy. Ids in the after list not found in the before
            // list get an assignment email; ids in the before list not found in the after list get
            // an unassignment email. With plain membership, before {A, B} and after {B, C}
            // notifies C as assigned and A as unassigned.
            BaseDataSet dataSet = new BaseDataSet(GlobalVars);

            // Send a notification to user who are newly assigned to project
            for (int i = 0; i < AfterAssignUserIds.Count; i++)
            {
                string sActualUserId = AfterAssignUserIds[i];

                // see if the actual user was in the list
                if (dataSet.IsAvailableInHierarchy(sActualUserId, BeforeAssignUserIds))
                    continue;

                // Each notice goes through CheckSendAssignToProject, which applies its own self,
                // address and opt-in checks.
                CheckSendAssignToProject(UserLogin, sProjectId, sActualUserId, true);
            }
            
            // Send a notification to user who are newly removed
            for (int i = 0; i < BeforeAssignUserIds.Count; i++)
            {
                string sActualUserId = BeforeAssignUserIds[i];

                // see if the actual user is still in the list
                if (dataSet.IsAvailableInHierarchy(sActualUserId, AfterAssignUserIds))
                    continue;

                // Send a notification only if there is at least one remaining assignment on this project
                if (AfterAssignUserIds.Count > 0)
                    CheckSendAssignToProject(UserLogin, sProjectId, sActualUserId, false);
            }

        }

        // This sends an email to a user who has been assigned to or unassigned from a project
        public void CheckSendAssignToProject(UserLogin UserLogin, string sProjectId, string sAssignUserId, bool bAssigned)
        {
            // Returns silently on any empty input, when the login assigns themself, when a set
            // cannot be loaded, or when the user lacks the UE_ASSIGN_PROJECT opt-in. Assignment
            // and unassignment share that code and subject.
            if (string.IsNullOrEmpty(sProjectId))
                return;

            if (string.IsNullOrEmpty(sAssignUserId))
                return;

            if (UserLogin == null)
                return;

            if (string.IsNullOrEmpty(UserLogin.sUserId))
                return;

            BaseDataSet dataSet = new BaseDataSet(GlobalVars);
            EmailOutboxSet emailOutboxSet = new EmailOutboxSet(GlobalVars);

            // The compare ignores case, so users who change their own assignment get no email.
            if (string.Compare(UserLogin.sUserId, sAssignUserId, true) == 0)
                return;

            ProjectSet projectSet = dataSet.GetProjectSet(sProjectId, false);
            UserSet userSet = dataSet.GetUserSet(sAssignUserId, false);
            UserSet assignedUserLogin = dataSet.GetUserSet(UserLogin.sUserId, false);

            if (projectSet == null)
                return;

            if (userSet == null)
                return;

            if (assignedUserLogin == null)
                return;

            UserSet globalUserSet = dataSet.GetGlobalUserSet(false);
            if (globalUserSet == null)
                return;

            // This returns true only if the assigned user has asked to be notified
            if (globalUserSet.HasEmailNotification(userSet.GetGUID(), UserSet.UE_ASSIGN_PROJECT, true) == false)
                return;

            string sToEmail = userSet.GetEmail();
            // sFromUserGuid holds the assigned user's id. In the AddToOutbox call below it takes
            // the recipient-id position, with the login's id as sender, following the argument
            // order used throughout this class.
            string sFromUserGuid = sAssignUserId;
            string sFromEmail = UserLogin.sEmail; ;
            string sUserId = UserLogin.sUserId;

            if (string.IsNullOrEmpty(sToEmail))
                return;

            string sProjectName = projectSet.GetName();

            OrgObjectSet orgObjectSet = new OrgObjectSet(GlobalVars);
            // The assignment text is the project's full current assignment list for "All users".
            // It fills the "Assigned" slot of both templates.
            string sAssignments = orgObjectSet.GetObjectAssignments(projectSet.GetGUID(), "All users");


            string sNotification;
            string sEmailSubject;
            string sBody;
            sNotification = UserSet.UE_ASSIGN_PROJECT.ToString();
            sEmailSubject = EMAIL_SUBJECT_ASSNPROJ;
            // The login's username appears as "Assign by" or "Unassign by".
            string sAssignBy = UserLogin.sUsername;
            if (bAssigned)
            {
                sBody = string.Format(EMAIL_BODY_ASSNPROJ, sProjectName, sAssignments, sAssignBy);
            }
            else
            {
                sBody = string.Format(EMAIL_BODY_UNASSNPROJ, sProjectName, sAssignments, sAssignBy);
            }

            string sError = "";                
            emailOutboxSet.AddToOutbox(sUserId, sFromUserGuid, sFromEmail, sToEmail, sEmailSubject, sBody, "", sNotification, out sError);

            System.Threading.Thread.Sleep(0);

        }

        public void CheckSendTimesheetRejectedEmail(UserLogin UserLogin, string sFromUserId, string sToUserId, DateTime TimesheetDate, string sNotes)
        {
            // Tells sToUserId that the timesheet dated TimesheetDate was rejected by sFromUserId,
            // sending the notes from the rejecting user's address. Returns silently on invalid
            // input, a rejection from oneself to oneself, missing sets, no opt-in or no address,
            // and swallows any exception.
            try
            {
                if (UserLogin == null)
                    return;

                if (string.IsNullOrEmpty(sFromUserId))
                    return;

                if (string.IsNullOrEmpty(sToUserId))
                    return;

                if (string.IsNullOrEmpty(UserLogin.sUserId))
                    return;

                // Dates before 1970, including a default DateTime whose year is 1, end the call.
                if (TimesheetDate.Year < 1970)
                    return;

                // Skip if it's from yourself to yourself
                if (string.Compare(sFromUserId, sToUserId, true) == 0)
                    return;

                BaseDataSet dataSet = new BaseDataSet(GlobalVars);
                EmailOutboxSet emailOutboxSet = new EmailOutboxSet(GlobalVars);

                UserSet globalUserSet = dataSet.GetGlobalUserSet(false);
                if (globalUserSet == null)
                    return;

                // Get the from user set
                UserSet fromUserSet = dataSet.GetUserSet(sFromUserId, false);
                if (fromUserSet == null)
                    return;

                // Get the to user set
                UserSet toUserSet = dataSet.GetUserSet(sToUserId, false);
                if (fromUserSet == null)
                    return;

                // ===> Bail if the user doesn't want to be notified
                if (false == globalUserSet.HasEmailNotification(sToUserId, UserSet.UE_REJECT_TIMESHEET, true))
                    return;

                string sToEmail = toUserSet.GetEmail();

                // ===> Bail if there's no email
                if (string.IsNullOrEmpty(sToEmail))
                    return;

                string sFromEmail = fromUserSet.GetEmail();

                string sNotification = UserSet.UE_REJECT_TIMESHEET.ToString();
                string sEmailSubject = EMAIL_SUBJECT_REJECT;

                string sManagerName = fromUserSet.GetName();
                string sTimesheetDate = TimesheetDate.ToShortDateString();
                // The rejecting user's name fills the Manager slot, and the notes are inserted as
                // given.
                string sBody = string.Format(EMAIL_BODY_REJECT, sTimesheetDate, sManagerName, sNotes);

                string sError = "";
                emailOutboxSet.AddToOutbox(sFromUserId, sToUserId, sFromEmail, sToEmail, sEmailSubject,
                    sBody, "", sNotification, out sError);

                System.Threading.Thread.Sleep(0);

            }
            catch(System.Exception e)
            {
                // The caught message is held only in a local variable, so the caller receives no
                // sign of a failure.
                string sError = e.Message;
            }

        }

    }
}
