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
            TableLayoutPanel Table = DialogLayout.SetUp(this, "Change Password", FormStartPosition.CenterParent);
            DialogLayout.AddRow(Table, "Old password", OldPasswordTextBox);
            DialogLayout.AddRow(Table, "New password", NewPasswordTextBox);
            DialogLayout.AddRow(Table, "Confirm new password", ConfirmPasswordTextBox);
            DialogLayout.AddOkCancel(this, Table, OkButton_Click);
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
