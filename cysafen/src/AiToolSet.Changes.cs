/*
 * Turns a chat model's propose_changes call into a preview proposal, which ctx stores and nothing
 * writes until the user applies it. ProposeChangesTool builds the tool's description and JSON
 * schema. AddWritableToSchema adds the matching help to get_schema answers. ProposeChanges wraps
 * ProposeChangesInner, which checks intent, permission, the per-turn call count and the operation
 * count. It then either hands special operation kinds to their own handlers or expands each
 * set_property-style operation into rows, enforcing the row and project-size caps. A stored
 * proposal raises ctx.TurnProposeCalls, and ProposalResult shapes what the model reads back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace cysafen
{
    public static partial class AiToolSet
    {
        /// <summary>
        /// Builds the propose_changes function tool. bCompact gives shorter texts and a looser
        /// filter schema, and the op enum is always set_property followed by provider operations,
        /// move_project when allowed, and the offered destructive operations.
        /// </summary>
        static OpenAI.Chat.ChatTool ProposeChangesTool(AiToolContext ctx, bool bCompact)
        {
            // The compact filter schema leaves out the operator enum, the required field/op pair
            // and the ANDed description.
            string vFilters = bCompact
                ? "{\"type\":\"array\",\"items\":{\"type\":\"object\",\"properties\":{\"field\":{\"type\":\"string\"},\"op\":{\"type\":\"string\"},\"value\":{}}}}"
                : "{\"type\":\"array\",\"description\":\"ANDed, as in query\",\"items\":{\"type\":\"object\",\"properties\":{\"field\":{\"type\":\"string\"},\"op\":{\"type\":\"string\",\"enum\":[\"=\",\"!=\",\"<\",\"<=\",\">\",\">=\",\"in\",\"contains\",\"is_null\"]},\"value\":{}},\"required\":[\"field\",\"op\"]}}";
            string vDesc = bCompact
                ? "Propose changes to project tasks. Nothing is written until the user checks the preview and clicks Apply. One call for the whole request. Each operation: one scope (exactly one of project_id, subproject_id, ids, filters), a property and value for every task in it. Names and value forms: get_schema for ProjectTasks. Task ids: query with fields \"plan\". Unclear scope or amount: ask_user first."
                : "Propose changes to project tasks. Nothing is written: the user reviews a preview and clicks Apply. Call it only for a change the user asked for, once, with every change of the request in operations. Each operation is one scope, one property and one value, applied to every task in the scope; the app expands the scope to tasks. scope is exactly one of project_id, subproject_id, ids (task ids, from find_entities or query with fields \"plan\") or filters. Property names, value forms and each operation's args come from get_schema for ProjectTasks (its writable list). If the scope or the amount is unclear, use ask_user first. The result has counts and skipped reasons only: tell the user to check the preview and click Apply.";
            // move_project is described only when EntityEditRefusal(ctx) has no text, and the op
            // enum below uses the same test, so the description and the enum stay in step.
            if (EntityEditRefusal(ctx).Length == 0)
                vDesc += " move_project moves a project (get_schema for Projects).";
            // The full form names each destructive operation, while the compact form only points
            // to get_schema.
            if (ctx.OfferedDestructiveOps().Count > 0)
                vDesc += bCompact
                    ? " Other ops take args, not property/value (get_schema)."
                    : " The operations " + string.Join(", ", ctx.OfferedDestructiveOps()) + " do not take a property or value: their scope or args are listed by get_schema for ProjectTasks.";
            // maxItems 10 matches the operation cap in ProposeChangesInner. Only op is required
            // per item, so a missing scope, property or value passes the schema and is left to the
            // parsing code.
            string vSchema =
                "{\"type\":\"object\",\"properties\":{\"operations\":{\"type\":\"array\",\"maxItems\":" + 10.ToString() + ",\"items\":{\"type\":\"object\",\"properties\":{" +
                "\"op\":{\"type\":\"string\",\"enum\":[\"set_property\"" + string.Concat(ProviderOperationNames(ctx).Select(n => ",\"" + n + "\"")) + (EntityEditRefusal(ctx).Length == 0 ? ",\"move_project\"" : "") + string.Concat(ctx.OfferedDestructiveOps().Select(n => ",\"" + n + "\"")) + "]}," +
                "\"scope\":{\"type\":\"object\",\"properties\":{\"project_id\":{\"type\":\"string\"},\"subproject_id\":{\"type\":\"string\"},\"ids\":{\"type\":\"array\",\"items\":{\"type\":\"string\"}},\"filters\":" + vFilters + "}}," +
                "\"property\":{\"type\":\"string\"},\"mode\":{\"type\":\"string\",\"enum\":[\"set\",\"add\",\"remove\",\"adjust\"]},\"value\":{},\"args\":{\"type\":\"object\"}},\"required\":[\"op\"]}}},\"required\":[\"operations\"]}";
            return OpenAI.Chat.ChatTool.CreateFunctionTool("propose_changes", vDesc, BinaryData.FromString(vSchema));
        }

        /// <summary>
        /// Adds writable, operations and what_if keys to a get_schema answer, but only when
        /// ctx.CanPropose() and the write registry lists properties for the entity. Otherwise the
        /// schema is left untouched.
        /// </summary>
        static void AddWritableToSchema(AiToolContext ctx, AiEntity E, Dictionary<string, object> Schema)
        {
            if (!ctx.CanPropose()) return;
            var vWrite = AiWriteRegistry.For(E.Name);
            if (vWrite.Count == 0) return;
            // Each writable line reads like "Name: modes set/add; value <form>", taken from the
            // registry entry.
            Schema["writable"] = vWrite.Select(p => p.Name + ": modes " + string.Join("/", p.Modes) + "; value " + p.ValueForm).ToList();
            // ProjectTasks accept any scope. Other entities are limited to an ids scope and mode
            // set (Projects also allow add or remove for Assignment), form a proposal of their own
            // and need an administrator.
            var vOps = new List<string> { E.Name == "ProjectTasks"
                ? "set_property: scope + property + value (+ mode); no args"
                : "set_property: \"entity\":\"" + E.Name + "\", scope {\"ids\":[...]} only (ids from find_entities), property + value, mode set" + (E.Name == "Projects" ? " (Assignment also add or remove)" : "") + "; a proposal of its own; needs an administrator" };
            vOps.AddRange(ProviderOperations(ctx).Select(h => h.Op.Name.Trim() + ": " + h.Op.Description));
            vOps.Add(MoveProjectHelp());
            vOps.AddRange(DestructiveOperationHelp(ctx));
            Schema["operations"] = vOps;
            Schema["what_if"] = "To answer a what-if question, build the change with propose_changes and report its impact; nothing is applied until apply_proposal.";
        }

        /// <summary>
        /// Passes SQL and positional parameters straight to Exec for callers outside this class.
        /// </summary>
        internal static DataTable ExecSql(AiToolContext ctx, string sSql, List<object> P) { return Exec(ctx, sSql, P); }

        // The visible subset of given task ids, queried in batches of 500.
        public static HashSet<string> VisibleProjectTaskIds(AiToolContext ctx, List<string> Ids)
        {
            // The set ignores case, so ids sent in either case match the GUIDs the query returns.
            var vVisible = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (Ids.Count == 0) return vVisible;
            AiEntity vEntity;
            // If the ProjectTasks entity cannot be obtained for this context, no id counts as
            // visible.
            try { vEntity = GetEntity(ctx, "ProjectTasks"); } catch (AiToolError) { return vVisible; }
            for (int vOffset = 0; vOffset < Ids.Count; vOffset += 500)
            {
                // Ids that fail GuidRx are dropped before they reach SQL. For example, 1,200 ids
                // give batches at offsets 0, 500 and 1000 of 500, 500 and 200 ids, less any
                // invalid ones, and a batch left empty is skipped.
                var vBatch = Ids.Skip(vOffset).Take(500).Where(id => GuidRx.IsMatch(id)).ToList();
                if (vBatch.Count == 0) continue;
                var vArgs = new List<object>();
                // BuildWhere gets no filters, so any clause it returns comes from the entity and
                // context alone. The GUID list is ANDed onto it, or starts the WHERE when the
                // clause is empty.
                string vWhere = BuildWhere(ctx, vEntity, new List<object>(), vArgs);
                vWhere = (vWhere.Length == 0 ? "WHERE " : vWhere + " AND ") + "ProjectTasks.GUID IN (" + string.Join(",", vBatch.Select(x => "?")) + ")";
                vArgs.AddRange(vBatch.Cast<object>());
                // The GUID is cast to a 36-character string so the row values compare as text with
                // the ids in the set.
                var r = Exec(ctx, "SELECT CAST(ProjectTasks.GUID AS nvarchar(36)) AS g FROM " + vEntity.From + " " + vWhere, vArgs);
                foreach (DataRow vRow in r.Rows) vVisible.Add(Convert.ToString(vRow["g"]));
            }
            return vVisible;
        }

        /// <summary>
        /// Removes every IdInTextRx match from text meant for the user. A match that follows "is",
        /// "are", "was", "were" (with an optional colon) or a bare colon becomes " (not shown)" so
        /// the sentence still reads. Any other match becomes a space.
        /// </summary>
        public static string HideIds(string sText)
        {
            if (string.IsNullOrEmpty(sText)) return sText;
            // The lookbehind test runs on the original text up to the match, which the
            // Regex.Replace evaluator's Index refers to.
            string vHidden = IdInTextRx.Replace(sText, m =>
                Regex.IsMatch(sText.Substring(0, m.Index), @"\b(?:is|are|was|were)\s*:?\s*$|:\s*$", RegexOptions.IgnoreCase) ? " (not shown)" : " ");
            // An id that stood alone in brackets leaves "( )", which is removed here. Then runs of
            // spaces or tabs collapse to one, and a space before punctuation is dropped. For
            // example, "see (ID) ." ends as "see."
            vHidden = Regex.Replace(vHidden, @"\(\s*\)", "");
            vHidden = Regex.Replace(vHidden, @"[ \t]{2,}", " ");
            vHidden = Regex.Replace(vHidden, @"[ \t]+([.,;:!?])", "$1");
            return vHidden.Trim();
        }

        /// <summary>
        /// Draws 32 random bytes and writes them as 64 lowercase hex characters, which serve as the
        /// proposal's handle.
        /// </summary>
        static string NewProposalHandle()
        {
            var vBytes = new byte[32];
            using (var vRNG = new RNGCryptoServiceProvider()) vRNG.GetBytes(vBytes);
            return string.Concat(vBytes.Select(x => x.ToString("x2")));
        }

        // The arguments as stored: every operation whose property is Description has its value replaced by
        // the character count.
        public static string RedactedArguments(string sJson)
        {
            try
            {
                // Text that is not a JSON object, or that has no enumerable operations, is
                // returned as given, and so is any text whose parsing or rewriting throws.
                var vRoot = AiJson.DeserializeObject(sJson);
                if (vRoot == null || !vRoot.TryGetValue("operations", out var vOps) || !(vOps is IEnumerable)) return sJson;
                bool vChanged = false;
                // For example, a Description value "Fix the pump" becomes "(12 characters)". The
                // property name matches in any case, and only string values are replaced.
                foreach (var vOp in (IEnumerable)vOps)
                    if (vOp is Dictionary<string, object> vOpArgs
                        && vOpArgs.TryGetValue("property", out var vProperty)
                        && string.Equals(Convert.ToString(vProperty), "Description", StringComparison.OrdinalIgnoreCase)
                        && vOpArgs.TryGetValue("value", out var vValue) && vValue is string vText)
                    { vOpArgs["value"] = "(" + vText.Length.ToString() + " characters)"; vChanged = true; }
                // It re-serializes only when something was replaced, so otherwise the caller gets
                // the original text unchanged.
                return vChanged ? AiJson.Serialize(vRoot) : sJson;
            }
            catch (Exception) { return sJson; }
        }

        /// <summary>
        /// Treats null as an empty string and keeps at most the first n characters.
        /// </summary>
        static string ClipText(string s, int n) { s = s ?? ""; return s.Length <= n ? s : s.Substring(0, n); }

        // The proposing call also records a decision event on refusal: this says what the model asked for and
        // what came of it.
        static object ProposeChanges(AiToolContext ctx, Dictionary<string, object> A)
        {
            // The arguments are redacted and clipped to 4000 characters once, before the attempt,
            // so a refusal event and a stored proposal carry the same text.
            string vArgs = ClipText(RedactedArguments(AiJson.Serialize(A)), 4000);
            try { return ProposeChangesInner(ctx, A, vArgs); }
            catch (AiToolError error)
            {
                ctx.AddProposalEvent(new AiProposalEvent { Kind = "Refused", Detail = ClipText(error.Message, 200), Arguments = vArgs });
                // Rethrowing keeps the error message as the tool's answer to the model after the
                // event is recorded.
                throw;
            }
        }

        static object ProposeChangesInner(AiToolContext ctx, Dictionary<string, object> A, string sArgs)
        {
            var vStopwatch = System.Diagnostics.Stopwatch.StartNew();
            // Intent comes first, then permission, then the per-turn limit. TurnProposeCalls rises
            // only below, after a proposal is added, so refused calls in this path do not use up
            // the three.
            if (!ctx.ChangeRequested) throw new AiToolError(NoChangeIntentMessage);
            if (!ctx.WritesAllowed()) throw new AiToolError("Changes are not available to this user or with this AI model. Answer in words.");
            if (ctx.TurnProposeCalls >= 3) throw new AiToolError("Too many proposals in one turn. Put every change in one call, or tell the user what remains.");
            var vOps = List(A, "operations");
            if (vOps.Count == 0) throw new AiToolError("operations is empty. Give at least one operation: {\"op\":\"set_property\",\"scope\":{...},\"property\":\"...\",\"value\":...}.");
            // The cap counts operations, not calls: the per-turn call limit is 3, so without this a turn could
            // still phrase any number of changes.
            if (vOps.Count > 10) throw new AiToolError("A proposal carries at most " + 10.ToString() + " operations. Use a scoped operation (project_id, subproject_id or filters) instead of one per task, or propose in smaller parts.");
            // One operation of a special kind routes the whole list. The order is move_project,
            // then entity edits (after InferEntityEdits may mark some), then destructive
            // operations, then reorders, and only the rest goes on as plain property changes.
            if (vOps.Any(o => IsMoveProjectOp(o))) return ProposeMoveProjects(ctx, vOps, sArgs, vStopwatch);
            InferEntityEdits(ctx, vOps);
            if (vOps.Any(o => IsEntityEditOp(o))) return ProposeEntityEdit(ctx, vOps, sArgs, vStopwatch);
            if (vOps.Any(o => IsDestructiveOpName(o))) return ProposeDestructive(ctx, vOps, sArgs, vStopwatch);
            if (vOps.Any(o => IsReorderOp(o))) return ProposeReorder(ctx, vOps, sArgs, vStopwatch);
            var vWarnings = new List<string>();
            vOps = ExpandProviderOperations(ctx, vOps, vWarnings);
            var E = GetEntity(ctx, "ProjectTasks");
            var vCmds = new List<WriteOp>();
            // The index i goes into each WriteOp and later ties rows to their operation. An item
            // that is not a dictionary is passed on as null.
            for (int i = 0; i < vOps.Count; i++) vCmds.Add(ParseWriteOp(ctx, i, vOps[i] as Dictionary<string, object>));
            var P = new AiProposal { Handle = NewProposalHandle(), Arguments = sArgs, OperationCount = vCmds.Count };
            // Warnings are trimmed and clipped, blank ones are dropped, and at most
            // MaxProposalWarnings are kept.
            foreach (string vw in vWarnings) if (!string.IsNullOrWhiteSpace(vw) && P.Warnings.Count < MaxProposalWarnings) P.Warnings.Add(ClipText(vw.Trim(), MaxText));
            // Keys are property|task for field changes and property|task|target for links. For
            // example, two operations that both set Priority on task T fail at the second
            // "Priority|T".
            var vSeen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var vExpanded = new List<AiWriteRowData>();
            var vAssignmentFacts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (WriteOp vCmd in vCmds)
            {
                var vRows = ExpandWriteScope(ctx, E, vCmd);
                // Assignment facts are loaded per scope into one shared dictionary, which
                // BuildProposalRow reads for each row.
                if (vCmd.Prop.Name == "Assignment") LoadAssignmentFacts(ctx, vRows, vAssignmentFacts);
                foreach (var vRow in vRows)
                {
                    if (vCmd.Prop.IsLink)
                    {
                        foreach (var vTarget in vCmd.Links)
                        {
                            if (!vSeen.Add(vCmd.Prop.Name + "|" + vRow.Id + "|" + vTarget.Id)) throw new AiToolError("Two operations change the " + vCmd.Prop.Name + " link of the same pair of tasks. Put each link in one operation.");
                            P.Rows.Add(BuildLinkRow(vCmd, vRow, vTarget));
                        }
                        vExpanded.Add(vRow);
                        // A link row counts against the same limit of 200 rows as a field change.
                        if (P.Rows.Count > 200) break;
                        continue;
                    }
                    if (!vSeen.Add(vCmd.Prop.Name + "|" + vRow.Id)) throw new AiToolError("Two operations change " + vCmd.Prop.Name + " of the same task. Put each task's " + vCmd.Prop.Name + " in one operation.");
                    var R = BuildProposalRow(ctx, vCmd, vRow, vAssignmentFacts);
                    P.Rows.Add(R);
                    vExpanded.Add(vRow);
                }
            }
            // Resource names unknown to any operation are gathered once each, ignoring case, and
            // suggested with type Human.
            foreach (WriteOp vCmd in vCmds)
                foreach (string vUnknown in vCmd.UnknownNames)
                    if (!P.NewResources.Any(r => string.Equals(r.Name, vUnknown, StringComparison.OrdinalIgnoreCase)))
                        P.NewResources.Add(new AiSuggestedResource { Name = vUnknown, ResourceType = "Human" });
            // The count compared here is of proposal rows, so link rows count as well as field
            // changes.
            if (P.Rows.Count > 200) throw new AiToolError("The scope matches " + P.Rows.Count + " tasks; one proposal covers at most " + 200 + ". Narrow the scope (a subproject, a filter) or propose in smaller parts.");
            // An empty match is answered without storing a proposal or recording an event.
            if (P.Rows.Count == 0) return new Dictionary<string, object> { { "summary", "No matching rows. Nothing to propose." }, { "matched", 0 }, { "will_change", 0 }, { "skipped", new List<object>() }, { "warnings", new List<string>() } };
            RunDatasetRowChecks(ctx, P, vCmds);
            CheckProposalWithProviders(ctx, P, vCmds, P.Warnings);
            // Counts every task in each project that has a changing row, not just the matched
            // ones. For example, projects of 3,000 and 2,500 tasks sum to 5,500, and a total above
            // MaxSnapshotRows refuses the whole proposal.
            var vProjectIds = P.Rows.Where(r => r.WillChange).Select(r => r.ProjectId).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (vProjectIds.Count > 0)
            {
                var vSizes = Exec(ctx, "SELECT CAST(ProjectID AS nvarchar(36)) AS pid, COUNT(*) AS n FROM ProjectTasks WHERE ProjectID IN (" + string.Join(",", vProjectIds.Select(x => "?")) + ") GROUP BY ProjectID", vProjectIds.Cast<object>().ToList());
                long vTotal = 0;
                foreach (DataRow vRow in vSizes.Rows) vTotal += Convert.ToInt64(vRow["n"], CultureInfo.InvariantCulture);
                if (vTotal > AiToolSet.MaxSnapshotRows)
                {
                    var vBig = vSizes.Rows.Cast<DataRow>().OrderByDescending(r => Convert.ToInt64(r["n"], CultureInfo.InvariantCulture)).First();
                    // The project name is taken from the proposal's rows, matching the largest
                    // project's id.
                    string vBigName = P.Rows.First(r => string.Equals(r.ProjectId, Convert.ToString(vBig["pid"]), StringComparison.OrdinalIgnoreCase)).ProjectName;
                    string vScopeWhy = vProjectIds.Count == 1
                        ? "The project \"" + vBigName + "\" has " + vTotal + " tasks, more than the " + AiToolSet.MaxSnapshotRows + " the assistant can change safely. Tell the user to make this change in the grid."
                        : "These projects hold " + vTotal + " tasks together, more than the " + AiToolSet.MaxSnapshotRows + " the assistant can change safely. Propose for fewer projects at a time.";
                    throw new AiToolError(vScopeWhy);
                }
            }
            P.Description = string.Join("; ", vCmds.Select(o => SentenceFor(o)));
            // A property with an external effect, set to true and changing at least one row, makes
            // Apply ask for confirmation. Contains keeps the warning from being added twice when
            // several operations qualify.
            foreach (WriteOp Op in vCmds) if (Op.Prop.ExternalEffect && Op.BoolValue && P.Rows.Any(r => r.OperationIndex == Op.Index && r.WillChange))
            {
                P.NeedsConfirm = true;
                P.ConfirmText = "Marking tasks complete queues a completion e-mail to the people assigned to them (other than you). Undo cannot recall e-mails that are sent. Apply the change?";
                P.UndoWarning = "Marking tasks complete queues a completion e-mail to the people assigned to them (other than you). Undo cannot recall e-mails that are sent.";
                if (!P.Warnings.Contains(P.UndoWarning)) P.Warnings.Add(P.UndoWarning);
            }
            int vChanged = P.WillChange;
            // When no row would change, a Refused event is recorded and the proposal is neither
            // stored nor counted, and the result has no Apply line.
            if (vChanged == 0)
            {
                ctx.AddProposalEvent(new AiProposalEvent { Kind = "Refused", Operations = vCmds.Count, Matched = P.Matched, Skipped = P.Skipped, Detail = "nothing would change", Arguments = sArgs });
                string vNoChange = "Nothing would change, so there is nothing for the user to apply. "
                    + (P.Rows.Any(r => r.SkipReason == "task is completed") ? "Some of the matched tasks are completed and were skipped: call ask_user now, naming the completed tasks, and ask whether the user wants them changed too or means other tasks. " : "")
                    + "Say why, from the skipped reasons.";
                return ProposalResult(P, vNoChange, false);
            }
            // Any earlier stored proposal in this turn makes this one its replacement, and the
            // model is told the user sees only the new one.
            bool bSupersede = ctx.TurnProposeCalls > 0;
            ctx.AddProposal(P);
            ctx.TurnProposeCalls++;
            ctx.AddProposalEvent(new AiProposalEvent { Kind = "Proposed", Number = P.Number, Operations = vCmds.Count, Matched = P.Matched, Changed = vChanged, Skipped = P.Skipped, ElapsedMs = (int)vStopwatch.ElapsedMilliseconds, Arguments = sArgs });
            return ProposalResult(P, bSupersede ? "This replaces your earlier proposal in this turn; the user sees only this one. " : "", true);
        }

        // The model reads the counts and the reasons rows were skipped.
        static Dictionary<string, object> ProposalResult(AiProposal P, string sPrefix, bool bProposed)
        {
            var vSummary = sPrefix
                + (bProposed ? P.SummaryLine() + ". The user sees a preview with Apply and Cancel; nothing is changed until they click Apply." : "");
            var vResult = new Dictionary<string, object>
            {
                { "summary", vSummary },
                { "matched", P.Matched },
                { "will_change", P.WillChange },
                { "skipped", P.SkippedByReason().Select(k => new Dictionary<string, object> { { "reason", k.Key }, { "count", k.Value } }).ToList() },
                { "warnings", P.Warnings }
            };
            if (bProposed && P.NewResources.Count > 0)
            {
                int vCount = P.NewResources.Count;
                vResult["new_resources"] = vCount;
                // For example, two unknown resources on a non-destructive proposal add "2
                // resources are not in the system; they are not assigned and the other assignments
                // go ahead and the user is told."
                vResult["warnings"] = P.Warnings.Concat(new[] { vCount.ToString() + " resource" + (vCount == 1 ? " is" : "s are") + " not in the system; " + (P.Destructive ? "the tasks are created without " + (vCount == 1 ? "it" : "them") : (vCount == 1 ? "it is" : "they are") + " not assigned and the other assignments go ahead") + " and the user is told." }).ToList();
            }
            if (bProposed && P.Impact != null) vResult["impact"] = P.Impact;
            if (!bProposed) vResult["summary"] = sPrefix;   // the failure says everything itself: no Apply line
            return vResult;
        }

        /// <summary>
        /// Gives the one-line phrase for an operation, and the phrases are joined with "; " into
        /// the proposal description. The Description check comes first so a long text is never
        /// echoed. For links, a row that is the successor means the value is linked as its
        /// predecessor.
        /// </summary>
        static string SentenceFor(WriteOp Op)
        {
            if (Op.Mode == "set" && Op.Prop.Name == "Description") return "Set description";
            if (Op.Mode == "add") return Op.Prop.IsLink
                ? "Link " + Op.ValueText + " as " + (Op.Prop.RowIsSuccessor ? "predecessor" : "successor")
                : (Op.Prop.Name == "Assignment" ? "Assign " + Op.ValueText : "Add " + Op.ValueText + " to " + Op.Prop.Phrase);
            if (Op.Mode == "remove") return Op.Prop.IsLink
                ? "Unlink " + Op.ValueText + " as " + (Op.Prop.RowIsSuccessor ? "predecessor" : "successor")
                : (Op.Prop.Name == "Assignment" ? "Unassign " + Op.ValueText : "Remove " + Op.ValueText + " from " + Op.Prop.Phrase);
            // Date properties read "Shift <phrase> by <value>" and other properties read "Adjust".
            // Completed with true gives "Mark complete" and with false "Reopen".
            if (Op.Mode == "adjust") return (Op.Prop.IsDate ? "Shift " : "Adjust ") + Op.Prop.Phrase + " by " + Op.ValueText;
            if (Op.Mode == "set" && Op.Prop.Name == "Completed") return Op.BoolValue ? "Mark complete" : "Reopen";
            return "Set " + Op.Prop.Phrase + " to " + Op.ValueText;
        }
    }
}
