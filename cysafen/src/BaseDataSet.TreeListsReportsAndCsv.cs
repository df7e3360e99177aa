using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace cysafen
{
    public partial class BaseDataSet : DataSet	// Our base DataSet
    {
        #region For QueryCustomFieldValues

        public List<TreeListItem> QueryCustomFieldValues(GridColumn GridColumn, TreeListItem Parent)
        {
            List<TreeListItem> oTreeListItems = new List<TreeListItem>();

            string sSQL = "";
            try
            {
                // Handle UserGuid properties - we query the UserGUID from the database but display the username
                bool bIsUserGuidProperty = false;
                string sDbColumn = GridColumn.sDbColumn;
                // A column named with the suffix "_UserGuid_Property" holds user GUIDs. The query
                // runs on the bare column, and the value is shown as a user name.
                if (sDbColumn.EndsWith("_UserGuid_Property"))
                {
                    // Strip the special suffix to get the actual UserGUID column
                    sDbColumn = sDbColumn.Replace("_UserGuid_Property", "");
                    bIsUserGuidProperty = true;
                }

                // Strip out the table name to build the filter value (which is in form of column_name)
                string sFilterValue = BracketedFromDbColumn(sDbColumn);
                sFilterValue = Globals.StripAllBrackets(sFilterValue);

                // Check cache first
                string sCacheKey = sDbTable + "|" + GridColumn.sDbColumn;  // Use original column in cache key
                // UserGuid columns are never stored in the shared cache. Their user names are
                // looked up again on every call.
                bool bUseCache = !bIsUserGuidProperty; // Don't cache UserGuid properties since we're converting to usernames

                // Only check cache if we should use it and cache entry exists
                CustomFieldValuesCacheEntry oCacheEntry = null;
                bool bUseCachedData = false;
                if (bUseCache && GlobalVars.GlobalCustomFieldValuesCache.TryGetValue(sCacheKey, out oCacheEntry))
                {
                    // A cached list is reused only while no record of this set's type has changed
                    // since the entry was created. Any later change rebuilds the list from the
                    // database.
                    bUseCachedData = !HasRecordTypeChangesSince(GetType(), oCacheEntry.CreatedAtDateTime);
                }

                if (!bUseCachedData)
                {
                    // Cache miss or disabled - query the database
                    CustomFieldValuesCacheEntry oNewCacheEntry = new CustomFieldValuesCacheEntry();

                    // Casting to NVARCHAR(500) makes every column type come back as text under the
                    // single name RETURN_VALUE. At most 100 distinct values are offered.
                    sSQL = "SELECT DISTINCT TOP 100 CAST(" + sDbColumn + " AS NVARCHAR(500)) AS 'RETURN_VALUE' FROM " + sDbTable;

                    SelectCommand = new OleDbCommand(sSQL, Connection);
                    DataAdapter.SelectCommand = SelectCommand; 

                    // Fill DataSet
                    Fill();

                    //Import the information from our Customer Data Set into our dataviewer
                    DataTable oTable = Tables[sDbTable];

                    // Build the cache entry
                    if (oTable != null && oTable.Rows.Count > 0)
                    {
                        for (int i = 0; i < System.Math.Min(100, oTable.Rows.Count); i++)
                        {
                            string sValue = oTable.Rows[i]["RETURN_VALUE"].ToString();
                            // Null database values convert to an empty string and are skipped, the
                            // same as empty strings. A column with only nulls gives no child
                            // items.
                            if (!string.IsNullOrEmpty(sValue))
                            {
                                string sDisplayName = sValue;
                                
                                // If this is a UserGuid property, convert the GUID to username for display
                                if (bIsUserGuidProperty)
                                {
                                    UserSet oUserSet = new UserSet(GlobalVars);
                                    sDisplayName = oUserSet.GetUserName(sValue);
                                }
                                
                                // Store both the original value and the display name
                                oNewCacheEntry.Values.Add(new KeyValuePair<string, string>(sDisplayName, sValue));
                            }
                        }
                    }

                    // Store in cache (only if caching is enabled for this field)
                    if (bUseCache)
                    {
                        GlobalVars.GlobalCustomFieldValuesCache[sCacheKey] = oNewCacheEntry;
                    }
                    // The fresh entry is used below even when it was not cached, so UserGuid
                    // columns still produce items.
                    oCacheEntry = oNewCacheEntry;
                }

                // Use cached/queried results
                foreach (var oValueEntry in oCacheEntry.Values)
                {
                    // The filter key is "header~column~value". For example, header "Region",
                    // filter value REGION and stored value North give "Region~REGION~North".
                    TreeListItem oTreeListItem = new TreeListItem(oValueEntry.Key, 
                        GridColumn.sHeader + "~" + sFilterValue + "~" + oValueEntry.Value, Images.GetImageStatic(Images.GRID), 2);
                    oTreeListItem.Parent = Parent;
                    oTreeListItems.Add(oTreeListItem);
                }
            }
            catch (Exception oException)
            {
                // Items added before the failure stay in the list. This error item has an empty
                // key and carries the SQL text once the query has been built (empty if the failure
                // came earlier).
                TreeListItem oTreeListItem = new TreeListItem("Error: " + oException.Message + " :" + sSQL, "", Images.GetImageStatic(Images.WARNING), 2);
                oTreeListItem.Parent = Parent;
                oTreeListItems.Add(oTreeListItem);
            }

            return oTreeListItems;
        }

        #endregion

        #region TREELISTDATA

		//
        // Refer to the Fill header for information about how the child tree list items are constructed
		// See CustomerSet.BuildFilterTreeList() for an example of this
        //
		public List<TreeListItem> BuildTop500FilterTreeList()
		{
			// "Default limit" carries an empty key, while "No record limit" carries its text. The
			// empty key is what marks the default.
			List<TreeListItem> oTreeListItems = new List<TreeListItem>();
       
            TreeListItem oRootItem = null;

            // No OverviewFilter - we do this filter ourselves
            oRootItem = new TreeListItem("Limit records", "Limit records", Images.GetImageStatic(Images.FILTER), 0);
            oTreeListItems.Add(oRootItem);

            List<TreeListItem> oChildrenArray = new List<TreeListItem>();

            // No OverviewFilter - we do this filter ourselves
			TreeListItem oRecordCountItem = new TreeListItem("Default limit (top 500 records)", "", Images.GetImageStatic(Images.FILTER), 1);
            oRecordCountItem.Parent = oRootItem;
            oChildrenArray.Add(oRecordCountItem);

            // No OverviewFilter - we do this filter ourselves
            TreeListItem oRecordAllCountItem = new TreeListItem("No record limit", "No record limit", Images.GetImageStatic(Images.FILTER), 1);
            oRecordAllCountItem.Parent = oRootItem;
            oChildrenArray.Add(oRecordAllCountItem);

            oTreeListItems.AddRange(oChildrenArray);

            return oTreeListItems;
        }

        //
        // This is used for custom searching - to specify individual text fields to search in
        //
        public List<TreeListItem> BuildSearchFieldsFilterTreeList()
        {
            List<TreeListItem> oTreeListItems = new List<TreeListItem>();

            TreeListItem oRootItem = null;

            // No OverviewFilter - we do this filter ourselves
            oRootItem = new TreeListItem("Search fields", "Search fields", Images.GetImageStatic(Images.DOCUMENT_ENABLED), 0);
            oTreeListItems.Add(oRootItem);

            List<TreeListItem> oChildrenArray = new List<TreeListItem>();

            TreeListItem oItemAll = new TreeListItem("Do not filter by this", "Do not filter by this", Images.GetImageStatic(Images.REMOVE), 1);
            oItemAll.Parent = oRootItem;
            oChildrenArray.Add(oItemAll);

            // The shown text ends in "..." but the key does not. Filter code matches the key.
            TreeListItem oItem1 = new TreeListItem("Item name...", "Item name", Images.GetImageStatic(Images.DOCUMENT_ENABLED), 1);
            oItem1.Parent = oRootItem;
            oChildrenArray.Add(oItem1);

            TreeListItem oItem2 = new TreeListItem("Task name...", "Task name", Images.GetImageStatic(Images.DOCUMENT_ENABLED), 1);
            oItem2.Parent = oRootItem;
            oChildrenArray.Add(oItem2);

            TreeListItem oItem3 = new TreeListItem("Text 1...", "Text 1", Images.GetImageStatic(Images.DOCUMENT_ENABLED), 1);
            oItem3.Parent = oRootItem;
            oChildrenArray.Add(oItem3);

            TreeListItem oItem4 = new TreeListItem("Text 2...", "Text 2", Images.GetImageStatic(Images.DOCUMENT_ENABLED), 1);
            oItem4.Parent = oRootItem;
            oChildrenArray.Add(oItem4);

            TreeListItem oItem5 = new TreeListItem("Text 3...", "Text 3", Images.GetImageStatic(Images.DOCUMENT_ENABLED), 1);
            oItem5.Parent = oRootItem;
            oChildrenArray.Add(oItem5);

            oTreeListItems.AddRange(oChildrenArray);

            return oTreeListItems;
        }

        //
        // The following is standard for recordsets that contain a Billing (overview) field
        // Refer to the Fill header for information about how the child tree list items are constructed
        // Derived classes must override this and call this method first, to handle the common items
		// See CustomerSet.BuildFilterTreeList() for an example of this
        //
        public virtual List<TreeListItem> BuildBillingFilterTreeList()
        {
            // The base version returns null, not an empty list. Callers must check for null before
            // adding the result.
            return null;
        }

        //
        // The following is standard for all classes which have an Active flag
        // Refer to the Fill header for information about how the child tree list items are constructed
        // Derived classes must override this and call this method first, to handle the common items
		// See CustomerSet.BuildFilterTreeList() for an example of this
        //
        public virtual List<TreeListItem> BuildActiveFilterTreeList()
        {
			List<TreeListItem> oTreeListItems = new List<TreeListItem>();
			
            TreeListItem oRootItem = null;

            oRootItem = new TreeListItem("Active", "Active", Images.GetImageStatic(Images.ACTIVE), 0);
            oTreeListItems.Add(oRootItem);
            
            List<TreeListItem> oChildrenArray = new List<TreeListItem>();

            // The recordset will either support IsActive or IsActive + ShowNotActive, but NOT ShowNotActive by itself
            TreeListItem oAllItem = new TreeListItem("All active and inactive", "All active and inactive", Images.GetImageStatic(Images.ACTIVE), 1);
            oAllItem.Parent = oRootItem;
            oChildrenArray.Add(oAllItem);

            TreeListItem oNotInactiveItem = new TreeListItem("Active", "Active", Images.GetImageStatic(Images.ACTIVE), 1);
            oNotInactiveItem.Parent = oRootItem;
            oChildrenArray.Add(oNotInactiveItem);

            TreeListItem oInactiveItem = new TreeListItem("Inactive", "Inactive", Images.GetImageStatic(Images.INACTIVE), 1);
            oInactiveItem.Parent = oRootItem;
            oChildrenArray.Add(oInactiveItem);

            oTreeListItems.AddRange(oChildrenArray);

            return oTreeListItems;
        }

		//
        // The following is standard for recordsets that contain Scripts
        // Refer to the Fill header for information about how the child tree list items are constructed
		// See CustomerSet.BuildFilterTreeList() for an example of this
        //
        public List<TreeListItem> BuildScriptsFilterTreeList(int nShowActive)
        {
			List<TreeListItem> oTreeListItems = new List<TreeListItem>();
			
            // An empty list, not null, is returned when no scripts exist, so callers can add the
            // result without checking.
            if (!ScriptsInUse())
            {
				return oTreeListItems;	
            }
			
            TreeListItem oRootItem = null;
			
            oRootItem = new TreeListItem("Scripts", "Scripts", Images.GetImageStatic(Images.RECORD_SCRIPT_ENABLED), 0);
            oTreeListItems.Add(oRootItem);
            
            // ScriptsInUse has already confirmed this set is non-null and holds records.
            ScriptSet oGlobalScriptSet = GetGlobalScriptSet(false);
            List<TreeListItem> oChildItems = oGlobalScriptSet.BuildArrayListByFolder(oRootItem, nShowActive);
            oTreeListItems.AddRange(oChildItems);
			
			return oTreeListItems;
        }
		//
        // Return TRUE if scripts are being used at all
        //
        public bool ScriptsInUse()
        {
            ScriptSet oGlobalScriptSet = GetGlobalScriptSet(false);
            // A missing global script set counts the same as one with no records.
            if (oGlobalScriptSet != null && oGlobalScriptSet.GetNumRecords() > 0)
            {
                return true;
            }

            return false;
        }

		//
        // The following implementation also used by ProjectTaskSet (which references the ABSTIMER object directly)
		// We do this because e.g. CustomerSet has this using TIMER..
		//
        public List<TreeListItem> BuildTimerFilterTreeList()
		{
            List<TreeListItem> oTreeListItems = new List<TreeListItem>();
			
            // The root item is level 0. The children are created through the parent constructor,
            // which attaches them under it.
            TreeListItem oRootItem = new TreeListItem("Timer", "Timer", Images.GetImageStatic(Images.TIMER_RUNNING_ENABLED), 0);
            oTreeListItems.Add(oRootItem);
			
            oTreeListItems.Add(new TreeListItem(oRootItem, "All status", "All status", Images.GetImageStatic(Images.TIMER_START_ENABLED)));
            oTreeListItems.Add(new TreeListItem(oRootItem, "Timer running", "Timer running", Images.GetImageStatic(Images.TIMER_RUNNING_ENABLED)));
            oTreeListItems.Add(new TreeListItem(oRootItem, "Timer not running", "Timer not running", Images.GetImageStatic(Images.TIMER_STOP_ENABLED)));
            oTreeListItems.Add(new TreeListItem(oRootItem, "Running longer than 4 hours", "Running longer than 4 hours", Images.GetImageStatic(Images.TIMER_RUNNING_ENABLED)));
            oTreeListItems.Add(new TreeListItem(oRootItem, "Running longer than 8 hours", "Running longer than 8 hours", Images.GetImageStatic(Images.TIMER_RUNNING_ENABLED)));
            oTreeListItems.Add(new TreeListItem(oRootItem, "Running longer than 10 hours", "Running longer than 10 hours", Images.GetImageStatic(Images.TIMER_RUNNING_ENABLED)));
            oTreeListItems.Add(new TreeListItem(oRootItem, "Started before today", "Started before today", Images.GetImageStatic(Images.TIMER_RUNNING_ENABLED)));

            return oTreeListItems;
        }

        //
        // Allow caller to specify the Timer filter item to add these items under
        //
        public List<TreeListItem> BuildTimerFilterTreeList(TreeListItem ParentItem)
        {
            // Same children as the parameterless overload but without a root. Keep both lists in
            // step, since the item text is the filter key.
            List<TreeListItem> oChildrenArray = new List<TreeListItem>();

            oChildrenArray.Add(new TreeListItem(ParentItem, "All status", "All status", Images.GetImageStatic(Images.TIMER_START_ENABLED)));
            oChildrenArray.Add(new TreeListItem(ParentItem, "Timer running", "Timer running", Images.GetImageStatic(Images.TIMER_RUNNING_ENABLED)));
            oChildrenArray.Add(new TreeListItem(ParentItem, "Timer not running", "Timer not running", Images.GetImageStatic(Images.TIMER_STOP_ENABLED)));
            oChildrenArray.Add(new TreeListItem(ParentItem, "Running longer than 4 hours", "Running longer than 4 hours", Images.GetImageStatic(Images.TIMER_RUNNING_ENABLED)));
            oChildrenArray.Add(new TreeListItem(ParentItem, "Running longer than 8 hours", "Running longer than 8 hours", Images.GetImageStatic(Images.TIMER_RUNNING_ENABLED)));
            oChildrenArray.Add(new TreeListItem(ParentItem, "Running longer than 10 hours", "Running longer than 10 hours", Images.GetImageStatic(Images.TIMER_RUNNING_ENABLED)));
            oChildrenArray.Add(new TreeListItem(ParentItem, "Started before today", "Started before today", Images.GetImageStatic(Images.TIMER_RUNNING_ENABLED)));

            return oChildrenArray;
        }

		//
        // ProjectTask only
        //
        public List<TreeListItem> BuildProjectTaskCompletionFilterTreeList()
		{
            List<TreeListItem> oTreeListItems = new List<TreeListItem>();

            TreeListItem oRootItem = new TreeListItem("Completion", "Completion", Images.GetImageStatic(Images.PROJECTTASK_COMPLETED), 0);
            oTreeListItems.Add(oRootItem);
			
			oTreeListItems.Add(new TreeListItem(oRootItem, "All status", "All status", Images.GetImageStatic(Images.PROJECTTASK_COMPLETED)));
            oTreeListItems.Add(new TreeListItem(oRootItem, "Uncompleted", "Uncompleted", Images.GetImageStatic(Images.PROJECTTASK_COMPLETED)));
            oTreeListItems.Add(new TreeListItem(oRootItem, "Completed", "Completed", Images.GetImageStatic(Images.PROJECTTASK_COMPLETED)));
            oTreeListItems.Add(new TreeListItem(oRootItem, "Past due", "Past due", Images.GetImageStatic(Images.PROJECTTASK_COMPLETED)));
            oTreeListItems.Add(new TreeListItem(oRootItem, "0% complete", "0% complete", Images.GetImageStatic(Images.PROJECTTASK_COMPLETED)));
            oTreeListItems.Add(new TreeListItem(oRootItem, "No actual work", "No actual work", Images.GetImageStatic(Images.TIMER_RUNNING_ENABLED)));
            oTreeListItems.Add(new TreeListItem(oRootItem, "Has actual work", "Has actual work", Images.GetImageStatic(Images.TIMER_RUNNING_ENABLED)));

            // Add percentage complete items using helper method
            AddPercentCompleteFilterItem(oTreeListItems, oRootItem, 75, Images.TIMER_RUNNING_ENABLED);
            AddPercentCompleteFilterItem(oTreeListItems, oRootItem, 80, Images.TIMER_RUNNING_ENABLED);
            AddPercentCompleteFilterItem(oTreeListItems, oRootItem, 90, Images.TIMER_RUNNING_ENABLED);
            AddPercentCompleteFilterItem(oTreeListItems, oRootItem, 100, Images.TIMER_RUNNING_ENABLED);

            return oTreeListItems;
        }

        //
        // Helper method to add Percent Complete filter items dynamically
        //
        private void AddPercentCompleteFilterItem(List<TreeListItem> Items, TreeListItem ParentItem, int nPercentCompleted, string sImageName)
        {
            // Label pattern: "Over 75% complete", "Over 80% complete"
            string sLabel = string.Format("Over {0}% complete", nPercentCompleted);
                        
            // The label is also the filter key. The code that applies the filter must match this
            // exact text, for example 75 gives "Over 75% complete".
            Items.Add(new TreeListItem(ParentItem, sLabel, sLabel, Images.GetImageStatic(sImageName)));            
        }

        //
        // ProjectTask only
        //
        public List<TreeListItem> BuildProjectTaskDurationFilterTreeList()
		{
            List<TreeListItem> oTreeListItems = new List<TreeListItem>();

            TreeListItem oRootItem = new TreeListItem("Duration", "Duration", Images.GetImageStatic(Images.RECORD_PROJECTTASK_ENABLED), 0);
            oTreeListItems.Add(oRootItem);
			
			oTreeListItems.Add(new TreeListItem(oRootItem, "All durations", "All durations", Images.GetImageStatic(Images.RECORD_PROJECTTASK_ENABLED)));
            oTreeListItems.Add(new TreeListItem(oRootItem, "Milestones only", "Milestones only", Images.GetImageStatic(Images.PROJECTTASK_MILESTONE)));
            oTreeListItems.Add(new TreeListItem(oRootItem, "Tasks only", "Tasks only", Images.GetImageStatic(Images.RECORD_PROJECTTASK_ENABLED)));
            oTreeListItems.Add(new TreeListItem(oRootItem, "Tasks with remaining duration", "Tasks with remaining duration", Images.GetImageStatic(Images.RECORD_PROJECTTASK_ENABLED)));
			oTreeListItems.Add(new TreeListItem(oRootItem, "Less than 1 min", "Less than 1 min", Images.GetImageStatic(Images.RECORD_PROJECTTASK_ENABLED)));
			oTreeListItems.Add(new TreeListItem(oRootItem, "Less than 5 min", "Less than 5 min", Images.GetImageStatic(Images.RECORD_PROJECTTASK_ENABLED)));
			oTreeListItems.Add(new TreeListItem(oRootItem, "Greater than 8 hrs", "Greater than 8 hrs", Images.GetImageStatic(Images.RECORD_PROJECTTASK_ENABLED)));
			oTreeListItems.Add(new TreeListItem(oRootItem, "Greater than 10 hrs", "Greater than 10 hrs", Images.GetImageStatic(Images.RECORD_PROJECTTASK_ENABLED)));
			oTreeListItems.Add(new TreeListItem(oRootItem, "Greater than 24 hrs", "Greater than 24 hrs", Images.GetImageStatic(Images.RECORD_PROJECTTASK_ENABLED)));

			return oTreeListItems;
        }

		//
        // TimeOffRequest and TimeOffRequestView
        //
        public List<TreeListItem> BuildTimeOffReasonFilterTreeList(int nShowActive)
        {
			List<TreeListItem> oTreeListItems = new List<TreeListItem>();
			
			//
			// Reasons
			//
            TreeListItem oRootItem = new TreeListItem("Reasons", "Reasons", Images.GetImageStatic(Images.RECORD_TIMEOFFREASON_ENABLED), 0);
            oTreeListItems.Add(oRootItem);

			TimeOffReasonSet oGlobalTimeOffReasonSet = GetGlobalTimeOffReasonSet(false);
            List<TreeListItem> oChildItems = oGlobalTimeOffReasonSet.BuildArrayListByFolder(oRootItem, nShowActive, true);
            oTreeListItems.AddRange(oChildItems);

			return oTreeListItems;				
        }

        //
        // TimeOffRequest and TimeOffRequestView
        //
        public List<TreeListItem> BuildTimeOffStatusFilterTreeList()
		{
            List<TreeListItem> oTreeListItems = new List<TreeListItem>();

            TreeListItem oRootItem = new TreeListItem("Status", "Status", Images.GetImageStatic(Images.RECORD_CATEGORY_ENABLED), 0);
            oTreeListItems.Add(oRootItem);
			
			oTreeListItems.Add(new TreeListItem(oRootItem, "All status", "All status", Images.GetImageStatic(Images.RECORD_CATEGORY_ENABLED)));  
            oTreeListItems.Add(new TreeListItem(oRootItem, "Submitted", "Submitted", Images.GetImageStatic(Images.RECORD_CATEGORY_ENABLED)));  
            oTreeListItems.Add(new TreeListItem(oRootItem, "In progress", "In progress", Images.GetImageStatic(Images.RECORD_CATEGORY_ENABLED)));  
            oTreeListItems.Add(new TreeListItem(oRootItem, "Approved", "Approved", Images.GetImageStatic(Images.RECORD_CATEGORY_ENABLED)));
            oTreeListItems.Add(new TreeListItem(oRootItem, "Not approved", "Not approved", Images.GetImageStatic(Images.RECORD_CATEGORY_ENABLED)));
			
            return oTreeListItems;
        }

		//
        // Special case - sometimes there is NO filter, and we need to create an "Unfiltered" item
        //
		public List<TreeListItem> BuildUnfilteredFreeList(int nShowActive)
        {
            List<TreeListItem> oTreeListItems = new List<TreeListItem>();
			
            TreeListItem oRootItem = new TreeListItem("Remove filter", "Remove filter", Images.GetImageStatic(Images.FILTER), 0);
            oTreeListItems.Add(oRootItem);

            // This is the only child item. Its key "Unfiltered" is what marks the absence of any
            // filter.
            oTreeListItems.Add(new TreeListItem(oRootItem, "Unfiltered", "Unfiltered", Images.GetImageStatic(Images.FILTER)));

            return oTreeListItems;
        }

        #endregion

        #region RPTREPORT METHODS

        /// <summary>
        /// Loads rptdata.dll from this program's assembly directory and builds rptdata.RptReport
        /// with GlobalVars as its only constructor argument. Connection string, user login and
        /// display options are then set on it by name through reflection. Any failure returns null
        /// with the reason in sError.
        /// </summary>
        public Object CreateRptReportIntance(out string sError)
        {
            sError = "";
            try
            {
                string sAssembly = Path.Combine(Globals.AssemblyDirectory(), "rptdata.dll");
                Assembly oAssy = Assembly.LoadFrom(sAssembly);

                // Assembly.LoadFrom throws when the file cannot be loaded, so that case ends in
                // the catch below with a stack trace.
                if (oAssy == null)
                {
                    sError = "Report assembly cannot be loaded.\r\n\r\n" + sAssembly;
                    return null;
                }

                // GetType returns null when the type is missing. CreateInstance then throws, and
                // the catch reports it.
                Type oType = oAssy.GetType("rptdata.RptReport");

                // Create instance
                Object oInstance = Activator.CreateInstance(oType, this.GlobalVars);
                if (oInstance == null)
                {
                    sError = "Report instance cannot be created.\r\n\r\n" + oType.ToString();
                    return null;
                }

                // Set SQL Connection string
                oType.GetMethod("SetSQLConnect").Invoke(oInstance, new Object[] { GlobalVars.sSQLConnect });

                // Set user information
                oType.GetMethod("SetUserLogin").Invoke(oInstance, new Object[] { GlobalVars.UserLogin });
                MethodInfo oMethodInfoSetReportDisplayOptions = oType.GetMethod("SetReportDisplayOptions");
                // The report gets its own ReportDisplayOptions built from
                // PerformOperationsDisplayOptions, not that object itself.
                ReportDisplayOptions oReportDisplayOptionsCopy = new ReportDisplayOptions(this.GlobalVars, PerformOperationsDisplayOptions);
                oMethodInfoSetReportDisplayOptions.Invoke(oInstance, new Object[] { oReportDisplayOptionsCopy });

                return oInstance;
            }
            catch (Exception oException)
            {
                sError = oException.Message + "\r\n\r\n" + oException.StackTrace;
                return null;
            }
        }

        /// <summary>
        /// Returns false with an empty error for a null instance or an empty path. Callers cannot
        /// tell these cases apart by sError alone.
        /// </summary>
        public bool LoadRptReport(Object RptReportInstance, string sReportPathname, out string sError)
        {
            sError = "";
            if (RptReportInstance == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(sReportPathname))
            {
                return false;
            }

            // Load report

            try
            {
                MethodInfo oMethodInfoLoad = RptReportInstance.GetType().GetMethod("Load");
                if (oMethodInfoLoad == null)
                {
                    sError = "RptReport does not have a method named 'Load'";
                    return false;
                }
                // The second slot receives the method's out parameter. Invoke writes it back into
                // this array, so the error text is read from oParams[1] after the call.
                Object[] oParams = new Object[] { sReportPathname, null };
                Object oResult = oMethodInfoLoad.Invoke(RptReportInstance, oParams);
                // The error text is taken only when the method returned a value.
                if (oResult != null)
                {
                    string sExportError = (string)oParams[1];
                    sError = sExportError;
                }

                // A null result counts as failure.
                return oResult != null ? (bool)oResult : false;
            }
            catch (Exception oException)
            {
                sError = oException.Message + "\r\n\r\n" + oException.StackTrace;
                return false;
            }
        }

        public bool ExportRptReport(Object RptReportInstance, string sExportPathname, out string sError)
        {
            sError = "";
            if (RptReportInstance == null)
            {
                return false;
            }

            // Export report (to PDF)

            try
            {
                MethodInfo oMethodInfoExport = RptReportInstance.GetType().GetMethod("Export");
                Object[] oParams = new Object[] { sExportPathname, null };
                // Same calling pattern as Load: the path goes in slot 0 and the error text comes
                // back in slot 1.
                Object oResult = oMethodInfoExport.Invoke(RptReportInstance, oParams);
                if (oResult != null)
                {
                    string sExportError = (string)oParams[1];
                    sError = sExportError;
                }

                return oResult != null ? (bool)oResult : false;
            }
            catch (Exception oException)
            {
                sError = oException.Message + "\r\n\r\n" + oException.StackTrace;
                return false;
            }
        }

        //////////////////////////////////////

        //
        // Caller provides full pathname to use
        //
        public bool ExportRptReport(string sReportPathname, string sExportPathname, out string sError)
        {
            sError = "";

            try
            {
                // The steps stop at the first failure. sError then holds that step's message.
                Object oInstance = CreateRptReportIntance(out sError);
                if (oInstance == null)
                {
                    return false;
                }

                bool bResult = LoadRptReport(oInstance, sReportPathname, out sError);
                if (!bResult)
                {
                    return false;
                }

                bResult = ExportRptReport(oInstance, sExportPathname, out sError);
                if (!bResult)
                {
                    return false;
                }

                return true;
            }
            catch (Exception oException)
            {
                sError = oException.Message + "\r\n\r\n" + oException.StackTrace;
                return false;
            }
        }

        #endregion

        #region CONVERT TO/FROM TABLE TO CSV

        /// <summary>
        /// Only the first table is written. Header names are joined with plain commas, while each
        /// row's values go through Globals.ArrayToCsv.
        /// </summary>
        public string ConvertTableToCsv()
        {
            if (this.Tables == null || this.Tables.Count == 0 || this.Tables[0] == null)
            {
                return "";
            }

            DataTable oTable = this.Tables[0];

            // Create CSV with header row using column names
            StringBuilder oStringBuilder = new StringBuilder();
            
            // Add header row
            string[] aColumnNames = oTable.Columns.Cast<DataColumn>()
                                         .Select(column => column.ColumnName)
                                         .ToArray();
            oStringBuilder.AppendLine(string.Join(",", aColumnNames));

            // Add data rows
            foreach (DataRow oRow in oTable.Rows)
            {
                // DBNull values become empty fields, so a pasted copy sets those columns to empty
                // text rather than null.
                string sRowData = Globals.ArrayToCsv(oRow.ItemArray.Select(field => field.ToString()).ToArray());
                oStringBuilder.AppendLine(sRowData);
            }

            return oStringBuilder.ToString();
        }

		//
		// Used to convert SQLRECORDSETS to CSV (used by common copy and paste function)
		// Contains a multipart format, where 3 lines are used for each recordset: RecordsetName,Columns,Values
		//
        public static string ConvertRecordsetsToCsv(List<BaseDataSet> SelectedRecordsets)
        {
            // Sets that are null, or whose table gives no CSV, are left out. The result is empty
            // when nothing qualifies.
            if (SelectedRecordsets == null || SelectedRecordsets.Count == 0)
            {
                return "";
            }
			
			string sTotalFields = "";
			
			foreach (BaseDataSet oSelectedRecordset in SelectedRecordsets)
            {
                if (oSelectedRecordset != null)
                {
					string sResult = oSelectedRecordset.ConvertTableToCsv();
					if (!string.IsNullOrEmpty(sResult))
					{
						// Each table is written as its type name line, then the header line, then
						// the data lines. A set whose table gives an empty result writes nothing
						// at all, not even its name line.
						sTotalFields += oSelectedRecordset.GetType()?.ToString() + "\r\n";
						sTotalFields += sResult;
					}
                }
            }			
			
			return sTotalFields;
        } 

        #region CONVERT FROM CSV TO TABLE

		// Paste format with name on first line, to allow reliable multi-part clipboard pasting
		//FORMAT
		// RECORDSET_TYPE_NAME
		// COLUMN_NAME<COMMA>COLUMN_NAME<COMMA>COLUMN_NAME	    
		// DATA_VALUE<COMMA>DATA_VALUE<COMMA>DATA_VALUE

        //
        // Convert CSV data to RECORDSETS
        //
        public List<BaseDataSet> ConvertCsvToRecordsets(string sFormat, string sCsvData)
        {
			// Returns an empty list for empty input or any format other than
			// PASTE_FMT_RECORDSETCSV.
			List<BaseDataSet> oRecordsets = new List<BaseDataSet>();
			
			// Split into lines for processing
            List<string> asLines = Globals.StringToLines(sCsvData);
			
			if (asLines == null || asLines.Count == 0)
			{
				return oRecordsets;				
			}
					
			//
			// All data is a recordset, anything else should have been filtered prior
			//
	        
			if (sFormat == PASTE_FMT_RECORDSETCSV)
			{
				// Each recordset takes exactly three lines: type name, column names, values.
				// ConvertRecordsetsToCsv writes one line per table row after the header, so only a
				// recordset holding a single row lines up with this step of three. Extra rows
				// shift every following group.
				for (int nLine = 0; nLine < asLines.Count; nLine += 3)
				{
					// Create reasonable defaults if lines are missing components
					string recordsetType = nLine < asLines.Count ? asLines[nLine] : "";
					string columnsLine = (nLine + 1) < asLines.Count ? asLines[nLine + 1] : "";
					string valuesLine = (nLine + 2) < asLines.Count ? asLines[nLine + 2] : "";
					
					// A group with any empty line is skipped, but the loop still advances by
					// three. A trailing partial group (for example only a type line) yields
					// nothing.
					if (!string.IsNullOrEmpty(recordsetType) && !string.IsNullOrEmpty(columnsLine) && !string.IsNullOrEmpty(valuesLine))
					{
                        //
						// Create a new recordset of this type before adding the data to it..
                        //
                        string sType = recordsetType.Trim();
						string sColumnNames = columnsLine.Trim();
						string sColumnValues = valuesLine.Trim();
					
						// The type name comes straight from the pasted text. When no object can be
						// created for it, the group is dropped and the remaining groups are still
						// read.
						BaseDataSet oRecordset = (BaseDataSet)Globals.CreateObjectFromTypeWithGlobalVars(sType, GlobalVars);
						if (oRecordset != null)
						{
							// Create a new GUID to replace the old one
                            string sNewGUID = System.Guid.NewGuid().ToString().ToUpper();

                            // Set the recordset's info we parsed out. We set the new row's data values here
                            oRecordset.CreateRecord();
							// CreateRecord must run before FillFromCsv so the pasted values land
							// in a fresh row. The GUID is set after the fill, so any GUID column
							// carried in the CSV is always overwritten. Without that, pasting the
							// same clipboard twice would insert two rows with one GUID.
							oRecordset.FillFromCsv(sColumnNames, sColumnValues);
                        
							// Set our new NEW GUID into the row (this is what protects us against double-pasting issues)
							oRecordset.SetValue("GUID", sNewGUID);
							
							//
							// Specify the data has been modified - which causes recordset to be inserted into the database
							// if that's what the operator does with it..
							//
							oRecordset.SetModified();							
							
							// Every returned set is marked modified with a new GUID. Nothing is
							// written to the database here.
							oRecordsets.Add(oRecordset);
						}
					}
				}
			}
			
			return oRecordsets;
		}

		//
        // Fill the current record - given the column names and the values as CSV, in form of
        // GUID,SYNCID,FILTER_DISTCODE,FILTER_QBNAME,FIRST_NAME etc
        // VALUE,VALUE,VALUE,VALUE,VALUE etc..
        //
        public void FillFromCsv(string sDbColumns, string sValues)
        {
            // Empty column or value text leaves the current record unchanged.
            if (string.IsNullOrEmpty(sDbColumns))
            {
                return;
            }
            if (string.IsNullOrEmpty(sValues))
            {
                return;
            }

            string[] aDataColumns = Globals.SplitFields(sDbColumns, ',');
            string[] aFieldData = Globals.SplitFields(sValues, ',');

            // Validate arrays
            if (aDataColumns == null || aDataColumns.Length == 0)
            {
                return;
            }
            if (aFieldData == null || aFieldData.Length == 0)
            {
                return;
            }

            // Iterate through columns and set values
            for (int nColumn = 0; nColumn < aDataColumns.Length; nColumn++)
            {
                string sColumn = aDataColumns[nColumn];
                // Missing trailing values become empty strings, and extra values are ignored.
                // Columns "GUID,NAME,CODE" with values "A,B" set CODE to "".
                string sValue = nColumn < aFieldData.Length ? aFieldData[nColumn] : "";

                // Empty column names are skipped, so a doubled comma in the header sets nothing
                // for that position.
                if (!string.IsNullOrEmpty(sColumn))
                {
                    SetValue(sColumn, sValue);                    
                }
            }
        }

		#endregion

        #endregion

        #region Feature checking

        //
        // Advanced project management features specifically for ProjectTask, Wbs and ProjectDependency
		// It is not possible for UserSetAuthorize to know about this
        //
        public bool HasAdvancedProjectManagementFeature()
        {
            // With no logged-in user, the feature is reported as missing.
            string sUserId = (GlobalVars != null && GlobalVars.UserLogin != null) ? GlobalVars.UserLogin.sUserId : "";

            if (string.IsNullOrEmpty(sUserId))
            {
                return false;
            }

            UserSet oUserSet = GetUserSet(sUserId, false);
            if (oUserSet == null)
            {
                return false;
            }

            return oUserSet.HasFeature(Globals.UF_APM, true);
        }

		//
        // Diagnostics features specifically for ABSLOGEVENT (and possibly others like ABSTIMER)
		// It is not possible for UserSetAuthorize to know about this
        //
        public bool HasDiagnosticsSpecialFeature()
        {
            // With no logged-in user, the feature is reported as missing.
            string sUserId = (GlobalVars != null && GlobalVars.UserLogin != null) ? GlobalVars.UserLogin.sUserId : "";

            if (string.IsNullOrEmpty(sUserId))
            {
                return false;
            }

            UserSet oUserSet = GetUserSet(sUserId, false);
            if (oUserSet == null)
            {
                return false;
            }

            return oUserSet.HasFeature(Globals.UF_DIA, true);
        }

        #endregion

        #region DATAHELPER

        //
        // Return extra information about what this CONTENTTYPE supports (grid screens,  charts, calendar screen, reporting etc)
        //
        public static Type GetRecordInfoFromContentType(string sContentType, 
													    out bool bGrid, 
														out bool bChart, 
														out bool bCalendar, 
														out bool bReport)
        {
			// Out parameters must be set before the try..catch so that,
			// if nothing is set there, we have something to work with..
			bGrid = false;
			bChart = false;
			bCalendar = false;
			bReport = false;
			
            try
            {
                CONTENTTYPE eContentType;
                // The TryParse result is ignored. An unknown, empty or null name leaves
                // eContentType at the enum's zero value, and that value is what gets looked up.
                // Numeric strings such as "3" also parse.
                Enum.TryParse(sContentType, out eContentType);

                Type oClassType = GetRecordInfoFromContentType(eContentType,
                                                               out bGrid,
                                                               out bChart,
                                                               out bCalendar,
                                                               out bReport);

                return oClassType; 
			}
            catch (Exception)
            {
				 // On an exception the caller gets null as the type.
				 return null;
            }
        }

        #endregion


	}
	
}
