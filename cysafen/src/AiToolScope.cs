#nullable disable
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace cysafen
{
    // What the user picked as the subject of a work item read, captured when the AI draft
    // starts: one project, picked tasks, a report filter, a snapshot of ids, or nothing.
    public class AiToolScope
    {
        public const string KindNone = "None";
        public const string KindProject = "Project";
        public const string KindTasks = "Tasks";

        public const string SourceProject = "project";
        public const string SourceIds = "ids";
        public const string SourceFilter = "filter";
        public const string SourceSnapshot = "snapshot";
        public const int MaxIds = 500;                    // what a picker may send

        /// <summary>
        /// Static, so changing it affects every scope in the process.
        /// </summary>
        public static int StaleMinutes = 15;

        public string Kind = KindNone;
        public string Source = "";
        public string ProjectId = "";

        // The project's title, captured at the same moment as ProjectId.
        public string ProjectName = "";

        public List<string> Ids = new List<string>();
        public List<object> Filters = new List<object>();   // filter source only: the report query's own filters
        public string FilterText = "";                       // filter source only: the same filters rendered as text
        public string Origin = "";

        // The counts when the scope was captured, and when that was.
        public int CapturedCount;
        public int CapturedProjects;
        public DateTime CapturedUtc = DateTime.UtcNow;

        public bool IsNone => (Kind == KindNone);

        public static AiToolScope None()
        {
            return new AiToolScope();
        }

        // What the prompt and status line say about the scope, and how far the live count has
        // drifted from the captured one.
        public static AiScopeInfo Describe(AiToolContext ctx)
        {
            // ctx may be null, in which case the scope is treated as none.
            return Describe(ctx, (ctx == null) ? null : ctx.Scope);
        }

        public static AiScopeInfo Describe(AiToolContext ctx, AiToolScope S)
        {
            AiScopeInfo D = new AiScopeInfo();
            // A null or empty scope skips the count query entirely.
            if ((S == null) || S.IsNone)
            {
                D.Kind = KindNone;
                D.Description = "none. The AI will use only what you name in your message.";
                D.Line = "Scope: " + D.Description;
                return D;
            }
            int nNow;
            int projectsNow;
            bool counted = AiToolSet.CountScope(ctx, S, out nNow, out projectsNow);
            D.Kind = S.Kind;
            D.Count = nNow;
            D.CapturedCount = S.CapturedCount;

            // When the count fails, the project line says just "tasks" instead of a number.
            string countText = counted ? (nNow.ToString() + " task" + (nNow == 1 ? "" : "s")) : "tasks";
            if (S.Kind == KindProject)
            {
                D.Description = "project " + AiToolSet.CleanName(S.ProjectName) + " (" + countText + ")";
            }
            else if (S.Source == SourceFilter)
            {
                D.Description = "tasks matching: " + S.FilterText + " (" + nNow.ToString() + " now)";
                // Drift is reported only for filter and picked-id scopes, and only when the live
                // count succeeded.
                if (counted && (S.CapturedCount != nNow))
                {
                    D.Drift = "was " + S.CapturedCount.ToString() + " task" + (S.CapturedCount == 1 ? "" : "s") + ", now " + nNow.ToString();
                }
            }
            else if (S.Source == SourceSnapshot)
            {
                D.Description = "snapshot of " + nNow.ToString() + " task" + (nNow == 1 ? "" : "s")
                    + " (this filter cannot be saved)";
            }
            else
            {
                D.Description = nNow.ToString() + " task" + (nNow == 1 ? "" : "s")
                    + ((projectsNow > 0) ? (" in " + projectsNow.ToString() + " project" + (projectsNow == 1 ? "" : "s")) : "")
                    + " (picked)";
                if (counted && (S.CapturedCount != nNow))
                {
                    D.Drift = "was " + S.CapturedCount.ToString() + " task" + (S.CapturedCount == 1 ? "" : "s") + ", now " + nNow.ToString();
                }
            }

            // Age is measured at each call, so a scope turns stale after StaleMinutes (15) without
            // being recaptured. At 40 minutes the status reads "selected 40 minutes ago"; before
            // 15 it shows the capture time, such as "selected 14:32".
            double ageMinutes = (DateTime.UtcNow - S.CapturedUtc).TotalMinutes;
            // Clamped so a capture time slightly in the future reads as 0 rather than a negative
            // age.
            D.AgeMinutes = (int)Math.Max(0, ageMinutes);
            D.Stale = ageMinutes >= StaleMinutes;
            // CapturedUtc is UTC, so it goes to machine-local first. ToUserZone then shifts it
            // only when the user's zone differs.
            DateTime capturedLocal = S.CapturedUtc.ToLocalTime();
            string captured = ((ctx != null) ? ctx.ToUserZone(capturedLocal) : capturedLocal).ToString("HH:mm", CultureInfo.InvariantCulture);
            D.Age = D.Stale ? ("selected " + ((int)ageMinutes).ToString() + " minutes ago") : ("selected " + captured);
            D.Line = "Scope: " + D.Description;
            return D;
        }
    }

    // The scope a screen hands over when it opens the AI window.
    public class AiScopeRequest
    {
        public string Kind = AiToolScope.KindNone;
        public string ProjectId = "";
        public List<string> Ids = new List<string>();
        public List<object> Filters;
        public string FilterText = "";
        public string Origin = "";
        public string EntryPoint = "";
        public bool Snapshot;
    }

    // Describe's output. The prompt quotes Description and Line; the status line reads Stale
    // and Age. The counts are for logic and logging.
    public class AiScopeInfo
    {
        public string Kind = AiToolScope.KindNone;
        public string Description = "";
        public string Line = "";                   // rendered "Scope: ..." line, "Scope: none..." when empty
        public int Count;
        public int CapturedCount;
        public bool Stale;
        public int AgeMinutes;
        public string Age = "";                    // short status text, e.g. "selected 14:32" or "selected 40 minutes ago"
        public string Drift = "";                  // captured count differs from now, e.g. "was 12 tasks, now 11"; empty when they agree or uncounted
    }
}
