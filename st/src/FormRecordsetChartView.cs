/*
 * Builds a column chart of the current recordset, with the data query done on a background worker
 * and the chart drawn on the UI thread. Rebuild starts the worker. Its DoWork calls
 * RebuildChartDataTable, which runs SetupChartData to turn the display-option filters into builder
 * settings and then asks the builder for a result table. RunWorkerCompleted then calls
 * RebuildChartView, which loads that table into Chart1 and tags each bar with a TimePeriod or a
 * list of record ids. Those tags drive text search, single-click selection (kept in
 * SelectedTimePeriod for GetSelectedObject and GetSelectedDateRange) and double-click drill-down
 * into a grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Data;
using System.Collections;
using global::cysafen;
using global::radata;
using global::rptdata;
using System.Drawing;
using TimePeriod = cysafen.TimePeriod;

namespace st
{
	//========================================================================
	public partial class FormRecordsetChartView : FormRecordsetDockContent
	{
		/// <summary>
		/// Holds the cursor flag from the latest Rebuild call. RebuildChartView restores the
		/// default cursor only when it is set, and a queued rebuild reuses it.
		/// </summary>
		private bool bRebuildWaitCursor = false;
		/// <summary>
		/// Set when Rebuild is called while a build is running. Several such calls collapse into
		/// one extra rebuild, started from RunWorkerCompleted.
		/// </summary>
		private bool bRebuildPending = false;
		/// <summary>
		/// SetupChartData fills its query settings. Its RecordSetChartResults supply the column
		/// names that the view, tooltips and bar tags read.
		/// </summary>
		RecordSetChartBuilder RecordSetChartBuilder = new RecordSetChartBuilder(Program.GlobalVars);
		/// <summary>
		/// Replaced after each successful build. The tooltip code reads row n for chart point n, so
		/// rows and points are expected to share the same order.
		/// </summary>
		DataTable ChartDataTable = new DataTable();
		/// <summary>
		/// Set by a single click on a bar. It stays null until a bar tagged with a TimePeriod is
		/// clicked.
		/// </summary>
		TimePeriod SelectedTimePeriod = null;
		System.ComponentModel.BackgroundWorker RebuildBackgroundWorker = new System.ComponentModel.BackgroundWorker();

		/// <summary>
		/// Form1 is assigned before InitializeComponent, and the inherited buttons then get icons
		/// in place of text.
		/// </summary>
		public FormRecordsetChartView(Form1 parent)
		{
			this.Form1 = parent;

			InitializeComponent();

			RefreshButton.Image = Images.GetImageByPreferredSizeStatic(Images.REFRESH, 24);
			NewContentButton.Image = Images.GetImageByPreferredSizeStatic(Images.ADD, 24);
			DeleteContentButton.Image = Images.GetImageByPreferredSizeStatic(Images.DELETE, 24);
			OptionsMenuButton.Image = Images.GetImageByPreferredSizeStatic(Images.OPTTIONSMENU, 24);
			FilterButton.Image = Images.GetImageByPreferredSizeStatic(Images.FILTER, 16);

			RefreshButton.Text = "";
			NewContentButton.Text = "";
			DeleteContentButton.Text = "";
			OptionsMenuButton.Text = "";
			FilterButton.Text = "";

			RefreshButton.bDrawBackgroundOnPaint = false;
			NewContentButton.bDrawBackgroundOnPaint = false;
			DeleteContentButton.bDrawBackgroundOnPaint = false;
			OptionsMenuButton.bDrawBackgroundOnPaint = false;
			FilterButton.bDrawBackgroundOnPaint = false;
			// Removing the handler before adding it keeps Form1 subscribed exactly once to this
			// view's selection events.
			SelectedObjectChanged -= this.Form1.DockContent_SelectedObjectChanged;
			SelectedObjectChanged += this.Form1.DockContent_SelectedObjectChanged;

			RebuildBackgroundWorker.WorkerReportsProgress = true;
			RebuildBackgroundWorker.WorkerSupportsCancellation = true;
			RebuildBackgroundWorker.DoWork += RebuildBackgroundWorker_DoWork;
			RebuildBackgroundWorker.ProgressChanged += RebuildBackgroundWorker_ProgressChanged;
			RebuildBackgroundWorker.RunWorkerCompleted += RebuildBackgroundWorker_RunWorkerCompleted;
		}

		//------------------------------------------------------------------------
		private void FormRecordsetChartView_Shown(object sender, EventArgs e)
		{
			// Both controls stay hidden until the first build finishes; RebuildChartView then
			// shows the chart.
			Chart1.Visible = false;
			DataGridView1.Visible = false;

			ShowWorkingIcon(true);

			// A fresh options object is created only if none was assigned before the form was
			// shown.
			if (DisplayOptions == null)
			{
				DisplayOptions = new RecordsetChartDisplayOptions(Program.GlobalVars);
			}
			DisplayOptions.PropertyChanged += DisplayOptions_PropertyChanged;
			UpdateFilterLabels();
			// Gives the handler the grid that SearchAndSelect uses whenever the grid, not the
			// chart, is visible.
			DataGridViewHandler.DataGridView = DataGridView1;
			// The first build uses no wait cursor; the working icon shown above marks progress
			// instead.
			Rebuild(false);
		}

		//------------------------------------------------------------------------
		private void DisplayOptions_PropertyChanged(object sender, DisplayOptionsPropertyChangedEventArgs e)
		{
		}

		//------------------------------------------------------------------------
		private void RebuildChartDataTable()
		{
			try
			{
				RecordsetChartDisplayOptions Options = DisplayOptions as RecordsetChartDisplayOptions;
				SetupChartData();
				// sResultsSql receives the SQL text produced by the builder.
				RecordSetChartBuilder.BuildChart(Recordset, Options, true, out sResultsSql);

				// If BuildChart throws, this line is skipped, so ChartDataTable keeps the previous
				// build's table.
				ChartDataTable = RecordSetChartBuilder.RecordSetChartResults.TableResults;
			}
			catch (Exception Ex)
			{
				System.Windows.Forms.MessageBox.Show(Ex.Message + "\r\n\r\n" + Ex.StackTrace);
			}

		}

		//------------------------------------------------------------------------
		private void RebuildChartView()
		{
			// Runs on the UI thread from RunWorkerCompleted. The inner try lets the cursor reset,
			// the bRebuilding reset and the working-icon reset still run when chart setup fails,
			// so later rebuilds are not queued forever.
			try
			{
				try
				{
					if (Chart1 == null)
						return;

					// Clearing first leaves only the builder's series, which the later code reads
					// as Series[0].
					Chart1.Series.Clear();

					Chart1.Chart.ChartType = SimpleChartType.Column;
					Chart1.Chart.AddSeriesFromTable
					(
						ChartDataTable,
						"", //sChartTitle,
						RecordSetChartBuilder.RecordSetChartResults.XValueMember,
						RecordSetChartBuilder.RecordSetChartResults.YValueMembers,
						null, //sBarWidthColm,
						null //sBarLineWidthColm
					);

					// The series is renamed only if the table actually produced one.
					if (Chart1.Series.Count > 0)
					{
						Chart1.Series[0].Name = RecordSetChartBuilder.RecordSetChartResults.SeriesName;
					}

					Chart1.Chart.ShowValues = true;
					Chart1.Chart.ShowLegend = false;
					Chart1.Chart.YAxisTitle = RecordSetChartBuilder.RecordSetChartResults.SeriesName;
					Chart1.Chart.XLabelInterval = 1;
					Chart1.Chart.ValueFormat = Recordset.sValueFormat;

					// Must run after AddSeriesFromTable, because it tags points that already
					// exist.
					SetChartBarRecordIds(ChartDataTable, RecordSetChartBuilder.RecordSetChartResults.BarRecordIdColm, RecordSetChartBuilder.RecordSetChartResults.TimePeriodColm);

					Chart1.RefreshChart();
				}
				catch (Exception Ex)
				{
					System.Windows.Forms.MessageBox.Show(Ex.Message + "\r\n\r\n" + Ex.StackTrace);
				}

				if (bRebuildWaitCursor)
					Cursor = System.Windows.Forms.Cursors.Default;

				// Docking to fill overrides the designer's fixed location and size.
				Chart1.Dock = DockStyle.Fill;

				Chart1.Visible = true;
				DataGridView1.Visible = false;

				// Clearing the flag here lets RunWorkerCompleted start a queued rebuild right
				// after this method returns.
				bRebuilding = false;
				ShowWorkingIcon(false);

				UpdateFilterLabels();
			}
			catch (Exception Ex)
			{
				System.Windows.Forms.MessageBox.Show(Ex.Message + "\r\n\r\n" + Ex.StackTrace);
			}
		}

		//------------------------------------------------------------------------
		public override void Rebuild(bool bWaitCursor)
		{
			// Stored before the busy check, so a queued rebuild uses the most recent cursor
			// request.
			bRebuildWaitCursor = bWaitCursor;

			base.Rebuild(bWaitCursor);

			// Only one build may be in flight. RunWorkerAsync throws if the worker is already
			// busy, so a second call made during a build is queued to run once the build ends.
			// base.Rebuild and the stored cursor flag still run first.
			if (bRebuilding)
			{
				bRebuildPending = true;
				return;
			}

			// Must be done before BackgroundWorker
			bRebuilding = true;

			System.Windows.Forms.Cursor CurrentCursor = System.Windows.Forms.Cursor.Current;
			if (bWaitCursor == true)
				Cursor = System.Windows.Forms.Cursors.WaitCursor;

			// Raises DoWork on a pool thread; the chart is touched only afterwards, in
			// RunWorkerCompleted.
			RebuildBackgroundWorker.RunWorkerAsync();
		}

		//------------------------------------------------------------------------
		private void RebuildBackgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			// The whole data step, option setup included, runs off the UI thread.
			RebuildChartDataTable();
		}

		//------------------------------------------------------------------------
		private void RebuildBackgroundWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
		{
		}

		//------------------------------------------------------------------------
		private void RebuildBackgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			// When the form is closing, the chart is not redrawn and any queued rebuild is
			// dropped.
			if (bFormClosing)
				return;

			RebuildChartView();

			// RebuildChartView normally clears bRebuilding, so a pending request starts one more
			// build here.
			if (bRebuildPending && !bRebuilding)
			{
				bRebuildPending = false;
				Rebuild(bRebuildWaitCursor);
			}
		}

		//------------------------------------------------------------------------
		private void SetupChartData()
		{
			// Turns the display-option filters into user, project, date-range and bucket settings
			// on the builder.
			if (DisplayOptions == null)
			{
				DisplayOptions = new RecordsetChartDisplayOptions(Program.GlobalVars);
			}

			// For invoice content, the chart is forced to currency columns with a "C" totals
			// format.
			if (sContentDescription == BaseDataSet.CONTENTTYPE.INVOICEGRID.ToString())
			{
				((RecordsetChartDisplayOptions)DisplayOptions).bColumnsUseNominalValue = false;
				((RecordsetChartDisplayOptions)DisplayOptions).bColumnsInHours = false;
				((RecordsetChartDisplayOptions)DisplayOptions).bColumnsInCurrency = true;
				((RecordsetChartDisplayOptions)DisplayOptions).sTotalsFmt = "C";
			}
    

			// Reset on every build so that an earlier user filter does not carry over.
			RecordSetChartBuilder.sSelectedUserId = "";
			string sUsers = DisplayOptions.GetFilterValue("Users");
			if ((string.IsNullOrEmpty(sUsers) != true) && (sUsers != "All users"))
			{
				RecordSetChartBuilder.sSelectedUserId = sUsers;
			}
			else
			{
				// With no user filter, an admin login charts from the top-level group returned by
				// QueryTopLevelGroup, and other logins chart their own user id. With no login, the
				// id stays empty.
				if (Program.GlobalVars.UserLogin != null)
				{
					// If the user is a global admin, then find highest user from their division
					if (Program.GlobalVars.UserLogin.bAdmin == true)
					{
						UserSet UserSet = new UserSet(Program.GlobalVars);
						RecordSetChartBuilder.sSelectedUserId = UserSet.QueryTopLevelGroup();
					}
					else 
					{
						RecordSetChartBuilder.sSelectedUserId = Program.GlobalVars.UserLogin.sUserId;
					}
				}
			}

			RecordSetChartBuilder.SelectedProjectIds = DisplayOptions.GetSelectedProjects();

			string sDateRange = DisplayOptions.GetFilterValue("Date range");
			DateTime QueryStart;
			DateTime QueryEnd;

			DisplayOptions.GetWhereClauseDates(out QueryStart, out QueryEnd);

			// A year before 1970 is treated as an unset date, for example DateTime.MinValue. The
			// start then defaults to Globals.ThisMonth().
			if (QueryStart.Year < 1970)
			{
				QueryStart = Globals.ThisMonth();
			}

			// The default end depends on the recordset type: project-task, invoice and time-off
			// sets run to one month after NextMonth, and all others to the next week from
			// WeekStart.
			if (QueryEnd.Year < 1970)
			{
				if (Recordset != null)
				{
					if ((Recordset is ProjectTaskSet) || (Recordset is InvoiceSet) || (Recordset is TimeOffSet))
						QueryEnd = cysafen.Globals.NextMonth().AddMonths(1);
					else
						QueryEnd = cysafen.Globals.NextWeek(DisplayOptions.WeekStart);
				}
				else
				{
					QueryEnd = cysafen.Globals.NextWeek(DisplayOptions.WeekStart);
				}
			}

			RecordSetChartBuilder.QueryStart = QueryStart;
			RecordSetChartBuilder.QueryEnd = QueryEnd;

			TimeSpan ts = RecordSetChartBuilder.QueryEnd - RecordSetChartBuilder.QueryStart;

			// The bucket size follows the span. For example, 30 days gives DAY, 45 gives WEEK, 90
			// gives MONTH, exactly 366 still gives MONTH, and 400 gives YEAR.
			if (ts.TotalDays <= 32)
				RecordSetChartBuilder.nTimePeriod = RecordSetChartBuilder.TIMEPERIOD.DAY;
			else if (ts.TotalDays <= 64)
				RecordSetChartBuilder.nTimePeriod = RecordSetChartBuilder.TIMEPERIOD.WEEK;
			else if (ts.TotalDays <= (365 + 1))
				RecordSetChartBuilder.nTimePeriod = RecordSetChartBuilder.TIMEPERIOD.MONTH;
			else
				RecordSetChartBuilder.nTimePeriod = RecordSetChartBuilder.TIMEPERIOD.YEAR;
		}

		//------------------------------------------------------------------------
		void SetChartBarColors(DataTable Table, string sBarColorColm)
		{
			// Colours each bar from an integer column. A value of 0 leaves the bar's colour
			// unchanged, and row n colours point n only when that point exists.
			if ((sBarColorColm == null) || (sBarColorColm.Length == 0))
				return;

			if (Table == null)
				return;

			if (Table.Columns == null)
				return;

			if (Table.Columns[sBarColorColm] == null)
				return;

			for (int n = 0; n < Table.Rows.Count; n++)
			{
				int ColorVal = Globals.StringToLong(Table.Rows[n][sBarColorColm].ToString());
				if (ColorVal != 0)
				{
					Color color = Color.FromArgb(ColorVal);

					if (n < Chart1.Series[0].Points.Count)
					{
						Chart1.Series[0].Points[n].Color = color;
					}
				}
			}
		}

		//------------------------------------------------------------------------
		void SetChartBarRecordIds(DataTable Table, string sBarRecordIdColm, string sTimePeriodColm)
		{
			// Tags each bar with the TimePeriod from the period column when the cell holds one,
			// otherwise with the cell's ArrayList of ids, which may be null. Rows beyond the point
			// count are ignored, and nothing is tagged when the id column is absent.
			if ((sBarRecordIdColm == null) || (sBarRecordIdColm.Length == 0))
				return;

			if (Table == null)
				return;

			if (Table.Columns == null)
				return;

			if (Table.Columns[sBarRecordIdColm] == null)
				return;

			for (int n = 0; n < Table.Rows.Count; n++)
			{
				DataRow dr = Table.Rows[n];
				ArrayList ItemIds = dr[sBarRecordIdColm] as ArrayList;
				object Timeperiod = dr[sTimePeriodColm] as TimePeriod;
				if (Timeperiod == null)
					Timeperiod = ItemIds;

				if (n < Chart1.Series[0].Points.Count)
				{
					Chart1.Series[0].Points[n].Tag = Timeperiod;
				}
			}
		}

		//------------------------------------------------------------------------
		public override void SearchAndSelect(string sText)
		{
			// The search goes to whichever control is visible; after a build that is the chart.
			if ((Chart1 != null) && (Chart1.Visible == true))
			{
				SearchAndSelectChartBars(sText);
			}
			else if ((DataGridView1 != null) && (DataGridView1.Visible == true))
			{
				DataGridViewHandler.SearchAndSelect(DataGridView1, sText);
			}
		}

		//------------------------------------------------------------------------
		public void SearchAndSelectChartBars(string sSearchText)
		{
			if (Chart1.Series == null)
				return;

			if (Chart1.Series.Count == 0)
				return;

			if (Chart1.Series[0] == null)
				return;

			if (Chart1.Series[0].Points == null)
				return;

			if (Chart1.Series[0].Points.Count == 0)
				return;

			List<SimpleChartPoint> Points = Chart1.Series[0].Points;
			// Every bar is either selected or deselected, so matches from an earlier search are
			// cleared.
			foreach (SimpleChartPoint Point in Points)
			{
				bool bSelect = TextInChartBar(Point, sSearchText);
				SelectChartBar(Point, bSelect);
			}

			Chart1.RefreshChart();
		}

		//------------------------------------------------------------------------
		public void SelectChartBar(SimpleChartPoint Point, bool bSelect)
		{
			if (Point == null)
				return;

			Point.Selected = bSelect;
		}

		//------------------------------------------------------------------------
		public bool TextInChartBar(SimpleChartPoint Point, string sSearchText)
		{
			// An empty search returns false for every bar, which deselects them all.
			if (string.IsNullOrEmpty(sSearchText) == true)
				return false;

			if (Point == null)
				return false;

			if (Point.Tag == null)
				return false;

			ArrayList Guids = Point.Tag as ArrayList;
			TimePeriod Timeperiod = Point.Tag as TimePeriod;
			if (Timeperiod != null)
				Guids = Timeperiod.Guids;

			if (Guids == null)
				return false;

			// Loads each id's record from the recordset's table and compares names
			// case-insensitively, stopping at the first match. This costs one lookup per id in the
			// bar.
			foreach (string sGuid in Guids)
			{
				BaseDataSet ClassObj = new BaseDataSet(Program.GlobalVars);
				BaseDataSet Rs = ClassObj.GetRecordSet(sGuid, Recordset.sDbTable, false);
				if (Rs != null)
				{
					string sName = Rs.GetName();
					if (string.IsNullOrEmpty(sName) == false)
					{
						if (sName.ToLower().Contains(sSearchText.ToLower()))
							return true;
					}
				}
			}

			return false;
		}

		//------------------------------------------------------------------------
		public override void Print()
		{
			string sFilterText = "";
			string sExtraName = "";
			string sValueFormat = "";
			// Of the three outputs, only the value format is passed on to the print call.
			GetFilterText(out sFilterText, out sExtraName, out sValueFormat);
			Form1.PrintControl(Chart1, true, this.Text, sValueFormat);
		}

		//------------------------------------------------------------------------
		public override void QuickPrint()
		{
			string sFilterText = "";
			string sExtraName = "";
			string sValueFormat = "";
			GetFilterText(out sFilterText, out sExtraName, out sValueFormat);
			Form1.PrintControl(Chart1, false, this.Text, sValueFormat);
		}

		//------------------------------------------------------------------------
		public override void PrintPreview()
		{
			string sFilterText = "";
			string sExtraName = "";
			string sValueFormat = "";
			GetFilterText(out sFilterText, out sExtraName, out sValueFormat);
			Form1.PrintPreviewControl(Chart1, this.Text, sValueFormat);
		}

		//------------------------------------------------------------------------
		public override string GetXmlPersistType()
		{
			// A fixed string, not one derived from the runtime type.
			return "FormRecordsetChartView";
		}

		//------------------------------------------------------------------------
		public override void FilterItem(string sName, string sType, string sFilter)
		{
			if (DisplayOptions == null)
			{
				DisplayOptions = new RecordsetChartDisplayOptions(Program.GlobalVars);
			}

			DisplayOptions.SetFilterValue(sType, sFilter);

			// Clients, Projects and Portfolios filters exclude each other: setting one removes the
			// other two.
			if (sType == "Clients")
			{
				DisplayOptions.RemoveFilter("Projects");
				DisplayOptions.RemoveFilter("Portfolios");
			}
			else if (sType == "Projects")
			{
				DisplayOptions.RemoveFilter("Clients");
				DisplayOptions.RemoveFilter("Portfolios");
			}
			else if (sType == "Portfolios")
			{
				DisplayOptions.RemoveFilter("Clients");
				DisplayOptions.RemoveFilter("Projects");
			}

			UpdateFilterLabels();
			// The rebuild runs in the background, so the glow and the registry save happen while
			// the query is still in progress.
			Rebuild(true);
			st.Form1.MainForm.ShowGlowingRectangleOnTimer(filterStatusUserControl1);

			SaveFilterToReg();
		}

		//------------------------------------------------------------------------
		private void Chart1_GetToolTipText(object sender, st.SimpleChartToolTipEventArgs e)
		{
			// The hovered point index is used as the row index in the result table.
			if (e.Hit != null)
				e.Text = GetChartToolTip(e.Hit.PointIndex);
		}

		//------------------------------------------------------------------------
		private string GetChartToolTip(int nBar)
		{
			if (ChartDataTable == null)
				return "";

			if (ChartDataTable.Rows == null)
				return "";

			if (ChartDataTable.Rows.Count == 0)
				return "";

			// Bars get no tooltip text when the builder named no tooltip column or the table lacks
			// it.
			if ((RecordSetChartBuilder.RecordSetChartResults.ToolTipColm == null) || (RecordSetChartBuilder.RecordSetChartResults.ToolTipColm.Length == 0))
				return "";

			if (ChartDataTable.Columns[RecordSetChartBuilder.RecordSetChartResults.ToolTipColm] == null)
				return "";

			if (nBar < 0)
				return "";

			if (nBar >= ChartDataTable.Rows.Count)
				return "";

			return ChartDataTable.Rows[nBar][RecordSetChartBuilder.RecordSetChartResults.ToolTipColm].ToString();
		}

		//------------------------------------------------------------------------
		private void Chart1_MouseClick(object sender, MouseEventArgs e)
		{
			// Maps the click to a bar. Only a bar tagged with a TimePeriod raises a selection
			// event; a bar tagged with an id list sets SelectedTimePeriod to null without raising
			// one.
			SimpleChartHit Hit = Chart1.HitTest(e.Location);
			if (Hit == null)
				return;

			if (Chart1.Series == null)
				return;

			if (Chart1.Series.Count == 0)
				return;

			if (Chart1.Series[0] == null)
				return;

			if (Chart1.Series[0].Points == null)
				return;

			if (Chart1.Series[0].Points.Count == 0)
				return;

			List<SimpleChartPoint> Points = Chart1.Series[0].Points;
			if (Hit.PointIndex < 0)
				return;

			if (Hit.PointIndex >= Points.Count)
				return;

			SimpleChartPoint Point = Points[Hit.PointIndex];
			if (Point == null)
				return;

			if (Point.Tag == null)
				return;

			SelectedTimePeriod = Point.Tag as TimePeriod;

			if (SelectedTimePeriod != null)
				FireSelectedObjectChanged(new st.SelectedObjectChangedEventArgs(SelectedTimePeriod, SelectedTimePeriod.sLabel, SelectedTimePeriod.sLabel));
		}

		//------------------------------------------------------------------------
		private void Chart1_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			SimpleChartHit Hit = Chart1.HitTest(e.Location);
			if (Hit == null)
				return;

			if (Chart1.Series == null)
				return;

			if (Chart1.Series.Count == 0)
				return;

			if (Chart1.Series[0] == null)
				return;

			if (Chart1.Series[0].Points == null)
				return;

			if (Chart1.Series[0].Points.Count == 0)
				return;

			List<SimpleChartPoint> Points = Chart1.Series[0].Points;
			if (Hit.PointIndex < 0)
				return;

			if (Hit.PointIndex >= Points.Count)
				return;

			SimpleChartPoint Point = Points[Hit.PointIndex];
			if (Point == null)
				return;

			if (Point.Tag == null)
				return;

			// Uses the bar's ids directly, or the Guids of its TimePeriod.
			ArrayList Guids = Point.Tag as ArrayList;
			TimePeriod Timeperiod = Point.Tag as TimePeriod;
			if (Timeperiod != null)
				Guids = Timeperiod.Guids;

			if ((Guids != null) && (Guids.Count > 0))
			{
				// A new GUID makes each drill-down grid's content description unique.
				string sGuid = System.Guid.NewGuid().ToString().ToUpper();
				string sContentDescription = BaseDataSet.CONTENTTYPE.SPECIFICRECORDSGRID.ToString() + "-" + sGuid;
				RecordsetGridDisplayOptions Options = new RecordsetGridDisplayOptions(Program.GlobalVars);

                // Creates a recordset of the same runtime type and table, then loads just the
                // bar's records. Their count appears in the grid's filter label.
                BaseDataSet NewRecordSet = (BaseDataSet)cysafen.Globals.CreateObjectFromTypeWithGlobalVars(Recordset.GetType().ToString(), Program.GlobalVars);
 				NewRecordSet.sDbTable = Recordset.sDbTable;
				NewRecordSet.QueryByIds(Guids);
				string sNum = NewRecordSet.GetNumRecords().ToString();

				Options.SetSpecialPurposeFilter("Specific records (" + sNum + ")");

				Form1.AddNewGridViewToDock(NewRecordSet, Options, Recordset.sDisplayNamePlural, sContentDescription);
			}
			else
			{
				System.Windows.Forms.MessageBox.Show("No items to show");
			}
		}

		//------------------------------------------------------------------------
		public override object GetSelectedObject()
		{
			// Returns the last clicked period, or null if none has been clicked.
			return SelectedTimePeriod;
		}

		//------------------------------------------------------------------------
		public override bool GetSelectedDateRange(out DateTime StartDate, out DateTime EndDate)
		{
			// With no clicked bar, the base class supplies the range. Otherwise the period's dates
			// are returned, and the method returns false.
			if (SelectedTimePeriod == null)
			{
				return base.GetSelectedDateRange(out StartDate, out EndDate);
			}

			StartDate = SelectedTimePeriod.StartDate;
			EndDate = SelectedTimePeriod.EndDate;

			return false;
		} // end of method
	}
}
