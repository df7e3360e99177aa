/*
 * Turns split and copy operations, as the AI tool receives them, into proposal rows and create
 * units, refusing bad input with an AiToolError whose message names the operation. BuildSplit
 * checks one task and shares its planned hours over 2 to 10 parts, using EqualParts when no hours
 * are given. BuildCopy either copies the tasks a scope selects or hands off to BuildContainerCopy
 * for whole subprojects or projects. BuildContainerCopy uses SubprojectTreeIds and counts rows
 * against MaxCascadeRows. Every builder shares the caller's Seen set, so an id that an earlier
 * operation already claimed is refused, and each adds its created count to nCreated.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace cysafen
{
  public static partial class AiToolSet
  {
    // build one split operation: checks the task, adds its row(s) to the proposal
    // and its parts to the one create unit being built (nCreated counts both).
    static void BuildSplit(AiToolContext ctx, AiProposal P, int nIndex,
      Dictionary<string, object> O, Dictionary<string, object> A,
      HashSet<string> Seen, ref int nCreated)
    {
      // Every error message starts with this prefix, so the caller can tell which operation in the
      // list failed.
      string sPrefix = "operations[" + nIndex + "]: ";
      // Set only when a flattened split was rebuilt into A below; it lets that operation past the
      // scope and value refusals that follow.
      bool bGroupTarget = false;

      // a wire-flattened split: scope holds only the task and value only the
      // parts/count. Recover it rather than refuse.
      if (A == null && IsMeaningful(O, "scope") && IsMeaningful(O, "value"))
      {
        // Either cast gives null when scope or value is not an object; the checks below then leave
        // A as it was.
        Dictionary<string, object> flatScope = O["scope"] as Dictionary<string, object>;
        Dictionary<string, object> flatValue = O["value"] as Dictionary<string, object>;
        // Rebuilt only when scope holds nothing but ids, with exactly one id, and value holds a
        // single key, count or parts.
        List<object> flatIds = flatScope != null && flatScope.Count == 1 && flatScope.ContainsKey("ids")
          ? List(flatScope, "ids") : null;
        if (flatIds != null && flatIds.Count == 1 && flatValue != null && flatValue.Count == 1
            && (flatValue.ContainsKey("count") || flatValue.ContainsKey("parts")))
        {
          // For example scope {ids:[X]} with value {count:3} becomes args {task_id:X, count:3}, as
          // if the args had been given directly.
          A = new Dictionary<string, object>();
          // Passes through the same GUID check below as a task_id given in args.
          A["task_id"] = Convert.ToString(flatIds[0], CultureInfo.InvariantCulture);
          foreach (KeyValuePair<string, object> kv in flatValue)
            A[kv.Key] = kv.Value;
          bGroupTarget = true;  // already recovered as a task split
        }
      }
      // Outside the flattened case, split takes args only, so any meaningful value or scope is
      // refused.
      if (!bGroupTarget && IsMeaningful(O, "value"))
        throw new AiToolError(sPrefix + "split takes args {task_id, parts or count}, "
          + "no property or value. Example: {\"op\":\"split\",\"args\":{\"task_id\":\"<id>\",\"parts\":[{\"name\":\"Design\",\"hours\":6},{\"name\":\"Build\",\"hours\":10}]}} or {\"task_id\":\"<id>\",\"count\":3}.");
      if (!bGroupTarget && IsMeaningful(O, "scope"))
        throw new AiToolError(sPrefix + "split takes args {task_id, parts or count}, "
          + "no scope. Example: {\"op\":\"split\",\"args\":{\"task_id\":\"<id>\",\"parts\":[{\"name\":\"Design\",\"hours\":6},{\"name\":\"Build\",\"hours\":10}]}} or {\"task_id\":\"<id>\",\"count\":3}.");
      if (A == null)
        throw new AiToolError(sPrefix + "split needs args. Example: {\"op\":\"split\",\"args\":{\"task_id\":\"<id>\",\"parts\":[{\"name\":\"Design\",\"hours\":6},{\"name\":\"Build\",\"hours\":10}]}} or {\"task_id\":\"<id>\",\"count\":3}.");
      // Args may hold only task_id, parts and count; any other key is refused before any lookup is
      // done.
      foreach (string sKey in A.Keys)
        if (sKey != "task_id" && sKey != "parts" && sKey != "count")
          throw new AiToolError(sPrefix + "unknown arg '" + ClipText(sKey, CommandTimeoutSeconds)
            + "'. Example: {\"op\":\"split\",\"args\":{\"task_id\":\"<id>\",\"parts\":[{\"name\":\"Design\",\"hours\":6},{\"name\":\"Build\",\"hours\":10}]}} or {\"task_id\":\"<id>\",\"count\":3}.");
      // Surrounding spaces are trimmed before the id is matched against GuidRx.
      string sTask = Str(A, "task_id").Trim();
      if (!GuidRx.IsMatch(sTask))
        throw new AiToolError(sPrefix + "task_id must be a task id as find_entities or query "
          + "(fields \"plan\") give it. Example: {\"op\":\"split\",\"args\":{\"task_id\":\"<id>\",\"parts\":[{\"name\":\"Design\",\"hours\":6},{\"name\":\"Build\",\"hours\":10}]}} or {\"task_id\":\"<id>\",\"count\":3}.");
      // Seen is shared across the proposal's operations, so a second split of the same task, in
      // this or another operation, is refused.
      if (!Seen.Add(sTask))
        throw new AiToolError(sPrefix + "a task is split twice. Put each task in one operation.");
      // Loads the task through the same scope expansion as other writes, with a one-id scope;
      // anything but exactly one row is reported as not found.
      List<AiWriteRowData> found = ExpandWriteScope(ctx, GetEntity(ctx, "ProjectTasks"),
        new WriteOp { Index = nIndex, Scope = new Dictionary<string, object> { { "ids", new List<object> { sTask } } } });
      if (found.Count != 1)
        throw new AiToolError(sPrefix + "the task was not found. Use an id from the plan view or find_entities.");
      // The task must not be a summary, must not be in a project closed to AI updates, and must
      // not be completed.
      AiWriteRowData T = found[0];
      if (T.Summary)
        throw new AiToolError(sPrefix + "\"" + T.Name + "\" is a summary task, which cannot be split.");
      if (T.NeverAllowAi)
        throw new AiToolError(sPrefix + "the project does not allow AI updates.");
      if (T.Completed)
        throw new AiToolError(sPrefix + "\"" + T.Name + "\" is completed; reopen it first if it should be split.");
      // Exactly one of parts and count must be meaningful; both or neither is refused.
      bool bParts = IsMeaningful(A, "parts");
      bool bCount = IsMeaningful(A, "count");
      if (bParts == bCount)
        throw new AiToolError(sPrefix + "give exactly one of parts and count. Example: {\"op\":\"split\",\"args\":{\"task_id\":\"<id>\",\"parts\":[{\"name\":\"Design\",\"hours\":6},{\"name\":\"Build\",\"hours\":10}]}} or {\"task_id\":\"<id>\",\"count\":3}.");
      // names and hours stay parallel: index 0 is the existing task kept as part 1, and the later
      // entries become new tasks.
      List<string> names = new List<string>();
      List<double> hours = new List<double>();
      if (bParts)
      {
        List<object> item = List(A, "parts");
        // Accepts 2 to 10 parts, the same range as count.
        if (item.Count < 2 || item.Count > 10)
          throw new AiToolError(sPrefix + "a task is split into 2 to 10 parts. Example: {\"op\":\"split\",\"args\":{\"task_id\":\"<id>\",\"parts\":[{\"name\":\"Design\",\"hours\":6},{\"name\":\"Build\",\"hours\":10}]}} or {\"task_id\":\"<id>\",\"count\":3}.");
        // Counts how many parts gave hours, so that a mix of parts with and without hours can be
        // refused.
        int nHours = 0;
        foreach (object o3 in item)
        {
          Dictionary<string, object> d = o3 as Dictionary<string, object>;
          if (d == null)
            throw new AiToolError(sPrefix + "each part is an object {\"name\":\"...\",\"hours\":n}. Example: {\"op\":\"split\",\"args\":{\"task_id\":\"<id>\",\"parts\":[{\"name\":\"Design\",\"hours\":6},{\"name\":\"Build\",\"hours\":10}]}} or {\"task_id\":\"<id>\",\"count\":3}.");
          // A part may hold only name and hours.
          foreach (string sup in d.Keys)
            if (sup != "name" && sup != "hours")
              throw new AiToolError(sPrefix + "a part takes name and hours only.");
          names.Add(CleanName(Str(d, "name"), sPrefix, "a part's name"));
          // Hours, when given, must be a number above 0 and at most 100000; a part without hours
          // adds nothing to the hours list.
          double? h = IsMeaningful(d, "hours") ? Number(d["hours"]) : null;
          if (IsMeaningful(d, "hours") && (h == null || h <= 0 || h > 100000))
            throw new AiToolError(sPrefix + "a part's hours must be a number above 0.");
          if (h != null) { nHours++; hours.Add(h.Value); }
        }
        // Hours for every part or for none: with none, EqualParts shares the task's planned hours.
        if (nHours != 0 && nHours != item.Count)
          throw new AiToolError(sPrefix + "give hours for every part or for none (then the hours are shared equally).");
        if (nHours == 0)
          hours = EqualParts(T.PlannedHours, item.Count);
      }
      else
      {
        // For example count 3 passes, while 2.5, 1 or 11 are refused.
        double? nCount = Number(A["count"]);
        if (nCount == null || nCount != Math.Floor(nCount.Value) || nCount < 2 || nCount > 10)
          throw new AiToolError(sPrefix + "count must be a whole number from 2 to 10. Example: {\"op\":\"split\",\"args\":{\"task_id\":\"<id>\",\"parts\":[{\"name\":\"Design\",\"hours\":6},{\"name\":\"Build\",\"hours\":10}]}} or {\"task_id\":\"<id>\",\"count\":3}.");
        int n = (int)nCount.Value;
        // Names are made from the task name, so task "Build" with count 3 gives "Build (part 1 of
        // 3)" to "Build (part 3 of 3)".
        for (int i3 = 1; i3 <= n; i3++)
          names.Add(CleanName(T.Name + " (part " + i3 + " of " + n + ")", sPrefix, "a part's name"));
        hours = EqualParts(T.PlannedHours, n);
      }
      // part 1 keeps the task - its progress and time log entries stay on it - so its
      // planned hours must at least cover what is already worked
      if (T.PlannedHours < T.ActualHours - 0.000000001)
        throw new AiToolError(sPrefix + "\"" + T.Name + "\" has " + Hours(T.ActualHours) + " h logged but is planned for only " + Hours(T.PlannedHours) + " h, so "
          + "it cannot be split: its time logs stay on part 1 and the parts must add up to the planned hours. "
          + "Do not retry with other hours. Tell the user, and offer another task or ask them to raise this task's planned hours first.");
      // parts that do not add up to the planned hours of the task are refused, not
      // rounded: the user must be asked
      if (Math.Abs(hours.Sum() - T.PlannedHours) > LoadTolerance)
        throw new AiToolError(sPrefix + "the parts add up to " + Hours(hours.Sum()) + " h but the task is planned for "
          + Hours(T.PlannedHours) + " h. The parts must add up to the task's planned hours; ask the user "
          + "how to share them.");
      // Part 1 keeps the logged hours, so with 5 h logged and parts 4 h + 12 h the split is
      // refused even though the total matches.
      if (hours[0] < T.ActualHours - 0.000000001)
        throw new AiToolError(sPrefix + "\"" + T.Name + "\" already has " + Hours(T.ActualHours) + " h logged, which stay on part 1, so part 1 cannot be shorter than that. "
          + "Give part 1 at least " + Hours(T.ActualHours) + " h.");
      // Part 1 is not a new task: it is carried as FirstName and FirstHours on the unit and
      // applied to the source task itself.
      AiCreateUnit unit = new AiCreateUnit
      {
        Kind = "split", SourceId = T.Id, SourceName = T.Name,
        ProjectId = T.ProjectId, ProjectName = T.ProjectName, SubprojectId = T.SubprojectId,
        FirstName = names[0], FirstHours = hours[0]
      };
      // The source task's Modified value is kept with the unit, keyed by the task id.
      unit.Modified[T.Id] = T.Modified;
      // Only parts 2 to n become AiNewTask entries, each pointing back to the source task.
      for (int i3 = 1; i3 < names.Count; i3++)
        unit.Tasks.Add(new AiNewTask
        {
          Name = names[i3], Hours = hours[i3], SourceId = T.Id,
          ProjectId = T.ProjectId, SubprojectId = T.SubprojectId
        });
      // Only the new tasks are counted, since part 1 reuses the existing task.
      nCreated += unit.Tasks.Count;
      // SplitPreflight returns an empty string when the split can go ahead; any other text is
      // raised as the error. Nothing has been added to P yet, so a refused split leaves the
      // proposal unchanged.
      string sFlag = AiProposalApply.SplitPreflight(ctx.TurnGv, unit);
      if (sFlag.Length > 0)
        throw new AiToolError(sPrefix + sFlag);
      // One row for the kept task shows its planned hours before the split and what part 1
      // becomes.
      P.Rows.Add(new AiProposalRow
        {
          TaskId = T.Id, TaskName = T.Name, ProjectId = T.ProjectId, ProjectName = T.ProjectName,
          Property = "Split", OperationIndex = nIndex, Modified = T.Modified,
          OldText = "planned " + Hours(T.PlannedHours) + " h",
          NewText = "part 1 of " + names.Count + ": \"" + names[0] + "\", " + Hours(hours[0])
                    + " h (keeps its time logs and predecessors)"
        });
      // One row per new part, each placed after the part before it. With three parts, part 3's row
      // also says that it takes over the original's successors.
      for (int i3 = 1; i3 < names.Count; i3++)
        P.Rows.Add(new AiProposalRow
          {
            TaskName = names[i3], ProjectId = T.ProjectId, ProjectName = T.ProjectName,
            Property = "Split part", OperationIndex = nIndex,
            OldText = "(new task)",
            NewText = "part " + (i3 + 1) + " of " + names.Count + ", " + Hours(hours[i3]) + " h, after \""
                      + names[i3 - 1] + "\"" + (i3 == names.Count - 1 ? "; takes over the original's successors" : "")
          });
      // The unit is added last, after the preflight check passed and all rows are in place.
      P.CreateUnits.Add(unit);
    }

    // hours for n equal parts, rounded to two decimals; the last part takes the
    // remainder so the parts always add up to the planned total
    static List<double> EqualParts(double dTotal, int n)
    {
      // Math.Round(double, int) rounds a midpoint to the even digit.
      List<double> h = new List<double>();
      // For example 10 h over 3 parts gives 3.33 for each part but the last.
      double d = Math.Round(dTotal / n, 2);
      for (int i = 0; i < n - 1; i++) h.Add(d);
      // The last part is 10 - 6.66 = 3.34, rounded to four decimals, so the parts add back to 10.
      h.Add(Math.Round(dTotal - d * (n - 1), 4));
      return h;
    }

    // build one copy-plan operation: tasks into a project, or a whole subproject
    static void BuildCopy(AiToolContext ctx, AiProposal P, int nIndex,
      Dictionary<string, object> O, Dictionary<string, object> A,
      HashSet<string> Seen, ref int nCreated)
    {
      // Copy requires a scope that is an object, unlike split; the args are optional.
      string sPrefix = "operations[" + nIndex + "]: ";
      if (!IsGiven(O, "scope") || !(O["scope"] is Dictionary<string, object>))
        throw new AiToolError(sPrefix + "copy needs scope (ids, project_id, subproject_id or filters) "
          + "naming the tasks to copy, and optional args {project_id, subproject_id, name_suffix}.");
      // Tasks are named name + suffix; the suffix is " - copy" unless args.name_suffix is a
      // string.
      string sTaskProject = "", sTaskSub = "", sSuffix = " - copy", sNewName = "";
      string sTask = "";
      bool bEntity = false;
      if (A != null)
      {
        // Allowed args are project_id, subproject_id, name_suffix, entity and new_name; any other
        // key is refused.
        foreach (string sKey in A.Keys)
          if (sKey != "project_id" && sKey != "subproject_id" && sKey != "name_suffix"
              && sKey != "entity" && sKey != "new_name")
            throw new AiToolError(sPrefix + "unknown arg '" + ClipText(sKey, CommandTimeoutSeconds)
              + "'. Use project_id, subproject_id, name_suffix, and for a whole subproject or project entity and new_name.");
        if (IsMeaningful(A, "project_id")) sTaskProject = Str(A, "project_id").Trim();
        if (IsMeaningful(A, "subproject_id")) sTaskSub = Str(A, "subproject_id").Trim();
        // Control characters are removed first, so the 50-character limit applies to what remains.
        // An empty string is accepted, and the copies then keep the source names.
        if (A.ContainsKey("name_suffix") && A["name_suffix"] is string)
          sSuffix = new string(((string)A["name_suffix"]).Where(c => !char.IsControl(c)).ToArray());
        if (sSuffix.Length > 50)
          throw new AiToolError(sPrefix + "name_suffix is at most 50 characters.");
        // CleanName gets the prefix and the label "new_name" for its own messages.
        if (IsMeaningful(A, "new_name")) sNewName = CleanName(Str(A, "new_name"), sPrefix, "new_name");
        if (IsMeaningful(A, "entity"))
        {
          bEntity = true;
          // Spaces and case are ignored, so "sub project" maps to Subprojects. Anything unknown
          // gives "" and is refused.
          sTask = CopyEntityName(Convert.ToString(A["entity"]));
          if (sTask.Length == 0)
            throw new AiToolError(sPrefix + "args.entity must be ProjectTasks, Subprojects or Projects.");
        }
      }
      // The cast cannot fail here: the scope was checked to be an object above.
      Dictionary<string, object> Scope = (Dictionary<string, object>)O["scope"];
      // a whole subproject or project: the grid's Duplicate + Tasks copies the
      // container together with its tasks, so the copy tool does the same
      if (sTask == "Subprojects" || sTask == "Projects")
      {
        // The flag tells BuildContainerCopy whether a target project or subproject was given,
        // which it refuses for container copies.
        BuildContainerCopy(ctx, P, nIndex, sTask, Scope, sTaskProject.Length > 0 || sTaskSub.Length > 0,
          sNewName, sSuffix, Seen, ref nCreated);
        return;
      }
      // Past this point only tasks are copied; entity ProjectTasks also arrives here with bEntity
      // set.
      if (sNewName.Length > 0)
        throw new AiToolError(sPrefix + "new_name is for copying one subproject or project (args entity). Tasks are named with name_suffix.");
      // A target subproject only makes sense inside a target project.
      if (sTaskSub.Length > 0 && sTaskProject.Length == 0)
        throw new AiToolError(sPrefix + "subproject_id needs project_id as well.");
      // refproj stays null when no target project is given, and each task then keeps its own
      // project and subproject.
      ProjInfo refproj = null;
      if (sTaskProject.Length > 0)
      {
        refproj = LoadProject(ctx, sTaskProject, sPrefix);
        if (sTaskSub.Length > 0) CheckSubproject(ctx, sTaskSub, refproj.Id, sPrefix);
      }
      // Expands the scope with the usual write rules into the task rows to copy.
      List<AiWriteRowData> rows = ExpandWriteScope(ctx, GetEntity(ctx, "ProjectTasks"),
        new WriteOp { Index = nIndex, Scope = Scope });
      // an {ids:[...]} scope that matches no task may name subprojects or projects:
      // copy those, children included, when that is what all the ids are
      if (rows.Count == 0 && !bEntity && refproj == null
          && Scope.Count == 1 && IsGiven(Scope, "ids"))
      {
        // The ids are trimmed and de-duplicated ignoring case, so the counts below compare like
        // with like.
        List<string> idList = List(Scope, "ids").Select(o3 => Convert.ToString(o3, CultureInfo.InvariantCulture).Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        // Subprojects are tried first. Only when every id is a visible subproject, or every id is
        // a visible project, is the operation turned into a container copy; a mix of kinds gives
        // "".
        string sContainer = VisibleEntityIds(ctx, "Subprojects", idList).Count == idList.Count ? "Subprojects"
          : VisibleEntityIds(ctx, "Projects", idList).Count == idList.Count ? "Projects" : "";
        if (sContainer.Length > 0)
        {
          // This fallback has no target args and no new_name, but keeps the suffix.
          BuildContainerCopy(ctx, P, nIndex, sContainer, Scope, false, "", sSuffix, Seen, ref nCreated);
          return;
        }
      }
      // With nothing matched, a warning may explain how to name a subproject or project itself.
      if (rows.Count == 0 && !bEntity)
        AddContainerScopeHint(P, Scope, "copy");
      // The unit's project is empty when no target project was given; each new task then carries
      // its own project and subproject.
      AiCreateUnit unit = new AiCreateUnit
      {
        Kind = "copy",
        ProjectId = refproj != null ? refproj.Id : "", ProjectName = refproj != null ? refproj.Name : "",
        SubprojectId = sTaskSub
      };
      foreach (AiWriteRowData r in rows)
      {
        // Shares Seen with the other operations, so the same task in two operations is refused.
        if (!Seen.Add(r.Id))
          throw new AiToolError(sPrefix + "a task is named twice. Put each task in one operation.");
        string sName = r.Name + sSuffix;
        // With a target project, every copy goes there, into sTaskSub, which may be empty;
        // otherwise each copy stays where its source is.
        string sPrj = refproj != null ? refproj.Id : r.ProjectId;
        string sSub = refproj != null ? sTaskSub : r.SubprojectId;
        AiProposalRow row = new AiProposalRow
        {
          TaskId = r.Id, TaskName = r.Name, ProjectId = sPrj, ProjectName = refproj != null ? refproj.Name : r.ProjectName,
          Property = "Copy", OperationIndex = nIndex, Modified = r.Modified,
          OldText = "task", NewText = "copied as \"" + sName + "\"" + (refproj != null ? " into the project \"" + refproj.Name + "\"" : "")
            + "; progress, time logs and costs are not copied"
        };
        // The row is added before the skip checks, so a skipped task still shows in the proposal
        // with its reason.
        P.Rows.Add(row);
        // Only the first reason that applies is kept: summary, then a closed project, then a name
        // over 255 characters.
        if (r.Summary) row.SkipReason = "summary task";
        else if (r.NeverAllowAi) row.SkipReason = "project does not allow AI updates";
        else if (sName.Length > 255) row.SkipReason = "the new name would be too long";
        else
        {
          // Only tasks that are not skipped enter the unit and count toward nCreated.
          unit.Tasks.Add(new AiNewTask { Name = sName, SourceId = r.Id, ProjectId = sPrj, SubprojectId = sSub });
          unit.Modified[r.Id] = r.Modified;
          nCreated++;
        }
      }
      // A copy in which every task was skipped adds no unit.
      if (unit.Tasks.Count > 0) P.CreateUnits.Add(unit);
    }

    // A scope naming only a subproject or project that selected no tasks may have
    // meant the container itself: tell how to name the container instead.
    static void AddContainerScopeHint(AiProposal P, Dictionary<string, object> Scope, string sVerb)
    {
      // The hint fits only a scope of exactly one key, subproject_id or project_id. It is dropped
      // once the proposal already has MaxProposalWarnings warnings.
      if (Scope == null || Scope.Count != 1
          || (!Scope.ContainsKey("subproject_id") && !Scope.ContainsKey("project_id"))
          || P.Warnings.Count >= MaxProposalWarnings)
        return;
      // For example scope {subproject_id:S} gives a warning that points to scope {"ids":[S]} with
      // entity Subprojects.
      bool bSub = Scope.ContainsKey("subproject_id");
      P.Warnings.Add("That scope selects the TASKS of the "
        + (bSub ? "subproject" : "project") + ", and it holds none, so nothing matched. "
        + "To " + sVerb + " the " + (bSub ? "subproject" : "project") + " itself, use scope {\"ids\":[the id]} "
        + "with args {\"entity\":\"" + (bSub ? "Subprojects" : "Projects") + "\"}.");
    }

    /// <summary>
    /// Maps free-form entity text to one of the three entity names, or "" when none fits; for
    /// example "Project Tasks" becomes "projecttasks" and then ProjectTasks.
    /// </summary>
    static string CopyEntityName(string s)
    {
      string sName = (s ?? "").Trim().Replace(" ", "").ToLowerInvariant();
      if (sName == "projecttasks" || sName == "projecttask" || sName == "tasks" || sName == "task")
        return "ProjectTasks";
      if (sName == "subprojects" || sName == "subproject")
        return "Subprojects";
      if (sName == "projects" || sName == "project")
        return "Projects";
      return "";
    }

    // the subproject plus all its children, breadth first. Rows live in Subsystems,
    // parent is ParentUID. Bounded: the search stops once more than MaxCascadeRows
    // subprojects are found.
    internal static List<string> SubprojectTreeIds(AiToolContext ctx, string sRootId)
    {
      // The root is always the first id, even when it has no children.
      List<string> Ids = new List<string> { sRootId };
      // Seen, ignoring case, keeps a child that is reached twice, or a loop through ParentUID,
      // from being added again.
      HashSet<string> Seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { sRootId };
      List<string> Frontier = new List<string> { sRootId };
      // Each pass reads one level. The walk stops after 50 levels, when a level is empty, or once
      // Ids grows beyond MaxCascadeRows; one level can still push Ids past that bound, which
      // callers check.
      for (int nDepth = 0; nDepth < 50 && Frontier.Count > 0 && Ids.Count <= MaxCascadeRows; nDepth++)
      {
        // One "?" parameter per frontier id. TOP caps a single level at one row over the bound.
        DataTable kids = Exec(ctx, "SELECT TOP (" + (MaxCascadeRows + 1) + ") CAST(GUID AS nvarchar(36)) AS g FROM Subsystems WHERE ParentUID IN (" + string.Join(",", Frontier.Select(x => "?")) + ")", Frontier.Cast<object>().ToList());
        Frontier = new List<string>();
        foreach (DataRow kr in kids.Rows)
        {
          // For example root R with children A and B, and C under A, gives [R, A, B, C].
          string sKid = Convert.ToString(kr["g"]);
          if (Seen.Add(sKid)) { Ids.Add(sKid); Frontier.Add(sKid); }
        }
      }
      return Ids;
    }

    // copy a subproject or a whole project: what Duplicate + Tasks does in the grid.
    static void BuildContainerCopy(AiToolContext ctx, AiProposal P, int nIndex, string sEntity,
      Dictionary<string, object> Scope, bool bTargetArgs, string sNewName, string sSuffix,
      HashSet<string> Seen, ref int nCreated)
    {
      // sEntity is Subprojects or Projects here; any other value is handled as a subproject.
      string sPrefix = "operations[" + nIndex + "]: ";
      bool bProj = sEntity == "Projects";
      string sWhat = bProj ? "project" : "subproject";
      // bTargetArgs is true when args gave project_id or subproject_id, which has no meaning for a
      // container copy.
      if (bTargetArgs)
        throw new AiToolError(sPrefix + "copying a " + sWhat + " takes no project_id or subproject_id in args: "
          + (bProj ? "a project is copied as a new project." : "a subproject is copied within its project."));
      // The same right as deleting projects is required before any row is read.
      if (!CanDeleteProjects(ctx))
        throw new AiToolError(sPrefix + "copying a " + sWhat + " needs an administrator login and the right \""
          + UserSet.UR_NAME_ADMIN_OBJECTS + "\", which this user does not hold. Copy the tasks instead, or answer in words.");
      // A subproject copy must name its subprojects, since a project_id scope would also select
      // children that are already copied with their parents.
      if (!bProj && IsGiven(Scope, "project_id"))
        throw new AiToolError(sPrefix + "copying subprojects takes a scope of ids: a project_id would also match child subprojects, which are copied with their parent.");
      List<EntRow> rows = ReadEntityRows(ctx, sEntity, Scope, nIndex, "copying", "copies");
      // new_name can only name one copy.
      if (sNewName.Length > 0 && rows.Count != 1)
        throw new AiToolError(sPrefix + "new_name names one copy; use name_suffix to copy several.");
      // one fence over all copies in this proposal: tasks, subprojects and
      // projects together stay within MaxCascadeRows
      int nCreateRows = P.CreateUnits.Sum(u => u.ContainerTasks + u.ContainerSubprojects + (u.Container == "Projects" ? 1 : 0));
      // Collects the subtrees of the subprojects taken so far in this operation, so that nesting
      // can be found.
      HashSet<string> TreeIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      foreach (EntRow r in rows)
      {
        // A container already named in this or another operation is refused.
        if (!Seen.Add(r.Id))
          throw new AiToolError(sPrefix + "a " + sWhat + " is named twice. Put each in one operation.");
        string sName = sNewName.Length > 0 ? sNewName : r.Name + sSuffix;
        AiProposalRow row = new AiProposalRow
        {
          Entity = sEntity, TaskId = r.Id, TaskName = r.Name, ProjectId = r.ProjectId, ProjectName = r.ProjectName,
          Property = "Copy", OperationIndex = nIndex, Modified = r.Modified,
          OldText = sWhat, NewText = "copied"
        };
        // Added before the skip checks, with NewText filled in further down, so that skipped rows
        // still show.
        P.Rows.Add(row);
        if (r.NeverAllowAi)
        {
          row.SkipReason = "project does not allow AI updates";
          continue;
        }
        if (sName.Length > 255)
        {
          row.SkipReason = "the new name would be too long";
          continue;
        }
        // A project copy needs no subtree walk.
        List<string> TreeOfR = bProj ? new List<string>() : SubprojectTreeIds(ctx, r.Id);
        if (!bProj)
        {
          // The check works in either order: a parent's tree already holds the child's id, and a
          // child's tree, which starts with itself, meets the parent's later tree.
          if (TreeOfR.Any(id3 => TreeIds.Contains(id3)))
            throw new AiToolError(sPrefix + "a subproject and one of its child subprojects are both named. Name the parent only: it is copied with its children.");
        }
        TreeIds.UnionWith(TreeOfR);
        // The subtree can pass MaxCascadeRows because SubprojectTreeIds stops only after passing
        // it.
        if (TreeOfR.Count > MaxCascadeRows)
          throw new AiToolError(sPrefix + "\"" + r.Name + "\" holds more than " + MaxCascadeRows
            + " subprojects, more than one proposal copies. Tell the user to use Duplicate + Tasks in the grid.");
        int nTaskRows; DataTable trows;
        if (bProj)
        {
          // For a project, nTaskRows counts its subprojects, the Subsystems rows that carry its
          // ProjectUID.
          nTaskRows = Convert.ToInt32(Exec(ctx, "SELECT COUNT(*) FROM Subsystems WHERE ProjectUID = ?",
            new List<object> { r.Id }).Rows[0][0], CultureInfo.InvariantCulture);
          // TOP one over the bound, so that too many tasks can be found without reading them all.
          trows = Exec(ctx, "SELECT TOP (" + (MaxCascadeRows + 1) + ") CAST(GUID AS nvarchar(36)) AS g, Modified AS m FROM ProjectTasks WHERE ProjectID = ?",
            new List<object> { r.Id });
        }
        else
        {
          // For a subproject, nTaskRows is the size of its tree, the root included.
          nTaskRows = TreeOfR.Count;
          trows = Exec(ctx, "SELECT TOP (" + (MaxCascadeRows + 1) + ") CAST(GUID AS nvarchar(36)) AS g, Modified AS m FROM ProjectTasks WHERE SubsystemID IN ("
            + string.Join(",", TreeOfR.Select(x => "?")) + ")", TreeOfR.Cast<object>().ToList());
        }
        // A running total over the whole proposal: for example a subproject whose tree holds 3
        // subprojects with 40 tasks adds 43, and a project adds 1 more for itself.
        nCreateRows += trows.Rows.Count + nTaskRows + (bProj ? 1 : 0);
        if (trows.Rows.Count > MaxCascadeRows || nCreateRows > MaxCascadeRows)
          throw new AiToolError(sPrefix + "copying that makes more than " + MaxCascadeRows + " rows (tasks, subprojects and the project), more than one proposal copies. "
            + "Copy part of it, or tell the user to use Duplicate + Tasks in the grid.");
        List<string> taskIds = trows.Rows.Cast<DataRow>().Select(tr => Convert.ToString(tr["g"])).ToList();
        // The container is skipped when any of its tasks is not visible to this user.
        if (taskIds.Count > 0 && VisibleProjectTaskIds(ctx, taskIds).Count != taskIds.Count)
        {
          row.SkipReason = "it holds tasks you cannot see";
          continue;
        }
        // The unit keeps both counts, which the total above uses for the units added after it.
        AiCreateUnit unit = new AiCreateUnit { Kind = "copy", Container = sEntity,
          SourceId = r.Id, SourceName = r.Name, ProjectId = r.ProjectId, ProjectName = r.ProjectName,
          NewContainerName = sName, SourceModified = r.Modified,
          ContainerTasks = taskIds.Count, ContainerSubprojects = nTaskRows };
        // A task with a null Modified is stored as DateTime.MinValue.
        foreach (DataRow tr in trows.Rows)
          unit.Modified[Convert.ToString(tr["g"])] = tr["m"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(tr["m"]);
        // For example "with 3 subprojects and 1 task"; the subproject part is left out when the
        // count is 0.
        List<string> parts = new List<string>();
        if (nTaskRows > 0) parts.Add(nTaskRows + " subproject" + (nTaskRows == 1 ? "" : "s"));
        parts.Add(taskIds.Count + " task" + (taskIds.Count == 1 ? "" : "s"));
        row.NewText = "copied as \"" + sName + "\" with " + string.Join(" and ", parts)
          + (bProj ? " (a number is added to the name if a project of that name exists)" : "")
          + "; progress starts again, time logs, expenses and billing rates are not copied, links outside the copy are not kept";
        P.CreateUnits.Add(unit);
      }
    }
  }
}
