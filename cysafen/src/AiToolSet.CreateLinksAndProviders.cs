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
        /// Read the {task:position or id, type, lag} links a task list carries and file
        /// them on the create. A link joins one new task to another new task or to an
        /// existing task, so the id form is read only when it names a task visible to
        /// the request, and links stay inside one project.
        static void ReadCreateLinks(AiToolContext ctx, AiCreateUnit U,
            List<object> Raw, string sAt, string sExample)
        {
            for (int t = 0; t < Raw.Count; t++)
            {
                Dictionary<string, object> o = (Dictionary<string, object>)Raw[t];
                string sWhere = sAt + "tasks[" + t + "]: ";
                foreach (string key in new string[] { "predecessors", "successors" })
                {
                    if (!IsMeaningful(o, key)) continue;
                    bool bPred = key == "predecessors";
                    var Links = List(o, key);
                    if (Links.Count > 10)
                        throw new AiToolError(sWhere + key + " takes at most 10 links.");
                    foreach (object oLink in Links)
                    {
                        // A bare value, not an object, is itself the reference and takes FS with
                        // lag 0.
                        object oRef = oLink;
                        string sLink = "FS";
                        double nLag = 0;
                        if (oLink is Dictionary<string, object> lk)
                        {
                            foreach (string sField in lk.Keys)
                                if (sField != "task" && sField != "id" && sField != "type"
                                    && sField != "link_type" && sField != "lag")
                                    throw new AiToolError(sWhere + key + ": unknown field '"
                                        + ClipText(sField, 30)
                                        + "'. A link is {\"task\":position, name or id, \"type\":\"FS\", "
                                        + "\"lag\":days}.");
                            // When both are given, "task" wins and "id" is ignored. The same goes
                            // for "type" over "link_type" below.
                            string sKey = IsMeaningful(lk, "task") ? "task" : "id";
                            if (!IsMeaningful(lk, sKey))
                                throw new AiToolError(sWhere + key + ": each link needs a task "
                                    + "(the position or name of another task in the list, or the id "
                                    + "of an existing task)." + sExample);
                            oRef = lk[sKey];
                            string sTypeKey = IsMeaningful(lk, "type") ? "type" : "link_type";
                            if (IsMeaningful(lk, sTypeKey))
                            {
                                // A type that is not a string becomes empty and fails the check.
                                sLink = (lk[sTypeKey] as string ?? "").Trim().ToUpperInvariant();
                                if (sLink != "FS" && sLink != "SS" && sLink != "FF" && sLink != "SF")
                                    throw new AiToolError(sWhere + key + ": type must be FS, SS, FF or SF.");
                            }
                            if (IsMeaningful(lk, "lag"))
                            {
                                var n = Number(lk["lag"]);
                                // The lag is limited to 3650 days either way.
                                if (n == null || Math.Abs(n.Value) > 3650)
                                    throw new AiToolError(sWhere + key + ": lag is a number of days "
                                        + "between -3650 and 3650.");
                                nLag = n.Value;
                            }
                        }
                        string sExisting;
                        int nEnd = ResolveCreateLinkRef(oRef, U, t,
                            sWhere + key + ": ", out sExisting);
                        var L = new AiCreateLink { Type = sLink, Lag = nLag };
                        // For predecessors the named task comes first and task t follows. For
                        // successors it is the other way round.
                        if (bPred) { L.PredIndex = nEnd; L.PredId = sExisting; L.SuccIndex = t; }
                        else { L.SuccIndex = nEnd; L.SuccId = sExisting; L.PredIndex = t; }
                        U.Links.Add(L);
                    }
                }
            }
            // This total cap is checked only after every list is read. The limit of 10 applies per
            // key per task.
            if (U.Links.Count > 50) throw new AiToolError(sAt + "at most " + 50 + " links "
                + "in one create.");

            // Distinct pairs, and no pair in both directions (that would be a circle).
            var Pairs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (AiCreateLink lk in U.Links)
            {
                // Positions get a "#" prefix so a position key can never equal an existing id. For
                // example, position 2 linked to an existing task gives "#2>" plus that id.
                string A = lk.PredIndex >= 0 ? "#" + lk.PredIndex : lk.PredId;
                string B = lk.SuccIndex >= 0 ? "#" + lk.SuccIndex : lk.SuccId;
                // A link written from both ends, such as task 0 listing 1 as a successor and task
                // 1 listing 0 as a predecessor, gives the same "#0>#1" key and fails here as a
                // duplicate.
                if (!Pairs.Add(A + ">" + B))
                    throw new AiToolError(sAt + "the same two tasks are linked twice. "
                        + "Give each link once.");
                // The reverse key is checked after this pair is added, so a two-way pair is caught
                // when its second link comes up.
                if (Pairs.Contains(B + ">" + A))
                    throw new AiToolError(sAt + "two tasks are linked in both directions, "
                        + "which would be a circular link.");
            }

            // Every existing task somebody named: read it, stay inside the new task's
            // project, and take its Modified stamp.
            List<string> Existing = U.Links.SelectMany(l => new[] { l.PredId, l.SuccId })
                .Where(x => x.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            // When every link joins new tasks to each other, no project, visibility or completion
            // check applies.
            if (Existing.Count == 0) return;
            if (U.NewProject)
                throw new AiToolError(sAt + "a new project has no existing tasks to link to.");
            if (Existing.Count > 25)
                throw new AiToolError(sAt + "links to at most " + 25
                    + " existing tasks.");
            // A link must never join the caller to a task they could not read anywhere else.
            if (!VisibleProjectTaskIds(ctx, Existing).SetEquals(Existing))
                throw new AiToolError(sAt + "a task you linked to was not found. Use ids from "
                    + "the plan view or find_entities.");
            // There is one "?" per distinct id, at most 25, and the ids go in as parameters.
            DataTable Rows = Exec(ctx,
                "SELECT CAST(GUID AS nvarchar(36)) AS g, Name AS n, CAST(ProjectID AS nvarchar(36)) AS p, "
                + "Modified AS m, CASE WHEN Completed > 0 THEN 1 ELSE 0 END AS c, "
                + "CASE WHEN Summary > 0 THEN 1 ELSE 0 END AS s FROM ProjectTasks "
                + "WHERE GUID IN (" + string.Join(",", Existing.Select(x => "?")) + ")",
                Existing.Cast<object>().ToList());
            // The ids are distinct, so each one must come back as exactly one row.
            if (Rows.Rows.Count != Existing.Count)
                throw new AiToolError(sAt + "a task you linked to was not found. "
                    + "Use ids from the plan view or find_entities.");
            foreach (DataRow dr in Rows.Rows)
            {
                string sId = Convert.ToString(dr["g"]);
                string sNm = Convert.ToString(dr["n"]);
                if (!string.Equals(Convert.ToString(dr["p"]), U.ProjectId,
                        StringComparison.OrdinalIgnoreCase))
                    throw new AiToolError(sAt + "\"" + sNm + "\" is in another project; "
                        + "links stay within one project.");
                if (Convert.ToInt32(dr["s"]) == 1)
                    throw new AiToolError(sAt + "\"" + sNm + "\" is a summary task and cannot be "
                        + "linked to.");
                if (Convert.ToInt32(dr["c"]) == 1)
                    throw new AiToolError(sAt + "\"" + sNm + "\" is completed; linking to finished "
                        + "work would change its history. Link to an open task.");
                U.LinkedNames[sId] = sNm;
                // A null Modified is stored as DateTime.MinValue.
                U.Modified[sId] = dr["m"] == DBNull.Value ? DateTime.MinValue
                    : Convert.ToDateTime(dr["m"]);
                // The resolved GUID is the link target from here on.
                foreach (AiCreateLink lk in U.Links)
                {
                    if (string.Equals(lk.PredId, sId, StringComparison.OrdinalIgnoreCase))
                        lk.PredId = sId;
                    if (string.Equals(lk.SuccId, sId, StringComparison.OrdinalIgnoreCase))
                        lk.SuccId = sId;
                }
            }
        }

        /// <summary>
        /// A link target. A GUID string is taken as the id of an existing task. A number
        /// is a position in the same list (origin 0); any other string is a name, matched
        /// case-insensitively, and must match exactly one other task. Returns the position
        /// in the list, or -1 with the id set when the target is an existing task.
        /// </summary>
        static int ResolveCreateLinkRef(object oRef, AiCreateUnit U, int nSelf,
            string sAt, out string sExistingId)
        {
            sExistingId = "";
            // The GUID test runs before the number and name tests, so an id string is never read
            // as a task name.
            if (oRef is string s && GuidRx.IsMatch(s.Trim()))
            {
                sExistingId = s.Trim();
                return -1;
            }
            double? n = Number(oRef);
            if (n == null)
            {
                string sName = (oRef as string ?? "").Trim();
                List<int> Hits = new List<int>();
                // The task itself is skipped, so naming itself gives "no other task". Two other
                // tasks with that name give the ambiguity error.
                for (int i = 0; i < U.Tasks.Count; i++)
                    if (i != nSelf && string.Equals(U.Tasks[i].Name, sName,
                            StringComparison.OrdinalIgnoreCase)) Hits.Add(i);
                if (Hits.Count == 1) return Hits[0];
                if (Hits.Count == 0)
                    throw new AiToolError(sAt + "no other task in this list is named '"
                        + ClipText(sName, MaxTermChars) + "'. Use a position, a name from the list, "
                        + "or the id of an existing task.");
                throw new AiToolError(sAt + "more than one task is named '" + ClipText(sName, MaxTermChars)
                    + "'. Use its position in the list.");
            }
            // With 3 tasks, only 0, 1 and 2 pass. 2.5, -1 and 3 are refused.
            if (n.Value != Math.Floor(n.Value) || n.Value < 0 || n.Value >= U.Tasks.Count)
                throw new AiToolError(sAt + "a link's task must be the position "
                    + "(from 0) of a task in this list.");
            if ((int)n.Value == nSelf)
                throw new AiToolError(sAt + "a task cannot be linked to itself.");
            return (int)n.Value;
        }

        public static void RegisterProvider(IAiDataProvider P)
        {
            // A null provider, or one already registered (by Equals), is ignored.
            lock (Providers) if (P != null && !Providers.Contains(P)) Providers.Add(P);
        }

        /// <summary>
        /// The name=user reassignments asked of the registered providers: the first provider
        /// that answers decides. Null when no provider is registered, the caller is unknown,
        /// there is no request, or no provider answers, so the caller keeps its own lookup.
        /// </summary>
        internal static List<AiReassignCandidate> FindReassignmentsWithProviders(
            AiToolContext ctx, AiReassignRequest Request)
        {
            List<IAiDataProvider> Snapshot;
            // The registry is copied under the lock and the providers are called outside it. A
            // registration made during the loop does not affect this call.
            lock (Providers) Snapshot = Providers.ToList();
            if (Snapshot.Count == 0 || !ctx.bKnownUser || Request == null) return null;

            // A provider that fails or declines is skipped; the next one is asked.
            foreach (IAiDataProvider P in Snapshot)
            {
                List<AiReassignCandidate> Found;
                try { Found = P.FindReassignments(Request, ctx); }
                catch (Exception) { continue; }
                // An empty but non-null list is an answer and stops the search. Only null passes
                // to the next provider.
                if (Found != null) return Found;
            }
            return null;
        }

        /// <summary>Empty the registry. For the admin preview and tests.</summary>
        public static void ClearProviders()
        {
            lock (Providers) Providers.Clear();
        }

        // A provider entity together with the provider that answers for it.
        sealed class ProviderHit
        {
            public AiProviderEntity Entity;
            public IAiDataProvider Owner;
        }
        static List<ProviderHit> ProviderEntities(AiToolContext ctx)
        {
            List<IAiDataProvider> Snapshot;
            lock (Providers) Snapshot = Providers.ToList();
            List<ProviderHit> Hits = new List<ProviderHit>();
            // An unknown caller sees no provider entities.
            if (Snapshot.Count == 0 || !ctx.bKnownUser) return Hits;
            // A name a built-in entity or an earlier provider already carries is not
            // taken over by a provider.
            HashSet<string> Built = new HashSet<string>(
                AiToolRegistry.VisibleTo(ctx).Select(e => e.Name), StringComparer.OrdinalIgnoreCase);
            foreach (IAiDataProvider P in Snapshot)
            {
                List<AiProviderEntity> Es;
                try { Es = P.Entities(ctx); }
                catch (Exception ex) when (!(ex is NotSupportedException))
                {
                    // A source the caller may not reach is not a failure: its view
                    // stays out of the request and the model still answers from the
                    // visible entities.
                    continue;
                }
                foreach (AiProviderEntity E in Es ?? new List<AiProviderEntity>())
                    if (E != null && !string.IsNullOrEmpty(E.Name) && Built.Add(E.Name))
                        Hits.Add(new ProviderHit { Entity = E, Owner = P });
            }
            return Hits;
        }

        /// <summary>The provider virtual view names, for callers outside this file.</summary>
        public static List<string> ProviderEntityNames(AiToolContext ctx)
        {
            return ProviderEntities(ctx).Select(h => h.Entity.Name).ToList();
        }

        // A model's spelling of a view drifts. An exact name wins; otherwise a name whose
        // stem matches the stem of exactly one provider entity is read as that entity,
        // and none or several give no match.
        static ProviderHit FindProviderEntity(AiToolContext ctx, string sName)
        {
            if (string.IsNullOrWhiteSpace(sName)) return null;
            List<ProviderHit> Hits = ProviderEntities(ctx);
            ProviderHit exact = Hits.FirstOrDefault(
                h => string.Equals(h.Entity.Name, sName, StringComparison.OrdinalIgnoreCase));
            if (exact != null) return exact;
            string sStem = Stem(sName);
            // A stem shorter than 3 characters matches nothing. Otherwise the drift match must hit
            // exactly one entity.
            List<ProviderHit> Close = sStem.Length >= 3
                ? Hits.Where(h => Stem(h.Entity.Name) == sStem).ToList()
                : new List<ProviderHit>();
            if (Close.Count != 1) return null;
            // The reinterpretation is recorded so the reply can show which entity was used.
            NoteResolved("entity '" + Clip(sName) + "' was read as " + Close[0].Entity.Name);
            return Close[0];
        }

        // Provider schema in the shared string form the constrained decode takes.
        static List<string> ProviderFieldStrings(AiProviderEntity E)
        {
            return E.Fields.Select(f =>
            {
                List<string> Caps = new List<string>();
                // For example, a filterable field with Aggregates "sum,avg" gives "hours: number
                // [filter,sum,avg] " followed by its description.
                if (f.Param) Caps.Add("param" + (f.Required ? ",required" : "")
                    + ",ops " + string.Join(" ", f.ParamOps));
                else
                {
                    if (f.Filterable) Caps.Add("filter");
                    if (f.Groupable) Caps.Add("group");
                    Caps.AddRange(f.Aggregates.Split(new char[] { ',' },
                        StringSplitOptions.RemoveEmptyEntries));
                }
                return f.Name + ": " + f.Type + (Caps.Count > 0 ? " [" + string.Join(",", Caps) + "]" : "")
                    + " " + f.Description;
            }).ToList();
        }

        static object ProviderSchema(ProviderHit H)
        {
            return new Dictionary<string, object>
            {
                { "entity", H.Entity.Name },
                { "description", H.Entity.Description },
                { "fields", ProviderFieldStrings(H.Entity) },
                { "note", "Provider data: read it with query. Fields marked param are "
                    + "inputs, given as filters; the rest are filtered, grouped and measured "
                    + "in memory over at most " + 400 + " rows." }
            };
        }

        /// <summary>Find a field of a provider entity model-spelling-tolerant.</summary>
        static string FieldKey(string s)
        {
            // Separators and case are folded away, so "Completed_Date", "completed date" and
            // "completed-date" all give "completeddate".
            return Regex.Replace(s ?? "", @"[\s_\-]", "").ToLowerInvariant();
        }

        static AiProviderField ProviderField(AiProviderEntity E, string sName)
        {
            // Spelling drifts by separators only; the canonical name is what reaches
            // the provider.
            // A provider's own name for a field is never contradicted by this folding
            // (COMPLETED must not pick up Completed_Date): its canonical name is what
            // reaches the provider.
            string sKey = FieldKey(sName);
            // When two fields fold to the same key, the first in E.Fields is taken.
            AiProviderField exact = E.Fields.FirstOrDefault(f => FieldKey(f.Name) == sKey);
            if (exact == null)
                throw new AiToolError("Unknown field '" + Clip(sName) + "' for entity " + E.Name
                    + ". Valid fields: " + string.Join(", ", E.Fields.Select(f => f.Name)));
            return exact;
        }

        /// <summary>A provider cell at the rows' JSON boundary: dates as ISO-style text the
        /// model can compare, numbers rounded, long text clipped, everything else as read.</summary>
        static object ProviderCell(AiProviderField F, object v)
        {
            if (v == null || v is DBNull) return null;
            if (v is DateTime dt)
                return dt.ToString(F != null && F.Type == "date" ? "yyyy-MM-dd" : "yyyy-MM-ddTHH:mm:ss",
                    CultureInfo.InvariantCulture);
            if (v is decimal dm) return Math.Round(dm, 4);
            if (v is double dd) return Math.Round(dd, 4);
            if (v is float ff) return Math.Round(ff, 4);
            // Text longer than MaxText is cut to MaxText characters and "..." is added.
            if (v is string ss) return ss.Length <= MaxText ? (object)ss : ss.Substring(0, MaxText) + "...";
            return v;
        }

        static bool TryNumber(object v, out decimal d)
        {
            d = 0;
            // A bool is never read as a number, so true does not compare equal to 1.
            if (v == null || v is bool) return false;
            if (v is decimal dm) { d = dm; return true; }
            // A double outside decimal's range, or NaN, throws OverflowException here instead of
            // returning false.
            if (v is double dd) { d = (decimal)dd; return true; }
            return decimal.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture),
                NumberStyles.Float, CultureInfo.InvariantCulture, out d);
        }

        /// <summary>Compare two values by the asked field's reported type: numbers as
        /// numbers however either arrived, dates as dates, the rest as text.</summary>
        static int CompareProviderValues(AiProviderField F, object a, object b)
        {
            // A number field with a side that does not parse falls through and ends in the text
            // comparison.
            if (F.Type == "number" && TryNumber(a, out decimal x) && TryNumber(b, out decimal y))
                return x.CompareTo(y);
            if (F.Type == "date" || F.Type == "datetime")
            {
                if (DateTime.TryParse(Convert.ToString(a, CultureInfo.InvariantCulture),
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime da)
                    && DateTime.TryParse(Convert.ToString(b, CultureInfo.InvariantCulture),
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime db))
                    return da.CompareTo(db);
            }
            // A field typed neither number nor text still compares as numbers when both sides
            // parse. "10" then sorts after "9", where text order would put it before.
            if (TryNumber(a, out x) && TryNumber(b, out y) && F.Type != "text")
                return x.CompareTo(y);
            return string.Compare(Convert.ToString(a, CultureInfo.InvariantCulture),
                Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
        }

        static bool MatchesProviderFilter(ProviderFilter Pf, object cell)
        {
            string op = Pf.Op;
            if (op == "is_null")
            {
                // is_null means "is null" unless the value is the bool false. An empty string
                // counts as null.
                bool bWanted = !(Pf.Value is bool wb) || wb;
                bool bIsNull = cell == null || cell is string s && s.Length == 0;
                return bWanted ? bIsNull : !bIsNull;
            }
            // "= null" and "!= null" act as null tests, with the same empty-string rule.
            if (Pf.Value == null && (op == "=" || op == "!="))
            {
                bool bIsNull = cell == null || cell is string s && s.Length == 0;
                return op == "=" ? bIsNull : !bIsNull;
            }
            // A null cell fails every other operator, including != with a non-null value.
            if (cell == null) return false;
            if (op == "in")
                return List(new Dictionary<string, object> { { "v", Pf.Value } }, "v")
                    .Any(x => CompareProviderValues(Pf.F, cell, x) == 0);
            if (op == "contains")
                return Convert.ToString(cell, CultureInfo.InvariantCulture)
                    .IndexOf(Convert.ToString(Pf.Value, CultureInfo.InvariantCulture),
                        StringComparison.OrdinalIgnoreCase) >= 0;
            // Bool cells match only = and !=. "1" and "true" (any case) are true, and anything
            // else is false.
            if (Pf.F.Type == "bool")
            {
                bool cb = cell is bool cbb ? cbb
                    : Convert.ToString(cell, CultureInfo.InvariantCulture) == "1"
                        || string.Equals(Convert.ToString(cell), "true", StringComparison.OrdinalIgnoreCase);
                bool vb = Pf.Value is bool vbb ? vbb
                    : string.Equals(Convert.ToString(Pf.Value), "true", StringComparison.OrdinalIgnoreCase)
                        || Convert.ToString(Pf.Value) == "1";
                if (op == "=") return cb == vb;
                if (op == "!=") return cb != vb;
                return false;
            }
            int c = CompareProviderValues(Pf.F, cell, Pf.Value);
            switch (op)
            {
                case "=": return c == 0;
                case "!=": return c != 0;
                case "<": return c < 0;
                case "<=": return c <= 0;
                case ">": return c > 0;
                case ">=": return c >= 0;
                default: return false;
            }
        }

        /// <summary>Query one provider entity: filters split into the entity's parameters
        /// and in-memory filters, a typed request for the provider, then filters, rows or
        /// measures in memory over the rows read. A read over the cap is never measured,
        /// filtered or ordered against a partial table: it is asked to narrow.</summary>
        static object QueryProvider(AiToolContext ctx, Dictionary<string, object> A,
            ProviderHit H, bool bMeasure, bool bCompare)
        {
            AiProviderEntity E = H.Entity;
            if (bCompare) throw new AiToolError("compare does not work on " + E.Name
                + ": its rows already carry their period. Query it with the period as a "
                + "parameter, once for each period.");
            foreach (string sAsk in new string[] { "trend", "numerator_filters" })
                if (IsGiven(A, sAsk)) throw new AiToolError(sAsk + " does not work on " + E.Name
                    + ". Remove " + sAsk + ".");
            // The provider has no named views: a fields value given as text is only
            // accepted as a star.
            if (A.ContainsKey("fields") && A["fields"] is string
                && ((string)A["fields"]).Trim() != "*")
                throw new AiToolError(E.Name + " has no views. Name fields in an array, "
                    + "or use \"*\".");
            AiProviderRequest Req = new AiProviderRequest { Entity = E };
            List<ProviderFilter> Mem = new List<ProviderFilter>();
            foreach (object oF in List(A, "filters"))
            {
                Dictionary<string, object> o = oF as Dictionary<string, object>;
                if (o == null) throw new AiToolError("Each filter is an object with field, op and value.");
                AiProviderField F = ProviderField(E, Str(o, "field"));
                string op = Str(o, "op").Trim().ToLowerInvariant();
                // A filter with no op means "=".
                if (op.Length == 0) op = "=";
                if (!new string[] { "=", "!=", "<", "<=", ">", ">=", "in", "contains", "is_null" }.Contains(op))
                    throw new AiToolError("Unknown operator '" + Clip(op)
                        + "'. Use = != < <= > >= in contains is_null.");
                object v = o.ContainsKey("value") ? o["value"] : null;
                if (F.Param)
                {
                    if (!F.ParamOps.Contains(op))
                        throw new AiToolError(F.Name + " is a parameter and takes only "
                            + string.Join(" ", F.ParamOps) + ".");
                    // The parameter carries the field's canonical name, not the model's spelling.
                    Req.Params.Add(new AiProviderParam { Field = F.Name, Op = op, Value = v });
                }
                else
                {
                    if (!F.Filterable)
                        throw new AiToolError("Field " + F.Name + " cannot be filtered on.");
                    // The 400-character limit applies to in-memory filter values only. Parameter
                    // values go to the provider as given.
                    if (Convert.ToString(v, CultureInfo.InvariantCulture).Length > 400)
                        throw new AiToolError("A filter value is limited to 400 characters.");
                    Mem.Add(new ProviderFilter { F = F, Op = op, Value = v });
                }
            }
            // A required parameter must be there or the source would answer with its
            // own refusal.
            List<AiProviderField> MissingParams = E.Fields.Where(f => f.Param && f.Required
                && Req.Param(f.Name) == null).ToList();
            if (MissingParams.Count > 0)
                throw new AiToolError(E.Name + " needs " + string.Join(", ", MissingParams.Select(f => f.Name))
                    + " as filter" + (MissingParams.Count > 1 ? "s" : "")
                    + " (get_schema marks each parameter).");
            AiProviderResult R;
            try { R = H.Owner.Query(Req, ctx); }
            catch (AiToolError) { throw; }
            catch (NotSupportedException) { throw; }
            catch (Exception) { throw new AiToolError("The data for " + E.Name
                + " could not be read. Try different arguments or ask the user."); }
            if (R == null || R.Table == null)
                throw new AiToolError("The data for " + E.Name + " could not be read.");

            // The reported columns read at the boundary into typed rows.
            int n = Math.Min(R.Table.Rows.Count, 400);
            // Rows held back are the provider's own Omitted count (a negative one counts as 0)
            // plus anything past the 400 read. For example, 450 rows with Omitted 0 give n 400,
            // nHeld 50 and nTotal 450, and 300 rows with Omitted 20 give nHeld 20, so both count
            // as capped.
            int nHeld = Math.Max(0, R.Omitted) + (R.Table.Rows.Count - n);
            List<AiProviderField> Cols = new List<AiProviderField>();
            foreach (DataColumn dc in R.Table.Columns)
            {
                // Columns the entity does not declare are dropped from the rows.
                AiProviderField F = E.Field(dc.ColumnName);
                if (F != null) Cols.Add(F);
            }
            List<Dictionary<string, object>> Read = new List<Dictionary<string, object>>();
            for (int i = 0; i < n; i++)
            {
                // Row keys ignore case, so a filter's field name finds its cell whatever its case.
                Dictionary<string, object> row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (AiProviderField F in Cols)
                    row[F.Name] = ProviderCell(F, R.Table.Rows[i][F.Name]);
                Read.Add(row);
            }
            long nTotal = (long)n + nHeld;
            bool bCapped = nHeld > 0;
            bool bOrder = Str(A, "order_by").Trim().Length > 0;
            // A capped read may still be listed, but a measure over it is refused, because a total
            // over the first 400 rows would pass for the whole.
            if (bCapped && bMeasure) throw new AiToolError(E.Name + " has " + nTotal
                + " rows for these parameters and only the first " + 400
                + " were read, so a total over them would be wrong. Narrow the window "
                + "or the group.");
            // Filters and ordering are refused on a capped read too, since they would only see the
            // rows that were read.
            if (bCapped && (Mem.Count > 0 || bOrder))
                throw new AiToolError(E.Name + " has " + nTotal
                    + " rows for these parameters and only the first " + 400
                    + " were read, so a filter or an order would apply to part of them. "
                    + "Narrow the window or the group.");
            List<Dictionary<string, object>> Matched = Read
                .Where(row => Mem.All(Pf => MatchesProviderFilter(Pf,
                    row.ContainsKey(Pf.F.Name) ? row[Pf.F.Name] : null))).ToList();

            Dictionary<string, object> O = new Dictionary<string, object> { { "entity", E.Name } };
            if (bMeasure) ProviderMeasure(A, E, Matched, O);
            else ProviderRows(A, E, Matched, bCapped, nTotal, bOrder, O);
            // The source's own account of what came back, and any scalar it reported,
            // reach the reply as model-visible facts.
            string sNote = R.Note ?? "";
            if (sNote.Length > 0)
                O["note"] = O.ContainsKey("note") ? Convert.ToString(O["note"]) + " " + sNote : sNote;
            // Only scalar facts are passed on, and never over a key the reply already has. Decimal
            // facts are rounded to 4 places.
            foreach (KeyValuePair<string, object> kv in R.Facts ?? new Dictionary<string, object>())
                if (!O.ContainsKey(kv.Key) && (kv.Value == null || kv.Value is string
                    || kv.Value is bool || kv.Value.GetType().IsPrimitive || kv.Value is decimal))
                    O[kv.Key] = kv.Value is decimal dv ? Math.Round(dv, 4) : kv.Value;
            return O;
        }
    }
}
