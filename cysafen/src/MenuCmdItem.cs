/*
 * Describes one menu or toolbar command as a plain data object: a caption, an optional image
 * loaded by name, show and enable flags, and a set of optional payload fields such as sender and
 * target data sets, a value, an action name with parameters, a type to create, file and report
 * details, a prompt and toast settings. Each constructor fills only the fields its parameters
 * cover and leaves the rest null, false or at their initial values. Items nest through the Items
 * list to form a tree. FindAcceleratorKey searches that tree depth first, and FromTreeListItems
 * builds such a tree from TreeListItem trees, either nested or flattened. The many string
 * constants hold command captions and prompt texts, some with a {0} placeholder for string.Format.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace cysafen
{
    /// <summary>
    /// For any given item, only the fields set by its constructor or by later assignments carry
    /// data. Every other field stays null, false or zero, except Visible and Enabled, which start
    /// true, and ToastTimeoutMs, which starts at -1.
    /// </summary>
    public class MenuCmdItem
    {
        /// <summary>
        /// Every constructor except the parameterless one sets this caption. NewReportMenuCmdItem
        /// assigns it after calling the parameterless constructor.
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// Free-form payload. Depending on the constructor, it holds a caller value, the HomeIcon
        /// itself, or the TreeListItem's Value. Nothing in this class reads it back.
        /// </summary>
        public object Value { get; set; }
        /// <summary>
        /// Visible and Enabled are public fields, not properties, and both start true. An item is
        /// shown and usable unless the bVisible constructors, SetVisible or a caller change them.
        /// No constructor touches Enabled.
        /// </summary>
        public bool Visible = true;
        public bool Enabled = true;
        public Image Image { get; set; }
        public string ImageName { get; set; }
        /// <summary>
        /// Whether a sender ends up in SenderRecordset or SenderObject depends on which overload
        /// the compiler picks for the argument types. A BaseDataSet passed through an object-typed
        /// parameter lands in SenderObject.
        /// </summary>
        public BaseDataSet SenderRecordset { get; set; }
        public object SenderObject { get; set; }
        public BaseDataSet TargetRecordset { get; set; }
        /// <summary>
        /// Set by the constructors that accept a Prompt and by NewReportMenuCmdItem. Null means no
        /// prompt was given.
        /// </summary>
        public Prompt Prompt { get; set; }
        /// <summary>
        /// The four toast fields are normally written together through SetToast. Of the four, only
        /// ToastTimeoutMs has a non-default initial value.
        /// </summary>
        public ToastLevel ToastLevel { get; set; }
        public string ToastTitle { get; set; }
        public string ToastMessage { get; set; }
        public int ToastTimeoutMs { get; set; } = -1;
        /// <summary>
        /// Overwrites all four toast fields at once, so a second call replaces the first rather
        /// than merging with it. Omitting nTimeoutMs writes -1, the same value the property starts
        /// with, so such a call leaves the timeout as a fresh item has it. The values are only
        /// stored here; nothing is displayed.
        /// </summary>
        public void SetToast(ToastLevel level, string sTitle, string sMessage, int nTimeoutMs = -1)
        {
            ToastLevel = level;
            ToastTitle = sTitle;
            ToastMessage = sMessage;
            ToastTimeoutMs = nTimeoutMs;
        }
        /// <summary>
        /// Filled only by the constructors that take an AppContext parameter, and each of them
        /// defaults that parameter to null.
        /// </summary>
        public AppContext AppContext { get; set; }
        /// <summary>
        /// No constructor covers NewWindowInfo or OpenReportInfo, so they must be assigned after
        /// construction. OpenFileInfo is set only by the overload that takes an OpenFileInfo.
        /// </summary>
        public NewWindowInfo NewWindowInfo { get; set; }
        public OpenFileInfo OpenFileInfo { get; set; }
        public OpenReportInfo OpenReportInfo { get; set; }
        /// <summary>
        /// Holds a System.Type and is set only by the overload whose fourth parameter is a Type.
        /// Passing a Type as the fourth argument therefore selects that overload over the
        /// action-name ones.
        /// </summary>
        public Type nCreateNewObjectType { get; set; }
        /// <summary>
        /// Set by the constructors that take sPerformMenuActionName and by the TreeListItem
        /// overload, which also fills the parameter array. The array is stored by reference, so
        /// every item built by one FromTreeListItems call shares the same array instance.
        /// </summary>
        public string PerformMenuAction { get; set; }
        public object [] PerformMenuActionParameters { get; set; }
        public string ExtraInfo { get; set; }
        public string Pathname { get; set; }
        public bool RestartRequired { get; set; }
        public bool Checked { get; set; }
        /// <summary>
        /// No constructor sets it, so it holds default(KeysEnum) until assigned. FindAcceleratorKey
        /// compares against it with ==.
        /// </summary>
        public KeysEnum AcceleratorKey { get; set; }
        /// <summary>
        /// Set by NewReportMenuCmdItem together with TargetReportObjectId; the constructors leave
        /// both null.
        /// </summary>
        public string TargetReportPath { get; set; }
        public string TargetReportObjectId { get; set; }
        /// <summary>
        /// The three export fields are plain strings with no constructor support. Nothing in this
        /// class decodes or checks them.
        /// </summary>
        public string ExportDataBase64String { get; set; }
        public string ExportFilename { get; set; }
        public string ExportFileExt { get; set; }
        /// <summary>
        /// Copied from TreeListItem.ValueKey by the TreeListItem overload; every other constructor
        /// leaves it null.
        /// </summary>
        public string ValueKey { get; set; }
        /// <summary>
        /// Child items. The list starts empty, so children can be added at once. Because it is a
        /// public field, it can be replaced or set to null, and FindAcceleratorKey tolerates null
        /// here. In hierarchy mode, FromTreeListItems replaces it with the converted child list.
        /// </summary>
        public List<MenuCmdItem> Items = new List<MenuCmdItem>();


        //--------------------------------------------
        public const string CMD_SEPARATOR = "-";
        /// <summary>
        /// The CMD_ constants are caption texts grouped by area. As const strings, their values are
        /// embedded wherever they are used, so changing one means rebuilding every caller that
        /// references it. Code that matches commands by comparing Text needs these exact
        /// characters, including case and spacing.
        /// </summary>
        public const string CMD_PROPERTIES = "Properties";
        public const string CMD_DUPLICATE = "Duplicate";
        public const string CMD_DUPLICATEWITHTASKS = "Duplicate + Tasks";
        public const string CMD_RENAME = "Rename";
        public const string CMD_DELETE = "Delete";
        public const string CMD_RESTOREDOCKLAYOUT = "Restore Dock Layout";
        public const string CMD_UPDATE = "Update";
        public const string CMD_SAVE = "Save";
        public const string CMD_SAVEAS = "Save As...";
        public const string CMD_SAVEREPORT = "Save Report";
        public const string CMD_SAVEREPORTAS = "Save Report As...";
        public const string CMD_RENAMEREPORT = "Rename Report";
        public const string CMD_DELETEREPORT = "Delete Report";
        public const string CMD_DOWNLOADREPORT = "Download Report RPX File...";
        public const string CMD_PROJECT = "Project";
        public const string CMD_CLIENT = "Client";
        public const string CMD_PROJECTTASK = "Project Task";
        public const string CMD_TIMELOG = "Time log";
        public const string CMD_SUBPROJECT = "Subproject";
        public const string CMD_CATEGORY = "Category";
        public const string CMD_INVENTORY = "Inventory";
        public const string CMD_EXPENSE = "Expense";
        public const string CMD_USER = "User";
        public const string CMD_USERS = "Users";
        public const string CMD_WORKGROUP = "Workgroup";
        public const string CMD_TIMEOFF = "Time Off";
        public const string CMD_TIMEOFFREASON = "Time Off Reason";
        public const string CMD_TIMEOFFPOLICY = "Time Off Policy";
        public const string CMD_TIMEOFFREASONS = "Time Off Reasons";
        public const string CMD_TIMEOFFPOLICIES = "Time Off Policies";
        // more from the browser:
        public const string CMD_WIPITEM = "Wip Item";
        /// <summary>
        /// Singular and plural texts in these groups differ only by wording, such as Invoice and
        /// the plural list captions. Whole-string comparison is needed to keep them apart.
        /// </summary>
        public const string CMD_INVOICE = "Invoice";
        public const string CMD_BILLINGRATES = "Billing rates";
        public const string CMD_LICENSES = "User Licenses";
        public const string CMD_PORTFOLIOS = "Project portfolios";
        public const string CMD_ASSYLINES = "Assembly lines";
        // expense stuff:
        public const string CMD_EXPENSEACCOUNT = "Expense Account";
        public const string CMD_EXPENSETEMPLATE = "Expense Template";
        public const string CMD_EXPENSETEMPLATES = "Expense templates";
        public const string CMD_EXPENSEACCTS = "Expense accounts";
        public const string CMD_EXPENSETYPES = "Expense types";
        public const string CMD_EXPENSETRIPS = "Expense trips";
        public const string CMD_EXPENSETYPE = "Expense type";
        // reports
        public const string CMD_APPROVETIME = "Approve time and expenses";
        public const string CMD_PROJECTREVENUE = "Project revenue";
        public const string CMD_PROJECTCONTROL = "Project control";
        public const string CMD_REPORT = "Report";
        // barcode stuff
        public const string CMD_BARCODEMACRO = "Barcode macro";
        public const string CMD_BARCODEREQ = "Required scan";
        public const string CMD_BARCODERULE = "Barcode rule";
        // holiday stuff
        public const string CMD_HOLIDAY = "Holiday";
        // script stuff
        public const string CMD_SCRIPT = "Script";
        public const string CMD_SCRIPTS = "Scripts";
        // tool stuff
        public const string CMD_TOOLCONTROL = "Tool";
        // overtime stuff
        public const string CMD_ROUNDING = "Rounding rules";
        public const string CMD_OVERTIME = "Overtime rules";
        // pay period stuff
        public const string CMD_PAYPERIODS = "Pay periods";
        public const string CMD_LOCKDATERANGES = "Lock date ranges";
        public const string CMD_CUSTOMFIELD = "Custom field";
        public const string CMD_CUSTOMFIELDS = "Custom fields";
        // stop all timers
        public const string CMD_CHECKSTOPALLTIMERS = "Stop Timers At Scheduled Settings";
        // scheduled stuff
        public const string CMD_SCHEDULEDREPORT = "Scheduled report";
        public const string CMD_SCHEDULEDEXPORT = "Scheduled export";
        public const string CMD_SCHEDULEDIMPORT = "Scheduled import";
        public const string CMD_SCHEDULEDSCRIPT = "Scheduled script";
        // attachments
        public const string CMD_ATTACHMENT = "Attachment";
        public const string CMD_ATTACHMENTS = "Attachments";
        // file library
        public const string CMD_FILE = "File";
        public const string CMD_FILELIBRARY = "File Library";
        // timesheet stuff
        public const string CMD_SUBMITTIMESHEET = "Submit timesheet for approval";
        public const string CMD_APPROVETIMESHEET = "Approve this timesheet";
        public const string CMD_REJECTTIMESHEET = "Reject this timesheet";
        public const string CMD_TIMESHEETPREVWEEK = "Previous week";
        public const string CMD_TIMESHEETNEXTWEEK = "Next week";
        public const string CMD_TIMESHEETTHISWEEK = "This week";
        // go buttons
        public const string CMD_GOPREVWEEK = "Previous week";
        public const string CMD_GONEXTWEEK = "Next week";
        public const string CMD_GOTHISWEEK = "This week";
        /// <summary>
        /// These one-week moves have texts distinct from the week jumps above, so they can be
        /// matched by Text without that collision.
        /// </summary>
        public const string CMD_GOPREVONEWEEK = "Back one week";
        public const string CMD_GONEXTONEWEEK = "Forward one week";
        public const string CMD_TIMESHEETFAVORITES = "Favorites";
        // email stuff
        public const string CMD_EMAIL = "Email";
        public const string CMD_EMAILACCOUNTS = "Email Accounts";
        public const string CMD_EMAILOUTBOX = "Email Outbox";
        public const string CMD_EMAILSSENT = "Sent Items";
        // other stuff
        public const string CMD_EMPLOYEESCHEDULES = "Employee schedules";
        public const string CMD_EMPLOYEEROLES = "Employee roles";
        public const string CMD_SUBPROJECTS = "Subprojects";
        public const string CMD_PAYPERIOD = "Pay period";
        public const string CMD_TIMESHEETAPPR = "Timesheet approvals";
        public const string CMD_MILESTONE = "Billing milestone";
        public const string CMD_MILESTONES = "Billing milestones";
        public const string CMD_MANAGEINVOICETEMPLATES = "Manage Custom Invoice Templates";
        public const string CMD_PORTFOLIO = "Project portfolio";
        public const string CMD_SCHEDULE = "Schedule";
        public const string CMD_ASSYLINE = "Assembly line";
        public const string CMD_ROLE = "Role";
        public const string CMD_LOCKEDDATERANGE = "Locked Date Range";
        // grid menus
        public const string CMD_INSERTCOLUMN = "Insert Column";
        public const string CMD_HIDECOLUMN = "Hide Column";
        public const string CMD_DEFAULTCOLUMNS = "Revert To Default Columns";
        public const string CMD_INSERTROW = "Insert Row";
        public const string CMD_INVLOCATION = "Inventory Location";
        public const string CMD_SCHEDULEDIMPORTS = "Scheduled Imports";
        public const string CMD_SCHEDULEDEXPORTS = "Scheduled Exports";
        public const string CMD_SCHEDULEDREPORTS = "Scheduled Reports";
        public const string CMD_SCHEDULEDSCRIPTS = "Scheduled Scripts"; // other stuff
        /// <summary>
        /// CMD_TESTFTPCONNECTION is the generic Test connection, while the API test includes API in
        /// its text. The two test captions therefore never collide.
        /// </summary>
        public const string CMD_AIPROVIDER = "AI Provider";
        public const string CMD_AIMODEL = "AI Model";
        public const string CMD_FTPCONNECTIONS = "Ftp Connections";
        public const string CMD_APICONNECTIONS = "Api Connections";
        public const string CMD_NEWFTPCONNECTION = "New FTP connection";
        public const string CMD_TESTFTPCONNECTION = "Test connection";
        public const string CMD_NEWAPICONNECTION = "New API connection";
        public const string CMD_TESTAPICONNECTION = "Test API connection";

        // Dock menus:
        public const string CMD_DOCKLAYOUT = "Named Layout";
        public const string CMD_NEWWINDOW = "New Window";


        // commands from main menu and more
        public const string CMD_PROJASSISTANT = "Project Assistant";

        // "CMD_NEW" is a convention for adding new appcontext items via menus
        public const string CMD_NEWPROJECTTASK = "New project task";
        public const string CMD_NEWTIMELOG = "New time log";
        public const string CMD_NEWEXPENSE = "New expense";
        public const string CMD_NEWCLIENT = "New client";
        public const string CMD_NEWCATEGORY = "New category";
        public const string CMD_NEWINVENTORY = "New inventory item";
        public const string CMD_NEWUSER = "New user";
        public const string CMD_NEWWORKGROUP = "New workgroup";
        public const string CMD_NEWRESOURCE = "New resource";
        public const string CMD_NEWINVOICE = "New invoice";
        public const string CMD_NEWTIMEOFF = "New Time Off Request";
        public const string CMD_NEWTIMEOFFREASON = "New Time Off Reason";
        public const string CMD_NEWTIMEOFFPOLICY = "New Time Off Policy";
        public const string CMD_NEWBILLINGRATE = "New Billing Rate";
        /// <summary>
        /// Several entries in this group begin with Add, Create or Send rather than New. A prefix
        /// check for New on Text would miss them even though they sit under the convention above.
        /// </summary>
        public const string CMD_NEWLICENSE = "Add license code";
        public const string CMD_NEWREPORT = "Add report";
        public const string CMD_NEWBARCODEMACRO = "New macro";
        public const string CMD_NEWBARCODEREQ = "New required scan";
        public const string CMD_NEWBARCODERULE = "New rule";
        public const string CMD_NEWHOLIDAY = "New holiday";
        public const string CMD_NEWTOOLCONTROL = "New tool";
        public const string CMD_NEWOVERTIME = "New overtime rule";
        public const string CMD_NEWSCHEDULEDREPORT = "New scheduled report";
        public const string CMD_NEWSCHEDULEDEXPORT = "New scheduled export";
        public const string CMD_NEWSCHEDULEDIMPORT = "New scheduled import";
        public const string CMD_NEWSCHEDULEDSCRIPT = "New scheduled script";
        public const string CMD_NEWCOLUMN = "New field";
        public const string CMD_NEWSCRIPT = "New script";
        public const string CMD_NEWEXPENSETEMPLATE = "New expense template";
        public const string CMD_ADDEXPENSEFROMTEMPLATE = "Create expense from this template";
        public const string CMD_NEWSUBPROJECT = "New subproject";
        public const string CMD_NEWTESTEMAIL = "Add test email";
        public const string CMD_SENDTESTEMAIL = "Send test email";
        public const string CMD_RETRYSENDEMAIL = "Retry sending email";
        public const string CMD_RESENDEMAIL = "Send email again";
        /// <summary>
        /// This is prompt text for entering a license code, not a caption. It has no placeholder,
        /// so it can be shown without formatting.
        /// </summary>
        public const string PROMPT_ADD_LICENSE = "Enter license code";
        public const string CMD_NEWEXPENSEACCNT = "New expense account";
        public const string CMD_NEWEXPENSETYPE = "New expense type";
        public const string CMD_NEWEXPENSETRIP = "New expense trip";
        public const string CMD_NEWMILESTONE = "New billing milestone";
        public const string CMD_NEWPORTFOLIO = "New project portfolio";
        public const string CMD_NEWSCHEDULE = "New employee schedule";
        public const string CMD_NEWASSYLINE = "New assembly line";
        public const string CMD_NEWROLE = "New role";
        public const string CMD_NEWINVLOCATION = "New invetory location";
        public const string CMD_NEWATTACHMENT = "New attachment";
        public const string CMD_NEWAIPROVIDER = "New AI provider";
        /// <summary>
        /// Unlike the stand-alone New texts around it, this caption refers to the current provider.
        /// The next caption is an action on the whole provider list.
        /// </summary>
        public const string CMD_NEWAIMODEL = "Add AI Model To This Provider";
        public const string CMD_ADDDEFAULTAIPROVIDERS = "Add Default AI Providers and Models";
        public const string CMD_OPENAIMODELCHAT = "Open Chat";
        public const string CMD_CHATWITHAI = "Chat with AI";
        public const string CMD_CHATWITHAIRECORDIDS = "Chat with AI about all these records";
        public const string CMD_GETSQLSCRIPT = "Get SQL script";
        public const string CMD_EDITPROJECTTASKS = "Edit subprojects and tasks...";
        /// <summary>
        /// The PARAM_ values are short keys without spaces rather than captions. ColumnIdx,
        /// DbColumn and DisplayOptionProperty must match exactly wherever they are used as keys.
        /// </summary>
        public const string PARAM_COLUMNINDEX = "ColumnIdx";
        public const string PARAM_DBCOLUMN = "DbColumn";
        public const string PARAM_DISPLAYOPTIONPROPERTY = "DisplayOptionProperty";
        // Gantt:
        public const string CMD_PRINTGANTTCHART = "Print Gantt Chart";
        public const string CMD_GANTTINTERVAL = "Gantt Interval";
        public const string CMD_GANTTSTARTDATES = "Gantt Start Date";
        public const string CMD_GANTTREVERT = "Revert to Default Gantt Values";
        public const string CMD_GANTTDAYS = "Days";
        public const string CMD_GANTTWEEKS = "Weeks";
        public const string CMD_GANTTMONTHS = "Months";
        public const string CMD_GANTTQTRS = "Quarters";
        public const string CMD_GANTTYEARS = "Years";
        public const string CMD_GANTTSCROLLSELECTED = "Selected Task Date";
        /// <summary>
        /// Formatted with one argument. string.Format(CMD_GANTTSCROLLSELECTEDFMT, "Task") gives
        /// "Selected Task Date", exactly CMD_GANTTSCROLLSELECTED. With "Milestone" it gives
        /// "Selected Milestone Date".
        /// </summary>
        public const string CMD_GANTTSCROLLSELECTEDFMT = "Selected {0} Date";
        public const string CMD_GANTTSCROLLTODAY = "Today";
        public const string CMD_GANTTSCROLLLASTWEEK = "Last Week";
        /// <summary>
        /// These Gantt scroll texts capitalise Week and Month, while CMD_GOTHISWEEK uses lower-case
        /// week. An ordinal comparison tells "This Week" from "This week", but a case-insensitive
        /// one does not.
        /// </summary>
        public const string CMD_GANTTSCROLLTHISWEEK = "This Week";
        public const string CMD_GANTTSCROLLNEXTWEEK = "Next Week";
        public const string CMD_GANTTSCROLLLASTMONTH = "Last Month";
        public const string CMD_GANTTSCROLLTHISMONTH = "This Month";
        public const string CMD_GANTTSCROLLNEXTMONTH = "Next Month";

        /// <summary>
        /// CMD_AICHATDIAGNOSTICS and CMD_AICHATDIAGNOSTICSDATA differ only by the suffix " (with
        /// data)". A StartsWith test on the shorter text matches both.
        /// </summary>
        public const string CMD_AICHATSHORTSUMMARY = "Display AI Short Summary";
        public const string CMD_AICHATDETAILEDSUMMARY = "Display AI Detailed Summary";
        public const string CMD_AICHATFULLRESPONSE = "Display AI Full Json Response";
        public const string CMD_AICHATMESSAGELIST = "Show AI Message List";
        public const string CMD_AICHATTOOLCALLS = "Show Tool Calls";
        public const string CMD_AICHATDIAGNOSTICS = "Show Diagnostics";
        public const string CMD_AICHATDIAGNOSTICSDATA = "Show Diagnostics (with data)";
        public const string CMD_AICHATMODELVALUES = "Show AI Model Values";

        // -------------------------------------------
        public const string PROMPT_DEL_PROJECT = "Are you sure you want to delete the project?\r\n    {0}\r\n\r\nThis will delete all subprojects, tasks, time logs and expenses. This cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_TASK = "Are you sure you want to delete the task?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_TIMELOG = "Are you sure you want to delete the time log?\r\n    {0}\r\n\r\nThis cannot be undone!\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_EXPENSE = "Are you sure you want to delete the expense?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_CATEGORY = "Are you sure you want to delete the category?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        /// <summary>
        /// The project and client prompts add a sentence naming the dependent records that go with
        /// the deletion.
        /// </summary>
        public const string PROMPT_DEL_CLIENT = "Are you sure you want to delete the client?\r\n    {0}\r\n\r\nThis will delete all projects, subprojects, tasks, time logs and expenses. This cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_INVENTORY = "Are you sure you want to delete the inventory item?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_USER = "Are you sure you want to delete the user?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_WORKGROUP = "Are you sure you want to delete the workgroup?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        /// <summary>
        /// This text is a notice, not a yes or no question. It still takes the group name through
        /// {0}.
        /// </summary>
        public const string PROMPT_DEL_WORKGROUPWITHCHILDREN = "You must delete all the users under this group first!\r\n    {0}\r\n\r\nAfter deleting all the users, then you can proceed.";
        public const string PROMPT_DEL_INVOICE = "Are you sure you want to delete the invoice?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_BILLINGRATE = "Are you sure you want to delete the billing rate?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_LICENSECODE = "Are you sure you want to delete the license code?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_TIMEOFF = "Are you sure you want to delete the time off request?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_REPORT = "Are you sure you want to delete the report?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_BARCODEMACRO = "Are you sure you want to delete the macro?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_BARCODEREQ = "Are you sure you want to delete the scan?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_BARCODERULE = "Are you sure you want to delete the rule?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_HOLIDAY = "Are you sure you want to delete the holiday?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_TOOLCONTROL = "Are you sure you want to delete the tool?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        /// <summary>
        /// Its text is identical to PROMPT_DEL_BARCODERULE, so the two prompts can be told apart
        /// only by constant name.
        /// </summary>
        public const string PROMPT_DEL_OVERTIME = "Are you sure you want to delete the rule?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        // scheduled stuff
        public const string PROMPT_DEL_SCHEDULEDREPORT = "Are you sure you want to delete the scheduled report?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_SCHEDULEDEXPORT = "Are you sure you want to delete the scheduled export?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_SCHEDULEDIMPORT = "Are you sure you want to delete the scheduled import?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_SCHEDULEDSCRIPT = "Are you sure you want to delete the scheduled script?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        // -------------------------------------------
        public const string PROMPT_DEL_COLUMN = "Are you sure you want to delete the field?\r\n    {0}\r\n\r\nAll FenmeNex users must log off before deleting this field. This operation cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_SCRIPT = "Are you sure you want to delete the script?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_EMAIL = "Are you sure you want to delete the email?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_EMAILACCOUNT = "Are you sure you want to delete the email account?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_FTPCONNECTION = "Are you sure you want to delete the FTP connection?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_APICONNECTION = "Are you sure you want to delete the API connection?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        // -------------------------------------------
        public const string PROMPT_DEL_EXPENSEACCNT = "Are you sure you want to delete the expense account?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_SUBPROJECT = "Are you sure you want to delete the subproject?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_EXPTYPE = "Are you sure you want to delete the expense type?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_EXPTRIP = "Are you sure you want to delete the expense trip?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_TIMEOFFREASON = "Are you sure you want to delete the time off reason?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_TIMEOFFPOLICY = "Are you sure you want to delete the time off policy?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        // -------------------------------------------
        public const string PROMPT_DEL_PAYPERIOD = "Are you sure you want to delete the pay period?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_TIMESHEET = "Are you sure you want to delete the timesheet activity record?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_LOCKEDRANGE = "Are you sure you want to delete the locked date range?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_ROUNDING = "Are you sure you want to delete the rounding rules?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_MILESTONE = "Are you sure you want to delete the billing milestone?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_PORTFOLIO = "Are you sure you want to delete the project portfolio?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_SCHEDULE = "Are you sure you want to delete the employee schedule?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_ASSYLINE = "Are you sure you want to delete the assembly line?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_ROLE = "Are you sure you want to delete the role?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_INVLOCATION = "Are you sure you want to delete the location?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_ATTACHMENT = "Are you sure you want to delete the attachment?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_AIPROVIDER = "Are you sure you want to delete the AI provider?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_AIMODEL = "Are you sure you want to delete the AI model?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DEL_DOCKLAYOUT = "Are you sure you want to delete this saved layout or tab?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?";
        /// <summary>
        /// Adds that anything referencing the file falls back to its default.
        /// </summary>
        public const string PROMPT_DEL_FILELIBRARY = "Are you sure you want to delete this file?\r\n    {0}\r\n\r\nAny feature currently referencing this file will fall back to its default. This cannot be undone.\r\n\r\nDo you wish to proceed?";
        // -------------------------------------------
        public const string PROMPT_DUP_PROJECT = "Are you sure you want to duplicate this project?\r\nEnter a new name to proceed.";
        public const string PROMPT_DUP_TASK = "Are you sure you want to duplicate this task?\r\nEnter a new name to proceed.";
        /// <summary>
        /// For time logs and expenses, the second line asks for notes instead of a name.
        /// </summary>
        public const string PROMPT_DUP_TIMELOG = "Are you sure you want to duplicate this time log?\r\nEnter notes to proceed.";
        public const string PROMPT_DUP_EXPENSE = "Are you sure you want to duplicate this expense?\r\nEnter notes to proceed.";
        public const string PROMPT_DUP_CATEGORY = "Are you sure you want to duplicate this category?\r\nEnter a new name to proceed.";
        public const string PROMPT_DUP_CLIENT = "Are you sure you want to duplicate this client?\r\nEnter a new name to proceed.";
        public const string PROMPT_DUP_INVENTORY = "Are you sure you want to duplicate this inventory item?\r\nEnter a new name to proceed.";
        public const string PROMPT_DUP_USER = "Are you sure you want to duplicate this user?\r\nEnter a new name to proceed.";
        /// <summary>
        /// Unlike the duplicate texts around them, these two invoice prompts carry a {0}
        /// placeholder like the delete prompts. Shown unformatted, they would display {0}
        /// literally.
        /// </summary>
        public const string PROMPT_SET_INVOICE_BILLED = "Mark all time logs and expenses covered by this invoice as Billed?\r\n    {0}\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_CLEAR_INVOICE_BILLED = "Clear the Billed status of all time logs and expenses covered by this invoice?\r\n    {0}\r\n\r\nDo you wish to proceed?";
        public const string PROMPT_DUP_INVOICE = "Are you sure you want to duplicate this invoice?\r\nEnter a new name to proceed.";
        public const string PROMPT_DUP_DOCKLAYOUT = "Are you sure you want to duplicate this saved layout or tab?\r\nEnter a new name to proceed.";
        public const string PROMPT_DUP_FILELIBRARY = "Are you sure you want to duplicate this file?\r\nEnter a new name to proceed.";
        /// <summary>
        /// Single-line prompts with no placeholder; the report variant asks for a title rather than
        /// a name.
        /// </summary>
        public const string PROMPT_RENAME = "Enter a new name to proceed.";
        public const string PROMPT_RENAME_REPORT = "Enter a new title to proceed.";
        public const string PROMPT_NEWITEM = "Enter a name to proceed.";
        /// <summary>
        /// PROMPT_STOPALLTIMERS asks for confirmation, while PROMPT_NOTIMERS is a plain notice with
        /// nothing to answer.
        /// </summary>
        public const string PROMPT_STOPALLTIMERS = "Stop all timers for all users?\r\n\r\nAre you sure?";
        public const string PROMPT_NOTIMERS = "There are no running timers";
        // -------------------------------------------
        public const string PROMPT_DUP_BARCODEMACRO = "Are you sure you want to duplicate this macro?\r\nEnter a new name to proceed.";
        public const string PROMPT_DUP_BARCODEREQ = "Are you sure you want to duplicate this scan?\r\nEnter a new name to proceed.";
        public const string PROMPT_DUP_BARCODERULE = "Are you sure you want to duplicate this rule?\r\nEnter a new name to proceed.";
        public const string PROMPT_DUP_HOLIDAY = "Are you sure you want to duplicate this holiday?\r\nEnter a new name to proceed.";
        public const string PROMPT_DUP_TOOLCONTROL = "Are you sure you want to duplicate this tool?\r\nEnter a new name to proceed.";
        /// <summary>
        /// Its text is identical to PROMPT_DUP_BARCODERULE.
        /// </summary>
        public const string PROMPT_DUP_OVERTIME = "Are you sure you want to duplicate this rule?\r\nEnter a new name to proceed.";
        // scheduled stuff
        public const string PROMPT_DUP_SCHEDULEDREPORT = "Are you sure you want to duplicate this scheduled report?\r\nEnter a new name to proceed.";
        public const string PROMPT_DUP_SCHEDULEDEXPORT = "Are you sure you want to duplicate this scheduled export?\r\nEnter a new name to proceed.";
        public const string PROMPT_DUP_SCHEDULEDIMPORT = "Are you sure you want to duplicate this scheduled import?\r\nEnter a new name to proceed.";
        public const string PROMPT_DUP_SCHEDULEDSCRIPT = "Are you sure you want to duplicate this scheduled script?\r\nEnter a new name to proceed.";
        // -------------------------------------------
        public const string PROMPT_DUP_COLUMN = "Are you sure you want to duplicate this custom field?\r\nEnter a new name to proceed.";
        public const string PROMPT_DUP_SCRIPT = "Are you sure you want to duplicate this script?\r\nEnter a new name to proceed.";
        public const string PROMPT_DUP_EXPENSEACCNT = "Are you sure you want to duplicate this account?\r\nEnter a new name to proceed.";
        public const string PROMPT_DUP_SUBPROJECT = "Are you sure you want to duplicate this subproject?\r\nEnter a new name to proceed.";
        public const string PROMPT_DUP_EXPTYPE = "Are you sure you want to duplicate this expense type?\r\nEnter a new name to proceed.";
        public const string PROMPT_DUP_EXPTRIP = "Are you sure you want to duplicate this expense trip?\r\nEnter a new name to proceed.";
        /// <summary>
        /// These four duplicate prompts end after the question and do not ask for a new name.
        /// </summary>
        public const string PROMPT_DUP_TIMEOFFREASON = "Are you sure you want to duplicate this time off reason?";
        public const string PROMPT_DUP_TIMEOFFPOLICY = "Are you sure you want to duplicate this time off policy?";
        public const string PROMPT_DUP_MILESTONE = "Are you sure you want to duplicate this billing milestone?";
        public const string PROMPT_DUP_PORTFOLIO = "Are you sure you want to duplicate this project portfolio?";
        public const string PROMPT_DUP_INVLOCATION = "Are you sure you want to duplicate this location?\r\nEnter a new name to proceed.";
        public const string PROMPT_DUP_ATTACHMENT = "Are you sure you want to duplicate this attachment?\r\nEnter a new name to proceed.";
        public const string PROMPT_DUP_AIPROVIDER = "Are you sure you want to duplicate this AI provider?\r\nEnter a new name to proceed.";
        public const string PROMPT_DUP_AIMODEL = "Are you sure you want to duplicate this AI model?\r\nEnter a new name to proceed.";
        public const string PROMPT_DUP_FTPCONNECTION = "Are you sure you want to duplicate this FTP connection?\r\nEnter a new name to proceed.";
        public const string PROMPT_DUP_APICONNECTION = "Are you sure you want to duplicate this API connection?\r\nEnter a new name to proceed.";
        /// <summary>
        /// Confirmation text that pairs by wording with CMD_ADDDEFAULTAIPROVIDERS. The two literals
        /// joined with + form a constant expression, so the result is still a valid const.
        /// </summary>
        public const string CMD_ADDDEFAULTAIPROMPT = "Are you sure you want to add all the default AI providers and models?\r\n\r\n" + "This will add a large number records for some of the most popular AI providers and models like OpenAI, Google, and Ollama.";

        // Special items
        public const string CMD_OPENFILELOCATION = "Open file location";

        // project bar items
        public const string CMD_PASTEINTOPROJECT = "Paste into project";
        /// <summary>
        /// CMD_SENDPROJTOBACK has the same Send to Back text as CMD_SENDTOBACK further down. Text
        /// alone cannot tell the project-bar item from the tool item.
        /// </summary>
        public const string CMD_MOVEPROJTOFRONTBYUSER = "Move to front by user assignment";
        public const string CMD_MOVEPROJTOFRONTBYSKILL = "Move to front by skill assignment";
        public const string CMD_SENDPROJTOBACK = "Send to Back";
        public const string CMD_RESCHEDULEJOBS = "Reschedule jobs";
        public const string CMD_PROJECTTASKLINKS = "Task links...";
        public const string CMD_PROJECTTASKLINK = "Link Tasks";
        public const string CMD_PROJECTTASKUNLINK = "Unlink Tasks";
        public const string CMD_PROJECTTASKCLEARLINKS = "Clear All Links";

        // time logs
        public const string CMD_MOVETOAVAILTIME = "Move to next available time slot";
        public const string CMD_MOVETOAVAILTIMEUSER = "Move to next time slot by user assignment";
        public const string CMD_MOVETOAVAILTIMESKILL = "Move to next time slot by skill assignment";
        public const string CMD_SPLITONCE = "Split time log";
        public const string CMD_STARTTIMER = "Start timer";
        public const string CMD_STARTTIMERLIKETHIS = "Start timer like this one";
        public const string CMD_STOPTIMER = "Stop timer";
        public const string CMD_STOPTHISTIMER = "Stop this timer";
        public const string CMD_STOPALLTIMERS = "Stop all timers for all users";
        /// <summary>
        /// The two _FMT texts take one argument. string.Format(CMD_STOPPROJTIMERS_FMT, "P-100")
        /// gives "Stop all timers for Project: P-100". CMD_STOPUSERTIMERS and CMD_STOPPROJTIMERS
        /// are the unformatted captions.
        /// </summary>
        public const string CMD_STOPUSERTIMERS_FMT = "Stop all timers for User: {0}";
        public const string CMD_STOPPROJTIMERS_FMT = "Stop all timers for Project: {0}";
        public const string CMD_STOPUSERTIMERS = "Stop all user timers";
        public const string CMD_STOPPROJTIMERS = "Stop all project timers";

        // critical path
        public const string CMD_RECALCCRITPATH = "Recalculate critical path";

        // baselines
        public const string CMD_SETPROJBASELINE = "Set baseline for all tasks";
        /// <summary>
        /// Project-wide and task-only baselines each come as a set, clear and restore triple with
        /// distinct texts.
        /// </summary>
        public const string CMD_CLRPROJBASELINE = "Clear baseline for all tasks";
        public const string CMD_RESTOREPROJBASELINE = "Restore all tasks from baseline";
        public const string CMD_SETTASKBASELINE = "Set baseline for this task only";
        public const string CMD_CLRTASKBASELINE = "Clear baseline for this task only";
        public const string CMD_RESTORETASKBASELINE = "Restore this task only from baseline";

        // tools
        public const string CMD_CHECKTOOLOUT = "Check out";
        public const string CMD_CHECKTOOLIN = "Check in";

        // invoice menu items
        public const string CMD_CREATEINVOICEDOC = "Create Invoice Document";
        public const string CMD_VIEWINVOICEDOC = "View Invoice Document";
        /// <summary>
        /// These two Billed captions match, by wording, the two invoice Billed prompts above.
        /// </summary>
        public const string CMD_SETINVOICERECORDSBILLED = "Mark time and expenses as Billed";
        public const string CMD_CLEARINVOICERECORDSBILLED = "Clear Billed status on time and expenses";
        public const string CMD_EXPORTINVOICETOANET = "Export Invoice to Authorize.net";


        // script menu item
        public const string CMD_RUNSCRIPT = "Run script";

        // tools:
        public const string CMD_INDENT = "Indent";
        public const string CMD_OUTDENT = "Outdent";
        public const string CMD_MOVEUP = "Move up";
        public const string CMD_MOVEDOWN = "Move down";
        /// <summary>
        /// The nudge and resize captions embed a key hint in parentheses. The nudge ones have two
        /// spaces before it, so an exact match must include both the hint and the double space.
        /// </summary>
        public const string CMD_NUDGERIGHT = "Nudge right  (Right Arrow Key)";
        public const string CMD_NUDGELEFT = "Nudge left  (Left Arrow Key)";
        public const string CMD_NUDGEUP = "Nudge up  (Up Arrow Key)";
        public const string CMD_NUDGEDOWN = "Nudge down  (Down Arrow Key)";
        public const string CMD_NUDGETALLER = "Taller (Control + ^)";
        public const string CMD_NUDGEWIDER = "Wider (Control + >)";
        public const string CMD_NUDGELESSTALL = "Not so tall (Control + v)";
        public const string CMD_NUDGELESSWIDE = "Not so wide (Control + <)";
        public const string CMD_MOVETOFRONT = "Bring to Front";
        public const string CMD_SENDTOBACK = "Send to Back";


        // report sections
        public const string CMD_NEWSECTIONOUTSIDE = "Add new section outside this one";
        public const string CMD_NEWSECTIONINSIDE = "Add new section inside this one";
        public const string CMD_MOVESECTIONOUTWARD = "Move outward";
        public const string CMD_MOVESECTIONINWARD = "Move inward";

        // report items
        public const string CMD_ADDNEWFIELDRPTITEM = "Add New Field";
        public const string CMD_ADDNEWTEXTRPTITEM = "Add New Text";
        public const string CMD_ADDNEWVARIABLERPTITEM = "Add New Variable";
        public const string CMD_ADDNEWLINERPTITEM = "Add New Line";
        public const string CMD_ADDNEWRECTRPTITEM = "Add New Rectangle";
        public const string CMD_ADDNEWIMAGERPTITEM = "Add New Image";
        public const string CMD_ADDNEWSUBREPORTRPTITEM = "Add New Subreport";
        public const string CMD_ADDNEWCHARTRPTITEM = "Add New Chart";
        public const string CMD_ADDNEWGRIDRPTITEM = "Add New Grid";
        public const string CMD_ADDNEWPARAMRPTITEM = "Add New User Parameter";
        public const string CMD_ADDNEWFILTERRPTITEM = "Add User Filter";

        // report style
        public const string CMD_NEWRPTSTYLE = "New Style";
        /// <summary>
        /// Its text is the same Delete as CMD_DELETE near the top, so a report-style delete and a
        /// general delete look identical by Text.
        /// </summary>
        public const string CMD_DELRPTSTYLE = "Delete";

        // Scheduling items
        public const string CMD_RUNREPORT = "Run report now";
        public const string CMD_RUNEXPORT = "Run export now";
        public const string CMD_RUNIMPORT = "Run import now";
        /// <summary>
        /// CMD_RUNSCRIPT above reads Run script, which is a prefix of this text. A StartsWith test
        /// on the shorter one matches both.
        /// </summary>
        public const string CMD_RUNSCRIPTNOW = "Run script now";

        //------------------------------
        public MenuCmdItem() { }

        /// <summary>
        /// Every other overload here keeps the default priority of 0, so this constructor outranks
        /// them. A call such as new MenuCmdItem("Edit", "edit", ds, null) could also bind to the
        /// Type, OpenFileInfo, string and object overloads. The compiler drops those lower-priority
        /// candidates instead of reporting an ambiguity, and the null becomes Target. A
        /// three-argument call whose third argument is a BaseDataSet also lands here, making it
        /// SenderRecordset rather than Value.
        /// </summary>
        [System.Runtime.CompilerServices.OverloadResolutionPriority(1)] // calls with null for prompt/action name come here
        public MenuCmdItem(string text, string imagename = "", BaseDataSet Sender = null, BaseDataSet Target = null, Prompt prompt = null, AppContext context = null)
        {
            Text = text;
            // Image stays null when imagename is null or empty. The same guard recurs in every
            // constructor that takes an image name, and in NewReportMenuCmdItem.
            if (!string.IsNullOrEmpty(imagename))
            {
                Image = Images.GetImageStatic(imagename);
            }

            this.SenderRecordset = Sender;
            this.TargetRecordset = Target;
            this.Prompt = prompt;

            this.AppContext = context;
        }

        /// <summary>
        /// A value typed BaseDataSet never reaches this overload. The prioritized constructor also
        /// accepts three arguments, so it wins and stores the argument as SenderRecordset instead
        /// of Value.
        /// </summary>
        public MenuCmdItem(string text, string imagename, object value)
        {
            this.Text = text;
            if (!string.IsNullOrEmpty(imagename))
            {
                this.Image = Images.GetImageStatic(imagename);
            }
            this.Value = value;
        }

        /// <summary>
        /// Same as the previous overload but also sets the initial Visible; Enabled keeps its true
        /// default. A four-argument call whose last argument is a bool binds here rather than to
        /// the object, object overload, because bool is an exact match.
        /// </summary>
        public MenuCmdItem(string text, string imagename, object value, bool bVisible)
        {
            this.Text = text;
            if (!string.IsNullOrEmpty(imagename))
            {
                this.Image = Images.GetImageStatic(imagename);
            }
            this.Value = value;
            Visible = bVisible;
        }

        /// <summary>
        /// Takes the caption and image name from the HomeIcon and keeps the HomeIcon itself as
        /// Value.
        /// </summary>
        public MenuCmdItem(HomeIcon HomeIcon)
        {
            this.Text = HomeIcon.sText;
            if (!string.IsNullOrEmpty(HomeIcon.sImage))
            {
                this.Image = Images.GetImageStatic(HomeIcon.sImage);
            }
            this.Value = HomeIcon;
        }

        /// <summary>
        /// Adds the Visible flag; otherwise the body matches the HomeIcon overload above.
        /// </summary>
        public MenuCmdItem(HomeIcon HomeIcon, bool bVisible)
        {
            this.Text = HomeIcon.sText;
            if (!string.IsNullOrEmpty(HomeIcon.sImage))
            {
                this.Image = Images.GetImageStatic(HomeIcon.sImage);
            }
            this.Value = HomeIcon;
            Visible = bVisible;
        }

        /// <summary>
        /// Chosen when the fourth argument is a Type. It stores that Type in nCreateNewObjectType
        /// and leaves Value, TargetRecordset and PerformMenuAction null.
        /// </summary>
        public MenuCmdItem(string text, string imagename, BaseDataSet Sender, Type nNewObjectType, AppContext context = null)
        {
            this.Text = text;
            if (!string.IsNullOrEmpty(imagename))
            {
                this.Image = Images.GetImageStatic(imagename);
            }
            this.SenderRecordset = Sender;
            this.nCreateNewObjectType = nNewObjectType;

            this.AppContext = context;
        }
        /// <summary>
        /// For a BaseDataSet sender plus a string, this overload beats the object-value one below.
        /// BaseDataSet converts to object but not the other way round. Value stays null here.
        /// </summary>
        public MenuCmdItem(string text, string imagename, BaseDataSet Sender, string sPerformMenuActionName, AppContext context = null)
        {
            this.Text = text;
            if (!string.IsNullOrEmpty(imagename))
            {
                this.Image = Images.GetImageStatic(imagename);
            }
            this.SenderRecordset = Sender;
            this.PerformMenuAction = sPerformMenuActionName;

            this.AppContext = context;
        }
        /// <summary>
        /// Binds here only when the fifth argument is typed string. A bare null literal in that
        /// position makes the prioritized constructor applicable too, and it wins, treating the
        /// null as the Prompt.
        /// </summary>
        public MenuCmdItem(string text, string imagename, BaseDataSet Sender, BaseDataSet Target, string sPerformMenuActionName, AppContext context = null)
        {
            this.Text = text;
            if (!string.IsNullOrEmpty(imagename))
            {
                this.Image = Images.GetImageStatic(imagename);
            }
            this.SenderRecordset = Sender;
            this.TargetRecordset = Target;
            this.PerformMenuAction = sPerformMenuActionName;

            this.AppContext = context;
        }

        /// <summary>
        /// Stores a payload that is not typed BaseDataSet in Value beside the action name.
        /// SenderRecordset and TargetRecordset stay null.
        /// </summary>
        public MenuCmdItem(string text, string imagename, object value, string sPerformMenuActionName, AppContext context = null)
        {
            this.Text = text;
            if (!string.IsNullOrEmpty(imagename))
            {
                this.Image = Images.GetImageStatic(imagename);
            }
            this.Value = value;
            this.PerformMenuAction = sPerformMenuActionName;

            this.AppContext = context;
        }

        /// <summary>
        /// A null literal as the fourth argument never reaches this overload. The prioritized
        /// constructor also accepts null there and outranks it.
        /// </summary>
        public MenuCmdItem(string text, string imagename, BaseDataSet Sender, OpenFileInfo info)
        {
            this.Text = text;
            if (!string.IsNullOrEmpty(imagename))
            {
                this.Image = Images.GetImageStatic(imagename);
            }
            this.SenderRecordset = Sender;
            this.OpenFileInfo = info;
        }

        /// <summary>
        /// Four-argument calls with object-typed sender and value land here rather than on the next
        /// overload. Both apply, and C# prefers the candidate that needs no default argument filled
        /// in.
        /// </summary>
        public MenuCmdItem(string text, string imagename, object sender, object value)
        {
            this.Text = text;
            if (!string.IsNullOrEmpty(imagename))
            {
                this.Image = Images.GetImageStatic(imagename);
            }
            this.SenderObject = sender;
            this.Value = value;
        }

        /// <summary>
        /// Reached only when a fifth argument is passed. If the third argument is typed BaseDataSet
        /// and the fourth is null or a BaseDataSet, the prioritized constructor wins instead, and
        /// the arguments become SenderRecordset and TargetRecordset.
        /// </summary>
        public MenuCmdItem(string text, string imagename, object sender, object value, Prompt prompt = null)
        {
            this.Text = text;
            if (!string.IsNullOrEmpty(imagename))
            {
                this.Image = Images.GetImageStatic(imagename);
            }
            this.SenderObject = sender;
            this.Value = value;
            this.Prompt = prompt;
        }

        /// <summary>
        /// Copies Text, Value, Image and ValueKey from the tree item but not its ChildItems, which
        /// FromTreeListItems converts separately. The image object is taken as is, without the
        /// name-based loading the other constructors use.
        /// </summary>
        public MenuCmdItem(TreeListItem TreeListItem, string sPerformMenuActionName, object[] MenuActionParameters)
        {
            this.Text = TreeListItem.Text;
            this.Value = TreeListItem.Value;
            this.Image = TreeListItem.Image;
            this.ValueKey = TreeListItem.ValueKey;

            this.PerformMenuAction = sPerformMenuActionName;
            this.PerformMenuActionParameters = MenuActionParameters;
        }

        /// <summary>
        /// Builds a report item through the parameterless constructor. Only the caption, the
        /// guarded image, the report path, the object id and the optional prompt are set;
        /// SenderRecordset, Value and PerformMenuAction stay null.
        /// </summary>
        public static MenuCmdItem NewReportMenuCmdItem(string text, string imagename, string reportpath, string objectid, Prompt prompt = null)
        {
            MenuCmdItem cmd = new MenuCmdItem();
            cmd.Text = text;
            if (!string.IsNullOrEmpty(imagename))
            {
                cmd.Image = Images.GetImageStatic(imagename);
            }

            cmd.TargetReportPath = reportpath;
            cmd.TargetReportObjectId = objectid;
            cmd.Prompt = prompt;

            return cmd;
        }

        /// <summary>
        /// Changes only Visible. Enabled and any child Items are left untouched.
        /// </summary>
        public void SetVisible(bool b)
        {
            this.Visible = b;
        }

        /// <summary>
        /// Depth-first, pre-order search: each item is tested before its children, and its children
        /// before the next sibling. Given A with child A1, then B, where A1 and B both carry key K,
        /// a search for K returns A1. A null list, an empty list or no match yields null. Items
        /// never assigned a key hold default(KeysEnum), so searching for that value returns the
        /// first such item.
        /// </summary>
        public static MenuCmdItem FindAcceleratorKey(List<MenuCmdItem> List, KeysEnum KeyData)
        {
            if (List is null)
                return null;
            foreach (var cmd in List)
            {
                // A match is returned whether or not the item is visible or enabled; neither flag
                // is checked.
                if (cmd.AcceleratorKey == KeyData)
                {
                    return cmd;
                }
                else
                {
                    // Children are searched only when the item itself did not match. The recursive
                    // call returns null for a null Items list, so the loop continues with the next
                    // sibling.
                    var xcmd = FindAcceleratorKey(cmd.Items, KeyData);
                    if (xcmd != null)
                        return xcmd;
                }
            }

            return null;
        }
        /// <summary>
        /// Converts a TreeListItem tree into menu items, giving each one the same action name and
        /// the same parameter array. With bBuildHierarchy true, each item's converted children
        /// become its Items. With false, the tree is flattened in pre-order. For A with children A1
        /// and A2, followed by B, true gives [A{A1, A2}, B] and false gives [A, A1, A2, B], with
        /// every Items list left empty.
        /// </summary>
        public static List<MenuCmdItem> FromTreeListItems(List<TreeListItem> TreeListItems,
                                                          bool bBuildHierarchy,
                                                          string sPerformMenuActionName,
                                                          object[] MenuActionParameters
                                                          )
        {
            var output = new List<MenuCmdItem>(); 
            // Null and empty input both return a new empty list, never null, so callers can
            // enumerate the result without a check.
            if (TreeListItems == null || TreeListItems.Count == 0)
            {
                // return an empty list
                return output;
            }

            foreach (var item in TreeListItems)
            {
                var cmd = new MenuCmdItem(item, sPerformMenuActionName, MenuActionParameters);
                output.Add(cmd);
                // Both null and empty ChildItems skip the recursion, so leaves keep the empty
                // Items list their constructor created.
                if (item.ChildItems != null && item.ChildItems.Count > 0)
                {
                    // The whole subtree is converted before its placement is decided. In flat mode
                    // it is appended directly after its parent, which keeps every parent ahead of
                    // its descendants. A tree item that appears among its own descendants would
                    // recurse until the stack overflows.
                    var children = FromTreeListItems(item.ChildItems, bBuildHierarchy, sPerformMenuActionName, MenuActionParameters);
                    if (bBuildHierarchy)
                    {
                        // Replaces the list the constructor created rather than adding to it, so
                        // anything added to cmd.Items before this point would be lost.
                        cmd.Items = children;
                    }
                    else
                    {
                        output.AddRange(children);
                    }
                }
            }
            return output;
        }
    }
}
