using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// Draws a moving dotted outline around ScreenBounds for a short while, to show the user
    /// where something just opened; it then closes itself.
    /// </summary>
    public class DottedLineHighlighter
    {
        public Rectangle ScreenBounds;

        private const int nThickness = 3;
        private const int nTicks = 20;

        // The outline never takes the focus from the window it points at.
        private class OutlineForm : Form
        {
            protected override bool ShowWithoutActivation { get { return true; } }
        }

        public void Animate()
        {
            Rectangle Bounds = Rectangle.Inflate(ScreenBounds, nThickness, nThickness);
            Form Outline = new OutlineForm
            {
                FormBorderStyle = FormBorderStyle.None,
                StartPosition = FormStartPosition.Manual,
                ShowInTaskbar = false,
                TopMost = true,
                BackColor = Color.White,
                Bounds = Bounds
            };
            // Only the frame is part of the window, so the control inside stays visible and usable.
            Region Frame = new Region(new Rectangle(0, 0, Bounds.Width, Bounds.Height));
            Frame.Exclude(new Rectangle(nThickness, nThickness, Bounds.Width - 2 * nThickness, Bounds.Height - 2 * nThickness));
            Outline.Region = Frame;

            float fOffset = 0;
            Outline.Paint += (s, e) =>
            {
                using (Pen DottedPen = new Pen(Color.RoyalBlue, nThickness * 2) { DashStyle = DashStyle.Dot, DashOffset = fOffset })
                {
                    e.Graphics.DrawRectangle(DottedPen, 0, 0, Bounds.Width - 1, Bounds.Height - 1);
                }
            };

            int nTick = 0;
            Timer AnimateTimer = new Timer { Interval = 100 };
            AnimateTimer.Tick += (s, e) =>
            {
                fOffset += 1;
                Outline.Invalidate();
                if (++nTick < nTicks) return;
                AnimateTimer.Stop();
                AnimateTimer.Dispose();
                Outline.Close();
            };
            Outline.Show();
            AnimateTimer.Start();
        }
    }
}
