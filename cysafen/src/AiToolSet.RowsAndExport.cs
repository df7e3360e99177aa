using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace cysafen
{
    // SQL tool library behind export_file. The AI never writes SQL or grids: it names
    // an entity and fields from the catalogue, and these tools build and run the SQL,
    // with every value passed as a parameter and the chat user's visibility applied.
    public static partial class AiToolSet
    {
        // ------------------------------------------------------------------ definitions

        // Stores what a word in the user question means in this chat, so it need not
        // be asked again.
        private static object RememberDefinition(AiToolContext ctx, Dictionary<string, object> A)
        {
            string sTerm = CleanDefinitionText(Str(A, "term"));
            string sMeaning = CleanDefinitionText(Str(A, "meaning"));
            if (sTerm.Length < 2 || sTerm.Length > MaxTermChars)
                throw new AiToolError("term must be the word the user used (2 to " + MaxTermChars + " characters).");
            if (sMeaning.Length < 3 || sMeaning.Length > 200)
                throw new AiToolError("meaning must say in a short phrase what the user meant (3 to " + 200 + " characters).");

            // The term must occur, ignoring case, as a substring of some user message in this
            // chat.
            if (!ctx.UserTexts.Any(t => t.IndexOf(sTerm, StringComparison.OrdinalIgnoreCase) >= 0))
                throw new AiToolError("Only a word the user used in this chat can be remembered. Ask the user what they mean first.");

            int iAt = ctx.Definitions.FindIndex(d =>
                string.Equals(d.Key, sTerm, StringComparison.OrdinalIgnoreCase));
            // A term already held is replaced in place, so redefining it never counts against the
            // limit of 10.
            if (iAt >= 0)
                ctx.Definitions[iAt] = new KeyValuePair<string, string>(sTerm, sMeaning);
            else
            {
                if (ctx.Definitions.Count >= 10)
                    throw new AiToolError("The chat already holds " + 10 + " definitions.");
                ctx.Definitions.Add(new KeyValuePair<string, string>(sTerm, sMeaning));
            }
            return new Dictionary<string, object>
            {
                { "saved", true }, { "term", sTerm }, { "meaning", sMeaning },
                { "definitions", ctx.Definitions.Count }
            };
        }

        /* ---------------------------------------------------------------- query_rows */

        // The field list, filter list and order clause of a rows query is shared by
        // query_rows and export_file, so an export of a question is the question's
        // rows. Returns the clauses, for export_file to build and run its own query.
        private static RowsQuery PrepareRows(AiToolContext ctx, Dictionary<string, object> A)
        {
            AiEntity E = GetEntity(ctx, Str(A, "entity"));

            List<object> rawFields = List(A, "fields");
            // An empty field list or a "*" anywhere in it means all visible fields. That set
            // leaves out computed fields, while an explicit list can name them.
            bool bAllFields = rawFields.Count == 0
                || rawFields.Any(o => Convert.ToString(o).Trim() == "*");
            List<AiField> Fields = bAllFields
                ? AiToolRegistry.VisibleFields(ctx, E).Where(f => f.Selectable && !f.Computed).ToList()
                : rawFields.Select(o => GetField(ctx, E, Convert.ToString(o), null))
                    .Where(f => f.Selectable).ToList();
            List<AiField> Computed = Fields.Where(f => f.Computed).ToList();
            Fields = Fields.Where(f => !f.Computed).ToList();

            // A computed field needs the entity key committed with it to pair the rows.
            bool bHiddenKey = false;
            // The key is added only when a computed field is asked for and the key is not already
            // selected. bHiddenKey records that it was not requested.
            if (Computed.Count > 0 && !Fields.Any(
                    f => string.Equals(f.Name, E.KeyField, StringComparison.OrdinalIgnoreCase)))
            { Fields.Add(E.Field(E.KeyField)); bHiddenKey = true; }

            List<object> parms = new List<object>();
            string sWhere = BuildWhere(ctx, E, List(A, "filters"), parms);

            string sOrder = "";
            string sOrderBy = Str(A, "order_by").Trim();
            if (sOrderBy.Length > 0)
            {
                string[] parts = sOrderBy.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string sDir = "ASC";
                // The last word counts as a direction only when there is more than one word, so
                // "desc" alone is looked up as a field. "Start Date desc" sorts field "Start Date"
                // descending.
                string sLast = parts[parts.Length - 1].ToLowerInvariant();
                if (parts.Length > 1 && (sLast == "asc" || sLast == "desc"))
                {
                    sDir = sLast.ToUpperInvariant();
                    parts = parts.Take(parts.Length - 1).ToArray();
                }
                AiField OrderF = GetField(ctx, E, string.Join(" ", parts), null);
                sOrder = " ORDER BY " + OrderF.Expression + " " + sDir;
            }
            return new RowsQuery { E = E, Fields = Fields,
                bAllFields = bAllFields, P = parms, sWhere = sWhere, sOrder = sOrder,
                Computed = Computed, bHiddenKey = bHiddenKey };
        }

        // offset is the number of rows the query skips, so a caller can page through
        // a list the AI sees only a few rows of. 0 when it is absent.
        private static int ClampOffset(Dictionary<string, object> A)
        {
            object o;
            int v;
            if (!A.TryGetValue("offset", out o) || o == null
                || !int.TryParse(Convert.ToString(o, CultureInfo.InvariantCulture),
                    NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
                return 0;
            // Negative values become 0, and larger values are capped at MaxOffset.
            return Math.Max(0, Math.Min(v, MaxOffset));
        }
        private static object QueryRows(AiToolContext ctx, Dictionary<string, object> A)
        {
            RowsQuery Q = PrepareRows(ctx, A);
            AiEntity E = Q.E; List<AiField> Fields = Q.Fields; List<object> parms = Q.P;
            string sWhere = Q.sWhere; string sOrder = Q.sOrder;

            int iLimit = ClampInt(A, "limit", Q.bAllFields ? 10 : 50, 200);

            // Paging with offset pages through every matching row in the order given
            // by order_by, or by the entity key when that is not given, so a caller
            // never receives the same row twice. Without offset the query is the
            // original TOP query.
            bool bPaged = A.ContainsKey("offset") && A["offset"] != null;
            // Paging is on whenever an offset argument is present, even one that does not parse;
            // that one pages from 0.
            int iOffset = bPaged ? ClampOffset(A) : 0;
            string sSql;
            if (bPaged)
            {
                string sKeyExpr = E.Field(E.KeyField).Expression;
                // The entity key is always the last sort term, so rows that tie on order_by still
                // come back in one fixed order and pages neither overlap nor skip. OFFSET ...
                // FETCH also needs an ORDER BY, so the key alone is used when order_by is absent.
                string sPageOrder = sOrder.Length == 0
                    ? " ORDER BY " + sKeyExpr
                    : sOrder == " ORDER BY " + sKeyExpr + " ASC" || sOrder == " ORDER BY " + sKeyExpr + " DESC"
                        ? sOrder
                        : sOrder + ", " + sKeyExpr;
                sSql = "SELECT " + string.Join(", ", Fields.Select((f, i) => f.Expression + " AS c" + i))
                    + " FROM " + E.From + " " + sWhere + sPageOrder
                    + " OFFSET " + iOffset + " ROWS FETCH NEXT " + iLimit + " ROWS ONLY";
            }
            else
            {
            // Without order_by, TOP picks rows in no stated order.
            sSql = "SELECT TOP (" + iLimit + ") " + string.Join(", ", Fields.Select((f, i) => f.Expression + " AS c" + i))
                + " FROM " + E.From + " " + sWhere + sOrder;
            }

            LastSql = sSql;
            DataTable Tt = Exec(ctx, sSql, parms);
            var Rows = new List<Dictionary<string, object>>();
            foreach (DataRow T in Tt.Rows)
            {
                var row = new Dictionary<string, object>();
                // Columns are aliased c0, c1, ... so a field expression never has to be a usable
                // column name.
                for (int i = 0; i < Fields.Count; i++)
                    row[Fields[i].Name] = Out(ctx, Fields[i], T["c" + i], true);
                Rows.Add(row);
            }
            if (Q.Computed.Count > 0)
                ApplyComputed(ctx, Q, Rows);

            var R = new Dictionary<string, object> { { "entity", E.Name }, { "rows", Rows },
                { "truncated", false } };
            if (bPaged)
            {
                long lTotal = Convert.ToInt64(Exec(ctx,
                    "SELECT COUNT(*) FROM " + E.From + " " + sWhere, parms).Rows[0][0],
                    CultureInfo.InvariantCulture);
                R["offset"] = iOffset;
                R["returned"] = Rows.Count;
                R["total_matching"] = lTotal;
                // For example, offset 50 with 50 rows returned and 120 matching gives next_offset
                // 100 and "Showing rows 51 to 100 of 120".
                if (iOffset + Rows.Count < lTotal)
                {
                    R["truncated"] = true;
                    R["next_offset"] = iOffset + Rows.Count;
                    R["note"] = "Showing rows " + (iOffset + 1) + " to " + (iOffset + Rows.Count)
                        + " of " + lTotal + ". For the next rows call again with offset "
                        + (iOffset + Rows.Count) + "; use query with a metric when only totals are needed.";
                }
                return R;
            }
            // The count runs only when the page came back full. Fewer rows than the limit means
            // every matching row is already in the answer.
            if (Tt.Rows.Count >= iLimit)
            {
                try
                {
                    long lTotal = Convert.ToInt64(Exec(ctx,
                        "SELECT COUNT(*) FROM " + E.From + " " + sWhere, parms).Rows[0][0],
                        CultureInfo.InvariantCulture);
                    if (lTotal > Rows.Count)
                    {
                        R["truncated"] = true;
                        R["total_matching"] = lTotal;
                        R["note"] = "Showing " + Rows.Count + " of " + lTotal
                            + " matching rows. Tell the user the list is partial and give the total;"
                            + " narrow with filters, or use query with a metric for totals.";
                    }
                }
                catch (Exception) { R["truncated"] = true; }
            }
            else
            {
                // The chat's own capacity, where it has one.
                long lBudget = ctx.ResultCharBudget > 0
                    ? ctx.ResultCharBudget : AiToolSet.ResultCharBudget;
                // The total is added only when the serialized answer is over budget and has more
                // than one row. A failed count leaves the answer as it is.
                if (lBudget > 0 && Rows.Count > 1 && AiJson.Serialize(R).Length > lBudget)
                    try
                    {
                        R["total_matching"] = Convert.ToInt64(Exec(ctx,
                            "SELECT COUNT(*) FROM " + E.From + " " + sWhere, parms).Rows[0][0],
                            CultureInfo.InvariantCulture);
                    }
                    catch (Exception) { }
            }
            return R;
        }

        /* ----------------------------------------------------------------- export_file */

        // A file is not returned to the model: the tool stores it with the chat
        // and the answer carries a link, so the rows never pass through the model
        // as tokens. Built on the same query as query_rows, with its filters, order
        // and visibility, but bounded by a row count rather than by the model's
        // context.

        // "title.xlsx" with the title reduced to what is safe across Windows, Linux
        // and the browser: no path parts, no control characters, no name Windows
        // reserves. The file name is kept in a conventional set that needs no
        // quoting: letters, digits, space, hyphen and underscore.
        public static string SafeExportFileName(string sTitle, string sFormat)
        {
            var sb = new StringBuilder();
            foreach (char c in sTitle ?? "")
                sb.Append(char.IsLetterOrDigit(c) || c == ' ' || c == '-' || c == '_' ? c : '-');
            // Runs of two or more spaces or hyphens collapse to one space, so "Q3 / sales: report"
            // becomes "Q3 sales report". A single hyphen, as in "a-b", is kept.
            string s = Regex.Replace(sb.ToString(), @"[\s\-]{2,}", " ")
                .Trim(' ', '-', '_');
            if (s.Length > MaxExportTitleChars)
                s = s.Substring(0, MaxExportTitleChars).Trim(' ', '-', '_');
            if (s.Length == 0) s = "export";
            // The reserved check runs after truncation and trimming, on the name as it will be
            // written.
            if (ReservedFileNames.Contains(s, StringComparer.OrdinalIgnoreCase))
                s = "export-" + s;
            return s + "." + sFormat;
        }

        // The title the user gave the file in the chat, from the latest message
        // that names one; "" when none does.
        private static string TitleFromUserText(AiToolContext ctx)
        {
            for (int i = ctx.UserTexts.Count - 1; i >= 0; i--)
            {
                Match mCalled = CalledRx.Match(ctx.UserTexts[i]);
                // The latest message that matches decides. If it matches with no non-empty group,
                // the result is "" and earlier messages are not searched.
                if (mCalled.Success)
                {
                    for (int g = 1; g <= 4; g++)
                        if (mCalled.Groups[g].Success && mCalled.Groups[g].Value.Trim().Length > 0)
                            // A sentence about the file sometimes ends with please
                            // or thanks: neither belongs in its name.
                            return Regex.Replace(mCalled.Groups[g].Value.Trim(),
                                @"\s+(please|thanks|thank you)$", "", RegexOptions.IgnoreCase);
                    return "";
                }
            }
            return "";
        }

        private static object ExportFile(AiToolContext ctx, Dictionary<string, object> A)
        {
            // The right is checked before any query runs.
            if (!ctx.HasRight(UserSet.UR_IMPORTEXPORT))
                throw new AiToolError("Exporting files is not available to this user.");

            string sFormat = Str(A, "format").Trim().ToLowerInvariant();
            if (sFormat.Length == 0) sFormat = "xlsx";
            if (!ExportFormats.Contains(sFormat))
                throw new AiToolError("format must be xlsx, csv or md.");

            // The query to export is given in the arguments of query; a compare
            // query has no single table to write.
            Dictionary<string, object> Q = A.ContainsKey("query")
                ? A["query"] as Dictionary<string, object> : null;
            if (Q == null) throw new AiToolError("query is required: the arguments of query,"
                + " for example {\"entity\":\"TimeLogs\",\"metric\":\"sum:Hours\",\"group_by\":[\"ProjectName\"]}.");
            if (Q.ContainsKey("compare") && Q["compare"] != null)
                throw new AiToolError("A compare query cannot be exported. Use a rows query or"
                    + " a measure (metric or metrics, with group_by).");
            // Only the text "true", in any case, confirms.
            bool bConfirmed = string.Equals(Str(A, "confirmed"), "true", StringComparison.OrdinalIgnoreCase);

            List<string> Columns, Kinds;
            List<object[]> Rows;

            // The file-producing query gets the export's own time limit; the
            // previous one is restored afterwards.
            int iPrevTimeout = ctx.CommandTimeoutOverrideSeconds;
            // The finally block restores the previous timeout even when a build step throws.
            ctx.CommandTimeoutOverrideSeconds = ExportTimeoutSeconds;
            try
            {
                if (Q.ContainsKey("metric") || Q.ContainsKey("metrics"))
                    BuildAggregateExport(ctx, Q, out Columns, out Kinds, out Rows);
                else
                    BuildRowsExport(ctx, Q, out Columns, out Kinds, out Rows);
            }
            finally
            {
                ctx.CommandTimeoutOverrideSeconds = iPrevTimeout;
            }

            if (Rows.Count == 0)
                throw new AiToolError("The query returned no rows, so there is nothing to export.");
            // The rows are fetched again on the confirmed call. Asking before WriteExport means no
            // file is built until the user agrees.
            if (Rows.Count > ConfirmExportRows && !bConfirmed)
                return new Dictionary<string, object>
                {
                    { "needs_confirmation", true }, { "rows", Rows.Count },
                    { "message", "This export has " + Rows.Count + " rows. Ask the user with ask_user"
                        + " whether to go ahead, then call export_file again with the same arguments"
                        + " and confirmed:true." }
                };


            string sContentType, sNote;
            byte[] bytes = WriteExport(ctx, sFormat, Columns, Kinds, Rows, out sContentType, out sNote);
            // Size is known only after writing. The MB figure in the message is rounded down by
            // integer division.
            if (bytes.Length > MaxExportFileBytes)
                throw new AiToolError("The file would be larger than "
                    + (MaxExportFileBytes / (1024 * 1024)) + " MB. Narrow the query or choose fewer columns.");

            var AiFile = new AiExportFile
            {
                Handle = NewExportHandle(),
                FileName = SafeExportFileName(Str(A, "title").Trim().Length > 0
                    ? Str(A, "title") : TitleFromUserText(ctx), sFormat),
                ContentType = sContentType,
                Bytes = bytes,
                Rows = Rows.Count,
                Columns = Columns
            };
            ctx.AddExport(AiFile);

            return new Dictionary<string, object>
            {
                { "file", AiFile.FileName }, { "format", sFormat }, { "rows", AiFile.Rows },
                { "columns", Columns },
                // The chat adds the download link after the model's answer, so the
                // model is told not to say where it is.
                { "note", "The chat gives the user a download link for this file after"
                    + " your answer. Tell the user the file is ready and what it contains;"
                    + " do not say where the link is (not above or below) and do not repeat"
                    + " its rows." + (sNote.Length > 0 ? " " + sNote : "") }
            };
        }

        // Unguessable handle for a download link; 256 bits from the system RNG.
        private static string NewExportHandle()
        {
            byte[] seed = new byte[32];
            using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
                rng.GetBytes(seed);
            // The 32 bytes become 64 lowercase hex characters.
            return BitConverter.ToString(seed).Replace("-", "").ToLowerInvariant();
        }

        // Same query path and visibility as query_rows. The bound here is
        // MaxExportRows rather than the smaller query_rows chat rendering bound.
        // export_file writes a file rather than returning rows into the context.
        private static void BuildRowsExport(AiToolContext ctx, Dictionary<string, object> Q,
            out List<string> Columns, out List<string> Kinds, out List<object[]> Rows)
        {
            RowsQuery R = PrepareRows(ctx, Q);
            // This throws on any computed field, so the hidden key from PrepareRows never reaches
            // a file.
            if (R.Computed.Count > 0)
                throw new AiToolError(string.Join(" and ",
                    R.Computed.Select(c => c.Name)) + " cannot be exported; leave it out of fields.");

            // export_file's own limit states how many rows to take, up to
            // MaxExportRows. Taking MaxExportRows + 1 rows says over the bound in
            // one query; a stated limit is returned as is and the file simply
            // holds fewer rows than the query matches.
            bool bLimitSet = Q.ContainsKey("limit") && Q["limit"] != null;
            // With no stated limit, one row over MaxExportRows is fetched so the check below can
            // tell "too many" from "exactly MaxExportRows" in a single query.
            int iLimit = bLimitSet ? ClampInt(Q, "limit", MaxExportRows, MaxExportRows) : MaxExportRows + 1;
            string sSql = "SELECT TOP (" + iLimit + ") "
                + string.Join(", ", R.Fields.Select((f, i) => f.Expression + " AS c" + i))
                + " FROM " + R.E.From + " " + R.sWhere + R.sOrder;
            LastSql = sSql;
            DataTable T = Exec(ctx, sSql, R.P);
            if (!bLimitSet && T.Rows.Count > MaxExportRows)
                throw new AiToolError("More than " + MaxExportRows
                    + " rows match. Narrow the query with filters.");

            // A guid has no reader and is almost never wanted in a spreadsheet;
            // when a field list was not given, drop the guids and keep the titles.
            List<int> Show = Enumerable.Range(0, R.Fields.Count)
                .Where(i => !R.bAllFields || R.Fields[i].Type != "guid").ToList();
            // If every field is a guid, all of them are kept, so the file never has zero columns.
            if (Show.Count == 0) Show = Enumerable.Range(0, R.Fields.Count).ToList();
            // A lookup column is headed by what it points at ("Task" for TaskName),
            // unless that already names an exported column.
            Columns = ShortHeaders(Show.Select(i => R.Fields[i].Name).ToList());
            Kinds = Show.Select(i => R.Fields[i].Type).ToList();

            Rows = new List<object[]>();
            foreach (DataRow Row in T.Rows)
            {
                var row = new object[Show.Count];
                for (int i = 0; i < row.Length; i++)
                    row[i] = ExportCell(ctx, R.Fields[Show[i]], Row["c" + Show[i]]);
                Rows.Add(row);
            }
        }

        // The headings for a file: lookup columns carry their field's name plus
        // "Name" (TaskName), which reads oddly as a column heading, so the name
        // without "Name" is used unless that already names an exported column.
        private static List<string> ShortHeaders(List<string> Names)
        {
            // The set starts with every original name, so a shortened name never takes the place
            // of a column that is really called that.
            var set = new HashSet<string>(Names, StringComparer.OrdinalIgnoreCase);
            var Out = new List<string>();
            foreach (string n in Names)
            {
                // ["TaskName", "Hours"] gives ["Task", "Hours"], but ["TaskName", "Task"] keeps
                // "TaskName". "Name" alone stays as it is, and the match on "Name" is
                // case-sensitive.
                string sShort = n.Length > 4 && n.EndsWith("Name", StringComparison.Ordinal)
                    ? n.Substring(0, n.Length - 4) : n;
                if (sShort != n && set.Contains(sShort)) sShort = n;
                // The short name is recorded so a later duplicate, such as a second "TaskName",
                // keeps its full name.
                if (sShort != n) set.Add(sShort);
                Out.Add(sShort);
            }
            return Out;
        }

        // The same aggregate path as a measure query: grouping, the having
        // filters and bucket labels; a date bucket is exported as a period.
        private static void BuildAggregateExport(AiToolContext ctx, Dictionary<string, object> Q,
            out List<string> Columns, out List<string> Kinds, out List<object[]> Rows)
        {
            AggCall A = ParseAggregate(ctx, Q);

            bool bLimitSet = Q.ContainsKey("limit") && Q["limit"] != null;
            // A stated limit is accepted even when it cuts groups off. Without one, a truncated
            // result is an error.
            int iLimit = bLimitSet ? ClampInt(Q, "limit", MaxExportRows, MaxExportRows) : MaxExportRows;
            AggResult R = RunAggregate(ctx, A.E, A.Metrics, A.RawGroups, A.Filters, A.OrderBy,
                iLimit, false, A.NumFilters, A.Having);
            if (R.Truncated && !bLimitSet)
                throw new AiToolError("More than " + MaxExportRows
                    + " groups. Narrow the query with filters or group by less.");

            Columns = ShortHeaders(R.Groups.Select(g => g.Label).Concat(R.MetricNames).ToList());
            // Date buckets are marked "period" and metrics "number". Columns, Kinds and each row
            // list the groups first, then the metrics, in the same order.
            Kinds = R.Groups.Select(g => g.IsDatePart ? "period" : g.Field.Type)
                .Concat(R.MetricNames.Select(m => "number")).ToList();
            Rows = new List<object[]>();
            for (int i = 0; i < R.Keys.Count; i++)
                Rows.Add(R.Keys[i].Concat(R.Values[i]).ToArray());
        }

        // One value as export_file writes it: datetime as text (the display zone),
        // a bit as Yes/No, so a csv column and a query_rows report of the same
        // field agree.
        private static object ExportCell(AiToolContext ctx, AiField f, object v)
        {
            if (v is DateTime)
            {
                DateTime d = (DateTime)v;
                // Only "datetime" fields move to the user's zone. "date" fields are written
                // without a time, and any other DateTime is written in full, unconverted.
                if (f != null && f.Type == "datetime") d = ctx.ToUserZone(d);
                return f != null && f.Type == "date" ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                    : d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            // A bool arriving as another type is No only for "0" or "false" (any case). Everything
            // else, "1" or "yes" included, is Yes.
            if (f != null && f.Type == "bool" && v != null && !(v is DBNull))
                return ((v is bool) ? (bool)v
                    : Convert.ToString(v, CultureInfo.InvariantCulture) != "0"
                      && !string.Equals(Convert.ToString(v, CultureInfo.InvariantCulture),
                          "false", StringComparison.OrdinalIgnoreCase)) ? "Yes" : "No";
            return Out(ctx, f, v, false);
        }

        // The text of a cell in an exported file.
        private static string CellText(object o)
        {
            if (o == null || o is DBNull) return "";
            if (o is bool) return (bool)o ? "true" : "false";
            if (o is decimal) return ((decimal)o).ToString(CultureInfo.InvariantCulture);
            // "R" round-trips the double. Invariant culture keeps '.' as the decimal point in
            // every file.
            if (o is double) return ((double)o).ToString("R", CultureInfo.InvariantCulture);
            if (o is IFormattable) return ((IFormattable)o).ToString(null, CultureInfo.InvariantCulture);
            return Convert.ToString(o, CultureInfo.InvariantCulture);
        }

        // The file in the chosen format and its content type; sNote is what the
        // model should tell the user about the format.
        private static byte[] WriteExport(AiToolContext ctx, string sFormat, List<string> Columns,
            List<string> Kinds, List<object[]> Rows, out string sContentType, out string sNote)
        {
            sNote = "";
            switch (sFormat)
            {
                case "csv":
                    sContentType = "text/csv";
                    // With a UTF-8 byte order mark, so Excel reads the text right.
                    byte[] body = new UTF8Encoding(false).GetBytes(BuildCsv(Columns, Rows));
                    // UTF8Encoding.GetBytes never writes a preamble, so the byte order mark is
                    // added by hand.
                    return new byte[] { 0xEF, 0xBB, 0xBF }.Concat(body).ToArray();
                case "md":
                    sContentType = "text/markdown";
                    return new UTF8Encoding(false).GetBytes(BuildMarkdown(Columns, Kinds, Rows));
                default:
                    sContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    return BuildXlsx(ctx, Columns, Kinds, Rows, out sNote);
            }
        }

        // A text a spreadsheet would run as a formula is written as plain text.
        public static string NeutralizeFormula(string s)
        {
            // "=SUM(A1)" becomes "'=SUM(A1)". A string such as "-5" is prefixed too, but numbers
            // go through CellText and are not.
            if (!string.IsNullOrEmpty(s) && "=+-@\t\r".IndexOf(s[0]) >= 0)
                return "'" + s;
            return s;
        }

        private static string CsvField(object o)
        {
            // Headers pass through here as strings, so a heading that starts with '=' is
            // neutralized as well.
            string s = o is string ? NeutralizeFormula((string)o) : CellText(o);
            // A field holding a comma, quote, CR or LF is quoted and its quotes doubled, as in CSV
            // (RFC 4180): a"b becomes "a""b".
            if (s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
                return s;
            return "\"" + s.Replace("\"", "\"\"") + "\"";
        }

        private static string BuildCsv(List<string> Columns, List<object[]> Rows)
        {
            var sb = new StringBuilder();
            sb.Append(string.Join(",", Columns.Select(c => CsvField(c)))).Append("\r\n");
            foreach (object[] row in Rows)
                sb.Append(string.Join(",", row.Select(CsvField))).Append("\r\n");
            return sb.ToString();
        }

        // A cell on one line, with the characters Markdown would read escaped.
        private static string MarkdownCell(object o)
        {
            var sb = new StringBuilder();
            foreach (char c in CellText(o))
            {
                // Line breaks and tabs become spaces, because a Markdown table row must stay on
                // one line.
                if (c == '\r' || c == '\n' || c == '\t')
                    sb.Append(' ');
                else
                {
                    // The '|' is escaped so it cannot split a cell: "a|b" becomes "a\|b".
                    if ("\\`*_[]<>|&~".IndexOf(c) >= 0) sb.Append('\\');
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        // A Markdown table; number columns are right-aligned.
        private static string BuildMarkdown(List<string> Columns, List<string> Kinds, List<object[]> Rows)
        {
            var sb = new StringBuilder();
            sb.Append("| ").Append(string.Join(" | ", Columns.Select(c => MarkdownCell(c)))).Append(" |\r\n");
            // The separator row assumes Kinds has one entry per column.
            sb.Append("| ").Append(string.Join(" | ", Kinds.Select(k => k == "number" ? "---:" : "---"))).Append(" |\r\n");
            foreach (object[] row in Rows)
                sb.Append("| ").Append(string.Join(" | ", row.Select(MarkdownCell))).Append(" |\r\n");
            return sb.ToString();
        }

        // The workbook, written by the grid's own Excel exporter from a table of
        // text columns, each sized to its heading and its first rows.
        private static byte[] BuildXlsx(AiToolContext ctx, List<string> Columns, List<string> Kinds,
            List<object[]> Rows, out string sNote)
        {
            var Table = new DataTable("Export");
            for (int c = 0; c < Columns.Count; c++)
            {
                // Names the grid reserves for itself are renamed, and a repeated
                // name gets a trailing space.
                string sName = Columns[c];
                // "GUID" becomes "Field GUID". The trailing spaces keep repeated headings unique
                // in the DataTable.
                if (sName == "GUID" || sName.StartsWith("COL_") || sName.StartsWith("VG_"))
                    sName = "Field " + sName;
                while (Table.Columns.Contains(sName))
                    sName += " ";
                DataColumn Col = Table.Columns.Add(sName, typeof(string));

                var Grid = new GridColumn(ctx.gv);
                Grid.HAlign = Kinds[c] == "number" ? 2 : 0;
                // Width is measured from the heading and the first 200 rows, held between 10 and
                // MaxExportTitleChars characters. 20 characters gives 20 * 7 + 14 = 154 pixels.
                int iChars = Math.Min(MaxExportTitleChars, Math.Max(10, Math.Max(sName.Length,
                    Rows.Take(200).Select(r => CellText(r[c]).Length).DefaultIfEmpty(0).Max())));
                Grid.bUsePixelWidth = true;
                Grid.iWidthAsPixels = iChars * 7 + 14;
                Col.ExtendedProperties["GridColumn"] = Grid;
            }

            // Whether a text cell looks like a number or a date, which Excel
            // would turn into one.
            bool bLooksTyped = false;
            foreach (object[] row in Rows)
            {
                var cells = new object[Columns.Count];
                for (int i = 0; i < cells.Length; i++)
                {
                    string s = CellText(row[i]);
                    cells[i] = s;
                    double dNum;
                    DateTime dDate;
                    // Only string values in text or guid columns are tested, and testing stops at
                    // the first hit. Dates parse in the current culture and must fall in 1900 or
                    // later.
                    if (!bLooksTyped && (Kinds[i] == "text" || Kinds[i] == "guid")
                        && row[i] is string && s.Length > 0
                        && (double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out dNum)
                            || DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out dDate)
                               && dDate.Year >= 1900))
                        bLooksTyped = true;
                }
                Table.Rows.Add(cells);
            }

            byte[] bytes;
            string sUnused1, sUnused2;
            if (!new DataTableExporter(ctx.gv).ExportWithSimpleMsExcel(ctx.gv, Table, out bytes, out sUnused1, out sUnused2))
                throw new AiToolError("The Excel file could not be written.");
            // The note applies only to xlsx. csv and md return an empty note.
            sNote = bLooksTyped
                ? "Excel keeps text that looks like a number or a date (such as 0045) as a number or a date; csv keeps text exactly as it is."
                : "";
            return bytes;
        }
    }
}
