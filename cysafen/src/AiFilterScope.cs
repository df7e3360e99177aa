/*
 * Turns a saved grid filter into the filters of a data-chat scope request. Translate walks the
 * filter entries and maps each one to a field filter or to a grid_clause entry, calling GridClause
 * to check that the grid could build that clause. ToRequest builds a scope from the translation
 * and keeps it only when its CapturedCount equals GridCount, the grid's own COUNT(*) for the same
 * JSON. Otherwise, when allowed, it falls back to SnapshotIds, a capped list of task GUIDs read
 * with the grid's own FROM and WHERE clauses. Failures come back as user-facing strings, and the
 * exception message is kept in LastDetail.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Globalization;
using System.Text.RegularExpressions;

namespace cysafen
{
    // Translates a saved search into a scope for the data chat.
    //
    // The translated filter is only used when the scope it builds counts the same number of
    // rows as the grid's own WHERE clause; otherwise the caller may fall back to a snapshot of
    // the ids the grid shows.
    public static class AiFilterScope
    {
        /// <summary>
        /// Values must match the full 8-4-4-4-12 hex GUID form before any lookup runs, so any other
        /// text is refused as not available without touching the database.
        /// </summary>
        private static readonly Regex GuidText =
            new Regex("^[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}$");

        // A filter entry whose clause is built by GridClause, exactly as the grid builds it.
        public const string GridClauseOp = "grid_clause";

        // "Remove filter" carries no filter of its own, and "Limit records" only caps how many
        // rows are displayed.
        private static readonly string[] Neutral = { "Remove filter", "Limit records" };

        // Appended to every saved filter, so the scope hides inactive projects and subprojects
        // as the grid does.
        public const string InactiveCategory = "Inactive";

        // Largest number of task ids a snapshot scope may hold.
        private const int MaxSnapshotIds = 500;

        // The message of the last exception caught on this thread, for diagnostics.
        [ThreadStatic]
        public static string LastDetail = null;

        /// <summary>
        /// Builds the WHERE fragment the grid would use for one category and value, and puts the
        /// user-facing phrase in sText. On refusal it returns null and sets sError. Categories are
        /// matched case-insensitively after trimming. Any category without a branch below, Projects
        /// included, reaches the final error.
        /// </summary>
        public static string GridClause(GlobalVars gv, string sCategory, string sValue,
                                        out string sError, out string sText)
        {
            sError = "";
            sText = "";

            // Null arguments are treated as empty strings, so the checks below never see null.
            sCategory = (sCategory ?? "").Trim();
            sValue = (sValue ?? "").Trim();

            RecordsetDisplayOptions rdo = new RecordsetDisplayOptions(gv);
            string sOut = "";

            try
            {
                if (string.Equals(sCategory, InactiveCategory, StringComparison.OrdinalIgnoreCase))
                {
                    // Both tables append their inactive condition to the same sOut. When neither
                    // adds anything, the always-true clause keeps the result non-null, so callers
                    // still read it as success.
                    BaseDataSet.AddInactiveWhereClause(rdo, "Projects", ref sOut);
                    BaseDataSet.AddInactiveWhereClause(rdo, "Subsystems", ref sOut);
                    return sOut.Length == 0 ? "1 = 1" : sOut;
                }

                if (string.Equals(sCategory, "Date range", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(sCategory, "Due dates", StringComparison.OrdinalIgnoreCase))
                {
                    bool bStart = string.Equals(sCategory, "Date range", StringComparison.OrdinalIgnoreCase);

                    // Refused before the grid parser runs: an empty value, one longer than 60
                    // characters, or exactly "All dates". That comparison is ordinal, so other
                    // casings go on to the parser.
                    if (sValue.Length == 0 || sValue.Length > 60
                        || string.Equals(sValue, "All dates", StringComparison.Ordinal))
                    {
                        sError = "That date range cannot be saved.";
                        return null;
                    }

                    DateTime dtGridStart, dtGridEnd;

                    // The category picks the column: Date range filters StartDate and Due dates
                    // filters DueDate. The parsed bounds are not used here.
                    rdo.AddDateRangeWhereClause(sValue,
                        bStart ? "ProjectTasks.StartDate" : "ProjectTasks.DueDate", ref sOut,
                        out dtGridStart, out dtGridEnd);

                    // An empty clause after parsing means the grid did not recognise the value.
                    if (sOut.Length == 0)
                    {
                        sError = "That date range is not one the grid understands.";
                        return null;
                    }

                    // For the sentence only.
                    sText = (bStart ? "start date: " : "due: ") + sValue.ToLowerInvariant();
                    return sOut;
                }

                if (string.Equals(sCategory, "Subprojects", StringComparison.OrdinalIgnoreCase))
                {
                    BaseDataSet db = new BaseDataSet(gv);
                    // The lookup runs before the clause is built, so an unknown subproject gives
                    // "not available", while an empty clause from a known one gives "could not be
                    // read".
                    SubprojectSet ss = GuidText.IsMatch(sValue) ? db.GetSubprojectSet(sValue, false) : null;
                    if (ss == null) { sError = "That subproject is not available."; return null; }

                    db.AddSubprojectWhereClause(sValue, "ProjectTasks.SubsystemID", ref sOut);
                    if (sOut.Length == 0) { sError = "That subproject could not be read."; return null; }
                    // The sentence uses the subproject's name from its record, not the GUID.
                    sText = "subproject " + ss.GetName() + " and its subprojects";
                    return sOut;
                }

                if (string.Equals(sCategory, "Clients", StringComparison.OrdinalIgnoreCase))
                {
                    BaseDataSet db = new BaseDataSet(gv);
                    // Same order as for subprojects: GUID form, then the lookup, then the clause.
                    ClientSet cs = GuidText.IsMatch(sValue) ? db.GetClientSet(sValue, false) : null;
                    if (cs == null) { sError = "That client is not available."; return null; }

                    db.AddClientWhereClause(sValue, "ProjectTasks.ClientID", ref sOut);
                    if (sOut.Length == 0) { sError = "That client could not be read."; return null; }
                    sText = "client " + cs.GetName();
                    return sOut;
                }

                if (string.Equals(sCategory, "Users", StringComparison.OrdinalIgnoreCase))
                {
                    BaseDataSet db = new BaseDataSet(gv);
                    // Only the user's existence is checked here; the record itself is not kept.
                    if ((GuidText.IsMatch(sValue) ? db.GetUserSet(sValue, false) : null) == null)
                    {
                        sError = "That user is not available.";
                        return null;
                    }

                    new ProjectTaskSet(gv).AddUserWhereClause(sValue, "ProjectTasks.OwnerID", ref sOut);

                    // The user clause names some of its columns bare; qualify them with the
                    // task table so the clause reads the same inside the joined query.
                    sOut = Regex.Replace(sOut, @"(?<![\w.\[])(OwnerID|UserIDs|GroupIDs)\b", "ProjectTasks.$1");

                    // The sentence describes the filter, never who was picked.
                    sText = "user filter (a chosen user or group)";
                    // The column rewrite turns "OwnerID = ?" into "ProjectTasks.OwnerID = ?".
                    // "ProjectTasks.OwnerID" and "[OwnerID]" are left alone, because a dot, a
                    // bracket or a word character before the name blocks the match. An empty user
                    // clause becomes the always-true clause.
                    return sOut.Length == 0 ? "1 = 1" : sOut;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the lookups or clause builders ends here. The message goes to
                // this thread's LastDetail and the caller sees only a generic error.
                LastDetail = ex.Message;
                sError = "That filter could not be read.";
                return null;
            }

            // Reached only when no category branch above returned.
            sError = "That filter category cannot be saved.";
            return null;
        }

        // ---------------- the driver ----------------

        public static Result Translate(GlobalVars gv, string sFilterJsonString)
        {
            // Walks the saved filter. Each entry is either skipped (empty, a Neutral category, or an
            // "All ..." value), translated into a filter with a sentence, or listed in
            // Unsupported.
            Result R = new Result();

            // The JSON is parsed by the grid's own options object, so the entries are the same
            // ones the grid reads from FilterDictionary.
            RecordsetDisplayOptions rdo = new RecordsetDisplayOptions(gv);
            rdo.BuildFilterFromJsonString(sFilterJsonString ?? "");

            List<string> lDesc = new List<string>();

            foreach (KeyValuePair<string, string> kv in rdo.FilterDictionary)
            {
                string sCategory = (kv.Key ?? "").Trim();
                string sValue = (kv.Value ?? "").Trim();

                if (sCategory.Length == 0 || sValue.Length == 0) continue;
                if (Array.Exists(Neutral, n => string.Equals(n, sCategory, StringComparison.OrdinalIgnoreCase))) continue;
                if (string.Equals(sValue, "All projects", StringComparison.OrdinalIgnoreCase)
                    && string.Equals(sCategory, "Projects", StringComparison.OrdinalIgnoreCase)) continue;
                if (string.Equals(sCategory, "Users", StringComparison.OrdinalIgnoreCase)
                    && string.Equals(sValue, "All users", StringComparison.OrdinalIgnoreCase)) continue;
                if (string.Equals(sCategory, "Clients", StringComparison.OrdinalIgnoreCase)
                    && string.Equals(sValue, "All clients", StringComparison.OrdinalIgnoreCase)) continue;
                if (string.Equals(sCategory, "Subprojects", StringComparison.OrdinalIgnoreCase)
                    && string.Equals(sValue, "All subprojects", StringComparison.OrdinalIgnoreCase)) continue;
                if ((string.Equals(sCategory, "Date range", StringComparison.OrdinalIgnoreCase)
                     || string.Equals(sCategory, "Due dates", StringComparison.OrdinalIgnoreCase))
                    && string.Equals(sValue, "All dates", StringComparison.OrdinalIgnoreCase)) continue;

                // Set for every entry that gets past the skips, including entries that later end
                // up in Unsupported.
                R.HasAnyFilter = true;

                Guid g;
                // A project value must parse as a GUID. Any other project value matches no branch
                // below and is listed as unsupported.
                if (string.Equals(sCategory, "Projects", StringComparison.OrdinalIgnoreCase) && Guid.TryParse(sValue, out g))
                {
                    R.Filters.Add(new Dictionary<string, object>
                    {
                        { "field", "ProjectId" }, { "op", "=" }, { "value", sValue }
                    });

                    // Name, not GUID, in the sentence the AI repeats back.
                    ProjectSet ps = new ProjectSet(gv);
                    // QueryById returning 1 means the project was read. Otherwise the sentence
                    // says "(unnamed)", but the filter entry is kept.
                    string sName = ps.QueryById(sValue) == 1 ? ps.GetName() : "";
                    lDesc.Add("project " + (sName.Length > 0 ? sName : "(unnamed)"));
                    continue;
                }

                // Task names longer than 100 characters skip this branch and end up in
                // Unsupported.
                if (string.Equals(sCategory, "Task name", StringComparison.OrdinalIgnoreCase)
                    && sValue.Length <= 100)
                {
                    R.Filters.Add(new Dictionary<string, object>
                    {
                        { "field", "Name" }, { "op", "contains" }, { "value", sValue }
                    });
                    lDesc.Add("task name contains \"" + sValue + "\"");
                    continue;
                }

                // Dates, due dates, subprojects, clients, users: built by GridClause.
                if (string.Equals(sCategory, "Date range", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(sCategory, "Due dates", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(sCategory, "Subprojects", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(sCategory, "Clients", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(sCategory, "Users", StringComparison.OrdinalIgnoreCase))
                {
                    string sGridError, sGridText;

                    // GridClause serves only as a check here and its clause text is discarded. The
                    // entry keeps the category and value, so the clause can be built again from
                    // them.
                    if (GridClause(gv, sCategory, sValue, out sGridError, out sGridText) != null)
                    {
                        R.Filters.Add(new Dictionary<string, object>
                        {
                            { "field", "Id" }, { "op", GridClauseOp },
                            { "category", sCategory }, { "value", sValue }
                        });
                        lDesc.Add(sGridText);
                        continue;
                    }
                    // GridClause refused: falls through and is reported as unsupported.
                }

                // Only these five exact, case-sensitive values map. For example, "Greater than 10
                // hrs" gives PlannedHours > 10 and "Milestones only" gives PlannedHours = 0. Any
                // other duration value falls through to Unsupported.
                if (string.Equals(sCategory, "Duration", StringComparison.OrdinalIgnoreCase))
                {
                    string sOp = null; double dOp = 0; string sDesc = null;
                    if (sValue == "Milestones only") { sOp = "="; sDesc = "milestones only"; }
                    else if (sValue == "Tasks only") { sOp = ">"; sDesc = "tasks with planned hours"; }
                    else if (sValue == "Greater than 8 hrs") { sOp = ">"; dOp = 8; sDesc = "planned over 8 hours"; }
                    else if (sValue == "Greater than 10 hrs") { sOp = ">"; dOp = 10; sDesc = "planned over 10 hours"; }
                    else if (sValue == "Greater than 24 hrs") { sOp = ">"; dOp = 24; sDesc = "planned over 24 hours"; }

                    if (sOp != null)
                    {
                        R.Filters.Add(new Dictionary<string, object>
                        {
                            { "field", "PlannedHours" }, { "op", sOp }, { "value", dOp }
                        });
                        lDesc.Add(sDesc);
                        continue;
                    }
                }

                // Reached by every entry that no branch accepted, including values that GridClause
                // refused.
                R.Unsupported.Add(sCategory);
            }

            // Example: {Projects: a project GUID, Limit records: 50} gives one project filter and
            // no unsupported entry, so CanSave is true. A filter made only of neutral or "All ..."
            // entries leaves Filters empty, so CanSave is false.
            R.CanSave = R.HasAnyFilter && R.Unsupported.Count == 0 && R.Filters.Count > 0;

            // Every saved filter hides inactive projects and subprojects, as the grid does.
            if (R.CanSave)
                R.Filters.Add(new Dictionary<string, object>
                {
                    { "field", "Id" }, { "op", GridClauseOp },
                    { "category", InactiveCategory }, { "value", "" }
                });

            // Only translated entries add a phrase, so the appended inactive entry adds none. Text
            // is built even when CanSave is false.
            R.Text = string.Join(", ", lDesc);
            return R;
        }

        // The number of rows the grid's own WHERE clause matches for this filter, or -1 when
        // it could not be counted.
        public static int GridCount(GlobalVars gv, string sFilterJsonString)
        {
            try
            {
                // Uses the task set's own FROM and WHERE builders on the same parsed JSON, so the
                // count reflects the grid's query and not the translated filter.
                ProjectTaskSet pts = new ProjectTaskSet(gv);

                RecordsetDisplayOptions rdo = new RecordsetDisplayOptions(gv);
                rdo.BuildFilterFromJsonString(sFilterJsonString ?? "");

                string sWhere = pts.BuildWhereClause(rdo);

                string sSql = "SELECT COUNT(*) " + pts.BuildFromClause("", null)
                    + (string.IsNullOrEmpty(sWhere) ? "" : " WHERE " + sWhere);

                using (OleDbConnection con = new OleDbConnection(gv.sSQLConnect))
                using (OleDbCommand cmd = new OleDbCommand(sSql, con))
                {
                    cmd.CommandTimeout = 60;
                    con.Open();
                    // ExecuteScalar returns the COUNT(*) value. Any failure, from building the SQL
                    // to opening the connection, becomes -1 through the catch.
                    return Convert.ToInt32(cmd.ExecuteScalar(), CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex) { LastDetail = ex.Message; return -1; }
        }

        // A scope request for a saved filter: the translated filter when its scope counts the
        // same rows as the grid, otherwise, if allowed, a snapshot of the ids the grid shows.
        public static AiScopeRequest ToRequest(GlobalVars gv, string sFilterJsonString, string sOrigin,
                                               bool bAllowSnapshot, out string sError)
        {
            sError = "";
            // Kind is always Tasks. The request is completed either with Filters and FilterText or
            // with Ids and Snapshot set.
            AiScopeRequest Req = new AiScopeRequest { Kind = "Tasks", Origin = sOrigin ?? "" };
            Result R = Translate(gv, sFilterJsonString);

            if (R.CanSave)
            {
                int nGridCount = GridCount(gv, sFilterJsonString);
                string sScopeError;
                // A grid count of -1 skips building the scope, which sends the request to the
                // snapshot path. The scope is built on a fresh context for gv.
                AiToolScope Scope = nGridCount < 0
                    ? null
                    : AiToolSet.BuildFilterScope(new AiToolContext(gv), R.Filters, R.Text, sOrigin, out sScopeError);

                // The translation is used only when both counts agree exactly. For example, 42
                // grid rows against a scope of 41 rows goes to the snapshot path.
                if (Scope != null && Scope.CapturedCount == nGridCount)
                {
                    Req.Filters = R.Filters;
                    Req.FilterText = R.Text;
                    return Req;
                }
            }

            if (!bAllowSnapshot)
            {
                sError = "This filter cannot be saved.";
                return null;
            }

            // Asks for at most 500 ids. SnapshotIds reads one extra row, so getting 501 back means
            // the view is too large.
            List<string> lIds = SnapshotIds(gv, sFilterJsonString, MaxSnapshotIds, out sError);
            // A read failure returns an empty list with sError set, and that message is passed on
            // unchanged.
            if (sError.Length > 0) return null;

            if (lIds.Count > MaxSnapshotIds)
            {
                sError = "This view shows more than " + MaxSnapshotIds.ToString()
                    + " tasks and its filter cannot be saved. Filter the page first.";
                return null;
            }

            Req.Ids = lIds;
            Req.Snapshot = true;
            return Req;
        }

        // The ids of the tasks the grid shows for this filter, at most nMax + 1 of them so the
        // caller can tell when there are too many.
        public static List<string> SnapshotIds(GlobalVars gv, string sFilterJsonString, int nMax, out string sError)
        {
            sError = "";
            List<string> lIds = new List<string>();

            try
            {
                ProjectTaskSet pts = new ProjectTaskSet(gv);

                RecordsetDisplayOptions rdo = new RecordsetDisplayOptions(gv);
                rdo.BuildFilterFromJsonString(sFilterJsonString ?? "");

                string sWhere = pts.BuildWhereClause(rdo);

                // With nMax at 500 this reads up to 501 GUIDs. ORDER BY GUID picks the same rows
                // each time the data is unchanged. The cast to text lets GetString(0) read the
                // column.
                string sSql = "SELECT TOP " + (nMax + 1).ToString() + " CAST(ProjectTasks.GUID AS nvarchar(36)) "
                    + pts.BuildFromClause("", null)
                    + (string.IsNullOrEmpty(sWhere) ? "" : " WHERE " + sWhere)
                    + " ORDER BY ProjectTasks.GUID";

                using (OleDbConnection con = new OleDbConnection(gv.sSQLConnect))
                using (OleDbCommand cmd = new OleDbCommand(sSql, con))
                {
                    cmd.CommandTimeout = 60;
                    con.Open();
                    using (OleDbDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            lIds.Add(r.GetString(0));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LastDetail = ex.Message;
                sError = "The filtered view could not be read.";
                // On failure the list is empty and sError is set, so callers must check sError
                // rather than the count.
                return new List<string>();
            }

            return lIds;
        }

        /// <summary>
        /// Filters holds dictionaries with field, op and value keys, plus a category key for
        /// grid_clause entries. Unsupported holds one category name for each entry that could not
        /// be translated.
        /// </summary>
        public class Result
        {
            public bool CanSave;
            public bool HasAnyFilter;
            public List<object> Filters = new List<object>();
            public string Text = "";
            public List<string> Unsupported = new List<string>();
        }
    }
}
