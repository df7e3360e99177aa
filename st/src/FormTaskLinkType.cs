using System;
using System.Drawing;
using System.Windows.Forms;
using cysafen;

namespace st
{
	/// <summary>
	/// Sets the type (FS, SS, FF, SF, AL) and lag in days of the link from a predecessor task to a
	/// successor task; OK stores it on both tasks through the predecessor.
	/// </summary>
	public class FormTaskLinkType : Form
	{
		private readonly ProjectTaskSet Predecessor;
		private readonly ProjectTaskSet Successor;
		private readonly ComboBox TypeComboBox = new ComboBox();
		private readonly NumericUpDown LagUpDown = new NumericUpDown();
		private readonly Label DefinitionLabel = new Label();

		public FormTaskLinkType(ProjectTaskSet Predecessor, ProjectTaskSet Successor)
		{
			this.Predecessor = Predecessor;
			this.Successor = Successor;
			Text = "Link Type";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ClientSize = new Size(420, 190);

			Controls.Add(new Label { Text = Predecessor.GetName() + "  \u2192  " + Successor.GetName(), Location = new Point(12, 12), Size = new Size(396, 20) });
			Controls.Add(new Label { Text = "Type:", Location = new Point(12, 45), AutoSize = true });
			TypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			TypeComboBox.DisplayMember = "Text";
			TypeComboBox.SetBounds(90, 42, 318, 23);
			foreach (TreeListItem Item in Predecessor.GetLinkTypeChoices())
				TypeComboBox.Items.Add(Item);
			TypeComboBox.SelectedIndexChanged += (s, e) => DefinitionLabel.Text = Predecessor.GetLinkTypeDefinition(SelectedLinkType());
			Controls.Add(TypeComboBox);

			Controls.Add(new Label { Text = "Lag (days):", Location = new Point(12, 78), AutoSize = true });
			LagUpDown.SetBounds(90, 75, 100, 23);
			LagUpDown.DecimalPlaces = 1;
			LagUpDown.Minimum = -3650;
			LagUpDown.Maximum = 3650;
			Controls.Add(LagUpDown);

			DefinitionLabel.SetBounds(12, 108, 396, 36);
			Controls.Add(DefinitionLabel);

			Button OkButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(240, 152) };
			Button CancelLinkButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(330, 152) };
			Controls.Add(OkButton);
			Controls.Add(CancelLinkButton);
			AcceptButton = OkButton;
			CancelButton = CancelLinkButton;

			// the current link's type and lag; an empty type means FS
			string sLinkType = "";
			double dLinkLagDays = 0;
			Predecessor.GetSuccessorLinkType(Successor, ref sLinkType, ref dLinkLagDays);
			if (string.IsNullOrEmpty(sLinkType))
				sLinkType = "FS";
			for (int i = 0; i < TypeComboBox.Items.Count; i++)
				if ((string)((TreeListItem)TypeComboBox.Items[i]).Value == sLinkType)
					TypeComboBox.SelectedIndex = i;
			LagUpDown.Value = (decimal)Math.Max(-3650, Math.Min(3650, dLinkLagDays));

			FormClosing += FormTaskLinkType_FormClosing;
		}

		string SelectedLinkType()
		{
			TreeListItem Item = TypeComboBox.SelectedItem as TreeListItem;
			return Item == null ? "FS" : (string)Item.Value;
		}

		private void FormTaskLinkType_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
				Predecessor.SetSuccessorLinkType(Successor, SelectedLinkType(), (double)LagUpDown.Value);
		}
	}
}
