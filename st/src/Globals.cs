/*
 * Static helpers shared across the application. They turn loosely formatted text into numbers,
 * booleans, dates and colours. They save preferences, window placement, tree expansion and scroll
 * positions in the current user's registry, and build and walk WinForms trees, menus and property
 * grids from TreeListItem data. They also show prompts, file dialogs, images and attachments, and
 * draw rounded rectangles. Every registry helper except the NonBase pair prefixes REG_BASE and
 * upper-cases value names, so data written by one helper is read back through its matching
 * partner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using cysafen;
using System.Security.Principal;
using System.Windows.Forms.Design;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace st
	{
	class Globals
		{
		/// <summary>The user's FenmeNex documents folder (cysafen's).</summary>
		public static string GetUserDocumentsStDirectory(bool bCreate = true)
		{
			// Passes bCreate straight through to cysafen.Globals, which decides whether a missing
			// folder is created.
			return cysafen.Globals.GetUserDocumentsStDirectory(bCreate);
		}
		/// <summary>Mixes colour a toward b by t (0 gives a, 1 gives b).</summary>
		public static Color Blend(Color a, Color b, double t)
		{
			// Clamping keeps every blended channel within its two endpoints, so the result stays
			// in 0–255 and Color.FromArgb cannot throw. For example, a.R = 0, b.R = 200 and t =
			// 0.25 gives 50; fractions are truncated by the int cast.
			t = Math.Max(0.0, Math.Min(1.0, t));
			return Color.FromArgb((int)(a.A + (b.A - a.A) * t), (int)(a.R + (b.R - a.R) * t), (int)(a.G + (b.G - a.G) * t), (int)(a.B + (b.B - a.B) * t));
		}
		/// <summary>
		/// Native scroll-bar access for the window behind a control handle. nBar takes SB_HORZ or
		/// SB_VERT, and the scroll-position registry helpers further down rely on these.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern int GetScrollPos(IntPtr hWnd, int nBar);
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern int SetScrollPos(IntPtr hWnd, int nBar, int nPos, bool bRedraw);
		/// <summary>
		/// Win32 scroll-bar selectors passed as nBar to GetScrollPos and SetScrollPos.
		/// </summary>
		public const int SB_HORZ = 0;
		public const int SB_VERT = 1;

		/// <summary>
		/// Registry root under HKEY_CURRENT_USER. GetRegKey, SetRegKey, the delete and rename
		/// helpers and the name-listing helpers all prepend it to the key names they are given, so
		/// each RK_ path below is relative to it.
		/// </summary>
		public const string REG_BASE = @"SOFTWARE\Renvotix\";
		public const string RK_PROGRAM = "FenmeNex";
		/// <summary>
		/// Each section key is the program key plus a backslash and a section name, so RK_PREFS
		/// resolves to REG_BASE followed by the program key and "\Prefs".
		/// </summary>
		public const string RK_DATABASE = "FenmeNex" + "\\" + "Database";
		public const string RK_PREFS = "FenmeNex" + "\\" + "Prefs";
		/// <summary>
		/// Form placement and visibility values go here, under an extra per-instance subkey added
		/// by the Save/Load form helpers.
		/// </summary>
		public const string RK_DIALOGS = "FenmeNex" + "\\" + "Dialogs";
		public const string RK_LOGIN = "FenmeNex" + "\\" + "Logon";
		public const string RK_FILTER = "FenmeNex" + "\\" + "Filter";
		public const string RK_DISPLAY = "FenmeNex" + "\\" + "Display";
		public const string RK_VIEW = "FenmeNex" + "\\" + "View";
		public const string RK_SUBVIEWS = "FenmeNex" + "\\" + "Subviews";
		/// <summary>
		/// Scroll positions are stored under this key plus instance and control subkeys by
		/// SaveScrollPositionToReg.
		/// </summary>
		public const string RK_SCROLL = "FenmeNex" + "\\" + "Scroll";
		/// <summary>
		/// Tree expansion state lives here; SaveTreeCollapseExpandToReg adds instance and tree
		/// subkeys beneath it.
		/// </summary>
		public const string RK_COLEXPAND = "FenmeNex" + "\\" + "CollapseExpand";
		public const string RK_GANTT = "FenmeNex" + "\\" + "Gantt";
		public const string RK_COLUMNS = "FenmeNex" + "\\" + "Columns";
		public const string RK_BARCODE = "FenmeNex" + "\\" + "Barcode";
		public const string RK_REFRESH = "FenmeNex" + "\\" + "Refresh";
		public const string RK_CHECKUPDATES = "FenmeNex" + "\\" + "Updates";
		public const string RK_QUICKBOOKS = "FenmeNex" + "\\" + "QuickBooks";
		public const string RK_HOME = "FenmeNex" + "\\" + "Home";
		public const string RK_SORT = "FenmeNex" + "\\" + "Sort";
		public const string RK_PRINTER = "FenmeNex" + "\\" + "Printer";
		public const string RK_MIGRATEMSACCESS = "FenmeNex" + "\\" + "Migrate MS Access";

		/// <summary>
		/// RV_ constants are value names inside the RK_ keys. SetRegKey and GetRegKey upper-case
		/// them on both write and read, so the casing written here does not affect lookups.
		/// </summary>
		public const string RV_SQL_CONNECT = "SqlConnect";
		public const string RV_SQL_WINDOWS_AUTH = "SqlWindowsAuth";
		public const string RV_SQL_SERVER = "SqlServer";
		public const string RV_SQL_DATABASE = "SqlDatabase";
		public const string RV_SQL_USERNAME = "SqlUsername";
		public const string RV_SQL_PASSWORD = "SqlPassword";
		/// <summary>
		/// RV_DB_USERNAME and RV_LOGIN_USERNAME have the same text, so they stay apart only by
		/// being stored under different RK_ keys.
		/// </summary>
		public const string RV_DB_USERNAME = "Username";
		public const string RV_DB_DATASOURCE = "DataSource";
		public const string RV_DB_DSNPATH = "File DSN Path";
		public const string RV_DB_DSNCREDS = "File DSN Credentials";
		public const string RV_ACTIVE_VIEW = "Active View";
		public const string RV_TL_DLG_LOC = "TL Stand-alone Dlg Location";	// saved as string pt
		public const string RV_TL_DLG_SIZE = "TL Stand-alone Dlg Size";		// saved as string size
		public const string RV_TL_DLG_MAX = "TL Stand-alone Dlg Maximized";
		public const string RV_FONT_UPCLICKS = "TL font upclicks";
		public const string RV_SEL_USER = "UserId";
		public const string RV_SEL_PROJ = "ProjectId";
		public const string RV_SEL_STRT = "Start";
		public const string RV_SEL_END = "End";
		public const string RV_SEL_DATES = "Date range";
		public const string RV_SEL_PERD = "Time period";
		public const string RV_SEL_VIEW = "View";
		public const string RV_REFRESH_ON = "Autorefresh";
		public const string RV_REFRESH_MINS = "Refresh mins";
		public const string RV_SHOW_SETTINGS = "Show settings panel";
		public const string RV_CAL_GROW_WIDER = "Grow calendar wider";
		public const string RV_FILTER = "Filter";
		public const string RV_FILTER_DATES = "Filter Dates";
		public const string RV_FILTER_FOLDR = "Filter Folder";
		public const string RV_FILTER_USER = "Filter User";
		public const string RV_FILTER_CLIENT = "Filter Client";
		public const string RV_FILTER_CATG = "Filter Category";
		public const string RV_FILTER_PROJ = "Filter Project";
		public const string RV_FILTER_BILL = "Billing";
		public const string RV_FILTER_PORT = "Portfolio";
		public const string RV_FILTER_PMGR = "Project manager";
		public const string RV_FILTER_ASSY = "Assembly line";
		public const string RV_GANTT_START_DATE = "Gantt Start Date";
		public const string RV_GANTT_SCALE = "Gantt Scale";
		public const string RV_GANTT_PER_DAY = "Gantt Pixels Per Day";
		public const string RV_VIEWMODE = "View mode";
		public const string RV_SUBVIEW = "Subview";
		public const string RV_VIEW_GROUPING = "Grouping";
		public const string RV_VIEW_GRID_TOTALS = "Grid Totals";
		public const string RV_VIEW_TIMESHEET_TOTALS = "Timesheet Totals";
		public const string RV_SHOWTASKS = "ShowTasks";
		public const string RV_BREAK_LINKS = "Break links";
		public const string RV_USE_LAG = "Use Lag";
		public const string RV_LINK_CONFLICT_DONTASK = "Link conflict dont ask";
		public const string RV_GRID_VSCROLL_IDX = "Grid VScroll idx";
		public const string RV_EXE_PATHNAME = "Pathname";
		public const string RV_EXE_DIRECTORY = "Directory";
		public const string RV_EXE_VERSION = "Version";
		public const string RV_EXE_WINDOWNAME = "Window name";
		public const string RV_EXE_PROCESSID = "Process Id";
		public const string RV_EXE_PROCESSNM = "Process Name";
		public const string RV_LOGIN_USERNAME = "Username";
		public const string RV_LOGIN_PASSWORD = "WkgpBitmask";
		public const string RV_LOGIN_STARTUP = "Login";
		public const string RV_RESTARTED = "Restarted";
		public const string RV_AUTO_ACCEPT = "AutoAccept";
		public const string RV_AUTO_CLEARSECS = "AutoClear seconds";
		public const string RV_AUTOREFRESH = "AutoRefresh";
		public const string RV_REFRESHSECS = "Refresh seconds";
		public const string RV_HILIGHTTIMES = "Highlight assist shown";
		public const string RV_HOMEICONS = "Home icons";
		public const string RV_HOMEALLVIEWSLAYOUT = "Home all views layout";
		/// <summary>
		/// The trailing space is part of the stored value name, so reads must use this constant
		/// rather than retyped text.
		/// </summary>
		public const string RV_HOMESTARTHEREDISMISSED = "Home Start Here dismissed ";
        public const string RV_HOMEMOREEXPANDED = "Home more tools expanded";

		/// <summary>
		/// These update-check names are generic words, so they rely on living under RK_CHECKUPDATES
		/// to avoid clashing with same-named values elsewhere.
		/// </summary>
		public const string RV_UPD_CHECK = "Enabled";
		public const string RV_UPD_CHECKMONTHS = "CheckMonths";
		public const string RV_UPD_LASTCHECK = "LastCheck";
		public const string RV_UPD_LATESTVERSION = "LatestVersion";
		public const string RV_UPD_ENHANCEMENTS = "Enhancements";
		public const string RV_UPD_UPDATENAME = "UpdateName";
		public const string RV_UPD_HASUPDATE = "Updates";
		public const string RV_UPD_MAJORUPDATES = "MajorUpdates";
		public const string RV_UPD_NUMMAJOR = "NumMajorUpdates";

		public const string RV_DEF_MILEAGE_RATE = "Mileage rate";
		public const string RV_HOUR_FORMAT = "Hour format";

		public const string RV_QB_COMPANYNAME = "Company name";
		public const string RV_QB_COMPANYNUM = "Company number";

		public const string RV_MIGRATE_SERVER = "SQL Server";
		public const string RV_MIGRATE_DATABASE = "Database";
		public const string RV_MIGRATE_SQLAUTH = "Windows Auth";
		public const string RV_MIGRATE_SQLLOGIN = "Login";
		public const string RV_MIGRATE_SQLPASS = "WgkbBitmask";

		public const string RV_FILTER_SHOWACTIVE = "Show active items";
		public const string RV_RPT_FILTERPOPUP = "Report filter popup";
        public const string RV_CANEDITGRIDNAME = "Can edit grid name";
		public const string RV_TAPTOSTART_SHOWN = "Show Tap To Start";
		public const string RV_SHOW_TOASTER_MESSAGES = "Show toaster messages";

		/// <summary>
		/// Unlike the RK_ paths above, this is a full path from the HKEY_CURRENT_USER root. Passing
		/// it to GetRegKey would prefix REG_BASE and open a different key, whereas GetNonBaseRegKey
		/// and SetNonBaseRegKey open the path exactly as given.
		/// </summary>
		public const string RK_FILEDSN = @"Software\ODBC\ODBC.INI\ODBC File DSN\";
		public const string RV_FILEDSN_DEFAULTDIR = "DefaultDSNDir";

		/// <summary>
		/// Paired alphabets for scheme 1 of DecryptText: a character at position i in sEncrypt2 is
		/// replaced by the character at the same position in sEncrypt1.
		/// </summary>
		private const string sEncrypt1 = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$%^&*()_+=~`<>?/:;'{}[]|.,0123456789";
		private const string sEncrypt2 = "[eJs>x0EA|b8pg{9Wk5naGQ1oyLurw!@#$TR%c624lF7^&*3(Bz)_KZ+t=SXifv~`<I?/H:OmdYq;'}CU].M,DjhNPV";

		/// <summary>
		/// Characters stripped from both ends by StringToDouble and StringToLong. Digits, '.', ','
		/// and '-' are absent, so "$1,234.50" trims to "1,234.50" and "-12" keeps its sign.
		/// </summary>
		const string TRIMCHARS = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$€£¥%^&*()_+=~`<>?/:;\"'{[}]|\\";

		public const int VIEW_TIMELOG = 3;

		/// <summary>
		/// Win32 ShowWindow command BringProcessToFront uses to un-minimise a window before
		/// focusing it.
		/// </summary>
		const int SW_RESTORE = 9;

		/// <summary>
		/// Passed as the height argument when OpenUploadedAttachmentFile asks for a preview image.
		/// </summary>
		const int ATTACHMENT_VIEW_PREVIEW_HEIGHT = 1100;

		/// <summary>
		/// Native calls used together by BringProcessToFront.
		/// </summary>
		[DllImport("User32.dll")] static extern bool SetForegroundWindow(IntPtr handle);
		[DllImport("User32.dll")] static extern bool ShowWindow(IntPtr handle, int nCmdShow);
		[DllImport("User32.dll")] static extern bool IsIconic(IntPtr handle);

		/// <summary>
		/// True only when Convert.ToDateTime parses the text under the current culture and the year
		/// is 1970 or later. Null, empty and unparsable input all return false; parse exceptions
		/// are caught rather than thrown.
		/// </summary>
		public static bool IsValidDate(string sDate)
		 {
			if(sDate == null || sDate.Length == 0)
				return false;
			try
			 {
				// Date before 1/1/1970 might be a schmoo
				if(Convert.ToDateTime(sDate).Year < 1970)
					return false;
			 }
			catch(Exception e)
			 {
				// The message is held only in a local; callers just see false.
				String sMsg = e.Message;
				return false;
			 }
			return true;
		 }
		/// <summary>
		/// Going through ToShortDateString drops the time of day, and the text is then re-parsed
		/// under the same culture by the string overload.
		/// </summary>
		public static string BuildSQLQueryDateString(DateTime Date) { return BuildSQLQueryDateString(Date.ToShortDateString()); }
		/// <summary>
		/// Null becomes "", text that fails IsValidDate is returned unchanged, and a valid date is
		/// rewritten as year-month-day. For example, year Y, month 3, day 7 gives "Y-03-07"
		/// whatever the input format was.
		/// </summary>
		public static string BuildSQLQueryDateString(string sDate)
		 {
			if(sDate == null)
				return "";
			if(IsValidDate(sDate) == false)
				return sDate;
			DateTime T = Convert.ToDateTime(sDate);
			// "d2" zero-pads month and day to two digits; the year is written as is.
			sDate = T.Year.ToString() + "-" + T.Month.ToString("d2") + "-" + T.Day.ToString("d2");
			return sDate;
		}
		/// <summary>
		/// Only an exact midnight (hour, minute and second all zero) gives the bare short date. Any
		/// other time adds the long time string, and milliseconds are ignored by the test.
		/// </summary>
		public static string DateTimeToStringWithout12AM(DateTime Date)
		 {
			if(Date.Hour == 0 && Date.Minute == 0 && Date.Second == 0)
				return Date.ToShortDateString();
			// There is a time on this date, so include it with the string
			return Date.ToShortDateString() + " " + Date.ToLongTimeString();
		 }
		/// <summary>
		/// Removes the "&amp;#163;" entity and TRIMCHARS from both ends, then parses with a fresh
		/// NumberFormatInfo whose separators are replaced by lpDec and lpThou when given. With
		/// lpDec "," and lpThou ".", "1.234,50" yields 1234.5. Returns true only on a successful
		/// parse; empty results and any exception, including a null sValue, return false and leave
		/// dValue unchanged.
		/// </summary>
		public static bool StringToDouble(string sValue, ref double dValue, string lpDec, string lpThou)
		{
			try
			{
				sValue = sValue.Replace("&#163;", "");
				// trim any check marks
				sValue = sValue.Trim(TRIMCHARS.ToCharArray());
				sValue = sValue.TrimEnd(TRIMCHARS.ToCharArray());
				if (sValue.Length > 0)
				{
					// A new NumberFormatInfo starts from invariant settings, so this overload
					// never uses the current culture's separators.
					System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
					if (lpDec != null && lpDec.Length > 0)
						nfi.NumberDecimalSeparator = lpDec;
					if (lpThou != null && lpThou.Length > 0)
						nfi.NumberGroupSeparator = lpThou;
					dValue = Convert.ToDouble(sValue, nfi);
					return true;
				}
			}
			catch (Exception e)
			{
				string msg = e.Message;
			}

			return false;
		}
		/// <summary>
		/// Parses under the current culture after the same trimming as the overload above,
		/// returning 0 for null, empty or unparsable text. A caller therefore cannot tell a real 0
		/// from a failure; "12 hrs" trims to "12 " and parses as 12.
		/// </summary>
		public static double StringToDouble(string sValue)
		 {
			if (string.IsNullOrEmpty(sValue))
				return 0;

			double dValue = 0;
			try
			 {
                sValue = sValue.Replace("&#163;", "");
                // trim any check marks
                sValue = sValue.Trim(TRIMCHARS.ToCharArray());
				sValue = sValue.TrimEnd(TRIMCHARS.ToCharArray());
				if(sValue.Length > 0)
					dValue = Convert.ToDouble(sValue);
			 }
			catch(Exception)
			 { }

			return dValue;
		 }
		/// <summary>
		/// Routes through ToString, so a boxed number or a DBNull (whose text is empty) goes
		/// through the same rules as the string overload.
		/// </summary>
		public static int StringToLong(object Value) { if(Value == null) return 0; return StringToLong(Value.ToString()); }
		/// <summary>
		/// Returns an int despite the name. Trailing dots are removed both before and after
		/// trimming, so "5." gives 5, but "7.5" makes Convert.ToInt32 throw and the result is 0.
		/// Values outside the int range also give 0.
		/// </summary>
		public static int StringToLong(string sValue)
		 {
			if(sValue == null || sValue.Length == 0)
				return 0;

			int lValue = 0;
			try
			 {
				sValue = sValue.TrimEnd(new char[] { '.' });
				sValue = sValue.Replace("&#163;", "");

				// trim any check marks
				sValue = sValue.Trim(TRIMCHARS.ToCharArray());
				sValue = sValue.TrimEnd(TRIMCHARS.ToCharArray());
				sValue = sValue.TrimEnd(new char[] { '.' });
				if(sValue.Length > 0)
					lValue = Convert.ToInt32(sValue);
			 }
			catch(Exception)
			 { }
			return lValue;
		 }
		public static bool StringToBool(object Value) { if(Value == null) return false; return StringToBool(Value.ToString()); }
		/// <summary>
		/// True for "1", for "true" or "yes" in any case, or for anything StringToDouble reads as
		/// greater than zero. "2.5" is true; "-1", "no" and "on" are false, since "on" trims to
		/// nothing and reads as 0.
		/// </summary>
		public static bool StringToBool(string sValue)
		 {
			if(sValue == null || sValue.Length == 0)
				return false;
			if(sValue == "1")
				return true;
			if(sValue.ToLower() == "true")
				return true;
			if(sValue.ToLower() == "yes")
				return true;
			if(StringToDouble(sValue) > 0)
				return true;
			return false;
		 }
		/// <summary>
		/// Null, empty, unparsable and pre-1970 text all fall back to today's date at midnight, so
		/// bad input cannot be told apart from today.
		/// </summary>
		public static DateTime StringToDateTime(string sValue)
		 {
			if(sValue == null || sValue.Length == 0)
				return DateTime.Now.Date;
			if(IsValidDate(sValue))
				return Convert.ToDateTime(sValue);
			return DateTime.Now.Date;
		 }
		/// <summary>
		/// Returns the first index whose element matches case-insensitively, or -1 for a null list
		/// or no match. Each element is cast to string, so a non-string element throws
		/// InvalidCastException.
		/// </summary>
		public static int StringInArray(ArrayList List, string sValue)
		 {
			if(List == null)
				return -1;
			int nCount = List.Count;
			for(int i = 0; i < nCount; i++)
			 {
				if(string.Compare((string)List[i], sValue, true)== 0)
					return i;
			 }
			return -1;
		 }
		/// <summary>
		/// A separator is added only once the accumulated text is non-empty. So ["", "a"] joined
		/// with "," gives "a", while ["a", "", "b"] gives "a,,b"; null elements add nothing.
		/// </summary>
		public static string ArrayToString(ArrayList List, string sSep)
		 {
			string sValue = "";
			int nCount = List.Count;
			for(int i = 0; i < nCount; i++)
			 {
				if(sValue.Length > 0)
					sValue += sSep;

				sValue += List[i]?.ToString();
			 }
			return sValue;
		 }
		/// <summary>
		/// Same joining rule as ArrayToString, for a List&lt;string&gt;.
		/// </summary>
		public static string ListToString(List<string> List, string sSep)
		 {
			string sValue = "";
			for (int i = List.Count, j = 0; j < i; j++)
			 {
				if (sValue.Length > 0)
					sValue += sSep;

				sValue += List[j];
			 }
			return sValue;
		 }
		/// <summary>
		/// Null or empty input gives an empty list. Otherwise every Split piece is kept, so "a,,b"
		/// yields three entries and a trailing separator yields a trailing empty entry.
		/// </summary>
		public static ArrayList StringToArray(string sValues, char nSep)
		 {
			if (string.IsNullOrEmpty(sValues))
				return new ArrayList();

			string[] sValue = sValues.Split(nSep);

			ArrayList Values = new ArrayList();
			if (sValues != null && sValues.Length > 0)
				Values.AddRange(sValue);
			return Values;
		 }
		/// <summary>
		/// Same splitting rule as StringToArray, returning a List&lt;string&gt;.
		/// </summary>
		public static List<string> StringToList(string sValues, char nSep)
		 {
			if (string.IsNullOrEmpty(sValues))
				return new List<string>();

			string[] sValue = sValues.Split(nSep);

			List<string> Values = new List<string>();
			if (sValues != null && sValues.Length > 0)
				Values.AddRange(sValue);
			return Values;
		 }
		/// <summary>
		/// Accepts the Color.ToString() forms, "Color [A=255, R=1, G=2, B=3]" or "Color [Red]".
		/// Text inside the brackets is tried first as ARGB components, then as a colour name. Null
		/// or empty input returns DefaultColor.
		/// </summary>
		public static System.Drawing.Color StringToColor(string sValue, System.Drawing.Color DefaultColor)
		 {
			if (sValue == null || sValue.Length == 0)
				return DefaultColor;

			int n = sValue.IndexOf('[');
			int m = sValue.IndexOf(']');
			if (n >= 0 && m >= 0)
			 {
				string sArgb = sValue.Substring(n + 1, m - n - 1);
				Match match = Regex.Match(sArgb, @"A=(?<Alpha>\d+),\s*R=(?<Red>\d+),\s*G=(?<Green>\d+),\s*B=(?<Blue>\d+)");
				if (match.Success)
				 {
					int a = int.Parse(match.Groups["Alpha"].Value);
					int r = int.Parse(match.Groups["Red"].Value);
					int g = int.Parse(match.Groups["Green"].Value);
					int b = int.Parse(match.Groups["Blue"].Value);
					return System.Drawing.Color.FromArgb(a, r, g, b);
				 }
				else
					return System.Drawing.Color.FromName(sArgb);

			 }

			// Text without brackets is read as an integer through StringToLong, so unparsable text
			// gives 0 and an opaque black. The low byte goes to the red argument, the next byte to
			// green and the third to blue, with alpha forced opaque. For example, 255 gives opaque
			// red and 16711680 (0xFF0000) gives opaque blue.
			int v = Globals.StringToLong(sValue);
			int blue = (v >> 0) & 0xff;
			int green = (v >> 8) & 0xff;
			int red = (v >> 16) & 0xff;
			return System.Drawing.Color.FromArgb(0xff, blue, green, red);
		 }
		 /// <summary>
		 /// Takes six hex digits with an optional leading '#', and any other length returns
		 /// LightGray. The colour is always opaque; "#1E90FF" gives r = 30, g = 144, b = 255.
		 /// </summary>
		 public static System.Drawing.Color FromHex(string hex)
			 {
				    if (hex.StartsWith("#"))
						hex = hex.Substring(1);
        
					if (hex.Length != 6)
						return System.Drawing.Color.LightGray;
        
					byte r = byte.Parse(hex.Substring(0,2), System.Globalization.NumberStyles.HexNumber);
					byte g = byte.Parse(hex.Substring(2,2), System.Globalization.NumberStyles.HexNumber);
					byte b = byte.Parse(hex.Substring(4,2), System.Globalization.NumberStyles.HexNumber);
        
					return System.Drawing.Color.FromArgb(r,g,b);
			}

		/// <summary>
		/// Opens REG_BASE plus sKeyName read-only under HKEY_CURRENT_USER. A missing key returns
		/// null. A missing value also returns null, as does a value stored as a non-string kind
		/// such as a DWORD, because the cast throws and is caught. The value name is upper-cased to
		/// match SetRegKey.
		/// </summary>
		public static string GetRegKey(string sKeyName, string sValueName)
		 {
			RegistryKey HKCU = Registry.CurrentUser;
			sKeyName = REG_BASE + sKeyName;
			RegistryKey Key = HKCU.OpenSubKey(sKeyName);
			if (Key == null)
				return null;
			try
			 {
				return (String)Key.GetValue(sValueName.ToUpper());
			 }
			catch(Exception e)
			 {
				string s = e.Message;
			 }
			return null;
		 }
		/// <summary>
		/// A missing or empty value reads as false; otherwise StringToBool's rules apply.
		/// </summary>
		public static bool GetRegKeyAsBool(string sKeyName, string sValueName)
		 {
			string sValue = GetRegKey(sKeyName, sValueName);
			if(sValue != null && sValue.Length > 0)
				return StringToBool(sValue);
			return false;
		 }
		/// <summary>
		/// A missing value gives 0; otherwise StringToLong applies, so "12" gives 12 and "1.5"
		/// gives 0.
		/// </summary>
		public static int GetRegKeyAsInt(string sKeyName, string sValueName)
		 {
			string sValue = GetRegKey(sKeyName, sValueName);
			if(sValue != null && sValue.Length > 0)
				return StringToLong(sValue);
			return 0;
		 }

		/// <summary>
		/// CreateSubKey creates any missing part of the path and opens it writable, so no setup is
		/// needed before the first write. The value is stored as a string under its upper-cased
		/// name. Any exception, such as access denied, returns false.
		/// </summary>
		public static bool SetRegKey(string sKeyName, string sValueName, string sValue)
		 {
			try
			 {
				RegistryKey HKCU = Registry.CurrentUser;
				sKeyName = REG_BASE + sKeyName;
				RegistryKey Key = HKCU.CreateSubKey(sKeyName);
				Key.SetValue(sValueName.ToUpper(), sValue);	// read back upper-cased by GetRegKey
				return true;
			 }
			catch(Exception e)
			 {
				string s = e.Message;
			 }
			return false;
		 }
		/// <summary>
		/// Integers are stored as decimal text rather than a DWORD, which is what lets GetRegKey's
		/// string cast and GetRegKeyAsInt read them back.
		/// </summary>
		public static bool SetRegKey(string sKeyName, string sValueName, int nValue)
		 {
			return SetRegKey(sKeyName, sValueName, nValue.ToString());
		 }
		/// <summary>
		/// A missing key counts as success. A present key without the named value makes DeleteValue
		/// throw, which is caught and returns false.
		/// </summary>
		public static bool DeleteRegValue(string sKeyName, string sValueName)
		 {
			try
			 {
				RegistryKey HKCU = Registry.CurrentUser;
				sKeyName = REG_BASE + sKeyName;
				RegistryKey Key = HKCU.OpenSubKey(sKeyName, true);
				if (Key != null)
					Key.DeleteValue(sValueName);
				return true;
			 }
			catch(Exception e)
			 {
				string s = e.Message;
			 }
			return false;
		 }
		/// <summary>
		/// Deletes the named subkey together with everything under it. A missing parent returns
		/// true, while a missing subkey makes DeleteSubKeyTree throw and returns false.
		/// </summary>
		public static bool DeleteRegSubKey(string sParentKey, string sKeyName)
		 {
			try
			 {
				RegistryKey HKCU = Registry.CurrentUser;
				sParentKey = REG_BASE + sParentKey;
				RegistryKey Key = HKCU.OpenSubKey(sParentKey, true);
				if (Key != null)
					Key.DeleteSubKeyTree(sKeyName);
				return true;
			 }
			catch(Exception e)
			 {
				string s = e.Message;
			 }
			return false;
		 }

		/// <summary>
		/// Opens the parent writable and hands over to the RegistryKey overload; exceptions from
		/// the copy or the delete are caught and return false.
		/// </summary>
		public static bool RenameRegSubKey(string sParentKey, string sKeyName, string sNewSubKeyName)
		{
			try
			{
				RegistryKey HKCU = Registry.CurrentUser;
				sParentKey = REG_BASE + sParentKey;
				RegistryKey PKey = HKCU.OpenSubKey(sParentKey, true);
				RenameRegSubKey(PKey, sKeyName, sNewSubKeyName);
				return true;
			}
			catch (Exception e)
			{
				string s = e.Message;
			}
			return false;
		}

		/// <summary>
		/// The registry API has no rename, so the subtree is copied under the new name and only
		/// then is the old one deleted. If the copy throws, the delete never runs and the original
		/// key survives, though a partial copy may be left behind.
		/// </summary>
		public static bool RenameRegSubKey(RegistryKey parentKey, string subKeyName, string newSubKeyName)
		{
			if (parentKey == null)
				return false;

			CopyKey(parentKey, subKeyName, newSubKeyName);
			parentKey.DeleteSubKeyTree(subKeyName);

			return true;
		}

		/// <summary>
		/// CreateSubKey opens the destination if it already exists, so copied values merge into it
		/// and overwrite same-named values rather than replacing the whole key.
		/// </summary>
		public static bool CopyKey(RegistryKey parentKey, string keyNameToCopy, string newKeyName)
		{
			//Create new key
			RegistryKey destinationKey = parentKey.CreateSubKey(newKeyName);

			//Open the sourceKey we are copying from
			RegistryKey sourceKey = parentKey.OpenSubKey(keyNameToCopy);

			RecurseCopyKey(sourceKey, destinationKey);

			return true;
		}
		/// <summary>
		/// Copies every value of this key, then recurses depth-first into each subkey, creating the
		/// matching destination subkey before descending into it.
		/// </summary>
		private static void RecurseCopyKey(RegistryKey sourceKey, RegistryKey destinationKey)
		{
			//copy all the values
			foreach (string valueName in sourceKey.GetValueNames())
			{
				object objValue = sourceKey.GetValue(valueName);
				// Passing the source's value kind keeps each value's registry type. Without it,
				// SetValue would infer the kind from the object, so an expandable string would be
				// written as a plain string.
				RegistryValueKind valKind = sourceKey.GetValueKind(valueName);
				destinationKey.SetValue(valueName, objValue, valKind);
			}

			//For Each subKey 
			//Create a new subKey in destinationKey 
			//Call myself 
			foreach (string sourceSubKeyName in sourceKey.GetSubKeyNames())
			{
				RegistryKey sourceSubKey = sourceKey.OpenSubKey(sourceSubKeyName);
				RegistryKey destSubKey = destinationKey.CreateSubKey(sourceSubKeyName);
				//recurse
				RecurseCopyKey(sourceSubKey, destSubKey);
			}
		}

		/// <summary>
		/// Returns an empty array rather than null when the key is missing or reading fails, so
		/// callers can enumerate the result directly.
		/// </summary>
		public static string[] GetRegSubKeyNames(string sParentKey)
		{
			string[] sValue = new string[0];
			try
			{
				RegistryKey HKCU = Registry.CurrentUser;
				sParentKey = REG_BASE + sParentKey;
				RegistryKey Key = HKCU.OpenSubKey(sParentKey);
				if (Key != null)
					return Key.GetSubKeyNames();
			}
			catch (Exception e)
			{
				String MsgText = e.Message;
			}
			return sValue;
		}

		/// <summary>
		/// Same contract as GetRegSubKeyNames, but for value names; LoadTreeCollapseExpandFromReg
		/// reads saved expansion entries through this.
		/// </summary>
		public static string[] GetRegValueNames(string sKey)
		 {
			string[] sValue = new string[0];
			try
			 {
				RegistryKey HKCU = Registry.CurrentUser;
				sKey = REG_BASE + sKey;
				RegistryKey Key = HKCU.OpenSubKey(sKey);
				if (Key != null)
					return Key.GetValueNames();
			 }
			catch(Exception e)
			 {
				string s = e.Message;
			 }
			return sValue;
		 }
		/// <summary>
		/// Works like GetRegKey, but sKeyName is taken as a full path from HKEY_CURRENT_USER with
		/// no REG_BASE prefix.
		/// </summary>
		public static string GetNonBaseRegKey(string sKeyName, string sValueName)
		{
			RegistryKey HKCU = Registry.CurrentUser;
			RegistryKey Key = HKCU.OpenSubKey(sKeyName);
			if (Key == null)
				return null;
			try
			{
				return (String)Key.GetValue(sValueName.ToUpper());
			}
			catch (Exception e)
			{
				string s = e.Message;
			}
			return null;
		}
		/// <summary>
		/// Creates the path relative to HKEY_CURRENT_USER itself rather than under REG_BASE,
		/// upper-casing the value name as SetRegKey does.
		/// </summary>
		public static bool SetNonBaseRegKey(string sKeyName, string sValueName, string sValue)
		{
			try
			{
				RegistryKey HKCU = Registry.CurrentUser;
				RegistryKey Key = HKCU.CreateSubKey(sKeyName);
				Key.SetValue(sValueName.ToUpper(), sValue);	// read back upper-cased by GetNonBaseRegKey
				return true;
			}
			catch (Exception e)
			{
				string s = e.Message;
			}
			return false;
		}

		/// <summary>
		/// Every comparison involving NaN is false, so max returns b and min returns a whenever
		/// either argument is NaN.
		/// </summary>
		public static long max(long a, long b)
		 {
			if(a > b)
				return a;
			return b;
		 }
		public static double max(double a, double b)
		 {
			if(a > b)
				return a;
			return b;
		 }
		public static long min(long a, long b)
		 {
			if(a > b)
				return b;
			return a;
		 }
		public static double min(double a, double b)
		 {
			if(a > b)
				return b;
			return a;
		 }

		/// <summary>
		/// The last character selects the scheme by its distance from 'a', so 'a' selects 0 and 'b'
		/// selects 1; the characters before it are the payload. Returns the scheme number, or -2
		/// without touching sDecrypt when the text is shorter than two characters. sText is passed
		/// by ref but never changed.
		/// </summary>
		public static int DecryptText(ref string sText, 
									  ref string sDecrypt)
		 {
			int	nKey = 0;
			int nChars = sText.Length;
			if(nChars < 2)
				return -2;
			// A marker below 'a' gives a negative number, which falls to the default branch.
			nKey = sText[nChars-1] - 'a';
			sDecrypt = sText.Substring(0, nChars-1);

			switch(nKey)
			 {
				// Scheme 0: the listed characters are first replaced by the listed codes, then the
				// two hex digits of the low byte are swapped and one is added. For example, code
				// 0x35 becomes 0x53 and then 0x54.
				case 0:
					nChars = sDecrypt.Length;
					for(int i = 0; i < nChars; i++)
					 {
						int c = sDecrypt[i];
						switch(c) 
							{
								case '\u2020': c = 134; break;
								case '\u2013': c = 150; break;
								case '\u2021': c = 135; break;
								case '\u2014': c = 151; break;
								case '\u201E': c = 132; break;
								case '\u201D': c = 148; break;
								case '\u2026': c = 133; break;
								case '\u2022': c = 149; break;
								case '\u0192': c = 131; break;
								case '\u2019': c = 146; break;
								case '\u201A': c = 130; break;
								case '\u201C': c = 147; break;
								default:
									break;
							}

						
						// Masking keeps only the low eight bits, so any higher bits of a character
						// not in the table are dropped before the swap.
						c = (ushort) (((c & 0x00f0) >> 4) | ((c & 0x000f) << 4));
						c++;
						char ch = System.Convert.ToChar(c);
						string s = ch.ToString();
						// Insert followed by Remove replaces the single character at i, so the
						// length stays the same and later indexes stay aligned.
						sDecrypt = sDecrypt.Insert(i, s);
						sDecrypt = sDecrypt.Remove(i + 1, 1);
					 }
					break;
				// Scheme 1 is a position-for-position substitution between the two alphabets;
				// characters not found in sEncrypt2 pass through unchanged.
				case 1:
					nChars = sDecrypt.Length;
					for(int i = 0; i < nChars; i++)
					 {
						char c = sDecrypt[i];
						int nOffset = sEncrypt2.IndexOf(c.ToString());
						if(nOffset >= 0)
							c = sEncrypt1[nOffset];
						string s = c.ToString();
						sDecrypt = sDecrypt.Insert(i, s);
						sDecrypt = sDecrypt.Remove(i+1, 1);
					 }
					break;
				default:
					// Any other scheme copies the whole input, marker character included, into
					// sDecrypt.
					sDecrypt = sText;
					break;
			 }

			return nKey;
		 }

		/// <summary>
		/// Control.ModifierKeys reads the live keyboard state at the moment of the call, not the
		/// state recorded with an earlier event. Other modifiers held at the same time do not
		/// affect the result.
		/// </summary>
		public static bool ShiftKeyDown()
		 {
			// Use the ModifierKeys property to get the current state of the modifier keys.
			if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift) {
				return true;
				}
			return false;
			}
		public static bool ControlKeyDown()
		 {
			// Use the ModifierKeys property to get the current state of the modifier keys.
			if ((Control.ModifierKeys & Keys.Control) == Keys.Control) {
				return true;
				}
			return false;
			}
			
		/// <summary>
		/// Every combo item must be a TreeListItem whose Value holds a string, and matching is
		/// case-insensitive. Setting SelectedIndex raises the combo's SelectedIndexChanged event.
		/// Empty sValue or no match returns -1 and leaves the selection unchanged.
		/// </summary>
		public static int FindAndSelectByValue(ComboBox ComboBox, string sValue)
		 {
			if (string.IsNullOrEmpty(sValue))
				return -1;

			int n = ComboBox.Items.Count;
			// first try and find by sValue
			for (int i = 0; i < n; i++)
			{
				TreeListItem Item = (TreeListItem)ComboBox.Items[i];
				if (Item != null && string.Compare(sValue, (string)Item.Value, true)== 0)
				{
					ComboBox.SelectedIndex = i;
					return i;
				}
			}

			return -1;
		}
		/// <summary>
		/// Item.Value must hold a boxed int, because the unboxing cast throws for any other type,
		/// including long.
		/// </summary>
		public static int FindAndSelectByValue(ComboBox ComboBox, int nValue)
		 {
			// first try and find by nValue
			int n = ComboBox.Items.Count;
			for(int i = 0; i < n; i++)
			 {
				TreeListItem Item = (TreeListItem)ComboBox.Items[i];
				if(Item != null && nValue == (int)Item.Value)
				 {
					ComboBox.SelectedIndex = i;
					return i;
				 }
			 }

			return -1;
		}
		/// <summary>
		/// Each item may be a plain string or a TreeListItem; other item types are skipped. A
		/// TreeListItem matches on its Value when that is a non-empty string, otherwise on its
		/// Text, always ignoring case. Empty sValue or no match returns -1.
		/// </summary>
		public static int FindAndSelectByValue(DataGridViewComboBoxCell OptionsCell, string sValue)
		{
			if (string.IsNullOrEmpty(sValue))
				return -1;

			for (int i = 0; i < OptionsCell.Items.Count; i++)
			{
				Object o = OptionsCell.Items[i];
				if (o != null)
				{
					if (o is string)
					{
						if (string.Compare(sValue, o.ToString(), true) == 0)
						{
							// The caller's sValue is stored rather than the item, so the cell
							// keeps the caller's casing.
							OptionsCell.Value = sValue;
							return i;
						}
					}
					else if (o is TreeListItem)
					{
						TreeListItem Item = (TreeListItem)o;
						if (Item.Value is string && !string.IsNullOrEmpty((string)Item.Value))
						{
							if (string.Compare(sValue, Item.Value.ToString(), true) == 0)
							{
								// A TreeListItem match stores the whole item as the cell value,
								// not its text.
								OptionsCell.Value = Item;
								return i;
							}
						}
						else if (!string.IsNullOrEmpty(Item.Text))
						{
							if (string.Compare(sValue, Item.Text, true) == 0)
							{
								OptionsCell.Value = Item;
								return i;
							}
						}
					}
				}
			}
			return -1;
		}
		/// <summary>
		/// Items with children become submenu headers without a click handler and are filled
		/// recursively through BuildToolStripMenuItem. Only leaves get onClickHandler, and a leaf
		/// whose Text is blank becomes a separator. Every menu item's Tag holds its TreeListItem,
		/// so the handler can recover it from the sender. A null or empty list gives an empty
		/// strip.
		/// </summary>
		public static ContextMenuStrip BuildContextMenuStrip(List<TreeListItem> TreeListItems, EventHandler onClickHandler)
		 {
			ContextMenuStrip cms = new ContextMenuStrip();
			if (TreeListItems != null && TreeListItems.Count > 0)
			{
				foreach (TreeListItem Item in TreeListItems)
				{
					if (Item.ChildItems != null && Item.ChildItems.Count > 0)
					{
						ToolStripMenuItem ToolStripMenuItem = new ToolStripMenuItem(Item.Text, Item.Image);
						ToolStripMenuItem.Tag = Item;
						cms.Items.Add(ToolStripMenuItem);
						BuildToolStripMenuItem(ToolStripMenuItem, Item.ChildItems, onClickHandler);
					}
					else
					{
						ToolStripMenuItem ToolStripMenuItem = new ToolStripMenuItem(Item.Text, Item.Image, onClickHandler);
						ToolStripMenuItem.Tag = Item;
						// Whitespace-only text also counts as blank; the menu item built just
						// above is then discarded in favour of a separator.
						if (string.IsNullOrEmpty(Item.Text.Trim()))
						{
							cms.Items.Add(new ToolStripSeparator());
						}
						else
						{
							cms.Items.Add(ToolStripMenuItem);
						}
					}
				}
			}
			return cms;
		}
		/// <summary>
		/// Recursive counterpart of BuildContextMenuStrip that adds to a parent item's
		/// DropDownItems, applying the same header, leaf and separator rules at every depth.
		/// </summary>
		public static void BuildToolStripMenuItem(ToolStripMenuItem AddToToolStripMenuItem, List<TreeListItem> TreeListItems, EventHandler onClickHandler)
		 {
			if (TreeListItems == null || TreeListItems.Count == 0)
				return;

			foreach (TreeListItem Item in TreeListItems)
			{
				if (Item.ChildItems != null && Item.ChildItems.Count > 0)
				{
					ToolStripMenuItem ToolStripMenuItem = new ToolStripMenuItem(Item.Text, Item.Image);
					ToolStripMenuItem.Tag = Item;
					AddToToolStripMenuItem.DropDownItems.Add(ToolStripMenuItem);
					BuildToolStripMenuItem(ToolStripMenuItem, Item.ChildItems, onClickHandler);
				}
				else
				{
					ToolStripMenuItem ToolStripMenuItem = new ToolStripMenuItem(Item.Text, Item.Image, onClickHandler);
					ToolStripMenuItem.Tag = Item;
					if (string.IsNullOrEmpty(Item.Text.Trim()))
					{
						AddToToolStripMenuItem.DropDownItems.Add(new ToolStripSeparator());
					}
					else
					{
						AddToToolStripMenuItem.DropDownItems.Add(ToolStripMenuItem);
					}
				}
			}
		}
		/// <summary>
		/// Looks up the property by name through TypeDescriptor and sets its read-only state to the
		/// opposite of bEnabled. An unknown name gives a null descriptor and nothing changes, as do
		/// a null owner or an empty name.
		/// </summary>
		public static void EnableProperty(Object Owner, string sPropertyName, bool bEnabled) {
			if (Owner == null)
				return;
			if (sPropertyName == null || sPropertyName.Length == 0)
				return;

			var descriptor = TypeDescriptor.GetProperties(Owner)[sPropertyName];
			if (descriptor != null)
			{
				// Turn the readonly attribute Off to change a property
				descriptor.SetReadOnlyAttribute(!bEnabled);
			}
		}
		/// <summary>
		/// Only the form's top-left corner is tested, against each screen's working area, which
		/// excludes the taskbar.
		/// </summary>
		public static bool IsFormOnScreen(Form form)
		 {
			Screen[] screens = Screen.AllScreens;
			foreach(Screen screen in screens)
				 {
					Point Pt = new Point(form.Left, form.Top);
					if(screen.WorkingArea.Contains(Pt))
						return true;
				 }
			 return false;
		}
		/// <summary>
		/// The point arrives as a copy, so the 20-pixel shift does not reach the caller. A corner 5
		/// pixels inside the right edge of the only screen is moved 15 pixels past it and fails.
		/// </summary>
		public static bool IsFormOnScreen(Point formTopLeft)
		 {
			// buffer the form size by 20 pixels just in case. It is actually bad if this form is right on the very edge of the screen, because it could be
			// resized and most of it would be off the screen
			formTopLeft.X += 20;
			formTopLeft.Y += 20;
			Screen[] screens = Screen.AllScreens;
			foreach (Screen screen in screens)
				 {
					if (screen.WorkingArea.Contains(formTopLeft))
						return true;
				 }
			 return false;
		}
		/// <summary>
		/// Writes under RK_DIALOGS plus sAppInstance. Default value names come from the form
		/// caption, so two forms with the same caption share entries, and renaming a caption loses
		/// its saved values. The maximised flag and the "X Y" location are always written, the "W
		/// H" size only when bSaveSize is true. A form at (100, 200) is saved as "100 200".
		/// </summary>
		public static void SaveFormSizeAndLocationToReg(Form Form, 
														string sAppInstance, 
														bool bSaveSize, 
														string sLocRegName = "", 
														string sSizeRegName = "", 
														string sMaxRegName = "")
		 {
			if(string.IsNullOrEmpty(sLocRegName))
				sLocRegName = Form.Text + "-Location";
			if(string.IsNullOrEmpty(sSizeRegName))		
				sSizeRegName = Form.Text + "-Size";
			if(string.IsNullOrEmpty(sMaxRegName))		
				sMaxRegName = Form.Text + "-Maximized";
			
			bool bMaxed = Form.WindowState == FormWindowState.Maximized;
			SetRegKey(RK_DIALOGS + "\\" + sAppInstance, sMaxRegName, (bMaxed) ? "1" : "0");
			
			string sLoc = Form.Location.X.ToString() + " " + Form.Location.Y.ToString();
			SetRegKey(RK_DIALOGS + "\\" + sAppInstance, sLocRegName, sLoc);

			if(bSaveSize)
			{
				string sSize = Form.Size.Width.ToString() + " " + Form.Size.Height.ToString();
				SetRegKey(RK_DIALOGS + "\\" + sAppInstance, sSizeRegName, sSize);
			}
		 }

		/// <summary>
		/// A saved maximised flag sets WindowState and skips the saved location and size. Otherwise
		/// the location is applied, or the form is centred when none is saved, then the saved size
		/// is applied. The off-screen check runs last, so it sees the final position and size.
		/// </summary>
		public static void LoadFormSizeAndLocationFromReg(Form Form, 
														  string sAppInstance, 
														  string sLocRegName = "", 
														  string sSizeRegName = "", 
														  string sMaxRegName = "" )
		 {
			if(string.IsNullOrEmpty(sLocRegName))
				sLocRegName = Form.Text + "-Location";
			if(string.IsNullOrEmpty(sSizeRegName))
				sSizeRegName = Form.Text + "-Size";
			if(string.IsNullOrEmpty(sMaxRegName))
				sMaxRegName = Form.Text + "-Maximized";
			
			string sMax = GetRegKey(RK_DIALOGS + "\\"+sAppInstance, sMaxRegName);
			bool bMaxed = Globals.StringToBool(sMax);
			if(bMaxed)
			 {
				Form.WindowState = FormWindowState.Maximized;
			 }
			else
			 {
				string sLoc = GetRegKey(RK_DIALOGS + "\\" + sAppInstance, sLocRegName);
				if(sLoc != null && sLoc.Length > 0)
				 {
					// Expects the "X Y" text written by SaveFormSizeAndLocationToReg. Non-numeric
					// parts make Convert.ToInt32 throw, and with no catch here the exception
					// reaches the caller.
					string[] Values = sLoc.Split(new char[] { ' ' });
					if(Values != null && Values.Length > 0)
					 {
						Point Pt = new Point(Convert.ToInt32(Values[0]), Convert.ToInt32(Values[1]));
						Form.Location = Pt;
					 }
				 }
				else
					CenterToScreen(Form);

				string sSize = GetRegKey(RK_DIALOGS + "\\" + sAppInstance, sSizeRegName);
				if(sSize != null && sSize.Length > 0)
				 {
					// Size text follows the same "W H" layout and parsing as the location above.
					string[] Values = sSize.Split(new char[] { ' ' });
					if(Values != null && Values.Length > 0)
					 {
						Size Size = new Size(Convert.ToInt32(Values[0]), Convert.ToInt32(Values[1]));
						Form.Size = Size;
					 }
				 }

				Program.CheckDisplayTroubleshootingMsg(sLocRegName + ": " + sLoc );
				Program.CheckDisplayTroubleshootingMsg(sSizeRegName + ": " + Form.Size.ToString());
                Program.CheckDisplayTroubleshootingMsg(Form.Text + ": on screen : " + ( IsOnScreen(Form) ? "Yes" : "No" ));

				// if this location is offscreen, move form to default center of screen
				if (!IsOnScreen(Form))
				{
					CenterToScreen(Form);
				}
			 }
		 }
		/// <summary>
		/// Centres the form in the working area of the screen holding most of it. Max keeps a form
		/// larger than the area pinned to the area's top-left corner instead of going negative. An
		/// 800×600 form in a 1920×1040 area at the origin lands at (560, 220); a 2000-wide form
		/// gets X = 0.
		/// </summary>
		public static void CenterToScreen(System.Windows.Forms.Form Form)
		 {
			Screen screen = System.Windows.Forms.Screen.FromControl(Form);
			Rectangle area = screen.WorkingArea;
			Form.Location = new System.Drawing.Point
								{
									X = Math.Max(area.X, area.X + (area.Width - Form.Width) / 2),
									Y = Math.Max(area.Y, area.Y + (area.Height - Form.Height) / 2)
								};
		}
		/// <summary>
		/// Stores "1" or "0" under the caption plus "-Visible" in the instance's dialog key.
		/// </summary>
		public static void SaveFormVisibleToReg(string sFormText, 
												string sAppInstance, 
												bool bVisible)
		 {
			string sName = sFormText + "-Visible";
			SetRegKey(RK_DIALOGS + "\\"+sAppInstance, sName, (bVisible) ? "1" : "0");
		 }
		/// <summary>
		/// Reads the value SaveFormVisibleToReg writes; a missing value reads as false.
		/// </summary>
		public static bool LoadFormVisibleToReg(string sFormText, string sAppInstance)
		 {
			string sName = sFormText + "-Visible";
			string sValue = GetRegKey(RK_DIALOGS + "\\"+sAppInstance, sName);
			return Globals.StringToBool(sValue);
		 }
		/// <summary>
		/// Captures the expanded paths first, then deletes the old subkey so nodes collapsed since
		/// the last save leave no entries, then writes one value per expanded node's full path. On
		/// the first save the delete fails quietly because the subkey does not yet exist.
		/// </summary>
		public static void SaveTreeCollapseExpandToReg(TreeView Tree, 
													   string sAppInstance,
													   string sRegName)
		 {
			string sKey = RK_COLEXPAND + "\\" + sAppInstance;
			string sSubKey = sKey + "\\" + sRegName;

			// remove the subkey if it exists
			List<string> ExpandState = GetTreeExpansionState(Tree);
			DeleteRegSubKey(sKey, sRegName);

			foreach(string sName in ExpandState)
			 {
				SetRegKey(sSubKey, sName, "1");
			 }
		 }
		/// <summary>
		/// Collapses the whole tree first, so only nodes whose full path is stored as a value name
		/// end up expanded.
		/// </summary>
		public static void LoadTreeCollapseExpandFromReg(TreeView Tree, 
														 string sAppInstance, 
														 string sRegName)
		 {
			string sSubKey = RK_COLEXPAND + "\\" + sAppInstance + "\\" + sRegName;

			Tree.CollapseAll();
			List<string> RegValues = GetRegValueNames(sSubKey).ToList();
			SetTreeExpansionState(Tree.Nodes, RegValues);
		 }

		/// <summary>
		/// Walks every node, including those under collapsed parents, so a child's expansion is
		/// remembered even when its parent is closed.
		/// </summary>
		public static List<string> GetTreeExpansionState(TreeView Tree)
		 {
			return TreeDescendants(Tree.Nodes).Where(n => n.IsExpanded).Select(n => n.FullPath).ToList();
		 }
		public static void SetTreeExpansionState(TreeNodeCollection nodes, List<string> savedExpansionState)
		 {
			TreeNode [] treeAll = TreeDescendants(nodes).Where(n => savedExpansionState.Contains(n.FullPath)).ToArray();
			foreach(TreeNode node in treeAll)
				 {
						node.Expand();
				 }
		 }

		/// <summary>
		/// Lazy depth-first pre-order walk: each node is yielded before its children. Each level of
		/// depth adds one nested iterator, so deep trees cost more per node.
		/// </summary>
		public static IEnumerable<TreeNode> TreeDescendants(TreeNodeCollection c)
		{
			foreach (var node in c.OfType<TreeNode>())
			{
				yield return node;
				foreach (var child in TreeDescendants(node.Nodes))
				{
					yield return child;
				}
			}
		}

		public static IEnumerable<TreeNode> FlattenTree(TreeView TreeView)
		 {
			return FlattenTree(TreeView.Nodes);
		 }
		/// <summary>
		/// The order is not pre-order: a collection's own nodes come first, then each node's
		/// flattened subtree. Roots A and B, with A holding A1 and A2 and A1 holding A1a, give A,
		/// B, A1, A2, A1a. FindTreeNodeByBkColor's idx counts in this order.
		/// </summary>
		public static IEnumerable<TreeNode> FlattenTree(TreeNodeCollection coll)
		 {
			return coll.Cast<TreeNode>()
					   .Concat(coll.Cast<TreeNode>()
								   .SelectMany(x => FlattenTree(x.Nodes)));
		 }

		/// <summary>
		/// Repeatedly steps with GetNextTreeNode from the first root, giving depth-first pre-order.
		/// It stops at null, when a step returns the same node or the first node again, or after
		/// nLoopLimit steps. A null or empty tree gives an empty list.
		/// </summary>
		public static IEnumerable<TreeNode> FlattenTreeByNextNodes(TreeView TreeView)
		 {
			List<TreeNode> Nodes = new List<TreeNode>();
			if(TreeView == null || TreeView.Nodes.Count == 0 || TreeView.Nodes[0] == null)
				return Nodes;

			TreeNode Node = TreeView.Nodes[0];
			TreeNode FirstNode = Node;
			const int nLoopLimit = 500000;

			// because this is a special kind of treeview we cannot do a typical recursive algorithm
			for(int n = 0; n < nLoopLimit; n++)
			 {
				Nodes.Add(Node);
				TreeNode LastNode = Node;
				Node = GetNextTreeNode(Node);
				
				// did we reach the end?
				if(Node == null)
					break;
				
				// valid node, did we reach the end and loop back to the top?
				if(object.Equals(Node, LastNode))
					break;

				if(object.Equals(Node, FirstNode))
					break;
			 }

			return Nodes;
		 }

		/// <summary>
		/// Pre-order successor: the first child if any, regardless of whether the node is expanded,
		/// else the next sibling, else the next sibling of the nearest ancestor that has one. From
		/// A1a in A(A1(A1a), A2), A1a has no child or sibling, and its parent A1's next sibling A2
		/// is returned; null means the walk has ended.
		/// </summary>
		public static TreeNode GetNextTreeNode(TreeNode start)
			 {
			int i;
			const int nLoopLimit = 500000;

			if (start?.Nodes.Count > 0)
				 {
					return start?.Nodes[0];
				 }
			if (start?.NextNode != null)
				 {
					return start?.NextNode;
				 }

			// otherwise, return the first sibling after this one's parent
			TreeNode Last = start;
			TreeNode Parent = null;
			for (i = 0; i < nLoopLimit; i++)
				 {
					Parent = Last.Parent;
					if (Parent == null)
						return null;

					if (Parent.NextNode != null)
					{
						return Parent.NextNode;
					}
					Last = Parent;
				 }

			return null;
			}
		/// <summary>
		/// Resets every node to the tree's own colours, then paints the given nodes with the system
		/// highlight colours. FindTreeNodeByBkColor can later find them by comparing against
		/// SystemColors.Highlight.
		/// </summary>
		public static void HighlightNodes(TreeView TreeView, TreeNode[] HighlightedNodes)
		 {
			// first clear all the highlights
			TreeNode [] AllNodes = FlattenTree(TreeView).Cast<TreeNode>().ToArray();
			if(AllNodes != null)
			 {
				foreach(TreeNode Node in AllNodes)
				 {
					Node.BackColor = TreeView.BackColor;
					Node.ForeColor = TreeView.ForeColor;
				 }
			 }

			if(HighlightedNodes != null)
			 {
				foreach(TreeNode Node in HighlightedNodes)
				 {
					Node.BackColor = SystemColors.Highlight;
					Node.ForeColor = SystemColors.HighlightText;
				 }
			 }
		 }
		/// <summary>
		/// Pre-order list, each root followed by all its descendants, which differs from
		/// FlattenTree's order.
		/// </summary>
		public static List<TreeNode> GetAllNodes(TreeView tree)
		 {
			List<TreeNode> allNodes = new List<TreeNode>();
			foreach (TreeNode node in tree.Nodes)
			{
				allNodes.Add(node);
				allNodes.AddRange(GetAllChildNodes(node));
			}
			return allNodes;
		 }
		public static List<TreeNode> GetAllChildNodes(TreeNode startnode)
		 {
			List<TreeNode> allNodes = new List<TreeNode>();
			foreach (TreeNode node in startnode.Nodes)
			{
				allNodes.Add(node);
				allNodes.AddRange(GetAllChildNodes(node));
			}
			return allNodes;
		 }
		/// <summary>
		/// Collects the text of every descendant of startnode in pre-order; startnode itself is
		/// excluded.
		/// </summary>
		public static List<string> GetAllChildNodeListAsStrings(TreeNode startnode)
		 {
			List<string> allNodes = new List<string>();
			List<TreeNode> childNodes = GetAllChildNodes(startnode);
			foreach (TreeNode node in childNodes)
			{
				allNodes.Add(node.Text);
			}
			return allNodes;
		}
		public static int CountTreeNodes(TreeView TreeView)
		 {
			if(TreeView == null)
				return 0;
			return CountTreeNodes(TreeView.Nodes);
		 }
		 
		/// <summary>
		/// Counts nodes at every depth; the A(A1(A1a), A2) and B tree above gives 5. A null tree or
		/// collection gives 0.
		/// </summary>
		public static int CountTreeNodes(TreeNodeCollection nodes)
		{
			if (nodes == null)
				return 0;

			int count = nodes.Count;
			foreach (TreeNode node in nodes)
			{
				if (node.Nodes.Count > 0)
					count += CountTreeNodes(node.Nodes);
			}
			return count;
		}

		/// <summary>
		/// Returns the first node in FlattenTree order whose BackColor equals BkColor, with its
		/// position in idx, or null and -1. Color equality also compares the colour's name and
		/// known state, so Color.Red does not equal FromArgb(255, 255, 0, 0).
		/// </summary>
		public static TreeNode FindTreeNodeByBkColor(TreeView TreeView, System.Drawing.Color BkColor, out int idx)
		 {
			idx = -1;
			TreeNode[] AllNodes = FlattenTree(TreeView).Cast<TreeNode>().ToArray();
			if (AllNodes != null)
			 {
				for (int i = 0; i < AllNodes.Length; i++)
				 {
					TreeNode Node = AllNodes[i];
					if (Node.BackColor == BkColor)
					 {
						idx = i;
						return Node;
					 }
				 }
			 }
			return null;
		 }
		/// <summary>
		/// Same search over an array the caller has already built; idx is an index into that array.
		/// </summary>
		public static TreeNode FindTreeNodeByBkColor(TreeNode [] AllNodes, System.Drawing.Color BkColor, out int idx)
		 {
			idx = -1;
			if (AllNodes != null)
			 {
				for (int i = 0; i < AllNodes.Length; i++)
				 {
					TreeNode Node = AllNodes[i];
					if (Node.BackColor == BkColor)
					 {
						idx = i;
						return Node;
					 }
				 }
			 }
			return null;
		 }
		 /// <summary>
		 /// Folder text uses ':' as the hierarchy separator, and the last ':' splits parent path
		 /// from leaf name, so "Work:Plans:Q1" goes under "Work:Plans" as "Q1". Parents must come
		 /// before their children in FolderList, otherwise Find misses and the child is added at
		 /// the top level under its leaf name. An image list is created when the tree has none, and
		 /// the folder image is added only once.
		 /// </summary>
		 public static void FillFolderTreeView(TreeView TreeView, List<TreeListItem> FolderList, bool bAddNoFolder)
		 {
			string FOLDER_CLOSED = cysafen.Images.FOLDER_CLOSED;

			ImageList ImageList = null;
			int nImageCLOSED = -1;

			if (TreeView.ImageList == null || TreeView.ImageList.Images == null)
			 {
				TreeView.ImageList = ImageList = new ImageList();
				TreeView.ImageList.ColorDepth = ColorDepth.Depth32Bit;
			 }
			nImageCLOSED = TreeView.ImageList.Images.IndexOfKey(FOLDER_CLOSED);
			if(nImageCLOSED < 0)
			 {
				Image imgCLOSED = cysafen.Images.GetImageStatic(cysafen.Images.FOLDER_OPENED);
				TreeView.ImageList.ImageSize = imgCLOSED.Size;
				TreeView.ImageList.Images.Add(FOLDER_CLOSED, imgCLOSED);
				nImageCLOSED = TreeView.ImageList.Images.IndexOfKey(FOLDER_CLOSED);
			 }
			
			// The "No folder" entry has an empty key and sits first among the nodes added here.
			if(bAddNoFolder)
				TreeView.Nodes.Add("", "No folder");
			foreach(TreeListItem Item in FolderList)
			 {
				string sFolder = Item.Text;
				string sName = sFolder;
				string sParent = sFolder;
				int n = sFolder.LastIndexOf(':');
				TreeNodeCollection Parent = TreeView.Nodes;
				if(n >= 0)
				 {
					sParent = sFolder.Substring(0, n);
					sName = sFolder.Substring(n + 1, sFolder.Length-n-1);
					TreeNode [] Nodes = TreeView.Nodes.Find(sParent, true);
					if(Nodes != null && Nodes.Length > 0)
						Parent = Nodes[0].Nodes;
				 }
				// The node key is the full folder path, which is what lets later children locate
				// it with Find; the same image index is used for normal and selected states.
				Parent.Add(sFolder, sName, nImageCLOSED, nImageCLOSED);
			 }
			 
		 }
		/// <summary>
		/// Appends checked nodes in pre-order and keeps descending under unchecked nodes, so
		/// checked descendants of unchecked parents are included.
		/// </summary>
		public static void GetCheckedNodes(TreeNodeCollection nodes, List<TreeNode> list) 
		 { 
			foreach (TreeNode node in nodes)
			 {
				if (node.Checked)
					list.Add(node);
				GetCheckedNodes(node.Nodes, list);
			 }
		 }
		/// <summary>
		/// The search text is trimmed but node text is not, and comparison ignores case; matches
		/// are appended in pre-order.
		/// </summary>
		public static void GetNodesByText(TreeNodeCollection nodes, string sFind, List<TreeNode> list) 
		 {
			sFind = sFind.Trim();
			foreach (TreeNode node in nodes)
			 {
				if(string.Compare(node.Text, sFind, true) == 0)
					list.Add(node);
				GetNodesByText(node.Nodes, sFind, list);
			 }
		 }
		/// <summary>
		/// Joins the checked nodes' Text with commas and no escaping, so a text containing a comma
		/// cannot be told apart from two names.
		/// </summary>
		public static string GetCheckedNames(TreeView TreeView)
		 {
			string sChecked = "";
			List<TreeNode> list = new List<TreeNode>();
			GetCheckedNodes(TreeView.Nodes, list);
			foreach(TreeNode node in list)
			{
				if(string.IsNullOrEmpty(sChecked) == false)
					sChecked += ",";
				sChecked += node.Text;
			}

			return sChecked;
		 }
		/// <summary>
		/// Joins node Name values, which are the node keys; for trees built by AddToTreeView that
		/// key is ValueKey or the Value text.
		/// </summary>
		public static string GetCheckedValues(TreeView TreeView)
		 {
			string sChecked = "";
			List<TreeNode> list = new List<TreeNode>();
			GetCheckedNodes(TreeView.Nodes, list);
			foreach(TreeNode node in list)
			{
				if(string.IsNullOrEmpty(sChecked) == false)
					sChecked += ",";
				sChecked += node.Name;
			}

			return sChecked;
		 }
		/// <summary>
		/// Adds, under Nodes, each item whose Parent equals the given Parent (null means top
		/// level). Each added item recurses into children found in the flat list, or into its
		/// ChildItems when the flat list holds none. ChildItems entries must have Parent set to
		/// their owner, or they are skipped. Each level rescans the whole list, so the cost grows
		/// with the square of the item count.
		/// </summary>
		public static void AddToTreeView(TreeView Tree, TreeNodeCollection Nodes, List<TreeListItem> TreeListItems, TreeListItem Parent = null)
		 {
			foreach(TreeListItem TreeListItem in TreeListItems)
			 {
				if(TreeListItem.Parent == Parent)
				 {
					int nImage = -1;
					if(TreeListItem.Image != null && TreeListItem.Image.Tag != null)
					 {
						// The image's Tag text is its ImageList key, so each distinct image is
						// added once; items without a tagged image keep index -1.
						string sKey = TreeListItem.Image.Tag.ToString();
						if(string.IsNullOrEmpty(sKey) == false)
						 {
							if(Tree.ImageList == null || Tree.ImageList.Images == null)
							 {
								Tree.ImageList = new ImageList();
								Tree.ImageList.ColorDepth = ColorDepth.Depth32Bit;
							 }
							nImage = Tree.ImageList.Images.IndexOfKey(sKey);
							if(nImage < 0)
							 {
								Tree.ImageList.Images.Add(sKey, TreeListItem.Image);
								Image img = Tree.ImageList.Images[Tree.ImageList.Images.Count-1];
								nImage = Tree.ImageList.Images.IndexOfKey(sKey);
							 }
						 }
					 }

					// A non-empty ValueKey takes priority over the Value text as the node key that
					// Find and GetCheckedValues use.
					string sKeyValue = TreeListItem.Value != null ? TreeListItem.Value.ToString() : "";
					if (!string.IsNullOrEmpty(TreeListItem.ValueKey))
						sKeyValue = TreeListItem.ValueKey;
					TreeNode Node = Nodes.Add(sKeyValue, TreeListItem.Text, nImage, nImage);
					Node.Tag = TreeListItem;
					Node.Checked = TreeListItem.Checked;

					var SubList = TreeListItems.Where(x => x.Parent == TreeListItem);
					if(SubList != null && SubList.Count() > 0)
						AddToTreeView(Tree, Node.Nodes, TreeListItems, TreeListItem);
					else
					if(TreeListItem.ChildItems != null && TreeListItem.ChildItems.Count > 0)
						AddToTreeView(Tree, Node.Nodes, TreeListItem.ChildItems, TreeListItem);
				 }
			 }
		 }
		/// <summary>
		/// Climbs to the topmost ancestor of Parent, then returns all of that root's descendants,
		/// without the root itself. A null Parent returns every top-level item and their
		/// descendants.
		/// </summary>
		public static List<TreeListItem> GetSubListItemsByToLevelParent(List<TreeListItem> TreeListItems, TreeListItem Parent)
		 {
			while(Parent != null)
			 {
				if(Parent.Parent == null)
					break;
				Parent = Parent.Parent;
			 }
			return GetSubListItemsByParent(TreeListItems, Parent);
			
		 }
		/// <summary>
		/// Pre-order list of every item linked below Parent through Parent references in the flat
		/// list; Parent itself is not included.
		/// </summary>
		public static List<TreeListItem> GetSubListItemsByParent(List<TreeListItem> TreeListItems, TreeListItem Parent)
		 {
			List<TreeListItem> List = new List<TreeListItem>();
			foreach(TreeListItem TreeListItem in TreeListItems)
			 {
				if(TreeListItem.Parent == Parent)
				 {
					List.Add(TreeListItem);
					List<TreeListItem> SubList = GetSubListItemsByParent(TreeListItems, TreeListItem);
					List.AddRange(SubList);
				 }
			 }
			return List;
		 }
		/// <summary>
		/// The left margin is set from IndentPixels so nesting shows in a flat menu. The matching
		/// item is selected, set bold italic and checked, and the cast assumes the collection
		/// creates ToolStripMenuItem instances. string.Compare treats two nulls as equal, so a
		/// non-string Value is marked when sSelectedValue is null.
		/// </summary>
		public static void AddContextMenuItem(ToolStripItemCollection Items, TreeListItem Item, string sSelectedValue, EventHandler onClick)
		 {
			ToolStripItem item = Items.Add(Item.Text, Item.Image, onClick);
			item.Tag = Item;
			item.Margin = new Padding(Item.IndentPixels,0,0,0);
			if(string.Compare(Item.Value as string, sSelectedValue, true) == 0)
			 {
				item.Select();
				item.Font = new System.Drawing.Font(item.Font, FontStyle.Bold | FontStyle.Italic);
				((ToolStripMenuItem)item).Checked = true;
			 }
		 }
		
		/// <summary>
		/// Reads the native vertical and horizontal scroll positions, creating the handle if
		/// needed, and stores them as integers under RK_SCROLL, instance and control subkeys.
		/// Controls that scroll with their own child scroll bars, rather than the window's standard
		/// ones, report 0.
		/// </summary>
		public static void SaveScrollPositionToReg(Control Ctrl, 
													string sAppInstance, 
													string sRegName)
        {
			string sSubKey = Globals.RK_SCROLL + "\\" + sAppInstance + "\\" + sRegName;

			int vScrollPos, hScrollPos;
			try
			 {
				vScrollPos = Globals.GetScrollPos(Ctrl.Handle, SB_VERT);
				hScrollPos = Globals.GetScrollPos(Ctrl.Handle, SB_HORZ);
			 }
			catch(EntryPointNotFoundException)
			 {
				return;	// Mono's user32 has no GetScrollPos: there is no position to save
			 }

			Globals.SetRegKey(sSubKey, "Vertical", vScrollPos);
			Globals.SetRegKey(sSubKey, "Horizontal", hScrollPos);
		 }
		/// <summary>
		/// Missing values read as 0. SetScrollPos positions only the scroll box, so whether the
		/// control's content follows depends on the control.
		/// </summary>
		public static void LoadScrollPositionFromReg(Control Ctrl, 
													string sAppInstance, 
													string sRegName)
        {
			string sSubKey = Globals.RK_SCROLL + "\\" + sAppInstance + "\\" + sRegName;

			string sValue = Globals.GetRegKey(sSubKey, "Vertical");
			int vScrollPos = Globals.StringToLong(sValue);

			sValue = Globals.GetRegKey(sSubKey, "Horizontal");
			int hScrollPos = Globals.StringToLong(sValue);

			Globals.SetScrollPos(Ctrl.Handle, SB_VERT, vScrollPos, true);
			Globals.SetScrollPos(Ctrl.Handle, SB_HORZ, hScrollPos, true);
		 }	
		/// <summary>
		/// Local date at midnight.
		/// </summary>
		public static DateTime Today() { return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day); }
		/// <summary>
		/// Yesterday at midnight, built from today's date.
		/// </summary>
		public static DateTime YesterDay() { return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day).AddDays(-1); }
		/// <summary>
		/// ThisWeek gives this week's Monday; stepping back one day reaches Sunday, and the loop
		/// then walks back to the previous Monday. On a Wednesday the result is nine days earlier.
		/// </summary>
		public static DateTime LastWeek()
		{ 
			DateTime Last = ThisWeek();
			Last = Last.AddDays(-1); // go back last week 
			for (; Last.DayOfWeek != DayOfWeek.Monday; Last = Last.AddDays(-1)) ;
			Last = new DateTime(Last.Year, Last.Month, Last.Day);
			return Last;
		}
		/// <summary>
		/// Walks back from now to the most recent Monday, including today, and drops the time. On a
		/// Monday it returns today, and weeks always start on Monday whatever the culture.
		/// </summary>
		public static DateTime ThisWeek()
	 	{ 
			DateTime Last = DateTime.Now;
			for (; Last.DayOfWeek != DayOfWeek.Monday; Last = Last.AddDays(-1)) ;
			Last = new DateTime(Last.Year, Last.Month, Last.Day);
			return Last;
		}
		/// <summary>
		/// Starting from tomorrow means a Monday returns the following Monday seven days on, and a
		/// Sunday returns tomorrow.
		/// </summary>
		public static DateTime NextWeek()
		 {
			DateTime Last = DateTime.Now;
			Last = Last.AddDays(1);
			for (; Last.DayOfWeek != DayOfWeek.Monday; Last = Last.AddDays(1)) ;
			Last = new DateTime(Last.Year, Last.Month, Last.Day);
			return Last;
		 }
		/// <summary>
		/// Going back 27 days from the first of this month always lands in the previous month,
		/// between day 2 (after a 28-day month) and day 5 (after a 31-day month). The loop then
		/// walks back to that month's first day.
		/// </summary>
		public static DateTime LastMonth()
		{ 
			DateTime Last = ThisMonth();
			Last = Last.AddDays(-27); // go back last month 
			for (; Last.Day != 1; Last = Last.AddDays(-1)) ;
			Last = new DateTime(Last.Year, Last.Month, Last.Day);
			return Last;
		}
		/// <summary>
		/// First day of the current month at midnight.
		/// </summary>
		public static DateTime ThisMonth()
		{ 
			DateTime Last = DateTime.Now;
			for (; Last.Day != 1; Last = Last.AddDays(-1)) ;
			Last = new DateTime(Last.Year, Last.Month, Last.Day);
			return Last;
		}
		/// <summary>
		/// Starting from tomorrow, the loop walks forward to the next first of a month. On the last
		/// day of a month that is tomorrow; on the first it is a full month ahead.
		/// </summary>
		public static DateTime NextMonth()
		 {
			DateTime Last = DateTime.Now;
			Last = Last.AddDays(1);
			for (; Last.Day != 1; Last = Last.AddDays(1)) ;
			Last = new DateTime(Last.Year, Last.Month, Last.Day);
			return Last;
		 }
		/// <summary>
		/// Appends ", " only when sValue already has text, ready for the caller to add the next
		/// item.
		/// </summary>
		public static void CheckAddComma(ref string sValue)
		 {
			if(string.IsNullOrEmpty(sValue) == false)
				sValue = sValue + ", ";
		 }
		/// <summary>
		/// "" plus "a" gives "a", and "a" plus "b" gives "a, b". An empty sAdd still leaves a
		/// trailing ", " after existing text.
		/// </summary>
		public static void AddValueWithComma(ref string sValue, string sAdd)
		 {
			if(string.IsNullOrEmpty(sValue) == false)
				sValue = sValue + ", ";
			sValue = sValue + sAdd;
		 }
		/// <summary>
		/// Removes every trailing '0', then at most one trailing '.' or ','. For example, "2.500"
		/// becomes "2.5", "3.00" becomes "3" and "1,50" becomes "1,5".
		/// </summary>
		public static string TrimTrailingZeros(string sValue)
		 {
			while(sValue.Length > 0 && sValue[sValue.Length-1] == '0')
				sValue = sValue.Substring(0, sValue.Length-1);
			if(sValue.Length > 0 && sValue[sValue.Length-1] == '.')
				sValue = sValue.Substring(0, sValue.Length-1);
			if(sValue.Length > 0 && sValue[sValue.Length-1] == ',')
				sValue = sValue.Substring(0, sValue.Length-1);
			return sValue;
		 }
		/// <summary>
		/// True when the point lies inside any screen's working area.
		/// </summary>
		public static bool IsOnScreen(Point pt)
		 {
			Screen[] screens = Screen.AllScreens;
			foreach(Screen screen in screens)
				 {
					// is the point on this screen?
					if(screen.WorkingArea.Contains(pt))
						return true;
				 }
			 return false;
		}
		/// <summary>
		/// The whole rectangle must fit inside a single screen's working area, so one spanning two
		/// monitors returns false.
		/// </summary>
		public static bool IsOnScreen(Rectangle r)
		 {
			Screen[] screens = Screen.AllScreens;
			foreach(Screen screen in screens)
				 {
					// is the point on this screen?
					if(screen.WorkingArea.Contains(r))
						return true;
				 }
			 return false;
		}
		/// <summary>
		/// True when either the top-left or the bottom-right corner lies in some working area.
		/// Right and Bottom lie one pixel past the form and Contains excludes an area's far edges,
		/// so a form flush with the bottom-right of its area fails that corner.
		/// </summary>
		public static bool IsOnScreen(Form form)
		 {
			Screen[] screens = Screen.AllScreens;
			foreach(Screen screen in screens)
				 {
					// is the point on this screen?
					Point pt1 = new Point(form.Left, form.Top);
					Point pt2 = new Point(form.Right, form.Bottom);
					if(screen.WorkingArea.Contains(pt1))
						return true;
					if(screen.WorkingArea.Contains(pt2))
						return true;
				 }
			 return false;
		}
		/// <summary>
		/// Type.GetType resolves assembly-qualified names and types in the executing assembly or
		/// the core library. Otherwise, the text before the first '.' or ',' is loaded as an
		/// assembly name and the full name is looked up there, so "cysafen.X" is looked up in the
		/// assembly "cysafen". The type needs a public parameterless constructor. Returns null for
		/// empty input or an unresolved type; a failed Assembly.Load throws to the caller.
		/// </summary>
		public static object CreateObjectFromType(string sType)
		 {
			if(string.IsNullOrEmpty(sType) == false)
			 {
				Type type = Type.GetType(sType);
				if(type == null)
				 {
					// the compiled assemblies might not actually be in this executing assembly, so
					// construct a long type name that includes the last assembly
					if (sType.IndexOf('.') > 0)
					 {
						string sAssembly = sType.Split(new char[] { ',', '.' })[0];
						Assembly cysafenAssembly = Assembly.Load(sAssembly);
						if (cysafenAssembly != null)
						 {
							type = cysafenAssembly.GetType(sType);
						 }
					 }
				 }
				if(type != null)
					return Activator.CreateInstance(type);
			 }
			return null;
		 }
		/// <summary>
		/// A missing attribute or null element throws inside the try and is caught, so the result
		/// is "" both for those cases and for an attribute that is really empty.
		/// </summary>
		public static string GetXmlAttributeValue(XElement xmlElement , string sName)
		{
			string sValue = "";

			// try and get the attribute name first
			try
			{
				sValue = xmlElement.Attribute(sName).Value;
			}
			catch (Exception ex) { string msg = ex.Message; }
			return sValue;
		}
		/// <summary>
		/// Only an existing attribute is updated; a missing one is not created, and a null sValue
		/// throws inside the try and is ignored.
		/// </summary>
		public static void SetXmlAttributeValue(XElement xmlElement, string sName, string sValue)
		{
			// if an attribute with this name exists, set it's value to the new value
			try
			{
				XAttribute Attribute = xmlElement.Attribute(sName);
				if (Attribute != null)
					Attribute.Value = sValue;
			}
			catch (Exception ex) { string msg = ex.Message; }
		}
		
		/// <summary>
		/// Returns the first matching element at any depth in document order, not only direct
		/// children. The name converts to an XName with no namespace, so namespaced elements do not
		/// match; null input yields null.
		/// </summary>
		public static XElement FindXElement(XElement xmlParent, string sName)
		{
			try
			{
				return xmlParent.Descendants(sName).FirstOrDefault();
			}
			catch (Exception ex) { string msg = ex.Message; }
			return null;
		}
		/// <summary>
		/// Scans every running process and returns the first with the given id, or null.
		/// </summary>
		public static Process FindProcessById(int id)
		 {
			System.Diagnostics.Process[] Processes = Process.GetProcesses();
			foreach(Process process in Processes)
			 {
				if(process.Id == id)
					return process;
			 }
			return null;
		 }
		/// <summary>
		/// A minimised window is restored before being brought forward, since bringing an iconic
		/// window forward alone leaves it minimised. A process without a main window has a zero
		/// handle.
		/// </summary>
		public static void BringProcessToFront(Process process)
		 {
			if (process == null)
				return;

			IntPtr handle = process.MainWindowHandle;
			if (IsIconic(handle))
			 {
				ShowWindow(handle, SW_RESTORE);
			 }

			SetForegroundWindow(handle);
		 }
		/// <summary>
		/// The message box blocks until dismissed; RestartApp then ends this process, so the call
		/// never returns.
		/// </summary>
		public static void RestartAppWithMessageBox()
		{
			MessageBox.Show("FenmeNex must restart to apply these changes.");
			RestartApp();
		 }
		/// <summary>
		/// The current process id is recorded before restarting. Application.Restart starts a new
		/// instance with the same command line, and Environment.Exit then ends this process at
		/// once, so nothing after the call runs.
		/// </summary>
		public static void RestartApp()
		 {
			Cursor.Current = Cursors.WaitCursor;
			
			var pid = System.Diagnostics.Process.GetCurrentProcess().Id;

			// to prevent multiple restarts....

			// set a flag to indicate that we are in the process of restarting
			// the next program that comes up will recognize this, and delete this flag value
			// allowing further restarts
			SetRegKey(RK_PREFS, RV_RESTARTED, pid);

			Application.Restart();
			Environment.Exit(0);
		 }
		/// <summary>
		/// Shows the message through AutoClosingMessageBox with 3000 as its timeout argument.
		/// Writes 0 over RV_RESTARTED, replacing any process id RestartApp left, and terminates
		/// with exit code 0.
		/// </summary>
		public static void ExitApp(string sMsg)
		 {
			// display the message to the user even if we fail somewhere after here
			if(string.IsNullOrEmpty(sMsg) == false)
			{
				AutoClosingMessageBox.Show(sMsg, null, 3000, MessageBoxButtons.OK, DialogResult.None);
			 }

			Cursor.Current = Cursors.WaitCursor;

			var pid = System.Diagnostics.Process.GetCurrentProcess().Id;

			SetRegKey(RK_PREFS, RV_RESTARTED, 0);
			Environment.Exit(0);
		 }
		/// <summary>
		/// True when GetMethod finds a public instance or static method by that name.
		/// </summary>
		public static bool HasMethod(Object objectToCheck, string methodName)
		 {
			return GetMethod(objectToCheck, methodName) != null;
		 }
  		/// <summary>
  		/// Type.GetMethod by name searches public members only and throws AmbiguousMatchException
  		/// when the name is overloaded; a null object throws on GetType.
  		/// </summary>
  		public static MethodInfo GetMethod(Object objectToCheck, string methodName)
		 {
			var type = objectToCheck.GetType();
			if(type == null)
				return null;
			return type.GetMethod(methodName);
		}
		/// <summary>
		/// The parameters must match the method's signature in count and type. Exceptions thrown
		/// inside the target arrive wrapped in TargetInvocationException, and a missing method
		/// throws a plain Exception naming it.
		/// </summary>
		public static object InvokeMethod(Object objectToCheck, string methodName, object [] parameters)
		 {
			MethodInfo mi = GetMethod(objectToCheck, methodName);
			if(mi == null)
				throw new Exception("Method does not exist: " + methodName);
			return mi.Invoke(objectToCheck, parameters);
		}
		
		/// <summary>
		/// Draws the image into a new 32-bit ARGB bitmap through an identity ColorMatrix whose
		/// alpha scale is opacity. At 0.5, a fully opaque pixel ends at about half alpha. The
		/// caller owns the returned bitmap, and the source image is not disposed.
		/// </summary>
		public static System.Drawing.Image SetImageOpacity(System.Drawing.Image image, float opacity)
			{
				//create a Bitmap the size of the image provided  
				Bitmap bmp = new Bitmap(image.Width, image.Height);
        
				// create a graphic from the Bitmap
				using (Graphics gfx = Graphics.FromImage(bmp))
				 {
            
					// create a color matrix object  
					ColorMatrix matrix = new ColorMatrix();
            
					matrix.Matrix33 = opacity;
            
					// create image attributes  
					ImageAttributes attributes = new ImageAttributes();
            
					// set the color(opacity) of the image  
					attributes.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
            
					// now draw the image  
					gfx.DrawImage(image, new Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
				 }
            
				return bmp;
			}
		public static void SetDoubleBuffered(DataGridView dgv, bool setting)
			{
				// you must change the control's DoubleBuffered to improve performance. The folks at Microsoft seem to have missed this property setting

				Type dgvType = dgv.GetType();
				// DoubleBuffered is protected on Control, so it can only be set from outside
				// through reflection with non-public instance binding.
				PropertyInfo pi = dgvType.GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
				pi.SetValue(dgv, setting, null);
			}
		/// <summary>
		/// Does nothing for a null item, level None, or an empty title and message. Null text
		/// becomes "", and a timeout of 0 or less is passed to StToaster as -1. Any level other
		/// than Error, Warning or Info, including undefined values, is shown as success.
		/// </summary>
		public static void ShowMenuCmdToast(MenuCmdItem MenuCmdItem)
			{
				if (MenuCmdItem == null || MenuCmdItem.ToastLevel == ToastLevel.None)
					return;
        
				if (string.IsNullOrEmpty(MenuCmdItem.ToastMessage) && string.IsNullOrEmpty(MenuCmdItem.ToastTitle))
					return;
        
				var sTitle = MenuCmdItem.ToastTitle ?? "";
				var sMsg = MenuCmdItem.ToastMessage ?? "";
				int ms = MenuCmdItem.ToastTimeoutMs > 0 ? MenuCmdItem.ToastTimeoutMs : -1;
        
				switch (MenuCmdItem.ToastLevel)
				 {
					case ToastLevel.Error:   StToaster.ShowError(sTitle, sMsg, ms); break;
					case ToastLevel.Warning: StToaster.ShowWarning(sTitle, sMsg, ms); break;
					case ToastLevel.Info:    StToaster.ShowInfo(sTitle, sMsg, ms); break;
					default:            StToaster.ShowSuccess(sTitle, sMsg, ms); break;
				 }
			}
		/// <summary>
		/// With no item or no prompt the answer is true, the same as an accepted prompt; otherwise
		/// OpenPrompt decides.
		/// </summary>
		public static bool PromptContextMenu(MenuCmdItem MenuCmdItem)
			{
				if(MenuCmdItem == null) return true;
				if (MenuCmdItem.Prompt == null) return true;
				return OpenPrompt(MenuCmdItem.Prompt);
			}
		/// <summary>
		/// Collect mode shows FormPromptValue with the prompt's title, text, default and multiline
		/// setting. On OK or Yes the entered text is copied back into Prompt and bValueEntered is
		/// set; any other result returns false and leaves Prompt unchanged. Message mode shows a
		/// MessageBox, where OK or Yes passes on to the optional typed double check, run only when
		/// the flag and an expected answer are both set.
		/// </summary>
		public static bool OpenPrompt(cysafen.Prompt Prompt)
			{
				if(Prompt == null)
					return true;

				if(Prompt.bCollectValue)
				 {
					FormPromptValue Form = new FormPromptValue();
					Form.Text = Prompt.sTitle;
					Form.sPrompt = Prompt.sPrompt;
					Form.sValue = Prompt.sValue;
					Form.bMultiline = Prompt.bMultiline;
					DialogResult drClick = Form.ShowDialog();
					if(drClick == DialogResult.Yes || drClick == DialogResult.OK)
					 {
						Prompt.sValue = Form.sValue;
						Prompt.bValueEntered = true;
						return true;
					 }
					return false;
				 }
				else
				 {
					// MbButtons is cast to MessageBoxButtons, so its number must match a value of
					// that enum.
					DialogResult drClick = MessageBox.Show(Prompt.sPrompt, Prompt.sTitle, (MessageBoxButtons)Prompt.MbButtons, Prompt.MbIcon);
					// bCancelOperation overrides whatever the user clicked, so such a box only
					// informs and the method returns false.
					if(Prompt.bCancelOperation)
						drClick = DialogResult.Cancel;
					if(drClick == DialogResult.Yes || drClick == DialogResult.OK)
					 {
						if(Prompt.bDoubleVerifyWithAnswer && !string.IsNullOrEmpty(Prompt.sDoubleVerifyAnswer))
						 {
							if(PromptDoubleVerifyDelete(Prompt.sTitle, cysafen.Prompt.sDoubleVerifyPROMPT, Prompt.sDoubleVerifyAnswer) == false)
								return false;
						 }
						return true;
					 }
					return false;
				 }
			}
		/// <summary>
		/// FormStopDeleteRecord must return Yes first. If it sets
		/// bExpediteDeleteWithoutConfirmation, the typed check is skipped. Otherwise the typed text
		/// must equal sDoubleVerifyAnswer exactly (same case, no trimming); a mismatch shows both
		/// values, and a cancel shows a notice, both returning false.
		/// </summary>
		public static bool PromptDoubleVerifyDelete(string sTitle, string sPrompt, string sDoubleVerifyAnswer)
			{
				FormStopDeleteRecord FormStopDeleteRecord = new FormStopDeleteRecord();
				DialogResult drClick1 = FormStopDeleteRecord.ShowDialog();
				if (drClick1 != DialogResult.Yes)
					return false;

				if (FormStopDeleteRecord.bExpediteDeleteWithoutConfirmation)
					return true;

				FormPromptValue Form = new FormPromptValue();
				Form.Text = sTitle;
				Form.sPrompt = sPrompt;
				Form.sValue = "";
				DialogResult drClick = Form.ShowDialog();
				if(drClick == DialogResult.Yes || drClick == DialogResult.OK)
				 {
					if(Form.sValue == sDoubleVerifyAnswer)
						return true;

					MessageBox.Show("Value incorrect\r\n\r\n'" + Form.sValue + "' is not equal to '" + sDoubleVerifyAnswer + "'\r\n\r\nOperation canceled!");
					return false;
				 }
				MessageBox.Show("Operation canceled!");
				return false;
			}
		/// <summary>
		/// Same typed-answer check as the second step of PromptDoubleVerifyDelete, without the
		/// first dialog.
		/// </summary>
		public static bool PromptForExpectedValue(string sTitle, string sPrompt, string sVerifyAnswer)
			{
				FormPromptValue Form = new FormPromptValue();
				Form.Text = sTitle;
				Form.sPrompt = sPrompt;
				Form.sValue = "";
				DialogResult drClick = Form.ShowDialog();
				if(drClick == DialogResult.Yes || drClick == DialogResult.OK)
				 {
					if(Form.sValue == sVerifyAnswer)
						return true;

					MessageBox.Show("Value incorrect\r\n\r\n'" + Form.sValue + "' is not equal to '" + sVerifyAnswer + "'\r\n\r\nOperation canceled!");
					return false;
				 }

				MessageBox.Show("Operation canceled!");
				return false;
			}
		/// <summary>
		/// Follows ActiveControl down through nested containers such as forms, user controls and
		/// split containers to the innermost focused control. A non-container input is returned as
		/// is, and a container with no active control yields null.
		/// </summary>
		public static System.Windows.Forms.Control FindFocusedControl(System.Windows.Forms.Control control)
			 {
				var container = control as System.Windows.Forms.IContainerControl;
				while (container != null)
				 {
					control = container.ActiveControl;
					container = control as System.Windows.Forms.IContainerControl;
				 }
				return control;
			 }
		/// <summary>
		/// Checks each child in Controls order before descending into it, so the first match
		/// depth-first wins. With bSearchChildren false only direct children are examined; null
		/// input returns null.
		/// </summary>
		public static SearchUserControl FindSearchControl(Control FindInControl, bool bSearchChildren)
			 {
				if(FindInControl == null)
					return null;

				foreach(Control Ctrl in FindInControl.Controls)
				 {
					SearchUserControl SearchControl = Ctrl as SearchUserControl;
					if(SearchControl != null)
						return SearchControl;

					if(bSearchChildren)
					 {
						SearchControl = FindSearchControl(Ctrl, bSearchChildren);
						if(SearchControl != null)
							return SearchControl;
					 }
				 }

				return null;
			 }
		/// <summary>
		/// Nothing is added for a null parent or handler, or when a SearchUserControl is already a
		/// direct child. Only direct children are checked, so one nested deeper does not block a
		/// new one. bAllowSendToBack decides whether the new control goes to the back or the front
		/// of the parent's z-order.
		/// </summary>
		public static void AddSearchControlToForm(Control NewParent, 
												  bool bAllowSendToBack, 
												  int nTempHighlightMilliseconds,
												  SearchUserControl.SearchTextEventHandler SearchTextChangedHandler)
			{
				if(NewParent == null)
					return;

				if(SearchTextChangedHandler == null)
					 return;

				// already exists
				if(FindSearchControl(NewParent, false) != null)
					return;

				SearchUserControl Search = new SearchUserControl();
				Search.SearchTextChanged += SearchTextChangedHandler;
				Search.bAllowSendToBack = bAllowSendToBack;
				Search.nTempHighlightMilliseconds = nTempHighlightMilliseconds;
				NewParent.Controls.Add(Search);
				if(bAllowSendToBack)
					Search.SendToBack();
				else
					Search.BringToFront();
			}
		/// <summary>
		/// Only direct children are searched, and the first exact, case-sensitive Name match is
		/// returned, or null.
		/// </summary>
		public static Control FindControl(Control.ControlCollection Controls, string sName)
			{
				foreach (Control Control in Controls)
				 {
 					if (Control.Name == sName)
						 {
							return Control;
						 }
				 }
				return null;
			}
		/// <summary>
		/// Built-in image names get an explanatory message. An existing file or folder is handed to
		/// Process.Start. Anything else is treated as an attachment id: an image attachment is
		/// shown in a viewer, other attachments go to OpenUploadedAttachmentFile, and a false
		/// result from that shows the not-found message. Any exception shows its message together
		/// with the path.
		/// </summary>
		public static void ViewFile(string sPathname)
			{
				try
				 {
					if (sPathname.StartsWith(Images.IMAGEPREFIX) == true)
					{
						MessageBox.Show("This image is built into the FenmeNex program. It is not a file, and cannot be displayed like a normal image.\r\n\r\n" + sPathname);
						return;
					 }

					if (System.IO.File.Exists(sPathname))
						System.Diagnostics.Process.Start(sPathname);
					else if (System.IO.Directory.Exists(sPathname))
					 {
						// open the explorer to this folder
						System.Diagnostics.Process.Start(sPathname);
					 }
					else
					 {
						AttachmentSet Attachment = new AttachmentSet(Program.GlobalVars);
						System.Drawing.Image Img = Attachment.GetAttachmentImage(sPathname);
						if (Img != null)
						 {
							// The attachment's name is read only after QueryById has loaded the
							// same id.
							Attachment.QueryById(sPathname);
							ShowImage(Img, Attachment.GetName());
						 }
						else if (!OpenUploadedAttachmentFile(Attachment, sPathname))
						{
							MessageBox.Show("This file does not exist, or you do not have access to it.\r\n\r\n" + sPathname);
						}
					 }
				 }
				catch(Exception e)
				 {
					MessageBox.Show(e.Message + "\r\n\r\n" + sPathname);
				 }
			}

		/// <summary>
		/// Null bytes return false so ViewFile reports the item as missing. The original file name
		/// has invalid characters replaced with '_' and falls back to "attachment" when blank, and
		/// the file goes into its own temp subfolder named by the attachment id. A failed write or
		/// launch falls back to a preview image or a message; both return true so ViewFile shows
		/// nothing more.
		/// </summary>
		private static bool OpenUploadedAttachmentFile(AttachmentSet AttachmentSet, string sAttachment)
			{
				string sOriginalFilename;
				byte[] FileBytes = AttachmentSet.GetAttachmentFileBytes(sAttachment, out sOriginalFilename);
				if(FileBytes == null)
					return false;

				foreach(char c in System.IO.Path.GetInvalidFileNameChars())
					sOriginalFilename = sOriginalFilename.Replace(c, '_');
				if(string.IsNullOrWhiteSpace(sOriginalFilename))
					sOriginalFilename = "attachment";

				// The per-attachment subfolder keeps attachments with the same file name apart,
				// and WriteAllBytes overwrites an earlier copy.
				string sOpenDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "FenmeNex attachments", sAttachment);
				string sTempFilePath = System.IO.Path.Combine(sOpenDir, sOriginalFilename);

				try
				 {
					System.IO.Directory.CreateDirectory(sOpenDir);
					System.IO.File.WriteAllBytes(sTempFilePath, FileBytes);
					System.Diagnostics.Process.Start(sTempFilePath);
					return true;
				 }
				catch(Exception e)
				{
					string sMsg = e.Message;
				 }
				 
				System.Drawing.Image Preview = AttachmentSet.GetAttachmentPreviewImage(sAttachment, ATTACHMENT_VIEW_PREVIEW_HEIGHT, out bool viaInvoicePdf);
				if (Preview == null)
				{
					MessageBox.Show("There is no program on this computer to open this attachment.\r\n\r\n" + sOriginalFilename);
					return true;
				 }
				ShowImage(Preview, sOriginalFilename);
				return true;
			}
		/// <summary>
		/// Opens a modal 700×500 centred window showing the image as a zoomed background, so its
		/// aspect ratio is kept. A null or empty name becomes "Image".
		/// </summary>
		public static void ShowImage(Image Image, string sImageName)
			{
				if (string.IsNullOrEmpty(sImageName))
					sImageName = "Image";

				Form f = new Form();
				f.StartPosition = FormStartPosition.CenterScreen;
				f.Size = new Size(700, 500);
				f.Text = sImageName;
                ConfigurableQualityPictureBox pb = new ConfigurableQualityPictureBox();
                pb.BackgroundImage = Image;
                pb.BackgroundImageLayout = ImageLayout.Zoom;
				f.Controls.Add(pb);
				pb.Dock = DockStyle.Fill;

				// A zero-sized, non-tabbable button set as CancelButton lets Escape close the
				// window without a visible button.
				Button btnHidden = new Button();
				btnHidden.Size = new Size(0, 0);
				btnHidden.TabStop = false;
				f.Controls.Add(btnHidden);
				f.CancelButton = btnHidden;

				f.ShowDialog();
			}
		/// <summary>
		/// Uri accepts absolute paths and file URIs; a relative path makes it throw
		/// UriFormatException. GetFullPath resolves ".." segments, trailing separators are trimmed
		/// and the result is upper-cased, so "c:\Data\..\Temp\" becomes "C:\TEMP" and a drive root
		/// "C:\" becomes "C:".
		/// </summary>
		public static string NormalizePath(string path)
			{
				return System.IO.Path.GetFullPath(new Uri(path).LocalPath)
								   .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
								   .ToUpperInvariant();
			}
		/// <summary>
		/// Compares the normalised forms, so the test ignores case, "..", trailing separators and
		/// file-URI form.
		/// </summary>
		public static bool SamePaths(string path1, string path2)
			{
				return NormalizePath(path1) == NormalizePath(path2);
			}
		/// <summary>
		/// Starts in the user's Documents folder with a single selection. Returns OK with the
		/// chosen path; any other result gives Cancel and an empty path.
		/// </summary>
		public static DialogResult FileOpenChooseFileDsn(out string sPathname)
			 {
				sPathname = "";

				string sPersonalDocsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
				OpenFileDialog saveFileDialog1 = new OpenFileDialog();

				saveFileDialog1.Filter = "DSN Files (*.dsn)|*.dsn|All Files (*.*)|*.*";
				saveFileDialog1.InitialDirectory = sPersonalDocsFolder;
				saveFileDialog1.Multiselect = false;

				if (saveFileDialog1.ShowDialog() == DialogResult.OK)
				 {
					sPathname = saveFileDialog1.FileName;
					return DialogResult.OK;
				 }

				return DialogResult.Cancel;
			 }
		/// <summary>
		/// Save counterpart with the same folder, filter and return rules.
		/// </summary>
		public static DialogResult FileSaveChooseFileDsn(out string sPathname)
			 {
				sPathname = "";

				string sPersonalDocsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
				SaveFileDialog saveFileDialog1 = new SaveFileDialog();

				saveFileDialog1.Filter = "DSN Files (*.dsn)|*.dsn|All Files (*.*)|*.*";
				saveFileDialog1.InitialDirectory = sPersonalDocsFolder;

				if (saveFileDialog1.ShowDialog() == DialogResult.OK)
				 {
					sPathname = saveFileDialog1.FileName;
					return DialogResult.OK;
				 }

				return DialogResult.Cancel;
			 }

		/// <summary>
		/// Same return rules as the other save dialogs, starting in the caller's folder with report
		/// files listed first.
		/// </summary>
		public static DialogResult FileSaveChooseReportRpx(string sInitialDirectory, out string sPathname)
			 {
				sPathname = "";
				SaveFileDialog saveFileDialog1 = new SaveFileDialog();

				saveFileDialog1.Filter = "Report Files (*.rpx)|*.rpx|All Files (*.*)|*.*";
				saveFileDialog1.InitialDirectory = sInitialDirectory;

				if (saveFileDialog1.ShowDialog() == DialogResult.OK)
				 {
					sPathname = saveFileDialog1.FileName;
					return DialogResult.OK;
				 }

				return DialogResult.Cancel;
			 }
		 
		/// <summary>
		/// Three-letter codes declared as static fields rather than constants, so they can be
		/// reassigned at run time and cannot be used where a compile-time constant is required.
		/// </summary>
		public static string UF_IN_FILTERUSER = "INU";
		public static string UF_IN_FILTERTASK = "INT";
		public static string UF_AUDIT_TRAILS = "ADT";
		public static string UF_SUBMIT_LOCK = "SLK";
		public static string UF_CLEAR_COOKIES = "CLC";
		public static string UF_HIDE_PT_BYDATE = "PTD";
		public static string UF_SAVE_TL_HISTORY = "TLH";

		/// <summary>
		/// Each arrow ends with two spaces, so prepending one to a label leaves a gap before the
		/// text.
		/// </summary>
		public static string GlobalDownArrow = 	"▼  ";
		public static string GlobalUpArrow = 	"▲  ";

		/// <summary>
		/// sFilter must already be valid "label|pattern" pairs, because an "All files" pair is
		/// appended after it. Starts in the Documents folder, returning OK with the path or Cancel
		/// with an empty path.
		/// </summary>
		public static DialogResult FileOpenChooseImportFileWithFilter(out string sPathname, string sFilter)
		{
			sPathname = "";

			string desktopForder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

			OpenFileDialog saveFileDialog1 = new OpenFileDialog();

			saveFileDialog1.Filter = sFilter;
			saveFileDialog1.Filter += "|All files|*.*";

			saveFileDialog1.InitialDirectory = desktopForder;
			saveFileDialog1.Multiselect = false;

			if (saveFileDialog1.ShowDialog() == DialogResult.OK)
			{
				sPathname = saveFileDialog1.FileName;
				return DialogResult.OK;
			}

			return DialogResult.Cancel;
		}

		/// <summary>
		/// All six labelled entries match the same *.csv files, and FilterIndex is never read, so
		/// the label the user picks does not reach the caller; only the path does.
		/// </summary>
		public static DialogResult FileOpenChooseImportFileWithDefaultFilters(out string sPathname)
			 {
				sPathname = "";

				string desktopForder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

				OpenFileDialog saveFileDialog1 = new OpenFileDialog();

				saveFileDialog1.Filter = "Time logs|";
				saveFileDialog1.Filter += "*.csv;";
				saveFileDialog1.Filter += "|Expenses|";
				saveFileDialog1.Filter += "*.csv;";
				saveFileDialog1.Filter += "|Project Tasks|";
				saveFileDialog1.Filter += "*.csv;";
				saveFileDialog1.Filter += "|Projects|";
				saveFileDialog1.Filter += "*.csv;";
				saveFileDialog1.Filter += "|Users|";
				saveFileDialog1.Filter += "*.csv;";
				saveFileDialog1.Filter += "|Inventory|";
				saveFileDialog1.Filter += "*.csv;";
				saveFileDialog1.Filter += "|All files|*.*";

				saveFileDialog1.InitialDirectory = desktopForder;
				saveFileDialog1.Multiselect = false;

				if (saveFileDialog1.ShowDialog() == DialogResult.OK)
				 {
					sPathname = saveFileDialog1.FileName;
					return DialogResult.OK;
				 }

				return DialogResult.Cancel;
			 }
		/// <summary>
		/// Starts in the export directory with the filter that matches the initial file name's
		/// extension preselected. On OK, sFilterType is the chosen filter's label, the
		/// even-numbered entry of the split list; FilterIndex 5 maps to entry 8, "Text Files
		/// (*.txt)". The label follows the selected filter, not the extension the user typed.
		/// </summary>
		public static DialogResult FileSaveChooseExportFile(string sInitialFilename, out string sPathname, out string sFilterType)
			 {
				sPathname = "";
				sFilterType = "";

				string sDocsExportDir = cysafen.Globals.GetUserDocumentsExportDirectory();

				SaveFileDialog saveFileDialog1 = new SaveFileDialog();

				saveFileDialog1.Filter = "Excel Files (*.xlsx)|*.xlsx";
				saveFileDialog1.Filter += "|Excel CSV (*.csv)|*.csv";
				saveFileDialog1.Filter += "|Word Files (*.docx)|*.docx";
				saveFileDialog1.Filter += "|HTML Files (*.html)|*.html";
				saveFileDialog1.Filter += "|Text Files (*.txt)|*.txt";
				saveFileDialog1.Filter += "|QuickBooks IIF Files (*.iif)|*.iif";
				saveFileDialog1.Filter += "|MS Project XML Files (*.xml)|*.xml";
				saveFileDialog1.Filter += "|All files (*.*)|*.*";

				saveFileDialog1.InitialDirectory = sDocsExportDir;
				saveFileDialog1.FileName = sInitialFilename;
				saveFileDialog1.DefaultExt = System.IO.Path.GetExtension(sInitialFilename);
				saveFileDialog1.FilterIndex = FilenameToFilterIndex(sInitialFilename, saveFileDialog1.Filter);
				
				if (saveFileDialog1.ShowDialog() == DialogResult.OK)
				 {
					sPathname = saveFileDialog1.FileName;
					string[] asFilters = saveFileDialog1.Filter.Split('|');
					sFilterType = asFilters[(saveFileDialog1.FilterIndex - 1) * 2];
					return DialogResult.OK;
				 }

				return DialogResult.Cancel;
			}

		/// <summary>
		/// Same pattern as the other open dialogs, limited to .iif files plus all files.
		/// </summary>
		public static DialogResult FileOpenChooseQuickBooksIifFile(out string sPathname)
			 {
				sPathname = "";

				string desktopForder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

				OpenFileDialog saveFileDialog1 = new OpenFileDialog();

				saveFileDialog1.Filter = "QuickBooks Files (*.iif)|*.iif|All Files (*.*)|*.*";
				saveFileDialog1.InitialDirectory = desktopForder;
				saveFileDialog1.Multiselect = false;

				if (saveFileDialog1.ShowDialog() == DialogResult.OK)
				 {
					sPathname = saveFileDialog1.FileName;
					return DialogResult.OK;
				 }

				return DialogResult.Cancel;
			 }

		/// <summary>
		/// The filter string alternates label and pattern, so only even entries (labels) are
		/// searched for the extension as a substring, and the 1-based count matches
		/// FileDialog.FilterIndex. In the export list ".txt" first appears in entry 8 and gives 5.
		/// ".htm" also matches the html label, and a file without an extension matches the first
		/// entry; no match gives 1.
		/// </summary>
		public static int FilenameToFilterIndex(string sFilename, string sFileDialogFilters)
			 {
				string[] asFilters = sFileDialogFilters.Split('|');

				string sExt = System.IO.Path.GetExtension(sFilename);
				int n = 1;
				for (int idx = 0; idx < asFilters.Length; idx += 2)
				 {
					if (asFilters[idx].IndexOf(sExt) >= 0)
					 {
						return n;
					 }
					n++;
				 }

				return 1;
			 }

		/// <summary>
		/// Adds four quarter arcs, each on a square one diameter wide placed in a corner, clockwise
		/// from the top-left. GDI+ angles run clockwise from the x-axis, so 180–270 is the top-left
		/// corner, and the straight edges come from the implicit lines between arcs. For bounds (0,
		/// 0, 100, 50) and radius 10, the 20×20 squares sit at (0, 0), (80, 0), (80, 30) and (0,
		/// 30). A radius of 0 gives a plain rectangle.
		/// </summary>
		public static GraphicsPath RoundedRect(Rectangle bounds, int radius)
		{
			int diameter = radius * 2;
			Size size = new Size(diameter, diameter);
			Rectangle arc = new Rectangle(bounds.Location, size);
			GraphicsPath path = new GraphicsPath();

			if (radius == 0)
			{
				path.AddRectangle(bounds);
				return path;
			}

			// top left arc  
			path.AddArc(arc, 180, 90);

			// top right arc  
			arc.X = bounds.Right - diameter;
			path.AddArc(arc, 270, 90);

			// bottom right arc  
			arc.Y = bounds.Bottom - diameter;
			path.AddArc(arc, 0, 90);

			// bottom left arc 
			arc.X = bounds.Left;
			path.AddArc(arc, 90, 90);

			path.CloseFigure();
			return path;
		}

		/// <summary>
		/// Floating-point version of the same path, for sub-pixel bounds.
		/// </summary>
		public static GraphicsPath RoundedRect(RectangleF bounds, float radius)
			 {
				float diameter = radius * 2;
				SizeF size = new SizeF(diameter, diameter);
				RectangleF arc = new RectangleF(bounds.Location, size);
				GraphicsPath path = new GraphicsPath();

				if (radius == 0f)
				 {
					path.AddRectangle(bounds);
					return path;
				 }

				// top left arc  
				path.AddArc(arc, 180, 90);

				// top right arc  
				arc.X = bounds.Right - diameter;
				path.AddArc(arc, 270, 90);

				// bottom right arc  
				arc.Y = bounds.Bottom - diameter;
				path.AddArc(arc, 0, 90);

				// bottom left arc 
				arc.X = bounds.Left;
				path.AddArc(arc, 90, 90);

				path.CloseFigure();
				return path;
			 }

		/// <summary>
		/// The temporary path is disposed once drawn; the pen stays owned by the caller.
		/// </summary>
		public static void DrawRoundedRectangle(Graphics graphics, Pen pen, Rectangle bounds, int cornerRadius)
		 {
			if (graphics == null)
				throw new ArgumentNullException("graphics");
			if (pen == null)
				throw new ArgumentNullException("pen");


			using (GraphicsPath path = RoundedRect(bounds, cornerRadius))
			 {
				graphics.DrawPath(pen, path);
			 }
		 }
		/// <summary>
		/// Same as DrawRoundedRectangle but fills the path with the caller's brush.
		/// </summary>
		public static void FillRoundedRectangle(Graphics graphics, Brush brush, Rectangle bounds, int cornerRadius)
		 {
			if (graphics == null)
				throw new ArgumentNullException("graphics");
			if (brush == null)
				throw new ArgumentNullException("brush");

			using (GraphicsPath path = RoundedRect(bounds, cornerRadius))
			 {
				graphics.FillPath(brush, path);
			 }
		 }
		public static void DrawRoundedRectangle(Graphics graphics, Pen pen, RectangleF bounds, float cornerRadius)
			 {
				if (graphics == null)
					throw new ArgumentNullException("graphics");
				if (pen == null)
					throw new ArgumentNullException("pen");

				using (GraphicsPath path = RoundedRect(bounds, cornerRadius))
				 {
					graphics.DrawPath(pen, path);
				 }
			 }
		public static void FillRoundedRectangle(Graphics graphics, Brush brush, RectangleF bounds, float cornerRadius)
			 {
				if (graphics == null)
					throw new ArgumentNullException("graphics");
				if (brush == null)
					throw new ArgumentNullException("brush");

				using (GraphicsPath path = RoundedRect(bounds, cornerRadius))
				 {
					graphics.FillPath(brush, path);
				 }
			 }
		/// <summary>
		/// Climbs from the selected item to the grid's root, so nothing happens when no item is
		/// selected. Compares trimmed top-level category labels with groupName exactly, case
		/// included, and changes only the first match.
		/// </summary>
		public static void ExpandPropertyGridGroup(PropertyGrid propertyGrid, string groupName, bool bExpand)
			 {
				GridItem root = propertyGrid.SelectedGridItem;
				while (root != null && root.Parent != null)
					root = root.Parent;

				if (root != null)
				 {
					foreach (GridItem child in root.GridItems)
					 {
						if (child.GridItemType == GridItemType.Category && child.Label.Trim() == groupName)
						{
							child.Expanded = bExpand;
							break;
						}
					 }
				 }
			 }

		/// <summary>
		/// Counts categories in display order: the first nDoNotCollapseGroups keep their current
		/// state and the rest are collapsed. With five categories and 2, the third to fifth
		/// collapse; 0 or less collapses all.
		/// </summary>
		public static void CollapseEndingPropertyGridGroups(PropertyGrid propertyGrid, int nDoNotCollapseGroups)
			 {
				int nCount = 0;
				GridItem root = propertyGrid.SelectedGridItem;
				while (root != null && root.Parent != null)
					root = root.Parent;

				if (root != null)
				 {
					foreach (GridItem child in root.GridItems)
					 {
						if (child.GridItemType == GridItemType.Category)
						 {
							nCount++;
							if (nCount > nDoNotCollapseGroups)
								child.Expanded = false;
						 }
					 }
				 }
			 }

		/// <summary>
		/// Comma-joined trimmed labels of collapsed top-level categories, in the format
		/// CollapsePropertyGridGroups reads back.
		/// </summary>
		public static string GetCollapsedGroupsFromPropertyGrid(PropertyGrid propertyGrid)
			 {
				string sGroups = "";
				GridItem root = propertyGrid.SelectedGridItem;
				while (root != null && root.Parent != null)
					root = root.Parent;

				if (root != null)
				 {
					foreach (GridItem child in root.GridItems)
					 {
						if (child.GridItemType == GridItemType.Category && !child.Expanded)
						 {
							if (!string.IsNullOrEmpty(sGroups))
								sGroups += ",";
							sGroups += child.Label.Trim();
						 }
					 }
				 }
				return sGroups;
			 }

		/// <summary>
		/// Each name is passed on untrimmed and compared with trimmed labels, so the list must not
		/// have spaces after its commas; GetCollapsedGroupsFromPropertyGrid never adds them.
		/// </summary>
		public static void CollapsePropertyGridGroups(PropertyGrid propertyGrid, string sCollapsedGroupNames)
			{
				if (string.IsNullOrEmpty(sCollapsedGroupNames))
					return;

				string[] asGroups = sCollapsedGroupNames.Split(',');
				if (asGroups == null || asGroups.Length == 0)
					return;

				foreach (string sGroup in asGroups)
				 {
					ExpandPropertyGridGroup(propertyGrid, sGroup, false);
				 }
			 }

		/// <summary>
		/// Searches from the grid's root depth-first through categories and nested properties. It
		/// matches the property's code Name, not its display label, and returns null when nothing
		/// is selected or found.
		/// </summary>
		public static GridItem FindPropertyGridItemByName(PropertyGrid propertyGrid, string sPropertyName)
			 {
				// Start with the current selected item (or the root)
				GridItem root = propertyGrid.SelectedGridItem;
				while (root != null && root.Parent != null)
					root = root.Parent;

				// Search recursively from the root
				return SearchGridItems(root, sPropertyName);
			 }

		/// <summary>
		/// Pre-order recursion. Category items carry no PropertyDescriptor, so they are only passed
		/// through, and the first matching descendant is returned.
		/// </summary>
		public static GridItem SearchGridItems(GridItem root, string sPropertyName)
			 {
				if (root == null) return null;

				// Check if this node matches the property name
				if (root.PropertyDescriptor != null && root.PropertyDescriptor.Name == sPropertyName)
					return root;

				// Otherwise search children
				foreach (GridItem child in root.GridItems)
				 {
					GridItem found = SearchGridItems(child, sPropertyName);
					if (found != null)
						return found;
				 }

				// Not found in this branch
				return null;
			 }

		}
	}
