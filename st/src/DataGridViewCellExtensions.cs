using System.Drawing;
using System.Windows.Forms;

namespace st
{
	public static class DataGridViewCellExtensions
	{
		/// <summary>The font a column header is drawn with (its own style, else the grid's).</summary>
		public static Font Font(this DataGridViewColumnHeaderCell HeaderCell)
		{
			Font font = HeaderCell.Style.Font;
			if (font == null && HeaderCell.DataGridView != null)
				font = HeaderCell.DataGridView.ColumnHeadersDefaultCellStyle.Font ?? HeaderCell.DataGridView.Font;
			return font ?? Control.DefaultFont;
		}
	}
}
