/*
 * Keeps an overlay strip control sitting over one special grid row and in step with it.
 * OnGridRebuilt finds the row, sizes it from a saved height clamped to limits read from the row's
 * cells, fills the control from the row's JSON and message cells, places it, and starts a timer
 * that refreshes the bars through the poller. Every resize, minimize and restore path writes the
 * new height into the shared DataGridViewHandler before calling UpdateRowHeightInfo. It then
 * recalculates scrollbars, scrolls, repositions and raises RowGeometryChanged. Height and
 * minimized flag are persisted through Globals under value names built per owner, and Dispose
 * stops the timer and detaches the control.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using radata;
using cysafen;

namespace st
{
    /// <summary>
    /// Per-grid coordinator that mediates between FormRecordsetDockContent, the
    /// cysafen.BaseDataSet.ROW_GUID_MINIRESALLOC row in DataGridView, and the
    /// MiniResAllocStripControl overlay. Glue, not business logic — the payload
    /// is built by radata.MiniResAllocRowBuilder.
    /// </summary>
    public class MiniResAllocRowHandler
    {
        /// <summary>
        /// The same interval also resets the control's countdown after each load, so the countdown
        /// matches the timer's cadence.
        /// </summary>
        private const int REFRESH_MS = 600000;    /* 10 minutes */
        /// <summary>
        /// Used when no positive height has been saved, and still clamped to the row's min/max.
        /// </summary>
        private const int DEFAULT_HEIGHT = 168;

        private readonly FormRecordsetDockContent _owner;
        private readonly DataGridView _grid;
        private readonly DataGridViewHandler _dataGridViewHandler;
        /// <summary>
        /// Each tick carries a pair: Item1 is the bars JSON and Item2 a guidance message, or empty
        /// when data can be shown.
        /// </summary>
        private readonly FrozenRowPollRunner<Tuple<string, string>> _poller =
            new FrozenRowPollRunner<Tuple<string, string>>();

        /// <summary>
        /// Created lazily on the first rebuild that finds the row and kept across rebuilds; it is
        /// only hidden when the row disappears.
        /// </summary>
        private MiniResAllocStripControl _control;
        private Timer _pollTimer;
        /// <summary>
        /// Negative means the row is absent; every handler checks this and the row count before
        /// touching the grid.
        /// </summary>
        private int _rowIndex = -1;
        /// <summary>
        /// Overwritten from the row's cells in ApplyRowHeightAndColors on every rebuild that finds
        /// the row.
        /// </summary>
        private int _minHeight = 120;
        private int _maxHeight = 400;
        /// <summary>
        /// Guards the anonymous grid handlers in EnsureWired, which cannot be detached, so they are
        /// added only once.
        /// </summary>
        private bool _wired;
        /// <summary>
        /// True only when the display options are RecordsetGridDisplayOptions with
        /// MiniResAllocPosition equal to 2; it selects the bottom-anchored branch when resizing.
        /// </summary>
        private bool _bottomPosition;

        /// <summary>
        /// Raised after any change to the row's height or the overlay's placement.
        /// </summary>
        public event EventHandler RowGeometryChanged;

        public MiniResAllocRowHandler(FormRecordsetDockContent owner,
                                      DataGridView grid,
                                      DataGridViewHandler dataGridViewHandler)
        {
            _owner = owner;
            _grid = grid;
            _dataGridViewHandler = dataGridViewHandler;
        }

        /// <summary>
        /// Order matters: the control must exist before ApplyRowHeightAndColors configures it, and
        /// the saved minimized state is applied after the normal height so it overrides it. Bars
        /// load from the row's own cells, so data shows before the first tick.
        /// </summary>
        public void OnGridRebuilt()
        {
            _rowIndex = FrozenRowHandlerGeometry.FindRowIndex(_grid, BaseDataSet.ROW_GUID_MINIRESALLOC);
            if (_rowIndex < 0)
            {
                // Row gone: stop polling and hide the overlay, but keep the control for a later
                // rebuild.
                StopPolling();
                if (_control != null) _control.Visible = false;
                return;
            }

            EnsureWired();
            EnsureControlCreated();

            DataGridViewRow row = _grid.Rows[_rowIndex];
            ApplyRowHeightAndColors(row);
            ApplyMinimizedStateIfPersisted();

            // A null or non-string cell value yields null here, which is passed straight to
            // ParseBarsJson.
            string json = row.Cells[BaseDataSet.COL_RESALLOC].Value as string;
            string message = row.Cells[BaseDataSet.COL_RESALLOCMSG].Value as string;
            _control.SetBars(MiniResAllocBar.ParseBarsJson(json), message);
            _control.ResetCountdown(REFRESH_MS);
            _control.Visible = true;
            Reposition();
            RowGeometryChanged?.Invoke(this, EventArgs.Empty);

            // The timer is started only when none is running, so repeated rebuilds do not restart
            // the polling cadence.
            if (_pollTimer == null) StartPolling();
        }

        /// <summary>
        /// Unhooks each handler attached in EnsureControlCreated before disposing. Once _control is
        /// null, Reposition returns early, so the grid events wired in EnsureWired no longer move
        /// anything.
        /// </summary>
        public void Dispose()
        {
            StopPolling();

            if (_control != null)
            {
                _control.BarClicked -= Control_BarClicked;
                _control.BarDoubleClicked -= Control_BarDoubleClicked;
                _control.FullChartClicked -= Control_FullChartClicked;
                _control.RowHeightChanging -= Control_RowHeightChanging;
                _control.RowResizeFinished -= Control_RowResizeFinished;
                _control.RowResizeAborted -= Control_RowResizeAborted;
                _control.MinimizeClicked -= Control_MinimizeClicked;
                _control.RestoreClicked -= Control_RestoreClicked;
                _control.CloseClicked -= Control_CloseClicked;
                _control.Parent?.Controls.Remove(_control);
                _control.Dispose();
                _control = null;
            }
        }

        private void EnsureControlCreated()
        {
            if (_control != null) return;
            // Starts hidden; it is made visible only after bars are set or bounds are computed.
            _control = new MiniResAllocStripControl { Visible = false };
            _control.BarClicked += Control_BarClicked;
            _control.BarDoubleClicked += Control_BarDoubleClicked;
            _control.FullChartClicked += Control_FullChartClicked;
            _control.RowHeightChanging += Control_RowHeightChanging;
            _control.RowResizeFinished += Control_RowResizeFinished;
            _control.RowResizeAborted += Control_RowResizeAborted;
            _control.MinimizeClicked += Control_MinimizeClicked;
            _control.RestoreClicked += Control_RestoreClicked;
            _control.CloseClicked += Control_CloseClicked;
            // Added to the grid's parent rather than the grid so it floats over the row;
            // _grid.Parent must be non-null here.
            _grid.Parent.Controls.Add(_control);
            _control.BringToFront();
        }

        private void EnsureWired()
        {
            if (_wired) return;
            _wired = true;
            _grid.Scroll += (s, e) => Reposition();
            _grid.SizeChanged += (s, e) => Reposition();
            _grid.ColumnWidthChanged += (s, e) => Reposition();
        }

        private void ApplyRowHeightAndColors(DataGridViewRow row)
        {
            // Pattern match: any other options type, or null, leaves the strip in its normal,
            // non-bottom mode.
            _bottomPosition = _owner.DisplayOptions is RecordsetGridDisplayOptions opts
                              && opts.MiniResAllocPosition == 2;

            // The third argument is the fallback passed to ReadIntCell, matching the field
            // defaults.
            _minHeight = FrozenRowHandlerGeometry.ReadIntCell(row, BaseDataSet.COL_ROWMINHEIGHT, 120);
            _maxHeight = FrozenRowHandlerGeometry.ReadIntCell(row, BaseDataSet.COL_ROWMAXHEIGHT, 400);
            int realHeight = ComputeRealHeight();
            // The handler's height is set before UpdateRowHeightInfo, so the row is re-measured
            // against the new value.
            _dataGridViewHandler.MiniResAllocRowHeight = realHeight;
            _grid.UpdateRowHeightInfo(row.Index, true);
            FrozenRowHandlerGeometry.ForceScrollBarRecalc(_grid);
            FrozenRowHandlerGeometry.ScrollToRevealBottomRow(_grid, _rowIndex, _bottomPosition);

            // Selection colors equal the normal ones, so selecting the row does not change how it
            // looks behind the overlay.
            row.ReadOnly = true;
            row.DefaultCellStyle.BackColor = FrozenRowColors.BG;
            row.DefaultCellStyle.SelectionBackColor = FrozenRowColors.BG;
            row.DefaultCellStyle.ForeColor = FrozenRowColors.TEXT;
            row.DefaultCellStyle.SelectionForeColor = FrozenRowColors.TEXT;

            _control.ConfigureResize(_bottomPosition, _minHeight, _maxHeight);
        }

        /// <summary>
        /// Clamps the saved or default height. Example: min 120, max 400, nothing saved → 168.
        /// Saved 500 → 400. If min exceeds max, min wins: min 300, max 200 → 300.
        /// </summary>
        private int ComputeRealHeight()
        {
            int savedHeight = Globals.GetRegKeyAsInt(RegKeyName(), RegValueName());
            int desired = savedHeight > 0 ? savedHeight : DEFAULT_HEIGHT;
            return Math.Max(_minHeight, Math.Min(_maxHeight, desired));
        }

        /// <summary>
        /// Skips when there is no control, no valid row or no parent. Empty bounds hide the
        /// overlay, and BringToFront keeps it above sibling controls.
        /// </summary>
        public void Reposition()
        {
            if (_control == null || _rowIndex < 0 || _rowIndex >= _grid.Rows.Count || _grid.Parent == null) return;
            Rectangle bounds = FrozenRowHandlerGeometry.ComputeOverlayBounds(
                _grid, _grid.Parent, _rowIndex, _dataGridViewHandler.MiniResAllocRowHeight, _bottomPosition);
            if (bounds.IsEmpty)
            {
                _control.Visible = false;
                return;
            }
            _control.Bounds = bounds;
            _control.Visible = true;
            _control.BringToFront();
        }

        private string RegKeyName() => "FenmeNex\\Prefs\\MiniResAlloc";
        /// <summary>
        /// Combining the owner's content description with the row GUID gives each grid view its own
        /// height and minimized values.
        /// </summary>
        private string RegValueName() => _owner.sContentDescription + "_" + BaseDataSet.ROW_GUID_MINIRESALLOC + "_Height";
        private string RegMinimizedValueName() => _owner.sContentDescription + "_" + BaseDataSet.ROW_GUID_MINIRESALLOC + "_Minimized";

        private void StartPolling()
        {
            // A Windows Forms timer raises Tick on the UI thread, so the handlers can touch the
            // control directly.
            _pollTimer = new Timer { Interval = REFRESH_MS };
            _pollTimer.Tick += PollTimer_Tick;
            _pollTimer.Start();
        }

        private void StopPolling()
        {
            if (_pollTimer == null) return;
            _pollTimer.Stop();
            _pollTimer.Tick -= PollTimer_Tick;
            _pollTimer.Dispose();
            _pollTimer = null;
        }

        /// <summary>
        /// Does nothing unless the options are RecordsetGridDisplayOptions and the control exists.
        /// </summary>
        private void PollTimer_Tick(object sender, EventArgs e)
        {
            RecordsetGridDisplayOptions opts = _owner.DisplayOptions as RecordsetGridDisplayOptions;
            if (opts == null || _control == null) return;

            _poller.Tick(_control,
                () =>
                {
                    // The builder works on a new GlobalVars constructed from the program's
                    // instance. When data cannot be rendered, the bars are "[]" and the message
                    // carries guidance.
                    GlobalVars myGlobalVarsCopy = new GlobalVars(st.Program.GlobalVars);
                    if (!MiniResAllocRowBuilder.CanRenderData(opts, myGlobalVarsCopy))
                    {
                        return Tuple.Create("[]", MiniResAllocRowBuilder.BuildGuidanceMessage(opts, myGlobalVarsCopy));
                    }
                    return Tuple.Create(MiniResAllocRowBuilder.BuildPayloadJson(opts, myGlobalVarsCopy), "");
                },
                jsonPair =>
                {
                    // The row may have vanished since the tick began, so this is checked again
                    // before updating the control.
                    if (_rowIndex < 0) return;
                    _control.SetBars(MiniResAllocBar.ParseBarsJson(jsonPair.Item1), jsonPair.Item2);
                    _control.ResetCountdown(REFRESH_MS);
                });
        }

        private void Control_BarClicked(object sender, MiniResAllocStripControl.BarEventArgs e)
        {
            MiniResAllocBar bar = e.Bar;
            if (string.IsNullOrEmpty(bar.RecordIds)) return;
            // Example: "12,15,20" gives 3, so the toast reads "3 records - {hours}h", a blank
            // line, and then the double-click hint.
            int count = bar.RecordIds.Split(',').Length;
            string label = count == 1 ? "record" : "records";
            string msg = count.ToString() +
                         $" {label} - {bar.AllocatedHours}h\r\n" +
                         "\r\n" +
                         $"double-click to view";
            StToaster.Show("", msg, StToastPriority.Info, -1);
        }

        private void Control_BarDoubleClicked(object sender, MiniResAllocStripControl.BarEventArgs e)
        {
            MiniResAllocBar bar = e.Bar;
            if (string.IsNullOrEmpty(bar.RecordIds)) return;

            // Empty parts, as from "4,7,", are dropped; if none remain, no grid is opened.
            ArrayList ids = new ArrayList();
            foreach (string part in bar.RecordIds.Split(','))
            {
                if (!string.IsNullOrEmpty(part)) ids.Add(part);
            }
            if (ids.Count == 0) return;

            // A fresh upper-cased GUID prefixed with the content type makes each opened grid's
            // dock identifier distinct, so repeated double-clicks open separate views.
            string randomGuid = Guid.NewGuid().ToString().ToUpper();
            string randomGuidWithContentType = BaseDataSet.CONTENTTYPE.SPECIFICRECORDSGRID.ToString() + "-" + randomGuid;

            RecordsetGridDisplayOptions myOpts = new RecordsetGridDisplayOptions(st.Program.GlobalVars);
            ProjectTaskSet myProjectTaskSet = new ProjectTaskSet(st.Program.GlobalVars);
            myProjectTaskSet.QueryByIds(ids);
            // The label uses the number of records the query returned, which can differ from the
            // number of ids sent.
            myOpts.SetSpecialPurposeFilter("Specific records (" + myProjectTaskSet.GetNumRecords() + ")");
            _owner.Form1.AddNewGridViewToDock(myProjectTaskSet, myOpts, "Project Tasks", randomGuidWithContentType);
        }

        private void Control_FullChartClicked(object sender, EventArgs e)
        {
            _owner.Form1.ShowResourceAllocationBarView();
        }

        /// <summary>
        /// Runs during a drag and does not persist anything. When bottom-anchored, the grid scrolls
        /// and the control's top is the grid's client height minus the new height, mapped grid →
        /// screen → parent. Example: client height 500 and new height 200 give y 300 in grid
        /// coordinates.
        /// </summary>
        private void Control_RowHeightChanging(object sender, int newHeightPx)
        {
            if (_rowIndex < 0 || _rowIndex >= _grid.Rows.Count || _control == null) return;
            _dataGridViewHandler.MiniResAllocRowHeight = newHeightPx;
            _grid.UpdateRowHeightInfo(_rowIndex, true);
            if (_bottomPosition)
            {
                FrozenRowHandlerGeometry.ScrollToRevealBottomRow(_grid, _rowIndex, _bottomPosition);
                Point labelPosition = new Point(0, _grid.ClientSize.Height - newHeightPx);
                Point labelPositionInBigFormCoords = _grid.Parent.PointToClient(_grid.PointToScreen(labelPosition));
                _control.Top = labelPositionInBigFormCoords.Y;
            }
            _control.Height = newHeightPx;
            _grid.Invalidate();
            RowGeometryChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Control_RowResizeFinished(object sender, EventArgs e)
        {
            if (_rowIndex < 0 || _rowIndex >= _grid.Rows.Count || _control == null) return;
            // Stores the control's final height, which ComputeRealHeight reads on later rebuilds
            // and restores.
            Globals.SetRegKey(RegKeyName(), RegValueName(), _control.Height);
            FrozenRowHandlerGeometry.ForceScrollBarRecalc(_grid);
            FrozenRowHandlerGeometry.ScrollToRevealBottomRow(_grid, _rowIndex, _bottomPosition);
            Reposition();
            RowGeometryChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Nothing is saved here; scrollbars and overlay are realigned.
        /// </summary>
        private void Control_RowResizeAborted(object sender, EventArgs e)
        {
            if (_rowIndex < 0 || _rowIndex >= _grid.Rows.Count || _control == null) return;
            FrozenRowHandlerGeometry.ForceScrollBarRecalc(_grid);
            FrozenRowHandlerGeometry.ScrollToRevealBottomRow(_grid, _rowIndex, _bottomPosition);
            Reposition();
            RowGeometryChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Collapses to a fixed 24 px and stores flag 1 for the next rebuild; the saved height
        /// value is untouched, so restore returns to it.
        /// </summary>
        private void Control_MinimizeClicked(object sender, EventArgs e)
        {
            if (_rowIndex < 0 || _rowIndex >= _grid.Rows.Count || _control == null) return;
            _dataGridViewHandler.MiniResAllocRowHeight = 24;
            _grid.UpdateRowHeightInfo(_rowIndex, true);
            _control.SetMinimized(true);
            Globals.SetRegKey(RegKeyName(), RegMinimizedValueName(), 1);
            FrozenRowHandlerGeometry.ForceScrollBarRecalc(_grid);
            FrozenRowHandlerGeometry.ScrollToRevealBottomRow(_grid, _rowIndex, _bottomPosition);
            Reposition();
            RowGeometryChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Control_RestoreClicked(object sender, EventArgs e)
        {
            if (_rowIndex < 0 || _rowIndex >= _grid.Rows.Count || _control == null) return;
            // Recomputed from the saved height and current limits rather than any value remembered
            // before minimizing.
            int realHeight = ComputeRealHeight();
            _dataGridViewHandler.MiniResAllocRowHeight = realHeight;
            _grid.UpdateRowHeightInfo(_rowIndex, true);
            _control.SetMinimized(false);
            Globals.SetRegKey(RegKeyName(), RegMinimizedValueName(), 0);
            FrozenRowHandlerGeometry.ForceScrollBarRecalc(_grid);
            FrozenRowHandlerGeometry.ScrollToRevealBottomRow(_grid, _rowIndex, _bottomPosition);
            Reposition();
            RowGeometryChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ApplyMinimizedStateIfPersisted()
        {
            // Any nonzero stored value counts as minimized.
            if (Globals.GetRegKeyAsInt(RegKeyName(), RegMinimizedValueName()) == 0) return;
            _dataGridViewHandler.MiniResAllocRowHeight = 24;
            _grid.UpdateRowHeightInfo(_rowIndex, true);
            _control.SetMinimized(true);
        }

        /// <summary>
        /// Does not remove the control itself; it sets the "Mini resource allocation" option to 0.
        /// It does nothing when the options are of another type.
        /// </summary>
        private void Control_CloseClicked(object sender, EventArgs e)
        {
            RecordsetGridDisplayOptions opts = _owner.DisplayOptions as RecordsetGridDisplayOptions;
            if (opts == null) return;
            opts.SetPropertyObjectValue("Mini resource allocation", 0);
        }
    }
}
