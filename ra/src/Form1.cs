/*
 * Drives a resource-allocation viewer window. The settings controls choose a user, a project
 * selection, a date range, a time period and a view, and each user change is written to registry
 * keys and ends in Rebuild. Rebuild hands those choices to a radata.RaData query and shows the
 * result either as a bar chart or as a styled grid, swapping the two inside tableLayoutPanel1. The
 * bSettingControls flag is shared by every change handler: code that fills or adjusts controls
 * raises it so the events it causes neither persist nor requery. Form timers run a one-off first
 * rebuild, an optional periodic refresh, an hourly date-range roll-over and a two-minute save tick
 * that starts background threads saving results for one user at a time.
 */
using Microsoft.Win32;
using cysafen;
using st;
using Globals = cysafen.Globals;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing.Printing;

namespace ra
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Prefix for the collapse/expand caption; SetupCollapseExpand uses the down arrow while
        /// SettingsPanel is hidden and the up arrow while it is shown.
        /// </summary>
        public static string GlobalDownArrow = "▼  ";
        public static string GlobalUpArrow = "▲  ";

        /// <summary>
        /// Replaced by each grid rebuild with RaData.TableResults and bound to DataGridView1.
        /// </summary>
        DataTable GridDataTable = new DataTable();

        /// <summary>
        /// Replaced by each chart rebuild and kept afterwards, because GetChartToolTip reads
        /// tooltip text from it by bar index.
        /// </summary>
        DataTable ChartDataTable = new DataTable();

        /// <summary>
        /// Raised while code fills or adjusts controls; every change handler returns early while it
        /// is true, so programmatic changes neither write registry keys nor trigger Rebuild.
        /// </summary>
        bool bSettingControls = false;
        /// <summary>
        /// Designer caption of CollapseExpandButton, kept so each arrow update rebuilds the text
        /// from it instead of stacking arrows in front of the previous ones.
        /// </summary>
        string sCollapseExpandButtonText = "";
        /// <summary>
        /// One-shot timer for the first Rebuild; this instance and the other timers below are
        /// replaced by the methods that start them.
        /// </summary>
        System.Windows.Forms.Timer InitialRebuildTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Auto-refresh countdown; RestartFreshTimer stops it and creates a new one for each cycle.
        /// </summary>
        System.Windows.Forms.Timer RefreshTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Ticks hourly and compares today with LastUpdateDateRange to notice that the day has
        /// changed.
        /// </summary>
        System.Windows.Forms.Timer UpdateDateRangeTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Midnight of the day the preset date ranges were last computed.
        /// </summary>
        System.DateTime LastUpdateDateRange = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
        /// <summary>
        /// Ticks every two minutes and starts at most one background save when saving to database
        /// or file is switched on.
        /// </summary>
        System.Windows.Forms.Timer SaveTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Moment the current refresh countdown began; RefreshTimer_Tick measures elapsed time from
        /// it.
        /// </summary>
        private DateTime TimerStarted;
        /// <summary>
        /// True only during a timer-driven Rebuild, which then leaves the cursor alone instead of
        /// showing the wait cursor.
        /// </summary>
        private bool bTimerRebuild = false;
        /// <summary>
        /// Registry key suffix, such as \Instance3, appended to the Resource Allocation key so an
        /// extra instance keeps separate settings; it stays empty unless CheckMultipleInstances
        /// reaches a count above 1.
        /// </summary>
        private string sAppInstanceKey = "";
        /// <summary>
        /// Value-name suffix, such as -Instance3, for the window size, location and maximized
        /// values under Dialogs.
        /// </summary>
        private string sAppInstanceVal = "";
        int nAppInstances = 0;
        /// <summary>
        /// Length in days of the last background save: 0 before any save, then alternating 14 and
        /// 60.
        /// </summary>
        private int nLastSavedDays = 0;
        /// <summary>
        /// Count of running background save threads, changed through Interlocked;
        /// SaveNextUserResourceAllocationResults returns early while it is above 0, so saves never
        /// overlap.
        /// </summary>
        private int nSaveResultsThreads;

        /// <summary>
        /// First day of the week from the user settings; the Next week range starts on the first
        /// such day from today.
        /// </summary>
        public DayOfWeek iWS = DayOfWeek.Monday;

        // SavePanel
        string ToolTipColm = "";
        /// <summary>
        /// Ids of all users and groups, walked through in order by the background save; filled once
        /// when saving is first switched on.
        /// </summary>
        ArrayList SaveUserIds = new ArrayList();
        /// <summary>
        /// User whose results were saved most recently, or empty before the first save;
        /// GetNextSavedUserId continues from it.
        /// </summary>
        string sLastSavedUserId = "";

        public Form1()
        {
            InitializeComponent();
            // Captured after InitializeComponent so it holds the designer caption before any arrow
            // is prepended.
            sCollapseExpandButtonText = CollapseExpandButton.Text;
        }
        /// <summary>
        /// Startup sequence. SetupWeekStart runs before SetupControls because filling the date
        /// range combo can compute the Next week range from iWS, and SetupControls runs before the
        /// timers so the first Rebuild, deferred to InitialRebuildTimer, finds filled controls.
        /// </summary>
        private void Form1_Shown(object sender, EventArgs e)
        {
            SaveWindowInfoToReg();
            // The refresh and save option panels start collapsed; RefreshButton and SaveButton
            // toggle them.
            RefreshPanel.Visible = false;
            SavePanel.Visible = false;

            try
            {
                SetupWeekStart();
                LoadSizeAndLocationFromReg();
                SetupControls();
                SetInitialRebuildTimer();

                // Auto-refresh starts here only when SetupControls turned the check box on from
                // the stored setting.
                if (RefreshCheckBox.Checked) RestartRefreshFromControls();
                SetUpdateDateRangeTimer();
                
                StartSaveTimer();
            }
            catch(Exception exception)
            {
                // If a step threw part way through SetupControls the flag would stay raised and
                // silence every change handler, so it is lowered here.
                bSettingControls = false;
                MessageBox.Show(exception.Message + "\r\n\r\n" + exception.StackTrace);
            }
        }
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The values written here are what LoadSizeAndLocationFromReg restores at the next
            // start.
            SaveSizeAndLocationToReg();
        }
        /// <summary>
        /// Answers a set of numeric window messages directly instead of passing them on: two get
        /// fixed reply values, one gets this window's handle, one triggers Rebuild, one is answered
        /// by flag bits in WParam and one is consumed with no reply set. Any other message goes to
        /// the base Form handling.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case 33968:
                    {
                        // Replies with a fixed value that the sender reads from the message
                        // result.
                        m.Result = new IntPtr(111);
                        break;
                    }
                case 33969:
                    {
                        // Returns this form's window handle as the message result.
                        m.Result = this.Handle;
                        break;
                    }
                case 33970:
                    {
                        // Lets another window request a full requery and redraw of the current
                        // view.
                        Rebuild();
                        break;
                    }
                case 34168:
                    {
                        // WParam holds bit flags; if any of 2, 4, 8 or 16 is set the reply is 112.
                        // For example WParam 6 has bits 2 and 4 and gets 112, while WParam 1 or 32
                        // matches none and no result is assigned here.
                        int nTriggers = m.WParam.ToInt32();
                        if ((nTriggers & 2) == 2 ||
                            (nTriggers & 4) == 4 ||
                            (nTriggers & 8) == 8 ||
                            (nTriggers & 16) == 16)
                        {
                            m.Result = new IntPtr(112);
                        }
                        break;
                    }
                case 34068:
                    {
                        // Always replies 0.
                        int nResult = 0;
                        m.Result = new IntPtr(nResult);
                        break;
                    }
                case 34069:
                    {
                        // Consumed without calling base.WndProc, so the default processing never
                        // sees this message.
                        break;
                    }
                default:
                    base.WndProc(ref m);
                    break;
            }
        }
        /// <summary>
        /// F5 anywhere in the form triggers Rebuild; returning true marks the key as handled so the
        /// focused control does not also receive it.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.F5)
            {
                Rebuild();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
        /// <summary>
        /// Counts running processes with this executable's file name and adds one; for example two
        /// matches give nAppInstances 3 and the suffixes \Instance3 and -Instance3. With no match
        /// the count is 1 and both suffixes stay empty, so the shared registry names are used.
        /// </summary>
        public void CheckMultipleInstances()
        {
            nAppInstances = 1;
            sAppInstanceKey = "";
            sAppInstanceVal = "";

            Process[] ProcessList = Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location));
            if (ProcessList == null) return;

            nAppInstances = ProcessList.Length + 1;
            nAppInstances = Math.Max(nAppInstances, 1);

            if(nAppInstances > 1)
            {
                sAppInstanceKey = "\\Instance" + nAppInstances.ToString();
                sAppInstanceVal = "-Instance" + nAppInstances.ToString();
            }
        }
        private void SaveWindowInfoToReg()
        {
            Globals.SetRegKey("Resource Allocation", "Window name", Text);
        }
        /// <summary>
        /// Reads the week start from the user settings of the current database;
        /// DatabaseButton_Click calls it again after the connection changes.
        /// </summary>
        private void SetupWeekStart()
        {
            UserSet UserSet = new UserSet(Program.GlobalVars);
            UserSet.Fill();
            iWS = UserSet.GetWeekStart();
        }
        /// <summary>
        /// Writes position and size as space-separated text, e.g. "120 80" and "1024 700", the
        /// format LoadSizeAndLocationFromReg splits; each value name carries sAppInstanceVal.
        /// </summary>
        private void SaveSizeAndLocationToReg()
        {
            bool bMaximized = (WindowState == FormWindowState.Maximized) ? true : false;

            // Save location regardless of minimized or maximized
            Globals.SetRegKey("Dialogs", "RA Stand-alone Dlg Location" + sAppInstanceVal, Location.X.ToString() + " " + Location.Y.ToString());
            Globals.SetRegKey("Dialogs", "RA Stand-alone Dlg Size" + sAppInstanceVal, Size.Width.ToString() + " " + Size.Height.ToString());
            Globals.SetRegKey("Dialogs", "RA Stand-alone Dlg Maximized" + sAppInstanceVal, bMaximized ? "1" : "0");
        }
        /// <summary>
        /// A stored maximized flag wins: the window is maximized and the saved location, size and
        /// on-screen check are skipped. Otherwise the "X Y" and "W H" texts are parsed, and text
        /// that does not convert to integers throws into the handler in Form1_Shown.
        /// </summary>
        private void LoadSizeAndLocationFromReg()
        {
            if (Globals.StringToBool(Globals.GetRegKey("Dialogs", "RA Stand-alone Dlg Maximized" + sAppInstanceVal)))
            {
                WindowState = FormWindowState.Maximized;
                return;
            }

            string sLocs = Globals.GetRegKey("Dialogs", "RA Stand-alone Dlg Location" + sAppInstanceVal);
            if (sLocs != null && sLocs.Length > 0)
            {
                // The first two space-separated tokens are taken as X and Y.
                string[] RectCoords = sLocs.Split(' ');
                if (RectCoords != null && RectCoords.Length != 0)
                    Location = new Point(Convert.ToInt32(RectCoords[0]),
                        Convert.ToInt32(RectCoords[1]));
            }

            string sSize = Globals.GetRegKey("Dialogs", "RA Stand-alone Dlg Size" + sAppInstanceVal);
            if (sSize != null && sSize.Length > 0)
            {
                string[] RectCoords = sSize.Split(' ');
                if (RectCoords != null && RectCoords.Length != 0)
                {
                    Size size = new Size(Convert.ToInt32(RectCoords[0]),
                        Convert.ToInt32(RectCoords[1]));
                    // Enforces a minimum of 400 by 250, e.g. a stored "300 900" becomes 400 by
                    // 900.
                    size.Width = Math.Max(size.Width, 400);
                    size.Height = Math.Max(size.Height, 250);
                    Size = size;
                }
            }

            Program.CheckDisplayTroubleshootingMsg("Main form location: " + sLocs);
            Program.CheckDisplayTroubleshootingMsg("Main form size: " + Size.ToString());
            Program.CheckDisplayTroubleshootingMsg("Main form on screen : " + (Globals.IsOnScreen(this) ? "Yes" : "No"));

            // When Globals.IsOnScreen reports the restored form is not on screen, the form is
            // centred instead of keeping the saved position.
            if (!Globals.IsOnScreen(this))
                CenterToScreen();
        }
        /// <summary>
        /// Colours each bar from a column of the result table, matching table row n to point n of
        /// the first series. An empty column name, a missing table or a missing column leaves the
        /// bound colours as they are.
        /// </summary>
        private void SetChartBarColors(DataTable Table, string sBarColorColm)
        {
            // kludge
            if (sBarColorColm == null || sBarColorColm.Length == 0)
                return;

            if (Table == null || Table.Columns == null)
                return;

            if (Table.Columns[sBarColorColm] == null)
                return;

            // add the colors sent by RaData
            for (int n = 0; n < Table.Rows.Count; n++)
            {
                // The cell text is converted to a number and read as a 32-bit ARGB value, so alpha
                // comes from the top byte; 0 means keep the series colour.
                int nColor = Globals.StringToLong(Table.Rows[n][sBarColorColm].ToString());
                if (nColor != 0)
                {
                    Color color = Color.FromArgb(nColor);
                    // Rows beyond the number of bound points are ignored.
                    if (n < Chart1.Series[0].Points.Count)
                        Chart1.Series[0].Points[n].Color = color;
                }
            }
        }
        /// <summary>
        /// Attaches each row's task list to the matching bar's Tag, where Chart1_MouseDoubleClick
        /// later picks it up for editing; the cell must hold an ArrayList for the cast to succeed.
        /// </summary>
        private void SetChartBarTasks(DataTable Table, string sBarTasksColm)
        {
            // kludge
            if (sBarTasksColm == null || sBarTasksColm.Length == 0)
                return;

            if (Table == null || Table.Columns == null)
                return;

            if (Table.Columns[sBarTasksColm] == null)
                return;

            // add the tasklist sent by RaData
            for (int n = 0; n < Table.Rows.Count; n++)
            {
                ArrayList TaskList = (ArrayList)Table.Rows[n][sBarTasksColm];
                if (n < Chart1.Series[0].Points.Count)
                    Chart1.Series[0].Points[n].Tag = TaskList;
            }
        }
        /// ///////////////////////////////////////////////////////////////////
        // Rebuild
        private void Rebuild()
        {
            // if the chart/grid is refreshing from a timer
            // do not show the wait cursor
            System.Windows.Forms.Cursor cursor = null;

            // Manual rebuilds show the wait cursor and remember the previous one; timer rebuilds
            // leave cursor null so nothing is restored at the end.
            if (!bTimerRebuild)
            {
                cursor = System.Windows.Forms.Cursor.Current;
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            }
            // The connection string is a static on RaData, so it is set again before every query
            // in case the database was switched.
            radata.RaData.sSQLConnect = Program.DatabaseConnection.sSQLConnect;

            // The three bar-chart views go to RebuildChart; every other view, the alerts view
            // included, is built as a grid.
            radata.RaData.VIEWTYPE eView = GetSelectedView();

            switch (eView)
            {
                case radata.RaData.VIEWTYPE.RESALLOCBAR:
                case radata.RaData.VIEWTYPE.AVAILBAR:
                case radata.RaData.VIEWTYPE.RESREQBAR:
                    {
                        RebuildChart();
                        break;
                    }
                default:
                    {
                        RebuildGrid();
                        break;
                    }
            }

            // Both rebuild methods catch their own exceptions, so the cursor is restored even
            // after a failed query.
            if (cursor != null)
                System.Windows.Forms.Cursor.Current = cursor;
        }
        /// <summary>
        /// Copies the current selections into the query object: selected user, expanded project id
        /// list, picker dates, time period and view, with users always given as a user list. If
        /// setting a field throws, the error is shown and the caller still goes on to Query with
        /// whatever was set.
        /// </summary>
        private void SetupRaData(ref radata.RaData RaData)
        {
            string sUserId = GetSelectedUserId();
            ArrayList ProjectIds = GetSelectedProjects();
            DateTime StartDate = StartDateTimePicker.Value;
            DateTime EndDate = EndDateTimePicker.Value;
            radata.RaData.TIMEPERIOD eTimePeriod = GetSelectedTimePeriod();
            radata.RaData.VIEWTYPE eView = GetSelectedView();


            try
            {
                UserSet UserSet = new UserSet(Program.GlobalVars);
                radata.RaData.sSQLConnect = Program.DatabaseConnection.sSQLConnect;
                
                RaData.nShowUsers = radata.RaData.SHOWUSERS.USERLIST;
                RaData.sSelectedUserId = sUserId;
                RaData.SelectedProjectIds = ProjectIds;
                RaData.QueryStart = StartDate;
                RaData.QueryEnd = EndDate;
                RaData.nTimePeriod = eTimePeriod;
                RaData.nViewType = eView;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\r\n\r\n" + exception.StackTrace);
            }
        }
        private void RebuildChart()
        {
            try
            {
                // A fresh query object per rebuild; after Query, its TableResults and its
                // column-name properties describe how to bind the chart.
                radata.RaData RaData = new radata.RaData(Program.GlobalVars);
                SetupRaData(ref RaData);
                RaData.Query();
                ChartDataTable = RaData.TableResults;
                string sSeriesName = RaData.SeriesName;
                string sXValueMember = RaData.XValueMember;
                string sYValueMembers = RaData.YValueMembers;
                string sBarColorColm = RaData.BarColorColm;
                string sBarTasksColm = RaData.BarTasksColm;
                // Kept in a field because tooltips are looked up later, after this method returns.
                ToolTipColm = RaData.ToolTipColm;

                // Only the first series is used, and its name doubles as the Y axis title.
                Chart1.DataSource = ChartDataTable;
                Chart1.Series[0].Name = sSeriesName;
                Chart1.Series[0].XValueMember = sXValueMember;
                Chart1.Series[0].YValueMembers = sYValueMembers;
                Chart1.Series[0].IsValueShownAsLabel = true;
                // Legends are removed since the single series needs no key.
                Chart1.Legends.Clear();

                Chart1.ChartAreas[0].AxisY.Title = sSeriesName;
                // Interval 1 labels every bar, and the -45 degree angle keeps long category labels
                // from overlapping.
                Chart1.ChartAreas[0].AxisX.Interval = 1;
                Chart1.ChartAreas[0].AxisX.LabelStyle.Angle = -45;
                Chart1.ChartAreas[0].BorderColor = Color.LightGray;
                Chart1.ChartAreas[0].AxisX.MajorGrid.LineColor = Color.LightGray;
                Chart1.ChartAreas[0].AxisY.MajorGrid.LineColor = Color.LightGray;
                // DataBind creates the points from ChartDataTable, so colours and task tags can
                // only be attached after it.
                Chart1.DataBind();

                // kludge
                SetChartBarColors(ChartDataTable, sBarColorColm);
                SetChartBarTasks(ChartDataTable, sBarTasksColm);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\r\n\r\n" + exception.StackTrace);
            }
            // Runs whether or not the query succeeded, so the chart always replaces the grid on
            // this path.
            Chart1.Dock = DockStyle.Fill;
            Chart1.Visible = true;
            DataGridView1.Visible = false;
            // Mono's table layout gives a hidden control its cell too: the hidden one goes to the last row
            tableLayoutPanel1.SetRow(DataGridView1, 2);
            // Row 1 is the 100 percent row, so the visible control fills the space below the
            // settings.
            tableLayoutPanel1.SetRow(Chart1, 1);
        }
        /// <summary>
        /// The bar and its value label show the same tooltip for the hovered point index; other
        /// chart elements get no text.
        /// </summary>
        private void Chart1_GetToolTipText(object sender, ToolTipEventArgs e)
        {
            // Check selected chart element and set tooltip text
            ChartElementType element = e.HitTestResult.ChartElementType;

            if (element == ChartElementType.DataPoint)
            {
                e.Text = GetChartToolTip(e.HitTestResult.PointIndex);
            }
            else if (element == ChartElementType.DataPointLabel)
            {
                e.Text = GetChartToolTip(e.HitTestResult.PointIndex);
            }
        }
        /// <summary>
        /// Returns the tooltip column's text for bar nBar, or an empty string when there is no
        /// data, no tooltip column, or the index lies outside the rows, e.g. -1 when no point was
        /// hit.
        /// </summary>
        private string GetChartToolTip(int nBar)
        {
            if (ChartDataTable == null) return "";
            if (ChartDataTable.Rows == null || ChartDataTable.Rows.Count == 0) return "";
            if (ToolTipColm == null || ToolTipColm.Length == 0) return "";
            if (ChartDataTable.Columns[ToolTipColm] == null) return "";
            if (nBar < 0 || nBar >= ChartDataTable.Rows.Count) return "";

            return ChartDataTable.Rows[nBar][ToolTipColm].ToString();
        }
        private void RebuildGrid()
        {
            try
            {
                radata.RaData RaData = new radata.RaData(Program.GlobalVars);
                SetupRaData(ref RaData);
                RaData.Query();
                GridDataTable = RaData.TableResults;

                DataGridView1.AutoGenerateColumns = true;
                DataGridView1.DataSource = GridDataTable;

                // make changes to the grid layout
                DataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
                DataGridView1.AllowUserToResizeColumns = true;
                // Read-only with no new-row line, so the grid only displays results.
                DataGridView1.AllowUserToAddRows = false;
                DataGridView1.ReadOnly = true;
                DataGridView1.Visible = true;

                // build the grid with indents to show hierarchy
                BuildGridHierarchy(RaData);
                // Runs after BuildGridHierarchy, which only rewrites cell values; the style passes
                // address columns and rows by index.
                SetGridColumnAttributes(RaData);
                SetGridRowAttributes(RaData);

                // Auto-sizing is switched on only after the splitter and ellipsis columns set
                // their own AutoSizeMode to None, so those keep their 4 and 60 pixel widths while
                // the rest size to content.
                DataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
                DataGridView1.Invalidate();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\r\n\r\n" + exception.StackTrace);
            }

            // As in the chart path, the swap runs whether or not the query succeeded; the chart
            // moves to row 2 so the grid takes the filling row.
            DataGridView1.Dock = DockStyle.Fill;
            DataGridView1.Visible = true;
            Chart1.Visible = false;
            tableLayoutPanel1.SetRow(Chart1, 2);
            tableLayoutPanel1.SetRow(DataGridView1, 1);
            SetGridColumnWidths();
        }
        /// <summary>
        /// Each column index is looked up in RaData's lists of right-aligned, frozen, splitter and
        /// ellipsis columns, and a column can appear in several. A splitter that is also an
        /// ellipsis column ends with the ellipsis settings, width 60 and resizable, because those
        /// are applied later.
        /// </summary>
        private void SetGridColumnAttributes(radata.RaData RaData)
        {
            for (int nColm = 0; nColm < DataGridView1.Columns.Count; nColm++)
            {
                // right aligned
                if (RaData.RightAlignedColumns.IndexOf(nColm) >= 0)
                    DataGridView1.Columns[nColm].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

                // frozen columns
                if (RaData.FrozenColumns.IndexOf(nColm) >= 0)
                    DataGridView1.Columns[nColm].Frozen = true;

                // narrow, fixed-width splitter columns
                if (RaData.dgva.SplitterColumns.IndexOf(nColm) >= 0)
                {
                    // Splitter columns become 4-pixel blue bars without header text that the user
                    // cannot resize.
                    DataGridView1.Columns[nColm].HeaderText = "";
                    DataGridView1.Columns[nColm].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                    DataGridView1.Columns[nColm].MinimumWidth = 4; // Mono throws (.NET clamps) below the default minimum of 5
                    DataGridView1.Columns[nColm].Width = 4;
                    DataGridView1.Columns[nColm].Resizable = DataGridViewTriState.False;
                    DataGridView1.Columns[nColm].HeaderCell.Style.BackColor = Color.Blue;
                    DataGridView1.Columns[nColm].DefaultCellStyle.BackColor = Color.Blue;
                }
                bool bDotDot = (RaData.EllipsisColumns.IndexOf(nColm) >= 0) ? true : false;
                if (bDotDot)
                {
                    // Ellipsis columns start at 60 pixels but stay resizable so the user can widen
                    // them.
                    DataGridView1.Columns[nColm].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                    DataGridView1.Columns[nColm].Width = 60;
                    DataGridView1.Columns[nColm].Resizable = DataGridViewTriState.True;
                }
            }

            // Hide grid columns
            HideGroupColumns(DataGridView1, RaData.dgva);
        }
        /// <summary>
        /// Hides each grid column named in dgva.HiddenColumns; HideColumn skips names the grid does
        /// not contain.
        /// </summary>
        public static void HideGroupColumns(DataGridView DataGridView, DataGridViewAttributes dgva)
        {
            foreach (string sHiddenColumn in dgva.HiddenColumns)
            {
                HideColumn(DataGridView, sHiddenColumn);
            }
        }
        static void HideColumn(DataGridView DataGridView, string sColumn)
        {
            // Lookup by column name; a missing name yields null and nothing is hidden.
            DataGridViewColumn col = DataGridView.Columns[sColumn];

            if (col != null)
            {
                col.Visible = false;
            }
        }
        private void SetGridColumnWidths()
        {
        }
        /// <summary>
        /// Styles rows by index from RaData: wide rows get height 30 and a 12-point bold font,
        /// frozen rows stay in view while scrolling, splitter rows become 4-pixel blue bars.
        /// Shading comes from two maps keyed by text, ShadedRows by row index such as "3" and
        /// ShadedCells by row and column such as "3,2".
        /// </summary>
        private void SetGridRowAttributes(radata.RaData RaData)
        {
            for (int nRow = 0; nRow < DataGridView1.Rows.Count; nRow++)
            {
                // wide row
                if (RaData.WideRows.IndexOf(nRow) >= 0)
                {
                    DataGridView1.Rows[nRow].Height = 30;
                    DataGridView1.Rows[nRow].DefaultCellStyle.Font = new System.Drawing.Font(DefaultFont.FontFamily, 12, FontStyle.Bold);
                
                }

                // frozen
                if(RaData.FrozenRows.IndexOf(nRow) >= 0)
                    DataGridView1.Rows[nRow].Frozen = true;

                if (RaData.SplitterRows.IndexOf(nRow) >= 0)
                {
                    DataGridView1.Rows[nRow].Height = 4;
                    DataGridView1.Rows[nRow].Resizable = DataGridViewTriState.False;
                    DataGridView1.Rows[nRow].DefaultCellStyle.BackColor = Color.Blue;
                }

                // shade the row
                bool bShadeRow = false;
                Color RowColor = Color.LightGray;
                // The stored value is cast to int and read as an ARGB colour for the whole row.
                if (RaData.ShadedRows.ContainsKey(nRow.ToString()))
                {
                    bShadeRow = true;
                    RowColor = Color.FromArgb((int)RaData.ShadedRows[nRow.ToString()]);
                }
                for (int nColm = 0; nColm < DataGridView1.Rows[nRow].Cells.Count; nColm++)
                {
                    string sKey = nRow.ToString() + "," + nColm.ToString();

                    // individual cell shading
                    if(RaData.ShadedCells.ContainsKey(sKey))
                    {
                        // Cell colour is set first; if the row is shaded as well, the row colour
                        // below overwrites it in every non-splitter column.
                        DataGridView1.Rows[nRow].Cells[nColm].Style.BackColor = Color.FromArgb((int)RaData.ShadedCells[sKey]);
                    }

                    // do not shade the splitter columns
                    bool bNoShade = (RaData.SplitterColumns.IndexOf(nColm) >= 0) ? true : false;
                    // Splitter columns keep their blue so the divider stays visible across shaded
                    // rows.
                    if (bShadeRow && !bNoShade)
                    {
                        DataGridView1.Rows[nRow].Cells[nColm].Style.BackColor = RowColor;
                    }
                }
            }
        }
        /// <summary>
        /// Indents the text in RaData.sHierarchyColumn by four spaces per level from RowHierarchy;
        /// e.g. a row at level 2 holding "Design" becomes eight spaces followed by "Design". Rows
        /// absent from the map keep their text.
        /// </summary>
        private void BuildGridHierarchy(radata.RaData RaData)
        {
            for (int nRow = 0; nRow < DataGridView1.Rows.Count; nRow++)
            {
                if (RaData.RowHierarchy.ContainsKey(nRow))
                {
                    int nIndents = (int)RaData.RowHierarchy[nRow];

                    string sTask = DataGridView1.Rows[nRow].Cells[RaData.sHierarchyColumn].Value.ToString();
                    for(int nIndent = 0; nIndent < nIndents; nIndent++)
                    {
                        sTask = "    " + sTask;
                    }
                    DataGridView1.Rows[nRow].Cells[RaData.sHierarchyColumn].Value = sTask;
                }
            }
        }
        /// <summary>
        /// Fills every settings control from the database and registry with change handlers
        /// silenced. SetupDateControls runs before FillDateRangeComboBox, which overwrites the
        /// pickers for preset ranges, and SetupCollapseExpand runs after user, project and dates
        /// are set because it builds the summary label from them.
        /// </summary>
        private void SetupControls()
        {
            bSettingControls = true;

            FillUserComboBox();
            FillProjectComboBox();
            SetupDateControls();
            SetupRefresh();
            SetupDatabaseLabel();
            SetupSaveOptions();
            FillDateRangeComboBox();
            FillTimePeriodsComboBox();
            FillViewComboBox();
            SetupCollapseExpand();
            SetupVersionAndCopyright();

            bSettingControls = false;
        }
        /// <summary>
        /// Restores the custom start and end dates, stored as short date text, trimmed to midnight;
        /// missing or invalid values default to tomorrow and to two months after the start. A start
        /// earlier than now moves to tomorrow, and since a restored start is midnight even today's
        /// date counts as earlier. An end before the start is reset to start plus two months.
        /// </summary>
        private void SetupDateControls()
        {
            string sStart = Globals.GetRegKey("Resource Allocation" + sAppInstanceKey, "Start");
            string sEnd = Globals.GetRegKey("Resource Allocation" + sAppInstanceKey, "End");

            if (Globals.IsValidDate(sStart))
            {
                DateTime StartDate = Globals.StringToDateTime(sStart);
                StartDate = new DateTime(StartDate.Year, StartDate.Month, StartDate.Day, 0, 0, 0);
                StartDateTimePicker.Value = StartDate;
            }
            else
            {
                StartDateTimePicker.Value = DateTime.Now.AddDays(1);
            }

            if (Globals.IsValidDate(sEnd))
            {
                DateTime EndDate = Globals.StringToDateTime(sEnd);
                EndDate = new DateTime(EndDate.Year, EndDate.Month, EndDate.Day, 0, 0, 0);
                EndDateTimePicker.Value = EndDate;
            }
            else
            {
                EndDateTimePicker.Value = StartDateTimePicker.Value.AddMonths(2);
            }

            if (StartDateTimePicker.Value < DateTime.Now)
            {
                StartDateTimePicker.Value = DateTime.Now.AddDays(1);
            }
            if (EndDateTimePicker.Value < StartDateTimePicker.Value)
            {
                EndDateTimePicker.Value = StartDateTimePicker.Value.AddMonths(2);
            }
        }
        /// <summary>
        /// Applies the stored panel visibility, defaulting to shown when nothing is stored, then
        /// rebuilds the caption from the saved designer text and refreshes the summary label.
        /// </summary>
        private void SetupCollapseExpand()
        {
            string sExpand = Globals.GetRegKey("Resource Allocation" + sAppInstanceKey, "Show settings panel");
            if (sExpand == null || sExpand.Length == 0)
                sExpand = "1";
            bool bExpand = Globals.StringToBool(sExpand);

            SettingsPanel.Visible = bExpand;
            // Fill docking makes the button span the header row so the summary label can sit at
            // its right edge.
            CollapseExpandButton.Dock = DockStyle.Fill;

            string sArrow = SettingsPanel.Visible ? GlobalUpArrow : GlobalDownArrow;
            CollapseExpandButton.Text = sArrow + sCollapseExpandButtonText;

            SetupSettingsBtnLabel();
        }
        /// <summary>
        /// The summary label is shown only while SettingsPanel is collapsed, so the current choices
        /// stay readable in the header.
        /// </summary>
        private void SetupSettingsBtnLabel()
        {
            Label SettingsBtnLabel = GetSettingsBtnLabel();

            if(SettingsBtnLabel != null)
            {
                SettingsBtnLabel.Visible = !SettingsPanel.Visible;
                SettingsBtnLabel.Text = GetSettingsBtnLabelText();
            }
        }
        /// <summary>
        /// Finds the summary label inside CollapseExpandButton by name and creates it on first use,
        /// so later calls reuse the same control.
        /// </summary>
        private Label GetSettingsBtnLabel()
        {
            Label SettingsBtnLabel = null;

            Control[] Controls = CollapseExpandButton.Controls.Find("SettingsBtnLabel", true);
            if (Controls == null || Controls.Length == 0)
            {
                SettingsBtnLabel = new Label();
                SettingsBtnLabel.Name = "SettingsBtnLabel";
                SettingsBtnLabel.Text = GetSettingsBtnLabelText();
                SettingsBtnLabel.Font = new Font(SettingsBtnLabel.Font.FontFamily, 8);
                // A wide label docked right with right-aligned text keeps the summary at the
                // button's right end.
                SettingsBtnLabel.Width = 1000;
                SettingsBtnLabel.Height = CollapseExpandButton.Height;
                SettingsBtnLabel.Dock = DockStyle.Right;
                SettingsBtnLabel.TextAlign = ContentAlignment.MiddleRight;
                SettingsBtnLabel.ForeColor = Color.Black;
                SettingsBtnLabel.BackColor = Color.Transparent;
                // Clicks on the label are forwarded to the button, so clicking the summary also
                // toggles the panel.
                SettingsBtnLabel.Click += (object sender, EventArgs args) => { InvokeOnClick(CollapseExpandButton, args); };

                CollapseExpandButton.Controls.Add(SettingsBtnLabel);
            }
            else
            {
                SettingsBtnLabel = (Label)Controls[0];
            }
            return SettingsBtnLabel;
        }
        /// <summary>
        /// Builds text such as "user, start - end, project", leaving out the project part when no
        /// name is found. Both the user and project sets are filled from the database on each call,
        /// and the project id is passed with a FOLD: prefix removed.
        /// </summary>
        private string GetSettingsBtnLabelText()
        {
            string sRtn = "";

            UserSet UserSet = new UserSet(Program.GlobalVars);
            BaseDataSet ProjectSet = new ProjectSet(Program.GlobalVars);
            UserSet.Fill();
            ProjectSet.Fill();

            string sSelectedUserId = GetSelectedUserId();
            string sSelectedProjectId = GetSelectedProjId(true);
            string sSelectedUser = UserSet.GetValue(sSelectedUserId, "User");
            string sSelectedProjectName = ProjectSet.GetValue(sSelectedProjectId, "Name");
            string sDateStart = StartDateTimePicker.Value.ToShortDateString();
            string sDateEnd = EndDateTimePicker.Value.ToShortDateString();

            sRtn += sSelectedUser + ", ";
            sRtn += sDateStart + " - ";
            sRtn += sDateEnd;

            if (sSelectedProjectName != null && sSelectedProjectName.Length > 0)
                sRtn += ", " + sSelectedProjectName;

            return sRtn;
        }
        private void SetupVersionAndCopyright()
        {
            // Line breaks are removed so the build text fits the single-line label; the year comes
            // from the clock at run time.
            string sVersion = cysafen.Version.BuildDateAsText;
            sVersion = sVersion.Replace("\r", "");
            sVersion = sVersion.Replace("\n", "");

            String sData = String.Format("Build: {0}, ©Copyright {1}  FenmeNex®", sVersion, DateTime.Now.Year);
            VersionAndCopyrightLabel.Text = sData + "   ";
        }
        /// <summary>
        /// Lists users grouped by folder from the global user set, then selects the stored user id.
        /// A stored id for which QueryById returns 0 is cleared from the registry, and with no
        /// usable stored id the first admin user is selected.
        /// </summary>
        private void FillUserComboBox()
        {
            List<TreeListItem> Users = new List<TreeListItem>();

            // empty the control
            UserComboBox.Items.Clear();

            int nCountLimit = 0;

            UserSet Set = new BaseDataSet(Program.GlobalVars).GetGlobalUserSet(false);
            foreach (TreeListItem Node in Set.BuildArrayListByFolder
                (null, nCountLimit, false, false))
            {
                UserComboBox.Items.Add(Node);
            }

            string sUserId = Globals.GetRegKey("Resource Allocation" + sAppInstanceKey, "UserId");
            if (sUserId != null && sUserId.Length > 0)
            {
                UserSet UserSet = new UserSet(Program.GlobalVars);
                int nId = UserSet.QueryById(sUserId);
                // A result of 0 is treated as the stored user not existing in this database.
                if (nId == 0)
                {
                    // reset
                    sUserId = "";
                    Globals.SetRegKey("Resource Allocation" + sAppInstanceKey, "UserId", "");
                }
            }

            if (sUserId == null || sUserId.Length == 0)
            {
                sUserId = Set.GetFirstAdminUserId();
            }
            Globals.FindAndSelectByValue(UserComboBox, sUserId);
        }
        /// <summary>
        /// Rebuilds the project list in the grouping named by the stored Show project list value: a
        /// flat list for NONE or PROJLIST, or entries by folder, portfolio or assembly line.
        /// Selection then tries, in order, a stored project, folder, portfolio and assembly line,
        /// and falls back to the first item.
        /// </summary>
        private void FillProjectComboBox()
        {
            radata.RaData.SHOWPROJECTS nShowProjs = (radata.RaData.SHOWPROJECTS)Globals.StringToLong
                (Globals.GetRegKey("Resource Allocation" + sAppInstanceKey, "Show project list"));

            ProjectComboBox.Items.Clear();
            ProjectSet ProjSet = new ProjectSet(Program.GlobalVars);
            // The sort order is set before QueryActive so the active projects come back ordered by
            // name.
            ProjSet.sDbOrderBy = "[Projects].[Name]";
            ProjSet.QueryActive();

            ArrayList itemlist = new ArrayList();
            if (nShowProjs == radata.RaData.SHOWPROJECTS.NONE || nShowProjs == radata.RaData.SHOWPROJECTS.PROJLIST)
            {
                ProjSet.FillDropDownArrayList(ref itemlist, true);
            }
            if (nShowProjs == radata.RaData.SHOWPROJECTS.FOLDIST)
            {
                itemlist.AddRange(ProjSet.BuildArrayListByFolder(null, 0, true, false));
            }
            if (nShowProjs == radata.RaData.SHOWPROJECTS.PORTLIST)
            {
                ProjSet.FillDropDownArrayListByPortfolio(ref itemlist, true);
            }
            if (nShowProjs == radata.RaData.SHOWPROJECTS.ASSYLIST)
            {
                ProjSet.FillDropDownArrayListByAssemblyLine(ref itemlist, true);
            }
            foreach (TreeListItem Item in itemlist)
            {
                ProjectComboBox.Items.Add(Item);
            }
            bool bSelected = false;

            if (!bSelected) bSelected = SelectLastProjectFromReg();
            if (!bSelected) bSelected = SelectLastFolderFromReg();
            if (!bSelected) bSelected = SelectLastPortfolioFromReg();
            if (!bSelected) bSelected = SelectLastAssemblyLineFromReg();
            if (!bSelected && ProjectComboBox.Items.Count > 0) ProjectComboBox.SelectedIndex = 0;
        }
        /// <summary>
        /// Succeeds when GetProjectSet finds a project for the stored id, which is then selected by
        /// value.
        /// </summary>
        private bool SelectLastProjectFromReg()
        {
            string sProjId = Globals.GetRegKey("Resource Allocation" + sAppInstanceKey, "ProjectId");
            if (new BaseDataSet(Program.GlobalVars).GetProjectSet(sProjId, false) != null)
            {
                Globals.FindAndSelectByValue(ProjectComboBox, sProjId);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Only a stored value starting with FOLD: qualifies; the prefix is removed to check that
        /// an id follows and added back for the lookup. Returns true whenever an id follows the
        /// prefix.
        /// </summary>
        private bool SelectLastFolderFromReg()
        {
            string sProjId = Globals.GetRegKey("Resource Allocation" + sAppInstanceKey, "ProjectId");
            if (sProjId == null || sProjId.Length == 0 || sProjId.IndexOf("FOLD:") != 0)
                return false;

            sProjId = sProjId.Replace("FOLD:", "");
            if (sProjId != null && sProjId.Length > 0)
            {
                Globals.FindAndSelectByValue(ProjectComboBox, "FOLD:" + sProjId);
            }
            return sProjId != null && sProjId.Length > 0;
        }
        /// <summary>
        /// Same pattern as SelectLastFolderFromReg for values starting with PORT:.
        /// </summary>
        private bool SelectLastPortfolioFromReg()
        {
            string sProjId = Globals.GetRegKey("Resource Allocation" + sAppInstanceKey, "ProjectId");
            if (sProjId == null || sProjId.Length == 0 || sProjId.IndexOf("PORT:") != 0)
                return false;

            sProjId = sProjId.Replace("PORT:", "");
            if (sProjId != null && sProjId.Length > 0)
            {
                Globals.FindAndSelectByValue(ProjectComboBox, "PORT:" + sProjId);
            }
            return sProjId != null && sProjId.Length > 0;
        }
        /// <summary>
        /// Same pattern as SelectLastFolderFromReg for values starting with ASSY:.
        /// </summary>
        private bool SelectLastAssemblyLineFromReg()
        {
            string sProjId = Globals.GetRegKey("Resource Allocation" + sAppInstanceKey, "ProjectId");
            if (sProjId == null || sProjId.Length == 0 || sProjId.IndexOf("ASSY:") != 0)
                return false;

            sProjId = sProjId.Replace("ASSY:", "");
            if (sProjId != null && sProjId.Length > 0)
            {
                Globals.FindAndSelectByValue(ProjectComboBox, "ASSY:" + sProjId);
            }
            return sProjId != null && sProjId.Length > 0;
        }
        /// <summary>
        /// Each item's value equals its display text, and UpdateDateRangesFromComboBox compares
        /// against these exact strings, so a renamed item needs the same change there. The stored
        /// range defaults to Next 30 days, and the pickers are editable only for Custom dates.
        /// </summary>
        private void FillDateRangeComboBox()
        {
            // empty the control
            DateRangeComboBox.Items.Clear();

            DateRangeComboBox.Items.Add(new TreeListItem("This week", "This week", new Bitmap(Properties.Resources.calendar), 0));
            DateRangeComboBox.Items.Add(new TreeListItem("Next week", "Next week", new Bitmap(Properties.Resources.calendar), 0));
            DateRangeComboBox.Items.Add(new TreeListItem("Next 14 days", "Next 14 days", new Bitmap(Properties.Resources.calendar), 0));
            DateRangeComboBox.Items.Add(new TreeListItem("Next 30 days", "Next 30 days", new Bitmap(Properties.Resources.calendar), 0));
            DateRangeComboBox.Items.Add(new TreeListItem("Next 60 days", "Next 60 days", new Bitmap(Properties.Resources.calendar), 0));
            DateRangeComboBox.Items.Add(new TreeListItem("Next 90 days", "Next 90 days", new Bitmap(Properties.Resources.calendar), 0));
            DateRangeComboBox.Items.Add(new TreeListItem("Custom dates", "Custom dates", new Bitmap(Properties.Resources.calendar), 0));

            string sDateRange = Globals.GetRegKey("Resource Allocation" + sAppInstanceKey, "Date range");
            if (sDateRange == null || sDateRange.Length == 0)
                sDateRange = "Next 30 days";
            Globals.FindAndSelectByValue(DateRangeComboBox, sDateRange);

            bool bCustomBehavior = (sDateRange == "Custom dates") ? true : false;
            StartDateTimePicker.Enabled = bCustomBehavior;
            EndDateTimePicker.Enabled = bCustomBehavior;

            // Recomputes the picker dates for a preset range without rebuilding and without
            // touching the time period, which FillTimePeriodsComboBox restores next.
            UpdateDateRangesFromComboBox(false, false);
        }
        /// <summary>
        /// Items carry TIMEPERIOD values; Days is selected first so there is a selection, then the
        /// stored period, saved as its integer value, is looked up by value.
        /// </summary>
        private void FillTimePeriodsComboBox()
        {
            TimePeriodComboBox.Items.Clear();
            TimePeriodComboBox.Items.Add(new TreeListItem("Default", radata.RaData.TIMEPERIOD.NONE, new Bitmap(Properties.Resources.calendar), 0));
            TimePeriodComboBox.Items.Add(new TreeListItem("Days", radata.RaData.TIMEPERIOD.DAY, new Bitmap(Properties.Resources.calendar), 0));
            TimePeriodComboBox.Items.Add(new TreeListItem("Weeks", radata.RaData.TIMEPERIOD.WEEK, new Bitmap(Properties.Resources.calendar), 0));
            TimePeriodComboBox.Items.Add(new TreeListItem("Months", radata.RaData.TIMEPERIOD.MONTH, new Bitmap(Properties.Resources.calendar), 0));
            TimePeriodComboBox.Items.Add(new TreeListItem("Quarters", radata.RaData.TIMEPERIOD.QUARTER, new Bitmap(Properties.Resources.calendar), 0));
            TimePeriodComboBox.Items.Add(new TreeListItem("Years", radata.RaData.TIMEPERIOD.YEAR, new Bitmap(Properties.Resources.calendar), 0));

            TimePeriodComboBox.SelectedIndex = 1;

            int nTimePeriod = Globals.StringToLong
                (Globals.GetRegKey("Resource Allocation" + sAppInstanceKey, "Time period"));
            Globals.FindAndSelectByValue(TimePeriodComboBox, nTimePeriod);
        }
        /// <summary>
        /// Items carry VIEWTYPE values; a stored view above 0 is looked up by value, otherwise the
        /// first item, the bar chart, is selected.
        /// </summary>
        private void FillViewComboBox()
        {
            ViewComboBox.Items.Clear();
            ViewComboBox.Items.Add(new TreeListItem("Bar chart", radata.RaData.VIEWTYPE.RESALLOCBAR, new Bitmap(Properties.Resources.chart), 0));
            ViewComboBox.Items.Add(new TreeListItem("Task grid (task hierarchy)", radata.RaData.VIEWTYPE.TASKGRID, new Bitmap(Properties.Resources.grid), 0));
            ViewComboBox.Items.Add(new TreeListItem("Task grid (resource hierarchy)", radata.RaData.VIEWTYPE.USERGRID, new Bitmap(Properties.Resources.grid), 0));
            ViewComboBox.Items.Add(new TreeListItem("Availability bar chart", radata.RaData.VIEWTYPE.AVAILBAR, new Bitmap(Properties.Resources.chart), 0));
            ViewComboBox.Items.Add(new TreeListItem("Resource requirements bar chart", radata.RaData.VIEWTYPE.RESREQBAR, new Bitmap(Properties.Resources.chart), 0));
            ViewComboBox.Items.Add(new TreeListItem("Resource requirements grid", radata.RaData.VIEWTYPE.RESREQGRID, new Bitmap(Properties.Resources.grid), 0));
            ViewComboBox.Items.Add(new TreeListItem("Resource alerts", radata.RaData.VIEWTYPE.ALERTSGRID, new Bitmap(Properties.Resources.warning), 0));

            int nView = Globals.StringToLong(Globals.GetRegKey("Resource Allocation" + sAppInstanceKey, "View"));
            if (nView > 0)
            {
                Globals.FindAndSelectByValue(ViewComboBox, nView);
            }
            else
            {
                ViewComboBox.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Loads auto-refresh on/off and the period in minutes, raising a stored period below the
        /// control's minimum of 1 to 1. The period box, its label and the progress ring are enabled
        /// or shown only while auto-refresh is on.
        /// </summary>
        private void SetupRefresh()
        {
            bool bRefresh = Globals.StringToBool(Globals.GetRegKey("Resource Allocation" + sAppInstanceKey, "Autorefresh"));
            int nMins = Math.Max(Globals.StringToLong(Globals.GetRegKey("Resource Allocation" + sAppInstanceKey, "Refresh mins")), (int)RefreshNumericUpDown.Minimum);

            RefreshNumericUpDown.Value = nMins;
            RefreshCheckBox.Checked = bRefresh;
            RefreshNumericUpDown.Enabled = bRefresh;
            RefreshLabelPeriod.Enabled = bRefresh;
            RefreshProgressBar.Visible = bRefresh;
        }
        private void SetupDatabaseLabel()
        {
            // Shows the server and database names of the current connection.
            DatabaseLabel.Text = Program.DatabaseConnection.sSQLConnectServer + ", " + Program.DatabaseConnection.sSQLConnectDatabase;
        }
        /// <summary>
        /// Restores the two save check boxes. The first time either is on, all users and groups are
        /// loaded into SaveUserIds and the rotation is reset so saving starts at the first id;
        /// later calls keep the list and position.
        /// </summary>
        private void SetupSaveOptions()
        {
            bool bSaveDb = Globals.StringToBool(Globals.GetRegKey("Resource Allocation" + sAppInstanceKey, "SaveDb"));
            bool bSaveFile = Globals.StringToBool(Globals.GetRegKey("Resource Allocation" + sAppInstanceKey, "SaveFile"));

            bool bSaveResults = bSaveDb || bSaveFile;

            SaveDbCheckBox.Checked = bSaveDb;
            SaveFileCheckBox.Checked = bSaveFile;

            if (bSaveResults && SaveUserIds.Count == 0)
            {
                SaveUserIds = new ArrayList();
                UserSet UserSet = new UserSet(Program.GlobalVars);
                UserSet.Fill();
                SaveUserIds = UserSet.GetAllUsersAndGroups();
                sLastSavedUserId = "";
                nLastSavedDays = 0;
            }
        }
        /// <summary>
        /// Returns the id after sLastSavedUserId, wrapping at the end; an empty or unknown last id
        /// gives IndexOf -1, so the first id is returned. E.g. with [A, B, C] and last C, the index
        /// becomes 3 and wraps to 0, returning A.
        /// </summary>
        private string GetNextSavedUserId()
        {
            if (SaveUserIds.Count == 0)
                return "";

            int n = SaveUserIds.IndexOf(sLastSavedUserId);
            n++;
            if (n < 0 || n >= SaveUserIds.Count)
                n = 0;

            return (string)SaveUserIds[n];
        }
        /// <summary>
        /// Each user is saved twice in a row, a 14-day query and then, on the next call, a 60-day
        /// query for the same user, before moving to the next id. With ids A and B, successive
        /// calls save A 14, A 60, B 14, B 60, A 14.
        /// </summary>
        private void SaveNextUserResourceAllocationResults()
        {
            // The count is raised here before the worker starts, so only one save runs at a time.
            if (nSaveResultsThreads > 0)
                return;

            // 0 is the starting state and 60 ends a user's pair; both move on to the next user.
            if(nLastSavedDays == 0 || nLastSavedDays == 60)
            {
                // query the next pair of users, next user only runs at 14 days
                nLastSavedDays = 14;
                sLastSavedUserId = GetNextSavedUserId();
            }
            else
            {
                // querying 14 grabs the next 60 from the next day
                nLastSavedDays = 60;
            }

            // if called too soon after startup
            if (sLastSavedUserId == null || sLastSavedUserId.Length == 0)
                sLastSavedUserId = GetNextSavedUserId();

            // Still empty means SaveUserIds has no entries, so there is nothing to save.
            if (sLastSavedUserId == null || sLastSavedUserId.Length == 0)
                return;

            try
            {
                // Raised on the UI thread before the thread starts and lowered by the worker when
                // done; because later calls return early until then, nLastSavedDays and
                // sLastSavedUserId stay unchanged while the worker reads them.
                Interlocked.Increment(ref nSaveResultsThreads);
                Thread thread = new Thread(() => { QueryAndWriteResultsThread(); });
                thread.Start();
            }
            catch
            {
                // If creating or starting the thread throws, the count is lowered again so later
                // ticks can retry.
                Interlocked.Decrement(ref nSaveResultsThreads);
            }
        }
        /// <summary>
        /// Runs on the background thread: queries bar-chart allocation data for the saved user
        /// across all projects, from today's midnight for nLastSavedDays days, then writes it to
        /// the database and/or a file according to the check boxes. Exceptions are swallowed so the
        /// counter below is always lowered.
        /// </summary>
        void QueryAndWriteResultsThread()
        {
            try
            {
                DateTime Start = DateTime.Now;
                Start = new DateTime(Start.Year, Start.Month, Start.Day, 0, 0, 0);
                DateTime End = Start.AddDays(nLastSavedDays);

                radata.RaData RaData = new radata.RaData(Program.GlobalVars);
                radata.RaData.sSQLConnect = Program.DatabaseConnection.sSQLConnect;

                RaData.nShowUsers = radata.RaData.SHOWUSERS.USERLIST;
                RaData.sSelectedUserId = sLastSavedUserId;
                RaData.SelectedProjectIds = new ArrayList();
                RaData.QueryStart = Start;
                RaData.QueryEnd = End;
                // With 21 days as the cut-off, 14-day saves use daily periods and 60-day saves
                // weekly ones.
                RaData.nTimePeriod = (nLastSavedDays <= 21) ? radata.RaData.TIMEPERIOD.DAY : radata.RaData.TIMEPERIOD.WEEK;
                RaData.nViewType = radata.RaData.VIEWTYPE.RESALLOCBAR;
                RaData.Query();
                if(SaveDbCheckBox.Checked)
                    RaData.WriteQueryResultsToDb();
                if(SaveFileCheckBox.Checked)
                    RaData.WriteQueryResultsToFile(nLastSavedDays);
            }
            catch
            {
                ;
            }

            Interlocked.Decrement(ref nSaveResultsThreads);
        }
        /// <summary>
        /// Value of the selected user item, or empty when nothing is selected.
        /// </summary>
        private string GetSelectedUserId()
        {
            if (UserComboBox.SelectedIndex < 0)
                return "";

            TreeListItem item = (UserComboBox.Items[UserComboBox.SelectedIndex] as TreeListItem);
            if (item == null)
                return "";

            return (string)item.Value;
        }
        /// <summary>
        /// Returns the raw value of the selected project item; with bParseSelectedValue true a
        /// FOLD: prefix is removed, while PORT: and ASSY: prefixes stay.
        /// </summary>
        private string GetSelectedProjId(bool bParseSelectedValue)
        {
            if (ProjectComboBox.SelectedIndex < 0)
                return "";

            TreeListItem item = (ProjectComboBox.Items[ProjectComboBox.SelectedIndex] as TreeListItem);
            if (item == null)
                return "";

            string sProjId = (string)item.Value;

            // showing list by folder
            if (bParseSelectedValue && sProjId.IndexOf("FOLD:") == 0)
            {
                sProjId = sProjId.Replace("FOLD:", "");
            }

            return sProjId;
        }
        /// <summary>
        /// Turns the project selection into the id list for RaData: no selection gives an empty
        /// list, an id GetProjectSet resolves gives that id alone, and FOLD:, PORT: or ASSY: values
        /// are expanded by querying the projects in that group.
        /// </summary>
        private ArrayList GetSelectedProjects()
        {
            ArrayList SelectedProjects = new ArrayList();
            string sProjId = GetSelectedProjId(false);
            if (string.IsNullOrEmpty(sProjId))
                return SelectedProjects;

            // normal
            ProjectSet ProjectSet = new BaseDataSet(Program.GlobalVars).GetProjectSet(sProjId, true);
            if (ProjectSet != null)
            {
                SelectedProjects.Add(sProjId);
                return SelectedProjects;
            }

            // one folder
            if (sProjId.IndexOf("FOLD:") == 0)
            {
                string sFolderId = sProjId.Replace("FOLD:", "");
                SelectedProjects = new ProjectSet(Program.GlobalVars).QueryByFolder(sFolderId, true);
            }

            // portfolio of stuff
            else if (sProjId.IndexOf("PORT:") == 0)
            {
                string sPortfolioId = sProjId.Replace("PORT:", "");
                SelectedProjects = new ProjectSet(Program.GlobalVars).QueryByPortfolio(sPortfolioId, true);
                // A portfolio or assembly line with no projects gets one placeholder id in place
                // of an empty list; folder results are returned as queried.
                if (SelectedProjects.Count == 0)
                    SelectedProjects.Add("NO_PROJECTS_IN_SELECTION");
            }

            // assembly line of stuff
            else if (sProjId.IndexOf("ASSY:") == 0)
            {
                string sAssyLineId = sProjId.Replace("ASSY:", "");
                SelectedProjects = new ProjectSet(Program.GlobalVars).QueryByAssemblyLine(sAssyLineId, true);
                if (SelectedProjects.Count == 0)
                    SelectedProjects.Add("NO_PROJECTS_IN_SELECTION");
            }

            return SelectedProjects;
        }
        private string GetSelectedDateRange()
        {
            if (DateRangeComboBox.SelectedIndex < 0)
                return "";

            TreeListItem item = (DateRangeComboBox.Items[DateRangeComboBox.SelectedIndex] as TreeListItem);
            if (item == null)
                return "";

            return (string)item.Value;
        }
        /// <summary>
        /// Defaults to weekly periods when nothing usable is selected.
        /// </summary>
        private radata.RaData.TIMEPERIOD GetSelectedTimePeriod()
        {
            if (TimePeriodComboBox.SelectedIndex < 0)
                return radata.RaData.TIMEPERIOD.WEEK;

            TreeListItem item = (TimePeriodComboBox.Items[TimePeriodComboBox.SelectedIndex] as TreeListItem);
            if (item == null)
                return radata.RaData.TIMEPERIOD.WEEK;

            return (radata.RaData.TIMEPERIOD)item.Value;
        }
        /// <summary>
        /// Defaults to the allocation bar chart when nothing usable is selected.
        /// </summary>
        private radata.RaData.VIEWTYPE GetSelectedView()
        {
            if (ViewComboBox.SelectedIndex < 0)
                return radata.RaData.VIEWTYPE.RESALLOCBAR;

            TreeListItem item = (ViewComboBox.Items[ViewComboBox.SelectedIndex] as TreeListItem);
            if (item == null)
                return radata.RaData.VIEWTYPE.RESALLOCBAR;

            return (radata.RaData.VIEWTYPE)item.Value;
        }
        /// <summary>
        /// Sets chart and grid visibility from the selected view; views in neither case, such as
        /// the alerts grid, hide both.
        /// </summary>
        private void ShowChartOrGrid()
        {
            radata.RaData.VIEWTYPE eView = GetSelectedView();

            bool bShowChart = false;
            bool bShowGrid = false;

            switch (eView)
            {
                case radata.RaData.VIEWTYPE.RESALLOCBAR:
                case radata.RaData.VIEWTYPE.AVAILBAR:
                case radata.RaData.VIEWTYPE.RESREQBAR:
                    {
                        bShowChart = true;
                        break;
                    }
                case radata.RaData.VIEWTYPE.TASKGRID:
                case radata.RaData.VIEWTYPE.USERGRID:
                case radata.RaData.VIEWTYPE.RESREQGRID:
                    {
                        bShowGrid = true;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            Chart1.Visible = bShowChart;
            DataGridView1.Visible = bShowGrid;
        }
        /// <summary>
        /// Creates a fresh timer each call; its first tick, half a second later, runs Rebuild once.
        /// </summary>
        private void SetInitialRebuildTimer()
        {
            InitialRebuildTimer = new System.Windows.Forms.Timer();
            InitialRebuildTimer.Interval = 500;
            InitialRebuildTimer.Tick += new EventHandler(InitialRebuildTimer_Tick);
            InitialRebuildTimer.Start();
        }
        private void InitialRebuildTimer_Tick(object sender, EventArgs e)
        {
            // Stopped before Rebuild so the rebuild happens only once even if it takes longer than
            // the interval.
            InitialRebuildTimer.Stop();
            Rebuild();
        }
        private void SetUpdateDateRangeTimer()
        {
            // Today's midnight is the baseline, so the first change is seen on the first hourly
            // tick after the next midnight.
            LastUpdateDateRange = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
            UpdateDateRangeTimer = new System.Windows.Forms.Timer();
            UpdateDateRangeTimer.Interval = 60 * 60 * 1000;   // 1 hour in milliseconds
            UpdateDateRangeTimer.Tick += new EventHandler(UpdateDateRangeTimer_Tick);
            UpdateDateRangeTimer.Start();
        }
        private void UpdateDateRangeTimer_Tick(object sender, EventArgs e)
        {
            // E.g. with the baseline on the 5th, ticks that day do nothing; the first tick on the
            // 6th recomputes preset ranges and rebuilds, keeping the chosen time period, then
            // moves the baseline to the 6th. Custom dates are left as they are.
            DateTime Today = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
            if (LastUpdateDateRange < Today)
            {
                UpdateDateRangesFromComboBox(true, false);
                LastUpdateDateRange = Today;
            }
        }
        /// <summary>
        /// Advances the progress ring by elapsed seconds on each tick and rebuilds once elapsed
        /// minutes reach the refresh period; e.g. with 5 minutes the ring's maximum is 300 and the
        /// rebuild comes after 300 seconds.
        /// </summary>
        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            TimeSpan timespan = DateTime.Now - TimerStarted;
            double dSpanMins = timespan.TotalMinutes;
            double dSpanSecs = timespan.TotalSeconds;
            RefreshProgressBar.Value = (long)dSpanSecs;
            RefreshProgressBar.Invalidate();

            double dValue = (double)RefreshNumericUpDown.Value;
            if (dSpanMins < dValue)
                return;

            // The timer is stopped during the rebuild so ticks do not pile up, and the countdown
            // restarts from now afterwards.
            RefreshTimer.Stop();
            // Marks the rebuild as timer-driven so no wait cursor is shown.
            bTimerRebuild = true;
            Rebuild();
            bTimerRebuild = false;

            RestartFreshTimer();
        }
        /// <summary>
        /// Replaces the timer with one whose interval is the progress maximum times 10 ms, one
        /// hundredth of the period; with Maximum 300 seconds it ticks every 3000 ms.
        /// RefreshProgressBar.Maximum must already hold the period in seconds.
        /// </summary>
        private void RestartFreshTimer()
        {
            RefreshTimer.Stop();

            RefreshTimer = new System.Windows.Forms.Timer();
            RefreshTimer.Interval = (int)RefreshProgressBar.Maximum * 10;
            RefreshTimer.Tick += new EventHandler(RefreshTimer_Tick);
            RefreshTimer.Start();
            TimerStarted = DateTime.Now;
        }
        private void SaveTimer_Tick(object sender, EventArgs e)
        {
            if (SaveDbCheckBox.Checked || SaveFileCheckBox.Checked)
            {
                SaveNextUserResourceAllocationResults();
            }
        }
        /// <summary>
        /// Each tick starts at most one save, so a full pass over n users takes at least 2n ticks,
        /// i.e. 4n minutes.
        /// </summary>
        private void StartSaveTimer()
        {
            SaveTimer.Stop();
            SaveTimer = new System.Windows.Forms.Timer();
            SaveTimer.Interval = 2 * 60 * 1000;  // 2 mins in milliseconds
            SaveTimer.Tick += new EventHandler(SaveTimer_Tick);
            SaveTimer.Start();
        }

        /// <summary>
        /// Toggles the panel, stores the new state, then rebuilds the caption arrow and the summary
        /// label.
        /// </summary>
        private void CollapseExpandButton_Click(object sender, EventArgs e)
        {
            SettingsPanel.Visible = !SettingsPanel.Visible;
            Globals.SetRegKey("Resource Allocation" + sAppInstanceKey, "Show settings panel", SettingsPanel.Visible ? "1" : "0");
            SetupCollapseExpand();
        }
        /// <summary>
        /// User-driven changes store the new id, refresh the summary and requery; changes made
        /// while controls are being filled are ignored.
        /// </summary>
        private void UserComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (bSettingControls)
                return;

            string sUserId = GetSelectedUserId();
            Globals.SetRegKey("Resource Allocation" + sAppInstanceKey, "UserId", sUserId);

            SetupSettingsBtnLabel();
            Rebuild();
        }
        /// <summary>
        /// Stores the raw value with any prefix, which the Select...FromReg methods need to restore
        /// group selections.
        /// </summary>
        private void ProjectComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (bSettingControls)
                return;

            string sProjId = GetSelectedProjId(false);
            Globals.SetRegKey("Resource Allocation" + sAppInstanceKey, "ProjectId", sProjId);

            SetupSettingsBtnLabel();
            Rebuild();
        }
        /// <summary>
        /// Stores the range name, then recomputes the pickers, picks a matching time period and
        /// rebuilds.
        /// </summary>
        private void DateRangeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (bSettingControls)
                return;

            string sDateRange = GetSelectedDateRange();
            if (sDateRange == null || sDateRange.Length == 0)
                return;
            Globals.SetRegKey("Resource Allocation" + sAppInstanceKey, "Date range", sDateRange);


            UpdateDateRangesFromComboBox(true, true);
        }
        /// <summary>
        /// Sets the pickers for the selected preset: This week and Next 14/30/60/90 days start
        /// today, Next week starts on the week-start day, and Custom dates only enables the
        /// pickers. bRebuild asks for a requery, and bChooseTimePeriod selects days for ranges up
        /// to 14 days and weeks for longer or custom ranges.
        /// </summary>
        private void UpdateDateRangesFromComboBox(bool bRebuild, bool bChooseTimePeriod)
        {
            string sDateRange = GetSelectedDateRange();
            if (sDateRange == null || sDateRange.Length == 0)
                return;

            // The flag is raised so picker and time period events caused here return early: the
            // computed dates are not stored as custom Start/End values and the chosen period is
            // not saved. The earlier value is restored afterwards, so a call from SetupControls
            // leaves it raised.
            bool bLocalSetting = bSettingControls;
            bSettingControls = true;

            // this week
            DateTime Today = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
            if (sDateRange == "This week")
            {
                StartDateTimePicker.Value = Today;
                EndDateTimePicker.Value = Today.AddDays(7);

                StartDateTimePicker.Enabled = false;
                EndDateTimePicker.Enabled = false;
                if (bChooseTimePeriod)
                    Globals.FindAndSelectByValue(TimePeriodComboBox,
                        (int)radata.RaData.TIMEPERIOD.DAY);
            }

            // next week
            if (sDateRange == "Next week")
            {
                DateTime NextWeek = Today;
                // Walks forward to the first week-start day from today, today included; e.g. with
                // Monday as start and today a Wednesday, the range runs from next Monday to the
                // Monday after.
                while (NextWeek.DayOfWeek != iWS)
                    NextWeek = NextWeek.AddDays(1);

                StartDateTimePicker.Value = NextWeek;
                EndDateTimePicker.Value = NextWeek.AddDays(7);

                StartDateTimePicker.Enabled = false;
                EndDateTimePicker.Enabled = false;
                if (bChooseTimePeriod)
                    Globals.FindAndSelectByValue(TimePeriodComboBox,
                        (int)radata.RaData.TIMEPERIOD.DAY);
            }

            // next 14 days
            if (sDateRange == "Next 14 days")
            {
                StartDateTimePicker.Value = Today;
                EndDateTimePicker.Value = Today.AddDays(14);

                StartDateTimePicker.Enabled = false;
                EndDateTimePicker.Enabled = false;
                if (bChooseTimePeriod)
                    Globals.FindAndSelectByValue(TimePeriodComboBox,
                        (int)radata.RaData.TIMEPERIOD.DAY);
            }

            // 30 days
            if (sDateRange == "Next 30 days")
            {
                StartDateTimePicker.Value = Today;
                EndDateTimePicker.Value = Today.AddDays(30);

                StartDateTimePicker.Enabled = false;
                EndDateTimePicker.Enabled = false;
                if (bChooseTimePeriod)
                    Globals.FindAndSelectByValue(TimePeriodComboBox,
                        (int)radata.RaData.TIMEPERIOD.WEEK);
            }

            if (sDateRange == "Next 60 days")
            {
                StartDateTimePicker.Value = Today;
                EndDateTimePicker.Value = Today.AddDays(60);

                StartDateTimePicker.Enabled = false;
                EndDateTimePicker.Enabled = false;
                if (bChooseTimePeriod)
                    Globals.FindAndSelectByValue(TimePeriodComboBox,
                        (int)radata.RaData.TIMEPERIOD.WEEK);
            }

            if (sDateRange == "Next 90 days")
            {
                StartDateTimePicker.Value = Today;
                EndDateTimePicker.Value = Today.AddDays(90);

                StartDateTimePicker.Enabled = false;
                EndDateTimePicker.Enabled = false;
                if (bChooseTimePeriod)
                    Globals.FindAndSelectByValue(TimePeriodComboBox,
                        (int)radata.RaData.TIMEPERIOD.WEEK);
            }

            // custom dates
            if (sDateRange == "Custom dates")
            {
                StartDateTimePicker.Enabled = true;
                EndDateTimePicker.Enabled = true;
                if (bChooseTimePeriod)
                    Globals.FindAndSelectByValue(TimePeriodComboBox,
                        (int)radata.RaData.TIMEPERIOD.WEEK);
            }

            bSettingControls = bLocalSetting;
            // For Custom dates the pickers keep their values, so neither the summary nor the
            // results change until the user edits a date.
            if (sDateRange == "Custom dates")
            {
                // do nothing new
            }
            else
            {
                SetupSettingsBtnLabel();
                if (bRebuild)
                    Rebuild();
            }
        }
        /// <summary>
        /// Stores the start as short date text at midnight, the form SetupDateControls reads back,
        /// then refreshes the summary and requeries.
        /// </summary>
        private void StartDateTimePicker_ValueChanged(object sender, EventArgs e)
        {
            if (bSettingControls)
                return;

            DateTime Start = StartDateTimePicker.Value;
            Start = new DateTime(Start.Year, Start.Month, Start.Day, 0, 0, 0);
            string sStart = Start.ToShortDateString();
            Globals.SetRegKey("Resource Allocation" + sAppInstanceKey, "Start", sStart);

            SetupSettingsBtnLabel();
            Rebuild();
        }
        /// <summary>
        /// Mirrors the start picker for the End value.
        /// </summary>
        private void EndDateTimePicker_ValueChanged(object sender, EventArgs e)
        {
            if (bSettingControls)
                return;

            DateTime End = EndDateTimePicker.Value;
            End = new DateTime(End.Year, End.Month, End.Day, 0, 0, 0);
            string sEnd = End.ToShortDateString();
            Globals.SetRegKey("Resource Allocation" + sAppInstanceKey, "End", sEnd);

            SetupSettingsBtnLabel();
            Rebuild();
        }
        /// <summary>
        /// Stores the period's integer value, which FillTimePeriodsComboBox looks up at the next
        /// start.
        /// </summary>
        private void TimePeriodComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (bSettingControls)
                return;

            radata.RaData.TIMEPERIOD eTimePeriod = GetSelectedTimePeriod();
            Globals.SetRegKey("Resource Allocation" + sAppInstanceKey, "Time period", ((int)eTimePeriod).ToString());

            SetupSettingsBtnLabel();
            Rebuild();
        }
        /// <summary>
        /// Stores the view and requeries; for the alerts view it then checks for results saved in
        /// the last 90 days and shows a message when that query returns 0.
        /// </summary>
        private void ViewComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (bSettingControls)
                return;

            radata.RaData.VIEWTYPE eView = GetSelectedView();
            Globals.SetRegKey("Resource Allocation" + sAppInstanceKey, "View", ((int)eView).ToString());

            SetupSettingsBtnLabel();
            Rebuild();

            if(eView == radata.RaData.VIEWTYPE.ALERTSGRID)
            {
                if (new ResAllocationSet(Program.GlobalVars).QueryLaterThan(System.DateTime.Now.AddDays(-90)) == 0)
                    MessageBox.Show("You must turn on 'Save results to database' to view resource allocation alerts.\r\n\r\nThis operation may take several minutes or hours to compile resource allocation results");
            }
        }

        /// <summary>
        /// Reloads the refresh controls from the registry, so callers must store their change there
        /// first, then sets the progress maximum in seconds (minutes × 60) and restarts or stops
        /// the countdown.
        /// </summary>
        private void RestartRefreshFromControls()
        {
            SetupRefresh();
            RefreshProgressBar.Value = 0;
            RefreshProgressBar.Maximum = ((int)RefreshNumericUpDown.Value) * 60;
            if (RefreshCheckBox.Checked)
            {
                RestartFreshTimer();
            }
            else
            {
                RefreshTimer.Stop();
            }
        }
        private void RefreshCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (bSettingControls)
                return;

            // Written before RestartRefreshFromControls, whose SetupRefresh reads the value back;
            // stored afterwards, the old setting would be put back on the controls.
            Globals.SetRegKey("Resource Allocation" + sAppInstanceKey, "Autorefresh", RefreshCheckBox.Checked ? "1" : "0");
            RestartRefreshFromControls();
        }
        private void RefreshNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (bSettingControls)
                return;

            // Stored first for the same reason as the check box: SetupRefresh reloads the minutes
            // from the registry.
            string sMinutes = ((int)RefreshNumericUpDown.Value).ToString();
            Globals.SetRegKey("Resource Allocation" + sAppInstanceKey, "Refresh mins", sMinutes);

            RestartRefreshFromControls();
        }
        private void RefreshNow_Click(object sender, EventArgs e)
        {
            if (bSettingControls)
                return;

            // Requeries now and starts the countdown again from zero.
            Rebuild();
            RestartRefreshFromControls();
        }
        private void DatabaseButton_Click(object sender, EventArgs e)
        {
            // Shows the connection dialog; afterwards, whatever its result, the connection string
            // is copied, week start and all controls are reloaded from the now-current database,
            // and the view is rebuilt.
            DatabaseForm Form = new DatabaseForm() { DatabaseConnection = Program.DatabaseConnection };
            Form.ShowDialog();
            Program.GlobalVars.sSQLConnect = Program.DatabaseConnection.sSQLConnect;

            SetupWeekStart();
            SetupControls();
            Rebuild();
            RestartRefreshFromControls();
        }
        private void RefreshButton_Click(object sender, EventArgs e)
        {
            RefreshPanel.Visible = !RefreshPanel.Visible;
        }
        private void SaveButton_Click(object sender, EventArgs e)
        {
            SavePanel.Visible = !SavePanel.Visible;
        }
        private void SaveDbCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (bSettingControls)
                return;

            // Turning database saving on needs database version 15.02 or later. If older, the box
            // is unchecked here, which raises this handler again with Checked false: that inner
            // call stores "0" and runs SetupSaveOptions, and the outer call then returns.
            if (SaveDbCheckBox.Checked == true)
            {
                double dVersion = new VersionSet(Program.GlobalVars).GetLatestVersion();
                if (dVersion < 15.02)
                {
                    MessageBox.Show(String.Format("Database version {0} is required for this action. Please update FenmeNex to the latest version first.\r\n\r\nYour version: {1}", 15.02, dVersion));
                    SaveDbCheckBox.Checked = false;
                    return;
                }

                MessageBox.Show("This operation may take several minutes or hours to compile resource allocation results.");
            }

            // Stored before SetupSaveOptions, which reads both save flags back from the registry.
            Globals.SetRegKey("Resource Allocation" + sAppInstanceKey, "SaveDb", SaveDbCheckBox.Checked ? "1" : "0");
            SetupSaveOptions();
        }
        private void SaveFileCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (bSettingControls)
                return;

            // Stored before SetupSaveOptions, which reads both save flags back from the registry.
            Globals.SetRegKey("Resource Allocation" + sAppInstanceKey, "SaveFile", SaveFileCheckBox.Checked ? "1" : "0");
            SetupSaveOptions();

            if (SaveFileCheckBox.Checked == true)
            {
                MessageBox.Show("This operation may take several minutes or hours to compile resource allocation results.");
            }
        }
        /// <summary>
        /// Switches the project list to grouping value 0, clears the stored selection, refills with
        /// handlers silenced, then opens the drop-down so the user's pick there triggers the
        /// rebuild.
        /// </summary>
        private void ProjectListButton_Click(object sender, EventArgs e)
        {
            Globals.SetRegKey("Resource Allocation" + sAppInstanceKey, "Show project list", (0).ToString());
            Globals.SetRegKey("Resource Allocation" + sAppInstanceKey, "ProjectId", "");
            bSettingControls = true;
            FillProjectComboBox();
            bSettingControls = false;
            ProjectComboBox.DroppedDown = true;
        }
        /// <summary>
        /// Same sequence as ProjectListButton_Click with the folder grouping.
        /// </summary>
        private void FolderListButton_Click(object sender, EventArgs e)
        {
            Globals.SetRegKey("Resource Allocation" + sAppInstanceKey, "Show project list", ((int)radata.RaData.SHOWPROJECTS.FOLDIST).ToString());
            Globals.SetRegKey("Resource Allocation" + sAppInstanceKey, "ProjectId", "");
            bSettingControls = true;
            FillProjectComboBox();
            bSettingControls = false;
            ProjectComboBox.DroppedDown = true;
        }
        /// <summary>
        /// Same sequence as ProjectListButton_Click with the portfolio grouping.
        /// </summary>
        private void PortfolioListButton_Click(object sender, EventArgs e)
        {
            Globals.SetRegKey("Resource Allocation" + sAppInstanceKey, "Show project list", ((int)radata.RaData.SHOWPROJECTS.PORTLIST).ToString());
            Globals.SetRegKey("Resource Allocation" + sAppInstanceKey, "ProjectId", "");
            bSettingControls = true;
            FillProjectComboBox();
            bSettingControls = false;
            ProjectComboBox.DroppedDown = true;
        }
        /// <summary>
        /// Same sequence as ProjectListButton_Click with the assembly line grouping.
        /// </summary>
        private void AssyLineListButton_Click(object sender, EventArgs e)
        {
            Globals.SetRegKey("Resource Allocation" + sAppInstanceKey, "Show project list", ((int)radata.RaData.SHOWPROJECTS.ASSYLIST).ToString());
            Globals.SetRegKey("Resource Allocation" + sAppInstanceKey, "ProjectId", "");
            bSettingControls = true;
            FillProjectComboBox();
            bSettingControls = false;
            ProjectComboBox.DroppedDown = true;
        }

        /// <summary>
        /// Opens the editor for the task list that SetChartBarTasks stored in the double-clicked
        /// bar's Tag; misses, empty series and bars without an ArrayList tag do nothing. A rebuild
        /// follows only when the editor reports a change.
        /// </summary>
        private void Chart1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            HitTestResult result = Chart1.HitTest(e.Location.X, e.Location.Y, true);

            if (Chart1.Series == null) return;
            if (Chart1.Series.Count == 0) return;
            if (Chart1.Series[0] == null) return;
            if (Chart1.Series[0].Points == null) return;
            if (Chart1.Series[0].Points.Count == 0) return;

            DataPointCollection coll = Chart1.Series[0].Points;

            if (result.PointIndex < 0) return;
            if (result.PointIndex >= coll.Count) return;

            DataPoint pt = coll[result.PointIndex];
            if (pt == null) return;
            if (pt.Tag == null) return;
            if (!(pt.Tag is ArrayList)) return;

            ArrayList Tasks = (ArrayList)pt.Tag;

            EditProjectTasksForm Form = new EditProjectTasksForm();
            Form.Tasks = Tasks;
            Form.ShowDialog();

            // Form updates the data
            if (Form.bChanged)
            {
                Rebuild();
            }

        }

        /// <summary>
        /// Prints whichever result is visible: the chart in landscape with 25-unit margins, in
        /// hundredths of an inch, through a print preview, or the grid through
        /// PrintingDataGridViewProvider; with neither visible nothing happens.
        /// </summary>
        private void PrintButton_Click(object sender, EventArgs e)
        {
            if (Chart1.Visible)
            {
                // A new PrintDocument on each click, so the PrintPage handler is attached once per
                // document.
                Chart1.Printing.PrintDocument = new PrintDocument();
                Chart1.Printing.PrintDocument.PrintPage += new PrintPageEventHandler(ChartFormat_PrintPage);
                Chart1.Printing.PrintDocument.DefaultPageSettings.Landscape = true;
                Chart1.Printing.PrintDocument.DefaultPageSettings.Margins
                   = new System.Drawing.Printing.Margins(25, 25, 25, 25);
                Chart1.Printing.PrintPreview();
            }
            else if (DataGridView1.Visible)
            {
                PrintingDataGridViewProvider.PrintPreview(DataGridView1);
            }
        }
        /// <summary>
        /// Draws the chart scaled into the page's margin rectangle.
        /// </summary>
        private void ChartFormat_PrintPage(object sender, PrintPageEventArgs e)
        {
            Rectangle rectangle1 = new Rectangle(e.MarginBounds.X, e.MarginBounds.Y, e.MarginBounds.Width, e.MarginBounds.Height);
            Chart1.Printing.PrintPaint(e.Graphics, rectangle1);
        }

    }
}
