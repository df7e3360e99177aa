using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using cysafen;

namespace st
{
    /// <summary>
    /// Custom-painted control for the Mini WIP frozen row: one card per job in progress (name,
    /// hours, percent complete, last task), running jobs marked green. Built like
    /// MiniResAllocStripControl: same grip, footer buttons, chrome buttons and countdown bar.
    /// The mode toggle shows all jobs or only those with a running timer.
    /// </summary>
    public class MiniWipStripControl : Control
    {
        const int PAD_H = 12;
        const int PAD_V = 8;
        const int GAP = 12;
        const int CARD_GAP = 6;
        const int CARD_MIN_WIDTH = 90;
        const int CARD_MAX_WIDTH = 180;
        const int LABEL_MAX_WIDTH = 110;
        const int BTN_HEIGHT = 24;
        const int BTNS_GAP = 6;

        private static readonly Color ACCENT = Color.FromArgb(99, 102, 241);
        private static readonly Color RUNNING_GREEN = Color.FromArgb(34, 197, 94);

        private WipMode _mode = WipMode.All;
        private bool _gripWasHovered;
        private int _countdownDurationMs;
        private int _countdownStartTick;
        private bool _bottomPosition;

        public event EventHandler<JobEventArgs> JobClicked;
        public event EventHandler ViewAllClicked;
        public event EventHandler<WipMode> ModeChanged;

        public event EventHandler<int> RowHeightChanging;
        public event EventHandler RowResizeFinished;
        public event EventHandler RowResizeAborted;

        public event EventHandler MinimizeClicked;
        public event EventHandler RestoreClicked;
        public event EventHandler CloseClicked;

        private List<MiniWipJob> _jobs = new List<MiniWipJob>();
        private readonly List<Tuple<RectangleF, MiniWipJob>> _hitRegions = new List<Tuple<RectangleF, MiniWipJob>>();

        private readonly FrozenRowResizeGrip _grip = new FrozenRowResizeGrip();
        private readonly FrozenRowButtonBar _buttons = new FrozenRowButtonBar();
        private readonly FrozenRowChromeButtons _chrome = new FrozenRowChromeButtons();
        private readonly ToolTip _toolTip = new ToolTip { AutoPopDelay = 15000, InitialDelay = 300, ReshowDelay = 100 };
        private readonly Timer _countdownTimer = new Timer();

        public MiniWipStripControl()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = FrozenRowColors.BG;
            Cursor = Cursors.Default;

            _grip.HeightChanging += delegate(object s, int px) { if (RowHeightChanging != null) RowHeightChanging(this, px); };
            _grip.ResizeFinished += delegate(object s, EventArgs e) { if (RowResizeFinished != null) RowResizeFinished(this, EventArgs.Empty); };
            _grip.ResizeAborted += delegate(object s, EventArgs e) { if (RowResizeAborted != null) RowResizeAborted(this, EventArgs.Empty); };

            _chrome.CloseEnabled = true;
            _chrome.MinimizeClicked += delegate(object s, EventArgs e) { if (MinimizeClicked != null) MinimizeClicked(this, EventArgs.Empty); };
            _chrome.RestoreClicked += delegate(object s, EventArgs e) { if (RestoreClicked != null) RestoreClicked(this, EventArgs.Empty); };
            _chrome.CloseClicked += delegate(object s, EventArgs e) { if (CloseClicked != null) CloseClicked(this, EventArgs.Empty); };

            _buttons.Buttons.Add(new FrozenRowButtonBar.Button
            {
                TooltipText = "Switch between all jobs and jobs with a running timer",
                OnClick = OnToggleClicked
            });
            _buttons.Buttons.Add(new FrozenRowButtonBar.Button
            {
                Label = "View All",
                DrawIcon = FrozenRowGdi.DrawArrowIcon,
                TooltipText = "Open the full WIP job list",
                OnClick = delegate { if (ViewAllClicked != null) ViewAllClicked(this, EventArgs.Empty); }
            });
            UpdateToggleButtonAppearance();

            _countdownTimer.Interval = 200;
            _countdownTimer.Tick += delegate(object s, EventArgs e) { if (_countdownDurationMs > 0) Invalidate(); };
            _countdownTimer.Start();
        }

        public static WipMode ModeFromStorageString(string s)
        {
            return string.Equals(s, "running", StringComparison.OrdinalIgnoreCase) ? WipMode.Running : WipMode.All;
        }

        public static string ModeToStorageString(WipMode mode)
        {
            return mode == WipMode.Running ? "running" : "all";
        }

        public void SetMode(WipMode mode)
        {
            _mode = mode;
            UpdateToggleButtonAppearance();
            Invalidate();
        }

        public void SetJobs(IEnumerable<MiniWipJob> jobs)
        {
            _jobs = (jobs ?? Enumerable.Empty<MiniWipJob>()).ToList();
            Invalidate();
        }

        public void SetMinimized(bool bMinimized)
        {
            _chrome.SetMinimized(bMinimized);
            Invalidate();
        }

        public void ConfigureResize(bool bFrozenBottom, int nMinHeightPx, int nMaxHeightPx)
        {
            _bottomPosition = bFrozenBottom;
            _grip.Configure(bFrozenBottom, nMinHeightPx, nMaxHeightPx);
            Invalidate();
        }

        public void ResetCountdown(int nDurationMs)
        {
            _countdownDurationMs = nDurationMs;
            _countdownStartTick = Environment.TickCount;
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return keyData == Keys.Escape || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Escape && _grip.HandleEscapeKey(this))
            {
                e.Handled = true;
                Invalidate();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _countdownTimer.Stop();
                _countdownTimer.Dispose();
                _toolTip.Dispose();
            }
            base.Dispose(disposing);
        }

        private void UpdateToggleButtonAppearance()
        {
            FrozenRowButtonBar.Button toggle = _buttons.Buttons[0];
            toggle.Label = _mode == WipMode.Running ? "Running" : "All Jobs";
            toggle.AccentColor = _mode == WipMode.Running ? ACCENT : null;
        }

        private void OnToggleClicked()
        {
            _mode = _mode == WipMode.All ? WipMode.Running : WipMode.All;
            UpdateToggleButtonAppearance();
            Invalidate();
            if (ModeChanged != null) ModeChanged(this, _mode);
        }

        private List<MiniWipJob> VisibleJobs()
        {
            return _mode == WipMode.Running ? _jobs.Where(j => j.Status == "running").ToList() : _jobs;
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (SolidBrush bg = new SolidBrush(FrozenRowColors.BG))
                g.FillRectangle(bg, ClientRectangle);
            _hitRegions.Clear();

            if (_chrome.IsMinimized)
            {
                _chrome.Draw(g, this, _bottomPosition, FrozenRowColors.TEXT);
                return;
            }

            _buttons.Layout(Font, Width, Height, PAD_H, BTN_HEIGHT, BTNS_GAP);

            int nLabelWidth = Math.Min(LABEL_MAX_WIDTH, Width / 4);
            Rectangle labelRect = new Rectangle(PAD_H, 0, nLabelWidth, Height);
            int nCardsLeft = labelRect.Right + GAP;
            int nCardsWidth = Math.Max(0, Width - nCardsLeft - GAP - _buttons.ColumnWidth - PAD_H);
            Rectangle cardsRect = new Rectangle(nCardsLeft, PAD_V, nCardsWidth, Height - PAD_V * 2);

            List<MiniWipJob> jobs = VisibleJobs();
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(217, FrozenRowColors.TEXT)))
            using (Font font = new Font(Font.FontFamily, 8f, FontStyle.Bold))
            using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center })
                g.DrawString("Jobs in Progress (" + jobs.Count + ")", font, brush, labelRect, sf);

            if (jobs.Count == 0)
                DrawEmpty(g, cardsRect, _mode == WipMode.Running ? "No job has a running timer" : "No jobs in progress");
            else
                DrawCards(g, cardsRect, jobs);

            _buttons.Draw(g, Font, FrozenRowColors.TEXT);
            _grip.Draw(g, this, FrozenRowColors.TEXT);
            _chrome.Draw(g, this, _bottomPosition, FrozenRowColors.TEXT);
            DrawCountdown(g);
        }

        private void DrawEmpty(Graphics g, Rectangle rect, string sMessage)
        {
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(153, FrozenRowColors.TEXT)))
            using (Font font = new Font(Font.FontFamily, 9f, FontStyle.Italic))
            using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                g.DrawString(sMessage, font, brush, rect, sf);
        }

        /// <summary>Cards are laid left to right at an even width; those that do not fit are left out.</summary>
        private void DrawCards(Graphics g, Rectangle rect, List<MiniWipJob> jobs)
        {
            int nCardWidth = Math.Max(CARD_MIN_WIDTH, Math.Min(CARD_MAX_WIDTH, (rect.Width - CARD_GAP * (jobs.Count - 1)) / jobs.Count));
            int nLeft = rect.Left;
            foreach (MiniWipJob job in jobs)
            {
                if (nLeft + nCardWidth > rect.Right) break;
                DrawCard(g, new Rectangle(nLeft, rect.Top, nCardWidth, rect.Height), job);
                nLeft += nCardWidth + CARD_GAP;
            }
        }

        private void DrawCard(Graphics g, Rectangle cardRect, MiniWipJob job)
        {
            _hitRegions.Add(Tuple.Create((RectangleF)cardRect, job));
            bool bRunning = job.Status == "running";

            using (SolidBrush card = new SolidBrush(Color.FromArgb(20, 255, 255, 255)))
                FrozenRowGdi.FillRoundedRectangle(g, card, cardRect, 6);
            if (bRunning)
            {
                using (GraphicsPath path = FrozenRowGdi.RoundedRectPath(cardRect, 6))
                using (Pen pen = new Pen(RUNNING_GREEN, 2f))
                    g.DrawPath(pen, path);
            }

            int nInner = cardRect.Width - 8;
            Rectangle nameRect = new Rectangle(cardRect.Left + 4, cardRect.Top + 4, nInner, 14);
            FrozenRowGdi.DrawEllipsisText(g, Font.FontFamily, job.Name, nameRect, FrozenRowColors.TEXT, 255, true, 8f);

            Rectangle hoursRect = new Rectangle(nameRect.Left, nameRect.Bottom + 2, nInner, 12);
            FrozenRowGdi.DrawEllipsisText(g, Font.FontFamily, job.TotalHours + "h", hoursRect, bRunning ? RUNNING_GREEN : FrozenRowColors.TEXT, 217, false, 7.5f);

            int nPercent;
            int.TryParse(job.PercentComplete, out nPercent);
            nPercent = Math.Max(0, Math.Min(100, nPercent));
            Rectangle trackRect = new Rectangle(nameRect.Left, hoursRect.Bottom + 4, nInner, 6);
            using (SolidBrush track = new SolidBrush(Color.FromArgb(30, 255, 255, 255)))
                FrozenRowGdi.FillRoundedRectangle(g, track, trackRect, 3);
            Rectangle fillRect = new Rectangle(trackRect.Left, trackRect.Top, trackRect.Width * nPercent / 100, trackRect.Height);
            using (SolidBrush fill = new SolidBrush(ACCENT))
                FrozenRowGdi.FillRoundedRectangle(g, fill, fillRect, 3);

            Rectangle percentRect = new Rectangle(nameRect.Left, trackRect.Bottom + 2, nInner, 12);
            FrozenRowGdi.DrawEllipsisText(g, Font.FontFamily, nPercent + "% complete", percentRect, FrozenRowColors.TEXT, 191, false, 7f);

            if (!string.IsNullOrEmpty(job.LastTask) && percentRect.Bottom + 12 <= cardRect.Bottom)
            {
                Rectangle taskRect = new Rectangle(nameRect.Left, percentRect.Bottom, nInner, 12);
                FrozenRowGdi.DrawEllipsisText(g, Font.FontFamily, job.LastTask, taskRect, FrozenRowColors.TEXT, 191, false, 7f);
            }
        }

        private void DrawCountdown(Graphics g)
        {
            if (_countdownDurationMs <= 0) return;
            int nElapsed = Environment.TickCount - _countdownStartTick;
            float fRemaining = Math.Max(0f, Math.Min(1f, 1f - (float)nElapsed / _countdownDurationMs));
            using (SolidBrush track = new SolidBrush(Color.FromArgb(15, 255, 255, 255)))
                g.FillRectangle(track, new Rectangle(0, Height - 2, Width, 2));
            using (SolidBrush fill = new SolidBrush(Color.FromArgb(90, 255, 255, 255)))
                g.FillRectangle(fill, new Rectangle(0, Height - 2, (int)(Width * fRemaining), 2));
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (_chrome.Bounds(this, _bottomPosition).Contains(e.Location) || _chrome.IsMinimized) return;
            _grip.HandleMouseDown(this, e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _grip.HandleMouseUp(this, e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_chrome.Bounds(this, _bottomPosition).Contains(e.Location) || _chrome.IsMinimized)
            {
                string sChromeTip = _chrome.HitTestTooltip(this, e.Location, _bottomPosition);
                _toolTip.SetToolTip(this, sChromeTip ?? "");
                Cursor = sChromeTip != null ? Cursors.Hand : Cursors.Default;
                return;
            }
            if (_grip.HandleMouseMove(this, e, out bool bGripHoveredNow)) return;

            MiniWipJob hoveredJob = bGripHoveredNow ? null : HitTestJob(e.Location);
            FrozenRowButtonBar.Button hoveredButton = bGripHoveredNow || hoveredJob != null ? null : _buttons.HitTest(e.Location);
            bool bButtonChanged = _buttons.HandleMouseMove(bGripHoveredNow || hoveredJob != null ? null : e.Location);
            if ((_gripWasHovered != bGripHoveredNow) || bButtonChanged) Invalidate();
            _gripWasHovered = bGripHoveredNow;

            Cursor = bGripHoveredNow ? Cursors.SizeNS : (hoveredJob != null || hoveredButton != null ? Cursors.Hand : Cursors.Default);
            if (hoveredJob != null) _toolTip.SetToolTip(this, string.IsNullOrEmpty(hoveredJob.TooltipTitle) ? MiniWipJob.BuildTooltipTitle(hoveredJob) : hoveredJob.TooltipTitle);
            else if (hoveredButton != null) _toolTip.SetToolTip(this, hoveredButton.TooltipText);
            else _toolTip.SetToolTip(this, bGripHoveredNow ? "Drag to resize this row" : "");
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _toolTip.SetToolTip(this, "");
            bool bGripCleared = _grip.ClearHover();
            bool bButtonChanged = _buttons.HandleMouseMove(null);
            _gripWasHovered = false;
            if (bGripCleared || bButtonChanged) Invalidate();
            if (!_grip.IsResizing) Cursor = Cursors.Default;
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (_grip.IsResizing || e.Button != MouseButtons.Left) return;
            if (_chrome.HandleMouseClick(this, e, _bottomPosition)) return;
            if (_chrome.IsMinimized) return;
            if (_grip.Bounds(this).Contains(e.Location)) return;
            if (_buttons.HandleMouseClick(e.Location)) return;

            MiniWipJob hit = HitTestJob(e.Location);
            if (hit != null && JobClicked != null) JobClicked(this, new JobEventArgs(hit));
        }

        private MiniWipJob HitTestJob(Point pt)
        {
            for (int nIdx = _hitRegions.Count - 1; nIdx >= 0; nIdx--)
                if (_hitRegions[nIdx].Item1.Contains(pt)) return _hitRegions[nIdx].Item2;
            return null;
        }

        public class JobEventArgs : EventArgs
        {
            public MiniWipJob Job;

            public JobEventArgs(MiniWipJob job)
            {
                Job = job;
            }
        }

        public enum WipMode
        {
            All = 0,
            Running = 1,
        }
    }
}
