using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.Threading;

namespace cysafen
{
	/// <summary>
	/// This set holds hourly client and salary rates keyed by project, user, category or role. A
	/// record may be limited to a StartDate and EndDate range or left undated.
	/// </summary>
	public class BillingRateSet : BaseDataSet
	{
		/// <summary>
		/// This marker is shown in rate cells when the record takes its rates from a role.
		/// </summary>
		public const string ROLERATE = "<role rate>";
		public const string DEFAULTRATE = "<default>";

		public BillingRateSet( GlobalVars gv ) : base( gv )
		{
			sDbTable = "BillingRates" ;
			sDbNameColumn = "ID_Property" ;
			sImageName = Images.RECORD_BILLINGUSER_ENABLED;
			sDisplayName = "Billing rates";
			sDisplayDesc = "Client and salary hourly rates";
			sDbOrderBy = "BillingRates.StartDate";
			sAllItems = "All billing rates";
			bUIActionPropertiesRequiresAdmin = true ;
			nUIActionPropertiesRequiresRight = UserSet.UR_ADMIN_USERS;

			SelectCommand = new OleDbCommand( "SELECT * FROM BillingRates ORDER BY StartDate", Connection );

			SelectCommand.CommandTimeout = 30;
			DataAdapter.SelectCommand = SelectCommand;

			// OLE DB parameters are positional, so the order in which parameters are added must
			// match the order of the ? marks. GUID is last because it fills the WHERE clause.
			UpdateCommand = new OleDbCommand( "UPDATE BillingRates SET Modified = ?, RateType = ?, ProjectID = ?, UserID = ?, CategoryID = ?, RoleID = ?, ClientRate = ?, SalaryRate = ?, StartDate = ?, EndDate = ? WHERE (GUID = ?)", Connection );
			UpdateCommand.Parameters.Add( new OleDbParameter( "Modified", OleDbType.DBTimeStamp, 8, "Modified" ) );
			UpdateCommand.Parameters.Add( new OleDbParameter( "RateType", OleDbType.Integer, 4, "RateType" ) );
			UpdateCommand.Parameters.Add( new OleDbParameter( "ProjectID", OleDbType.VarWChar, 255, "ProjectID" ) );
			UpdateCommand.Parameters.Add( new OleDbParameter( "UserID", OleDbType.VarWChar, 255, "UserID" ) );
			UpdateCommand.Parameters.Add( new OleDbParameter( "CategoryID", OleDbType.VarWChar, 255, "CategoryID" ) );
			UpdateCommand.Parameters.Add( new OleDbParameter( "RoleID", OleDbType.VarWChar, 255, "RoleID" ) );
			UpdateCommand.Parameters.Add( new OleDbParameter( "ClientRate", OleDbType.Currency, 8, "ClientRate" ) );
			UpdateCommand.Parameters.Add( new OleDbParameter( "SalaryRate", OleDbType.Currency, 8, "SalaryRate" ) );
			UpdateCommand.Parameters.Add( new OleDbParameter( "StartDate", OleDbType.DBTimeStamp, 8, "StartDate" ) );
			UpdateCommand.Parameters.Add( new OleDbParameter( "EndDate", OleDbType.DBTimeStamp, 8, "EndDate" ) );
			UpdateCommand.Parameters.Add( new OleDbParameter( "GUID", OleDbType.VarWChar, 255, "GUID" ) );


			// There are twelve columns and twelve parameters, added in the same order as the ?
			// marks.
			InsertCommand = new OleDbCommand( "INSERT INTO BillingRates ([GUID], [Created], [Modified], [RateType], [ProjectID], [UserID], [CategoryID], [RoleID], [ClientRate], [SalaryRate], [StartDate], [EndDate]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection );
			InsertCommand.Parameters.Add( new OleDbParameter( "GUID", OleDbType.VarWChar, 255, "GUID" ) );
			InsertCommand.Parameters.Add( new OleDbParameter( "Created", OleDbType.DBTimeStamp, 8, "Created" ) );
			InsertCommand.Parameters.Add( new OleDbParameter( "Modified", OleDbType.DBTimeStamp, 8, "Modified" ) );
			InsertCommand.Parameters.Add( new OleDbParameter( "RateType", OleDbType.Integer, 4, "RateType" ) );
			InsertCommand.Parameters.Add( new OleDbParameter( "ProjectID", OleDbType.VarWChar, 255, "ProjectID" ) );
			InsertCommand.Parameters.Add( new OleDbParameter( "UserID", OleDbType.VarWChar, 255, "UserID" ) );
			InsertCommand.Parameters.Add( new OleDbParameter( "CategoryID", OleDbType.VarWChar, 255, "CategoryID" ) );
			InsertCommand.Parameters.Add( new OleDbParameter( "RoleID", OleDbType.VarWChar, 255, "RoleID" ) );
			InsertCommand.Parameters.Add( new OleDbParameter( "ClientRate", OleDbType.Currency, 8, "ClientRate" ) );
			InsertCommand.Parameters.Add( new OleDbParameter( "SalaryRate", OleDbType.Currency, 8, "SalaryRate" ) );
			InsertCommand.Parameters.Add( new OleDbParameter( "StartDate", OleDbType.DBTimeStamp, 8, "StartDate" ) );
			InsertCommand.Parameters.Add( new OleDbParameter( "EndDate", OleDbType.DBTimeStamp, 8, "EndDate" ) );


			DeleteCommand = new OleDbCommand( "DELETE FROM BillingRates WHERE ([GUID] = ?)", Connection );
			DeleteCommand.Parameters.Add( new OleDbParameter( "GUID", OleDbType.VarWChar, 255, "GUID" ) );

			DataAdapter.SelectCommand = SelectCommand;
			DataAdapter.UpdateCommand = UpdateCommand;
			DataAdapter.InsertCommand = InsertCommand;
			DataAdapter.DeleteCommand = DeleteCommand;
		}

		protected override BaseDataSet CreateInstance()
		{
			return new BillingRateSet( GlobalVars );
		}

		public override void InitRowEnd( ref DataRow NewRow )
		{
			// New records start with RateType "1" and both rates at 100.
			NewRow[ "RateType" ]	= "1" ;
			NewRow[ "ClientRate" ]	= "100" ;		// Default the rates to 100 dollars per hour
			NewRow[ "SalaryRate" ]	= "100" ;		// Default the rates to 100 dollars per hour
   		}
		
		/// <summary>
		/// Every save, including the ones made by SetBillingRateByDateRange and the date range
		/// editor, starts a cost recalculation for the current record's criteria.
		/// </summary>
		public override void Update()
		{
			base.Update();

			UpdateTimelogAndTaskCostValuesInNewThread();
		}
		
		public void UpdateTimelogAndTaskCostValuesInNewThread()
		{
			// A new Thread is a foreground thread by default, so a running recalculation keeps the
			// process alive until it finishes.
			// Get the various criteria for this billing rate before the thread starts
			string sUserId = GetValue( "UserID" );
			string sRoleId = GetValue( "RoleID" );
			string sCategoryId = GetValue( "CategoryID" );
			string sProjectId = GetValue( "ProjectID" );
			Thread MyThread = new Thread( new ThreadStart( () => RunInThreadUpdateTimelogAndTaskCostValues( sUserId, sRoleId, sCategoryId, sProjectId ) ) );
			MyThread.Start();
		}

		public void RunInThreadUpdateTimelogAndTaskCostValues( string sUserId, string sRoleId, string sCategoryId, string sProjectId )
		{
			try
			{
				// The ids come from this set's current record at the time Update was called, not
				// at the time the thread runs.
				GetGlobalUserSet( true );
				GetGlobalProjectSet( true );

				// Update time logs that match these criteria
				ArrayList TimelogIds = new ArrayList();
				ArrayList ProjectTaskIds = new ArrayList();

				TaskSet oTaskSet1 = new TaskSet(GlobalVars);
				ProjectTaskSet oTaskSet2 = new ProjectTaskSet(GlobalVars);

				
				
				oTaskSet1.UpdateCostValuesForValues( sUserId, sCategoryId, sRoleId, sProjectId, out TimelogIds );
				oTaskSet2.UpdateCostValuesForValues(sUserId, sCategoryId, sRoleId, sProjectId, out ProjectTaskIds);

				// Update tasks whose cost values have NOT been already updated
				ArrayList OtherTaskIds = new ArrayList();
				// Recalculate only the tasks found through time logs that the project task pass
				// has not already handled. This way each task is costed once.
				foreach( string sId in TimelogIds )
				{
					if( ProjectTaskIds.IndexOf( sId ) < 0 )
						OtherTaskIds.Add( sId );
				}

				// Update the add'l tasks
				ProjectTaskSet oProjectTaskSet = new ProjectTaskSet( GlobalVars );
				oProjectTaskSet.UpdateCostValuesByIds(OtherTaskIds);

				


			}
			catch( Exception e )
			{
				string ss = e.Message + "\r\n\r\n" + e.StackTrace;
			}
		}

		/// <summary>
		/// This function must not be used to load a billing rate set because the logic engine is not complete.
		/// Instead use LoadProjectRates in BaseDataSet that calls this function.
		/// </summary>
		public bool LoadProjectRates( string sProjectID, string sUserID, string sCategoryID, DateTime StartDate, DateTime EndDate, bool bExactDates, ref string sClientRate, ref string sSalaryRate )
		{
			double dClientRate = 0 ;
			double dSalaryRate = 0 ;

			bool bUserRoleRates;
			bool bRetVal = LoadProjectRates( sProjectID, sUserID, sCategoryID, StartDate, EndDate, bExactDates, out dClientRate, out dSalaryRate, out bUserRoleRates );

			// Without a symbol from the user or project, the rates are formatted with the current
			// culture's currency format.
			sClientRate = dClientRate.ToString( "c" );
			sSalaryRate = dSalaryRate.ToString( "c" );

			// Get the project and user sets, we will need these to get the currency symbol
			ProjectSet oProjectSet = GetGlobalProjectSet( true );
			UserSet oUserSet = GetGlobalUserSet( true );

			long lBillingType = Globals.StringToLong( oProjectSet.GetValue( sProjectID, "BillingType" ) );
			
			if( sUserID != null && sUserID.Length > 0 )
			{
				// Get currency symbol from user account
				string sSym = oUserSet.GetValue( sUserID, "CurrencySym" );
				if( sSym != null && sSym.Length > 0 )
				{
					// A new NumberFormatInfo carries invariant settings apart from the symbol. For
					// example, 1234.5 with symbol "€" formats as "€1,234.50".
					NumberFormatInfo oNumberFormatInfo = new NumberFormatInfo();
					oNumberFormatInfo.CurrencySymbol = sSym;
					sClientRate = dClientRate.ToString( "c", oNumberFormatInfo );
					sSalaryRate = dSalaryRate.ToString( "c", oNumberFormatInfo );
				}
			}
			
			// The project check runs after the user check, so a project symbol overrides a user
			// symbol when both exist.
			if( sProjectID != null && sProjectID.Length > 0 )
			{
				// Get currency symbol from project account
				string sSym = oProjectSet.GetValue( sProjectID, "CurrencySym" );
				if( sSym != null && sSym.Length > 0 )
				{
					NumberFormatInfo oNumberFormatInfo = new NumberFormatInfo();
					oNumberFormatInfo.CurrencySymbol = sSym;
					sClientRate = dClientRate.ToString( "c", oNumberFormatInfo );
					sSalaryRate = dSalaryRate.ToString( "c", oNumberFormatInfo );
				}
			}

			return bRetVal;
		}

		public bool LoadProjectRates( string sProjectID, string sUserID, string sCategoryID, DateTime StartDate, DateTime EndDate, bool bExactDates, out double dClientRate, out double dSalaryRate, out bool bUserRoleRates )
		{
			dClientRate = 0;
			dSalaryRate = 0;
			bUserRoleRates = false;

			bool bFoundRecord = LoadProjectRatesRaw( sProjectID, sUserID, sCategoryID, StartDate, EndDate, bExactDates, out dClientRate, out dSalaryRate, out bUserRoleRates );

			// Some rates have "date ranges" assigned to them
			//		if using a date range, and not finding any match using the date range,
			//		try to use a date range of 1/1/1970 to 1/1/1970
			if( bFoundRecord == false && StartDate.Year > 2000 && bExactDates == false )
			{
				DateTime NewStartDate = new DateTime( 1970, 1, 1 );
				DateTime NewEndDate = new DateTime( 1970, 1, 1 );

				// Passing 1970 with bExactDates false makes Query add no date condition at all,
				// because its dated branch needs a year after 1970. The retry therefore matches on
				// project, user and category only, and dated as well as undated records qualify.
				bFoundRecord = LoadProjectRatesRaw( sProjectID, sUserID, sCategoryID, NewStartDate, NewEndDate, bExactDates, out dClientRate, out dSalaryRate, out bUserRoleRates );
			}

			return bFoundRecord;
		}

		/// <summary>
		/// Returns true whenever any record matched, even if the role lookup then fails and the
		/// rates stay 0.
		/// </summary>
		public bool LoadProjectRatesRaw( string sProjectID, string sUserID, string sCategoryID, DateTime StartDate, DateTime EndDate, bool bExactDates, out double dClientRate, out double dSalaryRate, out bool bUserRoleRates )
		{
			dClientRate = 0;
			dSalaryRate = 0;
			bUserRoleRates = false;

			Query( sProjectID, sUserID, sCategoryID, StartDate, EndDate, bExactDates );

			DataTable table = Tables[ sDbTable ];

			if( table == null )
				return false;
			if( table.Rows.Count == 0 )
				return false;

			// The role and rates are read from the current record of the query result only. Any
			// other matching rows are ignored.
			string sRoleId = GetValue( "RoleID" );

			string sClientRate = GetValue( "ClientRate" );
			string sSalaryRate = GetValue( "SalaryRate" );
			dClientRate = Globals.StringToDouble( sClientRate );
			dSalaryRate = Globals.StringToDouble( sSalaryRate );

			// Both rates stored as -1 together with a role id mark a record whose rates come from
			// the role. SetRoleIdUpdate writes exactly this pair. If either rate holds a real
			// value, the record's own numbers are used, even when a role is set.
			bUserRoleRates = dClientRate == -1 && dSalaryRate == -1 && sRoleId.Length > 0;

			if( bUserRoleRates )
			{
				dClientRate = 0;
				dSalaryRate = 0;

				RoleSet oRoleSet = new RoleSet( GlobalVars );
				// If the role cannot be found, the rates stay 0 but the method still returns true,
				// because a billing record did match.
				if( oRoleSet.Query( sRoleId ) )
				{
					dClientRate = Globals.StringToDouble( oRoleSet.GetValue( "ClientRate" ) );
					dSalaryRate = Globals.StringToDouble( oRoleSet.GetValue( "SalaryRate" ) );
				}                
			}

			return true;
		}

		/// <summary>
		/// Matches on project and user only. It applies the same -1 rule to report whether the
		/// rates come from the role.
		/// </summary>
		public bool LoadProjectUserRole( string sProjectID, string sUserID, DateTime StartDate, DateTime EndDate, bool bExactDates, ref string sRoleID, ref bool bUserRoleRates )
		{
			sRoleID = "";
			bUserRoleRates = false;

			Query( sProjectID, sUserID, "", StartDate, EndDate, bExactDates );

			DataTable table = Tables[ sDbTable ];

			if( table == null )
				return false;
			if( table.Rows.Count == 0 )
				return false;

			sRoleID = GetValue("RoleID");

			string sClientRate = GetValue("ClientRate");
			string sSalaryRate = GetValue("SalaryRate");
			double dClientRate = Globals.StringToDouble( sClientRate );
			double dSalaryRate = Globals.StringToDouble( sSalaryRate );

			bUserRoleRates = (dClientRate == -1 && dSalaryRate == -1 && sRoleID.Length > 0);

			return true;
		}

		/// <summary>
		/// This function will query BillingRates for the matching project, user or category.
		/// Date ranges can optionally be specified, in this case if dates are not blank,
		/// then the specified date range will override the normal dates.
		/// </summary>
	 	public void Query( string sProjectId, string sUserId, string sCategoryId, DateTime StartDate, DateTime EndDate, bool bExactDates )
		{
			// Example:
			// SELECT * FROM BillingRates WHERE [ProjectID] LIKE ? AND [UserID] LIKE ? AND [CategoryID] LIKE ?

			string sSql = "" ;
			string sLastSql = "" ;
			List<OleDbParameter> Parameters = new List<OleDbParameter>();

			try
			{
				// Each non-empty id adds one "LIKE ?" and one parameter, in the same order. OLE DB
				// binds by position, so the clause order and the parameter order must stay
				// together. For example, project plus user gives "[ProjectID] LIKE ? AND [UserID]
				// LIKE ?" with two parameters.
				if( sProjectId != null && sProjectId.Length > 0 )
				{
					if( sSql != "" )
						sSql += " AND " ;
					sSql += "[ProjectID] LIKE ?";
					Parameters.Add( new OleDbParameter( "ProjectID", sProjectId ) );
				}

				if( sUserId != null && sUserId.Length > 0 )
				{
					if( sSql != "" )
						sSql += " AND " ;
					sSql += "[UserID] LIKE ?";
					Parameters.Add( new OleDbParameter( "UserID", sUserId ) );
				}

				if( sCategoryId != null && sCategoryId.Length > 0 )
				{
					if( sSql != "" )
						sSql += " AND " ;
					sSql += "[CategoryID] LIKE ?";
					Parameters.Add( new OleDbParameter( "CategoryID", sCategoryId ) );
				}
				
				// Exact mode matches a record whose StartDate and EndDate both equal the given
				// dates. If either date is 1970 or earlier, it instead matches undated records,
				// which have a NULL StartDate or one before 1970.
				if( bExactDates )
				{
					// Are users actually trying to pass in a NULL date?
					if( StartDate.Year > 1970 && EndDate.Year > 1970 )
					{
						string sDatesSql = "" ;

						sDatesSql += "(StartDate = " + Globals.BuildSQLQueryDateString( GlobalVars, StartDate, true ) + ")" ;
						sDatesSql += " AND " ;
						sDatesSql += "(EndDate = " + Globals.BuildSQLQueryDateString( GlobalVars, EndDate, true ) + ")" ;

						// Need to surround this group of query strings with braces
						sDatesSql = "(" + sDatesSql + ")" ;				

						if( sSql != "" )
							sSql += " AND " ;		
				
						sSql += sDatesSql ;
					}
					else
					{
						DateTime MinDate = new DateTime( 1970, 1, 1 );
						string sEmptySql = "(StartDate < " + Globals.BuildSQLQueryDateString( GlobalVars, MinDate, true ) + ")" ;

						if( sSql != "" )
							sSql += " AND " ;		
				
						sSql += "(StartDate IS NULL OR " + sEmptySql + ")" ;
					}
				}
				else
				{
					// In range mode only StartDate is tested, and the test is against the record's
					// own range: record start <= StartDate <= record end. The EndDate argument is
					// not used here. A StartDate in 1970 or earlier adds no date condition.
					if( StartDate.Year > 1970 )
					{
						string sDatesSql = "" ;

						sDatesSql += "(StartDate <= " + Globals.BuildSQLQueryDateString( GlobalVars, StartDate, true ) + ")" ;
						sDatesSql += " AND " ;
						sDatesSql += "(EndDate >= " + Globals.BuildSQLQueryDateString( GlobalVars, StartDate, true ) + ")" ;

						// Need to surround this group of query strings with braces
						sDatesSql = "(" + sDatesSql + ")" ;				

						if( sSql != "" )
							sSql += " AND " ;		
				
						sSql += sDatesSql ;
					}
				}

				// With no id and no date condition nothing is queried. The set keeps whatever rows
				// it already held.
				if( String.IsNullOrEmpty( sSql ) )
					return;

				sLastSql = "SELECT * FROM BillingRates WHERE " + sSql;

				SelectCommand = new OleDbCommand( sLastSql, Connection );
				SelectCommand.Parameters.AddRange( Parameters.ToArray() );
				DataAdapter.SelectCommand = SelectCommand;
				Fill();
			}
			catch( Exception e )
			{
				// The failing statement is added to the message so it shows in the error text.
				throw new Exception( e.Message + "\r\n\r\n" + sLastSql + "\r\n\r\n" + e.StackTrace );
			}
		}

		/// <summary>
		/// The two lists are parallel: index n of StartDates and EndDates forms one range. Ranges
		/// are distinct pairs across all records, with the newest start first.
		/// </summary>
		public void QueryDistinctDateRanges( out List<DateTime> StartDates, out List<DateTime> EndDates )
		{
			StartDates = new List<DateTime>();
			EndDates = new List<DateTime>();

			// This query will list date ranges
			string sSql = "select DISTINCT StartDate, EndDate FROM BillingRates WHERE StartDate IS NOT NULL ORDER BY StartDate DESC";
			QuerySql( sSql );

			DataTable table = Tables[ sDbTable ];
			if( table == null )
				return;
			if( table.Rows.Count == 0 )
				return;

			foreach( DataRow row in table.Rows )
			{
				string sTemp1 = row[ "StartDate" ].ToString();
				string sTemp2 = row[ "EndDate" ].ToString();

				DateTime StartDate = Globals.StringToDateTime( sTemp1 );
				DateTime EndDate = Globals.StringToDateTime( sTemp2 );
				// Both dates are skipped together so the two lists stay aligned.
				if( StartDate.Year < 1970 || EndDate.Year < 1970 )
					continue;

				StartDates.Add( StartDate );
				EndDates.Add( EndDate );
			}
		}

		/// <summary>
		/// This Set function doesn't have great design.  The edit will only be used in 
		/// the Create and Edit form for the dates field.
		/// Don't really want to have to do LOTS of work to implement this.
		/// 
		/// If project fields are included, this function will first use this logic to 
		/// look for a matching old rate set.  If it is found, it will run a normal update
		/// and exit.  If it is not found, it will create a new rate set.
		/// </summary>
		public void SetBillingRateByDateRange( string sProjectId, string sUserId, string sCategoryId, DateTime StartDate, DateTime EndDate, string sRateType, double dRate )
		{
			// The exact-date query finds the record for this very range, or the undated record
			// when the dates are default. Only that record gets the new rate. Other fields of an
			// existing record are left as they are.
			Query( sProjectId, sUserId, sCategoryId, StartDate, EndDate, true );
			if( !HasRecord() )
			{
				CreateRecord();
				// RateType is "1" when a user id is given and "2" otherwise.
				SetValue( "RateType", (!String.IsNullOrEmpty(sUserId)) ? "1" : "2" );
				SetValue( "ProjectID", sProjectId );
				SetValue( "UserID", sUserId );
				SetValue( "CategoryID", sCategoryId );
				// Dates of 1970 or earlier are stored as NULL, so the new record counts as undated
				// in the exact-date query.
				if( StartDate.Year > 1970 )
					SetValue( "StartDate", StartDate.ToShortDateString() );
				else
					SetValue( "StartDate", null );				
				if( EndDate.Year > 1970 )
					SetValue( "EndDate", EndDate.ToShortDateString() );
				else
					SetValue( "EndDate", null );				
			}

			// A rate type other than "Salary" or "Client" sets no rate, but Update still runs.
			switch( sRateType )
			{
			case "Salary":
				SetValue( "SalaryRate", dRate );
				break ;
			case "Client":
				SetValue( "ClientRate", dRate );
				break ;
			}

			Update();
		}

		static string EscapeSqlValue( string sValue )
		{
			return sValue == null ? "" : sValue.Replace( "'", "''" );
		}

		/// <summary>
		/// This looks for a record with the same project, user and category. Empty ids match NULL
		/// or '', and dates are not compared. A match is deleted only if exactly one record is
		/// found and it is not this one. With two or more matches, nothing is deleted.
		/// </summary>
		void CheckDeleteExistingRecord()
		{
			// For example, a user might be setting the UserId in an "Add New" billing rate.
			// In this case, no extra record will exist... no problem.
			//
			// In case:
			// The user is creating a new project wide billing rate (UserId is blank)
			// but a global billing rate already exists.
			// In this case, the global billing rate will be deleted.

			string sProjId = GetValue( "ProjectId" );
			string sUserId = GetValue( "UserId" );
			string sCatId = GetValue( "CategoryId" );

			// EscapeSqlValue doubles single quotes and turns null into an empty string before the
			// value is put inside the quotes.
			string sWhereClause = "([ProjectID] = '" + EscapeSqlValue( sProjId ) + "')";
			sWhereClause += String.IsNullOrEmpty(sUserId) ? " AND ([UserID] IS NULL OR [UserID] = '')" : " AND ([UserID] = '" + EscapeSqlValue( sUserId ) + "')";
			sWhereClause += String.IsNullOrEmpty(sCatId) ? " AND ([CategoryID] IS NULL OR [CategoryID] = '')" : " AND ([CategoryID] = '" + EscapeSqlValue( sCatId ) + "')";

			BillingRateSet oSet = new BillingRateSet( GlobalVars );
			oSet.QuerySql( "SELECT * FROM BillingRates WHERE " + sWhereClause );
			if( oSet.GetNumRecords() == 1 )
			{
				string sGUID = oSet.GetGUID();
				string sGUID2 = GetGUID();

				if( String.Compare( sGUID, sGUID2, true ) != 0 )
				{
					// Yes, the record exists, delete it now
					oSet.DeleteRecord();
				}
			}
		}

		/// <summary>
		/// An empty or unparsable value returns the default DateTime (year 1), which callers treat
		/// as no date through their 1970 checks.
		/// </summary>
		public override DateTime GetStartDate()
		{
			string sTemp = GetValue( "StartDate" );
			if( String.IsNullOrEmpty( sTemp ) ) return new DateTime();
			if( !Globals.IsValidDate( sTemp ) ) return new DateTime();
			return Globals.StringToDateTime( sTemp );
		}
		
		public DateTime GetEndDate()
		{
			string sTemp = GetValue( "EndDate" );
			if( String.IsNullOrEmpty( sTemp ) ) return new DateTime();
			if( !Globals.IsValidDate( sTemp ) ) return new DateTime();
			return Globals.StringToDateTime( sTemp );
		}

		public string GetStartDateAsString()
		{
			DateTime Date = GetStartDate();
			if( Date.Year > 1970 )
				return Date.ToShortDateString();
			return "";
		}
		
		public string GetEndDateAsString()
		{
			DateTime Date = GetEndDate();
			if( Date.Year > 1970 )
				return Date.ToShortDateString();
			return "";
		}

		public void SetStartDate( DateTime Date )
		{
			// Years before 1970 clear the column. A date in 1970 itself is still stored, but
			// GetStartDateAsString shows it as empty.
			if( Date.Year < 1970 )
			{
				SetValue( "StartDate", null );
				return;
			}
			string sDate = Date.ToShortDateString() + " " + Date.ToLongTimeString();
			SetValue( "StartDate", sDate );
		}
		
		public void SetEndDate( DateTime Date )
		{
			// Years before 1970 clear the column. A date in 1970 itself is still stored, but
			// GetEndDateAsString shows it as empty.
			if( Date.Year < 1970 )
			{
				SetValue( "EndDate", null );
				return;
			}
			string sDate = Date.ToShortDateString() + " " + Date.ToLongTimeString();
			SetValue( "EndDate", sDate );
		}

		/// <summary>
		/// Only DateTime and string are handled. Any other type leaves StartDate unchanged.
		/// </summary>
		public void SetStartDate( object obj )
		{
			if( obj is DateTime )
				SetStartDate( (DateTime)obj );
			if( obj is string )
			{
				DateTime Date = Globals.StringToDateTime( (string) obj );
				SetStartDate( Date );
			}
		}
		
		/// <summary>
		/// Only DateTime and string are handled. Any other type leaves EndDate unchanged.
		/// </summary>
		public void SetEndDate( object obj )
		{
			if( obj is DateTime )
				SetEndDate( (DateTime)obj );
			if( obj is string )
			{
				DateTime Date = Globals.StringToDateTime( (string) obj );
				SetEndDate( Date );
			}
		}

		public override System.Collections.Generic.List<MenuCmdItem> GetSingleRecordMenuCmdItems( BaseDataSet SelectedRecordset, AppContext AppContext )
		{
			List<MenuCmdItem> NewMenuCmdItems = new List<MenuCmdItem>();

			if( !HasRecord() )
				return NewMenuCmdItems;

			// "context" Properties menu item
			//		and "new" menu item

			string sRecSetDbTable = ( SelectedRecordset != null ) ? SelectedRecordset.sDbTable : "" ;
			bool bSelectedIsBillingRate = ( sRecSetDbTable.ToLower() == "billingrates" ) ;
			bool bIsGlobalAdmin = ( GlobalVars.UserLogin != null && GlobalVars.UserLogin.bAdmin );

			// Add primary properties item
			MenuCmdItem PropertiesMenuCmdItem = new MenuCmdItem( "Billing rates: " + GetName(), GetImageName(), SelectedRecordset, this, null, null );
			PropertiesMenuCmdItem.Items.Add( new MenuCmdItem( "Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this, null, null ) );
			PropertiesMenuCmdItem.Items.Add( new MenuCmdItem( "New Billing Rate", Images.ADD, this, typeof(BillingRateSet), null ) );
			PropertiesMenuCmdItem.Items.Add( new MenuCmdItem( "Delete", Images.DELETE, SelectedRecordset, this, Prompt.YesNoWithDoubleVerification( "Delete Billing Rate", 
			                                                      "Are you sure you want to delete the billing rate?\r\n    " + 
			                                                      GetName() + "\r\n\r\n" +
			                                                      string.Format("This cannot be undone.\r\n\r\nDo you wish to proceed?"), Prompt.sDoubleVerifyYES ), null ) );
			NewMenuCmdItems.Add( PropertiesMenuCmdItem );
 
			// Admin menu
			MenuCmdItem AdminMenuCmdItem;
			if( bSelectedIsBillingRate )
			{
				AdminMenuCmdItem = new MenuCmdItem( "Admin", Images.RECORD_USER_ENABLED, SelectedRecordset, this, null, null );
				AdminMenuCmdItem.Items.Add( new MenuCmdItem( "Employee roles", Images.RECORD_USER_ENABLED, this, "ShowRoleGridView", null  ) );
                AdminMenuCmdItem.Items.Add( new MenuCmdItem( "Overtime rules", Images.TIMESHEET, this, "ShowOvertimeGridView", null ) );
				// The admin submenu is added only for global administrators, and only when the
				// selected recordset is billing rates, compared without regard to case.
				if( bIsGlobalAdmin )
					NewMenuCmdItems.Add( AdminMenuCmdItem );
			}

			// Base class - AdvancedFilter and force refresh item(s)
			List<MenuCmdItem> ParentMenuCmdItems = base.GetSingleRecordMenuCmdItems( SelectedRecordset, AppContext );
			if( ParentMenuCmdItems != null && ParentMenuCmdItems.Count > 0 )
			{
				// The separator is added only when the base class supplies items to follow it.
				NewMenuCmdItems.Add( new MenuCmdItem("-", "", null, null, null, null ) );
				NewMenuCmdItems.AddRange( ParentMenuCmdItems );
			}

			return NewMenuCmdItems;
		}
			
		public override List<MenuCmdItem> GetNonRecordMenuCmdItems( AppContext AppContext )
		{
			var aResult = new List<MenuCmdItem>();
			{
				aResult.Add( new MenuCmdItem("New Billing Rate", Images.ADD, this, typeof(BillingRateSet), null ) );

				return aResult;
			}

		}

		public override void PerformMenuItem( string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem )
		{
			PostProcessMenuCmdItem = null ;

			// sNewRecordId could be changed in the called method
			sNewRecordId = GetGUID();
			var sGUID = GetGUID();
			var sName = GetName();
			
			// Base class
			base.PerformMenuItem( sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem );
		}

		// filter the query result set by the selected filters
		public override string BuildWhereClause( BaseDisplayOptions DisplayOptions )
		{
			string sResult = "";
			DisplayOptions.sAutoFilter = "";

			// Decide which filter(s) to apply for customization and performance reasons
			string sActiveFilterValue = DisplayOptions.GetFilterValue( "Active" );
			bool bIsAllActiveSelected = String.IsNullOrEmpty( sActiveFilterValue ) || String.Compare( sActiveFilterValue, "All active and inactive", /*bIgnoreCase*/true ) == 0;

			int nNumProjects = 0;
			if( GetGlobalProjectSet(/*bExistingOnly*/false) != null )
				nNumProjects = GetGlobalProjectSet(/*bExistingOnly*/false).GetNumRecords();

			const int ACTIVELOGIC_MANY_PROJECTS_COUNT = 500;
			bool bManyProjects = nNumProjects > ACTIVELOGIC_MANY_PROJECTS_COUNT;

			// Apply the filters to the SQL resultset query
			DateTime StartDate;
			DateTime EndDate;
			DisplayOptions.AddDateRangeWhereClause( DisplayOptions.GetFilterValue( "Date range" ), "BillingRates.StartDate", ref sResult, out StartDate, out EndDate );
			DisplayOptions.AddDateRangeWhereClause( DisplayOptions.GetFilterValue( "Created" ), "BillingRates.Created", ref sResult );
			AddUserWhereClause( DisplayOptions.GetFilterValue( "Users" ), "BillingRates.UserID", ref sResult );
			AddProjectWhereClause( DisplayOptions.GetFilterValue( "Projects" ), "BillingRates.ProjectID", ref sResult );
			// Projects.* columns resolve through the LEFT OUTER JOIN on Projects from
			// GetJoinsList.
			AddClientWhereClause( DisplayOptions.GetFilterValue( "Clients" ), "Projects.ClientID", ref sResult );
			AddCategoryWhereClause( DisplayOptions.GetFilterValue( "Categories" ), "BillingRates.CategoryID", ref sResult );
			AddPortfolioWhereClause( DisplayOptions.GetFilterValue( "Portfolios" ), "Projects.ProjectTypeID", ref sResult );
			AddProjMgrWhereClause( DisplayOptions.GetFilterValue( "Project managers" ), "Projects.ManagerID", ref sResult );
			AddActiveWhereClause( DisplayOptions.GetFilterValue( "Active" ), "Projects.Active", ref sResult );
			AddAssyLineWhereClause( DisplayOptions.GetFilterValue( "Assembly lines" ), "Projects.AssemblyLineIDs", ref sResult );

			// If the user wants only active project times, and there are many projects, then optimize
			if( bIsAllActiveSelected && bManyProjects )
			{
				if( !String.IsNullOrEmpty( sResult ) )
					sResult += " AND " ;

				sResult += "Projects.Active = 1" ;

				if( !String.IsNullOrEmpty( DisplayOptions.sAutoFilter ) )
					DisplayOptions.sAutoFilter += ", " ;

				DisplayOptions.sAutoFilter += "Active only" ;
			}

			return sResult ;
		}

		public string GetProjectName()
		{
			string sProjectID = GetValue( "ProjectID" );
			ProjectSet oSet = GetProjectSet( sProjectID, /*bExistingOnly*/false );
			if( oSet == null )
				return "";
			return oSet.GetValue( "Name" );
		}
		
		public string GetProjectDateRangeName()
		{
			DateTime StartDate = GetValueAsDateTime( "StartDate" );
			DateTime EndDate = GetValueAsDateTime( "EndDate" );

			if( StartDate.Year > 1970 && EndDate.Year > 1970 )
				return GetProjectName() + " (" + StartDate.ToShortDateString() + " - " + EndDate.ToShortDateString() + ")";

			return GetProjectName();
		}
		
		public override string GetUserName()
		{
			string sUserID = GetValue( "UserID" );
			UserSet oSet = GetUserSet( sUserID, /*bExistingOnly*/false );
			if( oSet == null )
				return "";
			return oSet.GetValue( "User" );
		}
		
		public string GetCategoryName()
		{
			string sCategoryID = GetValue( "CategoryID" );
			CategorySet oSet = GetCategorySet( sCategoryID, /*bExistingOnly*/false );
			if( oSet == null )
				return "";
			return oSet.GetValue( "Name" );
		}
		
		public string GetRoleName()
		{
			string sRoleID = GetValue( "RoleID" );
			RoleSet oSet = GetRoleSet( sRoleID, /*bExistingOnly*/false );
			if( oSet == null )
				return "";
			return oSet.GetValue( "Name" );
		}
		
		public void SetProjectId( object obj )
		{
			if( obj == null )
				return ;

			// Get the current values
			string sValue = GetValue( "ProjectId" );

			if( obj is TreeListItem )
				sValue = ((TreeListItem)obj).Value.ToString();
			else if( obj is string )
				sValue = (string)obj ;

			ProjectSet oSet = new ProjectSet(GlobalVars);
			// "none" is matched in any case, alongside the project set's all and none captions.
			if( String.IsNullOrEmpty(sValue) || sValue == oSet.sAllItems || sValue == oSet.sNoItems || sValue.ToLower() == "none" )
			{
				SetValue( "ProjectId", "" );
				return ;
			}

			// Verify that the GUID or name passed in is valid
			if( !new ProjectSet(GlobalVars).VerifyProjectId(sValue) )
			{
				// Try to find the name in the database
				ProjectSet oProjectSet = new ProjectSet(GlobalVars);
				sValue = oProjectSet.QueryByNameOrId( sValue );
				if( !oProjectSet.VerifyProjectId(sValue) )
					return ;
			}

			SetValue( "ProjectId", sValue );
		}
		
		public void SetProjectIdUpdate( object obj )
		{
			string sOld = GetValue( "ProjectId" );
			SetProjectId( obj );
			string sNew = GetValue( "ProjectId" );

			if( String.Compare(sOld,sNew,/*bIgnoreCase*/true) != 0 )
			{
				if( GetProjectSet( sNew, /*bExistingOnly*/false ) != null )
					CheckDeleteExistingRecord();
			}
		}
		
		public void SetUserId( object obj )
		{
			if( obj == null )
				return ;

			// Get the current values
			string sValue = GetValue( "UserId" );

			if( obj is TreeListItem )
				sValue = ((TreeListItem)obj).Value.ToString();
			else if( obj is string )
				sValue = (string)obj ;

			if( String.IsNullOrEmpty(sValue) || sValue == this.sAllItems || sValue == this.sNoItems )
			{
				SetValue( "UserId", "" );
				return ;
			}

			// Always use the GUID when storing to db
			if( !new UserSet(GlobalVars).VerifyUserId(sValue) )
			{
				// Try to find the name in the database
				UserSet oSet = new UserSet(GlobalVars);
				sValue = oSet.QueryByNameOrId( sValue );
				if( !oSet.VerifyUserId(sValue) )
					return ;
			}

			SetValue( "UserId", sValue );
		}
		
		public void SetUserIdUpdate( object obj )
		{
			string sOld = GetValue( "UserId" );
			SetUserId( obj );
			string sNew = GetValue( "UserId" );

			// Clear the CategoryId if we change userid
			SetValue( "CategoryId", "" );

			if( String.Compare(sOld,sNew,/*bIgnoreCase*/true) != 0 )
			{
				if( GetUserSet( sNew, /*bExistingOnly*/false ) != null )
					CheckDeleteExistingRecord();
			}
		}
		
		public void SetCategoryId( object obj )
		{
			if( obj == null )
				return ;

			// Get the current values
			string sValue = GetValue( "CategoryId" );

			if( obj is TreeListItem )
				sValue = ((TreeListItem)obj).Value.ToString();
			else if( obj is string )
				sValue = (string)obj ;

			if( String.IsNullOrEmpty(sValue) || sValue == this.sAllItems || sValue == this.sNoItems )
			{
				SetValue( "CategoryId", "" );
				return ;
			}

			// Always use the GUID when storing to db
			CategorySet oCategorySet = new CategorySet(GlobalVars);
			if( !oCategorySet.VerifyCategoryId(sValue) )
			{
				// Try to find the name in the database
				CategorySet oSet = new CategorySet(GlobalVars);
				sValue = oSet.QueryByNameOrId( sValue );
				if( !oSet.VerifyCategoryId(sValue) )
					return ;
			}

			SetValue( "CategoryId", sValue );
		}
		
		public void SetCategoryIdUpdate( object obj )
		{
			string sOld = GetValue( "CategoryId" );
			SetCategoryId( obj );
			string sNew = GetValue( "CategoryId" );

			// Clear the UserId if we change CategoryId
			SetValue( "UserId", "" );

			if( String.Compare(sOld,sNew,/*bIgnoreCase*/true) != 0 )
			{
				if( GetCategorySet( sNew, /*bExistingOnly*/false ) != null )
					CheckDeleteExistingRecord();
			}
		}
		
		public void SetRoleId( object obj )
		{
			// Unlike the project, user and category setters, a null value here clears the role.
			if( obj == null )
			{
				SetValue( "RoleId", "" );
				return ;
			}

			// Get the current values
			string sValue = GetValue( "RoleId" );

			if( obj is TreeListItem )
				sValue = ((TreeListItem)obj).Value.ToString();
			else if( obj is string )
				sValue = (string)obj ;

			// Dropdown not yet initialized
			if( sValue == this.sAllItems || sValue == this.sNoItems )
				sValue = "" ;

			if( String.IsNullOrEmpty(sValue) )
			{
				SetValue( "RoleId", "" );
				return ;
			}

			// Always use the GUID when storing to db
			RoleSet oRoleSet = new RoleSet(GlobalVars);
			if( !oRoleSet.VerifyRoleId(sValue) )
			{
				// Try to find the name in the database
				RoleSet oSet = new RoleSet(GlobalVars);
				sValue = oSet.QueryByNameOrId( sValue );
				if( !oSet.VerifyRoleId(sValue) )
					return ;
			}

			SetValue( "RoleId", sValue );
		}

		public void SetRoleIdUpdate( object obj )
		{
			string sOld = GetValue( "RoleId" );
			SetRoleId( obj );
			string sNew = GetValue( "RoleId" );

			if( String.Compare(sOld,sNew,/*bIgnoreCase*/true) != 0 )
			{
				// A role assignment means the rates come from the role
				if( !String.IsNullOrEmpty(sNew) )
				{
					SetValue( "ClientRate", -1L );
					SetValue( "SalaryRate", -1L );
					return ;
				}

				SetValue( "ClientRate", 0L );
				SetValue( "SalaryRate", 0L );
			}
		}
		
		public double GetClientRate()
		{
			return GetValueAsDouble( "ClientRate" );
		}
		
		public double GetSalaryRate()
		{
			return GetValueAsDouble( "SalaryRate" );
		}
		
		public void SetClientRateNoUpdate( double dNewRate )
		{
			// The rate is written as text in the current culture's number format.
			SetValue( "ClientRate", dNewRate.ToString() );
		}
		
		public void SetSalaryRateNoUpdate( double dNewRate )
		{
			SetValue( "SalaryRate", dNewRate.ToString() );
		}

		public void SetClientRateNoDateRange( object obj )
		{
			if( obj == null )
				return ;

			string sOld = GetClientRateNoDateRangeAsString();
			string sNew = obj as string ;

			double dOld = Globals.StringToDouble( sOld );
			double dNew = Globals.StringToDouble( sNew );

			// Default DateTime values (year 1) make SetBillingRateByDateRange edit or create the
			// undated record for this project, user and category.
			SetBillingRateByDateRange( GetValue("ProjectID"), GetValue("UserID"), GetValue("CategoryID"), new DateTime(), new DateTime(), "Client", dNew );
		}

		public void SetSalaryRateNoDateRange( object obj )
		{
			if( obj == null )
				return ;

			string sOld = GetSalaryRateNoDateRangeAsString();
			string sNew = obj as string ;

			double dOld = Globals.StringToDouble( sOld );
			double dNew = Globals.StringToDouble( sNew );

			// Default DateTime values (year 1) make SetBillingRateByDateRange edit or create the
			// undated record for this project, user and category.
			SetBillingRateByDateRange( GetValue("ProjectID"), GetValue("UserID"), GetValue("CategoryID"), new DateTime(), new DateTime(), "Salary", dNew );
		}
		
		public override List<string> GetJoinsList()
		{
			return new List<string>(){ "LEFT OUTER JOIN Users ON (BillingRates.UserID = Users.GUID)",
			                            "LEFT OUTER JOIN Projects ON (BillingRates.ProjectID = Projects.GUID)",
			                            "LEFT OUTER JOIN Categories ON (BillingRates.CategoryID = Categories.GUID)",
			                            "LEFT OUTER JOIN Roles ON (BillingRates.RoleID = Roles.GUID)"
			                            } ;
		}
		
		/// <summary>
		/// A user id takes precedence over a category id when choosing the image.
		/// </summary>
		public override string GetImageName()
		{
			// If there is a UserID, use the person image
			if( !String.IsNullOrEmpty(GetValue( "UserId" )) )
				return Images.RECORD_BILLINGUSER_ENABLED ;

			// If there is a CategoryID, use the category image
			if( !String.IsNullOrEmpty(GetValue( "CategoryId" )) )
				return Images.RECORD_BILLINGCATEGORY_ENABLED ;

			return sImageName;
		}
		
		public override string GetImageNameByActiveStatus( bool bActive )
		{
            return bActive ? sImageName : Images.RECORD_BILLINGUSER_ENABLED;
        }

		public override string GetName()
		{
			return GetProjectName();			
		}
		
		public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
		{
			GridColumns retval = base.InitializeGridColumns(Options);
			// The newest start date comes first.
			retval.sSortDbColumn = "BillingRates.StartDate" ;
			retval.bSortAscending = false ;

			// Add Title as the 1st row name column in the data grid if empty
			sDbNameColumn = "Name" ;

			return retval;
		}
		
		public override List<GridColumn> GetAllGridColumns( BaseDisplayOptions DisplayOptions )
		{
			List<GridColumn> NewGridColumns = CreateGridColumnsFromPropertyDescriptors();

			// Modify the name column
			GridColumn NameColumn = FindGridColumnByDbName( NewGridColumns, "ID_Property" );
			if( NameColumn != null )
			{
				NameColumn.sHeader = "Name";
				NameColumn.bCanSortBy = false ;
			}

			return NewGridColumns;
		}

		public override List<GridColumn> GetDefaultGridColumns( BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns )
		{
			List<GridColumn> NewGridColumns = base.GetDefaultGridColumns( DisplayOptions, AllGridColumns );
			FindAndAddGridColumnByDbColumn( AllGridColumns, NewGridColumns, "ID_Property" );
			FindAndAddGridColumnByDbColumn( AllGridColumns, NewGridColumns, "ClientRate_Property" );
			FindAndAddGridColumnByDbColumn( AllGridColumns, NewGridColumns, "SalaryRate_Property" );
			return NewGridColumns;
		}

		public override string GetDbColumnFromProperty(string sProperty )
		{
			switch( sProperty )
			{
			case "Start_Property":			
				return "BillingRates.StartDate";
			case "End_Property":			
				return "BillingRates.EndDate";
			default:
				return base.GetDbColumnFromProperty( sProperty );
			}
		}
		
		/// <summary>
		/// Each distinct range becomes two columns, named
		/// "DateRange_&lt;start&gt;_&lt;end&gt;_Salary_Property" and "..._Client_Property".
		/// GetDateRangeFromProperty splits these names on '_'.
		/// </summary>
		List<GridColumn> QueryBuildDateRangeColumns()
		{
			List<GridColumn> NewGridColumns = new List<GridColumn>();

			List<DateTime> StartDates;
			List<DateTime> EndDates;
			QueryDistinctDateRanges( out StartDates, out EndDates );

			for( int n = 0 ; n < StartDates.Count ; ++n )
			{
				DateTime StartDate = StartDates[n];
				DateTime EndDate = EndDates[n];

				// This is another safety check for range dates 1/1/1970 - 1/1/1970 which are the global billing rates
				if( StartDate.Year >= 1970 && EndDate.Year >= 1970 )
				{
					string sHeader = StartDate.ToShortDateString() + " - " + EndDate.ToShortDateString() ;
					string sDbColumn = "DateRange_" + StartDate.ToShortDateString() + "_" + EndDate.ToShortDateString() ;

					GridColumn NewGridColumn = new GridColumn(GlobalVars);
					NewGridColumn.sHeader = sHeader + " Salary rate";
					NewGridColumn.sDbColumn = sDbColumn + "_Salary_Property" ;
					NewGridColumn.HAlign = (int)HorizontalAlignment.Center;
					NewGridColumns.Add( NewGridColumn );

					NewGridColumn = new GridColumn(GlobalVars);
					NewGridColumn.sHeader = sHeader + " Client rate";
					NewGridColumn.sDbColumn = sDbColumn + "_Client_Property" ;
					NewGridColumn.HAlign = (int)HorizontalAlignment.Center;
					NewGridColumns.Add( NewGridColumn );
				}
			}
			
			return NewGridColumns ;
		}

		protected bool GetDateRangeFromProperty( string sProperty, out DateTime StartDate, out DateTime EndDate, out string sRateType )
		{
			StartDate = new DateTime();
			EndDate = new DateTime();
			sRateType = "";

			if( String.IsNullOrEmpty( sProperty ) )
				return false;

			// The name splits into five parts: "DateRange", start, end, rate type, "Property".
			// Short date strings must therefore contain no '_'. Any parts after the fifth are
			// ignored.
			string[] Parts = sProperty.Split( '_' );
			if( Parts == null || Parts.Length == 0 )
				return false;
			if( Parts.Length < 5 )
				return false;

			string sWord1 = Parts[0];
			string sTemp1 = Parts[1];
			string sTemp2 = Parts[2];
			sRateType = Parts[3];
			string sWord2 = Parts[4];
			
			if( sWord1 != "DateRange" )
				return false;

			if( sWord2 != "Property" )
				return false;

			StartDate = Globals.StringToDateTime( sTemp1 );
			EndDate = Globals.StringToDateTime( sTemp2 );

			// Dates that fail to parse or fall before 1970 do not name a valid range column.
			if( StartDate.Year < 1970 || EndDate.Year < 1970 )
				return false;

			return true;
		}

		public string GetBillingRateForDateRangeProperty( string sProperty )
		{
			DateTime StartDate;
			DateTime EndDate;
			string sRateType;
			if( !GetDateRangeFromProperty( sProperty, out StartDate, out EndDate, out sRateType ) )
				return "";

			double dClientRate = 0;
			double dSalaryRate = 0;
			bool bRoleRate = false;

			BillingRateSet oBillingRateSet = new BillingRateSet(GlobalVars);
			bool bRetVal = oBillingRateSet.LoadProjectRatesRaw( GetValue("ProjectID"), GetValue("UserID"), GetValue("CategoryID"), StartDate, EndDate, true, out dClientRate, out dSalaryRate, out bRoleRate );
			// The role check comes before the found check, so a role-based record shows ROLERATE
			// instead of an amount.
			if( bRoleRate )
				return ROLERATE;
			if( !bRetVal )
				return "";

			switch( sRateType )
			{
			case "Salary":
				return dSalaryRate.ToString("C");
			case "Client":
				return dClientRate.ToString("C");
			}

			return "";
		}

		public void SetBillingRateForDateRangeProperty( string sProperty, object obj ) 
		{
			string sCurrent = GetBillingRateForDateRangeProperty( sProperty );
			double dOld = Globals.StringToDouble( sCurrent );
			double dNew = Globals.StringToDouble( obj );
			// An unchanged value skips the write and the cost recalculation that Update would
			// start.
			if( dOld == dNew )
				return;

			DateTime StartDate;
			DateTime EndDate;
			string sRateType;
			if( !GetDateRangeFromProperty( sProperty, out StartDate, out EndDate, out sRateType ) )
				return ;
			
			BillingRateSet oBillingRateSet = new BillingRateSet(GlobalVars);
			// SetBillingRateByDateRange queries through this set, so this set's rows are reloaded
			// with the record for the range.
			SetBillingRateByDateRange(  GetValue("ProjectID"), GetValue("UserID"), GetValue("CategoryID"), StartDate, EndDate, sRateType, dNew );
		}

		public string GetClientRateNoDateRangeAsString()
		{
			double dClientRate = 0;
			double dSalaryRate = 0;
			bool bRoleRate = false;

			BillingRateSet oBillingRateSet = new BillingRateSet(GlobalVars);
			bool bRetVal = oBillingRateSet.LoadProjectRatesRaw( GetValue("ProjectID"), GetValue("UserID"), GetValue("CategoryID"), new DateTime(), new DateTime(), true, out dClientRate, out dSalaryRate, out bRoleRate );
			if( bRoleRate )
				return ROLERATE;
			if( !bRetVal )
				return "";

			return dClientRate.ToString("C");
		}
		
		public string GetSalaryRateNoDateRangeAsString()
		{
			double dClientRate = 0;
			double dSalaryRate = 0;
			bool bRoleRate = false;

			BillingRateSet oBillingRateSet = new BillingRateSet(GlobalVars);
			bool bRetVal = oBillingRateSet.LoadProjectRatesRaw( GetValue("ProjectID"), GetValue("UserID"), GetValue("CategoryID"), new DateTime(), new DateTime(), true, out dClientRate, out dSalaryRate, out bRoleRate );
			if( bRoleRate )
				return ROLERATE;
			if( !bRetVal )
				return "";

			return dSalaryRate.ToString("C");
		}
		
		public BillingDateRangesProperty GetDateRangesPropertyValue()
		{
			List<DateRange> DateRanges = new List<DateRange>();

			List<DateTime> StartDates;
			List<DateTime> EndDates;
			BillingRateSet oBillingrateSet = new BillingRateSet(GlobalVars);
			oBillingrateSet.QueryDistinctDateRanges( out StartDates, out EndDates );

			for( int n = 0 ; n < StartDates.Count ; ++n )
			{
				DateTime StartDate = StartDates[n];
				DateTime EndDate = EndDates[n];

				// This is another safety check for range dates 1/1/1970 - 1/1/1970 which are the global billing rates
				if( StartDate.Year >= 1970 && EndDate.Year >= 1970 )
				{
					DateRanges.Add( new DateRange( StartDate, EndDate ) );
				}
			}

			return new BillingDateRangesProperty(DateRanges);
		}

		/// <summary>
		/// The "GUID" column of this table holds the range text, not a record GUID. Each action
		/// string carries the table name, this record's GUID and the range text. The final row is
		/// the "Add new date range" entry, with an empty GUID.
		/// </summary>
		public DataTable BuildDateRangesEditorDataTable()
		{
			string GUID = GetGUID();

			DataTable Table = new DataTable();
			Table.Columns.Add( "GUID" );
			Table.Columns.Add( "Date Range" );
			Table.Columns.Add( "Action" );
			Table.Columns.Add( "Edit" );

			// Fill in date ranges					
       		BillingDateRangesProperty oBillingDateRangesProperty = GetDateRangesPropertyValue();
			if( oBillingDateRangesProperty != null && oBillingDateRangesProperty.DateRanges != null && oBillingDateRangesProperty.DateRanges.Count > 0 )
			{
				for( int n = 0 ; n < oBillingDateRangesProperty.DateRanges.Count ; ++n )
				{
					string sDateRange = oBillingDateRangesProperty.DateRanges[n].ToString() ;
					string sActionDelete = "TAG-FUNCTION:OnDeleteBillingDateRange(\"" + sDbTable + "\", \"" + GUID + "\", \"" + sDateRange + "\")~TAG-IMAGE:" + Images.DELETE ;
					string sActionEdit = "TAG-FUNCTION:OnEditBillingDateRange(\"" + sDbTable + "\", \"" + GUID + "\", \"" + sDateRange + "\")~TAG-IMAGE:" + Images.EDIT ;

					DataRow NewRow = Table.NewRow() ;
					NewRow[ "GUID" ] = sDateRange ;
					NewRow[ "Date Range" ] = sDateRange ;
					NewRow[ "Action" ] = sActionDelete ;
					NewRow[ "Edit" ] = sActionEdit ;
					Table.Rows.Add( NewRow );
				}
			}

			DataRow NewRow2 = Table.NewRow() ;
			NewRow2[ "GUID" ] = "" ;
			NewRow2[ "Date Range" ] = "Add new date range" ;
			NewRow2[ "Action" ] = "TAG-FUNCTION:OnAddBillingDateRange(\"" + sDbTable + "\", \"" + GUID + "\")~TAG-IMAGE:" + Images.ADD ;
			Table.Rows.Add( NewRow2 );

			return Table ;
		}

		public bool DateRangeExists( DateRange FindDateRange )
		{
			BillingDateRangesProperty DateRangesProperty = GetDateRangesPropertyValue();
			if( DateRangesProperty == null || DateRangesProperty.DateRanges == null || DateRangesProperty.DateRanges.Count == 0 )
				return false;

			for( int n = 0 ; n < DateRangesProperty.DateRanges.Count ; ++n )
			{
				if( DateRangesProperty.DateRanges[n].SameDates( FindDateRange.StartDate, FindDateRange.EndDate ) )
					return true;
			}

			return false;
		}
		
		public bool AddNewDateRange( DateRange DateRange, out string sError )
		{
			sError = "";

			// A range counts as existing once any record carries that exact StartDate and EndDate
			// pair.
			if( DateRangeExists( DateRange ) )
			{
				sError = "The date range already exists";
				return false;
			}

			BillingRateSet oSet = new BillingRateSet(GlobalVars);
			oSet.CreateRecord();
			// Dates are stored with the short time, while SetStartDate and SetEndDate store the
			// long time.
			oSet.SetValue( "StartDate", DateRange.StartDate.ToShortDateString() + " " + DateRange.StartDate.ToShortTimeString() );
			oSet.SetValue( "EndDate", DateRange.EndDate.ToShortDateString() + " " + DateRange.EndDate.ToShortTimeString() );
			oSet.Update();

			return true;
		}
		
		public bool DeleteDateRange( DateRange DateRange, out string sError )
		{
			sError = "";

			if( !DateRangeExists( DateRange ) )
			{
				sError = "The date range does not exist";
				return false;
			}

			// 1st query for this date range
			BillingRateSet oSet = new BillingRateSet(GlobalVars);
			// Empty ids with exact dates select every record in this range, whatever its project,
			// user or category.
			oSet.Query( "", "", "", DateRange.StartDate, DateRange.EndDate, true );
			if( oSet.Tables == null || oSet.Tables.Count == 0 )
				return false;

			// Iterate over the rows and get the ids then delete...
			foreach( DataRow row in oSet.Tables[ sDbTable ].Rows )
			{
				string sGUID = row["GUID"].ToString();
				BillingRateSet oChildSet = GetBillingRateSet( sGUID, /*bExistingOnly*/false );
				if( oChildSet != null )
					oChildSet.DeleteRecord();				
			}

			return true;
		}
	
		public bool UpdateDateRange( DateRange DateRangeOld, DateRange DateRangeNew, out string sError )
		{
			sError = "";

			if( !DateRangeExists( DateRangeOld ) )
			{
				sError = "The date range does not exist";
				return false;
			}

			// 1st query for this date range
			BillingRateSet oSet = new BillingRateSet(GlobalVars);
			// Empty ids with exact dates select every record in this range. All of them are moved
			// to the new dates.
			oSet.Query( "", "", "", DateRangeOld.StartDate, DateRangeOld.EndDate, true );
			if( oSet.Tables == null || oSet.Tables.Count == 0 )
				return false;

			// Iterate over the rows and get the ids then update...
			foreach( DataRow row in oSet.Tables[ sDbTable ].Rows )
			{
				string sGUID = row["GUID"].ToString();
				BillingRateSet oChildSet = GetBillingRateSet( sGUID, /*bExistingOnly*/false );
				if( oChildSet != null )
				{
					oChildSet.SetValue( "StartDate", DateRangeNew.StartDate.ToShortDateString() + " " + DateRangeNew.StartDate.ToShortTimeString() );
					oChildSet.SetValue( "EndDate", DateRangeNew.EndDate.ToShortDateString() + " " + DateRangeNew.EndDate.ToShortTimeString() );
					oChildSet.Update();
				}
			}

			return true;
		}

		public override void InsertSummaryRows( RecordsetGridDisplayOptions DisplayOptions )
		{
			// Group records by users, then by projects name
			RebuildRecordHierarchyByUser("UserID");
			SortRecordsUnderUsersByProjectName();
		}

		/// <summary>
		/// Record rows that lie between group rows are sorted by project name, using the current
		/// culture and ignoring case. Group rows keep their positions.
		/// </summary>
		private void SortRecordsUnderUsersByProjectName()
		{
			if ( this.Tables == null || this.Tables.Count == 0 )
				return;

			DataTable oldTable = this.Tables[0];
			if ( !oldTable.Columns.Contains( "ProjectID" ) || !oldTable.Columns.Contains( BaseDataSet.COL_GROUP ) )
				 return;

			// Rows are copied by ItemArray into a cloned table, because a DataRow can belong to
			// only one table.
			DataTable newTable = oldTable.Clone();
			// Cache the project names to avoid repeated database loading
			Dictionary<string, string> cachedProjectNames = new Dictionary<string, string>();

			// On group rows - sort the record rows on the top of them
			List<DataRow> recordBlock = new List<DataRow>();
			Action emptyRecordBlock = () =>
			{
				foreach ( DataRow row in recordBlock.OrderBy( r => GetCachedProjectName( cachedProjectNames, r["ProjectID"].ToString() ), StringComparer.CurrentCultureIgnoreCase ) )
					newTable.Rows.Add( row.ItemArray );
				recordBlock.Clear();
			};

			foreach ( DataRow row in oldTable.Rows )
			{
				if ( !Globals.StringToBool( row[BaseDataSet.COL_GROUP] ) )
					recordBlock.Add( row );
				else
				{
					emptyRecordBlock();
					newTable.Rows.Add( row.ItemArray );
				}
			}
			// This adds the records that follow the last group row.
			emptyRecordBlock();

			this.Tables.Clear();
			this.Tables.Add( newTable );
		}

		/// <summary>
		///  Returns a project name from database. The value is kept in a cache.
		/// </summary>
		private string GetCachedProjectName( Dictionary<string, string> cachedProjectNames, string projectId )
		{
			// Look for the name from the cache
			string cachedName;
			// An empty project id is cached as an empty name without a database lookup.
			if ( cachedProjectNames.TryGetValue( projectId, out cachedName ) )
				return cachedName;

			// Load data from database
			ProjectSet loadedSet = String.IsNullOrEmpty( projectId ) ? null : this.GetProjectSet( projectId, false );
            var projectName = loadedSet == null ? "" : loadedSet.GetValue("Name");

			// Save to cache and return
			cachedProjectNames[projectId] = projectName;
			return projectName;
		}

        /// <summary>
        /// Add miscellaneous grid option attributes
        /// </summary>
		public override DataGridViewAttributes GetDataGridViewAttributes( bool bGroupRecords, bool bTotalsAtTop )
		{
			// By technical limitations, there must a KEY/ID column 
			// in the table but we don't need it displayed on the grid
			DataGridViewAttributes attr = base.GetDataGridViewAttributes( bGroupRecords, bTotalsAtTop );
			attr.HiddenColumns.Add( "UserID" );
			attr.HiddenColumns.Add( "ProjectID" );
			attr.HiddenColumns.Add( "CategoryID" );
			attr.HiddenColumns.Add( "RoleID" );
			return attr;
		}

        /// <summary>
        /// Add extra columns that are needed for ordering data
        /// </summary>
		public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect)
		{
			// The id columns are selected so grouping and sorting can read them.
			// GetDataGridViewAttributes hides them from view.
			sSelect += ",\r\n    BillingRates.UserID" ;
			sSelect += ",\r\n    BillingRates.ProjectID" ;
			sSelect += ",\r\n    BillingRates.CategoryID" ;
			sSelect += ",\r\n    BillingRates.RoleID" ;
		}

        /// <summary>
        /// Show property value in datagridview cell - 
		/// the purpose is to return display value based on internal string value in database
        /// </summary>
        public override object GetPropertyObjectValue( BaseDisplayOptions DisplayOptions, string sDbColumn )
		{
			switch( sDbColumn )
			{
			// The project name is shown with its range only when both dates are after 1970.
			case "ID_Property":			
				return GetProjectDateRangeName();

			case "Project_Property":			
				return new TreeListItem( GetProjectName(), GetValue( "ProjectID" ) ) ;
				
			case "User_Property":			
				return new TreeListItem( GetUserName(), GetValue( "UserID" ) ) ;
				
			case "Category_Property":			
				return new TreeListItem( GetCategoryName(), GetValue( "CategoryID" ) ) ;
				
			case "Role_Property":			
				return new TreeListItem( GetRoleName(), GetValue( "RoleID" ) ) ;
			
			case "ClientRate_Property":			
				return GetClientRateNoDateRangeAsString();
				
			case "SalaryRate_Property":			
				return GetSalaryRateNoDateRangeAsString();

			case "Start_Property":			
				return GetStartDateAsString();
				
			case "End_Property":			
				return GetEndDateAsString();
							
			case "DateRanges_Property":
				return GetDateRangesPropertyValue();

			default:
				// These are the per-range rate columns built by QueryBuildDateRangeColumns.
				if( sDbColumn.StartsWith( "DateRange_" ) )
					return GetBillingRateForDateRangeProperty( sDbColumn );
				return base.GetPropertyObjectValue( DisplayOptions, sDbColumn );
			}
		}

        /// <summary>
        /// Save updated property to database
        /// </summary>
		public override void SetPropertyObjectValue( BaseDisplayOptions DisplayOptions, string sDbColumn, object obj )
		{
			switch( sDbColumn )
			{
			case "Project_Property":			
				SetProjectIdUpdate( obj );
				break ;
				
			case "User_Property":			
				SetUserIdUpdate( obj );
				break ;
				
			case "Category_Property":			
				SetCategoryIdUpdate( obj );
				break ;
				
			case "Role_Property":			
				SetRoleIdUpdate( obj );
				break ;
			
			case "ClientRate_Property":			
				SetClientRateNoDateRange(obj);
				break ;
				
			case "SalaryRate_Property":			
				SetSalaryRateNoDateRange(obj);
				break ;

			// Ranges are changed through the date range editor, not by writing this property.
			case "DateRanges_Property":
				// Don't want to even call base class on this case
				break ;

			case "Start_Property":			
				SetStartDate( obj );
				break ;
				
			case "End_Property":			
				SetEndDate( obj );
				break ;

			default:
				if( sDbColumn.StartsWith( "DateRange_" ) )
				{
					SetBillingRateForDateRangeProperty( sDbColumn, obj );
					break ;
				}
				base.SetPropertyObjectValue( DisplayOptions, sDbColumn, obj );
				break ;
			}
		}

        /// <summary>
        /// Datagrid row displays different cell editors based on the type returned from here
        /// Editing a property inline in datagrid will call SetPropertyObjectValue
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices( string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
		{
			switch( sDbColumn )
			{
			case "Project_Property":
				// The global set is refreshed first. The choices include a none entry but no all
				// entry.
				GlobalVars.GlobalProjectSet = GetGlobalProjectSet( /*bExistingOnly*/true );
				return GlobalVars.GlobalProjectSet.GetPropertyComboBoxListChoices( "", /*bAddAllOption*/false, /*bAddNoneOption*/true );

			case "User_Property":
				GlobalVars.GlobalUserSet = GetGlobalUserSet( /*bExistingOnly*/true );
				return GlobalVars.GlobalUserSet.GetPropertyComboBoxListChoices( "", /*bAddAllOption*/false, /*bAddNoneOption*/true );

			case "Category_Property":
				GlobalVars.GlobalCategorySet = GetGlobalCategorySet( /*bExistingOnly*/true );
				return GlobalVars.GlobalCategorySet.GetPropertyComboBoxListChoices( "", /*bAddAllOption*/false, /*bAddNoneOption*/true );

			case "Role_Property":
				GlobalVars.GlobalRoleSet = GetGlobalRoleSet( /*bExistingOnly*/true );
				return GlobalVars.GlobalRoleSet.GetPropertyComboBoxListChoices( "", /*bAddAllOption*/false, /*bAddNoneOption*/true );
			}

			return base.GetPropertyComboBoxListChoices( sDbColumn, bAddAllOption, bAddNoneOption );
		}

		// Need to categorize the properties... the categorized window is the default... other must remain in categories
		// This will categorize the properties and set the browsable attribute to false on ALL properties in that category hiding the whole row
		// In addition, just because the set is browsable doesn't mean the particular property should be visible... so use browsable
		// on each property
		public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
		{
			// This function will add PropertyDescriptors based on the fields
			// defined in the DataGrid.  For any properties that should
			// appear in the properties window, override and set the
			// bBrowsable property properly.
			List<RecordsetPropertyDescriptor> PropertyDescriptors = base.GetPropertyDescriptors();

			string sUserId = GetValue( "UserId" );
				
			PropertyDescriptors.Add( new RecordsetPropertyDescriptor( this, "Project", "Project_Property", // this, display name, property name
			new Attribute[]		// Child attributes for this property in the properties window
					{						
						new CategorySorterAttribute( "Categorization", 1, (int)RecordsetPropertyDescriptor.CategoryTypeEnum.RELATIONSHIP ),
						new DescriptionAttribute( "Rates for this project" ),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(1),
			}) );

			PropertyDescriptors.Add( new RecordsetPropertyDescriptor( this, "User", "User_Property", // this, display name, property name
				new Attribute[]		// Child attributes for this property in the properties window
					{						
						new CategorySorterAttribute( "Categorization", 1, (int)RecordsetPropertyDescriptor.CategoryTypeEnum.RELATIONSHIP ),
						new DescriptionAttribute( "Rates for this user" ),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(2),
			}) );

			PropertyDescriptors.Add( new RecordsetPropertyDescriptor( this, "Category", "Category_Property", // this, display name, property name
				new Attribute[]		// Child attributes for this property in the properties window
					{						
						new CategorySorterAttribute( "Categorization", 1, (int)RecordsetPropertyDescriptor.CategoryTypeEnum.RELATIONSHIP ),
						new DescriptionAttribute( "Rates for this category" ),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(3),
			}) );

			PropertyDescriptors.Add( new RecordsetPropertyDescriptor( this, "Role", "Role_Property", // this, display name, property name
				new Attribute[]		// Child attributes for this property in the properties window
					{						
						new CategorySorterAttribute( "Categorization", 1, (int)RecordsetPropertyDescriptor.CategoryTypeEnum.RELATIONSHIP ),
						new DescriptionAttribute( "Role assignment" ),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(4),
			}) );

			PropertyDescriptors.Add( new RecordsetPropertyDescriptor( this, "ID", "ID_Property", // this, display name, property name
			new Attribute[]		// Child attributes for this property in the properties window
					{						
						new CategorySorterAttribute( "Categorization", 1, (int)RecordsetPropertyDescriptor.CategoryTypeEnum.RELATIONSHIP ),
						new DescriptionAttribute( "Full ID of this record" ),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(5),
						new ReadOnlyAttribute(true)
			}) );
			

			PropertyDescriptors.Add( new RecordsetPropertyDescriptor( this, "Client rate", "ClientRate_Property", // this, display name, property name
			new Attribute[]		// Child attributes for this property in the properties window
					{						
						new CategorySorterAttribute( "Rates", 2, (int)RecordsetPropertyDescriptor.CategoryTypeEnum.RELATIONSHIP ),
						new DescriptionAttribute( "Bill clients this amount per hour" ),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(1)
			}) );

			PropertyDescriptors.Add( new RecordsetPropertyDescriptor( this, "Salary rate", "SalaryRate_Property", // this, display name, property name
			new Attribute[]		// Child attributes for this property in the properties window
					{						
						new CategorySorterAttribute( "Rates", 2, (int)RecordsetPropertyDescriptor.CategoryTypeEnum.RELATIONSHIP ),
						new DescriptionAttribute( "Pay employee this amount per hour" ),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(2)
			}) );

			PropertyDescriptors.Add( new RecordsetPropertyDescriptor( this, "Start date", "Start_Property", // this, display name, property name
			new Attribute[]		// Child attributes for this property in the properties window
					{						
						new CategorySorterAttribute( "Date Range", 3, (int)RecordsetPropertyDescriptor.CategoryTypeEnum.RELATIONSHIP ),
						new DescriptionAttribute( "Apply this billing rate to a date range" ),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(1),
						new PropertyTypeAttribute( typeof(DateTime) ),
						new ColumnValueTypeAttribute( typeof(DateTime) ),
						new ColumnHorzAlignAttribute( (int)HorizontalAlignment.Center )
			}) );		
				
			PropertyDescriptors.Add( new RecordsetPropertyDescriptor( this, "End date", "End_Property", // this, display name, property name
			new Attribute[]		// Child attributes for this property in the properties window
					{						
						new CategorySorterAttribute( "Date Range", 3, (int)RecordsetPropertyDescriptor.CategoryTypeEnum.RELATIONSHIP ),
						new DescriptionAttribute( "Apply this billing rate to a date range" ),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(2),
						new PropertyTypeAttribute( typeof(DateTime) ),
						new ColumnValueTypeAttribute( typeof(DateTime) ),
						new ColumnHorzAlignAttribute( (int)HorizontalAlignment.Center )
			}) );		

			PropertyDescriptors.Add( new RecordsetPropertyDescriptor( this, "Date ranges", "DateRanges_Property", // this, display name, property name
			new Attribute[]		// Child attributes for this property in the properties window
					{						
						new CategorySorterAttribute( "Date Range", 3, (int)RecordsetPropertyDescriptor.CategoryTypeEnum.RELATIONSHIP ),
						new DescriptionAttribute( "Override rates in special date ranges" ),
						new BrowsableAttribute(true),
						new PropertyOrderAttribute(3)
			}) );

			// The raw id properties are kept out of the property window. Editing goes through the
			// Project, User, Category and Role properties.
			PropertyDescriptors.Add( new RecordsetPropertyDescriptor( this, "ProjectId", "ProjectId", // this, display name, property name
			new Attribute[]		// Child attributes for this property in the properties window
					{						
						new CategorySorterAttribute( "Values", 15, (int)RecordsetPropertyDescriptor.CategoryTypeEnum.VALUES ),
						new DescriptionAttribute( "Project GUID" ),
						new BrowsableAttribute(false),
						new PropertyOrderAttribute(0)
			}) );

			PropertyDescriptors.Add( new RecordsetPropertyDescriptor( this, "UserId", "UserId", // this, display name, property name
			new Attribute[]		// Child attributes for this property in the properties window
					{						
						new CategorySorterAttribute( "Values", 15, (int)RecordsetPropertyDescriptor.CategoryTypeEnum.VALUES ),
						new DescriptionAttribute( "User GUID" ),
						new BrowsableAttribute(false),
						new PropertyOrderAttribute(0)
			}) );

			PropertyDescriptors.Add( new RecordsetPropertyDescriptor( this, "CategoryId", "CategoryId", // this, display name, property name
			new Attribute[]		// Child attributes for this property in the properties window
					{						
						new CategorySorterAttribute( "Values", 15, (int)RecordsetPropertyDescriptor.CategoryTypeEnum.VALUES ),
						new DescriptionAttribute( "Category GUID" ),
						new BrowsableAttribute(false),
						new PropertyOrderAttribute(0)
			}) );

			PropertyDescriptors.Add( new RecordsetPropertyDescriptor( this, "RoleId", "RoleId", // this, display name, property name
			new Attribute[]		// Child attributes for this property in the properties window
					{						
						new CategorySorterAttribute( "Values", 15, (int)RecordsetPropertyDescriptor.CategoryTypeEnum.VALUES ),
						new DescriptionAttribute( "Role GUID" ),
						new BrowsableAttribute(false),
						new PropertyOrderAttribute(0)
			}) );

			return PropertyDescriptors ;
		}
	}
}
