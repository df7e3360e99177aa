/*
 * Reshapes the first table of this data set into a grid-ready hierarchy: client group rows, then
 * project group rows, then nested subproject group rows, with data rows under each group. It also
 * prepares display metadata, meaning the bookkeeping columns, record set links per row, grid
 * column descriptors and overridden column types. The hierarchy path first buckets source rows by
 * project id and subproject id, then buckets projects by client id. It then emits the groups in
 * sorted order, and drops subproject group rows that end up with no data rows beneath them. The
 * row setup path first fills GlobalVars.RecordSetDictionary in chunks of 200 ids, then resolves a
 * record set for each row, forcing a reload only when that preload reported failure. Both the
 * rebuild and the column retyping replace the whole Tables collection with one new table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;

namespace cysafen
{
    public partial class BaseDataSet : DataSet
    {
        /// <summary>
        /// Replaces every table in the set with one table of the same schema, ordered as client at
        /// level 0, project at level 1, and subprojects and data rows at level 2 and deeper. It
        /// returns without changes when there is no table or when either id column is absent.
        /// </summary>
        public virtual void RebuildRecordHierarchyByClientProjectSubproject(string sDbProjectIdColumn, string sDbSubprojectIdColumn)
        {
            if (Tables == null || Tables.Count == 0)
            {
                return;
            }
            // Only the first table is read. Any other tables are discarded by the Clear at the
            // end.
            DataTable SrcDataTable = Tables[0];
            // Clone copies the schema without rows. Every COL_ column that the group and data rows
            // write to must therefore already exist in the source table, or the assignment throws.
            DataTable NewDataTable = SrcDataTable.Clone();
            if (!SrcDataTable.Columns.Contains(sDbProjectIdColumn) || !SrcDataTable.Columns.Contains(sDbSubprojectIdColumn))
            {
                return;
            }
            // These empty prototypes supply the image name and database table name for group rows
            // whose client, project or subproject record cannot be found.
            ClientSet ClientTypePrototype = new ClientSet(GlobalVars);
            ProjectSet ProjectTypePrototype = new ProjectSet(GlobalVars);
            SubprojectSet SubprojectTypePrototype = new SubprojectSet(GlobalVars);
            // Ids are grouped case-insensitively, so "P1" and "p1" share one bucket.
            Dictionary<string, Dictionary<string, List<DataRow>>> ByProject = new Dictionary<string, Dictionary<string, List<DataRow>>>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow SrcDataRow in SrcDataTable.Rows)
            {
                // Any value that is not a string, DBNull included, becomes "". Such rows land in
                // the "" project bucket, which is shown as "No Project", and in the "" subproject
                // bucket, which places them directly under the project.
                string sProjectId = SrcDataRow[sDbProjectIdColumn] as string ?? "";
                string sSubprojectId = SrcDataRow[sDbSubprojectIdColumn] as string ?? "";
                if (!ByProject.TryGetValue(sProjectId, out Dictionary<string, List<DataRow>> BySubproject))
                {
                    ByProject[sProjectId] = BySubproject = new Dictionary<string, List<DataRow>>(StringComparer.OrdinalIgnoreCase);
                }
                if (!BySubproject.TryGetValue(sSubprojectId, out List<DataRow> Rows))
                {
                    BySubproject[sSubprojectId] = Rows = new List<DataRow>();
                }
                Rows.Add(SrcDataRow);
            }
            Dictionary<string, List<string>> ByClient = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (string sProjectId in ByProject.Keys)
            {
                // A project whose record is not found, or that has no client id, is filed under
                // the "" client, which is shown as "No Client".
                ProjectSet Project = GetProjectSet(sProjectId, false);
                string sClientId = Project == null ? "" : (Project.GetClientId() ?? "");
                if (!ByClient.TryGetValue(sClientId, out List<string> ProjectIds))
                {
                    ByClient[sClientId] = ProjectIds = new List<string>();
                }
                ProjectIds.Add(sProjectId);
            }
            // GetGroupSortName prefixes "0" for found records and "1" for missing ones, so named
            // clients come first, alphabetically. Example: a client named "Acme" sorts as "0Acme",
            // ahead of the missing id "x" as "1[Unknown client] x" and the empty id as "1No
            // Client". Equal names fall back to ordering by id.
            foreach (string sClientId in ByClient.Keys.OrderBy(id => GetGroupSortName(GetClientSet(id, false), id, "No Client", "[Unknown client] "), StringComparer.OrdinalIgnoreCase).ThenBy(id => id, StringComparer.OrdinalIgnoreCase))
            {
                // Client and project group rows are never removed afterwards, even when none of
                // their source rows yields a data row. Only subproject group rows are pruned.
                AddClientProjectSubprojectGroupRow(NewDataTable, GetClientSet(sClientId, false), ClientTypePrototype, sClientId, "No Client", "[Unknown client] ", 0);
                foreach (string sProjectId in ByClient[sClientId].OrderBy(id => GetGroupSortName(GetProjectSet(id, false), id, "No Project", "[Unknown project] "), StringComparer.OrdinalIgnoreCase).ThenBy(id => id, StringComparer.OrdinalIgnoreCase))
                {
                    ProjectSet Project = GetProjectSet(sProjectId, false);
                    AddClientProjectSubprojectGroupRow(NewDataTable, Project, ProjectTypePrototype, sProjectId, "No Project", "[Unknown project] ", 1);
                    Dictionary<string, List<DataRow>> BySubproject = ByProject[sProjectId];
                    // Rows without a subproject id are placed directly under the project at level
                    // 2, before any subproject groups.
                    if (BySubproject.TryGetValue("", out List<DataRow> DirectRows))
                    {
                        AddClientProjectSubprojectDataRows(NewDataTable, DirectRows, 2);
                    }
                    AddSubprojectSubtree(NewDataTable, BySubproject, SubprojectTypePrototype, sProjectId, 2);
                    // Sleep(0) gives up the rest of the time slice to other ready threads, which
                    // keeps long rebuilds from monopolising the CPU. It adds no delay otherwise.
                    System.Threading.Thread.Sleep(0);
                }
            }
            // Clear removes all tables, not only the first, so the rebuilt table becomes the only
            // one.
            Tables.Clear();
            Tables.Add(NewDataTable);
        }

        /// <summary>
        /// Emits the subproject groups of one project. It collects every subproject that has rows,
        /// plus their ancestors within the project. It then links each one to its parent and writes
        /// the tree depth-first from the roots. Finally it emits any subproject the tree walk never
        /// reached as a flat group at nLevel.
        /// </summary>
        private void AddSubprojectSubtree(DataTable NewDataTable, Dictionary<string, List<DataRow>> BySubproject, SubprojectSet SubprojectTypePrototype, string sProjectId, int nLevel)
        {
            // The "" key holds rows placed directly under the project and was already emitted by
            // the caller, so it is excluded here.
            List<string> SubprojectIds = BySubproject.Keys.Where(id => !string.IsNullOrEmpty(id)).ToList();
            if (SubprojectIds.Count == 0)
            {
                return;
            }
            HashSet<string> AllSubprojectIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string SubprojectId in SubprojectIds)
            {
                string sId = SubprojectId;
                // Walks up the parent chain so that intermediate subprojects without rows of their
                // own still appear as groups. Add returning false ends the walk at an id already
                // seen, which stops shared ancestors from being revisited and stops parent cycles
                // from looping forever.
                while (!string.IsNullOrEmpty(sId) && AllSubprojectIds.Add(sId))
                {
                    SubprojectSet Subproject = GetSubprojectSet(sId, false);
                    if (Subproject == null)
                    {
                        break;
                    }
                    string sParentId = Subproject.GetParentId() ?? "";
                    if (string.IsNullOrEmpty(sParentId))
                    {
                        break;
                    }
                    SubprojectSet ParentSubproject = GetSubprojectSet(sParentId, false);
                    // A parent belonging to another project ends the walk, so the child becomes a
                    // root. A parent whose record is not found is still added on the next pass and
                    // shows as an "[Unknown] " group.
                    if (ParentSubproject != null && ParentSubproject.GetProjectId() != sProjectId)
                    {
                        break;
                    }
                    sId = sParentId;
                }
            }
            // The "" key lists the roots. Every other key is a parent subproject id mapped to its
            // direct children.
            Dictionary<string, List<string>> ChildrenByParent = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (string sSubprojectId in AllSubprojectIds)
            {
                SubprojectSet Subproject = GetSubprojectSet(sSubprojectId, false);
                string sParentId = Subproject == null ? "" : (Subproject.GetParentId() ?? "");
                // A parent outside the collected set is treated as no parent, so its child is
                // attached at the root.
                if (!string.IsNullOrEmpty(sParentId) && !AllSubprojectIds.Contains(sParentId))
                {
                    sParentId = "";
                }
                if (!ChildrenByParent.TryGetValue(sParentId, out List<string> Children))
                {
                    ChildrenByParent[sParentId] = Children = new List<string>();
                }
                Children.Add(sSubprojectId);
            }
            // EmittedIds records every subproject reached from the roots. The loop below uses it
            // to find ids that are only reachable through a cycle, such as A whose parent is B and
            // B whose parent is A, or ids cut off by the depth limit.
            HashSet<string> EmittedIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            AddSubprojectSubtreeLevel(NewDataTable, BySubproject, ChildrenByParent, SubprojectTypePrototype, "", nLevel, EmittedIds);
            // Leftover subprojects are emitted flat at nLevel, each with only its own rows, in the
            // same order as the tree.
            foreach (string sSubprojectId in AllSubprojectIds.Where(id => !EmittedIds.Contains(id)).OrderBy(id => GetGroupSortName(GetSubprojectSet(id, false), id, "[Unknown]", "[Unknown] "), StringComparer.OrdinalIgnoreCase).ThenBy(id => id, StringComparer.OrdinalIgnoreCase))
            {
                SubprojectSet Subproject = GetSubprojectSet(sSubprojectId, false);
                DataRow GroupRow = AddClientProjectSubprojectGroupRow(NewDataTable, Subproject, SubprojectTypePrototype, sSubprojectId, "[Unknown]", "[Unknown] ", nLevel);
                int nRows = 0;
                if (BySubproject.TryGetValue(sSubprojectId, out List<DataRow> Rows))
                {
                    nRows = AddClientProjectSubprojectDataRows(NewDataTable, Rows, nLevel + 1);
                }
                // With no data rows, nothing was appended after the group row, so removing it
                // leaves the table as it was before.
                if (nRows == 0)
                {
                    NewDataTable.Rows.Remove(GroupRow);
                }
            }
        }

        /// <summary>
        /// Recursive depth-first writer. For each child of sParentSubprojectId, in sorted order, it
        /// writes a group row, that subproject's own data rows at nLevel + 1, and then its children
        /// at nLevel + 1. It returns the number of data rows written beneath all of them. A group
        /// row whose subtree yields no data rows is removed. Because the parent then receives 0
        /// from that child, a chain of empty groups disappears entirely.
        /// </summary>
        int AddSubprojectSubtreeLevel(DataTable NewDataTable, Dictionary<string, List<DataRow>> BySubproject, Dictionary<string, List<string>> ChildrenByParent, SubprojectSet SubprojectTypePrototype, string sParentSubprojectId, int nLevel, HashSet<string> EmittedIds)
        {
            int nRows = 0;
            if (!ChildrenByParent.TryGetValue(sParentSubprojectId, out List<string> SubprojectIds))
            {
                return 0;
            }
            // Beyond MAX_MINIAPAGING_IDS levels nothing is emitted and nothing is marked, so those
            // subprojects reappear in the flat leftover pass of AddSubprojectSubtree.
            if (nLevel > MAX_MINIAPAGING_IDS)
            {
                return 0;
            }
            foreach (string sSubprojectId in SubprojectIds.OrderBy(id => GetGroupSortName(GetSubprojectSet(id, false), id, "[Unknown]", "[Unknown] "), StringComparer.OrdinalIgnoreCase).ThenBy(id => id, StringComparer.OrdinalIgnoreCase))
            {
                // Marked before its subtree is written, so the leftover pass skips this subproject
                // even if its group row is removed below.
                EmittedIds.Add(sSubprojectId);
                SubprojectSet Subproject = GetSubprojectSet(sSubprojectId, false);
                DataRow GroupRow = AddClientProjectSubprojectGroupRow(NewDataTable, Subproject, SubprojectTypePrototype, sSubprojectId, "[Unknown]", "[Unknown] ", nLevel);
                int nChildRows = 0;
                if (BySubproject.TryGetValue(sSubprojectId, out List<DataRow> Rows))
                {
                    nChildRows += AddClientProjectSubprojectDataRows(NewDataTable, Rows, nLevel + 1);
                }
                nChildRows += AddSubprojectSubtreeLevel(NewDataTable, BySubproject, ChildrenByParent, SubprojectTypePrototype, sSubprojectId, nLevel + 1, EmittedIds);
                if (nChildRows == 0)
                {
                    // Nested groups with no rows have already removed themselves, so this group
                    // row is the last row in the table at this point.
                    NewDataTable.Rows.Remove(GroupRow);
                }
                else
                {
                    nRows += nChildRows;
                }
                System.Threading.Thread.Sleep(0);
            }
            return nRows;
        }

        /// <summary>
        /// Appends one summary group row and returns it. The name comes from the record when one is
        /// found. Otherwise it is sUnknownPrefix plus the id, or sNoValueName when the id is empty.
        /// Example: a missing project "p7" becomes "[Unknown project] p7", and an empty id becomes
        /// "No Project". The image name and table name fall back to the type prototype.
        /// </summary>
        DataRow AddClientProjectSubprojectGroupRow(DataTable NewDataTable, BaseDataSet GroupRecordSet, BaseDataSet TypePrototype, string sGuid, string sNoValueName, string sUnknownPrefix, int nLevel)
        {
            BaseDataSet PrototypeRecordSet = GroupRecordSet ?? TypePrototype;
            string sName = sNoValueName;
            string sImageName = PrototypeRecordSet == null ? "" : PrototypeRecordSet.GetImageName();
            string sDbTableName = PrototypeRecordSet == null ? "" : PrototypeRecordSet.sDbTable;
            string sColor = "";
            if (GroupRecordSet != null)
            {
                sName = GroupRecordSet.GetName();
                sColor = GroupRecordSet.GetObjectColorAsString();
            }
            else if (!string.IsNullOrEmpty(sGuid))
            {
                sName = sUnknownPrefix + sGuid;
            }
            DataRow NewDataRow = NewDataTable.NewRow();
            NewDataRow[COL_GUID] = sGuid ?? "";
            NewDataRow[COL_NAME] = sName;
            NewDataRow[COL_IMAGENAME] = sImageName;
            NewDataRow[COL_LEVEL] = nLevel;
            NewDataRow[COL_DBTABLE] = sDbTableName;
            NewDataRow[COL_SUMMARY] = true;
            NewDataRow[COL_GROUP] = true;
            // Only rows backed by a real record with a non-empty id get a drop kind. Groups such
            // as "No Client" and unknown groups are left without one.
            if (GroupRecordSet != null && !string.IsNullOrEmpty(sGuid))
            {
                if (GroupRecordSet is ClientSet)
                {
                    NewDataRow[COL_DROPTARGET] = DROPKIND_CLIENT;
                }
                else if (GroupRecordSet is ProjectSet)
                {
                    NewDataRow[COL_DROPTARGET] = DROPKIND_PROJECT;
                }
                else if (GroupRecordSet is SubprojectSet)
                {
                    NewDataRow[COL_DROPTARGET] = DROPKIND_SUBPROJECT;
                }
            }
            // Levels 0 and 1 are the client and project levels in the hierarchy rebuild, and they
            // get the taller row height multiplier.
            if (nLevel <= 1)
            {
                NewDataRow[COL_ROWHEIGHTMULT] = ROWHEIGHTMULT;
            }
            if (!string.IsNullOrEmpty(sColor))
            {
                NewDataRow[COL_ROWBKCOLOR] = sColor;
            }
            // The row is added before the two hooks run, so overrides see it as part of
            // NewDataTable.
            NewDataTable.Rows.Add(NewDataRow);
            if (GroupRecordSet != null)
            {
                SetGroupRowValues(GroupRecordSet, NewDataTable, NewDataRow);
                GroupRecordSet.SetNewRowStyle(NewDataRow);
            }
            return NewDataRow;
        }

        /// <summary>
        /// Copies each source row into NewDataTable at nLevel, keeping its original values and
        /// overwriting the bookkeeping columns. Rows whose GUID does not resolve through
        /// GetRecordSet are skipped and not counted. The returned count decides whether the caller
        /// keeps its group row.
        /// </summary>
        int AddClientProjectSubprojectDataRows(DataTable NewDataTable, List<DataRow> SrcRows, int nLevel)
        {
            int nRows = 0;
            foreach (DataRow SrcDataRow in SrcRows)
            {
                string sGuid = SrcDataRow["GUID"] as string;
                BaseDataSet RecordSet = GetRecordSet(sGuid, sDbTable, false);
                if (RecordSet != null)
                {
                    DataRow NewDataRow = NewDataTable.NewRow();
                    // The ItemArray copy lines up column for column because NewDataTable was
                    // cloned from the source table's schema.
                    NewDataRow.ItemArray = SrcDataRow.ItemArray.Clone() as object[];
                    NewDataRow[COL_GUID] = sGuid;
                    NewDataRow[COL_NAME] = RecordSet.GetName();
                    NewDataRow[COL_IMAGENAME] = RecordSet.GetImageName();
                    NewDataRow[COL_LEVEL] = nLevel;
                    NewDataRow[COL_DBTABLE] = sDbTable;
                    NewDataRow[COL_SUMMARY] = false;
                    NewDataRow[COL_GROUP] = false;
                    // A background colour already present in the source row is kept. Only an empty
                    // or non-string value is replaced by the record's base colour.
                    if (string.IsNullOrEmpty(NewDataRow[COL_ROWBKCOLOR] as string))
                    {
                        NewDataRow[COL_ROWBKCOLOR] = RecordSet.GetObjectColorAsStringBase();
                    }
                    NewDataTable.Rows.Add(NewDataRow);
                    nRows++;
                    RecordSet.SetNewRowStyle(NewDataRow);
                    System.Threading.Thread.Sleep(0);
                }
            }
            return nRows;
        }

        /// <summary>
        /// Builds the sort key used for every group level. Found records get "0" plus their name
        /// and missing ones get "1" plus their fallback label, so known groups always sort before
        /// unknown and empty ones.
        /// </summary>
        string GetGroupSortName(BaseDataSet GroupRecordSet, string sGuid, string sNoValueName, string sUnknownPrefix)
        {
            if (GroupRecordSet != null)
            {
                return "0" + GroupRecordSet.GetName();
            }
            return "1" + (string.IsNullOrEmpty(sGuid) ? sNoValueName : sUnknownPrefix + sGuid);
        }

        /// <summary>
        /// Hook for derived classes to fill extra columns of a group row. It is called only for
        /// groups backed by a record, after the row has been added.
        /// </summary>
        public virtual void SetGroupRowValues(BaseDataSet GroupRecordSet, DataTable DataTable, DataRow DataRow)
        {

        }

        /// <summary>
        /// Decides grid visibility. A null column is hidden, but a column with an empty name counts
        /// as visible. GUID and names starting with COL_ or VG_ are hidden. Any other column is
        /// visible only when its "GridColumn" extended property holds a GridColumn.
        /// </summary>
        public static bool IsDataColumnHidden(DataColumn DataColumn)
        {
            if (DataColumn == null)
            {
                return true;
            }
            if (string.IsNullOrEmpty(DataColumn.ColumnName))
            {
                return false;
            }
            if (DataColumn.ColumnName == "GUID")
            {
                return true;
            }
            if (DataColumn.ColumnName.StartsWith("COL_"))
            {
                return true;
            }
            if (DataColumn.ColumnName.StartsWith("VG_"))
            {
                return true;
            }
            if (GetDataColumnExtendedProperty(DataColumn, "GridColumn") is GridColumn GridColumn)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Per-row styling hook, called on group rows and data rows right after they are added to a
        /// rebuilt table.
        /// </summary>
        public virtual void SetNewRowStyle(DataRow NewRow)
        {

        }

        /// <summary>
        /// Fills the bookkeeping columns of every row in the first table as a flat list at level 0.
        /// Record sets are looked up with the reload flag set to true. The image, colour and
        /// per-record values are filled only when a record set is found.
        /// </summary>
        public virtual void SetRowRecordsetValues()
        {
            if (Tables == null || Tables.Count == 0)
            {
                return;
            }
            foreach (DataRow Row in Tables[0].Rows)
            {
                // ToString turns DBNull into "", so rows without an id look up the empty GUID.
                string sGuid = Row[COL_GUID].ToString();
                string sName = Row[COL_NAME].ToString();
                BaseDataSet RecordSet = GetRecordSet(sGuid, sDbTable, true);
                Row[COL_LEVEL] = 0;
                Row[COL_DBTABLE] = sDbTable;
                Row[COL_RECORDSET] = RecordSet;
                if (RecordSet != null)
                {
                    Row[COL_IMAGENAME] = RecordSet.GetImageName();
                    Row[COL_ROWBKCOLOR] = RecordSet.GetObjectColorAsString();
                    RecordSet.SetRowRecordsetValues(Row);
                }
                System.Threading.Thread.Sleep(0);
            }
        }

        public virtual void SetRowRecordsetValues(DataRow Row)
        {

        }

        /// <summary>
        /// Appends every row of AddFromTable to AddToTable. Values are copied only for columns
        /// present in both tables by name, and the others keep their defaults. Each copied row's
        /// level is shifted by nAddLevel, so a row at level 1 added with nAddLevel 2 lands at level
        /// 3. AddToTable must have a COL_LEVEL column.
        /// </summary>
        public virtual void AddToDataTable(DataTable AddToTable, DataTable AddFromTable, int nAddLevel)
        {
            if (AddToTable == null)
            {
                return;
            }
            if (AddFromTable == null)
            {
                return;
            }
            foreach (DataRow AddFromRow in AddFromTable.Rows)
            {
                DataRow AddToRow = AddToTable.NewRow();
                foreach (DataColumn AddToCol in AddToTable.Columns)
                {
                    // The string indexer of DataColumnCollection returns null for an unknown name,
                    // which is what makes this test work.
                    if (AddFromTable.Columns[AddToCol.ColumnName] != null)
                    {
                        AddToRow[AddToCol.ColumnName] = AddFromRow[AddToCol.ColumnName];
                    }
                }
                AddToRow[COL_LEVEL] = Globals.StringToLong(AddToRow[COL_LEVEL]) + nAddLevel;
                AddToTable.Rows.Add(AddToRow);
            }
        }

        /// <summary>
        /// Linear scan that returns the index of the first row whose COL_GUID text equals sGuid,
        /// using case-sensitive comparison, or -1 if none match.
        /// </summary>
        public int FindDataRowIndex(DataTable DataTable, string sGuid)
        {
            for (int nRow = 0; nRow < DataTable.Rows.Count; nRow++)
            {
                DataRow Row = DataTable.Rows[nRow];
                if (sGuid == Row[COL_GUID].ToString())
                {
                    return nRow;
                }
            }
            return -1;
        }
        public virtual void AddSpecialGroupColumns()
        {
            // The DataTableCollection string indexer returns null when no table is named sDbTable,
            // so a set without its main table is left unchanged.
            DataTable Table = Tables[sDbTable];
            if (Table == null)
            {
                return;
            }
            AddSpecialGroupColumns(Table);
        }
        /// <summary>
        /// Adds each bookkeeping column only if it is missing, so calling it repeatedly is
        /// harmless, and existing columns keep whatever type they have. New columns default to
        /// string. The exceptions are COL_RECORDSET, which holds BaseDataSet, COL_ROWFONTSTYLE,
        /// which holds FontStyle, and COL_ROWTEXTCOLOR, which holds Color. As a result, levels and
        /// flags written as numbers or bools are stored as text.
        /// </summary>
        public virtual void AddSpecialGroupColumns(DataTable table)
        {
            if (table.Columns[COL_GUID] == null)
            {
                table.Columns.Add(COL_GUID);
            }
            if (table.Columns[COL_NAME] == null)
            {
                table.Columns.Add(COL_NAME);
            }
            if (table.Columns[COL_RECORDSET] == null)
            {
                table.Columns.Add(COL_RECORDSET, typeof(BaseDataSet));
            }
            if (table.Columns[COL_IMAGENAME] == null)
            {
                table.Columns.Add(COL_IMAGENAME);
            }
            if (table.Columns[COL_SUMMARY] == null)
            {
                table.Columns.Add(COL_SUMMARY);
            }
            if (table.Columns[COL_HIERARCHY] == null)
            {
                table.Columns.Add(COL_HIERARCHY);
            }
            if (table.Columns[COL_GROUP] == null)
            {
                table.Columns.Add(COL_GROUP);
            }
            if (table.Columns[COL_DROPTARGET] == null)
            {
                table.Columns.Add(COL_DROPTARGET);
            }
            if (table.Columns[COL_LEVEL] == null)
            {
                table.Columns.Add(COL_LEVEL);
            }
            if (table.Columns[COL_LEVELNAME] == null)
            {
                table.Columns.Add(COL_LEVELNAME);
            }
            if (table.Columns[COL_LEVELGUID] == null)
            {
                table.Columns.Add(COL_LEVELGUID);
            }
            if (table.Columns[COL_DBTABLE] == null)
            {
                table.Columns.Add(COL_DBTABLE);
            }
            if (table.Columns[COL_ROWBKCOLOR] == null)
            {
                table.Columns.Add(COL_ROWBKCOLOR);
            }
            if (table.Columns[COL_HIDDEN] == null)
            {
                table.Columns.Add(COL_HIDDEN);
            }
            if (table.Columns[COL_FROZENROW] == null)
            {
                table.Columns.Add(COL_FROZENROW);
            }
            if (table.Columns[COL_MINIWIP] == null)
            {
                table.Columns.Add(COL_MINIWIP);
            }
            if (table.Columns[COL_CLOCKEDIN] == null)
            {
                table.Columns.Add(COL_CLOCKEDIN);
            }
            if (table.Columns[COL_NOTCLOCKEDIN] == null)
            {
                table.Columns.Add(COL_NOTCLOCKEDIN);
            }
            if (table.Columns[COL_NEXTDEADLINE] == null)
            {
                table.Columns.Add(COL_NEXTDEADLINE);
            }
            if (table.Columns[COL_LOWSTOCK] == null)
            {
                table.Columns.Add(COL_LOWSTOCK);
            }
            if (table.Columns[COL_MILESTONERUNWAY] == null)
            {
                table.Columns.Add(COL_MILESTONERUNWAY);
            }
            if (table.Columns[COL_MINIAPAGING] == null)
            {
                table.Columns.Add(COL_MINIAPAGING);
            }
            if (table.Columns[COL_FROZENROWTYPE] == null)
            {
                table.Columns.Add(COL_FROZENROWTYPE);
            }
            if (table.Columns[COL_ROWRESIZABLE] == null)
            {
                table.Columns.Add(COL_ROWRESIZABLE);
            }
            if (table.Columns[COL_ROWMINHEIGHT] == null)
            {
                table.Columns.Add(COL_ROWMINHEIGHT);
            }
            if (table.Columns[COL_ROWMAXHEIGHT] == null)
            {
                table.Columns.Add(COL_ROWMAXHEIGHT);
            }
            if (table.Columns[COL_SPLITTERROW] == null)
            {
                table.Columns.Add(COL_SPLITTERROW);
            }
            if (table.Columns[COL_ROWHEIGHTMULT] == null)
            {
                table.Columns.Add(COL_ROWHEIGHTMULT);
            }
            if (table.Columns[COL_ROWFONTSTYLE] == null)
            {
                table.Columns.Add(COL_ROWFONTSTYLE, typeof(FontStyle));
            }
            if (table.Columns[COL_ROWTEXTCOLOR] == null)
            {
                table.Columns.Add(COL_ROWTEXTCOLOR, typeof(Color));
            }
            if (table.Columns[COL_COLMBKCLRS] == null)
            {
                table.Columns.Add(COL_COLMBKCLRS);
            }
        }

        /// <summary>
        /// Collects the non-empty GUID texts of a table in row order, duplicates included. A null
        /// table or a table without a GUID column counts as success with an empty list. On an
        /// exception the list is emptied and the message is returned in sError.
        /// </summary>
        public bool GetGuidsFromDataTable(DataTable Table, out List<string> Guids, out string sError)
        {
            Guids = new List<string>();
            sError = string.Empty;
            try
            {
                if (Table == null)
                {
                    return true;
                }
                if (Table.Columns["GUID"] == null)
                {
                    return true;
                }
                foreach (DataRow Row in Table.Rows)
                {
                    string sGuid = Row["GUID"].ToString();
                    if (!string.IsNullOrEmpty(sGuid))
                    {
                        Guids.Add(sGuid);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Guids = new List<string>();
                sError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Fills the record set cache in chunks of 200 ids. Example: 450 ids become chunks covering
        /// 0–199, 200–399 and 400–449. It reports failure when any chunk fails, or when fewer
        /// records were cached than ids were given. That happens when an id is not returned by the
        /// query or a row is skipped. Records already cached before such a failure stay cached.
        /// </summary>
        public bool PreloadRecordSetCache(List<string> Ids, out string sError)
        {
            sError = string.Empty;
            if (Ids == null || Ids.Count == 0)
            {
                return true;
            }
            try
            {
                int nRecordsProcessed = 0;
                for (int nIdx = 0; nIdx < Ids.Count; nIdx += 200)
                {
                    // GetRange takes a start index and a count, and Math.Min trims the last chunk
                    // to what remains.
                    if (!PreloadRecordSetCacheChunk(Ids.GetRange(nIdx, Math.Min(200, Ids.Count - nIdx)), out int nChunkProcessed, out string sChunkError))
                    {
                        sError = sChunkError;
                        return false;
                    }
                    nRecordsProcessed += nChunkProcessed;
                }
                if (nRecordsProcessed != Ids.Count)
                {
                    sError = string.Format(
                        "PreloadRecordSetCache: processed {0} of {1} records.",
                        nRecordsProcessed, Ids.Count);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Convenience overload that takes the ids from the table's GUID column. An empty or
        /// GUID-less table therefore succeeds without touching the cache.
        /// </summary>
        public bool PreloadRecordSetCache(DataTable Table, out string sError)
        {
            if (!GetGuidsFromDataTable(Table, out List<string> Guids, out sError))
            {
                return false;
            }
            return PreloadRecordSetCache(Guids, out sError);
        }

        /// <summary>
        /// Runs one id query on a fresh instance. It then builds a separate single-row instance for
        /// each returned row and stores it in GlobalVars.RecordSetDictionary under its GUID,
        /// replacing any existing entry. Per-row problems set sError and skip the row, and such
        /// rows are not counted. A GUID mismatch aborts the chunk, but rows already stored stay
        /// stored.
        /// </summary>
        bool PreloadRecordSetCacheChunk(List<string> Ids, out int nRecordsProcessed, out string sError)
        {
            nRecordsProcessed = 0;
            sError = string.Empty;

            BaseDataSet BatchPrototype;
            try
            {
                BatchPrototype = CreateInstance();
            }
            catch (Exception e)
            {
                sError = string.Format("PreloadRecordSetCacheChunk: could not create batch instance of '{0}': {1}",
                    GetType().Name, e.Message);
                return false;
            }

            // The results are then read from this instance's table named sDbTable.
            BatchPrototype.QueryByIdsIn(Ids);

            DataTable FoundTable = BatchPrototype.Tables[sDbTable];
            // No results count as success with 0 processed. The caller's total check then turns
            // this into a failure.
            if (FoundTable == null || FoundTable.Rows.Count == 0)
            {
                return true;
            }
            // The template is cloned once from the result schema, and each single-row table is an
            // empty copy of it.
            DataTable TableTemplate = FoundTable.Clone();

            foreach (DataRow FoundRow in FoundTable.Rows)
            {
                string sGuid = FoundRow["GUID"].ToString();
                if (string.IsNullOrEmpty(sGuid))
                {
                    continue;
                }
                BaseDataSet FreshRecordSet;
                try
                {
                    FreshRecordSet = CreateInstance();
                }
                catch (Exception e)
                {
                    sError = string.Format("PreloadRecordSetCacheChunk: could not create single instance of '{0}' for GUID '{1}': {2}",
                        GetType().Name, sGuid, e.Message);
                    continue;
                }
                // Clearing first leaves the new instance holding exactly one table with one row.
                FreshRecordSet.Tables.Clear();
                DataTable SingleTable = TableTemplate.Clone();
                // ImportRow copies the row's values and row state into a table with the same
                // schema.
                SingleTable.ImportRow(FoundRow);
                if (SingleTable.Rows.Count == 0)
                {
                    sError = string.Format(
                        "PreloadRecordSetCacheChunk: ImportRow silently failed for GUID '{0}'.",
                        sGuid);
                    continue;
                }
                FreshRecordSet.Tables.Add(SingleTable);
                // Compares the GUID the new instance reports against the row's own GUID. Any
                // difference makes the whole chunk fail.
                if (sGuid != FreshRecordSet.GetGUID())
                {
                    sError = string.Format(
                        "PreloadRecordSetCacheChunk: GUID mismatch — expected '{0}', got '{1}'.",
                        sGuid, FreshRecordSet.GetGUID());
                    return false;
                }

                GlobalVars.RecordSetDictionary[sGuid] = FreshRecordSet;
                nRecordsProcessed++;
            }
            return true;
        }

        /// <summary>
        /// Links every row of the main table to its record set. The cache is preloaded first. If
        /// preloading reports failure for any reason, every row lookup forces a reload instead, and
        /// the error text is not kept.
        /// </summary>
        public virtual void SetSpecialRowObjects(RecordsetGridDisplayOptions DisplayOptions)
        {
            DataTable MasterTable = Tables[sDbTable];
            if (MasterTable == null)
            {
                return;
            }
            bool bForceReloadRecordset = !PreloadRecordSetCache(MasterTable, out string sError);
            
            for (int nRow = 0; nRow < MasterTable.Rows.Count; nRow++)
            {
                DataRow Row = MasterTable.Rows[nRow];
                SetSpecialRowObjects(Row, DisplayOptions, bForceReloadRecordset);
            }
        }


        /// <summary>
        /// Resets the row to a plain level-0 data row and then resolves its record set. When no
        /// record set is found, or it holds no record, the row keeps its old name, image and record
        /// set link. Otherwise the link, name and image are set, the record's own hook runs, and
        /// then the calculated properties are filled.
        /// </summary>
        public virtual void SetSpecialRowObjects(DataRow Row, RecordsetGridDisplayOptions DisplayOptions, bool bForceReloadRecordset = true)
        {
            if (Row == null)
            {
                return;
            }
            // Written as false and "0" into columns that AddSpecialGroupColumns creates as string
            // columns.
            Row[COL_GROUP] = false;
            Row[COL_SUMMARY] = "0";
            Row[COL_LEVEL] = "0";
            string sGuid = Row["GUID"].ToString();
            BaseDataSet RecordSet = GetRecordSet(sGuid, sDbTable, bForceReloadRecordset);
            if (RecordSet == null || !RecordSet.HasRecord())
            {
                return;
            }
            Row[COL_RECORDSET] = RecordSet;
            Row[COL_NAME] = RecordSet.GetName();
            Row[COL_IMAGENAME] = RecordSet.GetImageName();
            RecordSet.SetRowRecordsetValues(Row);
            SetCalculatedRowPropertyValues(Row, DisplayOptions);
        }

        /// <summary>
        /// Attaches DisplayGridColumns in order to the table's columns, skipping GUID and COL_
        /// columns. Example: with columns GUID, Name, COL_LEVEL, Date and descriptors g0 and g1,
        /// Name gets g0 with index 1 and Date gets g1 with index 3. Columns past the end of the
        /// list get nothing new and keep any GridColumn they had before.
        /// </summary>
        public void SetGridColumnExtendedProperties(RecordsetGridDisplayOptions DisplayOptions)
        {
            DataTable Table = Tables[sDbTable];
            if (Table == null)
            {
                return;
            }
            if (Table.Columns == null || Table.Columns.Count == 0)
            {
                return;
            }
            if (DisplayOptions.Columns == null || DisplayOptions.Columns.DisplayGridColumns == null || DisplayOptions.Columns.DisplayGridColumns.Count == 0)
            {
                return;
            }
            int nColumn = 0;
            for (int nCol = 0; nCol < Table.Columns.Count; nCol++)
            {
                DataColumn Col = Table.Columns[nCol];
                if (Col.ColumnName == COL_GUID || Col.ColumnName.IndexOf("COL_") == 0)
                {
                    continue;
                }
                if (nColumn >= 0 && nColumn < DisplayOptions.Columns.DisplayGridColumns.Count)
                {
                    if (BaseDataSet.GetDataColumnExtendedProperty(Col, "GridColumn") != null)
                    {
                        // ExtendedProperties is a Hashtable-based collection, and Add throws on an
                        // existing key, so the old entry is removed first.
                        Col.ExtendedProperties.Remove("GridColumn");
                    }
                    GridColumn GridColumn = DisplayOptions.Columns.DisplayGridColumns[nColumn];
                    // Sets the table column index on the descriptor object held by DisplayOptions
                    // itself.
                    GridColumn.m_iColumnIdx = nCol;
                    Col.ExtendedProperties.Add("GridColumn", GridColumn);
                }
                nColumn++;
            }
        }

        /// <summary>
        /// Applies the per-row replacement to every row of the main table.
        /// </summary>
        public void SetNullImageCellsToInvisibleImage()
        {
            DataTable Table = Tables[sDbTable];
            if (Table == null)
            {
                return;
            }
            for (int nRow = 0; nRow < Table.Rows.Count; nRow++)
            {
                DataRow Row = Table.Rows[nRow];
                SetNullImageCellsToInvisibleImage(Row);
            }
        }
        /// <summary>
        /// Puts the invisible image into every cell of a Bitmap-typed column that holds no Bitmap,
        /// DBNull included, so each such cell holds an image afterwards.
        /// </summary>
        public void SetNullImageCellsToInvisibleImage(DataRow Row)
        {
            if (Row == null || Row.Table == null || Row.Table.Columns == null)
            {
                return;
            }
            foreach (DataColumn Column in Row.Table.Columns)
            {
                if (Column.DataType == typeof(Bitmap))
                {
                    object CellObj = Row[Row.Table.Columns.IndexOf(Column)];
                    if (CellObj == null || !(CellObj is Bitmap))
                    {
                        Row[Row.Table.Columns.IndexOf(Column)] = Images.GetImageStatic(Images.INVISIBLE);
                    }
                }
            }
        }

        /// <summary>
        /// Changes column types as requested by each column's GridColumn. DataColumn.DataType
        /// cannot change once a table has rows, so an empty clone is retyped and the rows are
        /// copied into it. Columns whose names contain "_Property" are left at their defaults. A
        /// value that cannot convert to its new type is left at the column default. The rebuilt
        /// table replaces every table in the set.
        /// </summary>
        public void SetDataTableColumnTypes(RecordsetGridDisplayOptions DisplayOptions)
        {
            DataTable Table = Tables[sDbTable];
            if (Table == null)
            {
                return;
            }
            if (Table.Columns == null || Table.Columns.Count == 0)
            {
                return;
            }
            if (DisplayOptions.Columns == null || DisplayOptions.Columns.DisplayGridColumns == null || DisplayOptions.Columns.DisplayGridColumns.Count == 0)
            {
                return;
            }
            // Columns whose GridColumn type is NotSet, and columns without a GridColumn, keep
            // their existing type.
            List<(int nIdx, Type ColumnType)> OverridenColumnTypes = new List<(int nIdx, Type ColumnType)>();
            for (int nCol = 0; nCol < Table.Columns.Count; nCol++)
            {
                GridColumn GridColumn = GetDataTableGridColumn(Table.Columns[nCol]);
                if (GridColumn != null && GridColumn.ColmType != GridColumn.ColumnType.NotSet)
                {
                    OverridenColumnTypes.Add((nCol, GridColumn.GetDataColumnSystemType()));
                }
            }
            if (OverridenColumnTypes.Count == 0)
            {
                return;
            }
            // The clone has no rows and keeps the table name, so its column types can be changed
            // and Tables[sDbTable] still finds it after the swap.
            DataTable RebuiltTable = Table.Clone();
            foreach ((int nIdx, Type ColumnType) in OverridenColumnTypes)
            {
                RebuiltTable.Columns[nIdx].DataType = ColumnType;
            }
            int ColumnCount = Table.Columns.Count;
            bool[] IsProperty = new bool[ColumnCount];
            for (int nCol = 0; nCol < ColumnCount; nCol++)
            {
                IsProperty[nCol] = Table.Columns[nCol].ColumnName.IndexOf("_Property") >= 0;
            }
            bool[] IsOverridden = new bool[ColumnCount];
            foreach ((int nIdx, Type ColumnType) in OverridenColumnTypes)
            {
                IsOverridden[nIdx] = true;
            }
            // BeginLoadData suspends notifications, index maintenance and constraints while rows
            // are loaded. EndLoadData restores them.
            RebuiltTable.BeginLoadData();
            for (int nRow = 0; nRow < Table.Rows.Count; nRow++)
            {
                DataRow SrcRow = Table.Rows[nRow];
                DataRow NewRow = RebuiltTable.NewRow();
                for (int nCol = 0; nCol < ColumnCount; nCol++)
                {
                    if (IsProperty[nCol])
                    {
                        continue;
                    }
                    if (IsOverridden[nCol])
                    {
                        try
                        {
                            // A value that fails conversion is dropped silently, so that cell
                            // stays at its default rather than aborting the rebuild.
                            NewRow[nCol] = SrcRow[nCol];
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        NewRow[nCol] = SrcRow[nCol];
                    }
                }
                // Every copied row enters the new table in the Added state, whatever state it had
                // before.
                RebuiltTable.Rows.Add(NewRow);
            }
            RebuiltTable.EndLoadData();
            Tables.Clear();
            Tables.Add(RebuiltTable);
        }
    }
}
