using System;
using System.Xml.Serialization;
using System.Collections;
using cysafen;
using Microsoft.Win32;

namespace wipdata
{
	/// <summary>
	/// All external functions
	/// </summary>
	internal class Globals
	{
		private const string TRIMCHARS = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$€£¥%^&*()_+=~`<>?/:;\"'{[}]|\\" ;
		private const string sEncrypt1 = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$%^&*()_+=~`<>?/:;\'{}[]|.,0123456789";
		private const string sEncrypt2 = "[eJs>x0EA|b8pg{9Wk5naGQ1oyLurw!@#$TR%c624lF7^&*3(Bz)_KZ+t=SXifv~`<I?/H:OmdYq;\'}CU].M,DjhNPV";

		//---------------------------------------------------------------------------
		// Check for valid date. Null or empty strings are not valid.
		// 
		public static bool IsValidDate (string sDate)
		{
			if (sDate == null || sDate.Length == 0)
				return false ;

			try
			{
				DateTime D = Convert.ToDateTime (sDate) ;
				if (D.Year < 1970)
					return false ;

			}
			catch (Exception)
			{
				return false ;
			}

			return true ;
		}
		//-------------------------------------------------------------------
		// Convert string to double
		// 
		public static bool StringToDouble (string sValue, ref double dValue, string lpDec, string lpThou)
		{
			try
			{
				sValue = sValue.Replace ("&#163;","") ;
				// Trim anly leading spaces or ones that trail a value
				sValue = sValue.Trim (TRIMCHARS.ToCharArray()) ;
				sValue = sValue.TrimEnd (TRIMCHARS.ToCharArray()) ;

				if (sValue.Length > 0)
				{
					System.Globalization.NumberFormatInfo userNumbers = new System.Globalization.NumberFormatInfo() ;
					if (lpDec != null && lpDec.Length > 0)
						userNumbers.NumberDecimalSeparator = lpDec ;
					if (lpThou != null && lpThou.Length > 0)
						userNumbers.NumberGroupSeparator = lpThou ;
					
					dValue = System.Convert.ToDouble (sValue, userNumbers) ;
					return true ;
				}
			}
			catch (Exception)
			{
			}

			return false ;
		}
		//--------------------------------------------------------------------------
		// Convert string to double
		// 
		public static double StringToDouble (string sValue)
		{
			double dValue = 0.0 ;
			try
			{
				// Trim anly leading spaces or ones that trail a value
				sValue = sValue.Replace ("&#163;","") ;
				sValue = sValue.Trim (TRIMCHARS.ToCharArray()) ;
				sValue = sValue.TrimEnd (TRIMCHARS.ToCharArray()) ;

				if (sValue.Length > 0)
					dValue = Convert.ToDouble (sValue) ;
			}
			catch (Exception)
			{
			}

			return dValue ;
		}
		//--------------------------------------------------------------
		// Convert a string to an integer
		//
		public static int StringToLong (string sValue)
		{
			if (sValue == null || sValue.Length == 0)
				return 0 ;

			int iValue = 0 ;
			try
			{
				// Trim anly leading spaces or ones that trail a value
				sValue = sValue.TrimEnd (new char [] {'.'}) ;			// Trim uselesss periods from back
				sValue = sValue.Replace ("&#163;","") ;
				sValue = sValue.Trim (TRIMCHARS.ToCharArray()) ;
				sValue = sValue.TrimEnd (TRIMCHARS.ToCharArray()) ;
				sValue = sValue.TrimEnd (new char[] {'.'}) ;			// Trim uselesss periods from back

				if (sValue.Length > 0)
					iValue = Convert.ToInt32 (sValue) ;
			}
			catch (Exception)
			{
			}

			return iValue ;
		}
		//-------------------------------------------------------------
		// Convert value to boolean
		// 
		public static bool StringToBool (object Value)
		{
			if (Value == null)
				return false ;
			else if (Value is string)
			{
				string sValue = (string) Value ;
				return StringToBool (sValue) ;
			}

			MultilineRecordsetTextProperty MP = Value as MultilineRecordsetTextProperty ;
			if (MP != null)
				Value = MP.GetValue() ;

			// Try to convert to boolean using built in
			try
			{
				return Convert.ToBoolean (Value) ;
			}
			catch (Exception e1)
			{
				string sMsg = e1.Message ;
			}
			
			return false ;
		}
		//----------------------------------------------------------------------------
		// Convert String to bool
		// 
		public static bool StringToBool (string sValue)
		{
			if (sValue == null || sValue.Length == 0)
				return false ;
			else if (sValue == "1")
				return true ;
			else if (sValue.ToLower() == "true")
				return true ;
			else if (sValue.ToLower() == "yes")
				return true ;
			else if (Globals.StringToDouble (sValue) > 0.0)
				return true ;

			return false ;
		}
		//---------------------------------------------------------------------
		// Convert string to datetime
		// 
		public static DateTime StringToDateTime (string sValue)
		{
			if (sValue == null || sValue.Length == 0)
				return DateTime.Now ;

			if (Globals.IsValidDate (sValue))
				return Convert.ToDateTime (sValue) ;

			return DateTime.Now ;
		}
		//---------------------------------------------------------------------------
		// Look for string in an array
		// 
		public static int StringInArray (ArrayList List, string sValue)
		{
			if (List == null)
				return -1 ;

			int iCount = List.Count ;

			for (int i=0 ; i < iCount ; i++)
			{
				if (String.Compare ((string) List [i], sValue, true) == 0)
					return i ;
			}

			return -1 ;
		}
		//-------------------------------------------------------------
		// Concatenate an array of strings separated by the given separator
		// 
		public static string ArrayToString (ArrayList List, string sSep)
		{
			string sString = "" ;
			
			int iCount = List.Count ;
			for (int i=0 ; i < iCount ; i++)
			{
				if (sString.Length > 0)
					sString += sSep ;

				sString += List [i]?.ToString();
			}

			return sString ;
		}
		//-------------------------------------------------------------
		// Split separated values into an array
		// 
		public static ArrayList StringToArray (string sValues, char nSep)
		{
			string [] sArray = (sValues != null) ? sValues.Split (nSep) : null ;
			ArrayList List = new ArrayList() ;

			if (sValues != null && sValues.Length > 0)
				List.AddRange (sArray) ;

			return List ;
		}

		//------------------------------------------------------------------------------------------
		// Get the value of a key 
		// 
		public static string GetRegKey (string sKeyName, string sValueName)
		{
			RegistryKey RK = Registry.CurrentUser ;
			sKeyName = REG_BASE + sKeyName ;

			RegistryKey OpenedRK = RK.OpenSubKey (sKeyName) ; 
			if (OpenedRK == null)
			{
				return null ;
			}

			try
			{
				return (string) OpenedRK.GetValue (sValueName.ToUpper()) ;
			}
			catch (Exception e)
			{
				string sMsg = e.Message ;
			}

			return null ;
		}
		//------------------------------------------------------------------------------------------
		// Get the value as a bool 
		// 
		public static bool GetRegKeyAsBool (string sKeyName, string sValueName)
		{
			string sValue = GetRegKey (sKeyName, sValueName) ;
			if (sValue != null && sValue.Length > 0)
				return StringToBool (sValue) ;

			return false ;
		}
		//------------------------------------------------------------------------------------------
		// Set the specific value to the regkey
		// 
		public static bool SetRegKey (string sKeyName, string sValueName, string sValue)
		{
			
			try
			{
				RegistryKey Key = Registry.CurrentUser ;
				sKeyName = REG_BASE + sKeyName ;

				RegistryKey Opened = Key.CreateSubKey (sKeyName) ;
				Opened.SetValue (sValueName, sValue) ;
				return true ;
			}
			catch (Exception e)
			{
				string sMsg = e.Message ;
			}
			return false ;
		}
		//-----------------------------------------------------------------
		// Delete a regkey
		// 
		public static bool DeleteRegKey (string sKeyName, string sValueName)
		{
			try
			{
				RegistryKey RK = Registry.CurrentUser ;
				sKeyName = REG_BASE + sKeyName ;

				RegistryKey OpenedRK = RK.OpenSubKey (sKeyName, true) ; 
				if (OpenedRK != null)
					OpenedRK.DeleteValue (sValueName, false) ;

				return true ;
			}
			catch (Exception e)
			{
				string sMsg = e.Message ;
			}
			return false ;
		}

		public static long max (long a, long b)
		{
			if (a > b)
				return a ;

			return b ;
		}

		public static double max (double a, double b)
		{
			if (a > b)
				return a ;

			return b ;
		}

		public static long min (long a, long b)
		{
			if (a > b)
				return b ;

			return a ;
		}

		public static double min (double a, double b)
		{
			if (a > b)
				return b ;

			return a ;
		}

		public static int UR_NONE =				0 ;		// no access
		public static int UR_ADMIN_USERS =		1 ;		// admin users access
		public static int UR_ADMIN_OBJECTS =	2 ;		// admin objects access
		public static int UR_ADMIN_RPTS =		3 ;		// reports
		public static int UR_VIEW_PT =			4 ;		// view project tasks
		public static int UR_VIEW_TS =			5 ;		// view timesheets
		public static int UR_VIEW_TL =			6 ;		// view timelog
		public static int UR_VIEW_EX =			7 ;		// view expenses
		public static int UR_VIEW_BL =			8 ;		// view billing tasks
		public static int UR_VIEW_PT_REFRESH =	9 ;		// view project tasks that have changed
		public static int UR_AUTO_LOGIN =		10 ;	// change auto-login
		public static int UR_CHANGE_PASS =		11 ;	// change password
		public static int UR_OPTIONS =			12 ;	// use options
		public static int UR_PROJ_EDIT_OTHER =	13 ;	// edit other user's projects
		public static int UR_PROJ_ADD_OTHER =	14 ;	// add projects always assigned to other
		public static int UR_SHOW_NAV_PANE =	15 ;	// show nav pane
		public static int UR_PT_NEW =			16 ;	// create new project tasks
		public static int UR_PT_EDIT =			17 ;	// edit existing project tasks
		public static int UR_PT_DEL =			18 ;	// delete existing tasks
		public static int UR_VIEW_TO =			19 ;	// view timeoff
		public static int UR_PT_NONE =			20 ;	// can't view project tasks
		public static int UR_CL_NONE =			21 ;	// can't see any client
		public static int UR_AC_NONE =			22 ;	// can't use accrual tasks
		public static int UR_PR_EDIT =			23 ;	// edit pm
		public static int UR_PC_VIEW =			24 ;	// view passwords
		public static int UR_ONE_CLIENT =		25 ;	// 'one client' violation
		public static int UR_PT_CMPT =			26 ;	// completed tasks
		public static int UR_TS_APPR =			27 ;	// approve timesheets
		public static int UR_VIEW_RPT =			28 ;	// view reports
		public static int UR_USR_ASSIGN =		29 ;	// user assignments
		public static int UR_PROJ_EDIT_MGR =	30 ;	// edit user proj manager
		public static int UR_NOTES_NOT_REQ =	31 ;	// notes not required
		public static int UR_ENABLE_BILLABLE =	32 ;	// enable billable
		public static int UR_ENABLE_BILLED =	33 ;	// enable billed
		public static int UR_BYPASS_LOCKS =		34 ;	// bypass locks
		public static int UR_CHANGE_PAYTYPE =	35 ;	// change payroll type
		public static int UR_OTHER_USERS =		36 ;	// Work on other users who report to this person
		public static int UR_ENTER_FUTURE =		37 ;	// Enter future days and weeks
		public static int UR_ENTER_PAST =		38 ;	// Enter past days and weeks
		public static int UR_IMPORTEXPORT =		39 ;	// Import/Export data via specialized function
		
		public static int UE_NONE =				 0 ;	// not send any emails
		public static int UE_NOT_SUBMITED =		 1 ;	// have not submitted
		public static int UE_BELOW_40HOURS =	 2 ;	// below 40 hours
		public static int UE_BELOW_35HOURS =	 3 ;	// below 35 hours
		public static int UE_BELOW_30HOURS =	 4 ;	// below 30 hours
		public static int UE_BELOW_25HOURS =	 5 ;	// below 25 hours
		public static int UE_BELOW_20HOURS =	 6 ;	// below 20 hours
		public static int UE_ASSIGN_PROJECT =	 7 ;	// assigned to project
		public static int UE_ASSIGN_TASK =		 8 ;	// assigned to task
		public static int UE_TIME_OFF_REQ =		 9 ;	// time off request
		public static int UE_TASKS_NEXTWEEK =	10 ;	// sundays tasks for next week
		public static int UE_TASKS_TOMORROW =	11 ;	// tommorows tasks
		public static int UE_TASKS_LASTWEEK =	12 ;	// sundays missed task for last week
		public static int UE_TASKS_YESTERDAY =	13 ;	// yesterday missed tasks
		public static int UE_TIME_OFF_MOD =		14 ;	// time off request modified by boss
		public static int UE_SUBMIT_TIMESHEET =	15 ;	// submit timesheet
		public static int UE_TASK_PERC_WARN =	16 ;	// task percentage warning
		public static int UE_REJECT_TIMESHEET =	17 ;	// timesheet rejected
		public static int UE_NO_TS_SUBMIT =		18 ;	// tell PM's how many users did not submit
		public static int UE_NO_TO_REQUEST =	19 ;	// tell PM's # of timeoff requests still unanswered
		public static int UE_BELOW_37HOURS =	20 ;	// below 37 hours
		public static int UE_ABOVE_40HOURS =	21 ;	// above 40 hours
		public static int UE_ABOVE_45HOURS =	22 ;	// above 45 hours
		public static int UE_ABOVE_50HOURS =	23 ;	// above 50 hours
		public static int UE_YESTERDAY_BELOW =	24 ;	// ability to send tommorrow task warning
		public static int UE_TASK_COMPLETED =	25 ;	// completed task

		public static string UF_IN_FILTERUSER =			"INU" ;	// filter InputWindow by UserId
		public static string UF_IN_FILTERTASK =			"INT" ;	// filter InputWindow by TaskId
		public static string UF_AUDIT_TRAILS =			"ADT" ;	// audit trail information
		public static string UF_SUBMIT_LOCK =			"SLK" ;	// submit locking
		public static string UF_CLEAR_COOKIES =			"CLC" ;	// clear cookies before html generation
		public static string UF_HIDE_PT_BYDATE =		"PTD" ;	// project tasks for given dat except for tasks assigned to user
		public static string UF_SAVE_TL_HISTORY =		"TLH" ;	// save timelog history

		public const string REG_BASE =		"SOFTWARE\\Renvotix\\FenmeNex\\" ;
		public const string RK_PROGRAM =	"Project Tasks" ;
		public const string RK_DATABASE =	"Database" ;
		public const string RK_PREFS =		"Prefs" ;
		public const string RK_DIALOGS =	"Dialogs" ;

		public const string RV_SQL_CONNECT =	"SqlConnect" ;
		public const string RV_SQL_WINDOWS_AUTH="SqlWindowsAuth" ;
		public const string RV_SQL_SERVER =		"SqlServer" ;
		public const string RV_SQL_DATABASE =	"SqlDatabase" ;
		public const string RV_SQL_USERNAME =	"SqlUsername" ;
		public const string RV_SQL_PASSWORD =	"SqlPassword" ;
		public const string RV_DB_USERNAME =	"Username" ;
		public const string RV_ACTIVE_VIEW =	"Active View" ;
		public const string RV_WIP_DLG_LOC =	"WIP Stand-alone Dlg Location" ;
		public const string RV_WIP_DLG_SIZE =	"WIP Stand-alone Dlg Size" ;
		public const string RV_FONT_UPCLICKS =  "WIP font upclicks" ;

		public const int VIEW_TIMELOG  =	3 ;

		public static System.DateTime GetToday ()
		{
			return new System.DateTime (System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, 0, 0, 0) ;
		}

		public static System.DateTime GetTomorrow ()
		{
			System.DateTime Today = Globals.GetToday() ;
			Today = Today.AddDays (1) ;
			return new System.DateTime (Today.Year, Today.Month, Today.Day, 0, 0, 0) ;
		}

		// Take today and figure out this weeks monday
		//
		public static System.DateTime GetThisWeek ()
		{
			System.DateTime day = Globals.GetToday() ;
			while (day.DayOfWeek != System.DayOfWeek.Monday)
				day = day.AddDays (-1) ;	// decrement 1 day
			return day ;
		}

		// Reformat month year string
		public static string GetMonthYearString (System.DateTime t)
		{
			return t.Month.ToString ("00") + "-" + t.Year.ToString() ;
		}

		// Reformat quarter year
		public static string GetQuarterString (System.DateTime t)
		{
			string sResult ;

			// jan to mar is quarter 1, etc 
			int iQuarter = 1 ;
			int m = t.Month ;
			if (m >= 1 && m <= 3)
				iQuarter = 1 ;
			if (m >= 4 && m <= 6)
				iQuarter = 2 ;
			if (m >= 7 && m <= 9)
				iQuarter = 3 ;
			if (m >= 10 && m <= 12)
				iQuarter = 4 ;

			// keep only the year within its century
			int iYear = t.Year ;
			iYear = iYear - ((iYear >= 2000) ? 2000 : 1900) ;

			sResult = "Q" + iQuarter.ToString() + " " + iYear.ToString() ;
			return sResult ;
		}

//-------------------------------------------------------------------
// Degrpytion algorithm
//
		public static int DecryptText (ref string sText, ref string sDecrypt)
		{
			int iLastLetter ;
			ushort nLow ;
			ushort nHigh ;

			int iLen = sText.Length ;
			if (iLen < 2)
				return -2 ;

			iLastLetter = sText [iLen-1] - 'a' ;

			sDecrypt = sText.Substring (0, iLen-1) ;

			switch (iLastLetter)
			{
				default:			
					sDecrypt = sText ;
					break ;

				// Degrypt strings from higher level apps reading/writing to DB.
				case 0:
					iLen = sDecrypt.Length ;
					for (int i=0 ; i < iLen ; i++)
					{
						// Map back from the unicode characters to the extended codes
						int iTemp = sDecrypt [i] ;
						switch (iTemp)
						{
							case 8224 :
								iTemp = 134 ;
								break ;

							case 8211 :
								iTemp = 150 ;
								break ;

							case 8225 :
								iTemp = 135 ;
								break ;

							case 8212 :
								iTemp = 151 ;
								break ;

							case 8222 :
								iTemp = 132 ;
								break ;

							case 8221 :
								iTemp = 148 ;
								break ;

							case 8230 :
								iTemp = 133 ;
								break ;

							case 8226 :
								iTemp = 149 ;
								break ;

							case 402 :
								iTemp = 131 ;
								break ;

							case 8217 :
								iTemp = 146 ;
								break ;

							case 8218 :
								iTemp = 130 ;
								break ;

							case 8220 :
								iTemp = 147 ;
								break ;
						}

						// Flip left and right nibbles
						nHigh = (ushort) (iTemp & 0x0f0 ) ;
						nLow =	(ushort) (iTemp & 0x00f ) ;
						iTemp = ((nLow << 4) | (nHigh >> 4)) ;

						iTemp++ ;
						System.Char val = System.Convert.ToChar (iTemp) ;
						string sValue = val.ToString() ;
						sDecrypt = sDecrypt.Insert (i, sValue) ;
						sDecrypt = sDecrypt.Remove (i+1, 1) ;
					}
					break ;

				// Substitution table encryption
				case 1:
					iLen = sDecrypt.Length ;
					for (int i=0 ; i < iLen ; i++)
					{
						// Map each letter back through the substitution table
						System.Char Letter = sDecrypt [i] ;
						int iIndex = sEncrypt2.IndexOf (Letter.ToString()) ;
						if (iIndex >= 0)
						Letter = sEncrypt1 [iIndex] ;

						string sValue = Letter.ToString() ;
						sDecrypt = sDecrypt.Insert (i, sValue) ;
						sDecrypt = sDecrypt.Remove (i+1, 1) ;
					}
					break ;
			}
			return iLastLetter ;
		}
	}
}
