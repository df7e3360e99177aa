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
        // One merge: the tasks taken go into the survivor (an existing task, or a new one named
        // sNewName). Their time logs and other rows move to the survivor, their planned hours
        // add up, their assignees join and their outside links are drawn from the survivor.
        // ChainOf maps a task merged by an earlier operation to that operation's survivor.
        private static void BuildMergeUnit(AiToolContext ctx, AiProposal P, int n, AiWriteRowData Survivor,
            List<AiWriteRowData> Taken, string sNewName, Dictionary<string, string> ChainOf)
        {
            const string NewKey = "(new)"; // AiProposalApply's key of a survivor not yet created
            var All = new List<AiWriteRowData>(Taken);
            if (Survivor != null) All.Add(Survivor);
            if (All.Select(r => r.ProjectId).Distinct(StringComparer.OrdinalIgnoreCase).Count() > 1)
                throw MergeRefusal(n, "the tasks are in different projects. Merge tasks of one project.");
            foreach (AiWriteRowData r in All)
            {
                string sFlag = TaskFlagReason(r);
                if (sFlag.Length > 0) throw MergeRefusal(n, "\"" + r.Name + "\" cannot be merged: " + sFlag + ".");
            }

            DependentFacts Deps = LoadDependents(ctx, Taken.Select(r => r.Id).ToList());
            foreach (AiWriteRowData r in Taken)
            {
                string sRel;
                if (Deps.Blocking.TryGetValue(r.Id, out sRel))
                    throw MergeRefusal(n, "\"" + r.Name + "\" is referenced by " + sRel + " and cannot be merged away.");
            }

            AiWriteRowData First = Survivor ?? Taken[0];
            var U = new AiMergeUnit
            {
                NewSurvivor = Survivor == null,
                SurvivorId = Survivor != null ? Survivor.Id : "",
                SurvivorName = Survivor != null ? Survivor.Name : sNewName,
                NewName = sNewName,
                ProjectId = First.ProjectId,
                ProjectName = First.ProjectName,
                SourceIds = Taken.Select(r => r.Id).ToList(),
                Hours = All.Sum(r => r.PlannedHours),
                SubprojectId = First.SubprojectId,
                CategoryId = First.CategoryId,
                Billable = First.Billable,
                Description = First.Description
            };
            foreach (AiWriteRowData r in All)
            {
                U.Names[r.Id] = r.Name;
                U.Modified[r.Id] = r.Modified;
            }

            // The assignees of all the tasks, as the Users cell stores them (names).
            DataTable Cells = Exec(ctx, "SELECT CAST(GUID AS nvarchar(36)) AS g, ISNULL(CAST(Usernames AS nvarchar(max)), '') AS u, "
                + "ISNULL(CAST(ClientID AS nvarchar(36)), '') AS c, ISNULL(CAST(ClientRate AS nvarchar(50)), '') AS cr, ISNULL(CAST(SalaryRate AS nvarchar(50)), '') AS sr "
                + "FROM ProjectTasks WHERE GUID IN (" + string.Join(",", All.Select(x => "?")) + ")", All.Select(r => (object)r.Id).ToList());
            Func<string, List<string>> UsersOf = sId => Cells.Rows.Cast<DataRow>().Where(x => string.Equals(Convert.ToString(x["g"]), sId, StringComparison.OrdinalIgnoreCase))
                .SelectMany(x => Convert.ToString(x["u"]).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)).Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
            List<string> Union = All.SelectMany(r => UsersOf(r.Id)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            List<string> Own = Survivor != null ? UsersOf(Survivor.Id) : new List<string>();
            U.AssignChanges = Union.Count != Own.Distinct(StringComparer.OrdinalIgnoreCase).Count();
            U.AssigneeNames = string.Join(", ", Union);
            DataRow Src = Cells.Rows.Cast<DataRow>().FirstOrDefault(x => string.Equals(Convert.ToString(x["g"]), First.Id, StringComparison.OrdinalIgnoreCase));
            if (Src != null && Survivor == null)
            {
                U.ClientId = Convert.ToString(Src["c"]);
                U.ClientRate = Convert.ToString(Src["cr"]);
                U.SalaryRate = Convert.ToString(Src["sr"]);
            }

            // Outside links of the tasks taken are drawn from the survivor; links among the
            // merged tasks and links the survivor already has are left out.
            string sKey = Survivor != null ? Survivor.Id : NewKey;
            var Inside = new HashSet<string>(All.Select(r => r.Id), StringComparer.OrdinalIgnoreCase);
            Func<string, List<Match>> Parse = s => (s ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => LinkRx.Match(Regex.Replace(x.Trim(), @"\s+\[", "["))).Where(m => m.Success).ToList();
            var Have = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (Survivor != null)
            {
                foreach (Match m in Parse(Survivor.PredecessorsText)) Have.Add(m.Groups[1].Value + ">" + Survivor.Id);
                foreach (Match m in Parse(Survivor.SuccessorsText)) Have.Add(Survivor.Id + ">" + m.Groups[1].Value);
            }
            Func<string, string> Chain = sId => { string s; return ChainOf.TryGetValue(sId, out s) ? s : sId; };
            foreach (AiWriteRowData r in Taken)
            {
                foreach (var L in Parse(r.PredecessorsText).Select(m => new { Pred = Chain(m.Groups[1].Value), Succ = sKey, m })
                    .Concat(Parse(r.SuccessorsText).Select(m => new { Pred = sKey, Succ = Chain(m.Groups[1].Value), m })))
                {
                    string sOther = L.Pred == sKey ? L.Succ : L.Pred;
                    if (Inside.Contains(sOther) || sOther == NewKey || !Have.Add(L.Pred + ">" + L.Succ)) continue;
                    double dLag = 0;
                    if (L.m.Groups[4].Success) double.TryParse(L.m.Groups[4].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out dLag);
                    U.Links.Add(new AiMergeLink { PredId = L.Pred, SuccId = L.Succ, Type = L.m.Groups[3].Success ? L.m.Groups[3].Value.ToUpperInvariant() : "FS", Lag = dLag });
                }
                if (Survivor != null) ChainOf[r.Id] = Survivor.Id;
            }

            // The rows of the tasks taken move to the survivor.
            foreach (AiDependentGroup G in Deps.Groups.Where(g => U.SourceIds.Contains(g.FromId, StringComparer.OrdinalIgnoreCase)))
            {
                G.OwnerId = G.FromId;
                P.Dependents.Add(G);
            }

            int nUnit = P.Units.Count;
            foreach (AiWriteRowData r in Taken)
                P.Rows.Add(new AiProposalRow
                {
                    TaskId = r.Id, TaskName = r.Name, ProjectId = r.ProjectId, ProjectName = r.ProjectName,
                    Property = "Merge", Modified = r.Modified, OperationIndex = n, OldText = "task",
                    NewText = "merged into \"" + U.SurvivorName + "\"" + (DependentSummary(Deps, r.Id).Length > 0 ? "; its " + DependentSummary(Deps, r.Id) + " move there" : "")
                });
            P.Rows.Add(new AiProposalRow
            {
                TaskId = U.SurvivorId, TaskName = U.SurvivorName, ProjectId = U.ProjectId, ProjectName = U.ProjectName,
                Property = "Merge result", Modified = Survivor != null ? Survivor.Modified : DateTime.MinValue, OperationIndex = nUnit,
                OldText = Survivor != null ? Survivor.PlannedHours.ToString("0.##", CultureInfo.InvariantCulture) + " h" : "new task",
                NewText = U.Hours.ToString("0.##", CultureInfo.InvariantCulture) + " h" + (U.AssignChanges ? ", assigned " + (ctx.ExcludeUserNames ? Union.Count + " people" : U.AssigneeNames) : "")
            });
            P.Units.Add(U);
        }
    }
}
