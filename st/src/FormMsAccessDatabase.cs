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
            TableLayoutPanel Table = DialogLayout.SetUp(this, "MS Access Database", FormStartPosition.CenterParent, 3);
            Button BrowseButton = new Button { Text = "...", Width = 30 };
            BrowseButton.Click += BrowseButton_Click;
            DialogLayout.AddRow(Table, "Database file", PathnameTextBox, BrowseButton);
            DialogLayout.AddOkCancel(this, Table, OkButton_Click);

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
