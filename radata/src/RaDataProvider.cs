/*
 * Answers the assistant's resource-load questions through three queryable entities, one operation,
 * proposal and schedule checks, and reassignment search. It turns request params into calls on
 * RaData and shapes the results as DataTables with notes and facts. Each public entry point first
 * checks Serves, then takes the per-turn state from StateOf, so every call in one turn shares one
 * RaScope and one RaTurnCache keyed by the turn's GlobalVars. Names the model gives become account
 * ids through Resolve, and names going out pass through Show or a longest-first replace so aliases
 * can stand in for real names. The what-if entity and CheckSchedule both build an AiScheduleDraft
 * and run ComputeWhatIf, which reads each person's weeks twice, once as stored and once with the
 * draft applied, and compares them week by week.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using cysafen;

namespace radata
{
    // Resource load for the assistant: load per person and period, open slots for a piece of work, a read-only what-if of one lever,
    // load levelling, assignment checks and reassignment candidates. A person, group, role or skill is expanded into the people it names.
    public class RaDataProvider : IAiDataProvider
    {
        /// <summary>
        /// Query compares the request's entity name to these three names case-insensitively, and
        /// ExpandOperation does the same with OperationLevel, so a request in other letter case
        /// still reaches the right method.
        /// </summary>
        public const string EntityLoad = "ResourceLoad";
        public const string EntitySlots = "OpenSlots";
        public const string EntityWhatIf = "ResourceLoadWhatIf";
        public const string OperationLevel = "level_load";

        // Per turn: the scope of what the question may name, and one load cache for it.
        static readonly ConditionalWeakTable<GlobalVars, TurnState> States = new ConditionalWeakTable<GlobalVars, TurnState>();
        /// <summary>
        /// Created lazily by StateOf for each turn's GlobalVars. Scope is filled on the first
        /// StateOf call and then reused, and Cache is handed to RaData through RaOptions by every
        /// query in the turn so they share one cache.
        /// </summary>
        class TurnState
        {
            public RaScope Scope;
            public RaTurnCache Cache = new RaTurnCache();
        }
        /// <summary>
        /// An account picked by Resolve: Id is its GUID column, Name its User column (a real name,
        /// passed through Show before it is output), and IsGroup is true for a workgroup row.
        /// </summary>
        class Person
        {
            public string Id;
            public string Name;
            public bool IsGroup;
        }
        /// <summary>
        /// ComputeWhatIf keeps the first 30 people in the order they were added and adds a draft
        /// warning that names the full count when there are more.
        /// </summary>
        const int MaxCheckedPeople = 30;      // the people a what-if works out at once
        public const int MaxReassignPool = 30; // candidates tried for one leaving person's tasks: each is one work lookup
        public const int MaxReassignDays = 92;

        /// <summary>
        /// All six conditions must hold. When they do not, Entities and Operations return empty
        /// lists, Query and ExpandOperation throw, CheckProposal returns an empty list, and
        /// CheckSchedule and FindReassignments return null. A context without these rights
        /// therefore sees no entity and no operation from this provider.
        /// </summary>
        static bool Serves(AiToolContext ctx)
        {
            return ctx != null && ctx.bKnownUser && ctx.TurnGv != null && ctx.IsSameLogin() && ctx.HasRight(UserSet.UR_AI_ACCESS) && ctx.HasRight(UserSet.UR_VIEW_PT);
        }

        /// <summary>
        /// GetValue creates the TurnState on the first call for this GlobalVars. Later calls in the
        /// turn get the same object, so the scope below is worked out only once per turn.
        /// </summary>
        static TurnState StateOf(AiToolContext ctx)
        {
            TurnState S = States.GetValue(ctx.TurnGv, delegate { return new TurnState(); });
            if (S.Scope == null)
            {
                RaScope scope = new RaScope();
                // A null AllowedUserIds stays null rather than becoming an empty list. Resolve
                // treats a non-null UserIds as a narrowed scope when deciding which workgroups may
                // be named.
                scope.UserIds = ctx.AllowedUserIds == null ? null : new List<string>(ctx.AllowedUserIds);
                // Everyone but a system administrator is limited to the projects available to them.
                if (!ctx.TurnGv.UserLogin.bSuperuser)
                {
                    System.Collections.ArrayList Projects = new System.Collections.ArrayList();
                    // GetProjectsAvailableToUser fills an untyped ArrayList. The next line turns
                    // each entry into a string so RaScope gets a list of string ids. A superuser
                    // skips this step, so ProjectIds stays unset.
                    new BaseDataSet(ctx.TurnGv).GetGlobalProjectSet(false).GetProjectsAvailableToUser(ctx.UserId, Projects);
                    scope.ProjectIds = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(System.Linq.Enumerable.Cast<object>(Projects), delegate(object o) { return Convert.ToString(o); }));
                }
                S.Scope = scope;
            }
            return S;
        }

        /// <summary>
        /// Each call makes a new RaData over the turn's GlobalVars. The shared per-turn cache does
        /// not come from here; callers pass it in through RaOptions.Cache.
        /// </summary>
        static RaData NewRa(AiToolContext ctx)
        {
            return new RaData(ctx.TurnGv);
        }

        /// <summary>
        /// Marks the field as an input parameter. When no operators are passed it accepts only "=".
        /// For example, Period gets {"="}, while PeriodStart lists "&gt;=", "&lt;", "&gt;" and
        /// "&lt;=".
        /// </summary>
        static AiProviderField Param(string sName, string sType, string sDescription, bool bRequired = false, params string[] Ops)
        {
            AiProviderField f = new AiProviderField(sName, sType, sDescription);
            f.Param = true;
            f.Required = bRequired;
            f.ParamOps = Ops.Length == 0 ? new[] { "=" } : Ops;
            return f;
        }

        /// <summary>
        /// A numeric output column that may be aggregated with the listed functions
        /// (comma-separated text) but not grouped by.
        /// </summary>
        static AiProviderField Measure(string sName, string sDescription, string sAggregates)
        {
            return new AiProviderField(sName, "number", sDescription) { Aggregates = sAggregates, Groupable = false };
        }

        /// <summary>
        /// Describes the three entities the model may query. When Serves fails the list is empty,
        /// so the model is not told about them at all. The field descriptions are the text the
        /// model reads to build its filters.
        /// </summary>
        public List<AiProviderEntity> Entities(AiToolContext ctx)
        {
            List<AiProviderEntity> List = new List<AiProviderEntity>();
            if (!Serves(ctx)) return List;

            AiProviderEntity Load = new AiProviderEntity();
            Load.Name = EntityLoad;
            Load.Description = "Hours each person is allocated against their capacity, one row per person per period. Give User or Group, and PeriodStart as >= and < filters.";
            Load.Fields.Add(Param("User", "text", "a person or workgroup (input; rows carry the resolved name)"));
            Load.Fields.Add(Param("Group", "text", "a workgroup, rows are its members (input)"));
            Load.Fields.Add(Param("Period", "text", "day, week or month; default week (input)"));
            // Required, with four operators. QueryLoad turns ">" and "<=" into the ">=" and "<"
            // form, so all four describe the same half-open window.
            Load.Fields.Add(Param("PeriodStart", "date", "window: >= first day and < day after the last, both required (<= the last day and > the day before also work); rows start on the period's first day", true, ">=", "<", ">", "<="));
            Load.Fields.Add(Measure("Allocated", "hours of work", "sum,avg,min,max"));
            Load.Fields.Add(Measure("Capacity", "hours the person can work", "sum,avg,min,max"));
            Load.Fields.Add(Measure("Free", "capacity minus allocated, negative when over", "sum,avg,min,max"));
            Load.Fields.Add(Measure("Percent", "allocated as a percentage of capacity", "avg,min,max"));
            Load.Fields.Add(new AiProviderField("Status", "text", "Over, Under or Ok"));
            Load.Fields.Add(new AiProviderField("CapacitySource", "text", "schedule or default"));
            Load.Fields.Add(Param("Detail", "text", "true adds Tasks (input)"));
            // Filled only when the Detail param is exactly "true" (case-insensitive), from
            // TasksText. It cannot be used as a filter or a group key.
            Load.Fields.Add(new AiProviderField("Tasks", "text", "up to 5 contributing tasks, only when Detail is true") { Filterable = false, Groupable = false });
            List.Add(Load);

            AiProviderEntity Slots = new AiProviderEntity();
            Slots.Name = EntitySlots;
            Slots.Description = "Who can take a piece of work and when: people who have the free hours by the deadline. Give Hours or TaskId, one candidate set, and Deadline.";
            Slots.Fields.Add(Param("Hours", "number", "hours of work to place (or give TaskId)"));
            Slots.Fields.Add(Param("TaskId", "text", "a project task id: its remaining hours are used"));
            Slots.Fields.Add(Param("Group", "text", "candidates: a workgroup's members"));
            Slots.Fields.Add(Param("Skill", "text", "candidates: people with this skill"));
            Slots.Fields.Add(Param("Role", "text", "candidates: people in this role"));
            // With op "in" the value can be a list. QuerySlots reads any non-string enumerable
            // value as several names.
            Slots.Fields.Add(Param("User", "text", "candidates: one person, or several with op in", false, "=", "in"));
            Slots.Fields.Add(Param("Earliest", "date", "first day to work, default today", false, "=", ">=", ">"));
            Slots.Fields.Add(Param("Deadline", "date", "last day to finish by (required); < means the day before", true, "=", "<=", "<"));
            Slots.Fields.Add(new AiProviderField("UserName", "text", "a candidate who can do all the work alone by the deadline"));
            Slots.Fields.Add(new AiProviderField("Start", "date", "first day with free time") { Groupable = false });
            Slots.Fields.Add(new AiProviderField("Finish", "date", "day the last hour fits") { Groupable = false });
            Slots.Fields.Add(Measure("FreeHours", "the person's free hours in the whole window", "sum,avg,min,max"));
            List.Add(Slots);

            AiProviderEntity WhatIf = new AiProviderEntity();
            WhatIf.Name = EntityWhatIf;
            WhatIf.Description = "Read-only what-if of one lever on people's weekly load against capacity; nothing is changed. Give one lever: TaskId with MoveToUser, TaskId with Hours, or CapacityUser with CapacityFactor, From and To.";
            // The levers: move a task's load to someone else, set a task's planned hours, or change someone's capacity for a window.
            WhatIf.Fields.Add(Param("TaskId", "text", "a project task id (with MoveToUser or Hours)"));
            WhatIf.Fields.Add(Param("MoveToUser", "text", "give the whole task to this person or workgroup"));
            WhatIf.Fields.Add(Param("Hours", "number", "the task's new planned hours (0 removes its load)"));
            WhatIf.Fields.Add(Param("CapacityUser", "text", "a person or workgroup whose working hours change (with CapacityFactor, From, To)"));
            WhatIf.Fields.Add(Param("CapacityFactor", "number", "0 to 3: 1.25 = a quarter more hours, 0 = away"));
            WhatIf.Fields.Add(Param("From", "date", "first day of the capacity change"));
            WhatIf.Fields.Add(Param("To", "date", "last day of the capacity change (inclusive)"));
            WhatIf.Fields.Add(new AiProviderField("Person", "text", "the person the row is about"));
            WhatIf.Fields.Add(new AiProviderField("Period", "date", "first day of the week") { Groupable = false });
            WhatIf.Fields.Add(Measure("Capacity", "hours the person can work, with the lever applied", "sum,avg,min,max"));
            WhatIf.Fields.Add(Measure("CapacityBefore", "capacity as stored", "sum,avg,min,max"));
            WhatIf.Fields.Add(Measure("LoadBefore", "allocated hours as stored", "sum,avg,min,max"));
            WhatIf.Fields.Add(Measure("LoadAfter", "allocated hours with the lever applied", "sum,avg,min,max"));
            WhatIf.Fields.Add(new AiProviderField("Status", "text", "Over, Under or Ok after the lever"));
            List.Add(WhatIf);
            return List;
        }

        // Resolve a person's or workgroup's name: an exact match on user name, full name, e-mail or employee number first, then any of them containing the input.
        // Only active people the scope allows are considered, and workgroups with a member the viewer may see.
        static Person Resolve(AiToolContext ctx, string sInput, bool bGroups, bool bUsers, RaScope Scope)
        {
            // The input goes through ctx.RealNameFor first. A null result is treated as empty and
            // ends in the "A name is required" error.
            string sName = (ctx.RealNameFor(sInput) ?? "").Trim();
            if (sName.Length == 0) throw new AiToolError("A name is required.");
            UserSet All = new BaseDataSet(ctx.TurnGv).GetGlobalUserSet(false);
            DataTable T = All.Tables["Users"];
            // Pool and Keys are parallel lists. Keys[i] holds the four match keys (user name, full
            // name, e-mail, employee number) for Pool[i], so a hit index found on Keys picks the
            // account from Pool.
            List<Person> Pool = new List<Person>();
            List<string[]> Keys = new List<string[]>();
            if (T != null) foreach (DataRow Row in T.Rows)
            {
                // Person rows are skipped unless bUsers is set, and workgroup rows unless bGroups
                // is set. Only person rows are filtered on Active. A null Scope skips both
                // visibility checks, so every remaining row can match.
                bool bGroup = Globals.StringToBool(Row["Workgroup"].ToString());
                if (bGroup && !bGroups) continue;
                if (!bGroup && !bUsers) continue;
                if (!bGroup && !Globals.StringToBool(Row["Active"].ToString())) continue;
                string sId = Row["GUID"].ToString();
                if (!bGroup && Scope != null && !Scope.CanSeeUser(sId)) continue;
                if (bGroup && Scope != null && Scope.UserIds != null && !Scope.CanSeeUser(sId) && !HasVisibleMember(All, sId, Scope)) continue; // with a narrowed scope: only groups that lead to a visible person
                // Returns "" for a column the table lacks, so a user table without, say,
                // EmployeeNum still works. Empty keys are never matched in the two passes below.
                Func<string, string> Col = delegate(string c) { return T.Columns.Contains(c) ? Row[c].ToString().Trim() : ""; };
                Pool.Add(new Person { Id = sId, Name = Col("User"), IsGroup = bGroup });
                Keys.Add(new[] { Col("User"), Col("Fullname"), Col("Email"), Col("EmployeeNum") });
            }
            // A GUID input is compared only with account ids, case-insensitively. A GUID that
            // belongs to no account in the pool is an error even if it happens to appear inside
            // some name.
            if (Guid.TryParse(sName, out _))
            {
                int nById = Pool.FindIndex(delegate(Person x) { return String.Equals(x.Id, sName, StringComparison.OrdinalIgnoreCase); });
                if (nById < 0) throw new AiToolError("No " + (bGroups && !bUsers ? "workgroup" : (bUsers && !bGroups ? "person" : "person or workgroup")) + " has that id.");
                return Pool[nById]; // a GUID names one account exactly: never fall through to a fuzzy match
            }
            // The exact pass runs first, and the substring pass runs only when it finds nothing.
            // For example, with accounts "abc" and "xabcx", the input "abc" matches "abc" exactly
            // and returns it alone. The input "ab" has no exact match and hits both in the
            // substring pass, which leads to the ambiguity error below.
            List<int> Hit = Enumerable.ToList(Enumerable.Where(Enumerable.Range(0, Pool.Count), delegate(int i) { return Enumerable.Any(Keys[i], delegate(string k) { return k.Length > 0 && String.Equals(k, sName, StringComparison.OrdinalIgnoreCase); }); }));
            if (Hit.Count == 0) Hit = Enumerable.ToList(Enumerable.Where(Enumerable.Range(0, Pool.Count), delegate(int i) { return Enumerable.Any(Keys[i], delegate(string k) { return k.Length > 0 && k.IndexOf(sName, StringComparison.OrdinalIgnoreCase) >= 0; }); }));
            if (Hit.Count == 0) throw new AiToolError("No " + (bGroups && !bUsers ? "workgroup" : (bUsers && !bGroups ? "person" : "person or workgroup")) + " matches '" + Clip(sInput) + "'.");
            // Several hits throw rather than guess. The message shows up to five names through
            // Show, so aliases replace real names when required, and it adds ", ..." when there
            // are more than five.
            if (Hit.Count > 1)
            {
                string sAmong = String.Join(", ", Enumerable.Select(Enumerable.Take(Hit, 5), delegate(int i) { return Show(ctx, Pool[i].Name); }));
                throw new AiToolError("'" + Clip(sInput) + "' matches " + Hit.Count + ": " + sAmong + (Hit.Count > 5 ? ", ..." : "") + ". Ask which one, or use the full name.");
            }
            return Pool[Hit[0]];
        }

        // A workgroup may be named if the viewer may see one of its people: naming a group is still naming people.
        static bool HasVisibleMember(UserSet All, string sGroupId, RaScope Scope)
        {
            // GetClanUsers collects the group's member ids. The result is true as soon as one
            // member passes Scope.CanSeeUser, and false for a group with no members.
            List<string> Members = new List<string>();
            All.GetClanUsers(sGroupId, Members, false, false);
            return Enumerable.Any(Members, delegate(string m) { return Scope.CanSeeUser(m); });
        }

        // The real name, or its alias when user names are to be left out of answers.
        static string Show(AiToolContext ctx, string sRealName)
        {
            return ctx.ExcludeUserNames ? ctx.AliasFor(sRealName) : sRealName;
        }

        /// <summary>
        /// Null becomes empty. Text longer than 60 characters keeps its first 60 and gets "..."
        /// appended, so a 75-character input appears as 60 characters plus the dots.
        /// </summary>
        static string Clip(string s) { s = s ?? ""; return s.Length > 60 ? s.Substring(0, 60) + "..." : s; }

        /// <summary>
        /// A DateTime value keeps only its date part. Any other value is turned into invariant text
        /// and parsed with the invariant culture. AdjustToUniversal converts an input that carries
        /// an offset to UTC before the date is taken. A null or unparsable value returns false and
        /// leaves Day at DateTime.MinValue.
        /// </summary>
        static bool ParseDay(object v, out DateTime Day)
        {
            Day = DateTime.MinValue;
            if (v == null) return false;
            if (v is DateTime) { Day = ((DateTime)v).Date; return true; }
            DateTime d;
            if (DateTime.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AdjustToUniversal, out d)) { Day = d.Date; return true; }
            return false;
        }

        /// <summary>
        /// A missing param or a null value gives "". Callers test Length &gt; 0 to tell whether the
        /// model supplied the field at all.
        /// </summary>
        static string Text(AiProviderRequest R, string sField)
        {
            AiProviderParam p = R.Param(sField);
            return p == null || p.Value == null ? "" : Convert.ToString(p.Value, CultureInfo.InvariantCulture).Trim();
        }

        /// <summary>
        /// Dispatches on the entity name. An ArgumentException raised anywhere inside the three
        /// queries is rethrown as an AiToolError with the same message, and an AiToolError passes
        /// through unchanged. A name that matches none of the three falls out of the try and is
        /// reported as unknown.
        /// </summary>
        public AiProviderResult Query(AiProviderRequest Request, AiToolContext ctx)
        {
            if (!Serves(ctx)) throw new AiToolError("Unknown entity.");
            // A bad argument -- a negative factor from the model, a task the maths refuses -- reports itself as a tool error, not a server error.
            try
            {
                if (String.Equals(Request.Entity.Name, EntityLoad, StringComparison.OrdinalIgnoreCase)) return QueryLoad(Request, ctx);
                if (String.Equals(Request.Entity.Name, EntitySlots, StringComparison.OrdinalIgnoreCase)) return QuerySlots(Request, ctx);
                if (String.Equals(Request.Entity.Name, EntityWhatIf, StringComparison.OrdinalIgnoreCase)) return QueryWhatIf(Request, ctx);
            }
            catch (ArgumentException ex) { throw new AiToolError(ex.Message); }
            throw new AiToolError("Unknown entity.");
        }

        // What the model named as a period; anything unrecognised is an error rather than a silent default.
        static RaData.TIMEPERIOD PeriodOf(string s)
        {
            // An empty value means week, so leaving Period out gives weekly rows. Plural and "-ly"
            // forms are accepted for each of the three periods.
            switch ((s ?? "").Trim().ToLowerInvariant())
            {
                case "": case "week": case "weeks": case "weekly": return RaData.TIMEPERIOD.WEEK;
                case "day": case "days": case "daily": return RaData.TIMEPERIOD.DAY;
                case "month": case "months": case "monthly": return RaData.TIMEPERIOD.MONTH;
                default: throw new AiToolError("Period must be day, week or month.");
            }
        }

        static AiProviderResult QueryLoad(AiProviderRequest Req, AiToolContext ctx)
        {
            TurnState S = StateOf(ctx);
            RaData.TIMEPERIOD Period = PeriodOf(Text(Req, "Period"));
            DateTime? From = null, To = null;
            // Each PeriodStart filter sets one bound, and a later filter on the same side
            // overwrites an earlier one. For example, "> day 5" gives From = day 6 and "<= day 20"
            // gives To = day 21, so the window is always the half-open [From, To). A filter with
            // any other operator changes neither bound.
            foreach (AiProviderParam P in Enumerable.Where(Req.Params, delegate(AiProviderParam p) { return String.Equals(p.Field, "PeriodStart", StringComparison.OrdinalIgnoreCase); }))
            {
                DateTime d;
                if (!ParseDay(P.Value, out d)) throw new AiToolError("PeriodStart needs a date such as 2026-11-02.");
                if (P.Op == ">=") From = d; else if (P.Op == ">") From = d.AddDays(1); else if (P.Op == "<") To = d; else if (P.Op == "<=") To = d.AddDays(1);
            }
            // Both bounds are needed. A request with only a lower or only an upper filter stops
            // here.
            if (From == null || To == null) throw new AiToolError("ResourceLoad needs PeriodStart as two filters: >= the first day and < the day after the last.");
            bool bDetail = String.Equals(Text(Req, "Detail"), "true", StringComparison.OrdinalIgnoreCase);
            string sName = Text(Req, "User");
            string sGroup = Text(Req, "Group");
            // Without a name, someone who is not an administrator is asked about themselves; an administrator must name a person or a workgroup.
            Person P2;
            // User is used before Group when both are given, and both accept a person or a
            // workgroup. A request that names neither is answered for the caller, unless the
            // caller is an admin.
            if (sName.Length > 0) P2 = Resolve(ctx, sName, true, true, S.Scope);
            else if (sGroup.Length > 0) P2 = Resolve(ctx, sGroup, true, true, S.Scope);
            else if (!ctx.TurnGv.UserLogin.bAdmin) P2 = new Person { Id = ctx.UserId, Name = ctx.SelfName, IsGroup = false };
            else throw new AiToolError("ResourceLoad needs User or Group as a filter.");

            // Uses the turn's shared cache, so loads worked out earlier in the turn are available
            // to this call as well.
            RaOptions Opt = new RaOptions { Cache = S.Cache };
            // GetUserPeriods returns a page. Its Truncated value becomes the result's Omitted
            // below, so the model can tell the rows are incomplete.
            RaPage<RaUserPeriod> Page = NewRa(ctx).GetUserPeriods(P2.Id, From.Value, To.Value, Period, bDetail, S.Scope, Opt);
            DataTable T = new DataTable();
            T.Columns.Add("User", typeof(string));
            // The Group column exists only when a workgroup was named, so a one-person table has
            // no empty column.
            if (P2.IsGroup) T.Columns.Add("Group", typeof(string));
            T.Columns.Add("Period", typeof(string));
            T.Columns.Add("PeriodStart", typeof(DateTime));
            T.Columns.Add("Allocated", typeof(double));
            T.Columns.Add("Capacity", typeof(double));
            T.Columns.Add("Free", typeof(double));
            T.Columns.Add("Percent", typeof(double));
            T.Columns.Add("Status", typeof(string));
            T.Columns.Add("CapacitySource", typeof(string));
            if (bDetail) T.Columns.Add("Tasks", typeof(string));
            string sPeriod = Period == RaData.TIMEPERIOD.DAY ? "day" : Period == RaData.TIMEPERIOD.MONTH ? "month" : "week";
            string sGroupName = P2.IsGroup ? Show(ctx, P2.Name) : "";
            // Rows are sorted by period start and then by real user name (case-insensitive),
            // whatever order the page returned them in. Aliasing happens afterwards, in each row.
            foreach (RaUserPeriod R in Enumerable.ThenBy(Enumerable.OrderBy(Page.Rows, delegate(RaUserPeriod r) { return r.PeriodStart; }), delegate(RaUserPeriod r) { return r.UserName; }, StringComparer.OrdinalIgnoreCase))
            {
                DataRow Row = T.NewRow();
                Row["User"] = Show(ctx, R.UserName);
                if (P2.IsGroup) Row["Group"] = sGroupName;
                Row["Period"] = sPeriod;
                Row["PeriodStart"] = R.PeriodStart;
                Row["Allocated"] = Math.Round(R.AllocatedHours, 2);
                Row["Capacity"] = Math.Round(R.CapacityHours, 2);
                Row["Free"] = Math.Round(R.FreeHours, 2);
                // A period with no Percent value gets DBNull, an empty cell, rather than 0.
                Row["Percent"] = R.Percent.HasValue ? (object)Math.Round(R.Percent.Value, 1) : DBNull.Value;
                Row["Status"] = R.Status;
                Row["CapacitySource"] = R.CapacitySource;
                if (bDetail) Row["Tasks"] = TasksText(R);
                T.Rows.Add(Row);
            }
            AiProviderResult Result = new AiProviderResult { Table = T, Omitted = Page.Truncated };
            StringBuilder xfNote = new StringBuilder();
            xfNote.Append("Hours are per " + sPeriod + ", capacity from each person's schedule and holidays.");
            // Week and month rows can start before the window's first day, so the note states
            // where rows begin.
            if (Period != RaData.TIMEPERIOD.DAY) xfNote.Append(" Rows start on the " + (Period == RaData.TIMEPERIOD.WEEK ? "first day of the week" : "1st of the month") + " on or before the window start.");
            // When the scope narrows the visible users, the note says the rows are only the
            // members the caller may see.
            if (P2.IsGroup) xfNote.Append(" Rows are the members of " + sGroupName + (S.Scope.UserIds != null ? " you may see" : "") + "."); else xfNote.Append(" Rows are for " + Show(ctx, P2.Name) + ".");
            Result.Note = xfNote.ToString();
            return Result;
        }

        // The five largest contributors by hours; hidden work and the rest are summed as other work.
        static string TasksText(RaUserPeriod R)
        {
            // Contributors are taken largest first. For example, with 10, 8 (hidden), 6, 4, 3, 2
            // and 1.5 hours: the hidden 8 goes straight to the rest, the five visible ones 10, 6,
            // 4, 3 and 2 are listed, and 1.5 joins the rest, which gives "other work: 9.5".
            List<string> Items = new List<string>();
            double dRest = 0;
            foreach (RaContributor ct in Enumerable.OrderByDescending(R.Contributors, delegate(RaContributor c) { return c.Hours; }))
            {
                if (ct.Hidden) { dRest += ct.Hours; continue; }
                if (Items.Count >= 5) { dRest += ct.Hours; continue; }
                // Time off is shown as its name and hours only. Other work adds the project name
                // in brackets when there is one, and a note when the share has no assignee.
                if (ct.IsTimeOff) Items.Add(ct.TaskName + ": " + ct.Hours.ToString("0.##", CultureInfo.InvariantCulture));
                else Items.Add(ct.TaskName + (String.IsNullOrEmpty(ct.ProjectName) ? "" : " (" + ct.ProjectName + ")") + ": " + ct.Hours.ToString("0.##", CultureInfo.InvariantCulture) + (ct.IsUnassigned ? " shared, nobody assigned" : ""));
            }
            // A rest of 0.01 hours or less is left out, so rounding leftovers do not produce an
            // "other work: 0" item.
            if (dRest > 0.01) Items.Add("other work: " + dRest.ToString("0.##", CultureInfo.InvariantCulture));
            return String.Join("; ", Items);
        }

        static AiProviderResult QuerySlots(AiProviderRequest Req, AiToolContext ctx)
        {
            TurnState S = StateOf(ctx);
            RaData Ra = NewRa(ctx);
            RaOptions Opt = new RaOptions { Cache = S.Cache };
            AiProviderParam DeadlineP = Req.Param("Deadline");
            DateTime Deadline;
            if (DeadlineP == null || !ParseDay(DeadlineP.Value, out Deadline)) throw new AiToolError("OpenSlots needs Deadline as a date such as 2026-11-06.");
            // Earliest defaults to the server's local date (DateTime.Today). The Deadline op
            // decides below whether the deadline day is itself included.
            DateTime Earliest = DateTime.Today;
            AiProviderParam EarliestP = Req.Param("Earliest");
            if (EarliestP != null && !ParseDay(EarliestP.Value, out Earliest)) throw new AiToolError("Earliest needs a date such as 2026-11-02.");
            // Both ends are made inclusive days. "> day 3" starts on day 4, and "< day 10"
            // finishes by day 9.
            if (EarliestP != null && EarliestP.Op == ">") Earliest = Earliest.AddDays(1);
            if (DeadlineP.Op == "<") Deadline = Deadline.AddDays(-1);

            string sGroup = Text(Req, "Group");
            string sSkill = Text(Req, "Skill");
            string sRole = Text(Req, "Role");
            AiProviderParam UserP = Req.Param("User");
            List<string> UserNames = new List<string>();
            if (UserP != null && UserP.Value != null)
            {
                // A list value from op "in" is iterated item by item. A string is excluded on
                // purpose: it is itself enumerable and would otherwise be split into single
                // characters.
                System.Collections.IEnumerable en = UserP.Value as System.Collections.IEnumerable;
                if (en != null && !(UserP.Value is string)) foreach (object o in en) UserNames.Add(Convert.ToString(o));
                else UserNames.Add(Convert.ToString(UserP.Value));
                // Blank names are dropped before counting candidate sets, so a list of blanks
                // counts as no User set.
                UserNames = Enumerable.ToList(Enumerable.Where(UserNames, delegate(string n) { return !String.IsNullOrWhiteSpace(n); }));
            }
            // Exactly one candidate set is allowed. For example, giving both Group and Skill
            // counts 2 and is rejected, and so is giving none.
            int nSets = (sGroup.Length > 0 ? 1 : 0) + (sSkill.Length > 0 ? 1 : 0) + (sRole.Length > 0 ? 1 : 0) + (UserNames.Count > 0 ? 1 : 0);
            if (nSets != 1) throw new AiToolError("OpenSlots needs exactly one candidate set: Group, Skill, Role or User (use op in for several people).");

            List<string> Candidates;
            string sLabel;
            if (sGroup.Length > 0)
            {
                // Group also accepts a single person, because Resolve is called with both flags.
                // In that case the label is just that person's shown name.
                Person G = Resolve(ctx, sGroup, true, true, S.Scope);
                Candidates = Ra.ExpandCandidates(G.Id, null, null, null, S.Scope, Opt);
                sLabel = (G.IsGroup ? "the members of " + Show(ctx, G.Name) : Show(ctx, G.Name));
            }
            else if (sSkill.Length > 0) { Candidates = Ra.ExpandCandidates(null, sSkill, null, null, S.Scope, Opt); sLabel = "people with the skill " + sSkill; }
            else if (sRole.Length > 0) { Candidates = Ra.ExpandCandidates(null, null, sRole, null, S.Scope, Opt); sLabel = "people in the role " + sRole; }
            else
            {
                // Each name is resolved, and each workgroup is expanded to its members. Distinct
                // (case-insensitive) makes a person named directly and also through a group count
                // once. A name that does not resolve throws and ends the whole query.
                Candidates = Enumerable.ToList(Enumerable.Distinct(Enumerable.SelectMany(UserNames, delegate(string n)
                {
                    Person P = Resolve(ctx, n, true, true, S.Scope);
                    return P.IsGroup ? Ra.ExpandCandidates(P.Id, null, null, null, S.Scope, Opt) : new List<string> { P.Id };
                }), StringComparer.OrdinalIgnoreCase));
                sLabel = Candidates.Count == 1 ? "the person named" : Candidates.Count + " people named";
            }
            if (Candidates.Count == 0) throw new AiToolError("No candidates match that " + (sGroup.Length > 0 ? "workgroup." : sSkill.Length > 0 ? "skill." : "role."));

            double dNeed = 0;
            string sTaskId = Text(Req, "TaskId");
            string sHours = Text(Req, "Hours");
            // TaskId is used before Hours when both are given. The task must exist, its project
            // must be in scope, and it must pass TaskVisible. The same error is returned whichever
            // check fails, so the message does not tell a missing task from a hidden one.
            if (sTaskId.Length > 0)
            {
                RaTaskLoad Task = Ra.GetTaskLoad(sTaskId, Opt);
                if (Task == null || !S.Scope.CanSeeProject(Task.ProjectId) || !TaskVisible(ctx, sTaskId)) throw new AiToolError("No task has that TaskId. Get the id from find_entities or query on ProjectTasks.");
                dNeed = Task.RemainingHours;
                if (dNeed <= 0) throw new AiToolError("That task has no remaining hours to place.");
            }
            else if (sHours.Length > 0)
            {
                // Hours is parsed with the invariant culture, so the decimal separator is always a
                // point, and a value of zero or below is refused.
                if (!double.TryParse(sHours, NumberStyles.Float, CultureInfo.InvariantCulture, out dNeed) || dNeed <= 0) throw new AiToolError("Hours must be a number above zero.");
            }
            else throw new AiToolError("OpenSlots needs Hours or TaskId. If the user did not say how many hours, ask them.");

            RaSlotResult Result = Ra.FindSlots(Candidates, dNeed, Earliest, Deadline, 400, S.Scope, Opt);
            DataTable T = new DataTable();
            T.Columns.Add("UserName", typeof(string));
            T.Columns.Add("Start", typeof(DateTime));
            T.Columns.Add("Finish", typeof(DateTime));
            T.Columns.Add("FreeHours", typeof(double));
            foreach (RaSlot S2 in Result.Slots)
            {
                DataRow Row = T.NewRow();
                Row["UserName"] = Show(ctx, S2.UserName);
                Row["Start"] = S2.Start;
                Row["Finish"] = S2.Finish;
                Row["FreeHours"] = Math.Round(S2.FreeHours, 2);
                T.Rows.Add(Row);
            }
            // The facts carry RaSlotResult's totals. FreeHoursTotal and ShortBy are rounded to two
            // places. The rows list only the people FindSlots returned as slots.
            AiProviderResult Out = new AiProviderResult { Table = T };
            Out.Facts["omitted"] = Result.Omitted;
            Out.Facts["free_hours_total"] = Math.Round(Result.FreeHoursTotal, 2);
            Out.Facts["fits_total"] = Result.FitsTotal;
            Out.Facts["short_by"] = Math.Round(Result.ShortBy, 2);
            Out.Note = "Placing " + dNeed.ToString("0.##", CultureInfo.InvariantCulture) + " hours between " + Earliest.ToString("yyyy-MM-dd") + " and " + Deadline.ToString("yyyy-MM-dd") + " among " + sLabel + " (" + Candidates.Count + "). Rows are people who can do all of it alone; omitted counts those who cannot; fits_total says whether the group's free hours cover the work if it is shared.";
            return Out;
        }

        // Whether the task may be seen under the context's task scope.
        static bool TaskVisible(AiToolContext ctx, string sTaskId)
        {
            // MechanismC returns an SQL condition for the context's task scope and fills P with
            // its values. OleDb binds "?" placeholders by position, not by name, so the task id
            // must be added first and the scope values after it in the same order. An empty
            // condition checks only the id.
            List<object> P = new List<object>();
            string sC = AiToolRowScope.MechanismC(ctx.TaskScope, P);
            string sSql = "SELECT COUNT(*) FROM ProjectTasks WHERE GUID = ?" + (sC.Length > 0 ? " AND " + sC : "");
            using (System.Data.OleDb.OleDbConnection C = new System.Data.OleDb.OleDbConnection(ctx.ConnectString))
            using (System.Data.OleDb.OleDbCommand Cmd = new System.Data.OleDb.OleDbCommand(sSql, C))
            {
                Cmd.Parameters.AddWithValue("p0", sTaskId);
                for (int i = 0; i < P.Count; i++) Cmd.Parameters.AddWithValue("p" + (i + 1), P[i]);
                C.Open();
                return Convert.ToInt32(Cmd.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// Offers the single level_load operation, and only when Serves holds.
        /// </summary>
        public List<AiProviderOperation> Operations(AiToolContext ctx)
        {
            List<AiProviderOperation> List = new List<AiProviderOperation>();
            if (!Serves(ctx)) return List;
            List.Add(new AiProviderOperation(OperationLevel, "args {who: person or workgroup name, from, to: dates (at most 92 days), keep_task_ids?: ids to leave alone}: moves task start dates later to clear days where the person is over allocated; expands to at most 10 StartDate adjust changes"));
            return List;
        }

        /// <summary>
        /// Validates the args, resolves who, asks RaData for a levelling proposal, and returns its
        /// operations. The warnings it adds go into the caller's list.
        /// </summary>
        public List<Dictionary<string, object>> ExpandOperation(AiOperation Op, AiToolContext ctx, int nMaxOperations, List<string> Warnings)
        {
            if (!Serves(ctx) || !String.Equals(Op.Name, OperationLevel, StringComparison.OrdinalIgnoreCase)) throw new AiToolError("Unknown operation.");
            TurnState S = StateOf(ctx);
            string sWho;
            DateTime From, To;
            Person P;
            RaLevelOptions Opts;
            RaProposal R;
            Func<string, string> Scrub;
            try
            {
                // A missing who becomes "", which leads to the error on the next line.
                sWho = Op.Args.ContainsKey("who") ? Convert.ToString(Op.Args["who"]) : "";
                if (String.IsNullOrWhiteSpace(sWho)) throw new AiToolError("level_load needs args.who: a person or workgroup name.");
                if (!Op.Args.ContainsKey("from") || !ParseDay(Op.Args["from"], out From)) throw new AiToolError("level_load needs args.from as a date such as 2026-11-02.");
                if (!Op.Args.ContainsKey("to") || !ParseDay(Op.Args["to"], out To)) throw new AiToolError("level_load needs args.to as a date such as 2026-12-02.");
                // To must be strictly after From. A one-day window therefore uses the next day as
                // to.
                if (To <= From) throw new AiToolError("args.to must be after args.from.");
                P = Resolve(ctx, sWho, true, true, S.Scope);
                // The caller's limit is clamped to 0..10. For example, 25 becomes 10 and -3
                // becomes 0.
                Opts = new RaLevelOptions { MaxOperations = Math.Max(0, Math.Min(10, nMaxOperations)) };
                // keep_task_ids is read only when it is a non-string enumerable, so a single id
                // given as a plain string leaves KeepTaskIds unset. Empty entries are dropped.
                if (Op.Args.ContainsKey("keep_task_ids") && Op.Args["keep_task_ids"] is System.Collections.IEnumerable && !(Op.Args["keep_task_ids"] is string)) Opts.KeepTaskIds = Enumerable.ToList(Enumerable.Where(Enumerable.Select(Enumerable.Cast<object>((System.Collections.IEnumerable)Op.Args["keep_task_ids"]), delegate(object o) { return Convert.ToString(o); }), delegate(string x) { return x.Length > 0; }));
                R = NewRa(ctx).ProposeLevel(P.Id, From, To, Opts, S.Scope, new RaOptions { Cache = S.Cache });
                // The real names the warnings may carry, replaced by aliases when user names are to be left out.
                List<string> Known = new List<string>();
                // For a workgroup, the User value of each expanded member is collected, because
                // warnings may name any member. For a person, only that person's name is
                // collected.
                if (P.IsGroup) NewRa(ctx).ExpandCandidates(P.Id, null, null, null, S.Scope, null).ForEach(delegate(string id) { Known.Add(new BaseDataSet(ctx.TurnGv).GetGlobalUserSet(false).GetValue(id, "User")); });
                else Known.Add(P.Name);
                Scrub = delegate(string s)
                {
                    if (!ctx.ExcludeUserNames) return s;
                    // Longer names are replaced first, so a name that contains a shorter one is
                    // replaced whole. With "abc" and "abcd", replacing "abc" first would turn
                    // "abcd" into the alias followed by "d".
                    foreach (string n in Enumerable.OrderByDescending(Enumerable.Where(Known, delegate(string k) { return !String.IsNullOrEmpty(k); }), delegate(string k) { return k.Length; }))
                        s = s.Replace(n, ctx.AliasFor(n));
                    return s;
                };
                // At most ten unresolved days are listed one by one, and the rest are counted in
                // one line. For example, 13 unresolved days give ten lines and "3 more overloaded
                // days could not be fixed."
                foreach (string xf in Enumerable.Take(R.Unresolved, 10)) Warnings.Add("Not fixed: " + Scrub(xf));
                if (R.Unresolved.Count > 10) Warnings.Add((R.Unresolved.Count - 10) + " more overloaded days could not be fixed.");
                Warnings.Add("Estimate: the new dates are recalculated from the working calendar when applied. Tasks with linked successors are not moved.");
                return R.Operations;
            }
            catch (ArgumentException ex) { throw new AiToolError(ex.Message); }
        }

        /// <summary>
        /// Checks only draft changes that set assignees, and at most the first 25 of them. Each
        /// message from CheckAssignment is prefixed with the task name when there is one, and names
        /// in it are replaced by aliases when user names are excluded.
        /// </summary>
        public List<string> CheckProposal(AiProposalDraft Draft, AiToolContext ctx)
        {
            List<string> List = new List<string>();
            if (!Serves(ctx) || Draft == null) return List;
            TurnState S = StateOf(ctx);
            RaData Ra = NewRa(ctx);
            RaOptions Opt = new RaOptions { Cache = S.Cache };
            foreach (AiDraftChange C in Enumerable.Take(Enumerable.Where(Draft.Changes, delegate(AiDraftChange c) { return c.UserIds != null && c.UserIds.Count > 0; }), 25))
            {
                foreach (string sText in Ra.CheckAssignment(C.TaskId, C.UserIds, null, S.Scope, Opt))
                    List.Add((String.IsNullOrEmpty(C.TaskName) ? "" : C.TaskName + ": ") + (ctx.ExcludeUserNames ? AliasWarning(ctx, sText, C.UserIds) : sText));
            }
            return List;
        }

        // How many per-task loads the turn has worked, to confirm a repeat question is taken from the cache.
        public static int TurnComputes(AiToolContext ctx) { return StateOf(ctx).Cache.Computes; }

        /// <summary>
        /// Returns null rather than an empty list when Serves fails. It passes bAll = false, so
        /// only weeks whose load or capacity changed are returned.
        /// </summary>
        public List<AiLoadChange> CheckSchedule(AiScheduleDraft Draft, AiToolContext ctx)
        {
            if (!Serves(ctx)) return null;
            return ComputeWhatIf(Draft, ctx, false);
        }

        /// <summary>
        /// For each task, finds visible people who could take it by its deadline. The candidates
        /// come from a pool built once per leaving person. Returns null when Serves fails or Req is
        /// null.
        /// </summary>
        public List<AiReassignCandidate> FindReassignments(AiReassignRequest Req, AiToolContext ctx)
        {
            if (!Serves(ctx) || Req == null) return null;
            TurnState S = StateOf(ctx);
            RaData Ra = NewRa(ctx);
            RaOptions Opt = new RaOptions { Cache = S.Cache };
            List<AiReassignCandidate> Out = new List<AiReassignCandidate>();
            // One table read per question, shared by every task in it.
            UserSet All = new BaseDataSet(ctx.TurnGv).GetGlobalUserSet(false);
            DataTable T = All.Tables["Users"];
            // With no Users table, the result is an empty list rather than an error.
            if (T == null) return Out;
            // Excluded ids are compared case-insensitively. A null ExcludeUserIds and empty
            // entries are ignored.
            HashSet<string> Excluded = new HashSet<string>(Enumerable.Where(Req.ExcludeUserIds ?? new List<string>(), delegate(string x) { return !String.IsNullOrEmpty(x); }), StringComparer.OrdinalIgnoreCase);
            // Only tasks the question may see: a bad id yields nothing, not an error.
            List<string> WorkIds = Enumerable.ToList(Enumerable.Distinct(Enumerable.Select(Enumerable.Where(Req.Tasks, delegate(AiReassignTask t) { return t != null && !String.IsNullOrEmpty(t.TaskId); }), delegate(AiReassignTask t) { return t.TaskId; }), StringComparer.OrdinalIgnoreCase));
            // Distinct task ids are checked for visibility in one call. When no task has an id,
            // the call is skipped and the set is simply empty.
            HashSet<string> Work = WorkIds.Count == 0 ? new HashSet<string>(StringComparer.OrdinalIgnoreCase) : AiToolSet.VisibleProjectTaskIds(ctx, WorkIds);
            // The candidate set depends on the leaving person's skills and role, so it is built once per person who is leaving, not once per task.
            Dictionary<string, Dictionary<string, bool>> PoolByFrom = new Dictionary<string, Dictionary<string, bool>>(StringComparer.OrdinalIgnoreCase); // leaving person -> candidate ids, marked skill match
            // bAnyAny is set when any leaving person had neither skills nor a role, and bCapped
            // when any task's window was shortened. Each produces at most one warning at the end.
            bool bAnyAny = false, bCapped = false;
            foreach (AiReassignTask Task in Req.Tasks)
            {
                // Tasks with no id or no positive hours are skipped without a message.
                if (Task == null || String.IsNullOrEmpty(Task.TaskId) || Task.Hours <= 0) continue;
                try
                {
                    RaTaskLoad L = Ra.GetTaskLoad(Task.TaskId, Opt);
                    // The task must have a load, a project in scope, be in the visible set, and
                    // pass TaskVisible. If any check fails, the task quietly yields no candidates.
                    if (L == null || !S.Scope.CanSeeProject(L.ProjectId) || !Work.Contains(Task.TaskId) || !TaskVisible(ctx, Task.TaskId)) continue;
                    string sFrom = Task.FromUserId ?? "";
                    Dictionary<string, bool> Pool;
                    // The pool is cached under the leaving person's id, so several tasks from one
                    // person share a single BuildReassignPool call. A null FromUserId uses the key
                    // "".
                    if (!PoolByFrom.TryGetValue(sFrom, out Pool)) { bool bAny; Pool = BuildReassignPool(Ra, T, sFrom, S.Scope, Opt, out bAny); if (!bAny) bAnyAny = true; PoolByFrom[sFrom] = Pool; }
                    // The pool can contain the leaving person and excluded people, so they are
                    // removed here, together with anyone the scope hides.
                    List<string> Candidates = Enumerable.ToList(Enumerable.Where(Pool.Keys, delegate(string id) { return !Excluded.Contains(id) && !String.Equals(id, sFrom, StringComparison.OrdinalIgnoreCase) && S.Scope.CanSeeUser(id); }));
                    if (Candidates.Count == 0) continue;
                    // The window starts no earlier than AsOf. For example, with AsOf on day 10,
                    // Earliest on day 5 and Deadline on day 8, E becomes day 10. Since the
                    // deadline is earlier, E then falls back to day 8, giving a one-day window.
                    DateTime E = Task.Earliest.Date < Req.AsOf.Date ? Req.AsOf.Date : Task.Earliest.Date;
                    DateTime D = Task.Deadline.Date;
                    if (D < E) E = D; // a window in the past is answered on its last day
                    // A span over 91 days is cut to E plus 91, which is 92 days counting both
                    // ends. For example, E on day 0 and a deadline on day 120 become day 0 to day
                    // 91, as the warning text says.
                    if ((D - E).TotalDays > 91) { D = E.AddDays(91); bCapped = true; }
                    RaSlotResult Slots = Ra.FindSlots(Candidates, Task.Hours, E, D, 400, S.Scope, Opt);
                    foreach (RaSlot Sl in Slots.Slots)
                    {
                        if (!S.Scope.CanSeeUser(Sl.UserId)) continue; // only people the viewer may see
                        // SkillMatch is true only for pool entries marked true, meaning they came
                        // from the leaving person's skills or role. People added only to fill the
                        // pool are false.
                        Out.Add(new AiReassignCandidate { TaskId = Task.TaskId, UserId = Sl.UserId, UserName = Sl.UserName, FreeHours = Sl.FreeHours, SkillMatch = Pool.ContainsKey(Sl.UserId) && Pool[Sl.UserId] });
                    }
                }
                catch (Exception) { /* one missing task does not stop the rest */ }
            }
            // The warnings are added only when the request supplies a list, and each at most once
            // per request, however many tasks caused it.
            if (Req.Warnings != null) { if (bCapped) Req.Warnings.Add("A task window over 92 days was searched over its first 92 days."); if (bAnyAny) Req.Warnings.Add("The person leaving has no skills or role recorded, so no candidate is a skill match."); }
            return Out;
        }

        // The people who might take work from this person: those with the same skills first, then the same role, then other active people, up to the cap.
        static Dictionary<string, bool> BuildReassignPool(RaData Ra, DataTable Users, string sFromUserId, RaScope Scope, RaOptions Opt, out bool bAny)
        {
            // The person's Skills and RoleID are read only if those columns exist. The loop stops
            // at the first row whose GUID matches. With no matching row, both stay empty.
            Dictionary<string, bool> Pool = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase); // id -> skill or role match
            string sSkills = "", sRole = "";
            foreach (DataRow R in Users.Rows)
                if (String.Equals(R["GUID"].ToString(), sFromUserId, StringComparison.OrdinalIgnoreCase))
                { if (Users.Columns.Contains("Skills")) sSkills = R["Skills"].ToString(); if (Users.Columns.Contains("RoleID")) sRole = R["RoleID"].ToString().Trim(); break; }
            // Skills are split on comma, semicolon, bar or newline, trimmed, and de-duplicated
            // case-insensitively, keeping the first spelling. For example, "Design; design ,Audit"
            // gives Design and Audit.
            List<string> SkillNames = Enumerable.ToList(Enumerable.Distinct(Enumerable.Where(Enumerable.Select(sSkills.Split(new[] { ',', ';', '|', '\n' }, StringSplitOptions.RemoveEmptyEntries), delegate(string s) { return s.Trim(); }), delegate(string s) { return s.Length > 0; }), StringComparer.OrdinalIgnoreCase));
            // bAny reports whether there was anything to match on. With no skills and no role, the
            // pool is filled only with unmarked people below.
            bAny = SkillNames.Count > 0 || sRole.Length > 0;
            foreach (string sSkill in SkillNames)
            {
                // The size cap is checked before each insert, so skill matches take the places
                // first and the pool never grows past MaxReassignPool. A person found again under
                // another skill is marked again without growing the pool.
                foreach (string sId in Ra.ExpandCandidates(null, sSkill, null, null, Scope, Opt)) if (Pool.Count < MaxReassignPool) Pool[sId] = true;
            }
            if (sRole.Length > 0)
            {
                // Role matches are marked true as well, so the caller's SkillMatch covers a role
                // match too.
                foreach (string id in Ra.ExpandCandidates(null, null, sRole, null, Scope, Opt)) if (Pool.Count < MaxReassignPool) Pool[id] = true;
            }
            // Then active people not yet chosen, visible ones only, up to the cap.
            foreach (DataRow R in Users.Rows)
            {
                // Fills the remaining places from the user table in row order with active, visible
                // people, marked false. Workgroups and people already in the pool are skipped. The
                // leaving person can be added here and is removed by the caller.
                if (Pool.Count >= MaxReassignPool) break;
                if (Globals.StringToBool(R["Workgroup"].ToString()) || !Globals.StringToBool(R["Active"].ToString())) continue;
                string id = R["GUID"].ToString();
                if (Scope.CanSeeUser(id) && !Pool.ContainsKey(id)) Pool[id] = false;
            }
            return Pool;
        }

        // Shared by CheckSchedule and the what-if: given a schedule, every changed person and week with before and after hours.
        List<AiLoadChange> ComputeWhatIf(AiScheduleDraft Draft, AiToolContext ctx, bool bAll)
        {
            // && binds tighter than ||, so the draft is skipped when it is null, or when it has no
            // tasks and also no capacity changes. A draft with only capacity changes still runs.
            List<AiLoadChange> Out = new List<AiLoadChange>();
            if (Draft == null || Draft.Tasks.Count == 0 && (Draft.CapacityChanges == null || Draft.CapacityChanges.Count == 0)) return Out;
            TurnState S = StateOf(ctx);
            RaData Ra = NewRa(ctx);

            // Changed maps a task id to its new dates, hours and assignees. It is passed to RaData
            // only through the After options, so the Before read sees the schedule as stored.
            Dictionary<string, RaTaskDates> Changed = new Dictionary<string, RaTaskDates>(StringComparer.OrdinalIgnoreCase);
            List<string> People = new List<string>();
            HashSet<string> PeopleSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            HashSet<string> Groups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            UserSet All = new BaseDataSet(ctx.TurnGv).GetGlobalUserSet(false);
            // People keeps first-seen order and PeopleSet stops duplicates. The order decides who
            // falls within the first MaxCheckedPeople.
            Action<string> AddPerson = delegate(string p) { if (PeopleSet.Add(p)) People.Add(p); };
            // A workgroup is expanded to its members. When bGroups is set and the group has
            // members, the group is also recorded so those members are later read through it in
            // one request. New tasks pass false, so their groups are not recorded.
            Action<string, bool> AddAssignee = delegate(string sId, bool bGroups)
            {
                if (All.IsGroup(sId))
                {
                    List<string> Members = new List<string>();
                    All.GetClanUsers(sId, Members, false, false);
                    foreach (string d in Members) AddPerson.Invoke(d);
                    // A group is read as one row only when it has members.
                    if (bGroups && Members.Count > 0) Groups.Add(sId);
                }
                else AddPerson.Invoke(sId);
            };
            DateTime? MinDate = null, MaxDate = null;
            // Tracks the earliest and latest of every date seen in tasks and capacity changes.
            // Null dates are ignored.
            Action<DateTime?> AddDate = delegate(DateTime? d)
            {
                if (d == null) return;
                if (MinDate == null || d.Value < MinDate.Value) MinDate = d.Value;
                if (MaxDate == null || d.Value > MaxDate.Value) MaxDate = d.Value;
            };
            // At most the first 25 tasks are used, and tasks without an id are skipped.
            foreach (AiScheduleTask Task in Enumerable.Take(Draft.Tasks, 25))
            {
                if (String.IsNullOrEmpty(Task.TaskId)) continue;
                RaTaskLoad Old = null;
                // For an existing task, the stored load is read without options. If its project is
                // out of scope, the task is dropped entirely: none of its dates or people count.
                // New tasks are not looked up.
                if (!Task.IsNew) { Old = Ra.GetTaskLoad(Task.TaskId, null); if (Old != null && !S.Scope.CanSeeProject(Old.ProjectId)) continue; }
                RaTaskDates Dates = new RaTaskDates
                {
                    ProjectId = Task.ProjectId ?? "", IsNew = Task.IsNew, Name = Task.TaskName ?? "",
                    Start = Task.NewStart, Finish = Task.NewFinish, Due = Task.NewDue, Hours = Task.Hours,
                    AssigneeIds = new List<string>(Task.AssigneeIds)
                };
                if (!Task.IsNew)
                {
                    Dates.NewAssigneeIds = Task.ReassignTo == null ? null : new List<string>(Task.ReassignTo);
                    Dates.NewHours = Task.NewHours;
                    // NewHours takes priority: when it is set, NewRemainingHours is not passed on.
                    Dates.NewRemainingHours = Task.NewHours.HasValue ? null : Task.NewRemainingHours;
                }
                Changed[Task.TaskId] = Dates;
                AddDate(Task.OldStart); AddDate(Task.OldFinish); AddDate(Task.NewStart); AddDate(Task.NewFinish); AddDate(Task.NewDue);
                // For a new task, only its assignees are affected. For an existing task, both the
                // current holders (its shares) and the new assignees are added, so people losing
                // the task appear as well as people gaining it.
                if (Task.IsNew) foreach (string a in Task.AssigneeIds) AddAssignee(a, false);
                else
                {
                    if (Old != null) foreach (RaShare sh in Old.Shares) AddAssignee(sh.UserId, true);
                    if (Task.ReassignTo != null) foreach (string a in Task.ReassignTo) AddAssignee(a, true);
                }
            }
            Dictionary<string, List<RaCapacityChange>> Capacities = null;
            // At most the first 25 capacity changes are used. Changes with no person or with To
            // before From are dropped, and the factor is clamped to 0..3, so 5 becomes 3 and -1
            // becomes 0. Each person's changes are collected into one list.
            if (Draft.CapacityChanges != null) foreach (AiCapacityChange cc in Enumerable.Take(Draft.CapacityChanges, 25))
            {
                if (String.IsNullOrEmpty(cc.PersonId) || cc.To < cc.From) continue;
                if (Capacities == null) Capacities = new Dictionary<string, List<RaCapacityChange>>(StringComparer.OrdinalIgnoreCase);
                List<RaCapacityChange> List;
                if (!Capacities.TryGetValue(cc.PersonId, out List)) Capacities[cc.PersonId] = List = new List<RaCapacityChange>();
                List.Add(new RaCapacityChange { From = cc.From.Date, To = cc.To.Date, Factor = Math.Max(0, Math.Min(3, cc.Factor)) });
                AddPerson.Invoke(cc.PersonId);
                AddDate(cc.From);
                AddDate(cc.To);
            }
            // With no dates or no affected people there is nothing to compare, and the result is
            // empty.
            if (MinDate == null || People.Count == 0) return Out;

            // One window from the first changed day to four weeks after the last, unless the draft gives its own.
            DateTime From = MinDate.Value.Date, To = MaxDate.Value.Date.AddDays(28);
            // For example, dates from day 3 to day 17 give a window from day 3 to day 45. The
            // draft's own window replaces this only when both ends are given and WindowTo is after
            // WindowFrom.
            if (Draft.WindowFrom != null && Draft.WindowTo != null && Draft.WindowTo.Value.Date > Draft.WindowFrom.Value.Date) { From = Draft.WindowFrom.Value.Date; To = Draft.WindowTo.Value.Date; }
            // A window over 399 days is cut to 399 days from From. Warnings are added only while
            // the draft holds fewer than 20 of them.
            if ((To - From).TotalDays > 399) { To = From.AddDays(399); if (Draft.Warnings != null && Draft.Warnings.Count < 20) Draft.Warnings.Add("The load was checked for the first 399 days."); }
            if (People.Count > MaxCheckedPeople && Draft.Warnings != null && Draft.Warnings.Count < 20) Draft.Warnings.Add("The load was calculated for " + MaxCheckedPeople + " of the " + People.Count + " people affected.");
            // Both reads share the turn's cache. Only After carries the task changes and capacity
            // changes, so the difference between the two reads is the draft's effect.
            RaOptions Before = new RaOptions { Cache = S.Cache }, After = new RaOptions { TaskDates = Changed, CapacityChanges = Capacities, Cache = S.Cache };
            List<string> Taken = Enumerable.ToList(Enumerable.Take(People, MaxCheckedPeople));
            HashSet<string> Done = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // A workgroup's members are read together through the group, and each person is reported once.
            Dictionary<string, List<string>> GroupMembers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            // Member lists are fetched once per recorded group, before the loop, rather than once
            // for each person.
            foreach (string g in Groups) { List<string> Members = new List<string>(); All.GetClanUsers(g, Members, false, false); GroupMembers[g] = Members; }
            foreach (string sPerson in Taken)
            {
                if (Done.Contains(sPerson)) continue;
                string row = sPerson;
                List<string> rowMembers = new List<string> { sPerson };
                // A person in a recorded group is read through that group, together with its other
                // members that are in Taken and not yet done. For example, with group G having
                // members a, b and c and Taken = [a, b, x]: a reads G for a and b, b is then
                // skipped, and x is read alone. The first matching group is used.
                foreach (KeyValuePair<string, List<string>> g in GroupMembers) if (Enumerable.Contains(g.Value, sPerson, StringComparer.OrdinalIgnoreCase)) { row = g.Key; rowMembers = Enumerable.ToList(Enumerable.Where(g.Value, delegate(string m) { return Enumerable.Contains(Taken, m, StringComparer.OrdinalIgnoreCase) && !Done.Contains(m); })); break; }
                foreach (string m in rowMembers) Done.Add(m);
                Done.Add(sPerson);
                try
                {
                    // Both reads use weekly periods and no scope. Hidden people are handled in
                    // AddPersonChanges by blanking their names. An ArgumentException skips only
                    // this row, and the other rows still run.
                    List<RaUserPeriod> B = Enumerable.ToList(Ra.GetUserPeriods(row, From, To, RaData.TIMEPERIOD.WEEK, false, null, Before).Rows);
                    List<RaUserPeriod> A = Enumerable.ToList(Ra.GetUserPeriods(row, From, To, RaData.TIMEPERIOD.WEEK, false, null, After).Rows);
                    foreach (string m in rowMembers) AddPersonChanges(Out, S, m, B, A, bAll);
                }
                catch (ArgumentException) { continue; }
            }
            return Out;
        }

        // Compares the weeks before and after for one person, emitting every week whose load or capacity changed, or every week when asked for all.
        static void AddPersonChanges(List<AiLoadChange> Out, TurnState S, string sPerson, List<RaUserPeriod> BAll, List<RaUserPeriod> AAll, bool bAll)
        {
            // Both lists are filtered to this person, and the Before rows are indexed by period
            // start. A week that exists only in the After read has nothing to compare and is
            // skipped.
            List<RaUserPeriod> B = Enumerable.ToList(Enumerable.Where(BAll, delegate(RaUserPeriod r) { return String.Equals(r.UserId, sPerson, StringComparison.OrdinalIgnoreCase); }));
            List<RaUserPeriod> A = Enumerable.ToList(Enumerable.Where(AAll, delegate(RaUserPeriod r) { return String.Equals(r.UserId, sPerson, StringComparison.OrdinalIgnoreCase); }));
            Dictionary<DateTime, RaUserPeriod> Before = Enumerable.ToDictionary(B, delegate(RaUserPeriod r) { return r.PeriodStart; }, delegate(RaUserPeriod r) { return r; });
            foreach (RaUserPeriod Row in A)
            {
                RaUserPeriod P;
                if (!Before.TryGetValue(Row.PeriodStart, out P)) continue;
                // Differences of 0.01 hours or less count as no change. For example, 38 before and
                // 38.005 after is unchanged unless bAll is set. CapacityBefore is filled only when
                // capacity changed. Otherwise it is null and readers fall back to CapacityHours.
                bool bCap = Math.Abs(Row.CapacityHours - P.CapacityHours) > 0.01;
                if (!bAll && !bCap && Math.Abs(Row.AllocatedHours - P.AllocatedHours) <= 0.01) continue;
                Out.Add(new AiLoadChange
                {
                    PersonId = sPerson, PersonName = S.Scope.CanSeeUser(sPerson) ? Row.UserName : "", NameHidden = !S.Scope.CanSeeUser(sPerson),
                    PeriodStart = Row.PeriodStart, CapacityHours = Row.CapacityHours, CapacityBefore = bCap ? (double?)P.CapacityHours : null,
                    LoadBefore = P.AllocatedHours, LoadAfter = Row.AllocatedHours
                });
            }
        }

        // Read-only what-if of one lever: a task's planned hours, or who does it, or a person's working hours for a window.
        // No row is changed: the rows are the people's weeks with and without the lever.
        AiProviderResult QueryWhatIf(AiProviderRequest Req, AiToolContext ctx)
        {
            // Checks that exactly one lever is given, turns it into a one-task or capacity-only
            // AiScheduleDraft, and runs ComputeWhatIf with bAll so every week is reported. Rows
            // are sorted with the most overloaded first, and over-capacity weeks are counted from
            // the current week on.
            TurnState S = StateOf(ctx);
            RaData Ra = NewRa(ctx);
            string sTaskId = Text(Req, "TaskId");
            string sMove = Text(Req, "MoveToUser");
            string sHours = Text(Req, "Hours");
            string sCapUser = Text(Req, "CapacityUser");
            string sFactor = Text(Req, "CapacityFactor");
            string sFrom = Text(Req, "From");
            string sTo = Text(Req, "To");
            // The != between the two tests makes the task lever need exactly one of MoveToUser and
            // Hours. TaskId with both, or with neither, is not a lever. The capacity lever needs
            // all four of its fields and none of the task fields.
            bool bTaskLever = sTaskId.Length > 0 && ((sMove.Length > 0) != (sHours.Length > 0));
            bool bCapLever = sCapUser.Length > 0 && sFactor.Length > 0 && sFrom.Length > 0 && sTo.Length > 0 && sTaskId.Length == 0 && sMove.Length == 0 && sHours.Length == 0;
            if (!bTaskLever && !bCapLever) throw new AiToolError("ResourceLoadWhatIf takes one lever: TaskId with MoveToUser, TaskId with Hours, or CapacityUser with CapacityFactor, From and To.");
            // One lever per call: a model that passes several would otherwise learn nothing about any of them.
            if (bTaskLever && (sCapUser.Length > 0 || sFactor.Length > 0 || sFrom.Length > 0 || sTo.Length > 0)) throw new AiToolError("Give one lever only: a task lever (TaskId with MoveToUser or Hours) or a capacity lever (CapacityUser, CapacityFactor, From, To), not both.");
            RaOptions Before = new RaOptions { Cache = S.Cache };
            AiScheduleDraft Draft = new AiScheduleDraft();
            StringBuilder Lever = new StringBuilder();
            // The start of the current week. It is used to give a dateless task a span and to
            // choose which weeks count toward the over-capacity facts.
            DateTime Current = AiToolSet.CurrentWeekStart(ctx, null);
            if (bTaskLever)
            {
                RaTaskLoad Task = Ra.GetTaskLoad(sTaskId, Before);
                // The task must exist, be in a project in scope, pass TaskVisible, and be among
                // the visible project task ids. Each failure gives the same message.
                if (Task == null || !S.Scope.CanSeeProject(Task.ProjectId) || !TaskVisible(ctx, sTaskId) || !AiToolSet.VisibleProjectTaskIds(ctx, new List<string> { sTaskId }).Contains(sTaskId)) throw new AiToolError("No task has that TaskId. Get the id from find_entities or query on ProjectTasks.");
                bool bPercent;
                double dLogged;
                // TaskFacts runs before the checks below so the percentage flag and the logged
                // hours are ready for them. The checks then refuse summary, complete,
                // percentage-assigned and no-remaining-hours tasks, in that order.
                TaskFacts(ctx, sTaskId, out bPercent, out dLogged);
                if (Task.IsSummary) throw new AiToolError("That task is a summary task: it has no hours of its own. Pick one of its subtasks.");
                if (Task.PercentComplete >= 100) throw new AiToolError("That task is complete: it has no load to change.");
                if (bPercent) throw new AiToolError("That task is assigned by percentage, which this what-if does not model.");
                if (Task.RemainingHours <= 0) throw new AiToolError("That task has no remaining hours, so it carries no load.");
                // The task keeps its dates: a date before 1970 counts as none, the rest are read in the user's time zone.
                Func<DateTime?, DateTime?> Date = delegate(DateTime? d) { return d == null || d.Value.Year < 1970 ? (DateTime?)null : ctx.ToUserZone(d.Value); };
                AiScheduleTask ST = new AiScheduleTask { TaskId = sTaskId, TaskName = Task.TaskName, ProjectId = Task.ProjectId ?? "", OldStart = Date(Task.StartDate), OldFinish = Date(Task.FinishDate) };
                // A task with neither date is given the current week plus 28 days as its span, so
                // ComputeWhatIf still has dates to build its window from.
                if (ST.OldStart == null && ST.OldFinish == null) { ST.OldStart = Current; ST.OldFinish = Current.AddDays(28); }
                Draft.Tasks.Add(ST);
                if (sMove.Length > 0)
                {
                    Person To1 = Resolve(ctx, sMove, true, true, S.Scope);
                    // The whole task goes to one id, which may be a workgroup. ComputeWhatIf then
                    // expands it to the group's members.
                    ST.ReassignTo = new List<string> { To1.Id };
                    // Counts the current shares not held by the target. For example, shares a and
                    // b with target b give 1, so no sentence is added, while shares a, b and c
                    // with target d give 3.
                    int nOthers = Enumerable.Count(Task.Shares, delegate(RaShare sh) { return !String.Equals(sh.UserId, To1.Id, StringComparison.OrdinalIgnoreCase); });
                    Lever.Append("Lever: the whole of the task goes to " + Show(ctx, To1.Name) + ".");
                    if (nOthers > 1) Lever.Append(" It was shared by " + nOthers + " other people; all of them lose it.");
                }
                else
                {
                    double d;
                    // Hours must be a finite number of 0 or more. 0 is allowed and takes away the
                    // task's whole load.
                    if (!double.TryParse(sHours, NumberStyles.Float, CultureInfo.InvariantCulture, out d) || d < 0 || Double.IsNaN(d) || Double.IsInfinity(d)) throw new AiToolError("Hours must be a number, 0 or more.");
                    ST.NewHours = d;
                    Lever.Append("Lever: the task's planned hours become " + d.ToString("0.##", CultureInfo.InvariantCulture) + ".");
                    // When the new planned hours are below the hours already logged, the note
                    // warns the model that remaining hours would be 0.
                    if (d > 0 && d < dLogged) Lever.Append(" That is below the " + dLogged.ToString("0.##", CultureInfo.InvariantCulture) + " hours already logged, so the remaining hours are 0, and Apply would refuse it.");
                    if (d == 0) Lever.Append(" The task's load is removed.");
                }
            }
            else
            {
                double dFactor;
                // The range is checked here before the value reaches ComputeWhatIf's clamp, so an
                // out-of-range factor is reported instead of being silently changed. Infinity
                // fails the upper bound.
                if (!double.TryParse(sFactor, NumberStyles.Float, CultureInfo.InvariantCulture, out dFactor) || Double.IsNaN(dFactor) || dFactor < 0 || dFactor > 3) throw new AiToolError("CapacityFactor must be a number from 0 to 3 (1.25 = a quarter more hours, 0 = away).");
                DateTime FromDay, ToDay;
                // From and To are text params here, so ParseDay takes its string path.
                if (!ParseDay(sFrom, out FromDay) || !ParseDay(sTo, out ToDay)) throw new AiToolError("From and To need dates such as 2026-03-02.");
                if (ToDay < FromDay) throw new AiToolError("To must not be before From.");
                Person P = Resolve(ctx, sCapUser, true, true, S.Scope);
                // ExpandCandidates wants a group id, so a person becomes a one-row expansion of themselves.
                List<string> People = P.IsGroup ? Ra.ExpandCandidates(P.Id, null, null, null, S.Scope, Before) : new List<string> { P.Id };
                // A workgroup with no visible members has no one to change, so it is an error
                // rather than an empty answer.
                if (People.Count == 0) throw new AiToolError("That workgroup has no members you may see.");
                // One capacity change is added for each member, all with the same window and
                // factor.
                foreach (string id in People) Draft.CapacityChanges.Add(new AiCapacityChange { PersonId = id, From = FromDay, To = ToDay, Factor = dFactor });
                Lever.Append("Lever: " + Show(ctx, P.Name) + (P.IsGroup ? " (" + People.Count + " members)" : "") + " works " + dFactor.ToString("0.##", CultureInfo.InvariantCulture) + " times the usual hours from " + FromDay.ToString("yyyy-MM-dd") + " to " + ToDay.ToString("yyyy-MM-dd") + ". Only capacity changes; the tasks keep their dates.");
            }
            List<AiLoadChange> CChanges = ComputeWhatIf(Draft, ctx, true);
            // CapacityBefore is null when capacity did not change, so the stored capacity is then
            // the current one.
            Func<AiLoadChange, double> CapB = delegate(AiLoadChange c) { return c.CapacityBefore ?? c.CapacityHours; };
            // Only weeks from the current week on count toward the over-capacity facts, while the
            // table below lists every week.
            List<AiLoadChange> Rows = Enumerable.ToList(Enumerable.Where(CChanges, delegate(AiLoadChange c) { return c.PeriodStart >= Current; }));
            int nOverBefore = Enumerable.Count(Rows, delegate(AiLoadChange c) { return AiToolSet.IsOverCapacity(c.LoadBefore, CapB(c)); });
            int nOverAfter = Enumerable.Count(Rows, delegate(AiLoadChange c) { return AiToolSet.IsOverCapacity(c.LoadAfter, c.CapacityHours); });
            DataTable T = new DataTable();
            T.Columns.Add("Person", typeof(string));
            T.Columns.Add("Period", typeof(DateTime));
            T.Columns.Add("Capacity", typeof(double));
            T.Columns.Add("CapacityBefore", typeof(double));
            T.Columns.Add("LoadBefore", typeof(double));
            T.Columns.Add("LoadAfter", typeof(double));
            T.Columns.Add("Status", typeof(string));
            // Most overloaded first: load minus capacity, descending, then period start, then
            // name. For example, a week at 45 hours against 40 (+5) comes before one at 30 against
            // 40 (-10). At most 400 rows are listed.
            foreach (AiLoadChange C in Enumerable.Take(Enumerable.ThenBy(Enumerable.ThenBy(Enumerable.OrderByDescending(CChanges, delegate(AiLoadChange c) { return c.LoadAfter - c.CapacityHours; }), delegate(AiLoadChange c) { return c.PeriodStart; }), delegate(AiLoadChange c) { return c.PersonName; }, StringComparer.OrdinalIgnoreCase), 400))
            {
                DataRow Row = T.NewRow();
                // People the scope hides appear as a fixed phrase. Everyone else is shown through
                // Show.
                Row["Person"] = C.NameHidden ? "(a person you cannot see)" : Show(ctx, C.PersonName);
                Row["Period"] = C.PeriodStart;
                Row["Capacity"] = Math.Round(C.CapacityHours, 2);
                Row["CapacityBefore"] = Math.Round(CapB(C), 2);
                Row["LoadBefore"] = Math.Round(C.LoadBefore, 2);
                Row["LoadAfter"] = Math.Round(C.LoadAfter, 2);
                // Under needs a load more than 0.01 below capacity. For example, 39.995 against 40
                // is Ok, not Under.
                Row["Status"] = AiToolSet.IsOverCapacity(C.LoadAfter, C.CapacityHours) ? "Over" : (C.LoadAfter < C.CapacityHours - 0.01 ? "Under" : "Ok");
                T.Rows.Add(Row);
            }
            // Omitted counts the rows cut by the 400-row limit, or 0 when there are fewer.
            AiProviderResult Out = new AiProviderResult { Table = T, Omitted = Math.Max(0, CChanges.Count - 400) };
            Out.Facts["over_capacity_before_total"] = nOverBefore;
            Out.Facts["over_capacity_after_total"] = nOverAfter;
            Lever.Append(" Nothing was changed: this is a prediction, not a permission check. Weeks from the current week on are counted over capacity.");
            Out.Note = Lever.ToString();
            return Out;
        }

        // Whether the task is assigned by percentage, and the hours already logged (stored in seconds), in one parameterised query.
        static void TaskFacts(AiToolContext ctx, string sTaskId, out bool bPercent, out double dLoggedHours)
        {
            // When no row is found, the defaults stand: not by percentage, nothing logged. The
            // first column is 1 when AssignPerc holds any text. ActualWork is in seconds, so 27000
            // becomes 7.5 hours.
            bPercent = false; dLoggedHours = 0;
            using (System.Data.OleDb.OleDbConnection C = new System.Data.OleDb.OleDbConnection(ctx.ConnectString))
            using (System.Data.OleDb.OleDbCommand Cmd = new System.Data.OleDb.OleDbCommand("SELECT CASE WHEN LEN(ISNULL(CAST(AssignPerc AS nvarchar(max)), '')) > 0 THEN 1 ELSE 0 END, ISNULL(ActualWork, 0) FROM ProjectTasks WHERE GUID = ?", C))
            {
                Cmd.Parameters.AddWithValue("p0", sTaskId);
                C.Open();
                using (System.Data.OleDb.OleDbDataReader Rd = Cmd.ExecuteReader()) if (Rd.Read()) { bPercent = Convert.ToInt32(Rd[0]) == 1; dLoggedHours = Convert.ToDouble(Rd[1], CultureInfo.InvariantCulture) / 3600.0; }
            }
        }

        /// <summary>
        /// Collects the User value of each id in the change, expanding workgroups to their members.
        /// Each distinct name is then replaced by its alias, longest first, so a name inside a
        /// longer one does not break the longer one's replacement.
        /// </summary>
        static string AliasWarning(AiToolContext ctx, string s, List<string> UserIds)
        {
            UserSet All = new BaseDataSet(ctx.TurnGv).GetGlobalUserSet(false);
            List<string> Names = new List<string>();
            foreach (string id in UserIds)
            {
                if (All.IsGroup(id))
                {
                    List<string> Members = new List<string>();
                    All.GetClanUsers(id, Members, false, false);
                    Names.AddRange(Enumerable.Select(Members, delegate(string m) { return All.GetValue(m, "User"); }));
                }
                else Names.Add(All.GetValue(id, "User"));
            }
            foreach (string sName in Enumerable.OrderByDescending(Enumerable.Distinct(Enumerable.Where(Names, delegate(string n) { return !String.IsNullOrEmpty(n); })), delegate(string n) { return n.Length; }))
                s = s.Replace(sName, ctx.AliasFor(sName));
            return s;
        }
    }
}
