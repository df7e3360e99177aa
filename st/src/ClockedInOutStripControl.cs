/*
 * Draws a resizable strip of users and turns clicks on them into events; it can show clocked-in
 * users, clocked-out users or both. SetUsers and the mode toggle both lead to RebuildViews. It
 * builds one UserView per user, marks users whose GUID was absent from the previous build as
 * entering, picks a layout tier and starts the animation timer. Each paint clears and refills
 * _hitRegions while drawing cards, chips or a one-line list, and mouse handling hit-tests against
 * that last paint. The resize grip, button bar and minimize/close chrome are drawn and hit-tested
 * in a fixed order, and their events are relayed through this control's own events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;

namespace st
{
	/// <summary>
	/// The tier depends on Width and Height, so it is picked again on every rebuild and resize;
	/// painting only reads the stored _tier.
	/// </summary>
	public class ClockedInOutStripControl : Control
	{
		#region  Visual constants

		static readonly Color        BG_COLOR               = Color.FromArgb         (52,  60,  74);
		static readonly Color        TEXT_COLOR             = Color.FromArgb         (244, 246, 248);
		static readonly Color        RUNNING_GREEN          = Color.FromArgb         (61,  220, 132);
		static readonly Color        MODE_OUT_ACCENT        = Color.FromArgb         (234, 179, 8);
		static readonly Color        MODE_BOTH_ACCENT       = Color.FromArgb         (56,  189, 248);
		/// <summary>
		/// The picker receives these specs in this order. The names must match the strings PickTier
		/// maps, and ItemWidth 114 and 96 and RowHeight 26 repeat CARD_WIDTH, CHIP_WIDTH and
		/// CHIP_HEIGHT. If one side changes without the other, the picker's idea of what fits no
		/// longer matches what the draw methods lay out.
		/// </summary>
		static readonly FrozenRowTierSpec[] CLOCKEDINOUT_TIERS = new []
													{
														new FrozenRowTierSpec { Name = "cards", ItemWidth = 114 },
														new FrozenRowTierSpec { Name = "chips", ItemWidth = 96, Wraps = true, RowHeight = 26 },
														new FrozenRowTierSpec { Name = "csv" },
													};
		/// <summary>
		/// Cards advance by CARD_WIDTH but are drawn CARD_INNER_WIDTH wide, which leaves a 10 px
		/// gap between neighbouring cards.
		/// </summary>
		const int                CARD_WIDTH             = 114;
		const int                CARD_INNER_WIDTH       = 104;
		const int                ICON_SIZE              = 54;
		/// <summary>
		/// A chip cell is CHIP_WIDTH by CHIP_HEIGHT; DrawChips draws an 86 by 20 pill inside it, 2
		/// px below the cell's top.
		/// </summary>
		const int                CHIP_WIDTH             = 96;
		const int                CHIP_HEIGHT            = 26;
		const int                GAP                    = 10;
		const int                PAD                    = 8;
		const int                PAD_H                  = 12;
		const int                BTN_HEIGHT             = 24;
		const int                BTNS_GAP               = 6;

		#endregion

		#region  Types

		/// <summary>
		/// Carried by UserClicked. ClockedIn is the state the strip showed for that user, and in
		/// Both mode that comes from the user's position in the list.
		/// </summary>
		public class UserEventArgs : EventArgs
		{
			public UserEventArgs(cysafen.ClockedInOutUser user, bool bClockedIn)
			{
				User      = user;
				ClockedIn = bClockedIn;
			}
			public cysafen.ClockedInOutUser User;
			public bool                    ClockedIn;
		}

		/// <summary>
		/// The toggle button cycles In, Out, Both and back to In; the control starts in In.
		/// </summary>
		public enum ClockedInOutMode
		{
			In,
			Out,
			Both,
		}

		/// <summary>
		/// One drawn entry per user in the current mode's list. RebuildViews replaces the whole
		/// list, and AnimTimer_Tick updates the enter fields in place.
		/// </summary>
		private class UserView
		{
			public cysafen.ClockedInOutUser User;
			public bool             ClockedIn;
			// Enter animation: 0 → 1 as the user first appears in the strip.
			public float            EnterProgress;
			public bool             Entering;
			// Per-card delay so the strip fades in as a wave rather than all at once.
			public int              EnterDelayMs;
		}

		/// <summary>
		/// Empty is used only when there are no views; the other three come from the picker's
		/// result names.
		/// </summary>
		private enum Tier
		{
			Empty,
			Cards,
			Chips,
			Csv,
		}

		#endregion

		#region  Events

		public event EventHandler<UserEventArgs>  UserClicked;
		public event EventHandler                 EmployeeStatusClicked;
		// Resize passthroughs.
		public event EventHandler<int>            RowHeightChanging;
		public event EventHandler                 RowResizeFinished;
		public event EventHandler                 RowResizeAborted;
		public event EventHandler                 MinimizeClicked;
		public event EventHandler                 RestoreClicked;
		public event EventHandler                 CloseClicked;

		#endregion

		#region  Fields

		/// <summary>
		/// The lists as last passed to SetUsers; the mode decides which of them is shown.
		/// </summary>
		private List<cysafen.ClockedInOutUser>    _clockedIn                = new List<cysafen.ClockedInOutUser>();
		private List<cysafen.ClockedInOutUser>    _notClockedIn             = new List<cysafen.ClockedInOutUser>();
		private List<UserView>                   _views                    = new List<UserView>();
		/// <summary>
		/// GUIDs from the previous RebuildViews. A user whose GUID is in this set appears at full
		/// opacity at once instead of animating in. Null GUIDs are stored as an empty string, so
		/// all such users share one key.
		/// </summary>
		private HashSet<string>                  _prevGuids                = new HashSet<string>();
		private Tier                             _tier                     = Tier.Empty;
		private ClockedInOutMode                 _mode                     = ClockedInOutMode.In;
		private readonly Timer                   _animTimer                = new Timer();
		/// <summary>
		/// Environment.TickCount at the last rebuild that had views; every entering view measures
		/// its delay and progress from this single start.
		/// </summary>
		private int                              _animStartTick;
		private UserView                         _hoveredView;
		/// <summary>
		/// Each paint fills this with the rectangle each user was drawn into, and HitTestUser reads
		/// it, so hit-testing always follows the last paint. The CSV and empty tiers add nothing,
		/// so users shown there can't be hovered or clicked.
		/// </summary>
		private readonly List<Tuple<RectangleF, UserView>> _hitRegions     = new List<Tuple<RectangleF, UserView>>();
		private readonly ToolTip                 _toolTip                  = new ToolTip
																		   {
																			   AutoPopDelay  = 15000,
																			   InitialDelay  = 300,
																			   ReshowDelay   = 100,
																		   };
		private readonly FrozenRowResizeGrip     _grip                     = new FrozenRowResizeGrip();
		private readonly FrozenRowButtonBar      _buttons                  = new FrozenRowButtonBar();
		private readonly FrozenRowChromeButtons  _chrome                   = new FrozenRowChromeButtons();
		/// <summary>
		/// The grip hover state from the previous mouse move, compared to decide whether a repaint
		/// is needed.
		/// </summary>
		private          bool                    _gripWasHovered;
		// True when the row lives at the BOTTOM of the screen, so the minimize/close chrome stacks upward.
		private          bool                    _bottomPosition;
		private readonly Image                   _timerRunningImage;
		private readonly Image                   _timerNotRunningImage;

		#endregion

		#region  Construction

		public ClockedInOutStripControl()
		{
			// Double buffering and doing all painting in OnPaint let the 60 ms animation repaint
			// without a separate erase pass.
			SetStyle(ControlStyles.UserPaint |
					 ControlStyles.ResizeRedraw |
					 ControlStyles.SupportsTransparentBackColor |
					 ControlStyles.AllPaintingInWmPaint |
					 ControlStyles.OptimizedDoubleBuffer, true);
			BackColor                   = BG_COLOR;
			Cursor                      = Cursors.Default;

			_timerRunningImage          = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.TIMER_RUNNING_ENABLED,  256);
			_timerNotRunningImage       = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.TIMER_RUNNING_DISABLED, 256);

			// Ticks every 60 ms while something animates; RebuildViews starts it and
			// AnimTimer_Tick stops it.
			_animTimer.Interval         = 60;
			_animTimer.Tick            += AnimTimer_Tick;

			_grip.HeightChanging       += (s, px) => RowHeightChanging?.Invoke(this, px);
			_grip.ResizeFinished       += (s, e) => RowResizeFinished?.Invoke(this, EventArgs.Empty);
			_grip.ResizeAborted        += (s, e) => RowResizeAborted?.Invoke(this, EventArgs.Empty);

			_chrome.CloseEnabled        = true;
			_chrome.MinimizeClicked    += (s, e) => MinimizeClicked?.Invoke(this, EventArgs.Empty);
			_chrome.RestoreClicked     += (s, e) => RestoreClicked?.Invoke(this, EventArgs.Empty);
			_chrome.CloseClicked       += (s, e) => CloseClicked?.Invoke(this, EventArgs.Empty);

			// The toggle must stay the first button, because UpdateToggleButtonAppearance reaches
			// it as Buttons[0].
			_buttons.Buttons.Add(new FrozenRowButtonBar.Button
			{
				// The click cycles the mode; the label follows the current mode.
				DrawIcon       = DrawToggleIcon,
				TooltipText    = "Cycle Clocked In / Clocked Out / Both",
				OnClick        = OnToggleClicked
			});
			_buttons.Buttons.Add(new FrozenRowButtonBar.Button
			{
				Label          = "Employee Status",
				DrawIcon       = FrozenRowGdi.DrawArrowIcon,
				TooltipText    = "Open the full Employee Status view",
				OnClick        = () => EmployeeStatusClicked?.Invoke(this, EventArgs.Empty)
			});

			// Gives the toggle its starting label, Clocked In, with no accent colour.
			UpdateToggleButtonAppearance();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_animTimer?.Stop();
				_animTimer?.Dispose();
				_toolTip?.Dispose();
				_timerRunningImage?.Dispose();
				_timerNotRunningImage?.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region  Public API

		/// <summary>
		/// Null sequences count as empty. Both are copied into new lists before RebuildViews
		/// derives the views, tier and animation from them.
		/// </summary>
		public void SetUsers(IEnumerable<cysafen.ClockedInOutUser> clockedIn, IEnumerable<cysafen.ClockedInOutUser> notClockedIn)
		{
			_clockedIn        = (clockedIn    ?? Enumerable.Empty<cysafen.ClockedInOutUser>()).ToList();
			_notClockedIn     = (notClockedIn ?? Enumerable.Empty<cysafen.ClockedInOutUser>()).ToList();
			RebuildViews();
		}

		/// <summary>
		/// The bottom flag is stored because the chrome's drawing and hit-tests take it on every
		/// paint and mouse event.
		/// </summary>
		public void ConfigureResize(bool bFrozenBottom, int nMinHeightPx, int nMaxHeightPx)
		{
			_bottomPosition = bFrozenBottom;
			_grip.Configure(bFrozenBottom, nMinHeightPx, nMaxHeightPx);
			Invalidate();
		}

		public void SetMinimized(bool bMinimized)
		{
			_chrome.SetMinimized(bMinimized);
			Invalidate();
		}

		#endregion

		#region  Keyboard

		/// <summary>
		/// Claiming Escape as an input key makes it reach OnKeyDown instead of being processed as a
		/// dialog key.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			if (keyData == Keys.Escape) return true;
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			// Escape is marked handled only when the grip reports it acted; otherwise the key
			// passes on untouched.
			if (e.KeyCode == Keys.Escape && _grip.HandleEscapeKey(this))
			{
				e.Handled = true;
				Invalidate();
			}
		}

		#endregion

		#region  Toggle (CI / CO / Both)

		/// <summary>
		/// In mode sets AccentColor to null; Out and Both each get their own accent.
		/// </summary>
		private void UpdateToggleButtonAppearance()
		{
			var toggle = _buttons.Buttons[0];
			toggle.Label       = ModeLabel(_mode);
			toggle.AccentColor = _mode == ClockedInOutMode.Out  ? MODE_OUT_ACCENT
							   : _mode == ClockedInOutMode.Both ? MODE_BOTH_ACCENT
							   : null;
		}

		private static string ModeLabel(ClockedInOutMode mode)
		{
			switch (mode)
			{
				case ClockedInOutMode.Out:  return "Clocked Out";
				case ClockedInOutMode.Both: return "Both";
				default:                    return "Clocked In";
			}
		}

		private void OnToggleClicked()
		{
			// Cycle order: In → Out → Both → In.
			var newMode = _mode == ClockedInOutMode.In  ? ClockedInOutMode.Out
						: _mode == ClockedInOutMode.Out ? ClockedInOutMode.Both
						: ClockedInOutMode.In;
			if (_mode == newMode) return;
			_mode = newMode;
			UpdateToggleButtonAppearance();
			// Rebuilding after a mode change animates in only users absent from the previous
			// mode's list. Going from In to Both, the clocked-in users keep full opacity and only
			// the clocked-out ones fade in.
			RebuildViews();
		}

		#endregion

		#region  View building

		/// <summary>
		/// Picks the source list for the mode, builds a fresh view list, then updates _prevGuids,
		/// the tier and the timer, and invalidates so the new views are painted.
		/// </summary>
		private void RebuildViews()
		{
			List<cysafen.ClockedInOutUser> source;
			switch (_mode)
			{
				case ClockedInOutMode.In:  source = _clockedIn;     break;
				case ClockedInOutMode.Out: source = _notClockedIn;  break;
				// Both mode builds a new combined list with clocked-in users first, then the
				// not-clocked-in ones.
				default:                   source = _clockedIn.Concat(_notClockedIn).ToList(); break;
			}

			var views           = new List<UserView>();
			var newGuids        = new HashSet<string>();
			for (int i = 0; i < source.Count; i++)
			{
				// With 3 clocked-in and 2 clocked-out users in Both mode, indexes 0–2 get
				// ClockedIn true and 3–4 get false. In Out mode every view gets false.
				var  user        = source[i];
				// In Both mode the leading clocked-in section drives green glow/timer icon.
				bool bClockedIn  = _mode == ClockedInOutMode.Both ? i < _clockedIn.Count : _mode == ClockedInOutMode.In;
				// A user counts as new when its GUID was absent from the previous build; new users
				// start at progress 0, the others at 1.
				bool bIsNew      = !_prevGuids.Contains(user.GUID ?? "");
				// Each view waits 40 ms longer than the one before it, so the fifth (i = 4) starts
				// fading in 160 ms after the rebuild.
				views.Add(new UserView
				{
					User           = user,
					ClockedIn      = bClockedIn,
					Entering       = bIsNew,
					EnterProgress  = bIsNew ? 0f : 1f,
					EnterDelayMs   = i * 40,
				});
				newGuids.Add(user.GUID ?? "");
			}
			// The new lists are assigned only after the loop, so _prevGuids still holds the old
			// build's GUIDs while each user is checked.
			_views   = views;
			_prevGuids = newGuids;

			_tier    = PickTier();

			// Every rebuild that has views restarts the animation clock, so entering views time
			// their fade from now. With no views nothing animates, and the timer is stopped.
			if (_views.Count > 0)
			{
				_animStartTick = Environment.TickCount;
				if (!_animTimer.Enabled) _animTimer.Start();
			}
			else
			{
				_animTimer.Stop();
			}
			Invalidate();
		}

		private string EmptyText()
		{
			switch (_mode)
			{
				case ClockedInOutMode.In:  return "Nobody is clocked in right now";
				case ClockedInOutMode.Out: return "Everybody active is clocked in";
				default:                   return "No active users found";
			}
		}

		#endregion

		#region  Tier selection

		/// <summary>
		/// Lays out the button bar first so ColumnWidth is current. It then gives the picker the
		/// width left after BTN_HEIGHT, the button column and GAP (at least 0), and the height
		/// minus top and bottom padding (at least 1). With Width 800 and a 120 px column the picker
		/// gets 800 − 24 − 120 − 10 = 646 px.
		/// </summary>
		private Tier PickTier()
		{
			if (_views.Count == 0) return Tier.Empty;

			_buttons.Layout(Font, Width, Height, PAD_H, BTN_HEIGHT, BTNS_GAP);
			// Any result other than cards or chips falls back to Csv.
			var tier = FrozenRowTierPicker.Pick(Math.Max(0, Width - BTN_HEIGHT - _buttons.ColumnWidth - GAP),
												Math.Max(1, Height - PAD * 2),
												_views.Count, CLOCKEDINOUT_TIERS);
			switch (tier)
			{
				case "cards": return Tier.Cards;
				case "chips": return Tier.Chips;
				default:      return Tier.Csv;
			}
		}

		/// <summary>
		/// Width and height feed the tier choice, so each resize picks the tier again before the
		/// repaint.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			_tier = PickTier();
			Invalidate();
		}

		#endregion

		#region  Animation

		/// <summary>
		/// An entering view's progress rises linearly over 320 ms after its own delay: at 320 ms
		/// elapsed, a view delayed 160 ms is at 0.5. Views still waiting or fading, and any
		/// clocked-in view, keep the timer running. The glow pulse and the elapsed-hours text only
		/// move while it ticks.
		/// </summary>
		private void AnimTimer_Tick(object sender, EventArgs e)
		{
			int  elapsed = Environment.TickCount - _animStartTick;
			bool bAny    = false;
			foreach (var v in _views)
			{
				if (v.Entering)
				{
					int local   = elapsed - v.EnterDelayMs;
					// A view still inside its delay keeps its EnterProgress, which is 0 for a new
					// view, so DrawCard skips it.
					if (local < 0) { bAny = true; continue; }
					v.EnterProgress = Math.Min(1f, local / 320f);
					if (v.EnterProgress >= 1f) v.Entering = false; else bAny = true;
				}
				// Keep the green pulse alive while anyone is clocked in.
				if (v.ClockedIn) bAny = true;
			}
			// The last tick still invalidates once, so the final state is painted after the timer
			// stops.
			if (!bAny) _animTimer.Stop();
			Invalidate();
		}

		#endregion

		#region  Paint

		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			// No-op — OnPaint owns the full-control background fill.
		}

		/// <summary>
		/// The background is filled here because OnPaintBackground does nothing. Hit regions are
		/// cleared before drawing so only what this paint draws can be hovered or clicked; while
		/// minimized only the chrome is drawn and no user regions exist.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			var g = e.Graphics;
			g.SmoothingMode     = SmoothingMode.AntiAlias;
			g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

			using (var bg = new SolidBrush(BG_COLOR)) g.FillRectangle(bg, ClientRectangle);

			_hitRegions.Clear();

			if (_chrome.IsMinimized)
			{
				_chrome.Draw(g, this, _bottomPosition, TEXT_COLOR);
				return;
			}

			_buttons.Layout(Font, Width, Height, PAD_H, BTN_HEIGHT, BTNS_GAP);
			// The same available width PickTier uses, starting PAD_H from the left edge and
			// spanning the full height.
			int  btnW      = Math.Max(0, Width - BTN_HEIGHT - _buttons.ColumnWidth - GAP);
			var  rect      = new Rectangle(PAD_H, 0, btnW, Height);
			switch (_tier)
			{
				case Tier.Empty: DrawEmpty(g, rect);   break;
				case Tier.Cards: DrawCards(g, rect);   break;
				case Tier.Chips: DrawChips(g, rect);   break;
				case Tier.Csv:   DrawCsv  (g, rect);   break;
			}

			// The button bar, grip and chrome are drawn after the users so they appear on top.
			_buttons.Draw(g, Font, TEXT_COLOR);
			_grip.Draw(g, this, TEXT_COLOR);
			_chrome.Draw(g, this, _bottomPosition, TEXT_COLOR);
		}

		/// <summary>
		/// Dimmed italic message, centred in the user area, with text chosen by mode.
		/// </summary>
		private void DrawEmpty(Graphics g, Rectangle rect)
		{
			using (var textBrush = new SolidBrush(Color.FromArgb(160, TEXT_COLOR)))
			using (var italic = new Font(Font.FontFamily, 9f, FontStyle.Italic))
			using (var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
				g.DrawString(EmptyText(), italic, textBrush, rect, sf);
		}

		/// <summary>
		/// Lays cards left to right on one row. The first card is always drawn, even when the area
		/// is narrower than a card; later cards are drawn only if they fit whole.
		/// </summary>
		private void DrawCards(Graphics g, Rectangle rect)
		{
			int x = rect.Left;
			int y = rect.Top;
			foreach (var v in _views)
			{
				// Don't paint a card that would be clipped by the row — draw whole cards only.
				if (x + CARD_INNER_WIDTH > rect.Right && x > rect.Left) break; // can't fit another whole card
				var cardOuter = new Rectangle(x, y, CARD_INNER_WIDTH, rect.Height);
				DrawCard(g, cardOuter, v);
				x += CARD_WIDTH;
			}
		}

		/// <summary>
		/// Draws one card and registers its pill as a hit region, with everything scaled by the
		/// enter fade.
		/// </summary>
		private void DrawCard(Graphics g, Rectangle cardOuter, UserView v)
		{
			// Animate enter: scale 0.85 → 1.0 (center), fade 0 → 1.
			float  t    = v.EnterProgress;
			var    rect = cardOuter;
			if (t < 1f && t >= 0f)
			{
				// At t = 0.5, s = 0.925, so a 104 px wide card shrinks by (int)3.9 = 3 px on each
				// side, and alpha becomes 127.
				float s    = 0.85f + (0.15f * t);
				int    dw  = (int)(rect.Width  * (1 - s) / 2f);
				int    dh  = (int)(rect.Height * (1 - s) / 2f);
				rect.Inflate(-dw, -dh);
			}
			int alpha      = (int)(255f * Math.Max(0f, Math.Min(1f, t)));
			// A fully transparent card is not drawn and adds no hit region, so a user still
			// waiting out its delay can't be clicked.
			if (alpha <= 0) return;

			// Place a CHIP_WIDTH pill centered vertically in the cell.
			int chipH      = Math.Min(rect.Height - 4, CHIP_WIDTH);
			var chipRect   = new Rectangle(rect.Left, rect.Top + ((rect.Height - chipH) / 2), rect.Width, chipH);
			// The hit region is the pill, not the glow around it, and while entering it is the
			// scaled rectangle.
			_hitRegions.Add(Tuple.Create((RectangleF)chipRect, v));

			bool bHover    = Equals(_hoveredView, v);

			// Outer glow (running user).
			if (v.ClockedIn)
			{
				// Soft pulsing halo behind the card.
				double pulse     = (Environment.TickCount % 2400) / 2400.0 * Math.PI * 2;
				// The halo pulses on a 2400 ms sine period, with alpha between 15% and 30% of the
				// card's fade alpha, which is 38 to 76 at full fade.
				double intensity = 0.5 + 0.5 * Math.Sin(pulse);
				int    glowAlpha = (int)((float)(0.15 + 0.15 * intensity) * alpha);
				using (var brush = new SolidBrush(Color.FromArgb(glowAlpha, RUNNING_GREEN)))
				{
					var glowRect = chipRect;
					glowRect.Inflate(4, 4);
					FrozenRowGdi.FillRoundedRectangle(g, brush, glowRect, GAP);
				}
			}
			// Hover only brightens the fill, from 8% to 14% of the fade alpha.
			using (var path = FrozenRowGdi.RoundedRectPath(chipRect, 8))
			using (var fill = new SolidBrush(Color.FromArgb((int)(alpha * (bHover ? 0.14 : 0.08)), 255, 255, 255)))
			{
				g.FillPath(fill, path);
				using (var borderPen = new Pen(Color.FromArgb((int)(alpha * 0.08), 255, 255, 255)))
					g.DrawPath(borderPen, path);
			}

			// Timer image from cysafen.Images — running vs stopped. Centered horizontally in the pill.
			var iconRect = new Rectangle(chipRect.Left + ((chipRect.Width - ICON_SIZE) / 2),
										 chipRect.Top  + 4,
										 ICON_SIZE, ICON_SIZE);
			DrawTimerIcon(g, iconRect, v.ClockedIn, alpha);

			// User name below the icon, always at full brightness.
			var nameRect   = new Rectangle(chipRect.Left + 2, iconRect.Bottom + 2, chipRect.Width - 4, 14);
			FrozenRowGdi.DrawEllipsisText(g, Font.FontFamily, v.User.Name, nameRect,
										   TEXT_COLOR, alpha, boldIfFat: true, floorPx: 8.5f);

			// Running users: elapsed hours plus the task or project.
			if (v.ClockedIn)
			{
				var timerRect = new Rectangle(chipRect.Left + 2, nameRect.Bottom, chipRect.Width - 4, 12);
				// The task name takes precedence over the project name; when both are empty the
				// label is just the elapsed hours.
				string taskOrProject = !string.IsNullOrEmpty(v.User.TaskName) ? v.User.TaskName : v.User.ProjectName;
				string sLabel        = FormatElapsed(v.User.ClockInTime) + (string.IsNullOrEmpty(taskOrProject) ? "" : " · " + taskOrProject);
				FrozenRowGdi.DrawEllipsisText(g, Font.FontFamily, sLabel, timerRect,
											   RUNNING_GREEN, alpha, boldIfFat: false, floorPx: 7.5f);
			}
		}

		private void DrawTimerIcon(Graphics g, Rectangle iconRect, bool bClockedIn, int alpha)
		{
			// Clocked in shows the "timer running" image; clocked out shows the "timer not running" image.
			// If the image is unavailable nothing is drawn. The fade alpha is applied via ColorMatrix.
			Image img = bClockedIn ? _timerRunningImage : _timerNotRunningImage;
			if (img == null) return;

			// At full alpha the image is drawn directly, without building ImageAttributes.
			if (alpha >= 255)
			{
				g.DrawImage(img, iconRect);
				return;
			}
			using (var attrs = new ImageAttributes())
			{
				var cm = new ColorMatrix { Matrix33 = alpha / 255f }; // scales the image's existing alpha
				attrs.SetColorMatrix(cm);
				g.DrawImage(img,
							iconRect,
							0, 0, img.Width, img.Height,
							GraphicsUnit.Pixel,
							attrs);
			}
		}

		/// <summary>
		/// Returns the hours since the parsed clock-in time with two decimals, so 90 minutes ago
		/// gives "1.50h". A time in the future gives "0.00h", and an unparseable string gives an
		/// empty string.
		/// </summary>
		private static string FormatElapsed(string sClockInTime)
		{
			if (!DateTimeOffset.TryParse(sClockInTime, out var clockIn)) return "";
			var span = DateTimeOffset.Now - clockIn;
			if (span.TotalMinutes < 0) span = TimeSpan.Zero;
			double hours = span.TotalHours;
			return hours.ToString("0.00") + "h";
		}

		/// <summary>
		/// Rows are centred vertically using RowsNeededForChips. For a 400 px wide, 100 px high
		/// area with 10 views, 4 chips fit per row and 3 rows need 78 px, so the first row starts
		/// 11 px down.
		/// </summary>
		private void DrawChips(Graphics g, Rectangle rect)
		{
			int x = rect.Left;
			int y = rect.Top + Math.Max(0, (rect.Height - RowsNeededForChips(rect) * CHIP_HEIGHT) / 2);

			// Each row takes at least one chip, which matches the minimum of one per row in
			// RowsNeededForChips.
			foreach (var v in _views)
			{
				// Wrap to next row when the next chip wouldn't fit (whole chip rule — never straddle a row).
				if ((x + CHIP_WIDTH) > rect.Right && x > rect.Left)
				{
					x  = rect.Left;
					y += CHIP_HEIGHT;
				}
				var chipRect = new Rectangle(x, y + 2, 86, CHIP_HEIGHT - 6);
				DrawChip(g, chipRect, v);
				x += CHIP_WIDTH;
			}
		}

		/// <summary>
		/// Ceiling division with at least one chip per row and at least one row; 10 views at 4 per
		/// row need 3 rows.
		/// </summary>
		private int RowsNeededForChips(Rectangle rect)
		{
			int perRow = Math.Max(1, rect.Width / CHIP_WIDTH);
			int rows   = (int)Math.Ceiling((double)_views.Count / perRow);
			return Math.Max(1, rows);
		}

		/// <summary>
		/// Registers the chip for hit-testing before drawing it. Chips show only the name;
		/// clocked-in users get a green border, and hover doubles the fill alpha from 20 to 40.
		/// </summary>
		private void DrawChip(Graphics g, Rectangle chipRect, UserView v)
		{
			_hitRegions.Add(Tuple.Create((RectangleF)chipRect, v));
			bool bHover = Equals(_hoveredView, v);

			// Muted fill for every chip; running chips also get a green border.
			using (var path = FrozenRowGdi.RoundedRectPath(chipRect, chipRect.Height / 2))
			{
				using (var fill = new SolidBrush(Color.FromArgb(bHover ? 40 : 20, 255, 255, 255)))
					g.FillPath(fill, path);
				if (v.ClockedIn)
					using (var borderPen = new Pen(Color.FromArgb(160, RUNNING_GREEN), 1.2f))
						g.DrawPath(borderPen, path);
			}

			// Name text — clocked-in people brighter, clocked-out slightly muted.
			var textRect   = new Rectangle(chipRect.Left + GAP, chipRect.Top, chipRect.Width - GAP - 6, chipRect.Height);
			var textColor  = v.ClockedIn ? TEXT_COLOR : Color.FromArgb(200, TEXT_COLOR);
			FrozenRowGdi.DrawEllipsisText(g, Font.FontFamily, v.User.Name, textRect,
										   textColor, 255, boldIfFat: false, floorPx: 8f);
		}

		/// <summary>
		/// Writes names on one line of monospace text separated by bullets, stopping at the first
		/// label after the first one that doesn't fit. Nothing is added to _hitRegions, so names in
		/// this tier give no hover or click.
		/// </summary>
		private void DrawCsv(Graphics g, Rectangle rect)
		{
			using (var monoFont = new Font(FontFamily.GenericMonospace, 8.5f))
			using (var sf       = new StringFormat { LineAlignment = StringAlignment.Center, FormatFlags = StringFormatFlags.NoWrap })
			{
				float x = rect.Left;
				for (int i = 0; i < _views.Count; i++)
				{
					var  v          = _views[i];
					// The separator belongs to the label before it, so each width check includes
					// it; the last name has none.
					string suffix   = (i < _views.Count - 1) ? "   •   " : "";

					string sLabel   = v.User.Name + suffix;
					var szLabel     = g.MeasureString(sLabel, monoFont, PointF.Empty, sf);
					if (x + szLabel.Width > rect.Right && x > rect.Left) break;

					using (var color = new SolidBrush(v.ClockedIn ? TEXT_COLOR : Color.FromArgb(140, TEXT_COLOR)))
						g.DrawString(sLabel, monoFont, color, new RectangleF(x, rect.Top, szLabel.Width, rect.Height), sf);
					x += szLabel.Width;
				}
			}
		}

		/// <summary>
		/// The ring is 42% of the icon's width wide, centred at the top. The arc is the upper half
		/// of an ellipse twice as tall as the space below the ring, so it reaches exactly from the
		/// ring to the icon's bottom. For a 16 px icon the ring is 6.72 px wide and the ellipse
		/// about 20.6 px tall.
		/// </summary>
		private void DrawToggleIcon(Graphics g, RectangleF iconRect, Color color)
		{
			using (var pen = new Pen(color, 1.4f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
			{
				// A simple glyph: a ring above an arc, signalling "toggle".
				float  r1 = iconRect.Width * 0.42f;
				var    c1 = new RectangleF(iconRect.Left + (iconRect.Width - r1) / 2, iconRect.Top, r1, r1);
				g.DrawEllipse(pen, c1);
				float  c2Top = c1.Bottom - 1;
				float  c2H   = Math.Max(2, (iconRect.Bottom - c2Top) * 2);
				var    c2    = new RectangleF(iconRect.Left, c2Top, iconRect.Width, c2H);
				g.DrawArc(pen, c2, 180, 180);
			}
		}

		#endregion

		#region  Mouse

		// OnMouseDown/OnMouseUp BEGIN/END the resize — they don't draw anything.
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// Minimize/close chrome and the minimized pill sit atop the strip — they win over the grip.
			if (_chrome.Bounds(this, _bottomPosition).Contains(e.Location)) return;
			if (_chrome.IsMinimized) return;   // the pill is click-only (restore happens on MouseClick)
			// Only a press outside the chrome on a strip that isn't minimized reaches the grip.
			_grip.HandleMouseDown(this, e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			// Every release goes to the grip, whatever the matching press hit.
			_grip.HandleMouseUp(this, e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			// The minimize/close chrome (and the minimized pill, which spans the whole compressed row) is a
			// small control drawn OVER the strip's hit-testing surface — give it the click cursor + tooltip
			// itself and skip the resize-grip / user / toggle hit-testing entirely.
			if (_chrome.Bounds(this, _bottomPosition).Contains(e.Location) || _chrome.IsMinimized)
			{
				// When the chrome reports no tooltip for the point, the tooltip clears and the
				// cursor returns to the default.
				string sChromeTip = _chrome.HitTestTooltip(this, e.Location, _bottomPosition);
				_toolTip.SetToolTip(this, sChromeTip ?? "");
				Cursor = (sChromeTip != null) ? Cursors.Hand : Cursors.Default;
				return;
			}

			// Let the grip own the cursor + live height update while it's dragged.
			bool bGripHovered, bGripActive      = _grip.HandleMouseMove(this, e, out bGripHovered);
			if (bGripActive) return;
			// Precedence is grip, then users, then buttons. A hovered grip hides user hover, and a
			// hovered grip or user passes null to the button bar, which clears its hover.
			UserView      newHovered            = bGripHovered ? null : HitTestUser(e.Location);
			var     chipHover                   = (bGripHovered || newHovered != null) ? null : _buttons.HitTest(e.Location);
			bool bBtnBarRepaint                 = _buttons.HandleMouseMove(bGripHovered || newHovered != null ? null : e.Location);
			// Repaints only when user hover, grip hover or button-bar hover changed, so plain
			// mouse movement triggers no paint.
			if (!Equals(newHovered, _hoveredView) || bGripHovered != _gripWasHovered || bBtnBarRepaint)
			{
				_hoveredView                    = newHovered;
				_gripWasHovered                 = bGripHovered;
				Invalidate();
			}

			Cursor                              = bGripHovered ? Cursors.SizeNS
																: (newHovered != null || chipHover != null) ? Cursors.Hand : Cursors.Default;
			// The tooltip follows the same precedence, and an empty string clears it.
			if (newHovered != null)
				_toolTip.SetToolTip(this, newHovered.User.TooltipTitle);
			else if (chipHover != null)
				_toolTip.SetToolTip(this, chipHover.TooltipText);
			else if (bGripHovered)
				_toolTip.SetToolTip(this, "Drag to resize this row");
			else
				_toolTip.SetToolTip(this, "");
		}

		/// <summary>
		/// Clears every hover state and the tooltip; the cursor is left unchanged while the grip is
		/// resizing.
		/// </summary>
		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			_toolTip.SetToolTip(this, "");
			bool bGripFormerlyHovered = _grip.ClearHover();
			bool bBarExited           = _buttons.HandleMouseMove(null);
			_gripWasHovered = false;
			if (_hoveredView != null || bGripFormerlyHovered || bBarExited)
			{
				_hoveredView = null;
				if (!_grip.IsResizing) Cursor = Cursors.Default;
				Invalidate();
			}
		}

		/// <summary>
		/// Checks run in order: clicks are ignored during a resize or for buttons other than the
		/// left one. After that come the chrome, the minimized pill, the grip area, the buttons,
		/// and last the users, so a click reaches at most one handler.
		/// </summary>
		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			if (_grip.IsResizing) return;
			if (e.Button != MouseButtons.Left) return;

			if (_chrome.HandleMouseClick(this, e, _bottomPosition)) return;   // minimize/close/restore
			if (_chrome.IsMinimized) return;                                  // pill click = restore only

			if (_grip.Bounds(this).Contains(e.Location)) return; // left to the grip; no stray toggle
			if (_buttons.HandleMouseClick(e.Location)) return;
			UserView hit = HitTestUser(e.Location);
			if (hit != null)
				UserClicked?.Invoke(this, new UserEventArgs(hit.User, hit.ClockedIn));
		}

		/// <summary>
		/// Searches from the most recently drawn region, so where regions overlap the one painted
		/// on top wins. Returns null when the last paint registered no regions.
		/// </summary>
		private UserView HitTestUser(Point pt)
		{
			for (int i = _hitRegions.Count - 1; i >= 0; i--)
				if (_hitRegions[i].Item1.Contains(pt))
					return _hitRegions[i].Item2;
			return null;
		}

		#endregion
	}
}
