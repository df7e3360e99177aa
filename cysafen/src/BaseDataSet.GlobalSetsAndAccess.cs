    /*
     * Gives every data set process-wide lookups and access checks, built on the shared GlobalVars
     * object. Getter methods load read-only record sets into GlobalVars fields the first time they
     * are asked for, then hand back that cached copy. A change log in
     * GlobalVars.RecordTypeChangesDictionary stamps record types when they change, and
     * CheckClearChangedGlobalCaches uses it to drop caches built before the latest change. Other
     * methods decide whether the login user may open recordset properties or see other users'
     * data, turn ids into display names, build TreeListItem choice lists for filters, and join
     * select, from, where and order-by text into the query a recordset runs.
     */
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;
    using System.Data.SqlClient;
    using System.Data.OleDb;
    using System.Threading;

    namespace cysafen
    {
        public partial class BaseDataSet : DataSet
        {
            /// <summary>
            /// Returns the shared ExpenseTripSet. It loads one only when GlobalVars holds none or
            /// bForceReload is true. The new set is flagged read-only, ordered by [Name] and fully
            /// queried in a local variable before it is stored, so the GlobalVars field is only
            /// given a loaded set. Later calls return that same instance until the field is cleared
            /// or a reload is forced. The non-short-circuit | evaluates both operands, which has no
            /// side effect here.
            /// </summary>
            public ExpenseTripSet GetGlobalExpenseTripSet(bool bForceReload = false)
            {
                if (GlobalVars.GlobalExpenseTripSet == null | bForceReload)
                {
                    ExpenseTripSet safe_set = new ExpenseTripSet(GlobalVars);
                    // The instance is shared with every caller through GlobalVars, so it is
                    // flagged read-only before it is queried.
                    safe_set.bReadOnly = true;
                    safe_set.sDbOrderBy = "[Name]";
                    safe_set.QueryAll();

                    GlobalVars.GlobalExpenseTripSet = safe_set;
                }
                return GlobalVars.GlobalExpenseTripSet;
            }
            /// <summary>
            /// Same lazy pattern as GetGlobalExpenseTripSet, for assembly lines ordered by [Name].
            /// CheckClearChangedGlobalCaches nulls this cache when an AssemblyLineSet change is
            /// stamped after the cache's CreatedAtDateTime, so the next call here queries again.
            /// </summary>
            public AssemblyLineSet GetGlobalAssemblyLineSet(bool bForceReload = false)
            {
                if (GlobalVars.GlobalAssemblyLineSet == null | bForceReload)
                {
                    AssemblyLineSet safe_set = new AssemblyLineSet(GlobalVars);
                    safe_set.bReadOnly = true;
                    safe_set.sDbOrderBy = "[Name]";
                    safe_set.QueryAll();

                    GlobalVars.GlobalAssemblyLineSet = safe_set;
                }
                return GlobalVars.GlobalAssemblyLineSet;
            }
            /// <summary>
            /// Same lazy pattern for roles ordered by [Name]. Like the assembly-line cache, it is
            /// among the caches CheckClearChangedGlobalCaches can null after a RoleSet change.
            /// </summary>
            public RoleSet GetGlobalRoleSet(bool bForceReload = false)
            {
                if (GlobalVars.GlobalRoleSet == null | bForceReload)
                {
                    RoleSet safe_set = new RoleSet(GlobalVars);
                    safe_set.bReadOnly = true;
                    safe_set.sDbOrderBy = "[Name]";
                    safe_set.QueryAll();

                    GlobalVars.GlobalRoleSet = safe_set;
                }
                return GlobalVars.GlobalRoleSet;
            }
            /// <summary>
            /// Same pattern, but no sDbOrderBy is set, so row order is left to the set's own
            /// default. CheckClearChangedGlobalCaches does not look at this cache, so pass
            /// bForceReload to refresh it.
            /// </summary>
            public LicenseSet GetGlobalLicenseSet(bool bForceReload = false)
            {
                if (GlobalVars.GlobalLicenseSet == null | bForceReload)
                {
                    LicenseSet safe_set = new LicenseSet(GlobalVars);
                    safe_set.bReadOnly = true;
                    safe_set.QueryAll();

                    GlobalVars.GlobalLicenseSet = safe_set;
                }
                return GlobalVars.GlobalLicenseSet;
            }
            /// <summary>
            /// Same pattern as GetGlobalLicenseSet. No change-log check covers scripts, so only a
            /// forced reload replaces a loaded copy here.
            /// </summary>
            public ScriptSet GetGlobalScriptSet(bool bForceReload = false)
            {
                if (GlobalVars.GlobalScriptSet == null | bForceReload)
                {
                    ScriptSet safe_set = new ScriptSet(GlobalVars);
                    safe_set.bReadOnly = true;
                    safe_set.QueryAll();

                    GlobalVars.GlobalScriptSet = safe_set;
                }
                return GlobalVars.GlobalScriptSet;
            }
            /// <summary>
            /// Same unordered, read-only pattern for reports. Callers share one instance, so rows
            /// read from it reflect the moment it was queried.
            /// </summary>
            public ReportSet GetGlobalReportSet(bool bForceReload = false)
            {
                if (GlobalVars.GlobalReportSet == null | bForceReload)
                {
                    ReportSet safe_set = new ReportSet(GlobalVars);
                    safe_set.bReadOnly = true;
                    safe_set.QueryAll();

                    GlobalVars.GlobalReportSet = safe_set;
                }
                return GlobalVars.GlobalReportSet;
            }
            /// <summary>
            /// Same pattern for barcode requirements. A forced reload builds a new instance, and
            /// callers holding the old reference keep the old rows.
            /// </summary>
            public BarcodeReqSet GetGlobalBarcodeReqSet(bool bForceReload = false)
            {
                if (GlobalVars.GlobalBarcodeReqSet == null | bForceReload)
                {
                    BarcodeReqSet safe_set = new BarcodeReqSet(GlobalVars);
                    safe_set.bReadOnly = true;
                    safe_set.QueryAll();

                    GlobalVars.GlobalBarcodeReqSet = safe_set;
                }
                return GlobalVars.GlobalBarcodeReqSet;
            }
            /// <summary>
            /// Same pattern for barcode rules, cached in its own GlobalVars field apart from the
            /// requirement set above.
            /// </summary>
            public BarcodeRuleSet GetGlobalBarcodeRuleSet(bool bForceReload = false)
            {
                if (GlobalVars.GlobalBarcodeRuleSet == null | bForceReload)
                {
                    BarcodeRuleSet safe_set = new BarcodeRuleSet(GlobalVars);
                    safe_set.bReadOnly = true;
                    safe_set.QueryAll();

                    GlobalVars.GlobalBarcodeRuleSet = safe_set;
                }
                return GlobalVars.GlobalBarcodeRuleSet;
            }
            /// <summary>
            /// Same lazy, read-only, unordered pattern for overtime records.
            /// </summary>
            public OvertimeSet GetGlobalOvertimeSet(bool bForceReload = false)
            {
                if (GlobalVars.GlobalOvertimeSet == null | bForceReload)
                {
                    OvertimeSet safe_set = new OvertimeSet(GlobalVars);
                    safe_set.bReadOnly = true;
                    safe_set.QueryAll();

                    GlobalVars.GlobalOvertimeSet = safe_set;
                }
                return GlobalVars.GlobalOvertimeSet;
            }
            /// <summary>
            /// Same pattern for pay periods. Nothing in this file invalidates it, so a changed pay
            /// period shows only after bForceReload.
            /// </summary>
            public PayPeriodSet GetGlobalPayPeriodSet(bool bForceReload = false)
            {
                if (GlobalVars.GlobalPayPeriodSet == null | bForceReload)
                {
                    PayPeriodSet safe_set = new PayPeriodSet(GlobalVars);
                    safe_set.bReadOnly = true;
                    safe_set.QueryAll();

                    GlobalVars.GlobalPayPeriodSet = safe_set;
                }
                return GlobalVars.GlobalPayPeriodSet;
            }
            /// <summary>
            /// Same pattern for rounding records.
            /// </summary>
            public RoundingSet GetGlobalRoundingSet(bool bForceReload = false)
            {
                if (GlobalVars.GlobalRoundingSet == null | bForceReload)
                {
                    RoundingSet safe_set = new RoundingSet(GlobalVars);
                    safe_set.bReadOnly = true;
                    safe_set.QueryAll();

                    GlobalVars.GlobalRoundingSet = safe_set;
                }
                return GlobalVars.GlobalRoundingSet;
            }
            /// <summary>
            /// Same pattern for meetings.
            /// </summary>
            public MeetingSet GetGlobalMeetingSet(bool bForceReload = false)
            {
                if (GlobalVars.GlobalMeetingSet == null | bForceReload)
                {
                    MeetingSet safe_set = new MeetingSet(GlobalVars);
                    safe_set.bReadOnly = true;
                    safe_set.QueryAll();

                    GlobalVars.GlobalMeetingSet = safe_set;
                }
                return GlobalVars.GlobalMeetingSet;
            }
            /// <summary>
            /// Same pattern for tool control records.
            /// </summary>
            public ToolControlSet GetGlobalToolControlSet(bool bForceReload = false)
            {
                if (GlobalVars.GlobalToolControlSet == null | bForceReload)
                {
                    ToolControlSet safe_set = new ToolControlSet(GlobalVars);
                    safe_set.bReadOnly = true;
                    safe_set.QueryAll();

                    GlobalVars.GlobalToolControlSet = safe_set;
                }
                return GlobalVars.GlobalToolControlSet;
            }
            /// <summary>
            /// The method and its GlobalVars field are named GlobalReportScheduleSet, while the
            /// cached type is ScheduledReportSet. Otherwise it follows the same lazy, read-only
            /// pattern.
            /// </summary>
            public ScheduledReportSet GetGlobalReportScheduleSet(bool bForceReload = false)
            {
                if (GlobalVars.GlobalReportScheduleSet == null | bForceReload)
                {
                    ScheduledReportSet safe_set = new ScheduledReportSet(GlobalVars);
                    safe_set.bReadOnly = true;
                    safe_set.QueryAll();

                    GlobalVars.GlobalReportScheduleSet = safe_set;
                }
                return GlobalVars.GlobalReportScheduleSet;
            }
            /// <summary>
            /// Same pattern for milestones.
            /// </summary>
            public MilestoneSet GetGlobalMilestoneSet(bool bForceReload = false)
            {
                if (GlobalVars.GlobalMilestoneSet == null | bForceReload)
                {
                    MilestoneSet safe_set = new MilestoneSet(GlobalVars);
                    safe_set.bReadOnly = true;
                    safe_set.QueryAll();

                    GlobalVars.GlobalMilestoneSet = safe_set;
                }
                return GlobalVars.GlobalMilestoneSet;
            }
            /// <summary>
            /// Same pattern for email accounts.
            /// </summary>
            public EmailAccountsSet GetGlobalEmailAccountsSet(bool bForceReload = false)
            {
                if (GlobalVars.GlobalEmailAccountsSet == null | bForceReload)
                {
                    EmailAccountsSet safe_set = new EmailAccountsSet(GlobalVars);
                    safe_set.bReadOnly = true;
                    safe_set.QueryAll();

                    GlobalVars.GlobalEmailAccountsSet = safe_set;
                }
                return GlobalVars.GlobalEmailAccountsSet;
            }

            /// <summary>
            /// Uses the short-circuit ||, unlike the getters above, so bForceReload is read only
            /// when a set is already cached. The result is the same. Providers are ordered by
            /// [Name].
            /// </summary>
            public AiProviderSet GetGlobalAiProviderSet(bool bForceReload = false)
            {
                if (GlobalVars.GlobalAiProviderSet == null || bForceReload)
                {
                    AiProviderSet safe_set = new AiProviderSet(GlobalVars);
                    safe_set.bReadOnly = true;
                    safe_set.sDbOrderBy = "[Name]";
                    safe_set.QueryAll();

                    GlobalVars.GlobalAiProviderSet = safe_set;
                }
                return GlobalVars.GlobalAiProviderSet;
            }

            /// <summary>
            /// Same pattern for AI models, also ordered by [Name], in a cache separate from the
            /// provider set.
            /// </summary>
            public AiModelSet GetGlobalAiModelSet(bool bForceReload = false)
            {
                if (GlobalVars.GlobalAiModelSet == null || bForceReload)
                {
                    AiModelSet safe_set = new AiModelSet(GlobalVars);
                    safe_set.bReadOnly = true;
                    safe_set.sDbOrderBy = "[Name]";
                    safe_set.QueryAll();

                    GlobalVars.GlobalAiModelSet = safe_set;
                }
                return GlobalVars.GlobalAiModelSet;
            }

            /// <summary>
            /// Starts a new thread, which by default is a foreground thread, to rebuild this set's
            /// global cache. The caller does not wait for it and gets no result or error back. A
            /// foreground thread keeps the process alive until the reload ends.
            /// </summary>
            private void ReloadGlobalRecordsetInThread()
            {
                Thread run_in_thread = new Thread(RunInThreadReloadGlobalRecordset);
                run_in_thread.Start();
            }
            public void RunInThreadReloadGlobalRecordset()
            {
                try
                {
                    // https://docs.microsoft.com/en-us/dotnet/api/system.threading.thread.sleep
                    // "The operating system uses the sleep interval to enhance throughput 
                    // by allowing another thread to run. Therefore, the thread is guaranteed 
                    // not to resume execution before the time interval elapses, but not that 
                    // it resumes execution after the time interval elapses." 

                    Thread.Sleep(0);
                    // Runs on the worker thread. It passes this set's sDbTable, with true as the
                    // second argument, to GetGlobalRecordSet.
                    GetGlobalRecordSet(sDbTable, true);
                    Thread.Sleep(0);
                }
                catch (Exception ex)
                {
                    // The exception is caught and not rethrown. A failing reload therefore ends
                    // the thread quietly instead of bringing down the process, which an unhandled
                    // exception on a thread would do.
                    string mmm = ex.Message;
                }
            }
            /// <summary>
            /// Decides whether the login user may open the properties of the given recordset. Once
            /// the user's UserSet is found, a superuser passes. Otherwise a recordset with
            /// bUIActionPropertiesRequiresAdmin needs bAdmin, and a non-zero
            /// nUIActionPropertiesRequiresRight needs that right in the user's UserSet. A refusal
            /// returns false with the reason in sError.
            /// </summary>
            public bool UIActionAccessToRecordsetProperties(BaseDataSet Recordset, out string sError)
            {
                // This text stays in sError on the four early returns below, all of which return
                // true. It is reset to empty only after the user's UserSet has been found.
                sError = "Required objects are NULL or user is not logged in";
                if (Recordset == null)
                    return true;
                if (GlobalVars == null || GlobalVars.UserLogin == null)
                    return true;
                if (String.IsNullOrEmpty(GlobalVars.UserLogin.sUserId))
                    return true;

                UserSet userset = GetUserSet(GlobalVars.UserLogin.sUserId);
                if (userset == null)
                    return true;

                sError = "";
                if (GlobalVars.UserLogin.bSuperuser)
                    return true;

                // Example: a user without bAdmin, against a recordset that sets
                // bUIActionPropertiesRequiresAdmin, stops here before any right is checked.
                if (!GlobalVars.UserLogin.bAdmin && Recordset.bUIActionPropertiesRequiresAdmin)
                {
                    sError = "Admin access required. Check with your administrator.";
                    return false;
                }

                if (Recordset.nUIActionPropertiesRequiresRight != 0)
                {
                    // The right's display name is read through a fresh UserSet before the check,
                    // and it is used only in the error text.
                    string sName = new UserSet(GlobalVars).GetUserRightName(Recordset.nUIActionPropertiesRequiresRight);
                    if (!userset.HasRight(Recordset.nUIActionPropertiesRequiresRight))
                    {
                        sError = "Your user rights do not allow access. Check with your administrator. ("
                            + sName
                            + ")";
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Overload for callers that hold only a content type. The enum name is mapped to a
            /// record class, that class is built with GlobalVars and the recordset overload runs
            /// against it, and its result is returned. An unmapped content type returns true, and
            /// so does a class that is not a BaseDataSet. The date-range flags from the lookup are
            /// not used here.
            /// </summary>
            public bool UIActionAccessToRecordsetProperties(BaseDataSet.CONTENTTYPE ContentType, out string sError)
            {
                sError = "";

                bool bDateRange = false;
                bool bPriorTime = false;
                bool bFutureTime = false;
                bool bLast24H = false;
                Type type_of_record = GetRecordInfoFromContentType(ContentType.ToString(),
                    out bDateRange, out bPriorTime, out bFutureTime, out bLast24H);

                if (type_of_record == null)
                    return true;

                // Activator.CreateInstance needs a public constructor that accepts the GlobalVars
                // object. The as cast yields null, instead of throwing, for a type that is not a
                // BaseDataSet.
                BaseDataSet set_of_type_of_record = Activator.CreateInstance(type_of_record, new Object[] { GlobalVars }) as BaseDataSet;
                if (set_of_type_of_record == null)
                    return true;
                
                string sError1 = "";
                return new BaseDataSet(GlobalVars).UIActionAccessToRecordsetProperties(set_of_type_of_record, out sError1);
            }
            /// <summary>
            /// Fills GlobalVars.PermissionToViewDataUserIds with the user ids whose data the login
            /// user may view. Org-chart assignments are queried once and cached in GlobalVars.
            /// Every add first checks IndexOf, so the list holds no duplicates. The method returns
            /// without touching the list when there is no login or no UserSet for it.
            /// </summary>
            public void BuildPermissionToViewDataUserIds()
            {
                if (GlobalVars.UserLogin == null)
                    return;

                UserSet userset = GetUserSet(GlobalVars.UserLogin.sUserId);
                if (userset == null)
                    return;

                UserSet org_userset = new UserSet(GlobalVars);
                // The list is replaced here, after the user lookups. The IsAdmin return below
                // therefore leaves it empty rather than holding an earlier list.
                GlobalVars.PermissionToViewDataUserIds = new List<string>();

                // Holds the result of IsAdmin. It is read only in the branch where the user has no
                // org assignments.
                bool isNotReportInfoSuperuser = userset.IsAdmin();

                // User ids and list of user and group ids the user is assigned to
                List<string> LoginUserOrgObjectAssignmentIds = new List<string>();
                List<string> LoginGroupAndUserOrgObjectAssignmentIds = new List<string>();
                // Assignments are queried only when no OrgObjectSet is cached.
                // CheckClearChangedGlobalCaches nulls that cache after an OrgObjectSet change,
                // which makes the next call query again.
                if (GlobalVars.GlobalObjectAssignmentsSet == null)
                {
                    // Org chart user/group assignments (this list is not empty only if users are assigned to groups)
                    OrgObjectSet orgobjectset = new OrgObjectSet(GlobalVars);
                    // The query fills both id lists through out parameters. The set and both lists
                    // are then cached together in GlobalVars so the else branch can reuse them.
                    orgobjectset.QueryObjectAssignmentsNonGroupUsers(GlobalVars.UserLogin.sUserId, 
                        out LoginUserOrgObjectAssignmentIds,
                        out LoginGroupAndUserOrgObjectAssignmentIds);

                    GlobalVars.GlobalObjectAssignmentsSet = orgobjectset;
                    GlobalVars.GlobalObjectAssignmentsUserIds = LoginUserOrgObjectAssignmentIds;
                    GlobalVars.GlobalObjectAssignmentsGroupAndUserIds = LoginGroupAndUserOrgObjectAssignmentIds;
                }
                else
                {
                    // Null cached lists become new empty lists, so the Count check and the loops
                    // below need no null checks. A non-null cached list is used as it is, not
                    // copied.
                    LoginUserOrgObjectAssignmentIds = GlobalVars.GlobalObjectAssignmentsUserIds == null 
                        ? new List<string>() 
                        : GlobalVars.GlobalObjectAssignmentsUserIds;
                    LoginGroupAndUserOrgObjectAssignmentIds = 
                        GlobalVars.GlobalObjectAssignmentsGroupAndUserIds == null
                        ? new List<string>()
                        : GlobalVars.GlobalObjectAssignmentsGroupAndUserIds;
                }

                // With assignments, the list gets the assigned ids, then their parent ids, then
                // the login id. Example: login U assigned to A and B, where A has parent P, gives
                // [A, B, P, U].
                if (LoginUserOrgObjectAssignmentIds.Count > 0)
                {
                    foreach (string id in LoginUserOrgObjectAssignmentIds)
                    {
                        if (GlobalVars.PermissionToViewDataUserIds.IndexOf(id) < 0)
                            GlobalVars.PermissionToViewDataUserIds.Add(id);
                    }
                    //add parent ids
                    foreach (string id in org_userset.QueryParentIds(LoginUserOrgObjectAssignmentIds))
                    {
                        if (GlobalVars.PermissionToViewDataUserIds.IndexOf(id) < 0)
                            GlobalVars.PermissionToViewDataUserIds.Add(id);
                    }
                    //add login user id
                    if (GlobalVars.PermissionToViewDataUserIds.IndexOf(GlobalVars.UserLogin.sUserId) < 0)
                        GlobalVars.PermissionToViewDataUserIds.Add(GlobalVars.UserLogin.sUserId);
                }
                else
                {
                    // Without assignments, an admin returns here, before the login id is added.
                    if (isNotReportInfoSuperuser)
                        return;
                    //add login user id and its parent ids
                    if (GlobalVars.PermissionToViewDataUserIds.IndexOf(GlobalVars.UserLogin.sUserId) < 0)
                        GlobalVars.PermissionToViewDataUserIds.Add(GlobalVars.UserLogin.sUserId);
                    // At this point the list holds only the login id, so only that id's parents
                    // are added.
                    foreach (string id in org_userset.QueryParentIds(GlobalVars.PermissionToViewDataUserIds))
                    {
                        if (GlobalVars.PermissionToViewDataUserIds.IndexOf(id) < 0)
                            GlobalVars.PermissionToViewDataUserIds.Add(id);
                    }
                }
            }

            /// <summary>
            /// Resolves a user id through GetUserSet. An unknown id yields an empty string.
            /// </summary>
            public string GetUserName(string sId)
            {
                UserSet userset = GetUserSet(sId);
                if (userset != null)
                    return userset.GetName();
                return "";
            }
            /// <summary>
            /// An id that begins with FOLDERLISTPREFIX is not looked up; it is returned with the
            /// prefix removed. Replace strips every occurrence of the prefix, not only the leading
            /// one. sId must not be null, since IndexOf is called on it.
            /// </summary>
            public string GetClientName(string sId)
            {
                if (sId.IndexOf(FOLDERLISTPREFIX) == 0)
                    return sId.Replace(FOLDERLISTPREFIX, "");

                ClientSet clientset = GetClientSet(sId);
                if (clientset != null)
                    return clientset.GetName();
                return "";
            }
            /// <summary>
            /// Same prefix rule as GetClientName, then a lookup through GetProjectSet. An unknown
            /// project gives an empty string.
            /// </summary>
            public string GetProjectName(string sId)
            {
                if (sId.IndexOf(FOLDERLISTPREFIX) == 0)
                    return sId.Replace(FOLDERLISTPREFIX, "");

                ProjectSet projectset = GetProjectSet(sId);
                if (projectset != null)
                    return projectset.GetName();
                return "";
            }
            /// <summary>
            /// No prefix handling here: every id goes straight to GetSubprojectSet.
            /// </summary>
            public string GetSubprojectName(string sId)
            {
                SubprojectSet subprojectset = GetSubprojectSet(sId);
                if (subprojectset != null)
                    return subprojectset.GetName();
                return "";
            }
            /// <summary>
            /// Like GetSubprojectName, the id is looked up as it is, with no prefix check.
            /// </summary>
            public string GetProjectTaskName(string sId)
            {
                ProjectTaskSet tasksset = GetProjectTaskSet(sId);
                if (tasksset != null)
                    return tasksset.GetName();
                return "";
            }
            /// <summary>
            /// Same prefix rule and empty-string fallback as GetClientName, for categories.
            /// </summary>
            public string GetCategoryName(string sId)
            {
                if (sId.IndexOf(FOLDERLISTPREFIX) == 0)
                    return sId.Replace(FOLDERLISTPREFIX, "");

                CategorySet categoryset = GetCategorySet(sId);
                if (categoryset != null)
                    return categoryset.GetName();
                return "";
            }
            /// <summary>
            /// The most tolerant of the name lookups. A null or empty id gives an empty string, and
            /// a prefixed folder id returns the rest of the id. A "PORT:" tag is removed before the
            /// lookup, and "All portfolios" in any case maps to an empty name. Example: "PORT:12"
            /// is looked up as "12".
            /// </summary>
            public string GetPortfolioName(string sId)
            {
                if (String.IsNullOrEmpty(sId))
                    return "";
                if (sId.IndexOf(FOLDERLISTPREFIX) == 0)
                    return sId.Replace(FOLDERLISTPREFIX, "");
                if (sId.IndexOf("PORT:") == 0)
                    sId = sId.Replace("PORT:", "");

                if (String.Compare("All portfolios", sId, true) == 0)
                    return "";

                PortfolioSet portfolioset = GetPortfolioSet(sId);
                if (portfolioset != null)
                    return portfolioset.GetName();
                return "";
            }
            /// <summary>
            /// An empty id, or the "All roles" entry compared without regard to case, returns an
            /// empty name instead of being looked up.
            /// </summary>
            public string GetRoleName(string sId)
            {
                if (String.IsNullOrEmpty(sId))
                    return "";
                if (String.Compare("All roles", sId, true) == 0)
                    return "";

                RoleSet roleset = GetRoleSet(sId);
                if (roleset != null)
                    return roleset.GetName();
                return "";
            }
            /// <summary>
            /// Same prefix rule as GetClientName, then an assembly-line lookup.
            /// </summary>
            public string GetAssemblyLineName(string sId)
            {
                if (sId.IndexOf(FOLDERLISTPREFIX) == 0)
                    return sId.Replace(FOLDERLISTPREFIX, "");

                AssemblyLineSet assyLineset = GetAssemblyLineSet(sId);
                if (assyLineset != null)
                    return assyLineset.GetName();
                return "";
            }
            /// <summary>
            /// Same prefix rule, then a time-off reason lookup.
            /// </summary>
            public string GetTimeOffReasonName(string sId)
            {
                if (sId.IndexOf(FOLDERLISTPREFIX) == 0)
                    return sId.Replace(FOLDERLISTPREFIX, "");

                TimeOffReasonSet reasonSet = GetTimeOffReasonSet(sId);
                if (reasonSet != null)
                    return reasonSet.GetName();
                return "";
            }
            /// <summary>
            /// Same prefix rule, then a time-off policy lookup.
            /// </summary>
            public string GetTimeOffPolicyName(string sId)
            {
                if (sId.IndexOf(FOLDERLISTPREFIX) == 0)
                    return sId.Replace(FOLDERLISTPREFIX, "");

                TimeOffPolicySet policySet = GetTimeOffPolicySet(sId);
                if (policySet != null)
                    return policySet.GetName();
                return "";
            }
            /// <summary>
            /// Same prefix rule, then an inventory lookup.
            /// </summary>
            public string GetInventoryName(string sId)
            {
                if (sId.IndexOf(FOLDERLISTPREFIX) == 0)
                    return sId.Replace(FOLDERLISTPREFIX, "");

                InventorySet recordset = GetInventorySet(sId);
                if (recordset != null)
                    return recordset.GetName();
                return "";
            }
            /// <summary>
            /// Same prefix rule, then an expense template lookup.
            /// </summary>
            public string GetExpenseTemplateName(string sId)
            {
                if (sId.IndexOf(FOLDERLISTPREFIX) == 0)
                    return sId.Replace(FOLDERLISTPREFIX, "");

                ExpenseTemplateSet recordset = GetExpenseTemplateSet(sId);
                if (recordset != null)
                    return recordset.GetName();
                return "";
            }
            /// <summary>
            /// Returns a new list, so callers can add to it without changing InterestedTypes. The
            /// set's own runtime type is appended last, so HasRecordTypeChangesSince on this list
            /// also covers changes to this class.
            /// </summary>
            public List<Type> GetInterestedTypes()
            {
                List<Type> listTypes = new List<Type>();
                listTypes.AddRange(InterestedTypes);
                listTypes.Add(GetType());
                return listTypes;
            }
            /// <summary>
            /// Replaces the change log with an empty dictionary. Afterwards every type reads as
            /// unchanged until SetRecordTypeChanges stamps it again.
            /// </summary>
            public void ClearRecordTypeChangesDictionary()
            {
                GlobalVars.RecordTypeChangesDictionary = new Dictionary<Type, DateTime>();
            }
            public void SetRecordTypeChanges(Type type)
            {
                // Overwrites any earlier stamp, so only the latest local change time per type is
                // kept.
                GlobalVars.RecordTypeChangesDictionary[type] = DateTime.Now;
            }
            public DateTime GetRecordTypeChangeDate(Type type)
            {
                if (GlobalVars.RecordTypeChangesDictionary.ContainsKey(type))
                    return GlobalVars.RecordTypeChangesDictionary[type];
                // A type that was never stamped gets January 31 of year 1, which is
                // DateTime.MinValue plus 30 days. That is earlier than any date that passes the
                // 1970 check below, so an unstamped type never counts as changed.
                return new DateTime().AddDays(30);
            }
            public bool HasRecordTypeChangesSince(Type type, DateTime SinceDate)
            {
                // A date before 1970, such as default(DateTime), is treated as having no baseline
                // and reports no change. Example: a cache created at 10:00 and a type stamped at
                // 10:05 return true; a stamp at 09:55 returns false.
                if (SinceDate.Year < 1970)
                    return false;

                return GetRecordTypeChangeDate(type) > SinceDate;
            }
            /// <summary>
            /// Returns true at the first type stamped after SinceDate. An empty list returns false.
            /// </summary>
            public bool HasRecordTypeChangesSince(List<Type> types, DateTime SinceDate)
            {
                if (SinceDate.Year < 1970)
                    return false;

                foreach (Type type in types)
                {
                    if (GetRecordTypeChangeDate(type) > SinceDate)
                        return true;
                }
                return false;
            }
            /// <summary>
            /// Removing a type makes it read as unchanged again, through the fallback date in
            /// GetRecordTypeChangeDate.
            /// </summary>
            public void RemoveRecordTypeChanges(Type type)
            {
                if (GlobalVars.RecordTypeChangesDictionary.ContainsKey(type))
                    GlobalVars.RecordTypeChangesDictionary.Remove(type);
            }
            /// <summary>
            /// Nulls each of nine cached global sets whose record type was stamped after that set's
            /// CreatedAtDateTime. Lazy getters such as GetGlobalRoleSet then load it again on their
            /// next call. GlobalProjectSetForUser is checked against ProjectSet stamps, the same
            /// type as GlobalProjectSet.
            /// </summary>
            public void CheckClearChangedGlobalCaches()
            {
                if (GlobalVars.GlobalProjectSet != null
                    &&
                   HasRecordTypeChangesSince(typeof(ProjectSet), GlobalVars.GlobalProjectSet.CreatedAtDateTime))
                    GlobalVars.GlobalProjectSet = null;

                if (GlobalVars.GlobalUserSet != null
                    &&
                   HasRecordTypeChangesSince(typeof(UserSet), GlobalVars.GlobalUserSet.CreatedAtDateTime))
                    GlobalVars.GlobalUserSet = null;

                if (GlobalVars.GlobalClientSet != null
                    &&
                   HasRecordTypeChangesSince(typeof(ClientSet), GlobalVars.GlobalClientSet.CreatedAtDateTime))
                    GlobalVars.GlobalClientSet = null;

                if (GlobalVars.GlobalCategorySet != null
                    &&
                   HasRecordTypeChangesSince(typeof(CategorySet), GlobalVars.GlobalCategorySet.CreatedAtDateTime))
                    GlobalVars.GlobalCategorySet = null;

                if (GlobalVars.GlobalPortfolioSet != null
                    &&
                   HasRecordTypeChangesSince(typeof(PortfolioSet), GlobalVars.GlobalPortfolioSet.CreatedAtDateTime))
                    GlobalVars.GlobalPortfolioSet = null;

                if (GlobalVars.GlobalAssemblyLineSet != null
                    &&
                   HasRecordTypeChangesSince(typeof(AssemblyLineSet), GlobalVars.GlobalAssemblyLineSet.CreatedAtDateTime))
                    GlobalVars.GlobalAssemblyLineSet = null;

                if (GlobalVars.GlobalRoleSet != null
                    &&
                   HasRecordTypeChangesSince(typeof(RoleSet), GlobalVars.GlobalRoleSet.CreatedAtDateTime))
                    GlobalVars.GlobalRoleSet = null;

                if (GlobalVars.GlobalProjectSetForUser != null
                    &&
                   HasRecordTypeChangesSince(typeof(ProjectSet), GlobalVars.GlobalProjectSetForUser.CreatedAtDateTime))
                    GlobalVars.GlobalProjectSetForUser = null;

                // Only the set is cleared; the cached id lists stay in place.
                // BuildPermissionToViewDataUserIds overwrites both lists when it finds the set
                // null and queries again.
                if (GlobalVars.GlobalObjectAssignmentsSet != null
                    &&
                   HasRecordTypeChangesSince(typeof(OrgObjectSet), GlobalVars.GlobalObjectAssignmentsSet.CreatedAtDateTime))
                    GlobalVars.GlobalObjectAssignmentsSet = null;
            }
            /// <summary>
            /// The base version supplies no filter tree. Derived sets can override it, and callers
            /// get an empty list rather than null.
            /// </summary>
            public virtual List<TreeListItem> BuildFilterTreeList(int nShowActive)
            {
                return new List<TreeListItem>();
            }
            /// <summary>
            /// Adds a "Cache Diagnostics" root and one child per global cache. Each child shows
            /// either a not-loaded label or when that cache was built. It adds nothing unless
            /// HasDiagnosticsSpecialFeature is true.
            /// </summary>
            public void AddFilterTreeCreatedDiagnosticsNodes(List<TreeListItem> Items)
            {
                if (!HasDiagnosticsSpecialFeature())
                    return;

                Image image = Images.GetImageStatic(Images.REFRESH);
                TreeListItem item1 = new TreeListItem("Cache Diagnostics", "Cache Diagnostics", image, 0);
                Items.Add(item1);

                // sets, nullTexts and _cysafenMethodNames are parallel arrays read with the same
                // index. Each must keep nine entries in the same order, so adding a cache means
                // adding an entry to all three.
                BaseDataSet[] sets = { GlobalVars.GlobalProjectSet, GlobalVars.GlobalUserSet,
                                   GlobalVars.GlobalClientSet, GlobalVars.GlobalCategorySet,
                                   GlobalVars.GlobalPortfolioSet, GlobalVars.GlobalAssemblyLineSet,
                                   GlobalVars.GlobalRoleSet, GlobalVars.GlobalProjectSetForUser,
                                   GlobalVars.GlobalObjectAssignmentsSet
                                 };

                string[] nullTexts = { "Projects (not loaded)",
                                       "Users (not loaded)",
                                       "Clients (not loaded)",
                                       "Categories (not loaded)",
                                       "Portfolios (not loaded)",
                                       "AssemblyLines (not loaded)",
                                       "Roles (not loaded)",
                                       "ProjectsForUser (not loaded)",
                                       "OrgObjectsAssignments (not loaded)"
                                     };

                // A non-null entry replaces the set's own diagnostic text with this label plus the
                // short creation time. Entries left null use GetDiagnosticCreatedAtString.
                string[] _cysafenMethodNames = { null,
                                                null,
                                                null,
                                                null,
                                                null,
                                                null,
                                                null,
                                               "ProjectsForUser",
                                               "UserOrgAssignments" };

                for (int i = 0; i < sets.Length; i++)
                {
                    // Text
                    string sText;
                    // Example: a null GlobalRoleSet at index 6 shows "Roles (not loaded)". A
                    // loaded GlobalProjectSetForUser at index 7 shows "ProjectsForUser" followed
                    // by its creation time.
                    if (sets[i] == null)
                        sText = nullTexts[i];
                    else if(_cysafenMethodNames[i] != null)
                        sText = _cysafenMethodNames[i] + " " + sets[i].CreatedAtDateTime.ToShortTimeString();
                    else
                        sText = sets[i].GetDiagnosticCreatedAtString();

                    // Each child passes 1 where the root passes 0, and is linked to the root
                    // through Parent. All items share the refresh image.
                    TreeListItem item2 = new TreeListItem(sText, sText, image, 1);
                    item2.Parent = item1;
                    Items.Add(item2);
                }
            }
            /// <summary>
            /// Subprojects choices depend on the project already chosen. The Projects filter value
            /// is used, or, when it is empty, the project of the selected subproject. If neither
            /// gives a project, it returns null. Any other filter type, or a null DisplayOptions,
            /// falls through to the two-argument overload.
            /// </summary>
            public virtual List<TreeListItem> GetFilterChoices(string sType, int nShowActive, BaseDisplayOptions DisplayOptions)
            {
                if (sType == "Subprojects" && DisplayOptions != null)
                {
                    // Subprojects depend on Projects
                    string sProjectId = DisplayOptions.GetFilterValue("Projects");
                    if (String.IsNullOrEmpty(sProjectId))
                    {
                        SubprojectSet subprojectset = GetSubprojectSet(DisplayOptions.GetFilterValue("Subprojects"));
                        if (subprojectset != null)
                            sProjectId = subprojectset.GetProjectId();
                    }
                    if (String.IsNullOrEmpty(sProjectId))
                        return null;

                    // get Project with that projectid
                    ProjectSet projectset;
                    // GetRecordSetFromIdOnly resolves by id alone. If the id belongs to a record
                    // that is not a ProjectSet, the as cast gives null and the method returns
                    // null.
                    projectset = GetRecordSetFromIdOnly(sProjectId) as ProjectSet;
                    if (projectset == null)
                        return null;

                    return projectset.BuildTreeListSubitems(true, false, nShowActive);
                }
                return GetFilterChoices(sType, nShowActive);
            }
            /// <summary>
            /// Maps a filter name to the builder of its choice tree. A name starting with "Custom
            /// fields~" carries the field name after the "~"; for example, "Custom fields~Color"
            /// asks for the values of the field Color. Unknown names, a null sType and "Special
            /// purpose" return null, which callers must handle.
            /// </summary>
            public virtual List<TreeListItem> GetFilterChoices(string sType, int nShowActive)
            {

                if (sType != null && sType.StartsWith("Custom fields~"))
                    return BuildCustomFieldValueChoices(sType.Substring("Custom fields~".Length));

                switch (sType)
                {
                    // "Date range", "Created" and "Due dates" all get the same date list, built
                    // with a null argument.
                    case "Date range":
                        return BuildDatesFilterTreeList(null);

                    case "Created":
                        return BuildDatesFilterTreeList(null);

                    case "Roles":
                        return BuildRoleFilterTreeList(nShowActive);

                    case "View type":
                        return BuildViewTypeFilterTreeList();

                    case "Clients":
                        return BuildClientsFilterTreeList(nShowActive);

                    case "Projects":
                        return BuildProjectsFilterTreeList(nShowActive);

                    case "Subprojects":
                        // This overload lists subprojects without a project context. The
                        // three-argument overload narrows the list to one project when display
                        // options are given.
                        return BuildSubprojectsFilterTreeList();

                    case "Project tasks":
                        return BuildProjectTaskFilterTreeList();

                    case "Users":
                        return BuildUsersFilterTreeList(nShowActive);

                    case "Categories":
                        return BuildCategoriesFilterTreeList(nShowActive);

                    case "Billing":
                        return BuildBillingFilterTreeList();

                    case "Portfolios":
                        return BuildPortfolioFilterTreeList(nShowActive);

                    case "Project managers":
                        return BuildProjectManagersFilterTreeList(nShowActive);

                    case "Assembly lines":
                        return BuildAssyLinesFilterTreeList(nShowActive);

                    case "Due dates":
                        return BuildDatesFilterTreeList(null);

                    case "Timer":
                        return BuildTimerFilterTreeList();

                    case "Completion":
                        return BuildProjectTaskCompletionFilterTreeList();

                    case "Duration":
                        return BuildProjectTaskDurationFilterTreeList();

                    case "Reasons":
                        return BuildTimeOffReasonFilterTreeList(nShowActive);

                    case "Status":
                        return BuildTimeOffStatusFilterTreeList();

                    case "Scripts":
                        return BuildScriptsFilterTreeList(nShowActive);

                    case "Active":
                        return BuildActiveFilterTreeList();

                    case "Special purpose":
                        return null; // let special purpose filter handler create custom tree

                    default:
                        return null;
                }
            }
            /// <summary>
            /// Builds the favorite candidates from the same choices with nShowActive 0. It drops
            /// the first item whose text starts with "all " in any case, and the first item titled
            /// exactly "Favorites". A null choice list becomes an empty list, so callers need no
            /// null check.
            /// </summary>
            public virtual List<TreeListItem> GetFilterFavoriteChoices(string sType)
            {
                List<TreeListItem> items = GetFilterChoices(sType, 0);
                if (items == null)
                    return new List<TreeListItem>();
                if (items.Count == 0)
                    return items;
                // Find returns only the first match, so only one "All ..." item is removed.
                TreeListItem itemMeta = items.Find(item => item.Text.ToLower().StartsWith("all "));
                if (itemMeta != null)
                    items.Remove(itemMeta);
                TreeListItem itemFavs = items.Find(item => item.Text == "Favorites");
                if (itemFavs != null)
                    items.Remove(itemFavs);
                return items;
            }
            /// <summary>
            /// Returns the Text of the first choice whose Value, as a string, equals this record's
            /// value in sValueColumn, or sUnknown if none matches. A null or empty value is read as
            /// "0", so a choice with Value 0 names the unset case. Example: a column value of "3"
            /// matches a choice whose Value is the int 3.
            /// </summary>
            public string GetItemChoiceAsText(TypeConverter.StandardValuesCollection Choices, string sValueColumn, string sUnknown)
            {
                string sValue = GetValue(sValueColumn);
                if (String.IsNullOrEmpty(sValue))
                    sValue = "0";

                foreach (TreeListItem item in Choices)
                {
                    if (item != null && item.Value != null && item.Value.ToString() == sValue)
                        return item.Text;
                }

                return sUnknown;
            }
            /// <summary>
            /// Deletes every row in this set's table where sDbColumn equals sValue. Single quotes
            /// in the value are doubled so it stays one string literal; for example, it's becomes
            /// 'it''s'. A null value is compared as an empty string. Table and column names go into
            /// the SQL unchanged. Errors are caught and dropped, so the caller cannot tell whether
            /// any row was deleted.
            /// </summary>
            public void DeleteAllRecordsById(string sDbColumn, string sValue)
            {
                try
                {
                    string sSql = "DELETE FROM " + sDbTable + " WHERE " + sDbColumn + " = '" + (sValue ?? "").Replace("'", "''") + "'";
                    ExecuteSql(sSql);
                }
                catch (Exception ex)
                {
                    string mmm = ex.Message;
                }
            }
            /// <summary>
            /// Finds the first column, in table order and skipping GUID, whose value from GetValue
            /// contains sSearchText, ignoring case through ToLower on both sides. Returns null for
            /// empty search text, or when the first table is missing or has no rows.
            /// </summary>
            public DataColumn SearchColumnText(string sSearchText)
            {
                if (String.IsNullOrEmpty(sSearchText))
                    return null;
                if (Tables == null || Tables.Count == 0)
                    return null;
                if (Tables[0].Rows == null || Tables[0].Rows.Count == 0)
                    return null;

                foreach (DataColumn column in Tables[0].Columns)
                {
                    if (column.ColumnName == "GUID")
                        continue;

                    string sColumnValue = GetValue(column.ColumnName);
                    if (sColumnValue.ToLower().Contains(sSearchText.ToLower()))
                        return column;
                }
                return null;
            }
            /// <summary>
            /// The base set has no tooltip: both out values are empty strings unless a derived set
            /// overrides this.
            /// </summary>
            public virtual void GetTooltipText(out string sTitle, out string sText)
            {
                sTitle = "";
                sText = "";
            }
            /// <summary>
            /// Joins the select, from, where and order-by text with CRLF line breaks. An empty
            /// clause still leaves its line break, which SQL ignores. Example: sDbOrderBy "[Name]"
            /// with bOrderByAscending false ends the query with "ORDER BY [Name] DESC". An empty
            /// sDbOrderBy adds no ORDER BY and ignores bOrderByAscending.
            /// </summary>
            public virtual string BuildSql(RecordsetDisplayOptions DisplayOptions)
            {
                string sSelectClause = BuildSelectClause(DisplayOptions, sDbTable);
                string sFromClause = BuildFromClause("", null);
                string sWhereClause = BuildWhereClause(DisplayOptions);

                // Where clause needs to start with "WHERE" if not empty
                if (!String.IsNullOrEmpty(sWhereClause))
                    sWhereClause = "WHERE\r\n    " + sWhereClause;

                string sOrderByClause = sDbOrderBy;
                if (!String.IsNullOrEmpty(sOrderByClause))
                    sOrderByClause = "ORDER BY " + sOrderByClause;
                if (!String.IsNullOrEmpty(sOrderByClause) && !bOrderByAscending)
                    sOrderByClause += " DESC";

                return sSelectClause + "\r\n" + sFromClause + "\r\n" + sWhereClause + "\r\n" + sOrderByClause;
            }
            /// <summary>
            /// Calendar query with the same shape as BuildSql but its own select builder and no
            /// ORDER BY, so row order is left to the database.
            /// </summary>
            public virtual string BuildCalendarSql(RecordsetDisplayOptions DisplayOptions)
            {
                string sSelectClause = BuildCalendarSelectClause(DisplayOptions, sDbTable);
                string sWhereClause = BuildWhereClause(DisplayOptions);
                string sFromClause = BuildFromClause("", null); // should come after BuildWhereClause because it could add TASKS to the FROM clause
                string sOrderByClause = "";

                // Where clause needs to start with "WHERE" if not empty
                if (!String.IsNullOrEmpty(sWhereClause))
                    sWhereClause = " WHERE\r\n    " + sWhereClause;

                return sSelectClause + "\r\n" + sFromClause + "\r\n" + sWhereClause + "\r\n" + sOrderByClause;
            }
            /// <summary>
            /// Chart query: selects every column of sDbTable and uses the same order-by rule as
            /// BuildSql. The where clause comes from the chart display options.
            /// </summary>
            public virtual string BuildChartSql(RecordsetChartDisplayOptions DisplayOptions)
            {
                string sSelectClause = "SELECT " + sDbTable + ".*";
                string sFromClause = BuildFromClause("", null);
                string sWhereClause = BuildWhereClause(DisplayOptions);

                // Where clause needs to start with "WHERE" if not empty
                if (!String.IsNullOrEmpty(sWhereClause))
                    sWhereClause = "WHERE " + sWhereClause;

                string sOrderByClause = sDbOrderBy;
                if (!String.IsNullOrEmpty(sOrderByClause))
                    sOrderByClause = "ORDER BY " + sOrderByClause;
                if (!String.IsNullOrEmpty(sOrderByClause) && !bOrderByAscending)
                    sOrderByClause += " DESC";

                return sSelectClause + "\r\n" + sFromClause + "\r\n" + sWhereClause + "\r\n" + sOrderByClause;
            }
            /// <summary>
            /// Grid query. The columns and the order come from the grid's column list. The where
            /// clause is chosen by priority: a custom filter first, then specific record GUIDs, and
            /// only otherwise the regular filters. The finished text is passed by ref to
            /// CheckReplaceRelativeDates, which may rewrite it before it is returned.
            /// </summary>
            public virtual string BuildGridSql(RecordsetGridDisplayOptions DisplayOptions)
            {
                string sSelectClause = "";
                string sWhereClause = "";
                string sFromClause = "";
                string sOrderByClause = "";

                BuildGridColumnSelectClause(DisplayOptions, DisplayOptions.Columns, out sSelectClause);
                // The order-by text is appended unchanged later, with no ORDER BY keyword or DESC
                // added here.
                BuildOrderByClause(DisplayOptions, DisplayOptions.Columns, out sOrderByClause);

                bool bSpecificRecords = DisplayOptions.IsSpecificRecords();
                if (DisplayOptions.IsCustomWhereFilter())
                    sWhereClause = BuildCustomWhereClause(DisplayOptions);
                else if (bSpecificRecords)
                    sWhereClause = BuildRecordGUIDsWhereClause(DisplayOptions);
                else
                    sWhereClause = BuildWhereClause(DisplayOptions);

                // After BuildGridColumnSelectClause, because it might add columns (Inventory) that we need for the FROM clause
                sFromClause = BuildFromClause("", null);

                // Where clause needs to start with "WHERE" if not empty
                if (!String.IsNullOrEmpty(sWhereClause))
                    sWhereClause = " WHERE\r\n    " + sWhereClause;

                // Unlike BuildSql, no ORDER BY is added at this point; the grid's sort comes only
                // from BuildOrderByClause.
                string sql = sSelectClause + "\r\n" +
                             sFromClause + "\r\n" +
                             sWhereClause + "\r\n" +
                             sOrderByClause;

                CheckReplaceRelativeDates(ref sql);
                return sql;
            }
        }
    }
