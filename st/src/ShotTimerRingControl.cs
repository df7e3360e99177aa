using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using bcdata;

namespace st
{
    /// <summary>
    /// The shot clock beside the scan input box: a ring whose arc shows the share of the task's
    /// shot time still left, with the remaining time in its middle (m:ss, or h:mm:ss in hours
    /// format; a minus sign once the time is over). The colour follows BcData.GetShotTimerState:
    /// green while time is left, yellow up to 10% over, red up to 50% over, and past that a red
    /// disc that flashes. On the flash seconds the number is drawn in the ring's colour.
    /// </summary>
    public class ShotTimerRingControl : Control
    {
        private double dRemainingSeconds;
        private double dOriginalSeconds;
        private bool bUseHoursFormat;
        private bool bFlash;

        public ShotTimerRingControl()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
        }

        public void SetValues(double dRemainingSeconds, double dOriginalSeconds, bool bUseHoursFormat, bool bFlash)
        {
            this.dRemainingSeconds = dRemainingSeconds;
            this.dOriginalSeconds = dOriginalSeconds;
            this.bUseHoursFormat = bUseHoursFormat;
            this.bFlash = bFlash;
            Invalidate();
        }

        /// <summary>
        /// 75 s gives "1:15", 3725 s in hours format "1:02:05", -20 s gives "-0:20".
        /// </summary>
        private static string FormatSeconds(double dSeconds, bool bUseHoursFormat)
        {
            long nSeconds = (long)Math.Abs(Math.Round(dSeconds));
            string sSign = dSeconds < -0.5 ? "-" : "";
            if (bUseHoursFormat)
            {
                return sSign + string.Format("{0}:{1:00}:{2:00}", nSeconds / 3600, (nSeconds / 60) % 60, nSeconds % 60);
            }
            return sSign + string.Format("{0}:{1:00}", nSeconds / 60, nSeconds % 60);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int nSize = Math.Min(ClientSize.Width, ClientSize.Height);
            if (nSize < 8) return;

            var State = BcData.GetShotTimerState(dRemainingSeconds, dOriginalSeconds);
            Color RingColor = Color.SeaGreen;
            if (State == BcData.ShotTimerState.Yellow) RingColor = Color.Gold;
            else if (State == BcData.ShotTimerState.Red || State == BcData.ShotTimerState.RedFlashing) RingColor = Color.Red;

            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            float fPen = Math.Max(3f, nSize / 12f);
            var rRing = new RectangleF(fPen / 2 + 1, fPen / 2 + 1, nSize - fPen - 2, nSize - fPen - 2);

            if (State == BcData.ShotTimerState.RedFlashing && bFlash)
            {
                using (var brFill = new SolidBrush(Color.FromArgb(90, Color.Red))) g.FillEllipse(brFill, rRing);
            }
            using (var penTrack = new Pen(Color.FromArgb(60, Color.Gray), fPen)) g.DrawEllipse(penTrack, rRing);

            // The arc is the share of the shot time still left; once over time the ring is full in
            // the warning colour.
            float fShare = 1f;
            if (dOriginalSeconds > 0 && dRemainingSeconds >= 0) fShare = (float)Math.Min(1.0, dRemainingSeconds / dOriginalSeconds);
            if (fShare > 0)
            {
                using (var penArc = new Pen(RingColor, fPen) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                {
                    g.DrawArc(penArc, rRing, -90f, 360f * fShare);
                }
            }

            string sText = FormatSeconds(dRemainingSeconds, bUseHoursFormat);
            float fFontSize = Math.Max(6f, nSize / (sText.Length > 5 ? 6.5f : 5f));
            using (var font = new Font(FontFamily.GenericSansSerif, fFontSize, FontStyle.Bold, GraphicsUnit.Pixel))
            using (var brText = new SolidBrush(bFlash ? RingColor : ForeColor))
            using (var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                g.DrawString(sText, font, brText, new RectangleF(0, 0, nSize, nSize), sf);
            }
        }
    }
}
