/*
 * Describes the properties an AI proposal may write on three kinds of project data, and records
 * each proposal's lifecycle as events that render as one-line summaries. AiWriteRegistry keeps one
 * static catalogue per entity. For picks a catalogue by entity name, and Find looks up one
 * property in it by a loosely written name. The lists that For returns are the shared static
 * instances, so any change a caller makes to one is seen by every later caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace cysafen
{
    /// <summary>One proposal lifecycle event.</summary>
    public class AiProposalEvent
    {
        public DateTime Utc = DateTime.UtcNow;
        public string Kind = ""; // Proposed / Refused / Applied / Cancelled / Undone / Expired
        public string UserName = "";
        public string Detail = "";
        public string Arguments = "";
        /// <summary>
        /// When Number is 0 or negative, ToLine calls the proposal "Proposal" instead of "P" plus
        /// the number.
        /// </summary>
        public int Number;
        public int Operations;
        public int Matched;
        public int Changed;
        public int Skipped;
        public int ElapsedMs;
        public int Missing;
        /// <summary>
        /// Picks the wording by Kind. bWithData only matters for Refused, where Detail is added
        /// when it is true and Detail is non-empty. Expired always adds a non-empty Detail. For
        /// example, Proposed with Number 7, Changed 3, Matched 5, Skipped 2, Operations 1 and
        /// Missing 0 gives "P7 proposed: 3 of 5 rows, 2 skipped, 1 operation".
        /// </summary>
        public string ToLine(bool bWithData)
        {
            string sHandle = Number > 0 ? "P" + Number : "Proposal";
            // Only the Applied, Cancelled and Undone lines use sWho; an empty UserName drops the "
            // by ..." part.
            string sWho = UserName.Length > 0 ? " by " + UserName : "";
            switch (Kind)
            {
                case "Proposed":
                    // Plurals are chosen by count. Operations 1 gives "operation" and any other
                    // count gives "operations". The missing-resources clause appears only when
                    // Missing is above 0, e.g. Missing 2 adds ", 2 resources missing".
                    return sHandle + " proposed: " + Changed + " of " + Matched + " rows, " +
                        Skipped + " skipped, " + Operations + " operation" + (Operations == 1 ? "" : "s") +
                        (Missing > 0 ? ", " + Missing + " resource" + (Missing == 1 ? "" : "s") + " missing" : "");
                case "Refused":
                    return sHandle + " refused" + (bWithData && Detail.Length > 0 ? ": " + Detail : "");
                case "Applied":
                    // N0 with the invariant culture groups thousands with commas whatever the
                    // server culture is, so 12345 prints as "12,345 ms".
                    return sHandle + " applied" + sWho + ": " + Changed + " changed, " + Skipped + " skipped, " + ElapsedMs.ToString("N0", System.Globalization.CultureInfo.InvariantCulture) + " ms";
                case "Cancelled":
                    return sHandle + " cancelled" + sWho;
                case "Undone":
                    return sHandle + " undone" + sWho + ": " + Changed + " rows restored";
                case "Expired":
                    return sHandle + " expired" + (Detail.Length > 0 ? ": " + Detail : "");
                default:
                    // An unlisted Kind falls through to the handle plus the raw Kind text, e.g.
                    // "P3 Archived".
                    return sHandle + " " + Kind;
            }
        }
    }

    /// <summary>
    /// One declared writable property of a project data entity.
    /// </summary>
    public class AiWriteProperty
    {
        public string Name;
        public string EngineColumn;       // the engine column of the property
        public string DbColumn = "";      // "" when the property is not a date
        public string[] Modes;            // A subset of {set, add, adjust, remove}
        public string ValueForm;          // How the write's value is shaped for this property
        public string Phrase;             // Description wording, e.g. "percent complete"
        public bool AllowOnCompleted;     // Allowed on completed items
        public bool ExternalEffect;       // Applying it triggers e-mail/notification work a proposal's undo cannot recall
        /// <summary>
        /// IsDate is derived from DbColumn and reads its Length, so DbColumn must stay non-null;
        /// its empty-string default means "not a date".
        /// </summary>
        public bool IsDate { get { return DbColumn.Length > 0; } }
        public bool IsLink;               // A Predecessors/Successors dependency list
        public bool RowIsSuccessor;       // IsLink: the in-scope row is the proposal's SUCCESSOR and each listed task its PREDECESSOR; otherwise the in-scope row is the predecessor and the listed tasks become its successors
    }

    /// <summary>
    /// The per-entity catalogue of writable properties.
    /// </summary>
    public static class AiWriteRegistry
    {
        /// <summary>
        /// Task catalogue. Modes limits which write modes each property accepts: only Assignment
        /// takes set, add and remove, and the two dependency lists take only add and remove. Only
        /// Completed is flagged ExternalEffect, and the properties without AllowOnCompleted stay
        /// false for completed tasks.
        /// </summary>
        private static readonly List<AiWriteProperty> ProjectTasks = new List<AiWriteProperty>
        {
            new AiWriteProperty { Name = "PercentComplete", EngineColumn = "Percent_Property", Modes = new[] { "set", "adjust" }, ValueForm = "set: whole number 1 to 100; adjust: {\"add\": n} (n added to each task's percent, negative to subtract) or {\"mul\": n} (each percent times n); the result is rounded and a task whose result is outside 1 to 100 is skipped", Phrase = "percent complete" },
            new AiWriteProperty { Name = "StartDate", EngineColumn = "StartDate_Property", DbColumn = "StartDate", Modes = new[] { "set", "adjust" }, ValueForm = "set: an ISO date yyyy-MM-dd (the time of day stays); adjust: {\"add_days\": n}, n a whole number of calendar days, not 0, at most 3650, negative = earlier", Phrase = "start date" },
            new AiWriteProperty { Name = "FinishDate", EngineColumn = "FinishDate_Property", DbColumn = "FinishDate", Modes = new[] { "set", "adjust" }, ValueForm = "as StartDate; skipped where the finish is calculated", Phrase = "finish date" },
            new AiWriteProperty { Name = "DueDate", EngineColumn = "DueDate_Property", DbColumn = "DueDate", Modes = new[] { "set", "adjust" }, ValueForm = "as StartDate", Phrase = "due date" },
            new AiWriteProperty { Name = "PlannedHours", EngineColumn = "Duration_Property", Modes = new[] { "set", "adjust" }, ValueForm = "set: hours, a number above 0; adjust: {\"add\": hours} or {\"mul\": factor} applied to each task's own planned hours; never below the hours already logged", Phrase = "planned hours" },
            new AiWriteProperty { Name = "Completed", EngineColumn = "Completed_Property", Modes = new[] { "set" }, ValueForm = "true or false; true queues a completion e-mail to the assignees, which Undo cannot recall; false reopens the task", Phrase = "completed", AllowOnCompleted = true, ExternalEffect = true },
            new AiWriteProperty { Name = "Assignment", EngineColumn = "Assign_Property", Modes = new[] { "set", "add", "remove" }, ValueForm = "a list of user or workgroup ids (find_entities); set replaces the assignment, add keeps the others, remove takes these out; never leaves a task with nobody", Phrase = "assignment" },
            new AiWriteProperty { Name = "Predecessors", EngineColumn = "Predecessors_Property", Modes = new[] { "add", "remove" }, IsLink = true, RowIsSuccessor = true, ValueForm = "a list of task ids of the same project, each with an optional [FS+2] suffix (type FS, SS, FF or SF, then a lag in days); the listed tasks become (add) or stop being (remove) predecessors of each task in the scope", Phrase = "predecessors" },
            new AiWriteProperty { Name = "Successors", EngineColumn = "Successors_Property", Modes = new[] { "add", "remove" }, IsLink = true, RowIsSuccessor = false, ValueForm = "as Predecessors; the listed tasks become (add) or stop being (remove) successors of each task in the scope", Phrase = "successors" },
            new AiWriteProperty { Name = "Description", EngineColumn = "Description_Property", Modes = new[] { "set" }, ValueForm = "text, at most 2000 characters (control characters other than line breaks and tabs are removed); replaces the whole description", Phrase = "description", AllowOnCompleted = true },
            new AiWriteProperty { Name = "Name", EngineColumn = "Name_Property", Modes = new[] { "set" }, ValueForm = "text, 1 to 255 characters (control characters are removed); renames the task", Phrase = "name", AllowOnCompleted = true },
            new AiWriteProperty { Name = "Status", EngineColumn = "Status_Property", Modes = new[] { "set" }, ValueForm = "text, 1 to 255 characters: the task's free-text status (control characters are removed); to finish a task use Completed or PercentComplete", Phrase = "status", AllowOnCompleted = true },
            new AiWriteProperty { Name = "Billable", EngineColumn = "Billable_Property", Modes = new[] { "set" }, ValueForm = "true or false", Phrase = "billable", AllowOnCompleted = true },
            new AiWriteProperty { Name = "CategoryId", EngineColumn = "Category_Property", Modes = new[] { "set" }, ValueForm = "a category id (find_entities); cannot be cleared", Phrase = "category", AllowOnCompleted = true },
            new AiWriteProperty { Name = "SubprojectId", EngineColumn = "Subproject_Property", Modes = new[] { "set" }, ValueForm = "a subproject id of the task's own project; cannot be cleared", Phrase = "subproject" },
            new AiWriteProperty { Name = "Order", EngineColumn = "Order", Modes = new[] { "set" }, ValueForm = "\"last\", \"first\", {\"after\": task id} or {\"before\": task id}; scope is {\"ids\":[the one task to move]}; every task of its project is renumbered 1 to N in list order (a proposal of its own)", Phrase = "order", AllowOnCompleted = true },
        };

        /// <summary>
        /// Static field initializers run in textual order, but EntityProps reads no fields, so
        /// building this list here is safe. Projects get the four shared entries plus an Assignment
        /// entry that, unlike the task one, is allowed on completed items and marked
        /// ExternalEffect.
        /// </summary>
        private static readonly List<AiWriteProperty> ProjectProps = EntityProps("project")
            .Concat(new[] { new AiWriteProperty
            {
                Name = "Assignment", EngineColumn = "Assignment", Modes = new[] { "set", "add", "remove" },
                ValueForm = "a list of user or workgroup ids (find_entities); set replaces who the project is assigned to, add keeps the others, remove takes these out; never leaves the project with nobody (no assignment means everyone can see it; assigned, only those users can)",
                Phrase = "assignment", AllowOnCompleted = true, ExternalEffect = true
            } }).ToList();

        /// <summary>
        /// Subprojects get only the four shared entries, with no Assignment.
        /// </summary>
        private static readonly List<AiWriteProperty> SubprojectProps = EntityProps("subproject");

        /// <summary>
        /// Builds new descriptor objects on each call, so the project and subproject lists never
        /// share instances. sWhat only changes the ValueForm wording, e.g. "renames the project".
        /// The two date entries set DbColumn, so IsDate is true for them. Unlike the task dates,
        /// they accept only set and not adjust.
        /// </summary>
        private static List<AiWriteProperty> EntityProps(string sWhat)
        {
            List<AiWriteProperty> oOut = new List<AiWriteProperty>();
            oOut.Add(new AiWriteProperty { Name = "Name", EngineColumn = "Name", Modes = new[] { "set" }, ValueForm = "text, 1 to 255 characters; renames the " + sWhat, Phrase = "name", AllowOnCompleted = true });
            oOut.Add(new AiWriteProperty { Name = "Status", EngineColumn = "Status", Modes = new[] { "set" }, ValueForm = "text, 1 to 255 characters: the " + sWhat + "'s free-text status", Phrase = "status", AllowOnCompleted = true });
            oOut.Add(new AiWriteProperty { Name = "StartDate", EngineColumn = "StartDate", DbColumn = "StartDate", Modes = new[] { "set" }, ValueForm = "an ISO date yyyy-MM-dd", Phrase = "start date", AllowOnCompleted = true });
            oOut.Add(new AiWriteProperty { Name = "FinishDate", EngineColumn = "FinishDate", DbColumn = "FinishDate", Modes = new[] { "set" }, ValueForm = "an ISO date yyyy-MM-dd", Phrase = "finish date", AllowOnCompleted = true });
            return oOut;
        }

        /// <summary>
        /// The comparison ignores case but needs the exact name, so "projecttasks" matches and
        /// "ProjectTask" does not. A null or unknown entity gives a new empty list rather than
        /// null, so callers can enumerate the result without checking it.
        /// </summary>
        public static List<AiWriteProperty> For(string sEntity)
        {
            if (string.Equals(sEntity, "ProjectTasks", StringComparison.OrdinalIgnoreCase)) return ProjectTasks;
            if (string.Equals(sEntity, "Projects", StringComparison.OrdinalIgnoreCase)) return ProjectProps;
            if (string.Equals(sEntity, "Subprojects", StringComparison.OrdinalIgnoreCase)) return SubprojectProps;
            return new List<AiWriteProperty>();
        }

        public static AiWriteProperty Find(string sEntity, string sName)
        {
            // Removes underscores and spaces before comparing, so "percent_complete" and "Percent
            // Complete" both become "percentcomplete", which matches "PercentComplete" ignoring
            // case. Other separators, such as hyphens, are kept and will not match. A null name
            // becomes "" and finds nothing.
            string sKey = (sName ?? "").Replace("_", "").Replace(" ", "");
            // Returns null when there is no match or the entity is unknown. Names are unique
            // within each catalogue, so FirstOrDefault can only ever find one entry.
            return For(sEntity).FirstOrDefault(p => string.Equals(p.Name, sKey, StringComparison.OrdinalIgnoreCase));
        }
    }
}
