/*
 * Produces a short list of schedule ideas for one or more projects. Faster ideas come from zeroing
 * a driving lag or shortening a critical task on a copied graph and rebuilding the diagnosis.
 * People ideas come from asking the reassignment and schedule-check providers about moving work or
 * adding capacity. A single project takes the RunSingle path, which also honours a goal, while
 * several projects take the portfolio path with a shared capacity list. One Clock runs through
 * every loop, and any loop that finds the budget spent sets a shared stopped flag instead of
 * failing. The ranked lists are then cut back until their serialized JSON fits the character
 * limits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace cysafen
{
    /// <summary>
    /// "What could this plan become?" : a short list of ideas, each carrying the figure
    /// that would produce it, the change that does it, and what it assumes.
    /// <para>Faster ideas remove a driving lag, or give the advisory figure for a critical
    /// task done in less time.  People ideas hand a task to someone free, ask for more
    /// capacity, or release a person.  Every figure comes from running the diagnosis
    /// pipeline on a copy of the project with the change made, so saves_hours and
    /// critical_path_hours are read against one model.</para>
    /// <para>Savings are in critical-path hours; people ideas count person-weeks over
    /// capacity relieved or created, and people released.</para>
    /// </summary>
    internal static class AiIdeaEngine
    {
        /// <summary>
        /// Elapsed seconds after which every loop stops early. Clock reads this static field on
        /// each check, so changing it affects any clock already running.
        /// </summary>
        public static double BudgetSeconds = 45;

        /// <summary>
        /// Cap on how many items of one kind are tried: eligible driving lags, critical tasks to
        /// shorten, overload findings to reassign, people for capacity, and team members for
        /// release.
        /// </summary>
        public const int MaxPerKind = 12;
        /// <summary>
        /// Number of ideas kept in each shown list (faster, relieves_overload, fewer_people,
        /// capacity) before the size fitting trims further.
        /// </summary>
        public const int MaxIdeas = 5;
        /// <summary>
        /// Upper bound on the greedy lag trims GoalSeek commits in one goal plan.
        /// </summary>
        public const int MaxGoalSteps = 6;
        /// <summary>Below this an idea is not worth the reader's time, so it is not shown.</summary>
        public const double MinSavingHours = 1;
        /// <summary>A stated fraction, not a recommendation.</summary>
        public const double ShortenFactor = 0.75;
        /// <summary>
        /// A team member with more open tasks than this is reported as not releasable rather than
        /// scored.
        /// </summary>
        public const int MaxReleaseTasks = 8;

        /// <summary>
        /// Bound on the serialized length of the whole result. The faster list alone is first held
        /// to MaxFasterChars.
        /// </summary>
        public const int MaxResultChars = 14000;
        public const int MaxFasterChars = 7000;
        /// <summary>
        /// Team members whose DisplayName is exactly this text are skipped by ReleaseIdeas.
        /// </summary>
        private const string HiddenPerson = "(a person you cannot see)";
        /// <summary>
        /// Counts pipeline Build runs spent scoring lag trims, shortenings and goal steps.
        /// LastPeopleScoreCount counts ScoreDraft calls. Both are reset at the start of each
        /// RunOnGraphs.
        /// </summary>
        public static int LastScoreCount;
        public static int LastPeopleScoreCount;

        /// <summary>One project.</summary>
        public static Dictionary<string, object> Run(AiToolContext ctx, string sProjectId, Dictionary<string, object> args)
        {
            // A one-element list sends RunOnGraphs down the single-project path, where args can
            // carry a goal.
            return RunMany(ctx, new List<string> { sProjectId }, args);
        }

        /// <summary>One call, one or more projects.  Ideas are ranked within a project,
        /// never across projects, and every idea is scored on its own working copy of its
        /// project.</summary>
        public static Dictionary<string, object> RunMany(AiToolContext ctx, List<string> Ids, Dictionary<string, object> args)
        {
            // The clock starts before the graphs are read, so reading time counts against the
            // budget.
            var Watch = new Clock();
            // Every graph is read up front, before any baseline or scoring runs.
            var Gs = Ids.Select(id => AiDiagnosis.ReadGraph(ctx, id)).ToList();
            return RunOnGraphs(ctx, Gs, args, Watch, null);
        }

        /// <summary>One project, on a graph that the caller already holds.</summary>
        public static Dictionary<string, object> RunOnGraph(AiToolContext ctx, AiDiagnosisGraph G, Dictionary<string, object> args)
        {
            // A new clock starts here, so reading G, done by the caller, is not charged to the
            // budget.
            return RunOnGraphs(ctx, new List<AiDiagnosisGraph> { G }, args, new Clock(), null);
        }

        /// <summary>
        /// One graph goes to RunSingle with args and Facts as given, which may be null. Several
        /// graphs go to RunPortfolio, which ignores args and defaults Facts to an empty
        /// AiResourceFacts.
        /// </summary>
        internal static Dictionary<string, object> RunOnGraphs(AiToolContext ctx, List<AiDiagnosisGraph> Gs, Dictionary<string, object> args, Clock Watch, AiResourceFacts Facts)
        {
            LastScoreCount = 0;
            LastPeopleScoreCount = 0;
            if (Gs.Count == 1)
                return RunSingle(ctx, Gs[0], args, Watch, Facts);
            return RunPortfolio(ctx, Gs, Watch, Facts ?? new AiResourceFacts());
        }

        /// <summary>
        /// Flow: the baseline diagnosis with resources, then lag trims and shortenings scored on
        /// copies, then the top five, then people ideas, then the optional goal plan, and last the
        /// size fitting and the note.
        /// </summary>
        private static Dictionary<string, object> RunSingle(AiToolContext ctx, AiDiagnosisGraph G, Dictionary<string, object> args, Clock Watch, AiResourceFacts Facts)
        {
            bool bStopped = false;
            // Scoring only compares LengthHours, so resource work is skipped. This options object
            // has no ShouldStop, so each scoring Build runs to the end and the budget is checked
            // only between candidates.
            var Opt = new AiDiagnosisOptions { SkipResources = true };
            // Only the baseline gets the stop callback and the resource facts, because the people
            // ideas and the over-capacity figures read its resource results.
            DiagnosisResult Base = AiDiagnosis.Build(ctx, G,
                new AiDiagnosisOptions { ShouldStop = Watch.ShouldStop, ResourceFacts = Facts });
            // Any baseline error ends the whole call with this message, so no ideas are returned.
            if (Base.Error != null)
                throw new AiToolError("This project's links form a loop, so no critical path can be worked out. Fix the links in the grid first.");
            // Every saving below is the baseline length minus a rebuilt length. For example, 400
            // minus 376 gives 24 hours.
            double dBase = Base.LengthHours;

            var Cands = TrimCandidates(ctx, G, Base, Opt, Watch, ref bStopped);
            var Cands2 = ShortenCandidates(ctx, G, Base, Opt, Watch, ref bStopped);
            var AllC = Cands.Concat(Cands2).ToList();

            // Ranking puts the largest saving first. On equal savings a stored trim beats an
            // advisory shortening, and then the lower Seq wins. Trims carry Seq 1 to 12 and
            // shortenings 1001 upward, so a tie keeps the trim found first.
            var AllIdeas = AllC
                .OrderByDescending(c => c.Saves)
                .ThenBy(c => c.Advisory ? 1 : 0)
                .ThenBy(c => c.Seq)
                .Take(MaxIdeas).ToList();

            // In single mode the people window is the baseline's own window. Capacity ideas are
            // built here and folded into the relieves list.
            var People = BuildPeopleIdeas(ctx, G, Base, Watch, new Win { From = Base.WindowFrom, To = Base.WindowTo }, true, ref bStopped);

            // The baseline length is rounded to 2 places, while idea figures use Round at 1 place.
            var res = new Dictionary<string, object> { { "critical_path_hours", Math.Round(dBase, 2) } };
            // Over-capacity figures appear only when the baseline computed resources or read past
            // ones. A partial fetch is flagged so the count is not read as everyone's load.
            if (Base.ResourcesComputed || Base.ResourcesPast)
            {
                res["over_capacity_person_weeks"] = Base.OverloadPersonWeeks;
                if (Base.ResourcesPartial)
                    res["over_capacity_covers"] = "only the people whose load was fetched";
            }
            var o = new Dictionary<string, object>
            {
                { "project", Base.ProjectName },
                { "model", "planned-hours schedule model" },
                { "baseline", res }
            };

            // GoalHours is an absolute target and wins over GoalPercent when both are given.
            double? dTarget = null, dPct = null;
            if (args != null)
            {
                if (args.ContainsKey("GoalHours")) dTarget = Convert.ToDouble(args["GoalHours"], CultureInfo.InvariantCulture);
                if (args.ContainsKey("GoalPercent")) dPct = Convert.ToDouble(args["GoalPercent"], CultureInfo.InvariantCulture);
            }
            if (dTarget.HasValue || dPct.HasValue)
            {
                // For example, a baseline of 400 hours with GoalPercent 10 gives a goal of 400 ×
                // (1 − 0.10) = 360 hours.
                double dGoal = dTarget.HasValue ? dTarget.Value : dBase * (1 - dPct.Value / 100);
                // GoalSeek gets the unranked trim list as its first step's choices, and the
                // shortenings only for its advisory hint.
                o["goal"] = GoalSeek(ctx, G, Base, Opt, Cands, Cands2, dGoal, Watch, ref bStopped);
            }

            // FitResult writes the three lists into o and the omitted counts into Omitted. The
            // second argument counts the scored candidates beyond the top five.
            var Omitted = new Dictionary<string, object>();
            FitResult(o, Omitted, AllIdeas, AllC.Count - AllIdeas.Count, People);
            o["omitted"] = Omitted;

            // Set by any loop that found the budget spent, including the goal and people loops.
            if (bStopped)
                o["stopped_early"] = true;

            string sNote = "Advisory ideas are not stored changes. Savings are in elapsed critical-path hours (lag days count 24 each); lag and task ideas say nothing about people. An idea's operations go to propose_changes unchanged; a row it cannot make carries a reason in the proposal's preview.";
            sNote += PeopleNote(Base, People);
            if (!ctx.CanPropose())
                sNote += " This credential cannot propose changes.";
            o["note"] = sNote;

            // The result is wrapped under "ideas" in both the single and the portfolio shape.
            return new Dictionary<string, object> { { "ideas", o } };
        }

        /// <summary>Several projects.  The diagnosis comes from Build, which ranks nothing
        /// across projects, and each idea is scored on its own: two ideas in different
        /// projects can name the same free person or the same overloaded person, and may
        /// spend the same free hours.  Capacity ideas, which belong to no project, stand
        /// apart.</summary>
        private static Dictionary<string, object> RunPortfolio(AiToolContext ctx, List<AiDiagnosisGraph> Gs, Clock Watch, AiResourceFacts Facts)
        {
            // Projects skipped for time in either phase are listed in NotReached and named in the
            // note.
            bool bStopped = false;
            var NotReached = new List<string>();

            var Ms = new List<Member>();
            foreach (AiDiagnosisGraph g in Gs)
            {
                // Once the budget is spent, the remaining projects get no baseline and no Member
                // entry.
                if (Watch.Spent) { bStopped = true; NotReached.Add(g.ProjectName); continue; }
                DiagnosisResult Base = AiDiagnosis.Build(ctx, g,
                    new AiDiagnosisOptions { ShouldStop = Watch.ShouldStop, ResourceFacts = Facts });
                if (Base.Error != null)
                    throw new AiToolError("The links of " + g.ProjectName + " form a loop, so no critical path can be worked out. Fix the links in the grid first.");
                // Member pairs a graph with its baseline. Its lists are filled in the scoring pass
                // below.
                Ms.Add(new Member { G = g, Base = Base });
            }

            // PW is the union window over members whose resources are live and whose window is not
            // empty. For example, windows of weeks 1–8 and 5–12 give weeks 1–12. PW stays null if
            // no member qualifies, and then every BuildPeopleIdeas call returns a reason and no
            // ideas.
            Win PW = null;
            foreach (Member m in Ms.Where(m => m.Base.ResourcesComputed && !m.Base.ResourcesPast && m.Base.WindowTo > m.Base.WindowFrom))
            {
                if (PW == null)
                    PW = new Win { From = m.Base.WindowFrom, To = m.Base.WindowTo };
                else
                {
                    if (m.Base.WindowFrom < PW.From) PW.From = m.Base.WindowFrom;
                    if (m.Base.WindowTo > PW.To) PW.To = m.Base.WindowTo;
                }
            }

            var Opt = new AiDiagnosisOptions { SkipResources = true };
            foreach (Member m in Ms)
            {
                // A member baselined but not scored before the budget ran out is also listed as
                // not reached. Its Ran stays false, so it is dropped below.
                if (Watch.Spent) { bStopped = true; NotReached.Add(m.G.ProjectName); continue; }
                // Ran marks members that got the scoring pass. Only these appear in the output and
                // the notes.
                m.Ran = true;
                var Cands = TrimCandidates(ctx, m.G, m.Base, Opt, Watch, ref bStopped);
                var Cands2 = ShortenCandidates(ctx, m.G, m.Base, Opt, Watch, ref bStopped);
                var AllC = Cands.Concat(Cands2).ToList();
                // Same ranking as the single path, applied within this project only.
                m.Faster = AllC
                    .OrderByDescending(c => c.Saves)
                    .ThenBy(c => c.Advisory ? 1 : 0)
                    .ThenBy(c => c.Seq)
                    .Take(MaxIdeas).ToList();
                // Project labels each candidate with its project name. Ranking never mixes
                // projects.
                foreach (AiIdeaEngine.Candidate c in m.Faster) c.Project = m.Base.ProjectName;
                m.FasterOmitted = AllC.Count - m.Faster.Count;

                // Capacity ideas are suppressed per project (false) and built once below from all
                // projects' findings. A person over in two projects therefore gets one idea.
                m.People = BuildPeopleIdeas(ctx, m.G, m.Base, Watch, PW, false, ref bStopped);
                foreach (AiIdeaEngine.Candidate c in m.People.Relieves.Concat(m.People.Fewer)) c.Project = m.Base.ProjectName;
            }

            // Dropping unscored members here keeps their empty lists out of the notes, the fitting
            // and the baseline union.
            Ms = Ms.Where(m => m.Ran).ToList();

            var Capacities = new List<Candidate>();
            // Withheld holds the members whose people ideas apply. Their critical or near-critical
            // visible findings with a person id are pooled, and grouped by person in
            // CapacityIdeas.
            var Withheld = Ms.Where(m => m.People.Applies).ToList();
            if (Withheld.Count > 0 && PW != null)
            {
                var Findings = Withheld.SelectMany(m => m.Base.OverloadFindings
                    .Where(f => (f.Critical || f.NearCritical) && m.Base.TaskById[f.TaskId].Visible && f.PersonId.Length > 0)).ToList();
                // The current week of the first such member decides which weeks count as relieved
                // for every capacity idea.
                Capacities = CapacityIdeas(ctx, Findings, Withheld[0].Base.CurrentWeekStart, PW, Watch, ref bStopped);
            }

            var o = new Dictionary<string, object> { { "model", "planned-hours schedule model" } };
            var res = new Dictionary<string, object>();
            if (Ms.Any(m => m.Base.ResourcesComputed || m.Base.ResourcesPast))
            {
                var all = new HashSet<string>(StringComparer.Ordinal);
                // OverloadWeeks entries are joined with ordinal comparison, so a shared person's
                // week that appears in two projects is counted once.
                foreach (Member m in Ms) all.UnionWith(m.Base.OverloadWeeks);
                res["over_capacity_person_weeks"] = all.Count;
                if (Ms.Any(m => m.Base.ResourcesPartial))
                    res["over_capacity_covers"] = "only the people whose load was fetched";
            }
            o["baseline"] = res;

            if (NotReached.Count > 0)
                o["not_reached"] = NotReached.Cast<object>().ToList();
            if (bStopped)
                o["stopped_early"] = true;

            string sNote = "Advisory ideas are not stored changes. Savings are in elapsed critical-path hours (lag days count 24 each); lag and task ideas say nothing about people. Ideas are ranked within a project, never across projects, and each is scored on its own: two ideas in different projects can name the same free person or the same overloaded person, and may spend the same free hours. An idea's operations go to propose_changes unchanged; a row it cannot make carries a reason in the proposal's preview.";
            // The people note is built from the scored members only.
            sNote += PortfolioPeopleNote(Ms);
            if (NotReached.Count > 0)
                sNote += " Not reached before the time limit: " + string.Join(", ", NotReached) + ". Ask again for those projects.";
            if (!ctx.CanPropose())
                sNote += " This credential cannot propose changes.";
            o["note"] = sNote;

            var Out = new Dictionary<string, object>();
            // Out collects the omitted counts, starting with capacity. FitPortfolio stores it in o
            // as "omitted".
            FitPortfolio(o, Out, Ms, Capacities);
            return new Dictionary<string, object> { { "ideas", o } };
        }

        private static bool Workable(AiDiagTask T)
        {
            // Null-safe eligibility for lag and shorten ideas: visible, not a summary and not
            // completed. Assignments are not checked here.
            return T != null && T.Visible && !T.Summary && !T.Completed;
        }

        /// <summary>One candidate per driving lag between two visible, not yet complete
        /// activities, scored by running the pipeline with that lag set to zero.</summary>
        private static List<Candidate> TrimCandidates(AiToolContext ctx, AiDiagnosisGraph G, DiagnosisResult R, AiDiagnosisOptions Opt, Clock Watch, ref bool bStopped)
        {
            var Out = new List<Candidate>();
            int nTried = 0;
            foreach (AiDiagLink l in R.Links)
            {
                // Only a driving lag that is greater than zero can lengthen the critical path, so
                // other links are passed over before the cap is counted.
                if (!l.Driving || l.LagDays <= 0) continue;
                // Both ends must be present in TaskById and workable. A link touching a hidden,
                // summary or completed task yields no idea.
                if (!R.TaskById.TryGetValue(l.PredecessorId, out AiDiagTask A)
                    || !R.TaskById.TryGetValue(l.SuccessorId, out AiDiagTask B)
                    || !Workable(A) || !Workable(B)) continue;
                // The cap counts only eligible links, and the budget is checked before each costly
                // Build.
                if (nTried >= MaxPerKind) break;
                if (Watch.Spent) { bStopped = true; break; }
                nTried++;

                // Each candidate gets its own fresh copy, so its saving is measured alone and
                // never on top of another trim.
                AiDiagnosisGraph clone = G.Copy();
                // The link is addressed through its predecessor node and its EntIndex in that
                // node's successor list.
                clone.G.Nodes[l.PredecessorId].Succ[l.EntIndex].Lag = 0;
                LastScoreCount++;
                DiagnosisResult New = AiDiagnosis.Build(ctx, clone, Opt);
                // A rebuild that reports an error drops this candidate without stopping the loop.
                if (New.Error != null) continue;

                double dSaved = R.LengthHours - New.LengthHours;
                // Trims saving less than MinSavingHours are dropped. For example, 0.8 hours is
                // dropped and 1.0 is kept.
                if (dSaved < MinSavingHours) continue;
                // Seq is the trim's position among the tried links, used later as a stable
                // tie-breaker.
                Out.Add(new Candidate
                {
                    Kind = "trim_lag",
                    Link = l,
                    Saves = dSaved,
                    NewLength = New.LengthHours,
                    Seq = nTried,
                    What = "Remove the " + l.LagDays.ToString("0.##", CultureInfo.InvariantCulture)
                        + "-day lag between " + A.DisplayName + " and " + B.DisplayName,
                    Assumes = "the lag is not cure time",
                    Operation = new Dictionary<string, object>
                    {
                        { "op", "set_property" },
                        { "scope", new Dictionary<string, object> { { "ids", new List<object> { l.PredecessorId } } } },
                        { "property", "Successors" },
                        { "mode", "add" },
                        { "value", new List<object> { l.SuccessorId + "[" + l.LinkType + "+0]" } }
                    }
                });
            }
            return Out;
        }

        /// <summary>One advisory candidate per critical activity, largest first, shortened
        /// by ShortenFactor but never below its actual hours; an activity that cannot
        /// shrink is left out.  The figure comes from running the pipeline on a graph with
        /// that duration lowered, so a shortening the statused dates absorb is worth
        /// nothing.</summary>
        private static List<Candidate> ShortenCandidates(AiToolContext ctx, AiDiagnosisGraph G, DiagnosisResult R, AiDiagnosisOptions Opt, Clock Watch, ref bool bStopped)
        {
            var Out = new List<Candidate>();
            // Shortening Seqs start at 1001, above every trim Seq, so on equal savings a trim
            // sorts first.
            int nSeq = 1000;
            // Critical, workable tasks are taken by Hours, largest first, and original order
            // breaks ties. The loop then lowers the node's Dur, not Hours.
            foreach (AiDiagTask T in R.Tasks.Select((t, i) => new { t, i })
                .Where(x => x.t.Critical && Workable(x.t))
                .OrderByDescending(x => x.t.Hours).ThenBy(x => x.i).Take(MaxPerKind).Select(x => x.t).ToList())
            {
                // The new duration is 75% of Dur, but never below the actual hours, with negative
                // actuals floored at 0. For example, Dur 40 with Actual 10 gives 30. With Actual
                // 35 it gives 35. With Actual 40 it gives 40 and the task is skipped.
                double dNew = Math.Max(ShortenFactor * G.G.Nodes[T.Id].Dur, Math.Max(0, G.G.Nodes[T.Id].Actual));
                // The tolerance treats a new duration within 1e-9 of Dur as no change.
                if (dNew >= G.G.Nodes[T.Id].Dur - 1e-9) continue;
                // The budget is checked only for tasks that can shrink, so unshrinkable ones never
                // set stopped_early.
                if (Watch.Spent) { bStopped = true; break; }
                nSeq++;
                AiDiagnosisGraph clone = G.Copy();
                clone.G.Nodes[T.Id].Dur = dNew;
                LastScoreCount++;
                DiagnosisResult New = AiDiagnosis.Build(ctx, clone, Opt);
                if (New.Error != null) continue;
                double dSaved = R.LengthHours - New.LengthHours;
                // Any saving above 0.0001 hours is kept here. These ideas are not held to
                // MinSavingHours.
                if (dSaved <= 0.0001) continue;
                // The percent shown comes from the real new duration. For example, Dur 40 to 30
                // shows 25. Dur 40 to 35 gives 12.5, and Math.Round's default round-to-even shows
                // 12.
                int dPct = (int)Math.Round((1 - dNew / G.G.Nodes[T.Id].Dur) * 100);
                Out.Add(new Candidate
                {
                    Kind = "shorten_task",
                    Advisory = true,
                    Saves = dSaved,
                    NewLength = New.LengthHours,
                    Seq = nSeq,
                    What = "If " + T.DisplayName + " took " + dPct + "% less",
                    Assumes = "a stated fraction, not a recommendation"
                });
            }
            return Out;
        }

        // ---------------- rendering ----------------

        private static Dictionary<string, object> Render(Candidate C)
        {
            // advisory appears only when true. Stored ideas carry their single operation in a
            // one-item list, and advisory ones carry none.
            var o = new Dictionary<string, object> { { "kind", C.Kind } };
            if (C.Advisory) o["advisory"] = true;
            o["what"] = C.What;
            o["saves_hours"] = Round(C.Saves);
            o["assumes"] = C.Assumes;
            if (!C.Advisory) o["operations"] = new List<object> { C.Operation };
            return o;
        }

        /// <summary>Rounded to 0.1 for display only: every number that is compared (the
        /// 1-hour threshold, the ranking) is computed before this is called.</summary>
        private static double Round(double d)
        {
            return Math.Round(d, 1);
        }

        /// <summary>Greedy: the best single trim first, then trim that graph again.
        /// The result is labelled a greedy plan, or says plainly that the target is not
        /// reached.</summary>
        private static Dictionary<string, object> GoalSeek(AiToolContext ctx, AiDiagnosisGraph G0, DiagnosisResult Base, AiDiagnosisOptions Opt,
            List<Candidate> FirstTrims, List<Candidate> Shortens, double dTarget, Clock Watch, ref bool bStopped)
        {
            // target_hours is rounded for display. Every comparison below uses the unrounded
            // dTarget.
            var o = new Dictionary<string, object> { { "target_hours", Round(dTarget) }, { "method", "greedy: the best lag trim at each step, not an optimal plan" } };
            double dLen = Base.LengthHours;
            var Steps = new List<object>();
            var Ops = new List<object>();

            // A project already at or under the target reports reached with no steps and no
            // operations.
            if (dLen <= dTarget + 1e-9)
            {
                o["reached"] = true;
                o["steps"] = Steps;
                return o;
            }

            // Trims are committed to this copy, so G0, which the callers still read, is never
            // changed.
            AiDiagnosisGraph G = G0.Copy();
            DiagnosisResult R = Base;
            // FirstTrims were scored against G0; once a trim is committed the graph changes,
            // and its improvement is no longer a measurement of the new graph.
            List<Candidate> NextTrims = FirstTrims;
            // The loop ends when the target is met, MaxGoalSteps trims are committed, no trim of
            // at least one hour remains, or a rebuild fails.
            for (int i = 0; i < MaxGoalSteps && dLen > dTarget + 1e-9; i++)
            {
                // Step 0 reuses the baseline trims. Later steps rescore on the trimmed G against
                // the latest R, and each candidate still gets its own copy of G.
                if (i > 0)
                {
                    if (Watch.Spent) { bStopped = true; break; }
                    NextTrims = TrimCandidates(ctx, G, R, Opt, Watch, ref bStopped);
                }
                // Each step takes the largest measured saving, with Seq breaking ties.
                Candidate Pick = NextTrims
                    .OrderByDescending(c => c.Saves)
                    .ThenBy(c => c.Seq).FirstOrDefault();
                if (Pick == null) break;

                // The chosen lag is zeroed on the working graph itself, so the next step's
                // candidates start from it.
                G.G.Nodes[Pick.Link.PredecessorId].Succ[Pick.Link.EntIndex].Lag = 0;
                LastScoreCount++;
                // The graph is rebuilt so dLen is the true new length and not the baseline length
                // minus saved hours.
                DiagnosisResult NextR = AiDiagnosis.Build(ctx, G, Opt);
                // A failed rebuild ends the plan without recording this step.
                if (NextR.Error != null) break;
                dLen = NextR.LengthHours;
                R = NextR;
                // The step's saves_hours is the saving measured on the graph before this step.
                // critical_path_hours is the length after it. For example, 400 to 376 to 356
                // against a target of 360 is reached in two steps.
                Steps.Add(new Dictionary<string, object>
                {
                    { "step", i + 1 },
                    { "what", Pick.What },
                    { "saves_hours", Round(Pick.Saves) },
                    { "critical_path_hours", Round(dLen) },
                    { "assumes", Pick.Assumes }
                });
                Ops.Add(Pick.Operation);
                // If the budget ran out while scoring this step's candidates, the step is still
                // recorded and the plan stops here.
                if (bStopped) break;
            }

            bool bReached = dLen <= dTarget + 1e-9;
            o["reached"] = bReached;
            o["steps"] = Steps;
            if (Ops.Count > 0) o["operations"] = Ops;
            if (!bReached)
            {
                o["best_achievable_hours"] = Round(dLen);
                // The hint uses the baseline shortenings, which were scored without any of the
                // committed trims.
                Candidate Best = Shortens.OrderByDescending(c => c.Saves).ThenBy(c => c.Seq).FirstOrDefault();
                if (Best != null)
                    o["advisory_gap_hint"] = "The largest advisory figure is: " + Best.What + " would save "
                        + Round(Best.Saves).ToString("0.#", CultureInfo.InvariantCulture) + " hours (a fact, not a plan).";
            }
            return o;
        }

        // ---------------- ideas about people ----------------

        private static string Iso(DateTime d)
        {
            // Dates are written as ISO year-month-day with the invariant culture, so the output
            // does not depend on the machine's locale.
            return d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>The Assignment operation: add, remove or set the task's assignees.</summary>
        private static Dictionary<string, object> AssignmentOp(string sTaskId, string sMode, List<string> Ids)
        {
            // A single-task scope. The mode decides whether the ids are added, removed or replace
            // the whole assignee list.
            return new Dictionary<string, object>
            {
                { "op", "set_property" },
                { "scope", new Dictionary<string, object> { { "ids", new List<object> { sTaskId } } } },
                { "property", "Assignment" },
                { "mode", sMode },
                { "value", Ids.Cast<object>().ToList() }
            };
        }

        private static AiScheduleDraft NewDraft(Win W)
        {
            // Every draft is scored over the window it is given: the project window in single
            // mode, or the union window in a portfolio.
            return new AiScheduleDraft { WindowFrom = W.From, WindowTo = W.To };
        }

        private static AiScheduleTask Entry(AiDiagTask T, string sProjectId, List<string> ReassignTo)
        {
            // ReassignTo is the task's full assignee list after the change, not only the newcomer.
            return new AiScheduleTask
            {
                TaskId = T.Id,
                TaskName = T.Name ?? "",
                ProjectId = sProjectId,
                OldStart = T.Start,
                OldFinish = T.Finish,
                ReassignTo = ReassignTo
            };
        }

        /// <summary>Scores a draft through the schedule providers and collects their
        /// warnings.  null means no answer.</summary>
        private static List<AiLoadChange> ScoreDraft(AiToolContext ctx, AiScheduleDraft D, List<string> Warnings)
        {
            // TotalChanging is raised to at least the draft's task count. A capacity draft has no
            // tasks and sets it to 1 beforehand.
            LastPeopleScoreCount++;
            D.TotalChanging = Math.Max(D.TotalChanging, D.Tasks.Count);
            return AiToolSet.CheckScheduleWithProviders(ctx, D, Warnings);
        }

        private static string CandidateName(AiToolContext ctx, string sName)
        {
            // With user names excluded, the candidate is shown under its alias. Otherwise its
            // cleaned name is used.
            return ctx.ExcludeUserNames ? ctx.AliasFor(sName) : AiProposalImpact.CleanName(sName);
        }

        /// <summary>The task's assignees by user id; an assignee without one is left
        /// out.</summary>
        private static List<string> AssignedIds(AiDiagTask T)
        {
            // Assignees without a user id are dropped, and duplicates differing only in case are
            // merged.
            return T.Assigned.Where(p => p.Id.Length > 0).Select(p => p.Id).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        // ---------------- releases (person load, resource facts) ----------------

        private static bool OpenWorkable(AiDiagTask T)
        {
            // Stricter than Workable: the task also must not be assigned by percentage or have an
            // assignee that matches no user, since moving work needs a clean list of user ids.
            return T != null && T.Visible && !T.ByPercent && !T.Summary && !T.Completed && !T.AssignedUnresolved;
        }

        /// <summary>
        /// Applies false means Reason explains the absence of people ideas. Relieves holds reassign
        /// and capacity ideas. Fewer holds releases. ReleaseReason keeps the first reason a person
        /// could not be released.
        /// </summary>
        private sealed class PeopleIdeas
        {
            public bool Applies;
            public string Reason = "";
            public List<Candidate> Relieves = new List<Candidate>();
            public List<Candidate> Fewer = new List<Candidate>();
            public string ReleaseReason = "";
        }

        /// <summary>
        /// Mutable window. RunPortfolio widens one instance in place as it folds in each project's
        /// window.
        /// </summary>
        private sealed class Win { public DateTime From, To; }

        private static PeopleIdeas BuildPeopleIdeas(AiToolContext ctx, AiDiagnosisGraph G, DiagnosisResult R,
            Clock Watch, Win W, bool bCapacity, ref bool bStopped)
        {
            var P = new PeopleIdeas();
            // Withheld assignments are checked first and give their own reason. Missing, past or
            // empty resource data or a null window give the baseline's reason, or a default one.
            if (G.AssignmentsWithheld) { P.Reason = "assignments are withheld"; return P; }
            if (!R.ResourcesComputed || R.ResourcesPast || R.WindowTo <= R.WindowFrom || W == null)
            {
                P.Reason = R.ResourcesReason.Length > 0 ? R.ResourcesReason : "resource data is not available";
                return P;
            }
            P.Applies = true;
            // Reassign ideas are built before capacity and releases. All three share the clock, so
            // releases are the first to be cut short when time runs low.
            var Reassigns = ReassignIdeas(ctx, R, W, Watch, ref bStopped);
            List<Candidate> Capacities = new List<Candidate>();
            if (bCapacity)
                Capacities = CapacityIdeas(ctx,
                    R.OverloadFindings.Where(f => (f.Critical || f.NearCritical) && R.TaskById[f.TaskId].Visible && f.PersonId.Length > 0).ToList(),
                    R.CurrentWeekStart, W, Watch, ref bStopped);
            P.Relieves = Reassigns.Concat(Capacities).ToList();
            P.Fewer = ReleaseIdeas(ctx, R, W, Watch, P, ref bStopped);
            return P;
        }

        private static IEnumerable<Candidate> Ranked(IEnumerable<Candidate> L)
        {
            // Most person-weeks relieved first. Then a stored idea beats an advisory one, fewer
            // rows win, and Seq breaks what remains.
            return L.OrderByDescending(c => c.Relieved).ThenBy(c => c.Advisory ? 1 : 0).ThenBy(c => c.Rows).ThenBy(c => c.Seq);
        }

        /// <summary>One idea per overloaded person on a task, critical and near-critical
        /// tasks first.</summary>
        private static List<Candidate> ReassignIdeas(AiToolContext ctx, DiagnosisResult R, Win W, Clock Watch, ref bool bStopped)
        {
            var Out = new List<Candidate>();
            // Only findings with a person id, start and finish dates, and an open workable task
            // are used. Critical and near-critical ones come first, and original order is kept
            // within each group before the cap.
            var Fs = R.OverloadFindings
                .Where(f => f.PersonId.Length > 0 && f.Start.HasValue && f.Finish.HasValue
                    && OpenWorkable(R.TaskById[f.TaskId]))
                .Select((f, i) => new { f, i })
                .OrderByDescending(x => (x.f.Critical || x.f.NearCritical) ? 1 : 0)
                .ThenBy(x => x.i).Take(MaxPerKind).Select(x => x.f).ToList();
            int Seq = 0;
            foreach (AiDiagFinding F in Fs)
            {
                if (Watch.Spent) { bStopped = true; break; }
                Seq++;
                AiDiagTask T = R.TaskById[F.TaskId];
                // The overloaded person's share of the remaining hours is the total divided by the
                // assignee count, at least 1. For example, 30 hours with 3 assignees gives 10.
                double dHours = F.RemainingHours / Math.Max(1, T.Assigned.Count);
                var Req = new AiReassignRequest { AsOf = R.AsOf };
                Req.Tasks.Add(new AiReassignTask { TaskId = T.Id, FromUserId = F.PersonId, Earliest = F.Start.Value, Deadline = F.Finish.Value, Hours = dHours });
                // The overloaded person is excluded from the search, and is also filtered out of
                // the answer below.
                Req.ExcludeUserIds.Add(F.PersonId);
                var Ans = AiToolSet.FindReassignmentsWithProviders(ctx, Req);
                if (Ans == null) continue;
                var Current = AssignedIds(T);
                // The same task, a person who is neither the overloaded one nor already assigned.
                // Skill match first, then the most free hours, then name order.
                AiReassignCandidate Pick = Ans
                    .Where(c => string.Equals(c.TaskId, T.Id, StringComparison.OrdinalIgnoreCase)
                        && !string.Equals(c.UserId, F.PersonId, StringComparison.OrdinalIgnoreCase)
                        && !Current.Contains(c.UserId, StringComparer.OrdinalIgnoreCase))
                    .OrderByDescending(c => c.SkillMatch).ThenByDescending(c => c.FreeHours).ThenBy(c => c.UserName, StringComparer.OrdinalIgnoreCase)
                    .FirstOrDefault();
                if (Pick == null) continue;
                // The new list keeps the other assignees, drops the overloaded person and adds the
                // pick. It is written with mode "set".
                var sNew = Current.Where(i => !string.Equals(i, F.PersonId, StringComparison.OrdinalIgnoreCase)).ToList();
                sNew.Add(Pick.UserId);
                var D = NewDraft(W);
                D.Tasks.Add(Entry(T, R.ProjectId, sNew));
                var Ws = new List<string>();
                var Cs = ScoreDraft(ctx, D, Ws);
                if (Cs == null) continue;
                // Warnings left on the request by the provider call are merged in without
                // duplicates.
                foreach (string w in Req.Warnings)
                    if (!Ws.Contains(w)) Ws.Add(w);
                // The load effects count weeks from the current week onward.
                var E = AiToolSet.CountLoadEffects(Cs, R.CurrentWeekStart);
                // An idea is kept when it relieves someone, or when the scoring hit the
                // limit of the first 399 days and could not price it in full.
                bool bStraddled = Ws.Any(w => w.IndexOf("first 399 days", StringComparison.Ordinal) >= 0);
                // An idea that relieves nobody is dropped, unless the provider reported the
                // scoring horizon limit, in which case it is kept unpriced.
                if (E.Relieved <= 0 && !bStraddled) continue;
                var sWhy = "same hours; skill match " + (Pick.SkillMatch ? "yes" : "no");
                if (Ws.Count > 0) sWhy += "; " + string.Join(" ", Ws);
                Out.Add(new Candidate
                {
                    Kind = "reassign",
                    Seq = Seq,
                    Relieved = E.Relieved,
                    NewOverload = E.Created,
                    Rows = 1,
                    What = "Give " + T.DisplayName + " to " + CandidateName(ctx, Pick.UserName) + " instead of " + F.PersonName
                        + " (" + Pick.FreeHours.ToString("0.#", CultureInfo.InvariantCulture) + " free hours, skill match: " + (Pick.SkillMatch ? "yes" : "no") + ")",
                    Assumes = sWhy,
                    Operations = new List<object> { AssignmentOp(T.Id, "set", sNew) }
                });
            }
            return Out;
        }

        /// <summary>One advisory idea per overloaded person, naming the weeks where they
        /// are over and the capacity factor to ask for: the worst week's need rounded UP
        /// to the hundredth, held at 3x where the need is higher.  The held flag reads the
        /// uncapped need.</summary>
        private static List<Candidate> CapacityIdeas(AiToolContext ctx, List<AiDiagFinding> Findings,
            DateTime dCurrentWeekStart, Win W, Clock Watch, ref bool bStopped)
        {
            var Out = new List<Candidate>();
            // Findings are grouped by PersonKey, case-insensitive, and at most MaxPerKind people
            // are priced.
            var Groups = Findings.GroupBy(f => f.PersonKey, StringComparer.OrdinalIgnoreCase);
            var Gs = Groups.Take(MaxPerKind);
            int Seq = 2000;
            foreach (var g in Gs)
            {
                if (Watch.Spent) { bStopped = true; break; }
                Seq++;
                // Only weeks with positive capacity are used, so the ratio below never divides by
                // zero. A week named by several findings is taken once.
                var Weeks = g.SelectMany(f => f.Weeks).Where(w => w.Capacity > 0)
                    .GroupBy(w => w.PeriodStart).Select(gr => gr.First()).OrderBy(w => w.PeriodStart).ToList();
                // A person with no such week gets no capacity idea.
                if (Weeks.Count == 0) continue;
                // Need is the worst week's load over capacity. For example, 41 over 40 gives 1.025
                // and a factor of 1.03. 60 over 40 gives 1.5. 130 over 40 gives 3.25, which is
                // held at 3. The −1e-9 stops a float just above an exact hundredth from rounding
                // up a step.
                double dNeed = Weeks.Max(w => w.Allocated / w.Capacity);
                bool bHeld = dNeed > 3;
                double dFactor = Math.Min(3, Math.Ceiling(dNeed * 100 - 1e-9) / 100);
                var D = NewDraft(W);
                // One change spans from the first over week's start to the last one's end,
                // including any weeks between them that were not over.
                D.CapacityChanges.Add(new AiCapacityChange
                {
                    PersonId = g.First().PersonId,
                    From = Weeks.First().PeriodStart,
                    To = Weeks.Last().PeriodEnd,
                    Factor = dFactor
                });
                D.TotalChanging = 1;
                var Ws = new List<string>();
                var Cs = ScoreDraft(ctx, D, Ws);
                if (Cs == null) continue;
                // Relieved counts weeks from the current week on that were over before and are not
                // after. The before-capacity falls back to the current capacity when absent.
                int nRelieved = Cs.Count(c => c.PeriodStart >= dCurrentWeekStart && AiToolSet.IsOverCapacity(c.LoadBefore, c.CapacityBefore ?? c.CapacityHours) && !AiToolSet.IsOverCapacity(c.LoadAfter, c.CapacityHours));
                Out.Add(new Candidate
                {
                    Kind = "capacity",
                    Advisory = true,
                    Seq = Seq,
                    Relieved = nRelieved,
                    Rows = 0,
                    What = g.First().PersonName + " needs about " + dFactor.ToString("0.##", CultureInfo.InvariantCulture)
                        + "x capacity for the weeks of " + Iso(Weeks.First().PeriodStart) + " to " + Iso(Weeks.Last().PeriodEnd)
                        + (bHeld ? " (held at 3x; the real need is higher)" : ""),
                    Assumes = "not a stored change; ask for the extra hours" + (Ws.Count > 0 ? "; " + string.Join(" ", Ws) : "")
                });
            }
            return Out;
        }

        /// <summary>One idea per team member with open tasks: their sole tasks handed to
        /// someone free, their shared tasks left to the other assignees.  A person is
        /// skipped, with a reason, when a task cannot be moved or the hand-over would
        /// overload someone.</summary>
        private static List<Candidate> ReleaseIdeas(AiToolContext ctx, DiagnosisResult R, Win W, Clock Watch, PeopleIdeas P, ref bool bStopped)
        {
            var Out = new List<Candidate>();
            int Seq = 3000;
            // Only the first reason is kept, so the note names one blocked person even when
            // several were skipped.
            Action<string> miss = s => { if (P.ReleaseReason.Length == 0) P.ReleaseReason = s; };

            // Team members with the hidden display name or without open tasks are passed over
            // before the cap is applied.
            var Ms = R.Team.Where(m => m.DisplayName != HiddenPerson && m.OpenTaskIds.Count > 0).Take(MaxPerKind).ToList();
            foreach (AiDiagTeamPerson M in Ms)
            {
                if (Watch.Spent) { bStopped = true; break; }
                Seq++;
                var Open = M.OpenTaskIds.Select(id => R.TaskById[id]).ToList();
                // One unmovable open task blocks the whole release. The reason is picked in order:
                // hidden, by percentage, unresolved assignee, and otherwise no stored dates.
                AiDiagTask NotWorkable = Open.FirstOrDefault(t => !OpenWorkable(t) || !t.Start.HasValue || !t.Finish.HasValue);
                if (NotWorkable != null)
                {
                    miss(M.DisplayName + " is not releasable: " + (!NotWorkable.Visible ? "a task is outside your view" : NotWorkable.ByPercent ? "a task is assigned by percentage" : NotWorkable.AssignedUnresolved ? "a task has an assignee that matches no user" : "a task has no stored dates"));
                    continue;
                }
                if (Open.Count > MaxReleaseTasks) { miss(M.DisplayName + " is not releasable: more than " + MaxReleaseTasks + " open tasks"); continue; }
                var Sole = M.SoleTaskIds.Select(id => R.TaskById[id]).ToList();
                // A sole task with no remaining hours has nothing to hand over, so the person is
                // skipped.
                if (Sole.Any(t => t.RemainingHours <= 0)) { miss(M.DisplayName + " is not releasable: a task has no remaining hours to move"); continue; }

                var ByTask = new Dictionary<string, List<AiReassignCandidate>>(StringComparer.OrdinalIgnoreCase);
                // One request covers all of the person's sole tasks. The answers are grouped by
                // task id, case-insensitive.
                if (Sole.Count > 0)
                {
                    var Req = new AiReassignRequest { AsOf = R.AsOf };
                    foreach (AiDiagTask t in Sole)
                        Req.Tasks.Add(new AiReassignTask { TaskId = t.Id, FromUserId = M.Id, Earliest = t.Start.Value, Deadline = t.Finish.Value, Hours = t.RemainingHours });
                    Req.ExcludeUserIds.Add(M.Id);
                    var Ans = AiToolSet.FindReassignmentsWithProviders(ctx, Req);
                    if (Ans == null) { miss(M.DisplayName + " is not releasable: no provider answered"); continue; }
                    foreach (AiReassignCandidate c in Ans)
                    {
                        if (!ByTask.TryGetValue(c.TaskId, out List<AiReassignCandidate> l)) ByTask[c.TaskId] = l = new List<AiReassignCandidate>();
                        l.Add(c);
                    }
                }

                // Used tracks the hours already handed to each candidate in this release, so the
                // same free hours are not promised twice. For example, with 20 free hours, a
                // 12-hour task leaves 8, and a later 10-hour task cannot go to them.
                var Used = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
                var D = NewDraft(W);
                var Ops = new List<object>();
                var Names = new List<string>();
                var Skills = new List<string>();
                bool bMiss = false;
                foreach (AiDiagTask t in Open)
                {
                    bool bSole = M.SoleTaskIds.Contains(t.Id, StringComparer.OrdinalIgnoreCase);
                    var sHave = AssignedIds(t).Where(i => !string.Equals(i, M.Id, StringComparison.OrdinalIgnoreCase)).ToList();
                    // On a shared task the person is simply removed, and the remaining assignees
                    // are scored as its new list.
                    if (!bSole)
                    {
                        D.Tasks.Add(Entry(t, R.ProjectId, sHave));
                        Ops.Add(AssignmentOp(t.Id, "remove", new List<string> { M.Id }));
                        continue;
                    }
                    double dHours = t.RemainingHours;
                    Func<AiReassignCandidate, double> Left = c => c.FreeHours - (Used.ContainsKey(c.UserId) ? Used[c.UserId] : 0);
                    AiReassignCandidate Rs = null;
                    if (ByTask.TryGetValue(t.Id, out List<AiReassignCandidate> L))
                        Rs = L.Where(c => !string.Equals(c.UserId, M.Id, StringComparison.OrdinalIgnoreCase) && Left(c) >= dHours - 1e-6)
                            .OrderByDescending(c => c.SkillMatch).ThenByDescending(c => Left(c)).ThenBy(c => c.UserName, StringComparer.OrdinalIgnoreCase)
                            .FirstOrDefault();
                    // If any sole task finds no taker, the whole release is abandoned and no
                    // partial plan is scored.
                    if (Rs == null)
                    {
                        miss(M.DisplayName + " is not releasable: nobody free can take " + t.DisplayName);
                        bMiss = true;
                        break;
                    }
                    // Hours are only charged to a candidate once that candidate is chosen for a
                    // task.
                    Used[Rs.UserId] = (Used.ContainsKey(Rs.UserId) ? Used[Rs.UserId] : 0) + dHours;
                    var sNew = sHave.ToList();
                    sNew.Add(Rs.UserId);
                    D.Tasks.Add(Entry(t, R.ProjectId, sNew));
                    Ops.Add(AssignmentOp(t.Id, "set", sNew));
                    string sName = CandidateName(ctx, Rs.UserName);
                    if (!Names.Contains(sName)) Names.Add(sName);
                    Skills.Add(Rs.SkillMatch ? "yes" : "no");
                }
                if (bMiss) continue;

                var Ws = new List<string>();
                var Cs = ScoreDraft(ctx, D, Ws);
                if (Cs == null) continue;
                // A release that pushes anyone over capacity in any counted week is not offered.
                if (AiToolSet.CountLoadEffects(Cs, R.CurrentWeekStart).Created != 0)
                { miss(M.DisplayName + " is not releasable: the hand-over would overload someone"); continue; }
                var sScored = "same hours; critical-path hours unchanged; concentrating work on fewer people may lengthen the real finish; the hours model does not show it"
                    + (Ws.Count > 0 ? "; " + string.Join(" ", Ws) : "");
                // Names is empty when every open task was shared, so the title switches to the
                // shared-task wording.
                var Title = Names.Count > 0
                    ? "Hand " + M.DisplayName + "'s " + Open.Count + " open task" + (Open.Count == 1 ? "" : "s") + " to " + string.Join(" and ", Names)
                      + " (skill match: " + string.Join(", ", Skills) + ")"
                    : "Take " + M.DisplayName + " off " + Open.Count + " shared task" + (Open.Count == 1 ? "" : "s") + " (the other assignees keep them)";
                Out.Add(new Candidate
                {
                    Kind = "release_person",
                    Seq = Seq,
                    Rows = Ops.Count,
                    TasksMoved = Open.Count,
                    NewOverload = 0,
                    What = Title,
                    Assumes = sScored,
                    Operations = Ops
                });
            }
            return Out;
        }

        private static Dictionary<string, object> RenderPeople(Candidate C)
        {
            var o = new Dictionary<string, object> { { "kind", C.Kind } };
            if (C.Advisory) o["advisory"] = true;
            o["what"] = C.What;
            // A release reports one person and its task count. Other kinds report person-weeks
            // relieved, truncated to an int.
            if (C.Kind == "release_person") { o["people_released"] = 1; o["tasks_moved"] = C.TasksMoved; }
            else o["person_weeks_relieved"] = (int)C.Relieved;
            // new_overload_created and rows appear only for stored ideas. Capacity ideas omit
            // them.
            if (!C.Advisory)
            {
                o["new_overload_created"] = C.NewOverload;
                o["rows"] = C.Rows;
            }
            o["assumes"] = C.Assumes;
            if (!C.Advisory) o["operations"] = C.Operations;
            return o;
        }

        /// <summary>The faster list is first cut back to MaxFasterChars on its own; then
        /// lists are cut back until the whole result fits MaxResultChars: fewer_people
        /// first, then relieves_overload, then faster.  Omitted counts are kept so the
        /// reader knows there is more.</summary>
        private static void FitResult(Dictionary<string, object> Out, Dictionary<string, object> Omitted, List<Candidate> Faster, int nFasterOmitted, PeopleIdeas P)
        {
            // Works on copies, so the candidate lists owned by the caller are not shortened.
            var F = Faster.ToList();
            var Rel = Ranked(P.Relieves).Take(MaxIdeas).ToList();
            var Few = Ranked(P.Fewer).Take(MaxIdeas).ToList();
            int nRelOmitted = P.Relieves.Count - Rel.Count;
            int nFewOmitted = P.Fewer.Count - Few.Count;
            // Each call rewrites Out's lists from the current copies and measures the whole
            // dictionary, including keys Out already holds such as baseline and goal. The omitted
            // and note keys are added after this call and are not measured.
            Func<string> Json = () =>
            {
                Out["faster"] = F.Select(Render).ToList();
                if (P.Applies)
                {
                    Out["relieves_overload"] = Rel.Select(RenderPeople).ToList();
                    Out["fewer_people"] = Few.Select(RenderPeople).ToList();
                }
                return AiJson.Serialize(Out);
            };
            // The faster list always keeps at least its top idea in this first pass.
            while (F.Count > 1 && AiJson.Serialize(F.Select(Render).ToList()).Length > MaxFasterChars)
            { F.RemoveAt(F.Count - 1); nFasterOmitted++; }
            // Ideas come off the end of each list, so the lowest-ranked go first. The loop also
            // stops when every list is empty, even if the text is still too long.
            while (Json.Invoke().Length > MaxResultChars && (Few.Count > 0 || Rel.Count > 0 || F.Count > 0))
            {
                if (Few.Count > 0) { Few.RemoveAt(Few.Count - 1); nFewOmitted++; }
                else if (Rel.Count > 0) { Rel.RemoveAt(Rel.Count - 1); nRelOmitted++; }
                else { F.RemoveAt(F.Count - 1); nFasterOmitted++; }
            }
            // The final call leaves Out holding exactly the lists that survived.
            Json.Invoke();
            Omitted["faster"] = nFasterOmitted;
            if (P.Applies)
            {
                Omitted["relieves_overload"] = nRelOmitted;
                Omitted["fewer_people"] = nFewOmitted;
            }
        }

        /// <summary>Per project, so a portfolio's two ideas of the same kind are never
        /// ranked against each other: they are different projects' schedules.</summary>
        private static void SetPortfolioLists(Dictionary<string, object> Entry, Member M,
            List<Candidate> F, List<Candidate> Rel, List<Candidate> Few, int nFO, int nRO, int nFewO)
        {
            // The omitted counts for the people lists appear only when people ideas apply to this
            // project.
            Entry["faster"] = F.Select(Render).ToList();
            var om = new Dictionary<string, object> { { "faster", nFO } };
            if (M.People.Applies)
            {
                Entry["relieves_overload"] = Rel.Select(RenderPeople).ToList();
                Entry["fewer_people"] = Few.Select(RenderPeople).ToList();
                om["relieves_overload"] = nRO;
                om["fewer_people"] = nFewO;
            }
            Entry["omitted"] = om;
        }

        /// <summary>Each round takes one idea from every project in turn (fewer_people,
        /// then relieves_overload, then faster), so a project is never emptied while
        /// another still has a dozen; the shared capacity list is cut back after each
        /// round.  Per-project omitted counts are kept.</summary>
        private static void FitPortfolio(Dictionary<string, object> Out, Dictionary<string, object> Omitted, List<Member> Ms, List<Candidate> Capacities)
        {
            // Parallel arrays hold each project's working lists and omitted counts, indexed like
            // Ms and Entries.
            int n = Ms.Count;
            var F = new List<Candidate>[n];
            var Rel = new List<Candidate>[n];
            var Few = new List<Candidate>[n];
            var nFO = new int[n];
            var nRO = new int[n];
            var nFewO = new int[n];
            var Entries = new List<Dictionary<string, object>>();
            for (int i = 0; i < n; i++)
            {
                Member m = Ms[i];
                F[i] = m.Faster.ToList();
                nFO[i] = m.FasterOmitted;
                Rel[i] = Ranked(m.People.Relieves).Take(MaxIdeas).ToList();
                nRO[i] = m.People.Relieves.Count - Rel[i].Count;
                Few[i] = Ranked(m.People.Fewer).Take(MaxIdeas).ToList();
                nFewO[i] = m.People.Fewer.Count - Few[i].Count;
                // Each project's faster list is first held to MaxFasterChars on its own, keeping
                // at least one idea.
                while (F[i].Count > 1 && AiJson.Serialize(F[i].Select(Render).ToList()).Length > MaxFasterChars)
                { F[i].RemoveAt(F[i].Count - 1); nFO[i]++; }
                Entries.Add(new Dictionary<string, object>
                {
                    { "project", m.Base.ProjectName },
                    { "baseline", new Dictionary<string, object> { { "critical_path_hours", Math.Round(m.Base.LengthHours, 2) } } }
                });
            }
            // Capacity ideas are ranked like relieves, with the top five kept.
            var Cap = Ranked(Capacities).Take(MaxIdeas).ToList();
            int nCapOmitted = Capacities.Count - Cap.Count;

            // Each call rewrites every project entry, the capacity list and the omitted counts,
            // then measures the whole output.
            Func<string> Json = () =>
            {
                for (int i = 0; i < n; i++)
                    SetPortfolioLists(Entries[i], Ms[i], F[i], Rel[i], Few[i], nFO[i], nRO[i], nFewO[i]);
                Out["projects"] = Entries.Cast<object>().ToList();
                Out["capacity"] = Cap.Select(RenderPeople).ToList();
                Omitted["capacity"] = nCapOmitted;
                Out["omitted"] = Omitted;
                return AiJson.Serialize(Out);
            };
            while (Json.Invoke().Length > MaxResultChars)
            {
                bool bDropped = false;
                // One pass drops at most one idea per project, stopping as soon as the text fits.
                // Projects earlier in the list give up an idea first within a round.
                for (int i = 0; i < n && Json.Invoke().Length > MaxResultChars; i++)
                {
                    if (Few[i].Count > 0) { Few[i].RemoveAt(Few[i].Count - 1); nFewO[i]++; bDropped = true; }
                    else if (Rel[i].Count > 0) { Rel[i].RemoveAt(Rel[i].Count - 1); nRO[i]++; bDropped = true; }
                    else if (F[i].Count > 0) { F[i].RemoveAt(F[i].Count - 1); nFO[i]++; bDropped = true; }
                }
                // After each round, one capacity idea is dropped if the text is still too long.
                if (Json.Invoke().Length > MaxResultChars && Cap.Count > 0)
                { Cap.RemoveAt(Cap.Count - 1); nCapOmitted++; bDropped = true; }
                // When nothing could be dropped the loop ends, even if the text is over the limit.
                if (!bDropped) break;
            }
            Json.Invoke();
        }

        private static string PortfolioPeopleNote(List<Member> Ms)
        {
            string s;
            // If no project has people ideas, the first non-empty reason among them is given.
            if (Ms.Where(m => m.People.Applies).ToList().Count == 0)
            {
                string Why = Ms.Select(m => m.People.Reason).FirstOrDefault(r => r.Length > 0) ?? "resource data is not available";
                return " Ideas about people (reassign, capacity, release a person) are not offered: " + Why + ".";
            }
            s = " relieves_overload counts person-weeks over capacity removed and fewer_people counts people released, never hours. Do not compare saves_hours with person_weeks_relieved: they measure different things. capacity ideas are per person across all the projects, advisory, and not stored changes. A reassignment leaves critical_path_hours unchanged and may lengthen the real finish; new_overload_created is person-weeks pushed over capacity by the change (counted over every project's weeks), and baseline minus relieved plus new is not a total. baseline.over_capacity_person_weeks counts a shared person's week once.";
            // Only the first partial project's reason is quoted, while the note applies to all of
            // them.
            Member bPartial = Ms.FirstOrDefault(m => m.Base.ResourcesPartial);
            if (bPartial != null) s += " Not complete: " + bPartial.Base.ResourcesReason + ", so ideas cover only the people fetched.";
            Member bNo = Ms.FirstOrDefault(m => !m.People.Applies);
            // Every project without people ideas is named, but only the first one's reason is
            // given.
            if (bNo != null) s += " No people ideas for " + string.Join(", ", Ms.Where(m => !m.People.Applies).Select(m => m.Base.ProjectName))
                + ": " + (bNo.People.Reason.Length > 0 ? bNo.People.Reason : "resource data is not available") + ".";
            return s;
        }

        private static string PeopleNote(DiagnosisResult R, PeopleIdeas P)
        {
            // Shared wording with the portfolio note, minus the cross-project remarks.
            if (!P.Applies)
                return " Ideas about people (reassign, capacity, release a person) are not offered: " + P.Reason + ".";
            string s = " relieves_overload counts person-weeks over capacity removed and fewer_people counts people released, never hours. Do not compare saves_hours with person_weeks_relieved: they measure different things. A capacity idea is advisory and is not a stored change. A reassignment leaves critical_path_hours unchanged and may lengthen the real finish; new_overload_created is person-weeks pushed over capacity by the change, and baseline minus relieved plus new is not a total.";
            if (R.ResourcesPartial)
                s += " Not complete: " + R.ResourcesReason + ", so ideas cover only the people fetched.";
            // The release reason is shown only when no release idea survived scoring.
            if (P.Fewer.Count == 0 && P.ReleaseReason.Length > 0)
                s += " No one can be released: " + P.ReleaseReason + ".";
            return s;
        }

        /// <summary>
        /// One shape for every kind. Saves and NewLength are hours for faster ideas. Link and
        /// Operation are set only for trims. Relieved, NewOverload, Rows, TasksMoved and Operations
        /// are set for people ideas. Seq bands are 1 up for trims and reassigns, 1001 up for
        /// shortenings, 2001 up for capacity, and 3001 up for releases.
        /// </summary>
        private class Candidate
        {
            public string Kind = "", What = "", Assumes = "", Project = "";
            public double Saves, NewLength;
            public bool Advisory;
            public int Seq;
            public AiDiagLink Link;
            public Dictionary<string, object> Operation;
            public double Relieved;
            public int NewOverload;
            public int Rows;
            public int TasksMoved;
            public List<object> Operations;
        }

        /// <summary>
        /// Per-project state in a portfolio. Faster and People stay empty until the scoring pass
        /// runs. Ran records that it did.
        /// </summary>
        private sealed class Member
        {
            public AiDiagnosisGraph G;
            public DiagnosisResult Base;
            public List<Candidate> Faster = new List<Candidate>();
            public PeopleIdeas People = new PeopleIdeas();
            public int FasterOmitted;
            public bool Ran;
        }

        /// <summary>The time budget of one call, shared by every step of it.</summary>
        internal sealed class Clock
        {
            /// <summary>
            /// Timing starts when the Clock is built, so the budget covers everything from that
            /// moment on.
            /// </summary>
            private readonly Stopwatch W = Stopwatch.StartNew();
            /// <summary>
            /// BudgetSeconds is read on every check, not fixed when the clock is built.
            /// </summary>
            public bool Spent { get { return W.Elapsed.TotalSeconds >= BudgetSeconds; } }
            /// <summary>
            /// The method form lets the clock be passed as the diagnosis options' ShouldStop
            /// delegate.
            /// </summary>
            public bool ShouldStop() { return Spent; }
        }
    }
}
