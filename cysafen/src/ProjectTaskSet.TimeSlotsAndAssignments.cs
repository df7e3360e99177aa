/*
 * Finds when a user is free for a project task, picks a user and start date for it, pushes a
 * single user's overlapping tasks later, keeps the task's user, group and percentage assignment
 * fields consistent, and recalculates task costs. Scheduling runs from
 * MoveToNextAvailableUserTimeSlot through QueryAndCheckEarliestAvailableTimeSlots into
 * QueryNextAvailableTimeSlotsForUserTask. That method builds on the sorted busy ranges from
 * QueryUnavailableTimeSlotsForUserTask. Assignment changes pass through SetAssignmentByIds, which
 * rewrites OwnerID, UserIDs, GroupIDs and Usernames and then reconciles AssignPerc. Cost
 * recalculation either writes one loaded task row or collects task GUIDs by SQL and hands them to
 * UpdateCostValuesByIds.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Data;

namespace cysafen
{
public partial class ProjectTaskSet : BaseDataSet
{

    /// <summary>
    /// This function finds the next available time slot for the task by finding the first gap in the schedule long enough to accommodate it.
    /// Takes into account predecessors and successors
    /// </summary>
    /// <param name="sProjectTaskId"></param>
    public void QueryNextAvailableTimeSlotsForUserTask(string sProjectTaskId, string sUserId, List<string> IgnoreUnavailableDatesById, string sExclusiveProjectId, System.DateTime MustStartAfter, out List<DateRange> AvailableTimes)
    {
        // The search window starts at now, or at MustStartAfter when that is later. The out list
        // is first set to one range covering a year from that point, so every early return still
        // leaves exactly one range. Later it is rebuilt from the gaps between the user's busy
        // ranges, so the caller always receives at least one range.
        DateTime StartAt = DateTime.Now;
        if (MustStartAfter > DateTime.Now)
            StartAt = MustStartAfter;
        AvailableTimes = new List<DateRange>();
        AvailableTimes.Add(new DateRange(StartAt, StartAt.AddYears(1)));
        
        ProjectTaskSet SelectedTask = GetProjectTaskSet(sProjectTaskId, true);
        if (SelectedTask == null || !SelectedTask.HasRecord())
            return;
        
        String sName = SelectedTask.GetName();
        String sSelectedProject = SelectedTask.GetProjectName();
        DateTime externalStartDate = SelectedTask.GetStartDate();
        DateTime externalFinishDate = SelectedTask.GetFinishDate();
        // The task's length is its calendar span from start to finish, not its work duration. A
        // task with zero or negative span returns with only the default one-year range.
        TimeSpan externalTimespan = externalFinishDate - externalStartDate;
        double dDurationDays = externalTimespan.TotalDays;
        if (dDurationDays <= 0)
            return;


        List<DateRange> UnavailableTimes;
        // The busy ranges arrive sorted by start date, and the walk below relies on that order.
        // When the user has no busy ranges, the default range from StartAt stands.
        QueryUnavailableTimeSlotsForUserTask(sProjectTaskId, sUserId, IgnoreUnavailableDatesById, sExclusiveProjectId, out UnavailableTimes);
        if (UnavailableTimes == null || UnavailableTimes.Count == 0)
            return;

        // The default range is dropped here, so only gaps found below, or the fallback after the
        // loop, are returned.
        AvailableTimes = new List<DateRange>();
        DateTime ProposedStartDate = DateTime.Now;
        if (MustStartAfter > DateTime.Now)
            ProposedStartDate = MustStartAfter;
        DateTime ProposedFinishDate = ProposedStartDate.AddDays(dDurationDays);

        // A window of the task's length slides along the busy ranges. Example with a 2 day task
        // starting Jan 1 and busy ranges Jan 2–5 and Jan 10–12. The window Jan 1–3 meets Jan 2–5,
        // so nothing is added and the window moves to max(Jan 5, Jan 3) = Jan 5–7. That window
        // does not meet Jan 10–12, so Jan 5 to max(Jan 7, Jan 10) = Jan 10 is added.
        for (int t = 0; t < UnavailableTimes.Count; t++)
        {
            DateTime OccupiedStartDate = UnavailableTimes[t].StartDate;
            DateTime OccupiedEndDate = UnavailableTimes[t].EndDate;
            
            if (! Globals.DatesIntersect(ProposedStartDate, ProposedFinishDate, OccupiedStartDate, OccupiedEndDate))
            {
                // The added range runs from the proposed start to whichever is later, the proposed
                // finish or the next busy start, so it covers the whole free gap. It is always at
                // least the task's length.
                AvailableTimes.Add(new DateRange(ProposedStartDate, Globals.MaxDate(ProposedFinishDate, OccupiedStartDate)));
            }
            
            // The window advances after every busy range, whether or not a gap was recorded. It
            // moves past the busy range's end, or past its own finish if that is later.
            ProposedStartDate = Globals.MaxDate(OccupiedEndDate, ProposedFinishDate);
            ProposedFinishDate = ProposedStartDate.AddDays(dDurationDays);
        }

        // Time after the last busy range is only offered when no gap was found at all. In that
        // case the result is a one-year range starting at the end of the last busy range in sort
        // order.
        if (AvailableTimes.Count == 0)
        {
            ProposedStartDate = UnavailableTimes[UnavailableTimes.Count - 1].EndDate;
            AvailableTimes.Add(new DateRange(ProposedStartDate, ProposedStartDate.AddYears(1)));
        }

    }

    /// <summary>
    /// This function collects the time slots in which the user is busy with other tasks, sorted by start date
    /// </summary>
    /// <param name="sProjectTaskId"></param>
    public void QueryUnavailableTimeSlotsForUserTask(string sProjectTaskId, string sUserId, List<string> IgnoreUnavailableDatesById, string sExclusiveProjectId, out List<DateRange> UnavailableTimes)
    {
        // Collects the date ranges in which the user is already booked on other project tasks,
        // sorted by start date. The list stays empty when the task or user cannot be loaded, the
        // task has no positive calendar duration, or no intersecting tasks are found.
        UnavailableTimes = new List<DateRange>();

        ProjectTaskSet SelectedTask = GetProjectTaskSet(sProjectTaskId, true);
        if (SelectedTask == null || !SelectedTask.HasRecord())
            return;
        UserSet SelectedUser = GetUserSet(sUserId, false);
        if (SelectedUser == null || !SelectedUser.HasRecord())
            return;

        String sName = SelectedTask.GetName();
        String sSelectedProject = SelectedTask.GetProjectName();
        double externalDurationDays = SelectedTask.GetCalendarDurationDays();
        if (externalDurationDays <= 0)
            return;

        ProjectTaskSet ProjectTasks = new ProjectTaskSet(GlobalVars);
        // Only tasks for this user that intersect a window from 30 days ago to one year ahead are
        // considered. When sExclusiveProjectId is non-empty, it is passed on to narrow the query.
        if (ProjectTasks.QueryIntersectingStartFinish(sUserId, sExclusiveProjectId, "", DateTime.Now.Date.AddDays(-30), DateTime.Now.Date.AddYears(1), false, false, "ProjectTasks.[Order], ProjectTasks.StartDate, ProjectTasks.Name", true) == 0)
            return;
        DataTable ProjectTasksTable = ProjectTasks.Tables[ProjectTasks.sDbTable];
        if (ProjectTasksTable == null || ProjectTasksTable.Rows.Count == 0)
            return;
        foreach (DataRow TaskRow in ProjectTasksTable.Rows)
        {
            String OtherId = TaskRow["GUID"].ToString();
            String sOtherName = TaskRow["Name"].ToString();

            // The task being scheduled is compared case-insensitively so it never blocks itself.
            // Ids in IgnoreUnavailableDatesById are matched exactly.
            if (String.Compare(sProjectTaskId, OtherId, true) == 0)
                continue; // skip this project
            if (IgnoreUnavailableDatesById != null && IgnoreUnavailableDatesById.IndexOf(OtherId) >= 0)
                continue; // skip this project
            

            ProjectTaskSet ProjectTask = GetProjectTaskSet(OtherId, true);
            if (ProjectTask == null || !ProjectTask.HasRecord())
                continue;
            String sOtherProject = ProjectTask.GetProjectName();

            // ok, this is a conflict, so tell the simulation code when this user is busy between startdate and enddate
            double dDurationDays = ProjectTask.GetDuration();
            DateTime OccupiedStartDate = ProjectTask.GetStartDate();
            DateTime OccupiedEndDate = ProjectTask.GetFinishDate();
            // Start dates before 1970 serve as the marker for unset dates throughout this class.
            // Tasks ending before today's date are also skipped, so only current and future
            // bookings count.
            if (OccupiedStartDate.Year < 1970)
                continue;
            if (OccupiedEndDate < DateTime.Now.Date)
                continue; // skip tasks that are already finished or did not have a nicely calculates start and finish date
            // tell the simulation code that this user is busy from the task startdate to its finish date
            UnavailableTimes.Add(new DateRange(OccupiedStartDate, OccupiedEndDate));
        }

        // This is an insertion sort into a second list. Each range goes before the first existing
        // entry that starts later than it, otherwise at the end. Ranges with equal start dates
        // keep the order in which the query returned them.
        List<DateRange> UnavailableTimes2 = new List<DateRange>();
        for (int t = 0; t < UnavailableTimes.Count; t++)
        {
            DateRange TimeSlot = UnavailableTimes[t];

            // sort when making the list, just insert by startdate
            int InsertAtIndex = -1;
            for (int i = 0; i < UnavailableTimes2.Count; i++)
            {
                DateRange OtherTimeSlot = UnavailableTimes2[i];
                if (TimeSlot.StartDate < OtherTimeSlot.StartDate)
                {
                    // The index loop runs upward, so the first matching index is kept. The
                    // comparison only guards against later, larger indexes replacing it.
                    if (i < InsertAtIndex || InsertAtIndex < 0)
                        InsertAtIndex = i;
                }
            }
            if (InsertAtIndex >= 0)
                UnavailableTimes2.Insert(InsertAtIndex, TimeSlot);
            else
                UnavailableTimes2.Add(TimeSlot);
        }
        UnavailableTimes = UnavailableTimes2;
    }

    /// <summary>
    /// Returns the GUIDs of active users holding the task's skills, without duplicates and in the
    /// order found. Empty skill names are skipped. With bFirstSkillOnly, only the first non-empty
    /// skill is searched, even when it has no users.
    /// </summary>
    public List<string> QueryUsersWithSkillAssignment(bool bFirstSkillOnly)
    {
        List<String> Skills = GetSkillsAsList();
        if (Skills == null || Skills.Count == 0)
            return new List<string>();

        List<string> UsersWithSkillAssignmentIds = new List<string>();

        foreach (String sSelSkill in Skills)
        {
            if (String.IsNullOrEmpty(sSelSkill))
                continue;

            UserSet Users = new UserSet(GlobalVars);
            // A skill with no users either ends the search, when only the first skill counts, or
            // moves on to the next skill.
            if (Users.QueryBySkill(sSelSkill) == 0 || Users.Tables == null || Users.Tables.Count == 0 || Users.Tables[0] == null || Users.Tables[0].Rows.Count == 0)
            {
                if (bFirstSkillOnly == true)
                    break; // only the first skill is considered
                else
                    continue; // go on to the next selected skill
            }
            DataTable UsersTable = Users.Tables[Users.sDbTable];
            foreach (DataRow UserRow in UsersTable.Rows)
            {
                String sUserName = UserRow["User"].ToString();
                String sUserid = UserRow["GUID"].ToString();
                // A user is added only when it has a non-empty GUID, its Active column converts to
                // true, and it is not already listed from an earlier skill.
                if (! String.IsNullOrEmpty(sUserid) && Globals.StringToBool(UserRow["Active"]) == true)
                {
                    if (UsersWithSkillAssignmentIds.IndexOf(sUserid) == -1)
                        UsersWithSkillAssignmentIds.Add(sUserid);
                }
            }

            if (bFirstSkillOnly == true)
                break;
        }
        
        return UsersWithSkillAssignmentIds;
    }

    /// <summary>
    /// bFindUsersBySkill: if true the assignments for this task is ignored and users with skill to do this task will be found automatically
    /// </summary>
    /// <param name="bFindUsersBySkill"></param>
    /// <param name="sResults"></param>
    /// <returns></returns>
    public bool MoveToNextAvailableUserTimeSlot(List<string> IgnoreUnavailableDatesById, string sExclusiveProjectId, bool bFindUsersBySkill, out DateTime NewStartDate, out string sResults, out string sError)
    {
        // Moves this loaded task to the earliest free slot of its assigned user, or of the
        // quickest skilled user, and saves it. Returns true only when the start date actually
        // changed. Every other outcome returns false with a message in sError, or with sError left
        // empty when the skill search found no user.
        NewStartDate = new DateTime();
        sResults = "";
        sError = "";

        String sId = GetGUID();
        String sName = GetName();
        DateTime OldStartDate = GetStartDate();

        if (String.IsNullOrEmpty(sId))
        {
            sError = "This task has no ID";
            return false;
        }
        if (! HasRecord())
        {
            sError = "This task has no database record";
            return false;
        }

        List<DateRange> AvailableTimes = new List<DateRange>();
        // On success the range list is never empty, because both branches of the check return true
        // only with at least one range. That makes index 0 below valid.
        if (QueryAndCheckEarliestAvailableTimeSlots(IgnoreUnavailableDatesById, sExclusiveProjectId, bFindUsersBySkill, out AvailableTimes, out sError) == false)
            return false;

        NewStartDate = AvailableTimes[0].StartDate;
        // The free slot's start is passed through GetLatestPredecessorStartDate before it is
        // written. The saved date can therefore differ from the slot found for the user.
        NewStartDate = GetLatestPredecessorStartDate(NewStartDate); // move to existing predecessor date to cover complex conditions
        SetStartDateUpdate(NewStartDate);
        Update();

        // When the date did not change, the save above has still been issued. The false return
        // only reports that nothing moved, and the message says whether predecessors pinned the
        // date.
        if (OldStartDate == NewStartDate)
        {
            if (HasPredecessors())
            {
                sError = sName + " was moved to a predecessor date (" + GetPredecessorNames() + ", " + NewStartDate.ToString() + ")";
                return false;
            }
            else
            {
                sError = sName + " is already at the next available time slot";
                return false;
            }
        }

        // Sleep(0) gives up the rest of the current thread's time slice before the result text is
        // built.
        System.Threading.Thread.Sleep(0);

        sResults = sName + " was moved\r\n" + 
            "    From: " + OldStartDate.ToString() + "\r\n" +
            "    To: " + NewStartDate.ToString();

        return true;
    }

    // based on predecessors or assignments
    public bool QueryAndCheckEarliestAvailableTimeSlots(List<string> IgnoreUnavailableDatesById, string sExclusiveProjectId, bool bFindUsersBySkill, out List<DateRange> AvailableTimes, out string sError)
    {
        // Fills AvailableTimes with free ranges, either for the one assigned user or for the
        // skilled user who is free soonest. In the skill case that user is also written as the
        // task's only assignment and saved. Returns false with a message when no user or slot can
        // be found.
        sError = "";
        AvailableTimes = new List<DateRange>();

        String sId = GetGUID();
        String sName = GetName();

        // A default DateTime is earlier than now, so without usable predecessor dates the search
        // in QueryNextAvailableTimeSlotsForUserTask starts from the current time.
        DateTime MustStartAfter = new DateTime(); // start search from earliest possible date
        if (HasPredecessors())
        {
            DateTime BestCaseStartDate = DateTime.Now;
            DateTime WorstCaseStartDate = DateTime.Now;
            DateTime BestCaseFinishDate = DateTime.Now;
            DateTime WorstCaseFinishDate = DateTime.Now;
            double dCalendarDurationDays = 0;
            // Only the worst-case predecessor start is used, and only when it is a real date after
            // 1970. It becomes the lower bound of the search.
            GetAllPredecessorDates(this, ref BestCaseStartDate, ref WorstCaseStartDate, ref BestCaseFinishDate, ref WorstCaseFinishDate, ref dCalendarDurationDays);
            if (WorstCaseStartDate.Year > 1970) // worst case based on predecessors only, so we don't move the task earlier
            {
                MustStartAfter = WorstCaseStartDate;
            }
        }

        if (bFindUsersBySkill) // use skills
        {
            // Only users with the first non-empty skill are candidates.
            List<String> SkillUserIds = this.QueryUsersWithSkillAssignment(true);
            if (SkillUserIds == null || SkillUserIds.Count == 0)
            {
                sError = sName + " has no users with skill: " + GetSkills();
                return false;
            }

            DateTime EarliestAvailableTime = new DateTime();
            List<DateRange> EarliestAvailableTimes = new List<DateRange>();
            String sNewAssignUserId = ""; // which user is now assigned to the skill required?
            foreach (String sSkillUserId in SkillUserIds)
            {
                // Each candidate's first free range is compared. A strict "earlier than" keeps the
                // first candidate in list order when two users are free at the same moment.
                UserSet SkillUser = GetUserSet(sSkillUserId, false);
                if (SkillUser != null)
                {
                    String sSkillUser = SkillUser.GetName();

                    List<DateRange> AvailableTimesForThisUser = new List<DateRange>();

                    this.QueryNextAvailableTimeSlotsForUserTask(sId, sSkillUserId, IgnoreUnavailableDatesById, sExclusiveProjectId, MustStartAfter, out AvailableTimesForThisUser);
                    if (AvailableTimesForThisUser == null || AvailableTimesForThisUser.Count == 0)
                        continue;

                    DateTime AvailableTimeForThisUser = AvailableTimesForThisUser[0].StartDate;
                    // EarliestAvailableTime starts as a default DateTime, so its year below 1970
                    // lets the first candidate with any range be taken.
                    if (EarliestAvailableTime.Year < 1970 || AvailableTimeForThisUser < EarliestAvailableTime)
                    {
                        EarliestAvailableTime = AvailableTimeForThisUser;
                        EarliestAvailableTimes = AvailableTimesForThisUser;
                        sNewAssignUserId = sSkillUserId;
                    }
                }
            }
            if (! String.IsNullOrEmpty(sNewAssignUserId) && EarliestAvailableTime.Year > 1970) // did we set a user that this will work for?
            {
                // Assigning by id replaces all existing user and group assignments with this
                // single user before the task is saved.
                this.SetAssignmentByIds(sNewAssignUserId);
                this.Update();

                AvailableTimes = EarliestAvailableTimes;
                return true;
            }

        }
        else // use assignments
        {
            List<String> AssignedUserIds;
            this.GetAllAssignedUserIds(out AssignedUserIds);
            // This branch requires exactly one entry from GetAllAssignedUserIds, which counts user
            // ids and group ids together. Zero entries, or two or more, return false with the same
            // message.
            if (AssignedUserIds == null || AssignedUserIds.Count != 1) // only implemented for one, needs a route like the bool above for multiple
            {
                sError = sName + " has no assigned users, so no time slot can be determined";
                return false;
            }
            String sFirstAssignedId = AssignedUserIds[0];
            if (String.IsNullOrEmpty(sFirstAssignedId))
            {
                sError = sName + " has no assigned users, so no time slot can be determined";
                return false;
            }

            this.QueryNextAvailableTimeSlotsForUserTask(sId, sFirstAssignedId, IgnoreUnavailableDatesById, sExclusiveProjectId, MustStartAfter, out AvailableTimes);
            if (AvailableTimes == null || AvailableTimes.Count == 0)
            {
                sError = sName + " has no available time slots to move to";
                return false;
            }
            return true;
        }

        // This is reached only from the skill branch when no candidate produced a range. The list
        // is then still the empty one created at the start, so the result is false with sError
        // empty.
        if (AvailableTimes != null && AvailableTimes.Count > 0)
            return true;
        return false;
    }

    /// <summary>
    /// A convenience wrapper that ignores no task ids. It returns the move description on success,
    /// the error text on failure, or an empty string when a failure carried no message.
    /// </summary>
    public string MoveToNextAvailableUserTimeSlot(bool bFindUsersBySkill, string sExclusiveProjectId)
    {
        DateTime NewStartDate;
        string sResults;
        string sError;
        List<String> IgnoreUnavailableDatesById = new List<string>();
        bool res = this.MoveToNextAvailableUserTimeSlot(IgnoreUnavailableDatesById, sExclusiveProjectId, bFindUsersBySkill, out NewStartDate, out sResults, out sError);

        String sResultsForCallerStorage = sResults;
        if (! res && !String.IsNullOrEmpty(sError))
            sResultsForCallerStorage = sError;

        return sResultsForCallerStorage;
    }

    /// <summary>
    /// For every task in this set's loaded table that has valid dates and exactly one assigned id,
    /// pushes that user's other overlapping tasks to start no earlier than this task's finish.
    /// Moves are saved immediately, appended to ProjectTaskMoveDetails and counted in
    /// nProjectTasksMoved. IgnoreProjectTaskIds and MovedByProjectTaskIds must not be null. The
    /// method returns false only when the table is empty.
    /// </summary>
    public bool MoveIntersectingTasksByUser(List<String> IgnoreProjectTaskIds, List<string> MovedByProjectTaskIds, bool bPropagate, ref int nProjectTasksMoved, List<String> ProjectTaskMoveDetails, out string sResults, out string sError)
    {
        sResults = "";
        sError = "";

        DataTable ProjectTasksTable = Tables[sDbTable];
        if (ProjectTasksTable == null || ProjectTasksTable.Rows.Count == 0)
        {
            sError = "There are no tasks";
            return false;
        }
        foreach (DataRow TaskRow in ProjectTasksTable.Rows)
        {
            String sName = TaskRow["Name"].ToString();
            String sId = TaskRow["GUID"].ToString();

            ProjectTaskSet Task = GetProjectTaskSet(sId, false);
            if (Task == null)
                continue;
            String sProject = Task.GetProjectName();
            DateTime startDate = Task.GetStartDate();
            DateTime finishDate = Task.GetFinishDate();
            if (startDate.Year < 1970 || finishDate.Year < 1970)
                continue;
            
            List<String> AssignedTo;
            Task.GetAllAssignedUserIds(out AssignedTo);
            if (AssignedTo == null || AssignedTo.Count != 1) // only supported for one assigned user at this time
                continue;
            String sAssignedTo = AssignedTo[0];
            if (String.IsNullOrEmpty(sAssignedTo))
                continue;
            // ok, this task has only one user assigned to it, so look for tasks that intersect in time and move them as well

            ProjectTaskSet ProjectTasks = new ProjectTaskSet(GlobalVars);
            // Finds tasks of the same user, across all projects, whose dates intersect this task's
            // start to finish.
            if (ProjectTasks.QueryIntersectingStartFinish(sAssignedTo, "", "", startDate, finishDate, false, false, "ProjectTasks.[Order], ProjectTasks.StartDate, ProjectTasks.Name", true) == 0)
                continue;
            foreach (DataRow IntersectingProjectTaskRow in ProjectTasks.Tables[ProjectTasks.sDbTable].Rows)
            {
                String sOtherName = IntersectingProjectTaskRow["Name"].ToString();
                String sOtherId = IntersectingProjectTaskRow["GUID"].ToString();

                if (sId == sOtherId) // skip over the task that has the assignment that is now calling this function
                    continue;
                if (IgnoreProjectTaskIds.IndexOf(sOtherId) >= 0) // we intentionally do not want to move that project
                    continue;

                ProjectTaskSet Project = GetProjectTaskSet(sOtherId, true);
                if (Project == null)
                    continue;
                String sOtherProject = Project.GetProjectName();
                DateTime OtherStartDate = Project.GetStartDate();
                DateTime OtherFinishDate = Project.GetFinishDate();
                if (OtherStartDate.Year < 1970 || OtherFinishDate.Year < 1970)
                    continue;
                // Pairs are keyed as "movingTaskId~movedTaskId". A pair already in the list is
                // never moved again, which limits how often the propagating recursion below can
                // revisit the same overlap.
                if (MovedByProjectTaskIds.IndexOf(sId + "~" + sOtherId) >= 0) // we have been seen that intentionally moving this already
                    continue;


                // Tasks starting at exactly the same moment are left in place. Otherwise two
                // identical tasks would keep pushing each other.
                if (OtherStartDate == startDate)
                    continue; // do not move a task that has the same dates as the selected one

                // ok, we finally found an intersecting task in time that is the same user, so just move it to the end date of the selected task so as not to intersect now"
                DateTime newStartDate = Globals.MaxDate(OtherStartDate, finishDate);
                // Example: this task runs Jan 1–5 and the other starts Jan 3, so the other moves
                // to Jan 5. If the other already starts after Jan 5, the max keeps its own date.
                // The SetStartDateUpdate call and the save still happen, and the move is still
                // recorded and counted.
                Project.SetStartDateUpdate(newStartDate);
                Project.Update();
                if (MovedByProjectTaskIds.IndexOf(sId + "~" + sOtherId) < 0)
                    MovedByProjectTaskIds.Add(sId + "~" + sOtherId);

                ProjectTaskMoveDetails.Add(sOtherProject + "/" + sOtherName + " was moved to " + newStartDate.ToString() + " because it intersected with " + sProject + "/" + sName + " " + startDate.ToString());
                nProjectTasksMoved++;

                // With bPropagate, the moved task runs the same check for its own overlaps,
                // sharing the ignore list, pair list, counter and details. The recursive call
                // overwrites sResults and sError.
                if (bPropagate)
                    Project.MoveIntersectingTasksByUser(IgnoreProjectTaskIds, MovedByProjectTaskIds, bPropagate, ref nProjectTasksMoved, ProjectTaskMoveDetails, out sResults, out sError);

            }
        }

        return true;
    }

    /// <summary>
    /// Returns a join fragment that makes the Projects columns available. GetInactiveWhereString
    /// refers to those columns, so the two fragments must be used together.
    /// </summary>
    private string GetInactiveJoinsString()
    {
        string sJoins = "";
        sJoins += " LEFT JOIN Projects ON ProjectTasks.ProjectID = Projects.GUID";
        return sJoins;
    }

    /// <summary>
    /// Keeps rows whose project's Active flag is non-zero. It depends on the Projects join from
    /// GetInactiveJoinsString.
    /// </summary>
    private string GetInactiveWhereString()
    {
        string sWhere = "";
        sWhere += "Projects.Active <> 0 ";
        return sWhere;
    }

    /// <summary>
    /// A stored color of "0" counts as no color. The task then takes its project's color, or
    /// returns empty when the project cannot be loaded.
    /// </summary>
    public override string GetObjectColorAsString()
    {
        string sColor = GetValue("Color");
        if (sColor == "0")
            sColor = "";
        if (String.IsNullOrEmpty(sColor))
        {
            string sProjectId = GetValue("ProjectID");
            ProjectSet Project = GetProjectSet(sProjectId, false);
            if (Project != null)
                return Project.GetObjectColorAsString();
        }
        return sColor;
    }

    /// <summary>
    /// Detaches every time log in Tasks from this project task by blanking its ProjectTaskID. The
    /// id is passed through EscapeSqlValue before it is placed in the SQL text. Null or empty ids
    /// do nothing.
    /// </summary>
    public void RemoveProjectTaskFromTimeLogs(string sProjectTaskId)
    {
        if (sProjectTaskId == null || sProjectTaskId.Length == 0)
            return;

        string queryString = "UPDATE Tasks SET Tasks.ProjectTaskID = '' WHERE Tasks.ProjectTaskID = '" + EscapeSqlValue(sProjectTaskId) + "'";

        BaseDataSet Sess = new BaseDataSet(GlobalVars);
        Sess.ExecuteSql(queryString);
    }

    /// <summary>
    /// Returns the comma-separated UserIDs, with OwnerID used instead when UserIDs is empty,
    /// followed by all GroupIDs. Groups are not expanded and duplicates are not removed.
    /// </summary>
    public void GetAllAssignedUserIds(out List<String> AssignedIds)
    {
        AssignedIds = new List<string>();

        string sAssignedUsers = GetValue("UserIDs");
        string sAssignedGroups = GetValue("GroupIDs");
        string sOwnerId = GetValue("OwnerID");
        if (sAssignedUsers.Length == 0)
            sAssignedUsers = sOwnerId;

        List<String> PureUserIdList = Globals.StringToList(sAssignedUsers, ',');
        List<String> GroupIdList = Globals.StringToList(sAssignedGroups, ',');
        
        AssignedIds.AddRange(PureUserIdList);
        AssignedIds.AddRange(GroupIdList);
    }

    /// <summary>
    /// Assigned groups are expanded through GetClanUsers into individual user ids before being
    /// returned.
    /// </summary>
    public void GetAssignedUsersAsActualUsers(out List<String> UserIds) // dereferences any groups to their members and remove duplicates
    {
        UserIds = new List<string>();
        
        List<String> AssignedIds = new List<String>(); // just the ids assigned: groups and users
        GetAllAssignedUserIds(out AssignedIds);

        // simplify groups to just users with a list with no dupplicates
        GetGlobalUserSet(false).GetClanUsers(AssignedIds, UserIds, false, false); // not active users, just people who should get email
    }

    /// <summary>
    /// Reloads the task from the database by the row's GUID, then counts on that fresh copy. A GUID
    /// that is not found gives 0.
    /// </summary>
    public int CountAssignedUsers(DataRow TaskRow, bool bActualUsersOnly) // count groups as more than one user as well, can be used to divide people personal value among many
    {
        if (TaskRow == null)
            return 0;
        String sName = TaskRow["Name"].ToString();
        String sId = TaskRow["GUID"].ToString();
        String sProjectId = TaskRow["ProjectID"].ToString();

        ProjectTaskSet Task = new ProjectTaskSet(GlobalVars);
        if (Task.QueryById(sId) <= 0)
            return 0;

        return CountAssignedUsers(Task, bActualUsersOnly);
    }

    /// <summary>
    /// With bActualUsersOnly, each assigned id adds CountUsersInClan's count, so a group adds its
    /// members. When the task has no assignments, the project's object assignments are used
    /// instead. When those are also empty, all active users are counted. Otherwise the raw number
    /// of assigned ids is returned. A result of 0 is raised to 1, so the minimum result is 1.
    /// </summary>
    public int CountAssignedUsers(ProjectTaskSet LoadedTask, bool bActualUsersOnly) // count groups as more than one user as well, can be used to divide people personal value among many
    {
        if (LoadedTask == null)
            return 0;

        string sProjectId = LoadedTask.GetValue("ProjectID");

        List<String> AssignedIds = new List<string>();
        LoadedTask.GetAllAssignedUserIds(out AssignedIds);
        int count = 0;

        if (bActualUsersOnly)
        {
            int NumSimUsers = AssignedIds.Count;
            if (NumSimUsers == 0)
            {
                OrgObjectSet OrgObjects = new OrgObjectSet(GlobalVars);
                OrgObjects.QueryObjectAssignments(sProjectId, out AssignedIds); // never assign a task to one specific user, but assign the associated people instead (project assignment window)
            }


            // ok, get everyone who is alive and well
            UserSet Users = GetGlobalUserSet(false);

            NumSimUsers = AssignedIds.Count;
            if (NumSimUsers > 0)
            {
                for (int s = 0; s < NumSimUsers; s++)
                {
                    String sUserId = AssignedIds[s];

                    count += Users.CountUsersInClan(sUserId);
                }
            }
            else
                count = Users.GetNumActiveUsers();
        }
        else
            count = AssignedIds.Count;

        if (count == 0)
            count = 1;

        return count;
    }

    /// <summary>
    /// True when the AssignPerc column holds any text, meaning percentages have been set for this
    /// task.
    /// </summary>
    static public bool HasAssignedPercs(DataRow TaskRow)
    {
        return TaskRow["AssignPerc"].ToString().Length > 0;
    }
    
    /// <summary>
    /// Parses AssignPerc, a comma list of "userId:percent" entries, into parallel lists. For
    /// example, "u1:60,u2:40" gives [u1, u2] and [60, 40]. Entries without a colon, or whose user
    /// id has no user name, are skipped, so both lists can be shorter than the stored text.
    /// </summary>
    public void GetAssignPercUserIds(out List<String> UserIds, out ArrayList Percs)
    {
        UserIds = new List<String>();
        Percs = new ArrayList();
        FillRecordsets();

        ArrayList Assigns = Globals.StringToArray(GetValue("AssignPerc"), ',');
        int Size = Assigns.Count;
        for (int a = 0; a < Size; a++)
        {
            string sAssign = (string) Assigns[a];
            int pos = sAssign.IndexOf(":");
            if (pos >= 0)
            {
                string sUserId = sAssign.Substring(0, pos);
                string sPerc = sAssign.Substring(pos + 1, sAssign.Length - pos - 1);
                string sUserName = UserSet.FindUserNameByGuid(sUserId);
                if (sUserName != null && sUserName.Length > 0)
                {
                    double dPerc = Globals.StringToDouble(sPerc);

                    UserIds.Add(sUserId);
                    Percs.Add(dPerc);
                }
            }
        }
    }

    /// <summary>
    /// Writes AssignPerc back in the "userId:percent" format read by GetAssignPercUserIds. Percs
    /// must hold boxed doubles and have at least as many items as UserIds. The value is only set on
    /// the record, not saved.
    /// </summary>
    public void SetAssignPercUsers(List<String> UserIds, ArrayList Percs)
    {
        string sValue = "";
        int Size = UserIds.Count;
        for (int a = 0; a < Size; a++)
        {
            string sUserId = UserIds[a];
            double dPerc = (double) Percs[a];
            string sPerc = dPerc.ToString();

            if (sValue.Length > 0)
                sValue += ",";
            sValue += sUserId;
            sValue += ":";
            sValue += sPerc;
        }
        SetValue("AssignPerc", sValue);
    }

    /// <summary>
    /// Accepts either a string of user names or a TaskUserAssignProperty. Other object types are
    /// ignored. Every "CSV_VALUE:" marker is removed from string input before use.
    /// </summary>
    public override void SetAssignmentByUsernames(object obj)
    {
        // ok, this is the temp hack until the entire ClientSDK has been ported to this code.  to support CSV values, we need this lame branch
        if (obj is String)
        {
            obj = ((String)obj).Replace("CSV_VALUE:", "");
        }

        var dataTypev = obj as String;
        if (dataTypev != null)
        {
            String vv = dataTypev;
            vv = vv.Trim();

            // vv is typed as String, so this call resolves to the String overload rather than back
            // into this object overload.
            SetAssignmentByUsernames(vv);
            Update();
            // The order matters here. The assignment is saved first, then start and finish are
            // recalculated and costs rebuilt for the new users. The task is saved again before
            // successors or predecessors are adjusted to its new dates.
            CalcStartDate();
            CalcFinishDate();
            UpdateCostValues();
            Update();
            UpdateSuccessorsOrPredecessors();
        }
        else
        {
            var dataType2 = obj as TaskUserAssignProperty;
            if (dataType2 != null)
            {
                String v = ((TaskUserAssignProperty) obj).GetValue();
                if (v != null)
                    v = v.Trim();
                SetAssignmentByUsernames(v);
                Update();
                CalcStartDate();
                CalcFinishDate();
                UpdateCostValues();
                Update();
                UpdateSuccessorsOrPredecessors();
            }
        }
    }

    /// <summary>
    /// Resolves user names to ids through UserSet.GetUserIds, joins the non-empty ids trimmed and
    /// comma-separated, and applies them with SetAssignmentByIds. An empty result clears all
    /// assignments.
    /// </summary>
    public override void SetAssignmentByUsernames(String sUsernames)
    {
        
        UserSet Users = new UserSet(GlobalVars);
        List<String> AssignedUserIds = Users.GetUserIds(sUsernames);

        String sAssignedUserIds = "";
        foreach (String sUserId in AssignedUserIds)
        {
            if (String.IsNullOrEmpty(sUserId))
                continue;
            if (!String.IsNullOrEmpty(sAssignedUserIds))
                sAssignedUserIds += ",";
            sAssignedUserIds += sUserId.Trim();
        }

        SetAssignmentByIds(sAssignedUserIds);
        return;
    }

    /// <summary>
    /// Replaces all assignment fields from a comma list of ids, which may mix users and groups. An
    /// empty list clears OwnerID, UserIDs, GroupIDs, Usernames and AssignPerc. The fields are only
    /// set, not saved.
    /// </summary>
    public void SetAssignmentByIds(String sUserIds)
    {
        FillRecordsets();

        SetValue("OwnerID", "");
        SetValue("UserIDs", "");
        SetValue("GroupIDs", "");
        SetValue("Usernames", "");

        if (String.IsNullOrEmpty(sUserIds))
        {
            SetValue("AssignPerc", "");
            return;
        }

        UserSet Users = GetGlobalUserSet(false);
        
        ArrayList AssignedUserList = new ArrayList();
        ArrayList AssignedGroupList = new ArrayList();

        // The ids are split but not trimmed. Each id is checked with IsGroup. Group ids collect in
        // AssignedUserList, which is written to GroupIDs below. Individual ids collect in
        // AssignedGroupList, which is written to UserIDs and OwnerID. Repeated ids are kept once.
        string[] Names = sUserIds.Split(new Char [] {','});
        int Size = Names.Length;
        for (int u = 0; u < Size; u++)
        {
            string name = Names[u];

            bool bIsGroup = Users.IsGroup(name);
            if (bIsGroup)
            {
                if (Globals.StringInArray(AssignedUserList, name) < 0) // critical!!!! do a list replace instead
                    AssignedUserList.Add(name);
            }
            else
            {
                if (Globals.StringInArray(AssignedGroupList, name) < 0)
                    AssignedGroupList.Add(name);
            }

        }

        // A group whose parent is also assigned is dropped, because the parent already covers it.
        // The loop runs backwards so RemoveAt does not shift entries still to be visited.
        Size = AssignedUserList.Count;
        for (int a = Size-1; a >= 0; a--)
        {
            string sUserId = (String) AssignedUserList[a];
            string sParentId = Users.GetParentId(sUserId);
            if (sParentId != null && sParentId.Length > 0)
            {
                if (Users.IsUserInGroups(sParentId, AssignedUserList))
                    AssignedUserList.RemoveAt(a);
            }
        }
        // Individual users who belong to an assigned group are dropped, for the same reason.
        Size = AssignedGroupList.Count;
        for (int a = Size-1; a >= 0; a--)
        {
            string sUserId = (String) AssignedGroupList[a];
            if (Users.IsUserInGroups(sUserId, AssignedUserList))
                AssignedGroupList.RemoveAt(a);
        }


        // If any remaining group is a top-level parent, the whole assignment is rejected and every
        // assignment field is left empty.
        Size = AssignedUserList.Count;
        for (int a = 0; a < Size; a++)
        {
            string sUserId = (String) AssignedUserList[a];
            if (Users.IsTopLevelParent(sUserId))
            {
                // not allowed to add a parent group as a resource!
                SetValue("OwnerID", "");
                SetValue("UserIDs", "");
                SetValue("GroupIDs", "");
                SetValue("Usernames", "");
                SetValue("AssignPerc", "");
                return;
            }
        }

        string sNames = "";
        // The owner is the first remaining individual user, or empty when only groups are
        // assigned. Usernames lists the group names first, then the user names.
        string sUserId2 = (AssignedGroupList.Count > 0) ? (String) AssignedGroupList[0] : ""; // there can be only one owner, is this used anywhere?
        string sUserIdList = Globals.ArrayToString(AssignedGroupList, ",");
        string sGroupIds = Globals.ArrayToString(AssignedUserList, ",");

        Users.AddToUserNames(AssignedUserList, ref sNames);
        Users.AddToUserNames(AssignedGroupList, ref sNames);
        SetValue("OwnerID", sUserId2);
        SetValue("UserIDs", sUserIdList);
        SetValue("GroupIDs", sGroupIds);
        SetValue("Usernames", sNames);

        // AssignPerc is reconciled last, against the new UserIDs and GroupIDs. Stale entries are
        // removed first, and then missing users are added.
        RemoveUnassignedUsersFromAssignPerc();
        AddAllAssignedUsersToAssignPerc();
    }

    /// <summary>
    /// Returns a comma list of active assigned ids, with each active group replaced by its members
    /// from GetClanUsers. A user who is in two assigned groups, or who is also assigned directly,
    /// appears more than once.
    /// </summary>
    public string RenderCompleteListOfAssignedUserIds()
    {
        string sUserIds = "";
        List<String> AssignedIds = new List<string>();
        GetAllAssignedUserIds(out AssignedIds);

        int Size = AssignedIds.Count;
        if (Size == 0)
            return "";

        UserSet Users = GetGlobalUserSet(false);

        for (int s = 0; s < Size; s++)
        {
            String sId = AssignedIds[s];
            if (Users.IsActive(sId))
            {
                if (Users.IsGroup(sId))
                {
                    List<String> GroupMembers = new List<String>();
                    Users.GetClanUsers(sId, GroupMembers, false, false);

                    for (int g = 0; g < GroupMembers.Count; g++)
                    {
                        if (sUserIds.Length > 0)
                            sUserIds += ",";
                        sUserIds += GroupMembers[g];
                    }
                }
                else
                {
                    if (sUserIds.Length > 0)
                        sUserIds += ",";
                    sUserIds += sId;
                }
            }
        }
        return sUserIds;
    }

    /// <summary>
    /// Removes percentage entries for ids that are no longer assigned and gives their share to the
    /// last remaining entry, so the total stays the same. For example, u1:50, u2:30, u3:20 with u3
    /// unassigned becomes u1:50, u2:50. The loop runs backwards so removals keep the remaining
    /// indexes valid.
    /// </summary>
    public void RemoveUnassignedUsersFromAssignPerc()
    {
        List<String> AssignedUserIds = new List<string>();
        List<String> AssignedUserIds2 = new List<string>();
        ArrayList Percs2 = new ArrayList();
        GetAllAssignedUserIds(out AssignedUserIds);
        GetAssignPercUserIds(out AssignedUserIds2, out Percs2);

        bool bAtLeastOneMoved = false;
        double dOrgPerc = 0;
        int Size = AssignedUserIds2.Count;
        for (int d = Size-1; d >= 0; d--) 
        {
            string sUserId = AssignedUserIds2[d];
            if (AssignedUserIds.IndexOf(sUserId) < 0)
            {
                double dPerc = (double) Percs2[d];
                dOrgPerc += dPerc;
                AssignedUserIds2.RemoveAt(d);
                Percs2.RemoveAt(d);
                bAtLeastOneMoved = true; // don't bother writing unless something as changed
            }
        }
        if (bAtLeastOneMoved)
        {
            Size = Percs2.Count;
            if (Size > 0)
                Percs2[Size-1] = (double) Percs2[Size-1] + dOrgPerc; // last assign gets to keep residue
            SetAssignPercUsers(AssignedUserIds2, Percs2);
        }
        // Size is the number of entries left after removal, or the parsed entry count when nothing
        // was removed. When it is 0, AssignPerc is cleared.
        if (Size == 0) // If it's still 0 due, now, for example, to removing the last assigned user - let's not leave it in that state we may incorrectly treat it as assigned manually.
        {
            SetValue("AssignPerc", "");
        }

    }

    /// <summary>
    /// Runs only when AssignPerc is already in use. If any assigned id has no entry, every existing
    /// percentage is discarded and all assigned ids get an equal share. For example, 3 ids get
    /// 33.333 each, because the share is formatted to 3 decimals and trailing zeros are trimmed, so
    /// the total can fall slightly below 100.
    /// </summary>
    public void AddAllAssignedUsersToAssignPerc()
    {
        if (String.IsNullOrEmpty(GetValue("AssignPerc")))
            return;
        List<String> AssignedUserIds = new List<string>();
        List<String> AssignedUserIds2 = new List<string>();
        ArrayList Percs2 = new ArrayList();
        GetAllAssignedUserIds(out AssignedUserIds);
        GetAssignPercUserIds(out AssignedUserIds2, out Percs2);

        // Percentages without any assigned ids are meaningless, so they are cleared.
        if (AssignedUserIds.Count == 0)
        {
            SetValue("AssignPerc", "");
            return;
        }

        List<String> AllUserIds;
        AllUserIds = AssignedUserIds.Except(AssignedUserIds2).ToList(); // find difference between two lists, from http://stackoverflow.com/questions/5873288/fastest-way-to-check-if-two-lists-are-equal-or-not
        if (AllUserIds != null && AllUserIds.Count > 0)
        {
            double dPercentage = Globals.StringToDouble(Globals.TrimTrailingZeros((100.0 / (double) AssignedUserIds.Count).ToString("F3")));
            ArrayList Percs = new ArrayList();
            for (int u = 0; u < AssignedUserIds.Count; u++)
            {
                Percs.Add(dPercentage);
            }
            SetAssignPercUsers(AssignedUserIds, Percs);
        }
    }


    /// <summary>
    /// Recalculates costs on the first row of the loaded "ProjectTasks" table. The row is changed
    /// in memory only, so a later Update() is needed to store the values.
    /// </summary>
    public void UpdateCostValues()
    {
        DataTable TasksTable = Tables["ProjectTasks"];
        if (TasksTable == null)
            return;
        if (TasksTable.Rows.Count == 0)
            return;
        DataRow TaskRow = TasksTable.Rows[0];

        UpdateCostValues(TaskRow);
    }

    /// <summary>
    /// Salary cost is hours × salary rate × pay-type multiplier, and client cost is hours × client
    /// rate. Actual costs are the totals of the linked time logs. Remaining costs are planned minus
    /// actual, clamped at zero, and material costs are then added to the client figures. Example:
    /// Duration 7200 s = 2 h, salary rate 30, PayType "2" gives 90. Client rate 50 gives 100.
    /// Logged actuals of 40 and 120 leave 50 and 0 remaining. Material 10 with 4 used makes client
    /// cost 110, client actual 124 and client remaining 6.
    /// </summary>
    private void UpdateCostValues(DataRow TaskRow)
    {
        double dClientRate=0;
        double dSalaryRate=0;
        String sCurrencyId="";
        String sCurrencyCode="";
        String sCurrencySym="";
        GetBillingRates(TaskRow, ref dClientRate, ref dSalaryRate, ref sCurrencyId, ref sCurrencyCode, ref sCurrencySym);

        // The client cost is kept at zero when the task is not billable, so that non-billable tasks do not show a client cost.
        if (TaskRow["Billable"].ToString() == "0") // sometimes there are tasks whose members are all non-billable by design and sometimes there are tasks for which members are non-billable, in error. Essentially this handles the filtering of the team list in the second case. Alternative is just to remove the client rate.
            dClientRate = 0;

        // bugfix, should be the same as the modern PayType selector
        // NormalRate,OverTimeRate,NoPayRate
        string sPayType = TaskRow["PayType"].ToString();
        // PayType "2" multiplies the salary cost by 1.5 and "3" by 2.0. Any other value keeps 1.0.
        // The client cost never uses the multiplier.
        double dPayTypeMultiplier = 1.0;
        if (sPayType == "2") // over time
            dPayTypeMultiplier = 1.5;
        if (sPayType == "3") // 100% rate
            dPayTypeMultiplier = 2.0;

        // Duration is stored in seconds and converted to hours. A negative stored value counts as
        // 0 hours.
        double dDurationInHours = Math.Max((long) Globals.StringToLong(TaskRow["Duration"]), 0) / (60.0 * 60.0); // avoid 0 hours rows, possible due to rounding
         /*
          * use Duration instead of ActualNonMaterialWork and RemainNonMaterialWork.
          * the latter were always set to 0, so would force the cost to 0. */
        GetActualWork();


        double dMaterialCost = GetValueAsDouble("MaterialCost");
        double dRemainMaterialCost = GetValueAsDouble("ActualMaterialCost"); // Get History of the task, for adding up as appropriate.

        // Remaining material cost is planned minus used. Unlike the labour remainders, it is not
        // clamped, so it can be negative.
        double dRemainMaterialCost2 = dMaterialCost - dRemainMaterialCost;

        double dCostSalaryActual = QueryTotalCostSalary();
        double dCostClientActual = QueryTotalCostClient();


        double dCostSalary = dDurationInHours * dSalaryRate * dPayTypeMultiplier;
        double dCostClient = dDurationInHours * dClientRate;
        
        double dCostSalaryRemain = dCostSalary - dCostSalaryActual;
        double dCostClientRemain = dCostClient - dCostClientActual;

        dCostSalaryRemain = Math.Max(dCostSalaryRemain, 0); // avoid negative values from entering the data
        dCostClientRemain = Math.Max(dCostClientRemain, 0);

        dCostClient += dMaterialCost;
        dCostClientActual += dRemainMaterialCost; // Get History of the task, for adding up as appropriate
        dCostClientRemain += dRemainMaterialCost2;

        // The "n" format writes the values in the current culture's number style with two decimals
        // and group separators. These columns therefore hold formatted text rather than raw
        // numbers.
        TaskRow["CostSalary"] = dCostSalary.ToString("n");
        TaskRow["CostClient"] = dCostClient.ToString("n");
        TaskRow["CostSalaryActual"] = dCostSalaryActual.ToString("n"); // total salary used so far
        TaskRow["CostClientActual"] = dCostClientActual.ToString("n"); // total clientcost used so far
        TaskRow["CostSalaryRemain"] = dCostSalaryRemain.ToString("n");
        TaskRow["CostClientRemain"] = dCostClientRemain.ToString("n");
        TaskRow["RemainMaterialCost"] = dRemainMaterialCost2.ToString("n");
        TaskRow["ClientRate"] = dClientRate.ToString("n");
        TaskRow["SalaryRate"] = dSalaryRate.ToString("n");
        TaskRow["CurrencyID"] = sCurrencyId;
        TaskRow["CurrencyCode"] = sCurrencyCode;
        TaskRow["CurrencySym"] = sCurrencySym;
    }

    /// <summary>
    /// Sums the CostClient column of the time logs (Tasks) linked to this task's GUID. The other
    /// filters are left as default dates and empty strings.
    /// </summary>
    public double QueryTotalCostClient()
    {
        String sId = GetGUID();

        TaskSet Task = new TaskSet(GlobalVars);
        return Task.QueryTotalByDbColumn("Tasks.CostClient", new DateTime(), new DateTime(), "", "", "", sId, "", "", "");
    }

    /// <summary>
    /// Does the same as QueryTotalCostClient for the CostSalary column.
    /// </summary>
    public double QueryTotalCostSalary()
    {
        String sId = GetGUID();

        TaskSet Task = new TaskSet(GlobalVars);
        return Task.QueryTotalByDbColumn("Tasks.CostSalary", new DateTime(), new DateTime(), "", "", "", sId, "", "", "");
    }

    /// <summary>
    /// Recalculates every task in the given project. An empty project id recalculates every project
    /// task. The affected GUIDs are returned.
    /// </summary>
    public void UpdateCostValuesForProjects(String sProjectId, out ArrayList AffectProjectTaskIds)
    {
        string sSql = "SELECT GUID FROM ProjectTasks WHERE ProjectID = '" + EscapeSqlValue(sProjectId) + "'";
        if (String.IsNullOrEmpty(sProjectId))
            sSql = "SELECT GUID FROM ProjectTasks";
        UpdateCostValuesByQuery(sSql, out AffectProjectTaskIds);
    }

    /// <summary>
    /// The user filter comes from BuildUserCostRecalcQueryString. When that filter is empty, every
    /// project task is recalculated.
    /// </summary>
    public void UpdateCostValuesForUsers(String sUserId, out ArrayList AffectProjectTaskIds)
    {
        string sQuery = BuildUserCostRecalcQueryString(sUserId);
        string sSql = "SELECT GUID FROM ProjectTasks WHERE " + sQuery;
        if (String.IsNullOrEmpty(sQuery))
            sSql = "SELECT GUID FROM ProjectTasks";
        UpdateCostValuesByQuery(sSql, out AffectProjectTaskIds);
    }

    

    /// <summary>
    /// Filters by CategoryID. An empty category id recalculates every project task.
    /// </summary>
    public void UpdateCostValuesForCategories(String sCategoryId, out ArrayList AffectProjectTaskIds)
    {
        string sSql = "SELECT GUID FROM ProjectTasks WHERE CategoryID = '" + EscapeSqlValue(sCategoryId) + "'";
        if (String.IsNullOrEmpty(sCategoryId))
            sSql = "SELECT GUID FROM ProjectTasks";
        UpdateCostValuesByQuery(sSql, out AffectProjectTaskIds);
    }

    /// <summary>
    /// Combines the user, category and project filters with AND. Unlike the single-filter methods,
    /// an empty combination recalculates nothing and returns an empty list.
    /// </summary>
    public void UpdateCostValuesForValues(String sUserId, String sCategoryId, String sRoleId, String sProjectId, out ArrayList AffectProjectTaskIds)
    {
        AffectProjectTaskIds = new ArrayList();

        string sQuery = "";
        if (! String.IsNullOrEmpty(sUserId))
        {
            string sUserCommand = BuildUserCostRecalcQueryString(sUserId);
            if (sQuery.Length > 0)
                sQuery += " AND ";
            sQuery += sUserCommand;
        }
        if (! String.IsNullOrEmpty(sCategoryId))
        {
            if (sQuery.Length > 0)
                sQuery += " AND ";
            sQuery += "CategoryID = '" + EscapeSqlValue(sCategoryId) + "'";
        }
        if (! String.IsNullOrEmpty(sProjectId))
        {
            if (sQuery.Length > 0)
                sQuery += " AND ";
            sQuery += "ProjectID = '" + EscapeSqlValue(sProjectId) + "'";
        }

        if (String.IsNullOrEmpty(sQuery))
            return;
        

        string sSql = "SELECT GUID FROM ProjectTasks WHERE " + sQuery;

        UpdateCostValuesByQuery(sSql, out AffectProjectTaskIds);
    }

    /// <summary>
    /// Runs the GUID query, collects each non-empty GUID once, and passes the list to
    /// UpdateCostValuesByIds. The same list is returned so callers know which tasks were touched. A
    /// query with no rows returns an empty list without recalculating.
    /// </summary>
    public void UpdateCostValuesByQuery(String sSql, out ArrayList AffectProjectTaskIds)
    {
        AffectProjectTaskIds = new System.Collections.ArrayList();

        ProjectTaskSet ProjectTask = new ProjectTaskSet(GlobalVars);
        if (ProjectTask.QuerySql(sSql) == 0)
        {
            return;
        }

        DataTable TasksTable = ProjectTask.Tables[ProjectTask.sDbTable];
        if (TasksTable == null || TasksTable.Rows == null || TasksTable.Rows.Count == 0)
        {
            return;
        }

        foreach (DataRow TaskRow in TasksTable.Rows)
        {
            String sId = TaskRow["GUID"].ToString();
            if (!String.IsNullOrEmpty(sId) && AffectProjectTaskIds.IndexOf(sId) < 0)
                AffectProjectTaskIds.Add(sId);
        }

        UpdateCostValuesByIds(AffectProjectTaskIds);
    }
}
}
