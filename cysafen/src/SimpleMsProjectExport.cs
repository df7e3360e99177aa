/*
 * Builds a project-schedule XML document in memory from tasks, predecessor links, resources,
 * assignments and dated actual hours added through the public Add methods, then writes it out as
 * text, bytes or a file. Tasks get sequential UIDs and dotted WBS numbers from the order and
 * outline levels of the AddTask calls. A guid key passed to AddTask is mapped to the task's UID,
 * and links, assignments and actuals refer to tasks through that key. Assignments and actuals are
 * checked against the map when they are added, so their task must already exist. Links are
 * resolved only during serialization, so they can be added in any order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace cysafen
{
    public class SimpleMsProjectExport
    {
        private string _projectName = "Project";
        private string _projectNotes = "";

        /// <summary>
        /// Kept in insertion order; because each UID is the count before adding plus one, the task
        /// at index i has UID i + 1.
        /// </summary>
        private readonly List<TaskRecord> _tasks = new List<TaskRecord>();
        /// <summary>
        /// Case-insensitive; adding a second task with the same guid key points the key at the
        /// newer task's UID.
        /// </summary>
        private readonly Dictionary<string, int> _guidToUid = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Stored with guid keys unresolved; AppendTasks resolves them and drops any link whose
        /// successor or predecessor key is unknown at that point.
        /// </summary>
        private readonly List<LinkRecord> _links = new List<LinkRecord>();

        /// <summary>
        /// Name-to-UID map, case-insensitive, so "Alice" and "alice" share one resource.
        /// </summary>
        private readonly Dictionary<string, int> _resourceUids = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds names in UID order; AppendResources relies on the name at position i having UID i
        /// + 1.
        /// </summary>
        private readonly List<string> _resourceNames = new List<string>();
        private int _nextResourceUid = 1;

        private readonly List<AssignmentRecord> _assignments = new List<AssignmentRecord>();
        private int _nextAssignmentUid = 1;

        private readonly List<ActualEntry> _actuals = new List<ActualEntry>();

        private DateTime? _projectStart;
        private DateTime? _projectFinish;

        /// <summary>
        /// Current counter per outline level for WBS numbering; levels deeper than the last task's
        /// level are removed whenever numbering steps back up.
        /// </summary>
        private readonly Dictionary<int, int> _wbsCounters = new Dictionary<int, int>();
        private int _lastOutlineLevel = 0;

        public void SetProject(string name, DateTime? start, DateTime? finish, string notes = "")
        {
            _projectName = name ?? "Project";
            _projectStart = start;
            _projectFinish = finish;
            _projectNotes = notes ?? "";
        }

        /// <summary>
        /// Outline levels must arrive in tree order, since WBS numbers come from the sequence of
        /// calls. Levels 1, 2, 2, 1 give "1", "1.1", "1.2", "2". Going deeper resets each new level
        /// to 1, so a jump from level 1 to 3 gives "1.1.1". A level of 0 or below produces an empty
        /// WBS. Percent complete is clamped to 0–100.
        /// </summary>
        public int AddTask(
            string name,
            int outlineLevel,
            DateTime? start,
            DateTime? finish,
            double durationHours,
            int percentComplete,
            bool isMilestone,
            bool isSummary,
            string notes = "",
            string guidKey = ""
        )
        {
            // UIDs start at 1 because UID 0 is the project summary task that AppendTasks writes
            // itself.
            int uid = _tasks.Count + 1;

            // Going deeper: every newly opened level, including skipped ones, starts at 1.
            if (outlineLevel > _lastOutlineLevel)
            {
                for (int level = _lastOutlineLevel + 1; level <= outlineLevel; level++)
                    _wbsCounters[level] = 1;
            }
            else
            {
                // Same or shallower level: advance this level's counter, then drop deeper counters
                // so a later descent restarts at 1.
                if (_wbsCounters.ContainsKey(outlineLevel))
                    _wbsCounters[outlineLevel]++;
                else
                    _wbsCounters[outlineLevel] = 1;

                var toRemove = new List<int>();
                foreach (int k in _wbsCounters.Keys)
                    if (k > outlineLevel) toRemove.Add(k);
                foreach (int k in toRemove)
                    _wbsCounters.Remove(k);
            }

            _lastOutlineLevel = outlineLevel;

            var wbsSb = new StringBuilder();
            for (int level = 1; level <= outlineLevel; level++)
            {
                if (wbsSb.Length > 0) wbsSb.Append('.');
                wbsSb.Append(_wbsCounters.ContainsKey(level) ? _wbsCounters[level] : 1);
            }

            var task = new TaskRecord
            {
                Uid = uid,
                Name = name ?? "",
                OutlineLevel = outlineLevel,
                Wbs = wbsSb.ToString(),
                Start = start,
                Finish = finish,
                DurationHours = durationHours,
                PercentComplete = Math.Max(0, Math.Min(100, percentComplete)),
                IsMilestone = isMilestone,
                IsSummary = isSummary,
                Notes = notes ?? "",
                GuidKey = guidKey ?? ""
            };

            _tasks.Add(task);

            // A task added without a guid key cannot be targeted by links, assignments or actual
            // hours.
            if (!string.IsNullOrEmpty(guidKey))
                _guidToUid[guidKey] = uid;

            return uid;
        }

        /// <summary>
        /// Stores the link without checking either key; null keys become empty and never resolve.
        /// The lag is in days and is converted to tenths of a minute on an 8-hour day when written.
        /// An unrecognized type string is written with the same code as "FS".
        /// </summary>
        public void AddPredecessorLink(string successorGuid, string predecessorGuid, string linkType = "FS", double lagDays = 0.0)
        {
            _links.Add(new LinkRecord
            {
                SuccessorGuid = successorGuid ?? "",
                PredecessorGuid = predecessorGuid ?? "",
                LinkType = linkType ?? "FS",
                LagDays = lagDays
            });
        }

        /// <summary>
        /// Returns 0 for a null or empty name, a value never issued because the counter starts at
        /// 1. A repeated name returns its existing UID and adds nothing.
        /// </summary>
        public int AddResource(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            if (_resourceUids.TryGetValue(name, out var existing)) return existing;

            int uid = _nextResourceUid++;
            _resourceUids[name] = uid;
            _resourceNames.Add(name);
            return uid;
        }

        /// <summary>
        /// Returns silently if the task key or resource name is unknown. Unlike AddActualHours,
        /// this does not create the resource, so AddResource must be called first. Work is the
        /// task's duration times units: a 16-hour task at 0.5 units gives 8 hours.
        /// </summary>
        public void AddAssignment(string taskGuid, string resourceName, double units = 1.0)
        {
            if (string.IsNullOrEmpty(taskGuid) || string.IsNullOrEmpty(resourceName)) return;
            if (!_guidToUid.TryGetValue(taskGuid, out int taskUid)) return;
            if (!_resourceUids.TryGetValue(resourceName, out int resourceUid)) return;

            double workHours = 0.0;
            // Linear search by UID; the task at index taskUid − 1 would be the same record.
            foreach (var t in _tasks)
            {
                if (t.Uid == taskUid) { workHours = t.DurationHours * units; break; }
            }

            // An existing assignment for the same pair, including one created by AddActualHours,
            // is updated in place so the pair is written only once.
            foreach (var a in _assignments)
            {
                if (a.TaskUid == taskUid && a.ResourceUid == resourceUid)
                {
                    a.Units = units;
                    a.WorkHours = workHours;
                    return;
                }
            }

            _assignments.Add(new AssignmentRecord
            {
                Uid = _nextAssignmentUid++,
                TaskUid = taskUid,
                ResourceUid = resourceUid,
                Units = units,
                WorkHours = workHours
            });
        }

        /// <summary>
        /// Record actual hours worked by a resource on a task for a specific date.
        /// </summary>
        public void AddActualHours(string taskGuid, string resourceName, DateTime date, double actualHours)
        {
            // Zero or negative hours are ignored, as are unknown task keys.
            if (string.IsNullOrEmpty(taskGuid) || string.IsNullOrEmpty(resourceName)) return;
            if (actualHours <= 0) return;
            if (!_guidToUid.TryGetValue(taskGuid, out int taskUid)) return;

            // Creates the resource if it does not exist yet, so actuals can introduce new
            // resources.
            int resourceUid = AddResource(resourceName);
            if (resourceUid == 0) return;

            // Every actual needs an assignment to be written under; a placeholder with zero units
            // and work is added if none exists, and a later AddAssignment for the same pair fills
            // it in.
            bool hasAssignment = false;
            foreach (var a in _assignments)
            {
                if (a.TaskUid == taskUid && a.ResourceUid == resourceUid)
                {
                    hasAssignment = true;
                    break;
                }
            }
            if (!hasAssignment)
            {
                _assignments.Add(new AssignmentRecord
                {
                    Uid = _nextAssignmentUid++,
                    TaskUid = taskUid,
                    ResourceUid = resourceUid,
                    Units = 0.0,
                    WorkHours = 0.0
                });
            }

            // The time of day is discarded. Several entries for the same day stay separate and
            // each becomes its own TimephasedData block.
            _actuals.Add(new ActualEntry
            {
                TaskUid = taskUid,
                ResourceUid = resourceUid,
                Date = date.Date,
                Hours = actualHours
            });
        }

        /// <summary>
        /// Save the project XML to a file on disk.
        /// </summary>
        public void Save(string path)
        {
            // Overwrites any existing file at the path.
            File.WriteAllBytes(path, ToBytes());
        }

        /// <summary>
        /// Build the XML as a UTF-8 byte array (without BOM).
        /// </summary>
        public byte[] ToBytes()
        {
            // No byte order mark is written; the XML declaration already states UTF-8.
            return new UTF8Encoding(false).GetBytes(ToXmlString());
        }

        /// <summary>
        /// Build the complete MSProject XML string.
        /// </summary>
        public string ToXmlString()
        {
            // Sections are emitted in a fixed order: header fields, calendars, tasks, resources,
            // assignments. Lines end in CRLF, and the closing tag has none.
            var sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n");
            sb.Append("<Project xmlns=\"http://schemas.microsoft.com/project\">\r\n");

            AppendProjectHeader(sb);
            AppendCalendars(sb);
            AppendTasks(sb);
            AppendResources(sb);
            AppendAssignments(sb);

            sb.Append("</Project>");
            return sb.ToString();
        }

        private void AppendProjectHeader(StringBuilder sb)
        {
            sb.Append("  <Name>" + XmlEncode(_projectName) + "</Name>\r\n");

            if (_projectStart.HasValue)
                sb.Append("  <StartDate>" + FormatDate(_projectStart.Value) + "</StartDate>\r\n");
            if (_projectFinish.HasValue)
                sb.Append("  <FinishDate>" + FormatDate(_projectFinish.Value) + "</FinishDate>\r\n");
            if (!string.IsNullOrEmpty(_projectNotes))
                sb.Append("  <Comments>" + XmlEncode(_projectNotes) + "</Comments>\r\n");

            // Calendar UID 1 is the single calendar written by AppendCalendars. 480 minutes per
            // day is the same 8-hour day DaysToTenthsOfMinutes assumes; 2400 per week is five such
            // days.
            sb.Append("  <CalendarUID>1</CalendarUID>\r\n");
            sb.Append("  <DefaultStartTime>08:00:00</DefaultStartTime>\r\n");
            sb.Append("  <DefaultFinishTime>17:00:00</DefaultFinishTime>\r\n");
            sb.Append("  <MinutesPerDay>480</MinutesPerDay>\r\n");
            sb.Append("  <MinutesPerWeek>2400</MinutesPerWeek>\r\n");
            sb.Append("  <DaysPerMonth>20</DaysPerMonth>\r\n");
        }

        /// <summary>
        /// Writes one base calendar carrying only a UID, name and base flag, with no working-time
        /// entries.
        /// </summary>
        private void AppendCalendars(StringBuilder sb)
        {
            sb.Append("  <Calendars>\r\n");
            sb.Append("    <Calendar>\r\n");
            sb.Append("      <UID>1</UID>\r\n");
            sb.Append("      <Name>Standard</Name>\r\n");
            sb.Append("      <IsBaseCalendar>1</IsBaseCalendar>\r\n");
            sb.Append("    </Calendar>\r\n");
            sb.Append("  </Calendars>\r\n");
        }

        private void AppendTasks(StringBuilder sb)
        {
            // Groups resolved links by successor UID so each task writes its own predecessors.
            // Duplicate links are kept and written twice.
            var linksByTask = new Dictionary<int, List<(int predUid, string type, double lag)>>();
            foreach (var link in _links)
            {
                if (_guidToUid.TryGetValue(link.SuccessorGuid, out int succUid) &&
                    _guidToUid.TryGetValue(link.PredecessorGuid, out int predUid))
                {
                    if (!linksByTask.ContainsKey(succUid))
                        linksByTask[succUid] = new List<(int, string, double)>();
                    linksByTask[succUid].Add((predUid, link.LinkType, link.LagDays));
                }
            }

            sb.Append("  <Tasks>\r\n");

            // UID 0 = project summary
            sb.Append("    <Task>\r\n");
            sb.Append("      <UID>0</UID>\r\n");
            sb.Append("      <ID>0</ID>\r\n");
            sb.Append("      <Name>" + XmlEncode(_projectName) + "</Name>\r\n");
            sb.Append("      <OutlineLevel>0</OutlineLevel>\r\n");
            sb.Append("      <Summary>1</Summary>\r\n");
            sb.Append("      <Milestone>0</Milestone>\r\n");
            if (_projectStart.HasValue)
                sb.Append("      <Start>" + FormatDate(_projectStart.Value) + "</Start>\r\n");
            if (_projectFinish.HasValue)
                sb.Append("      <Finish>" + FormatDate(_projectFinish.Value) + "</Finish>\r\n");
            sb.Append("    </Task>\r\n");

            foreach (var task in _tasks)
            {
                sb.Append("    <Task>\r\n");
                sb.Append("      <UID>" + task.Uid + "</UID>\r\n");
                // ID is written equal to UID, so display order matches insertion order.
                sb.Append("      <ID>" + task.Uid + "</ID>\r\n");
                sb.Append("      <Name>" + XmlEncode(task.Name) + "</Name>\r\n");
                sb.Append("      <OutlineLevel>" + task.OutlineLevel + "</OutlineLevel>\r\n");
                sb.Append("      <WBS>" + XmlEncode(task.Wbs) + "</WBS>\r\n");
                // The WBS string computed in AddTask is used for both the WBS and the outline
                // number.
                sb.Append("      <OutlineNumber>" + XmlEncode(task.Wbs) + "</OutlineNumber>\r\n");
                sb.Append("      <Milestone>" + (task.IsMilestone ? "1" : "0") + "</Milestone>\r\n");
                sb.Append("      <Summary>" + (task.IsSummary ? "1" : "0") + "</Summary>\r\n");
                sb.Append("      <PercentComplete>" + task.PercentComplete + "</PercentComplete>\r\n");
                // The single stored percentage is written as both the duration-based and the
                // work-based completion.
                sb.Append("      <PercentWorkComplete>" + task.PercentComplete + "</PercentWorkComplete>\r\n");

                if (task.Start.HasValue)
                    sb.Append("      <Start>" + FormatDate(task.Start.Value) + "</Start>\r\n");
                if (task.Finish.HasValue)
                    sb.Append("      <Finish>" + FormatDate(task.Finish.Value) + "</Finish>\r\n");

                // Milestones and tasks with zero or negative duration get no Duration or Work.
                // Otherwise both elements carry the same value, for example 12 hours as PT12H0M0S.
                if (!task.IsMilestone && task.DurationHours > 0)
                {
                    string dur = FormatDuration(task.DurationHours);
                    sb.Append("      <Duration>" + dur + "</Duration>\r\n");
                    sb.Append("      <Work>" + dur + "</Work>\r\n");
                }

                if (!string.IsNullOrEmpty(task.Notes))
                    sb.Append("      <Notes>" + XmlEncode(task.Notes) + "</Notes>\r\n");

                if (linksByTask.TryGetValue(task.Uid, out var preds))
                {
                    foreach (var (predUid, type, lag) in preds)
                    {
                        sb.Append("      <PredecessorLink>\r\n");
                        sb.Append("        <PredecessorUID>" + predUid + "</PredecessorUID>\r\n");
                        sb.Append("        <Type>" + LinkTypeCode(type) + "</Type>\r\n");
                        // For example, a lag of 1.5 days becomes 1.5 × 8 × 60 × 10 = 7200.
                        int tenthsMinutes = DaysToTenthsOfMinutes(lag);
                        sb.Append("        <LinkLag>" + tenthsMinutes + "</LinkLag>\r\n");
                        sb.Append("        <LagFormat>7</LagFormat>\r\n");
                        sb.Append("      </PredecessorLink>\r\n");
                    }
                }

                sb.Append("    </Task>\r\n");
            }

            sb.Append("  </Tasks>\r\n");
        }

        /// <summary>
        /// A nameless resource with UID 0 is always written first. The named resources follow with
        /// UIDs taken from list position, which match those AddResource handed out because names
        /// are only ever appended.
        /// </summary>
        private void AppendResources(StringBuilder sb)
        {
            sb.Append("  <Resources>\r\n");
            sb.Append("    <Resource>\r\n");
            sb.Append("      <UID>0</UID>\r\n");
            sb.Append("      <ID>0</ID>\r\n");
            sb.Append("      <Type>1</Type>\r\n");
            sb.Append("    </Resource>\r\n");

            for (int i = 0; i < _resourceNames.Count; i++)
            {
                int uid = i + 1;
                sb.Append("    <Resource>\r\n");
                sb.Append("      <UID>" + uid + "</UID>\r\n");
                sb.Append("      <ID>" + uid + "</ID>\r\n");
                sb.Append("      <Name>" + XmlEncode(_resourceNames[i]) + "</Name>\r\n");
                sb.Append("      <Type>1</Type>\r\n");
                sb.Append("    </Resource>\r\n");
            }

            sb.Append("  </Resources>\r\n");
        }

        private void AppendAssignments(StringBuilder sb)
        {
            // Build actuals lookup: key = (taskUid, resourceUid) -> list of entries
            var actualsByKey = new Dictionary<(int, int), List<ActualEntry>>();
            // Groups actual entries by task and resource pair so each assignment finds its own
            // entries.
            foreach (var a in _actuals)
            {
                var key = (a.TaskUid, a.ResourceUid);
                if (!actualsByKey.ContainsKey(key))
                    actualsByKey[key] = new List<ActualEntry>();
                actualsByKey[key].Add(a);
            }

            sb.Append("  <Assignments>\r\n");

            foreach (var a in _assignments)
            {
                var key = (a.TaskUid, a.ResourceUid);
                actualsByKey.TryGetValue(key, out var actuals);

                // Sums the pair's hours for ActualWork; entries of 3 and 4.5 hours give 7.5,
                // written as PT7H30M0S.
                double actualTotal = 0;
                if (actuals != null)
                    foreach (var ae in actuals)
                        actualTotal += ae.Hours;

                sb.Append("    <Assignment>\r\n");
                sb.Append("      <UID>" + a.Uid + "</UID>\r\n");
                sb.Append("      <TaskUID>" + a.TaskUid + "</TaskUID>\r\n");
                sb.Append("      <ResourceUID>" + a.ResourceUid + "</ResourceUID>\r\n");
                sb.Append("      <Units>" + a.Units.ToString("F2", CultureInfo.InvariantCulture) + "</Units>\r\n");

                // A placeholder assignment created only by AddActualHours has zero work, so it
                // gets ActualWork and timephased data but no Work element.
                if (a.WorkHours > 0)
                    sb.Append("      <Work>" + FormatDuration(a.WorkHours) + "</Work>\r\n");

                if (actualTotal > 0)
                    sb.Append("      <ActualWork>" + FormatDuration(actualTotal) + "</ActualWork>\r\n");

                if (actuals != null)
                {
                    foreach (var ae in actuals)
                    {
                        // Each entry spans 08:00 to 17:00 on its date whatever its hour count; the
                        // hours go in Value.
                        DateTime workStart = ae.Date.AddHours(8);
                        DateTime workFinish = ae.Date.AddHours(17);
                        sb.Append("      <TimephasedData>\r\n");
                        sb.Append("        <Type>2</Type>\r\n");
                        sb.Append("        <UID>" + a.Uid + "</UID>\r\n");
                        sb.Append("        <Start>" + FormatDate(workStart) + "</Start>\r\n");
                        sb.Append("        <Finish>" + FormatDate(workFinish) + "</Finish>\r\n");
                        sb.Append("        <Unit>2</Unit>\r\n");
                        sb.Append("        <Value>" + FormatDuration(ae.Hours) + "</Value>\r\n");
                        sb.Append("      </TimephasedData>\r\n");
                    }
                }

                sb.Append("    </Assignment>\r\n");
            }

            sb.Append("  </Assignments>\r\n");
        }

        /// <summary>
        /// Writes local wall-clock time with no zone offset or fraction of a second. The DateTime's
        /// Kind is ignored and sub-second parts are dropped.
        /// </summary>
        private static string FormatDate(DateTime dt)
        {
            return dt.Year.ToString("D4") + "-" + dt.Month.ToString("D2") + "-" + dt.Day.ToString("D2") +
                   "T" + dt.Hour.ToString("D2") + ":" + dt.Minute.ToString("D2") + ":" + dt.Second.ToString("D2");
        }

        /// <summary>
        /// Rounds to whole minutes, then splits them into hours and minutes with no day component.
        /// For example, 7.75 hours is 465 minutes, giving PT7H45M0S, and 30 hours gives PT30H0M0S.
        /// </summary>
        private static string FormatDuration(double hours)
        {
            int totalMinutes = (int)Math.Round(hours * 60);
            int h = totalMinutes / 60;
            int m = totalMinutes % 60;
            return "PT" + h + "H" + m + "M0S";
        }

        /// <summary>
        /// Uses an 8-hour working day and tenths of a minute, so 0.25 days is 0.25 × 4800 = 1200.
        /// </summary>
        private static int DaysToTenthsOfMinutes(double days)
        {
            return (int)Math.Round(days * 8 * 60 * 10);
        }

        /// <summary>
        /// The comparison ignores case, so "ss" and "SS" give the same code. Null and unrecognized
        /// strings both return 1, the same code as "FS".
        /// </summary>
        private static int LinkTypeCode(string linkType)
        {
            switch ((linkType ?? "FS").ToUpperInvariant())
            {
                case "FF": return 0;
                case "FS": return 1;
                case "SF": return 2;
                case "SS": return 3;
                default: return 1;
            }
        }

        /// <summary>
        /// Null becomes an empty string. The ampersand is replaced first so the entities added by
        /// the later replacements are not escaped again.
        /// </summary>
        private static string XmlEncode(string s)
        {
            if (string.IsNullOrEmpty(s)) return s ?? "";
            return s.Replace("&", "&amp;")
                     .Replace("<", "&lt;")
                     .Replace(">", "&gt;")
                     .Replace("\"", "&quot;")
                     .Replace("'", "&apos;");
        }

        /// <summary>
        /// UID, WBS and the clamped percentage are computed by AddTask. The guid key is stored, but
        /// links and assignments are matched through the dictionary rather than this field.
        /// </summary>
        private sealed class TaskRecord
        {
            public int Uid;
            public string Name;
            public int OutlineLevel;
            public string Wbs;
            public DateTime? Start;
            public DateTime? Finish;
            public double DurationHours;
            public int PercentComplete;
            public bool IsMilestone;
            public bool IsSummary;
            public string Notes;
            public string GuidKey;
        }

        /// <summary>
        /// Holds raw guid keys; they are turned into UIDs only when the tasks section is built.
        /// </summary>
        private sealed class LinkRecord
        {
            public string SuccessorGuid;
            public string PredecessorGuid;
            public string LinkType;
            public double LagDays;
        }

        /// <summary>
        /// Units and WorkHours are both zero when the record was created by AddActualHours and
        /// never passed to AddAssignment.
        /// </summary>
        private sealed class AssignmentRecord
        {
            public int Uid;
            public int TaskUid;
            public int ResourceUid;
            public double Units;
            public double WorkHours;
        }

        /// <summary>
        /// Date is always at midnight because AddActualHours stores only the date part.
        /// </summary>
        private sealed class ActualEntry
        {
            public int TaskUid;
            public int ResourceUid;
            public DateTime Date;
            public double Hours;
        }
    }
}
