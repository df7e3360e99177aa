/*
 * Maps the Milestones table onto an OleDb-backed data set for billing milestones. The constructor
 * wires select, insert, update and delete commands whose positional parameters bind to named
 * DataRow columns, and the rest of the class reads and edits the current row through GetValue and
 * SetValue. Property-grid edits arrive as "_Property" pseudo-columns and go to setters that
 * resolve project, client and subproject IDs by ID or by name; a project change also pulls in that
 * project's client and clears the subproject. Invoice helpers turn the billing type code (0
 * percentage, 1 fixed, 2 date range) into an amount or a date range. The grid, filter, join and
 * menu overrides plug the table into the shared record-list views, and
 * QueryUpcomingProjectMilestones replaces the adapter's select command, so later Fill calls on
 * that instance use the filtered query.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;

namespace cysafen
{
    /// <summary>
    /// Milestone
    /// </summary>
    public class MilestoneSet : BaseDataSet
    {
		public const string NOMILESTONE = "[Do not calculate Milestone]";

		/// <summary>
		/// Sets the table metadata that the base class uses for naming, ordering and display, then
		/// builds the four adapter commands on the shared Connection. Each parameter is created
		/// with a source column name, so the adapter fills it from the matching DataRow column when
		/// Update runs.
		/// </summary>
		public MilestoneSet( GlobalVars gv )
			: base( gv )
		{
			// Later code builds SQL from sDbTable (QueryUpcomingProjectMilestones) and looks up
			// Tables[sDbTable], so this name must match both the database table and the DataTable
			// that Fill creates.
			sDbTable = "Milestones";
			sDbNameColumn = "[Name]";
            sImageName = Images.RECORD_INVOICE_ENABLED;
            sDisplayName = "Billing milestone";
            sDisplayDesc = "Billing milestones for client invoices";
            sDbOrderBy = "Milestones.[Name]";

            // Default query that loads every milestone sorted by name.
            // QueryUpcomingProjectMilestones replaces it on this instance, after which this
            // unfiltered query is no longer used.
            SelectCommand = new OleDbCommand( "SELECT * FROM Milestones ORDER BY [Name]", Connection );
			// The timeout is in seconds.
			SelectCommand.CommandTimeout = 30;
			DataAdapter.SelectCommand = SelectCommand;

			// OleDb binds "?" placeholders by position, not by name, so the Parameters.Add calls
			// below must stay in exactly the order of the placeholders in this statement.
			// Inserting a column here without adding its parameter at the same position shifts
			// every later value into the wrong column. Created is left out, so an update keeps the
			// original creation time, and GUID comes last because it feeds the WHERE clause.
			UpdateCommand = new OleDbCommand( "UPDATE Milestones SET Modified = ?, [Name] = ?, Description = ?, MilestoneDate = ?, ProjectID = ?, SubsystemID = ?, ClientID = ?, BillingType = ?, InvoicePerc = ?, InvoiceAmt = ?, StartDate = ?, EndDate = ?, InvoiceNote = ?, InvoicePO = ?, Completed = ?, Accepted = ?, AcceptedBy = ?, AcceptedDate = ?, Countersigned = ?, CountersignedBy = ?, CountersignedDate = ? WHERE (GUID = ?)", Connection );
			UpdateCommand.Parameters.Add( new OleDbParameter( "Modified", OleDbType.DBTimeStamp, 8, "Modified") );
			UpdateCommand.Parameters.Add( new OleDbParameter( "Name", OleDbType.VarWChar, 255, "Name") );
			UpdateCommand.Parameters.Add( new OleDbParameter( "Description", OleDbType.VarWChar, 255, "Description") );
			UpdateCommand.Parameters.Add( new OleDbParameter( "MilestoneDate", OleDbType.DBTimeStamp, 8, "MilestoneDate") );
			UpdateCommand.Parameters.Add( new OleDbParameter( "ProjectID", OleDbType.VarWChar, 255, "ProjectID") );
			UpdateCommand.Parameters.Add( new OleDbParameter( "SubsystemID", OleDbType.VarWChar, 255, "SubsystemID") );
			UpdateCommand.Parameters.Add( new OleDbParameter( "ClientID", OleDbType.VarWChar, 255, "ClientID") );
			UpdateCommand.Parameters.Add( new OleDbParameter( "BillingType", OleDbType.Integer, 4, "BillingType") );
			UpdateCommand.Parameters.Add( new OleDbParameter( "InvoicePerc", OleDbType.Double, 8, "InvoicePerc") );
			UpdateCommand.Parameters.Add( new OleDbParameter( "InvoiceAmt", OleDbType.Currency, 8, "InvoiceAmt") );
			UpdateCommand.Parameters.Add( new OleDbParameter( "StartDate", OleDbType.DBTimeStamp, 8, "StartDate") );
			UpdateCommand.Parameters.Add( new OleDbParameter( "EndDate", OleDbType.DBTimeStamp, 8, "EndDate") );
			UpdateCommand.Parameters.Add( new OleDbParameter( "InvoiceNote", OleDbType.VarWChar, 255, "InvoiceNote") );
			UpdateCommand.Parameters.Add( new OleDbParameter( "InvoicePO", OleDbType.VarWChar, 255, "InvoicePO") );
			UpdateCommand.Parameters.Add( new OleDbParameter( "Completed", OleDbType.Integer, 4, "Completed") );
			UpdateCommand.Parameters.Add( new OleDbParameter( "Accepted", OleDbType.Integer, 4, "Accepted") );
			UpdateCommand.Parameters.Add( new OleDbParameter( "AcceptedBy", OleDbType.VarWChar, 255, "AcceptedBy") );
			UpdateCommand.Parameters.Add( new OleDbParameter( "AcceptedDate", OleDbType.DBTimeStamp, 8, "AcceptedDate") );
			UpdateCommand.Parameters.Add( new OleDbParameter( "Countersigned", OleDbType.Integer, 4, "Countersigned") );
			UpdateCommand.Parameters.Add( new OleDbParameter( "CountersignedBy", OleDbType.VarWChar, 255, "CountersignedBy") );
			UpdateCommand.Parameters.Add( new OleDbParameter( "CountersignedDate", OleDbType.DBTimeStamp, 8, "CountersignedDate") );
			// The row's GUID selects which database record is overwritten; if a row's GUID has
			// been changed in memory, the update targets the record that carries the new value.
			UpdateCommand.Parameters.Add( new OleDbParameter( "GUID", OleDbType.VarWChar, 255, "GUID") );

			// The insert lists GUID and Created, which the update omits, so both are fixed when
			// the record is first written. The 23 parameters below follow the column list one for
			// one, in the same positional order.
			InsertCommand = new OleDbCommand( "INSERT INTO Milestones ([GUID], [Created], [Modified], [Name], [Description], [MilestoneDate], [ProjectID], [SubsystemID], [ClientID], [BillingType], [InvoicePerc], [InvoiceAmt], [StartDate], [EndDate], [InvoiceNote], [InvoicePO], [Completed], [Accepted], [AcceptedBy], [AcceptedDate], [Countersigned], [CountersignedBy], [CountersignedDate]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection );
			InsertCommand.Parameters.Add( new OleDbParameter( "GUID", OleDbType.VarWChar, 255, "GUID") );
			InsertCommand.Parameters.Add( new OleDbParameter( "Created", OleDbType.DBTimeStamp, 8, "Created") );
			InsertCommand.Parameters.Add( new OleDbParameter( "Modified", OleDbType.DBTimeStamp, 8, "Modified") );
			InsertCommand.Parameters.Add( new OleDbParameter( "Name", OleDbType.VarWChar, 255, "Name") );
			InsertCommand.Parameters.Add( new OleDbParameter( "Description", OleDbType.VarWChar, 255, "Description") );
			InsertCommand.Parameters.Add( new OleDbParameter( "MilestoneDate", OleDbType.DBTimeStamp, 8, "MilestoneDate") );
			InsertCommand.Parameters.Add( new OleDbParameter( "ProjectID", OleDbType.VarWChar, 255, "ProjectID") );
			InsertCommand.Parameters.Add( new OleDbParameter( "SubsystemID", OleDbType.VarWChar, 255, "SubsystemID") );
			InsertCommand.Parameters.Add( new OleDbParameter( "ClientID", OleDbType.VarWChar, 255, "ClientID") );
			InsertCommand.Parameters.Add( new OleDbParameter( "BillingType", OleDbType.Integer, 4, "BillingType") );
			InsertCommand.Parameters.Add( new OleDbParameter( "InvoicePerc", OleDbType.Double, 8, "InvoicePerc") );
			InsertCommand.Parameters.Add( new OleDbParameter( "InvoiceAmt", OleDbType.Currency, 8, "InvoiceAmt") );
			InsertCommand.Parameters.Add( new OleDbParameter( "StartDate", OleDbType.DBTimeStamp, 8, "StartDate") );
			InsertCommand.Parameters.Add( new OleDbParameter( "EndDate", OleDbType.DBTimeStamp, 8, "EndDate") );
			InsertCommand.Parameters.Add( new OleDbParameter( "InvoiceNote", OleDbType.VarWChar, 255, "InvoiceNote") );
			InsertCommand.Parameters.Add( new OleDbParameter( "InvoicePO", OleDbType.VarWChar, 255, "InvoicePO") );
			InsertCommand.Parameters.Add( new OleDbParameter( "Completed", OleDbType.Integer, 4, "Completed") );
			InsertCommand.Parameters.Add( new OleDbParameter( "Accepted", OleDbType.Integer, 4, "Accepted") );
			InsertCommand.Parameters.Add( new OleDbParameter( "AcceptedBy", OleDbType.VarWChar, 255, "AcceptedBy") );
			InsertCommand.Parameters.Add( new OleDbParameter( "AcceptedDate", OleDbType.DBTimeStamp, 8, "AcceptedDate") );
			InsertCommand.Parameters.Add( new OleDbParameter( "Countersigned", OleDbType.Integer, 4, "Countersigned") );
			InsertCommand.Parameters.Add( new OleDbParameter( "CountersignedBy", OleDbType.VarWChar, 255, "CountersignedBy") );
			InsertCommand.Parameters.Add( new OleDbParameter( "CountersignedDate", OleDbType.DBTimeStamp, 8, "CountersignedDate") );

			// Rows are deleted by GUID alone, so the DataRow's GUID has to match the stored record
			// for the delete to take effect.
			DeleteCommand = new OleDbCommand( "DELETE FROM Milestones WHERE ([GUID] = ?)", Connection );
			DeleteCommand.Parameters.Add( new OleDbParameter( "GUID", OleDbType.VarWChar, 255, "GUID") );

			// Hands all four commands to the shared adapter; the base class's Fill and Update then
			// use them for loading and for writing back added, changed and deleted rows.
			DataAdapter.SelectCommand = SelectCommand;
			DataAdapter.UpdateCommand = UpdateCommand;
			DataAdapter.InsertCommand = InsertCommand;
			DataAdapter.DeleteCommand = DeleteCommand;
		}

        /// <summary>
        /// Lets the base class create another milestone set that shares this instance's GlobalVars.
        /// </summary>
        protected override BaseDataSet CreateInstance()
        {
            return new MilestoneSet(GlobalVars);
        }

        /// <summary>
        /// Fills defaults on a freshly created row. The values are strings, and the DataTable
        /// converts them to each column's type when they are assigned.
        /// </summary>
        public override void InitRowEnd(ref DataRow NewRow)
        {
            string sNow = DateTime.Now.ToString();
            // Code "0" is "Percentage of project" in GetBillingTypeDbValueTranslation. Combined
            // with the 33.333 below, a new milestone bills 33.333 percent of the project's quoted
            // cost through GetInvoiceAmount; for example, a quoted cost of 9000 gives 2999.97.
            NewRow["BillingType"] = "0";
            NewRow["Completed"] = "0";
            NewRow["InvoicePerc"] = "33.333";
            NewRow["Accepted"] = "0";
            NewRow["Countersigned"] = "0";
        }

        /// <summary>
        /// Loads only the milestones of one project whose MilestoneDate falls between today and
        /// today plus nWithinDays, both ends included, and returns how many rows were loaded. With
        /// nWithinDays = 7, a milestone dated today or seven days from now is counted. A negative
        /// value puts the upper bound before the lower one, so no row can match and the result is
        /// 0.
        /// </summary>
        public int QueryUpcomingProjectMilestones(string sProjectId, int nWithinDays)
        {
            string sWhere = "";

            // The project ID goes in as a bound parameter, while both date bounds are written into
            // the SQL text by Globals.BuildSQLQueryDateString.
            sWhere += "ProjectID = ?";
            sWhere += " AND ";
            // DateTime.Now.Date drops the time of day, so the window starts at midnight today and
            // the last day is compared at midnight as well.
            sWhere += "MilestoneDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, DateTime.Now.Date, true);
            sWhere += " AND ";
            sWhere += "MilestoneDate <= " + Globals.BuildSQLQueryDateString(GlobalVars, DateTime.Now.Date.AddDays(nWithinDays), true);

            // Assigning the adapter's SelectCommand here changes what every later Fill on this
            // instance loads; code that needs the full list afterwards must use a new
            // MilestoneSet.
            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sWhere, Connection);
            // A null project ID is sent as an empty string.
            SelectCommand.Parameters.Add(new OleDbParameter("ProjectID", OleDbType.VarWChar, 255)).Value = (sProjectId ?? "");
            DataAdapter.SelectCommand = SelectCommand;

            Fill();

            int nMilestones = 0;

            // If Fill created no table, the count stays 0 rather than throwing.
            DataTable JobTable = Tables[sDbTable];

            if ((JobTable != null) && (JobTable.Rows != null))
                nMilestones = JobTable.Rows.Count;

            return nMilestones;
        }

        /// <summary>
        /// Builds on the counting overload and also returns the upcoming milestones as text, one
        /// line per milestone in the form "&lt;short date&gt;, &lt;name&gt;", with lines joined by
        /// "\n". It returns false when nothing is due in the window, when the project cannot be
        /// loaded, or when the milestone table is missing. In those cases sMilestones stays empty,
        /// although nMilestones may already hold a nonzero count.
        /// </summary>
        public bool QueryUpcomingProjectMilestones(string sProjectId, int nWithinDays, out int nMilestones, out string sMilestones)
        {
            sMilestones = "";

            nMilestones = QueryUpcomingProjectMilestones(sProjectId, nWithinDays);

            if (nMilestones == 0)
                return false;

            // The project is looked up only as an existence check: if GetProjectSet returns null,
            // the method returns false even though milestones were found.
            ProjectSet projectSet = GetProjectSet(sProjectId, false);

            if (projectSet == null)
                return false;

            string sName = projectSet.GetName();

            DataTable MilestoneTable = Tables[sDbTable];

            if ((MilestoneTable == null) || (MilestoneTable.Rows == null))
                return false;

            foreach (DataRow Milestone in MilestoneTable.Rows)
            {
                String mid = Milestone["GUID"].ToString();
                // Globals.StringToDateTime converts the raw column value, and ToShortDateString
                // formats it with the current culture, so the date text differs between machines.
                String MilestoneDate = Globals.StringToDateTime(Milestone["MilestoneDate"]).ToShortDateString();
                String MilestoneName = Milestone["Name"].ToString();

                // The separator is added before every line except the first, so the text never
                // starts or ends with a newline.
                if (!String.IsNullOrEmpty(sMilestones))
                    sMilestones += "\n";

                sMilestones += MilestoneDate + ", ";
                sMilestones += MilestoneName;
            }

            return (nMilestones > 0);
        }

        /// <summary>
        /// Maps each billing type's display text to the code stored in the BillingType column.
        /// GetBillingType, GetInvoiceAmount, GetInvoiceDates and GetPropertyDescriptors all compare
        /// against these codes, so the three mappings must stay in step with them.
        /// </summary>
        public static Dictionary<string, string> GetBillingTypeDbValueTranslation()
        {
            Dictionary<string, string> txValues = new Dictionary<string, string>();

            txValues["Percentage of project"] = "0";
            txValues["Fixed amount"] = "1";
            txValues["Time and expenses by date"] = "2";

            return txValues;
        }

        /// <summary>
        /// Turns the translation table into TreeListItems, each holding a display text and the
        /// stored code. This list serves both the billing type combo box and the lookup in
        /// GetBillingTypeAsText.
        /// </summary>
        public static TypeConverter.StandardValuesCollection GetBillingTypeChoices()
        {
            Dictionary<string, string> txValues = GetBillingTypeDbValueTranslation();

            ArrayList TreeListItems = new ArrayList();

            foreach (String s in txValues.Keys)
            {
                String sValue = txValues[s];
                TreeListItems.Add(new TreeListItem(s, sValue));
            }

            return new TypeConverter.StandardValuesCollection(TreeListItems);
        }

        /// <summary>
        /// Returns the stored code as an integer. A row set without a BillingType column reports 0,
        /// the same code as percentage billing.
        /// </summary>
        public int GetBillingType()
        {
            if (!HasColumn("BillingType"))
                return 0;

            return Globals.StringToLong(GetValue("BillingType"));
        }

        /// <summary>
        /// Resolves the stored code through the same choice list the combo box shows, so the text
        /// always matches an entry in GetBillingTypeDbValueTranslation.
        /// </summary>
        public string GetBillingTypeAsText()
        {
            return GetItemChoiceAsText(GetBillingTypeChoices(), "BillingType", "Percentage of project");
        }

        /// <summary>
        /// Accepts either a TreeListItem, whose Value holds the code, or a raw string code. Any
        /// other object type leaves the current value, which is then written back unchanged; a null
        /// argument writes nothing.
        /// </summary>
        public void SetBillingType(object obj)
        {
            if (obj == null)
                return;

            String sValue = GetValue("BillingType");

            if (obj is TreeListItem)
                sValue = ((TreeListItem)obj).Value.ToString();
            else if (obj is String)
                sValue = (String)obj;

            SetValue("BillingType", sValue);
        }

        /// <summary>
        /// Entry point for edits to BillingType_Property; it reads the billing type before and
        /// after delegating to SetBillingType.
        /// </summary>
        public void SetBillingTypeUpdate(object obj)
        {
            int nOldBillingType = GetBillingType();

            SetBillingType(obj);

            int nNewBillingType = GetBillingType();
        }

        public double GetAmount()
        {
            return GetValueAsDouble("InvoiceAmt");
        }

        public double GetPercent()
        {
            return GetValueAsDouble("InvoicePerc");
        }

        /// <summary>
        /// Formats the percentage with three decimals and a trailing percent sign, for example
        /// 33.333 as "33.333%" and 50 as "50.000%". GetPropertyObjectValue shows this text for
        /// Percent_Property.
        /// </summary>
        public string GetPercentAsString()
        {
            return GetValueAsDouble("InvoicePerc").ToString("F3") + "%";
        }

        /// <summary>
        /// Parses the incoming text with Globals.StringToDouble and stores the result as a double,
        /// so a string such as "25" becomes 25.0 in InvoicePerc.
        /// </summary>
        public void SetPercent(object obj)
        {
            if (obj == null)
                return;

            String sValue = GetValue("InvoicePerc");

            if (obj is TreeListItem)
                sValue = ((TreeListItem)obj).Value.ToString();
            else if (obj is String)
                sValue = (String)obj;

            Double dValue = Globals.StringToDouble(sValue);

            SetValue("InvoicePerc", dValue);
        }

        public string GetClientId()
        {
            return GetValue("ClientID");
        }

        public ClientSet GetClientSet()
        {
            string sClientId = GetValue("ClientID");

            return GetClientSet(sClientId, false);
        }

        /// <summary>
        /// Loads the client row for the stored ClientID and returns its "Company name" column, or
        /// an empty string when no client set is found.
        /// </summary>
        public string GetClientName()
        {
            string sClientId = GetValue("ClientID");

            ClientSet clientSet = GetClientSet(sClientId, false);

            if (clientSet == null)
                return "";

            return clientSet.GetValue("Company name");
        }

        /// <summary>
        /// An input equal to sNoItems, or an empty value, clears the client. Anything else is first
        /// checked as a client ID; if that check fails, QueryByNameOrId tries to resolve the text,
        /// and only a result that then verifies as an ID is stored. If nothing matches, the method
        /// returns and the old client stays in place.
        /// </summary>
        public void SetClientId(object obj)
        {
            if (obj == null)
                return;

            String sValue = GetValue("ClientId");

            if (obj is TreeListItem)
                sValue = ((TreeListItem)obj).Value.ToString();
            else if (obj is String)
                sValue = (String)obj;

            if (sValue == sNoItems)
                sValue = "";

            if (String.IsNullOrEmpty(sValue))
            {
                SetValue("ClientId", sValue);
                return;
            }

            ClientSet clientSet = new ClientSet(GlobalVars);

            if (clientSet.VerifyClientId(sValue) == false)
            {
                ClientSet foundClientSet = new ClientSet(GlobalVars);

                sValue = foundClientSet.QueryByNameOrId(sValue);

                if (foundClientSet.VerifyClientId(sValue) == false)
                    return;
            }

            SetValue("ClientId", sValue);
        }

        /// <summary>
        /// On a case-insensitive change of ClientId it loads the new client's set; no other column
        /// of this row is changed here.
        /// </summary>
        public void SetClientIdUpdate(object obj)
        {
            String sOldClientId = GetValue("ClientId");

            SetClientId(obj);

            String sNewClientId = GetValue("ClientId");

            if (String.Compare(sOldClientId, sNewClientId, true) != 0)
            {
                ClientSet clientSet = GetClientSet(sNewClientId, false);
            }
        }

        public string GetProjectId()
        {
            return GetValue("ProjectID");
        }

        public ProjectSet GetProjectSet()
        {
            string sProjectId = GetValue("ProjectID");

            return GetProjectSet(sProjectId, false);
        }

        /// <summary>
        /// Returns the project's Name column, or an empty string when the stored ProjectID does not
        /// lead to a project set.
        /// </summary>
        public string GetProjectName()
        {
            string sProjectId = GetValue("ProjectID");

            ProjectSet projectSet = GetProjectSet(sProjectId, false);

            if (projectSet == null)
                return "";

            return projectSet.GetValue("Name");
        }

        /// <summary>
        /// Clears the project for an empty value, for the ProjectSet's sAllItems or sNoItems
        /// entries, or for the word "none" in any letter case. Otherwise the value must verify as a
        /// project ID, either directly or after QueryByNameOrId resolves it from a name. An
        /// unresolvable value leaves the current project untouched.
        /// </summary>
        public void SetProjectId(object obj)
        {
            if (obj == null)
                return;

            String sValue = GetValue("ProjectId");

            if (obj is TreeListItem)
                sValue = ((TreeListItem)obj).Value.ToString();
            else if (obj is String)
                sValue = (String)obj;

            ProjectSet allSet = new ProjectSet(GlobalVars);

            if (String.IsNullOrEmpty(sValue) || (sValue == allSet.sAllItems) || (sValue == allSet.sNoItems) || (sValue.ToLower() == "none"))
            {
                SetValue("ProjectId", "");
                return;
            }

            ProjectSet clientSet = new ProjectSet(GlobalVars);

            if (clientSet.VerifyProjectId(sValue) == false)
            {
                ProjectSet foundProjectSet = new ProjectSet(GlobalVars);

                sValue = foundProjectSet.QueryByNameOrId(sValue);

                if (foundProjectSet.VerifyProjectId(sValue) == false)
                    return;
            }

            SetValue("ProjectId", sValue);
        }

        /// <summary>
        /// When the project really changes (the comparison ignores case), the milestone takes over
        /// the new project's ClientID and its subproject is cleared, so client and subproject
        /// cannot point outside the chosen project. If no project set is returned, for example
        /// after the project is cleared, client and subproject keep their values.
        /// </summary>
        public void SetProjectIdUpdate(object obj)
        {
            String sOldProjectId = GetValue("ProjectId");

            SetProjectId(obj);

            String sNewProjectId = GetValue("ProjectId");

            if (String.Compare(sOldProjectId, sNewProjectId, true) != 0)
            {
                ProjectSet projectSet = GetProjectSet(sNewProjectId, false);

                if (projectSet != null)
                {
                    string sClientId = projectSet.GetValue("ClientID");
                    SetValue("ClientId", sClientId);

                    // Default to no subproject
                    SetValue("SubsystemID", "");
                }
            }
        }

        /// <summary>
        /// Subprojects are stored in the SubsystemID column; the joins read them from the
        /// Subsystems table.
        /// </summary>
        public string GetSubprojectId()
        {
            return GetValue("SubsystemID");
        }

        public SubprojectSet GetSubprojectSet()
        {
            string sProjectId = GetValue("SubsystemID");

            return GetSubprojectSet(sProjectId, false);
        }

        /// <summary>
        /// Returns the subproject's Name column, or an empty string when no subproject set is
        /// found.
        /// </summary>
        public string GetSubprojectName()
        {
            string sProjectId = GetValue("SubsystemID");

            SubprojectSet subprojectSet = GetSubprojectSet(sProjectId, false);

            if (subprojectSet == null)
                return "";

            return subprojectSet.GetValue("Name");
        }

        /// <summary>
        /// Follows the same steps as SetClientId: sNoItems or an empty value clears the column, and
        /// other text must verify as a subproject ID either directly or after lookup by name or ID,
        /// otherwise nothing is written.
        /// </summary>
        public void SetSubprojectId(object obj)
        {
            if (obj == null)
                return;

            String sValue = GetValue("SubsystemID");

            if (obj is TreeListItem)
                sValue = ((TreeListItem)obj).Value.ToString();
            else if (obj is String)
                sValue = (String)obj;

            if (sValue == sNoItems)
                sValue = "";

            if (String.IsNullOrEmpty(sValue))
            {
                SetValue("SubsystemID", sValue);
                return;
            }

            SubprojectSet subprojectSet = new SubprojectSet(GlobalVars);

            if (subprojectSet.VerifySubprojectId(sValue) == false)
            {
                SubprojectSet foundSubprojectSet = new SubprojectSet(GlobalVars);

                sValue = foundSubprojectSet.QueryByNameOrId(sValue);

                if (foundSubprojectSet.VerifySubprojectId(sValue) == false)
                    return;
            }

            SetValue("SubsystemID", sValue);
        }

        /// <summary>
        /// On a case-insensitive change it loads the new subproject and reads its name; no other
        /// column of this row is written.
        /// </summary>
        public void SetSubprojectIdUpdate(object obj)
        {
            String sOldSubprojectId = GetValue("SubsystemID");

            SetSubprojectId(obj);

            String sNewSubprojectId = GetValue("SubsystemID");

            if (String.Compare(sOldSubprojectId, sNewSubprojectId, true) != 0)
            {
                SubprojectSet subprojectSet = GetSubprojectSet(sNewSubprojectId, false);

                if (subprojectSet != null)
                {
                    string sClientId = subprojectSet.GetName();
                }
            }
        }

        /// <summary>
        /// A name that equals the current one, ignoring case, does nothing and avoids a database
        /// write. An empty name becomes the old name plus " - copy", and QueryUniqueName on a
        /// separate set then adjusts it against the stored names. For example, renaming "Design" to
        /// "" produces "Design - copy", or an adjusted form if that name is taken. Update then
        /// saves the change at once.
        /// </summary>
        public void RenameAndUpdate(string sNewName)
        {
            string sOldName = GetName();

            if (String.Compare(sOldName, sNewName, true) == 0)
                return;

            if (String.IsNullOrEmpty(sNewName))
                sNewName = sOldName + " - copy";

            sNewName = (new MilestoneSet(GlobalVars)).QueryUniqueName(sNewName);

            SetValue("Name", sNewName);

            Update();
        }

        /// <summary>
        /// Copies the milestone with ID sRecordId into a new record and returns the new GUID, or an
        /// empty string if the original or the new row cannot be loaded. The name rules match
        /// RenameAndUpdate, but the copy always gets a fresh GUID and timestamps.
        /// </summary>
        public string Duplicate(string sRecordId, string sNewName)
        {
            // Get the original record to copy
            MilestoneSet originalSet = new MilestoneSet(GlobalVars);
            // The original is loaded into its own set, so this instance's loaded rows and select
            // command stay as they were.
            originalSet.QueryById(sRecordId);

            DataTable originalTable = originalSet.Tables[originalSet.sDbTable];

            if ((originalTable == null) || (originalTable.Rows.Count == 0))
                return "";

            string sOldName = originalSet.GetName();

            if (String.IsNullOrEmpty(sNewName))
                sNewName = sOldName + " - copy";

            sNewName = (new MilestoneSet(GlobalVars)).QueryUniqueName(sNewName);

            // Create the new copy
            MilestoneSet newSet = new MilestoneSet(GlobalVars);
            // CreateRecord supplies the new GUID, which is kept because the ItemArray copy below
            // overwrites every column, including GUID.
            string sNewRecordId = newSet.CreateRecord();

            DataTable newTable = newSet.Tables[originalSet.sDbTable];

            if ((newTable == null) || (newTable.Rows.Count == 0))
                return "";

            DateTime now = new DateTime();
            now = DateTime.Now;
            // The timestamp is formatted as text with the current culture's short date and long
            // time; the DataTable then converts that text back when it is assigned to the Created
            // and Modified columns.
            string sSqlNow = now.ToShortDateString() + " " + now.ToLongTimeString();

            // Verify the unique table
            BaseDataSet baseSet = new BaseDataSet(GlobalVars);

            // Checks the name once more against the table, passing the new record's ID along with
            // the table name.
            sNewName = baseSet.QueryUniqueName(sNewName, sNewRecordId, sDbTable);

            // Copy the column values from the original record to the new record
            newTable.Rows[0].ItemArray = originalTable.Rows[0].ItemArray;

            // Assign new GUID
            newTable.Rows[0]["GUID"] = sNewRecordId;

            // Assign unique name
            newTable.Rows[0]["Name"] = sNewName;

            // Change the created date to reflect this copy is a different record
            newTable.Rows[0]["Created"] = sSqlNow;

            // Start with an unmodified date
            newTable.Rows[0]["Modified"] = sSqlNow;

            // Update the new record
            newSet.Update();

            return sNewRecordId;
        }

        /// <summary>
        /// The start and end range are used only for billing type 2; see GetInvoiceDates.
        /// </summary>
        public override DateTime GetStartDate()
        {
            return GetValueAsDateTime("StartDate");
        }

        public DateTime GetEndDate()
        {
            return GetValueAsDateTime("EndDate");
        }

        /// <summary>
        /// Works out the amount to invoice for this milestone from its billing type. Type 0
        /// multiplies the project's quoted cost by InvoicePerc / 100; for example, 9000 at 33.333
        /// gives 2999.97. Type 0 returns false when no project is found or the percentage is 0 or
        /// negative. Type 1 returns InvoiceAmt unchanged. Type 2 and any unknown code return false
        /// with an amount of 0, because date-range billing has no fixed amount.
        /// </summary>
        public bool GetInvoiceAmount(out double dMilestoneAmount)
        {
            dMilestoneAmount = 0;

            int nBillingType = GetBillingType();
            double fPercent = GetPercent();
            double fAmount = GetAmount();

            switch (nBillingType)
            {
                default: break;
                case 0: // Percentage... get and total amount
                    {
                        ProjectSet projectSet = GetProjectSet();

                        if ((projectSet != null) && (fPercent > 0))
                        {
                            double fQuotedCost = projectSet.GetQuotedCost();
                            dMilestoneAmount = fQuotedCost * (fPercent / 100f);
                            return true;
                        }
                        break;
                    }
                case 1: // Fixed amount regardless of total time and expenses
                    {
                        dMilestoneAmount = fAmount;
                        return true;
                    }
            }

            return false;
        }

        /// <summary>
        /// Returns the start and end range only for billing type 2, and only when both years are
        /// after 1970. An unset DateTime (year 1) or any date in 1970 or earlier makes the method
        /// return false with both outputs left at default(DateTime).
        /// </summary>
        public bool GetInvoiceDates(out DateTime Start, out DateTime End)
        {
            Start = new DateTime();
            End = new DateTime();

            int nBillingType = GetBillingType();
            DateTime rangeStart = GetStartDate();
            DateTime rangeEnd = GetEndDate();

            if ((nBillingType == 2) && (rangeStart.Year > 1970) && (rangeEnd.Year > 1970))
            {
                Start = rangeStart;
                End = rangeEnd;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sorts the list by the table-qualified milestone name, in descending order.
        /// </summary>
        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            GridColumns Columns = base.InitializeGridColumns(Options);

            Columns.sSortDbColumn = "Milestones.[Name]";
            Columns.bSortAscending = false;

            return Columns;
        }

        /// <summary>
        /// The Name column is qualified with the table because the joined Projects and Subsystems
        /// tables also have a Name column (GetProjectName and GetSubprojectName read it), so an
        /// unqualified reference would be ambiguous in the joined query.
        /// </summary>
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            List<GridColumn> gridColumns = CreateGridColumnsFromPropertyDescriptors();

            GridColumn gridFilterColumn = FindGridColumnByDbName(gridColumns, "Name");

            if (gridFilterColumn != null)
                gridFilterColumn.sDbColumn = "Milestones.[Name]";

            return gridColumns;
        }

        /// <summary>
        /// The default view adds the milestone name and the billing type pseudo-column to the base
        /// defaults; the lookups use the same qualified name that GetAllGridColumns assigns.
        /// </summary>
        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            List<GridColumn> gridColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

            FindAndAddGridColumnByDbColumn(AllGridColumns, gridColumns, "Milestones.[Name]");
            FindAndAddGridColumnByDbColumn(AllGridColumns, gridColumns, "BillingType_Property");

            return gridColumns;
        }

        /// <summary>
        /// Both hierarchy builders group on ProjectID and SubsystemID, which is why
        /// AddToGridColumnSelectClause always selects those columns.
        /// </summary>
        public override void InsertSummaryRows(RecordsetGridDisplayOptions Options)
        {
            if (Options.GroupBy == (int)GroupByMode.ClientProjectSubproject)
                RebuildRecordHierarchyByClientProjectSubproject("ProjectID", "SubsystemID");
            else
                RebuildRecordHierarchyByProject("ProjectID", "SubsystemID");
        }

        /// <summary>
        /// The ID columns hold raw GUIDs, so they are hidden in every mode. The milestone name is
        /// also hidden when records are neither grouped nor totaled at the top.
        /// </summary>
        public override void GetHiddenGroupColumns(out ArrayList HiddenColumns, bool bGroupRecords, bool bTotalsAtTop)
        {
            HiddenColumns = new ArrayList();

            // Always must be hidden
            HiddenColumns.Add("ClientID");
            HiddenColumns.Add("ProjectID");
            HiddenColumns.Add("SubsystemID");

            // Hide these too if the user has opted to show totals
            if ((bGroupRecords == false) && (bTotalsAtTop == false))
                HiddenColumns.Add("Name");
        }

        public override DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
        {
            DataGridViewAttributes Attributes = base.GetDataGridViewAttributes(bGroupRecords, bTotalsAtTop);

            Attributes.HiddenColumns.Add("ClientID");
            Attributes.HiddenColumns.Add("ProjectID");
            Attributes.HiddenColumns.Add("SubsystemID");

            return Attributes;
        }

        /// <summary>
        /// Appends the three ID columns whatever columns the user picked, so the summary and
        /// grouping code always has them. Each piece starts with a comma, so sSelect must already
        /// list at least one column.
        /// </summary>
        public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect)
        {
            sSelect += ",\r\n    Milestones.ClientID";
            sSelect += ",\r\n    Milestones.ProjectID";
            sSelect += ",\r\n    Milestones.SubsystemID";
        }

        /// <summary>
        /// Outer joins keep milestones that have no project, subproject or client; in that case the
        /// joined columns are null. Each ID column matches the GUID of its related table.
        /// </summary>
        public override List<string> GetJoinsList()
        {
            List<string> joins = new List<string>();

            joins.Add("LEFT OUTER JOIN Projects ON (Milestones.ProjectID = Projects.GUID)");
            joins.Add("LEFT OUTER JOIN Subsystems ON (Milestones.SubsystemID = Subsystems.GUID)");
            joins.Add("LEFT OUTER JOIN Clients ON (Milestones.ClientID = Clients.GUID)");

            return joins;
        }

        /// <summary>
        /// Each helper receives sWhere by reference and adds its own condition; with no filters
        /// set, the result stays an empty string. Clearing sAutoFilter first stops an earlier
        /// call's text from carrying over.
        /// </summary>
        public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
        {
            string sWhere = "";

            DisplayOptions.sAutoFilter = "";

            // Assess our "created" date filter
            DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Created"), "Milestones.Created", ref sWhere);

            // Assess our "project" filter
            AddProjectWhereClause(DisplayOptions.GetFilterValue("Projects"), "Milestones.ProjectID", ref sWhere);

            // Assess our "subproject" filter
            AddSubprojectWhereClause(DisplayOptions.GetFilterValue("Subprojects"), "Milestones.SubsystemID", ref sWhere);

            // Assess our "client" filter
            AddClientWhereClause(DisplayOptions.GetFilterValue("Clients"), "Milestones.ClientID", ref sWhere);

            return sWhere;
        }

        /// <summary>
        /// Builds the context menu for the current record: one parent entry with five commands,
        /// followed by the base class's commands after a "-" separator line when the base supplies
        /// any. The texts "Rename" and "Duplicate" must match the cases in PerformMenuItem, or
        /// those commands fall through to the base handler. With no record loaded, the list is
        /// empty.
        /// </summary>
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            List<MenuCmdItem> MenuCmdItems = new List<MenuCmdItem>();

            if (HasRecord() == false)
                return MenuCmdItems;

            bool bIsSelected = ((SelectedRecordset != null) && (SelectedRecordset.sDbTable.ToLower() == "milestones"));

            MenuCmdItem cParent = new MenuCmdItem("Billing milestone: " + GetName(), Images.PROJECTTASK_MILESTONE, SelectedRecordset, this, null, null);

            cParent.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this, null, null));
            cParent.Items.Add(new MenuCmdItem("New billing milestone", Images.ADD, this, typeof(MilestoneSet), null));
            // The prompt is filled in advance with the current name; PerformMenuItem reads the
            // entered value from MenuCmdItem.Prompt.
            cParent.Items.Add(new MenuCmdItem("Rename", null, SelectedRecordset, this, Prompt.PromptForValue("Rename billing milestone", "Enter a new name to proceed.", GetName(), false), null));
            cParent.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, Prompt.SimpleYesNoConfirmation("Delete billing milestone", String.Format("Are you sure you want to delete the billing milestone?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?", GetName())), null));
            cParent.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this, Prompt.PromptForValue("Duplicate billing milestone", "Are you sure you want to duplicate this billing milestone?", GetName() + " - Copy", false), null));

            MenuCmdItems.Add(cParent);

            // Add more general commands like sharing and collaboration information
            List<MenuCmdItem> AdditionalParentCmds = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);

            if ((AdditionalParentCmds != null) && (AdditionalParentCmds.Count > 0))
            {
                MenuCmdItems.Add(new MenuCmdItem("-", "", null, null, null, null));
                MenuCmdItems.AddRange(AdditionalParentCmds);
            }

            return MenuCmdItems;
        }

        /// <summary>
        /// Without a selected record, only creating a new billing milestone is offered.
        /// </summary>
        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            List<MenuCmdItem> MenuCmdItems = new List<MenuCmdItem>();

            MenuCmdItems.Add(new MenuCmdItem("New billing milestone", Images.ADD, this, typeof(MilestoneSet), null));

            return MenuCmdItems;
        }

        /// <summary>
        /// Handles Rename and Duplicate here and hands every other menu text to the base class.
        /// sNewRecordId defaults to this record's GUID, and Duplicate replaces it with the copy's
        /// GUID, or an empty string when the copy fails. In both commands the prompt value is used
        /// only when it was entered and is not empty; otherwise the current name is passed on,
        /// which makes Rename a no-op and gives Duplicate a unique variant of the current name.
        /// </summary>
        public override void PerformMenuItem(String sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out String sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            PostProcessMenuCmdItem = null;
            sNewRecordId = GetGUID();

            string sId = GetGUID();
            string sValue = GetName();
            // An empty user ID stands in when no login is present.
            string sUserId = (GlobalVars.UserLogin == null) ? "" : GlobalVars.UserLogin.sUserId;

            switch (sMenuText)
            {
                case "Duplicate":
                    {
                        if ((MenuCmdItem != null) && (MenuCmdItem.Prompt != null) && (MenuCmdItem.Prompt.bValueEntered) && (!String.IsNullOrEmpty(MenuCmdItem.Prompt.sValue)))
                            sValue = MenuCmdItem.Prompt.sValue;

                        sNewRecordId = Duplicate(sId, sValue);
                        return;
                    }
                case "Rename":
                    {
                        if ((MenuCmdItem != null) && (MenuCmdItem.Prompt != null) && (MenuCmdItem.Prompt.bValueEntered) && (!String.IsNullOrEmpty(MenuCmdItem.Prompt.sValue)))
                            sValue = MenuCmdItem.Prompt.sValue;

                        RenameAndUpdate(sValue);
                        return;
                    }
            }

            base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
        }

        #region RecordsetPropertyDescriptor Support
        /// <summary>
        /// Pseudo-columns ending in "_Property" return a TreeListItem that pairs the display text
        /// with the stored ID or code. The matching setters in SetPropertyObjectValue read that
        /// Value back, so an edit round-trips without a lookup by name. Every other column goes to
        /// the base implementation.
        /// </summary>
        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            switch (sDbColumn)
            {
                case "BillingType_Property": return new TreeListItem(GetBillingTypeAsText(), GetValue("BillingType"));
                case "Percent_Property": return GetPercentAsString();
                case "Project_Property": return new TreeListItem(GetProjectName(), GetValue("ProjectID"));
                case "Client_Property": return new TreeListItem(GetClientName(), GetValue("ClientID"));
                case "Subproject_Property": return new TreeListItem(GetSubprojectName(), GetValue("SubsystemID"));
            }

            return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
        }

        /// <summary>
        /// Relationship and billing type edits go through the *Update setters so that related
        /// columns follow; for example, a project change also updates ClientId and clears
        /// SubsystemID. The percentage has no dependents and goes straight to SetPercent.
        /// </summary>
        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, Object obj)
        {
            switch (sDbColumn)
            {
                case "BillingType_Property": SetBillingTypeUpdate(obj); return;
                case "Percent_Property": SetPercent(obj); return;
                case "Project_Property": SetProjectIdUpdate(obj); return;
                case "Client_Property": SetClientIdUpdate(obj); return;
                case "Subproject_Property": SetSubprojectIdUpdate(obj); return;
            }

            base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
        }

        public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(String sDbColumn, bool bAddAllOption, bool bAddNoneOption)
        {
            switch (sDbColumn)
            {
                case "BillingType_Property":
                    {
                        return GetBillingTypeChoices();
                    }
				case "Project_Property":
					{
						// The project list is refreshed and stored in GlobalVars.GlobalProjectSet,
						// so other code that reads that global set sees the refreshed list. The
						// list includes a "none" option, which SetProjectId maps to an empty
						// project.
						GlobalVars.GlobalProjectSet = GetGlobalProjectSet(true);
						return GlobalVars.GlobalProjectSet.GetPropertyComboBoxListChoices("", false, true);
					}
				case "Client_Property":
					{
						// Refreshes and shares the global client set the same way, also with a
						// "none" option.
						GlobalVars.GlobalClientSet = GetGlobalClientSet(true);
						return GlobalVars.GlobalClientSet.GetPropertyComboBoxListChoices("", false, true);
					}
                case "Subproject_Property":
                    {
                        // Subproject choices are limited to the current project. If the project is
                        // empty, the list depends on what QueryByProject returns for an empty ID.
                        string sProjectId = GetValue("ProjectID");
                        string sSubprojectId = GetValue("SubsystemID");

                        SubprojectSet subprojectSet = new SubprojectSet(GlobalVars);
                        subprojectSet.QueryByProject(sProjectId);

                        return subprojectSet.GetPropertyComboBoxListChoices("", false, true);
                    }
            }

            return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
        }

        /// <summary>
        /// Builds the property grid entries in four categories. Editability depends on the billing
        /// type at the moment this runs: the percentage is editable only for type 0, the fixed
        /// amount only for type 1, and the date range only for type 2, so the descriptors must be
        /// rebuilt to reflect a changed billing type.
        /// </summary>
        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            List<RecordsetPropertyDescriptor> propertyDescriptors = base.GetPropertyDescriptors();

            int nBillingType = GetBillingType();
            bool bIsPercent = (nBillingType == 0);
            bool bIsFixed = (nBillingType == 1);
            bool bIsDate = (nBillingType == 2);

            // Display names come first and database or pseudo-column names second. The "_Property"
            // names here must match the cases in GetPropertyObjectValue, SetPropertyObjectValue
            // and GetPropertyComboBoxListChoices.
            propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Name", "Name",                                   new CategorySorterAttribute("Name and Description", 1, 4), new DescriptionAttribute("Billing milestone name"), new BrowsableAttribute(true), new PropertyOrderAttribute(1)));
            propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Description", "Description",                     new CategorySorterAttribute("Name and Description", 1, 4), new DescriptionAttribute("Notes for this milestone"), new BrowsableAttribute(true), new PropertyOrderAttribute(2)));
            propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Milestone date", "MilestoneDate",                new CategorySorterAttribute("Name and Description", 1, 4), new DescriptionAttribute("When this milestone should be completed and delivered"), new BrowsableAttribute(true), new PropertyOrderAttribute(3)));
            // Completed is stored as an integer (see the Integer parameters and the "0" default)
            // and shown through YesNoConverter with a bool value type.
            propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Completed", "Completed",                         new CategorySorterAttribute("Name and Description", 1, 4), new DescriptionAttribute("This portion of the job has been completed and delivered"), new BrowsableAttribute(true), new PropertyOrderAttribute(4), new ColumnValueTypeAttribute(typeof(bool)), new TypeConverterAttribute(typeof(YesNoConverter))));

            propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Billing type", "BillingType_Property",           new CategorySorterAttribute("Billing", 2, 4), new DescriptionAttribute("How to apply billing to a client invoice"), new BrowsableAttribute(true), new PropertyOrderAttribute(1)));
            propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Percentage", "Percent_Property",                 new CategorySorterAttribute("Billing", 2, 4), new DescriptionAttribute("How much of the job is to be billed at this milestone"), new BrowsableAttribute(true), new PropertyOrderAttribute(2), new ReadOnlyAttribute(!bIsPercent)));
            // The fixed amount is edited directly in the InvoiceAmt column and formatted with the
            // "c" currency format string.
            propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Fixed amount", "InvoiceAmt",                     new CategorySorterAttribute("Billing", 2, 4), new DescriptionAttribute("How much of the job is to be billed at this milestone"), new BrowsableAttribute(true), new PropertyOrderAttribute(3), new ReadOnlyAttribute(!bIsFixed), new FormattedDoubleFormatString("c"), new TypeConverterAttribute(typeof(FormattedDoubleConverter))));
            propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Start range", "StartDate",                       new CategorySorterAttribute("Billing", 2, 4), new DescriptionAttribute("Invoice only time and expenses in this date range"), new BrowsableAttribute(true), new PropertyOrderAttribute(4), new ReadOnlyAttribute(!bIsDate)));
            propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "End range", "EndDate",                           new CategorySorterAttribute("Billing", 2, 4), new DescriptionAttribute("Invoice only time and expenses in this date range"), new BrowsableAttribute(true), new PropertyOrderAttribute(5), new ReadOnlyAttribute(!bIsDate)));
            propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Invoice note", "InvoiceNote",                    new CategorySorterAttribute("Billing", 2, 4), new DescriptionAttribute("Add this note to the invoice when applying this billing milestone"), new BrowsableAttribute(true), new PropertyOrderAttribute(6)));
            propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Invoice PO", "InvoicePO",                        new CategorySorterAttribute("Billing", 2, 4), new DescriptionAttribute("Add this PO number to the invoice when applying this billing milestone"), new BrowsableAttribute(true), new PropertyOrderAttribute(7)));

            // Client, project and subproject go through pseudo-columns, so the grid shows names
            // while the row stores IDs.
            propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Client", "Client_Property",                      new CategorySorterAttribute("Client and Project", 3, 4), new DescriptionAttribute("Apply this billing invoice to a specifc client"), new BrowsableAttribute(true), new PropertyOrderAttribute(1)));
            propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Project", "Project_Property",                    new CategorySorterAttribute("Client and Project", 3, 4), new DescriptionAttribute("Apply this billing invoice to a specifc project"), new BrowsableAttribute(true), new PropertyOrderAttribute(2)));
            propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Subproject", "Subproject_Property",              new CategorySorterAttribute("Client and Project", 3, 4), new DescriptionAttribute("Apply this billing invoice to a specifc subproject"), new BrowsableAttribute(true), new PropertyOrderAttribute(3)));

            // Accepted and Countersigned follow the same integer-as-bool pattern as Completed.
            propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Accepted", "Accepted",                           new CategorySorterAttribute("Customer acceptance", 4, 4), new DescriptionAttribute("This milestone has been accepted by the customer"), new BrowsableAttribute(true), new PropertyOrderAttribute(1), new ColumnValueTypeAttribute(typeof(bool)), new TypeConverterAttribute(typeof(YesNoConverter))));
            propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Accepted by", "AcceptedBy",                       new CategorySorterAttribute("Customer acceptance", 4, 4), new DescriptionAttribute("Name of the customer that accepted this milestone deliverable"), new BrowsableAttribute(true), new PropertyOrderAttribute(2)));
            propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Accepted date", "AcceptedDate",                   new CategorySorterAttribute("Customer acceptance", 4, 4), new DescriptionAttribute("Dte this deliverable was accepted by the customer"), new BrowsableAttribute(true), new PropertyOrderAttribute(3)));
            propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Countersigned", "Countersigned",                 new CategorySorterAttribute("Customer acceptance", 4, 4), new DescriptionAttribute("This milestone has been accepted by the customer"), new BrowsableAttribute(true), new PropertyOrderAttribute(4), new ColumnValueTypeAttribute(typeof(bool)), new TypeConverterAttribute(typeof(YesNoConverter))));
            propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Countersigned by", "CountersignedBy",               new CategorySorterAttribute("Customer acceptance", 4, 4), new DescriptionAttribute("Name of the customer that accepted this milestone deliverable"), new BrowsableAttribute(true), new PropertyOrderAttribute(5)));
            propertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Countersigned date", "CountersignedDate",         new CategorySorterAttribute("Customer acceptance", 4, 4), new DescriptionAttribute("Dte this deliverable was accepted by the customer"), new BrowsableAttribute(true), new PropertyOrderAttribute(6)));

            return propertyDescriptors;
        }
        #endregion
    }
}
