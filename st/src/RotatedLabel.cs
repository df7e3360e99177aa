using System;
using System.Windows.Forms;
using System.Drawing;


namespace st
{
    /// <summary>
    /// Label that draws its text vertically and shrinks the font when the text is longer than the
    /// control is tall.
    /// </summary>
    class RotatedLabel : Label
    {
        public int RotateAngle = -90;

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;

            SizeF textSize = e.Graphics.MeasureString(Text, Font);
            Font autofitFont = Font;

            if (textSize.Width > ClientRectangle.Height && textSize.Width >= 0)
            {
                // Example: text 200px long in a 100px-high control gives a scale of 0.5, so a 10pt
                // font becomes 5pt. The 0.1pt floor keeps the Font constructor from getting a size
                // of zero.
                var scaleF = (double)ClientRectangle.Height / (double)textSize.Width;
                var newSize = Font.SizeInPoints * scaleF;
                newSize = Math.Max(newSize, 0.1);
                autofitFont = new Font(Font.FontFamily, (float)newSize);
                textSize = e.Graphics.MeasureString(Text, autofitFont);
            }

            var format = new StringFormat(StringFormatFlags.DirectionVertical);
            format.LineAlignment = StringAlignment.Center;
            format.Alignment = StringAlignment.Center;

            // The 180-degree turn makes the vertical text read bottom to top. Translating by the
            // client size maps the centre point back onto the middle of the control.
            graphics.RotateTransform(180.0f);
            graphics.TranslateTransform(-ClientRectangle.Width, -ClientRectangle.Height);

            var point = new Point(
                ClientRectangle.Left + ClientRectangle.Width / 2,
                ClientRectangle.Top + ClientRectangle.Height / 2);

            using (var b = new SolidBrush(ForeColor))
                graphics.DrawString(Text, autofitFont, b, point.X, point.Y, format);
        }
    }
}
