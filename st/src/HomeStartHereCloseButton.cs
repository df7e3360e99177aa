/*
 * Draws and drives a round-cornered × dismiss button. The mouse enter and leave overrides flip one
 * hover flag and repaint, and OnPaint uses that flag to choose between a grey × and a blue × on a
 * faint blue disc. Return or Space raises the same Click event as a mouse click.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// HomeStartHere × dismiss button — turns this design's hover blue on
    /// mouse-over; sized and placed by HomeStartHerePanel.
    /// </summary>
    public class HomeStartHereCloseButton : Control
    {
        /// <summary>
        /// True only between MouseEnter and MouseLeave; OnPaint reads it to pick the hover disc and
        /// the pen colour.
        /// </summary>
        private bool bHot;

        public HomeStartHereCloseButton()
        {
            SetStyle(ControlStyles.UserPaint |
                     ControlStyles.ResizeRedraw |
                     ControlStyles.SupportsTransparentBackColor |
                     ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
            // The button must be able to take focus, or OnKeyDown never sees the Return and Space
            // keys handled below.
            TabStop = true;
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            bHot = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            bHot = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Both keys go through OnClick, so handlers of the Click event run the same way for
            // keyboard and mouse, and the key is marked handled.
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Space)
            {
                OnClick(EventArgs.Empty);
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            if (bHot)
            {
                using (SolidBrush aHoverBrush = new SolidBrush(Color.FromArgb(40, HomeCardPanel.HoverBorderColor)))
                {
                    // Width - 1 and Height - 1 keep the disc's right and bottom edges inside the
                    // client area.
                    g.FillEllipse(aHoverBrush, 0, 0, Width - 1, Height - 1);
                }
            }

            using (Pen aPen = new Pen(bHot ? HomeCardPanel.HoverBorderColor : Color.FromArgb(102, 102, 102), 1.8f))
            {
                // At the 24px size set by HomeStartHerePanel, both strokes run from 7 to 16 on
                // each axis, a 9px × centred in the button.
                int nInset = 7;
                g.DrawLine(aPen, nInset, nInset, Width - nInset - 1, Height - nInset - 1);
                g.DrawLine(aPen, Width - nInset - 1, nInset, nInset, Height - nInset - 1);
            }
        }
    }
}
