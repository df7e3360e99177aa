using System;
using System.Drawing;
using System.Windows.Forms;

namespace st
{
	/// <summary>
	/// The double-buffered grid of the grid view, with three hooks the view sets: arrow keys it
	/// handles itself (ArrowKeyOverride returns true), cells whose mouse-down the grid ignores
	/// (SuppressCellMouseDown returns true) and an overlay drawn after the grid's own painting.
	/// </summary>
	public class CysaFenGridView : DoubleBufferDataGridView
	{
		public Func<Keys, bool> ArrowKeyOverride;
		public Func<int, int, bool> SuppressCellMouseDown;
		public Action<Graphics> PostPaintOverlay;

		static bool IsArrowKey(Keys keyData)
		{
			Keys key = keyData & Keys.KeyCode;
			return key == Keys.Up || key == Keys.Down || key == Keys.Left || key == Keys.Right;
		}

		protected override bool ProcessDataGridViewKey(KeyEventArgs e)
		{
			if (ArrowKeyOverride != null && IsArrowKey(e.KeyData) && ArrowKeyOverride(e.KeyData))
				return true;
			return base.ProcessDataGridViewKey(e);
		}

		protected override bool ProcessDialogKey(Keys keyData)
		{
			if (ArrowKeyOverride != null && IsArrowKey(keyData) && ArrowKeyOverride(keyData))
				return true;
			return base.ProcessDialogKey(keyData);
		}

		protected override void OnCellMouseDown(DataGridViewCellMouseEventArgs e)
		{
			if (SuppressCellMouseDown != null && SuppressCellMouseDown(e.RowIndex, e.ColumnIndex))
				return;
			base.OnCellMouseDown(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			PostPaintOverlay?.Invoke(e.Graphics);
		}
	}
}
