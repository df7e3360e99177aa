/*
 * Serves provider-backed data sources and operations for the tool set. ProviderRows projects,
 * sorts and limits raw rows into a list result, and ProviderMeasure groups rows into buckets,
 * computes one or more aggregate metrics per bucket, then filters, orders and limits the groups.
 * Both write into the caller's Result dictionary and throw AiToolError on bad arguments.
 * ProviderOperations gathers the operation kinds declared by the registered providers from a
 * snapshot of the shared Providers list. ExpandProviderOperations uses it to replace provider
 * items in a proposal with the operations their owning provider expands them to, inside a budget
 * of 10 operations.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Globalization;

namespace cysafen
{
    public static partial class AiToolSet
    {
        /// <summary>visor.list_records for a provider data source. `fields` picks columns;
        /// `order_by` sorts the ROWS before the limit is applied, so "the 20 biggest by amount"
        /// is one call.</summary>
        static void ProviderRows(Dictionary<string,object> A, AiProviderEntity E, List<Dictionary<string,object>> Rows, bool bCut, long nTotal, bool bHasOrder, Dictionary<string,object> Result)
        {
            List<object> FieldsReq = List(A, "fields");
            // All columns are shown when no fields are asked for, when any entry is "*", or when
            // "fields" arrives as a plain string instead of a list.
            bool bAllFields = FieldsReq.Count == 0 || FieldsReq.Any(o => Convert.ToString(o).Trim() == "*") || (A.ContainsKey("fields") && A["fields"] is string);
            // In all-fields mode, only declared fields that occur in at least one row are kept, or
            // every declared field when there are no rows. Picked fields keep the order in which
            // they were requested.
            List<AiProviderField> Fields = bAllFields
                ? E.Fields.Where(f => Rows.Count == 0 || Rows.Any(r => r.ContainsKey(f.Name))).ToList()
                : FieldsReq.Select(o => ProviderField(E, Convert.ToString(o))).ToList();

            if (bHasOrder)
            {
                // A trailing asc or desc is stripped only when there is more than one word. So
                // "amount desc" sorts descending by amount, while a lone "desc" is taken as a
                // field name; the default direction is ascending.
                string[] parts = Str(A, "order_by").Trim().Split(new[]{ ' ' }, StringSplitOptions.RemoveEmptyEntries);
                bool bDesc = false;
                string dir = parts[parts.Length - 1].ToLowerInvariant();
                if (parts.Length > 1 && (dir == "asc" || dir == "desc")) { bDesc = (dir == "desc"); parts = parts.Take(parts.Length - 1).ToArray(); }
                AiProviderField OF = ProviderField(E, string.Join(" ", parts));
                Comparison<Dictionary<string,object>> Cmp = delegate(Dictionary<string,object> x, Dictionary<string,object> y)
                {
                    object vx = x.ContainsKey(OF.Name) ? x[OF.Name] : null, vy = y.ContainsKey(OF.Name) ? y[OF.Name] : null;
                    // Missing or null values are handled before the direction is applied, so they
                    // sort last in both ascending and descending order.
                    if (vx == null && vy == null) return 0; if (vx == null) return 1; if (vy == null) return -1;
                    int c = CompareProviderValues(OF, vx, vy);
                    return bDesc ? -c : c;
                };
                // OrderBy is a stable sort, so rows with equal values keep the order in which the
                // provider returned them.
                Rows = Rows.OrderBy(x => x, Comparer<Dictionary<string,object>>.Create(Cmp)).ToList();
            }

            // The default limit is 10 when all columns are shown and 50 when fields were picked,
            // so wide rows come back in smaller pages; 200 is the other bound passed to ClampInt.
            int nLimit = ClampInt(A, "limit", bAllFields ? 10 : 50, 200);
            bool bLocalCut = Rows.Count > nLimit;
            List<Dictionary<string,object>> Out = Rows.Take(nLimit).Select(r =>
            {
                var o = new Dictionary<string,object>();
                // Each output row holds exactly the chosen fields, in the chosen order, with null
                // for a field the source row lacks.
                foreach (AiProviderField F in Fields) o[F.Name] = r.ContainsKey(F.Name) ? r[F.Name] : null;
                return o;
            }).ToList();
            Result["rows"] = Out;
            // An upstream cut wins over a local one because its nTotal counts rows that never
            // reached this method. Example: the upstream total is 5000 and the limit is 10, so the
            // note reads "first 10 of 5000".
            if (bCut) { Result["truncated"] = true; Result["total_matching"] = nTotal; Result["note"] = "Showing the first " + Out.Count + " of " + nTotal + " rows for these parameters. Tell the user the list is partial and give the total; narrow the window or the group."; }
            else if (bLocalCut) { Result["truncated"] = true; Result["total_matching"] = (long)Rows.Count; Result["note"] = "Showing " + Out.Count + " of " + Rows.Count + " matching rows. Tell the user the list is partial and give the total; narrow with filters."; }
            else Result["truncated"] = false;
        }

        /// <summary>visor.measure for a provider data source, over live rows: one row per group
        /// (no group_by -> one row total), grouped by one or more fields, **several metrics over
        /// the same rows at once** (`metrics`), and optional post-filters on the aggregated values
        /// (`having`).</summary>
        static void ProviderMeasure(Dictionary<string,object> A, AiProviderEntity E, List<Dictionary<string,object>> Rows, Dictionary<string,object> Result)
        {
            // One metric (`metric`) or several over the same rows (`metrics`).
            List<string> Metrics = IsGiven(A, "metrics")
                ? List(A, "metrics").Select(o => Convert.ToString(o).Trim()).ToList()
                : new List<string> { Str(A, "metric").Trim() };
            // More than six metrics are rejected before any row is read.
            if (Metrics.Count > 6) throw new AiToolError("metrics takes at most 6.");

            // One value per metric for a group of rows.
            List<Func<List<Dictionary<string,object>>, object>> Valuers = new List<Func<List<Dictionary<string,object>>, object>>();
            foreach (string sMetric in Metrics)
            {
                if (sMetric.StartsWith("ratio:", StringComparison.OrdinalIgnoreCase))
                    throw new AiToolError("ratio does not work on " + E.Name + ". Ask for each metric and divide nothing yourself: give both figures.");
                // count counts every row in the bucket, whatever its values.
                if (string.Equals(sMetric, "count", StringComparison.OrdinalIgnoreCase)) { Valuers.Add(g => (long)g.Count); continue; }
                // Group 1 of the match is used as the aggregate name and group 2 as the field
                // name.
                Match M = ProviderMetricRx.Match(sMetric);
                if (!M.Success) throw new AiToolError("Unknown metric '" + Clip(sMetric) + "'. Use count, sum:<field>, avg:<field>, min:<field>, max:<field> or count_distinct:<field>.");
                string sAgg = M.Groups[1].Value.ToLowerInvariant();
                // A field written like a function call, such as "Month(date)", is rejected here
                // before the field lookup.
                if (Regex.IsMatch(M.Groups[2].Value, @"^\w+\(")) throw new AiToolError("Date-part grouping and measuring (Year, Month, Day...) does not work on " + E.Name + ": its rows already carry their period.");
                AiProviderField MF = ProviderField(E, M.Groups[2].Value);
                if (sAgg == "count_distinct")
                {
                    if (!MF.Groupable) throw new AiToolError("Field " + MF.Name + " cannot be counted by distinct values.");
                    // Non-null values are compared as invariant strings, ignoring case, so "EUR"
                    // and "eur" count once.
                    Valuers.Add(g => (long)g.Where(r => r.ContainsKey(MF.Name) && r[MF.Name] != null).Select(r => Convert.ToString(r[MF.Name], CultureInfo.InvariantCulture)).Distinct(StringComparer.OrdinalIgnoreCase).Count());
                    continue;
                }
                // Aggregates is a comma-separated list matched exactly against the lowercased
                // aggregate. An empty list produces the "cannot be aggregated" message.
                if (!MF.Aggregates.Split(',').Contains(sAgg)) throw new AiToolError("Field " + MF.Name + " does not support '" + sAgg + "'." + (MF.Aggregates.Length > 0 ? " It supports: " + MF.Aggregates : " It cannot be aggregated."));
                if ((MF.Type == "date" || MF.Type == "datetime") && (sAgg == "min" || sAgg == "max"))
                {
                    Valuers.Add(g =>
                    {
                        var vals = new List<DateTime>();
                        // Values that do not parse as dates under the invariant culture are
                        // skipped. If none parse, the metric is null, and otherwise the result is
                        // a formatted string, not a DateTime.
                        foreach (var r in g) { DateTime d; if (r.ContainsKey(MF.Name) && r[MF.Name] != null && DateTime.TryParse(Convert.ToString(r[MF.Name], CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) vals.Add(d); }
                        if (vals.Count == 0) return null;
                        DateTime v = sAgg == "min" ? vals.Min() : vals.Max();
                        return (object)v.ToString(MF.Type == "date" ? "yyyy-MM-dd" : "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                    });
                    continue;
                }
                Valuers.Add(g =>
                {
                    var vals = new List<decimal>();
                    // Values that TryNumber rejects are skipped and null is returned if none
                    // remain. sum and avg are rounded to 4 decimals, while min and max are exact;
                    // for example, the avg of 1, 2 and 2 gives 1.6667.
                    foreach (var r in g) { decimal n; if (r.ContainsKey(MF.Name) && TryNumber(r[MF.Name], out n)) vals.Add(n); }
                    if (vals.Count == 0) return null;
                    switch (sAgg) { case "sum": return (object)Math.Round(vals.Sum(), 4); case "avg": return (object)Math.Round(vals.Average(), 4); case "min": return (object)vals.Min(); default: return (object)vals.Max(); }
                });
            }

            List<AiProviderField> GroupFields = new List<AiProviderField>();
            foreach (object o in List(A, "group_by"))
            {
                string sF = Convert.ToString(o).Trim();
                if (Regex.IsMatch(sF, @"^\w+\(")) throw new AiToolError("Date-part grouping (" + Clip(sF) + ") does not work on " + E.Name + ": its rows already carry their period; group by the period field.");
                AiProviderField F = ProviderField(E, sF);
                if (!F.Groupable) throw new AiToolError("Field " + F.Name + " cannot be grouped by.");
                GroupFields.Add(F);
            }

            // Buckets: one per combination of group values (or one for the whole set).
            var Keys = new List<object[]>();
            List<List<Dictionary<string,object>>> Buckets = new List<List<Dictionary<string,object>>>();
            if (GroupFields.Count == 0)
            {
                // Without group_by the whole row set is one bucket, even when it is empty. In that
                // case count gives 0 and the other metrics give null.
                Buckets.Add(Rows);
                Keys.Add(new object[0]);
            }
            else
            {
                var Index = new Dictionary<string,int>(StringComparer.OrdinalIgnoreCase);
                Buckets = new List<List<Dictionary<string,object>>>();
                foreach (Dictionary<string,object> r in Rows)
                {
                    object[] Key = GroupFields.Select(F => r.ContainsKey(F.Name) ? r[F.Name] : null).ToArray();
                    // The bucket key joins invariant strings with \x01 and compares them ignoring
                    // case. Null and empty share a bucket, "Paris" and "paris" merge, and the
                    // first row seen supplies the displayed key values.
                    string kk = string.Join("\x01", Key.Select(k => Convert.ToString(k, CultureInfo.InvariantCulture) ?? ""));
                    int Ix;
                    // Buckets are created in the order their first row appears, and Keys stays
                    // index-aligned with Buckets.
                    if (!Index.TryGetValue(kk, out Ix)) { Ix = Buckets.Count; Index[kk] = Ix; Buckets.Add(new List<Dictionary<string,object>>()); Keys.Add(Key); }
                    Buckets[Ix].Add(r);
                }
            }

            // One row per group, the group fields first, then one value per metric.
            List<Dictionary<string,object>> Grouped = new List<Dictionary<string,object>>();
            for (int i = 0; i < Buckets.Count; i++)
            {
                var o = new Dictionary<string,object>();
                for (int j = 0; j < GroupFields.Count; j++) o[GroupFields[j].Name] = Keys[i][j];
                // A single metric is written to the column "value"; with several, each column is
                // named by the trimmed metric text as given.
                for (int j = 0; j < Valuers.Count; j++) o[Metrics.Count == 1 ? "value" : Metrics[j]] = Valuers[j](Buckets[i]);
                Grouped.Add(o);
            }

            // Post-filters on the aggregated values, BEFORE ordering and the limit.
            foreach (object o in List(A, "having"))
            {
                var h = o as Dictionary<string,object>;
                // The group_by check runs only when at least one having item is present.
                if (GroupFields.Count == 0) throw new AiToolError("having needs group_by.");
                string sHm = Str(h, "metric").Trim(), sHop = Str(h, "op").Trim();
                // The metric id of the row: plain "value" is accepted only when there is one metric.
                string sKey = Metrics.Count == 1
                    ? ((string.Equals(sHm, Metrics[0], StringComparison.OrdinalIgnoreCase) || sHm == "value") ? "value" : null)
                    : Metrics.FirstOrDefault(x => string.Equals(x, sHm, StringComparison.OrdinalIgnoreCase));
                // Only metrics that were computed can be filtered, matched ignoring case.
                if (sKey == null) throw new AiToolError("having can only use a metric the call asked for: " + string.Join(", ", Metrics));
                decimal nHv; if (!TryNumber(h.ContainsKey("value") ? h["value"] : null, out nHv)) throw new AiToolError("having value must be a number.");
                if (!new[]{"=","!=","<","<=",">",">="}.Contains(sHop)) throw new AiToolError("having op must be one of = != < <= > >=.");
                // Each having item narrows the result of the previous one, so several items all
                // must hold. Groups whose metric is null or not numeric are dropped.
                Grouped = Grouped.Where(r =>
                {
                    decimal n; if (!TryNumber(r[sKey], out n)) return false;
                    switch (sHop) { case "=": return n == nHv; case "!=": return n != nHv; case "<": return n < nHv; case "<=": return n <= nHv; case ">": return n > nHv; default: return n >= nHv; }
                }).ToList();
            }

            string sOrder = Str(A, "order_by").Trim();
            // Groups are ordered by default on the single "value" column or the first metric,
            // descending.
            string sOrderKey = Metrics.Count == 1 ? "value" : Metrics[0];
            bool bDesc = true;
            if (sOrder.Length > 0)
            {
                string[] parts = sOrder.Split(new[]{ ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string dir = parts[parts.Length - 1].ToLowerInvariant();
                if (parts.Length > 1 && (dir == "asc" || dir == "desc")) { bDesc = (dir == "desc"); parts = parts.Take(parts.Length - 1).ToArray(); }
                string what = string.Join(" ", parts);
                // Allow ordering by any column actually in the result: group fields, metrics and "value".
                string colKey = Grouped.Count > 0 ? Grouped[0].Keys.FirstOrDefault(k => string.Equals(k, what, StringComparison.OrdinalIgnoreCase) || FieldKey(k) == FieldKey(what)) : null;
                if (colKey == null && Metrics.Any(x => string.Equals(x, what, StringComparison.OrdinalIgnoreCase))) colKey = Metrics.Count == 1 ? "value" : Metrics.First(x => string.Equals(x, what, StringComparison.OrdinalIgnoreCase));
                if (colKey == null && string.Equals(what, "value", StringComparison.OrdinalIgnoreCase)) colKey = sOrderKey;
                if (colKey != null) sOrderKey = colKey; else if (Grouped.Count > 0) throw new AiToolError("order_by must be value, a metric or a group_by field.");
            }
            // Ordering is skipped for ungrouped results and for a single group, since there is
            // nothing to reorder.
            if (GroupFields.Count > 0 && Grouped.Count > 1)
            {
                AiProviderField OrderF = E.Fields.FirstOrDefault(f => string.Equals(f.Name, sOrderKey, StringComparison.OrdinalIgnoreCase)) ?? new AiProviderField("value", "number", "");
                Grouped = Grouped.OrderBy(x => x, Comparer<Dictionary<string,object>>.Create(delegate(Dictionary<string,object> p, Dictionary<string,object> q)
                {
                    object vp = p.ContainsKey(sOrderKey) ? p[sOrderKey] : null, vq = q.ContainsKey(sOrderKey) ? q[sOrderKey] : null;
                    // As in ProviderRows, nulls stay last whichever direction is chosen.
                    if (vp == null && vq == null) return 0; if (vp == null) return 1; if (vq == null) return -1;
                    return (bDesc ? -1 : 1) * CompareProviderValues(OrderF, vp, vq);
                })).ToList();
            }
            int nLimit = ClampInt(A, "limit", 50, 200);
            // The limit applies after having and ordering, so the groups returned are the top ones
            // of the filtered set.
            bool bCut = Grouped.Count > nLimit;
            Result[Metrics.Count == 1 ? "metric" : "metrics"] = Metrics.Count == 1 ? (object)Metrics[0] : Metrics;
            Result["rows"] = Grouped.Take(nLimit).ToList();
            Result["truncated"] = bCut;
            // total_groups is reported only when groups were cut.
            if (bCut) Result["total_groups"] = Grouped.Count;
        }

        /// <summary>The operation kinds declared by the data providers, paired with the owning
        /// provider. A provider that fails to list its operations is skipped, unless it reports
        /// NotSupportedException. Core kinds are reserved: a provider kind with a core name is
        /// skipped, never shadowed.</summary>
        sealed class ProviderOpHit { public AiProviderOperation Op; public IAiDataProvider Owner; }

        static List<ProviderOpHit> ProviderOperations(AiToolContext ctx)
        {
            List<IAiDataProvider> Copy;
            // The shared Providers list is copied under its lock, and each provider is called
            // outside the lock on the copy.
            lock (Providers) Copy = Providers.ToList();
            var Hits = new List<ProviderOpHit>();
            // Unknown users see no provider operations at all.
            if (Copy.Count == 0 || !ctx.bKnownUser) return Hits;
            // "set_property" is preloaded as a taken name, so a provider operation with that name
            // is skipped. Across providers the first declaration of a trimmed name wins, ignoring
            // case.
            var Seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "set_property" };
            foreach (IAiDataProvider S in Copy)
            {
                List<AiProviderOperation> Ops;
                // The filter lets NotSupportedException pass uncaught to the caller, while any
                // other failure only skips that provider.
                try { Ops = S.Operations(ctx); } catch (Exception ex) when (!(ex is NotSupportedException)) { continue; }
                foreach (AiProviderOperation O in Ops ?? new List<AiProviderOperation>())
                {
                    if (O == null || string.IsNullOrWhiteSpace(O.Name)) continue;
                    if (!Seen.Add(O.Name.Trim())) continue;
                    Hits.Add(new ProviderOpHit { Op = O, Owner = S });
                }
            }
            return Hits;
        }

        /// <summary>The operation names the data providers declare.</summary>
        public static List<string> ProviderOperationNames(AiToolContext ctx)
        {
            // Names come back trimmed, in provider order, with duplicates already removed.
            return ProviderOperations(ctx).Select(h => h.Op.Name.Trim()).ToList();
        }

        /// <summary>Expand the provider operation items of a proposal through the owning provider.
        /// Returns the operations unchanged when none of them are provider kinds.</summary>
        static List<object> ExpandProviderOperations(AiToolContext ctx, List<object> RawOps, List<string> Warnings)
        {
            List<ProviderOpHit> Hits = ProviderOperations(ctx);
            if (Hits.Count == 0) return RawOps;
            // An item counts as a provider item when its "op" matches a declared name, ignoring
            // case. Non-dictionary items are always treated as core items.
            Func<object, ProviderOpHit> HitFor = o => { var d = o as Dictionary<string, object>; string n = d == null ? "" : Str(d, "op").Trim(); return Hits.FirstOrDefault(h => string.Equals(h.Op.Name.Trim(), n, StringComparison.OrdinalIgnoreCase)); };
            // The same list instance is returned when no provider item is present.
            if (!RawOps.Any(o => HitFor(o) != null)) return RawOps;
            // Core kinds keep their place; provider items share the remaining room.
            int nCore = RawOps.Count(o => HitFor(o) == null);
            int nUsed = 0;
            var Out = new List<object>();
            foreach (object O in RawOps)
            {
                ProviderOpHit H = HitFor(O);
                if (H == null) { Out.Add(O); continue; }
                var D = (Dictionary<string, object>)O;
                // Example: with 3 core items, the first provider item gets room 7. If it expands
                // to 4, the next one gets room 3.
                int nRoom = 10 - nCore - nUsed;
                if (nRoom <= 0) throw new AiToolError(H.Op.Name + " has no room: the proposal's own operations already use the " + 10 + " allowed. Propose in smaller parts.");
                var Item = new AiOperation();
                Item.Name = H.Op.Name.Trim();
                // Missing or non-dictionary args and scope become empty dictionaries, so providers
                // never receive null.
                Item.Args = D.ContainsKey("args") ? (D["args"] as Dictionary<string, object>) ?? new Dictionary<string, object>() : new Dictionary<string, object>();
                Item.Scope = D.ContainsKey("scope") ? (D["scope"] as Dictionary<string, object>) ?? new Dictionary<string, object>() : new Dictionary<string, object>();
                List<Dictionary<string, object>> Sub;
                // AiToolError and NotSupportedException pass through unchanged. Any other provider
                // failure becomes a generic AiToolError naming the operation.
                try { Sub = H.Owner.ExpandOperation(Item, ctx, nRoom, Warnings); } catch (AiToolError) { throw; } catch (NotSupportedException) { throw; } catch (Exception) { throw new AiToolError(H.Op.Name + " could not be expanded. Try different arguments or tell the user."); }
                Sub = Sub ?? new List<Dictionary<string, object>>();
                // The count is checked again here, so the budget holds even when a provider
                // returns more than the room it was given.
                if (Sub.Count > nRoom) throw new AiToolError(H.Op.Name + " expands to " + Sub.Count + " operations and only " + nRoom + " fit in this proposal. Narrow it or propose in smaller parts.");
                // Expanded operations take the place of the provider item, so the proposal keeps
                // its original order.
                foreach (Dictionary<string, object> P in Sub) Out.Add(P);
                nUsed += Sub.Count;
            }
            return Out;
        }
    }
}
