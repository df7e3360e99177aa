/*
 * A DataGridView that turns on double buffering when it is built, to reduce flicker while it
 * repaints.
 */
using System.Windows.Forms;

namespace st
{
    public class DoubleBufferDataGridView : DataGridView
    {
        public DoubleBufferDataGridView()
            : base()
        {
            this.DoubleBuffered = true;
        }
    }
}
