/*
 * Maps the QuickBooks table through an OleDb data adapter and keeps three OAuth values, the realm
 * id plus the access and refresh tokens, encrypted in the Value1 to Value3 columns of a single
 * row. Each static helper builds its own set and calls QueryAll before it reads, writes or
 * deletes, working on whatever record that query yields. Saving encrypts each value and checks it
 * with Globals.Decrypt before writing, while loading decrypts and reports success only when all
 * three come back non-empty. The remaining overrides supply the record menus, the grid columns and
 * the filter clause used when the table is browsed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

namespace cysafen
{
	/// <summary>
	/// Holds the QuickBooks rows and the per-table settings the base data set reads.
	/// </summary>
	public class QuickBooksSet : BaseDataSet
	{
		public QuickBooksSet(GlobalVars gv) : base(gv)
		{
			// Value1 is the name column and names must be unique, so the stored realm id doubles
			// as the record name.
			sDbTable = "QuickBooks";
			sDbNameColumn = "Value1";
			bEnsureUniqueName = true;
			sImageName = Images.QUICKBOOKS;
			sDisplayName = "QuickBooks";
			sDisplayDesc = "Configuration values for QuickBooks integration";
			sDbOrderBy = "QuickBooks.Value1";
			// Opening Properties on a record requires the admin-objects user right.
			nUIActionPropertiesRequiresRight = UserSet.UR_ADMIN_OBJECTS;

			//Database specific parameters setting for data adapter
			this.SelectCommand = new OleDbCommand("SELECT * FROM QuickBooks", this.Connection);
			// CommandTimeout counts seconds, so a select may run for up to 30 seconds.
			this.SelectCommand.CommandTimeout = 30;
			this.DataAdapter.SelectCommand = this.SelectCommand;

			//Database specific parameters setting for data adapter
			this.UpdateCommand = new OleDbCommand("UPDATE QuickBooks SET Modified = ?, Value1 = ?, Value2 = ?, " +
				"Value3 = ? WHERE (GUID = ?)", this.Connection);
			// OleDb binds parameters by position, so the Add calls must follow the order of the
			// question marks in the SQL, with GUID last to feed the WHERE clause.
			this.UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
			this.UpdateCommand.Parameters.Add(new OleDbParameter("Value1", OleDbType.VarWChar, 1073741823, "Value1"));
			this.UpdateCommand.Parameters.Add(new OleDbParameter("Value2", OleDbType.VarWChar, 1073741823, "Value2"));
			this.UpdateCommand.Parameters.Add(new OleDbParameter("Value3", OleDbType.VarWChar, 1073741823, "Value3"));
			this.UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

			//Database specific parameters setting for data adapter
			this.InsertCommand = new OleDbCommand("INSERT INTO QuickBooks ([GUID], [Created], [Modified], Value1, Value2, Value3) VALUES (?, ?, ?, ?, ?, ?)", this.Connection);
			// Insert parameters follow the same positional rule, matching the column list from
			// GUID through Value3.
			this.InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
			this.InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
			this.InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
			this.InsertCommand.Parameters.Add(new OleDbParameter("Value1", OleDbType.VarWChar, 1073741823, "Value1"));
			this.InsertCommand.Parameters.Add(new OleDbParameter("Value2", OleDbType.VarWChar, 1073741823, "Value2"));
			this.InsertCommand.Parameters.Add(new OleDbParameter("Value3", OleDbType.VarWChar, 1073741823, "Value3"));

			this.DeleteCommand = new OleDbCommand("DELETE FROM QuickBooks WHERE ([GUID] = ?)", this.Connection);
			this.DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

			//Assigning command and parameter to data adapter
			this.DataAdapter.UpdateCommand = this.UpdateCommand;
			this.DataAdapter.InsertCommand = this.InsertCommand;
			this.DataAdapter.DeleteCommand = this.DeleteCommand;
			this.DataAdapter.SelectCommand = this.SelectCommand;
		}
		/// <summary>
		/// Lets the base class create fresh sets of this type that share the same GlobalVars.
		/// </summary>
		protected override BaseDataSet CreateInstance()
		{
			return new QuickBooksSet(GlobalVars);
		}

		public override void InitRowEnd(ref DataRow NewRow)
		{
			DateTime d = DateTime.Now;
			string sNow = d.ToString();
		}
		/// <summary>
		/// Returns without writing anything if gv is null or any of the three values is null or
		/// empty.
		/// </summary>
		public static void SaveOAuthCredentials(GlobalVars gv, string sRealmId, string sAccessToken, string sRefreshToken)
		{
			if (gv == null)
			{
				return;
			}
			if (String.IsNullOrEmpty(sRealmId))
			{
				return;
			}
			if (String.IsNullOrEmpty(sAccessToken))
			{
				return;
			}
			if (String.IsNullOrEmpty(sRefreshToken))
			{
				return;
			}

			QuickBooksSet data = new QuickBooksSet(gv);
			data.QueryAll();
			// Reuses the record QueryAll found, or creates one, so all three values land in a
			// single row.
			if (!data.HasRecord())
			{
				data.CreateRecord();
			}

			string sEncryptedRealmId = Globals.Encrypt(sRealmId, "<encryption-key>");
			string sEncryptedAccessToken = Globals.Encrypt(sAccessToken, "<encryption-key>");
			string sEncryptedRefreshToken = Globals.Encrypt(sRefreshToken, "<encryption-key>");

			// Each encrypted value is run back through Globals.Decrypt and must match its input
			// before anything is stored.
			string sCheckRealmId = Globals.Decrypt(sEncryptedRealmId, "");
			string sCheckAccessToken = Globals.Decrypt(sEncryptedAccessToken, "");
			string sCheckRefreshToken = Globals.Decrypt(sEncryptedRefreshToken, "");

			if (sCheckRealmId != sRealmId)
			{
				// The message gives only the lengths of the plain, encrypted and checked strings,
				// never the values themselves.
				throw new Exception("RealmId encryption failed! Len:" + sRealmId.Length.ToString() + ", " + sEncryptedRealmId.Length.ToString() + ", " + sCheckRealmId.Length.ToString());
			}
			if (sCheckAccessToken != sAccessToken)
			{
				throw new Exception("AccessToken encryption failed! Len:" + sAccessToken.Length.ToString() + ", " + sEncryptedAccessToken.Length.ToString() + ", " + sCheckAccessToken.Length.ToString());
			}

			if (sCheckRefreshToken != sRefreshToken)
			{
				throw new Exception("RefreshToken encryption failed! Len:" + sRefreshToken.Length.ToString() + ", " + sEncryptedRefreshToken.Length.ToString() + ", " + sCheckRefreshToken.Length.ToString());
			}

			data.SetValue("Value1", sEncryptedRealmId);
			data.SetValue("Value2", sEncryptedAccessToken);
			data.SetValue("Value3", sEncryptedRefreshToken);
			// Update writes the changed row back through the adapter's commands.
			data.Update();
		}
		public static bool LoadOAuthCredentials(GlobalVars gv, out string sRealmId, out string sAccessToken, out string sRefreshToken)
		{
			// The out values are blanked first so that every false return hands back empty
			// strings.
			sRealmId = "";
			sAccessToken = "";
			sRefreshToken = "";

			if (gv == null)
			{
				return false;
			}
			QuickBooksSet data = new QuickBooksSet(gv);
			data.QueryAll();
			if (!data.HasRecord())
			{
				return false;
			}

			string sEncryptedRealmId = data.GetValue("Value1");
			string sEncryptedAccessToken = data.GetValue("Value2");
			string sEncryptedRefreshToken = data.GetValue("Value3");

			// Any empty stored column means the credentials are incomplete, so none are returned.
			if (String.IsNullOrEmpty(sEncryptedRealmId))
			{
				return false;
			}
			if (String.IsNullOrEmpty(sEncryptedAccessToken))
			{
				return false;
			}
			if (String.IsNullOrEmpty(sEncryptedRefreshToken))
			{
				return false;
			}
			string sDecryptedRealmId = Globals.Decrypt(sEncryptedRealmId, "");
			string sDecryptedAccessToken = Globals.Decrypt(sEncryptedAccessToken, "");
			string sDecryptedRefreshToken = Globals.Decrypt(sEncryptedRefreshToken, "");

			// A value that decrypts to empty also fails the load, so true means all three came
			// back non-empty.
			if (String.IsNullOrEmpty(sDecryptedRealmId))
			{
				return false;
			}
			if (String.IsNullOrEmpty(sDecryptedAccessToken))
			{
				return false;
			}
			if (String.IsNullOrEmpty(sDecryptedRefreshToken))
			{
				return false;
			}

			sRealmId = sDecryptedRealmId;
			sAccessToken = sDecryptedAccessToken;
			sRefreshToken = sDecryptedRefreshToken;
			return true;
		}
		/// <summary>
		/// Deletes the record QueryAll finds and does nothing when the table is empty.
		/// </summary>
		public static void DeleteOAuthCredentials(GlobalVars gv)
		{
			QuickBooksSet data = new QuickBooksSet(gv);
			data.QueryAll();
			if (!data.HasRecord())
			{
				return;
			}
			data.DeleteRecord();
		}

		/// <summary>
		/// Returns no items when no record is loaded.
		/// </summary>
		public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
		{
			List<MenuCmdItem> rc = new List<MenuCmdItem>();
			if (!HasRecord())
			{
				return rc;
			}
			// Matches the selected set's table name case-insensitively against quickbooks.
			bool bSelectedRecordset = 
					(SelectedRecordset != null
					&& SelectedRecordset.sDbTable.ToLower() == "quickbooks");

			MenuCmdItem CmdMain = new MenuCmdItem("QuickBooks: " + GetName(), Images.QUICKBOOKS);
			CmdMain.Items.Add(new MenuCmdItem("Properties",
													Images.PROPERTIES_ENABLED,
													SelectedRecordset, this));
			CmdMain.Items.Add(new MenuCmdItem("-", ""));

			rc.Add(CmdMain);

			if (bSelectedRecordset)
			{
				MenuCmdItem CmdAdmin = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, SelectedRecordset, this);
				CmdAdmin.Items.Add(new MenuCmdItem("Custom fields", Images.GRID, this, "ShowCustomColumnsGridView"));

				// The Admin submenu, with its custom fields entry, is added only for a QuickBooks
				// selection and a logged-in admin user.
				if (GlobalVars.UserLogin != null && GlobalVars.UserLogin.bAdmin)
				{
					rc.Add(CmdAdmin);
				}
			}
			List <MenuCmdItem> SubItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
			// Base items follow after a separator, which is added only when there are base items.
			if (SubItems != null && SubItems.Count > 0)
			{
				rc.Add(new MenuCmdItem("-", ""));
				rc.AddRange(SubItems);
			}
			return rc;
		}

		/// <summary>
		/// Offers one item that creates a new QuickBooks record.
		/// </summary>
		public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
		{
			MenuCmdItem CmdMain = new MenuCmdItem("New QuickBooks Configuration", Images.ADD, this, typeof (QuickBooksSet));
			List<MenuCmdItem> rc = new List<MenuCmdItem>()
																{
																CmdMain
																};
			return rc;
		}

		public override void PerformMenuItem(string sMenuText,
										MenuCmdItem MenuCmdItem,
										AppContext AppContext,
										out string sNewRecordId,
										out MenuCmdItem PostProcessMenuCmdItem)
		{
			PostProcessMenuCmdItem = null;
			sNewRecordId = GetGUID();

			String sGUID = GetGUID();
			String sName = GetName();

			// The base call must assign both out values itself, so the ones set just above are
			// overwritten.
			base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
		}

		public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
		{
			string sWhereClause = "";

			// A Remove filter value of Unfiltered, in any letter case, gives an empty clause, so
			// every row is listed.
			string sRemoveFilter = DisplayOptions.GetFilterValue("Remove filter");
			if (!String.IsNullOrEmpty(sRemoveFilter)
				&& String.Compare(sRemoveFilter, "Unfiltered", true) == 0)
			{
				return ""; //unfiltered - return all
			}
			string sDateFilter = DisplayOptions.GetFilterValue("Created");
			// Otherwise the clause holds only the date range chosen for the Created column.
			DisplayOptions.AddDateRangeWhereClause(sDateFilter,
													"QuickBooks.Created",
													ref sWhereClause);

			// The record-limit setting is applied only on the filtered path.
			DisplayOptions.AddLimitRecordsToAutoFilter();

			return sWhereClause;
		}
		public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
		{
			GridColumns rc = base.InitializeGridColumns(Options);
			// After the base builds the columns, the name column switches from Value1 to GUID.
			sDbNameColumn = "GUID";
			return rc;
		}
		public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
		{
			// Every column comes from the set's property descriptors.
			return CreateGridColumnsFromPropertyDescriptors();
		}

		public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
		{
			return base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);
		}
		public override string GetDbColumnFromProperty(string sProperty)
		{
			return base.GetDbColumnFromProperty(sProperty);
		}
	}
}
