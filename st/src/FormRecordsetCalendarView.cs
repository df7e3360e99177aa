/*
 * Shows a recordset's items and its meetings on a multi-month calendar control, and maps user
 * actions on that control back to database records. Rebuild suspends drawing, sets bRebuilding and
 * starts a background worker whose DoWork only fetches rows into CalendarDataTable. Its completion
 * handler then runs RebuildCalendarView, which clears and refills the control, sets the visible
 * range, resumes drawing, clears bRebuilding and reselects sSelectGuidAfterRebuild. Each calendar
 * item keeps a GUID and a table name, and every selection, delete or drag handler reloads the
 * record from those two values. Create and drag write to the record and then trigger another
 * rebuild, so the control is never edited in place.
 */
using System;

using System.Data;

using System.Collections.Generic;

using System.Windows.Forms;

using cal;

using cysafen;
using AppContext = cysafen.AppContext;


namespace st
{
	/// <summary>
	/// Uses several members it does not declare (Recordset, DisplayOptions, bRebuilding,
	/// bFormClosing, sSelectGuidAfterRebuild, sResultsSql), which the rebuild and selection code
	/// share.
	/// </summary>
	public class FormRecordsetCalendarView : FormRecordsetDockContent
	{
		private System.ComponentModel.IContainer components;
		
		/// <summary>
		/// Written on the worker thread by RebuildCalendarDataTable and read afterwards by
		/// RebuildCalendarView. It is replaced as a whole. If the build throws, the previous table
		/// stays and is shown again.
		/// </summary>
		public System.Data.DataTable CalendarDataTable = new System.Data.DataTable();

		/// <summary>
		/// Remembers whether Rebuild set the wait cursor, so that the view rebuild restores the
		/// default cursor only in that case.
		/// </summary>
		private bool bRebuildWaitCursor = false;

		private System.ComponentModel.BackgroundWorker RebuildBackgroundWorker = new System.ComponentModel.BackgroundWorker();

		private cal.MultiMonth MultiMonth1;
      

		/// <summary>
		/// Only creates the designer controls. The worker's DoWork and completion handlers are
		/// attached only in the constructor that takes the main form.
		/// </summary>
		public FormRecordsetCalendarView()
		{
			InitializeComponent();
		}
        ~FormRecordsetCalendarView()
        {
        }
		/// <summary>
		/// Attaches the worker handlers once per form instance, so each rebuild runs DoWork and
		/// then RunWorkerCompleted exactly once.
		/// </summary>
		public FormRecordsetCalendarView(st.Form1 Form) : base(Form)
		{
			this.Form1 = Form;

			InitializeComponent();

			// Configure the RebuidBackgoundWorker:
			RebuildBackgroundWorker.WorkerReportsProgress = true;

			RebuildBackgroundWorker.WorkerSupportsCancellation = true;

			RebuildBackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(RebuildBackgroundWorker_DoWork);

			RebuildBackgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(RebuildBackgroundWorker_ProgressChanged);

			RebuildBackgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(RebuildBackgroundWorker_RunWorkerCompleted);
		}
		#region Form hooks

		/// <summary>
		/// Keeps the calendar hidden until the first background rebuild finishes.
		/// RebuildCalendarView sets it visible again and hides the working icon.
		/// </summary>
		private void FormRecordsetCalendarView_Shown(object sender, System.EventArgs e)
		{
			ShowWorkingIcon(true);

			// We'll use the backgroundworker to rebuild the view so keep this turned off:			
			MultiMonth1.Visible = false;
		}

      

		#endregion
		/// <summary>
		/// Runs on the worker thread and touches no controls. When no display options exist yet, it
		/// creates default ones first, so the query always has options to read.
		/// </summary>
		private void RebuildCalendarDataTable()
		{
			try
			{
				if (DisplayOptions == null)
					DisplayOptions = new RecordsetDisplayOptions(Program.GlobalVars);

				CalendarDataTable = Recordset.BuildCalendarDataTable(DisplayOptions as RecordsetDisplayOptions, out sResultsSql);
			}
			catch (System.Exception ex)
			{
				MessageBox.Show(ex.Message + "\r\n\r\n" + ex.StackTrace);
			}
		}
		/// <summary>
		/// Fills the control in two passes: first the recordset rows, then meetings, which also
		/// become holiday highlights. The inner catch lets the closing steps below still run when
		/// filling fails. The outer catch covers failures in those closing steps.
		/// </summary>
		private void RebuildCalendarView()
		{
			// MultiMonth1 is set to null in FormClosing, so a late call after closing does
			// nothing.
			if (MultiMonth1 == null)
				return;

			try
			{
				try
				{
					// Remove current items. Add new ones:
					MultiMonth1.Items.Clear();
					MultiMonth1.Holidays.Clear();

					MultiMonth1.AllowNew = true;
					MultiMonth1.AllowItemEdit = true;
					MultiMonth1.AllowItemResize = true;
					MultiMonth1.AllowScroll = false;

					// DateTime's default (year 1) means "not set yet" here. The Year < 1970 tests
					// below rely on that.
					DateTime DateRangeStart = new DateTime();
					DateTime DateRangeEnd = new DateTime();

					// A single helper recordset provides the fallback image and turns each row
					// into its own recordset object.
					BaseDataSet DummyRecordset = new BaseDataSet(Program.GlobalVars);

					System.Drawing.Image Img = DummyRecordset.GetImage(Recordset.sImageName);

					// Recordset items carry the recordset's table name. Later lookups by GUID
					// therefore go to that table, while meetings use their own table name.
					string sItemsDb = Recordset.sDbTable;

					if (CalendarDataTable != null && CalendarDataTable.Rows != null && CalendarDataTable.Rows.Count > 0)
					{
						foreach (System.Data.DataRow Row in CalendarDataTable.Rows)
						{
							string sGuid = Row["GUID"].ToString();

							// The item name contains the description plus employee. 
							string sItemName = Row[BaseDataSet.COL_CALN_ITEMNAME].ToString();
							string sStartDate = Row[BaseDataSet.COL_CALN_ITEMSTART].ToString();
							string sEndDate = Row[BaseDataSet.COL_CALN_ITEMEND].ToString();
							string sDuration = Row[BaseDataSet.COL_CALN_ITEMHOURS].ToString();
							string sEmployee = Row[BaseDataSet.COL_CALN_ITEMEMPL].ToString();
							string sImage = Row[BaseDataSet.COL_CALN_ITEMIMAGE].ToString();
							string sColor = Row[BaseDataSet.COL_CALN_ITEMCOLOR].ToString();
							string sExtraInfo = Row[BaseDataSet.COL_CALN_ITEMEXTRA].ToString();
							string sToolTip = Row[BaseDataSet.COL_CALN_ITEMTOOLTIP].ToString();
							string sGroupId = Row[BaseDataSet.COL_CALN_ITEMGROUP].ToString();
							string sItemDetail = Row[BaseDataSet.COL_CALN_ITEMDETAIL].ToString();

							// Builds the label in layers. For example, name "Review", employee
							// "E7", group "G1" and detail "draft", with both options on, give
							// "G1/E7: Review (draft)".
							if (string.IsNullOrEmpty(sItemName))
								sItemName = "none";

							if (!string.IsNullOrEmpty(sEmployee))
								sItemName = sEmployee + ": " + sItemName;

							RecordsetCalendarDisplayOptions CalDisplayOptions = DisplayOptions as RecordsetCalendarDisplayOptions;

							if (CalDisplayOptions != null && CalDisplayOptions.bShowGroups && !string.IsNullOrEmpty(sGroupId))
								sItemName = sGroupId + "/" + sItemName;

							if (CalDisplayOptions != null && CalDisplayOptions.bShowDetail && !string.IsNullOrEmpty(sItemDetail))
								sItemName += " (" + sItemDetail + ")";

							// Missing or invalid dates fall back to today, 08:00 to 17:00, so
							// every row still gets a drawable item.
							DateTime dtStartDate = DateTime.Now.Date + new TimeSpan(8, 0, 0);
							DateTime dtEndDate = DateTime.Now.Date + new TimeSpan(17, 0, 0);

							if (Globals.IsValidDate(sStartDate))
								dtStartDate = Globals.StringToDateTime(sStartDate);

							if (Globals.IsValidDate(sEndDate))
								dtEndDate = Globals.StringToDateTime(sEndDate);

							// The first row always sets the start, because the unset value has
							// year 1. After that, the start tracks the earliest start and the end
							// tracks the latest end. Only recordset rows feed this range, not
							// meetings.
							if (dtStartDate < DateRangeStart || DateRangeStart.Year < 1970)
								DateRangeStart = dtStartDate;

							if (dtEndDate > DateRangeEnd)
								DateRangeEnd = dtEndDate;

							System.Drawing.Color RectangleColor = System.Drawing.Color.LightSteelBlue;

							// Empty or "0" means no colour, and the default blue is kept. An
							// unparsable string also falls back to that blue through
							// StringToColor's second argument.
							if (!string.IsNullOrEmpty(sColor) && sColor != "0")
								RectangleColor = Globals.StringToColor(sColor, System.Drawing.Color.LightSteelBlue);

							// When the row's own image name resolves to nothing, the item uses the
							// recordset's image.
							System.Drawing.Image RectangleImg = new BaseDataSet(Program.GlobalVars).GetImage(sImage);
							if (RectangleImg == null)
								RectangleImg = Img;

							// Each item carries a recordset built from its own row, next to the
							// GUID and table name used for later lookups.
							BaseDataSet RowRecordset = DummyRecordset.GetRecordSetFromDataRow(Row);

							CalendarItem NewItem = new CalendarItem(/*calendar*/null,
															   dtStartDate,
															   dtEndDate,
															   sItemName,
															   sExtraInfo,
															   RectangleColor,
															   RectangleImg,
															   sToolTip,
															   sGuid,
															   sItemsDb,
															   RowRecordset);

							MultiMonth1.Items.Add(NewItem);
						}
					}

					string sMeetingsSql = "";
					// Meetings are queried with the same display options. Unlike task rows, their
					// labels get no employee, group or detail prefix, their default colour is
					// light yellow, and they do not widen DateRangeStart/DateRangeEnd.
					System.Data.DataTable MeetingsDataTable = new MeetingSet(Program.GlobalVars).BuildCalendarDataTable(DisplayOptions as RecordsetDisplayOptions, out sMeetingsSql);
					// Only a null table is skipped. An empty table simply adds nothing.
					if (MeetingsDataTable != null)
					{
						foreach (System.Data.DataRow Row in MeetingsDataTable.Rows)
						{
							string sGuid = Row["GUID"].ToString();

							// The item name contains the description plus employee. 
							string sItemName = Row[BaseDataSet.COL_CALN_ITEMNAME].ToString();
							string sStartDate = Row[BaseDataSet.COL_CALN_ITEMSTART].ToString();
							string sEndDate = Row[BaseDataSet.COL_CALN_ITEMEND].ToString();
							string sDuration = Row[BaseDataSet.COL_CALN_ITEMHOURS].ToString();
							string sEmployee = Row[BaseDataSet.COL_CALN_ITEMEMPL].ToString();
							string sImage = Row[BaseDataSet.COL_CALN_ITEMIMAGE].ToString();
							string sColor = Row[BaseDataSet.COL_CALN_ITEMCOLOR].ToString();
							string sExtraInfo = Row[BaseDataSet.COL_CALN_ITEMEXTRA].ToString();
							string sToolTip = Row[BaseDataSet.COL_CALN_ITEMTOOLTIP].ToString();

							DateTime dtStartDate = DateTime.Now.Date + new TimeSpan(8, 0, 0);
							DateTime dtEndDate = DateTime.Now.Date + new TimeSpan(17, 0, 0);

							if (Globals.IsValidDate(sStartDate))
								dtStartDate = Globals.StringToDateTime(sStartDate);

							if (Globals.IsValidDate(sEndDate))
								dtEndDate = Globals.StringToDateTime(sEndDate);

							System.Drawing.Color RectangleColor = System.Drawing.Color.LightYellow;

							if (!string.IsNullOrEmpty(sColor) && sColor != "0")
								RectangleColor = Globals.StringToColor(sColor, System.Drawing.Color.LightYellow);

							System.Drawing.Image RectangleImg = new BaseDataSet(Program.GlobalVars).GetImage(sImage);
							if (RectangleImg == null)
								RectangleImg = Img;

							// Meeting items carry the meetings table name. Selection, delete and
							// drag look records up by sGuid together with this table name.
							string sMeetingsDb = "Meetings";

							BaseDataSet RowRecordset = DummyRecordset.GetRecordSetFromDataRow(Row);

							CalendarItem NewItem = new CalendarItem(null,
															   dtStartDate,
															   dtEndDate,
															   sItemName,
															   sExtraInfo,
															   RectangleColor,
															   RectangleImg,
															   sToolTip,
															   sGuid,
															   sMeetingsDb,
															   RowRecordset);

							MultiMonth1.Items.Add(NewItem);

	                        // Add a highlighting CalendarHoliday:
	                        CalendarHoliday Holiday = new CalendarHoliday(sItemName);
	                        // The holiday is placed only on the start date, so a meeting spanning
	                        // several days highlights just its first day.
	                        Holiday.Date = dtStartDate;
	                        Holiday.BkColor = RectangleColor;
	                        Holiday.Text = sItemName;

	                        MultiMonth1.Holidays.Add(Holiday);
	                    }
					}

					DateTime dtViewStart;
					DateTime dtViewEnd;

					// Takes the view range from the "Date range" filter. When the filter yields no
					// dates (both before 1970), it uses the data's span clamped to three months
					// either side of now. For example, data from two years ago to one year ahead
					// is shown from three months back to three months ahead.
					DisplayOptions.GetWhereClauseDates(DisplayOptions.GetFilterValue("Date range"), "Tasks.StartTime", out dtViewStart, out dtViewEnd);

					if (dtViewStart.Year < 1970 && dtViewEnd.Year < 1970)
					{
						dtViewStart = DateRangeStart;
						dtViewEnd = DateRangeEnd;

						if (dtViewStart < DateTime.Now.AddMonths(-3))
							dtViewStart = DateTime.Now.AddMonths(-3);

						if (dtViewEnd > DateTime.Now.AddMonths(3))
							dtViewEnd = DateTime.Now.AddMonths(3);
					}

					MultiMonth1.SetViewRange(dtViewStart, dtViewEnd);
				}
				catch (System.Exception ex)
				{
					MessageBox.Show(ex.Message + "\r\n\r\n" + ex.StackTrace);
				}

				// These steps run whether or not filling succeeded. They undo what Rebuild did:
				// hidden control, wait cursor, suspended drawing and the bRebuilding flag.
				MultiMonth1.Visible = true;


				if (bRebuildWaitCursor)
					this.Cursor = Cursors.Default;

				DrawingControl.ResumeDrawing(this);

				// Cleared before reselecting so that an ItemSelected event raised by
				// SelectItemById is not ignored by the bRebuilding check in
				// MultiMonth1_ItemSelected.
				bRebuilding = false;

				UpdateFilterLabels();

				ShowWorkingIcon(false);

				// An empty GUID makes SelectRecordById return at once. The value is not cleared
				// here, so later rebuilds reselect the same record.
				SelectRecordById(sSelectGuidAfterRebuild);
			}
			catch (System.Exception ex)
			{
				MessageBox.Show(ex.Message + "\r\n\r\n" + ex.StackTrace);
			}
		}
		#region Rebuild

		/// <summary>
		/// Runs the base rebuild first, then returns if there is no recordset or a rebuild is
		/// already running. The bRebuilding guard also keeps RunWorkerAsync from being called while
		/// the worker is busy, which BackgroundWorker rejects with an exception.
		/// </summary>
		public override void Rebuild(bool bWaitCursor)
		{
			// Stored before the early returns, so the flag reflects the most recent request.
			bRebuildWaitCursor = bWaitCursor;

			// Call the parent Rebuild
			base.Rebuild(bWaitCursor);

			if (Recordset == null)
				return;
			
			if (bRebuilding)
				return;

			bRebuilding = true;

			// Paired with ResumeDrawing in RebuildCalendarView. Drawing stays suspended until the
			// completion handler has refilled the control.
			DrawingControl.SuspendDrawing(this);

			System.Windows.Forms.Cursor Crsr = System.Windows.Forms.Cursor.Current;

			if (bWaitCursor)
				this.Cursor = Cursors.WaitCursor;

			// Launch the background worker
			RebuildBackgroundWorker.RunWorkerAsync();
		}

		/// <summary>
		/// Only fetches data. Filling the control happens in the completion handler.
		/// </summary>
		private void RebuildBackgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			// Get the Calendar data
			RebuildCalendarDataTable();
		}

		private void RebuildBackgroundWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
		{

		}

		/// <summary>
		/// Skips filling the view once the form is closing, because FormClosing disposes the
		/// calendar control and sets it to null.
		/// </summary>
		private void RebuildBackgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			if (bFormClosing)
				return;

			// Now rebuild the view:
			RebuildCalendarView();
		}
		#endregion

        #region Context menus

		/// <summary>
		/// Builds a three-line tooltip from a row's StartTime, EndTime and Duration columns.
		/// Duration is read as seconds and shown as hours.
		/// </summary>
		private string CreateRecordItemToolTip(System.Data.DataRow Row)
		{
			if (Row == null || Row.ItemArray == null || Row.ItemArray.Length == 0)
				return "";

			string sToolTip = "";

			string sStartTime = Row["StartTime"].ToString();
			string sEndTime = Row["EndTime"].ToString();
			string sDuration = Row["Duration"].ToString();

			// Dividing by 3600.0 keeps fractions. For example, 5400 seconds gives 1.5, shown as
			// "1.50".
			double dHours = Globals.StringToLong(sDuration) / 3600.0;

			if (string.IsNullOrEmpty(sStartTime))
				sStartTime = "No start date";

			if (string.IsNullOrEmpty(sEndTime))
				sEndTime = "No stop date";

			sDuration = dHours.ToString("F2");

			sToolTip = "Start: " + sStartTime + "\r\n";
			sToolTip += "Stop: " + sEndTime + "\r\n";
			sToolTip += "Duration: " + sDuration + "\r\n";

			return sToolTip;
		}

		/// <summary>
		/// Returns only the hours figure, computed the same way as in the tooltip. A null or empty
		/// row gives an empty string.
		/// </summary>
		private string CreateRecordItemExtraInfo(System.Data.DataRow Row)
		{
			if (Row == null || Row.ItemArray == null || Row.ItemArray.Length == 0)
				return "";

			string sDuration = Row["Duration"].ToString();

			return (Globals.StringToLong(sDuration) / 3600.0).ToString("F2");
		}

		#endregion
		#region Print calendar
		//================================================================================
		public override void Print()
		{
			// Only the third filter text is passed to printing. Print differs from QuickPrint only
			// in the true/false second argument to PrintControl.
			string sFilterText1 = "";
			string sFilterText2 = "";
			string sFilterText3 = "";

			GetFilterText(out sFilterText1, out sFilterText2, out sFilterText3);

			Form1.PrintControl(MultiMonth1, true, this.Text, sFilterText3);
		}
		public override void QuickPrint()
		{
			string sFilterText1 = "";
			string sFilterText2 = "";
			string sFilterText3 = "";

			GetFilterText(out sFilterText1, out sFilterText2, out sFilterText3);

			Form1.PrintControl(MultiMonth1, false, this.Text, sFilterText3);
		}

		/// <summary>
		/// Previews the calendar control with the form title and the third filter text.
		/// </summary>
		public override void PrintPreview()
		{
			string sFilterText1 = "";
			string sFilterText2 = "";
			string sFilterText3 = "";

			GetFilterText(out sFilterText1, out sFilterText2, out sFilterText3);

			Form1.PrintPreviewControl(MultiMonth1, this.Text, sFilterText3);
		}
#endregion
        #region Selection events
		//================================================================================
		// Returns the selected record - if more than one is selected, returns the first:
		public override object GetSelectedObject()
		{
			return GetSelectedRecord();
		}
		/// <summary>
		/// Loads a fresh record for the first selected item, using its GUID and table name, or
		/// returns null when nothing is selected. The cast assumes GetSelectedItems returns a List
		/// of CalendarItem.
		/// </summary>
		public override BaseDataSet GetSelectedRecord()
		{
			BaseDataSet SelectedRecordset = new BaseDataSet(Program.GlobalVars);

			List<cal.CalendarItem> ItemList = (List < cal.CalendarItem >)MultiMonth1.GetSelectedItems();

			if (ItemList != null && ItemList.Count > 0)
			{
				string sGuid = ItemList[0].sGuid;
				string sDbTable = ItemList[0].sDbTable;

				return SelectedRecordset.GetRecordSet(sGuid, sDbTable, false);
			}

			return null;
		}
		/// <summary>
		/// Loads a record for every selected item. IndexOf drops a recordset that compares equal to
		/// one already collected, and items whose record cannot be loaded are skipped.
		/// </summary>
		public override List<BaseDataSet> GetSelectedRecordsets()
		{
			List<BaseDataSet> List = new List<BaseDataSet>();

			BaseDataSet SelectedRecordset = new BaseDataSet(Program.GlobalVars);

			List < cal.CalendarItem> ItemList = (List < cal.CalendarItem >)MultiMonth1.GetSelectedItems();

			if (ItemList != null && ItemList.Count > 0)
			{
				foreach (CalendarItem Item in ItemList)
				{
					string sGuid = Item.sGuid;
					string sDbTable = Item.sDbTable;

					BaseDataSet Rs = SelectedRecordset.GetRecordSet(sGuid, sDbTable, false);

					if (Rs != null && List.IndexOf(Rs) < 0)
						List.Add(Rs);
				}
			}

			return List;
		}
        /// <summary>
        /// Both dates default to year 1. The result is false when the control is gone; otherwise it
        /// is whatever the control reports.
        /// </summary>
        public override bool GetSelectedDateRange(out DateTime StartDate, out DateTime EndDate)
        {
		    StartDate = new DateTime();			
		    EndDate = new DateTime();

		    if (MultiMonth1 == null)
			    return false;

		    return (MultiMonth1.GetSelectedDateRange(ref StartDate, ref EndDate));
        }
        /// <summary>
        /// Selection listeners are notified even if no item with that GUID exists. In that case
        /// they receive whatever GetSelectedRecord then finds.
        /// </summary>
        public override void SelectRecordById(string sGuid)
		{
			if (string.IsNullOrEmpty(sGuid))
				return;

			MultiMonth1.SelectItemById(sGuid);

			OnItemSelected();
		}


        /// <summary>
        /// Calendar items have no row index, so -1 is always returned.
        /// </summary>
        public override  int GetRowIndexById(string sGuid)
        {
            // Not needed for a calendar view
            return -1;
        }
        #endregion
        #region Events

        /// <summary>
        /// Hooks the control's item events after the base handlers. ItemCreating is hooked but its
        /// handler does nothing.
        /// </summary>
        public override void AddEventHandlers()
		{
			base.AddEventHandlers();

			MultiMonth1.ItemClick += new cal.MultiMonth.MultiMonthItemEventHandler(MultiMonth1_ItemClick);
			MultiMonth1.NoItemClick += new MultiMonth.MultiMonthItemEventHandler(MultiMonth1_NoItemClick); 
			MultiMonth1.ItemDoubleClick += new cal.MultiMonth.MultiMonthItemEventHandler(MultiMonth1_ItemDoubleClick);
			MultiMonth1.ItemSelected += new cal.MultiMonth.MultiMonthItemEventHandler(MultiMonth1_ItemSelected);
			MultiMonth1.ItemCreating += new cal.MultiMonth.MultiMonthItemCancelEventHandler(MultiMonth1_ItemCreating);
			MultiMonth1.ItemCreated += new cal.MultiMonth.MultiMonthItemCancelEventHandler(MultiMonth1_ItemCreated);

			MultiMonth1.ItemDeleting += new cal.MultiMonth.MultiMonthItemCancelEventHandler(MultiMonth1_ItemDeleting);
			MultiMonth1.ItemDeleted += new MultiMonth.MultiMonthItemEventHandler(MultiMonth1_ItemDeleted);

			MultiMonth1.ItemDatesChanged += new MultiMonth.MultiMonthItemEventHandler(MultiMonth1_ItemDatesChanged);
		}

		/// <summary>
		/// Ignored while a rebuild repopulates the control. Otherwise it keeps a single item
		/// selected and notifies listeners.
		/// </summary>
		private void MultiMonth1_ItemSelected(object sender, cal.CalendarItemEventArgs e)
		{
			if (bRebuilding)
				return;

			if (e != null && e.Item != null && !string.IsNullOrEmpty(e.Item.sGuid))
			{
				UnselectAllButItemId(e.Item.sGuid);
			}

			OnItemSelected();
		}

		/// <summary>
		/// When nothing is selected, the event still fires with an empty id and name, so listeners
		/// can clear their own selection.
		/// </summary>
		private void OnItemSelected()
		{
			BaseDataSet SelectedRecord = GetSelectedRecord();

			string sRecordId = "";
			string sRecordName = "";

			if (SelectedRecord != null)
			{
				sRecordId = SelectedRecord.GetGUID();
				sRecordName = SelectedRecord.GetName();
			}

			FireSelectedRecordChanged(new SelectedRecordChangedEventArgs(SelectedRecord, sRecordId, sRecordName));
		}


        public void UnselectAllButItemId(string sRecordId)
        {
            MultiMonth1.UnselectAllButItemId(sRecordId);
        }

		/// <summary>
		/// Builds a context from all selected records and the clicked date. A menu appears only for
		/// the right button, at the cursor converted to control coordinates.
		/// </summary>
		private void MultiMonth1_ItemClick(object sender, cal.CalendarItemEventArgs e)
		{
			AppContext Context = new AppContext();

			Context.SelectedRecordsets = GetSelectedRecordsets();

			Context.SelectedDate = e.Date;

			BaseDataSet SelectedRecordset = GetSelectedRecord();

			if (e.MouseEventArgs != null && e.MouseEventArgs.Button == System.Windows.Forms.MouseButtons.Right)
				ShowContextMenu(MultiMonth1, MultiMonth1.PointToClient(Cursor.Position), SelectedRecordset, Context);
		}
		/// <summary>
		/// Same as the item click, but passes no record, so the menu is for the clicked date only.
		/// </summary>
		private void MultiMonth1_NoItemClick(object sender, cal.CalendarItemEventArgs e)
		{
			AppContext Context = new AppContext();

			Context.SelectedRecordsets = GetSelectedRecordsets();

			Context.SelectedDate = e.Date;

			if (e.MouseEventArgs != null && e.MouseEventArgs.Button == System.Windows.Forms.MouseButtons.Right)
				ShowContextMenu(MultiMonth1, MultiMonth1.PointToClient(Cursor.Position), null, Context);
		}
		/// <summary>
		/// Only acts when the double-clicked selection resolves to a record. It then opens the
		/// properties view and highlights it.
		/// </summary>
		private void MultiMonth1_ItemDoubleClick(object sender, cal.CalendarItemEventArgs e)
		{
			BaseDataSet SelectedRecordset = GetSelectedRecord();

			if (SelectedRecordset != null)
			{
				// Popup the edit screen:
				Form1.ShowProperties();

				// The selections on the tree view may have changed before showing
				SelectRecordById(SelectedRecordset.GetGUID());

				Form1.MainForm.ShowGlowingRectangleOnTimer(Form1.FormViewProperties);
			}
		}

		/// <summary>
		/// The item the control just added is not kept. A record is created from its text and date,
		/// and the following rebuild replaces all items and selects the new record.
		/// </summary>
		private void MultiMonth1_ItemCreated(object sender, cal.CalendarItemCancelEventArgs e)
		{
			if (Recordset == null)
				return;

			BaseDataSet NewRecord = Recordset.UIActionCreateNewRecord(e.Item.Text, e.Item.Date, "");

			if (NewRecord != null && NewRecord.HasRecord())
			{
				string sGuid = NewRecord.GetGUID();

				sSelectGuidAfterRebuild = sGuid;

				Rebuild(true);
			}
		}
		/// <summary>
		/// Intentionally empty: creation is never cancelled here.
		/// </summary>
		private void MultiMonth1_ItemCreating(object sender, cal.CalendarItemCancelEventArgs e)
		{
		}

		/// <summary>
		/// Any answer other than Yes cancels the delete, including closing the dialog.
		/// </summary>
		private void MultiMonth1_ItemDeleting(object sender, cal.CalendarItemCancelEventArgs e)
		{
			if (MessageBox.Show("Are you sure you wish to delete the item?", "Delete Item", MessageBoxButtons.YesNo) != DialogResult.Yes)
			{
				e.Cancel = true;
			}

		}
		/// <summary>
		/// Reloads the record from the item's GUID and table and deletes it with its dependents. No
		/// rebuild is started here.
		/// </summary>
		private void MultiMonth1_ItemDeleted(object sender, cal.CalendarItemEventArgs e)
		{
			if (e == null || e.Item == null)
				return;

			BaseDataSet SelectedRecordset = new BaseDataSet(Program.GlobalVars);

			BaseDataSet RecordSet = SelectedRecordset.GetRecordSet(e.Item.sGuid, e.Item.sDbTable, false);

			if (RecordSet == null)
				return;

			RecordSet.DeleteRecordAndDependents();
		}

		/// <summary>
		/// Chooses the update from how the item was dragged: moving only its start edge, only its
		/// end edge, or the whole item. The change is saved, then a rebuild with a delay argument
		/// of 100 reselects the record.
		/// </summary>
		private void MultiMonth1_ItemDatesChanged(object sender, cal.CalendarItemEventArgs e)
		{
			if (e == null || e.Item == null)
				return;

			BaseDataSet SelectedRecordset = new BaseDataSet(Program.GlobalVars);

			BaseDataSet RecordSet = SelectedRecordset.GetRecordSet(e.Item.sGuid, e.Item.sDbTable, false);

			if (RecordSet != null)
			{
				// The ...Only methods set the Start or End times only.
				if (e.Item.IsResizingStartDate == true)
					RecordSet.UIActionMoveStartDateOnly(e.Item.StartDate);
				else if (e.Item.IsResizingEndDate == true)
					RecordSet.UIActionMoveEndDateOnly(e.Item.EndDate);
				else
					RecordSet.UIActionMoveToNewStartDate(e.Item.StartDate);

				RecordSet.Update();

				sSelectGuidAfterRebuild = RecordSet.GetGUID();

				RebuildOnTimer(true, 100);
			}

		}
		#endregion
		/// <summary>
		/// After this, MultiMonth1 is null. RebuildCalendarView returns early on null, and the
		/// worker's completion handler checks bFormClosing.
		/// </summary>
		private void FormRecordsetCalendarView_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			MultiMonth1.DeleteAllCalendars();
			MultiMonth1.Dispose();

			MultiMonth1 = null;
		}

		/// <summary>
		/// Delegates text search and selection to the calendar control.
		/// </summary>
		public override void SearchAndSelect(string sText)
		{
			MultiMonth1.SearchAndSelect(sText);
		}


		#region Persistance
		//================================================================================
		public override string GetXmlPersistType()
		{
			// The returned key names this view type for XML persistence. It equals the class name.
			return "FormRecordsetCalendarView";
		}

		#endregion Persistance
		#region Dispose/InitializeComponent
		//================================================================================
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Disposes designer components only on an explicit dispose, then lets the base form
			// release its own resources.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		//================================================================================
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormRecordsetCalendarView));
			this.MultiMonth1 = new cal.MultiMonth();
			((System.ComponentModel.ISupportInitialize)(this.GridDataTable)).BeginInit();
			this.SuspendLayout();
			// 
			// RefreshButton
			// 
			this.RefreshButton.FlatAppearance.BorderSize = 0;
			// 
			// OptionsMenuButton
			// 
			this.OptionsMenuButton.FlatAppearance.BorderSize = 0;
			// 
			// NewContentButton
			// 
			this.NewContentButton.FlatAppearance.BorderSize = 0;
			// 
			// DeleteContentButton
			// 
			this.DeleteContentButton.FlatAppearance.BorderSize = 0;
			// 
			// filterStatusUserControl1
			// 
			this.filterStatusUserControl1.Size = new System.Drawing.Size(151, 30);
			// 
			// multiMonth1
			// 
			this.MultiMonth1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.MultiMonth1.BackColor = System.Drawing.SystemColors.Control;
			this.MultiMonth1.Location = new System.Drawing.Point(1, 32);
			this.MultiMonth1.Name = "MultiMonth1";
			this.MultiMonth1.Size = new System.Drawing.Size(1429, 716);
			this.MultiMonth1.TabIndex = 16;
			// 
			// FormRecordsetCalendarView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.ClientSize = new System.Drawing.Size(1442, 760);
			this.Controls.Add(this.MultiMonth1);
			this.Name = "FormRecordsetCalendarView";
			this.Text = "Calendar";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormRecordsetCalendarView_FormClosing);
			this.Shown += new System.EventHandler(this.FormRecordsetCalendarView_Shown);
			this.Controls.SetChildIndex(this.OptionsMenuButton, 0);
			this.Controls.SetChildIndex(this.NewContentButton, 0);
			this.Controls.SetChildIndex(this.DeleteContentButton, 0);
			this.Controls.SetChildIndex(this.filterStatusUserControl1, 0);
			this.Controls.SetChildIndex(this.RefreshButton, 0);
			this.Controls.SetChildIndex(this.MultiMonth1, 0);
			((System.ComponentModel.ISupportInitialize)(this.GridDataTable)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
		#endregion
	}


}
