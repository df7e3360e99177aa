/*
 * Keeps the application's categories, which hold a name, description, active flag, client rate,
 * salary rate and folder, in the Categories table through an OLE DB adapter. The constructor sets
 * the table settings and the adapter commands that the inherited load and save logic runs. Saving
 * a change to either rate starts a background thread that recalculates the costs of time logs and
 * project tasks for that category. The rest of the class feeds the shared UI: context menus and
 * their actions, grid columns and filters, folder grouping, and property-grid descriptors.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Data;
using System.Threading;
using System.Windows.Forms;

namespace cysafen
{
    public class CategorySet : BaseDataSet
    {
	    /// <summary>
	    /// Every instance gets its own commands bound to the inherited connection, so the helper
	    /// CategorySet objects created inside the methods below each read and write on their own.
	    /// </summary>
	    public CategorySet(GlobalVars gv) : base(gv)
	    {
		    sDbTable				= "Categories";
		    sDbNameColumn			= "Name";
		    bEnsureUniqueName		= true;
		    sImageName				= Images.RECORD_CATEGORY_ENABLED;
		    sDisplayName			= "Category";
		    sDisplayDesc			= "Classification for time and expenses";
		    sDbOrderBy				= "Categories.[Name]";
		    sAllItems				= "All categories";

			// Only users with the admin-objects right can use the properties action on a category.
			nUIActionPropertiesRequiresRight = UserSet.UR_ADMIN_OBJECTS;


            // The default select loads every category sorted by name, and it runs no filter of its
            // own.
            SelectCommand		= new System.Data.OleDb.OleDbCommand("SELECT * FROM Categories ORDER BY Name", this.Connection);
            SelectCommand.CommandTimeout = 30;

            this.UpdateCommand = new System.Data.OleDb.OleDbCommand();
            // OLE DB binds '?' markers by position and not by name, so the parameters below must
            // be added in the same order as the markers; GUID comes last because it fills the
            // WHERE marker. Created is not in the SET list, so an update keeps the original
            // creation time.
            this.UpdateCommand.CommandText = "UPDATE Categories SET Modified = ?, Name = ?, [Desc] = ?, Active = ?, Rate = ?, H" +
                "ourlyRate = ?, ProjectID = ?, SubsystemID = ?, UserID = ?, Folder = ? WHERE (GUID" +
                " = ?)";
            this.UpdateCommand.Connection = this.Connection;
            // Each parameter's last argument is the DataRow column that the adapter copies into it
            // for each changed row.
            this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Modified", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Modified"));
            this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Name", System.Data.OleDb.OleDbType.VarWChar, 255, "Name"));
            this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Desc", System.Data.OleDb.OleDbType.VarWChar, 255, "Desc"));
            this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Active", System.Data.OleDb.OleDbType.Integer, 4, "Active"));
            this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Rate", System.Data.OleDb.OleDbType.Currency, 8, "Rate"));
            this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("HourlyRate", System.Data.OleDb.OleDbType.Currency, 8, "HourlyRate"));
            this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ProjectID", System.Data.OleDb.OleDbType.VarWChar, 255, "ProjectID"));
            this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("SubsystemID", System.Data.OleDb.OleDbType.VarWChar, 255, "SubsystemID"));
            this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("UserID", System.Data.OleDb.OleDbType.VarWChar, 255, "UserID"));
            this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Folder", System.Data.OleDb.OleDbType.VarWChar, 255, "Folder"));
            this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID", System.Data.OleDb.OleDbType.VarWChar, 255, "GUID"));

            this.InsertCommand = new System.Data.OleDb.OleDbCommand();
            // The twelve columns here line up one-to-one with the twelve parameters added next,
            // and they go in the same order.
            this.InsertCommand.CommandText = "INSERT INTO Categories ([GUID], [Created], [Modified], [Name], [Desc], [Active], " +
                "[Rate], [HourlyRate], [ProjectID], [SubsystemID], [UserID], [Folder]) VALUES (?, ?" +
                ", ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
            this.InsertCommand.Connection = this.Connection;
            this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID", System.Data.OleDb.OleDbType.VarWChar, 255, "GUID"));
            this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Created", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Created"));
            this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Modified", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Modified"));
            this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Name", System.Data.OleDb.OleDbType.VarWChar, 255, "Name"));
            this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Desc", System.Data.OleDb.OleDbType.VarWChar, 255, "Desc"));
            this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Active", System.Data.OleDb.OleDbType.Integer, 4, "Active"));
            this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Rate", System.Data.OleDb.OleDbType.Currency, 8, "Rate"));
            this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("HourlyRate", System.Data.OleDb.OleDbType.Currency, 8, "HourlyRate"));
            this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ProjectID", System.Data.OleDb.OleDbType.VarWChar, 255, "ProjectID"));
            this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("SubsystemID", System.Data.OleDb.OleDbType.VarWChar, 255, "SubsystemID"));
            this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("UserID", System.Data.OleDb.OleDbType.VarWChar, 255, "UserID"));
            this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Folder", System.Data.OleDb.OleDbType.VarWChar, 255, "Folder"));

            this.DeleteCommand = new System.Data.OleDb.OleDbCommand();
            // Rows are matched by GUID only, so a delete removes exactly the row with that key.
            this.DeleteCommand.CommandText = "DELETE FROM Categories WHERE ([GUID] = ?)";
            this.DeleteCommand.Connection = this.Connection;
            this.DeleteCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID", System.Data.OleDb.OleDbType.VarWChar, 255, "GUID"));

            // The adapter must hold all four commands before the inherited code fills or saves, or
            // that operation has no command to run.
            this.DataAdapter.SelectCommand = this.SelectCommand;
            this.DataAdapter.UpdateCommand = this.UpdateCommand;
            this.DataAdapter.InsertCommand = this.InsertCommand;
            this.DataAdapter.DeleteCommand = this.DeleteCommand;
        }
		protected override BaseDataSet CreateInstance() { return new CategorySet(this.GlobalVars); }
        /// <summary>
        /// The Name column is checked against reserved keywords.
        /// </summary>
        protected override List<string> GetReservedKeywordCheckFields()
        {
	        return new List<string> { "Name" };
        }
        /// <summary>
        /// Fills in defaults for a new record: it starts active, and both rates start at 100.
        /// </summary>
        public override void InitRowEnd(ref DataRow NewRow)
        {
            NewRow["Active"]	= "1";
            NewRow["Rate"]		= "100";
            NewRow["HourlyRate"]= "100";
        }
        /// <summary>
        /// Saves first, then looks at whether Rate or HourlyRate changed. For example, an edit to
        /// only the description skips the cost recalculation, while a client rate change from 100
        /// to 120 starts it.
        /// </summary>
        public override void Update() 
        {
            base.Update();

		    if (HasColumnChanged("Rate") || HasColumnChanged("HourlyRate"))
		    {
		        UpdateTimelogAndTaskCostValuesInNewThread();
		    }
        }
	    //*************************************************************
	    public void UpdateTimelogAndTaskCostValuesInNewThread() 
	    {
		    // The GUID is read here on the calling thread and passed into the thread as a plain
		    // string.
		    string sCategoryGUID = GetGUID();
		    Thread t = new Thread(() => RunInThreadUpdateTimelogAndTaskCostValues(sCategoryGUID));
		    // The thread is started and never joined, so Update returns before the cost values are
		    // recalculated.
		    t.Start();
	    }
	    //*************************************************************
	    public void RunInThreadUpdateTimelogAndTaskCostValues(string sCategoryGUID)
	    {
		    GetGlobalCategorySet(true);
		    // The category id is read before the thread starts, and both cost updates below use it.
		    ArrayList al_ChangedTimelogRowGUIDS	= new ArrayList();
		    ArrayList al_ChangedTaskRowGUIDS	= new ArrayList();

		    TaskSet ts = new TaskSet(this.GlobalVars);
		    ProjectTaskSet sts = new ProjectTaskSet(this.GlobalVars);

		    // The TaskSet pass returns the GUIDs of the time log rows it changed, and the
		    // ProjectTaskSet pass returns the GUIDs of the task rows it changed.
		    ts.UpdateCostValuesForCategories(sCategoryGUID, out al_ChangedTimelogRowGUIDS);
		    sts.UpdateCostValuesForCategories(sCategoryGUID, out al_ChangedTaskRowGUIDS);

		    // Just in case any project tasks were not changed by the category values being affected,
		    // call update project tasks

		    ArrayList al_OnlyProjectTaskGuids = new ArrayList();
		    // Keeps the GUIDs from the first list that are missing from the second. For example,
		    // {A, B, C} against {B} leaves {A, C}. IndexOf compares the strings by value and is
		    // case-sensitive.
		    foreach(string sGUID in al_ChangedTimelogRowGUIDS)
		    {
			    if (al_ChangedTaskRowGUIDS.IndexOf(sGUID) < 0)
			    {
				    al_OnlyProjectTaskGuids.Add(sGUID);
			    }
		    }

		    // A new ProjectTaskSet instance is used for this final pass instead of reusing sts.
		    ProjectTaskSet ts2 = new ProjectTaskSet(this.GlobalVars);
		    ts2.UpdateCostValuesByIds(al_OnlyProjectTaskGuids);
	    }

	    //*************************************************************
	    public bool VerifyCategoryId(string sCategoryId)
	    {
		    // A null or empty id is rejected before any lookup.
		    if (String.IsNullOrEmpty(sCategoryId))
			    return false;

		    // Gives true only when a category record is found for the id.
		    if (GetCategorySet(sCategoryId, false) != null)
			    return true;

		    return false;
	    }

	    //*************************************************************
		public string GetFirstCategoryId()
		{
			// Returns "" when the table is not loaded or has no rows; otherwise it returns the
			// GUID value of this set's current record.
			if (Tables[sDbTable] != null && Tables[sDbTable].Rows.Count > 0)
				return GetValue("GUID");

			return "";
		}
	    //*************************************************************
		public string QueryDefaultCategoryId()
		{
		    // Query the "Daily Work" category.  If it doesn't exist, use the first category.
		    string sId = new CategorySet(GlobalVars).QueryByName("Daily Work");

			// A null or empty result both count as "Daily Work" not existing.
			if (sId == null || sId.Length == 0)
				sId = GetGlobalCategorySet(false).GetFirstCategoryId();

			return sId;
		}
		/// <summary>
		/// Looks up the two rates of the category given by the id and converts them from strings.
		/// dBillingRate takes the client Rate and dSalaryRate takes HourlyRate.
		/// </summary>
		public void GetBillingRates(string sCategoryID, ref double dBillingRate, ref double dSalaryRate)
		{
			string s1 = GetValue(sCategoryID, "Rate");
			string s2 = GetValue(sCategoryID, "HourlyRate");

			dBillingRate	= Globals.StringToDouble(s1);
			dSalaryRate		= Globals.StringToDouble(s2);
		}
        //*************************************************************
			public double GetClientRate()
			{
				return GetValueAsDouble("Rate");
			}
	        //*************************************************************
		    public double GetSalaryRate()
		    {
			    return GetValueAsDouble("HourlyRate");
		    }
	        //*************************************************************
		    public bool GetActive()
		    {
			    return GetValueAsBool("Active");
		    }
		    public void SetActive(object obj)
		    {
		        // The initial true is always overwritten: a bool is used as it is, and any other
		        // object goes through Globals.StringToBool.
		        bool b = true;

		        if (obj is bool)
			        b = (bool)obj;
		        else
			        b = Globals.StringToBool(obj);

			    SetValue("Active", b);
		    }
		    /// <summary>
		    /// The name is made unique before the record is created, and the new record is saved at
		    /// once and returned as a loaded CategorySet.
		    /// </summary>
		    public BaseDataSet CreateNewCategory(string sNewName)
		    {
			    // Create a new record in the category table
			    sNewName = new CategorySet(GlobalVars).QueryUniqueName(sNewName);

			    CategorySet cs = new CategorySet(GlobalVars);
			    cs.CreateRecord();
			    cs.SetValue("Name", sNewName);
			    cs.Update();

			    return cs;
		    }
		    //*************************************************************
		    public override BaseDataSet UIActionCreateNewRecord(string sName, DateTime NewStart, string sUserId)
		    {
		        // An empty user id is replaced by the first admin user's id.
		        if (string.IsNullOrEmpty(sUserId))
		        {
		            UserSet us = new UserSet(GlobalVars);
			        sUserId = us.QueryFirstAdminUserId();
		        }

			    // Create a new record in the category table
                if (string.IsNullOrEmpty(sName))
                    sName = "New category";

                CategorySet cs = new CategorySet(GlobalVars);
			    cs.CreateRecord();
                cs.SetValue("Name", sName);
                cs.Update();

			    return cs;
		    }
		    public void RenameAndUpdate(string sNewName)
		    {
			    string sRenamedName = GetName();

			    // The comparison ignores case, so renaming "Travel" to "travel" returns without
			    // saving anything.
			    if(String.Compare(sRenamedName, sNewName, true) == 0)
				    return;

			    // An empty new name turns into a copy name. For example, "Travel" becomes "Travel
			    // - copy", and that name is then made unique like any other.
			    if (String.IsNullOrEmpty(sNewName))
				    sNewName = sRenamedName + " - copy";

			    sRenamedName = new CategorySet(GlobalVars).QueryUniqueName(sNewName);

			    SetValue("Name", sRenamedName);

			    Update();
		    }
		    //*************************************************************
		    public string Duplicate(string sNewName)
		    {
			    // Returns "" when there is no source row to copy; it also returns "" when the new
			    // record could not be created.
			    if (Tables[sDbTable] == null)
				    return "";

			    if (Tables[sDbTable].Rows.Count == 0)
				    return "";

			    // Create a new record in the category table
			    sNewName = new CategorySet(GlobalVars).QueryUniqueName(sNewName);

			    CategorySet ss2 = new CategorySet(GlobalVars);
			    // CreateRecord returns the GUID of the new row, and the row is then filled by
			    // copying this set's first row.
			    string sNewGUID = ss2.CreateRecord();

			    if (ss2.Tables[ss2.sDbTable] == null || ss2.Tables[ss2.sDbTable].Rows.Count == 0)
				    return "";

			    // Copy all of the columns to the new row
			    DateTime d;
			    d = DateTime.Now;
			    // Created and Modified are written as local date and time text, built from the
			    // short date plus the long time.
			    string sDateTime = d.ToShortDateString() + " " + d.ToLongTimeString();

                BaseDataSet bds = new BaseDataSet(this.GlobalVars);
			    // This second uniqueness check is given the new GUID as well as the table name.
			    sNewName = bds.QueryUniqueName(sNewName, sNewGUID, sDbTable);

			    // The whole row is copied first. Then GUID, Created and Modified are overwritten,
			    // because a copied GUID would make the new row collide with its source. The order
			    // matters: writing them before the copy would lose them.
			    ss2.Tables[ss2.sDbTable].Rows[0].ItemArray	= Tables[sDbTable].Rows[0].ItemArray;
			    ss2.Tables[ss2.sDbTable].Rows[0]["GUID"]	= sNewGUID;
			    ss2.Tables[ss2.sDbTable].Rows[0]["Created"]	= sDateTime;
			    ss2.Tables[ss2.sDbTable].Rows[0]["Modified"]= sDateTime;

			    // The name is set after the row copy so that the source name does not carry over.
			    ss2.SetValue("Name", sNewName);
			    ss2.Update();

			    return ss2.GetGUID();
		    }
		    //*************************************************************
		    public override string GetScriptValue(string sScriptId, BaseDisplayOptions DisplayOptions)
		    {
			    try
			    {
				    // Both an empty script id and an unknown script give "", so a blank value
				    // shows instead of an error.
				    if (String.IsNullOrEmpty(sScriptId))
					    return "";

				    ScriptSet ss = GetScriptSet(sScriptId, false);
				    if (ss == null)
					    return "";

				    if (!ss.CheckAvailableToLoggedInUser())
					    return "Unavailable to this user";

				    ss.Options					= DisplayOptions;
				    // The script gets this record's GUID as its temporary category id before it
				    // runs against this set.
				    ss.sScriptTempCategoryId	= GetValue("GUID");
				    return ss.Run(this);
			    }
			    catch(System.Exception ex)
			    {
				    // Any failure comes back as the exception message, which then shows as the
				    // script's value instead of being thrown to the caller.
				    return ex.Message;
			    }
		    }

            public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
            {
	            List<MenuCmdItem> cmds = new List<MenuCmdItem>();
	            // Without a current record the menu is empty, and even the base items are not
	            // added.
	            if (!HasRecord())
		            return cmds;

			    MenuCmdItem main = new MenuCmdItem("Category: " + GetName(), Images.RECORD_CATEGORY_ENABLED);

			    main.Items.Add(new MenuCmdItem("Properties"		, Images.PROPERTIES_ENABLED	, SelectedRecordset, this, null));
                main.Items.Add(new MenuCmdItem("New category"	, Images.ADD, this, typeof(CategorySet), null));

                // The Rename and Duplicate prompts are prefilled with the current name, and for
                // Duplicate the name gets a " - Copy" suffix; PerformMenuItem later reads the
                // value the user entered.
                main.Items.Add(new MenuCmdItem("Rename", null, SelectedRecordset, this,
                    Prompt.PromptForValue("Rename Category", "Enter a new name to proceed.", GetName())));

                main.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this,
                    Prompt.SimpleYesNoConfirmation("Delete Category", string.Format("Are you sure you want to delete the category?" 
                    + "\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?", GetName()))));

                main.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this,
                    Prompt.PromptForValue("Duplicate Category", "Are you sure you want to duplicate this category?" 
                    + "\r\nEnter a new name to proceed.", GetName() + " - Copy")));

                // A MenuCmdItem with the text "-" serves as the separator.
                main.Items.Add(new MenuCmdItem("-", ""));

			    AddNewTimeLogWindowLast30Days(main);

	            cmds.Add(main);

	            List<MenuCmdItem> dataItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
	            // The base items are added after their own separator, but only when there are
	            // some, so a menu with no base items does not end in a separator.
	            if (dataItems != null && dataItems.Count > 0)
	            {
		            cmds.Add(new MenuCmdItem("-", ""));
		            cmds.AddRange(dataItems);
	            }

	            return cmds;
            }
            private void AddNewTimeLogWindowLast30Days(MenuCmdItem Menu)
            {
	            // Builds a menu item that opens a time log grid filtered to this category and to
	            // the last 30 days.
	            MenuCmdItem ItemLast30Days		= new MenuCmdItem("New Window: Time logs, last 30 days", "");
	            NewWindowInfo nw1				= new NewWindowInfo();
	            RecordsetGridDisplayOptions o1	= new RecordsetGridDisplayOptions(GlobalVars);

	            o1.SetFilterValue("Categories", GetGUID());
	            o1.SetFilterValue("Date range", "Last 30 days");

	            // A new uppercase GUID makes each window's content description distinct, so
	            // choosing the item again gives a different window key.
	            string sWindow	= Guid.NewGuid().ToString().ToUpper();
	            nw1.Recordset				= new TaskSet(GlobalVars);
	            nw1.DisplayOptionsOptions	= o1;
	            nw1.sTitle					= "Time logs";
	            nw1.ContentType				= CONTENTTYPE.TIMELOGGRID;
	            nw1.sContentDescription		= CONTENTTYPE.GRIDWINDOW.ToString() + "-" + sWindow;

	            ItemLast30Days.NewWindowInfo = nw1;
	            ItemLast30Days.TargetRecordset = this;
	            ItemLast30Days.SenderRecordset = this;

	            Menu.Items.Add(ItemLast30Days);
            }
            /// <summary>
            /// With no record selected, the only command offered is creating a category.
            /// </summary>
            public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
            {
	            return new List<MenuCmdItem>
	            {
		            new MenuCmdItem("New category", Images.ADD, this, typeof(CategorySet), null)
	            };
            }

		    public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, 
			    out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
		    {
			    // sNewRecordId defaults to the current GUID, and only Duplicate replaces it with
			    // the copy's GUID, which is "" when the copy failed.
			    PostProcessMenuCmdItem	= null;
			    sNewRecordId			= GetGUID();
			    string sRecordId		= GetGUID();
			    string sName			= GetName();

			    switch (sMenuText)
			    {
			    case "Duplicate":
				    // A prompt value is used only if one was entered and it is not empty;
				    // otherwise the current name is used. For Rename this means RenameAndUpdate
				    // sees the same name and returns without saving.
				    if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !String.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
					    sName = MenuCmdItem.Prompt.sValue;

				    sNewRecordId = Duplicate(sName);
				    break;

			    case "Rename":
	                if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !String.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
		                sName = MenuCmdItem.Prompt.sValue;

				    RenameAndUpdate(sName);
				    break;

			    default:
				    // Any other menu text, including Properties and Delete, is left to the base
				    // class.
				    base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
				    break;
			    }

		    }

        /// <summary>
        /// Filters the grid by the Created date range and by item name against Categories.[Name],
        /// and both helpers add their conditions to sWhere.
        /// </summary>
        public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
        {
            string sWhere	= "";

		    DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Created"), "Categories.Created", ref sWhere);
		    AddItemNameWhereClause(DisplayOptions.GetFilterValue("Item name"), "Categories.[Name]", ref sWhere);

		    return sWhere;
        }

        /// <summary>
        /// The category grid sorts by name in ascending order by default.
        /// </summary>
        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            GridColumns c			= base.InitializeGridColumns(Options);
            c.sSortDbColumn			= "Categories.[Name]";
            c.bSortAscending		= true;
            this.sDbNameColumn		= "Name";

		    return c;
        }
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
	        // The column list is built from the property descriptors and then cut down to what the
	        // logged-in user may see.
	        List<GridColumn> all = CreateGridColumnsFromPropertyDescriptors();

	        UserSet us = new UserSet(GlobalVars);
	        bool bHourlyRate = us.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_COSTS_SALARY);
	        bool bRate = us.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_COSTS_CLIENT);

	        // The "Assign to users" column stays visible but cannot be used for sorting.
	        GridColumn assign = FindGridColumnByDbName(all, "Assign_Property");
	        if (assign != null)
		        assign.bCanSortBy = false;

	        // Users without the salary-cost right lose the HourlyRate column, and users without
	        // the client-cost right lose the Rate column.
	        if (!bHourlyRate)
		        RemoveGridColumnByDbName(all, "HourlyRate");

	        if (!bRate)
		        RemoveGridColumnByDbName(all, "Rate");

	        return all;
        }
        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
	        // Name and Desc are added to the base default columns.
	        List<GridColumn> gc = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);
	        FindAndAddGridColumnByDbColumn(AllGridColumns, gc, "Categories.[Name]");
	        FindAndAddGridColumnByDbColumn(AllGridColumns, gc, "Categories.[Desc]");

	        return gc;
        }
        public override string GetDbColumnFromProperty(string sProperty)
        {
	        // Active_Property is a computed property, so here it is mapped to the real
	        // Categories.Active column.
	        if (sProperty == "Active_Property")
		        return "Categories.Active";

	        return base.GetDbColumnFromProperty(sProperty);
        }
	    public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect)
	    {
		    // Folder is always added to the select so that the folder grouping has its value even
		    // though the column is hidden. The text starts with a comma, so sSelect must already
		    // list at least one column.
		    sSelect += ",\r\n    Categories.Folder";
	    }


		public override void InsertSummaryRows(RecordsetGridDisplayOptions Options) 
		    {
			    // Rebuild all nodes
			    RebuildRecordHierarchyByFolder();
		    }
		    public override void GetHiddenGroupColumns(out ArrayList HiddenColumns, bool bGroupRecords, bool bTotalsAtTop)
		    {
			    HiddenColumns = new ArrayList();

			    // Folder only drives the grouping and is hidden in group mode.
			    HiddenColumns.Add("Categories.Folder");
		    }
		    public override DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
		    {
			    DataGridViewAttributes att = base.GetDataGridViewAttributes(bGroupRecords, bTotalsAtTop);

			    // Both the qualified and the plain column names are hidden, which covers either
			    // naming that the grid may use.
			    att.HiddenColumns.Add("Categories.Folder");
			    att.HiddenColumns.Add("Folder");

			    return att;
		    }


        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            // Active_Property is handled here and shown as a real bool, while every other property
            // goes to the base class.
            if (sDbColumn == "Active_Property")
                return GetActive();

            return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
        }
        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            // The edited value goes through SetActive, which accepts either a bool or a value that
            // Globals.StringToBool can convert.
            if (sDbColumn == "Active_Property")
                SetActive(obj);

            else 
                base.SetPropertyObjectValue(DisplayOptions,sDbColumn,obj);
        }
        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
	    {
		    // Properties are grouped into "Name and Description" (1), "Billing" (2) and "Extras"
		    // (3), and PropertyOrderAttribute sets their order inside each group.
		    List<RecordsetPropertyDescriptor> all = base.GetPropertyDescriptors();

		    all.Add(new RecordsetPropertyDescriptor(this, "Name", "[Name]", 
			    new CategorySorterAttribute("Name and Description", 1, 15),
			    new System.ComponentModel.DescriptionAttribute("Name"),
			    new System.ComponentModel.BrowsableAttribute(true),
			    new PropertyOrderAttribute(1)));

		    all.Add(new RecordsetPropertyDescriptor(this, "Description", "[Desc]", 
			    new CategorySorterAttribute("Name and Description", 1, 15),
			    new System.ComponentModel.DescriptionAttribute("Description"),
			    new System.ComponentModel.BrowsableAttribute(true),
			    new PropertyOrderAttribute(2)));

		    // Active is typed as Boolean and shown through YesNoConverter, and it reads and writes
		    // through Active_Property above.
		    all.Add(new RecordsetPropertyDescriptor(this, "Active", "Active_Property", 
			    new CategorySorterAttribute("Name and Description", 1, 15),
			    new System.ComponentModel.DescriptionAttribute("Is the category in use"),
			    new System.ComponentModel.BrowsableAttribute(true),
			    new PropertyOrderAttribute(3),
			    new ColumnValueTypeAttribute(typeof(System.Boolean)),
			    new System.ComponentModel.TypeConverterAttribute(typeof(YesNoConverter))));

		    all.Add(new RecordsetPropertyDescriptor(this, "Assign to users", "Assign_Property", 
			    new CategorySorterAttribute("Name and Description", 1, 15),
			    new System.ComponentModel.DescriptionAttribute("Which users can see and use this item"),
			    new System.ComponentModel.BrowsableAttribute(true),
			    new PropertyOrderAttribute(4)));




		    // Both rates are formatted with the "C" currency format string through
		    // FormattedDoubleConverter.
		    all.Add(new RecordsetPropertyDescriptor(this, "Client rate", "Rate", 
			    new CategorySorterAttribute("Billing", 2, 15),
			    new System.ComponentModel.DescriptionAttribute("Client rate for billing customers"),
			    new System.ComponentModel.BrowsableAttribute(true),
			    new PropertyOrderAttribute(1),
			    new FormattedDoubleFormatString("C"),
			    new System.ComponentModel.TypeConverterAttribute(typeof(FormattedDoubleConverter))));

		    all.Add(new RecordsetPropertyDescriptor(this, "Salary rate", "HourlyRate",
			    new CategorySorterAttribute("Billing", 2, 15),
			    new System.ComponentModel.DescriptionAttribute("Salary rate for paying employees"),
			    new System.ComponentModel.BrowsableAttribute(true),
			    new PropertyOrderAttribute(2),
			    new FormattedDoubleFormatString("C"),
			    new System.ComponentModel.TypeConverterAttribute(typeof(FormattedDoubleConverter))));



		    all.Add(new RecordsetPropertyDescriptor(this, "Folder", "Folder_Property", 
			    new CategorySorterAttribute("Extras", 3, 15),
			    new System.ComponentModel.DescriptionAttribute("Organize by folder"),
			    new System.ComponentModel.BrowsableAttribute(true),
			    new PropertyOrderAttribute(1)));

		    return all;
	    }
    }
}
