using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using cysafen;

namespace st
{
    /// <summary>
    /// The database connection dialog of the side programs (bc.exe, wip.exe, ra.exe): it shows the
    /// File DSN that names the database, lets the user choose another one and tests it. It works on
    /// the caller's DatabaseConnection, so a program that re-checks that object after the dialog
    /// finds the new choice; without one it loads the settings from the registry. OK keeps a
    /// working choice in the registry for the next start; a choice that does not connect is not
    /// saved and the dialog stays open.
    /// </summary>
    public class DatabaseForm : Form
    {
        public DatabaseConnection DatabaseConnection = null;

        private Label FileDsnLabel;
        private TextBox FileDsnTextBox;
        private Button BrowseButton;
        private Button CheckButton;
        private TextBox ResultsTextBox;
        private Button OkBtn;
        private Button CancelBtn;

        public DatabaseForm()
        {
            InitializeComponent();
        }

        private void DatabaseForm_Shown(object sender, EventArgs e)
        {
            if (DatabaseConnection == null)
            {
                DatabaseConnection = new DatabaseConnection();
                DatabaseConnection.LoadSettingsFromReg();
            }
            CheckDatabaseConnection();
        }

        /// <summary>
        /// Reads the File DSN into the connection and tests it; the results line turns green or
        /// pink. Returns bConnectionSuccess.
        /// </summary>
        private bool CheckDatabaseConnection()
        {
            string sResults;
            Cursor.Current = Cursors.WaitCursor;
            if (DatabaseConnection.LoadFileDsnConnectionValues(out sResults))
            {
                DatabaseConnection.CheckConnection(out sResults);
            }
            else
            {
                DatabaseConnection.bConnectionSuccess = false;
            }
            Cursor.Current = Cursors.Default;
            FileDsnTextBox.Text = DatabaseConnection.sFileDsnPathname;
            ResultsTextBox.Text = DatabaseConnection.bConnectionSuccess ? "Connected: " + DatabaseConnection.GetDatabaseTypeAsString() + ", " + DatabaseConnection.GetDatabaseName() : sResults;
            ResultsTextBox.BackColor = DatabaseConnection.bConnectionSuccess ? Color.LightGreen : Color.LightPink;
            return DatabaseConnection.bConnectionSuccess;
        }

        private void BrowseButton_Click(object sender, EventArgs e)
        {
            string sPathname;
            if (Globals.FileOpenChooseFileDsn(out sPathname) != DialogResult.OK || !File.Exists(sPathname)) return;
            DatabaseConnection.sFileDsnPathname = sPathname;
            // A file picked here holds the credentials, as in the main program's database dialog.
            DatabaseConnection.bFileDsnCredentials = true;
            CheckDatabaseConnection();
        }

        private void CheckButton_Click(object sender, EventArgs e)
        {
            CheckDatabaseConnection();
        }

        private void OkBtn_Click(object sender, EventArgs e)
        {
            if (!CheckDatabaseConnection())
            {
                MessageBox.Show("Database connection failed:\r\n\r\n" + ResultsTextBox.Text);
                return;
            }
            DatabaseConnection.SaveSettingsToReg();
            DialogResult = DialogResult.OK;
            Close();
        }

        private void CancelBtn_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void InitializeComponent()
        {
            FileDsnLabel = new Label();
            FileDsnTextBox = new TextBox();
            BrowseButton = new Button();
            CheckButton = new Button();
            ResultsTextBox = new TextBox();
            OkBtn = new Button();
            CancelBtn = new Button();
            SuspendLayout();
            FileDsnLabel.AutoSize = true;
            FileDsnLabel.Location = new Point(12, 15);
            FileDsnLabel.Text = "Database connection file (File DSN):";
            FileDsnTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            FileDsnTextBox.Location = new Point(12, 35);
            FileDsnTextBox.ReadOnly = true;
            FileDsnTextBox.Size = new Size(370, 20);
            BrowseButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            BrowseButton.Location = new Point(388, 33);
            BrowseButton.Size = new Size(75, 23);
            BrowseButton.Text = "Choose...";
            BrowseButton.Click += new EventHandler(BrowseButton_Click);
            CheckButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            CheckButton.Location = new Point(388, 62);
            CheckButton.Size = new Size(75, 23);
            CheckButton.Text = "Check";
            CheckButton.Click += new EventHandler(CheckButton_Click);
            ResultsTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            ResultsTextBox.Location = new Point(12, 62);
            ResultsTextBox.Multiline = true;
            ResultsTextBox.ReadOnly = true;
            ResultsTextBox.ScrollBars = ScrollBars.Vertical;
            ResultsTextBox.Size = new Size(370, 80);
            OkBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            OkBtn.Location = new Point(307, 152);
            OkBtn.Size = new Size(75, 23);
            OkBtn.Text = "OK";
            OkBtn.Click += new EventHandler(OkBtn_Click);
            CancelBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            CancelBtn.Location = new Point(388, 152);
            CancelBtn.Size = new Size(75, 23);
            CancelBtn.Text = "Cancel";
            CancelBtn.Click += new EventHandler(CancelBtn_Click);
            AcceptButton = OkBtn;
            CancelButton = CancelBtn;
            ClientSize = new Size(475, 187);
            Controls.Add(FileDsnLabel);
            Controls.Add(FileDsnTextBox);
            Controls.Add(BrowseButton);
            Controls.Add(CheckButton);
            Controls.Add(ResultsTextBox);
            Controls.Add(OkBtn);
            Controls.Add(CancelBtn);
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Database";
            Shown += new EventHandler(DatabaseForm_Shown);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
