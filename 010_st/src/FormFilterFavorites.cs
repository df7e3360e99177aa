using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using cysafen;

namespace st
{
	/// <summary>
	/// Picks the favorite records of a filter type (e.g. Projects) from the active view's filter
	/// choices; sRecordIds holds the ticked ids, comma separated.
	/// </summary>
	public class FormFilterFavorites : Form
	{
		public string sFilterType = "";
		public string sRecordIds = "";
		private readonly CheckedListBox RecordsListBox = new CheckedListBox();

		public FormFilterFavorites()
		{
			Text = "Favorites";
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ClientSize = new Size(360, 420);

			RecordsListBox.CheckOnClick = true;
			RecordsListBox.DisplayMember = "Text";
			RecordsListBox.SetBounds(12, 12, 336, 360);
			RecordsListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			Controls.Add(RecordsListBox);

			Button OkButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(182, 384), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			Button CancelFavoritesButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(272, 384), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			Controls.Add(OkButton);
			Controls.Add(CancelFavoritesButton);
			AcceptButton = OkButton;
			CancelButton = CancelFavoritesButton;

			Load += FormFilterFavorites_Load;
			FormClosing += FormFilterFavorites_FormClosing;
		}

		private void FormFilterFavorites_Load(object sender, EventArgs e)
		{
			Text = sFilterType + " Favorites";
			HashSet<string> Favorites = new HashSet<string>((sRecordIds ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0));
			BaseDockContent DockContent = Form1.MainForm != null ? Form1.MainForm.GetActiveDockContent() : null;
			List<TreeListItem> Choices = DockContent != null ? DockContent.GetFilterChoices(sFilterType, 0) : null;
			if (Choices == null)
				return;
			foreach (TreeListItem Item in Choices)
			{
				// records only: the "All" and "Favorites" entries and folders carry no record id
				string sId = Item.Value as string;
				if (string.IsNullOrEmpty(sId) || sId == Filter.FAVORITES_PROJECTS || sId.StartsWith(BaseDataSet.FOLDERLISTPREFIX) || Item.Text == sId)
					continue;
				RecordsListBox.Items.Add(Item, Favorites.Contains(sId));
			}
		}

		private void FormFilterFavorites_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (DialogResult != DialogResult.OK)
				return;
			sRecordIds = string.Join(",", RecordsListBox.CheckedItems.Cast<TreeListItem>().Select(Item => (string)Item.Value));
		}
	}
}
