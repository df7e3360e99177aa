using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// A PictureBox whose image (and background image) is drawn with the chosen compositing,
    /// interpolation and smoothing quality, so a large icon scaled into a small box stays smooth.
    /// </summary>
    public class ConfigurableQualityPictureBox : PictureBox
    {
        public CompositingQuality CompositingQuality { get; set; } = CompositingQuality.HighQuality;
        public InterpolationMode InterpolationMode { get; set; } = InterpolationMode.HighQualityBicubic;
        public SmoothingMode SmoothingMode { get; set; } = SmoothingMode.AntiAlias;

        void SetQuality(PaintEventArgs e)
        {
            e.Graphics.CompositingQuality = CompositingQuality;
            e.Graphics.InterpolationMode = InterpolationMode;
            e.Graphics.SmoothingMode = SmoothingMode;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            SetQuality(e);
            base.OnPaintBackground(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            SetQuality(e);
            base.OnPaint(e);
        }
    }
}
