/*
 * Value type holding a name, item width, wrap flag and row height; assignment copies all four
 * fields.
 */
using st;
using cysafen;
using System.Collections.Concurrent;
using System.Windows.Forms;
using DGVPrinterHelper;
// DataGridView Lib.
namespace st {
    public struct FrozenRowTierSpec {
        public string Name;
        public int ItemWidth;
        public bool Wraps;
        public int RowHeight;
    }
}
