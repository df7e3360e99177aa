/*
 * Hosts a record grid: Rebuild runs RebuildGridTable on a background worker to build
 * GridDataTable, and RebuildDataGridView then binds that table to DataGridView1 on the UI thread
 * and applies column attributes, widths, scroll position and selection. Column order, widths and
 * sort are kept in registry values keyed by content description and app instance. They are read on
 * each rebuild and written when the user resizes, reorders, sorts, inserts or hides columns. The
 * bRebuilding flag is set in Rebuild and cleared once the grid is rebound or the build fails, and
 * it makes the grid event handlers ignore changes the rebuild itself causes. Cell edits are
 * captured between CellBeginEdit and CellEndEdit, handed to the grid's recordset, and followed by
 * a timed rebuild. When a build yields an empty grid, a one-second, generation-checked timer shows
 * a discovery panel over the grid with add, clear-filter or suggested-filter actions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using st;
using cysafen;
using wip;

namespace st
{
    public class FormRecordsetGridView : FormRecordsetDockContent
    {
        // Dynamic Controls

        private BackgroundWorker RebuildBackgroundWorker = new BackgroundWorker();
        /// <summary>
        /// Hit test of the last column-header click, taken in ColumnHeaderMouseClick. The Insert
        /// Column and Hide Column menu handlers read its ColumnIndex to know which header the menu
        /// was opened on, and they do nothing while it is still null.
        /// </summary>
        private DataGridView.HitTestInfo LastClickHti = null;

        /// <summary>
        /// Created anew on each right-click on a column header, so its items always reflect the
        /// current options and columns.
        /// </summary>
        private ContextMenuStrip ColumnHeaderContextMenuStrip = null;

        /// <summary>
        /// Cell value read from GridDataTable when editing starts. CellEndEdit compares it with
        /// NewEditValue to decide whether anything has to be saved, and SaveCellEditValue reads it
        /// to find the edited child record.
        /// </summary>
        private object OldEditValue = null;
        /// <summary>
        /// Cell value read from GridDataTable when editing ends, or on a checkbox change; it is
        /// cleared at the start of each edit.
        /// </summary>
        private object NewEditValue = null;

        /// <summary>
        /// True while code sets column widths itself, so that the ColumnWidthChanged and header
        /// MouseUp handlers neither save these programmatic widths nor start group resizing again.
        /// </summary>
        private bool bSettingColumnWidths = false;
        /// <summary>
        /// Attributes fetched from the recordset on each rebind. They are used for hiding group
        /// columns and column setup, and again on every CellFormatting call for row colours.
        /// </summary>
        private DataGridViewAttributes dgva;

        /// <summary>
        /// Remembers whether the pending rebuild set the wait cursor, so that RebuildDataGridView
        /// can restore the default cursor once the grid is rebound.
        /// </summary>
        private bool bRebuildWaitCursor = false;

        // Empty grid discovery panel state.
        private bool bDiscoveryInScope = false;
        /// <summary>
        /// Set from a one-row probe when the grid is empty; true selects the "filter matches
        /// nothing" branch of the panel instead of the "add the first record" branch.
        /// </summary>
        private bool bDiscoveryHasAnyRecordsUnfiltered = false;
        /// <summary>
        /// Whether the content type has filter presets; only then does the filtered-empty panel
        /// offer a "Suggest a filter" button.
        /// </summary>
        private bool bDiscoveryHasPresets = false;
        /// <summary>
        /// Display name of the content type, used in the panel's "This grid shows", "No ... yet"
        /// and "Add ..." texts.
        /// </summary>
        private string sDiscoveryLabel = "";
        private string sDiscoveryDescription = "";
        /// <summary>
        /// Incremented by every Rebuild. The timer and the preset worker copy it when they start
        /// and act only if it is unchanged when they finish, so results from an older build are
        /// dropped.
        /// </summary>
        private int nDiscoveryGeneration = 0;
        /// <summary>
        /// Generation recorded when the discovery timer was started; -1 until the first schedule.
        /// </summary>
        private int nDiscoveryTimerGeneration = -1;
        /// <summary>
        /// Generation recorded when a preset search was started; a finished search whose value
        /// differs from nDiscoveryGeneration is discarded.
        /// </summary>
        private int nDiscoveryPresetGeneration = -1;
        /// <summary>
        /// One-shot delay before the discovery panel appears: it is started with a 1000 ms interval
        /// and stops itself on its first Tick.
        /// </summary>
        private System.Windows.Forms.Timer DiscoveryPanelTimer = new System.Windows.Forms.Timer();
        private BackgroundWorker DiscoveryPresetBackgroundWorker = new BackgroundWorker();

        /// <summary>
        /// Fixed card size inside the discovery panel. The labels and button rows below are laid
        /// out in absolute positions within these 480 by 240 pixels.
        /// </summary>
        private const int nDiscoveryCardWidth = 480;
        private const int nDiscoveryCardHeight = 240;

        // Inline mini wip row for ProjectTaskSet Gantt view.
        private MiniWipRowHandler MiniWipRowHandler;
        // Inline clocked-in/out row for ProjectTaskSet Gantt view.
        private ClockedInOutRowHandler ClockedInOutRowHandler;
        // Inline mini resource-allocation row for ProjectTaskSet Gantt view.
        private MiniResAllocRowHandler MiniResAllocRowHandler;

        /// <summary>
        /// Wires the grid, its handler and the three inline row handlers together, and hooks the
        /// rebuild worker and the discovery timer and worker. Rebuild depends on all of these being
        /// set up first.
        /// </summary>
        public FormRecordsetGridView(Form1 Form)
            : base(Form)
        {
            // Stored here as well as passed to the base constructor, because later code reads
            // Form1.sAppInstance for registry keys and calls Form1.OpenRecordsetEditorByType.
            this.Form1 = Form;

            // This call is required by the Windows Forms designer.
            InitializeComponent();

            // Add any initialization after the InitializeComponent() call.
            DataGridViewHandler.DataGridView = DataGridView1;

            // Any rebuild the handler asks for is deferred through RebuildOnTimer with a 100 ms
            // delay, the same path used after edits and column changes.
            DataGridViewHandler.RebuildGrid += new DataGridViewHandler.RebuildGridEventHandler(DataGridViewHandler_RebuildGrid);

            // The mini-map row forces DataGridView into edit mode on arrow keys.
            // Suppress that base-class handling here and handle arrows in KeyDown.
            DataGridView1.ArrowKeyOverride = delegate(Keys keyData)
            {
                // Returns the handler's result, which tells the grid whether the arrow key was
                // consumed by the mini-map.
                return DataGridViewHandler.MiniMapKeyDown(new KeyEventArgs(keyData));
            };

            // CellMouseDown must not touch the mini-map row, else edit mode starts without CellEndEdit to exit.
            DataGridView1.SuppressCellMouseDown = delegate(int nRowIndex, int nColumnIndex)
            {
                // True only for cells on the Gantt mini-map row outside the Gantt column; clicks
                // on the Gantt column of that row still reach the grid.
                return DataGridViewHandler.IsGanttMiniMapRow(nRowIndex) &&
                    !DataGridViewHandler.IsGanttColumn(nColumnIndex);
            };

            // Painted after PostPaint chain; guarantees we can redraw the gantt band chrome.
            DataGridView1.PostPaintOverlay = delegate(Graphics g)
            {
                // First erase GridColor horizontal lines (+ gaps at column changes) in the
                // mini-map band — base single Graphics.Clear() cannot remove them.
                try
                {
                    DataGridViewHandler.EraseGanttMiniMapNonGanttGridLines(g);
                }
                catch (Exception ex)
                {
                    DrawPostPaintOverlayError(g, "EraseGanttMiniMapNonGanttGridLines", ex);
                }

                try
                {
                    DataGridViewHandler.GanttColumnHandler.DrawMiniMapChromeOverlay(g);
                }
                catch (Exception ex)
                {
                    // Visible on-grid breadcrumb so we know exactly where paint died.
                    DrawPostPaintOverlayError(g, "DrawMiniMapChromeOverlay", ex);
                }
            };

            // Double buffering on the grid reduces flicker from the per-cell back colour changes
            // made during hover highlighting and formatting.
            Globals.SetDoubleBuffered(DataGridView1, true);

            // All three inline-row handlers share this form, the grid and its handler; each is
            // told about rebuilds through OnGridRebuilt and is disposed on FormClosing.
            this.MiniWipRowHandler = new MiniWipRowHandler(
                this, this.DataGridView1, this.DataGridViewHandler);
            this.ClockedInOutRowHandler = new ClockedInOutRowHandler(
                this, this.DataGridView1, this.DataGridViewHandler);
            this.MiniResAllocRowHandler = new MiniResAllocRowHandler(
                this, this.DataGridView1, this.DataGridViewHandler);

            // When one inline row changes size or position, the other two call Reposition so that
            // the stacked rows do not overlap. Each handler repositions only its siblings, never
            // itself.
            this.MiniWipRowHandler.RowGeometryChanged += (s, e) =>
            {
                this.ClockedInOutRowHandler.Reposition();
                this.MiniResAllocRowHandler.Reposition();
            };
            this.ClockedInOutRowHandler.RowGeometryChanged += (s, e) =>
            {
                this.MiniWipRowHandler.Reposition();
                this.MiniResAllocRowHandler.Reposition();
            };
            this.MiniResAllocRowHandler.RowGeometryChanged += (s, e) =>
            {
                this.MiniWipRowHandler.Reposition();
                this.ClockedInOutRowHandler.Reposition();
            };
            // The Gantt column handler gets this form as Owner, and a change in mini-map geometry
            // repositions all three inline rows.
            this.DataGridViewHandler.GanttColumnHandler.Owner = this;
            this.DataGridViewHandler.GanttColumnHandler.MiniMapRowGeometryChanged += (s, e) =>
            {
                this.MiniWipRowHandler.Reposition();
                this.ClockedInOutRowHandler.Reposition();
                this.MiniResAllocRowHandler.Reposition();
            };

            // Progress and cancellation are enabled, but the ProgressChanged handler is empty and
            // the shown code never requests cancellation.
            RebuildBackgroundWorker.WorkerReportsProgress = true;
            RebuildBackgroundWorker.WorkerSupportsCancellation = true;
            RebuildBackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(RebuildBackgroundWorker_DoWork);
            RebuildBackgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(RebuildBackgroundWorker_ProgressChanged);
            RebuildBackgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(RebuildBackgroundWorker_RunWorkerCompleted);

            // A one-second delay between a rebuild that ends empty and the panel appearing; a
            // quick further rebuild resets it through ScheduleDiscoveryPanel or the generation
            // check.
            DiscoveryPanelTimer.Interval = 1000;
            DiscoveryPanelTimer.Tick += new EventHandler(DiscoveryPanelTimer_Tick);
            // The preset search runs off the UI thread; its completion handler renders suggestion
            // buttons only if no rebuild has happened since it started.
            DiscoveryPresetBackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(DiscoveryPresetBackgroundWorker_DoWork);
            DiscoveryPresetBackgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(DiscoveryPresetBackgroundWorker_RunWorkerCompleted);
        }

        /// <summary>
        /// Diagnostic fallback if a mini-map draw throws: show the exception text on the grid.
        /// </summary>
        private void DrawPostPaintOverlayError(Graphics g, string sSource, Exception ex)
        {
            // Message format is source, exception type name and exception message, e.g.
            // "DrawMiniMapChromeOverlay: NullReferenceException: ...".
            string sMsg = sSource + ": " + ex.GetType().Name + ": " + ex.Message;
            using (Font oFont = new Font("Segoe UI", 8, FontStyle.Bold))
            using (SolidBrush oBg = new SolidBrush(Color.Yellow))
            using (SolidBrush oFg = new SolidBrush(Color.Red))
            {
                // Measured with the grid's client width as the wrap limit, so a long message wraps
                // and the yellow band grows in height to fit it.
                SizeF oSize = g.MeasureString(sMsg, oFont, DataGridView1.ClientSize.Width);
                // The band spans the full client width from the top-left corner and is 4 pixels
                // taller than the measured text.
                RectangleF oRect = new RectangleF(0, 0, DataGridView1.ClientSize.Width, oSize.Height + 4);
                g.FillRectangle(oBg, oRect);
                g.DrawString(sMsg, oFont, oFg, oRect);
            }
        }

        /// <summary>
        /// Hides the grid when the form is first shown; RebuildDataGridView makes it visible again
        /// only after rows, attributes and widths are applied.
        /// </summary>
        private void FormRecordsetGridView_Shown(object sender, EventArgs e)
        {
            // Default: Hide the DataGridView.
            // The rebuild shows it after the grid is fully rendered.
            DataGridView1.Visible = false;
        }

        private void FormRecordsetGridView_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stops a pending discovery panel so that its Tick does not build controls on a
            // closing form.
            DiscoveryPanelTimer.Stop();

            // Releases the inline row handlers created in the constructor; they are not disposed
            // anywhere else in this class.
            this.MiniWipRowHandler.Dispose();
            this.ClockedInOutRowHandler.Dispose();
            this.MiniResAllocRowHandler.Dispose();
        }

        //
        // DataGridView methods:
        //
        private void RebuildGridTable()
        {
            try
            {
                // Builds default display options when none were assigned, and casts them as
                // RecordsetGridDisplayOptions, the type the rest of this method needs.
                if (DisplayOptions == null)
                {
                    DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
                }
                RecordsetGridDisplayOptions RecordsetGridDisplayOptions = DisplayOptions as RecordsetGridDisplayOptions;
                // With no saved columns the build starts from the default columns and their sort,
                // so they are set up here, before the saved sort below is applied to them.
                if (RecordsetGridDisplayOptions.Columns == null || RecordsetGridDisplayOptions.Columns.DisplayGridColumns == null || RecordsetGridDisplayOptions.Columns.DisplayGridColumns.Count == 0)
                {
                    RecordsetGridDisplayOptions.Columns = Recordset.InitializeGridColumns(RecordsetGridDisplayOptions);
                }

                //
                // Reload Grid Sorts from Reg:
                //
                string sRegSubKey = @"FenmeNex\Sort\" + this.sContentDescription + @"\" + Form1.sAppInstance;
                // The saved sort overrides the one in the options only when a column name is
                // stored. Ascending is written as "1" or "0" by the header-click handler and read
                // back with StringToBool.
                string sColumn = Globals.GetRegKey(sRegSubKey, "Column");
                string sAscending = Globals.GetRegKey(sRegSubKey, "Ascending");
                if (!string.IsNullOrEmpty(sColumn))
                {
                    RecordsetGridDisplayOptions.Columns.sSortDbColumn = sColumn;
                    RecordsetGridDisplayOptions.Columns.bSortAscending = Globals.StringToBool(sAscending);
                }

                // Replaces GridDataTable with a freshly built table and also returns the SQL used,
                // in sResultsSql. This runs on the rebuild worker thread, before anything is bound
                // to the grid.
                GridDataTable = Recordset.BuildGridDataTable(RecordsetGridDisplayOptions, out sResultsSql);

                // Only a view whose content description is exactly this string gets the inline
                // resource-allocation row inserted into the table before binding.
                if (sContentDescription == "MiniResAllocRowHandler" /* no CONTENTTYPE names it */)
                {
                    radata.MiniResAllocRowBuilder.InsertRow(GridDataTable, RecordsetGridDisplayOptions, Recordset.GlobalVars);
                }

                // Discovery-panel eligibility + label capture. Only worth doing when the grid
                // turned out empty, since the panel is the only consumer.
                bDiscoveryInScope = false;
                // All discovery fields are reset on every build, so a grid that now has rows never
                // keeps the label or flags from an earlier empty build.
                bDiscoveryHasAnyRecordsUnfiltered = false;
                sDiscoveryLabel = "";
                sDiscoveryDescription = "";
                bDiscoveryHasPresets = false;
                // The check and probe run only when CountNonGroupRows reports zero for the new
                // table.
                if (GridDiscovery.CountNonGroupRows(GridDataTable) == 0)
                {
                    try
                    {
                        // Fills the label, description and preset flag for the content type; the
                        // grid counts as in scope for the panel only when this succeeds. Any
                        // exception here leaves it out of scope.
                        if (GridDiscovery.TryGetContentTypeInfo(
                            sContentDescription, out sDiscoveryLabel, out sDiscoveryDescription, out bDiscoveryHasPresets))
                        {
                            bDiscoveryInScope = true;
                            // One-row probe - only needed to flip the panel into its
                            // "existing records but filtered" branch; we don't use the rows.
                            bDiscoveryHasAnyRecordsUnfiltered = Recordset.QueryHasRecords();
                        }
                    }
                    catch { bDiscoveryInScope = false; }
                }

            }
            catch (Exception Exception){ System.Windows.Forms.MessageBox.Show(Exception.Message + "\r\n\r\n" + Exception.StackTrace); }
        }

        /// <summary>
        /// Runs on the UI thread after a successful build. It binds GridDataTable, applies
        /// attributes, heights, sort glyph, frozen rows and widths, and then finishes the rebuild:
        /// it restores scroll and cursor, resumes drawing, updates the inline rows, clears
        /// bRebuilding, and refreshes the summary and discovery panels and the selection.
        /// </summary>
        private void RebuildDataGridView()
        {
            try
            {
                try
                {
                    if (DisplayOptions == null)
                    {
                        DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
                    }
                    RecordsetGridDisplayOptions RecordsetGridDisplayOptions = DisplayOptions as RecordsetGridDisplayOptions;

                    // AutoGenerateColumns creates grid columns in the DataTable's column order.
                    // Later code relies on this, using one column index for both the DataTable and
                    // the grid (CellBeginEdit, FindDataGridViewColumn).
                    DataGridView1.AutoGenerateColumns = true;
                    DataGridView1.AllowDrop = true;

                    // Setting null first forces a full rebind even when the same table object is
                    // assigned again.
                    DataGridView1.DataSource = null; // Reset it
                    DataGridView1.DataSource = GridDataTable;

                    // Fill mode stretches the columns across the grid by their FillWeight, which
                    // LoadColumnWidthsFromReg sets from the saved pixel widths; None keeps the
                    // widths as pixels.
                    if (RecordsetGridDisplayOptions.bFitCols100Perc)
                    {
                        DataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                    }
                    else
                    {
                        DataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
                    }
                    DataGridView1.AllowUserToResizeColumns = true;

                    DataGridView1.AllowUserToOrderColumns = true;

                    DataGridView1.AllowUserToResizeRows = true;
                    // No new-row line is shown; records are added through the editor, and grid
                    // edits only change existing rows.
                    DataGridView1.AllowUserToAddRows = false;
                    DataGridView1.ReadOnly = false;

                    // Attributes depend on the grouping and totals-position options; the same
                    // object is used below and in every CellFormatting call until the next rebind.
                    this.dgva = Recordset.GetDataGridViewAttributes(RecordsetGridDisplayOptions.bGroupRecords, RecordsetGridDisplayOptions.bTotalsAtTop);
                    // Group columns are hidden before the column attributes are set and before any
                    // summary rows are collapsed or expanded from the registry state kept under
                    // GetViewCollapseExpandRegKey.
                    DataGridViewHandler.HideGroupColumns(this.dgva);
                    DataGridViewHandler.SetGridColumnAttributes(GridDataTable, this.dgva, RecordsetGridDisplayOptions.Columns);
                    DataGridViewHandler.CollapseExpandSummaryRows(GetViewCollapseExpandRegKey());
                    // Each row takes the handler's height here too: Mono never raises RowHeightInfoNeeded.
                    for (int i = 0, nRowHeight; i < DataGridView1.Rows.Count; i++)
                        if (DataGridViewHandler.GetRowHeight(GridDataTable, i, out nRowHeight)) { DataGridView1.Rows[i].Height = nRowHeight; }
                    // Mono makes the template's cell style to read its height: rows made from it would all share one (and SetRowBkColor's colours).
                    DataGridView1.RowTemplate.DefaultCellStyle = null;
                   
                    //
                    // Sorting Columns:
                    //
                    DataGridViewHandler.SetupSortedColumnGlyph(RecordsetGridDisplayOptions, GridDataTable);
                    // Frozen rows are set before the widths are loaded.
                    DataGridViewHandler.SetFrozenRows();
                    // bSettingColumnWidths is set inside this call, so the width changes it makes
                    // are not written back to the registry.
                    LoadColumnWidthsFromReg();

                    DataGridViewHandler.UpdateGridHandlerValues();
                    // The grid becomes visible only here, after layout, which pairs with the hide
                    // in FormRecordsetGridView_Shown.
                    DataGridView1.Visible = true;
                    // Mono lays out no hidden control and may keep the size it had then as its
                    // anchoring: the grid takes the view's right and bottom edges as anchored.
                    DataGridView1.Size = new Size(ClientSize.Width - DataGridView1.Left, ClientSize.Height - DataGridView1.Top);
                }
                catch (Exception Exception){ System.Windows.Forms.MessageBox.Show(Exception.Message + "\r\n\r\n" + Exception.StackTrace); }

                // Runs outside the inner try, after the rows exist, because the saved row index is
                // checked against RowCount before it is applied.
                LoadScrollPosFromReg();

                // Restores the cursor only if this rebuild set the wait cursor; RunWorkerCompleted
                // also sets the default cursor after this method returns.
                if (bRebuildWaitCursor)
                {
                    this.Cursor = Cursors.Default;
                }

                // Pairs with SuspendDrawing in Rebuild. The build-error path in RunWorkerCompleted
                // makes the same call, so drawing resumes on both outcomes.
                DrawingControl.ResumeDrawing(this, false);
                // The inline rows are told about the new grid before the mini-map row height is
                // applied, and all of this happens while bRebuilding is still true.
                this.MiniWipRowHandler.OnGridRebuilt();
                this.ClockedInOutRowHandler.OnGridRebuilt();
                this.MiniResAllocRowHandler.OnGridRebuilt();
                this.DataGridViewHandler.GanttColumnHandler.ApplyMiniMapRowHeight(DataGridView1);
                // Cleared only here or on a build error. Until this point the handlers for
                // selection, width, edit and value changes ignore the churn caused by rebinding.
                this.bRebuilding = false;

                // The summary panel may move the grid down; it is added after rebinding so that
                // its position uses the grid's final top.
                this.CheckAddRecordsetSummaryPanel();

                ShowWorkingIcon(false);
                UpdateFilterLabels();
                // Hides any old discovery panel, and starts the one-second timer again if this
                // build came out empty.
                ScheduleDiscoveryPanel();
                // Set by CellEndEdit and CellValueChanged to the row just edited, so the edited
                // record is selected again after the rebuild the edit caused; it is cleared after
                // one use.
                if (!string.IsNullOrEmpty(sSelectGuidAfterRebuild))
                {
                    SelectRecordById(sSelectGuidAfterRebuild);
                    sSelectGuidAfterRebuild = "";
                }

                // Today's column tint is applied after rebinding, because rebinding rebuilds the
                // cells and drops per-cell styles.
                if (IsTimesheet())
                {
                    SetTodayColumnCellBkColors();
                }           
            }
            catch (Exception Exception){ MessageBox.Show(Exception.Message + "\r\n\r\n" + Exception.StackTrace); }
        }

        // Rebuilds
        public override void Rebuild(bool bWaitCursor)
        {
            // Remember the wait-cursor request. 
            // The busy finalization in RebuildDataGridView() may run after we restore this Form's Cursor.
            bRebuildWaitCursor = bWaitCursor;
            // Even when the checks below return early, the base call has already recorded that a
            // rebuild was asked for.
            base.Rebuild(bWaitCursor); // Flag that a rebuild has been requested.

            // Are we ready to proceed?
            if (Recordset == null)
            {
                // With no recordset there is nothing to build, so the grid keeps its current
                // contents.
                return;
            }
            // A second request during a running build is not queued here; it returns after the
            // base class has recorded it.
            if (this.bRebuilding)
            {
                return;
            }
            //else...

            this.bRebuilding = true;            
            // Makes any pending discovery timer or preset search stale; their handlers compare
            // against this value.
            this.nDiscoveryGeneration++;
            DiscoveryPanelTimer.Stop();

            Cursor lastCursor = Cursor.Current;
            if (bWaitCursor)
            {
                this.Cursor = Cursors.WaitCursor;
            }

            // The order matters: drawing is suspended, the scroll row is saved from the old grid
            // before rebinding replaces it, and the column list is loaded from the registry before
            // the worker builds the table from it.
            DrawingControl.SuspendDrawing(this, false);

            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();

            // Save the scroll position.
            SaveScrollPosToReg();
            // Load the columns from the registry.
            LoadColumnsFromReg();

            // Build the grid.
            RebuildBackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Handler-requested rebuilds go through the same 100 ms timed path as edits and column
        /// changes.
        /// </summary>
        private void DataGridViewHandler_RebuildGrid(object sender, RebuildGridEventArgs e)
        {
            this.RebuildOnTimer(true, 100);
        }

        /// <summary>
        /// Runs on the worker thread. Any exception is turned into sBuildError text instead of
        /// being thrown, so RunWorkerCompleted can report it and reset the rebuild state.
        /// </summary>
        private void RebuildBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                sBuildError = "";

                // Selection is read from the grid before the table is replaced, so it can be
                // restored after the rebuild. After a grid edit, GetSelectedIds returns only the
                // id set by the edit action.
                this.SelectGuidsAfterRebuild = this.GetSelectedIds();

                this.RebuildGridTable();
            }
            catch (Exception Exception)
            {
                // The message stored here already has a header, and RunWorkerCompleted prepends
                // the same header again when it shows it.
                sBuildError = "Recordset build error:\r\n\r\n" + Exception.Message + "\r\n\r\n" + Exception.StackTrace;
            }
        }

        private void RebuildBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        /// <summary>
        /// Runs on the UI thread once the worker ends; a successful build goes on to rebinding and
        /// then to reselecting the objects captured in DoWork.
        /// </summary>
        private void RebuildBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // A closing form skips rebinding; bRebuilding stays set, so no further rebuild
                // starts on it.
                if (this.bFormClosing)
                {
                    return;
                }

                // A build error stops here, before RebuildDataGridView. Drawing is resumed and
                // bRebuilding cleared so later rebuilds can run.
                if (!string.IsNullOrEmpty(sBuildError))
                {
                    DrawingControl.ResumeDrawing(this, false);
                    this.bRebuilding = false;
                    System.Windows.Forms.MessageBox.Show("Recordset build error:\r\n\r\n" + sBuildError);
                    return;
                }

                // Rebinding comes before reselecting, because the selection needs the new rows to
                // be in the grid.
                this.RebuildDataGridView();
                this.ReselectObjectsAfterRebuild();

                // Resets the cursor after every successful rebuild, whether or not this rebuild
                // set the wait cursor.
                this.Cursor = Cursors.Default;
            }
            catch (Exception Exception)
            {
                System.Windows.Forms.MessageBox.Show("Recordset grid build error:\r\n\r\n" + Exception.Message + "\r\n\r\n" + Exception.StackTrace);
            }
        }

        // Get & Select:
        public override object GetSelectedObject()
        {
            // The selected object of this view is the record that the grid handler finds for the
            // current selection.
            return GetSelectedRecord();
        }

        public override BaseDataSet GetSelectedRecord()
        {
            return DataGridViewHandler.GetSelectedRecord(DataGridView1);            
        }
        /// <summary>
        /// Maps one grid cell and its data row to a record, through the handler, for callers that
        /// already hold both.
        /// </summary>
        public override BaseDataSet GetSelectedRecordFromDataGridViewCell(DataGridViewCell DataGridViewCell, DataRow DataRow)
        {
            return DataGridViewHandler.GetSelectedRecordFromRowColumn(DataGridView1, DataGridViewCell, DataRow);
        }

        public override List<BaseDataSet> GetSelectedRecordsets()
        {
            return DataGridViewHandler.GetSelectedRecordsets();
        }

        /// <summary>
        /// The out values start as default DateTime values; a range found by the grid handler wins,
        /// and otherwise the base class answers.
        /// </summary>
        public override bool GetSelectedDateRange(out DateTime StartDate, out DateTime EndDate)
        {
            StartDate = new DateTime();
            EndDate = new DateTime();

            if (DataGridViewHandler.GetSelectedDateRange(out StartDate, out EndDate))
            {
                return true;
            }
            
            return base.GetSelectedDateRange(out StartDate, out EndDate);
        }

        public override List<string> GetSelectedIds()
        {
            // On grid set, force to only select the parent id after a rebuild
            if (!string.IsNullOrEmpty(sUIActionSetGridValueRecordId))
            {
                // After a grid edit, the id returned by UIActionSetGridValue (for example a parent
                // record) replaces the real selection, so that record is the one selected after
                // the rebuild.
                return new List<string>() { sUIActionSetGridValueRecordId };
            }

            return DataGridViewHandler.GetSelectedIds();
        }
        /// <summary>
        /// Selection by id is handed to the handler, which matches the ids against the rows now
        /// bound.
        /// </summary>
        public override void SelectGuids(List<string> Ids)
        {
            DataGridViewHandler.SelectRecordsById(Ids);
        }

        public override DataObject GetNativeClipboardContent()
        {
            // Copies whatever the grid itself puts on the clipboard for its selected cells.
            return DataGridView1.GetClipboardContent();
        }

        /// <summary>
        /// The key path holds a fixed "1" segment and the value name is built from the form's
        /// caption, so views with different captions under one content description keep separate
        /// scroll rows.
        /// </summary>
        private void SaveScrollPosToReg()
        {
            int nScrollRow = DataGridView1.FirstDisplayedScrollingRowIndex;

            string nColIdx = "1";
            string sRegSubKey = "FenmeNex\\Dialogs\\" + sContentDescription + "\\" + nColIdx + "\\" + Form1.sAppInstance;
            // A grid with no rows reports -1 as its first displayed row; in that case nothing is
            // written, and the previously saved row is kept.
            if (nScrollRow >= 0)
            {
                Globals.SetRegKey(sRegSubKey, this.Text + "-Grid VScroll idx", nScrollRow);
            }
        }

        /// <summary>
        /// Restores the first displayed row saved before the rebuild. An index at or past RowCount
        /// is ignored, e.g. a saved row of 40 on a grid of 12 rows leaves the scroll position
        /// unchanged.
        /// </summary>
        private void LoadScrollPosFromReg()
        {
            string nColIdx = "1";
            string sRegSubKey = "FenmeNex\\Dialogs\\" + sContentDescription + "\\" + nColIdx + "\\" + Form1.sAppInstance;
            string sScrollIdx = Globals.GetRegKey(sRegSubKey, this.Text + "-Grid VScroll idx");
            if (!string.IsNullOrEmpty(sScrollIdx))
            {
                // StringToLong converts the stored text back into a row index; values outside 0 to
                // RowCount-1 are skipped by the check below.
                int nScrollIdx = Globals.StringToLong(sScrollIdx);
                try
                {
                    // Setting FirstDisplayedScrollingRowIndex can still throw, for example when
                    // the row is not visible; any exception is caught and the scroll position
                    // stays as it is.
                    if (nScrollIdx >= 0 && nScrollIdx < DataGridView1.RowCount)
                    {
                        DataGridView1.FirstDisplayedScrollingRowIndex = nScrollIdx;
                    }
                }
                catch (Exception Exception) { string sError = Exception.Message; }
            }
        }

        // Grid / Events:
        public override void AddEventHandlers()
        {
            // The selection handler is added on top of the base handlers; the designer-wired grid
            // events live in InitializeComponent.
            base.AddEventHandlers();

            DataGridView1.SelectionChanged += new System.EventHandler(DataGridView1_SelectionChanged);
        }
        /// <summary>
        /// Ignores the selection churn caused by rebinding. It keeps the Gantt mini-map row
        /// unselectable outside the Gantt column, and otherwise raises SelectedRecordChanged for
        /// listeners such as summary panels.
        /// </summary>
        private void DataGridView1_SelectionChanged(object sender, EventArgs e)
        {
            if (bRebuilding)
            {
                return;
            }

            // A current cell on the mini-map row outside the Gantt column is cleared together with
            // the selection. Without this, a click or arrow key could leave that row selected and
            // treated as a record.
            if (DataGridView1.CurrentCell != null &&
                DataGridViewHandler.IsGanttMiniMapRow(DataGridView1.CurrentCell.RowIndex) &&
                !DataGridViewHandler.IsGanttColumn(DataGridView1.CurrentCell.ColumnIndex))
            {
                DataGridView1.ClearSelection();
                DataGridView1.CurrentCell = null;
                return;
            }

            //
            // 2015-05-06: Whenever the selected row changes, let any listening summary panel handlers (e.g. next to tree) have a chance to update.
            //
            BaseDataSet SelRecordSet = GetSelectedRecord();

            // Id and name stay empty strings when no record is selected, so listeners always
            // receive non-null text.
            string RecordId = "";
            string RecordName = "";
            if (SelRecordSet != null)
            {
                RecordId = SelRecordSet.GetGUID();
                RecordName = SelRecordSet.GetName();
            }

            bool bTimeSheet = IsTimesheet();

            FireSelectedRecordChanged(new SelectedRecordChangedEventArgs(SelRecordSet, RecordId, RecordName));
        }
        private void DataGridView1_CellPainting(System.Object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Let the DataGridViewHandler do its thing, first.
            this.DataGridViewHandler.DataGridView_CellPainting(sender, e, GetViewCollapseExpandRegKey());
        }

        /// <summary>
        /// Clipping to the event's bounds keeps the handler's row post-paint inside the area being
        /// repainted.
        /// </summary>
        private void DataGridView1_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {
            e.Graphics.SetClip(e.ClipBounds);
            this.DataGridViewHandler.RowPostPaint(e);
        }

        /// <summary>
        /// Right-clicks and multi-clicks are routed to their own handlers and return early, so the
        /// grid handler's MouseDown only sees single left or middle presses.
        /// </summary>
        private void DataGridView1_MouseDown(object sender, MouseEventArgs e)
        {
            Point oPoint = e.Location;
            DataGridViewHitTestType nHit = DataGridView1.HitTest(e.X, e.Y).Type;

            if (e.Button == MouseButtons.Right)
            {
                this.DataGridView1_MouseRightClick(this.DataGridView1, this.GridDataTable, e);
                return;
            }

            // Fire any cell single/double clicks:
            if (e.Clicks > 1)
            {
                // The second press of a double click goes to the double-click handler instead of
                // the handler's MouseDown.
                DataGridView1_MouseDoubleClick(this.DataGridView1, this.GridDataTable, e);
                return;
            }

            // Let the DataGridViewHandler do its thing, first.
            this.DataGridViewHandler.MouseDown(sender, e, GetViewCollapseExpandRegKey());
        }

        /// <summary>
        /// Handles only left releases over a column header. These can finish a drag of a header to
        /// a new place, so the column order shown on screen is copied into the options and saved.
        /// </summary>
        private void DataGridView1_MouseUp(object sender, MouseEventArgs e)
        {
            DataGridView.HitTestInfo Hit = DataGridView1.HitTest(e.X, e.Y);
            DataGridViewHitTestType nHit = Hit.Type;

            //
            // Column Header Mouse Left Click: check for column sorting:
            //
            if (nHit == DataGridViewHitTestType.ColumnHeader)
            {
                // Read for the clicked column; the saving below covers all columns, not just this
                // one.
                string sColumn = DataGridView1.Columns[Hit.ColumnIndex].Name;

                // LEFT
                if (e.Button == MouseButtons.Left)
                {
                    // During a rebuild or a programmatic width change the grid's columns are in
                    // flux, so the order is not saved.
                    if (this.bRebuilding)
                        return;

                    if (this.bSettingColumnWidths)
                        return;
                    //
                    // Write out the DataGridViewColumns:
                    //
                    CopyDataGridViewDisplayColumnsToStColumns();
                    // Saves the order just copied, with current widths, as COL_nnn and WID_nnn
                    // registry values.
                    SaveColumnsToReg();
                }
            }
        }

        /// <summary>
        /// Forwards pointer moves to the grid handler together with the registry key for the view's
        /// collapse and expand state.
        /// </summary>
        private void DataGridView1_MouseMove(System.Object sender, MouseEventArgs e)
        {
            Point oPoint = e.Location;
            DataGridViewHitTestType nHit = DataGridView1.HitTest(e.X, e.Y).Type;

            // Let the DataGridViewHandler do its thing, first.
            this.DataGridViewHandler.MouseMove(sender, e, GetViewCollapseExpandRegKey());
        }

        /// <summary>
        /// Drag and drop, including the cursor feedback, are wholly handled by the grid handler.
        /// </summary>
        private void DataGridView1_DragOver(object sender, DragEventArgs e)
        {
            this.DataGridViewHandler.DragOver(sender, e);
        }

        private void DataGridView1_DragDrop(object sender, DragEventArgs e)
        {
            this.DataGridViewHandler.DragDrop(sender, e);
        }

        private void DataGridView1_GiveFeedback(System.Object sender, GiveFeedbackEventArgs e)
        {
            this.DataGridViewHandler.GiveFeedback(e);
        }

        /// <summary>
        /// Key release is handed to the mini-map, which pairs with the arrow key handling in
        /// ArrowKeyOverride.
        /// </summary>
        private void DataGridView1_KeyUp(object sender, KeyEventArgs e)
        {
            DataGridViewHandler.MiniMapKeyUp(e);
        }

        /// <summary>
        /// Leaving the grid stops any mini-map nudge still running from a held key.
        /// </summary>
        private void DataGridView1_Leave(object sender, EventArgs e)
        {
            DataGridViewHandler.StopMiniMapNudge();
        }

        /// <summary>
        /// Saves a width the user changed. Programmatic changes, changes during a rebuild and
        /// events with no column are ignored.
        /// </summary>
        private void DataGridView1_ColumnWidthChanged(System.Object sender, System.Windows.Forms.DataGridViewColumnEventArgs e)
        {
            if (this.bRebuilding)
                return;
            if (this.bSettingColumnWidths)
                return;
            if (e.Column == null)
                return;

            // Maps the resized grid column back to its GridColumn; only timesheets use width
            // groups.
            GridColumn FoundGridColumn = this.DataGridViewHandler.FindStGridColumn(GridDataTable, e.Column);
            if (IsTimesheet() && FoundGridColumn != null)
            {
                int nSetColWidthAsGroupId = FoundGridColumn.nSetColWidthAsGroupId;
                if (nSetColWidthAsGroupId != 0)
                {
                    // A non-zero group id makes all columns of that group take the new width. The
                    // flag stops the width events those changes raise from starting group resizing
                    // again or saving each step.
                    bSettingColumnWidths = true;
                    this.DataGridViewHandler.SetColumnWidthsAsGroup(this.GridDataTable, nSetColWidthAsGroupId, e.Column.Width);
                    bSettingColumnWidths = false;
                }
            }

            //
            // Write out the DataGridViewColumns:
            //
            SaveColumnsToReg();
        }

        /// <summary>
        /// Left empty: a reordered column is saved by the header MouseUp handler instead.
        /// </summary>
        private void DataGridView1_ColumnDisplayIndexChanged(System.Object sender, System.Windows.Forms.DataGridViewColumnEventArgs e)
        {
        }

        /// <summary>
        /// On entering a new cell, it remembers that cell's back colour, highlights the cell, and
        /// for timesheet time-period columns other than today's also tints the whole column.
        /// </summary>
        private void DataGridView1_CellMouseMove(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Header and out-of-range positions are skipped, so the Rows and Cells indexes below
            // stay valid.
            if (e.RowIndex < 0 || e.RowIndex > this.DataGridView1.Rows.Count - 1)
            {
                return;
            }

            if (e.ColumnIndex < 0 || e.ColumnIndex > this.DataGridView1.Rows[e.RowIndex].Cells.Count - 1)
            {
                return;
            }

            // LastHoverCellIndexes stores the row in X and the column in Y. Work happens only when
            // the pointer moves to a different cell, not on every move inside one cell.
            if (this.LastHoverCellIndexes.X != e.RowIndex || this.LastHoverCellIndexes.Y != e.ColumnIndex)
            {
                this.LastHoverCellIndexes = new System.Drawing.Point(e.RowIndex, e.ColumnIndex);
                // The colour is saved before any change to this cell; CellMouseLeave puts it back.
                this.LastHoverColor = this.DataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.BackColor;

                // The mini-map row is left without hover effects, though its index is still
                // recorded.
                if (this.DataGridViewHandler.IsGanttMiniMapRow(e.RowIndex))
                {
                    return;
                }

                //
                // Highlight column cells (for time logs?):
                //
                if (IsTimesheet() && IsTimePeriodColumn(e.ColumnIndex) && !IsTodayColumn(e.ColumnIndex))
                {
                    // Colours are collected before tinting, so CellMouseLeave can restore them row
                    // by row; today's column keeps its own tint.
                    CollectLastHoverColumnBkColors(e.ColumnIndex);
                    SetColumnCellBkColors(e.ColumnIndex, Color.FromArgb(255, 240, 220), true);
                }
                // Set last, so the hovered cell shows light gray on top of any column tint.
                this.DataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.BackColor = Color.LightGray;
            }
        }
        
        /// <summary>
        /// Undoes what CellMouseMove did: first the column colours, then the hovered cell's own
        /// colour.
        /// </summary>
        private void DataGridView1_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex > this.DataGridView1.Rows.Count - 1)
            {
                return;
            }
            
            if (e.ColumnIndex < 0 || e.ColumnIndex > this.DataGridView1.Rows[e.RowIndex].Cells.Count - 1)
            {
                return;
            }

            // The mini-map row got no hover colours, so there is nothing to restore.
            if (this.DataGridViewHandler.IsGanttMiniMapRow(e.RowIndex))
            {
                return;
            }

            //
            // Restore highlighted column cells:
            //
            if (IsTimesheet() && IsTimePeriodColumn(e.ColumnIndex) && !IsTodayColumn(e.ColumnIndex))
            {
                // Uses the list that CellMouseMove collected for this column; the same three
                // conditions decide, so colours are only restored where a tint was applied.
                RestoreLastHoverColumnBkColors(e.ColumnIndex);
            }
            // Restore the color of the cell (e.g. so its not still darkgray)
            this.DataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.BackColor = this.LastHoverColor; 
        }

        /// <summary>
        /// Builds one colour per grid row, in row order, for the given column;
        /// SetColumnCellBkColors and RestoreLastHoverColumnBkColors index into it by row index.
        /// Negative columns are ignored.
        /// </summary>
        private void CollectLastHoverColumnBkColors(int nColumnIdx)
        {
            if (nColumnIdx < 0)
                return;

            // Collect the appropriate existing color for this cells row:
            this.LastHoverColumnBkColors = new List<Color>();
            // The list is rebuilt on every call, so it always matches the current row count.
            foreach (DataGridViewRow oRow in this.DataGridView1.Rows)
            {
                Color RowBkColor = oRow.DefaultCellStyle.BackColor;

                Color LastColor = oRow.Cells[nColumnIdx].Style.BackColor; // Required to support having mouse over down a column
                // A row colour with non-zero alpha wins over the cell's colour. Color.Empty has
                // alpha 0, so rows without their own colour keep the cell's style colour.
                if (RowBkColor.A > 0)
                {
                    // Color has size: Ok to use
                    LastColor = RowBkColor;
                }
                this.LastHoverColumnBkColors.Add(LastColor);
            }
        }

        /// <summary>
        /// Paints the column's cells. With blending, each row mixes the new colour 50/50 with the
        /// colour collected for it, so row colours still show through; rows with no collected
        /// colour, or a colour of alpha 0, get the plain colour.
        /// </summary>
        private void SetColumnCellBkColors(int nColumnIdx, Color BkColor, bool bBlend)
        {
            if (nColumnIdx < 0)
                return;

            foreach (DataGridViewRow oRow in this.DataGridView1.Rows)
            {
                // Rows past the end of the collected list, e.g. rows added since the collection,
                // get the plain colour.
                if (bBlend &&
                    oRow.Index >= 0 &&
                    oRow.Index < this.LastHoverColumnBkColors.Count)
                {
                    //
                    // Blend the BkColor with the LastHoverColumnBkColors for this row:
                    //
                    Color LastHoverColumnBkColor = this.LastHoverColumnBkColors[oRow.Index];
                    if (LastHoverColumnBkColor.A > 0)
                    {
                        // A weight of 0.50 passes both colours in equal share to Globals.Blend.
                        Color BlenededColor = Globals.Blend(BkColor, LastHoverColumnBkColor, 0.50);
                        oRow.Cells[nColumnIdx].Style.BackColor = BlenededColor;
                    }
                    else
                    {
                        oRow.Cells[nColumnIdx].Style.BackColor = BkColor;
                    }
                }
                else
                {
                    oRow.Cells[nColumnIdx].Style.BackColor = BkColor;
                }
            }
        }

        /// <summary>
        /// Writes the collected colours back into the column's cells; rows beyond the list are left
        /// as they are, and with no list nothing happens.
        /// </summary>
        private void RestoreLastHoverColumnBkColors(int nColumnIdx)
        {
            if (nColumnIdx < 0)
                return;

            if (this.LastHoverColumnBkColors == null)
            {
                return;
            }

            foreach (DataGridViewRow oRow in this.DataGridView1.Rows)
            {
                if (oRow.Index >= 0 &&
                    oRow.Index < this.LastHoverColumnBkColors.Count)
                {
                    oRow.Cells[nColumnIdx].Style.BackColor = this.LastHoverColumnBkColors[oRow.Index];
                }
            }
        }

        /// <summary>
        /// Tints today's time-period column light blue, blended with the row colours. When no
        /// column is for today the index is -1, and both calls below return at once.
        /// </summary>
        private void SetTodayColumnCellBkColors()
        {            
            if (!IsTimesheet())
            {
                return;
            }

            // The column colours are collected just before tinting, so later hover restores return
            // to colours that already include the today tint.
            int nColumnIdx = FindTodayColumnIndex();
            CollectLastHoverColumnBkColors(nColumnIdx);
            SetColumnCellBkColors(nColumnIdx, Color.FromArgb(230, 230, 255), true);
        }

        /// <summary>
        /// Returns the grid index of the first time-period column whose parsed start date falls on
        /// the current day, or -1 when none does.
        /// </summary>
        private int FindTodayColumnIndex()
        {
            foreach (DataGridViewColumn oDgvColumn in this.DataGridView1.Columns)
            {
                GridColumn oGridColumn = this.DataGridViewHandler.FindStGridColumn(GridDataTable, oDgvColumn);
                if (oGridColumn != null && Recordset.IsTimePeriodColumn(oGridColumn.sDbColumn))
                {
                    DateTime StartDate = new DateTime();
                    DateTime EndDate = new DateTime();
                    if (Recordset.ParseTimePeriodDates(oGridColumn.sDbColumn, out StartDate, out EndDate))
                    {
                        if (cysafen.Globals.SameDay(StartDate, DateTime.Now))
                        {
                            return oDgvColumn.Index;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// True only when a recordset exists, the index is within the grid's columns, the column
        /// maps to a GridColumn, and the recordset names that column's database column a time
        /// period.
        /// </summary>
        public bool IsTimePeriodColumn(int nColumnIdx)
        {
            if (Recordset == null)
            {
                return false;
            }

            if (nColumnIdx < 0 ||
                nColumnIdx >= DataGridView1.Columns.Count)
            {                
                return false;
            }

            DataGridViewColumn oDgvColumn = this.DataGridView1.Columns[nColumnIdx];
            if (oDgvColumn == null)
            {
                return false;
            }

            GridColumn oGridColumn = this.DataGridViewHandler.FindStGridColumn(this.GridDataTable, oDgvColumn);
            if (oGridColumn == null)
            {
                return false;
            }

            return Recordset.IsTimePeriodColumn(oGridColumn.sDbColumn);
        }

        /// <summary>
        /// Scans all columns on each call, so hover handling recomputes today's column on every
        /// cell change.
        /// </summary>
        public bool IsTodayColumn(int nColumnIdx)
        {
            return FindTodayColumnIndex() == nColumnIdx;
        }

        /// <summary>
        /// Rebuilds DisplayGridColumns from the grid's visible columns in on-screen order, so a
        /// header dragged by the user becomes the saved order.
        /// </summary>
        private void CopyDataGridViewDisplayColumnsToStColumns()
        {
            // Grab the current sDbColumn values of the data grid view columns:
            RecordsetGridDisplayOptions RecordsetGridDisplayOptions = DisplayOptions as RecordsetGridDisplayOptions;
            if (RecordsetGridDisplayOptions == null)
            {
                RecordsetGridDisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            }

            // A copy of the old list is kept so the change can be undone when the new list comes
            // out with a different length.
            int nOld = RecordsetGridDisplayOptions.Columns.DisplayGridColumns.Count;
            List<GridColumn> OldDisplayGridColumns = new List<GridColumn>(RecordsetGridDisplayOptions.Columns.DisplayGridColumns);
            RecordsetGridDisplayOptions.Columns.DisplayGridColumns.Clear();

            // Display indexes run from 0 to Count-1. Each step finds the column shown at that
            // place, so hidden columns are skipped and the order follows the screen, not the
            // DataTable.
            for (int nColumnIdx = 0; nColumnIdx < DataGridView1.Columns.Count; nColumnIdx++)
            {
                DataGridViewColumn oColumn = GetDataGridViewColumnByDisplayIndex(nColumnIdx);
                if (oColumn != null &&
                    oColumn.Visible)
                {
                    GridColumn oGridColumn = this.DataGridViewHandler.FindStGridColumn(GridDataTable, oColumn);
                    // A GridColumn already in the new list is not added a second time.
                    if (oGridColumn != null &&
                        RecordsetGridDisplayOptions.Columns.DisplayGridColumns.IndexOf(oGridColumn) < 0)
                    {
                        RecordsetGridDisplayOptions.Columns.DisplayGridColumns.Add(oGridColumn);
                    }
                }
            }

            int nNew = RecordsetGridDisplayOptions.Columns.DisplayGridColumns.Count;
            // The rebuilt list must keep its previous length when it had one. A different count
            // restores the previous list. An empty previous list is accepted as is.
            if (nOld > 0 && nOld != nNew)
            {
                RecordsetGridDisplayOptions.Columns.DisplayGridColumns = OldDisplayGridColumns;
                return;
            }
        }
        /// <summary>
        /// Linear search for the column shown at the given display position; null when no column
        /// has that DisplayIndex.
        /// </summary>
        private DataGridViewColumn GetDataGridViewColumnByDisplayIndex(int idxDisplayIndex)
        {
            foreach (DataGridViewColumn oColumn in DataGridView1.Columns)
            {
                if (oColumn.DisplayIndex == idxDisplayIndex)
                {
                    return oColumn;
                }
            }
            return null;
        }

        /// <summary>
        /// Text typed into a cell of type RecordSetListValue is wrapped into a new value of that
        /// type and flagged as entered by the user.
        /// </summary>
        private void DataGridView1_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
        {
            if (e.DesiredType == typeof(RecordSetListValue))
            {
                RecordSetListValue RecordSetListValue = new RecordSetListValue(e.Value.ToString(), false);
                RecordSetListValue.bValuesEntered = true;

                e.Value = RecordSetListValue;                
                // Marking parsing as applied makes the grid keep this value instead of trying its
                // own conversion.
                e.ParsingApplied = true;
            }
        }

        /// <summary>
        /// Data errors raised by the grid, such as a failed conversion, are shown as a message box;
        /// events without a message are ignored.
        /// </summary>
        private void DataGridView1_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            if (e == null || e.Exception == null || e.Exception.Message == null)
            {
                return;
            }
            MessageBox.Show(e.Exception.Message, "Data Error");
        }

        /// <summary>
        /// Captures the value before editing and refuses edits on the mini-map row and, unless the
        /// preference allows it, on the name column.
        /// </summary>
        private void DataGridView1_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            // Both values are cleared first, so an edit rejected by the checks below leaves
            // nothing for CellEndEdit to compare.
            OldEditValue = null;
            NewEditValue = null;

            // Is the edited cell valid?
            if (bRebuilding)
                return;
            // Row indexes are checked against both the grid and GridDataTable, since the DataTable
            // row is read at the same index.
            if (e.RowIndex < 0 || e.RowIndex > this.DataGridView1.Rows.Count || e.RowIndex > this.GridDataTable.Rows.Count)
                return;

            if (this.DataGridViewHandler.IsGanttMiniMapRow(e.RowIndex))
            {
                // Gantt mini-map row is not editable
                e.Cancel = true;
                return;
            }

            if (DataGridView1.Rows[e.RowIndex] == null)
                return;

            // Get the edited dataset
            DataColumn DataColumn = GridDataTable.Columns[e.ColumnIndex];
            DataRow DataRow = GridDataTable.Rows[e.RowIndex];
            // The old value comes from the data row, not from the cell, so the stored value is
            // used as it was before any parsing.
            OldEditValue = DataRow[e.ColumnIndex];

            // Get the edited cell:
            DataGridViewCell Cell = DataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex];
            if (DataRow == null || DataColumn == null || Cell == null)
            {
                return;
            }

            GridColumn GridColumn = BaseDataSet.GetDataTableGridColumn(DataColumn);
            // The name column is locked unless the "Can edit grid name" preference reads as true;
            // other columns stay editable.
            if (GridColumn != null &&
                !string.IsNullOrEmpty(GridColumn.sDbColumn) &&
                DataColumn.ColumnName == BaseDataSet.COL_NAME &&
                !Globals.StringToBool(Globals.GetRegKey("FenmeNex\\Prefs", "Can edit grid name")))
            {
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Reads the committed value and saves only a real change, then remembers the row's record
        /// so the timed rebuild selects it again.
        /// </summary>
        private void DataGridView1_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            NewEditValue = null;

            // Is the edited cell valid?
            if (bRebuilding)
                return;
            if (e.RowIndex < 0 || e.RowIndex > this.DataGridView1.Rows.Count || e.RowIndex > this.GridDataTable.Rows.Count)
                return;
            if (DataGridView1.Rows[e.RowIndex] == null)
                return;

            // Get the edited dataset
            DataColumn DataColumn = GridDataTable.Columns[e.ColumnIndex];
            DataRow DataRow = GridDataTable.Rows[e.RowIndex];
            // By now the grid has pushed the edited value into the data row, so this is the new
            // value.
            NewEditValue = DataRow[e.ColumnIndex];

            // Get the edited cell:
            DataGridViewCell Cell = DataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex];
            if (DataRow == null || DataColumn == null || Cell == null)
            {
                return;
            }

            // Either value being null, including after a begin edit that was rejected, ends here
            // without saving.
            if (OldEditValue == null || NewEditValue == null)
            {
                return;
            }
            // Same reference or equal strings count as no change. Other types are compared by
            // reference only, so a boxed number read again counts as changed.
            if (OldEditValue == NewEditValue ||
                (OldEditValue is string && NewEditValue is string && 
                (string)OldEditValue == (string)NewEditValue))
            {
                // No change
                return;
            }

            //
            // Changed:
            //
            this.sSelectGuidAfterRebuild = DataGridViewHandler.GetRecordId(e.RowIndex);
            // The save can show prompts and may update other records, so the 100 ms rebuild is
            // scheduled only after it returns.
            SaveCellEditValue(DataRow, DataColumn, OldEditValue, NewEditValue);
   
            this.RebuildOnTimer(true, 100);
        }

        /// <summary>
        /// Checkbox columns are saved here, at once, because their toggles are committed through
        /// CurrentCellDirtyStateChanged.
        /// </summary>
        private void DataGridView1_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (bRebuilding)
                return;
            if (e.RowIndex < 0 || e.RowIndex > this.DataGridView1.Rows.Count || e.RowIndex > this.GridDataTable.Rows.Count)
                return;
            if (DataGridView1.Rows[e.RowIndex] == null)
                return;

            // Get the edited dataset
            DataColumn DataColumn = this.GridDataTable.Columns[e.ColumnIndex];
            DataRow DataRow = this.GridDataTable.Rows[e.RowIndex];

            // Get the edited cell:
            DataGridViewCell Cell = DataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex];
            if (DataRow == null || DataColumn == null || Cell == null)
            {
                return;
            }

            // Both type names are the same type; only boolean cells are handled, other columns
            // wait for CellEndEdit.
            if((Cell.ValueType == typeof(bool) || Cell.ValueType == typeof(System.Boolean)))
            {
                this.sSelectGuidAfterRebuild = DataGridViewHandler.GetRecordId(e.RowIndex);

                // Old and new are both read after the change, so for checkboxes SaveCellEditValue
                // gets the new value twice.
                this.OldEditValue = DataRow[e.ColumnIndex];
                this.NewEditValue = DataRow[e.ColumnIndex];

                SaveCellEditValue(DataRow, DataColumn, OldEditValue, NewEditValue);
                this.RebuildOnTimer(true, 100);
            }
        }
        /// <summary>
        /// Commits a checkbox toggle straight away, so CellValueChanged fires on the click instead
        /// of when the cell loses focus.
        /// </summary>
        private void DataGridView1_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            DataGridView oGridView = (DataGridView)sender;
            if (oGridView.CurrentCell is DataGridViewCheckBoxCell)
            {
                oGridView.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        /// <summary>
        /// Finds the record behind the edited cell, asks the grid's recordset whether the property
        /// may change, shows any prompts, and applies the value. The id of the record to select
        /// after the rebuild is left in sUIActionSetGridValueRecordId.
        /// </summary>
        private void SaveCellEditValue(DataRow DataRow, DataColumn DataColumn, object OldEditValue, object NewEditValue)
        {
            if (DataRow == null || DataColumn == null)
            {
                return;
            }

            // Create a recordset to work with methods
            BaseDataSet Recordset = new BaseDataSet(Program.GlobalVars);
            // The recordset attached to GridDataTable does the checking and saving; without one
            // nothing is saved.
            BaseDataSet GridRecordset = BaseDataSet.GetDataTableRecordset(GridDataTable);
            if (GridRecordset == null)
            {
                return;
            }

            // A column with no database column has nothing to write to, so the edit is dropped.
            GridColumn GridColumn = BaseDataSet.GetDataTableGridColumn(DataColumn);
            if (GridColumn == null || string.IsNullOrEmpty(GridColumn.sDbColumn))
            {
                return; // Likely an "embedded" grid, from a bundle.
            }
            RecordsetGridDisplayOptions RecordsetGridDisplayOptions = DisplayOptions as RecordsetGridDisplayOptions;
            if (RecordsetGridDisplayOptions == null)
            {
                RecordsetGridDisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            }

            //
            // Load my child object:
            //
            BaseDataSet RecordSet = null;
            // A list cell's old value can hold the child records; the first one is taken as the
            // record being edited.
            if (OldEditValue != null)
            {
                RecordSetListValue RecordSetListValue = OldEditValue as RecordSetListValue;
                if (RecordSetListValue != null)
                {
                    if (RecordSetListValue.Recordsets != null &&
                        RecordSetListValue.Recordsets.Count > 0)
                    {
                        RecordSet = RecordSetListValue.Recordsets[0] as BaseDataSet;
                    }
                }
            }
            // Otherwise the record is looked up from the data row.
            if (RecordSet == null)
            {
                RecordSet = Recordset.GetRecordSetFromDataRow(DataRow);
            }
            // A row with no record may be a folder row; CheckEditFolderRow then handles the edit,
            // which may be a rename, and saving stops here.
            if (RecordSet == null &&
                this.CheckEditFolderRow(GridRecordset, GridColumn, DataRow))
            {
                return;
            }

            //
            // Set the cell value:            
            //
            sUIActionSetGridValueRecordId = "";

            // Required Prompt #1
            bool bOktoSave = true;
            // The recordset decides, and may return prompts that must all be accepted.
            List<Prompt> Prompts = null;
            bOktoSave = GridRecordset.UIActionCanSetPropertyValue(RecordsetGridDisplayOptions, 
                RecordSet, GridColumn.sDbColumn, OldEditValue, NewEditValue, out bOktoSave, out Prompts);
            if (Prompts != null)
            {
                // Prompts are shown in order; the first one declined stops the loop and blocks the
                // save.
                foreach (Prompt Prompt in Prompts)
                {
                    bOktoSave = Globals.OpenPrompt(Prompt);
                    if (!bOktoSave)
                    {
                        break;
                    }
                }
            }

            // Required Prompt #2
            if (bOktoSave)
            {
                // Applies the change and sets the id that GetSelectedIds will return after the
                // rebuild.
                GridRecordset.UIActionSetGridValue(RecordsetGridDisplayOptions, RecordSet, GridColumn.sDbColumn, OldEditValue, NewEditValue, out sUIActionSetGridValueRecordId);
            }
        }

        /// <summary>
        /// True for any row whose GUID begins with "FOLD:", which stops the normal save. Only an
        /// edit to the name or full-name column, in a table that has a Folder column, leads to a
        /// rename, and only after two confirmations.
        /// </summary>
        private bool CheckEditFolderRow(BaseDataSet Recordset, GridColumn GridColumn, DataRow DataRow)
        {
            if (Recordset == null)
            {
                return false;
            }
            if (GridColumn == null)
            {
                return false;
            }
            if (DataRow == null)
            {
                return false;
            }

            // The data row must hold a GUID column; its text marks whether the row is a folder.
            string sID = DataRow["GUID"].ToString();
            if (string.IsNullOrEmpty(sID))
            {
                return false;
            }

            // Folder Prefix
            if (!sID.StartsWith("FOLD:"))
            {
                // Ordinary record rows return false, so the caller goes on with the normal save.
                return false;
            }

            // Rename a folder name:
            if (Recordset.HasColumn("Folder"))
            {
                // The old and new names come from the fields captured around the edit; non-string
                // values become null and show as "[none]".
                string sOldName = OldEditValue as string;
                string sNewName = NewEditValue as string;

                string sDbFullColumn = Recordset.GetUnbracketedFullNameColumn();
                string sColumnCheck = cysafen.Globals.StripBrackets(GridColumn.sDbColumn);
                // The edited column matches if it is the table's full-name column, compared
                // without brackets and ignoring case, or the name column with or without brackets.
                if (string.Compare(sDbFullColumn, sColumnCheck, true) == 0 ||
                    GridColumn.sDbColumn == BaseDataSet.COL_NAME ||
                    GridColumn.sDbColumn == "[" + BaseDataSet.COL_NAME + "]")
                {
                    string sDisplayOldName = sOldName;
                    string sDisplayNewName = sNewName;

                    if (string.IsNullOrEmpty(sDisplayOldName)) { sDisplayOldName = "[none]"; }
                    if (string.IsNullOrEmpty(sDisplayNewName)) { sDisplayNewName = "[none]"; }
                    // First confirmation, showing old and new names; declining either prompt skips
                    // the update, but the grid is still rebuilt.
                    if (MessageBox.Show("You are about to rename the folder for multiple records.\r\n\r\n" +
                        "    Old name: " + sDisplayOldName + "\r\n" +
                        "    New name: " + sDisplayNewName + "\r\n\r\n" +
                        "This cannot be undone!\r\n\r\nAre you sure you wish to proceed?",
                        "Rename Folder",
                        MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        if (MessageBox.Show("Please verify that you wish to rename this folder",
                            "Rename Folder",
                            MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            BaseDataSet temp = new BaseDataSet(Program.GlobalVars);
                            // The rename applies to the whole table: the row's folder path, its
                            // last name replaced by the new name from the edit.
                            string sOldFolder = sID.Substring(BaseDataSet.FOLDERLISTPREFIX.Length);
                            // The new path keeps everything up to and including the last ':' and
                            // appends the new name, e.g. "Clients:Old" renamed to "New" gives
                            // "Clients:New". A path with no ':' is replaced whole ("Old" gives
                            // "New").
                            temp.QueryUpdateFolder(Recordset.sDbTable, sOldFolder, sOldFolder.Substring(0, sOldFolder.LastIndexOf(':') + 1) + sNewName);
                        }
                    }

                    // Rebuild the grid:
                    RebuildOnTimer(true, 100);
                }
            }
            // Reached for every folder row, whether or not a rename was done.
            return true;
        }

        /// <summary>
        /// Called for every cell that is painted. It applies the row's background through the
        /// handler and sets the row font and text colour, so styles follow the current dgva and
        /// options.
        /// </summary>
        private void DataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            this.DataGridViewHandler.SetRowBkColor(e.RowIndex, this.dgva, this.DisplayOptions);

            e.CellStyle.Font = DataGridViewHandler.GetRowFont(e.RowIndex);
            e.CellStyle.ForeColor = DataGridViewHandler.GetRowTextColor(e.RowIndex);
        }

        /// <summary>
        /// Row height comes from the handler for the row's table entry; RebuildDataGridView also
        /// sets heights directly, since this event may never be raised.
        /// </summary>
        private void DataGridView1_RowHeightInfoNeeded(object sender, DataGridViewRowHeightInfoNeededEventArgs e)
        {
            int nRowHeight = 0;
            this.DataGridViewHandler.GetRowHeight(this.GridDataTable, e.RowIndex, out nRowHeight);
            e.Height = nRowHeight;
        }

        /// <summary>
        /// Searching and selecting the match are both done by the grid handler.
        /// </summary>
        public override void SearchAndSelect(string sText)
        {
            DataGridViewHandler.SearchAndSelect(this.DataGridView1, sText);
        }
        public override void SelectRecordById(string sGuid)
        {
            // The second argument is passed as true to the handler for these single-record
            // selections.
            DataGridViewHandler.SelectRecordById(sGuid, true);
        }
        /// <summary>
        /// A null record is ignored; otherwise the record is selected by its GUID.
        /// </summary>
        public override void SelectRecord(BaseDataSet Recordset)
        {
            if (Recordset == null)
            {
                return;
            }
            DataGridViewHandler.SelectRecordById(Recordset.GetGUID(), true);            
        }
        
        /// <summary>
        /// A left click on a sortable header sets or toggles the sort, saves it and rebuilds. A
        /// right click builds and shows the column menu.
        /// </summary>
        private void DataGridView1_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
            RecordsetGridDisplayOptions RecordsetGridDisplayOptions = DisplayOptions as RecordsetGridDisplayOptions;
            if (RecordsetGridDisplayOptions == null)
            {
                RecordsetGridDisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            }

			DataGridView oDataGridView = (DataGridView)sender;
			// Get current mouse position relative to the grid. IMPORTANT:
			Point pt = DataGridView1.PointToClient(Control.MousePosition);
			// Get grid hit test information based on current mouse position:
			this.LastClickHti = oDataGridView.HitTest(pt.X, pt.Y);
			// The stored hit test is read later by the menu handlers, after the menu closes, so
			// they still know the clicked column.
			int nColumnIndex = LastClickHti.ColumnIndex;
			int nRow = LastClickHti.RowIndex;

            // Left Mouse, on Column Headers:            
			if (e.Button == MouseButtons.Left && LastClickHti.Type == DataGridViewHitTestType.ColumnHeader)
			{
                // Looks up the GridColumn by the clicked column's index in GridDataTable; columns
                // that cannot be sorted are ignored.
                GridColumn GridColumn = BaseDataSet.GetDataTableGridColumn(this.GridDataTable, this.LastClickHti.ColumnIndex);
                if (GridColumn != null && GridColumn.bCanSortBy)
                {
                    // Clicking the current sort column flips the direction; another column starts
                    // ascending. E.g. the first click on Due sets ascending, a second sets
                    // descending.
                    if (RecordsetGridDisplayOptions.Columns.sSortDbColumn == GridColumn.sDbSqlOrderBy)
                    {
                        RecordsetGridDisplayOptions.Columns.bSortAscending = !RecordsetGridDisplayOptions.Columns.bSortAscending;
                    }
                    else
                    {
                        RecordsetGridDisplayOptions.Columns.bSortAscending = true;
                    }
                    RecordsetGridDisplayOptions.Columns.sSortDbColumn = GridColumn.sDbSqlOrderBy;
                    // The rebuild is timed, so the registry writes below finish before it runs and
                    // RebuildGridTable reads them back.
                    this.RebuildOnTimer(true, 100);

                    // Also write it to the registry:
                    string sRegSubKey = @"FenmeNex\Sort\" + this.sContentDescription + @"\" + Form1.sAppInstance;
                    // Same key that RebuildGridTable reads. The direction is stored as "1" or "0".
                    Globals.SetRegKey(sRegSubKey, "Column", RecordsetGridDisplayOptions.Columns.sSortDbColumn);
                    Globals.SetRegKey(sRegSubKey, "Ascending", (RecordsetGridDisplayOptions.Columns.bSortAscending ? "1" : "0"));
                }                
                return;
			}
            
            // Right Mouse, on Column Headers:
			if (e.Button == MouseButtons.Right && this.LastClickHti.Type == DataGridViewHitTestType.ColumnHeader)
			{
                // A new menu each time, so the items reflect the current columns and options.
                ColumnHeaderContextMenuStrip = new ContextMenuStrip();

                // Add possible columns to "Insert Columns":
                ToolStripMenuItem InsertColumnItem = new ToolStripMenuItem("Insert Column");
                ColumnHeaderContextMenuStrip.Items.Add(InsertColumnItem);

                // Timesheets offer ProjectTaskSet's full column list, sorted, instead of the
                // options' list.
                List<GridColumn> AllGridColumns = RecordsetGridDisplayOptions.Columns.AllGridColumns;
                if (IsTimesheet())
                {
                    AllGridColumns = (new ProjectTaskSet(Program.GlobalVars)).GetAllGridColumns(RecordsetGridDisplayOptions);
                    AllGridColumns.Sort();
                }

                // Each item's Tag holds the column's database name, which the click handler looks
                // up again.
                for (int nColumnIdx = 0; nColumnIdx < AllGridColumns.Count; nColumnIdx++)
				{        
                    GridColumn GridColumn = AllGridColumns[nColumnIdx];                    
                    InsertColumnItem.DropDownItems.Add(GridColumn.sHeader).Tag = GridColumn.sDbColumn;
				}
                // Script columns may be added to the same submenu by the base class, using the
                // same click handler.
                CheckAddInsertColumnScripts(InsertColumnItem, InsertColumnItem_DropDownItemClicked);

                // Add "Hide Column":
                ToolStripItem HideColumnItem = ColumnHeaderContextMenuStrip.Items.Add("Hide Column");
                ColumnHeaderContextMenuStrip.Items.Add("-");

                // Add "Revert To Default Columns"
                ToolStripItem DefaultsColumnItem = ColumnHeaderContextMenuStrip.Items.Add("Revert To Default Columns");
                ColumnHeaderContextMenuStrip.Items.Add("-");

                // Add InsertRow menus:
                MenuCmdItem InsertRowMenuItems = new BaseDataSet(Program.GlobalVars).GetInsertRowMenuCmdItem(RecordsetGridDisplayOptions);
                // Insert-row commands come from the options and are added through the base class's
                // menu helper.
                base.AddToContextMenuStrip(ColumnHeaderContextMenuStrip, null, InsertRowMenuItems);
                
                InsertColumnItem.DropDownItemClicked += new ToolStripItemClickedEventHandler(InsertColumnItem_DropDownItemClicked);
                HideColumnItem.Click += new EventHandler(HideColumnMenuItem_Click);
                DefaultsColumnItem.Click += new EventHandler(DefaultColumnsMenuItem_Click);

                // Shown at the pointer position converted above, relative to the grid.
                ColumnHeaderContextMenuStrip.Show(this.DataGridView1, pt);
				return;
            }            
		}

		/// <summary>
		/// Adds the chosen column to DisplayGridColumns in front of the clicked column, saves the
		/// column list and rebuilds.
		/// </summary>
		private void InsertColumnItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
            RecordsetGridDisplayOptions RecordsetGridDisplayOptions = DisplayOptions as RecordsetGridDisplayOptions;
            if (RecordsetGridDisplayOptions == null)
            {
                RecordsetGridDisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            }

            // Without a recorded header click there is no insert position, so nothing happens.
            if (this.LastClickHti == null)
            {
                return;
            }
            
			if (e == null || e.ClickedItem == null || e.ClickedItem.Tag == null)
            {
                return;
            }

			// The Tag set when the menu was built; items without a text tag are ignored.
			string sInsertDbName = e.ClickedItem.Tag as string;
            if (string.IsNullOrEmpty(sInsertDbName))
            {
                return;
            }

            // Script columns:
            ScriptSet oScriptSet = null;
            // A "SCPT~" tag names a script by GUID; the column is made from that script's name and
            // GUID instead of being looked up.
            if (sInsertDbName.StartsWith("SCPT~"))
            {
                string sScriptGuid = sInsertDbName.Replace("SCPT~", "");

                BaseDataSet SettingScriptSet = new BaseDataSet(Program.GlobalVars);
                oScriptSet = SettingScriptSet.GetScriptSet(sScriptGuid, false);
            }

            GridColumn GridColumn = null;
            if (oScriptSet != null)
            {
                GridColumn = new GridColumn(Program.GlobalVars);
                GridColumn.sHeader = oScriptSet.GetName();
                GridColumn.sDbColumn = @"SCPT~" + oScriptSet.GetGUID();
            }
            else
            {
                // A regular column is found by database name among all the options' columns;
                // timesheets fall back to ProjectTaskSet's list.
                GridColumn = GridColumns.FindGridColumnByDbName(RecordsetGridDisplayOptions.Columns.AllGridColumns, sInsertDbName);
            }
            if (GridColumn == null && IsTimesheet())
            {
                GridColumn = GridColumns.FindGridColumnByDbName((new ProjectTaskSet(Program.GlobalVars)).GetAllGridColumns(RecordsetGridDisplayOptions), sInsertDbName);
            }

            if (GridColumn == null)
            {
                return;
            }

            // Add it to the DisplayGridColumns:
            int nCheckDestIdx = RecordsetGridDisplayOptions.Columns.DisplayGridColumns.Count - 1;
            // Without a GridColumn for the clicked column the default is Count-1, which inserts in
            // front of the last column.
            GridColumn CurrentGridColumn = BaseDataSet.GetDataTableGridColumn(this.GridDataTable, this.LastClickHti.ColumnIndex);
            if (CurrentGridColumn != null)
            {
                nCheckDestIdx = RecordsetGridDisplayOptions.Columns.DisplayGridColumns.IndexOf(CurrentGridColumn);
            }
            // E.g. with [Name, Status, Due] and Status clicked, index 1 gives [Name, New, Status,
            // Due]. An index of -1, whether the clicked column is not in the list or the list is
            // empty, appends instead.
            if (nCheckDestIdx >= 0 && nCheckDestIdx < RecordsetGridDisplayOptions.Columns.DisplayGridColumns.Count)
            {
                RecordsetGridDisplayOptions.Columns.DisplayGridColumns.Insert(nCheckDestIdx, GridColumn);
            }
            else
            {
                // Deafult to adding it to the end of the list:
                RecordsetGridDisplayOptions.Columns.DisplayGridColumns.Add(GridColumn);
            }

            // Rebuild the view with the changes to the columns:
            SaveColumnsToReg();
            // Saving before the timed rebuild matters, because Rebuild reloads the list from the
            // registry.
            RebuildOnTimer(true, 100);
		}

		/// <summary>
		/// Removes the clicked column from DisplayGridColumns, saves and rebuilds; the first grid
		/// column is refused.
		/// </summary>
		private void HideColumnMenuItem_Click(object sender, System.EventArgs e)
		{
            RecordsetGridDisplayOptions RecordsetGridDisplayOptions = DisplayOptions as RecordsetGridDisplayOptions;
            if (RecordsetGridDisplayOptions == null)
            {
                RecordsetGridDisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            }

            if (this.LastClickHti == null)
            {
                return;
            }

            GridColumn GridColumn = BaseDataSet.GetDataTableGridColumn(this.GridDataTable, this.LastClickHti.ColumnIndex);
            if (GridColumn == null)
            {
                return;
            }
            // Grid column 0 is never removed, whichever column currently sits there.
            if (LastClickHti.ColumnIndex == 0)
            {                
                MessageBox.Show("The \"Name\" field cannot be removed from the view.\r\n\r\nIt is necessary for other purposes like the hierarchy of rows under it.");
                return;
            }

            // A column that is not in the display list is left alone, but the list is still saved
            // and the grid rebuilt.
            int nCheckDestIdx = RecordsetGridDisplayOptions.Columns.DisplayGridColumns.IndexOf(GridColumn);
            if (nCheckDestIdx >= 0 && nCheckDestIdx < RecordsetGridDisplayOptions.Columns.DisplayGridColumns.Count)
            {
                RecordsetGridDisplayOptions.Columns.DisplayGridColumns.RemoveAt(nCheckDestIdx);            
            }
            
            // Rebuild the view with the changes to the columns:
            SaveColumnsToReg();
            RebuildOnTimer(true, 100);
        }

        /// <summary>
        /// After confirmation it empties the column list and deletes the saved sort; the next
        /// rebuild then falls back to the default columns.
        /// </summary>
        private void DefaultColumnsMenuItem_Click(object sender, System.EventArgs e)
        {
            if (MessageBox.Show("Are you sure you wish to remove all the customized columns and revert to defaults?",
                "Revert Columns To Defaults", MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return;
            }

            RecordsetGridDisplayOptions RecordsetGridDisplayOptions = DisplayOptions as RecordsetGridDisplayOptions;
            if (RecordsetGridDisplayOptions == null)
            {
                RecordsetGridDisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            }

            // Trace: SaveColumnsToReg writes no columns and deletes the stale entries,
            // LoadColumnsFromReg reads none back, and RebuildGridTable sees an empty list and
            // calls InitializeGridColumns.
            RecordsetGridDisplayOptions.Columns.DisplayGridColumns = new List<GridColumn>();
            
            // Deleting both sort values makes RebuildGridTable keep the default sort.
            string sRegSubKey = @"FenmeNex\Sort\" + this.sContentDescription + @"\" + Form1.sAppInstance;
            Globals.DeleteRegValue(sRegSubKey, "Column");
            Globals.DeleteRegValue(sRegSubKey, "Ascending");

            // Rebuild the view with the changes to the columns:
            SaveColumnsToReg();
            RebuildOnTimer(true, 100);
        }

        /// <summary>
        /// The type name under which this view is persisted.
        /// </summary>
        public override string GetXmlPersistType()
        {
            return "FormRecordsetGridView";
        }

        /// <summary>
        /// Refills DisplayGridColumns from the registry values COL_001, COL_002 and so on. It runs
        /// in Rebuild before the worker builds the table.
        /// </summary>
        private void LoadColumnsFromReg()
        {
            // Rebuild the grid display information:
            RecordsetGridDisplayOptions RecordsetGridDisplayOptions = DisplayOptions as RecordsetGridDisplayOptions;
            if (RecordsetGridDisplayOptions == null)
            {
                return;
            }
            if (this.Recordset == null)
            {
                return;
            }
            if (RecordsetGridDisplayOptions.Columns == null ||
                RecordsetGridDisplayOptions.Columns.DisplayGridColumns == null ||
                RecordsetGridDisplayOptions.Columns.DisplayGridColumns.Count == 0)
            {
                // Try loading the default columns:
                RecordsetGridDisplayOptions.Columns = this.Recordset.InitializeGridColumns(RecordsetGridDisplayOptions);
            }

            // The list is always cleared, so the registry alone decides the columns; the
            // initialization above only makes sure Columns and AllGridColumns exist.
            RecordsetGridDisplayOptions.Columns.DisplayGridColumns.Clear();

            string sRegSubKey = @"FenmeNex\Columns\" + this.sContentDescription + @"\" + Form1.sAppInstance;
            // A stored "Subview" value sends all column reads and writes to a subkey of that name.
            string sSubview = Globals.GetRegKey(sRegSubKey, "Subview");
            if (!string.IsNullOrEmpty(sSubview))
            {
                sRegSubKey = sRegSubKey + @"\" + sSubview;
            }
            
            // Reading stops at the first missing COL_nnn or after 1000 entries; names are numbered
            // from 1 with three digits.
            int nMaxCol = 1000;
            for (int nColumnIdx = 0; nColumnIdx < nMaxCol; nColumnIdx++)
            {
                string sColName = Globals.GetRegKey(sRegSubKey, "COL_" + (nColumnIdx + 1).ToString("D3"));
                string sColWidth = Globals.GetRegKey(sRegSubKey, "WID_" + (nColumnIdx + 1).ToString("D3"));
                if (string.IsNullOrEmpty(sColName))
                {
                    break;
                }
                //else...

                if (sColName.StartsWith("SCPT~"))
                {
                    // Custom injected columns:
                    string sGuid = sColName.Replace("SCPT~", "");
                    // The GUID is taken from the name without the "SCPT~" prefix or "_Property"
                    // suffix; a script that no longer exists drops the column.
                    sGuid = sGuid.Replace("_Property", "");
                    ScriptSet CustomScriptSet = (new BaseDataSet(Program.GlobalVars)).GetScriptSet(sGuid, false);
                    if (CustomScriptSet != null)
                    {
                        GridColumn oColumn = new GridColumn(Program.GlobalVars);
                        oColumn.sHeader = CustomScriptSet.GetName();
                        oColumn.sDbColumn = sColName;
                        // The database column always ends in "_Property", e.g. "SCPT~abc" is
                        // stored back as "SCPT~abc_Property".
                        if (sColName.IndexOf("_Property") < 0)
                        {
                            oColumn.sDbColumn += "_Property";
                        }
                        RecordsetGridDisplayOptions.Columns.DisplayGridColumns.Add(oColumn);
                    }
                    continue;
                }
                //else...

				if (IsTimesheet() && sColName != BaseDataSet.COL_NAME)
				{
					// Timesheet columns other than the name are found among ProjectTaskSet's
					// columns, the same list the Insert Column menu offers.
					BaseDataSet dummyTask = new ProjectTaskSet(Program.GlobalVars);
					List<GridColumn> timesheetCols = dummyTask.GetAllGridColumns(RecordsetGridDisplayOptions);
					Recordset.FindAndAddGridColumnByDbColumn(timesheetCols, RecordsetGridDisplayOptions.Columns.DisplayGridColumns, sColName);
				}
				else
				{
					// Other names are matched against all the options' columns;
					// FindAndAddGridColumnByDbColumn adds the match to the display list.
					Recordset.FindAndAddGridColumnByDbColumn(RecordsetGridDisplayOptions.Columns.AllGridColumns,
					RecordsetGridDisplayOptions.Columns.DisplayGridColumns, sColName);
				}
            }            
        }

        /// <summary>
        /// Writes DisplayGridColumns to the registry as COL_nnn and WID_nnn pairs, then deletes
        /// leftover pairs from an earlier, longer list.
        /// </summary>
        private void SaveColumnsToReg()
        {
            RecordsetGridDisplayOptions RecordsetGridDisplayOptions = DisplayOptions as RecordsetGridDisplayOptions;
            if (RecordsetGridDisplayOptions == null)
            {
                return;
            }

            string sRegSubKey = @"FenmeNex\Columns\" + this.sContentDescription + @"\" + Form1.sAppInstance;
            // Uses the same Subview redirection as loading, so both work on one key.
            string sSubview = Globals.GetRegKey(sRegSubKey, "Subview");
            if (!string.IsNullOrEmpty(sSubview))
            {
                sRegSubKey = sRegSubKey + @"\" + sSubview;
            }
            // Tracks names already written, so a column listed twice is saved once.
            ArrayList existingDBColumns = new ArrayList();

            // Replace all the columns with new names and widths
            int nRegIdx = 0;
            int nTotalColumns = RecordsetGridDisplayOptions.Columns.DisplayGridColumns.Count;
            // A skipped duplicate does not use a number, so the saved numbers stay consecutive:
            // [A, B, A, C] is written as COL_001 A, COL_002 B, COL_003 C.
            for (int nColumnIdx = 0; nColumnIdx < nTotalColumns; nColumnIdx++)
            {
                GridColumn GridColumn = RecordsetGridDisplayOptions.Columns.DisplayGridColumns[nColumnIdx];
                DataGridViewColumn DataGridViewColumn = this.FindDataGridViewColumn(GridColumn);
                string sDbColName = GridColumn.sDbColumn;
                string sWidth = "";
                if (DataGridViewColumn != null)
                {
                    // A column not in the grid is saved with an empty width; loading then picks a
                    // default width for it.
                    sWidth = DataGridViewColumn.Width.ToString();
                }

                if (existingDBColumns.IndexOf(sDbColName) < 0)
                {
                    Globals.SetRegKey(sRegSubKey, "COL_" + (nRegIdx + 1).ToString("D3"), sDbColName);
                    Globals.SetRegKey(sRegSubKey, "WID_" + (nRegIdx + 1).ToString("D3"), sWidth);

                    existingDBColumns.Add(sDbColName);
                    nRegIdx++;
                }
            }

            // If we have any trailing ones, kill 'em:
            for (int nColumnIdx = nRegIdx; nColumnIdx < 100; nColumnIdx++)
            {
                // Slots from the first unused number up to COL_100 are checked; a slot with a
                // non-empty width has both its values deleted.
                string sColName = Globals.GetRegKey(sRegSubKey, "COL_" + (nColumnIdx + 1).ToString("D3"));
                string sColWidth = Globals.GetRegKey(sRegSubKey, "WID_" + (nColumnIdx + 1).ToString("D3"));
                if (!string.IsNullOrEmpty(sColWidth))
                {
                    // Kill it:
                    Globals.DeleteRegValue(sRegSubKey, "COL_" + (nColumnIdx + 1).ToString("D3"));
                    Globals.DeleteRegValue(sRegSubKey, "WID_" + (nColumnIdx + 1).ToString("D3"));
                }
            }
        }

        /// <summary>
        /// Applies the saved pixel widths, or defaults, to the bound grid columns, and sets
        /// FillWeight for Fill mode. All of it runs with bSettingColumnWidths set, so none of it is
        /// saved back.
        /// </summary>
        private void LoadColumnWidthsFromReg()
        {
            // Rebuild the grid display information:
            RecordsetGridDisplayOptions RecordsetGridDisplayOptions = DisplayOptions as RecordsetGridDisplayOptions;
            if (RecordsetGridDisplayOptions == null)
            {
                return;
            }

            string sRegSubKey = @"FenmeNex\Columns\" + this.sContentDescription + @"\" + Form1.sAppInstance;
            string sSubview = Globals.GetRegKey(sRegSubKey, "Subview");
            if (!string.IsNullOrEmpty(sSubview))
            {
                sRegSubKey = sRegSubKey + @"\" + sSubview;
            }

            bSettingColumnWidths = true;
            // Every column gets the handler's default fill weight first; columns in the display
            // list are then given their own weights below.
            this.DataGridViewHandler.SetAllColumnDefaultFillWeights();

            int nTotalColumns = RecordsetGridDisplayOptions.Columns.DisplayGridColumns.Count;
            for (int nColumnIdx = 0; nColumnIdx < nTotalColumns; nColumnIdx++)
            {
                GridColumn GridColumn = RecordsetGridDisplayOptions.Columns.DisplayGridColumns[nColumnIdx];
                DataGridViewColumn DataGridViewColumn = this.FindDataGridViewColumn(GridColumn);

                if (DataGridViewColumn != null)
                {                    
                    // WID_nnn is read by the column's place in DisplayGridColumns, the same
                    // numbering SaveColumnsToReg uses.
                    string sColName = Globals.GetRegKey(sRegSubKey, "COL_" + (nColumnIdx + 1).ToString("D3"));
                    string sWidth = Globals.GetRegKey(sRegSubKey, "WID_" + (nColumnIdx + 1).ToString("D3"));

                    int nWidth = Globals.StringToLong(sWidth);
                    // Widths below 4 pixels, or missing text, count as unset.
                    if (nWidth >= 4)
                    {
                        DataGridViewColumn.Width = nWidth;
                    }
                    else
                    {
                        // Default widths: 300 for the Name column or the first column, otherwise
                        // the measured header text.
                        if (DataGridViewColumn.HeaderText == "Name" || nColumnIdx == 0)
                        {
                            nWidth = 300;
                        }
                        else
                        {
                            // The header text is measured with four extra 'X' characters, giving
                            // room for padding and the sort glyph.
                            nWidth = (int)DataGridView1.CreateGraphics().MeasureString(DataGridViewColumn.HeaderText + "XXXX", DataGridViewColumn.HeaderCell.Font()).Width;
                        }
                    }

                    // FillWeight only matters in Fill mode (bFitCols100Perc); the handler derives
                    // it from the pixel width, so relative widths survive when the columns are
                    // stretched.
                    float nFillWeight = this.DataGridViewHandler.CalcColumnPercentFillWeight(nWidth);
                    DataGridViewColumn.Width = nWidth;
                    DataGridViewColumn.FillWeight = nFillWeight;
                    DataGridViewColumn.MinimumWidth = 20;
                }
            }

            // With an empty display list, only the first visible column gets a 300-pixel width.
            if (nTotalColumns == 0)
            {
                // Set the name column width:
                DataGridViewColumn FirstDataGridViewColumn = this.DataGridViewHandler.GetFirstVisibleColumn();
                if (FirstDataGridViewColumn != null)
                {
                    FirstDataGridViewColumn.Width = 300;
                }
            }

            // Timesheet width groups are made equal after the individual widths are set.
            if (IsTimesheet())
            {
                this.DataGridViewHandler.CheckSetColumnAllWidthsAsGroup(this.GridDataTable);
            }

            bSettingColumnWidths = false;
        }

        public DataGridViewColumn FindDataGridViewColumn(GridColumn FindGridColumn)
        {
            if (FindGridColumn == null)
            {
                return null;
            }
            
            // Find the column by sDbColumn:
            foreach (DataColumn DataColumn in this.GridDataTable.Columns)
            {
                GridColumn GridColumn = BaseDataSet.GetDataTableGridColumn(DataColumn);
                if (GridColumn == null)
                {
                    continue;
                }
                if (String.Compare(GridColumn.sDbColumn, FindGridColumn.sDbColumn, true) == 0)
                {
                    // The index must also be valid in the grid; otherwise the search goes on, and
                    // returns null if no later match exists.
                    int nIdx = this.GridDataTable.Columns.IndexOf(DataColumn);
                    if (nIdx >= 0 && nIdx < DataGridView1.ColumnCount)
                    {
                        return DataGridView1.Columns[nIdx];
                    }
                }
            }
            return null;
        }

        //
        // Recordset Summary Panel:
        //
        private void CheckAddRecordsetSummaryPanel()
        {
            if (Recordset == null)
            {
                return;
            }

            // The recordset says whether a summary panel applies, and gives an image name and
            // title. When it returns false the grid is left without a panel.
            bool bHasSummaryPanel = true;
            string sImageName = "";
            string sTitle = "";
            if (!Recordset.GetSummaryPanelInfo(out bHasSummaryPanel, out sImageName, out sTitle))
            {
                return;
            }
            
            // The panel is created once and found again by name on later rebuilds.
            Panel SummaryPanel = Globals.FindControl(this.Controls, "RecordsetSummaryPanel") as Panel;
            if (SummaryPanel == null)
            {
                SummaryPanel = new Panel();
                SummaryPanel.Name = "RecordsetSummaryPanel";
                SummaryPanel.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
                SummaryPanel.Top = DataGridView1.Top;
                SummaryPanel.Width = DataGridView1.Width;
                SummaryPanel.Height = 75;
                SummaryPanel.BackColor = Color.DarkSlateGray;
                this.Controls.Add(SummaryPanel);

                // On creation only, the grid moves down by the panel height plus 4 pixels, i.e. 79
                // pixels.
                DataGridView1.Top = DataGridView1.Top + SummaryPanel.Height + 4;
            }

            SetSummaryPanelInfo(SummaryPanel, sImageName, sTitle);
        }

        /// <summary>
        /// Finds or creates the icon and labels inside the panel, then refreshes their image and
        /// texts; calling it again updates the same controls.
        /// </summary>
        private void SetSummaryPanelInfo(Panel Panel, string sTitle, string sSummary)
        {
            if (Panel == null)
            {
                return;
            }

            // Each child control is looked up by name first, so rebuilds never add duplicates.
            ConfigurableQualityPictureBox IconPictureBox = Globals.FindControl(Panel.Controls, "IconPictureBox") as ConfigurableQualityPictureBox;
            if (IconPictureBox == null)
            {
                IconPictureBox = new ConfigurableQualityPictureBox();
                IconPictureBox.Name = "IconPictureBox";
                IconPictureBox.Location = new Point(10, 4);
                IconPictureBox.Width = 60;
                IconPictureBox.Height = 60;
                IconPictureBox.Click += new EventHandler(SummaryPanelPictureBox_Click);
                Panel.Controls.Add(IconPictureBox);
            }

            Label TitleLabel = Globals.FindControl(Panel.Controls, "TitleLabel") as Label;
            if (TitleLabel == null)
            {
                TitleLabel = new Label();
                TitleLabel.Name = "TitleLabel";
                TitleLabel.Font = new System.Drawing.Font("Arial", 12, System.Drawing.FontStyle.Regular);
                TitleLabel.ForeColor = Color.White;
                TitleLabel.Location = new Point(80, 4);
                Panel.Controls.Add(TitleLabel);
            }

            Label SummaryLabel = Globals.FindControl(Panel.Controls, "SummaryLabel") as Label;
            if (SummaryLabel == null)
            {
                SummaryLabel = new Label();
                SummaryLabel.Name = "SummaryLabel";                
                SummaryLabel.ForeColor = Color.White;
                SummaryLabel.Location = new Point(80, 25);
                SummaryLabel.AutoSize = false;
                SummaryLabel.Width = 200;
                SummaryLabel.Height = 100;
                Panel.Controls.Add(SummaryLabel);
            }

            // The icon always comes from the recordset's own image name at a preferred size of
            // 256, not from the method's arguments.
            IconPictureBox.BackgroundImage = Images.GetImageByPreferredSizeStatic(Recordset.GetImageName(), 256);
            IconPictureBox.BackgroundImageLayout = ImageLayout.Zoom;
            // The first text argument becomes the title and the second the summary;
            // CheckAddRecordsetSummaryPanel passes its image name and title in those places.
            TitleLabel.Text = sTitle;
            SummaryLabel.Text = sSummary;
        }

        /// <summary>
        /// The icon has a click handler that does nothing.
        /// </summary>
        private void SummaryPanelPictureBox_Click(object sender, EventArgs e)
        {            
        }

        // Empty Grid Discovery Panel:

        private void ScheduleDiscoveryPanel()
        {
            // Always make sure a stale, visible (e.g. from a previous empty state) panel goes away.
            Panel oExistingPanel = Globals.FindControl(this.Controls, "RecordsetDiscoveryPanel") as Panel;
            // An existing panel is hidden even if the new build is empty again; it reappears only
            // after the timer delay.
            if (oExistingPanel != null)
            {
                oExistingPanel.Visible = false;
            }

            // A timer still pending from an earlier empty build is stopped before it can fire.
            DiscoveryPanelTimer.Stop();

            // Only content types that TryGetContentTypeInfo recognised, with an empty table, get
            // the panel.
            if (!this.bDiscoveryInScope)
            {
                return;
            }
            if (GridDiscovery.CountNonGroupRows(this.GridDataTable) != 0)
            {
                return;
            }

            // The timer remembers which build scheduled it, so a rebuild inside the one-second
            // delay makes this Tick stale.
            this.nDiscoveryTimerGeneration = this.nDiscoveryGeneration;
            DiscoveryPanelTimer.Start();
        }

        private void DiscoveryPanelTimer_Tick(object sender, EventArgs e)
        {
            // Stopping here makes the timer fire once per schedule.
            DiscoveryPanelTimer.Stop();

            if (this.bFormClosing)
            {
                return;
            }
            // A rebuild that began after this schedule bumped nDiscoveryGeneration, so this Tick
            // belongs to an old build.
            if (this.nDiscoveryTimerGeneration != this.nDiscoveryGeneration)
            {
                // A newer rebuild happened (or one is in flight) - that path reschedules.
                return;
            }
            if (!this.bDiscoveryInScope)
            {
                return;
            }
            // The scope and empty-table checks are repeated, because the table may have been
            // replaced since scheduling.
            if (GridDiscovery.CountNonGroupRows(this.GridDataTable) != 0)
            {
                return;
            }

            ShowDiscoveryPanel();
        }

        /// <summary>
        /// Creates the panel once, places it over the grid, builds its content and swaps it in for
        /// the grid. A later rebuild shows the grid again and hides the panel.
        /// </summary>
        private void ShowDiscoveryPanel()
        {
            Panel oPanel = Globals.FindControl(this.Controls, "RecordsetDiscoveryPanel") as Panel;
            if (oPanel == null)
            {
                oPanel = new Panel();
                oPanel.Name = "RecordsetDiscoveryPanel";
                // Anchored on all sides, so it follows form resizes like the grid; each resize
                // centres the card again.
                oPanel.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                oPanel.BackColor = Color.White;
                oPanel.Resize += new EventHandler(RecordsetDiscoveryPanel_Resize);
                this.Controls.Add(oPanel);
            }

            // Copies the grid's current place and size, which already allow for a summary panel
            // above.
            oPanel.Location = this.DataGridView1.Location;
            oPanel.Size = this.DataGridView1.Size;
            BuildDiscoveryPanelContent(oPanel);

            // The grid is hidden rather than covered; RebuildDataGridView sets it visible again.
            this.DataGridView1.Visible = false;
            oPanel.Visible = true;
            oPanel.BringToFront();
        }

        /// <summary>
        /// Keeps the card centred whenever the panel is resized.
        /// </summary>
        private void RecordsetDiscoveryPanel_Resize(object sender, EventArgs e)
        {
            Panel oOuterPanel = sender as Panel;
            if (oOuterPanel == null)
            {
                return;
            }
            Panel oCardPanel = Globals.FindControl(oOuterPanel.Controls, "DiscoveryCardPanel") as Panel;
            if (oCardPanel == null)
            {
                return;
            }
            CenterDiscoveryCard(oOuterPanel, oCardPanel);
        }

        /// <summary>
        /// Centres the card but keeps at least 10 pixels from the top-left. E.g. a 1363x645 panel
        /// puts a 480x240 card at (441, 202); a panel 300 wide gives (300-480)/2 = -90, raised to
        /// 10.
        /// </summary>
        private void CenterDiscoveryCard(Panel Outer, Panel Card)
        {
            int nCardWidth = Card.Width;
            int nCardHeight = Card.Height;
            Card.Left = Math.Max(10, (Outer.Width - nCardWidth) / 2);
            Card.Top = Math.Max(10, (Outer.Height - nCardHeight) / 2);
        }

        /// <summary>
        /// Fills the card with its labels and button rows; the controls are created once and looked
        /// up by name afterwards. The texts and buttons are replaced on every call, so they follow
        /// the discovery fields from the latest build.
        /// </summary>
        private void BuildDiscoveryPanelContent(Panel Panel)
        {
            Panel oCardPanel = Globals.FindControl(Panel.Controls, "DiscoveryCardPanel") as Panel;
            if (oCardPanel == null)
            {
                oCardPanel = new Panel();
                oCardPanel.Name = "DiscoveryCardPanel";
                oCardPanel.Size = new Size(nDiscoveryCardWidth, nDiscoveryCardHeight);
                Panel.Controls.Add(oCardPanel);
            }

            Label oHeaderLabel = Globals.FindControl(oCardPanel.Controls, "DiscoveryHeaderLabel") as Label;
            if (oHeaderLabel == null)
            {
                oHeaderLabel = new Label();
                oHeaderLabel.Name = "DiscoveryHeaderLabel";
                oHeaderLabel.Font = new System.Drawing.Font("Segoe UI", 12, System.Drawing.FontStyle.Bold);
                oHeaderLabel.ForeColor = Color.FromArgb(64, 64, 64);
                oHeaderLabel.TextAlign = ContentAlignment.MiddleCenter;
                oHeaderLabel.Location = new Point(0, 0);
                oHeaderLabel.Size = new Size(nDiscoveryCardWidth, 50);
                oCardPanel.Controls.Add(oHeaderLabel);
            }
            // The header text is fixed; only the type line, the message and the buttons depend on
            // the build.
            oHeaderLabel.Text = "Hmm, this page looks empty. Let's see what we can do about that.";

            Label oTypeLabel = Globals.FindControl(oCardPanel.Controls, "DiscoveryTypeLabel") as Label;
            if (oTypeLabel == null)
            {
                oTypeLabel = new Label();
                oTypeLabel.Name = "DiscoveryTypeLabel";
                oTypeLabel.Font = new System.Drawing.Font("Segoe UI", 9);
                oTypeLabel.ForeColor = Color.Gray;
                oTypeLabel.TextAlign = ContentAlignment.MiddleCenter;
                oTypeLabel.Location = new Point(0, 50);
                oTypeLabel.Size = new Size(nDiscoveryCardWidth, 44);
                oCardPanel.Controls.Add(oTypeLabel);
            }
            // The description is added after a dash only when there is one, e.g. "This grid shows:
            // Tasks" alone for an empty description.
            string sTypeLine = "This grid shows: " + this.sDiscoveryLabel;
            if (!string.IsNullOrEmpty(this.sDiscoveryDescription))
            {
                sTypeLine = sTypeLine + " — " + this.sDiscoveryDescription;
            }
            oTypeLabel.Text = sTypeLine;

            Label oMessageLabel = Globals.FindControl(oCardPanel.Controls, "DiscoveryMessageLabel") as Label;
            if (oMessageLabel == null)
            {
                oMessageLabel = new Label();
                oMessageLabel.Name = "DiscoveryMessageLabel";
                oMessageLabel.Font = new System.Drawing.Font("Segoe UI", 9.5F);
                oMessageLabel.TextAlign = ContentAlignment.MiddleCenter;
                oMessageLabel.Location = new Point(0, 96);
                oMessageLabel.Size = new Size(nDiscoveryCardWidth, 30);
                oCardPanel.Controls.Add(oMessageLabel);
            }

            FlowLayoutPanel oFlow = Globals.FindControl(oCardPanel.Controls, "DiscoveryButtonsFlow") as FlowLayoutPanel;
            if (oFlow == null)
            {
                oFlow = new FlowLayoutPanel();
                oFlow.Name = "DiscoveryButtonsFlow";
                oFlow.FlowDirection = FlowDirection.LeftToRight;
                oFlow.WrapContents = true;
                oFlow.AutoSize = false;
                oFlow.Location = new Point(0, 132);
                oFlow.Size = new Size(nDiscoveryCardWidth, 40);
                oCardPanel.Controls.Add(oFlow);
            }
            // Old buttons are removed and the padding reset, so centring starts from zero.
            oFlow.Controls.Clear();
            oFlow.Padding = new Padding(0);

            FlowLayoutPanel oSuggFlow = Globals.FindControl(oCardPanel.Controls, "DiscoverySuggestionsFlow") as FlowLayoutPanel;
            if (oSuggFlow == null)
            {
                oSuggFlow = new FlowLayoutPanel();
                oSuggFlow.Name = "DiscoverySuggestionsFlow";
                oSuggFlow.FlowDirection = FlowDirection.LeftToRight;
                oSuggFlow.WrapContents = true;
                oSuggFlow.AutoSize = false;
                oSuggFlow.Location = new Point(0, 180);
                oSuggFlow.Size = new Size(nDiscoveryCardWidth, 50);
                oCardPanel.Controls.Add(oSuggFlow);
            }
            oSuggFlow.Controls.Clear();
            oSuggFlow.Padding = new Padding(0);
            // Suggestions stay hidden until a preset search finishes.
            oSuggFlow.Visible = false;

            // Records exist but the filter hides them all: the panel offers clearing filters and,
            // when presets exist, a suggestion search.
            if (this.bDiscoveryHasAnyRecordsUnfiltered)
            {
                oMessageLabel.Text = "Your current filter doesn't match any records.";

                Button oClearFiltersButton = new Button();
                oClearFiltersButton.AutoSize = true;
                oClearFiltersButton.Text = "Clear all filters";
                oClearFiltersButton.Margin = new Padding(4);
                oClearFiltersButton.Click += new EventHandler(DiscoveryClearFiltersButton_Click);
                oFlow.Controls.Add(oClearFiltersButton);

                if (this.bDiscoveryHasPresets)
                {
                    Button oSuggestButton = new Button();
                    oSuggestButton.Name = "DiscoverySuggestButton";
                    oSuggestButton.AutoSize = true;
                    oSuggestButton.Text = "Suggest a filter";
                    oSuggestButton.Margin = new Padding(4);
                    oSuggestButton.Click += new EventHandler(DiscoverySuggestFilterButton_Click);
                    oFlow.Controls.Add(oSuggestButton);
                }
            }
            else
            {
                // No records at all: the panel offers adding the first one.
                oMessageLabel.Text = "No " + this.sDiscoveryLabel + " yet.";

                Button oAddButton = new Button();
                oAddButton.AutoSize = true;
                oAddButton.Text = "+  Add " + this.sDiscoveryLabel;
                oAddButton.Margin = new Padding(4);
                oAddButton.BackColor = Color.FromArgb(22, 163, 74);
                oAddButton.ForeColor = Color.White;
                oAddButton.FlatStyle = FlatStyle.Flat;
                oAddButton.FlatAppearance.BorderSize = 0;
                oAddButton.Click += new EventHandler(DiscoveryAddRecordButton_Click);
                oFlow.Controls.Add(oAddButton);
            }

            // The buttons are centred inside their row, then the card inside the panel.
            CenterFlowPanelContent(oFlow);
            CenterDiscoveryCard(Panel, oCardPanel);
        }

        /// <summary>
        /// Centres a single row of controls by setting the left padding to half the free width.
        /// E.g. buttons 100 and 120 wide, each with margins 4+4, take 236 of 480 pixels, so the
        /// padding is (480-236)/2 = 122; content wider than the row gives 0.
        /// </summary>
        private void CenterFlowPanelContent(FlowLayoutPanel Flow)
        {
            int nContentWidth = 0;
            foreach (Control oChild in Flow.Controls)
            {
                if (oChild.Visible)
                {
                    nContentWidth = nContentWidth + oChild.Width + oChild.Margin.Left + oChild.Margin.Right;
                }
            }
            int nSideMargin = Math.Max(0, (Flow.Width - nContentWidth) / 2);
            Flow.Padding = new Padding(nSideMargin, Flow.Padding.Top, 0, Flow.Padding.Bottom);
        }

        /// <summary>
        /// Looks for a named control in the card and then one level deeper, such as a button inside
        /// a button row; null if the panel or card is missing.
        /// </summary>
        private Control FindDiscoveryControl(string sName)
        {
            Panel oPanel = Globals.FindControl(this.Controls, "RecordsetDiscoveryPanel") as Panel;
            if (oPanel == null)
            {
                return null;
            }
            Panel oCardPanel = Globals.FindControl(oPanel.Controls, "DiscoveryCardPanel") as Panel;
            if (oCardPanel == null)
            {
                return null;
            }

            Control oDirect = Globals.FindControl(oCardPanel.Controls, sName);
            if (oDirect != null)
            {
                return oDirect;
            }

            // Fall back to one level of nesting (e.g. buttons inside flow panels).
            foreach (Control oChild in oCardPanel.Controls)
            {
                if (oChild.Controls.Count > 0)
                {
                    Control oNested = Globals.FindControl(oChild.Controls, sName);
                    if (oNested != null)
                    {
                        return oNested;
                    }
                }
            }
            return null;
        }

        private void DiscoveryClearFiltersButton_Click(object sender, EventArgs e)
        {
            // Clears every filter of the view through the base class.
            this.ClearFilters();
        }

        private void DiscoveryAddRecordButton_Click(object sender, EventArgs e)
        {
            // Without a recordset, the editor opens for TaskSet.
            Type oRecordType = typeof(TaskSet);
            if (this.Recordset != null)
            {
                oRecordType = this.Recordset.GetType();
            }
            this.Form1.OpenRecordsetEditorByType(oRecordType);

            // Draw attention to the toolbar's new-content button.
            NewContentButton.StartContinuousGlow(new TimeSpan(0, 0, 3));
        }

        /// <summary>
        /// Starts a preset search unless one is already running; the button is disabled and shows
        /// "Thinking..." until RenderDiscoverySuggestions hides it.
        /// </summary>
        private void DiscoverySuggestFilterButton_Click(object sender, EventArgs e)
        {
            if (this.DiscoveryPresetBackgroundWorker.IsBusy)
            {
                return;
            }
            Button oSuggestButton = sender as Button;
            if (oSuggestButton != null)
            {
                oSuggestButton.Enabled = false;
                oSuggestButton.Text = "Thinking...";
            }
            // Records the current build, so a search that finishes after a rebuild is ignored.
            this.nDiscoveryPresetGeneration = this.nDiscoveryGeneration;
            this.DiscoveryPresetBackgroundWorker.RunWorkerAsync();
        }

        private void DiscoveryPresetBackgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            System.Type oRecordType = this.Recordset != null ? this.Recordset.GetType() : null;
            // Runs on the worker thread and asks for up to 3 filter presets that show records; the
            // list becomes e.Result.
            e.Result = GridDiscovery.FindWorkingFilterPresets(
                oRecordType, Program.GlobalVars, this.sContentDescription, 3);
        }

        /// <summary>
        /// Runs on the UI thread and renders the result only if the form is open and no rebuild
        /// happened since the search started.
        /// </summary>
        private void DiscoveryPresetBackgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (this.bFormClosing)
            {
                return;
            }
            // A stale result is dropped without touching the controls; a later build has its own
            // panel state.
            if (this.nDiscoveryPresetGeneration != this.nDiscoveryGeneration)
            {
                return;
            }
            // A result of another type, or a failed search, becomes null here and is shown as "no
            // filter found".
            List<GridDiscoverySuggestion> oSuggestions = e.Result as List<GridDiscoverySuggestion>;
            this.RenderDiscoverySuggestions(oSuggestions);
        }

        /// <summary>
        /// Replaces the suggest button with a row of preset buttons, or a note when none was found,
        /// then centres the row and the card again.
        /// </summary>
        private void RenderDiscoverySuggestions(List<GridDiscoverySuggestion> Suggestions)
        {
            Control oSuggestButton = FindDiscoveryControl("DiscoverySuggestButton");
            if (oSuggestButton != null)
            {
                oSuggestButton.Visible = false;
            }

            Control oFound = FindDiscoveryControl("DiscoverySuggestionsFlow");
            FlowLayoutPanel oSuggFlow = oFound as FlowLayoutPanel;
            if (oSuggFlow == null)
            {
                return;
            }
            oSuggFlow.Controls.Clear();
            oSuggFlow.Visible = true;

            // Null and empty lists are both shown as a gray note instead of buttons.
            if (Suggestions == null || Suggestions.Count == 0)
            {
                Label oNone = new Label();
                oNone.AutoSize = true;
                oNone.Text = "Couldn't find a filter that shows more records.";
                oNone.ForeColor = Color.Gray;
                oNone.Margin = new Padding(4);
                oSuggFlow.Controls.Add(oNone);
            }
            else
            {
                foreach (GridDiscoverySuggestion oSuggestion in Suggestions)
                {
                    Button oButton = new Button();
                    oButton.AutoSize = true;
                    oButton.Text = oSuggestion.Label;
                    oButton.Margin = new Padding(4);
                    // Each button carries its preset's filter JSON in Tag; the click handler
                    // applies it.
                    oButton.Tag = oSuggestion.FilterJsonString;
                    oButton.Click += new EventHandler(DiscoverySuggestionButton_Click);
                    oSuggFlow.Controls.Add(oButton);
                }
            }

            // Centred again, because the button widths are known only after AutoSize.
            CenterFlowPanelContent(oSuggFlow);

            Panel oOuterPanel = Globals.FindControl(this.Controls, "RecordsetDiscoveryPanel") as Panel;
            Panel oCardPanel = (oOuterPanel != null)
                ? Globals.FindControl(oOuterPanel.Controls, "DiscoveryCardPanel") as Panel
                : null;
            if (oOuterPanel != null && oCardPanel != null)
            {
                CenterDiscoveryCard(oOuterPanel, oCardPanel);
            }
        }

        /// <summary>
        /// Applies a suggested preset: the current filters are cleared and replaced by the preset,
        /// then the labels are updated, the grid rebuilt and the filter saved.
        /// </summary>
        private void DiscoverySuggestionButton_Click(object sender, EventArgs e)
        {
            Button oButton = sender as Button;
            if (oButton == null)
            {
                return;
            }
            string sFilterJson = oButton.Tag as string;
            if (sFilterJson == null)
            {
                return;
            }
            if (this.DisplayOptions == null)
            {
                return;
            }

            // Clearing first makes the preset replace the current filter instead of being added to
            // it.
            this.DisplayOptions.ClearFilters();
            this.DisplayOptions.BuildFilterFromJsonString(sFilterJson);

            this.UpdateFilterLabels();
            // A direct Rebuild with the wait cursor; the filter is saved to the registry after the
            // rebuild has been started.
            this.Rebuild(true);
            this.SaveFilterToReg();
        }

        // Print:
        public override void Print()
        {
            // The dialog result decides: OK stores the chosen page and printer settings on the
            // main form for later prints, then prints the grid.
            DataGridViewPrinter DataGridViewPrinter = new DataGridViewPrinter();
            SetupDataGridViewPrinter(DataGridViewPrinter);

            // Cancelling the dialog prints nothing and leaves the stored settings as they are.
            if (DataGridViewPrinter.DisplayPrintDialog() == DialogResult.OK)
            {
                st.Form1.MainForm.StPageSettings = DataGridViewPrinter.printDocument.DefaultPageSettings;
                st.Form1.MainForm.StPrinterSettings = DataGridViewPrinter.printDocument.PrinterSettings;

                DataGridViewPrinter.PrintNoDisplay(this.DataGridView1);
            }
        }

        /// <summary>
        /// Prints straight away with the page and printer settings stored on the main form, with no
        /// dialog.
        /// </summary>
        public override void QuickPrint()
        {
            DataGridViewPrinter DataGridViewPrinter = new DataGridViewPrinter();
            SetupDataGridViewPrinter(DataGridViewPrinter);

            DataGridViewPrinter.PrintNoDisplay(this.DataGridView1);
        }

        /// <summary>
        /// Same dialog and stored settings as Print, but the grid goes to the preview instead of
        /// the printer.
        /// </summary>
        public override void PrintPreview()
        {
            DataGridViewPrinter DataGridViewPrinter = new DataGridViewPrinter();
            SetupDataGridViewPrinter(DataGridViewPrinter);

            if (DataGridViewPrinter.DisplayPrintDialog() == DialogResult.OK)
            {
                st.Form1.MainForm.StPageSettings = DataGridViewPrinter.printDocument.DefaultPageSettings;
                st.Form1.MainForm.StPrinterSettings = DataGridViewPrinter.printDocument.PrinterSettings;

                DataGridViewPrinter.PrintPreviewNoDisplay(this.DataGridView1);
            }
        }

        /// <summary>
        /// Sets title, filter subtitle, page numbers, proportional columns and a printed-at footer.
        /// It loads the main form's stored page and printer settings, so one dialog's choices carry
        /// over to later prints.
        /// </summary>
        private void SetupDataGridViewPrinter(DataGridViewPrinter DataGridViewPrinter)
        {
            // Print the filters and sorts too:
            string sFilterName = "";
            string sFilterDetails = "";
            string sFilterDetailsHuman = "";
            // Only the readable form of the filter text is printed, as the subtitle.
            GetFilterText(out sFilterName, out sFilterDetails, out sFilterDetailsHuman);

            DataGridViewPrinter.Title = this.Text;
            DataGridViewPrinter.SubTitle = sFilterDetailsHuman;
            DataGridViewPrinter.SubTitleFont = new Font("Tahoma", 10);
            DataGridViewPrinter.SubTitleFormatFlags = StringFormatFlags.LineLimit | StringFormatFlags.NoClip;

            DataGridViewPrinter.PageNumbers = true;
            DataGridViewPrinter.PageNumberInHeader = false;
            // The property name is spelled this way on DataGridViewPrinter.
            DataGridViewPrinter.PorportionalColumns = true;
            DataGridViewPrinter.HeaderCellAlignment = StringAlignment.Near;
            DataGridViewPrinter.Footer = "Printed: " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
            DataGridViewPrinter.FooterFont = new Font("Tahoma", 8);
            DataGridViewPrinter.FooterSpacing = 50;

            DataGridViewPrinter.printDocument.DefaultPageSettings = st.Form1.MainForm.StPageSettings;
            DataGridViewPrinter.printDocument.PrinterSettings = st.Form1.MainForm.StPrinterSettings;

        }

        /// <summary>
        /// Picks the export by substring of the lowercased filter type, checked in this order:
        /// xlsx, csv, docx, html, txt, iif, xml. The first match wins, so a type containing both
        /// "csv" and "txt" is exported as CSV.
        /// </summary>
        public override void Export(string sPathname, string sFilterType)
        {
            string sError = "";
            string sDefaultFilename = "";
            byte[] oContent = null;

            // Each file export writes the grid and its table to the chosen path, then opens the
            // file with the shell's default program.
            if (sFilterType.ToLower().Contains("xlsx"))
            {
                DataGridViewExporter DataGridViewExporter = new DataGridViewExporter();
                DataGridViewExporter.ExportWithSimpleMsExcel(DataGridView1, this.GridDataTable, sPathname);
                System.Diagnostics.Process.Start(sPathname);
                return; // We are done!
            }
            
            if (sFilterType.ToLower().Contains("csv"))
            {
                DataGridViewExporter DataGridViewExporter = new DataGridViewExporter();
                DataGridViewExporter.ExportToValueSeparatedText(DataGridView1, this.GridDataTable, sPathname, ",");
                System.Diagnostics.Process.Start(sPathname);
                return; // We are done!
            }

            if (sFilterType.ToLower().Contains("docx"))
            {
                DataGridViewExporter DataGridViewExporter = new DataGridViewExporter();
                DataGridViewExporter.ExportWithSimpleMsWord(DataGridView1, this.GridDataTable, sPathname);
                System.Diagnostics.Process.Start(sPathname);                
                return; // We are done!
            }

            if (sFilterType.ToLower().Contains("html"))
            {
                DataGridViewExporter DataGridViewExporter = new DataGridViewExporter();
                DataGridViewExporter.ExportToHtml(DataGridView1, this.GridDataTable, sPathname);
                System.Diagnostics.Process.Start(sPathname);
                return; // We are done!
            }

            if (sFilterType.ToLower().Contains("txt"))
            {
                DataGridViewExporter DataGridViewExporter = new DataGridViewExporter();
                DataGridViewExporter.ExportToValueSeparatedText(DataGridView1, this.GridDataTable, sPathname, "\t");
                System.Diagnostics.Process.Start(sPathname);
                return; // We are done!
            }
            
            // IIF export is offered only for time logs (TaskSet) and expenses (ExpenseSet); any
            // other type gets a warning toast shown for 8000 ms.
            if (sFilterType.ToLower().Contains("iif"))
            {
                QuickBooksIIF QuickBooksIIF = new QuickBooksIIF();

                // The record type's name for the warning falls back from plural display name to
                // display name to record name to a fixed text.
                string sWhat = this.Recordset.sDisplayNamePlural;
                if (string.IsNullOrEmpty(sWhat)) {           sWhat = this.Recordset.sDisplayName; }
                if (string.IsNullOrEmpty(sWhat)) { sWhat = this.Recordset.GetName(); }
                if (string.IsNullOrEmpty(sWhat)) { sWhat = "This data type"; }

                if (this.Recordset is TaskSet)
                {
                    QuickBooksIIF.ExportTimelogsToIif(DataGridView1, this.GridDataTable, sPathname);
                    return; // We're done!
                }
                if (this.Recordset is ExpenseSet)
                {
                    QuickBooksIIF.ExportExpensesToIif(DataGridView1, this.GridDataTable, sPathname);
                    return; // We're done!
                }

                StToaster.ShowWarning("Export", sWhat + " cannot be exported to QuickBooks.\r\n\r\nChoose either time logs or expenses.", 8000);
                return;
            }
            
            if (sFilterType.ToLower().Contains("xml"))
            {
                string sWhat = this.Recordset.sDisplayNamePlural;
                if (string.IsNullOrEmpty(sWhat)) { sWhat = this.Recordset.sDisplayName; }
                if (string.IsNullOrEmpty(sWhat)) { sWhat = this.Recordset.GetName(); }
                if (string.IsNullOrEmpty(sWhat)) { sWhat = "This data type"; }

                // XML export is only for ProjectTaskSet. The file is written and opened only when
                // the exporter succeeds, and any error text it returns is shown either way.
                if (this.Recordset is ProjectTaskSet)
                {
                    // XML - Microsoft Project:
                    if((new DataTableExporter(Program.GlobalVars)).ExportWithSimpleMsProject(Program.GlobalVars, this.GridDataTable, out oContent, out sDefaultFilename, out sError))
                    {
                        System.IO.File.WriteAllBytes(sPathname, oContent);
                        System.Diagnostics.Process.Start(sPathname);
                    }
                    if (!string.IsNullOrEmpty(sError))
                    {
                        MessageBox.Show(sError);
                    }
                }
                else
                {
                    StToaster.ShowWarning("Export", sWhat + " cannot be exported to Microsoft Project XML.\r\n\r\nUse Project Tasks only.", 8000);
                    return;
                }
            }

            //
            // Not supported:
            //
            else
            {
                // Reached when no earlier branch matched; -1 is passed as the toast's duration.
                StToaster.ShowWarning("", "Exporting this file type is not supported: " + sFilterType, -1);
            }
        }

        /// <summary>
        /// Builds "&lt;caption&gt; &lt;short date&gt;" with each invalid file or path character
        /// replaced by '-', such as '/' or ':' from a date or caption, then sets the extension.
        /// </summary>
        public override string GetDefaultExportFilename(string sInitialExt)
        {
            // Make up a filename and save the file as a tempfile:        
            string sDate = DateTime.Now.ToShortDateString();
            string sDefaultFilename = this.Text + " " + sDate;

            // Remove bad chars:
            string InvalidFilenameChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            // Both invalid-character sets are joined, and each character is replaced everywhere in
            // the name.
            foreach (char c in InvalidFilenameChars)
            {
                sDefaultFilename = sDefaultFilename.Replace(c.ToString(),"-");
            }

            // Change the extention:
            sDefaultFilename = Path.ChangeExtension(sDefaultFilename, sInitialExt);
            // The name is returned without a folder; the caller supplies the location.
            return sDefaultFilename;
        }

        #region Component Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The grid type used here provides the ArrowKeyOverride, SuppressCellMouseDown and
        /// PostPaintOverlay hooks set in the constructor.
        /// </summary>
        private CysaFenGridView DataGridView1;

        /// <summary>
        /// Cleanup any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer's components; the inline row handlers are disposed in
            // FormClosing instead.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.DataGridView1 = new CysaFenGridView();
            ((System.ComponentModel.ISupportInitialize)(this.DataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // DataGridView1
            // 
            this.DataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.DataGridView1.BackgroundColor = System.Drawing.SystemColors.Control;
            this.DataGridView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.DataGridView1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.DataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.DataGridView1.DefaultCellStyle = dataGridViewCellStyle2;
            this.DataGridView1.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnKeystroke;
            this.DataGridView1.Location = new System.Drawing.Point(0, 35);
            this.DataGridView1.Name = "DataGridView1";
            this.DataGridView1.Size = new System.Drawing.Size(1363, 645);
            this.DataGridView1.TabIndex = 13;
            this.DataGridView1.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.DataGridView1_CellBeginEdit);
            this.DataGridView1.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridView1_CellEndEdit);
            this.DataGridView1.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.DataGridView1_CellFormatting);
            this.DataGridView1.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.DataGridView1_CellPainting);
            this.DataGridView1.CellParsing += new System.Windows.Forms.DataGridViewCellParsingEventHandler(this.DataGridView1_CellParsing);
            this.DataGridView1.ColumnDisplayIndexChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.DataGridView1_ColumnDisplayIndexChanged);
            this.DataGridView1.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.DataGridView1_ColumnHeaderMouseClick);
            this.DataGridView1.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.DataGridView1_ColumnWidthChanged);
            this.DataGridView1.RowHeightInfoNeeded += new System.Windows.Forms.DataGridViewRowHeightInfoNeededEventHandler(this.DataGridView1_RowHeightInfoNeeded);
            this.DataGridView1.RowPostPaint += new System.Windows.Forms.DataGridViewRowPostPaintEventHandler(this.DataGridView1_RowPostPaint);
            this.DataGridView1.CurrentCellDirtyStateChanged += new System.EventHandler(this.DataGridView1_CurrentCellDirtyStateChanged);
            this.DataGridView1.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridView1_CellValueChanged);
            this.DataGridView1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DataGridView1_MouseDown);
            this.DataGridView1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.DataGridView1_MouseMove);
            this.DataGridView1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.DataGridView1_MouseUp);
            this.DataGridView1.DragDrop += new System.Windows.Forms.DragEventHandler(this.DataGridView1_DragDrop);
            this.DataGridView1.DragOver += new System.Windows.Forms.DragEventHandler(this.DataGridView1_DragOver);
            this.DataGridView1.GiveFeedback += new System.Windows.Forms.GiveFeedbackEventHandler(this.DataGridView1_GiveFeedback);
            this.DataGridView1.CellMouseMove += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.DataGridView1_CellMouseMove);
            this.DataGridView1.CellMouseLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridView1_CellMouseLeave);
            this.DataGridView1.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.DataGridView1_DataError);
            this.DataGridView1.KeyUp += new KeyEventHandler(this.DataGridView1_KeyUp);
            this.DataGridView1.Leave += new EventHandler(this.DataGridView1_Leave);
            // 
            // FormRecordsetGridView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1363, 680);
            this.Controls.Add(this.DataGridView1);
            this.Name = "FormRecordsetGridView";
            this.Text = "Grid View";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormRecordsetGridView_FormClosing);
            this.Controls.SetChildIndex(this.DataGridView1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.DataGridView1)).EndInit();
            this.Shown += new EventHandler(FormRecordsetGridView_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
