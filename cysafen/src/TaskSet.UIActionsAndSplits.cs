using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace cysafen
{
    /// <summary>
    /// Recordset class for the tasks database table.
    /// </summary>
    public partial class TaskSet : BaseDataSet
    {
        #region Generic Override UI Action Methods

        /// <summary>
        /// Delete the timelogs associated with the time period value.
        /// </summary>
        /// <param name="DisplayOptions">GUI objects that indicate column-specific Recordset Filters/searches.</param>
        /// <param name="RowRecordset">Recordset of the grid row.</param>
        /// <param name="StartDate">Start of the time period.</param>
        /// <param name="EndDate">End of the time period.</param>
        /// <param name="NewValue">Intended new total value.</param>
        /// <param name="OldValue">Old total value, holding the timelogs to delete.</param>
        public void UIActionDelTimePeriodValues(RecordsetGridDisplayOptions DisplayOptions, BaseDataSet RowRecordset, DateTime StartDate, DateTime EndDate, RecordSetListValue NewValue, RecordSetListValue OldValue)
        {
            // Both values are needed. Without a cell value there is nothing to delete.
            if ((NewValue == null) ||
                (OldValue == null))
            {
                return;
            }

            // Only TaskSet entries are deleted from the database.
            foreach (BaseDataSet oRecordset in OldValue.Recordsets)
            {
                if (oRecordset is TaskSet)
                {
                    ((TaskSet)oRecordset).DeleteRecord();
                }
            }
            // Cleared so the cell no longer refers to the deleted timelogs. Entries that are not
            // timelogs are dropped from it too.
            OldValue.Recordsets.Clear();
        }

        /// <summary>
        /// Update or create the timelogs associated with the timeline.
        /// </summary>
        /// <param name="DisplayOptions">GUI objects that indicate column-specific Recordset Filters/searches.</param>
        /// <param name="RowRecordset">Recordset of the grid row.</param>
        /// <param name="StartDate">Start of the time period to add values to.</param>
        /// <param name="EndDate">End of the time period to add values to.</param>
        /// <param name="NewValue">Intended new total value.</param>
        /// <param name="OldValue">Intended old total value (for checking what has changed).</param>
        /// <param name="dAddHours">Number of hours to add (not the new total value, just the amount to add).</param>
        /// <param name="sUpdatedRecordId">Out the updated record or new record(GUID). Empty string if no record was updated or created.</param>
        public void UIActionAddTimePeriodValues(RecordsetGridDisplayOptions DisplayOptions, BaseDataSet RowRecordset, DateTime StartDate, DateTime EndDate, RecordSetListValue NewValue, RecordSetListValue OldValue, double dAddHours, out string sUpdatedRecordId)
        {
            sUpdatedRecordId = "";
            if ((NewValue == null) ||
                (OldValue == null))
            {
                // The user's cell value got set to nothing. We do nothing.
                return;
            }

            // Update the first recordset found in OldValue if there is one.
            bool bUpdatedExisting = false;
            // All added time goes onto the first timelog in the cell. With logs of 2h and 1h,
            // adding 1.5 makes the first 3.5h.
            if (OldValue.Recordsets.Count > 0)
            {
                TaskSet oTaskSet = OldValue.Recordsets[0] as TaskSet;
                if (oTaskSet != null)
                {
                    double dWorkTime = oTaskSet.GetActualWork();
                    dWorkTime += dAddHours;
                    oTaskSet.SetActualWorkUpdate(dWorkTime);
                    oTaskSet.Update();

                    sUpdatedRecordId = oTaskSet.GetGUID();
                    bUpdatedExisting = true;
                }
            }

            // If we didn't update an existing recordset, then create a new recordset.
            if (!bUpdatedExisting)
            {
                // Also runs when the first entry in the cell is not a TaskSet. The new timelog is
                // then added next to it.
                UIActionAddNewTimelog(DisplayOptions, RowRecordset, StartDate, dAddHours, out sUpdatedRecordId);
            }
        }

        /// <summary>
        /// Create a new timelog.
        /// </summary>
        /// <param name="DisplayOptions">GUI objects that indicate column-specific Recordset Filters/searches.</param>
        /// <param name="RowRecordset">Recordset of the grid row.</param>
        /// <param name="StartDate">Start of the time period to add values to.</param>
        /// <param name="dAddHours">Number of hours to add (not the new total value, just the amount to add).</param>
        /// <param name="sUpdatedRecordId">Out the updated record or new record(GUID). Empty string if no record was updated or created.</param>
        public void UIActionAddNewTimelog(RecordsetGridDisplayOptions DisplayOptions, BaseDataSet RowRecordset, DateTime StartDate, double dAddHours, out string sUpdatedRecordId)
        {
            sUpdatedRecordId = "";
            if ((GlobalVars.UserLogin == null) ||
                (string.IsNullOrEmpty(GlobalVars.UserLogin.sUsername)) ||
                (string.IsNullOrEmpty(GlobalVars.UserLogin.sUserId)))
            {
                throw new Exception("Requires user login (AddUIActionAddNewTimelog)");
            }

            // Zero hours creates no timelog and leaves sUpdatedRecordId empty.
            if (dAddHours == 0)
            {
                // Nothing to do, we don't normally arrive here.
                return;
            }

            DateTime DateTemp;
            DateTemp = StartDate.Date;
            // New timelogs always start at 08:00 on the day of StartDate. Any time of day in
            // StartDate is dropped.
            DateTemp = new DateTime(DateTemp.Year, DateTemp.Month, DateTemp.Day, 8, 0, 0);

            // The user gets assigned to the logged in user unless a single user is selected in the filter.
            UserSet oUserSet = new UserSet(GlobalVars);
            string sUserId = DisplayOptions.GetFilterValue("Users");

            if (string.IsNullOrEmpty(DisplayOptions.GetFilterValue("Users")))
            {
                sUserId = GlobalVars.UserLogin.sUserId;
            }
            bool bUserIdIsGroup = oUserSet.IsGroupStatic(sUserId);
            // A group cannot own a timelog, so a filtered group falls back to the logged-in user.
            if ((string.IsNullOrEmpty(sUserId)) || (bUserIdIsGroup))
            {
                sUserId = GlobalVars.UserLogin.sUserId;
            }

            if (string.IsNullOrEmpty(sUserId))
            {
                // Last fallback: the first admin user owns the timelog.
                sUserId = new UserSet(GlobalVars).QueryFirstAdminUserId();
            }

            // Get the other properties either filtered by or selected by the grid row's recordset object.
            string sClientId;
            string sProjectId;
            string sSubprojectId;
            string sCategoryId;
            string sProjectTaskId;
            string sProjectTaskName;
            string sProjectName;

            sProjectName = "";
            sProjectTaskName = "";

            // Filter values are the defaults. A project task row replaces all of them below,
            // including with empty values.
            sClientId = DisplayOptions.GetFilterValue("Clients");
            sProjectId = DisplayOptions.GetFilterValue("Projects");
            sSubprojectId = DisplayOptions.GetFilterValue("Subprojects");
            sCategoryId = DisplayOptions.GetFilterValue("Categories");
            sProjectTaskId = DisplayOptions.GetFilterValue("Project tasks");

            ProjectTaskSet oProjectTaskSet = RowRecordset as ProjectTaskSet;
            if (oProjectTaskSet != null)
            {
                sClientId = oProjectTaskSet.GetValue("ClientID");
                sProjectId = oProjectTaskSet.GetValue("ProjectID");
                sSubprojectId = oProjectTaskSet.GetValue("SubsystemID");
                sCategoryId = oProjectTaskSet.GetValue("CategoryID");
                sProjectTaskId = oProjectTaskSet.GetValue("GUID");
                sProjectTaskName = oProjectTaskSet.GetName();
            }

            CategorySet oCategorySet = new CategorySet(GlobalVars);
            // A timelog always gets a category, the default one if none was filtered or taken from
            // the row.
            if (string.IsNullOrEmpty(sCategoryId))
            {
                sCategoryId = oCategorySet.QueryDefaultCategoryId();
            }

            ProjectSet oProjectSet = GetProjectSet(sProjectId, false);
            if (oProjectSet != null)
            {
                sProjectName = oProjectSet.GetName();
            }

            string sDescription;
            sDescription = "Created with no project or task";
            // The description joins the project and task names when both exist. Otherwise it uses
            // whichever one there is, or the fixed text.
            if ((!string.IsNullOrEmpty(sProjectName)) &&
                (!string.IsNullOrEmpty(sProjectTaskName)))
            {
                sDescription = sProjectName + ", " + sProjectTaskName;
            }
            else if (!string.IsNullOrEmpty(sProjectTaskName))
            {
                sDescription = sProjectTaskName;
            }
            else if (!string.IsNullOrEmpty(sProjectName))
            {
                sDescription = sProjectName;
            }

            TaskSet oTaskSet = new TaskSet(GlobalVars);
            oTaskSet.CreateRecord();
            oTaskSet.SetValue("Desc", sDescription);
            oTaskSet.SetUserIdUpdate(sUserId);
            oTaskSet.SetClientIdUpdate(sClientId);
            oTaskSet.SetProjectIdUpdate(sProjectId);
            oTaskSet.SetSubprojectIdUpdate(sSubprojectId);
            oTaskSet.SetCategoryIdUpdate(sCategoryId);
            oTaskSet.SetProjectTaskIdUpdate(sProjectTaskId);
            oTaskSet.SetStartUpdate(DateTemp);
            oTaskSet.SetActualWorkUpdate(dAddHours);

            if (RowRecordset != null)
            {
                // Runs after the setters above, so any column it copies from the row replaces the
                // value set there.
                oTaskSet.CopyValuesFromRecordset(RowRecordset);
            }

            // Set after the row values are copied, so the entry type and cost values reflect the
            // final column values.
            oTaskSet.SetValue("EntryType", "1");
            oTaskSet.UpdateCostValues();
            oTaskSet.sHistoryHint = "EN";
            oTaskSet.Update();

            sUpdatedRecordId = oTaskSet.GetGUID();
        }

        /// <summary>
        /// Remove time from the underlying timelogs.
        /// </summary>
        /// <param name="DisplayOptions">GUI objects that indicate column-specific Recordset Filters/searches.</param>
        /// <param name="RowRecordset">Recordset of the grid row.</param>
        /// <param name="StartDate">Start of the time period.</param>
        /// <param name="EndDate">End of the time period.</param>
        /// <param name="NewValue">Intended new total value.</param>
        /// <param name="OldValue">Intended old total value (for checking what has changed).</param>
        /// <param name="dSubHours">Number of hours to reduce (not the new total value, just the amount to subtract).</param>
        /// <param name="sUpdatedRecordId">Out the updated record(GUID). Empty string if no record was updated or the record was deleted.</param>
        public void UIActionSubTimePeriodValues(RecordsetGridDisplayOptions DisplayOptions, BaseDataSet RowRecordset, DateTime StartDate, DateTime EndDate, RecordSetListValue NewValue, RecordSetListValue OldValue, double dSubHours, out string sUpdatedRecordId)
        {
            sUpdatedRecordId = "";
            if ((NewValue == null) ||
                (OldValue == null))
            {
                // User's cell value is nothing. We do nothing.
                return;
            }

            // Subtract the time from the time logs. Deleting the time logs if they end up with no time left.
            for (int x = 0; x < OldValue.Recordsets.Count; x++)
            {
                // Don't subtract more hours if we have already subtracted the right number of hours.
                if (dSubHours <= 0)
                {
                    break;
                }

                TaskSet oTimelog = OldValue.Recordsets[x] as TaskSet;
                if (oTimelog != null)
                {
                    double dWorkTime = oTimelog.GetActualWork();
                    // Each timelog gives up at most what it holds, and the rest carries to the
                    // next one. With logs of 3h and 2h and dSubHours 4, the first drops to 0 and
                    // the second to 1.
                    double dNewWorkTime = Math.Max(0, dWorkTime - dSubHours);
                    double dActualSubtracted = dWorkTime - dNewWorkTime;

                    oTimelog.SetActualWorkUpdate(dNewWorkTime);
                    oTimelog.Update();

                    sUpdatedRecordId = oTimelog.GetGUID();

                    // The record is saved with zero hours before it is deleted. A deleted log
                    // leaves sUpdatedRecordId empty, so the caller only sees the GUID of a log
                    // that still exists.
                    if (dNewWorkTime == 0)
                    {
                        oTimelog.DeleteRecord();
                        sUpdatedRecordId = "";
                    }

                    dSubHours -= dActualSubtracted;
                    // Stops rounding from leaving a small negative remainder, which the break at
                    // the top of the loop also treats as done.
                    dSubHours = Math.Max(0, dSubHours);
                }
            }
        }
        #endregion

        #region Status Check Overrides

        /// <summary>
        /// Determine whether the logged in user is allowed to set a given column of this RowRecordset to a given value.
        /// Checks rights, timesheet locks and project task time limits.
        /// </summary>
        /// <param name="DisplayOptions">GUI objects that indicate column-specific Recordset Filters/searches.</param>
        /// <param name="RowRecordset">Recordset of the grid row.</param>
        /// <param name="sDbColumn">TableName.ColumnName format. Ex: "Person.FirstName".</param>
        /// <param name="OldValue">Old value.</param>
        /// <param name="NewValue">Value to assign.</param>
        /// <param name="bCanSetValueAfterPrompt">Out Whether the user could possibly get past the check after a prompt. Set in a few circumstances even if the return value is false.</param>
        /// <param name="Prompts">Out List of Prompt Classes for letting the user know why they can't set this value. Can be null.</param>
        /// <returns>True if the user can set this column to this value while using the given DisplayOptions.</returns>
        public override bool UIActionCanSetPropertyValue(BaseDisplayOptions DisplayOptions, BaseDataSet RowRecordset, string sDbColumn, object OldValue, object NewValue, out bool bCanSetValueAfterPrompt, out List<Prompt> Prompts)
        {
            Prompts = null;
            bCanSetValueAfterPrompt = true;

            // A null new value is always allowed, and no prompt is given.
            if (NewValue == null)
            {
                return true;
            }
            string sValue = NewValue.ToString();

            // Strips the table prefix in plain and bracketed form, so with table T both
            // "T.Start_Property" and "[T].[Start_Property]" become "Start_Property" for the
            // comparisons below.
            sDbColumn = sDbColumn.Replace(sDbTable + ".", "");
            sDbColumn = sDbColumn.Replace("[" + sDbTable + "].", "");
            sDbColumn = sDbColumn.Replace("[", "");
            sDbColumn = sDbColumn.Replace("]", "");

            double dOldValue = Globals.StringToDouble(OldValue);
            // dNewValue holds the change, not the new total. Old 3 and new 5 give 2, and only that
            // 2 hours is checked against the project task's limits further down.
            double dNewValue = Globals.StringToDouble(NewValue) - dOldValue;

            UserSet oFilteredUserSet = null;
            if(DisplayOptions != null)
            {
                oFilteredUserSet = DisplayOptions.GetFilteredUserSet(this.GlobalVars.UserLogin);
            }

            // Time-period columns go through the lock, time-off, task limit, project and client
            // checks first. The edit-rights check below then applies to them as well.
            if(IsTimePeriodColumn(sDbColumn))
            {
                DateTime dateStart;
                DateTime dateEnd;
                if (ParseTimePeriodDates(sDbColumn, out dateStart, out dateEnd))
                {
                    // Check locked timesheet.
                    Prompt TimesheetLockPrompt = null;

                    TimesheetLockDatesSet oLockedDates = new TimesheetLockDatesSet(GlobalVars);

                    // bCanSetValueAfterPrompt is an out of every check in turn, so the last check
                    // that runs decides its value.
                    bool bLocked = oLockedDates.IsInLockedDateRange(GlobalVars.UserLogin, dateStart, dateEnd, "", "", out bCanSetValueAfterPrompt, out TimesheetLockPrompt);
                    if (TimesheetLockPrompt != null)
                    {
                        if (Prompts == null)
                        {
                            Prompts = new List<Prompt>();
                        }

                        Prompts.Add(TimesheetLockPrompt);
                    }

                    // A lock prompt can be collected even when the range is not locked. Only a
                    // locked range stops the edit here.
                    if (bLocked)
                    {
                        return false;
                    }

                    // Time off rows are judged by their own recordset, and none of the project or
                    // client checks below apply to them.
                    if ((RowRecordset is TimeOffReasonSet) || (RowRecordset is TimeOffSet))
                    {
                        // Check TimeOff.
                        return RowRecordset.UIActionCanSetPropertyValue(DisplayOptions, RowRecordset, sDbColumn, OldValue, NewValue, out bCanSetValueAfterPrompt, out Prompts);
                    }

                    // Check if this would exceed remaining time.
                    ProjectTaskSet oProjectTask = RowRecordset as ProjectTaskSet;
                    // A timelog row is checked against the project task it belongs to.
                    if ((oProjectTask == null) && (RowRecordset is TaskSet))
                    {
                        oProjectTask = ((TaskSet)RowRecordset).GetProjectTaskSet();
                    }

                    if (oProjectTask != null)
                    {
                        string sName = oProjectTask.GetName();

                        // Only added time is checked against the task. Reducing time never hits
                        // the task limit.
                        if(dNewValue > 0)
                        {
                            Prompt RemainingTimePrompt = null;
                            bool bWarned;
                            bool bWillExceed = oProjectTask.CheckWillExceedTaskPercWarning(dNewValue, out bWarned, out bCanSetValueAfterPrompt, out RemainingTimePrompt);
                            if(RemainingTimePrompt != null)
                            {
                                if (Prompts == null)
                                {
                                    Prompts = new List<Prompt>();
                                }

                                Prompts.Add(RemainingTimePrompt);
                            }
                            if (bWillExceed)
                            {
                                // Once the task would be exceeded, the answer is the task check's
                                // bWarned, and the project and client checks below are skipped.
                                return bWarned;
                            }
                        }
                    }

                    // Check if we are allowed to log time with no project or project task.
                    Prompt NoProjectOrTaskPrompt = null;
                    if (CheckCanLogTimeNoProjectOrTask(oFilteredUserSet, RowRecordset, out bCanSetValueAfterPrompt, out NoProjectOrTaskPrompt) == false)
                    {
                        if (NoProjectOrTaskPrompt != null)
                        {
                            if (Prompts == null)
                            {
                                Prompts = new List<Prompt>();
                            }

                            Prompts.Add(NoProjectOrTaskPrompt);
                        }

                        return false;
                    }

                    // Check if we are allowed to log time with no client.
                    Prompt NoClientPrompt = null;
                    if (CheckCanLogTimeNoClient(oFilteredUserSet, RowRecordset, out bCanSetValueAfterPrompt, out NoClientPrompt) == false)
                    {
                        if (NoClientPrompt != null)
                        {
                            if (Prompts == null)
                            {
                                Prompts = new List<Prompt>();
                            }

                            Prompts.Add(NoClientPrompt);
                        }

                        // A missing client can never be passed after a prompt.
                        bCanSetValueAfterPrompt = false;
                        return false;
                    }
                }
            }

            // Without the right to edit timelogs, every column is refused, including time-period
            // columns that passed the checks above.
            if(GlobalVars.bCanLoggedInUserEditTimelogs == false)
            {
                if (Prompts == null)
                {
                    Prompts = new List<Prompt>();
                }

                Prompts.Add(Prompt.SimpleCancelMessage("Edit Timelog", sCanLoggedInUserEditTimeLogsError));
                bCanSetValueAfterPrompt = false;
                return false;
            }

            // Also check expanded rights for editing.
            if (sDbColumn == "Actual_Property")
            {
                // If it's a time value on a timelog, then also check if the user has rights for editing time.
                if (GlobalVars.bCanLoggedInUserEditTimelogDates == false)
                {
                    if (Prompts == null)
                    {
                        Prompts = new List<Prompt>();
                    }

                    Prompts.Add(Prompt.SimpleCancelMessage("Edit Timelog Dates", sCanLoggedInUserEditTimeLogDatesError));
                    bCanSetValueAfterPrompt = false;
                    return false;
                }

                // If it's a time value on a timelog, then also check the maximum limits for a project task.
                Prompt MaximimumTimePrompt = null;
                bool bReturnValue = false;
                // A timelog row is checked on its own record. Any other row is checked on this
                // instance.
                if (RowRecordset is TaskSet)
                {
                    bReturnValue = ((TaskSet)RowRecordset).UIActionCanSetActualWork(DisplayOptions, OldValue, NewValue, out bCanSetValueAfterPrompt, out MaximimumTimePrompt);
                }
                else
                {
                    bReturnValue = UIActionCanSetActualWork(DisplayOptions, OldValue, NewValue, out bCanSetValueAfterPrompt, out MaximimumTimePrompt);
                }

                if (MaximimumTimePrompt != null)
                {
                    if (Prompts == null)
                    {
                        Prompts = new List<Prompt>();
                    }

                    Prompts.Add(MaximimumTimePrompt);
                }

                return bReturnValue;
            }
            else if((sDbColumn == "Start_Property") || (sDbColumn == "Stop_Property"))
            {
                if (GlobalVars.bCanLoggedInUserEditTimelogDates == false)
                {
                    if (Prompts == null)
                    {
                        Prompts = new List<Prompt>();
                    }

                    Prompts.Add(Prompt.SimpleCancelMessage("Edit Timelog Dates", sCanLoggedInUserEditTimeLogDatesError));
                    bCanSetValueAfterPrompt = false;
                    return false;
                }
            }

            // All other columns, and time-period columns that passed every check, are left to the
            // base class.
            return base.UIActionCanSetPropertyValue(DisplayOptions, RowRecordset, sDbColumn, OldValue, NewValue, out bCanSetValueAfterPrompt, out Prompts);
        }

        /// <summary>
        /// Generally requires the user to select a project, project task and category, or have the right to log time without them.
        /// </summary>
        /// <param name="CheckUser">User whose rights are checked. If null, no rights are checked.</param>
        /// <param name="RowRecordset">Recordset whose values are checked instead of this timelog's, if it is a project, project task or timelog.</param>
        /// <param name="bCanSetValueAfterPrompt">Out Whether the user could possibly get past the check after a prompt.</param>
        /// <param name="Prompt">Out Single Prompt value if the user can't log time this way.</param>
        /// <returns>True if the user can log time with these values.</returns>
        public bool CheckCanLogTimeNoProjectOrTask(UserSet CheckUser, BaseDataSet RowRecordset, out bool bCanSetValueAfterPrompt, out Prompt Prompt)
        {
            Prompt = null;
            bCanSetValueAfterPrompt = true;
            // This timelog's own values are the defaults. A project, project task or timelog row
            // replaces them.
            string sProjectId = GetProjectId();
            string sProjectTaskId = GetProjectTaskId();
            string sCategoryId = GetCategoryId();

            // See if the Recordset contains values we could check instead.
            ProjectSet oProject = RowRecordset as ProjectSet;
            ProjectTaskSet oProjectTask = RowRecordset as ProjectTaskSet;
            TaskSet oTask = RowRecordset as TaskSet;

            // A project row only supplies the project. The task and category still come from this
            // timelog.
            if (oProject != null)
            {
                sProjectId = oProject.GetGUID();
            }
            else if (oProjectTask != null)
            {
                sProjectId = oProjectTask.GetProjectId();
                sProjectTaskId = oProjectTask.GetGUID();
                sCategoryId = oProjectTask.GetCategoryId();
            }
            else if (oTask != null)
            {
                sProjectId = oTask.GetProjectId();
                sProjectTaskId = oTask.GetProjectTaskId();
                sCategoryId = oTask.GetCategoryId();
            }

            // Check which values we are actually setting.
            bool bSetProjectId = (!string.IsNullOrEmpty(sProjectId));
            bool bSetTaskId = (!string.IsNullOrEmpty(sProjectTaskId));
            bool bSetCatgegoryId = (!string.IsNullOrEmpty(sCategoryId));

            // Check the user's rights to see if they are allowed to save a timelog without this project, task, or category.
            bool bProjectRight = true;
            bool bProjectTaskRight = true;
            bool bCatgegoryRight = true;

            // With no user to check, every right counts as granted, so empty values pass.
            if (CheckUser != null)
            {
                bProjectRight = CheckUser.HasRight(UserSet.UR_PR_NONE);
                bProjectTaskRight = CheckUser.HasRight(UserSet.UR_PT_NONE);
                bCatgegoryRight = CheckUser.HasRight(UserSet.UR_CT_NONE);
            }

            // Project, then task, then category: the first missing value the user has no right to
            // leave empty decides the prompt.
            if ((!bSetProjectId) && (!bProjectRight))
            {
                Prompt = Prompt.SimpleCancelMessage("No Project", "Your user rights require you to log time with a project.\n\nYou must choose a project to continue.");
                bCanSetValueAfterPrompt = false;
                return false;
            }

            if ((!bSetTaskId) && (!bProjectTaskRight))
            {
                Prompt = Prompt.SimpleCancelMessage("No Project Task", "Your user rights require you to log time with a project task.\n\nYou must choose a project task to continue.");
                bCanSetValueAfterPrompt = false;
                return false;
            }

            if ((!bSetCatgegoryId) && (!bCatgegoryRight))
            {
                Prompt = Prompt.SimpleCancelMessage("No Category", "Your user rights require you to log time with a category.\n\nYou must choose a category to continue.");
                bCanSetValueAfterPrompt = false;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Generally requires that a client be selected, or the user to have the right to log time against an empty client.
        /// </summary>
        /// <param name="CheckUser">User whose rights are checked. If null, no rights are checked.</param>
        /// <param name="RowRecordset">Recordset whose client is checked.</param>
        /// <param name="bCanSetValueAfterPrompt">Out Whether the user could possibly get past the check after a prompt.</param>
        /// <param name="Prompt">Out Single Prompt value if the user can't log time this way.</param>
        /// <returns>True if the user can log time with no client, or a client is set.</returns>
        public bool CheckCanLogTimeNoClient(UserSet CheckUser, BaseDataSet RowRecordset, out bool bCanSetValueAfterPrompt, out Prompt Prompt)
        {
            Prompt = null;
            bCanSetValueAfterPrompt = true;

            // Check the user's rights to see if they are allowed to save a timelog without a client.
            bool bClientRight = true;

            if (CheckUser != null)
            {
                bClientRight = CheckUser.HasRight(UserSet.UR_CL_NONE);
            }

            // Users with the right to leave the client empty pass without any lookup.
            if (bClientRight)
            {
                return true;
            }

            // See if the Recordset contains values we could check instead.
            string sClientId = "";
            ClientSet oClient = RowRecordset as ClientSet;
            if (oClient != null)
            {
                sClientId = oClient.GetGUID();
            }
            // A direct client row wins. Otherwise the client is taken from a project, project task
            // or timelog row, in that order.
            if (string.IsNullOrEmpty(sClientId))
            {
                // The row might be a Project.
                ProjectSet oProject = RowRecordset as ProjectSet;
                if (oProject != null)
                {
                    sClientId = oProject.GetClientId();
                }
            }
            if (string.IsNullOrEmpty(sClientId))
            {
                // The row might be a ProjectTask.
                ProjectTaskSet oProjectTask = RowRecordset as ProjectTaskSet;
                if (oProjectTask != null)
                {
                    sClientId = oProjectTask.GetClientId();
                }
            }
            if (string.IsNullOrEmpty(sClientId))
            {
                // The row might be a Task/Timelog.
                TaskSet oTask = RowRecordset as TaskSet;
                if (oTask != null)
                {
                    sClientId = oTask.GetClientId();
                }
            }
            if (!string.IsNullOrEmpty(sClientId))
            {
                return true;
            }


            Prompt = Prompt.SimpleCancelMessage("No Client", "Your user rights require you to choose a client.\n\nYou must choose a client to continue.");
            bCanSetValueAfterPrompt = false;
            return false;
        }
        #endregion

        #region Aggregate and Statistics Overrides

        /// <summary>
        /// Gets the timelogs and their total time for the given row recordset, user and time period.
        /// The user is the row's user, the user filtered in the DisplayOptions, or the logged in user.
        /// </summary>
        /// <param name="DisplayOptions">An object that acts as an interface between grids and the database, keeping track of filters and other settings.</param>
        /// <param name="RowRecordset">Recordset of the grid row (project, subproject, project task, category, client or user).</param>
        /// <param name="StartDate">Starting date for the time period being represented by the column.</param>
        /// <param name="EndDate">End date for the time period being represented by the column.</param>
        /// <param name="OldValue">Value returned if no timelogs are found. May be null.</param>
        /// <returns>The timelogs found, their times and the total time.</returns>
        public override RecordSetListValue QueryRecordSetListValue(BaseDisplayOptions DisplayOptions, BaseDataSet RowRecordset, DateTime StartDate, DateTime EndDate, object OldValue)
        {
            if (RowRecordset == null)
            {
                // "as string" gives null when OldValue is not a string.
                return new RecordSetListValue(OldValue as string, false);
            }

            string sProjectId = "";
            string sSubprojectId = "";
            string sProjectTaskId = "";
            string sCategoryId = "";
            string sClientId = "";
            string sUserId = "";

            // The row type picks the one filter that is set. Every other filter stays empty, and
            // only the user is filled in below.
            if (RowRecordset is ProjectSet)
            {
                sProjectId = ((ProjectSet)RowRecordset).GetGUID();
            }
            else if (RowRecordset is SubprojectSet)
            {
                sSubprojectId = ((SubprojectSet)RowRecordset).GetGUID();
            }
            else if (RowRecordset is ProjectTaskSet)
            {
                sProjectTaskId = ((ProjectTaskSet)RowRecordset).GetGUID();
            }
            else if (RowRecordset is CategorySet)
            {
                sCategoryId = ((CategorySet)RowRecordset).GetGUID();
            }
            else if (RowRecordset is ClientSet)
            {
                sClientId = ((ClientSet)RowRecordset).GetGUID();
            }
            else if (RowRecordset is UserSet)
            {
                sUserId = ((UserSet)RowRecordset).GetGUID();
            }

            // Find the user for which this value aggregate will be calculated.
            if (string.IsNullOrEmpty(sUserId))
            {
                if (DisplayOptions != null)
                {
                    sUserId = DisplayOptions.GetFilteredUserId(GlobalVars.UserLogin);
                }
            }
            if (string.IsNullOrEmpty(sUserId))
            {
                sUserId = GlobalVars.UserLogin.sUserId;
            }

            // Get the SQL query results.
            TaskSet oTask = new TaskSet(GlobalVars);
            if (oTask.QueryByValues(StartDate, EndDate, sUserId, sProjectId, sSubprojectId, sProjectTaskId, sCategoryId, sClientId, "") == 0)
            {
                // Nothing found, so return OldValue.
                return new RecordSetListValue(OldValue as string, false);
            }

            // Parse the results and put them in a RecordSetListValue for output.
            RecordSetListValue oListValue = new RecordSetListValue();
            DataTable oTable = oTask.Tables[oTask.sDbTable];
            if (oTable == null)
            {
                return new RecordSetListValue(OldValue as string, false);
            }
            foreach (DataRow oRow in oTable.Rows)
            {
                string sGUID = oRow["GUID"].ToString();
                // Each row is loaded again by GUID. Rows that cannot be loaded are left out of
                // both the list and the total.
                TaskSet oLogTask = GetTimelogSet(sGUID, true);
                if (oLogTask != null)
                {
                    double dWorkTime = oLogTask.GetActualWork();
                    oListValue.Recordsets.Add(oLogTask);
                    oListValue.Values.Add(dWorkTime);
                    // DoubleValue is the sum of the listed timelogs, so it matches Values one for
                    // one.
                    oListValue.DoubleValue += dWorkTime;
                }
            }

            return oListValue;
        }

        /// <summary>
        /// Checks whether the actual work time can be changed from the old value to the new value.
        /// Only added time is validated against the project task time warnings.
        /// </summary>
        /// <param name="OldValue">Old time value.</param>
        /// <param name="NewValue">Intended new time value.</param>
        /// <param name="bCanSetValueAfterPrompt">Out Whether the user could possibly get past the check after a prompt.</param>
        /// <param name="Prompt">Out Prompt for the user, or null if there is none.</param>
        /// <returns>True if the user can set the value.</returns>
        public bool UIActionCanSetActualWork(BaseDisplayOptions DisplayOptions, object OldValue, object NewValue, out bool bCanSetValueAfterPrompt, out Prompt Prompt)
        {
            bCanSetValueAfterPrompt = true;
            double dOldValue = Globals.StringToDouble(OldValue);
            double dNewValue = Globals.StringToDouble(NewValue);

            // Only an increase is checked against the task warning. A decrease or no change is
            // always allowed, with no prompt.
            if ((dNewValue - dOldValue) > 0)
            {
                bool bReturnValue = true;

                // Validate adding time, but do nothing with subtracting time.
                CheckWillExceedTaskPercWarning(dOldValue, dNewValue, out bReturnValue, out bCanSetValueAfterPrompt, out Prompt);
                return bReturnValue;
            }

            Prompt = null;
            return true;
        }
        #endregion

        #region Data Validation Methods

        /// <summary>
        /// Checks whether this timelog may be saved: the project, project task, category and client rules,
        /// and the timesheet lock dates.
        /// </summary>
        public override bool CanSaveRecord(BaseDisplayOptions DisplayOptions, out string sError)
        {
            sError = "";
            bool bCanChangeValueAfterPrompt = true;

            UserSet oFilteredUserSet = null;
            if (DisplayOptions != null)
            {
                oFilteredUserSet = DisplayOptions.GetFilteredUserSet(this.GlobalVars.UserLogin);
            }

            // Check if we are allowed to log time with no project, task, or category.
            Prompt NoProjectOrTaskPrompt = null;
            // The timelog itself is passed as the row, so its own project, task, category and
            // client are checked.
            if (CheckCanLogTimeNoProjectOrTask(oFilteredUserSet, this, out bCanChangeValueAfterPrompt, out NoProjectOrTaskPrompt) == false)
            {
                if (NoProjectOrTaskPrompt != null)
                {
                    sError = NoProjectOrTaskPrompt.sPrompt;
                }
                return false;
            }

            // Check if we are allowed to log time with no client.
            Prompt NoClientPrompt = null;
            if (CheckCanLogTimeNoClient(oFilteredUserSet, this, out bCanChangeValueAfterPrompt, out NoClientPrompt) == false)
            {
                if (NoClientPrompt != null)
                {
                    sError = NoClientPrompt.sPrompt;
                }
                return false;
            }

            // Check locked timesheet.
            Prompt TimesheetLockPrompt = null;
            
            TimesheetLockDatesSet oLockedDates = new TimesheetLockDatesSet(GlobalVars);

            // Checked last, so the project and client rules fail first.
            if (oLockedDates.IsInLockedDateRange(GlobalVars.UserLogin, GetStartDate(), GetStopDate(), "", "", out bCanChangeValueAfterPrompt, out TimesheetLockPrompt) == true)
            {
                if (TimesheetLockPrompt != null)
                {
                    sError = TimesheetLockPrompt.sPrompt;
                }

                // A locked range still allows saving when the lock check says the user can go past
                // its prompt. sError then holds the prompt text even though true is returned.
                return bCanChangeValueAfterPrompt;
            }

            return true;
        }

        /// <summary>
        /// Updates the actual work of this timelog's project task from its timelogs, with retries.
        /// </summary>
        public void CheckUpdateProjectTaskActualWork()
        {
            string sProjectTaskId = GetValue("ProjectTaskID");

            ProjectTaskSet oProjectTask = new ProjectTaskSet(GlobalVars);
            // 10 is the retry count passed to the project task update.
            oProjectTask.CheckUpdateActualWorkFromTimeLogsWithRetries(sProjectTaskId, 10);
        }
        #endregion

        #region Accessors and Modifiers

        /// <summary>
        /// Gets the pay type database value of the timelog.
        /// </summary>
        /// <returns></returns>
        public int GetPayType()
        {
            return Globals.StringToLong(GetValue("PayType"));
        }

        /// <summary>
        /// True if the timelog is specifically set to be billable.
        /// </summary>
        /// <returns></returns>
        public bool IsBillable()
        {
            return GetValueAsBool("Billable");
        }

        /// <summary>
        /// True if the timelog is flagged as having been billed.
        /// </summary>
        /// <returns></returns>
        public bool IsBilled()
        {
            return GetValueAsBool("Billed");
        }

        /// <summary>
        /// True if the timelog is specifically set to be billable.
        /// </summary>
        /// <returns></returns>
        public bool GetBillable()
        {
            return GetValueAsBool("Billable");
        }

        /// <summary>
        /// True if the timelog is flagged as having been billed.
        /// </summary>
        /// <returns></returns>
        public bool GetBilled()
        {
            return GetValueAsBool("Billed");
        }

        /// <summary>
        /// Sets the billable flag and updates the cost values (must be saved with Update()).
        /// </summary>
        /// <param name="obj">Boolean expected.</param>
        public void SetBillableUpdate(object obj)
        {
            bool bBillable = Globals.StringToBool(obj);
            SetValue("Billable", bBillable ? "1" : "0");
            // Cost values are recalculated whenever the billing or approval flags change. Each of
            // these setters does it.
            UpdateCostValues();
        }

        /// <summary>
        /// Sets the billed flag and updates the cost values (must be saved with Update()).
        /// </summary>
        /// <param name="obj">Boolean expected.</param>
        public void SetBilledUpdate(object obj)
        {
            bool bBilled = Globals.StringToBool(obj);
            SetValue("Billed", bBilled ? "1" : "0");
            UpdateCostValues();
        }

        /// <summary>
        /// True if the timelog is flagged as approved.
        /// </summary>
        /// <returns></returns>
        public bool GetApproved()
        {
            return GetValueAsBool("Approved");
        }

        /// <summary>
        /// Sets the approved flag, the approving user and the approval date, and updates the cost values (must be saved with Update()).
        /// </summary>
        /// <param name="obj">Boolean expected.</param>
        public void SetApprovedUpdate(object obj)
        {
            bool bApproved = Globals.StringToBool(obj);

            // The approval time is taken in the user's time zone.
            DateTime dateNow = ConvertDateWithUserTimeZone(DateTime.Now, false);
            // The date string follows the current culture's formats.
            string sNowDate = dateNow.ToShortDateString() + " " + dateNow.ToLongTimeString();

            SetValue("Approved", bApproved ? "1" : "0");
            // Clearing the approval also clears the approving user and date, so they are only set
            // while approved.
            SetValue("ApprovedID", bApproved ? GlobalVars.UserLogin.sUserId : null);
            SetValue("ApprovedDate", bApproved ? sNowDate : null);
            UpdateCostValues();
        }

        /// <summary>
        /// Gets the name of the user who approved this timelog, or empty string if there is none.
        /// </summary>
        /// <returns></returns>
        public string GetApprovedByAsString()
        {
            string sApprovedById = GetValue("ApprovedID");
            UserSet ApprovedByUser = GetUserSet(sApprovedById, false);
            if (ApprovedByUser == null)
            {
                return "";
            }

            return ApprovedByUser.GetName();
        }

        /// <summary>
        /// Gets the date that the timelog was approved.
        /// </summary>
        /// <returns></returns>
        public DateTime GetApprovedDate()
        {
            return GetValueAsDateTime("ApprovedDate");
        }

        /// <summary>
        /// Gets the date that the timelog was approved as a short string, or empty string if not yet approved.
        /// </summary>
        /// <returns></returns>
        public string GetApprovedDateAsShortString()
        {
            DateTime oDate = GetApprovedDate();
            // Any year before 1970, including DateTime.MinValue, counts as never approved.
            if (oDate.Year < 1970)
            {
                return "";
            }

            return oDate.ToShortDateString();
        }

        /// <summary>
        /// Gets the date that the timelog was approved as a long string, or empty string if not yet approved.
        /// </summary>
        /// <returns></returns>
        public string GetApprovedDateAsLongString()
        {
            DateTime oDate = GetApprovedDate();
            if (oDate.Year < 1970)
            {
                return "";
            }

            return oDate.ToShortDateString() + " " + oDate.ToShortTimeString();
        }

        /// <summary>
        /// Translation of the human readable pay type names to their database values.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetPayTypeDbValueTranslation()
        {
            // The trailing space keeps the first key apart from "Regular", because duplicate keys
            // throw in a dictionary initializer. Database values 0 and 1 both show as Regular.
            return new Dictionary<string, string>
            {
                {"Regular ", "0"},
                {"Regular", "1"},
                {"Paid Overtime 1.5x", "4"},
                {"Paid Overtime 2x", "5"},
                {"Banked Overtime 1.5x", "2"},
                {"Banked Overtime 2x", "3"}
            };
        }

        /// <summary>
        /// Returns a collection of choices for this timelog's pay type, each holding the visible name and the database value.
        /// </summary>
        /// <returns></returns>
        public TypeConverter.StandardValuesCollection GetPayTypeChoices()
        {
            Dictionary<string, string> oTranslation = GetPayTypeDbValueTranslation();
            ArrayList oList = new ArrayList();
            foreach (string sKey in oTranslation.Keys)
            {
                string sValue = oTranslation[sKey];
                oList.Add(new TreeListItem(sKey, sValue));
            }

            return new TypeConverter.StandardValuesCollection(oList);
        }

        /// <summary>
        /// Returns the visible name of this timelog's pay type.
        /// See GetPayTypeChoices for the database values and corresponding visible values.
        /// </summary>
        /// <returns></returns>
        public string GetPayTypeAsString()
        {
            return GetItemChoiceAsText(GetPayTypeChoices(), "PayType", "Regular");
        }
        #endregion

        #region Script Implementation

        /// <summary>
        /// Runs the given script in this timelog's context and returns its text output.
        /// The timelog's user, project task, project, subproject, category and client are passed to the script.
        /// </summary>
        /// <param name="sScriptId"></param>
        /// <returns>The script output, or an error message.</returns>
        public override string GetScriptValue(string sScriptId, BaseDisplayOptions DisplayOptions)
        {
            try
            {
                if (string.IsNullOrEmpty(sScriptId) == true)
                {
                    return "";
                }

                // Column names carry a "_Property" suffix. Without it the name is the script id.
                sScriptId = sScriptId.Replace("_Property", "");

                ScriptSet oScript = GetScriptSet(sScriptId, false);
                if (oScript == null)
                {
                    return "Unknown script: " + sScriptId;
                }

                // Scripts the logged-in user cannot use return a message instead of output.
                if (!oScript.CheckAvailableToLoggedInUser())
                {
                    return "Unavailable to this user";
                }

                // The timelog's ids are handed to the script before it runs, so it works on this
                // timelog's user, task, project, subproject, category and client.
                oScript.Options = DisplayOptions;
                oScript.sScriptTempUserId = GetValue("UserID");
                oScript.sScriptTempTaskId = GetValue("ProjectTaskID");
                oScript.sScriptTempProjectId = GetValue("ProjectID");
                oScript.sScriptTempSubprojectId = GetValue("SubsystemID");
                oScript.sScriptTempCategoryId = GetValue("CategoryID");
                oScript.sScriptTempClientId = GetValue("ClientID");

                return oScript.Run(this);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion

        #region Split Timelog Methods

        /// <summary>
        /// Splits a timelog record up into multiple records according to the project, subproject, project task, notes, and hours values in the parameter Lists.
        /// Each split timelog starts where the previous one stopped. The original record is used for the first split, duplicates for the others.
        /// </summary>
        public bool SplitTimeLog(string sTimeLogId, List<string> ProjectIds, List<string> SubprojectIds, List<string> ProjectTaskIds, List<string> Notes, List<double> Hours, bool bAddSplitAcrossDescription)
        {
            int iTimelogs = ProjectIds.Count;

            if (string.IsNullOrEmpty(sTimeLogId))
            {
                return false;
            }

            if (iTimelogs <= 0)
            {
                return false;
            }

            // All lists must be the same length, one entry per split.
            if (ProjectIds.Count != SubprojectIds.Count)
            {
                return false;
            }

            if (ProjectIds.Count != ProjectTaskIds.Count)
            {
                return false;
            }

            if (ProjectIds.Count != Notes.Count)
            {
                return false;
            }

            if (ProjectIds.Count != Hours.Count)
            {
                return false;
            }


            TaskSet oOriginalTask = new TaskSet(GlobalVars);
            oOriginalTask.QueryById(sTimeLogId);
            if (!oOriginalTask.HasRecord())
            {
                return false;
            }
            // Returns false without a stop time, since each split needs a start and a stop
            // computed from the hours.
            if (!oOriginalTask.HasStopTime())
            {
                return false;
            }

            // The splits are laid end to end from the original start. With a 9:00 start and hours
            // 2 and 1.5, the first runs 9:00-11:00 and the second 11:00-12:30.
            DateTime TimeRunner = oOriginalTask.GetStartTime();

            for (int x = 0; x < iTimelogs; x++)
            {
                string ProjectId = ProjectIds[x];
                string SubprojectId = SubprojectIds[x];
                string ProjectTaskId = ProjectTaskIds[x];
                string Note = Notes[x];
                double Hour = Hours[x];

                // An id that names no project is skipped. The time runner does not move for it, so
                // the next split starts where the last one stopped.
                if (GetProjectSet(ProjectId, false) != null)
                {
                    DateTime StopTime = TimeRunner.AddHours(Hour);

                    // Use the original record for the first split timelog, and duplicate ones after that.
                    TaskSet oCurrentTask = null;
                    // The original record keeps its GUID and becomes the first split. Only later
                    // entries are new records.
                    if (x == 0)
                    {
                        oCurrentTask = oOriginalTask;
                    }
                    else
                    {
                        oCurrentTask = oOriginalTask.Duplicate() as TaskSet;
                    }

                    if (oCurrentTask != null)
                    {
                        oCurrentTask.SetNotes(Note);
                        oCurrentTask.SetStartDateNoUpdate(TimeRunner);
                        oCurrentTask.SetDurationNoUpdate(Hour);
                        oCurrentTask.SetStopTime(StopTime);

                        // Add the "(split across jobs)" text if it isn't already there and it was asked for.
                        if ((bAddSplitAcrossDescription == true) && (oCurrentTask.GetDescription().IndexOf("(split across jobs)") < 0))
                        {
                            oCurrentTask.SetNotes(oCurrentTask.GetDescription() + " (split across jobs)");
                        }
                        
                        oCurrentTask.SetModified();
                        oCurrentTask.SetValue("ProjectID", ProjectId);
                        oCurrentTask.SetValue("SubsystemID", SubprojectId);
                        oCurrentTask.SetValue("ProjectTaskID", ProjectTaskId);
                        oCurrentTask.UpdateCostValues();
                        oCurrentTask.sHistoryHint = "SL";
                        oCurrentTask.Update();

                        TimeRunner = StopTime;
                    }
                }
            }

            // True even when every project was unknown and nothing was split.
            return true;
        }

        /// <summary>
        /// Splits a timelog into multiple timelogs for its own project and a series of different projects, with equal time spent in each.
        /// </summary>
        /// <param name="sTimeLogId">GUID of timelog to split.</param>
        /// <param name="sSplitProjectIDs">Comma delimited list of project IDs that the timelog should be split across.</param>
        public bool SplitTimeLog(string sTimeLogId, string sSplitProjectIDs)
        {
            TaskSet oOriginalTask = new TaskSet(GlobalVars);
            oOriginalTask.QueryById(sTimeLogId);
            if (!oOriginalTask.HasRecord())
            {
                return false;
            }

            string sProjectID = oOriginalTask.GetValue("ProjectID");
            ProjectSet oOriginalProject = GetProjectSet(sProjectID, false);

            string sTaskName = oOriginalTask.GetProjectTaskName();
            string sExtendedSubprojectName = "";
            SubprojectSet oSubproject = GetSubprojectSet(oOriginalTask.GetValue("SubsystemID"), false);
            if (oSubproject != null)
            {
                sExtendedSubprojectName = oSubproject.GetExtendedName();
            }
            string sNote = oOriginalTask.GetNotes();

            double dHours = oOriginalTask.GetDuration();

            List<string> ProjectIds = new List<string>();
            List<string> ProjectIdsAssigned = new List<string>();
            List<string> SubprojectIds = new List<string>();
            List<string> ProjectTaskIds = new List<string>();
            List<string> Notes = new List<string>();
            List<double> Hours = new List<double>();

            ProjectIdsAssigned.Add(oOriginalTask.GetValue("ProjectID"));
            SubprojectIds.Add(oOriginalTask.GetValue("SubsystemID"));
            ProjectTaskIds.Add(oOriginalTask.GetValue("ProjectTaskID"));
            Notes.Add(sNote);

            ProjectIds = Globals.StringToList(sSplitProjectIDs, ',');
            // Every project gets an equal share, the original one included. This first share counts
            // every listed id, and is worked out again below from the projects actually assigned.
            double dOriginalHoursPerProject = dHours / (ProjectIds.Count + 1);

            Hours.Add(dOriginalHoursPerProject);

            // Determine splits.
            for (int x = 0; x < ProjectIds.Count; x++)
            {
                string sSplitProjectId = ProjectIds[x];
                ProjectSet oProject = GetProjectSet(sSplitProjectId, false);
                if (oProject == null)
                {
                    continue;
                }

                // Case-insensitive, so the timelog's own project is never added twice. It is
                // already first in ProjectIdsAssigned.
                if (string.Compare(sSplitProjectId, sProjectID, true) == 0)
                {
                    continue;
                }

                // Drops ids repeated in the list, so each project gets one split. This lookup is
                // case-sensitive.
                if (ProjectIdsAssigned.IndexOf(sSplitProjectId) >= 0)
                {
                    continue;
                }

                string sProjectName = oProject.GetName();
                string sSubprojectId = "";
                SubprojectSet oFoundSubproject = new SubprojectSet(GlobalVars);
                // Matches the subproject in the target project by the original's extended name, so
                // the split lands in the same place in a different project.
                oFoundSubproject.QueryByExtendedName(sExtendedSubprojectName, sSplitProjectId);
                if (oFoundSubproject.HasRecord())
                {
                    sSubprojectId = oFoundSubproject.GetGUID();
                }
                string sProjectTaskId = "";
                ProjectTaskSet oProjectTask = new ProjectTaskSet(GlobalVars);
                oProjectTask.QueryByName(sTaskName, sSplitProjectId, sSubprojectId);
                if (oProjectTask.HasRecord())
                {
                    sProjectTaskId = oProjectTask.GetGUID();
                    // The project task name is added to the note only when a task with that name
                    // was found.
                    sProjectName = sProjectName + ", " + sTaskName;
                }
                else
                {
                    // Falls back to a project task with no subproject when none has the same name
                    // under the matched subproject.
                    oProjectTask.QueryByName(sTaskName, sSplitProjectId, "");
                    if (oProjectTask.HasRecord())
                    {
                        sProjectTaskId = oProjectTask.GetGUID();
                        sProjectName = sProjectName + ", " + sTaskName;
                    }
                }

                ProjectIdsAssigned.Add(sSplitProjectId);
                SubprojectIds.Add(sSubprojectId);
                ProjectTaskIds.Add(sProjectTaskId);
                Notes.Add(sProjectName);
                Hours.Add(dOriginalHoursPerProject);
            }

            double dAssignedHoursPerProject = dHours / ProjectIdsAssigned.Count;
            for (int x = 0; x < Hours.Count; x++)
            {
                Hours[x] = dAssignedHoursPerProject;
            }

            // The first entry is the original project, subproject, task and note. The entries
            // after it are only the projects that passed the filters above.
            return SplitTimeLog(sTimeLogId, ProjectIdsAssigned, SubprojectIds, ProjectTaskIds, Notes, Hours, true);
        }

        /// <summary>
        /// Checks if there is an auto split defined for this timelog (via Add Timer Splits) and splits it if so.
        /// </summary>
        /// <param name="sTimeLogId">GUID of timelog to split.</param>
        /// <returns></returns>
        public bool CheckAutosplitTimelog(string sTimeLogId)
        {
            TaskSet oOriginalTask = new TaskSet(GlobalVars);
            oOriginalTask.QueryById(sTimeLogId);
            if (!oOriginalTask.HasRecord())
            {
                return false;
            }

            string sSplitIDs = oOriginalTask.GetValue("SplitTimelogIDs");
            if (!string.IsNullOrEmpty(sSplitIDs))
            {
                // Clear the Add Timer Splits.
                oOriginalTask.SetValue("SplitTimelogIDs", "");
                oOriginalTask.Update();

                // A leading '[' marks a JSON array of Add Timer Splits. Anything else is read as a
                // comma-separated list of project ids.
                if (sSplitIDs.TrimStart().StartsWith("["))
                {
                    // JSON (Add Timer Splits with their own project tasks).
                    return SplitTimeLogFromAddTimerSplitJson(sTimeLogId, sSplitIDs);
                }
                else
                {
                    // Comma-separated list of project ids.
                    return SplitTimeLog(sTimeLogId, sSplitIDs);
                }

            }

            // Also returns false when the timelog has no pending splits, not only when it is
            // missing.
            return false;
        }

        /// <summary>
        /// Builds a list of display strings for the Add Timer Splits currently stored as JSON
        /// in the timelog's SplitTimelogIDs column. Returns an empty list if there are no JSON splits.
        /// </summary>
        public List<string> BuildAddTimerSplitEntryLabels()
        {
            List<string> oLabels = new List<string>();

            string sSplitJson = GetValue("SplitTimelogIDs");
            if (string.IsNullOrEmpty(sSplitJson) || !sSplitJson.TrimStart().StartsWith("["))
            {
                return oLabels;
            }

            Dictionary<string, object> oParsed = Globals.ParseJSON(sSplitJson);
            List<object> oEntries = null;
            // The array is taken from the first value that is a List<object>, and the key it sits
            // under is not used.
            foreach (KeyValuePair<string, object> kvp in oParsed)
            {
                if (kvp.Value is List<object>)
                {
                    oEntries = kvp.Value as List<object>;
                    break;
                }
            }

            if (oEntries == null)
            {
                return oLabels;
            }

            foreach (object oItem in oEntries)
            {
                Dictionary<string, object> oEntry = oItem as Dictionary<string, object>;
                if (oEntry == null)
                {
                    continue;
                }

                // A value that is not a string becomes null through "as", and the empty check
                // below then treats it like a missing id.
                string oEntryProjectId = oEntry.ContainsKey("sProjectId") ? oEntry["sProjectId"] as string : "";
                string oEntrySubprojectId = oEntry.ContainsKey("sSubprojectId") ? oEntry["sSubprojectId"] as string : "";
                string oEntryProjectTaskId = oEntry.ContainsKey("sProjectTaskId") ? oEntry["sProjectTaskId"] as string : "";

                // Entries with no project, or with a project that no longer exists, produce no
                // label. The list can therefore be shorter than the array.
                if (string.IsNullOrEmpty(oEntryProjectId))
                {
                    continue;
                }

                ProjectSet oSplitProject = GetProjectSet(oEntryProjectId, false);
                if (oSplitProject == null)
                {
                    continue;
                }

                string oEntryLabel = oSplitProject.GetName();

                SubprojectSet oSplitSubproject = GetSubprojectSet(oEntrySubprojectId, false);
                if (oSplitSubproject != null)
                {
                    oEntryLabel = oEntryLabel + " - " + oSplitSubproject.GetName();
                }

                ProjectTaskSet oSplitProjectTask = GetProjectTaskSet(oEntryProjectTaskId, false);
                if (oSplitProjectTask != null)
                {
                    oEntryLabel = oEntryLabel + " - " + oSplitProjectTask.GetName();
                }

                oLabels.Add(oEntryLabel);
            }

            return oLabels;
        }

        /// <summary>
        /// Appends a new entry to the JSON array in the SplitTimelogIDs column, starting a new array if there is none.
        /// </summary>
        public void AddTimerSplitEntryJson(string sProjectId, string sSubprojectId, string sCategoryId, string sProjectTaskId)
        {
            if (string.IsNullOrEmpty(sProjectId))
            {
                return;
            }

            // Without a project id no entry is written, which matches the label builder skipping
            // entries that have none.
            string sNewEntry = Globals.ToJson(new AddTimerSplitEntry { sProjectId = sProjectId,
                                                                  sSubprojectId = sSubprojectId,
                                                                  sCategoryId = sCategoryId,
                                                                  sProjectTaskId = sProjectTaskId});

            string sCurrent = GetValue("SplitTimelogIDs");
            string sResult;
            // A value that is not a JSON array, such as a comma-separated id list, is replaced
            // rather than merged.
            if (string.IsNullOrEmpty(sCurrent) || !sCurrent.TrimStart().StartsWith("["))
            {
                sResult = "[\r\n" + sNewEntry + "\r\n]";
            }
            else
            {
                int iCloseBracketIdx = sCurrent.LastIndexOf(']');
                if (iCloseBracketIdx < 0)
                {
                    sResult = "[\r\n" + sNewEntry + "\r\n]";
                }
                else
                {
                    // Appends before the final ']'. "[\r\n{a}\r\n]" becomes
                    // "[\r\n{a},\r\n{b}\r\n]".
                    sResult = sCurrent.Substring(0, iCloseBracketIdx).TrimEnd() + ",\r\n" + sNewEntry + "\r\n]";
                }
            }

            // Only sets the column. Nothing is saved here.
            SetValue("SplitTimelogIDs", sResult);
        }
        #endregion
    }
}
