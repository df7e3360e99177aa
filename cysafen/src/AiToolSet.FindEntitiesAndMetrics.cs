/*
 * Searches entity records by name text, and turns metric and group_by strings into one
 * parameterized aggregate query per call. FindEntities runs one ranked LIKE query per searchable
 * entity. It folds rows that share a name into a single match and aliases person names when
 * required. ParseGroups, DatePartSql and the metric parsers (ParseMetric, ParseMetricAny,
 * ParseMetricCond, DistinctOperand) produce SQL fragments, and RunAggregate joins them with WHERE,
 * HAVING and ORDER BY. Values are added to one list P in the same order as their ? placeholders
 * appear in the SQL text, so the order of these calls matters. BuildTrend fits a least-squares
 * slope to RunAggregate's output and uses PeriodLabelNow to detect a period that is still in
 * progress.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace cysafen
{
    public static partial class AiToolSet
    {
        /// <summary>
        /// Returns {"matches": [...]}, with up to 10 distinct names per searched entity, plus an
        /// optional "note" (and "entities") that steers the model when the matches are all of one
        /// type or when nothing matched.
        /// </summary>
        static object FindEntities(AiToolContext ctx, Dictionary<string, object> A)
        {
            string sText = Str(A, "text").Trim();
            // Whitespace-only text is rejected before any entity is resolved or queried.
            if (sText.Length == 0) throw new AiToolError("Provide the text to search for.");
            // An empty types list leaves every visible entity with name fields as a candidate.
            List<object> Types = List(A, "types");
            // Candidate entities: only those with name fields.
            List<AiEntity> Cand = AiToolRegistry.VisibleTo(ctx).Where(e => e.NameFields.Length > 0).ToList();
            if (Types.Count > 0)
            {
                // Holds canonical entity names, so several spellings of one type resolve to a
                // single entry.
                var Want = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (string t in Types.Select(t => Convert.ToString(t)).Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    string sT = (t ?? "").Trim();
                    // An exact name is tried across all candidates first, then plural forms:
                    // "Part" finds "Parts", and "Company" finds "Companies".
                    var E = Cand.FirstOrDefault(e => string.Equals(e.Name, sT, StringComparison.OrdinalIgnoreCase))
                        ?? Cand.FirstOrDefault(e => string.Equals(e.Name, sT + "s", StringComparison.OrdinalIgnoreCase)
                            || (sT.EndsWith("y", StringComparison.OrdinalIgnoreCase)
                                && string.Equals(e.Name, sT.Substring(0, sT.Length - 1) + "ies", StringComparison.OrdinalIgnoreCase)));
                    // One unresolvable type fails the whole call instead of being skipped, and the
                    // error lists the valid names.
                    if (E == null) throw new AiToolError("Unknown type '" + Clip(t) + "'. Valid types: "
                        + string.Join(", ", Cand.Select(e => e.Name)));
                    Want.Add(E.Name);
                }
                // Filtering the candidate list keeps registry order, so results come out in that
                // order, not in the order the types were requested.
                Cand = Cand.Where(e => Want.Contains(e.Name)).ToList();
            }
            var Matches = new List<Dictionary<string, object>>();
            foreach (AiEntity E in Cand)
            {
                // Only the first name field drives the rank and the displayed name, while every
                // name field takes part in the WHERE match.
                AiField fName = E.Field(E.NameFields[0]);
                AiField fKey = E.Field(E.KeyField);
                AiField fCtx = (E.ContextField != null) ? E.Field(E.ContextField) : null;
                var P = new List<object>();
                // Rank: exact case-insensitive match first, then prefix match, then contains.
                string sRank = "CASE WHEN " + fName.Expression + " = ? THEN 0 WHEN " + fName.Expression + " LIKE ? THEN 1 ELSE 2 END";
                // The two rank placeholders come first in the SELECT, so their values must go into
                // P before the LIKE values.
                P.Add(sText);
                P.Add(EscapeLike(sText) + "%");
                string sLike = "%" + EscapeLike(sText) + "%";
                var Ors = new List<string>();
                foreach (string sNameField in E.NameFields)
                {
                    Ors.Add(E.Field(sNameField).Expression + " LIKE ?");
                    // One contains-pattern parameter per name field, in the same order as the OR
                    // terms.
                    P.Add(sLike);
                }
                // RowScope may append its own parameters to P. It runs after the LIKE values,
                // matching the scope clause's position at the end of the WHERE.
                string sScope = (E.RowScope != null) ? E.RowScope(ctx.gv, ctx, P) : "";
                // Raw name/key/context values; the person alias (no names to the model) is applied
                // when each match record is written. The query is identical either way, so turning
                // identity disclosure on cannot turn an unseen near-match into a result.
                string sSqlFm = "SELECT TOP 60 " + fKey.Expression + " AS id, " + fName.Expression + " AS n, "
                    + (fCtx != null ? fCtx.Expression : "NULL") + " AS c, " + sRank + " AS r FROM " + E.From
                    + " WHERE (" + string.Join(" OR ", Ors) + ")" + (sScope.Length > 0 ? " AND " + sScope : "") + " ORDER BY r, n";
                // GroupBy keeps first-appearance order, so groups follow rank order. Rows named
                // "Acme", "ACME " and "acme" become one match with three ids.
                foreach (IGrouping<string, DataRow> gr in Exec(ctx, sSqlFm, P).Rows.Cast<DataRow>()
                    .GroupBy(r => Convert.ToString(r["n"]).Trim().ToLowerInvariant()).Take(10))
                {
                    // The best-ranked row of the group supplies the spelling shown.
                    DataRow rw = gr.First();
                    string sName = Convert.ToString(rw["n"]);
                    var M = new Dictionary<string, object>
                    {
                        { "type", E.Name },
                        { "name", (fName.Person && ctx.ExcludeUserNames) ? ctx.AliasFor(sName) : sName },
                        { "ids", gr.Select(r => Convert.ToString(r["id"])).ToList() },
                        { "count", gr.Count() }
                    };
                    if (fCtx != null)
                    {
                        // Convert.ToString turns a NULL context into "", which the Length check
                        // drops.
                        var ctxs = gr.Select(r => Convert.ToString(r["c"])).Where(s => s.Length > 0).Distinct().ToList();
                        // Deduplicated again after aliasing, so the list holds no repeated alias.
                        if (fCtx.Person && ctx.ExcludeUserNames) ctxs = ctxs.Select(s => ctx.AliasFor(s)).Distinct().ToList();
                        // The context key is omitted rather than sent as an empty list.
                        if (ctxs.Count > 0) M["context"] = ctxs;
                    }
                    Matches.Add(M);
                }
            }
            var Out = new Dictionary<string, object> { { "matches", Matches } };
            // The note appears only for two or more matches that share one type. Matches spread
            // across types get no note.
            if (Matches.Count >= 2 && Matches.Select(m => Convert.ToString(m["type"])).Distinct().Count() == 1)
                Out["note"] = "All " + Matches.Count + " matches are of one type (" + Convert.ToString(Matches[0]["type"])
                    + "). Use all of their ids together (filter with 'in'); do not ask the user which one.";
            if (Matches.Count == 0)
            {
                // Ambiguous intent, e.g. "which engineers..." or "all users": the thing being asked about is
                // a kind of data the model can query by a filter, not a single record to name.
                string sCompact = Regex.Replace(sText.ToLowerInvariant(), "[^a-z0-9]+", "");
                // All visible entities are checked here, including those without name fields.
                // "Engineers" singularizes to "engineer" and is found in the example above. Names
                // of 4 letters or fewer keep their trailing s. The compacted text must be at least
                // 4 characters.
                var hint = AiToolRegistry.VisibleTo(ctx)
                    .Where(e => { string en = e.Name.ToLowerInvariant(); string singular = (en.EndsWith("s") && en.Length > 4) ? en.Substring(0, en.Length - 1) : en;
                                  return sCompact.Length >= 4 && sCompact.Contains(singular); })
                    .Select(e => e.Name).Take(3).ToList();
                // At most 3 entity names are suggested, and the note points the model at the
                // first.
                if (hint.Count > 0)
                {
                    Out["note"] = "No record is named that, but " + string.Join(", ", hint)
                        + " is a kind of data you can query. Use query with entity " + hint[0] + "; get_schema shows its fields.";
                    Out["entities"] = hint;
                }
            }
            return Out;
        }

        // group_by items are a field name, or a date bucket "month(CallDate)", "quarter()", "year()", "week()" or "day()".
        static string DatePartSql(string sPartName, string sField)
        {
            // A null or unknown part name falls through to the day bucket.
            switch ((sPartName ?? "").ToLowerInvariant())
            {
                case "year": return "YEAR(" + sField + ")";
                // Produces labels of the form YYYY-Qn, the same text PeriodLabelNow builds for
                // quarters.
                case "quarter": return "CAST(YEAR(" + sField + ") AS char(4)) + '-Q' + CAST(DATEPART(quarter, " + sField + ") AS char(1))";
                // Style 120 renders yyyy-mm-dd hh:mi:ss, and char(7) keeps only the yyyy-mm
                // prefix.
                case "month": return "CONVERT(char(7), " + sField + ", 120)";
                // The year is taken after shifting the date by 26 minus its ISO week, which moves
                // it into the ISO year. An early-January day in week 53 shifts back 27 days into
                // the prior year, and a late-December day in week 1 shifts forward 25 days. The
                // week number is zero-padded to two digits.
                case "week": return "CAST(YEAR(DATEADD(day, 26 - DATEPART(iso_week, " + sField + "), " + sField + ")) AS char(4)) + '-W' + RIGHT('0' + CAST(DATEPART(iso_week, " + sField + ") AS varchar(2)), 2)";
                // Casting to date drops the time, so each calendar day is one bucket.
                default: return "CAST(" + sField + " AS date)";  // day
            }
        }
        /// <summary>
        /// Each item is either a date bucket recognized by DatePartRx (group 1 is the part, group 2
        /// the field) or a plain groupable field. The limit of 3 is checked only after every item
        /// has parsed, so a bad field is reported before a count error.
        /// </summary>
        static List<GroupSpec> ParseGroups(AiToolContext ctx, AiEntity E, List<object> Raw)
        {
            var Groups = new List<GroupSpec>();
            foreach (object o in Raw)
            {
                string sG = Convert.ToString(o).Trim();
                Match m = DatePartRx.Match(sG);
                if (m.Success)
                {
                    AiField fD = GetField(ctx, E, m.Groups[2].Value.Trim());
                    if (fD.Type != "date" && fD.Type != "datetime") throw new AiToolError(m.Groups[1].Value + "() works on date fields only.");
                    string sExpr = DatePartSql(m.Groups[1].Value, fD.Expression);
                    // The label uses the field's canonical name, for example "month(CallDate)",
                    // and RunAggregate matches order_by against it. IsDatePart tells RunAggregate
                    // to format the key without the field's own formatting.
                    Groups.Add(new GroupSpec { Label = m.Groups[1].Value + "(" + fD.Name + ")", Expr = sExpr, Field = fD, IsDatePart = true });
                    continue;
                }
                AiField fG = GetField(ctx, E, sG);
                if (!fG.Groupable) throw new AiToolError("Field " + fG.Name + " cannot be used in group_by.");
                Groups.Add(new GroupSpec { Label = fG.Name, Expr = fG.Expression, Field = fG });
            }
            if (Groups.Count > 3) throw new AiToolError("group_by accepts at most 3 items.");
            return Groups;
        }
        /// <summary>
        /// Returns the canonical metric name, for example "avg:Hours", and passes out the SQL
        /// aggregate expression.
        /// </summary>
        static string ParseMetric(AiToolContext ctx, AiEntity E, string sMetric, out string sExpr)
        {
            sMetric = (sMetric ?? "").Trim();
            // "count" in any letter case becomes COUNT(*) with no field lookup.
            if (string.Equals(sMetric, "count", StringComparison.OrdinalIgnoreCase)) { sExpr = "COUNT(*)"; return "count"; }
            int c = sMetric.IndexOf(':');
            if (c < 0) throw new AiToolError("metric must be 'count' or 'sum:<field>', 'avg:<field>', 'min:<field>', 'max:<field>', 'count_distinct:<field>'.");
            string sOp = sMetric.Substring(0, c).Trim().ToLowerInvariant();
            if (sOp == "count_distinct")
            {
                // Accepts a plain field ("count_distinct:PartID") or a date bucket on a real date/time
                // column ("count_distinct:day(CallDate)") - the latter is "how many days had at least one
                // telephone call"; without the bucket it would just count distinct timestamps.
                string sName; string sInner; DistinctOperand(ctx, E, sMetric.Substring(c + 1).Trim(), out sName, out sInner);
                sExpr = "COUNT(DISTINCT " + sInner + ")";
                return sName;
            }
            // The operation is lowercased before it is looked up in the field's comma-separated
            // Aggregates list, so "SUM:Hours" passes when the list holds "sum".
            AiField f = GetField(ctx, E, sMetric.Substring(c + 1).Trim());
            if (!f.Aggregates.Split(',').Contains(sOp))
                throw new AiToolError("Field " + f.Name + " does not support '" + Clip(sOp) + "'." +
                    (f.Aggregates.Length > 0 ? " It supports: " + f.Aggregates : " It cannot be aggregated."));
            // Numeric sum and avg are cast to decimal(38,6). AVG over an integer column of 1 and 2
            // would give 1 in SQL Server, while the cast gives 1.5, and a large SUM cannot
            // overflow int.
            string sInner2 = (f.Type == "number" && (sOp == "sum" || sOp == "avg")) ? "CAST(" + f.Expression + " AS decimal(38,6))" : f.Expression;
            sExpr = sOp.ToUpperInvariant() + "(" + sInner2 + ")";
            return sOp + ":" + f.Name;
        }
        // count_distinct operand: a plain field, or a date bucket on a date or date/time column
        // ("day(CallDate)" = "at least one telephone call that day").
        static void DistinctOperand(AiToolContext ctx, AiEntity E, string sOperand, out string sName, out string sInner)
        {
            Match m = DatePartRx.Match(sOperand);
            if (m.Success)
            {
                AiField f = GetField(ctx, E, m.Groups[2].Value.Trim());
                if (f.Type != "date" && f.Type != "datetime") throw new AiToolError(m.Groups[1].Value + "() works on date fields only.");
                sInner = DatePartSql(m.Groups[1].Value, f.Expression);
                // The name is, for example, "count_distinct:day(CallDate)", using the field's
                // canonical name.
                sName = "count_distinct:" + m.Groups[1].Value + "(" + f.Name + ")";
                return;
            }
            AiField fp = GetField(ctx, E, sOperand);
            // Plain operands must be groupable, the same rule group_by applies.
            if (!fp.Groupable) throw new AiToolError("Field " + fp.Name + " cannot be used in count_distinct.");
            sInner = fp.Expression;
            sName = "count_distinct:" + fp.Name;
        }
        // True when a count_distinct metric buckets a date/time (not date-only) field.
        static bool DistinctUsesServerLocalDatePart(AiToolContext ctx, AiEntity E, string sMetric)
        {
            string s = (sMetric ?? "").Trim();
            if (!s.StartsWith("count_distinct:", StringComparison.OrdinalIgnoreCase)) return false;
            Match m = DatePartRx.Match(s.Substring(15).Trim());
            if (!m.Success) return false;
            return GetField(ctx, E, m.Groups[2].Value.Trim()).Type == "datetime";
        }
        /// <summary>
        /// NumFilters restrict only the numerator of a ratio. Plain metrics ignore them. Their
        /// parameters are added to P here, which is why RunAggregate parses metrics before it
        /// builds its WHERE.
        /// </summary>
        static string ParseMetricAny(AiToolContext ctx, AiEntity E, string sMetric, List<object> NumFilters, List<object> P, out string sExpr)
        {
            // ratio:<a>/<b> divides the value of any measure call by another (e.g. calls per day:
            // ratio:count/count_distinct:day(CallDate)). The math happens in SQL so the figure is exact.
            string s = (sMetric ?? "").Trim();
            if (s.StartsWith("ratio:", StringComparison.OrdinalIgnoreCase))
            {
                // "ratio:count/count_distinct:day(CallDate)" splits into "count" and
                // "count_distinct:day(CallDate)". A second slash makes three parts and is
                // rejected.
                string[] part = s.Substring(6).Split(new char[] { '/' });
                if (part.Length != 2 || part[0].Trim().Length == 0 || part[1].Trim().Length == 0)
                    throw new AiToolError("ratio must be 'ratio:<metric>/<metric>', for example ratio:sum:Hours/sum:Hours or ratio:count/count.");
                string sNum; string sDen;
                // With filters such as Status = closed, ratio:count/count gives the share of rows
                // that are closed, because only the numerator carries the condition.
                string sNumName = (NumFilters.Count > 0)
                    ? ParseMetricCond(ctx, E, part[0], string.Join(" AND ", BuildConditions(ctx, E, NumFilters, P)), out sNum)
                    : ParseMetric(ctx, E, part[0], out sNum);
                string sDenName = ParseMetric(ctx, E, part[1], out sDen);
                // The result is NULL when the denominator is NULL or 0, so SQL raises no
                // divide-by-zero error. Both sides go to decimal, so 7/2 yields 3.5 instead of
                // integer 3.
                sExpr = "CASE WHEN (" + sDen + ") IS NULL OR (" + sDen + ") = 0 THEN NULL ELSE CAST((" + sNum + ") AS decimal(38,6)) / CAST((" + sDen + ") AS decimal(38,6)) END";
                return "ratio:" + sNumName + "/" + sDenName;
            }
            return ParseMetric(ctx, E, s, out sExpr);
        }
        // A measure limited to the matching rows, used by compare_periods ("sum:Hours" -> "SUM(CASE WHEN ... THEN Hours END)").
        static string ParseMetricCond(AiToolContext ctx, AiEntity E, string sMetric, string sCond, out string sExpr)
        {
            if ((sMetric ?? "").Trim().StartsWith("ratio:", StringComparison.OrdinalIgnoreCase))
                throw new AiToolError("ratio works in a measure call, not with compare. Use query with metric ratio:... and group_by Month or Year to compare a ratio over time.");
            // ParseMetric validates the metric and supplies the name, and its unconditional
            // expression is discarded.
            string _n; string sName = ParseMetric(ctx, E, sMetric, out _n);
            if (sName == "count") { sExpr = "COUNT(CASE WHEN " + sCond + " THEN 1 END)"; return sName; }
            string t = sMetric.Trim();
            if (t.StartsWith("count_distinct:", StringComparison.OrdinalIgnoreCase))
            {
                string nm; string inner; DistinctOperand(ctx, E, t.Substring(15).Trim(), out nm, out inner);
                sExpr = "COUNT(DISTINCT CASE WHEN " + sCond + " THEN " + inner + " END)"; return sName;
            }
            // ParseMetric has already required a colon and an operation the field supports, so
            // IndexOf finds it here.
            string sOp = t.Substring(0, t.IndexOf(':')).Trim().ToLowerInvariant();
            AiField f2 = GetField(ctx, E, t.Substring(t.IndexOf(':') + 1).Trim());
            string inner2 = (f2.Type == "number" && (sOp == "sum" || sOp == "avg")) ? "CAST(" + f2.Expression + " AS decimal(38,6))" : f2.Expression;
            sExpr = sOp.ToUpperInvariant() + "(CASE WHEN " + sCond + " THEN " + inner2 + " END)";
            return sName;
        }
        // Returns "ASC" or "DESC" from the trailing token of order_by (e.g. "value desc"), or null when
        // there is none; sets sKey to the part before it.
        static string OrderByDirection(string sOrderBy, out string sKey)
        {
            sKey = ""; string sDir = null;
            if (string.IsNullOrWhiteSpace(sOrderBy)) return null;
            string[] tok = sOrderBy.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string s = tok[tok.Length - 1].ToLowerInvariant();
            if (tok.Length > 1 && (s == "asc" || s == "desc")) { sDir = s.ToUpperInvariant(); sKey = string.Join(" ", tok.Take(tok.Length - 1)); }
            else sKey = string.Join(" ", tok);
            return sDir;
        }
        // Aggregates metrics per group; group_by items may be plain fields or date buckets. Returns the group columns (formatted), the metric values and whether the result was cut at the limit.
        // If sOrderBy is empty the order is by the first metric DESC; the row cap is nLimit (fetched +1 to detect truncation).
        // having filters the aggregated rows, AFTER the aggregation: each item is
        // {"metric":"<an entry of metrics, by name or expression>","op":"="|"!="|"<"|"<="|">"|">=","value":n}.
        // Multiple items are ANDed.
        static AggResult RunAggregate(AiToolContext ctx, AiEntity E, List<string> Metrics, List<object> RawGroups,
            List<object> Filters, string sOrderBy, int nLimit, bool bOrderByGroupAsc, List<object> NumFilters = null, List<object> Having = null)
        {
            var R = new AggResult();
            var Parts = new List<string>();
            var P = new List<object>();
            // Metrics are parsed before BuildWhere so that ratio-numerator parameters come first
            // in P, matching their place in the SELECT ahead of the WHERE.
            foreach (string m in Metrics) { string sx; R.MetricNames.Add(ParseMetricAny(ctx, E, m, NumFilters ?? new List<object>(), P, out sx)); Parts.Add(sx); }
            var Groups = ParseGroups(ctx, E, RawGroups);
            R.Groups = Groups;
            // The WHERE text is appended directly after the FROM clause.
            string sWhere = BuildWhere(ctx, E, Filters, P);
            // HAVING: structured per-metric predicates over the aggregated rows, applied after the
            // aggregation, ANDed together. min:/max: values are converted like the field's own values.
            var HavingConds = new List<string>();
            if (Having != null && Having.Count > 0)
            {
                // Without group_by there is one aggregate row, so having is rejected.
                if (Groups.Count == 0) throw new AiToolError("having needs group_by: it filters the groups.");
                foreach (object o in Having)
                {
                    var hd = o as Dictionary<string, object>;
                    if (hd == null) throw new AiToolError("Each having item must be an object with metric, op and value.");
                    string sHMetric = Str(hd, "metric");
                    // Matches the metric as written, its Squash form, or its canonical name, so
                    // "AVG:hours" finds "avg:Hours".
                    int mi = Metrics.FindIndex(m => string.Equals(m.Trim(), sHMetric.Trim(), StringComparison.OrdinalIgnoreCase) || Squash(m) == Squash(sHMetric) || string.Equals(R.MetricNames[Metrics.IndexOf(m)], sHMetric.Trim(), StringComparison.OrdinalIgnoreCase));
                    if (mi < 0) throw new AiToolError("having metric must be one of the metrics of this call, for example " + R.MetricNames[0] + ".");
                    string sHOp = Str(hd, "op");
                    if (!new[] { "=", "!=", "<", "<=", ">", ">=" }.Contains(sHOp)) throw new AiToolError("having op must be one of =, !=, <, <=, >, >=.");
                    object oHv; hd.TryGetValue("value", out oHv);
                    if (oHv == null) throw new AiToolError("having needs a value.");
                    string sName = R.MetricNames[mi];
                    object oHVal;
                    // min: and max: values compare against the field's own type, such as a date,
                    // so the field name after the 4-character prefix is looked up. Other metrics
                    // need an invariant-culture number: "1.5" parses and "abc" does not.
                    if (sName.StartsWith("min:", StringComparison.Ordinal) || sName.StartsWith("max:", StringComparison.Ordinal))
                        oHVal = ConvertValue(ctx, GetField(ctx, E, sName.Substring(4)), oHv);
                    else
                    {
                        double hd_num;
                        if (!double.TryParse(Convert.ToString(oHv, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out hd_num))
                            throw new AiToolError("having value for " + sName + " must be a number.");
                        oHVal = hd_num;
                    }
                    CheckFilterValueLength(oHVal);
                    // Refers to the alias m{mi} of the derived table. Its value goes into P after
                    // the WHERE values, matching its place in the outer WHERE.
                    HavingConds.Add("m" + mi + " " + sHOp + " ?"); P.Add(oHVal);
                }
            }
            bool bHaving = HavingConds.Count > 0;
            var Sb = new StringBuilder("SELECT ");
            // With nLimit 20 the query asks for TOP (21), so a 21st row reveals truncation. An
            // ungrouped aggregate returns one row and needs no cap.
            if (Groups.Count > 0) Sb.Append("TOP (" + (nLimit + 1) + ") ");
            if (bHaving)
            {
                // The metric aliases cannot be used in the WHERE of their own SELECT, so with having the
                // aggregation is wrapped in a derived table and filtered by an outer WHERE.
                Sb.Append("* FROM (SELECT ");
                for (int i = 0; i < Groups.Count; i++) Sb.Append(Groups[i].Expr + " AS g" + i + ", ");
                Sb.Append(string.Join(", ", Parts.Select((x, i) => x + " AS m" + i)));
                Sb.Append(" FROM " + E.From + " " + sWhere + " GROUP BY " + string.Join(", ", Groups.Select(g => g.Expr)) + ") q WHERE " + string.Join(" AND ", HavingConds));
            }
            else
            {
                for (int i = 0; i < Groups.Count; i++) Sb.Append(Groups[i].Expr + " AS g" + i + ", ");
                Sb.Append(string.Join(", ", Parts.Select((x, i) => x + " AS m" + i)));
                Sb.Append(" FROM " + E.From + " " + sWhere);
            }
            if (Groups.Count > 0)
            {
                // With having, the GROUP BY is already inside the derived table, and ORDER BY then
                // uses the g and m aliases of q.
                if (!bHaving) Sb.Append(" GROUP BY " + string.Join(", ", Groups.Select(g => g.Expr)));
                string sKey; string sDir = OrderByDirection(sOrderBy, out sKey);
                int nMetric = -1;
                // An empty key or "value" selects the first metric. A key that names no metric
                // gives -1 and falls through to the group-label lookup.
                if (string.Equals(sKey, "value", StringComparison.OrdinalIgnoreCase) || sKey.Length == 0) nMetric = 0;
                else nMetric = Metrics.FindIndex(m => string.Equals(m.Trim(), sKey, StringComparison.OrdinalIgnoreCase) || Squash(m) == Squash(sKey) || string.Equals(R.MetricNames[Metrics.IndexOf(m)], sKey, StringComparison.OrdinalIgnoreCase));
                // With exactly one group, this flag overrides order_by and lists groups in
                // ascending key order.
                if (bOrderByGroupAsc && Groups.Count == 1)
                    Sb.Append(" ORDER BY g0 ASC");
                else if (nMetric >= 0)
                    Sb.Append(" ORDER BY m" + nMetric + " " + (sDir ?? "DESC") + string.Concat(Groups.Select((g, i) => ", g" + i + " ASC")));
                else
                {
                    int gi = Groups.FindIndex(g => string.Equals(g.Label, sKey, StringComparison.OrdinalIgnoreCase) || Squash(g.Label) == Squash(sKey));
                    if (gi < 0) throw new AiToolError("order_by must be 'value', a metric, or one of the group_by items.");
                    // "month(CallDate) desc" gives ORDER BY g0 DESC, followed by the other groups
                    // ascending.
                    Sb.Append(" ORDER BY g" + gi + " " + (sDir ?? "ASC") + string.Concat(Groups.Select((g, i) => i == gi ? "" : ", g" + i + " ASC")));
                }
            }
            // Stores the SQL text in the shared LastSql field before executing it.
            LastSql = Sb.ToString();
            DataTable tbl = Exec(ctx, Sb.ToString(), P);
            // Take drops the extra detection row when grouped.
            foreach (DataRow row in tbl.Rows.Cast<DataRow>().Take(Groups.Count > 0 ? nLimit : int.MaxValue))
            {
                var Key = new List<object>();
                // Date-part keys pass no field to Out, because their value is a bucket label or
                // year rather than a value of the field's type.
                for (int i = 0; i < Groups.Count; i++) Key.Add(Out(ctx, Groups[i].IsDatePart ? null : Groups[i].Field, row["g" + i]));
                R.Keys.Add(Key);
                R.Values.Add(Metrics.Select((m, i) => Out(ctx, null, row["m" + i])).ToList());
            }
            R.Truncated = Groups.Count > 0 && tbl.Rows.Count > nLimit;
            return R;
        }
        // Calendar label of the period containing NOW (user-relative), same format as PeriodLabel.
        public static string PeriodLabelNow(string sPart, DateTime Now)
        {
            switch ((sPart ?? "").ToLowerInvariant())
            {
                case "year": return Now.Year.ToString(CultureInfo.InvariantCulture);
                // Month 8 gives (8 - 1) / 3 + 1 = 3, so the label ends in Q3, the same form
                // DatePartSql produces.
                case "quarter": return Now.Year + "-Q" + ((Now.Month - 1) / 3 + 1);
                case "month": return Now.ToString("yyyy-MM", CultureInfo.InvariantCulture);
                case "week":
                    // ISO: week belongs to the year holding its Thursday.
                    int jsDow = ((int)Now.DayOfWeek + 6) % 7; // Mon=0..Sun=6
                    // jsDow maps Sunday (0) to 6 and Monday (1) to 0, so a Sunday's Thursday is 3
                    // days earlier and a Monday's is 3 days later.
                    DateTime thu = Now.Date.AddDays(3 - jsDow);
                    // A Thursday that is day 10 of its year gives 9 / 7 + 1 = 2, so the label ends
                    // in W02.
                    int iso = (thu.DayOfYear - 1) / 7 + 1;
                    return thu.Year + "-W" + iso.ToString("00", CultureInfo.InvariantCulture);
                default: return Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); // day
            }
        }
        // Least-squares direction over the period index restricted to the first nN values, dropping the
        // in-progress period when at least 3 complete ones remain. The slope must exceed
        // 0.02 * mean|value| to count as rising or falling.
        static Dictionary<string, object> BuildTrend(AggResult R, string sPart, DateTime NowUser)
        {
            var vals = new List<double>(); var labs = new List<string>();
            for (int i = 0; i < R.Keys.Count; i++)
            {
                // Rows with a NULL metric are skipped, so gaps close up and later periods move to
                // lower indexes.
                object v = R.Values[i][0]; if (v == null) continue;
                vals.Add(Convert.ToDouble(v, System.Globalization.CultureInfo.InvariantCulture));
                labs.Add(Convert.ToString(R.Keys[i][0], System.Globalization.CultureInfo.InvariantCulture));
            }
            var d = new Dictionary<string, object>();
            if (vals.Count == 0) { d["direction"] = "flat"; d["periods"] = 0; return d; }
            // The last row is treated as partial when its label equals the current period's label.
            // With only 3 values it is kept for the fit but still flagged.
            bool drop = (labs[labs.Count - 1] == PeriodLabelNow(sPart, NowUser));
            int nN = vals.Count; bool partialExcluded = false;
            if (drop && vals.Count - 1 >= 3) { nN = vals.Count - 1; partialExcluded = true; }
            // For 10, 12, 14: xbar = 1, ybar = 12, num = 4, den = 2, giving slope 2. The mean
            // magnitude is 12 and 2 > 0.24, so the direction is rising.
            double xbar = (nN - 1) / 2.0, ybar = vals.Take(nN).Average(), num = 0, den = 0;
            for (int j = 0; j < nN; j++) { num += (j - xbar) * (vals[j] - ybar); den += (j - xbar) * (j - xbar); }
            // With a single value den is 0 and the slope is 0, which reads as flat.
            double slope = den == 0 ? 0 : num / den;
            double mag = vals.Take(nN).Select(Math.Abs).Average();
            // When every value is zero the mean magnitude is 0, which forces flat and avoids
            // comparing against a zero threshold.
            string dir = (mag == 0 || Math.Abs(slope) < 0.02 * mag) ? "flat" : (slope > 0 ? "rising" : "falling");
            d["direction"] = dir; d["slope_per_period"] = Math.Round(slope, 4);
            // first and last come from the values used in the fit, so an excluded partial period
            // is not reported as last.
            d["first"] = Math.Round(vals[0], 4); d["last"] = Math.Round(vals[nN - 1], 4); d["periods"] = nN;
            if (drop) d["last_period_partial"] = true;
            if (partialExcluded) d["partial_last_excluded"] = true;
            return d;
        }
    }
}
