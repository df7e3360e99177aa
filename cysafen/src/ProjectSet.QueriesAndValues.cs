using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Threading;

namespace cysafen
{
	public partial class ProjectSet : BaseDataSet
	{
		public override void InitRowEnd(ref DataRow NewRow)
		{
			// Defaults are set as strings. WinPerc starts at 100 and every other numeric field at
			// 0.
			NewRow["Active"] = "true";
			NewRow["Timesheet"] = "1";
			NewRow["CanLogTime"] = "1";
			NewRow["MileageRate"] = "0";
			NewRow["BillingType"] = "1";
			NewRow["Integrate"] = "0";
			NewRow["DeferUpdate"] = "1";
			NewRow["QuotedDuration"] = "0";
			NewRow["QuotedCost"] = "0";
			NewRow["EstExpenses"] = "0";
			NewRow["Qty"] = "0";
			NewRow["QtyBuilt"] = "0";
			NewRow["BillingRate"] = "0";
			NewRow["SalaryRate"] = "0";
			NewRow["QuotedDuration"] = "0";
			NewRow["TaskPercWarn"] = "0";
			NewRow["TaskPercError"] = "0";
			NewRow["FixedFee"] = "0";
			NewRow["WinPerc"] = "100";
			NewRow["WonStatus"] = "0";
			NewRow["ScopePerc"] = "0";
			NewRow["QualityPerc"] = "0";
			NewRow["Color"] = "0";
			NewRow["LastUpdate"] = DBNull.Value;
			// Date columns start as DBNull. The date getters treat any year before 1970 as no
			// date.
			NewRow["StartDate"] = DBNull.Value;
			NewRow["FinishDate"] = DBNull.Value;
			NewRow["LaunchDate"] = DBNull.Value;
			NewRow["DeliveryDate"] = DBNull.Value;
			NewRow["QuotedDate"] = DBNull.Value;
		}

		public override void Update()
		{
			if ( !bDeleting )
			{
				//for new project, set name to unique value if empty
				string sValue = GetValue("Name");
				if ( string.IsNullOrEmpty(sValue) )
				{
					// A new project saved with an empty name gets a generated one before
					// base.Update, so it is never written with an empty name. The GUID is passed
					// as an input. This step is skipped while deleting.
					sValue = QueryUniqueName(sValue, GetGUID(), sDbTable);
					SetValue("Name", sValue);
				}
			}

			//call base implementation
			base.Update();

			//when billing type or rates change update all timelog and
			//project task costs in new thread to avoid freezes
			if ( HasColumnChanged("BillingType") ||
				 HasColumnChanged("BillingRate") ||
				 HasColumnChanged("SalaryRate") )
			{
				// The recalculation runs on another thread, so Update returns before task and
				// project-task costs reflect the new billing type or rates. Callers must not read
				// those costs right after Update and expect new values.
				UpdateTimelogAndTaskCostValuesInNewThread();
			}
		}

		public void UpdateTimelogAndTaskCostValuesInNewThread()
		{
			// A new Thread is a foreground thread by default, so the process waits for the
			// recalculation to finish before it can exit.
			string sProjectId = GetGUID();
			Thread t1 = new Thread(new ThreadStart(() => RunInThreadUpdateTimelogAndTaskCostValues(sProjectId)));
			t1.Start();
		}

		public void RunInThreadUpdateTimelogAndTaskCostValues()
		{
			RunInThreadUpdateTimelogAndTaskCostValues(GetGUID());
		}

		private void RunInThreadUpdateTimelogAndTaskCostValues(string sProjectId)
		{
			GetGlobalProjectSet(true);
			// The project id is read from this set's current row when the thread is started, not
			// when it runs.
			ArrayList UpdatedTaskIds = new ArrayList();
			ArrayList UpdatedProjectTaskIds = new ArrayList();
			TaskSet pTaskSet = new TaskSet(GlobalVars);
			ProjectTaskSet pProjectTaskSet = new ProjectTaskSet(GlobalVars);
			pTaskSet.UpdateCostValuesForProjects(sProjectId, out UpdatedTaskIds);
			pProjectTaskSet.UpdateCostValuesForProjects(sProjectId, out UpdatedProjectTaskIds);

			//create a list of the timelog ids not updated in the project tasks
			ArrayList NotUpdatedProjectTaskIds = new ArrayList();
			// This keeps the ids updated in Tasks but not in ProjectTasks. For example, task ids
			// {A,B,C} and project-task ids {B} leave {A,C}. IndexOf makes this a linear scan per
			// id.
			foreach ( string sId in UpdatedTaskIds )
			{
				if ( UpdatedProjectTaskIds.IndexOf(sId) < 0 )
					NotUpdatedProjectTaskIds.Add(sId);
			}

			//separately update the project tasks that do not have corresponding timelogs
			ProjectTaskSet pProjectTaskSet2 = new ProjectTaskSet(GlobalVars);
			// This must run after both UpdateCostValuesForProjects calls, because it depends on
			// both id lists.
			pProjectTaskSet2.UpdateCostValuesByIds(NotUpdatedProjectTaskIds);
		}

		//Returns the id of the project that has the input name or code, or ""
		public string QueryByNameOrCode(string sName)
		{
			string sProjectId;
			List<string> AllIds;
			List<string> AllNames;
			sProjectId = QueryByNameOrCode(sName, out AllIds, out AllNames);
			return sProjectId;
		}

		//Get all projects with the input name or code and return their ids and names
		public string QueryByNameOrCode(string sName, out List<string> AllIds, out List<string> AllNames)
		{
			AllIds = new List<string>();
			AllNames = new List<string>();

			if ( string.IsNullOrEmpty(sName) )
				return "";

			// A name made only of whitespace returns "" with both lists empty.
			sName = sName.Trim();
			if ( string.IsNullOrEmpty(sName) )
				return "";

			//build up options for building Where clause
			string sWho = "";
			// LIKE has no wildcards added here, so plain text matches the whole value case-wise,
			// as the database compares. A % or _ typed in the name still acts as a wildcard.
			// Doubling apostrophes keeps the input inside the SQL literal.
			sWho = sWho + "Name LIKE '" + sName.Replace("'", "''") + "'";
			sWho += " OR ";
			sWho = sWho + "ProjectCode LIKE '" + sName.Replace("'", "''") + "'";

			//run the query
			SelectCommand = new OleDbCommand("SELECT * FROM Projects WHERE " + sWho, Connection);
			DataAdapter.SelectCommand = SelectCommand;
			Fill();

			//if no rows, return false
			int nRecords = 0;
			DataTable pDataTable = Tables["Projects"];
			if ( pDataTable != null )
				nRecords = pDataTable.Rows.Count;
			if ( nRecords > 0 )
			{
				// The id and name lists are filled for every match, even when several rows match
				// and the return value is "".
				foreach ( DataRow pRow in pDataTable.Rows )
				{
					AllIds.Add(pRow["GUID"].ToString());
					AllNames.Add(pRow["Name"].ToString());
				}
			}

			//if more than 1 row, return empty so caller won't use any of them
			if ( nRecords == 1 )
				return GetValue("GUID");
			else
				return "";
		}

		//Returns 1 if GUID value found, else 0
		public int QueryById(string sId, bool bActiveOnly)
		{
			ArrayList CheckedEmails = new ArrayList();
			string sWho = "";
			sWho = sWho + "GUID = '" + (sId ?? "").Replace("'", "''") + "'";
			if ( bActiveOnly )
				sWho += " AND Active = 1";
			SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sWho,
				Connection);
			DataAdapter.SelectCommand = SelectCommand;
			Fill();

			//if no rows, return false
			int nRecords = 0;
			DataTable pDataTable = Tables[sDbTable];
			if ( pDataTable == null || pDataTable.Rows == null )
				return 0;

			// GUIDs are expected to be unique, so this is normally 0 or 1. With bActiveOnly, an
			// inactive project counts as 0.
			nRecords = pDataTable.Rows.Count;
			return nRecords;
		}

		//Returns number of projects for client
		public int QueryByClient(string sClientId, bool bActiveOnly)
		{
			ArrayList CheckedEmails = new ArrayList();
			string sWho = "";
			sWho = sWho + "ClientID = '" + (sClientId ?? "").Replace("'", "''") + "'";
			if ( bActiveOnly )
				sWho += " AND Active = 1";
			SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sWho,
				Connection);
			DataAdapter.SelectCommand = SelectCommand;
			Fill();

			//if no rows, return false
			int nRecords = 0;
			DataTable pDataTable = Tables[sDbTable];
			if ( pDataTable == null || pDataTable.Rows == null )
				return 0;

			nRecords = pDataTable.Rows.Count;
			return nRecords;
		}

		//Returns number of projects for client folder
		public int QueryByClientFolder(string sFolder, bool bActiveOnly)
		{
			ArrayList CheckedEmails = new ArrayList();
			string sWho = "";
			// The trailing % makes this a prefix match, so a folder also matches its subfolders by
			// name. An empty folder matches every client whose Folder is not NULL. With the LEFT
			// JOIN, projects without a client have a NULL Clients.Folder and never match.
			sWho = sWho + "Clients.Folder LIKE '" + (sFolder ?? "").Replace("'", "''") + "%'";
			if ( bActiveOnly )
				sWho += " AND Clients.Active = 1 AND Projects.Active = 1";

			List<string> saJoins = new List<string>();
			saJoins.Add("LEFT OUTER JOIN Clients ON (Projects.ClientID = Clients.GUID)");
			string sFrom = BuildFromClause(sDbTable, saJoins);

			SelectCommand = new OleDbCommand("SELECT * " + sFrom + " WHERE " + sWho,
				Connection);
			DataAdapter.SelectCommand = SelectCommand;
			Fill();

			//if no rows, return false
			int nRecords = 0;
			DataTable pDataTable = Tables[sDbTable];
			if ( pDataTable == null || pDataTable.Rows == null )
				return 0;

			nRecords = pDataTable.Rows.Count;
			return nRecords;
		}

		//Returns list of projects associated with portfolio
		public ArrayList QueryByPortfolio(string sPortfolioId, bool bActiveOnly)
		{
			ArrayList sa = new ArrayList();

			string sWho = "";
			// Portfolio ids are stored in the ProjectTypeID column.
			sWho = sWho + "ProjectTypeID = '" + (sPortfolioId ?? "").Replace("'", "''") + "'";
			if ( bActiveOnly )
				sWho += " AND Active = 1";
			SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sWho,
				Connection);
			DataAdapter.SelectCommand = SelectCommand;
			Fill();

			//if no rows, return false
			DataTable pDataTable = Tables[sDbTable];
			if ( pDataTable == null )
				return sa;

			foreach ( DataRow pRow in pDataTable.Rows )
			{
				string s = pRow["GUID"].ToString();
				// Duplicate GUIDs are added only once, so each project appears once in the
				// returned list.
				if ( sa.IndexOf(s) < 0 )
					sa.Add(s);
			}
			return sa;
		}

		//Returns list of projects associated with assembly line
		public ArrayList QueryByAssemblyLine(string sAssemblyLineId, bool bActiveOnly)
		{
			ArrayList sa = new ArrayList();

			string sWho = "";
			// AssemblyLineIDs holds several ids as text, so this is a substring match. Any id
			// whose text contains the input also matches, and an empty input matches every
			// non-NULL value.
			sWho = sWho + "AssemblyLineIDs LIKE '%" + (sAssemblyLineId ?? "").Replace("'", "''") + "%'";
			if ( bActiveOnly )
				sWho += " AND Active = 1";
			SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sWho,
				Connection);
			DataAdapter.SelectCommand = SelectCommand;
			Fill();

			//if no rows, return false
			DataTable pDataTable = Tables[sDbTable];
			if ( pDataTable == null )
				return sa;

			foreach ( DataRow pRow in pDataTable.Rows )
			{
				string s = pRow["GUID"].ToString();
				if ( sa.IndexOf(s) < 0 )
					sa.Add(s);
			}
			return sa;
		}

		/// <summary>
		/// Only shows the projects in which the user is listed as an assigned resource
		/// </summary>
		/// <param name="sUserId"></param>
		public void QueryVisibleToUser(string sUserId)
		{
			int nRecords = 0;
			OrgObjectSet OrgObjectSet = new OrgObjectSet(GlobalVars);
			List<string> NotVisibleIds = OrgObjectSet.QueryProjectsNotVisibleToUser(sUserId);
			string sWho = "";
			// When no ids are hidden, there is no WHERE clause and every project is returned.
			if ( NotVisibleIds != null && NotVisibleIds.Count > 0 )
			{
				string sNotIds = "";
				for ( int i = 0; i < NotVisibleIds.Count; i++ )
				{
					string sNotId = NotVisibleIds[i];
					// Null or empty ids are skipped so no GUID <> '' term is added.
					if ( !string.IsNullOrEmpty(sNotId) )
					{
						if ( !string.IsNullOrEmpty(sNotIds) )
							sNotIds += " AND ";
						// The terms are joined with AND, so a row is excluded if it equals any
						// hidden id.
						sNotIds = sNotIds + "GUID <> '" + sNotId.Replace("'", "''") + "'";
					}
				}
				sWho = "(" + sNotIds + ")";
			}

			if ( !string.IsNullOrEmpty(sWho) )
				sWho = " WHERE " + sWho;

			SelectCommand = new OleDbCommand("SELECT * FROM Projects " + sWho + " ORDER BY Projects.[Name]",
				Connection);
			DataAdapter.SelectCommand = SelectCommand;
			Fill();

			//if no rows, return false
			DataTable pDataTable = Tables["Projects"];
			if ( pDataTable != null )
				nRecords = pDataTable.Rows.Count;
		}

		public bool QueryHasProjectTasks()
		{
			string sId = GetGUID();
			if ( string.IsNullOrEmpty(sId) )
				return false;

			string sSql = "SELECT COUNT(*) AS RETURN_VALUE FROM ProjectTasks WHERE ProjectTasks.ProjectID = '" + sId.Replace("'", "''") + "'";
			ProjectTaskSet pProjectTaskSet = new ProjectTaskSet(GlobalVars);
			long n = Globals.StringToLong( pProjectTaskSet.ExecuteSqlWithResult(sSql) );
			return n > 0;
		}

		public bool QueryAllProjectTasksComplete()
		{
			string sId = GetGUID();
			if ( string.IsNullOrEmpty(sId) )
				return false;

			// A project with no project tasks is reported as not complete.
			if ( !QueryHasProjectTasks() )
				return false;

			string sSql = "SELECT COUNT(*) AS RETURN_VALUE FROM ProjectTasks WHERE ProjectTasks.ProjectID = '" + sId.Replace("'", "''") + "' " +
						  "AND ProjectTasks.Completed = 0";
			ProjectTaskSet pProjectTaskSet = new ProjectTaskSet(GlobalVars);
			long n = Globals.StringToLong( pProjectTaskSet.ExecuteSqlWithResult(sSql) );
			// This counts tasks with Completed = 0, so zero means every task is complete.
			return n == 0;
		}

		public void QueryUserHours(string sProjectId,
								   out List<string> UserIds,
								   out List<double> Hours)
		{
			UserIds = new List<string>();
			Hours = new List<double>();
			// Tasks.Duration is summed in seconds. The cast makes the sum BIGINT, so large totals
			// are not limited to the int range (2,147,483,647 s is about 596,523 h). The Access
			// branch sums without the cast.
			string sHours = "SUM(CAST(Tasks.Duration AS BIGINT))";
			if ( GlobalVars != null && GlobalVars.bMsAccess )
				sHours = "SUM(Tasks.Duration)";

			// Dividing by 3600.0 converts seconds to fractional hours. For example, 7200 + 5400 =
			// 12600 s gives 3.5 h.
			string sSql = "SELECT " + sHours + " / 3600.0 AS Hours,\n" +
						  "                            Tasks.UserID AS UserID\n" +
						  "                        FROM\n" +
						  "                            Tasks\n" +
						  "                        WHERE\n" +
						  "                            Tasks.ProjectID = '" + (sProjectId ?? "").Replace("'", "''") + "'\n" +
						  "                        GROUP BY\n" +
						  "                            Tasks.UserID";
			BaseDataSet pDataSet = new ProjectTaskSet(GlobalVars);
			pDataSet.QuerySql(sSql);
			DataTable pDataTable = pDataSet.Tables[pDataSet.sDbTable];
			if ( pDataTable == null || pDataTable.Rows == null || pDataTable.Rows.Count == 0 )
				return;

			// UserIds and Hours are parallel lists: index i of each belongs to the same user.
			foreach ( DataRow pRow in pDataTable.Rows )
			{
				string sUserId = pRow["UserID"].ToString();
				double dHours = Globals.StringToDouble(pRow["Hours"].ToString());
				UserIds.Add(sUserId);
				Hours.Add(dHours);
			}
		}

		//Returns number of records found
		public int QueryByStartDate(DateTime StartDate,
									DateTime EndDate,
									bool bActiveOnly)
		{
			ArrayList CheckedEmails = new ArrayList();
			string sWho = "";
			// The range is half open: a start equal to EndDate is excluded.
			sWho = sWho + "StartDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true);
			sWho = sWho + " AND ";
			sWho = sWho + "StartDate <  " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true);
			if ( bActiveOnly )
				sWho += " AND Active = 1";
			SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE "
				+ sWho + " ORDER BY Projects.StartDate", Connection);
			DataAdapter.SelectCommand = SelectCommand;
			Fill();

			//if no rows, return false
			int nRecords = 0;
			DataTable pDataTable = Tables[sDbTable];
			if ( pDataTable == null || pDataTable.Rows == null )
				return 0;

			nRecords = pDataTable.Rows.Count;
			return nRecords;
		}

		public int QueryByStartDateList(DateTime StartDate,
										DateTime EndDate,
										string sAssignedUserId,
										bool bActiveOnly,
										out List<ProjectSet> ProjectList)
		{
			ProjectList = new List<ProjectSet>();
			QueryByStartDate(StartDate, EndDate, bActiveOnly);
			DataTable pDataTable = Tables[sDbTable];
			if ( pDataTable == null )
				return 0;

			//get list of projects that match condition
			foreach ( DataRow pRow in pDataTable.Rows )
			{
				string sId = pRow["GUID"].ToString();
				// Each matching project is loaded again through GetProjectSet, and ids it can't
				// load are left out of the list.
				ProjectSet pProjectSet = GetProjectSet(sId, false);
				if ( pProjectSet != null )
				{
					//if not user assigned filtered or user is assigned
					if ( string.IsNullOrEmpty(sAssignedUserId) ||
						 new UserSet(GlobalVars).IsObjectAvailableToUser(pProjectSet.GetGUID(), sAssignedUserId) )
					{
						string sName = pProjectSet.GetName();
						ProjectList.Add(pProjectSet);
					}
				}
			}
			return ProjectList.Count;
		}

		//Returns number of records found
		public int QueryByStartAndFinishDates(DateTime StartDate,
											  DateTime EndDate,
											  bool bActiveOnly)
		{
			ArrayList CheckedEmails = new ArrayList();
			string sWho = "";
			string sWho1 = "";
			string sWho2 = "";
			string sWho3 = "";
			// This matches projects that start inside the window, both ends inclusive.
			sWho1 = sWho1 + "(Projects.StartDate  >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true) + ") AND ";
			sWho1 = sWho1 + "(Projects.StartDate  <= " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true) + ")";
			// This matches projects that finish inside the window.
			sWho2 = sWho2 + "(Projects.FinishDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true) + ") AND ";
			sWho2 = sWho2 + "(Projects.FinishDate <= " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true) + ")";
			// This matches projects that start on or before the window and finish on or after it.
			// Together the three conditions cover every overlap when both dates are set. A project
			// with a NULL FinishDate can match only the first condition.
			sWho3 = sWho3 + "(Projects.StartDate  <= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true) + ") AND ";
			sWho3 = sWho3 + "(Projects.FinishDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true) + ")";

			if ( !string.IsNullOrEmpty(sWho) )
				sWho += " AND ";
			sWho = sWho + "((" + sWho1 + ") OR (" + sWho2 + ") OR (" + sWho3 + "))";

			if ( bActiveOnly )
				sWho += " AND Active = 1";
			SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE "
				+ sWho + " ORDER BY Projects.StartDate", Connection);
			DataAdapter.SelectCommand = SelectCommand;
			Fill();

			//if no rows, return false
			int nRecords = 0;
			DataTable pDataTable = Tables[sDbTable];
			if ( pDataTable == null || pDataTable.Rows == null )
				return 0;

			nRecords = pDataTable.Rows.Count;
			return nRecords;
		}

		public override int QueryActiveAndCanScanBarcode()
		{
			string sWho = "";
			// Using <> 0 counts any nonzero value as true, not just 1.
			sWho = sWho + "Active <> 0 AND CanLogTime <> 0" ;

			string sOrder = "";
			if ( !string.IsNullOrEmpty(sDbOrderBy) )
				sOrder = " ORDER BY " + sDbOrderBy;

			SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sWho + sOrder, Connection);
			DataAdapter.SelectCommand = SelectCommand;
			Fill();
			int nNumRows = 0;
			DataTable pDataTable = Tables[sDbTable];
			if ( pDataTable != null )
				nNumRows = pDataTable.Rows.Count;
			return nNumRows;
		}

		//return true if the filter says ALL, the filtered project is not found
		//or this project is the one chosen in the filter
		public bool IsProjectInFilterChoices(BaseDisplayOptions DisplayOptions)
		{
			if ( DisplayOptions == null )
				return true;

			string sProjectId = DisplayOptions.GetFilterValue("Projects");
			// "All projects" is compared case-insensitively. An empty filter also means all
			// projects.
			if ( string.IsNullOrEmpty(sProjectId) || string.Compare(sProjectId, "All projects", true) == 0 )
				return true;

			//get the project the filter is about
			ProjectSet pProjectSet = GetProjectSet(sProjectId, false);
			// A filter naming a project that can't be loaded does not hide anything.
			if ( pProjectSet == null )
				return true;

			//if this set has the project they have chosen to filter, return true
			if ( string.Compare(GetGUID(), sProjectId, true) == 0 )
				return true;

			//otherwise return false
			return false;
		}

		//when checking qty built, try different ways to get the answer
		//since there too are multiple threads trying to write the result
		public bool CheckUpdateQtyBuiltFromTimelogsWithRetries(string sProjectId,
															   int nRetries)
		{
			int nRetry;
			bool bResult = false;
			// If nRetries is 0 or less, the loop never runs and the method returns false.
			for ( nRetry = 0; nRetry < nRetries; nRetry++ )
			{
				try
				{
					// Sleep(0) gives up the rest of the time slice before each try.
					System.Threading.Thread.Sleep(0);
					bResult = CheckUpdateQtyBuiltFromTimeLogs(sProjectId);
					return bResult;
				}
				catch ( Exception ex )
				{
					string s = ex.Message;
					continue;
				}
			}

			return false;
		}

		//Call when timelogs are added, modified or deleted to update the
		//built quantity.
		public bool CheckUpdateQtyBuiltFromTimeLogs(string sProjectId)
		{
			if ( string.IsNullOrEmpty(sProjectId) )
				return false;

			QueryById(sProjectId);

			double dQtyBuilt = GetValueAsDouble("QtyBuilt");

			TaskSet pTaskSet = new TaskSet(GlobalVars);
			DateTime t = new DateTime();
			double dNew = pTaskSet.QueryTotalByDbColumn("Tasks.Qty",
														t,
														t,
														"",
														sProjectId,
														"",
														"",
														"",
														"",
														"");
			// The stored value is written back, and Update is called, only when the summed
			// quantity differs from it exactly.
			if ( dQtyBuilt != dNew )
			{
				SetValue("QtyBuilt", dNew.ToString());
				Update();
				return true;
			}
			return false;
		}

		public List<string> GetProjectIds(string sNames)
		{
			// This also replaces GlobalVars.GlobalProjectSet as a side effect.
			GlobalVars.GlobalProjectSet = GetGlobalProjectSet(false);
			if ( GlobalVars.GlobalProjectSet == null )
				return new List<string>();

			List<string> ProjectGuidList = new List<string>();
			// Names are split on commas without trimming, so "A, B" looks up " B" with its leading
			// space. sNames must not be null.
			string[] Names = sNames.Split(',');
			foreach ( string sName in Names )
			{
				string sProjectId = GlobalVars.GlobalProjectSet.FindProjectGuidByName(sName, false);
				// Each returned id appears once, including whatever value FindProjectGuidByName
				// returns for a name it does not find.
				if ( ProjectGuidList.IndexOf(sProjectId) < 0 )
					ProjectGuidList.Add(sProjectId);
			}

			return ProjectGuidList;
		}

		public string GetProjectNames(string sIds)
		{
			GlobalVars.GlobalProjectSet = GetGlobalProjectSet(false);
			if ( GlobalVars.GlobalProjectSet == null )
				return "";

			string sNames = "";
			string[] Ids = sIds.Split(',');
			foreach ( string sId in Ids )
			{
				string sName = GetProjectName(sId);
				// Ids with no name are dropped. Names are joined with commas and no spaces.
				if ( !string.IsNullOrEmpty(sName) )
				{
					if ( !string.IsNullOrEmpty(sNames) )
						sNames += ",";
					sNames += sName;
				}
			}
			return sNames;
		}

		//return true if this is the None project
		public bool IsNoneProject()
		{
			// The check is case-insensitive, so "None", "NONE" and "[None]" all match.
			string sName = GetName().ToLower();
			if ( sName == "none" || sName == "[none]" )
				return true;
			return false;
		}

		public void GetBillingRates(string sProjectID,
									ref double dBillingRate,
									ref double dSalaryRate)
		{
			//Get the return object
			string sBillingRate = GetValue(sProjectID, "BillingRate");
			string sSalaryRate = GetValue(sProjectID, "SalaryRate");

			//translate to double values
			dBillingRate = Globals.StringToDouble(sBillingRate);
			dSalaryRate = Globals.StringToDouble(sSalaryRate);
		}

		public double GetClientRate()
		{
			return GetValueAsDouble("BillingRate");
		}

		public double GetSalaryRate()
		{
			return GetValueAsDouble("SalaryRate");
		}

		public void SetClientRateNoUpdate(double dNewRate)
		{
			SetValue("BillingRate", dNewRate.ToString());
		}

		public void SetSalaryRateNoUpdate(double dNewRate)
		{
			SetValue("SalaryRate", dNewRate.ToString());
		}

		//set the billing rate from an object value
		public void SetClientRateUpdate(object obj)
		{
			if ( obj == null )
				return;

			double dOld = GetValueAsDouble("BillingRate");
			double dNew = Globals.StringToDouble(obj);
			// This only changes the row. The cost recalculation happens on a later Update, when
			// BillingRate shows as changed.
			SetClientRateNoUpdate(dNew);
		}

		//set the salary rate from an object value
		public void SetSalaryRateUpdate(object obj)
		{
			if ( obj == null )
				return;

			double dOld = GetValueAsDouble("SalaryRate");
			double dNew = Globals.StringToDouble(obj);
			SetSalaryRateNoUpdate(dNew);
		}

		//set the projectset Description value
		public void SetDescription(object obj)
		{
			//old version
			if ( obj is string )
			{
				SetValue("Description", (string)obj);
				return;
			}

			//new version
			if ( obj is MultilineRecordsetTextProperty )
			{
				SetValue("Description", ((MultilineRecordsetTextProperty)obj).GetValue());
				return;
			}
		}

		//set the projectset StartDate value
		public override void SetStartDateNoUpdate(DateTime Time)
		{
			// Any year before 1970 clears the date. The getters below apply the same rule when
			// reading dates.
			if ( Time.Year < 1970 )
			{
				SetValue("StartDate", (string)null);
				return;
			}
			// The date is stored as text in the current culture's short date and long time
			// formats, so seconds are kept.
			string sTime = Time.ToShortDateString() + " " + Time.ToLongTimeString();
			SetValue("StartDate", sTime);
		}

		//set the projectset FinishDate value, without update
		public void SetFinishDateNoUpdate(DateTime Time)
		{
			if ( Time.Year < 1970 )
			{
				SetValue("FinishDate", (string)null);
				return;
			}
			string sTime = Time.ToShortDateString() + " " + Time.ToLongTimeString();
			SetValue("FinishDate", sTime);
		}

		//set the projectset DeliveryDate value, without update
		public void SetDeliveryDateNoUpdate(DateTime Time)
		{
			if ( Time.Year < 1970 )
			{
				SetValue("DeliveryDate", (string)null);
				return;
			}
			string sTime = Time.ToShortDateString() + " " + Time.ToLongTimeString();
			SetValue("DeliveryDate", sTime);
		}

		//set the projectset LaunchDate value, without update
		public void SetLaunchDateNoUpdate(DateTime Time)
		{
			if ( Time.Year < 1970 )
			{
				SetValue("LaunchDate", (string)null);
				return;
			}
			string sTime = Time.ToShortDateString() + " " + Time.ToLongTimeString();
			SetValue("LaunchDate", sTime);
		}

		public override DateTime GetStartDate()
		{
			return GetValueAsDateTime("StartDate");
		}

		public string GetStartDateAsString(bool bTruncateTimeIfMissing = true)
		{
			DateTime x = GetStartDate();
			if ( x.Year < 1970 )
				return "";
			string sVal = x.ToShortDateString();
			// A time of midnight is dropped from the display unless bTruncateTimeIfMissing is
			// false. Seconds are never shown, but a nonzero second still causes the time to be
			// appended.
			if ( x.Hour != 0 || x.Minute != 0 ||
				 x.Second != 0 || !bTruncateTimeIfMissing )
				sVal += " " + x.ToShortTimeString();
			return sVal;
		}

		public override DateTime GetFinishDate()
		{
			return GetValueAsDateTime("FinishDate");
		}

		public override void GetTooltipText(out string sTitle, out string sText)
		{
			string sName = GetValue("Name");
			string sStart = GetStartDateAsString();
			//don't include time of day for finish date
			DateTime FinishDate = GetFinishDate();
			string sFinish = (FinishDate.Year < 1970) ? "" :
							FinishDate.ToShortDateString();
			string sStatus = GetValue("Status");
			string sDescr = GetValue("Description");
			sTitle = sName;
			// The text starts with a line break before the name.
			sText = "\r\n" + sName;
			sText = sText + "\r\n" + "Start: " + sStart;
			sText = sText + "\r\n" + "Finish: " + sFinish;
			if ( !string.IsNullOrEmpty(sStatus) )
				sText = sText + "\r\n" + "Status: " + sStatus;
			if ( !string.IsNullOrEmpty(sDescr) )
				sText = sText + "\r\n" + sDescr;
		}

		public DateTime GetDeliveryDate()
		{
			return GetValueAsDateTime("DeliveryDate");
		}

		public DateTime GetLaunchDate()
		{
			return GetValueAsDateTime("LaunchDate");
		}

		public object GetStartDateAsObject()
		{
			DateTime Time = GetStartDate();
			if ( Time.Year < 1970 )
				return null;
			else
				return Time;
		}

		public object GetFinishDateAsObject()
		{
			DateTime t = GetFinishDate();
			if ( t.Year < 1970 )
				return null;
			else
				return t;
		}

		public object GetDeliveryDateAsObject()
		{
			DateTime t = GetDeliveryDate();
			if ( t.Year < 1970 )
				return null;
			else
				return t;
		}

		public object GetLaunchDateAsObject()
		{
			DateTime t = GetLaunchDate();
			if ( t.Year < 1970 )
				return null;
			else
				return t;
		}

		//set the projectset StartDate value
		public void SetStartDateUpdate(DateTime Date)
		{
			DateTime OldDate = GetStartDate();
			SetStartDateNoUpdate(Date);
			DateTime NewDate = GetStartDate();
		}

		//set the projectset FinishDate value
		public void SetFinishDate(DateTime Date)
		{
			DateTime OldDate = GetStartDate();
			SetFinishDateNoUpdate(Date);
			DateTime NewDate = GetStartDate();
		}

		//set the projectset DeliveryDate value
		public void SetDeliveryDate(DateTime Date)
		{
			DateTime OldDate = GetStartDate();
			SetDeliveryDateNoUpdate(Date);
			DateTime NewDate = GetStartDate();
		}

		//set the projectset LaunchDate value
		public void SetLaunchDate(DateTime Date)
		{
			DateTime OldDate = GetStartDate();
			SetLaunchDateNoUpdate(Date);
			DateTime NewDate = GetStartDate();
		}

		//set the projectset StartDate value from an object
		public void SetStartDateUpdate(object obj)
		{
			if ( obj is DateTime )
			{
				// Values that are neither DateTime nor string are ignored.
				SetStartDateUpdate((DateTime)obj);
			}
			else if ( obj is string )
			{
				DateTime StartDate = Globals.StringToDateTime((string)obj);
				SetStartDateUpdate(StartDate);
			}
		}

		//set the projectset FinishDate value from an object
		public void SetFinishDateUpdate(object obj)
		{
			if ( obj is DateTime )
			{
				SetFinishDate((DateTime)obj);
			}
			else if ( obj is string )
			{
				DateTime FinishDate = Globals.StringToDateTime((string)obj);
				SetFinishDate(FinishDate);
			}
		}

		//set the projectset DeliveryDate value from an object
		public void SetDeliveryDateUpdate(object obj)
		{
			if ( obj is DateTime )
			{
				SetDeliveryDate((DateTime)obj);
			}
			else if ( obj is string )
			{
				DateTime DeliveryDate = Globals.StringToDateTime((string)obj);
				SetDeliveryDate(DeliveryDate);
			}
		}

		//set the projectset LaunchDate value from an object
		public void SetLaunchDateUpdate(object obj)
		{
			if ( obj is DateTime )
			{
				SetLaunchDate((DateTime)obj);
			}
			else if ( obj is string )
			{
				DateTime LaunchDate = Globals.StringToDateTime((string)obj);
				SetLaunchDate(LaunchDate);
			}
		}

		//set the projectset QuotedCost value
		public void SetQuotedCost(object obj)
		{
			// Only a boxed double or a string is accepted. For example, a boxed int or decimal is
			// ignored.
			if ( obj is double )
			{
				SetQuotedCost((double)obj);
			}
			else if ( obj is string )
			{
				double dCost = Globals.StringToDouble(obj);
				SetQuotedCost(dCost);
			}
		}

		//set the projectset EstExpenses value
		public void SetEstExpenses(object obj)
		{
			if ( obj is double )
			{
				SetEstExpenses((double)obj);
			}
			else if ( obj is string )
			{
				double dExpenses = Globals.StringToDouble(obj);
				SetEstExpenses(dExpenses);
			}
		}

		//set the project QuotedCost value
		public void SetQuotedCost(double dCostClient)
		{
			SetValue("QuotedCost", dCostClient.ToString());
		}

		//set the project External Expenses value
		public void SetEstExpenses(double dEstExpenses)
		{
			SetValue("EstExpenses", dEstExpenses.ToString());
		}

		//set the project QuotedDuration value, does not check if different
		public void SetQuotedDuration(double dHours)
		{
			// Hours are stored as whole seconds. For example, 1.25 h gives 4500, and 0.0001 h
			// gives 0.36 s, which rounds to 0.
			int nSeconds = (int)Math.Round(dHours * 3600.0);
			SetValue("QuotedDuration", nSeconds.ToString());
		}

		//set the projectset Description value
		public override void SetNotes(object obj)
		{
			//old version
			if ( obj is string )
			{
				SetValue("Description", (string)obj);
				return;
			}

			//new version
			if ( obj is MultilineRecordsetTextProperty )
			{
				SetValue("Description", ((MultilineRecordsetTextProperty)obj).GetValue());
				return;
			}
		}

		//Get the projectset Description text value
		public override string GetNotes()
		{
			return GetValue("Description");
		}

		//update the projectset StartDate value
		public override void UIActionMoveToNewStartDate(DateTime NewStart)
		{
			//can't move to nothing
			if ( NewStart.Year < 1970 )
				return;

			//get current gantt start date
			DateTime OldStart = GetGanttComputedStartDate();
			// Without a computed start, today at midnight is the base for the offset.
			if ( OldStart.Year < 1970 )
				OldStart = DateTime.Today;

			//if the new start date is set to midnight, assume they only
			//changed the day, so use the old time of day
			if ( NewStart.TimeOfDay == TimeSpan.Zero )
				NewStart = NewStart.Date + OldStart.TimeOfDay;

			//find the difference and apply that as an offset
			TimeSpan Diff = NewStart - OldStart;
			ProjectTaskSet pProjectTaskSet = new ProjectTaskSet(GlobalVars);
			pProjectTaskSet.QueryByValues("", GetGUID(),
										  "", new DateTime(), new DateTime(),
										  true, false, "", false);
			// The tasks are shifted before the project start is saved. Project start and finish
			// are then recomputed last, so they follow the moved tasks.
			pProjectTaskSet.AddOffsetToAllStartDates(Diff, OldStart);
			SetStartDateUpdate(NewStart);
			Update();

			QueryUpdateProjectStartFinish();
		}

		//update the projectset StartDate value, no other items
		public override void UIActionMoveStartDateOnly(DateTime NewStart)
		{
			// This does not move any project tasks. A year before 1970 clears the date.
			SetStartDateNoUpdate(NewStart);
			Update();
		}

		//update the projectset FinishDate value, no other items
		public override void UIActionMoveEndDateOnly(DateTime NewFinish)
		{
			SetFinishDateNoUpdate(NewFinish);
			Update();
		}

		//update the projectset QuotedDuration value and changes nothing else
		public override void UIActionSetActualWork(double dHours)
		{
			SetQuotedDuration(dHours);
			Update();
		}

		//return the items Active state
		public override bool IsActive()
		{
			//true if doesn't have Active column, which happens for taskset display options
			if ( !HasColumn("Active") )
			{
				//check entry in project set
				ProjectSet pProjectSet = GetProjectSet(GetGUID(), false);
				// Rows without an Active column take the state from the stored project with the
				// same GUID.
				if ( pProjectSet != null )
					return Globals.StringToBool(pProjectSet.GetValue("Active"));
			}

			return Globals.StringToBool(GetValue("Active"));
		}

		//return the assigned image
		public override string GetImageName()
		{
			//return disabled project image if inactive
			//and this is a list of only one item
			if ( !IsActive() && GetNumRecords() == 1 )
				return Images.RECORD_PROJECT_DISABLED;

			//if active, return assigned image name
			return sImageName;
		}

		//return the assigned image or the disabled version, based on active status
		public override string GetImageNameByActiveStatus(bool bActive)
		{
			//if active, return assigned image name
			if ( bActive )
				return sImageName;

			//if inactive return disabled project image
			return Images.RECORD_PROJECT_DISABLED;
		}

		//return the projectset QuotedDuration value
		public double GetQuotedDuration()
		{
			// This converts stored seconds back to hours, so 4500 gives 1.25.
			return GetValueAsDouble("QuotedDuration") / 3600.0;
		}

		public string GetQuotedDurationAsString()
		{
			double dQuotedDuration = GetQuotedDuration();
			// F2 always shows two decimals, using the current culture's separator.
			string sQuotedDuration = dQuotedDuration.ToString("F2");
			return sQuotedDuration;
		}

		//return the projectset billing cost
		public double GetQuotedCost()
		{
			return GetValueAsDouble("QuotedCost");
		}

		public double GetEstExpenses()
		{
			return GetValueAsDouble("EstExpenses");
		}

		//see base class
		public override double GetValue()
		{
			// For a project, the value reported to the base class is the quoted cost.
			return GetQuotedCost();
		}

		//return true if a timer is running for this project
		public bool IsTimerRunning()
		{
			TaskSet pTaskSet = new TaskSet(GlobalVars);
			return pTaskSet.QueryRunningTimersByValues("", GetGUID(), "") > 0 ? true : false;
		}

		//Convert value to bool and stop running timers if not needed
		public void SetTimerRunning(object obj)
		{
			bool bNeedTimer = Globals.StringToBool(obj);
			TaskSet pTaskSet = new TaskSet(GlobalVars);
			bool bTimerRunning = pTaskSet.QueryRunningTimersByValues("", GetGUID(), "") > 0 ? true : false;
			// This can only stop timers. A true value never starts one.
			if ( !bNeedTimer )
			{
				string sTimeLogId = "";
				if ( bTimerRunning )
					pTaskSet.StopAllTimersByValues("", GetGUID(), "", out sTimeLogId);
			}
		}

		//Returns the hours logged on this project per user as a comma separated list
		public string GetActualWorkByUserAsString()
		{
			List<string> UserIds = new List<string>();
			List<double> Hours = new List<double>();
			QueryUserHours(GetGUID(),
						   out UserIds,
						   out Hours);

			// The two lists must stay parallel for the pairing below.
			if ( UserIds.Count != Hours.Count )
				throw new Exception("UserIds.Count does not equal Hours.Count");

			string sUserHours = "";
			for ( int i = 0; i < UserIds.Count; i++ )
			{
				string sUserId = UserIds[i];
				double dHours = Hours[i];
				UserSet pUserSet = GetUserSet(sUserId, false);
				// Users that can't be loaded are left out. The output looks like
				// Name[2.50],Other[1.00].
				if ( pUserSet != null )
				{
					string sUserName = pUserSet.GetName();
					if ( !string.IsNullOrEmpty(sUserHours) )
						sUserHours += ",";
					sUserHours = sUserHours + sUserName + "[" + dHours.ToString("F2") + "]";
				}
			}

			return sUserHours;
		}

		public Dictionary<string, string> GetAllowAiUpdatesDbValueTranslation()
		{
			// The stored AllowAiUpdates values are 0 = ask, 1 = allow and 2 = never. The getters
			// below test these same numbers.
			Dictionary<string, string> ls =
				new Dictionary<string, string>
			{ { "Always ask", "0" },
			  { "Always allow", "1" },
			  { "Never allow", "2" } };
			return ls;
		}

		/// <summary>
		/// Pretty text:database value
		/// </summary>
		public TypeConverter.StandardValuesCollection GetAllowAiUpdatesChoices()
		{
			Dictionary<string, string> ls = GetAllowAiUpdatesDbValueTranslation();
			ArrayList list = new ArrayList();
			foreach ( string key in ls.Keys )
			{
				string val = ls[key];
				list.Add(new TreeListItem(key, val));
			}
			return new TypeConverter.StandardValuesCollection(list);
		}

		public string GetAllowAiUpdatesAsString()
		{
			return GetItemChoiceAsText(GetAllowAiUpdatesChoices(), "AllowAiUpdates", "Always ask");
		}

		public bool GetAlwaysAllowAiUpdates()
		{
			return GetValueAsInt("AllowAiUpdates") == 1;
		}

		public bool GetNeverAllowAiUpdates()
		{
			return GetValueAsInt("AllowAiUpdates") == 2;
		}

		public bool GetAlwaysAskAllowAiUpdates()
		{
			return GetValueAsInt("AllowAiUpdates") == 0;
		}

		public void SetAlwaysAllowAiUpdates()
		{
			SetValue("AllowAiUpdates", "1");
		}
	}
}
