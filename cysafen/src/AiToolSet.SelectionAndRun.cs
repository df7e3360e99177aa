/*
 * Builds the data chat's selection and scope features, runs tools and self-checks. Run parses a
 * tool call's JSON arguments, sends them to the matching handler, and returns a JSON string;
 * errors come back as {"error": ...}, and FitRows trims a long row list to the character budget.
 * The selection features rely on ctx.Scope. GetSelection pages through the tasks in scope,
 * MarkProposalScope tags proposal rows outside it, and ReplyScopeLine names any entities the final
 * turn looked up beyond it. SelfCheck runs each visible entity's fields and a count query through
 * Run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace cysafen
{
    //--------------------------------------------------------------------------
    /// <summary>
    /// The tool surface of the data chat: JSON schema for each tool, permission
    /// filtered visibility, and execution.
    /// </summary>
    public static partial class AiToolSet
    {
        /// <summary>
        /// Fills ScopeLine and ScopeNote on the proposal, then sets Outside on each task row; any
        /// exception is swallowed, so a failure here only leaves the preview without these marks.
        /// </summary>
        public static void MarkProposalScope(AiToolContext ctx, AiProposal P)
        {//tag each row against the chat's scope and warn once when any fall outside it; display only
            try
            {
                AiScopeInfo Where = AiToolScope.Describe(ctx);
                P.ScopeLine = Where.Line;
                List<string> Notes = new List<string>();
                if (!ctx.Scope.IsNone)
                {
                    // Notes are joined with spaces into one line, e.g. "The scope was <age>. The
                    // main window now shows <drift>."
                    if (Where.Stale) Notes.Add("The scope was " + Where.Age + ".");
                    if (ctx.Scope.Source == "filter" && Where.Drift.Length > 0)
                        Notes.Add("This view matched " + Where.CapturedCount + " task" + (Where.CapturedCount == 1 ? "" : "s") + " when you opened the chat and " + Where.Count + " now.");
                }
                if (ctx.MainWindowDrift.Length > 0)
                    Notes.Add("The main window now shows " + ctx.MainWindowDrift + ".");
                P.ScopeNote = String.Join(" ", Notes);

                if (ctx.Scope.IsNone) return; //no task scope, nothing is "outside" it
                // Only rows with an empty Entity and a TaskId are task rows; relation and
                // project-field rows keep their default Outside value.
                List<AiProposalRow> TaskRows = P.Rows.Where(r => r.Entity.Length == 0 && r.TaskId.Length > 0).ToList();
                if (TaskRows.Count == 0) return; //only relations and project fields, nothing to mark
                HashSet<string> Ids = TasksInScope(ctx, TaskRows.Select(r => r.TaskId));
                foreach (AiProposalRow R in TaskRows) R.Outside = !Ids.Contains(R.TaskId);
                // Counts distinct task ids, ignoring case, among outside rows that will actually
                // change, so two changed fields on one task count once and unchanged outside rows
                // count zero.
                P.OutsideCount = TaskRows.Where(r => r.Outside && r.WillChange).Select(r => r.TaskId).Distinct(StringComparer.OrdinalIgnoreCase).Count();
                // The warning is added only while the list is under MaxProposalWarnings, so a full
                // list drops it.
                if (P.OutsideCount > 0 && P.Warnings.Count < MaxProposalWarnings)
                    P.Warnings.Add(P.OutsideCount + " of the tasks are outside the user's selected scope. The preview marks them \"Outside your selected scope\" and the Apply button counts them separately; tell the user in one plain sentence.");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns the plain scope line when there is no scope, no calls, or no ids in the last
        /// turn; errors after the first Describe call are swallowed and the line built so far is
        /// returned.
        /// </summary>
        public static string ReplyScopeLine(AiToolContext ctx, List<AiToolCallRecord> Calls)
        {//the scope line amended with the named entities the final turn looked up outside the scope
            string Line = AiToolScope.Describe(ctx).Line;
            try
            {
                if (ctx.Scope.IsNone || Calls == null || Calls.Count == 0) return Line;
                // The final turn is the highest Turn number among all recorded calls, not the last
                // item in the list.
                int Turn = Calls.Max(c => c.Turn);
                List<string> Ids = new List<string>();
                // Tools that write, ask, remember or read the selection itself are skipped, so
                // only lookups count as detours; ids are pulled from the raw argument text by the
                // IdInText pattern and kept once each, ignoring case.
                foreach (AiToolCallRecord C in Calls.Where(c => c.Turn == Turn && c.Name != "propose_changes" && c.Name != "ask_user" && c.Name != "remember_definition" && c.Name != "get_selection"))
                    foreach (Match M in IdInText.Matches(C.Arguments ?? ""))
                        if (!Ids.Contains(M.Value, StringComparer.OrdinalIgnoreCase)) Ids.Add(M.Value);
                if (Ids.Count == 0) return Line;

                List<string> Outside = new List<string>();
                bool Unnamed = false;
                // The scope lookup covers every id, but at most the first 12 are resolved to names
                // below, bounding the extra queries.
                HashSet<string> InScope = TasksInScope(ctx, Ids);
                foreach (string Id in Ids.Take(12))
                {
                    if (ctx.Scope.Kind == "Project" && String.Equals(Id, ctx.Scope.ProjectId, StringComparison.OrdinalIgnoreCase)) continue; //the chat's project, not a detour
                    if (InScope.Contains(Id)) continue;
                    // An id is tried as a visible project first (name taken from element 1), then
                    // as a visible task; a project match wins.
                    string[] Prj = VisibleProject(ctx, Id);
                    if (Prj != null) { Outside.Add("project " + CleanName(Prj[1])); continue; }
                    string T = VisibleTaskName(ctx, Id);
                    if (T != null) { Outside.Add("task " + CleanName(T)); continue; }
                    Unnamed = true; //an id the model used that no longer resolves to a visible row, say that rather than nothing
                }
                // For example, two outside tasks and one unresolved id give "… Also looked at:
                // task A, task B, other data."; duplicate names are shown once.
                if (Outside.Count > 0) Line += " Also looked at: " + String.Join(", ", Outside.Distinct()) + (Unnamed ? ", other data" : "") + ".";
                else if (Unnamed) Line += " Also used other data.";
            }
            catch (Exception) { }
            return Line;
        }

        /// <summary>
        /// Looks up one task by id through the same BuildWhere filter path as queries, filling P
        /// with its parameters; returns the first row's Name, or null when no row matches.
        /// </summary>
        static string VisibleTaskName(AiToolContext ctx, string sId)
        {
            AiEntity E = GetEntity(ctx, "ProjectTasks");
            List<object> P = new List<object>();
            string W = BuildWhere(ctx, E, new List<object>() { new Dictionary<string, object>() { { "field", "Id" }, { "op", "=" }, { "value", sId } } }, P);
            DataTable T = Exec(ctx, "SELECT " + E.Field("Name").Expression + " FROM " + E.From + " " + W, P);
            return T.Rows.Count > 0 ? Convert.ToString(T.Rows[0][0]) : null;
        }

        /// <summary>
        /// Throws AiToolError when there is no scope or the scope cannot be counted; count and
        /// projects always describe the whole scope, not the page.
        /// </summary>
        static object GetSelection(AiToolContext ctx, Dictionary<string, object> A)
        {//the agile selection on screen, checked server side rather than trusted from the model
            AiToolScope Sel = ctx.Scope;
            if (Sel == null || Sel.IsNone) throw new AiToolError("Nothing is selected on screen in this chat.");
            AiEntity E = GetEntity(ctx, "ProjectTasks");
            // The page size is the budget divided by 250, kept within 20 to 150: a budget of 10000
            // gives 40, 2000 gives 20, and no budget gives 150.
            int nLimit = ctx.ResultCharBudget > 0 ? Math.Max(20, Math.Min(150, ctx.ResultCharBudget / 250)) : 150; //page size tracks the per server result budget
            int nOffset = A.ContainsKey("offset") ? ClampOffset(A) : 0;
            int nCount, nProjects;
            if (!CountScope(ctx, Sel, out nCount, out nProjects)) throw new AiToolError("The selection could not be read.");
            string[] Names = new string[] { "Id", "Name", "ProjectName", "Status", "PercentComplete", "StartDate", "FinishDate", "PlannedHours" };
            List<Dictionary<string, object>> Rows;
            // An explicit task list is paged over the stored ids; a filter scope or any other kind
            // is re-queried with the scope's filters.
            if (Sel.Kind == "Tasks" && Sel.Source != "filter")
            {
                // For example, 300 ids, offset 40 and limit 40 take ids 40 to 79; an offset past
                // the end gives an empty page and no query.
                List<string> Page = Sel.Ids.Skip(nOffset).Take(nLimit).ToList();
                Dictionary<string, object> q = new Dictionary<string, object>() { { "entity", "ProjectTasks" }, { "fields", Names.Cast<object>().ToList() }, { "limit", Math.Max(1, Page.Count) }, { "filters", new List<object>() { new Dictionary<string, object>() { { "field", "Id" }, { "op", "in" }, { "value", Page.Cast<object>().ToList() } } } } };
                List<Dictionary<string, object>> Got = Page.Count == 0 ? new List<Dictionary<string, object>>() : (List<Dictionary<string, object>>)((Dictionary<string, object>)QueryRows(ctx, q))["rows"];
                // Rows are put back in the selection's own order and ids that no longer return a
                // row are dropped, so returned can be less than the page size.
                Rows = Page.Select(id => Got.FirstOrDefault(r => String.Equals(Convert.ToString(r["Id"]), id, StringComparison.OrdinalIgnoreCase))).Where(r => r != null).ToList();
                nOffset = Math.Min(nOffset, Sel.Ids.Count); //the user's page in the result, not the scoped re-query's page
                Dictionary<string, object> Result = new Dictionary<string, object>() { { "count", nCount }, { "projects", nProjects }, { "offset", nOffset }, { "returned", Rows.Count }, { "tasks", Rows } };
                // next_offset is set only while ids remain after this page; 40 + 40 < 300 gives
                // 80.
                if (nOffset + Page.Count < Sel.Ids.Count) Result["next_offset"] = nOffset + Page.Count;
                return Result;
            }

            // This path orders by StartDate and lets QueryRows apply offset and limit, passing on
            // its next_offset when it reports one.
            Dictionary<string, object> A2 = new Dictionary<string, object>() { { "entity", "ProjectTasks" }, { "fields", Names.Cast<object>().ToList() }, { "limit", nLimit }, { "order_by", "StartDate" }, { "offset", nOffset }, { "filters", ScopeFilters(Sel) } };
            Dictionary<string, object> Reply = (Dictionary<string, object>)QueryRows(ctx, A2);
            Rows = (List<Dictionary<string, object>>)Reply["rows"];
            Dictionary<string, object> Out = new Dictionary<string, object>() { { "count", nCount }, { "projects", nProjects }, { "offset", nOffset }, { "returned", Rows.Count }, { "tasks", Rows } };
            if (Reply.ContainsKey("next_offset")) Out["next_offset"] = Reply["next_offset"];
            return Out;
        }

        /// <summary>
        /// The compact description is the short form; both forms declare one optional integer
        /// argument, offset.
        /// </summary>
        static OpenAI.Chat.ChatTool GetSelectionTool(bool bCompact)
        {
            return OpenAI.Chat.ChatTool.CreateFunctionTool(
                "get_selection",
                bCompact ? "The tasks the user selected on screen, in pages (offset = the previous next_offset)." : "The tasks the user has selected on screen ('these tasks'), a page at a time: count, then tasks from offset, and next_offset until the last page. For totals, counts, a maximum or a sort inside the scope use query with in_scope:true; use this only to see the tasks.",
                BinaryData.FromString("{\"type\":\"object\",\"properties\":{\"offset\":{\"type\":\"integer\"}}}"));
        }

        /// <summary>
        /// Non-task selections are given as type, id and name; a task selection becomes the scope
        /// description plus up to five task names ordered by StartDate.
        /// </summary>
        static List<Dictionary<string, object>> SelectedForSchema(AiToolContext ctx)
        {//the selection, described in the system prompt as references rather than given as data
            List<Dictionary<string, object>> Out = new List<Dictionary<string, object>>();
            foreach (AiToolSelectedRecord R in ctx.SelectedRecords)
            {
                if (R.Type != "ProjectTasks") { Out.Add(new Dictionary<string, object>() { { "type", R.Type }, { "id", R.Id }, { "name", R.Name } }); continue; }
                Dictionary<string, object> Entry = new Dictionary<string, object>() { { "type", "ProjectTasks" }, { "scope", AiToolScope.Describe(ctx).Description } };
                try
                {
                    Dictionary<string, object> A = new Dictionary<string, object>() { { "entity", "ProjectTasks" }, { "fields", new List<object>() { "Name" } }, { "limit", 5 }, { "order_by", "StartDate" }, { "filters", ScopeFilters(ctx.Scope) } };
                    // A failed query leaves first_names out of the entry, and the entry is still
                    // added.
                    Entry["first_names"] = ((List<Dictionary<string, object>>)((Dictionary<string, object>)QueryRows(ctx, A))["rows"]).Select(x => Convert.ToString(x["Name"])).ToList();
                }
                catch (Exception) { }
                Out.Add(Entry);
            }
            return Out;
        }

        //--- database-engine version ---
        internal static string DatabaseVersionText(AiToolContext ctx)
        {
            // Reads the edition, product version and current database's compatibility level in one
            // row; any failure returns a text with the error message on a single line instead of
            // throwing.
            try
            {
                DataRow R = Exec(ctx, "SELECT CAST(SERVERPROPERTY('Edition') AS nvarchar(100)) AS e, CAST(SERVERPROPERTY('ProductVersion') AS nvarchar(50)) AS v, (SELECT compatibility_level FROM sys.databases WHERE name = DB_NAME()) AS c", new List<object>()).Rows[0];
                return "SQL Server " + Convert.ToString(R["v"]) + ", " + Convert.ToString(R["e"]) + ", compatibility level " + Convert.ToString(R["c"]);
            }
            catch (Exception E) { return "SQL Server (version could not be read: " + (E.Message ?? "").Replace("\r", " ").Replace("\n", " ") + ")"; }
        }

        //--- corpus self-check ---

        public static List<string> SelfCheckEntity(AiToolContext ctx, AiEntity e, List<AiField> Fields)
        {//all fields in one row read; on failure the entity's source alone, then each field alone, which separates a field failure from a source failure
            // Returns an empty list when all fields read together; otherwise the list always has
            // at least one entry.
            List<string> bad = new List<string>();
            if (Fields.Count == 0) return bad;
            // Columns are aliased c0, c1, … so duplicate or unnamed expressions do not clash in
            // one SELECT.
            string sel = "SELECT TOP 1 " + String.Join(", ", Fields.Select((f, i) => f.Expression + " AS c" + i)) + " FROM " + e.From;
            try { Exec(ctx, sel, new List<object>()); return bad; }
            catch (Exception) { }
            // If the source alone fails, the per-field checks are skipped, since every one of them
            // would fail the same way.
            try { Exec(ctx, "SELECT TOP 1 1 AS x FROM " + e.From, new List<object>()); }
            catch (Exception X) { bad.Add("(entity) " + FirstLine(X.Message)); return bad; }
            foreach (AiField f in Fields)
                try { Exec(ctx, "SELECT TOP 1 " + f.Expression + " AS c FROM " + e.From, new List<object>()); }
                catch (Exception X) { bad.Add(f.Name + ": " + FirstLine(X.Message)); }
            // Reached when each field passes alone but the combined select failed, so the problem
            // lies in the combination.
            if (bad.Count == 0) bad.Add("(entity) the fields work one at a time but not together");
            return bad;
        }

        /// <summary>
        /// Cuts at the first line break after position zero and caps the text at 200 characters
        /// plus "...".
        /// </summary>
        static string FirstLine(string s)
        {
            s = (s ?? "").Replace("\r", "\n");
            int i = s.IndexOf('\n');
            if (i > 0) s = s.Substring(0, i);
            return s.Length <= 200 ? s : s.Substring(0, 200) + "...";
        }

        /// <summary>
        /// Each visible entity gets its field check and a count through Run; lines read "OK   Name
        /// (n fields)" or one "FAIL Name reason" per problem, followed by a totals line.
        /// </summary>
        public static string SelfCheck(AiToolContext ctx)
        {
            StringBuilder Sb = new StringBuilder();
            int nEntities = 0, nBad = 0;
            foreach (AiEntity e in AiToolRegistry.VisibleTo(ctx))
            {
                nEntities++;
                List<AiField> Fields = AiToolRegistry.VisibleFields(ctx, e);
                List<string> bad = SelfCheckEntity(ctx, e, Fields);
                string cnt;
                try
                {
                    string cr = Run("query", "{\"entity\":\"" + e.Name + "\",\"metric\":\"count\"}", ctx);
                    // Run reports errors as JSON rather than throwing, so a result starting with
                    // {"error" marks the count as failed.
                    cnt = cr.StartsWith("{\"error\"", StringComparison.Ordinal) ? "count failed: " + FirstLine(cr) : "";
                }
                catch (Exception X) { cnt = "count failed: " + FirstLine(X.Message); }
                if (cnt.Length > 0) bad.Add(cnt);
                if (bad.Count == 0) { Sb.AppendLine("OK   " + e.Name + " (" + Fields.Count + " fields)"); continue; }
                nBad++;
                foreach (string x in bad) Sb.AppendLine("FAIL " + e.Name + " " + x);
            }
            Sb.AppendLine(nEntities + " entities checked, " + nBad + " with a failure.");
            return Sb.ToString();
        }

        //--- shared ---

        public static void RequireSqlServer(GlobalVars gv) { AiToolContext.RequireSqlServer(gv); }

        /// <summary>
        /// Runs one tool by name with its JSON arguments and returns the JSON
        /// result. Errors are returned to the model as {"error": "..."} rather
        /// than thrown, so the conversation can continue. Re-checks the signed in
        /// user's login first: a sequence that opened with one user does not carry
        /// into the next user's session.
        /// </summary>
        public static string Run(string sName, string sArgsJson, AiToolContext ctx)
        {
            // Runs before the try, so its failure is thrown to the caller rather than returned as
            // an error result.
            RequireSqlServer(ctx.gv);
            // ResolvedNotes is cleared before each tool so notes left by an earlier call are not
            // attached to this result.
            ResolvedNotes = null;
            string Result;
            try
            {
                // A changed login ends the chat at every call, including calls that only read
                // data.
                if (!ctx.IsSameLogin()) throw new AiToolError("The signed-in user changed. This data chat is closed; start a new one.");
                // Empty or whitespace arguments, or JSON that deserializes to null, become an
                // empty dictionary, so tools with no required arguments still run.
                Dictionary<string, object> A = String.IsNullOrWhiteSpace(sArgsJson) ? new Dictionary<string, object>() : AiJson.DeserializeObject(sArgsJson);
                if (A == null) A = new Dictionary<string, object>();
                NormalizeArgs(A);
                // Tool names match ignoring case; ask_user and unknown names throw AiToolError and
                // come back as error results.
                string sToolName = (sName ?? "").ToLowerInvariant();
                object OutObj = sToolName == "get_schema" ? GetSchemaOrContext(ctx, A)
                    : sToolName == "ask_user" ? throw new AiToolError("ask_user is handled by the chat loop, not run as a data tool.")
                    : sToolName == "find_entities" ? (Str(A, "type").Length > 0 || Str(A, "id").Length > 0 ? FindEntitiesRecord(ctx, A) : FindEntities(ctx, A))
                    : sToolName == "query" ? Query(ctx, A)
                    : sToolName == "remember_definition" ? RememberDefinition(ctx, A)
                    : sToolName == "export_file" ? ExportFile(ctx, A)
                    : sToolName == "propose_changes" ? ProposeChanges(ctx, A)
                    : sToolName == "get_selection" ? GetSelection(ctx, A)
                    : throw new AiToolError("Unknown tool '" + sName + "'. Valid tools: get_schema, find_entities, query, remember_definition, export_file, propose_changes, get_selection, ask_user");
                Dictionary<string, object> Wrapped = OutObj as Dictionary<string, object>;
                // Resolved notes are added only when the tool returned a dictionary; other result
                // shapes are serialized unchanged.
                if (Wrapped != null && ResolvedNotes != null && ResolvedNotes.Count > 0) Wrapped["resolved"] = ResolvedNotes.ToList();
                Result = AiJson.Serialize(OutObj);
                // The context's budget takes precedence over the class-wide default; zero or less
                // in both leaves the result untrimmed.
                int nBudget = ctx.ResultCharBudget > 0 ? ctx.ResultCharBudget : ResultCharBudget;
                if (nBudget > 0 && Result.Length > nBudget) Result = FitRows(OutObj, nBudget);
                // FitRows keeps at least one row, so a result can still exceed the hard
                // MaxResultChars cap and is then replaced by an error.
                if (Result.Length > MaxResultChars) throw new AiToolError("The result is too large. Narrow the question with filters or a smaller limit.");
            }
            catch (AiToolError X) { Result = Err(X.Message); }
            catch (NotSupportedException) { throw; } //cancel
            catch (ArgumentException) { Result = Err("Invalid arguments: the arguments must be a JSON object with the documented argument names."); }
            catch (OleDbException E)
            {
                // A timeout is recognised only by the word "timeout" in the provider's message;
                // every other database error gets the generic text.
                Result = E.Message.IndexOf("timeout", StringComparison.OrdinalIgnoreCase) >= 0
                    ? Err("The query took too long. Narrow the date range or add filters and try again.")
                    : Err("The database could not run that query.");
            }
            catch (Exception) { Result = Err("The tool failed unexpectedly. Try different arguments or ask the user."); }
            return Result;
        }

        //--- fit the result to the budget ---

        static string FitRows(object Result, int nBudget)
        {//drop rows from the end until the result fits, measured after each drop
            // Only a list under "rows" (preferred) or "matches" is trimmed; any other result is
            // serialized unchanged, even when it is over budget.
            Dictionary<string, object> D = Result as Dictionary<string, object>;
            string sKey = D == null ? null : D.ContainsKey("rows") ? "rows" : (D.ContainsKey("matches") ? "matches" : null); //row lists only; a column list (get_schema) is never dropped by a length cut
            List<Dictionary<string, object>> Rows = sKey == null ? null : D[sKey] as List<Dictionary<string, object>>;
            if (Rows == null) return AiJson.Serialize(Result);
            List<Dictionary<string, object>> Keep = new List<Dictionary<string, object>>(Rows);
            // When total_matching is present, the note gives the full total so the model can
            // report the list as partial.
            string sNote = D.ContainsKey("total_matching")
                ? "Only the first N of " + Convert.ToString(D["total_matching"], CultureInfo.InvariantCulture) + " matching rows fit in the space available. Tell the user the list is partial and give the total; narrow the question with filters (a date range, say) to see the rest, or use query with a metric for totals."
                : "Only the first N rows fit in the space available; narrow the question (filters, fewer fields, a smaller limit) to see the rest.";
            D[sKey] = Keep;
            D["truncated"] = true;
            // Every capital N in the note is replaced by the kept count; the first serialization
            // still has all rows.
            D["note"] = sNote.Replace("N", Keep.Count.ToString());
            string S = AiJson.Serialize(D);
            // Rows are dropped from the end one at a time and the whole result is measured again
            // after each drop: 50 rows at about 200 characters against a 4000 budget end near 19
            // rows.
            while (S.Length > nBudget && Keep.Count > 1)
            {
                Keep.RemoveAt(Keep.Count - 1);
                D["note"] = sNote.Replace("N", Keep.Count.ToString());
                S = AiJson.Serialize(D);
            }
            return S;
        }

        /// <summary>
        /// Every error result has the shape {"error": message}, which SelfCheck detects by that
        /// prefix.
        /// </summary>
        static string Err(string sMessage) => AiJson.Serialize(new Dictionary<string, object>() { { "error", sMessage } });
    }

}
