using System;
using System.Collections.Generic;
using System.Data;

namespace cysafen
{
  /// <summary>The writing tools of the AI assistant. The code in this file only reads: it expands a proposal's
  /// scope into task rows, supplies the names shown in a proposal and builds the rows the user reviews before
  /// anything is applied.</summary>
  public static partial class AiToolSet
  {
    //==============================================================================================================
    //  The writing tools
    //==============================================================================================================

    /// <summary>Expand a request's scope into its task rows. Exactly one of project_id, subproject_id, ids,
    /// filters or selection must be given: project_id and subproject_id are ids (never names), ids is a list of
    /// task ids, filters is a list of read tool filters and selection (only "true") uses the rows selected on
    /// screen in this chat. All values go in as parameters. More than 200 matching tasks is an error.</summary>
    static List<AiWriteRowData> ExpandWriteScope(AiToolContext ctx, AiEntity E, WriteOp Op)
    {
      Dictionary<string, object> S = Op.Scope;
      string[] aKeys = new string[] { "project_id", "subproject_id", "ids", "filters", "selection" };
      string[] aGiven = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(aKeys, k => IsGiven(S, k)));
      string sAt = "operations[" + Op.Index.ToString() + "]: ";
      if (aGiven.Length == 0)
        throw new AiToolError(sAt + "scope needs exactly one of project_id, subproject_id, ids, filters or selection.");
      if (aGiven.Length > 1)
        throw new AiToolError(sAt + "scope names more than one of " + string.Join(", ", aGiven) + ". Give exactly one.");
      // Unknown keys are rejected even when exactly one known key is given.
      foreach (string k in S.Keys)
        if (!System.Linq.Enumerable.Contains(aKeys, k))
          throw new AiToolError(sAt + "unknown scope key '" + ClipText(k, 30) + "'. Use project_id, subproject_id, ids, filters or selection.");
      List<object> aParams = new List<object>();
      List<object> aFilters = new List<object>();
      string sWhere = "";
      if (aGiven[0] == "selection")
      {
        // Only the text "true" is accepted, ignoring case and surrounding spaces.
        if (Str(S, "selection").Trim().ToLowerInvariant() != "true") throw new AiToolError(sAt + "selection must be true.");
        List<object> aSel = ScopeFilters(ctx.Scope);
        // A null from ScopeFilters means nothing is selected on screen.
        if (aSel == null) throw new AiToolError(sAt + "Nothing is selected on screen in this chat. Use project_id, subproject_id, ids or filters.");
        aFilters = aSel;
      }
      else if (aGiven[0] == "filters")
        aFilters = List(S, "filters");
      else if (aGiven[0] == "ids")
      {
        List<string> aIds = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(List(S, "ids"), o => Convert.ToString(o, System.Globalization.CultureInfo.InvariantCulture).Trim()));
        if (System.Linq.Enumerable.Any(aIds, id => !GuidRx.IsMatch(id)))
          throw new AiToolError(sAt + "every id in ids must be a task id as find_entities or query (fields \"plan\") gives it.");
        if (aIds.Count > 200)
          throw new AiToolError(sAt + "ids lists " + aIds.Count + " tasks; one proposal covers at most " + 200 + ". Use project_id, subproject_id or filters, or propose in smaller parts.");
        // One placeholder per id, so three ids give "IN (?,?,?)".
        sWhere = "ProjectTasks.GUID IN (" + string.Join(",", System.Linq.Enumerable.Select(aIds, x => "?")) + ")"; // value parameters
      }
      else
      {
        string sRel = Str(S, aGiven[0]).Trim();
        // Names are refused here and must be turned into ids first.
        if (!GuidRx.IsMatch(sRel)) throw new AiToolError(sAt + aGiven[0] + " must be an id, not a name. Call find_entities with the name, then use the id it returns here. Do not ask the user for the id.");
        // subproject_id filters on the SubsystemID column.
        sWhere = aGiven[0] == "project_id" ? "ProjectTasks.ProjectID = ?" : "ProjectTasks.SubsystemID = ?";
      }
      // BuildWhere fills aParams with the filter values first. The scope values are appended after
      // them because the scope's ? placeholders follow the filter's in the SQL text, and the
      // parameters are matched by position.
      string sScopeWhere = BuildWhere(ctx, E, aFilters, aParams);
      if (sWhere.Length > 0)
      {
        sScopeWhere = sScopeWhere.Length == 0 ? "WHERE " + sWhere : sScopeWhere + " AND " + sWhere;
        if (aGiven[0] == "ids")
          foreach (object id in List(S, "ids"))
            aParams.Add(Convert.ToString(id, System.Globalization.CultureInfo.InvariantCulture).Trim());
        else
          aParams.Add(Str(S, aGiven[0]).Trim());
      }
      // TOP (201) reads one row more than the limit, so the check below can tell "more than 200"
      // from "exactly 200" without counting every match.
      string sScopeSql = "SELECT TOP (" + 201 + ") CAST(ProjectTasks.GUID AS nvarchar(36)) AS g, ProjectTasks.Name AS n, "
        + "CAST(ProjectTasks.ProjectID AS nvarchar(36)) AS pid, Projects.Name AS pn, ProjectTasks.Modified AS m, ISNULL(ProjectTasks.PercentComplete, 0) AS pc, "
        + "CASE WHEN ProjectTasks.Completed > 0 THEN 1 ELSE 0 END AS done, CASE WHEN ProjectTasks.Summary > 0 THEN 1 ELSE 0 END AS summ, "
        + "ISNULL(ProjectTasks.ActualWork, 0) AS aw, ISNULL(Projects.AllowAiUpdates, 0) AS ai, "
        + "ProjectTasks.StartDate AS sd, ProjectTasks.FinishDate AS fd, ProjectTasks.DueDate AS dd, ISNULL(ProjectTasks.Duration, 0) AS dur, "
        + "CASE WHEN ProjectTasks.Billable > 0 THEN 1 ELSE 0 END AS bill, ISNULL(CAST(ProjectTasks.CategoryID AS nvarchar(36)), '') AS cat, "
        + "ISNULL(CAST(ProjectTasks.SubsystemID AS nvarchar(36)), '') AS sub, ISNULL(CAST(ProjectTasks.UserIDs AS nvarchar(max)), '') AS uids, "
        + "ISNULL(CAST(ProjectTasks.GroupIDs AS nvarchar(max)), '') AS gids, ISNULL(CAST(ProjectTasks.Description AS nvarchar(max)), '') AS descr, "
        + "ISNULL(CAST(ProjectTasks.Status AS nvarchar(max)), '') AS st, ISNULL(CAST(ProjectTasks.Predecessors AS nvarchar(max)), '') AS preds, "
        + "ISNULL(CAST(ProjectTasks.Successors AS nvarchar(max)), '') AS succs, "
        + "CASE WHEN LEN(ISNULL(CAST(ProjectTasks.AssignPerc AS nvarchar(max)), '')) > 0 THEN 1 ELSE 0 END AS ap "
        + "FROM " + E.From + " " + sScopeWhere + " ORDER BY Projects.Name, ProjectTasks.StartDate, ProjectTasks.Name";
      LastSql = sScopeSql;
      DataTable Sdt = Exec(ctx, sScopeSql, aParams);
      if (Sdt.Rows.Count > 200)
        throw new AiToolError(sAt + "the scope matches more than " + 200 + " tasks; one proposal covers at most " + 200 + ". Narrow the scope (a subproject, a filter) or propose in smaller parts.");
      List<AiWriteRowData> aRows = new List<AiWriteRowData>();
      // NULL dates become DateTime.MinValue. ActualWork and Duration are divided by 3600 to give
      // hours, so 5400 gives 1.5. NeverAllowAi is true only when AllowAiUpdates is 2, and NULL
      // reads as 0.
      foreach (DataRow r in Sdt.Rows)
      {
        //  AssignedIds = every user and workgroup GUID in the task's Users and Groups cells, deduplicated.
        aRows.Add(new AiWriteRowData { Id = Convert.ToString(r["g"]), Name = Convert.ToString(r["n"]), ProjectId = Convert.ToString(r["pid"]), ProjectName = Convert.ToString(r["pn"]),
          Modified = r["m"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(r["m"]), Percent = Convert.ToInt32(r["pc"], System.Globalization.CultureInfo.InvariantCulture),
          Completed = Convert.ToInt32(r["done"]) == 1, Summary = Convert.ToInt32(r["summ"]) == 1, ActualHours = Convert.ToDouble(r["aw"], System.Globalization.CultureInfo.InvariantCulture) / 3600.0,
          NeverAllowAi = Convert.ToInt32(r["ai"], System.Globalization.CultureInfo.InvariantCulture) == 2,
          Start = r["sd"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(r["sd"]), Finish = r["fd"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(r["fd"]),
          Due = r["dd"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(r["dd"]), PlannedHours = Convert.ToDouble(r["dur"], System.Globalization.CultureInfo.InvariantCulture) / 3600.0,
          Billable = Convert.ToInt32(r["bill"]) == 1, CategoryId = Convert.ToString(r["cat"]), SubprojectId = Convert.ToString(r["sub"]),
          AssignedIds = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Distinct(System.Linq.Enumerable.Where(System.Linq.Enumerable.Select((Convert.ToString(r["uids"]) + "," + Convert.ToString(r["gids"])).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries), x => x.Trim()), x => x.Length > 0), StringComparer.OrdinalIgnoreCase)),
          HasAssignPerc = Convert.ToInt32(r["ap"]) == 1, PredecessorsText = Convert.ToString(r["preds"]), SuccessorsText = Convert.ToString(r["succs"]),
          //  The Description and the Status code of the task.
          Description = Convert.ToString(r["descr"]), Status = Convert.ToString(r["st"]) });
      }
      return aRows;
    }

    /// <summary>Assignment facts for the proposal: the names behind the assigned ids not yet in Names, whether
    /// each name can be assigned ("R|"), and which task has a work entry of which user ("L|"). Batched at 500
    /// ids, values as parameters.</summary>
    static void LoadAssignmentFacts(AiToolContext ctx, List<AiWriteRowData> Rows, Dictionary<string, string> Names)
    {
      // Only distinct, GUID-shaped ids are queried, compared ignoring case. Ids that already have
      // a "U|" name are not queried again.
      List<string> aNeed = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(System.Linq.Enumerable.Where(System.Linq.Enumerable.Distinct(System.Linq.Enumerable.SelectMany(Rows, r => r.AssignedIds), StringComparer.OrdinalIgnoreCase), i => !Names.ContainsKey("U|" + i)), i => GuidRx.IsMatch(i)));
      // Batches of 500 cap the placeholders per query. For example, 1,234 ids run as 500, 500 and
      // 234.
      for (int iPos = 0; iPos < aNeed.Count; iPos += 500)
      {
        List<string> aPart = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Take(System.Linq.Enumerable.Skip(aNeed, iPos), 500));
        DataTable Udt = Exec(ctx, "SELECT CAST(GUID AS nvarchar(36)) AS g, [User] AS n FROM Users WHERE GUID IN ("
          + string.Join(",", System.Linq.Enumerable.Select(aPart, x => "?")) + ")", System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<object>(aPart)));
        foreach (DataRow r in Udt.Rows)
        {
          Names["U|" + Convert.ToString(r["g"])] = Convert.ToString(r["n"]);
          // R| is "0" for a login containing a comma or one that does not resolve uniquely. These
          // are the same two tests ResolveAssignees applies before assigning.
          Names["R|" + Convert.ToString(r["g"])] = Convert.ToString(r["n"]).Contains(",") || !NameResolves(ctx, Convert.ToString(r["g"]), Convert.ToString(r["n"])) ? "0" : "1";
        }
      }
      List<string> aRowIds = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(Rows, r => r.Id));
      for (int iPos = 0; iPos < aRowIds.Count; iPos += 500)
      {
        List<string> aPart = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Take(System.Linq.Enumerable.Skip(aRowIds, iPos), 500));
        // Keys take the form "L|taskId|userId". Work entries without a user are left out.
        DataTable Ldt = Exec(ctx, "SELECT DISTINCT CAST(ProjectTaskID AS nvarchar(36)) AS t, CAST(UserID AS nvarchar(36)) AS u FROM Tasks WHERE ProjectTaskID IN ("
          + string.Join(",", System.Linq.Enumerable.Select(aPart, x => "?")) + ") AND UserID IS NOT NULL", System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<object>(aPart)));
        foreach (DataRow r in Ldt.Rows)
          Names["L|" + Convert.ToString(r["t"]) + "|" + Convert.ToString(r["u"])] = "1";
      }
    }

    /// <summary>Resolve a set or add value into Ids and IdNames. An id is used as given, a name is looked up; a
    /// name that is not found goes to Unknown. A person or workgroup the assistant cannot assign (no such id, a
    /// comma in the login name, a name that does not resolve uniquely, the top-level group) is a plain error.</summary>
    static void ResolveAssignees(AiToolContext ctx, object oValue, string sMode, string sAt, string sWhat, List<string> Ids, Dictionary<string, string> IdNames, List<string> Unknown)
    {
      // The string test must come first: a string is itself IEnumerable and would otherwise be
      // split into characters. Any other type, such as a number, becomes an empty list and fails
      // the check below.
      List<object> aIn = oValue is string ? new List<object> { oValue } : (oValue is System.Collections.IEnumerable ? System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<object>((System.Collections.IEnumerable)oValue)) : new List<object>());
      if (aIn.Count == 0)
        throw new AiToolError(sAt + "Assignment needs at least one user or workgroup id" + (sMode == "set" ? ". An empty set would leave the " + sWhat + " assigned to everyone; give who it is for." : "."));
      // The limit counts the entries as given, before duplicates are removed.
      if (aIn.Count > 25)
        throw new AiToolError(sAt + "Assignment takes at most 25 ids in one operation.");
      foreach (object oId in aIn)
      {
        string sId = Convert.ToString(oId, System.Globalization.CultureInfo.InvariantCulture).Trim();
        string sFound = null;
        if (GuidRx.IsMatch(sId))
          sFound = sId;
        else if (ctx.ExcludeUserNames)
        {
          //  Reverse lookup: the pseudonym the model was given back to the person's real name.
          string sReal = ctx.RealNameFor(sId);
          if (string.Equals(sReal, sId, StringComparison.Ordinal)) sReal = null; // no such pseudonym
          sFound = sReal == null ? null : UserIdByName(ctx, sReal);
          // Here an unmatched name is an error rather than an Unknown entry, because only names
          // handed to the model are accepted.
          if (sFound == null) throw new AiToolError(sAt + "'" + ClipText(sId, 30) + "' is not a person or group you were given. Use the names from the results.");
        }
        else
          //  Length-guarded before UserIdByName: over 100 characters is never looked up.
          sFound = sId.Length > 0 && sId.Length <= 100 ? UserIdByName(ctx, sId) : null;
        // Unknown names are collected once each, after clipping to 40 characters, and the loop
        // goes on so all of them are reported together.
        if (sFound == null)
        {
          string sClip = ClipText(sId, 40);
          if (Unknown.Contains(sClip)) continue;
          Unknown.Add(sClip);
          continue;
        }
        string sLogin;
        // A directly given GUID is looked up as well, so an id with no row fails here.
        string sName = LookupTarget(ctx, "Users", sFound, out sLogin);
        if (sName == null) throw new AiToolError(sAt + "No user or workgroup was found with that id. Use find_entities to get one.");
        if (sName.Contains(",")) throw new AiToolError(sAt + "That user's login name contains a comma, so the assistant cannot assign them. Use the grid.");
        if (!NameResolves(ctx, sFound, sName)) throw new AiToolError(sAt + "That name is not unique among users and groups, so the assistant cannot assign them safely. Use the grid.");
        DataTable Gdt = Exec(ctx, "SELECT Workgroup, ISNULL(ParentUID, '') AS p FROM Users WHERE GUID = ?", new List<object> { sFound });
        // A workgroup with no ParentUID is the top-level group. A NULL Workgroup counts as 0,
        // which means not a group.
        if (Gdt.Rows.Count > 0 && Convert.ToInt32(Gdt.Rows[0]["Workgroup"] == DBNull.Value ? 0 : Gdt.Rows[0]["Workgroup"]) > 0 && Convert.ToString(Gdt.Rows[0]["p"]).Trim().Length == 0)
          throw new AiToolError(sAt + "The top-level group (the whole company) cannot be assigned: that means everyone. Assign people or smaller groups.");
        // Duplicates are compared ignoring case, and the first spelling is kept.
        if (!System.Linq.Enumerable.Contains(Ids, sFound, StringComparer.OrdinalIgnoreCase)) { Ids.Add(sFound); IdNames[sFound] = sName; }
      }
      // This is thrown only when Ids is still empty. Once one id resolved, the unknown names stay
      // in Unknown for the caller.
      if (Ids.Count == 0)
        throw new AiToolError(sAt + "None of the people named (" + string.Join(", ", Unknown) + ") is in the system. Tell the user in one plain sentence; an administrator can add them under Ribbon > Tools tab > Users and Organization. Do not invent ids.");
    }

    /// <summary>Display name for one id in the Assignment panel: the name ResolveAssignees found wins, the
    /// Names table is the fallback.</summary>
    static string PersonName(AiToolContext ctx, WriteOp Op, string sId, Dictionary<string, string> Names)
    {
      string sName;
      // The name ResolveAssignees found in this operation wins over Names.
      if (Op.IdNames.TryGetValue(sId, out sName)) return sName;
      return Names.TryGetValue("U|" + sId, out sName) ? sName : "(unknown)";
    }

    /// <summary>Display name of the row's current Category or Subsystem, read once and cached in Names, or
    /// '(none)' for an empty value.</summary>
    static string CurrentName(AiToolContext ctx, string sTable, string sId, Dictionary<string, string> Names)
    {
      if (string.IsNullOrEmpty(sId)) return "(none)";
      // The table name prefixes the key, so the same id in two tables, or next to the U|, R| and
      // L| keys in Names, never collides.
      string sKey = sTable + "|" + sId;
      string sName;
      if (Names.TryGetValue(sKey, out sName)) return sName;
      DataTable Sdt = Exec(ctx, "SELECT TOP 1 Name FROM " + sTable + " WHERE GUID = ?", new List<object> { sId });
      // A missing row is cached as "(unknown)" too, so it is not queried again.
      sName = Sdt.Rows.Count > 0 ? Convert.ToString(Sdt.Rows[0][0]) : "(unknown)";
      Names[sKey] = sName;
      return sName;
    }

    /// <summary>Whether an existing link line and a new link text carry the same type and lag token. A line
    /// without a token counts as FS+0, a bare type as that type with +0.</summary>
    static bool SameLinkText(string sExisting, string sNew)
    {
      // Examples: "x [ss+2]" gives "SS+2", "x" gives "FS+0" and "[FS]" gives "FS+0". A
      // two-character token is a bare type, so it gets "+0".
      Func<string, string> OToken = s => { int p = s.IndexOf('['); string t = p < 0 ? "FS+0" : s.Substring(p).Trim(new char[] { '[', ']', ' ' }).ToUpperInvariant(); return t.Length == 2 ? t + "+0" : t; };
      // The new text is wrapped in brackets so that it goes through the same token path as an
      // existing line.
      return OToken(sExisting) == OToken("[" + sNew + "]");
    }

    /// <summary>One row of a link proposal: the old and the new link text and, where the link cannot be added
    /// or removed, the plain reason it is skipped.</summary>
    static AiProposalRow BuildLinkRow(WriteOp Op, AiWriteRowData R, WriteOp.LinkTarget L)
    {
      // When the row is the successor, its Predecessors list is searched and the linked task
      // becomes the predecessor. Otherwise the roles are reversed.
      bool bSucc = Op.Prop.RowIsSuccessor;
      string sRelWord = bSucc ? "predecessor" : "successor";
      // Examples: FS with lag 2.5 gives "FS+2.5", lag -1 gives "FS-1" (the sign comes from
      // ToString) and lag 0 gives "FS+0". "0.##" rounds 1.234 to "1.23".
      string sLink = L.Type + (L.Lag >= 0.0 ? "+" : "") + L.Lag.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
      AiProposalRow Row = new AiProposalRow { TaskId = R.Id, TaskName = R.Name, ProjectId = R.ProjectId, ProjectName = R.ProjectName, Property = Op.Prop.Name, Modified = R.Modified,
        OperationIndex = Op.Index, LinkedTaskId = L.Id, LinkedName = L.Name, LinkedModified = L.Modified, LinkAdd = Op.Mode == "add", LinkType = L.Type, LinkLag = L.Lag, HasSuffix = L.HasSuffix,
        PredId = bSucc ? L.Id : R.Id, SuccId = bSucc ? R.Id : L.Id };
      // The existing line is found by the linked id as a prefix of one comma-separated entry. An
      // empty list yields no match.
      string sExisting = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.Select((bSucc ? R.PredecessorsText : R.SuccessorsText).Split(new char[] { ',' }), x => x.Trim()), x => x.StartsWith(L.Id, StringComparison.OrdinalIgnoreCase)) ?? "";
      bool bExisting = sExisting.Length > 0; // an existing link line, with or without a suffix
      // Adding with a suffix to an existing link that has a different type or lag changes that
      // link. Without a suffix, an existing link counts as already linked.
      Row.UpdateInPlace = Op.Mode == "add" && bExisting && L.HasSuffix && !SameLinkText(sExisting, sLink);
      Row.OldText = bExisting ? "linked" + (sExisting.Contains("[") ? " " + sExisting.Substring(sExisting.IndexOf('[')) : "") : "not linked";
      Row.NewText = Op.Mode == "add" ? L.Name + " as " + sRelWord + (L.HasSuffix ? " [" + sLink + "]" : "") : "not linked (" + L.Name + ")";
      // The first matching reason wins. The row's own state is checked before the linked task's,
      // and the project check comes before the link checks.
      if (R.Summary) Row.SkipReason = "summary task";
      else if (R.NeverAllowAi) Row.SkipReason = "project does not allow AI updates";
      else if (R.Completed) Row.SkipReason = "task is completed";
      else if (L.Summary) Row.SkipReason = "linked task is a summary";
      else if (L.Completed) Row.SkipReason = "linked task is completed";
      else if (!string.Equals(L.ProjectId, R.ProjectId, StringComparison.OrdinalIgnoreCase)) Row.SkipReason = "tasks are in different projects";
      else if (Op.Mode == "add" && bExisting && !Row.UpdateInPlace) Row.SkipReason = "already linked";
      else if (Op.Mode == "remove" && !bExisting) Row.SkipReason = "not linked";
      return Row;
    }
  }
}
