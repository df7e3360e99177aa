/*
 * Delegate signature for handlers given a sender and DGVCellDrawingEventArgs.
 */
using cysafen;
using System.Windows.Forms;

namespace st {
    public delegate void CellOwnerDrawEventHandler(object sender, DGVCellDrawingEventArgs e);
}
