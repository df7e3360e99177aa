/*
 * Materials records (items used on a job, with quantity, used, remaining and cost figures) are
 * kept in the "Materials" table through BaseDataSet. The constructor sets the table, display and
 * permission settings and wires OleDb select, insert, update and delete commands to the shared
 * DataAdapter. The query methods swap in a filtered SELECT, call Fill and return the row count of
 * the "Materials" table. UpdateMspIds loads one record in a separate instance and writes new task
 * and resource ids back.
 */
using System;

namespace cysafen
{
    public class MaterialSet : BaseDataSet
    {
        // Constructor
        public MaterialSet(GlobalVars gv) : base(gv)
        {
            // Table name, quoted name column and end-time column, set here for the base class to
            // use.
            sDbTable = "Materials";
            sDbNameColumn = "[Name]";
            sDbEndColumn = "EndTime";

            sImageName = Images.RECORD_INVENTORY_ENABLED;
            sDisplayName = "Materials";
            sDisplayNamePlural = "Materials";
            sDisplayDesc = "Inventory or items used on a job";
            sValueLabel = "Used";

            // The properties action is not limited to administrators; a user needs the
            // UserSet.UR_VIEW_PT right instead.
            bUIActionPropertiesRequiresAdmin = false;
            nUIActionPropertiesRequiresRight = UserSet.UR_VIEW_PT;

            // Default query loads every material sorted by name; the query methods below replace
            // this command, so later Fill calls on this instance use their filter and have no
            // ORDER BY.
            SelectCommand = new System.Data.OleDb.OleDbCommand("SELECT * FROM Materials ORDER BY [Name]", Connection);
            SelectCommand.CommandTimeout = 30;
            DataAdapter.SelectCommand = SelectCommand;

            // OleDb binds '?' placeholders by position, not by name, so the parameters added below
            // must stay in the same order as the SET list, with GUID last for the WHERE clause.
            UpdateCommand = new System.Data.OleDb.OleDbCommand("UPDATE Materials SET Created = ?, Modified = ?, [Name] = ?, Notes = ?, UserID = ?, ResourceID = ?, ProjectID = ?, ProjectTaskID = ?, MSProjectTaskID = ?, Quantity = ?, Used = ?, Remaining = ?, CostEach = ?, TotalCost = ? WHERE (GUID = ?)", Connection);
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Created", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Created"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Modified", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Name", System.Data.OleDb.OleDbType.VarWChar, 255, "Name"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Notes", System.Data.OleDb.OleDbType.VarWChar, 1073741823, "Notes"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("UserID", System.Data.OleDb.OleDbType.VarWChar, 255, "UserID"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ResourceID", System.Data.OleDb.OleDbType.VarWChar, 255, "ResourceID"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ProjectID", System.Data.OleDb.OleDbType.VarWChar, 255, "ProjectID"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ProjectTaskID", System.Data.OleDb.OleDbType.VarWChar, 255, "ProjectTaskID"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("MSProjectTaskID", System.Data.OleDb.OleDbType.VarWChar, 255, "MSProjectTaskID"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Quantity", System.Data.OleDb.OleDbType.Integer, 4, "Quantity"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Used", System.Data.OleDb.OleDbType.Integer, 4, "Used"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Remaining", System.Data.OleDb.OleDbType.Integer, 4, "Remaining"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("CostEach", System.Data.OleDb.OleDbType.Currency, 8, "CostEach"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("TotalCost", System.Data.OleDb.OleDbType.Currency, 8, "TotalCost"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID", System.Data.OleDb.OleDbType.VarWChar, 255, "GUID"));

            // GUID comes first here, unlike in UPDATE, because the parameter order must follow
            // this column list one for one.
            InsertCommand = new System.Data.OleDb.OleDbCommand("INSERT INTO Materials ([GUID], [Created], [Modified], [Name], [Notes], [UserID], [ResourceID], [ProjectID], [ProjectTaskID], [MSProjectTaskID], [Quantity], [Used], [Remaining], [CostEach], [TotalCost]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID", System.Data.OleDb.OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Created", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Modified", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Name", System.Data.OleDb.OleDbType.VarWChar, 255, "Name"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Notes", System.Data.OleDb.OleDbType.VarWChar, 1073741823, "Notes"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("UserID", System.Data.OleDb.OleDbType.VarWChar, 255, "UserID"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ResourceID", System.Data.OleDb.OleDbType.VarWChar, 255, "ResourceID"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ProjectID", System.Data.OleDb.OleDbType.VarWChar, 255, "ProjectID"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ProjectTaskID", System.Data.OleDb.OleDbType.VarWChar, 255, "ProjectTaskID"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("MSProjectTaskID", System.Data.OleDb.OleDbType.VarWChar, 255, "MSProjectTaskID"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Quantity", System.Data.OleDb.OleDbType.Integer, 4, "Quantity"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Used", System.Data.OleDb.OleDbType.Integer, 4, "Used"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Remaining", System.Data.OleDb.OleDbType.Integer, 4, "Remaining"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("CostEach", System.Data.OleDb.OleDbType.Currency, 8, "CostEach"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("TotalCost", System.Data.OleDb.OleDbType.Currency, 8, "TotalCost"));

            // Rows are deleted by GUID alone, the same key the UPDATE uses.
            DeleteCommand = new System.Data.OleDb.OleDbCommand("DELETE FROM Materials WHERE ([GUID] = ?)", Connection);
            DeleteCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID", System.Data.OleDb.OleDbType.VarWChar, 255, "GUID"));

            // The three write commands are attached only after all their parameters are built.
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }
        //-----------------------------------------------------------------------
        protected override BaseDataSet CreateInstance()
        {
            // Gives the base class a fresh MaterialSet that shares the same GlobalVars.
            return (new MaterialSet(GlobalVars));
        }
        //-----------------------------------------------------------------------
        public override void AfterFill()
        {
            // Nothing is added after filling; the base behaviour runs unchanged.
            base.AfterFill();
        }
        //-----------------------------------------------------------------------
        public override void InitRowEnd(ref System.Data.DataRow NewRow)
        {
            // The base class initialises the row first; the five numeric columns below are then
            // set to zero.
            base.InitRowEnd(ref NewRow);

            // The zeros are given as strings and assigned to the row's columns, so a new material
            // starts with no quantity, usage or cost.
            NewRow["Quantity"] = "0";
            NewRow["Used"] = "0";
            NewRow["Remaining"] = "0";
            NewRow["CostEach"] = "0";
            NewRow["TotalCost"] = "0";
        }
        //-----------------------------------------------------------------------
        public int QueryModifiedAfter(DateTime Date, string sProjectId)
        {
            string sCommand = "";
            // The date goes into the SQL text as a literal built by
            // Globals.BuildSQLQueryDateTimeString, while the project id below is passed as a
            // parameter.
            sCommand += "Modified > " + Globals.BuildSQLQueryDateTimeString(GlobalVars, Date, true);
            // A null or empty project id drops the project filter, so every material modified
            // after the date is returned.
            bool bHasProject = sProjectId != null && sProjectId.Length > 0;
            if (bHasProject)
            {
                sCommand += " AND ProjectID = ?";
            }

            // Replaces this instance's SelectCommand, so the constructor's sorted query is no
            // longer in use here.
            SelectCommand = new System.Data.OleDb.OleDbCommand("SELECT * FROM Materials WHERE " + sCommand, Connection);
            if (bHasProject)
            {
                // The single parameter lines up with the one '?' added above; it is only added
                // when that placeholder exists.
                SelectCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ProjectID", System.Data.OleDb.OleDbType.VarWChar, 255)).Value = sProjectId;
            }
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            // Returns 0 when no "Materials" table exists after Fill; otherwise the table's row
            // count.
            int nCount = 0;
            System.Data.DataTable dataTable = Tables["Materials"];
            if (dataTable != null)
            {
                nCount = dataTable.Rows.Count;
            }

            return nCount;
        }
        //-----------------------------------------------------------------------
        public int QueryByTaskInfo(string sProjectId, string sMSTaskId, string sResourceId, string sResourceName)
        {
            string sCommand = "";
            // All three conditions must match; a material tied to the same task but a different
            // resource is not returned.
            sCommand += "ProjectID = ?";
            sCommand += " AND ";
            sCommand += "MSProjectTaskID = ?";
            sCommand += " AND ";
            sCommand += "ResourceID = ?";

            SelectCommand = new System.Data.OleDb.OleDbCommand("SELECT * FROM Materials WHERE " + sCommand, Connection);
            // A null id is sent as an empty string, so it matches only rows whose column holds an
            // empty string, not rows where it is NULL.
            SelectCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ProjectID", System.Data.OleDb.OleDbType.VarWChar, 255)).Value = (object)sProjectId ?? "";
            SelectCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("MSProjectTaskID", System.Data.OleDb.OleDbType.VarWChar, 255)).Value = (object)sMSTaskId ?? "";
            SelectCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ResourceID", System.Data.OleDb.OleDbType.VarWChar, 255)).Value = (object)sResourceId ?? "";
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            // Counts the rows of the "Materials" table after Fill, or 0 if there is no such table.
            int nCount = 0;
            System.Data.DataTable dataTable = Tables["Materials"];
            if (dataTable != null)
            {
                nCount = dataTable.Rows.Count;
            }

            return nCount;
        }
        //-----------------------------------------------------------------------
        public void UpdateMspIds(string sMaterialId, string sMSTaskId, string sResourceId)
        {
            // A separate instance is used, so this set's loaded rows and SelectCommand are left
            // untouched by the lookup.
            MaterialSet materials = new MaterialSet(GlobalVars);
            // The write happens only when QueryById returns exactly 1; for 0 or more than one
            // match the call does nothing.
            if (materials.QueryById(sMaterialId) == 1)
            {
                materials.SetValue("MSProjectTaskID", sMSTaskId);
                materials.SetValue("ResourceID", sResourceId);
                // The new instance carries the UPDATE command built in its constructor, keyed on
                // GUID.
                materials.Update();
            }
        }
    }
}
