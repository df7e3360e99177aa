/*
 * Gathers the program's fixed user-facing text as public string constants on one class, grouped by
 * region: a version line, alerts, list placeholders, import errors and messages, meter range and
 * view labels, column titles, and property-sheet section and row labels. Nothing here holds state
 * or runs code, and callers read each value directly as Str.NAME. Entries that contain {0}, {1}
 * and so on are templates for composite formatting such as string.Format, which needs at least as
 * many arguments as the highest index plus one. Because the members are const, a referencing
 * assembly keeps the text it was built with until it is rebuilt.
 */
using System;
using System.Collections.Generic;

namespace wip
{
    /// <summary>
    /// Holds constants only; const members are static, so none of them needs an instance of the
    /// class.
    /// </summary>
    public class Str
    {
        #region Version display format

        /// <summary>
        /// Four slots; the double spaces between {0} and {1} and between {2} and {3} stay in the
        /// result, so string.Format(VER_FMT, "1.22", "a", "b", "c") gives "Version 1.22  a b  c".
        /// Fewer than four arguments makes string.Format throw a FormatException.
        /// </summary>
        public const string VER_FMT = "Version {0}  {1} {2}  {3}";

        #endregion

        #region Alert strings

        /// <summary>
        /// {0} is the required version and {1} the current one; the embedded \r\n\r\n puts a blank
        /// line between the request and the current-version line.
        /// </summary>
        public const string IDS_NEED_DBVER   = "Database version {0} is required for this action. Please update FenmeNex to the latest version first.\r\n\r\nYour version: {1}";

        #endregion

        #region List item strings

        /// <summary>
        /// The angle brackets are part of the text itself, so any comparison against a selected
        /// list item has to match the whole string, brackets included.
        /// </summary>
        public const string IDS_ALL_USERS = "<All users>";
        public const string IDS_ALL_PROJECTS = "<All projects>";
        /// <summary>
        /// Two slots joined by a comma and a space: string.Format(IDS_TL_RUNNINGSTATUS, "09:00",
        /// "Task A") gives "Started: 09:00, Task A".
        /// </summary>
        public const string IDS_TL_RUNNINGSTATUS = "Started: {0}, {1}";
        /// <summary>
        /// Breaks with &lt;br&gt; rather than \r\n, so the two parts fall on separate lines only
        /// where the text is rendered as HTML; string.Format(IDS_TW_WARN_LIMIT, 80, 95) gives
        /// "Warning limit: 80%&lt;br&gt;New percentage: 95%".
        /// </summary>
        public const string IDS_TW_WARN_LIMIT = "Warning limit: {0}%<br>New percentage: {1}%";
        /// <summary>
        /// Same layout as IDS_TW_WARN_LIMIT, with the error threshold in {0}; the template adds the
        /// % itself, so the arguments should be plain numbers, since passing "80%" would print
        /// "80%%".
        /// </summary>
        public const string IDS_TW_ERROR_LIMIT = "Error limit: {0}%<br>New percentage: {1}%";

        /// <summary>
        /// Bracketed text for no project; IDS_PROJ_NONE_WIN holds the same text as a separate
        /// constant, so editing one leaves the other unchanged, and IDS_PROJ_NONE_NOBRACK is the
        /// bare word.
        /// </summary>
        public const string IDS_PROJ_NONE = "[None]";
        public const string IDS_PROJ_NONE_WIN = "[None]";
        public const string IDS_PROJ_NONE_NOBRACK = "None";
        public const string IDS_DEF_CATEGORY = "Daily work";

        #endregion

        #region Import alerts

        /// <summary>
        /// Import errors in this region break lines with &lt;br&gt;, while the import errors in the
        /// meter region further down use \r\n; the two styles only show as line breaks when the
        /// text is displayed in the matching way, HTML or plain text.
        /// </summary>
        public const string IDS_ERR_IM_EMPTY_PROJECT = "No project was supplied for one or more tasks.";
        /// <summary>
        /// Named form of the message above; {0} takes the task name and the template wraps it in
        /// single quotes.
        /// </summary>
        public const string IDS_ERR_IM_EMPTY_PROJECT_NAMED = "No project was supplied for this task: '{0}'";
        /// <summary>
        /// This and the following account, expense type and trip messages share one pattern: the
        /// missing name goes in {0} between escaped double quotes, then a &lt;br&gt; and a sentence
        /// on the same rule.
        /// </summary>
        public const string IDS_ERR_IM_NO_BANK = "The bank: \"{0}\" does not exist.<br>All bank names within this file must already exist within the program.";
        public const string IDS_ERR_IM_NO_ACCT = "The account: \"{0}\" does not exist.<br>All account names within this file must already exist within the program.";
        public const string IDS_ERR_IM_NO_EXTP = "The expense type: \"{0}\" does not exist.<br>All expense type names within this file must already exist within the program.";
        public const string IDS_ERR_IM_NO_EXTR = "The expense trip: \"{0}\" does not exist.<br>All expense trip names within this file must already exist within the program.";
        /// <summary>
        /// Has no slot; string.Format ignores arguments that no placeholder uses, so this text can
        /// go through the same formatting call as the others without error.
        /// </summary>
        public const string IDS_ERR_IM_NO_NAME = "The name field is required.";

        #endregion

        public const string IDS_PROP_FOLDER = "Folder";

        #region Load Meter date togglers

        /// <summary>
        /// The day counts exist only inside the label text; nothing in this class maps a label to a
        /// number of days.
        /// </summary>
        public const string IDS_RANGE_TODAY   = "Today";
        public const string IDS_RANGE_LAST2DAYS = "2 days";
        public const string IDS_RANGE_LAST3DAYS = "3 days";
        public const string IDS_RANGE_LAST7DAYS = "7 days";
        public const string IDS_RANGE_LAST14DAYS = "14 days";
        public const string IDS_RANGE_LAST30DAYS = "30 days";

        #endregion

        #region Meter resource strings

        #region General meter 

        /// <summary>
        /// Plural unit labels for the period choices, with no format slots.
        /// </summary>
        public const string IDS_TIMEPERIOD_DAY   = "Days";
        public const string IDS_TIMEPERIOD_WEEK  = "Weeks";
        public const string IDS_TIMEPERIOD_MONTH = "Months";
        public const string IDS_TIMEPERIOD_QTR   = "Quarters";
        public const string IDS_TIMEPERIOD_YEAR  = "Years";

        /// <summary>
        /// View names; the two task grid entries differ only in their parenthesized hierarchy,
        /// which is all that tells them apart in a list.
        /// </summary>
        public const string IDS_VIEW_BAR        = "Bar chart";
        public const string IDS_VIEW_GRID_TASK  = "Task grid (task hierarchy)";
        public const string IDS_VIEW_GRID_USER  = "Task grid (resource hierarchy)";
        public const string IDS_VIEW_AVAILBAR   = "Availability bar chart";
        public const string IDS_VIEW_RESREQ     = "Resource requirements bar chart";
        public const string IDS_VIEW_GRID_RESREQ= "Resource requirements grid";
        public const string IDS_VIEW_GRID_ALERTS = "Resource alerts";

        /// <summary>
        /// Short column headers; the texts "Name", "Start" and "Duration" also appear as separate
        /// constants elsewhere in this class, and each copy changes on its own.
        /// </summary>
        public const string IDS_EDITTASKCOLM_NAME  = "Name";
        public const string IDS_EDITTASKCOLM_START = "Start";
        public const string IDS_EDITTASKCOLM_DUR   = "Duration";
        public const string IDS_EDITTASKCOLM_REM   = "Remaining";
        public const string IDS_EDITTASKCOLM_PROJ  = "Project";
        public const string IDS_EDITTASKCOLM_USER  = "Users";

        /// <summary>
        /// Both success messages take the record count in {0}; two spaces follow the first
        /// sentence, so string.Format(IDS_ERR_IM_FILESUCCESS, 12) ends with "successfully.  Records
        /// imported: 12".
        /// </summary>
        public const string IDS_ERR_IM_FILESUCCESS = "The file was imported successfully.  Records imported: {0}";
        public const string IDS_ERR_IM_TABLSUCCESS = "The table data was imported successfully.  Records imported: {0}";
        public const string IDS_ERR_IM_NOFILE    = "No file was specified.  Please browse for a file, and then click Import.";
        public const string IDS_ERR_IM_NOIMPORT  = "The file was not imported  Please select another and try again.";
        /// <summary>
        /// The template adds no offset to {0}, so the argument alone decides whether line numbers
        /// count from 0 or from 1.
        /// </summary>
        public const string IDS_ERR_IM_NOVALUES  = "Line number {0} has no values.";
        /// <summary>
        /// Uses only {0}, the line number; the \r\n splits the message into two lines.
        /// </summary>
        public const string IDS_ERR_IM_DIFFNUM   = "Line {0} does not contain the correct number of data values.\r\nEach line in the file must contain the same number of data values as column names.";
        /// <summary>
        /// The only slot is {1}, so string.Format needs at least two arguments: the first is
        /// ignored and the second lands after "Use these column names:". Passing just one argument
        /// throws a FormatException.
        /// </summary>
        public const string IDS_ERR_IM_NONAMES   = "No field names were found on the first line of this file.\r\nThe first line in the file must contain field names, each separated by a comma.\r\nUse these column names:\r\n{1}";
        /// <summary>
        /// {0} is the rejected header text, shown in quotes, and {1} the list of names; because {1}
        /// sits at the same index as in IDS_ERR_IM_NONAMES, both templates can be filled with the
        /// same two arguments.
        /// </summary>
        public const string IDS_ERR_IM_FILENAMES  = "\"{0}\" was found on the first line of this file. It is not a valid field name.\r\nThe first line in the file must contain field names, each separated by a comma.\r\nUse these column names:\r\n{1}";
        /// <summary>
        /// Table counterpart of IDS_ERR_IM_FILENAMES, with the same two slots in the same order.
        /// </summary>
        public const string IDS_ERR_IM_TABLNAMES  = "\"{0}\" was found in a table column. It is not a valid field name.\r\nThe table columns must all be FenmeNex field names.\r\nUse these column names:\r\n{1}";
        /// <summary>
        /// Three slots, each on its own line after \r\n and indented by four &amp;nbsp; entities;
        /// the indent shows as spaces only where the text is rendered as HTML. For example,
        /// string.Format(IDS_ERR_IM_VALUE, "Invalid date", "Start", "13/45") gives a heading line
        /// followed by Error, Field and Value lines.
        /// </summary>
        public const string IDS_ERR_IM_VALUE      = "Error in data value\r\n&nbsp;&nbsp;&nbsp;&nbsp;Error: {0}\r\n&nbsp;&nbsp;&nbsp;&nbsp;Field: {1}\r\n&nbsp;&nbsp;&nbsp;&nbsp;Value: {2}";
        /// <summary>
        /// This and the following client, project and category messages put the missing name in
        /// {0}; unlike the bank and account messages in the import alerts region, they break with
        /// \r\n rather than &lt;br&gt;.
        /// </summary>
        public const string IDS_ERR_IM_NO_USER    = "The user: \"{0}\" does not exist.\r\nAll user names within this file must already exist within the program.";
        public const string IDS_ERR_IM_NO_CLIENT    = "The client: \"{0}\" does not exist.\r\nAll client names within this file must already exist within the program.";
        public const string IDS_ERR_IM_NO_PROJECT = "The project: \"{0}\" does not exist.\r\nAll project names within this file must already exist within the program.";
        public const string IDS_ERR_IM_NO_CATEGORY = "The category: \"{0}\" does not exist.\r\nAll category names within this file must already exist within the program.";
        /// <summary>
        /// Order matters: {0} is the subproject and {1} the project that was searched.
        /// </summary>
        public const string IDS_ERR_IM_NO_SUBSYS  = "The subproject \"{0}\" cannot be found in the project \"{1}\".\r\nWhen a subproject is used, it must already exist within the project.";
        public const string IDS_ERR_IM_NO_PTYPE    = "The portfolio: \"{0}\" does not exist.\r\nAll project portfolio names within this file must already exist within the program.";

        /// <summary>
        /// {0} takes the field name; the message asks for the project column to come earlier in the
        /// row than this field.
        /// </summary>
        public const string IDS_ERR_IM_SUB_NO_PROJ = "A project has not been identified yet.\r\nWhen importing, the project name must be used in a column prior to this field: \"{0}\"";

        /// <summary>
        /// Three slots for task, project and subproject, in that order; each follows \r\n plus four
        /// &amp;nbsp; entities, as in IDS_ERR_IM_VALUE.
        /// </summary>
        public const string IDS_ERR_IM_NO_TASK_NAME = "Could not find a project task with this name:\r\n&nbsp;&nbsp;&nbsp;&nbsp;Task: {0}\r\n&nbsp;&nbsp;&nbsp;&nbsp;Project: {1}\r\n&nbsp;&nbsp;&nbsp;&nbsp;Subproject: {2}";
        /// <summary>
        /// One quoted slot and no line breaks.
        /// </summary>
        public const string IDS_ERR_IM_NO_TASK_MULT = "There is more than one task with this name, but no user was specified for the assignment. \"{0}\"";
        /// <summary>
        /// {0} is the user and {1} the task, the reverse of the task-first order in
        /// IDS_ERR_IM_NO_TASK_NAME, so the arguments have to be swapped when moving from one
        /// template to the other.
        /// </summary>
        public const string IDS_ERR_IM_NO_TASK_USER = "Could not find a project task assigned to this user:\r\nUser: {0}\r\nTask: {1}";
        public const string IDS_ERR_IM_GENERAL = "An error occurred during import.\r\n{0}\r\n{1}";
        #endregion


        #region Import messages

        /// <summary>
        /// Import type labels; each carries its file format in parentheses as part of the text.
        /// </summary>
        public const string IDS_IM_TIME_LOGS = "Time Logs (CSV file)";
        public const string IDS_IM_EXPENSES  = "Expenses (CSV file)";
        public const string IDS_IM_PROJECTS  = "Projects (CSV file)";
        public const string IDS_IM_TASKS     = "Project tasks (CSV file)";
        public const string IDS_IM_CLIENTS   = "Clients (CSV file)";
        public const string IDS_IM_USERS     = "Users and groups (CSV file)";

        public const string IDS_IM_IMPORTED_DESC = "Imported record";

        #endregion

        #endregion

        #region Data column titles

        /// <summary>
        /// The same words also exist as IDS_TL_COLM_CRTD and IDS_TL_COLM_MOFD, which are separate
        /// constants.
        /// </summary>
        public const string IDS_COLM_CREATED = "Created";
        public const string IDS_COLM_MODIFIED = "Modified";

        #endregion

        #region Properties labels

        #region Project property sections

        /// <summary>
        /// Section headings for the project property sheet, kept apart from the row labels in the
        /// next region.
        /// </summary>
        public const string IDS_PROP_PROJ_NAMEDESC = "Name and Description";
        public const string IDS_PROP_PROJ_INFO = "Project Information";
        public const string IDS_PROP_PROJ_PROJSTAT = "Project Status";
        public const string IDS_PROP_PROJ_BILLING = "Billing";
        public const string IDS_PROP_PROJ_DISPLAY = "Display";
        public const string IDS_PROP_PROJ_BUDGET = "Budget";
        public const string IDS_PROP_PROJ_EXTRAS = "Extras";

        #endregion

        #region Project row labels

        /// <summary>
        /// Project row labels; none of them has a format slot, so they can be shown exactly as they
        /// are.
        /// </summary>
        public const string IDS_PROP_PROJ_NAME = "Name";
        public const string IDS_PROP_PROJ_CODE = "Project code";
        public const string IDS_PROP_PROJ_DESC = "Description";
        public const string IDS_PROP_PROJ_MNGR = "Project manager";
        public const string IDS_PROP_PROJ_DEPT = "Department";
        public const string IDS_PROP_PROJ_CLNT = "Client";
        public const string IDS_PROP_PROJ_TYPE = "Portfolio";
        public const string IDS_PROP_PROJ_ACTV = "Active";
        public const string IDS_PROP_PROJ_TSHT = "Show in timesheet";
        public const string IDS_PROP_PROJ_CNLG = "Can log time";
        public const string IDS_PROP_PROJ_STAT = "Status";
        public const string IDS_PROP_PROJ_PRIO = "Priority";
        public const string IDS_PROP_PROJ_STRT = "Start date";
        public const string IDS_PROP_PROJ_FINS = "Finish date";
        public const string IDS_PROP_PROJ_LAUN = "Launch date";
        /// <summary>
        /// With no braces anywhere in the text, the % sign is literal and needs no escaping.
        /// </summary>
        public const string IDS_PROP_TASK_WARN = "Task % warning";
        public const string IDS_PROP_TASK_ERR = "Task % error";
        public const string IDS_PROP_PROJ_BILL = "Billing method";
        public const string IDS_PROP_PROJ_SLRY = "Salary method";
        public const string IDS_PROP_PROJ_FIXD = "Fixed fee";
        public const string IDS_PROP_PROJ_MILE = "Milestones";
        public const string IDS_PROP_PROJ_QDUR = "Estimated hours";
        public const string IDS_PROP_PROJ_QCOS = "Estimated cost";
        public const string IDS_PROP_PROJ_MCOS = "Material cost";
        public const string IDS_PROP_PROJ_ECOS = "Estimated expenses";
        public const string IDS_PROP_PROJ_QDAT = "Estimation date";
        public const string IDS_PROP_PROJ_CRAT = "Client rate";
        public const string IDS_PROP_PROJ_SRAT = "Salary rate";
        public const string IDS_PROP_PROJ_EXTR = "Extra information";
        /// <summary>
        /// Generic text field labels; the same trio recurs for time logs, expenses, users and
        /// project tasks, each as its own constant.
        /// </summary>
        public const string IDS_PROP_PROJ_TEXT1 = "Text 1";
        public const string IDS_PROP_PROJ_TEXT2 = "Text 2";
        public const string IDS_PROP_PROJ_TEXT3 = "Text 3";
        public const string IDS_PROP_PROJ_ASSN = "Assign to users";
        public const string IDS_PROP_WINPERC = "Win probability";
        public const string IDS_PROP_WINSTAT = "Win status";

        #endregion

        #region Timelog group

        /// <summary>
        /// Time log column titles; IDS_TL_COLM_DRTN reads "Actual" while IDS_TL_COLM_ACTW reads
        /// "Actual work", so the two keys carry different texts.
        /// </summary>
        public const string IDS_TL_COLM_STRT = "Start";
        public const string IDS_TL_COLM_STOP = "Stop";
        public const string IDS_TL_COLM_DRTN = "Actual";
        public const string IDS_TL_COLM_ACTW = "Actual work";
        public const string IDS_TL_COLM_DESC = "Notes";
        public const string IDS_TL_COLM_CLNT = "Client";
        public const string IDS_TL_COLM_PROJ = "Project";
        public const string IDS_TL_COLM_SUBS = "Subproject";
        public const string IDS_TL_COLM_CATG = "Category";
        public const string IDS_TL_COLM_PTSK = "Task";
        /// <summary>
        /// Longer form of IDS_TL_COLM_PTSK, with the word Project added.
        /// </summary>
        public const string IDS_TL_COLM_PTSK2 = "Project Task";
        public const string IDS_TL_COLM_USER = "User";
        public const string IDS_TL_COLM_APPR = "Approve";
        public const string IDS_TL_COLM_APUS = "Approved By";
        public const string IDS_TL_COLM_APDT = "Approved Date";
        public const string IDS_TL_COLM_APNT = "Approved Notes";
        public const string IDS_TL_COLM_TXT1 = "Text 1";
        public const string IDS_TL_COLM_TXT2 = "Text 2";
        public const string IDS_TL_COLM_TXT3 = "Text 3";
        public const string IDS_TL_COLM_CRTD = "Created";
        public const string IDS_TL_COLM_MOFD = "Modified";
        public const string IDS_TL_COLM_BILL = "Billable";
        public const string IDS_TL_COLM_BILD = "Billed";

        /// <summary>
        /// Cost, rate and currency titles; "Currency" and "Symbol" appear again for expenses and
        /// users as separate constants.
        /// </summary>
        public const string IDS_TL_COLM_CSLR = "Cost salary";
        public const string IDS_TL_COLM_CCLT = "Cost client";
        public const string IDS_TL_COLM_CRTE = "Client rate";
        public const string IDS_TL_COLM_SRTE = "Salary rate";
        public const string IDS_TL_COLM_CURC = "Currency";
        public const string IDS_TL_COLM_CURS = "Symbol";

        public const string IDS_TL_COLM_CAPP = "Client approve";
        public const string IDS_TL_COLM_CNTS = "Client notes";

        #endregion

        #region Expense group

        /// <summary>
        /// Expense column titles; IDS_EX_COLM_STRT holds "Date", and IDS_EX_COLM_OBEG and
        /// IDS_EX_COLM_OEND hold "Begin" and "End".
        /// </summary>
        public const string IDS_EX_COLM_ACNT = "Account";
        public const string IDS_EX_COLM_AMNT = "Amount";
        public const string IDS_EX_COLM_BANK = "Bank";
        public const string IDS_EX_COLM_OBEG = "Begin";
        public const string IDS_EX_COLM_BILL = "Billable";
        public const string IDS_EX_COLM_BILD = "Billed";
        public const string IDS_EX_COLM_CATG = "Category";
        public const string IDS_EX_COLM_CHEK = "Check";
        public const string IDS_EX_COLM_CLNT = "Client";
        public const string IDS_EX_COLM_COPD = "Co. Paid";
        public const string IDS_EX_COLM_COPP = "Co. Paid Pers.";
        public const string IDS_EX_COLM_DESC = "Description";
        public const string IDS_EX_COLM_DIST = "Distance";
        public const string IDS_EX_COLM_OEND = "End";
        public const string IDS_EX_COLM_ENDD = "End date";
        public const string IDS_EX_COLM_MRTE = "Mileage Rate";
        public const string IDS_EX_COLM_MOFD = "Modified";
        public const string IDS_EX_COLM_PAYE = "Payee";
        public const string IDS_EX_COLM_PROJ = "Project";
        public const string IDS_EX_COLM_REIM = "Reimbursed";
        public const string IDS_EX_COLM_RMBL = "Reimbursable";
        public const string IDS_EX_COLM_STRT = "Date";
        public const string IDS_EX_COLM_SUBS = "Subproject";
        public const string IDS_EX_COLM_TRIP = "Trip";
        public const string IDS_EX_COLM_TYPE = "Type";
        public const string IDS_EX_COLM_USER = "User";
        public const string IDS_EX_COLM_TXT1 = "Text 1";
        public const string IDS_EX_COLM_TXT2 = "Text 2";
        public const string IDS_EX_COLM_TXT3 = "Text 3";

        public const string IDS_EX_COLM_CURC = "Currency";
        public const string IDS_EX_COLM_CURS = "Symbol";
        public const string IDS_EX_COLM_VHCL = "Vehicle";

        #endregion

        #region Expense property sections

        /// <summary>
        /// This group mixes the IDS_PROP_EX_ and IDS_PROP_TL_ prefixes, so a rename or search needs
        /// to cover both.
        /// </summary>
        public const string IDS_PROP_EX_USERSECT = "User";
        public const string IDS_PROP_TL_AMNTSECT = "Amount and Description";
        public const string IDS_PROP_TL_EXPNSECT = "Expense Information";
        public const string IDS_PROP_TL_PROJSECT = "Project Information";
        public const string IDS_PROP_TL_MILESECT = "Mileage";
        public const string IDS_PROP_TL_EXTRSECT = "Extras";

        #endregion

        #region Expense/time log shared property items

        /// <summary>
        /// Several of these match IDS_EX_COLM_ texts word for word, such as "Distance", "Mileage
        /// Rate" and "Payee", but they are separate constants.
        /// </summary>
        public const string IDS_PROP_EX_AMOUNT = "Amount";
        public const string IDS_PROP_EX_PRICE = "Price";
        public const string IDS_PROP_EX_TAX = "Tax";
        public const string IDS_PROP_EX_ODOBEGIN = "Odometer Begin";
        public const string IDS_PROP_EX_ODOEND = "Odometer End";
        public const string IDS_PROP_EX_DISTANCE = "Distance";
        public const string IDS_PROP_EX_MRATE = "Mileage Rate";
        public const string IDS_PROP_EX_PO = "PO";

        public const string IDS_PROP_EX_PAYEE = "Payee";
        public const string IDS_PROP_EX_DESC = "Description";
        public const string IDS_PROP_EX_START = "Date";
        public const string IDS_PROP_EX_BANK = "Bank";
        public const string IDS_PROP_EX_ACCN = "Account";
        public const string IDS_PROP_EX_VHCL = "Vehicle";
        /// <summary>
        /// Reads "Check Num", which is longer than the column title in IDS_EX_COLM_CHEK.
        /// </summary>
        public const string IDS_PROP_EX_CHECK = "Check Num";
        public const string IDS_PROP_EX_TYPE = "Type";
        public const string IDS_PROP_EX_TRIP = "Trip";

        public const string IDS_PROP_EX_CLNT = "Client";
        public const string IDS_PROP_EX_PROJ = "Project";
        public const string IDS_PROP_EX_SUBS = "Subproject";
        public const string IDS_PROP_EX_CATG = "Category";
        public const string IDS_PROP_EX_USER = "User";

        public const string IDS_PROP_EX_BILLABLE = "Billable";
        public const string IDS_PROP_EX_BILLED = "Billed";
        public const string IDS_PROP_EX_REIMB = "Reimbursable";
        public const string IDS_PROP_EX_REIMD = "Reimbursed";
        public const string IDS_PROP_EX_COPAID = "Co. Paid";
        public const string IDS_PROP_EX_COPERS = "Co. Paid Pers.";

        public const string IDS_PROP_EX_TEXT1 = "Text 1";
        public const string IDS_PROP_EX_TEXT2 = "Text 2";
        public const string IDS_PROP_EX_TEXT3 = "Text 3";

        /// <summary>
        /// The project task group has its own IDS_PROP_PT_ATCH with the same text.
        /// </summary>
        public const string IDS_PROP_EX_ATCH = "Attachments";
        #endregion

        #region User property sections

        /// <summary>
        /// IDS_PROP_USER_NAMEDESC holds only "Name", the same text as the row label
        /// IDS_PROP_USER_NAME.
        /// </summary>
        public const string IDS_PROP_USER_NAMEDESC = "Name";
        public const string IDS_PROP_USER_PASSAUTH = "Password and Authentication";
        public const string IDS_PROP_USER_EXTRAS = "Extras";

        #endregion

        #region User row labels

        public const string IDS_PROP_USER_NAME = "Name";
        public const string IDS_PROP_USER_PRNT = "Parent";
        public const string IDS_PROP_USER_GRUP = "Workgroup";
        public const string IDS_PROP_USER_FULL = "Full name";
        public const string IDS_PROP_USER_EMAIL = "Email";
        public const string IDS_PROP_USER_ACTIVE = "Active";
        public const string IDS_PROP_USER_ADMIN = "Administrative rights";
        public const string IDS_PROP_USER_LOGIN = "Can log in";
        public const string IDS_PROP_USER_AUTH = "Authenticate";
        public const string IDS_PROP_USER_ADNAME = "Alternate AD Name";
        public const string IDS_PROP_USER_LDAP = "LDAP URL";
        /// <summary>
        /// "Password" and "Confirm" form a pair; the client group repeats them as
        /// IDS_PROP_CLNT_PASS and IDS_PROP_CLNT_CONF.
        /// </summary>
        public const string IDS_PROP_USER_PASS = "Password";
        public const string IDS_PROP_USER_CONF = "Confirm";
        public const string IDS_PROP_USER_ASSN = "Permissions";
        public const string IDS_PROP_USER_CLRATE = "Client rate";
        public const string IDS_PROP_USER_SLRATE = "Salary rate";
        public const string IDS_PROP_USER_MRATE = "Mileage rate";
        public const string IDS_PROP_USER_LICENSES = "Licenses";
        public const string IDS_PROP_USER_ACTUSR = "Active users";
        public const string IDS_PROP_USER_LICUSR = "Licensed users";
        public const string IDS_PROP_USER_LICNEED = "Licenses needed";

        public const string IDS_PROP_USER_DEPT = "Department";
        public const string IDS_PROP_USER_MNGR = "Manager";
        public const string IDS_PROP_USER_RESP = "Responsibility";
        public const string IDS_PROP_USER_ROLE = "Role";
        public const string IDS_PROP_USER_EMPL = "Employee ID";
        public const string IDS_PROP_USER_EXMP = "Exempt";
        public const string IDS_PROP_USER_CNTR = "Contractor";
        public const string IDS_PROP_USER_HIRE = "Hire date";
        public const string IDS_PROP_USER_CURRC = "Currency";
        public const string IDS_PROP_USER_CURRS = "Symbol";
        public const string IDS_PROP_USER_PTYPE = "Payroll Type";
        public const string IDS_PROP_USER_WEEK = "First day of week";
        public const string IDS_PROP_USER_FEATS = "Special features";
        public const string IDS_PROP_SKILLS = "Skills";
        public const string IDS_PROP_ROUNDING = "Rounding";
        public const string IDS_PROP_USER_RESTYPE = "Resource type";

        public const string IDS_PROP_USER_TEXT1 = "Text 1";
        public const string IDS_PROP_USER_TEXT2 = "Text 2";
        public const string IDS_PROP_USER_TEXT3 = "Text 3";
        #endregion

        #region Project Task labels

        #region Project task property sections

        /// <summary>
        /// The first two headings have the same text as the project sheet's IDS_PROP_PROJ_NAMEDESC
        /// and IDS_PROP_PROJ_INFO.
        /// </summary>
        public const string IDS_PROP_PT_NAMESECT = "Name and Description";
        public const string IDS_PROP_PT_PROJSECT = "Project Information";
        public const string IDS_PROP_PT_STATSECT = "Task Status";
        public const string IDS_PROP_PT_USERSECT = "Users";
        public const string IDS_PROP_PT_EXTRSECT = "Extras";

        #endregion

        #region Project task row labels

        public const string IDS_PROP_PT_ID = "ID";
        public const string IDS_PROP_PT_NAME = "Name";
        public const string IDS_PROP_PT_DESC = "Description";
        public const string IDS_PROP_PT_CLIENT = "Client";
        public const string IDS_PROP_PT_PROJECT = "Project";
        public const string IDS_PROP_PT_SUBSYSTEM = "Subproject";
        public const string IDS_PROP_PT_CATEGORY = "Category";
        public const string IDS_PROP_PT_STRT = "Start date";
        public const string IDS_PROP_PT_DUED = "Due date";
        public const string IDS_PROP_PT_CMPL = "Completed";
        public const string IDS_PROP_PT_CMDT = "Date";
        public const string IDS_PROP_PT_DURT = "Duration";
        public const string IDS_PROP_PT_REMN = "Remaining";
        public const string IDS_PROP_PT_ACTW = "Actual work";
        /// <summary>
        /// The % sign is literal text, with no format slot after it.
        /// </summary>
        public const string IDS_PROP_PT_PERC = "% complete";
        public const string IDS_PROP_PT_STAT = "Status";
        public const string IDS_PROP_PT_PRIO = "Priority";
        public const string IDS_PROP_PT_USER = "Users";
        public const string IDS_PROP_PT_ASSN = "Assigned by";
        public const string IDS_PROP_PT_ASPC = "Assign percent";
        public const string IDS_PROP_PT_RSRC = "Resources";
        public const string IDS_PROP_PT_BILL = "Billable";
        public const string IDS_PROP_PT_QTSK = "Timesheet";
        public const string IDS_PROP_PT_QDUR = "Quoted duration";
        public const string IDS_PROP_PT_QCST = "Quoted cost";
        public const string IDS_PROP_PT_MCST = "Material cost";
        public const string IDS_PROP_PT_ACTM = "Actual materials";
        public const string IDS_PROP_PT_REMM = "Remaining materials";
        public const string IDS_PROP_PT_TXT1 = "Text 1";
        public const string IDS_PROP_PT_TXT2 = "Text 2";
        public const string IDS_PROP_PT_TXT3 = "Text 3";
        public const string IDS_PROP_PT_ATCH = "Attachments";
        #endregion

        #endregion

        #endregion

        #region Client property labels

        #region Client section

        /// <summary>
        /// IDS_PROP_CLNT_NAMEDESC has the same text as the project and task name sections.
        /// </summary>
        public const string IDS_PROP_CLNT_NAMEDESC = "Name and Description";
        public const string IDS_PROP_CLNT_CONTACT = "Contact Info";
        public const string IDS_PROP_CLNT_BILLING = "Billing Info";
        public const string IDS_PROP_CLNT_EXTRAS = "Extras";
        #endregion

        #region client row labels

        /// <summary>
        /// IDS_PROP_CLNT_NAME reads "Company name" rather than plain "Name".
        /// </summary>
        public const string IDS_PROP_CLNT_NAME = "Company name";
        public const string IDS_PROP_CLNT_DESC = "Description";
        public const string IDS_PROP_CLNT_THIS = "This company";
        public const string IDS_PROP_CLNT_CON = "Contact";
        public const string IDS_PROP_CLNT_ADDR1 = "Address";
        public const string IDS_PROP_CLNT_CITY = "City";
        public const string IDS_PROP_CLNT_ST = "State or province";
        public const string IDS_PROP_CLNT_ZIP = "Zip or postal code";
        public const string IDS_PROP_CLNT_CTRY = "Country";
        public const string IDS_PROP_CLNT_PHONE = "Phone";
        public const string IDS_PROP_CLNT_EMAIL = "Email";
        public const string IDS_PROP_CLNT_TERMS = "Terms";
        public const string IDS_PROP_CLNT_NOTE = "Invoice note";
        public const string IDS_PROP_CLNT_RATE = "Tax rate";

        public const string IDS_PROP_CLNT_TAXID = "Tax ID";

        /// <summary>
        /// Same "Assign to users" text as IDS_PROP_PROJ_ASSN, kept as a separate constant.
        /// </summary>
        public const string IDS_PROP_CLNT_ASSN = "Assign to users";
        public const string IDS_PROP_CLNT_LOGIN = "Can log in";
        public const string IDS_PROP_CLNT_PASS = "Password";
        public const string IDS_PROP_CLNT_CONF = "Confirm";


        #endregion

        #endregion

    }
}
