using System.Drawing;
using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// HomeStartHere arrow control — a bare blue >-shaped chevron drawn between
    /// consecutive numbered steps in HomeStartHerePanel's FlowLayoutPanel, vertically
    /// centered on the step row.
    /// </summary>
    public class HomeStartHereArrow : Control
    {
        public HomeStartHereArrow()
        {
            SetStyle(ControlStyles.UserPaint |
                     ControlStyles.ResizeRedraw |
                     ControlStyles.SupportsTransparentBackColor |
                     ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
            Size = new Size(14, 22);
            TabStop = false;
        }

        /// <summary>
        /// The chevron is drawn around Height / 2, so it stays vertically centred whatever height
        /// the flow panel gives it.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            using (Pen aPen = new Pen(HomeCardPanel.HoverBorderColor, 1.8f))
            {
                int nMidY = Height / 2;
                g.DrawLine(aPen, 4, nMidY - 5, 9, nMidY);
                g.DrawLine(aPen, 9, nMidY, 4, nMidY + 5);
            }
        }
    }
}
