/*
 * Sets up the data set for the Users table. The constructor first fills inherited settings: table
 * and name column, icon, display text, and the admin rule for the properties action. It then
 * builds OleDb select, update, insert and delete commands and attaches them to the inherited
 * DataAdapter. The update and insert commands bind values by position from DataRow columns named
 * in each parameter's source column, so the ? marks in each SQL string and the order of the
 * Parameters.Add calls must stay in step. CreateInstance gives the base class a fresh UserSet that
 * shares the same GlobalVars.
 */
using System;
using System.Data.OleDb;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Drawing;                    // image
using System.Data.SqlClient;
using System.DirectoryServices.AccountManagement;   // group stuff, PrincipalContext
using System.Net.Security;

namespace cysafen
{
	/// <summary> 
	/// Summary description for UserSet. 
	/// </summary>
	public partial class UserSet : BaseDataSet
	{
		private const string TOP_LEVEL_CACHE_KEY = "__TOPLEVEL__";
		/// <summary>
		/// The workgroup and user name and description pairs are public and can be read or
		/// reassigned by other code; the constructor copies only the user pair into sDisplayName
		/// and sDisplayDesc.
		/// </summary>
		public string sGroupDisplayName = "Workgroup";
		public string sUserDisplayName  = "User";
		public string sGroupDisplayDesc = "Company division with multiple employees";
		public string sUserDisplayDesc	= "Employee for logging time and expenses";
		/// <summary>
		/// These image names get their values from field initializers, which C# runs before the
		/// base constructor and the constructor body, so the constructor can already read them.
		/// </summary>
		public string sEnabledUserImageName		= Images.RECORD_USER_ENABLED;
		public string sDisabledUserImageName	= Images.RECORD_USER_DISABLED;
		public string sWorkgroupImageName	    = Images.RECORD_USER_WORKGROUP;
		public string sTopGroupImageName	    = Images.RECORD_USER_TOPGROUP;
		public string sLoggedInUserImageName	= Images.RECORD_USER_LOGGEDIN;
		public bool bRestartForLoggedInUserChange;
		public string SUPPORT_LOGIN_PWD		= "<SUPPORT_LOGIN_PASSWORD>";  // Support Login password
		public string CUSTOMER_LOGIN_PWD	= "<CUSTOMER_LOGIN_PASSWORD>";  // Customer Login password

		/// <summary>
		/// The base constructor runs first with the shared GlobalVars; the body then overwrites the
		/// base-class settings and replaces the adapter commands, so any command the base set up is
		/// replaced here.
		/// </summary>
		public UserSet(GlobalVars gv):
			base(gv)
		{
			// The table name here matches the literal "Users" spelled in every SQL string below;
			// renaming the table means changing both.
			this.sDbTable				= "Users";
			// The brackets quote User as an identifier, the same way the SELECT's ORDER BY and the
			// INSERT column list write it.
			this.sDbNameColumn			= "[User]";
			this.bEnsureUniqueName		= true;
			// sImageName takes the string that sEnabledUserImageName holds at this moment;
			// assigning a different name to that field later does not change sImageName.
			this.sImageName				= sEnabledUserImageName;
			this.sDisplayName			= sUserDisplayName;
			this.sDisplayDesc			= sUserDisplayDesc;
			// USERS is the same view type passed to both AddCustomColumns calls further down; keep
			// them in agreement if either changes.
			this.nCustomColumnType		= ColumnSet.VIEW_TYPE.USERS;
			// Opening properties is tied both to admin status and to the UR_ADMIN_USERS right; the
			// base class reads these two settings together.
			this.bUIActionPropertiesRequiresAdmin = true;
			this.nUIActionPropertiesRequiresRight = UR_ADMIN_USERS;
			// A new list is built for each instance, so changing one UserSet's InterestedTypes
			// does not affect another.
			InterestedTypes = new List<Type>() { typeof(TaskSet), typeof(RoleSet) };

			// SELECT * returns every column the table has, including custom columns, and ORDER BY
			// [User] loads rows sorted by user name.
			SelectCommand = new OleDbCommand("SELECT * FROM Users ORDER BY [User]", Connection);
			// CommandTimeout is in seconds and is set here only on the select command.
			SelectCommand.CommandTimeout = 30;
			// The same select command is assigned to the adapter again at the end of the
			// constructor together with the other three commands.
			this.DataAdapter.SelectCommand	= SelectCommand;

			// Update (write back to database command)
			UpdateCommand = new OleDbCommand("UPDATE Users SET Created = ?, Modified = ?, Deleted = ?, [User] = ?, Admin = ?, Fullname = ?, Email = ?, EmailFrom = ?, ParentUID = ?, OrganizationID = ?, Workgroup = ?, Active = ?, GetEmails = ?, WkgpBitmask = ?, MSRsrcName = ?, PSRsrcName = ?, BillingRate = ?, HourlyRate = ?, MileageRate = ?, QBInclude = ?, QBEmployee = ?, Rights = ?, Login = ?, Emails = ?, WeekStart = ?, KillTimer = ?, KillTimer2 = ?, KillTimer3 = ?, KillTimer4 = ?, RsrtTimer = ?, RsrtTimer2 = ?, RsrtTimer3 = ?, RsrtTimer4 = ?, Features = ?, ManagerID = ?, UserRole = ?, RoleID = ?, RoundingID = ?, OvertimeID = ?, LanguageCode = ?, TimeZone = ?, UTCOffset = ?, Department = ?, EmployeeNum = ?, Contractor = ?, Exempt = ?, HireDate = ?, CurrencyID = ?, CurrencyCode = ?, CurrencySym = ?, AuthType = ?, AuthLdap = ?, ADName = ?, ImagePath = ?, PayrollType = ?, Skills = ?, ResourceType = ?, Attachments = ?, AiProviderID = ?, AiModelID = ?, AiFailoverProviderID = ?, AiFailoverModelID = ?, SkinID = ?, GoogleAccessToken = ?, GoogleRefreshToken = ?, GoogleTokenExpiry = ?, UserText1 = ?, UserText2 = ?, UserText3 = ? REPL_COL_EQ_QUEST WHERE (GUID = ?)", Connection); 
			// OleDb ignores parameter names and fills the ? marks strictly left to right. For
			// example, the fourth mark (User = ?) receives the fourth parameter added, "User",
			// which reads the DataRow column User. Inserting a line out of order here shifts every
			// later value into the wrong column without raising an error.
			UpdateCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Deleted", OleDbType.DBTimeStamp, 8, "Deleted"));
			// The parameter name and source column are written without brackets, because only the
			// SQL text needs quoting; the source column must equal the DataTable column name that
			// SELECT * produced.
			UpdateCommand.Parameters.Add(new OleDbParameter("User", OleDbType.VarWChar, 255, "User"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Admin", OleDbType.Integer, 4, "Admin"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Fullname", OleDbType.VarWChar, 255, "Fullname"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Email", OleDbType.VarWChar, 255, "Email"));
			UpdateCommand.Parameters.Add(new OleDbParameter("EmailFrom", OleDbType.VarWChar, 255, "EmailFrom"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ParentUID", OleDbType.VarWChar, 255, "ParentUID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("OrganizationID", OleDbType.VarWChar, 255, "OrganizationID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Workgroup", OleDbType.Integer, 4, "Workgroup"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
			UpdateCommand.Parameters.Add(new OleDbParameter("GetEmails", OleDbType.Integer, 4, "GetEmails"));
			UpdateCommand.Parameters.Add(new OleDbParameter("WkgpBitmask", OleDbType.VarWChar, 255, "WkgpBitmask"));
			UpdateCommand.Parameters.Add(new OleDbParameter("MSRsrcName", OleDbType.VarWChar, 255, "MSRsrcName"));
			UpdateCommand.Parameters.Add(new OleDbParameter("PSRsrcName", OleDbType.VarWChar, 255, "PSRsrcName"));
			// OLE DB Currency is an 8-byte integer scaled by 10,000, so it keeps four decimal
			// places; a rate of 12.5 travels as 125000, and any further digits are cut off at the
			// fourth place.
			UpdateCommand.Parameters.Add(new OleDbParameter("BillingRate", OleDbType.Currency, 8, "BillingRate"));
			UpdateCommand.Parameters.Add(new OleDbParameter("HourlyRate", OleDbType.Currency, 8, "HourlyRate"));
			UpdateCommand.Parameters.Add(new OleDbParameter("MileageRate", OleDbType.Currency, 8, "MileageRate"));
			UpdateCommand.Parameters.Add(new OleDbParameter("QBInclude", OleDbType.Integer, 4, "QBInclude"));
			UpdateCommand.Parameters.Add(new OleDbParameter("QBEmployee", OleDbType.VarWChar, 255, "QBEmployee"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Rights", OleDbType.VarWChar, 255, "Rights"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Login", OleDbType.Integer, 4, "Login"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Emails", OleDbType.VarWChar, 255, "Emails"));
			UpdateCommand.Parameters.Add(new OleDbParameter("WeekStart", OleDbType.Integer, 4, "WeekStart"));
			UpdateCommand.Parameters.Add(new OleDbParameter("KillTimer", OleDbType.Integer, 4, "KillTimer"));
			UpdateCommand.Parameters.Add(new OleDbParameter("KillTimer2", OleDbType.Integer, 4, "KillTimer2"));
			UpdateCommand.Parameters.Add(new OleDbParameter("KillTimer3", OleDbType.Integer, 4, "KillTimer3"));
			UpdateCommand.Parameters.Add(new OleDbParameter("KillTimer4", OleDbType.Integer, 4, "KillTimer4"));
			UpdateCommand.Parameters.Add(new OleDbParameter("RsrtTimer", OleDbType.Integer, 4, "RsrtTimer"));
			UpdateCommand.Parameters.Add(new OleDbParameter("RsrtTimer2", OleDbType.Integer, 4, "RsrtTimer2"));
			UpdateCommand.Parameters.Add(new OleDbParameter("RsrtTimer3", OleDbType.Integer, 4, "RsrtTimer3"));
			UpdateCommand.Parameters.Add(new OleDbParameter("RsrtTimer4", OleDbType.Integer, 4, "RsrtTimer4"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Features", OleDbType.VarWChar, 255, "Features"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ManagerID", OleDbType.VarWChar, 255, "ManagerID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("UserRole", OleDbType.VarWChar, 255, "UserRole"));
			UpdateCommand.Parameters.Add(new OleDbParameter("RoleID", OleDbType.VarWChar, 255, "RoleID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("RoundingID", OleDbType.VarWChar, 255, "RoundingID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("OvertimeID", OleDbType.VarWChar, 255, "OvertimeID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("LanguageCode", OleDbType.VarWChar, 255, "LanguageCode"));
			UpdateCommand.Parameters.Add(new OleDbParameter("TimeZone", OleDbType.VarWChar, 255, "TimeZone"));
			UpdateCommand.Parameters.Add(new OleDbParameter("UTCOffset", OleDbType.Integer, 4, "UTCOffset"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Department", OleDbType.VarWChar, 255, "Department"));
			UpdateCommand.Parameters.Add(new OleDbParameter("EmployeeNum", OleDbType.VarWChar, 255, "EmployeeNum"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Contractor", OleDbType.Integer, 4, "Contractor"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Exempt", OleDbType.Integer, 4, "Exempt"));
			// HireDate, like Created, Modified and Deleted, is bound as DBTimeStamp, so the row
			// value must convert to a date.
			UpdateCommand.Parameters.Add(new OleDbParameter("HireDate", OleDbType.DBTimeStamp, 8, "HireDate"));
			UpdateCommand.Parameters.Add(new OleDbParameter("CurrencyID", OleDbType.VarWChar, 255, "CurrencyID"));
			// CurrencyCode and CurrencySym are declared with size 10 rather than 255, the same as
			// in the insert list; keep these sizes matched between the two commands.
			UpdateCommand.Parameters.Add(new OleDbParameter("CurrencyCode", OleDbType.VarWChar, 10, "CurrencyCode"));
			UpdateCommand.Parameters.Add(new OleDbParameter("CurrencySym", OleDbType.VarWChar, 10, "CurrencySym"));
			UpdateCommand.Parameters.Add(new OleDbParameter("AuthType", OleDbType.Integer, 4, "AuthType"));
			UpdateCommand.Parameters.Add(new OleDbParameter("AuthLdap", OleDbType.VarWChar, 255, "AuthLdap"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ADName", OleDbType.VarWChar, 255, "ADName"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ImagePath", OleDbType.VarWChar, 255, "ImagePath"));
			UpdateCommand.Parameters.Add(new OleDbParameter("PayrollType", OleDbType.VarWChar, 255, "PayrollType"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Skills", OleDbType.VarWChar, 255, "Skills"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ResourceType", OleDbType.Integer, 4, "ResourceType"));
			// The name and source column come from COL_ATTACHMENTS while the SQL text spells
			// Attachments; position alone ties it to its ? mark, but the source column must still
			// name the DataTable column. The size 1073741823 is 2^30 − 1 characters.
			UpdateCommand.Parameters.Add(new OleDbParameter(COL_ATTACHMENTS, OleDbType.VarWChar, 1073741823, COL_ATTACHMENTS));
			UpdateCommand.Parameters.Add(new OleDbParameter("AiProviderID", OleDbType.VarWChar, 255, "AiProviderID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("AiModelID", OleDbType.VarWChar, 255, "AiModelID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("AiFailoverProviderID", OleDbType.VarWChar, 255, "AiFailoverProviderID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("AiFailoverModelID", OleDbType.VarWChar, 255, "AiFailoverModelID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("SkinID", OleDbType.VarWChar, 255, "SkinID"));
			// Both token columns use the same 2^30 − 1 size as Attachments, because token strings
			// can be longer than the 255 used by most text columns; the expiry is a timestamp.
			UpdateCommand.Parameters.Add(new OleDbParameter("GoogleAccessToken", OleDbType.VarWChar, 1073741823, "GoogleAccessToken"));
			UpdateCommand.Parameters.Add(new OleDbParameter("GoogleRefreshToken", OleDbType.VarWChar, 1073741823, "GoogleRefreshToken"));
			UpdateCommand.Parameters.Add(new OleDbParameter("GoogleTokenExpiry", OleDbType.DBTimeStamp, 8, "GoogleTokenExpiry"));
			UpdateCommand.Parameters.Add(new OleDbParameter("UserText1", OleDbType.VarWChar, 255, "UserText1"));
			UpdateCommand.Parameters.Add(new OleDbParameter("UserText2", OleDbType.VarWChar, 255, "UserText2"));
			UpdateCommand.Parameters.Add(new OleDbParameter("UserText3", OleDbType.VarWChar, 255, "UserText3"));
			// GUID is the 70th and last fixed parameter because the WHERE (GUID = ?) mark comes
			// after the whole SET list; the update affects only rows whose stored GUID equals the
			// row's GUID value.
			UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

			// INSERT (write new new to database command)
			InsertCommand = new OleDbCommand("INSERT INTO Users ([GUID], [Created], [Modified], [Deleted], [User], [Admin], [Fullname], [Email], [EmailFrom], [ParentUID], [OrganizationID], [Workgroup], [Active], [GetEmails], [WkgpBitmask], [MSRsrcName], [PSRsrcName], [BillingRate], [HourlyRate], [MileageRate], [QBInclude], [QBEmployee], [Rights], [Login], [Emails], [WeekStart], [KillTimer], [KillTimer2], [KillTimer3], [KillTimer4], [RsrtTimer], [RsrtTimer2], [RsrtTimer3], [RsrtTimer4], [Features], [ManagerID], [UserRole], [RoleID], [RoundingID], [OvertimeID], [LanguageCode], [TimeZone], [UTCOffset], [Department], [EmployeeNum], [Contractor], [Exempt], [HireDate], [CurrencyID], [CurrencyCode], [CurrencySym], [AuthType], [AuthLdap], [ADName], [ImagePath], [PayrollType], [Skills], [ResourceType], [Attachments], [AiProviderID], [AiModelID], [AiFailoverProviderID], [AiFailoverModelID], [SkinID], [GoogleAccessToken], [GoogleRefreshToken], [GoogleTokenExpiry], [UserText1], [UserText2], [UserText3] REPL_COL_NAME) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ? REPL_QUEST_LIST)", Connection);
			// Here GUID comes first, matching [GUID] as the first name in the column list, whereas
			// the update command adds it last. Adding or moving a column therefore means editing
			// both SQL strings and both parameter lists, each at its own position.
			InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
			InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
			InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
			InsertCommand.Parameters.Add(new OleDbParameter("Deleted", OleDbType.DBTimeStamp, 8, "Deleted"));
			InsertCommand.Parameters.Add(new OleDbParameter("User", OleDbType.VarWChar, 255, "User"));
			InsertCommand.Parameters.Add(new OleDbParameter("Admin", OleDbType.Integer, 4, "Admin"));
			InsertCommand.Parameters.Add(new OleDbParameter("Fullname", OleDbType.VarWChar, 255, "Fullname"));
			InsertCommand.Parameters.Add(new OleDbParameter("Email", OleDbType.VarWChar, 255, "Email"));
			InsertCommand.Parameters.Add(new OleDbParameter("EmailFrom", OleDbType.VarWChar, 255, "EmailFrom"));
			InsertCommand.Parameters.Add(new OleDbParameter("ParentUID", OleDbType.VarWChar, 255, "ParentUID"));
			InsertCommand.Parameters.Add(new OleDbParameter("OrganizationID", OleDbType.VarWChar, 255, "OrganizationID"));
			InsertCommand.Parameters.Add(new OleDbParameter("Workgroup", OleDbType.Integer, 4, "Workgroup"));
			InsertCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
			InsertCommand.Parameters.Add(new OleDbParameter("GetEmails", OleDbType.Integer, 4, "GetEmails"));
			InsertCommand.Parameters.Add(new OleDbParameter("WkgpBitmask", OleDbType.VarWChar, 255, "WkgpBitmask"));
			InsertCommand.Parameters.Add(new OleDbParameter("MSRsrcName", OleDbType.VarWChar, 255, "MSRsrcName"));
			InsertCommand.Parameters.Add(new OleDbParameter("PSRsrcName", OleDbType.VarWChar, 255, "PSRsrcName"));
			InsertCommand.Parameters.Add(new OleDbParameter("BillingRate", OleDbType.Currency, 8, "BillingRate"));
			InsertCommand.Parameters.Add(new OleDbParameter("HourlyRate", OleDbType.Currency, 8, "HourlyRate"));
			InsertCommand.Parameters.Add(new OleDbParameter("MileageRate", OleDbType.Currency, 8, "MileageRate"));
			InsertCommand.Parameters.Add(new OleDbParameter("QBInclude", OleDbType.Integer, 4, "QBInclude"));
			InsertCommand.Parameters.Add(new OleDbParameter("QBEmployee", OleDbType.VarWChar, 255, "QBEmployee"));
			InsertCommand.Parameters.Add(new OleDbParameter("Rights", OleDbType.VarWChar, 255, "Rights"));
			InsertCommand.Parameters.Add(new OleDbParameter("Login", OleDbType.Integer, 4, "Login"));
			InsertCommand.Parameters.Add(new OleDbParameter("Emails", OleDbType.VarWChar, 255, "Emails"));
			InsertCommand.Parameters.Add(new OleDbParameter("WeekStart", OleDbType.Integer, 4, "WeekStart"));
			InsertCommand.Parameters.Add(new OleDbParameter("KillTimer", OleDbType.Integer, 4, "KillTimer"));
			InsertCommand.Parameters.Add(new OleDbParameter("KillTimer2", OleDbType.Integer, 4, "KillTimer2"));
			InsertCommand.Parameters.Add(new OleDbParameter("KillTimer3", OleDbType.Integer, 4, "KillTimer3"));
			InsertCommand.Parameters.Add(new OleDbParameter("KillTimer4", OleDbType.Integer, 4, "KillTimer4"));
			InsertCommand.Parameters.Add(new OleDbParameter("RsrtTimer", OleDbType.Integer, 4, "RsrtTimer"));
			InsertCommand.Parameters.Add(new OleDbParameter("RsrtTimer2", OleDbType.Integer, 4, "RsrtTimer2"));
			InsertCommand.Parameters.Add(new OleDbParameter("RsrtTimer3", OleDbType.Integer, 4, "RsrtTimer3"));
			InsertCommand.Parameters.Add(new OleDbParameter("RsrtTimer4", OleDbType.Integer, 4, "RsrtTimer4"));
			InsertCommand.Parameters.Add(new OleDbParameter("Features", OleDbType.VarWChar, 255, "Features"));
			InsertCommand.Parameters.Add(new OleDbParameter("ManagerID", OleDbType.VarWChar, 255, "ManagerID"));
			InsertCommand.Parameters.Add(new OleDbParameter("UserRole", OleDbType.VarWChar, 255, "UserRole"));
			InsertCommand.Parameters.Add(new OleDbParameter("RoleID", OleDbType.VarWChar, 255, "RoleID"));
			InsertCommand.Parameters.Add(new OleDbParameter("RoundingID", OleDbType.VarWChar, 255, "RoundingID"));
			InsertCommand.Parameters.Add(new OleDbParameter("OvertimeID", OleDbType.VarWChar, 255, "OvertimeID"));
			InsertCommand.Parameters.Add(new OleDbParameter("LanguageCode", OleDbType.VarWChar, 255, "LanguageCode"));
			InsertCommand.Parameters.Add(new OleDbParameter("TimeZone", OleDbType.VarWChar, 255, "TimeZone"));
			InsertCommand.Parameters.Add(new OleDbParameter("UTCOffset", OleDbType.Integer, 4, "UTCOffset"));
			InsertCommand.Parameters.Add(new OleDbParameter("Department", OleDbType.VarWChar, 255, "Department"));
			InsertCommand.Parameters.Add(new OleDbParameter("EmployeeNum", OleDbType.VarWChar, 255, "EmployeeNum"));
			InsertCommand.Parameters.Add(new OleDbParameter("Contractor", OleDbType.Integer, 4, "Contractor"));
			InsertCommand.Parameters.Add(new OleDbParameter("Exempt", OleDbType.Integer, 4, "Exempt"));
			InsertCommand.Parameters.Add(new OleDbParameter("HireDate", OleDbType.DBTimeStamp, 8, "HireDate"));
			InsertCommand.Parameters.Add(new OleDbParameter("CurrencyID", OleDbType.VarWChar, 255, "CurrencyID"));
			InsertCommand.Parameters.Add(new OleDbParameter("CurrencyCode", OleDbType.VarWChar, 10, "CurrencyCode"));
			InsertCommand.Parameters.Add(new OleDbParameter("CurrencySym", OleDbType.VarWChar, 10, "CurrencySym"));
			InsertCommand.Parameters.Add(new OleDbParameter("AuthType", OleDbType.Integer, 4, "AuthType"));
			InsertCommand.Parameters.Add(new OleDbParameter("AuthLdap", OleDbType.VarWChar, 255, "AuthLdap"));
			InsertCommand.Parameters.Add(new OleDbParameter("ADName", OleDbType.VarWChar, 255, "ADName"));
			InsertCommand.Parameters.Add(new OleDbParameter("ImagePath", OleDbType.VarWChar, 255, "ImagePath"));
			InsertCommand.Parameters.Add(new OleDbParameter("PayrollType", OleDbType.VarWChar, 255, "PayrollType"));
			InsertCommand.Parameters.Add(new OleDbParameter("Skills", OleDbType.VarWChar, 255, "Skills"));
			InsertCommand.Parameters.Add(new OleDbParameter("ResourceType", OleDbType.Integer, 4, "ResourceType"));
			// This is the same COL_ATTACHMENTS binding as in the update list, at the matching
			// place after ResourceType in the insert column list.
			InsertCommand.Parameters.Add(new OleDbParameter(COL_ATTACHMENTS, OleDbType.VarWChar, 1073741823, COL_ATTACHMENTS));
			InsertCommand.Parameters.Add(new OleDbParameter("AiProviderID", OleDbType.VarWChar, 255, "AiProviderID"));
			InsertCommand.Parameters.Add(new OleDbParameter("AiModelID", OleDbType.VarWChar, 255, "AiModelID"));
			InsertCommand.Parameters.Add(new OleDbParameter("AiFailoverProviderID", OleDbType.VarWChar, 255, "AiFailoverProviderID"));
			InsertCommand.Parameters.Add(new OleDbParameter("AiFailoverModelID", OleDbType.VarWChar, 255, "AiFailoverModelID"));
			InsertCommand.Parameters.Add(new OleDbParameter("SkinID", OleDbType.VarWChar, 255, "SkinID"));
			InsertCommand.Parameters.Add(new OleDbParameter("GoogleAccessToken", OleDbType.VarWChar, 1073741823, "GoogleAccessToken"));
			InsertCommand.Parameters.Add(new OleDbParameter("GoogleRefreshToken", OleDbType.VarWChar, 1073741823, "GoogleRefreshToken"));
			InsertCommand.Parameters.Add(new OleDbParameter("GoogleTokenExpiry", OleDbType.DBTimeStamp, 8, "GoogleTokenExpiry"));
			InsertCommand.Parameters.Add(new OleDbParameter("UserText1", OleDbType.VarWChar, 255, "UserText1"));
			InsertCommand.Parameters.Add(new OleDbParameter("UserText2", OleDbType.VarWChar, 255, "UserText2"));
			InsertCommand.Parameters.Add(new OleDbParameter("UserText3", OleDbType.VarWChar, 255, "UserText3"));
			// Custom columns are added only after all fixed parameters are in place, with the same
			// view type as nCustomColumnType. The update SQL carries the REPL_COL_EQ_QUEST marker
			// after UserText3 and before its WHERE clause.
			this.AddCustomColumns(UpdateCommand, ColumnSet.VIEW_TYPE.USERS, false);
			// The insert call passes true where the update call passes false; the insert SQL
			// carries REPL_COL_NAME after the column list and REPL_QUEST_LIST after the value
			// marks.
			this.AddCustomColumns(InsertCommand, ColumnSet.VIEW_TYPE.USERS, true);

			// DELETE
			DeleteCommand = new OleDbCommand("DELETE FROM Users WHERE ([GUID] = ?)", Connection);
			// Deletion is keyed only on GUID, so every row holding that GUID is removed.
			DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

			// Create Datadapter.
			DataAdapter.SelectCommand	= SelectCommand;
			// DbDataAdapter.Update picks the command by row state: Modified rows use
			// UpdateCommand, Added rows use InsertCommand, and Deleted rows use DeleteCommand. A
			// row state whose command is missing makes Update throw.
			DataAdapter.UpdateCommand	= UpdateCommand;
			DataAdapter.InsertCommand	= InsertCommand;
			DataAdapter.DeleteCommand	= DeleteCommand;
		}

		/// <summary>
		/// The base class calls this when it needs another empty set of the same kind.
		/// </summary>
		protected override BaseDataSet CreateInstance() 
		{ 
			// Going through the constructor rebuilds all four commands and their parameters for
			// the new object, and the two objects share the same GlobalVars reference.
			return new UserSet(this.GlobalVars);  // create a new 'empty' UserSet object
		} 
	}
}
