using System.Drawing;
using System.Windows.Forms;

namespace st
{
    // Ribbon that draws a border around AccentBorderButton while its tab is
    // active, in the skin's accent border color.
    public class SkinAwareRibbon : Ribbon
    {
        public RibbonButton AccentBorderButton;
        
        // Border color used when the skin sets none
        private static readonly Color DefaultAccentBorderColor =
            Color.FromArgb(0x78, 0x78, 0x78);

        protected override void OnPaint(PaintEventArgs e)
        {
            // The border is drawn after the base paint so it lands on top of the button.
            base.OnPaint(e);

            if (AccentBorderButton == null)
                return;
            
            // Buttons on hidden tabs still keep Bounds, so the check stops a stray border from
            // appearing on other tabs.
            if (AccentBorderButton.OwnerTab != ActiveTab)
                return;

            // Not laid out yet

            Rectangle bounds = AccentBorderButton.Bounds;
            // Bounds are empty before the first layout; drawing then would place a border at the
            // origin.
            if (bounds.Width <= 0 || bounds.Height <= 0)
                return;

            // The rectangle is inset by one pixel so the right and bottom edges are drawn inside
            // the button bounds.
            Color color = Skins.RibbonAccentBorderColor ?? DefaultAccentBorderColor;
            using (Pen pen = new Pen(color))
                e.Graphics.DrawRectangle(pen, bounds.X, bounds.Y,
                                         bounds.Width - 1, bounds.Height - 1);
        }
    }
} // namespace st
