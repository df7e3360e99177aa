/*
 * Describes a fixed set of guided tours and picks out the ones a given user may see. GuideStepDef
 * holds one step and is filled through chained calls, each of which sets fields and returns the
 * same object. GuideDef groups ordered steps with visibility flags. GuideCatalog.Build creates
 * fresh GuideDef objects on every call and appends them in display order. It then passes each one
 * to IsVisibleTo, which applies the login, admin-only, PMO and required-right rules in turn;
 * nothing is cached between calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;



namespace cysafen
{
	/// <summary>
	/// One step of a guide. The chained methods overwrite fields rather than add to them, so when
	/// two advance calls are chained the later one wins: AdvanceOnContent("X").AdvanceOnClick()
	/// leaves sAdvanceType "click" and sAdvanceValue "".
	/// </summary>
	public class GuideStepDef
	{
		public string sText = "";
		/// <summary>
		/// Concept key, set only through Concept; the catalog uses keys such as "timer" and
		/// "task-links", the latter also being some guides' own concept.
		/// </summary>
		public string sConcept = "";
		// An empty RibbonTab means the target is not on a ribbon tab, such as
		// a grid or the side tree; the ring is then computed in the browser.
		public string sRibbonTab = "";     // RibbonTab value naming the tab holding the target
		public string sTarget = "";        // CSS selector of the element the step is about
		public string sWhere = "";         // written location, always shown, read aloud by screen readers
		/// <summary>
		/// Stays "manual" unless an Advance method is called; those set "click", "content",
		/// "dialog" or "dialogclose", so these five strings are the only values the catalog
		/// produces.
		/// </summary>
		public string sAdvanceType = "manual";
		/// <summary>
		/// Its meaning depends on sAdvanceType: a CSS selector for "click", a content type for
		/// "content", a dialog id without the leading # for the dialog types, and empty for
		/// "manual" or a bare click.
		/// </summary>
		public string sAdvanceValue = "";
		/// <summary>
		/// Set together with sNavHeader and bAutoNav by Navigate; both strings stay empty on steps
		/// that never call it. The content value uses the same names as AdvanceOnContent, such as
		/// "TIMESHEET".
		/// </summary>
		public string sNavContent = "";
		public string sNavHeader = "";
		public bool bAutoNav = false;      // true: go there as the step opens; false: the reader asks

		/// <summary>
		/// Every other field keeps its default, so a step built from text alone has no ring, no
		/// navigation and a manual advance, like the last step of first-project.
		/// </summary>
		public GuideStepDef(string sText_)
		{
			sText = sText_;
		}

		public GuideStepDef Concept(string s) { sConcept = s; return this; }

		/// <summary>
		/// All three fields are overwritten, so calling Ring with two arguments also clears a
		/// ribbon tab given earlier. An empty sTarget_ with a non-empty sWhere_ gives a written
		/// location with no element, as in the right-click steps.
		/// </summary>
		public GuideStepDef Ring(string sTarget_, string sWhere_, string sRibbonTab_ = "")
		{
			sTarget = sTarget_;
			sWhere = sWhere_;
			sRibbonTab = sRibbonTab_;
			return this;
		}

		// sSelector empty: the reader clicks the highlighted element. A
		// selector: any element the reader clicks that matches it counts.
		public GuideStepDef AdvanceOnClick(string sSelector = "") { sAdvanceType = "click"; sAdvanceValue = sSelector; return this; }
		/// <summary>
		/// Records a content type name such as "BARCODESCAN", the same kind of value Navigate takes
		/// as sContent.
		/// </summary>
		public GuideStepDef AdvanceOnContent(string sContentType) { sAdvanceType = "content"; sAdvanceValue = sContentType; return this; }
		/// <summary>
		/// The id is given bare: the catalog rings the same dialog as "#stDialogProjectAssistant"
		/// but advances on "stDialogProjectAssistant".
		/// </summary>
		public GuideStepDef AdvanceOnDialog(string sDialogId) { sAdvanceType = "dialog"; sAdvanceValue = sDialogId; return this; }
		// Closing the dialog, not just opening it, is the signal: the reader
		// must finish the dialog before the next step makes sense.
		public GuideStepDef AdvanceOnDialogClose(string sDialogId) { sAdvanceType = "dialogclose"; sAdvanceValue = sDialogId; return this; }

		/// <summary>
		/// Sets all three navigation fields at once. In the catalog, bAuto is true only on steps
		/// with no ring, which are the opening steps of gantt and inventory.
		/// </summary>
		public GuideStepDef Navigate(string sContent, string sHeader, bool bAuto)
		{
			sNavContent = sContent;
			sNavHeader = sHeader;
			bAutoNav = bAuto;
			return this;
		}
	}
	/// <summary>
	/// A guide: its id, title, minutes value and concept come from the constructor, the other
	/// fields are set afterwards by Build, and Steps run in list order.
	/// </summary>
	public class GuideDef
	{
		public string sId = "";
		/// <summary>
		/// Every guide in Build keeps the default revision of 1.
		/// </summary>
		public int nRevision = 1;
		public string sTitle = "";
		public int nMinutes = 1;
		public string sConcept = "";
		public string sDescription = "";   // one line
		public string sIcon = "";          // an Images constant
		/// <summary>
		/// Set only for gantt, invoice and inventory ("GANTT", "INVOICES", "INVENTORY"); empty for
		/// the rest.
		/// </summary>
		public string sSampleScenario = "";
		/// <summary>
		/// 0 means no right is required, because IsVisibleTo skips the HasRight check for it.
		/// </summary>
		public int nRequiredRight = 0;
		/// <summary>
		/// Passes only when the login is admin and also holds UR_ADMIN_OBJECTS, as checked in
		/// IsVisibleTo.
		/// </summary>
		public bool bAdminOnly = false;
		/// <summary>
		/// Triggers a global user-set lookup in IsVisibleTo; barcode is the only guide in Build
		/// that sets it.
		/// </summary>
		public bool bHideForPmo = false;
		public List<GuideStepDef> Steps = new List<GuideStepDef>();

		public GuideDef(string sId_, string sTitle_, int nMinutes_, string sConcept_)
		{
			sId = sId_;
			sTitle = sTitle_;
			nMinutes = nMinutes_;
			sConcept = sConcept_;
		}
	}

	public static class GuideCatalog
	{
		//Filtered build: returns only the guides shown to this user, in
		//display order.
		public static List<GuideDef> Build(GlobalVars gv)
		{
			// Guides are appended in the order they appear below, and the filtered result keeps
			// that order.
			List<GuideDef> All = new List<GuideDef>();

			//----- first-project -----

			GuideDef FirstProject = new GuideDef("first-project", "Create your first project", 5, "task-links");
			// With nRequiredRight left at 0 and no PMO flag, the admin check is the only rule that
			// can hide first-project.
			FirstProject.bAdminOnly = true;
			//The first step must be on a screen the reader can reach without
			//pressing Next: guides only advance when an advance condition is
			//met, so a guide that opens with Next disabled cannot begin.
			FirstProject.Steps.Add(
				new GuideStepDef("The Project Assistant walks you through creating a project with its tasks. Click it to open.")
					.Ring("#ToolsProjectPanel .ribbonbutton", "Ribbon > Tools tab > Project Assistant", "ToolsTab")
					.AdvanceOnDialog("stDialogProjectAssistant"));
			// The ring targets the dialog itself with no ribbon tab, and the step waits for that
			// same dialog to close, so the reader stays on it through the whole wizard.
			FirstProject.Steps.Add(
				new GuideStepDef("The wizard has five tabs: Start, Project, Tasks, Client and Finish. On Tasks, list one task per line and press Tab to indent a line under the one above. Nothing is created until you press Finish.")
					.Ring("#stDialogProjectAssistant", "Project Assistant dialog", "")
					.AdvanceOnDialogClose("stDialogProjectAssistant"));
			// Text only: no ring and the default manual advance.
			FirstProject.Steps.Add(
				new GuideStepDef("When it finishes, your tasks appear in Project Tasks, ready to schedule and link."));
			FirstProject.sDescription = "Use the Project Assistant to create a project with its tasks. Nothing is saved until you press Finish.";
			FirstProject.sIcon = Images.PROJECTADD;
			All.Add(FirstProject);

			//----- barcode -----

			GuideDef Barcode = new GuideDef("barcode", "Barcode Scanning", 3, "barcode");
			// Both this right and the PMO check in IsVisibleTo must pass for barcode to be shown.
			Barcode.nRequiredRight = UserSet.UR_VIEW_TL;
			Barcode.bHideForPmo = true;
			Barcode.Steps.Add(
				new GuideStepDef("A barcode scan starts and stops timers in one step. Scan an employee, project, category, task or inventory code, and the clock runs.")
					.Concept("barcode"));
			// Advances once BARCODESCAN content is reached. The next step offers to navigate to
			// that content without going there on its own, so a reader who skipped with Next can
			// still be asked to go there.
			Barcode.Steps.Add(
				new GuideStepDef("Start Timer with Barcodes opens the Scan Barcodes view. Click it to open, or choose Next to skip.")
					.Ring("#TimerBarcodes", "Ribbon > Timer tab > Start Timer with Barcodes", "TimerTab")
					.AdvanceOnContent("BARCODESCAN"));
			Barcode.Steps.Add(
				new GuideStepDef("Click in the scan box and scan a code. A scanner types the code for you; you can also type one and press Enter.")
					.Ring("#BarcodeScanTextAreaDiv textarea", "Scan Barcodes view > scan box", "")
					.Navigate("BARCODESCAN", "Scan Barcodes", false));
			// Ring without an advance call, so this step keeps the manual advance.
			Barcode.Steps.Add(
				new GuideStepDef("No scanner? The camera button scans a code with your device camera, and the microphone button lets you speak one.")
					.Ring("#BarcodeCamButton", "Scan Barcodes view > toolbar > Scan from camera", ""));
			// The attribute selector matches any element whose id begins with
			// BarcodeScanTapToStartDivId, so ids carrying a suffix still match.
			Barcode.Steps.Add(
				new GuideStepDef("After a scan, Tap To Start shows large buttons for what to do next. Scan STOP to stop the timer.")
					.Ring("[id^=\"BarcodeScanTapToStartDivId\"]", "Scan Barcodes view > Tap To Start", ""));
			Barcode.sDescription = "Start and stop timers by scanning a code: with a scanner, your camera, or by typing the code.";
			Barcode.sIcon = Images.BARCODE;
			All.Add(Barcode);

			//----- log-time -----

			GuideDef LogTime = new GuideDef("log-time", "Log time from the Timer tab", 2, "timer");
			LogTime.nRequiredRight = UserSet.UR_VIEW_TL;
			LogTime.Steps.Add(
				new GuideStepDef("A time log records who worked on what, and for how long. There are two ways to make one.")
					.Concept("timer"));
			LogTime.Steps.Add(
				new GuideStepDef("Start Timer starts the clock on a task. Stop Timer saves the elapsed time as a log. Use it when you begin real work.")
					.Ring("#TimerStart", "Ribbon > Timer tab > Start Timer", "TimerTab"));
			// Bare AdvanceOnClick: clicking the ringed New Time Log button itself completes the
			// step.
			LogTime.Steps.Add(
				new GuideStepDef("Forgot to start the clock? New Time Log lets you enter hours after the fact. Click it to try, or choose Next to skip.")
					.Ring("#TimerNewTimelog", "Ribbon > Timer tab > New Time Log", "TimerTab")
					.AdvanceOnClick());
			LogTime.Steps.Add(
				new GuideStepDef("Every log you save appears in Time Logs. Select one to change its project, task or notes in the Properties panel.")
					//Not loaded automatically: the reader may already be on this page.
					.Navigate("TIMELOGGRID", "Time logs", false));
			LogTime.sDescription = "Record your time two ways: start a timer as you work, or enter hours afterwards. Then find your logs in Time Logs.";
			LogTime.sIcon = Images.RECORD_TIMELOG_ENABLED;
			All.Add(LogTime);

			//----- timesheet -----

			GuideDef Timesheet = new GuideDef("timesheet", "Timesheet Manual Entry", 3, "timesheet");
			// Timesheet needs UR_VIEW_TS while log-time and barcode need UR_VIEW_TL, so a user can
			// see one of these without the others.
			Timesheet.nRequiredRight = UserSet.UR_VIEW_TS;
			Timesheet.Steps.Add(
				new GuideStepDef("The Timesheet shows one week at a time. Each row is a project and task, and each column is a day, Monday to Sunday.")
					.Concept("timesheet"));
			// Ring, navigation and advance together: the step completes when TIMESHEET content is
			// reached, the same content Navigate offers, and nothing opens automatically.
			Timesheet.Steps.Add(
				new GuideStepDef("Timesheet is on the Home (All Views) screen, under Time and expenses. Choose Show me to open it.")
					.Ring("#HomeAllViewsButton", "Ribbon > Home tab > Home (All Views)", "HomeTab")
					.Navigate("TIMESHEET", "Timesheet", false)
					.AdvanceOnContent("TIMESHEET"));
			// This and the next two steps are text only, with no ring and a manual advance.
			Timesheet.Steps.Add(
				new GuideStepDef("Each cell holds the hours worked on that row's task on that day. Totals for each row appear at the right."));
			Timesheet.Steps.Add(
				new GuideStepDef("To enter hours, click the cell where a task's row meets the day, type the hours, and press Enter. The hours are saved as a time log for that task and day."));
			Timesheet.Steps.Add(
				new GuideStepDef("To change hours, enter a new number in the same cell. Enter 0 to remove that day's hours for the task."));
			// Empty target: no element is ringed and no ribbon tab applies; only the written
			// location is given.
			Timesheet.Steps.Add(
				new GuideStepDef("To see another week, right-click empty space in the Timesheet and choose Previous week, Next week or This week. Favorites in the same menu opens your project favorites.")
					.Ring("", "Right-click the Timesheet > Previous week / Next week / This week"));
			Timesheet.sDescription = "Enter a week of hours in one grid: a row per task, a column per day. Click a cell, type the hours, press Enter.";
			Timesheet.sIcon = Images.TIMESHEET;
			All.Add(Timesheet);

			//----- filtering -----

			GuideDef Filtering = new GuideDef("filtering", "Filtering Content", 3, "filter");
			Filtering.Steps.Add(
				new GuideStepDef("Filtering narrows what a view shows. Each filter you add reduces it further, for example by date, then user, then project.")
					.Concept("filter"));
			// Bare click: the ringed Filter button itself completes the step.
			Filtering.Steps.Add(
				new GuideStepDef("The Filter panel lists everything you can filter by. Open it with the Filter button.")
					.Ring("#ShowFilterButton", "Ribbon > View tab > Filter", "ViewTab")
					.AdvanceOnClick());
			//AdvanceOnClick with a selector, not bare: the blank white panel
			//edges must not complete a step invisibly. The reader must click
			//an actual tree item.
			Filtering.Steps.Add(
				new GuideStepDef("Click an item in the tree, such as a project or a date range, to filter the page you have open. Expand a group first if you do not see the item.")
					.Ring("#FilterTree", "Filter panel > tree")
					.AdvanceOnClick("#FilterTree .st-tree-label"));
			// Ring only, with a manual advance; the chips are matched by class, not by id.
			Filtering.Steps.Add(
				new GuideStepDef("Each active filter shows as a chip above the grid. Click the small x on a chip to remove just that filter.")
					.Ring(".st-filterchips", "Above the grid > filter chips"));
			//Clicking it here also removes the filter set just created, which
			//is what the reader expects to see afterwards.
			Filtering.Steps.Add(
				new GuideStepDef("Remove all filtering clears every filter at once. The page goes back to showing everything.")
					.Ring("#GridRemoveFilterButton", "Above the grid > Remove all filtering")
					.AdvanceOnClick());
			Filtering.sDescription = "Narrow any view by date, user, project and more, see what is filtered, and clear it again.";
			Filtering.sIcon = Images.FILTERLIST;
			All.Add(Filtering);

			//----- gantt -----

			GuideDef Gantt = new GuideDef("gantt", "Plan a project with a Gantt", 2, "task-links");
			Gantt.nRequiredRight = UserSet.UR_VIEW_PT;
			Gantt.sSampleScenario = "GANTT";
			// Automatic navigation with no ring, so Project Tasks opens as soon as the guide
			// starts.
			Gantt.Steps.Add(
				new GuideStepDef("Project Tasks is where plans live. Each row is a task, and the Gantt column draws it as a bar on a calendar.")
					.Navigate("PROJTASKGRID", "Project Tasks", true));
			Gantt.Steps.Add(
				new GuideStepDef("Tasks can wait for each other. When one slips, everything linked after it moves too.")
					.Concept("task-links"));
			Gantt.Steps.Add(
				new GuideStepDef("The longest chain of linked tasks is the critical path. Delay any task on it and the finish date moves.")
					.Concept("critical-path"));
			// Same ring and bare click as the Filter step in the filtering guide.
			Gantt.Steps.Add(
				new GuideStepDef("Working on one job? Open the Filter panel and pick a project to see only its tasks.")
					.Ring("#ShowFilterButton", "Ribbon > View tab > Filter", "ViewTab")
					.AdvanceOnClick());
			Gantt.Steps.Add(
				new GuideStepDef("To change a date, drag a bar or edit the task in the Properties panel. Linked tasks follow automatically.")
					.Concept("task-links"));
			Gantt.sDescription = "See a project as bars on a calendar, how tasks depend on each other, and which chain sets the finish date.";
			Gantt.sIcon = Images.RECORD_PROJECTTASK_ENABLED;
			All.Add(Gantt);

			//----- invoice -----

			GuideDef Invoice = new GuideDef("invoice", "Invoice a client", 2, "time-to-invoice");
			Invoice.nRequiredRight = UserSet.UR_VIEW_BL;
			Invoice.sSampleScenario = "INVOICES";
			// Invoice sets both a required right and admin-only, so a full admin without
			// UR_VIEW_BL still does not see it.
			Invoice.bAdminOnly = true;
			Invoice.Steps.Add(
				new GuideStepDef("An invoice bills a client for the time logs and expenses in a date range.")
					.Concept("time-to-invoice"));
			// Non-automatic navigation to INVOICEGRID with no ring and a manual advance.
			Invoice.Steps.Add(
				new GuideStepDef("Invoices lists what you have billed and what is still owed.")
					.Navigate("INVOICEGRID", "Invoices", false));
			Invoice.Steps.Add(
				new GuideStepDef("To make one, click New Invoice, then pick the client or project and the date range. Amounts fill in from the time and expenses in that range.")
					.Ring("#InsertInvoice", "Ribbon > Insert tab > New Invoice", "InsertTab")
					.AdvanceOnClick());
			// Empty target: a written right-click location only.
			Invoice.Steps.Add(
				new GuideStepDef("When an invoice is final, mark its time and expenses as billed so they are never billed twice.")
					.Ring("", "Right-click an invoice > Mark time and expenses as Billed"));
			Invoice.sDescription = "Bill a client for the time and expenses in a date range, and mark them billed so nothing is billed twice.";
			Invoice.sIcon = Images.RECORD_INVOICE_ENABLED;
			All.Add(Invoice);

			//----- inventory -----

			GuideDef InventoryGuide = new GuideDef("inventory", "Track stock and BOMs", 2, "bom");
			InventoryGuide.nRequiredRight = UserSet.UR_VIEW_IN;
			InventoryGuide.sSampleScenario = "INVENTORY";
			// Automatic navigation with no ring, so Inventory opens as the guide starts.
			InventoryGuide.Steps.Add(
				new GuideStepDef("Inventory lists what you stock, how many are on hand, and when to reorder.")
					.Navigate("INVENTORYGRID", "Inventory", true));
			InventoryGuide.Steps.Add(
				new GuideStepDef("An assembly is built from other items. Its bill of materials (BOM) lists each part and how many it needs.")
					.Concept("bom"));
			// Text only, with a manual advance.
			InventoryGuide.Steps.Add(
				new GuideStepDef("Select an assembly, then look in the BOM group of the Properties panel to see or change its parts."));
			InventoryGuide.sDescription = "See what you stock and when to reorder, and how an assembly is built from other items.";
			InventoryGuide.sIcon = Images.RECORD_INVENTORY_ENABLED;
			All.Add(InventoryGuide);

			//Filter to what this user can actually see.
			List<GuideDef> Shown = new List<GuideDef>();
			// Each guide is checked on its own and kept in catalog order; if none pass, the result
			// is an empty list rather than null.
			foreach (GuideDef Guide in All)
			{
				if (IsVisibleTo(gv, Guide))
				{
					Shown.Add(Guide);
				}
			}
			return Shown;
		}

		/// <summary>
		/// The checks run in a fixed order, and the first failing one returns false; a guide is
		/// shown only when every check passes. For example, an admin holding UR_ADMIN_OBJECTS but
		/// not UR_VIEW_BL fails the last check for invoice.
		/// </summary>
		private static bool IsVisibleTo(GlobalVars gv, GuideDef Guide)
		{
			// Without a login nothing is visible, so Build returns an empty list.
			if (gv == null || gv.UserLogin == null)
			{
				return false;
			}

			// A bAdmin user lacking UR_ADMIN_OBJECTS is treated like any other user for admin-only
			// guides.
			bool bAdminObjects = gv.UserLogin.bAdmin && gv.UserLogin.HasRight(UserSet.UR_ADMIN_OBJECTS);

			if (Guide.bAdminOnly && !bAdminObjects)
			{
				return false;
			}

			// The data set and global user set are created only for guides with this flag, and
			// again on each call. If GetGlobalUserSet returns null, this check does not hide the
			// guide.
			if (Guide.bHideForPmo)
			{
				// PMO users are not shown the timer guides.
				BaseDataSet Bds = new BaseDataSet(gv);
				UserSet GlobalSet = Bds.GetGlobalUserSet(false);
				if (GlobalSet != null && GlobalSet.LoggedInUserHasFeature(Globals.UF_PMO))
				{
					return false;
				}
			}

			// A value of 0 skips the check; otherwise the user must hold that exact right.
			if (Guide.nRequiredRight != 0 && !gv.UserLogin.HasRight(Guide.nRequiredRight))
			{
				return false;
			}

			return true;
		}
	}
}
