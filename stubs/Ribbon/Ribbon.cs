// Stand-in for the ribbon control library: the Ribbon control. A plain drawing: the orb button and
// the tab strip on top, the active tab's panels below, each item as its image with its text under it.
// A click on a tab makes it active, a click on an item raises its Click or opens its drop-down items
// as a menu; the orb button opens the orb menu. Written from st's calls.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms.Classes.Collections;
using System.Windows.Forms.Extras.Classes;

namespace System.Windows.Forms
{
	public class Ribbon : Control
	{
		private const int TabStripHeight = 26;
		private const int PanelCaptionHeight = 18;
		private const int ImageSize = 32;

		private RibbonTab activeTab;
		private Rectangle orbBounds;
		private RibbonItem hoverItem;
		private RibbonTab hoverTab;
		private bool hoverOrb;
		private readonly List<RibbonItem> shownItems = new List<RibbonItem>();
		private readonly ToolTip toolTip = new ToolTip();
		private Font ribbonTabFont;

		public Ribbon()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
				| ControlStyles.ResizeRedraw, true);
			Tabs = new RibbonTabCollection(this);
			OrbDropDown = new RibbonOrbDropDown(this);
			QuickAccessToolbar = new RibbonQuickAccessToolbar(this);
			Dock = DockStyle.Top;
			Height = 150;
		}

		public RibbonTabCollection Tabs { get; }
		public RibbonOrbDropDown OrbDropDown { get; }
		public RibbonQuickAccessToolbar QuickAccessToolbar { get; }
		public RibbonTheme Theme { get; set; } = new RibbonTheme();
		public string OrbText { get { return orbText; } set { orbText = value; Invalidate(); } }
		private string orbText = "";
		public RibbonOrbStyle OrbStyle { get; set; }
		public bool OrbVisible { get; set; } = true;
		public bool CaptionBarVisible { get; set; }
		public int TabSpacing { get; set; } = 4;
		public Font RibbonTabFont { get { return ribbonTabFont ?? Font; } set { ribbonTabFont = value; Invalidate(); } }

		private bool minimized;
		/// <summary>Minimized shows the tab strip only.</summary>
		public bool Minimized { get { return minimized; } set { minimized = value; Invalidate(); } }

		public event EventHandler ActiveTabChanged;

		public RibbonTab ActiveTab
		{
			get { return activeTab; }
			set
			{
				if (value == activeTab) return;
				RibbonTab old = activeTab;
				activeTab = value;
				old?.OnActiveChanged();
				activeTab?.OnActiveChanged();
				ActiveTabChanged?.Invoke(this, EventArgs.Empty);
				Invalidate();
			}
		}

		private RibbonColorTable Colors => Theme?.RendererColorTable ?? new RibbonColorTable();

		#region layout

		private static int TextWidth(string s, Font f) => string.IsNullOrEmpty(s) ? 0 : TextRenderer.MeasureText(s, f).Width;

		private int ItemWidth(RibbonItem item)
		{
			if (item is RibbonSeparator) return 9;
			int w = Math.Max(44, Math.Min(TextWidth(item.Text, Font) + 10, 96));
			return Math.Max(w, item.MinimumSize.Width);
		}

		/// <summary>Sets Bounds of the orb, the tabs, the active tab's panels and their items.</summary>
		private void DoLayout()
		{
			shownItems.Clear();
			int x = 0;
			orbBounds = OrbVisible ? new Rectangle(0, 0, Math.Max(56, TextWidth(OrbText, RibbonTabFont) + 24), TabStripHeight) : Rectangle.Empty;
			x = orbBounds.Right + TabSpacing;
			foreach (RibbonTab tab in Tabs)
			{
				int w = TextWidth(tab.Text, RibbonTabFont) + 20;
				tab.Bounds = new Rectangle(x, 2, w, TabStripHeight - 2);
				x += w + TabSpacing;
			}
			foreach (RibbonTab tab in Tabs)
				foreach (RibbonPanel p in tab.Panels)
				{
					p.Bounds = Rectangle.Empty;
					foreach (RibbonItem i in p.Items) i.Bounds = Rectangle.Empty;
				}
			if (activeTab == null || minimized) return;

			int top = TabStripHeight + 3, bottom = Height - 3;
			x = 4;
			foreach (RibbonPanel p in activeTab.Panels)
			{
				int px = x, ix = x + 4;
				foreach (RibbonItem item in p.Items)
				{
					if (!item.Visible) continue;
					int w = ItemWidth(item);
					item.Bounds = new Rectangle(ix, top + 2, w, bottom - PanelCaptionHeight - top - 4);
					shownItems.Add(item);
					ix += w + 2;
				}
				int pw = Math.Max(ix - px + 2, TextWidth(p.Text, Font) + 12);
				p.Bounds = new Rectangle(px, top, pw, bottom - top);
				x += pw + 3;
			}
		}

		#endregion

		#region painting

		protected override void OnPaint(PaintEventArgs e)
		{
			DoLayout();
			Graphics g = e.Graphics;
			RibbonColorTable c = Colors;
			g.Clear(c.RibbonBackground);

			if (OrbVisible)
			{
				using (Brush b = new SolidBrush(hoverOrb ? ControlPaint.Light(c.OrbBackground) : c.OrbBackground))
					g.FillRectangle(b, orbBounds);
				TextRenderer.DrawText(g, OrbText, RibbonTabFont, orbBounds, c.OrbText,
					TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
			}

			Rectangle body = new Rectangle(0, TabStripHeight, Width - 1, Height - TabStripHeight - 1);
			if (!minimized)
			{
				using (Brush b = new SolidBrush(c.PanelBackground)) g.FillRectangle(b, body);
				using (Pen pen = new Pen(c.TabBorder)) g.DrawRectangle(pen, body);
			}

			foreach (RibbonTab tab in Tabs)
			{
				Rectangle r = tab.Bounds;
				if (tab == activeTab)
				{
					using (Brush b = new SolidBrush(c.TabActiveBackground)) g.FillRectangle(b, r.X, r.Y, r.Width, r.Height + 1);
					using (Pen pen = new Pen(c.TabBorder))
						g.DrawLines(pen, new[] { new Point(r.X, r.Bottom), new Point(r.X, r.Y), new Point(r.Right, r.Y), new Point(r.Right, r.Bottom) });
				}
				else if (tab == hoverTab)
				{
					using (Brush b = new SolidBrush(c.TabHoverBackground)) g.FillRectangle(b, r);
				}
				TextRenderer.DrawText(g, tab.Text, RibbonTabFont, r, c.TabText,
					TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
			}

			if (activeTab != null && !minimized)
			{
				foreach (RibbonPanel p in activeTab.Panels)
				{
					Rectangle r = p.Bounds;
					using (Pen pen = new Pen(c.PanelSeparator)) g.DrawLine(pen, r.Right, r.Top + 2, r.Right, r.Bottom - 2);
					TextRenderer.DrawText(g, p.Text, Font, new Rectangle(r.X, r.Bottom - PanelCaptionHeight, r.Width, PanelCaptionHeight),
						c.PanelText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
					foreach (RibbonItem item in p.Items)
						if (item.Visible) PaintItem(g, item, c);
				}
			}
			base.OnPaint(e);
		}

		private void PaintItem(Graphics g, RibbonItem item, RibbonColorTable c)
		{
			Rectangle r = item.Bounds;
			if (item is RibbonSeparator)
			{
				using (Pen pen = new Pen(c.PanelSeparator)) g.DrawLine(pen, r.X + r.Width / 2, r.Top + 2, r.X + r.Width / 2, r.Bottom - 2);
				return;
			}
			if (item.Checked || (item == hoverItem && item.Enabled))
			{
				using (Brush b = new SolidBrush(item == hoverItem ? c.ButtonHoverBackground : c.ButtonCheckedBackground)) g.FillRectangle(b, r);
				using (Pen pen = new Pen(c.ButtonBorderHover)) g.DrawRectangle(pen, r.X, r.Y, r.Width - 1, r.Height - 1);
			}
			Image img = item.DrawImage;
			Rectangle ir = new Rectangle(r.X + (r.Width - ImageSize) / 2, r.Y + 3, ImageSize, ImageSize);
			if (img != null)
			{
				if (item.Enabled) g.DrawImage(img, ir);
				else using (Bitmap bmp = new Bitmap(img, ImageSize, ImageSize)) ControlPaint.DrawImageDisabled(g, bmp, ir.X, ir.Y, c.PanelBackground);
			}
			string text = item.Text;
			if (item is RibbonCheckBox) text = (item.Checked ? "[x] " : "[ ] ") + text;
			if (item is RibbonTextBox tb) text = text + " " + tb.TextBoxText;
			Rectangle tr = new Rectangle(r.X + 1, ir.Bottom + 2, r.Width - 2, r.Bottom - ir.Bottom - 2);
			TextRenderer.DrawText(g, text, Font, tr, item.Enabled ? c.ButtonText : SystemColors.GrayText,
				TextFormatFlags.HorizontalCenter | TextFormatFlags.Top | TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis);
			if (item is RibbonButton btn && btn.DropDownItems.Count > 0)
			{
				int ax = r.X + r.Width / 2, ay = r.Bottom - 6;
				using (Brush b = new SolidBrush(c.ButtonText))
					g.FillPolygon(b, new[] { new Point(ax - 3, ay - 2), new Point(ax + 4, ay - 2), new Point(ax, ay + 2) });
			}
		}

		#endregion

		#region mouse

		private RibbonItem ItemAt(Point pt)
		{
			foreach (RibbonItem item in shownItems)
				if (item.Bounds.Contains(pt) && !(item is RibbonSeparator)) return item;
			return null;
		}

		private RibbonTab TabAt(Point pt)
		{
			foreach (RibbonTab tab in Tabs)
				if (tab.Bounds.Contains(pt)) return tab;
			return null;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			RibbonItem item = ItemAt(e.Location);
			RibbonTab tab = TabAt(e.Location);
			bool orb = orbBounds.Contains(e.Location);
			if (item == hoverItem && tab == hoverTab && orb == hoverOrb) return;
			if (item != hoverItem) toolTip.SetToolTip(this, item?.ToolTip ?? "");
			hoverItem = item; hoverTab = tab; hoverOrb = orb;
			Invalidate();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			hoverItem = null; hoverTab = null; hoverOrb = false;
			Invalidate();
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			if (e.Button != MouseButtons.Left) return;
			if (OrbVisible && orbBounds.Contains(e.Location))
			{
				ShowMenu(OrbDropDown.MenuItems, new Point(orbBounds.Left, orbBounds.Bottom));
				return;
			}
			RibbonTab tab = TabAt(e.Location);
			if (tab != null)
			{
				ActiveTab = tab;
				return;
			}
			RibbonItem item = ItemAt(e.Location);
			if (item == null || !item.Enabled) return;
			if (item is RibbonButton btn && btn.OpensDropDown)
				ShowMenu(btn.DropDownItems, new Point(item.Bounds.Left, item.Bounds.Bottom));
			else if (item is RibbonButton split && split.DropDownItems.Count > 0 && e.Y > item.Bounds.Bottom - 12)
				ShowMenu(split.DropDownItems, new Point(item.Bounds.Left, item.Bounds.Bottom));
			else
				item.PerformClick();
			Invalidate();
		}

		#endregion

		#region menus

		/// <summary>Opens items as a menu at pt (ribbon coordinates).</summary>
		private void ShowMenu(RibbonItemCollection items, Point pt)
		{
			ContextMenuStrip menu = new ContextMenuStrip { BackColor = Colors.OrbDropDownBack, ForeColor = Colors.ButtonText };
			AddMenuItems(menu, menu.Items, items);
			menu.Closed += (s, e) => BeginInvoke(menu.Dispose);
			menu.Show(this, pt);
		}

		private void AddMenuItems(ContextMenuStrip root, ToolStripItemCollection target, RibbonItemCollection items)
		{
			foreach (RibbonItem item in items)
			{
				if (!item.Visible) continue;
				RibbonItem it = item;
				if (it is RibbonSeparator)
				{
					if (target.Count > 0) target.Add(new ToolStripSeparator());
					if (!string.IsNullOrEmpty(it.Text))
						target.Add(new ToolStripLabel(it.Text) { Font = new Font(Font, FontStyle.Bold) });
				}
				else if (it is RibbonCheckBox)
				{
					ToolStripMenuItem mi = new ToolStripMenuItem(it.Text) { Checked = it.Checked, ToolTipText = it.ToolTip, Enabled = it.Enabled };
					mi.Click += (s, e) => { it.PerformClick(); mi.Checked = it.Checked; };
					target.Add(mi);
				}
				else if (it is RibbonComboBox combo)
				{
					ToolStripMenuItem mi = new ToolStripMenuItem(ComboText(combo)) { ToolTipText = it.ToolTip, Enabled = it.Enabled };
					foreach (RibbonItem choice in combo.DropDownItems)
					{
						RibbonItem ch = choice;
						ToolStripMenuItem ci = new ToolStripMenuItem(ch.Text) { Checked = ch == combo.SelectedItem };
						ci.Click += (s, e) => combo.OnDropDownItemClicked(ch);
						mi.DropDownItems.Add(ci);
					}
					target.Add(mi);
				}
				else if (it is RibbonTextBox tbItem)
				{
					target.Add(new ToolStripControlHost(TextBoxRow(tbItem)) { ToolTipText = it.ToolTip, Enabled = it.Enabled });
				}
				else if (it is RibbonLabel)
				{
					target.Add(new ToolStripLabel(it.Text) { ForeColor = Colors.PanelText });
				}
				else
				{
					ToolStripMenuItem mi = new ToolStripMenuItem(it.Text, it.DrawImage)
					{
						ToolTipText = (it as RibbonDescriptionMenuItem)?.Description ?? it.ToolTip,
						Enabled = it.Enabled,
						Checked = it.Checked,
						ShortcutKeyDisplayString = it.AltKey
					};
					RibbonButton btn = it as RibbonButton;
					if (btn != null && btn.DropDownItems.Count > 0)
						AddMenuItems(root, mi.DropDownItems, btn.DropDownItems);
					if (btn == null || !btn.OpensDropDown)
						mi.Click += (s, e) => { root.Close(); it.PerformClick(); };
					target.Add(mi);
				}
			}
		}

		private static string ComboText(RibbonComboBox combo) =>
			string.IsNullOrEmpty(combo.TextBoxText) ? combo.Text : combo.Text + ": " + combo.TextBoxText;

		/// <summary>A caption and a text box (and up/down buttons for a RibbonUpDown) kept in step with the item.</summary>
		private Control TextBoxRow(RibbonTextBox item)
		{
			int labelWidth = item.LabelWidth > 0 ? item.LabelWidth : TextWidth(item.Text, Font) + 8;
			FlowLayoutPanel row = new FlowLayoutPanel { AutoSize = true, WrapContents = false, BackColor = Color.Transparent, Margin = Padding.Empty };
			row.Controls.Add(new Label { Text = item.Text, Width = labelWidth, TextAlign = ContentAlignment.MiddleLeft, Height = 22 });
			TextBox tb = new TextBox { Text = item.TextBoxText, Width = item.TextBoxWidth > 0 ? item.TextBoxWidth : 100 };
			tb.TextChanged += (s, e) => item.TextBoxText = tb.Text;
			row.Controls.Add(tb);
			if (item is RibbonUpDown ud)
			{
				Button up = new Button { Text = "\u25B2", Width = 24, Height = 22 };
				Button down = new Button { Text = "\u25BC", Width = 24, Height = 22 };
				up.MouseClick += (s, e) => { ud.OnUpButtonClicked(e); tb.Text = ud.TextBoxText; };
				down.MouseClick += (s, e) => { ud.OnDownButtonClicked(e); tb.Text = ud.TextBoxText; };
				row.Controls.Add(up);
				row.Controls.Add(down);
			}
			return row;
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing) toolTip.Dispose();
			base.Dispose(disposing);
		}
	}
}
