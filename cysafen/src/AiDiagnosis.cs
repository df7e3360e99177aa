//-----------------------------------------------------------------------------
// AiDiagnosis.cs
// The drivers of a project's finish: the tasks the plan itself says the finish
// depends on, what holds them, who is on them, and whether the people's current
// weeks leave room for them.
//
// Answers one question, "What is driving this project's finish?", in one read of
// the stored plan plus, only when needed, one aggregate load query per person on
// the chain. It produces numbers: the critical path, the near-critical tasks,
// the leads and lags on the chain itself, the people on it, and the weeks that
// leave them no room. The model judges and writes from these figures only.
//-----------------------------------------------------------------------------
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace cysafen
{
	internal static class AiDiagnosis
	{
		// One fetch per person on the chain; further people are named, not fetched.
		public const int MaxAssigneeCalls = 30;
		// How many weeks a fetch may ask for.
		public const int MaxWindowWeeks = 156;

		// What gets kept and shown.
		public const int MaxCriticalPath = 15;
		public const int MaxNearCritical = 10;
		public const int MaxDrivers = 5;
		public const int MaxLagLinks = 10;
		public const int MaxWaiting = 10;
		public const int MaxFree = 10;
		public const int MaxTeam = 10;

		// Float below this counts as none.
		private const double FloatEps = 0.001;

		private const string ModelText = "planned-hours schedule model";

		// What a person who may not be named is shown as.
		private const string HiddenPerson = "(a person you cannot see)";

		public static int TaskReads;

		//-----------------------------------------------------------------
		// Fetch
		//-----------------------------------------------------------------

		// Tasks, links, the open assignments and the people resolved, from one read
		// of the stored plan.
		public static AiDiagnosisGraph ReadGraph(AiToolContext ctx, string sProjectId)
		{
			return AiToolSet.ReadDiagnosisGraph(ctx, sProjectId);
		}

		//-----------------------------------------------------------------
		// Figures
		//-----------------------------------------------------------------

		public static DiagnosisResult Build(AiToolContext ctx, AiDiagnosisGraph G, AiDiagnosisOptions Opt)
		{
			Opt = Opt ?? new AiDiagnosisOptions();
			DiagnosisResult R = new DiagnosisResult
			{
				ProjectId = G.ProjectId,
				ProjectName = G.ProjectName,
				AssignmentsWithheld = G.AssignmentsWithheld,
				AsOf = (Opt.Today ?? ctx.ToUserZone(DateTime.Now)).Date,
			};
			R.CurrentWeekStart = AiToolSet.CurrentWeekStart(ctx, R.AsOf);

			// The plan's own numbers, computed by the same engine the grid uses.
			CriticalPathCalculator.CpmResult C = AiProposalImpact.Run(G.G);
			if (C.Error != null)
			{
				R.Error = C.Error;

				return R;
			}

			R.LengthHours = C.LengthHours;

			// No task with float: the project is a single chain.
			R.SingleChain = G.G.Nodes.Count > 0
				&& G.G.Nodes.Keys.All(k => Float(C, k) < FloatEps);

			foreach (KeyValuePair<string, AiProposalImpact.Node> P in G.G.Nodes)
			{
				AiProposalImpact.Node N = P.Value;
				AiDiagTaskFacts F;

				if (!G.Facts.TryGetValue(P.Key, out F))
					F = new AiDiagTaskFacts { DisplayName = AiProposalImpact.CleanName(N.Name), Visible = true };

				CriticalPathCalculator.CpmDates D;
				C.Dates.TryGetValue(P.Key, out D);

				double dblFloat = Float(C, P.Key);
				// In a single chain every task is critical, even one that C.Critical does not
				// list.
				bool bCritical = R.SingleChain || C.Critical.Contains(P.Key);

				AiDiagTask T = new AiDiagTask
				{
					Id = P.Key,
					Name = F.Visible ? N.Name : null,
					DisplayName = F.DisplayName,
					Hours = N.Dur / 3600.0,
					ActualHours = Math.Max(0, N.Actual) / 3600.0,
					RemainingHours = F.RemainingHours,
					FloatDays = dblFloat,
					Critical = bCritical,
					NearCritical = !bCritical && dblFloat <= 2.0,
					EarlyStart = D != null ? D.EarlyStart : DateTime.MinValue,
					Start = F.Start,
					Finish = F.Finish,
					Completed = F.Completed,
					Summary = F.Summary,
					ByPercent = F.ByPercent,
					Visible = F.Visible,
					AssignedUnresolved = F.AssignedUnresolved,
					SortName = N.Name ?? "",
					Assigned = F.Assigned.Select(e => new AiDiagPerson
						{
							Id = e.Id,
							DisplayName = e.DisplayName,
							IsGroup = e.IsGroup,
							Resolved = e.Resolved,
						}).ToList(),
				};

				R.Tasks.Add(T);
			}

			// Earliest start first, a name to break ties, then the id.
			R.Tasks = R.Tasks
				.OrderBy(t => t.EarlyStart)
				.ThenBy(t => t.SortName, StringComparer.OrdinalIgnoreCase)
				.ThenBy(t => t.Id, StringComparer.Ordinal)
				.ToList();

			foreach (AiDiagTask T in R.Tasks) R.TaskById[T.Id] = T;

			foreach (AiDiagTask T in R.Tasks.Where(t => t.Critical))
			{
				AiProposalImpact.Node N = G.G.Nodes[T.Id];

				// Every link between two critical tasks, not just the first: two links
				// may join the same pair (FS and SS), and each is judged alone.
				for (int i = 0; i < N.Succ.Count; i++)
				{
					AiProposalImpact.Ent E = N.Succ[i];
					AiDiagTask Succ;

					if (R.TaskById.TryGetValue(E.Id, out Succ) && Succ.Critical)
					{
						// EntIndex keeps the link's position in the predecessor's successor list,
						// and Raw holds only this one link serialized.
						bool bDriving = IsDriving(C, G.G.Nodes[Succ.Id], T.Id, Succ.Id, E);
						string sRaw = AiProposalImpact.Serialize(new List<AiProposalImpact.Ent> { E });

						R.Links.Add(new AiDiagLink
						{
							PredecessorId = T.Id,
							SuccessorId = Succ.Id,
							LinkType = E.Type,
							LagDays = E.Lag,
							EntIndex = i,
							Raw = sRaw,
							Driving = bDriving,
						});
					}
				}
			}

			BuildTeam(R, G);

			// Withheld assignments stop here, before any load query is made.
			if (G.AssignmentsWithheld)
				return R;

			if (Opt.SkipResources)
			{
				R.ResourcesSkipped = true;

				return R;
			}

			BuildResources(ctx, G, R, Opt);

			return R;
		}

		private static double Float(CriticalPathCalculator.CpmResult C, string sKey)
		{
			double dbl;

			return C.FloatDays.TryGetValue(sKey, out dbl) ? dbl : 0;
		}

		// A link between two critical tasks that drives it: neither task has float,
		// and the successor starts where the rule for the link type puts it, within
		// the float tolerance.
		private static bool IsDriving(CriticalPathCalculator.CpmResult C, AiProposalImpact.Node SuccNode,
			string sPred, string sSucc, AiProposalImpact.Ent E)
		{
			if (Float(C, sPred) >= FloatEps || Float(C, sSucc) >= FloatEps) return false;

			CriticalPathCalculator.CpmDates DP, DS;
			if (!C.Dates.TryGetValue(sPred, out DP) || !C.Dates.TryGetValue(sSucc, out DS)) return false;

			// The lag in days; the successor's duration clamped to the range of an int.
			TimeSpan LagSpan = TimeSpan.FromDays(E.Lag);
			// Negative durations count as zero, and anything above int.MaxValue seconds is clamped
			// so the cast to int cannot overflow.
			TimeSpan dur = TimeSpan.FromSeconds((int)Math.Min(int.MaxValue, Math.Max(0, SuccNode.Dur)));

			DateTime Needed;
			switch (E.Type)
			{
				case "SS": Needed = DP.EarlyStart + LagSpan; break;
				// FF: the successor must finish at the predecessor's early finish plus lag, so it
				// starts its own duration earlier. Example: finish at 17:00, lag 0, duration 8
				// hours gives 09:00.
				case "FF": Needed = DP.EarlyFinish + LagSpan - dur; break;
				// SF: the successor finishes at the predecessor's early start plus lag, so it
				// starts its own duration before that.
				case "SF": Needed = DP.EarlyStart + LagSpan - dur; break;
				// FS, and any type not named above, is judged by the FS rule.
				default: Needed = DP.EarlyFinish + LagSpan; break;
			}

			// The 0.001-day tolerance is about 86 seconds either way.
			return Math.Abs((DS.EarlyStart - Needed).TotalDays) < FloatEps;
		}

		private static void BuildTeam(DiagnosisResult R, AiDiagnosisGraph G)
		{
			// The open assignments: per person, the open tasks they are on, the ones
			// where theirs is the only name, and the hours left on those.
			//
			// Withheld means there were none to read, so no team is built.
			if (G.AssignmentsWithheld) return;

			Dictionary<string, AiDiagTeamPerson> dict = new Dictionary<string, AiDiagTeamPerson>(StringComparer.OrdinalIgnoreCase);

			foreach (AiDiagTask T in R.Tasks)
			{
				if (T.Completed || T.Summary) continue;

				// Sole means one name in the whole assignment, groups included. Only sole tasks
				// add to a person's remaining hours.
				bool bSole = T.Assigned.Count == 1;

				foreach (AiDiagPerson A in T.Assigned)
				{
					// The team is keyed by id, so groups and people known only by name are left
					// out. The resource pass below keys by name as well.
					if (A.IsGroup || A.Id.Length == 0) continue;

					AiDiagTeamPerson M;
					if (!dict.TryGetValue(A.Id, out M))
						dict[A.Id] = M = new AiDiagTeamPerson { Id = A.Id, DisplayName = A.DisplayName };

					// A task is counted once per person even when they are assigned to it twice.
					if (M.OpenTaskIds.Contains(T.Id, StringComparer.OrdinalIgnoreCase)) continue;

					M.OpenTaskIds.Add(T.Id);

					if (bSole)
					{
						M.SoleTaskIds.Add(T.Id);
						M.RemainingHours += T.RemainingHours;
					}
					else
						M.SharedTaskIds.Add(T.Id);

					if (T.Critical || T.NearCritical) M.CriticalTasks++;
				}
			}

			// The least remaining hours come first.
			R.Team = dict.Values
				.OrderBy(m => m.RemainingHours)
				.ThenBy(m => m.Id, StringComparer.Ordinal)
				.ToList();
		}

		//-----------------------------------------------------------------
		// Resources
		//-----------------------------------------------------------------

		// People on open tasks, in order; one aggregate load call per person whose
		// load is not already in hand for the window.
		private static void BuildResources(AiToolContext ctx, AiDiagnosisGraph G, DiagnosisResult R, AiDiagnosisOptions Opt)
		{
			IAiDataProvider Owner;
			AiProviderEntity Entity;
			AiToolSet.FindResourceLoadProvider(ctx, out Owner, out Entity);

			if (Owner == null)
			{
				R.ResourcesAbsent = true;
				R.ResourcesReason = "no resource data is available here";

				return;
			}

			List<AiDiagTask> Dated = R.Tasks.Where(t => t.Start.HasValue && t.Finish.HasValue).ToList();

			// Nothing to read: the plan is unset, not idle.
			if (Dated.Count == 0)
			{
				R.ResourcesAbsent = true;
				R.ResourcesReason = "no task has stored dates";

				return;
			}

			// One window for the project's open work from the current week on.
			DateTime FinishMax = Dated.Max(t => t.Finish.Value).Date;
			// The window runs 28 days past the latest stored finish.
			DateTime WindowTo = FinishMax.AddDays(28);

			if (WindowTo < R.CurrentWeekStart)
			{
				R.ResourcesPast = true;
				R.ResourcesReason = "every task is dated in the past";

				return;
			}

			// The window starts at the later of the earliest stored start and the current week,
			// snapped to a week start. It ends one week after the week holding WindowTo, so that
			// week is included.
			DateTime From = AiToolSet.WeekStartOf(ctx, new DateTime(
				Math.Max(Dated.Min(t => t.Start.Value).Date.Ticks, R.CurrentWeekStart.Ticks)));
			DateTime To = AiToolSet.WeekStartOf(ctx, WindowTo).AddDays(7);

			// The window is capped at 156 weeks, which is 1092 days, from From.
			if ((To - From).TotalDays > MaxWindowWeeks * 7.0)
				To = From.AddDays(MaxWindowWeeks * 7.0);

			R.WindowFrom = From;
			R.WindowTo = To;

			// The named people on open tasks, those on the chain or near it first,
			// then by remaining hours.
			Dictionary<string, Candidate> cand = new Dictionary<string, Candidate>(StringComparer.OrdinalIgnoreCase);

			foreach (AiDiagTask T in R.Tasks)
			{
				if (T.Completed || T.Summary) continue;

				foreach (AiDiagEntry A in FactsOf(G, T.Id).Assigned)
				{
					if (A.IsGroup || !A.InScope) continue;

					string sKey = PersonKey(A);
					Candidate K;

					if (!cand.TryGetValue(sKey, out K))
						cand[sKey] = K = new Candidate { Key = sKey, Id = A.Id, RawName = A.RawName, DisplayName = A.DisplayName };

					if (T.Critical || T.NearCritical) K.Priority = true;

					K.Remaining += T.RemainingHours;
				}
			}

			// People on or near the chain come first, then those with the most hours left, so the
			// call budget goes to them first.
			List<Candidate> Queue = cand.Values
				.OrderByDescending(k => k.Priority)
				.ThenByDescending(k => k.Remaining)
				.ThenBy(k => k.Key, StringComparer.Ordinal)
				.ToList();

			// The caller's facts are updated in place. Loads fetched here are kept for the next
			// run with the same object.
			AiResourceFacts Facts = Opt.ResourceFacts ?? new AiResourceFacts();

			// Read or reuse each person's load until the call budget or the time
			// runs out; the people after that are counted as left out.
			List<Candidate> Chosen = new List<Candidate>();
			int iCalled = 0;
			bool bBudget = false;
			bool bOver = false;
			bool bPartial = false;

			for (int iq = 0; iq < Queue.Count; iq++)
			{
				Candidate K = Queue[iq];

				// The call limit and ShouldStop are checked only when this person would need a
				// fetch. People already covered cost no call, so they are still taken after the
				// budget is spent.
				if (!bBudget && !Covers(Facts, K, From, To))
				{
					// bOver separates the call limit from the time limit, so the reason text can
					// name the right one.
					if (iCalled >= MaxAssigneeCalls) { bBudget = true; bOver = true; }
					else if (Opt.ShouldStop != null && Opt.ShouldStop()) { bBudget = true; }
				}

				if (bBudget && !Covers(Facts, K, From, To))
				{
					R.PeopleLeftOut++;

					// At most five names are kept. The reason text adds "and others" for the rest.
					if (R.LeftOutNames.Count < 5) R.LeftOutNames.Add(K.DisplayName);

					continue;
				}

				bool bWentOut;
				AiResourceFacts.PersonLoad L = EnsureLoad(ctx, Owner, Entity, Facts, K, From, To, out bWentOut);

				// The budget counts people, not requests. One person may need two gap fetches but
				// counts once here, while Facts.ProviderCalls counts each request.
				if (bWentOut) iCalled++;
				if (L.Partial) bPartial = true;

				// Refused people and groups are never added to Chosen, so they never reach the
				// overload or free-capacity lists.
				if (L.Refused || L.IsGroup) continue;

				Chosen.Add(K);
			}

			// Why the list does not cover everyone, condition by condition, so a run
			// over the call budget says so rather than sounding like the time limit.
			List<string> Why = new List<string>();

			if (R.PeopleLeftOut > 0)
			{
				Why.Add("the load was fetched for "
					+ (bOver ? MaxAssigneeCalls + " people" : iCalled + " people before the time limit")
					+ " and not for " + R.PeopleLeftOut + " more ("
					+ string.Join(", ", R.LeftOutNames)
					+ (R.PeopleLeftOut > R.LeftOutNames.Count ? " and others" : "") + ")");
			}

			if (bPartial) Why.Add("a person's load was cut (more rows than one call returns)");

			if (Why.Count > 0)
			{
				R.ResourcesPartial = true;
				R.ResourcesReason = string.Join("; ", Why);
			}

			// A person whose load was refused is hidden wherever they are named: the
			// tasks and the team.
			foreach (Candidate K in Queue)
			{
				AiResourceFacts.PersonLoad L;

				if (!Facts.People.TryGetValue(K.Key, out L) || !L.Refused) continue;

				string sHidden = HiddenPerson;

				foreach (AiDiagTask T in R.Tasks)
					foreach (AiDiagPerson A in T.Assigned)
						if (PersonKey(new AiDiagEntry { Id = A.Id, DisplayName = A.DisplayName }) == K.Key
							|| (A.Id.Length > 0 && A.Id == K.Id))
							A.DisplayName = sHidden;

				foreach (AiDiagTeamPerson M in R.Team)
					if (M.Id == K.Id) M.DisplayName = sHidden;
			}

			// A person's weeks from the current one on, within the window.
			Func<string, List<AiDiagWeek>> InWindow = key => Facts.People[key].Weeks.Values
				.Where(w => w.PeriodStart >= R.CurrentWeekStart && w.PeriodStart >= From && w.PeriodStart < To)
				.ToList();

			// Overload: per person and week over the gathered people.
			HashSet<string> OverKeys = new HashSet<string>(StringComparer.Ordinal);

			foreach (Candidate K in Chosen)
				foreach (AiDiagWeek W in InWindow(K.Key))
					if (AiToolSet.IsOverCapacity(W.Allocated, W.Capacity))
					{
						// Each entry is the person key and the week start, joined by "|".
						R.OverloadWeeks.Add(K.Key + "|" + W.PeriodStart.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
						OverKeys.Add(K.Key);
					}

			R.OverloadPeople = OverKeys.Count;

			// Findings: an open, dated task with a gathered person on it who has an
			// over-capacity week that overlaps the task's stored dates.
			HashSet<string> NearKeys = new HashSet<string>(Chosen.Select(k => k.Key), StringComparer.OrdinalIgnoreCase);

			foreach (AiDiagTask T in R.Tasks)
			{
				if (T.Completed || T.Summary || !T.Start.HasValue || !T.Finish.HasValue) continue;

				foreach (AiDiagEntry A in FactsOf(G, T.Id).Assigned)
				{
					if (A.IsGroup || !A.InScope) continue;

					string sKey = PersonKey(A);

					if (!NearKeys.Contains(sKey)) continue;

					// A week overlaps when it starts on or before the task's finish date and ends
					// on or after its start date, both ends inclusive.
					List<AiDiagWeek> Over = InWindow(sKey).Where(w =>
						AiToolSet.IsOverCapacity(w.Allocated, w.Capacity)
						&& w.PeriodStart <= T.Finish.Value.Date && w.PeriodEnd >= T.Start.Value.Date).ToList();

					if (Over.Count == 0) continue;

					R.OverloadFindings.Add(new AiDiagFinding
					{
						TaskId = T.Id,
						PersonId = A.Id,
						PersonKey = sKey,
						PersonName = Facts.People[sKey].DisplayName,
						Start = T.Start,
						Finish = T.Finish,
						RemainingHours = T.RemainingHours,
						ByPercent = T.ByPercent,
						Critical = T.Critical,
						NearCritical = T.NearCritical,
						Weeks = Over,
					});
				}
			}

			// Worst first, the task name breaking ties, ids last for stability.
			R.OverloadFindings = R.OverloadFindings
				.OrderByDescending(f => f.Worst)
				.ThenBy(f => R.TaskById[f.TaskId].SortName, StringComparer.OrdinalIgnoreCase)
				.ThenBy(f => f.TaskId, StringComparer.Ordinal)
				.ThenBy(f => f.PersonKey, StringComparer.Ordinal)
				.ToList();

			// Free capacity: people with a current week below capacity.
			foreach (Candidate K in Chosen)
			{
				// Any week in the window, from the current one on, with Free above zero counts.
				List<AiDiagWeek> Free = InWindow(K.Key).Where(w => w.Free > 0).ToList();

				if (Free.Count == 0) continue;

				R.FreeCapacity.Add(new AiDiagFree
				{
					PersonId = K.Id,
					PersonKey = K.Key,
					DisplayName = Facts.People[K.Key].DisplayName,
					FreeHours = Free.Sum(w => w.Free),
					Weeks = Free.Count,
					ByWeek = Free,
				});
			}

			R.FreeCapacity = R.FreeCapacity.OrderByDescending(f => f.FreeHours).ThenBy(f => f.PersonKey, StringComparer.Ordinal).ToList();
		}

		// The one identity a person has here: the id where there is one, else the
		// name. Prefixed, so a raw id that happens to look like "n:x" can never
		// merge a person with a name.
		private static string PersonKey(AiDiagEntry E)
		{
			return E.Id.Length > 0 ? E.Id : "n:" + E.DisplayName;
		}

		// Whether a person's load is already in hand for this window.
		private static bool Covers(AiResourceFacts Facts, Candidate K, DateTime From, DateTime To)
		{
			AiResourceFacts.PersonLoad L;

			if (!Facts.People.TryGetValue(K.Key, out L)) return false;

			// A refusal or a group counts as covered because there is nothing more to fetch, so
			// neither uses the budget. The To > From check rejects the empty MaxValue/MinValue
			// range that EnsureLoad starts with.
			return L.Refused || L.IsGroup || (L.To > L.From && L.From <= From && L.To >= To);
		}

		// The person's weekly load over the window, fetching only the weeks not
		// already in hand. A refusal is remembered, so the person is not asked for
		// again. bCalled tells whether the provider was actually called, which is
		// what the budget counts.
		private static AiResourceFacts.PersonLoad EnsureLoad(AiToolContext ctx, IAiDataProvider Owner,
			AiProviderEntity Entity, AiResourceFacts Facts, Candidate K, DateTime From, DateTime To, out bool bCalled)
		{
			bCalled = false;

			AiResourceFacts.PersonLoad L;

			if (!Facts.People.TryGetValue(K.Key, out L))
			{
				// From above To marks a person with no weeks held yet, and the L.To <= L.From
				// checks below rely on this.
				L = new AiResourceFacts.PersonLoad
				{
					DisplayName = K.DisplayName,
					From = DateTime.MaxValue,
					To = DateTime.MinValue,
				};

				Facts.People[K.Key] = L;
			}

			if (L.Refused || L.IsGroup) return L;

			// Only the weeks not already asked for.
			List<DateTime[]> Gaps = new List<DateTime[]>();

			// Only the ends of the window outside the held range are fetched. Example: held 1 Mar
			// to 29 Mar, window 15 Feb to 12 Apr gives two gaps, 15 Feb to 1 Mar and 29 Mar to 12
			// Apr. Each gap touches the held range, so their union stays one unbroken range.
			if (L.To <= L.From)
			{
				Gaps.Add(new[] { From, To });
			}
			else
			{
				if (From < L.From) Gaps.Add(new[] { From, L.From });
				if (To > L.To) Gaps.Add(new[] { L.To, To });
			}

			foreach (DateTime[] G in Gaps)
			{
				// A window that lies fully inside the held range gives an empty or reversed gap,
				// and it is skipped.
				if (G[1] <= G[0]) continue;

				AiProviderRequest Q = new AiProviderRequest { Entity = Entity };

				// The person's identifier, where known, else the name the assignments carry.
				Q.Params.Add(new AiProviderParam { Field = "User", Op = "=", Value = K.Id.Length > 0 ? K.Id : K.RawName });
				Q.Params.Add(new AiProviderParam { Field = "Period", Op = "=", Value = "week" });
				Q.Params.Add(new AiProviderParam { Field = "PeriodStart", Op = ">=", Value = G[0].ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) });
				// The range is half-open: a week starting on the gap's end date belongs to the
				// next gap or to the held range.
				Q.Params.Add(new AiProviderParam { Field = "PeriodStart", Op = "<", Value = G[1].ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) });

				bCalled = true;
				Facts.ProviderCalls++;

				AiProviderResult R;

				// A throw or an empty result marks the person refused and hides their name. It
				// returns at once, so any remaining gap is not asked for, and the mark stays in
				// Facts.
				try { R = Owner.Query(Q, ctx); }
				catch (Exception) { L.Refused = true; L.DisplayName = HiddenPerson; return L; }

				if (R == null || R.Table == null) { L.Refused = true; L.DisplayName = HiddenPerson; return L; }

				// A "Group" column marks the entity as a group. No weeks are read, and later runs
				// skip it.
				if (R.Table.Columns.Contains("Group")) { L.IsGroup = true; return L; }

				if (R.Omitted > 0) L.Partial = true;

				foreach (DataRow Row in R.Table.Rows)
				{
					// Rows without a DateTime PeriodStart are skipped and do not widen the held
					// range.
					if (!R.Table.Columns.Contains("PeriodStart") || !(Row["PeriodStart"] is DateTime))
						continue;

					DateTime dtStart = ((DateTime)Row["PeriodStart"]).Date;
					// The name from the User column is used only from the first row of a person
					// with no weeks yet, and only while the name is still the candidate's own. A
					// name already replaced, such as the hidden one, is kept.
					string sName = (L.Weeks.Count == 0 && R.Table.Columns.Contains("User") && Row["User"] != DBNull.Value
						&& Convert.ToString(Row["User"], CultureInfo.InvariantCulture).Length > 0 && L.DisplayName == K.DisplayName)
							? Convert.ToString(Row["User"], CultureInfo.InvariantCulture) : L.DisplayName;

					if (sName != L.DisplayName) L.DisplayName = sName;

					// Weeks are keyed by start date, so a week fetched again replaces the old row.
					L.Weeks[dtStart] = new AiDiagWeek
					{
						PeriodStart = dtStart,
						PeriodEnd = dtStart.AddDays(6),
						Allocated = Cell(R.Table, Row, "Allocated"),
						Capacity = Cell(R.Table, Row, "Capacity"),
						Free = Cell(R.Table, Row, "Free"),
					};
				}

				// The held range grows only after a gap's query succeeds, merging the gap into the
				// existing range.
				if (L.To <= L.From)
				{
					L.From = G[0];
					L.To = G[1];
				}
				else
				{
					L.From = G[0] < L.From ? G[0] : L.From;
					L.To = G[1] > L.To ? G[1] : L.To;
				}
			}

			return L;
		}

		private static double Cell(DataTable T, DataRow Row, string sColumn)
		{
			// A missing column, a null cell or a value that cannot be converted reads as 0.
			return T.Columns.Contains(sColumn) ? Num(Row[sColumn]) : 0;
		}

		private static AiDiagTaskFacts FactsOf(AiDiagnosisGraph G, string sId)
		{
			AiDiagTaskFacts F;

			return G.Facts.TryGetValue(sId, out F) ? F : new AiDiagTaskFacts();
		}

		private static double Num(object o)
		{
			if (o == null || o == DBNull.Value) return 0;

			try { return Convert.ToDouble(o, CultureInfo.InvariantCulture); }
			catch (Exception) { return 0; }
		}

		//-----------------------------------------------------------------
		// Wire shape
		// Numbers always; names only when assignments are not withheld.
		//-----------------------------------------------------------------

		private static double R2(double d)
		{
			return Math.Round(d, 2);
		}

		// The figures as the model reads them.
		public static Dictionary<string, object> Render(AiToolContext ctx, DiagnosisResult R)
		{
			var O = new Dictionary<string, object>
			{
				{ "project", R.ProjectName },
				{ "model", ModelText },
			};

			if (R.Error != null)
			{
				O["error"] = "The links between this project's tasks form a loop, so no critical path can be calculated. Fix the loop in the grid first.";

				return O;
			}

			O["critical_path_hours"] = R2(R.LengthHours);

			List<AiDiagTask> Critical = R.Tasks.Where(t => t.Critical).ToList();

			O["critical_task_count"] = Critical.Count;
			O["task_count"] = R.Tasks.Count;

			if (R.Tasks.Count == 0)
			{
				O["note"] = "This project has no tasks.";

				return O;
			}

			// Assignments withheld: no names, no people numbers, anywhere.
			bool bPeople = !R.AssignmentsWithheld;

			// Names appear only when the task is visible and assignments are not withheld.
			// Otherwise the "assigned" key is left out.
			Func<AiDiagTask, List<string>> Who = t => (t.Visible && bPeople && t.Assigned.Count > 0)
				? t.Assigned.Select(p => p.DisplayName).ToList() : null;

			// The chain itself, in chain order.
			List<object> CriticalRows = new List<object>();

			foreach (AiDiagTask T in Critical.Take(MaxCriticalPath))
			{
				var Row = new Dictionary<string, object>
				{
					{ "task", T.DisplayName },
					{ "hours", R2(T.Hours) },
					{ "share_pct", R.LengthHours > 0 ? Math.Round(T.Hours / R.LengthHours * 100, 1) : 0 },
				};

				List<string> A = Who(T);

				if (A != null) Row["assigned"] = A;

				CriticalRows.Add(Row);
			}

			O["critical_path"] = CriticalRows;

			// Tasks close to the chain; none when the project is a single chain.
			List<AiDiagTask> Near = R.SingleChain ? new List<AiDiagTask>()
				: R.Tasks.Where(t => t.NearCritical).OrderBy(t => t.FloatDays).ToList();

			if (!R.SingleChain)
			{
				O["near_critical"] = Near.Take(MaxNearCritical).Select(t => (object)new Dictionary<string, object>
				{
					{ "task", t.DisplayName },
					{ "float_days", R2(t.FloatDays) },
					{ "hours", R2(t.Hours) },
				}).ToList();
			}

			// The biggest tasks on the chain, largest first.
			O["drivers"] = Critical
				.Where(t => !t.Summary && t.Hours > 0)
				.OrderByDescending(t => t.Hours)
				.Take(MaxDrivers)
				.Select(t => (object)new Dictionary<string, object>
				{
					{ "task", t.DisplayName },
					{ "hours", R2(t.Hours) },
					{ "share_pct", R.LengthHours > 0 ? Math.Round(t.Hours / R.LengthHours * 100, 1) : 0 },
				}).ToList();

			// Lags on the chain: the waits that are not work.
			List<AiDiagLink> Lags = R.Links
				.Where(l => l.Driving && l.LagDays > 0)
				.OrderByDescending(l => l.LagDays)
				.ToList();

			O["lag_links"] = Lags.Take(MaxLagLinks).Select(l => (object)new Dictionary<string, object>
			{
				{ "from", R.TaskById[l.PredecessorId].DisplayName },
				{ "to", R.TaskById[l.SuccessorId].DisplayName },
				{ "type", l.LinkType },
				{ "lag_days", R2(l.LagDays) },
			}).ToList();

			// The totals count every row, while the lists above are capped.
			var Totals = new Dictionary<string, object>
			{
				{ "near_critical", Near.Count },
				{ "lag_links", Lags.Count },
			};

			var Notes = new List<string>
			{
				"Counts planned work hours along links; task dates, working days and calendars are not used, so this shows what holds the plan back, not finish dates.",
			};

			if (R.SingleChain) Notes.Add("No task has slack: the project is a single chain, or all its branches are equally long.");

			if (R.AssignmentsWithheld)
			{
				Notes.Add("Assignments are withheld for this credential, so no people, load or team figures are given.");
			}
			else
			{
				// The findings behind the people block, in one set so the totals and
				// the rows cannot disagree.
				List<AiDiagFinding> Waiting = R.OverloadFindings
					.Where(f => (f.Critical || f.NearCritical) && R.TaskById[f.TaskId].Visible)
					.ToList();

				if (R.ResourcesComputed || R.ResourcesPast)
				{
					// When every task is dated in the past, these lists are empty, because no load
					// was read.
					O["waiting_on_people"] = Waiting.Take(MaxWaiting).Select(f =>
					{
						// The worst week, the largest overshoot; earliest on ties.
						AiDiagWeek W = f.Weeks.OrderByDescending(w => w.Allocated - w.Capacity)
							.ThenBy(w => w.PeriodStart).First();

						return (object)new Dictionary<string, object>
						{
							{ "task", R.TaskById[f.TaskId].DisplayName },
							{ "person", f.PersonName },
							{ "week", W.PeriodStart.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) },
							{ "load", R2(W.Allocated) },
							{ "capacity", R2(W.Capacity) },
						};
					}).ToList();

					O["free_capacity"] = R.FreeCapacity.Take(MaxFree).Select(f => (object)new Dictionary<string, object>
					{
						{ "person", f.DisplayName },
						{ "free_hours", R2(f.FreeHours) },
						{ "weeks", f.Weeks },
					}).ToList();

					O["overload"] = new Dictionary<string, object>
					{
						{ "person_weeks", R.OverloadPersonWeeks },
						{ "people", R.OverloadPeople },
					};

					Totals["waiting_on_people"] = Waiting.Count;
					Totals["free_capacity"] = R.FreeCapacity.Count;

					Notes.Add("waiting_on_people is a signal from stored dates and weekly load (weeks from the current one on), not a recomputed finish.");

					if (R.ResourcesPast) Notes.Add("Every task is dated in the past, so no current load is reported.");

					if (R.ResourcesPartial) Notes.Add("Not complete: " + R.ResourcesReason + ", so the load figures cover only the people fetched.");
				}
				else if (R.ResourcesAbsent)
				{
					Notes.Add("Resource figures are not available: " + R.ResourcesReason + ".");
				}

				// Everyone on open tasks: the open, sole and critical-task counts and
				// the hours left on their sole tasks.
				O["team"] = new Dictionary<string, object>
				{
					{ "assignees", R.Assignees },
					{ "people", R.Team.Take(MaxTeam).Select(m => (object)new Dictionary<string, object>
					{
						{ "person", m.DisplayName },
						{ "open_tasks", m.OpenTaskIds.Count },
						{ "sole_tasks", m.SoleTaskIds.Count },
						{ "remaining_hours", R2(m.RemainingHours) },
						{ "critical_tasks", m.CriticalTasks },
					}).ToList() },
				};

				Totals["team"] = R.Assignees;
			}

			O["totals"] = Totals;
			O["single_chain"] = R.SingleChain;

			O["omitted"] = new Dictionary<string, object>
			{
				{ "critical_path", Math.Max(0, Critical.Count - MaxCriticalPath) },
				{ "near_critical", Math.Max(0, Near.Count - MaxNearCritical) },
			};

			O["note"] = string.Join(" ", Notes);

			return O;
		}

		// One person on open tasks: their identity, whether they are on the chain
		// or near it, and the hours left on their tasks.
		private class Candidate
		{
			public string Key;
			public string Id;
			public string RawName;
			public string DisplayName;
			public bool Priority;
			public double Remaining;
		}
	}
}
