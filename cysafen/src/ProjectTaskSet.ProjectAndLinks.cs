/*
 * Keeps a task record tied to its project, client, subproject and category, builds task pick lists
 * grouped by subproject, and maintains the predecessor and successor links between tasks. Links
 * live in the "Predecessors" and "Successors" fields as comma-separated GUIDs, and an entry may
 * carry a bracketed suffix such as "[SS+2]" with the link type and lag days. The Set*Id methods
 * turn a tree item or string into a verified id, falling back to a name lookup, and their *Update
 * variants refresh related data and costs only when the id really changed. Linking and unlinking
 * edit both tasks, save each with Update, reload them through GetProjectTaskSet(id, true) and then
 * reschedule dates. The date helpers move times into an 8:00 to 17:00 working day without the noon
 * hour and, by default, off weekends.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices.AccountManagement;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.Threading.Tasks;
using System.Text.Json;


namespace cysafen
{
    public partial class ProjectTaskSet : BaseDataSet
    {

        /// <summary>
        /// Returns false with a message when nothing has been queried, the table is empty, or any
        /// task has no user for its skills; sError is "" only on the true path. Each row is loaded
        /// as its own task set by GUID and asked for users through QueryUsersWithSkillAssignment,
        /// with bFirstSkillOnly passed through.
        /// </summary>
        public bool CheckAllTasksHaveUsersForSkills(bool bFirstSkillOnly, out string sError)
        {
            sError = "";

            // An empty Tables collection means no query has filled this set yet, which is reported
            // separately from a query that found no rows.
            if (Tables == null || Tables.Count == 0)
            {
                sError = "Project tasks have not been queried";
                return false;
            }

            DataTable dt = Tables[sDbTable];
            if (dt == null || dt.Rows.Count == 0)
            {
                sError = "There are no project tasks in the list";
                return false;
            }

            List<string> TaskNames = new List<string>();
            List<string> TaskSkills = new List<string>();

            foreach (System.Data.DataRow dr in dt.Rows)
            {
                string sTaskName = dr["Name"].ToString();
                string sGUID = dr["GUID"].ToString();
                // A row whose GUID does not load a task set is skipped, so it neither fails the
                // check nor shows up in the message.
                ProjectTaskSet TaskSet = GetProjectTaskSet(sGUID);
                if (TaskSet != null)
                {
                    string sSkills = TaskSet.GetSkills();
                    List<string> Ids = TaskSet.QueryUsersWithSkillAssignment(bFirstSkillOnly);
                    if (Ids == null || Ids.Count == 0)
                    {
                        // Collection is keyed on the task name, so two different tasks with the
                        // same name are listed once, with the skills of the first one found.
                        if (TaskNames.IndexOf(sTaskName) == -1)
                        {
                            TaskNames.Add(sTaskName);
                            TaskSkills.Add(sSkills);
                        }
                    }
                }
            }

            // TaskNames and TaskSkills are filled together and share indexes, so entry i of each
            // belongs to the same task; each task adds one "Task: ..., Skills: ..." line below the
            // message.
            if (TaskNames.Count > 0)
            {
                sError = "There are no users for some skills assigned to project tasks. Please enter skills for each user and then try again.\r\n\r\nSee the \"Skills\" property in Users.";
                sError += "\r\n";
                for (int i = 0; i < TaskNames.Count; i++)
                {
                    string sTask = TaskNames[i];
                    string sSkills = TaskSkills[i];
                    sError += "\r\n";
                    sError += "Task: " + sTask + ", Skills: " + sSkills;
                }
                
                return false;
            }
            return true;
        }

        /// <summary>
        /// A null argument leaves ProjectId as it is. Any other type than TreeListItem or string
        /// keeps the current ProjectId as the candidate, which is then verified again. When no id
        /// can be verified, the method returns without changing ProjectId and without reporting it.
        /// </summary>
        public void SetProjectId(Object obj)
        {
            if (obj == null)
            {
                return;
            }

            string sProjGUID = GetValue("ProjectId");

            // A tree item carries the record id in Value, while a string may be either an id or a
            // project name.
            if (obj is TreeListItem)
            {
                sProjGUID = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sProjGUID = (string)obj;
            }

            ProjectSet ProjectSet = new ProjectSet(GlobalVars);
            // An id that does not verify is treated as a name or id for QueryByNameOrId on a
            // second set, and the result must verify in turn before it is stored.
            if (!ProjectSet.VerifyProjectId(sProjGUID))
            {
                ProjectSet ProjectSetName = new ProjectSet(GlobalVars);
                sProjGUID = ProjectSetName.QueryByNameOrId(sProjGUID);
                if (!ProjectSetName.VerifyProjectId(sProjGUID))
                {
                    return;
                }
            }
            SetValue("ProjectId", sProjGUID);
        }

        /// <summary>
        /// The old and new ids are compared ignoring case, so changing only the letter case of the
        /// same id triggers no refresh.
        /// </summary>
        public void SetProjectIdUpdate(Object obj)
        {
            string sOldId = GetValue("ProjectId");
            SetProjectId(obj);
            string sNewId = GetValue("ProjectId");
            // If the id changed, then query the project and update fields as needed
            if (string.Compare(sOldId, sNewId, true) != 0)
            {
                // Loads the project for the new id; its client becomes this task's client and
                // SubsystemID is cleared, so a subproject picked under the former project does not
                // stay attached.
                ProjectSet PrevProjectSet = GetProjectSet(sNewId, false);
                if (PrevProjectSet != null)
                {
                    string sClientId = PrevProjectSet.GetValue("ClientID");
                    SetValue("ClientId", sClientId);
                    SetValue("SubsystemID", "");
                }

                // Costs are recalculated on every change of id, even when the new project could
                // not be loaded.
                UpdateCostValues();
            }
        }

        /// <summary>
        /// Unlike SetProjectId, the "none" entry (sNoItems) and an empty value both clear ClientId
        /// at once, without verification. The sNoItems check here compares case-sensitively.
        /// </summary>
        public void SetClientId(Object obj)
        {
            if (obj == null)
            {
                return;
            }

            string sGUID = GetValue("ClientId");

            if (obj is TreeListItem)
            {
                sGUID = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sGUID = (string)obj;
            }

            if (sGUID == sNoItems)
            {
                sGUID = "";
            }

            if (string.IsNullOrEmpty(sGUID))
            {
                SetValue("ClientId", sGUID);
                return;
            }

            // A value that is not a known client id is tried as a name or id; if that still does
            // not verify, ClientId keeps its previous value.
            ClientSet ClientSet = new ClientSet(GlobalVars);
            if (!ClientSet.VerifyClientId(sGUID))
            {
                ClientSet ClientSetName = new ClientSet(GlobalVars);
                sGUID = ClientSetName.QueryByNameOrId(sGUID);
                if (!ClientSetName.VerifyClientId(sGUID))
                {
                    return;
                }
            }
            SetValue("ClientId", sGUID);
        }

        /// <summary>
        /// The comparison ignores case; on a change the client for the new id is loaded and costs
        /// are recalculated.
        /// </summary>
        public void SetClientIdUpdate(Object obj)
        {
            string sOldId = GetValue("ClientId");
            SetClientId(obj);
            string sNewId = GetValue("ClientId");
            // If the id changed, then query the client and update fields as needed
            if (string.Compare(sOldId, sNewId, true) != 0)
            {
                GetClientSet(sNewId, false);

                UpdateCostValues();
            }
        }

        /// <summary>
        /// Subproject names are only unique within a project, so a value that is not a verified id
        /// is looked up by name and then by extended name inside the task's current project. With
        /// no project set, or when neither lookup yields a verifiable id, SubsystemID keeps its
        /// previous value.
        /// </summary>
        public void SetSubprojectId(Object obj)
        {
            if (obj == null)
            {
                return;
            }

            string sGUID = GetValue("SubsystemID");

            if (obj is TreeListItem)
            {
                sGUID = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sGUID = (string)obj;
            }

            // sNoItems is the text of the "none" pick-list entry; choosing it, or passing an empty
            // value, clears SubsystemID.
            if (sGUID == sNoItems)
            {
                sGUID = "";
            }

            if (string.IsNullOrEmpty(sGUID))
            {
                SetValue("SubsystemID", sGUID);
                return;
            }

            SubprojectSet SubprojectSet = new SubprojectSet(GlobalVars);
            if (!SubprojectSet.VerifySubprojectId(sGUID))
            {
                string sProjectId = GetProjectId();
                if (string.IsNullOrEmpty(sProjectId))
                {
                    return;
                }
                SubprojectSet SubprojectSetName = new SubprojectSet(GlobalVars);
                string sId = SubprojectSetName.QueryByName(sGUID, sProjectId);
                if (string.IsNullOrEmpty(sId))
                {
                    sId = SubprojectSetName.QueryByExtendedName(sGUID, sProjectId);
                }
                // When both name lookups come back empty, sGUID keeps the text that was passed in
                // and the verification below decides whether anything is stored.
                if (!string.IsNullOrEmpty(sId))
                {
                    sGUID = sId;
                }
                if (!SubprojectSetName.VerifySubprojectId(sGUID))
                {
                    return;
                }
            }
            SetValue("SubsystemID", sGUID);
        }

        /// <summary>
        /// The comparison ignores case; on a change the subproject for the new id is loaded and
        /// costs are recalculated.
        /// </summary>
        public void SetSubprojectIdUpdate(Object obj)
        {
            string sOldId = GetValue("SubsystemID");
            SetSubprojectId(obj);
            string sNewId = GetValue("SubsystemID");
            // If the id changed, then query the subsystem and update fields as needed
            if (string.Compare(sOldId, sNewId, true) != 0)
            {
                GetSubprojectSet(sNewId, false);

                UpdateCostValues();
            }
        }

        /// <summary>
        /// Unlike the client and subproject setters, the "none" entry is matched ignoring case and
        /// stores null rather than "". An empty string gets no special case and goes through
        /// verification like any other value.
        /// </summary>
        public void SetCategoryId(Object obj)
        {
            if (obj == null)
            {
                return;
            }

            string sGUID = GetValue("CategoryId");

            if (obj is TreeListItem)
            {
                sGUID = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sGUID = (string)obj;
            }

            if (string.Compare(sGUID, sNoItems, true) == 0)
            {
                SetValue("CategoryId", null);
                return;
            }

            CategorySet CategorySet = new CategorySet(GlobalVars);
            // A value that is not a category id is tried as a name or id; if that still does not
            // verify, CategoryId keeps its previous value.
            if (!CategorySet.VerifyCategoryId(sGUID))
            {
                CategorySet CategorySetName = new CategorySet(GlobalVars);
                sGUID = CategorySetName.QueryByNameOrId(sGUID);
                if (!CategorySetName.VerifyCategoryId(sGUID))
                {
                    return;
                }
            }
            SetValue("CategoryId", sGUID);
        }

        /// <summary>
        /// The comparison ignores case; on a change the category for the new id is loaded and costs
        /// are recalculated.
        /// </summary>
        public void SetCategoryIdUpdate(Object obj)
        {
            string sOldId = GetValue("CategoryId");
            SetCategoryId(obj);
            string sNewId = GetValue("CategoryId");
            // If the id changed, then query the category and update fields as needed
            if (string.Compare(sOldId, sNewId, true) != 0)
            {
                GetCategorySet(sNewId, false);

                UpdateCostValues();
            }
        }

        /// <summary>
        /// Wraps the tree items in the collection type that a TypeConverter returns from
        /// GetStandardValues, so the same task list can back a property drop-down.
        /// </summary>
        public System.ComponentModel.TypeConverter.
            StandardValuesCollection GetTaskListChoices(string sProjectId, string sSubprojectId, 
                string sAssignedToUser, bool bAddNoneOption, bool bShowCompletedTasks)
        {

            return new System.ComponentModel.TypeConverter.StandardValuesCollection(
                GetTaskListChoicesAsTreeListItems(sProjectId, sSubprojectId, sAssignedToUser, bAddNoneOption, bShowCompletedTasks));
        }

        /// <summary>
        /// The optional "none" entry goes first, with a null value and display level 0, so the
        /// setters above can recognise it by its sNoItems text. The rest of the list comes from one
        /// recursive walk that starts at sSubprojectId, or at the project's top level when that is
        /// empty. AddedSubprojectIds is shared by the whole walk, so each subproject is handled at
        /// most once.
        /// </summary>
        public List<TreeListItem> GetTaskListChoicesAsTreeListItems(string sProjectId, string sSubprojectId, 
                string sAssignedToUser, bool bAddNoneOption, bool bShowCompletedTasks)
        {
            List<TreeListItem> Items = new List<TreeListItem>();
            if (bAddNoneOption)
            {
                TreeListItem item = new TreeListItem(sNoItems, null, GetImage(""), 0);
                Items.Insert(0, item);
            }
            int nDisplayLevel = 0;
            ArrayList AddedSubprojectIds = new ArrayList();
            AddTreeListItemsBySubproject(sProjectId, sSubprojectId, ref nDisplayLevel, ref Items, ref AddedSubprojectIds,
                sAssignedToUser, bShowCompletedTasks);

            return Items;
        }

        /// <summary>
        /// Adds one subproject's header and tasks, then recurses into nested subprojects. Items,
        /// the visited list and the level travel by ref through the recursion; nDisplayLevel is
        /// only read. The task query is filtered by the subproject id, or receives an empty
        /// subproject list when the id is empty.
        /// </summary>
        public void AddTreeListItemsBySubproject(string sProjectId, string sSubprojectId, ref int nDisplayLevel, 
            ref List<TreeListItem> Items, ref ArrayList AddedSubprojectIds, string sAssignedToUser = "", bool bShowCompletedTasks = true)
        {
            ProjectTaskSet TaskSet = new ProjectTaskSet(GlobalVars);
            int nNumRows = 0;
            if (!string.IsNullOrEmpty(sSubprojectId))
            {
                nNumRows = TaskSet.QueryByValues(sProjectId, new List<string>() { sSubprojectId });
            }
            else
            {
                nNumRows = TaskSet.QueryByValues(sProjectId, new List<string>());
            }
            // When the query returns no rows, nothing is added and the nested subprojects of this
            // one are not visited from here.
            if (nNumRows == 0)
            {
                return;
            }

            // The visited check, which also covers the empty id, stops a subproject from being
            // listed twice and ends the recursion if the subproject links lead back to one already
            // seen.
            if (AddedSubprojectIds.IndexOf(sSubprojectId) >= 0)
            {
                return;
            }
            AddedSubprojectIds.Add(sSubprojectId);

            TreeListItem SubItem = null;
            SubprojectSet SubprojectSet = GetSubprojectSet(sSubprojectId, false);
            // A header item with an empty value is added only for a real subproject that loads
            // with at least one record; tasks are placed one level below it and recorded as its
            // children.
            if (!string.IsNullOrEmpty(sSubprojectId) && SubprojectSet != null && SubprojectSet.GetNumRecords() > 0)
            {
                TreeListItem item = new TreeListItem(SubprojectSet.GetName(), "", SubprojectSet.GetImage(""), nDisplayLevel);
                Items.Add(item);
                SubItem = item;
            }

            System.Data.DataTable Table = TaskSet.Tables[TaskSet.sDbTable];
            if (Table == null)
            {
                return;
            }
            if (Table.Rows.Count == 0)
            {
                return;
            }

            foreach (System.Data.DataRow Row in Table.Rows)
            {
                string sGUID = Row["GUID"].ToString();
                string sName = Row["Name"].ToString();
                string sSubsystemID = Row["SubsystemID"].ToString();
                // Only tasks whose SubsystemID matches this subproject, ignoring case, are added.
                // With an empty subproject id this picks the tasks that have no subproject.
                // A user given keeps the tasks that user owns or is assigned to, and completed
                // tasks are left out unless they are to be shown.
                if (string.Compare(sSubprojectId, sSubsystemID, true) == 0
                    && (string.IsNullOrEmpty(sAssignedToUser)
                        || string.Compare(Row["OwnerID"].ToString(), sAssignedToUser, true) == 0
                        || Row["UserIDs"].ToString().IndexOf(sAssignedToUser, StringComparison.OrdinalIgnoreCase) >= 0)
                    && (bShowCompletedTasks || !Globals.StringToBool(Row["Completed"])))
                {
                    // Task items always sit at nDisplayLevel + 1, whether or not a subproject
                    // header was added above them.
                    TreeListItem item = new TreeListItem(sName, sGUID, TaskSet.GetImage(""), nDisplayLevel + 1);
                    Items.Add(item);
                    if (SubItem != null)
                    {
                        SubItem.ChildItems.Add(item);
                        item.Parent = SubItem;
                    }
                }
            }


            // Now, process all of the sub items of the corresponding subproject
            int nLevel = nDisplayLevel;
            List<string> SubItemIds = new List<string>();

            // With no subproject set loaded, usually the top-level call with an empty id, every
            // subproject of the project is visited at the same level. Otherwise only the direct
            // sub-items of this subproject are visited, one level deeper. For example, top-level
            // tasks appear at level 1, a subproject header at level 0 with its tasks at 1, and
            // that subproject's children as headers at 1 with their tasks at 2.
            if (SubprojectSet == null)
            {
                SubprojectSet = new SubprojectSet(GlobalVars);
                SubprojectSet.QueryByProject(sProjectId);
                SubItemIds = SubprojectSet.GetRecordIds();
            }
            else
            {
                nLevel = nDisplayLevel + 1;
                SubprojectSet SubSubprojectSet = new SubprojectSet(GlobalVars);
                SubSubprojectSet.QueryById(sSubprojectId);
                SubItemIds = SubSubprojectSet.QuerySubItems(false);
            }

            foreach (string sId in SubItemIds)
            {
                AddTreeListItemsBySubproject(sProjectId, sId, ref nLevel, ref Items, ref AddedSubprojectIds,
                    sAssignedToUser, bShowCompletedTasks);
            }
        }

        /// <summary>
        /// Plain case-sensitive substring search over the raw Successors text, bracketed suffixes
        /// included, rather than a comparison of whole entries.
        /// </summary>
        public bool IsSuccessor(string sSuccessorId)
        {
            return (GetValue("Successors").IndexOf(sSuccessorId) >= 0);
        }

        public bool IsPredecessor(string sPredecessorId)
        {
            return (GetValue("Predecessors").IndexOf(sPredecessorId) >= 0);
        }

        public bool HasPredecessors()
        {
            return (!string.IsNullOrEmpty(GetValue("Predecessors")));
        }

        public bool HasSuccessors()
        {
            return (!string.IsNullOrEmpty(GetValue("Successors")));
        }

        /// <summary>
        /// Looks for "[" followed by the type, so "SS" finds "id2[SS+0]". Entries without brackets
        /// count as the default finish-to-start link, so for "FS" any entry without "[" also
        /// counts. For example, "id1,id2[SS+0]" returns true for both "FS" and "SS". Only the start
        /// of the bracket text is matched, so a one-letter type such as "F" would match both FS and
        /// FF.
        /// </summary>
        public bool HasPredecessors(string sLinkType)
        {
            string sBracketedLinkType = "[" + sLinkType;
            string sIds = GetValue("Predecessors");
            int nIndex = sIds.IndexOf(sBracketedLinkType);
            if (nIndex < 0)
            {
                // There is the possibility that the link type is NOT contained in brackets
                // Potentially, in the case of default "FS" link type
                if (sIds.Length > 0)
                {
                    if (sLinkType == "FS")
                    {
                        ArrayList Ids = Globals.StringToArray(sIds, ',');
                        for (int i = 0; i < Ids.Count; i++)
                        {
                            string sTestId = Ids[i].ToString();
                            if (sTestId.IndexOf("[") < 0)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return (nIndex >= 0);
        }

        /// <summary>
        /// Checks for a direct link in either direction, reading only the Successors field of each
        /// task.
        /// </summary>
        public bool IsLinked(ProjectTaskSet Task)
        {
            if (IsSuccessor(Task.GetValue("GUID")))
            {
                return true;
            }
            if (Task.IsSuccessor(GetValue("GUID")))
            {
                return true;
            }
            return false;
        }

        public bool IsLinked()
        {
            return (HasPredecessors() || HasSuccessors());
        }

        /// <summary>
        /// Picks the icon by which link lists are non-empty: both, predecessors only, successors
        /// only, or neither, which gives the invisible image.
        /// </summary>
        public string GetLinkColumnImageName()
        {
            if (HasPredecessors() && HasSuccessors())
            {
                return Images.LINKED;
            }
            if (HasPredecessors())
            {
                return Images.LINK_PREDECESSOR;
            }
            if (HasSuccessors())
            {
                return Images.LINK_SUCCESSOR;
            }

            return Images.INVISIBLE;
        }

        public Image GetLinkColumnImage()
        {
            return Images.GetImageStatic(GetLinkColumnImageName());
        }

        public Image GetStartTimerColumnImage()
        {
            return Images.GetImageStatic(Images.TIMER_START_ENABLED);
        }

        public Image GetPercentStatusColumnImage()
        {
            int nPercentComplete = GetPercentComplete();
            bool bCompleted = GetCompleted();
            return GetPercentStatusColumnImage(nPercentComplete, bCompleted);
        }

        /// <summary>
        /// Percent complete is the total actual work divided by the total duration of the task
        /// records in the list, rounded half up; records of other types are ignored. For example,
        /// durations 4 and 6 with actual work 3 and 2 give 5 * 100 / 10 + 0.5 = 50.5, which becomes
        /// 50. The result is not capped, so actual work of 12 against a duration of 10 gives 120.
        /// </summary>
        public int CalculatePercentComplete(List<BaseDataSet> Records)
        {
            double dDurationTotal = 0;
            double dActualWorkDaysTotal = 0;
            foreach (BaseDataSet RecordSet in Records)
            {
                ProjectTaskSet TaskSet = RecordSet as ProjectTaskSet;
                if (TaskSet != null)
                {
                    dDurationTotal += TaskSet.GetDuration();
                    dActualWorkDaysTotal += TaskSet.GetActualWork();
                }
            }
            // A zero total for either duration or actual work returns 0, which also avoids
            // dividing by zero.
            if (dDurationTotal <= 0)
            {
                return 0;
            }
            if (dActualWorkDaysTotal <= 0)
            {
                return 0;
            }

            int nPercent = (int)(dActualWorkDaysTotal * 100.0 / dDurationTotal + 0.5);


            return nPercent;
        }

        /// <summary>
        /// Returns bare GUIDs, with any bracketed link type and lag stripped from each entry.
        /// </summary>
        public List<string> GetPredecessorIds()
        {
            string sIds = GetValue("Predecessors");
           return LinkIdsToArrayList(sIds);
        }

        public List<string> GetSuccessorIds()
        {
            string sIds = GetValue("Successors");
           return LinkIdsToArrayList(sIds);
        }

        public string GetPredecessorNames()
        {
            List<string> Ids = GetPredecessorIds();
            return GetTaskNames(Ids);
        }

        public string GetSuccessorNames()
        {
            List<string> Ids = GetSuccessorIds();
            return GetTaskNames(Ids);
        }

        /// <summary>
        /// Each link type is read from the predecessor's own Successors entry for this task. Ids
        /// that do not load a task are left out, whereas GetTaskNames shows them as "[Unknown]".
        /// </summary>
        public string GetPredecessorNamesWithLinkType()
        {
            string sNames = "";
            List<string> Ids = GetPredecessorIds();
            foreach (string sId in Ids)
            {
                ProjectTaskSet TaskSet = GetProjectTaskSet(sId);
                if (TaskSet != null)
                {
                    if (!string.IsNullOrEmpty(sNames))
                    {
                        sNames += ", ";
                    }
                    sNames += GetPredecessorNameWithLinkType(TaskSet, this);
                }
            }

            return sNames;
        }

        public string GetSuccessorNamesWithLinkType()
        {
            string sNames = "";
            List<string> Ids = GetSuccessorIds();
            foreach (string sId in Ids)
            {
                ProjectTaskSet TaskSet = GetProjectTaskSet(sId);
                if (TaskSet != null)
                {
                    if (!string.IsNullOrEmpty(sNames))
                    {
                        sNames += ", ";
                    }
                    sNames += GetSuccessorNameWithLinkType(this, TaskSet);
                }
            }

            return sNames;
        }

        /// <summary>
        /// Formats a link as Name[TYPE±lag], for example "Design[SS-1.500]" for an SS link with a
        /// lag of -1.5, or "Design[FS+0]" when the entry has no suffix. The bool returned by
        /// GetSuccessorLinkType is not used, and the lag is printed with three decimals in the
        /// current culture.
        /// </summary>
        public string GetPredecessorNameWithLinkType(ProjectTaskSet Predecessor, ProjectTaskSet Successor)
        {
            string sName = "";
            string sLinkType = "FS";
            double dLagDays = 0;
            Predecessor.GetSuccessorLinkType(Successor, ref sLinkType, ref dLagDays);
            string sLagDays = (Math.Abs(dLagDays)).ToString("F3");
            // A zero lag is printed as "0" rather than "0.000", and it counts as non-negative, so
            // it gets a "+".
            if (dLagDays == 0)
            {
                sLagDays = "0";
            }
            if (string.IsNullOrEmpty(sLinkType))
            {
                sLinkType = "FS";
            }
            sName = Predecessor.GetName();
            sName = sName + "[" + sLinkType + ((dLagDays >= 0) ? "+" : "-") + sLagDays + "]";
            return sName;
        }

        /// <summary>
        /// Same format as GetPredecessorNameWithLinkType, still read from the predecessor's
        /// Successors entry, but labelled with the successor's name.
        /// </summary>
        public string GetSuccessorNameWithLinkType(ProjectTaskSet Predecessor, ProjectTaskSet Successor)
        {
            string sName = "";
            string sLinkType = "FS";
            double dLagDays = 0;
            Predecessor.GetSuccessorLinkType(Successor, ref sLinkType, ref dLagDays);
            string sLagDays = (Math.Abs(dLagDays)).ToString("F3");
            if (dLagDays == 0)
            {
                sLagDays = "0";
            }
            if (string.IsNullOrEmpty(sLinkType))
            {
                sLinkType = "FS";
            }
            sName = Successor.GetName();
            sName = sName + "[" + sLinkType + ((dLagDays >= 0) ? "+" : "-") + sLagDays + "]";
            return sName;
        }

        /// <summary>
        /// Ids that load no task become "[Unknown]", while tasks with an empty name are left out;
        /// the names are joined with ", ".
        /// </summary>
        public string GetTaskNames(List<string> Ids)
        {
            string sNames = "";
            foreach (string sId in Ids)
            {
                string sName = "[Unknown]";
                ProjectTaskSet TaskSet = GetProjectTaskSet(sId);
                if (TaskSet != null)
                {
                    sName = TaskSet.GetValue("Name");
                }
                if (!string.IsNullOrEmpty(sName))
                {
                    if (!string.IsNullOrEmpty(sNames))
                    {
                        sNames += ", ";
                    }
                    sNames += sName;
                }
            }

            return sNames;
        }

        /// <summary>
        /// Returns the text between "GUID[" and the next "]" in this task's Successors. For
        /// example, with Successors "a,b[SS+2]" and successor b the result is "SS+2". It returns ""
        /// when the task is not a successor or its entry has no brackets, and callers read "" as
        /// FS.
        /// </summary>
        public string GetSuccessorLinkType(ProjectTaskSet Successor)
        {
            string sId = Successor.GetValue("GUID");

            if (!IsSuccessor(sId))
            {
                return "";
            }
            int nLen = sId.Length;

            string sIds = GetValue("Successors");
            int nIndex = sIds.IndexOf(sId + "[");
            if (nIndex >= 0)
            {
                int n2 = sIds.IndexOf("]", nIndex);
                if (n2 > nIndex)
                {
                    // Moves past the GUID and its "[" so that the substring starts at the link
                    // type.
                    nIndex += (nLen + 1);
                    return sIds.Substring(nIndex, n2 - nIndex);
                }
            }
            return "";
        }

        /// <summary>
        /// Both outputs are reset first, so an entry without a suffix gives an empty type and zero
        /// lag.
        /// </summary>
        public bool GetSuccessorLinkType(ProjectTaskSet Successor, ref string sLinkType, ref double dLinkLagDays)
        {
            sLinkType = "";
            dLinkLagDays = 0;
            string sType = GetSuccessorLinkType(Successor);
            return ParseLinkType(sType, ref sLinkType, ref dLinkLagDays);
        }

        /// <summary>
        /// The first two characters are the link type and the rest is read as lag days by
        /// Globals.StringToDouble; for example "FF-1.5" gives FF and the lag parsed from "-1.5".
        /// Text shorter than two characters leaves the outputs untouched. The method returns false
        /// on every path.
        /// </summary>
        public bool ParseLinkType(string sType, ref string sLinkType, ref double dLinkLagDays)
        {
            if (sType.Length >= 2)
            {
                sLinkType = sType.Substring(0, 2);
                sType = sType.Substring(2, sType.Length - 2);
                dLinkLagDays = Globals.StringToDouble(sType);
            }
            return false;
        }

        /// <summary>
        /// Strips every "[...]" span before the list split, so "a[SS+1],b" becomes "a,b"; null or
        /// empty input gives an empty list.
        /// </summary>
        public List<string> LinkIdsToArrayList(string sGuids)
        {
            if (sGuids == null || sGuids.Length == 0)
            {
                return new List<string>();
            }
            int nIndex = sGuids.IndexOf("[");
            while (nIndex >= 0)
            {
                int n2 = sGuids.IndexOf("]", nIndex);
                if (n2 > nIndex)
                {
                    sGuids = sGuids.Remove(nIndex, (n2 - nIndex) + 1);
                }

                nIndex = sGuids.IndexOf("[");
            }
            return Globals.StringToList(sGuids);
        }

        /// <summary>
        /// Builds the rows for a grid of linked tasks. The Delete and Edit image columns are
        /// optional, and the ?. calls further down add their extended properties only when those
        /// columns exist, because the DataTable column indexer returns null for a missing name.
        /// WidthPercent, HideTitle, text-align and onclick are display hints stored on each column
        /// for the grid that shows the table.
        /// </summary>
        public DataTable GetLinksDataTable(bool bPredessesors, bool bDeleteCol, bool bEditCol, bool bAddRow)
        {
            DataTable dt = new DataTable();

            dt.Columns.Add("GUID");
            if (bDeleteCol)
            {
                dt.Columns.Add("Delete", typeof(System.Drawing.Image));
            }
            if (bEditCol)
            {
                dt.Columns.Add("Edit", typeof(System.Drawing.Image));
            }
            dt.Columns.Add("Name");
            dt.Columns.Add("Start");
            dt.Columns.Add("Finish");
            dt.Columns.Add("Link Type");

            // With both optional columns the widths add up to 99 percent, and without them to 91;
            // the GUID column is kept for row lookup but has zero width and a hidden title.
            dt.Columns["GUID"].ExtendedProperties.Add("WidthPercent", 0);
            dt.Columns["Delete"]?.ExtendedProperties.Add("WidthPercent", 4);
            dt.Columns["Edit"]?.ExtendedProperties.Add("WidthPercent", 4);
            dt.Columns["Name"].ExtendedProperties.Add("WidthPercent", 35);
            dt.Columns["Start"].ExtendedProperties.Add("WidthPercent", 21);
            dt.Columns["Finish"].ExtendedProperties.Add("WidthPercent", 21);
            dt.Columns["Link Type"].ExtendedProperties.Add("WidthPercent", 14);

            dt.Columns["GUID"].ExtendedProperties.Add("HideTitle", true);
            dt.Columns["Delete"]?.ExtendedProperties.Add("HideTitle", true);
            dt.Columns["Edit"]?.ExtendedProperties.Add("HideTitle", true);
            dt.Columns["Delete"]?.ExtendedProperties.Add("text-align", "center");
            dt.Columns["Edit"]?.ExtendedProperties.Add("text-align", "center");

            dt.Columns["Delete"]?.ExtendedProperties.Add("onclick", "OnAddDeleteProjectTaskLink");
            dt.Columns["Edit"]?.ExtendedProperties.Add("onclick", "OnEditProjectTaskLink");
            dt.Columns["Name"].ExtendedProperties.Add("onclick", "OnEditProjectTask");
            dt.Columns["Link Type"].ExtendedProperties.Add("onclick", "OnEditProjectTaskLink");

            DataRow dr = null;

            List<string> TaskIds;
            if (bPredessesors)
            {
                TaskIds = GetPredecessorIds();
            }
            else
            {
                TaskIds = GetSuccessorIds();
            }

            foreach (string s in TaskIds)
            {
                ProjectTaskSet LinkedTask = GetProjectTaskSet(s);
                if (LinkedTask != null)
                {
                    string sLinkType;
                    // Every link type is read from the predecessor side. For a predecessor row
                    // that is the linked task's Successors entry for this task, and for a
                    // successor row this task's own entry for the linked task.
                    if (bPredessesors)
                    {
                        sLinkType = LinkedTask.GetSuccessorLinkType(this);
                    }
                    else
                    {
                        sLinkType = GetSuccessorLinkType(LinkedTask);
                    }

                    if (string.IsNullOrEmpty(sLinkType))
                    {
                        sLinkType = "FS";
                    }

                    dr = dt.NewRow();
                    dt.Rows.Add(dr);
                    dr["GUID"] = LinkedTask.GetValue("GUID");
                    if (bDeleteCol)
                    {
                        dr["Delete"] = Images.GetImageStatic(Images.DELETE);
                    }
                    if (bEditCol)
                    {
                        dr["Edit"] = Images.GetImageStatic(Images.EDIT);
                    }
                    dr["Name"] = LinkedTask.GetValue("Name");
                    dr["Start"] = LinkedTask.GetValue("StartDate");
                    dr["Finish"] = LinkedTask.GetValue("FinishDate");
                    dr["Link Type"] = sLinkType;
                }
            }

            // The trailing add row has no GUID; its Delete cell shows the add image and so
            // triggers the same onclick handler as delete, while a 1x1 bitmap fills the Edit image
            // cell.
            if (bAddRow)
            {
                dr = dt.NewRow();
                dt.Rows.Add(dr);
                if (bDeleteCol)
                {
                    dr["Delete"] = Images.GetImageStatic(Images.ADD);
                }
                if (bEditCol)
                {
                    dr["Edit"] = new System.Drawing.Bitmap(1, 1);
                }
                dr["Name"] = "Link another task";
            }

            return dt;
        }


        // Update Successor Task Start Date
        private bool UpdateSuccessorStartDate(DateTime	PredecessorDate, bool bFinishToStart, ref ArrayList UpdatedSucessors)
        {
            // Years before 1970 are treated as unset: nothing changes and the method returns
            // false. Otherwise the predecessor's date is moved forward into working time and given
            // to SetStartDateUpdate, which per its name also moves the finish. The result is true
            // when either the start or the finish changed.
            if (PredecessorDate.Year < 1970)
            {
                return false;
            }

            SkipToNextWorkingHour(ref PredecessorDate);

            DateTime dtOldStart = GetStartDate();
            DateTime dtOldFinish = GetFinishDate();

            // Set new start date and updated finish date
            SetStartDateUpdate(PredecessorDate, ref UpdatedSucessors);

            DateTime dtNewStart = GetStartDate();
            DateTime dtNewFinish = GetFinishDate();
            
            return (dtOldStart != dtNewStart || dtOldFinish != dtNewFinish);
        }

        // Update Successor Task Finish Date
        private bool UpdateSuccessorFinishDate(DateTime PredecessorDate, bool bFinishToFinish)
        {
            // Years before 1970 are treated as unset and leave the task alone. For
            // finish-to-finish the date moves forward to working time; otherwise it moves back.
            if (PredecessorDate.Year < 1970)
            {
                return false;
            }

            if (bFinishToFinish)
            {
                SkipToNextWorkingHour(ref PredecessorDate);
            }
            else
            {
                SkipToPrevWorkingHour(ref PredecessorDate);
            }

            // Get start, finish, and duration of current task
            DateTime dtOldStart = GetStartDate();
            DateTime dtOldFinish = GetFinishDate();
            double dTimeValue = GetDuration();

            // The duration is captured before the finish changes so that, for the non-FF case, the
            // start can be rebuilt from the old length below.
            TimeSpan TimeSpan = GetDurationAsTimeSpan();

            // Set finish date & calculate start date if needed
            SetFinishDateNoUpdate(PredecessorDate);

            // When the due date is set to follow the finish (flag 1), it is moved to the new
            // finish as well.
            if (GetCalcDueDate() == 1)
            {
                SetDueDateNoUpdate(GetFinishDate());
            }
            // Keeps the start from falling after the new finish before any further start
            // adjustment.
            if (GetStartDate() > GetFinishDate())
            {
                SetStartDateNoUpdate(GetFinishDate());
            }

            if (!bFinishToFinish)
            {
                // If finish to start, then also set start date based on stored time span
                DateTime dtNewStart = GetFinishDate() - TimeSpan;
                SetStartDateNoUpdate(dtNewStart);
            }

            DateTime dtNewStart1 = GetStartDate();
            DateTime dtNewFinish = GetFinishDate();
            double dNewDuration = GetDuration();

            // Reports a change only for start or finish; a changed due date alone returns false.
            return (dtOldStart != dtNewStart1 || dtOldFinish != dtNewFinish);
        }

        // Update Predecessor Task Start Date
        private bool UpdatePredecessorStartDate(DateTime SuccessorDate, bool bFinishToStart, ref ArrayList UpdatedPredecessors)
        {
            // Mirror of UpdateSuccessorStartDate for the predecessor side: pre-1970 dates are
            // ignored, and the successor's date is moved back to the previous working time before
            // becoming the start.
            if (SuccessorDate.Year < 1970)
            {
                return false;
            }
            SkipToPrevWorkingHour(ref SuccessorDate);

            DateTime dtOldStart = GetStartDate();
            DateTime dtOldFinish = GetFinishDate();

            // Set new start date and updated finish date
            SetStartDateUpdate(SuccessorDate, ref UpdatedPredecessors);

            DateTime dtNewStart = GetStartDate();
            DateTime dtNewFinish = GetFinishDate();

            return (dtOldStart != dtNewStart || dtOldFinish != dtNewFinish);
        }

        // Update Predecessor Task Finish Date
        private bool UpdatePredecessorFinishDate(DateTime SuccessorDate, bool bFinishToFinish)
        {
            // Pre-1970 dates are ignored. The direction is the reverse of
            // UpdateSuccessorFinishDate: finish-to-finish moves back to working time, other links
            // move forward.
            if (SuccessorDate.Year < 1970)
            {
                return false;
            }

            if (bFinishToFinish)
            {
                SkipToPrevWorkingHour(ref SuccessorDate);
            }
            else
            {
                SkipToNextWorkingHour(ref SuccessorDate);
            }

            // Get start, finish, and duration of current task
            DateTime dtOldStart = GetStartDate();
            DateTime dtOldFinish = GetFinishDate();
            double dTimeValue = GetDuration();

            TimeSpan TimeSpan = GetDurationAsTimeSpan();

            // Set finish date & calculate start date if needed
            SetFinishDateNoUpdate(SuccessorDate);

            if (GetCalcDueDate() == 1)
            {
                SetDueDateNoUpdate(GetFinishDate());
            }
            if (GetStartDate() > GetFinishDate())
            {
                SetStartDateNoUpdate(GetFinishDate());
            }

            // The start is recomputed by CalcStartDate here, rather than by subtracting the stored
            // time span as the successor version does.
            CalcStartDate();

            DateTime dtNewStart1 = GetStartDate();
            DateTime dtNewFinish = GetFinishDate();
            double dNewDuration = GetDuration();

            return (dtOldStart != dtNewStart1 || dtOldFinish != dtNewFinish);
        }


        /// <summary>
        /// Moves a time forward into working hours. Hour 0 moves to 08:00 the same day, and 17:00
        /// or later moves to 08:00 the next day; minutes are kept, and hours 1 to 7 are left as
        /// they are. Weekends are then skipped, Saturday by two days through the Sunday check, and
        /// a time in the noon hour moves to 13. For example, Friday 17:30 becomes Monday 08:30, and
        /// Saturday 12:15 becomes Monday 13:15.
        /// </summary>
        private void SkipToNextWorkingHour(ref DateTime TaskTime, bool bSkipWeekend = true)
        {
            // skip midnight
            if (TaskTime.Hour == 0)
            {
                while (TaskTime.Hour != 8)
                {
                    TaskTime = TaskTime.AddHours(1);
                }
            }
            else
                // skip anything between 5 pm and midnight
                if (TaskTime.Hour >= 17)
                {
                    while (TaskTime.Hour != 8)
                    {
                        TaskTime = TaskTime.AddHours(1);
                    }
                }


            if (bSkipWeekend)
            {
                // Saturday and Sunday are checked in that order, so a Saturday is pushed once onto
                // Sunday and once more onto Monday.
                if (TaskTime.DayOfWeek == DayOfWeek.Saturday)
                {
                    TaskTime = TaskTime.AddDays(1);
                }
                // if it's Sunday, then add 24 hours
                if (TaskTime.DayOfWeek == DayOfWeek.Sunday)
                {
                    TaskTime = TaskTime.AddDays(1);
                }
            }

            // skip the noon hour
            if (TaskTime.Hour == 12)
            {
                TaskTime = TaskTime.AddHours(1);
            }
        }

        /// <summary>
        /// Moves a time back into working hours. Any hour up to and including 8 goes back to 17:xx
        /// of the previous day, while later evening hours are left as they are. Sunday then steps
        /// back to Friday through Saturday, and a time in the 13 o'clock hour moves to 12. For
        /// example, Monday 07:00 becomes Friday 17:00.
        /// </summary>
        private void SkipToPrevWorkingHour(ref DateTime TaskTime, bool bSkipWeekend = true)
        {
            // skip anything between midnight and 8 am
            if (TaskTime.Hour <= 8)
            {
                while (TaskTime.Hour != 17)
                {
                    TaskTime = TaskTime.AddHours(-1);
                }
            }

            if (bSkipWeekend)
            {
                if (TaskTime.DayOfWeek == DayOfWeek.Sunday)
                {
                    TaskTime = TaskTime.AddDays(-1);
                }
                if (TaskTime.DayOfWeek == DayOfWeek.Saturday)
                {
                    TaskTime = TaskTime.AddDays(-1);
                }
            }

            // skip the noon hour
            if (TaskTime.Hour == 13)
            {
                TaskTime = TaskTime.AddHours(-1);
            }
        }

        /// <summary>
        /// The successor ids are captured before any unlinking, so the former successors can still
        /// be rescheduled afterwards with UpdateSuccessorDates. This happens even when bSuccessors
        /// is false.
        /// </summary>
        public void ClearAllLinks(bool bPredecessors, bool bSuccessors)
        {
            List<string> Successors = GetSuccessorIds();

            if (bPredecessors)
            {
                UnlinkAllPredecessors();
            }

            if (bSuccessors)
            {
                UnlinkAllSuccessors();
            }

            ArrayList UpdatedOutLinks = new ArrayList();
            UpdateSuccessorDates(Successors, true, ref UpdatedOutLinks);
        }

        /// <summary>
        /// Records the link on both tasks and saves both, then invalidates the project's critical
        /// path and reloads both records into the local list. After that the dates are propagated:
        /// forward to successors when this task's start is not calculated (flag 0), otherwise back
        /// through its predecessors. No duplicate check is made here; LinkTasks does that before
        /// calling.
        /// </summary>
        public void LinkToSuccessor(ProjectTaskSet SuccessorTask)
        {
            AddSuccessor(SuccessorTask.GetGUID());
            SuccessorTask.AddPredecessor(GetGUID());

            SuccessorTask.Update();
            Update();

            GlobalVars.InvalidateCriticalPath(GetValue("ProjectID"));

            // Want to update all records after a change to dependencies
            GetProjectTaskSet(GetGUID(), true);
            GetProjectTaskSet(SuccessorTask.GetGUID(), true);

            if (GetCalcStartDate() == 0)
            {
                UpdateSuccessorDates();
                return;
            }
            UpdatePredecessorDates();
        }

        /// <summary>
        /// Appends a bare id with no bracket, which readers treat as an FS link with zero lag;
        /// duplicates are not checked.
        /// </summary>
        public void AddPredecessor(string sPredecessorId)
        {
            string sIds = GetValue("Predecessors");
            sIds = AddId(sIds, sPredecessorId);
            SetValue("Predecessors", sIds);
        }

        public void AddSuccessor(string sSuccessorId)
        {
            string sIds = GetValue("Successors");
            sIds = AddId(sIds, sSuccessorId);
            SetValue("Successors", sIds);
        }

        public void RemovePredecessor(string sPredecessorId)
        {
            string sIds = GetValue("Predecessors");
            sIds = RemoveId(sIds, sPredecessorId);
            SetValue("Predecessors", sIds);
        }

        public void RemoveSuccessor(string sSuccessorId)
        {
            string sIds = GetValue("Successors");
            sIds = RemoveId(sIds, sSuccessorId);
            SetValue("Successors", sIds);
        }

        /// <summary>
        /// Takes out an entry and tidies the commas. A bracketed entry "id[...]" is cut up to its
        /// "]", so "a,b[SS+1],c" minus b becomes "a,,c", then "a,c". Only the first bracketed match
        /// is removed.
        /// </summary>
        public string RemoveId(string sIds, string sRemoveId)
        {
            int nIndex = sIds.IndexOf(sRemoveId + "[");
            if (nIndex >= 0)
            {
                int n2 = sIds.IndexOf("]", nIndex);
                if (n2 > nIndex)
                {
                    sIds = sIds.Remove(nIndex, (n2 - nIndex) + 1);
                    sIds = Globals.DeleteLeadingAndTrailingCommas(sIds);
                    sIds = sIds.Replace(",,", ",");
                    return sIds;
                }
            }

            // Without brackets the three replacements cover an id followed by a comma, an id at
            // the end and an id standing alone; for example "a,b,c" minus b becomes "a,c".
            sIds = sIds.Replace(sRemoveId + ",", "");
            sIds = sIds.Replace("," + sRemoveId, "");
            sIds = sIds.Replace(sRemoveId, "");

            sIds = Globals.DeleteLeadingAndTrailingCommas(sIds);
            sIds = sIds.Replace(",,", ",");
            return sIds;
        }

        /// <summary>
        /// Joins with a comma only when the list already has entries, so "" plus "x" gives "x" and
        /// "a" plus "x" gives "a,x".
        /// </summary>
        public string AddId(string sIds, string sAddId)
        {
            if (!string.IsNullOrEmpty(sIds))
            {
                sIds += ",";
            }
            sIds += sAddId;
            return sIds;
        }

        /// <summary>
        /// Removes the link from both ends. This task drops the predecessor and is saved, then the
        /// predecessor drops this task from its Successors, is saved and is reloaded into the local
        /// list. Finally the project's start and finish are queried and updated.
        /// </summary>
        public void UnlinkPredecessor(string sPredecessorId)
        {
            RemovePredecessor(sPredecessorId);
            Update();

            // Remove this as a successor from the previous item
            string sGuid = GetValue("GUID");
            ProjectTaskSet PrevProjectTaskSet = GetProjectTaskSet(sPredecessorId);
            if (PrevProjectTaskSet != null)
            {
                PrevProjectTaskSet.RemoveSuccessor(sGuid);
                PrevProjectTaskSet.Update();
                GetProjectTaskSet(PrevProjectTaskSet.GetGUID(), true); // refresh local list as well
            }

            QueryUpdateProjectStartFinish();
        }

        /// <summary>
        /// Mirror of UnlinkPredecessor for the successor side; it also invalidates the project's
        /// critical path right after this task is saved.
        /// </summary>
        public void UnlinkSuccessor(string sSuccessorId)
        {
            RemoveSuccessor(sSuccessorId);
            Update();

            GlobalVars.InvalidateCriticalPath(GetValue("ProjectID"));

            // Remove this as a predecessor from the next item
            string sGuid = GetValue("GUID");
            ProjectTaskSet NextProjectTaskSet = GetProjectTaskSet(sSuccessorId);
            if (NextProjectTaskSet != null)
            {
                NextProjectTaskSet.RemovePredecessor(sGuid);
                NextProjectTaskSet.Update();
                GetProjectTaskSet(NextProjectTaskSet.GetGUID(), true); // refresh local list as well
            }

            QueryUpdateProjectStartFinish();
        }

        public void UnlinkAllPredecessors()
        {
            // The ids are read into a list first because each UnlinkPredecessor call rewrites the
            // Predecessors field. The field is then emptied and saved once more.
            List<string> Predecessors = GetPredecessorIds();
            foreach (string sPredecessorId in Predecessors)
            {
                UnlinkPredecessor(sPredecessorId);
            }

            SetValue("Predecessors", "");
            Update();
        }

        public void UnlinkAllSuccessors()
        {
            // The ids are read into a list first because each UnlinkSuccessor call rewrites the
            // Successors field. The field is then emptied and saved once more.
            List<string> Successors = GetSuccessorIds();
            foreach (string sSuccessorId in Successors)
            {
                UnlinkSuccessor(sSuccessorId);
            }

            SetValue("Successors", "");
            Update();
        }

        /// <summary>
        /// Does nothing for a null task, an empty GUID, a task linked to itself (ids compared
        /// ignoring case), or a predecessor that already lists the successor.
        /// </summary>
        public static void LinkTasks(ProjectTaskSet PredecessorProjectTaskSet, ProjectTaskSet SuccessorProjectTaskSet)
        {
            if (PredecessorProjectTaskSet == null || SuccessorProjectTaskSet == null)
            {
                return;
            }

            string sPredecessorId = PredecessorProjectTaskSet.GetGUID();
            string sSuccessorId = SuccessorProjectTaskSet.GetGUID();

            if (string.IsNullOrEmpty(sPredecessorId) || string.IsNullOrEmpty(sSuccessorId))
            {
                return;
            }
            if (string.Compare(sPredecessorId, sSuccessorId, true) == 0)
            {
                return;
            }
            if (PredecessorProjectTaskSet.IsSuccessor(sSuccessorId))
            {
                return;
            }

            PredecessorProjectTaskSet.LinkToSuccessor(SuccessorProjectTaskSet);
        }

        /// <summary>
        /// Calls UnlinkPredecessor on both tasks with the other's id, so the link is removed
        /// whichever of the two was the predecessor.
        /// </summary>
        public static void UnlinkTasks(ProjectTaskSet ProjectTaskSet1, ProjectTaskSet ProjectTaskSet2)
        {
            if (ProjectTaskSet1 == null || ProjectTaskSet2 == null)
            {
                return;
            }

            string sId1 = ProjectTaskSet1.GetGUID();
            string sId2 = ProjectTaskSet2.GetGUID();

            if (string.IsNullOrEmpty(sId1) || string.IsNullOrEmpty(sId2))
            {
                return;
            }
            if (string.Compare(sId1, sId2, true) == 0)
            {
                return;
            }

            ProjectTaskSet1.UnlinkPredecessor(sId2);
            ProjectTaskSet2.UnlinkPredecessor(sId1);
        }


        /// <summary>
        /// Chains consecutive records, so a list A, B, C gets the links A to B and B to C; pairs
        /// where either record is not a task set are skipped.
        /// </summary>
        public static void LinkAllTasks(List<BaseDataSet> Records)
        {
            if (Records == null || Records.Count == 0)
            {
                return;
            }

            for (int i = 0; i < Records.Count - 1; i++)
            {
                BaseDataSet LocalRecord = Records[i];
                BaseDataSet NextRecord = Records[i + 1];
                ProjectTaskSet LocalProjectTaskSet = LocalRecord as ProjectTaskSet;
                if (LocalProjectTaskSet != null)
                {
                    ProjectTaskSet NextProjectTaskSet = NextRecord as ProjectTaskSet;
                    if (NextProjectTaskSet != null)
                    {
                        LinkTasks(LocalProjectTaskSet, NextProjectTaskSet);
                        // Both tasks are reloaded after linking and written back into the list, so
                        // the next pass links from the saved copy of the task that was just a
                        // successor.
                        LocalProjectTaskSet = new ProjectTaskSet(LocalProjectTaskSet.GlobalVars).GetProjectTaskSet(LocalProjectTaskSet.GetGUID(), true);
                        NextProjectTaskSet = new ProjectTaskSet(LocalProjectTaskSet.GlobalVars).GetProjectTaskSet(NextProjectTaskSet.GetGUID(), true);
                        Records[i] = LocalProjectTaskSet;
                        Records[i + 1] = NextProjectTaskSet;
                    }
                }
            }
        }
    }
}
