/*
 * Draws a round, labeled control that grows about its own center while hovered and asks its owning
 * planet panel to start a pulse ring whenever the mouse enters. A 15 ms timer moves a hover blend
 * toward the target set by enter and leave, and each tick resizes and recenters the control from
 * that blend before repainting. Painting fills the square with the card background, draws a filled
 * circle, and switches from the short to the full label once the blend passes one half.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// Circular "home" control drawn in the middle of the LINKS planet.
    /// Smoothly scales about its own center on mouse hover and notifies the
    /// <see cref="HomePlanetPanel"/> to fire its outward pulse ring animation.
    /// </summary>
    public class HomePlanetCore : Control
    {
        private readonly System.Windows.Forms.Timer ScaleTimer = new System.Windows.Forms.Timer();
        private readonly string sShortLabel;
        private readonly string sFullLabel;
        private readonly int nBaseSize;
        private readonly HomePlanetPanel PlanetPanel;

        /// <summary>
        /// Runs from 0 at base size to 1 at 35 percent larger, and is clamped to that range by the
        /// tick handler.
        /// </summary>
        private float dHoverBlend;
        private bool bHoverTarget;

        public HomePlanetCore(HomePlanetPanel Planet, string sShort, string sFull, int nSize)
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer
                | ControlStyles.ResizeRedraw
                | ControlStyles.UserPaint, true);

            PlanetPanel = Planet;
            sShortLabel = sShort;
            sFullLabel = sFull;
            nBaseSize = nSize;

            Size = new Size(nSize, nSize);
            Font = new Font("Arial", 8f, FontStyle.Bold);
            Cursor = Cursors.Default;

            // With a step of 0.2/3 (about 0.0667), a full grow or shrink takes 15 ticks, roughly
            // 225 ms.
            ScaleTimer.Interval = 15;
            ScaleTimer.Tick += ScaleTimer_Tick;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer belongs to this control, so it is released here along with it.
                ScaleTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            bHoverTarget = true;
            ScaleTimer.Start();
            // The pulse is restarted on every enter, resetting any ring already expanding.
            PlanetPanel.StartCorePulse();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            bHoverTarget = false;
            // The timer is started again on leave so the blend runs back down even mid-grow; it
            // stops itself at either end.
            ScaleTimer.Start();
        }

        private void ScaleTimer_Tick(object sender, EventArgs e)
        {
            dHoverBlend += bHoverTarget ? 0.2f / 3f : -0.2f / 3f;
            if (dHoverBlend <= 0f)
            {
                dHoverBlend = 0f;
                ScaleTimer.Stop();
            }
            if (dHoverBlend >= 1f)
            {
                dHoverBlend = 1f;
                ScaleTimer.Stop();
            }

            // The center is read from the current bounds before resizing, so growth stays
            // centered. For example, a base of 40 at blend 1 gives (int)(40 * 1.35) = 54, and the
            // location moves 7 pixels up and left.
            int nCenterX = Left + (Width / 2);
            int nCenterY = Top + (Height / 2);
            int nSize = (int)(nBaseSize * (1f + (0.35f * dHoverBlend)));

            Location = new Point(nCenterX - (nSize / 2), nCenterY - (nSize / 2));
            Size = new Size(nSize, nSize);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            // Background matches the planet's card fill
            using (SolidBrush Bg = new SolidBrush(HomeCardPanel.CardBackgroundColor))
            {
                g.FillRectangle(Bg, ClientRectangle);
            }

            // Solid pink circle
            Rectangle rCircle = new Rectangle(0, 0, Width - 1, Height - 1);
            using (SolidBrush Fill = new SolidBrush(HomeCardPanel.HoverBorderColor))
            {
                g.FillEllipse(Fill, rCircle);
            }

            // Text toggles at the midpoint of the hover blend
            string sLabel = (dHoverBlend > 0.5f) ? sFullLabel : sShortLabel;

            StringFormat Fmt = new StringFormat();
            Fmt.Alignment = StringAlignment.Center;
            Fmt.LineAlignment = StringAlignment.Center;

            // The label box is inset 4 pixels on each side so centered text keeps clear of the
            // circle's bounding edge.
            RectangleF rText = new RectangleF(4, 4, Width - 8, Height - 8);
            using (SolidBrush TextBrush = new SolidBrush(Color.White))
            {
                g.DrawString(sLabel, Font, TextBrush, rText, Fmt);
            }
        }
    }
}
