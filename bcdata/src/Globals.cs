/*
 * Gathers program-wide helpers: lenient conversions of typed or stored text into dates, numbers
 * and booleans, a SQL date literal builder, ArrayList helpers, per-user registry reads and writes
 * under a fixed base key, a text decoder, and numeric and string codes. The converters share
 * TRIMCHARS, which strips letters and symbols from both ends of a value before parsing. They turn
 * parse failures into default values instead of exceptions. The registry helpers all prefix
 * REG_BASE and upper-case the value name, so values written by SetRegKey are read back by
 * GetRegKey under the same name. ComboBoxItem pairs display text with a value, and Str holds the
 * user-facing message text.
 */
using System;
using System.Drawing;
using System.Collections;
using Microsoft.Win32;

namespace bcdata
{
   internal class Globals
	{

		/// <summary>
		/// Holds letters and symbols but no digits, '.', ',', '-' or spaces, so trimming with it
		/// leaves the numeric core along with any minus sign and separators.
		/// </summary>
		const string TRIMCHARS = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$€£¥%^&*()_+=~`<>?/:;\"'{[}]|\\";

		/// <summary>
		/// Parses with Convert.ToDateTime under the current culture. Null, empty or unparsable text
		/// gives false, and so does any year before 1970, even when the date parses.
		/// </summary>
		public static bool IsValidDate(string sDate)
		{
			if (sDate == null || sDate.Length == 0)
				return false;

			try
			{ 
				if (System.Convert.ToDateTime(sDate).Year < 1970)
					return false;
			}
			catch (System.Exception)
			{
				return false;
			}

		   return true;
		}

		/// <summary>
		/// Round-trips the date through its current-culture short date text, so the time of day is
		/// dropped. The string overload then does the formatting and the 1970 check.
		/// </summary>
		public static string BuildSQLQueryDateString(DateTime Date)
		{
			return (BuildSQLQueryDateString(Date.ToShortDateString() ));
		}
		/// <summary>
		/// Turns a parsable date into a quoted SQL literal with zero-padded month and day, e.g. 5
		/// March 2021 becomes '2021-03-05'. Null gives an empty string. Text that fails
		/// IsValidDate, including pre-1970 dates, comes back unchanged and unquoted.
		/// </summary>
		public static string BuildSQLQueryDateString(string sDate)
		{
		   if (sDate == null)
			  return "";

		   if (!IsValidDate(sDate))
			  return sDate;

		   System.DateTime time = Convert.ToDateTime(sDate);

		   sDate = "'" + time.Year.ToString() + "-" +
					  time.Month.ToString ("d2") + "-" + 
					  time.Day.ToString ("d2") + "'";
		   return sDate;
		}

		/// <summary>
		/// Parses with a fresh NumberFormatInfo, whose separators start as '.' and ',' and are
		/// replaced by lpDec and lpThou when those are non-empty, so the result does not follow the
		/// current culture. On success it sets dValue and returns true. Null input, text that trims
		/// to nothing, or a parse error returns false and leaves dValue as passed.
		/// </summary>
		public static bool StringToDouble(string sValue, ref double dValue, string lpDec , string lpThou )
		{
		   try
		   {
		      // Removes an HTML-encoded pound sign first, as trimming would leave its digits.
		      sValue = sValue.Replace  ("&#163;","");
		      sValue = sValue.Trim (TRIMCHARS.ToCharArray() );
			  sValue = sValue.TrimEnd (TRIMCHARS.ToCharArray() );
			  if (sValue.Length > 0)
			  {
				System.Globalization.NumberFormatInfo numberFormatInfo =
				new System.Globalization.NumberFormatInfo();
				if (lpDec != null && lpDec.Length > 0)
					numberFormatInfo.NumberDecimalSeparator = lpDec;
				if (lpThou != null && lpThou.Length > 0)
					numberFormatInfo.NumberGroupSeparator = lpThou;

			    // With lpDec "," and lpThou ".", "£1.234,50" trims to "1.234,50" and parses as
			    // 1234.5.
			    dValue = System.Convert.ToDouble(sValue, numberFormatInfo);
				return true;
			  }
		   }
		   catch(System.Exception ) 
		   {
		   }
		   return false;
		}

		/// <summary>
		/// Works like the overload above, but parses with the current culture and returns 0 for
		/// null, empty-after-trim or unparsable input, so a real zero and a failure look the same.
		/// </summary>
		public static double StringToDouble (string sValue)
		{
			double dValue = 0;
		  	try
		  	{
			      sValue = sValue.Replace  ("&#163;","");
		          sValue = sValue.Trim (TRIMCHARS.ToCharArray() );
			      sValue = sValue.TrimEnd (TRIMCHARS.ToCharArray() );
			      if (sValue.Length > 0)
					dValue = System.Convert.ToDouble(sValue);
		   		}
 		  		catch(System.Exception ) 
		  		{
		  		}
		  	return dValue;
		}

		/// <summary>
		/// Null gives 0; any other object is converted through its ToString text.
		/// </summary>
		public static int StringToLong (object Value)
		{
			if (Value == null)
				return 0;
			return StringToLong(Value.ToString ());
		}

		/// <summary>
		/// Strips trailing dots both before and after the symbol trim, so "£12.!" trims to "12."
		/// and then to 12. Fractional text such as "12.5" gives 0, as Convert.ToInt32 rejects
		/// decimals and the exception is swallowed. Values beyond the int range, null and empty
		/// input also give 0.
		/// </summary>
		public static int StringToLong (string sValue)
		{
		  	if (sValue == null || sValue.Length == 0)
				return 0;

		  	int nValue = 0;
		  	try
		  	{
			      sValue = sValue.TrimEnd (new char[] {'.'});
			      sValue = sValue.Replace  ("&#163;","");
			      sValue = sValue.Trim (TRIMCHARS.ToCharArray() );
			      sValue = sValue.TrimEnd (TRIMCHARS.ToCharArray() );
			      sValue = sValue.TrimEnd (new char[] {'.'});

			      if (sValue.Length > 0)
					nValue = System.Convert.ToInt32(sValue);
		   		}
 		  		catch(System.Exception ) 
		  		{
		  		}
		  		return nValue;
		} 

		/// <summary>
		/// "1", "true" and "yes" in any case are true. Other text is true only when StringToDouble
		/// reads it as above zero, so "2.5" is true while "0", "-3", "no" and "false" are false,
		/// the last two because trimming leaves nothing.
		/// </summary>
		public static bool StringToBool (string sValue)
		{
			if (sValue == null || sValue.Length == 0)
				return false;
		
			if (sValue == "1")
				return true;
			if (sValue.ToLower() == "true")
				return true;
			if (sValue.ToLower() == "yes")
				return true;

			if (StringToDouble(sValue)> 0)
				return true;
			return false;
		}

		/// <summary>
		/// Falls back to the current time for null, empty, unparsable or pre-1970 text, so callers
		/// cannot tell a default from a parsed value.
		/// </summary>
		public static System.DateTime StringToDateTime (string sValue)
		{
		  	if (sValue == null || sValue.Length == 0)
				return System.DateTime.Now;

			if (IsValidDate(sValue))
		  		return System.Convert.ToDateTime(sValue);

			return System.DateTime.Now;
		} 


		/// <summary>
		/// Returns the index of the first entry equal to sValue ignoring case, or -1 when the list
		/// is null or has no match. Each entry is cast to string, so the list is expected to hold
		/// only strings.
		/// </summary>
		public static int StringInArray (ArrayList List, string sValue) 
		{
			if (List == null)
				return -1;

			int n = List.Count;
			for (int i = 0; i < n; i++)
			{
				if (String.Compare((string)List[i],sValue, true) == 0)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Joins the items' text with sSep, adding the separator only once the output is non-empty.
		/// So with "," the list ["", "a", "b"] gives "a,b" rather than ",a,b".
		/// </summary>
		public static string ArrayToString (ArrayList List, string sSep) 
		{
			string sString = "";

			int n = List.Count;
			for (int i = 0; i < n; i++)
			{
				if (sString.Length > 0)
					sString += sSep;
				sString += List[i];
			}
			return sString;
		}

		// Appends an item to a list shown one item a line.
		public static string AddToCrLfSepList (string sList, string sItem) 
		{
			// A null or empty list yields just the item, with no leading line break.
			if (!string.IsNullOrEmpty(sList))
				sList += "\r\n";
			return sList + sItem;
		}

		/// <summary>
		/// Null or empty text gives an empty list. Otherwise every split piece is kept, so "a,,b"
		/// with ',' gives three entries, one of them empty.
		/// </summary>
		public static ArrayList StringToArray (string sValues, char nSep) 
		{
			string[] StringArray = sValues != null ? sValues.Split (nSep) : null;
			ArrayList ArrList = new ArrayList();

			if (sValues != null && sValues.Length > 0)
				ArrList.AddRange (StringArray);

			return ArrList;
		}

		/// <summary>
		/// Reads a string value from the current user's hive under REG_BASE plus sKeyName. A
		/// missing key returns null, and a missing value also comes back as null from GetValue.
		/// </summary>
		public static string GetRegKey(string sKeyName, string sValueName)
		{
			//Open the subkey for reading
			RegistryKey HKLM = Registry.CurrentUser;
			sKeyName = Globals.REG_BASE + sKeyName;
			RegistryKey RK = HKLM.OpenSubKey(sKeyName);

			if (RK == null)
			{
				return null;
			}

			try
			{
				// Values are read under the upper-cased name, as SetRegKey writes them. A non-string value makes the cast fail and returns null.
				return ((string)RK.GetValue(sValueName.ToUpper()));
			}
			catch(System.Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Missing or empty values count as false; otherwise StringToBool decides, so a stored
		/// "yes" or "1" reads back as true.
		/// </summary>
		public static bool GetRegKeyAsBool(string sKeyName, string sValueName)
		{
			string sValue = GetRegKey (sKeyName, sValueName);
			if (sValue != null && sValue.Length > 0)
				return StringToBool (sValue);

			return false;
		}

		/// <summary>
		/// CreateSubKey opens the key or creates it with any missing parents, so the first write
		/// needs no setup. Any exception, such as one from a null value name, is reported as false.
		/// </summary>
		public static bool SetRegKey(string sKeyName, string sValueName, string sValue)
		{
			try
			{
				RegistryKey HKLM = Registry.CurrentUser;
				sKeyName = Globals.REG_BASE + sKeyName;
				RegistryKey RK = HKLM.CreateSubKey(sKeyName);
				RK.SetValue(sValueName.ToUpper(), sValue);	// read back upper-cased by GetRegKey
				return true;
			}
			catch(System.Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Opens the key writable and deletes the upper-cased value. A missing key or a missing
		/// value still returns true; only an exception returns false.
		/// </summary>
		public static bool DeleteRegKey(string sKeyName, string sValueName)
		{
			try
			{
				RegistryKey HKLM = Registry.CurrentUser;
				sKeyName = Globals.REG_BASE + sKeyName;
				RegistryKey RK = HKLM.OpenSubKey(sKeyName, true);
				if (RK != null)
					RK.DeleteValue(sValueName.ToUpper(), false);	// written upper-cased by SetRegKey
				return true;
			}
			catch(System.Exception)
			{
			}
			return false;
		}

		// Data edit/view codes
		public static int UR_NONE			= 0;
		/// <summary>
		/// These edit/view codes run from 0 to 39, each number used once.
		/// </summary>
		public static int UR_ADMIN_USERS	= 1;
		public static int UR_ADMIN_OBJECTS	= 2;
		public static int UR_ADMIN_RPTS	    = 3;
		public static int UR_VIEW_PT		= 4;
		public static int UR_VIEW_TS		= 5;
		public static int UR_VIEW_TL		= 6;
		public static int UR_VIEW_EX  		= 7;
		public static int UR_VIEW_BL  		= 8;
		public static int UR_VIEW_PT_REFRESH= 9;
		public static int UR_AUTO_LOGIN		= 10;
		public static int UR_CHANGE_PASS	= 11;
		public static int UR_OPTIONS		= 12;
		public static int UR_PROJ_EDIT_OTHER = 13;
		public static int UR_PROJ_ADD_OTHER	= 14;
		public static int UR_SHOW_NAV_PANE 	= 15;
		public static int UR_PT_NEW 		= 16;
		public static int UR_PT_EDIT		= 17;
		public static int UR_PT_DEL		 	= 18;
		public static int UR_VIEW_TO		 = 19;
		public static int UR_PT_NONE		 = 20;
		public static int UR_CL_NONE		 = 21;
		public static int UR_AC_NONE		 = 22;
		public static int UR_PR_EDIT		 = 23;
		public static int UR_PC_VIEW		 = 24;
		public static int UR_ONE_CLIENT		 = 25;
		public static int UR_PT_CMPT		 = 26;
		public static int UR_TS_APPR		 = 27;
		public static int UR_VIEW_RPT		 = 28;
		public static int UR_USR_ASSIGN		 = 29;
		public static int UR_PROJ_EDIT_MGR	 = 30;
		public static int UR_NOTES_NOT_REQ	 = 31;
		public static int UR_ENABLE_BILLABLE = 32;
		public static int UR_ENABLE_BILLED	 = 33;
		public static int UR_BYPASS_LOCKS	 = 34;
		public static int UR_CHANGE_PAYTYPE  = 35;
		public static int UR_OTHER_USERS  	 = 36;
		public static int UR_ENTER_FUTURE  	 = 37;
		public static int UR_ENTER_PAST  	 = 38;
		public static int UR_IMPORTEXPORT	 = 39;

		// Email alert codes

		public static int UE_NONE              = 0;
		/// <summary>
		/// Alert codes run from 0 to 25, each used once. The numbering does not follow the hour
		/// thresholds, so UE_BELOW_37HOURS (20) sits well after UE_BELOW_20HOURS (6).
		/// </summary>
		public static int UE_NOT_SUBMITED		=	1;
		public static int UE_BELOW_40HOURS	    =	2;
		public static int UE_BELOW_35HOURS	    =	3;
		public static int UE_BELOW_30HOURS	    =	4;
		public static int UE_BELOW_25HOURS	    =	5;
		public static int UE_BELOW_20HOURS	    =	6;
		public static int UE_ASSIGN_PROJECT	    =	7;
		public static int UE_ASSIGN_TASK	    =	8;
		public static int UE_TIME_OFF_REQ	    =	9;
		public static int UE_TASKS_NEXTWEEK    =	10;
		public static int UE_TASKS_TOMORROW    =	11;
		public static int UE_TASKS_LASTWEEK    =	12;
		public static int UE_TASKS_YESTERDAY   =	13;
		public static int UE_TIME_OFF_MOD	    =	14;
		public static int UE_SUBMIT_TIMESHEET  =	15;
		public static int UE_TASK_PERC_WARN	=	16;		// Task percentage warning exceeded
		public static int UE_REJECT_TIMESHEET	=	17;
		public static int UE_NO_TS_SUBMIT		=	18;		// No timesheets to submit
		public static int UE_NO_TO_REQUEST		=	19;		// No time off requests
		public static int UE_BELOW_37HOURS		=	20;
		public static int UE_ABOVE_40HOURS		=	21;
		public static int UE_ABOVE_45HOURS		=	22;
		public static int UE_ABOVE_50HOURS		=	23;
		public static int UE_YESTERDAY_BELOW	=	24;
		public static int UE_TASK_COMPLETED	=	25;		// Task perc complete = 100%

		// view codes
		public const int VIEW_TIMELOG		= 3;

		/// <summary>
		/// Index-aligned lookup tables used by the second decoding scheme in DecryptText.
		/// </summary>
		const string sEncrypt1	= "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$%^&*()_+=~`<>?/:;'{}[]|.,0123456789";
		const string sEncrypt2	= "[eJs>x0EA|b8pg{9Wk5naGQ1oyLurw!@#$TR%c624lF7^&*3(Bz)_KZ+t=SXifv~`<I?/H:OmdYq;'}CU].M,DjhNPV";
		/// <summary>
		/// The last character of sText selects the scheme: 'a' gives 0 and 'b' gives 1, and the
		/// rest of the text is decoded into sDecrypt; the return value is that scheme number. Text
		/// shorter than two characters returns -2 and leaves sDecrypt untouched. Any other final
		/// character returns its offset from 'a', with sDecrypt set to the whole input, marker
		/// included.
		/// </summary>
		public static int DecryptText (ref string sText, ref string sDecrypt) 
		{
			int nEnc = 0;

			int nLen = sText.Length;
			if (nLen < 2)
				return -2;

			// A final 'b' (98) gives 98 - 97 = 1.
			nEnc = ((int)sText[nLen-1]) - 97; 
			sDecrypt = sText.Substring (0, nLen-1);

			switch(nEnc)
			{
				case 0:
					nLen = sDecrypt.Length;
					// Each pass replaces the character at i1 in place: Insert puts the new one
					// before it and Remove drops the old one, now at i1+1, so the length stays
					// nLen.
					for (int i1 = 0; i1 < nLen; i1++)
					{
						int nChar = ((int)sDecrypt[i1]);
						// First maps the listed code points to the single-byte values given. The
						// other listed cases and every unlisted character pass through unchanged.
						switch (nChar)
						{
							// this character set is written from the cysafen group, created using
							// our visual basic (8-bit) string format code
							case 8224: nChar =134; break;	
							case 8211: nChar =150; break;
							case 8225: nChar =135; break;
							case 8212: nChar =151; break;
							case 8222: nChar =132; break;
							case 8221: nChar =148; break;
							case 8230: nChar =133; break;	
							case 8226: nChar =149; break;
							case 402:  nChar =131; break;
							case 8217:  nChar =146; break;
							case 8218:  nChar =130; break;
							case 8220:  nChar =147; break;
							case 8213: break;
							case 8214: break;
							case 8215: break;
							case 8216: break;
							case 8219: break;
							case 8223: break;
							case 8227: break;
							case 8228: break;
							case 8229: break;
						}

						// Swaps the two nibbles of the low byte and drops any higher bits, then
						// adds one; e.g. 'A' (0x41) becomes 0x14 (20), then 21.
						nChar = ((nChar & 0xF0) >> 4) | ((nChar & 0x0F) << 4);
				
						nChar += 1;
						char c1 = Convert.ToChar( nChar);

						string sChar = c1.ToString(); 
						sDecrypt = sDecrypt.Insert (i1, sChar);
						sDecrypt = sDecrypt.Remove (i1+1, 1);
					}
					break;
				case 1:
					nLen = sDecrypt.Length;
					// A character found in sEncrypt2 becomes the character at the same index in
					// sEncrypt1. Characters not found, such as spaces, stay as they are.
					for (int i1 = 0; i1 < nLen; i1++)
					{
						char c1 = sDecrypt[i1];
						int nOffset = sEncrypt2.IndexOf (c1.ToString() );
						if (nOffset >= 0)
							c1 = sEncrypt1[nOffset];

						string sChar = c1.ToString(); 
						sDecrypt = sDecrypt.Insert (i1, sChar);
						sDecrypt = sDecrypt.Remove (i1+1, 1);
					}
					break;
				default:
					sDecrypt = sText;
					break;
			}

			return nEnc;
		}

   		// Main Registry Keys
		public const string REG_BASE 		= "SOFTWARE\\Renvotix\\FenmeNex\\";


		/// <summary>
		/// On a tie or a NaN argument, max returns b and min returns a.
		/// </summary>
		public static long max (long a, long b) { return a > b ? a : b; }
		public static double max (double a, double b) { return a > b ? a : b; }
		public static long min (long a, long b) { return a > b ? b : a; }
		public static double min (double a, double b) { return a > b ? b : a; }
	
		// Registry Program keys inside the 'Software\\Renvotix\\FenmeNex key
		public const string RK_PROGRAM = "Barcode";
		/// <summary>
		/// These subkey names are passed as sKeyName to the registry helpers, which append them to
		/// REG_BASE. REG_BASE ends in a backslash, so no separator is needed.
		/// </summary>
		public const string RK_DATABASE = "Database";
		public const string RK_PREFS = "Prefs";
		public const string RK_DIALOGS = "Dialogs";

		// registry values that control backend sql login info
		public const string RV_SQL_CONNECT = "SqlConnect";
		/// <summary>
		/// SetRegKey stores value names upper-cased, so "SqlServer" is written as SQLSERVER, and
		/// names that differ only in case would share one value.
		/// </summary>
		public const string RV_SQL_WINDOWS_AUTH = "SqlWindowsAuth";
		public const string RV_SQL_SERVER = "SqlServer";
		public const string RV_SQL_DATABASE = "SqlDatabase";
		public const string RV_SQL_USERNAME= "SqlUsername";
		public const string RV_SQL_PASSWORD = "SqlPassword";

		public const string RV_DB_USERNAME= "Username";
		public const string RV_ACTIVE_VIEW	= "Active View";


		public const string RV_BARCODE_DLG_LOC = "Barcode Stand-alone Dlg Location";
		public const string RV_BARCODE_DLG_SIZE = "Barcode Stand-alone Dlg Size";

		public const string RV_US_DLG_LOC = "User status Dlg Location";
		public const string RV_US_DLG_SIZE = "User status Dlg Size";
		public const string RV_US_DLG_OPEN = "User status Visible";

		public const string RV_FONT_UPCLICKS	= "Barcode font upclicks";

		public const string RV_DEFSCAN_USERID		= "Default Scan UserId";
		public const string RV_DEFSCAN_PROJID		= "Default Scan ProjectId";
		public const string RV_DEFSCAN_TASKID		= "Default Scan TaskId";
		public const string RV_DEFSCAN_TASKNAME		= "Default Scan Task Name";
		public const string RV_DEFSCAN_CATGID		= "Default Scan CategoryId";
		public const string RV_DEFSCAN_TEXT1		= "Default Scan Task1";
		public const string RV_DEFSCAN_TEXT2		= "Default Scan Task2";
		public const string RV_DEFSCAN_TEXT3		= "Default Scan Task3";
		public const string RV_DEFSCAN_LOCTN		= "Default Scan Location";
		public const string RV_DEFSCAN_DEVICE		= "Default Scan Device";




		// For user profile - form coding
		public static string UF_IN_FILTERUSER = "INU";
		/// <summary>
		/// Profile form codes are three upper-case letters each, all distinct.
		/// </summary>
		public static string UF_IN_FILTERTASK = "INT";
		public static string UF_AUDIT_TRAILS = "ADT";
		public static string UF_SUBMIT_LOCK = "SLK";
		public static string UF_CLEAR_COOKIES = "CLC";
		public static string UF_HIDE_PT_BYDATE = "PTD";
		public static string UF_SAVE_TL_HISTORY = "TLH";

 	}

	/// <summary>
	/// Pairs display text with a value. ToString returns Text because list controls show an item's
	/// ToString result. Value is typed object, though the constructor only sets it from a string.
	/// </summary>
	public class ComboBoxItem
	{
	
		//Costructor
		public ComboBoxItem(string sText, string sValue)
		{
			Text = sText;
			Value = sValue;
		}

		//Set Value and Text properties
		public string Text{get; set; }
		public object Value{get; set; }

		//Override toString method, So when item is added to a ComboBox
		//only Text will be displayed
		public override string ToString()
		{
			return Text;
		}
	}


	// "Master" strings class that contains all string IDs.
	public class Str
	{

		// Version
		public const string VER_FMT			= "Version {0}  {1} {2}  {3}";

		// misc
		public const string IDS_HOUR				= "h";
		public const string IDS_HOURS				= "hours";

		// Barcode window
		public const string IDS_BC_WAITING			= "Waiting for scan";
		public const string IDS_BC_ERRNOTRUNNING	= "Timer is not running. Start the timer first.";
		public const string IDS_BC_WAITING_USER		= "Waiting for employee name...";
		public const string IDS_BC_WAITING_TASK		= "Waiting for project or task name...";
		public const string IDS_BC_STATUSTIMELOG_NOTES = "Barcode scan";
		/// <summary>
		/// Strings holding {0}-style items are composite format strings: values must be supplied in
		/// index order, and a literal brace in them would need doubling.
		/// </summary>
		public const string IDS_BC_ERRUSERCANTLOG	= "User '{0}' is not active or cannot log in";
		public const string IDS_BC_USERTAG			= "USERNAME";
		public const string IDS_BC_TASKTAG			= "TASK";
		public const string IDS_BC_PROJTAG			= "PROJECT";
		public const string IDS_BC_CATGTAG			= "CATEGORY";
		public const string IDS_BC_MUSTSCANUSER		= "Please scan username first";
		public const string IDS_BC_SHIFTTOTAL		= "Shift total: {0} hours";
		public const string IDS_TL_RUNNINGSTATUS	= "Started: {0}, {1}";
		public const string IDS_BC_NOPREFIX			= "[unknown]";
		/// <summary>
		/// Uses \n line breaks and indents {0} by four spaces to set it apart from the surrounding
		/// text.
		/// </summary>
		public const string IDS_BR_NOTIMELOGFIELD = "The setup for this barcode requirement has a problem:\n\n    {0}\n\nThe time log field '{1}' does not exist.";
		public const string IDS_BR_NOFIELDNAME = "The setup for this barcode requirement is missing the time log field name. Without a field name, scanned values cannot be placed into a time log.\n\n    {0}";


		// Barcode scanning list
		public const string IDS_COL_PRFX			= "Scanner";
		public const string IDS_COL_USER			= "User";
		public const string IDS_COL_PROJ			= "Project";
		public const string IDS_COL_TASK			= "Task";
		public const string IDS_COL_TIMR			= "Timer";
		public const string IDS_TASK_NONE			= "None";
		public const string IDS_BC_TASKCOMPL		= "Task completion: {0}%";
		public const string IDS_ALL_USERS			= "[All Users]";

		// Project status
		public const string IDS_BC_SETPROJSTATUS	= "Project status set to '{0}'";
		public const string IDS_BC_MUSTSCANPROJ		= "Please scan project name first";

		// Barcode scanning missing fields
		public const string IDS_BC_MUSTSCANTASK		= "Please scan task name first";
		public const string IDS_BC_MUSTSCANWO		= "Please scan work order first";

		// Email
		public const string IDS_EMAIL_NO_ADDR			= "No email address for user";

		//Email external settings
		public const string IDS_ES_TEST_SUBJECT			= "Test email from FenmeNex®";
		public const string IDS_ES_TEST_BODY			= "Test email from FenmeNex®";
		public const string IDS_ES_TEST_SUCCESS			= "Success";
		public const string IDS_ES_ERR_NOT_SETUP		= "Email account is not set up";


		// Email alert codes
		public const string IDS_UE_TASK_PERC_WARN				= "Task percentage warning exceeded";

		// Task completion warning
		public const string IDS_TW_WARN_LIMIT			= "Warning limit: {0}%<br>New percentage: {1}%";
		/// <summary>
		/// The two limit messages separate their lines with an HTML &lt;br&gt; tag, unlike the \n
		/// breaks in the email body below.
		/// </summary>
		public const string IDS_TW_ERROR_LIMIT			= "Error limit: {0}%<br>New percentage: {1}%";

		public const string IDS_EMAIL_SUBJECT_TASK_PERC		= "FenmeNex® Reminder: Task percentage exceeded";
		/// <summary>
		/// Takes seven arguments, {0} through {6}, in the order of the labels.
		/// </summary>
		public const string IDS_EMAIL_BODY_TASKWARN			= "This is an automated email from FenmeNex®.\n\nThe following task has exceeded its warning level.\n\nTask: {0}\nProject: {1}\nClient: {2}\nUser: {3}\nWarning level: {4}\nNew percent complete: {5}\nNew actual work: {6}";

		public const string IDS_BC_SETWOBUILT		= "Quantity built: {0} of {1}";
		public const string IDS_BC_SETWOSTATUS		= "Work order status set to '{0}'";

		//Inventory
		public const string IDC_BC_INVADD			= "{0} added to inventory";
		public const string IDC_BC_INVSUB			= "{0} subtracted from inventory";
		public const string IDC_BC_INVBUILD			= "BOM inventory build: {0}";


		// Expense
		public const string IDS_EXPADDED_FROMINVENTORY	= "Expense added";
		/// <summary>
		/// The tool history and status strings take two arguments each, except IDS_TOOL_INSTOCK,
		/// which takes none.
		/// </summary>
		public const string IDS_TOOL_CHECKOUTHIST		= "Checked out: {0}, {1}";
		public const string IDS_TOOL_CHECKINHIST		= "Checked in: {0}, {1}";
		public const string IDS_TOOL_INSTOCK			= "In stock and available";
		public const string IDS_TOOL_CHECKEDOUT			= "Checked out by {0}, {1}";

		// Default 'type' for expense entries that create inventory
		public const string IDS_EXPT_INVENTORY			= "Inventory";

		public const string IDS_US_NOEMPL				= "Please scan employee";
		public const string IDS_US_NOPROJ				= "Please scan project";
		/// <summary>
		/// Takes three arguments, the last one followed by a percent sign.
		/// </summary>
		public const string IDS_US_FMT_TASK				= "Task: {0}, Actual: {1}, {2}%";
		public const string IDS_US_FMT_PROJ				= "Project: {0}";
		public const string IDS_US_FMT_USER				= "Today: {0}, This week: {1}";

	}

}
