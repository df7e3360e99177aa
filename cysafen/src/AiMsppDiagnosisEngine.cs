/*
 * Per-task facts, assignee entries and a graph container that pairs a schedule graph with those
 * facts. Each type has a Copy method, and AiDiagnosisGraph.Copy calls the others to duplicate
 * every fact and its entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace cysafen
{
    internal class AiDiagTaskFacts
    {
        public bool ByPercent;
        public bool Summary;
        public bool Completed;
        public bool AssignedUnresolved;
        public double RemainingHours;
        public DateTime? Start, Finish;
        public string DisplayName = "";
        public bool Visible = true;
        public AiDiagTaskFacts Copy()
        {
            // Assigned is rebuilt from a copy of each entry, so changing the copy's list or
            // entries leaves the original untouched; the other fields are strings, bools, a number
            // and nullable dates.
            return new AiDiagTaskFacts { DisplayName = DisplayName, Visible = Visible, ByPercent = ByPercent, Summary = Summary,
                Completed = Completed, AssignedUnresolved = AssignedUnresolved, RemainingHours = RemainingHours,
                Start = Start, Finish = Finish, Assigned = Assigned.Select(e => e.Copy()).ToList() };
        }
        public List<AiDiagEntry> Assigned = new List<AiDiagEntry>();
    }
    internal class AiDiagEntry
    {
        public string Id = "", RawName = "", DisplayName = "";
        public bool IsGroup, Resolved, InScope = true;
        public AiDiagEntry Copy() { return new AiDiagEntry { Id = Id, RawName = RawName, DisplayName = DisplayName, IsGroup = IsGroup, Resolved = Resolved, InScope = InScope }; }
    }
    internal class AiDiagnosisGraph
    {
        public bool AssignmentsWithheld;
        public AiDiagnosisGraph Copy()
        {
            var copy = new AiDiagnosisGraph { ProjectId = ProjectId, ProjectName = ProjectName, G = G.Copy(), AssignmentsWithheld = AssignmentsWithheld };
            // The copy's Facts dictionary comes from the field initializer, so it keeps the
            // case-insensitive comparer; each value is copied rather than shared.
            foreach (var kv in Facts) copy.Facts[kv.Key] = kv.Value.Copy();
            return copy;
        }
        public string ProjectId = "";
        public string ProjectName = "";
        public AiProposalImpact.Graph G = new AiProposalImpact.Graph();
        // Per-task date and assignment state.
        public Dictionary<string, AiDiagTaskFacts> Facts = new Dictionary<string, AiDiagTaskFacts>(StringComparer.OrdinalIgnoreCase);
    }
}
