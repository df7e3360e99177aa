/*
 * Checks the filters of the read-only "ideas" tool and passes one to five project ids, plus an
 * optional hours or percent goal, to AiIdeaEngine.RunMany. ReadDiagnosisGraph builds the
 * per-project grid: it confirms the project exists, reads its task rows with a single
 * parameterised query, and matches assigned names against the Users directory. Task names and
 * people are masked by visibility and by the context's exclusion settings. The rest is static
 * configuration shared across the partial class: regexes, limits, table lists that pair a table
 * with a key column and a label, and small data-holder classes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace cysafen
{
    public static partial class AiToolSet
    {
        // One read-only AI tool: "ideas" for one to five projects. Only GoalHours or
        // GoalPercent narrows the proposals, and a goal works on one project only.
        internal static object RunIdeasView(AiToolContext ctx, Dictionary<string, object> A)
        {
            GetEntity(ctx, "ProjectTasks");
            List<string> lProjectIds = new List<string>();
            // How many ProjectId filters the user gave, whatever operator they used.
            int iProjectFilters = 0;
            Dictionary<string, object> goal = new Dictionary<string, object>();
            foreach (object oFilter in List(A, "filters"))
            {
                Dictionary<string, object> f = oFilter as Dictionary<string, object>;
                // Underscores and spaces are removed before matching, so "Project_Id" or "project
                // id" also count as ProjectId. A non-dictionary filter leaves sField empty and
                // falls through to the generic rejection at the end of the loop.
                string sField = f == null ? "" : Convert.ToString(f.ContainsKey("field") ? f["field"] : "")
                    .Replace("_", "").Replace(" ", "");
                // This is an exact "=" check on the op, and it is used for both ProjectId and goal
                // filters.
                bool bProjectOp = f != null && Convert.ToString(f.ContainsKey("op") ? f["op"] : "") == "=";
                if (f != null && string.Equals(sField, "ProjectId", StringComparison.OrdinalIgnoreCase))
                {
                    // Trace: two "=" filters give count 2 and two ids. One "in" filter sets the
                    // count to 99, and any later "=" only raises it further, so the check after
                    // the loop rejects the call.
                    iProjectFilters += 1;
                    if (bProjectOp)
                        lProjectIds.Add(Str(f, "value").Trim());
                    else
                        iProjectFilters = 99; // any non = project filter: the ids cannot be trusted whole
                    continue;
                }
                if (f != null && (string.Equals(sField, "GoalHours", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(sField, "GoalPercent", StringComparison.OrdinalIgnoreCase)))
                {
                    string sGoalField = sField.Equals("GoalHours", StringComparison.OrdinalIgnoreCase)
                        ? "GoalHours" : "GoalPercent";
                    // A second goal of either kind is rejected, whichever order the filters come
                    // in.
                    if (goal.Count > 0)
                        throw new AiToolError("The ideas view takes one goal: GoalHours or GoalPercent, not both and not twice.");
                    // op "=" only, like every ProjectId pin. A quoted value still parses (InvariantCulture).
                    double dGoalValue;
                    // The op is checked only after the field is known to be a goal, so a goal with
                    // "<" gets the goal-specific message.
                    object goalRaw = f.ContainsKey("value") ? f["value"] : null;
                    if (!bProjectOp)
                        throw new AiToolError("A goal filter uses the operator = (for example {\"field\":\"" + sGoalField
                            + "\",\"op\":\"=\",\"value\":40}).");
                    // The value goes through an invariant-culture string, so 40, "40" and "4e1"
                    // all give 40. A missing value, null, zero, a negative number, NaN or infinity
                    // is rejected.
                    if (goalRaw == null || !double.TryParse(Convert.ToString(goalRaw, CultureInfo.InvariantCulture),
                            NumberStyles.Float, CultureInfo.InvariantCulture, out dGoalValue)
                        || double.IsNaN(dGoalValue) || double.IsInfinity(dGoalValue) || dGoalValue <= 0d)
                        throw new AiToolError(sGoalField + " must be a positive number.");
                    // For example 99.9 passes and 100 fails, because cutting the whole critical
                    // path is not a goal.
                    if (sGoalField == "GoalPercent" && dGoalValue >= 100d)
                        throw new AiToolError("GoalPercent must be under 100: it is the share of the critical path to cut.");
                    goal[sGoalField] = dGoalValue;
                    continue;
                }
                // This is a substring test, so any remaining field whose name contains "date",
                // "finish" or "end" gets this message rather than the generic one below.
                if (f != null && (sField.IndexOf("date", StringComparison.OrdinalIgnoreCase) >= 0
                    || sField.IndexOf("finish", StringComparison.OrdinalIgnoreCase) >= 0
                    || sField.IndexOf("end", StringComparison.OrdinalIgnoreCase) >= 0))
                    throw new AiToolError("A date goal is not supported: the date model does not cover"
                        + " duration and assignment changes. Give the goal in hours (GoalHours) or as a"
                        + " percent of the critical path (GoalPercent).");
                throw new AiToolError("The ideas view takes only the filter ProjectId and one goal filter"
                    + " (GoalHours or GoalPercent). Remove the other filters.");
            }
            // This rejects a call with no ProjectId filter at all, and one where any ProjectId
            // filter used an operator other than "=".
            if (iProjectFilters >= 99 || lProjectIds.Count == 0 || lProjectIds.Count != iProjectFilters)
                throw new AiToolError("The ideas view needs one to " + 5
                    + " filters ProjectId = <the project's id> (ids from get_schema's selected record or find_entities).");
            // Six or more ids are turned away here. The lower bound is enforced by the check
            // above.
            if (lProjectIds.Count > 5)
                throw new AiToolError("The ideas view takes at most " + 5
                    + " projects at once; ask again for the others.");
            // Ids were trimmed when collected, and the comparison ignores case, so "ABC-…" and
            // "abc-…" count as the same project.
            if (lProjectIds.Select(i => i.ToLowerInvariant()).Distinct().Count() != lProjectIds.Count)
                throw new AiToolError("The same project is named twice. Give each ProjectId once.");
            // One goal belongs to one project.
            if (lProjectIds.Count > 1 && goal.Count > 0)
                throw new AiToolError("A goal (GoalHours or GoalPercent) works on one project: give exactly one ProjectId with it.");
            // The ids keep the order the user gave. The goal dictionary is either empty or holds
            // exactly one key, GoalHours or GoalPercent.
            return AiIdeaEngine.RunMany(ctx, lProjectIds, goal);
        }
        // First provider entity named ResourceLoad.
        internal static void FindResourceLoadProvider(AiToolContext ctx,
            out IAiDataProvider Owner, out AiProviderEntity Entity)
        {
            // If no entity matches, both outputs stay null, so callers must check them before use.
            Owner = null;
            Entity = null;
            foreach (ProviderHit hE in ProviderEntities(ctx))
            {
                // The name comparison ignores case, and the first hit in ProviderEntities order
                // wins.
                if (!string.Equals(hE.Entity.Name, "ResourceLoad", StringComparison.OrdinalIgnoreCase)) continue;
                Owner = hE.Owner; Entity = hE.Entity; return;
            }
        }
        // Assemble the diagnosis grid for one project; never a whole task row.
        internal static AiDiagnosisGraph ReadDiagnosisGraph(AiToolContext ctx, string sProjectId)
        {
            // Everything that reaches the SQL is a verified id, checked before the first read.
            if (!GuidRx.IsMatch(sProjectId ?? ""))
                throw new AiToolError("ProjectId must be a project id, as find_entities or get_schema gives it.");
            GetEntity(ctx, "Projects");
            GetEntity(ctx, "ProjectTasks");
            // The project's existence and name are looked up through the general QueryRows path
            // with a single Id = filter, before any raw SQL runs.
            Dictionary<string, object> sIdent = new Dictionary<string, object>{
                { "entity", "Projects" },
                { "fields", new List<object> { "Name" } },
                { "limit", 1 },
                { "filters", new List<object> { new Dictionary<string, object> {
                    { "field", "Id" }, { "op", "=" }, { "value", sProjectId } } } }
            };
            // The result is cast to a dictionary holding a row list under "rows". A different
            // shape would throw an InvalidCastException here.
            List<Dictionary<string, object>> idRows =
                (List<Dictionary<string, object>>)((Dictionary<string, object>)QueryRows(ctx, sIdent))["rows"];
            // An unknown id stops the call before the task query is sent.
            if (idRows.Count == 0)
                throw new AiToolError("No project found with that id.");

            // When resources are excluded, the SQL selects NULL instead of Usernames, so no
            // assigned names leave the database. This also skips the Users read below.
            bool bWithholdAssign = AiModelSet.HasExclusionFlag(ctx.ExclusionFlags, AiModelSet.EF_RESOURCES);
            // This is a static counter, raised once for each task query.
            AiDiagnosis.TaskReads++;
            // TOP asks for one row more than the limit so overflow can be detected: with a limit
            // of 500, a 501st row proves the project is too large. The only value concatenated
            // into the SQL is that integer. The project id is bound as the ? parameter. The ap and
            // sm columns are computed as 0 or 1 flags for "AssignPerc is non-blank" and "Summary >
            // 0".
            DataTable tk = ExecSql(ctx, "SELECT TOP " + (AiToolSet.MaxSnapshotRows + 1) + " CAST(GUID AS nvarchar(36)) AS g, Name, Duration, ActualWork, "
                + "RemainingDuration, CAST(Successors AS nvarchar(max)) AS s, CAST(SubsystemID AS nvarchar(36)) AS sub, "
                + (bWithholdAssign
                    ? "CAST(NULL AS nvarchar(max))" // excluded (resource)
                    : "CAST(Usernames AS nvarchar(max))")
                + " AS u, CASE WHEN LEN(ISNULL(CAST(AssignPerc AS nvarchar(max)), '')) > 0 THEN 1 ELSE 0 END AS ap, "
                + "CASE WHEN Summary > 0 THEN 1 ELSE 0 END AS sm, StartDate, FinishDate, Completed "
                + "FROM ProjectTasks WHERE ProjectID = ?", new List<object> { sProjectId });
            if (tk.Rows.Count > AiToolSet.MaxSnapshotRows)
                throw new AiToolError("This project is too large to diagnose in one piece: it holds more than "
                    + AiToolSet.MaxSnapshotRows + " tasks.");
            // The project name comes from the QueryRows lookup, not from the task rows. It is
            // cleaned once and copied into both the grid and its inner graph G.
            AiDiagnosisGraph grid = new AiDiagnosisGraph
            {
                ProjectId = sProjectId,
                ProjectName = AiProposalImpact.CleanName(Convert.ToString(idRows[0]["Name"],
                    CultureInfo.InvariantCulture)),
                AssignmentsWithheld = bWithholdAssign
            };
            grid.G.ProjectId = grid.ProjectId;
            grid.G.ProjectName = grid.ProjectName;
            // Rows with a null or empty id are dropped here, and the main loop below skips them
            // the same way.
            List<string> taskIds = tk.Rows.Cast<DataRow>()
                .Select(r => Convert.ToString(r["g"], CultureInfo.InvariantCulture))
                .Where(s => !string.IsNullOrEmpty(s)).ToList();
            HashSet<string> visible = VisibleProjectTaskIds(ctx, taskIds);

            // Directory, read only when the assignment feed is visible and names someone.
            Dictionary<string, Tuple<string, bool>> dirByName =
                new Dictionary<string, Tuple<string, bool>>(StringComparer.OrdinalIgnoreCase);
            // The whole Users table is read only if some task row has a non-blank Usernames value.
            if (!bWithholdAssign && tk.Rows.Cast<DataRow>().Any(r => r["u"] != DBNull.Value
                    && Convert.ToString(r["u"], CultureInfo.InvariantCulture).Trim().Length > 0))
            {
                DataTable du = ExecSql(ctx,
                    "SELECT CAST(GUID AS nvarchar(36)) AS g, [User] AS n, Workgroup AS w FROM Users", new List<object>());
                foreach (DataRow r in du.Rows)
                {
                    // Users with a blank name are ignored, since they cannot match any assigned
                    // name.
                    string n = r["n"] == DBNull.Value ? "" : Convert.ToString(r["n"], CultureInfo.InvariantCulture).Trim();
                    if (n.Length == 0) continue;
                    bool isGroup = AiProposalImpact.Truthy(r["w"]);
                    Tuple<string, bool> pPrev;
                    // Two entries with one name: a person wins the name tie over a group.
                    if (!dirByName.TryGetValue(n, out pPrev) || (pPrev.Item2 && !isGroup))
                        dirByName[n] = Tuple.Create(Convert.ToString(r["g"], CultureInfo.InvariantCulture), isGroup);
                }
            }
            // A null allow-list means no restriction, and every resolved person counts as in scope
            // below.
            HashSet<string> allowUsers = ctx.AllowedUserIds == null ? null
                : new HashSet<string>(ctx.AllowedUserIds, StringComparer.OrdinalIgnoreCase);

            foreach (DataRow r in tk.Rows)
            {
                string id = Convert.ToString(r["g"], CultureInfo.InvariantCulture);
                if (string.IsNullOrEmpty(id)) continue; // nothing the engine can use
                bool isVisible = visible.Contains(id);
                string rawName = r["Name"] == DBNull.Value ? "" : Convert.ToString(r["Name"], CultureInfo.InvariantCulture);
                // Missing or unparseable numbers become 0 through DiagNumber. Duration and
                // ActualWork are stored in the node unconverted.
                double dur = DiagNumber(r["Duration"]);
                double actual = DiagNumber(r["ActualWork"]);
                double rem = DiagNumber(r["RemainingDuration"]);
                // A task the user cannot see keeps its id in the graph with a blank name.
                AiProposalImpact.Node node = new AiProposalImpact.Node
                {
                    Key = id,
                    Name = isVisible ? rawName : "",
                    Dur = dur,
                    Actual = actual,
                    Succ = AiProposalImpact.ParseEntries(r["s"] == DBNull.Value ? ""
                        : Convert.ToString(r["s"], CultureInfo.InvariantCulture)),
                    Sub = r["sub"] == DBNull.Value ? "" : Convert.ToString(r["sub"], CultureInfo.InvariantCulture)
                };
                // Nodes are keyed by task id, so a repeated id overwrites the earlier node and its
                // facts.
                grid.G.Nodes[id] = node;
                AiDiagTaskFacts ft = new AiDiagTaskFacts
                {
                    Visible = isVisible,
                    DisplayName = isVisible ? AiProposalImpact.CleanName(rawName) : "(a task you cannot see)",
                    ByPercent = Convert.ToInt32(r["ap"], CultureInfo.InvariantCulture) == 1,
                    Summary = Convert.ToInt32(r["sm"], CultureInfo.InvariantCulture) == 1,
                    Completed = AiProposalImpact.Truthy(r["Completed"]),
                    RemainingHours = Math.Max(0.0, rem) / 3600.0,
                    Start = DiagDate(r["StartDate"]),
                    Finish = DiagDate(r["FinishDate"])
                };
                if (!bWithholdAssign && r["u"] != DBNull.Value)
                {
                    HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    // Usernames is split on commas, and each piece is trimmed. Empty pieces are
                    // skipped, so "Ann, ,Bob" yields Ann and Bob.
                    foreach (string nm in Convert.ToString(r["u"], CultureInfo.InvariantCulture)
                        .Split(',').Select(x => x.Trim()).Where(x => x.Length > 0))
                    {
                        // "Ann, ann" yields a single entry, because the seen set ignores case.
                        if (!seen.Add(nm)) continue; // a name counts once per task
                        Tuple<string, bool> hit;
                        AiDiagEntry en = new AiDiagEntry { RawName = nm };
                        if (dirByName.TryGetValue(nm, out hit))
                        {
                            en.Id = hit.Item1;
                            en.IsGroup = hit.Item2;
                            en.Resolved = true;
                            // Groups are always in scope. A person is in scope when there is no
                            // allow-list or when their directory id is on it.
                            en.InScope = en.IsGroup || allowUsers == null || allowUsers.Contains(en.Id);
                            // Out-of-scope people get a fixed placeholder even when aliasing is
                            // on. Otherwise the name is either aliased or cleaned.
                            en.DisplayName = !en.InScope ? "(a person you cannot see)"
                                : (ctx.ExcludeUserNames ? ctx.AliasFor(nm) : AiProposalImpact.CleanName(nm));
                        }
                        else
                        {
                            // A name with no directory match still appears, aliased or cleaned,
                            // and it flags the whole task as having an unresolved assignment.
                            en.Resolved = false;
                            ft.AssignedUnresolved = true;
                            en.DisplayName = ctx.ExcludeUserNames ? ctx.AliasFor(nm) : AiProposalImpact.CleanName(nm);
                        }
                        ft.Assigned.Add(en);
                    }
                }
                grid.Facts[id] = ft;
            }
            return grid;
        }
        /// <summary>
        /// Nulls, DBNull and any value whose invariant-culture text does not parse all become 0.
        /// For example, "1,5" gives 0, not 1.5.
        /// </summary>
        private static double DiagNumber(object o)
        {
            if (o == null || o == DBNull.Value) return 0.0;
            double d;
            return double.TryParse(Convert.ToString(o, CultureInfo.InvariantCulture),
                NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0.0;
        }
        private static DateTime? DiagDate(object o)
        {
            // Only real DateTime values after the year 1900 are kept. Strings, DBNull and
            // placeholder dates at or before 1900 become null.
            return (o is DateTime && ((DateTime)o).Year > 1900) ? (DateTime?)((DateTime)o) : null;
        }

        /// <summary>
        /// This is an unanchored 8-4-4-4-12 hex pattern, so it finds an id anywhere inside a longer
        /// text.
        /// </summary>
        private static readonly Regex IdInText =
            new Regex("[0-9A-Fa-f]{8}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{12}");
        public static int ResultCharBudget = 0;
        /// <summary>
        /// "Month(StartDate)" gives group 1 "Month" and group 2 "StartDate". Other part names and
        /// bare field names do not match.
        /// </summary>
        private static readonly Regex DatePartRx =
            new Regex("^(Year|Quarter|Month|Week|Day)\\((.+)\\)$", RegexOptions.IgnoreCase);
        /// <summary>
        /// This matches a time part that ends in a zone marker, such as "T10:00Z", " 10:00+02:00"
        /// or "T10:00-0500".
        /// </summary>
        private static readonly Regex OffsetRx =
            new Regex("[T ].*(Z|[+-]\\d{2}:?\\d{2})$", RegexOptions.IgnoreCase);
        /// <summary>
        /// The pattern is anchored and needs exactly 36 characters, each a hex digit or a dash,
        /// with no fixed dash positions.
        /// </summary>
        private static readonly Regex GuidRx = new Regex("^[0-9A-Fa-f\\-]{36}$");
        /// <summary>
        /// These are the nine operator strings, checked as exact text.
        /// </summary>
        private static readonly string[] Ops = new string[] { "=", "!=", "<", "<=", ">", ">=", "in", "contains", "is_null" };
        private static readonly string[] StructuredArgs = new string[] { "filters", "numerator_filters", "having", "metrics",
            "group_by", "fields", "types", "period_a", "period_b", "compare", "query" };
        /// <summary>
        /// This tests shape only: a string like "9999-99-99" also matches.
        /// </summary>
        private static readonly Regex DateOnlyRx = new Regex("^\\d{4}-\\d{2}-\\d{2}$");
        private static readonly string[] SearchStopWords = new string[] { "the", "are", "and", "for", "has", "have", "how",
            "many", "much", "what", "which", "who", "per", "with", "from", "show", "rising", "falling", "increasing",
            "decreasing", "going", "up", "down", "most", "least", "all", "any", "was", "were", "last", "this", "that",
            "our", "your", "my" };
        /// <summary>
        /// This matches "working days", "business day", "weekdays" and "week day", ignoring case.
        /// </summary>
        private static readonly Regex WeekdayWordsRx =
            new Regex("\\b(working|business|week)\\s*days?\\b", RegexOptions.IgnoreCase);
        public static int MaxExportRows = 50000;
        public static int ConfirmExportRows = 10000;
        /// <summary>
        /// 20971520 bytes is 20 × 1024 × 1024, so the file limit is 20 MiB.
        /// </summary>
        public static int MaxExportFileBytes = 20971520;
        private static readonly string[] ExportFormats = new string[] { "xlsx", "csv", "md" };
        private static readonly string[] ReservedFileNames = new string[] { "CON", "PRN", "AUX", "NUL", "COM1", "COM2",
            "COM3", "COM4", "LPT1", "LPT2", "LPT3" };
        /// <summary>
        /// The name after "called", "named", "titled", "name it" or "call it" lands in exactly one
        /// of four groups. These are straight double quotes (1), curly quotes (2), single quotes
        /// (3), or an unquoted run (4) of up to 60 letters, digits, spaces, underscores or dashes.
        /// The unquoted run is lazy and stops before punctuation or the end. For example, "called
        /// Phase 2." gives group 4 "Phase 2".
        /// </summary>
        private static readonly Regex CalledRx = new Regex(
            "\\b(?:called|named|titled|name it|call it)\\s+(?:it\\s+)?(?:\"([^\"]{1,60})\"|\\u201c([^\\u201d]{1,60})\\u201d|'([^']{1,60})'|([A-Za-z0-9][A-Za-z0-9 _\\-]{0,59}?)(?=\\s*(?:[.!?,;]|$)))",
            RegexOptions.IgnoreCase);
        /// <summary>
        /// This matches a whole id phrase as one span: an optional lead-in such as ", with the task
        /// ids:", then one or more 36-character ids joined by commas, "and" or "&amp;", with
        /// optional parentheses around them.
        /// </summary>
        private static readonly Regex IdInTextRx = new Regex(
            "(?:[,;]?\\s*\\(?\\s*(?:with|having|has|and|for|of)?\\s*(?:the\\s+)?(?:(?:record|task|project|user|client)\\s+)?(?:ids?|identifiers?)\\b\\s*[:=]?\\s*)?\\(?\\s*[0-9A-Fa-f]{8}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{12}(?:\\s*(?:,|and|&)\\s*[0-9A-Fa-f]{8}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{12})*\\s*\\)?",
            RegexOptions.IgnoreCase);
        /// <summary>
        /// An id may carry a bracketed link type and a signed lag. "&lt;id&gt;[SS+2.5]" gives group
        /// 1 the id, group 3 "SS" and group 4 "+2.5". A bare id leaves groups 2 to 4 empty.
        /// </summary>
        private static readonly Regex LinkRx = new Regex(
            "^([0-9A-Fa-f-]{36})(\\[(FS|SS|FF|SF)([+-][0-9]+(?:\\.[0-9]+)?)?\\])?$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Each entry holds three strings: a table name, the column in it that points to the
        /// record, and a readable plural label. The same layout is used by every table list that
        /// follows.
        /// </summary>
        private static readonly string[][] DependentTables = new string[][] {
            new string[] { "Tasks", "ProjectTaskID", "time logs" },
            new string[] { "Materials", "ProjectTaskID", "materials" },
            new string[] { "Expenses", "ProjectTaskID", "expenses" },
            new string[] { "ExpenseTemplates", "ProjectTaskID", "expense templates" },
            new string[] { "Forums", "ProjectTaskID", "forum posts" },
            new string[] { "BarcodePfx", "ProjectTaskID", "barcode prefixes" },
            new string[] { "TLHistory", "ProjectTaskID", "time log history" },
            new string[] { "Invoices", "TaskUID", "invoices" },
            new string[] { "TaskHistory", "TaskID", "task history" },
            new string[] { "Timephased", "TaskID", "timephased data" } };
        /// <summary>
        /// These three tables use a generic ObjectID column rather than a task-specific one.
        /// </summary>
        private static readonly string[][] BlockingTables = new string[][] {
            new string[] { "Assignments", "ObjectID", "assignment records" },
            new string[] { "Favorites", "ObjectID", "favorites" },
            new string[] { "OrgObjects", "ObjectID", "organization links" } };
        private static readonly string[][] SubprojectDetach = new string[][] {
            new string[] { "Tasks", "SubsystemID", "time logs" },
            new string[] { "ProjectTasks", "SubsystemID", "tasks" },
            new string[] { "Expenses", "SubsystemID", "expenses" },
            new string[] { "Subsystems", "ParentUID", "child subprojects" },
            new string[] { "TLHistory", "SubsystemID", "time log history" },
            new string[] { "TaskHistory", "SubsystemID", "task history" } };
        private static readonly string[][] SubprojectBlock = new string[][] {
            new string[] { "Categories", "SubsystemID", "categories" },
            new string[] { "ExpenseTemplates", "SubsystemID", "expense templates" },
            new string[] { "Milestones", "SubsystemID", "milestones" },
            new string[] { "QuickPicks", "SubsystemID", "quick picks" },
            new string[] { "TaskCounts", "SubsystemID", "task counts" },
            new string[] { "Favorites", "ObjectID", "favorites" },
            new string[] { "Assignments", "ObjectID", "assignment records" },
            new string[] { "OrgObjects", "ObjectID", "organization links" } };
        private static readonly string[][] ProjectCascade = new string[][] {
            new string[] { "Subsystems", "ProjectUID", "subprojects" },
            new string[] { "ProjectTasks", "ProjectID", "tasks" },
            new string[] { "Expenses", "ProjectUID", "expenses" },
            new string[] { "BillingRates", "ProjectID", "billing rates" },
            new string[] { "OrgObjects", "ObjectID", "organization links" } };
        private static readonly string[][] ProjectDetach = new string[][] {
            new string[] { "Tasks", "ProjectID", "time logs" },
            new string[] { "Materials", "ProjectID", "materials" },
            new string[] { "TLHistory", "ProjectID", "time log history" },
            new string[] { "TaskHistory", "ProjectID", "task history" },
            new string[] { "Timephased", "ProjectID", "timephased data" } };
        private static readonly string[][] ProjectSubprojectDetach = new string[][] {
            new string[] { "Tasks", "SubsystemID", "time logs" },
            new string[] { "TLHistory", "SubsystemID", "time log history" },
            new string[] { "TaskHistory", "SubsystemID", "task history" } };
        private static readonly string[][] ProjectBlock = new string[][] {
            new string[] { "Categories", "ProjectID", "categories" },
            new string[] { "Milestones", "ProjectID", "milestones" },
            new string[] { "WorkOrders", "ProjectID", "work orders" },
            new string[] { "Proposals", "ProjectID", "proposals" },
            new string[] { "ContractMods", "ProjectID", "contract modifications" },
            new string[] { "ContractModEmpls", "ProjectID", "contract modification employees" },
            new string[] { "ContractModOdcs", "ProjectID", "contract modification costs" },
            new string[] { "OptionYears", "ProjectID", "option years" },
            new string[] { "Manifests", "ProjectID", "manifests" },
            new string[] { "ManifestItems", "ProjectID", "manifest items" },
            new string[] { "QuickPicks", "ProjectID", "quick picks" },
            new string[] { "ResAllocation", "ProjectID", "resource allocations" },
            new string[] { "ProjectControl", "ProjectID", "project control rows" },
            new string[] { "BarcodePfx", "ProjectID", "barcode prefixes" },
            new string[] { "BarcodeReq", "ProjectID", "barcode rules" },
            new string[] { "TaskCounts", "ProjectID", "task counts" },
            new string[] { "Invoices", "ProjectUID", "invoices" },
            new string[] { "ExpenseTemplates", "ProjectUID", "expense templates" },
            new string[] { "Favorites", "ObjectID", "favorites" },
            new string[] { "Assignments", "ObjectID", "assignment records" } };
        /// <summary>
        /// This list is static, so it is shared by every call in the process. It starts empty.
        /// </summary>
        private static readonly List<IAiDataProvider> Providers = new List<IAiDataProvider>();
        /// <summary>
        /// "sum: Hours" gives group 1 "sum" and group 2 "Hours". The space after the colon is
        /// optional, and case is ignored.
        /// </summary>
        private static readonly Regex ProviderMetricRx =
            new Regex("^(sum|avg|min|max|count_distinct):\\s*(.+)$", RegexOptions.IgnoreCase);
        private static readonly string[] MeasureOnlyArgs = new string[] { "group_by", "having", "trend", "numerator_filters" };

        /// <summary>
        /// This describes one grouping column: either a field or a date part such as Month(...),
        /// with its label and expression.
        /// </summary>
        private class GroupSpec
        {
            public string Label;
            public string Expr;
            public AiField Field;
            public bool IsDatePart;
        }

        /// <summary>
        /// This holds the result of an aggregation: the group specs, the metric names, the key rows
        /// and value rows, and whether the output was cut short.
        /// </summary>
        private class AggResult
        {
            public List<GroupSpec> Groups;
            public bool Truncated;
            public List<List<object>> Keys = new List<List<object>>();
            public List<List<object>> Values = new List<List<object>>();
            public List<string> MetricNames = new List<string>();
        }

        /// <summary>
        /// This gathers the arguments of one aggregate request so they can be passed around
        /// together.
        /// </summary>
        private class AggCall
        {
            public AiEntity E;
            public List<string> Metrics;
            public List<object> RawGroups;
            public List<object> Filters;
            public List<object> NumFilters;
            public List<object> Having;
            public string OrderBy;
            public bool bTrend;
            public string sTrendPart;
        }

        /// <summary>
        /// This collects the parts of a row query: the entity, the chosen and computed fields, the
        /// where and order text, and its parameter list.
        /// </summary>
        private class RowsQuery
        {
            public AiEntity E;
            public List<AiField> Fields;
            public List<AiField> Computed = new List<AiField>();
            public bool bAllFields;
            public List<object> P;
            public string sWhere;
            public string sOrder;
            public bool bHiddenKey;
        }

        /// <summary>
        /// This describes one write step. It defaults to Mode "set", SetDate DateTime.MinValue,
        /// AdjMul 1, AdjAdd 0 and empty text and lists.
        /// </summary>
        private class WriteOp
        {
            public int Index;
            public AiWriteProperty Prop;
            public int AddDays;
            public bool BoolValue;
            public double AdjAdd;
            public object Value;
            public Dictionary<string, object> Scope;
            public string Mode = "set";
            public DateTime SetDate = DateTime.MinValue;
            public string AdjMode = "";
            public double AdjMul = 1d;
            public List<LinkTarget> Links = new List<LinkTarget>();
            public List<string> Ids = new List<string>();
            /// <summary>
            /// Id-to-name lookups here ignore case.
            /// </summary>
            public Dictionary<string, string> IdNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public List<string> UnknownNames = new List<string>();
            public string TargetProjectId = "";
            public string TargetName = "";
            public string ValueText = "";

            /// <summary>
            /// A single link to another task. Type defaults to "FS", one of the four link types
            /// LinkRx accepts.
            /// </summary>
            public class LinkTarget
            {
                public string Id;
                public string Name;
                public string ProjectId;
                public bool HasSuffix;
                public bool Completed;
                public bool Summary;
                public double Lag;
                public DateTime Modified;
                public string Type = "FS";
            }
        }

        /// <summary>
        /// This is a snapshot of one task as read for a write. Its text fields start as empty
        /// strings rather than null.
        /// </summary>
        public class AiWriteRowData
        {
            public string Id;
            public string Name;
            public string ProjectId;
            public string ProjectName;
            public DateTime Modified;
            public int Percent;
            public bool Completed;
            public bool Summary;
            public bool NeverAllowAi;
            public double ActualHours;
            public DateTime Start;
            public DateTime Finish;
            public DateTime Due;
            public double PlannedHours;
            public bool Billable;
            public bool HasAssignPerc;
            public string CategoryId = "";
            public string SubprojectId = "";
            public List<string> AssignedIds = new List<string>();
            public string PredecessorsText = "";
            public string SuccessorsText = "";
            public string Description = "";
            public string Status = "";
        }

        /// <summary>
        /// This is the per-record tally of related rows: the groups, plus counts and blocking
        /// reasons keyed case-insensitively.
        /// </summary>
        internal class DependentFacts
        {
            public List<AiDependentGroup> Groups = new List<AiDependentGroup>();
            public Dictionary<string, int> Count = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            public Dictionary<string, string> Blocking = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// This is the identity of one record with its project and modified time. Its string fields
        /// default to empty.
        /// </summary>
        private class EntRow
        {
            public DateTime Modified;
            public bool NeverAllowAi;
            public string Id = "";
            public string Name = "";
            public string ProjectId = "";
            public string ProjectName = "";
        }

        private class ProjInfo
        {
            public string Id = "";
            public string Name = "";
        }

        /// <summary>
        /// A single filter aimed at a provider field: the field, the operator and the value.
        /// </summary>
        private class ProviderFilter
        {
            public AiProviderField F;
            public string Op;
            public object Value;
        }
    }
}
