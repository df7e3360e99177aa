/*
 * Turns a user's choices and a tab-indented outline of names into project, client, subproject and
 * task records. CanCreateRecords checks the input fields, then CreateAllRecords resolves or
 * creates the project, attaches a client, builds the outline's subprojects and tasks, and fills
 * the sFinal* fields for display. The outline is parsed once into NestedNameItem entries carrying
 * {key:value} tag data, matched against existing records by CheckObjectStatus, and written in two
 * passes: subprojects first, then tasks. New tasks copied from a same-named template task are
 * recorded in two parallel id lists, which RelinkProjectTasks reads afterwards to copy successor
 * links. DeleteMissingSubprojectsAndTasks uses the same parsing and matching to remove records
 * dropped between two versions of the outline.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing.Design;
using System.Runtime.Remoting.Messaging;

namespace cysafen
{
	/// <summary>
	/// Holds both the input choices and the results of one creation run, so an instance is filled
	/// in, validated with CanCreateRecords and then run with CreateAllRecords.
	/// </summary>
	public class ProjectCreator
	{
		public GlobalVars GlobalVars;
		/// <summary>
		/// Selects which of the sDuplicateFromProjectId, sNewProjectName or sExistingProjectId
		/// inputs CreateProject uses.
		/// </summary>
		public CREATEMETHOD CreateProjectMethod;
		/// <summary>
		/// Decides whether client choices are validated and is written as "1" or "0" into each new
		/// task's Billable value.
		/// </summary>
		public bool bBillable;

		public string sDuplicateFromProjectId = "";
		public string sExistingProjectId = "";
		public string sNewProjectName = "";
		/// <summary>
		/// Tab-indented outline text with one name per line; CreateAllRecords passes it to
		/// CreateSubprojectsAndTasks.
		/// </summary>
		public string sProjectTaskNames = "";
		public string sSubprojectId = "";

		public CREATEMETHOD CreateClientMethod = CREATEMETHOD.USEEXISTING;

		public string sExistingClientId = "";
		public string sNewClientName = "";

		/// <summary>
		/// Output fields: CreateAllRecords and CreateSubprojectsAndTasks fill these after a run for
		/// display; they stay empty until then.
		/// </summary>
		public string sFinalProjectId = "";
		public string sFinalClientId = "";
		public string sFinalProjectName = "";
		public string sFinalClientName = "";
		public string sFinalSubprojectsCreated = "";
		public string sFinalTasksCreated = "";
		public string sFinalSubprojectsNamesCreated = "";
		public string sFinalTasksNamesCreated = "";

		/// <summary>
		/// Parallel to CreatedFromProjectTaskIds: index i holds a new task id and the id of the
		/// template task it was copied from, or "" when no template matched. Task passes reset both
		/// lists and RelinkProjectTasks reads them.
		/// </summary>
		private List<string> CreatedTaskIds = new List<string>();
		private List<string> CreatedFromProjectTaskIds = new List<string>();

		public ProjectCreator(GlobalVars gv)
		{
			GlobalVars = gv;
		}

		/// <summary>
		/// Returns false with a message for the first missing or conflicting choice and true
		/// otherwise. Project ids containing "FOLD:" are rejected because they name folders rather
		/// than projects. Client choices are only checked when bBillable is set, and a client
		/// method other than NEW or USEEXISTING passes unchecked.
		/// </summary>
		public bool CanCreateRecords(out string sError)
		{
			sError = "";

			bool bDuplicateProject = !string.IsNullOrEmpty(sDuplicateFromProjectId);
			bool bExistingProject = !string.IsNullOrEmpty(sExistingProjectId);
			bool bNewProjectName = (sNewProjectName != null) && !string.IsNullOrEmpty(sNewProjectName.Trim());
			bool bDuplicateProjectIsFolder = (sDuplicateFromProjectId != null) && (sDuplicateFromProjectId.IndexOf("FOLD:") >= 0);
			bool bExistingProjectIsFolder = (sExistingProjectId != null) && (sExistingProjectId.IndexOf("FOLD:") >= 0);
			bool bUseExistingClient = !string.IsNullOrEmpty(sExistingClientId);
			bool bNewClientName = (sNewClientName != null) && !string.IsNullOrEmpty(sNewClientName.Trim());
			bool bProjectTaskNames = ((sProjectTaskNames != null) && !string.IsNullOrEmpty(sProjectTaskNames.Trim()));

			switch (CreateProjectMethod)
			{
				case CREATEMETHOD.DUPLICATE:
				{
					if (!bDuplicateProject)
					{
						sError = "You chose to duplicate a project but did not select one";
						return false;
					}
					if (bDuplicateProjectIsFolder)
					{
						sError = "You chose to duplicate a project but selected a folder instead";
						return false;
					}
					break;
				}
				case CREATEMETHOD.NEW:
				{
					if (!bNewProjectName)
					{
						sError = "You chose to create a new project but did not give it a name";
						return false;
					}
					// Only the NEW method checks for a name clash; the duplicate name given to
					// DUPLICATE is made unique later by CreateProject instead.
					var QuerySet = new ProjectSet(GlobalVars);
					var sTestId = QuerySet.QueryByName(sNewProjectName);
					if (!string.IsNullOrEmpty(sTestId))
					{
						sError = "You chose to create a new project but that name already exists:\r\n\r\n" + sNewProjectName;
						return false;
					}
					break;
				}
				case CREATEMETHOD.USEEXISTING:
				{
					if (!bExistingProject)
					{
						sError = "You chose to use an existing project but did not select one";
						return false;
					}
					if (bExistingProjectIsFolder)
					{
						sError = "You chose to use an existing project but selected a folder instead";
						return false;
					}
					break;
				}
			}
			if (bBillable)
			{
				switch (CreateClientMethod)
				{
					case CREATEMETHOD.NEW:
					{
						if (!bNewClientName)
						{
							sError = "You chose to create a new client but did not enter a name";
							return false;
						}
						break;
					}
					case CREATEMETHOD.USEEXISTING:
					{
						if (!bUseExistingClient)
						{
							sError = "You chose to use an existing client but did not select one";
							return false;
						}
						break;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Runs the full creation and returns the project id, or "" when no project could be
		/// resolved, in which case no client, subproject or task is written. The client step runs
		/// whatever bBillable is; when CreateClient returns "" the project's client is left
		/// unchanged and tasks get an empty ClientID.
		/// </summary>
		public string CreateAllRecords()
		{
			var sProjectId = CreateProject();
			if (string.IsNullOrEmpty(sProjectId))
			{
				return "";
			}
			var DataSet = new BaseDataSet(GlobalVars);
			var sClientId = CreateClient();
			if (!string.IsNullOrEmpty(sClientId))
			{
				var ProjectSet = DataSet.GetProjectSet(sProjectId, false);
				if (ProjectSet != null)
				{
					ProjectSet.SetClientIdUpdate(sClientId);
					ProjectSet.Update();
				}
			}
			// Subprojects and tasks need the final project and client ids, so this must follow
			// both CreateProject and CreateClient.
			CreateSubprojectsAndTasks(sProjectTaskNames, sProjectId, sClientId);
			var PTSet = new ProjectTaskSet(GlobalVars);
			// Applied to the whole project after the outline pass, so tasks that already existed
			// also receive the current bBillable setting.
			PTSet.QueryUpdateBillable(sProjectId, bBillable);

			sFinalProjectId = sProjectId;
			sFinalClientId = sClientId;
			sFinalProjectName = DataSet.GetProjectName(sFinalProjectId);
			sFinalClientName = DataSet.GetClientName(sFinalClientId);
			return sProjectId;
		}

		/// <summary>
		/// Returns the id of the duplicated, new or chosen existing project, or "" when no project
		/// record can be loaded for that id. The name is passed through QueryUniqueName first, so a
		/// DUPLICATE copy gets the adjusted name; for USEEXISTING the adjusted name is not used.
		/// </summary>
		private string CreateProject()
		{
			string sProjectId = "";
			var DataSet = new BaseDataSet(GlobalVars);
			var QuerySet = new ProjectSet(GlobalVars);
			sNewProjectName = QuerySet.QueryUniqueName(sNewProjectName);

			switch (CreateProjectMethod)
			{
				case CREATEMETHOD.DUPLICATE:
				{
					var PSet = new ProjectSet(GlobalVars);
					sProjectId = PSet.Duplicate(sDuplicateFromProjectId, sNewProjectName);
					break;
				}
				case CREATEMETHOD.NEW:
				{
					var PSet = new ProjectSet(GlobalVars);
					// An existing project with the adjusted name is reused rather than created a
					// second time; a record is only created when the lookup comes back empty.
					sProjectId = PSet.QueryByName(sNewProjectName);
					if (string.IsNullOrEmpty(sProjectId))
					{
						sProjectId = PSet.CreateRecord();
						PSet.SetValue("Name", sNewProjectName);
						PSet.Update();
					}
					break;
				}
				case CREATEMETHOD.USEEXISTING:
				{
					sProjectId = sExistingProjectId;
					break;
				}
			}
			// Checks that the chosen id loads as a project, which also covers an empty or stale
			// existing id.
			var PSet2 = DataSet.GetProjectSet(sProjectId, false);
			if (PSet2 == null)
			{
				return "";
			}
			// Called with true once a project is known to exist, before the id is returned to
			// CreateAllRecords.
			DataSet.GetGlobalProjectSet(true);
			return sProjectId;
		}

		/// <summary>
		/// Flat variant of task creation: each non-blank line becomes one task at the project
		/// level, numbered from 1 in line order. Lines whose name already exists in the project are
		/// skipped without using an order number. Under DUPLICATE it only clears the id lists and
		/// creates nothing.
		/// </summary>
		private void CreateProjectTasks(string sCrLfProjectTaskNames, string sProjectId, string sClientId,
			string sSubprojectId)
		{
			CreatedTaskIds = new List<string>();
			CreatedFromProjectTaskIds = new List<string>();
			if (CreateProjectMethod == CREATEMETHOD.DUPLICATE)
			{
				return;
			}
			var TaskCatSet = new CategorySet(GlobalVars);
			var sDefaultCategoryId = TaskCatSet.QueryDefaultCategoryId();
			// Both Windows and old Mac line endings are turned into '\n' so a single Split works
			// for all of them.
			sCrLfProjectTaskNames = sCrLfProjectTaskNames.Replace("\r\n", "\n");
			sCrLfProjectTaskNames = sCrLfProjectTaskNames.Replace("\r", "\n");
			string[] sArray = sCrLfProjectTaskNames.Split('\n');
			if (sArray == null || sArray.Length == 0)
			{
				return;
			}

			int nOrder = 1;

			foreach (var s in sArray)
			{
				var sTaskName = s.Trim();
				if (string.IsNullOrEmpty(sTaskName) || (new ProjectTaskSet(GlobalVars)).QueryByName(sTaskName, sProjectId) > 0)
				{
					continue;
				}

				// Check for a matching task elsewhere to use as a template.
				var sCatId = "";
				var sFromProjectTaskId = "";
				var TemplateTaskSet = new ProjectTaskSet(GlobalVars);
				ProjectTaskSet FromTask = null;
				// The empty project id searches for the name across projects; a hit supplies a
				// category and a record to copy.
				if (TemplateTaskSet.QueryByName(sTaskName, "") > 0)
				{
					sCatId = TemplateTaskSet.GetCategoryId();
					sFromProjectTaskId = TemplateTaskSet.GetGUID();
					FromTask = TemplateTaskSet.GetProjectTaskSet(sFromProjectTaskId, true);
				}

				// Priority: template task's category → auto-create from name → default category.
				if (string.IsNullOrEmpty(sCatId))
				{
					sCatId = new CategorySet(GlobalVars).EnsureRecordExistsByNameReturnId(sTaskName);
				}
				if (string.IsNullOrEmpty(sCatId))
				{
					sCatId = sDefaultCategoryId;
				}

				var Task = new ProjectTaskSet(GlobalVars);
				if (FromTask != null)
				{
					// Copying the template keeps its other values; the fields set next overwrite
					// those that must belong to this project.
					Task = (ProjectTaskSet)FromTask.Duplicate();
				}
				else
				{
					Task.CreateRecord();
				}
				Task.SetValue("Name", sTaskName);
				Task.SetValue("ProjectID", sProjectId);
				Task.SetValue("ClientID", sClientId);
				Task.SetValue("SubsystemID", sSubprojectId);
				Task.SetValue("CategoryID", sCatId);
				Task.SetValue("Billable", bBillable ? "1" : "0");
				Task.SetValue("Order", nOrder);
				// Links are cleared here because a copied template still refers to the template
				// project's tasks; RelinkProjectTasks rebuilds them by name afterwards.
				Task.SetValue("Predecessors", "");
				Task.SetValue("Successors", "");
				Task.SetStartDateNoUpdate(new DateTime());
				Task.SetFinishDateNoUpdate(new DateTime());
				Task.UpdateCostValues();
				Task.Update();
				CreatedTaskIds.Add(Task.GetGUID());
				CreatedFromProjectTaskIds.Add(sFromProjectTaskId);
				nOrder += 1;
			}

			// Runs once after the loop so that successor names can resolve to tasks created later
			// in the same list.
			RelinkProjectTasks();
		}

		/// <summary>
		/// Looks the subproject up by name anywhere in the project, not only under
		/// sSubprojectParentId, so an existing one is moved to the new order, level and parent
		/// instead of being duplicated. Both branches reorder the project's subprojects before
		/// setting the parent, and the returned id is the existing or new record's GUID.
		/// </summary>
		public string CreateSubproject(string sSubprojectName, string sProjectId, string sSubprojectParentId, int nOrder, int nLevel)
		{
			var QuerySet = new SubprojectSet(GlobalVars);
			var sSubprojectId = QuerySet.QueryByName(sSubprojectName, sProjectId);
			if (!string.IsNullOrEmpty(sSubprojectId))
			{
				QuerySet.SetValue("Order", nOrder);
				QuerySet.SetValue("Level", nLevel);
				QuerySet.Update();
				QuerySet.ReorderSubprojects(sProjectId);
				QuerySet.SetParentId(sSubprojectParentId);
				return sSubprojectId;
			}
			var SSSet = new SubprojectSet(GlobalVars);
			SSSet.CreateRecord();
			SSSet.SetValue("Name", sSubprojectName);
			SSSet.SetValue("ProjectUID", sProjectId);
			SSSet.SetValue("Order", nOrder);
			SSSet.SetValue("Level", nLevel);
			SSSet.Update();
			SSSet.ReorderSubprojects(sProjectId);
			SSSet.SetParentId(sSubprojectParentId);
			return SSSet.GetGUID();
		}

		// Resolves category (template task → task name → default), creates a project task row and assigns
		// users (from sAssignedIdsOverride when given); does not relink successors.
		internal string CreateProjectTaskRecord(
			NestedNameItem Item,
			string sProjectId,
			string sClientId,
			string sParentSubprojectId,
			string sDefaultCategoryId,
			Dictionary<string, string> GroupSegmentCache,
			string sAssignedIdsOverride)
		{
			string sCatId = "";
			string sFromProjectTaskId = "";
			ProjectTaskSet FromTask = null;
			var TemplateTaskSet = new ProjectTaskSet(GlobalVars);
			if (TemplateTaskSet.QueryByName(Item.Name, "") > 0)
			{
				sCatId = TemplateTaskSet.GetCategoryId();
				sFromProjectTaskId = TemplateTaskSet.GetGUID();
				FromTask = TemplateTaskSet.GetProjectTaskSet(sFromProjectTaskId, true);
			}

			if (string.IsNullOrEmpty(sCatId))
			{
				sCatId = new CategorySet(GlobalVars).EnsureRecordExistsByNameReturnId(Item.Name);
			}
			if (string.IsNullOrEmpty(sCatId))
			{
				sCatId = sDefaultCategoryId;
			}

			var Task = new ProjectTaskSet(GlobalVars);
			if (FromTask != null)
			{
				Task = (ProjectTaskSet)FromTask.Duplicate();
			}
			else
			{
				Task.CreateRecord();
			}
			Task.SetValue("Name", Item.Name);
			Task.SetValue("ProjectID", sProjectId);
			Task.SetValue("ClientID", sClientId);
			Task.SetValue("SubsystemID", sParentSubprojectId);
			Task.SetValue("CategoryID", sCatId);
			Task.SetValue("Billable", bBillable ? "1" : "0");
			Task.SetValue("Order", Item.Order);
			Task.SetValue("Predecessors", "");
			Task.SetValue("Successors", "");
			if (Item.DurationHours.HasValue)
			{
				Task.SetDurationNoUpdate(Item.DurationHours.Value);
			}
			// Without a {start:} tag the start is a default DateTime, as is the finish in every
			// case; a duration is only set when a {duration:} tag was parsed.
			Task.SetStartDateNoUpdate(Item.StartDate.HasValue ? Item.StartDate.Value : new DateTime());
			Task.SetFinishDateNoUpdate(new DateTime());
			Task.UpdateCostValues();

			string sAssignedIds = sAssignedIdsOverride != null ? sAssignedIdsOverride : ResolveOrCreateAssignedUserIds(Item, GroupSegmentCache);
			if (!string.IsNullOrEmpty(sAssignedIds))
			{
				// GetGlobalUserSet(true) is only called when tag resolution may have created users
				// or groups, before the ids are assigned.
				if (sAssignedIdsOverride == null && (Item.ForceCreateUser || Item.ForceCreateGroup))
				{
					new UserSet(GlobalVars).GetGlobalUserSet(true);
				}
				Task.SetAssignmentByIds(sAssignedIds);
			}

			Task.Update();
			var sNewTaskId = Task.GetGUID();
			CreatedTaskIds.Add(sNewTaskId);
			CreatedFromProjectTaskIds.Add(sFromProjectTaskId);
			return sNewTaskId;
		}

		// Second pass of the task creation. For each created task that came from a template task, the
		// template's successor names are looked up in the new task's project and linked as successors.
		// When ExcludeSuccessorIds is given, the first matching task whose id is not in that set is used.
		internal void RelinkProjectTasks(ICollection<string> ExcludeSuccessorIds = null)
		{
			for (int i = 0; i < CreatedTaskIds.Count; i++)
			{
				var sNewTaskId = CreatedTaskIds[i];
				var sFromProjectTaskId = CreatedFromProjectTaskIds[i];
				if (string.IsNullOrEmpty(sFromProjectTaskId))
				{
					continue;
				}

				var NewTaskSet = new BaseDataSet(GlobalVars).GetProjectTaskSet(sNewTaskId, false);
				if (NewTaskSet == null)
				{
					continue;
				}
				var FromTaskSet = new BaseDataSet(GlobalVars).GetProjectTaskSet(sFromProjectTaskId, true);
				if (FromTaskSet == null)
				{
					continue;
				}

				var sSuccessorNames = FromTaskSet.GetSuccessorNames();
				if (string.IsNullOrEmpty(sSuccessorNames))
				{
					continue;
				}
				var sArray = sSuccessorNames.Split(',');
				if (sArray == null || sArray.Length == 0)
				{
					continue;
				}

				foreach (var sSucc in sArray)
				{
					var QS = new ProjectTaskSet(GlobalVars);
					QS.QueryByName(sSucc.Trim(), NewTaskSet.GetProjectId());
					if (ExcludeSuccessorIds != null)
					{
						var sFiltered = "";
						var Table = QS.Tables["ProjectTasks"];
						if (Table != null)
						{
							foreach (DataRow r in Table.Rows)
							{
								var sCandidateId = r["GUID"].ToString();
								// The exclusion check ignores case, so differently cased forms of
								// the same GUID still match.
								if (ExcludeSuccessorIds.Any(x => string.Compare(x, sCandidateId, true) == 0))
								{
									continue;
								}
								sFiltered = sCandidateId;
								break;
							}
						}
						if (string.IsNullOrEmpty(sFiltered))
						{
							continue;
						}
						QS = new ProjectTaskSet(GlobalVars);
						QS.QueryById(sFiltered);
						if (!QS.HasRecord())
						{
							continue;
						}
					}
					// A name that matched nothing leaves an empty GUID, so no link is made for it.
					if (!string.IsNullOrEmpty(QS.GetGUID()))
					{
						NewTaskSet.LinkToSuccessor(QS);
					}
				}
			}
		}

		/// <summary>
		/// NEW creates a client whose "Company name" is the trimmed input; USEEXISTING takes the
		/// chosen id. The result is "" whenever no client record loads for the id, including when
		/// no client was chosen.
		/// </summary>
		private string CreateClient()
		{
			var sClientId = "";
			var DataSet = new BaseDataSet(GlobalVars);
			switch (CreateClientMethod)
			{
				case CREATEMETHOD.NEW:
				{
					var ClientSet = new ClientSet(GlobalVars);
					sClientId = ClientSet.CreateRecord();
					ClientSet.SetValue("Company name", sNewClientName.Trim());
					ClientSet.Update();
					break;
				}
				case CREATEMETHOD.USEEXISTING:
				{
					sClientId = sExistingClientId;
					break;
				}
			}
			var ClientSet2 = DataSet.GetClientSet(sClientId, false);
			if (ClientSet2 == null)
			{
				return "";
			}
			return sClientId;
		}

		/// <summary>
		/// Falls back to an empty collection when the global project set is unavailable, so the
		/// HTML helpers below never receive a null from here.
		/// </summary>
		public TypeConverter.StandardValuesCollection GetProjectChoices()
		{
			var PSet = new BaseDataSet(GlobalVars).GetGlobalProjectSet(false);
			if (PSet == null)
			{
				return new TypeConverter.StandardValuesCollection(new List<TreeListItem>()); 
			}
			return PSet.GetPropertyComboBoxListChoices("", false, false);
		}

		public TypeConverter.StandardValuesCollection GetClientChoices()
		{
			var CSet = new BaseDataSet(GlobalVars).GetGlobalClientSet(false);
			if (CSet == null)
			{
				return new TypeConverter.StandardValuesCollection(new List<TreeListItem>()); 
			}
			return CSet.GetPropertyComboBoxListChoices("", false, false);
		}

		/// <summary>
		/// Builds option markup from the same choices as GetProjectChoices; "" is returned only if
		/// those choices come back null.
		/// </summary>
		public string GetProjectChoicesHtmlSelectOptions()
		{
			var Choices = GetProjectChoices();
			if (Choices == null)
			{
				return "";
			}
			return BaseDataSet.GetHtmlSelectOptionsByParent(Choices);
		}

		public string GetClientChoicesHtmlSelectOptions()
		{
			var Choices = GetClientChoices();
			if (Choices == null)
			{
				return "";
			}
			return BaseDataSet.GetHtmlSelectOptionsByParent(Choices);
		}

		// Permissive tag parser. Tags appear in {key:value} form anywhere on the line and are stripped from
		// the returned name. Malformed tags are dropped; no tag value ever causes an item to be skipped.
		private static Dictionary<string, string> ParseTagsFromLine(string sLine, out string sStrippedLine)
		{
			var Tags = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			sStrippedLine = System.Text.RegularExpressions.Regex.Replace(sLine, @"\{[^}]*\}", "").Trim();
			var matches = System.Text.RegularExpressions.Regex.Matches(sLine, @"\{([a-zA-Z]+):([^}]*)\}");
			foreach (System.Text.RegularExpressions.Match m in matches)
			{
				Tags[m.Groups[1].Value.Trim()] = m.Groups[2].Value.Trim();
			}
			return Tags;
		}

		// Accepted formats: {start: 5}, {s: 5}, {start: +5}, {start: 5d}, {start: 2w}, {start: 1m}
		// Relative to today. Returns null if the tag is missing or cannot be parsed.
		private static DateTime? ParseStartDate(Dictionary<string, string> Tags)
		{
			if (!Tags.TryGetValue("start", out var sVal) && !Tags.TryGetValue("s", out sVal))
			{
				return null;
			}
			if (string.IsNullOrEmpty(sVal))
			{
				return null;
			}
			var sTrim = sVal.Trim().ToLowerInvariant();
			if (sTrim.StartsWith("+"))
			{
				sTrim = sTrim.Substring(1);
			}
			if (sTrim.EndsWith("d"))
			{
				sTrim = sTrim.Substring(0, sTrim.Length - 1);
			}
			if (double.TryParse(sTrim, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var dDays))
			{
				return DateTime.Today.AddDays(dDays);
			}
			// Reached only when the plain number parse failed, so a week or month suffix is still
			// present here.
			if (sTrim.EndsWith("w") && double.TryParse(sTrim.Substring(0, sTrim.Length - 1), System.Globalization.NumberStyles.Any,
				System.Globalization.CultureInfo.InvariantCulture, out dDays))
			{
				return DateTime.Today.AddDays(dDays * 7.0);
			}
			if (sTrim.EndsWith("m") && double.TryParse(sTrim.Substring(0, sTrim.Length - 1), System.Globalization.NumberStyles.Any,
				System.Globalization.CultureInfo.InvariantCulture, out dDays))
			{
				return DateTime.Today.AddMonths((int)dDays);
			}
			return null;
		}

		// Accepted formats: {duration: 8}, {d: 8}, {duration: 8h}, {duration: 1d}
		// Bare numbers and an explicit "h" suffix are hours; "d" is treated as an 8-hour workday.
		private static double? ParseDurationHours(Dictionary<string, string> Tags)
		{
			if (!Tags.TryGetValue("duration", out var sVal) && !Tags.TryGetValue("d", out sVal))
			{
				return null;
			}
			if (string.IsNullOrEmpty(sVal))
			{
				return null;
			}
			var sTrim = sVal.ToLowerInvariant();
			if (sTrim.EndsWith("h") && double.TryParse(sTrim.Substring(0, sTrim.Length - 1), System.Globalization.NumberStyles.Any,
				System.Globalization.CultureInfo.InvariantCulture, out var dHours))
			{
				return dHours;
			}
			if (sTrim.EndsWith("d") && double.TryParse(sTrim.Substring(0, sTrim.Length - 1), System.Globalization.NumberStyles.Any,
				System.Globalization.CultureInfo.InvariantCulture, out var dDays))
			{
				return dDays * 8.0;
			}
			if (double.TryParse(sTrim, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out dHours))
			{
				return dHours;
			}
			return null;
		}

		// Accepted formats: {user: name}, {u: name}, {user: name1,name2}. Comma-separated names. An entry may be
		// a simple username or a group path "Group:Subgroup:...:Username". Returns null when no name is given.
		private static List<string> ParseAssignedUsernames(Dictionary<string, string> Tags)
		{
			if (!Tags.TryGetValue("user", out var sVal) && !Tags.TryGetValue("u", out sVal))
			{
				return null;
			}
			var List = new List<string>();
			foreach (var s in sVal.Split(','))
			{
				var sTrim = s.Trim();
				if (!string.IsNullOrEmpty(sTrim))
				{
					List.Add(sTrim);
				}
			}
			return List.Count > 0 ? List : null;
		}

		// Accepted formats: {forceuser: true}, {forceuser: 1}, {fu: true}, {fu: yes}
		// When true, a username that does not exist is created as a new user. Defaults to false.
		private static bool ParseForceCreateUser(Dictionary<string, string> Tags)
		{
			if (!Tags.TryGetValue("forceuser", out var sVal) && !Tags.TryGetValue("fu", out sVal))
			{
				return false;
			}
			sVal = sVal.Trim().ToLowerInvariant();
			return sVal == "1" || sVal == "true" || sVal == "yes";
		}

		// Accepted formats: {usertype: human}, {usertype: 0}, {ut: machine}
		// Selects the ResourceType used by {forceuser:true}: human = 0, material = 1, machine = 2.
		// Returns null when omitted or unknown.
		private static int? ParseUserResourceType(Dictionary<string, string> Tags)
		{
			if (!Tags.TryGetValue("usertype", out var sVal) && !Tags.TryGetValue("ut", out sVal))
			{
				return null;
			}
			switch (sVal.Trim().ToLowerInvariant())
			{
				case "human":
				case "0":
					return 0;
				case "material":
				case "1":
					return 1;
				case "machine":
				case "2":
					return 2;
				default:
					return null;
			}
		}

		// Accepted formats: {parent: Group:Subgroup}, {p: Group:Subgroup}
		// Sets the parent group path for users created from a single-segment {user:...} name. Returns null
		// when empty.
		private static string ParseParentGroupName(Dictionary<string, string> Tags)
		{
			if (!Tags.TryGetValue("parent", out var sVal) && !Tags.TryGetValue("p", out sVal))
			{
				return null;
			}
			sVal = sVal.Trim();
			return string.IsNullOrEmpty(sVal) ? null : sVal;
		}

		// Accepted formats: {forcegroup: true}, {forcegroup: 1}, {fg: true}, {fg: yes}
		// When true, missing group path segments may be created. Defaults to false.
		private static bool ParseForceCreateGroup(Dictionary<string, string> Tags)
		{
			if (!Tags.TryGetValue("forcegroup", out var sVal) && !Tags.TryGetValue("fg", out sVal))
			{
				return false;
			}
			sVal = sVal.Trim().ToLowerInvariant();
			return sVal == "1" || sVal == "true" || sVal == "yes";
		}

		// Converts the tab-indented project/subproject/task text into a flat NestedNameItem list. The Level is
		// the number of leading tabs; the Order counts the siblings at the same level under the same parent,
		// starting at 0. An item followed by a deeper line is a subproject.
		public List<NestedNameItem> BuildNestedLevelNameList(string sCrLfName)
		{
			var List = new List<NestedNameItem>();
			if (string.IsNullOrEmpty(sCrLfName))
			{
				return List;
			}
			sCrLfName = sCrLfName.Replace("\r\n", "\n").Replace("\r", "\n");
			var sArray = sCrLfName.Split('\n');
			var HighestOrderByLevel = new Dictionary<int, int>();
			for (int i = 0; i < sArray.Length; i++)
			{
				int nLevel = 0;
				var sLineRaw = sArray[i];
				// Only leading tab characters count as indentation; leading spaces become part of
				// the line and are trimmed away from the name.
				foreach (var ch in sLineRaw)
				{
					if (ch != '\t')
					{
						break;
					}
					nLevel += 1;
				}
				string sName;
				var Tags = ParseTagsFromLine(sLineRaw.TrimStart('\t'), out sName);
				if (string.IsNullOrEmpty(sName))
				{
					continue;
				}
				// Dropping deeper counters makes numbering restart at 0 under each new parent.
				foreach (var k in HighestOrderByLevel.Keys.Where(k => k > nLevel).ToList())
				{
					HighestOrderByLevel.Remove(k);
				}
				if (!HighestOrderByLevel.ContainsKey(nLevel))
				{
					HighestOrderByLevel[nLevel] = 0;
				}
				else
				{
					HighestOrderByLevel[nLevel] += 1;
				}
				var Item = new NestedNameItem
				{
					Name = sName,
					Level = nLevel,
					Order = HighestOrderByLevel[nLevel],
				};
				Item.DurationHours = ParseDurationHours(Tags);
				Item.StartDate = ParseStartDate(Tags);
				Item.AssignedUsernames = ParseAssignedUsernames(Tags);
				Item.ForceCreateUser = ParseForceCreateUser(Tags);
				Item.UserResourceType = ParseUserResourceType(Tags);
				Item.ParentGroupName = ParseParentGroupName(Tags);
				Item.ForceCreateGroup = ParseForceCreateGroup(Tags);
				List.Add(Item);
			}
			for (int i = 0; i < List.Count - 1; i++)
			{
				if (List[i + 1].Level > List[i].Level)
				{
					List[i].IsSubproject = true;
				}
			}
			return List;
		}

		// Checks the nested subproject/task names to see if they already exist, and lists the current status.
		public void CheckObjectStatus(List<NestedNameItem> Items, string sProjectId)
		{
			for (int i = 0; i < Items.Count; i++)
			{
				var Item = Items[i];
				var sParentGuid = "";
				for (int j = i - 1; j >= 0; j--)
				{
					if (Items[j].Level == Item.Level - 1)
					{
						sParentGuid = Items[j].sCurrentRecordId;
						break;
					}
				}
				if (Item.IsSubproject)
				{
					var QuerySet = new SubprojectSet(GlobalVars);
					var sRecordId = "";
					if (!string.IsNullOrEmpty(sParentGuid))
					{
						sRecordId = QuerySet.QueryByName(Item.Name, sProjectId, sParentGuid);
					}
					if (string.IsNullOrEmpty(sRecordId))
					{
						sRecordId = QuerySet.QueryByName(Item.Name, sProjectId);
					}
					if (string.IsNullOrEmpty(sRecordId))
					{
						Item.sChanges = "Create";
						continue;
					}
					Item.bExists = true;
					Item.sCurrentRecordId = sRecordId;
					Item.CurrentLevel = QuerySet.GetLevel();
					Item.CurrentOrder = QuerySet.GetOrder();
					Item.sChanges = BuildObjectChangesString(Item.CurrentLevel, Item.Level, Item.CurrentOrder, Item.Order);
				}
				else
				{
					var TaskSet = new ProjectTaskSet(GlobalVars);
					// The parent is searched first, then the whole project, so a task that has
					// moved is still found.
					if (TaskSet.QueryByName(Item.Name, sProjectId, sParentGuid) == 0
						&& TaskSet.QueryByName(Item.Name, sProjectId) == 0)
					{
						Item.sChanges = "Create";
						continue;
					}
					Item.bExists = true;
					Item.sCurrentRecordId = TaskSet.GetGUID();
					Item.CurrentLevel = 0;
					Item.CurrentOrder = Globals.StringToLong(TaskSet.GetValue("Order"));
					Item.sChanges = BuildObjectChangesString(Item.CurrentLevel, Item.Level, Item.CurrentOrder, Item.Order);
				}
			}
		}

		// Resolves {user:}/{u:} tags to a comma-separated id list for SetAssignmentByIds.
		// Names containing ':' are walked as Group:Sub:...:User paths. Other names are matched against the
		// existing users; when none match and Item.ForceCreateUser is set, a user is created under the parent
		// group given by Item.ParentGroupName, with Item.UserResourceType (default 2) as its ResourceType.
		internal string ResolveOrCreateAssignedUserIds(NestedNameItem Item, Dictionary<string, string> GroupSegmentCache)
		{
			if (Item.AssignedUsernames == null || Item.AssignedUsernames.Count == 0)
			{
				return "";
			}
			var sParentGroupId = "";
			var bGroupIdResolved = false;
			var List = new List<string>();
			foreach (var sName in Item.AssignedUsernames)
			{
				if (sName.Contains(":"))
				{
					bool bResolved;
					var sResolvedId = new UserSet(GlobalVars).WalkGroupPath(sName,
						Item.ForceCreateGroup, GroupSegmentCache, out bResolved);
					if (bResolved)
					{
						List.Add(sResolvedId);
					}
					continue;
				}
				var sUserGuid = new UserSet(GlobalVars).GetGlobalUserSet(false).FindUserGuidByName(sName, false);
				if (!string.IsNullOrEmpty(sUserGuid))
				{
					List.Add(sUserGuid);
				}
				else if (Item.ForceCreateUser)
				{
					if (!bGroupIdResolved)
					{
						sParentGroupId = new UserSet(GlobalVars).ResolveOrCreateParentGroupId(Item.ParentGroupName,
							Item.ForceCreateGroup, GroupSegmentCache);
						bGroupIdResolved = true;
					}
					if (!string.IsNullOrEmpty(sParentGroupId))
					{
						var NewUserSet = new UserSet(GlobalVars);
						var UserSet2 = NewUserSet.CreateNewUser(sName, sParentGroupId, false);
						if (UserSet2 != null)
						{
							var nType = Item.UserResourceType.HasValue ? Item.UserResourceType.Value : 2;
							UserSet2.SetValue("ResourceType", nType.ToString());
							UserSet2.Update();
							List.Add(UserSet2.GetGUID());
						}
					}
				}
			}
			return string.Join(",", List);
		}

		// Creates the subprojects first, then the project tasks, each nested under the record of the line one
		// level above it. Existing subprojects get their order and level updated; existing tasks are moved to
		// their new parent subproject. Users are assigned via {user:}/{u:} tags (see
		// ResolveOrCreateAssignedUserIds). Finally successor links are copied from the template tasks.
		public void CreateSubprojectsAndTasks(string sCrLfProjectTaskNames, string sProjectId, string sClientId)
		{
			if (string.IsNullOrEmpty(sProjectId))
			{
				return;
			}
			var List = BuildNestedLevelNameList(sCrLfProjectTaskNames);
			if (List == null || List.Count == 0)
			{
				return;
			}

			CheckObjectStatus(List, sProjectId);

			var SubprojectNames = new List<string>();
			for (int i = 0; i < List.Count; i++)
			{
				var Item = List[i];
				if (!Item.IsSubproject)
				{
					continue;
				}
				var sParentGuid = "";
				for (int j = i - 1; j >= 0; j--)
				{
					if (List[j].Level == Item.Level - 1)
					{
						sParentGuid = List[j].sCurrentRecordId;
						break;
					}
				}
				// Read before CreateSubproject overwrites sCurrentRecordId, so only subprojects
				// that did not exist before are counted as created.
				var bPreExisting = Item.bExists;
				Item.sCurrentRecordId = CreateSubproject(Item.Name, sProjectId, sParentGuid, Item.Order, Item.Level);
				if (!bPreExisting && !string.IsNullOrEmpty(Item.sCurrentRecordId))
				{
					SubprojectNames.Add(Item.Name);
				}
			}
			sFinalSubprojectsCreated = SubprojectNames.Count.ToString() + " subprojects created";
			sFinalSubprojectsNamesCreated = string.Join(", ", SubprojectNames);
			if (SubprojectNames.Count > 0)
			{
				// Called only when at least one new subproject was recorded by name.
				new BaseDataSet(GlobalVars).GetGlobalSubprojectSet(true);
			}

			// One task pass owns the template lists and the group cache, so repeated path segments
			// are shared by every task in this outline.
			CreatedTaskIds = new List<string>();
			CreatedFromProjectTaskIds = new List<string>();
			var TaskNames = new List<string>();
			var GroupSegmentCache = new Dictionary<string, string>();
			{
			var TaskCatSet = new CategorySet(GlobalVars);
			var sDefaultCategoryId = TaskCatSet.QueryDefaultCategoryId();

			for (int i = 0; i < List.Count; i++)
			{
				var Item = List[i];
				if (Item.IsSubproject)
				{
					continue;
				}
				var sParentGuid = "";
				for (int j = i - 1; j >= 0; j--)
				{
					if (List[j].Level == Item.Level - 1)
					{
						sParentGuid = List[j].sCurrentRecordId;
						break;
					}
				}
				if (Item.bExists)
				{
					var ExistingSet = new ProjectTaskSet(GlobalVars);
					ExistingSet.QueryById(Item.sCurrentRecordId);
					if (ExistingSet.HasRecord())
					{
						// Move the existing task under its new parent subproject.
						var sCurParent = ExistingSet.GetSubprojectId();
						// The comparison ignores case, so a GUID differing only in case does not
						// cause a move.
						if (string.Compare(sParentGuid, sCurParent, true) != 0)
						{
							ExistingSet.GetName();
							ExistingSet.SetSubprojectIdUpdate(sParentGuid);
							ExistingSet.Update();
						}
					}
					continue;
				}
				Item.sCurrentRecordId = CreateProjectTaskRecord(Item, sProjectId, sClientId, sParentGuid, sDefaultCategoryId, GroupSegmentCache, null);
				TaskNames.Add(Item.Name);
			}
			}
			sFinalTasksCreated = TaskNames.Count.ToString() + " tasks created";
			sFinalTasksNamesCreated = string.Join(", ", TaskNames);

			// After all new tasks exist, copy the successor links from their template tasks.
			RelinkProjectTasks();
		}

		// Compares the old and new name lists; deletes any existing subproject/task of the old list whose
		// record no longer appears in the new list.
		public void DeleteMissingSubprojectsAndTasks(string sCrLfProjectTaskNamesOld,
			string sCrLfProjectTaskNamesNew, string sProjectId, string sClientId)
		{
			if (string.IsNullOrEmpty(sProjectId))
			{
				return;
			}
			if (string.IsNullOrEmpty(sCrLfProjectTaskNamesOld))
			{
				return;
			}
			var OldList = BuildNestedLevelNameList(sCrLfProjectTaskNamesOld);
			var NewList = BuildNestedLevelNameList(sCrLfProjectTaskNamesNew);

			CheckObjectStatus(OldList, sProjectId);
			CheckObjectStatus(NewList, sProjectId);

			// Only items that resolved to a record contribute ids, and the set ignores case as the
			// other GUID comparisons here do.
			var sNewRecordIds = new HashSet<string>(NewList.Where(i => !string.IsNullOrEmpty(i.sCurrentRecordId)).Select(i => i.sCurrentRecordId), StringComparer.OrdinalIgnoreCase);

			foreach (var Item in OldList)
			{
				if (!Item.bExists || string.IsNullOrEmpty(Item.sCurrentRecordId) || sNewRecordIds.Contains(Item.sCurrentRecordId))
				{
					continue;
				}
				if (Item.IsSubproject)
				{
					var QuerySet = new SubprojectSet(GlobalVars);
					QuerySet.QueryById(Item.sCurrentRecordId);
					if (QuerySet.HasRecord())
					{
						var sName = QuerySet.GetName();
						QuerySet.DeleteRecordAndDependents();
					}
				}
				else
				{
					var QuerySet = new ProjectTaskSet(GlobalVars);
					QuerySet.QueryById(Item.sCurrentRecordId);
					if (QuerySet.HasRecord())
					{
						var sName = QuerySet.GetName();
						QuerySet.DeleteRecordAndDependents();
					}
				}
			}
		}

		/// <summary>
		/// For example (1, 2, 0, 3) gives "Level changes from 1 to 2, Order changes from 0 to 3",
		/// and equal values on both sides give "".
		/// </summary>
		private string BuildObjectChangesString(int nCurrentLevel, int nNewLevel, int nCurrentOrder, int nNewOrder)
		{
			var List = new List<string>();
			if (nCurrentLevel != nNewLevel)
			{
				List.Add("Level changes from " + nCurrentLevel.ToString() + " to " + nNewLevel.ToString());
			}
			if (nCurrentOrder != nNewOrder)
			{
				List.Add("Order changes from " + nCurrentOrder.ToString() + " to " + nNewOrder.ToString());
			}
			return String.Join(", ", List);
		}

		/// <summary>
		/// Used for both project and client choices; the client code in this class handles only NEW
		/// and USEEXISTING.
		/// </summary>
		public enum CREATEMETHOD
		{
			DUPLICATE,
			NEW,
			USEEXISTING
		};
	}
}
