/*
 * Holds fixed display strings and short tags for filter choices, plus two static helpers that
 * split a filter string at colons into a leading prefix and the rest. The constants carry no
 * behavior of their own. Any comparison against them is by string value, so two constants with the
 * same text, such as ITEM_ACTIVE and ACTIVE, cannot be told apart once stored. GetFilterParts cuts
 * only at the first colon and keeps the remainder untouched, while GetFilterValues splits at every
 * colon and rejoins the tail, dropping leading empty segments.
 */
using System;

namespace cysafen
{
    /// <summary>
    /// Shared strings for browser filters, "where" clause generation, etc.
    /// </summary>
    public class Filter
    {
        /// <summary>
        /// These are const strings, so each referencing assembly compiles their text in. Changing a
        /// value here reaches other assemblies only after they are rebuilt.
        /// </summary>
        public const string FILTERED = "Filtered";
        public const string NOTFILTERED = "Not filtered";
        public const string AUTOFILTERED = "Auto filtered";
        /// <summary>
        /// STANDARD DATES FILTER OPTIONS
        /// </summary>
        public const string DATES_TODAY = "Today";
        /// <summary>
        /// Rolling forward windows of 3, 7, 14, 21, 30, 60, 90 and 120 days. The day count appears
        /// only inside the label text, so nothing in this class exposes it as a number.
        /// </summary>
        public const string DATES_NEXT3 = "Next 3 days";
        public const string DATES_NEXT7 = "Next 7 days";
        public const string DATES_NEXT14 = "Next 14 days";
        public const string DATES_NEXT21 = "Next 21 days";
        public const string DATES_NEXT30 = "Next 30 days";
        public const string DATES_NEXT60 = "Next 60 days";
        public const string DATES_NEXT90 = "Next 90 days";
        public const string DATES_NEXT120 = "Next 120 days";
        /// <summary>
        /// DATES_NOTSPECIFIED, DATES_FUTURE and DATES_FUTUREANDPAST carry no day count at all,
        /// unlike the windows around them.
        /// </summary>
        public const string DATES_NOTSPECIFIED = "Not specified";
        public const string DATES_FUTURE = "Any future dates";
        public const string DATES_FUTUREANDPAST = "Any future and past dates";
        public const string DATES_YESTERDAY = "Yesterday";
        /// <summary>
        /// Calendar-based periods (week, month, quarter, year), as opposed to the rolling day
        /// counts. Quarter and year have only this and last entries, with no next.
        /// </summary>
        public const string DATES_THISWEEK = "This week";
        public const string DATES_LASTWEEK = "Last week";
        public const string DATES_NEXTWEEK = "Next week";
        public const string DATES_THISMONTH = "This month";
        public const string DATES_LASTMONTH = "Last month";
        public const string DATES_NEXTMONTH = "Next month";
        public const string DATES_THISQTR = "This quarter";
        public const string DATES_LASTQTR = "Last quarter";
        public const string DATES_THISYEAR = "This year";
        public const string DATES_LASTYEAR = "Last year";
        /// <summary>
        /// Backward windows mirroring the forward set, with the same eight day counts, and
        /// DATES_PAST as the open-ended case.
        /// </summary>
        public const string DATES_LAST3 = "Last 3 days";
        public const string DATES_LAST7 = "Last 7 days";
        public const string DATES_LAST14 = "Last 14 days";
        public const string DATES_LAST21 = "Last 21 days";
        public const string DATES_LAST30 = "Last 30 days";
        public const string DATES_LAST60 = "Last 60 days";
        public const string DATES_LAST90 = "Last 90 days";
        public const string DATES_LAST120 = "Last 120 days";
        public const string DATES_PAST = "Any past dates";
        /// <summary>
        /// DATES_CUSTOM is a label only; the bounds of such a range are not stored in this class.
        /// </summary>
        public const string DATES_CUSTOM = "Custom date range";

        /// <summary>
        /// Pay-period choices are labels; the dates of a pay period are not computed here.
        /// </summary>
        public const string THIS_PAYPERIOD = "This pay period";
        public const string LAST_PAYPERIOD = "Last pay period";
        public const string NEXT_PAYPERIOD = "Next pay period";
        public const string COMPLETED_NO = "Uncompleted";
        public const string COMPLETED_YES = "Completed";
        public const string PAST_DUE = "Past due";
        public const string TIMER_RUNNING = "Timer running";
        public const string TIMER_NOTRUNNING = "Timer not running";
        /// <summary>
        /// The timer thresholds of 4, 8 and 10 hours exist only as label text, so changing a
        /// threshold means changing the string.
        /// </summary>
        public const string TIMER_GTFOURHRS = "Running longer than 4 hours";
        public const string TIMER_GTEIGHTHRS = "Running longer than 8 hours";
        public const string TIMER_GTTENHRS = "Running longer than 10 hours";
        public const string TIMER_BEFORETODAY = "Started before today";
        public const string ZERO_PERC_CMPLT = "0% complete";
        public const string NO_ACTUAL_WORK = "No actual work";
        public const string HAS_ACTUAL_WORK = "Has actual work";
        /// <summary>
        /// A composite format string with one placeholder: String.Format(PERC_OVER_FMT, 50) yields
        /// "Over 50% complete". Any other use of it as a plain label would show the literal {0}.
        /// </summary>
        public const string PERC_OVER_FMT = "Over {0}% complete";
        public const string IS_PAID = "Paid";
        public const string NOT_PAID = "Not paid";
        /// <summary>
        /// ITEM_ACTIVE has the same text as ACTIVE further down, so a stored value of "Active"
        /// equals both constants.
        /// </summary>
        public const string ITEM_ACTIVE = "Active";
        public const string ITEM_INACTIVE = "Inactive";

        /// <summary>
        /// NOT-FOLDER FOLDER FILTERS
        /// </summary>
        public const string ALL_ITEMS = "All";

        /// <summary>
        /// FOLDER FILTERS
        /// </summary>
        public const string ALL_FOLDERS = "All folders";
        /// <summary>
        /// Each "All ..." value is distinct text, so a string comparison against one of them
        /// identifies which dimension's catch-all was chosen.
        /// </summary>
        public const string ALL_DATES = "All dates";
        public const string ALL_USERS = "All users";
        public const string ALL_CLIENTS = "All clients";
        public const string ALL_PROJECTS = "All projects";
        public const string ALL_SUBPROJECTS = "All subprojects";
        public const string ALL_PROJECTTASKS = "All project tasks";
        public const string ALL_CATEGORIES = "All categories";
        public const string ALL_PORTFOLIOS = "All portfolios";
        public const string ALL_TASKS = "All tasks";
        public const string ALL_BILLING = "All billing";
        public const string ALL_TIMEOFF = "All time off";
        public const string ALL_TIMEOFFREASONS = "All time off reasons";
        public const string ALL_PROJMGRS = "All project managers";
        public const string ALL_ASSYLINES = "All assembly lines";
        public const string ALL_DURATIONS = "All durations";
        public const string ALL_STATUS = "All status";
        public const string ALL_BILLINGRATES = "All billing rates";
        public const string ALL_TOOLCONTROLS = "All tool";
        public const string ALL_ACTIVE = "All active and inactive";
        public const string ALL_INVENTORY = "All inventory items";
        public const string ALL_SCRIPTS = "All scripts";
        public const string ALL_EXPENSEACCNTS = "All accounts";
        public const string ALL_ROLES = "All roles";
        public const string ALL_INVLOCATIONS = "All locations";

        /// <summary>
        /// DONOTFILTER is a separate value from the "All ..." choices, so the two compare unequal
        /// even where they would select the same rows.
        /// </summary>
        public const string DONOTFILTER = "Do not filter by this";
        public const string DURATION_MILESTONES = "Milestones only";
        public const string DURATION_TASKS = "Tasks only";
        public const string DURATION_WITHREMAINING = "Tasks with remaining duration";
        /// <summary>
        /// Duration thresholds at 1 and 5 minutes and at 8, 10 and 24 hours, again held only in the
        /// text.
        /// </summary>
        public const string DURATION_LESSTHAN1MIN = "Less than 1 min";
        public const string DURATION_LESSTHAN5MIN = "Less than 5 min";
        public const string DURATION_GREATERTHAN8HRS = "Greater than 8 hrs";
        public const string DURATION_GREATERTHAN10HRS = "Greater than 10 hrs";
        public const string DURATION_GREATERTHAN24HRS = "Greater than 24 hrs";
        public const string PROP_FILTER_ADVANCED = "Advanced";
        /// <summary>
        /// The billing values overlap in meaning: BILLING_BILLABLE_ALL spans BILLING_UNBILLED and
        /// BILLING_BILLED. As strings, though, all six are distinct.
        /// </summary>
        public const string BILLING_NOT_BILLABLE = "Not billable";
        public const string BILLING_BILLABLE = "Billable";
        public const string BILLING_BILLABLE_ALL = "Billable, billed and unbilled";
        public const string BILLING_UNBILLED = "Billable, unbilled";
        public const string BILLING_BILLED = "Billable, billed";
        public const string BILLING_NOTBILLED = "Not billed";
        /// <summary>
        /// Plain nouns naming filter groups. Each differs in text from the matching "All ..."
        /// choice above, for example CLIENTS versus ALL_CLIENTS.
        /// </summary>
        public const string DATES = "Date range";
        public const string CREATED = "Created";
        public const string PERIOD = "Timesheet approval dates";
        public const string CLIENTS = "Clients";
        public const string PROJECTS = "Projects";
        public const string SUBPROJECTS = "Subprojects";
        public const string PROJECTTASKS = "Project tasks";
        public const string USERS = "Users";
        public const string CATEGORIES = "Categories";
        public const string BILLING = "Billing";
        public const string PORTFOLIOS = "Portfolios";
        public const string ROLES = "Roles";
        public const string PROJMGRS = "Project managers";
        public const string ASSYLINES = "Assembly lines";

        public const string SPECIAL_PURPOSE = "Special purpose";
        public const string CUSTOM_WHERE = "Custom where";
        public const string CUSTOM_WHERE_TEXT = "Custom where text";
        public const string DUEDATES = "Due dates";
        public const string TIMER = "Timer";
        public const string COMPLETION = "Completion";
        public const string DURATION = "Duration";
        public const string TIMEOFFREASONS = "Reasons";
        public const string TIMEOFFSTATUS = "Status";
        public const string INVENTORY = "Inventory";
        public const string SCRIPTS = "Scripts";
        public const string ACTIVE = "Active";
        public const string VIEWTYPE = "View type";
        public const string ITEMNAME = "Item name";
        public const string TASKNAME = "Task name";
        public const string ITEMTEXT1 = "Text 1";
        public const string ITEMTEXT2 = "Text 2";
        public const string ITEMTEXT3 = "Text 3";
        public const string EXPENSETEMPLATE = "Expense template";
        public const string REMOVEFILTER = "Remove filter";
        public const string SEARCHFIELDS = "Search fields";
        public const string FAVORITES = "Favorites";
        public const string FAVORITES_PROJECTS = "Favorites-Projects";
        public const string LIMITRECORDS = "Limit records";
        /// <summary>
        /// LIMITDEFAULT states a 500-record cap only in its wording; no numeric limit is defined
        /// here.
        /// </summary>
        public const string LIMITDEFAULT = "Default limit (top 500 records)";
        public const string LIMITNONE = "No record limit";
        public const string CUSTOMFIELDS = "Custom fields";
        public const string STARTSWITH = "Starts with";
        /// <summary>
        /// The uppercase keywords and tags from here on contain no spaces or colons, so passing one
        /// through the colon-splitting helpers below leaves it whole.
        /// </summary>
        public const string DISTINCT = "DISTINCT";
        public const string GROUPBY = "GROUPBY";
        public const string SELECTCOLUMNS = "SELECTCOLUMNS";
        public const string DATE_TAG = "DATE";
        public const string CMPL_TAG = "COMPL";
        public const string FOLD_TAG = "FOLD";
        public const string USER_TAG = "USER";
        public const string CLNT_TAG = "CLNT";
        public const string PROJ_TAG = "PROJ";
        public const string CATG_TAG = "CATG";
        public const string BILL_TAG = "BILL";
        public const string PORT_TAG = "PORT";
        public const string PMGR_TAG = "PMGR";
        public const string ASSY_TAG = "ASSY";
        public const string SPECIFIC_RECORDS = "Specific records";
        public const string UNFILTERED = "Unfiltered";

        /// <summary>
        /// Splits at the first colon only. "PROJ:Alpha:Beta" gives prefix "PROJ" and item
        /// "Alpha:Beta"; with no colon the prefix is empty and the item is the whole string. A null
        /// sFilter throws on IndexOf after the out values are assigned.
        /// </summary>
        public static void GetFilterParts(string sFilter, out string sPrefix, out string sItem)
        {
            sPrefix = "";
            sItem = sFilter;
            int n = sFilter.IndexOf(':');
            // Requiring n > 0 excludes a leading colon, so ":x" keeps an empty prefix and returns
            // ":x" unchanged as the item.
            if (n > 0)
            {
                sPrefix = sFilter.Substring(0, n);
                // n + 1 skips the colon itself. For "A:" this index equals the string length,
                // which Substring accepts and returns "".
                sItem = sFilter.Substring(n + 1);
            }
        }

        /// <summary>
        /// Get type prefix and value (might be list of strings delimited by ':')
        /// </summary>
        public static void GetFilterValues(string sFilter, out string sTypePrefix, out string sValue)
        {
            // Both outputs stay empty unless a colon appears after the first character. As a
            // result, "TYPE" and "TYPE:" both produce an empty value.
            sTypePrefix = "";
            sValue = ""; // invalid
            // Unlike GetFilterParts, every colon splits here, and the value is rebuilt from
            // segment 1 onward.
            if (sFilter.IndexOf(':') > 0)
            {
                string[] list = sFilter.Split(':');
                if (list != null && list.Length > 1)
                {
                    sTypePrefix = list[0];
                    for (int n = 1; n < list.Length; n++)
                    {
                        // The separator is added only once sValue is non-empty, so leading empty
                        // segments vanish. "A::B" yields "B", whereas GetFilterParts gives ":B".
                        // Later empty segments keep their colons, so "A:x::y" yields "x::y".
                        if (!String.IsNullOrEmpty(sValue))
                            sValue += ":";
                        sValue += list[n];
                    }
                }
            }
        }
    }
}
