/*
 * Turns tool-call argument dictionaries into grouped aggregates, two-period comparisons and
 * single-record reads, and returns plain dictionaries of rows plus explanatory notes. Aggregate
 * validates arguments through ParseAggregate, may add a period range and a Monday-to-Friday filter
 * for TimeLogs, runs RunAggregate, reshapes its keys and values into rows, and may run a second
 * weekday-only pass. ComparePeriods builds its SQL directly: each period becomes a conditional
 * metric column, and TOP(limit+1) detects truncation. PartialPeriodNote and TryUserWallClock
 * supply its partial-period warning. GetRecord reads one row by id through QueryRows, then adds
 * metrics from each visible related entity.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace cysafen
{
    /// <summary>
    /// The analytical toolset. Every query names entities and fields; the engine
    /// composes the SQL from them.
    /// </summary>
    public static partial class AiToolSet
    {
        /// <summary>Shared by the query tool's aggregate mode.</summary>
        static AggCall ParseAggregate(AiToolContext ctx, Dictionary<string, object> A)
        {
            AiEntity E = GetEntity(ctx, Str(A, "entity"));
            var Metrics = new List<string>();
            var Mets = List(A, "metrics");
            string oneMetric = Str(A, "metric");
            // metric and metrics are mutually exclusive; when metrics is absent the single metric
            // is used as given, so Metrics always ends up with at least one entry.
            if (Mets.Count > 0 && oneMetric.Length > 0)
                throw new AiToolError("Use either metric or metrics, not both.");
            if (Mets.Count > 0)
            {
                // Up to six measures are accepted; a seventh is rejected before any SQL is built.
                if (Mets.Count > 6)
                    throw new AiToolError("metrics accepts at most " + 6 + " measures.");
                Metrics.AddRange(Mets.Select(o => Convert.ToString(o, CultureInfo.InvariantCulture)));
            }
            else Metrics.Add(oneMetric);

            // Trend is on only when the argument's string form equals "true" ignoring case; a
            // boolean true converts to "True" and matches, while any other value leaves trend off.
            bool Trend = false;
            object TrendArg;
            if (A.TryGetValue("trend", out TrendArg) && TrendArg != null)
                Trend = string.Equals(Convert.ToString(TrendArg, CultureInfo.InvariantCulture), "true", StringComparison.OrdinalIgnoreCase);
            var RawGroups = List(A, "group_by");
            string TrendPart = null;
            if (Trend)
            {
                // Trend needs exactly one group_by item that DatePartRx matches; its first capture
                // group is kept as TrendPart for BuildTrend.
                Match tm = RawGroups.Count == 1 ? DatePartRx.Match(Convert.ToString(RawGroups[0]).Trim()) : null;
                if (tm == null || !tm.Success)
                    throw new AiToolError("trend needs group_by with exactly one date part, such as Month(StartTime).");
                TrendPart = tm.Groups[1].Value;
            }

            var NumFilters = List(A, "numerator_filters");
            // A metric counts as a ratio when its trimmed text starts with "ratio:"; without one,
            // numerator_filters would have nothing to narrow.
            if (NumFilters.Count > 0 && !Metrics.Any(m => (m ?? "").Trim().StartsWith("ratio:", StringComparison.OrdinalIgnoreCase)))
                throw new AiToolError("numerator_filters applies to a ratio metric only. Use filters to narrow every metric.");

            // Filters is the caller's list object, and Aggregate may append to it before running
            // the query.
            return new AggCall
            {
                E = E, Metrics = Metrics,
                RawGroups = RawGroups,
                Filters = List(A, "filters"),
                NumFilters = NumFilters, Having = List(A, "having"),
                OrderBy = Str(A, "order_by"),
                bTrend = Trend, sTrendPart = TrendPart
            };
        }

        /// <summary>
        /// Parses the call, adjusts filters for TimeLogs day counts, runs the aggregate, then
        /// builds rows and layers notes onto the result; later notes either append to an earlier
        /// one or replace it.
        /// </summary>
        static object Aggregate(AiToolContext ctx, Dictionary<string, object> A)
        {
            AggCall ac = ParseAggregate(ctx, A);
            AiEntity E = ac.E;
            var Metrics = ac.Metrics;
            bool Trend = ac.bTrend;
            string TrendPart = ac.sTrendPart;
            bool bPeriodApplied = false, bWeekday = false;
            // A day count without a date range: apply the question's period,
            // using our own boundary words so the readback shows the same period.
            if (ctx.PeriodFrom != null && E.Name == "TimeLogs"
                && Metrics.Any(m => m.StartsWith("count_distinct:Day(", StringComparison.OrdinalIgnoreCase))
                && !HasDateFilter(ctx, E, ac.Filters))
            {
                // Builds a half-open range: from PeriodFrom, up to but excluding the day after
                // PeriodTo, so a PeriodTo on a month's last day becomes "< first day of next
                // month". PeriodTo must be in yyyy-MM-dd form or ParseExact throws.
                ac.Filters.Add(new Dictionary<string, object> { { "field", "StartTime" }, { "op", ">=" }, { "value", ctx.PeriodFrom } });
                ac.Filters.Add(new Dictionary<string, object> { { "field", "StartTime" }, { "op", "<" }, { "value", DateTime.ParseExact(ctx.PeriodTo, "yyyy-MM-dd", CultureInfo.InvariantCulture).AddDays(1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) } });
                bPeriodApplied = true;
            }
            if (E.Name == "TimeLogs")
            {
                // A question that speaks of working days counts the Mon-Fri days only:
                if (Metrics.Any(m => m.StartsWith("count_distinct:Day(", StringComparison.OrdinalIgnoreCase) || string.Equals(m, "count_distinct:StartTime", StringComparison.OrdinalIgnoreCase))
                    && ctx.UserTexts.Count > 0 && WeekdayWordsRx.IsMatch(ctx.UserTexts[ctx.UserTexts.Count - 1])
                    && !System.Linq.Enumerable.Any(System.Linq.Enumerable.OfType<Dictionary<string, object>>(ac.Filters), f => string.Equals(Str(f, "field"), "OnWeekday", StringComparison.OrdinalIgnoreCase)))
                {
                    // bWeekday records that this code added the filter, so the notes below can say
                    // so; a caller's own OnWeekday filter blocks this branch.
                    ac.Filters.Add(new Dictionary<string, object> { { "field", "OnWeekday" }, { "op", "=" }, { "value", true } });
                    bWeekday = true;
                }
            }
            int nLimit = ClampInt(A, "limit", 50, 200);
            // RunAggregate receives the filters as extended above, including any period and
            // weekday filters.
            var R = RunAggregate(ctx, E, Metrics, ac.RawGroups, ac.Filters, ac.OrderBy, nLimit, Trend, ac.NumFilters, ac.Having);

            var Rows = new List<Dictionary<string, object>>();
            for (int i = 0; i < R.Keys.Count; i++)
            {
                var row = new Dictionary<string, object>();
                // Group labels become row keys, so two groups sharing a label would overwrite each
                // other.
                for (int g = 0; g < R.Groups.Count; g++) row[R.Groups[g].Label] = R.Keys[i][g];
                // A single metric is reported under "value"; several metrics are keyed by their
                // names from RunAggregate.
                if (Metrics.Count == 1) row["value"] = R.Values[i][0];
                else for (int m = 0; m < Metrics.Count; m++) row[R.MetricNames[m]] = R.Values[i][m];
                // A ratio is a fraction; 'percent' is the same share times 100.
                for (int m = 0; m < Metrics.Count; m++)
                    if (R.MetricNames[m].StartsWith("ratio:", StringComparison.Ordinal))
                    {
                        object v = R.Values[i][m];
                        // For example, a ratio of 0.2534 gives a percent of 25.34; a null ratio
                        // stays null rather than becoming 0.
                        string key = Metrics.Count == 1 ? "percent" : R.MetricNames[m] + " percent";
                        row[key] = v == null ? null : (object)Math.Round(Convert.ToDouble(v, CultureInfo.InvariantCulture) * 100.0, 2);
                    }
                Rows.Add(row);
            }

            var result = new Dictionary<string, object> { { "entity", E.Name } };
            // One metric yields a "metric" name, several yield a "metrics" list, matching the row
            // keys chosen above.
            if (Metrics.Count == 1) result["metric"] = R.MetricNames[0]; else result["metrics"] = R.MetricNames;
            result["rows"] = Rows;
            result["truncated"] = R.Truncated;

            // Date parts are grouped in server-local time: say which basis applies.
            if (R.Groups.Any(g => g.IsDatePart && g.Field.Type == "datetime") || Metrics.Any(m => DistinctUsesServerLocalDatePart(ctx, E, m)))
            {
                // The basis is only stated when the user has a zone of their own.
                if (ctx.UserZone != null) result["group_time_basis"] = "server-local";
            }

            // The trend is judged against the current time in the user's zone.
            if (Trend) result["trend"] = BuildTrend(R, TrendPart, ctx.ToUserZone(DateTime.Now));

            if (Metrics.Any(m => m.StartsWith("count_distinct:Day(", StringComparison.OrdinalIgnoreCase)))
            {
                // This runs after the period filters may have been added, so an applied period
                // counts as given and only a call with no date filter at all gets the third note.
                bool bGiven = HasDateFilter(ctx, E, ac.Filters);
                if (bPeriodApplied && bWeekday)
                    result["note"] = "The call had no date range, so the period you asked about with get_schema (" + ctx.PeriodFrom + " to " + ctx.PeriodTo + ") was applied, counting only Monday to Friday because the question says working days.";
                else if (bPeriodApplied)
                    result["note"] = "The call had no date range, so the period you asked about with get_schema (" + ctx.PeriodFrom + " to " + ctx.PeriodTo + ") was applied. weekdays_only counts only Monday to Friday: use it when comparing with working days.";
                else if (!bGiven)
                    result["note"] = "No date range was applied, so this counts every day in the data. If the question named a period (this month, last week), call again with filters on the date field for that period.";
            }

            // A null group is not a real one: flag it so a ranking skips it.
            if (R.Groups.Count == 1 && !R.Groups[0].IsDatePart && R.Keys.Any(k => k[0] == null || k[0] == DBNull.Value))
            {
                // Only a single non-date group is checked; any existing note is kept, and the
                // truncation hint is added only when rows were cut off.
                result["note"] = ((result.ContainsKey("note") ? Convert.ToString(result["note"]) + " " : "")
                    + "A group with a null value means the records have no " + R.Groups[0].Label + " set; it is not a real one. When ranking, skip it, answer with the largest named group, and mention the null group's figure in a few words."
                    + (R.Truncated ? " The list was cut off, so the next named group is not shown: call again with a larger limit, or add a filter that " + R.Groups[0].Label + " is not empty." : ""));
            }

            // When the period was also applied, the first note already mentions working days, so
            // this is skipped to avoid saying it twice.
            if (bWeekday && !bPeriodApplied)
                result["note"] = ((result.ContainsKey("note") ? Convert.ToString(result["note"]) + " " : "") + "Counting only Monday to Friday because the question says working days.");

            // Only an ungrouped single-metric call with the applied period qualifies, so the
            // second pass returns one comparable figure; its note replaces every earlier note.
            if (bPeriodApplied && !bWeekday && R.Groups.Count == 0 && Metrics.Count == 1)
            {
                // Copies the filters, which already hold the applied period range, and adds the
                // weekday restriction without changing ac.Filters.
                var wf = new List<object>(ac.Filters) { new Dictionary<string, object> { { "field", "OnWeekday" }, { "op", "=" }, { "value", true } } };
                // The same question, weekdays restricted: for "of which on working days" notes.
                AggCall wc = ParseAggregate(ctx, new Dictionary<string, object>
                {
                    { "entity", E.Name }, { "metric", Metrics[0] }, { "filters", wf }
                });
                // With no groups the query yields one row, so a limit of 1 suffices and trend is
                // off.
                var w = RunAggregate(ctx, E, wc.Metrics, wc.RawGroups, wc.Filters, wc.OrderBy, 1, false, wc.NumFilters, wc.Having);
                if (w.Values.Count > 0)
                {
                    result["weekdays_only"] = w.Values[0][0];
                    // wholeN is the full-period count from the first pass, shown next to the
                    // weekday-only count.
                    object wholeN = R.Values.Count > 0 ? R.Values[0][0] : null;
                    result["note"] = "The call had no date range, so the period you asked about with get_schema (" + ctx.PeriodFrom + " to " + ctx.PeriodTo + ") was applied. Of the "
                        + Convert.ToString(wholeN, CultureInfo.InvariantCulture) + " days, " + Convert.ToString(w.Values[0][0], CultureInfo.InvariantCulture)
                        + " are Monday to Friday: use " + Convert.ToString(w.Values[0][0], CultureInfo.InvariantCulture) + " when comparing with working days.";
                }
            }
            return result;
        }

        /// <summary>
        /// True when any filter names a field that resolves to a date or datetime; entries that are
        /// not dictionaries are skipped, and unknown fields count as not dates because the
        /// AiToolError is swallowed.
        /// </summary>
        static bool HasDateFilter(AiToolContext ctx, AiEntity E, List<object> Filters)
        {
            return System.Linq.Enumerable.Any(System.Linq.Enumerable.OfType<Dictionary<string, object>>(Filters), f =>
            {
                try { AiField fd = GetField(ctx, E, Str(f, "field"), null); return fd.Type == "datetime" || fd.Type == "date"; }
                catch (AiToolError) { return false; }
            });
        }
        /// <summary>
        /// Renders a boundary as the caller will read it back: date fields as a bare day, datetime
        /// fields converted to the user zone with seconds.
        /// </summary>
        static string EchoBoundary(AiToolContext ctx, AiField DateF, string sValue)
        {
            var parsed = (DateTime)ConvertValue(ctx, DateF, sValue);
            return DateF.Type == "date"
                ? parsed.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                : ctx.ToUserZone(parsed).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Compares one metric across two half-open periods on a date field, optionally grouped,
        /// with diff (b minus a) and percentage change per group.
        /// </summary>
        static object ComparePeriods(AiToolContext ctx, Dictionary<string, object> A)
        {
            AiEntity E = GetEntity(ctx, Str(A, "entity"));
            AiField DateF = GetField(ctx, E, Str(A, "date_field"), null);
            if (DateF.Type != "date" && DateF.Type != "datetime")
                throw new AiToolError("date_field must be a date field.");
            int nLimit = ClampInt(A, "limit", 50, 200);

            var pa = A.ContainsKey("period_a") ? A["period_a"] as Dictionary<string, object> : null;
            var pb = A.ContainsKey("period_b") ? A["period_b"] as Dictionary<string, object> : null;
            // All default periods and the partial-period checks use now in the user's zone.
            DateTime NowUser = ctx.ToUserZone(DateTime.Now);
            bool bDefaulted = false;
            string sFromA, sToA, sFromB, sToB;
            if (pa == null && pb == null)
            {
                // Default periods: with now in month m, period_b covers months m-3 to m-1 and
                // period_a the three months before, each ending exclusively at the next one's
                // start, so the running month is left out.
                var monthStart = new DateTime(NowUser.Year, NowUser.Month, 1);
                sToB = monthStart.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                sFromB = monthStart.AddMonths(-3).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                sToA = sFromB;
                sFromA = monthStart.AddMonths(-6).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                bDefaulted = true;
            }
            else
            {
                // One given period without the other is rejected rather than filled with a
                // default.
                if (pa == null || pb == null)
                    throw new AiToolError("Give both period_a and period_b (each with from and to), or neither to compare the last 3 full months with the 3 months before.");
                sFromA = Str(pa, "from"); sToA = Str(pa, "to");
                sFromB = Str(pb, "from"); sToB = Str(pb, "to");
                if (sFromA.Length == 0 || sToA.Length == 0 || sFromB.Length == 0 || sToB.Length == 0)
                    throw new AiToolError("period_a and period_b must each have from and to.");
            }

            string Metric = Str(A, "metric");
            var Groups = ParseGroups(ctx, E, List(A, "group_by"));
            string DateExpr = DateF.Expression;

            // Both periods use half-open ranges with placeholders, so a day or instant on a shared
            // boundary falls into exactly one period.
            string condA = "(" + DateExpr + " >= ? AND " + DateExpr + " < ?)";
            string condB = "(" + DateExpr + " >= ? AND " + DateExpr + " < ?)";
            string msel;
            // ParseMetricCond folds each condition into a metric select expression; only the first
            // call's core name is kept for the response's metric field.
            string mcore = ParseMetricCond(ctx, E, Metric, condA, out msel);
            string msel2;
            ParseMetricCond(ctx, E, Metric, condB, out msel2);

            // Parameter order must follow placeholder order in the SQL text: period_a's pair in
            // the first metric column, then period_b's pair, then BuildWhere's filter values, then
            // the four boundary values of the period clause below.
            var param = new List<object> { ConvertValue(ctx, DateF, sFromA), ConvertValue(ctx, DateF, sToA), ConvertValue(ctx, DateF, sFromB), ConvertValue(ctx, DateF, sToB) };
            // Rows outside both periods must not be counted.
            string where = BuildWhere(ctx, E, List(A, "filters"), param);
            // Keeps only rows inside either period; it is appended after the filters, so its four
            // values are added after BuildWhere's.
            string outsideB = "((" + DateExpr + " >= ? AND " + DateExpr + " < ?) OR (" + DateExpr + " >= ? AND " + DateExpr + " < ?))";
            where = (where.Length == 0 ? "WHERE " : where + " AND ") + outsideB;
            param.Add(ConvertValue(ctx, DateF, sFromA)); param.Add(ConvertValue(ctx, DateF, sToA));
            param.Add(ConvertValue(ctx, DateF, sFromB)); param.Add(ConvertValue(ctx, DateF, sToB));

            string sKey;
            // When no direction is given, numeric keys sort descending and group keys ascending.
            string dir = OrderByDirection(Str(A, "order_by"), out sKey);
            string order;
            if (sKey.Length == 0 || string.Equals(sKey, "diff", StringComparison.OrdinalIgnoreCase))
                order = "diff " + (dir ?? "DESC");
            else if (string.Equals(sKey, "pct_change", StringComparison.OrdinalIgnoreCase))
                order = "CASE WHEN pct IS NULL THEN 1 ELSE 0 END, pct " + (dir ?? "DESC");
            else if (string.Equals(sKey, "a", StringComparison.OrdinalIgnoreCase))
                order = "a " + (dir ?? "DESC");
            else if (string.Equals(sKey, "b", StringComparison.OrdinalIgnoreCase))
                order = "b " + (dir ?? "DESC");
            else
            {
                // A group matches by its label ignoring case, or when both sides are equal after
                // Squash.
                int gi = Groups.FindIndex(g => string.Equals(g.Label, sKey, StringComparison.OrdinalIgnoreCase) || Squash(g.Label) == Squash(sKey));
                if (gi < 0) throw new AiToolError("order_by must be diff, pct_change, a, b or one of the group_by items.");
                order = "g" + gi + " " + (dir ?? "ASC");
            }

            {
                // A tie-breaker on every group: when rows tie on the ordered value,
                // SQL Server returns ties in arbitrary order and TOP picks an
                // arbitrary set.
                int nOrdered = -1;
                // The group already used as the ordering key is left out of the tie-breakers.
                if (sKey.Length > 0 && !new[] { "diff", "pct_change", "a", "b" }.Contains(sKey.ToLowerInvariant()))
                    nOrdered = Groups.FindIndex(g => string.Equals(g.Label, sKey, StringComparison.OrdinalIgnoreCase) || Squash(g.Label) == Squash(sKey));
                // For example, with two groups ordered by diff this gives "diff DESC, g0 ASC, g1
                // ASC".
                order += string.Concat(Groups.Select((g, i) => i == nOrdered ? "" : ", g" + i + " ASC"));
            }
            string cols = string.Join("", Groups.Select((g, i) => g.Expr + " AS g" + i + ", "));
            string innerCols = string.Join("", Groups.Select((g, i) => "g" + i + ", "));
            // The innermost query groups and computes a and b, with COALESCE turning empty periods
            // into 0; the middle adds diff and pct (null when a is 0); the outer TOP fetches one
            // row more than the limit, e.g. 51 for a limit of 50, to detect truncation.
            string sql = "SELECT TOP (" + (nLimit + 1) + ") * FROM "
              + "(SELECT " + innerCols + "a, b, b - a AS diff, CASE WHEN a = 0 THEN NULL ELSE (b - a) * 100.0 / a END AS pct FROM "
              + "(SELECT " + cols + "COALESCE(" + msel + ", 0) AS a, COALESCE(" + msel2 + ", 0) AS b "
              + "FROM " + E.From + " " + where
              + (Groups.Count > 0 ? " GROUP BY " + string.Join(", ", Groups.Select(g => g.Expr)) : "")
              + ") q) r ORDER BY " + order;
            // LastSql keeps the statement in shared static state for later reading.
            LastSql = sql;

            var t = Exec(ctx, sql, param);
            var Rows = new List<Dictionary<string, object>>();
            // Only nLimit rows are returned; an extra fetched row only sets truncated below.
            foreach (DataRow dr in t.Rows.Cast<DataRow>().Take(nLimit))
            {
                var row = new Dictionary<string, object>();
                for (int i = 0; i < Groups.Count; i++)
                    row[Groups[i].Label] = Out(ctx, Groups[i].IsDatePart ? null : Groups[i].Field, dr["g" + i], false);
                // a and b were COALESCEd to 0 in SQL, so these conversions do not meet DBNull.
                double da = Convert.ToDouble(dr["a"], CultureInfo.InvariantCulture);
                double db = Convert.ToDouble(dr["b"], CultureInfo.InvariantCulture);
                row["a"] = Math.Round(da, 4);
                row["b"] = Math.Round(db, 4);
                row["diff"] = Math.Round(db - da, 4);
                // pct_change is recomputed here rather than read from the pct column; when both a
                // and b are 0 it is null and the row gets no new flag.
                bool bNew = da == 0;
                row["pct_change"] = bNew ? null : (object)Math.Round((db - da) * 100.0 / da, 2);
                // A group absent in period_a is "new" or "returned", not an infinite
                // increase.
                if (bNew && db != 0) row["new"] = true;
                Rows.Add(row);
            }
            // A period counts as partial when its end boundary parses and lies after the user's
            // current time; an unparsable boundary counts as not partial.
            bool Partial(string sTo2)
            {
                DateTime bound;
                return DateTime.TryParse(sTo2, CultureInfo.InvariantCulture, DateTimeStyles.None, out bound) && bound > NowUser;
            }

            var cmp = new Dictionary<string, object>
            {
                { "entity", E.Name }, { "metric", mcore }, { "diff_meaning", "b minus a" },
                { "period_a", new Dictionary<string, object> { { "from", EchoBoundary(ctx, DateF, sFromA) }, { "to", EchoBoundary(ctx, DateF, sToA) } } },
                { "period_b", new Dictionary<string, object> { { "from", EchoBoundary(ctx, DateF, sFromB) }, { "to", EchoBoundary(ctx, DateF, sToB) } } },
                { "rows", Rows },
                { "period_a_is_partial", Partial(sToA) },
                { "period_b_is_partial", Partial(sToB) },
                { "truncated", t.Rows.Count > nLimit }
            };
            // periods_defaulted tells the caller the periods came from the default split rather
            // than from its own arguments.
            if (bDefaulted) cmp["periods_defaulted"] = true;
            // Same as the aggregate path: name the basis the boundaries were grouped on.
            if (Groups.Any(g => g.IsDatePart && g.Field.Type == "datetime") && ctx.UserZone != null)
                cmp["group_time_basis"] = "server-local";

            // Boundaries are passed as the caller wrote them; TryUserWallClock handles their zone.
            var pn = PartialPeriodNote(ctx, DateF, sFromA, sToA, sFromB, sToB, NowUser);
            if (pn != null) cmp["partial_note"] = pn;

            // Task hour totals are lifetime figures, not work done in a period:
            // point to the time logs instead.
            if (E.Name == "ProjectTasks")
            {
                // The check runs on the metric's text, so any metric naming either hours field
                // gets the note.
                bool HoursMetric = Regex.IsMatch(Metric ?? "", @"ActualHours|RemainingHours", RegexOptions.IgnoreCase);
                if (HoursMetric)
                    cmp["note"] = "ActualHours and RemainingHours are lifetime totals per task, not work done in a period, " +
                        "so this comparison does not show whether work is rising. For work done in a period, call query on TimeLogs " +
                        "with metric sum:Hours, compare {date_field StartTime} and group_by TaskName.";
            }
            return cmp;
        }

        /// <summary>A running current period compared with a complete one makes the
        /// totals incomparable: say so and suggest comparing the same span. Both
        /// boundaries are read as user wall-clock times.</summary>
        public static string PartialPeriodNote(AiToolContext ctx, AiField DateF, string sFromA, string sToA,
            string sFromB, string sToB, DateTime NowUser)
        {
            // An unreadable boundary means no note at all rather than an error.
            DateTime aFrom, aTo, bFrom, bTo;
            if (!TryUserWallClock(ctx, sFromA, out aFrom) || !TryUserWallClock(ctx, sToA, out aTo)
                || !TryUserWallClock(ctx, sFromB, out bFrom) || !TryUserWallClock(ctx, sToB, out bTo))
                return null;
            // A period is live only when now lies strictly between its start and end.
            bool aLive = aTo > NowUser && aFrom < NowUser, bLive = bTo > NowUser && bFrom < NowUser;
            // Two live or two complete periods are comparable, so no note is needed.
            if (aLive == bLive) return null;
            string liveName = bLive ? "period_b" : "period_a";
            string otherName = bLive ? "period_a" : "period_b";
            DateTime thisFrom = bLive ? bFrom : aFrom;
            DateTime thisTo = bLive ? bTo : aTo;
            DateTime otherFrom = bLive ? aFrom : bFrom;
            // Elapsed time runs to the start of today, so today's partial day is excluded; with a
            // start at midnight on day 1 and now on day 11, elapsed is 10 days.
            TimeSpan elapsed = NowUser.Date - thisFrom;
            if (elapsed.TotalDays < 1)
                return liveName + " started less than a day ago, so its total is not comparable with a complete period yet. Do not report the change.";
            // The end of the same span in the complete period.
            DateTime match = otherFrom + elapsed;
            // Date fields show days only; datetime fields include the time of day.
            string fmt = DateF.Type == "date" ? "yyyy-MM-dd" : "yyyy-MM-ddTHH:mm:ss";
            return liveName + " is still running: it holds " + elapsed.TotalDays.ToString("F0", CultureInfo.InvariantCulture) + " of its "
                + (thisTo - thisFrom).TotalDays.ToString("F0", CultureInfo.InvariantCulture) + " days, so its total is not comparable with a complete period. "
                + "Compare the same span instead: " + otherName + " from " + otherFrom.ToString(fmt, CultureInfo.InvariantCulture) + " to "
                + match.ToString(fmt, CultureInfo.InvariantCulture) + " against " + liveName + " from " + thisFrom.ToString(fmt, CultureInfo.InvariantCulture)
                + " to " + NowUser.Date.ToString(fmt, CultureInfo.InvariantCulture) + ", or group by Month with trend. "
                + "Do not report the change between a complete and a running period.";
        }

        /// <summary>Reads a user wall-clock string: offset-bearing instants are
        /// rendered in the user zone; unmarked strings and date-only dates are
        /// already user wall-clock.</summary>
        static bool TryUserWallClock(AiToolContext ctx, string s, out DateTime dt)
        {
            // Returns false with dt at MinValue for a null or empty string.
            dt = DateTime.MinValue;
            if (string.IsNullOrEmpty(s)) return false;
            // Strings carrying an offset are converted to the user zone, or to the server zone
            // when the user has none; other strings are parsed as-is with no conversion.
            if (OffsetRx.IsMatch(s.Trim()))
            {
                DateTimeOffset dto;
                if (!DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out dto)) return false;
                dt = TimeZoneInfo.ConvertTime(dto, ctx.UserZone ?? TimeZoneInfo.Local).DateTime;
                return true;
            }
            return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
        }
        static object FindEntitiesRecord(AiToolContext ctx, Dictionary<string, object> A)
        {
            // Text or types mean a name search, so they cannot be combined with the id read this
            // path performs.
            if (Str(A, "text").Length > 0 || List(A, "types").Count > 0)
                throw new AiToolError("Give either text (and optionally types) to find records by name, or type and id to read one record, not both.");
            return GetRecord(ctx, A);
        }

        static object GetRecord(AiToolContext ctx, Dictionary<string, object> A)
        {
            // entity is accepted in place of type.
            string sType = Str(A, "type"); if (sType.Length == 0) sType = Str(A, "entity");
            AiEntity E = GetEntity(ctx, sType);
            string sId = Str(A, "id").Trim();
            // The id must match GuidRx before it is used in a filter.
            if (!GuidRx.IsMatch(sId))
                throw new AiToolError("id must be a record id, as find_entities or an earlier result gives it.");

            // The read reuses the row query with an Id equality filter, every field and a limit of
            // 1.
            var qa = new Dictionary<string, object>
            {
                { "entity", E.Name },
                { "fields", new List<object> { "*" } },
                { "limit", 1 },
                { "filters", new List<object> { new Dictionary<string, object> { { "field", "Id" }, { "op", "=" }, { "value", sId } } } }
            };
            // QueryRows is expected to return a dictionary whose rows entry is a list of row
            // dictionaries.
            var rows = (List<Dictionary<string, object>>)((Dictionary<string, object>)QueryRows(ctx, qa))["rows"];
            if (rows.Count == 0) throw new AiToolError("No record found with that id.");
            var result = new Dictionary<string, object>
            {
                { "type", E.Name }, { "id", sId },
                { "record", rows[0] }
            };

            var visible = AiToolRegistry.VisibleTo(ctx);
            var related = new Dictionary<string, object>();
            // Related entities the account cannot see are skipped.
            foreach (AiRelated Rel in E.Related)
            {
                AiEntity R = System.Linq.Enumerable.FirstOrDefault(visible, e => e.Name == Rel.Entity);
                if (R == null) continue;
                try
                {
                    // GetField is called only to confirm the link field exists; an AiToolError
                    // skips that related entity.
                    GetField(ctx, R, Rel.ByField, null);
                    var mets = new List<string>();
                    foreach (string m in Rel.Metrics)
                    {
                        // Each metric is checked with ParseMetric; ones that fail are dropped, and
                        // an entity left with none is skipped.
                        try { string core; ParseMetric(ctx, R, m, out core); mets.Add(m); }
                        catch (AiToolError) { /* a shortcut the account cannot use */ }
                    }
                    if (mets.Count == 0) continue;
                    var relFilters = new List<object> { new Dictionary<string, object> { { "field", Rel.ByField }, { "op", "=" }, { "value", sId } } };
                    // No groups and a limit of 1 give a single totals row for records linked to
                    // this id.
                    var relRun = RunAggregate(ctx, R, mets, new List<object>(), relFilters, "", 1, false, null, null);
                    var MetricRow = new Dictionary<string, object>();
                    for (int i = 0; i < relRun.MetricNames.Count; i++)
                        MetricRow[relRun.MetricNames[i]] = relRun.Values.Count > 0 ? relRun.Values[0][i] : null;
                    related[R.Name] = MetricRow;
                }
                catch (AiToolError) { }
            }
            if (related.Count > 0) result["related"] = related;

            return result;
        }

        /// <summary>Control characters and double quotes would leak into the
        /// context message, so keep them out of the knowledge text.</summary>
        static string CleanDefinitionText(string s)
        {
            // Null input yields an empty string; control characters become spaces and double
            // quotes become single quotes, then whitespace runs collapse, so a tab, a quoted word
            // and a newline end up as single spaces around 'word'.
            var sb = new StringBuilder();
            foreach (char ch in s ?? "")
                sb.Append(char.IsControl(ch) ? ' ' : (ch == '"' ? '\'' : ch));
            return Regex.Replace(sb.ToString(), @"\s+", " ").Trim();
        }
    }
}
