/*
 * Plain data holders for a schedule the model proposed: per-task changes, capacity changes over
 * windows, and per-person load before and after. The types hold no logic; they only carry values
 * between the code that fills them and the code that reads them.
 */
using System;
using System.Collections.Generic;

namespace cysafen
{
    // One task in a schedule the model proposed.
    public class AiScheduleTask
    {
        public string TaskId = "";
        public string TaskName = "";
        public string ProjectId = "";
        public bool IsNew;
        public List<string> AssigneeIds = new List<string>();

        public DateTime? OldStart;
        public DateTime? NewStart;
        public DateTime? NewFinish;
        public DateTime? NewDue;
        public double Hours;

        public DateTime? OldFinish;
        /// <summary>
        /// Unlike AssigneeIds, ReassignTo and the nullable fields here start unset, so any code
        /// reading them must allow for null.
        /// </summary>
        public List<string> ReassignTo;
        public double? NewHours;
        public double? NewRemainingHours;
    }

    /// <summary>
    /// A whole proposed schedule. Its task, capacity-change and warning lists start empty, never
    /// null.
    /// </summary>
    public class AiScheduleDraft
    {
        public List<AiScheduleTask> Tasks = new List<AiScheduleTask>();
        public List<AiCapacityChange> CapacityChanges = new List<AiCapacityChange>();
        public List<string> Warnings = new List<string>();

        public int TotalChanging;
        public DateTime? WindowFrom;
        public DateTime? WindowTo;
    }

    // One person's load in one period, before and after.
    public class AiLoadChange
    {
        public string PersonId = "";
        public string PersonName = "";
        public bool NameHidden;
        public DateTime PeriodStart;
        public double CapacityHours;
        public double LoadBefore;
        public double LoadAfter;
        public double? CapacityBefore;
    }

    // A change in one person's capacity over a window.
    public class AiCapacityChange
    {
        public string PersonId = "";
        public DateTime From;
        public DateTime To;
        public double Factor = 1;
    }
}
