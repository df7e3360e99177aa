/*
 * Draws a compact strip chart of allocation bars, one column per bar, with a title label on the
 * left and a button column on the right, inside a resizable frozen row. SetBars stores the data,
 * and each paint lays out the label, chart and buttons from the current size. Each paint also
 * rebuilds the hit regions that the mouse handlers use to find bars, so hit-testing only works
 * after a paint. Resizing, the minimize/restore/close chrome and the footer buttons are handled by
 * helper objects that this control forwards mouse input to, and their results are raised again as
 * this control's events. A timer repaints a draining countdown line while a countdown is armed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using radata;

namespace st
{
    /// <summary>
    /// Custom-painted GDI+ control that renders a Resource Allocation strip chart
    /// in the frozen row, with a muted colour approach so it blends with the surrounding chrome.
    ///
    /// The mode toggle (% of capacity vs hours) does NOT re-populate from a new data call,
    /// as the bars already carry both values. The control re-renders synchronously to switch modes.
    /// </summary>
    public class MiniResAllocStripControl : Control
    {
        /// <summary>
        /// Horizontal padding is used on both sides: before the label column and after the button
        /// column.
        /// </summary>
        const int PAD_H = 12;
        const int PAD_V = 8;
        const int GAP = 12;

        const int BAR_GAP = 6;                    // gap between mini-bar columns
        const int BAR_TRACK_MAX_WIDTH = 28;       // cap the allocation track so the strip reads as a compact strip chart, not a giant column graph, on wide monitors
        const int LABEL_MAX_WIDTH = 110;          // cap the left label column so it reads like a chart title instead of stealing a third of the strip on wide monitors

        const int BTN_HEIGHT = 24;
        const int BTNS_GAP = 6;

        private static readonly Color ACCENT = Color.FromArgb(99, 102, 241);

        /// <summary>
        /// Held by reference identity, so it only matches while the same BarView list is alive;
        /// SetBars and the mode toggle reset it to null.
        /// </summary>
        private BarView _selectedBar;
        /// <summary>
        /// Defaults to Percent, the enum's zero value, so the toggle starts out labelled "%
        /// Allocated".
        /// </summary>
        private ResAllocMode _mode;

        /// <summary>
        /// Last known grip-hover state, compared on each mouse move so the control only repaints
        /// when the hover actually changes.
        /// </summary>
        private bool _gripWasHovered;

        // Countdown state: start tick + wait ms. While armed, OnPaint draws a thin trailing-edge countdown bar that drains over the attempt.
        private int _countdownDurationMs;
        private int _countdownStartTick;

        /// <summary>
        /// Passed to the chrome helper on every draw and hit-test so its buttons are placed for a
        /// top or bottom frozen row.
        /// </summary>
        private bool _bottomPosition;

        public event EventHandler<BarEventArgs> BarClicked;
        public event EventHandler<BarEventArgs> BarDoubleClicked;
        public event EventHandler FullChartClicked;

        // Row height proposals are applied live by the host.
        public event EventHandler<int> RowHeightChanging;
        public event EventHandler RowResizeFinished;
        public event EventHandler RowResizeAborted;

        // Minimize/restore/close are drawn by this control but behaviour is delegated to the host.
        public event EventHandler MinimizeClicked;
        public event EventHandler RestoreClicked;
        public event EventHandler CloseClicked;

        /// <summary>
        /// Never null: SetBars replaces a null input with an empty list.
        /// </summary>
        private List<MiniResAllocBar> _bars = new List<MiniResAllocBar>();
        /// <summary>
        /// A non-empty value takes priority over the bars when painting, even if bars are present.
        /// </summary>
        private string _guidanceMsg = "";
        /// <summary>
        /// Holds one wrapper per bar; a new set of wrappers is created on each SetBars call, which
        /// is what drops any old selection.
        /// </summary>
        private List<BarView> _views = new List<BarView>();

        // Region tuples for hit-testing mouse clicks without re-walking the layout. Rebuilt on every OnPaint so a window resize keeps hit-tests aligned with what's drawn.
        private readonly List<Tuple<RectangleF, BarView>> _hitRegions = new List<Tuple<RectangleF, BarView>>();

        /// <summary>
        /// The grip raises proposed heights, finish and abort; the constructor turns these into
        /// this control's row-resize events.
        /// </summary>
        private readonly FrozenRowResizeGrip _grip = new FrozenRowResizeGrip();

        // Multi-button footer: the mode toggle and the Full Chart shortcut.
        private readonly FrozenRowButtonBar _buttons = new FrozenRowButtonBar();

        // Frozen-row chrome buttons: minimize/restore/close.
        private readonly FrozenRowChromeButtons _chrome = new FrozenRowChromeButtons();

        // One tooltip instance feeds all hit regions via SetToolTip.
        private readonly ToolTip _toolTip = new ToolTip { AutoPopDelay = 15000, InitialDelay = 300, ReshowDelay = 100 };

        private readonly Timer _countdownTimer = new Timer();

        public MiniResAllocStripControl()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = FrozenRowColors.BG;
            // The chart isn't clickable overall (only bars/buttons/grip are), so the window-wide default should be a plain arrow.
            Cursor = Cursors.Default;

            // Each helper event is raised again with this control as the sender, so hosts never
            // see the helper objects.
            _grip.HeightChanging += delegate(object s, int px) { if (RowHeightChanging != null) RowHeightChanging(this, px); };
            _grip.ResizeFinished += delegate(object s, EventArgs e) { if (RowResizeFinished != null) RowResizeFinished(this, EventArgs.Empty); };
            _grip.ResizeAborted += delegate(object s, EventArgs e) { if (RowResizeAborted != null) RowResizeAborted(this, EventArgs.Empty); };

            _chrome.CloseEnabled = true;
            _chrome.MinimizeClicked += delegate(object s, EventArgs e) { if (MinimizeClicked != null) MinimizeClicked(this, EventArgs.Empty); };
            _chrome.RestoreClicked += delegate(object s, EventArgs e) { if (RestoreClicked != null) RestoreClicked(this, EventArgs.Empty); };
            _chrome.CloseClicked += delegate(object s, EventArgs e) { if (CloseClicked != null) CloseClicked(this, EventArgs.Empty); };

            // The toggle must stay at index 0, because UpdateToggleButtonAppearance reaches it as
            // Buttons[0].
            _buttons.Buttons.Add(new FrozenRowButtonBar.Button
            {
                DrawIcon = DrawBarsIcon,
                TooltipText = "Switch between % of capacity and hours",
                OnClick = OnToggleClicked
            });
            _buttons.Buttons.Add(new FrozenRowButtonBar.Button
            {
                Label = "Full Chart",
                DrawIcon = FrozenRowGdi.DrawArrowIcon,
                TooltipText = "Open the full Resource Allocation chart",
                OnClick = delegate { if (FullChartClicked != null) FullChartClicked(this, EventArgs.Empty); }
            });
            // Applies the label and accent for the starting Percent mode before the first paint.
            UpdateToggleButtonAppearance();

            // The timer runs for the control's whole life; each 200 ms tick repaints only while a
            // countdown duration is set, so the line shrinks in about five steps per second.
            _countdownTimer.Interval = 200;
            _countdownTimer.Tick += delegate(object s, EventArgs e) { if (_countdownDurationMs > 0) Invalidate(); };
            _countdownTimer.Start();
        }

        // WinForms consumes Escape as a dialog close key before KeyDown ever fires unless IsInputKey says otherwise.
        protected override bool IsInputKey(Keys keyData)
        {
            // Also accepts every key that the base class already treats as input.
            return keyData == Keys.Escape || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Escape cancels a live grip drag.
            if (e.KeyCode == Keys.Escape && _grip.HandleEscapeKey(this))
            {
                e.Handled = true;
                Invalidate();
            }
        }

        // Collapse/expand the frozen row without disposing this control.
        public void SetMinimized(bool bMinimized)
        {
            _chrome.SetMinimized(bMinimized);
            Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stopped before disposal so no further Tick handler calls Invalidate during
                // teardown.
                _countdownTimer.Stop();
                _countdownTimer.Dispose();
                _toolTip.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Hours mode gets the accent colour; Percent mode clears it to null so the button falls
        /// back to its default look.
        /// </summary>
        private void UpdateToggleButtonAppearance()
        {
            FrozenRowButtonBar.Button toggle = _buttons.Buttons[0];
            toggle.Label = _mode == ResAllocMode.Hours ? "Hours" : "% Allocated";
            toggle.AccentColor = _mode == ResAllocMode.Hours ? ACCENT : null;
        }

        private void OnToggleClicked()
        {
            // Flips between the two modes: Percent becomes Hours and Hours becomes Percent. No new
            // data is needed because each bar carries both values.
            _mode = _mode != ResAllocMode.Percent ? ResAllocMode.Percent : ResAllocMode.Hours;
            UpdateToggleButtonAppearance();
            // Cleared because the selection outline belongs to the view that was shown before the
            // switch.
            _selectedBar = null;
            Invalidate();
        }

        /// <summary>
        /// Draws three vertical strokes at 20%, 55% and 90% of the icon width. Their heights are
        /// 35%, 70% and 50% of the icon height, all rising from the bottom edge.
        /// </summary>
        private void DrawBarsIcon(Graphics g, RectangleF iconRect, Color color)
        {
            using (Pen pen = new Pen(color, 1.6f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                float[] xs = { 0.2f, 0.55f, 0.9f };
                float[] heights = { 0.35f, 0.7f, 0.5f };
                for (int nIdx = 0; nIdx < 3; nIdx++)
                {
                    float x = iconRect.Left + iconRect.Width * xs[nIdx];
                    float top = iconRect.Bottom - iconRect.Height * heights[nIdx];
                    g.DrawLine(pen, x, iconRect.Bottom, x, top);
                }
            }
        }

        // Empty-state text is driven at runtime via SetBars with a guidance message.
        public void SetBars(IEnumerable<MiniResAllocBar> bars, string sGuidanceMsg)
        {
            // The sequence is copied once with ToList, so a lazy or changing source is not read
            // again during painting.
            _bars = (bars ?? Enumerable.Empty<MiniResAllocBar>()).ToList();
            _guidanceMsg = sGuidanceMsg ?? "";
            _selectedBar = null;
            RebuildViews();
        }

        private void RebuildViews()
        {
            _views = _bars.Select(b => new BarView { Bar = b }).ToList();
            Invalidate();
        }

        /// <summary>
        /// Stores the top/bottom placement for the chrome, and passes the placement and the pixel
        /// height limits to the grip.
        /// </summary>
        public void ConfigureResize(bool bFrozenBottom, int nMinHeightPx, int nMaxHeightPx)
        {
            _bottomPosition = bFrozenBottom;
            _grip.Configure(bFrozenBottom, nMinHeightPx, nMaxHeightPx);
            Invalidate();
        }

        /// <summary>
        /// Arms the countdown line: it starts full now and drains to empty over nDurationMs. A
        /// value of zero or less hides it.
        /// </summary>
        public void ResetCountdown(int nDurationMs)
        {
            _countdownDurationMs = nDurationMs;
            _countdownStartTick = Environment.TickCount;
        }

        /// <summary>
        /// Left empty because OnPaint fills the whole client area itself.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            using (SolidBrush bg = new SolidBrush(FrozenRowColors.BG))
            {
                g.FillRectangle(bg, ClientRectangle);
            }
            // Cleared before the minimized early return, so a minimized control has no bar regions
            // and HitTestBar finds nothing.
            _hitRegions.Clear();

            if (_chrome.IsMinimized)
            {
                _chrome.Draw(g, this, _bottomPosition, FrozenRowColors.TEXT);
                return;
            }

            // Layout must run before the chart width is computed, because that width subtracts
            // _buttons.ColumnWidth.
            _buttons.Layout(Font, Width, Height, PAD_H, BTN_HEIGHT, BTNS_GAP);

            // The label takes a quarter of the width, up to 110 px. For example, a 300 px control
            // gets a 75 px label and the chart starts at 12 + 75 + 12 = 99.
            int nLabelWidth = Math.Min(LABEL_MAX_WIDTH, Width / 4);
            Rectangle labelRect = new Rectangle(PAD_H, 0, nLabelWidth, Height);
            int nChartLeft = labelRect.Right + GAP;
            // Clamped at zero so a very narrow control gives an empty chart area instead of a
            // negative width.
            int nChartWidth = Math.Max(0, Width - nChartLeft - GAP - _buttons.ColumnWidth - PAD_H);
            Rectangle chartRect = new Rectangle(nChartLeft, PAD_V, nChartWidth, Height - PAD_V * 2);

            DrawLabel(g, labelRect);

            // The order of checks sets the priority: the host's guidance message first, then the
            // built-in no-data text, and bars only when neither applies.
            if (!string.IsNullOrEmpty(_guidanceMsg))
                DrawEmpty(g, chartRect, _guidanceMsg);
            else if (_views.Count == 0)
                DrawEmpty(g, chartRect, "No allocation data for the current project filter");
            else
                DrawBars(g, chartRect);

            _buttons.Draw(g, Font, FrozenRowColors.TEXT);
            _grip.Draw(g, this, FrozenRowColors.TEXT);
            _chrome.Draw(g, this, _bottomPosition, FrozenRowColors.TEXT);
            // Drawn last so the 2 px countdown line sits on top of everything along the bottom
            // edge.
            DrawCountdown(g);
        }

        private void DrawLabel(Graphics g, Rectangle rect)
        {
            // Takes the resource name from the first bar only; with no bars, the title is plain
            // "Team Capacity".
            string sResource = _views.Count > 0 ? _views[0].Bar.ResourceLabel : "";
            string sTitle = string.IsNullOrEmpty(sResource) ? "Team Capacity" : "Team Capacity - " + sResource;
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(217, FrozenRowColors.TEXT)))
            using (Font font = new Font(Font.FontFamily, 8f, FontStyle.Bold))
            using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center })
            {
                g.DrawString(sTitle, font, brush, rect, sf);
            }
        }

        private void DrawEmpty(Graphics g, Rectangle rect, string sMessage)
        {
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(153, FrozenRowColors.TEXT)))
            using (Font font = new Font(Font.FontFamily, 9f, FontStyle.Italic))
            using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                g.DrawString(sMessage, font, brush, rect, sf);
            }
        }

        private void DrawBars(Graphics g, Rectangle rect)
        {
            if (_views.Count == 0) return;

            // Column edges come from rounding cumulative positions, so rounding errors do not pile
            // up across columns. For example, 4 bars in 300 px give edges at 0, 75, 150, 225 and
            // 300.
            float fColWidth = (float)rect.Width / _views.Count;
            for (int nIdx = 0; nIdx < _views.Count; nIdx++)
            {
                int nLeft = rect.Left + (int)Math.Round((double)(nIdx * fColWidth));
                int nRight = rect.Left + (int)Math.Round((double)((nIdx + 1) * fColWidth));
                bool bLast = nIdx == _views.Count - 1;
                // Every column except the last gives up 6 px as a gap. In the example above,
                // columns are 69, 69, 69 and 75 px wide, and the chart's right edge stays flush.
                int nWidth = Math.Max(0, nRight - nLeft - (bLast ? 0 : BAR_GAP));
                DrawBarColumn(g, new Rectangle(nLeft, rect.Top, nWidth, rect.Height), _views[nIdx]);
            }
        }

        private void DrawBarColumn(Graphics g, Rectangle colRect, BarView v)
        {
            // The whole column, including the value text and label, is registered as the clickable
            // region, not just the filled track.
            _hitRegions.Add(Tuple.Create((RectangleF)colRect, v));
            MiniResAllocBar bar = v.Bar;
            // An exact, case-sensitive string compare: only "true" marks the current bar.
            bool bCurrent = bar.IsCurrent == "true";
            bool bSelected = ReferenceEquals(_selectedBar, v);

            if (bCurrent)
            {
                using (SolidBrush highlight = new SolidBrush(Color.FromArgb(20, 255, 255, 255)))
                {
                    FrozenRowGdi.FillRoundedRectangle(g, highlight, colRect, 6);
                }
            }
            if (bSelected)
            {
                using (GraphicsPath path = FrozenRowGdi.RoundedRectPath(colRect, 6))
                using (Pen pen = new Pen(ACCENT, 2f))
                {
                    g.DrawPath(pen, path);
                }
            }

            // Text that cannot be parsed counts as 0, so such a bar shows an empty track.
            double dPercent = ParseDouble(bar.PercentAllocated);
            double dHours = ParseDouble(bar.AllocatedHours);
            // Recomputed for each column. It is the largest hours value among all views, and never
            // less than 1.
            double dMaxHours = MaxHoursAcrossViews();

            float fFill;
            string sValue;
            if (_mode == ResAllocMode.Hours)
            {
                // Scales against the busiest bar, so the largest value fills the track. For
                // example, 20 h against a 40 h maximum fills half. The floor of 1 on the maximum
                // means all-zero data cannot divide by zero.
                fFill = (float)Math.Max(0d, Math.Min(1d, dHours / dMaxHours));
                // Shows the raw AllocatedHours text, not the parsed number.
                sValue = bar.AllocatedHours + "h";
            }
            else
            {
                // The track's full height means 150%, so overallocation up to 150% stays visible.
                // For example, 75% fills half, and 200% or more fills completely. The label
                // truncates the value, so 99.9 shows as "99%".
                fFill = (float)(Math.Max(0d, Math.Min(150d, dPercent)) / 150d);
                sValue = ((int)dPercent).ToString() + "%";
            }

            Rectangle valueRect = new Rectangle(colRect.Left, colRect.Top + 2, colRect.Width, 12);
            FrozenRowGdi.DrawEllipsisText(g, Font.FontFamily, sValue, valueRect, FrozenRowColors.TEXT, 255, true, 8f);

            int nTrackWidth = Math.Min(BAR_TRACK_MAX_WIDTH, colRect.Width - 4);
            // The track is centred in the column, at most 28 px wide. It runs from 2 px below the
            // value text down to 14 px above the column bottom, leaving room for the 12 px label.
            Rectangle trackRect = new Rectangle(colRect.Left + (colRect.Width - nTrackWidth) / 2, valueRect.Bottom + 2, nTrackWidth, colRect.Bottom - valueRect.Bottom - 2 - 14);
            using (SolidBrush track = new SolidBrush(Color.FromArgb(20, 255, 255, 255)))
            {
                FrozenRowGdi.FillRoundedRectangle(g, track, trackRect, 3);
            }

            // Truncated to whole pixels, then anchored to the track bottom so the fill grows
            // upward.
            int nFillHeight = (int)(trackRect.Height * fFill);
            Rectangle fillRect = new Rectangle(trackRect.Left, trackRect.Bottom - nFillHeight, trackRect.Width, nFillHeight);
            using (SolidBrush fill = new SolidBrush(ParseRgbColor(bar.Color)))
            {
                FrozenRowGdi.FillRoundedRectangle(g, fill, fillRect, 3);
            }

            Rectangle labelRect = new Rectangle(colRect.Left, colRect.Bottom - 12, colRect.Width, 12);
            // Drawn at alpha 191 and 7 pt, dimmer and smaller than the full-opacity 8 pt value
            // above it.
            FrozenRowGdi.DrawEllipsisText(g, Font.FontFamily, bar.Label, labelRect, FrozenRowColors.TEXT, 191, false, 7f);
        }

        // Parses "rgb(r, g, b)"; anything else falls back to the text colour.
        private static Color ParseRgbColor(string sRgb)
        {
            if (string.IsNullOrEmpty(sRgb)) return FrozenRowColors.TEXT;

            // Only the "rgb(" and ")" markers are stripped. The rest must split into exactly three
            // comma-separated integers, and each must lie in 0–255 for Color.FromArgb to accept
            // it.
            string[] parts = sRgb.Replace("rgb(", "").Replace(")", "").Split(',');
            if (parts.Length != 3) return FrozenRowColors.TEXT;

            int r, gr, b;
            if (int.TryParse(parts[0].Trim(), out r) && int.TryParse(parts[1].Trim(), out gr) && int.TryParse(parts[2].Trim(), out b))
                return Color.FromArgb(r, gr, b);
            return FrozenRowColors.TEXT;
        }

        private static double ParseDouble(string s)
        {
            double d;
            // Parses with the current culture's number format; null or malformed text gives 0.
            if (!double.TryParse(s, out d)) return 0d;
            return d;
        }

        private double MaxHoursAcrossViews()
        {
            // Starting at 1 sets the smallest divisor DrawBarColumn can receive.
            double dMax = 1d;
            foreach (BarView view in _views)
            {
                dMax = Math.Max(dMax, ParseDouble(view.Bar.AllocatedHours));
            }
            return dMax;
        }

        private void DrawCountdown(Graphics g)
        {
            if (_countdownDurationMs <= 0) return;

            int nElapsed = Environment.TickCount - _countdownStartTick;
            // Gives the fraction of time left, clamped to 0–1. For example, 2500 ms into a 10000
            // ms countdown leaves 0.75, so the bright segment covers three quarters of the width.
            float fRemaining = Math.Max(0f, Math.Min(1f, 1f - (float)nElapsed / _countdownDurationMs));

            // A faint full-width track is drawn under the draining segment so the empty part stays
            // visible.
            Rectangle trackRect = new Rectangle(0, Height - 2, Width, 2);
            using (SolidBrush track = new SolidBrush(Color.FromArgb(15, 255, 255, 255)))
            {
                g.FillRectangle(track, trackRect);
            }

            Rectangle fillRect = new Rectangle(0, Height - 2, (int)(Width * fRemaining), 2);
            using (SolidBrush fill = new SolidBrush(Color.FromArgb(90, 255, 255, 255)))
            {
                g.FillRectangle(fill, fillRect);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Frozen-row chrome buttons (minimize/restore/close) are checked BEFORE the grip, since a click there would otherwise fall into the grip's edge band. Chrome buttons stay live in the minimized state too.
            if (_chrome.Bounds(this, _bottomPosition).Contains(e.Location))
            {
                return;
            }

            // Suppress the grip hit-test entirely while minimized.
            if (_chrome.IsMinimized)
            {
                return;
            }

            _grip.HandleMouseDown(this, e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Always forwarded, so a drag that started here ends even if the pointer is released
            // over a bar or button.
            _grip.HandleMouseUp(this, e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Frozen-row chrome buttons own tooltip/cursor in the minimized state and over their own bounds.
            if (_chrome.Bounds(this, _bottomPosition).Contains(e.Location) || _chrome.IsMinimized)
            {
                // A null tooltip means no chrome button is under the pointer, which gives a
                // default arrow and clears the tooltip.
                string sChromeTip = _chrome.HitTestTooltip(this, e.Location, _bottomPosition);
                _toolTip.SetToolTip(this, sChromeTip ?? "");
                Cursor = sChromeTip != null ? Cursors.Hand : Cursors.Default;
                return;
            }

            // When the grip reports that it used the move, the bar and button hover state is left
            // as it was.
            if (_grip.HandleMouseMove(this, e, out bool bGripHoveredNow))
            {
                return;
            }

            // The checks form a chain of priority: grip hover, then bars, then buttons. Only the
            // first match counts, so hovering a bar drops the button hover.
            BarView hoveredBar = bGripHoveredNow ? null : HitTestBar(e.Location);
            FrozenRowButtonBar.Button hoveredButton = bGripHoveredNow || hoveredBar != null ? null : _buttons.HitTest(e.Location);
            // Passing null clears the button bar's hover whenever the grip or a bar has the
            // pointer.
            bool bButtonChanged = _buttons.HandleMouseMove(bGripHoveredNow || hoveredBar != null ? null : e.Location);
            // Repaints only when the grip hover or a button hover state changed, not on every
            // move.
            if ((_gripWasHovered != bGripHoveredNow) || bButtonChanged) Invalidate();
            _gripWasHovered = bGripHoveredNow;

            // Hit regions only get laid out inside OnPaint, so this method has to run after at least one paint.
            Cursor = bGripHoveredNow ? Cursors.SizeNS : (hoveredBar != null || hoveredButton != null ? Cursors.Hand : Cursors.Default);

            if (hoveredBar != null) _toolTip.SetToolTip(this, hoveredBar.Bar.Tooltip);
            else if (hoveredButton != null) _toolTip.SetToolTip(this, hoveredButton.TooltipText);
            else _toolTip.SetToolTip(this, bGripHoveredNow ? "Drag to resize this row" : "");
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _toolTip.SetToolTip(this, "");

            // Both calls run before the check, so hover state is cleared in both helpers even when
            // the first one already reports a change.
            bool bGripCleared = _grip.ClearHover();
            bool bButtonChanged = _buttons.HandleMouseMove(null);
            _gripWasHovered = false;
            if (bGripCleared || bButtonChanged) Invalidate();
            if (!_grip.IsResizing) Cursor = Cursors.Default; // a live grip drag owns the cursor
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            // A click that ends a drag must not also fire a chart action.
            if (_grip.IsResizing || e.Button != MouseButtons.Left) return;

            // Chrome buttons must win over the grip/button bar/chart-bar checks below.
            if (_chrome.HandleMouseClick(this, e, _bottomPosition))
            {
                return;
            }

            // Suppress the grip/button/bar hit-tests entirely while minimized.
            if (_chrome.IsMinimized)
            {
                return;
            }

            // A click inside the grip's band is treated as the end of a drag gesture and never
            // selects a bar.
            if (_grip.Bounds(this).Contains(e.Location)) return; // drag, not a click

            if (_buttons.HandleMouseClick(e.Location)) return;

            BarView hit = HitTestBar(e.Location);
            if (hit == null) return;

            // The selection is set and repainted before BarClicked is raised, so a handler sees
            // the outline already applied.
            _selectedBar = hit;
            Invalidate();
            if (BarClicked != null) BarClicked(this, new BarEventArgs(hit.Bar));
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            // Chrome-button band and the minimized title strip must not fall through into bar hit-testing.
            if (_chrome.Bounds(this, _bottomPosition).Contains(e.Location) || _chrome.IsMinimized)
            {
                return;
            }

            BarView hit = HitTestBar(e.Location);
            // A double-click does not change the selection itself; the first click of the pair has
            // already gone through OnMouseClick.
            if (hit != null && BarDoubleClicked != null) BarDoubleClicked(this, new BarEventArgs(hit.Bar));
        }

        // Iterate in reverse so a region painted later wins a click near its boundary.
        private BarView HitTestBar(Point pt)
        {
            // Columns are laid out so they never overlap. When regions do overlap, the last one
            // added, which is the one painted on top, wins.
            for (int nIdx = _hitRegions.Count - 1; nIdx >= 0; nIdx--)
            {
                var item = _hitRegions[nIdx].Item1;
                if (item.Contains(pt)) return _hitRegions[nIdx].Item2;
            }
            return null;
        }

        public class BarEventArgs : EventArgs
        {
            /// <summary>
            /// Carries the original data object, not the internal view wrapper.
            /// </summary>
            public MiniResAllocBar Bar;

            public BarEventArgs(MiniResAllocBar bar)
            {
                Bar = bar;
            }
        }

        /// <summary>
        /// A per-paint wrapper whose identity marks the selection. It lets two bars with equal data
        /// still be told apart.
        /// </summary>
        private class BarView
        {
            public MiniResAllocBar Bar;
        }

        public enum ResAllocMode
        {
            Percent = 0,
            Hours = 1,
        }
    }
}
