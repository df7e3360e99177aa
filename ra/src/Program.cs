using System;
using System.Windows.Forms;
using cysafen;

namespace ra
{
    static class Program
    {
        public static GlobalVars GlobalVars = new GlobalVars();

        public static DatabaseConnection DatabaseConnection = new DatabaseConnection();

        /// <summary>
        /// The main entry point: connects as wip.exe does (registry settings, else the database
        /// dialog), fills the user login and runs the main form.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            GlobalVars.UserLogin = new UserLogin(GlobalVars);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Form1 theMainForm = new Form1();
            theMainForm.CheckMultipleInstances();

            CheckDisplayTroubleshootingMsg("Program build date: " + cysafen.Version.BuildDateAsText);

            if (!LoadAndCheckConnection())
            {
                // Last chance to fix the settings by hand; without a connection the program ends.
                // It works on our DatabaseConnection and keeps its test result there.
                new st.DatabaseForm() { DatabaseConnection = DatabaseConnection }.ShowDialog();

                if (!DatabaseConnection.bConnectionSuccess)
                    return;
            }

            GlobalVars.sSQLConnect = DatabaseConnection.sSQLConnect;
            GlobalVars.bMsAccess = DatabaseConnection.IsMsAccess();

            // The first admin user is the login, as in wip.exe.
            UserSet users = new UserSet(GlobalVars);
            users.QueryFirstAdminUserId();
            users.FillUserLoginFromUserSet(users, ref GlobalVars.UserLogin);

            Application.Run(theMainForm);
        }

        /// <summary>
        /// Reads the connection from the registry and its File DSN, and tests it.
        /// </summary>
        static bool LoadAndCheckConnection()
        {
            string sErrorMsg;

            DatabaseConnection = new DatabaseConnection();
            DatabaseConnection.LoadSettingsFromReg();

            if (!DatabaseConnection.LoadFileDsnConnectionValues(out sErrorMsg))
                return false;

            DatabaseConnection.CheckConnection(out sErrorMsg);
            return DatabaseConnection.bConnectionSuccess;
        }

        public static void CheckDisplayTroubleshootingMsg(string sMsg)
        {
            // Messages appear only while both Shift and Ctrl are held down.
            if (Globals.ShiftKeyDown() && Globals.ControlKeyDown())
                MessageBox.Show(sMsg);
        }
    }
}
