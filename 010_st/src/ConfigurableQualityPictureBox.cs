using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// A PictureBox whose image and background image are drawn with the chosen compositing,
    /// interpolation and smoothing settings.
    /// </summary>
    public class ConfigurableQualityPictureBox : PictureBox
    {
        public CompositingQuality CompositingQuality { get; set; } = CompositingQuality.Default;
        public InterpolationMode InterpolationMode { get; set; } = InterpolationMode.Default;
        public SmoothingMode SmoothingMode { get; set; } = SmoothingMode.Default;

        void ApplyQuality(System.Drawing.Graphics g)
        {
            g.CompositingQuality = CompositingQuality;
            g.InterpolationMode = InterpolationMode;
            g.SmoothingMode = SmoothingMode;
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            ApplyQuality(pevent.Graphics);
            base.OnPaintBackground(pevent);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            ApplyQuality(pe.Graphics);
            base.OnPaint(pe);
        }
    }
}
