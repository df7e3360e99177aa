/*
 * Builds the filter SQL and calendar SELECT list for timelog rows, adds up the hours of timelogs
 * already loaded into this set, and connects timelog fields to the property grid, dropdowns and
 * row drag-and-drop. BuildWhereClause reads each named filter from the display options and appends
 * conditions to a shared string. Date limits and the login-user restriction go on after every
 * explicit filter, because those later steps depend on whether any filter was set. CalcTotalHours
 * expects the "Tasks" table to be filled by an earlier query and then filters and clips its rows
 * in memory. Editing and drop permissions come from two GlobalVars flags that
 * SetLoggedInUserCanEditTimeLogs stores.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;

namespace cysafen
{
	public partial class TaskSet : BaseDataSet
	{
        //-------------------------------------------------------------------------------------------
        // Auto filters
        //-------------------------------------------------------------------------------------------
        public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
        {
            // sWhere collects every condition except the employee one. The employee condition is
            // kept in sUserWhere and placed at the front once all other conditions are assembled.
            string sWhere;
            string sUserWhere;

            // The auto-filter text is rebuilt on every call so that text from an earlier build
            // does not remain; later steps append to it.
            sWhere = "";
            DisplayOptions.sAutoFilter = "";

            //  If logged in user is not a supervisor (and therefore can't see
            // other people's reports), restrict timelogs to only his/hers
            string sUsername, sEmployeeGroupAutofilter;
            // The return value tells whether the login user is already restricted. sUsername and
            // sEmployeeGroupAutofilter are used further down to add that restriction when no other
            // filter limits the rows.
            bool bLoginWasFiltered = DisplayOptions.GetFilteredUser(GlobalVars.UserLogin, true,
                                                    out sUsername, out sEmployeeGroupAutofilter);

            // Apply auto-filter to Created field only if not using relative date.
            bool bIsUsingRelDate = !String.IsNullOrEmpty(DisplayOptions.GetFilterValue("Created"));

            // Only the Users filter writes into sUserWhere; every other filter appends to sWhere.
            sUserWhere = "";

            //---------------------
            // Created filter (created timestamp)
            DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Created"), "Tasks.Created", ref sWhere);

            //---------------------
            // Employee filter
            AddUserWhereClause(DisplayOptions.GetFilterValue("Users"), "Tasks.UserID", ref sUserWhere);

            // Favorite projects filter
            AddIdsToWhereClause(DisplayOptions.GetFilterValue("Favorites-Projects"),
                                "Tasks.ProjectID", "Projects", ref sWhere);
            // Project filter
            AddProjectWhereClause(DisplayOptions.GetFilterValue("Projects"), "Tasks.ProjectID", ref sWhere);

            // Subproject filter
            AddSubprojectWhereClause(DisplayOptions.GetFilterValue("Subprojects"), "Tasks.SubsystemID", ref sWhere);

            // Project task filter
            AddProjectTaskWhereClause(DisplayOptions.GetFilterValue("Project tasks"), "Tasks.ProjectTaskID", ref sWhere);

            // Category filter
            AddCategoryWhereClause(DisplayOptions.GetFilterValue("Categories"), "Tasks.CategoryID", ref sWhere);

            // Client filter
            AddClientWhereClause(DisplayOptions.GetFilterValue("Clients"), "Tasks.ClientID", ref sWhere);

            // Billing filter
            AddBillingWhereClause(DisplayOptions.GetFilterValue("Billing"), "Tasks.Billable", ref sWhere);

            // Portfolio filter
            AddPortfolioWhereClause(DisplayOptions.GetFilterValue("Portfolios"), "Projects.ProjectTypeID", ref sWhere);

            // User role filter
            AddRoleWhereClause(DisplayOptions.GetFilterValue("Roles"), "Users.RoleID", ref sWhere);

            // Timer filter
            AddTimerWhereClause(DisplayOptions.GetFilterValue("Timer"), ref sWhere);

            // Completion filter
            AddCompletionWhereClause(DisplayOptions.GetFilterValue("Completion"), ref sWhere);

            // Duration filter
            AddDurationWhereClause(DisplayOptions.GetFilterValue("Duration"), "Tasks", ref sWhere);

            // Item name filter
            AddItemNameWhereClause(DisplayOptions.GetFilterValue("Item name"), "Tasks.[Desc]", ref sWhere);

            // Task name filter
            AddDbColumnWhereClause(DisplayOptions.GetFilterValue("Task name"), "ProjectTasks.[Name]", ref sWhere);

            // Text filters
            AddDbColumnWhereClause(DisplayOptions.GetFilterValue("Text 1"), "Tasks.UserText1", ref sWhere);

            AddDbColumnWhereClause(DisplayOptions.GetFilterValue("Text 2"), "Tasks.UserText2", ref sWhere);

            AddDbColumnWhereClause(DisplayOptions.GetFilterValue("Text 3"), "Tasks.UserText3", ref sWhere);

            // Project manager filter
            if (!String.IsNullOrEmpty(DisplayOptions.GetFilterValue("Project managers")))
            {
                // Unlike the surrounding filters, this call is skipped entirely when the value is
                // empty.
                AddProjMgrWhereClause(DisplayOptions.GetFilterValue("Project managers"), "Projects.ManagerID", ref sWhere);
            }

            // Assembly lines filter
            AddAssyLineWhereClause(DisplayOptions.GetFilterValue("Assembly lines"), "Tasks.AssemblyLineIDs", ref sWhere);

            // Custom where filter
            AddCustomWhereClause(DisplayOptions.GetFilterValue("Custom where"), ref sWhere);

            // Custom field filters
            AddCustomFieldsWhereClause(DisplayOptions, ref sWhere);
            // A custom where clause turns off the default date window further down, so the custom
            // condition alone decides which rows are returned.
            bool bCustomWhere = !String.IsNullOrEmpty(DisplayOptions.GetFilterValue("Custom where"));

            // This must be read after every explicit filter has been applied. It is true only when
            // no filter produced a condition and the login was not already restricted, and only
            // then may the default user restriction be added.
            bool bIsSettingAutoFilter = String.IsNullOrEmpty(sWhere) && String.IsNullOrEmpty(sUserWhere) && !bLoginWasFiltered;

            //---------------------
            // Timesheet start/end dates
            DateTime dtStart, dtEnd;
            // Reads the explicit start and end from the "Date range" filter. A side whose year is
            // below Globals.YEAR19700101 counts as unset.
            DisplayOptions.GetWhereClauseDates(DisplayOptions.GetFilterValue("Date range"), "Tasks.StartTime", out dtStart, out dtEnd);

            // This branch runs when neither date is set and the Created filter is empty. When the
            // Created filter has a value, no StartTime condition is added on either branch.
            if ((dtStart.Year < Globals.YEAR19700101) && (dtEnd.Year < Globals.YEAR19700101) && !bIsUsingRelDate)
            {
                // Default dates are added only when the options ask for them and there is no
                // custom where clause. Otherwise the query has no StartTime limit at all.
                if (DisplayOptions.bSupplyDefaultDatesWhenNone && !bCustomWhere)
                {

                    // Timesheet grid options carry their own window. It is applied as an inclusive
                    // start and an exclusive end on Tasks.StartTime.
                    TimesheetGridDisplayOptions tsOptions = DisplayOptions as TimesheetGridDisplayOptions;
                    if (tsOptions != null)
                    {
                        // We're in timesheet mode: use timesheetgrid's dates
                        if (!String.IsNullOrEmpty(sWhere))
                        {
                            // The joiner goes in only when something is already there, so an
                            // otherwise empty clause does not begin with AND.
                            sWhere += " AND\r\n    ";
                        }
                        sWhere += "Tasks.StartTime >= " + Globals.BuildSQLQueryDateString(GlobalVars, tsOptions.TimesheetStartDate);
                        sWhere += " AND ";
                        sWhere += "Tasks.StartTime <  " + Globals.BuildSQLQueryDateString(GlobalVars, tsOptions.TimesheetEndDate);
                    }
                    else
                    {
                        // By default, view all timelog entries from the most recent one minus 30
                        // days all the way to the end of the current week.
                        int iLastHowManyDays = 30;

                        // Looks up the newest creation time in Tasks so that the 30-day window is
                        // measured back from the latest entry, not from today.
                        BaseDataSet bSet = new BaseDataSet(GlobalVars);
                        System.DateTime dtMostRecentCreation = bSet.QueryMostRecentCreationDate("Tasks");
                        if (dtMostRecentCreation.Year > Globals.YEAR19700101)
                        {
                            // Worked example: if the newest entry was created 10 days ago, then
                            // now minus (that time minus 30 days) is 40 days, so the window
                            // reaches 40 days back. If no creation date is found, the value stays
                            // at 30.
                            TimeSpan ts = DateTime.Now - dtMostRecentCreation.AddDays(-iLastHowManyDays);
                            iLastHowManyDays = ts.Days;
                        }

                        if (!String.IsNullOrEmpty(sWhere))
                        {
                            sWhere += " AND\r\n    ";
                        }
                        // The upper bound is the start of next week relative to
                        // DisplayOptions.WeekStart, so entries through the end of the current week
                        // are included.
                        sWhere += "Tasks.StartTime >= " + Globals.BuildSQLQueryDateString(GlobalVars, Globals.LastDays(iLastHowManyDays));
                        sWhere += " AND ";
                        sWhere += "Tasks.StartTime <  " + Globals.BuildSQLQueryDateString(GlobalVars, Globals.NextWeek(DisplayOptions.WeekStart));

                        // Records the default start limit in the auto-filter text, so the display
                        // can show that the rows were narrowed without an explicit filter.
                        DisplayOptions.sAutoFilter += "Start > " + Globals.LastDays(iLastHowManyDays).ToShortDateString();

                        // When the Users filter is empty, restrict the entries to the
                        // filtered login user.
                        if (bIsSettingAutoFilter && !String.IsNullOrEmpty(sUsername))
                        {
                            // The login user restriction is added here only when no other filter
                            // was set. The flags are then updated so the timesheet step further
                            // down does not add the same user clause a second time.
                            AddUserWhereClause(sUsername, "Tasks.UserID", ref sWhere);
                            bIsSettingAutoFilter = false;
                            bLoginWasFiltered = true;
                            if (!String.IsNullOrEmpty(sEmployeeGroupAutofilter))
                            {
                                if (!String.IsNullOrEmpty(DisplayOptions.sAutoFilter))
                                {
                                    DisplayOptions.sAutoFilter += ", ";
                                }
                                DisplayOptions.sAutoFilter += sEmployeeGroupAutofilter;
                            }
                        }
                    }
                }
            }
            else
            {
                // Reached when at least one explicit date is set, or when the Created filter has a
                // value. In the second case nothing is added.
                if (!bIsUsingRelDate)
                {
                    if (!String.IsNullOrEmpty(sWhere))
                    {
                        sWhere += " AND\r\n    ";
                    }
                    // Each side is added on its own. Only a start gives "StartTime >= start", and
                    // only an end gives "StartTime < end".
                    if (dtStart.Year > Globals.YEAR19700101)
                    {
                        sWhere += "Tasks.StartTime >= " + Globals.BuildSQLQueryDateString(GlobalVars, dtStart);
                    }
                    // The AND between the two bounds is needed only when both sides are set.
                    if ((dtStart.Year > Globals.YEAR19700101) && (dtEnd.Year > Globals.YEAR19700101))
                    {
                        sWhere += " AND ";
                    }
                    if (dtEnd.Year > Globals.YEAR19700101)
                    {
                        sWhere += "Tasks.StartTime <  " + Globals.BuildSQLQueryDateString(GlobalVars, dtEnd);
                    }
                }
            }

            // The employee condition is put at the front of the assembled clause instead of being
            // appended. For example, "A AND B" with user clause U becomes "U AND A AND B".
            if (!String.IsNullOrEmpty(sUserWhere))
            {
                if (!String.IsNullOrEmpty(sWhere))
                {
                    // Uses the same joiner with line break and indent as the other conditions, so
                    // the generated SQL stays readable.
                    sWhere = sUserWhere + " AND\r\n    " + sWhere;
                }
                else
                {
                    sWhere = sUserWhere;
                }
            }

            // Timesheet grids always limit rows to the resolved login user unless an earlier step
            // has already done so.
            if ((DisplayOptions is TimesheetGridDisplayOptions) &&
                !bLoginWasFiltered && !String.IsNullOrEmpty(sUsername))
            {

                AddUserWhereClause(sUsername, "Tasks.UserID", ref sWhere);
            }

            // If user is not an admin, further restrict timelogs by ProjectUsers table (if required)
            AddLoginUserProjectAssignmentsWhereClause(ref sWhere);

            // Runs after every condition has been assembled, so relative date tokens anywhere in
            // the clause, including those from a custom where, are replaced.
            CheckReplaceRelativeDates(ref sWhere);
            // Called last, so the record-limit note is added after every other auto-filter note.
            DisplayOptions.AddLimitRecordsToAutoFilter();

            return sWhere;
        }

        public override string BuildCalendarSelectClause(RecordsetDisplayOptions DisplayOptions, string sFromTable)
        {
            // An empty table name falls back to this set's own sDbTable. The name is written as a
            // literal into the COL_DBTABLE column.
            if (String.IsNullOrEmpty(sFromTable))
            {
                sFromTable = sDbTable;
            }

            // Duration is stored in seconds. For example, 5400 seconds gives 1.50 hours, cast to
            // two decimals; the bMsAccess flag switches to the ROUND form.
            string sHours = "CAST((Tasks.Duration/3600.0) AS NUMERIC (16,2))";
            if (GlobalVars.bMsAccess)
            {
                sHours = "ROUND((Tasks.Duration/3600.0), 2)";
            }

            // Returns only the select list, capped at 500 rows. It names Tasks and Users columns,
            // so the query it is joined into must provide both tables. COL_CALN_ITEMHOURS holds
            // the unrounded hours, while COL_CALN_ITEMEXTRA holds the two-decimal form.
            return "SELECT TOP 500 \r\n" +
                "    Tasks.GUID AS 'GUID', \r\n" +
                "    Tasks.[Desc] AS '" + COL_CALN_ITEMNAME + "', \r\n" +
                "    Tasks.StartTime AS '" + COL_CALN_ITEMSTART + "', \r\n" +
                "    Tasks.EndTime AS '" + COL_CALN_ITEMEND + "', \r\n" +
                "    (Tasks.Duration/3600.0) AS '" + COL_CALN_ITEMHOURS + "', \r\n" +
                "    Users.[User] AS '" + COL_CALN_ITEMEMPL + "', \r\n" +
                "    '" + Images.RECORD_TIMELOG_ENABLED + "' AS '" + COL_CALN_ITEMIMAGE + "', \r\n" +
                "    '0' AS '" + COL_CALN_ITEMCOLOR + "', \r\n" +
                "    " + sHours + " AS '" + COL_CALN_ITEMEXTRA + "', \r\n" +
                "    Tasks.[Desc] AS '" + COL_CALN_ITEMTOOLTIP + "', \r\n" +
                "    '" + sFromTable + "' AS '" + COL_DBTABLE + "', \r\n" +
                "    '' AS '" + COL_RECORDSET + "'";
        }

        //-------------------------------------------------------------------------------------------
        // Custom functions
        //-------------------------------------------------------------------------------------------
        /// <summary>
        /// Calculate summary and details on total hours, filtered per given
        /// criteria; uses whatever timelogs were queried via QueryDataTable.
        /// In order to use this function, we first QueryDataTable with the
        /// date range, and then call this.
        /// </summary>
        /// <param name="Start">Inclusive</param>
        /// <param name="End"></param>
        /// <param name="sClientId">GUID for client to filter results on, or null/empty to not filter.</param>
        /// <param name="sProjectId">GUID for project to filter results on, or null/empty to not filter; or no_xxx GUID to also include entries without a project</param>
        /// <param name="sSubprojectId">GUID for subproject to filter results on, or null/empty to not filter.</param>
        /// <param name="sProjectTaskId">GUID for project task to filter results on, or null/empty to not filter; "NULL" to return only entries without one.</param>
        /// <param name="sCategoryId">GUID for category to filter results on, or null/empty to not filter.</param>
        /// <returns>RecordsetListValue with details and summary info (DoubleValue is the total hours sum), or null if no matches</returns>
        public RecordSetListValue CalcTotalHours(DateTime Start, DateTime End, string sClientId, string sProjectId, string sSubprojectId, string sProjectTaskId, string sCategoryId)
        {
            // Works only on rows already in the "Tasks" table. A missing or empty table returns
            // null, the same as finding no matches.
            DataTable tblTasks = Tables["Tasks"];
            if (tblTasks == null)
            {
                return null;
            }
            if (tblTasks.Rows.Count == 0)
            {
                return null;
            }
            // The running total is also copied into DoubleValue after every match, so the returned
            // value always holds the final sum.
            double dTotalHours = 0.00;
            RecordSetListValue RSLVListValue = new RecordSetListValue();
            RSLVListValue.bValuesQueried = true;
            // Criteria are checked in this order: both times present, date overlap, project task,
            // then client, project, subproject and category. Rows that fail any check are skipped.
            foreach (DataRow Row in tblTasks.Rows)
            {
                string sRecordId = Row["GUID"].ToString();
                string sDesc = Row["Desc"].ToString();
                string sStart = Row["StartTime"].ToString();
                string sEnd = Row["EndTime"].ToString();
                string sDuration = Row["Duration"].ToString();

                // Rows missing either a start or an end time are left out of the total.
                if (!string.IsNullOrEmpty(sStart) && !string.IsNullOrEmpty(sEnd))
                {
                    DateTime dtStart = Globals.StringToDateTime(sStart);
                    DateTime dtEnd = Globals.StringToDateTime(sEnd);
                    // Duration is read as whole seconds and turned into hours. For example, 9000
                    // seconds gives 2.5 hours; this figure is used unless the row gets clipped.
                    double dHours = (double)Globals.StringToLong(sDuration) / 3600.00;
                    // Keeps only rows that overlap the range: a row is dropped when it starts at
                    // or after End, or when it ends before Start.
                    if ((dtStart >= End) || (dtEnd < Start))
                    {
                        continue;
                    }

                    string sRClientId = Row["ClientId"].ToString();
                    string sProjId = Row["ProjectId"].ToString();
                    string sSubsysId = Row["SubsystemId"].ToString();
                    string sProjTaskId = Row["ProjectTaskId"].ToString();
                    string sCatId = Row["CategoryId"].ToString();

                    // "NULL" is a special value: it keeps only rows with no project task. Any
                    // other non-empty value must match case-insensitively, and an empty value does
                    // not filter.
                    if (sProjectTaskId == "NULL")
                    {
                        if (!String.IsNullOrEmpty(sProjTaskId))
                        {
                            continue;
                        }
                    }
                    else if (!string.IsNullOrEmpty(sProjectTaskId) &&
                        (string.Compare(sProjTaskId, sProjectTaskId, true) != 0))
                    {
                        continue;
                    }

                    // When the requested project id contains NO_GUID, rows without a project also
                    // count as project matches. Rows that do have a project must still equal the
                    // whole requested string.
                    bool bNO_GUIDprojects = !string.IsNullOrEmpty(sProjectId) && sProjectId.Contains(NO_GUID);
                    bool bProjIdIsNullOrEmpty = string.IsNullOrEmpty(sProjId);
                    bool bSupportSpecialEstimateProposals = (bNO_GUIDprojects && bProjIdIsNullOrEmpty);

                    bool bClientIdIsEmpty = string.IsNullOrEmpty(sClientId);
                    bool bProjectIdIsEmpty = string.IsNullOrEmpty(sProjectId);
                    bool bSubprojectIdIsEmpty = string.IsNullOrEmpty(sSubprojectId);
                    bool bCategoryIsEmpty = string.IsNullOrEmpty(sCategoryId);

                    // Every comparison ignores case. A criterion that is empty lets every row
                    // through, because the IsEmpty flag short-circuits the nested checks below.
                    bool bClientEquals = string.Compare(sRClientId, sClientId, true) == 0;
                    bool bProjectEquals = string.Compare(sProjId, sProjectId, true) == 0;
                    bool bSubproEquals = string.Compare(sSubsysId, sSubprojectId, true) == 0;
                    bool bCategoryEquals = string.Compare(sCatId, sCategoryId, true) == 0;

                    // Overrides the project comparison only. The client, subproject and category
                    // checks still apply to these rows.
                    if (bSupportSpecialEstimateProposals)
                    {
                        bProjectEquals = true;  // go straight to added below
                    }

                    // All four criteria must pass. Each one passes either because it is empty or
                    // because it equals the row value.
                    if (bClientIdIsEmpty || bClientEquals)
                    {
                        if (bProjectIdIsEmpty || bProjectEquals)
                        {
                            if (bSubprojectIdIsEmpty || bSubproEquals)
                            {
                                if (bCategoryIsEmpty || bCategoryEquals)
                                {
                                    // Clip the entry to the requested range
                                    bool bAdjusted = false;
                                    // Clipping example: for a range of 08:00–12:00, an entry from
                                    // 07:00–09:00 becomes 08:00–09:00.
                                    if (dtStart < Start)
                                    {
                                        dtStart = Start;
                                        bAdjusted = true;
                                    }

                                    if (dtEnd > End)
                                    {
                                        dtEnd = End;
                                        bAdjusted = true;
                                    }

                                    if (bAdjusted)
                                    {
                                        // Only clipped rows recompute hours from the clipped
                                        // times, so the example above counts 1.0 hour instead of
                                        // its stored 2.0. Rows that are not clipped keep the
                                        // stored Duration figure.
                                        dHours = (dtEnd - dtStart).TotalHours;
                                    }

                                    dTotalHours += dHours;
                                    // Create detail
                                    TaskSet tsLog = new TaskSet(GlobalVars);
                                    // Each match loads its own TaskSet by GUID. Recordsets and
                                    // Values are filled in the same order, so index i in one list
                                    // matches index i in the other.
                                    tsLog.QueryById(sRecordId);
                                    // Add to list
                                    RSLVListValue.DoubleValue = dTotalHours;
                                    RSLVListValue.Recordsets.Add(tsLog);
                                    RSLVListValue.Values.Add(dHours);
                                }
                            }
                        }
                    }
                }
            }
            // A zero total returns null even when rows matched, for example when every matching
            // entry has zero duration.
            if (dTotalHours == 0.00)
            {
                return null;
            }
            return RSLVListValue;
        }

		/// <summary>
		/// Builds an extended display name for use in an arraylist, by calling
		/// GetTimelogSet to query the current row; then build timelog
		/// specific display name: start time, name and employee.
		/// </summary>
		/// <param name="Row">Current DataRow with data</param>
		/// <param name="sRecordId">GUID of timelog, to query</param>
		/// <param name="sName">Simple name of the record in the datarow</param>
		/// <returns>New name</returns>
        public override string GetExtendedArrayListDisplayName(DataRow Row, string sRecordId, string sName)
		{
			// If no timelog set is found for the id, the plain name is returned unchanged.
			TaskSet tsSel = this.GetTimelogSet(sRecordId, false);
			if (tsSel == null)
			{
				return sName;
			}

			// Create new display name for dropdown.
			string sDate = tsSel.GetStartTimeAsString();
			string sUser = tsSel.GetUserName();
			// The result has the form "start, name, user", with the start time first so that
			// dropdown entries group by when they were logged.
			sName = sDate + ", " + sName + ", " + sUser;

			return sName;
		}

        /// <summary>
        /// Stores in GlobalVars whether the logged-in user may edit timelogs
        /// and their dates.
        /// </summary>
        /// <param name="gv"></param>
        public static void SetLoggedInUserCanEditTimeLogs(GlobalVars gv)
        {
            // A null GlobalVars leaves both flags as they were.
            if (gv == null)
            {
                return;
            }

            UserSet uSet = new UserSet(gv);
            // Both flags are checked for the login user and stored on GlobalVars.
            // CanLoggedInUserRowDrop and GetPropertyReadOnly read them, so this must run before
            // either one can give a correct answer.
            gv.bCanLoggedInUserEditTimelogs = uSet.LoggedInUserHasRight(gv.UserLogin,
                UserSet.UR_TL_EDIT);
            gv.bCanLoggedInUserEditTimelogDates = uSet.LoggedInUserHasRight(gv.UserLogin,
                UserSet.UR_TL_DATES);
        }

        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            switch (sDbColumn)
            {
                // Id-backed properties return a TreeListItem that pairs the display name with the
                // stored id, so the grid shows the name and keeps the id.
                case STPropertyID.User_Property:
                    return new TreeListItem(GetUserName(),
                        GetValue(TASKS_USERID));

                case STPropertyID.Start_Property:
                    return GetStartTime();

                case STPropertyID.StartShort_Property:
                    return GetShortStartDateAsString();

                // A stop time whose year is below Globals.YEAR19700101 counts as unset and is
                // shown as an empty string instead of a date.
                case STPropertyID.Stop_Property:
                    DateTime dtStop = GetStopTime();
                    if (dtStop.Year > Globals.YEAR19700101)
                    {
                        return dtStop;
                    }
                    return "";

                case STPropertyID.Actual_Property:
                    return GetActualWorkRealtimeAsString();

                case STPropertyID.ActualRounded_Property:
                    return GetActualWorkRoundedAsString();

                case STPropertyID.Project_Property:
                    return new TreeListItem(GetProjectName(),
                        GetValue(TASKS_PROJECTID));

                case STPropertyID.Client_Property:
                    return new TreeListItem(GetClientName(),
                        GetValue(TASKS_CLIENTID));

                case STPropertyID.Subproject_Property:
                    return new TreeListItem(GetSubprojectName(),
                        GetValue(TASKS_SUBSYSTEMID));

                case STPropertyID.ProjectTask_Property:
                    return new TreeListItem(GetProjectTaskName(),
                        GetValue(TASKS_PROJECTTASKID));

                case STPropertyID.Category_Property:
                    return new TreeListItem(GetCategoryName(),
                        GetValue(TASKS_CATEGORYID));

                case STPropertyID.PayType_Property:
                    return new TreeListItem(GetPayTypeAsString(),
                        GetValue(TASKS_PAYTYPE));

                case STPropertyID.Notes_Property:
                    // Notes are returned as an editable multiline wrapper bound to TASKS_DESC, not
                    // as a plain string.
                    return new MultilineRecordsetTextProperty(this, TASKS_DESC, 0, 0);

                case STPropertyID.Billable_Property:
                    return GetBillable();

                case STPropertyID.Billed_Property:
                    return GetBilled();

                case STPropertyID.Approved_Property:
                    return GetApproved();

                case STPropertyID.ApprovedBy_Property:
                    return GetApprovedByAsString();

                case STPropertyID.ApprovedDate_Property:
                    return GetApprovedDateAsLongString();

                case STPropertyID.ClientRate_Property:
                    return GetClientRateAsString();

                case STPropertyID.SalaryRate_Property:
                    return GetSalaryRateAsString();

                case STPropertyID.CostClient_Property:
                    return GetCostClientAsString();

                case STPropertyID.CostSalary_Property:
                    return GetCostSalaryAsString();

                case STPropertyID.RegularHours_Property:
                    // Computed hour and cost figures are formatted with two decimals, so 1.5 is
                    // shown as "1.50".
                    return GetComputedRegularHours().ToString("F2");

                case STPropertyID.Overtime_Property:
                    return GetComputedOvertimeHours().ToString("F2");

                case STPropertyID.DoubleTimeHours_Property:
                    return GetComputedDoubleTimeHours().ToString("F2");
                
                case STPropertyID.OvertimeSummary_Property:
                    return GetComputedOvertimeSummary();

                case STPropertyID.CostSalaryOvertime_Property:
                    return GetComputedCostSalaryOvertime().ToString("F2");

                case STPropertyID.CostClientOvertime_Property:
                    return GetComputedCostClientOvertime().ToString("F2");

                case STPropertyID.CostSalaryWithOvertime_Property:
                    return GetComputedCostSalaryWithOvertime().ToString("F2");

                case STPropertyID.CostClientWithOvertime_Property:
                    return GetComputedCostClientWithOvertime().ToString("F2");

                case STPropertyID.TimerRunning_Property:
                    return IsThisTimelogRunning();

                case STPropertyID.Workgroup_Property:
                    return GetWorkgroupName();
            }
            // Any property not listed above, including custom fields, is handled by the base
            // class.
            return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
        }

        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            switch (sDbColumn)
            {
                // Each case sends the edited value to the matching Set…Update or Set… method,
                // which turns the object into the stored field.
                case STPropertyID.User_Property:
                    SetUserIdUpdate(obj);
                    break;

                case STPropertyID.Start_Property:
                    SetStartUpdate(obj);
                    break;

                case STPropertyID.Stop_Property:
                    SetStopUpdate(obj);
                    break;

                case STPropertyID.Actual_Property:
                    SetActualWorkUpdate(obj);
                    break;

                case STPropertyID.Project_Property:
                    SetProjectIdUpdate(obj);
                    break;

                case STPropertyID.Client_Property:
                    SetClientIdUpdate(obj);
                    break;

                case STPropertyID.Subproject_Property:
                    SetSubprojectIdUpdate(obj);
                    break;

                case STPropertyID.Category_Property:
                    SetCategoryIdUpdate(obj);
                    break;

                case STPropertyID.ProjectTask_Property:
                    SetProjectTaskIdUpdate(obj);
                    break;

                case STPropertyID.PayType_Property:
                    SetPayTypeUpdate(obj);
                    break;

                case STPropertyID.Notes_Property:
                    SetNotes(obj);
                    break;

                case STPropertyID.Billable_Property:
                    SetBillableUpdate(obj);
                    break;

                case STPropertyID.Billed_Property:
                    SetBilledUpdate(obj);
                    break;

                case STPropertyID.Approved_Property:
                    SetApprovedUpdate(obj);
                    break;

                case STPropertyID.ClientRate_Property:
                    SetClientRateUpdate(obj);
                    break;

                case STPropertyID.SalaryRate_Property:
                    SetSalaryRateUpdate(obj);
                    break;

                case STPropertyID.CostClient_Property:
                    SetCostClient(obj);
                    break;

                case STPropertyID.CostSalary_Property:
                    SetCostSalary(obj);
                    break;

                // The timer state is display-only here, so writes to it are ignored and do not
                // reach the base class.
                case STPropertyID.TimerRunning_Property:
                    break;

                default:
                    // Properties with no case here, including display-only ones such as StartShort
                    // and ActualRounded, are passed to the base class.
                    base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
                    break;
            }
        }

        /// <summary>
		/// Timelogs can drag-n-drop themselves to another project or client (by
		/// making them appear as timelogs of that project or client).
		/// </summary>
		/// <returns></returns>
		public override bool SupportsRowDrop()
		{
			// Lets timelog rows be dragged. Whether a particular drop is allowed is decided in
			// CanLoggedInUserRowDrop and PlanRowDrop.
			return true;
		}

		/// <summary>
		/// STR-8485: row drop requires the right to edit timelogs
		/// </summary>
		/// <returns></returns>
		public override bool CanLoggedInUserRowDrop()
		{
			// Depends on SetLoggedInUserCanEditTimeLogs having set this flag beforehand.
			return GlobalVars.bCanLoggedInUserEditTimelogs;
		}

		public override RowDropItem PlanRowDrop(string sTargetKind, string sTargetId)
		{
			// Only project, subproject and client targets get timelog-specific handling. Every
			// other target kind is left to the base class.
			if ((sTargetKind != DROPKIND_PROJECT) && (sTargetKind != DROPKIND_SUBPROJECT) &&
				(sTargetKind != DROPKIND_CLIENT))
			{
				return base.PlanRowDrop(sTargetKind, sTargetId);
			}

            // STR-9269 and STR-9293
            if (!GlobalVars.UserLogin.bAdmin)
            {
                // This record must be owned by the logged in user.
                if (string.Compare(GetUserId() ?? "", GlobalVars.UserLogin.sUserId, true) != 0)
                {
                    // Prevent modification of other employees' timelogs...
                    // This is just paranoid because this part of the UI
                    // should've already prevented this from happening.
                    return new RowDropItem(this) { Blocker = "This record type cannot be moved here" };
                }
            }


			// The generic project-kind plan supplies the property changes. If it will not move the
			// row, it is returned as is and the lock-date check is skipped.
			RowDropItem dropThis = PlanProjectKindDrop(sTargetKind, sTargetId);
			if (!dropThis.WillMove)
			{
				return dropThis;
			}
			
			// Check timesheet lock dates, and block if required STR-5800.
			Prompt PromptSelect = null;
			// The lock-date check covers this timelog's start and stop dates for the login user. A
			// row inside a locked range is blocked even when the move itself is valid.
			TimesheetLockDatesSet lockDatesSet = new TimesheetLockDatesSet(GlobalVars);
			bool bLockDatesAreUp;
			// The empty strings and the outputs bLockDatesAreUp and PromptSelect are not used
			// after this call; only the return value decides whether the drop is blocked.
			if (lockDatesSet.IsInLockedDateRange(GlobalVars.UserLogin,
				GetStartDate(), GetStopDate(), "", "", out bLockDatesAreUp, out PromptSelect))
			{
				dropThis.Blocker = "This time log is in a locked date range";
				return dropThis;
			}
			// Checks whether the planned changes include the project or subproject. A move that
			// changes only the client does not reach the note below.
			bool bMovingClientAndProject = false;
			foreach (KeyValuePair<string, string> kvp in dropThis.Changes)
			{
				if ((kvp.Key == STPropertyID.Project_Property) ||
					(kvp.Key == STPropertyID.Subproject_Property))
				{
					bMovingClientAndProject = true;
				}
			}
			// The note is added only when the record actually has a project task, and is appended
			// after any note that is already there.
			if (bMovingClientAndProject)
			{
				//-----------------------
				// Also handle ProjectTask, which can only have one value
					
				if (!String.IsNullOrEmpty(GetValue(TASKS_PROJECTTASKID)))
				{
					// The note joins existing text with "; " and starts its clause in lowercase,
					// so the combined note reads as one sentence.
					dropThis.Note = String.IsNullOrEmpty(dropThis.Note) ? "Their project task will be cleared" : dropThis.Note + "; their project task will be cleared";
				}
			}
			return dropThis;
		}
        
        //-------------------------------------------------------------------------------------------
        // User permissions
        //-------------------------------------------------------------------------------------------
        /// <summary>
        /// If the global user object has permission to 
        /// edit timesheet entries, property can be modified.
        /// </summary>
        /// <param name="sDbColumn"></param>
        /// <returns></returns>
        public override bool GetPropertyReadOnly(string sDbColumn)
        {
            // Without the general edit right, every property is read-only, and the column-specific
            // rules below are never checked.
            if (!GlobalVars.bCanLoggedInUserEditTimelogs)
            {
                return true; // no WRITEs on any property
            }

            switch (sDbColumn)
            {
                // Billed can be changed only on billable entries.
                case TASKS_BILLED:
                    return !IsBillable();

                // Start, Stop and Actual all follow the separate right to edit timelog dates, so a
                // user may be able to edit timelogs but not their times.
                case STPropertyID.Start_Property:
                    return !GlobalVars.bCanLoggedInUserEditTimelogDates;

                case STPropertyID.Stop_Property:
                    return !GlobalVars.bCanLoggedInUserEditTimelogDates;

                case STPropertyID.Actual_Property:
                    return !GlobalVars.bCanLoggedInUserEditTimelogDates;

            }

            // Any property not listed above can be edited by users who have the edit right.
            return false; // no restrictions
        }


        //-------------------------------------------------------------------------------------------
        // Combo items
        //-------------------------------------------------------------------------------------------
        /// <summary>
        /// Build and return lists of valid values for given property dropdowns.
        /// We totally rebuild these lists every time.
        /// </summary>
        /// <param name="sDbColumn">Property ID</param>
        /// <param name="bAddAllOption">Passed on only for properties not handled here</param>
        /// <param name="bAddNoneOption">Passed on only for properties not handled here</param>
        /// <returns>List of values, each a TreeListItem</returns>
        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
        {
            // Most lists are rebuilt from fresh global sets on each call, and the refreshed set is
            // stored back on GlobalVars for other users of that set.
            switch (sDbColumn)
            {
                case STPropertyID.User_Property:
                    // STR-7986: User dropdown, in grids
                    this.GlobalVars.GlobalUserSet = GetGlobalUserSet(true);
                    // The user list has no "none" choice, while the project, client, subproject
                    // and category lists do.
                    return this.GlobalVars.GlobalUserSet.GetPropertyComboBoxListChoices("", false, false);
                
                case STPropertyID.Project_Property:
                    this.GlobalVars.GlobalProjectSet = GetGlobalProjectSet(true);
                    return this.GlobalVars.GlobalProjectSet.GetPropertyComboBoxListChoices("", false, true);
                
                case STPropertyID.Client_Property:
                    this.GlobalVars.GlobalClientSet = GetGlobalClientSet(true);
                    return this.GlobalVars.GlobalClientSet.GetPropertyComboBoxListChoices("", false, true);
                
                case STPropertyID.Subproject_Property:
                    // Despite its name, sClientId holds the record's project id, and subprojects
                    // are queried by that project. sSubsysId is read but not passed on.
                    string sClientId = GetValue(TASKS_PROJECTID);
                    string sSubsysId = GetValue(TASKS_SUBSYSTEMID);
                    SubprojectSet subProjSet = new SubprojectSet(this.GlobalVars);
                    subProjSet.QueryByProject(sClientId);
                    return subProjSet.GetPropertyComboBoxListChoices("", false, true);
                
                case STPropertyID.Category_Property:
                    this.GlobalVars.GlobalCategorySet = GetGlobalCategorySet(true);
                    return this.GlobalVars.GlobalCategorySet.GetPropertyComboBoxListChoices("", false, true);
                
                case STPropertyID.ProjectTask_Property:
                    // Just shows whatever is legit for the current project; requires a Project to be
                    // selected: we don't look up by client because projects may not be uniquely named...

                    string sFilterByParentTaskId = "";
                    // Project task choices come from the record's current project with an empty
                    // parent-task filter. With no project set, the list depends entirely on what
                    // GetTaskListChoices returns for an empty id.
                    ProjectTaskSet pTaskSet = new ProjectTaskSet(this.GlobalVars);
                    return pTaskSet.GetTaskListChoices(GetValue(TASKS_PROJECTID), "", sFilterByParentTaskId, true, true);
                                
                case STPropertyID.PayType_Property:
                    return GetPayTypeChoices();
            }

            // bAddAllOption and bAddNoneOption matter only for properties handled by the base
            // class; the cases above set their own options.
            return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
        }
    }
}
