/*
 * Keeps an overlay control lined up with a special grid row that lists clocked-in and
 * not-clocked-in users. Each grid rebuild calls OnGridRebuilt, which finds the row by its GUID,
 * hooks grid events and creates the control once, then sets the row height from a stored
 * preference clamped to the row's own min/max cells. It then loads both user lists from the row's
 * JSON cells, positions the overlay and starts a poll timer. Resize, minimize and restore events
 * from the control write the height through DataGridViewHandler.ClockedInOutRowHeight, refresh the
 * grid's row-height info, persist to the registry and reposition. _rowIndex and _bottomPosition
 * are shared by every handler, and Dispose releases the timer and the control.
 */
namespace st
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using cysafen;

    /// <summary>
    /// Manages the per-DockContent clocked-in/out mini panel: it lives as a frozen row
    /// in the grid, an overlay control is positioned over its band, and a
    /// poll timer keeps its user lists fresh while the row is visible.
    /// </summary>
    public class ClockedInOutRowHandler
    {
        // Row band colors: a dark slate background with light text.
        private static readonly Color CLOCKEDINOUT_BG = Color.FromArgb(52, 60, 74);
        private static readonly Color CLOCKEDINOUT_TEXT = Color.FromArgb(244, 246, 248);
        private const int REFRESH_MS = 300000; // 5 minutes
        /// <summary>
        /// Fallback used when no positive height is stored; ComputeRealHeight still clamps it, so
        /// with the default bounds 120..400 it comes out as 160 unchanged.
        /// </summary>
        private const int DEFAULT_HEIGHT = 160;

        private readonly FormRecordsetDockContent _owner;
        private readonly DataGridView _grid;
        private readonly DataGridViewHandler _dataGridViewHandler;
        /// <summary>
        /// Each poll tick hands this runner the control, a fetch delegate returning the two JSON
        /// strings, and an apply delegate that receives that pair.
        /// </summary>
        private readonly FrozenRowPollRunner<Tuple<string, string>> _poller = new FrozenRowPollRunner<Tuple<string, string>>();
        private ClockedInOutStripControl _control;
        private Timer _pollTimer;
        /// <summary>
        /// -1 means the row was not found on the last rebuild; the handlers check it, and the upper
        /// bound, before touching grid rows.
        /// </summary>
        private int _rowIndex = -1;
        /// <summary>
        /// Defaults only; ApplyRowHeightAndColors overwrites both from the row's min/max cells on
        /// each rebuild.
        /// </summary>
        private int _minHeight = 120;
        private int _maxHeight = 400;
        /// <summary>
        /// Set by EnsureWired so the grid event lambdas are attached only once across repeated
        /// rebuilds.
        /// </summary>
        private bool _wired;
        // Pin the panel to the bottom of the grid's client area instead of tracking the
        // row's actual grid position. Read from
        // RecordsetGridDisplayOptions.ClockedInOutPosition (2 = bottom) at each OnGridRebuilt.
        private bool _bottomPosition;

        /// <summary>
        /// Raised after the panel's on-screen geometry changes.
        /// </summary>
        public event EventHandler RowGeometryChanged;

        /// <summary>Constructs a new ClockedInOut row handler bound to the supplied owner, grid, and grid handler.</summary>
        public ClockedInOutRowHandler(FormRecordsetDockContent owner, DataGridView grid, DataGridViewHandler dataGridViewHandler)
        {
            _owner = owner;
            _grid = grid;
            _dataGridViewHandler = dataGridViewHandler;
        }

        /// <summary>
        /// Called by FormRecordsetDockContent.OnGridRebuilt every time the grid is refreshed.
        /// Locates the clockedinout row (if present) and toggles overlay visibility accordingly.
        /// </summary>
        public void OnGridRebuilt()
        {
            _rowIndex = FrozenRowHandlerGeometry.FindRowIndex(_grid, BaseDataSet.ROW_GUID_CLOCKEDINOUT);
            // When the row is absent, the timer stops and the control is hidden but kept, so a
            // later rebuild that brings the row back reuses it.
            if (_rowIndex < 0)
            {
                StopPolling();
                if (_control != null)
                {
                    _control.Visible = false;
                }
                return;
            }

            // Order matters: ApplyRowHeightAndColors calls _control.ConfigureResize and
            // ApplyMinimizedStateIfPersisted calls _control.SetMinimized, so the control must
            // exist first.
            EnsureWired();
            EnsureControlCreated();

            DataGridViewRow row = _grid.Rows[_rowIndex];
            ApplyRowHeightAndColors(row);
            // Runs after the height is computed so a persisted minimized flag overrides it with
            // the 24 px band.
            ApplyMinimizedStateIfPersisted();

            // A cell value that is not a string becomes null through the as cast and is passed
            // that way to ParseUsersJson.
            string sClockedIn = row.Cells[BaseDataSet.COL_CLOCKEDIN].Value as string;
            string sNotClockedIn = row.Cells[BaseDataSet.COL_NOTCLOCKEDIN].Value as string;
            _control.SetUsers(ClockedInOutUser.ParseUsersJson(sClockedIn), ClockedInOutUser.ParseUsersJson(sNotClockedIn));
            _control.Visible = true;
            Reposition();
            RowGeometryChanged?.Invoke(this, EventArgs.Empty);

            // Only the first rebuild with the row present starts the timer; later rebuilds keep
            // the running timer, so its interval is not restarted.
            if (_pollTimer == null)
            {
                StartPolling();
            }
        }

        /// <summary>
        /// Stops the polling timer, detaches the overlay control's event handlers,
        /// and removes and disposes the overlay control.
        /// </summary>
        public void Dispose()
        {
            StopPolling();
            if (_control != null)
            {
                _control.UserClicked -= Control_UserClicked;
                _control.EmployeeStatusClicked -= Control_EmployeeStatusClicked;
                _control.RowHeightChanging -= Control_RowHeightChanging;
                _control.RowResizeFinished -= Control_RowResizeFinished;
                _control.RowResizeAborted -= Control_RowResizeAborted;
                _control.MinimizeClicked -= Control_MinimizeClicked;
                _control.RestoreClicked -= Control_RestoreClicked;
                _control.CloseClicked -= Control_CloseClicked;
                // The control is removed from whichever parent holds it before disposal; the null
                // check covers a control that was never parented.
                _control.Parent?.Controls.Remove(_control);
                _control.Dispose();
                _control = null;
            }
        }

        private void EnsureControlCreated()
        {
            if (_control != null)
            {
                return;
            }

            // Created hidden; OnGridRebuilt and Reposition show it only after the user lists and
            // bounds are known.
            _control = new ClockedInOutStripControl { Visible = false };
            _control.UserClicked += Control_UserClicked;
            _control.EmployeeStatusClicked += Control_EmployeeStatusClicked;
            _control.RowHeightChanging += Control_RowHeightChanging;
            _control.RowResizeFinished += Control_RowResizeFinished;
            _control.RowResizeAborted += Control_RowResizeAborted;
            _control.MinimizeClicked += Control_MinimizeClicked;
            _control.RestoreClicked += Control_RestoreClicked;
            _control.CloseClicked += Control_CloseClicked;

            // Added to the grid's parent rather than the grid so it can sit over the grid's row
            // band; BringToFront raises it above the grid in z-order.
            _grid.Parent.Controls.Add(_control);
            _control.BringToFront();
        }

        private void EnsureWired()
        {
            if (_wired)
            {
                return;
            }
            _wired = true;

            // Scrolling, resizing and column width changes each move or resize the row band, so
            // each one re-runs Reposition.
            _grid.Scroll += (s, e) => Reposition();
            _grid.SizeChanged += (s, e) => Reposition();
            _grid.ColumnWidthChanged += (s, e) => Reposition();
        }

        private void ApplyRowHeightAndColors(DataGridViewRow row)
        {
            RecordsetGridDisplayOptions opts = _owner.DisplayOptions as RecordsetGridDisplayOptions;
            // A missing or different options type gives false, so the overlay tracks the row's
            // position in the grid.
            _bottomPosition = opts?.ClockedInOutPosition == 2;
            // Bounds are read before ComputeRealHeight, which clamps against them.
            _minHeight = FrozenRowHandlerGeometry.ReadIntCell(row, BaseDataSet.COL_ROWMINHEIGHT, 120);
            _maxHeight = FrozenRowHandlerGeometry.ReadIntCell(row, BaseDataSet.COL_ROWMAXHEIGHT, 400);

            int nHeight = ComputeRealHeight();
            // The height lives on the grid handler, not the row; UpdateRowHeightInfo with true
            // refreshes height info from this row to the end, so rows below shift too.
            _dataGridViewHandler.ClockedInOutRowHeight = nHeight;
            _grid.UpdateRowHeightInfo(row.Index, true);
            FrozenRowHandlerGeometry.ForceScrollBarRecalc(_grid);
            FrozenRowHandlerGeometry.ScrollToRevealBottomRow(_grid, _rowIndex, _bottomPosition);

            // Selection colors match the normal ones so selecting the row does not change its
            // look.
            row.ReadOnly = true;
            row.DefaultCellStyle.BackColor = CLOCKEDINOUT_BG;
            row.DefaultCellStyle.SelectionBackColor = CLOCKEDINOUT_BG;
            row.DefaultCellStyle.ForeColor = CLOCKEDINOUT_TEXT;
            row.DefaultCellStyle.SelectionForeColor = CLOCKEDINOUT_TEXT;

            // Hands the resize grip the pin mode and the same min/max used for clamping.
            _control.ConfigureResize(_bottomPosition, _minHeight, _maxHeight);
        }

        /// <summary>Returns the grid-band height for the clocked-in/out panel within the configured min/max range.</summary>
        private int ComputeRealHeight()
        {
            // Example: a stored 500 with max 400 gives 400; a stored 0 falls back to 160, which
            // stays 160 within 120..400. If min exceeds max, Math.Max returns min.
            int nReg = Globals.GetRegKeyAsInt(RegKeyName(), RegValueName());
            int nDesired = nReg > 0 ? nReg : DEFAULT_HEIGHT;
            return Math.Max(_minHeight, Math.Min(_maxHeight, nDesired));
        }

        private string RegKeyName() => @"FenmeNex\Prefs\ClockedInOut";
        /// <summary>
        /// Combining the content description with the row GUID gives each dock content its own
        /// height and minimized values.
        /// </summary>
        private string RegValueName() => _owner.sContentDescription + "_" + BaseDataSet.ROW_GUID_CLOCKEDINOUT + "_Height";
        private string RegMinimizedValueName() => _owner.sContentDescription + "_" + BaseDataSet.ROW_GUID_CLOCKEDINOUT + "_Minimized";

        /// <summary>Repositions the overlay panel relative to the grid; safe to call repeatedly.</summary>
        public void Reposition()
        {
            // Skips when the control is not created, the row is absent, the index is stale after
            // the row count dropped, or the grid has no parent to map into.
            if (_control == null || _rowIndex < 0 || _rowIndex >= _grid.Rows.Count
                || _grid.Parent == null)
            {
                return;
            }

            Rectangle bounds = FrozenRowHandlerGeometry.ComputeOverlayBounds(_grid, _grid.Parent, _rowIndex, _dataGridViewHandler.ClockedInOutRowHeight, _bottomPosition);
            // An empty rectangle from ComputeOverlayBounds hides the overlay instead of placing
            // it.
            if (bounds.IsEmpty)
            {
                _control.Visible = false;
                return;
            }

            _control.Bounds = bounds;
            _control.Visible = true;
            _control.BringToFront();
        }

        private void StartPolling()
        {
            // A Windows Forms timer, so Tick runs on the UI thread that owns the control.
            _pollTimer = new Timer { Interval = REFRESH_MS };
            _pollTimer.Tick += PollTimer_Tick;
            _pollTimer.Start();
        }

        private void StopPolling()
        {
            if (_pollTimer == null)
            {
                return;
            }
            _pollTimer.Stop();
            _pollTimer.Tick -= PollTimer_Tick;
            _pollTimer.Dispose();
            _pollTimer = null;
        }

        private void PollTimer_Tick(object sender, EventArgs e)
        {
            RecordsetGridDisplayOptions opts = _owner.DisplayOptions as RecordsetGridDisplayOptions;
            // Without grid options there is nothing to build the lists from, and without the
            // control nothing to show them in.
            if (opts == null || _control == null)
            {
                return;
            }
            _poller.Tick(_control,
                () =>
                {
                    string sClockedIn;
                    string sNotClockedIn;
                    // Each fetch uses a new BaseDataSet built on a new GlobalVars from
                    // Program.GlobalVars, pointed at the Tasks table.
                    BaseDataSet baseDataSet = new BaseDataSet(new GlobalVars(Program.GlobalVars));
                    baseDataSet.sDbTable = "Tasks";
                    baseDataSet.BuildClockedInOutLists(opts, out sClockedIn, out sNotClockedIn);
                    return Tuple.Create(sClockedIn, sNotClockedIn);
                },
                jsonPair =>
                {
                    // Defensive: PollTimer may have ticked just before the row was hidden.
                    if (_rowIndex < 0)
                    {
                        return;
                    }
                    _control.SetUsers(ClockedInOutUser.ParseUsersJson(jsonPair.Item1), ClockedInOutUser.ParseUsersJson(jsonPair.Item2));
                });
        }

        /// <summary>
        /// A clocked-in click filters the target by user plus "Timer running"; a not-clocked-in
        /// click drops the Timer filter so only the user filter applies. Labels update, the grid
        /// rebuilds, then the filter is saved.
        /// </summary>
        private void ApplyUserFilter(FormRecordsetDockContent targetDockContent, string sUserGuid, bool bClockedIn)
        {
            if (targetDockContent?.DisplayOptions == null)
            {
                return;
            }

            if (bClockedIn)
            {
                targetDockContent.DisplayOptions.SetFilterValue("Timer", "Timer running");
            }
            else
            {
                targetDockContent.DisplayOptions.RemoveFilter("Timer");
            }
            targetDockContent.DisplayOptions.SetFilterValue("Users", sUserGuid);
            targetDockContent.UpdateFilterLabels();
            targetDockContent.Rebuild(true);
            targetDockContent.SaveFilterToReg();
        }

        private void Control_UserClicked(object sender, ClockedInOutStripControl.UserEventArgs e)
        {
            ClockedInOutUser clockedInOutUser = e.User;
            // Users without a GUID cannot be filtered on, so the click is ignored.
            if (clockedInOutUser == null || string.IsNullOrEmpty(clockedInOutUser.GUID))
            {
                return;
            }
            // FrozenRowNavigation picks the target dock content; the filter is passed in as a
            // callback and applied to that target.
            FrozenRowNavigation.FilterTimeLogsToTarget(_owner, targetDockContent => ApplyUserFilter(targetDockContent, clockedInOutUser.GUID, e.ClockedIn));
        }

        private void Control_EmployeeStatusClicked(object sender, EventArgs e)
        {
            _owner.Form1.ShowWipEmployeeGridView();
        }

        private void Control_RowHeightChanging(object sender, int newHeightPx)
        {
            // Apply each mouse-move so the row + scrollbar reflect the new height as the
            // user drags, keeping the panel aligned with the row during the drag.
            if (_rowIndex < 0 || _rowIndex >= _grid.Rows.Count || _control == null)
            {
                return;
            }
            _dataGridViewHandler.ClockedInOutRowHeight = newHeightPx;
            _grid.UpdateRowHeightInfo(_rowIndex, true);
            // In bottom mode the top edge moves as the height changes: top = client height minus
            // new height, mapped grid to screen to parent. Example: client height 600 and new
            // height 200 put the top at grid y 400. Otherwise only the height changes.
            if (_bottomPosition)
            {
                FrozenRowHandlerGeometry.ScrollToRevealBottomRow(_grid, _rowIndex, _bottomPosition);
                Point gridTopLeft = new Point(0, _grid.ClientSize.Height - newHeightPx);
                Point screen = _grid.PointToScreen(gridTopLeft);
                Point inParent = _grid.Parent.PointToClient(screen);
                _control.Top = inParent.Y;
            }
            _control.Height = newHeightPx;
            _grid.Invalidate();
            RowGeometryChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Control_RowResizeFinished(object sender, EventArgs e)
        {
            if (_rowIndex < 0 || _rowIndex >= _grid.Rows.Count || _control == null)
            {
                return;
            }
            // Only the final height is persisted, taken from the control rather than from the
            // intermediate drag values.
            Globals.SetRegKey(RegKeyName(), RegValueName(), _control.Height);
            FrozenRowHandlerGeometry.ForceScrollBarRecalc(_grid);
            FrozenRowHandlerGeometry.ScrollToRevealBottomRow(_grid, _rowIndex, _bottomPosition);
            Reposition();
            RowGeometryChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Control_RowResizeAborted(object sender, EventArgs e)
        {
            if (_rowIndex < 0 || _rowIndex >= _grid.Rows.Count || _control == null)
            {
                return;
            }
            // Nothing is written to the registry; scrollbars and the overlay are re-laid out from
            // the current ClockedInOutRowHeight.
            FrozenRowHandlerGeometry.ForceScrollBarRecalc(_grid);
            FrozenRowHandlerGeometry.ScrollToRevealBottomRow(_grid, _rowIndex, _bottomPosition);
            Reposition();
            RowGeometryChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Control_MinimizeClicked(object sender, EventArgs e)
        {
            if (_rowIndex < 0 || _rowIndex >= _grid.Rows.Count || _control == null)
            {
                return;
            }
            // 24 px is the minimized band. The stored height value is left alone, so Restore gets
            // the earlier size back through ComputeRealHeight.
            _dataGridViewHandler.ClockedInOutRowHeight = 24;
            _grid.UpdateRowHeightInfo(_rowIndex, true);
            _control.SetMinimized(true);
            // Read by ApplyMinimizedStateIfPersisted on later rebuilds, so the minimized state
            // survives a grid refresh.
            Globals.SetRegKey(RegKeyName(), RegMinimizedValueName(), 1);
            FrozenRowHandlerGeometry.ForceScrollBarRecalc(_grid);
            FrozenRowHandlerGeometry.ScrollToRevealBottomRow(_grid, _rowIndex, _bottomPosition);
            Reposition();
            RowGeometryChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Control_RestoreClicked(object sender, EventArgs e)
        {
            if (_rowIndex < 0 || _rowIndex >= _grid.Rows.Count || _control == null)
            {
                return;
            }
            // Recomputed from the registry and clamped again, not taken from the control's current
            // height.
            int restoredHeight = ComputeRealHeight();
            _dataGridViewHandler.ClockedInOutRowHeight = restoredHeight;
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
            // Zero means not minimized; any nonzero value minimizes the band.
            if (Globals.GetRegKeyAsInt(RegKeyName(), RegMinimizedValueName()) == 0)
            {
                return;
            }
            _dataGridViewHandler.ClockedInOutRowHeight = 24;
            _grid.UpdateRowHeightInfo(_rowIndex, true);
            _control.SetMinimized(true);
        }

        private void Control_CloseClicked(object sender, EventArgs e)
        {
            RecordsetGridDisplayOptions opts = _owner.DisplayOptions as RecordsetGridDisplayOptions;
            if (opts == null)
            {
                return;
            }
            // Only the display option is set to 0; this method does not hide or dispose the
            // control itself.
            opts.SetPropertyObjectValue("Mini clocked-in/out", 0);
        }
    }
}
