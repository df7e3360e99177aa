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
            Text = "SQL Server Database";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            TableLayoutPanel Table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(12) };
            AddRow(Table, "Server", ServerTextBox);
            AddRow(Table, "Database", DatabaseTextBox);
            AddRow(Table, "", WindowsAuthCheckBox);
            AddRow(Table, "Username", UsernameTextBox);
            AddRow(Table, "Password", PasswordTextBox);
            Button OkButton = new Button { Text = "OK" };
            Button CancelBtn = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            OkButton.Click += OkButton_Click;
            FlowLayoutPanel Buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
            Buttons.Controls.Add(CancelBtn);
            Buttons.Controls.Add(OkButton);
            Table.Controls.Add(Buttons, 1, Table.RowCount);
            Controls.Add(Table);
            AcceptButton = OkButton;
            CancelButton = CancelBtn;

            WindowsAuthCheckBox.CheckedChanged += (s, e) => UsernameTextBox.Enabled = PasswordTextBox.Enabled = !WindowsAuthCheckBox.Checked;
            Shown += FormSQLDatabase_Shown;
        }

        private static void AddRow(TableLayoutPanel Table, string sLabel, Control Ctrl)
        {
            Table.Controls.Add(new Label { Text = sLabel, AutoSize = true, Anchor = AnchorStyles.Left }, 0, Table.RowCount);
            Table.Controls.Add(Ctrl, 1, Table.RowCount);
            Table.RowCount++;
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
