using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace st
{
	/// <summary>
	/// A PictureBox that draws its image with the chosen interpolation, smoothing and compositing
	/// quality (so scaled icons stay smooth).
	/// </summary>
	public class ConfigurableQualityPictureBox : PictureBox
	{
		public InterpolationMode InterpolationMode { get; set; } = InterpolationMode.Default;
		public SmoothingMode SmoothingMode { get; set; } = SmoothingMode.Default;
		public CompositingQuality CompositingQuality { get; set; } = CompositingQuality.Default;

		protected override void OnPaint(PaintEventArgs pe)
		{
			pe.Graphics.InterpolationMode = InterpolationMode;
			pe.Graphics.SmoothingMode = SmoothingMode;
			pe.Graphics.CompositingQuality = CompositingQuality;
			base.OnPaint(pe);
		}

		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			pevent.Graphics.InterpolationMode = InterpolationMode;
			pevent.Graphics.SmoothingMode = SmoothingMode;
			pevent.Graphics.CompositingQuality = CompositingQuality;
			base.OnPaintBackground(pevent);
		}
	}
}
