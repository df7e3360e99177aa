/*
 * Loads, edits and presents rows of the Clients table, where each row is a customer company with
 * main and billing contact and address columns, and one row can be flagged as the user's own
 * company. The constructor sets the table metadata and wires positional OleDb select, update,
 * insert and delete commands into the DataAdapter, so Fill and Update go through them. Lookup
 * helpers mostly work on a fresh ClientSet, or on one returned by GetClientSet, so the rows
 * already loaded in this instance are left alone. Address text is built as RTF with {\par} breaks.
 * The menu builders produce captions that PerformMenuItem matches by text, and the grid hooks add
 * a hidden Clients.Folder column so records can be grouped by folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.ComponentModel;
using System.Windows.Forms;

namespace cysafen
{
#pragma warning disable 0168
#pragma warning disable 0219
//
// Customer clients of your own business
//
public class ClientSet : BaseDataSet
{
    public const string CLNTIDLISTPREFIX = "CLNT:";

    /// <summary>
    /// Sets the table metadata first and then builds the four adapter commands on the same
    /// Connection, so a new instance is ready to Fill and Update without further setup.
    /// </summary>
    public ClientSet(GlobalVars gv) : base(gv)
    {
        sDbTable = "Clients";
        // sDbNameColumn starts as the bracketed database column here, but InitializeGridColumns
        // later replaces it with "Name" on this same instance.
        sDbNameColumn = "[Company name]";
        sDbOrderBy = "Clients.[Company name]";
        // New or renamed names are expected to be distinct across clients, and the create, rename
        // and duplicate paths below also call QueryUniqueName themselves.
        bEnsureUniqueName = true;
        sImageName = Images.RECORD_CLIENT_ENABLED;
        sDisplayName = "Client";
        sDisplayDesc = "Customer for which jobs are performed";
        sAllItems = "All clients";
        
        // Opening the properties of a client from the UI needs the UserSet.UR_ADMIN_OBJECTS right.
        nUIActionPropertiesRequiresRight = UserSet.UR_ADMIN_OBJECTS;

        // ProjectSet is the one type listed here, since projects hang under a client (see the
        // projects window built in AddNewWindowForClientProjects).
        InterestedTypes = new List<Type> { typeof(ProjectSet) };

        // This default select loads every client sorted by company name. Query and
        // QueryThisCompanyId swap in narrower selects.
        SelectCommand = new OleDbCommand(
    		"SELECT * FROM Clients ORDER BY [Company name]", Connection);
        // Each select may run for up to 30 seconds before OleDb gives up.
        SelectCommand.CommandTimeout = 30;
        DataAdapter.SelectCommand = SelectCommand;

        UpdateCommand = new OleDbCommand(
            "UPDATE Clients SET [Modified] = ?, [Company name] = ?, [Description] = ?, [Active] = ?, [Main contact] = ?, [Main contact phone] = ?, [Main contact mobile] = ?, [Main contact fax] = ?, [Main contact email] = ?, [Main Address1] = ?, [Main Address2] = ?, [Main City] = ?, [Main State] = ?, [Main Zip] = ?, [Main Country] = ?, [Billing contact] = ?, [Billing contact phone] = ?, [Billing contact mobile] = ?, [Billing contact fax] = ?, [Billing contact email] = ?, [Billing Address1] = ?, [Billing Address2] = ?, [Billing City] = ?, [Billing State] = ?, [Billing Zip] = ?, [Billing Country] = ?, Status = ?, Priority = ?, [Terms] = ?, [Web] = ?, [Invoice Note] = ?, [This company] = ?, [Tax rate] = ?, [Tax ID] = ?, [Login] = ?, [WkgpBitmask] = ?, [CurrencyID] = ?, [Folder] = ?, [Attachments] = ? REPL_COL_EQ_QUEST WHERE (GUID = ?)", Connection);
        // OleDb binds "?" markers by position, not by name, so the parameters must be added in the
        // same order as the columns in the SET list above. Each source column name tells the
        // adapter which DataRow field supplies the value on Update.
        UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Company name", OleDbType.VarWChar, 255, "Company name"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Main contact", OleDbType.VarWChar, 255, "Main contact"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Main contact phone", OleDbType.VarWChar, 255, "Main contact phone"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Main contact mobile", OleDbType.VarWChar, 255, "Main contact mobile"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Main contact fax", OleDbType.VarWChar, 255, "Main contact fax"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Main contact email", OleDbType.VarWChar, 255, "Main contact email"));
        // The address and invoice note parameters use a much larger size than the 255 used for the
        // other text columns, so long multi-line text is not cut short.
        UpdateCommand.Parameters.Add(new OleDbParameter("Main Address1", OleDbType.VarWChar, 1073741823, "Main Address1"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Main Address2", OleDbType.VarWChar, 1073741823, "Main Address2"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Main City", OleDbType.VarWChar, 255, "Main City"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Main State", OleDbType.VarWChar, 255, "Main State"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Main Zip", OleDbType.VarWChar, 255, "Main Zip"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Main Country", OleDbType.VarWChar, 255, "Main Country"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Billing contact", OleDbType.VarWChar, 255, "Billing contact"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Billing contact phone", OleDbType.VarWChar, 255, "Billing contact phone"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Billing contact mobile", OleDbType.VarWChar, 255, "Billing contact mobile"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Billing contact fax", OleDbType.VarWChar, 255, "Billing contact fax"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Billing contact email", OleDbType.VarWChar, 255, "Billing contact email"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Billing Address1", OleDbType.VarWChar, 1073741823, "Billing Address1"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Billing Address2", OleDbType.VarWChar, 1073741823, "Billing Address2"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Billing City", OleDbType.VarWChar, 255, "Billing City"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Billing State", OleDbType.VarWChar, 255, "Billing State"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Billing Zip", OleDbType.VarWChar, 255, "Billing Zip"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Billing Country", OleDbType.VarWChar, 255, "Billing Country"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Status", OleDbType.VarWChar, 255, "Status"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Priority", OleDbType.VarWChar, 255, "Priority"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Terms", OleDbType.VarWChar, 255, "Terms"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Web", OleDbType.VarWChar, 255, "Web"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Invoice Note", OleDbType.VarWChar, 1073741823, "Invoice Note"));
        // This company, Tax rate and Tax ID are declared with size 50, unlike most other text
        // parameters.
        UpdateCommand.Parameters.Add(new OleDbParameter("This company", OleDbType.VarWChar, 50, "This company"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Tax rate", OleDbType.VarWChar, 50, "Tax rate"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Tax ID", OleDbType.VarWChar, 50, "Tax ID"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Login", OleDbType.Integer, 4, "Login"));
        UpdateCommand.Parameters.Add(new OleDbParameter("WkgpBitmask", OleDbType.VarWChar, 255, "WkgpBitmask"));
        UpdateCommand.Parameters.Add(new OleDbParameter("CurrencyID", OleDbType.VarWChar, 255, "CurrencyID"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Folder", OleDbType.VarWChar, 255, "Folder"));
        UpdateCommand.Parameters.Add(new OleDbParameter(COL_ATTACHMENTS, OleDbType.VarWChar, 255, COL_ATTACHMENTS));

        // GUID is added after all SET parameters because it fills the final "?" in the WHERE
        // clause, which picks the row to update.
        UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
        InsertCommand = new OleDbCommand(
            "INSERT INTO Clients ([GUID], [Created], [Modified], [Company name], [Description], [Active], [Main contact], [Main contact phone], [Main contact mobile], [Main contact fax], [Main contact email], [Main Address1], [Main Address2], [Main City], [Main State], [Main Zip], [Main Country], [Billing contact], [Billing contact phone], [Billing contact mobile], [Billing contact fax], [Billing contact email], [Billing Address1], [Billing Address2], [Billing City], [Billing State], [Billing Zip], [Billing Country], [Status], [Priority], [Terms], [Web], [Invoice Note], [This company], [Tax rate], [Tax ID], [Login], [WkgpBitmask], [CurrencyID], [Folder], [Attachments] REPL_COL_NAME) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ? REPL_QUEST_LIST)", Connection);
        // The insert list starts with GUID and Created, which the update does not write. Parameter
        // order must follow the column list in the INSERT text exactly.
        InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
        InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
        InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
        InsertCommand.Parameters.Add(new OleDbParameter("Company name", OleDbType.VarWChar, 255, "Company name"));
        InsertCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
        InsertCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
        InsertCommand.Parameters.Add(new OleDbParameter("Main contact", OleDbType.VarWChar, 255, "Main contact"));
        InsertCommand.Parameters.Add(new OleDbParameter("Main contact phone", OleDbType.VarWChar, 255, "Main contact phone"));
        InsertCommand.Parameters.Add(new OleDbParameter("Main contact mobile", OleDbType.VarWChar, 255, "Main contact mobile"));
        InsertCommand.Parameters.Add(new OleDbParameter("Main contact fax", OleDbType.VarWChar, 255, "Main contact fax"));
        InsertCommand.Parameters.Add(new OleDbParameter("Main contact email", OleDbType.VarWChar, 255, "Main contact email"));
        InsertCommand.Parameters.Add(new OleDbParameter("Main Address1", OleDbType.VarWChar, 1073741823, "Main Address1"));
        InsertCommand.Parameters.Add(new OleDbParameter("Main Address2", OleDbType.VarWChar, 1073741823, "Main Address2"));
        InsertCommand.Parameters.Add(new OleDbParameter("Main City", OleDbType.VarWChar, 255, "Main City"));
        InsertCommand.Parameters.Add(new OleDbParameter("Main State", OleDbType.VarWChar, 255, "Main State"));
        InsertCommand.Parameters.Add(new OleDbParameter("Main Zip", OleDbType.VarWChar, 255, "Main Zip"));
        InsertCommand.Parameters.Add(new OleDbParameter("Main Country", OleDbType.VarWChar, 255, "Main Country"));
        InsertCommand.Parameters.Add(new OleDbParameter("Billing contact", OleDbType.VarWChar, 255, "Billing contact"));
        InsertCommand.Parameters.Add(new OleDbParameter("Billing contact phone", OleDbType.VarWChar, 255, "Billing contact phone"));
        InsertCommand.Parameters.Add(new OleDbParameter("Billing contact mobile", OleDbType.VarWChar, 255, "Billing contact mobile"));
        InsertCommand.Parameters.Add(new OleDbParameter("Billing contact fax", OleDbType.VarWChar, 255, "Billing contact fax"));
        InsertCommand.Parameters.Add(new OleDbParameter("Billing contact email", OleDbType.VarWChar, 255, "Billing contact email"));
        InsertCommand.Parameters.Add(new OleDbParameter("Billing Address1", OleDbType.VarWChar, 1073741823, "Billing Address1"));
        InsertCommand.Parameters.Add(new OleDbParameter("Billing Address2", OleDbType.VarWChar, 1073741823, "Billing Address2"));
        InsertCommand.Parameters.Add(new OleDbParameter("Billing City", OleDbType.VarWChar, 255, "Billing City"));
        InsertCommand.Parameters.Add(new OleDbParameter("Billing State", OleDbType.VarWChar, 255, "Billing State"));
        InsertCommand.Parameters.Add(new OleDbParameter("Billing Zip", OleDbType.VarWChar, 255, "Billing Zip"));
        InsertCommand.Parameters.Add(new OleDbParameter("Billing Country", OleDbType.VarWChar, 255, "Billing Country"));
        InsertCommand.Parameters.Add(new OleDbParameter("Status", OleDbType.VarWChar, 255, "Status"));
        InsertCommand.Parameters.Add(new OleDbParameter("Priority", OleDbType.VarWChar, 255, "Priority"));
        InsertCommand.Parameters.Add(new OleDbParameter("Terms", OleDbType.VarWChar, 255, "Terms"));
        InsertCommand.Parameters.Add(new OleDbParameter("Web", OleDbType.VarWChar, 255, "Web"));
        InsertCommand.Parameters.Add(new OleDbParameter("Invoice Note", OleDbType.VarWChar, 1073741823, "Invoice Note"));
        InsertCommand.Parameters.Add(new OleDbParameter("This company", OleDbType.VarWChar, 50, "This company"));
        InsertCommand.Parameters.Add(new OleDbParameter("Tax rate", OleDbType.VarWChar, 50, "Tax rate"));
        InsertCommand.Parameters.Add(new OleDbParameter("Tax ID", OleDbType.VarWChar, 50, "Tax ID"));
        InsertCommand.Parameters.Add(new OleDbParameter("Login", OleDbType.Integer, 4, "Login"));
        InsertCommand.Parameters.Add(new OleDbParameter("WkgpBitmask", OleDbType.VarWChar, 255, "WkgpBitmask"));
        InsertCommand.Parameters.Add(new OleDbParameter("CurrencyID", OleDbType.VarWChar, 255, "CurrencyID"));
        InsertCommand.Parameters.Add(new OleDbParameter("Folder", OleDbType.VarWChar, 255, "Folder"));
        InsertCommand.Parameters.Add(new OleDbParameter(COL_ATTACHMENTS, OleDbType.VarWChar, 255, COL_ATTACHMENTS));
        // Custom columns for the CLIENTS view are appended to both commands. The boolean passed
        // differs, false for the update and true for the insert.
        AddCustomColumns(UpdateCommand, ColumnSet.VIEW_TYPE.CLIENTS, false);
        AddCustomColumns(InsertCommand, ColumnSet.VIEW_TYPE.CLIENTS, true);
        // Deletes match on GUID alone, so one parameter sourced from the row's GUID is enough.
        DeleteCommand = new OleDbCommand("DELETE FROM Clients WHERE ([GUID] = ?)", Connection);
        DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
        // Update, insert and delete are only assigned to the adapter here, after all their
        // parameters exist.
        DataAdapter.SelectCommand = SelectCommand;
        DataAdapter.UpdateCommand = UpdateCommand;
        DataAdapter.InsertCommand = InsertCommand;
        DataAdapter.DeleteCommand = DeleteCommand;
    }

    /// <summary>
    /// Lets base-class code make another ClientSet on the same GlobalVars without knowing the
    /// concrete type.
    /// </summary>
    protected override BaseDataSet CreateInstance()
    {
        return new ClientSet(GlobalVars);
    }

    /// <summary>
    /// New rows start as active and not marked as the user's own company. Both flags are stored as
    /// the strings "1" and "0".
    /// </summary>
    public override void InitRowEnd(ref DataRow NewRow)
    {
        NewRow["Active"] = "1";
        NewRow["This company"] = "0";
    }

    //
    // SELECT
    //
    // sGuid ~ GUID
    //
    public bool Query(string sGuid)
    {
        string stmt = "";

        stmt += "GUID LIKE ?";
        SelectCommand = new OleDbCommand(
            "SELECT * FROM Clients WHERE " + stmt, Connection);
        SelectCommand.Parameters.AddWithValue("GUID", (object)sGuid ?? "");
        DataAdapter.SelectCommand = SelectCommand;
        // After Fill this instance holds only the matching rows, not the full list the
        // constructor's select would load.
        Fill();
        return GetNumRecords() > 0;                  
    }

    // if the client is a client id in this dataset
    public bool VerifyClientId(string sClientId)
    {
        if (string.IsNullOrEmpty(sClientId))
            return false;

        ClientSet cs = GetClientSet(sClientId, false);

        if (cs != null)
            return true;

        return false;
    }

    // set the ClientSet to the company with [This company] == 1
    // return the guid of the record
    public string QueryThisCompanyId()
    {
        string stmt = "";

        // Matches the "1" that marks the user's own company. InitRowEnd writes "0" for every new
        // row.
        stmt += "[This company] = 1";

        ClientSet cs;

        cs = new ClientSet(GlobalVars);

        // There is no ORDER BY, so if several rows carry the flag, which one is returned depends
        // on the row order the database produces.
        cs.SelectCommand = new OleDbCommand(
            "SELECT * FROM Clients WHERE " + stmt, cs.Connection);
        cs.DataAdapter.SelectCommand = cs.SelectCommand;
        cs.Fill();

        DataTable dt = cs.Tables[cs.sDbTable];

        if (dt == null)
            return null;

        if (dt.Rows == null || dt.Rows.Count == 0)
            return "";

        return cs.GetGUID();
    }


    /// <summary>
    /// Looks up the own-company id and then reads its Tax ID. If no such company is found, or
    /// GetClientSet returns null for the id, the result is "".
    /// </summary>
    public string QueryThisCompanyTaxId()
    {
        string sTempClientId;
        ClientSet cs = null;

        // The id may be null or "" when no company is flagged. It goes to GetClientSet unchanged,
        // and only a null result is checked.
        sTempClientId = QueryThisCompanyId();

        cs = GetClientSet(sTempClientId, false);
        if (cs == null)
            return "";

        return cs.GetValue("Tax ID");
    }

    /// <summary>
    /// Returns the own company's address block using the billing address when present, with both
    /// the company and contact names included. If no company is flagged, QueryClientAddress returns
    /// "" because the id is empty.
    /// </summary>
    public string QueryThisCompanyAddress()
    {
        string sTempClientId;
        sTempClientId = QueryThisCompanyId();
        return QueryClientAddress(sTempClientId, true, true, true);
    }

    //
    // query current record's name and address fields and return string
    //
    public string QueryClientAddress()
    {
        string sGuid = GetGUID();
        return QueryClientAddress(sGuid, true, true, true);
    }


    // query record's name and address fields and return string
    //
    // sClientId is a valid client id that may or may not be in this dataset
    // if it's not return an empty string
    public string QueryClientAddress(string sClientId, bool bBillingAdr,
        bool bClientName, bool bContactName)
    {
        if (string.IsNullOrEmpty(sClientId))
            return "";

        ClientSet cs = GetClientSet(sClientId, false);

        if (cs == null)
            return "";

        return cs.GetRtfAddress(bBillingAdr, bClientName, bContactName);

    }

    //
    // GetRtfAddress - return client address block with newlines for RTF
    //
    // bBillingAdrs = true if want to use billing address fields
    public string GetRtfAddress(bool bBillingAdr, bool bClientName,
        bool bContactName)
    {
        string s = "";
        string sName;
        string sContact;
        string sAdrOneLine;
        string sAdrTwoLine;
        string sCity;
        string sState;
        string sZip;
        string sCountry;

        // A billing address counts only if Billing Address1 is filled. Otherwise every field,
        // contact included, comes from the Main columns, so a blank Billing Address1 switches the
        // whole block to main.
        if (bBillingAdr && string.IsNullOrEmpty(GetPropertyObjectValueAsString("Billing Address1")))
            bBillingAdr = false;

        sName = GetPropertyObjectValueAsString("Company name");
        sContact = GetPropertyObjectValueAsString(bBillingAdr ? "Billing contact" : "Main contact");
        sAdrOneLine = GetPropertyObjectValueAsString(bBillingAdr ? "Billing Address1" : "Main Address1");
        sAdrTwoLine = GetPropertyObjectValueAsString(bBillingAdr ? "Billing Address2" : "Main Address2");
        sCity = GetPropertyObjectValueAsString(bBillingAdr ? "Billing City" : "Main City");
        sState = GetPropertyObjectValueAsString(bBillingAdr ? "Billing State" : "Main State");
        sZip = GetPropertyObjectValueAsString(bBillingAdr ? "Billing Zip" : "Main Zip");
        sCountry = GetPropertyObjectValueAsString(bBillingAdr ? "Billing Country" : "Main Country");

        // The single & evaluates both sides, but the result is the same as &&: the contact line
        // appears only when it is non-empty and requested.
        if (!string.IsNullOrEmpty(sContact) & bContactName)
            s += sContact + "{\\par}";
        if (!string.IsNullOrEmpty(sName) & bClientName)
            s += sName + "{\\par}";
        // Each non-empty line is followed by an RTF paragraph mark. The city line below gets no
        // trailing mark, so the block does not end with a blank line unless a country follows.
        if (!string.IsNullOrEmpty(sAdrOneLine))
            s += sAdrOneLine + "{\\par}";
        if (!string.IsNullOrEmpty(sAdrTwoLine))
            s += sAdrTwoLine + "{\\par}";
        // With contact X, name N, Address1 A1, an empty Address2, city C, state S, zip Z and no
        // country, the result is X{\par}N{\par}A1{\par}C, S Z. Without a state the last line is "C
        // Z". With city and zip both empty it still adds a single space.
        if (!string.IsNullOrEmpty(sState))
            s += sCity + ", " + sState + " " + sZip;
        else
            s += sCity + " " + sZip;
        // The country is prefixed with a mark so it goes on its own line after the city line.
        if (!string.IsNullOrEmpty(sCountry))
            s += "{\\par}" + sCountry;

        return s;
    }


    
    /// <summary>
    /// Searches only the rows already loaded in this instance's Clients table, comparing names
    /// case-insensitively. It returns the first match's GUID, or null if the table is absent or
    /// nothing matches. For example "acme" finds a row named "ACME".
    /// </summary>
    public string FindClientGuidByName(string sFindClient)
    {
        DataTable c = Tables["Clients"];

        if (c == null)
            return null;

        foreach (DataRow row in c.Rows)
        {
            string s = row["Company name"].ToString();
            if (string.Compare(s, sFindClient, true) == 0)
            {
                return row["GUID"].ToString();
            }
        }

        return null;
    }
    /// <summary>
    /// The reverse lookup over the loaded rows, but the GUID comparison is case-sensitive
    /// (ignoreCase false), so a GUID differing only in letter case does not match. It returns null
    /// when the table is absent or nothing matches.
    /// </summary>
    public string FindClientNameByGuid(string sClientGuid)
    {
        DataTable c = Tables["Clients"];

        if (c == null)
            return null;

        foreach (DataRow row in c.Rows)
        {
            string s = row["GUID"].ToString();
            if (string.Compare(s, sClientGuid, false) == 0)
            {
                return row["Company name"].ToString();
            }
        }

        return null;
    }

    /// <summary>
    /// Removes the current record through DeleteRecord and then calls GetGlobalClientSet with true.
    /// The call comes after the delete.
    /// </summary>
    public override void DeleteRecordAndDependents()
    {
        string sClientId = GetGUID();

        DeleteRecord();

        GetGlobalClientSet(true);
    }

    /// <summary>
    /// The name is made unique through a throwaway ClientSet before a second set creates the
    /// record. The caller gets back the set that holds the saved row, not an id.
    /// </summary>
    public BaseDataSet CreateNewClient(string sNewName)
    {
        sNewName = new ClientSet(GlobalVars).QueryUniqueName(sNewName);

        ClientSet cs = new ClientSet(GlobalVars);
        cs.CreateRecord();
        cs.SetValue("Company Name", sNewName);
        cs.Update();

        return cs;
    }

    //
    // caller is BaseDataSet.PerformMenuItem, if this is the selected recordset
    //
    public override BaseDataSet UIActionCreateNewRecord(
        string sName, System.DateTime NewStart, string sUserId)
    {
        if (string.IsNullOrEmpty(sUserId))
            sUserId = new UserSet(GlobalVars).QueryFirstAdminUserId();

        if (string.IsNullOrEmpty(sName))
            sName = "New client";

        ClientSet cs = new ClientSet(GlobalVars);
        cs.CreateRecord();
        cs.SetValue("Company Name", sName);
        cs.Update();

        return cs;
    }

    //
    // rename the current client
    //
    public void RenameAndUpdate(string sNewName)
    {
        string sOldName = GetName();

        // The comparison ignores case, so a change only in letter case, such as "abc" to "ABC", is
        // dropped and nothing is saved.
        if (string.Compare(sOldName, sNewName, true) == 0)
            return;      // can't change the name to what it already is

        // This check runs after the equality test, so an empty new name on a record with a
        // non-empty name becomes the old name plus " - copy".
        if (string.IsNullOrEmpty(sNewName))
            sNewName = sOldName + " - copy";

        // Even the derived name goes through QueryUniqueName, so a clash with an existing client
        // is settled before SetValue.
        sNewName = new ClientSet(GlobalVars).QueryUniqueName(sNewName);

        SetValue("Company Name", sNewName);
        Update();
    }


    //
    // Duplicate - duplicate this client
    //
    //
    public string Duplicate(string sNewName)
    {
        string sNewClientId;

        DataTable dtThis = Tables[sDbTable];

        if (dtThis == null)				// no table
	    return "";

	int nNumRows = dtThis.Rows.Count;
	if (nNumRows == 0)
	    return "";

        sNewName = new ClientSet(GlobalVars).QueryUniqueName(sNewName);

	ClientSet cs = new ClientSet(GlobalVars);
	// CreateRecord supplies the new record's id, which must be kept because the ItemArray copy
	// below overwrites every column, GUID included.
	string sTempClientId = cs.CreateRecord();
	DataTable dtNew = cs.Tables[cs.sDbTable];
	if (dtNew == null || dtNew.Rows.Count == 0)
	    return "";

	// set date strings
	DateTime dtnow = DateTime.Now;
	// The timestamps are stored as text from the short date plus the long time, so their format
	// follows the current culture.
	string sNow = dtnow.ToShortDateString() + " " + dtnow.ToLongTimeString();

        BaseDataSet bds = new BaseDataSet(GlobalVars);
        // A second uniqueness pass goes through BaseDataSet, given the new record's id and this
        // table name, after the record exists.
        sNewName = bds.QueryUniqueName(sNewName, sTempClientId, this.sDbTable);

        // Copying the whole ItemArray brings over every column value. The GUID, Created and
        // Modified values are written back afterwards, so this line must stay first.
        dtNew.Rows[0].ItemArray = dtThis.Rows[0].ItemArray;
	dtNew.Rows[0]["GUID"] = sTempClientId;
	dtNew.Rows[0]["Created"] = sNow;
	dtNew.Rows[0]["Modified"] = sNow;

	// The name is set last and Update then inserts the row through cs's adapter.
	cs.SetValue("Company Name", sNewName);
	cs.Update();
        
	return cs.GetGUID();
    }

    /// <summary>
    /// Runs a script against this client and returns its text. Any exception is turned into its
    /// message string instead of being thrown to the caller. An empty id or a null ScriptSet gives
    /// "", and a script not available to the logged-in user gives a fixed notice.
    /// </summary>
    public override string GetScriptValue(string sScriptId, BaseDisplayOptions DisplayOptions)
    {
        try
        {
            if (string.IsNullOrEmpty(sScriptId))
                return "";

            ScriptSet ss = GetScriptSet(sScriptId, false);
            if (ss == null)
                return "";

            if (!ss.CheckAvailableToLoggedInUser())
                return "Unavailable to this user";

            // Both the display options and this record's GUID are placed on the script before Run,
            // so the script works on this client.
            ss.Options = DisplayOptions;
            ss.sScriptTempClientId = this.GetValue("GUID");

            return ss.Run(this);
        }
        catch (System.Exception e)
        {
            return e.Message;
        }
    }

    /// <summary>
    /// Every import row is accepted with an empty error. No column or value check is done here.
    /// </summary>
    public override bool CanImportDataRow(string[] ImportColumnNames, string[] RowValues, out string sError)
    {
        sError = "";
        return true;
    }


    /// <summary>
    /// Builds the right-click menu for one client, returning an empty list when no record is
    /// loaded. The captions "Duplicate" and "Rename" must match the strings tested in
    /// PerformMenuItem, or those items fall through to the base handler.
    /// </summary>
    public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
    {
        List<MenuCmdItem> tcmRoot;

        tcmRoot = new List<MenuCmdItem>();

        if (!this.HasRecord())
            return tcmRoot;

        // True only when a selected recordset exists and its table name, lowercased, is "clients".
        // For example, a selected project grid gives false and hides the Admin submenu.
        bool bGridOn = !(SelectedRecordset == null || SelectedRecordset.sDbTable.ToLower() != "clients");

        // Client

        MenuCmdItem tcm = new MenuCmdItem("Client: " + GetName(), Images.RECORD_CLIENT_ENABLED);
        tcm.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));
        tcm.Items.Add(new MenuCmdItem("New client", Images.ADD, this, typeof(ClientSet)));
        // The rename prompt is pre-filled with the current name. If it is left unchanged,
        // PerformMenuItem passes that name to RenameAndUpdate, which then returns without saving.
        tcm.Items.Add(new MenuCmdItem("Rename", null, SelectedRecordset, this, Prompt.PromptForValue("Rename Client", "Enter a new name to proceed.", GetName(), false)));
        // Delete uses a double-verification prompt compared against Prompt.sDoubleVerifyYES, so
        // one confirmation click is not enough.
        tcm.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, 
            this, Prompt.YesNoWithDoubleVerification("Delete Client", "Are you sure you want to delete the client?\r\n    " + GetName() + "\r\n\r\nThis will delete all projects, subprojects, tasks, time logs and expenses. This cannot be undone.\r\n\r\nDo you wish to proceed?", Prompt.sDoubleVerifyYES)));
        // The suggested duplicate name is the current name plus " - Copy". QueryUniqueName in
        // Duplicate still adjusts it if that name is taken.
        tcm.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset,
            this, Prompt.PromptForValue("Duplicate Client", "Are you sure you want to duplicate this client?\r\nEnter a new name to proceed.", GetName() + " - Copy", false)));
        tcm.Items.Add(new MenuCmdItem("-", ""));
        AddNewWindowForClientProjects(tcm);

        tcmRoot.Add(tcm);

        ///
        /// Admin
        ///
        if (bGridOn)
        {
            MenuCmdItem tcmAdmin;

            tcmAdmin = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, SelectedRecordset, this);
            tcmAdmin.Items.Add(new MenuCmdItem("Billing rates", Images.RECORD_BILLINGUSER_ENABLED, this, "ShowBillingRatesGridView"));
            tcmAdmin.Items.Add(new MenuCmdItem("Custom fields", Images.GRID, this, "ShowCustomColumnsGridView"));
            tcmRoot.Add(tcmAdmin);
        }

        List<MenuCmdItem> tciBase;
        // Base-class items come after the client and admin menus, behind a separator that is added
        // only when the base returns at least one item.
        tciBase = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
        if (tciBase != null && tciBase.Count > 0)
        {
            tcmRoot.Add(new MenuCmdItem("-", ""));
            tcmRoot.AddRange(tciBase);
        }


        return tcmRoot;
    }


    /// <summary>
    /// Menu shown when no single client is targeted. It always offers New client and the Admin
    /// submenu, with no grid or record check.
    /// </summary>
    public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
    {
        List<MenuCmdItem> tcmList;
	tcmList = new List<MenuCmdItem>();
            
        tcmList.Add(new MenuCmdItem("New client", Images.ADD, this, typeof(ClientSet)));

            
        ///
        /// Admin
        ///

        MenuCmdItem tcmAdmin = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, this, this);
        tcmAdmin.Items.Add(new MenuCmdItem("Billing rates", Images.RECORD_BILLINGUSER_ENABLED, this, "ShowBillingRatesGridView"));
        tcmAdmin.Items.Add(new MenuCmdItem("Custom fields", Images.GRID, this, "ShowCustomColumnsGridView"));
        tcmList.Add(tcmAdmin);

        return tcmList;
    }

    /// <summary>
    /// Adds an item that opens a project grid filtered to this client's GUID. A new uppercase GUID
    /// is generated on each call, so the content description, such as "GRIDWINDOW-" plus that GUID,
    /// differs on every menu build.
    /// </summary>
    private void AddNewWindowForClientProjects(MenuCmdItem Menu)
    {
        MenuCmdItem tcmWindowClient = new MenuCmdItem("New Window: Projects under this client", "");

        // Projects window
        NewWindowInfo wdb;
        wdb = new NewWindowInfo();
        RecordsetGridDisplayOptions DispOptions = new RecordsetGridDisplayOptions(GlobalVars);
        DispOptions.SetFilterValue("Clients", GetGUID());
        string sNewId = System.Guid.NewGuid().ToString().ToUpper();
        wdb.Recordset = new ProjectSet(GlobalVars);
        wdb.DisplayOptionsOptions = DispOptions;
        wdb.sTitle = "Projects";
        wdb.ContentType = CONTENTTYPE.PROJECTSGRID;
        wdb.sContentDescription = CONTENTTYPE.GRIDWINDOW.ToString() + "-" + sNewId;
        tcmWindowClient.NewWindowInfo = wdb;
        tcmWindowClient.TargetRecordset = this;
        tcmWindowClient.SenderRecordset = this;

        Menu.Items.Add(tcmWindowClient);
    }


    /// <summary>
    /// Perform actions for recordset specific commands and selected recordsets.
    /// </summary>
    /// 
    public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, 
        AppContext AppContext, out string sNewRecordId, out MenuCmdItem
        PostProcessMenuCmdItem)
    {

        // sNewRecordId starts as the current record's GUID, so Rename and any case that does not
        // change it report the same record as selected.
        PostProcessMenuCmdItem = null;

	//
	// On Success, the selected record will be the new record
	// 
	sNewRecordId = GetGUID();
        string sSelectedRecordID = this.GetGUID();
        string sSelectedName = this.GetName();


	switch (sMenuText)
	{
	    // Uses the prompt's text only if a non-empty value was entered, otherwise the current
	    // name. Duplicate returns "" on failure, and that becomes sNewRecordId.
	    case "Duplicate":
		string sNewName = sSelectedName;
		if (MenuCmdItem != null && MenuCmdItem.Prompt != null
			&& MenuCmdItem.Prompt.bValueEntered
			&& !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
		    sNewName = MenuCmdItem.Prompt.sValue;
                sNewRecordId = this.Duplicate(sNewName);
		break;
	    // Falls back to the current name when the prompt is empty. RenameAndUpdate then sees an
	    // equal name and does nothing.
	    case "Rename":
		if (MenuCmdItem != null && MenuCmdItem.Prompt != null
			&& MenuCmdItem.Prompt.bValueEntered
			&& !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
		    sSelectedName = MenuCmdItem.Prompt.sValue;
                this.RenameAndUpdate(sSelectedName);
		break;
	    // Every other caption, including Delete and Properties, is handled by the base class,
	    // which sets both out values itself.
	    default:
	        base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
		break;
	}
    }



    /// <summary>
    /// The client ClientSet maps to the Clients table, which is the only
    /// one that is guaranteed to have an 'Active' column.
    /// 
    /// We take the view on a per-table basis, that it is up to the user
    /// to deal with items that are associated with inactive clients.
    /// 
    /// </summary>
    /// <param name="DisplayOptions"></param>
    /// <returns></returns>
    public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
    {
        // Filters are appended to stmt in a fixed order by the Add helpers, and the finished
        // string is returned.
        string stmt = "";

        string sRemoveFilter = DisplayOptions.GetFilterValue("Remove filter");
        if (!string.IsNullOrEmpty(sRemoveFilter))
        {
            // The value "Unfiltered", compared without regard to case, returns "" before any other
            // filter is applied, so date, client, active and name filters are all ignored.
            if (string.Compare(sRemoveFilter, "Unfiltered", true) == 0)
                return "";
        }

        DisplayOptions.AddDateRangeWhereClause(
            DisplayOptions.GetFilterValue("Created"), "Clients.Created", ref stmt);
	    
	// In this table the client id is the row's own GUID, so a "Clients" filter value selects
	// clients by their GUID column.
	AddClientWhereClause(DisplayOptions.GetFilterValue("Clients"), "GUID", ref stmt);	// Special: GUID = Client
	AddActiveWhereClause(DisplayOptions.GetFilterValue("Active"), "Clients.Active", ref stmt);
	AddItemNameWhereClause(DisplayOptions.GetFilterValue("Item name"), "Clients.[Company name]", ref stmt);

	return stmt;
    }

    /// <summary>
    /// There are many columns in this recordset.
    /// </summary>
    /// <returns></returns>
    public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
    {
        // Starts from the base columns and makes the grid sort by company name ascending by
        // default.
        GridColumns Cols;

        Cols = base.InitializeGridColumns(Options);
        Cols.sSortDbColumn = "Clients.[Company name]";
        Cols.bSortAscending = true;

        //
        // This allows "ORDER BY Name" in the SQL
        //
        sDbNameColumn = "Name";

        return Cols;
    }
    


    /// <summary>
    /// There are a lot of columns in this ClientSet.
    /// </summary>
    /// <param name="DisplayOptions"></param>
    /// <returns></returns>
    public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
    {
        // Starts from the columns generated from the property descriptors and then adjusts a few
        // of them by database name. Each adjustment is skipped when the column is not found.
        List<GridColumn> x;
        x = CreateGridColumnsFromPropertyDescriptors();

        // Sometimes there property name, display name, and data column
        GridColumn col;
        col = FindGridColumnByDbName(x, "Clients.[Company Name]");
        if (col != null)
        {
            col.sAliasName = "Company Name";
            col.sDbSqlOrderBy = "Clients.[Company Name]";
        }
        col = FindGridColumnByDbName(x, "Clients.Description");
        if (col != null)
        {
            // Description is sorted by its first 25 characters, using LEFT when
            // GlobalVars.bMsAccess is set and SUBSTRING otherwise.
            col.sDbSqlOrderBy = GlobalVars.bMsAccess ? "LEFT(Clients.Description, 25)" : "SUBSTRING(Clients.Description, 1, 25)";
        }
        col = FindGridColumnByDbName(x, "Clients.Attachments");
        if (col != null)
        {
            // Attachments gets the same 25-character sort expression as Description.
            col.sDbSqlOrderBy = GlobalVars.bMsAccess ? "LEFT(Clients.Attachments, 25)" : "SUBSTRING(Clients.Attachments, 1, 25)";
        }
        col = FindGridColumnByDbName(x, "Assign_Property");
        if (col != null)
        {
            // The user-assignment column cannot be used for sorting.
            col.bCanSortBy = false;
        }

        return x;
    }

    public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
    {
        // Adds company name, description and active after whatever the base chooses, in that
        // order.
        List<GridColumn> Cols;
        Cols = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

        FindAndAddGridColumnByDbColumn(AllGridColumns, Cols, "Clients.[Company Name]");
        FindAndAddGridColumnByDbColumn(AllGridColumns, Cols, "Clients.Description");
        FindAndAddGridColumnByDbColumn(AllGridColumns, Cols, "Clients.Active");

        return Cols;
    }


    /// <summary>
    /// Maps two property names to their database columns and leaves all others to the base class.
    /// </summary>
    public override string GetDbColumnFromProperty(string sProperty)
    {
        switch (sProperty)
        {
            case "Name_Property":
                return "Clients.[Company Name]";
            case "Attachments_Property":
                return "Clients.Attachments";
            default:
                return base.GetDbColumnFromProperty(sProperty);
        }
    }



    /// <summary>
    /// Returns before the base call if the table is missing. The Folder column is added only when
    /// absent, because adding a column name that already exists makes DataColumnCollection throw.
    /// </summary>
    public override void AddSpecialGroupColumns()
    {
        DataTable dt = Tables[sDbTable];
        if (dt == null)
            return;

        base.AddSpecialGroupColumns();

        if (dt.Columns["Clients.Folder"] == null)
        {
            dt.Columns.Add("Clients.Folder");
        }
    }

    /// <summary>
    /// Order matters: row objects and recordset values are set first, folder regrouping runs only
    /// when grouping is on, and totals rows are inserted last over the final layout.
    /// </summary>
    public override void PrepareGridDataTable(RecordsetGridDisplayOptions DisplayOptions)
    {
        SetSpecialRowObjects(DisplayOptions);
        SetRowRecordsetValues();              // for Reference_Property

        if (DisplayOptions.bGroupRecords)
        {
            RebuildRecordHierarchyByFolder();
        }

        CheckInsertTotalsRows(DisplayOptions);
    }

    /// <summary>
    /// Clients.Folder is always hidden. Name is hidden too only when neither grouping nor
    /// totals-at-top is on.
    /// </summary>
    public override void GetHiddenGroupColumns(out ArrayList HiddenColumns, bool bGroupRecords, bool bTotalsAtTop)
    {
        HiddenColumns = new ArrayList();
        HiddenColumns.Add("Clients.Folder");
        if (!bGroupRecords && !bTotalsAtTop)
            HiddenColumns.Add("Name");
    }

    public override DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
    {
        DataGridViewAttributes attr;

        attr = base.GetDataGridViewAttributes(bGroupRecords, bTotalsAtTop);

        // Both the qualified and unqualified folder names are hidden, so the column stays out of
        // view under either name.
        attr.HiddenColumns.Add("Clients.Folder");
        attr.HiddenColumns.Add("Folder");

        return attr;
    }

    /// <summary>
    /// Appends the folder column to the select whatever the options or columns are. The leading
    /// comma assumes sSelect already lists at least one column.
    /// </summary>
    public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions,
        GridColumns Columns, ref String sSelect)
    {
        sSelect += ",\r\n    Clients.Folder";
    }

    // This can generally work because this is a single-table recordset. But the dependent row level could
    // be sub-datasets.
    public override bool IsActive()
    {
        // This tests for actual client datasets.
        // If not then test for itself
        if (!HasColumn("Active"))
        {
            ClientSet cs = GetClientSet(GetGUID(), false);

            if (cs != null)
                return Globals.StringToBool(cs.GetValue("Active"));
        }

        return Globals.StringToBool(GetValue("Active"));
    }

    /// <summary>
    /// The disabled icon is used only when exactly one record is loaded and it is inactive. A set
    /// with several rows always gets the normal client icon.
    /// </summary>
    public override string GetImageName()
    {
        if (!IsActive() && GetNumRecords() == 1)
            return Images.RECORD_CLIENT_DISABLED;

        return sImageName;
    }

    /// <summary>
    /// Picks the icon from the given flag alone, without reading any record.
    /// </summary>
    public override string GetImageNameByActiveStatus(bool bActive)
    {
        if (bActive)
            return sImageName;
        else
            return Images.RECORD_CLIENT_DISABLED;
    }

    /// <summary>
    /// Appends the client's properties to the base list. Each CategorySorterAttribute places a
    /// group by its number, 1 to 5, and PropertyOrderAttribute orders entries within a group,
    /// restarting at 1 in each group.
    /// </summary>
    public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
    {
        List<RecordsetPropertyDescriptor> list = base.GetPropertyDescriptors();

        list.Add(new RecordsetPropertyDescriptor(this, "Name", "Company Name",
            new Attribute[] { 
                new CategorySorterAttribute("Name and Description", 1, 15), 
                new DescriptionAttribute("Customer name"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(1)
            }));

        list.Add(new RecordsetPropertyDescriptor(this, "Description", "Description",
            new Attribute[] { 
                new CategorySorterAttribute("Name and Description", 1, 15),
                new DescriptionAttribute("Notes about this client"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(2)
            }));

        // Active, This company and Can log in are shown as booleans through YesNoConverter.
        list.Add(new RecordsetPropertyDescriptor(this, "Active", "Active",
            new Attribute[] { 
                new CategorySorterAttribute("Name and Description", 1, 15),
                new DescriptionAttribute("Is the client still active"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(3),
                new ColumnValueTypeAttribute(typeof(bool)),
                new TypeConverterAttribute(typeof(YesNoConverter)),
            }));

        list.Add(new RecordsetPropertyDescriptor(this, "This company", "This company",
            new Attribute[] { 
                new CategorySorterAttribute("Name and Description", 1, 15),
                new DescriptionAttribute("Is this your own company"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(4),
                new ColumnValueTypeAttribute(typeof(bool)),
                new TypeConverterAttribute(typeof(YesNoConverter)),
            }));

        // The descriptor names Assign_Property, the same name that GetAllGridColumns marks as not
        // sortable.
        list.Add(new RecordsetPropertyDescriptor(this, "Assign to users", "Assign_Property",
            new Attribute[] { 
                new CategorySorterAttribute("Name and Description", 1, 15),
                new DescriptionAttribute("Which users can see and use this item"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(5)
            }));


        list.Add(new RecordsetPropertyDescriptor(this, "Main contact", "Main contact",
            new Attribute[] { 
                new CategorySorterAttribute("Main contact", 2, 15),
                new DescriptionAttribute("Contact name"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(1),
            }));

        list.Add(new RecordsetPropertyDescriptor(this, "Main contact phone", "Main contact phone",
            new Attribute[] { 
                new CategorySorterAttribute("Main contact", 2, 15),
                new DescriptionAttribute("Contact phone"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(2)
            }));
            
        list.Add(new RecordsetPropertyDescriptor(this, "Main contact email", "Main contact email",
            new Attribute[] { 
                new CategorySorterAttribute("Main contact", 2, 15),
                new DescriptionAttribute("Contact email"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(3)
            }));

        list.Add(new RecordsetPropertyDescriptor(this, "Main contact mobile", "Main contact mobile",
            new Attribute[] { 
                new CategorySorterAttribute("Main contact", 2, 15),
                new DescriptionAttribute("Contact mobile phone"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(4)
            }));

        list.Add(new RecordsetPropertyDescriptor(this, "Main address1", "Main Address1",
            new Attribute[] { 
                new CategorySorterAttribute("Main contact", 2, 15),
                new DescriptionAttribute("Contact address"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(5)
            }));

        list.Add(new RecordsetPropertyDescriptor(this, "Main city", "Main City",
            new Attribute[] {
                new CategorySorterAttribute("Main contact", 2, 15),
                new DescriptionAttribute("Contact city"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(6)
            }));

        list.Add(new RecordsetPropertyDescriptor(this, "Main state", "Main State",
            new Attribute[] { 
                new CategorySorterAttribute("Main contact", 2, 15),
                new DescriptionAttribute("Contact state"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(7)
            }));

        list.Add(new RecordsetPropertyDescriptor(this, "Main zip", "Main Zip",
            new Attribute[] {
                new CategorySorterAttribute("Main contact", 2, 15),
                new DescriptionAttribute("Contact zip"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(8)
            }));

        list.Add(new RecordsetPropertyDescriptor(this, "Main country", "Main Country",
            new Attribute[] {
                new CategorySorterAttribute("Main contact", 2, 15),
                new DescriptionAttribute("Contact country"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(9)
            }));


        list.Add(new RecordsetPropertyDescriptor(this, "Billing contact", "Billing contact",
            new Attribute[] { 
                new CategorySorterAttribute("Billing contact", 3, 15),
                new DescriptionAttribute("Contact name"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(1)
            }));

        list.Add(new RecordsetPropertyDescriptor(this, "Billing contact phone", "Billing contact phone",
            new Attribute[] { 
                new CategorySorterAttribute("Billing contact", 3, 15),
                new DescriptionAttribute("Contact phone"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(2)
            }));
            
        list.Add(new RecordsetPropertyDescriptor(this, "Billing contact email", "Billing contact email",
            new Attribute[] {
                new CategorySorterAttribute("Billing contact", 3, 15),
                new DescriptionAttribute("Contact email"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(3)
            }));

        list.Add(new RecordsetPropertyDescriptor(this,
            "Billing contact mobile", "Billing contact mobile",
            new Attribute[] { 
                new CategorySorterAttribute("Billing contact", 3, 15),
                new DescriptionAttribute("Contact mobile phone"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(4)
            }));

        list.Add(new RecordsetPropertyDescriptor(this,
            "Billing address1", "Billing Address1",
            new Attribute[] { 
                new CategorySorterAttribute("Billing contact", 3, 15),
                new DescriptionAttribute("Contact address"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(5)
            }));

        list.Add(new RecordsetPropertyDescriptor(this, "Billing city", "Billing City",
            new Attribute[] {
                new CategorySorterAttribute("Billing contact", 3, 15),
                new DescriptionAttribute("Contact city"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(6)
            }));

        list.Add(new RecordsetPropertyDescriptor(this, "Billing state", "Billing State",
            new Attribute[] { 
                new CategorySorterAttribute("Billing contact", 3, 15),
                new DescriptionAttribute("Contact state"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(7)
            }));

        list.Add(new RecordsetPropertyDescriptor(this, "Billing zip", "Billing Zip",
            new Attribute[] {
                new CategorySorterAttribute("Billing contact", 3, 15),
                new DescriptionAttribute("Contact zip"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(8)
            }));

        list.Add(new RecordsetPropertyDescriptor(this, "Billing country", "Billing Country",
            new Attribute[] {
                new CategorySorterAttribute("Billing contact", 3, 15),
                new DescriptionAttribute("Contact country"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(9)
            }));




        list.Add(new RecordsetPropertyDescriptor(this,
            "Status", "Clients.Status",
                new Attribute[] {
                new CategorySorterAttribute("Client status", 4, 15),
                new DescriptionAttribute("Current condition of this client"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(10)
            }));
        list.Add(new RecordsetPropertyDescriptor(this,
            "Priority", "Clients.Priority",
            new Attribute[] {
                new CategorySorterAttribute("Client status", 4, 15),
                new DescriptionAttribute("Importance of this client"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(11)
            }));


        list.Add(new RecordsetPropertyDescriptor(this, "Terms", "Terms",
            new Attribute[] {
                new CategorySorterAttribute("Extras", 5, 15),
                new DescriptionAttribute("Invoicing terms"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(1)
            }));

        list.Add(new RecordsetPropertyDescriptor(this, "Website", "Web",
            new Attribute[] {
                new CategorySorterAttribute("Extras", 5, 15),
                new DescriptionAttribute("URL of website"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(2)
            }));

        list.Add(new RecordsetPropertyDescriptor(this, "Invoice note", "Invoice Note",
            new Attribute[] {
                new CategorySorterAttribute("Extras", 5, 15),
                new DescriptionAttribute("Notes to display on client invoice"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(3)
            }));

        list.Add(new RecordsetPropertyDescriptor(this, "Tax rate", "Tax rate",
            new Attribute[] {
                new CategorySorterAttribute("Extras", 5, 15),
                new DescriptionAttribute("Rate of tax"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(4)
            }));
        list.Add(new RecordsetPropertyDescriptor(this, "Tax ID", "Tax ID",
            new Attribute[] {
                new CategorySorterAttribute("Extras", 5, 15),
                new DescriptionAttribute("Federal tax ID number"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(5)
            }));

        list.Add(new RecordsetPropertyDescriptor(this, "Can log in", "Login",
            new Attribute[] {
                new CategorySorterAttribute("Extras", 5, 15),
                new DescriptionAttribute("Client login portal"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(6),
                new ColumnValueTypeAttribute(typeof(bool)),
                new TypeConverterAttribute(typeof(YesNoConverter)),
            }));

        // Shown as "Password" but bound to the WkgpBitmask column. PasswordPropertyTextAttribute
        // makes the property grid mask the value.
        list.Add(new RecordsetPropertyDescriptor(this, "Password", "WkgpBitmask",
            new Attribute[] {
                new CategorySorterAttribute("Extras", 5, 15),
                new DescriptionAttribute("Client login password"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(7),
                new PasswordPropertyTextAttribute(),
            }));

        // Folder and Attachments bind to *_Property names. GetDbColumnFromProperty maps
        // Attachments_Property to Clients.Attachments.
        list.Add(new RecordsetPropertyDescriptor(this, "Folder", "Folder_Property",
            new Attribute[] {
                new CategorySorterAttribute("Extras", 5, 15),
                new DescriptionAttribute("Organize by folder"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(8)
            }));

        list.Add(new RecordsetPropertyDescriptor(this, COL_ATTACHMENTS, "Attachments_Property",
            new Attribute[] {
                new CategorySorterAttribute("Extras", 5, 15),
                new DescriptionAttribute("Files associated with this client"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(9)
            }));

        // values shown in other, perhaps related, fields
        list.Add(new RecordsetPropertyDescriptor(this, "Company Name", "Company Name",
            new Attribute[] {
                new CategoryAttribute("Values"),
                new DescriptionAttribute("Company Name"),
                new BrowsableAttribute(false),
                new PropertyOrderAttribute(0)
            }));

        // Custom columns for the CLIENTS view come last, after the fixed properties and the hidden
        // "Company Name" value, which is not browsable.
        AddCustomColumnPropertyDescriptors(list, ColumnSet.VIEW_TYPE.CLIENTS);

        return list;
    }

}
#pragma warning restore 0168
#pragma warning restore 0219
}
