using System;
using System.Drawing;
using System.Windows.Forms;

namespace st
{
	/// <summary>
	/// The first of the two delete confirmations: Yes goes on to the typed confirmation, unless
	/// the user ticks that the delete goes ahead without it (bExpediteDeleteWithoutConfirmation).
	/// </summary>
	public class FormStopDeleteRecord : Form
	{
		public bool bExpediteDeleteWithoutConfirmation = false;
		private CheckBox ExpediteCheckBox;

		public FormStopDeleteRecord()
		{
			Text = "Delete";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ClientSize = new Size(420, 150);

			Label PromptLabel = new Label();
			PromptLabel.Text = "STOP! This deletes the record and the records that depend on it. Do you wish to continue?";
			PromptLabel.Location = new Point(12, 12);
			PromptLabel.Size = new Size(396, 44);
			Controls.Add(PromptLabel);

			ExpediteCheckBox = new CheckBox();
			ExpediteCheckBox.Text = "Delete without typing the confirmation";
			ExpediteCheckBox.Location = new Point(12, 64);
			ExpediteCheckBox.AutoSize = true;
			Controls.Add(ExpediteCheckBox);

			Button YesButton = new Button();
			YesButton.Text = "Yes";
			YesButton.DialogResult = DialogResult.Yes;
			YesButton.Location = new Point(240, 110);
			Controls.Add(YesButton);

			Button NoButton = new Button();
			NoButton.Text = "No";
			NoButton.DialogResult = DialogResult.No;
			NoButton.Location = new Point(330, 110);
			Controls.Add(NoButton);

			AcceptButton = NoButton;
			CancelButton = NoButton;
			FormClosing += (s, e) => bExpediteDeleteWithoutConfirmation = ExpediteCheckBox.Checked;
		}
	}
}
