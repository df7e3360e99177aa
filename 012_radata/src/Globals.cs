/*
 * Static helpers that turn loosely formatted text into numbers, booleans, dates and string lists,
 * returning a fallback instead of throwing on bad input. They read and write string values under
 * one per-user registry branch, reverse a one-character-tagged text scrambling, and format month
 * and quarter labels. The numeric parsers share one trimming step: the "&#163;" reference is
 * removed, then letters and symbols are stripped from both ends before conversion. StringToBool
 * and the registry boolean reader build on that parsing, and StringToDateTime builds on
 * IsValidDate. The class also holds the integer codes, short flag strings and registry key and
 * value names used elsewhere.
 */
using System;
using System.Drawing;
using Microsoft.Win32;
using System.Collections;

namespace radata
{
    class Globals
    {
        /// <summary>
        /// Characters stripped from both ends of numeric input. Digits, '.', ',', '-' and spaces
        /// are absent, so "USD 1,234.50" trims to "1,234.50", while a sign or separator at an edge
        /// survives to the parser.
        /// </summary>
        const string TRIMCHARS = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$€£¥%^&*()_+=~`<>?/:;\"'{[}]|\\";
        /// <summary>
        /// Every registry helper prefixes its key name with this path under HKEY_CURRENT_USER.
        /// </summary>
        public const string REG_BASE = @"SOFTWARE\Renvotix\FenmeNex\";
        /// <summary>
        /// Returns false for null, empty or unparsable text, and for any date that parses to a year
        /// before 1970. Parsing follows the current culture's date format.
        /// </summary>
        public static bool IsValidDate(string sDate)
        {
            if (sDate == null)
                return false;

            if (sDate.Length == 0)
                return false;

            try
            {
                if (Convert.ToDateTime(sDate).Year < 1970)
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// On success, writes the parsed value to dValue and returns true. On failure, and when
        /// nothing is left after trimming, it returns false and leaves dValue unchanged. A null
        /// sValue is caught and treated as a failure.
        /// </summary>
        public static bool StringToDouble(string sValue, ref double dValue, string lpDec, string lpThou)
        {
            try
            {
                // The reference is removed before trimming because its digits are not in
                // TRIMCHARS: trimming alone would strip "&#" and ";" but leave "163" in the
                // number.
                sValue = sValue.Replace("&#163;", "");
                sValue = sValue.Trim(TRIMCHARS.ToCharArray());
                sValue = sValue.TrimEnd(TRIMCHARS.ToCharArray());

                if (sValue.Length > 0 )
                {
                    // A new NumberFormatInfo starts with "." and "," as its separators, so only
                    // non-empty arguments override them. Example: lpDec "," and lpThou "." turn
                    // "1.234,5" into 1234.5.
                    System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
                    if (lpDec != null && lpDec.Length > 0)
                        provider.NumberDecimalSeparator = lpDec;
                    if (lpThou != null && lpThou.Length > 0)
                        provider.NumberGroupSeparator = lpThou;

                    dValue = Convert.ToDouble(sValue, provider);
                    return true;
                }
            }
            catch (Exception) {  }

            return false;
        }

        /// <summary>
        /// Returns 0.0 for null, empty, untrimmable or unparsable input. A real zero therefore
        /// cannot be told apart from a failure. Parsing uses the current culture.
        /// </summary>
        public static double StringToDouble(string sValue)
        {
            double dValue = 0.0;

            try
            {
                sValue = sValue.Replace("&#163;", "");
                sValue = sValue.Trim(TRIMCHARS.ToCharArray());
                sValue = sValue.TrimEnd(TRIMCHARS.ToCharArray());
                if (sValue.Length > 0)
                {
                    dValue = Convert.ToDouble(sValue);
                }
            }
            catch (Exception) { }

            return dValue;
        }

        /// <summary>
        /// Returns an int, with 0 for null, empty or unparsable input. Overflow beyond the int
        /// range is caught and also yields 0.
        /// </summary>
        public static int StringToLong(string sValue)
        {
            if ((sValue == null) || (sValue.Length == 0))
                return 0;
            int lValue = 0;

            try
            {
                // Trailing dots are removed both before and after the symbol trim, so "12." and
                // "£12." give 12. Only dots are dropped, so "12.00" still fails to convert and
                // returns 0.
                sValue = sValue.TrimEnd('.');

                sValue = sValue.Replace("&#163;", "");

                sValue = sValue.Trim(TRIMCHARS.ToCharArray());
                sValue = sValue.TrimEnd(TRIMCHARS.ToCharArray());
                sValue = sValue.TrimEnd('.');
                if (sValue.Length > 0)
                {
                    lValue = Convert.ToInt32(sValue);
                }
            }
            catch (Exception) { }

            return lValue;
        }

        /// <summary>
        /// True for "1", or for "true" or "yes" in any letter case. Otherwise it is true only when
        /// the text parses to a number above zero: "2.5" is true, while "-1", "0" and "no" are
        /// false. "no" is false because trimming empties it, which gives 0.0.
        /// </summary>
        public static bool StringToBool(string sValue)
        {
            if ((sValue == null) || (sValue.Length == 0))
                return false;

            if (sValue == "1")
                return true;

            if (sValue.ToLower() == "true")
                return true;

            if (sValue.ToLower() == "yes")
                return true;

            if (StringToDouble(sValue) > 0.0)
                return true;

            return false;
        }

        /// <summary>
        /// Falls back to the current local time for null, empty, unparsable or pre-1970 input, so
        /// callers cannot tell a default from a parsed value.
        /// </summary>
        public static DateTime StringToDateTime(string sValue)
        {
            if ((sValue == null) || (sValue.Length == 0))
                return DateTime.Now;

            if (IsValidDate(sValue))
                return Convert.ToDateTime(sValue);

            return DateTime.Now;
        }

        /// <summary>
        /// Returns the index of the first case-insensitive match, or -1 when the list is null or
        /// has no match. Elements are cast to string, so a non-string element throws. A null
        /// element matches a null sValue.
        /// </summary>
        public static int StringInArray(ArrayList List, string sValue)
        {
            if (List == null)
                return -1;

            int lCount = List.Count;
            for (int i=0;i<lCount;i++)
            {
                if (string.Compare((string)List[i], sValue, true) == 0)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// The separator goes only between items, so ["a","b"] with ", " gives "a, b", and an empty
        /// list gives "". Null items add nothing. List must not be null.
        /// </summary>
        public static string ArrayToString(ArrayList List, string sSep)
        {
            string sRet = "";

            int iCount = List.Count;

            for (int i = 0; i < iCount; i++)
            {
                if (sRet.Length > 0)
                    sRet += sSep;

                sRet += List[i];
            }

            return sRet;
        }

        /// <summary>
        /// Null or empty input gives an empty list rather than a single empty entry. Adjacent
        /// separators keep empty entries: "a,,b" split on ',' gives three items.
        /// </summary>
        public static ArrayList StringToArray(string sValues, char nSep)
        {
            string[] sVals = sValues != null ? sValues.Split(nSep) : new string[0];

            ArrayList List = new ArrayList();

            if (sValues != null && sValues.Length > 0)
                List.AddRange(sVals);

            return List;
        }

        /// <summary>
        /// Returns null when the key is missing, when the value is absent, or when the value is not
        /// a string, since that cast throws and is caught. The value name is upper-cased before
        /// lookup. Registry value names are case-insensitive, so values stored by SetRegKey under
        /// mixed case are still found.
        /// </summary>
        public static string GetRegKey(string sKeyName, string sValueName)
        {
            RegistryKey Base = Registry.CurrentUser;

            sKeyName = REG_BASE + sKeyName;

            RegistryKey KeyBase = Base.OpenSubKey(sKeyName);
            if (KeyBase == null)
            {
                return null;
            }

            try
            {
                return (string)KeyBase.GetValue(sValueName.ToUpper());
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Returns false for a missing or empty value; otherwise it applies StringToBool's rules,
        /// so "1", "yes" or "3" read as true.
        /// </summary>
        public static bool GetRegKeyAsBool(string sKeyName, string sValueName)
        {
            string sValue = Globals.GetRegKey(sKeyName, sValueName);
            if (sValue != null && sValue.Length > 0)
                return Globals.StringToBool(sValue);

            return false;
        }

        /// <summary>
        /// CreateSubKey opens the key, or creates the whole path if it is missing, before writing.
        /// The value is stored as a string. Any failure returns false.
        /// </summary>
        public static bool SetRegKey(string sKeyName, string sValueName, string sValue)
        {
            try
            {
                RegistryKey baseKey = Registry.CurrentUser;

                sKeyName = REG_BASE + sKeyName;
                RegistryKey KeyBase = baseKey.CreateSubKey(sKeyName);
                KeyBase.SetValue(sValueName, sValue);
                return true;
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Succeeds, returning true, even when the key or the value does not exist. It returns
        /// false only if opening for write or deleting throws.
        /// </summary>
        public static bool DeleteRegKey(string sKeyName, string sValueName)
        {
            try
            {
                RegistryKey Base = Registry.CurrentUser;

                sKeyName = REG_BASE + sKeyName;
                RegistryKey KeyBase = Base.OpenSubKey(sKeyName, true);
                if(KeyBase!=null)
                    KeyBase.DeleteValue(sValueName, false);
                return true;
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// When a equals b, max returns b and min returns a. In the double versions, any comparison
        /// with NaN is false, so max returns b and min returns a.
        /// </summary>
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



        /// <summary>
        /// The two tables are parallel: in case 1 of DecryptText, a character found at some index
        /// in sEncrypt2 is replaced by the character at the same index in sEncrypt1. Both tables
        /// must keep equal length and order.
        /// </summary>
        const string sEncrypt1 = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$%^&*()_+=~`<>?/:;'{}[]|.,0123456789";
        const string sEncrypt2 = "[eJs>x0EA|b8pg{9Wk5naGQ1oyLurw!@#$TR%c624lF7^&*3(Bz)_KZ+t=SXifv~`<I?/H:OmdYq;'}CU].M,DjhNPV";

        // returns encrypt ID number or negative number if it is a legacy string
        public static int DecryptText(ref string sText, ref string sDecrypt)
        {
            int iRet = 0;

            // Inputs shorter than two characters return -2 and leave sDecrypt untouched.
            int iLen = sText.Length;
            if (iLen < 2)
                return -2;

            // The last character is a tag: 'a' gives 0 and 'b' gives 1. Any other tag falls to the
            // default case, which returns the whole input, tag included, as sDecrypt. A tag below
            // 'a' yields a negative return.
            iRet = sText[iLen - 1] - 'a';
            sDecrypt = sText.Substring(0, iLen - 1);

            switch (iRet)
            {
                case 0:		// supports non-UTF-8 coding used by "smart quotes'
                    iLen = sDecrypt.Length;
                    for (int i = 0; i < iLen; i++)
                    {
                        // Each listed code point is first replaced by the smaller value given in
                        // its case. Unlisted characters, including those with empty cases, keep
                        // their own value.
                        int j = sDecrypt[i];
                        switch (j)
                        {
                            case 8224:
                                j = 134; break;
                            case 8211:
                                j = 150; break;
                            case 8225:
                                j = 135; break;
                            case 8212:
                                j = 151; break;
                            case 8222:
                                j = 132; break;
                            case 8221:
                                j = 148; break;
                            case 8230:
                                j = 133; break;
                            case 8226:
                                j = 149; break;
                            case 402:
                                j = 131; break;
                            case 8217:
                                j = 146; break;
                            case 8218:
                                j = 130; break;
                            case 8220:
                                j = 147; break;
                            case 8213: break;        //	HORIZONTAL BAR
                            case 8214: break;        //	‖ DOUBLE VERTICAL LINE
                            case 8215: break;        //	‗ DOUBLE LOW LINE
                            case 8216: break;        //	‘ LEFT SINGLE QUATATION MARK
                            case 8219: break;        //	‛ SINGLE HIGH REVERSED-9 QUATATION MARK
                            case 8223: break;        //	‟ DOUBLE HIGH REVERSED-9 QUATATION MARK
                            case 8227: break;        //	‣ TRIANGULAR BULLET
                            case 8228: break;        //	․ ONE DOT LEADER
                            case 8229: break;        //	‥ TWO DOT LEADER
                            default:
                                break;
                        }
                        // Swaps the two nibbles of the low byte and adds one; bits above the low
                        // byte are dropped. Example: 'A' (0x41) becomes 0x14, then 0x15.
                        j = ((j & 0xF0) >> 4) | ((j & 0x0F) << 4);
                        j++;
                        char c = Convert.ToChar(j);
                        string s = c.ToString();
                        // Insert followed by Remove replaces the character at position i in place,
                        // so the length and the loop bound stay valid.
                        sDecrypt = sDecrypt.Insert(i, s);
                        sDecrypt = sDecrypt.Remove(i + 1, 1);
                    }
                    break;

                case 1:
                    iLen = sDecrypt.Length;
                    for (int i = 0; i < iLen; i++)
                    {
                        char c = sDecrypt[i];
                        // Characters not found in sEncrypt2, such as spaces, pass through
                        // unchanged.
                        int ix = sEncrypt2.IndexOf(c.ToString());
                        if (ix >= 0)
                            c = sEncrypt1[ix];

                        string s = c.ToString();
                        sDecrypt = sDecrypt.Insert(i, s);
                        sDecrypt = sDecrypt.Remove(i + 1, 1);
                    }
                    break;
                default:
                    sDecrypt = sText;
                    break;
            }
            return iRet;
        }

        public static string GetMonthYearString(DateTime t)
        {
            // The month is padded to two digits and the year is shown in full, so month 3 gives
            // "03-" followed by the four-digit year.
            return t.Month.ToString("00") + "-" + t.Year.ToString();
        }

        public static string GetQuarterString(DateTime t)
        {
            string sRet;
            int qtr = 1;
            int iMo = t.Month;
            if (iMo >= 1 && iMo <= 3) qtr = 1;
            if (iMo >= 4 && iMo <= 6) qtr = 2;
            if (iMo >= 7 && iMo <= 9) qtr = 3;
            if (iMo >= 10 && iMo <= 12) qtr = 4;

            int iYr = t.Year;
            // The year is reduced to its offset from 1900 or 2000, without padding, so the seventh
            // year after 2000 prints as "Q3 7" for a third-quarter date.
            iYr -= iYr >= 2000 ? 2000 : 1900;

            sRet = "Q" + qtr.ToString() + " " + iYr.ToString();

            return sRet;
        }

        /// <summary>
        /// Consecutive integer codes from 0 to 39. They are static fields rather than constants, so
        /// any code can reassign them at run time.
        /// </summary>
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

        public const int VIEW_TIMELOG = 3;

        /// <summary>
        /// Three-letter flag codes. They are also static and reassignable.
        /// </summary>
        public static string UF_IN_FILTERUSER = "INU";
        public static string UF_IN_FILTERTASK = "INT";
        public static string UF_AUDIT_TRAILS = "ADT";

        public static string UF_SUBMIT_LOCK = "SLK";

        public static string UF_CLEAR_COOKIES = "CLC";
        public static string UF_HIDE_PT_BYDATE = "PTD";

        public static string UF_SAVE_TL_HISTORY = "TLH";

        /// <summary>
        /// Consecutive integer codes from 0 to 25, in the same mutable style as the UR_ codes.
        /// </summary>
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

        /// <summary>
        /// Subkey names meant for the sKeyName argument of the registry helpers, which prefix them
        /// with REG_BASE.
        /// </summary>
        public const string RK_PROGRAM = "Resource Allocation";
        public const string RK_DATABASE = "Database";
        public const string RK_PREFS = "Prefs";
        public const string RK_DIALOGS = "Dialogs";

        /// <summary>
        /// Registry value names. GetRegKey upper-cases them on lookup, which still matches because
        /// registry value names ignore case.
        /// </summary>
        public const string RV_SQL_CONNECT = "SqlConnect";
        public const string RV_SQL_WINDOWS_AUTH = "SqlWindowsAuth";
        public const string RV_SQL_SERVER = "SqlServer";
        public const string RV_SQL_DATABASE = "SqlDatabase";
        public const string RV_SQL_USERNAME = "SqlUsername";
        public const string RV_SQL_PASSWORD = "SqlPassword";
        public const string RV_DB_USERNAME = "Username";
        public const string RV_ACTIVE_VIEW = "Active View";
        public const string RV_RA_DLG_LOC = "RA Stand-alone Dlg Location";
        public const string RV_RA_DLG_SIZE = "RA Stand-alone Dlg Size";
        public const string RV_FONT_UPCLICKS = "RA font upclicks";

        /// <summary>
        /// The three-argument FromArgb sets alpha to 255, so any transparency in cr is lost along
        /// with the red and blue swap.
        /// </summary>
        public static Color SwapRedAndBlue(Color cr)
        {
            return Color.FromArgb((int)cr.B, (int)cr.G, (int)cr.R);
        }
    }
}
