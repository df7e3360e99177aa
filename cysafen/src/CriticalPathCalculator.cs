/*
 * Computes the critical path for one project's tasks and caches the results for queries by task
 * GUID. EnsureComputed applies a task-count guard, then RunCPM loads each task's GUID, Duration
 * and Successors, reads the project start date, and passes them to the static Compute engine.
 * Compute parses typed, lagged links, orders tasks topologically (a cycle becomes an error), runs
 * forward and backward passes for early and late dates, then derives float in days, the critical
 * set and a one-line explanation per task. The results fill three case-insensitive maps read by
 * IsCritical, GetFloat and GetWhy until Invalidate clears them, and are written back to
 * ProjectTasks with one UPDATE per task.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.Linq;

namespace cysafen
{
    /// <summary>
    /// Computes critical path and total float for a single Gantt project's tasks.
    /// </summary>
    public class CriticalPathCalculator
    {
        /// <summary>
        /// Passed to every ProjectTaskSet and ProjectSet this class creates, for the count query,
        /// the load, the project start lookup and the write-back.
        /// </summary>
        private readonly GlobalVars GlobalVars;
        private readonly string sProjectId;
        /// <summary>
        /// Set after any attempt, including a failed one or the threshold cutoff, so EnsureComputed
        /// does its work at most once until Invalidate resets it.
        /// </summary>
        private bool _computed;

        /// <summary>If true, skip task count guard.</summary>
        public bool bOverrideLargeProjectCheck;

        /// <summary>Last error message from the auto-calc attempt (if any).</summary>
        public string LastError { get; private set; }

        /// <summary>
        /// When false, EnsureComputed returns at once and the maps stay empty; the threshold guard
        /// clears it and ForceCompute sets it again.
        /// </summary>
        public bool bEnabled = true;
        /// <summary>
        /// With the default of 50, a project of 51 or more tasks is skipped unless
        /// bOverrideLargeProjectCheck is set.
        /// </summary>
        public int nLargeProjectTaskCountThreshold = 50;

        /// <summary>
        /// The three maps below are keyed by task GUID, ignoring case, and are copied from the
        /// CpmResult in RunCPM.
        /// </summary>
        private readonly HashSet<string> _criticalTaskIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, double> _floatByTaskId = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _whyByTaskId = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// No database work happens here; nothing is loaded until EnsureComputed runs.
        /// </summary>
        public CriticalPathCalculator(GlobalVars gv, string projectId)
        {
            GlobalVars = gv;
            sProjectId = projectId;
        }

        /// <summary>Call this when tasks have been added/removed/modified so CPM recomputes on next query.</summary>
        public void Invalidate()
        {
            // Neither bEnabled nor bOverrideLargeProjectCheck is reset, so a project cut off by
            // the threshold stays disabled after Invalidate until ForceCompute is called.
            _computed = false;
            _criticalTaskIds.Clear();
            _floatByTaskId.Clear();
            _whyByTaskId.Clear();
            LastError = null;
        }

        /// <summary>
        /// Lazily runs the calculation. An exception from the count query or RunCPM is not
        /// rethrown; its message goes to LastError and the calculator still counts as computed, so
        /// it will not retry until Invalidate.
        /// </summary>
        public void EnsureComputed()
        {
            if (!bEnabled) return;
            if (_computed) return;

            try
            {
                if (!bOverrideLargeProjectCheck)
                {
                    ProjectTaskSet pts = new ProjectTaskSet(GlobalVars);
                    // Single quotes in the ID are doubled so the value stays inside the SQL string
                    // literal.
                    int taskCount = pts.QueryRecordCount("ProjectID = '" + sProjectId.Replace("'", "''") + "'");
                    if (taskCount > nLargeProjectTaskCountThreshold)
                    {
                        bEnabled = false;
                        LastError = string.Format(
                            "Critical path disabled — {0} tasks exceeds the {1}-task threshold.",
                            taskCount, nLargeProjectTaskCountThreshold);
                        // Marked computed so the failure message in LastError survives and the
                        // count query is not repeated.
                        _computed = true;
                        return;
                    }
                }

                RunCPM();
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
            }

            _computed = true;
        }

        /// <summary>Force CPM to run regardless of task count threshold. Used by UI.</summary>
        public void ForceCompute()
        {
            // Both flags are set before Invalidate clears the cached state, so the following
            // EnsureComputed skips the guard. The override stays on afterwards, so later
            // recomputes also skip it.
            bEnabled = true;
            bOverrideLargeProjectCheck = true;
            Invalidate();
            EnsureComputed();
        }

        /// <summary>
        /// All three queries return false, 0.0 or "" for an unknown task or before anything is
        /// computed, so GetFloat's 0.0 looks the same as a real zero float.
        /// </summary>
        public bool IsCritical(string taskId) => _criticalTaskIds.Contains(taskId);

        public double GetFloat(string taskId) =>
            _floatByTaskId.TryGetValue(taskId, out double v) ? v : 0.0;

        public string GetWhy(string taskId) =>
            _whyByTaskId.TryGetValue(taskId, out string w) ? w : "";

        private void RunCPM()
        {
            // Load tasks.
            ProjectTaskSet pts = new ProjectTaskSet(GlobalVars);
            // Replaces the set's select so only the three columns the engine needs are loaded for
            // this project, into the ProjectTasks table.
            pts.SelectCommand = new OleDbCommand(
                "SELECT GUID, Duration, Successors FROM ProjectTasks WHERE ProjectID = '" +
                sProjectId.Replace("'", "''") + "'", pts.Connection);
            pts.DataAdapter.SelectCommand = pts.SelectCommand;
            pts.Fill();

            DataTable tbl = pts.Tables["ProjectTasks"];
            if (tbl == null || tbl.Rows.Count == 0) return;

            var nodes = new List<CpmNode>(tbl.Rows.Count);
            foreach (DataRow row in tbl.Rows)
            {
                string guid = row["GUID"].ToString();
                // Rows without a GUID cannot be linked to and are dropped.
                if (string.IsNullOrEmpty(guid)) continue;
                // A Duration that does not parse leaves dur at 0; the value is treated as seconds
                // throughout.
                int.TryParse(row["Duration"].ToString(), out int dur);
                nodes.Add(new CpmNode
                {
                    Guid = guid,
                    DurationSeconds = dur,
                    SuccessorsRaw = row["Successors"] == DBNull.Value ? "" : row["Successors"].ToString()
                });
            }
            if (nodes.Count == 0) return;

            // Today is used unless exactly one project row is found with a start year after 1970,
            // which filters out empty or epoch dates.
            DateTime projectStart = DateTime.Today;
            var ps = new ProjectSet(GlobalVars);
            if (ps.QueryById(sProjectId) == 1)
            {
                var start = ps.GetStartDate();
                if (start.Year > 1970) projectStart = start;
            }

            // On a cycle, the maps stay empty and only LastError is set.
            CpmResult result = Compute(nodes, projectStart);
            if (result.Error != null)
            {
                LastError = result.Error;
                return;
            }

            // Populate in-memory state for the UI.
            foreach (var kv in result.FloatDays)
                _floatByTaskId[kv.Key] = kv.Value;
            foreach (var guid in result.Critical)
                _criticalTaskIds.Add(guid);
            foreach (var kv in result.WhyByTaskId)
                _whyByTaskId[kv.Key] = kv.Value;

            // Write calculated dates to database.
            try
            {
                // A failure here is swallowed without setting LastError, and rows updated before
                // the failure keep their new values.
                WriteCpmResultsToDb(pts, result);
            }
            catch
            {
                // DB write failure is non-fatal — in-memory state is still populated above.
            }
        }

        // ----------------------------------------------------------------
        // Pure static CPM engine (no database I/O).
        // ----------------------------------------------------------------

        // Internal mutable working node — not exposed publicly.
        private class TaskNode
        {
            public string Guid;
            public int DurationSeconds;
            public string SuccessorsRaw;
            /// <summary>
            /// Early dates are set by the forward pass, late dates by the backward pass.
            /// </summary>
            public DateTime EarlyStart;
            public DateTime EarlyFinish;
            public DateTime LateStart;
            public DateTime LateFinish;
        }

        // Internal: a single predecessor or successor link.
        private class LinkInfo
        {
            public string PeerId;
            public string LinkType;  // FS, SS, FF, SF
            /// <summary>
            /// Parsed from the bracket text after the two-letter type; "FS-1" gives -1, so lag may
            /// be negative.
            /// </summary>
            public double LagDays;
        }

        /// <summary>Minimal task data needed by the CPM engine.</summary>
        public class CpmNode
        {
            public string Guid;
            public int DurationSeconds;
            /// <summary>
            /// Comma-separated successor IDs, each optionally followed by a bracketed type and lag,
            /// e.g. "A[SS+2], B".
            /// </summary>
            public string SuccessorsRaw;
            /// <summary>Optional — not used in the algorithm.</summary>
            public string Name;
        }

        /// <summary>Calculated dates for one task.</summary>
        public class CpmDates
        {
            public DateTime EarlyStart, EarlyFinish;
            public DateTime LateStart, LateFinish;
        }

        /// <summary>Result of a pure CPM computation. Error is non-null on circular dependency.</summary>
        public class CpmResult
        {
            /// <summary>
            /// Total float in days, LateStart minus EarlyStart; negative when a task is
            /// over-constrained.
            /// </summary>
            public Dictionary<string, double> FloatDays =
                new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            public HashSet<string> Critical =
                new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            public Dictionary<string, CpmDates> Dates =
                new Dictionary<string, CpmDates>(StringComparer.OrdinalIgnoreCase);
            public Dictionary<string, string> WhyByTaskId =
                new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// Span from projectStart to the latest early finish, in hours.
            /// </summary>
            public double LengthHours;
            public string Error;
        }

        /// <summary>
        /// Pure CPM computation — no database I/O. Fully deterministic given same inputs.
        /// </summary>
        public static CpmResult Compute(IList<CpmNode> Nodes, DateTime projectStart)
        {
            var result = new CpmResult();

            // Build working node list.
            var byId = new Dictionary<string, TaskNode>(StringComparer.OrdinalIgnoreCase);
            foreach (CpmNode n in Nodes)
            {
                // Null nodes and empty GUIDs are skipped; a repeated GUID (ignoring case) replaces
                // the earlier node.
                if (n == null || string.IsNullOrEmpty(n.Guid)) continue;
                byId[n.Guid] = new TaskNode
                {
                    Guid = n.Guid,
                    DurationSeconds = n.DurationSeconds,
                    SuccessorsRaw = n.SuccessorsRaw ?? ""
                };
            }
            if (byId.Count == 0) return result;

            // Build predecessor and successor link adjacency (with link type and lag parsed).
            var successorsOf = new Dictionary<string, List<LinkInfo>>(StringComparer.OrdinalIgnoreCase);
            var predecessorsOf = new Dictionary<string, List<LinkInfo>>(StringComparer.OrdinalIgnoreCase);
            var preCount = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            foreach (string id in byId.Keys)
            {
                successorsOf[id] = new List<LinkInfo>();
                predecessorsOf[id] = new List<LinkInfo>();
                preCount[id] = 0;
            }

            foreach (KeyValuePair<string, TaskNode> kv in byId)
            {
                string guid = kv.Key;
                foreach (string peerId in ParseLinkIds(kv.Value.SuccessorsRaw))
                {
                    // Links to IDs outside this node set are ignored and add no constraint.
                    if (!byId.ContainsKey(peerId)) continue;
                    // The type and lag are looked up separately in the raw string, because
                    // ParseLinkIds has already stripped the brackets.
                    ParseLinkTypeFromRaw(kv.Value.SuccessorsRaw, peerId, out string linkType, out double lag);
                    successorsOf[guid].Add(new LinkInfo { PeerId = peerId, LinkType = linkType, LagDays = lag });
                    predecessorsOf[peerId].Add(new LinkInfo { PeerId = guid, LinkType = linkType, LagDays = lag });
                    // A link listed twice counts twice here and appears twice in successorsOf, so
                    // the sort's decrements still balance.
                    preCount[peerId]++;
                }
            }

            // Kahn's topological sort for cycle detection.
            var inDeg = new Dictionary<string, int>(preCount, StringComparer.OrdinalIgnoreCase);
            var queue = new Queue<string>();
            foreach (KeyValuePair<string, int> kv in inDeg)
                if (kv.Value == 0) queue.Enqueue(kv.Key);

            var topoOrder = new List<string>(byId.Count);
            while (queue.Count > 0)
            {
                string id = queue.Dequeue();
                topoOrder.Add(id);
                foreach (LinkInfo succ in successorsOf[id])
                {
                    inDeg[succ.PeerId]--;
                    if (inDeg[succ.PeerId] == 0) queue.Enqueue(succ.PeerId);
                }
            }

            // Tasks on a cycle, including a task listing itself as successor, never reach
            // in-degree zero and are missing from topoOrder.
            if (topoOrder.Count != byId.Count)
            {
                result.Error = "Circular dependency detected — critical path cannot be calculated.";
                return result;
            }

            // Forward pass — compute Early Start / Early Finish.
            foreach (string id in topoOrder)
            {
                TaskNode n = byId[id];
                List<LinkInfo> preds = predecessorsOf[id];
                // Tasks with no predecessors start at projectStart; others take the latest
                // constraint over their links, with no floor at projectStart. Example: an FS link
                // from a task finishing on day 3 with lag 2 gives a start on day 5.
                DateTime es = preds.Count == 0 ? projectStart : DateTime.MinValue;
                foreach (LinkInfo lk in preds)
                {
                    DateTime constraint = EarlyStartConstraint(byId[lk.PeerId], lk.LinkType, lk.LagDays, n.DurationSeconds);
                    if (es == DateTime.MinValue || constraint > es) es = constraint;
                }
                n.EarlyStart = es;
                // 86400 seconds of duration equals one day.
                n.EarlyFinish = es + TimeSpan.FromSeconds(n.DurationSeconds);
            }

            // Project end = max Early Finish.
            DateTime projectEnd = DateTime.MinValue;
            foreach (KeyValuePair<string, TaskNode> kv in byId)
                if (kv.Value.EarlyFinish > projectEnd) projectEnd = kv.Value.EarlyFinish;
            // Without a usable end date, the result is returned with no dates, float or critical
            // tasks.
            if (projectEnd == DateTime.MinValue) return result;

            result.LengthHours = (projectEnd - projectStart).TotalHours;

            // Backward pass — compute Late Start / Late Finish.
            for (int i = topoOrder.Count - 1; i >= 0; i--)
            {
                string id = topoOrder[i];
                TaskNode n = byId[id];
                List<LinkInfo> succs = successorsOf[id];
                // Tasks without successors must finish by projectEnd; others take the earliest
                // constraint over their links, visited in reverse topological order so every
                // successor's late dates are already set.
                DateTime lf = succs.Count == 0 ? projectEnd : DateTime.MaxValue;
                foreach (LinkInfo lk in succs)
                {
                    DateTime constraint = LateFinishConstraint(byId[lk.PeerId], lk.LinkType, lk.LagDays, n.DurationSeconds);
                    if (lf == DateTime.MaxValue || constraint < lf) lf = constraint;
                }
                n.LateFinish = lf;
                n.LateStart = lf - TimeSpan.FromSeconds(n.DurationSeconds);
            }

            // Compute float and determine critical tasks.
            foreach (KeyValuePair<string, TaskNode> kv in byId)
            {
                TaskNode n = kv.Value;
                // Example: early start day 2 and late start day 5 give 3.0 days of float.
                double floatDays = (n.LateStart - n.EarlyStart).TotalDays;
                result.FloatDays[kv.Key] = floatDays;
                // The 0.001-day tolerance (about 86 seconds) absorbs rounding; negative float also
                // counts as critical.
                if (floatDays < 0.001)
                    result.Critical.Add(kv.Key);
                result.Dates[kv.Key] = new CpmDates
                {
                    EarlyStart = n.EarlyStart,
                    EarlyFinish = n.EarlyFinish,
                    LateStart = n.LateStart,
                    LateFinish = n.LateFinish
                };
            }

            // If no task has positive float, the network is a single serial chain — CPM is not meaningful.
            bool anyPositiveFloat = false;
            foreach (double f in result.FloatDays.Values)
                if (f > 0.001) { anyPositiveFloat = true; break; }
            // When no task has float above the tolerance, including a one-task project, IsCritical
            // returns false for every task.
            if (!anyPositiveFloat)
                result.Critical.Clear();

            // Build plain-English explanation for each task.
            foreach (KeyValuePair<string, TaskNode> kv in byId)
            {
                string guid = kv.Key;
                double floatDays2;
                floatDays2 = result.FloatDays.TryGetValue(guid, out var fd) ? fd : 0.0;
                bool isCrit = result.Critical.Contains(guid);
                bool hasSucc = successorsOf.ContainsKey(guid) && successorsOf[guid].Count > 0;

                string why;
                // This branch comes first, so the single-path message replaces every per-task
                // reason.
                if (!anyPositiveFloat)
                    why = "Single path — all tasks have zero float; critical path not meaningful";
                else if (isCrit)
                {
                    // Only negative float beyond the tolerance is reported as over-constrained;
                    // near-zero float falls through to the terminal or chain messages.
                    if (floatDays2 < -0.001)
                        why = string.Format("Over-constrained — {0:F1} day(s) past deadline", Math.Abs(floatDays2));
                    else if (!hasSucc)
                        why = "Terminal task — no successors, drives project end";
                    else
                        why = "Critical chain — longest path to project end";
                }
                else
                {
                    // Format F1 rounds to one decimal place, so 2.96 days shows as "3.0 day(s)".
                    why = string.Format("{0:F1} day(s) of float — can slip without delaying project end", floatDays2);
                }

                result.WhyByTaskId[guid] = why;
            }

            return result;
        }

        // ----------------------------------------------------------------
        // Link constraint helpers.
        // dur values are in seconds.
        // ----------------------------------------------------------------

        /// <summary>
        /// Given the predecessor's computed dates, compute the earliest date the
        /// successor can start given one link.
        /// succDurSecs = duration of the successor task in seconds.
        /// </summary>
        private static DateTime EarlyStartConstraint(TaskNode pred, string linkType, double lagDays, int succDurSecs)
        {
            // Lag is in days and duration in seconds; both become TimeSpans so they can be
            // combined with the predecessor's dates.
            TimeSpan lag = TimeSpan.FromDays(lagDays);
            TimeSpan succDur = TimeSpan.FromSeconds(succDurSecs);

            switch (linkType)
            {
                // Type strings are compared exactly, but ParseLinkTypeFromRaw upper-cases them;
                // any other value, such as "XX", falls to the FS case.
                case "SS": // Start-Start: succ.Start >= pred.Start + lag
                    return pred.EarlyStart + lag;
                case "FF": // Finish-Finish: succ.Finish = pred.Finish + lag → succ.Start = pred.Finish + lag - succDur
                    // Example: the predecessor finishes on day 10, lag 0, the successor lasts 3
                    // days, so the successor may start on day 7.
                    return pred.EarlyFinish + lag - succDur;
                case "SF": // Start-Finish: succ.Finish = pred.Start + lag → succ.Start = pred.Start + lag - succDur
                    return pred.EarlyStart + lag - succDur;
                default: // FS: succ.Start >= pred.Finish + lag
                    return pred.EarlyFinish + lag;
            }
        }

        /// <summary>
        /// Given the successor's computed dates, compute the latest date the predecessor
        /// can finish given one link. predDurSecs = duration of the predecessor task in seconds.
        /// </summary>
        private static DateTime LateFinishConstraint(TaskNode succ, string linkType, double lagDays, int predDurSecs)
        {
            // Mirrors EarlyStartConstraint for the backward pass, producing a latest finish for
            // the predecessor instead of an earliest start for the successor.
            TimeSpan lag = TimeSpan.FromDays(lagDays);
            TimeSpan predDur = TimeSpan.FromSeconds(predDurSecs);

            switch (linkType)
            {
                case "SS": // Start-Start: pred.Finish <= succ.LateStart - lag + predDur
                    return succ.LateStart - lag + predDur;
                case "FF": // Finish-Finish: pred.Finish <= succ.LateFinish - lag
                    return succ.LateFinish - lag;
                case "SF": // Start-Finish: pred.Finish <= succ.LateFinish - lag + predDur
                    return succ.LateFinish - lag + predDur;
                default: // FS: pred.Finish <= succ.LateStart - lag
                    // Example: the successor's late start is day 8 and the lag 1 day, so the
                    // predecessor must finish by day 7.
                    return succ.LateStart - lag;
            }
        }

        // ----------------------------------------------------------------
        // Link parsing helpers.
        // ----------------------------------------------------------------

        private static List<string> ParseLinkIds(string raw)
        {
            // Example: "A[FS+2], B" becomes "A, B" after stripping, giving ["A", "B"]. An unclosed
            // '[' stops the stripping and the rest stays in the text that is split.
            if (string.IsNullOrEmpty(raw)) return new List<string>();

            // Strip bracket content first so only the IDs remain for the split.
            int b = raw.IndexOf('[');
            while (b >= 0)
            {
                int e = raw.IndexOf(']', b);
                if (e < 0) break;
                raw = raw.Remove(b, e - b + 1);
                b = raw.IndexOf('[');
            }

            var result = new List<string>();
            foreach (string part in raw.Split(','))
            {
                string id = part.Trim();
                if (!string.IsNullOrEmpty(id))
                    result.Add(id);
            }
            return result;
        }

        /// <summary>
        /// Parse link type and lag days from a successors string like "TASKID[FS+2.5], TASK2[SS]".
        /// Returns FS / 0 lag if no type is specified (backward-compatible with legacy ID-only format).
        /// </summary>
        private static void ParseLinkTypeFromRaw(string successorsRaw, string successorId, out string linkType, out double lagDays)
        {
            linkType = "FS";
            lagDays = 0.0;

            // Finds the first place, ignoring case, where the ID is followed directly by '['; an
            // ID listed without brackets keeps FS and zero lag.
            int open = successorsRaw.IndexOf(successorId + "[", StringComparison.OrdinalIgnoreCase);
            if (open < 0) return;

            open += successorId.Length + 1;
            int close = successorsRaw.IndexOf(']', open);
            // Empty brackets "[]" leave the defaults.
            if (close <= open) return;

            string qualifier = successorsRaw.Substring(open, close - open);
            // "FS+2.5" gives type "FS" and lag 2.5; "SS" leaves an empty remainder that fails to
            // parse, so lag is 0. A one-character qualifier keeps FS and 0.
            if (qualifier.Length >= 2)
            {
                linkType = qualifier.Substring(0, 2).ToUpperInvariant();
                if (!double.TryParse(qualifier.Substring(2), NumberStyles.Float, CultureInfo.InvariantCulture, out lagDays))
                    lagDays = 0.0;
            }
        }

        // ----------------------------------------------------------------
        // Database write-back.
        // ----------------------------------------------------------------

        /// <summary>
        /// Writes calculated CPM results (dates, float, critical flag) back to the database.
        /// </summary>
        private void WriteCpmResultsToDb(ProjectTaskSet pts, CpmResult result)
        {
            // Dates holds every task that passed the forward pass; this is never reached on a
            // cycle, since RunCPM returns first.
            foreach (var kv in result.Dates)
            {
                string guid = kv.Key;
                CpmDates dates = kv.Value;
                double totalFloat;
                totalFloat = result.FloatDays.TryGetValue(guid, out var fd) ? fd : 0.0;
                int isCriticalInt = result.Critical.Contains(guid) ? 1 : 0;

                // Date literals come from the shared Globals helper so their format matches what
                // the database connection expects.
                string sEarlyStart = Globals.BuildSQLQueryDateTimeString(GlobalVars, dates.EarlyStart, true);
                string sEarlyFinish = Globals.BuildSQLQueryDateTimeString(GlobalVars, dates.EarlyFinish, true);
                string sLateStart = Globals.BuildSQLQueryDateTimeString(GlobalVars, dates.LateStart, true);
                string sLateFinish = Globals.BuildSQLQueryDateTimeString(GlobalVars, dates.LateFinish, true);

                // Invariant culture keeps '.' as the decimal separator in the SQL regardless of
                // the user's locale.
                string sFloat = totalFloat.ToString("F6", CultureInfo.InvariantCulture);
                string sGuid = guid.Replace("'", "''");

                string sql =
                    "UPDATE ProjectTasks SET " +
                    "EarlyStart = " + sEarlyStart + ", " +
                    "EarlyFinish = " + sEarlyFinish + ", " +
                    "LateStart = " + sLateStart + ", " +
                    "LateFinish = " + sLateFinish + ", " +
                    "TotalFloat = " + sFloat + ", " +
                    "IsCritical = " + isCriticalInt + " " +
                    "WHERE GUID = '" + sGuid + "'";

                // Each task is updated with its own statement; there is no surrounding transaction
                // in this method.
                pts.ExecuteSql(sql);
            }
        }
    }
}
