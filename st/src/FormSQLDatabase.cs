using System;
using System.Windows.Forms;
using cysafen;

namespace st
{
    /// <summary>
    /// A SQL Server connection: server, database and credentials. OK writes them to the File DSN
    /// and keeps the dialog open until the connection works. A new connection also creates the
    /// database when missing and saves itself to the registry; an edited one is saved by the
    /// caller.
    /// </summary>
    public class FormSQLDatabase : Form
    {
        public DatabaseConnection DatabaseConnection;
        public bool bCreateNewConnection;

        private TextBox ServerTextBox = new TextBox { Width = 240 };
        private TextBox DatabaseTextBox = new TextBox { Width = 240 };
        private CheckBox WindowsAuthCheckBox = new CheckBox { Text = "Windows authentication", AutoSize = true, Checked = true };
        private TextBox UsernameTextBox = new TextBox { Width = 240 };
        private TextBox PasswordTextBox = new TextBox { Width = 240, UseSystemPasswordChar = true };

        public FormSQLDatabase()
        {
            TableLayoutPanel Table = DialogLayout.SetUp(this, "SQL Server Database", FormStartPosition.CenterParent);
            DialogLayout.AddRow(Table, "Server", ServerTextBox);
            DialogLayout.AddRow(Table, "Database", DatabaseTextBox);
            DialogLayout.AddRow(Table, "", WindowsAuthCheckBox);
            DialogLayout.AddRow(Table, "Username", UsernameTextBox);
            DialogLayout.AddRow(Table, "Password", PasswordTextBox);
            DialogLayout.AddOkCancel(this, Table, OkButton_Click);

            WindowsAuthCheckBox.CheckedChanged += (s, e) => UsernameTextBox.Enabled = PasswordTextBox.Enabled = !WindowsAuthCheckBox.Checked;
            Shown += FormSQLDatabase_Shown;
        }

        private void FormSQLDatabase_Shown(object sender, EventArgs e)
        {
            if (DatabaseConnection == null || bCreateNewConnection)
                DatabaseConnection = new DatabaseConnection { GlobalVars = Program.GlobalVars, UserLogin = Program.GlobalVars.UserLogin, dExeVersion = cysafen.Version.dVer };
            ServerTextBox.Text = DatabaseConnection.sSQLConnectServer;
            DatabaseTextBox.Text = DatabaseConnection.sSQLConnectDatabase;
            WindowsAuthCheckBox.Checked = DatabaseConnection.bSQLConnectWindowsAuth;
            UsernameTextBox.Text = DatabaseConnection.sSQLConnectUsername;
            PasswordTextBox.Text = DatabaseConnection.sSQLConnectPassword;
            UsernameTextBox.Enabled = PasswordTextBox.Enabled = !WindowsAuthCheckBox.Checked;
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            string sDatabase = DatabaseTextBox.Text.Trim();
            string sError = "";
            Cursor.Current = Cursors.WaitCursor;

            DatabaseConnection.GlobalVars = Program.GlobalVars;
            DatabaseConnection.sSQLConnectServer = ServerTextBox.Text.Trim();
            DatabaseConnection.bSQLConnectWindowsAuth = WindowsAuthCheckBox.Checked;
            DatabaseConnection.sSQLConnectUsername = WindowsAuthCheckBox.Checked ? "" : UsernameTextBox.Text.Trim();
            DatabaseConnection.sSQLConnectPassword = WindowsAuthCheckBox.Checked ? "" : PasswordTextBox.Text;
            DatabaseConnection.sDBQ = "";

            if (bCreateNewConnection)
            {
                // A new connection gets its own File DSN, and its database is created if missing.
                DatabaseConnection.sFileDsnPathname = "";
                if (!DatabaseConnection.CheckCreateSqlDatabase(sDatabase, out sError))
                {
                    MessageBox.Show("The database could not be opened or created:\r\n\r\n" + sError, Text);
                    return;
                }
            }
            DatabaseConnection.sSQLConnectDatabase = sDatabase;
            DatabaseConnection.bFileDsnCredentials = true;
            if (!DatabaseConnection.CheckCreateSqlFileDsn())
            {
                MessageBox.Show("The File DSN could not be written:\r\n\r\n" + DatabaseConnection.sFileDsnPathname, Text);
                return;
            }
            if (!DatabaseConnection.CheckConnection(out sError))
            {
                MessageBox.Show("Database connection failed:\r\n\r\n" + sError, Text);
                return;
            }
            if (bCreateNewConnection)
                DatabaseConnection.SaveSettingsToReg();

            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
