// Stand-in for the DockPanelSuite VS2015 theme package: the strip of tabs of a dock pane. A plain
// drawing: one tab a content with its text, the active one highlighted. A click selects a tab (the
// library's DockPaneStripBase does the selecting from HitTest) and activates its content, the x of a
// document tab closes it. A content activated in the pane or a click in it makes it the active pane.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace WeifenLuo.WinFormsUI.ThemeVS2015
{
	public class VS2015DockPaneStripFactory : DockPanelExtender.IDockPaneStripFactory
	{
		public DockPaneStripBase CreateDockPaneStrip(DockPane pane) => new VS2015DockPaneStrip(pane);
	}

	public class VS2015DockPaneStrip : DockPaneStripBase, IMessageFilter
	{
		private static readonly Color Back = Color.FromArgb(41, 57, 85);
		private static readonly Color ActiveBack = Color.FromArgb(255, 242, 157);
		private static readonly Color InactiveBack = Color.FromArgb(77, 96, 130);
		private const int CloseSize = 14;

		public VS2015DockPaneStrip(DockPane pane) : base(pane)
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
				| ControlStyles.ResizeRedraw, true);
			Application.AddMessageFilter(this);
		}

		protected override void Dispose(bool disposing)
		{
			Application.RemoveMessageFilter(this);
			base.Dispose(disposing);
		}

		// A mouse button pressed on a control of the pane's contents (its grid) activates the pane.
		public bool PreFilterMessage(ref Message m)
		{
			Control target = m.Msg == 0x201 || m.Msg == 0x204 ? Control.FromChildHandle(m.HWnd) : null;	// WM_LBUTTONDOWN, WM_RBUTTONDOWN
			if (target != null && target != this && DockPane.Contains(target))
				ActivatePane();
			return false;
		}

		private bool IsDocument => Appearance == DockPane.AppearanceStyle.Document;

		protected override int MeasureHeight() => Font.Height + 10;

		/// <summary>Lays the tabs out left to right and records each one's Rectangle.</summary>
		private void LayoutTabs()
		{
			int x = 2;
			for (int i = 0; i < Tabs.Count; i++)
			{
				Tab tab = Tabs[i];
				int w = TextRenderer.MeasureText(tab.Content.DockHandler.TabText ?? "", Font).Width + 12 + (IsDocument ? CloseSize + 4 : 0);
				tab.Rectangle = new Rectangle(x, 2, w, Height - 2);
				x += w + 1;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			LayoutTabs();
			Graphics g = e.Graphics;
			g.Clear(Back);
			for (int i = 0; i < Tabs.Count; i++)
			{
				Tab tab = Tabs[i];
				Rectangle r = tab.Rectangle ?? Rectangle.Empty;
				bool active = tab.Content == DockPane.ActiveContent;
				using (Brush b = new SolidBrush(active ? ActiveBack : InactiveBack)) g.FillRectangle(b, r);
				Color fore = active ? Color.Black : Color.White;
				TextRenderer.DrawText(g, tab.Content.DockHandler.TabText, Font, new Rectangle(r.X + 6, r.Y, r.Width - 6, r.Height), fore,
					TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
				if (IsDocument)
				{
					Rectangle c = CloseBox(r);
					using (Pen pen = new Pen(fore, 1.5f))
					{
						g.DrawLine(pen, c.Left + 3, c.Top + 3, c.Right - 3, c.Bottom - 3);
						g.DrawLine(pen, c.Right - 3, c.Top + 3, c.Left + 3, c.Bottom - 3);
					}
				}
			}
			base.OnPaint(e);
		}

		private static Rectangle CloseBox(Rectangle tab) =>
			new Rectangle(tab.Right - CloseSize - 4, tab.Y + (tab.Height - CloseSize) / 2, CloseSize, CloseSize);

		// The library's strip shows a clicked tab's content; its pane activates the content on the
		// click's WM_MOUSEACTIVATE, which Mono does not send.
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			int index = HitTest(e.Location);
			if (e.Button == MouseButtons.Left && index >= 0 && !(IsDocument && CloseBox(Tabs[index].Rectangle ?? Rectangle.Empty).Contains(e.Location)))
				Tabs[index].Content.DockHandler.Activate();
			ActivatePane();
		}

		// Under Mono the dock panel tracks no focus: its active pane stays null and its active document
		// pane the first one. This pane, where a content was activated or a click landed, becomes its
		// active document pane (as the focus hook does under Windows) and it works out its active
		// document again as its layout resumes.
		private void ActivatePane()
		{
			DockPanel panel = DockPane.DockPanel;
			object focus = typeof(DockPanel).GetField("m_focusManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
			if (DockPane.DockState == DockState.Document)
				focus.GetType().GetField("m_activeDocumentPane", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(focus, DockPane);
			panel.SuspendLayout(true);
			panel.ResumeLayout(true, true);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			int index = HitTest(e.Location);
			if (IsDocument && e.Button == MouseButtons.Left && index >= 0 && CloseBox(Tabs[index].Rectangle ?? Rectangle.Empty).Contains(e.Location))
				TryCloseTab(index);
		}

		protected override void OnRefreshChanges() { Invalidate(); }

		protected override void EnsureTabVisible(IDockContent content) { Invalidate(); ActivatePane(); }

		protected override int HitTest(Point point)
		{
			LayoutTabs();
			for (int i = 0; i < Tabs.Count; i++)
				if ((Tabs[i].Rectangle ?? Rectangle.Empty).Contains(point)) return i;
			return -1;
		}

		public override GraphicsPath GetOutline(int index)
		{
			GraphicsPath path = new GraphicsPath();
			Rectangle r = index >= 0 && index < Tabs.Count ? Tabs[index].Rectangle ?? Rectangle.Empty : Rectangle.Empty;
			path.AddRectangle(RectangleToScreen(r));
			path.AddRectangle(DockPane.RectangleToScreen(DockPane.ClientRectangle));
			return path;
		}

		protected override Rectangle GetTabBounds(Tab tab) => tab.Rectangle ?? Rectangle.Empty;
	}
}
