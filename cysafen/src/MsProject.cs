/*
 * Moves project data in both directions between the application's record sets and Microsoft
 * Project through COM interop. Export reads grid rows for one project and builds an MPP file from
 * them, with subprojects as tasks and project tasks nested beneath them. It then links successors,
 * pushes logged hours as actual work, and saves the file. Import opens an MPP file read-only and
 * creates or updates subproject, task, dependency, cost and material records, matching each MSP
 * task to its record by GUID and UniqueID. Both paths start Project through TryLaunchProject and
 * keep the application and active project in shared fields that the lookup helpers read. They
 * release those COM objects in a finally block before returning.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.IO;

using Microsoft.Office.Interop.MSProject;
using System.Runtime.InteropServices;

namespace cysafen
{
    public class MsProject
    {
        /// <summary>
        /// Passed to every record set created here. The constructor rejects null, so the record-set
        /// constructors always receive a value.
        /// </summary>
        public GlobalVars GlobalVars = null;
        /// <summary>
        /// Running Project instance. TryLaunchProject sets it, and it is released and cleared at
        /// the end of each export or import. Helpers that test it for null return early when no
        /// session is open.
        /// </summary>
        Microsoft.Office.Interop.MSProject.Application MspProjectApp = null;
        /// <summary>
        /// The project the helpers search: a new blank project during export, or the opened file's
        /// active project during import. FindTaskByMSTaskID and FindResourceByName dereference it
        /// without a null check, so they must only run while a session is open.
        /// </summary>
        Microsoft.Office.Interop.MSProject.Project MspActiveProject = null;
        /// <summary>
        /// Runs parallel to MspTasks: entry i is the record whose data went into MspTasks[i]. Both
        /// lists are reset at the start of ExportDataTable and filled together in
        /// ExportProjectRows, and SetExportTaskLinkDependencies depends on their indexes staying
        /// aligned.
        /// </summary>
        List<ProjectTaskSet> ExportedStTasks = null;
        List<Microsoft.Office.Interop.MSProject.Task> MspTasks = null;
        /// <summary>
        /// Counts the subproject and task records written during an import. The path overload of
        /// ImportFromMspToSt resets it and returns it through nImportedRecords.
        /// </summary>
        Int32       nImportedTasks = 0;
        public      MsProject(GlobalVars gv)
        {
            if (gv == null) throw (new System.Exception("MsProject ctor GlobalVars is null"));
            GlobalVars = gv;
        }
        //---------------------------------------------
        public bool ExportDataTable(
                    DataTable GridDataTable,
                    string sPathname,
                    out string sExportResults,
                    out string sError)
        {
            // Outputs are cleared first so that every early return leaves them defined.
            sExportResults = "";
            sError = "";
            try
            {
                // Fresh lists on each call, so tasks from an earlier export never feed the link
                // step.
                ExportedStTasks = new List<ProjectTaskSet>();
                MspTasks = new List<Microsoft.Office.Interop.MSProject.Task>();
                ProjectSet ProjectSet = null;
                // Export starts at the first row holding a project record; rows above it are
                // ignored. A grid with no project row is rejected.
                Int32 nFirstProjectRow = FindFirstProjectRow(GridDataTable, out ProjectSet);
                if (nFirstProjectRow < 0 || ProjectSet == null)
                {
                    sError = "This grid view does not contain a FenmeNex project to export!\r\n\r\nUse filter choices to display tasks for an existing project.";
                    return false;
                }
                // The GUID drives the project check in ExportProjectRows, the timelog query and
                // the LastUpdate stamp, so export cannot go on without it.
                String sProjectGuid = ProjectSet.GetGUID();
                if (String.IsNullOrEmpty(sProjectGuid))
                {
                    sError = "The exported project has no GUID identifier,";
                    return false;
                }

                Object oMissing = System.Reflection.Missing.Value;
                // Starts Project and creates the blank project that ExportProjectRows fills. On
                // failure, sError already carries the last launch error.
                if (!TryLaunchProject(out sError))
                    return false;

                Boolean bMultipleProjectsInDataTable = false;
                // Adds one Project task per exported row and stops at the first row belonging to
                // another project, reporting that through bMultipleProjectsInDataTable.
                ExportProjectRows(MspActiveProject, GridDataTable, nFirstProjectRow, ProjectSet,
                    out bMultipleProjectsInDataTable,
                    out sExportResults);

                // Links are made only after every task exists, because a successor may sit later
                // in the grid than its predecessor.
                SetExportTaskLinkDependencies();
                // Timelogs are sent before SaveLastUpdate, so the modification query still uses
                // the previous stamp. Reversing the two calls would make the query start from the
                // new stamp.
                SendUpdatedTimelogstoMsp(sProjectGuid);
                SendUpdatedMaterialstoMsp(sProjectGuid);
                SaveLastUpdate(sProjectGuid);

                // Alerts are turned off again right before saving so the hidden instance does not
                // raise a dialog during SaveAs.
                MspProjectApp.DisplayAlerts = false;
                MspActiveProject.SaveAs(
                    sPathname,
                    Microsoft.Office.Interop.MSProject.PjFileFormat.pjMPP);
                MspProjectApp.Quit(Microsoft.Office.Interop.MSProject.PjSaveType.pjPromptSave);

                // Export still returns true in this case. sError then carries a warning rather
                // than a failure, so callers need to check both values.
                if (bMultipleProjectsInDataTable)
                    sError = "This grid has multiple projects.\r\n\r\nOnly the first project was exported: " + ProjectSet.GetName() +
                        "\r\n\r\nConsider using filter choices to display tasks for a single project.";

                return true;
            }
            catch (System.Exception e)
            {
                // Any COM or data failure ends up here and is returned with its stack trace. The
                // method returns false after the finally block runs.
                sError = e.Message + "\r\n\r\n" + e.StackTrace;
            }
            finally   // Release the msp COM references
            {
                // Runs on success, early return and exception alike. The fields are nulled here
                // because ReleaseComObject only clears its own parameter.
                ReleaseComObject(MspActiveProject);
                ReleaseComObject(MspProjectApp);
                MspActiveProject = null;
                MspProjectApp = null;
            }
            return false;
        }
        //---------------------------------------------
        public bool TryLaunchProject(out string sError)
        {
            sError = "";
            // Makes up to four attempts to start Project, pausing 500 ms after each failure.
            // sError keeps the message of the last failed attempt even if a later attempt
            // succeeds, so the return value, not sError, tells the caller whether a session is
            // open.
            for (Int32 i = 0; i < 4; i++)  
            { 
                try
                {
                    this.MspProjectApp = new Microsoft.Office.Interop.MSProject.Application();
                    // The instance stays hidden and silent because it is driven entirely through
                    // code.
                    MspProjectApp.Visible = false;
                    MspProjectApp.DisplayAlerts = false;
                    // The new blank project becomes the active project for export; import later
                    // replaces this reference with the opened file.
                    MspActiveProject = MspProjectApp.Projects.Add();
                    return true;
                }
                catch (System.Exception ex)
                {
                    sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
                    System.Threading.Thread.Sleep(500);
                    // Partly created objects are released and cleared before the next attempt, so
                    // each retry starts from nothing.
                    ReleaseComObject(MspActiveProject);
                    ReleaseComObject(MspProjectApp);
                    MspActiveProject = null;
                    MspProjectApp = null;
                }
            }

            return false;
        }
        //---------------------------------------------
        private void ExportProjectRows(
            Microsoft.Office.Interop.MSProject.Project ProjectFile,
            DataTable GridDataTable,
            Int32 nFirstProjectRow,
            ProjectSet ProjectSet,  
            out Boolean bMultipleProjectsInDataTable,
            out string sExportResults)
        {
            // Each guard returns with nothing exported and the multiple-project flag false,
            // leaving sExportResults empty.
            sExportResults = "";
            bMultipleProjectsInDataTable = false;
            if (ProjectSet == null)
                return;
            if (GridDataTable == null)
                return;
            if (GridDataTable.Rows == null || GridDataTable.Rows.Count == 0)
                return;
            if (nFirstProjectRow < 0 || nFirstProjectRow >= GridDataTable.Rows.Count)
                return;

            Int32 nExportedTasks = 0;
            string sExportProjectGuid = ProjectSet.GetGUID();
            // Row order carries over into Project, since each row appends a task. A subproject
            // must therefore come before its tasks in the grid for them to nest under it.
            for (Int32 r = nFirstProjectRow; r < GridDataTable.Rows.Count; r++)
            {
                DataRow DataRow = GridDataTable.Rows[r];
                if (DataRow == null)
                    continue;

                // A new BaseDataSet per row turns the row into its typed record set. Rows that
                // convert to nothing, or that lack a GUID or project id, are skipped without
                // comment.
                BaseDataSet  bds = new BaseDataSet(GlobalVars);
                BaseDataSet  recset = bds.GetRecordSetFromDataRow(DataRow);
                if (recset == null)
                    continue;

                String sRecordGuid = recset.GetGUID();
                if (String.IsNullOrEmpty(sRecordGuid))
                    continue;
                String sProjectId = recset.GetProjectIdBase();
                if (String.IsNullOrEmpty(sProjectId))
                    continue;

                String sName = recset.GetName();
                Int32 nOutlineLevel = bds.GetOutlineLevelFromDataRow(DataRow);

                // Case-insensitive GUID comparison. The first row from another project ends the
                // export, so any later rows of the exported project are never reached.
                if (String.Compare(sProjectId, sExportProjectGuid, true) != 0)
                {
                    bMultipleProjectsInDataTable = true;
                    return;
                }

                // The project row itself produces no task.
                if (recset is ProjectSet)
                    continue;

                else if (recset is SubprojectSet)
                {
                    // A subproject becomes a plain task at the row's outline level. Its record
                    // GUID is kept in Text25 so child tasks and links can find it later.
                    SubprojectSet Subproject = (SubprojectSet)recset;
                    Microsoft.Office.Interop.MSProject.Task MspTask = ProjectFile.Tasks.Add(sName);

                    // Copy values from ST subproject to MS project task
                    MspTask.OutlineLevel = (Int16)nOutlineLevel;
                    MspTask.Text25 = sRecordGuid;
                }
                else if (recset is ProjectTaskSet)
                {
                    ProjectTaskSet ProjectTaskSet = (ProjectTaskSet)recset;
                    // The parent subproject is found by scanning Project tasks for a Text25 equal
                    // to the subproject id, so each lookup walks the whole task list.
                    String sSubprojectRecordId = ProjectTaskSet.GetSubprojectId();

                    // Find the parent MS project task
                    Microsoft.Office.Interop.MSProject.Task MspParentTask = null;
                    if (!String.IsNullOrEmpty(sSubprojectRecordId))
                        MspParentTask = FindTaskByStRecordId(ProjectFile, sSubprojectRecordId);

                    Microsoft.Office.Interop.MSProject.Task MspTask = null;
                    // With a parent, the task is added as its outline child at the row's level.
                    // Without one, it is appended to the end of the task list and no outline level
                    // is set.
                    if (MspParentTask != null)
                    {
                        MspTask = MspParentTask.OutlineChildren.Add(sName);
                        MspTask.OutlineLevel = (Int16)nOutlineLevel;
                    }
                    else
                        MspTask = ProjectFile.Tasks.Add(sName);

                    // Save the st record guid in the MS project task
                    MspTask.Text25 = sRecordGuid;

                    // Copy the property values from ST projecttask to MS project task
                    SetMspTaskValuesFromProjectTask(MspTask, ProjectTaskSet);

                    // Save the export ST project tasks and MS project tasks
                    ExportedStTasks.Add(ProjectTaskSet);
                    // Both lists grow together here and nowhere else, which keeps their indexes
                    // aligned.
                    MspTasks.Add(MspTask);
                    nExportedTasks++;
                }
            }
            // Only project-task rows are counted; subproject rows add tasks but not to this
            // number. Example: one subproject and three tasks give "Exported 3 rows".
            sExportResults = "Exported " + nExportedTasks.ToString() + " rows";
        }
        //---------------------------------------------
        private Microsoft.Office.Interop.MSProject.Task FindTaskByStRecordId(
            Microsoft.Office.Interop.MSProject.Project ProjectFile,
            String sRecordId)
        {
            // Linear search that returns the first task whose Text25 matches exactly, with case
            // taken into account. It returns null when no exported task carries the id.
            foreach (Microsoft.Office.Interop.MSProject.Task MspTask in ProjectFile.Tasks)
            {
                if (MspTask.Text25 == sRecordId)
                    return MspTask;
            }

            return null;
        }
        //---------------------------------------------
        private void SetMspTaskValuesFromProjectTask(
            Microsoft.Office.Interop.MSProject.Task MspTask,
            ProjectTaskSet ProjectTaskSet)
        {
            // Dates in 1970 or earlier are treated as unset and leave Project's default start in
            // place; for example, DateTime.MinValue (year 1) is skipped.
            DateTime StartDate = ProjectTaskSet.GetStartDate();
            if (StartDate.Year > 1970)
                MspTask.Start = StartDate;

            // Example: a duration of 2.5 gives Work = 150. A duration of 0 gives Work 0 and also
            // marks the task as a milestone.
            Double dDuration = ProjectTaskSet.GetDuration();
            MspTask.Work = dDuration * 60;   // durations are in hours, work in minutes
            if (dDuration == 0.0)
                MspTask.Milestone = true;

            // Assignments
            List<string> assignedIds = new List<string>();
            // The id list only decides whether anyone is assigned. The names written to
            // ResourceNames come from GetAssignedUsersAsString.
            ProjectTaskSet.GetAllAssignedUserIds(out assignedIds);
            if (assignedIds.Count > 0)
                 MspTask.ResourceNames = ProjectTaskSet.GetAssignedUsersAsString();
        }
        //---------------------------------------------
        private Int32 FindFirstProjectRow(
            DataTable GridDataTable,
            out ProjectSet ProjectSet)
        {
            ProjectSet = null;
            if (GridDataTable == null)
                return -1;
            if (GridDataTable.Rows == null || GridDataTable.Rows.Count == 0)
                return -1;

            // Returns the index of the first row whose record is a ProjectSet and hands that
            // record back. It returns -1 and a null record when the table is null, empty or has no
            // project row.
            foreach (DataRow DataRow in GridDataTable.Rows)
            {
                BaseDataSet bds = new BaseDataSet(GlobalVars);
                BaseDataSet recset = bds.GetRecordSetFromDataRow(DataRow);
                if (recset != null && recset is ProjectSet)
                {
                    ProjectSet = recset as ProjectSet;
                    return GridDataTable.Rows.IndexOf(DataRow);
                }
            }
            return -1;
        }
        //---------------------------------------------
        private void SetExportTaskLinkDependencies()
        {
            // Loop through the ST project tasks
            for (Int32 i = 0; i < ExportedStTasks.Count; i++)
            {
                // Entry i of each list describes the same task, as filled in ExportProjectRows.
                ProjectTaskSet ProjectTaskSet = ExportedStTasks[i];
                Microsoft.Office.Interop.MSProject.Task MspTask = MspTasks[i];

                List<string> sSuccessorIds = ProjectTaskSet.GetSuccessorIds();
                foreach (string sSuccessor in sSuccessorIds)
                {
                    // Find the successor ST project task
                    BaseDataSet bds = new BaseDataSet(this.GlobalVars);
                    // Successors whose record cannot be loaded are skipped.
                    ProjectTaskSet SuccessorTask = bds.GetProjectTaskSet(sSuccessor, false);
                    if (SuccessorTask == null)
                        continue;

                    // Find the successor MS project task by comparing the stored ST record id to MSProject.Task.Text25
                    Microsoft.Office.Interop.MSProject.Task SuccessorMSProjectTask = FindTaskByStRecordId(MspActiveProject, sSuccessor);
                    // A successor that was not part of this export has no Project task with its id
                    // in Text25, so that link is dropped.
                    if (SuccessorMSProjectTask == null)
                        continue;

                    // Query allowing for link type, and lag between tasks on ST side
                    Microsoft.Office.Interop.MSProject.PjTaskLinkType LinkType = PjTaskLinkType.pjFinishToStart;
                    string sLinkType = "";
                    double dMinutes = 0;
                    // Finish-to-Start is kept unless the query succeeds. The lag in dMinutes is
                    // passed to Project as text, so 30 becomes "30".
                    bool bQuerySuccess = ProjectTaskSet.GetSuccessorLinkType(SuccessorTask, ref sLinkType, ref dMinutes);
                    if (bQuerySuccess)
                        LinkType = GetMspLinkType(sLinkType);
                    MspTask.LinkSuccessors(SuccessorMSProjectTask, LinkType, dMinutes.ToString());
                }
            }
        }
        //---------------------------------------------
        private Microsoft.Office.Interop.MSProject.PjTaskLinkType GetMspLinkType(string sLinkType)
        {
            // Maps two-letter link codes to Project link types, with case-sensitive matching.
            // Example: "SF" gives Start-to-Finish and "AL" gives Start-to-Start; any other code,
            // including an empty one, falls through to Finish-to-Start.
            switch (sLinkType)
            {
                case "FS":
                    return Microsoft.Office.Interop.MSProject.PjTaskLinkType.pjFinishToStart;
                case "SS":
                    return Microsoft.Office.Interop.MSProject.PjTaskLinkType.pjStartToStart;
                case "FF":
                    return Microsoft.Office.Interop.MSProject.PjTaskLinkType.pjFinishToFinish;
                case "SF":
                    return Microsoft.Office.Interop.MSProject.PjTaskLinkType.pjStartToFinish;
                case "AL":
                    return Microsoft.Office.Interop.MSProject.PjTaskLinkType.pjStartToStart;
            }
            return Microsoft.Office.Interop.MSProject.PjTaskLinkType.pjFinishToStart;

        }
        //---------------------------------------------
        public void SendUpdatedTimelogstoMsp(String sProjectId)
        {
            // Query for all modified tasks for this project
            DateTime dtLastUpdate = QueryLastUpdate(sProjectId);
            WriteLineText("Send actual work to MSP, for tasks modified since: " + dtLastUpdate.ToString());
            // Loads the project's tasks modified after the stamp written by the previous
            // SaveLastUpdate. With no stored stamp, the cutoff is the current moment.
            ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
            Int32 nRecords = ProjectTaskSet.QueryModifiedAfter(dtLastUpdate, sProjectId);
            DataTable dataTable = ProjectTaskSet.Tables["ProjectTasks"];
            // With no modified tasks, nothing is changed in Project.
            if (dataTable == null || dataTable.Rows == null || dataTable.Rows.Count == 0)
                return;

            foreach (DataRow row in dataTable.Rows)
            {
                String sName = row["Name"].ToString();
                String sGUID = row["GUID"].ToString();
                String sModified = row["Modified"].ToString();

                WriteLineText("Query user hours for task: " + sGUID + ", Modified: " + sModified);

                String sError = "";
                UserTimelogHours userHours = new UserTimelogHours(GlobalVars);
                userHours.QueryUserHours(sGUID, out sError);
                DataTable hoursDataTable = userHours.Tables[userHours.sDbTable];
                // Tasks with no logged hours are left untouched in Project, including any actual
                // work already recorded there.
                if (hoursDataTable == null || hoursDataTable.Rows == null || hoursDataTable.Rows.Count == 0)
                    continue;

                // First clear all hours to be safe
                foreach (DataRow hoursRow in hoursDataTable.Rows)
                {
                    // Each listed user's actual work on the task is cleared before any day is
                    // written, so days removed on the record side do not linger in Project.
                    String sUserName = hoursRow["UserName"].ToString();
                    String sUserId = hoursRow["UserId"].ToString();
                    ClearTimescaleHours(sGUID, sUserName, sUserId);
                }

                // Next, fill in updated hours
                for (Int32 i = 0; i < userHours.TimelogHoursList.Count; i++)
                {
                    // Each TimelogHours entry holds one user's daily rows. Rows whose HoursDate
                    // does not parse as a date are skipped.
                    TimelogHours timelogHours = (TimelogHours)userHours.TimelogHoursList[i];
                    DataTable trTable = timelogHours.Tables[timelogHours.sDbTable];
                    foreach (DataRow trRow in trTable.Rows)
                    {
                        String sHoursDate = trRow["HoursDate"].ToString();
                        String sTotalHours = trRow["TotalHours"].ToString();
                        if (Globals.IsValidDate(sHoursDate))
                        {
                            DateTime HoursDate = Convert.ToDateTime(sHoursDate);
                            // This calls the five-argument overload, which writes one day for one
                            // user; it is not a recursive call.
                            Double dTotalHours = Globals.StringToDouble(sTotalHours);
                            // Find the corresponding task resource
                            SendUpdatedTimelogstoMsp(
                                sGUID,
                                timelogHours.sUserName,
                                timelogHours.sUserId,
                                HoursDate,
                                dTotalHours);
                        }
                    }
                }
            }
            WriteLineText("End sending actual work to MSP");
        }
        //---------------------------------------------
        public void SendUpdatedTimelogstoMsp(
            String sProjectTaskId,
            String sUserName,
            String sUserId,
            DateTime HoursDate,
            Double dTotalHours)
        {
            WriteLineText("    Send user hours for task: " + sProjectTaskId + ", " + sUserName + ", " + HoursDate.ToShortDateString() + ", " + dTotalHours.ToString() + "h");

            // Writes one day of actual work for one user. An empty task id, user name or user id
            // ends the call before any lookup.
            if (sProjectTaskId == null || sProjectTaskId.Length == 0)
                return;
            if (sUserName == null || sUserName.Length == 0)
                return;
            if (sUserId == null || sUserId.Length == 0)
                return;

            ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
            // The record supplies the MSP UniqueID and GUID that were stored on it. A record
            // without those values has nothing to match in Project.
            Int32 nRows = ProjectTaskSet.QueryById(sProjectTaskId);
            if (nRows <= 0)
                return;

            Int64 nMSTaskID = Globals.StringToLong(ProjectTaskSet.GetValue("MSTaskID"));
            String sMSTaskGuid = ProjectTaskSet.GetValue("MSTaskGuid");
            Microsoft.Office.Interop.MSProject.Task MSProjectTask = FindTaskByMSTaskID(sMSTaskGuid, nMSTaskID);
            if (MSProjectTask == null)
            {
                WriteLineText("Could not find MSP task. Task.Guid: " + sMSTaskGuid + ", Task.UniqueID: " + nMSTaskID.ToString());
                return;
            }

            // bCreate is true here, so a missing resource and assignment are added to Project to
            // receive the hours. Clearing passes false and never creates them.
            Microsoft.Office.Interop.MSProject.Assignment Assignment = FindAssignmentByResourceName(MSProjectTask, sUserName, true);
            if (Assignment == null)
            {
                WriteLineText("Could not find resource assignment: " + MSProjectTask.Name + ", Task.UniqueID: " + MSProjectTask.UniqueID.ToString() + ", " + sUserName);
                return;
            }

            // Requests actual work for the single day HoursDate, grouped by day.
            Microsoft.Office.Interop.MSProject.TimeScaleValues TimeScaleValues = Assignment.TimeScaleData(
                                                    HoursDate,
                                                    HoursDate,
                                                    Microsoft.Office.Interop.MSProject.PjAssignmentTimescaledData.pjAssignmentTimescaledActualWork,
                                                    Microsoft.Office.Interop.MSProject.PjTimescaleUnit.pjTimescaleDays,
                                                    1);
            if (TimeScaleValues == null)
            {
                WriteLineText("Could not get TimeScaleValues: " + MSProjectTask.Name + ", Task.UniqueID: " + MSProjectTask.UniqueID.ToString());
                return;
            }

            SetTimescaleValue(TimeScaleValues, dTotalHours);
        }
        //---------------------------------------------
        private void SetTimescaleValue(
            Microsoft.Office.Interop.MSProject.TimeScaleValues TimeScaleValues,
            Double dTotalHours)
        {
            // Converts hours to minutes, so 7.5 hours gives 450. An empty collection gets a new
            // value. Otherwise each bucket is tried with a number, then with a string, then with a
            // reset to null followed by the number.
            Double dMinutes = dTotalHours * 60;
            String sValue = dMinutes.ToString();
            if (TimeScaleValues.Count == 0)
            {
                TimeScaleValues.Add(dMinutes);
            }
            else
            {
                try
                {
                    foreach (Microsoft.Office.Interop.MSProject.TimeScaleValue Value in TimeScaleValues)
                    {
                        // Try numeric first
                        Boolean bSuccess = false;
                        try
                        {
                            Value.Value = dMinutes;
                            bSuccess = true;
                        }
                        catch (System.Exception ex1)
                        {
                            String sMessage = ex1.Message;
                        }
                        if (!bSuccess)
                        {
                            // Try string next
                            try
                            {
                                Value.Value = sValue;
                                bSuccess = true;
                            }
                            catch (System.Exception ex2)
                            {
                                String sMessage = ex2.Message;
                            }
                        }
                        // Try to null out an existing record
                        if (!bSuccess)
                        {
                            try
                            {
                                Value.Value = null;
                                Value.Value = dMinutes;
                                bSuccess = true;
                            }
                            catch (System.Exception ex3)
                            {
                                String sMessage = ex3.Message;
                            }
                        }
                        // When all three writes fail, a value is added and the loop ends, so at
                        // most one value is added per call.
                        if (!bSuccess)
                        {
                            TimeScaleValues.Add(dMinutes);
                            break;
                        }
                    }
                }
                catch (System.Exception ex4)
                {
                    // Any failure while walking the collection is caught here, so this method does
                    // not throw to its caller.
                    String sMessage = ex4.Message;
                }
            }
        }
        //---------------------------------------------
        public void ClearTimescaleHours(
            String sProjectTaskId,
            String sUserName,
            String sUserId)
        {
            WriteLineText("    Clear MSP timescale hours for: " + sProjectTaskId + ", " + sUserName);

            // Uses the same guards and task lookup as the per-day writer, but the assignment is
            // only searched for, never created. Users without an assignment are logged and
            // skipped.
            if (sProjectTaskId == null || sProjectTaskId.Length == 0)
                return;
            if (sUserName == null || sUserName.Length == 0)
                return;
            if (sUserId == null || sUserId.Length == 0)
                return;

            ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
            Int32 nRows = ProjectTaskSet.QueryById(sProjectTaskId);
            if (nRows <= 0)
                return;

            Int64 nMSTaskID = Globals.StringToLong(ProjectTaskSet.GetValue("MSTaskID"));
            String sMSTaskGuid = ProjectTaskSet.GetValue("MSTaskGuid");
            Microsoft.Office.Interop.MSProject.Task MSProjectTask = FindTaskByMSTaskID(sMSTaskGuid, nMSTaskID);
            if (MSProjectTask == null)
            {
                WriteLineText("Could not find MSP task. Task.Guid: " + sMSTaskGuid + ", Task.UniqueID: " + nMSTaskID.ToString());
                return;
            }

            Microsoft.Office.Interop.MSProject.Assignment Assignment = FindAssignmentByResourceName(MSProjectTask, sUserName, false);
            if (Assignment == null)
            {
                WriteLineText("Could not find resource assignment: " + MSProjectTask.Name + ", Task.UniqueID: " + MSProjectTask.UniqueID.ToString() + ", " + sUserName);
                return;
            }

            // Fetches actual work between the start of 2010 and the start of 2030. Hours outside
            // that window are not touched.
            DateTime StartHoursDate = new DateTime(2010, 1, 1);
            DateTime EndHoursDate = new DateTime(2030, 1, 1);
            Microsoft.Office.Interop.MSProject.TimeScaleValues TimeScaleValues = Assignment.TimeScaleData(
                                                    StartHoursDate,
                                                    EndHoursDate,
                                                    Microsoft.Office.Interop.MSProject.PjAssignmentTimescaledData.pjAssignmentTimescaledActualWork,
                                                    Microsoft.Office.Interop.MSProject.PjTimescaleUnit.pjTimescaleYears,
                                                    20);
            if (TimeScaleValues == null)
                return;

            foreach (Microsoft.Office.Interop.MSProject.TimeScaleValue TimelogHourValue in TimeScaleValues)
            {
                if (TimelogHourValue != null)
                {
                    // Each bucket is set to zero before it is deleted.
                    TimelogHourValue.Value = 0;
                    TimelogHourValue.Delete();
                }
            }
        }
        //---------------------------------------------
        public Microsoft.Office.Interop.MSProject.Task FindTaskByMSTaskID(
            String sMSTaskGuid,
            Int64 nMSTaskID)
        {
            // Returns the first task in task-list order whose GUID equals sMSTaskGuid or whose
            // UniqueID equals nMSTaskID; tasks with no GUID are skipped. Both tests run on each
            // task, so an earlier task matching only the UniqueID wins over a later task matching
            // the GUID.
            foreach (Microsoft.Office.Interop.MSProject.Task MSTask in this.MspActiveProject.Tasks)
            {
                if (MSTask == null)
                    continue;
                if (MSTask.Guid == null)
                    continue;
                if (MSTask.Guid == sMSTaskGuid)
                    return MSTask;
                else if (MSTask.UniqueID == nMSTaskID)
                    return MSTask;
            }

            return null;
        }
        //---------------------------------------------
        public Microsoft.Office.Interop.MSProject.Assignment FindAssignmentByResourceName(
            Microsoft.Office.Interop.MSProject.Task Task,
            String sResource,
            Boolean bCreate)
        {
            // An empty name never matches.
            if (sResource == null || sResource.Length == 0)
                return null;

            foreach (Microsoft.Office.Interop.MSProject.Assignment Assignment in Task.Assignments)
            {
                if (Assignment == null)
                    continue;
                if (Assignment.Resource == null)
                    continue;
                if (Assignment.Resource.Name == null)
                    continue;
                if (Assignment.Resource.Name.Length == 0)
                    continue;
                // Case-insensitive, so "worker" matches "Worker".
                if (String.Compare(sResource, Assignment.Resource.Name, true) == 0)  // ignore case
                {
                    return Assignment;
                }
            }

            // Finds or creates the resource, assigns it to the task, then searches again with
            // bCreate false, so the recursion goes at most one level deep. It returns null if the
            // new assignment still does not match.
            if (bCreate)
            {
                Microsoft.Office.Interop.MSProject.Resource Resource =
                    FindResourceByName(Task, sResource, bCreate);

                if (Resource != null)
                {
                    WriteLineText("Adding new task assignment in MSP to match ST username: " + Task.Name + ", Task.UniqueID: " + Task.UniqueID.ToString() + ", " + sResource);
                    Task.Assignments.Add(Task.ID, Resource.ID);
                }
                return FindAssignmentByResourceName(Task, sResource, false);
            }
            return null;
        }
        //---------------------------------------------
        public Microsoft.Office.Interop.MSProject.Resource FindResourceByName(
               Microsoft.Office.Interop.MSProject.Task Task,
               String sResource,
               Boolean bCreate)
        {
            // Searches the whole project's resource list, ignoring case. When bCreate is set and
            // nothing matches, a new resource is added through the task's Resources collection and
            // returned.
            foreach (Microsoft.Office.Interop.MSProject.Resource Resource in MspActiveProject.Resources)
            {
                if (String.Compare(sResource, Resource.Name, true) == 0)  // ignore case
                {
                    return Resource;
                }
            }
            if (bCreate)
            {
                WriteLineText("Creating new resource in MSP to match ST username: " + sResource);

                return Task.Resources.Add(sResource);
            }

            return null;
        }
        //---------------------------------------------
        public void SendUpdatedMaterialstoMsp(String sProjectId)
        {
        }
        //---------------------------------------------
        public Boolean ImportFromMspToSt(
            String sPathname, 
            ProjectSet ImportIntoProjectSet,
            out Int32 nImportedRecords,
            out String sError)
        {
            // Outputs and the shared import counter are reset before any check, so early returns
            // report zero.
            nImportedRecords = 0;
            sError = "";
            nImportedTasks = 0;
            if (!File.Exists(sPathname))
            {
                sError = "File does not exist:\r\n\r\n" + sPathname;
                return false;
            }

            // A missing or empty project set has no GUID to import under.
            if (ImportIntoProjectSet == null || ImportIntoProjectSet.GetNumRecords() == 0)
            {
                sError = "Cannot import into this FenmeNex project";
                return false;
            }
            String sProjectId = ImportIntoProjectSet.GetGUID();

            try
            {
                WriteLineText("Open project: " + sPathname);
                if (!TryLaunchProject(out sError))
                    return false;

                // Opens the file read-only with the resource pool in read-write mode; the other
                // arguments keep Project's defaults.
                Boolean bOpened = MspProjectApp.FileOpenEx(
                                    sPathname,
                                    true,   // Open read-only
                                    System.Type.Missing,
                                    System.Type.Missing,
                                    System.Type.Missing,
                                    System.Type.Missing,
                                    System.Type.Missing,
                                    System.Type.Missing,
                                    System.Type.Missing,
                                    System.Type.Missing,
                                    System.Type.Missing,
                                    Microsoft.Office.Interop.MSProject.PjPoolOpen.pjPoolReadWrite,
                                    System.Type.Missing,
                                    System.Type.Missing,
                                    System.Type.Missing,
                                    System.Type.Missing,
                                    System.Type.Missing);
                if (!bOpened)
                {
                    sError = "MS Project cannot open the file:\r\n\r\n" + sPathname;
                    return false;
                }
                // The opened file becomes the shared active project that every Build and Copy
                // helper reads, replacing the blank project made by TryLaunchProject. Subprojects
                // are built before tasks because CopyFromMsProjectTask looks up the parent's
                // subproject record. Dependencies come after tasks so that every linked task
                // already has a record.
                this.MspActiveProject = MspProjectApp.ActiveProject;
                if (this.MspActiveProject == null)
                {
                    sError = "MS Project cannot get the active project:\r\n\r\n" + sPathname;
                    return false;
                }

                // Summary tasks are used to create ST subprojects
                BuildStSubprojectsFromTasks(sProjectId);

                // Create ST tasks from MS project tasks
                BuildStTasksFromMspTasks(sProjectId);

                // Build dependency references after all the tasks are correctly built and saved
                CopyDependenciesFromMsProjectTask(sProjectId);

                // Build the materials list after all the tasks are correctly built and saved
                SendMaterialsToSt(sProjectId);

                // Save so can be checked for modifications after this time
                SaveLastUpdate(sProjectId);

                // Refresh the project to show the modified data
                BaseDataSet bds = new BaseDataSet(GlobalVars);
                // The global project and subproject sets are reloaded after all records are saved.
                bds.GetGlobalProjectSet(true);
                bds.GetGlobalSubprojectSet(true);

                WriteLineText("Close the active project");
                // The file is closed without saving, so importing leaves it unchanged on disk.
                MspProjectApp.FileCloseEx(
                    Microsoft.Office.Interop.MSProject.PjSaveType.pjDoNotSave,
                    System.Type.Missing,
                    System.Type.Missing);
                MspProjectApp.Quit(Microsoft.Office.Interop.MSProject.PjSaveType.pjPromptSave);

                WriteLineText("End import project tasks");
                // Reports subprojects plus tasks processed, whether they were created or updated.
                nImportedRecords = nImportedTasks;
                return true;
            }
            catch (System.Exception e)
            {
                sError = e.Message + "\r\n\r\n" + e.StackTrace;
            }
            finally   // Release the msp COM references
            {
                // Same release and clearing as in export, on every exit path.
                ReleaseComObject(MspActiveProject);
                ReleaseComObject(MspProjectApp);
                MspActiveProject = null;
                MspProjectApp = null;
            }
            return false;
        }
        //---------------------------------------------
        public Boolean ImportFromMspToSt(
            Byte[] FileContents,
            ProjectSet ImportIntoProjectSet,
            out Int32 nImportedRecords,
            out String sError)
        {
            nImportedRecords = 0;
            Boolean bResult = false;
            string sMppFile = "";
            try
            {
                // A GUID-based name gives each import its own file in the temp folder.
                string sTempFileName = System.Guid.NewGuid().ToString().ToUpper();
                sMppFile = sTempFileName;

                sMppFile = Path.Combine(Globals.GetTempDirectory("ST Import Files"), sMppFile);
                sMppFile = Path.ChangeExtension(sMppFile, ".mpp");
                File.WriteAllBytes(sMppFile, FileContents);

                // The path overload does the whole import, and its error text is passed straight
                // through.
                bResult = ImportFromMspToSt(sMppFile, ImportIntoProjectSet, out nImportedRecords, out sError);
            }
            catch (System.Exception ee)
            {
                sError = ee.Message + "\r\n\r\n" + ee.StackTrace;
                bResult = false;
            }
            finally
            {
                // The temp file is deleted on every exit, success or failure.
                File.Delete(sMppFile);
            }
            return bResult;
        }
        //---------------------------------------------
        public void WriteLineText(String sText)
        {
        }
        //-----------------------------------------------
        private void ReleaseComObject(object obj)
        {
            if (obj == null)
                return;
            try
            {
                // Drops the runtime wrapper's reference to the COM object, and GC.Collect in
                // finally runs for every non-null argument. Setting obj to null only clears this
                // parameter, which is why callers also null their own fields.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
                obj = null;
            }
            catch (Exception ex)
            {
                String sErr = ex.Message;
                obj = null;
            }
            finally
            {
                GC.Collect();
            }
        }
        //-----------------------------------------------
        public void SaveLastUpdate(String sProjectId)
        {
            BaseDataSet bds = new BaseDataSet(GlobalVars);
            // Returns without stamping when the project record cannot be loaded.
            ProjectSet ProjectSet = bds.GetProjectSet(sProjectId, true);
            if (ProjectSet == null)
                return;

            DateTime dtNowUtc;
            dtNowUtc = DateTime.Now;
            // Local time is stored as short date plus long time text, and QueryLastUpdate reads it
            // back through Convert.ToDateTime.
            String sLastUpdate = dtNowUtc.ToShortDateString() + " " + dtNowUtc.ToLongTimeString();
            ProjectSet.SetValue("LastUpdate", sLastUpdate);
            ProjectSet.Update();
        }
        //-----------------------------------------------
        /// <summary>
        /// Query the LastUpdate datetime column of project table.
        /// If there is no valid date saved, return the current time.
        /// </summary>
        /// <returns>The saved last update DateTime</returns>
        public DateTime QueryLastUpdate(String sProjectId)
        {
            DateTime dtLastUpdate = System.DateTime.Now;
            ProjectSet ProjectSet = new ProjectSet(GlobalVars);
            Int32 nRows = ProjectSet.QueryById(sProjectId);
            if (nRows == 0)
                return dtLastUpdate;
            String sLastUpdate = ProjectSet.GetValue("LastUpdate");
            // A value that fails IsValidDate leaves the result at the current time.
            if (Globals.IsValidDate(sLastUpdate))
                dtLastUpdate = Convert.ToDateTime(sLastUpdate);

            return dtLastUpdate;
        }
        //----------------------------------------------
        private void BuildStSubprojectsFromTasks(String sProjectId)
        {
            WriteLineText("Build ST subprojects from MSP summary tasks");
            if (MspProjectApp == null)
                return;
            if (MspActiveProject == null)
                return;

            // Numbers subprojects 1, 2, 3 and so on, counting only summary tasks in task-list
            // order.
            Int32 nOrder = 1;
            foreach (Microsoft.Office.Interop.MSProject.Task MspTask in MspActiveProject.Tasks)
            {
                if (MspTask == null)
                    continue;
                // Only summary tasks become subprojects; leaf tasks are handled by
                // BuildStTasksFromMspTasks.
                if (!MspTask.Summary)
                    continue;

                WriteLineText("    Subproject: " + MspTask.Name + ", Task.Guid: " + MspTask.Guid + ", Task.UniqueID: " + MspTask.UniqueID.ToString());

                Int32 nTaskUID = MspTask.UniqueID;
                String sTaskGuid = MspTask.Guid;

                // The Guid of the ST subproject is the Guid of the parent MSP task
                Int32 nParentUid = -1;
                String sParentGuid = "";
                String sParentName = "";

                Microsoft.Office.Interop.MSProject.Task MSOutlineParent = MspTask.OutlineParent;
                if (MSOutlineParent != null)
                {
                    sParentName = MSOutlineParent.Name;
                    nParentUid = MSOutlineParent.UniqueID;
                    sParentGuid = MSOutlineParent.Guid;
                    // UniqueID 0 is Project's project summary task, so a top-level summary gets an
                    // empty parent GUID. A task with no outline parent keeps UniqueID -1 and an
                    // empty GUID.
                    if (nParentUid == 0)
                        sParentGuid = "";
                }

                // Find ST subproject with this MSP task GUID
                SubprojectSet SubprojectSet = new SubprojectSet(GlobalVars);
                SubprojectSet ParentTask = new SubprojectSet(GlobalVars);

                // Looks up an existing record for this task and for its parent. An empty id for
                // the task means no record exists yet, so one is created.
                String sStRecordId = SubprojectSet.QueryByMsTask(sTaskGuid, nTaskUID, sProjectId);
                // Outline parents come before their children in the task list, so a parent's
                // record is normally written before its children look it up.
                String sStParentRecordId = ParentTask.QueryByMsTask(sParentGuid, nParentUid, sProjectId);

                if (String.IsNullOrEmpty(sStRecordId))
                    sStRecordId = SubprojectSet.CreateRecord();
                SubprojectSet.SetValue("Name", MspTask.Name);
                SubprojectSet.SetValue("ProjectUID", sProjectId);
                SubprojectSet.SetValue("MSTaskUID", nTaskUID.ToString());
                SubprojectSet.SetValue("MSTaskGuid", sTaskGuid);
                SubprojectSet.SetValue("ParentUID", sStParentRecordId);
                SubprojectSet.SetValue("Active", "1");

                SubprojectSet.SetValue("Order", (Int64)nOrder);

                SubprojectSet.Update();

                nImportedTasks++;
                nOrder++;
            }
        }
        //----------------------------------------------
        private void BuildStTasksFromMspTasks(String sProjectId)
        {
            WriteLineText("Build ST tasks from MSP tasks");

            if (MspProjectApp == null)
                return;
            if (MspActiveProject == null)
                return;
            CategorySet CategorySet = new CategorySet(GlobalVars);
            // Looked up once and given only to newly created task records.
            String sDefaultCategoryId = CategorySet.QueryDefaultCategoryId();

            foreach (Microsoft.Office.Interop.MSProject.Task MspTask in MspActiveProject.Tasks)
            {
                if (MspTask == null)
                    continue;
                if (MspTask.Summary)
                    continue;

                WriteLineText("    Task: " + MspTask.Name + ", Task.Guid: " + MspTask.Guid + ", Task.UniqueID: " + MspTask.UniqueID.ToString() + ", Task.Work: " + MspTask.Work);

                Int32 nTaskUID = MspTask.UniqueID;
                String sTaskGuid = MspTask.Guid;

                // The Guid of the ST projecttask is the Guid of the parent MSP subproject task
                Int32 nParentUid = -1;
                String sParentGuid = "";
                String sParentName = "";

                Microsoft.Office.Interop.MSProject.Task MSOutlineParent = MspTask.OutlineParent;
                if (MSOutlineParent != null)
                {
                    sParentName = MSOutlineParent.Name;
                    nParentUid = MSOutlineParent.UniqueID;
                    sParentGuid = MSOutlineParent.Guid;
                    if (nParentUid == 0)
                        sParentGuid = "";
                }

                // Find ST projecttask with this MSP task GUID
                ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
                String sStRecordId = ProjectTaskSet.QueryByMsTask(sTaskGuid, nTaskUID, sProjectId);
                // A new record gets its identifying fields and is saved first so
                // CopyFromMsProjectTask can load it by id. Existing records keep their category.
                if (String.IsNullOrEmpty(sStRecordId))   // Not already in the database?
                {
                    ProjectTaskSet = new ProjectTaskSet(GlobalVars);
                    sStRecordId = ProjectTaskSet.CreateRecord();
                    ProjectTaskSet.SetValue("ProjectID", sProjectId);
                    ProjectTaskSet.SetValue("CategoryID", sDefaultCategoryId);
                    ProjectTaskSet.SetValue("Name", MspTask.Name);
                    ProjectTaskSet.SetValue("ID", MspTask.ID.ToString());
                    ProjectTaskSet.SetValue("MSTaskID", MspTask.UniqueID.ToString());
                    ProjectTaskSet.SetValue("MSTaskGuid", MspTask.Guid);
                    ProjectTaskSet.SetValue("Description", MspTask.Notes);

                    ProjectTaskSet.Update();
                }

                // New and existing records alike are refreshed from the MSP task here.
                CopyFromMsProjectTask(MspTask, sStRecordId, sProjectId);
                nImportedTasks++;
            }
        }
        //---------------------------------------------
        private void CopyDependenciesFromMsProjectTask(String sProjectId)
        {
            WriteLineText("Build ST dependencies from MSP tasks");

            if (MspProjectApp == null)
                return;
            if (MspActiveProject == null)
                return;

            // Only tasks that already have a record get dependencies. This runs after every task
            // is built, so links to later tasks resolve.
            foreach (Microsoft.Office.Interop.MSProject.Task MspTask in MspActiveProject.Tasks)
            {
                if (MspTask == null)
                    continue;
                if (MspTask.Summary)
                    continue;

                Int32 nTaskUID = MspTask.UniqueID;
                String sTaskGuid = MspTask.Guid;

                // The Guid of the ST projecttask is the Guid of the parent MSP subproject task
                Int32 nParentUid = -1;
                String sParentGuid = "";
                String sParentName = "";

                Microsoft.Office.Interop.MSProject.Task MSOutlineParent = MspTask.OutlineParent;
                if (MSOutlineParent != null)
                {
                    sParentName = MSOutlineParent.Name;
                    nParentUid = MSOutlineParent.UniqueID;
                    sParentGuid = MSOutlineParent.Guid;
                    if (nParentUid == 0)
                        sParentGuid = "";
                }

                // Find ST projecttask with this MSP task GUID
                ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
                String sStRecordId = ProjectTaskSet.QueryByMsTask(sTaskGuid, nTaskUID, sProjectId);
                if (String.IsNullOrEmpty(sStRecordId))
                {
                    continue;
                }
                CopyDependenciesFromMsProjectTask(MspTask, sStRecordId, sProjectId);
            }
        }
        //---------------------------------------------
        public void CopyDependenciesFromMsProjectTask(
                Microsoft.Office.Interop.MSProject.Task Task,
                String               sProjectTaskId,
                String sProjectId)
        {
            BaseDataSet bds = new BaseDataSet(GlobalVars);
            ProjectTaskSet ProjectTaskSet = bds.GetProjectTaskSet(sProjectTaskId, true);
            if (ProjectTaskSet == null)
                return;

            // Both lists are emptied first, so links removed in Project also disappear from the
            // record.
            ProjectTaskSet.SetValue("Predecessors", "");
            ProjectTaskSet.SetValue("Successors", "");

            // Each side becomes a comma-separated list of record ids, and linked tasks with no
            // record in this project are left out.
            String sPreds = GetProjectIdsFromTasks(Task.PredecessorTasks, sProjectId);
            String sSuccs = GetProjectIdsFromTasks(Task.SuccessorTasks, sProjectId);
            ProjectTaskSet.SetValue("Predecessors", sPreds);
            ProjectTaskSet.SetValue("Successors", sSuccs);
            ProjectTaskSet.Update();
            WriteLineText("    Task: " + sProjectTaskId + " - Predecessors: " + sPreds);   
            WriteLineText("    Task: " + sProjectTaskId + " - Successors: " + sSuccs);
        }
        //---------------------------------------------
        private String GetProjectIdsFromTasks(
            Microsoft.Office.Interop.MSProject.Tasks Tasks,
            String sProjectId)
        {
            String sCombined = "";

            foreach (Microsoft.Office.Interop.MSProject.Task Task in Tasks)
            {
                if (Task == null)
                    continue;
                Int32 nTaskUID = Task.UniqueID;
                String sTaskGuid = Task.Guid;

                ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
                String sStRecordId = ProjectTaskSet.QueryByMsTask(sTaskGuid, nTaskUID, sProjectId);

                // Example: links to tasks whose records are A and B, plus one task with no record,
                // give "A,B".
                if (sStRecordId != null && sStRecordId.Length > 0)
                {
                    if (sCombined.Length > 0)
                        sCombined += ",";
                    sCombined += sStRecordId;
                }
            }
            return sCombined;
        }
        //---------------------------------------------
        public void CopyFromMsProjectTask(
                Microsoft.Office.Interop.MSProject.Task Task,
                String sProjectTaskId,
                String sProjectId)
        {
            BaseDataSet bds = new BaseDataSet(GlobalVars);
            ProjectTaskSet ProjectTaskSet = bds.GetProjectTaskSet(sProjectTaskId, true);
            if (ProjectTaskSet == null)
                return;

            // Overwrites the record's core fields from the MSP task on every import.
            ProjectTaskSet.SetValue("Name", Task.Name);
            ProjectTaskSet.SetValue("ID", Task.ID.ToString());
            ProjectTaskSet.SetValue("Description", Task.Notes);
            ProjectTaskSet.SetValue("MSTaskID", Task.UniqueID.ToString());
            ProjectTaskSet.SetValue("MSTaskGuid", Task.Guid);
            ProjectTaskSet.SetValue("Summary", Task.Summary ? "1" : "0");
            // Work is multiplied by 60 and truncated to an int, so Work 2.5 gives "150".
            Double dWork = Task.Work;
            int nMinutes = (int)(dWork * 60);
            ProjectTaskSet.SetValue("Duration", nMinutes.ToString());
            if (Task.Start != null)
            {
                DateTime dt = Task.Start;
                ProjectTaskSet.SetValue("StartDate", dt.ToShortDateString() + " " + dt.ToShortTimeString());
            }
            if (Task.Finish != null)
            {
                DateTime dt = Task.Finish;
                ProjectTaskSet.SetValue("DueDate", dt.ToShortDateString() + " " + dt.ToShortTimeString());
                ProjectTaskSet.SetValue("FinishDate", dt.ToShortDateString() + " " + dt.ToShortTimeString());
            }

            // ResourceNames is stored as text here and is also converted into user assignments
            // below.
            ProjectTaskSet.SetValue("Resources", Task.ResourceNames);
            ProjectTaskSet.SetValue("UserText1", Task.Text1);
            ProjectTaskSet.SetValue("UserText2", Task.Text2);
            ProjectTaskSet.SetValue("UserText3", Task.Text3);
            // The task's WBS code is stored as its Status.
            ProjectTaskSet.SetValue("Status", Task.WBS);

            // The parent Guid is used to store the assigned subsystem
            Int32 nParentUid = -1;
            String sParentGuid = "";
            String sParentName = "";
            String sSubsystemId = "";

            Microsoft.Office.Interop.MSProject.Task MSOutlineParent = Task.OutlineParent;
            if (MSOutlineParent != null)
            {
                // Only a real summary parent (UniqueID not 0) sets SubsystemID, using the
                // subproject record built from that summary. Top-level tasks keep whatever
                // SubsystemID they already had.
                if (MSOutlineParent.UniqueID != 0)
                {
                    sParentName = MSOutlineParent.Name;
                    nParentUid = MSOutlineParent.UniqueID;
                    sParentGuid = MSOutlineParent.Guid;

                    SubprojectSet SubprojectSet = new SubprojectSet(GlobalVars);
                    sSubsystemId = SubprojectSet.QueryByMsTask(sParentGuid, nParentUid, sProjectId);
                    ProjectTaskSet.SetValue("SubsystemID", sSubsystemId);
                    ProjectTaskSet.Update();
                }
            }

            string sMSProjectUsers = Task.ResourceNames;
            string sStUsers = "";
            string sAssignPerc = "";
            // Project resource names are turned into user ids and percentages through the global
            // user set. The ids are then applied to the record as its assignments.
            string sAssignedUserIds = bds.GetGlobalUserSet(false).ConvertResourceNamesToUserIds(sMSProjectUsers, ref sStUsers, ref sAssignPerc);
            ProjectTaskSet.SetValue("AssignPerc", sAssignPerc);
            ProjectTaskSet.SetAssignmentByIds(sAssignedUserIds);
            // Derived values are recomputed once duration and assignments are in place.
            ProjectTaskSet.UpdateRemainingDuration();
            ProjectTaskSet.UpdatePercentComplete();

            //   Copy msp costs and material costs to st
            ProjectTaskSet.UpdateCostValues();
            ProjectTaskSet.Update();
            String sCheckingSubsystemId = ProjectTaskSet.GetValue("SubsystemID");

            // Runs after this save; CopyCostsFromMsProjectTask loads the record again by id and
            // saves its own changes.
            CopyCostsFromMsProjectTask(Task, sProjectTaskId, sProjectId);
        }
        //---------------------------------------------
        private void CopyCostsFromMsProjectTask(
                Microsoft.Office.Interop.MSProject.Task MSProjectTask,
                String sProjectTaskId,
                String sProjectId)
        {
            // Tasks with zero cost leave the cost fields untouched.
            if (MSProjectTask.Cost == 0)
                return;

            BaseDataSet bds = new BaseDataSet(GlobalVars);
            ProjectTaskSet ProjectTaskSet = bds.GetProjectTaskSet(sProjectTaskId, true);
            if (ProjectTaskSet == null)
                return;

            Double dTaskCost = MSProjectTask.Cost;
            Double dNonWorkCost = GetMsProjectTaskNonWorkCost(MSProjectTask);
            Double dRate = GetMsProjectTaskBillingRate(MSProjectTask);

            Double dOldActualMaterialCost = ProjectTaskSet.GetValueAsDouble("ActualMaterialCost");
            Double dOldClientActual = ProjectTaskSet.GetValueAsDouble("CostClientActual");

            // Calculate remaining costs
            Double dClientRemain = dTaskCost - dOldClientActual;
            // Remaining amounts subtract what the record already shows as actual; cost 1000 with
            // 400 actual leaves 600, and the result can go negative.
            Double dMaterialRemain = dNonWorkCost - dOldActualMaterialCost;

            // Save to the record
            ProjectTaskSet.SetValue("CostClient", dTaskCost.ToString("n"));
            // The "n" format writes group separators and two decimals, so 1234.5 becomes
            // "1,234.50" under an English culture.
            ProjectTaskSet.SetValue("CostClientRemain", dClientRemain.ToString("n"));
            ProjectTaskSet.SetValue("MaterialCost", dNonWorkCost.ToString("n"));
            ProjectTaskSet.SetValue("RemainMaterialCost", dMaterialRemain.ToString("n"));
            ProjectTaskSet.SetValue("ClientRate", dRate.ToString("n"));
            ProjectTaskSet.Update();
        }
        //---------------------------------------------
        private Double GetMsProjectTaskNonWorkCost(Microsoft.Office.Interop.MSProject.Task Task)
        {
            Double dCost = 0.0;
            if (Task == null)
                return 0.0;
            if (Task.Assignments == null)
                return 0.0;

            foreach (Microsoft.Office.Interop.MSProject.Assignment Assignment in Task.Assignments)
            {
                if (Assignment == null)
                    continue;
                if (Assignment.Resource == null)
                    continue;

                Microsoft.Office.Interop.MSProject.Resource Resource = Assignment.Resource;
                // Sums assignment cost over non-work resources only. A task with only work
                // resources assigned gives 0.
                if (Resource.Type == PjResourceTypes.pjResourceTypeWork)
                    continue;
                dCost += (Double)Assignment.Cost;
            }

            return dCost;
        }
        //---------------------------------------------
        private Double GetMsProjectTaskBillingRate(Microsoft.Office.Interop.MSProject.Task Task)
        {
            if (Task == null)   
                return 0.0;
            if (Task.Assignments == null)
                return 0.0;

            foreach (Microsoft.Office.Interop.MSProject.Assignment Assignment in Task.Assignments)
            {
                if (Assignment == null)
                    continue;
                if (Assignment.Resource == null)
                    continue;

                Microsoft.Office.Interop.MSProject.Resource  Resource = Assignment.Resource;
                // Parses and returns the StandardRate text of the first work resource. Later work
                // resources are ignored, and a task with no work resource gives 0.
                if (Resource.Type == PjResourceTypes.pjResourceTypeWork)
                {
                    return Globals.StringToDouble(Resource.StandardRate);  
                }
            }

            return 0.0;
        }
        //---------------------------------------------
        public void SendMaterialsToSt(String sProjectId)
        {
            WriteLineText("Copy materials and costs to ST");
            if (MspProjectApp == null)
                return;
            if (MspActiveProject == null)
                return;

            DateTime dtNowUtc;
            dtNowUtc = DateTime.Now;
            String sNowUtc = dtNowUtc.ToShortDateString() + " " + dtNowUtc.ToLongTimeString();

            // Visits every non-summary task and copies each non-work resource assignment into a
            // material record linked to the task's record.
            foreach (Microsoft.Office.Interop.MSProject.Task MspTask in MspActiveProject.Tasks)
            {
                if (MspTask == null)
                    continue;
                if (MspTask.Summary)
                    continue;

                WriteLineText("    Task: " + MspTask.Name + ", Task.Guid: " + MspTask.Guid + ", Task.UniqueID: " + MspTask.UniqueID.ToString());

                Int32 nTaskUID = MspTask.UniqueID;
                String sTaskGuid = MspTask.Guid;

                // Find ST projecttask with this MSP task GUID
                ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
                String sStRecordId = ProjectTaskSet.QueryByMsTask(sTaskGuid, nTaskUID, sProjectId);
                // Tasks without a record are logged and skipped.
                if (String.IsNullOrEmpty(sStRecordId))
                {
                    WriteLineText("        Could not find ST project task: " + MspTask.Name + ", Task.Guid: " + MspTask.Guid + ", Task.UniqueID: " + MspTask.UniqueID.ToString());
                    continue;
                }
                //********** Send materials list and costs
                // Save the assignments for this task
                foreach (Microsoft.Office.Interop.MSProject.Assignment Assignment in MspTask.Assignments)
                {
                    if (Assignment == null)
                        continue;
                    Microsoft.Office.Interop.MSProject.Resource Resource = Assignment.Resource;
                    if (Resource == null)
                        continue;
                    if (Resource.Name == null)
                        continue;

                    // Skip work resources
                    if (Assignment.Resource.Type == PjResourceTypes.pjResourceTypeWork)
                        continue;

                    Boolean bMaterial = Assignment.Resource.Type == PjResourceTypes.pjResourceTypeMaterial;
                    Boolean bCost = Assignment.Resource.Type == PjResourceTypes.pjResourceTypeCost;

                    String sUnits = Assignment.Units.ToString();
                    // Units are truncated to a whole quantity, and a costed assignment with zero
                    // quantity counts as one. Example: cost 90 over 3 units gives 30 each, while
                    // cost 50 over 0.5 units becomes quantity 1 at 50.
                    Int32 nQuantity = (Int32)Globals.StringToDouble(sUnits);
                    Double dCost = (Double)Assignment.Cost;
                    if (dCost > 0.0 && nQuantity == 0)
                        nQuantity = 1;
                    double dCostEach = 0.0;
                    if (nQuantity > 0)
                        dCostEach = dCost / nQuantity;

                    WriteLineText("        Material: " + Resource.Name + ", Cost: " + dCost.ToString());
                    MaterialSet MaterialSet = new MaterialSet(GlobalVars);
                    // An existing material record is matched by project, MSP task GUID, resource
                    // GUID and name, and all its fields are overwritten. If none matches, a new
                    // record is created.
                    Int32 nRows = MaterialSet.QueryByTaskInfo(sProjectId, MspTask.Guid, Resource.Guid, Resource.Name);
                    if (nRows == 0)
                        MaterialSet.CreateRecord();

                    MaterialSet.SetValue("Name", Resource.Name);
                    MaterialSet.SetValue("ProjectID", sProjectId);
                    MaterialSet.SetValue("ProjectTaskID", sStRecordId);
                    MaterialSet.SetValue("MSProjectTaskID", MspTask.Guid);
                    MaterialSet.SetValue("ResourceID", Resource.Guid);
                    MaterialSet.SetValue("Quantity", nQuantity.ToString());
                    MaterialSet.SetValue("CostEach", dCostEach.ToString());
                    MaterialSet.SetValue("TotalCost", dCost.ToString());
                    MaterialSet.Update();
                }
            }
         }
    }
}
