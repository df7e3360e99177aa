/*
 * Defines the numeric ids, display names and descriptions for two separate sets of per-user
 * settings: user rights, prefixed UR_, and notification events, prefixed UE_. Each id other than
 * the two NONE values has a NAME string and a DESC string with the same suffix. The NAME string is
 * a short label and the DESC string is a longer explanation. A screen that lists rights or events
 * can therefore show both texts next to the stored number. The two sets reuse the same small
 * integers, so a number alone does not say which set it came from.
 */
using System.Data.OleDb;
using System.Web;
using System.Windows.Forms;
using System.Globalization;

namespace cysafen
{
	/// <summary>
	/// This class defines all of the levels of permissions that are available in the
	/// access tables for tasks, projects, reports, and other features in the program.
	/// The values displayed in the user defaults screen, for example, are based on the
	/// values from this class.
	/// </summary>
	public partial class UserSet : cysafen.BaseDataSet
	{
		// User Rights -- Available to an employee whose access level is set for a client, project, or project task.
		public static int UR_NONE = 0;
		/// <summary>
		/// UR_SUPERUSER sits at 1000, far outside the 1 to 51 run used by the other rights, so a
		/// right added at the next free number cannot collide with it. These ids are ordinary
		/// static fields rather than const, so C# does not accept them as switch case labels;
		/// compare them with if tests instead.
		/// </summary>
		public static int UR_SUPERUSER = 1000;
		/// <summary>
		/// The superuser description covers admin rights plus access to items that are not
		/// assigned, which overlaps in meaning with ids 1 to 3 and with the assignment limit at 29.
		/// Nothing in these fields links the numbers to each other.
		/// </summary>
		public static string UR_NAME_SUPERUSER = "Superuser access";
		public static string UR_DESC_SUPERUSER = "Admin rights, and access to all items, even if not assigned";
		/// <summary>
		/// The ordinary rights start at 1 and each later right takes the next integer. The NAME and
		/// DESC pair under an id keeps the same suffix, so the three fields stay matched when they
		/// are read together.
		/// </summary>
		public static int UR_ADMIN_USERS = 1;
		public static string UR_NAME_ADMIN_USERS = "Administer users";
		public static string UR_DESC_ADMIN_USERS = "View a list of employees who can access the program or scan barcodes";
		public static int UR_ADMIN_OBJECTS = 2;
		public static string UR_NAME_ADMIN_OBJECTS = "Administer projects, clients, etc.";
		public static string UR_DESC_ADMIN_OBJECTS = "Create new projects, clients and other items that control how employees use the program";
		public static int UR_ADMIN_RPTS = 3;
		public static string UR_NAME_ADMIN_RPTS = "Administer reports";
		public static string UR_DESC_ADMIN_RPTS = "Modify and create new custom reports";
		/// <summary>
		/// The UR_VIEW_ ids (PT, TS, TL, EX and BL here, and TO, RPT, WO and IN further down) each
		/// grant access to a whole view. Most of the rights after them narrow what can be done
		/// inside a view.
		/// </summary>
		public static int UR_VIEW_PT = 4;
		public static string UR_NAME_VIEW_PT = "Access to Project Tasks";
		public static string UR_DESC_VIEW_PT = "View a list of project tasks for the purpose of editing";
		public static int UR_VIEW_TS = 5;
		public static string UR_NAME_VIEW_TS = "Access to Timesheet";
		public static string UR_DESC_VIEW_TS = "View the timesheet for entering hours";
		public static int UR_VIEW_TL = 6;
		public static string UR_NAME_VIEW_TL = "Access to Time Logs";
		public static string UR_DESC_VIEW_TL = "View the time log for entering hours";
		public static int UR_VIEW_EX = 7;
		public static string UR_NAME_VIEW_EX = "Access to Expenses";
		public static string UR_DESC_VIEW_EX = "View the list of expenses for entering new items";
		public static int UR_VIEW_BL = 8;
		public static string UR_NAME_VIEW_BL = "Access to Invoicing";
		public static string UR_DESC_VIEW_BL = "View and create client invoices";
		/// <summary>
		/// Refreshing tasks has its own number, separate from UR_VIEW_PT at 4. Seeing the task list
		/// and pulling tasks from an external source can therefore be granted apart.
		/// </summary>
		public static int UR_VIEW_PT_REFRESH = 9;
		public static string UR_NAME_VIEW_PT_REFRESH = "Can refresh project tasks";
		public static string UR_DESC_VIEW_PT_REFRESH = "Get project tasks from external sources like Microsoft® Project®";
		/// <summary>
		/// UR_AUTO_LOGIN, UR_RMBR_PAGES at 45 and UR_NO_SESSTIMEOUT at 46 describe session
		/// behaviour rather than access to data, yet they share one numbering with the permissions.
		/// </summary>
		public static int UR_AUTO_LOGIN = 10;
		public static string UR_NAME_AUTO_LOGIN = "Automatically log in each time program starts up";
		public static string UR_DESC_AUTO_LOGIN = "Open the program without asking for login information (Remember the last login)";
		public static int UR_CHANGE_PASS = 11;
		public static string UR_NAME_CHANGE_PASS = "Can change password";
		public static string UR_DESC_CHANGE_PASS = "Allow employee to change their own password";
		public static int UR_OPTIONS = 12;
		public static string UR_NAME_OPTIONS = "Access to program options";
		public static string UR_DESC_OPTIONS = "All the employee to view and change program options";
		/// <summary>
		/// Two rights cover workgroup boundaries: 13 for editing projects outside the employee's
		/// group and 14 for making new projects visible to other groups. Id 30 further down covers
		/// projects managed by other users.
		/// </summary>
		public static int UR_PROJ_EDIT_OTHER = 13;
		public static string UR_NAME_PROJ_EDIT_OTHER = "Can edit projects outside group";
		public static string UR_DESC_PROJ_EDIT_OTHER = "Allow access to projects that are not available to this employee's workgroup";
		public static int UR_PROJ_ADD_OTHER = 14;
		public static string UR_NAME_PROJ_ADD_OTHER = "Newly created projects available to outside groups";
		public static string UR_DESC_PROJ_ADD_OTHER = "New projects will be available to all users, including those outside the employee's workgroup";
		public static int UR_SHOW_NAV_PANE = 15;
		public static string UR_NAME_SHOW_NAV_PANE = "Show the filter pane (pane at the left)";
		public static string UR_DESC_SHOW_NAV_PANE = "Allow the user to filter using the tree at the left";
		/// <summary>
		/// Task rights are split by action: 16 create, 17 edit, 18 delete and, further on, 26
		/// complete. A role can hold any mix of them.
		/// </summary>
		public static int UR_PT_NEW = 16;
		public static string UR_NAME_PT_NEW = "Can create new project tasks";
		public static string UR_DESC_PT_NEW = "Ability to create new project tasks that can be scanned or displayed in the timesheet";
		public static int UR_PT_EDIT = 17;
		public static string UR_NAME_PT_EDIT = "Can edit project tasks";
		public static string UR_DESC_PT_EDIT = "Ability to edit existing project tasks";
		public static int UR_PT_DEL = 18;
		public static string UR_NAME_PT_DEL = "Can delete project tasks";
		public static string UR_DESC_PT_DEL = "Ability to delete existing project tasks";
		public static int UR_VIEW_TO = 19;
		public static string UR_NAME_VIEW_TO = "Access to Time Off";
		public static string UR_DESC_VIEW_TO = "Display the Time Off view, and allow user to enter Time Off requests";
		/// <summary>
		/// The *_NONE rights 20, 21, 22, 42, 43 and 50 each allow a record to be saved with one
		/// field left empty: project task, client, account, project, category and subproject in
		/// turn. Each field has its own id, so allowing an empty client does not allow an empty
		/// project.
		/// </summary>
		public static int UR_PT_NONE = 20;
		public static string UR_NAME_PT_NONE = "Can log time with no project task";
		public static string UR_DESC_PT_NONE = "Can enter hours or scan jobs without a project task";
		public static int UR_CL_NONE = 21;
		public static string UR_NAME_CL_NONE = "Can log time with no client";
		public static string UR_DESC_CL_NONE = "Can enter hours or scan jobs that do not have a client associated with it";
		public static int UR_AC_NONE = 22;
		public static string UR_NAME_AC_NONE = "Can add expenses with no accounts";
		public static string UR_DESC_AC_NONE = "Can enter expense records without an account associated with it";
		public static int UR_PR_EDIT = 23;
		public static string UR_NAME_PR_EDIT = "Can edit project fields in time logs";
		public static string UR_DESC_PR_EDIT = "Allow employee to modify the project fields in time logs";
		/// <summary>
		/// Rate visibility is split between client rates at 24 and salary rates at 41, so a user
		/// can see one without the other.
		/// </summary>
		public static int UR_COSTS_CLIENT = 24;
		public static string UR_NAME_COSTS_CLIENT = "Can view client rates and costs";
		public static string UR_DESC_COSTS_CLIENT = "Display client rates in the program";
		public static int UR_ONE_CLIENT = 25;
		public static string UR_NAME_ONE_CLIENT = "Allow time to be spread over multiple clients";
		public static string UR_DESC_ONE_CLIENT = "Allow the use of multiple clients for single time logs";
		public static int UR_PT_CMPT = 26;
		public static string UR_NAME_PT_CMPT = "Can mark tasks as complete";
		public static string UR_DESC_PT_CMPT = "Mark or scan barcode completions for project tasks";
		/// <summary>
		/// Approving timesheets at 27 is a separate grant from viewing one's own timesheet at 5.
		/// </summary>
		public static int UR_TS_APPR = 27;
		public static string UR_NAME_TS_APPR = "Can view timesheet approvals";
		public static string UR_DESC_TS_APPR = "Approve timesheets containing time and materials for other employees";
		public static int UR_VIEW_RPT = 28;
		public static string UR_NAME_VIEW_RPT = "Access to stock reports";
		public static string UR_DESC_VIEW_RPT = "Run the built-in reports that are installed with the program";
		/// <summary>
		/// Unlike most rights, this one restricts: its description limits the holder to items they
		/// are assigned. That is the reverse of UR_SUPERUSER, which reaches items even if they are
		/// not assigned.
		/// </summary>
		public static int UR_USR_ASSIGN = 29;
		public static string UR_NAME_USR_ASSIGN = "Show only items assigned to this user";
		public static string UR_DESC_USR_ASSIGN = "Limit this user to only the items they are assigned to. Example: only projects the employee is on";
		public static int UR_PROJ_EDIT_MGR = 30;
		public static string UR_NAME_PROJ_EDIT_MGR = "Can edit projects from other managers";
		public static string UR_DESC_PROJ_EDIT_MGR = "Modify projects that are managed by other users";
		/// <summary>
		/// This right is also phrased in the negative: holding 31 removes the need for special
		/// notes, so a user without it is the one who must give them.
		/// </summary>
		public static int UR_NOTES_NOT_REQ = 31;
		public static string UR_NAME_NOTES_NOT_REQ = "Modify time without requiring special notes";
		public static string UR_DESC_NOTES_NOT_REQ = "Do not require special notes for each change to time and expense records";
		/// <summary>
		/// Billable at 32 and billed at 33 are two distinct flags with separate rights, so a user
		/// may change one checkbox but not the other.
		/// </summary>
		public static int UR_ENABLE_BILLABLE = 32;
		public static string UR_NAME_ENABLE_BILLABLE = "Enable Billable option for time and expenses";
		public static string UR_DESC_ENABLE_BILLABLE = "Allow the employee to check and uncheck billable options";
		public static int UR_ENABLE_BILLED = 33;
		public static string UR_NAME_ENABLE_BILLED = "Enable Billed option for time and expenses";
		public static string UR_DESC_ENABLE_BILLED = "Allow the employee to check and uncheck billed options";
		/// <summary>
		/// Holding 34 lets the user dismiss the locked-record warning rather than be stopped by it,
		/// per its description.
		/// </summary>
		public static int UR_BYPASS_LOCKS = 34;
		public static string UR_NAME_BYPASS_LOCKS = "Can bypass locks";
		public static string UR_DESC_BYPASS_LOCKS = "Allow user to dismiss warning about locked records such as time and expenses";
		public static int UR_CHANGE_PAYTYPE = 35;
		public static string UR_NAME_CHANGE_PAYTYPE = "Can change pay type";
		public static string UR_DESC_CHANGE_PAYTYPE = "Allow user to change the pay type for time log records";
		public static int UR_OTHER_USERS = 36;
		public static string UR_NAME_OTHER_USERS = "Can enter time and expenses for other employees";
		public static string UR_DESC_OTHER_USERS = "Allow the user to enter or modify records that belong to other employees";
		/// <summary>
		/// Both date texts include today. Granting only 37, or only 38, therefore still allows a
		/// record dated today.
		/// </summary>
		public static int UR_ENTER_FUTURE = 37;
		public static string UR_NAME_ENTER_FUTURE = "Can enter time and expenses into today or future dates";
		public static string UR_DESC_ENTER_FUTURE = "Allow the user to enter new records into the future";
		public static int UR_ENTER_PAST = 38;
		public static string UR_NAME_ENTER_PAST = "Can enter time and expenses into today or past dates";
		public static string UR_DESC_ENTER_PAST = "Allow the user to enter new records into the past";
		public static int UR_IMPORTEXPORT = 39;
		public static string UR_NAME_IMPORTEXPORT = "Can import and export";
		public static string UR_DESC_IMPORTEXPORT = "Bring in new records from external systems, and export data to other systems";
		public static int UR_VIEW_WO = 40;
		public static string UR_NAME_VIEW_WO = "Access to Work Orders";
		public static string UR_DESC_VIEW_WO = "View the Work Orders list and create new work order documents";
		public static int UR_COSTS_SALARY = 41;
		public static string UR_NAME_COSTS_SALARY = "Can view salary rates and costs";
		public static string UR_DESC_COSTS_SALARY = "Display salary rates in the program";
		public static int UR_PR_NONE = 42;
		public static string UR_NAME_PR_NONE = "Can log time with no project";
		public static string UR_DESC_PR_NONE = "Can enter hours or scan jobs without a project";
		public static int UR_CT_NONE = 43;
		public static string UR_NAME_CT_NONE = "Can log time with no category";
		public static string UR_DESC_CT_NONE = "Can enter hours or scan jobs without a category";
		public static int UR_VIEW_IN = 44;
		public static string UR_NAME_VIEW_IN = "Access to Inventory";
		public static string UR_DESC_VIEW_IN = "View inventory for managing materials";
		/// <summary>
		/// Ids 45 and 46, like 10, concern how the session behaves rather than which data can be
		/// reached.
		/// </summary>
		public static int UR_RMBR_PAGES = 45;
		public static string UR_NAME_RMBR_PAGES = "Keep pages opened between logins";
		public static string UR_DESC_RMBR_PAGES = "Remember which pages were opened from the last login";
		public static int UR_NO_SESSTIMEOUT = 46;
		public static string UR_NAME_NO_SESSTIMEOUT = "Stay logged in, no session timeout";
		public static string UR_DESC_NO_SESSTIMEOUT = "Remain logged in indefinitely without timing the session out";
		/// <summary>
		/// No right in this list uses 47: the ids jump from UR_NO_SESSTIMEOUT at 46 to UR_TL_EDIT
		/// at 48.
		/// </summary>
		public static int UR_TL_EDIT = 48;
		public static string UR_NAME_TL_EDIT = "Can edit time logs";
		public static string UR_DESC_TL_EDIT = "Ability to edit time logs";
		/// <summary>
		/// Editing dates at 49 is a separate grant from editing time logs at 48, so a user can
		/// change a log's other fields while its date stays fixed.
		/// </summary>
		public static int UR_TL_DATES = 49;
		public static string UR_NAME_TL_DATES = "Can edit time logs dates";
		public static string UR_DESC_TL_DATES = "Ability to edit time log dates";

		/// <summary>
		/// This block continues the count after 49. The next free right id after UR_AI_ACCESS at 51
		/// is 52.
		/// </summary>
		public static int UR_SP_NONE = 50;
		public static string UR_NAME_SP_NONE = "Can log time with no subproject";
		public static string UR_DESC_SP_NONE = "Can enter hours or scan jobs without a subproject";
		/// <summary>
		/// One id covers both AI chat and AI updates to projects and tasks, so they cannot be
		/// granted apart.
		/// </summary>
		public static int UR_AI_ACCESS = 51;
		public static string UR_NAME_AI_ACCESS = "Access to AI";
		public static string UR_DESC_AI_ACCESS = "Allow AI chat and AI updates to projects and tasks";

		// User Events -- Calendar events that an employee can be notified of by email or instant message.
		public static int UE_NONE = 0;
		/// <summary>
		/// Event ids start again at 1 in their own numbering. The value 1 means UR_ADMIN_USERS in
		/// one set and UE_NOT_SUBMITED in the other, so the caller must know which set a stored
		/// number came from.
		/// </summary>
		public static int UE_NOT_SUBMITED = 1;
		public static string UE_NAME_NOT_SUBMITED = "Timesheet (for last week) was not submitted";
		public static string UE_DESC_NOT_SUBMITED = "The user timesheet was not submitted before the first day of this week";
		/// <summary>
		/// Ids 2 to 6 form a ladder of low-hour thresholds at 40, 35, 30, 25 and 20. A 28 hour week
		/// is below 40, 35 and 30 at once, so each threshold is a separate event that can be chosen
		/// on its own.
		/// </summary>
		public static int UE_BELOW_40HOURS = 2;
		public static string UE_NAME_BELOW_40HOURS = "Timesheet (for last week) is less than 40 hours";
		public static string UE_DESC_BELOW_40HOURS = "The total hours for all time logs in last week's timesheet was less than 40";
		public static int UE_BELOW_35HOURS = 3;
		public static string UE_NAME_BELOW_35HOURS = "Timesheet (for last week) is less than 35 hours";
		public static string UE_DESC_BELOW_35HOURS = "The total hours for all time logs in last week's timesheet was less than 35";
		public static int UE_BELOW_30HOURS = 4;
		public static string UE_NAME_BELOW_30HOURS = "Timesheet (for last week) is less than 30 hours";
		public static string UE_DESC_BELOW_30HOURS = "The total hours for all time logs in last week's timesheet was less than 30";
		public static int UE_BELOW_25HOURS = 5;
		public static string UE_NAME_BELOW_25HOURS = "Timesheet (for last week) is less than 25 hours";
		public static string UE_DESC_BELOW_25HOURS = "The total hours for all time logs in last week's timesheet was less than 25";
		public static int UE_BELOW_20HOURS = 6;
		public static string UE_NAME_BELOW_20HOURS = "Timesheet (for last week) is less than 20 hours";
		public static string UE_DESC_BELOW_20HOURS = "The total hours for all time logs in last week's timesheet was less than 20";
		/// <summary>
		/// Assignment to a project at 7 and to a task at 8 are separate events.
		/// </summary>
		public static int UE_ASSIGN_PROJECT = 7;
		public static string UE_NAME_ASSIGN_PROJECT = "User has been assigned to a project";
		public static string UE_DESC_ASSIGN_PROJECT = "A new employee has been added to a project";
		public static int UE_ASSIGN_TASK = 8;
		public static string UE_NAME_ASSIGN_TASK = "User has been assigned to a task";
		public static string UE_DESC_ASSIGN_TASK = "A new employee has been added to a task";
		public static int UE_TIME_OFF_REQ = 9;
		public static string UE_NAME_TIME_OFF_REQ = "Time off request has been submitted";
		public static string UE_DESC_TIME_OFF_REQ = "A new time off request was entered by an employee";
		/// <summary>
		/// Ids 10 to 13 each describe a list of tasks rather than a single occurrence: tasks
		/// starting next week, tasks starting tomorrow and two past-due lists. The two past-due ids
		/// share one description.
		/// </summary>
		public static int UE_TASKS_UPNEXTWEEK = 10;
		public static string UE_NAME_TASKS_UPNEXTWEEK = "Upcoming tasks next week";
		public static string UE_DESC_TASKS_UPNEXTWEEK = "View a list of project tasks that are scheduled to start next week";
		public static int UE_TASKS_UPTOMORROW = 11;
		public static string UE_NAME_TASKS_UPTOMORROW = "Upcoming tasks tomorrow";
		public static string UE_DESC_TASKS_UPTOMORROW = "View a list of project tasks that are scheduled to start tomorrow";
		public static int UE_TASKS_DUELASTWEEK = 12;
		public static string UE_NAME_TASKS_DUELASTWEEK = "Overdue tasks last week";
		public static string UE_DESC_TASKS_DUELASTWEEK = "View a list of project tasks with past due dates";
		public static int UE_TASKS_DUEYESTERDAY = 13;
		public static string UE_NAME_TASKS_DUEYESTERDAY = "Overdue tasks tomorrow";
		public static string UE_DESC_TASKS_DUEYESTERDAY = "View a list of project tasks with past due dates";
		/// <summary>
		/// Time off has two events: 9 for a new request and 14 for a change to an existing one.
		/// </summary>
		public static int UE_TIME_OFF_MOD = 14;
		public static string UE_NAME_TIME_OFF_MOD = "Time off record was modified";
		public static string UE_DESC_TIME_OFF_MOD = "An employee modified a time off request";
		public static int UE_SUBMIT_TIMESHEET = 15;
		public static string UE_NAME_SUBMIT_TIMESHEET = "Timesheet was submitted";
		public static string UE_DESC_SUBMIT_TIMESHEET = "An employee submitted their timesheet for review";
		public static int UE_TASK_PERC_WARN = 16;
		public static string UE_NAME_TASK_PERC_WARN = "Task percentage was exceeded";
		public static string UE_DESC_TASK_PERC_WARN = "The '% complete' for a project task was exceeded";
		public static int UE_REJECT_TIMESHEET = 17;
		public static string UE_NAME_REJECT_TIMESHEET = "Timesheet has been rejected";
		public static string UE_DESC_REJECT_TIMESHEET = "An employee timesheet was reviewed, and rejected for incorrect entries";
		/// <summary>
		/// The texts of ids 18 and 19 describe turning notifications off, for timesheet submissions
		/// and time off requests. They pair with 15 and 9 as opt-outs rather than being events
		/// themselves.
		/// </summary>
		public static int UE_NO_TS_SUBMIT = 18;
		public static string UE_NAME_NO_TS_SUBMIT = "No notification when submitting timesheet";
		public static string UE_DESC_NO_TS_SUBMIT = "Do not send notifications when users submit timesheets";
		public static int UE_NO_TO_REQUEST = 19;
		public static string UE_NAME_NO_TO_REQUEST = "No notification when requesting time off";
		public static string UE_DESC_NO_TO_REQUEST = "Do not send notifications when users submit time off requests";
		/// <summary>
		/// Id 20 adds a 37.5 hour threshold after the ladder at 2 to 6, so ids are not ordered by
		/// threshold: 40 is 2, 37.5 is 20 and 35 is 3. The identifier keeps only the whole part of
		/// the number.
		/// </summary>
		public static int UE_BELOW_37HOURS = 20;
		public static string UE_NAME_BELOW_37HOURS = "Timesheet (for last week) is less than 37.5 hours";
		public static string UE_DESC_BELOW_37HOURS = "The total hours for all time logs in last week's timesheet was less than 37.5";
		/// <summary>
		/// Ids 21 to 23 form the matching over-hours ladder at 40, 45 and 50. A 47 hour week is
		/// above 40 and 45 but not 50.
		/// </summary>
		public static int UE_ABOVE_40HOURS = 21;
		public static string UE_NAME_ABOVE_40HOURS = "Timesheet (for last week) is more than 40 hours";
		public static string UE_DESC_ABOVE_40HOURS = "The total hours for all time logs in last week's timesheet was greater than 40";
		public static int UE_ABOVE_45HOURS = 22;
		public static string UE_NAME_ABOVE_45HOURS = "Timesheet (for last week) is more than 45 hours";
		public static string UE_DESC_ABOVE_45HOURS = "The total hours for all time logs in last week's timesheet was greater than 45";
		public static int UE_ABOVE_50HOURS = 23;
		public static string UE_NAME_ABOVE_50HOURS = "Timesheet (for last week) is more than 50 hours";
		public static string UE_DESC_ABOVE_50HOURS = "The total hours for all time logs in last week's timesheet was greater than 50";
		/// <summary>
		/// Id 24 compares a single day against the scheduled hours instead of a fixed number of
		/// hours.
		/// </summary>
		public static int UE_YESTERDAY_BELOW = 24;
		public static string UE_NAME_YESTERDAY_BELOW = "Yesterday's timesheet is less than scheduled";
		public static string UE_DESC_YESTERDAY_BELOW = "The total hours for all time logs in yesterday's timesheet was less than scheduled";
		public static int UE_TASK_COMPLETED = 25;
		public static string UE_NAME_TASK_COMPLETED = "Task marked as complete";
		public static string UE_DESC_TASK_COMPLETED = "Some project tasks were marked as complete";
		public static int UE_ALLNOT_SUBMITED = 26;
		public static string UE_NAME_ALLNOT_SUBMITED = "All users who have not submitted timesheets";
		public static string UE_DESC_ALLNOT_SUBMITED = "View a list of all employees who submitted timesheets last week";
		public static int UE_TASKS_DUETHISWEEK = 27;
		public static string UE_NAME_TASKS_DUETHISWEEK = "Tasks due this week";
		public static string UE_DESC_TASKS_DUETHISWEEK = "View a list of project tasks that are due this week";
		/// <summary>
		/// Ids 28 to 31 compare hours and cost with the project estimate at 90 and 100 percent. A
		/// project at 95 percent of its estimated hours meets 28 but not 29.
		/// </summary>
		public static int UE_HOURS_EXCEED_90 = 28;
		public static string UE_NAME_HOURS_EXCEED_90 = "Project hours exceed 90% of estimate";
		public static string UE_DESC_HOURS_EXCEED_90 = "View a list of projects where hours exceed 90% of estimate";
		public static int UE_HOURS_EXCEED_100 = 29;
		public static string UE_NAME_HOURS_EXCEED_100 = "Project hours exceed 100% of estimate";
		public static string UE_DESC_HOURS_EXCEED_100 = "View a list of projects where hours exceed 100% of estimate";
		public static int UE_COST_EXCEED_90 = 30;
		public static string UE_NAME_COST_EXCEED_90 = "Project cost exceeds 90% of estimate";
		public static string UE_DESC_COST_EXCEED_90 = "View a list of projects where cost exceeds 90% of estimate";
		public static int UE_COST_EXCEED_100 = 31;
		public static string UE_NAME_COST_EXCEED_100 = "Project cost exceeds 100% of estimate";
		public static string UE_DESC_COST_EXCEED_100 = "View a list of projects where cost exceeds 100% of estimate";
		/// <summary>
		/// A milestone due in 40 days falls within the 45 day window of 33 but not the 30 day
		/// window of 32.
		/// </summary>
		public static int UE_UPCOMING_MILE_30 = 32;
		public static string UE_NAME_UPCOMING_MILE_30 = "Project milestones due within 30 days";
		public static string UE_DESC_UPCOMING_MILE_30 = "View a list of project tasks representing milestones due within 30 days";
		public static int UE_UPCOMING_MILE_45 = 33;
		public static string UE_NAME_UPCOMING_MILE_45 = "Project milestones due within 45 days";
		public static string UE_DESC_UPCOMING_MILE_45 = "View a list of project tasks representing milestones due within 45 days";
		/// <summary>
		/// Id 34 is the only inventory event and the highest event id, so the next free event id is
		/// 35.
		/// </summary>
		public static int UE_INV_REORDER = 34;
		public static string UE_NAME_INV_REORDER = "Reorder inventory";
		public static string UE_DESC_INV_REORDER = "The quantity in stock has dropped below the reorder level, meaning it is time to reorder inventory";
	}
}
