/*
 * Loads and saves rows of the Subsystems table (subprojects) through OleDb commands and keeps them
 * arranged as a tree inside each project, using ParentUID for the parent link, Level for depth,
 * Order for display sequence and ExtendedName for a colon-joined path of names. Most query methods
 * build a WHERE clause, replace SelectCommand and refill, so whichever query ran last decides
 * which rows, and which current record, the instance holds. Edits that change a name or a parent
 * set bRebuildChildExtendedNames, and the next Update saves the row first and then rebuilds the
 * paths of every descendant. Changes to parent or order end in ReorderSubprojects, which renumbers
 * a whole project depth-first so Order and Level match the tree. Gantt bars take their dates from
 * the project tasks of the subproject, and grid, menu, paste and duplication code route edits back
 * into these tree operations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Runtime.Serialization.Json;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;

namespace cysafen
{
    /// <summary>
    /// Implements IViewGridGroup so a grouped grid can ask for a GUID's level, name, active flag
    /// and parent, all answered from the rows this instance has loaded.
    /// </summary>
    public class SubprojectSet : BaseDataSet, IViewGridGroup
    {
        /// <summary>
        /// Set by SetName, SetParentId and the create and duplicate paths just before Update.
        /// Update reads it after the row is saved and always clears it, so each rename or move
        /// cascades to the children exactly once.
        /// </summary>
        bool bRebuildChildExtendedNames = false;   // flag to indicate child extended names must be rebuilt
        //*********************************************************************
        // Constructor
        //*********************************************************************
        public SubprojectSet(GlobalVars gv) :
            base(gv)
        {
            // Table name, as in SELECT * FROM [DbTable].
            sDbTable = "Subsystems";
            // Name is the column used to show and find a record's name; the grid setup sets it
            // back to "Name" as well.
            sDbNameColumn = "Name";
            sAllItems = "All subprojects";
            // ParentUID links a row to its parent subproject; an empty or NULL value marks a row
            // at the top level of its project.
            sParentGuidColumn = "ParentUID";
            sImageName = Images.RECORD_SUBPROJECT_ENABLED;
            sDisplayName = "Subproject";
            sDisplayDesc = "Breaks projects into smaller groups";
            InterestedTypes = new List<Type>() { typeof(ProjectSet) };

            // SELECT command
            SelectCommand = new OleDbCommand("SELECT * FROM Subsystems ORDER BY Name", Connection);
            // This default SELECT loads every subproject sorted by name; the Query methods below
            // replace it with filtered versions, and later fills use whichever command was set
            // last.
            SelectCommand.CommandTimeout = 30;

            // UPDATE command
            UpdateCommand = new OleDbCommand("UPDATE Subsystems SET [Modified] = ?, [Name] = ?, [Description] = ?, [Deleted] = ?, [ExtendedName] = ?, [ProjectUID] = ?, [ParentUID] = ?, [Active] = ?, [Level] = ?, [Order] = ?, [ID] = ?, [MSTaskUID] = ?, [ProjectCode] = ?, [ManagerUID] = ?, [ReferenceUID] = ?, [BillingRate] = ?, [SalaryRate] = ?, [Status] = ?, [Priority] = ?, [StartDate] = ?, [FinishDate] = ?, [LaunchDate] = ?, [QuotedDuration] = ?, [QuotedDate] = ?, [QuotedCost] = ?, [EstExpenses] = ?, [Qty] = ?, [QtyBuilt] = ?, [Attachments] = ?, [PO] = ?, [UserText1] = ?, [UserText2] = ?, [UserText3] = ? WHERE (GUID = ?)", Connection);
            // OleDb binds "?" placeholders by position, not by name, so these parameters must be
            // added in exactly the order of the SET list, with GUID last to fill the WHERE clause.
            // The final argument names the DataRow column each value is read from, so adding a
            // column means inserting it at the same position in both the SQL text and this list.
            // GUID and Created are not in the SET list, so an update never changes them.
            UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Deleted", OleDbType.DBTimeStamp, 8, "Deleted"));
            // ExtendedName and the attachments column get the largest size given here, since they
            // hold long text, while the other text fields are limited to 255.
            UpdateCommand.Parameters.Add(new OleDbParameter("ExtendedName", OleDbType.VarWChar, 1073741823, "ExtendedName"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ProjectUID", OleDbType.VarWChar, 255, "ProjectUID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ParentUID", OleDbType.VarWChar, 255, "ParentUID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Level", OleDbType.Integer, 4, "Level"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Order", OleDbType.Integer, 4, "Order"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ID", OleDbType.VarWChar, 255, "ID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("MSTaskUID", OleDbType.Integer, 4, "MSTaskUID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ProjectCode", OleDbType.VarWChar, 255, "ProjectCode"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ManagerUID", OleDbType.VarWChar, 255, "ManagerUID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ReferenceUID", OleDbType.VarWChar, 255, "ReferenceUID"));
            // Rates and money amounts go out as Currency, Qty and QtyBuilt as Double, and
            // QuotedDuration as an Integer count of seconds (see GetQuotedDuration).
            UpdateCommand.Parameters.Add(new OleDbParameter("BillingRate", OleDbType.Currency, 8, "BillingRate"));
            UpdateCommand.Parameters.Add(new OleDbParameter("SalaryRate", OleDbType.Currency, 8, "SalaryRate"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Status", OleDbType.VarWChar, 255, "Status"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Priority", OleDbType.VarWChar, 255, "Priority"));
            UpdateCommand.Parameters.Add(new OleDbParameter("StartDate", OleDbType.DBTimeStamp, 8, "StartDate"));
            UpdateCommand.Parameters.Add(new OleDbParameter("FinishDate", OleDbType.DBTimeStamp, 8, "FinishDate"));
            UpdateCommand.Parameters.Add(new OleDbParameter("LaunchDate", OleDbType.DBTimeStamp, 8, "LaunchDate"));
            UpdateCommand.Parameters.Add(new OleDbParameter("QuotedDuration", OleDbType.Integer, 4, "QuotedDuration"));
            UpdateCommand.Parameters.Add(new OleDbParameter("QuotedDate", OleDbType.DBTimeStamp, 8, "QuotedDate"));
            UpdateCommand.Parameters.Add(new OleDbParameter("QuotedCost", OleDbType.Currency, 8, "QuotedCost"));
            UpdateCommand.Parameters.Add(new OleDbParameter("EstExpenses", OleDbType.Currency, 8, "EstExpenses"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Qty", OleDbType.Double, 8, "Qty"));
            UpdateCommand.Parameters.Add(new OleDbParameter("QtyBuilt", OleDbType.Double, 8, "QtyBuilt"));
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_ATTACHMENTS, OleDbType.VarWChar, 1073741823, COL_ATTACHMENTS));
            UpdateCommand.Parameters.Add(new OleDbParameter("PO", OleDbType.VarWChar, 255, "PO"));
            UpdateCommand.Parameters.Add(new OleDbParameter("UserText1", OleDbType.VarWChar, 255, "UserText1"));
            UpdateCommand.Parameters.Add(new OleDbParameter("UserText2", OleDbType.VarWChar, 255, "UserText2"));
            UpdateCommand.Parameters.Add(new OleDbParameter("UserText3", OleDbType.VarWChar, 255, "UserText3"));
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // INSERT command
            InsertCommand = new OleDbCommand("INSERT INTO Subsystems ([GUID], [Created], [Modified], [Name], [Description], [Deleted], [ExtendedName], [ProjectUID], [ParentUID], [Active], [Level], [Order], [ID], [MSTaskUID], [ProjectCode], [ManagerUID], [ReferenceUID], [BillingRate], [SalaryRate], [Status], [Priority], [StartDate], [FinishDate], [LaunchDate], [QuotedDuration], [QuotedDate], [QuotedCost], [EstExpenses], [Qty], [QtyBuilt], [Attachments], [PO], [UserText1], [UserText2], [UserText3]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);
            // The INSERT lists 35 columns and 35 placeholders, and the 35 parameters below follow
            // the same order; unlike the UPDATE, it starts with GUID and Created so a new row gets
            // both written once.
            InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            InsertCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
            InsertCommand.Parameters.Add(new OleDbParameter("Deleted", OleDbType.DBTimeStamp, 8, "Deleted"));
            InsertCommand.Parameters.Add(new OleDbParameter("ExtendedName", OleDbType.VarWChar, 1073741823, "ExtendedName"));
            InsertCommand.Parameters.Add(new OleDbParameter("ProjectUID", OleDbType.VarWChar, 255, "ProjectUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("ParentUID", OleDbType.VarWChar, 255, "ParentUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
            InsertCommand.Parameters.Add(new OleDbParameter("Level", OleDbType.Integer, 4, "Level"));
            InsertCommand.Parameters.Add(new OleDbParameter("Order", OleDbType.Integer, 4, "Order"));
            InsertCommand.Parameters.Add(new OleDbParameter("ID", OleDbType.VarWChar, 255, "ID"));
            InsertCommand.Parameters.Add(new OleDbParameter("MSTaskUID", OleDbType.Integer, 4, "MSTaskUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("ProjectCode", OleDbType.VarWChar, 255, "ProjectCode"));
            InsertCommand.Parameters.Add(new OleDbParameter("ManagerUID", OleDbType.VarWChar, 255, "ManagerUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("ReferenceUID", OleDbType.VarWChar, 255, "ReferenceUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("BillingRate", OleDbType.Currency, 8, "BillingRate"));
            InsertCommand.Parameters.Add(new OleDbParameter("SalaryRate", OleDbType.Currency, 8, "SalaryRate"));
            InsertCommand.Parameters.Add(new OleDbParameter("Status", OleDbType.VarWChar, 255, "Status"));
            InsertCommand.Parameters.Add(new OleDbParameter("Priority", OleDbType.VarWChar, 255, "Priority"));
            InsertCommand.Parameters.Add(new OleDbParameter("StartDate", OleDbType.DBTimeStamp, 8, "StartDate"));
            InsertCommand.Parameters.Add(new OleDbParameter("FinishDate", OleDbType.DBTimeStamp, 8, "FinishDate"));
            InsertCommand.Parameters.Add(new OleDbParameter("LaunchDate", OleDbType.DBTimeStamp, 8, "LaunchDate"));
            InsertCommand.Parameters.Add(new OleDbParameter("QuotedDuration", OleDbType.Integer, 4, "QuotedDuration"));
            InsertCommand.Parameters.Add(new OleDbParameter("QuotedDate", OleDbType.DBTimeStamp, 8, "QuotedDate"));
            InsertCommand.Parameters.Add(new OleDbParameter("QuotedCost", OleDbType.Currency, 8, "QuotedCost"));
            InsertCommand.Parameters.Add(new OleDbParameter("EstExpenses", OleDbType.Currency, 8, "EstExpenses"));
            InsertCommand.Parameters.Add(new OleDbParameter("Qty", OleDbType.Double, 8, "Qty"));
            InsertCommand.Parameters.Add(new OleDbParameter("QtyBuilt", OleDbType.Double, 8, "QtyBuilt"));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_ATTACHMENTS, OleDbType.VarWChar, 1073741823, COL_ATTACHMENTS));
            InsertCommand.Parameters.Add(new OleDbParameter("PO", OleDbType.VarWChar, 255, "PO"));
            InsertCommand.Parameters.Add(new OleDbParameter("UserText1", OleDbType.VarWChar, 255, "UserText1"));
            InsertCommand.Parameters.Add(new OleDbParameter("UserText2", OleDbType.VarWChar, 255, "UserText2"));
            InsertCommand.Parameters.Add(new OleDbParameter("UserText3", OleDbType.VarWChar, 255, "UserText3"));

            // DELETE command
            DeleteCommand = new OleDbCommand("DELETE FROM Subsystems WHERE ([GUID] = ?)", Connection);
            // A delete removes only the row with this GUID; DeleteRecordAndDependents handles the
            // rows that refer to it before it reaches the base delete.
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // Set up the adapter
            DataAdapter.DeleteCommand = DeleteCommand;
            // Giving the adapter all four commands lets one adapter update send each added,
            // changed or deleted row through the matching statement above.
            DataAdapter.SelectCommand = SelectCommand;
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
        }
        protected override BaseDataSet CreateInstance()
        {
            // Returns a fresh, empty SubprojectSet that shares this instance's GlobalVars.
            return new SubprojectSet(this.GlobalVars);
        }

        protected override List<string> GetReservedKeywordCheckFields()
        {
            // Name and ExtendedName are the fields this type hands to the base class for its
            // reserved-keyword check.
            return new List<string> { "Name", "ExtendedName" };
        }
        public override void InitRowEnd(ref DataRow NewRow)
        {
            // Defaults are given as strings and converted to each column's type when stored in the
            // row. Active starts at 1 and Order at 1; ReorderSubprojects later gives Order its
            // real place in the project sequence. BillingRate and SalaryRate start at 100, and the
            // duration, cost, expense and quantity fields start at 0.
            NewRow["Active"] = "1";
            NewRow["Level"] = "0";
            NewRow["Order"] = "1";
            NewRow["BillingRate"] = "100";
            NewRow["SalaryRate"] = "100";
            NewRow["QuotedDuration"] = "0";
            NewRow["QuotedCost"] = "0";
            NewRow["EstExpenses"] = "0";
            NewRow["Qty"] = "0";
            NewRow["QtyBuilt"] = "0";
        }

        // Doubles single quotes so a value can be placed inside a SQL string literal
        private static string EscapeSqlValue(string sValue)
        {
            // A null value becomes an empty string, and each single quote is doubled, so O'Neil
            // becomes O''Neil and stays inside a quoted SQL literal. Every filter in this class
            // that places a text value between quotes passes it through here or through the same
            // Replace call.
            return sValue == null ? "" : sValue.Replace("'", "''");
        }

        //***************************************************
        // BaseDataSet overrides
        //***************************************************

        public override void Update()
        {
            // The row is saved first because RebuildChildExtendedNames reloads each child and
            // rebuilds its path from the parent records held in the database; run earlier, the
            // children would pick up the old name or parent.
            base.Update();
            if (bRebuildChildExtendedNames == true)
            {
                RebuildChildExtendedNames();
            }
            // The flag is cleared whether or not a rebuild ran, so a later plain Update does not
            // cascade again.
            bRebuildChildExtendedNames = false;
        }

        public override void DeleteRecord()
        {

            // ProjectUID is read before the delete, while the record is still loaded, so the
            // remaining subprojects of that project can be renumbered afterwards.
            string sProjectId = GetValue("ProjectUID");
            base.DeleteRecord();
            ReorderSubprojects(sProjectId);
        }
        public override void DeleteRecordAndDependents()
        {
            // Before the row itself goes, QueryUpdateDbColumn is called with this GUID and an
            // empty string for the SubsystemID column of Tasks, ProjectTasks and Expenses and for
            // the ParentUID column of Subsystems, covering the rows that refer to this subproject.
            // Each call uses its own BaseDataSet so this instance keeps its current record for the
            // base delete.
            string sSubprojectId = GetValue("GUID");

            BaseDataSet TaskSet = new BaseDataSet(this.GlobalVars);
            TaskSet.QueryUpdateDbColumn("Tasks", "SubsystemID", sSubprojectId, "");

            BaseDataSet ProjectTaskSet = new BaseDataSet(this.GlobalVars);
            ProjectTaskSet.QueryUpdateDbColumn("ProjectTasks", "SubsystemID", sSubprojectId, "");

            BaseDataSet ExpenseSet = new BaseDataSet(this.GlobalVars);
            ExpenseSet.QueryUpdateDbColumn("Expenses", "SubsystemID", sSubprojectId, "");

            BaseDataSet SubprojectSet = new BaseDataSet(this.GlobalVars);
            SubprojectSet.QueryUpdateDbColumn("Subsystems", "ParentUID", sSubprojectId, "");

            base.DeleteRecordAndDependents();
        }

        public override void UIActionOnNewRecordCreated()
        {
            // A new row is renumbered into its project's sequence straight after the base creation
            // step, so its Order and Level agree with its siblings.
            base.UIActionOnNewRecordCreated();
            string sProjectId = GetValue("ProjectUID");
            ReorderSubprojects(sProjectId);
        }

        /// <summary>
        /// Builds [Name] = '...' AND ProjectUID = '...', adding ParentUID only when a parent id is
        /// given. With no parent, a name is matched at any depth of the project, not only at the
        /// top level. For example QueryByName("Phase 1", "P1") runs WHERE [Name] = 'Phase 1' AND
        /// ProjectUID = 'P1'. The GUID returned is read from the current record after the fill.
        /// </summary>
        public string QueryByName(string sFindName, string sProjectId, string sParentSubprojectId = "")
        {
            string sFilter = "";

            // Name
            sFilter = sFilter + "[Name] = '" + sFindName.Replace("'", "''") + "'";

            // Project id
            sFilter = sFilter + " AND ";
            sFilter = sFilter + "ProjectUID = '" + EscapeSqlValue(sProjectId) + "'";

            // Optional subproject parent id
            if (string.IsNullOrEmpty(sParentSubprojectId) == false)
            {
                sFilter = sFilter + " AND ";
                sFilter = sFilter + "ParentUID = '" + EscapeSqlValue(sParentSubprojectId) + "'";
            }

            // Both SelectCommand and the adapter's select are replaced, so later fills of this
            // instance repeat this filter rather than the default select.
            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sFilter, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            DataTable Table = Tables[sDbTable];
            if (Table != null)
            {
                int iTemp = Table.Rows.Count;
            }
            return GetValue("GUID");
        }
        /// <summary>
        /// ExtendedName holds the full path written by RebuildExtendedName, for example
        /// "Design:Electrical", so this finds a nested subproject by its whole path within one
        /// project.
        /// </summary>
        public string QueryByExtendedName(string sFindName, string sProjectId)
        {
            string sFilter = "";

            // Extended name
            sFilter = sFilter + "ExtendedName = '" + EscapeSqlValue(sFindName) + "'";

            // Project id
            sFilter = sFilter + " AND ";
            sFilter = sFilter + "ProjectUID = '" + EscapeSqlValue(sProjectId) + "'";

            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sFilter, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            DataTable Table = Tables[sDbTable];
            if (Table != null)
            {
                int iTemp = Table.Rows.Count;
            }
            return GetValue("GUID");
        }

        /// <summary>
        ///  Incoming projects are likely typed strings, so match an existing
        /// item by name or extended name
        /// </summary>
        public string QueryByNameOrExtendedName(string sFindName, string sProjectId)
        {
            // One filter matches the text against either Name or ExtendedName, so "Electrical" and
            // "Design:Electrical" can both find the same row. Unlike the other lookups, the
            // project condition is added only when a project id is given, so an empty id searches
            // every project.
            string sFilter = "";

            // Name OR extended name
            sFilter = sFilter + "(Subsystems.[Name] = '" + sFindName.Replace("'", "''") + "' OR ";
            sFilter = sFilter + "Subsystems.ExtendedName = '" + sFindName.Replace("'", "''") + "')";

            // Optional project id
            if (string.IsNullOrEmpty(sProjectId) == false)
            {
                sFilter = sFilter + " AND ";
                sFilter = sFilter + "Subsystems.ProjectUID = '" + EscapeSqlValue(sProjectId) + "'";
            }

            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sFilter, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            DataTable Table = Tables[sDbTable];
            if (Table != null)
            {
                int iTemp = Table.Rows.Count;
            }
            return GetValue("GUID");
        }
        //*********************************************************************
        //    QueryByProject
        // INPUT
        //    sProjectId - a string GUID value
        // OUTPUT
        //    Returns the number of records
        //*********************************************************************
        public int QueryByProject(string sProjectId)
        {
            // Returns the number of rows loaded, sorted by Order and then Name, or 0 when no
            // Subsystems table was produced by the fill.
            string sFilter = "";

            // Project Id
            sFilter = sFilter + "ProjectUID = '" + EscapeSqlValue(sProjectId) + "'";
            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sFilter + " ORDER BY [Order], [Name]", Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            int iRows = 0;
            DataTable Table = Tables[sDbTable];
            if (Table != null)
            {
                iRows = Table.Rows.Count;
            }
            return iRows;
        }
        //*********************************************************************
        //    QueryByProjectAndParent
        // INPUT
        //    sProjectId - a string GUID value
        //    sParentId  - a string subsystem GUID that is the parent of the to-be
        //                 queried list of children, can be empty string to indicate "root"
        //    nOrder     - optional order value to match, -1 for any order
        // OUTPUT
        //    Returns the number of records
        //*********************************************************************
        public int QueryByProjectAndParent(string sProjectId, string sParentId, int nOrder = -1)
        {
            // A top-level request matches ParentUID = '' or NULL, since a row at the top level may
            // store either value. A non-negative nOrder adds an exact Order match; SetOrderUpdate
            // uses that to find the sibling holding a given position. Order is written in brackets
            // because it is also an SQL keyword.
            string sFilter = "";

            // Project Id
            sFilter = "ProjectUID = '" + EscapeSqlValue(sProjectId) + "'";
            sFilter = sFilter + " AND ";

            // Parent id
            if (string.IsNullOrEmpty(sParentId))
                sFilter = sFilter + "(ParentUID = '' OR ParentUID IS NULL)";
            else
                sFilter = sFilter + "ParentUID = '" + EscapeSqlValue(sParentId) + "'";

            // Optional order
            if (nOrder >= 0)
            {
                sFilter = sFilter + " AND ";
                // nOrder is an int formatted straight into the SQL, so this comparison needs no
                // quotes.
                sFilter = sFilter + "Subsystems.[Order] = " + nOrder.ToString();
            }

            SelectCommand = new OleDbCommand("SELECT * FROM Subsystems WHERE " + sFilter + " ORDER BY [Order], [Name]", Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            int iRows = 0;
            DataTable Table = Tables[sDbTable];
            if (Table != null)
            {
                iRows = Table.Rows.Count;
            }
            return iRows;
        }


        /// <summary>
        //   Returns true if all project tasks in this subsystem are complete, false if any is not complete
        /// </summary>
        /// <returns></returns>
        public bool QueryAllProjectTasksComplete()
        {
            // returns true if all project tasks in this subsystem are complete
            string sSelect = "SELECT COUNT(*) AS RETURN_VALUE FROM ProjectTasks WHERE ProjectTasks.SubsystemID = '" + EscapeSqlValue(GetGUID()) + "' AND ProjectTasks.Completed = 0";
            // COUNT(*) of ProjectTasks in this subsystem with Completed = 0 runs through a
            // separate ProjectTaskSet, and the result is true only for a count of zero. A
            // subproject with no project tasks at all also counts zero and returns true.
            ProjectTaskSet RecomputeProjectTaskSet = new ProjectTaskSet(this.GlobalVars);
            long lResult = Globals.StringToLong(RecomputeProjectTaskSet.ExecuteSqlWithResult(sSelect));
            return (lResult == 0);
        }
        /// <summary>
        ///  Query all child subprojects with the parent subproject id
        /// </summary>
        /// <param name="sParentId"></param>
        /// <returns></returns>
        public int QueryByParentId(string sParentId)
        {
            // Returns the number of direct children of the given parent, sorted by Order and Name.
            // This lookup has no project condition and matches only the exact ParentUID text, so
            // an empty id finds rows with an empty ParentUID but not those holding NULL.
            string sFilter = "";

            // Parent Id
            sFilter = sFilter + "ParentUID = '" + EscapeSqlValue(sParentId) + "'";
            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sFilter + " ORDER BY [Order], [Name]", Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            DataTable Table = Tables[sDbTable];
            if (Table != null)
            {
                if (Table.Rows.Count > 0)
                {
                    return Table.Rows.Count;
                }
            }

            return 0;
        }
        public bool QueryHasChildren(string sSubprojectId)
        {
            // A separate instance runs the query, so the rows and current record of this instance
            // are left as they were.
            SubprojectSet ChildSubprojectSet = new SubprojectSet(this.GlobalVars);
            return (ChildSubprojectSet.QueryByParentId(sSubprojectId) > 0);
        }
        public void RebuildExtendedName()
        {
            // Starts from the record's own Name and walks up ParentUID, putting each ancestor's
            // name and a colon in front. For Electrical under Design under Phase 1 the result is
            // "Phase 1:Design:Electrical". The walk stops at an empty parent id or a parent that
            // cannot be loaded, so it relies on the ParentUID chain ending. Only the in-memory
            // value is set; the caller must call Update to save it.
            string sGuid = GetValue("GUID");
            string sName = GetValue("Name");
            string sExtendName = GetValue("ExtendedName");

            string sExtendedName = sName;
            string sParentId = GetParentId();
            while (string.IsNullOrEmpty(sParentId) == false)
            {
                SubprojectSet ParentSubprojectSet = GetSubprojectSet(sParentId, true);
                if (ParentSubprojectSet == null)
                    break;
                sExtendedName = ParentSubprojectSet.GetName() + ":" + sExtendedName;
                sParentId = ParentSubprojectSet.GetParentId();
            }
            SetValue("ExtendedName", sExtendedName);

        }
        public void RebuildChildExtendedNames()
        {
            // Only the direct children are loaded here. Each child gets the rebuild flag before
            // its own Update, and that Update runs this method again for the child, so the whole
            // subtree is rebuilt depth-first, with each level saved before its children read it.
            SubprojectSet ChildSubprojectSet = new SubprojectSet(this.GlobalVars);
            if (ChildSubprojectSet.QueryByParentId(GetGUID()) == 0)
                return;
            DataTable Table = ChildSubprojectSet.Tables[sDbTable];
            if (Table == null || Table.Rows == null)
                return;

            // Process each child
            foreach (DataRow Row in Table.Rows)
            {
                string sChildGuid = Row["GUID"].ToString();
                
                SubprojectSet ChildSubprojectSet2 = GetSubprojectSet(sChildGuid, true);
                if (ChildSubprojectSet2 != null)
                {
                    ChildSubprojectSet2.bRebuildChildExtendedNames = true;
                    ChildSubprojectSet2.RebuildExtendedName();
                    ChildSubprojectSet2.Update();
                }
            }
        }
        public void ReorderSubprojects()
        {
            // A fresh instance does the renumbering because the recursive queries replace the
            // loaded rows, and this instance should keep its current record.
            string sProjectId = GetProjectId();
            SubprojectSet ReorderSubprojectSet = new SubprojectSet(this.GlobalVars);
            ReorderSubprojectSet.ReorderSubprojects(sProjectId);
        }
        public void ReorderSubprojects(string sProjectId)
        {
            if (string.IsNullOrEmpty(sProjectId))
                return;
            // Numbering starts at 1 for the top level (empty parent, Level 0); the counter is
            // passed by reference so one running sequence covers the whole project.
            int Order = 1;
            SubprojectSet ReorderSubprojectSet = new SubprojectSet(this.GlobalVars);
            ReorderSubprojectSet.ReorderSubprojects(sProjectId, "", 0, ref Order);
        }
        public void ReorderSubprojects(string sProjectId, string sParentId, int iLevel, ref int iOrder)
        {
            // Walks the tree in pre-order: each sibling, taken in [Order],[Name] order, gets the
            // next number and its depth, and then its children are numbered right after it. With
            // top-level A and B and a child A1 under A, the result is A=1 (Level 0), A1=2 (Level
            // 1), B=3 (Level 0). Order therefore becomes one project-wide sequence that matches
            // the displayed tree, not a per-parent index.
            if (string.IsNullOrEmpty(sProjectId))
                return;
            QueryByProjectAndParent(sProjectId, sParentId);
            DataTable Table = Tables[sDbTable];
            if (Table == null)
                return;

            // Process each child
            foreach (DataRow Row in Table.Rows)
            {
                string sName = Row["Name"].ToString();
                string sGUID = Row["Guid"].ToString();
                string sOrder = Row["Order"].ToString();

                // If here, set the new order and level
                SubprojectSet SubprojectSet = GetSubprojectSet(sGUID, false);
                if (SubprojectSet != null)
                {
                    SubprojectSet.SetValue("Order", iOrder);
                    SubprojectSet.SetValue("Level", iLevel);
                    SubprojectSet.Update();
                }
                ++iOrder;
                // The counter is capped: once it passes 10000 this level stops numbering its
                // remaining siblings.
                if (iOrder > 10000)
                    return;

                // The recursion gets a new instance because QueryByProjectAndParent would
                // otherwise replace the table this loop is walking. The counter is passed on, so
                // the children take the numbers right after their parent.
                SubprojectSet ReorderSubprojectSet = new SubprojectSet(this.GlobalVars);
                ReorderSubprojectSet.ReorderSubprojects(sProjectId, sGUID, iLevel + 1, ref iOrder);
            }
        }
        public List<string> QueryIdsByProject(string sProjectId)
        {
            // Returns the project's subproject GUIDs in [Order],[Name] order, which after
            // ReorderSubprojects is the tree's pre-order. An empty list comes back when the query
            // produced no tables.
            List<string> SubprojectIdList = new List<string>();
            SubprojectSet SubprojectSet = new SubprojectSet(this.GlobalVars);
            SubprojectSet.QueryByProject(sProjectId);
            if (SubprojectSet.Tables == null || SubprojectSet.Tables.Count == 0)
                return SubprojectIdList;
            foreach (DataRow Row in SubprojectSet.Tables[SubprojectSet.sDbTable].Rows)
            {
                string sSubprojectId = Row["GUID"].ToString();
                SubprojectIdList.Add(sSubprojectId);
            }
            return SubprojectIdList;
        }
        
        /// <summary>
        /// Queries subprojects by MS task GUID or UID
        /// </summary>
        public string QueryByMsTask(string sMsTaskGuid, int iMsTaskUID, string sProjectId)
        {
            // First try GUID
            string sResult = QueryByMsTask(sMsTaskGuid, sProjectId);
            // The GUID match is tried first; only when it gives no single result is the numeric
            // UID tried, and an empty string means neither found exactly one row.
            if (sResult == null || sResult.Length == 0)
            {
                // If not found, try UID
                sResult = QueryByMsTask(iMsTaskUID, sProjectId);
            }

            return sResult;
        }
        //*********************************************************************
        //    QueryByMsTask
        // INPUT
        //    sMsTaskGuid - a string GUID value
        // OUTPUT
        //    Returns a GUID matching a single subproject record with the same MSTaskGUID
        //*********************************************************************

        public string QueryByMsTask(string sMsTaskGuid, string sProjectId)
        {
            // A missing GUID returns "" at once, and the project condition is added only when a
            // project id is given.
            if (sMsTaskGuid == null || sMsTaskGuid.Length == 0)
                return "";

            string sFilter = "";

            // MS Task GUID
            sFilter = sFilter + "MSTaskGuid = '" + EscapeSqlValue(sMsTaskGuid) + "'";
            if (sProjectId != null && sProjectId.Length > 0)
                sFilter = sFilter + "AND ProjectUID = '" + EscapeSqlValue(sProjectId) + "'";
            SelectCommand = new OleDbCommand("SELECT * FROM Subsystems WHERE " + sFilter, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            int iRows = 0;
            DataTable Table = Tables["Subsystems"];
            if (Table != null)
            {
                iRows = Table.Rows.Count;
            }

            // A GUID is returned only for exactly one match; zero rows or several rows both give
            // an empty string, so an ambiguous match is treated as not found.
            if (iRows == 1)
            {
                return GetValue("GUID");
            }

            return "";
        }
        //*********************************************************************
        //    QueryByMsTask
        // INPUT
        //    iMsTaskUID - an MS Project Task.MSTaskUID that compares differently than
        //                 MSProjectGuid.
        //    sProjectId - project parent of the MSProject
        // OUTPUT
        //    Returns a GUID matching a single subproject record with the same MSTaskUID
        //*********************************************************************
        public string QueryByMsTask(int iMsTaskUID, string sProjectId)
        {
            // A UID of zero or less counts as absent and returns "" without querying, so only
            // positive UIDs are looked up.
            if (iMsTaskUID <= 0)
                return "";

            string sFilter = "";

            // MS Task UID
            sFilter = sFilter + "MSTaskUID = " + iMsTaskUID.ToString();
            if (sProjectId != null && sProjectId.Length > 0)
                sFilter = sFilter + "AND ProjectUID = '" + EscapeSqlValue(sProjectId) + "'";
            SelectCommand = new OleDbCommand("SELECT * FROM Subsystems WHERE " + sFilter, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            int iRows = 0;
            DataTable Table = Tables["Subsystems"];
            if (Table != null)
            {
                iRows = Table.Rows.Count;
            }

            // As with the GUID form, only a single matching row yields its GUID.
            if (iRows == 1)
            {
                return GetValue("GUID");
            }

            return "";
        }

        /// <summary>
        /// This just sees if the id specified is listed in the database by
        /// quering on GUID.
        /// </summary>
        /// <param name="sSubprojectId"></param>
        /// <returns></returns>
        public bool VerifySubprojectId(string sSubprojectId)
        {
            // Empty ids are rejected without a lookup; otherwise the id counts as valid when
            // GetSubprojectSet can load a record for it.
            if (string.IsNullOrEmpty(sSubprojectId))
                return false;
            if (GetSubprojectSet(sSubprojectId, false) != null)
                return true;
            return false;
        }

        public List<string> QuerySubItems(string sSubprojectId, bool bAddChildSubprojects)
        {
            // Loads the subproject into its own instance first, because the parameterless overload
            // starts from the current record's GUID.
            SubprojectSet SubprojectSet = new SubprojectSet(this.GlobalVars);
            SubprojectSet.QueryById(sSubprojectId);
            return SubprojectSet.QuerySubItems(bAddChildSubprojects);
        }

        /// <summary>
        /// Recursively add all child subprojects of this subproject
        /// </summary>
        /// <param name="bAddChildSubprojects"></param>
        /// <returns></returns>
        public List<string> QuerySubItems(bool bAddChildSubprojects)
        {
            // Collects the GUIDs of the current record's children, not including the record
            // itself, and returns an empty list when no record is loaded. With recursion on, each
            // child's descendants are added right after the child, so the list is in pre-order;
            // the children are fetched without ORDER BY, so sibling order follows the database.
            List<string> SubsystemIdList = new List<string>();
            if (string.IsNullOrEmpty(GetValue("GUID")))
                return SubsystemIdList;
            string sFilter = "";
            
            // Parent Id
            sFilter = sFilter + "ParentUID = '" + EscapeSqlValue(GetValue("GUID")) + "'";
            // The GUID is read before this fill; afterwards this instance holds the child rows,
            // not the subproject it started from, so callers should not rely on its current record
            // after the call.
            OleDbCommand HomeCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sFilter, Connection);
            SelectCommand = HomeCommand;
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            foreach (DataRow Row in Tables[sDbTable].Rows)
            {
                string sGuid = Row["GUID"].ToString();

                SubprojectSet SubprojectSet = GetSubprojectSet(sGuid, false);
                // Children that GetSubprojectSet cannot load are left out, along with their
                // subtrees.
                if (SubprojectSet == null)
                    continue;
                string sTest = SubprojectSet.GetExtendedName();
                SubsystemIdList.Add(sGuid);

                if (bAddChildSubprojects)
                {
                    SubprojectSet ChildSubprojectSet = new SubprojectSet(this.GlobalVars);
                    List<string> IdList = ChildSubprojectSet.QuerySubItems(SubprojectSet.GetGUID(), bAddChildSubprojects);
                    SubsystemIdList.AddRange(IdList);
                }
            }
            return SubsystemIdList;
        }

        public void AddParentIdsToList(List<object> SubprojectIdList)
        {
            // For each id, every ancestor not yet in the list is inserted at the id's own index,
            // so ancestors come before it, nearest parent inserted first and the top-level one
            // last. For [C], with parent B and grandparent A, B is inserted at 0 to give [B, C],
            // then A at 0 to give [A, B, C]. Later passes revisit the shifted entries, but their
            // ancestors are already present, so nothing more is added.
            for (int i = 0; i < SubprojectIdList.Count; i++)
            {
                string sId = SubprojectIdList[i] as string;
                SubprojectSet StructureFolderSet = GetSubprojectSet(sId, false);
                if (StructureFolderSet == null)
                    continue;
                SubprojectSet ParentSet = StructureFolderSet.GetParentSet();
                while (ParentSet != null)
                {
                    string sParentId = ParentSet.GetGUID();
                    // IndexOf on a List<object> compares with Equals, so a string GUID already in
                    // the list is found by its text.
                    if (SubprojectIdList.IndexOf(sParentId) < 0)
                    {
                        SubprojectIdList.Insert(i, sParentId);
                    }
                    ParentSet = ParentSet.GetParentSet();
                }
            }
        }

        bool IViewGridGroup.GetGroupLevelInfo(string sGuid, ref int iLevel, ref string sGroupName, ref bool bActive)
        {
            // Level starts at -1 so a failed lookup reports no level. The search covers only the
            // Subsystems rows already loaded, comparing GUIDs without regard to case, and an empty
            // GUID returns false.
            iLevel = -1;
            {
                DataTable Table = Tables["Subsystems"];
                if (Table == null)
                    return false;
                if (Table.Rows.Count == 0)
                    return false;
                if (sGuid.Length == 0)
                    return false;
                foreach (DataRow Row in Table.Rows)
                {
                    string sTestGuid = Row["GUID"].ToString();
                    if (String.Compare(sGuid, sTestGuid, true) == 0)
                    {
                        sGroupName = Row["Name"].ToString();
                        string sLevel = Row["Level"].ToString();
                        iLevel = Globals.StringToLong(sLevel);
                        string sActive = Row["Active"].ToString().ToLower();
                        // The value is lower-cased first, so "1", "true" and "True" all count as
                        // active and anything else as inactive.
                        bActive = (sActive == "1" || String.Compare(sActive, "true", true) == 0);
                        return true;
                    }
                }
            }
            return false;
        }

        public int GetLevel()
        {
            return GetValueAsInt("Level");
        }

        public string GetParentId()
        {
            return GetValue("ParentUID");
        }

        SubprojectSet GetParentSet()
        {
            // Returns null for a top-level record, which ends the parent walks in GetLevelNames,
            // GetLevelGuids and AddParentIdsToList.
            string sParentId = GetValue("ParentUID");
            if (string.IsNullOrEmpty(sParentId))
                return null;
            return GetSubprojectSet(sParentId, false);
        }

        string IViewGridGroup.GetParentGuid(string sGuid)
        {
            // Reads ParentUID from the loaded row with the given GUID rather than from the current
            // record.
            return GetValue(sGuid, "ParentUID");
        }

        public string GetProjectId()
        {
            return GetValue("ProjectUID");
        }
        public void SetProjectId(string sProjectId)
        {
            SetValue("ProjectUID", sProjectId);
        }
        public ProjectSet GetProjectSet()
        {
            string sProjectId = GetValue("ProjectUID");
            return GetProjectSet(sProjectId, false);

        }
        public DateTime GetProjectStartDate()
        {
            // When the project cannot be loaded this returns default(DateTime), year 1; callers
            // treat any year before 1970 as no date.
            string sProjectId = GetValue("ProjectUID");
            ProjectSet ProjectSet = GetProjectSet(sProjectId, false);
            if (ProjectSet != null)
                return ProjectSet.GetStartDate();
            return new DateTime();
        }
        public DateTime GetProjectFinishDate()
        {
            string sProjectId = GetValue("ProjectUID");
            ProjectSet ProjectSet = GetProjectSet(sProjectId, false);
            if (ProjectSet != null)
                return ProjectSet.GetFinishDate();
            return new DateTime();
        }


        public string BuildGanttValuesJsonString()
        {
            // Serializes the Gantt object with the default bar color, so the record's own color is
            // used.
            string sName = GetName();
            return Globals.ToJson(GetGanttObject());
        }

        public GanttObject GetGanttObject(Color BarColor = new Color())
        {
            // An empty name is shown as "[No name]".
            string sName = GetName();
            if (string.IsNullOrEmpty(sName))
                sName = "[No name]";
            string sHtmlColor = GetObjectColorAsStringBase();
            // The default Color has R, G and B all zero, which means "no override"; any non-zero
            // channel replaces the record's own color. Because of that, pure black cannot be
            // passed as an override.
            if (BarColor.R != 0 || BarColor.G != 0 || BarColor.B != 0)
            {
                sHtmlColor = Globals.ColorToHexString(BarColor);
            }

            GanttObject GanttObject = new GanttObject();
            GanttObject.GUID = GetGUID();
            GanttObject.Name = sName;
            GanttObject.ParentName = GetProjectName();
            // Hours come from QuotedDuration, stored in seconds, and CalendarDays from the span
            // between the computed start and finish, each with two decimals.
            GanttObject.Hours = GetQuotedDurationAsString();
            GanttObject.CalendarDays = GetCalendarDurationDays().ToString("F2");
            GanttObject.Start = GetGanttComputedStartDateAsString();
            GanttObject.Finish = GetGanttComputedFinishDateAsString();
            GanttObject.Percent = GetPercentComplete().ToString();
            // Summary is "true" for every subproject, so the bar is drawn as a group over its
            // tasks, and Percent comes from GetPercentComplete, which is always 0 here.
            GanttObject.Summary = "true";
            GanttObject.Milestone = "false";
            GanttObject.DbTable = sDbTable;
            GanttObject.HtmlColor = sHtmlColor;
            GanttObject.Lane = "0";
            // The tooltip joins project name, subproject name, hours, calendar days, start and
            // finish with line breaks; the breaks are replaced with markers a few steps later.
            GanttObject.ToolTip = GanttObject.ParentName + "\r\n" + GanttObject.Name + "\r\n" + GanttObject.Hours + " hrs (" + GanttObject.CalendarDays + " calendar days)\r\n" + GanttObject.Start + "\r\n" + GanttObject.Finish;
            GanttObject.DataType = this.GetType().ToString();
            GanttObject.End = "";
            GanttObject.IsCriticalPath = "false";
            GanttObject.TotalFloat = "";
            GanttObject.ResourceNames = "";
            GanttObject.MilestonesJson = QueryGanttMilestonesAsJsonString();
            GanttObject.ToolTip = GanttObject.ToolTip.Replace("\r\n", "[CRLF]"); // To bypass json parsing issues, change the CRLF into something else
            // "\r\n" must be replaced before the lone "\r" and "\n", or one line break would
            // become "[CR][LF]" instead of a single "[CRLF]".
            GanttObject.ToolTip = GanttObject.ToolTip.Replace("\r", "[CR]");
            GanttObject.ToolTip = GanttObject.ToolTip.Replace("\n", "[LF]");

            // NormalizeDates is applied to the finished object and receives the same object as its
            // argument.
            GanttObject.NormalizeDates(GanttObject);
            return GanttObject;
        }


        public DateTime GetGanttComputedStartDate()
        {
            // dtCalcStart starts at default(DateTime), year 1, so the Year < 1970 test lets the
            // first task start found replace it.
            bool bEntries = false;
            DateTime dtCalcStart;
            dtCalcStart = new DateTime();
            DateTime dtTask;


            ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(this.GlobalVars);
            // The earliest start is taken from ProjectTaskSet for the project and subproject pair;
            // bEntries reports whether any task supplied a date.
            ProjectTaskSet.QueryEarliestStart(GetProjectId(), GetGUID(), out bEntries, out dtTask);
            if (bEntries == true)
            {
                if (dtTask < dtCalcStart || dtCalcStart.Year < 1970)
                {
                    dtCalcStart = dtTask;
                }
            }

            // A task date after 1970 wins. Otherwise the subproject's own StartDate is used, then
            // the project start, then the current time. For a subproject with no tasks and no
            // StartDate, the project start is returned.
            if (dtCalcStart.Year > 1970)
                return dtCalcStart;
            
            // If here, no task start was found, so fall back to the subproject start,
            // then the project start, then now
            DateTime StartDate = GetStartDate();
            DateTime ProjectStartDate = GetProjectStartDate();

            if (StartDate.Year < 1970)
                StartDate = ProjectStartDate;
            if (StartDate.Year < 1970)
                StartDate = DateTime.Now;
            
            return StartDate;
        }

        public double GetQuotedDuration()
        {
            // QuotedDuration is stored as whole seconds, so dividing by 3600 gives hours: 5400
            // becomes 1.5.
            return GetValueAsDouble("QuotedDuration") / 3600;
        }

        public string GetQuotedDurationAsString()
        {
            // Two decimals, so 1.5 hours prints as "1.50".
            return GetQuotedDuration().ToString("F2");
        }

        public string GetGanttComputedStartDateAsString()
        {
            // Pre-1970 values print as an empty string; otherwise the result is the short date and
            // short time in the current culture.
            DateTime Start = GetGanttComputedStartDate();
            if (Start.Year < 1970)
                return "";
            return Start.ToShortDateString() + " " + Start.ToShortTimeString();
        }
        public DateTime GetGanttComputedFinishDate()
        {
            // The result is the latest of three task-based values: the latest finish of the tasks,
            // and one of two calculated finishes. The calculation for finish tasks with a start is
            // tried only when the one for tasks without a start returned nothing. A separate
            // ProjectTaskSet serves each query.
            bool bEntries = false;
            DateTime dtCalcFinish;
            dtCalcFinish = new DateTime();
            DateTime dtTask;

            // Get latest finish time of all finishing tasks
            ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(this.GlobalVars);
            ProjectTaskSet.QueryLatestFinish(GetProjectId(), GetGUID(), out bEntries, out dtTask);
            if (bEntries == true)
            {
                if (dtTask > dtCalcFinish)
                {
                    dtCalcFinish = dtTask;
                }
            }

            // Get calculated time in case some task rows are missing (due to MS Task missing errors).
            new ProjectTaskSet(this.GlobalVars).QueryCalculateLatestFromFinishTasksWithNoStart(GetProjectId(), GetGUID(), out bEntries, out dtTask);
            if (bEntries == true)
            {
                if (dtTask > dtCalcFinish)
                {
                    dtCalcFinish = dtTask;
                }
            }
            else
            {
                new ProjectTaskSet(this.GlobalVars).QueryCalculateLatestFromFinishTasksWithStart(GetProjectId(), GetGUID(), out bEntries, out dtTask);
                if (bEntries == true)
                {
                    if (dtTask > dtCalcFinish)
                    {
                        dtCalcFinish = dtTask;
                    }
                }

            }

            // With no task date after 1970, the fallback order matches the start date: the
            // subproject's FinishDate, then the project finish, then the current time.
            if (dtCalcFinish.Year > 1970)
                return dtCalcFinish;

            // If here, no task finish was found, so fall back to the subproject finish,
            // then the project finish, then now

            DateTime FinishDate = GetFinishDate();
            DateTime ProjectFinishDate = GetProjectFinishDate();

            if (FinishDate.Year < 1970)
                FinishDate = ProjectFinishDate;
            if (FinishDate.Year < 1970)
                FinishDate = DateTime.Now;

            return FinishDate;
        }
        public string GetGanttComputedFinishDateAsString()
        {
            DateTime Finish = GetGanttComputedFinishDate();
            if (Finish.Year < 1970)
                return "";
            // The finish time is printed as 24-hour HH:mm:ss, while the start uses the culture's
            // short time format.
            return Finish.ToShortDateString() + " " + Finish.ToString("HH:mm:ss");
        }

        public override void GetTooltipText(out string sTitle, out string sText)
        {
            // The text starts with a line break, repeats the name, then Start and Finish; Status
            // and Description lines are added only when they have text.
            string Name = GetName();
            string Start = GetGanttComputedStartDateAsString();
            string Finish = GetGanttComputedFinishDateAsString();
            string Status = GetValue("Status");
            string Description = GetValue("Description");
            sTitle = Name;
            sText = "\r\n" + Name;
            sText = sText + "\r\nStart: " + Start;
            sText = sText + "\r\nFinish: " + Finish;
            if (string.IsNullOrEmpty(Status) == false)
            {
                sText = sText + "\r\nStatus: " + Status;
            }
            if (string.IsNullOrEmpty(Description) == false)
            {
                sText = sText + "\r\n" + Description;
            }
        }

        public double GetCalendarDurationDays()
        {
            // The number of calendar days from gantt computed start to gantt computed finish

            DateTime Start = GetGanttComputedStartDate();
            if (Start.Year < 1970)
                Start = DateTime.Now;
            DateTime Finish = GetGanttComputedFinishDate();
            if (Finish.Year < 1970)
                Finish = DateTime.Now;
            Finish = Globals.MaxDate(Start, Finish);
            TimeSpan dtUpdate = Finish - Start;
            return dtUpdate.TotalDays;
        }

        public override DateTime GetEarliestStartDate()
        {
            // The earliest start reported to the base class is the same computed Gantt start.
            return GetGanttComputedStartDate();
        }

        public override void UIActionMoveToNewStartDate(DateTime NewStart)
        {
            // Dates before 1970 are ignored, and the original start is the computed Gantt start,
            // falling back to today.
            if (NewStart.Year < 1970)
                return;

            // Get the original starting point
            DateTime OriginalStart = GetGanttComputedStartDate();
            if (OriginalStart.Year < 1970)
                OriginalStart = DateTime.Today;

            // If just a date is being sent, preserve the original time
            {
                // Preserve original time
                if (NewStart.TimeOfDay == TimeSpan.Zero)
                    NewStart = NewStart.Date + OriginalStart.TimeOfDay;
            }


            // Calculate the difference between the intended New Start and the Original one
            TimeSpan TimeSpanOffset = NewStart - OriginalStart;

            // Now add the new offset to all tasks
            ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(this.GlobalVars);
            // Every project task of this project and subproject is loaded, and the same offset is
            // added to each start, so the whole group moves by one span.
            ProjectTaskSet.QueryByValues("", GetProjectId(), GetGUID(), DateTime.MinValue, DateTime.MinValue, false, false);
            ProjectTaskSet.AddOffsetToAllStartDates(TimeSpanOffset, OriginalStart);

            // Update myself
            Update();
        }

        public ArrayList GetLevelNames()
        {
            // Builds names from the top-level ancestor down to this record, for example [Phase 1,
            // Design, Electrical], by inserting each parent at the front.
            ArrayList LevelNames = new ArrayList();
            LevelNames.Add(GetName());
            SubprojectSet ParentSet = GetParentSet();
            while (ParentSet != null)
            {
                LevelNames.Insert(0, ParentSet.GetName());
                ParentSet = ParentSet.GetParentSet();
            }
            return LevelNames;
        }

        public ArrayList GetLevelGuids()
        {
            // Builds the same top-down path as GetLevelNames, but with GUIDs.
            ArrayList LevelNames = new ArrayList();
            LevelNames.Add(GetGUID());
            SubprojectSet ParentSet = GetParentSet();
            while (ParentSet != null)
            {
                LevelNames.Insert(0, ParentSet.GetGUID());
                ParentSet = ParentSet.GetParentSet();
            }
            return LevelNames;
        }

        public override double GetGroupRowHeightMultiplier()
        {
            // Subproject group rows use the normal row height.
            return 1.0;
        }

        public override void SetName(string sNewName)
        {
            // Reject empty strings
            if (string.IsNullOrEmpty(sNewName))
                return;
            // Empty or null names are ignored. The record's own path is rebuilt at once, and the
            // flag makes the next Update rebuild every descendant's path. Nothing is saved here.
            SetValue("Name", sNewName);
            RebuildExtendedName();
            bRebuildChildExtendedNames = true;
        }
        public void SetNameAsObject(object obj)
        {
            // A value that is not a string becomes null, and SetName ignores it.
            string sName = obj as string;
            SetName(sName);
        }

        public string GetParentName()
        {
            SubprojectSet ParentSubprojectSet = GetParentSet();
            if (ParentSubprojectSet != null)
                return ParentSubprojectSet.GetName();
            return "";
        }

        public string GetParentNameOrNone()
        {
            SubprojectSet ParentSubprojectSet = GetParentSet();
            if (ParentSubprojectSet != null)
                return ParentSubprojectSet.GetName();
            // Top-level records return the sNoItems text, the same placeholder that SetParentId
            // turns back into an empty parent.
            return sNoItems;
        }

        public void SetParentId(object obj)
        {
            // Accepts a TreeListItem (its Value) or a string id; any other type keeps the current
            // parent. The sNoItems text, compared without regard to case, means the top level.
            if (obj == null)
                return;

            string sGuid = GetGUID();
            string sParentId = GetValue("ParentUID");
            if (obj is TreeListItem)
            {
                sParentId = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sParentId = obj as string;
            }

            if (String.Compare(sParentId, sNoItems, true) == 0)
                sParentId = "";

            int iLevel = 0;
            int iOrder = 1;
            // Level and Order are provisional: the child of a parent at Level 1 and Order 4 gets
            // Level 2 and Order 5, right after the parent. When no parent record is found, Level 0
            // and Order 1 are used. ReorderSubprojects sets the final values.
            SubprojectSet Subproject = GetSubprojectSet(sParentId, false);
            if (Subproject != null)
            {
                iLevel = Subproject.GetLevel() + 1;
                iOrder = Subproject.GetOrder() + 1;
            }
            SetValue("ParentUID", sParentId);
            SetValue("Level", iLevel);
            SetValue("Order", iOrder);
            RebuildExtendedName();
            // The new parent must be saved before the reorder, because the reorder reads the tree
            // from the database.
            Update();

            // First reorder

            string sProjectId = GetValue("ProjectUID");
            ReorderSubprojects(sProjectId);

            // Now update this record after the reorder occurs
            QueryById(sGuid);
            bRebuildChildExtendedNames = true;
            Update();
        }

        public string GetExtendedName()
        {
            return GetValue("ExtendedName");
        }

        public bool GetActive()
        {
            return GetValueAsBool("Active");
        }

        public void SetActive(object obj)
        {
            // A bool is used as given; anything else goes through Globals.StringToBool, and the
            // result is stored in Active.
            bool bActive = true;
            if (obj is bool)
            {
                bActive = (bool)obj;
            }
            else
            {
                bActive = Globals.StringToBool(obj);
            }
            SetValue("Active", bActive);
        }

        public string GetProjectName()
        {
            string sProjectId = GetValue("ProjectUID");
            ProjectSet ProjectSet = GetProjectSet(sProjectId, false);
            // "Unknown" is shown when the project cannot be loaded.
            if (ProjectSet == null)
                return "Unknown";
            return ProjectSet.GetValue("Name");
        }

        public string GetManagerName()
        {
            // The display name is the User column of the manager's user record; an empty string is
            // returned when the id does not load.
            string sManagerId = GetValue("ManagerUID");
            UserSet UserSet = GetUserSet(sManagerId, false);
            if (UserSet == null)
                return "";
            return UserSet.GetValue("User");
        }

        public void SetManagerId(object obj)
        {
            // The manager is taken from a TreeListItem's Value or a string; the sNoItems text or
            // an empty value clears the field.
            if (obj == null)
                return;

            // If we set this shared data property to the id sent in the property list
            string sManager = GetValue("ManagerUID");
            if (obj is TreeListItem)
            {
                sManager = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sManager = obj as string;
            }
            if (sManager == sNoItems)
                sManager = "";

            // Try to verify as an Id, and if that fails, then try to query a name back
            // and set the id to that
            if (string.IsNullOrEmpty(sManager))
            {
                SetValue("ManagerUID", sManager);
            }
            else
            {
                UserSet UserSet = new UserSet(this.GlobalVars);
                // A value that is not a valid user id is looked up as a name or id through
                // QueryByNameOrId. If that still does not give a valid id, the method returns and
                // ManagerUID keeps its old value.
                if (UserSet.VerifyUserId(sManager) == false)
                {
                    UserSet DbUserSet = new UserSet(this.GlobalVars);
                    sManager = DbUserSet.QueryByNameOrId(sManager);
                    if (DbUserSet.VerifyUserId(sManager) == false)
                        return;
                }
                SetValue("ManagerUID", sManager);
            }
        }
        public void SetManagerIdUpdate(object obj)
        {
            // Records the manager before and after SetManagerId and compares the two without
            // regard to case; neither method calls Update.
            string sManagerId = GetValue("ManagerUID");
            SetManagerId(obj);
            string sNewManagerId = GetValue("ManagerUID");
            if (string.Compare(sManagerId, sNewManagerId, true) != 0)
            {
                UserSet ManagerUserSet = GetUserSet(sNewManagerId, false);
            }
        }

        public Dictionary<string, string> GetRecorderValues()
        {
            // Maps display text to action codes: " " is 0 (no action), "Move down" is 1 and "Move
            // up" is 2; ReorderSubproject acts on these codes.
            return new Dictionary<string, string>() {
                    { " ", "0" },
                    { "Move down", "1"},
                    { "Move up", "2" }
            };
        }
        public TypeConverter.StandardValuesCollection GetReorderChoices()
        {
            // Each pair becomes a TreeListItem of display text and code, in the order the
            // dictionary lists its keys.
            Dictionary<string, string> Dictionary = GetRecorderValues();
            ArrayList Items = new ArrayList();
            foreach (string sKey in Dictionary.Keys)
            {
                string sValue = Dictionary[sKey];
                Items.Add(new TreeListItem(sKey, sValue));
            }
            return new TypeConverter.StandardValuesCollection(Items);
        }

        public void ReorderSubproject(object obj)
        {
            // The code comes from a TreeListItem's Value, a string, or ToString of anything else;
            // only 1 and 2 trigger a move, and any other value, including 0, does nothing.
            string sValue = obj as string;
            if (obj is TreeListItem)
            {
                sValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sValue = obj as string;
            }
            else
            {
                sValue = obj.ToString();
            }
            switch (Globals.StringToLong(sValue))
            {
                case 1:
                    MoveSubprojectDown();
                    break;
                case 2:
                    MoveSubprojectUp();
                    break;
            }
        }

        public void MoveSubprojectDown()
        {
            MoveSubprojectUpDown(true);
        }
        public void MoveSubprojectUp()
        {
            MoveSubprojectUpDown(false);
        }
        public void MoveSubprojectUpDown(bool bDown)
        {
            // Swaps Order with the neighbouring sibling (the next one for down, the previous one
            // for up) and saves both, then renumbers the project. For siblings A=3 (with child
            // A1=4) and B=5, moving B up gives B=3 and A=5; the reorder then sorts the siblings by
            // Order and yields B=3, A=4, A1=5, so each subtree moves with its root.
            if (CanMoveUpDown(bDown) == false)
                return;
            string sGUID = GetGUID();
            string sOriginalPeerGuid = QueryPeer(bDown);
            if (sGUID == sOriginalPeerGuid)
                return;

            SubprojectSet PeerSubprojectSet = GetSubprojectSet(sOriginalPeerGuid, false);
            if (PeerSubprojectSet != null)
            {
                int iModOrder = GetOrder();
                int iPeerOrder = PeerSubprojectSet.GetOrder();

                SetValue("Order", iPeerOrder);
                Update();
                PeerSubprojectSet.SetValue("Order", iModOrder);
                PeerSubprojectSet.Update();

                string sProjectId = GetValue("ProjectUID");
                ReorderSubprojects(sProjectId);
            }

        }

        public bool CanMoveUpDown(bool bDown)
        {
            // A move is allowed only when a neighbour exists in that direction, differs from this
            // record and can be loaded.
            string sGUID = GetGUID();
            string sOriginalPeerGuid = QueryPeer(bDown);
            if (sGUID == sOriginalPeerGuid)
                return false;

            if (string.IsNullOrEmpty(sOriginalPeerGuid))
                return false;

            return (GetSubprojectSet(sOriginalPeerGuid, false) != null);
        }
        public bool CanMoveDown()
        {
            return CanMoveUpDown(true);
        }
        public bool CanMoveUp()
        {
            return CanMoveUpDown(false);
        }

        public string QueryPeer(bool bNext)
        {
            // Loads the siblings (same project and parent, sorted by Order and Name), finds this
            // record by GUID without regard to case, and returns the next or previous GUID. It
            // returns null when the record has no project, and an empty string when there are no
            // siblings, the record is not among them, or it is already first or last.
            string sGuid = GetGUID();
            string sProjectId = GetValue("ProjectUID");
            if (string.IsNullOrEmpty(sProjectId))
                return null;
            string sParentId = GetValue("ParentUID");

            SubprojectSet SubprojectSet = new SubprojectSet(this.GlobalVars);
            SubprojectSet.QueryByProjectAndParent(sProjectId, sParentId);
            DataTable Table = SubprojectSet.Tables[sDbTable];
            if (Table == null || Table.Rows == null || Table.Rows.Count == 0)
                return "";
            for (int i = 0; i < Table.Rows.Count; i++)
            {
                if (string.Compare(Table.Rows[i]["GUID"].ToString(), sGuid, true) == 0)
                {
                    int PeerIndex = bNext ? i + 1 : i - 1;
                    if (PeerIndex < 0 || PeerIndex >= Table.Rows.Count)
                        return "";
                    return Table.Rows[PeerIndex]["GUID"].ToString();
                }
            }
            return "";
        }

        public Dictionary<string, string> GetIndentValues()
        {
            // Uses the same codes as the reorder choices: 0 is no action, 1 is indent and 2 is
            // outdent.
            return new Dictionary<string, string>() {
                    { " ", "0" },
                    { "Indent", "1"},
                    { "Outdent", "2" }
            };
        }
        public TypeConverter.StandardValuesCollection GetIndentChoices()
        {
            Dictionary<string, string> Dictionary = GetIndentValues();
            ArrayList Items = new ArrayList();
            foreach (string sKey in Dictionary.Keys)
            {
                string sValue = Dictionary[sKey];
                Items.Add(new TreeListItem(sKey, sValue));
            }
            return new TypeConverter.StandardValuesCollection(Items);
        }

        public void IndentSubproject(object obj)
        {
            // Code 1 indents and code 2 outdents; anything else is ignored.
            string sValue = obj as string;
            if (obj is TreeListItem)
            {
                sValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sValue = obj as string;
            }
            else
            {
                sValue = obj.ToString();
            }
            switch (Globals.StringToLong(sValue))
            {
                case 1:
                    IndentSubproject();
                    break;
                case 2:
                    OutdentSubproject();
                    break;
            }
        }
        public void IndentSubproject()
        {
            // Indenting makes the previous sibling the new parent, so the first sibling under a
            // parent cannot indent.
            if (CanIndent() == false)
                return;
            string sGUID = GetGUID();
            string sOriginalPeerGuid = QueryPeer(false);
            if (sGUID == sOriginalPeerGuid)
                return;

            if (string.IsNullOrEmpty(sOriginalPeerGuid))
                return;

            SubprojectSet PeerSubprojectSet = GetSubprojectSet(sOriginalPeerGuid, false);
            if (PeerSubprojectSet != null)
            {
                // Set parent will call reorder, so no need to do that here
                SetParentId(PeerSubprojectSet.GetGUID()); 
            }
        }
        public void OutdentSubproject()
        {
            // Outdenting makes the grandparent the new parent; when the parent is at the top
            // level, its empty ParentUID makes this record a top-level one.
            if (CanOutdent() == false)
                return;
            SubprojectSet ParentSubprojectSet = GetParentSet();
            if (ParentSubprojectSet == null)
                return;
            string sParentParentId = ParentSubprojectSet.GetParentId();
            SetParentId(sParentParentId);
        }

        /// <summary>
        /// Has the same conditions as CanMoveUp, since indenting needs a loadable previous sibling.
        /// </summary>
        public bool CanIndent()
        {
            string sGUID = GetGUID();
            string sOriginalPeerGuid = QueryPeer(false);
            if (sGUID == sOriginalPeerGuid)
                return false;

            if (string.IsNullOrEmpty(sOriginalPeerGuid))
                return false;

            return (GetSubprojectSet(sOriginalPeerGuid, false) != null);
        }
        public bool CanOutdent()
        {
            // Only a record with a loadable parent can be outdented.
            if (GetParentSet() == null)
                return false;
            return true;
        }

        public string GetOrderAsString()
        {
            return GetValue("Order");
        }
        public int GetOrder()
        {
            // Order as an integer through Globals.StringToLong.
            return Globals.StringToLong(GetValue("Order"));
        }
        public void SetOrderUpdate(object obj)
        {
            // Null is ignored. A TreeListItem gives its Value, but the later branches also run,
            // and for any type that is not an UpDownNumericProperty or a string, obj.ToString()
            // sets the final text.
            if (obj == null)
                return;

            string sNumber = obj as string;
            if (obj is TreeListItem)
            {
                sNumber = ((TreeListItem)obj).Value.ToString();
            }
            if (obj is UpDownNumericProperty)
            {
                sNumber = ((UpDownNumericProperty)obj).ToString();
            }
            else if (obj is string)
            {
                sNumber = obj as string;
            }
            else
            {
                sNumber = obj.ToString();
            }
            
            // get old and new numbers
            int iNew = Globals.StringToLong(sNumber);
            int iOrder = GetOrder();

            if (iNew != iOrder)
            {
                // Look up item with that order, see if it exists
                SubprojectSet FindSubprojectSet = new SubprojectSet(this.GlobalVars);
                // Because Order is a project-wide pre-order number, the value asked for may belong
                // to a record that is not a sibling. For siblings A=1 (children at 2 and 3) and
                // B=4, asking B for 1 finds A and swaps them, but asking for 2 finds no sibling
                // and changes nothing.
                FindSubprojectSet.QueryByProjectAndParent(GetProjectId(), GetParentId(), iNew);
                // The swap happens only when exactly one sibling holds the requested number; with
                // none or several, the record keeps its order.
                if (FindSubprojectSet.GetNumRecords() == 1)
                {
                    // Swap the orders between the two subprojects
                    FindSubprojectSet.SetValue("Order", iOrder);
                    FindSubprojectSet.Update();
                    SetValue("Order", iNew);
                    Update();

                    // Reorder the subprojects so they are sequentially matching order
                    ReorderSubprojects();
                }
            }
        }
        public void SetQuotedDurationNoUpdate(double dDuration)
        {
            // Hours become whole seconds: 1.25 hours is stored as 4500.
            int iDur = (int)Math.Round(dDuration * 3600);
            SetValue("QuotedDuration", iDur);
        }

        public void SetQuotedDurationUpdate(object obj)
        {
            // A double is used as given and a string is parsed; any other type stores 0. Only the
            // field is set; no Update is called.
            double dDuration = 0.0;
            if (obj is double)
            {
                dDuration = (double)obj;
            }
            else if (obj is string)
            {
                dDuration = Globals.StringToDouble(obj);
            }
            SetQuotedDurationNoUpdate(dDuration);
        }

        /// <summary>
        /// Returns the percent complete; always 0 for a subproject record.
        /// </summary>
        /// <returns></returns>
        public int GetPercentComplete()
        {
            // GetGanttObject, GetPercentCompleteAsString and the percent-status image all read
            // this value, so they show 0; QueryComputePercentComplete gives the figure computed
            // from tasks.
            return 0;
        }
        /// <summary>
        /// Computes the percent complete from the project tasks of this subproject.
        /// </summary>
        /// <returns></returns>
        public int QueryComputePercentComplete()
        {
            ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(this.GlobalVars);
            return ProjectTaskSet.QueryComputePercentComplete(GetProjectId(), GetGUID());
        }
        public string QueryGanttMilestonesAsJsonString()
        {
            // The milestones of this project and subproject come back as a JSON string, which
            // GetGanttObject stores in MilestonesJson.
            ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(this.GlobalVars);
            return ProjectTaskSet.QueryGanttMilestonesAsJsonString(GetProjectId(), GetGUID());
        }

        public string GetPercentCompleteAsString()
        {
            // Always "0%", since GetPercentComplete returns 0.
            return GetPercentComplete().ToString() + "%";
        }
        public Image GetPercentStatusColumnImage()
        {
            int iPercent = GetPercentComplete();
            // The image is drawn for the fixed 0 percent, with false as the second argument.
            return GetPercentStatusColumnImage(iPercent, false);
        }

        public override object GetGroupTotalValue(DataTable Table, string sProperty)
        {
            // Group totals cover this subproject and all its descendants: QuerySubItems gives the
            // descendants and the record's own GUID is added to them.
            string sProjectId = GetProjectId();

            string sGuid = GetGUID();
            // Now get how many project tasks match this subproject, regardless of their parent subsystem id
            // NOTE : THIS ASSUMES THERE IS A FIELD SubsystemID in ProjectTasks that ALWAYS MATCHES
            SubprojectSet SubprojectSet = new SubprojectSet(this.GlobalVars);
            List<string> IdList = SubprojectSet.QuerySubItems(sGuid, true);
            IdList.Add(sGuid);

            // Now iterate all system projecttasks in group and see if they are children of my project id
            List <BaseDataSet> ProjectTaskSets = new List<BaseDataSet>();
            // Only rows whose recordset is a ProjectTaskSet in the same project (compared without
            // regard to case) and whose subproject id is in the list, matched exactly, are
            // counted. Each task set instance is counted once even if several rows point to it.
            foreach (DataRow Row in Table.Rows)
            {
                BaseDataSet DataSet = GetRecordSetFromDataRow(Row);
                if (DataSet != null)
                {
                    ProjectTaskSet TestProjectTaskSet = DataSet as ProjectTaskSet;
                    if (TestProjectTaskSet != null)
                    {
                        if (string.Compare(TestProjectTaskSet.GetProjectId(), sProjectId, true) == 0)
                        {
                            string sTestSubsystemId = TestProjectTaskSet.GetSubprojectId();
                            if (IdList.IndexOf(sTestSubsystemId) >= 0)
                            {
                                if (ProjectTaskSets.IndexOf(TestProjectTaskSet) < 0)
                                    ProjectTaskSets.Add(TestProjectTaskSet);
                            }
                        }
                    }
                }
            }

            ProjectTaskSet GroupProjectTaskSet = new ProjectTaskSet(this.GlobalVars);
            // The percent is worked out across the collected task sets, as "NN%" text or as a
            // status image; any other property returns null.
            switch (sProperty)
            {
                case "Percent_Property":
                    return GroupProjectTaskSet.CalculatePercentComplete(ProjectTaskSets).ToString() + "%";
                case "PercentStatus_Property":
                    return GetPercentStatusColumnImage(GroupProjectTaskSet.CalculatePercentComplete(ProjectTaskSets), false);
                default:
                    return null;
            }
        }

        /// <summary>
        ///  This duplicates all the subsystems and tasks in this subsystem.
        ///  Selected subsystems are replicated with all their underlying
        ///  selected subsystems and tasks.
        /// !!! Calls itself recursively
        /// </summary>
        /// <param name="sOldProjectID"></param>
        /// <param name="sNewProjectID"></param>
        /// <param name="sOldParentID"></param>
        /// <param name="sNewParentID"></param>
        public void DuplicateSubsystemsAndTasks(string sOldProjectID, string sNewProjectID, string sOldParentID, string sNewParentID, ArrayList OriginalTaskIds, ArrayList NewTaskIds)
        {
            // Selects the subprojects under sOldParentID in the old project. LIKE without
            // wildcards works as an equality test, and an empty parent id also matches NULL, the
            // two ways a top-level row can be stored.
            string sSelect = "";
            sSelect = sSelect + "(ProjectUID LIKE '" + EscapeSqlValue(sOldProjectID) + "')";
            sSelect = sSelect + " AND ";
            sSelect = sSelect + "((ParentUID LIKE '" + EscapeSqlValue(sOldParentID) + "')";
            if (sOldParentID.Length == 0)
            {
                sSelect = sSelect + " OR (ParentUID IS NULL)";
            }
            sSelect = sSelect + ")";

            SelectCommand = new OleDbCommand("SELECT * FROM Subsystems WHERE " + sSelect + "ORDER BY [Order]", Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            DateTime Today;
            Today = new DateTime();
            Today = DateTime.Now;
            string sDateTime = Today.ToShortDateString() + " " + Today.ToLongTimeString();

            DataTable Table = Tables["Subsystems"];
            if (Table == null)
                return;
            if (Table.Rows.Count == 0)
                return;

            // Each copy is created, filled and saved before its tasks and children are copied, so
            // RebuildExtendedName and the recursive call can read the new parent from the
            // database.
            foreach (DataRow OldRow in Table.Rows)
            {
                string sOldGUID = OldRow["GUID"].ToString();
                string sOldName = OldRow["Name"].ToString();

                // Process current subproject
                SubprojectSet ProcessSubprojectSet = new SubprojectSet(this.GlobalVars);
                string sNewGUID = ProcessSubprojectSet.CreateRecord();
                if (sNewGUID.Length > 0)
                {
                    DataTable ProcessTable = ProcessSubprojectSet.Tables["Subsystems"];
                    // ItemArray copies every column from the original row, so Name, Order, Level,
                    // dates and money fields carry over. Both tables come from SELECT * on
                    // Subsystems, so their column layouts match.
                    ProcessTable.Rows[0].ItemArray = OldRow.ItemArray;
                    ProcessTable.Rows[0]["GUID"] = sNewGUID;
                    // Created and Modified get the same timestamp text, which the DataRow converts
                    // to the column's date type.
                    ProcessTable.Rows[0]["Created"] = sDateTime;
                    ProcessTable.Rows[0]["Modified"] = sDateTime;
                    ProcessTable.Rows[0]["ProjectUID"] = sNewProjectID;
                    ProcessTable.Rows[0]["ParentUID"] = sNewParentID;
                    ProcessSubprojectSet.bRebuildChildExtendedNames = true;
                    ProcessSubprojectSet.RebuildExtendedName();
                    ProcessSubprojectSet.Update();

                    // Process all the subproject's tasks
                    ProjectTaskSet ProcessProjectTaskSet = new ProjectTaskSet(this.GlobalVars);
                    // OriginalTaskIds and NewTaskIds collect matching old and new task ids across
                    // the whole recursion; the caller uses the two lists to relink tasks.
                    ProcessProjectTaskSet.DuplicateProjectTasks(sOldProjectID, sNewProjectID, sOldGUID, sNewGUID, OriginalTaskIds, NewTaskIds);

                    // Now do this method on all the recursive child subsystems
                    SubprojectSet SubprojectSet = new SubprojectSet(this.GlobalVars);
                    // The recursion passes the old GUID as the parent to read and the new GUID as
                    // the parent to write, so the copied tree has the same shape as the original.
                    SubprojectSet.DuplicateSubsystemsAndTasks(sOldProjectID, sNewProjectID, sOldGUID, sNewGUID, OriginalTaskIds, NewTaskIds);
                }
            }
        }
        public string DuplicateSubsystem(string sNewName, ArrayList OriginalTaskIds, ArrayList NewTaskIds)
        {
            // Duplicates each loaded row, normally the one current subproject, into the same
            // project and under the same parent. An empty or missing table returns "" without
            // copying.
            DataTable Table = Tables["Subsystems"];
            if (Table == null)
                return "";
            if (Table.Rows.Count == 0)
                return "";

            DateTime Today;
            Today = new DateTime();
            Today = DateTime.Now;
            string sDateTime = Today.ToShortDateString() + " " + Today.ToLongTimeString();

            string sNewGUID = "";

            foreach (DataRow OldRow in Table.Rows)
            {
                string sOldGUID = OldRow["GUID"].ToString();
                string sOldProjectID = OldRow["ProjectUID"].ToString();
                string sOldParentID = OldRow["ParentUID"].ToString();
                string sOldName = OldRow["Name"].ToString();

                // Process current subproject
                SubprojectSet ProcessSubprojectSet = new SubprojectSet(this.GlobalVars);
                sNewGUID = ProcessSubprojectSet.CreateRecord();
                if (sNewGUID.Length > 0)
                {
                    DataTable ProcessTable = ProcessSubprojectSet.Tables["Subsystems"];
                    ProcessTable.Rows[0].ItemArray = OldRow.ItemArray;
                    ProcessTable.Rows[0]["GUID"] = sNewGUID;
                    ProcessTable.Rows[0]["Created"] = sDateTime;
                    ProcessTable.Rows[0]["Modified"] = sDateTime;
                    // With no new name, the copy is named after the first loaded row's name plus "
                    // - copy".
                    ProcessTable.Rows[0]["Name"] = string.IsNullOrEmpty(sNewName) ? Table.Rows[0]["Name"]?.ToString() + " - copy" : sNewName;
                    ProcessSubprojectSet.bRebuildChildExtendedNames = true;
                    ProcessSubprojectSet.RebuildExtendedName();
                    ProcessSubprojectSet.Update();

                    // Process all the subproject's tasks
                    ProjectTaskSet ProcessProjectTaskSet = new ProjectTaskSet(this.GlobalVars);
                    // The old project id is passed as both source and target, so the tasks and
                    // child subprojects are copied within the same project.
                    ProcessProjectTaskSet.DuplicateProjectTasks(sOldProjectID ,sOldProjectID, sOldGUID, sNewGUID, OriginalTaskIds, NewTaskIds);

                    // Now do this method on all the recursive child subsystems
                    SubprojectSet SubprojectSet = new SubprojectSet(this.GlobalVars);
                    SubprojectSet.DuplicateSubsystemsAndTasks(sOldProjectID, sOldProjectID, sOldGUID, sNewGUID, OriginalTaskIds, NewTaskIds);

                    // Reorder the duplicated items
                    SubprojectSet ReorderSubprojectSet = new SubprojectSet(this.GlobalVars);
                    // The copy keeps the original's Order, so the two tie. The reorder sorts ties
                    // by Name, which places the copy next to the original and then renumbers the
                    // whole project.
                    ReorderSubprojectSet.ReorderSubprojects(sOldProjectID);
                }
            }

            // The last GUID created is returned, or "" if no row was duplicated.
            return sNewGUID;

        }

        public string CreateNewSubproject(string sProjectId, string sSubprojectParentId, string sNewName)
        {
            // A project id and a name are required. When a parent id is given, that parent must
            // load and hold a record, or nothing is created and "" is returned.
            if (string.IsNullOrEmpty(sProjectId))
                return "";
            if (string.IsNullOrEmpty(sNewName))
                return "";

            SubprojectSet ParentSubprojectSet = null;
            if (string.IsNullOrEmpty(sSubprojectParentId) == false)
            {
                ParentSubprojectSet = GetSubprojectSet(sSubprojectParentId, true);
                if (ParentSubprojectSet == null || ParentSubprojectSet.HasRecord() == false)
                {
                    return "";
                }
            }
            SubprojectSet NewSubprojectSet = new SubprojectSet(this.GlobalVars);
            string sNewGuid = NewSubprojectSet.CreateRecord();
            NewSubprojectSet.SetValue("ProjectUID", sProjectId);
            // The parent id is stored as passed, so a top-level subproject gets whatever empty
            // value the caller supplied.
            NewSubprojectSet.SetValue("ParentUID", sSubprojectParentId);
            NewSubprojectSet.SetValue("Name", sNewName);
            // A top-level subproject gets Level 0; a child gets its parent's level plus one.
            int iLevel = (ParentSubprojectSet == null ? 0 : ParentSubprojectSet.GetLevel()+1);
            NewSubprojectSet.SetValue("Level", iLevel);

            SubprojectSet TestSubprojectSet = new SubprojectSet(this.GlobalVars);
            int iTestRows = TestSubprojectSet.QueryByProjectAndParent(sProjectId, sSubprojectParentId);
            int iLastOrder = 0;
            if (iTestRows > 0)
            {
                foreach (DataRow TestRow in TestSubprojectSet.Tables[sDbTable].Rows)
                {
                    int iTestOrder;
                    // Order is one more than the largest numeric Order among the future siblings,
                    // with NULL and unparsable values skipped, so the new record goes to the end
                    // of its parent's list. With siblings at 2 and 5 it gets 6. No project-wide
                    // renumbering happens here.
                    if (TestRow["Order"] != DBNull.Value && int.TryParse(TestRow["Order"].ToString(), out iTestOrder) && iTestOrder > iLastOrder)
                    {
                        iLastOrder = iTestOrder;
                    }
                }
            }
            NewSubprojectSet.SetValue("Order", iLastOrder + 1);
            // The path can be built before saving because the parent already exists in the
            // database.
            NewSubprojectSet.bRebuildChildExtendedNames = true;
            NewSubprojectSet.RebuildExtendedName();
            NewSubprojectSet.Update();

            return sNewGuid;
        }

        /// <summary>
        /// Nothing is applied to new rows of this type.
        /// </summary>
        public override void SetNewRowStyle(DataRow NewRow)
        {
        }

        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            // Returns an empty list when no record is loaded.
            List<MenuCmdItem> MenuCmdItems = new List<MenuCmdItem>();
            if (HasRecord() == false)
                return MenuCmdItems;

            // Compared in lower case: when the selected recordset is also a subproject set, the
            // parent project's menu is appended after this one.
            bool bTheSameTable = (SelectedRecordset != null) ? SelectedRecordset.sDbTable.ToLower() == "subsystems" : false;

            MenuCmdItem MenuCmdItem = new MenuCmdItem("Subproject: " + GetName(), Images.RECORD_SUBPROJECT_ENABLED, null, null);
            MenuCmdItem.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));
            MenuCmdItem.Items.Add(new MenuCmdItem("New subproject", Images.ADD, this, typeof(SubprojectSet), (AppContext)null));
            // The Rename, Delete and Duplicate items carry prompts; PerformMenuItem reads the
            // entered value from MenuCmdItem.Prompt. Delete uses a yes/no prompt with a second
            // verification.
            MenuCmdItem.Items.Add(new MenuCmdItem("Rename", null, SelectedRecordset, this,
                Prompt.PromptForValue("Rename Subproject", "Enter a new name to proceed.", GetName())));
            MenuCmdItem.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, Prompt.YesNoWithDoubleVerification("Delete Subproject", "Are you sure you want to delete the subproject?\r\n    " + GetName() + "\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?", Prompt.sDoubleVerifyYES)));
            MenuCmdItem.Items.Add(new MenuCmdItem("Duplicate + Tasks", null, SelectedRecordset, this,
                Prompt.PromptForValue("Duplicate Subproject + Tasks", "Are you sure you want to duplicate this subproject?\r\nEnter a new name to proceed.", GetName() + " - Copy")));
            MenuCmdItem.Items.Add(new MenuCmdItem("-", "", null, null));
            // PerformMenuItem matches these items by substring, so "> Indent" and "˄ Move up"
            // reach IndentSubproject and MoveSubprojectUp. Changing the item text means changing
            // the matching there as well.
            MenuCmdItem.Items.Add(new MenuCmdItem("> Indent", null, SelectedRecordset, this));
            MenuCmdItem.Items.Add(new MenuCmdItem("< Outdent", null, SelectedRecordset, this));
            MenuCmdItem.Items.Add(new MenuCmdItem("-", "", null, null));
            MenuCmdItem.Items.Add(new MenuCmdItem("˄ Move up", null, SelectedRecordset, this));
            MenuCmdItem.Items.Add(new MenuCmdItem("˅ Move down", null, SelectedRecordset, this));

            MenuCmdItems.Add(MenuCmdItem);

            if (bTheSameTable)
            {
                ProjectSet ProjectSet = GetProjectSet(GetValue("ProjectUID"), false);
                if (ProjectSet != null)
                {
                    List<MenuCmdItem> ProjectCmdItems = ProjectSet.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
                    MenuCmdItems.AddRange(ProjectCmdItems);
                }
            }

            // Another root menu
            List<MenuCmdItem> SubTypeMenu = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            // Any base menu items follow after a separator.
            if (SubTypeMenu != null && SubTypeMenu.Count > 0)
            {
                MenuCmdItems.Add(new MenuCmdItem("-", "", null, null));
                MenuCmdItems.AddRange(SubTypeMenu);
            }

            return MenuCmdItems;
        }
        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext,
            out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            // sNewRecordId defaults to this record's GUID, so only the duplicate branch and the
            // base fallback report a different record.
            PostProcessMenuCmdItem = null;
            sNewRecordId = GetGUID();
            string sGuid = GetGUID();
            string sItemName = GetName();
            // "Duplicate + Tasks" and "Rename" are matched by exact text; the other actions use
            // Contains.
            if (sMenuText == "Duplicate + Tasks")
            {
                // Reset values
                if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue) == false)
                {
                    // Without an entered value, sItemName stays as the current name; because that
                    // name is not empty, DuplicateSubsystem then uses it as is and does not add "
                    // - copy".
                    sItemName = MenuCmdItem.Prompt.sValue;
                }

                ArrayList OriginalTaskIds = new ArrayList();
                ArrayList NewTaskIds = new ArrayList();
                sNewRecordId = DuplicateSubsystem(sItemName, OriginalTaskIds, NewTaskIds);

                // Now we need to traverse all the external gantt bars and see that if the original id was in the
                // id list, it is updated to the new id
                ProjectTaskSet ReplaceTaskSet = new ProjectTaskSet(this.GlobalVars);
                // The parallel lists map each copied task's old id to its new one, and
                // ReplaceTaskLinkIds changes links that point at an old id to point at the new
                // one.
                ReplaceTaskSet.ReplaceTaskLinkIds(OriginalTaskIds, NewTaskIds);
            }
            else if (sMenuText == "Rename")
            {
                if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue) == false)
                {
                    sItemName = MenuCmdItem.Prompt.sValue;
                }
                // SetName changes the in-memory name and sets the cascade flag; this branch does
                // not call Update.
                SetName(sItemName);
            }
            else if (sMenuText.Contains("Indent") == true)
            {
                IndentSubproject();
            }
            else if (sMenuText.Contains("Outdent") == true)
            {
                OutdentSubproject();
            }
            else if (sMenuText.Contains("Move up") == true)
            {
                MoveSubprojectUp();
            }
            else if (sMenuText.Contains("Move down") == true)
            {
                MoveSubprojectDown();
            }
            else
            {
                base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
            }
        }


        public override void Paste(BaseDataSet Recordset, ref List<string> PastedRecordIds)
        {
            // Null recordsets and records without a GUID are ignored; a recordset that is neither
            // a ProjectTaskSet nor a TaskSet is not handled.
            if (Recordset == null)
                return;

            string sRecordId = Recordset.GetGUID();
            if (string.IsNullOrEmpty(sRecordId))
                return;

            // Check the tasks
            ProjectTaskSet ProjectTaskSet = Recordset as ProjectTaskSet;
            if (ProjectTaskSet != null)
            {
                string sTestProjectId = ProjectTaskSet.GetProjectId();
                string sTestSubprojectId = ProjectTaskSet.GetSubprojectId();
                // A project task pasted back into the subproject it came from gets a unique name
                // from QueryUniqueName; the ids are compared as exact strings.
                if ((sTestProjectId == GetProjectId()) && (sTestSubprojectId == GetGUID()))
                {
                    ProjectTaskSet.SetName(ProjectTaskSet.QueryUniqueName(ProjectTaskSet.GetName()));
                }

                // Now make a call through the project
                ProjectSet ProjectSet = GetProjectSet();
                // The task is assigned to this subproject first, and the parent project's Paste
                // does the rest; when no project can be loaded, the task is not passed on.
                ProjectTaskSet.SetSubprojectId(GetGUID());
                if (ProjectSet != null)
                    ProjectSet.Paste(ProjectTaskSet, ref PastedRecordIds);
            }

            TaskSet TaskSet = Recordset as TaskSet;
            if (TaskSet != null)
            {
                // Plain tasks are moved to this record's project and subproject, saved at once,
                // and their id is added to PastedRecordIds.
                TaskSet.SetProjectId(GetProjectId());
                TaskSet.SetSubprojectId(GetGUID());
                TaskSet.Update();
                PastedRecordIds.Add(sRecordId);
            }
        }

        public override void CopyValuesFromRecordset( BaseDataSet SrcRecordset)
        {
            // Only ProjectUID is copied: a ProjectSet gives its own GUID, while subproject,
            // project-task and task recordsets give their project id. Other types, or an empty id,
            // leave the record unchanged.
            if (SrcRecordset == null)
                return;

            string sProjectId = "";
            if (SrcRecordset is ProjectSet)
            {
                sProjectId = SrcRecordset.GetGUID();
            }
            else if (SrcRecordset is SubprojectSet)
            {
                sProjectId = (SrcRecordset as SubprojectSet).GetProjectId();
            }
            else if (SrcRecordset is ProjectTaskSet)
            {
                sProjectId = (SrcRecordset as ProjectTaskSet).GetProjectId();
            }
            else if (SrcRecordset is TaskSet)
            {
                sProjectId = (SrcRecordset as TaskSet).GetProjectId();
            }

            if (string.IsNullOrEmpty(sProjectId) == false)
            {
                SetValue("ProjectUID", sProjectId);
            }
        }

        public override void CopyValuesFromDisplayOptions(BaseDisplayOptions DisplayOptions)
        {
            if (DisplayOptions == null)
                return;
            // The Projects filter value, when set, becomes the new record's ProjectUID.
            string sProjectId = DisplayOptions.GetFilterValue("Projects");
            if (string.IsNullOrEmpty(sProjectId) == false)
            {
                SetValue("ProjectUID", sProjectId);
            }
        }

        public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
        {
            // The clauses are appended to sWhere in turn, each by reference.
            string sWhere = "";

            // Just remove filter and return with empty sWhere
            string sRemoveFilterCombo = DisplayOptions.GetFilterValue("Remove filter");
            // Choosing "Unfiltered" returns an empty clause before any condition is added,
            // including the user-assignment restriction at the end.
            if (string.IsNullOrEmpty(sRemoveFilterCombo) == false && string.Compare(sRemoveFilterCombo, "Unfiltered", true) == 0)
                return "";

            DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Created"), "Subsystems.Created", ref sWhere);

            
            // Projects
            AddProjectWhereClause(DisplayOptions.GetFilterValue("Projects"), "Subsystems.ProjectUID", ref sWhere);

            // Subprojects
            AddSubprojectWhereClause(DisplayOptions.GetFilterValue("Subprojects"), "Subsystems.GUID", ref sWhere);
            
            // Clients
            AddClientWhereClause(DisplayOptions.GetFilterValue("Clients"), "Projects.ClientID", ref sWhere);

            // Active
            AddActiveWhereClause(DisplayOptions.GetFilterValue("Active"), "Subsystems.Active", ref sWhere);

            AddItemNameWhereClause(DisplayOptions.GetFilterValue("Item name"), "Subsystems.[Name]", ref sWhere);

            // Logged in user assignments
            AddLoginUserProjectAssignmentsWhereClause(ref sWhere);
            
            return sWhere;
        }
        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            // Default sort is project name, then Order, then Name, so rows come grouped by project
            // in tree order; InsertProjectRows depends on that grouping.
            GridColumns Columns = base.InitializeGridColumns(Options);

            // Default sort
            Columns.sSortDbColumn = "Projects.[Name], Subsystems.[Order], Subsystems.[Name]";
            Columns.bSortAscending = true;
            sDbNameColumn = "Name";

            return Columns;
        }
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            List<GridColumn> Columns = CreateGridColumnsFromPropertyDescriptors();

            GridColumn AttachColumn = FindGridColumnByDbName(Columns, "Subsystems.Attachments");
            if (AttachColumn != null)
            {
                // The attachments column is sorted on its first 25 characters, using LEFT when
                // bMsAccess is set and SUBSTRING otherwise.
                AttachColumn.sDbSqlOrderBy = this.GlobalVars.bMsAccess == true ? "LEFT(Subsystems.Attachments, 25)" : "SUBSTRING(Subsystems.Attachments, 1, 25)";
            }

            GridColumn AssignColumn = FindGridColumnByDbName(Columns, "Assign_Property");
            if (AssignColumn != null)
            {
                // The assign column has no database column behind it, so sorting is turned off.
                AssignColumn.bCanSortBy = false;
            }

            // The two sparkline columns show images built in GetPropertyObjectValue over 7 and 30
            // days; images cannot be sorted.
            GridColumn Sparkline7 = AddGridColumn(ref Columns, "Sparkline7_Property", "7-day", "", GridColumn.GRID_TOTAL.GT_NONE);
            Sparkline7.ValueType = typeof(Image);
            Sparkline7.ColmType = GridColumn.ColumnType.Image;
            Sparkline7.bCanSortBy = false;

            GridColumn Sparkline30 = AddGridColumn(ref Columns, "Sparkline30_Property", "30-day", "", GridColumn.GRID_TOTAL.GT_NONE);
            Sparkline30.ValueType = typeof(Image);
            Sparkline30.ColmType = GridColumn.ColumnType.Image;
            Sparkline30.bCanSortBy = false;

            return Columns;
        }

        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            // The base defaults come first, then Name, Description and Active.
            List<GridColumn> Columns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);
            FindAndAddGridColumnByDbColumn(AllGridColumns, Columns, "Name_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, Columns, "Subsystems.Description");
            FindAndAddGridColumnByDbColumn(AllGridColumns, Columns, "Subsystems.Active");
            return Columns;
        }

        public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect)
        {
            // ProjectUID is always added to the select so InsertProjectRows can group rows by
            // project; it is hidden again in the grid settings.
            sSelect = sSelect + ",\r\n    Subsystems.ProjectUID";
        }
        public override List<string> GetJoinsList()
        {
            // A LEFT OUTER JOIN keeps subprojects whose project row is missing, and gives the sort
            // and filters access to Projects.Name and Projects.ClientID.
            return new List<string>()
            {
                "LEFT OUTER JOIN Projects ON (Subsystems.ProjectUID = Projects.GUID)"
            };
        }

        public override string GetDbColumnFromProperty(string sProperty)
        {
            // Name_Property and Attachments_Property are qualified with the table name, since the
            // joined Projects table has columns with the same names.
            switch (sProperty)
            {
                case "Name_Property":
                    return "Subsystems.Name";
                case "Attachments_Property":
                    return "Subsystems.Attachments";
                default:
                    return base.GetDbColumnFromProperty(sProperty);
            }
        }

        public override void GetHiddenGroupColumns(out ArrayList HiddenColumns, bool bGroupRecords, bool bTotalsAtTop)
        {
            // The qualified column name is hidden in grouped views.
            HiddenColumns = new ArrayList();
            HiddenColumns.Add("Subsystems.ProjectUID");
        }
        public override DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
        {
            DataGridViewAttributes Atts = base.GetDataGridViewAttributes(bGroupRecords, bTotalsAtTop);
            // Both the qualified and the plain name are hidden, covering either form of the column
            // name.
            Atts.HiddenColumns.Add("Subsystems.ProjectUID");
            Atts.HiddenColumns.Add("ProjectUID");
            return Atts;
        }

        public override void InsertSummaryRows(RecordsetGridDisplayOptions Options)
        {
            // Make all rows for folders hierarchy folder holders
            SetHierarchyRowValues();

            // Insert project rows as needed
            InsertProjectRows();
        }

        private void InsertProjectRows()
        {

            // Only Tables[0] is processed, and the final Clear drops every table before the merged
            // one is added.
            if (Tables == null || Tables.Count == 0)
                return;

            DataTable InputTable = Tables[0];
            // Create a new "merge table" based on the structure of the original table
            DataTable MergeTable = InputTable.Clone();
            // Loop through all the rows in the original table
            string sPreviousProjectID = "---";
            foreach (DataRow Row in InputTable.Rows)
            {
                string sName = Row["Name"].ToString();
                string sGuid = Row["GUID"].ToString();
                string sProjectId = Row["ProjectUID"].ToString();
                // A header row is inserted whenever ProjectUID changes from the row before. The
                // rows must therefore arrive sorted by project, or a project whose rows are split
                // up gets a second header.
                if (sProjectId != sPreviousProjectID)
                {
                    sPreviousProjectID = sProjectId;
                    // Insert a summary row for the project
                    {
                        // A header is added only when the project loads; it carries the project's
                        // GUID, name, image and table, is marked as a summary and group row at
                        // level 0, and holds the ProjectSet object.
                        ProjectSet ProjectSet = GetProjectSet(sProjectId, false);
                        if (ProjectSet != null)
                        {
                            DataRow SummaryRow = MergeTable.NewRow();
                            SummaryRow[BaseDataSet.COL_GUID] = sProjectId;
                            SummaryRow[BaseDataSet.COL_NAME] = ProjectSet.GetName();
                            SummaryRow[BaseDataSet.COL_IMAGENAME] = ProjectSet.GetImageName();
                            SummaryRow[BaseDataSet.COL_SUMMARY] = true;
                            SummaryRow[BaseDataSet.COL_GROUP] = true;
                            SummaryRow[BaseDataSet.COL_ROWHEIGHTMULT] = BaseDataSet.ROWHEIGHTMULT;
                            SummaryRow[BaseDataSet.COL_LEVEL] = 0;
                            SummaryRow[BaseDataSet.COL_DBTABLE] = ProjectSet.sDbTable;
                            SummaryRow[BaseDataSet.COL_RECORDSET] = ProjectSet;
                            MergeTable.Rows.Add(SummaryRow);
                        }
                    }
                }
                // Add original source row to new merge table containing all source rows and new summary rows
                DataRow NewRow = MergeTable.NewRow();
                // The cloned ItemArray gives the new row its own copy of the values, including the
                // hierarchy marks set earlier.
                NewRow.ItemArray = Row.ItemArray.Clone() as object[];
                MergeTable.Rows.Add(NewRow);
            }

            // Clear the original table and add the rows from the merge table
            this.Tables.Clear();
            Tables.Add(MergeTable);
        }



        public void SetHierarchyRowValues()
        {
            if (Tables == null || Tables.Count == 0)
                return;
            // Each row whose subproject loads is marked as a summary and group row at its stored
            // Level plus one and keeps its SubprojectSet object; rows that fail to load are left
            // unchanged.
            foreach (DataRow Row in Tables[0].Rows)
            {
                string sName = Row["Name"].ToString();
                string sGuid = Row["GUID"].ToString();

                // Query this item's identifier, parent identifier
                SubprojectSet SubprojectSet = GetSubprojectSet(sGuid, true);
                if (SubprojectSet != null)
                {
                    int iLevel = SubprojectSet.GetLevel();
                    ++iLevel;

                    // Query if folder has any children
                    SubprojectSet ChildSubprojectSet = new SubprojectSet(this.GlobalVars);
                    ChildSubprojectSet.QueryHasChildren(sGuid);
                    Row[BaseDataSet.COL_LEVEL] = iLevel;
                    Row[BaseDataSet.COL_DBTABLE] = sDbTable;
                    Row[BaseDataSet.COL_RECORDSET] = SubprojectSet;
                    Row[BaseDataSet.COL_SUMMARY] = true;
                    Row[BaseDataSet.COL_GROUP] = true;
                }
            }
        }
        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            // Choice properties return a TreeListItem pairing display text with the stored id, so
            // the combo shows the name and edits write the id back.
            switch (sDbColumn)
            {
                case "Name_Property":
                    return GetName();
                case "Active_Property":
                    return GetActive();
                case "Project_Property":
                    return new TreeListItem(GetProjectName(), GetValue("ProjectUID"));
                case "Manager_Property":
                    return new TreeListItem(GetManagerName(), GetValue("ManagerUID"));
                case "Parent_Property":
                    return new TreeListItem(GetParentNameOrNone(), GetValue("ParentUID"));
                // Reorder and Indent always show a blank action, so choosing Move or Indent is a
                // one-time command, not a stored value.
                case "Reorder_Property":
                    return new TreeListItem(" ", "");
                case "Indent_Property":
                    return new TreeListItem(" ", "");
                case "Order_Property":
                    return new UpDownNumericProperty(GetValue("Order"), "");
                // Estimated hours are shown as the stored seconds divided by 3600.
                case "QuotedDuration_Property":
                    return GetValueAsDouble("QuotedDuration") / 3600;
                case "Percent_Property":
                    return GetPercentCompleteAsString();
                case "PercentStatus_Property":
                    return GetPercentStatusColumnImage();
                case "Sparkline7_Property":
                    return BuildSparklineColumnImage(DisplayOptions, false, 7, 1);
                case "Sparkline30_Property":
                    return BuildSparklineColumnImage(DisplayOptions, false, 30, 1);
                case "Gantt_Property":
                    return BuildGanttValuesJsonString();
                case "Client_Property":
                    return "";
                default:
                    return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
            }
        }
        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            // Each editable property goes to its setter; Completed and Project edits are dropped,
            // since the project is read-only.
            switch (sDbColumn)
            {
                case "Completed_Property":
                    return;
                case "Name_Property":
                    SetNameAsObject(obj);
                    return;
                case "Active_Property":
                    SetActive(obj);
                    return;
                case "Project_Property":
                    return;
                case "Parent_Property":
                    SetParentId(obj);
                    return;
                case "Manager_Property":
                    SetManagerIdUpdate(obj);
                    return;
                case "Reorder_Property":
                    ReorderSubproject(obj);
                    return;
                case "Indent_Property":
                    IndentSubproject(obj);
                    return;
                case "Order_Property":
                    SetOrderUpdate(obj);
                    return;
                case "QuotedDuration_Property":
                    SetQuotedDurationUpdate(obj);
                    return;
                default:
                    base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
                    return;
            }
        }
        public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
        {
            List<TreeListItem> Items = new List<TreeListItem>();

            // These don't get the none or all option
            switch (sDbColumn)
            {
                // The project and manager lists come from the global sets, which are fetched again
                // and kept in GlobalVars; only the manager list includes the none option.
                case "Project_Property":
                    this.GlobalVars.GlobalProjectSet = GetGlobalProjectSet(true);
                    return this.GlobalVars.GlobalProjectSet.GetPropertyComboBoxListChoices("", false, false);
                case "Manager_Property":
                    this.GlobalVars.GlobalUserSet = GetGlobalUserSet(true);
                    return this.GlobalVars.GlobalUserSet.GetPropertyComboBoxListChoices("", false, true);
                // Parent choices are all subprojects of this record's project, plus the none
                // option, which SetParentId turns into the top level.
                case "Parent_Property":
                    string sProjectId = GetValue("ProjectUID");
                    SubprojectSet SubprojectSet = new SubprojectSet(this.GlobalVars);
                    int nRows = SubprojectSet.QueryByProject(sProjectId);
                    return SubprojectSet.GetPropertyComboBoxListChoices("", false, true);
                case "Reorder_Property":
                    return GetReorderChoices();
                case "Indent_Property":
                    return GetIndentChoices();
            }

            // For other columns the optional "all" and "none" items come first, followed by the
            // subprojects as a tree starting at the top level (empty parent, level 0).
            if (bAddAllOption)
            {
                // This is the option
                TreeListItem ListItem = new TreeListItem(sAllItems, sAllItems, GetImage(""), 0);
                Items.Add(ListItem);
            }

            if (bAddNoneOption)
            {
                // This is the option
                TreeListItem ListItem = new TreeListItem(sNoItems, sNoItems, GetImage(""), 0);
                Items.Add(ListItem);
            }

            // Now add the DB included values
            AddTreeListItemsByParent(ref Items, "", 0);

            return new TypeConverter.StandardValuesCollection(Items);
        }

        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            // Adds this type's properties to the base list, grouped by CategorySorterAttribute
            // into six numbered categories and ordered within each by PropertyOrderAttribute.
            List<RecordsetPropertyDescriptor> PropertyDescriptors = base.GetPropertyDescriptors();

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Name", "Name_Property",
                            new Attribute[] {
                                new CategorySorterAttribute("Name and Description", 1, 6),
                                new DescriptionAttribute("Job name"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(1) }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Project code", "Subsystems.ProjectCode",
                new Attribute[] {
                                new CategorySorterAttribute("Name and Description", 1, 6),
                                new DescriptionAttribute("Job identifier"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(2) }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Description", "Subsystems.Description",
                new Attribute[] {
                                new CategorySorterAttribute("Name and Description", 1, 6),
                                new DescriptionAttribute("About this job"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(3) }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Assign to users", "Assign_Property",
                new Attribute[] {
                                new CategorySorterAttribute("Name and Description", 1, 6),
                                new DescriptionAttribute("Which users can see and use this item"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(4) }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Active", "Active_Property",
                new Attribute[] {
                                new CategorySorterAttribute("Subproject information", 2, 6),
                                new DescriptionAttribute("Is the job in progress"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(1),
                                new ColumnValueTypeAttribute(typeof(bool)),
                                new TypeConverterAttribute(typeof(YesNoConverter)) }));

            // The project is read-only here, matching SetPropertyObjectValue, which ignores
            // Project_Property edits.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Project", "Project_Property",
                new Attribute[] {
                                new CategorySorterAttribute("Subproject information", 2, 6),
                                new DescriptionAttribute("Parent project"),
                                new BrowsableAttribute(true),
                                new ReadOnlyAttribute(true),
                                new PropertyOrderAttribute(2) }));

            // Read-only because the extended name is rebuilt from the parent chain whenever the
            // name or parent changes.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Extended name", "ExtendedName",
                new Attribute[] {
                                new CategorySorterAttribute("Subproject information", 2, 6),
                                new DescriptionAttribute("Long name that includes parent levels"),
                                new BrowsableAttribute(true),
                                new ReadOnlyAttribute(true),
                                new PropertyOrderAttribute(3) }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Project manager", "Manager_Property",
                new Attribute[] {
                                new CategorySorterAttribute("Subproject information", 2, 6),
                                new DescriptionAttribute("Employee responsible for this project"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(5) }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Parent", "Parent_Property",
                new Attribute[] {
                                new CategorySorterAttribute("Display order", 3, 6),
                                new DescriptionAttribute("Hierarchy of nested subprojects"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(1) }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Reorder", "Reorder_Property",
                new Attribute[] {
                                new CategorySorterAttribute("Display order", 3, 6),
                                new DescriptionAttribute("Move up and down in the sequence"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(2) }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Indent", "Indent_Property",
                new Attribute[] {
                                new CategorySorterAttribute("Display order", 3, 6),
                                new DescriptionAttribute("Indent or outdent in hierarchy"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(3) }));

            // Order and Level are read-only because ReorderSubprojects and SetParentId maintain
            // them; Order changes go through SetOrderUpdate and the move actions.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Order", "Order_Property",
                new Attribute[] {
                                new CategorySorterAttribute("Display order", 3, 6),
                                new DescriptionAttribute("Sequence to display subproject"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(4),
                                new ReadOnlyAttribute(true) }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Level", "Level",
                new Attribute[] {
                                new CategorySorterAttribute("Display order", 3, 6),
                                new DescriptionAttribute("Nested sub-project level"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(5),
                                new ReadOnlyAttribute(true) }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Status", "Status",
                new Attribute[] {
                                new CategorySorterAttribute("Project status", 4, 6),
                                new DescriptionAttribute("Current condition of this job"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(1) }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Priority", "Priority",
                new Attribute[] {
                                new CategorySorterAttribute("Project status", 4, 6),
                                new DescriptionAttribute("Importance of this job"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(2) }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Start date", "StartDate",
                new Attribute[] {
                                new CategorySorterAttribute("Project status", 4, 6),
                                new DescriptionAttribute("When the job is to start"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(3) }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Finish date", "FinishDate",
                new Attribute[] {
                                new CategorySorterAttribute("Project status", 4, 6),
                                new DescriptionAttribute("When the job is to finish"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(4) }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Launch date", "LaunchDate",
                new Attribute[] {
                                new CategorySorterAttribute("Project status", 4, 6),
                                new DescriptionAttribute("When the job is to be available to customers"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(5) }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Qty", "Qty",
                new Attribute[] {
                                new CategorySorterAttribute("Project status", 4, 6),
                                new DescriptionAttribute("How many items should be produced"),
                                new BrowsableAttribute(true) ,
                                new PropertyOrderAttribute(6), new FormattedDoubleFormatString("F2"), new TypeConverterAttribute(typeof(FormattedDoubleConverter)), new PropertyKindFilterListAttribute( new ArrayList() {PROP_FILTER_ADVANCED}) }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Qty built", "QtyBuilt",
                new Attribute[] {
                                new CategorySorterAttribute("Project status", 4, 6),
                                new DescriptionAttribute("How many items were actually built"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(7), new FormattedDoubleFormatString("F2"), new TypeConverterAttribute(typeof(FormattedDoubleConverter)), new PropertyKindFilterListAttribute(new ArrayList() { PROP_FILTER_ADVANCED })}));

            // Edits the hours view of QuotedDuration, so values are converted between hours and
            // stored seconds in both directions.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Estimated hours", "QuotedDuration_Property",
                new Attribute[] {
                                new CategorySorterAttribute("Budget", 5, 6),
                                new DescriptionAttribute("How many hours should this project take"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(1), new FormattedDoubleFormatString("F2"), new TypeConverterAttribute(typeof(FormattedDoubleConverter)), new PropertyKindFilterListAttribute(new ArrayList() { PROP_FILTER_ADVANCED })}));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Estimated expenses", "Subsystems.EstExpenses",
                new Attribute[] {
                                new CategorySorterAttribute("Budget", 5, 6),
                                new DescriptionAttribute("How much should the project cost"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(2), new FormattedDoubleFormatString("F2"), new TypeConverterAttribute(typeof(FormattedDoubleConverter)), new PropertyKindFilterListAttribute(new ArrayList() { PROP_FILTER_ADVANCED })}));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Estimated cost", "Subsystems.QuotedCost",
                new Attribute[] {
                                new CategorySorterAttribute("Budget", 5, 6),
                                new DescriptionAttribute("How much should the project cost"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(3), new FormattedDoubleFormatString("F2"), new TypeConverterAttribute(typeof(FormattedDoubleConverter)), new PropertyKindFilterListAttribute(new ArrayList() { PROP_FILTER_ADVANCED })}));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Estimation date", "Subsystems.QuotedDate",
                new Attribute[] {
                                new CategorySorterAttribute("Budget", 5, 6),
                                new DescriptionAttribute("When the job was estimated"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(4) }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Text 1", "Subsystems.UserText1",
                new Attribute[] {
                                new CategorySorterAttribute("Extras", 6, 6),
                                new DescriptionAttribute("Additional information"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(1) }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Text 2", "Subsystems.UserText2",
                new Attribute[] {
                                new CategorySorterAttribute("Extras", 6, 6),
                                new DescriptionAttribute("Additional information"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(2) }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Text 3", "Subsystems.UserText3",
                new Attribute[] {
                                new CategorySorterAttribute("Extras", 6, 6),
                                new DescriptionAttribute("Additional information"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(3) }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "PO", "Subsystems.PO",
                new Attribute[] {
                                new CategorySorterAttribute("Extras", 6, 6),
                                new DescriptionAttribute("Purchase order for this job"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(4) }));


            // The attachments property uses the shared column name constant as its display name
            // and maps to Subsystems.Attachments through GetDbColumnFromProperty.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, BaseDataSet.COL_ATTACHMENTS, "Attachments_Property",
                new Attribute[] {
                                new CategorySorterAttribute("Extras", 6, 6),
                                new DescriptionAttribute("Files associated with this job"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(5) }));

            return PropertyDescriptors;
        }
    }
}
