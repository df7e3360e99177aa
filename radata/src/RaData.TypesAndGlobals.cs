using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace radata
{
    /// <summary>One user x one scale period - the unit of both Email View and Graphics View.</summary>
    public class RaUserPeriod
    {
        public string UserId = "";
        public string UserName = "";
        public DateTime PeriodStart;            // inclusive, local midnight
        public DateTime PeriodEnd;              // exclusive, local midnight
        public double AllocatedHours = 0;
        public double CapacityHours = 0;
        public double FreeHours = 0;            // = Capacity - Allocated; negative when over
        public double? Percent = null;          // Allocated/Capacity*100; null when no capacity
        public string Status = "Ok";            // "Over" when > Capacity + Tolerance; "Under" when < Capacity - Tolerance; else "Ok"
        public string CapacitySource = "default"; // "default" | "override"
        public List<RaContributor> Contributors = new List<RaContributor>();

        /// <summary>Tolerance for 'over' and 'under' allocated. 0.01h (36s) is negligible for planning and avoids
        /// rounding noise.</summary>
        public const double Tolerance = 0.01;

        /// <summary>Derive FreeHours/Percent/Status once AllocatedHours and CapacityHours are final.</summary>
        public void Finish()
        {
            // Must run after AllocatedHours and CapacityHours are final. It overwrites all three
            // derived fields every time, so calling it again is harmless.
            FreeHours = CapacityHours - AllocatedHours;
            Percent = CapacityHours > 0 ? (double?)(AllocatedHours / CapacityHours * 100.0) : null;
            // With capacity 8, allocating 8.005 gives "Ok" and 8.02 gives "Over". With capacity 0,
            // Percent is null: 0 allocated gives "Ok", while 0.5 allocated gives "Over".
            if (AllocatedHours > CapacityHours + Tolerance) Status = "Over";
            else if (AllocatedHours < CapacityHours - Tolerance) Status = "Under";
            else Status = "Ok";
        }

        /// <summary>Shallow row copy without contributors, for always-on summary payloads.</summary>
        public RaUserPeriod CloneWithoutContributors()
        {
            // MemberwiseClone copies the fields, and all of them except Contributors are values or
            // immutable strings. The fresh list means adding contributors to the clone never
            // affects the source row.
            RaUserPeriod r = (RaUserPeriod)MemberwiseClone();
            r.Contributors = new List<RaContributor>();
            return r;
        }
    }

    /// <summary>One task's contribution to a user-period. Same shape for drill tables,
    /// graphics bars and row tooltips (anti-drift: compute once, render everywhere).</summary>
    public class RaContributor
    {
        public string TaskId = "";
        public string TaskName = "";
        public string ProjectId = "";
        public string ProjectName = "";
        public double Hours = 0;
        // Chain flags - drive bar classification (calcs vs insert).
        public bool IsTimeOff = false;       // User Text 1
        public bool IsFiller = false;        // top-level Filler project
        public bool IsTimephased = false;    // resource not Work Resource
        public bool IsUnassigned = false;    // <Unassigned> placeholder
        public bool Hidden = false;          // allocation-level hide (Active View portfolio chain)
        /// <summary>
        /// Every field is a value type or a string, so the shallow copy is independent of the
        /// source.
        /// </summary>
        public RaContributor Copy() { return (RaContributor)MemberwiseClone(); }
    }

    /// <summary>A bookable block: contiguous FreeHours>0 span for one user, clipped to the
    /// requested window, at day resolution. <see cref="FreeHours"/> is the
    /// MINIMUM free capacity available on EVERY working day of the span - i.e. the number of
    /// extra hours of work that fit across the whole block at no cost to any existing
    /// assignment or Calendar Exception.</summary>
    public class RaSlot
    {
        public string UserId = "";
        public string UserName = "";
        public DateTime Start;               // inclusive, local midnight
        public DateTime Finish;              // exclusive (day after the last positive day)
        public double FreeHours;             // MIN((Capacity - Allocated) per working day in span)
        public string Reason = "";           // interior non-positive day: "over" (allocated
                                             //   > capacity) or "exception" (Capacity = 0) -
                                             //   why the block can't extend that far
    }

    /// <summary>Result of FindFirstSlots: the first needed-sized bookable blocks per user,
    /// scanning forward one working day at a time from a given point.</summary>
    public class RaSlotResult
    {
        public List<RaSlot> Slots = new List<RaSlot>();
        public int Omitted = 0;              // users hidden by Active View scope (consistent with Project tab)
        public double FreeHoursTotal = 0;    // sum of slot.FreeHours over all found slots
        public bool FitsTotal = false;       // FreeHoursTotal >= Needed
        /// <summary>
        /// This is 0 whenever FitsTotal is true. Otherwise it is the positive gap, for example 10
        /// needed minus 6.5 found gives 3.5.
        /// </summary>
        public double ShortBy = 0;           // Needed - FreeHoursTotal (>= 0), for the verdict message
    }

    /// <summary>Portfolio filter carried from the Select Active View UI - isolated from the
    /// General chain and session state. Null lists = no filter.</summary>
    public class RaScope
    {
        public List<string> UserIds = null;
        public List<string> ProjectIds = null;
        public bool CanSeeUser(string sUserId)
        {
            // A null list admits everyone. An empty, non-null list admits no one. Matching ignores
            // case.
            return UserIds == null || UserIds.Exists(x => string.Equals(x, sUserId, StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>Does the project filter admit this project? Empty/null project ids always pass
        /// (project-less tasks stay visible whenever the global chain shows them, matching Project view).</summary>
        public bool CanSeeProject(string sProjectId)
        {
            // A null list admits every project. An empty list admits only project-less tasks.
            if (ProjectIds == null || string.IsNullOrEmpty(sProjectId)) return true;
            return ProjectIds.Exists(x => string.Equals(x, sProjectId, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>One assignee's share of a task's remaining hours.</summary>
    public class RaShare
    {
        public string UserId = "";
        public double Hours = 0;   // task remaining hours * assignee Units
    }

    /// <summary>Per-task aggregate the Project view renders from (one DB pass per load).</summary>
    public class RaTaskLoad
    {
        public string TaskId = "";
        public string TaskName = "";
        public string ProjectId = "";
        public List<RaShare> Shares = new List<RaShare>();
        public double RemainingHours = 0;     // task-level remaining, all included assignees
        public double PercentComplete = 0;
        public DateTime? StartDate = null;
        public DateTime? FinishDate = null;
        public DateTime? DueDate = null;      // null unless the site date field is enabled and set
        public bool StartDateEditable;        // false when the task has a started token, is a summary,
                                              // or the subtree has actuals
        public bool IsSummary;
        public bool HasSuccessors;
    }

    /// <summary>Page envelope for paged aggregate lists (Project view "Show more").</summary>
    public class RaPage<T>
    {
        public List<T> Rows = new List<T>();
        public int Total = 0;
        public int Truncated = 0;
    }

    /// <summary>Read-path options. Capacity/TaskFilter live on RaData itself (anti-drift: the new
    /// read APIs and the legacy DLL graph consume the same calcs over the same data object).</summary>
    public class RaOptions
    {
        public bool UseFlatCapacity = false;
        /// <summary>Project view assigned-tasks semantics. true =
        /// every AssignedToNames task (allocation concept); false = MS parity -
        /// only tasks the resource has an allocation row for. Email View and the
        /// allocation calcs themselves are unaffected.</summary>
        public bool AllAssignedTasks = true;
        /// <summary>Include the &lt;Unassigned&gt; placeholder resource's load in totals.
        /// Default null = auto (include when any Unassigned assignment exists in range), which matches
        /// Microsoft's placeholder semantics; false forces exclusion, true forces inclusion.</summary>
        public bool? IncludeUnassigned = null;
        /// <summary>Everything that touches the worker/session (anonymous Db
        /// with included projects+tasks, General chain, user profiles, capacities) is
        /// fingerprinted into a turn snapshot; workers with equal fingerprints share
        /// one compute. Null = no grouping (legacy behavior, no extra I/O).</summary>
        public RaTurnCache Cache = null;
        /// <summary>Preview-panel hook: staged change per TASK definition (id +
        /// ProjectId from the worker's TPROJECTTASKS snapshot). Fingerprint keys on the
        /// definition only - a task with several assignee rows shares one entry. The
        /// rescan cost is bounded by the worker's (tasks x assignee rows) and is not
        /// cached: within one turn cap-group every worker sees a different staging, and in
        /// the no-change common case the per-interval streaming cost is negligible.</summary>
        public Dictionary<string, RaTaskDates> TaskDates = null;

        /// <summary>Capacity calendar changes after the user's pull - the
        /// time-based twin of TaskDates. Same user item set as the cap-group fingerprint
        /// (so overlay-reading engines key apart while headless engines keep sharing);
        /// the rescan is again bounded by the worker's (changes x (periods+1)) and not
        /// cached.</summary>
        public Dictionary<string, List<RaCapacityChange>> CapacityChanges = null;
    }

    /// <summary>One staged capacity change for one user: per-unit capacity multiplied by
    /// <see cref="Factor"/> over every local day that overlaps [From, To) (exclusive end,
    /// matching Range/CapStart... conventions - NOT the inclusive EndOn style). A 0 factor
    /// is a calendar exception; >1 is overtime. Multiple overlapping changes stack
    /// multiplicatively.</summary>
    public class RaCapacityChange
    {
        public DateTime From;
        public DateTime To;
        /// <summary>
        /// Overlapping changes multiply. For example, 0.5 and 2.0 over the same day give 1.0, and
        /// any 0 factor zeroes that day regardless of the others.
        /// </summary>
        public double Factor = 1.0;
    }

    /// <summary>One task definition fingerprinted exactly as the load side's
    /// TaskContrib - dates, hours, assignees, and ProjectId for the access/active-view
    /// condition. Item set equals every assignee row in the user's allocations snapshot;
    /// TaskId re-expands to the same definition set at each apply.</summary>
    public class RaTaskDates
    {
        public string ProjectId = "";
        public bool IsNew = false;
        public string Name = "";
        public double Hours = 0;                 // detached only; ignored when IsNew
        public List<string> AssigneeIds = new List<string>(); // pull/staged/client assignee set; ignored when new
        public List<string> NewAssigneeIds = null;            // assign tasks: exact assignee rows replacing the set when non-null
        public DateTime? Start = null;
        public DateTime? Finish = null;
        public DateTime? Due = null;
        public double? NewHours = null;
        public double? NewRemainingHours = null;

        /// <summary>Canonical, culture-invariant content string of the effective definition:
        /// new/existing flag, project, name, dates, hours, sorted assignee ids, new assignee
        /// rows and the new hours values.</summary>
        public string Fingerprint()
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            // Ids are lower-cased and sorted ordinally, so the same assignee set in any order or
            // casing gives the same key.
            Func<List<string>, string> keyIds = l => string.Join(",", l.Select(s => (s ?? "").ToLowerInvariant()).OrderBy(s => s, StringComparer.Ordinal));
            // Dates are written as ticks and doubles in "R" round-trip form, so the key is
            // culture-invariant and two values that differ only in the last bit still differ in
            // the key.
            return (IsNew ? "N" : "E") + "|" + ProjectId + "|" + Name + "|"
                + (Start.HasValue ? Start.Value.Ticks.ToString() : "") + "|"
                + (Finish.HasValue ? Finish.Value.Ticks.ToString() : "") + "|"
                + (Due.HasValue ? Due.Value.Ticks.ToString() : "") + "|"
                + Hours.ToString("R", c) + "|"
                + keyIds(AssigneeIds) + "|" + (NewAssigneeIds == null ? "-" : "[" + keyIds(NewAssigneeIds) + "]") + "|"
                + (NewHours.HasValue ? NewHours.Value.ToString("R", c) : "") + "|"
                + (NewRemainingHours.HasValue ? NewRemainingHours.Value.ToString("R", c) : "");
        }
    }

    /// <summary>Cross-worker cache for one apply/post turn. Mutable by contract: engines
    /// consume entries; a stale client fp fails safe at the apply atomic read.</summary>
    public class RaTurnCache
    {
        internal Dictionary<string, RaComputed> Rows = new Dictionary<string, RaComputed>();
        internal Dictionary<string, RaTaskLoad> Tasks = new Dictionary<string, RaTaskLoad>();
        public int Computes = 0;
    }

    internal class RaComputed
    {
        public RaData Worker;
        public List<RaUserPeriod> Rows = new List<RaUserPeriod>();
        public List<string> UserIds = new List<string>();
    }

    /// <summary>Tuning for level-for-availability. Not exposed by the
    /// wired-up controller call - LevelForAvailability() uses the defaults,
    /// close-the-gaps in one direction - but kept configurable here so this can
    /// be tuned or re-wired later without another C# change.</summary>
    public class RaLevelOptions
    {
        public bool MoveBothDirections = false;        // false = close the gaps (move right only);
                                                        //   true = centered leveling (also pulls earlier tasks into idle time)
        public int MaxOperations = 10;                  // guard against runaway proposals
        public bool AllowPastDueDate = false;           // false = never push a task past its own due date
        /// <summary>
        /// A null or empty list means no restriction.
        /// </summary>
        public List<string> OnlyTaskIds = null;         // null/empty = all candidates; else MOVE/LEVEL sweeps
                                                         //   consider ONLY these tasks
        public List<string> KeepTaskIds = null;         // tasks excluded from the "closing the gaps" compaction
    }

    /// <summary>Output of LevelForAvailability(): changed-tasks-only Operations rows (only tasks
    /// whose dates differ from the current ones), an XML-ready Operations list,
    /// and before/after graphics exactly like the existing Project view / Email View payloads.</summary>
    public class RaProposal
    {
        public List<Dictionary<string, object>> Operations = new List<Dictionary<string, object>>();
        public string Summary = "";
        public List<RaUserPeriod> Before = new List<RaUserPeriod>();
        public List<RaUserPeriod> After = new List<RaUserPeriod>();
        public int TasksMoved = 0;                 // = Operations.Count (changes-only rows)
        /// <summary>
        /// Lists conflicts the leveling could not remove. The proposal is still returned alongside
        /// them.
        /// </summary>
        public List<string> Unresolved = new List<string>();   // over availability that couldn't be resolved,
                                                               //   e.g. a task that alone exceeds its owner's
                                                               //   capacity on a single day
    }

    internal class Globals
    {
        private const string TRIMCHARS = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$€£¥%^&*()_+=~`<>?/:;\"'{[}]|\\";
        /// <summary>
        /// Ends with a backslash, so callers pass only the sub-key name, for example RK_PREFS.
        /// </summary>
        public const string REG_BASE = @"SOFTWARE\Renvotix\FenmeNex\";
        public const string RK_PROGRAM = "Resource Allocation";
        public const string RK_DATABASE = "Database";
        public const string RK_PREFS = "Prefs";
        public const string RK_DIALOGS = "Dialogs";
        // registry value keys
        public const string RV_SQL_CONNECT = "SqlConnect";
        public const string RV_SQL_WINDOWS_AUTH = "SqlWindowsAuth";
        public const string RV_SQL_SERVER = "SqlServer";
        public const string RV_SQL_DATABASE = "SqlDatabase";
        public const string RV_SQL_USERNAME = "SqlUsername";
        public const string RV_SQL_PASSWORD = "SqlPassword";
        public const string RV_DB_USERNAME = "Username";
        public const string RV_ACTIVE_VIEW = "Active View";
        public const string RV_RA_DLG_LOC = "RA Stand-alone Dlg Location";
        public const string RV_RA_DLG_SIZE = "RA Stand-alone Dlg Size";
        public const string RV_FONT_UPCLICKS = "RA font upclicks";

        // client nav-view ids (Globals.vb)
        public const int VIEW_TIMELOG = 3;

        // user/ownership rights
        public static int UR_NONE = 0;
        public static int UR_ADMIN_USERS = 1;
        public static int UR_ADMIN_OBJECTS = 2;
        public static int UR_ADMIN_RPTS = 3;
        public static int UR_VIEW_PT = 4;
        public static int UR_VIEW_TS = 5;
        public static int UR_VIEW_TL = 6;
        public static int UR_VIEW_EX = 7;
        public static int UR_VIEW_BL = 8;
        public static int UR_VIEW_PT_REFRESH = 9;
        public static int UR_AUTO_LOGIN = 10;
        public static int UR_CHANGE_PASS = 11;
        public static int UR_OPTIONS = 12;
        public static int UR_PROJ_EDIT_OTHER = 13;
        public static int UR_PROJ_ADD_OTHER = 14;
        public static int UR_SHOW_NAV_PANE = 15;
        public static int UR_PT_NEW = 16;
        public static int UR_PT_EDIT = 17;
        public static int UR_PT_DEL = 18;
        public static int UR_VIEW_TO = 19;
        public static int UR_PT_NONE = 20;
        public static int UR_CL_NONE = 21;
        public static int UR_AC_NONE = 22;
        public static int UR_PR_EDIT = 23;
        public static int UR_PC_VIEW = 24;
        public static int UR_ONE_CLIENT = 25;
        public static int UR_PT_CMPT = 26;
        public static int UR_TS_APPR = 27;
        public static int UR_VIEW_RPT = 28;
        public static int UR_USR_ASSIGN = 29;
        public static int UR_PROJ_EDIT_MGR = 30;
        public static int UR_NOTES_NOT_REQ = 31;
        public static int UR_ENABLE_BILLABLE = 32;
        public static int UR_ENABLE_BILLED = 33;
        public static int UR_BYPASS_LOCKS = 34;
        public static int UR_CHANGE_PAYTYPE = 35;
        public static int UR_OTHER_USERS = 36;
        public static int UR_ENTER_FUTURE = 37;
        public static int UR_ENTER_PAST = 38;
        public static int UR_IMPORTEXPORT = 39;

        // global settings
        public static int UE_NONE = 0;
        public static int UE_NOT_SUBMITED = 1;
        public static int UE_BELOW_40HOURS = 2;
        public static int UE_BELOW_35HOURS = 3;
        public static int UE_BELOW_30HOURS = 4;
        public static int UE_BELOW_25HOURS = 5;
        public static int UE_BELOW_20HOURS = 6;
        public static int UE_ASSIGN_PROJECT = 7;
        public static int UE_ASSIGN_TASK = 8;
        public static int UE_TIME_OFF_REQ = 9;
        public static int UE_TASKS_NEXTWEEK = 10;
        public static int UE_TASKS_TOMORROW = 11;
        public static int UE_TASKS_LASTWEEK = 12;
        public static int UE_TASKS_YESTERDAY = 13;
        public static int UE_TIME_OFF_MOD = 14;
        public static int UE_SUBMIT_TIMESHEET = 15;
        public static int UE_TASK_PERC_WARN = 16;
        public static int UE_REJECT_TIMESHEET = 17;
        public static int UE_NO_TS_SUBMIT = 18;
        public static int UE_NO_TO_REQUEST = 19;
        public static int UE_BELOW_37HOURS = 20;
        public static int UE_ABOVE_40HOURS = 21;
        public static int UE_ABOVE_45HOURS = 22;
        public static int UE_ABOVE_50HOURS = 23;
        public static int UE_YESTERDAY_BELOW = 24;
        public static int UE_TASK_COMPLETED = 25;

        // file configuration flags
        public static string UF_IN_FILTERUSER = "INU";
        public static string UF_IN_FILTERTASK = "INT";
        public static string UF_AUDIT_TRAILS = "ADT";
        public static string UF_SUBMIT_LOCK = "SLK";
        public static string UF_CLEAR_COOKIES = "CLC";
        public static string UF_HIDE_PT_BYDATE = "PTD";
        public static string UF_SAVE_TL_HISTORY = "TLH";
        private const string sEncrypt1 = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$%^&*()_+=~`<>?/:;'{}[]|.,0123456789";//alternate character set
        private const string sEncrypt2 = "[eJs>x0EA|b8pg{9Wk5naGQ1oyLurw!@#$TR%c624lF7^&*3(Bz)_KZ+t=SXifv~`<I?/H:OmdYq;'}CU].M,DjhNPV";//original character set

        public static bool IsValidDate(string sDate)
        {
            if (sDate == null || sDate.Length == 0)
                return false;
            else
            {
                try
                {
                    // Parses with the current culture. Dates before 1970 are treated as invalid,
                    // so they fall back in StringToDateTime.
                    if (Convert.ToDateTime(sDate).Year < 1970)
                        return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        public static bool StringToDouble(string sValue, ref double dValue, string lpDec, string lpThou)
        {
            try
            {
                sValue = sValue.Replace("&#163;", "");
                // Letters, currency and most symbols are stripped from both ends. Digits, '.', ','
                // and '-' are not in TRIMCHARS, so "$1,234.50" becomes "1,234.50".
                sValue = sValue.Trim(TRIMCHARS.ToCharArray());
                sValue = sValue.TrimEnd(TRIMCHARS.ToCharArray());
                if (sValue.Length > 0)
                {
                    // A fresh NumberFormatInfo defaults to '.' for decimals and ',' for groups.
                    // Only non-empty separators passed in override those defaults, so parsing here
                    // never depends on the current culture.
                    NumberFormatInfo ni = new NumberFormatInfo();
                    if (lpDec != null && lpDec.Length > 0)
                        ni.NumberDecimalSeparator = lpDec;
                    if (lpThou != null && lpThou.Length > 0)
                        ni.NumberGroupSeparator = lpThou;
                    // dValue is written only on success. When the text is empty after trimming or
                    // fails to parse, the method returns false and leaves the caller's value
                    // unchanged.
                    dValue = Convert.ToDouble(sValue, ni);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
        public static double StringToDouble(string sValue)
        {
            double dValue = 0;
            try
            {
                // The HTML pound entity is removed before trimming. If it were trimmed first, only
                // "&#" would go and its digits "163;" would stay in the number.
                sValue = sValue.Replace("&#163;", "");
                sValue = sValue.Trim(TRIMCHARS.ToCharArray());
                sValue = sValue.TrimEnd(TRIMCHARS.ToCharArray());
                // Parses with the current culture. Empty, null, unparseable or overflowing input
                // all yield 0.
                if (sValue.Length > 0)
                    dValue = Convert.ToDouble(sValue);
            }
            catch (Exception)
            {
            }
            return dValue;
        }

        public static int StringToLong(string sValue)
        {
            if (sValue == null || sValue.Length == 0)
                return 0;
            int nValue = 0;
            try
            {
                // Trailing dots are removed both before and after trimming, so "12." parses as 12.
                // A real fraction such as "12.5" fails Convert.ToInt32 and yields 0, as does a
                // value outside int range.
                sValue = sValue.TrimEnd(new char[] { '.' });
                sValue = sValue.Replace("&#163;", "");
                sValue = sValue.Trim(TRIMCHARS.ToCharArray());
                sValue = sValue.TrimEnd(TRIMCHARS.ToCharArray());
                sValue = sValue.TrimEnd(new char[] { '.' });
                if (sValue.Length > 0)
                    nValue = Convert.ToInt32(sValue);
            }
            catch (Exception)
            {
            }
            return nValue;
        }
        /// <summary>
        /// "1", "true" and "yes" are accepted in any case, as is any positive number. "no",
        /// "false", negatives and text with no digits all come out false.
        /// </summary>
        public static bool StringToBool(string sValue)
        {
            if (sValue == null || sValue.Length == 0)
                return false;
            else if (sValue == "1")
                return true;
            else if (sValue.ToLower() == "true")
                return true;
            else if (sValue.ToLower() == "yes")
                return true;
            else if (StringToDouble(sValue) > 0)
                return true;
            return false;
        }
        /// <summary>
        /// Falls back to the current time for empty, unparseable or pre-1970 input. Callers cannot
        /// tell a fallback from a real value.
        /// </summary>
        public static DateTime StringToDateTime(string sValue)
        {
            if (sValue == null || sValue.Length == 0)
                return DateTime.Now;
            else if (IsValidDate(sValue))
                return Convert.ToDateTime(sValue);
            return DateTime.Now;
        }

        public static int StringInArray(ArrayList List, string sValue)
        {
            if (List == null)
                return -1;
            int r = List.Count;
            for (int i = 0; i < r; i++)
            {
                // Matches case-insensitively and returns the first index. Elements must be strings
                // or null, because any other type throws on the cast.
                if (String.Compare((string)List[i], sValue, true) == 0)
                    return i;
            }
            return -1;
        }
        public static string ArrayToString(ArrayList List, string sSep)
        {
            string sValues = "";
            int r = List.Count;
            for (int i = 0; i < r; i++)
            {
                // The separator is added only after non-empty text, so leading empty elements
                // vanish: ["", "a"] gives "a", while ["a", "", "b"] gives "a,,b".
                if (sValues.Length > 0)
                    sValues += sSep;
                sValues += List[i]?.ToString();
            }
            return sValues;
        }
        public static ArrayList StringToArray(string sValues, char nSep)
        {
            string[] sList = sValues == null ? new string[0] : sValues.Split(new char[] { nSep });
            ArrayList List = new ArrayList();
            // Null or empty input gives an empty list, not the single empty element that Split
            // would return.
            if (sValues != null && sValues.Length > 0)
                List.AddRange(sList);
            return List;
        }

        /// <summary>
        /// Reads from HKEY_CURRENT_USER under REG_BASE. It returns null when the key or value is
        /// missing or the read fails.
        /// </summary>
        public static string GetRegKey(string sKeyName, string sValueName)
        {
            Microsoft.Win32.RegistryKey rkh = Microsoft.Win32.Registry.CurrentUser;
            sKeyName = REG_BASE + sKeyName;
            Microsoft.Win32.RegistryKey rk = rkh.OpenSubKey(sKeyName);
            if (rk == null)
            {
                return null;
            }
            try
            {
                // The value name is upper-cased on read. Registry value names are
                // case-insensitive, so this still finds values that SetRegKey wrote under the
                // caller's casing. A non-string value fails the cast and returns null.
                return (string)rk.GetValue(sValueName.ToUpper());
            }
            catch (Exception ex)
            {
                string v = ex.Message;
            }
            return null;
        }
        public static bool GetRegKeyAsBool(string sKeyName, string sValueName)
        {
            string sValue = GetRegKey(sKeyName, sValueName);
            if (sValue != null && sValue.Length > 0)
                return StringToBool(sValue);
            return false;
        }
        public static bool SetRegKey(string sKeyName, string sValueName, string sValue)
        {
            try
            {
                Microsoft.Win32.RegistryKey rkh = Microsoft.Win32.Registry.CurrentUser;
                sKeyName = REG_BASE + sKeyName;
                // CreateSubKey opens the key if it already exists, so the first write creates the
                // path and later writes overwrite the value.
                Microsoft.Win32.RegistryKey rk = rkh.CreateSubKey(sKeyName);
                rk.SetValue(sValueName, sValue);
                return true;
            }
            catch (Exception ex)
            {
                string v = ex.Message;
            }
            return false;
        }
        /// <summary>
        /// Removes the one value sValueName from the sub-key. It returns true when the key or value
        /// was already absent.
        /// </summary>
        public static bool DeleteRegKey(string sKeyName, string sValueName)
        {
            try
            {
                Microsoft.Win32.RegistryKey rkh = Microsoft.Win32.Registry.CurrentUser;
                sKeyName = REG_BASE + sKeyName;
                Microsoft.Win32.RegistryKey rk = rkh.OpenSubKey(sKeyName, true);
                if (rk != null)
                    rk.DeleteValue(sValueName, false);
                return true;
            }
            catch (Exception ex)
            {
                string v = ex.Message;
            }
            return false;
        }

        public static long max(long a, long b)
        {
            // On a tie, or when either value is NaN, b is returned.
            if (a > b)
                return a;
            return b;
        }
        public static double max(double a, double b)
        {
            if (a > b)
                return a;
            return b;
        }
        public static long min(long a, long b)
        {
            if (a > b)
                return b;
            return a;
        }

        public static double min(double a, double b)
        {
            // On a tie, or when either value is NaN, a is returned.
            if (a > b)
                return b;
            return a;
        }
        /// <summary>
        /// Decodes a stored value whose last character selects the scheme: 'a' reverses a
        /// per-character nibble swap, 'b' reverses a table substitution, and anything else returns
        /// the input unchanged. The return value is the scheme number, or -2 when the input is too
        /// short. sText must not be null.
        /// </summary>
        public static int DecryptText(ref string sText, ref string sDecrypt)
        {
            int n;
            int nLength = sText.Length;
            // A one-character string has no payload after the marker. sDecrypt is left untouched
            // here.
            if (nLength < 2)
                return -2; //too short to be encrypted
            // The marker is the last character minus 'a', so 'a' gives 0 and 'b' gives 1. Any
            // other marker falls to the default case and is returned as is, so 'c' gives 2 and
            // characters below 'a' give negative numbers. A string ending in '_' also returns -2,
            // the same value as the too-short case.
            n = sText[nLength - 1] - 97;
            // The marker is dropped, so the decoded text is one character shorter than sText.
            sDecrypt = sText.Substring(0, nLength - 1);

            switch (n)
            {
                case 0://shift the whole string by 8bits/1byte +1
                    nLength = sDecrypt.Length;
                    for (int x = 0; x < nLength; x++)
                    {
                        int q = sDecrypt[x];
                        // A fixed set of code points is first folded to single-byte values before
                        // the swap. The other listed ones are left as they are.
                        switch (q)
                        {
                            case 0x2020: q = 0x86; break;
                            case 0x2013: q = 0x96; break;
                            case 0x2021: q = 0x87; break;
                            case 0x2014: q = 0x97; break;
                            case 0x201E: q = 0x84; break;
                            case 0x201D: q = 0x94; break;
                            case 0x2026: q = 0x85; break;
                            case 0x2022: q = 0x95; break;
                            case 0x0192: q = 0x83; break;
                            case 0x2019: q = 0x92; break;
                            case 0x201A: q = 0x82; break;
                            case 0x201C: q = 0x93; break;
                            case 0x2015: break;
                            case 0x2016: break;
                            case 0x2017: break;
                            case 0x2018: break;
                            case 0x201B: break;
                            case 0x201F: break;
                            case 0x2023: break;
                            case 0x2024: break;
                            case 0x2025: break;
                        }
                        // Swaps the two low nibbles and then adds 1. For example 0x34 becomes 0x43
                        // and then 0x44. Bits above the low byte are discarded, so the result is
                        // always in 0x01..0x100.
                        q = ((q & 0xF0) >> 4) + ((q & 0x0F) << 4);
                        q++;
                        char cr = Convert.ToChar(q);
                        string s = cr.ToString();
                        // The Insert and Remove pair replaces the character at x in place, so the
                        // string length and later indexes stay unchanged within the loop.
                        sDecrypt = sDecrypt.Insert(x, s);
                        sDecrypt = sDecrypt.Remove(x + 1, 1);
                    }
                    break;

                case 1://original algorithm
                    nLength = sDecrypt.Length;
                    for (int x = 0; x < nLength; x++)
                    {
                        char c = sDecrypt[x];
                        // Each character is looked up by position in the second table and replaced
                        // by the character at the same position in the first. Characters not in
                        // the table pass through unchanged.
                        int r = sEncrypt2.IndexOf(c.ToString());
                        if (r >= 0)
                            c = sEncrypt1[r];
                        string s = c.ToString();
                        sDecrypt = sDecrypt.Insert(x, s);
                        sDecrypt = sDecrypt.Remove(x + 1, 1);
                    }
                    break;

                // Unknown schemes return the whole input, marker included, and not the
                // marker-stripped text.
                default://return the original
                    sDecrypt = sText;
                    break;
            }
            return n;
        }

        public static string GetMonthYearString(DateTime t)
        {
            // Month is zero-padded, for example "05-2024".
            return t.Month.ToString("00") + "-" + t.Year.ToString();
        }
        public static string GetQuarterString(DateTime t)
        {
            string s;
            int q = 1;
            int m = t.Month;
            if (m >= 1 && m <= 3)
                q = 1;
            if (m >= 4 && m <= 6)
                q = 2;
            if (m >= 7 && m <= 9)
                q = 3;
            if (m >= 10 && m <= 12)
                q = 4;
            int y = t.Year;
            // Gives a two-digit year without padding: May 2024 gives "Q2 24", and 2007 gives "Q3
            // 7" for July. Years from 2100 on keep three digits.
            y -= y >= 2000 ? 2000 : 1900;
            s = "Q" + q.ToString() + " " + y.ToString();
            return s;
        }

        public static System.Drawing.Color SwapRedAndBlue(System.Drawing.Color cr)
        {
            // Swaps the R and B channels to convert between RGB and BGR order. Alpha is not
            // carried over, so the result is always opaque.
            return System.Drawing.Color.FromArgb(cr.B, cr.G, cr.R);
        }
    }
}
