using Enum.Extensions;
using Microsoft.Win32;
using cysafen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Windows.Forms;

namespace bc
{
    class Globals
    {
        const string TRIMCHARS = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$€£¥%^&*()_+=~`<>?/:;\"'{[}]|\\";

        public const string REG_BASE = @"SOFTWARE\Renvotix\FenmeNex\";

        public const string RK_PROGRAM = "Barcode";
        public const string RK_DATABASE = "Database";
        public const string RK_PREFS = "Prefs";
        public const string RK_DIALOGS = @"Dialogs";

        public const string RV_SQL_CONNECT = @"SqlConnect";
        public const string RV_SQL_WINDOWS_AUTH = @"SqlWindowsAuth";
        public const string RV_SQL_SERVER = @"SqlServer";
        public const string RV_SQL_DATABASE = @"SqlDatabase";
        public const string RV_SQL_USERNAME = @"SqlUsername";
        public const string RV_SQL_PASSWORD = @"SqlPassword";

        public const string RV_DB_USERNAME = "Username";
        public const string RV_DB_DATASOURCE = "DataSource";

        public const string RV_ACTIVE_VIEW = "Active View";
        public const string RV_BARCODE_DLG_LOC = "Barcode Stand-alone Dlg Location";
        public const string RV_BARCODE_DLG_SIZE = "Barcode Stand-alone Dlg Size";
        public const string RV_BARCODE_DLG_MAX = "Barcode Stand-alone Dlg Maximized";
        public const string RV_US_DLG_LOC = "User status Dlg Location";
        public const string RV_US_DLG_SIZE = "User status Dlg Size";
        public const string RV_US_DLG_OPEN = "User status Visible";
        public const string RV_FONT_UPCLICKS = "Barcode font upclicks";

        public const string RV_DEFSCAN_USERID = "Default Scan UserId";
        public const string RV_DEFSCAN_PROJID = "Default Scan ProjectId";
        public const string RV_DEFSCAN_TASKID = "Default Scan TaskId";
        public const string RV_DEFSCAN_TASKNAME = "Default Scan Task Name";
        public const string RV_DEFSCAN_CATGID = "Default Scan CategoryId";
        public const string RV_DEFSCAN_TEXT1 = "Default Scan Task1";
        public const string RV_DEFSCAN_TEXT2 = "Default Scan Task2";
        public const string RV_DEFSCAN_TEXT3 = "Default Scan Task3";
        public const string RV_DEFSCAN_LOCTN = "Default Scan Location";
        public const string RV_DEFSCAN_DEVICE = "Default Scan Device";
        public const string RV_AUTO_ACCEPT = "AutoAccept";
        public const string RV_AUTO_CLEARSECS = "AutoClear seconds";
        public const string RV_TOPMOST = "Topmost window";

        public const string RV_EXE_PATHNAME = "Pathname";
        public const string RV_EXE_DIRECTORY = "Directory";
        public const string RV_EXE_VERSION = "Version";
        public const string RV_EXE_WINDOWNAME = "Window name";
        public const string RV_EXE_PROCESSID = "Process Id";

        public const int VIEW_TIMELOG = 3;

        const string sEncrypt1 = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$%^&*()_+=~`<>?/:;'{}[]|.,0123456789";
        const string sEncrypt2 = "[eJs>x0EA|b8pg{9Wk5naGQ1oyLurw!@#$TR%c624lF7^&*3(Bz)_KZ+t=SXifv~`<I?/H:OmdYq;'}CU].M,DjhNPV";

        public static bool IsValidDate(string sDate)
        {
            if (sDate == null || sDate.Length == 0)
                return false;

            try
            {
                DateTime Date = Convert.ToDateTime(sDate);
                // Dates before 1970 are treated as invalid even when they parse.
                if (Date.Year < 1970)
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static string BuildSQLQueryDateString(DateTime Date)
        {
            // Formats through the short date string, so the time of day is dropped.
            return BuildSQLQueryDateString(Date.ToShortDateString());
        }

        public static string BuildSQLQueryDateString(string sDate)
        {
            if (sDate == null)
                return "";

            // Invalid text is returned unchanged rather than quoted, so callers receive their
            // original value back.
            if (!IsValidDate(sDate))
                return sDate;

            DateTime Date = Convert.ToDateTime(sDate);
            // Produces a quoted ISO-style literal that does not depend on the locale: 3 March 2021
            // gives '2021-03-03'.
            sDate = "'" + Date.Year.ToString() + "-" + Date.Month.ToString("d2") + "-" + Date.Day.ToString("d2") + "'";
            return sDate;
        }

        public static bool StringToDouble(string sValue, ref double dValue, string lpDec, string lpThou)
        {
            try
            {
                sValue = sValue.Replace("&#163;", "");
                // Strips letters, currency signs and punctuation from both ends, but not '.', ',',
                // '-' or digits. For example "£12.50" becomes "12.50". Characters inside the
                // number are left in place, so the conversion fails and returns false.
                sValue = sValue.Trim(TRIMCHARS.ToCharArray());
                sValue = sValue.TrimEnd(TRIMCHARS.ToCharArray());
                if (sValue.Length > 0)
                {
                    NumberFormatInfo ni = new NumberFormatInfo();
                    if (lpDec != null && lpDec.Length > 0)
                        ni.NumberDecimalSeparator = lpDec;
                    if (lpThou != null && lpThou.Length > 0)
                        ni.NumberGroupSeparator = lpThou;
                    // The separators given by the caller replace the invariant defaults only when
                    // they are non-empty.
                    dValue = Convert.ToDouble(sValue, ni);
                    return true;
                }
            }
            catch (Exception ) { }
            return false;
        }

        /// <summary>
        /// Same stripping as above but parsed with the current culture. Any failure yields 0 rather
        /// than an error.
        /// </summary>
        public static double StringToDouble(string sValue)
        {
            double dValue = 0;
            try
            {
                sValue = sValue.Replace("&#163;", "");
                sValue = sValue.Trim(TRIMCHARS.ToCharArray());
                sValue = sValue.TrimEnd(TRIMCHARS.ToCharArray());
                if (sValue.Length > 0)
                    dValue = Convert.ToDouble(sValue);
            }
            catch (Exception ) { }
            return dValue;
        }

        public static int StringToLong(string sValue)
        {
            if (sValue == null || sValue.Length == 0)
                return 0;

            int lValue = 0;
            try
            {
                // Trailing dots are removed both before and after the trim, so "12." and "12.abc"
                // both become "12". Values outside the Int32 range, and decimals, return 0.
                sValue = sValue.TrimEnd('.');
                sValue = sValue.Replace("&#163;", "");
                sValue = sValue.Trim(TRIMCHARS.ToCharArray());
                sValue = sValue.TrimEnd(TRIMCHARS.ToCharArray());
                sValue = sValue.TrimEnd('.');
                if (sValue.Length > 0)
                    lValue = Convert.ToInt32(sValue);
            }
            catch (Exception ) { }
            return lValue;
        }

        public static bool StringToBool(string sValue)
        {
            if (sValue == null || sValue.Length == 0)
                return false;
            if (sValue == "1")
                return true;
            if (sValue.ToLower() == "true")
                return true;
            if (sValue.ToLower() == "yes")
                return true;
            // Any string that parses to a positive number counts as true, for example "2" or
            // "0.5". "0", negative values and unparseable text count as false.
            if (StringToDouble(sValue) > 0)
                return true;
            return false;
        }

        public static DateTime StringToDateTime(string sValue)
        {
            // Empty, unparseable and pre-1970 input all fall back to the current time rather than
            // failing.
            if (sValue == null || sValue.Length == 0)
                return DateTime.Now;
            if (IsValidDate(sValue))
                return Convert.ToDateTime(sValue);
            return DateTime.Now;
        }

        public static int StringInArray(ArrayList List, string sValue)
        {
            if (List == null)
                return -1;

            int Count = List.Count;
            for (int i = 0; i < Count; i++)
            {
                // Comparison ignores case. The first match wins, and a non-string element throws
                // an InvalidCastException.
                if (String.Compare((string)List[i], sValue, true) == 0)
                    return i;
            }
            return -1;
        }

        public static string ArrayToString(ArrayList List, string sSep)
        {
            string sRtn = "";
            int Count = List.Count;
            for (int i = 0; i < Count; i++)
            {
                if (sRtn.Length > 0)
                    sRtn = sRtn + sSep;
                // Null elements add an empty entry but still get a separator.
                sRtn = sRtn + List[i]?.ToString();
            }
            return sRtn;
        }

        public static ArrayList StringToArray(string sValues, char nSep)
        {
            string[] strings = sValues.Split(nSep);
            ArrayList List = new ArrayList();
            // Empty input gives an empty list instead of one empty element.
            if (sValues != null && sValues.Length > 0)
                List.AddRange(strings);
            return List;
        }

        public static string GetRegKey(string sKeyName, string sValueName)
        {
            RegistryKey rk = Registry.CurrentUser;
            // All keys live under REG_BASE in HKEY_CURRENT_USER, so settings are per user.
            sKeyName = REG_BASE + sKeyName;
            RegistryKey rks = rk.OpenSubKey(sKeyName);
            if (rks == null)
                return null;
            // A missing key or value gives null. A value stored as a non-string type also gives
            // null, through the failed cast.
            try { return (string)rks.GetValue(sValueName.ToUpper()); }
            catch (Exception e)
            {
                string s = e.Message;
                return null;
            }
        }

        public static bool GetRegKeyAsBool(string sKeyName, string sValueName)
        {
            string sWatch = GetRegKey(sKeyName, sValueName);
            if (sWatch != null && sWatch.Length > 0)
                if (StringToBool(sWatch))
                    return true;
            return false;
        }

        public static bool SetRegKey(string sKeyName, string sValueName, string sValue)
        {
            try
            {
                RegistryKey rk = Registry.CurrentUser;
                sKeyName = REG_BASE + sKeyName;
                // CreateSubKey opens the key or creates it if missing, so the first write needs no
                // setup.
                RegistryKey rks = rk.CreateSubKey(sKeyName);
                rks.SetValue(sValueName.ToUpper(), sValue);	// read back upper-cased by GetRegKey (Mono's registry tells case apart)
                return true;
            }
            catch (Exception e)
            {
                string s = e.Message;
                return false;
            }
        }

        public static bool DeleteRegKey(string sKeyName, string sValueName)
        {
            try
            {
                RegistryKey rk = Registry.CurrentUser;
                sKeyName = REG_BASE + sKeyName;
                RegistryKey rks = rk.OpenSubKey(sKeyName, true);
                // Removes the one value, written upper-cased by SetRegKey. A missing key or value
                // still counts as success.
                if (rks != null)
                    rks.DeleteValue(sValueName.ToUpper(), false);
                return true;
            }
            catch (Exception e)
            {
                string s = e.Message;
                return false;
            }
        }

        public static long max(long a, long b)
        {
            if (a > b)
                return a;
            return b;
        }

        public static double max(double a, double b)
        {
            if (a > b)
                return a;
            return b;
        }

        public static long min(long a, long b)
        {
            if (a > b)
                return b;
            return a;
        }

        public static double min(double a, double b)
        {
            if (a > b)
                return b;
            return a;
        }

        public static int UR_NONE = 0;
        public static int UR_ADMIN_USERS = 1;
        public static int UR_ADMIN_OBJECTS = 2;
        public static int UR_ADMIN_RPTS = 3;
        public static int UR_VIEW_PT = 4;
        public static int UR_VIEW_TS = 5;
        public static int UR_VIEW_TL = 6;
        public static int UR_VIEW_EX = 7;
        public static int UR_VIEW_BL = 8;
        public static int UR_VIEW_PT_REFRESH = 9;
        public static int UR_AUTO_LOGIN = 10;
        public static int UR_CHANGE_PASS = 11;
        public static int UR_OPTIONS = 12;
        public static int UR_PROJ_EDIT_OTHER = 13;
        public static int UR_PROJ_ADD_OTHER = 14;
        public static int UR_SHOW_NAV_PANE = 15;
        public static int UR_PT_NEW = 16;
        public static int UR_PT_EDIT = 17;
        public static int UR_PT_DEL = 18;
        public static int UR_VIEW_TO = 19;
        public static int UR_PT_NONE = 20;
        public static int UR_CL_NONE = 21;
        public static int UR_AC_NONE = 22;
        public static int UR_PR_EDIT = 23;
        public static int UR_PC_VIEW = 24;
        public static int UR_ONE_CLIENT = 25;
        public static int UR_PT_CMPT = 26;
        public static int UR_TS_APPR = 27;
        public static int UR_VIEW_RPT = 28;
        public static int UR_USR_ASSIGN = 29;
        public static int UR_PROJ_EDIT_MGR = 30;
        public static int UR_NOTES_NOT_REQ = 31;
        public static int UR_ENABLE_BILLABLE = 32;
        public static int UR_ENABLE_BILLED = 33;
        public static int UR_BYPASS_LOCKS = 34;
        public static int UR_CHANGE_PAYTYPE = 35;
        public static int UR_OTHER_USERS = 36;
        public static int UR_ENTER_FUTURE = 37;
        public static int UR_ENTER_PAST = 38;
        public static int UR_IMPORTEXPORT = 39;

        public static int UE_NONE = 0;
        public static int UE_NOT_SUBMITED = 1;
        public static int UE_BELOW_40HOURS = 2;
        public static int UE_BELOW_35HOURS = 3;
        public static int UE_BELOW_30HOURS = 4;
        public static int UE_BELOW_25HOURS = 5;
        public static int UE_BELOW_20HOURS = 6;
        public static int UE_ASSIGN_PROJECT = 7;
        public static int UE_ASSIGN_TASK = 8;
        public static int UE_TIME_OFF_REQ = 9;
        public static int UE_TASKS_NEXTWEEK = 10;
        public static int UE_TASKS_TOMORROW = 11;
        public static int UE_TASKS_LASTWEEK = 12;
        public static int UE_TASKS_YESTERDAY = 13;
        public static int UE_TIME_OFF_MOD = 14;
        public static int UE_SUBMIT_TIMESHEET = 15;
        public static int UE_TASK_PERC_WARN = 16;
        public static int UE_REJECT_TIMESHEET = 17;
        public static int UE_NO_TS_SUBMIT = 18;
        public static int UE_NO_TO_REQUEST = 19;
        public static int UE_BELOW_37HOURS = 20;
        public static int UE_ABOVE_40HOURS = 21;
        public static int UE_ABOVE_45HOURS = 22;
        public static int UE_ABOVE_50HOURS = 23;
        public static int UE_YESTERDAY_BELOW = 24;
        public static int UE_TASK_COMPLETED = 25;

        public static string UF_IN_FILTERUSER = "INU";
        public static string UF_IN_FILTERTASK = "INT";
        public static string UF_AUDIT_TRAILS = "ADT";
        public static string UF_SUBMIT_LOCK = "SLK";
        public static string UF_CLEAR_COOKIES = "CLC";
        public static string UF_HIDE_PT_BYDATE = "PTD";
        public static string UF_SAVE_TL_HISTORY = "TLH";

        /// <summary>
        /// Decodes stored text whose last character names the coding scheme. The return value is
        /// the scheme number, or -2 when the text is too short.
        /// </summary>
        public static int DecryptText(ref string sText, ref string sDecrypt)
        {
            int nCrypt = 0;
            int len = sText.Length;
            // A coded string needs at least one character of payload plus the scheme character.
            // Anything shorter returns -2 and leaves sDecrypt unchanged.
            if (len < 2)
                return -2;

            // The last character selects the scheme as its offset from 'a': 'a' gives 0, 'b' gives
            // 1. Only the text before it is decoded.
            nCrypt = (sText[len - 1] - 'a');
            sDecrypt = sText.Substring(0, len - 1);

            switch (nCrypt)
            {
                case 0: //LEFT SHIFT
                    len = sDecrypt.Length;
                    for (int i = 0; i < len; i++)
                    {
                        // A few characters above 255 are first mapped to single-byte values, so
                        // the nibble swap below works on one byte.
                        int ch = sDecrypt[i];
                        switch (ch)
                        {
                            case 8217: ch = 146; break;
                            case 8226: ch = 149; break;
                            case 8211: ch = 150; break;
                            case 8212: ch = 151; break;
                            case 8221: ch = 148; break;
                            case 8222: ch = 132; break;
                            case 8230: ch = 133; break;
                            case 8224: ch = 134; break;
                            case 8225: ch = 135; break;
                            case 8218: ch = 130; break;
                            case 8220: ch = 147; break;
                            case 402: ch = 131; break;
                        }
                        // Swaps the high and low nibbles and adds one. For example 0x41 becomes
                        // 0x14, then 0x15. The result depends only on the low byte of ch.
                        ch = ((ch & 0xF0) >> 4) | ((ch & 0x0F) << 4);
                        ch++;
                        char cRplc = Convert.ToChar(ch);
                        string sReplace = cRplc.ToString();
                        // Replaces the character at position i in place, so the string keeps its
                        // length and later indexes stay aligned.
                        sDecrypt = sDecrypt.Insert(i, sReplace);
                        sDecrypt = sDecrypt.Remove(i + 1, 1);
                    }
                    break;

                case 1: //ENCRYPT 1
                    len = sDecrypt.Length;
                    for (int i = 0; i < len; i++)
                    {
                        char ch = sDecrypt[i];
                        // This is a position lookup: a character found in the second table is
                        // replaced by the character at the same position in the first. Characters
                        // in neither table pass through unchanged, and the two tables must stay
                        // the same length and order.
                        int cNdx = sEncrypt2.IndexOf(ch.ToString());
                        if (cNdx >= 0)
                            ch = sEncrypt1[cNdx];
                        string sReplace = ch.ToString();
                        sDecrypt = sDecrypt.Insert(i, sReplace);
                        sDecrypt = sDecrypt.Remove(i + 1, 1);
                    }
                    break;

                // Any other scheme value returns the input unchanged, including its trailing
                // character. The scheme number is still returned so the caller can tell.
                default: sDecrypt = sText; break;
            }

            return nCrypt;
        }

        public static bool ShiftKeyDown()
        {
            return ((Control.ModifierKeys & Keys.Shift) == Keys.Shift);
        }

        public static bool ControlKeyDown()
        {
            return ((Control.ModifierKeys & Keys.Control) == Keys.Control);
        }

        public static int FindAndSelectByValue(ComboBox ComboBox, string sValue)
        {
            if (sValue == null || sValue.Length == 0)
                return -1;
            for (int i = 0; i < ComboBox.Items.Count; i++)
            {
                // Every item must be a ComboBoxItem. Value is compared as a string,
                // case-insensitively, and the first match becomes selected.
                ComboBoxItem cbi = (ComboBoxItem)ComboBox.Items[i];
                if (cbi != null && String.Compare(sValue, (string)cbi.Value, true) == 0)
                {
                    ComboBox.SelectedIndex = i;
                    return i;
                }
            }
            return -1;
        }

        public static int FindAndSelectByValue(ComboBox ComboBox, int nValue)
        {
            for (int i = 0; i < ComboBox.Items.Count; i++)
            {
                ComboBoxItem cbi = (ComboBoxItem)ComboBox.Items[i];
                // Unboxes Value as int, which throws if the first item checked holds a non-int
                // value, such as the empty string used by the "none" entries.
                if (cbi != null && nValue == (int)cbi.Value)
                {
                    ComboBox.SelectedIndex = i;
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The "&lt;No user&gt;" entry uses an empty value, so selecting it yields "" rather than a
        /// GUID.
        /// </summary>
        public static void FillUserDropDown(UserSet UserSet, ComboBox DropDown, bool bAddNoUser)
        {
            DropDown.Items.Clear();

            // Full the list and indentation of users:
            if (UserSet.Tables["Users"] == null)
                return;
            if (bAddNoUser)
            {
                Bitmap bitmap = new Bitmap(Properties.Resources.user);
                DropDown.Items.Add(new ComboBoxItem("<No user>", "", bitmap, 0));
            }

            AddUsersByParent(UserSet, DropDown, "", 0);
        }

        /// <summary>
        /// Adds active users whose ParentUID matches sFindParentId (case-insensitive), then their
        /// descendants, depth-first.
        /// </summary>
        public static void AddUsersByParent(UserSet UserSet, ComboBox DropDown, string sFindParentId, int nLevel)
        {
            DataTable UserTable = UserSet.Tables["Users"];
            if (UserTable == null)
                return;
            foreach (DataRow row in UserTable.Rows)
            {
                string s1 = row["User"].ToString();
                string s2 = row["GUID"].ToString();
                string s3 = row["ParentUID"].ToString();
                string s4 = row["Active"].ToString().ToLower();
                bool bWorkGroup = Globals.StringToBool(row["WorkGroup"].ToString());
                // Inactive users are skipped, and so is their whole subtree, because their
                // children are only reached through this recursion.
                if (s4 == "1" || String.Compare(s4, "true", true) == 0)
                {
                    if (s3 == null)
                        s3 = "";
                    if (String.Compare(s3, sFindParentId, true) == 0)
                    {
                        Bitmap bitmap = new Bitmap(bWorkGroup ? Properties.Resources.group : Properties.Resources.user);
                        DropDown.Items.Add(new ComboBoxItem(s1, s2, bitmap, nLevel));
                        // Recurses with this user's GUID as the parent, so each child appears
                        // directly under its parent, one level deeper. An empty parent ID selects
                        // the top-level users.
                        AddUsersByParent(UserSet, DropDown, s2, nLevel + 1);
                    }
                }
            }
        }

        public static void FillProjectDropDown(ProjectSet ProjectSet, ComboBox DropDown, bool bAddNoProject)
        {
            DropDown.Items.Clear();

            // Full the list and indentation of projects:
            DataTable ProjectTable = ProjectSet.Tables["Projects"];
            if (ProjectTable == null)
                return;
            // Projects are listed flat at level 0. Only active ones are shown.
            if (bAddNoProject)
            {
                Bitmap bitmap = new Bitmap(Properties.Resources.project);
                DropDown.Items.Add(new ComboBoxItem("<None>", "", bitmap, 0));
            }
            foreach (DataRow row in ProjectTable.Rows)
            {
                string sName = row["Name"].ToString();
                string sId = row["GUID"].ToString();
                bool bActive = Globals.StringToBool(row["Active"].ToString());
                if (bActive)
                {
                    Bitmap bitmap = new Bitmap(Properties.Resources.project);
                    DropDown.Items.Add(new ComboBoxItem(sName, sId, bitmap, 0));
                }
            }
        }

        public static void FillProjectTaskDropDown(ProjectSet ProjectSet, string sFindProjectId, ComboBox DropDown, bool bAddNoTask)
        {
            DropDown.Items.Clear();
            if (ProjectSet.Tables["Projects"] == null)
                return;

            if (bAddNoTask)
            {
                Bitmap bitmap = new Bitmap(Properties.Resources.task);
                DropDown.Items.Add(new ComboBoxItem("<No task>", "", bitmap, 0));
            }

            AddTasksBySubproject(ProjectSet, sFindProjectId, "", DropDown, 0);
        }

        /// <summary>
        /// Adds a subproject header, then its own tasks, then its child subprojects recursively, so
        /// the list reads as a depth-first tree. An empty sFindSubprojectId means the project root,
        /// which gets no header.
        /// </summary>
        private static void AddTasksBySubproject(ProjectSet ProjectSet, string sFindProjectId, string sFindSubprojectId, ComboBox DropDown, int nLevel)
        {
            // Add this subproject first, if we have one: 
            if (!string.IsNullOrEmpty(sFindSubprojectId))
            {
                SubprojectSet SubList = new SubprojectSet(Program.GlobalVars);
                string sName = SubList.QueryName(sFindSubprojectId);
                Bitmap bitmap = new Bitmap(Properties.Resources.subproject);
                DropDown.Items.Add(new ComboBoxItem(sName, sFindSubprojectId, bitmap, nLevel));
                nLevel++;
            }

            // Add the tasks of this subproject:
            DateTime dt = new DateTime(1900, 1, 1);
            ProjectTaskSet TaskList = new ProjectTaskSet(Program.GlobalVars);
            // Both dates are set to 1900-01-01, and the same value is passed for the start and end
            // of the range.
            int cnt = TaskList.QueryByValues("", sFindProjectId, sFindSubprojectId, dt, dt, true, false, "", false);
            DataTable TaskTable = TaskList.Tables["ProjectTasks"];
            if (cnt > 0 && TaskTable != null)
            {
                foreach (DataRow TaskRow in TaskTable.Rows)
                {
                    string sName = TaskRow["Name"].ToString();
                    string sId = TaskRow["GUID"].ToString();
                    // Keeps only the tasks that belong directly to this subproject. The comparison
                    // is case-sensitive, unlike the ID comparisons elsewhere.
                    if (String.Compare(TaskRow["SubsystemID"].ToString(), sFindSubprojectId) == 0)
                    {
                        Bitmap bitmap = new Bitmap(Properties.Resources.task);
                        DropDown.Items.Add(new ComboBoxItem(sName, sId, bitmap, nLevel));
                    }
                }
            }

            // Look for subproject with this parent:
            SubprojectSet SubprojectTable = new SubprojectSet(Program.GlobalVars);
            // Quotes are doubled so the IDs can be placed in the SQL literal. An empty subproject
            // ID also matches rows whose ParentUID is NULL, so top-level subprojects are found.
            string sWhere = "ParentUID = '" + (sFindSubprojectId ?? "").Replace("'", "''") + "'";
            if (string.IsNullOrEmpty(sFindSubprojectId))
                sWhere = sWhere + " OR ParentUID IS NULL";
            // Restricts the match to the requested project, and parenthesises the parent test so
            // the OR cannot escape the project filter.
            sWhere = "ProjectUID = '" + (sFindProjectId ?? "").Replace("'", "''") + "' AND (" + sWhere + ")";
            string sql = "SELECT * FROM Subsystems WHERE " + sWhere;
            if (SubprojectTable.QuerySql(sql) > 0)
            {
                foreach (DataRow SubRow in SubprojectTable.Tables["Subsystems"].Rows)
                {
                    string sName = SubRow["Name"].ToString();
                    string sId = SubRow["GUID"].ToString();
                    // Each child recurses one level deeper than the tasks of this subproject,
                    // which were themselves already indented past the subproject header.
                    AddTasksBySubproject(ProjectSet, sFindProjectId, sId, DropDown, nLevel + 1);
                }
            }
        }

        public static void FillCategoryDropDown(CategorySet CategorySet, ComboBox DropDown, bool bAddNoCategory)
        {
            DropDown.Items.Clear();

            // Full the list and indentation of Categorys:
            DataTable CategoryTable = CategorySet.Tables["Categories"];
            if (CategoryTable == null)
                return;
            if (bAddNoCategory)
            {
                Bitmap bitmap = new Bitmap(Properties.Resources.category);
                DropDown.Items.Add(new ComboBoxItem("<None>", "", bitmap, 0));
            }
            foreach (DataRow row in CategoryTable.Rows)
            {
                string sName = row["Name"].ToString();
                string sId = row["GUID"].ToString();
                bool bActive = Globals.StringToBool(row["Active"].ToString());
                if (bActive)
                {
                    Bitmap bitmap = new Bitmap(Properties.Resources.category);
                    DropDown.Items.Add(new ComboBoxItem(sName, sId, bitmap, 0));
                }
            }
        }

        public static bool GetFileDsnConnectionValues(
            ref string sSQLConnectServer,
            ref string sSQLConnectDatabase,
            ref string sSQLConnectUsername,
            ref string sSQLConnectPassword,
            ref bool bSQLConnectWindowsAuth)
        {
            string dsn = Globals.GetRegKey(Globals.RK_DATABASE, Globals.RV_DB_DATASOURCE);
            if (string.IsNullOrEmpty(dsn))
                dsn = "FenmeNex SQL";
            Program.CheckDisplayTroubleshootingMsg("1st DataSource name: " + dsn);

            // Read user's DSN file:
            string sDsnFullname = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            sDsnFullname = System.IO.Path.Combine(sDsnFullname, dsn + ".dsn");
            Program.CheckDisplayTroubleshootingMsg("DataSource path: " + sDsnFullname);
            // Looks in the user's Documents folder, first for the name with ".dsn" appended and
            // then for the name as given.
            if (!System.IO.File.Exists(sDsnFullname))
            {
                Program.CheckDisplayTroubleshootingMsg("DataSource path does not exist.");
                sDsnFullname = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                sDsnFullname = System.IO.Path.Combine(sDsnFullname, dsn);
                Program.CheckDisplayTroubleshootingMsg("2nd DataSource path: " + sDsnFullname);
                if (!System.IO.File.Exists(sDsnFullname))
                {
                    Program.CheckDisplayTroubleshootingMsg("DataSource path does not exist.");
                    return false;
                }
            }

            IniFile ini = new IniFile(sDsnFullname);
            if (ini == null)
            {
                Program.CheckDisplayTroubleshootingMsg("Failed to create IniFile object.");
                return false;
            }

            // Values are read from the [ODBC] section of the file. UID and PWD may be empty when
            // Windows authentication is used.
            sSQLConnectServer = ini.Read("SERVER", "ODBC");
            sSQLConnectDatabase = ini.Read("DATABASE", "ODBC");
            sSQLConnectUsername = ini.Read("UID", "ODBC");
            sSQLConnectPassword = ini.Read("PWD", "ODBC");
            string sValue = ini.Read("Trusted_Connection", "ODBC");
            bSQLConnectWindowsAuth = StringToBool(sValue);

            // Fail if missing values:
            if (string.IsNullOrEmpty(sSQLConnectServer))
                return false;
            if (string.IsNullOrEmpty(sSQLConnectDatabase))
                return false;

            Program.CheckDisplayTroubleshootingMsg("Good values from File DSN.");
            return true;
        }

        public static System.Drawing.Image TryLoadImageFromFile(string sPathname)
        {
            System.Drawing.Image image = null;
            try
            {
                // Copies the bitmap so the file handle is released when the using block ends. Any
                // load error returns null.
                using (Bitmap bitmap = new Bitmap(sPathname))
                {
                    image = new Bitmap(bitmap);
                }
            }
            catch (Exception e)
            {
                string s = e.Message;
            }
            return image;
        }

        public static bool IsOnScreen(Point pt)
        {
            foreach (Screen screen in Screen.AllScreens)
            {
                // Uses WorkingArea, so a point over the taskbar counts as off-screen.
                if (screen.WorkingArea.Contains(pt))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsOnScreen(Rectangle r)
        {
            foreach (Screen screen in Screen.AllScreens)
            {
                // The rectangle must fit entirely within one screen's working area; spanning two
                // monitors fails.
                if (screen.WorkingArea.Contains(r))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts the form as visible if either its top-left or bottom-right corner is inside a
        /// working area, so a form partly off-screen still passes.
        /// </summary>
        public static bool IsOnScreen(Form form)
        {
            foreach (Screen screen in Screen.AllScreens)
            {
                Point formTopLeft = new Point(form.Left, form.Top);
                Point formBottomRight = new Point(form.Right, form.Bottom);

                if (screen.WorkingArea.Contains(formTopLeft) ||
                    screen.WorkingArea.Contains(formBottomRight))
                {
                    return true;
                }
            }
            return false;
        }

        public static void ViewFile(string sPathname)
        {
            try
            {
                if (System.IO.File.Exists(sPathname))
                    System.Diagnostics.Process.Start(sPathname);
                else if (System.IO.Directory.Exists(sPathname))
                    System.Diagnostics.Process.Start(sPathname);
                else
                    System.Windows.Forms.MessageBox.Show("This file does not exist, or you do not have access to it.\r\n\r\n" + sPathname);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message + "\r\n\r\n" + sPathname);
            }
        }

        public static Control FindFocusedControl(Control control)
        {
            var container = control as IContainerControl;
            // Walks down nested containers through ActiveControl until it reaches a control that
            // is not a container, or null.
            while (container != null)
            {
                control = container.ActiveControl;
                container = control as IContainerControl;
            }
            return control;
        }
    }

    #region Helper Class

    //  Following class is used for Items added in Combobox
    public class ComboBoxItem
    {
        public ComboBoxItem(string sText, string sValue, Image Img, int Ind)
        {
            this.Text = sText;
            this.Value = sValue;
            this.Image = Img;
            this.Indent = Ind;
        }
        public ComboBoxItem(string sText, object SetValue, Image Img, int Ind)
        {
            this.Text = sText;
            this.Value = SetValue;
            this.Image = Img;
            this.Indent = Ind;
        }
        public override string ToString()
        {
            return Text;
        }
        public string Text { get; set; }
        public object Value { get; set; }
        public Image Image { get; set; }
        public int Indent { get; set; }
    }

    public class ImageComboBox : ComboBox
    {
        public ImageComboBox()
        {
            // Owner drawing is required for OnDrawItem to run, and DropDownList keeps the edit
            // portion drawn by OnDrawItem rather than as a text box.
            this.DrawMode = DrawMode.OwnerDrawFixed;
            this.DropDownStyle = ComboBoxStyle.DropDownList;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            e.DrawFocusRectangle();

            if (e.Index < 0 || e.Index > Items.Count)
            {
                base.OnDrawItem(e);
                return;
            }

            ComboBoxItem item = (ComboBoxItem)Items[e.Index];

            // Draw image
            int imgwidth = 0;
            // Each nesting level shifts the item 20 pixels, so level 2 starts 40 pixels in. In the
            // edit box (ComboBoxEdit) the indent is dropped so the selected item is drawn flush
            // left.
            int indent = item.Indent * 20;
            if (item.Image != null)
            {
                int left = e.Bounds.Left + indent;
                if (e.State.Has(DrawItemState.ComboBoxEdit))
                {
                    left = e.Bounds.Left;
                }
                e.Graphics.DrawImage(item.Image, left, e.Bounds.Top);
                imgwidth = item.Image.Width;
            }
            else if (item.Indent > 0)
            {
                Bitmap bitmap = new Bitmap(Properties.Resources.folder);
                if (bitmap != null)
                {
                    imgwidth = bitmap.Width;
                }
            }
            int textleft = e.Bounds.Left + imgwidth + indent;
            if (e.State.Has(DrawItemState.ComboBoxEdit))
            {
                textleft = e.Bounds.Left + imgwidth;
            }
            e.Graphics.DrawString(item.Text, e.Font, new SolidBrush(e.ForeColor), textleft, e.Bounds.Top + 2);

            base.OnDrawItem(e);
        }
    }

    #endregion
}
