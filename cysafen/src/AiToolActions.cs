using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace cysafen
{
    /// <summary>
    /// The row-scope computations, once, so that every read tool and every
    /// proposal obeys the same rule.
    /// </summary>
    public static class AiToolRowScope
    {
        /// <summary>
        /// The signed-in user's own id, plus the id of every ancestor
        /// group in the user-parent hierarchy.
        /// </summary>
        public static List<string> AncestorSet(GlobalVars gv)
        {
            List<string> Ids = new List<string>();
            // GetParentIds fills the list through the ref argument.
            new UserSet(gv).GetGlobalUserSet(false).GetParentIds(gv.UserLogin.sUserId, ref Ids);
            // The user's own id is added only when the parent walk did not return it, so it
            // appears once.
            if (!Ids.Contains(gv.UserLogin.sUserId))
            {
                Ids.Add(gv.UserLogin.sUserId);
            }
            return Ids;
        }

        /// <summary>
        /// Mechanism A, column-parameterized: true when <paramref name="sObjectIdExpr"/>
        /// names no OrgObjects row, or an OrgObjects row that is global
        /// (OrganizationID empty) or carries one of the ancestor ids. The ids
        /// are appended to <paramref name="Params"/> in order and the
        /// placeholders written in the same order.
        /// </summary>
        public static string MechanismA(string sObjectIdExpr, List<string> Ancestors, List<object> Params)
        {
            System.Text.StringBuilder S = new StringBuilder();
            // The column expression is written into the SQL text as given; only the ancestor ids
            // go through placeholders. An object with no OrgObjects row passes.
            S.Append("(NOT EXISTS (SELECT 1 FROM OrgObjects o WHERE o.ObjectID = " + sObjectIdExpr + ")");
            S.Append(" OR EXISTS (SELECT 1 FROM OrgObjects o WHERE o.ObjectID = " + sObjectIdExpr);
            // An OrganizationID that is NULL or empty marks the object as global.
            S.Append(" AND (o.OrganizationID IS NULL OR o.OrganizationID = ''");
            // With no ancestors the IN clause is left out, because "IN ()" is not valid SQL. Only
            // global or unlisted objects then pass.
            if (Ancestors.Count > 0)
            {
                S.Append(" OR o.OrganizationID IN (");
                for (int I = 0; I < Ancestors.Count; I++)
                {
                    // Params is shared by the whole query, so placeholders and values must be
                    // appended in the order they appear in the final SQL. With the ancestors u1
                    // and g1 this writes "IN (?,?)" and appends u1, then g1.
                    S.Append(I == 0 ? "?" : ",?");
                    Params.Add(Ancestors[I]);
                }
                S.Append(")");
            }
            S.Append(")))");
            return S.ToString();
        }

        /// <summary>
        /// Mechanism A applied to the joined project: the row's project either
        /// is missing, is global or carries an ancestor id. Superusers get no
        /// condition.
        /// </summary>
        public static string ProjectDependent(GlobalVars gv, List<object> Params)
        {
            // An empty string means no condition, and the caller must then add no AND.
            if (gv.UserLogin.bSuperuser)
            {
                return "";
            }
            // Projects.GUID IS NULL lets through rows whose joined project is absent.
            return "(Projects.GUID IS NULL OR " + MechanismA("Projects.GUID", AncestorSet(gv), Params) + ")";
        }

        /// <summary>Mechanism A for a row's own object id (tasks, projects).</summary>
        public static string OwnObject(GlobalVars gv, string sIdExpr, List<object> Params)
        {
            if (gv.UserLogin.bSuperuser)
            {
                return "";
            }
            return MechanismA(sIdExpr, AncestorSet(gv), Params);
        }

        /// <summary>
        /// The id list A - the user's assigned users and their ancestors plus
        /// the user, and every ancestor of the user. Null when the user is
        /// unrestricted (administrator with no user assignments).
        /// </summary>
        public static List<string> AllowedUserIds(GlobalVars gv)
        {
            string UserId = gv.UserLogin.sUserId;
            List<string> AssignedUserIds;
            List<string> AssignedGroupIds;
            new OrgObjectSet(gv).QueryObjectAssignmentsNonGroupUsers(
                UserId, out AssignedUserIds, out AssignedGroupIds);

            UserSet Users = new UserSet(gv);
            List<string> A = new List<string>();

            if (AssignedUserIds.Count > 0)
            {
                A.AddRange(AssignedUserIds);
                A.AddRange(Users.QueryParentIds(AssignedUserIds));
                A.Add(UserId);
            }
            else
            {
                // A null list means unrestricted. MechanismB turns null into no condition.
                if (gv.UserLogin.bAdmin)
                {
                    return null;
                }
                A.Add(UserId);
            }

            // Both branches add the signed-in user's ancestors.
            A.AddRange(Users.QueryParentIds(new List<string> { UserId }));
            // Duplicates from the assigned users, their parents and the user's own ancestors
            // collapse case-insensitively, so each id gets one placeholder.
            return A.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Mechanism B, column-parameterized: the user column of a joined row
        /// (<c>Tasks.EmployeeID</c>) must be a member of A. The ids are one IN
        /// list of placeholders, or one STRING_SPLIT parameter when
        /// <paramref name="bStringSplit"/> is set or there are more than 1000.
        /// </summary>
        public static string MechanismB(string sUserColumn, List<string> Allowed, List<object> Params, bool bStringSplit)
        {
            if (Allowed == null)
            {
                return "";
            }
            // The joined form binds exactly one parameter however long the list is.
            if (bStringSplit || Allowed.Count > 1000)
            {
                // The ids are joined with commas, so an id that contains a comma would split into
                // two values.
                Params.Add(string.Join(",", Allowed));
                return sUserColumn + " IN (SELECT value FROM STRING_SPLIT(CAST(? AS nvarchar(max)), ','))";
            }
            System.Text.StringBuilder S = new StringBuilder(sUserColumn + " IN (");
            for (int I = 0; I < Allowed.Count; I++)
            {
                S.Append(I == 0 ? "?" : ",?");
                Params.Add(Allowed[I]);
            }
            S.Append(")");
            return S.ToString();
        }

        /// <summary>
        /// The caller's Mechanism C input: allowed ids A, the ancestor lists
        /// per id in A, and whether the user is unrestricted.
        /// </summary>
        public class TaskScope
        {
            public List<string> UserIds = new List<string>();
            public Dictionary<string, List<string>> ParentsByUser = new Dictionary<string, List<string>>();
            public bool Unrestricted;
        }

        public static TaskScope BuildTaskScope(GlobalVars gv)
        {
            TaskScope S = new TaskScope();
            string UserId = gv.UserLogin.sUserId;

            List<string> AssignedUserIds;
            List<string> AssignedGroupIds;
            new OrgObjectSet(gv).QueryObjectAssignmentsNonGroupUsers(
                UserId, out AssignedUserIds, out AssignedGroupIds);
            // A top-level group among the assigned groups makes the user assignments count as
            // none, so an administrator becomes unrestricted and anyone else is limited to their
            // own id.
            bool ContainsTop = new UserSet(gv).ContainsTopLevelGroup(AssignedGroupIds);

            // Unlike AllowedUserIds, the signed-in user's own id is not added when other users are
            // assigned.
            if (AssignedUserIds.Count > 0 && !ContainsTop)
            {
                S.UserIds.AddRange(AssignedUserIds);
            }
            else
            {
                if (gv.UserLogin.bAdmin)
                {
                    S.Unrestricted = true;
                    return S;
                }
                S.UserIds.Add(UserId);
            }

            // Every id in UserIds gets a key here, which the ParentsByUser lookup in MechanismC
            // relies on. That dictionary compares keys by ordinal, case-sensitive match.
            foreach (string Id in S.UserIds)
            {
                List<string> Parents = new List<string>();
                new UserSet(gv).GetGlobalUserSet(false).GetParentIds(Id, ref Parents);
                S.ParentsByUser[Id] = Parents;
            }
            return S;
        }

        /// <summary>
        /// Mechanism C for ProjectTasks: unassigned, own-record, own-user-list
        /// or own-group-list condition per A id; an unrestricted caller gets
        /// no conditions. No scope or no users at all is "1 = 0", which
        /// matches no row.
        /// </summary>
        public static string MechanismC(TaskScope T, List<object> Params)
        {
            // A restricted scope with no users yields a condition that matches nothing, so the
            // caller never falls through to seeing every task.
            if (T == null || (!T.Unrestricted && T.UserIds.Count == 0))
            {
                return "1 = 0";
            }
            if (T.Unrestricted)
            {
                return "";
            }
            List<string> Blocks = new List<string>();
            foreach (string Id in T.UserIds)
            {
                Blocks.Add(CondC(Id, T.ParentsByUser[Id], Params));
            }
            // The parentheses keep the OR chain from binding with the caller's surrounding AND
            // conditions.
            return "(" + string.Join(" OR ", Blocks) + ")";
        }

        /// <summary>
        /// Same mechanism, building the TaskScope from the live context.
        /// Callers that already hold a scope use the other overload.
        /// </summary>
        public static string MechanismC(GlobalVars gv, List<object> Params)
        {
            return MechanismC(BuildTaskScope(gv), Params);
        }

        private static string CondC(string sUserId, List<string> Parents, List<object> Params)
        {
            List<string> P = new List<string>();
            // A task with no owner, no user list and no group list is unassigned and visible to
            // every scoped user. A LIKE pattern of '' matches only the empty string.
            P.Add("((ProjectTasks.OwnerID IS NULL OR ProjectTasks.OwnerID = '') AND (ProjectTasks.UserIDs IS NULL OR ProjectTasks.UserIDs LIKE '') AND (ProjectTasks.GroupIDs IS NULL OR ProjectTasks.GroupIDs = ''))");
            P.Add("ProjectTasks.OwnerID = ?");
            Params.Add(sUserId);
            P.Add("ProjectTasks.UserIDs LIKE ?");
            // Each user id is matched anywhere in the stored UserIDs text, so the user id "u1" is
            // bound as the pattern "%u1%".
            Params.Add("%" + sUserId + "%");
            // Group lists are matched against the user's ancestor groups, not against the user id.
            // The parameters go in the same order as the placeholders: owner, user list, then one
            // per parent.
            foreach (string Parent in Parents)
            {
                P.Add("ProjectTasks.GroupIDs LIKE ?");
                Params.Add("%" + Parent + "%");
            }
            return "(" + string.Join(" OR ", P) + ")";
        }
    }

    /// <summary>
    /// Raised by an action for an error whose message is shown to the client
    /// unchanged.
    /// </summary>
    public class AiToolError : Exception
    {
        public AiToolError(string sMessage) : base(sMessage)
        {
        }
    }

    /// <summary>
    /// One export-format result: the bytes and the name for the download.
    /// </summary>
    public class AiExportFile
    {
        public string Handle;
        public string FileName;
        public string ContentType;
        public byte[] Bytes;
        public List<string> Columns = new List<string>();
        public int Rows;
        public DateTime CreatedUtc = DateTime.UtcNow;
    }

    /// <summary>
    /// One task's computed change. OldText and NewText are the short forms
    /// that appear in the preview line; NewValue keeps the typed value.
    /// Modified is the row's own guard time.
    /// </summary>
    public class AiProposalRow
    {
        public string TaskId = "";
        public string TaskName = "";
        public string ProjectId = "";
        public string ProjectName = "";
        public string Entity = "";
        public string Property = "";
        public string OldText = "";
        public string NewText = "";
        public object NewValue;
        public DateTime SetDate = DateTime.MinValue;
        public string LinkedTaskId = "";
        public string LinkedName = "";
        public string PredId = "";
        public string SuccId = "";
        public string LinkType = "";
        public double LinkLag;
        public bool LinkAdd;
        public bool HasSuffix;
        public bool UpdateInPlace;
        public DateTime LinkedModified = DateTime.MinValue;
        public string AdjMode = "";
        /// <summary>
        /// A multiplier of 1.0 leaves the value unchanged by default.
        /// </summary>
        public double AdjMul = 1.0;
        public double AdjAdd;
        public int AddDays;
        public DateTime Modified = DateTime.MinValue;
        public bool Outside;
        public int OperationIndex;
        public string SkipReason = "";
        public string ApplySkipReason = "";
        public string ReadBackText = "";
        public bool Applied;
        // project-entity move state and counters
        public DateTime MoveOldStart = DateTime.MinValue;
        public string MoveMode = "";
        public string MoveStamp = "";
        public int MoveDirect;
        public int MoveCascade;
        public int MoveCompleted;
        public int MoveUndated;
        public bool MoveCounted;
        public string AssignMode = "";
        public List<string> AssignOldIds = new List<string>();
        public List<string> AssignNewIds = new List<string>();

        /// <summary>
        /// An empty SkipReason is what marks a row as one that will change.
        /// </summary>
        public bool WillChange => SkipReason.Length == 0;
    }

    /// <summary>
    /// The whole change card: what the model may read and what apply may
    /// write.
    /// </summary>
    public class AiProposal
    {
        public const string EmailWarning = "Marking tasks complete queues a completion e-mail to the people assigned to them (other than you). Undo cannot recall e-mails that are sent.";
        public const string ProjectVisibilityWarning = "Projects with no user assignments are visible to all users. If any users are assigned, the project is then only visible to those users.";
        public const string ProjectAssignEmailWarning = "Assigning users to a project, or removing them, may notify them by e-mail if they have project assignment e-mail turned on. Undo cannot recall e-mails that are sent.";

        public string Handle = "";
        public int Number;
        public AiProposalState State;
        public DateTime CreatedUtc = DateTime.UtcNow;
        public DateTime AppliedUtc = DateTime.MinValue;

        /// <summary>The canonical arguments JSON, fixed at proposal time.</summary>
        public string Arguments = "";
        public string Description = "";
        public int OperationCount;
        public List<AiProposalRow> Rows = new List<AiProposalRow>();

        public int Matched => Rows.Count;
        public int WillChange => Rows.Count(r => r.WillChange);
        public int Skipped => Rows.Count(r => !r.WillChange);
        /// <summary>
        /// Both after-apply maps key ids case-insensitively, matching the distinct-id counts above.
        /// </summary>
        public Dictionary<string, List<string>> AssignAfterApply = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        public string ProjectAssignNote = "";
        public string ScopeLine = "";
        public string ScopeNote = "";
        public List<string> Warnings = new List<string>();
        public List<KeyValuePair<string, int>> SkippedByReason()
        {
            // The reasons are ordered most frequent first, with ties in alphabetical order.
            return Rows.Where(r => !r.WillChange)
                .GroupBy(r => r.SkipReason)
                .Select(g => new KeyValuePair<string, int>(g.Key, g.Count()))
                .OrderByDescending(k => k.Value).ThenBy(k => k.Key).ToList();
        }
        public bool NeedsConfirm;
        public Dictionary<string, DateTime> ModifiedAfterApply = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        public string ConfirmText = "";
        public string ApplyLabel()
        {
            // Entity edits and project moves count rows. Task proposals count distinct task ids
            // among task rows, because one task can have several rows.
            if (EntityEdit || ProjectMove)
            {
                int N0 = Rows.Count(r => r.WillChange);
                return N0 > 0 ? "Apply " + N0 + " change" + (N0 == 1 ? "" : "s") : "Apply";
            }
            int N = Rows.Where(r => r.WillChange && r.Entity.Length == 0).Select(r => r.TaskId).Distinct(StringComparer.OrdinalIgnoreCase).Count();
            if (N == 0) return "Apply";
            int Out = Rows.Where(r => r.WillChange && r.Entity.Length == 0 && r.Outside).Select(r => r.TaskId).Distinct(StringComparer.OrdinalIgnoreCase).Count();
            // With 5 tasks of which 2 are outside, the label reads "Apply to 3 in scope and 2
            // outside".
            if (Out > 0) return "Apply to " + (N - Out) + " in scope and " + Out + " outside";
            return "Apply to " + N + " task" + (N == 1 ? "" : "s");
        }

        public string ScopeText()
        {
            List<string> P = new List<string>();
            if (ScopeLine.Length > 0) P.Add(ScopeLine);
            if (ScopeNote.Length > 0) P.Add(ScopeNote);
            if (OutsideCount > 0) P.Add(OutsideCount + " of the rows are outside your selected scope and are marked in the preview.");
            return string.Join(" ", P);
        }
        public string UndoWarning = "";
        public string ResultText = "";
        public string ClosedBy = "";
        public int OutsideCount;

        /// <summary>
        /// The impact numbers computed at proposal time. Null when there were
        /// none.
        /// </summary>
        public Dictionary<string, object> Impact;

        public DataTable SnapshotTasks;
        public DataTable SnapshotProjects;
        /// <summary>true marks a proposal that deletes or creates records.</summary>
        public bool Destructive;
        public bool EntityEdit;
        public bool ProjectMove;
        public string DestructiveKind = "";
        public List<AiMergeUnit> Units = new List<AiMergeUnit>();
        public List<AiDependentGroup> Dependents = new List<AiDependentGroup>();
        public List<AiCreateUnit> CreateUnits = new List<AiCreateUnit>();
        public List<AiSuggestedResource> NewResources = new List<AiSuggestedResource>();
        public List<string> CreatedProjectIds = new List<string>();
        public List<string> CreatedSubprojectIds = new List<string>();
        public List<string> CreatedIds = new List<string>();
        public List<string> DeletedIds = new List<string>();
        public List<string> DeletedProjects = new List<string>();
        public int DeleteCount;
        public int CreateCount;
        public Dictionary<string, DataTable> SnapshotOther = new Dictionary<string, DataTable>(StringComparer.OrdinalIgnoreCase);

        public string CountLine()
        {
            if (Destructive)
            {
                return DestructiveText() + (NewResources.Count > 0 ? ", " + NewResources.Count + " resource" + (NewResources.Count == 1 ? "" : "s") + " missing" : "") + ". Review the preview below, then click Apply.";
            }
            // With 8 rows of which 2 are skipped, this reads "6 of 8 tasks will change; 2
            // skipped."
            return WillChange + " of " + Matched + (ProjectMove ? " projects" : EntityEdit ? " changes" : " tasks") + " will " + (ProjectMove ? "move" : "change") + (Skipped > 0 ? "; " + Skipped + " skipped" : "") + ". Review the preview below, then click Apply.";
        }

        /// <summary>
        /// The resources the proposal would have added but that are not in
        /// the system, shown while proposed and after apply.
        /// </summary>
        public string MissingText()
        {
            int N = NewResources.Count;
            // The text is empty in every state other than Proposed or Applied, for example once
            // the proposal is undone.
            if (N == 0 || (State != AiProposalState.Proposed && State != AiProposalState.Applied)) return "";
            bool Sg = N == 1;
            bool Done = State == AiProposalState.Applied;
            return N + " resource" + (Sg ? " is" : "s are") + " not in the system and " + (Sg ? "is" : "are") + " not added: "
                + string.Join(", ", NewResources.Select(r => r.Name + " (" + r.ResourceType + ")"))
                + (Destructive ? ". The tasks " + (Done ? "were" : "are") + " created without " + (Sg ? "it" : "them")
                               : ". " + (Sg ? "It " : "They ") + (Done ? "was" : "is") + " not assigned; the other assignments " + (Done ? "were" : "are") + " made")
                + ". Ask an administrator to add " + (Sg ? "it" : "them") + " under Ribbon > Tools tab > Users and Organization.";
        }

        /// <summary>What one set of deletes amounts to, singular when it is one.</summary>
        public string DeletedWhat()
        {
            List<string> Parts = new List<string>();
            Action<int, string, string> Add = (N, OneType, ManyType) =>
            {
                if (N > 0) Parts.Add(N + " " + (N == 1 ? OneType : ManyType));
            };
            // Only dependent groups marked Delete count here. Moved or detached records are left
            // out.
            Func<string, int> DepN = t => Dependents.Where(x => x.Delete && x.Table == t).Sum(x => x.RowIds.Count);
            Add(DepN("Projects"), "project", "projects");
            Add(DepN("Subsystems"), "subproject", "subprojects");
            // The task count is the task rows that delete or merge, plus the ProjectTasks rows
            // deleted as dependents.
            Add(Rows.Count(r => r.WillChange && r.Entity.Length == 0 && (r.Property == "Delete" || r.Property == "Merge")) + DepN("ProjectTasks"), "task", "tasks");
            Add(DepN("Expenses"), "expense", "expenses");
            Add(DepN("BillingRates"), "billing rate", "billing rates");
            Add(DepN("OrgObjects"), "organization link", "organization links");
            if (Parts.Count == 0) return "0 tasks";
            if (Parts.Count == 1) return Parts[0];
            // The result lists the parts in order, for example "2 projects, 1 task and 3
            // expenses".
            return string.Join(", ", Parts.Take(Parts.Count - 1)) + " and " + Parts[Parts.Count - 1];
        }

        /// <summary>What one set of creates amounts to, singular when it is one.</summary>
        public string CreatedWhat()
        {
            // A unit counts as one project when it creates a new project or its container is
            // Projects.
            int P = CreateUnits.Count(u => u.NewProject || u.Container == "Projects");
            int S = CreateUnits.Sum(u => u.ContainerSubprojects);
            // Each merge that makes a new survivor adds one task.
            int T = CreateUnits.Sum(u => u.Tasks.Count + u.ContainerTasks) + Units.Count(u => u.NewSurvivor);
            List<string> W = new List<string>();
            if (P > 0) W.Add(P + " project" + (P == 1 ? "" : "s"));
            if (S > 0) W.Add(S + " subproject" + (S == 1 ? "" : "s"));
            if (T > 0) W.Add(T + " task" + (T == 1 ? "" : "s"));
            if (W.Count == 0) return "nothing";
            if (W.Count == 1) return W[0];
            return string.Join(", ", W.Take(W.Count - 1)) + " and " + W[W.Count - 1];
        }

        /// <summary>How many rows a set of creates adds.</summary>
        public int CreatedRowCount()
        {
            // This sums the same parts as CreatedWhat. One new-project unit with 3 tasks and 1
            // container subproject adds 5 rows.
            return Units.Count(u => u.NewSurvivor) + CreateUnits.Sum(u => u.Tasks.Count + u.ContainerTasks + u.ContainerSubprojects)
                + CreateUnits.Count(u => u.NewProject || u.Container == "Projects");
        }

        /// <summary>
        /// True for proposals whose undo deletes what applying created - a
        /// split, a copy or a create.
        /// </summary>
        public bool CreatesOnly => DestructiveKind == "split" || DestructiveKind == "copy" || DestructiveKind == "create";

        /// <summary>The destructive variant's count line, after apply as well.</summary>
        public string DestructiveText()
        {
            if (CreatesOnly)
            {
                bool Done = State == AiProposalState.Applied;
                bool Undone = State == AiProposalState.Undone;
                string Made = CreatedWhat();
                string S = Undone ? Made + " removed" : Made + (Done ? " created" : " will be created");
                // Each split unit shortens its source task once.
                int Shortened = DestructiveKind == "split" ? CreateUnits.Count : 0;
                // After an undo the shortening is no longer reported.
                if (Shortened > 0 && !Undone) S += "; " + Shortened + " task" + (Shortened == 1 ? "" : "s") + (Done ? " shortened" : " will be shortened");
                return S;
            }
            bool Applied = State == AiProposalState.Applied;
            bool Reverted = State == AiProposalState.Undone;
            string Deleted = DeletedWhat();
            string Text = Reverted ? Deleted + " restored"
                                   : Deleted + (Applied ? " deleted" : " will be deleted");
            if (CreateCount > 0)
            {
                Text += Reverted ? " and " + CreateCount + " created removed"
                                 : " and " + CreateCount + " created";
            }
            // Records counts only the dependent groups that are moved or detached, not the
            // deleted ones.
            int Records = Dependents.Where(d => !d.Delete).Sum(d => d.RowIds.Count);
            if (Records > 0 && !Reverted)
            {
                // If any group detaches, the wording for all the records switches to the detached
                // form.
                bool Detached = Dependents.Any(d => d.Detach);
                string What = Records + " linked record" + (Records == 1 ? "" : "s") + " (time logs and the like)";
                Text += "; " + What + " "
                     + (Detached
                        ? (Applied ? (Records == 1 ? "was" : "were") + " kept, with the link to what was deleted cleared"
                                   : (Records == 1 ? "stays" : "stay") + " with the link to what is deleted cleared")
                        : (Applied ? (Records == 1 ? "was" : "were") + " moved to the surviving task"
                                   : (Records == 1 ? "moves" : "move") + " to the surviving task"));
            }
            return Text;
        }

        /// <summary>The card line: the change description, then the count line.</summary>
        public string SummaryLine()
        {
            if (Destructive)
            {
                return Description + ": " + DestructiveText()
                    + (Skipped > 0 ? "; " + Skipped + " skipped" : "");
            }
            string S = Description + " on " + WillChange + " of " + Matched + (ProjectMove ? " projects" : EntityEdit ? " changes" : " tasks");
            if (Skipped > 0) S += "; " + Skipped + " skipped";
            return S;
        }
        public bool IsOpen => State == AiProposalState.Proposed;

        /// <summary>Undoable within 30 minutes of applying.</summary>
        public bool CanUndo(DateTime NowUtc)
        {
            // The 30-minute limit is inclusive. NowUtc must be UTC, like AppliedUtc.
            return State == AiProposalState.Applied && (NowUtc - AppliedUtc).TotalMinutes <= 30;
        }
    }

    /// <summary>One dependent table's rows for a destructive proposal.</summary>
    public class AiDependentGroup
    {
        public string Table = "";
        public string Column = "";
        public string FromId = "";
        public string ToId = "";
        public string OwnerId = "";
        public List<string> RowIds = new List<string>();
        public Dictionary<string, DateTime> Modified = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        public bool Delete;
        public bool ByDataset;
        /// <summary>keep the record, clear the link to what was deleted</summary>
        public bool Detach;
    }

    public class AiMergeUnit
    {
        public bool NewSurvivor;
        public string SurvivorId = "";
        public string SurvivorName = "";
        public string ProjectId = "";
        public string ProjectName = "";
        public string NewName = "";
        public List<string> SourceIds = new List<string>();
        public Dictionary<string, string> Names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public double Hours;
        public Dictionary<string, DateTime> Modified = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        public bool AssignChanges;
        public string AssigneeNames = "";
        public string SubprojectId = "";
        public string CategoryId = "";
        public string ClientId = "";
        public string ClientRate = "";
        public string SalaryRate = "";
        public bool Billable = true;
        public string Description = "";
        public List<AiMergeLink> Links = new List<AiMergeLink>();
    }

    /// <summary>One task a split or copy would create.</summary>
    public class AiNewTask
    {
        public string Name = "";
        public double Hours;
        public string SourceId = "";
        public string Id = "";
        public string ProjectId = "";
        public string SubprojectId = "";
        public DateTime Start = DateTime.MinValue;
        public List<string> AssigneeIds = new List<string>();
        public List<AiSuggestedResource> NewResources = new List<AiSuggestedResource>();
    }

    /// <summary>One dependency a split or copy would create.</summary>
    public class AiCreateLink
    {
        public string PredId = "";
        public string SuccId = "";
        /// <summary>
        /// A value of -1 means no index is set.
        /// </summary>
        public int PredIndex = -1;
        public int SuccIndex = -1;
        public string Type = "FS";
        public double Lag;
    }

    /// <summary>One create or split, captured whole at proposal time.</summary>
    public class AiCreateUnit
    {
        public string Kind = "";
        public string SourceId = "";
        public string SourceName = "";
        public DateTime SourceModified = DateTime.MinValue;
        public string ProjectId = "";
        public string ProjectName = "";
        public string SubprojectId = "";
        public bool NewProject;
        public string NewProjectName = "";
        public string CreatedProjectId = "";
        public List<string> ProjectAssigneeIds = new List<string>();
        public string NewSubprojectName = "";
        public string Container = "";
        public int ContainerTasks;
        public int ContainerSubprojects;
        public string NewContainerName = "";
        public int MadeTasks;
        public int MadeSubprojects;
        public double FirstHours;
        public string FirstName = "";
        public Dictionary<string, DateTime> Modified = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        public List<AiNewTask> Tasks = new List<AiNewTask>();
        public List<AiCreateLink> Links = new List<AiCreateLink>();
        public Dictionary<string, string> LinkedNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    public class AiMergeLink
    {
        public string PredId = "";
        public string SuccId = "";
        public string Type = "FS";
        public double Lag;
    }
}
