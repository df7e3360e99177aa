/*
 * Holds one session's shared state: database connection settings, the logged-in user, global
 * recordsets, caches keyed by string ids, subscription status, branding strings and diagnostics.
 * Objects such as GanttScale keep a reference to it rather than their own copies. The copy
 * constructor carries over only the connection settings, the history source, the user login and
 * the customer id, so every other cache and recordset in a copy starts fresh.
 * GetCriticalPathCalculator and InvalidateCriticalPath manage a per-project cache, and
 * CollectDiagnosticsText builds a timestamped trace when bCollectDiagnosticsText is on.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace cysafen
{
    // ---------------
    public class GlobalVars
    {
        public GlobalVars()
        {
        }

        // copy ctor
        public GlobalVars(GlobalVars Src)
        {
            // Only the fields assigned here are copied. Dictionaries, global recordsets,
            // subscription flags, sSetPassword and the diagnostics state all start at their
            // initializers in the new object.
            this.sSQLConnectWindowsAuth = Src.sSQLConnectWindowsAuth;
            this.sSQLConnectUsernameAuth = Src.sSQLConnectUsernameAuth;
            this.sSQLConnect = Src.sSQLConnect;
            this.sSQLConnectServer = Src.sSQLConnectServer;
            this.sSQLConnectDatabase = Src.sSQLConnectDatabase;
            this.sSQLConnectUsername = Src.sSQLConnectUsername;
            this.sSQLConnectPassword = Src.sSQLConnectPassword;
            this.sSQLConnectError = Src.sSQLConnectError;
            this.bSQLConnectWindowsAuth = Src.bSQLConnectWindowsAuth;
            this.bMsAccess = Src.bMsAccess;
            this.sFileDsnPathname = Src.sFileDsnPathname;
            this.sHistorySource = Src.sHistorySource;
            this.UserLogin = Src.UserLogin;
            this.sCustomerId = Src.sCustomerId;
        }

        // -------
        // stuff for opening db connection
        public string sSQLConnectWindowsAuth = "Provider=SQLOLEDB;Data Source=@SERVER;Initial Catalog=@DATABASE;Integrated Security=SSPI;";
        /// <summary>
        /// Both connection templates contain @-prefixed placeholder tokens rather than literal
        /// values.
        /// </summary>
        public string sSQLConnectUsernameAuth = "Provider=SQLOLEDB;Data Source=@SERVER;Initial Catalog=@DATABASE;User ID=@UID;Pwd=@PASSWORD;";
        public string sSQLConnect = "";
        public string sSQLConnectServer = "";
        public string sSQLConnectDatabase = "";
        public string sSQLConnectUsername = "";
        public string sSQLConnectPassword = "";
        public string sSQLConnectError = "";
        public bool bSQLConnectWindowsAuth = true;
        //                  ^^^^
        // (SQLOLEDB using SSPI for the currently logged in NT username)

        public bool bMsAccess = false;

        public string sFileDsnPathname = "";

        public UserLogin UserLogin;
        /// <summary>
        /// Skipped by serializers that honor IgnoreDataMember.
        /// </summary>
        [IgnoreDataMember]
        public Dictionary<string, BaseDataSet> RecordSetDictionary = new Dictionary<string, BaseDataSet>();
        public Dictionary<string, CustomFieldValuesCacheEntry> GlobalCustomFieldValuesCache = new Dictionary<string, CustomFieldValuesCacheEntry>();
        public Dictionary<string, OvertimeWeekCacheEntry> OvertimeWeekCache = new Dictionary<string, OvertimeWeekCacheEntry>();

        public string sHistorySource = "";

        public Dictionary<string, string> UserParentDictionary = new Dictionary<string, string>();

        public List<string> PermissionToViewDataUserIds = new List<string>();

        public string sSetPassword = "";

        // ---
        public Dictionary<Type, DateTime> RecordTypeChangesDictionary = new Dictionary<Type, DateTime>();

        // -----
        // stuff for subscription enforcement
        public string sSubscriptionServerConnectionError = "";
        public string sSubscriptionCodeVerifiedAtServer = "";
        public string sSubscriptionCodeStatus = "Verifying...";
        public string sSubscriptionCodeReason = "";
        public string sSubscriptionVerificationResults = "";

        public string sSubscriptionCodeWithDashesUrl = "";
        public CustomerLicenseVars CustomerLicenseVars = new CustomerLicenseVars();

        // -----
        // Mileage
        public double DefaultMileageRate = 0.725;

        // -----
        // Schedules
        public Dictionary<string, ScheduleSet> UserScheduleSetDictionary = new Dictionary<string, ScheduleSet>();

        // -----
        // web
        public string sCustomerId = "";

        // -----
        // barcodes
        public Dictionary<string, DateTime> BarcodeRuleScansDictionary = new Dictionary<string, DateTime>();

        // ---------
        // option
        public bool bCanLoggedInUserEditTimelogs = true;
        public bool bCanLoggedInUserEditTimelogDates = true;

        // app
        public string sAppName = "FenmeNex";
        public string sCompanyName = "Renvotix, Inc.";

        public string sVarinfoLogoImageDataUri = "";
        public string sVarinfoLogoImage32DataUri = "";
        public string sVarinfoBrandCssVars = "";
        public string sVarinfoBrandUrls = "";

        public string sDiagnosticsText { get; set; } = "";
        /// <summary>
        /// Initialised at construction, so the first diagnostics line measures its gap from when
        /// this object was created.
        /// </summary>
        public DateTime LastDiagnosticsTime { get; set; } = DateTime.Now;

        // -------
        // CRITICAL PATH -- per-project analysis cache
        public Dictionary<string, CriticalPathCalculator> CriticalPathByProjectId = new Dictionary<string, CriticalPathCalculator>();

        /// <summary>
        /// Creates a calculator on the first request for a project id and returns that same cached
        /// instance afterwards. A null id throws from the Dictionary lookup.
        /// </summary>
        public CriticalPathCalculator GetCriticalPathCalculator(string projectId)
        {
            if (!this.CriticalPathByProjectId.ContainsKey(projectId))
            {
                this.CriticalPathByProjectId[projectId] = new CriticalPathCalculator(this, projectId);
            }
            return this.CriticalPathByProjectId[projectId];
        }

        /// <summary>
        /// Marks an existing calculator stale without removing it. Empty or unknown ids are
        /// ignored, and no calculator is created.
        /// </summary>
        public void InvalidateCriticalPath(string projectId)
        {
            if (!string.IsNullOrEmpty(projectId) && this.CriticalPathByProjectId.ContainsKey(projectId))
            {
                this.CriticalPathByProjectId[projectId].Invalidate();
            }
        }

        // -------
        public void CollectDiagnosticsText(string sText, bool bNewLineBefore = false)
        {
            // When collection is off, the method returns before LastDiagnosticsTime is updated, so
            // the first line after switching it on reports the whole gap since the last logged
            // line.
            if (this.bCollectDiagnosticsText == false)
                return;

            // Calculate ms since last line
            TimeSpan ts = DateTime.Now - this.LastDiagnosticsTime;
            // The gap is rounded to whole milliseconds.
            string strLinePrefixTime = ts.TotalMilliseconds.ToString("F0");
            this.LastDiagnosticsTime = DateTime.Now;

            // A line break goes only between lines, never before the first one.
            if (!string.IsNullOrEmpty(this.sDiagnosticsText))
            {
                this.sDiagnosticsText += "\r\n";
            }

            if (bNewLineBefore)
            {
                this.sDiagnosticsText += "\r\n";
            }

            // Add time and the ms difference
            this.sDiagnosticsText += DateTime.Now.ToString("hh:mm:ss:ffffff");
            // The timestamp uses a 12-hour clock with microseconds, so a line logged 250 ms after
            // the previous one reads as time, then "(250)", then ": " and the text.
            this.sDiagnosticsText += " (" + strLinePrefixTime + ") ";
            this.sDiagnosticsText += ": ";
            this.sDiagnosticsText += sText;
        }

        public int nZapierTraceLevel = 0;
        public int nWebhooksTraceLevel = 0;
        public int nODataTraceLevel = 0;

        public bool bCollectDiagnosticsText = false;

        // -------
        public UserSet GlobalUserSet;
        public UserSet GlobalThisUser;
        public ClientSet GlobalClientSet;
        public ProjectSet GlobalProjectSet;
        public SubprojectSet GlobalSubprojectSet;
        public CategorySet GlobalCategorySet;
        public InventorySet GlobalInventorySet;

        public ColumnSet GlobalColumnSet;

        public TimeOffReasonSet GlobalTimeOffReasonSet;
        public TimeOffPolicySet GlobalTimeOffPolicySet;

        public PortfolioSet GlobalPortfolioSet;
        public VehicleSet GlobalVehicleSet;

        public ExpenseAccountSet GlobalExpenseAccountSet;
        public ExpenseTypeSet GlobalExpenseTypeSet;
        public ExpenseTripSet GlobalExpenseTripSet;

        public AssemblyLineSet GlobalAssemblyLineSet;

        public RoleSet GlobalRoleSet;
        public LicenseSet GlobalLicenseSet;

        public ScriptSet GlobalScriptSet;
        public ReportSet GlobalReportSet;

        public BarcodeReqSet GlobalBarcodeReqSet;
        public BarcodeRuleSet GlobalBarcodeRuleSet;

        public ToolControlSet GlobalToolControlSet;
        public EmailAccountsSet GlobalEmailAccountsSet;

        public OvertimeSet GlobalOvertimeSet;
        public PayPeriodSet GlobalPayPeriodSet;
        public RoundingSet GlobalRoundingSet;

        public MeetingSet GlobalMeetingSet;

        public ScheduledReportSet GlobalReportScheduleSet;

        public MilestoneSet GlobalMilestoneSet;

        public AiProviderSet GlobalAiProviderSet;
        public AiModelSet GlobalAiModelSet;

        // Separate global recordset used by the AssignProjectUsers dialog.
        // Kept distinct from GlobalProjectSet so that opening this dialog cannot
        // corrupt the user's saved project filter, grouping, or column layout.
        public ProjectSet GlobalProjectSetForUser;
        public string GlobalProjectSetForUserId;

        // Separate global recordset used by the AssignObjectUsers dialog.
        public OrgObjectSet GlobalObjectAssignmentsSet;

        // ---------------
        public List<string> GlobalObjectAssignmentsUserIds;

        // ---------------
        public List<string> GlobalObjectAssignmentsGroupAndUserIds;

        // ---------------
        // web
        public bool bWebInterface;
        /// <summary>
        /// Unlike most dictionaries here, this one starts null and has to be created before use.
        /// </summary>
        public Dictionary<string, string> ImportGroupSegmentCache;

        // --
        // subscription
        public bool bSubscriptionVerifiedAtServer = false;
        public bool bSubscriptionVerifyFailedAtServer = false;
        public bool adban = false;                     // sent with the login reply; nothing here sets or reads it
        public bool bSubscriptionConnectedToServer = false;
        public int nSubscriptionUserCountVerifiedAtServer = 0;

        /// <summary>
        /// Null until some caller assigns a table.
        /// </summary>
        public System.Data.DataTable AllProjectTasksTable = null;
    }

}
