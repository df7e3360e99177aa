using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace cysafen
{
    // Argument reading, the catalogue look-ups (entity, field) and the WHERE builder every
    // data tool shares: values always go in as ? parameters, and the entity's row scope is
    // always ANDed on.
    public static partial class AiToolSet
    {
        // ------------------------------------------------------------------ arguments

        // A missing key and a JSON null both read as "".
        internal static string Str(Dictionary<string, object> A, string sKey)
        {
            object o;
            if (A == null || !A.TryGetValue(sKey, out o) || o == null) return "";
            return Convert.ToString(o, CultureInfo.InvariantCulture);
        }

        // Present, not null and not blank text.
        internal static bool IsGiven(Dictionary<string, object> A, string sKey)
        {
            object o;
            if (A == null || !A.TryGetValue(sKey, out o) || o == null) return false;
            return !(o is string) || ((string)o).Trim().Length > 0;
        }

        // An array argument as a list; a single value is read as a list of one.
        internal static List<object> List(Dictionary<string, object> A, string sKey)
        {
            object o;
            if (A == null || !A.TryGetValue(sKey, out o) || o == null) return new List<object>();
            if (o is string || o is Dictionary<string, object>) return ((o as string) ?? "x").Trim().Length == 0 ? new List<object>() : new List<object> { o };
            if (o is IEnumerable) return ((IEnumerable)o).Cast<object>().ToList();
            return new List<object> { o };
        }

        // An integer argument, nDefault when absent or not a number, kept within 1..nMax.
        internal static int ClampInt(Dictionary<string, object> A, string sKey, int nDefault, int nMax)
        {
            double d;
            if (!IsGiven(A, sKey) || !double.TryParse(Str(A, sKey), NumberStyles.Float, CultureInfo.InvariantCulture, out d)
                || double.IsNaN(d) || double.IsInfinity(d))
                return Math.Min(nDefault, nMax);
            return (int)Math.Max(1, Math.Min(nMax, Math.Floor(d)));
        }

        // Lower case letters and digits only, so "sum: Hours" and "sum_hours" compare equal.
        internal static string Squash(string s)
        {
            return new string((s ?? "").Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
        }

        // A name squashed and without a plural ending: "Projects" and "project" share a stem.
        static string Stem(string s)
        {
            string q = Squash(s);
            if (q.EndsWith("ies", StringComparison.Ordinal)) return q.Substring(0, q.Length - 3) + "y";
            if (q.EndsWith("s", StringComparison.Ordinal)) return q.Substring(0, q.Length - 1);
            return q;
        }

        // A model's text echoed in a message, cut to 60 characters.
        static string Clip(string s) { s = s ?? ""; return s.Length > 60 ? s.Substring(0, 60) + "..." : s; }

        // Recorded once per call, and returned under "resolved" so the reply can say which
        // name was used.
        static void NoteResolved(string sNote)
        {
            if (ResolvedNotes == null) ResolvedNotes = new List<string>();
            if (!ResolvedNotes.Contains(sNote)) ResolvedNotes.Add(sNote);
        }

        // SQL Server LIKE: the wildcards and the bracket match themselves.
        static string EscapeLike(string s)
        {
            return (s ?? "").Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]");
        }

        static void CheckFilterValueLength(object v)
        {
            string s = v as string;
            if (s != null && s.Length > MaxFilterValueChars)
                throw new AiToolError("A filter value is " + s.Length + " characters; at most " + MaxFilterValueChars + ". Use a shorter search phrase.");
        }

        // ------------------------------------------------------------------ catalogue

        // A visible entity by name, in any case; a plural or singular form is read as the
        // entity it names, and that is noted.
        internal static AiEntity GetEntity(AiToolContext ctx, string sName)
        {
            string sN = (sName ?? "").Trim();
            if (sN.Length == 0) throw new AiToolError("entity is required. get_schema lists the entities.");
            List<AiEntity> Vis = AiToolRegistry.VisibleTo(ctx);
            AiEntity E = Vis.FirstOrDefault(e => string.Equals(e.Name, sN, StringComparison.OrdinalIgnoreCase));
            if (E != null) return E;
            List<AiEntity> Close = Vis.Where(e => Stem(e.Name) == Stem(sN)).ToList();
            if (Stem(sN).Length >= 3 && Close.Count == 1)
            {
                NoteResolved("entity '" + Clip(sN) + "' was read as " + Close[0].Name);
                return Close[0];
            }
            if (AiToolRegistry.All().Any(e => string.Equals(e.Name, sN, StringComparison.OrdinalIgnoreCase)))
                throw new AiToolError(sN + " is not available to this user. Say so; do not answer with other data.");
            throw new AiToolError("Unknown entity '" + Clip(sN) + "'. Valid entities: " + string.Join(", ", Vis.Select(e => e.Name)) + ".");
        }

        // A visible field of the entity by name, in any case; spaces and underscores are
        // ignored, and a field named by one of its alias words is noted.
        internal static AiField GetField(AiToolContext ctx, AiEntity E, string sName, string sUse = null)
        {
            string sN = (sName ?? "").Trim();
            if (sN.Length == 0) throw new AiToolError("A field name is missing. get_schema with entity " + E.Name + " lists the fields.");
            List<AiField> Vis = AiToolRegistry.VisibleFields(ctx, E);
            AiField F = Vis.FirstOrDefault(f => string.Equals(f.Name, sN, StringComparison.OrdinalIgnoreCase))
                ?? Vis.FirstOrDefault(f => Squash(f.Name) == Squash(sN));
            if (F != null)
            {
                if (!string.Equals(F.Name, sN, StringComparison.OrdinalIgnoreCase)) NoteResolved("field '" + Clip(sN) + "' was read as " + F.Name);
                return F;
            }
            if (E.Field(sN) != null)
                throw new AiToolError("Field " + E.Name + "." + E.Field(sN).Name + " is not available to this user. Say so; do not answer with other data.");
            List<AiField> ByAlias = Vis.Where(f => (f.Aliases ?? "").Split(',').Any(a => a.Trim().Length > 0 && Squash(a) == Squash(sN))).ToList();
            if (ByAlias.Count == 1)
            {
                NoteResolved("field '" + Clip(sN) + "' was read as " + ByAlias[0].Name);
                return ByAlias[0];
            }
            throw new AiToolError("Unknown field '" + Clip(sN) + "' for " + E.Name + ". Valid fields: " + string.Join(", ", Vis.Select(f => f.Name)) + ".");
        }

        // A filter value in the field's own type: numbers as double, flags as 1 or 0, ids
        // checked for their shape, dates from the user's wall clock to the server's, a user
        // alias back to the name it stands for.
        internal static object ConvertValue(AiToolContext ctx, AiField F, object v)
        {
            if (v == null) throw new AiToolError("Field " + F.Name + " needs a value.");
            string s = (v is DateTime) ? ((DateTime)v).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture).Trim();
            CheckFilterValueLength(s);
            switch (F.Type)
            {
                case "number":
                    double d;
                    if (v is bool || !double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                        throw new AiToolError("Field " + F.Name + " needs a number, not '" + Clip(s) + "'.");
                    return d;
                case "bool":
                    if (v is bool) return (bool)v ? 1 : 0;
                    if (s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(s, "yes", StringComparison.OrdinalIgnoreCase)) return 1;
                    if (s == "0" || string.Equals(s, "false", StringComparison.OrdinalIgnoreCase) || string.Equals(s, "no", StringComparison.OrdinalIgnoreCase)) return 0;
                    throw new AiToolError("Field " + F.Name + " needs true or false.");
                case "date":
                case "datetime":
                    DateTime dt;
                    if (!TryUserWallClock(ctx, s, out dt) || dt.Year < 1900 || dt.Year > 2200)
                        throw new AiToolError("Field " + F.Name + " needs a date like 2026-03-31 or a date and time like 2026-03-31T14:00:00.");
                    return F.Type == "date" ? dt.Date : ctx.ToServerLocal(dt);
                case "guid":
                    if (!GuidRx.IsMatch(s))
                        throw new AiToolError("Field " + F.Name + " takes an id, not '" + Clip(s) + "'. Call find_entities with the name and use the id it returns.");
                    return s;
                default:
                    return F.Person ? ctx.RealNameFor(s) : s;
            }
        }

        // "WHERE ..." from the ANDed filters and the entity's row scope, "" when neither
        // gives a condition. The filter values are added to P first, then the scope's, in
        // the order their ? appear.
        internal static string BuildWhere(AiToolContext ctx, AiEntity E, List<object> Filters, List<object> P)
        {
            List<string> Conds = BuildConditions(ctx, E, Filters, P);
            string sScope = E.RowScope != null ? E.RowScope(ctx.gv, ctx, P) : "";
            if (!string.IsNullOrEmpty(sScope)) Conds.Add(sScope);
            return Conds.Count == 0 ? "" : "WHERE " + string.Join(" AND ", Conds);
        }

        // One condition per filter, its values added to P in order; no row scope.
        static List<string> BuildConditions(AiToolContext ctx, AiEntity E, List<object> Filters, List<object> P)
        {
            var Conds = new List<string>();
            for (int i = 0; i < (Filters ?? new List<object>()).Count; i++)
            {
                var f = Filters[i] as Dictionary<string, object>;
                if (f == null) throw new AiToolError("filters[" + i + "] must be an object {\"field\":...,\"op\":...,\"value\":...}.");
                AiField F = GetField(ctx, E, Str(f, "field"), "filter");
                if (!F.Filterable) throw new AiToolError("Field " + F.Name + " cannot be filtered on.");
                string sOp = Str(f, "op").Trim().ToLowerInvariant();
                if (sOp.Length == 0) sOp = "=";
                if (sOp == "<>") sOp = "!=";
                if (!Ops.Contains(sOp)) throw new AiToolError("filters[" + i + "]: op must be one of " + string.Join(", ", Ops) + ".");
                object v;
                f.TryGetValue("value", out v);
                if (sOp == "is_null")
                {
                    bool bNull = v == null || !(v is bool) || (bool)v;
                    if (v is string) bNull = !string.Equals((string)v, "false", StringComparison.OrdinalIgnoreCase);
                    Conds.Add(F.Expression + (bNull ? " IS NULL" : " IS NOT NULL"));
                    continue;
                }
                if (sOp == "in")
                {
                    List<object> Vals = List(f, "value");
                    if (Vals.Count == 0) throw new AiToolError("filters[" + i + "]: in needs a list of values.");
                    if (Vals.Count > 500) throw new AiToolError("filters[" + i + "]: in takes at most 500 values.");
                    Conds.Add(F.Expression + " IN (" + string.Join(",", Vals.Select(x => "?")) + ")");
                    foreach (object x in Vals) P.Add(ConvertValue(ctx, F, x));
                    continue;
                }
                if (v == null) throw new AiToolError("filters[" + i + "]: " + F.Name + " " + sOp + " needs a value; use op is_null for an empty field.");
                if (sOp == "contains")
                {
                    if (F.Type != "text") throw new AiToolError("filters[" + i + "]: contains works on text fields only, not on " + F.Name + ".");
                    Conds.Add(F.Expression + " LIKE ?");
                    P.Add("%" + EscapeLike((string)ConvertValue(ctx, F, v)) + "%");
                    continue;
                }
                object cv = ConvertValue(ctx, F, v);
                // A whole day given for a date and time field means that day.
                if (F.Type == "datetime" && (sOp == "=" || sOp == "!=") && DateOnlyRx.IsMatch(Convert.ToString(v, CultureInfo.InvariantCulture).Trim()))
                {
                    DateTime d0 = (DateTime)ConvertValue(ctx, F, Convert.ToString(v, CultureInfo.InvariantCulture).Trim() + "T00:00:00");
                    DateTime d1 = ctx.ToServerLocal(ctx.ToUserZone(d0).AddDays(1));
                    Conds.Add((sOp == "!=" ? "NOT " : "") + "(" + F.Expression + " >= ? AND " + F.Expression + " < ?)");
                    P.Add(d0); P.Add(d1);
                    continue;
                }
                Conds.Add(F.Expression + " " + (sOp == "!=" ? "<>" : sOp) + " ?");
                P.Add(cv);
            }
            return Conds;
        }

        // The visible subset of given ids of one entity, queried in batches of 500.
        public static HashSet<string> VisibleEntityIds(AiToolContext ctx, string sEntity, List<string> Ids)
        {
            var Visible = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (Ids == null || Ids.Count == 0) return Visible;
            AiEntity E;
            try { E = GetEntity(ctx, sEntity); } catch (AiToolError) { return Visible; }
            string sKey = E.Field(E.KeyField).Expression;
            for (int nOffset = 0; nOffset < Ids.Count; nOffset += 500)
            {
                var Batch = Ids.Skip(nOffset).Take(500).Where(id => GuidRx.IsMatch(id ?? "")).ToList();
                if (Batch.Count == 0) continue;
                var Args = new List<object>();
                string sWhere = BuildWhere(ctx, E, new List<object>(), Args);
                sWhere = (sWhere.Length == 0 ? "WHERE " : sWhere + " AND ") + sKey + " IN (" + string.Join(",", Batch.Select(x => "?")) + ")";
                Args.AddRange(Batch.Cast<object>());
                foreach (DataRow R in Exec(ctx, "SELECT CAST(" + sKey + " AS nvarchar(36)) AS g FROM " + E.From + " " + sWhere, Args).Rows)
                    Visible.Add(Convert.ToString(R["g"]));
            }
            return Visible;
        }

        // Creating, copying, editing or deleting projects and subprojects needs an
        // administrator login and the right to administer objects.
        internal static bool CanDeleteProjects(AiToolContext ctx)
        {
            return ctx.gv.UserLogin != null && ctx.gv.UserLogin.bAdmin && ctx.HasRight(UserSet.UR_ADMIN_OBJECTS);
        }

        // The same test read live, not from the rights cached when the chat opened.
        internal static bool CanDeleteProjectsNow(AiToolContext ctx)
        {
            return ctx.IsSameLogin() && ctx.gv.UserLogin.bAdmin
                && new UserSet(ctx.gv).LoggedInUserHasRight(ctx.gv.UserLogin, UserSet.UR_ADMIN_OBJECTS);
        }

        // The projects or subprojects an operation names by {"ids":[...]}: each must be
        // visible to the user, and one operation reads at most MaxRowsPerProposal.
        static List<EntRow> ReadEntityRows(AiToolContext ctx, string sEntity, Dictionary<string, object> Scope,
            int nIndex, string sDoing, string sDoes)
        {
            string sAt = "operations[" + nIndex + "]: ";
            bool bProj = sEntity == "Projects";
            if (Scope == null || !IsGiven(Scope, "ids") || Scope.Keys.Any(k => k != "ids"))
                throw new AiToolError(sAt + sDoing + " " + (bProj ? "projects" : "subprojects") + " takes scope {\"ids\":[...]}: ids from find_entities.");
            List<string> Ids = List(Scope, "ids").Select(x => Convert.ToString(x, CultureInfo.InvariantCulture).Trim())
                .Where(x => x.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (Ids.Count == 0)
                throw new AiToolError(sAt + "ids is empty. Use ids from find_entities.");
            if (Ids.Any(id => !GuidRx.IsMatch(id)))
                throw new AiToolError(sAt + "ids must be ids from find_entities, not names.");
            if (Ids.Count > MaxRowsPerProposal)
                throw new AiToolError(sAt + "one proposal " + sDoes + " at most " + MaxRowsPerProposal + " " + (bProj ? "projects" : "subprojects") + ".");
            HashSet<string> Visible = VisibleEntityIds(ctx, sEntity, Ids);
            if (Ids.Any(id => !Visible.Contains(id)))
                throw new AiToolError(sAt + (Ids.Count - Ids.Count(id => Visible.Contains(id))) + " of the ids name no " + (bProj ? "project" : "subproject") + " this user can see. Use ids from find_entities.");
            string sIn = string.Join(",", Ids.Select(x => "?"));
            string sSql = bProj
                ? "SELECT CAST(GUID AS nvarchar(36)) AS g, Name AS n, CAST(GUID AS nvarchar(36)) AS pid, Name AS pn, Modified AS m, ISNULL(AllowAiUpdates, 0) AS ai FROM Projects WHERE GUID IN (" + sIn + ") ORDER BY Name"
                : "SELECT CAST(Subsystems.GUID AS nvarchar(36)) AS g, Subsystems.Name AS n, ISNULL(CAST(Subsystems.ProjectUID AS nvarchar(36)), '') AS pid, Projects.Name AS pn, Subsystems.Modified AS m, ISNULL(Projects.AllowAiUpdates, 0) AS ai FROM Subsystems LEFT JOIN Projects ON Projects.GUID = Subsystems.ProjectUID WHERE Subsystems.GUID IN (" + sIn + ") ORDER BY Projects.Name, Subsystems.Name";
            var Rows = new List<EntRow>();
            foreach (DataRow r in Exec(ctx, sSql, Ids.Cast<object>().ToList()).Rows)
                Rows.Add(new EntRow
                {
                    Id = Convert.ToString(r["g"]), Name = Convert.ToString(r["n"]),
                    ProjectId = Convert.ToString(r["pid"]), ProjectName = Convert.ToString(r["pn"]),
                    Modified = r["m"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(r["m"]),
                    NeverAllowAi = Convert.ToInt32(r["ai"], CultureInfo.InvariantCulture) == 2
                });
            return Rows;
        }

        // ------------------------------------------------------------------ weeks

        // The first day of the week holding the date, by the user's week start (Monday when
        // the login has none).
        internal static DateTime WeekStartOf(AiToolContext ctx, DateTime d)
        {
            DayOfWeek First = (ctx != null && ctx.gv != null && ctx.gv.UserLogin != null) ? ctx.gv.UserLogin.WeekStart : DayOfWeek.Monday;
            return d.Date.AddDays(-(((int)d.DayOfWeek - (int)First + 7) % 7));
        }

        public static DateTime CurrentWeekStart(AiToolContext ctx, DateTime? AsOf)
        {
            return WeekStartOf(ctx, AsOf ?? DateTime.Now);
        }

        // ------------------------------------------------------------------ views

        // The one project a plan or diagnosis view reads: exactly one ProjectId = <id> filter.
        static string ViewProjectId(Dictionary<string, object> A, string sView, bool bOthersAllowed)
        {
            var Ids = new List<string>();
            foreach (object o in List(A, "filters"))
            {
                var f = o as Dictionary<string, object>;
                bool bProject = f != null && Squash(Str(f, "field")) == "projectid";
                if (bProject && Str(f, "op").Trim() == "=" || bProject && Str(f, "op").Trim().Length == 0) { Ids.Add(Str(f, "value").Trim()); continue; }
                if (bProject || !bOthersAllowed)
                    throw new AiToolError("The " + sView + " view needs exactly one filter ProjectId = <id>" + (bOthersAllowed ? "" : " and no other filter") + ".");
            }
            if (Ids.Count != 1)
                throw new AiToolError("The " + sView + " view needs exactly one filter ProjectId = <the project's id> (from find_entities or get_schema's selected record).");
            if (!GuidRx.IsMatch(Ids[0]))
                throw new AiToolError("ProjectId must be a project id, as find_entities or get_schema gives it, not a name.");
            return Ids[0];
        }

        // One project's plan: the project, then its tasks in start order.
        internal static object RunPlanView(AiToolContext ctx, Dictionary<string, object> A)
        {
            string sProjectId = ViewProjectId(A, "plan", true);
            AiEntity Tasks = GetEntity(ctx, "ProjectTasks");
            var Pin = new List<object> { new Dictionary<string, object> { { "field", "Id" }, { "op", "=" }, { "value", sProjectId } } };
            var Project = (Dictionary<string, object>)QueryRows(ctx, new Dictionary<string, object> {
                { "entity", "Projects" }, { "fields", new List<object> { "Id", "Name", "Status", "StartDate", "FinishDate" } },
                { "limit", 1 }, { "filters", Pin } });
            var PRows = (List<Dictionary<string, object>>)Project["rows"];
            if (PRows.Count == 0)
                throw new AiToolError("No project with that id is visible to this user. Use an id from find_entities.");
            var Fields = new List<object> { "Id", "Name", "SubprojectName", "PercentComplete", "StartDate", "FinishDate", "PlannedHours", "ActualHours", "RemainingHours" };
            var Vis = AiToolRegistry.VisibleFields(ctx, Tasks);
            foreach (string s in new[] { "Users", "Successors" })
                if (Vis.Any(f => f.Name == s)) Fields.Add(s);
            var Args = new Dictionary<string, object> {
                { "entity", "ProjectTasks" }, { "fields", Fields }, { "order_by", "StartDate" },
                { "limit", ClampInt(A, "limit", MaxRows, MaxRows) }, { "filters", List(A, "filters") } };
            if (A.ContainsKey("offset")) Args["offset"] = A["offset"];
            var Res = (Dictionary<string, object>)QueryRows(ctx, Args);
            var Out = new Dictionary<string, object> { { "view", "plan" }, { "project", PRows[0] }, { "tasks", Res["rows"] } };
            foreach (string k in new[] { "truncated", "total_matching", "next_offset", "note" })
                if (Res.ContainsKey(k)) Out[k] = Res[k];
            return Out;
        }

        // Where one project is held up: findings only.
        internal static object RunDiagnosisView(AiToolContext ctx, Dictionary<string, object> A)
        {
            string sProjectId = ViewProjectId(A, "diagnosis", false);
            GetEntity(ctx, "ProjectTasks");
            AiDiagnosisGraph G = AiDiagnosis.ReadGraph(ctx, sProjectId);
            return AiDiagnosis.Render(ctx, AiDiagnosis.Build(ctx, G, null));
        }
    }

    // A registry operation the model planned, handed to its provider to expand.
    public class AiOperation
    {
        public string Name = "";
        public Dictionary<string, object> Args = new Dictionary<string, object>();
        public Dictionary<string, object> Scope = new Dictionary<string, object>();
    }

    // Tasks to move off a person, for a provider to find who could take them.
    public class AiReassignRequest
    {
        public DateTime AsOf;
        public List<AiReassignTask> Tasks = new List<AiReassignTask>();
        public List<string> ExcludeUserIds = new List<string>();
        public List<string> Warnings = new List<string>();
    }
}
