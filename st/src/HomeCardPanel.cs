using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// Card panel that draws its own rounded body, drop shadow and border, and animates a hover
    /// glow and a one-shot light beam driven by hover on registered children rather than on the
    /// panel itself.
    /// </summary>
    public class HomeCardPanel : Panel
    {
        public static readonly Color CardBackgroundColor = Color.FromArgb(249, 248, 255);
        public static readonly Color DefaultBorderColor = Color.FromArgb(211, 229, 255);

        public static readonly Color HoverBorderColor = Color.FromArgb(13, 110, 253);

public static readonly Color IconHoverBackColor = Color.FromArgb(228, 236, 255);

private readonly Timer HoverBlendTimer = new Timer();
private readonly Timer BeamTimer = new Timer();
private readonly Timer LeaveDebounceTimer = new Timer();

/// <summary>
/// Count of registered children currently under the cursor; the card counts as hovered while this
/// is above zero, and it never drops below zero.
/// </summary>
private int nHoverChildren;
private Control HoveredChild;      // the child currently under the cursor (from its MouseEnter sender)
/// <summary>
/// Hover animation position from 0 (resting) to 1 (fully hovered); every hover colour and shadow
/// alpha is interpolated by it.
/// </summary>
private float dHoverBlend;

private bool bHoverTarget;

private float dBeamProgress;
private bool bBeamActive;

private static readonly Color TitleColor          = Color.FromArgb(102, 102, 102);
private static readonly Color TitleUnderlineColor = Color.FromArgb(238, 238, 238);

// Layout constants.
public const int CardPadding    = 12;  // inner gap: card edge → title underline → tile region
public const int TitleHeight    = 24;  // reserved strip for the title at the top of a tile card
public const int ShadowMargin   = 8;   // margin around the shadow brackets (shared with Start Here panel)
public const int CornerRadius   = 8;   // rounded-corner radius of the card panel

// ----------------------------------------------------------------
// Constructor / Dispose
// ----------------------------------------------------------------
public HomeCardPanel()
{
    // The panel fills its whole client area itself, so double buffering with all painting in
    // WM_PAINT avoids flicker while the timers repaint every tick.
    this.SetStyle(ControlStyles.UserPaint |
                  ControlStyles.ResizeRedraw |
                  ControlStyles.AllPaintingInWmPaint |
                  ControlStyles.OptimizedDoubleBuffer, true);

    // 15 ms ticks with a 0.1 step reach full hover from rest in about 10 ticks, roughly 150 ms.
    HoverBlendTimer.Interval = 15;
    HoverBlendTimer.Tick += HoverBlendTimer_Tick;

    BeamTimer.Interval = 15;
    BeamTimer.Tick += BeamTimer_Tick;

    // Debounce window before declaring the whole card (not just one inter-control
    // gap) unhovered — see Child_MouseLeave below.
    LeaveDebounceTimer.Interval = 80;
    LeaveDebounceTimer.Tick += LeaveDebounceTimer_Tick;
}

protected override void Dispose(bool disposing)
{
    // The timers are disposed only on the managed path; they hold Tick handlers pointing back at
    // this panel.
    if (disposing)
    {
        HoverBlendTimer.Dispose();
        BeamTimer.Dispose();
        LeaveDebounceTimer.Dispose();
    }
    base.Dispose(disposing);
}

// ----------------------------------------------------------------
// Hover tracking
// ----------------------------------------------------------------

/// <summary>
/// Registers <paramref name="Child"/> so that hovering over it contributes to this
/// card's hover state. Call once per interactive child control after it is added.
/// </summary>
public void TrackChildHover(Control Child)
{
    Child.MouseEnter += Child_MouseEnter;
    Child.MouseLeave += Child_MouseLeave;
}

/// <summary>
/// The leave debounce is stopped first so that moving across a gap into another child cancels a
/// pending unhover instead of fading the card out.
/// </summary>
private void Child_MouseEnter(object sender, EventArgs e)
{
    LeaveDebounceTimer.Stop();
    nHoverChildren++;
    // The fade-in and beam start only on the first entering child, so hopping between children
    // never restarts the beam.
    if (nHoverChildren == 1 && !bHoverTarget)
    {
        bHoverTarget = true;
        HoverBlendTimer.Start();

        dBeamProgress = 0f;
        bBeamActive = true;
        BeamTimer.Start();
    }
    HoveredChild = sender as Control;
    Invalidate();
}

private void Child_MouseLeave(object sender, EventArgs e)
{
    // Clamped because a MouseLeave without a matching MouseEnter would otherwise push the count
    // negative and block the next hover.
    nHoverChildren = Math.Max(0, nHoverChildren - 1);
    if (nHoverChildren == 0)
    {
        // Stop then Start restarts the full 80 ms window rather than letting an earlier, partly
        // elapsed one fire.
        LeaveDebounceTimer.Stop();
        LeaveDebounceTimer.Start();
    }
    // Only clear the glow target if it was this very child — if moving between two
    // children inside the card, this child's MouseLeave arrives before the other
    // child's MouseEnter, so clearing unconditionally would lose the glow momentarily.
    if (ReferenceEquals(HoveredChild, sender as Control))
    {
        HoveredChild = null;
        Invalidate();
    }
}

private void LeaveDebounceTimer_Tick(object sender, EventArgs e)
{
    LeaveDebounceTimer.Stop();
    // Checked again on the tick because a child may have been entered during the window without
    // the timer being stopped in between.
    if (nHoverChildren == 0)
    {
        bHoverTarget = false;
        HoverBlendTimer.Start();
        // Deliberately no HoveredChild = null here: the child's own MouseLeave
        // already cleared the glow target before this debounce tick fires.
    }
}

private void HoverBlendTimer_Tick(object sender, EventArgs e)
{
    // Steps toward the current target in both directions, so reversing mid-fade continues from the
    // current blend without jumping.
    dHoverBlend += bHoverTarget ? 0.1f : -0.1f;
    if (dHoverBlend <= 0f) { dHoverBlend = 0f; HoverBlendTimer.Stop(); }
    if (dHoverBlend >= 1f) { dHoverBlend = 1f; HoverBlendTimer.Stop(); }
    Invalidate();
}

private void BeamTimer_Tick(object sender, EventArgs e)
{
    dBeamProgress += 0.025f;  // ~600ms for a full traversal
    if (dBeamProgress >= 1f) { dBeamProgress = 1f; bBeamActive = false; BeamTimer.Stop(); }
    Invalidate();
}

// ----------------------------------------------------------------
// Geometry / drawing helpers
// ----------------------------------------------------------------
private static Color Blend(Color a, Color b, float t)
{
    // Clamped so a t outside 0..1 cannot produce channels outside 0..255, which Color.FromArgb
    // would reject.
    t = Math.Max(0f, Math.Min(1f, t));
    int nA = (int)(a.A + (b.A - a.A) * t);
    int nR = (int)(a.R + (b.R - a.R) * t);
    int nG = (int)(a.G + (b.G - a.G) * t);
    int nB = (int)(a.B + (b.B - a.B) * t);
    return Color.FromArgb(nA, nR, nG, nB);
}

/// <summary>
/// Builds four quarter arcs at the corners; the radius must be at most half of the width and height
/// or the arcs overlap.
/// </summary>
private static GraphicsPath RoundedRect(Rectangle r, int nRadius)
{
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

    // Match the parent surface so nothing behind shows around the card's shadow.
    using (SolidBrush aParentBrush = new SolidBrush(Parent != null ? Parent.BackColor : BackColor))
    {
        g.FillRectangle(aParentBrush, ClientRectangle);
    }

    // Shadow margin on all sides, plus a little extra room for the drop shadow below.
    Rectangle rCard = new Rectangle(ShadowMargin, ShadowMargin, Width - (ShadowMargin * 2), Height - (ShadowMargin * 2) - 2);

    using (GraphicsPath aPath = RoundedRect(rCard, CornerRadius))
    {
        // Drop shadow, offset 3px down — normal state: alpha 20; hover: alpha 34 (i.e. 20+14*blend).
        int nShadowAlpha = (int)(20 + 14f * dHoverBlend);
        Color cShadowBase = Color.FromArgb(nShadowAlpha, 0, 0, 0);
        Color cShadowHover = Color.FromArgb(nShadowAlpha, HoverBorderColor);
        Color cShadowColor = Blend(cShadowBase, cShadowHover, dHoverBlend);

        // Drawn from widest to narrowest so the inner layers stack their alpha, making the shadow
        // darker near the card; e.g. alpha 20 gives layers of 4, 5, 6 and 10.
        for (int i = 4; i >= 1; i--)
        {
            int nSpread = i;
            int nAlpha = cShadowColor.A / (i + 1);
            if (nAlpha <= 0) continue;
            Rectangle rShadow = Rectangle.Inflate(rCard, nSpread, nSpread);
            rShadow.Offset(0, 3);
            using (GraphicsPath aShadowPath = RoundedRect(rShadow, CornerRadius + nSpread / 2))
            using (SolidBrush aShadowBrush = new SolidBrush(Color.FromArgb(nAlpha, cShadowColor)))
            {
                g.FillPath(aShadowBrush, aShadowPath);
            }
        }

        // Card fill
        using (SolidBrush aFillBrush = new SolidBrush(CardBackgroundColor))
        {
            g.FillPath(aFillBrush, aPath);
        }

        // Border — blue 13,110,253 at 1.5px when hovered
        using (Pen aBorderPen = new Pen(Blend(DefaultBorderColor, HoverBorderColor, dHoverBlend), 1.5f))
        {
            g.DrawPath(aBorderPen, aPath);
        }

        // Light-grey underline below the title strip.
        int nTitleBottom = rCard.Y + CardPadding + TitleHeight;  // top padding + title strip
        using (Pen aUnderlinePen = new Pen(TitleUnderlineColor))
        {
            g.DrawLine(aUnderlinePen, rCard.X + CardPadding, nTitleBottom - 4, rCard.Right - CardPadding, nTitleBottom - 4);
        }

        if (HoveredChild != null)
        {
            DrawButtonGlow(g, HoveredChild.Bounds);
        }

        if (bBeamActive)
        {
            // Two beams leave the start corner in opposite directions and each covers half the
            // perimeter, so they meet on the far side when progress reaches 1.
            DrawBeam(g, rCard, dBeamProgress / 2f);
            DrawBeam(g, rCard, -dBeamProgress / 2f);
        }
    }
}

private void DrawButtonGlow(Graphics g, Rectangle rButton)
{
    // The clip is saved and restored because ExcludeClip changes it for everything painted after
    // this call.
    Region aOldClip = g.Clip;
    g.ExcludeClip(rButton);  // glow only outside the button itself

    for (int i = 3; i >= 1; i--)
    {
        int nSpread = i;
        int nAlpha = 40 / (i + 1);
        if (nAlpha <= 0) continue;

        Rectangle rGlow = Rectangle.Inflate(rButton, nSpread, nSpread);
        using (GraphicsPath aPath = RoundedRect(rGlow, 6 + nSpread / 2))
        using (SolidBrush aBrush = new SolidBrush(Color.FromArgb(nAlpha, HoverBorderColor)))
        {
            g.FillPath(aBrush, aPath);
        }
    }

    g.Clip = aOldClip;
}

private void DrawBeam(Graphics g, Rectangle rCard, float dProgress)
{
    // Fades with the beam's own progress, so the beam is fully gone as it ends whatever the hover
    // blend is.
    float dFade = 1f - dBeamProgress;  // beam's own brightness, decoupled from the border's glow state

    PointF aPos = GetRectPerimeterPoint(rCard, dProgress);
    for (int i = 2; i >= 1; i--)
    {
        int nSpread = i * 2;
        int nAlpha = (int)((140 / (i + 1)) * dFade);
        if (nAlpha <= 0) continue;
        using (SolidBrush aBrush = new SolidBrush(Color.FromArgb(nAlpha, HoverBorderColor)))
        {
            g.FillEllipse(aBrush, aPos.X - nSpread, aPos.Y - nSpread, nSpread * 2, nSpread * 2);
        }
    }
    using (SolidBrush aCoreBrush = new SolidBrush(Color.FromArgb((int)(160 * dFade), Color.White)))
    {
        g.FillEllipse(aCoreBrush, aPos.X - 1.5f, aPos.Y - 1.5f, 3f, 3f);
    }
}

private static PointF GetRectPerimeterPoint(Rectangle r, float t)
{
    // Wraps t into [0,1), also for negatives: -0.25 becomes 0.75, so the reverse beam runs
    // clockwise-backwards along the left edge.
    t = ((t % 1f) + 1f) % 1f;
    float dPerim = 2 * (r.Width + r.Height);
    float dD = t * dPerim;
    // Walks the edges clockwise from the top-left: top, right, bottom, then left.
    if (dD < r.Width) return new PointF(r.Left + dD, r.Top);
    dD -= r.Width;
    if (dD < r.Height) return new PointF(r.Right, r.Top + dD);
    dD -= r.Height;
    if (dD < r.Width) return new PointF(r.Right - dD, r.Bottom);
    dD -= r.Width;
    return new PointF(r.Left, r.Bottom - dD);
}

} // class HomeCardPanel
} // namespace st
