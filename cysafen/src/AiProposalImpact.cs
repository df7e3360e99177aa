/*
 * Estimates how an AI proposal would change project schedules, stores the result on the proposal
 * as a dictionary of plain values, and turns that dictionary into text lines. For ordinary
 * proposals, BuildCore loads each affected project's tasks as a graph of durations and successor
 * links and copies it. It then replays the proposal's row edits, creates and merges on the copy
 * and compares the critical paths before and after; projects whose only changes are task dates go
 * to AiDateModel instead. Project moves take a separate date-only path. Build then adds a
 * resource-load check through AiToolSet, and Attach turns any exception into a warning.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace cysafen
{
    /// <summary>
    /// Every member is static; the only mutable static is the TestFailDateModel switch, and the
    /// calculation state lives in graphs local to each call.
    /// </summary>
    public static class AiProposalImpact
    {
        /// <summary>
        /// Cap on projects analysed per proposal. Hours-model projects and date-only projects share
        /// it, and project moves have their own count against it.
        /// </summary>
        public const int MaxProjects = 5;
        /// <summary>
        /// Cap on how many task names go into each became_critical or no_longer_critical list; the
        /// matching _total keys keep the full count.
        /// </summary>
        public const int MaxNames = 10;
        /// <summary>
        /// CleanName cuts any name longer than this to its first 80 characters.
        /// </summary>
        private const int MaxNameChars = 80;
        /// <summary>
        /// Marks keys of nodes that exist only in the scenario graph. BuildCore uses the prefix to
        /// skip them in the visibility check and to always show their names.
        /// </summary>
        private const string NewKeyPrefix = "~n";
        private const string ModelText = "planned-hours schedule model";
        private const string NoteText = "Counts planned work hours along links; task dates, working days and calendars are not used, so this shows the effect on the critical path, not the new dates.";
        private const string DateModelText = "date scheduling model";
        private const string DateNoteText = "Dates follow the app's own scheduling rules: Monday to Friday, 08:00 to 17:00; holidays and user calendars are not used.";

        /// <summary>
        /// When set, BuildDateEntries and BuildMove throw at the start of their date work, so their
        /// catch paths can be exercised.
        /// </summary>
        public static bool TestFailDateModel = false;
        /// <summary>
        /// Every critical path run uses this same start, so the before and after lengths are
        /// measured from one origin.
        /// </summary>
        internal static readonly DateTime FixedStart = new DateTime(2000, 1, 3);
        /// <summary>
        /// Matches one link entry: an id with no brackets, commas or whitespace, then an optional
        /// bracket holding two letters and an optional signed decimal lag. "abc[SS+2.5]" gives id
        /// abc, type SS, lag 2.5; a bare "abc" has only group 1.
        /// </summary>
        private static readonly Regex EntryRx = new Regex(@"^([^\[\],\s]+)(?:\[([A-Za-z]{2})([+-]?[0-9]+(?:\.[0-9]+)?)?\])?$");
        /// <summary>
        /// Property names that count as date changes, compared without regard to case.
        /// </summary>
        private static readonly HashSet<string> DateProps = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "StartDate", "FinishDate", "DueDate" };

        /// <summary>
        /// Entry point that fills P.Impact. A non-empty warning from Build is added to P.Warnings.
        /// Any exception leaves P.Impact null with a single generic warning, so the caller never
        /// sees a failure.
        /// </summary>
        public static void Attach(AiToolContext ctx, AiProposal P)
        {
            try
            {
                string sWarning;
                P.Impact = Build(ctx, P, out sWarning);
                if (sWarning.Length > 0)
                    P.Warnings.Add(sWarning);
            }
            catch (Exception)
            {
                P.Impact = null;
                P.Warnings.Add("The schedule impact could not be calculated.");
            }
        }

        /// <summary>
        /// Splits a comma-separated link list and parses each trimmed piece with EntryRx. Pieces
        /// that do not match are dropped silently. The type defaults to FS and is upper-cased, and
        /// a lag that fails to parse stays 0. "x[ss-1], bad entry ,y" yields x/SS/-1 and y/FS/0.
        /// </summary>
        internal static List<Ent> ParseEntries(string sRaw)
        {
            var list = new List<Ent>();
            foreach (string part in (sRaw ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()))
            {
                Match m = EntryRx.Match(part);
                if (!m.Success)
                    continue;
                // TryParse writes 0 on failure, so a malformed lag still produces an entry with no
                // lag.
                double lag = 0d;
                if (m.Groups[3].Success)
                    double.TryParse(m.Groups[3].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out lag);
                list.Add(new Ent
                {
                    Id = m.Groups[1].Value,
                    Type = m.Groups[2].Success ? m.Groups[2].Value.ToUpperInvariant() : "FS",
                    Lag = lag
                });
            }
            return list;
        }

        /// <summary>
        /// Writes entries back in the form ParseEntries reads, always with an explicit type and
        /// sign. A lag of -1.5 on SS becomes "id[SS-1.5]", and a zero lag prints as "+0". Up to six
        /// decimals are kept.
        /// </summary>
        internal static string Serialize(List<Ent> L)
        {
            return string.Join(",", L.Select(e => e.Id + "[" + e.Type + (e.Lag < 0d ? "-" : "+") + Math.Abs(e.Lag).ToString("0.######", CultureInfo.InvariantCulture) + "]"));
        }

        /// <summary>
        /// Converts hours to whole seconds. 1.5 hours gives 5400; NaN or negative input gives 0,
        /// and values past int.MaxValue are clamped to it.
        /// </summary>
        private static int ToSeconds(double dHours)
        {
            double seconds = Math.Round(dHours * 3600d);
            if (double.IsNaN(seconds) || seconds < 0d)
                return 0;
            return seconds > int.MaxValue ? int.MaxValue : (int)seconds;
        }

        /// <summary>
        /// Turns control characters into spaces, collapses runs of spaces into one and trims. The
        /// result is limited to MaxNameChars, so names are safe to put on one output line. Null or
        /// empty input returns "".
        /// </summary>
        internal static string CleanName(string s)
        {
            if (string.IsNullOrEmpty(s))
                return "";
            var sb = new StringBuilder(s.Length);
            foreach (char ch in s)
                sb.Append(char.IsControl(ch) ? ' ' : ch);
            string clean = Regex.Replace(sb.ToString(), " {2,}", " ").Trim();
            return clean.Length <= MaxNameChars ? clean : clean.Substring(0, MaxNameChars);
        }

        /// <summary>
        /// Pre-increments the shared counter, so the first key is the prefix followed by 000001.
        /// The caller's ref counter keeps keys unique across ApplyCreates and ApplyMerges.
        /// </summary>
        private static string NewKey(ref int n)
        {
            n++;
            return NewKeyPrefix + n.ToString("D6", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Links live only on the predecessor's Succ list. Any existing link from sPred to sSucc is
        /// removed first, so adding a link replaces its type and lag, and bAdd false deletes it.
        /// Nothing happens when the predecessor is not a node of G.
        /// </summary>
        private static void SetLink(Graph G, string sPred, string sSucc, string sType, double dLag, bool bAdd)
        {
            Node pred;
            if (!G.Nodes.TryGetValue(sPred ?? "", out pred))
                return;
            pred.Succ.RemoveAll(e => string.Equals(e.Id, sSucc, StringComparison.OrdinalIgnoreCase));
            if (bAdd)
            {
                pred.Succ.Add(new Ent
                {
                    Id = sSucc ?? "",
                    Type = string.IsNullOrEmpty(sType) ? "FS" : sType.ToUpperInvariant(),
                    Lag = dLag
                });
            }
        }

        /// <summary>
        /// Reads a proposal value as a double with invariant culture. Any conversion failure gives
        /// 0 instead of an exception.
        /// </summary>
        private static double Convert2(object o)
        {
            try
            {
                return Convert.ToDouble(o, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return 0d;
            }
        }

        /// <summary>
        /// Maps each node to the calculator's input. Dur is clamped into the int range, and links
        /// are re-serialised into the raw text form.
        /// </summary>
        internal static List<CriticalPathCalculator.CpmNode> BuildCpmNodes(Graph G)
        {
            return G.Nodes.Values.Select(n => new CriticalPathCalculator.CpmNode
            {
                Guid = n.Key,
                DurationSeconds = (int)Math.Min(int.MaxValue, Math.Max(0d, n.Dur)),
                SuccessorsRaw = Serialize(n.Succ),
                Name = n.Name
            }).ToList();
        }

        internal static CriticalPathCalculator.CpmResult Run(Graph G)
        {
            return CriticalPathCalculator.Compute(BuildCpmNodes(G), FixedStart);
        }

        /// <summary>
        /// Builds the stored task graph for one project. Dur holds the Duration column parsed as an
        /// int, Actual holds ActualWork, and Sub holds the subproject id used by subproject
        /// deletes. Rows with an empty GUID are skipped, and a Duration that fails to parse becomes
        /// 0.
        /// </summary>
        private static Graph LoadBaseline(AiToolContext ctx, string sProjectId)
        {
            var graph = new Graph { ProjectId = sProjectId };
            string sql = "SELECT CAST(GUID AS nvarchar(36)) AS g, Name, Duration, ActualWork, CAST(Successors AS nvarchar(max)) AS s, CAST(SubsystemID AS nvarchar(36)) AS sub FROM ProjectTasks WHERE ProjectID = ?";
            foreach (DataRow row in AiToolSet.ExecSql(ctx, sql, new List<object> { sProjectId }).Rows)
            {
                string key = Convert.ToString(row["g"], CultureInfo.InvariantCulture);
                if (string.IsNullOrEmpty(key))
                    continue;
                int dur;
                int.TryParse(Convert.ToString(row["Duration"], CultureInfo.InvariantCulture), out dur);
                double actual;
                double.TryParse(Convert.ToString(row["ActualWork"], CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out actual);
                graph.Nodes[key] = new Node
                {
                    Key = key,
                    Name = row["Name"] == DBNull.Value ? "" : Convert.ToString(row["Name"], CultureInfo.InvariantCulture),
                    Dur = dur,
                    Actual = actual,
                    Succ = ParseEntries(row["s"] == DBNull.Value ? "" : Convert.ToString(row["s"], CultureInfo.InvariantCulture)),
                    Sub = row["sub"] == DBNull.Value ? "" : Convert.ToString(row["sub"], CultureInfo.InvariantCulture)
                };
            }
            return graph;
        }

        /// <summary>
        /// Adds a resource-load section to the schedule impact from BuildCore, except for project
        /// moves, which BuildMove checks itself. New tasks and reassigned or re-estimated tasks are
        /// sent to AiToolSet.CheckScheduleWithProviders together. A failure in this part keeps the
        /// schedule impact and only sets a warning.
        /// </summary>
        private static Dictionary<string, object> Build(AiToolContext ctx, AiProposal P, out string sWarning)
        {
            Dictionary<string, object> impact = BuildCore(ctx, P, out sWarning);
            if (P.ProjectMove)
                return impact;
            try
            {
                var newTasks = new List<AiScheduleTask>();
                foreach (AiCreateUnit unit in P.CreateUnits)
                {
                    // Only plain creates into a project, not into a container, are considered.
                    // Tasks without assignees are skipped because they add no load to any person.
                    if (unit.Kind != "create" || unit.Container.Length > 0)
                        continue;
                    foreach (AiNewTask task in unit.Tasks)
                    {
                        if (task.AssigneeIds.Count == 0)
                            continue;
                        newTasks.Add(new AiScheduleTask
                        {
                            IsNew = true,
                            TaskId = "~new" + (newTasks.Count + 1).ToString("D4", CultureInfo.InvariantCulture),
                            TaskName = task.Name,
                            ProjectId = task.ProjectId.Length > 0 ? task.ProjectId : unit.ProjectId,
                            NewStart = task.Start > DateTime.MinValue ? (DateTime?)task.Start : null,
                            Hours = task.Hours > 0d ? task.Hours : 8d,
                            AssigneeIds = task.AssigneeIds.ToList()
                        });
                    }
                }
                List<AiScheduleTask> leverTasks = BuildLeverTasks(ctx, P);
                // With nothing to check, the schedule impact is returned as it is, which may be
                // null.
                if (newTasks.Count == 0 && leverTasks.Count == 0)
                    return impact;
                List<AiScheduleTask> all = newTasks.Concat(leverTasks).ToList();
                var warnings = new List<string>();
                // TotalChanging carries the full count while only the first 25 tasks are checked.
                // With 30 tasks, the warning below reports 5 of 30 unchecked.
                var draft = new AiScheduleDraft { TotalChanging = all.Count, Tasks = all.Take(25).ToList() };
                List<AiLoadChange> changes = AiToolSet.CheckScheduleWithProviders(ctx, draft, warnings);
                // Throughout this class a warning is kept only when none is set yet, so the first
                // problem found wins.
                if (warnings.Count > 0 && sWarning.Length == 0)
                    sWarning = warnings[0];
                if (all.Count > 25 && sWarning.Length == 0)
                    sWarning = (all.Count - 25) + " of the " + all.Count + " new or changed tasks were not checked against the resource load (the check covers the first 25).";
                if (changes == null)
                    return impact;
                // When there was no schedule impact but the load check ran, a load-only impact is
                // built so the resource section still has somewhere to go.
                if (impact == null)
                {
                    impact = new Dictionary<string, object>
                    {
                        { "model", "resource load model" },
                        { "projects", new List<object>() },
                        { "note", "Resource load follows the allocation chart's own rules; the new tasks' start dates and hours are used as given." + (leverTasks.Count > 0 ? " Dates were not recomputed for a reassignment or an hours change." : "") }
                    };
                }
                else if (leverTasks.Count > 0 && impact.ContainsKey("note"))
                {
                    // Appends the same sentence the new impact would carry, so a schedule impact
                    // also says its dates ignore reassignments and hour changes.
                    impact["note"] = Convert.ToString(impact["note"], CultureInfo.InvariantCulture) + " Dates were not recomputed for a reassignment or an hours change.";
                }
                impact["resources"] = AiToolSet.ResourcesPart(ctx, changes);
            }
            catch (Exception)
            {
                if (sWarning.Length == 0)
                    sWarning = "The resource load could not be calculated.";
            }
            return impact;
        }

        /// <summary>
        /// Collects one schedule task per task id from Assignment and PlannedHours rows, in
        /// operation order, so a later row overwrites an earlier one of the same kind. It then
        /// fills in each task's stored start and finish from the database.
        /// </summary>
        private static List<AiScheduleTask> BuildLeverTasks(AiToolContext ctx, AiProposal P)
        {
            var byId = new Dictionary<string, AiScheduleTask>(StringComparer.OrdinalIgnoreCase);
            var tasks = new List<AiScheduleTask>();
            IEnumerable<AiProposalRow> leverRows = P.Rows
                .Where(r => r.WillChange && r.Entity.Length == 0 && !string.IsNullOrEmpty(r.TaskId) && (r.Property == "Assignment" || r.Property == "PlannedHours"))
                .OrderBy(r => r.OperationIndex);
            foreach (AiProposalRow row in leverRows)
            {
                // An assignment row with no new assignees adds no load to anyone, so it is
                // skipped.
                if (row.Property == "Assignment" && row.AssignNewIds.Count == 0)
                    continue;
                AiScheduleTask task;
                if (!byId.TryGetValue(row.TaskId, out task))
                {
                    task = new AiScheduleTask { TaskId = row.TaskId, TaskName = row.TaskName, ProjectId = row.ProjectId ?? "" };
                    byId[row.TaskId] = task;
                    tasks.Add(task);
                }
                if (row.Property == "Assignment")
                {
                    task.ReassignTo = row.AssignNewIds.ToList();
                }
                else
                {
                    task.NewHours = Convert2(row.NewValue);
                    // A new hour total clears any remaining-hours override the task already holds.
                    task.NewRemainingHours = null;
                }
            }
            if (tasks.Count == 0)
                return tasks;
            // Dates before 1970 and non-date values count as absent; the others are shifted to the
            // user's time zone.
            Func<object, DateTime?> toUser = o => o is DateTime && ((DateTime)o).Year >= 1970 ? ctx.ToUserZone((DateTime)o) : (DateTime?)null;
            List<string> ids = tasks.Select(t => t.TaskId).ToList();
            // GUIDs are queried in batches of 500 placeholders; ids not found keep null old dates.
            for (int i = 0; i < ids.Count; i += 500)
            {
                List<string> batch = ids.Skip(i).Take(500).ToList();
                string sql = "SELECT CAST(GUID AS nvarchar(36)) AS g, StartDate, FinishDate FROM ProjectTasks WHERE GUID IN (" + string.Join(",", batch.Select(x => "?")) + ")";
                foreach (DataRow row in AiToolSet.ExecSql(ctx, sql, batch.Cast<object>().ToList()).Rows)
                {
                    AiScheduleTask task;
                    if (byId.TryGetValue(Convert.ToString(row["g"], CultureInfo.InvariantCulture), out task))
                    {
                        task.OldStart = toUser(row["StartDate"]);
                        task.OldFinish = toUser(row["FinishDate"]);
                    }
                }
            }
            return tasks;
        }

        /// <summary>
        /// Chooses the analysis for each affected project and assembles the impact dictionary, or
        /// returns null when there is nothing to report. Projects with hour, completion, delete,
        /// link, create or merge changes use the hours graph model. Projects whose only changes are
        /// task dates use the date model. Any date change that neither model covers is counted in
        /// nNotModelled.
        /// </summary>
        private static Dictionary<string, object> BuildCore(AiToolContext ctx, AiProposal P, out string sWarning)
        {
            sWarning = "";
            if (P.ProjectMove)
                return BuildMove(ctx, P, out sWarning);
            List<AiProposalRow> rows = P.Rows.Where(r => r.WillChange).OrderBy(r => r.OperationIndex).ToList();
            // Task date changes the date model can handle: a task-level row with a project id.
            List<AiProposalRow> taskDateRows = P.Rows.Where(r => r.WillChange && DateProps.Contains(r.Property) && r.Entity.Length == 0 && !string.IsNullOrEmpty(r.ProjectId)).ToList();
            // The first term counts date rows that are not task date rows, for example on another
            // entity or without a project. Every create unit placed in a Subprojects container is
            // also counted.
            int nNotModelled = rows.Count(r => DateProps.Contains(r.Property)) - taskDateRows.Count + P.CreateUnits.Count(u => u.Container == "Subprojects");

            var Projects = new List<string>();
            Action<string> addProject = p =>
            {
                if (!string.IsNullOrEmpty(p) && !Projects.Contains(p, StringComparer.OrdinalIgnoreCase))
                    Projects.Add(p);
            };
            // Projects touched by changes the hours graph can replay, kept in first-seen order
            // without case-sensitive duplicates.
            foreach (AiProposalRow row in rows)
            {
                if ((row.Entity.Length == 0 && (row.Property == "PlannedHours" || row.Property == "PercentComplete" || row.Property == "Delete" || row.Property == "Predecessors" || row.Property == "Successors"))
                    || (row.Entity == "Subprojects" && row.Property == "Delete"))
                    addProject(row.ProjectId);
            }
            // Creates for new projects or into a container are not modelled. A split counts its
            // own project, and each created task counts its own project or the unit's.
            foreach (AiCreateUnit unit in P.CreateUnits)
            {
                if (unit.NewProject || unit.Container.Length > 0)
                    continue;
                if (unit.Kind == "split")
                    addProject(unit.ProjectId);
                foreach (AiNewTask task in unit.Tasks)
                    addProject(task.ProjectId.Length > 0 ? task.ProjectId : unit.ProjectId);
            }
            foreach (AiMergeUnit unit in P.Units)
                addProject(unit.ProjectId);

            // A date row in a project already in the hours model counts as not modelled, because
            // that model ignores dates. Other date rows put their project on the date list.
            var DateProjects = new List<string>();
            foreach (AiProposalRow row in taskDateRows)
            {
                if (Projects.Contains(row.ProjectId, StringComparer.OrdinalIgnoreCase))
                    nNotModelled++;
                else if (!DateProjects.Contains(row.ProjectId, StringComparer.OrdinalIgnoreCase))
                    DateProjects.Add(row.ProjectId);
            }
            int total = Projects.Count + DateProjects.Count;
            // Hours-model projects get the slots first. With 4 hours projects and 3 date projects,
            // total is 7, one date project is kept, and the date rows of the other two are added
            // to nNotModelled.
            if (total > MaxProjects)
            {
                sWarning = "The schedule impact covers the first " + MaxProjects + " of " + total + " projects; the rest are not analysed.";
                Projects = Projects.Take(MaxProjects).ToList();
                List<string> Kept = DateProjects.Take(Math.Max(0, MaxProjects - Projects.Count)).ToList();
                nNotModelled += taskDateRows.Count(r => DateProjects.Contains(r.ProjectId, StringComparer.OrdinalIgnoreCase) && !Kept.Contains(r.ProjectId, StringComparer.OrdinalIgnoreCase));
                DateProjects = Kept;
            }

            var dateEntries = new List<object>();
            if (DateProjects.Count > 0)
                BuildDateEntries(ctx, P, taskDateRows, DateProjects, dateEntries, ref nNotModelled, ref sWarning);
            // Only date-model results are left, so the impact is labelled as the date model alone,
            // or is null when there is nothing at all.
            if (Projects.Count == 0)
            {
                if (dateEntries.Count == 0 && nNotModelled == 0)
                    return null;
                return Wrap(dateEntries, nNotModelled, dateEntries.Count > 0, false);
            }

            var baseline = new Dictionary<string, Graph>(StringComparer.OrdinalIgnoreCase);
            foreach (string project in Projects)
            {
                Graph graph = LoadBaseline(ctx, project);
                // On an oversized project the whole hours analysis is abandoned, but date results
                // and the not-modelled count are still returned.
                if (graph.Nodes.Count > 2000)
                {
                    sWarning = "The schedule impact could not be calculated: a project holds more than 2000 tasks.";
                    return nNotModelled > 0 || dateEntries.Count > 0 ? Wrap(dateEntries, nNotModelled, dateEntries.Count > 0, false) : null;
                }
                baseline[project] = graph;
            }
            foreach (string sProject in Projects)
            {
                // The project name comes from the first proposal row, then create unit, then merge
                // unit that carries one. The Projects table is the last fallback, and the result
                // is cleaned before use.
                string name = P.Rows.Where(r => string.Equals(r.ProjectId, sProject, StringComparison.OrdinalIgnoreCase) && r.ProjectName.Length > 0).Select(r => r.ProjectName).FirstOrDefault()
                    ?? P.CreateUnits.Where(u => string.Equals(u.ProjectId, sProject, StringComparison.OrdinalIgnoreCase) && u.ProjectName.Length > 0).Select(u => u.ProjectName).FirstOrDefault()
                    ?? P.Units.Where(u => string.Equals(u.ProjectId, sProject, StringComparison.OrdinalIgnoreCase) && u.ProjectName.Length > 0).Select(u => u.ProjectName).FirstOrDefault();
                if (string.IsNullOrEmpty(name))
                {
                    DataTable table = AiToolSet.ExecSql(ctx, "SELECT Name FROM Projects WHERE GUID = ?", new List<object> { sProject });
                    name = table.Rows.Count > 0 && table.Rows[0][0] != DBNull.Value ? Convert.ToString(table.Rows[0][0], CultureInfo.InvariantCulture) : "";
                }
                baseline[sProject].ProjectName = CleanName(name);
            }

            // The scenario is a deep copy of the baseline, so the edits below never change the
            // graphs the before run uses.
            var scenario = new Dictionary<string, Graph>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, Graph> kv in baseline)
                scenario[kv.Key] = kv.Value.Copy();
            // Rows are applied before creates and creates before merges; nKey runs across both
            // calls so every new key is distinct.
            int nKey = 0;
            ApplyRows(ctx, rows, scenario);
            ApplyCreates(ctx, P, scenario, ref nKey);
            ApplyMerges(P, scenario, ref nKey);

            var results = new List<Tuple<string, Graph, Graph, CriticalPathCalculator.CpmResult, CriticalPathCalculator.CpmResult>>();
            var failed = new List<string>();
            foreach (string project in Projects)
            {
                CriticalPathCalculator.CpmResult before = Run(baseline[project]);
                CriticalPathCalculator.CpmResult after = Run(scenario[project]);
                // A project is reported only when both runs succeed. The warning text attributes
                // an error to a loop in the links.
                if (before.Error != null || after.Error != null)
                    failed.Add(project);
                else
                    results.Add(Tuple.Create(project, baseline[project], scenario[project], before, after));
            }
            if (failed.Count > 0 && sWarning.Length == 0)
                sWarning = "The schedule impact could not be calculated for " + (failed.Count == 1 ? "one project" : failed.Count + " projects") + ": its links form a loop (already in the stored links, or made by this proposal's links together).";

            // Collects existing tasks that joined or left the critical path in any project. Only
            // these ids are checked in one call to AiToolSet.VisibleProjectTaskIds, which decides
            // whose names may be shown.
            var changedKeys = new List<string>();
            foreach (var res in results)
            {
                changedKeys.AddRange(res.Item5.Critical.Except(res.Item4.Critical, StringComparer.OrdinalIgnoreCase).Where(k => !k.StartsWith(NewKeyPrefix, StringComparison.Ordinal)));
                changedKeys.AddRange(res.Item4.Critical.Except(res.Item5.Critical, StringComparer.OrdinalIgnoreCase).Where(k => !k.StartsWith(NewKeyPrefix, StringComparison.Ordinal)));
            }
            HashSet<string> Visible = changedKeys.Count == 0
                ? new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                : AiToolSet.VisibleProjectTaskIds(ctx, changedKeys.Distinct(StringComparer.OrdinalIgnoreCase).ToList());

            var entries = new List<object>();
            foreach (var res in results)
            {
                Graph before = res.Item2;
                Graph after = res.Item3;
                CriticalPathCalculator.CpmResult cpmBefore = res.Item4;
                CriticalPathCalculator.CpmResult cpmAfter = res.Item5;
                var entry = new Dictionary<string, object>
                {
                    { "project", before.ProjectName },
                    { "critical_path_hours_before", Math.Round(cpmBefore.LengthHours, 2) },
                    { "critical_path_hours_after", Math.Round(cpmAfter.LengthHours, 2) },
                    { "change_hours", Math.Round(cpmAfter.LengthHours - cpmBefore.LengthHours, 2) }
                };
                // Graphs with nodes but an empty critical set are flagged as a single chain, and
                // in that case no name lists are produced.
                bool singleBefore = before.Nodes.Count > 0 && cpmBefore.Critical.Count == 0;
                bool singleAfter = after.Nodes.Count > 0 && cpmAfter.Critical.Count == 0;
                if (singleBefore)
                    entry["single_chain_before"] = true;
                if (singleAfter)
                    entry["single_chain_after"] = true;
                if (!singleBefore && !singleAfter)
                {
                    // Keeps new tasks and visible existing tasks, looks up their names in the
                    // given graph, drops empty names, sorts them and keeps at most MaxNames.
                    Func<IEnumerable<string>, Graph, List<string>> names = (keys, g) => keys
                        .Where(k => k.StartsWith(NewKeyPrefix, StringComparison.Ordinal) || Visible.Contains(k))
                        .Select(k => CleanName(g.Nodes.ContainsKey(k) ? g.Nodes[k].Name : ""))
                        .Where(n => n.Length > 0)
                        .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
                        .Take(MaxNames)
                        .ToList();
                    List<string> became = cpmAfter.Critical.Except(cpmBefore.Critical, StringComparer.OrdinalIgnoreCase).ToList();
                    List<string> left = cpmBefore.Critical.Except(cpmAfter.Critical, StringComparer.OrdinalIgnoreCase).ToList();
                    entry["became_critical"] = names(became, after);
                    // Names of tasks that left the path are taken from the baseline graph, since
                    // the scenario may no longer hold them.
                    entry["no_longer_critical"] = names(left, before);
                    entry["became_critical_total"] = became.Count;
                    entry["no_longer_critical_total"] = left.Count;
                }
                entries.Add(entry);
            }
            // Date entries follow the hours entries. The hours label is kept when hours entries
            // exist, and also when neither kind does, so a result where every project failed still
            // names the hours model.
            bool hasHours = entries.Count > 0;
            entries.AddRange(dateEntries);
            if (entries.Count == 0 && nNotModelled == 0)
                return null;
            return Wrap(entries, nNotModelled, dateEntries.Count > 0, hasHours || dateEntries.Count == 0);
        }

        /// <summary>
        /// Builds the outer dictionary. The model and note texts name the hours model, the date
        /// model or both, depending on the two flags.
        /// </summary>
        private static Dictionary<string, object> Wrap(List<object> Entries, int nNotModelled, bool bDates, bool bHours)
        {
            string model = bDates && bHours ? ModelText + " and " + DateModelText : bDates ? DateModelText : ModelText;
            var impact = new Dictionary<string, object> { { "model", model }, { "projects", Entries } };
            if (nNotModelled > 0)
                impact["not_modelled"] = nNotModelled + " date change" + (nNotModelled == 1 ? " was" : "s were") + " not modelled.";
            impact["note"] = bDates && bHours ? NoteText + " " + DateNoteText : bDates ? DateNoteText : NoteText;
            return impact;
        }

        /// <summary>
        /// Reads a database flag. Null and DBNull are false and a bool is used as is. Otherwise the
        /// value is true only for "1", "true" in any case, or a number other than zero, so "yes"
        /// and "0.0" are false.
        /// </summary>
        internal static bool Truthy(object o)
        {
            if (o == null || o == DBNull.Value)
                return false;
            if (o is bool)
                return (bool)o;
            string s = Convert.ToString(o, CultureInfo.InvariantCulture);
            double d;
            return s == "1"
                || s.Equals("true", StringComparison.OrdinalIgnoreCase)
                || (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && d != 0d);
        }

        /// <summary>
        /// Parses through double so values like "2.7" work, clamps to the int range and truncates
        /// toward zero, giving 2. Null, DBNull or unparsable values give 0.
        /// </summary>
        private static int ToInt(object o)
        {
            if (o == null || o == DBNull.Value)
                return 0;
            double d;
            if (!double.TryParse(Convert.ToString(o, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return 0;
            return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, d));
        }

        /// <summary>
        /// DateTime.MinValue stands for no date in every check in this class.
        /// </summary>
        private static DateTime ToDate(object o)
        {
            return o is DateTime ? (DateTime)o : DateTime.MinValue;
        }

        /// <summary>
        /// Loads a project's tasks in the shape the date model takes. It returns null when there
        /// are more than 2000, and both callers treat null as too large. ProjectStart stays
        /// MinValue when the project row is missing. Other receives linked ids outside this project
        /// that still exist as tasks; ids found nowhere are left out.
        /// </summary>
        internal static List<AiDateTaskIn> LoadDateTasks(AiToolContext ctx, string sProjectId, out DateTime ProjectStart, out HashSet<string> Other)
        {
            ProjectStart = DateTime.MinValue;
            Other = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Sorted by start date, then name.
            DataTable table = AiToolSet.ExecSql(ctx, "SELECT CAST(GUID AS nvarchar(36)) AS g, Name, StartDate, FinishDate, DueDate, Duration, CalendarDuration, CalcStartDate, CalcFinishDate, CalcDueDate, Completed, CAST(Successors AS nvarchar(max)) AS s, CAST(Predecessors AS nvarchar(max)) AS p FROM ProjectTasks WHERE ProjectID = ? ORDER BY StartDate, Name", new List<object> { sProjectId });
            if (table.Rows.Count > 2000)
                return null;
            var tasks = new List<AiDateTaskIn>();
            foreach (DataRow row in table.Rows)
            {
                string id = Convert.ToString(row["g"], CultureInfo.InvariantCulture);
                if (string.IsNullOrEmpty(id))
                    continue;
                tasks.Add(new AiDateTaskIn
                {
                    Id = id,
                    Name = row["Name"] == DBNull.Value ? "" : Convert.ToString(row["Name"], CultureInfo.InvariantCulture),
                    Start = ToDate(row["StartDate"]),
                    Finish = ToDate(row["FinishDate"]),
                    Due = ToDate(row["DueDate"]),
                    Duration = ToInt(row["Duration"]),
                    CalendarDuration = ToInt(row["CalendarDuration"]),
                    CalcStart = ToInt(row["CalcStartDate"]),
                    CalcFinish = ToInt(row["CalcFinishDate"]),
                    CalcDue = ToInt(row["CalcDueDate"]),
                    Completed = Truthy(row["Completed"]),
                    Successors = row["s"] == DBNull.Value ? "" : Convert.ToString(row["s"], CultureInfo.InvariantCulture),
                    Predecessors = row["p"] == DBNull.Value ? "" : Convert.ToString(row["p"], CultureInfo.InvariantCulture)
                });
            }
            DataTable project = AiToolSet.ExecSql(ctx, "SELECT StartDate FROM Projects WHERE GUID = ?", new List<object> { sProjectId });
            if (project.Rows.Count > 0)
                ProjectStart = ToDate(project.Rows[0][0]);

            // Scans both link directions of every task for ids that are not tasks of this project.
            var known = new HashSet<string>(tasks.Select(t => t.Id), StringComparer.OrdinalIgnoreCase);
            var outside = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (AiDateTaskIn task in tasks)
            {
                foreach (string links in new[] { task.Successors, task.Predecessors })
                {
                    foreach (Ent link in ParseEntries(links))
                    {
                        if (!known.Contains(link.Id))
                            outside.Add(link.Id);
                    }
                }
            }
            List<string> ids = outside.ToList();
            for (int i = 0; i < ids.Count; i += 500)
            {
                List<string> batch = ids.Skip(i).Take(500).ToList();
                string sql = "SELECT CAST(GUID AS nvarchar(36)) FROM ProjectTasks WHERE GUID IN (" + string.Join(",", batch.Select(x => "?")) + ")";
                foreach (DataRow row in AiToolSet.ExecSql(ctx, sql, batch.Cast<object>().ToList()).Rows)
                    Other.Add(Convert.ToString(row[0], CultureInfo.InvariantCulture));
            }
            return tasks;
        }

        /// <summary>
        /// Runs the date model for each date-only project and appends one entry per predicted
        /// project to DateEntries. The update is all or nothing. Entries are added only after every
        /// project succeeds, and any exception clears DateEntries and counts every date row of
        /// these projects as not modelled.
        /// </summary>
        private static void BuildDateEntries(AiToolContext ctx, AiProposal P, List<AiProposalRow> TaskDateRows, List<string> DateProjects, List<object> DateEntries, ref int nNotModelled, ref string sWarning)
        {
            // Snapshot of the incoming count, so the catch path can rebuild the total without
            // counting declined rows twice.
            int nBefore = nNotModelled;
            try
            {
                if (TestFailDateModel)
                    throw new InvalidOperationException("test failure of the date model");
                var entries = new List<object>();
                int nDeclined = 0;
                bool bTooLarge = false;
                foreach (string sProject in DateProjects)
                {
                    List<AiProposalRow> rows = TaskDateRows.Where(r => string.Equals(r.ProjectId, sProject, StringComparison.OrdinalIgnoreCase)).ToList();
                    DateTime projectStart;
                    HashSet<string> other;
                    List<AiDateTaskIn> tasks = LoadDateTasks(ctx, sProject, out projectStart, out other);
                    if (tasks == null)
                    {
                        // A too-large project and a declined prediction both count all of that
                        // project's rows as not modelled.
                        nDeclined += rows.Count;
                        bTooLarge = true;
                        continue;
                    }
                    List<AiDateRowIn> changes = rows.Select(r => new AiDateRowIn
                    {
                        TaskId = r.TaskId,
                        Property = r.Property,
                        SetDate = r.SetDate,
                        AddDays = r.AddDays,
                        Value = r.NewValue is DateTime ? (DateTime)r.NewValue : (DateTime?)null
                    }).ToList();
                    AiDateResult result = AiDateModel.Predict(tasks, projectStart, changes, ctx.UserZone, other);
                    if (result.Declined)
                    {
                        nDeclined += rows.Count;
                        continue;
                    }
                    string name = rows.Select(r => r.ProjectName).FirstOrDefault(n => !string.IsNullOrEmpty(n));
                    if (string.IsNullOrEmpty(name))
                    {
                        DataTable table = AiToolSet.ExecSql(ctx, "SELECT Name FROM Projects WHERE GUID = ?", new List<object> { sProject });
                        name = table.Rows.Count > 0 && table.Rows[0][0] != DBNull.Value ? Convert.ToString(table.Rows[0][0], CultureInfo.InvariantCulture) : "";
                    }
                    var entry = new Dictionary<string, object> { { "project", CleanName(name) } };
                    // Finish dates are shown as yyyy-MM-dd in the user's zone, and MinValue means
                    // the model gave none.
                    if (result.FinishBefore > DateTime.MinValue)
                        entry["finish_before"] = ctx.ToUserZone(result.FinishBefore).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    if (result.FinishAfter > DateTime.MinValue)
                        entry["finish_after"] = ctx.ToUserZone(result.FinishAfter).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    entry["tasks_moved"] = result.TasksMoved;
                    entries.Add(entry);
                }
                if (bTooLarge && sWarning.Length == 0)
                    sWarning = "The date impact could not be calculated for a project: it holds more than 2000 tasks.";
                DateEntries.AddRange(entries);
                nNotModelled += nDeclined;
            }
            catch (Exception)
            {
                DateEntries.Clear();
                nNotModelled = nBefore + TaskDateRows.Count(r => DateProjects.Contains(r.ProjectId, StringComparer.OrdinalIgnoreCase));
                if (sWarning.Length == 0)
                    sWarning = "The date impact could not be calculated.";
            }
        }

        /// <summary>
        /// Predicts the dates after a whole project is moved from OldStart to NewStart. It returns
        /// null when the project is too large. bCrossProject reports whether any task links to a
        /// task in another project.
        /// </summary>
        internal static AiDateResult PredictProjectMove(AiToolContext ctx, string sProjectId, DateTime OldStart, DateTime NewStart, out bool bCrossProject)
        {
            bCrossProject = false;
            DateTime projectStart;
            HashSet<string> other;
            List<AiDateTaskIn> tasks = LoadDateTasks(ctx, sProjectId, out projectStart, out other);
            if (tasks == null)
                return null;
            bCrossProject = other.Count > 0;
            return AiDateModel.PredictMove(tasks, projectStart, OldStart, NewStart, ctx.UserZone, other);
        }

        /// <summary>
        /// Impact for proposals that move whole projects, reported with the date model only. It
        /// predicts finish dates per project, then checks the load of the moved tasks. It also
        /// notes in the text when dates or load could not be computed.
        /// </summary>
        private static Dictionary<string, object> BuildMove(AiToolContext ctx, AiProposal P, out string sWarning)
        {
            sWarning = "";
            // Move rows are processed in operation order; the row's TaskId is passed on as the
            // project id.
            List<AiProposalRow> moves = P.Rows.Where(r => r.WillChange && r.Entity == "Projects" && r.Property == "Move").OrderBy(r => r.OperationIndex).ToList();
            if (moves.Count == 0)
                return null;
            if (moves.Count > MaxProjects)
            {
                sWarning = "The schedule impact covers the first " + MaxProjects + " of " + moves.Count + " projects; the rest are not analysed.";
                moves = moves.Take(MaxProjects).ToList();
            }
            var entries = new List<object>();
            var movedTasks = new List<AiScheduleTask>();
            int nNotComputed = 0;
            try
            {
                if (TestFailDateModel)
                    throw new InvalidOperationException("test failure of the date model");
                Func<object, DateTime?> toUser = o => o is DateTime ? ctx.ToUserZone((DateTime)o) : (DateTime?)null;
                foreach (AiProposalRow row in moves)
                {
                    var entry = new Dictionary<string, object> { { "project", CleanName(row.ProjectName) } };
                    bool bCrossProject;
                    AiDateResult result = PredictProjectMove(ctx, row.TaskId, row.MoveOldStart, row.SetDate, out bCrossProject);
                    // A project that is too large, declined or linked to other projects is listed
                    // without dates and counted for the note below.
                    if (result == null || result.Declined || bCrossProject)
                    {
                        entry["dates_not_computed"] = true;
                        nNotComputed++;
                        entries.Add(entry);
                        continue;
                    }
                    if (result.FinishBefore > DateTime.MinValue)
                        entry["finish_before"] = ctx.ToUserZone(result.FinishBefore).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    if (result.FinishAfter > DateTime.MinValue)
                        entry["finish_after"] = ctx.ToUserZone(result.FinishAfter).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    entry["tasks_moved"] = result.TasksMoved;
                    entry["tasks_moved_by_cascade"] = result.CascadeMoved;
                    entry["completed_tasks_moved"] = result.CompletedMoved;
                    entry["largest_move_days"] = result.LargestMoveDays;
                    entries.Add(entry);
                    // Each moved task is paired with its new dates from result.Saved, keyed by
                    // task id. An old start before 1970 is treated as unknown.
                    foreach (KeyValuePair<string, DateTime> moved in result.MovedOldStart)
                    {
                        Dictionary<string, object> saved = result.Saved[moved.Key];
                        movedTasks.Add(new AiScheduleTask
                        {
                            TaskId = moved.Key,
                            ProjectId = row.TaskId,
                            OldStart = moved.Value.Year < 1970 ? (DateTime?)null : ctx.ToUserZone(moved.Value),
                            NewStart = toUser(saved["StartDate"]),
                            NewFinish = toUser(saved["FinishDate"]),
                            NewDue = toUser(saved["DueDate"])
                        });
                    }
                }
            }
            catch (Exception)
            {
                if (sWarning.Length == 0)
                    sWarning = "The date impact could not be calculated.";
                // On failure every move, including any already processed, is listed as not
                // computed, so the entries and the count agree.
                entries = moves.Select(r => new Dictionary<string, object>
                {
                    { "project", CleanName(r.ProjectName) },
                    { "dates_not_computed", true }
                }).Cast<object>().ToList();
                nNotComputed = entries.Count;
            }

            // Moves never add to the not-modelled count; shortfalls are explained in the note
            // instead.
            Dictionary<string, object> impact = Wrap(entries, 0, true, false);
            bool bLoadMissing = false;
            try
            {
                if (movedTasks.Count > 0)
                {
                    var warnings = new List<string>();
                    var draft = new AiScheduleDraft
                    {
                        TotalChanging = movedTasks.Count,
                        Tasks = movedTasks.Where(t => t.NewStart.HasValue).OrderBy(t => t.NewStart).Take(25).ToList()
                    };
                    List<AiLoadChange> changes = AiToolSet.CheckScheduleWithProviders(ctx, draft, warnings);
                    if (warnings.Count > 0 && sWarning.Length == 0)
                        sWarning = warnings[0];
                    if (changes == null)
                    {
                        bLoadMissing = true;
                    }
                    else
                    {
                        impact["resources"] = AiToolSet.ResourcesPart(ctx, changes);
                        if (movedTasks.Count > draft.Tasks.Count && sWarning.Length == 0)
                            sWarning = (movedTasks.Count - draft.Tasks.Count) + " of the " + movedTasks.Count + " moved tasks were not checked against the resource load (the check covers 25 tasks).";
                    }
                }
            }
            catch (Exception)
            {
                bLoadMissing = true;
                if (sWarning.Length == 0)
                    sWarning = "The resource load could not be calculated.";
            }
            // The two extra sentences are appended in this order, so both can appear.
            if (bLoadMissing)
                impact["note"] = Convert.ToString(impact["note"], CultureInfo.InvariantCulture) + " Dates were computed and load was not.";
            if (nNotComputed > 0)
                impact["note"] = Convert.ToString(impact["note"], CultureInfo.InvariantCulture) + " Dates were not computed for " + (nNotComputed == 1 ? "one project" : nNotComputed + " projects") + ", so no finish date or task count is given for " + (nNotComputed == 1 ? "it" : "them") + ".";
            return impact;
        }

        /// <summary>
        /// Replays task-level row changes on the scenario graphs. Rows for projects not in Scn are
        /// skipped. Rows for other entities are skipped, except subproject deletes.
        /// </summary>
        private static void ApplyRows(AiToolContext ctx, List<AiProposalRow> Rows, Dictionary<string, Graph> Scn)
        {
            foreach (AiProposalRow row in Rows)
            {
                Graph graph;
                if (!Scn.TryGetValue(row.ProjectId ?? "", out graph))
                    continue;
                // Deleting a subproject removes every node in it or in any descendant subproject.
                // Descendants are found breadth first through ParentUID, at most 20 levels deep,
                // and no new level starts once 2000 ids are collected.
                if (row.Entity == "Subprojects" && row.Property == "Delete")
                {
                    var Subs = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { row.TaskId };
                    var level = new List<string> { row.TaskId };
                    for (int depth = 0; level.Count > 0 && depth < 20 && Subs.Count < 2000; depth++)
                    {
                        var next = new List<string>();
                        string sql = "SELECT CAST(GUID AS nvarchar(36)) FROM Subsystems WHERE ParentUID IN (" + string.Join(",", level.Select(x => "?")) + ")";
                        foreach (DataRow sub in AiToolSet.ExecSql(ctx, sql, level.Cast<object>().ToList()).Rows)
                        {
                            string id = Convert.ToString(sub[0], CultureInfo.InvariantCulture);
                            if (Subs.Add(id))
                                next.Add(id);
                        }
                        level = next;
                    }
                    // The keys are copied to a list first because the dictionary is changed inside
                    // the loop.
                    foreach (string key in graph.Nodes.Where(kv => kv.Value.Sub.Length > 0 && Subs.Contains(kv.Value.Sub)).Select(kv => kv.Key).ToList())
                        graph.Nodes.Remove(key);
                    continue;
                }
                if (row.Entity.Length > 0)
                    continue;
                Node node;
                switch (row.Property)
                {
                    // The new value is in hours; Dur is kept in seconds.
                    case "PlannedHours":
                        if (graph.Nodes.TryGetValue(row.TaskId, out node))
                            node.Dur = ToSeconds(Convert2(row.NewValue));
                        break;
                    // Derives the total from work already done. With Actual at 7200 and 25
                    // percent, 7200 / 0.25 = 28800 seconds. The percentage is clamped to 0–100,
                    // and 0 percent sets Dur to 0.
                    case "PercentComplete":
                        if (graph.Nodes.TryGetValue(row.TaskId, out node))
                        {
                            double pct = Math.Max(0d, Math.Min(100d, Convert2(row.NewValue)));
                            node.Dur = pct <= 0d ? 0 : ToSeconds(Math.Round(node.Actual / (pct / 100d)) / 3600d);
                        }
                        break;
                    // Links from other nodes to the deleted id stay on their Succ lists.
                    case "Delete":
                        graph.Nodes.Remove(row.TaskId);
                        break;
                    // Both link properties edit the predecessor's Succ list, so one code path
                    // covers them.
                    case "Predecessors":
                    case "Successors":
                        SetLink(graph, row.PredId, row.SuccId, row.LinkType, row.LinkLag, row.LinkAdd);
                        break;
                }
            }
        }

        /// <summary>
        /// Adds created, copied and split tasks to the scenario graphs under new keys. Copy sources
        /// that are not in any scenario graph are first loaded from the database as Extra nodes,
        /// with duration and successors only.
        /// </summary>
        private static void ApplyCreates(AiToolContext ctx, AiProposal P, Dictionary<string, Graph> Scn, ref int nKey)
        {
            var Extra = new Dictionary<string, Node>(StringComparer.OrdinalIgnoreCase);
            List<string> missing = P.CreateUnits
                .Where(u => u.Kind == "copy" && u.Container.Length == 0 && !u.NewProject)
                .SelectMany(u => u.Tasks.Select(t => t.SourceId))
                .Where(id => id.Length > 0 && !Scn.Values.Any(g => g.Nodes.ContainsKey(id)))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            for (int i = 0; i < missing.Count; i += 500)
            {
                List<string> batch = missing.Skip(i).Take(500).ToList();
                string sql = "SELECT CAST(GUID AS nvarchar(36)) AS g, Duration, CAST(Successors AS nvarchar(max)) AS s FROM ProjectTasks WHERE GUID IN (" + string.Join(",", batch.Select(x => "?")) + ")";
                foreach (DataRow row in AiToolSet.ExecSql(ctx, sql, batch.Cast<object>().ToList()).Rows)
                {
                    int dur;
                    int.TryParse(Convert.ToString(row["Duration"], CultureInfo.InvariantCulture), out dur);
                    string key = Convert.ToString(row["g"], CultureInfo.InvariantCulture);
                    Extra[key] = new Node
                    {
                        Key = key,
                        Dur = dur,
                        Succ = ParseEntries(row["s"] == DBNull.Value ? "" : Convert.ToString(row["s"], CultureInfo.InvariantCulture))
                    };
                }
            }
            // Finds a node by id in any scenario graph first, then among Extra, and returns null
            // when neither holds it.
            Func<string, Node> find = id =>
            {
                foreach (Graph g in Scn.Values)
                {
                    Node found;
                    if (g.Nodes.TryGetValue(id, out found))
                        return found;
                }
                Node extra;
                return Extra.TryGetValue(id, out extra) ? extra : null;
            };

            foreach (AiCreateUnit unit in P.CreateUnits)
            {
                if (unit.NewProject || unit.Container.Length > 0)
                    continue;
                // Each task goes into its own project's graph when that graph is in the scenario,
                // otherwise into the unit's graph. An unset or non-positive hour count gives 28800
                // seconds, which is 8 hours.
                if (unit.Kind == "create")
                {
                    Graph graph;
                    if (!Scn.TryGetValue(unit.ProjectId ?? "", out graph))
                        continue;
                    var keys = new List<string>();
                    foreach (AiNewTask task in unit.Tasks)
                    {
                        string key = NewKey(ref nKey);
                        keys.Add(key);
                        Graph target;
                        if (!Scn.TryGetValue(task.ProjectId.Length > 0 ? task.ProjectId : unit.ProjectId, out target))
                            target = graph;
                        target.Nodes[key] = new Node
                        {
                            Key = key,
                            Name = task.Name,
                            Dur = task.Hours > 0d ? ToSeconds(task.Hours) : 28800,
                            Sub = task.SubprojectId
                        };
                    }
                    // A link index within the unit's new tasks names one of those keys; otherwise
                    // the stored id is used. Links are set through the unit's graph, so SetLink
                    // acts only when the predecessor is a node of that graph.
                    foreach (AiCreateLink link in unit.Links)
                    {
                        string pred = link.PredIndex >= 0 && link.PredIndex < keys.Count ? keys[link.PredIndex] : link.PredId;
                        string succ = link.SuccIndex >= 0 && link.SuccIndex < keys.Count ? keys[link.SuccIndex] : link.SuccId;
                        SetLink(graph, pred, succ, link.Type, link.Lag, true);
                    }
                }
                else if (unit.Kind == "copy")
                {
                    // Only links between copied sources are carried over, each pointing at the
                    // first copy of its successor; links to tasks outside the copy set are not
                    // copied. Copies take the source's duration, and tasks whose source or project
                    // cannot be found are skipped.
                    var copyOf = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    var copies = new List<Tuple<string, string, Graph>>();
                    foreach (AiNewTask task in unit.Tasks)
                    {
                        Node source = find(task.SourceId);
                        if (source == null)
                            continue;
                        Graph target;
                        if (!Scn.TryGetValue(task.ProjectId.Length > 0 ? task.ProjectId : unit.ProjectId, out target))
                            continue;
                        string key = NewKey(ref nKey);
                        target.Nodes[key] = new Node { Key = key, Name = task.Name, Dur = source.Dur, Sub = task.SubprojectId };
                        if (!copyOf.ContainsKey(task.SourceId))
                            copyOf[task.SourceId] = key;
                        copies.Add(Tuple.Create(task.SourceId, key, target));
                    }
                    foreach (Tuple<string, string, Graph> copy in copies)
                    {
                        Node source = find(copy.Item1);
                        if (source == null)
                            continue;
                        foreach (Ent succ in source.Succ)
                        {
                            string succKey;
                            if (copyOf.TryGetValue(succ.Id, out succKey))
                                SetLink(copy.Item3, copy.Item2, succKey, succ.Type, succ.Lag, true);
                        }
                    }
                }
                else if (unit.Kind == "split")
                {
                    Graph graph;
                    Node first;
                    if (!Scn.TryGetValue(unit.ProjectId ?? "", out graph) || !graph.Nodes.TryGetValue(unit.SourceId, out first))
                        continue;
                    List<Ent> oldSucc = first.Succ;
                    first.Dur = ToSeconds(unit.FirstHours);
                    first.Succ = new List<Ent>();
                    Node last = first;
                    foreach (AiNewTask task in unit.Tasks)
                    {
                        string key = NewKey(ref nKey);
                        var node = new Node
                        {
                            Key = key,
                            Name = task.Name,
                            Dur = ToSeconds(task.Hours > 0d ? task.Hours : unit.FirstHours),
                            Sub = first.Sub
                        };
                        graph.Nodes[key] = node;
                        last.Succ.Add(new Ent { Id = key, Type = "FS", Lag = 0d });
                        last = node;
                    }
                    last.Succ.AddRange(oldSucc);
                }
            }
        }

        /// <summary>
        /// Applies merges. Every source except the survivor is removed, and the survivor's duration
        /// becomes the merged hours. Then the merge links are added, with "(new)" standing for the
        /// survivor. When the survivor is an existing task that is no longer in the graph, the
        /// unit's links are skipped.
        /// </summary>
        private static void ApplyMerges(AiProposal P, Dictionary<string, Graph> Scn, ref int nKey)
        {
            foreach (AiMergeUnit unit in P.Units)
            {
                Graph graph;
                if (!Scn.TryGetValue(unit.ProjectId ?? "", out graph))
                    continue;
                string survivor = unit.SurvivorId;
                foreach (string id in unit.SourceIds)
                {
                    if (!string.Equals(id, unit.SurvivorId, StringComparison.OrdinalIgnoreCase))
                        graph.Nodes.Remove(id);
                }
                if (unit.NewSurvivor)
                {
                    survivor = NewKey(ref nKey);
                    graph.Nodes[survivor] = new Node { Key = survivor, Name = unit.NewName, Dur = ToSeconds(unit.Hours), Sub = unit.SubprojectId };
                }
                else
                {
                    Node node;
                    if (!graph.Nodes.TryGetValue(survivor ?? "", out node))
                        continue;
                    node.Dur = ToSeconds(unit.Hours);
                }
                foreach (AiMergeLink link in unit.Links)
                    SetLink(graph, link.PredId == "(new)" ? survivor : link.PredId, link.SuccId == "(new)" ? survivor : link.SuccId, link.Type, link.Lag, true);
            }
        }

        /// <summary>
        /// Turns a stored impact into display lines: one per project entry, then resource lines,
        /// then the not-modelled sentence. A null proposal or impact gives an empty list. Entries
        /// are told apart by their keys: change_hours for hours results, dates_not_computed for
        /// failed moves, anything else for date results.
        /// </summary>
        public static List<string> Lines(AiProposal P)
        {
            var lines = new List<string>();
            if (P == null || P.Impact == null)
                return lines;

            object projects;
            if (P.Impact.TryGetValue("projects", out projects))
            {
                var list = projects as List<object>;
                if (list != null)
                {
                    // Lines carry the project name as a prefix only when there is more than one
                    // entry.
                    bool bMany = list.Count > 1;
                    foreach (Dictionary<string, object> entry in list.OfType<Dictionary<string, object>>())
                    {
                        string prefix = bMany ? Convert.ToString(entry["project"], CultureInfo.InvariantCulture) + ": " : "";
                        if (entry.ContainsKey("change_hours"))
                        {
                            double change = Convert.ToDouble(entry["change_hours"], CultureInfo.InvariantCulture);
                            // Changes under 0.005 hours count as none. A change of 2.5 reads "gets
                            // 2.5 work hours longer", and exactly 1 or -1 uses the singular "work
                            // hour".
                            string line = prefix + "The critical path "
                                + (Math.Abs(change) < 0.005
                                    ? "does not change length"
                                    : "gets " + Math.Abs(change).ToString("0.##", CultureInfo.InvariantCulture) + " work hour"
                                        + (Math.Abs(change - 1d) < 0.005 || Math.Abs(change + 1d) < 0.005 ? "" : "s")
                                        + (change > 0d ? " longer" : " shorter"))
                                + ".";
                            List<string> became = entry.ContainsKey("became_critical") ? entry["became_critical"] as List<string> : null;
                            List<string> left = entry.ContainsKey("no_longer_critical") ? entry["no_longer_critical"] as List<string> : null;
                            // "and more" is added when the stored total exceeds the names listed,
                            // because the lists are capped at MaxNames.
                            if (became != null && became.Count > 0)
                                line += " Becomes critical: " + string.Join(", ", became) + (Convert.ToInt32(entry["became_critical_total"], CultureInfo.InvariantCulture) > became.Count ? " and more" : "") + ".";
                            if (left != null && left.Count > 0)
                                line += " No longer critical: " + string.Join(", ", left) + (Convert.ToInt32(entry["no_longer_critical_total"], CultureInfo.InvariantCulture) > left.Count ? " and more" : "") + ".";
                            lines.Add(line);
                        }
                        else if (entry.ContainsKey("dates_not_computed"))
                        {
                            lines.Add(prefix + "Dates were not computed.");
                        }
                        else
                        {
                            int moved = entry.ContainsKey("tasks_moved") ? Convert.ToInt32(entry["tasks_moved"], CultureInfo.InvariantCulture) : 0;
                            string finishAfter = entry.ContainsKey("finish_after") ? Convert.ToString(entry["finish_after"], CultureInfo.InvariantCulture) : "";
                            string finishBefore = entry.ContainsKey("finish_before") ? Convert.ToString(entry["finish_before"], CultureInfo.InvariantCulture) : "";
                            string text;
                            if (moved == 0)
                            {
                                text = "No task dates change.";
                            }
                            else
                            {
                                string movedText = moved + (moved == 1 ? " task moves" : " tasks move")
                                    + (entry.ContainsKey("tasks_moved_by_cascade") ? " (" + Convert.ToInt32(entry["tasks_moved_by_cascade"], CultureInfo.InvariantCulture) + " through links)" : "")
                                    + ".";
                                // The finish part is left out when no later finish is known. It
                                // reads "(no change)" when both dates match and "instead of" when
                                // they differ; an unknown earlier finish shows only the new one.
                                if (finishAfter.Length == 0)
                                    text = movedText;
                                else if (finishBefore.Length == 0 || finishBefore == finishAfter)
                                    text = "Finishes " + finishAfter + (finishBefore == finishAfter ? " (no change)" : "") + "; " + movedText;
                                else
                                    text = "Finishes " + finishAfter + " instead of " + finishBefore + "; " + movedText;
                            }
                            lines.Add(prefix + text);
                        }
                    }
                }
            }

            object resources;
            if (P.Impact.TryGetValue("resources", out resources))
            {
                var res = resources as Dictionary<string, object>;
                List<object> over = res == null ? null : res["over_capacity"] as List<object>;
                int nOver = res == null ? 0 : Convert.ToInt32(res["over_capacity_total"], CultureInfo.InvariantCulture);
                int nRelieved = res == null ? 0 : Convert.ToInt32(res["relieved_total"], CultureInfo.InvariantCulture);
                // Names at most three person-weeks over capacity. With 5 in total, the rest are
                // summed as "and 2 more person-weeks".
                if (nOver > 0 && over != null && over.Count > 0)
                {
                    IEnumerable<string> people = over.OfType<Dictionary<string, object>>().Take(3).Select(e =>
                        Convert.ToString(e["person"], CultureInfo.InvariantCulture)
                        + " (week of " + Convert.ToString(e["period"], CultureInfo.InvariantCulture)
                        + ", " + Convert.ToDouble(e["load_after"], CultureInfo.InvariantCulture).ToString("0.##", CultureInfo.InvariantCulture)
                        + " of " + Convert.ToDouble(e["capacity_hours"], CultureInfo.InvariantCulture).ToString("0.##", CultureInfo.InvariantCulture)
                        + " hours)");
                    lines.Add("Over capacity because of this change: " + string.Join(", ", people) + (nOver > 3 ? " and " + (nOver - 3) + " more person-weeks" : "") + ".");
                }
                if (nRelieved > 0)
                    lines.Add(nRelieved + " person-week" + (nRelieved == 1 ? " is" : "s are") + " relieved of over-allocation.");
            }

            object notModelled;
            if (P.Impact.TryGetValue("not_modelled", out notModelled))
                lines.Add(Convert.ToString(notModelled, CultureInfo.InvariantCulture));
            return lines;
        }

        /// <summary>
        /// One successor link: the target id, a two-letter link type (FS by default) and a lag.
        /// </summary>
        internal class Ent
        {
            public string Id = "";
            public string Type = "FS";
            public double Lag;
        }

        /// <summary>
        /// A task in the hours graph. Dur is in seconds, Sub is the subproject id, and Succ lists
        /// outgoing links.
        /// </summary>
        internal class Node
        {
            public string Key = "";
            public string Name = "";
            public string Sub = "";
            public double Dur;
            public double Actual;
            public List<Ent> Succ = new List<Ent>();

            /// <summary>
            /// Copies the link list entry by entry, so edits to a scenario node's links never reach
            /// the baseline node.
            /// </summary>
            public Node Copy()
            {
                return new Node
                {
                    Key = Key,
                    Name = Name,
                    Sub = Sub,
                    Dur = Dur,
                    Actual = Actual,
                    Succ = Succ.Select(e => new Ent { Id = e.Id, Type = e.Type, Lag = e.Lag }).ToList()
                };
            }
        }

        /// <summary>
        /// One project's task graph, with nodes keyed by task id or new key and compared without
        /// regard to case.
        /// </summary>
        internal class Graph
        {
            public string ProjectId = "";
            public string ProjectName = "";
            public Dictionary<string, Node> Nodes = new Dictionary<string, Node>(StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// Deep copy built from Node.Copy; BuildCore relies on it to keep the baseline
            /// unchanged.
            /// </summary>
            public Graph Copy()
            {
                var copy = new Graph { ProjectId = ProjectId, ProjectName = ProjectName };
                foreach (KeyValuePair<string, Node> kv in Nodes)
                    copy.Nodes[kv.Key] = kv.Value.Copy();
                return copy;
            }
        }
    }
}
