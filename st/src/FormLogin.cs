using System;
using System.Windows.Forms;
using cysafen;

namespace st
{
    /// <summary>
    /// Asks for user name and password. OK keeps the dialog open until the pair passes
    /// UserSet.CheckUserLogin; the accepted values are left in UserLogin.
    /// </summary>
    public class FormLogin : Form
    {
        public UserLogin UserLogin;
        public string sAppInstance = "";

        private TextBox UsernameTextBox = new TextBox { Width = 220 };
        private TextBox PasswordTextBox = new TextBox { Width = 220, UseSystemPasswordChar = true };

        public FormLogin()
        {
            TableLayoutPanel Table = DialogLayout.SetUp(this, "FenmeNex Login", FormStartPosition.CenterScreen);
            DialogLayout.AddRow(Table, "Username", UsernameTextBox);
            DialogLayout.AddRow(Table, "Password", PasswordTextBox);
            DialogLayout.AddOkCancel(this, Table, OkButton_Click);

            Shown += (s, e) =>
            {
                // The last user name of this program copy is offered.
                string sUsername = (UserLogin != null) ? UserLogin.sUsername : "";
                if (string.IsNullOrEmpty(sUsername))
                    sUsername = Globals.GetRegKey("FenmeNex\\Logon\\" + sAppInstance, "Username");
                UsernameTextBox.Text = sUsername;
                if (UsernameTextBox.Text.Length > 0) PasswordTextBox.Focus();
            };
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            if (UserLogin == null) UserLogin = Program.GlobalVars.UserLogin;
            UserLogin.sUsername = UsernameTextBox.Text.Trim();
            UserLogin.sPassword = PasswordTextBox.Text;

            string sError;
            if (!new UserSet(Program.GlobalVars).CheckUserLogin(ref UserLogin, out sError))
            {
                MessageBox.Show(string.IsNullOrEmpty(sError) ? "The username or password is not correct." : sError, Text);
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
