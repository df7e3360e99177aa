/*
 * Implements time-log (timer record) behaviour in the partial TaskSet class: splitting one stored
 * log across several jobs, building a text preview of that split, exporting rows as tab-separated
 * QuickBooks IIF time activities, and describing the grid's columns, joins, filters and grouping.
 * The setters near the end take either a raw string or a TreeListItem and resolve it to a verified
 * id. Where a plain id is not valid, they fall back to a name lookup. Each "...Update" variant
 * records the old value, calls the plain setter, and recalculates costs only when the value
 * changed, comparing without regard to case. The cost helpers at the end derive CostSalary and
 * CostClient from duration, rate and pay-type multiplier.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;

namespace cysafen
{
    public partial class TaskSet : BaseDataSet
    {
        /// <summary>
        /// Splits a stored, stopped time log into equal consecutive pieces, one kept on the
        /// original record and one new duplicate per job in the JSON list. Returns false without
        /// saving anything when the log is missing, has no stop time, or the JSON yields no
        /// non-empty list. Once the original has been shortened and saved, the method returns true,
        /// even if every job entry is skipped.
        /// </summary>
        public bool SplitTimeLogFromAddTimerSplitJson(string sTimeLogId, string sSplitTimelogIDsJson)
        {
            TaskSet ExistingTimelog = new TaskSet(GlobalVars);
            ExistingTimelog.QueryById(sTimeLogId);
            if (!ExistingTimelog.HasRecord()) return (false);

            // A running timer has no fixed span to divide, so only stopped logs are split.
            if (!ExistingTimelog.HasStopTime()) return (false);

            // The job list is taken from the first value of the parsed JSON that is a
            // List<object>. Keys are ignored, so the list's property name does not matter.
            var oDict = Globals.ParseJSON(sSplitTimelogIDsJson);
            List<object> oList = null;
            foreach (var oKV in oDict)
            {
                if (oKV.Value is List<object>) { oList = oKV.Value as List<object>; break; }
            }
            if (oList == null || oList.Count == 0) return (false);

            double dTotalDuration = ExistingTimelog.GetDuration();
            // The original keeps one share, and each list element gets one. For example, 3 hours
            // with two jobs gives 3 / (2 + 1) = 1 hour each. The divisor counts every element,
            // including ones the loop below skips.
            double dlogDuration = dTotalDuration / (oList.Count + 1);
            DateTime dtDateTimeStart = ExistingTimelog.GetStartTime();
            // Durations are in hours, as AddHours shows. A 9:00 start with 1-hour shares leaves
            // the original at 9:00–10:00, and the jobs follow at 10:00–11:00 and 11:00–12:00.
            DateTime dtDateTimeEnd = dtDateTimeStart.AddHours(dlogDuration);

            ExistingTimelog.SetStartDateNoUpdate(dtDateTimeStart);
            ExistingTimelog.SetDurationNoUpdate(dlogDuration);
            ExistingTimelog.SetStopTime(dtDateTimeEnd);

            // The marker is appended only if absent, so splitting the same log again does not
            // stack " (split across jobs)" suffixes. The text is written through SetNotes, which
            // stores into Desc.
            if (ExistingTimelog.GetDescription().IndexOf("(split across jobs)") < 0)
            {
                ExistingTimelog.SetNotes(ExistingTimelog.GetDescription() + " (split across jobs)");
            }

            ExistingTimelog.SetModified();
            // Costs depend on duration, so they are recalculated after the duration is cut and
            // before saving.
            ExistingTimelog.UpdateCostValues();
            // The history hint is set before Update so the saved change is tagged as a split.
            ExistingTimelog.sHistoryHint = "SL"; // SL = code for Split Timelog
            ExistingTimelog.Update();

            // The next piece starts where the shortened original now ends, which keeps the pieces
            // back to back without overlap.
            dtDateTimeStart = dtDateTimeEnd;

            foreach (object oJobObj in oList)
            {
                Dictionary<string, object> oResultItem = oJobObj as Dictionary<string, object>;
                if (oResultItem == null) continue;

                // Missing keys become empty strings. A value that is present but not a string
                // becomes null through the as-cast.
                string sProjId = oResultItem.ContainsKey("sProjectId") ? oResultItem["sProjectId"] as string : "";
                string sSubId = oResultItem.ContainsKey("sSubprojectId") ? oResultItem["sSubprojectId"] as string : "";
                string sCatId = oResultItem.ContainsKey("sCategoryId") ? oResultItem["sCategoryId"] as string : "";
                string sTaskId = oResultItem.ContainsKey("sProjectTaskId") ? oResultItem["sProjectTaskId"] as string : "";

                // Entries without a project id, or whose project cannot be found, are skipped and
                // receive no time slot.
                if (string.IsNullOrEmpty(sProjId)) continue;

                ProjectSet oProjectSet = GetProjectSet(sProjId, false);
                if (oProjectSet == null) continue;

                // The new log's note is built as "Project, Subproject, Task (split across jobs)".
                // The subproject and task parts are appended only when their lookups return a
                // record.
                string sTimelogNote = oProjectSet.GetName();
                SubprojectSet oSubProjectSet = GetSubprojectSet(sSubId, false);
                if (oSubProjectSet != null) sTimelogNote += ", " + oSubProjectSet.GetName();
                ProjectTaskSet oProjectTaskSet = GetProjectTaskSet(sTaskId, false);
                if (oProjectTaskSet != null) sTimelogNote += ", " + oProjectTaskSet.GetName();
                sTimelogNote += " (split across jobs)";

                dtDateTimeEnd = dtDateTimeStart.AddHours(dlogDuration);

                // Each new log starts as a Duplicate of the already-updated original, so it
                // inherits user, rates and other fields before the job-specific values below
                // overwrite them.
                TaskSet NewTimelog = ExistingTimelog.Duplicate() as TaskSet;
                if (NewTimelog != null)
                {
                    NewTimelog.SetNotes(sTimelogNote);
                    NewTimelog.SetStartDateNoUpdate(dtDateTimeStart);
                    NewTimelog.SetDurationNoUpdate(dlogDuration);
                    NewTimelog.SetStopTime(dtDateTimeEnd);
                    NewTimelog.SetModified();
                    // Project, subproject, task and category are set after Duplicate so they
                    // replace the copied values. UpdateCostValues then runs against the new job
                    // and duration.
                    NewTimelog.SetValue("ProjectID", sProjId);
                    NewTimelog.SetValue("SubsystemID", sSubId);
                    NewTimelog.SetValue("ProjectTaskID", sTaskId);
                    NewTimelog.SetValue("CategoryID", sCatId);
                    NewTimelog.UpdateCostValues();
                    NewTimelog.sHistoryHint = "SL"; // SL = code for Split Timelog
                    NewTimelog.Update();

                    // The start only advances when a duplicate was created, so a failed Duplicate
                    // leaves no gap in the sequence.
                    dtDateTimeStart = dtDateTimeEnd;
                }
            }
            return (true);
        }

        /// <summary>
        /// Builds the multi-line text shown before stopping a timer that will be split. It lists
        /// the current job with its full duration, then the current job and each listed job with
        /// its equal share. The share uses the same (count + 1) division as
        /// SplitTimeLogFromAddTimerSplitJson, but it is applied to GetActualWorkRealtime rather
        /// than the stored duration.
        /// </summary>
        public string BuildAddTimerSplitPreviewText()
        {
            // The list starts empty so that, when SplitTimelogIDs is blank or not a JSON array,
            // the divisor is 1 and the preview shows the whole duration as the only result.
            List<object> oList = new List<object>();
            string sIDs = GetValue("SplitTimelogIDs");
            // Only text beginning with "[" after leading whitespace is parsed. The comma-separated
            // form written by AddSplitTimelogIDs does not start with "[" and so yields an empty
            // list here.
            if (!string.IsNullOrEmpty(sIDs) && sIDs.TrimStart().StartsWith("["))
            {
                var oDict = Globals.ParseJSON(sIDs);
                foreach (var oKV in oDict)
                {
                    if (oKV.Value is List<object>) { oList = oKV.Value as List<object>; break; }
                }
            }

            double dImportedDuration = GetActualWorkRealtime();
            double dlogDuration = dImportedDuration / (oList.Count + 1);
            string sOriginalDuration = Globals.DoubleToStringByFormat(dImportedDuration, sHoursDisplayFormat);
            string sOtherDuration = Globals.DoubleToStringByFormat(dlogDuration, sHoursDisplayFormat);

            string sProject = GetProjectName();
            string sSubproject = GetSubprojectName();
            // The current job's label joins project, subproject and task with " - ", leaving out
            // any empty part.
            if (!string.IsNullOrEmpty(sSubproject)) sProject += " - " + sSubproject;
            string sProjectTask = GetProjectTaskName();
            if (!string.IsNullOrEmpty(sProjectTask)) sProject += " - " + sProjectTask;

            string sText = "Current timer:\r\n" + sProject + ": " + sOriginalDuration;

            sText += "\r\n\r\n";

            sText += "Results after STOP:\r\n";
            sText += sProject + ": " + sOtherDuration;

            // Job entries are resolved as in the split method. Those lacking a project id or a
            // found project are left out of the text, yet they still count in the divisor above.
            foreach (object oJobObj in oList)
            {
                Dictionary<string, object> oResultItem = oJobObj as Dictionary<string, object>;
                if (oResultItem == null) continue;

                string sProjId = oResultItem.ContainsKey("sProjectId") ? oResultItem["sProjectId"] as string : "";
                string sSubId = oResultItem.ContainsKey("sSubprojectId") ? oResultItem["sSubprojectId"] as string : "";
                string sTaskId = oResultItem.ContainsKey("sProjectTaskId") ? oResultItem["sProjectTaskId"] as string : "";

                if (string.IsNullOrEmpty(sProjId)) continue;

                ProjectSet oProjectSet = GetProjectSet(sProjId, false);
                if (oProjectSet == null) continue;

                string sCompleteName = oProjectSet.GetName();
                SubprojectSet oSubProjectSet = GetSubprojectSet(sSubId, false);
                if (oSubProjectSet != null) sCompleteName += " - " + oSubProjectSet.GetName();
                ProjectTaskSet oProjectTaskSet = GetProjectTaskSet(sTaskId, false);
                if (oProjectTaskSet != null) sCompleteName += " - " + oProjectTaskSet.GetName();

                sText += "\r\n" + sCompleteName + ": " + sOtherDuration;
            }

            return (sText);
        }

        /// <summary>
        /// Appends an id to the comma-separated SplitTimelogIDs value. Empty ids are ignored. The
        /// append is skipped when the current text already contains sId anywhere, which also covers
        /// a repeated call with the same id.
        /// </summary>
        public void AddSplitTimelogIDs(string sId)
        {
            if (string.IsNullOrEmpty(sId)) return;

            string ids = GetValue("SplitTimelogIDs");
            if (ids.IndexOf(sId) >= 0) return;
            if (!string.IsNullOrEmpty(ids)) ids += ",";
            ids += sId;
            SetValue("SplitTimelogIDs", ids);
        }

        /// <summary>
        /// Splits this record into two entries with the same project, subproject, task and notes,
        /// each taking half the duration. For example, 2.5 hours becomes 1.25 and 1.25. The
        /// parallel lists are index-aligned, so entry i of every list describes piece i. The last
        /// argument passed to SplitTimeLog is false.
        /// </summary>
        public bool SplitThisTimelog()
        {
            var projectids = new List<string>();
            var projectTaskids = new List<string>();
            var subProjectids = new List<string>();
            var notes = new List<string>();
            var durations = new List<double>();

            projectids.Add(GetProjectId());
            projectids.Add(GetProjectId());

            projectTaskids.Add(GetProjectTaskId());
            projectTaskids.Add(GetProjectTaskId());

            subProjectids.Add(GetSubprojectId());
            subProjectids.Add(GetSubprojectId());

            notes.Add(GetNotes());
            notes.Add(GetNotes());

            durations.Add(GetDuration() / 2);
            durations.Add(GetDuration() / 2);

            return (SplitTimeLog(GetGUID(), projectids, subProjectids, projectTaskids, notes, durations, false));
        }

        /// <summary>
        /// Produces QuickBooks IIF text, tab-separated with CRLF line ends, for every row in this
        /// set's table. It writes a TIMERHDR header, then a !TIMEACT column line, then one TIMEACT
        /// line per exported row. Returns null, leaving sResults empty, when the table is absent.
        /// When bMarkItemsAsBilled is true, each exported log is saved with Billed set before its
        /// line is written.
        /// </summary>
        public string BuildQuickBooksIifData(string sCompanyName, string sCompanyNum, bool bMarkItemsAsBilled, out string sResults)
        {
            string sOutput = "";
            string sSyncVersion = "8";
            sResults = "";
            int iResultCount = 0;
            // The header row's columns and the value row below must stay in the same order. The
            // company name and number fill COMPANYNAME and COMPANYCREATETIME.
            sOutput += "!TIMERHDR" + "\t" + "VER" + "\t" + "REL" + "\t" + "COMPANYNAME" + "\t" + "IMPORTEDBEFORE" + "\t" + "FROMTIMER" + "\t" + "COMPANYCREATETIME" + "\r\n";
            sOutput += "TIMERHDR" + "\t" + sSyncVersion + "\t" + "0" + "\t" + sCompanyName + "\t" + "N" + "\t" + "Y" + "\t" + sCompanyNum + "\r\n";
            sOutput += "\r\n";
            // The data columns in order are DATE, JOB, EMP, ITEM, PITEM, DURATION, PROJ, NOTE,
            // XFERTOPAYROLL and BILLINGSTATUS. Each TIMEACT line below writes exactly one field
            // per column.
            sOutput += "!TIMEACT" + "\t" + "DATE" + "\t" + "JOB" + "\t" + "EMP" + "\t" + "ITEM" + "\t" + "PITEM" + "\t" + "DURATION" + "\t" + "PROJ" + "\t" + "NOTE" + "\t" + "XFERTOPAYROLL" + "\t" + "BILLINGSTATUS" + "\r\n";
            DataTable dt = Tables[sDbTable];
            if (dt == null) return (null);
            foreach (DataRow dbRow in dt.Rows)
            {
                string sGUID = dbRow["GUID"].ToString();
                // Each row is reloaded as its own TaskSet by GUID. A row is exported only when the
                // log and its user load, the user is flagged for QuickBooks, and the user has a
                // non-empty QuickBooks employee name. All other rows are skipped silently.
                TaskSet oTimelog = GetTimelogSet(sGUID, true);
                if (oTimelog != null)
                {
                    string sUserId = oTimelog.GetValue("UserID");
                    UserSet oUserSet = GetUserSet(sUserId, true);
                    if (oUserSet != null)
                    {
                        DateTime dtStartDate = oTimelog.GetStartDate();
                        // The date is formatted with the current culture's short date pattern.
                        string sDateText = dtStartDate.ToShortDateString();
                        if (oUserSet.GetQuickBooksIncludeEmployee())
                        {
                            string sProject = oTimelog.GetProjectName();
                            string sItem = oTimelog.GetCategoryName();
                            string sUserQBName = oUserSet.GetQuickBooksEmployeeName(true);
                            if (!string.IsNullOrEmpty(sUserQBName))
                            {
                                double dDuration = oTimelog.GetDuration();
                                // The duration is written as decimal hours with two places. For
                                // example, 1.5 becomes "1.50".
                                string sDurationText = dDuration.ToString("F2");
                                // Line breaks and tabs in the description become spaces, because a
                                // CR, LF or tab would start a new record or shift the following
                                // fields into the wrong columns.
                                string sNotes = oTimelog.GetDescription().Trim().Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ');
                                bool bIsBillableItem = oTimelog.IsBillable();
                                string sIsBillableItem = (bIsBillableItem && true) ? "1" : "0";
                                // UserText3 is exported in the PROJ column.
                                string sReferenceNumber = oTimelog.GetValue("UserText3");

                                if (bMarkItemsAsBilled)
                                {
                                    oTimelog.SetValue("Billed", "true");
                                    oTimelog.sHistoryHint = "QB";
                                    oTimelog.Update();
                                }

                                // In this line, JOB carries the project name, EMP the QuickBooks
                                // employee name and ITEM the category name. PITEM is left empty,
                                // which is why two tabs appear in a row. XFERTOPAYROLL is always
                                // "N", and BILLINGSTATUS is "1" for billable logs and "0"
                                // otherwise.
                                sOutput += "TIMEACT";
                                sOutput += "\t";
                                sOutput += sDateText;
                                sOutput += "\t";
                                sOutput += sProject;
                                sOutput += "\t";
                                sOutput += sUserQBName;
                                sOutput += "\t";
                                sOutput += sItem;
                                sOutput += "\t";
                                if (sOutput == null) sOutput = "";
                                sOutput += "\t";
                                sOutput += sDurationText;
                                sOutput += "\t";
                                sOutput += sReferenceNumber;
                                sOutput += "\t";
                                sOutput += sNotes;
                                sOutput += "\t";
                                sOutput += "N";
                                sOutput += "\t";
                                sOutput += sIsBillableItem;
                                sOutput += "\r\n";

                                iResultCount++;
                            }
                        }
                    }
                }
            }
            sOutput += "\r\n";
            // The summary is singular only for exactly one record. For example, 1 gives "Exported
            // 1 Record" and 0 gives "Exported 0 Records".
            sResults = "Exported " + iResultCount.ToString() + " Record" + (iResultCount != 1 ? "s" : "");
            return (sOutput);
        }

        /// <summary>
        /// Adds the raw ProjectID and SubsystemID columns to the select list. InsertSummaryRows
        /// needs them to build the grouping hierarchy, and the grid hides them. Each term begins
        /// with a comma, so sSelect must already contain at least one column.
        /// </summary>
        public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect)
        {
            sSelect += ",\r\n" + "    Tasks.ProjectID";
            sSelect += ",\r\n" + "    Tasks.SubsystemID";
        }

        /// <summary>
        /// Every join is LEFT OUTER, so logs with no project, client, task, category or user still
        /// appear with nulls in those columns. The ProjectTypes join references Projects, which the
        /// first join brings in.
        /// </summary>
        public override List<string> GetJoinsList()
        {
            List<string> lsJoins = new List<string> {
           "LEFT OUTER JOIN Projects ON (Tasks.ProjectID = Projects.GUID)",
           "LEFT OUTER JOIN Subsystems ON (Tasks.SubsystemID = Subsystems.GUID)",
           "LEFT OUTER JOIN Clients ON (Tasks.ClientID = Clients.GUID)",
           "LEFT OUTER JOIN ProjectTasks ON (Tasks.ProjectTaskID = ProjectTasks.GUID)",
           "LEFT OUTER JOIN Categories ON (Tasks.CategoryID = Categories.GUID)",
           "LEFT OUTER JOIN Users ON (Tasks.UserID = Users.GUID)",
           "LEFT OUTER JOIN ProjectTypes ON (Projects.ProjectTypeID = ProjectTypes.GUID)",
           };
            return (lsJoins);
        }

        /// <summary>
        /// Returns an empty string, so no timesheet-specific ordering terms are produced.
        /// </summary>
        public string BuildTimesheetOrderByClause(TimesheetGridDisplayOptions DisplayOptions)
        {
            string sOrderBy = "";
            return (sOrderBy);
        }

        /// <summary>
        /// Appends a billing condition for a named filter. A null or empty filter, or "All billing"
        /// in any case, adds nothing. The switch itself matches case-sensitively, and an
        /// unrecognised filter produces an empty term. The " AND" joiner is added only when both
        /// the existing clause and the new term are non-empty, so an empty sWhere never gains a
        /// dangling AND. For example, "Billable, unbilled" with column X gives "X &lt;&gt; 0 AND
        /// Tasks.Billed = 0".
        /// </summary>
        public override void AddBillingWhereClause(string sFilter, string sDbBillableColumn, ref string sWhere)
        {
            if ((String.IsNullOrEmpty(sFilter)) || (String.Compare(sFilter, "All billing", true) == 0)) return;

            string sFilterTerm = "";
            switch (sFilter)
            {
                case "Not billable": sFilterTerm = sDbBillableColumn + " = 0"; break;
                case "Billable, billed and unbilled": sFilterTerm = sDbBillableColumn + " <> 0"; break;
                case "Billable, unbilled": sFilterTerm = sDbBillableColumn + " <> 0 AND Tasks.Billed = 0"; break;
                case "Billable, billed": sFilterTerm = sDbBillableColumn + " <> 0 AND Tasks.Billed = 1"; break;
                case "Not billed": sFilterTerm = "Tasks.Billed = 0"; break;
            }
            if (sWhere.Length > 0 && sFilterTerm.Length > 0) sWhere += " AND\r\n" + "    ";
            sWhere += sFilterTerm;
        }

        /// <summary>
        /// Starts from the base column setup, then sorts by start time newest first. When grouping,
        /// it groups by project name and then subproject order.
        /// </summary>
        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions DisplayOptions)
        {
            GridColumns Columns = base.InitializeGridColumns(DisplayOptions);

            Columns.sSortDbColumn = "Tasks.StartTime";
            Columns.bSortAscending = false;

            if (DisplayOptions.bGroupRecords)
            {
                Columns.DisplayDbGroups.Add("Projects.Name");
                Columns.DisplayDbGroups.Add("Subsystems.[Order]");
            }

            // Sets the shared name-column field as a side effect, so code reading sDbNameColumn
            // after this call sees "Name".
            sDbNameColumn = "Name";

            return (Columns);
        }

        /// <summary>
        /// Builds every available column from property descriptors, then adjusts them. The
        /// description column is relabelled "Name" and sorted by prefix. Computed columns are
        /// marked unsortable. Salary or client cost columns are removed when the logged-in user
        /// lacks the matching right.
        /// </summary>
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            List<GridColumn> oAllGridColumns = CreateGridColumnsFromPropertyDescriptors();

            UserSet oUserSet = new UserSet(GlobalVars);
            bool bUserCanSeeCostsSalary = oUserSet.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_COSTS_SALARY);
            bool bUserCanSeeCostsClient = oUserSet.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_COSTS_CLIENT);

            GridColumn oMajorNameColumn = FindGridColumnByDbName(oAllGridColumns, "Tasks.[Desc]");
            if (oMajorNameColumn != null)
            {
                oMajorNameColumn.sHeader = "Name";
                oMajorNameColumn.sDbColumn = "Tasks.[Desc]";
                // Sorting uses only the first 25 characters of the description. LEFT is used for
                // MS Access and SUBSTRING otherwise, so both dialects produce the same ordering
                // key.
                oMajorNameColumn.sDbSqlOrderBy = (GlobalVars.bMsAccess) ? "LEFT(Tasks.[Desc], 25)" : "SUBSTRING(Tasks.[Desc], 1, 25)";
            }

            GridColumn oTimerRunningColumn = FindGridColumnByDbName(oAllGridColumns, "TimerRunning_Property");
            if (oTimerRunningColumn != null)
            {
                oTimerRunningColumn.bCanSortBy = false;
            }
            GridColumn oWorkgroupColumn = FindGridColumnByDbName(oAllGridColumns, "Workgroup_Property");
            if (oWorkgroupColumn != null)
            {
                oWorkgroupColumn.bCanSortBy = false;
            }
            GridColumn oApprovedByColumn = FindGridColumnByDbName(oAllGridColumns, "ApprovedBy_Property");
            if (oApprovedByColumn != null)
            {
                oApprovedByColumn.bCanSortBy = false;
            }
            GridColumn oApprovedDateColumn = FindGridColumnByDbName(oAllGridColumns, "ApprovedDate_Property");
            if (oApprovedDateColumn != null)
            {
                oApprovedDateColumn.bCanSortBy = false;
            }
            // These overtime and with-overtime columns are only marked unsortable here. Some of
            // them may also be removed below depending on rights.
            string[] psColNames = { "RegularHours_Property",
                                    "Overtime_Property",
                                    "DoubleTimeHours_Property",
                                    "OvertimeSummary_Property",
                                    "CostSalaryOvertime_Property",
                                    "CostClientOvertime_Property",
                                    "CostSalaryWithOvertime_Property",
                                    "CostClientWithOvertime_Property"
                                    };
            foreach (string sColName in psColNames)
            {
                GridColumn oColumn = FindGridColumnByDbName(oAllGridColumns, sColName);
                if (oColumn != null)
                {
                    oColumn.bCanSortBy = false;
                }
            }

            // Removals depend on the rights checked above, independently of each other. A user
            // with client rights but no salary rights keeps the client cost columns and loses
            // every salary and overtime-hours column.
            if (!bUserCanSeeCostsSalary)
            {
                RemoveGridColumnByDbName(oAllGridColumns, "SalaryRate_Property");
                RemoveGridColumnByDbName(oAllGridColumns, "Tasks.CostSalary");
                RemoveGridColumnByDbName(oAllGridColumns, "RegularHours_Property");
                RemoveGridColumnByDbName(oAllGridColumns, "Overtime_Property");
                RemoveGridColumnByDbName(oAllGridColumns, "DoubleTimeHours_Property");
                RemoveGridColumnByDbName(oAllGridColumns, "OvertimeSummary_Property");
                RemoveGridColumnByDbName(oAllGridColumns, "CostSalaryOvertime_Property");
                RemoveGridColumnByDbName(oAllGridColumns, "CostSalaryWithOvertime_Property");
            }
            if (!bUserCanSeeCostsClient)
            {
                RemoveGridColumnByDbName(oAllGridColumns, "ClientRate_Property");
                RemoveGridColumnByDbName(oAllGridColumns, "Tasks.CostClient");
                RemoveGridColumnByDbName(oAllGridColumns, "CostClientOvertime_Property");
                RemoveGridColumnByDbName(oAllGridColumns, "CostClientWithOvertime_Property");
            }

            return (oAllGridColumns);
        }

        /// <summary>
        /// Adds the description, start, stop and actual-duration columns to the base defaults. The
        /// user column is added only when a logged-in user exists and is an admin.
        /// </summary>
        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            List<GridColumn> oDefaultGridColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);
            FindAndAddGridColumnByDbColumn(AllGridColumns, oDefaultGridColumns, "Tasks.[Desc]");
            FindAndAddGridColumnByDbColumn(AllGridColumns, oDefaultGridColumns, "Start_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, oDefaultGridColumns, "Stop_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, oDefaultGridColumns, "Actual_Property");
            if ((GlobalVars.UserLogin != null) && GlobalVars.UserLogin.bAdmin) FindAndAddGridColumnByDbColumn(AllGridColumns, oDefaultGridColumns, "User_Property");

            return (oDefaultGridColumns);
        }

        /// <summary>
        /// Maps grid property names to SQL column expressions. Both start variants map to
        /// StartTime, both actual variants map to Duration, and notes map to the Desc column. Any
        /// other name falls through to the base mapping.
        /// </summary>
        public override string GetDbColumnFromProperty(string sProperty)
        {
            switch (sProperty)
            {
                case "User_Property": return ("Users.[User]");
                case "Start_Property": return ("Tasks.StartTime");
                case "StartShort_Property": return ("Tasks.StartTime");
                case "Stop_Property": return ("Tasks.EndTime");
                case "Actual_Property": return ("Tasks.Duration");
                case "ActualRounded_Property": return ("Tasks.Duration");
                case "Qty_Property": return ("Tasks.Qty");
                case "Project_Property": return ("Projects.Name");
                case "Client_Property": return ("Clients.[Company name]");
                case "Subproject_Property": return ("Subsystems.Name");
                case "ProjectTask_Property": return ("ProjectTasks.Name");
                case "Category_Property": return ("Categories.Name");
                case "PayType_Property": return ("Tasks.PayType");
                case "Notes_Property": return ("Tasks.[Desc]");
                case "ClientRate_Property": return ("Tasks.ClientRate");
                case "SalaryRate_Property": return ("Tasks.SalaryRate");
                case "CostClient_Property": return ("Tasks.CostClient");
                case "CostSalary_Property": return ("Tasks.CostSalary");
                case "Billable_Property": return ("Tasks.Billable");
                case "Approved_Property": return ("Tasks.Approved");
                case "Billed_Property": return ("Tasks.Billed");
            }
            return (base.GetDbColumnFromProperty(sProperty));
        }

        public override void InsertSummaryRows(RecordsetGridDisplayOptions DisplayOptions)
        {
            // GroupBy value 1 builds a client, project, subproject hierarchy. Every other value
            // builds a project-rooted one. Both rely on the ProjectID and SubsystemID columns
            // added to the select clause.
            if (DisplayOptions.GroupBy == 1)
                RebuildRecordHierarchyByClientProjectSubproject("ProjectID", "SubsystemID");
            else
                RebuildRecordHierarchyByProject("ProjectID", "SubsystemID");
        }

        /// <summary>
        /// Always hides the four id columns. The Name column is also hidden, but only when records
        /// are neither grouped nor totalled at the top.
        /// </summary>
        public override void GetHiddenGroupColumns(out ArrayList HiddenColumns, bool bGroupRecords, bool bTotalsAtTop)
        {
            HiddenColumns = new ArrayList();
            HiddenColumns.Add("ClientID");
            HiddenColumns.Add("ProjectID");
            HiddenColumns.Add("SubsystemID");
            HiddenColumns.Add("ProjectTaskID");
            if ((bGroupRecords == false) && (bTotalsAtTop == false))
                HiddenColumns.Add("Name");
        }

        /// <summary>
        /// Extends the base attributes by hiding the same four id columns that
        /// GetHiddenGroupColumns hides.
        /// </summary>
        public override DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
        {
            DataGridViewAttributes Attrs = base.GetDataGridViewAttributes(bGroupRecords, bTotalsAtTop);
            Attrs.HiddenColumns.Add("ClientID");
            Attrs.HiddenColumns.Add("ProjectID");
            Attrs.HiddenColumns.Add("SubsystemID");
            Attrs.HiddenColumns.Add("ProjectTaskID");
            return (Attrs);
        }

        /// <summary>
        /// Sets the project only when the name matches exactly one project. No match or several
        /// matches leave the current project unchanged.
        /// </summary>
        public void SetProjectByName(string sName)
        {
            ProjectSet oProjects = new ProjectSet(GlobalVars);
            oProjects.QueryByName(sName);
            if (oProjects.GetNumRecords() == 1)
            {
                SetProjectId(oProjects.GetGUID());
            }
        }

        /// <summary>
        /// Resolves a TreeListItem or string to a project id. Any other non-null type keeps the
        /// current value, which is then revalidated. Empty input, the "all" or "none" markers, or
        /// "none" in any case clears the project. Otherwise an id that does not verify is looked up
        /// by name or id. If that also fails to verify, the method returns without changing
        /// anything.
        /// </summary>
        public void SetProjectId(object obj)
        {
            if (obj == null)
                return;
            string sNewIdValue = GetValue("ProjectId");
            if (obj is TreeListItem)
            {
                sNewIdValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sNewIdValue = (string)obj;
            }
            ProjectSet oProjects = new ProjectSet(GlobalVars);
            if (string.IsNullOrEmpty(sNewIdValue) || (sNewIdValue == oProjects.sAllItems) || (sNewIdValue == oProjects.sNoItems) || (sNewIdValue.ToLower() == "none"))
            {
                SetValue("ProjectId", "");
            }
            else
            {
                ProjectSet oProjectSet = new ProjectSet(GlobalVars);
                if (!oProjectSet.VerifyProjectId(sNewIdValue))
                {
                    ProjectSet oProjectNameSet = new ProjectSet(GlobalVars);
                    sNewIdValue = oProjectNameSet.QueryByNameOrId(sNewIdValue);
                    if (!oProjectNameSet.VerifyProjectId(sNewIdValue))
                        return;
                }
                SetValue("ProjectId", sNewIdValue);
            }
        }

        /// <summary>
        /// The task id is captured before SetProjectId runs. When the project really changes, the
        /// client is taken from the new project, the subproject and task are cleared because they
        /// belonged to the old project, the old task's actual work is refreshed through a
        /// background update, and costs are recalculated. Clearing the project also counts as a
        /// change and triggers the cost update.
        /// </summary>
        public void SetProjectIdUpdate(object obj)
        {
            string sProjectTaskId = GetValue("ProjectTaskId");
            string sOldProjectId = GetValue("ProjectId");

            SetProjectId(obj);

            string sProjectId = GetValue("ProjectId");
            if (String.Compare(sOldProjectId, sProjectId, true) != 0)
            {
                ProjectSet oProjectSet = GetProjectSet(sProjectId, false);
                if (oProjectSet != null)
                {
                    string sClientId = oProjectSet.GetValue("ClientID");
                    SetValue("ClientId", sClientId);
                    SetValue("SubsystemID", "");
                    SetValue("ProjectTaskID", "");
                    ProjectTaskSet oOldProjectTask = GetProjectTaskSet(sProjectTaskId, false);
                    {
						if (oOldProjectTask != null)
							UpdateProjectTaskActualWorkInThreadById(sProjectTaskId, 1000);
                    }
                }
                UpdateCostValues();
            }
        }

        /// <summary>
        /// Works like SetProjectId for clients. Only sNoItems and empty input clear the value, and
        /// an input that fails both the id check and the name-or-id lookup leaves the client
        /// unchanged.
        /// </summary>
        public void SetClientId(object obj)
        {
            if (obj == null)
                return;

            string sNewIdValue = GetValue("ClientId");
            if (obj is TreeListItem)
            {
                sNewIdValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sNewIdValue = (string)obj;
            }
            if (sNewIdValue == sNoItems)
                sNewIdValue = "";
            if (String.IsNullOrEmpty(sNewIdValue))
            {
                SetValue("ClientId", sNewIdValue);
            }
            else
            {
                ClientSet oClientSet = new ClientSet(GlobalVars);
                if (!oClientSet.VerifyClientId(sNewIdValue))
                {
                    ClientSet oClientNameSet = new ClientSet(GlobalVars);
                    sNewIdValue = oClientNameSet.QueryByNameOrId(sNewIdValue);
                    if (!oClientNameSet.VerifyClientId(sNewIdValue))
                        return;
                }
                SetValue("ClientId", sNewIdValue);
            }
        }

        /// <summary>
        /// Costs are recalculated only when the client id differs from the old one, compared
        /// without regard to case.
        /// </summary>
        public void SetClientIdUpdate(object obj)
        {
            string sOldId = GetValue("ClientId");

            SetClientId(obj);

            string sNewId = GetValue("ClientId");
            if (String.Compare(sOldId, sNewId, true) != 0)
            {
                ClientSet oClientSet = GetClientSet(sNewId, false);
                UpdateCostValues();
            }
        }

        /// <summary>
        /// Resolves a subproject id. A value that is not a valid id is first looked up by name
        /// within the current project, then by extended name. If both lookups return nothing, the
        /// raw text is kept and must still verify, or the method returns unchanged. The project
        /// should therefore be set before the subproject.
        /// </summary>
        public void SetSubprojectId(object obj)
        {
            if (obj == null)
                return;
            string sNewIdValue = GetValue("SubsystemID");
            if (obj is TreeListItem)
            {
                sNewIdValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sNewIdValue = (string)obj;
            }
            if (sNewIdValue == sNoItems)
                sNewIdValue = "";
            if (String.IsNullOrEmpty(sNewIdValue))
            {
                SetValue("SubsystemID", sNewIdValue);
            }
            else
            {
                SubprojectSet oSubprojectSet = new SubprojectSet(GlobalVars);
                if (!oSubprojectSet.VerifySubprojectId(sNewIdValue))
                {
                    SubprojectSet oSubprojectNameSet = new SubprojectSet(GlobalVars);
                    string sTestId = oSubprojectNameSet.QueryByName(sNewIdValue, GetProjectId(), "");
                    if (string.IsNullOrEmpty(sTestId))
                        sTestId = oSubprojectNameSet.QueryByExtendedName(sNewIdValue, GetProjectId());
                    if (!string.IsNullOrEmpty(sTestId))
                        sNewIdValue = sTestId;
                    if (!oSubprojectNameSet.VerifySubprojectId(sNewIdValue))
                        return;
                }
                SetValue("SubsystemID", sNewIdValue);
            }
        }

        /// <summary>
        /// When the subproject changes, the task is cleared because it may not belong to the new
        /// subproject, and costs are recalculated.
        /// </summary>
        public void SetSubprojectIdUpdate(object obj)
        {
            string sOldId = GetValue("SubsystemID");

            SetSubprojectId(obj);

            string sNewId = GetValue("SubsystemID");
            if (String.Compare(sOldId, sNewId, true) != 0)
            {
                SubprojectSet oSubprojectSet = GetSubprojectSet(sNewId, false);
                if (oSubprojectSet != null)
                {
                    string sSubProjectName = oSubprojectSet.GetName();
                }
                SetValue("ProjectTaskID", "");
                UpdateCostValues();
            }
        }

        /// <summary>
        /// A null input, or one whose text is empty, clears the task to null. Any other input is
        /// accepted as-is when it is an existing task id. Otherwise it is looked up by name within
        /// the current project and subproject, and the GUID of the result is used. When nothing
        /// matches, the current task is left unchanged.
        /// </summary>
        public void SetProjectTaskId(object obj)
        {
            string sName = "";
            if (obj is string)
            {
                sName = (string)obj;
            }
            else if ((obj is TreeListItem) && ((TreeListItem)obj).Value is string)
            {
                sName = ((TreeListItem)obj).Value as string;
            }
            else if ((obj is TreeListItem) && (((TreeListItem)obj).Value != null))
            {
                sName = ((TreeListItem)obj).Value.ToString(); ;
            }
            bool bIsNull = string.IsNullOrEmpty(sName);
            if ((obj == null) || (bIsNull))
            {
                SetValue("ProjectTaskId", null);
                return;
            }

            string sNewIdValue = GetValue("ProjectTaskId");
            if (obj is TreeListItem)
            {
                sNewIdValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sNewIdValue = (string)obj;
            }

            ProjectTaskSet oProjectTasks = GetProjectTaskSet(sNewIdValue, false);
            if (string.IsNullOrEmpty(sNewIdValue) || (oProjectTasks != null))
            {
                SetValue("ProjectTaskId", sNewIdValue);
            }
            else
            {
                ProjectTaskSet oProjectTaskNameSet = new ProjectTaskSet(GlobalVars);
                int iGuids = oProjectTaskNameSet.QueryByName(sNewIdValue, GetProjectId(), GetSubprojectId());
                if (iGuids != 0)
                {
                    sNewIdValue = oProjectTaskNameSet.GetGUID();
                    if (!string.IsNullOrEmpty(sNewIdValue))
                        SetValue("ProjectTaskId", sNewIdValue);
                }
            }
        }
        /// <summary>
        /// When the task changes to an existing task, the client, project, subproject and category
        /// are copied from it, overriding whatever was set before. The previous task's actual work
        /// is refreshed in the background if it still exists, and costs are then recalculated.
        /// </summary>
        public void SetProjectTaskIdUpdate(object obj)
        {
            string sOldTaskId = GetValue("ProjectTaskId");
            SetProjectTaskId(obj);
            string sNewTaskId = GetValue("ProjectTaskId");
            if (String.Compare(sOldTaskId, sNewTaskId, true) != 0)
            {
                ProjectTaskSet oProjectTaskSet = GetProjectTaskSet(sNewTaskId, false);
                if (oProjectTaskSet != null)
                {
                    string sClientId = oProjectTaskSet.GetValue("ClientID");
                    string sProjectId = oProjectTaskSet.GetValue("ProjectID");
                    string sSubProjectId = oProjectTaskSet.GetValue("SubsystemID");
                    string sCategoryId = oProjectTaskSet.GetValue("CategoryID");
                    SetValue("ClientId", sClientId);
                    SetValue("ProjectId", sProjectId);
                    SetValue("SubsystemId", sSubProjectId);
                    SetValue("CategoryId", sCategoryId);
                }
				if (GetProjectTaskSet(sOldTaskId, false) != null)
						UpdateProjectTaskActualWorkInThreadById(sOldTaskId, 1000);

                UpdateCostValues();
            }
        }

        /// <summary>
        /// sNoItems, in any case, clears the category to null. Other input must verify as a
        /// category id or resolve through the name-or-id lookup. If it does neither, nothing
        /// changes.
        /// </summary>
        public void SetCategoryId(object obj)
        {
            if (obj == null)
                return;

            string sNewIdValue = GetValue("CategoryId");
            if (obj is TreeListItem)
            {
                sNewIdValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sNewIdValue = (string)obj;
            }
            if (string.Compare(sNewIdValue, sNoItems, true) == 0)
            {
                SetValue("CategoryId", null);
                return;
            }

            CategorySet oCategorySet = new CategorySet(GlobalVars);
            if (!oCategorySet.VerifyCategoryId(sNewIdValue))
            {
                CategorySet oCategoryNameSet = new CategorySet(GlobalVars);
                sNewIdValue = oCategoryNameSet.QueryByNameOrId(sNewIdValue);
                if (!oCategoryNameSet.VerifyCategoryId(sNewIdValue))
                    return;
            }
            SetValue("CategoryId", sNewIdValue);
        }

        public void SetCategoryIdUpdate(object obj)
        {
            string sOldId = GetValue("CategoryId");
            SetCategoryId(obj);
            string sNewId = GetValue("CategoryId");
            if (String.Compare(sOldId, sNewId, true) != 0)
            {
                CategorySet oCategorySet = GetCategorySet(sNewId, false);
                UpdateCostValues();
            }
        }

        /// <summary>
        /// After a valid id is resolved, both UserId and the cached Username are written, so the
        /// two stay consistent. An unresolved input leaves both unchanged.
        /// </summary>
        public void SetUserId(object obj)
        {
            if (obj == null)
                return;

            string sNewIdValue = GetValue("UserId");
            if (obj is TreeListItem)
            {
                sNewIdValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sNewIdValue = (string)obj;
            }
            UserSet oUserSet = new UserSet(GlobalVars);
            if (!oUserSet.VerifyUserId(sNewIdValue))
            {
                UserSet oUserNameSet = new UserSet(GlobalVars);
                sNewIdValue = oUserNameSet.QueryByNameOrId(sNewIdValue);
                if (!oUserNameSet.VerifyUserId(sNewIdValue))
                    return;
            }
            string sUserName = GetUserSet(sNewIdValue, false).GetValue("User");
            SetValue("UserId", sNewIdValue);
            SetValue("Username", sUserName);
        }
        /// <summary>
        /// Only string input is looked up by user name. When it is found, the change goes through
        /// SetUserIdUpdate so costs are refreshed. Non-strings and unknown names do nothing.
        /// </summary>
        public void SetUserByName(object obj)
        {
            string sName = obj as string;
            if (sName != null)
            {
                UserSet oUserNameSet = new UserSet(GlobalVars);
                string sNewIdValue = oUserNameSet.QueryByName(sName);
                if (!String.IsNullOrEmpty(sNewIdValue))
                {
                    SetUserIdUpdate(sNewIdValue);
                }
            }
        }

        /// <summary>
        /// Costs are recalculated when the user changes, since the rates used by the cost
        /// calculation can differ per user.
        /// </summary>
        public void SetUserIdUpdate(object obj)
        {
            string sOldId = GetValue("UserId");
            SetUserId(obj);
            string sNewId = GetValue("UserId");
            if (String.Compare(sOldId, sNewId, true) != 0)
            {
                UserSet oUserSet = GetUserSet(sNewId, false);
                UpdateCostValues();
            }
        }

        /// <summary>
        /// Stores the pay type without validation. The value is later read as an int by GetPayType
        /// and as a string code by GetPayRate.
        /// </summary>
        public void SetPayType(object obj)
        {
            if (obj == null)
                return;

            string sNewIdValue = GetValue("PayType");
            if (obj is TreeListItem)
            {
                sNewIdValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sNewIdValue = (string)obj;
            }
            SetValue("PayType", sNewIdValue);
        }
        /// <summary>
        /// Compares the numeric pay types so only a real change triggers a cost recalculation.
        /// </summary>
        public void SetPayTypeUpdate(object obj)
        {
            int iOldPayType = GetPayType();
            SetPayType(obj);
            int iNewPayType = GetPayType();
            if (iOldPayType != iNewPayType)
            {
                UpdateCostValues();
            }
        }

        /// <summary>
        /// Writes into the Desc column from either a string or a multiline text property. Any other
        /// type, including null, is ignored.
        /// </summary>
        public override void SetNotes(object obj)
        {
            string sValue;
            if (obj as string != null)
            {
                sValue = obj as string;
                SetValue("Desc", sValue);
            }
            else if (obj as MultilineRecordsetTextProperty != null)
            {
                sValue = (obj as MultilineRecordsetTextProperty).GetValue();
                SetValue("Desc", sValue);
            }
        }

        /// <summary>
        /// Maps pay type to a salary multiplier: "2" gives 1.5, "3" gives 2.0, and anything else,
        /// including empty, gives 1.0.
        /// </summary>
        public double GetPayRate()
        {
            string sValue = GetValue("PayType");
            double dFloatValue = 1.0;
            if (sValue == "2") dFloatValue = 1.5;
            if (sValue == "3") dFloatValue = 2.0;
            return (dFloatValue);
        }

        public double GetClientRate()
        {
            return (GetValueAsDouble("ClientRate"));
        }
        public string GetClientRateAsString()
        {
            return (GetClientRate().ToString("c"));
        }

        /// <summary>
        /// Input that is not a string sets the rate to 0. After storing the rate, only the client
        /// cost is recalculated, and the salary cost is left untouched.
        /// </summary>
        public void SetClientRateUpdate(object obj)
        {
            double fValue = 0;
            string oStr = obj as string;
            if (oStr != null)
            {
                //the obj may be formatted now, so we convert it back. e.g. it contains $ symbol
                fValue = Globals.StringToDouble(oStr);
            }
            SetValue("ClientRate", fValue);
            UpdateCostClient();
        }

        public double GetSalaryRate()
        {
            return (GetValueAsDouble("SalaryRate"));
        }
        public string GetSalaryRateAsString()
        {
            return (GetSalaryRate().ToString("c"));
        }

        /// <summary>
        /// As with the client rate, input that is not a string stores 0, and only the salary cost
        /// is recalculated afterwards.
        /// </summary>
        public void SetSalaryRateUpdate(object obj)
        {
            double fValue = 0;
            string oStr = obj as string;
            if (oStr != null)
            {
                //the obj may be formatted now, so we convert it back. e.g. it contains $ symbol
                fValue = Globals.StringToDouble(oStr);
            }
            SetValue("SalaryRate", fValue);
            UpdateCostSalary();
        }

        /// <summary>
        /// Salary cost is duration × salary rate × pay multiplier. For example, 2 hours at rate 20
        /// with pay type "2" gives 2 × 20 × 1.5 = 60, stored as text in "n" format such as "60.00".
        /// </summary>
        public void UpdateCostSalary()
        {
            double dDuration = GetDuration();
            double dSalaryRate = GetSalaryRate();
            double dPayRate = GetPayRate();
            double fValue = dDuration * dSalaryRate * dPayRate;
            SetValue("CostSalary", fValue.ToString("n"));
        }
        /// <summary>
        /// Client cost ignores the pay multiplier. For example, 2 hours at rate 50 gives 100,
        /// stored as "100.00" under the current culture.
        /// </summary>
        public void UpdateCostClient()
        {
            double dDuration = GetDuration();
            double dClientRate = GetClientRate();
            double dCost = dDuration * dClientRate;
            SetValue("CostClient", dCost.ToString("n"));
        }

        public double GetCostClient()
        {
            return (GetValueAsDouble("CostClient"));
        }
        public string GetCostClientAsString()
        {
            return (GetCostClient().ToString("c"));
        }

        /// <summary>
        /// Sets the client cost directly without recalculating from the rate. Input that is not a
        /// string stores 0.
        /// </summary>
        public void SetCostClient(object obj)
        {
            double fValue = 0;
            string oStr = obj as string;
            if (oStr != null)
            {
                //the obj may be formatted now, so we convert it back. e.g. it contains $ symbol
                fValue = Globals.StringToDouble(oStr);
            }
            SetValue("CostClient", fValue);
        }

        public double GetCostSalary()
        {
            return (GetValueAsDouble("CostSalary"));
        }
        public string GetCostSalaryAsString()
        {
            return (GetCostSalary().ToString("c"));
        }

        /// <summary>
        /// Sets the salary cost directly, parsing string input that may include a currency symbol.
        /// Input that is not a string stores 0.
        /// </summary>
        public void SetCostSalary(object obj)
        {
            double fValue = 0;
            string oStr = obj as string;
            if (oStr != null)
            {
                //the obj may be formatted now, so we convert it back. e.g. it contains $ symbol
                fValue = Globals.StringToDouble(oStr);
            }
            SetValue("CostSalary", fValue);
        }
    }
}
