using System;
using System.Windows.Forms;
using cysafen;

namespace st
{
    /// <summary>
    /// Changes UserSet's password: the old one must match, the new one must be strong and typed
    /// twice alike.
    /// </summary>
    public class FormChangePassword : Form
    {
        public UserSet UserSet;

        private TextBox OldPasswordTextBox = new TextBox { Width = 220, UseSystemPasswordChar = true };
        private TextBox NewPasswordTextBox = new TextBox { Width = 220, UseSystemPasswordChar = true };
        private TextBox ConfirmPasswordTextBox = new TextBox { Width = 220, UseSystemPasswordChar = true };

        public FormChangePassword()
        {
            Text = "Change Password";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            TableLayoutPanel Table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(12) };
            Table.Controls.Add(new Label { Text = "Old password", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            Table.Controls.Add(OldPasswordTextBox, 1, 0);
            Table.Controls.Add(new Label { Text = "New password", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
            Table.Controls.Add(NewPasswordTextBox, 1, 1);
            Table.Controls.Add(new Label { Text = "Confirm new password", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 2);
            Table.Controls.Add(ConfirmPasswordTextBox, 1, 2);
            Button OkButton = new Button { Text = "OK" };
            Button CancelBtn = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            OkButton.Click += OkButton_Click;
            FlowLayoutPanel Buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
            Buttons.Controls.Add(CancelBtn);
            Buttons.Controls.Add(OkButton);
            Table.Controls.Add(Buttons, 1, 3);
            Controls.Add(Table);
            AcceptButton = OkButton;
            CancelButton = CancelBtn;
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            if (UserSet == null) return;
            if (!UserSet.HasRight(UserSet.UR_CHANGE_PASS))
            {
                MessageBox.Show("Your User Rights do not allow password changes. Check with your administrator.", Text);
                return;
            }
            if (OldPasswordTextBox.Text != UserSet.GetPassword())
            {
                MessageBox.Show("The old password does not match.", Text);
                return;
            }
            if (NewPasswordTextBox.Text != ConfirmPasswordTextBox.Text)
            {
                MessageBox.Show("The new passwords do not match.", Text);
                return;
            }
            string sReason;
            if (!UserSet.IsStrongPassword(UserSet.GetName(), NewPasswordTextBox.Text, out sReason))
            {
                MessageBox.Show(sReason, Text);
                return;
            }

            UserSet.SetPassword(NewPasswordTextBox.Text);
            UserSet.Update();

            // The running login keeps working with the new password.
            if (string.Compare(UserSet.GetGUID(), Program.GlobalVars.UserLogin.sUserId, true) == 0)
                Program.GlobalVars.UserLogin.sPassword = NewPasswordTextBox.Text;

            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
