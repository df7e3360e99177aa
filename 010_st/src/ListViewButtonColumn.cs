using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace st
{
	/// <summary>
	/// A ListViewExtender column that draws each sub-item's text as a push button (an empty text
	/// draws no button); a click on it raises the column's Click. FixedWidth draws the button at
	/// ButtonWidth, else it fills the cell.
	/// </summary>
	public class ListViewButtonColumn : ListViewColumn
	{
		public bool FixedWidth { get; set; } = true;
		public int ButtonWidth { get; set; } = 60;

		public ListViewButtonColumn(int columnIndex) : base(columnIndex)
		{
		}

		public override void Draw(DrawListViewSubItemEventArgs e)
		{
			using (Brush Back = new SolidBrush(e.Item.Selected && ListView != null && ListView.Focused ? SystemColors.Highlight : e.SubItem.BackColor))
				e.Graphics.FillRectangle(Back, e.Bounds);
			string sText = e.SubItem.Text;
			if (string.IsNullOrEmpty(sText))
				return;
			Rectangle rButton = e.Bounds;
			if (FixedWidth && rButton.Width > ButtonWidth)
				rButton = new Rectangle(rButton.X + (rButton.Width - ButtonWidth) / 2, rButton.Y, ButtonWidth, rButton.Height);
			rButton.Inflate(-1, -1);
			ButtonRenderer.DrawButton(e.Graphics, rButton, sText, Font ?? e.SubItem.Font, false, PushButtonState.Normal);
		}

		public override void MouseClick(MouseEventArgs e, ListViewItem item, ListViewItem.ListViewSubItem subItem)
		{
			// only a sub-item with a button reacts
			if (subItem == null || string.IsNullOrEmpty(subItem.Text))
				return;
			base.MouseClick(e, item, subItem);
		}
	}
}
