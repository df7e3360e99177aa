/*
 * Builds proposal rows that change which users a project is assigned to, combines resource-load
 * results from registered providers, and creates and applies the chat's selection scope, which can
 * be one project, a list of task ids or a saved filter. AddProjectAssignmentRows runs once for
 * each operation and shares the Seen set across all of them. FinishProjectAssignment runs after
 * the rows exist and adds warnings and confirmation text to the same AiProposal. The scope
 * builders check visibility and count the rows in scope, and ApplyScope then stores the result in
 * ctx.Scope and ctx.SelectedRecords. ScopeFilters turns that stored scope into filter
 * dictionaries, which CountScope, ScopeTaskIds and TasksInScope pass to BuildWhere.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace cysafen
{
	public static partial class AiToolSet
	{
		/// <summary>
		/// Adds one AiProposalRow per target project, holding the old and new assignee id lists. A
		/// project that should be left alone still gets a row, with SkipReason set. A thrown
		/// AiToolError aborts the whole operation, and its message is prefixed with sAt.
		/// </summary>
		private static void AddProjectAssignmentRows(AiToolContext ctx, AiProposal P, int nIndex, string sAt, string sMode, object oValue, Dictionary<string, object> Scope, HashSet<string> Seen, bool bMgrRule, List<string> Phrases)
		{
			if (AiModelSet.HasExclusionFlag(ctx.ExclusionFlags, AiModelSet.EF_RESOURCES))
			{
				throw new AiToolError(sAt + ProjectResourcesOffText);
			}
			List<string> NewIds = new List<string>();
			List<string> notFound = new List<string>();
			Dictionary<string, string> resolved = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			// ResolveAssignees fills NewIds with resolved ids and notFound with unmatched entries.
			// Unmatched entries only produce the warning below, so the operation continues with
			// the ids that did resolve.
			ResolveAssignees(ctx, oValue, sMode, sAt, "project", NewIds, resolved, notFound);
			// Any mode other than "add" or "remove" gets the "set" wording.
			Phrases.Add(sMode == "add" ? "Assign users to projects" : sMode == "remove" ? "Unassign users from projects" : "Set who projects are assigned to");
			if (notFound.Count > 0)
			{
				P.Warnings.Add("Not found, so not assigned: " + string.Join(", ", notFound) + ".");
			}
			List<EntRow> rows = ReadEntityRows(ctx, "Projects", Scope, nIndex, "editing", "edits");
			if (rows.Count == 0)
			{
				throw new AiToolError(sAt + "no project was found. Use ids from find_entities.");
			}
			List<object> projectIds = rows.Select(r => (object)r.Id).ToList();
			// One parameterized query reads the manager of every target project, with one
			// placeholder per row. For example, three rows give "IN (?,?,?)". ISNULL turns a
			// missing manager into an empty string, so the manager rule below treats that project
			// as unmanaged.
			DataTable managers = Exec(ctx, "SELECT CAST(GUID AS nvarchar(36)) AS g, ISNULL(CAST(ManagerID AS nvarchar(36)), '') AS mg FROM Projects WHERE GUID IN (" + string.Join(",", rows.Select(x => "?")) + ")", projectIds);
			Dictionary<string, List<string>> current = ReadProjectAssignments(ctx, rows.Select(r => r.Id).ToList());
			List<string> allIds = current.Values.SelectMany(v => v).Concat(NewIds).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
			// Names are looked up for both current and new assignees so that both texts can show
			// names. An id missing from Names is treated below as a person the user cannot see.
			Dictionary<string, string> Names = ScopedUserNames(ctx, allIds);
			foreach (EntRow R in rows)
			{
				// The key is per project and Seen is shared by every operation of the proposal, so
				// a second operation touching the same project's assignment fails.
				if (!Seen.Add("Projects|Assignment|" + R.Id))
				{
					throw new AiToolError("Two operations change the Assignment of the same project. Combine them into one operation.");
				}
				List<string> oldIds = current[R.Id];
				// "set" replaces the list, "add" takes a case-insensitive union, and any other
				// mode removes NewIds from the old list. Example with old {A,B} and NewIds {B,C}:
				// set gives {B,C}, add gives {A,B,C}, remove gives {A}.
				List<string> newIds = sMode == "set"
					? NewIds.ToList()
					: sMode == "add"
						? oldIds.Union(NewIds, StringComparer.OrdinalIgnoreCase).ToList()
						: oldIds.Where(c => !NewIds.Contains(c, StringComparer.OrdinalIgnoreCase)).ToList();
				// The manager row is matched by GUID text, ignoring case. It is null when the
				// query did not return that project.
				DataRow manager = managers.Rows.Cast<DataRow>().FirstOrDefault(r => string.Equals(Convert.ToString(r["g"]), R.Id, StringComparison.OrdinalIgnoreCase));
				AiProposalRow row = new AiProposalRow
				{
					Entity = "Projects",
					TaskId = R.Id,
					TaskName = R.Name,
					ProjectId = R.ProjectId,
					ProjectName = R.ProjectName,
					Property = "Assignment",
					Modified = R.Modified,
					OperationIndex = nIndex,
					AssignMode = sMode,
					AssignOldIds = oldIds.ToList(),
					AssignNewIds = newIds
				};
				// An empty list is shown as "(everyone)" because a project with no assignees is
				// visible to all users.
				row.OldText = AssigneeText(ctx, oldIds, Names, "(everyone)");
				row.NewText = AssigneeText(ctx, newIds, Names, "(everyone)");
				// Counts removed ids whose names are not in Names. Example: old {A,H} and new {A},
				// with H missing from Names, appends "; removes 1 person you cannot see".
				int hiddenRemoved = oldIds.Except(newIds, StringComparer.OrdinalIgnoreCase).Count(i => !Names.ContainsKey(i));
				if (hiddenRemoved > 0)
				{
					row.NewText += "; removes " + hiddenRemoved.ToString() + " " + (hiddenRemoved == 1 ? "person" : "people") + " you cannot see";
				}
				// Skip reasons are checked in order: NeverAllowAi, then the manager rule, then no
				// change. The manager rule applies only when bMgrRule is set, the project has a
				// non-empty manager, and that manager is not ctx.UserId. Only rows that pass all
				// three checks reach the throwing checks.
				if (R.NeverAllowAi)
				{
					row.SkipReason = "project does not allow AI updates";
				}
				else if (bMgrRule && manager != null && Convert.ToString(manager["mg"]).Length > 0 && !string.Equals(Convert.ToString(manager["mg"]), ctx.UserId, StringComparison.OrdinalIgnoreCase))
				{
					row.SkipReason = "managed by another manager";
				}
				else if (SameIdSet(oldIds, newIds))
				{
					row.SkipReason = "already at that value";
				}
				else
				{
					// Going from some assignees to none would open the project to everyone. That
					// case throws for the whole operation instead of just skipping the row.
					if (oldIds.Count > 0 && newIds.Count == 0)
					{
						throw new AiToolError(sAt + "this would leave the project assigned to nobody, which means everyone can see it. Give who it is for.");
					}
					if (LocksOutSelf(ctx, newIds))
					{
						throw new AiToolError(sAt + SelfLockOutText);
					}
				}
				// Skipped rows are added too, so the proposal can show why each project was left
				// alone.
				P.Rows.Add(row);
			}
		}

		/// <summary>
		/// Does nothing unless at least one project-assignment row has WillChange set. Each warning
		/// is added once, confirmation is required, and the undo warning becomes the e-mail text,
		/// since sent e-mails cannot be recalled.
		/// </summary>
		private static void FinishProjectAssignment(AiToolContext ctx, AiProposal P)
		{
			const string VisibilityText = "Projects with no user assignments are visible to all users. If any users are assigned, the project is then only visible to those users.";
			const string EmailText = "Assigning users to a project, or removing them, may notify them by e-mail if they have project assignment e-mail turned on. Undo cannot recall e-mails that are sent.";
			List<AiProposalRow> changing = P.Rows.Where(r => r.Entity == "Projects" && r.Property == "Assignment" && r.WillChange).ToList();
			if (changing.Count == 0)
			{
				return;
			}
			if (!P.Warnings.Contains(VisibilityText))
			{
				P.Warnings.Add(VisibilityText);
			}
			if (!P.Warnings.Contains(EmailText))
			{
				P.Warnings.Add(EmailText);
			}
			P.NeedsConfirm = true;
			P.UndoWarning = EmailText;
			string confirm = EmailText;
			// A row whose old list is empty turns a project visible to all into one visible only
			// to its assignees. At most five such projects are named. Example: seven restricted
			// rows give five named sentences plus "2 more projects are restricted the same way."
			List<AiProposalRow> restricted = changing.Where(r => r.AssignOldIds.Count == 0).ToList();
			if (restricted.Count > 0)
			{
				Dictionary<string, string> names = ScopedUserNames(ctx, restricted.SelectMany(r => r.AssignNewIds).Distinct(StringComparer.OrdinalIgnoreCase).ToList());
				confirm += " " + VisibilityText;
				foreach (AiProposalRow row in restricted.Take(5))
				{
					confirm = confirm + " \"" + row.TaskName + "\" would then be visible only to " + AssigneeText(ctx, row.AssignNewIds, names, "(everyone)") + ".";
				}
				if (restricted.Count > 5)
				{
					confirm = confirm + " " + (restricted.Count - 5).ToString() + " more projects are restricted the same way.";
				}
			}
			P.ConfirmText = confirm + " Apply the change?";
		}

		/// <summary>
		/// The comparison is strictly greater than capacity plus LoadTolerance, so a load that
		/// exceeds capacity by no more than the tolerance is not over capacity.
		/// </summary>
		public static bool IsOverCapacity(double dAllocated, double dCapacity)
		{
			return dAllocated > dCapacity + LoadTolerance;
		}

		internal static List<AiLoadChange> CheckScheduleWithProviders(AiToolContext ctx, AiScheduleDraft Draft, List<string> Warnings)
		{
			List<IAiDataProvider> providers;
			// The provider list is copied under the lock so that the loop calls providers without
			// holding it.
			lock (Providers)
			{
				providers = Providers.ToList();
			}
			// Returns null when there is no provider, the user is unknown, there is no draft, or
			// the draft has no tasks and no capacity changes. Because && binds tighter than ||, an
			// empty task list alone does not stop the check when capacity changes exist.
			if (providers.Count == 0 || !ctx.bKnownUser || Draft == null || Draft.Tasks.Count == 0 && (Draft.CapacityChanges == null || Draft.CapacityChanges.Count == 0))
			{
				return null;
			}
			List<AiLoadChange> result = null;
			foreach (IAiDataProvider provider in providers)
			{
				List<AiLoadChange> changes;
				try
				{
					changes = provider.CheckSchedule(Draft, ctx);
				}
				catch (NotSupportedException)
				{
					continue;
				}
				catch (Exception)
				{
					if (Warnings.Count < MaxProposalWarnings)
					{
						Warnings.Add("The resource load could not be calculated.");
					}
					continue;
				}
				// Draft.Warnings is merged after each successful provider call, skipping
				// duplicates and stopping at the warning cap.
				if (Draft.Warnings != null)
				{
					foreach (string warning in Draft.Warnings)
					{
						if (Warnings.Count < MaxProposalWarnings && !Warnings.Contains(warning))
						{
							Warnings.Add(warning);
						}
					}
				}
				// Changes from all providers are concatenated without merging by person or period.
				// The result stays null if every provider returned null or failed.
				if (changes != null)
				{
					if (result == null)
					{
						result = new List<AiLoadChange>();
					}
					result.AddRange(changes);
				}
			}
			return result;
		}

		/// <summary>
		/// Changes must not be null, because Where throws on null. Only newly created overloads are
		/// listed, ranked by overrun (LoadAfter minus CapacityHours), largest first, with ties
		/// going to the earlier period. Example with capacity 40: a load of 50 ranks above a load
		/// of 45. The first ten are listed, and over_capacity_total counts all of them.
		/// </summary>
		internal static Dictionary<string, object> ResourcesPart(AiToolContext ctx, List<AiLoadChange> Changes)
		{
			List<AiLoadChange> overloads = Changes.Where(IsNewOverload)
				.OrderByDescending(c => c.LoadAfter - c.CapacityHours)
				.ThenBy(c => c.PeriodStart)
				.ToList();
			List<object> listed = new List<object>();
			foreach (AiLoadChange change in overloads.Take(10))
			{
				// A hidden name is never shown. When ExcludeUserNames is set, the person's alias
				// is used instead of the real name.
				string person = change.NameHidden ? "(a person you cannot see)" : ctx.ExcludeUserNames ? ctx.AliasFor(change.PersonName) : change.PersonName;
				listed.Add(new Dictionary<string, object>
				{
					{ "person", person },
					{ "period", change.PeriodStart.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) },
					{ "capacity_hours", Math.Round(change.CapacityHours, 2) },
					{ "load_before", Math.Round(change.LoadBefore, 2) },
					{ "load_after", Math.Round(change.LoadAfter, 2) }
				});
			}
			return new Dictionary<string, object>
			{
				{ "over_capacity", listed },
				{ "over_capacity_total", overloads.Count },
				{ "relieved_total", CountLoadEffects(Changes).Item1 }
			};
		}

		/// <summary>
		/// A period counts as a new overload when it is over capacity afterwards and its load rose
		/// by more than the tolerance. A period that was already over and got worse also counts.
		/// </summary>
		private static bool IsNewOverload(AiLoadChange c)
		{
			return IsOverCapacity(c.LoadAfter, c.CapacityHours) && c.LoadAfter > c.LoadBefore + LoadTolerance;
		}

		/// <summary>
		/// A period counts as relieved when it was over capacity before and its load fell by more
		/// than the tolerance, even if it is still over capacity afterwards.
		/// </summary>
		private static bool IsRelieved(AiLoadChange c)
		{
			return IsOverCapacity(c.LoadBefore, c.CapacityHours) && c.LoadAfter < c.LoadBefore - LoadTolerance;
		}

		/// <summary>
		/// A null list gives (0, 0). When FirstWeek is given, periods starting before it are
		/// ignored. A change can match neither test and then counts toward neither total.
		/// </summary>
		public static (int Relieved, int Created) CountLoadEffects(List<AiLoadChange> Changes, DateTime? FirstWeek = null)
		{
			int relieved = 0;
			int overloaded = 0;
			if (Changes == null)
			{
				return (0, 0);
			}
			foreach (AiLoadChange change in Changes)
			{
				if (FirstWeek.HasValue && change.PeriodStart < FirstWeek.Value)
				{
					continue;
				}
				if (IsRelieved(change))
				{
					relieved++;
				}
				if (IsNewOverload(change))
				{
					overloaded++;
				}
			}
			return (relieved, overloaded);
		}

		/// <summary>
		/// Null becomes empty, control characters become spaces, and double quotes become single
		/// quotes, so the quotes that NoteName adds stay balanced. The text is then trimmed and
		/// clipped. Example: A, a tab, then "B" becomes A 'B'.
		/// </summary>
		public static string CleanName(string s)
		{
			s = s ?? "";
			StringBuilder sb = new StringBuilder(s.Length);
			foreach (char ch in s)
			{
				sb.Append(char.IsControl(ch) ? ' ' : ch == '"' ? '\'' : ch);
			}
			return Clip(sb.ToString().Trim());
		}

		public static string NoteName(string s)
		{
			return "\"" + CleanName(s) + "\"";
		}

		/// <summary>
		/// Null means there is no scope, and callers then return empty or false. A project scope
		/// becomes a ProjectId equality filter. A filter scope returns a copy of its saved filters,
		/// so callers can append to it, as TasksInScope does. Every other task scope becomes an Id
		/// "in" filter over S.Ids.
		/// </summary>
		public static List<object> ScopeFilters(AiToolScope S)
		{
			if (S == null || S.IsNone)
			{
				return null;
			}
			if (S.Kind == "Project")
			{
				return new List<object>
				{
					new Dictionary<string, object> { { "field", "ProjectId" }, { "op", "=" }, { "value", S.ProjectId } }
				};
			}
			if (S.Source == "filter")
			{
				return S.Filters.ToList();
			}
			return new List<object>
			{
				new Dictionary<string, object> { { "field", "Id" }, { "op", "in" }, { "value", S.Ids.Cast<object>().ToList() } }
			};
		}

		/// <summary>
		/// Counts tasks and distinct projects in a single query. The result is false, with both
		/// counts at zero, when there is no scope, no context or an unknown user, and also when any
		/// exception occurs.
		/// </summary>
		public static bool CountScope(AiToolContext ctx, AiToolScope S, out int nTasks, out int nProjects)
		{
			nTasks = 0;
			nProjects = 0;
			List<object> filters = ScopeFilters(S);
			if (filters == null || ctx == null || !ctx.bKnownUser)
			{
				return false;
			}
			try
			{
				AiEntity tasks = GetEntity(ctx, "ProjectTasks");
				List<object> args = new List<object>();
				string where = BuildWhere(ctx, tasks, filters, args);
				DataTable counts = Exec(ctx, "SELECT COUNT(*), COUNT(DISTINCT " + tasks.Field("ProjectId").Expression + ") FROM " + tasks.From + " " + where, args);
				nTasks = Convert.ToInt32(counts.Rows[0][0], CultureInfo.InvariantCulture);
				nProjects = Convert.ToInt32(counts.Rows[0][1], CultureInfo.InvariantCulture);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the project's id and name only when the id matches GuidRx, the Projects entity
		/// is visible to ctx, and the row passes the entity's RowScope. Otherwise it returns null.
		/// </summary>
		private static string[] VisibleProject(AiToolContext ctx, string sProjectId)
		{
			if (!GuidRx.IsMatch(sProjectId ?? ""))
			{
				return null;
			}
			AiEntity projects = AiToolRegistry.VisibleTo(ctx).FirstOrDefault(x => x.Name == "Projects");
			if (projects == null)
			{
				return null;
			}
			// The project id goes into args before RowScope runs, so any parameters RowScope
			// appends follow it. This matches the order of the placeholders in the WHERE clause.
			List<object> args = new List<object> { sProjectId };
			string rowScope = projects.RowScope != null ? projects.RowScope(ctx.gv, ctx, args) : "";
			string idExpr = projects.Field("Id").Expression;
			string nameExpr = projects.Field("Name").Expression;
			DataTable found = Exec(ctx, "SELECT " + idExpr + ", " + nameExpr + " FROM " + projects.From + " WHERE " + idExpr + " = ?" + (rowScope.Length > 0 ? " AND " + rowScope : ""), args);
			if (found.Rows.Count == 0)
			{
				return null;
			}
			return new[] { Convert.ToString(found.Rows[0][0]), Convert.ToString(found.Rows[0][1]) };
		}

		public static bool SetSelectedProject(AiToolContext ctx, string sProjectId, bool bNote = false, string sOrigin = "")
		{
			// While a turn is running the scope is not changed, so the current turn keeps a stable
			// scope.
			if (ctx == null || ctx.bTurnRunning)
			{
				return false;
			}
			AiToolScope scope = BuildProjectScope(ctx, sProjectId, sOrigin);
			if (scope == null)
			{
				return false;
			}
			ApplyScope(ctx, scope, bNote);
			return true;
		}

		/// <summary>
		/// Accepts either a project id or a task id and returns the project id. It returns "" for
		/// an invalid id, a record that is not found, or any error.
		/// </summary>
		public static string ProjectIdOfRecord(AiToolContext ctx, string sRecordId)
		{
			if (ctx == null || !GuidRx.IsMatch(sRecordId ?? ""))
			{
				return "";
			}
			try
			{
				if (VisibleProject(ctx, sRecordId) != null)
				{
					return sRecordId;
				}
				AiEntity tasks = GetEntity(ctx, "ProjectTasks");
				List<object> args = new List<object>();
				string where = BuildWhere(ctx, tasks, new List<object>
				{
					new Dictionary<string, object> { { "field", "Id" }, { "op", "=" }, { "value", sRecordId } }
				}, args);
				DataTable found = Exec(ctx, "SELECT CAST(" + tasks.Field("ProjectId").Expression + " AS nvarchar(36)) FROM " + tasks.From + " " + where, args);
				return found.Rows.Count == 0 ? "" : Convert.ToString(found.Rows[0][0]);
			}
			catch (Exception)
			{
				return "";
			}
		}

		/// <summary>
		/// Returns at most nMax ids. On an error it returns the ids gathered so far, which may be
		/// none, instead of throwing.
		/// </summary>
		public static List<string> ScopeTaskIds(AiToolContext ctx, int nMax)
		{
			List<string> ids = new List<string>();
			List<object> filters = ScopeFilters(ctx.Scope);
			if (filters == null)
			{
				return ids;
			}
			try
			{
				AiEntity tasks = GetEntity(ctx, "ProjectTasks");
				List<object> args = new List<object>();
				string where = BuildWhere(ctx, tasks, filters, args);
				foreach (DataRow row in Exec(ctx, "SELECT TOP (" + nMax.ToString() + ") CAST(" + tasks.Field("Id").Expression + " AS nvarchar(36)) FROM " + tasks.From + " " + where, args).Rows)
				{
					ids.Add(Convert.ToString(row[0]));
				}
			}
			catch (Exception)
			{
			}
			return ids;
		}

		/// <summary>
		/// CapturedProjects is fixed at 1. The result of CountScope is ignored here, so a failed
		/// count leaves CapturedCount at zero.
		/// </summary>
		public static AiToolScope BuildProjectScope(AiToolContext ctx, string sProjectId, string sOrigin)
		{
			string[] project = VisibleProject(ctx, sProjectId);
			if (project == null)
			{
				return null;
			}
			AiToolScope scope = new AiToolScope
			{
				Kind = "Project",
				Source = "project",
				ProjectId = project[0],
				ProjectName = Clip(project[1]),
				Origin = sOrigin ?? ""
			};
			int nTasks, nProjects;
			CountScope(ctx, scope, out nTasks, out nProjects);
			scope.CapturedCount = nTasks;
			scope.CapturedProjects = 1;
			return scope;
		}

		/// <summary>
		/// Null or "None" gives the empty scope. A "Tasks" request with filters becomes a filter
		/// scope unless Snapshot is set, in which case the ids are used even when filters are
		/// present.
		/// </summary>
		public static AiToolScope BuildScope(AiToolContext ctx, AiScopeRequest R, out string sError)
		{
			sError = "";
			if (R == null || R.Kind == "None")
			{
				return AiToolScope.None();
			}
			if (R.Kind == "Project")
			{
				AiToolScope scope = BuildProjectScope(ctx, R.ProjectId, R.Origin);
				if (scope == null)
				{
					sError = "That project is not available to you.";
				}
				return scope;
			}
			if (R.Kind != "Tasks")
			{
				sError = "Unknown scope.";
				return null;
			}
			if (R.Filters != null && R.Filters.Count > 0 && !R.Snapshot)
			{
				return BuildFilterScope(ctx, R.Filters, R.FilterText, R.Origin, out sError);
			}
			return BuildTaskScope(ctx, R.Ids, R.Origin, R.Snapshot, out sError);
		}

		public static AiToolScope BuildTaskScope(AiToolContext ctx, IEnumerable<string> Ids, string sOrigin, bool bSnapshot, out string sError)
		{
			sError = "";
			// Ids are trimmed, kept only if they match GuidRx, and deduplicated ignoring case.
			// Example: {a, " a", "x"}, where a is a valid GUID and "x" is not, gives one id.
			List<string> ids = (Ids ?? new string[0])
				.Select(x => (x ?? "").Trim())
				.Where(x => GuidRx.IsMatch(x))
				.Distinct(StringComparer.OrdinalIgnoreCase)
				.ToList();
			if (ids.Count == 0)
			{
				sError = "No tasks were selected.";
				return null;
			}
			// The 500 limit is checked after deduplication, so repeated ids do not count against
			// it.
			if (ids.Count > 500)
			{
				sError = ids.Count.ToString() + " tasks are selected; the AI can start with at most 500. Filter the page first, or start from the filtered view.";
				return null;
			}
			List<string> visible;
			try
			{
				visible = VisibleTaskIds(ctx, ids);
			}
			catch (Exception)
			{
				sError = "The selection could not be checked. Try again.";
				return null;
			}
			// Ids the user cannot see are dropped silently. The method fails only when none of the
			// ids are visible.
			if (visible.Count == 0)
			{
				sError = "None of the selected tasks is available to you.";
				return null;
			}
			AiToolScope scope = new AiToolScope
			{
				Kind = "Tasks",
				Source = bSnapshot ? "snapshot" : "ids",
				Origin = sOrigin ?? "",
				Ids = visible
			};
			int nTasks, nProjects;
			CountScope(ctx, scope, out nTasks, out nProjects);
			scope.CapturedCount = nTasks;
			scope.CapturedProjects = nProjects;
			return scope;
		}

		public static AiToolScope BuildFilterScope(AiToolContext ctx, List<object> Filters, string sText, string sOrigin, out string sError)
		{
			sError = "";
			if (Filters == null || Filters.Count == 0)
			{
				sError = "The view has no filter to save.";
				return null;
			}
			AiToolScope scope = new AiToolScope
			{
				Kind = "Tasks",
				Source = "filter",
				Filters = Filters,
				FilterText = CleanName(sText),
				Origin = sOrigin ?? ""
			};
			// BuildWhere runs with a throwaway argument list only to validate the filters. An
			// AiToolError message from that run becomes sError.
			try
			{
				AiEntity tasks = GetEntity(ctx, "ProjectTasks");
				BuildWhere(ctx, tasks, Filters, new List<object>());
			}
			catch (AiToolError ex)
			{
				sError = ex.Message;
				return null;
			}
			int nTasks, nProjects;
			// Unlike the task and project scopes, a failed count is an error for a filter scope.
			if (!CountScope(ctx, scope, out nTasks, out nProjects))
			{
				sError = "The view could not be counted. Try again.";
				return null;
			}
			scope.CapturedCount = nTasks;
			scope.CapturedProjects = nProjects;
			return scope;
		}

		public static string SetSelectedTasks(AiToolContext ctx, IEnumerable<string> Ids, string sOrigin, bool bNote = false)
		{
			if (ctx == null || ctx.bTurnRunning)
			{
				return "The AI is still working. Try again in a moment.";
			}
			string error;
			AiToolScope scope = BuildTaskScope(ctx, Ids, sOrigin, false, out error);
			if (scope == null)
			{
				return error;
			}
			ApplyScope(ctx, scope, bNote);
			return "";
		}

		public static string SetFilterScope(AiToolContext ctx, List<object> Filters, string sText, string sOrigin, bool bNote = false)
		{
			if (ctx == null || ctx.bTurnRunning)
			{
				return "The AI is still working. Try again in a moment.";
			}
			string error;
			AiToolScope scope = BuildFilterScope(ctx, Filters, sText, sOrigin, out error);
			if (scope == null)
			{
				return error;
			}
			ApplyScope(ctx, scope, bNote);
			return "";
		}

		public static bool ClearScope(AiToolContext ctx, bool bNote = false)
		{
			if (ctx == null || ctx.bTurnRunning)
			{
				return false;
			}
			ApplyScope(ctx, AiToolScope.None(), bNote);
			return true;
		}

		/// <summary>
		/// Replaces the scope and the selected records. A task scope is shown as one record with an
		/// empty Id, named by the scope description.
		/// </summary>
		public static void ApplyScope(AiToolContext ctx, AiToolScope S, bool bNote)
		{
			ctx.Scope = S;
			ctx.SelectedRecords.Clear();
			if (S.Kind == "Project")
			{
				ctx.SelectedRecords.Add(new AiToolSelectedRecord { Type = "Projects", Id = S.ProjectId, Name = CleanName(S.ProjectName) });
			}
			else if (S.Kind == "Tasks")
			{
				ctx.SelectedRecords.Add(new AiToolSelectedRecord { Type = "ProjectTasks", Id = "", Name = AiToolScope.Describe(ctx, S).Description });
			}
			if (bNote)
			{
				ctx.AddProposalNote(NoteText(S));
			}
		}

		/// <summary>
		/// The note tells the model that earlier mentions of a selection no longer apply. A filter
		/// scope is named by its cleaned filter text, and an id scope by CapturedCount.
		/// </summary>
		public static string NoteText(AiToolScope S)
		{
			if (S == null || S.IsNone)
			{
				return "The user cleared the scope of this chat: nothing is selected now. Earlier mentions of a selection no longer apply.";
			}
			if (S.Kind == "Project")
			{
				return "The user changed the scope of this chat: the selected project is now " + NoteName(S.ProjectName) + ". Earlier mentions of a selection no longer apply.";
			}
			string what = S.Source == "filter" ? "the tasks matching " + NoteName(S.FilterText) : S.CapturedCount.ToString() + " selected tasks";
			return "The user changed the scope of this chat: it is now " + what + ". 'These tasks' means them; call get_selection to read them. Earlier mentions of a selection no longer apply.";
		}

		/// <summary>
		/// Queries in chunks of 500 ids. It keeps the input order and casing and drops ids the
		/// query did not return. Example: 1200 ids give three queries of 500, 500 and 200.
		/// </summary>
		public static List<string> VisibleTaskIds(AiToolContext ctx, List<string> Ids)
		{
			List<string> visible = new List<string>();
			if (Ids.Count == 0)
			{
				return visible;
			}
			AiEntity tasks = GetEntity(ctx, "ProjectTasks");
			for (int start = 0; start < Ids.Count; start += 500)
			{
				List<string> chunk = Ids.Skip(start).Take(500).ToList();
				List<object> args = new List<object>();
				string where = BuildWhere(ctx, tasks, new List<object>
				{
					new Dictionary<string, object> { { "field", "Id" }, { "op", "in" }, { "value", chunk.Cast<object>().ToList() } }
				}, args);
				DataTable found = Exec(ctx, "SELECT CAST(" + tasks.Field("Id").Expression + " AS nvarchar(36)) FROM " + tasks.From + " " + where, args);
				HashSet<string> Seen = new HashSet<string>(found.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[0])), StringComparer.OrdinalIgnoreCase);
				visible.AddRange(chunk.Where(x => Seen.Contains(x)));
			}
			return visible;
		}

		/// <summary>
		/// Each chunk of 400 ids is added as an Id "in" filter to a copy of the scope filters, so
		/// the saved filters are left unchanged. With no scope the result is empty. The set holds
		/// ids as the query returned them and compares them ignoring case.
		/// </summary>
		public static HashSet<string> TasksInScope(AiToolContext ctx, IEnumerable<string> TaskIds)
		{
			HashSet<string> inScope = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			List<object> filters = ScopeFilters(ctx.Scope);
			if (filters == null)
			{
				return inScope;
			}
			List<string> ids = TaskIds.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
			AiEntity tasks = GetEntity(ctx, "ProjectTasks");
			for (int start = 0; start < ids.Count; start += 400)
			{
				List<string> chunk = ids.Skip(start).Take(400).ToList();
				List<object> chunkFilters = filters.ToList();
				chunkFilters.Add(new Dictionary<string, object> { { "field", "Id" }, { "op", "in" }, { "value", chunk.Cast<object>().ToList() } });
				List<object> args = new List<object>();
				string where = BuildWhere(ctx, tasks, chunkFilters, args);
				foreach (DataRow row in Exec(ctx, "SELECT CAST(" + tasks.Field("Id").Expression + " AS nvarchar(36)) FROM " + tasks.From + " " + where, args).Rows)
				{
					inScope.Add(Convert.ToString(row[0]));
				}
			}
			return inScope;
		}
	}
}
