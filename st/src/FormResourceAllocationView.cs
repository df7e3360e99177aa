/*
 * Shows resource-allocation results for the filters in DisplayOptions, as either a column chart or
 * a read-only grid, and rebuilds that view in the background whenever the filters, sort or refresh
 * button ask for it. Rebuild guards re-entry with bRebuilding and bRebuildPending and starts
 * RebuildBackgroundWorker. DoWork copies the display options into RaData through SetupRaData and
 * runs the query into ChartDataTable or GridDataTable. RunWorkerCompleted then calls RebuildView,
 * which builds the chart or grid from that table, clears the rebuilding flag and starts one queued
 * rebuild if needed. Chart bars carry a TimePeriod or an ArrayList of task ids in their Tag, which
 * click, double-click, tooltip and search handlers read back.
 */
#pragma warning disable IDE1006 // Benennungsstile

using cysafen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;

namespace st
{
    public partial class FormResourceAllocationView : FormRecordsetDockContent
    {
        /// <summary>
        /// Query engine shared by the worker thread and the UI thread; SetupRaData overwrites its
        /// inputs before each query, and RebuildView reads its view type afterwards.
        /// </summary>
        public radata.RaData RaData;
        /// <summary>
        /// Hit-test result of the last column-header click, kept as a field.
        /// </summary>
        private DataGridView.HitTestInfo LastClickHti;
        /// <summary>
        /// True only when the current rebuild switched to the wait cursor, so RebuildView resets
        /// the cursor only in that case.
        /// </summary>
        private bool bRebuildWaitCursor = false;
        /// <summary>
        /// Set when Rebuild is called during a running rebuild; RebuildView clears it and runs
        /// exactly one more rebuild, however many calls arrived meanwhile.
        /// </summary>
        private bool bRebuildPending = false;
        /// <summary>
        /// Time period of the last clicked chart bar; returned by GetSelectedChartObject and set to
        /// null when a clicked bar is tagged with something other than a TimePeriod.
        /// </summary>
        private TimePeriod SelectedTimePeriod = null;
        /// <summary>
        /// Results for the chart views; its row order matches the order of the chart points, so a
        /// bar index doubles as a row index.
        /// </summary>
        private DataTable ChartDataTable = new DataTable();
        /// <summary>
        /// One worker for the whole form; RunWorkerAsync is only called after bRebuilding is
        /// checked, so the worker is never started twice at once.
        /// </summary>
        BackgroundWorker RebuildBackgroundWorker = new BackgroundWorker();
        /// <summary>
        /// Column read for bar tooltips, copied from RaData when the chart is built so that
        /// tooltips match the chart on screen rather than a later query.
        /// </summary>
        private string ToolTipColm = "";

        /// <summary>
        /// Creates the controls, a fresh RaData and recordset, styles the toolbar buttons and wires
        /// the background worker; no data is loaded until the form is shown.
        /// </summary>
        public FormResourceAllocationView(Form1 parent)
        {
            Form1 = parent;

            InitializeComponent(); // designer generated function to create controls and add them to the Form

            // Every view of this kind gets its own RaData, so queries of two open views do not
            // share state.
            RaData = new radata.RaData(Program.GlobalVars);

            // The shared grid handler is pointed at this form's grid before any grid call through
            // it is made.
            DataGridViewHandler.DataGridView = DataGridView1;
            Recordset = new ProjectTaskSet(Program.GlobalVars);

            // Set up double-buffering. There is some flicker on repaint.
            Globals.SetDoubleBuffered(DataGridView1, true);


            // Toolbar buttons get 24-pixel images and the filter button a 16-pixel one; their
            // texts are emptied so only the images show.
            RefreshButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.REFRESH, 24);
            NewContentButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.ADD, 24);
            DeleteContentButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.DELETE, 24);
            OptionsMenuButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.OPTTIONSMENU, 24);
            FilterButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.FILTER, 16);
            RefreshButton.Text = "";
            NewContentButton.Text = "";
            DeleteContentButton.Text = "";
            OptionsMenuButton.Text = "";
            FilterButton.Text = "";
            // The buttons skip drawing their own background, so the form's background shows
            // through.
            RefreshButton.bDrawBackgroundOnPaint = false;
            NewContentButton.bDrawBackgroundOnPaint = false;
            DeleteContentButton.bDrawBackgroundOnPaint = false;
            OptionsMenuButton.bDrawBackgroundOnPaint = false;
            FilterButton.bDrawBackgroundOnPaint = false;

            // Each handler is removed before it is added, so the main form is subscribed once even
            // if this code runs more than once for the same instance.
            this.SelectedRecordChanged -= this.Form1.DockContent_SelectedRecordChanged;
            this.SelectedRecordChanged += this.Form1.DockContent_SelectedRecordChanged;

            this.SelectedObjectChanged -= this.Form1.DockContent_SelectedObjectChanged;
            this.SelectedObjectChanged += this.Form1.DockContent_SelectedObjectChanged;

            // Cancellation and progress are enabled, although the progress handler does nothing
            // and DoWork never checks for cancellation.
            RebuildBackgroundWorker.WorkerReportsProgress = true;
            RebuildBackgroundWorker.WorkerSupportsCancellation = true;
            RebuildBackgroundWorker.DoWork += RebuildBackgroundWorker_DoWork;
            RebuildBackgroundWorker.ProgressChanged += RebuildBackgroundWorker_ProgressChanged;
            RebuildBackgroundWorker.RunWorkerCompleted += RebuildBackgroundWorker_RunWorkerCompleted;
        }

        /// <summary>
        /// First display: hides the view, shows the working icon, makes sure display options exist
        /// and starts the first rebuild without a wait cursor.
        /// </summary>
        private void FormResourceAllocationView_Shown(object sender, System.EventArgs e)
        {
            // Chart, grid and panel stay hidden until RebuildView has built one of them, so no
            // empty or stale view flashes up.
            Chart1.Visible = false;
            DataGridView1.Visible = false;
            panel1.Visible = false;

            ShowWorkingIcon(true);

            // Display options may already be set before the form is shown; only a missing set is
            // replaced by defaults.
            if (null == this.DisplayOptions)
            {
                this.DisplayOptions = new radata.ResourceAllocationDisplayOptions(Program.GlobalVars);
            }
            // Any later change to the display options triggers Rebuild(true) through
            // DisplayOptions_PropertyChanged.
            this.DisplayOptions.PropertyChanged += DisplayOptions_PropertyChanged;

            this.DataGridView1.SelectionChanged += DataGridView1_SelectionChanged;

            UpdateFilterLabels();

            // false: the working icon is already shown, so no wait cursor is needed for the first
            // load.
            Rebuild(false);
        }

        /// <summary>
        /// Runs the query for a grid view and stores the results where RebuildGrid binds them; an
        /// exception shows its message and stack trace and leaves GridDataTable as it was.
        /// </summary>
        private void RebuildGridTable()
        {
            // This function is called from the background thread.
            // Don't mess with the GUI controls.

            try
            {
                // Query uses the inputs SetupRaData set just before, in the same DoWork call.
                this.RaData.Query();

                this.GridDataTable = this.RaData.TableResults;
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message + "\r\n\r\n" + x.StackTrace);
            }

        }

        /// <summary>
        /// Same query as RebuildGridTable, but the results go to ChartDataTable, which the chart
        /// builders and tooltip lookup read.
        /// </summary>
        private void RebuildChartDataTable()
        {
            // This function is called from the background thread.
            // Don't mess with the GUI controls.

            try
            {
                this.RaData.Query();

                this.ChartDataTable = this.RaData.TableResults;
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message + "\r\n\r\n" + x.StackTrace);
            }
        }

        private void RebuildView()
        {
            // Chooses chart or grid from the view type that the worker's DoWork used, so the table
            // that was filled there and the control that is built here always match.
            if (radata.RaData.IsChart(this.RaData.nViewType))
            {
                RebuildChart();
            }
            else
            {
                RebuildGrid();
            }
            // The wait cursor is reset only if this rebuild set it, and the flag is cleared either
            // way so the next rebuild starts from false.
            if (bRebuildWaitCursor)
            {
                this.Cursor = Cursors.Default;
            }
            bRebuildWaitCursor = false;
            panel1.Visible = true;

            // Cleared only after the view is built, so selection events raised while the grid is
            // rebound are still ignored.
            bRebuilding = false;

            // A queued request runs once, with the wait cursor, after the current view is shown.
            if (bRebuildPending)
            {
                bRebuildPending = false;
                Rebuild(true);
            }
        }

        /// <summary>
        /// Fills the chart from ChartDataTable: one column series from the X and Y columns, then
        /// per-bar colors, tags and clipping, then one redraw, and finally shows the chart in place
        /// of the grid.
        /// </summary>
        private void RebuildChart()
        {
            try
            {

                // Column names and series name come from the RaData that ran the query, so they
                // fit the table's columns.
                string sSeriesName = this.RaData.SeriesName;
                string sXValueMember = this.RaData.XValueMember;
                string sYValueMembers = this.RaData.YValueMembers;
                string sBarColorColm = this.RaData.BarColorColm;
                string sBarTasksColm = this.RaData.BarTasksColm;
                this.ToolTipColm = this.RaData.ToolTipColm;

                // Old series are removed first; otherwise a rebuild would add a second series next
                // to the old one.
                Chart1.Series.Clear();
                Chart1.Chart.ChartType = SimpleChartType.Column;
                Chart1.Chart.AddSeriesFromTable(this.ChartDataTable, "", sXValueMember, sYValueMembers, null, null);
                // Only the first series is renamed; AddSeriesFromTable may add none when the table
                // is empty.
                if (Chart1.Series.Count > 0)
                {
                    Chart1.Series[0].Name = sSeriesName;
                }
                Chart1.Chart.ShowValues = true;
                Chart1.Chart.ShowLegend = false;
                Chart1.Chart.YAxisTitle = sSeriesName;
                Chart1.Chart.XLabelInterval = 1;

                Chart1.Chart.ValueFormat = "G";

                // Colors, tags and axis cap all index Series[0].Points by row number and run
                // before RefreshChart, so the single redraw shows them all.
                SetChartBarColors(this.ChartDataTable, sBarColorColm);
                SetChartBarTasks(this.ChartDataTable, this.RaData.BarTasksColm, this.RaData.TimePeriodColm);
                SetChartAxisCap(this.ChartDataTable, this.RaData.AxisMax);

                Chart1.RefreshChart();

            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message + "\r\n\r\n" + x.StackTrace);
            }

            // The chart is docked and shown even when building it threw, so the view never stays
            // hidden after a failure.
            ShowWorkingIcon(false);

            Chart1.Dock = DockStyle.Fill;
            Chart1.Visible = true;
            DataGridView1.Visible = false;
        }

        /// <summary>
        /// Runs on the worker thread: SetupRaData reads the display options into RaData, then the
        /// view type picks which table the query fills.
        /// </summary>
        private void RebuildBackgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            SetupRaData();

            if (radata.RaData.IsChart(this.RaData.nViewType))
            {
                RebuildChartDataTable();
            }
            else
            {
                RebuildGridTable();
            }
        }

        private void RebuildBackgroundWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {

        }
        /// <summary>
        /// Raised back on the form's thread by the BackgroundWorker, so the controls can be changed
        /// here.
        /// </summary>
        private void RebuildBackgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // A form that is closing skips building the view, so controls being disposed are not
            // touched.
            if (this.bFormClosing)
            {
                return;
            }

            // Filter labels are refreshed after SetupRaData, which may have filled sAutoFilter
            // with the default date range.
            UpdateFilterLabels();

            RebuildView();

        }


        /// <summary>
        /// Fills the chart tooltip only when the mouse is over a bar; otherwise the text is left as
        /// the chart set it.
        /// </summary>
        private void Chart1_GetToolTipText(object sender, SimpleChartToolTipEventArgs e)
        {
            if (e.Hit != null)
            {
                e.Text = GetChartToolTip(e.Hit.PointIndex);
            }
        }
        /// <summary>
        /// Returns the ToolTipColm value of the row with the bar's index, or an empty string when
        /// the table, rows, column name or column is missing or the index is out of range; with 5
        /// rows, bar 4 reads row 4 and bar 5 gets "".
        /// </summary>
        private string GetChartToolTip(int nBar)
        {
            if (this.ChartDataTable == null)
            {
                return "";
            }
            if (this.ChartDataTable.Rows == null || this.ChartDataTable.Rows.Count == 0)
            {
                return "";
            }
            if (this.ToolTipColm == null || this.ToolTipColm.Length == 0)
            {
                return "";
            }
            if (this.ChartDataTable.Columns[this.ToolTipColm] == null)
            {
                return "";
            }
            if (nBar < 0 || nBar >= this.ChartDataTable.Rows.Count)
            {
                return "";
            }
            // ToString turns a DBNull cell into an empty string.
            return this.ChartDataTable.Rows[nBar][this.ToolTipColm].ToString();
        }


        private void FormResourceAllocationView_MouseMove(object sender, MouseEventArgs e)
        {
        }


        /// <summary>
        /// A single click on a bar selects its time period and tells the main form through
        /// SelectedObjectChanged; clicks off a bar or on an empty chart do nothing.
        /// </summary>
        private void Chart1_MouseClick(object sender, MouseEventArgs e)
        {
            SimpleChartHit Hit = Chart1.HitTest(e.Location);
            if (Hit == null)
            {
                return;
            }
            if (Chart1.Series == null || Chart1.Series.Count == 0)
            {
                return;
            }
            if (Chart1.Series[0] == null || Chart1.Series[0].Points == null || Chart1.Series[0].Points.Count == 0)
            {
                return;
            }
            List<SimpleChartPoint> Points = Chart1.Series[0].Points;
            if (Hit.PointIndex < 0)
            {
                return;
            }
            if (Hit.PointIndex >= Points.Count)
            {
                return;
            }
            SimpleChartPoint Point = Points[Hit.PointIndex];
            if (Point == null)
            {
                return;
            }
            if (Point.Tag == null)
            {
                return;
            }
            // A bar tagged with a task list yields null here, which clears the previous selection
            // without firing an event.
            this.SelectedTimePeriod = Point.Tag as TimePeriod;
            if (this.SelectedTimePeriod != null)
            {
                this.FireSelectedObjectChanged(new SelectedObjectChangedEventArgs(this.SelectedTimePeriod, this.SelectedTimePeriod.sLabel, this.SelectedTimePeriod.sLabel));
            }
        }

        /// <summary>
        /// A double click on a bar opens a new grid tab with the project tasks behind that bar, or
        /// shows a message when there are none.
        /// </summary>
        private void Chart1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            SimpleChartHit Hit = Chart1.HitTest(e.Location);
            if (Hit == null)
            {
                return;
            }
            if (Chart1.Series == null || Chart1.Series.Count == 0)
            {
                return;
            }
            if (Chart1.Series[0] == null || Chart1.Series[0].Points == null || Chart1.Series[0].Points.Count == 0)
            {
                return;
            }
            List<SimpleChartPoint> Points = Chart1.Series[0].Points;
            if (Hit.PointIndex < 0)
            {
                return;
            }
            if (Hit.PointIndex >= Points.Count)
            {
                return;
            }
            SimpleChartPoint Point = Points[Hit.PointIndex];
            if (Point == null)
            {
                return;
            }
            if (Point.Tag == null)
            {
                return;
            }

            // The tag is either a list of task contributions or ids, reduced to distinct ids, or a
            // TimePeriod whose Guids are used as they are; a tag of any other type leaves the list
            // empty.
            ArrayList ProjectTaskIds = new ArrayList();
            ArrayList TaskContributionIds = Point.Tag as ArrayList;
            if (TaskContributionIds != null)
            {
                ProjectTaskIds = GetProjectTaskIds(TaskContributionIds);
            }
            TimePeriod timePeriod = Point.Tag as TimePeriod;
            if (timePeriod != null)
            {
                ProjectTaskIds = timePeriod.Guids;
            }

            if (ProjectTaskIds != null && ProjectTaskIds.Count > 0)
            {
                // A new uppercase GUID in the key makes every opened tab distinct, so two
                // double-clicks on the same bar give two tabs.
                string sNewTabGuid = System.Guid.NewGuid().ToString().ToUpper();
                string sDockContentKeyName = BaseDataSet.CONTENTTYPE.SPECIFICRECORDSGRID.ToString() + "-" + sNewTabGuid;

                RecordsetGridDisplayOptions pDo = new RecordsetGridDisplayOptions(Program.GlobalVars);

                ProjectTaskSet pRs = new ProjectTaskSet(Program.GlobalVars);
                pRs.QueryByIds(ProjectTaskIds);

                // The filter label shows the count of records the query loaded; three ids that all
                // load give "Specific records (3)".
                string sDescription = pRs.GetNumRecords().ToString();
                pDo.SetSpecialPurposeFilter("Specific records (" + sDescription + ")");

                this.Form1.AddNewGridViewToDock(pRs, pDo, "Project Tasks", sDockContentKeyName);
            }
            else
            {
                MessageBox.Show("No project tasks to show");
            }
        }

        /// <summary>
        /// The contributions may be from recurring events, so combine them without duplicates
        /// </summary>
        private ArrayList GetProjectTaskIds(ArrayList ProjectTasksIds)
        {
            // Builds a list of distinct ids in first-seen order from strings and task
            // contributions; time-off contributions, null and empty ids are dropped, so a
            // recurring event with the same id three times adds it once.
            ArrayList IdList = new ArrayList();
            if (ProjectTasksIds == null || ProjectTasksIds.Count == 0)
            {
                return IdList;
            }
            foreach (Object obj in ProjectTasksIds)
            {
                // A string is taken as an id as it is; a TaskContribution gives its sGuid unless
                // it is time off, in which case sGuid stays null and the entry is skipped.
                string sGuid = obj as string;
                TaskContribution tc = obj as TaskContribution;
                if (tc != null)
                {
                    if (tc.IsTimeOff() == false)
                    {
                        sGuid = tc.sGuid;
                    }
                }
                if (String.IsNullOrEmpty(sGuid) == false)
                {
                    // IndexOf compares the strings by value, so the list holds each id once; the
                    // check scans the list, so cost grows with the square of the count.
                    if (IdList.IndexOf(sGuid) < 0)
                    {
                        IdList.Add(sGuid);
                    }
                }
            }
            return IdList;
        }


        #region StripRecordsetPage.DataGridView

        /// <summary>
        /// Binds GridDataTable to the grid with generated, read-only columns, applies column,
        /// summary-row and frozen-row settings from RaData.dgva, then reselects the stored record
        /// and shows the grid in place of the chart.
        /// </summary>
        private void RebuildGrid()
        {
            try
            {
                // AutoGenerateColumns must be on before DataSource is set so the table's columns
                // appear; the handler calls below then adjust those columns.
                this.DataGridView1.AutoGenerateColumns = true;
                this.DataGridView1.DataSource = this.GridDataTable;
                this.DataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
                this.DataGridView1.AllowUserToResizeColumns = true;
                this.DataGridView1.AllowUserToAddRows = false;
                this.DataGridView1.ReadOnly = true;
                this.DataGridView1.Visible = true;

                // Hiding group columns and setting column attributes both use the column
                // descriptions of the query that produced this table.
                this.DataGridViewHandler.HideGroupColumns(this.RaData.dgva);

                this.DataGridViewHandler.SetGridColumnAttributes(this.GridDataTable, this.RaData.dgva, null);
                this.DataGridViewHandler.CollapseExpandSummaryRows(this.GetViewCollapseExpandRegKey());
                this.DataGridViewHandler.SetFrozenRows();

                this.LoadColumnWidthsFromReg();
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message + "\r\n\r\n" + x.StackTrace);
            }

            // Runs outside the try, so the reselect is tried even when configuring the grid threw.
            SelectRecordById(this.sSelectGuidAfterRebuild);

            ShowWorkingIcon(false);

            DataGridView1.Dock = DockStyle.Fill;
            DataGridView1.Visible = true;
            Chart1.Visible = false;
        }

        /// <summary>
        /// Entry point for every rebuild; it always runs base.Rebuild and sets the connection
        /// string, then either queues the request or starts the background query.
        /// </summary>
        public override void Rebuild(bool bWaitCursor)
        {
            // Stored before the busy check, so a queued rebuild still ends with the cursor logic
            // of the latest call.
            bRebuildWaitCursor = bWaitCursor;

            base.Rebuild(bWaitCursor);

            if (this.RaData == null)
            {
                this.RaData = new radata.RaData(Program.GlobalVars);
            }

            // The connection string is static on RaData, so it is set for all RaData instances
            // before any query runs.
            radata.RaData.sSQLConnect = Program.GlobalVars.sSQLConnect;

            // A rebuild already in progress makes this call queue one more rebuild, which starts
            // once the current view is built. Calling RunWorkerAsync while the worker is still
            // busy would throw. base.Rebuild and the connection string above still run every time.
            if (this.bRebuilding)
            {
                bRebuildPending = true;
                return;
            }

            // Set on this thread before the worker starts, so a second call arriving before DoWork
            // runs is already queued.
            bRebuilding = true;

            Cursor cSave = Cursor.Current;
            // Without a wait cursor the user only sees the working icon.
            if (bWaitCursor)
            {
                this.Cursor = Cursors.WaitCursor;
            }
            Stopwatch stR = new Stopwatch();
            stR.Start();

            // Registry settings are applied before the worker starts, on the UI thread.
            SaveScrollPosToReg();
            LoadColumnsFromReg();
            try
            {
                LoadColumnWidthsFromReg();
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message + "\r\n\r\n" + x.StackTrace);
            }
            LoadScrollPosFromReg();

            // Throws if the worker is still busy; the bRebuilding check above keeps that from
            // happening in the normal order of calls.
            RebuildBackgroundWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Copies the display options into RaData on the worker thread: user, projects, date range,
        /// view type and time period, filling in defaults wherever an option is missing.
        /// </summary>
        private void SetupRaData()
        {
            if (this.RaData == null)
            {
                this.RaData = new radata.RaData(Program.GlobalVars);
            }
            if (this.DisplayOptions == null)
            {
                this.DisplayOptions = new radata.ResourceAllocationDisplayOptions(Program.GlobalVars);
            }


            // Cleared first so a user chosen by an earlier rebuild does not carry over when no
            // login is present.
            this.RaData.sSelectedUserId = "";
            string sUsers = this.DisplayOptions.GetFilterValue("Users");
            if (String.IsNullOrEmpty(sUsers) == false && sUsers != "All users")
            {
                this.RaData.sSelectedUserId = sUsers;
            }
            else
            {
                // With no filter or "All users", an admin sees the top-level user group and any
                // other user sees only their own id; without a login the id stays empty.
                if (Program.GlobalVars.UserLogin != null)
                {
                    if (Program.GlobalVars.UserLogin.bAdmin)
                    {
                        UserSet us = new UserSet(Program.GlobalVars);
                        this.RaData.sSelectedUserId = us.QueryTopLevelGroup();
                    }
                    else
                    {
                        this.RaData.sSelectedUserId = Program.GlobalVars.UserLogin.sUserId;
                    }
                }
            }

            // Selected projects are passed on as the options return them.
            this.RaData.SelectedProjectIds = this.DisplayOptions.GetSelectedProjects();

            string sQueryDates = this.DisplayOptions.GetFilterValue("Date range");
            this.DisplayOptions.GetWhereClauseDates(out DateTime holdStart, out DateTime holdEnd);
            // Any year before 1970 counts as an unset date; the start then falls back to
            // Globals.ThisMonth() and the end to Globals.NextMonth() plus one more month.
            if (holdStart.Year < 1970)
            {
                holdStart = Globals.ThisMonth();
            }
            if (holdEnd.Year < 1970)
            {
                holdEnd = Globals.NextMonth().AddMonths(1);
            }

            this.RaData.QueryStart = holdStart;
            this.RaData.QueryEnd = holdEnd;
            // Without an explicit date range the filter label shows the defaulted range, so the
            // user can see which dates were queried.
            if (String.IsNullOrEmpty(sQueryDates))
            {
                this.DisplayOptions.sAutoFilter = this.RaData.QueryStart.ToShortDateString() + " - " + this.RaData.QueryEnd.ToShortDateString();
            }

            // The option values are cast straight to RaData's enums, so both enums must keep the
            // same numbering as the stored options.
            this.RaData.nViewType = (radata.RaData.VIEWTYPE)((radata.ResourceAllocationDisplayOptions)this.DisplayOptions).nViewType;
            this.RaData.nTimePeriod = (radata.RaData.TIMEPERIOD)((radata.ResourceAllocationDisplayOptions)this.DisplayOptions).nTimePeriod;
            // TIMEPERIOD_AUTO is -1 in order to not overlap the VIEWTYPE enums
            if (RaData.nTimePeriod == radata.RaData.TIMEPERIOD.NONE)
            {
                RaData.nTimePeriod = radata.RaData.TIMEPERIOD.MONTH;
                TimeSpan ts = RaData.QueryEnd - RaData.QueryStart;
                if (ts.TotalDays <= 32)
                {
                    RaData.nTimePeriod = radata.RaData.TIMEPERIOD.DAY;
                }
                else if (ts.TotalDays <= 64)
                {
                    RaData.nTimePeriod = radata.RaData.TIMEPERIOD.WEEK;
                }
                else if (ts.TotalDays <= 366)
                {
                    RaData.nTimePeriod = radata.RaData.TIMEPERIOD.MONTH;
                }
                else if (ts.TotalDays > 366)
                {
                    RaData.nTimePeriod = radata.RaData.TIMEPERIOD.YEAR;
                }
            }
        }

        /// <summary>
        /// Colors each bar from a packed ARGB integer in the given column; a missing column name,
        /// table or column leaves the default colors.
        /// </summary>
        private void SetChartBarColors(DataTable Table, string sBarColorColm)
        {
            if (sBarColorColm == null || sBarColorColm.Length == 0)
            {
                return;
            }
            if (Table == null || Table.Columns == null)
            {
                return;
            }
            if (Table.Columns[sBarColorColm] == null)
            {
                return;
            }
            for (int i = 0; i < Table.Rows.Count; i++)
            {
                // A zero or unparsable value counts as no color and leaves that bar unchanged.
                int iNum = Globals.StringToLong(Table.Rows[i][sBarColorColm].ToString());
                if (iNum != 0)
                {
                    // FromArgb reads the integer as 0xAARRGGBB, so -65536 (0xFFFF0000) gives
                    // opaque red; a value with alpha 0 gives an invisible bar.
                    Color c = Color.FromArgb(iNum);
                    // Rows past the number of points are skipped so a table longer than the series
                    // does not index out of range.
                    if (i < Chart1.Series[0].Points.Count)
                    {
                        Chart1.Series[0].Points[i].Color = c;
                    }
                }
            }
        }
        /// <summary>
        /// Applies the Y axis cap, then marks each bar whose row has "1" in the "Clipped" column; a
        /// table without that column leaves every bar's Clipped flag untouched.
        /// </summary>
        private void SetChartAxisCap(DataTable Table, double dAxisMax)
        {
            // A cap of zero or less is sent as NaN instead of a number; 40.0 sets the maximum to
            // 40.
            this.Chart1.Chart.YAxisMax = (dAxisMax > 0) ? dAxisMax : Double.NaN;
            if (Table == null || Table.Columns == null)
            {
                return;
            }
            if (Table.Columns["Clipped"] == null)
            {
                return;
            }
            for (int i = 0; i < Table.Rows.Count; i++)
            {
                if (i < Chart1.Series[0].Points.Count)
                {
                    Chart1.Series[0].Points[i].Clipped = (Table.Rows[i]["Clipped"].ToString() == "1");
                }
            }
        }
        /// <summary>
        /// Stores in each bar's Tag what clicks, double-clicks and search later read: the row's
        /// TimePeriod when there is one, otherwise the row's task list.
        /// </summary>
        private void SetChartBarTasks(DataTable Table, string sBarTasksColm, string sTimePeriodColm)
        {
            if (sBarTasksColm == null || sBarTasksColm.Length == 0)
            {
                return;
            }
            if (Table == null || Table.Columns == null)
            {
                return;
            }
            if (Table.Columns[sBarTasksColm] == null)
            {
                return;
            }
            for (int i = 0; i < Table.Rows.Count; i++)
            {
                DataRow dr = Table.Rows[i];
                ArrayList ProjectTasks = dr[sBarTasksColm] as ArrayList;
                // The as-casts give null for DBNull or other types, so a row without a TimePeriod
                // falls back to its ArrayList, which itself may be null.
                object objTimePeriod = dr[sTimePeriodColm] as TimePeriod;
                if (objTimePeriod == null)
                {
                    objTimePeriod = ProjectTasks;
                }

                if (i < Chart1.Series[0].Points.Count)
                {
                    Chart1.Series[0].Points[i].Tag = objTimePeriod; // associate this bar with a TimePeriod object
                }
            }
        }


        /// <summary>
        /// Every display option change reruns the query with the wait cursor; changes during a
        /// running rebuild collapse into one queued rebuild.
        /// </summary>
        private void DisplayOptions_PropertyChanged(object sender, DisplayOptionsPropertyChangedEventArgs e)
        {
            Rebuild(true);
        }

        private void SaveScrollPosToReg()
        {

        }
        private void LoadScrollPosFromReg()
        {

        }

        private void LoadColumnsFromReg()
        {

        }
        private void SaveColumnsToReg()
        {

        }

        public override string GetXmlPersistType()
        {
            return ("FormResourceAllocationView");
        }
        /// <summary>
        /// Sets one filter and rebuilds; Clients, Projects and Portfolios exclude one another, so
        /// setting any one of them removes the other two.
        /// </summary>
        public override void FilterItem(string sName, string sType, string sFilter)
        {
            if (this.DisplayOptions == null)
            {
                this.DisplayOptions = new radata.ResourceAllocationDisplayOptions(Program.GlobalVars);
            }
            this.DisplayOptions.SetFilterValue(sType, sFilter);
            if (sType == "Clients")
            {
                this.DisplayOptions.RemoveFilter("Projects");
                this.DisplayOptions.RemoveFilter("Portfolios");
            }
            else if (sType == "Projects")
            {
                this.DisplayOptions.RemoveFilter("Clients");
                this.DisplayOptions.RemoveFilter("Portfolios");
            }
            else if (sType == "Portfolios")
            {
                this.DisplayOptions.RemoveFilter("Clients");
                this.DisplayOptions.RemoveFilter("Projects");
            }

            // Labels are updated before the rebuild starts so they show the new filter at once;
            // the rebuild itself runs in the background.
            UpdateFilterLabels();

            Rebuild(true);

            Form1.MainForm.ShowGlowingRectangleOnTimer(this.filterStatusUserControl1);

            // The filter is saved after the rebuild is started; the save does not wait for the
            // query to finish.
            this.SaveFilterToReg();
        }
        /// <summary>
        /// Searches the grid, the chart bars or both, depending on what the current view type
        /// counts as; with no display options nothing is searched.
        /// </summary>
        public override void SearchAndSelect(string sText)
        {
            if (this.DisplayOptions == null)
            {
                return;
            }
            int nView = ((radata.ResourceAllocationDisplayOptions)this.DisplayOptions).nViewType;
            bool bChart = radata.RaData.IsChart((radata.RaData.VIEWTYPE)nView);
            bool bGrid = radata.RaData.IsGrid((radata.RaData.VIEWTYPE)nView);
            if (bGrid)
            {
                this.DataGridViewHandler.SearchAndSelect(DataGridView1, sText);
            }
            if (bChart)
            {
                SearchAndSelectChartBars(sText);

            }
        }

        private void RefreshButton_Click(object sender, EventArgs e)
        {
            Rebuild(true);
        }

        /// <summary>
        /// Returns the selected grid record for grid views, the last clicked time period for chart
        /// views, and null otherwise or without display options.
        /// </summary>
        public override Object GetSelectedObject()
        {
            if (this.DisplayOptions == null)
            {
                return null;
            }
            int nView = ((radata.ResourceAllocationDisplayOptions)this.DisplayOptions).nViewType;
            bool bChart = radata.RaData.IsChart((radata.RaData.VIEWTYPE)nView);
            bool bGrid = radata.RaData.IsGrid((radata.RaData.VIEWTYPE)nView);
            if (bGrid)
            {
                return GetSelectedRecord();
            }
            else if (bChart)
            {
                return GetSelectedChartObject();
            }
            return null;
        }

        public override BaseDataSet GetSelectedRecord()
        {
            return this.DataGridViewHandler.GetSelectedRecord(DataGridView1);
        }
        /// <summary>
        /// Only chart clicks set this value; search selection does not change it.
        /// </summary>
        public Object GetSelectedChartObject()
        {
            return this.SelectedTimePeriod;
        }
        /// <summary>
        /// Sets every bar's selection to whether the search text matches it, so earlier selections
        /// are cleared, and an empty search deselects all bars; the chart is redrawn once at the
        /// end.
        /// </summary>
        public void SearchAndSelectChartBars(string sSearchText)
        {
            if (Chart1.Series == null || Chart1.Series.Count == 0)
            {
                return;
            }
            if (Chart1.Series[0] == null || Chart1.Series[0].Points == null || Chart1.Series[0].Points.Count == 0)
            {
                return;
            }
            List<SimpleChartPoint> Points = Chart1.Series[0].Points;
            foreach (SimpleChartPoint p in Points)
            {
                bool bTextInBar = this.TextInChartBar(p, sSearchText);
                this.SelectChartBar(p, bTextInBar);
            }
            this.Chart1.RefreshChart();
        }
        public void SelectChartBar(SimpleChartPoint Point, bool bSelect)
        {
            if (Point == null)
            {
                return;
            }
            Point.Selected = bSelect;
        }
        /// <summary>
        /// True when any project task behind the bar has a column containing the text; only bars
        /// tagged with an ArrayList can match, and each id loads its task set, so a search costs
        /// one load per task per bar.
        /// </summary>
        public bool TextInChartBar(SimpleChartPoint Point, string sSearchText)
        {
            if (String.IsNullOrEmpty(sSearchText))
            {
                return false;
            }
            if (Point == null)
            {
                return false;
            }
            if (Point.Tag == null)
            {
                return false;
            }
            // This check returns before the id lookup for any tag that is not an ArrayList,
            // including TimePeriod tags.
            if (Point.Tag as ArrayList == null)
            {
                return false;
            }

            ArrayList ProjectTaskIds = new ArrayList();
            ArrayList TaskContributionIds = Point.Tag as ArrayList;
            if (TaskContributionIds != null)
            {
                ProjectTaskIds = GetProjectTaskIds(TaskContributionIds);
            }
            TimePeriod timePeriod = Point.Tag as TimePeriod;
            if (timePeriod != null)
            {
                ProjectTaskIds = timePeriod.Guids;
            }

            BaseDataSet rs = new BaseDataSet(Program.GlobalVars);

            if (ProjectTaskIds != null && ProjectTaskIds.Count > 0)
            {
                // The first task with a non-null search result ends the loop with true.
                foreach (string sGuid in ProjectTaskIds)
                {
                    ProjectTaskSet pts = rs.GetProjectTaskSet(sGuid, false);
                    if (pts != null)
                    {
                        object TextResults = null;
                        TextResults = pts.SearchColumnText(sSearchText);
                        if (TextResults != null)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// The second argument is passed as true to the grid handler for every selection.
        /// </summary>
        public override void SelectRecordById(string sGuid)
        {
            this.DataGridViewHandler.SelectRecordById(sGuid, true);
        }
        /// <summary>
        /// Builds the registry key for this view's column settings from the current view type and,
        /// when stored, the subview; without display options nothing is read.
        /// </summary>
        private void LoadColumnWidthsFromReg()
        {
            if (this.DisplayOptions == null)
            {
                return;
            }

            radata.RaData.VIEWTYPE nView = (radata.RaData.VIEWTYPE)((radata.ResourceAllocationDisplayOptions)this.DisplayOptions).nViewType;
            // The registry path is built per view type. For example, a view type named X gives
            // "FenmeNex\Columns\<description>\Resource Allocation:X\<instance>", plus
            // "\<subview>" when a subview is stored.
            string sSettingsName = "Resource Allocation:" + nView.ToString();
            string sViewTypes = "FenmeNex\\Columns\\" + sContentDescription + "\\" + sSettingsName + "\\" + this.Form1.sAppInstance;

            // The stored subview name is read from the key built so far and, when present,
            // appended as one more level.
            string sSubview = Globals.GetRegKey(sViewTypes, "Subview");
            if (!String.IsNullOrEmpty(sSubview))
            {
                sViewTypes = sViewTypes + "\\" + sSubview;
            }
        }
        public DataGridViewColumn FindDataGridViewColumn(GridColumn FindGridColumn)
        {
            return null;
        }
        #endregion

        #region DataGridView1 events
        /// <summary>
        /// Forwards the selected grid record to the main form; ignored during a rebuild, when
        /// rebinding the grid raises selection changes of its own.
        /// </summary>
        private void DataGridView1_SelectionChanged(object sender, System.EventArgs e)
        {
            // Also keeps handlers from reading a grid whose data source is being swapped.
            if (bRebuilding)
            {
                return;
            }

            BaseDataSet bds = GetSelectedRecord();
            string sGuid = "";
            string sName = "";
            if (bds != null)
            {
                sGuid = bds.GetGUID();
                sName = bds.GetName();
            }
            this.FireSelectedRecordChanged(new SelectedRecordChangedEventArgs(bds, sGuid, sName));
        }

        /// <summary>
        /// A left click on a column header sets the sort column in the display options and
        /// schedules a rebuild; clicking the same header again flips the direction, and a new
        /// header starts ascending.
        /// </summary>
        private void DataGridView1_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            radata.ResourceAllocationDisplayOptions pDo = this.DisplayOptions as radata.ResourceAllocationDisplayOptions;
            if (pDo == null)
            {
                pDo = new radata.ResourceAllocationDisplayOptions(Program.GlobalVars);
            }


            DataGridView dgv = (DataGridView)sender;

            // Handle column click
            // Reset sort order on re-size or select
            System.Drawing.Point p = this.DataGridView1.PointToClient(Control.MousePosition);
            // The hit test uses the current mouse position in grid coordinates rather than the
            // event's location.
            LastClickHti = dgv.HitTest(p.X, p.Y);
            int nCol = LastClickHti.ColumnIndex;
            int nRow = LastClickHti.RowIndex;
            if (e.Button == MouseButtons.Left)
            {
                if (LastClickHti.Type == DataGridViewHitTestType.ColumnHeader)
                {
                    DataGridViewColumn hitCol = DataGridView1.Columns[LastClickHti.ColumnIndex];
                    if (hitCol != null)
                    {
                        // Headers are compared by their visible text, so the sort column is stored
                        // as the header text.
                        if (pDo.sSortDbColumn == hitCol.HeaderText)
                        {
                            pDo.bSortAscending = !pDo.bSortAscending;
                        }
                        else
                        {
                            pDo.bSortAscending = true;
                        }
                        pDo.sSortDbColumn = hitCol.HeaderText;

                        // The rebuild is scheduled on a timer with 100 instead of run at once,
                        // with the wait cursor.
                        RebuildOnTimer(true, 100);
                    }

                    return;
                }
            }
        }

        private void DataGridView1_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {

        }

        private void DataGridView1_MouseUp(object sender, MouseEventArgs e)
        {
        }



        private void DataGridView1_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            this.DataGridViewHandler.DataGridView_CellPainting(sender, e, this.GetViewCollapseExpandRegKey());
        }

        /// <summary>
        /// Sends right clicks to the context handler and repeated clicks to the double-click
        /// handler; a plain left click on a data row goes to the grid handler, which expands or
        /// collapses summary rows.
        /// </summary>
        private void DataGridView1_MouseDown(object sender, MouseEventArgs e)
        {
            System.Drawing.Point p = e.Location;
            DataGridView.HitTestInfo Hti = DataGridView1.HitTest(e.X, e.Y);

            bool bHeader = false;
            if (Hti.Type == DataGridViewHitTestType.ColumnHeader)
            {
                bHeader = true;
            }
            // Right clicks are handled before the click count is checked, so a right double-click
            // never reaches the double-click handler.
            if (e.Button == MouseButtons.Right)
            {
                DataGridView1_MouseRightClick(DataGridView1, GridDataTable, e);
                return;
            }

            if (e.Clicks > 1)
            {
                DataGridView1_MouseDoubleClick(DataGridView1, GridDataTable, e);
                return;
            }

            // check for row expand/collapse summary lines
            if (Hti.RowIndex >= 0)
            {
                // Header and empty-area clicks are not passed on, so only row clicks can toggle
                // summary rows.
                this.DataGridViewHandler.MouseDown(sender, e, this.GetViewCollapseExpandRegKey());
                return;
            }

        }

        private void DataGridView1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Each formatted cell gets the background color and font chosen for its whole row by the
        /// grid handler.
        /// </summary>
        private void DataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            this.DataGridViewHandler.SetRowBkColor(e.RowIndex, this.RaData.dgva, this.DisplayOptions);
            e.CellStyle.Font = this.DataGridViewHandler.GetRowFont(e.RowIndex);
        }

        /// <summary>
        /// The grid asks for each row's height, and the handler computes it from GridDataTable; the
        /// height starts at 0 in case the handler does not set it.
        /// </summary>
        private void DataGridView1_RowHeightInfoNeeded(object sender, DataGridViewRowHeightInfoNeededEventArgs e)
        {
            int nRowHeight = 0;
            this.DataGridViewHandler.GetRowHeight(this.GridDataTable, e.RowIndex, out nRowHeight);
            e.Height = nRowHeight;
        }

        #endregion

        /// <summary>
        /// Prints the grid when it is visible and has columns, otherwise the chart when it is
        /// visible; with neither shown nothing happens.
        /// </summary>
        public override void Print()
        {
            // Visible and column count together decide which view is live, since the grid can
            // still hold columns while the chart is shown.
            if (DataGridView1 != null && DataGridView1.Visible && DataGridView1.Columns.Count > 0)
            {
                DataGridViewPrinter dgvp = new DataGridViewPrinter();

                // Configure dgvp
                SetupDataGridViewPrinter(dgvp);

                // Display the dialog and print if OKed
                if (dgvp.DisplayPrintDialog() == DialogResult.OK)
                {
                    // Page and printer settings chosen in the dialog are stored on the main form,
                    // so SetupDataGridViewPrinter reuses them for the next print of any view.
                    Form1.MainForm.StPageSettings = dgvp.printDocument.DefaultPageSettings;
                    Form1.MainForm.StPrinterSettings = dgvp.printDocument.PrinterSettings;
                    dgvp.PrintNoDisplay(DataGridView1);
                }
            }
            else if (Chart1 != null && Chart1.Visible)
            {
                Form1.PrintControl(Chart1, true, this.Text, "");
            }
        }
        /// <summary>
        /// Prints without a dialog, using the stored page and printer settings; the chart is
        /// printed with false for the dialog flag.
        /// </summary>
        public override void QuickPrint()
        {
            if (DataGridView1 != null && DataGridView1.Visible && DataGridView1.Columns.Count > 0)
            {
                DataGridViewPrinter dgvp = new DataGridViewPrinter();

                // Configure dgvp
                SetupDataGridViewPrinter(dgvp);

                dgvp.PrintNoDisplay(DataGridView1);
            }
            else if (Chart1 != null && Chart1.Visible)
            {
                Form1.PrintControl(Chart1, false, this.Text, "");
            }
        }
        /// <summary>
        /// Shows the print dialog first, then a preview; the chosen settings are stored just as in
        /// Print.
        /// </summary>
        public override void PrintPreview()
        {
            if (DataGridView1 != null && DataGridView1.Visible && DataGridView1.Columns.Count > 0)
            {
                DataGridViewPrinter dgvp = new DataGridViewPrinter();

                // Configure dgvp
                SetupDataGridViewPrinter(dgvp);

                // Display the dialog and print if OKed
                if (dgvp.DisplayPrintDialog() == DialogResult.OK)
                {
                    Form1.MainForm.StPageSettings = dgvp.printDocument.DefaultPageSettings;
                    Form1.MainForm.StPrinterSettings = dgvp.printDocument.PrinterSettings;
                    dgvp.PrintPreviewNoDisplay(DataGridView1);
                }
            }
            else if (Chart1 != null && Chart1.Visible)
            {
                Form1.PrintPreviewControl(Chart1, this.Text, "");
            }
        }
        /// <summary>
        /// Sets title, sort subtitle, page numbers, proportional columns and a timestamp footer on
        /// the printer, and copies in the stored page and printer settings.
        /// </summary>
        private void SetupDataGridViewPrinter(DataGridViewPrinter DataGridViewPrinter)
        {
            string sFilter = "";
            string sFilterQuotes = "";
            string sSort = "";
            this.GetFilterText(out sFilter, out sFilterQuotes, out sSort);

            DataGridViewPrinter.Title = this.Text;
            // The subtitle shows the sort description only; the filter texts are fetched but not
            // printed.
            DataGridViewPrinter.SubTitle = sSort;
            DataGridViewPrinter.SubTitleFont = new Font("Tahoma", 10);
            DataGridViewPrinter.SubTitleFormatFlags = StringFormatFlags.LineLimit | StringFormatFlags.NoClip;
            DataGridViewPrinter.PageNumbers = true;
            DataGridViewPrinter.PageNumberInHeader = false;
            DataGridViewPrinter.PorportionalColumns = true;
            DataGridViewPrinter.HeaderCellAlignment = StringAlignment.Near;
            // The footer holds the local date and time at setup, in short formats.
            DataGridViewPrinter.Footer = "Printed: " + System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToShortTimeString();
            DataGridViewPrinter.FooterFont = new Font("Tahoma", 8);
            DataGridViewPrinter.FooterSpacing = 50;
            // The stored settings are assigned as they are, so the printer gets whatever the main
            // form currently holds.
            DataGridViewPrinter.printDocument.DefaultPageSettings = Form1.MainForm.StPageSettings;
            DataGridViewPrinter.printDocument.PrinterSettings = Form1.MainForm.StPrinterSettings;
        }
    } // FormResourceAllocation
}
#pragma warning restore IDE1006 // Benennungsstile
