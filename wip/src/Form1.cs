/*
 * Runs the main window of a work-in-progress viewer. Filter choices, column layout, window
 * geometry and refresh settings are kept in the registry under a per-instance key. Each change to
 * a filter writes its value there and calls Rebuild. Rebuild runs RebuildGrid, which uses
 * SetupWipData to copy every combo selection into DisplayOptions and a fresh WipData, builds a
 * DataTable, and shows it either in DataGridView1 or, for the top-jobs group, as one
 * TopJobUserControl per row. The flags bSettingControls, bRebuilding and bSettingColumnWidths make
 * event handlers skip their work while the code itself is changing controls or widths. Form1_Shown
 * sets things up in a fixed order (version check, geometry, controls, stored columns) and then
 * starts a one-shot timer that does the first rebuild.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using wip.Properties;
using cysafen;
using st;
using Globals = cysafen.Globals;

namespace wip {
	public partial class Form1 : Form {
		public static Form1 MainForm;

		#region UI
		#region Declarations

		/// <summary>
		/// Prefixes for the collapse button text: SetupCollapseExpand uses the up arrow while
		/// SettingsPanel is visible and the down arrow while it is hidden.
		/// </summary>
		public static string GlobalDownArrow = "▼  ";
		public static string GlobalUpArrow = "▲  ";

		/// <summary>
		/// Custom window message ids that WndProc compares against m.Msg; a process that sends them
		/// must use the same numbers.
		/// </summary>
		private const int WM_QUERY_IS_RUNNING = 33968;
		private const int WM_QUERY_GET_HANDLE = 33969;
		private const int WM_REBUILD_NOW = 33970;
		private const int WM_QUERY_GET_WIP_GROUP = 34068;
		private const int WM_SET_WIP_GROUP = 34069;
		private const int WM_QUERY_IS_IN_WORK_MODE = 34168;
		/// <summary>
		/// Bit flags read from WParam of WM_QUERY_IS_IN_WORK_MODE; if any one of the four is set,
		/// WndProc gives a nonzero reply.
		/// </summary>
		private const int WM_QUERY_IS_IN_WORK_MODE_ACTIVITY = 2;
		private const int WM_QUERY_IS_IN_WORK_MODE_SIGNOUT_APP = 4;
		private const int WM_QUERY_IS_IN_WORK_MODE_SIGNOUT_APPLETS = 8;
		private const int WM_QUERY_IS_IN_WORK_MODE_START_TIMER = 16;

		/// <summary>
		/// Set by CheckMultipleInstances; sAppInstance is inserted into every registry path, so
		/// each running copy reads and writes its own settings, e.g. the second copy uses
		/// "Instance2".
		/// </summary>
		public int nAppInstances = 0;
		public string sAppInstance = "";

		/// <summary>
		/// WipData is replaced with a new object on every RebuildGrid, while DisplayOptions lives
		/// across rebuilds and holds the group, filters and column lists.
		/// </summary>
		wipdata.WipData WipData = new wipdata.WipData(Program.GlobalVars);
		wipdata.WipGridDisplayOptions DisplayOptions = new wipdata.WipGridDisplayOptions(Program.GlobalVars);
		/// <summary>
		/// Replaced by each build and by each sort; FindDataGridViewColumn and FindStGridColumn
		/// assume that DataTable column i and grid column i are the same column.
		/// </summary>
		public DataTable GridDataTable = new DataTable();

		public DataGridViewHandler DataGridViewHandler = new DataGridViewHandler();

		/// <summary>
		/// Attributes from the latest build; DataGridView1_CellFormatting passes them on for row
		/// shading.
		/// </summary>
		cysafen.DataGridViewAttributes dgva = new cysafen.DataGridViewAttributes();
		/// <summary>
		/// Collapse button text without the arrow prefix, captured in the constructor and later
		/// taken from the selected type item.
		/// </summary>
		string sCollapseExpandButtonText = "";

		/// <summary>
		/// RebuildTimer, PreiodicRebuildTimer and AnimateSearchBoxTimer are each replaced by a new
		/// Timer on restart, after the old one is stopped.
		/// </summary>
		Timer InitialRebuildTimer = new Timer();
		Timer RebuildTimer = new Timer();
		Timer PreiodicRebuildTimer = new Timer();
		Timer UpdateDateRangeTimer = new Timer();
		Timer SaveTimer = new Timer();
		Timer AnimateSearchBoxTimer = new Timer();
		DateTime LastUpdateDateRange = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
		/// <summary>
		/// Set when the periodic timer restarts; the time elapsed since then drives both the
		/// progress bar and the decision to rebuild.
		/// </summary>
		DateTime TimerStarted;
		public DayOfWeek iWS = DayOfWeek.Monday;

		/// <summary>
		/// Grid-relative point recorded when the grid context menu opens.
		/// </summary>
		Point ptLastGridClick = new Point(0, 0);

		/// <summary>
		/// True while SetupControls fills the combos, so the SelectedIndexChanged and refresh
		/// handlers return without writing the registry or rebuilding.
		/// </summary>
		bool bSettingControls = false;
		/// <summary>
		/// True while LoadColumnWidthsFromReg assigns widths, so the width-changed and mouse-up
		/// handlers do not save a half-restored layout back to the registry.
		/// </summary>
		bool bSettingColumnWidths = false;

		/// <summary>
		/// Stored by RebuildOnTimer and passed to Rebuild when RebuildTimer fires.
		/// </summary>
		public bool bRebuildOnTimerWaitCursor = false;
		/// <summary>
		/// Set only around the periodic rebuild, so Rebuild leaves the mouse cursor alone when the
		/// user did not ask for the refresh.
		/// </summary>
		bool bTimerRebuild = false;
		/// <summary>
		/// Guards RebuildGrid against re-entry, and tells the column width and mouse-up handlers to
		/// skip saving while the grid's DataSource is being replaced.
		/// </summary>
		bool bRebuilding = false;
		/// <summary>
		/// Hit test of the last column-header click; the Insert and Hide menu handlers read its
		/// ColumnIndex after the menu closes.
		/// </summary>
		private DataGridView.HitTestInfo LastClickHti = null;
		ContextMenuStrip ColumnHeaderContextMenuStrip;
		/// <summary>
		/// Point size used for the grid font and for the job-name font in the top-job controls; it
		/// is stored under "Font size" and kept at 6 or more.
		/// </summary>
		double dFontSize = 18;

		/// <summary>
		/// Row indexes inside ContentTableLayoutPanel; they match the designer, which puts the grid
		/// in row 1 and the dashboard in row 2 (row 0 holds the settings).
		/// </summary>
		int ContentTableLayoutPanel_Grid_Row = 1;
		int ContentTableLayoutPanel_Dash_Row = 2;

		/// <summary>
		/// Sort toggle state: clicking the same column again flips the direction, and clicking a
		/// different column starts over ascending.
		/// </summary>
		int idxLastSortidxColumn = -1;
		bool bSortAscending = true;
		#endregion

		#region Initialization
		public Form1() {
			InitializeComponent();
			// Captured before SetupCollapseExpand adds an arrow prefix, so the base text does not
			// pick up arrows.
			sCollapseExpandButtonText = this.CollapseExpandButton.Text;
			this.DataGridViewHandler.DataGridView = this.DataGridView1;

			// Any RebuildGrid request from the handler goes through the debounced RebuildOnTimer,
			// not a direct rebuild.
			DataGridViewHandler.RebuildGrid += DataGridViewHandler_RebuildGrid;
		}

		/// <summary>
		/// Both content rows start at 0 percent, so neither the grid nor the dashboard takes space
		/// until RebuildGrid gives 100 percent to one of them.
		/// </summary>
		private void Form1_Shown(object sender, EventArgs e) {
			SaveWindowInfoToReg();
			this.RefreshPanel.Visible = false;
			ContentTableLayoutPanel.RowStyles[ContentTableLayoutPanel_Grid_Row] = new RowStyle(SizeType.Percent, 0);
			ContentTableLayoutPanel.RowStyles[ContentTableLayoutPanel_Dash_Row] = new RowStyle(SizeType.Percent, 0);
			try {
				string sMessage = "";
				// If the version check fails, the message is shown and setup stops: the combos
				// stay unfilled and no first rebuild is scheduled.
				if (!new cysafen.VersionSet(Program.GlobalVars).CheckLatestVersionGreaterThan(15.02, ref sMessage)) {
					MessageBox.Show(sMessage);
					return;
				}
				LoadSizeAndLocationFromReg();
				SetupControls();
				LoadColumnsFromReg();
				// The first rebuild is deferred to a timer rather than run inside Shown.
				SetInitialRebuildTimer();
				if (this.RefreshCheckBox.Checked) {
					RestartRefreshFromControls();
				}
			} catch (Exception ex) {
				// Cleared here because an exception thrown inside SetupControls would otherwise
				// leave it true, and every combo handler would keep returning early.
				bSettingControls = false;
				MessageBox.Show("Form1_Shown\r\n" + ex.Message + "\r\n\r\n" + ex.StackTrace);
			}
		}

		private void Form1_FormClosing(object sender, FormClosingEventArgs e) {
			// Only geometry is saved on close; filters and columns are already written as they
			// change.
			SaveSizeAndLocationToReg();
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Every handled message returns without calling base.WndProc; all other messages go on to
		/// the default processing.
		/// </summary>
		protected override void WndProc(ref Message m) {
			switch (m.Msg) {
				case WM_QUERY_IS_RUNNING:
					m.Result = new IntPtr(111);                     // any random value lets them know we're here
					return;

				case WM_QUERY_GET_HANDLE:
					m.Result = this.Handle;							// return our window handle to the caller
					return;

				case WM_REBUILD_NOW:								// rebuild the grid now
					Rebuild();
					return;

				// A reply of 112 is given only when WParam has at least one of the four flag bits;
				// for example WParam 6 (2|4) gets 112, while WParam 1 leaves Result unchanged.
				case WM_QUERY_IS_IN_WORK_MODE:
					int iTriggers = m.WParam.ToInt32();
					if ((iTriggers & WM_QUERY_IS_IN_WORK_MODE_ACTIVITY) != 0 ||
						(iTriggers & WM_QUERY_IS_IN_WORK_MODE_SIGNOUT_APP) != 0 ||
						(iTriggers & WM_QUERY_IS_IN_WORK_MODE_SIGNOUT_APPLETS) != 0 ||
						(iTriggers & WM_QUERY_IS_IN_WORK_MODE_START_TIMER) != 0) {
						m.Result = new IntPtr(112);
					}
					return;

				case WM_QUERY_GET_WIP_GROUP:
					// Returns the WIP_GROUP value of the most recent build as an integer.
					m.Result = new IntPtr((int)WipData.nGroup);
					return;

				case WM_SET_WIP_GROUP:
					// WParam is cast to WIP_GROUP and the type combo is searched by the enum name,
					// which is the value FillTypeComboBox gives each item; the explicit Rebuild
					// afterwards runs even if the selection did not change.
					wipdata.WipData.WIP_GROUP nGroup = (wipdata.WipData.WIP_GROUP)m.WParam.ToInt32();
					Globals.FindAndSelectByValue(this.WipTypeComboBox, nGroup.ToString());
					Rebuild();
					return;
			}
			base.WndProc(ref m);
		}
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
			// F5 rebuilds from anywhere in the form; returning true keeps the key from reaching
			// the focused control.
			if (keyData == Keys.F5) {
				Rebuild();
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		#endregion

		#region Miscellaneous
		/// <summary>
		/// Counts this user's processes that carry the entry assembly's file name, with a floor of
		/// 1, and turns the count into the instance label; for example three running copies give
		/// "Instance3".
		/// </summary>
		public void CheckMultipleInstances() {
			nAppInstances = 1;
			sAppInstance = "";
			nAppInstances = Globals.CountProcessesForThisUserByName(Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location));
			nAppInstances = Math.Max(nAppInstances, 1);
			sAppInstance = "Instance" + nAppInstances.ToString();
		}

		private void SaveWindowInfoToReg() {
			// Stores the window title under the instance key.
			Globals.SetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "Window name", this.Text);
		}

		private void SaveSizeAndLocationToReg() {
			// Location and size are stored as two integers separated by one space, e.g. "120 80".
			Globals.SetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance + "\\Dialogs", "WIP Stand-alone Dlg Location", this.Location.X.ToString() + " " + this.Location.Y.ToString());
			Globals.SetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance + "\\Dialogs", "WIP Stand-alone Dlg Size", this.Size.Width.ToString() + " " + this.Size.Height.ToString());
		}

		/// <summary>
		/// Location is applied only when Globals.IsFormOnScreen accepts it; size is raised to at
		/// least 400 by 250, so a stored "300 600" becomes 400 by 600. Convert.ToInt32 throws on
		/// text that is not a number, and Form1_Shown's catch reports it.
		/// </summary>
		private void LoadSizeAndLocationFromReg() {
			string sDlgLocation = Globals.GetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance + "\\Dialogs", "WIP Stand-alone Dlg Location");
			if (sDlgLocation != null && sDlgLocation.Length > 0) {
				string[] sParts = sDlgLocation.Split(' ');
				if (sParts != null && sParts.Length > 0) {
					Point pLocation = new Point(Convert.ToInt32(sParts[0]), Convert.ToInt32(sParts[1]));
					if (Globals.IsFormOnScreen(pLocation))
						this.Location = pLocation;
				}
			}
			string sDlgSize = Globals.GetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance + "\\Dialogs", "WIP Stand-alone Dlg Size");
			if (sDlgSize != null && sDlgSize.Length > 0) {
				string[] sParts = sDlgSize.Split(' ');
				if (sParts != null && sParts.Length > 0) {
					Size sizeWindow = new Size(Convert.ToInt32(sParts[0]), Convert.ToInt32(sParts[1]));
					sizeWindow.Width = Math.Max(sizeWindow.Width, 400);
					sizeWindow.Height = Math.Max(sizeWindow.Height, 250);
					this.Size = sizeWindow;
				}
			}
		}

		/// <summary>
		/// SetWipDataGroup runs first so the registry path and default columns belong to the
		/// current type. If the display list is empty, it is seeded from
		/// WipData.InitializeGridColumns, then cleared and rebuilt from the stored slots in stored
		/// order. With no stored slots the display list stays empty. Widths are applied later by
		/// LoadColumnWidthsFromReg, once the grid is bound.
		/// </summary>
		private void LoadColumnsFromReg() {
			SetWipDataGroup();
			if (DisplayOptions == null) {
				DisplayOptions = new wipdata.WipGridDisplayOptions(Program.GlobalVars);
			}
			if (WipData == null) {
				WipData = new wipdata.WipData(Program.GlobalVars);
			}
			if (DisplayOptions.Columns == null || DisplayOptions.Columns.DisplayGridColumns == null || DisplayOptions.Columns.DisplayGridColumns.Count == 0) {
				DisplayOptions.Columns = WipData.InitializeGridColumns(DisplayOptions);
			}
			DisplayOptions.Columns.DisplayGridColumns.Clear();

			//  load each column by reg key and value
			string sGroup = "Wip Group:" + wipdata.WipData.GetGroupName((wipdata.WipData.WIP_GROUP)DisplayOptions.nWipGroup);
			// Layout key is ...\Columns\Wip Group:<group name>, with a Subview subkey appended
			// when one is stored.
			string sReg = "FenmeNex\\WIP-Standalone\\" + sAppInstance + "\\Columns\\" + sGroup;
			string sSubview = Globals.GetRegKey(sReg, "Subview");           // ok if empty - no subviews yet
			if (!string.IsNullOrEmpty(sSubview))
				sReg += "\\" + sSubview;

			// Slots are 1-based and three digits wide (ii 0 reads "COL_001", ii 41 reads
			// "COL_042"); reading stops at the first empty slot, so the slots must be contiguous.
			for (int ii = 0; ii < 1000; ii++) {
				string sCol = Globals.GetRegKey(sReg, "COL_" + (ii + 1).ToString("D3"));
				string sWid = Globals.GetRegKey(sReg, "WID_" + (ii + 1).ToString("D3"));
				if (string.IsNullOrEmpty(sCol))
					break;

				WipData.FindAndAddGridColumnByDbColumn(DisplayOptions.Columns.AllGridColumns, DisplayOptions.Columns.DisplayGridColumns, sCol);
			}
		}

		/// <summary>
		/// Writes the display columns in order into contiguous COL/WID slots, using the current
		/// grid width, or an empty width when the column is not in the grid. Slots from nSaved+1 up
		/// to 100 are then deleted, so a shorter list leaves no stale tail for LoadColumnsFromReg
		/// to read: going from 8 saved columns to 6 deletes COL_007 and COL_008 with their widths.
		/// </summary>
		private void SaveColumnsToReg() {
			SetWipDataGroup();
			if (DisplayOptions == null) {
				DisplayOptions = new wipdata.WipGridDisplayOptions(Program.GlobalVars);
			}
			if (WipData == null) {
				WipData = new wipdata.WipData(Program.GlobalVars);
			}
			string sGroup = "Wip Group:" + wipdata.WipData.GetGroupName((wipdata.WipData.WIP_GROUP)DisplayOptions.nWipGroup);
			string sReg = "FenmeNex\\WIP-Standalone\\" + sAppInstance + "\\Columns\\" + sGroup;
			string sSubview = Globals.GetRegKey(sReg, "Subview");           // ok if empty - no subviews yet
			if (!string.IsNullOrEmpty(sSubview))
				sReg += "\\" + sSubview;

			ArrayList sarColumns = new ArrayList();			// keep track so we don't save the same column twice
			int nSaved = 0;
			for (int ii = 0, nColumns = DisplayOptions.Columns.DisplayGridColumns.Count; ii < nColumns; ii++) {
				cysafen.GridColumn gc = DisplayOptions.Columns.DisplayGridColumns[ii];
				DataGridViewColumn dgvCol = FindDataGridViewColumn(gc);
				string sDbColumn = gc.sDbColumn;
				string sDisplayWidth = "";
				if (dgvCol != null)
					sDisplayWidth = dgvCol.Width.ToString();

				if (sarColumns.IndexOf(sDbColumn) < 0) {
					Globals.SetRegKey(sReg, "COL_" + ((nSaved + 1).ToString("D3")), sDbColumn);
					Globals.SetRegKey(sReg, "WID_" + ((nSaved + 1).ToString("D3")), sDisplayWidth);
					sarColumns.Add(sDbColumn);
					nSaved++;
				}
			}
			//  loop thru extra ones until done
			for (int ii = nSaved; ii < 100; ii++) {
				if (!string.IsNullOrEmpty(Globals.GetRegKey(sReg, "COL_" + (ii + 1).ToString("D3")))) {
					Globals.DeleteRegValue(sReg, "COL_" + (ii + 1).ToString("D3"));
					Globals.DeleteRegValue(sReg, "WID_" + (ii + 1).ToString("D3"));
				}
			}
		}

		/// <summary>
		/// Widths are matched by position: slot ii+1 is applied to display column ii, which lines
		/// up when the list was loaded from the same slots. Stored values below 4 leave the grid
		/// width as is, except for four header texts that get fixed fallback widths.
		/// bSettingColumnWidths is raised for the duration so DataGridView1_ColumnWidthChanged does
		/// not save each assignment.
		/// </summary>
		private void LoadColumnWidthsFromReg() {
			if (DisplayOptions == null) {
				DisplayOptions = new wipdata.WipGridDisplayOptions(Program.GlobalVars);
			}
			if (WipData == null) {
				WipData = new wipdata.WipData(Program.GlobalVars);
			}
			//  load each column by reg key and value
			string sGroup = "Wip Group:" + wipdata.WipData.GetGroupName((wipdata.WipData.WIP_GROUP)DisplayOptions.nWipGroup);
			string sReg = "FenmeNex\\WIP-Standalone\\" + sAppInstance + "\\Columns\\" + sGroup;
			string sSubview = Globals.GetRegKey(sReg, "Subview");           // ok if empty - no subviews yet
			if (!string.IsNullOrEmpty(sSubview))
				sReg += "\\" + sSubview;

			bSettingColumnWidths = true;
			for (int ii = 0, nColumns = DisplayOptions.Columns.DisplayGridColumns.Count; ii < nColumns; ii++) {
				cysafen.GridColumn gc = DisplayOptions.Columns.DisplayGridColumns[ii];
				DataGridViewColumn dgvCol = FindDataGridViewColumn(gc);
				if (dgvCol != null) {
					string sCol = Globals.GetRegKey(sReg, "COL_" + (ii + 1).ToString("D3"));
					int iWid = Globals.StringToLong(Globals.GetRegKey(sReg, "WID_" + (ii + 1).ToString("D3")));
					if (iWid >= 4) {
						dgvCol.Width = iWid;
					} else {
						if (dgvCol.HeaderText == "Job") dgvCol.Width = 350;
						else if (dgvCol.HeaderText == "Employee") dgvCol.Width = 350;
						else if (dgvCol.HeaderText == "Last activity") dgvCol.Width = 300;
						else if (dgvCol.HeaderText == "Actual hrs") dgvCol.Width = 150;
					}
				}
			}
			bSettingColumnWidths = false;
		}

		/// <summary>
		/// Searches the DataTable columns for one whose attached GridColumn has the same db column
		/// name (compared without case), and returns the grid column at that DataTable index.
		/// Returns null when there is no match or the index is beyond the grid's column count.
		/// </summary>
		public DataGridViewColumn FindDataGridViewColumn(cysafen.GridColumn FindGridColumn) {
			if (WipData == null) {
				return null;
			}
			if (FindGridColumn == null) {
				return null;
			}
			foreach (DataColumn dtCol in GridDataTable.Columns) {
				cysafen.GridColumn gcFound = wipdata.WipData.GetDataTableGridColumn(dtCol);
				if (gcFound != null && string.Compare(gcFound.sDbColumn, FindGridColumn.sDbColumn, true) == 0) {
					int idxColumn = GridDataTable.Columns.IndexOf(dtCol);
					if (idxColumn >= 0 && idxColumn < this.DataGridView1.ColumnCount) {
						return DataGridView1.Columns[idxColumn];
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Maps the type combo's value (an enum name) to a group and keeps DisplayOptions.nWipGroup
		/// and WipData.nGroup equal; any other string, including "" when nothing is selected, falls
		/// back to WIP_GROUP_PROJ.
		/// </summary>
		private void SetWipDataGroup() {
			string sType = GetSelectedType();
			if (string.Compare(sType, wipdata.WipData.WIP_GROUP.WIP_GROUP_EMPL.ToString(), true) == 0) {
				DisplayOptions.nWipGroup = (int)wipdata.WipData.WIP_GROUP.WIP_GROUP_EMPL;
				WipData.nGroup = wipdata.WipData.WIP_GROUP.WIP_GROUP_EMPL;
			} else if (string.Compare(sType, wipdata.WipData.WIP_GROUP.WIP_GROUP_EMPR.ToString(), true) == 0) {
				DisplayOptions.nWipGroup = (int)wipdata.WipData.WIP_GROUP.WIP_GROUP_EMPR;
				WipData.nGroup = wipdata.WipData.WIP_GROUP.WIP_GROUP_EMPR;
			} else if (string.Compare(sType, wipdata.WipData.WIP_GROUP.WIP_GROUP_TOPJ.ToString(), true) == 0) {
				DisplayOptions.nWipGroup = (int)wipdata.WipData.WIP_GROUP.WIP_GROUP_TOPJ;
				WipData.nGroup = wipdata.WipData.WIP_GROUP.WIP_GROUP_TOPJ;
			} else if (string.Compare(sType, wipdata.WipData.WIP_GROUP.WIP_GROUP_ASSY.ToString(), true) == 0) {
				DisplayOptions.nWipGroup = (int)wipdata.WipData.WIP_GROUP.WIP_GROUP_ASSY;
				WipData.nGroup = wipdata.WipData.WIP_GROUP.WIP_GROUP_ASSY;
			} else if (string.Compare(sType, wipdata.WipData.WIP_GROUP.WIP_GROUP_SOON.ToString(), true) == 0) {
				DisplayOptions.nWipGroup = (int)wipdata.WipData.WIP_GROUP.WIP_GROUP_SOON;
				WipData.nGroup = wipdata.WipData.WIP_GROUP.WIP_GROUP_SOON;
			} else {
				DisplayOptions.nWipGroup = (int)wipdata.WipData.WIP_GROUP.WIP_GROUP_PROJ;
				WipData.nGroup = wipdata.WipData.WIP_GROUP.WIP_GROUP_PROJ;
			}
		}
		#endregion

		#region Rebuilding
		private void Rebuild(bool bWaitCursor = false) {
			Cursor OldCursor = null;
			// The periodic refresh sets bTimerRebuild, so a background rebuild does not show the
			// wait cursor.
			if (!bTimerRebuild) {
				OldCursor = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;
			}
			// Drawing is suspended around the whole rebuild so the many grid and layout changes
			// are painted once.
			DrawingControl.SuspendDrawing(this);
			RebuildGrid();
			DrawingControl.ResumeDrawing(this);
			if (OldCursor != null)
				Cursor.Current = OldCursor;
		}

		/// <summary>
		/// The connection string is copied before PrepDatabase. Filters are cleared and then set
		/// again from the current combos, so a filter that is now empty does not keep its earlier
		/// value. The three field-name combos are converted to enum fields. The stored "Top jobs"
		/// count is used only when it is between 1 and 999. Exceptions are shown and swallowed, and
		/// RebuildGrid goes on with whatever state was set.
		/// </summary>
		private void SetupWipData() {
			try {
				wipdata.WipData.sSQLConnect = Program.DatabaseConnection.sSQLConnect;
				WipData.PrepDatabase();
				string sArtificialRange = GetSelectedDateRange();
				string sUserId = GetSelectedUserId();
				string sProjectId = GetSelectedProjectId();
				string sTimerField = GetSelectedFilterTimerValue();

				DisplayOptions.ClearFilters();
				DisplayOptions.SetFilterValue("Date range", sArtificialRange);
				DisplayOptions.SetFilterValue("Users", sUserId);
				DisplayOptions.SetFilterValue("Projects", sProjectId);
				DisplayOptions.SetFilterValue("Timer", sTimerField);


				SetWipDataGroup();
				string sType = GetSelectedType();
				string sProjectFieldName = GetSelectedProject();
				string sDeptFieldName = GetSelectedDept();
				string sStatusFieldName = GetSelectedStatus();
				SetWipDataGroup();
				WipData.nJobField = wipdata.WipData.GetProjectFieldFromName(sProjectFieldName);
				WipData.nDeptField = wipdata.WipData.GetDeptFieldFromName(sDeptFieldName);
				WipData.nStatusField = wipdata.WipData.GetStatusFieldFromName(sStatusFieldName);

				int nTopJobs = Globals.StringToLong(Globals.GetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "Top jobs"));
				if (nTopJobs > 0 && nTopJobs < 1000)
					WipData.nTopJobs = nTopJobs;

			} catch (Exception ex) {
				MessageBox.Show(ex.Message + "\r\n\r\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Non-reentrant through bRebuilding. Builds a fresh WipData, fills it through
		/// SetupWipData, and gets the table from BuildGridDataTable. Every group except TOPJ is
		/// shown in the grid; TOPJ is shown in the dashboard panel. Because the catch takes every
		/// exception, bRebuilding is always cleared at the end, and a failed build does not block
		/// later ones.
		/// </summary>
		private void RebuildGrid() {
			if (bRebuilding) {
				return;
			}
			bRebuilding = true;
			try {
				WipData = new wipdata.WipData(Program.GlobalVars);
				if (DisplayOptions == null) {
					DisplayOptions = new wipdata.WipGridDisplayOptions(Program.GlobalVars);
				}
				WipData.nGroup = (wipdata.WipData.WIP_GROUP)DisplayOptions.nWipGroup;
				this.SetupWipData();
				string sUserMessage = "";
				GridDataTable = WipData.BuildGridDataTable(DisplayOptions, out sUserMessage);
				dgva = WipData.DataGridViewAttributes;
				if (WipData.nGroup != wipdata.WipData.WIP_GROUP.WIP_GROUP_TOPJ) {
					// Gives the grid row all the space and collapses the dashboard row; the
					// top-jobs branch does the reverse.
					ContentTableLayoutPanel.RowStyles[ContentTableLayoutPanel_Grid_Row] = new RowStyle(SizeType.Percent, 100);
					ContentTableLayoutPanel.RowStyles[ContentTableLayoutPanel_Dash_Row] = new RowStyle(SizeType.Percent, 0);
					this.DataGridView1.DataSource = null;
					this.DataGridView1.DataSource = WipData.TableResults;
					this.DataGridView1.AutoGenerateColumns = true;
					this.DataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
					this.DataGridView1.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
					this.DataGridView1.AllowUserToResizeColumns = true;
					this.DataGridView1.AllowUserToOrderColumns = true;
					this.DataGridView1.AllowUserToAddRows = false;
					this.DataGridView1.ReadOnly = true;
					this.DataGridView1.Font = new Font("Arial", (float)dFontSize);
					this.DataGridView1.Visible = true;
					this.DashboardTableLayoutPanel.Visible = false;

					this.DataGridView1.Dock = DockStyle.Fill;

					// Column hiding and attributes must run after binding, and widths last,
					// because FindDataGridViewColumn needs the generated grid columns to exist.
					DataGridViewHandler.HideGroupColumns(dgva);
					DataGridViewHandler.SetGridColumnAttributes(GridDataTable, dgva, DisplayOptions.Columns);
					LoadColumnWidthsFromReg();
				} else {
					if (WipData.nGroup == wipdata.WipData.WIP_GROUP.WIP_GROUP_TOPJ) {
						ContentTableLayoutPanel.RowStyles[ContentTableLayoutPanel_Grid_Row] = new RowStyle(SizeType.Percent, 0);
						ContentTableLayoutPanel.RowStyles[ContentTableLayoutPanel_Dash_Row] = new RowStyle(SizeType.Percent, 100);
						DataGridView1.Visible = false;
						DashboardTableLayoutPanel.Visible = true;

						DashboardTableLayoutPanel.Dock = DockStyle.Fill;

						RebuildTopJobsGrid();
					}
				}
			} catch (Exception ex) {
				MessageBox.Show(ex.Message + "\r\n\r\n" + ex.StackTrace);
			}
			SetGridColumnWidths();
			bRebuilding = false;
		}



		/// <summary>
		/// Creates one TopJobUserControl per result row, each in its own dashboard row. Row heights
		/// use integer division, so 3 rows get 33 percent each; with no rows the loop never runs
		/// and no division takes place.
		/// </summary>
		private void RebuildTopJobsGrid() {
			DashboardTableLayoutPanel.RowCount = WipData.TableResults.Rows.Count;
			DashboardTableLayoutPanel.ColumnCount = 1;
			DashboardTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			DashboardTableLayoutPanel.RowStyles.Clear();
			int ii = 0;
			// Controls are copied to an array before Clear and then disposed, so disposing never
			// touches the collection while it is being enumerated.
			Control[] OldControls = DashboardTableLayoutPanel.Controls.Cast<Control>().ToArray();
			DashboardTableLayoutPanel.Controls.Clear();
			foreach (Control OldControl in OldControls) {
				OldControl.Dispose();
			}
			foreach (DataRow dr in WipData.TableResults.Rows) {
				TopJobUserControl tju = new TopJobUserControl();
				tju.Dock = DockStyle.Fill;
				tju.fJobNameFontSize = (float)dFontSize;
				tju.DataBind(this.WipData, dr);
				DashboardTableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100 / WipData.TableResults.Rows.Count));
				DashboardTableLayoutPanel.Controls.Add(tju, 0, ii);
				ii++;
			}
			
		}

		/// <summary>
		/// Applies the build's attributes by grid column index. ColAlign is keyed by the index as a
		/// string and gives right alignment. Splitter columns become 4 pixel, unlabeled,
		/// non-resizable blue bars, and ellipsis columns start at 60 pixels. Group columns are
		/// hidden by name at the end. It runs after every header-click sort, because rebinding
		/// regenerates the columns.
		/// </summary>
		private void SetGridColumnAttributes() {
			for (int ii = 0; ii < this.DataGridView1.Columns.Count; ii++) {
				string sNumColumn = ii.ToString();
				string sHeader = this.DataGridView1.Columns[ii].HeaderText;
				if (WipData.DataGridViewAttributes.ColAlign.ContainsKey(sNumColumn)) {
					this.DataGridView1.Columns[ii].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
				}
				if (WipData.DataGridViewAttributes.FrozenColumns.IndexOf(ii) >= 0) {
					this.DataGridView1.Columns[ii].Frozen = true;
				}
				if (WipData.DataGridViewAttributes.SplitterColumns.IndexOf(ii) >= 0) {
					this.DataGridView1.Columns[ii].HeaderText = "";
					this.DataGridView1.Columns[ii].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
					this.DataGridView1.Columns[ii].Width = 4;
					this.DataGridView1.Columns[ii].Resizable = DataGridViewTriState.False;
					this.DataGridView1.Columns[ii].HeaderCell.Style.BackColor = Color.Blue;
					this.DataGridView1.Columns[ii].DefaultCellStyle.BackColor = Color.Blue;
				}
				if (WipData.DataGridViewAttributes.EllipsisColumns.IndexOf(ii) >= 0) {
					this.DataGridView1.Columns[ii].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
					this.DataGridView1.Columns[ii].Width = 60;
					this.DataGridView1.Columns[ii].Resizable = DataGridViewTriState.True;
				}

			}

			HideGroupColumns(this.DataGridView1, WipData.DataGridViewAttributes);
		}

		/// <summary>
		/// Hides each column named in HiddenColumns; HideColumn skips names the grid lookup does
		/// not return.
		/// </summary>
		public static void HideGroupColumns(DataGridView DataGridView, cysafen.DataGridViewAttributes dgva) {
			foreach (string sColumn in dgva.HiddenColumns) {
				HideColumn(DataGridView, sColumn);
			}
		}

		static private void HideColumn(DataGridView DataGridView, string sColumn) {
			DataGridViewColumn colFound = DataGridView.Columns[sColumn];
			if (colFound != null) {
				colFound.Visible = false;
			}
		}

		private void SetGridColumnWidths() {
		}

		/// <summary>
		/// For each row: wide rows get 30 pixels and bold 12 point; splitter rows get 4 pixels in
		/// blue. ShadedRows is keyed by the row index string and ShadedCells by "row,col" (e.g.
		/// "3,5"), both holding ARGB integers. The row shade is applied after the cell shade, so in
		/// a shaded row it overrides individual cell colors in every column except the splitter
		/// columns, which stay blue.
		/// </summary>
		private void SetGridRowAttributes() {
			for (int ii = 0; ii < this.DataGridView1.Rows.Count; ii++) {
				if (WipData.DataGridViewAttributes.WideRows.IndexOf(ii) >= 0) {
					this.DataGridView1.Rows[ii].Height = 30;
					this.DataGridView1.Rows[ii].DefaultCellStyle.Font = new Font(Control.DefaultFont.FontFamily, 12, FontStyle.Bold);
				}
				if (WipData.DataGridViewAttributes.FrozenRows.IndexOf(ii) >= 0) {
					this.DataGridView1.Rows[ii].Frozen = true;
				}
				if (WipData.DataGridViewAttributes.SplitterRows.IndexOf(ii) >= 0) {
					this.DataGridView1.Rows[ii].Height = 4;
					this.DataGridView1.Rows[ii].Resizable = DataGridViewTriState.False;
					this.DataGridView1.Rows[ii].DefaultCellStyle.BackColor = Color.Blue;
				}
				// pink/gray shaded row
				bool bShaded = false;
				Color ColorDefaultShade = Color.LightGray;
				if (WipData.DataGridViewAttributes.ShadedRows.ContainsKey(ii.ToString())) {
					bShaded = true;
					ColorDefaultShade = Color.FromArgb((int)WipData.DataGridViewAttributes.ShadedRows[ii.ToString()]);
				}
				// individual cell shaded
				for (int jj = 0; jj < this.DataGridView1.Rows[ii].Cells.Count; jj++) {
					string sCell = ii.ToString() + "," + jj.ToString();
					if (WipData.DataGridViewAttributes.ShadedCells.ContainsKey(sCell)) {
						this.DataGridView1.Rows[ii].Cells[jj].Style.BackColor = Color.FromArgb((int)WipData.DataGridViewAttributes.ShadedCells[sCell]);
					}
					// separator blue cell
					bool bBlue = WipData.DataGridViewAttributes.SplitterColumns.IndexOf(jj) >= 0;
					if (bShaded && !bBlue) {
						this.DataGridView1.Rows[ii].Cells[jj].Style.BackColor = ColorDefaultShade;
					}
				}
			}
		}
		private void SetGridRowLevels() {
		}
		#endregion

		#region Control Setup
		/// <summary>
		/// bSettingControls wraps the whole fill so the combo handlers stay quiet. The type combo
		/// is filled before the date range combo, because FillDateRangeComboBox offers forward or
		/// backward ranges depending on the selected type. SetupCollapseExpand comes last because
		/// its button text and summary label read the type, user and date selections.
		/// </summary>
		private void SetupControls() {
			bSettingControls = true;
			SetupDatabaseLabel();
			SetupRefresh();
			SetupVersionAndCopyright();
			string sFontSize = Globals.GetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "Font size");
			if (!string.IsNullOrEmpty(sFontSize)) {
				dFontSize = Globals.StringToDouble(sFontSize);
			}
			dFontSize = Math.Max(dFontSize, 6);

			FillTypeComboBox();

			FillUserFilterComboBox();
			FillProjectFilterComboBox();
			FillDateRangeComboBox();
			FillTimerFilterComboBox();
			FillProjectFieldComboBox();
			FillDeptFieldComboBox();
			FillStatusFieldComboBox();

			SetupCollapseExpand();
			bSettingControls = false;
		}

		private void FillTypeComboBox() {
			this.WipTypeComboBox.Items.Clear();
			// Item values are enum names; SetWipDataGroup and the WM_SET_WIP_GROUP handler compare
			// against them.
			this.WipTypeComboBox.Items.Add(new ComboBoxItem("Work In Progress", wipdata.WipData.WIP_GROUP.WIP_GROUP_PROJ.ToString(), wip.Properties.Resources.project, 0));
			this.WipTypeComboBox.Items.Add(new ComboBoxItem("Employee Status", wipdata.WipData.WIP_GROUP.WIP_GROUP_EMPL.ToString(), wip.Properties.Resources.group, 0));
			this.WipTypeComboBox.Items.Add(new ComboBoxItem("Employees on Jobs", wipdata.WipData.WIP_GROUP.WIP_GROUP_EMPR.ToString(), wip.Properties.Resources.group, 0));
			this.WipTypeComboBox.Items.Add(new ComboBoxItem("Top Jobs", wipdata.WipData.WIP_GROUP.WIP_GROUP_TOPJ.ToString(), wip.Properties.Resources.project, 0));
			this.WipTypeComboBox.Items.Add(new ComboBoxItem("Assembly Lines", wipdata.WipData.WIP_GROUP.WIP_GROUP_ASSY.ToString(), wip.Properties.Resources.assyline, 0));
			this.WipTypeComboBox.Items.Add(new ComboBoxItem("Upcoming jobs", wipdata.WipData.WIP_GROUP.WIP_GROUP_SOON.ToString(), wip.Properties.Resources.project, 0));

			string sSavedType = Globals.GetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "Type");
			// Index 0 is selected before FindAndSelectByValue looks for the stored type.
			this.WipTypeComboBox.SelectedIndex = 0;
			Globals.FindAndSelectByValue(this.WipTypeComboBox, sSavedType);
		}

		private void FillUserFilterComboBox() {
			this.UserFilterComboBox.Items.Clear();
			cysafen.UserSet UserSet = new cysafen.UserSet(Program.GlobalVars);
			UserSet.Fill();
			Globals.FillUserDropDown(UserSet, this.UserFilterComboBox);

			string sUserId = Globals.GetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "UserId");
			// A stored user id that QueryById reports as 0 is cleared both here and in the
			// registry.
			if (sUserId != null && sUserId.Length > 0 && new cysafen.UserSet(Program.GlobalVars).QueryById(sUserId) == 0) {
				// reset the user if it doesn't exist - may have been deleted
				sUserId = "";
				Globals.SetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "UserId", "");
			}

			// no point in fiddling too much with the large users list - default to the first user selected
			if (sUserId == null || sUserId.Length == 0) {
				this.UserFilterComboBox.SelectedIndex = 0;
			}


			Globals.FindAndSelectByValue(this.UserFilterComboBox, sUserId);
		}

		private void FillProjectFilterComboBox() {
			// DataSource is cleared before Items.Clear, because WinForms does not allow the Items
			// collection to change while it is data-bound.
			this.ProjectFilterComboBox.DataSource = null;
			this.ProjectFilterComboBox.Items.Clear();
			cysafen.BaseDataSet BaseDataSet = new cysafen.BaseDataSet(Program.GlobalVars);
			cysafen.ProjectSet ProjectSet = BaseDataSet.GetGlobalProjectSet(true);
			System.ComponentModel.TypeConverter.StandardValuesCollection sList = ProjectSet.GetPropertyComboBoxListChoices("", true, false);
			this.ProjectFilterComboBox.DataSource = new System.Collections.ArrayList(sList);
			string sProjectId = Globals.GetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "ProjectId");
			if (!string.IsNullOrEmpty(sProjectId) &&
				this.ProjectFilterComboBox.Items != null && this.ProjectFilterComboBox.Items.Count > 0) {
				this.ProjectFilterComboBox.SelectedIndex = 0;
			}
			Globals.FindAndSelectByValue(this.ProjectFilterComboBox, sProjectId);

		}
		private void FillDateRangeComboBox() {
			this.DateRangeComboBox.Items.Clear();
			// The upcoming-jobs group lists forward ranges and every other group lists backward
			// ranges; each item's value equals its text and becomes the "Date range" filter.
			if (string.Compare(GetSelectedType(), wipdata.WipData.WIP_GROUP.WIP_GROUP_SOON.ToString(), true) == 0) {
				this.DateRangeComboBox.Items.Add(new ComboBoxItem("Today", "Today", new Bitmap(wip.Properties.Resources.calendar), 0));
				this.DateRangeComboBox.Items.Add(new ComboBoxItem("Next 3 days", "Next 3 days", new Bitmap(wip.Properties.Resources.calendar), 0));
				this.DateRangeComboBox.Items.Add(new ComboBoxItem("Next 7 days", "Next 7 days", new Bitmap(wip.Properties.Resources.calendar), 0));
				this.DateRangeComboBox.Items.Add(new ComboBoxItem("Next 14 days", "Next 14 days", new Bitmap(wip.Properties.Resources.calendar), 0));
				this.DateRangeComboBox.Items.Add(new ComboBoxItem("Next 30 days", "Next 30 days", new Bitmap(wip.Properties.Resources.calendar), 0));
			} else {
				this.DateRangeComboBox.Items.Add(new ComboBoxItem("Today", "Today", new Bitmap(wip.Properties.Resources.calendar), 0));
				this.DateRangeComboBox.Items.Add(new ComboBoxItem("Yesterday", "Yesterday", new Bitmap(wip.Properties.Resources.calendar), 0));
				this.DateRangeComboBox.Items.Add(new ComboBoxItem("Last 3 days", "Last 3 days", new Bitmap(wip.Properties.Resources.calendar), 0));
				this.DateRangeComboBox.Items.Add(new ComboBoxItem("Last 7 days", "Last 7 days", new Bitmap(wip.Properties.Resources.calendar), 0));
				this.DateRangeComboBox.Items.Add(new ComboBoxItem("Last 14 days", "Last 14 days", new Bitmap(wip.Properties.Resources.calendar), 0));
				this.DateRangeComboBox.Items.Add(new ComboBoxItem("Last 30 days", "Last 30 days", new Bitmap(wip.Properties.Resources.calendar), 0));
			}

			string sDateRange = Globals.GetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "Date range"); 
			if (string.IsNullOrEmpty(sDateRange)) {
				sDateRange = "Today";
			}
			// A stored range missing from the current list (e.g. "Last 7 days" after switching to
			// Upcoming jobs) falls back to "Today".
			if (Globals.FindAndSelectByValue(this.DateRangeComboBox, sDateRange) < 0) {
				Globals.FindAndSelectByValue(this.DateRangeComboBox, "Today");
			}
		}

		private void FillTimerFilterComboBox() {
			// The timer list is bound as a DataSource, so GetSelectedFilterTimerValue reads its
			// items with an as-cast to TreeListItem.
			List<cysafen.TreeListItem> TreeList = new cysafen.TaskSet(Program.GlobalVars).BuildTimerFilterTreeList(null);
			this.TimerFilterComboBox.DataSource = new System.Collections.ArrayList(TreeList);

			string sTimer = Globals.GetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "Timer");
			Globals.FindAndSelectByValue(this.TimerFilterComboBox, sTimer);
		}

		/// <summary>
		/// Adds one item per WIP_PROJ_FIELD value, with the field name as both text and value; with
		/// nothing stored, the name of the enum's default value is selected. The department and
		/// status fills below follow the same pattern.
		/// </summary>
		private void FillProjectFieldComboBox() {
			this.ProjectComboBox.Items.Clear();
			Array ProjectFields = Enum.GetValues(typeof(wipdata.WipData.WIP_PROJ_FIELD));
			for (int ii = 0; ii < ProjectFields.Length; ii++) {
				string sProjectField = wipdata.WipData.GetProjectFieldName((wipdata.WipData.WIP_PROJ_FIELD)ProjectFields.GetValue(ii));
				this.ProjectComboBox.Items.Add(new ComboBoxItem(sProjectField, sProjectField, new Bitmap(wip.Properties.Resources.project), 0));
			}
			string sProject = Globals.GetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "Project field");
			if (string.IsNullOrEmpty(sProject)) {
				sProject = wipdata.WipData.GetProjectFieldName(default(wipdata.WipData.WIP_PROJ_FIELD));
			}
			Globals.FindAndSelectByValue(this.ProjectComboBox, sProject);
		}

		private void FillDeptFieldComboBox() {
			this.DeptComboBox.Items.Clear();
			Array DeptFields = Enum.GetValues(typeof(wipdata.WipData.WIP_DEPT_FIELD));
			for (int ii = 0; ii < DeptFields.Length; ii++) {
				string sDeptField = wipdata.WipData.GetDeptFieldName((wipdata.WipData.WIP_DEPT_FIELD)DeptFields.GetValue(ii));
				this.DeptComboBox.Items.Add(new ComboBoxItem(sDeptField, sDeptField, new Bitmap(wip.Properties.Resources.group), 0));
			}
			string sDept = Globals.GetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "Department field");
			if (string.IsNullOrEmpty(sDept)) {
				sDept = wipdata.WipData.GetDeptFieldName(default(wipdata.WipData.WIP_DEPT_FIELD));
			}
			Globals.FindAndSelectByValue(this.DeptComboBox, sDept);
		}

		private void FillStatusFieldComboBox() {
			this.StatusComboBox.Items.Clear();
			Array StatusFields = Enum.GetValues(typeof(wipdata.WipData.WIP_STAT_FIELD));
			for (int ii = 0; ii < StatusFields.Length; ii++) {
				string sStatusField = wipdata.WipData.GetStatusFieldName((wipdata.WipData.WIP_STAT_FIELD)StatusFields.GetValue(ii));
				this.StatusComboBox.Items.Add(new ComboBoxItem(sStatusField, sStatusField, new Bitmap(wip.Properties.Resources.grid), 0));
			}
			string sStatus = Globals.GetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "Status field");
			if (string.IsNullOrEmpty(sStatus)) {
				sStatus = wipdata.WipData.GetStatusFieldName(default(wipdata.WipData.WIP_STAT_FIELD));
			}
			Globals.FindAndSelectByValue(this.StatusComboBox, sStatus);
		}


		/// <summary>
		/// The panel is shown by default when nothing is stored. The button text is the arrow
		/// followed by the selected type item's text, e.g. "▲  " plus that text while the panel is
		/// open.
		/// </summary>
		private void SetupCollapseExpand() {
			string sShowSettingsPanel = Globals.GetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "Show settings panel");
			if (sShowSettingsPanel == null || sShowSettingsPanel.Length == 0) {
				sShowSettingsPanel = "1";           // default to showing the panel so user can learn it's there to refresh
			}
			bool bShowPanel = Globals.StringToBool(sShowSettingsPanel);
			this.SettingsPanel.Visible = bShowPanel;
			CollapseExpandButton.Dock = DockStyle.Fill;
			string sUporDown = this.SettingsPanel.Visible ? GlobalUpArrow : GlobalDownArrow;
			if (WipTypeComboBox.SelectedItem != null && !String.IsNullOrEmpty(WipTypeComboBox.SelectedItem.ToString())) {
				sCollapseExpandButtonText = WipTypeComboBox.SelectedItem.ToString();
			}
			this.CollapseExpandButton.Text = sUporDown + sCollapseExpandButtonText;
			SetupSettingsBtnLabel();
		}

		/// <summary>
		/// The summary label is shown only while the settings panel is collapsed. The search box
		/// sits left of the search button and is centered vertically; the label sits left of the
		/// box, with its width set to the measured text plus 10. This runs on every animation tick,
		/// so the label follows the box as it grows.
		/// </summary>
		private void SetupSettingsBtnLabel() {
			Label SettingsBtnLabel = GetSettingsBtnLabel();
			if (SettingsBtnLabel != null) {
				SettingsBtnLabel.Visible = !SettingsPanel.Visible;
				SettingsBtnLabel.Text = GetSettingsBtnLabelText();
				Button SearchButton = GetSearchButton();
				TextBox SearchBox = GetSearchBox();
				if (SearchBox != null && SearchButton != null) {
					SearchBox.Bounds = new Rectangle(SearchButton.Left - SearchBox.Width - 4, (CollapseExpandButton.Height - SearchBox.Height) / 2, SearchBox.Width, SearchBox.Height);
					if (SettingsBtnLabel.Visible)
						SettingsBtnLabel.Bounds = new Rectangle(SearchBox.Left - SettingsBtnLabel.Width, SettingsBtnLabel.Bounds.Top, TextRenderer.MeasureText(SettingsBtnLabel.Text, SettingsBtnLabel.Font).Width + 10, SettingsBtnLabel.Height);
				}
			}
		}
		/// <summary>
		/// On the first call, creates three children inside the collapse button: a search button
		/// docked right, a zero-width search box, and the summary label. Later calls find the label
		/// by name. Clicking the label forwards a click to the collapse button, so it toggles the
		/// panel too.
		/// </summary>
		private Label GetSettingsBtnLabel() {
			Label SettingsBtnLabel = null;
			Control[] ctrls = this.CollapseExpandButton.Controls.Find("SettingsBtnLabel", true);
			if (ctrls == null || ctrls.Length == 0) {
				//SearchButton
				Button SearchButton = new Button();
				SearchButton.Name = "SearchButton";
				SearchButton.Text = "";
				SearchButton.Image = wip.Properties.Resources.search;
				SearchButton.Width = CollapseExpandButton.Height;
				SearchButton.Height = CollapseExpandButton.Height;
				SearchButton.FlatAppearance.BorderSize = 0;
				SearchButton.Dock = DockStyle.Right;
				SearchButton.Click += SearchButton_Click;
				this.CollapseExpandButton.Controls.Add(SearchButton);

				//SearchBox
				TextBox SearchBox = new TextBox();
				SearchBox.Name = "SearchBox";
				SearchBox.Width = 0;
				SearchBox.BorderStyle = BorderStyle.None;
				SearchBox.Font = new Font("Arial", 10);
				SearchBox.TextChanged += SearchBox_TextChanged;
				SearchBox.LostFocus += SearchBox_LostFocus;
				this.CollapseExpandButton.Controls.Add(SearchBox);

				//SettingsBtnLabel
				SettingsBtnLabel = new Label();
				SettingsBtnLabel.Name = "SettingsBtnLabel";
				SettingsBtnLabel.Text = this.GetSettingsBtnLabelText();
				SettingsBtnLabel.Font = new Font(SettingsBtnLabel.Font.FontFamily, 8);
				SettingsBtnLabel.Width = 200;
				SettingsBtnLabel.Height = CollapseExpandButton.Height;
				SettingsBtnLabel.UseMnemonic = false;
				SettingsBtnLabel.TextAlign = ContentAlignment.MiddleRight;
				SettingsBtnLabel.ForeColor = Color.Black;
				SettingsBtnLabel.BackColor = Color.Transparent;
				SettingsBtnLabel.Click += (sender, args) => { InvokeOnClick(CollapseExpandButton, args); };
				this.CollapseExpandButton.Controls.Add(SettingsBtnLabel);
			} else {
				SettingsBtnLabel = (Label)ctrls[0];
			}
			return SettingsBtnLabel;
		}

		/// <summary>
		/// Builds "&lt;user name&gt;, &lt;date range&gt;" from the current selections, filling a
		/// full UserSet on each call.
		/// </summary>
		private string GetSettingsBtnLabelText() {
			cysafen.UserSet UserSet = new cysafen.UserSet(Program.GlobalVars);
			UserSet.Fill();
			string sSettingsSummary = "";
			string sUserId = GetSelectedUserId();
			string sDateRange = GetSelectedDateRange();
			string sUserName = UserSet.GetValue(sUserId, "User");
			sSettingsSummary += sUserName + ", " + sDateRange;
			return sSettingsSummary;
		}

		private void SearchBox_TextChanged(object sender, EventArgs e) {
			if (sender == null) {
				return;
			}
			if (!(sender is TextBox)) {
				return;
			}
			TextBox SearchBox = (TextBox)sender;
			string sText = SearchBox.Text;
			// Search applies only to the grid; when the top-jobs dashboard is showing, typing does
			// nothing.
			if (DataGridView1.Visible) {
				SearchAndSelectGrid(sText);
			}
		}

		/// <summary>
		/// Switches to full-row selection. Each row is deselected, then selected again if any
		/// cell's text contains the search text, ignoring case (e.g. "ab" matches "Lab"). Empty
		/// text leaves every row deselected.
		/// </summary>
		private void SearchAndSelectGrid(string sText) {
			this.DataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this.DataGridView1.DefaultCellStyle.SelectionBackColor = Color.Black;
			this.DataGridView1.DefaultCellStyle.SelectionForeColor = Color.Yellow;
			try {
				foreach (DataGridViewRow row in DataGridView1.Rows) {
					row.Selected = false;
					foreach (DataGridViewCell cell in row.Cells) {
						if (cell != null) {
							if (cell.Value != null) {
								if (sText.Length > 0) {
									if (cell.Value.ToString().ToLower().IndexOf(sText.ToLower()) >= 0) {
										row.Selected = true;
										break;
									}
								}
							}
						}
					}
				}
			} catch (Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Looks up the search button by name among the collapse button's children, which
		/// GetSettingsBtnLabel creates.
		/// </summary>
		private Button GetSearchButton() {
			Control[] ctrls = this.CollapseExpandButton.Controls.Find("SearchButton", true);
			if (ctrls == null) {
				Label Dummy = GetSettingsBtnLabel();
				ctrls = this.CollapseExpandButton.Controls.Find("SearchButton", true);
			}
			if (ctrls != null) {
				return (Button)ctrls[0];
			}
			return null;
		}

		private TextBox GetSearchBox() {
			Control[] ctrls = this.CollapseExpandButton.Controls.Find("SearchBox", true);
			if (ctrls == null) {
				Label Dummy = GetSettingsBtnLabel();
				ctrls = this.CollapseExpandButton.Controls.Find("SearchBox", true);
			}
			if (ctrls != null) {
				return (TextBox)ctrls[0];
			}
			return null;
		}

		/// <summary>
		/// Opening widens the box and focuses it; SearchBox_LostFocus shrinks it again.
		/// </summary>
		private void SearchButton_Click(object sender, EventArgs e) {
			TextBox SearchBox = GetSearchBox();
			if (SearchBox == null) {
				return;
			}
			ShowHideSearchBox(true);
			SearchBox.Focus();
		}

		private void SearchBox_LostFocus(object sender, EventArgs e) {
			ShowHideSearchBox(false);
		}

		/// <summary>
		/// The running animation is stopped and replaced, so a show and a hide never run at the
		/// same time; the direction is carried in the timer's Tag.
		/// </summary>
		private void ShowHideSearchBox(bool bShow) {
			this.AnimateSearchBoxTimer.Stop();
			AnimateSearchBoxTimer = new Timer();
			AnimateSearchBoxTimer.Interval = 10;
			AnimateSearchBoxTimer.Tag = bShow ? "show" : "hide";
			AnimateSearchBoxTimer.Tick += new EventHandler(AnimateSearchBoxTimer_Tick);
			AnimateSearchBoxTimer.Start();
		}

		/// <summary>
		/// Changes the width by 10 pixels every 10 ms until it reaches 200 or 0, then stops the
		/// timer; showing from 0 takes 20 ticks.
		/// </summary>
		private void AnimateSearchBoxTimer_Tick(object sender, EventArgs e) {
			TextBox SearchBox = GetSearchBox();
			if (SearchBox == null) {
				return;
			}
			if (sender == null) {
				return;
			}
			if (!(sender is Timer)) {
				return;
			}
			Timer timer = (Timer)sender;
			bool bShow = timer.Tag.ToString() == "show";
			if (bShow && SearchBox.Width >= 200 ||
				!bShow && SearchBox.Width == 0) {
				timer.Stop();
				return;
			}
			SearchBox.Width += bShow ? 10 : -10;
			SearchBox.Width = Math.Max(SearchBox.Width, 0);
			SetupSettingsBtnLabel();
		}

		private void SetupVersionAndCopyright() {
			string sBuildDate = cysafen.Version.BuildDateAsText;
			// Line breaks are removed so the build date fits on the single label line.
			sBuildDate = sBuildDate.Replace("\r", "");
			sBuildDate = sBuildDate.Replace("\n", "");
			string sCopyRight = string.Format("Build: {0}, ©Copyright {1}  FenmeNex®", sBuildDate, DateTime.Now.Year);
			this.VersionAndCopyrightLabel.Text = sCopyRight + "   ";    // so it's not shoving up against the right side
		}

		private void SetupRefresh() {
			bool bAutoRefresh = Globals.StringToBool(Globals.GetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "Autorefresh"));
			// The stored minutes are raised to the control's Minimum (1) before being assigned.
			int iRefreshMinutes = Math.Max(Globals.StringToLong(Globals.GetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "Refresh mins")), (int)this.RefreshNumericUpDown.Minimum);
			this.RefreshNumericUpDown.Value = iRefreshMinutes;
			this.RefreshCheckBox.Checked = bAutoRefresh;
			this.RefreshNumericUpDown.Enabled = bAutoRefresh;
			this.RefreshLabelPeriod.Enabled = bAutoRefresh;
			this.RefreshProgressBar.Visible = bAutoRefresh;
		}

		private void SetupDatabaseLabel() {
			// Shows "server, database" from the shared connection.
			DatabaseLabel.Text = Program.DatabaseConnection.sSQLConnectServer + ", " + Program.DatabaseConnection.sSQLConnectDatabase;
		}

		private void ShowChartOrGrid() {
			this.DataGridView1.Visible = true;
		}
		#endregion
		#endregion

		#region Timers
		/// <summary>
		/// Debounce: each call cancels the pending timer and starts a new 250 ms one, so several
		/// calls in quick succession give a single rebuild.
		/// </summary>
		public void RebuildOnTimer(bool bWaitCursor) {
			this.bRebuildOnTimerWaitCursor = bWaitCursor;
			this.RebuildTimer.Stop();
			this.RebuildTimer = new Timer();
			this.RebuildTimer.Interval = 250;
			this.RebuildTimer.Tick += RebuildTimer_Tick;
			this.RebuildTimer.Start();
		}

		private void RebuildTimer_Tick(object sender, EventArgs e) {
			// Stopped first, so each scheduled rebuild runs only once.
			this.RebuildTimer.Stop();
			this.Rebuild(bRebuildOnTimerWaitCursor);
		}

		private void SetInitialRebuildTimer() {
			InitialRebuildTimer = new Timer();
			InitialRebuildTimer.Interval = 500;		// make sure any controls are done agonizing
			InitialRebuildTimer.Tick += new EventHandler(InitialRebuildTimer_Tick);
			InitialRebuildTimer.Start();
		}

		private void InitialRebuildTimer_Tick(System.Object sender, EventArgs e) {
			InitialRebuildTimer.Stop();
			Rebuild();
		}

		/// <summary>
		/// Ticks 100 times per period, because the interval is Maximum*10 ms and Maximum is
		/// minutes*60; for 5 minutes that is a 3000 ms interval. The progress bar shows elapsed
		/// seconds, capped at Maximum. Once the elapsed minutes reach the setting, it rebuilds
		/// without the wait cursor and restarts the countdown.
		/// </summary>
		private void PreiodicRebuildTimer_Tick(object sender, EventArgs e) {
			TimeSpan ts = DateTime.Now - this.TimerStarted;
			double dMinutes = ts.TotalMinutes;
			int nSeconds = Math.Min((int)ts.TotalSeconds, this.RefreshProgressBar.Maximum);
			this.RefreshProgressBar.Value = nSeconds;
			this.RefreshProgressBar.Invalidate();
			if (dMinutes < (double)this.RefreshNumericUpDown.Value) {
				return;
			}
			this.PreiodicRebuildTimer.Stop();
			this.bTimerRebuild = true;
			Rebuild();
			this.bTimerRebuild = false;
			RestartPreiodicRebuildTimer();
		}

		/// <summary>
		/// Reads RefreshProgressBar.Maximum, so RestartRefreshFromControls must set Maximum before
		/// calling this; TimerStarted is reset so the elapsed time starts from zero.
		/// </summary>
		private void RestartPreiodicRebuildTimer() {
			this.PreiodicRebuildTimer.Stop();
			PreiodicRebuildTimer = new Timer();
			PreiodicRebuildTimer.Interval = this.RefreshProgressBar.Maximum * 10;
			PreiodicRebuildTimer.Tick += new EventHandler(PreiodicRebuildTimer_Tick);
			PreiodicRebuildTimer.Start();
			this.TimerStarted = DateTime.Now;
		}
		#endregion

		#region Events
		private void CollapseExpandButton_Click(object sender, EventArgs e) {
			// The new visibility is stored as "1" or "0", and SetupCollapseExpand then updates the
			// arrow and the summary label.
			this.SettingsPanel.Visible = !this.SettingsPanel.Visible;
			Globals.SetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "Show settings panel", this.SettingsPanel.Visible ? "1" : "0");
			this.SetupCollapseExpand();
		}

		/// <summary>
		/// Settings are reloaded from the registry, which the handlers write before calling this.
		/// Maximum is in seconds, so 2 minutes gives 120. The periodic timer runs only while
		/// auto-refresh is checked.
		/// </summary>
		private void RestartRefreshFromControls() {
			this.SetupRefresh();
			this.RefreshProgressBar.Value = 0;
			this.RefreshProgressBar.Maximum = (int)this.RefreshNumericUpDown.Value * 60;
			if (this.RefreshCheckBox.Checked) {
				this.RestartPreiodicRebuildTimer();
			} else {
				this.PreiodicRebuildTimer.Stop();
			}
		}

		private void RefreshCheckBox_CheckedChanged(object sender, EventArgs e) {
			if (this.bSettingControls) {
				return;
			}
			// The checkbox state is stored as "1" or "0" before the countdown restarts.
			Globals.SetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "Autorefresh", this.RefreshCheckBox.Checked ? "1" : "0");
			this.RestartRefreshFromControls();
		}

		private void RefreshNumericUpDown_ValueChanged(object sender, EventArgs e) {
			if (this.bSettingControls) {
				return;
			}
			string sMins = ((int)(this.RefreshNumericUpDown.Value)).ToString();
			Globals.SetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "Refresh mins", sMins);
			this.RestartRefreshFromControls();
		}

		private void RefreshNow_Click(object sender, EventArgs e) {
			if (this.bSettingControls) {
				return;
			}
			// Rebuilds at once and restarts the countdown, so the next automatic refresh comes a
			// full period later.
			Rebuild();
			this.RestartRefreshFromControls();
		}

		private void DatabaseButton_Click(object sender, EventArgs e) {
			// The dialog edits the shared Program.DatabaseConnection. Afterwards the connection
			// string is copied to GlobalVars, the combos are refilled from the database, and the
			// view is rebuilt, whatever the dialog returned.
			DatabaseForm DatabaseForm = new DatabaseForm() { DatabaseConnection = Program.DatabaseConnection };
			DatabaseForm.ShowDialog();
			Program.GlobalVars.sSQLConnect = Program.DatabaseConnection.sSQLConnect;
			SetupControls();
			Rebuild();
			RestartRefreshFromControls();
		}

		/// <summary>
		/// Each GetSelected method returns "" when nothing is selected, otherwise the item's Value;
		/// combos filled with Items.Add hold ComboBoxItem entries and are cast directly.
		/// </summary>
		private string GetSelectedType() {
			if (WipTypeComboBox.SelectedIndex < 0) {
				return "";
			}
			ComboBoxItem Item = (ComboBoxItem)WipTypeComboBox.Items[WipTypeComboBox.SelectedIndex];
			if (Item == null) {
				return "";
			}
			return (string)Item.Value;
		}

		private string GetSelectedUserId() {
			if (UserFilterComboBox.SelectedIndex < 0) {
				return "";
			}
			// The user combo is filled by Globals.FillUserDropDown and is read as TreeListItem
			// entries.
			cysafen.TreeListItem Item = (cysafen.TreeListItem)UserFilterComboBox.Items[UserFilterComboBox.SelectedIndex];
			if (Item == null) {
				return "";
			}
			return (string)Item.Value;
		}

		private string GetSelectedProjectId() {
			if (ProjectFilterComboBox.SelectedIndex < 0) {
				return "";
			}
			// The project and timer combos are data-bound ArrayLists, so an as-cast is used and a
			// non-TreeListItem entry yields "".
			cysafen.TreeListItem Item = ProjectFilterComboBox.Items[ProjectFilterComboBox.SelectedIndex] as cysafen.TreeListItem;
			if (Item == null) {
				return "";
			}
			return (string)Item.Value;
		}

		private string GetSelectedFilterTimerValue() {
			if (TimerFilterComboBox.SelectedIndex < 0) {
				return "";
			}
			cysafen.TreeListItem Item = TimerFilterComboBox.Items[TimerFilterComboBox.SelectedIndex] as cysafen.TreeListItem;
			if (Item == null) {
				return "";
			}
			return (string)Item.Value;
		}

		private string GetSelectedDateRange() {
			if (DateRangeComboBox.SelectedIndex < 0) {
				return "";
			}
			ComboBoxItem Item = (ComboBoxItem)DateRangeComboBox.Items[DateRangeComboBox.SelectedIndex];
			if (Item == null) {
				return "";
			}
			return (string)Item.Value;
		}

		private string GetSelectedProject() {
			if (ProjectComboBox.SelectedIndex < 0) {
				return "";
			}
			ComboBoxItem Item = (ComboBoxItem)ProjectComboBox.Items[ProjectComboBox.SelectedIndex];
			if (Item == null) {
				return "";
			}
			return (string)Item.Value;
		}

		private string GetSelectedDept() {
			if (DeptComboBox.SelectedIndex < 0) {
				return "";
			}
			ComboBoxItem Item = (ComboBoxItem)DeptComboBox.Items[DeptComboBox.SelectedIndex];
			if (Item == null) {
				return "";
			}
			return (string)Item.Value;
		}

		private string GetSelectedStatus() {
			if (StatusComboBox.SelectedIndex < 0) {
				return "";
			}
			ComboBoxItem Item = (ComboBoxItem)StatusComboBox.Items[StatusComboBox.SelectedIndex];
			if (Item == null) {
				return "";
			}
			return (string)Item.Value;
		}

		private void RefreshButton_Click(object sender, EventArgs e) {
			// Only toggles the refresh panel, which Form1_Shown hides at startup.
			this.RefreshPanel.Visible = !this.RefreshPanel.Visible;
		}

		/// <summary>
		/// The hit test uses the current mouse position. A right-click on a header opens a new menu
		/// with Insert Column (all known columns, plus scripts), Hide Column and Revert. Any other
		/// header click sorts when the column has a db name, then re-applies the column and row
		/// attributes, because the sort rebinds the grid.
		/// </summary>
		private void DataGridView1_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e) {
			if (DisplayOptions == null) {
				DisplayOptions = new wipdata.WipGridDisplayOptions(Program.GlobalVars);
			}
			DataGridView dgv = (DataGridView)sender;

			Point p = DataGridView1.PointToClient(MousePosition);
			LastClickHti = dgv.HitTest(p.X, p.Y);
			int nColumnIndex = LastClickHti.ColumnIndex;
			int nRowIndex = LastClickHti.RowIndex;
			cysafen.GridColumn gc = this.DataGridViewHandler.GetGridColumnObject(GridDataTable, LastClickHti.ColumnIndex);
			if (e.Button == MouseButtons.Right && LastClickHti.Type == System.Windows.Forms.DataGridViewHitTestType.ColumnHeader) {
				ColumnHeaderContextMenuStrip = new ContextMenuStrip();

				// column header context menu items
				ToolStripMenuItem InsertColumnItem = new ToolStripMenuItem("Insert Column");
				ColumnHeaderContextMenuStrip.Items.Add(InsertColumnItem);
				for (int ii = 0; ii < DisplayOptions.Columns.AllGridColumns.Count; ii++) {
					cysafen.GridColumn gcAll = DisplayOptions.Columns.AllGridColumns[ii];
					ToolStripMenuItem tsi = (ToolStripMenuItem)InsertColumnItem.DropDownItems.Add(gcAll.sHeader);
					// A string Tag marks a data column; script entries carry a ScriptSet Tag,
					// which is how the click handler tells them apart.
					tsi.Tag = gcAll.sDbColumn;
					tsi.Image = cysafen.Images.GetImageStatic(cysafen.Images.PROPERTIES_ENABLED);
				}
				CheckAddInsertColumnScripts(InsertColumnItem);
				ToolStripItem HideColumnItem = ColumnHeaderContextMenuStrip.Items.Add("Hide Column");
				ToolStripItem Separator = ColumnHeaderContextMenuStrip.Items.Add("-");
				ToolStripItem DefaultColumsItem = ColumnHeaderContextMenuStrip.Items.Add("Revert To Default Columns");
				InsertColumnItem.DropDownItemClicked += new ToolStripItemClickedEventHandler(InsertColumnItem_DropDownItemClicked);
				HideColumnItem.Click += new EventHandler(HideColumnItem_Click);
				DefaultColumsItem.Click += new EventHandler(DefaultColumnsItem_Click);

				ColumnHeaderContextMenuStrip.Show(DataGridView1, p);
				return;
			}
			if (gc != null && !string.IsNullOrEmpty(gc.sDbColumn)) {
				SortDataTableByColumn(LastClickHti.ColumnIndex);
			}
			SetGridColumnAttributes();
			SetGridRowLevels();
			SetGridRowAttributes();

		}

		/// <summary>
		/// Serves both the Insert submenu and its Scripts submenu. Clicking the Scripts entry
		/// itself has a null Tag and returns early. A string Tag picks an existing column by db
		/// name; a ScriptSet Tag makes a new column whose db name is "SCPT~" plus the script's
		/// GUID. The new column goes before the clicked one, is saved, and shows up after a
		/// debounced rebuild.
		/// </summary>
		private void InsertColumnItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e) {
			if (DisplayOptions == null) {
				DisplayOptions = new wipdata.WipGridDisplayOptions(Program.GlobalVars);
			}
			if (LastClickHti == null) {
				return;
			}
			if (e == null || e.ClickedItem == null || e.ClickedItem.Tag == null) {
				return;
			}
			string sDbColumn = e.ClickedItem.Tag as string;
			cysafen.ScriptSet Script = e.ClickedItem.Tag as cysafen.ScriptSet;
			cysafen.GridColumn gcNew = null;
			cysafen.GridColumn gcThisCol = null;
			if (LastClickHti.ColumnIndex >= 0 && LastClickHti.ColumnIndex < DisplayOptions.Columns.DisplayGridColumns.Count) {
				gcThisCol = DisplayOptions.Columns.DisplayGridColumns[LastClickHti.ColumnIndex];
			}
			if (!string.IsNullOrEmpty(sDbColumn)) {
				gcNew = cysafen.GridColumns.FindGridColumnByDbName(DisplayOptions.Columns.AllGridColumns, sDbColumn);
				// For data columns the target is taken again from the table metadata at the
				// clicked grid index, replacing the display-list lookup above.
				gcThisCol = cysafen.BaseDataSet.GetDataTableGridColumn(GridDataTable, LastClickHti.ColumnIndex);
			} else if (Script != null) {
				gcNew = new cysafen.GridColumn(Program.GlobalVars);
				gcNew.sHeader = Script.GetName();
				gcNew.sDbColumn = "SCPT~" + Script.GetGUID();
			}

			if (gcNew == null)
				return;
			if (gcThisCol == null)
				return;

			// If the clicked column is not in the display list, the new column is appended at the
			// end.
			int nField = DisplayOptions.Columns.DisplayGridColumns.IndexOf(gcThisCol);
			if (nField >= 0 && nField < DisplayOptions.Columns.DisplayGridColumns.Count) {       // insert before?
				DisplayOptions.Columns.DisplayGridColumns.Insert(nField, gcNew);             // insert(0) puts it at left side edge
			} else {
				DisplayOptions.Columns.DisplayGridColumns.Add(gcNew);
			}


			SaveColumnsToReg();
			RebuildOnTimer(true);
		}

		/// <summary>
		/// Removes the clicked column from the display list, saves, and schedules a rebuild; grid
		/// column 0 can never be removed.
		/// </summary>
		private void HideColumnItem_Click(object sender, EventArgs e) {
			if (DisplayOptions == null) {
				DisplayOptions = new wipdata.WipGridDisplayOptions(Program.GlobalVars);
			}
			if (LastClickHti == null) {
				return;
			}
			cysafen.GridColumn gc = cysafen.BaseDataSet.GetDataTableGridColumn(GridDataTable, LastClickHti.ColumnIndex);
			if (gc == null) {
				return;
			}
			if (LastClickHti.ColumnIndex == 0) {	// don't allow removal of Name field so user can switch back easily later - also it's needed for job number fields under a group
				MessageBox.Show("The \"Name\" field cannot be removed from the view.\r\n\r\nIt is necessary for other purposes like the hierarchy of rows under it.");
				return;
			}
			int nField = DisplayOptions.Columns.DisplayGridColumns.IndexOf(gc);
			if (nField >= 0 && nField < DisplayOptions.Columns.DisplayGridColumns.Count) {       
				DisplayOptions.Columns.DisplayGridColumns.RemoveAt(nField);
			}

			SaveColumnsToReg();
			RebuildOnTimer(true);
		}

		private void DefaultColumnsItem_Click(object sender, EventArgs e) {
			if (MessageBox.Show("Are you sure you wish to remove all the customized columns and revert to defaults?", "Revert Columns To Defaults", MessageBoxButtons.YesNo) != System.Windows.Forms.DialogResult.Yes) { 
				return;
			}
			if (DisplayOptions == null) {
				DisplayOptions = new wipdata.WipGridDisplayOptions(Program.GlobalVars);
			}
			// With an empty list, SaveColumnsToReg writes no slots and deletes COL_001 through
			// COL_100.
			DisplayOptions.Columns.DisplayGridColumns = new List<cysafen.GridColumn>();      // delete them all - WipGridDisplayOptions will load the default

			SaveColumnsToReg();
			RebuildOnTimer(true);
		}

		/// <summary>
		/// The Scripts submenu is added only when scripts exist. Only tree entries at indent level
		/// 1 or deeper that have a value are listed, each tagged with its loaded ScriptSet.
		/// </summary>
		private void CheckAddInsertColumnScripts(ToolStripMenuItem InsertItem) {
			cysafen.ScriptSet Scripts = new cysafen.BaseDataSet(Program.GlobalVars).GetGlobalScriptSet(false);
			if (Scripts == null || Scripts.GetNumRecords() == 0)
				return;

			int nPage = 0;
			List<cysafen.TreeListItem> ScriptList = new cysafen.BaseDataSet(Program.GlobalVars).BuildScriptsFilterTreeList(nPage);
			if (ScriptList == null || ScriptList.Count == 0)
				return;

			InsertItem.DropDownItems.Add("-");
			ToolStripMenuItem ScriptsItem = (ToolStripMenuItem)InsertItem.DropDownItems.Add("Scripts");
			ScriptsItem.Image = cysafen.Images.GetImageStatic(cysafen.Images.RECORD_SCRIPT_ENABLED);
			ScriptsItem.DropDownItemClicked += new ToolStripItemClickedEventHandler(InsertColumnItem_DropDownItemClicked);
			foreach (cysafen.TreeListItem tli in ScriptList) {
				if (tli.IndentLevel >= 1 && tli.Value != null) {
					cysafen.ScriptSet ss = new cysafen.BaseDataSet(Program.GlobalVars).GetScriptSet(tli.Value.ToString(), false);
					if (ss != null) {
						ToolStripMenuItem tsi = (ToolStripMenuItem)ScriptsItem.DropDownItems.Add(tli.Text);
						tsi.Image = cysafen.Images.GetImageStatic(cysafen.Images.RECORD_SCRIPT_ENABLED);
						tsi.Tag = ss;
					}
				}
			}
		}

		/// <summary>
		/// For columns typed as string, the values are inspected; if they look numeric or like
		/// dates, a typed temporary column "SORTCOLUMN" is appended and filled with converted
		/// values, so "10" sorts after "9" rather than before it. Sorting through DefaultView and
		/// ToTable produces a new table; the temporary column, which is last, is dropped from that
		/// copy and the grid is rebound to it.
		/// </summary>
		private void SortDataTableByColumn(int idxColumn) {
			if (GridDataTable == null || GridDataTable.Columns.Count <= idxColumn) {
				return;
			}
			DataColumn dtColumn = GridDataTable.Columns[idxColumn];
			if (dtColumn == null) {
				return;
			}
			DataColumn dtTemp = null;
			Type dtType = dtColumn.DataType;
			if (dtColumn.DataType == null || dtColumn.DataType == typeof(string)) {
				dtType = GetColumnTypeByDataInspection(idxColumn);
				if (dtType != null) {
					dtTemp = new DataColumn("SORTCOLUMN", dtType);
					GridDataTable.Columns.Add(dtTemp);
					dtColumn = dtTemp;
					CopyRowValues(idxColumn, GridDataTable.Columns.Count - 1, dtType);
				}
			}
			if (idxColumn != idxLastSortidxColumn) {
				bSortAscending = true;
			} else {
				bSortAscending = !bSortAscending;
			}
			DataView dv = GridDataTable.DefaultView;
			// Caption is used as the sort key; for a column created without a caption it equals
			// the column name, e.g. "SORTCOLUMN".
			dv.Sort = dtColumn.Caption + (bSortAscending ? "" : " desc");
			GridDataTable = dv.ToTable();
			if (dtTemp != null) {
				GridDataTable.Columns.RemoveAt(GridDataTable.Columns.Count - 1);
			}
			dtTemp = null;
			DataGridView1.DataSource = GridDataTable;
			DataGridView1.Refresh();
			idxLastSortidxColumn = idxColumn;
		}

		/// <summary>
		/// Tries int, double and date conversions on each non-null cell and returns as soon as any
		/// one succeeds, with date taking precedence over double, and double over int. Dates count
		/// only for years 1971 through 2069. DBNull cells fail every conversion and add nothing.
		/// Returns null when no cell converts.
		/// </summary>
		private Type GetColumnTypeByDataInspection(int idxColumn) {
			bool bInt = false;
			bool bDouble = false;
			bool bDate = false;
			foreach (DataRow row in GridDataTable.Rows) {
				object Data = row[idxColumn];
				if (Data != null) {
					try {
						int i = Convert.ToInt32(Data);
						bInt = true;
					} catch (Exception) {
					}
					try {
						double d = Convert.ToDouble(Data);
						bDouble = true;
					} catch (Exception) {
					}
					try {
						DateTime dt = Convert.ToDateTime(Data);
						if (dt.Year > 1970 && dt.Year < 2070) {
							bDate = true;
						}
					} catch (Exception) {
					}
					if (bDate) {
						return typeof(DateTime);
					}
					if (bDouble) {
						return typeof(double);
					}
					if (bInt) {
						return typeof(int);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Blank, null and DBNull cells become DBNull; numbers become double, or int by truncation
		/// ("7.9" becomes 7); dates are parsed through Globals.StringToDateTime.
		/// </summary>
		private void CopyRowValues(int idxColumnSrc, int idxColumnDst, Type DstType) {
			//       deal with blanks
			foreach (DataRow row in GridDataTable.Rows) {
				object Data = row[idxColumnSrc];
				object val = Data;
				string sData = Data == null ? "" : Data.ToString();
				double dVal = cysafen.Globals.StringToDouble(Data);
				int iVal = (int)dVal;
				DateTime dtVal = cysafen.Globals.StringToDateTime(Data);
				if (Data == null || Data is DBNull || string.IsNullOrEmpty(sData)) {
					val = DBNull.Value;
				} else if (DstType == typeof(int)) {
					val = iVal;
				} else if (DstType == typeof(double) || DstType == typeof(decimal)) {
					val = dVal;
				} else if (DstType == typeof(DateTime)) {
					val = dtVal;
				}
				row[idxColumnDst] = val;
			}
		}
		/// <summary>
		/// Runs in order: store the type, set the group, refill the date ranges for that group,
		/// update the header, load that group's stored column layout, update the label, then
		/// rebuild.
		/// </summary>
		private void WipTypeComboBox_SelectedIndexChanged(object sender, EventArgs e) {
			if (bSettingControls) {
				return;
			}
			string sType = GetSelectedType();
			Globals.SetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "Type", sType);
			SetWipDataGroup();
			FillDateRangeComboBox();
			SetupCollapseExpand();
			LoadColumnsFromReg();
			SetupSettingsBtnLabel();
			Rebuild();
		}

		private void UserComboBox_SelectedIndexChanged(object sender, EventArgs e) {
			if (bSettingControls) {
				return;
			}
			// User and date changes are stored, refresh the summary label and rebuild; the date
			// handler ignores an empty value.
			string sUserId = GetSelectedUserId();
			Globals.SetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "UserId", sUserId);
			SetupSettingsBtnLabel();
			Rebuild();
		}

		private void DateComboBox_SelectedIndexChanged(object sender, EventArgs e) {
			if (bSettingControls) {
				return;
			}
			string sDateRange = GetSelectedDateRange();
			if (sDateRange == null || sDateRange.Length == 0) {
				return;
			}
			Globals.SetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "Date range", sDateRange);
			SetupSettingsBtnLabel();
			Rebuild();
		}

		private void JobComboBox_SelectedIndexChanged(object sender, EventArgs e) {
			if (bSettingControls) {
				return;
			}
			// The three field combos ignore empty values; otherwise they store the field name and
			// rebuild.
			string sProject = GetSelectedProject();
			if (sProject == null || sProject.Length == 0) {
				return;
			}
			Globals.SetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "Project field", sProject);
			SetupSettingsBtnLabel();
			Rebuild();
		}

		private void DeptComboBox_SelectedIndexChanged(object sender, EventArgs e) {
			if (bSettingControls) {
				return;
			}
			string sDept = GetSelectedDept();
			if (sDept == null || sDept.Length == 0) {
				return;
			}
			Globals.SetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "Department field", sDept);
			SetupSettingsBtnLabel();
			Rebuild();
		}

		private void StatusComboBox_SelectedIndexChanged(object sender, EventArgs e) {
			if (bSettingControls) {
				return;
			}
			string sStatus = GetSelectedStatus();
			if (sStatus == null || sStatus.Length == 0) {
				return;
			}
			Globals.SetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "Status field", sStatus);
			SetupSettingsBtnLabel();
			Rebuild();
		}


		/// <summary>
		/// There is no upper limit here; the smaller button stops at 6. Each change is stored and
		/// reaches the grid and top-job controls through Rebuild.
		/// </summary>
		private void FontBiggerButton_Click(object sender, EventArgs e) {
			dFontSize += 1;
			Globals.SetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "Font size", dFontSize.ToString());
			Rebuild();
		}

		private void FontSmallerButton_Click(object sender, EventArgs e) {
			dFontSize -= 1;
			dFontSize = Math.Max(dFontSize, 6);
			Globals.SetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "Font size", dFontSize.ToString());
			Rebuild();
		}
		#endregion

		private void DataGridView1_SortCompare(object sender, DataGridViewSortCompareEventArgs e) {
		}
		private void DataGridView1_MouseClick(object sender, MouseEventArgs e) {
		}

		/// <summary>
		/// A left-button release on a header follows a drag or resize, so the on-screen order is
		/// captured and saved. This is skipped during a rebuild or a width restore, and an
		/// exception from the capture abandons the save, leaving the registry as it was.
		/// </summary>
		private void DataGridView1_MouseUp(object sender, MouseEventArgs e) {
			DataGridView.HitTestInfo hti = this.DataGridView1.HitTest(e.X, e.Y);
			if (hti.Type == System.Windows.Forms.DataGridViewHitTestType.ColumnHeader) {
				string sColTag = this.DataGridView1.Columns[hti.ColumnIndex].Name;
				if (e.Button == MouseButtons.Left) {
					if (bRebuilding) {
						return;					// side effect when column widths get saved when moving to new datatable
					}
					if (bSettingColumnWidths) {
						return;					// side effect when column widths get restored into the new datatable
					}
					try {
						this.CopyDataGridViewDisplayColumnsToStColumns();
					} catch (Exception) {
						return;
					}
					this.SaveColumnsToReg();
				}
			}
		}

		/// <summary>
		/// Maps a grid column by its Index, not its DisplayIndex, to the GridColumn attached to the
		/// DataTable column at that position; returns null when out of range or when there is no
		/// metadata.
		/// </summary>
		public cysafen.GridColumn FindStGridColumn(DataGridViewColumn FindDataGridViewColumn) {
			if (FindDataGridViewColumn == null)
				return null;

			int idxColumn = FindDataGridViewColumn.Index;
			if (idxColumn < 0 || idxColumn >= this.GridDataTable.Columns.Count)
				return null;

			DataColumn dtFindColumn = this.GridDataTable.Columns[idxColumn];
			if (dtFindColumn == null)
				return null;

			cysafen.GridColumn gc = cysafen.BaseDataSet.GetDataTableGridColumn(dtFindColumn);
			if (gc != null)
				return gc;

			return null;
		}

		private DataGridViewColumn GetDataGridViewColumnByDisplayIndex(int idxDisplayIndex) { 
			foreach (DataGridViewColumn dc in DataGridView1.Columns)
				if (dc.DisplayIndex == idxDisplayIndex)
					return dc;

			return null;
		}

		/// <summary>
		/// Rebuilds the display list by walking display positions 0 to n-1, keeping visible columns
		/// that have metadata, without duplicates. If the count differs from before (e.g. 6 before
		/// and 5 found), the old list is restored and an exception tells the caller not to save.
		/// </summary>
		private void CopyDataGridViewDisplayColumnsToStColumns() {
			if (DisplayOptions == null) {
				DisplayOptions = new wipdata.WipGridDisplayOptions(Program.GlobalVars);
			}

			int nSaveColumnCount = DisplayOptions.Columns.DisplayGridColumns.Count;
			List<cysafen.GridColumn> SavedColumns = new List<cysafen.GridColumn>(DisplayOptions.Columns.DisplayGridColumns);
			DisplayOptions.Columns.DisplayGridColumns.Clear();

			for (int ii = 0; ii < DataGridView1.Columns.Count; ii++) {
				DataGridViewColumn dc = GetDataGridViewColumnByDisplayIndex(ii);
				if (dc != null && dc.Visible) {
					cysafen.GridColumn gc = FindStGridColumn(dc);
					if (gc != null) {
						if (DisplayOptions.Columns.DisplayGridColumns.IndexOf(gc) < 0) {
							DisplayOptions.Columns.DisplayGridColumns.Add(gc);
						}
					}
				}
			}
			int nLoadCount = DisplayOptions.Columns.DisplayGridColumns.Count;
			if (nSaveColumnCount != nLoadCount) {
				DisplayOptions.Columns.DisplayGridColumns.Clear();
				DisplayOptions.Columns.DisplayGridColumns.AddRange(SavedColumns);
				throw new Exception("Oops, something went wrong in DataGridView1_ColumnDisplayIndexChanged!");
			}
		}

		/// <summary>
		/// Saves the whole layout after each user resize, but not while a rebuild or a width
		/// restore is changing widths.
		/// </summary>
		private void DataGridView1_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e) {
			if (bRebuilding) {
				return;					// side effect when column widths get saved when moving to new datatable
			}
			if (bSettingColumnWidths) {
				return;					// side effect when column widths get restored into the new datatable
			}
			this.SaveColumnsToReg();
		}

		/// <summary>
		/// Records where the menu opened, in grid coordinates.
		/// </summary>
		private void GridContextMenuStrip_Opened(object sender, EventArgs e) {
			this.ptLastGridClick = this.DataGridView1.PointToClient(System.Windows.Forms.Cursor.Position);
		}

		private void DataGridViewHandler_RebuildGrid(object sender, RebuildGridEventArgs e) {
			// Handler requests go through the debounce timer with the wait cursor requested.
			this.RebuildOnTimer(true);
		}

		private void DataGridView1_CellPainting(object sender, DataGridViewCellPaintingEventArgs e) {
			// Painting is delegated, with a per-instance "Collapse Expand" registry subkey passed
			// to the handler.
			this.DataGridViewHandler.DataGridView_CellPainting(sender, e, "FenmeNex\\WIP-Standalone\\" + sAppInstance + "\\Collapse Expand");
		}

		private void DataGridView1_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e) {
			// The clip is set to the event's ClipBounds before delegating, so the handler's
			// drawing stays inside the area being repainted.
			e.Graphics.SetClip(e.ClipBounds);
			this.DataGridViewHandler.RowPostPaint(e);
		}

		/// <summary>
		/// Runs for every formatted cell: sets the row's name-cell level, applies shading from the
		/// latest build's attributes, and takes the font per row.
		/// </summary>
		private void DataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e) {
			this.DataGridViewHandler.SetGridNameCellLevel(e.RowIndex);
			this.DataGridViewHandler.SetRowShading(e.RowIndex, dgva);
			e.CellStyle.Font = this.DataGridViewHandler.GetRowFont(e.RowIndex);
		}

		private void DataGridView1_RowHeightInfoNeeded(object sender, DataGridViewRowHeightInfoNeededEventArgs e) {
			// The row height comes from the handler, keyed by row index.
			e.Height = this.DataGridViewHandler.GetRowHeight(e.RowIndex);
		}

		private void DashboardTableLayoutPanel_Paint(object sender, PaintEventArgs e) {

		}

		/// <summary>
		/// The project and timer filters store even an empty value before rebuilding, unlike the
		/// field combos, which skip empty values.
		/// </summary>
		private void ProjectFilterComboBox_SelectedIndexChanged(object sender, EventArgs e) {
			if (bSettingControls) {
				return;
			}
			string sProjectId = GetSelectedProjectId();
			Globals.SetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "ProjectId", sProjectId);
			SetupSettingsBtnLabel();
			Rebuild();
		}

		private void TimerFilterComboBox_SelectedIndexChanged(object sender, EventArgs e) {
			if (bSettingControls) {
				return;
			}
			string sTimerId = GetSelectedFilterTimerValue();
			Globals.SetRegKey("FenmeNex\\WIP-Standalone\\" + sAppInstance, "Timer", sTimerId);
			SetupSettingsBtnLabel();
			Rebuild();
		}
	}
}
