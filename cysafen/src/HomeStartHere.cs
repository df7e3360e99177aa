using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace cysafen
{
	/// <summary>
	/// One tile in the start-here panel. Steps with an empty sStepId are never checked against
	/// data.
	/// </summary>
	public class HomeStartHereStep
	{
		public HomeIcon Icon;                 // for the icon
		public string sLabel;                 // label on the tile
		public bool bAutoDone;                // DATA_STEP_IDS only: real rows exist
		public string sStepId = "";           // the Home.checklist_step value to write when the reader taps
		public string sTabContentType = "";   // content_type the reader's current Home tab must still show before advancing
		public string sCompletedAt = "";      // auto-done steps only: ISO date at which the step's records
										 // first qualified, empty when unknown.
		// auto-done steps only: newest qualifying record's Created, empty
		// when unknown.
		public string sAutoStamp = "";

		/// <summary>
		/// Null ids become empty strings, so the DATA_STEP_IDS lookup and comparisons never meet
		/// null.
		/// </summary>
		public HomeStartHereStep(HomeIcon icon, string label, string stepId = "", string tabContentType = "")
		{
			Icon = icon;
			sLabel = label;
			sStepId = stepId ?? "";
			sTabContentType = tabContentType ?? "";
		}
	}
	public class HomeStartHereModel
	{
		public HomeIcon HeroIcon;

		public bool bEstablished;    // verified graduation signal

		public const string LEARN_URL = "https://product.example/learn";
		public const string LEARN_LABEL = "Learn more";

		public bool bOfferSampleData; // full admins only: sample data and sample guides
		public bool bOfferGuides;     // any guides available to this user, not only full admins
		public string sPersonaId = "";
		public string sHeadline = "";
		public string sIntro = "";
		public List<HomeStartHereStep> Steps = new List<HomeStartHereStep>();
		public List<HomeIconLists.ICONTYPE> PrimaryTypes = new List<HomeIconLists.ICONTYPE>();
		public List<HomeIconLists.ICONTYPE> RestTypes = new List<HomeIconLists.ICONTYPE>();
		public string sMoreToolsLabel = ""; // "Show N more categories: a, b and c and 2 more"
		public string sFewerToolsLabel = "Show fewer categories";
		public string sUserId = "";

		public string sLearnUrl = HomeStartHereModel.LEARN_URL; // LEARN_URL, or the brand's own learn page

		public HomeStartHereModel() { }
	}
	public class HomeStartHere
	{
		/// <summary>
		/// The tile cap for every persona except "ADMIN". Tiles over the cap are dropped from the
		/// end.
		/// </summary>
		public const int MAX_STEPS = 4;

		public const int MAX_ADMIN_STEPS = 5;

		// Data-verified checklist steps, in the order the panel asks them.
		public static readonly string[] DATA_STEP_IDS = new string[]{ "PROJECT", "SCAN", "USERS" };

		/// <summary>
		/// Example: with six hidden categories the label names four and ends "and 2 more".
		/// </summary>
		private const int MAX_LABEL_NAMES = 4;

		private GlobalVars GlobalVars;

		public HomeStartHere(GlobalVars gv)
		{
			GlobalVars = gv;
		}

		// Admin precedence is deliberate: a full admin is also likely to
		// have tasks and timesheets, and must not be renamed an employee.
		public HomeStartHereModel Resolve(HomeIconLists Lists, bool bCachedEstablished, out bool bGraduatedNow)
		{
			HashSet<string> Unused;
			// Nothing is cached as done, and the newly-done set is discarded.
			return Resolve(Lists, bCachedEstablished, new HashSet<string>(), out bGraduatedNow, out Unused);
		}

		// CachedDoneStepIds are steps the server already recorded as done, so re-counting them is pointless.
		// NewlyDoneStepIds comes back as the data steps this call counted as newly done.
		public HomeStartHereModel Resolve(HomeIconLists Lists, bool bCachedEstablished,
			HashSet<string> CachedDoneStepIds, out bool bGraduatedNow, out HashSet<string> NewlyDoneStepIds)
		{
			// Both out values are set before anything can return, so each early null return still
			// leaves them defined.
			bGraduatedNow = false;
			NewlyDoneStepIds = new HashSet<string>();
			try
			{
				if (Lists == null)
				{
					return null;
				}
				if (GlobalVars == null || GlobalVars.UserLogin == null)
				{
					return null;
				}

				// The same full-admin test as GuideCatalog.IsVisibleTo, so sample data and
				// admin-only guides go to the same users.
				bool bFullAdmin = GlobalVars.UserLogin.bAdmin && GlobalVars.UserLogin.HasRight(UserSet.UR_ADMIN_OBJECTS);
				var Candidate = PickPersona(Lists, bFullAdmin);
				if (Candidate == null)
				{
					return null; // no persona applies
				}
				Candidate.sLearnUrl = GetBrandLearnUrl();
				Candidate.bOfferSampleData = bFullAdmin;
				Candidate.bOfferGuides = GuideCatalog.Build(GlobalVars).Count > 0;
				string sUserId = GlobalVars.UserLogin.sUserId;
				Candidate.sUserId = sUserId;

				BaseDataSet Bds = new BaseDataSet(GlobalVars);
				// A cached true skips the establishment queries completely.
				Candidate.bEstablished = bCachedEstablished || IsEstablished(Bds, bFullAdmin, sUserId);

				// True only on the call that first finds the user established while the cache
				// still said otherwise.
				bGraduatedNow = Candidate.bEstablished && !bCachedEstablished;

				// One existence query per data step that is not already recorded as done.
				foreach (HomeStartHereStep Step in Candidate.Steps)
				{
					// Steps such as TIMELOGS, INVENTORY and the employee steps with no id are
					// skipped. Their bAutoDone stays false.
					if (Array.IndexOf(DATA_STEP_IDS, Step.sStepId) < 0)
					{
						continue;
					}
					string sTable;
					string sWhere;
					int nNeeded;
					if (Step.sStepId == "PROJECT")
					{
						sTable = "Projects";
						sWhere = SampleData.SqlIsNotSample("[GUID]"); //sample projects do not count
						nNeeded = 1;
					}
					else if (Step.sStepId == "SCAN")
					{
						sTable = "Tasks";
						sWhere = "EntryType = 3"; //barcode tasks
						nNeeded = 1;
					}
					else
					{
						sTable = "Users";
						sWhere = "Workgroup = 0";
						// Users needs two matching rows, so a single row leaves the step undone.
						nNeeded = 2;
					}
					bool bPreviouslyDone = CachedDoneStepIds != null && CachedDoneStepIds.Contains(Step.sStepId);
					// A step already recorded as done is not counted again: the records exist and the earlier count stands.
					bool bDone = bPreviouslyDone || CountRows(Bds, sTable, sWhere) >= nNeeded;
					Step.bAutoDone = bDone;
					if (bDone)
					{
						// Both stamps are also filled for steps done in earlier calls. A failed
						// lookup leaves them empty.
						Step.sAutoStamp = GetNewestCreated(Bds, sTable, sWhere);
						Step.sCompletedAt = GetCompletedAt(Bds, sTable, sWhere, nNeeded);
						if (!bPreviouslyDone)
						{
							NewlyDoneStepIds.Add(Step.sStepId);
						}
					}
				}

				List<HomeIconLists.ICONTYPE> Primary, Rest;
				Lists.SplitTypesByPrimary(Candidate.PrimaryTypes.ToArray(), out Primary, out Rest);
				// The split result replaces the persona's own type list.
				Candidate.PrimaryTypes = Primary;
				Candidate.RestTypes = Rest;
				if (Rest.Count > 0)
				{
					List<string> LabelsAll = new List<string>();
					foreach (HomeIconLists.ICONTYPE Type in Rest)
					{
						LabelsAll.Add(HomeIconLists.GetIconTypeLabel(Type));
					}
					// Example: labels A to F give "Show 6 more categories: A, B, C, D and 2 more".
					// A single label gives "Show 1 more category: A".
					string sLabels = string.Join(", ", LabelsAll.GetRange(0, Math.Min(HomeStartHere.MAX_LABEL_NAMES, LabelsAll.Count)));
					if (LabelsAll.Count > HomeStartHere.MAX_LABEL_NAMES)
					{
						sLabels = sLabels + " and " + (LabelsAll.Count - HomeStartHere.MAX_LABEL_NAMES).ToString() + " more";
					}
					Candidate.sMoreToolsLabel = "Show " + LabelsAll.Count.ToString()
						+ " more categor" + (LabelsAll.Count == 1 ? "y" : "ies") + ": " + sLabels;
				}
				return Candidate;
			}
			catch(Exception)
			{
				return null;
			}
		}

		// A bad learn URL must degrade to the default, never to a broken footer link.
		public string GetBrandLearnUrl()
		{
			try
			{
				// Empty or missing settings fall back to LEARN_URL without parsing.
				string sJson = (GlobalVars.sVarinfoBrandUrls ?? "").Trim();
				if (sJson.Length == 0)
				{
					return HomeStartHereModel.LEARN_URL;
				}
				Dictionary<string, object> Urls = Globals.ParseJSON(sJson);
				object Raw;
				// A "learn" value that is not a string becomes null and falls back to the default.
				string sLearn = Urls.TryGetValue("learn", out Raw) ? Raw as string : null;
				Uri Parsed;
				if (!string.IsNullOrWhiteSpace(sLearn) && Uri.TryCreate(sLearn.Trim(), UriKind.Absolute, out Parsed))
				{
					// Only absolute http and https addresses are accepted. Other schemes get the
					// default.
					if (Parsed.Scheme == Uri.UriSchemeHttps || Parsed.Scheme == Uri.UriSchemeHttp)
					{
						return Parsed.AbsoluteUri;
					}
				}
			}
			catch (Exception)
			{
			}
			return HomeStartHereModel.LEARN_URL;
		}

		/// <summary>
		/// A full admin is established with two non-sample projects or ten non-sample tasks. Anyone
		/// else is established once the account is 30 days old or has five of their own non-sample
		/// tasks. A missing user or an invalid Created date falls through to the task count.
		/// </summary>
		private bool IsEstablished(BaseDataSet Bds, bool bFullAdmin, string sUserId)
		{
			if (bFullAdmin)
			{
				if (CountRows(Bds, "Projects", SampleData.SqlIsNotSample("[GUID]")) >= 2)
				{
					return true; //real projects
				}
				return CountRows(Bds, "Tasks", SampleData.SqlIsNotSample("[GUID]")) >= 10;
			}
			UserSet u = Bds.GetUserSet(sUserId, false);
			string sCreated = u != null ? u.GetValue("Created") : "";
			if (Globals.IsValidDate(sCreated))
			{
				if (Globals.StringToDateTime(sCreated) <= DateTime.Now.AddDays(-30))
				{
					return true;
				}
			}
			// Single quotes in the user id are doubled so the id stays inside its SQL literal.
			return CountRows(Bds, "Tasks", "UserID = '" + (sUserId ?? "").Replace("'", "''") + "' AND " + SampleData.SqlIsNotSample("[GUID]")) >= 5;
		}

		/// <summary>
		/// An empty sWhere counts the whole table. A result that is not a non-negative integer
		/// throws, so a failed query is never read as zero records.
		/// </summary>
		private static int CountRows(BaseDataSet Bds, string sTable, string sWhere)
		{
			string sSql = "SELECT COUNT(*) AS RETURN_VALUE FROM " + sTable;
			if (!string.IsNullOrEmpty(sWhere))
			{
				sSql = sSql + " WHERE " + sWhere;
			}
			string sValue = (Bds.ExecuteSqlWithResult(sSql) ?? "").Trim();
			int nValue;
			if (!int.TryParse(sValue, out nValue) || nValue < 0)
			{
				throw new InvalidOperationException("Count query failed");
			}
			return nValue;
		}

		// Newest qualifying Created in the database clock. Empty when unknown.
		private static string GetNewestCreated(BaseDataSet Bds, string sTable, string sWhere)
		{
			try
			{
				string sSql = "SELECT MAX(Created) AS RETURN_VALUE FROM " + sTable;
				if (!string.IsNullOrEmpty(sWhere))
				{
					sSql = sSql + " WHERE " + sWhere;
				}
				return QueryDateResult(Bds, sSql);
			}
			catch (Exception)
			{
				return "";
			}
		}

		// When the qualifying step became true: the nth qualifying row's Created, 
		// nNeeded being how many rows the step needs (1 project, 1 task, 2 employees).
		private static string GetCompletedAt(BaseDataSet Bds, string sTable, string sWhere, int nNeeded)
		{
			string sResult = "";
			try
			{
				string sSql;
				if (nNeeded <= 1)
				{
					// the earliest qualifying row when one row qualifies the step
					sSql = "SELECT MIN(Created) AS RETURN_VALUE FROM " + sTable + " WHERE " + sWhere;
				}
				else
				{
					// the nth qualifying row: the newest Created among the nNeeded oldest rows
					sSql = "SELECT MAX(Created) AS RETURN_VALUE FROM (SELECT TOP " + nNeeded.ToString() + " Created FROM " + sTable + " WHERE " + sWhere + " ORDER BY Created) AS T";
				}
				string sRaw = QueryDateResult(Bds, sSql);
				if (sRaw.Length != 0)
				{
					DateTime dt = Globals.StringToDateTime(sRaw);
					// Invariant culture, so the stamp reads the same under any server locale. It
					// has no time zone and no fractions.
					sResult = dt.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
				}
			}
			catch (Exception)
			{
			}
			return sResult;
		}

		/// <summary>
		/// Any result that does not parse as a date, including no result, comes back empty.
		/// </summary>
		private static string QueryDateResult(BaseDataSet Bds, string sSql)
		{
			string sValue = (Bds.ExecuteSqlWithResult(sSql) ?? "").Trim();
			if (!Globals.IsValidDate(sValue))
			{
				return "";
			}
			return(sValue);
		}

		// Persona order is the specificity order: one persona per user, so
		// the first match is the most fitting.
		// A full admin never receives an employee persona. A missing hero
		// icon makes that persona null and the next most specific is chosen.
		private HomeStartHereModel PickPersona(HomeIconLists L, bool bFullAdmin)
		{
			// Exactly one of the admin and employee personas can apply.
			bool bEmployee = !bFullAdmin;

			HomeStartHereModel Candidate = Persona(L, "ADMIN", bFullAdmin, L.IconProjectAssistant,
				"Create your first job, then track work against it",
				"Everything in FenmeNex starts with a project, job or work order. " +
				"Create one with the Project Assistant. After that your team can scan barcodes to " +
				"start and stop timers, you can view the results in Time Logs, add your employees, and view the inventory used on the job.",
				new HomeIconLists.ICONTYPE[] { HomeIconLists.ICONTYPE.PROJMGMT,
					HomeIconLists.ICONTYPE.TIMETRK, HomeIconLists.ICONTYPE.BARCODES },
				new HomeStartHereStep(L.IconProjectAssistant, "Create a job", "PROJECT"),
				new HomeStartHereStep(L.IconScan, "Scan barcodes", "SCAN"),
				new HomeStartHereStep(L.IconTimelogsGrid, "View Time Logs", "TIMELOGS", "TIMELOGGRID"),
				new HomeStartHereStep(L.IconUsers, "Add employees", "USERS"),
				new HomeStartHereStep(L.IconInventoryGrid, "View Inventory", "INVENTORY", "INVENTORYGRID"));
			// A null here means the admin's hero tile is missing. Every employee persona below
			// then also returns null, so a full admin without that tile gets no panel.
			if (Candidate != null) return Candidate;

			Candidate = Persona(L, "EMP-TIMESHEET", bEmployee, L.IconTimesheet,
				"Enter your hours in the Timesheet",
				"Pick a job, then type your hours for each day of the week. You can review what " +
					"you entered in Time Logs, or start and stop timers by scanning a barcode instead of typing.",
				new HomeIconLists.ICONTYPE[] { HomeIconLists.ICONTYPE.TIMETRK,
					HomeIconLists.ICONTYPE.BARCODES, HomeIconLists.ICONTYPE.PROJMGMT },
				new HomeStartHereStep(L.IconTimesheet, "Enter your hours"),
				new HomeStartHereStep(L.IconTimelogsGrid, "Review in Time Logs"),
				new HomeStartHereStep(L.IconExpensesGrid, "Add expenses"),
				new HomeStartHereStep(L.IconTimeOffGrid, "Request time off"),
				new HomeStartHereStep(L.IconScan, "Or scan barcodes"));
			if (Candidate != null) { return Candidate; }

			Candidate = Persona(L, "EMP-TIMELOGS", bEmployee, L.IconTimelogsGrid,
				"Enter your hours in Time Logs",
				"Add a time log for each job you work on. You can also start and stop timers by " +
					"scanning a barcode instead of typing.",
				new HomeIconLists.ICONTYPE[] { HomeIconLists.ICONTYPE.TIMETRK,
					HomeIconLists.ICONTYPE.BARCODES, HomeIconLists.ICONTYPE.PROJMGMT },
				new HomeStartHereStep(L.IconTimelogsGrid, "Enter your hours"),
				new HomeStartHereStep(L.IconExpensesGrid, "Add expenses"),
				new HomeStartHereStep(L.IconTimeOffGrid, "Request time off"),
				new HomeStartHereStep(L.IconScan, "Or scan barcodes"));
			if (Candidate != null) { return Candidate; }

			Candidate = Persona(L, "EMP-EXPENSES", bEmployee, L.IconExpensesGrid,
				"Enter your expenses",
				"Record the expenses you incur on jobs. You can also request time off, " +
					"or start and stop timers by scanning barcodes.",
				new HomeIconLists.ICONTYPE[] { HomeIconLists.ICONTYPE.TIMETRK,
					HomeIconLists.ICONTYPE.BARCODES, HomeIconLists.ICONTYPE.PROJMGMT },
				new HomeStartHereStep(L.IconExpensesGrid, "Enter your expenses"),
				new HomeStartHereStep(L.IconTimeOffGrid, "Request time off"),
				new HomeStartHereStep(L.IconScan, "Or scan barcodes"));
			if (Candidate != null) { return Candidate; }

			Candidate = Persona(L, "EMP-TIMEOFF", bEmployee, L.IconTimeOffGrid,
				"Request time off",
				"Vacation, PTO and other time off are entered here.",
				new HomeIconLists.ICONTYPE[] { HomeIconLists.ICONTYPE.TIMETRK,
					HomeIconLists.ICONTYPE.BARCODES },
				new HomeStartHereStep(L.IconTimeOffGrid, "Request time off"),
				new HomeStartHereStep(L.IconScan, "Or scan barcodes"));
			if (Candidate != null) { return Candidate; }

			Candidate = Persona(L, "EMP-TASKS", bEmployee, L.IconProjectTasks,
				"See the tasks on your jobs",
				"Individual activities performed on jobs are listed here. You can also start and " +
					"stop timers by scanning a barcode.",
				new HomeIconLists.ICONTYPE[] { HomeIconLists.ICONTYPE.PROJMGMT, HomeIconLists.ICONTYPE.BARCODES },
				new HomeStartHereStep(L.IconProjectTasks, "See your tasks"),
				new HomeStartHereStep(L.IconScan, "Or scan barcodes"));
			if (Candidate != null) { return Candidate; }

			Candidate = Persona(L, "EMP-INVENTORY", bEmployee, L.IconInventoryGrid,
				"Check your inventory",
				"Review the materials and bill of materials used on jobs. You can also start and " +
					"stop timers by scanning a barcode.",
				new HomeIconLists.ICONTYPE[] { HomeIconLists.ICONTYPE.PROJMGMT, HomeIconLists.ICONTYPE.BARCODES },
				new HomeStartHereStep(L.IconInventoryGrid, "Check inventory"),
				new HomeStartHereStep(L.IconScan, "Or scan barcodes"));
			if (Candidate != null) { return Candidate; }

			// Only one step is passed, so the fewer-than-two rule always leaves this persona with
			// no steps.
			Candidate = Persona(L, "EMP-SCAN", bEmployee, L.IconScan,
				"Start and stop your timer with a barcode",
				"Open Scan Barcodes to start and stop timers with barcodes.",
				new HomeIconLists.ICONTYPE[] { HomeIconLists.ICONTYPE.BARCODES },
				new HomeStartHereStep(L.IconScan, "Open Scan Barcodes"));
			return Candidate;
		}

		/// <summary>
		/// Returns null unless the persona applies and its hero is a home-page icon. Steps with a
		/// null Icon are kept.
		/// </summary>
		private static HomeStartHereModel Persona(HomeIconLists L, string sId, bool bApplies, HomeIcon Hero,
			string sHeadline, string sIntro, HomeIconLists.ICONTYPE[] Primary, params HomeStartHereStep[] Steps)
		{
			if (!bApplies || !L.IsHomePageIcon(Hero))
			{
				return null;
			}
			HomeStartHereModel M = new HomeStartHereModel();
			M.sPersonaId = sId;
			M.HeroIcon = Hero;
			M.sHeadline = sHeadline;
			M.sIntro = sIntro;
			M.PrimaryTypes = new List<HomeIconLists.ICONTYPE>(Primary);
			// Example: ADMIN passes five steps under a cap of five. EMP-TIMESHEET passes five
			// under a cap of four, so "Or scan barcodes" is dropped unless an earlier tile was
			// skipped.
			int nMax = (sId == "ADMIN") ? HomeStartHere.MAX_ADMIN_STEPS : HomeStartHere.MAX_STEPS;
			foreach (HomeStartHereStep Step in Steps)
			{
				if (M.Steps.Count >= nMax)
				{
					break;
				}
				// A skipped tile does not count against the cap, so later tiles move up.
				if (Step.Icon != null && !L.IsHomePageIcon(Step.Icon))
				{
					continue; // a missing toolbar tile drops only that tile
				}
				M.Steps.Add(Step);
			}
			// Fewer than two steps: the persona shows no steps.
			if (M.Steps.Count < 2)
			{
				// The persona is still returned, with its headline and intro but no tiles.
				M.Steps.Clear();
			}
			return M;
		}
	}
}
