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
	/// Custom-painted control of the work-in-progress frozen row: one card a job (name, hours,
	/// progress bar, last task), a running timer marked with a dot. The mode button switches
	/// between the jobs with a running timer and all jobs; "View All" opens the full WIP grid.
	/// Resize grip, minimize/restore/close chrome and the refresh countdown work as in the
	/// resource allocation strip.
	/// </summary>
	public class MiniWipStripControl : Control
	{
		const int PAD_H = 12;
		const int PAD_V = 8;
		const int GAP = 8;
		const int CARD_WIDTH = 170;
		const int BTN_HEIGHT = 24;
		const int BTNS_GAP = 6;

		private static readonly Color ACCENT = Color.FromArgb(99, 102, 241);
		private static readonly Color RUNNING = Color.FromArgb(34, 197, 94);

		public enum WipMode
		{
			Running = 0,
			All = 1,
		}

		public class JobEventArgs : EventArgs
		{
			public MiniWipJob Job;

			public JobEventArgs(MiniWipJob job)
			{
				Job = job;
			}
		}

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
		private WipMode _mode = WipMode.All;
		private bool _bottomPosition;
		private int _countdownDurationMs;
		private int _countdownStartTick;
		private readonly List<Tuple<Rectangle, MiniWipJob>> _hitRegions = new List<Tuple<Rectangle, MiniWipJob>>();
		private readonly FrozenRowResizeGrip _grip = new FrozenRowResizeGrip();
		private readonly FrozenRowButtonBar _buttons = new FrozenRowButtonBar();
		private readonly FrozenRowChromeButtons _chrome = new FrozenRowChromeButtons();
		private readonly ToolTip _toolTip = new ToolTip { AutoPopDelay = 15000, InitialDelay = 300, ReshowDelay = 100 };
		private readonly Timer _countdownTimer = new Timer();
		private string _lastTip = "";

		public MiniWipStripControl()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			BackColor = FrozenRowColors.BG;

			_grip.HeightChanging += delegate(object s, int px) { RowHeightChanging?.Invoke(this, px); };
			_grip.ResizeFinished += delegate(object s, EventArgs e) { RowResizeFinished?.Invoke(this, EventArgs.Empty); };
			_grip.ResizeAborted += delegate(object s, EventArgs e) { RowResizeAborted?.Invoke(this, EventArgs.Empty); };

			_chrome.CloseEnabled = true;
			_chrome.MinimizeClicked += delegate(object s, EventArgs e) { MinimizeClicked?.Invoke(this, EventArgs.Empty); };
			_chrome.RestoreClicked += delegate(object s, EventArgs e) { RestoreClicked?.Invoke(this, EventArgs.Empty); };
			_chrome.CloseClicked += delegate(object s, EventArgs e) { CloseClicked?.Invoke(this, EventArgs.Empty); };

			_buttons.Buttons.Add(new FrozenRowButtonBar.Button
			{
				TooltipText = "Switch between jobs with a running timer and all jobs",
				OnClick = delegate { SetMode(_mode == WipMode.All ? WipMode.Running : WipMode.All); ModeChanged?.Invoke(this, _mode); }
			});
			_buttons.Buttons.Add(new FrozenRowButtonBar.Button
			{
				Label = "View All",
				DrawIcon = FrozenRowGdi.DrawArrowIcon,
				TooltipText = "Open the full Work In Progress grid",
				OnClick = delegate { ViewAllClicked?.Invoke(this, EventArgs.Empty); }
			});
			UpdateModeButton();

			_countdownTimer.Interval = 200;
			_countdownTimer.Tick += delegate(object s, EventArgs e) { if (_countdownDurationMs > 0) Invalidate(); };
			_countdownTimer.Start();
		}

		public static string ModeToStorageString(WipMode mode)
		{
			return mode.ToString();
		}

		/// <summary>An unknown or empty stored text gives All.</summary>
		public static WipMode ModeFromStorageString(string sMode)
		{
			WipMode mode;
			return Enum.TryParse(sMode ?? "", true, out mode) && Enum.IsDefined(typeof(WipMode), mode) ? mode : WipMode.All;
		}

		public void SetMode(WipMode mode)
		{
			_mode = mode;
			UpdateModeButton();
			Invalidate();
		}

		private void UpdateModeButton()
		{
			FrozenRowButtonBar.Button toggle = _buttons.Buttons[0];
			toggle.Label = _mode == WipMode.Running ? "Running" : "All Jobs";
			toggle.AccentColor = _mode == WipMode.Running ? ACCENT : (Color?)null;
		}

		public void SetJobs(List<MiniWipJob> jobs)
		{
			_jobs = jobs ?? new List<MiniWipJob>();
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

		private IEnumerable<MiniWipJob> ShownJobs()
		{
			return _mode == WipMode.Running ? _jobs.Where(j => j.Status == "running") : _jobs;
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
			Rectangle area = new Rectangle(PAD_H, PAD_V, Math.Max(0, Width - PAD_H * 2 - GAP - _buttons.ColumnWidth), Math.Max(0, Height - PAD_V * 2));
			List<MiniWipJob> jobs = ShownJobs().ToList();
			if (jobs.Count == 0)
			{
				using (SolidBrush brush = new SolidBrush(Color.FromArgb(153, FrozenRowColors.TEXT)))
				using (Font font = new Font(Font.FontFamily, 9f, FontStyle.Italic))
				using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
					g.DrawString(_mode == WipMode.Running ? "No job has a running timer" : "No work in progress", font, brush, area, sf);
			}
			else
			{
				int x = area.Left;
				foreach (MiniWipJob job in jobs)
				{
					if (x + 40 > area.Right)
						break;
					Rectangle card = new Rectangle(x, area.Top, Math.Min(CARD_WIDTH, area.Right - x), area.Height);
					DrawCard(g, card, job);
					_hitRegions.Add(Tuple.Create(card, job));
					x += CARD_WIDTH + GAP;
				}
			}

			_buttons.Draw(g, Font, FrozenRowColors.TEXT);
			_grip.Draw(g, this, FrozenRowColors.TEXT);
			_chrome.Draw(g, this, _bottomPosition, FrozenRowColors.TEXT);
			DrawCountdown(g);
		}

		private void DrawCard(Graphics g, Rectangle card, MiniWipJob job)
		{
			using (SolidBrush cardBrush = new SolidBrush(Color.FromArgb(20, 255, 255, 255)))
				g.FillRoundedRectangle(cardBrush, card, 6);
			int nTextLeft = card.Left + 8;
			if (job.Status == "running")
			{
				using (SolidBrush dot = new SolidBrush(RUNNING))
					g.FillEllipse(dot, card.Left + 6, card.Top + 8, 8, 8);
				nTextLeft += 10;
			}
			Rectangle nameRect = new Rectangle(nTextLeft, card.Top + 3, card.Right - nTextLeft - 4, 18);
			FrozenRowGdi.DrawEllipsisText(g, Font.FontFamily, job.Name, nameRect, FrozenRowColors.TEXT, 255, true, 8.5f);
			Rectangle detailRect = new Rectangle(card.Left + 8, nameRect.Bottom, card.Width - 12, 16);
			FrozenRowGdi.DrawEllipsisText(g, Font.FontFamily, job.TotalHours + " h  " + job.LastTask, detailRect, FrozenRowColors.TEXT, 170, false, 7.5f);

			int nPercent;
			int.TryParse(job.PercentComplete, out nPercent);
			nPercent = Math.Max(0, Math.Min(100, nPercent));
			Rectangle track = new Rectangle(card.Left + 8, Math.Min(card.Bottom - 8, detailRect.Bottom + 4), card.Width - 16, 4);
			using (SolidBrush trackBrush = new SolidBrush(Color.FromArgb(40, 255, 255, 255)))
				g.FillRectangle(trackBrush, track);
			using (SolidBrush fill = new SolidBrush(ACCENT))
				g.FillRectangle(fill, track.Left, track.Top, track.Width * nPercent / 100, track.Height);
		}

		private void DrawCountdown(Graphics g)
		{
			if (_countdownDurationMs <= 0) return;
			int nElapsed = Environment.TickCount - _countdownStartTick;
			float fRemaining = Math.Max(0f, Math.Min(1f, 1f - (float)nElapsed / _countdownDurationMs));
			using (SolidBrush track = new SolidBrush(Color.FromArgb(15, 255, 255, 255)))
				g.FillRectangle(track, 0, Height - 2, Width, 2);
			using (SolidBrush fill = new SolidBrush(Color.FromArgb(90, 255, 255, 255)))
				g.FillRectangle(fill, 0, Height - 2, (int)(Width * fRemaining), 2);
		}

		private MiniWipJob HitTestJob(Point pt)
		{
			foreach (Tuple<Rectangle, MiniWipJob> region in _hitRegions)
				if (region.Item1.Contains(pt))
					return region.Item2;
			return null;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (_chrome.Bounds(this, _bottomPosition).Contains(e.Location) || _chrome.IsMinimized)
				return;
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
			string sTip;
			if (_chrome.Bounds(this, _bottomPosition).Contains(e.Location) || _chrome.IsMinimized)
			{
				sTip = _chrome.HitTestTooltip(this, e.Location, _bottomPosition);
				Cursor = sTip != null ? Cursors.Hand : Cursors.Default;
			}
			else
			{
				bool bOverGrip;
				if (_grip.HandleMouseMove(this, e, out bOverGrip))
					return;
				MiniWipJob job = bOverGrip ? null : HitTestJob(e.Location);
				FrozenRowButtonBar.Button button = bOverGrip || job != null ? null : _buttons.HitTest(e.Location);
				if (_buttons.HandleMouseMove(button != null ? (Point?)e.Location : null))
					Invalidate();
				sTip = job != null ? (string.IsNullOrEmpty(job.TooltipTitle) ? MiniWipJob.BuildTooltipTitle(job) : job.TooltipTitle) : button != null ? button.TooltipText : null;
				Cursor = job != null || button != null ? Cursors.Hand : (bOverGrip ? Cursors.SizeNS : Cursors.Default);
			}
			if ((sTip ?? "") != _lastTip)
			{
				_lastTip = sTip ?? "";
				_toolTip.SetToolTip(this, _lastTip);
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			_lastTip = "";
			_toolTip.SetToolTip(this, "");
			bool bChanged = _grip.ClearHover() | _buttons.HandleMouseMove(null);
			if (bChanged) Invalidate();
			if (!_grip.IsResizing) Cursor = Cursors.Default;
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			if (_grip.IsResizing || e.Button != MouseButtons.Left) return;
			if (_chrome.HandleMouseClick(this, e, _bottomPosition)) return;
			if (_chrome.IsMinimized) return;
			if (_grip.Bounds(this).Contains(e.Location)) return;
			if (_buttons.HandleMouseClick(e.Location))
			{
				Invalidate();
				return;
			}
			MiniWipJob job = HitTestJob(e.Location);
			if (job != null)
				JobClicked?.Invoke(this, new JobEventArgs(job));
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
	}
}
