/*
 * Keeps a floating job-list strip lined up with one special grid row and keeps its contents fresh.
 * OnGridRebuilt is the entry point after every grid rebuild: it finds the row, wires grid events
 * and creates the control once, applies the clamped height, colors and any minimized state, loads
 * jobs from the row's cell, positions the overlay and starts polling. A timer tick fetches a new
 * job list off the UI thread and applies it back on the UI thread. Every height change goes
 * through the same steps: set the handler's MiniWipRowHeight, refresh the grid row, reposition the
 * overlay, then raise RowGeometryChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using cysafen;

namespace st
{
    /// <summary>
    /// Owns the mini-WIP frozen row of one recordset grid: finds the seeded ROW_GUID_MINIWIP row,
    /// sizes and colors it, places a floating control over it (parented to the grid's parent and
    /// resizable from its edge), polls the WIP job list and routes job clicks (filter time logs to
    /// that job), "View all", minimize/restore and close.
    /// </summary>
    public class MiniWipRowHandler
    {
        /// <summary>
        /// Also the length of the visible countdown bar, which is reset when polling starts and
        /// after each successful refresh.
        /// </summary>
        private const int REFRESH_MS = 300000; // poll every 5 min

        private static readonly Color MINIWIP_BG = Color.FromArgb(52, 60, 74);   // slate (#343C4A)
        private static readonly Color MINIWIP_TEXT = Color.FromArgb(244, 246, 248);
        /// <summary>
        /// Used when no positive height has been persisted; it is still clamped to the row's
        /// min/max, so 168 survives the default 100–400 range.
        /// </summary>
        private const int DEFAULT_HEIGHT = 168;

        private readonly FormRecordsetDockContent _owner;
        private readonly DataGridView _grid;
        private readonly DataGridViewHandler _dataGridViewHandler;
        /// <summary>
        /// Its in-flight flag makes a tick that fires while an earlier fetch is still running do
        /// nothing.
        /// </summary>
        private readonly FrozenRowPollRunner<string> _poller = new FrozenRowPollRunner<string>();

        private MiniWipStripControl _control;
        private Timer _pollTimer;
        /// <summary>
        /// -1 means the row was not found; every handler below checks this before touching the
        /// grid.
        /// </summary>
        private int _rowIndex = -1;
        /// <summary>
        /// The 100/400 defaults are replaced on each rebuild by the row's min/max cells and also
        /// bound the grip's drag range.
        /// </summary>
        private int _minHeight = 100;
        private int _maxHeight = 400;
        /// <summary>
        /// Ensures the three grid subscriptions are added only once, so repeated rebuilds don't
        /// stack Reposition calls.
        /// </summary>
        private bool _wired;
        /// <summary>
        /// True when the display option MiniWipPosition is 2; it reverses the grip's drag direction
        /// and changes how scrolling and placement work.
        /// </summary>
        private bool _bottomPosition;

        /// <summary>
        /// Raised after a rebuild and after every resize step, finish, abort, minimize and restore,
        /// so listeners can re-read the row geometry.
        /// </summary>
        public event EventHandler RowGeometryChanged;

        public MiniWipRowHandler(FormRecordsetDockContent owner, DataGridView grid, DataGridViewHandler dataGridViewHandler)
        {
            _owner = owner;
            _grid = grid;
            _dataGridViewHandler = dataGridViewHandler;
        }

        public void OnGridRebuilt()
        {
            // A missing row hides the strip and stops polling but keeps the control, so a later
            // rebuild that finds the row can show it again.
            _rowIndex = FrozenRowHandlerGeometry.FindRowIndex(_grid, BaseDataSet.ROW_GUID_MINIWIP);
            if (_rowIndex < 0) { StopPolling(); if (_control != null) _control.Visible = false; return; } // row missing → hide + stop

            EnsureWired();
            EnsureControlCreated();

            DataGridViewRow row = _grid.Rows[_rowIndex];
            ApplyRowHeightAndColors(row);
            ApplyMinimizedStateIfPersisted(); // after ApplyRowHeightAndColors, which would otherwise overwrite the 24px height
            object snap = row.Cells[BaseDataSet.COL_MINIWIP].Value;
            // A non-string cell value becomes null through the "as" cast before it is parsed.
            _control.SetJobs(MiniWipJob.ParseJobsJson(snap as string));
            _control.Visible = true;
            Reposition();

            RowGeometryChanged?.Invoke(this, EventArgs.Empty);
            // Only the first successful rebuild starts the timer; later rebuilds leave the running
            // timer and its countdown alone.
            if (_pollTimer == null) StartPolling();
        }

        /// <summary>
        /// Unhooks all nine control events before the control is removed and disposed; setting
        /// _control to null makes later handler calls return early.
        /// </summary>
        public void Dispose()
        {
            StopPolling();
            if (_control != null)
            {
                _control.JobClicked -= Control_JobClicked;
                _control.ViewAllClicked -= Control_ViewAllClicked;
                _control.ModeChanged -= Control_ModeChanged;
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
            _control = new MiniWipStripControl { Visible = false };
            _control.JobClicked += Control_JobClicked;
            _control.ViewAllClicked += Control_ViewAllClicked;
            _control.ModeChanged += Control_ModeChanged;
            _control.RowHeightChanging += Control_RowHeightChanging;
            _control.RowResizeFinished += Control_RowResizeFinished;
            _control.RowResizeAborted += Control_RowResizeAborted;
            _control.MinimizeClicked += Control_MinimizeClicked;
            _control.RestoreClicked += Control_RestoreClicked;
            _control.CloseClicked += Control_CloseClicked;
            // Parented to the grid's parent rather than the grid, so it floats over the row as a
            // sibling; BringToFront keeps it above the grid.
            _grid.Parent.Controls.Add(_control);
            _control.BringToFront();
            // The stored mode is read only when the control is created, and ModeChanged writes it
            // back.
            _control.SetMode(MiniWipStripControl.ModeFromStorageString(Globals.GetRegKey(RegKeyName(), ModeValueName())));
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
            // Any other kind of DisplayOptions makes the pattern match fail, which means top
            // placement.
            _bottomPosition = _owner.DisplayOptions is RecordsetGridDisplayOptions options && options.MiniWipPosition == 2;
            _minHeight = FrozenRowHandlerGeometry.ReadIntCell(row, BaseDataSet.COL_ROWMINHEIGHT, 100);
            _maxHeight = FrozenRowHandlerGeometry.ReadIntCell(row, BaseDataSet.COL_ROWMAXHEIGHT, 400);
            int nRealHeight = ComputeRealHeight();
            _dataGridViewHandler.MiniWipRowHeight = nRealHeight;
            // Tells the grid to re-query this row's height, so it must come after the new value is
            // stored on the handler.
            _grid.UpdateRowHeightInfo(_rowIndex, true);
            FrozenRowHandlerGeometry.ForceScrollBarRecalc(_grid);
            FrozenRowHandlerGeometry.ScrollToRevealBottomRow(_grid, _rowIndex, _bottomPosition);
            row.ReadOnly = true;
            // Selection colors match the normal ones, so selecting the row doesn't change how it
            // looks.
            row.DefaultCellStyle.BackColor = MINIWIP_BG;
            row.DefaultCellStyle.SelectionBackColor = MINIWIP_BG;
            row.DefaultCellStyle.ForeColor = MINIWIP_TEXT;
            row.DefaultCellStyle.SelectionForeColor = MINIWIP_TEXT;
            // The grip gets the same clamp range that ComputeRealHeight uses.
            _control.ConfigureResize(_bottomPosition, _minHeight, _maxHeight);
        }

        /// <summary>
        /// Example: a persisted 500 with max 400 gives 400; a persisted 0 or negative value uses
        /// 168, which is then clamped the same way.
        /// </summary>
        private int ComputeRealHeight()
        {
            int nPersisted = Globals.GetRegKeyAsInt(RegKeyName(), RegValueName());
            int nDesired = nPersisted > 0 ? nPersisted : DEFAULT_HEIGHT;
            return Math.Max(_minHeight, Math.Min(_maxHeight, nDesired));
        }

        private string RegKeyName() { return "FenmeNex\\Prefs\\MiniWip"; }
        /// <summary>
        /// The height, minimized flag and mode values are keyed by content description plus row
        /// GUID, so each grid tab stores its own.
        /// </summary>
        private string RegValueName() { return _owner.sContentDescription + "_" + BaseDataSet.ROW_GUID_MINIWIP + "_Height"; }
        private string RegMinimizedValueName() { return _owner.sContentDescription + "_" + BaseDataSet.ROW_GUID_MINIWIP + "_Minimized"; }
        private string ModeValueName() { return _owner.sContentDescription + "_" + BaseDataSet.ROW_GUID_MINIWIP + "_Mode"; }

        public void Reposition()
        {
            if (_control == null || _rowIndex < 0 || _rowIndex >= _grid.Rows.Count || _grid.Parent == null) return;
            Rectangle bounds = FrozenRowHandlerGeometry.ComputeOverlayBounds(_grid, _grid.Parent, _rowIndex, _dataGridViewHandler.MiniWipRowHeight, _bottomPosition);
            // Empty bounds from the geometry helper hide the strip instead of placing it.
            if (bounds.IsEmpty) { _control.Visible = false; return; }
            _control.Bounds = bounds;
            _control.Visible = true;
            _control.BringToFront();
        }

        private void StartPolling()
        {
            // A WinForms timer ticks on the UI thread, so the tick handler can read _control
            // directly; only the fetch runs elsewhere.
            _pollTimer = new Timer { Interval = REFRESH_MS };
            _pollTimer.Tick += PollTimer_Tick;
            _pollTimer.Start();
            _control.ResetCountdown(REFRESH_MS); // arm the visible refresh-countdown bar
        }

        private void StopPolling()
        {
            if (_pollTimer == null) return;
            _pollTimer.Stop();
            _pollTimer.Tick -= PollTimer_Tick;
            _pollTimer.Dispose();
            _pollTimer = null;
        }

        private void PollTimer_Tick(object sender, EventArgs e)
        {
            // Skips the tick when the options are not recordset options or the control is gone.
            if (!(_owner.DisplayOptions is RecordsetGridDisplayOptions options) || _control == null) return;
            _poller.Tick(_control,
                () => new BaseDataSet(new GlobalVars(Program.GlobalVars)) { sDbTable = "Tasks" }.BuildMiniWipJobsJson(options),
                sJson =>
            {
                // The row may have disappeared in a rebuild while the fetch was running; in that
                // case the result is dropped.
                if (_rowIndex < 0) return;
                _control.SetJobs(MiniWipJob.ParseJobsJson(sJson));
                _control.ResetCountdown(REFRESH_MS); // a successful refresh resets the countdown bar
            });
        }

        private void Control_ViewAllClicked(object sender, EventArgs e) { _owner.Form1.ShowWipJobGridView(); }

        private void Control_ModeChanged(object sender, MiniWipStripControl.WipMode mode)
        {
            Globals.SetRegKey(RegKeyName(), ModeValueName(), MiniWipStripControl.ModeToStorageString(mode));
        }

        /// <summary>Filters the app's "Time Logs" tab to the clicked job.</summary>
        private void Control_JobClicked(object sender, MiniWipStripControl.JobEventArgs e)
        {
            MiniWipJob job = e.Job;
            // Jobs without a GUID can't be filtered on, so the click is ignored.
            if (job == null || string.IsNullOrEmpty(job.GUID)) return;
            FrozenRowNavigation.FilterTimeLogsToTarget(_owner, target =>
            {
                // The target may be null when the Time Logs page isn't found after it is shown.
                if (target != null) target.FilterItem(job.Name, "Projects", job.GUID);
            });
        }

        private void Control_RowHeightChanging(object sender, int newHeightPx)
        {
            if (_rowIndex < 0 || _rowIndex >= _grid.Rows.Count || _control == null) return;
            _dataGridViewHandler.MiniWipRowHeight = newHeightPx;
            _grid.UpdateRowHeightInfo(_rowIndex, true);
            if (_bottomPosition)
            {
                // In bottom placement the strip's top follows the grid's bottom edge. For example,
                // a client height of 600 and a new height of 200 put the top at grid y=400, which
                // is then mapped through screen coordinates into the parent's space.
                FrozenRowHandlerGeometry.ScrollToRevealBottomRow(_grid, _rowIndex, _bottomPosition);
                Point topInGrid = new Point(0, _grid.ClientSize.Height - newHeightPx);
                Point topInPanel = _grid.Parent.PointToClient(_grid.PointToScreen(topInGrid));
                _control.Top = topInPanel.Y;
            }
            // Top placement keeps the current Top and changes only the height.
            _control.Height = newHeightPx;
            _grid.Invalidate();
            RowGeometryChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Control_RowResizeFinished(object sender, EventArgs e)
        {
            if (_rowIndex < 0 || _rowIndex >= _grid.Rows.Count || _control == null) return;
            // The control's height at this point is the last value reported through
            // RowHeightChanging.
            Globals.SetRegKey(RegKeyName(), RegValueName(), _control.Height);
            FrozenRowHandlerGeometry.ForceScrollBarRecalc(_grid);
            FrozenRowHandlerGeometry.ScrollToRevealBottomRow(_grid, _rowIndex, _bottomPosition);
            Reposition();
            RowGeometryChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Escape during a drag: the grip has already reported the start height back through
        /// RowHeightChanging, so only the layout is refreshed here; nothing is persisted.</summary>
        private void Control_RowResizeAborted(object sender, EventArgs e)
        {
            if (_rowIndex < 0 || _rowIndex >= _grid.Rows.Count || _control == null) return;
            FrozenRowHandlerGeometry.ForceScrollBarRecalc(_grid);
            FrozenRowHandlerGeometry.ScrollToRevealBottomRow(_grid, _rowIndex, _bottomPosition);
            Reposition();
            RowGeometryChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Minimized = a 24px bar; restored = the persisted (or default) height. The minimized state
        /// is kept in its own registry value, never in the height value.</summary>
        private void Control_MinimizeClicked(object sender, EventArgs e)
        {
            if (_rowIndex < 0 || _rowIndex >= _grid.Rows.Count || _control == null) return;
            // Only the row height shrinks to 24; the persisted height value is left alone, so
            // Restore returns to it.
            _dataGridViewHandler.MiniWipRowHeight = 24;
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
            // Restore reads the persisted height again, clamped, instead of remembering the
            // pre-minimize height.
            int nRealHeight = ComputeRealHeight();
            _dataGridViewHandler.MiniWipRowHeight = nRealHeight;
            _grid.UpdateRowHeightInfo(_rowIndex, true);
            _control.SetMinimized(false);
            Globals.SetRegKey(RegKeyName(), RegMinimizedValueName(), 0);
            FrozenRowHandlerGeometry.ForceScrollBarRecalc(_grid);
            FrozenRowHandlerGeometry.ScrollToRevealBottomRow(_grid, _rowIndex, _bottomPosition);
            Reposition();
            RowGeometryChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Applied after ApplyRowHeightAndColors, so a persisted minimized state isn't
        /// overwritten by ComputeRealHeight's restored-size height.</summary>
        private void ApplyMinimizedStateIfPersisted()
        {
            // Restore stores 0 here; any other stored value minimizes the strip.
            if (Globals.GetRegKeyAsInt(RegKeyName(), RegMinimizedValueName()) == 0) return;
            _dataGridViewHandler.MiniWipRowHeight = 24;
            _grid.UpdateRowHeightInfo(_rowIndex, true);
            _control.SetMinimized(true);
        }

        private void Control_CloseClicked(object sender, EventArgs e)
        {
            if (!(_owner.DisplayOptions is RecordsetGridDisplayOptions options)) return;
            // This only changes the "Mini WIP" display option; this method does not hide the strip
            // or stop polling.
            options.SetPropertyObjectValue("Mini WIP", 0);
        }
    }
}
