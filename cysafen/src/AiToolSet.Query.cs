using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace cysafen
{
    // The query tool's dispatch (a provider entity, a view, a period comparison, measures or
    // rows), the argument clean-up every tool call gets, the multi value fields filled in
    // after a rows read, and the providers' look at a proposal.
    public static partial class AiToolSet
    {
        // A model sometimes sends an array or object argument as JSON text: it is read as the
        // value it spells, also inside an export's query.
        static void NormalizeArgs(Dictionary<string, object> A)
        {
            foreach (string sKey in StructuredArgs)
            {
                object o;
                if (!A.TryGetValue(sKey, out o)) continue;
                string s = (o as string ?? "").Trim();
                if ((s.StartsWith("[", StringComparison.Ordinal) && s.EndsWith("]", StringComparison.Ordinal))
                    || (s.StartsWith("{", StringComparison.Ordinal) && s.EndsWith("}", StringComparison.Ordinal)))
                {
                    try { A[sKey] = AiJson.DeserializeValue(s); } catch (Exception) { }
                }
                var Inner = A[sKey] as Dictionary<string, object>;
                if (sKey == "query" && Inner != null) NormalizeArgs(Inner);
            }
        }

        static bool IsTrueArg(Dictionary<string, object> A, string sKey)
        {
            object o;
            if (!A.TryGetValue(sKey, out o) || o == null) return false;
            if (o is bool) return (bool)o;
            return string.Equals(Convert.ToString(o, CultureInfo.InvariantCulture).Trim(), "true", StringComparison.OrdinalIgnoreCase);
        }

        static object Query(AiToolContext ctx, Dictionary<string, object> A)
        {
            bool bMeasure = IsGiven(A, "metric") || List(A, "metrics").Count > 0;
            object oCompare;
            bool bCompare = A.TryGetValue("compare", out oCompare) && oCompare != null && !(oCompare is bool && !(bool)oCompare)
                && !string.Equals(Convert.ToString(oCompare, CultureInfo.InvariantCulture), "false", StringComparison.OrdinalIgnoreCase);

            // in_scope: the tasks selected on screen, as filters ANDed to the model's own.
            if (IsTrueArg(A, "in_scope"))
            {
                if (ctx.Scope == null || ctx.Scope.IsNone)
                    throw new AiToolError("Nothing is selected on screen, so in_scope has nothing to keep to. Query without it.");
                if (!string.Equals(Str(A, "entity").Trim(), "ProjectTasks", StringComparison.OrdinalIgnoreCase))
                    throw new AiToolError("in_scope works with entity ProjectTasks only: the selection is of tasks.");
                List<object> Filters = List(A, "filters");
                Filters.AddRange(ScopeFilters(ctx.Scope) ?? new List<object>());
                A["filters"] = Filters;
            }
            A.Remove("in_scope");

            ProviderHit H = FindProviderEntity(ctx, Str(A, "entity"));
            if (H != null) return QueryProvider(ctx, A, H, bMeasure, bCompare);

            AiEntity E = GetEntity(ctx, Str(A, "entity"));
            // A view is named as the fields value: "plan", or ["plan"].
            List<object> FieldsArg = List(A, "fields");
            string sView = FieldsArg.Count == 1 ? Convert.ToString(FieldsArg[0], CultureInfo.InvariantCulture).Trim() : "";
            AiView V = sView.Length > 0 && sView != "*" ? E.Views.FirstOrDefault(v => string.Equals(v.Name, sView, StringComparison.OrdinalIgnoreCase)) : null;
            if (V != null)
            {
                if (bMeasure || bCompare) throw new AiToolError("The " + V.Name + " view takes no metric or compare. Call it with fields \"" + V.Name + "\" and its filters only.");
                return V.Run(ctx, A);
            }
            if (A.ContainsKey("fields") && A["fields"] is string && sView != "*")
                throw new AiToolError("fields \"" + Clip(sView) + "\" is not a view of " + E.Name + "." + (E.Views.Count > 0 ? " Views: " + string.Join(", ", E.Views.Select(v => v.Name)) + "." : "") + " Name fields in an array.");

            if (bCompare) return ComparePeriods(ctx, A);
            if (bMeasure) return Aggregate(ctx, A);
            foreach (string sKey in MeasureOnlyArgs)
                if (IsGiven(A, sKey) && !(A[sKey] is IList && ((IList)A[sKey]).Count == 0))
                    throw new AiToolError(sKey + " works with a metric (for example metric \"count\" or \"sum:Hours\"). Add a metric, or remove " + sKey + ".");
            return QueryRows(ctx, A);
        }

        // The multi value fields of a rows read, one query per field over the keys read; the
        // key added only to pair them is taken out again.
        static void ApplyComputed(AiToolContext ctx, RowsQuery Q, List<Dictionary<string, object>> Rows)
        {
            AiField Key = Q.E.Field(Q.E.KeyField);
            List<string> Ids = Rows.Select(r => Convert.ToString(r[Key.Name], CultureInfo.InvariantCulture))
                .Where(s => GuidRx.IsMatch(s)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            foreach (AiField F in Q.Computed)
            {
                var Val = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                if (Q.E.Name == "Projects" && F.Name == "Users")
                {
                    Dictionary<string, List<string>> Assigned = ReadProjectAssignments(ctx, Ids);
                    Dictionary<string, string> Names = ScopedUserNames(ctx, Assigned.Values.SelectMany(v => v).Distinct(StringComparer.OrdinalIgnoreCase).ToList());
                    foreach (var kv in Assigned) Val[kv.Key] = AssigneeText(ctx, kv.Value, Names, "All users");
                }
                else
                {
                    for (int i = 0; i < Ids.Count; i += 500)
                    {
                        List<string> Batch = Ids.Skip(i).Take(500).ToList();
                        foreach (DataRow R in Exec(ctx, "SELECT CAST(" + Key.Expression + " AS nvarchar(36)) AS k, " + F.Expression + " AS v FROM " + Q.E.From
                            + " WHERE " + Key.Expression + " IN (" + string.Join(",", Batch.Select(x => "?")) + ")", Batch.Cast<object>().ToList()).Rows)
                            Val[Convert.ToString(R["k"])] = R["v"] == DBNull.Value ? "" : Convert.ToString(R["v"], CultureInfo.InvariantCulture);
                    }
                    if (F.Name == "Successors") SuccessorTexts(ctx, Val);
                    else if (F.Name == "Users" && ctx.ExcludeUserNames)
                        foreach (string k in Val.Keys.ToList())
                            Val[k] = string.Join(", ", Val[k].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(n => ctx.AliasFor(n.Trim())));
                }
                foreach (var row in Rows)
                {
                    string v;
                    row[F.Name] = Val.TryGetValue(Convert.ToString(row[Key.Name], CultureInfo.InvariantCulture), out v) ? Out(ctx, F, v, true) : null;
                }
            }
            if (Q.bHiddenKey)
                foreach (var row in Rows) row.Remove(Key.Name);
        }

        // Stored successor lists ("<id>[SS+2],<id>") become "<id> <type><lag> <name>" lines,
        // keeping only the tasks this user may see.
        static void SuccessorTexts(AiToolContext ctx, Dictionary<string, string> Val)
        {
            var Links = Val.ToDictionary(kv => kv.Key, kv => kv.Value.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => LinkRx.Match(Regex.Replace(s.Trim(), @"\s+\[", "["))).Where(m => m.Success).ToList(), StringComparer.OrdinalIgnoreCase);
            List<string> Targets = Links.Values.SelectMany(l => l.Select(m => m.Groups[1].Value)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            var Names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            AiEntity E = GetEntity(ctx, "ProjectTasks");
            for (int i = 0; i < Targets.Count; i += 500)
            {
                var P = new List<object>();
                string sWhere = BuildWhere(ctx, E, new List<object> { new Dictionary<string, object> { { "field", "Id" }, { "op", "in" }, { "value", Targets.Skip(i).Take(500).Cast<object>().ToList() } } }, P);
                foreach (DataRow R in Exec(ctx, "SELECT CAST(ProjectTasks.GUID AS nvarchar(36)) AS k, " + E.Field("Name").Expression + " AS n FROM " + E.From + " " + sWhere, P).Rows)
                    Names[Convert.ToString(R["k"])] = Convert.ToString(R["n"]);
            }
            foreach (var kv in Links)
                Val[kv.Key] = string.Join("; ", kv.Value.Where(m => Names.ContainsKey(m.Groups[1].Value))
                    .Select(m => m.Groups[1].Value + " " + (m.Groups[3].Success ? m.Groups[3].Value.ToUpperInvariant() : "FS") + (m.Groups[4].Success ? m.Groups[4].Value : "") + " " + Names[m.Groups[1].Value]));
        }

        // The registered providers look at the rows that will change (who is assigned to what)
        // and may add warnings, such as an assignment that overloads someone.
        static void CheckProposalWithProviders(AiToolContext ctx, AiProposal P, List<WriteOp> Cmds, List<string> Warnings)
        {
            List<IAiDataProvider> Snapshot;
            lock (Providers) Snapshot = Providers.ToList();
            if (Snapshot.Count == 0 || !ctx.bKnownUser) return;
            var Draft = new AiProposalDraft { TotalChanging = P.Rows.Count(r => r.WillChange) };
            foreach (AiProposalRow R in P.Rows.Where(r => r.WillChange))
            {
                WriteOp Op = Cmds.FirstOrDefault(c => c.Index == R.OperationIndex);
                Draft.Changes.Add(new AiDraftChange
                {
                    TaskId = R.TaskId, TaskName = R.TaskName, Property = R.Property, Mode = Op != null ? Op.Mode : "set",
                    UserIds = Op != null && R.Property == "Assignment" && Op.Mode != "remove" ? Op.Ids.ToList() : new List<string>()
                });
            }
            if (Draft.Changes.Count == 0) return;
            foreach (IAiDataProvider Provider in Snapshot)
            {
                List<string> Found;
                try { Found = Provider.CheckProposal(Draft, ctx); }
                catch (NotSupportedException) { continue; }
                catch (Exception)
                {
                    if (Warnings.Count < MaxProposalWarnings && !Warnings.Contains("The resource load could not be checked."))
                        Warnings.Add("The resource load could not be checked.");
                    continue;
                }
                foreach (string w in Found ?? new List<string>())
                    if (Warnings.Count < MaxProposalWarnings && !Warnings.Contains(w)) Warnings.Add(w);
            }
        }

        // The shape check of an id the model passed.
        static class GuidSet
        {
            internal static bool IsGuid(string s)
            {
                Guid g;
                return GuidRx.IsMatch(s ?? "") && Guid.TryParse(s, out g);
            }
        }
    }
}
