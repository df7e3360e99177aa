/*
 * Collects Google Sheets export options in a dialog and keeps every option except the sheet name
 * in the registry under one key. The caller sets DefaultSheetName first. LoadIfRemembered can then
 * fill the result properties straight from the registry without showing the form. Otherwise,
 * loading the form fills the controls, and the Export click copies them into the read-only
 * properties and either saves or clears the stored values. The sheet name is never stored and
 * always starts from DefaultSheetName.
 */
using System;
using System.Windows.Forms;

namespace st
{
    public partial class FormGoogleExport : Form
    {
        /// <summary>
        /// Registry key holding all four values; booleans are written as "1" or "0" and read back
        /// through Globals.StringToBool.
        /// </summary>
        const string RK_GOOGLE_EXPORT = "FenmeNex\\Prefs\\GoogleExport";
        const string RV_ADD_DATE = "AddDate";
        const string RV_DRIVE_FOLDER = "DriveFolder";
        const string RV_OVERRIDE = "Override";
        const string RV_REMEMBER = "Remember";
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);
        /// <summary>
        /// Edit control message that sets grey placeholder text; a wParam of 1 keeps the text
        /// visible while the box has focus.
        /// </summary>
        const int EM_SETCUEBANNER = 0x1501;

        public string DefaultSheetName { get; set; }
        public string SheetName { get; private set; }
        public bool AddDateSuffix { get; private set; }
        public string DriveFolder { get; private set; }
        public bool OverrideExisting { get; private set; }

        public FormGoogleExport()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false and leaves the properties untouched unless Remember reads as true. On
        /// success the properties match what the dialog would produce, with SheetName taken from
        /// DefaultSheetName, so that must be set beforehand. A missing folder value becomes ""
        /// rather than null.
        /// </summary>
        public bool LoadIfRemembered()
        {
            if (!Globals.StringToBool(Globals.GetRegKey(RK_GOOGLE_EXPORT, RV_REMEMBER)))
                return false;

            SheetName = DefaultSheetName ?? "";
            AddDateSuffix = Globals.StringToBool(Globals.GetRegKey(RK_GOOGLE_EXPORT, RV_ADD_DATE));
            DriveFolder = Globals.GetRegKey(RK_GOOGLE_EXPORT, RV_DRIVE_FOLDER) ?? "";
            OverrideExisting = Globals.StringToBool(Globals.GetRegKey(RK_GOOGLE_EXPORT, RV_OVERRIDE));
            return true;
        }

        private void FormGoogleExport_Load(object sender, EventArgs e)
        {
            GoogleLogoPictureBox.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.GOOGLE, 32);
            DocIconPictureBox.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.DOCUMENT_ENABLED, 16);
            FolderIconPictureBox.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.FOLDER_OPENED, 16);

            // Set cue banner on Drive folder textbox
            SendMessage(DriveFolderTextBox.Handle, EM_SETCUEBANNER, (IntPtr)1, "Optional: leave blank for root, or use / for subfolders");

            // Restore remember settings
            bool remember = Globals.StringToBool(Globals.GetRegKey(RK_GOOGLE_EXPORT, RV_REMEMBER));
            RememberSettingsCheckBox.Checked = remember;
            if (remember)
                LoadSavedSettings();

            // Always set sheet name to the default name (not from saved settings)
            SheetNameTextBox.Text = DefaultSheetName ?? "";
        }

        /// <summary>
        /// Fills only the three option controls; the load handler sets the sheet name box
        /// afterwards.
        /// </summary>
        private void LoadSavedSettings()
        {
            AddDateCheckBox.Checked = Globals.StringToBool(Globals.GetRegKey(RK_GOOGLE_EXPORT, RV_ADD_DATE));
            DriveFolderTextBox.Text = Globals.GetRegKey(RK_GOOGLE_EXPORT, RV_DRIVE_FOLDER) ?? "";
            OverrideCheckBox.Checked = Globals.StringToBool(Globals.GetRegKey(RK_GOOGLE_EXPORT, RV_OVERRIDE));
        }

        /// <summary>
        /// The folder is trimmed before storing, the same trim ExportButton_Click applies to
        /// DriveFolder.
        /// </summary>
        private void SaveSettings()
        {
            Globals.SetRegKey(RK_GOOGLE_EXPORT, RV_REMEMBER, "1");
            Globals.SetRegKey(RK_GOOGLE_EXPORT, RV_ADD_DATE, AddDateCheckBox.Checked ? "1" : "0");
            Globals.SetRegKey(RK_GOOGLE_EXPORT, RV_DRIVE_FOLDER, DriveFolderTextBox.Text.Trim());
            Globals.SetRegKey(RK_GOOGLE_EXPORT, RV_OVERRIDE, OverrideCheckBox.Checked ? "1" : "0");
        }

        /// <summary>
        /// Remember is written as "0" rather than deleted, so later reads see false, while the
        /// three option values are removed.
        /// </summary>
        private void ClearSavedSettings()
        {
            Globals.SetRegKey(RK_GOOGLE_EXPORT, RV_REMEMBER, "0");
            Globals.DeleteRegValue(RK_GOOGLE_EXPORT, RV_ADD_DATE);
            Globals.DeleteRegValue(RK_GOOGLE_EXPORT, RV_DRIVE_FOLDER);
            Globals.DeleteRegValue(RK_GOOGLE_EXPORT, RV_OVERRIDE);
        }

        /// <summary>
        /// The properties are assigned before the form closes, so a caller that gets
        /// DialogResult.OK reads the submitted, trimmed values.
        /// </summary>
        private void ExportButton_Click(object sender, EventArgs e)
        {
            SheetName = SheetNameTextBox.Text.Trim();
            AddDateSuffix = AddDateCheckBox.Checked;
            DriveFolder = DriveFolderTextBox.Text.Trim();
            OverrideExisting = OverrideCheckBox.Checked;

            if (RememberSettingsCheckBox.Checked)
                SaveSettings();
            else
                ClearSavedSettings();

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Leaves the result properties and the stored registry values unchanged; saving or
        /// clearing happens only on Export.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
