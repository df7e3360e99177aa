using System;
using System.Drawing;
using System.Windows.Forms;
using cysafen;

namespace st
{
    static class Program
    {
        // History entries written by this program are tagged "St", as bc tags "Bc" and the
        // scheduler "Sch".
        public static GlobalVars GlobalVars = new GlobalVars { sHistorySource = "St" };

        // Shown while the program starts; whoever opens a dialog over it (login, licences,
        // database upgrade) or finishes the start closes it.
        public static FormSplash FormSplash = new FormSplash();


        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // UserLogin must exist before the database dialog and the main form read it.
            GlobalVars.UserLogin = new UserLogin(GlobalVars);
            // The resource-load tools of the AI data chat (radata).
            AiToolSet.RegisterProvider(new radata.RaDataProvider());

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            CheckDisplayTroubleshootingMsg("Program Startup.\n\n"
                + "More troubleshooting messages to come...\n\n"
                + "(Continue holding the special keys down!)");

            FormSplash.Show();
            FormSplash.Refresh();

            // The stored connection is tried first; the database dialog is the last chance to fix
            // it by hand, and without a working connection the main form never opens.
            FormDatabase DatabaseForm = new FormDatabase();
            if (!DatabaseForm.LoadAndCheckConnection())
            {
                FormSplash.Close();
                DatabaseForm = new FormDatabase();
                if (DatabaseForm.ShowDialog() != DialogResult.OK || !DatabaseForm.DatabaseConnection.bConnectionSuccess)
                    return;
            }

            DatabaseForm.CheckMustUpdateDatabaseVersion();

            GlobalVars.sSQLConnect = DatabaseForm.DatabaseConnection.sSQLConnect;
            GlobalVars.bMsAccess = DatabaseForm.DatabaseConnection.IsMsAccess();

            CheckDisplayTroubleshootingMsg("Open the main window");
            Form1 theMainForm = new Form1();
            theMainForm.CheckMultipleInstances();
            ResetMainFormCaptionText(theMainForm, DatabaseForm);

            Application.Run(theMainForm);
        }


        public static void CheckDisplayTroubleshootingMsg(string sMsg)
        {
            // Messages appear only while both Shift and Ctrl are held down.
            if (Globals.ShiftKeyDown() && Globals.ControlKeyDown())
                MessageBox.Show(sMsg);
        }


        /// <summary>
        /// Puts the connected database's name in the main window's caption.
        /// </summary>
        public static void ResetMainFormCaptionText(Form1 MainForm, FormDatabase DatabaseForm)
        {
            string sText = "FenmeNex";
            if (DatabaseForm != null && DatabaseForm.DatabaseConnection != null && DatabaseForm.DatabaseConnection.bConnectionSuccess)
                sText = sText + " - " + DatabaseForm.DatabaseConnection.GetDatabaseName();
            MainForm.Text = sText;
        }
    }


    /// <summary>
    /// The start-up window: the program's name while the connection and the main form load.
    /// </summary>
    public class FormSplash : Form
    {
        public FormSplash()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            Size = new Size(360, 120);
            BackColor = Color.White;
            Controls.Add(new Label { Text = "FenmeNex\r\nStarting...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(FontFamily.GenericSansSerif, 14f) });
        }
    }
}
