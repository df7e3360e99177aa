using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ra
{
    /// <summary>
    /// A round progress gauge: a thin LineColor circle, an arc from the top filled to Value/Maximum
    /// with a ProgressColor1-to-ProgressColor2 gradient, and the percentage as text in the middle.
    /// </summary>
    public class CircularProgressBar : Control
    {
        public enum _ProgressShape { Round, Flat }

        long _Value;
        long _Maximum = 100;

        public Color LineColor { get; set; } = Color.Silver;
        public Color ProgressColor1 { get; set; } = Color.Orange;
        public Color ProgressColor2 { get; set; } = Color.Orange;
        public _ProgressShape ProgressShape { get; set; } = _ProgressShape.Round;

        public long Maximum
        {
            get { return _Maximum; }
            set { _Maximum = Math.Max(1, value); _Value = Math.Min(_Value, _Maximum); Invalidate(); }
        }

        public long Value
        {
            get { return _Value; }
            set { _Value = Math.Max(0, Math.Min(value, _Maximum)); Invalidate(); }
        }

        public CircularProgressBar()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int nWidth = 8;
            int nSide = Math.Min(ClientSize.Width, ClientSize.Height) - nWidth - 1;
            if (nSide <= 0)
                return;
            Rectangle r = new Rectangle(nWidth / 2, nWidth / 2, nSide, nSide);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (Pen LinePen = new Pen(LineColor, 2))
                e.Graphics.DrawEllipse(LinePen, r);
            float fSweep = 360f * _Value / _Maximum;
            if (fSweep > 0)
            {
                using (LinearGradientBrush Brush = new LinearGradientBrush(r, ProgressColor1, ProgressColor2, LinearGradientMode.ForwardDiagonal))
                using (Pen ArcPen = new Pen(Brush, nWidth))
                {
                    ArcPen.StartCap = ArcPen.EndCap = ProgressShape == _ProgressShape.Round ? LineCap.Round : LineCap.Flat;
                    e.Graphics.DrawArc(ArcPen, r, -90, fSweep);
                }
            }
            string sText = (100 * _Value / _Maximum).ToString() + "%";
            TextRenderer.DrawText(e.Graphics, sText, Font, r, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
