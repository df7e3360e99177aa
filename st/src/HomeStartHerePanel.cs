/*
 * Builds a tinted start banner whose children are styled in the constructor and positioned by code
 * rather than by docking. AddStep fills the wrapping steps panel, inserting an arrow before every
 * step but the first. On each layout pass, DoLayoutChildren stacks headline, intro, steps and the
 * Got-it link in a column to the right of the 128px hero button. It then sets the panel's own
 * Height so the painted card fits that content. OnPaint draws a layered drop shadow, the tinted
 * rounded card, a blue bar clipped to its left edge and a border, using HomeCardPanel's margin and
 * radius so both cards line up.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// A tinted orientation banner for the start page. Contains a 128px example
    /// button, a headline, an intro text and a FlowLayoutPanel of sequential
    /// steps (built by the caller), plus a "Got it, do not show again" link,
    /// a "Learn more" link and a × close button.
    /// </summary>
    public class HomeStartHerePanel : Panel
    {
        public HomeStartHerePanel(string sHeadline, string sIntro, Control HeroButton)
        {
            this.SetStyle(ControlStyles.UserPaint |
                          ControlStyles.ResizeRedraw |
                          ControlStyles.AllPaintingInWmPaint |
                          ControlStyles.OptimizedDoubleBuffer, true);

            this.HeroButton = HeroButton;
            // The caller's button is resized here because the layout assumes a HeroSize square
            // both for the text column's left edge and for the minimum content height.
            HeroButton.Size = new Size(HeroSize, HeroSize);

            HeadlineLabel.Text = sHeadline;
            HeadlineLabel.Font = new Font("Segoe UI", 13f, FontStyle.Bold);
            HeadlineLabel.ForeColor = BodyColor;
            HeadlineLabel.BackColor = Color.Transparent;
            // AutoSize is off for both labels because DoLayoutChildren sets their bounds,
            // measuring the intro's height for the current width.
            HeadlineLabel.AutoSize = false;

            IntroLabel.Text = sIntro;
            IntroLabel.Font = new Font("Segoe UI", 9.5f);
            IntroLabel.ForeColor = BodyColor;
            IntroLabel.BackColor = Color.Transparent;
            IntroLabel.AutoSize = false;

            // Wrapping lets a long run of steps continue on a second line; the layout asks the
            // panel for its preferred height at a fixed width to size it.
            StepsPanel.WrapContents = true;
            StepsPanel.FlowDirection = FlowDirection.LeftToRight;
            StepsPanel.BackColor = Color.Transparent;
            StepsPanel.Margin = Padding.Empty;

            GotItLink.Text = "Got it, do not show again";
            GotItLink.AutoSize = true;
            GotItLink.BackColor = Color.Transparent;
            GotItLink.LinkColor = Color.FromArgb(102, 102, 102);
            GotItLink.ActiveLinkColor = HomeCardPanel.HoverBorderColor;
            GotItLink.LinkBehavior = LinkBehavior.HoverUnderline;

            LearnLink.Text = "Learn more";
            LearnLink.AutoSize = true;
            LearnLink.BackColor = Color.Transparent;
            LearnLink.Font = new Font("Segoe UI", 8f);
            LearnLink.LinkColor = Color.FromArgb(102, 102, 102);
            LearnLink.ActiveLinkColor = HomeCardPanel.HoverBorderColor;
            LearnLink.LinkBehavior = LinkBehavior.HoverUnderline;

            CloseButton.Size = new Size(CloseSize, CloseSize);
            CloseButton.Cursor = Cursors.Hand;
            CloseButton.AccessibleName = "Dismiss Start Here";
            CloseButton.AccessibleRole = AccessibleRole.PushButton;

            this.Controls.Add(HeroButton);
            this.Controls.Add(HeadlineLabel);
            this.Controls.Add(IntroLabel);
            this.Controls.Add(StepsPanel);
            this.Controls.Add(GotItLink);
            this.Controls.Add(LearnLink);
            this.Controls.Add(CloseButton);
        }

        // --- layout constants ---
        private const int BarWidth = 4;
        /// <summary>
        /// Gap between the card's inner edges (right of the bar on the left side) and the content.
        /// </summary>
        private const int InnerPadding = 16;
        private const int HeroSize = 128;
        private const int CloseSize = 24;

        private static readonly Color TintColor = Color.FromArgb(221, 235, 255);
        private static readonly Color BorderColor = Color.FromArgb(170, 200, 250);
        public static readonly Color StepBorderColor = Color.FromArgb(150, 185, 245);
        private static readonly Color BodyColor = Color.FromArgb(51, 51, 51);

        public readonly Control HeroButton;
        public readonly FlowLayoutPanel StepsPanel = new FlowLayoutPanel();
        public readonly LinkLabel GotItLink = new LinkLabel();
        public readonly LinkLabel LearnLink = new LinkLabel();
        public readonly Control CloseButton = new HomeStartHereCloseButton();

        private readonly Label HeadlineLabel = new Label();
        private readonly Label IntroLabel = new Label();

        /// <summary>
        /// Appends one step element (built and styled by the caller) to the
        /// right of the last one, preceded automatically by a bare arrow
        /// control unless this is the first step. Wraps to a second line
        /// normally — the parent panel auto-grows to fit (see OnLayout).
        /// </summary>
        public void AddStep(Control Step)
        {
            // Controls.Count includes arrows, so this only tests for an empty panel; three steps
            // give step, arrow, step, arrow, step.
            if (StepsPanel.Controls.Count > 0)
            {
                HomeStartHereArrow aArrow = new HomeStartHereArrow();
                // Vertical margin of 4 centres the 22px-high arrow on the step row.
                aArrow.Margin = new Padding(2, 4, 2, 4);
                StepsPanel.Controls.Add(aArrow);
            }
            StepsPanel.Controls.Add(Step);
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            DoLayoutChildren();
        }

        private void DoLayoutChildren()
        {
            // A zero or negative width would give meaningless column widths, so layout waits for a
            // real size.
            if (this.Width <= 0) return;

            // With the shared margin of 8: content starts at x = 8 + 4 + 16 = 28, ends at Width -
            // 24, and the first row sits at y = 22.
            int nContentLeft = HomeCardPanel.ShadowMargin + BarWidth + InnerPadding;
            int nContentRight = this.Width - HomeCardPanel.ShadowMargin - InnerPadding;
            int nTop = HomeCardPanel.ShadowMargin + 14;

            HeroButton.Location = new Point(nContentLeft, nTop);

            // Text column starts at 28 + 128 + 20 = 176; for Width 800 its width is 776 - 32 - 176
            // = 568, with room kept for the close button. The floor of 200 holds even on narrower
            // panels.
            int nTextLeft = nContentLeft + HeroSize + 20;
            int nCloseSpace = CloseSize + 8;
            int nTextWidth = Math.Max(200, nContentRight - nCloseSpace - nTextLeft);

            int nY = nTop;

            // Headline
            HeadlineLabel.SetBounds(nTextLeft, nY, nTextWidth, 28);
            // 28px headline plus a 4px gap before the intro.
            nY += 32;

            // Intro (height measured for the given width; may wrap to 2 lines)
            Size aIntroSize = TextRenderer.MeasureText(IntroLabel.Text, IntroLabel.Font, new Size(nTextWidth, 0), TextFormatFlags.WordBreak);
            // Zero height with WordBreak lets the measurement grow downward for each wrapped line
            // at the column width.
            IntroLabel.SetBounds(nTextLeft, nY, nTextWidth, aIntroSize.Height + 2);
            nY += aIntroSize.Height + 10;

            // Steps panel (may wrap to 2 lines — auto-grows the whole panel)
            if (StepsPanel.Controls.Count > 0)
            {
                // Zero height leaves the height open, so the result covers as many wrapped lines
                // as the steps need at this width.
                int nStepsHeight = StepsPanel.GetPreferredSize(new Size(nTextWidth, 0)).Height;
                StepsPanel.SetBounds(nTextLeft, nY, nTextWidth, nStepsHeight);
                nY += nStepsHeight + 8;
            }

            // The link is AutoSize, so its Height is already its text height when it is added to
            // nY.
            GotItLink.Location = new Point(nTextLeft, nY);
            nY += GotItLink.Height;

            // Close button at the upper-right of the content area.
            CloseButton.Location = new Point(nContentRight - CloseSize + 4, HomeCardPanel.ShadowMargin + 8);

            // Runtime content height: hero is the tallest fixed element
            int nContentBottom = Math.Max(nTop + HeroSize, nY);
            // Bottom padding 14 + 10, plus the margin 8 and the 2 that OnPaint leaves for the
            // shadow. Example: nContentBottom = 150 (hero bottom) gives 184, and the card drawn by
            // OnPaint spans y 8 to 174.
            int nPanelHeight = nContentBottom + 14 + 10 + HomeCardPanel.ShadowMargin + 2;  // shadow room

            if (this.Height != nPanelHeight)
            {
                // Assigning only on change avoids resizing, and the repaint and layout that come
                // with it, on every pass once the height has settled.
                this.Height = nPanelHeight;
            }

            // "Learn more" link at the lower-right of the content area.
            LearnLink.Location = new Point(nContentRight - LearnLink.Width + 4, nPanelHeight - HomeCardPanel.ShadowMargin - 2 - LearnLink.Height - 6);
        }

        // --- rendering ---
        private static GraphicsPath RoundedRect(Rectangle r, int nRadius)
        {
            // Same construction as HomeCardPanel.RoundedRect: four quarter arcs of diameter 2 ×
            // radius, clockwise from the top-left corner.
            int nDiameter = nRadius * 2;
            GraphicsPath aPath = new GraphicsPath();
            aPath.AddArc(r.X, r.Y, nDiameter, nDiameter, 180, 90);
            aPath.AddArc(r.Right - nDiameter, r.Y, nDiameter, nDiameter, 270, 90);
            aPath.AddArc(r.Right - nDiameter, r.Bottom - nDiameter, nDiameter, nDiameter, 0, 90);
            aPath.AddArc(r.X, r.Bottom - nDiameter, nDiameter, nDiameter, 90, 90);
            aPath.CloseFigure();
            return aPath;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // Filling with the parent's colour first hides whatever would show around the shadow
            // outside the card.
            using (SolidBrush aParentBrush = new SolidBrush(Parent != null ? Parent.BackColor : BackColor))
            {
                g.FillRectangle(aParentBrush, ClientRectangle);
            }

            // Inset by the margin on all sides, and 2px more at the bottom, leaving space for the
            // shadow offset.
            Rectangle rCard = new Rectangle(HomeCardPanel.ShadowMargin, HomeCardPanel.ShadowMargin, Width - (HomeCardPanel.ShadowMargin * 2), Height - (HomeCardPanel.ShadowMargin * 2) - 2);

            using (GraphicsPath aPath = RoundedRect(rCard, HomeCardPanel.CornerRadius))
            {
                // Integer alphas are 4, 5, 6 and 10 for spreads 4 to 1; the widest and faintest
                // layer goes first, so overlaps darken toward the card. Every layer is shifted 3px
                // down.
                for (int i = 4; i >= 1; i--)
                {
                    int nSpread = i;
                    int nAlpha = 20 / (i + 1);
                    Rectangle rShadow = Rectangle.Inflate(rCard, nSpread, nSpread);
                    rShadow.Offset(0, 3);
                    using (GraphicsPath aShadowPath = RoundedRect(rShadow, HomeCardPanel.CornerRadius + nSpread / 2))
                    using (SolidBrush aShadowBrush = new SolidBrush(Color.FromArgb(nAlpha, 0, 0, 0)))
                    {
                        g.FillPath(aShadowBrush, aShadowPath);
                    }
                }

                using (SolidBrush aTintBrush = new SolidBrush(TintColor))
                {
                    g.FillPath(aTintBrush, aPath);
                }

                Region aOldClip = g.Clip;
                // Clipping to the rounded path makes the square bar follow the card's curved left
                // corners.
                g.SetClip(aPath, CombineMode.Intersect);

                using (SolidBrush aBarBrush = new SolidBrush(HomeCardPanel.HoverBorderColor))
                {
                    g.FillRectangle(aBarBrush, rCard.X, rCard.Y, BarWidth, rCard.Height);
                }

                // The old clip is restored before the border is drawn, so the border is not
                // trimmed to the path's interior.
                g.Clip = aOldClip;

                // The border is drawn last so it sits over both the tint and the bar.
                using (Pen aBorderPen = new Pen(BorderColor, 1.5f))
                {
                    g.DrawPath(aBorderPen, aPath);
                }
            }
        }
    }
}
