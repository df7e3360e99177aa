using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;

namespace cysafen
{
    public partial class BaseDataSet : DataSet
    {
        //*********************************
        #region Query recordsets by Id (the common record types)
        //*********************************

        // Same rules as GetToolControlSet: an empty id or anything but exactly one row gives null,
        // a cached set of the asked type is returned (reloaded in place when forced), and a set
        // found by its id is kept in GlobalVars.RecordSetDictionary under that id.
        public UserSet GetUserSet(string sId, bool bForceReload = false) { return GetRecordSetById(sId, typeof(UserSet), bForceReload) as UserSet; }
        public ProjectSet GetProjectSet(string sId, bool bForceReload = false) { return GetRecordSetById(sId, typeof(ProjectSet), bForceReload) as ProjectSet; }
        public ProjectTaskSet GetProjectTaskSet(string sId, bool bForceReload = false) { return GetRecordSetById(sId, typeof(ProjectTaskSet), bForceReload) as ProjectTaskSet; }
        public SubprojectSet GetSubprojectSet(string sId, bool bForceReload = false) { return GetRecordSetById(sId, typeof(SubprojectSet), bForceReload) as SubprojectSet; }
        public ClientSet GetClientSet(string sId, bool bForceReload = false) { return GetRecordSetById(sId, typeof(ClientSet), bForceReload) as ClientSet; }
        public ScriptSet GetScriptSet(string sId, bool bForceReload = false) { return GetRecordSetById(sId, typeof(ScriptSet), bForceReload) as ScriptSet; }
        public CategorySet GetCategorySet(string sId, bool bForceReload = false) { return GetRecordSetById(sId, typeof(CategorySet), bForceReload) as CategorySet; }
        public TaskSet GetTimelogSet(string sId, bool bForceReload = false) { return GetRecordSetById(sId, typeof(TaskSet), bForceReload) as TaskSet; }
        public InventorySet GetInventorySet(string sId, bool bForceReload = false) { return GetRecordSetById(sId, typeof(InventorySet), bForceReload) as InventorySet; }
        public ExpenseSet GetExpenseSet(string sId, bool bForceReload = false) { return GetRecordSetById(sId, typeof(ExpenseSet), bForceReload) as ExpenseSet; }
        public ExpenseAccountSet GetExpenseAccountSet(string sId, bool bForceReload = false) { return GetRecordSetById(sId, typeof(ExpenseAccountSet), bForceReload) as ExpenseAccountSet; }
        public ExpenseTypeSet GetExpenseTypeSet(string sId, bool bForceReload = false) { return GetRecordSetById(sId, typeof(ExpenseTypeSet), bForceReload) as ExpenseTypeSet; }
        public ExpenseTripSet GetExpenseTripSet(string sId, bool bForceReload = false) { return GetRecordSetById(sId, typeof(ExpenseTripSet), bForceReload) as ExpenseTripSet; }
        public TimeOffSet GetTimeOffSet(string sId, bool bForceReload = false) { return GetRecordSetById(sId, typeof(TimeOffSet), bForceReload) as TimeOffSet; }
        public TimeOffReasonSet GetTimeOffReasonSet(string sId, bool bForceReload = false) { return GetRecordSetById(sId, typeof(TimeOffReasonSet), bForceReload) as TimeOffReasonSet; }
        public TimeOffPolicySet GetTimeOffPolicySet(string sId, bool bForceReload = false) { return GetRecordSetById(sId, typeof(TimeOffPolicySet), bForceReload) as TimeOffPolicySet; }
        public VehicleSet GetVehicleSet(string sId, bool bForceReload = false) { return GetRecordSetById(sId, typeof(VehicleSet), bForceReload) as VehicleSet; }
        public RoleSet GetRoleSet(string sId, bool bForceReload = false) { return GetRecordSetById(sId, typeof(RoleSet), bForceReload) as RoleSet; }
        public PortfolioSet GetPortfolioSet(string sId, bool bForceReload = false) { return GetRecordSetById(sId, typeof(PortfolioSet), bForceReload) as PortfolioSet; }
        public AssemblyLineSet GetAssemblyLineSet(string sId, bool bForceReload = false) { return GetRecordSetById(sId, typeof(AssemblyLineSet), bForceReload) as AssemblyLineSet; }
        public BillingRateSet GetBillingRateSet(string sId, bool bForceReload = false) { return GetRecordSetById(sId, typeof(BillingRateSet), bForceReload) as BillingRateSet; }
        public InvoiceSet GetInvoiceSet(string sId, bool bForceReload = false) { return GetRecordSetById(sId, typeof(InvoiceSet), bForceReload) as InvoiceSet; }
        public BarcodeReqSet GetBarcodeReqSet(string sId, bool bForceReload = false) { return GetRecordSetById(sId, typeof(BarcodeReqSet), bForceReload) as BarcodeReqSet; }
        public BarcodeRuleSet GetBarcodeRuleSet(string sId, bool bForceReload = false) { return GetRecordSetById(sId, typeof(BarcodeRuleSet), bForceReload) as BarcodeRuleSet; }
        // A report stored in the database has its GUID as its path, so a file path finds nothing.
        public ReportSet GetReportSet(string sId, bool bForceReload = false) { return GetRecordSetById(sId, typeof(ReportSet), bForceReload) as ReportSet; }

        //*********************************
        private BaseDataSet GetRecordSetById(string sId, Type RecordSetType, bool bForceReload)
        //*********************************
        {
            if (string.IsNullOrEmpty(sId) || RecordSetType == null) { return null; }

            BaseDataSet Cached;
            if (this.GlobalVars.RecordSetDictionary.TryGetValue(sId, out Cached) && RecordSetType.IsInstanceOfType(Cached))
            {
                if (bForceReload)
                {
                    Cached.Reload();
                }
                return Cached;
            }

            BaseDataSet gts = (BaseDataSet)Activator.CreateInstance(RecordSetType, new object[] { GlobalVars });
            if (gts.QueryById(sId) == 1)
            {
                this.GlobalVars.RecordSetDictionary[sId] = gts;
                return gts;
            }
            return null;
        }

        public void RemoveRecordSetDictionaryKey(string sId)
        {
            // Saved or deleted records leave the cache, so the next lookup reads them again.
            if (!string.IsNullOrEmpty(sId) && GlobalVars.RecordSetDictionary.ContainsKey(sId))
                GlobalVars.RecordSetDictionary.Remove(sId);
        }

        #endregion

        //*********************************
        #region Record sets by table name
        //*********************************

        // Each database table with its record set type. The order is the search order of
        // GetRecordSetFromIdOnly, most used tables first. Where two types share a table (Tasks,
        // Timesheets) the general one is listed.
        private static readonly KeyValuePair<string, Type>[] RecordSetTables =
        {
            new KeyValuePair<string, Type>("Projects", typeof(ProjectSet)),
            new KeyValuePair<string, Type>("ProjectTasks", typeof(ProjectTaskSet)),
            new KeyValuePair<string, Type>("Tasks", typeof(TaskSet)),
            new KeyValuePair<string, Type>("Users", typeof(UserSet)),
            new KeyValuePair<string, Type>("Clients", typeof(ClientSet)),
            new KeyValuePair<string, Type>("Subsystems", typeof(SubprojectSet)),
            new KeyValuePair<string, Type>("Categories", typeof(CategorySet)),
            new KeyValuePair<string, Type>("Expenses", typeof(ExpenseSet)),
            new KeyValuePair<string, Type>("Inventory", typeof(InventorySet)),
            new KeyValuePair<string, Type>("TimeOff", typeof(TimeOffSet)),
            new KeyValuePair<string, Type>("Invoices", typeof(InvoiceSet)),
            new KeyValuePair<string, Type>("Scripts", typeof(ScriptSet)),
            new KeyValuePair<string, Type>("Reports", typeof(ReportSet)),
            new KeyValuePair<string, Type>("ProjectTypes", typeof(PortfolioSet)),
            new KeyValuePair<string, Type>("Roles", typeof(RoleSet)),
            new KeyValuePair<string, Type>("AssemblyLines", typeof(AssemblyLineSet)),
            new KeyValuePair<string, Type>("Vehicles", typeof(VehicleSet)),
            new KeyValuePair<string, Type>("Accounts", typeof(ExpenseAccountSet)),
            new KeyValuePair<string, Type>("ExpenseTypes", typeof(ExpenseTypeSet)),
            new KeyValuePair<string, Type>("ExpenseTrips", typeof(ExpenseTripSet)),
            new KeyValuePair<string, Type>("ExpenseTemplates", typeof(ExpenseTemplateSet)),
            new KeyValuePair<string, Type>("TimeOffReasons", typeof(TimeOffReasonSet)),
            new KeyValuePair<string, Type>("TimeOffPolicies", typeof(TimeOffPolicySet)),
            new KeyValuePair<string, Type>("BillingRates", typeof(BillingRateSet)),
            new KeyValuePair<string, Type>("Milestones", typeof(MilestoneSet)),
            new KeyValuePair<string, Type>("Meetings", typeof(MeetingSet)),
            new KeyValuePair<string, Type>("Schedules", typeof(ScheduleSet)),
            new KeyValuePair<string, Type>("Timesheets", typeof(TimesheetSet)),
            new KeyValuePair<string, Type>("Overtime", typeof(OvertimeSet)),
            new KeyValuePair<string, Type>("PayPeriods", typeof(PayPeriodSet)),
            new KeyValuePair<string, Type>("Rounding", typeof(RoundingSet)),
            new KeyValuePair<string, Type>("Tools", typeof(ToolControlSet)),
            new KeyValuePair<string, Type>("Columns", typeof(ColumnSet)),
            new KeyValuePair<string, Type>("BarcodeReq", typeof(BarcodeReqSet)),
            new KeyValuePair<string, Type>("BarcodeRules", typeof(BarcodeRuleSet)),
            new KeyValuePair<string, Type>("BarcodeMacros", typeof(BarcodeMacroSet)),
            new KeyValuePair<string, Type>("BarcodePfx", typeof(BarcodePfxSet)),
            new KeyValuePair<string, Type>("Attachments", typeof(AttachmentSet)),
            new KeyValuePair<string, Type>("InventoryLocations", typeof(InventoryLocationSet)),
            new KeyValuePair<string, Type>("InventoryBomItems", typeof(InventoryBomItemSet)),
            new KeyValuePair<string, Type>("Materials", typeof(MaterialSet)),
            new KeyValuePair<string, Type>("WorkOrders", typeof(WorkOrderSet)),
            new KeyValuePair<string, Type>("OrgObjects", typeof(OrgObjectSet)),
            new KeyValuePair<string, Type>("ContractModEmpls", typeof(ContractModEmplSet)),
            new KeyValuePair<string, Type>("ProjectControl", typeof(ProjectControlSet)),
            new KeyValuePair<string, Type>("ReportSchedules", typeof(ScheduledReportSet)),
            new KeyValuePair<string, Type>("ScheduledImports", typeof(ScheduledImportSet)),
            new KeyValuePair<string, Type>("ScheduledExports", typeof(ScheduledExportSet)),
            new KeyValuePair<string, Type>("ScheduledScripts", typeof(ScheduledScriptSet)),
            new KeyValuePair<string, Type>("EmailAccounts", typeof(EmailAccountsSet)),
            new KeyValuePair<string, Type>("EmailOutbox", typeof(EmailOutboxSet)),
            new KeyValuePair<string, Type>("EmailSent", typeof(EmailSentSet)),
            new KeyValuePair<string, Type>("EmailStatus", typeof(EmailStatusSet)),
            new KeyValuePair<string, Type>("FileLibrary", typeof(FileLibrarySet)),
            new KeyValuePair<string, Type>("DockLayouts", typeof(DockLayoutsSet)),
            new KeyValuePair<string, Type>("FtpConnections", typeof(FtpConnectionsSet)),
            new KeyValuePair<string, Type>("ApiConnections", typeof(ApiConnectionsSet)),
            new KeyValuePair<string, Type>("AiProviders", typeof(AiProviderSet)),
            new KeyValuePair<string, Type>("AiModels", typeof(AiModelSet)),
            new KeyValuePair<string, Type>("Licenses", typeof(LicenseSet)),
            new KeyValuePair<string, Type>("GoogleIntegration", typeof(GoogleIntegrationSet)),
            new KeyValuePair<string, Type>("AnetIntegration", typeof(AnetIntegrationSet)),
            new KeyValuePair<string, Type>("AnetDebug", typeof(AnetDebugSet)),
            new KeyValuePair<string, Type>("QuickBooks", typeof(QuickBooksSet)),
            new KeyValuePair<string, Type>("Varinfo", typeof(VarinfoSet)),
            new KeyValuePair<string, Type>("WebhookSubscriptions", typeof(WebhookSubscriptionSet)),
            new KeyValuePair<string, Type>("WebhookDebug", typeof(WebhookDebugSet)),
            new KeyValuePair<string, Type>("ZapierApiKeys", typeof(ZapierApiKeySet)),
            new KeyValuePair<string, Type>("ZapierWebhookSubscriptions", typeof(ZapierWebhookSubscriptionSet)),
            new KeyValuePair<string, Type>("ZapierDebug", typeof(ZapierDebugSet)),
            new KeyValuePair<string, Type>("McpApiKeys", typeof(McpApiKeysSet)),
            new KeyValuePair<string, Type>("McpDebug", typeof(McpDebugSet)),
            new KeyValuePair<string, Type>("ODataApiKeys", typeof(ODataApiKeysSet)),
            new KeyValuePair<string, Type>("ODataDebug", typeof(ODataDebugSet)),
            new KeyValuePair<string, Type>("SampleData", typeof(SampleDataSet)),
        };

        // The record set type of a table; brackets and case don't matter. Null when unknown.
        public static Type GetRecordSetTypeFromTable(string sTable)
        {
            if (string.IsNullOrEmpty(sTable)) { return null; }
            sTable = sTable.Replace("[", "").Replace("]", "").Trim();
            foreach (KeyValuePair<string, Type> Pair in RecordSetTables)
            {
                if (string.Compare(Pair.Key, sTable, true) == 0)
                    return Pair.Value;
            }
            return null;
        }

        // A new empty record set of the table's type, sharing this set's GlobalVars. Null for a
        // table with no record set type.
        public BaseDataSet CreateRecordSetFromTable(string sTable)
        {
            Type RecordSetType = GetRecordSetTypeFromTable(sTable);
            if (RecordSetType == null) { return null; }
            return (BaseDataSet)Activator.CreateInstance(RecordSetType, new object[] { GlobalVars });
        }

        // The record with this id in the given table, through the same cache as GetProjectSet etc.
        public BaseDataSet GetRecordSet(string sId, string sDbTable, bool bForceReload = false)
        {
            return GetRecordSetById(sId, GetRecordSetTypeFromTable(sDbTable), bForceReload);
        }

        // The record with this id in whichever table holds it: the cache first, then each
        // table in turn. Folder ids and unknown ids give null.
        public BaseDataSet GetRecordSetFromIdOnly(string sId, bool bForceReload = false)
        {
            if (string.IsNullOrEmpty(sId) || sId.StartsWith(FOLDERLISTPREFIX)) { return null; }

            BaseDataSet Cached;
            if (GlobalVars.RecordSetDictionary.TryGetValue(sId, out Cached) && Cached != null)
            {
                if (bForceReload)
                    Cached.Reload();
                return Cached;
            }

            foreach (KeyValuePair<string, Type> Pair in RecordSetTables)
            {
                if (QueryHasDatabaseRecord(Pair.Key, sId))
                    return GetRecordSetById(sId, Pair.Value, bForceReload);
            }
            return null;
        }

        // Creates an object from its type name, handing GlobalVars to a constructor that takes
        // them (the BaseDataSet form of Globals.CreateObjectFromTypeWithGlobalVars).
        public static object CreateObjectFromTypeWithGlobalVars(string sType, GlobalVars GlobalVars)
        {
            return Globals.CreateObjectFromTypeWithGlobalVars(sType, GlobalVars);
        }

        #endregion

        //*********************************
        #region Names and images a record set type shows (overridden by the sets)
        //*********************************

        public virtual string GetImageName()
        {
            return sImageName;
        }

        // The base types have one image; sets with a disabled image override this.
        public virtual string GetImageNameByActiveStatus(bool bActive)
        {
            return sImageName;
        }

        // An empty name gives this set's own image.
        public Image GetImage(string sImageName)
        {
            if (string.IsNullOrEmpty(sImageName))
                sImageName = GetImageName();
            return Images.GetImageStatic(sImageName);
        }

        public virtual string GetDisplayName()
        {
            return sDisplayName;
        }

        public virtual string GetDisplayDesc()
        {
            return sDisplayDesc;
        }

        // The text a row shows in choice lists; sets add a date or owner to it.
        public virtual string GetExtendedArrayListDisplayName(DataRow Row, string sRecordId, string sName)
        {
            return sName;
        }

        // Child choices below one record (a project's subprojects); none by default.
        public virtual List<TreeListItem> BuildTreeListSubitems(bool bAddAllOption, bool bAddNoneOption, int nShowActive)
        {
            return new List<TreeListItem>();
        }

        #endregion

        //*********************************
        #region Folder lists
        //*********************************

        // The folders used by the loaded rows, parents before children, each item's Text the
        // full "A:B" path and its Value FOLDERLISTPREFIX + path.
        public List<TreeListItem> GetFolderList(bool bAddNoFolder, bool bAddParentFolders)
        {
            List<TreeListItem> Items = new List<TreeListItem>();
            DataTable dt = GetFolderSourceTable();
            if (dt == null || !dt.Columns.Contains("Folder"))
                return Items;

            // Sorted by path segment, so each folder's subfolders follow it directly ("A", "A:B", "A B").
            SortedSet<string> Folders = new SortedSet<string>(Comparer<string>.Create((x, y) =>
                string.Compare(x.Replace(':', '\u0001'), y.Replace(':', '\u0001'), StringComparison.OrdinalIgnoreCase)));
            foreach (DataRow Row in dt.Rows)
            {
                string sFolder = Row["Folder"].ToString();
                if (string.IsNullOrEmpty(sFolder) || sFolder.StartsWith(FOLDERLISTPREFIX))
                    continue;
                Folders.Add(sFolder);
                // "A:B:C" also needs "A" and "A:B" to hang from
                for (int n = sFolder.LastIndexOf(':'); bAddParentFolders && n > 0; n = sFolder.LastIndexOf(':', n - 1))
                    Folders.Add(sFolder.Substring(0, n));
            }

            Image FolderImage = Images.GetImageStatic(Images.FOLDER_CLOSED);
            if (bAddNoFolder)
                Items.Add(new TreeListItem(NOFOLDERNAME, FOLDERLISTPREFIX + NOFOLDERNAME, FolderImage, 0));
            foreach (string sFolder in Folders)
            {
                TreeListItem Item = new TreeListItem(sFolder, FOLDERLISTPREFIX + sFolder, FolderImage, sFolder.Split(':').Length - 1);
                Item.NativeId = FOLDERLISTPREFIX + sFolder;
                Item.NativeType = sDbTable;
                Items.Add(Item);
            }
            return Items;
        }

        // Turns a flat, indented choice list (each item after its parent, one indent deeper) into
        // its top-level items, each holding its children in ChildItems.
        public static List<TreeListItem> BuildHierarchyFromFlatList(List<TreeListItem> FlatList)
        {
            List<TreeListItem> Roots = new List<TreeListItem>();
            if (FlatList == null)
                return Roots;

            List<TreeListItem> OpenParents = new List<TreeListItem>();
            foreach (TreeListItem Item in FlatList)
            {
                if (Item == null)
                    continue;
                while (OpenParents.Count > 0 && OpenParents[OpenParents.Count - 1].IndentLevel >= Item.IndentLevel)
                    OpenParents.RemoveAt(OpenParents.Count - 1);

                if (OpenParents.Count == 0)
                    Roots.Add(Item);
                else
                {
                    TreeListItem Parent = OpenParents[OpenParents.Count - 1];
                    if (Parent.ChildItems == null)
                        Parent.ChildItems = new List<TreeListItem>();
                    if (!Parent.ChildItems.Contains(Item))
                        Parent.ChildItems.Add(Item);
                    Item.Parent = Parent;
                }
                OpenParents.Add(Item);
            }
            return Roots;
        }

        private DataTable GetFolderSourceTable()
        {
            if (Tables == null || Tables.Count == 0)
                return null;
            return Tables.Contains(sDbTable) ? Tables[sDbTable] : Tables[0];
        }

        // The loaded records as a choice tree: "All" first when asked, then a folder item per
        // folder with its records below it, then the records with no folder. nShowActive is 0 for
        // active only, 1 for all and 2 for inactive only (tables with an Active column).
        public virtual List<TreeListItem> BuildArrayListByFolder(TreeListItem StartParent = null, int nShowActive = 0, bool bAddAllOption = false, bool bShowFavorites = false)
        {
            List<TreeListItem> Items = new List<TreeListItem>();
            int nLevel = (StartParent != null) ? StartParent.IndentLevel + 1 : 0;

            DataTable dt = GetFolderSourceTable();
            if (dt == null)
                return Items;

            if (bAddAllOption)
            {
                TreeListItem AllItem = new TreeListItem(sAllItems, sAllItems, GetImage(GetImageName()), nLevel);
                AllItem.Parent = StartParent;
                Items.Add(AllItem);
            }
            if (bShowFavorites)
            {
                TreeListItem FavItem = new TreeListItem(Filter.FAVORITES, Filter.FAVORITES_PROJECTS, GetImage(GetImageName()), nLevel);
                FavItem.Parent = StartParent;
                Items.Add(FavItem);
            }

            bool bHasFolder = dt.Columns.Contains("Folder");
            bool bHasActive = dt.Columns.Contains("Active");
            string sNameColumn = sDbNameColumn.Replace("[", "").Replace("]", "");
            if (!dt.Columns.Contains(sNameColumn))
                sNameColumn = dt.Columns.Contains("Name") ? "Name" : "GUID";

            // folder path -> its item, so records and subfolders find their parent
            Dictionary<string, TreeListItem> FolderItems = new Dictionary<string, TreeListItem>(StringComparer.OrdinalIgnoreCase);
            List<TreeListItem> FolderOrder = new List<TreeListItem>();
            List<TreeListItem> NoFolderItems = new List<TreeListItem>();
            if (bHasFolder)
            {
                foreach (TreeListItem Folder in GetFolderList(false, true))
                {
                    string sPath = Folder.Text;
                    int n = sPath.LastIndexOf(':');
                    TreeListItem ParentFolder = null;
                    if (n > 0)
                        FolderItems.TryGetValue(sPath.Substring(0, n), out ParentFolder);
                    Folder.Text = sPath.Substring(n + 1);
                    Folder.IndentLevel = nLevel + sPath.Split(':').Length - 1;
                    Folder.Parent = ParentFolder ?? StartParent;
                    if (Folder.Parent != null)
                        Folder.Parent.ChildItems.Add(Folder);
                    FolderItems[sPath] = Folder;
                    FolderOrder.Add(Folder);
                }
            }

            Dictionary<TreeListItem, List<TreeListItem>> RecordsByFolder = new Dictionary<TreeListItem, List<TreeListItem>>();
            foreach (DataRow Row in dt.Rows)
            {
                string sId = Row["GUID"].ToString();
                if (string.IsNullOrEmpty(sId) || sId.StartsWith(FOLDERLISTPREFIX))
                    continue;

                bool bActive = true;
                if (bHasActive)
                {
                    string sActive = Row["Active"].ToString();
                    bActive = (sActive == "1") || (string.Compare(sActive, "true", true) == 0);
                    if (!bActive && nShowActive == 0)
                        continue;
                    if (bActive && nShowActive == 2)
                        continue;
                }

                TreeListItem Folder = null;
                if (bHasFolder)
                    FolderItems.TryGetValue(Row["Folder"].ToString(), out Folder);

                string sName = GetExtendedArrayListDisplayName(Row, sId, Row[sNameColumn].ToString());
                TreeListItem Item = new TreeListItem(sName, sId, GetImage(GetImageNameByActiveStatus(bActive)),
                    (Folder != null) ? Folder.IndentLevel + 1 : nLevel);
                Item.Parent = Folder ?? StartParent;
                Item.NativeId = sId;
                Item.NativeType = sDbTable;
                if (Item.Parent != null)
                    Item.Parent.ChildItems.Add(Item);
                if (Folder == null)
                {
                    NoFolderItems.Add(Item);
                    continue;
                }
                if (!RecordsByFolder.ContainsKey(Folder))
                    RecordsByFolder[Folder] = new List<TreeListItem>();
                RecordsByFolder[Folder].Add(Item);
            }

            // Folders in path order (parents first), each followed by its own records.
            foreach (TreeListItem Folder in FolderOrder)
            {
                Items.Add(Folder);
                List<TreeListItem> Records;
                if (RecordsByFolder.TryGetValue(Folder, out Records))
                    Items.AddRange(Records);
            }
            Items.AddRange(NoFolderItems);
            return Items;
        }

        #endregion
    }
}
