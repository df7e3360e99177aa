/*
 * Turns a project's tasks and subprojects into a flat, indented outline, lets that outline be
 * edited as tab-indented text, and writes the edited outline back to the project. Load walks the
 * subproject table depth-first and places each subproject's tasks directly under it. RowsToText
 * and TextToRows convert rows to text and back, keeping each row's identity by matching names
 * against the rows the text came from. Apply validates the rows, compares each one with its stored
 * record and builds a list of creates, renames, moves, updates and deletes. Only when committing
 * does it hand its per-row plans to Commit, which writes subprojects, then tasks, then deletions,
 * then refreshes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace cysafen
{
    /// <summary>
    /// Keeps no outline between calls. Its only state is the GlobalVars handle plus two fields that
    /// describe the most recent TextToRows and Apply calls.
    /// </summary>
    public class ProjectOutline
    {
        /// <summary>
        /// Values stored in ProjectOutlineRow.Kind. Validate rejects any other value, and CloneRow
        /// turns a null kind into a task.
        /// </summary>
        public const string KIND_TASK = "task";
        public const string KIND_SUBPROJECT = "subproject";

        public GlobalVars GlobalVars;
        /// <summary>
        /// Set by TextToRows when a duration tag, a start-date tag or a resolved resource tag
        /// actually changed a task row, and reset at the start of each call. Rows that only get
        /// pending user tags or unresolved names do not set it.
        /// </summary>
        public bool bLastTextToRowsConsumedTags = false;
        /// <summary>
        /// Number of writes the last Apply would perform: rows needing a write plus deletions. It
        /// is reset to 0 at the start of Apply, so it stays 0 when the project or the rows fail
        /// validation.
        /// </summary>
        public int nLastApplyWriteCount = 0;

        public ProjectOutline(GlobalVars gv)
        {
            GlobalVars = gv;
        }

        //-------------------------------------------------------- Load

        public List<ProjectOutlineRow> Load(string sProjectId)
        {
            List<ProjectOutlineRow> Rows = new List<ProjectOutlineRow>();
            // An empty project id yields an empty outline without any query.
            if (string.IsNullOrEmpty(sProjectId)) return Rows;

            // All subprojects of the project are loaded once and filtered per parent in LoadLevel,
            // rather than queried separately for each parent.
            SubprojectSet SubSet = new SubprojectSet(GlobalVars);
            SubSet.QueryByProject(sProjectId);
            DataTable SubTable = SubSet.Tables["Subsystems"];

            // Level 0 with an empty parent id starts at the root: top-level tasks come first, then
            // each root subproject with its subtree.
            LoadLevel(Rows, SubTable, sProjectId, "", 0);
            return Rows;
        }

        /// <summary>
        /// Appends rows depth-first, so a parent always comes before its descendants. Each child
        /// subproject of sParentId is followed by its own tasks one level deeper and then by its
        /// own child subprojects. Example: root task T and subproject S holding task U and child
        /// subproject S2 give T(0), S(0), U(1), S2(1). Children are found by scanning the whole
        /// subproject table on every call.
        /// </summary>
        private void LoadLevel(List<ProjectOutlineRow> Rows, DataTable SubprojectTable,
            string sProjectId, string sParentId, int nLevel)
        {
            // Only the root call loads the tasks that have no subproject. At deeper levels the
            // caller loads a subproject's tasks right after adding the subproject row.
            if (string.IsNullOrEmpty(sParentId))
            {
                // Single quotes in the id are doubled so the value stays inside the SQL string
                // literal. Tasks are ordered by their stored Order and then by name.
                LoadTasks(Rows, "SELECT GUID FROM ProjectTasks WHERE ProjectID = '" + sProjectId.Replace("'", "''")
                    + "' AND (SubsystemID IS NULL OR SubsystemID = '') ORDER BY [Order], [Name]", nLevel);
            }

            if (SubprojectTable == null) return;
            foreach (DataRow SubRow in SubprojectTable.Rows)
            {
                // Parent ids are compared ignoring case, so an id stored in different case still
                // links a child to its parent.
                if (string.Compare(SubRow["ParentUID"].ToString(), sParentId, true) != 0) continue;
                string sSubId = SubRow["GUID"].ToString();
                string sSubName = SubRow["Name"].ToString();

                ProjectOutlineRow SubRowOut = new ProjectOutlineRow();
                SubRowOut.RowKey = sSubId;   // subprojects have a stable id; it doubles as the row key
                SubRowOut.Id = sSubId;
                SubRowOut.Kind = KIND_SUBPROJECT;
                SubRowOut.Level = nLevel;
                SubRowOut.Name = sSubName;
                // OriginalName keeps the loaded name. Validate compares against it to skip the
                // name checks on rows whose name is unchanged, and TextToRows uses it to clear the
                // inferred-rename flag.
                SubRowOut.OriginalName = sSubName;
                Rows.Add(SubRowOut);

                // This subproject's tasks go one level deeper than the subproject row and come
                // before its child subprojects.
                LoadTasks(Rows, "SELECT GUID FROM ProjectTasks WHERE ProjectID = '" + sProjectId.Replace("'", "''")
                    + "' AND SubsystemID = '" + sSubId.Replace("'", "''") + "' ORDER BY [Order], [Name]", nLevel + 1);

                // Recursion depth follows the nesting depth of the subprojects.
                LoadLevel(Rows, SubprojectTable, sProjectId, sSubId, nLevel + 1);
            }
        }

        /// <summary>
        /// Runs the id query first, then loads each task separately by id so that the full row,
        /// including assignments and the computed start date, is available. Ids whose record is not
        /// found on reload are skipped.
        /// </summary>
        private void LoadTasks(List<ProjectOutlineRow> Rows, string sSql, int nLevel)
        {
            ProjectTaskSet TaskSet = new ProjectTaskSet(GlobalVars);
            TaskSet.QuerySql(sSql);
            DataTable Ids = TaskSet.Tables["ProjectTasks"];
            if (Ids == null) return;

            List<string> TaskIds = new List<string>();
            foreach (DataRow IdRow in Ids.Rows) TaskIds.Add(IdRow["GUID"].ToString());

            foreach (string sTaskId in TaskIds)
            {
                ProjectTaskSet OneTask = new ProjectTaskSet(GlobalVars);
                OneTask.QueryById(sTaskId);   // full row (incl. user assignments + computed start date)
                if (!OneTask.HasRecord()) continue;

                ProjectOutlineRow Row = new ProjectOutlineRow();
                Row.Id = OneTask.GetGUID();
                Row.RowKey = Row.Id;          // tasks are addressed by id; row key = id for order
                Row.Kind = KIND_TASK;
                Row.Level = nLevel;
                Row.Name = OneTask.GetValue("Name");
                Row.OriginalName = Row.Name;

                DateTime StartDate = OneTask.GetStartDate();
                // Start dates in 1970 or earlier count as no start and are shown as empty. Other
                // dates are written as yyyy-MM-dd in the invariant culture, the same form that
                // TextToRows produces and that Apply and Commit compare against.
                Row.StartDate = (StartDate.Year > 1970) ? StartDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "";
                Row.DurationHours = OneTask.GetDuration();

                List<string> IdList;
                OneTask.GetAllAssignedUserIds(out IdList);
                // Each id is trimmed and blanks are dropped. Example: ["a ", "", "b"] gives "a,b".
                Row.ResourceIds = string.Join(",", IdList.Select(s => (s ?? "").Trim()).Where(s => s.Length > 0));
                Row.ResourceNames = OneTask.GetValue("Usernames");
                // When the start is read-only, Apply reports no start change and Commit writes
                // none, even if the row's date differs.
                Row.StartReadOnly = OneTask.GetPropertyReadOnly("StartDate_Property");
                Rows.Add(Row);
            }
        }

        /// <summary>
        /// Lists every user in the global user set, fetched with GetGlobalUserSet(true), including
        /// groups and inactive users, which are flagged by IsGroup and IsActive. Returns an empty
        /// list when the set or its Users table is missing.
        /// </summary>
        public List<ProjectOutlineResource> LoadResources()
        {
            List<ProjectOutlineResource> Resources = new List<ProjectOutlineResource>();
            BaseDataSet DataSet = new BaseDataSet(GlobalVars);
            UserSet UserSet = DataSet.GetGlobalUserSet(true);
            if (UserSet == null) return Resources;
            DataTable Users = UserSet.Tables["Users"];
            if (Users == null) return Resources;

            foreach (DataRow Row in Users.Rows)
            {
                ProjectOutlineResource Resource = new ProjectOutlineResource();
                Resource.Id = Row["GUID"].ToString();
                Resource.Name = Row["User"].ToString();
                Resource.Fullname = Row["Fullname"].ToString();
                Resource.EmployeeNum = Row["EmployeeNum"].ToString();
                Resource.IsGroup = Globals.StringToBool(Row["Workgroup"]);
                Resource.IsActive = Globals.StringToBool(Row["Active"]);
                Resources.Add(Resource);
            }
            return Resources;
        }

        //-------------------------------------------------------- Text (clipboard) round-trip

        // Tab-indented name list (no ids), followed by any pending user tags — the input format
        // of TextToRows
        public string RowsToText(List<ProjectOutlineRow> Rows)
        {
            // Each row becomes Level tabs, then its name and any pending user tags, ending in
            // CRLF. Example: a level-2 row "Paint" with tags "{user:crew}" gives two tabs,
            // "Paint{user:crew}" and CRLF.
            StringBuilder Result = new StringBuilder();
            foreach (ProjectOutlineRow Row in Rows)
            {
                Result.Append(new string('\t', Row.Level)).Append(Row.Name).Append(Row.PendingUserTags).Append("\r\n");
            }
            return Result.ToString();
        }

        // Outline tags ({c:Category}, {...}) are metadata, not part of the name
        private static string NormalizeName(string sName)
        {
            // Removes every brace-delimited segment and trims the rest, so "  Paint {c:Wall} "
            // becomes "Paint". A null name gives an empty string. A '{' without a closing brace is
            // left in place, because the pattern needs the closing brace.
            return Regex.Replace(sName ?? "", @"\{[^}]*\}", "").Trim();
        }

        // Parses maintained text into rows, reusing baseline rows by longest-common-subsequence
        // matching of trimmed names. Typing an attribute tag after an existing name keeps the
        // line's id; the line only gains the tag's attributes
        public List<ProjectOutlineRow> TextToRows(string sText, List<ProjectOutlineRow> Baseline)
        {
            // Reset on each call so the flag only reports this parse.
            bLastTextToRowsConsumedTags = false;
            if (Baseline == null) Baseline = new List<ProjectOutlineRow>();
            
            // ProjectCreator.BuildNestedLevelNameList does the parsing of lines and tags. This
            // method reads each item's Level, Name and attribute fields, and it rewrites Level and
            // IsSubproject.
            List<NestedNameItem> NewNameList = new ProjectCreator(GlobalVars).BuildNestedLevelNameList(sText);
            
            // Normalize nesting depth: rows whose tabs skip a level are placed directly inside
            // the nearest enclosing row; a row with children is a subproject, everything else
            // is a task
            List<int> ParentLevels = new List<int>();
            // ParentLevels is a stack of the raw tab counts of the open ancestors. Entries at or
            // deeper than the current tab count are popped, and the stack size becomes the
            // normalized level. Example: tab counts 0, 2, 1 give levels 0, 1, 1; the 2-tab line
            // sits under the first line, and the 1-tab line pops it and becomes its sibling.
            foreach (NestedNameItem NameItem in NewNameList)
            {
                int nTabs = NameItem.Level;
                while (ParentLevels.Count > 0 && ParentLevels[ParentLevels.Count - 1] >= nTabs)
                    ParentLevels.RemoveAt(ParentLevels.Count - 1);
                NameItem.Level = ParentLevels.Count;
                ParentLevels.Add(nTabs);
            }
            // A line is a subproject exactly when the next line is deeper, so the last line is
            // always a task.
            for (int i = 0; i < NewNameList.Count; i++)
                NewNameList[i].IsSubproject = (i < NewNameList.Count - 1) && (NewNameList[i + 1].Level > NewNameList[i].Level);

            // Match baseline rows to the edited text by trimmed, tag-stripped names: common
            // prefix and suffix first, then the longest common subsequence of the middle part
            int n1 = Baseline.Count;
            int n2 = NewNameList.Count;
            // Baseline names are stripped of tags before comparison, so a tag left inside a stored
            // name does not stop it from matching.
            string[] BaselineNames = Baseline.Select(r => NormalizeName(r.Name)).ToArray();
            // Each distinct name, compared ignoring case, maps to a small integer, so the matching
            // below compares ints and equal names share an id across both lists. Example: baseline
            // "A", "b" and new "B", "C" give A = [0, 1] and B = [1, 2].
            Dictionary<string, int> NameIds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            Func<string, int> IdOf = s => { int nId; if (!NameIds.TryGetValue(s, out nId)) { nId = NameIds.Count; NameIds[s] = nId; } return nId; };
            int[] A = BaselineNames.Select(IdOf).ToArray();
            int[] B = NewNameList.Select(i => IdOf(i.Name)).ToArray();

            int[] OldToNew = Enumerable.Repeat(-1, n1).ToArray();   // baseline index  -> new index
            int[] NewToOld = Enumerable.Repeat(-1, n2).ToArray();   // new index       -> baseline index
            bool[] Exact = new bool[n2];                            // untouched by the user

            // Rows that are equal at the start are paired position by position. Together with the
            // suffix step this keeps the LCS input small for typical edits.
            int nPrefix = 0;
            while (nPrefix < n1 && nPrefix < n2 && A[nPrefix] == B[nPrefix])
            {
                OldToNew[nPrefix] = nPrefix; NewToOld[nPrefix] = nPrefix; Exact[nPrefix] = true; nPrefix++;
            }
            // The suffix loop is bounded by what the prefix left, so no row is paired twice.
            // Example: baseline A B C and new A X C give a prefix of 1 and a suffix of 1, leaving
            // B against X for the LCS.
            int nSuffix = 0;
            while (nSuffix < (n1 - nPrefix) && nSuffix < (n2 - nPrefix)
                && A[n1 - 1 - nSuffix] == B[n2 - 1 - nSuffix])
            {
                OldToNew[n1 - 1 - nSuffix] = n2 - 1 - nSuffix;
                NewToOld[n2 - 1 - nSuffix] = n1 - 1 - nSuffix; Exact[n2 - 1 - nSuffix] = true; nSuffix++;
            }

            List<int[]> Pairs = new List<int[]>();
            // Lcs appends [baseline index, new index] pairs for the middle ranges, increasing in
            // both indices.
            Lcs(A, B, nPrefix, n1 - nSuffix, nPrefix, n2 - nSuffix, Pairs);
            foreach (int[] nPair in Pairs)
            {
                OldToNew[nPair[0]] = nPair[1]; NewToOld[nPair[1]] = nPair[0]; Exact[nPair[1]] = true;
            }

            // Moved rows: a new row left over whose name still appears among the unmatched
            // baseline rows is paired with them by name, in order
            Dictionary<int, Queue<int>> OldLeftByName = new Dictionary<int, Queue<int>>();
            for (int i = 0; i < n1; i++)
            {
                if (OldToNew[i] >= 0) continue;
                Queue<int> Left;
                if (!OldLeftByName.TryGetValue(A[i], out Left)) { Left = new Queue<int>(); OldLeftByName[A[i]] = Left; }
                Left.Enqueue(i);
            }
            // Each unmatched new row takes the earliest remaining baseline row with the same name.
            // These pairs are not marked Exact, so they do not act as anchors in the next step.
            // Example: baseline A B C and new C A B: the LCS pairs A and B, and C is paired here
            // as a move.
            for (int j = 0; j < n2; j++)
            {
                Queue<int> Left;
                if (NewToOld[j] >= 0 || !OldLeftByName.TryGetValue(B[j], out Left) || Left.Count == 0) continue;
                int nOld = Left.Dequeue();
                OldToNew[nOld] = j;
                NewToOld[j] = nOld;
            }

            // Last resort for text that was rewritten wholesale (names changed): pair unmatched
            // rows way by way — between consecutive common rows — and only when both ways hold
            // the same number of unmatched rows. A baseline task is never paired with a row that
            // has become a subproject
            bool[] PairedNew = new bool[n2];
            // Only Exact rows act as anchors. Their baseline indices increase with their new
            // indices, because prefix, LCS and suffix pairs are all in order.
            List<int> MatchedNew = new List<int>();
            for (int j = 0; j < n2; j++) if (Exact[j]) MatchedNew.Add(j);
            int nWayStart = -1; int nWayEnd = -1;   // the common rows that close the way before the current one
            // Each pass looks at the gap between the previous anchor and the next one in both
            // lists. The last pass uses n2 and n1 as the closing anchor so the tail is covered
            // too.
            for (int nMarker = 0; nMarker <= MatchedNew.Count; nMarker++)    // MatchedNew.Count itself is the "end of text" marker
            {
                int nNext = nMarker < MatchedNew.Count ? MatchedNew[nMarker] : n2;
                int nNextOld = nMarker < MatchedNew.Count ? NewToOld[nNext] : n1;
                List<int> OldWay = new List<int>();
                // Rows already paired as moves are left out of both gaps.
                for (int i = nWayStart + 1; i < nNextOld; i++) if (OldToNew[i] < 0) OldWay.Add(i);
                List<int> NewWay = new List<int>();
                for (int j = nWayEnd + 1; j < nNext; j++) if (NewToOld[j] < 0) NewWay.Add(j);
                // Rows are paired position by position only when the two gaps hold the same count.
                // Example: baseline A B C D and new A X Y D: the gap holds B, C against X, Y, so B
                // pairs with X and C with Y, and both keep their ids.
                if (OldWay.Count > 0 && OldWay.Count == NewWay.Count)
                {
                    for (int k = 0; k < OldWay.Count; k++)
                    {
                        ProjectOutlineRow BaseRow = Baseline[OldWay[k]];
                        NestedNameItem NewRow = NewNameList[NewWay[k]];
                        if (BaseRow.Kind == KIND_TASK && NewRow.IsSubproject) continue; // never make a task into a subproject by matching
                        OldToNew[OldWay[k]] = NewWay[k];
                        NewToOld[NewWay[k]] = OldWay[k];
                        // PairedNew marks a pairing that keeps an existing record, which later
                        // flags the rename as inferred. Pairing a baseline row without an id only
                        // keeps its row key.
                        PairedNew[NewWay[k]] = !string.IsNullOrEmpty(BaseRow.Id);
                    }
                }
                // The next gap starts after the anchor just passed.
                nWayStart = nNextOld; nWayEnd = nNext;
            }
            
            // Passed to every WalkGroupPath call of this parse.
            Dictionary<string, string> GroupGuidByFullName = new Dictionary<string, string>();
            Dictionary<string, string> ResourceNameById = null;   // lazy: only assigned rows need the full user list
            List<ProjectOutlineRow> NewRows = new List<ProjectOutlineRow>();
            // Builds one output row per parsed line. Matched lines inherit the baseline row's key,
            // id, kind and fields; new lines get a fresh row key and a kind from their nesting.
            for (int j = 0; j < n2; j++)
            {
                NestedNameItem NewRow = NewNameList[j];
                ProjectOutlineRow OutRow = new ProjectOutlineRow();
                int nOld = NewToOld[j];
                if (nOld >= 0)
                {
                    ProjectOutlineRow BaseRow = Baseline[nOld];
                    // RowKey is carried over so the caller can follow the row through the edit,
                    // even when the row has no id.
                    OutRow.RowKey = BaseRow.RowKey;
                    OutRow.Id = BaseRow.Id;
                    OutRow.Kind = BaseRow.Kind;
                    OutRow.StartDate = BaseRow.StartDate;
                    OutRow.DurationHours = BaseRow.DurationHours;
                    OutRow.ResourceIds = BaseRow.ResourceIds;
                    OutRow.ResourceNames = BaseRow.ResourceNames;
                    OutRow.UnresolvedResourceNames = BaseRow.UnresolvedResourceNames;
                    OutRow.StartReadOnly = BaseRow.StartReadOnly;
                    OutRow.OriginalName = BaseRow.OriginalName;
                    OutRow.RenameInferred = BaseRow.RenameInferred;
                    OutRow.PendingUserTags = "";           // a trailing attribute tag is reapplied according to the row's kind
                    // A matched row keeps the baseline's own name when the parsed text still
                    // normalizes to it; the name is taken from the text only when the user
                    // actually changed it
                    OutRow.Name = string.Equals(NewRow.Name, NormalizeName(BaseRow.Name), StringComparison.Ordinal)
                        ? BaseRow.Name : NewRow.Name;
                    // Level always comes from the text, so indentation changes apply to matched
                    // rows.
                    OutRow.Level = NewRow.Level;
                    if (PairedNew[j]) OutRow.RenameInferred = true;   // name rewritten wholesale; RowKey carries the identity
                    // A matched row without a record id has no stored kind to keep, so its kind
                    // follows its new nesting. A matched record keeps its kind; a task that gained
                    // children is handled after this loop.
                    if (string.IsNullOrEmpty(OutRow.Id))
                        OutRow.Kind = NewRow.IsSubproject ? KIND_SUBPROJECT : KIND_TASK;
                }
                else
                {
                    // A new row's key is "s" followed by a GUID in 32-digit form.
                    OutRow.RowKey = "s" + Guid.NewGuid().ToString("N");
                    OutRow.Kind = NewRow.IsSubproject ? KIND_SUBPROJECT : KIND_TASK;
                    OutRow.Name = NewRow.Name;
                    OutRow.Level = NewRow.Level;
                }
                
                if (OutRow.Kind == KIND_SUBPROJECT)
                {
                    // Subprojects only have a name; any tags placed onto the line are dropped
                    OutRow.StartDate = "";
                    OutRow.DurationHours = null;
                    OutRow.ResourceIds = "";
                    OutRow.ResourceNames = "";
                    OutRow.PendingUserTags = "";
                    OutRow.UnresolvedResourceNames = "";
                }
                else
                {
                    // Trailing attribute tags of a task line: {d:} sets the duration; {sd:} is a
                    // date-only start; {u:}/{r:} assign resources — names bound to an existing
                    // resource by name, group paths resolved when possible
                    if (NewRow.DurationHours != null)
                    {
                        // A tag overrides the inherited value; without a tag the baseline duration
                        // stays.
                        OutRow.DurationHours = NewRow.DurationHours;
                        bLastTextToRowsConsumedTags = true;
                    }
                    if (NewRow.StartDate != null)
                    {
                        // The parsed date is stored in the same yyyy-MM-dd form that Load writes.
                        OutRow.StartDate = NewRow.StartDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        bLastTextToRowsConsumedTags = true;
                    }
                    if (NewRow.AssignedUsernames != null && NewRow.AssignedUsernames.Count > 0)
                    {
                        if (NewRow.ForceCreateUser || NewRow.ForceCreateGroup)
                        {
                            // Force flags are carried in PendingUserTags
                            // (forceuser/usertype/parent/forcegroup) so the missing user or
                            // group is created at save
                            OutRow.PendingUserTags = "{user:" + string.Join(",", NewRow.AssignedUsernames) + "}";
                            if (NewRow.ForceCreateUser) OutRow.PendingUserTags += "{forceuser:true}";
                            if (NewRow.UserResourceType != null) OutRow.PendingUserTags += "{usertype:" + NewRow.UserResourceType.ToString() + "}";
                            if (NewRow.ParentGroupName != null) OutRow.PendingUserTags += "{parent:" + NewRow.ParentGroupName + "}";
                            if (NewRow.ForceCreateGroup) OutRow.PendingUserTags += "{forcegroup:true}";
                            // No names are reported as unresolved here, because resolution happens
                            // at save time.
                            OutRow.UnresolvedResourceNames = "";
                        }
                        else
                        {
                            List<string> ResourceIds = new List<string>();
                            List<string> Unresolved = new List<string>();
                            // Plain names are looked up in the global user set. If that set is
                            // unavailable, every plain name ends up unresolved.
                            UserSet UserSet = new BaseDataSet(GlobalVars).GetGlobalUserSet(false);
                            foreach (string sName in NewRow.AssignedUsernames)
                            {
                                string sResourceId = "";
                                // A colon marks a group path; names without one are looked up as
                                // single users.
                                if (sName.Contains(":"))
                                {
                                    // Group path: taken only when it resolves now
                                    bool bResolvedNow;
                                    string sResolved = new UserSet(GlobalVars).WalkGroupPath(sName, false, GroupGuidByFullName, out bResolvedNow);
                                    if (bResolvedNow) sResourceId = sResolved;
                                }
                                else if (UserSet != null)
                                {
                                    sResourceId = UserSet.FindUserGuidByName(sName, false);
                                }
                                // Names that do not resolve are kept for display in
                                // UnresolvedResourceNames and do not change ResourceIds.
                                if (!string.IsNullOrEmpty(sResourceId))
                                    ResourceIds.Add(sResourceId);
                                else
                                    Unresolved.Add(sName);
                            }
                            // The assignment changes only when at least one name resolves. In that
                            // case the resolved ids replace the inherited ones entirely, and
                            // unresolved names are left out of it.
                            if (ResourceIds.Count > 0)
                            {
                                // Store resource ids rather than names: an id keeps the
                                // assignment unambiguous
                                OutRow.ResourceIds = string.Join(",", ResourceIds);
                                if (ResourceNameById == null)
                                {
                                    ResourceNameById = LoadResources().ToDictionary(r => r.Id, r => r.Name, StringComparer.OrdinalIgnoreCase);
                                }
                                // Each id is shown by its user name, or by the id itself when the
                                // loaded user list does not contain it.
                                OutRow.ResourceNames = string.Join(",", ResourceIds.Select(s => ResourceNameById.ContainsKey(s) ? ResourceNameById[s] : s));
                                bLastTextToRowsConsumedTags = true;
                            }
                            // Replaces the inherited list. The result is an empty string when
                            // every name resolved.
                            OutRow.UnresolvedResourceNames = string.Join(",", Unresolved);
                        }
                    }
                }

                // A record whose name is back to its loaded name loses the inferred-rename flag.
                // Example: baseline "Paint" rewritten to "Coat" is inferred; changing it back to
                // "Paint" clears the flag.
                if (!string.IsNullOrEmpty(OutRow.Id) && string.Equals(OutRow.Name, OutRow.OriginalName, StringComparison.Ordinal))
                    OutRow.RenameInferred = false;
                NewRows.Add(OutRow);
            }
            
            // An existing task that now has rows under it becomes the first row of a new
            // subproject of the same name
            for (int i = 0; i < NewRows.Count; i++)
            {
                ProjectOutlineRow Row = NewRows[i];
                if (Row.Kind != KIND_TASK || string.IsNullOrEmpty(Row.Id)) continue;
                // Only a task with a record id is split here, because a new line with children was
                // already typed as a subproject.
                if (i + 1 < NewRows.Count && NewRows[i + 1].Level > Row.Level)
                {
                    ProjectOutlineRow SubRow = new ProjectOutlineRow();
                    SubRow.RowKey = "s" + Guid.NewGuid().ToString("N");
                    SubRow.Kind = KIND_SUBPROJECT;
                    SubRow.Name = Row.Name;
                    SubRow.Level = Row.Level;
                    NewRows.Insert(i, SubRow);   // insert at the task's own position
                    // The task moves one level down under the new subproject. Its former children
                    // keep their levels and become its siblings inside that subproject. Example:
                    // task T(0) with child U(1) becomes subproject T(0), task T(1) and task U(1).
                    // Apply later recognizes this same-named pair as a conversion.
                    Row.Level = Row.Level + 1;
                    // Steps past the task that now sits at i + 1.
                    i++;
                }
            }
            return NewRows;
        }

        // Divide-and-conquer LCS (linear memory): splits the A range in half and finds the best
        // split point of the B range from forward and reversed LCS lengths
        private static void Lcs(int[] A, int[] B, int a0, int a1, int b0, int b1, List<int[]> Pairs)
        {
            if (a0 >= a1 || b0 >= b1) return;

            if (a1 - a0 == 1)
            {
                for (int i = b0; i < b1; i++)
                {
                    if (B[i] == A[a0]) { Pairs.Add(new int[] { a0, i }); break; }
                }
                return;
            }

            int nMid = (a0 + a1) / 2;
            int m = b1 - b0;
            int[] L1 = LcsLengths(A, B, a0, nMid, b0, b1, false);
            int[] L2 = LcsLengths(A, B, nMid, a1, b0, b1, true);
            // The strict ">" keeps the smallest k among equal scores.
            int nSplit = 0; int nBest = -1;
            for (int k = 0; k <= m; k++)
            {
                // L2 is computed from the end, so L2[m - k] is the LCS of the second half against
                // the last m - k elements of the B range.
                int nScore = L1[k] + L2[m - k];
                if (nScore > nBest) { nBest = nScore; nSplit = k; }
            }
            Lcs(A, B, a0, nMid, b0, b0 + nSplit, Pairs);
            Lcs(A, B, nMid, a1, b0 + nSplit, b1, Pairs);
        }

        // Returns the LCS length of the A range (a0..a1) against every prefix of the B range
        // (b0..b1) — computed normally, or reversed against every suffix
        private static int[] LcsLengths(int[] A, int[] B, int a0, int a1, int b0, int b1, bool bReverse)
        {
            // Keeps two rows of the dynamic-programming table and swaps them, so after the loop
            // Previous holds the last row. An empty A range returns all zeros. Example: A range
            // [1, 2] against B range [2, 1, 2], forward, gives [0, 1, 1, 2].
            int m = b1 - b0;
            int[] Previous = new int[m + 1];
            int[] Current = new int[m + 1];
            for (int i = 0; i < a1 - a0; i++)
            {
                int nOldValue = bReverse ? A[a1 - 1 - i] : A[a0 + i];
                // Needed because the swapped array still holds values from two rows back.
                Current[0] = 0;
                for (int j = 0; j < m; j++)
                {
                    int nNewValue = bReverse ? B[b1 - 1 - j] : B[b0 + j];
                    Current[j + 1] = (nOldValue == nNewValue) ? Previous[j] + 1 : Math.Max(Previous[j + 1], Current[j]);
                }
                int[] nSwap = Previous; Previous = Current; Current = nSwap;
            }
            return Previous;
        }

        //-------------------------------------------------------- apply

        private class ExistingInfo
        {
            /// <summary>
            /// Snapshot of the stored record, filled by LoadExisting. Level is filled only for
            /// subprojects; Start, Duration and ResourceIds only for tasks.
            /// </summary>
            public string Name = "";
            public string ParentId = "";
            public int Order;
            public int Level;
            public DateTime Start;
            public double Duration;
            public List<string> ResourceIds = new List<string>();
        }

        /// <summary>
        /// Per-row plan built by Apply. Order and ParentIdx come from the row's position and the
        /// change flags come from comparing with Existing. Commit reads NeedsWrite and Skipped to
        /// decide what to write.
        /// </summary>
        private class RowPlan
        {
            public int Index;
            public ProjectOutlineRow Row;
            public int Order;
            public ProjectOutline.ExistingInfo Existing;
            public bool IsNew;
            public bool Renamed;
            public bool Moved;
            public bool OrderLevelChanged;
            public bool FieldsChanged;
            public bool ConvertParent;
            /// <summary>
            /// ConvertParent and ConvertChild mark a new subproject and the existing same-named
            /// task under it. They only shape the change list; Commit does not read them.
            /// </summary>
            public bool ConvertChild;
            public bool Skipped;
            /// <summary>
            /// Covers creation and the four change flags. Skipped is checked separately by Commit.
            /// </summary>
            public bool NeedsWrite { get { return IsNew || Renamed || Moved || OrderLevelChanged || FieldsChanged; } }
            /// <summary>
            /// -1 means top level; otherwise this is the index in Plans of the enclosing
            /// subproject.
            /// </summary>
            public int ParentIdx = -1;
        }

        /// <summary>
        /// Accepts any string that Guid.TryParse understands or that SampleData.IsSampleId accepts;
        /// null and empty are rejected first. Apply blanks ids that fail, which turns their rows
        /// into creates.
        /// </summary>
        private static bool IsGuid(string s)
        {
            Guid Dummy;
            return !string.IsNullOrEmpty(s) && (Guid.TryParse(s, out Dummy) || SampleData.IsSampleId(s));
        }

        /// <summary>
        /// Null counts as empty and case is ignored.
        /// </summary>
        private static bool SameId(string a, string b)
        {
            return string.Compare(a ?? "", b ?? "", true) == 0;
        }
        
        // Validate, diff and persist the outline. In preview mode (bCommit = false) no records
        // are modified
        public List<ProjectOutlineChange> Apply(string sProjectId, List<ProjectOutlineRow> InputRows,
            List<string> BaselineIds, bool bCommit, out string sError)
        {
            // Steps in order: normalise and validate the rows, load each stored record, number the
            // rows, detect conversions, diff into changes, find deletions, and commit if asked.
            // Project and validation errors return an empty list with sError set. Otherwise the
            // list is the preview, or after commit the same list with any Error entries appended.
            sError = "";
            nLastApplyWriteCount = 0;
            List<ProjectOutlineChange> Changes = new List<ProjectOutlineChange>();

            // The project must exist before anything else is checked. Its ClientID is passed on to
            // task creation.
            if (!IsGuid(sProjectId)) { sError = "Invalid project."; return Changes; }
            ProjectSet ProjSet = new ProjectSet(GlobalVars);
            ProjSet.QueryById(sProjectId);
            if (!ProjSet.HasRecord()) { sError = "Invalid project."; return Changes; }
            string sClientId = ProjSet.GetValue("ClientID");

            // An empty outline is never saved: it would delete every row of the project
            if (InputRows == null || InputRows.Count == 0) { sError = "The outline is empty. Nothing was saved."; return Changes; }

            List<ProjectOutlineRow> Rows = new List<ProjectOutlineRow>();
            foreach (ProjectOutlineRow In in InputRows)
            {
                // Rows are cloned, so normalising ids and names leaves the caller's list
                // unchanged. A null entry becomes a row with an empty name, which fails
                // validation.
                ProjectOutlineRow Row = (In == null) ? new ProjectOutlineRow() : CloneRow(In);
                // An id that is not a GUID is dropped, which turns the row into a create.
                if (!IsGuid(Row.Id)) Row.Id = "";
                Row.Name = Row.Name ?? "";
                Row.OriginalName = Row.OriginalName ?? "";
                Rows.Add(Row);
            }

            HashSet<string> ClientBaseline = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Only ids the client reports as loaded count. Validate rejects rows with any other
            // id, and only these ids can become deletions.
            if (BaselineIds != null) foreach (string s in BaselineIds) if (IsGuid(s)) ClientBaseline.Add(s);
            if (!Validate(Rows, ClientBaseline, out sError)) return new List<ProjectOutlineChange>();

            List<RowPlan> Plans = new List<RowPlan>();
            // Plans[i] belongs to Rows[i], so P.Index is also the row index.
            for (int i = 0; i < Rows.Count; i++) Plans.Add(new RowPlan { Index = i, Row = Rows[i] });

            foreach (RowPlan P in Plans)
            {
                ProjectOutlineRow Row = P.Row;
                if (string.IsNullOrEmpty(Row.Id)) continue;
                // LoadExisting returns null when the id does not resolve to a record of this kind
                // in this project.
                P.Existing = LoadExisting(Row, sProjectId);
                if (P.Existing == null)
                {
                    // Kind/id mismatch or the record is gone: save as new (max data preservation)
                    Row.Id = "";
                    Changes.Add(new ProjectOutlineChange { Action = "Create", Kind = Row.Kind, RowKey = Row.RowKey, Name = Row.Name, Detail = "Record no longer exists; will be re-created" });
                    // A re-created record has no rename history
                    Plans[P.Index].Row.OriginalName = ""; Plans[P.Index].Row.RenameInferred = false;
                }
            }

            // Deletion candidates are records now in the project that are also in the client
            // baseline. A record outside that baseline is never a candidate, even if it exists in
            // the project.
            HashSet<string> ExistingTaskSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            HashSet<string> ExistingSubSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            ProjectTaskSet LiveTasks = new ProjectTaskSet(GlobalVars);
            LiveTasks.QuerySql("SELECT GUID FROM ProjectTasks WHERE ProjectID = '" + sProjectId.Replace("'", "''") + "'");
            DataTable tt = LiveTasks.Tables["ProjectTasks"];
            if (tt != null) foreach (DataRow r in tt.Rows) if (ClientBaseline.Contains(r["GUID"].ToString())) ExistingTaskSet.Add(r["GUID"].ToString());
            SubprojectSet LiveSubs = new SubprojectSet(GlobalVars);
            LiveSubs.QueryByProject(sProjectId);
            DataTable ts = LiveSubs.Tables["Subsystems"];
            if (ts != null) foreach (DataRow r in ts.Rows) if (ClientBaseline.Contains(r["GUID"].ToString())) ExistingSubSet.Add(r["GUID"].ToString());

            // Anc[L] holds the index of the latest subproject at level L, so a row at level L
            // takes Anc[L - 1] as its parent. Validation makes sure the nearest earlier row at
            // level L - 1 is that subproject.
            int[] Anc = new int[Rows.Count + 2];
            Dictionary<int, int> SiblingCount = new Dictionary<int, int>();
            int nProjectOrder = 0;
            for (int i = 0; i < Plans.Count; i++)
            {
                RowPlan P = Plans[i]; ProjectOutlineRow Row = P.Row;
                P.ParentIdx = Row.Level > 0 ? Anc[Row.Level - 1] : -1;
                P.IsNew = string.IsNullOrEmpty(Row.Id);
                // Subprojects get one running Order across the whole project (1, 2, ...); tasks
                // get a 0-based Order per parent. Example: S1, task a, task b, S2, task c give S1
                // = 1, a = 0, b = 1, S2 = 2, c = 0.
                if (Row.Kind == KIND_SUBPROJECT) { Anc[Row.Level] = i; P.Order = ++nProjectOrder; continue; }
                int nOrd; SiblingCount.TryGetValue(P.ParentIdx, out nOrd);
                P.Order = nOrd;
                SiblingCount[P.ParentIdx] = nOrd + 1;
            }
            
            // A new subproject directly followed, one level down, by an existing task of the same
            // name is that task converted into a subproject
            for (int i = 0; i + 1 < Plans.Count; i++)
            {
                RowPlan A = Plans[i]; RowPlan B = Plans[i + 1];
                // Names must match exactly, as TextToRows produces them when it splits a task.
                if (A.IsNew && A.Row.Kind == KIND_SUBPROJECT && B.Row.Kind == KIND_TASK && !B.IsNew && B.Row.Level == A.Row.Level + 1
                    && string.Equals(B.Row.Name, A.Row.Name, StringComparison.Ordinal))
                { A.ConvertParent = true; B.ConvertChild = true; }
            }

            // Builds the change list row by row. Only existing rows get the Renamed, Moved,
            // OrderLevelChanged and FieldsChanged flags that decide what Commit writes.
            foreach (RowPlan P in Plans)
            {
                ProjectOutlineRow Row = P.Row;
                string sParentId = P.ParentIdx >= 0 ? Plans[P.ParentIdx].Row.Id : "";
                string sParentName = P.ParentIdx >= 0 ? Plans[P.ParentIdx].Row.Name : "";
                if (P.IsNew)
                {
                    // Rows re-created because their record vanished already have a Create entry
                    // and are not listed twice.
                    bool bAlreadyListed = Changes.Any(c => c.RowKey == Row.RowKey && c.Action == "Create");
                    if (P.ConvertParent)
                    {
                        Changes.Add(new ProjectOutlineChange { Action = "Convert", Kind = KIND_TASK, RowKey = Row.RowKey, Name = Row.Name, Detail = "Task '" + Row.Name + "' becomes a subproject; the original task is kept as its first row" });
                    }
                    else if (!bAlreadyListed)
                    {
                        ProjectOutlineChange NewChange = new ProjectOutlineChange { Action = "Create", Kind = Row.Kind, RowKey = Row.RowKey, Name = Row.Name };
                        // The detail text is set only when QueryByName reports at least one task
                        // with this name.
                        if (Row.Kind == KIND_TASK && new ProjectTaskSet(GlobalVars).QueryByName(Row.Name, "", "") > 0)
                            NewChange.Detail = "Copies category, duration and assignment from existing task '" + Row.Name + "'";
                        Changes.Add(NewChange);
                    }
                    continue;
                }

                ExistingInfo E = P.Existing;
                // Names are compared exactly, so a change in case or spacing counts as a rename.
                if (!string.Equals(Row.Name, E.Name, StringComparison.Ordinal))
                {
                    P.Renamed = true;
                    Changes.Add(new ProjectOutlineChange { Action = "Rename", Kind = Row.Kind, RowKey = Row.RowKey, Id = Row.Id, Name = Row.Name, OldName = E.Name, Inferred = Row.RenameInferred });
                }
                // A row counts as moved when its stored parent differs, or when its parent is a
                // new subproject that has no id until Commit creates it.
                if (!SameId(E.ParentId, sParentId) || (P.ParentIdx >= 0 && string.IsNullOrEmpty(sParentId)))
                {
                    P.Moved = true;
                    // In a conversion the task moves into the new subproject as part of it, so no
                    // separate Move entry is listed.
                    if (!P.ConvertChild) Changes.Add(new ProjectOutlineChange { Action = "Move", Kind = Row.Kind, RowKey = Row.RowKey, Id = Row.Id, Name = Row.Name, Detail = (P.ParentIdx >= 0 ? "Moved to '" + sParentName + "'" : "Moved to the top level") });
                }
                if (Row.Kind == KIND_SUBPROJECT)
                {
                    // Subprojects also compare Level, since Level is stored on subproject records.
                    // A subproject never gets an Update entry.
                    if (E.Order != P.Order || E.Level != Row.Level) P.OrderLevelChanged = true;
                    continue;
                }
                if (E.Order != P.Order) P.OrderLevelChanged = true;

                List<string> Diff = new List<string>();
                // The start is compared only when one side has a date, and dates in 1970 or
                // earlier count as none. A read-only start is never reported.
                if (!string.IsNullOrEmpty(Row.StartDate) || E.Start.Year > 1970)
                {
                    string sE = (E.Start.Year > 1970) ? E.Start.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "";
                    if (!Row.StartReadOnly && !string.Equals(sE, Row.StartDate ?? "", StringComparison.Ordinal))
                        Diff.Add("Start " + (sE == "" ? "(none)" : sE) + " → " + ((Row.StartDate ?? "") == "" ? "(none)" : Row.StartDate));
                }
                // Duration differences up to 0.001 hours are ignored, and a null duration means no
                // change.
                if (Row.DurationHours != null && Math.Abs(Row.DurationHours.Value - E.Duration) > 0.001)
                    Diff.Add("Duration " + E.Duration.ToString("0.##", CultureInfo.InvariantCulture) + " → " + Row.DurationHours.Value.ToString("0.##", CultureInfo.InvariantCulture) + " h");
                // Resource ids are compared as sets, ignoring case and order. With pending tags
                // the outcome is only known at save, so "Resource resolved on save" is listed
                // instead.
                if (!SetEquals(SplitIds(Row.ResourceIds), E.ResourceIds) && string.IsNullOrEmpty(Row.PendingUserTags))
                    Diff.Add("Resource changed");
                if (!string.IsNullOrEmpty(Row.PendingUserTags))
                    Diff.Add("Resource resolved on save");
                if (Diff.Count > 0)
                {
                    P.FieldsChanged = true;
                    Changes.Add(new ProjectOutlineChange { Action = "Update", Kind = Row.Kind, RowKey = Row.RowKey, Id = Row.Id, Name = Row.Name, Detail = string.Join("; ", Diff) });
                }
            }

            // Ids cleared above for vanished records are not in this set.
            HashSet<string> RowIdSet = new HashSet<string>(Rows.Where(r => !string.IsNullOrEmpty(r.Id)).Select(r => r.Id), StringComparer.OrdinalIgnoreCase);
            List<string> DeleteTaskIds = ExistingTaskSet.Where(id => !RowIdSet.Contains(id)).ToList();
            List<string> DeleteSubIds = ExistingSubSet.Where(id => !RowIdSet.Contains(id)).ToList();

            List<ProjectOutlineChange> DeleteChanges = new List<ProjectOutlineChange>();
            {   // scope for the BaseDataSet used by the work-log counts
            BaseDataSet BaseSet = new BaseDataSet(GlobalVars);
            foreach (string sId in DeleteTaskIds)
            {
                ProjectTaskSet OneTask = new ProjectTaskSet(GlobalVars);
                OneTask.QueryById(sId);
                ProjectOutlineChange Change = new ProjectOutlineChange { Action = "Delete", Kind = KIND_TASK, Id = sId, RowKey = sId, Name = OneTask.HasRecord() ? OneTask.GetValue("Name") : "" };
                // Informative count of work-log entries that would be erased along with the record
                Change.TimeLogCount = Globals.StringToLong(BaseSet.ExecuteSqlWithResult("SELECT COUNT(*) AS RETURN_VALUE FROM Tasks WHERE ProjectTaskID = '" + sId.Replace("'", "''") + "'"));
                DeleteChanges.Add(Change);
            }
            foreach (string sId in DeleteSubIds)
            {
                SubprojectSet OneSub = new SubprojectSet(GlobalVars);
                OneSub.QueryById(sId);
                ProjectOutlineChange Change = new ProjectOutlineChange { Action = "Delete", Kind = KIND_SUBPROJECT, Id = sId, RowKey = sId, Name = OneSub.HasRecord() ? OneSub.GetValue("Name") : "" };
                // For subprojects the work-log count uses SubsystemID.
                Change.TimeLogCount = Globals.StringToLong(BaseSet.ExecuteSqlWithResult("SELECT COUNT(*) AS RETURN_VALUE FROM Tasks WHERE SubsystemID = '" + sId.Replace("'", "''") + "'"));
                DeleteChanges.Add(Change);
            }
            Changes.AddRange(DeleteChanges);
            // Computed before the commit check, so a preview also reports how many writes a commit
            // would make. Example: two renamed rows and one deletion give 3.
            nLastApplyWriteCount = Plans.Count(p => p.NeedsWrite) + DeleteChanges.Count;
            // Preview ends here, before any record is written.
            if (!bCommit) return Changes;
            }

            Commit(sProjectId, sClientId, Plans, DeleteTaskIds, DeleteSubIds, Changes);
            return Changes;
        }

        private static ProjectOutlineRow CloneRow(ProjectOutlineRow R)
        {
            // Copies every field, turning null strings into empty ones and a null Kind into task.
            // DurationHours stays null, which means no duration was given.
            return new ProjectOutlineRow { RowKey = R.RowKey ?? "", Id = R.Id ?? "", Kind = R.Kind ?? KIND_TASK, Level = R.Level, Name = R.Name ?? "", StartDate = R.StartDate ?? "", DurationHours = R.DurationHours, ResourceIds = R.ResourceIds ?? "", ResourceNames = R.ResourceNames ?? "", PendingUserTags = R.PendingUserTags ?? "", UnresolvedResourceNames = R.UnresolvedResourceNames ?? "", StartReadOnly = R.StartReadOnly, RenameInferred = R.RenameInferred, OriginalName = R.OriginalName ?? "" };
        }

        private static List<string> SplitIds(string s)
        {
            // Example: " a,,b " gives ["a", "b"], and null gives an empty list.
            return (s ?? "").Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
        }

        private static bool SetEquals(List<string> A, List<string> B)
        {
            // Duplicates collapse, so "a,a" equals "a".
            HashSet<string> sa = new HashSet<string>(A, StringComparer.OrdinalIgnoreCase);
            HashSet<string> sb = new HashSet<string>(B, StringComparer.OrdinalIgnoreCase);
            return sa.SetEquals(sb);
        }

        /// <summary>
        /// Stops at the first failing row and names it as "Row N" with its 1-based position. The
        /// first row must be at level 0, each later row at most one level deeper than the one
        /// before, and a task may not be followed by a deeper row. Character and reserved-word
        /// checks run only for new or renamed rows, so an existing record whose stored name breaks
        /// them can still be saved unchanged.
        /// </summary>
        private bool Validate(List<ProjectOutlineRow> Rows, HashSet<string> ClientBaseline, out string sError)
        {
            sError = "";
            HashSet<string> SeenIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < Rows.Count; i++)
            {
                ProjectOutlineRow Row = Rows[i];
                string sWhere = "Row " + (i + 1) + " '" + Row.Name + "'";
                if (Row.Kind != KIND_TASK && Row.Kind != KIND_SUBPROJECT) { sError = sWhere + ": unknown row kind."; return false; }
                if (i == 0 ? Row.Level != 0 : (Row.Level < 0 || Row.Level > Rows[i - 1].Level + 1)) { sError = sWhere + ": invalid indentation."; return false; }
                if (i > 0 && Rows[i - 1].Kind == KIND_TASK && Row.Level > Rows[i - 1].Level) { sError = sWhere + ": a task cannot contain other rows."; return false; }
                string sName = Row.Name.Trim();
                if (sName.Length == 0) { sError = sWhere + ": a name is required."; return false; }
                if (string.IsNullOrEmpty(Row.Id) || !string.Equals(Row.Name, Row.OriginalName, StringComparison.Ordinal))
                {
                    if (Row.Name.IndexOfAny(new char[] { '{', '}', '\t', '\r', '\n' }) >= 0) { sError = sWhere + ": names cannot contain braces, tabs or line breaks."; return false; }
                    if (BaseDataSet.IsReservedBarcodeKeyword(Row.Name)) { sError = sWhere + ": '" + sName + "' is reserved for barcode scanning commands."; return false; }
                }
                if (!string.IsNullOrEmpty(Row.Id))
                {
                    // Each record may appear only once, and only records the client loaded may
                    // appear at all.
                    if (!SeenIds.Add(Row.Id)) { sError = sWhere + ": the same record appears more than once."; return false; }
                    if (!ClientBaseline.Contains(Row.Id)) { sError = sWhere + ": the record is not part of the loaded outline."; return false; }
                }
            }
            return true;
        }

        // null when the record does not exist or belongs to another project (kind/id mismatch)
        private ExistingInfo LoadExisting(ProjectOutlineRow Row, string sProjectId)
        {
            ExistingInfo E = new ExistingInfo();
            if (Row.Kind == KIND_TASK)
            {
                ProjectTaskSet TaskSet = new ProjectTaskSet(GlobalVars);
                TaskSet.QueryById(Row.Id);
                if (!TaskSet.HasRecord() || !SameId(TaskSet.GetValue("ProjectID"), sProjectId)) return null;
                E.Name = TaskSet.GetValue("Name");
                E.ParentId = TaskSet.GetValue("SubsystemID");
                E.Order = Globals.StringToLong(TaskSet.GetValue("Order"));
                E.Start = TaskSet.GetStartDate();
                E.Duration = TaskSet.GetDuration();
                List<string> Ids;
                TaskSet.GetAllAssignedUserIds(out Ids);
                // Trimmed with blanks dropped, the same way Load builds ResourceIds, so an
                // unchanged assignment compares as equal.
                E.ResourceIds = Ids.Select(s => (s ?? "").Trim()).Where(s => s.Length > 0).ToList();
            }
            else
            {
                SubprojectSet SubSet = new SubprojectSet(GlobalVars);
                SubSet.QueryById(Row.Id);
                if (!SubSet.HasRecord() || !SameId(SubSet.GetValue("ProjectUID"), sProjectId)) return null;
                E.Name = SubSet.GetValue("Name");
                E.ParentId = SubSet.GetValue("ParentUID");
                E.Order = Globals.StringToLong(SubSet.GetValue("Order"));
                E.Level = Globals.StringToLong(SubSet.GetValue("Level"));
            }
            return E;
        }
        
        /// <summary>
        /// Writes in a fixed order: subprojects top to bottom, then tasks, then task links and task
        /// deletions, then subproject deletions, then the refreshes. A failing row is recorded as
        /// an Error change and does not stop the rest. Created records get their id written into
        /// Row.Id, which later children read through ParentIdOf.
        /// </summary>
        private void Commit(string sProjectId, string sClientId, List<RowPlan> Plans,
            List<string> DeleteTaskIds, List<string> DeleteSubIds, List<ProjectOutlineChange> Changes)
        {
            ProjectCreator Creator = new ProjectCreator(GlobalVars);

            string sDefaultCategoryId = new CategorySet(GlobalVars).QueryDefaultCategoryId();
            Dictionary<string, string> GroupGuidByFullName = new Dictionary<string, string>();
            // Decide which refreshes run at the end.
            bool bSubChanged = false;
            bool bTimesChanged = false;
            // Reads the parent's Id when called, so a child written after its parent sees the id
            // assigned just before.
            Func<RowPlan, string> ParentIdOf = P => P.ParentIdx >= 0 ? Plans[P.ParentIdx].Row.Id : "";

            // Subprojects first (top to bottom), so a batch that both creates and moves subprojects
            // never targets a subproject that the same batch has not created yet
            foreach (RowPlan P in Plans)
            {
                ProjectOutlineRow Row = P.Row;
                // Skipped rows come from a failed parent earlier in this same loop. Rows without
                // changes are not written.
                if (Row.Kind != KIND_SUBPROJECT || P.Skipped || !P.NeedsWrite) continue;
                try
                {
                    string sParentId = ParentIdOf(P);
                    SubprojectSet SubSet = new SubprojectSet(GlobalVars);
                    if (P.IsNew)
                    {
                        // New subprojects take Level and Order from the plan. Row.Id is set after
                        // Update so their descendants can link to it.
                        SubSet.CreateRecord();
                        SubSet.SetValue("Name", Row.Name);
                        SubSet.SetValue("ProjectUID", sProjectId);
                        SubSet.SetValue("ParentUID", sParentId);
                        SubSet.SetValue("Level", Row.Level);
                        SubSet.SetValue("Order", P.Order);
                        SubSet.RebuildExtendedName();
                        SubSet.Update();
                        Row.Id = SubSet.GetGUID();
                    }
                    else
                    {
                        SubSet.QueryById(Row.Id);
                        if (!SubSet.HasRecord()) throw new Exception("The subproject no longer exists.");
                        // SetName is used only for renames. Parent, Level and Order are always
                        // rewritten for an existing subproject that needs a write.
                        if (P.Renamed) SubSet.SetName(Row.Name);
                        SubSet.SetValue("ParentUID", sParentId);
                        SubSet.SetValue("Level", Row.Level);
                        SubSet.SetValue("Order", P.Order);
                        SubSet.RebuildExtendedName();
                        SubSet.Update();
                        if (P.Moved && !P.Renamed) SubSet.RebuildChildExtendedNames();
                    }
                    bSubChanged = true;
                }
                catch (Exception SubProblem)
                {
                    Changes.Add(new ProjectOutlineChange { Action = "Error", Kind = KIND_SUBPROJECT, RowKey = Row.RowKey, Id = Row.Id, Name = Row.Name, Detail = SubProblem.Message });
                    // A row that failed takes its children down with it: the children would
                    // otherwise land in their grandparent
                    for (int c = P.Index + 1; c < Plans.Count && Plans[c].Row.Level > Row.Level; c++)
                    {
                        // Descendants follow the failed row contiguously at deeper levels, so the
                        // scan stops at the first row that is not deeper.
                        Plans[c].Skipped = true;
                        Changes.Add(new ProjectOutlineChange { Action = "Error", Kind = Plans[c].Row.Kind, RowKey = Plans[c].Row.RowKey, Id = Plans[c].Row.Id, Name = Plans[c].Row.Name, Detail = "Skipped: parent subproject '" + Row.Name + "' could not be saved" });
                    }
                    P.Skipped = true;
                }
            }

            // Then tasks
            foreach (RowPlan P in Plans)
            {
                ProjectOutlineRow Row = P.Row;
                // Tasks are written after all subprojects, so every parent subproject that did not
                // fail already has an id.
                if (Row.Kind != KIND_TASK || P.Skipped || !P.NeedsWrite) continue;
                try
                {
                    string sParentId = ParentIdOf(P);
                    if (P.IsNew)
                    {
                        NestedNameItem CreateItem = new NestedNameItem { Name = Row.Name, Order = P.Order, DurationHours = Row.DurationHours };
                        // A StartDate that is not in yyyy-MM-dd form throws here and is recorded
                        // as an Error for this row.
                        if (!string.IsNullOrEmpty(Row.StartDate)) CreateItem.StartDate = DateTime.ParseExact(Row.StartDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                        string ResourceIdsForCreate = Row.ResourceIds ?? "";
                        if (!string.IsNullOrEmpty(Row.PendingUserTags))
                        {
                            // {user:...}{usertype:N} attributes carried over from an ad-hoc edit
                            // are applied when the task is created too
                            List<NestedNameItem> Parsed = Creator.BuildNestedLevelNameList(Row.Name + Row.PendingUserTags);
                            // Name and tags are parsed as one line; only the first item's
                            // assignment fields are used.
                            if (Parsed.Count > 0)
                            {
                                CreateItem.AssignedUsernames = Parsed[0].AssignedUsernames;
                                CreateItem.ForceCreateUser = Parsed[0].ForceCreateUser;
                                CreateItem.UserResourceType = Parsed[0].UserResourceType;
                                CreateItem.ParentGroupName = Parsed[0].ParentGroupName;
                                CreateItem.ForceCreateGroup = Parsed[0].ForceCreateGroup;
                            }
                            ResourceIdsForCreate = null;   // resolved from the item (names, group paths, force flags)
                        }
                        // The new task's id is stored on the row. Its parent, order, duration and
                        // start come from the plan.
                        Row.Id = Creator.CreateProjectTaskRecord(CreateItem, sProjectId, sClientId, sParentId, sDefaultCategoryId, GroupGuidByFullName, ResourceIdsForCreate);
                        bTimesChanged = true;
                        continue;
                    }

                    ProjectTaskSet TaskSet = new ProjectTaskSet(GlobalVars);
                    TaskSet.QueryById(Row.Id);
                    if (!TaskSet.HasRecord()) throw new Exception("The task no longer exists.");
                    // Name, parent and Order go into one Update. Order is written whenever any of
                    // the three changed.
                    if (P.Renamed || P.Moved || P.OrderLevelChanged)
                    {
                        if (P.Renamed) TaskSet.SetName(Row.Name);
                        // A move sets bTimesChanged so the project's start and finish are
                        // recomputed at the end.
                        if (P.Moved) { TaskSet.SetSubprojectIdUpdate(sParentId); bTimesChanged = true; }
                        TaskSet.SetValue("Order", P.Order);
                        TaskSet.Update();   // persists Name/SubsystemID/Order in one update
                    }
                    if (P.FieldsChanged)
                    {
                        ExistingInfo E = P.Existing;
                        // Uses the same 0.001-hour threshold as the preview, so preview and commit
                        // agree.
                        if (Row.DurationHours != null && Math.Abs(Row.DurationHours.Value - E.Duration) > 0.001)
                            TaskSet.SetDurationUpdate(Row.DurationHours.Value);
                        string sExistingStart = (E.Start.Year > 1970) ? E.Start.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "";
                        if (!Row.StartReadOnly && !string.Equals(sExistingStart, Row.StartDate ?? "", StringComparison.Ordinal))
                        {
                            // An empty start clears the stored one.
                            if (string.IsNullOrEmpty(Row.StartDate))
                                TaskSet.SetStartDateUpdate("");
                            else
                            {
                                // Date-only decision keeps the task's existing clock time (midnight
                                // when the task had no start yet)
                                TimeSpan Clock = (TaskSet.GetStartDate().Year > 1970) ? TaskSet.GetStartDate().TimeOfDay : new TimeSpan();
                                DateTime EffectiveStart = DateTime.ParseExact(Row.StartDate, "yyyy-MM-dd", CultureInfo.InvariantCulture).Date + Clock;
                                TaskSet.SetStartDateUpdate(EffectiveStart);
                            }
                        }
                        // Without pending tags, the row's ResourceIds is the target assignment.
                        string sIds = Row.ResourceIds ?? "";
                        bool bReloadUsers = false;
                        // Pending user tags are resolved (and missing users or groups created)
                        // here, at save time
                        if (!string.IsNullOrEmpty(Row.PendingUserTags))
                        {
                            List<NestedNameItem> Parsed = Creator.BuildNestedLevelNameList(Row.Name + Row.PendingUserTags);
                            NestedNameItem AssignmentItem = new NestedNameItem { Name = Row.Name };
                            if (Parsed.Count > 0)
                            {
                                AssignmentItem.AssignedUsernames = Parsed[0].AssignedUsernames;
                                AssignmentItem.ForceCreateUser = Parsed[0].ForceCreateUser;
                                AssignmentItem.UserResourceType = Parsed[0].UserResourceType;
                                AssignmentItem.ParentGroupName = Parsed[0].ParentGroupName;
                                AssignmentItem.ForceCreateGroup = Parsed[0].ForceCreateGroup;
                            }
                            // Users are reloaded only when the resolution may have created a user
                            // or group.
                            bReloadUsers = AssignmentItem.ForceCreateUser || AssignmentItem.ForceCreateGroup;
                            sIds = Creator.ResolveOrCreateAssignedUserIds(AssignmentItem, GroupGuidByFullName);
                            if (string.IsNullOrEmpty(sIds)) sIds = null;   // nothing resolved: leave the assignment untouched rather than clearing it
                        }
                        // Null leaves the assignment as it is, and an unchanged set also skips the
                        // write.
                        if (sIds != null && !SetEquals(SplitIds(sIds), E.ResourceIds))
                        {
                            if (bReloadUsers) new UserSet(GlobalVars).GetGlobalUserSet(true); // pick up a just-created user or group
                            TaskSet.SetAssignmentByIds(sIds);
                            TaskSet.Update();
                            TaskSet.CalcStartDate();   // recomputed against the new assignment
                            TaskSet.CalcFinishDate();
                            TaskSet.UpdateCostValues();
                            TaskSet.Update();
                            // Linked tasks are updated only after this task's own dates and costs
                            // are saved.
                            TaskSet.UpdateSuccessorsOrPredecessors();
                            bTimesChanged = true;
                        }
                    }
                }
                catch (Exception TaskProblem)
                {
                    // A task failure affects only its own row; tasks have no children to skip.
                    Changes.Add(new ProjectOutlineChange { Action = "Error", Kind = KIND_TASK, RowKey = Row.RowKey, Id = Row.Id, Name = Row.Name, Detail = TaskProblem.Message });
                }
            }
            
            // Task deletion: unlink predecessor/successor links and remaining references first,
            // then delete. Done for every target before any project aggregates are updated.
            try { Creator.RelinkProjectTasks(DeleteTaskIds); }
            catch (Exception RelinkProblem) { Changes.Add(new ProjectOutlineChange { Action = "Error", Kind = KIND_TASK, Name = "Links", Detail = RelinkProblem.Message }); }
            // Each task is deleted on its own, and a record that is already gone is skipped
            // without an error.
            foreach (string sId in DeleteTaskIds)
            {
                try
                {
                    ProjectTaskSet OneTask = new ProjectTaskSet(GlobalVars);
                    OneTask.QueryById(sId);
                    if (OneTask.HasRecord()) OneTask.DeleteRecordAndDependents();
                }
                catch (Exception DelProblem) { Changes.Add(new ProjectOutlineChange { Action = "Error", Kind = KIND_TASK, Id = sId, Name = sId, Detail = DelProblem.Message }); }
            }

            // Subprojects are deleted after all tasks.
            foreach (string sId in DeleteSubIds)
            {
                try
                {
                    SubprojectSet OneSub = new SubprojectSet(GlobalVars);
                    OneSub.QueryById(sId);
                    if (OneSub.HasRecord()) { OneSub.DeleteRecordAndDependents(); bSubChanged = true; }
                }
                catch (Exception DelProblem) { Changes.Add(new ProjectOutlineChange { Action = "Error", Kind = KIND_SUBPROJECT, Id = sId, Name = sId, Detail = DelProblem.Message }); }
            }

            try
            {
                // Refreshes run once, after all writes. The global subproject set is refreshed
                // when any subproject was written or deleted, the project's start and finish when
                // a task was created, moved or reassigned, and the critical path is always
                // invalidated.
                if (bSubChanged)
                {
                    new BaseDataSet(GlobalVars).GetGlobalSubprojectSet(true);
                }
                if (bTimesChanged) new ProjectSet(GlobalVars).QueryUpdateProjectStartFinish(sProjectId);
                GlobalVars.InvalidateCriticalPath(sProjectId);
            }
            catch (Exception TreeProblem) { Changes.Add(new ProjectOutlineChange { Action = "Error", Name = "Finish", Detail = TreeProblem.Message }); }
        }
    }
}
