/*
 * A button that opens its assigned ContextMenuStrip on a left mouse press and draws a small down
 * arrow near its right edge whenever a menu is set.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace st
{
    public class MenuButton : Button
    {
        [DefaultValue(null)]
        public ContextMenuStrip Menu { get; set; }

        [DefaultValue(false)]
        public bool ShowMenuUnderCursor { get; set; }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            base.OnMouseDown(mevent);
            if (Menu != null && mevent.Button == MouseButtons.Left)
            {
                Point loc;

                // The menu opens under the cursor, or at the button's bottom-left corner.
                if (ShowMenuUnderCursor)
                    loc = mevent.Location;
                else
                    loc = new Point(0, this.Height);

                Menu.Show(this, loc);
            }
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            base.OnPaint(pevent);

            if (Menu != null)
            {
                // A triangle 7 pixels wide and 4 tall, starting 14 pixels from the right edge; at
                // height 23 its top is y=10. It is drawn grey when the button is disabled.
                int x = this.ClientRectangle.Width - 14;
                int y = this.ClientRectangle.Height / 2 - 1;
                Brush brush = this.Enabled ? SystemBrushes.ControlText : SystemBrushes.ControlDark;

                Point[] arrow = new Point[]
                {
                    new Point(x, y),
                    new Point(x+7, y),
                    new Point(x+3, y+4)  
                };

                pevent.Graphics.FillPolygon(brush, arrow);
            }
        }
    }
}
