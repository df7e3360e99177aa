using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// Space-themed LINKS panel. Draws a planet disc around a pulsing orbital
    /// core and highlights the tracked child controls when they are hovered.
    /// </summary>
    public class HomePlanetPanel : Panel
    {
        private readonly System.Windows.Forms.Timer HoverBlendTimer = new System.Windows.Forms.Timer();
        private readonly System.Windows.Forms.Timer LeaveDebounceTimer = new System.Windows.Forms.Timer();
        private readonly System.Windows.Forms.Timer PulseTimer = new System.Windows.Forms.Timer();
        private int nHoverChildren;
        private float dHoverBlend;
        private bool bHoverTarget;

        private System.Windows.Forms.Control HoveredChild;

        private Point CoreCenter;
        private int nCoreBaseRadius;
        private float dPulseProgress;
        private bool bPulseActive;

        public HomePlanetPanel()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer
                | ControlStyles.ResizeRedraw
                | ControlStyles.UserPaint, true);

            HoverBlendTimer.Interval = 15;
            HoverBlendTimer.Tick += HoverBlendTimer_Tick;

            LeaveDebounceTimer.Interval = 80;
            LeaveDebounceTimer.Tick += LeaveDebounceTimer_Tick;

            PulseTimer.Interval = 20;
            PulseTimer.Tick += PulseTimer_Tick;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                HoverBlendTimer.Dispose();
                LeaveDebounceTimer.Dispose();
                PulseTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Provides the core's center and base radius to the panel so it can
        /// draw the pulse ring around the core.
        /// </summary>
        public void SetCoreGeometry(Point CenterPoint, int nBaseRadius)
        {
            CoreCenter = CenterPoint;
            nCoreBaseRadius = nBaseRadius;
        }

        /// <summary>
        /// Wires hover-tracking events of a child control so that
        /// moving between any tracked child (including the core) does not
        /// cause flicker.
        /// </summary>
        public void TrackChildHover(Control Child)
        {
            Child.MouseEnter += Child_MouseEnter;
            Child.MouseLeave += Child_MouseLeave;
        }

        private void Child_MouseEnter(object sender, EventArgs e)
        {
            // A pending leave is cancelled so that moving from one tracked child straight into
            // another never lets the backdrop start fading out.
            LeaveDebounceTimer.Stop();

            nHoverChildren += 1;
            // Only the transition from no hovered child to one starts the fade-in; further enters
            // while already hovered just move the highlighted button.
            if (nHoverChildren == 1 && !bHoverTarget)
            {
                bHoverTarget = true;
                HoverBlendTimer.Start();
            }

            HoveredChild = sender as Control;
            Invalidate();
        }

        private void Child_MouseLeave(object sender, EventArgs e)
        {
            // Clamped at zero so an unmatched leave cannot drive the count negative and block the
            // next fade-in.
            nHoverChildren = Math.Max(0, nHoverChildren - 1);

            if (nHoverChildren == 0)
            {
                // Stop before Start restarts the full 80 ms wait rather than keeping a partly
                // elapsed one.
                LeaveDebounceTimer.Stop();
                LeaveDebounceTimer.Start();
            }

            // Only clear the outline if the leaving control is still the one drawn; when an enter
            // on another child arrived first, its outline stays.
            if (HoveredChild == sender as Control)
            {
                HoveredChild = null;
                Invalidate();
            }
        }

        private void LeaveDebounceTimer_Tick(object sender, EventArgs e)
        {
            LeaveDebounceTimer.Stop();

            // Re-checked because a child may have been entered after the timer was armed; fading
            // out only happens if nothing is hovered after the delay.
            if (nHoverChildren == 0)
            {
                bHoverTarget = false;
                HoverBlendTimer.Start();
            }
        }

        private void HoverBlendTimer_Tick(object sender, EventArgs e)
        {
            // Steps of 0.1 every 15 ms give a fade of roughly ten ticks, about 150 ms, in either
            // direction.
            dHoverBlend += bHoverTarget ? 0.1f : -0.1f;

            // Both ends clamp and stop the timer, so the blend always stays in 0..1.
            if (dHoverBlend <= 0f)
            {
                dHoverBlend = 0f;
                HoverBlendTimer.Stop();
            }
            if (dHoverBlend >= 1f)
            {
                dHoverBlend = 1f;
                HoverBlendTimer.Stop();
            }

            Invalidate();
        }

        /// <summary>
        /// Triggers a single outward ring pulse from the orbital core
        /// centered on the core itself. Called when the mouse enters the core.
        /// </summary>
        public void StartCorePulse()
        {
            // Restarting resets progress, so re-entering the core mid-pulse starts a fresh ring
            // instead of running two.
            dPulseProgress = 0f;
            bPulseActive = true;
            PulseTimer.Start();
        }

        private void PulseTimer_Tick(object sender, EventArgs e)
        {
            // One seventieth per tick; at a 20 ms interval the ring takes about 70 ticks, roughly
            // 1.4 s, to finish.
            dPulseProgress += 0.014285714f;
            if (dPulseProgress >= 1f)
            {
                dPulseProgress = 1f;
                bPulseActive = false;
                PulseTimer.Stop();
            }
            Invalidate();
        }

        private static Color Blend(Color a, Color b, float t)
        {
            // t is clamped, so each channel stays between the two inputs and Color.FromArgb never
            // gets a value outside 0..255.
            t = Math.Max(0f, Math.Min(1f, t));
            int nA = (int)(a.A + (b.A - a.A) * t);
            int nR = (int)(a.R + (b.R - a.R) * t);
            int nG = (int)(a.G + (b.G - a.G) * t);
            int nB = (int)(a.B + (b.B - a.B) * t);
            return Color.FromArgb(nA, nR, nG, nB);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // Clearing with the parent's colour makes the corners outside the round disc blend
            // into whatever the panel sits on.
            using (SolidBrush Bg = new SolidBrush(
                Parent != null ? Parent.BackColor : BackColor))
            {
                g.FillRectangle(Bg, ClientRectangle);
            }

            // Planet disc — dark card fill that matches the cards. A subtle,
            // multi-layer drop shadow (a stack of nested, progressively
            // larger, progressively fainter offset ellipses) stands in for a
            // real Gaussian blur, which GDI+ doesn't offer for arbitrary paths.
            Rectangle rPlanet = new Rectangle(8, 8, Width - 16, Height - 16);

            const int nShadowSpread = 4;
            const int nShadowOffset = 3;
            // Outermost layer first: alpha goes 4, 5, 6, 10 as the ellipses shrink from 4 to 1 px
            // of growth, all shifted 3 px down.
            for (int nLayer = nShadowSpread; nLayer >= 1; nLayer -= 1)
            {
                int nGrow = nLayer;
                // weight the darkest at the edges, fading toward the outside
                int nAlpha = 20 / (nLayer + 1);
                // Integer division could give zero for larger spreads; such layers would draw
                // nothing, so they are skipped.
                if (nAlpha <= 0) { continue; }

                Rectangle rShadow = new Rectangle(
                    rPlanet.X - nGrow,
                    rPlanet.Y - nGrow + nShadowOffset,
                    rPlanet.Width + nGrow * 2,
                    rPlanet.Height + nGrow * 2);

                using (SolidBrush ShadowBrush = new SolidBrush(Color.FromArgb(nAlpha, Color.Black)))
                {
                    g.FillEllipse(ShadowBrush, rShadow);
                }
            }

            using (SolidBrush PlanetBrush = new SolidBrush(HomeCardPanel.CardBackgroundColor))
            {
                g.FillEllipse(PlanetBrush, rPlanet);
            }

            // Outer-edge border, blending from the default to the hover color
            // while any tracked child is hovered
            Color PlanetBorder = Blend(HomeCardPanel.DefaultBorderColor,
                HomeCardPanel.HoverBorderColor, dHoverBlend);
            using (Pen PlanetPen = new Pen(PlanetBorder, 2f))
            {
                g.DrawEllipse(PlanetPen, rPlanet);
            }

            // Faint inner glow on hover
            if (dHoverBlend > 0.01f)
            {
                using (Pen GlowPen = new Pen(
                    Color.FromArgb((int)(35 * dHoverBlend), HomeCardPanel.HoverBorderColor), 6f))
                {
                    g.DrawEllipse(GlowPen, Rectangle.Inflate(rPlanet, -1, -1));
                }
            }

            // Pulse: ring expands outward from the orbital core and
            // fades while it grows
            if (bPulseActive && nCoreBaseRadius > 0)
            {
                // The ring grows from the core radius to 2.4 times it; with a radius of 30 it ends
                // at 72 px while its alpha falls from 140 to 0.
                float dPulseRadius = nCoreBaseRadius * (1f + (1.4f * dPulseProgress));
                int nAlpha = (int)(140 * (1f - dPulseProgress));
                if (nAlpha > 0)
                {
                    using (Pen PulsePen = new Pen(
                        Color.FromArgb(nAlpha, HomeCardPanel.HoverBorderColor), 2f))
                    {
                        g.DrawEllipse(PulsePen,
                            CoreCenter.X - dPulseRadius,
                            CoreCenter.Y - dPulseRadius,
                            dPulseRadius * 2f,
                            dPulseRadius * 2f);
                    }
                }
            }

            // Glow around the hovered button's edge only (not its center),
            // clipped so it never bleeds over the button itself.
            if (HoveredChild != null)
            {
                // Bounds are in this panel's client coordinates, which is what the glow drawing
                // needs, as long as the tracked controls are direct children.
                DrawButtonGlow(g, HoveredChild.Bounds);
            }
        }

        private static GraphicsPath RoundedRect(Rectangle r, int nRadius)
        {
            int nDiameter = nRadius * 2;
            GraphicsPath Path = new GraphicsPath();
            Path.AddArc(r.X, r.Y, nDiameter, nDiameter, 180, 90);
            Path.AddArc(r.Right - nDiameter, r.Y, nDiameter, nDiameter, 270, 90);
            Path.AddArc(r.Right - nDiameter, r.Bottom - nDiameter, nDiameter, nDiameter, 0, 90);
            Path.AddArc(r.X, r.Bottom - nDiameter, nDiameter, nDiameter, 90, 90);
            Path.CloseFigure();
            return Path;
        }

        private void DrawButtonGlow(Graphics g, Rectangle rButton)
        {
            // The clip is saved and restored so the exclusion does not affect anything painted
            // after the glow.
            Region PriorClip = g.Clip;
            // Excluding the button's rectangle keeps the glow to the area outside it.
            g.ExcludeClip(rButton);

            // Layered, progressively fainter inflated rounded-rects to fake a
            // soft, radial glow around the button's rounded-rect edge.
            for (int nLayer = 3; nLayer >= 1; nLayer -= 1)
            {
                // Layers grow by 6, 4 and 2 px with alpha 10, 13 and 20, so the glow is strongest
                // nearest the button.
                int nGrow = nLayer * 2;
                int nAlpha = 40 / (nLayer + 1);
                if (nAlpha <= 0) { continue; }

                Rectangle rGlow = Rectangle.Inflate(rButton, nGrow, nGrow);
                // The corner radius grows with the inflation so each layer's outline stays
                // concentric with the button's rounding.
                using (GraphicsPath Path = RoundedRect(rGlow, 10 + (nGrow / 2)))
                using (SolidBrush GlowBrush = new SolidBrush(
                    Color.FromArgb(nAlpha, HomeCardPanel.HoverBorderColor)))
                {
                    g.FillPath(GlowBrush, Path);
                }
            }

            g.Clip = PriorClip;
        }
    }
}
