// Stand-in for the DockPanelSuite VS2015 theme package: the caption of a tool window pane. A plain
// drawing of the pane's caption text with an x that closes the active content; dragging the caption
// is left to the library's DockPaneCaptionBase.
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace WeifenLuo.WinFormsUI.ThemeVS2015
{
	public class VS2015DockPaneCaptionFactory : DockPanelExtender.IDockPaneCaptionFactory
	{
		public DockPaneCaptionBase CreateDockPaneCaption(DockPane pane) => new VS2015DockPaneCaption(pane);
	}

	public class VS2015DockPaneCaption : DockPaneCaptionBase
	{
		private const int CloseSize = 14;

		public VS2015DockPaneCaption(DockPane pane) : base(pane)
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
				| ControlStyles.ResizeRedraw, true);
		}

		protected override int MeasureHeight() => Font.Height + 8;

		private Rectangle CloseBox => new Rectangle(Width - CloseSize - 4, (Height - CloseSize) / 2, CloseSize, CloseSize);

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			bool active = DockPane.IsActivated;
			g.Clear(active ? Color.FromArgb(255, 242, 157) : Color.FromArgb(77, 96, 130));
			Color fore = active ? Color.Black : Color.White;
			TextRenderer.DrawText(g, DockPane.CaptionText, Font, new Rectangle(4, 0, Width - CloseSize - 12, Height), fore,
				TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
			Rectangle c = CloseBox;
			using (Pen pen = new Pen(fore, 1.5f))
			{
				g.DrawLine(pen, c.Left + 3, c.Top + 3, c.Right - 3, c.Bottom - 3);
				g.DrawLine(pen, c.Right - 3, c.Top + 3, c.Left + 3, c.Bottom - 3);
			}
			base.OnPaint(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (e.Button == MouseButtons.Left && CloseBox.Contains(e.Location) && DockPane.ActiveContent != null)
				DockPane.CloseActiveContent();
		}

		protected override void OnRefreshChanges() { Invalidate(); }
	}
}
