/*
 * Checks requests from an AI tool against the database and turns them into proposal rows: deletes
 * of projects or subprojects, and split, copy or create jobs. For a delete, the code reads the
 * rows in scope and skips those that refuse AI or are still in use. For each remaining row it
 * gathers the linked rows to detach or delete and writes the summary the user confirms. Counters
 * passed by reference cap detached and cascaded rows across calls that share them. Create-type
 * jobs are normalized per operation and sent to the split, copy or create builder, which all share
 * one created count capped at 25.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace cysafen
{
    public static partial class AiToolSet
    {
        // the linked records a set of owners has, most first; an owner
        // already over the cap loads one past it, so the count stays true
        // while the process that talks to AI systems holds cap + 1 of
        // them at most
        static List<AiDependentGroup> LoadRefs(AiToolContext ctx,
            string[][] Specs, List<string> OwnerIds, ref int nTotal)
        {
            // Groups are keyed by table, column and owner id, so each owner gets at most one group
            // per spec.
            List<AiDependentGroup> G = new List<AiDependentGroup>();

            // With no owners an empty IN () list would be built, so an empty list returns at once.
            if (OwnerIds.Count == 0) return G;

            // One placeholder per owner; the owner ids go in as parameters in the same order.
            string sList = string.Join(",", OwnerIds.Select(x => "?"));

            foreach (string[] T in Specs)
            {
                // Each spec is table name, owner column, plural label; the query reads at most cap
                // + 1 rows per spec, enough to see that the cap is passed.
                DataTable t = Exec(ctx,
                    "SELECT TOP (" + (MaxDependentRows + 1) + ") " +
                    "CAST(GUID AS nvarchar(36)) AS g, Modified AS m, " +
                    "CAST([" + T[1] + "] AS nvarchar(36)) AS c FROM [" + T[0] + "] " +
                    "WHERE [" + T[1] + "] IN (" + sList + ")",
                    OwnerIds.Cast<object>().ToList());

                foreach (DataRow r in t.Rows)
                {
                    string sFrom = Convert.ToString(r["c"]);

                    // The owner column comes back as text whose case may differ from the given id,
                    // so the match ignores case.
                    AiDependentGroup g = G.FirstOrDefault(x =>
                        x.Table == T[0] && x.Column == T[1] &&
                        string.Equals(x.FromId, sFrom, StringComparison.OrdinalIgnoreCase));

                    if (g == null)
                    {
                        // FromId keeps the caller's spelling of the id rather than the database's,
                        // so later comparisons against OwnerIds stay exact.
                        g = new AiDependentGroup { Table = T[0], Column = T[1],
                            FromId = OwnerIds.First(i => string.Equals(i, sFrom,
                                StringComparison.OrdinalIgnoreCase)) };

                        G.Add(g);
                    }

                    string sId = Convert.ToString(r["g"]);

                    g.RowIds.Add(sId);

                    // A null modified time reads as DateTime.MinValue.
                    g.Modified[sId] = r["m"] == DBNull.Value
                        ? DateTime.MinValue : Convert.ToDateTime(r["m"]);

                    // nTotal runs across every spec and every call that passes the same counter.
                    // With a cap of 100, the 101st row read in total throws, even if it came from
                    // a different table.
                    if (++nTotal > MaxDependentRows)
                        throw new AiToolError("That has more than " + MaxDependentRows +
                            " linked records (time logs and the like), more than one proposal " +
                            "can handle. Tell the user to do this in the grid.");
                }
            }

            return G;
        }

        // counted text per table; a count of one takes the singular name
        static string BlockingText(AiToolContext ctx, string[][] Specs, string sId)
        {
            // Runs one COUNT per spec and keeps only tables with rows, so a subproject with 2
            // tasks and 1 expense gives "2 <tasks>, 1 <expense>" in spec order, and an unused one
            // gives an empty string.
            List<string> L = new List<string>();

            foreach (string[] T in Specs)
            {
                int n = Convert.ToInt32(
                    Exec(ctx, "SELECT COUNT(*) FROM [" + T[0] + "] WHERE [" + T[1] + "] = ?",
                         new List<object> { sId }).Rows[0][0], CultureInfo.InvariantCulture);

                if (n > 0) L.Add(n + " " + (n == 1 ? One(T[2]) : T[2]));
            }

            return string.Join(", ", L);
        }

        // the row a delete removes itself, under the modified time the
        // check read
        static AiDependentGroup SelfGroup(string sTable, EntRow R)
        {
            // Column "GUID" marks this group as the record itself; the delete summary leaves such
            // groups out of its counts.
            return new AiDependentGroup { Table = sTable, Column = "GUID",
                FromId = R.Id, OwnerId = R.Id, Delete = true,
                RowIds = { R.Id }, Modified = { [R.Id] = R.Modified } };
        }

        static string Plural(int n, string sOne, string sMany)
        {
            // Plural(1, "time log stays", "time logs stay") gives "1 time log stays"; 0 and 2 take
            // the second form.
            return n + " " + (n == 1 ? sOne : sMany);
        }

        static void BuildEntityDelete(AiToolContext ctx, AiProposal P, int nIndex,
            string sEntity, Dictionary<string, object> Scope, HashSet<string> Seen,
            ref int nDetachRows, ref int nCascadeRows)
        {
            // Prefix for error messages that point at this operation in the request.
            string sAt = "operations[" + nIndex + "]: ";

            // The rights check runs before any row is read, so a user without the right gets the
            // error even for an empty scope.
            if (!CanDeleteProjects(ctx))
                throw new AiToolError("This user does not hold what deleting " +
                    (sEntity == "Projects" ? "projects" : "subprojects") +
                    " needs (an administrator login and the right \"" +
                    UserSet.UR_NAME_ADMIN_OBJECTS + "\"). Answer in words.");

            bool bProject = sEntity == "Projects";

            foreach (EntRow R in ReadEntityRows(ctx, sEntity, Scope, nIndex,
                "deleting", "deletes"))
            {
                // Seen is shared with the caller, so a record named in two operations of one
                // proposal is refused, not just twice in one scope.
                if (!Seen.Add(sEntity + "|" + R.Id))
                    throw new AiToolError(sAt + "a record is named twice. Put each in one operation.");

                AiProposalRow pr = new AiProposalRow {
                    Entity = sEntity, TaskId = R.Id, TaskName = R.Name,
                    ProjectId = R.ProjectId, ProjectName = R.ProjectName,
                    Property = "Delete", Modified = R.Modified,
                    OperationIndex = nIndex, OldText = bProject ? "project" : "subproject",
                    NewText = "deleted" };

                // The row is added before any checks, so a skipped record still shows in the
                // proposal with its SkipReason.
                P.Rows.Add(pr);

                if (R.NeverAllowAi)
                {
                    pr.SkipReason = "project does not allow AI updates";
                    continue;
                }

                List<AiDependentGroup> Del = new List<AiDependentGroup>();
                // nRefs counts detach rows read for this one record; the proposal-wide limits use
                // nDetachRows and nCascadeRows further down.
                int nRefs = 0;

                if (!bProject)
                {
                    // a subproject with tasks or named expenses under it goes
                    // away in the grid only, and takes its tasks along
                    string sUsed = BlockingText(ctx, SubprojectBlock, R.Id);

                    // Any counted blocker stops the delete of this record only; the other records
                    // in scope go on.
                    if (sUsed.Length > 0)
                    {
                        pr.SkipReason = "is used by " + sUsed + "; remove those in the grid first";
                        continue;
                    }

                    Del.AddRange(LoadRefs(ctx, SubprojectDetach, new List<string> { R.Id }, ref nRefs));

                    // Subproject links are detached, not deleted; ByDataset is set false for
                    // TLHistory and TaskHistory and true for every other table.
                    foreach (AiDependentGroup g in Del) { g.Detach = true; g.ByDataset = g.Table != "TLHistory" && g.Table != "TaskHistory"; }

                    Del.Add(SelfGroup("Subsystems", R));
                }
                else
                {
                    // a project with a blocking record under it goes away in
                    // the grid only
                    string sUsed = BlockingText(ctx, ProjectBlock, R.Id);

                    if (sUsed.Length > 0)
                    {
                        pr.SkipReason = "is used by " + sUsed + "; remove those in the grid first";
                        continue;
                    }

                    // what is deleted along with the project
                    int nCascadeAt = 0;
                    // Cascade rows get their own counter, so the detach count in nRefs does not
                    // include them.
                    List<AiDependentGroup> Cascade = LoadRefs(ctx, ProjectCascade,
                        new List<string> { R.Id }, ref nCascadeAt);

                    // Every cascade group is marked for deletion. The subproject, task and expense
                    // ids taken from them feed the next lookups.
                    foreach (AiDependentGroup g in Cascade) g.Delete = true;

                    // the project's subprojects
                    List<string> SubIds = Cascade.Where(g => g.Table == "Subsystems")
                        .SelectMany(g => g.RowIds).ToList();

                    // the project's tasks
                    List<string> TaskIds = Cascade.Where(g => g.Table == "ProjectTasks")
                        .SelectMany(g => g.RowIds).ToList();

                    // expenses already deleted with the project
                    HashSet<string> ExpenseIds = new HashSet<string>(
                        Cascade.Where(g => g.Table == "Expenses").SelectMany(g => g.RowIds),
                        StringComparer.OrdinalIgnoreCase);

                    List<AiDependentGroup> Other = new List<AiDependentGroup>();

                    Other.AddRange(LoadRefs(ctx, ProjectDetach, new List<string> { R.Id },
                        ref nRefs));

                    // Links to the project's subprojects are loaded with the subproject ids as
                    // owners; an empty SubIds list returns no groups.
                    Other.AddRange(LoadRefs(ctx, ProjectSubprojectDetach, SubIds, ref nRefs));

                    List<string> Blocking = new List<string>();

                    // Finds what refers to the project's tasks. Each table found must appear in
                    // DependentTables, or First throws.
                    DependentFacts F = LoadDependents(ctx, TaskIds);

                    foreach (AiDependentGroup G in F.Groups)
                    {
                        string sOne = DependentTables.First(t => t[0] == G.Table)[2];

                        // An expense group is ignored only when every one of its rows is already
                        // in the cascade. If even one is not, it is handled like any other group.
                        if (G.Table == "Expenses" &&
                            G.RowIds.All(id => ExpenseIds.Contains(id)))
                            continue;   // deleted with the project anyway

                        // Detachable tables join the rows to unlink, and the others become blocker
                        // text such as "3 <label>".
                        if (IsDetachable(G.Table)) Other.Add(G);
                        else Blocking.Add(G.RowIds.Count + " " + sOne);
                    }

                    // what else blocks the tasks, child tasks aside
                    foreach (string v in F.Blocking.Values.Where(v => v != "child tasks").Distinct())
                        Blocking.Add(v);

                    if (Blocking.Count > 0)
                    {
                        pr.SkipReason = "its tasks are used by " + string.Join(", ", Blocking) +
                            "; remove those in the grid first";
                        continue;
                    }

                    // Detach is set only after the blocking check passes, so a skipped project
                    // adds nothing to the proposal.
                    foreach (AiDependentGroup g in Other) g.Detach = true;

                    Del.AddRange(Other);
                    // Order in Del is detach groups, then cascade groups, then the project row
                    // itself last.
                    Del.AddRange(Cascade);
                    Del.Add(SelfGroup("Projects", R));

                    // Cascade rows count only for projects that pass all checks.
                    nCascadeRows += Cascade.Sum(g => g.RowIds.Count);
                }

                // Every group, the self group included, is tagged with the record it belongs to.
                foreach (AiDependentGroup g in Del) g.OwnerId = R.Id;

                // Only groups marked Detach count; cascade and self groups are deleted and counted
                // apart.
                nDetachRows += Del.Where(g => g.Detach).Sum(g => g.RowIds.Count);

                // Both limits are checked after each record, against totals that include earlier
                // operations sharing the counters.
                if (nDetachRows > MaxDependentRows)
                    throw new AiToolError("Those have more than " + MaxDependentRows +
                        " linked records, more than one proposal can handle. Tell the user " +
                        "to do this in the grid.");

                if (nCascadeRows > MaxCascadeRows)
                    throw new AiToolError("Deleting that takes along more than " + MaxCascadeRows +
                        " rows (tasks, subprojects, expenses and the like), more than one " +
                        "proposal deletes. Tell the user to do this in the grid.");

                // Groups are added only after both limits pass for this record.
                P.Dependents.AddRange(Del);

                // the count the user reads before confirming: the project or
                // subproject and what went with it
                List<string> Taken = new List<string>();

                foreach (string[] T in ProjectCascade)
                {
                    // The self group has Column "GUID" and is left out, so the record does not
                    // count itself among what it takes along.
                    int n = Del.Where(g => g.Delete && g.Table == T[0] && g.Column != "GUID")
                        .Sum(g => g.RowIds.Count);

                    if (n > 0) Taken.Add(n + " " + (n == 1 ? One(T[2]) : T[2]));
                }

                // Detached Tasks rows are counted as distinct ids, so a row reached through two
                // links counts once.
                int nHistory = Del.Where(g => g.Detach && g.Table == "Tasks")
                    .SelectMany(g => g.RowIds).Distinct(StringComparer.OrdinalIgnoreCase).Count();

                // Other detached rows are summed per group without removing repeats.
                int nDetached = Del.Where(g => g.Detach && g.Table != "Tasks")
                    .Sum(g => g.RowIds.Count);

                List<string> Note = new List<string>();

                if (Taken.Count > 0) Note.Add("with its " + string.Join(", ", Taken));

                if (nHistory > 0)
                    Note.Add(Plural(nHistory, "time log stays", "time logs stay") +
                        " without " + (bProject ? "a project" : "a subproject"));

                if (nDetached > 0)
                    Note.Add(Plural(nDetached, "other record is kept", "other records are kept") +
                        " without a link to it");

                // Example: a project taking 3 tasks and leaving 2 time logs reads "deleted, with
                // its 3 <tasks>; 2 time logs stay without a project".
                pr.NewText = "deleted" + (Note.Count > 0 ? ", " + string.Join("; ", Note) : "");
            }
        }

        // a name without control characters, 1 to 200 characters long
        static string CleanName(string s, string sAt, string sWhat)
        {
            // Null becomes empty, and control characters are dropped before trimming, so the
            // length limit applies to the cleaned text.
            s = new string((s ?? "").Where(c => !char.IsControl(c)).ToArray()).Trim();

            if (s.Length == 0 || s.Length > 200)
                throw new AiToolError(sAt + sWhat + " must be 1 to 200 characters.");

            return s;
        }

        static double? Number(object o)
        {
            // Bools and lists other than strings are refused before parsing, so true or [1] give
            // null, not a number.
            if (o == null || o is bool || (o is IEnumerable && !(o is string))) return null;

            decimal d;

            // The value is parsed through invariant-culture text with NumberStyles.Float: "1.5"
            // gives 1.5 and "1e3" gives 1000. "1,5", thousands separators and values beyond the
            // decimal range give null.
            if (!decimal.TryParse(Convert.ToString(o, CultureInfo.InvariantCulture),
                NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return null;

            return (double)d;
        }

        static ProjInfo LoadProject(AiToolContext ctx, string sId, string sAt)
        {
            // Only an id in GUID form is looked up; a project name fails here with a hint to look
            // it up first.
            if (!GuidRx.IsMatch(sId ?? ""))
                throw new AiToolError(sAt + "project_id must be an id, not a name. " +
                    "Call find_entities with the name first.");

            // only a project the user may see
            if (!VisibleEntityIds(ctx, "Projects", new List<string> { sId }).Contains(sId))
                throw new AiToolError(sAt + "the project was not found. Use an id from find_entities.");

            // A null AllowAiUpdates reads as 0.
            DataTable T = Exec(ctx,
                "SELECT CAST(GUID AS nvarchar(36)) AS g, Name AS n, " +
                "ISNULL(AllowAiUpdates, 0) AS ai FROM Projects WHERE GUID = ?",
                new List<object> { sId });

            if (T.Rows.Count == 0)
                throw new AiToolError(sAt + "the project was not found. Use an id from find_entities.");

            // A stored value of 2 refuses the project; any other value passes.
            if (Convert.ToInt32(T.Rows[0]["ai"], CultureInfo.InvariantCulture) == 2)
                throw new AiToolError(sAt + "the project \"" + Convert.ToString(T.Rows[0]["n"]) +
                    "\" does not allow AI updates.");

            // The id is returned as the database spells it, not as the caller gave it.
            return new ProjInfo { Id = Convert.ToString(T.Rows[0]["g"]), Name = Convert.ToString(T.Rows[0]["n"]) };
        }

        // a subproject that the user may see and that belongs to the named
        // project
        static void CheckSubproject(AiToolContext ctx, string sSub, string sProjectId, string sAt)
        {
            if (!GuidRx.IsMatch(sSub ?? ""))
                throw new AiToolError(sAt + "subproject_id must be an id, not a name. " +
                    "Call find_entities with the name first.");

            if (!VisibleEntityIds(ctx, "Subprojects", new List<string> { sSub }).Contains(sSub))
                throw new AiToolError(sAt + "the subproject was not found. Use an id from find_entities.");

            // A subproject that cannot be read gives the same error as one under another project.
            DataTable T = Exec(ctx, "SELECT CAST(ProjectUID AS nvarchar(36)) AS p FROM Subsystems WHERE GUID = ?",
                new List<object> { sSub });

            if (T.Rows.Count == 0 ||
                !string.Equals(Convert.ToString(T.Rows[0]["p"]), sProjectId, StringComparison.OrdinalIgnoreCase))
                throw new AiToolError(sAt + "that subproject belongs to another project.");
        }

        static string Hours(double d)
        {
            // Rounds to two places and drops trailing zeros: 7.25 gives "7.25", 3.0 gives "3".
            return Math.Round(d, 2).ToString("0.##", CultureInfo.InvariantCulture);
        }

        // ------------------------------------------------------------------
        // split, copy and create: the job is args (and scope for a copy),
        // no property and no value
        // ------------------------------------------------------------------
        static void BuildCreateProposal(AiToolContext ctx, AiProposal P,
            List<object> RawOps, string sKind)
        {
            // One Seen set for all operations of a split or copy ignores case, so ids differing
            // only in case count as the same record.
            HashSet<string> Seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            int nCreated = 0;

            for (int i = 0; i < RawOps.Count; i++)
            {
                // Each operation must already be a dictionary, or the cast throws.
                Dictionary<string, object> O = (Dictionary<string, object>)RawOps[i];

                Dictionary<string, object> V = O.ContainsKey("value") ? O["value"] as Dictionary<string, object> : null;
                Dictionary<string, object> S = O.ContainsKey("scope") ? O["scope"] as Dictionary<string, object> : null;

                // a copy of a subproject or project given as a value with its
                // name and a scope with its id is recast into the args form
                if (sKind == "copy" &&
                    !IsMeaningful(O, "property") && !IsMeaningful(O, "args") &&
                    V != null && V.Count == 1 && (V.ContainsKey("name") || V.ContainsKey("new_name")) &&
                    S != null && S.Count == 1 &&
                    (S.ContainsKey("subproject_id") || S.ContainsKey("project_id")))
                {
                    bool bSub = S.ContainsKey("subproject_id");

                    O = new Dictionary<string, object>
                    {
                        { "op", "copy" },
                        { "scope", new Dictionary<string, object> {
                            { "ids", new List<object> { Convert.ToString(S[bSub ? "subproject_id" : "project_id"],
                                CultureInfo.InvariantCulture) } } } },
                        { "args", new Dictionary<string, object> {
                            { "entity", bSub ? "Subprojects" : "Projects" },
                            { "new_name", V.ContainsKey("name") ? V["name"] : V["new_name"] } } }
                    };
                }

                // After any recast, a copy has no value, so this check does not reject it. Split
                // may carry a value, while copy and create may not.
                if (IsMeaningful(O, "property") || (IsMeaningful(O, "value") && sKind != "split"))
                    throw new AiToolError("operations[" + i + "]: " + sKind + " takes args" +
                        (sKind == "copy" ? " and scope" : "") + ", no property or value." +
                        (sKind == "copy" ? " To copy tasks: {\"op\":\"copy\",\"scope\":{\"ids\":[\"<task id>\"]}}. " +
                        "To copy a whole subproject or project: {\"op\":\"copy\",\"scope\":{\"ids\":[\"<id>\"]}," +
                        "\"args\":{\"entity\":\"Subprojects\" or \"Projects\",\"new_name\":\"...\"}}."
                            : ""));

                // args that are present but not a dictionary come through as null; each builder
                // then deals with a null A.
                Dictionary<string, object> A = IsMeaningful(O, "args") ? O["args"] as Dictionary<string, object> : null;

                // Each builder adds its own rows to P and raises nCreated by reference.
                if (sKind == "split") BuildSplit(ctx, P, i, O, A, Seen, ref nCreated);
                else if (sKind == "copy") BuildCopy(ctx, P, i, O, A, Seen, ref nCreated);
                else BuildCreate(ctx, P, i, O, A, ref nCreated);

                // The cap is checked after each whole operation, so one operation can go past 25
                // before the error is raised.
                if (nCreated > 25)
                    throw new AiToolError("operations[" + i + "]: one proposal creates at most " +
                        25 + " tasks. Propose in smaller parts.");
            }

            // CreateCount is set only when every operation passed.
            P.CreateCount = nCreated;
        }
    }
}
