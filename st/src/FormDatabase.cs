/*
 * A dialog that loads the stored database connection settings into a DatabaseConnection object,
 * tests the connection and shows the file, database name, type and result in read-only boxes.
 * Users can switch to another connection file, edit it, create new SQL Server or Access
 * connections, or migrate Access to SQL through a menu. On Shown it sets the button images, calls
 * LoadAndCheckConnection and then CheckAskChooseNewConnection. Each check copies the connect
 * string into Program.GlobalVars. Any change made through the dialog sets the public
 * bMustRestartApp flag, and OK saves the settings only if a fresh check succeeds.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using cysafen;

namespace st
{
    public partial class FormDatabase : Form
    {
        /// <summary>
        /// Replaced with a new instance on every LoadAndCheckConnection call, so a reference taken
        /// earlier (such as one handed to a child form) no longer tracks this form's object after a
        /// reload.
        /// </summary>
        public DatabaseConnection DatabaseConnection = new DatabaseConnection();
        /// <summary>
        /// Set when the connection file or details change here (browsing, choosing, editing,
        /// creating, migrating or finishing an upgrade); nothing in this form sets it back to
        /// false.
        /// </summary>
        public bool bMustRestartApp = false;
        public FormDatabase()
        {
            InitializeComponent();
        }

        private void FormDatabase_Shown(object sender, EventArgs e)
        {
            // The designer gives these buttons text glyphs; once the images are set, the text is
            // cleared so that only the image shows.
            this.Icon = System.Drawing.Icon.FromHandle(new Bitmap(Images.GetImageByPreferredSizeStatic(Images.DATABASE, 16)).GetHicon());
            CheckDatabaseButton.Image = Images.GetImageByPreferredSizeStatic(Images.CHECK, 16);
            EditFileDsnButton.Image   = Images.GetImageByPreferredSizeStatic(Images.DOCUMENT_ENABLED, 16);
            DatabaseActionsButton.Image = Images.GetImageByPreferredSizeStatic(Images.OPTTIONSMENU, 16);
            CheckDatabaseButton.Text = "";
            EditFileDsnButton.Text = "";
            DatabaseActionsButton.Text = "";
            // Order matters: CheckAskChooseNewConnection reads bConnectionSuccess and
            // sFileDsnPathname, which this call has just filled.
            LoadAndCheckConnection();
            CheckAskChooseNewConnection();
        }
        /// <summary>
        /// Builds a new DatabaseConnection from Program.GlobalVars and the stored settings, runs
        /// CheckDatabaseConnection to fill the detail boxes, publishes the connect string back to
        /// GlobalVars, and returns bConnectionSuccess.
        /// </summary>
        public bool LoadAndCheckConnection()
        {
            Program.CheckDisplayTroubleshootingMsg("Load database settings from registry");
            DatabaseConnection = new DatabaseConnection();
            DatabaseConnection.GlobalVars = Program.GlobalVars;
            // UserLogin is copied only when set; otherwise the new object keeps its own default.
            if (Program.GlobalVars.UserLogin != null) DatabaseConnection.UserLogin = Program.GlobalVars.UserLogin;
            DatabaseConnection.dExeVersion = cysafen.Version.dVer;
            DatabaseConnection.LoadSettingsFromReg();
            Program.CheckDisplayTroubleshootingMsg("Check database connection");
            CheckDatabaseConnection();
            // Copied even when the check failed, so GlobalVars then holds whatever connect string
            // the check left.
            Program.GlobalVars.sSQLConnect = DatabaseConnection.sSQLConnect;
            TreeListItem item = new TreeListItem(DatabaseConnection.sFileDsnShortPath, DatabaseConnection.sFileDsnShortPath);
            item.Image = Images.GetImageStatic(Images.FOLDER_OPENED);
            LocationComboBox.Items.Add(item);
            // The newly added item is selected so the combo shows the current connection file's
            // folder.
            LocationComboBox.SelectedItem = item;
            FilenameTextBox.Text = Path.GetFileName(DatabaseConnection.sFileDsnPathname);
            Program.CheckDisplayTroubleshootingMsg("Database connection results: " + DatabaseConnection.bConnectionSuccess.ToString());
            return DatabaseConnection.bConnectionSuccess;
        }
        /// <summary>
        /// Works in two stages: it reads the values from the connection file, and only if that
        /// succeeds does it try the real connection. On a read failure only the Connection box
        /// changes and the other boxes keep their old text. On success all four boxes and the icon
        /// are refreshed.
        /// </summary>
        private bool CheckDatabaseConnection()
        {
            String sError = "";
            Program.CheckDisplayTroubleshootingMsg("Read values from File DSN\r\n\r\n" + DatabaseConnection.sFileDsnPathname);
            if (!DatabaseConnection.LoadFileDsnConnectionValues(out sError))
            {
                Program.CheckDisplayTroubleshootingMsg("Failed reading from File DSN\r\n\r\n" + DatabaseConnection.sFileDsnPathname);
                ConnectionTextBox.Text = sError;
                ConnectionTextBox.BackColor = DatabaseConnection.bConnectionSuccess ? Color.LightGreen : Color.LightPink;
                return false;
            }
            Program.CheckDisplayTroubleshootingMsg("Check database connection");
            // Reset so the message shown below comes only from CheckConnection.
            sError = "";
            // Reassigned so the check uses the current Program.GlobalVars even when reached from
            // the file-choosing handlers, which do not go through LoadAndCheckConnection.
            DatabaseConnection.GlobalVars = Program.GlobalVars;
            DatabaseConnection.CheckConnection(out sError);
            Program.GlobalVars.sSQLConnect = DatabaseConnection.sSQLConnect;
            // The return value is ignored here; the upgrade prompt is handled by the public
            // CheckMustUpdateDatabaseVersion further down.
            DatabaseConnection.CheckMustUpdateDatabaseVersion();
            ConnectionTextBox.Text = sError;
            ConnectionTextBox.BackColor = DatabaseConnection.bConnectionSuccess ? Color.LightGreen : Color.LightPink;
            FilenameTextBox.Text = Path.GetFileName(DatabaseConnection.sFileDsnPathname);
            DatabaseNameTextBox.Text = DatabaseConnection.GetDatabaseName();
            DatabaseTypeTextBox.Text = DatabaseConnection.GetDatabaseTypeAsString();
            DatabasePictureBox.Image = DatabaseConnection.GetDatabaseImage(16);
            Program.CheckDisplayTroubleshootingMsg("Database connection: " + DatabaseConnection.bConnectionSuccess.ToString());
            return DatabaseConnection.bConnectionSuccess;
        }
        /// <summary>
        /// Starts in the connection file's own folder when that file exists; a missing or empty
        /// path falls back to the user's Documents folder.
        /// </summary>
        public String GetInitialFileOpenFolder()
        {
            String sInitalFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            if (System.IO.File.Exists(DatabaseConnection.sFileDsnPathname))
            {
                sInitalFolder = System.IO.Path.GetDirectoryName(DatabaseConnection.sFileDsnPathname);
            }
            return sInitalFolder;
        }

        /// <summary>
        /// Accepts only an existing file, switches the object to file-based credentials and
        /// rechecks at once; nothing is saved until OK.
        /// </summary>
        private void OpenStorageButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Multiselect = false;
            ofd.DefaultExt = "dsn";
            ofd.InitialDirectory = GetInitialFileOpenFolder();
            DialogResult dr = ofd.ShowDialog();
            if (dr != DialogResult.OK) return;
            if (System.IO.File.Exists(ofd.FileName))
            {
                bMustRestartApp = true;
                CancelBtn.Text = "Close";
                DatabaseConnection.sFileDsnPathname = ofd.FileName;
                DatabaseConnection.bFileDsnCredentials = true;
                FilenameTextBox.Text = Path.GetFileName(DatabaseConnection.sFileDsnPathname);
                CheckDatabaseConnection();
            }
        }

        /// <summary>
        /// Runs the same check as OK and then shows a summary; the connect string and error text
        /// are appended only when the connection failed and that text is non-empty.
        /// </summary>
        private void CheckDatabaseButton_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            CheckDatabaseConnection();
            String sDetails = "Results: " + DatabaseConnection.sConnectionResults;
            if (!DatabaseConnection.bConnectionSuccess && !String.IsNullOrEmpty(DatabaseConnection.sSQLConnect)) sDetails += "\r\n\r\nSQL Connect:\r\n" + DatabaseConnection.sSQLConnect;
            if (!DatabaseConnection.bConnectionSuccess && !String.IsNullOrEmpty(DatabaseConnection.sConnectionError)) sDetails += "\r\n\r\nConnection error:\r\n" + DatabaseConnection.sConnectionError;
            MessageBox.Show(sDetails, "Database Connection Test");
        }

        private void EditFileDsnButton_Click(object sender, EventArgs e)
        {
            // No reload follows, so edits made in the editor appear only after another check.
            Process.Start("notepad.exe", DatabaseConnection.sFileDsnPathname);
        }

        /// <summary>
        /// Prompts only when the connection failed and the file is missing; a failed connection
        /// with an existing file gives no prompt.
        /// </summary>
        private void CheckAskChooseNewConnection()
        {
            if (DatabaseConnection.bConnectionSuccess) return;
            if (!File.Exists(DatabaseConnection.sFileDsnPathname))
            {
                if (MessageBox.Show("Your database connection file does not exist\r\n\r\n" + DatabaseConnection.sFileDsnPathname + "\r\n\r\nWould you like to choose another?", "Choose New Connection", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // Calls the menu item's handler directly, with this form as sender.
                    ChooseNewConnection(this, new EventArgs());
                }
            }
        }
        /// <summary>
        /// bConnectionSuccess is cleared before the check so that, if reading the chosen file
        /// fails, the Connection box colour shows failure instead of the previous result.
        /// </summary>
        private void ChooseNewConnection(object sender, EventArgs e)
        {
            String sFilePathName = "";
            if (Globals.FileOpenChooseFileDsn(out sFilePathName) == DialogResult.OK)
            {
                DatabaseConnection.sFileDsnPathname = sFilePathName;
                DatabaseConnection.bConnectionSuccess = false;
                Cursor.Current = Cursors.WaitCursor;
                CheckDatabaseConnection();
                bMustRestartApp = true;
                CancelBtn.Text = "Close";
            }
        }

        /// <summary>
        /// Chooses the SQL Server or Access editor by the current type and hands it this form's
        /// DatabaseConnection. On OK the settings are saved (for Access after
        /// UpdateMsAccessFileDsnDatabase) and then reloaded. On any other result the stored
        /// settings are reloaded, replacing whatever the child changed on the shared object.
        /// </summary>
        void EditConnectionDetails(object sender, EventArgs e)
        {
            if (DatabaseConnection.IsSqlServer())
            {
                FormSQLDatabase frm = new FormSQLDatabase();
                frm.bCreateNewConnection = false;
                frm.DatabaseConnection = DatabaseConnection;
                DialogResult dr = frm.ShowDialog();
                if (dr == System.Windows.Forms.DialogResult.OK)
                {
                    DatabaseConnection.SaveSettingsToReg();
                }
                else
                {
                    LoadAndCheckConnection();
                    return;
                }
            }
            else
            {
                FormMsAccessDatabase frm = new FormMsAccessDatabase();
                frm.bCreateNewConnection = false;
                frm.DatabaseConnection = DatabaseConnection;
                DialogResult dr = frm.ShowDialog();
                if (dr == System.Windows.Forms.DialogResult.OK)
                {
                    DatabaseConnection.UpdateMsAccessFileDsnDatabase();
                    DatabaseConnection.SaveSettingsToReg();
                }
                else
                {
                    LoadAndCheckConnection();
                    return;
                }
            }
            LoadAndCheckConnection();
            bMustRestartApp = true;
            CancelBtn.Text = "Close";
        }
        /// <summary>
        /// A new connection counts only if the child returns OK, its own connection succeeded and
        /// the reload here also connects; any failure leaves bMustRestartApp and the Cancel label
        /// unchanged.
        /// </summary>
        void NewSqlDatabaseMenuEventHandler(object sender, EventArgs e)
        {
            FormSQLDatabase frm = new FormSQLDatabase();
            frm.bCreateNewConnection = true;
            DialogResult dr = frm.ShowDialog();
            if (dr != System.Windows.Forms.DialogResult.OK) return;
            if (!frm.DatabaseConnection.bConnectionSuccess) return;
            if (!LoadAndCheckConnection()) return;
            bMustRestartApp = true;
            CancelBtn.Text = "Close";

        }
        /// <summary>
        /// Applies the same three checks as the SQL Server case, using the Access dialog.
        /// </summary>
        void NewMsAccessDatabaseMenuEventHandler(object sender, EventArgs e)
        {
            FormMsAccessDatabase frm = new FormMsAccessDatabase();
            frm.bCreateNewConnection = true;
            DialogResult dr = frm.ShowDialog();
            if (dr != System.Windows.Forms.DialogResult.OK) return;
            if (!frm.DatabaseConnection.bConnectionSuccess) return;
            if (!LoadAndCheckConnection()) return;
            bMustRestartApp = true;
            CancelBtn.Text = "Close";
        }
        void MigrateMsAccessDatabaseMenuEventHandler(object sender, EventArgs e)
        {
            FormMsAccessMigrateToSql frm = new FormMsAccessMigrateToSql();
            DialogResult dr = frm.ShowDialog();
            // On OK the flag is set before the restart call, so it is already true if that call
            // returns.
            if (dr != System.Windows.Forms.DialogResult.OK) return;
            bMustRestartApp = true;
            Globals.RestartAppWithMessageBox();
        }

        private void ComingSoonPopup(object sender, EventArgs e)
        {
            AutoClosingMessageBox.Show("Coming soon!", null, 3000, MessageBoxButtons.OK, DialogResult.None);
        }

        /// <summary>
        /// Builds the menu anew on each click and shows it at the cursor, converted to the button's
        /// coordinates; the migrate entry is added only for an Access connection.
        /// </summary>
        private void DatabaseActionsButton_Click(object sender, EventArgs e)
        {
            Control ctl = sender as Control;
            Point location = ctl.PointToClient(Cursor.Position);

            ContextMenuStrip ms = new ContextMenuStrip()
            {
                Items =
                {
                    {"Choose a different connection",Images.GetImageStatic(Images.FOLDER_OPENED),new EventHandler(ChooseNewConnection)},
                    {"Edit connection details",Images.GetImageStatic(Images.EDIT),new EventHandler(EditConnectionDetails)},
                    "-"
                }
            };
            ToolStripMenuItem advancedSubMenu = ms.Items.Add("Advanced") as ToolStripMenuItem;
            advancedSubMenu.DropDownItems.Add("New SQL Server connection", Images.GetImageStatic(Images.SQLSERVER), new EventHandler(NewSqlDatabaseMenuEventHandler));
            advancedSubMenu.DropDownItems.Add("New MS Access connection", Images.GetImageStatic(Images.MSACCESS), new EventHandler(NewMsAccessDatabaseMenuEventHandler));
            if (DatabaseConnection.IsMsAccess()) advancedSubMenu.DropDownItems.Add("Migrate to SQL database", Images.GetImageStatic(Images.SQLSERVER), new EventHandler(MigrateMsAccessDatabaseMenuEventHandler));
            ms.Show(ctl, new Point(location.X, location.Y));
        }

        /// <summary>
        /// Runs only for a connected object. When an upgrade is needed, it closes the splash form
        /// and shows the upgrader. Cancelling the upgrader exits the process with code 0 after a
        /// message that closes itself after 3000 ms; finishing it flags a restart.
        /// </summary>
        public void CheckMustUpdateDatabaseVersion()
        {
            if (DatabaseConnection == null) return;
            if (!DatabaseConnection.bConnectionSuccess) return;
            DatabaseConnection.UserLogin = Program.GlobalVars.UserLogin;
            if (!DatabaseConnection.CheckMustUpdateDatabaseVersion()) return;
            Program.FormSplash.Close();
            FormDatabaseUpgrader frm = new FormDatabaseUpgrader() { DatabaseConnection = DatabaseConnection };
            frm.ShowDialog();
            if (frm.bCancelled)
            {
                AutoClosingMessageBox.Show("FenmeNex will now exit", null, 3000, MessageBoxButtons.OK, DialogResult.None);
                System.Environment.Exit(0);
            }
            else
            {
                bMustRestartApp = true;
            }
        }

        /// <summary>
        /// Within this form only OK and confirmed edits call SaveSettingsToReg, so a file picked
        /// with browse or the menu is not stored when the dialog closes here.
        /// </summary>
        private void CancelBtn_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Rechecks before saving; on failure the dialog stays open and repeats the Connection box
        /// text in a message.
        /// </summary>
        private void OkBtn_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            if (!CheckDatabaseConnection())
            {
                MessageBox.Show("Database connection failed:\r\n\r\n" + ConnectionTextBox.Text);
                return;
            }
            DatabaseConnection.SaveSettingsToReg();
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }
    }
}
