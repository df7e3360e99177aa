/*
 * A TableLayoutPanel that, in its constructor, enables user painting, painting only in WM_PAINT
 * and optimized double buffering, so each repaint goes through one off-screen buffer.
 */
using System.Windows.Forms;

namespace st
{
    public class DoubleBufferedTableLayoutPanel : TableLayoutPanel
    {
        public DoubleBufferedTableLayoutPanel()
            : base()
        {
            this.SetStyle(ControlStyles.UserPaint |
                          ControlStyles.AllPaintingInWmPaint |
                          ControlStyles.OptimizedDoubleBuffer, true);
        }
    }
}
