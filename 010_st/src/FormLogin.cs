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
            Text = "FenmeNex Login";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            TableLayoutPanel Table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(12) };
            Table.Controls.Add(new Label { Text = "Username", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            Table.Controls.Add(UsernameTextBox, 1, 0);
            Table.Controls.Add(new Label { Text = "Password", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
            Table.Controls.Add(PasswordTextBox, 1, 1);
            Button OkButton = new Button { Text = "OK" };
            Button CancelBtn = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            OkButton.Click += OkButton_Click;
            FlowLayoutPanel Buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
            Buttons.Controls.Add(CancelBtn);
            Buttons.Controls.Add(OkButton);
            Table.Controls.Add(Buttons, 1, 2);
            Controls.Add(Table);
            AcceptButton = OkButton;
            CancelButton = CancelBtn;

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
