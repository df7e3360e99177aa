using System;
using System.IO;
using System.Windows.Forms;
using cysafen;

namespace st
{
    /// <summary>
    /// An MS Access connection: the database file. OK keeps the dialog open until the file
    /// connects. A new connection writes its own File DSN and saves itself to the registry; an
    /// edited one has its File DSN updated and saved by the caller.
    /// </summary>
    public class FormMsAccessDatabase : Form
    {
        public DatabaseConnection DatabaseConnection;
        public bool bCreateNewConnection;

        private TextBox PathnameTextBox = new TextBox { Width = 320 };

        public FormMsAccessDatabase()
        {
            Text = "MS Access Database";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            TableLayoutPanel Table = new TableLayoutPanel { ColumnCount = 3, AutoSize = true, Padding = new Padding(12) };
            Button BrowseButton = new Button { Text = "...", Width = 30 };
            BrowseButton.Click += BrowseButton_Click;
            Table.Controls.Add(new Label { Text = "Database file", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            Table.Controls.Add(PathnameTextBox, 1, 0);
            Table.Controls.Add(BrowseButton, 2, 0);
            Button OkButton = new Button { Text = "OK" };
            Button CancelBtn = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            OkButton.Click += OkButton_Click;
            FlowLayoutPanel Buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
            Buttons.Controls.Add(CancelBtn);
            Buttons.Controls.Add(OkButton);
            Table.Controls.Add(Buttons, 1, 1);
            Controls.Add(Table);
            AcceptButton = OkButton;
            CancelButton = CancelBtn;

            Shown += (s, e) =>
            {
                if (DatabaseConnection == null || bCreateNewConnection)
                    DatabaseConnection = new DatabaseConnection { GlobalVars = Program.GlobalVars, UserLogin = Program.GlobalVars.UserLogin, dExeVersion = cysafen.Version.dVer };
                PathnameTextBox.Text = DatabaseConnection.sDBQ;
            };
        }

        private void BrowseButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog Dlg = new OpenFileDialog { Filter = "MS Access Databases (*.mdb;*.accdb)|*.mdb;*.accdb|All Files (*.*)|*.*" })
            {
                if (File.Exists(PathnameTextBox.Text)) Dlg.InitialDirectory = Path.GetDirectoryName(PathnameTextBox.Text);
                if (Dlg.ShowDialog() == DialogResult.OK) PathnameTextBox.Text = Dlg.FileName;
            }
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            string sPathname = PathnameTextBox.Text.Trim();
            if (!File.Exists(sPathname))
            {
                MessageBox.Show("The database file does not exist:\r\n\r\n" + sPathname, Text);
                return;
            }
            Cursor.Current = Cursors.WaitCursor;
            DatabaseConnection.GlobalVars = Program.GlobalVars;
            if (bCreateNewConnection)
            {
                string sDsnPathname = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Path.GetFileNameWithoutExtension(sPathname) + ".dsn");
                if (!DatabaseConnection.CreateNewMsAccessFileDsn(sDsnPathname, sPathname))
                {
                    MessageBox.Show("The File DSN could not be written:\r\n\r\n" + sDsnPathname, Text);
                    return;
                }
                DatabaseConnection.bFileDsnCredentials = true;
                DatabaseConnection.sFileDsnPathname = sDsnPathname;
            }
            else
            {
                DatabaseConnection.sDBQ = sPathname;
            }

            string sError;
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
