/*
 * Parses an OData query string into an ODataQueryOptions value and applies the resulting
 * expressions to a DataTable, then writes rows out as an OData JSON payload. ParseQueryOptions
 * checks $top, $skip, $count, $format and any unknown '$' keys. It reports the first problem
 * through error fields on the returned options rather than by throwing, and it copies $filter,
 * $select and $orderby through as raw text. ApplyFilter rewrites the filter into DataTable.Select
 * syntax, ApplyOrderBy turns the sort text into a DataView sort, and ApplySelect projects named
 * columns; each returns a new table, or the input itself when its expression is empty, and each
 * throws on bad input. ToODataJson picks a JSON form per column from its CLR type, refined by the
 * per-entity tag map read through GetColumnTypeTag. Timestamps are read as server local time both
 * when filter literals are converted and when stored values are written, so the two sides compare
 * the same clock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace cysafen
{
    /// <summary>
    /// OData v4 query parser and JSON serializer for the CysaFen time-tracking endpoint.
    /// Implements $top, $skip, $filter, $select, $orderby, $count query options against
    /// DataTable data. Produces OData JSON format responses.
    /// </summary>
    public static class ModelOData
    {
        // --- Default $top when $top is absent -----------------------------------

        public const int ODataDefaultPageSizeFallback = 1000;

        // --- Query option parsing -----------------------------------------------

        public static ODataQueryOptions ParseQueryOptions(NameValueCollection qs, int defaultPageSize = ODataDefaultPageSizeFallback)
        {
            // Defaults apply when an option is absent: Top takes defaultPageSize (1000 unless the
            // caller passes another), Skip is 0 and the text options are empty.
            // IsTopClientSupplied stays false until a $top value is accepted, so the flag
            // separates a requested page size from the default. The error fields start cleared,
            // and each failure below sets them and returns at once. Only the first problem found
            // is reported, in the order $top, $skip, $format, then unknown options.
            ODataQueryOptions opts = new ODataQueryOptions
            {
                Top = defaultPageSize,
                Skip = 0,
                Filter = "",
                Select = "",
                OrderBy = "",
                Count = false,
                IsTopClientSupplied = false,
                HasParseError = false,
                ParseErrorMessage = "",
                ParseErrorStatusCode = 0
            };

            // $top
            string sTop = qs["$top"] ?? "";
            // A missing key gives null from the collection, which the ?? above turns into an empty
            // string, so both a missing and an empty $top keep the default.
            if (!string.IsNullOrEmpty(sTop))
            {
                int nTop;
                // int.TryParse rejects fractions and values beyond int.MaxValue, so "10.5" and
                // "9999999999" fail here just as "-1" does. Zero passes and gives Top = 0, which
                // is a valid request for no rows.
                if (!int.TryParse(sTop, out nTop) || nTop < 0)
                {
                    // The status code is left at 0 for this error. Of all the checks in this
                    // method, only the $format failure sets one.
                    opts.HasParseError = true;
                    opts.ParseErrorMessage = "$top must be a non-negative integer";
                    // Returning here skips every later option, including the unknown-option scan,
                    // so a request with both a bad $top and an unknown option reports only the
                    // $top problem.
                    return opts;
                }
                // No upper limit is applied to Top here, so any non-negative int, such as 5000,
                // replaces the default page size.
                opts.Top = nTop;
                // This is set only after a value is accepted, so a rejected $top leaves the flag
                // false even though HasParseError is true.
                opts.IsTopClientSupplied = true;
            }

            // $skip
            string sSkip = qs["$skip"] ?? "";
            // $skip follows the same parsing rules as $top, with an extra ceiling check after
            // parsing.
            if (!string.IsNullOrEmpty(sSkip))
            {
                int nSkip;
                // The same integer rules apply: a negative number, a fraction or a value too large
                // for int fails with the $skip message.
                if (!int.TryParse(sSkip, out nSkip) || nSkip < 0)
                {
                    opts.HasParseError = true;
                    opts.ParseErrorMessage = "$skip must be a non-negative integer";
                    return opts;
                }
                // The ceiling is inclusive: 1000000 passes, and 1000001 is rejected with its own
                // message rather than the non-negative one.
                if (nSkip > 1000000)
                {
                    opts.HasParseError = true;
                    opts.ParseErrorMessage = "$skip value exceeds maximum of 1,000,000";
                    return opts;
                }
                // Skip is only recorded here; this parser does not apply it to any rows.
                opts.Skip = nSkip;
            }

            // $filter
            opts.Filter = qs["$filter"] ?? "";

            // $select
            opts.Select = qs["$select"] ?? "";

            // $orderby
            opts.OrderBy = qs["$orderby"] ?? "";

            // $count
            string sCount = qs["$count"] ?? "";
            // $count is true only for the text "true" in any letter case. "TRUE" gives true, while
            // "1", "yes" or any other value gives false silently, without setting an error.
            opts.Count = string.Equals(sCount, "true", StringComparison.OrdinalIgnoreCase);

            // $format
            string sFormat = qs["$format"] ?? "";
            // The accepted $format values are absent or empty, "json", "application/json", or
            // anything beginning with "application/json;" such as
            // "application/json;odata.metadata=minimal", all compared ignoring case. "xml" or
            // "application/jsonx" falls into the error branch.
            if (!string.IsNullOrEmpty(sFormat) &&
                !sFormat.Equals("application/json", StringComparison.OrdinalIgnoreCase) &&
                !sFormat.StartsWith("application/json;", StringComparison.OrdinalIgnoreCase) &&
                !sFormat.Equals("json", StringComparison.OrdinalIgnoreCase))
            {
                // This error is the only one that carries a status code; 406 is HTTP Not
                // Acceptable. The other errors leave 0, and how that is reported is up to the
                // caller.
                opts.HasParseError = true;
                opts.ParseErrorMessage = "Unsupported $format value. Only application/json is supported.";
                opts.ParseErrorStatusCode = 406;
                // Returning before the unknown-option scan means a bad $format hides any unknown
                // '$' key in the same request.
                return opts;
            }

            // Reject unsupported OData system query options
            var knownOptions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "$top", "$skip", "$filter", "$select", "$orderby", "$count", "$format"
            };

            // This runs last, after all known options have parsed, so a malformed $top or $skip is
            // reported before an unknown option. Any key beginning with '$' that is not in the set
            // fails, ignoring case, e.g. "$expand" or "$search". Keys without '$', such as "page",
            // pass without comment.
            foreach (string key in qs.Keys)
            {
                // NameValueCollection allows a null key, and the null test skips such an entry
                // before StartsWith could throw on it.
                if (key != null && key.StartsWith("$") && !knownOptions.Contains(key))
                {
                    opts.HasParseError = true;
                    // The message carries the key as the client sent it, so "$Expand" is reported
                    // with that capital letter.
                    opts.ParseErrorMessage = "Unsupported OData system query option: " + key;
                    return opts;
                }
            }

            // Reaching this point means no check failed: HasParseError is false, the message is
            // empty and the status code is 0.
            return opts;
        }

        /// <summary>
        /// Checks if any unsupported OData system query options are present.
        /// Returns true if unsupported option found, with the option name in sOption.
        /// </summary>
        public static bool HasUnsupportedOptions(NameValueCollection qs, out string sOption)
        {
            // An out parameter must be assigned on every path. sOption is set first so that it is
            // empty whenever the method returns false.
            sOption = "";
            // This is the same known set and the same test as the final scan in ParseQueryOptions,
            // so both agree on which keys count as unsupported. A new system option must be added
            // to both sets, or one method would accept it while the other rejects it.
            var knownOptions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "$top", "$skip", "$filter", "$select", "$orderby", "$count", "$format"
            };

            // The method returns at the first match in key order. With "$expand" and "$search"
            // both present, only whichever is enumerated first comes back in sOption.
            foreach (string key in qs.Keys)
            {
                // As in ParseQueryOptions, a null key is skipped and a key without a leading '$'
                // is never reported.
                if (key != null && key.StartsWith("$") && !knownOptions.Contains(key))
                {
                    sOption = key;
                    return true;
                }
            }
            return false;
        }

        // --- $filter translator -------------------------------------------------

        /// <summary>
        /// Translates a fully-decoded OData $filter expression into a DataTable.Select()
        /// filter string and applies it. Unsupported constructs throw ODataUnsupportedFilterException.
        /// </summary>
        public static DataTable ApplyFilter(DataTable dt, string filterExpr)
        {
            // A null, empty or all-whitespace filter returns the same DataTable instance, not a
            // copy. A caller that changes the result may therefore be changing the table it passed
            // in.
            if (string.IsNullOrWhiteSpace(filterExpr))
                return dt;

            // Reject unsupported filter functions before translation —
            // only the sections outside string literals are checked
            string[] literalParts = Regex.Split(filterExpr, @"('(?:[^']|'')*')");
            // Regex.Split with a capturing group keeps each matched quoted literal in the output
            // at an odd index, so the even indices always hold the text between literals. For
            // example, "Name eq 'a in b'" splits into ["Name eq ", "'a in b'", ""]. Only the even
            // parts are scanned, so the word in inside the quotes does not trigger a rejection.
            // The pattern treats '' as an escaped quote inside a literal, so 'O''Brien' stays a
            // single literal.
            for (int i = 0; i < literalParts.Length; i += 2)
            {
                string nonLiteral = literalParts[i];
                // Functions are matched by name followed by optional spaces and an opening
                // parenthesis, ignoring case. A column named Round therefore passes, but
                // round(Price) or contains (Notes,'x') is rejected.
                if (Regex.IsMatch(nonLiteral, @"\b(contains|startswith|endswith|ceiling|floor|round|has)\s*\(", RegexOptions.IgnoreCase))
                    throw new ODataUnsupportedFilterException("Filter function not supported");
                // Arithmetic operators are matched as whole words, with no parenthesis needed. Any
                // bare add, sub, mul, div or mod token outside quotes throws, even where it was
                // meant as a column name.
                if (Regex.IsMatch(nonLiteral, @"\b(add|sub|mul|div|mod)\b", RegexOptions.IgnoreCase))
                    throw new ODataUnsupportedFilterException("Arithmetic operators not supported in $filter");
                // The same whole-word rule applies to in: "Status in ('A','B')" is rejected
                // because in stands alone outside the quotes. Names such as Invoice or Inventory
                // are not affected, because \b needs a word boundary on both sides of the two
                // letters.
                if (Regex.IsMatch(nonLiteral, @"\bin\b", RegexOptions.IgnoreCase))
                    throw new ODataUnsupportedFilterException("$filter 'in' operator not supported");
            }

            // Split on OData string literals (single-quoted) to preserve their content.
            // OData strings are enclosed in single quotes: 'hello world'
            // We split on the literal pattern and track which segments are inside quotes.
            // Only transform column names and operators in the non-literal segments.

            string[] parts2 = Regex.Split(filterExpr, @"('(?:[^']|'')*')");

            // The split is repeated so that the rewritten even segments can later be joined back
            // with the untouched literals at the odd indices. Each even segment gets every rewrite
            // below in a fixed order, and several steps depend on what an earlier one has already
            // produced.
            for (int i = 0; i < parts2.Length; i += 2)
            {
                // Column names are left as written. DataTable.Select resolves them against the
                // table's own columns, so an unknown name surfaces only when Select runs.
                string seg = parts2[i];

                // Transform column name references: OData uses colName directly
                // DataTable.Select uses colName too — no transformation needed for names

                // Transform OData literals
                seg = Regex.Replace(seg, @"\b(\w+)\s+eq\s+null\b", @"$1 IS NULL", RegexOptions.IgnoreCase);
                // The null forms are rewritten before the plain eq and ne pass further down. In
                // the other order, "Notes eq null" would become "Notes = null", which is not a
                // null test in DataTable expressions. In this order it becomes "Notes IS NULL",
                // and "Notes ne null" becomes "Notes IS NOT NULL".
                seg = Regex.Replace(seg, @"\b(\w+)\s+ne\s+null\b", @"$1 IS NOT NULL", RegexOptions.IgnoreCase);

                // True/False keywords
                seg = Regex.Replace(seg, @"\btrue\b", "True", RegexOptions.IgnoreCase);
                // true and false in any case become True and False. Only whole words are touched,
                // so a column named TrueCost keeps its name.
                seg = Regex.Replace(seg, @"\bfalse\b", "False", RegexOptions.IgnoreCase);

                // Transform GUID values to quoted strings for DataTable.Select compatibility
                seg = Regex.Replace(seg, @"\b([0-9a-fA-F]{8}(?:-[0-9a-fA-F]{4}){3}-[0-9a-fA-F]{12})\b", @"'$1'");

                // Transform operators: eq -> =, ne -> <>, gt -> >, ge -> >=, lt -> <, le -> <=
                seg = Regex.Replace(seg, @"\beq\b", "=", RegexOptions.IgnoreCase);
                // Operators are matched as whole words, ignoring case, so "Qty GE 5" becomes "Qty
                // >= 5". By this point the GUID step has already put bare 8-4-4-4-12 hex values in
                // quotes, so a key such as UserID eq 0f8fad5b-d9cb-469f-a165-70867728950e is
                // compared as text. Without the quotes, the hyphens would sit in the expression
                // unquoted.
                seg = Regex.Replace(seg, @"\bne\b", "<>", RegexOptions.IgnoreCase);
                // gt, ge, lt and le are distinct whole words, so the patterns cannot catch one
                // another. "Price ge 10" becomes "Price >= 10", never "Price >e 10".
                seg = Regex.Replace(seg, @"\bgt\b", ">", RegexOptions.IgnoreCase);
                seg = Regex.Replace(seg, @"\bge\b", ">=", RegexOptions.IgnoreCase);
                seg = Regex.Replace(seg, @"\blt\b", "<", RegexOptions.IgnoreCase);
                // Each symbolic operator is produced only after its word form has been matched,
                // and none of the symbols contain letters. Later passes therefore cannot rewrite
                // them again.
                seg = Regex.Replace(seg, @"\ble\b", "<=", RegexOptions.IgnoreCase);

                // Transform logical: and -> AND, or -> OR, not -> NOT
                seg = Regex.Replace(seg, @"\band\b", "AND", RegexOptions.IgnoreCase);
                // and and or become the upper-case words DataTable.Select accepts. Whole-word
                // matching leaves names such as Brand or Order unchanged.
                seg = Regex.Replace(seg, @"\bor\b", "OR", RegexOptions.IgnoreCase);
                // not becomes NOT. Notes keeps its spelling because \b requires the word to end
                // right after the t.
                seg = Regex.Replace(seg, @"\bnot\b", "NOT", RegexOptions.IgnoreCase);

                // Transform OData DateTimeOffset literals to DataTable.Select date literals
                // OData: 2024-01-15T08:30:00Z or 2024-01-15T08:30:00+00:00
                // DataTable.Select: #2024-01-15#
                seg = Regex.Replace(
                    seg,
                    @"\d{4}-\d{2}-\d{2}T[\d:.]+(?:Z|[+-]\d{2}:\d{2})?",
                    m =>
                    {
                        // A full timestamp is converted to server local time, the same reading the
                        // serializer gives stored values, and written as #MM/dd/yyyy HH:mm:ss#, so
                        // its time and offset take part in the comparison. A value that cannot be
                        // parsed keeps only its first ten characters. This pass must run
                        // before the date-only pass. Otherwise the date part would be wrapped on
                        // its own and "T08:30:00+02:00" would be left behind.
                        DateTimeOffset dto;
                        // AssumeLocal matters only when the text carries no Z and no offset:
                        // "2024-01-15T08:30:00" is then read as server local time exactly as
                        // written. With an offset, on a server at UTC+2, "2024-01-15T08:30:00Z"
                        // gives a LocalDateTime of 10:30 and the literal #01/15/2024
                        // 10:30:00.0000000#. The seven-digit fraction keeps a value such as .5
                        // seconds from being lost. The month-first invariant form is the one
                        // DataTable expressions read inside #.
                        if (DateTimeOffset.TryParse(m.Value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out dto))
                            return "#" + dto.LocalDateTime.ToString("MM/dd/yyyy HH:mm:ss.fffffff", System.Globalization.CultureInfo.InvariantCulture) + "#";
                        // This fallback handles a match that DateTimeOffset cannot parse, such as
                        // "2024-13-40T25:00". Only the first ten characters, the date part, are
                        // kept, so the time and any offset take no part in the comparison.
                        string sDate = m.Value.Substring(0, 10);
                        return "#" + sDate + "#";
                    });

                // Date-only: 2024-01-15 -> #2024-01-15#
                seg = Regex.Replace(seg, @"\d{4}-\d{2}-\d{2}(?!#)", m => "#" + m.Value + "#");

                // The date-only pass just above wraps a bare date: "Date ge 2024-01-15" becomes
                // "Date ge #2024-01-15#". Its (?!#) lookahead skips a date already followed by #,
                // which is exactly what the fallback produces, so that value is not wrapped twice.
                // Timestamps converted by the first pass are month-first with slashes and no
                // longer match the pattern at all.
                parts2[i] = seg;
            }

            // Joining restores the literals at their original positions. For example, "Billable eq
            // true and Date ge 2024-01-15" becomes "Billable = True AND Date >= #2024-01-15#". In
            // "Name eq 'O''Brien'", only the unquoted part changes, giving "Name = 'O''Brien'".
            string filter = string.Join("", parts2);

            try
            {
                // Select evaluates the rewritten expression against every row of dt. Column names
                // go through unchanged, so they must match the table's own columns.
                DataRow[] rows = dt.Select(filter);
                // Clone copies only the schema, giving an empty table with the same columns.
                // ImportRow then copies each matching row into it, so the result holds its own
                // rows rather than the input's. A filter that matches nothing yields an empty
                // table, not an error.
                DataTable result = dt.Clone();
                foreach (DataRow r in rows)
                    result.ImportRow(r);
                return result;
            }
            catch (EvaluateException ex)
            {
                // Only EvaluateException is wrapped, into an InvalidOperationException with a
                // prefixed message and the original as the inner exception. Other exceptions from
                // Select, such as a SyntaxErrorException for malformed text, pass through
                // unchanged, as do the ODataUnsupportedFilterException throws above.
                throw new InvalidOperationException("Invalid $filter expression: " + ex.Message, ex);
            }
        }

        // --- $orderby translator ------------------------------------------------

        public static DataTable ApplyOrderBy(DataTable dt, string orderByExpr)
        {
            // Empty or whitespace-only text returns the input table itself, in its existing row
            // order.
            if (string.IsNullOrWhiteSpace(orderByExpr)) return dt;

            // OData: "Name asc, CreatedDate desc"
            // DataView.Sort: "Name ASC, CreatedDate DESC" (uppercase optional but cleaner)
            string sort = Regex.Replace(orderByExpr, @"\basc\b",  "ASC",  RegexOptions.IgnoreCase);
                   // Only the direction words change: "Name asc, Created desc" becomes "Name ASC,
                   // Created DESC". Column names and commas pass through as written, and a column
                   // given without a direction sorts ascending under DataView rules.
                   sort = Regex.Replace(sort,         @"\bdesc\b", "DESC", RegexOptions.IgnoreCase);

            try
            {
                DataView dv = new DataView(dt);
                // Setting Sort is where the column names are checked against the table, so an
                // unknown name fails here before any copy is made.
                dv.Sort = sort;
                // ToTable copies the rows into a new table in the view's sorted order, and dt
                // itself is not reordered.
                return dv.ToTable();
            }
            catch (ArgumentException ex)
            {
                // Only ArgumentException is caught, and it is rethrown as a new ArgumentException
                // with a prefixed message and the original as the inner exception. Exceptions of
                // other types pass through as thrown.
                throw new ArgumentException("$orderby references an unknown column: " + ex.Message, ex);
            }
        }

        // --- $select projection ------------------------------------------------

        public static DataTable ApplySelect(DataTable dt, string[] columns)
        {
            // A null or empty array returns the input unchanged, so every column is kept.
            if (columns == null || columns.Length == 0) return dt;

            // The projection is a brand-new table rather than a clone. Only column names and data
            // types carry over; keys, defaults, constraints and the table name do not.
            DataTable result = new DataTable();
            foreach (string col in columns)
            {
                // Names are trimmed, so " Notes" taken from a comma-separated list such as "Name,
                // Notes" still matches. An entry that is empty after trimming fails the lookup
                // below and throws.
                string c = col.Trim();
                // DataColumnCollection lookups fall back to ignoring case when there is no exact
                // match, so "notes" finds a column named Notes.
                if (!dt.Columns.Contains(c))
                    throw new ArgumentException("Unknown property in $select: " + c);
                // The column is added under the source's own spelling, so the output shows Notes
                // even when notes was requested. The copy loop below can then address both tables
                // by the same name.
                string actualName = dt.Columns[c].ColumnName;
                // Columns appear in the order requested, not the source order. Naming the same
                // column twice makes this Add throw a DuplicateNameException, because result
                // already holds a column of that name.
                result.Columns.Add(actualName, dt.Columns[c].DataType);
            }

            // Each source row becomes one new row holding only the selected values, so the row
            // count and row order are preserved.
            foreach (DataRow row in dt.Rows)
            {
                DataRow newRow = result.NewRow();
                // Iterating result's columns rather than the request means only names already
                // checked against dt are read from the source row.
                foreach (DataColumn col in result.Columns)
                    newRow[col.ColumnName] = row[col.ColumnName];

                result.Rows.Add(newRow);
            }

            // The returned table is fully populated and independent of dt, so later changes to it
            // do not reach the source rows.
            return result;
        }

        // --- Column type overrides for entity -----------------------------------

        private static readonly Dictionary<string, Dictionary<string, string>> _columnTypeMap =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase)
            {
                // TimeLogs (FenmeNex.TimeLog)
                { "TimeLogs", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                    { "StartTime",      "DateTimeOffset" },
                    { "EndTime",        "DateTimeOffset" },
                    { "Created",        "DateTimeOffset" },
                    { "Modified",       "DateTimeOffset" },
                    { "Date",           "Date" },
                    { "Billable",       "Boolean" },
                    { "Billed",         "Boolean" },
                    { "Approved",       "Boolean" },
                    { "TimeLogCostClient", "Decimal" },
                    { "TimeLogCostSalary", "Decimal" },
                    { "TimeLogClientRate", "Decimal" },
                    { "TimeLogSalaryRate", "Decimal" },
                    { "TimeLogQty",        "Decimal" },
                    { "TimeLogDurationHours", "Decimal" },
                }},
                // Projects (FenmeNex.Project)
                { "Projects", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                    { "Created",           "DateTimeOffset" },
                    { "Modified",          "DateTimeOffset" },
                    { "StartDate",         "Date" },
                    { "FinishDate",        "Date" },
                    { "ProjectLaunchDate", "Date" },
                    { "DeliveryDate",      "Date" },
                    { "Active",            "Boolean" },
                    { "BillingType",       "String" },
                    { "ProjectClientRate",  "Decimal" },
                    { "ProjectSalaryRate",  "Decimal" },
                    { "ProjectQty",         "Decimal" },
                    { "ProjectQtyBuilt",    "Decimal" },
                    { "ProjectQuotedCost",  "Decimal" },
                }},
                // ProjectTasks (FenmeNex.ProjectTask)
                { "ProjectTasks", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                    { "Created",             "DateTimeOffset" },
                    { "Modified",            "DateTimeOffset" },
                    { "StartDate",           "Date" },
                    { "FinishDate",          "Date" },
                    { "TaskDueDate",         "Date" },
                    { "CompletedDate",       "Date" },
                    { "Completed",           "Boolean" },
                    { "Billable",            "Boolean" },
                    { "TaskDurationHours",   "Decimal" },
                    { "ActualHours",         "Decimal" },
                    { "RemainingHours",      "Decimal" },
                    { "TaskCostClient",          "Decimal" },
                    { "TaskCostSalary",          "Decimal" },
                    { "TaskCostClientActual",    "Decimal" },
                    { "TaskCostClientRemain",    "Decimal" },
                    { "TaskCostSalaryActual",    "Decimal" },
                    { "TaskCostSalaryRemain",    "Decimal" },
                    { "TaskClientRate",          "Decimal" },
                    { "TaskSalaryRate",          "Decimal" },
                    { "TaskQuotedCost",      "Decimal" },
                    { "TaskQty",             "Decimal" },
                    { "TaskQtyBuilt",        "Decimal" },
                }},
                // Subprojects (FenmeNex.Subproject)
                { "Subprojects", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                    { "Created",              "DateTimeOffset" },
                    { "Modified",             "DateTimeOffset" },
                    { "StartDate",            "Date" },
                    { "FinishDate",           "Date" },
                    { "SubprojectLaunchDate", "Date" },
                    { "Active",               "Boolean" },
                    { "SubprojectQuotedCost", "Decimal" },
                    { "SubprojectClientRate", "Decimal" },
                    { "SubprojectSalaryRate", "Decimal" },
                    { "SubprojectQty",        "Decimal" },
                    { "SubprojectQtyBuilt",   "Decimal" },
                }},
                // Users (FenmeNex.User)
                { "Users", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                    { "Created",        "DateTimeOffset" },
                    { "Modified",       "DateTimeOffset" },
                    { "HireDate",       "Date" },
                    { "Active",         "Boolean" },
                    { "Admin",          "Boolean" },
                    { "Contractor",     "Boolean" },
                    { "Exempt",         "Boolean" },
                    { "ResourceType",   "String" },
                    { "UserRole",       "String" },
                    { "Workgroup",      "String" },
                    { "Department",     "String" },
                    { "UserClientRate",  "Decimal" },
                    { "UserSalaryRate",  "Decimal" },
                    { "UserMileageRate", "Decimal" },
                }},
                // Clients (FenmeNex.Client)
                { "Clients", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                    { "Created",    "DateTimeOffset" },
                    { "Modified",   "DateTimeOffset" },
                    { "Active",     "Boolean" },
                    { "ThisCompany","Boolean" },
                    { "ClientTaxRate",    "Decimal" },
                }},
                // Expenses (FenmeNex.Expense)
                { "Expenses", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                    { "Created",           "DateTimeOffset" },
                    { "Modified",          "DateTimeOffset" },
                    { "ExpenseDate",       "Date" },
                    { "Billable",          "Boolean" },
                    { "Billed",            "Boolean" },
                    { "Reimbursable",      "Boolean" },
                    { "Reimbursed",        "Boolean" },
                    { "CompanyPaid",       "Boolean" },
                    { "Approved",          "Boolean" },
                    { "ExpenseAmount",     "Decimal" },
                    { "Price",             "Decimal" },
                    { "ExpenseQty",        "Decimal" },
                    { "Tax",               "Decimal" },
                    { "ExpenseMileageRate", "Decimal" },
                    { "Distance",          "Decimal" },
                    { "OdometerBegin",     "Decimal" },
                    { "OdometerEnd",       "Decimal" },
                }},
                // Inventory (FenmeNex.InventoryItem)
                { "Inventory", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                    { "Created",         "DateTimeOffset" },
                    { "Modified",        "DateTimeOffset" },
                    { "Active",          "Boolean" },
                    { "Status",          "String" },
                    { "UnitsType",       "String" },
                    { "BuyOrBuild",      "String" },
                    { "QtyInStock",      "Decimal" },
                    { "QtyWhenToReorder","Decimal" },
                    { "QtyToReorder",    "Decimal" },
                    { "CostUnit",         "Decimal" },
                    { "CostClient",       "Decimal" },
                    { "Labor",           "Decimal" },
                }},
                // Categories (FenmeNex.Category)
                { "Categories", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                    { "Created",              "DateTimeOffset" },
                    { "Modified",             "DateTimeOffset" },
                    { "Active",               "Boolean" },
                    { "CategoryClientRate",    "Decimal" },
                    { "CategorySalaryRate",    "Decimal" },
                }},
                // Invoices (FenmeNex.Invoice)
                { "Invoices", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                    { "Created",        "DateTimeOffset" },
                    { "Modified",       "DateTimeOffset" },
                    { "DateSent",       "Date" },
                    { "InvoiceDueDate", "Date" },
                    { "DatePaid",       "Date" },
                    { "StartRange",     "Date" },
                    { "EndRange",       "Date" },
                    { "MilestoneDate",  "Date" },
                    { "PaidInFull",     "Boolean" },
                    { "InvoiceTerms",   "String" },
                    { "SubTotal",           "Decimal" },
                    { "InvoiceTaxRate",     "Decimal" },
                    { "TaxAmount",          "Decimal" },
                    { "InvoiceAmount",      "Decimal" },
                    { "AmountPaid",         "Decimal" },
                    { "BalanceDue",         "Decimal" },
                }},
                // BillingRates (FenmeNex.BillingRate)
                { "BillingRates", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                    { "Created",            "DateTimeOffset" },
                    { "Modified",           "DateTimeOffset" },
                    { "StartDate",          "Date" },
                    { "EndDate",            "Date" },
                    { "RateType",           "String" },
                    { "BillingRateClientRate","Decimal" },
                    { "BillingRateSalaryRate","Decimal" },
                }},
            };

        /// <summary>
        /// Returns the type tag for a column of an entity set from _columnTypeMap. Both the entity
        /// key and the column key ignore case, so ("timelogs", "billable") returns "Boolean". An
        /// unknown entity or column returns the empty string, which no serializer branch tests for,
        /// so such a column is written by its CLR type alone. The map holds five tag values: Date,
        /// Boolean, String, Decimal and DateTimeOffset. The serializer compares only against the
        /// first four, so a DateTimeOffset tag gives the same output as having no tag.
        /// </summary>
        private static string GetColumnTypeTag(string sEntityName, string sColumnName)
        {
            Dictionary<string, string> typeMap;
            // TryGetValue turns a miss into the empty result rather than a KeyNotFoundException. A
            // null entity name would still make the dictionary throw ArgumentNullException.
            if (!_columnTypeMap.TryGetValue(sEntityName, out typeMap))
                return "";
            string sTag;
            // The inner lookup runs only once the entity is known, so a column name shared across
            // entities, such as Active, is resolved within the chosen entity's map.
            if (!typeMap.TryGetValue(sColumnName, out sTag))
                return "";
            return sTag;
        }

        // --- JSON serializer ----------------------------------------------------

        public static string ToODataJson(
            DataTable dt,

            string sEntityName,


            bool bIncludeCount,
            int nTotalCount,
            string sContextUrl,
            string[] selectColumns,
            string sNextLink)
        {
            // The whole payload is built by hand in one StringBuilder. The properties come in a
            // fixed order: @odata.context, then @odata.count when requested, then @odata.nextLink
            // when given, then value. nTotalCount is written exactly as passed, independent of how
            // many rows dt holds. With two rows, the count on and no next link, the output looks
            // like {"@odata.context":"...","@odata.count":2,"value":[{...},{...}]}.
            StringBuilder sb = new StringBuilder();
            sb.Append("{");

            // @odata.context
            sb.Append("\"@odata.context\":\"").Append(EscapeJson(sContextUrl)).Append("\"");

            // @odata.count
            if (bIncludeCount)
                sb.Append(",\"@odata.count\":").Append(nTotalCount);

            // @odata.nextLink (present only when more pages are available)
            if (!string.IsNullOrEmpty(sNextLink))
                sb.Append(",\"@odata.nextLink\":\"").Append(EscapeJson(sNextLink)).Append("\"");

            // value array
            sb.Append(",\"value\":[");
            // Commas are placed with a first-item flag rather than trimmed afterwards. A comma
            // goes before every row except the first, so an empty table yields "value":[].
            bool bFirstRow = true;
            foreach (DataRow row in dt.Rows)
            {
                if (!bFirstRow) sb.Append(",");
                bFirstRow = false;
                sb.Append("{");

                bool bFirstProp = true;
                // Every column of dt becomes a property, in column order, and no property is left
                // out per row. A null value is written as null rather than omitted.
                foreach (DataColumn col in dt.Columns)
                {
                    // The property flag is reset for each row, so every object starts without a
                    // leading comma, just as the row flag handles the array.
                    if (!bFirstProp) sb.Append(",");
                    bFirstProp = false;

                    // Column names are escaped the same way as values, so a name containing a
                    // quote or backslash still gives valid JSON.
                    sb.Append("\"").Append(EscapeJson(col.ColumnName)).Append("\":");

                    object val = row[col];
                    // DBNull is how DataTable cells usually hold a missing value. Both it and a
                    // null reference write the JSON literal null.
                    if (val == null || val == DBNull.Value)
                    {
                        sb.Append("null");
                        // continue skips the type dispatch, so a missing value never reaches a
                        // cast such as (DateTime)val, which would throw on DBNull.
                        continue;
                    }

                    // A branch is chosen by the column's CLR DataType first and then refined by
                    // the entity tag. The same stored value can therefore come out differently per
                    // entity: an int 1 is written as true under a Boolean tag and as 1 otherwise.
                    if (col.DataType == typeof(DateTime))
                    {
                        // The cast holds because DataType is DateTime and null or DBNull was
                        // already excluded above.
                        DateTime dt2 = (DateTime)val;
                        // A Date tag drops the time: a stored 2024-01-15 17:45 becomes
                        // "2024-01-15". The time is discarded, never rounded, so 23:59 still gives
                        // the same day.
                        if (GetColumnTypeTag(sEntityName, col.ColumnName) == "Date")
                        {
                            sb.Append("\"").Append(dt2.ToString("yyyy-MM-dd")).Append("\"");
                        }
                        else
                        {
                            // SpecifyKind relabels the stored clock time as server local time
                            // whatever Kind it had, without shifting it, and the DateTimeOffset
                            // then takes the local zone's offset for that moment. On a server at
                            // UTC+2, 2024-01-15 08:30 becomes "2024-01-15T08:30:00+02:00". This is
                            // the same local reading ApplyFilter applies to timestamp literals, so
                            // a filtered value and its written form refer to the same instant.
                            DateTimeOffset offset = new DateTimeOffset(DateTime.SpecifyKind(dt2, DateTimeKind.Local));
                            // zzz writes the offset as a sign, hours, a colon and minutes, such as
                            // +02:00 or -05:00. The format has no fraction field, so sub-second
                            // parts are dropped from the output.
                            sb.Append("\"").Append(offset.ToString("yyyy-MM-ddTHH:mm:sszzz")).Append("\"");
                        }
                    }
                    else if (col.DataType == typeof(bool))
                        sb.Append(((bool)val) ? "true" : "false");
                    else if (col.DataType == typeof(int)
                          || col.DataType == typeof(long)
                          || col.DataType == typeof(short)
                          || col.DataType == typeof(byte))
                    {
                        // Integer columns from byte to long are read through Convert.ToInt64. A
                        // Boolean tag maps 0 to false and any other value to true, so 2 also gives
                        // true. A String tag quotes the number, 42 giving "42". A Decimal tag
                        // writes a quoted string with four decimals, 5 giving "5.0000". With no
                        // tag, the bare number is written.
                        string tag = GetColumnTypeTag(sEntityName, col.ColumnName);
                        if (tag == "Boolean")
                            sb.Append((Convert.ToInt64(val) != 0) ? "true" : "false");
                        else if (tag == "String")
                            sb.Append("\"").Append(EscapeJson(val.ToString())).Append("\"");
                        else if (tag == "Decimal")
                            sb.Append("\"").Append(Convert.ToDecimal(Convert.ToInt64(val)).ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture)).Append("\"");
                        else
                            sb.Append(Convert.ToInt64(val));
                    }
                    else if (col.DataType == typeof(decimal)
                          || col.DataType == typeof(float)
                          || col.DataType == typeof(double))
                    {
                        // decimal, float and double all go through Convert.ToDecimal. A Decimal
                        // tag writes a quoted string with exactly four decimals, rounded, so 12.5
                        // gives "12.5000" and 1.23456 gives "1.2346". Otherwise the unquoted
                        // invariant-culture form is written, such as 12.5. A double that is NaN,
                        // infinite or beyond decimal's range makes Convert.ToDecimal throw
                        // OverflowException.
                        string tag = GetColumnTypeTag(sEntityName, col.ColumnName);
                        if (tag == "Decimal")
                            sb.Append("\"").Append(Convert.ToDecimal(val).ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture)).Append("\"");
                        else
                            sb.Append(Convert.ToDecimal(val).ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        // Every remaining type, including strings and Guids, is turned into text
                        // with ToString, so the output follows that type's own formatting.
                        string strVal = val.ToString();
                        string strTag = GetColumnTypeTag(sEntityName, col.ColumnName);
                        // A Boolean tag on a text column treats "1", or "true" in any case, as
                        // true. Any other text, such as "yes", "0" or an empty string, is false.
                        // Without that tag, an empty string is written as null rather than "", so
                        // an empty text value and a missing one look the same to the reader.
                        if (strTag == "Boolean")
                        {
                            bool bVal = (strVal == "1" || string.Equals(strVal, "true", StringComparison.OrdinalIgnoreCase));
                            sb.Append(bVal ? "true" : "false");
                        }
                        else if (string.IsNullOrEmpty(strVal))
                            sb.Append("null");
                        else
                            sb.Append("\"").Append(EscapeJson(strVal)).Append("\"");
                    }
                }

                sb.Append("}");
            }
            // This closes the value array and the outer object. The result is one compact line
            // with no whitespace between tokens.
            sb.Append("]}");

            return sb.ToString();
        }

        private static string EscapeJson(string s)
        {
            // Null or empty input comes back unchanged. StringBuilder.Append(null) appends
            // nothing, so a null context URL is written as an empty JSON string rather than
            // causing an error.
            if (string.IsNullOrEmpty(s)) return s;
            // The capacity is only a starting size; the builder grows as needed when many
            // characters require escaping.
            StringBuilder sb = new StringBuilder(s.Length + 4);
            foreach (char c in s)
            {
                switch (c)
                {
                    // Without this case, a quote inside a value would end the JSON string early
                    // and break the rest of the payload.
                    case '"':  sb.Append("\\\""); break;
                    // The backslash must be doubled, or the character after it would be read as
                    // part of an escape sequence.
                    case '\\': sb.Append("\\\\"); break;
                    case '\r': sb.Append("\\r");  break;
                    case '\n': sb.Append("\\n");  break;
                    case '\t': sb.Append("\\t");  break;
                    // In C#, '\b' and '\f' are backspace and form feed. They are written as JSON's
                    // own two-character \b and \f forms.
                    case '\b': sb.Append("\\b");  break;
                    case '\f': sb.Append("\\f");  break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            // The escaped text carries no surrounding quotes; each caller adds its own quotes
            // around the result.
            return sb.ToString();
        }

        // --- EDMX metadata builder ----------------------------------------------

        public static string BuildEdmxMetadata()
        {
            // Static CSDL document for the FenmeNex namespace; it does not depend on the
            // request. Each EntitySet name must equal a _columnTypeMap key. Each property declared
            // Edm.Date, Edm.Boolean or Edm.Decimal here needs a matching tag there, because the
            // serializer only honours the declared type through that map. Without a tag, an
            // integer column declared Edm.Boolean would go out as 0 or 1, and a DateTime declared
            // Edm.Date would carry a time and offset. Scale="4" corresponds to the "0.0000"
            // decimal format.
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
                "<edmx:Edmx Version=\"4.0\" xmlns:edmx=\"http://docs.oasis-open.org/odata/ns/edmx\">\n" +
                "  <edmx:DataServices>\n" +
                "    <Schema Namespace=\"FenmeNex\" xmlns=\"http://docs.oasis-open.org/odata/ns/edm\">\n\n" +
                "      <EntityType Name=\"TimeLog\">\n" +
                "        <Key><PropertyRef Name=\"TimeLogID\"/></Key>\n" +
                "        <Property Name=\"TimeLogID\"    Type=\"Edm.String\"          Nullable=\"false\"/>\n" +
                "        <Property Name=\"StartTime\"      Type=\"Edm.DateTimeOffset\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Created\"        Type=\"Edm.DateTimeOffset\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Modified\"       Type=\"Edm.DateTimeOffset\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Date\"           Type=\"Edm.Date\"            Nullable=\"true\"/>\n" +
                "        <Property Name=\"EndTime\"        Type=\"Edm.DateTimeOffset\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"TimeLogDurationHours\"  Type=\"Edm.Decimal\"         Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"Billable\"              Type=\"Edm.Boolean\"         Nullable=\"true\"/>\n" +
                "        <Property Name=\"Billed\"         Type=\"Edm.Boolean\"         Nullable=\"true\"/>\n" +
                "        <Property Name=\"TimeLogCostClient\"  Type=\"Edm.Decimal\"         Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"TimeLogCostSalary\"  Type=\"Edm.Decimal\"         Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"TimeLogClientRate\"  Type=\"Edm.Decimal\"         Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"TimeLogSalaryRate\"  Type=\"Edm.Decimal\"         Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"TimeLogQty\"         Type=\"Edm.Decimal\"         Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"UserName\"               Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "        <Property Name=\"TimeLogUserFullName\"  Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "        <Property Name=\"Notes\"               Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "        <Property Name=\"ProjectName\"    Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "        <Property Name=\"ClientName\"     Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "        <Property Name=\"TaskName\"       Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "        <Property Name=\"SubsystemName\"  Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "        <Property Name=\"CategoryName\"   Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "        <Property Name=\"SubsystemID\"    Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "        <Property Name=\"ProjectID\"      Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserID\"         Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "        <Property Name=\"ClientID\"       Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "        <Property Name=\"ProjectTaskID\"  Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "        <Property Name=\"CategoryID\"     Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "        <Property Name=\"Approved\"       Type=\"Edm.Boolean\"         Nullable=\"true\"/>\n" +
                "        <Property Name=\"Location\"       Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserText1\"      Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserText2\"      Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserText3\"      Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "      </EntityType>\n\n" +
                "      <EntityType Name=\"Project\">\n" +
                "        <Key><PropertyRef Name=\"ProjectID\"/></Key>\n" +
                "        <Property Name=\"ProjectID\"        Type=\"Edm.String\"          Nullable=\"false\"/>\n" +
                "        <Property Name=\"ProjectName\"      Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "        <Property Name=\"Created\"          Type=\"Edm.DateTimeOffset\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Modified\"         Type=\"Edm.DateTimeOffset\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Description\"      Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Status\"           Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Priority\"         Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Active\"              Type=\"Edm.Boolean\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"ProjectProjectCode\" Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"BillingType\"        Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ProjectClientRate\" Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"ProjectSalaryRate\"  Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"ProjectQty\"        Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"ProjectQtyBuilt\"   Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"StartDate\"        Type=\"Edm.Date\"    Nullable=\"true\"/>\n" +
                "        <Property Name=\"FinishDate\"        Type=\"Edm.Date\"    Nullable=\"true\"/>\n" +
                "        <Property Name=\"ProjectLaunchDate\" Type=\"Edm.Date\"    Nullable=\"true\"/>\n" +
                "        <Property Name=\"DeliveryDate\"        Type=\"Edm.Date\"    Nullable=\"true\"/>\n" +
                "        <Property Name=\"ProjectQuotedDuration\" Type=\"Edm.Int32\"   Nullable=\"true\"/>\n" +
                "        <Property Name=\"ProjectQuotedCost\"    Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"PO\"                   Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserText1\"        Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserText2\"        Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserText3\"        Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ProjectFolder\"     Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ClientID\"               Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ClientName\"             Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ProjectProjectTypeName\" Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ManagerUserName\"       Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ManagerFullName\"       Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ProjectAssemblyLineName\" Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "      </EntityType>\n\n" +
                "      <EntityType Name=\"ProjectTask\">\n" +
                "        <Key><PropertyRef Name=\"TaskID\"/></Key>\n" +
                "        <Property Name=\"TaskID\"                   Type=\"Edm.String\"          Nullable=\"false\"/>\n" +
                "        <Property Name=\"TaskName\"                 Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "        <Property Name=\"Created\"                  Type=\"Edm.DateTimeOffset\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Modified\"                 Type=\"Edm.DateTimeOffset\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Description\"              Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Status\"                   Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Priority\"                 Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"PercentComplete\"          Type=\"Edm.Int32\"   Nullable=\"true\"/>\n" +
                "        <Property Name=\"Completed\"                Type=\"Edm.Boolean\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"Billable\"                 Type=\"Edm.Boolean\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"StartDate\"                Type=\"Edm.Date\"    Nullable=\"true\"/>\n" +
                "        <Property Name=\"FinishDate\"               Type=\"Edm.Date\"    Nullable=\"true\"/>\n" +
                "        <Property Name=\"TaskDueDate\"              Type=\"Edm.Date\"    Nullable=\"true\"/>\n" +
                "        <Property Name=\"CompletedDate\"            Type=\"Edm.Date\"    Nullable=\"true\"/>\n" +
                "        <Property Name=\"TaskDurationHours\"        Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"ActualHours\"              Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"RemainingHours\"           Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"TaskCostClient\"              Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"TaskCostSalary\"              Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"TaskCostClientActual\"        Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"TaskCostClientRemain\"        Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"TaskCostSalaryActual\"        Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"TaskCostSalaryRemain\"        Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"TaskClientRate\"              Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"TaskSalaryRate\"              Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"TaskQuotedCost\"           Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"TaskQty\"                  Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"TaskQtyBuilt\"             Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"UserText1\"                Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserText2\"                Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserText3\"                Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ProjectID\"                Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ProjectName\"              Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ClientID\"                 Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ClientName\"               Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"SubsystemID\"              Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"SubsystemName\"            Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"CategoryID\"               Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"CategoryName\"             Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"TaskProjectTypeName\"      Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"TaskAssemblyLineName\"     Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "      </EntityType>\n\n" +
                "      <EntityType Name=\"User\">\n" +
                "        <Key><PropertyRef Name=\"UserID\"/></Key>\n" +
                "        <Property Name=\"UserID\"        Type=\"Edm.String\"          Nullable=\"false\"/>\n" +
                "        <Property Name=\"UserName\"      Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "        <Property Name=\"Created\"       Type=\"Edm.DateTimeOffset\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"Modified\"      Type=\"Edm.DateTimeOffset\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"FullName\"      Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Email\"         Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Active\"        Type=\"Edm.Boolean\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"Admin\"         Type=\"Edm.Boolean\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"Contractor\"    Type=\"Edm.Boolean\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"Exempt\"        Type=\"Edm.Boolean\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"Workgroup\"     Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Department\"    Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"EmployeeNum\"   Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ResourceType\"  Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"HireDate\"      Type=\"Edm.Date\"    Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserClientRate\"  Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"UserSalaryRate\"  Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"UserMileageRate\" Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"Skills\"          Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserRole\"      Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ManagerID\"     Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserText1\"     Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserText2\"     Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserText3\"     Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserRoleName\"  Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ParentName\"    Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "      </EntityType>\n\n" +
                "      <EntityType Name=\"Client\">\n" +
                "        <Key><PropertyRef Name=\"ClientID\"/></Key>\n" +
                "        <Property Name=\"ClientID\"              Type=\"Edm.String\"          Nullable=\"false\"/>\n" +
                "        <Property Name=\"CompanyName\"           Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "        <Property Name=\"Created\"               Type=\"Edm.DateTimeOffset\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"Modified\"              Type=\"Edm.DateTimeOffset\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"Description\"           Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Status\"                Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Priority\"              Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Active\"                Type=\"Edm.Boolean\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"ClientTerms\"           Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Web\"                   Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ClientInvoiceNote\"     Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ThisCompany\"           Type=\"Edm.Boolean\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"ClientTaxRate\"         Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"TaxID\"                 Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"MainContact\"           Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"MainContactPhone\"      Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"MainContactMobile\"     Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"MainContactFax\"        Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"MainContactEmail\"      Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"MainAddress1\"          Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"MainAddress2\"          Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"MainCity\"              Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"MainState\"             Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"MainZip\"               Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"MainCountry\"           Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"BillingContact\"        Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"BillingContactPhone\"   Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"BillingContactMobile\"  Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"BillingContactFax\"     Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"BillingContactEmail\"   Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"BillingAddress1\"       Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"BillingAddress2\"       Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"BillingCity\"           Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"BillingState\"          Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"BillingZip\"            Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"BillingCountry\"        Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"CurrencyID\"            Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ClientFolder\"          Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "      </EntityType>\n\n" +
                "      <EntityType Name=\"Expense\">\n" +
                "        <Key><PropertyRef Name=\"ExpenseID\"/></Key>\n" +
                "        <Property Name=\"ExpenseID\"       Type=\"Edm.String\"          Nullable=\"false\"/>\n" +
                "        <Property Name=\"ExpenseDate\"     Type=\"Edm.Date\"           Nullable=\"true\"/>\n" +
                "        <Property Name=\"Created\"         Type=\"Edm.DateTimeOffset\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"Modified\"          Type=\"Edm.DateTimeOffset\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"ExpenseAmount\"   Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"Price\"           Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"ExpenseQty\"       Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"Tax\"                  Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"ExpenseMileageRate\" Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"Distance\"           Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"OdometerBegin\"   Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"OdometerEnd\"     Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"Billable\"        Type=\"Edm.Boolean\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"Billed\"          Type=\"Edm.Boolean\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"Reimbursable\"    Type=\"Edm.Boolean\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"Reimbursed\"      Type=\"Edm.Boolean\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"CompanyPaid\"     Type=\"Edm.Boolean\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"Approved\"        Type=\"Edm.Boolean\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"PO\"              Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Payee\"           Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"CheckNum\"        Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Description\"     Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Location\"        Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserText1\"       Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserText2\"       Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserText3\"       Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserName\"            Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ExpenseUserFullName\" Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ProjectName\"        Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ClientName\"      Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"SubsystemName\"   Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"CategoryName\"         Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ExpenseProjectTypeName\" Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"InventoryName\"         Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"InventoryCode\"   Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ProjectID\"       Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ClientID\"        Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserID\"          Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"SubsystemID\"     Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"CategoryID\"      Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "      </EntityType>\n\n" +
                "      <EntityType Name=\"InventoryItem\">\n" +
                "        <Key><PropertyRef Name=\"InventoryID\"/></Key>\n" +
                "        <Property Name=\"InventoryID\"       Type=\"Edm.String\"          Nullable=\"false\"/>\n" +
                "        <Property Name=\"Name\"              Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "        <Property Name=\"Created\"           Type=\"Edm.DateTimeOffset\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"Modified\"          Type=\"Edm.DateTimeOffset\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"Description\"       Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Code\"              Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Status\"            Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Active\"            Type=\"Edm.Boolean\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"QtyInStock\"        Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"QtyWhenToReorder\"  Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"QtyToReorder\"      Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"UnitsType\"         Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"CostUnit\"          Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"CostClient\"        Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"LeadTimeDays\"      Type=\"Edm.Int32\"   Nullable=\"true\"/>\n" +
                "        <Property Name=\"BuyOrBuild\"        Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Labor\"             Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"Weight\"            Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Size\"              Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Condition\"         Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"SKU\"               Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"VendorSKU\"         Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"MfgSKU\"            Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ModelNum\"          Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"SerialNum\"         Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Vendor\"            Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Manufacturer\"      Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Location\"          Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Weblink\"           Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Notes\"             Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserText1\"         Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserText2\"         Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserText3\"         Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"InventoryFolder\"  Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "      </EntityType>\n\n" +
                "      <EntityType Name=\"Invoice\">\n" +
                "        <Key><PropertyRef Name=\"InvoiceID\"/></Key>\n" +
                "        <Property Name=\"InvoiceID\"      Type=\"Edm.String\"          Nullable=\"false\"/>\n" +
                "        <Property Name=\"InvoiceNum\"     Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "        <Property Name=\"Created\"        Type=\"Edm.DateTimeOffset\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"Modified\"       Type=\"Edm.DateTimeOffset\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"DateSent\"         Type=\"Edm.Date\"    Nullable=\"true\"/>\n" +
                "        <Property Name=\"InvoiceDueDate\" Type=\"Edm.Date\"    Nullable=\"true\"/>\n" +
                "        <Property Name=\"DatePaid\"       Type=\"Edm.Date\"    Nullable=\"true\"/>\n" +
                "        <Property Name=\"PaidInFull\"     Type=\"Edm.Boolean\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"SubTotal\"          Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"InvoiceTaxRate\"  Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"TaxAmount\"       Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"InvoiceAmount\"   Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"AmountPaid\"      Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"BalanceDue\"     Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"InvoiceTerms\"   Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"PO\"                   Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"InvoiceInvoiceNote\" Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Notes\"              Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Representative\" Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"StartRange\"     Type=\"Edm.Date\"    Nullable=\"true\"/>\n" +
                "        <Property Name=\"EndRange\"       Type=\"Edm.Date\"    Nullable=\"true\"/>\n" +
                "        <Property Name=\"ClientName\"     Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ProjectName\"    Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"SubprojectName\" Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"TaskName\"       Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserName\"       Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"MilestoneName\"  Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"MilestoneDate\"  Type=\"Edm.Date\"    Nullable=\"true\"/>\n" +
                "        <Property Name=\"ClientID\"       Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ProjectID\"      Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"SubprojectID\"   Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"TaskID\"         Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "      </EntityType>\n\n" +
                "      <EntityType Name=\"BillingRate\">\n" +
                "        <Key><PropertyRef Name=\"BillingRateID\"/></Key>\n" +
                "        <Property Name=\"BillingRateID\" Type=\"Edm.String\"          Nullable=\"false\"/>\n" +
                "        <Property Name=\"RateType\"      Type=\"Edm.String\"         Nullable=\"true\"/>\n" +
                "        <Property Name=\"Created\"       Type=\"Edm.DateTimeOffset\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"Modified\"      Type=\"Edm.DateTimeOffset\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"BillingRateClientRate\" Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"BillingRateSalaryRate\" Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"StartDate\"     Type=\"Edm.Date\"    Nullable=\"true\"/>\n" +
                "        <Property Name=\"EndDate\"       Type=\"Edm.Date\"    Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserName\"      Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ProjectName\"   Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"CategoryName\"      Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"BillingRateRoleName\" Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserID\"            Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ProjectID\"     Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"CategoryID\"    Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"RoleID\"        Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "      </EntityType>\n\n" +
                "      <EntityType Name=\"Subproject\">\n" +
                "        <Key><PropertyRef Name=\"SubsystemID\"/></Key>\n" +
                "        <Property Name=\"SubsystemID\"    Type=\"Edm.String\"          Nullable=\"false\"/>\n" +
                "        <Property Name=\"Name\"           Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "        <Property Name=\"Created\"        Type=\"Edm.DateTimeOffset\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"Modified\"       Type=\"Edm.DateTimeOffset\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"ExtendedName\"   Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Description\"    Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Status\"         Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Priority\"       Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Active\"         Type=\"Edm.Boolean\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"Level\"          Type=\"Edm.Int32\"   Nullable=\"true\"/>\n" +
                "        <Property Name=\"Order\"               Type=\"Edm.Int32\"   Nullable=\"true\"/>\n" +
                "        <Property Name=\"SubprojectProjectCode\" Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"StartDate\"       Type=\"Edm.Date\"    Nullable=\"true\"/>\n" +
                "        <Property Name=\"FinishDate\"              Type=\"Edm.Date\"    Nullable=\"true\"/>\n" +
                "        <Property Name=\"SubprojectLaunchDate\"  Type=\"Edm.Date\"    Nullable=\"true\"/>\n" +
                "        <Property Name=\"SubprojectQuotedDuration\" Type=\"Edm.Int32\"   Nullable=\"true\"/>\n" +
                "        <Property Name=\"SubprojectQuotedCost\"  Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"SubprojectClientRate\"  Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"SubprojectSalaryRate\"  Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"SubprojectQty\"        Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"SubprojectQtyBuilt\"   Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"UserText1\"      Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserText2\"      Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserText3\"      Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ProjectID\"      Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ProjectName\"    Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"ParentID\"       Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "      </EntityType>\n\n" +
                "      <EntityType Name=\"Category\">\n" +
                "        <Key><PropertyRef Name=\"CategoryID\"/></Key>\n" +
                "        <Property Name=\"CategoryID\"   Type=\"Edm.String\"          Nullable=\"false\"/>\n" +
                "        <Property Name=\"Name\"         Type=\"Edm.String\"          Nullable=\"true\"/>\n" +
                "        <Property Name=\"Created\"      Type=\"Edm.DateTimeOffset\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"Modified\"     Type=\"Edm.DateTimeOffset\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"Description\"  Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"Active\"       Type=\"Edm.Boolean\" Nullable=\"true\"/>\n" +
                "        <Property Name=\"CategoryClientRate\" Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"CategorySalaryRate\" Type=\"Edm.Decimal\" Nullable=\"true\" Precision=\"18\" Scale=\"4\"/>\n" +
                "        <Property Name=\"ProjectID\"    Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"SubsystemID\"  Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"UserID\"           Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "        <Property Name=\"CategoryFolder\"  Type=\"Edm.String\"  Nullable=\"true\"/>\n" +
                "      </EntityType>\n\n" +
                "      <EntityContainer Name=\"Container\">\n" +
                "        <EntitySet Name=\"TimeLogs\"      EntityType=\"FenmeNex.TimeLog\"/>\n" +
                "        <EntitySet Name=\"Projects\"     EntityType=\"FenmeNex.Project\"/>\n" +
                "        <EntitySet Name=\"ProjectTasks\" EntityType=\"FenmeNex.ProjectTask\"/>\n" +
                "        <EntitySet Name=\"Subprojects\"  EntityType=\"FenmeNex.Subproject\"/>\n" +
                "        <EntitySet Name=\"Users\"        EntityType=\"FenmeNex.User\"/>\n" +
                "        <EntitySet Name=\"Clients\"      EntityType=\"FenmeNex.Client\"/>\n" +
                "        <EntitySet Name=\"Expenses\"     EntityType=\"FenmeNex.Expense\"/>\n" +
                "        <EntitySet Name=\"Inventory\"    EntityType=\"FenmeNex.InventoryItem\"/>\n" +
                "        <EntitySet Name=\"Categories\"   EntityType=\"FenmeNex.Category\"/>\n" +
                "        <EntitySet Name=\"Invoices\"     EntityType=\"FenmeNex.Invoice\"/>\n" +
                "        <EntitySet Name=\"BillingRates\" EntityType=\"FenmeNex.BillingRate\"/>\n" +
                "      </EntityContainer>\n\n" +
                "    </Schema>\n" +
                "  </edmx:DataServices>\n" +
                "</edmx:Edmx>";
        }
    }
}
