/*
 * Plain data holders for a schedule diagnosis. DiagnosisResult gathers the tasks, the links and a
 * resource-capacity section, and the task, link, week, finding, free-capacity and team types are
 * its parts. AiDiagWeek is the shared shape for one period's allocated, capacity and free hours.
 * Findings, free-capacity entries and the per-person loads in AiResourceFacts all use it. Only
 * AiDiagFinding and DiagnosisResult hold logic, and only as derived read-only properties;
 * everything else is public fields with defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace cysafen
{
    internal class AiDiagTask
    {
        public string Id = "";
        /// <summary>
        /// Unlike the other string fields here, Name has no initializer and stays null until
        /// something sets it.
        /// </summary>
        public string Name;
        public string DisplayName = "";
        public double Hours;
        public double ActualHours;
        public double RemainingHours;
        public bool Critical;
        public double FloatDays;
        public bool NearCritical;
        public DateTime EarlyStart;
        public DateTime? Start, Finish;
        public bool Completed;
        public bool Summary;
        public bool ByPercent;
        public bool Visible;
        public bool AssignedUnresolved;
        // Every person tied to this row, resolved to a display name.
        public List<AiDiagPerson> Assigned = new List<AiDiagPerson>();
        internal string SortName = "";
    }
    /// <summary>
    /// Resolved starts true here, unlike AiDiagEntry, where it starts false.
    /// </summary>
    internal class AiDiagPerson { public string Id = ""; public string DisplayName = ""; public bool IsGroup; public bool Resolved = true; }

    internal class AiDiagLink
    {
        public string PredecessorId = "";
        public string SuccessorId = "";
        /// <summary>
        /// Starts as "FS" until something sets another type.
        /// </summary>
        public string LinkType = "FS";
        public double LagDays;
        public string Raw = "";
        public int EntIndex;
        public bool Driving;
    }

    internal class AiDiagWeek
    {
        public DateTime PeriodStart, PeriodEnd;
        public double Allocated, Capacity, Free;
    }

    internal class AiDiagFinding
    {
        public string TaskId = "";
        public string PersonId = "";
        public string PersonName = "";
        public string PersonKey = "";
        public List<AiDiagWeek> Weeks = new List<AiDiagWeek>();
        public DateTime? Start, Finish;
        public double RemainingHours;
        public bool ByPercent, Critical, NearCritical;
        /// <summary>
        /// Largest overload across the weeks, taken as Allocated minus Capacity: weeks of 45/40 and
        /// 30/40 give max(5, -10) = 5. It is negative when every week is under capacity, and 0 when
        /// there are no weeks.
        /// </summary>
        public double Worst { get { return Weeks.Count == 0 ? 0 : Weeks.Max(w => w.Allocated - w.Capacity); } }
    }

    internal class AiDiagFree
    {
        public string PersonId = "", DisplayName = "", PersonKey = "";
        public double FreeHours;
        public int Weeks;
        public List<AiDiagWeek> ByWeek = new List<AiDiagWeek>();
    }

    internal class AiDiagTeamPerson
    {
        public string Id = "", DisplayName = "";
        public double RemainingHours;
        public List<string> OpenTaskIds = new List<string>();
        public List<string> SoleTaskIds = new List<string>();
        public List<string> SharedTaskIds = new List<string>();
        public int CriticalTasks;
    }

    internal class DiagnosisResult
    {
        public string Error;

        public string ProjectId = "", ProjectName = "";
        public double LengthHours;
        public bool SingleChain;
        public List<AiDiagTask> Tasks = new List<AiDiagTask>();
        /// <summary>
        /// Lookup by task id ignores case, so ids that differ only in case map to one entry.
        /// </summary>
        public Dictionary<string, AiDiagTask> TaskById = new Dictionary<string, AiDiagTask>(StringComparer.OrdinalIgnoreCase);
        public List<AiDiagLink> Links = new List<AiDiagLink>();

        // Resource capacity
        public bool AssignmentsWithheld;
        public bool ResourcesAbsent;
        public bool ResourcesSkipped;
        public bool ResourcesPartial;
        public bool ResourcesPast;
        public int OverloadPeople, PeopleLeftOut;
        /// <summary>
        /// Both counts are derived, not stored: they follow Team and OverloadWeeks, so change those
        /// collections rather than keeping totals apart.
        /// </summary>
        public int Assignees { get { return Team.Count; } }
        public int OverloadPersonWeeks { get { return OverloadWeeks.Count; } }
        public List<AiDiagFinding> OverloadFindings = new List<AiDiagFinding>();
        public List<AiDiagFree> FreeCapacity = new List<AiDiagFree>();
        /// <summary>
        /// Compares ordinally, so keys that differ only in case count as distinct person-weeks in
        /// OverloadPersonWeeks.
        /// </summary>
        public HashSet<string> OverloadWeeks = new HashSet<string>(StringComparer.Ordinal);
        public List<AiDiagTeamPerson> Team = new List<AiDiagTeamPerson>();
        public string ResourcesReason = "";
        public List<string> LeftOutNames = new List<string>();

        public DateTime AsOf, CurrentWeekStart, WindowFrom, WindowTo;

        /// <summary>
        /// True only when none of withheld, absent or skipped is set; partial or past resource data
        /// still counts as computed.
        /// </summary>
        public bool ResourcesComputed { get { return !AssignmentsWithheld && !ResourcesAbsent && !ResourcesSkipped; } }
    }

    internal class AiDiagnosisOptions
    {
        // Produce the diagnosis and skip the resource fetch entirely.
        public bool SkipResources;
        public AiResourceFacts ResourceFacts;
        // Optional caller-owned cancellation hook.
        public System.Func<bool> ShouldStop;
        // Optional caller-owned "today"; null means the current date.
        public DateTime? Today;
    }
    internal class AiResourceFacts
    {
        public int ProviderCalls;
        /// <summary>
        /// People are keyed case-insensitively, so the same person looked up under different casing
        /// shares one load.
        /// </summary>
        public Dictionary<string, PersonLoad> People = new Dictionary<string, PersonLoad>(StringComparer.OrdinalIgnoreCase);
        internal class PersonLoad
        {
            public string DisplayName = "";
            public DateTime From;
            public DateTime To;
            public bool IsGroup;
            public bool Refused;
            public bool Partial;
            /// <summary>
            /// Sorted by period date, so enumerating the weeks runs in chronological order.
            /// </summary>
            public SortedDictionary<DateTime, AiDiagWeek> Weeks = new SortedDictionary<DateTime, AiDiagWeek>();
        }
    }
}
