/*
 * Adds database helpers to the record set: setting a record's folder and user assignments, parsing
 * "start~finish" time-period column names, summing hours, cost and expenses, and building trees of
 * records from parent links. Most Query methods build SQL text from sDbTable, sDbNameColumn and
 * caller values, doubling single quotes in the values. They point DataAdapter.SelectCommand at it,
 * call Fill and return the row count of Tables[sDbTable]; callers then read the loaded rows, as
 * QueryByName does through GetValue. Totals go through new TaskSet or ExpenseSet instances.
 * Updates that touch other tables use a separate BaseDataSet per statement, so this instance's
 * loaded rows stay as they were. The folder methods treat "A:B:C" as a path whose segments are
 * joined by colons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

namespace cysafen
{
    public partial class BaseDataSet
    {
        /// <summary>
        /// Accepts either a raw string or a FolderProperty; any other type, including null, leaves
        /// the record untouched. Both paths trim the value and store "0" as an empty folder, then
        /// raise bFolderChanged even when the value is the same as before.
        /// </summary>
        public void SetFolder(object obj)
        {
            // Record types without a Folder column return here before the flag is set, so they
            // never report a folder change.
            if (!HasColumn("Folder"))
            {
                return; //typically a signature
            }
            if (obj is string)
            {
                string sValue = (string)obj;
                if (sValue != null)
                {
                    sValue = sValue.Trim();
                }
                if (sValue == "0")
                {
                    sValue = "";
                }
                SetValue("Folder", sValue);
                bFolderChanged = true;
            }
            if (obj is FolderProperty)
            {
                FolderProperty Prop = (FolderProperty)obj;
                string sValue = Prop.GetValue();
                if (sValue != null)
                {
                    sValue = sValue.Trim();
                }
                if (sValue == "0")
                {
                    sValue = "";
                }
                SetValue("Folder", sValue);
                bFolderChanged = true;
            }
        }

        /// <summary>
        /// Normalises the input to a trimmed username list and hands it to the string overload.
        /// "CSV_VALUE:" is removed wherever it appears, not only at the start. A null argument
        /// matches neither branch and does nothing.
        /// </summary>
        public virtual void SetAssignmentByUsernames(object obj)
        {
            if (obj is string)
            {
                obj = ((string)obj).Replace("CSV_VALUE:", "");
            }

            if (obj is string)
            {
                //assume CSV of usernames
                string sUsernames = (string)obj;
                if (sUsernames != null)
                {
                    sUsernames = sUsernames.Trim();
                }
                // sUsernames is typed as string, so overload resolution binds this to the string
                // overload rather than recursing into this method.
                SetAssignmentByUsernames(sUsernames);
            }

            if (obj is ObjectUserAssignProperty)
            {
                //assume CSV of usernames
                ObjectUserAssignProperty Prop = (ObjectUserAssignProperty)obj;
                string sUsernames = Prop.GetValue();
                if (sUsernames != null)
                {
                    sUsernames = sUsernames.Trim();
                }
                SetAssignmentByUsernames(sUsernames);
            }
        }

        /// <summary>
        /// Replaces the record's assignments, keyed by this record's GUID, with the IDs that
        /// UserSet.GetUserIds resolves from the username list. The assignment reads before and
        /// after the write do not affect what is stored.
        /// </summary>
        public virtual void SetAssignmentByUsernames(string sUsernames)
        {
            //get prior assignments
            string sGuid = this.GetGUID(); //e.g. project
            OrgObjectSet OrgObjectSet = new OrgObjectSet(this.GlobalVars);
            string sPriorAssignments = OrgObjectSet.GetObjectAssignments(sGuid, "All users");
            //get new assignments
            UserSet US = new UserSet(this.GlobalVars);
            List<string> Ids = US.GetUserIds(sUsernames); //user IDs
            //update DB
            OrgObjectSet.SetObjectAssignments(this.GetGUID(), new ArrayList(Ids));
            //get recent assignments
            string sUpdatedAssignments = OrgObjectSet.GetObjectAssignments(sGuid, "All users");
        }

        /// <summary>
        /// Returns true when sFindUserId is itself a non-group entry in UserIds, or when a group
        /// entry is the found user's direct parent or any ancestor of that parent. Example: user U
        /// has parent G1, and G1 has parent G2; for UserIds = [G2] the walk checks G1, then G2 and
        /// returns true. Null or empty inputs return false, and IDs that GetUserSet cannot resolve
        /// are skipped.
        /// </summary>
        public bool IsAvailableInHierarchy(string sFindUserId, List<string> UserIds)
        {
            if (string.IsNullOrEmpty(sFindUserId))
            {
                return false;
            }

            if (UserIds == null)
            {
                return false;
            }

            if (UserIds.Count == 0)
            {
                return false;
            }

            UserSet Uf = GetUserSet(sFindUserId, false);
            if (Uf == null)
            {
                return false;
            }

            // Group matching starts from the parent, not from the user. If the parent cannot be
            // resolved, UfParent is null, the walk below never runs, and only direct ID matches
            // can succeed.
            string sDirectParentGuid = Uf.GetParentId();
            UserSet UfParent = GetUserSet(sDirectParentGuid, false);

            //for each user Id that we're trying to find as the owner of the current work item
            for (int ii = 0, loopTo = UserIds.Count; ii < loopTo; ii++)
            {
                string sCurrentUserId = UserIds[ii];
                if (string.IsNullOrEmpty(sCurrentUserId))
                {
                    continue;
                }

                UserSet UCurrent = GetUserSet(sCurrentUserId, false);
                if (UCurrent == null)
                {
                    continue;
                }

                // Non-group entries match only by exact, case-sensitive ID equality with the
                // searched ID.
                if (!UCurrent.IsGroup()) //directly compare IDs
                {
                    if (sCurrentUserId == sFindUserId)
                    {
                        return true;
                    }
                }
                else //search for the ID in the current group, but don't search upwards beyond the group itself
                {
                    //"search" through all groups from work item's OWNER user UP TO the group we're searching downwards from
                    UserSet UParent = UfParent;
                    // Climbs one level per iteration until GetParentUserSet returns null, so the
                    // parent links must not form a cycle or this never ends.
                    while (!(UParent == null))
                    {
                        if (UParent.GetGUID() == UCurrent.GetGUID())
                        {
                            return true;
                        }

                        UParent = UParent.GetParentUserSet();
                    }

                }
            }

            return false;
        }

        /// <summary>
        /// The dates are parsed and then discarded; only the success flag matters here.
        /// </summary>
        public bool IsTimePeriodColumn(string sDbColumn)
        {
            DateTime Date1;
            DateTime Date2;
            return ParseTimePeriodDates(sDbColumn, out Date1, out Date2);
        }

        /// <summary>
        /// A time-period column is a name that ConvertTaggedTextToDbColumn turns into exactly two
        /// non-empty parts around a single '~'. Both parts must pass Globals.IsValidDate and must
        /// fall in 1970 or later. The outputs stay default on the early failures. A pre-1970
        /// failure returns false but leaves the parsed dates in Date1 and Date2.
        /// </summary>
        public bool ParseTimePeriodDates(string sDbColumn, out DateTime Date1, out DateTime Date2)
        {
            Date1 = default;
            Date2 = default;

            sDbColumn = ConvertTaggedTextToDbColumn(sDbColumn);
            string[] sTime = sDbColumn.Split('~');
            // "a~b~c" splits into three parts and "abc" into one; both are rejected here.
            if (sTime.Length != 2)
            {
                return false;
            }
            string sStart = sTime[0];
            string sFinish = sTime[1];
            if (string.IsNullOrEmpty(sStart) || string.IsNullOrEmpty(sFinish))
            {
                return false;
            }
            if (!Globals.IsValidDate(sStart) || !Globals.IsValidDate(sFinish))
            {
                return false;
            }

            Date1 = Globals.StringToDateTime(sStart);
            Date2 = Globals.StringToDateTime(sFinish);
            if (Date1.Year < 1970 || Date2.Year < 1970)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the start date is compared with today through Globals.SameDay. The finish date just
        /// has to parse.
        /// </summary>
        public bool IsTimesheetTodayColumn(string sDbColumn)
        {
            DateTime Date1;
            DateTime Date2;
            if (!ParseTimePeriodDates(sDbColumn, out Date1, out Date2))
            {
                return false;
            }
            return Globals.SameDay(Date1, DateTime.Now);
        }

        /// <summary>
        /// The out record starts as RowRecordset itself, so on any false return the caller still
        /// holds the row record. On success it is replaced by the first record of the list value
        /// queried for the column's date range. Columns that are not time periods always return
        /// false. sCellTable is only checked for being non-empty.
        /// </summary>
        public bool QueryEmbeddedColumnRecord(BaseDisplayOptions DisplayOptions, BaseDataSet RowRecordset, string sCellTable, string sCellColumnId, out BaseDataSet RecordSetListValueRecord)
        {
            RecordSetListValueRecord = RowRecordset;
            if (string.IsNullOrEmpty(sCellTable))
            {
                return false;
            }
            if (string.IsNullOrEmpty(sCellColumnId))
            {
                return false;
            }
            if (RowRecordset.IsTimePeriodColumn(sCellColumnId))
            {
                DateTime Date1;
                DateTime Date2;
                // IsTimePeriodColumn throws its dates away, so the column is parsed a second time
                // to get them.
                if (!RowRecordset.ParseTimePeriodDates(sCellColumnId, out Date1, out Date2))
                {
                    return false;
                }
                RecordSetListValue RecordSetListValue = null;
                // Time-off record types answer the list-value query themselves; every other row
                // type is queried through a fresh TaskSet. OldValue is passed as "0" in both
                // cases.
                if (RowRecordset is TimeOffSet || RowRecordset is TimeOffReasonSet)
                {
                    RecordSetListValue = RowRecordset.QueryRecordSetListValue(DisplayOptions, RowRecordset, Date1, Date2, "0");
                }
                else
                {
                    TaskSet TaskRecordSet = new TaskSet(GlobalVars);
                    RecordSetListValue = TaskRecordSet.QueryRecordSetListValue(DisplayOptions, RowRecordset, Date1, Date2, "0");
                }
                if (RecordSetListValue == null)
                {
                    return false;
                }
                if (RecordSetListValue.Recordsets == null)
                {
                    return false;
                }
                if (RecordSetListValue.Recordsets.Count == 0)
                {
                    return false;
                }
                RecordSetListValueRecord = (BaseDataSet)RecordSetListValue.Recordsets[0];
                return true;
            }
            return false;
        }

        /// <summary>
        /// The base version returns null, which makes QueryEmbeddedColumnRecord return false for
        /// any type that does not override it.
        /// </summary>
        public virtual RecordSetListValue QueryRecordSetListValue(BaseDisplayOptions DisplayOptions, BaseDataSet RowRecordset, DateTime StartDate, DateTime EndDate, object OldValue)
        {
            return null;
        }

        /// <summary>
        /// Filters come from the display options. The record's own type then overrides the matching
        /// filter with its GUID, so a ProjectSet totals only its own project whatever the
        /// "Projects" filter says. The type checks are independent ifs, so every one that matches
        /// applies. Folder is always empty. The sum of Tasks.Duration over the date range comes
        /// from TaskSet.QueryTotalByDbColumn.
        /// </summary>
        public double QueryTotalHours(BaseDisplayOptions DisplayOptions)
        {          
            DateTime StartDateOfInterest;
            DateTime EndDateOfInterest;
            DisplayOptions.GetWhereClauseDates(DisplayOptions.GetFilterValue("Date range"), "NO_DBCOLM", out StartDateOfInterest, out EndDateOfInterest);
            string sUser = DisplayOptions.GetFilterValue("Users");
            string sProject = DisplayOptions.GetFilterValue("Projects");
            string sSubproject = DisplayOptions.GetFilterValue("Subprojects");
            string sProjectTask = DisplayOptions.GetFilterValue("Project tasks");
            string sCategory = DisplayOptions.GetFilterValue("Categories");
            string sClient = DisplayOptions.GetFilterValue("Clients");
            const string sFolder = "";
            if (this is UserSet)
            {
                sUser = GetGUID();
            }

            if (this is ProjectSet)
            {
                sProject = GetGUID();
            }

            if (this is ProjectTaskSet)
            {
                sProjectTask = GetGUID();
            }

            if (this is SubprojectSet)
            {
                sSubproject = GetGUID();
            }

            if (this is CategorySet)
            {
                sCategory = GetGUID();
            }

            if (this is ClientSet)
            {
                sClient = GetGUID();
            }

            var TR = new cysafen.TaskSet(GlobalVars);
            return TR.QueryTotalByDbColumn("Tasks.Duration", StartDateOfInterest, EndDateOfInterest, sUser, sProject, sSubproject, sProjectTask, sCategory, sClient, sFolder);
        }

        /// <summary>
        /// Formatted with sHoursDisplayFormat through Globals.DoubleToStringByFormat.
        /// </summary>
        public string QueryTotalHoursAsText(BaseDisplayOptions DisplayOptions)
        {
            return Globals.DoubleToStringByFormat(QueryTotalHours(DisplayOptions), sHoursDisplayFormat);
        }

        /// <summary>
        /// Follows the same filter-and-override pattern as QueryTotalHours, with an extra Inventory
        /// filter that an InventorySet overrides with its own GUID. It sums Expenses.Amount through
        /// ExpenseSet, whose query takes the inventory argument last.
        /// </summary>
        public double QueryTotalExpenses(BaseDisplayOptions DisplayOptions)
        {
            DateTime StartDateOfInterest;
            DateTime EndDateOfInterest;
            DisplayOptions.GetWhereClauseDates(DisplayOptions.GetFilterValue("Date range"), "NO_DBCOLM", out StartDateOfInterest, out EndDateOfInterest);
            string sUser = DisplayOptions.GetFilterValue("Users");
            string sProject = DisplayOptions.GetFilterValue("Projects");
            string sSubproject = DisplayOptions.GetFilterValue("Subprojects");
            string sProjectTask = DisplayOptions.GetFilterValue("Project tasks");
            string sCategory = DisplayOptions.GetFilterValue("Categories");
            string sClient = DisplayOptions.GetFilterValue("Clients");
            string sInventory = DisplayOptions.GetFilterValue("Inventory");
            const string sFolder = "";
            if (this is UserSet)
            {
                sUser = GetGUID();
            }

            if (this is ProjectSet)
            {
                sProject = GetGUID();
            }

            if (this is ProjectTaskSet)
            {
                sProjectTask = GetGUID();
            }

            if (this is SubprojectSet)
            {
                sSubproject = GetGUID();
            }

            if (this is CategorySet)
            {
                sCategory = GetGUID();
            }

            if (this is ClientSet)
            {
                sClient = GetGUID();
            }

            if (this is InventorySet)
            {
                sInventory = GetGUID();
            }

            var ER = new cysafen.ExpenseSet(GlobalVars);
            return ER.QueryTotalByDbColumn("Expenses.Amount", StartDateOfInterest, EndDateOfInterest, sUser, sProject, sSubproject, sProjectTask, sCategory, sClient, sFolder, sInventory);
        }

        public string QueryTotalExpensesAsText(BaseDisplayOptions DisplayOptions)
        {
            // "C" uses the current culture's currency format, e.g. 12.5 becomes "$12.50" under
            // en-US.
            return QueryTotalExpenses(DisplayOptions).ToString("C");
        }

        /// <summary>
        /// Uses the same filters as QueryTotalHours but sums Tasks.CostClient instead of
        /// Tasks.Duration.
        /// </summary>
        public double QueryTotalCost(BaseDisplayOptions DisplayOptions)
        {
            DateTime StartDateOfInterest;
            DateTime EndDateOfInterest;
            DisplayOptions.GetWhereClauseDates(DisplayOptions.GetFilterValue("Date range"), "NO_DBCOLM", out StartDateOfInterest, out EndDateOfInterest);
            string sUser = DisplayOptions.GetFilterValue("Users");
            string sProject = DisplayOptions.GetFilterValue("Projects");
            string sSubproject = DisplayOptions.GetFilterValue("Subprojects");
            string sProjectTask = DisplayOptions.GetFilterValue("Project tasks");
            string sCategory = DisplayOptions.GetFilterValue("Categories");
            string sClient = DisplayOptions.GetFilterValue("Clients");
            const string sFolder = "";
            if (this is UserSet)
            {
                sUser = GetGUID();
            }

            if (this is ProjectSet)
            {
                sProject = GetGUID();
            }

            if (this is ProjectTaskSet)
            {
                sProjectTask = GetGUID();
            }

            if (this is SubprojectSet)
            {
                sSubproject = GetGUID();
            }

            if (this is CategorySet)
            {
                sCategory = GetGUID();
            }

            if (this is ClientSet)
            {
                sClient = GetGUID();
            }

            var TR = new cysafen.TaskSet(GlobalVars);
            return TR.QueryTotalByDbColumn("Tasks.CostClient", StartDateOfInterest, EndDateOfInterest, sUser, sProject, sSubproject, sProjectTask, sCategory, sClient, sFolder);
        }

        public string QueryTotalCostAsText(BaseDisplayOptions DisplayOptions)
        {
            // Formatted with the same sHoursDisplayFormat string as the hours total, not with the
            // currency format.
            return Globals.DoubleToStringByFormat(QueryTotalCost(DisplayOptions), sHoursDisplayFormat);
        }

        /// <summary>
        /// sWhere is appended verbatim after WHERE, so the caller must supply valid SQL with any
        /// values already quoted. Null or empty counts the whole table. The scalar comes back as
        /// text from ExecuteSqlWithResult and is converted by Globals.StringToLong.
        /// </summary>
        public int QueryRecordCount(string sWhere = null) //optional
        {
            string sSqlCount = "SELECT COUNT(*) AS RETURN_VALUE FROM " + sDbTable;
            if (!string.IsNullOrEmpty(sWhere))
            {
                sSqlCount += " WHERE " + sWhere;
            }

            return Globals.StringToLong(ExecuteSqlWithResult(sSqlCount));
        }

        public bool QueryHasRecords()
        {
            int nTaskCount = QueryRecordCount();
            return nTaskCount > 0;
        }

        /// <summary>
        /// The sDbTable parameter hides the field of the same name. It names both the SQL source
        /// and the entry read from Tables, so rows are found only if ExecuteSqlWithResult fills a
        /// table under that name. Empty values are dropped, and a missing table gives an empty list
        /// rather than null.
        /// </summary>
        public List<string> QueryDistinctValues(string sDbTable, string sDbColumn)
        {
            string sSqlSelect = "SELECT DISTINCT " + sDbColumn + " AS RETURN_VALUE FROM " + sDbTable;
            ExecuteSqlWithResult(sSqlSelect);
            var Table = Tables[sDbTable];
            if (Table == null)
            {
                return new List<string>();
            }

            if (Table.Rows == null)
            {
                return new List<string>();
            }

            if (Table.Rows.Count == 0)
            {
                return new List<string>();
            }
            var Values = new List<string>();
            foreach (DataRow Row in Table.Rows)
            {
                string sValue = Row["RETURN_VALUE"].ToString();
                if (!string.IsNullOrEmpty(sValue))
                {
                    Values.Add(sValue);
                }
            }
            return Values;
        }

        /// <summary>
        /// Lets callers chain conditions as sWhere += WhereAnd(sWhere) + condition. "" yields ""
        /// and "Active = 1" yields " AND ".
        /// </summary>
        public static string WhereAnd(string sWhere)
        {
            if (string.IsNullOrEmpty(sWhere))
            {
                return "";
            }

            return " AND ";
        }

        /// <summary>
        /// Hook for UI events; the base does nothing, and record types override it where they
        /// react.
        /// </summary>
        public virtual void UIActionOnNewRecordCreated()
        {
        }

        public virtual void UIActionOnRecordModified(string sModifyUserId)
        {
        }

        /// <summary>
        /// The base cannot create records and returns null; callers must handle null for types that
        /// do not override it.
        /// </summary>
        public virtual BaseDataSet UIActionCreateNewRecord(string sName, DateTime NewStart, string sUserId)
        {
            return null;
        }

        /// <summary>
        /// SetModified runs before Update, so whatever it sets is written in the same save.
        /// </summary>
        public virtual void UIActionSaveRecord()
        {
            SetModified();
            Update();
        }

        /// <summary>
        /// Writes NewValue into sDbColumn of RowRecordset, or of this record when RowRecordset is
        /// null, and saves at once. The out value is the GUID of whichever record was written; it
        /// stays "" only if an earlier step throws.
        /// </summary>
        public virtual void UIActionSetGridValue(RecordsetGridDisplayOptions DisplayOptions, BaseDataSet RowRecordset, string sDbColumn, object OldValue, object NewValue, out string sUpdatedRecordId)
        {
            sUpdatedRecordId = "";

            if (RowRecordset != null)
            {
                RowRecordset.SetPropertyObjectValue(sDbColumn, NewValue);
                RowRecordset.Update();
                sUpdatedRecordId = RowRecordset.GetGUID();
            }
            else //apply to current Recordset (e.g. task workitem editor)
            {
                SetPropertyObjectValue(sDbColumn, NewValue);
                Update();
                sUpdatedRecordId = GetGUID();
            }
        }

        public virtual void UIActionMoveToNewStartDate(DateTime NewStart)
        {
        }

        public virtual void UIActionMoveStartDateOnly(DateTime NewStart)
        {
        }

        public virtual void UIActionMoveEndDateOnly(DateTime NewFinish)
        {
        }

        public virtual void UIActionSetActualWork(double dHours)
        {
        }

        /// <summary>
        /// Builds dropdown choices for a property. A "_UserGuid_Property" suffix is stripped first,
        /// so "Owner_UserGuid_Property" looks up "Owner". If the global column set defines a custom
        /// column of this type under that name, its choices are returned and the folder-based list
        /// is discarded. Otherwise the list from BuildArrayListByFolder is returned, optionally
        /// with sNoItems inserted at the top.
        /// </summary>
        public virtual System.ComponentModel.TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
        {
            if (sDbColumn.EndsWith("_UserGuid_Property"))
            {
                sDbColumn = sDbColumn.Replace("_UserGuid_Property", "");
            }

            List<TreeListItem> Items = BuildArrayListByFolder(null, 0, bAddAllOption, false);

            // Runs before the lookup below, which reads GlobalVars.GlobalColumnSet.
            GetGlobalColumnSet(false);

            {
                ColumnSet GlobalColumn = GlobalVars.GlobalColumnSet.LookupColumnByFieldName(nCustomColumnType, sDbColumn, false);
                if (GlobalColumn != null)
                {
                    return GlobalColumn.GetRecordsetPropertyDropdownChoices(this, sDbColumn);
                }
                if (bAddNoneOption)
                {
                    var Item = new TreeListItem(sNoItems, sNoItems, GetImage(""));
                    Items.Insert(0, Item);
                }
            }

            return new System.ComponentModel.TypeConverter.StandardValuesCollection(Items);
        }

        /// <summary>
        /// Appends items depth-first into one flat list: each matching row is followed at once by
        /// its descendants at nIndent + 1. Example: for rows A and B under the searched parent, and
        /// A1 under A, the order is A, A1, B. Parent IDs match case-insensitively. Every level
        /// rescans all rows, and a cycle in the parent column would recurse without end.
        /// </summary>
        public virtual void AddTreeListItemsByParent(ref List<TreeListItem> Items, string sFindParentId, int nIndent)
        {
            //Specialized by child class
            var TableData = Tables[sDbTable];
            if (TableData == null)
            {
                return;
            }

            if (TableData.Rows.Count == 0)
            {
                return;
            }

            //iterate through project tasks
            foreach (DataRow Row in TableData.Rows)
            {
                string sId = Row["GUID"].ToString();
                // sParentGuidColumn and sDbNameColumn come from the concrete record type, so the
                // same walk serves any parent/child table.
                string sParentId = Row[sParentGuidColumn].ToString(); //Project, Subproject or Task
                string sCurrentName = Row[sDbNameColumn].ToString();

                if (string.Compare(sParentId, sFindParentId, true) == 0)
                {
                    var TreeListItem = new TreeListItem(sCurrentName, sId, GetImage(""), nIndent);
                    Items.Add(TreeListItem);
                    TreeListItem.NativeId = sId;
                    TreeListItem.NativeType = sDbTable;

                    //add children
                    AddTreeListItemsByParent(ref Items, sId, nIndent + 1);
                }
            }
        }

        /// <summary>
        /// Builds a nested tree instead of a flat list: each item's ChildItems holds its children,
        /// and Parent points back to the item above. nShowActive is 0 for active only, 1 for all
        /// and 2 for inactive only. It applies only when the loaded table has an Active column.
        /// </summary>
        public virtual List<TreeListItem> AddHierarchicalTreeListItemsByParent(string sFindParentId, TreeListItem Parent, int nIndent, int nShowActive) //nShowMode=0:act only 1:all 2:inact only
        {
            var Items1 = new List<TreeListItem>();

            //Specialized by child class
            var TableData = Tables[sDbTable];
            if (TableData == null)
            {
                return Items1;
            }

            if (TableData.Rows.Count == 0)
            {
                return Items1;
            }

            //iterate through project tasks
            foreach (DataRow Row in TableData.Rows)
            {
                string sId = Row["GUID"].ToString();
                string sParentId = Row[sParentGuidColumn].ToString(); //Project, Subproject or Task
                string sCurrentName = Row[sDbNameColumn].ToString();

                if (string.Compare(sParentId, sFindParentId, true) == 0)
                {
                    //if parent has Active property specialized in derived types, filter by nShowActive
                    if (TableData.Columns["Active"] != null)
                    {
                        bool bActive = Globals.StringToBool(Row["Active"].ToString());
                        // A filtered-out row is skipped with its whole subtree, because children
                        // are only reached through recursion from a kept parent.
                        if (!bActive && nShowActive == 0) //display only active
                            continue;
                        else if (bActive && nShowActive == 2) //display only inactive
                            continue;
                    }
                    
                    var TreeListItem1 = new TreeListItem(sCurrentName, sId, GetImage(""), nIndent);
                    TreeListItem1.Parent = Parent;
                    Items1.Add(TreeListItem1);
                    TreeListItem1.NativeId = sId;
                    TreeListItem1.NativeType = sDbTable;

                    //add children
                    TreeListItem1.ChildItems = AddHierarchicalTreeListItemsByParent(sId, TreeListItem1, nIndent + 1, nShowActive);
                }
            }

            return Items1;
        }

        /// <summary>
        /// Loads every row of sDbTable, ordered by sDbOrderBy when one is set, and returns the row
        /// count of the loaded table. It returns 0 if Fill produced no table of that name.
        /// </summary>
        public int QueryAll()
        {
            string Sql = "SELECT * FROM " + sDbTable;
            if (!string.IsNullOrEmpty(sDbOrderBy))
            {
                Sql += " ORDER BY " + sDbOrderBy;
            }
            SelectCommand = new OleDbCommand(Sql, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            int nCount = 0;
            var Table = Tables[sDbTable];
            if (Table != null)
            {
                nCount = Table.Rows.Count;
            }
            return nCount;
        }

        /// <summary>
        /// TOP 1 without ORDER BY lets the database pick which row comes back, so this suits
        /// checking whether any row exists, not fetching a particular one.
        /// </summary>
        public int QueryTop1()
        {
            string Sql = "SELECT TOP 1 * FROM " + sDbTable;
            SelectCommand = new OleDbCommand(Sql, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            int nCount = 0;
            var Table = Tables[sDbTable];
            if (Table != null)
            {
                nCount = Table.Rows.Count;
            }
            return nCount;
        }

        /// <summary>
        /// The table name is bracketed in both places and the query runs on a throwaway
        /// BaseDataSet. An empty table, a NULL maximum or an unparseable result all return
        /// default(DateTime).
        /// </summary>
        public DateTime QueryMostRecentCreationDate(string sTable)
        {
            string Sql = "SELECT MAX([" + sTable + "].Created) AS RETURN_VALUE FROM [" + sTable + "]";
            var DS = new BaseDataSet(GlobalVars);
            string sResult = DS.ExecuteSqlWithResult(Sql);
            if (!string.IsNullOrEmpty(sResult) && Globals.IsValidDate(sResult))
            {
                return Globals.StringToDateTime(sResult);
            }

            return default;
        }

        /// <summary>
        /// A null or empty ID returns 0 without touching the database. GUIDs are unique in
        /// practice, so callers such as QueryName treat any count other than 1 as not found.
        /// </summary>
        public virtual int QueryById(string sId)
        {
            if (sId is null || sId.Length == 0)
            {
                return 0;
            }

            string WhereClause = "";
            WhereClause += "GUID = '" + sId.Replace("'", "''") + "'";
            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + WhereClause, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            int nCount = 0;
            var Table = Tables[sDbTable];
            if (Table != null)
            {
                nCount = Table.Rows.Count;
            }
            return nCount;
        }

        /// <summary>
        /// Returns the GUID of the loaded record through GetValue, not the row count. sFindName
        /// must not be null, because unlike QueryByNameOrId it is dereferenced without ?.
        /// </summary>
        public string QueryByName(string sFindName)
        {
            string WhereClause = "";
            WhereClause += sDbNameColumn + " = '" + sFindName.Replace("'", "''") + "'";
            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + WhereClause, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            int nCount = 0;
            var Table = Tables[sDbTable];
            if (Table != null)
            {
                nCount = Table.Rows.Count;
            }
            return GetValue("GUID");
        }

        //even if search value is ID, it will be found, even if name is blank, e.g. Ticket.Name=null
        public string QueryByNameOrId(string sFindName)
        {
            // Matches on either the name column or the GUID, so passing an ID finds a record whose
            // name is blank. A null argument becomes empty text through ?. and concatenation,
            // which gives Name = '' OR GUID = ''.
            string WhereClause = "";
            WhereClause += sDbNameColumn + " = '" + sFindName?.Replace("'", "''") + "'";
            WhereClause += " OR GUID = '" + sFindName?.Replace("'", "''") + "'";
            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + WhereClause, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            int nCount = 0;
            var Table = Tables[sDbTable];
            if (Table != null)
            {
                nCount = Table.Rows.Count;
            }
            return GetValue("GUID");
        }

        /// <summary>
        /// Loads all records whose GUID is in the list with a single IN clause. Example: ["a",
        /// "b'c"] becomes GUID IN ('a', 'b''c'). A null element becomes ''. Duplicate IDs do not
        /// duplicate rows, so the count can be lower than Ids.Count.
        /// </summary>
        public int QueryByIdsIn(List<string> Ids)
        {
            if (Ids == null)
            {
                return 0;
            }

            if (Ids.Count == 0)
            {
                return 0;
            }

            string sAllIds = string.Join(", ", Ids.ConvertAll(sId => "'" + sId?.Replace("'", "''") + "'"));
            string WhereClause = "GUID IN (" + sAllIds + ")";
            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + WhereClause, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            int nCount = 0;
            var Table = Tables[sDbTable];
            if (Table != null)
            {
                nCount = Table.Rows.Count;
            }
            return nCount;
        }

        //sample call: RecordSet.QueryByIds(ProjectTaskIds);
        public int QueryByIds(ArrayList Ids)
        {
            if (Ids == null)
            {
                return 0;
            }

            if (Ids.Count == 0)
            {
                return 0;
            }

            string WhereClause = "";
            foreach (string sGuid in Ids)
            {
                if (!string.IsNullOrEmpty(WhereClause))
                {
                    WhereClause = WhereClause + " OR ";
                }
                WhereClause = WhereClause + "GUID = '" + sGuid?.Replace("'", "''") + "'";
            }

            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + WhereClause, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            int nCount = 0;
            var Table = Tables[sDbTable];
            if (Table != null)
            {
                nCount = Table.Rows.Count;
            }
            return nCount;
        }

        /// <summary>
        /// Prefix search on the name column. Only the DISTINCT name column is loaded, so other
        /// columns of the table are not available afterwards. % and _ typed by the user keep their
        /// LIKE wildcard meaning.
        /// </summary>
        public int QueryStartsWith(string sFindPartialName)
        {
            string WhereClause = "";
            WhereClause += sDbNameColumn + " LIKE '" + sFindPartialName.Replace("'", "''") + "%'";
            SelectCommand = new OleDbCommand("SELECT DISTINCT " + sDbNameColumn + " FROM " + sDbTable + " WHERE " + WhereClause, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            int nCount = 0;
            var Table = Tables[sDbTable];
            if (Table != null)
            {
                nCount = Table.Rows.Count;
            }
            return nCount;
        }

        /// <summary>
        /// The loaded DataTable column has no brackets, so "[Name]" in sDbNameColumn is read as
        /// "Name". Names keeps the first of each non-empty value, compared case-sensitively. The
        /// returned count includes empty names, so it can exceed Names.Count.
        /// </summary>
        public int QueryStartsWith(string sFindPartialName, out List<string> Names)
        {
            Names = new List<string>();
            int nCount = QueryStartsWith(sFindPartialName);
            if (nCount == 0)
            {
                return 0;
            }

            var Table = Tables[sDbTable];
            if (Table == null)
            {
                return 0;
            }

            if (Table.Rows == null)
            {
                return 0;
            }

            if (Table.Rows.Count == 0)
            {
                return 0;
            }
            string sDbName = sDbNameColumn.Replace("[", "");
            sDbName = sDbName.Replace("]", "");
            foreach (DataRow Row in Table.Rows)
            {
                string sName = Row[sDbName].ToString();
                if (!string.IsNullOrEmpty(sName))
                {
                    if (Names.IndexOf(sName) < 0)
                    {
                        Names.Add(sName);
                    }
                }
            }
            return nCount;
        }

        /// <summary>
        /// Runs caller-built SQL after CheckReplaceRelativeDates may rewrite it in place. The count
        /// reads Tables[sDbTable], so it reflects the result only if Fill stores it under this
        /// instance's table name. Null or empty SQL returns 0 without a query.
        /// </summary>
        public int QuerySql(string sSQL)
        {
            if (string.IsNullOrEmpty(sSQL))
            {
                return 0;
            }
            CheckReplaceRelativeDates(ref sSQL);
            SelectCommand = new OleDbCommand(sSQL, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            int nCount = 0;
            var Table = Tables[sDbTable];
            if (Table != null)
            {
                nCount = Table.Rows.Count;
            }
            return nCount;
        }

        /// <summary>
        /// Re-runs sLastSql; an empty value does nothing, because of QuerySql's empty check.
        /// </summary>
        public void QueryLastSql()
        {
            QuerySql(sLastSql);
        }

        /// <summary>
        /// Exactly one match is required; no match or several matches both give "".
        /// </summary>
        public string QueryName(string sId)
        {
            if (QueryById(sId) != 1)
            {
                return ""; //error
            }

            return GetValue(sDbNameColumn);
        }

        /// <summary>
        /// Any non-zero Active value counts as active here, unlike QueryByFolder's stricter Active
        /// = 1 filter.
        /// </summary>
        public virtual int QueryActive()
        {
            //active is non-zero
            string WhereClause = "";
            WhereClause += "Active <> 0";
            string sOrderBy = "";
            if (!string.IsNullOrEmpty(sDbOrderBy))
            {
                sOrderBy = " ORDER BY " + sDbOrderBy;
            }

            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + WhereClause + sOrderBy, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            int nCount = 0;
            var Table = Tables[sDbTable];
            if (Table != null)
            {
                nCount = Table.Rows.Count;
            }
            return nCount;
        }

        /// <summary>
        /// The base treats every active record as scannable; the method is virtual so record types
        /// can narrow it.
        /// </summary>
        public virtual int QueryActiveAndCanScanBarcode()
        {
            return QueryActive();
        }

        /// <summary>
        /// Folder LIKE 'X%' is a plain prefix match, so "A" also returns records in "AB" and in
        /// "A:x". A null folder becomes LIKE '%' and matches every non-null folder. GUIDs are
        /// collected once each, in row order.
        /// </summary>
        public ArrayList QueryByFolder(string sFolder, bool bActiveOnly)
        {
            var Ids = new ArrayList();
            string WhereClause = "";
            WhereClause += "Folder LIKE '" + sFolder?.Replace("'", "''") + "%'";
            if (bActiveOnly)
            {
                WhereClause += " AND Active = 1";
            }

            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + WhereClause, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            var Table = Tables[sDbTable];
            if (Table is null)
            {
                return Ids;
            }

            foreach (DataRow Row in Table.Rows)
            {
                string sId = Row["GUID"].ToString();
                if (Ids.IndexOf(sId) < 0)
                {
                    Ids.Add(sId);
                }
            }

            return Ids;
        }

        /// <summary>
        /// Both fragments are inserted verbatim. Empty ones become a single space, so ("", "Name")
        /// gives "SELECT * FROM T  ORDER BY Name".
        /// </summary>
        public int QueryWhere(string sWhere, string sOrderBy)
        {
            bool bHasWhere = !string.IsNullOrEmpty(sWhere);
            bool bHasOrderBy = !string.IsNullOrEmpty(sOrderBy);
            sWhere = bHasWhere ? " WHERE " + sWhere : " ";
            sOrderBy = bHasOrderBy ? " ORDER BY " + sOrderBy : " ";
            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + sWhere + sOrderBy, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            int nCount = 0;
            var Table = Tables[sDbTable];
            if (Table != null)
            {
                nCount = Table.Rows.Count;
            }
            return nCount;
        }

        /// <summary>
        /// Copies a project's client onto its project tasks, tasks, expenses and expense templates.
        /// Each statement runs on its own throwaway BaseDataSet with no shared transaction, so a
        /// failure part-way leaves the earlier tables updated. The expense tables use
        /// ClientUID/ProjectUID where the others use ClientID/ProjectID. A null client is stored as
        /// '' rather than NULL.
        /// </summary>
        public void QueryUpdateClientId(string sProjectId, string sNewClientId)
        {
            if (string.IsNullOrEmpty(sProjectId))
            {
                return;
            }
            string Sql;
            string sSafeProjectId = sProjectId.Replace("'", "''");
            string sSafeClientId = sNewClientId?.Replace("'", "''");

            {
                Sql = "UPDATE ProjectTasks SET ClientID = '" + sSafeClientId + "' WHERE ProjectTasks.ProjectID = '" + sSafeProjectId + "'";
                var DS = new BaseDataSet(GlobalVars);
                DS.ExecuteSql(Sql);
            }

            {
                Sql = "UPDATE Tasks SET ClientID = '" + sSafeClientId + "' WHERE Tasks.ProjectID = '" + sSafeProjectId + "'";
                var DS = new BaseDataSet(GlobalVars);
                DS.ExecuteSql(Sql);
            }

            {
                Sql = "UPDATE Expenses SET ClientUID = '" + sSafeClientId + "' WHERE Expenses.ProjectUID = '" + sSafeProjectId + "'";
                var DS = new BaseDataSet(GlobalVars);
                DS.ExecuteSql(Sql);
            }

            {
                Sql = "UPDATE ExpenseTemplates SET ClientUID = '" + sSafeClientId + "' WHERE ExpenseTemplates.ProjectUID = '" + sSafeProjectId + "'";
                var DS = new BaseDataSet(GlobalVars);
                DS.ExecuteSql(Sql);
            }
        }

        /// <summary>
        /// Renames a folder path and everything under it in the given table. Rows whose Folder
        /// equals the old path or begins with the old path plus ":" are loaded one at a time, and
        /// their old prefix is replaced. Example: old "A:B", new "C" turns "A:B:D" into "C:D" and
        /// leaves "A:BX" alone. NOFOLDERNAME on either side means no folder. An empty old folder
        /// selects rows with an empty or NULL Folder. Only the new path is trimmed before
        /// comparing.
        /// </summary>
        public void QueryUpdateFolder(string sDbTable, string sOldFolder, string sNewFolder)
        {
            if (string.IsNullOrEmpty(sDbTable))
            {
                return;
            }
            if (sOldFolder is null)
            {
                sOldFolder = "";
            }
            if (sNewFolder is null)
            {
                sNewFolder = "";
            }
            sNewFolder = sNewFolder.Trim();
            if (!string.IsNullOrEmpty(sOldFolder))
            {
                if (sOldFolder == NOFOLDERNAME)
                {
                    sOldFolder = "";
                }
            }
            if (!string.IsNullOrEmpty(sNewFolder))
            {
                if (sNewFolder == NOFOLDERNAME)
                {
                    sNewFolder = "";
                }
            }
            // Equal paths after normalising mean there is nothing to rename, and the table is not
            // queried.
            if (sOldFolder == sNewFolder)
            {
                return;
            }
            string WhereClause = "";
            if (!string.IsNullOrEmpty(sOldFolder))
            {
                string sSafeOldFolder = sOldFolder.Replace("'", "''");
                WhereClause = "(Folder = '" + sSafeOldFolder + "' OR Folder LIKE '" + sSafeOldFolder + ":%')";
            }
            else
            {
                WhereClause = "(Folder = '' OR Folder IS NULL)";
            }

            // Switches this instance to the requested table, so that Tables[sDbTable] below finds
            // the loaded rows. The switch remains in effect after the method returns.
            this.sDbTable = sDbTable; //sync this class
            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + WhereClause, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            var Table = Tables[sDbTable];
            if (Table == null)
            {
                return;
            }

            if (Table.Rows == null)
            {
                return;
            }

            if (Table.Rows.Count == 0)
            {
                return;
            }

            for (int ii = 0; ii < Table.Rows.Count; ii++)
            {
                string sId = Table.Rows[ii]["GUID"].ToString();
                var RowSet = GetRecordSet(sId, sDbTable, true);
                if (RowSet is null)
                {
                    continue;
                }

                if (!RowSet.HasColumn("Folder"))
                {
                    continue; //ignore signatures
                }

                string sCurrentFolder = RowSet.GetValue("Folder");
                // With an empty old folder every value starts with "", so the whole current folder
                // becomes the suffix and is appended to the new path.
                if (sCurrentFolder.StartsWith(sOldFolder))
                {
                    string sSuffix = sCurrentFolder.Substring(sOldFolder.Length);
                    string sUpdatedFolder = sNewFolder + sSuffix;
                    sUpdatedFolder = sUpdatedFolder.Trim();

                    //set folder path for current variable
                    RowSet.SetValue("Folder", sUpdatedFolder);
                    // Each record is saved separately through its own record set, with no batching
                    // across rows.
                    RowSet.Update();
                }
            }
        }

        /// <summary>
        /// Moves a folder, with its subfolders, under another folder while keeping the folder's
        /// last segment. Moving "hello:there:bob" into "x" gives "x:bob", and moving it into the
        /// top level ("" or "0") gives "bob". Nothing happens when the source folder is empty. The
        /// actual rewrite is done by QueryUpdateFolder.
        /// </summary>
        public void QueryMoveFolder(string sDbTable, string sMoveFolder, string sMoveToFolder)
        {
            if (string.IsNullOrEmpty(sDbTable))
            {
                return;
            }

            if (sMoveFolder is null)
            {
                sMoveFolder = "";
            }

            if (sMoveToFolder is null)
            {
                sMoveToFolder = "";
            }

            sMoveFolder = sMoveFolder.Trim();
            sMoveToFolder = sMoveToFolder.Trim();
            if (sMoveFolder == "0" || sMoveFolder == NOFOLDERNAME)
            {
                sMoveFolder = "";
            }

            if (sMoveToFolder == "0" || sMoveToFolder == NOFOLDERNAME)
            {
                sMoveToFolder = "";
            }

            if (string.IsNullOrEmpty(sMoveFolder))
            {
                return;
            }

            // Stops a folder being moved into itself or into one of its own subfolders, e.g. "A"
            // into "A:B". The ":" boundary still lets "A" move into "AB".
            if (sMoveToFolder == sMoveFolder || sMoveToFolder.StartsWith(sMoveFolder + ":"))
            {
                return;
            }

            //hello:there:bob -> bob
            string sMoveFolderLeaf = sMoveFolder;
            int nLastIndex = sMoveFolder.LastIndexOf(':');
            if (nLastIndex >= 0)
            {
                sMoveFolderLeaf = sMoveFolder.Substring(nLastIndex + 1);
            }


            string sUpdateFolder = sMoveToFolder;
            if (string.IsNullOrEmpty(sUpdateFolder))
            {
                sUpdateFolder = sMoveFolderLeaf;
            }
            else
            {
                sUpdateFolder = sMoveToFolder + ":" + sMoveFolderLeaf;
            }

            // Moving "x:bob" into "x" would keep the same path, so it returns without querying.
            if (sUpdateFolder == sMoveFolder)
            {
                return;
            }

            QueryUpdateFolder(sDbTable, sMoveFolder, sUpdateFolder);
        }

        /// <summary>
        /// Replaces every occurrence of one value with another in a single column with one UPDATE,
        /// e.g. every Category = 'Old' becomes 'New'. Null values are written as '', so a null old
        /// value matches only empty strings, never NULL cells.
        /// </summary>
        public void QueryUpdateDbColumn(string sUpdateDbTable, string sUpdateDbColumn, string sOldValue, string sNewValue)
        {
            if (string.IsNullOrEmpty(sUpdateDbTable))
            {
                return;
            }

            if (string.IsNullOrEmpty(sUpdateDbColumn))
            {
                return;
            }

            string sFullColumn = sUpdateDbTable + ".[" + sUpdateDbColumn + "]";
            string Sql = "UPDATE " + sUpdateDbTable + " SET ";
            Sql = Sql + sFullColumn + " = '" + sNewValue?.Replace("'", "''") + "' WHERE ";
            Sql = Sql + sFullColumn + " = '" + sOldValue?.Replace("'", "''") + "'";
            var DS = new BaseDataSet(GlobalVars);
            DS.ExecuteSql(Sql);
        }

        /// <summary>
        /// Tries the name as given, then "name(1)" through "name(99)". A name counts as taken only
        /// if some row carrying it has a GUID other than sOriginalId, so renaming a record to its
        /// own name returns it unchanged. Example: "Report" held by another record and "Report(1)"
        /// free gives "Report(1)". Blank names become "[No name]". If all 100 attempts are taken,
        /// the original proposal is returned even though it clashes.
        /// </summary>
        public string QueryUniqueName(string sProposedNewName, string sOriginalId, string sDbTable)
        {
            // If no record set can be made for the table, the proposal is returned exactly as
            // passed, without trimming, even when it is null.
            var Rs = CreateRecordSetFromTable(sDbTable);
            if (Rs is null)
            {
                return sProposedNewName;
            }

            if (sProposedNewName is null)
            {
                sProposedNewName = "";
            }

            sProposedNewName = sProposedNewName.Trim();
            if (string.IsNullOrEmpty(sProposedNewName))
            {
                sProposedNewName = "[No name]";
            }

            string sOriginalProposedName = sProposedNewName;
            var loopTo = 100;
            for (int N = 0; N < loopTo; N++)
            {
                if (N > 0)
                {
                    sProposedNewName = sOriginalProposedName + "(" + N + ")";
                }

                Rs.QueryByName(sProposedNewName);
                bool bAlreadyUsed = false;
                var Table = Rs.Tables[sDbTable];
                if (Table != null)
                {
                    foreach (DataRow Row in Table.Rows)
                    {
                        string sQueriedId = Row["GUID"].ToString();
                        // The GUID comparison is case-sensitive, because the ignoreCase argument
                        // is false.
                        if (string.Compare(sQueriedId, sOriginalId, false) != 0)
                        {
                            bAlreadyUsed = true;
                            break;
                        }
                    }
                }

                if (!bAlreadyUsed)
                {
                    return sProposedNewName;
                }
            }

            return sOriginalProposedName; //give up
        }

        /// <summary>
        /// Null or empty names are returned as they are, so this path never produces "[No name]".
        /// Otherwise the check runs on a fresh record set, with this record's GUID and table, so
        /// this instance's loaded rows are not replaced.
        /// </summary>
        public virtual string QueryUniqueName(string sProposedNewName)
        {
            if (string.IsNullOrEmpty(sProposedNewName))
            {
                return sProposedNewName;
            }

            var Rs = new BaseDataSet(GlobalVars);
            return Rs.QueryUniqueName(sProposedNewName, GetGUID(), sDbTable);
        }

        /// <summary>
        /// True only for a count of exactly one, so a duplicated GUID reports false just as a
        /// missing one does.
        /// </summary>
        public bool QueryHasDatabaseRecord(string sDbTable, string sRecordId)
        {
            var Rs = new BaseDataSet(GlobalVars);
            int nCount = Rs.QuerySql("SELECT GUID FROM " + sDbTable + " WHERE GUID = '" + sRecordId?.Replace("'", "''") + "'");
            return nCount == 1;
        }
    }
}
