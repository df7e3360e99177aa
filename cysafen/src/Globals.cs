using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace cysafen
	{
	// The core library's shared helpers. Bodies marked "from st" (or another part) are taken
	// from that part's own Globals class; the rest are written from their callers.
	public static partial class Globals
		{
		public const string REG_BASE = @"SOFTWARE\Renvotix\";

		private const string sEncrypt1 = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$%^&*()_+=~`<>?/:;'{}[]|.,0123456789";
		private const string sEncrypt2 = "[eJs>x0EA|b8pg{9Wk5naGQ1oyLurw!@#$TR%c624lF7^&*3(Bz)_KZ+t=SXifv~`<I?/H:OmdYq;'}CU].M,DjhNPV";

		const string TRIMCHARS = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$€£¥¤%^&*()_+=~`<>?/:;\"'{[}]|\\";

		// Dates before this year are taken as "no date".
		public const int YEAR19700101 = 1970;

		// User features (UserSet.HasFeature codes)
		public static string UF_SUBMIT_LOCK = "SLK";			// from st
		public static string UF_PMO = "PMO";					// resource (PMO) mode
		public static string UF_APM = "APM";					// AI project manager
		public static string UF_DIA = "DIA";					// diagnostics
		public static string UF_DEFER_TO_ACCRUAL = "DTA";		// defer time off accruals
		public static string UF_PROJ_NO_UPDCOST = "PNC";		// project: don't roll up cost
		public static string UF_PROJ_NO_UPDDATES = "PND";		// project: don't roll up start/finish
		public static string UF_PROJ_NO_UPDHRS = "PNH";			// project: don't roll up hours
		public static string UF_TL_NOTESPR = "TNR";				// time log notes include project
		public static string UF_TL_NOTESPT = "TNP";				// time log notes include phase
		public static string UF_TL_NOTESTK = "TNK";				// time log notes include task
		public static string UF_TL_UPDACTUALHRS = "TUA";		// time logs update the task's actual hours
		public static string UF_SCAN_MULTIPLE_TASKS = "SMT";	// barcode: several running tasks per user

		// Barcode requirement rule types, as stored (BarcodeReqSet.GetRuleTypeDbValueTranslation)
		public enum RUL_RULE_TYPE { NONE = 0, BEGINS_WITH = 1, CONTAINS = 2, ENDS_WITH = 3, EQUAL_TO = 4, LESS_THAN_EQ = 5, GREATER_THAN_EQ = 6, LENGTH = 7, CONTAINS_MULTIPLE = 8, LESS_THAN = 9 }

		// Script types, as stored (ScriptSet.GetScriptTypeDbValueTranslation)
		public enum EScriptType { ScriptJavaScript = 0, ScriptSQL = 1, ScriptCSharp = 2 }

		// Window messages between the programs (above WM_APP; UtilityAppMsg uses WM_APP + 1200..1400)
		public enum WM
			{
			RUN_BARCODE = 0x8000 + 2001,
			GET_BARCODE_HANDLE = 0x8000 + 2002,
			SHOW_BARCODE = 0x8000 + 2003,
			CLEAR = 0x8000 + 2004,
			SCAN = 0x8000 + 2005,
			SCAN2 = 0x8000 + 2006,
			}

		#region Conversions (from st)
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
				String sMsg = e.Message;
				return false;
			 }
			return true;
		 }
		public static bool IsValidDate(object Value) { return Value is DateTime ? ((DateTime)Value).Year >= 1970 : IsValidDate(Value?.ToString()); }
		public static string DateTimeToStringWithout12AM(DateTime Date)
		 {
			if(Date.Hour == 0 && Date.Minute == 0 && Date.Second == 0)
				return Date.ToShortDateString();
			// There is a time on this date, so include it with the string
			return Date.ToShortDateString() + " " + Date.ToLongTimeString();
		 }
		public static string DateTimeToStringWithout12AM(string sDate)
		{
			DateTime Date;
			return DateTime.TryParse(sDate, out Date) ? DateTimeToStringWithout12AM(Date) : sDate;
		}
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
		public static double StringToDouble(object Value) { if(Value == null) return 0; if(Value is double) return (double)Value; return StringToDouble(Value.ToString()); }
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
		public static int StringToLong(object Value) { if(Value == null) return 0; return StringToLong(Value.ToString()); }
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
		public static DateTime StringToDateTime(object Value) { if(Value is DateTime) return (DateTime)Value; return StringToDateTime(Value?.ToString()); }
		public static DateTime StringToDateTime(string sValue)
		 {
			if(sValue == null || sValue.Length == 0)
				return DateTime.Now.Date;
			if(IsValidDate(sValue))
				return Convert.ToDateTime(sValue);
			return DateTime.Now.Date;
		 }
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
		public static int StringInArray(IList<string> List, string sValue) { return StringInArray(List == null ? null : new ArrayList(List.ToArray()), sValue); }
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
		public static string ListToString(List<string> List, string sSep = ",")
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
		public static List<string> StringToList(string sValues, char nSep = ',')
		 {
			if (string.IsNullOrEmpty(sValues))
				return new List<string>();

			string[] sValue = sValues.Split(nSep);

			List<string> Values = new List<string>();
			if (sValues != null && sValues.Length > 0)
				Values.AddRange(sValue);
			return Values;
		 }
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

			int v = Globals.StringToLong(sValue);
			int blue = (v >> 0) & 0xff;
			int green = (v >> 8) & 0xff;
			int red = (v >> 16) & 0xff;
			return System.Drawing.Color.FromArgb(0xff, blue, green, red);
		 }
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
		public static string TrimTrailingZeros(string sValue)
		 {
			if(sValue.IndexOf('.') < 0 && sValue.IndexOf(',') < 0)
				return sValue;	// a whole number ("50") keeps its zeros
			while(sValue.Length > 0 && sValue[sValue.Length-1] == '0')
				sValue = sValue.Substring(0, sValue.Length-1);
			if(sValue.Length > 0 && sValue[sValue.Length-1] == '.')
				sValue = sValue.Substring(0, sValue.Length-1);
			if(sValue.Length > 0 && sValue[sValue.Length-1] == ',')
				sValue = sValue.Substring(0, sValue.Length-1);
			return sValue;
		 }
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
		#endregion

		#region Registry (from st)
		// Callers give a key below REG_BASE, or the full path that starts with it.
		static string RegKeyPath(string sKeyName) { return sKeyName.StartsWith(REG_BASE, StringComparison.OrdinalIgnoreCase) ? sKeyName : REG_BASE + sKeyName; }
		public static string GetRegKey(string sKeyName, string sValueName)
		 {
			RegistryKey HKCU = Registry.CurrentUser;
			sKeyName = RegKeyPath(sKeyName);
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
		public static bool SetRegKey(string sKeyName, string sValueName, string sValue)
		 {
			try
			 {
				RegistryKey HKCU = Registry.CurrentUser;
				sKeyName = RegKeyPath(sKeyName);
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
		public static bool SetRegKey(string sKeyName, string sValueName, int nValue)
		 {
			return SetRegKey(sKeyName, sValueName, nValue.ToString());
		 }
		public static bool DeleteRegValue(string sKeyName, string sValueName)
		 {
			try
			 {
				RegistryKey HKCU = Registry.CurrentUser;
				sKeyName = RegKeyPath(sKeyName);
				RegistryKey Key = HKCU.OpenSubKey(sKeyName, true);
				if (Key != null)
					Key.DeleteValue(sValueName.ToUpper(), false);
				return true;
			 }
			catch(Exception e)
			 {
				string s = e.Message;
			 }
			return false;
		 }
		#endregion

		#region Passwords and stored secrets
		// Stored passwords: the same reversible scheme as st's DecryptText (the last
		// character names the key). DecryptText is from st; EncryptText is its inverse.
		public static int DecryptText(ref string sText, 
									  ref string sDecrypt)
		 {
			int	nKey = 0;
			if(sText == null)
				return -2;
			int nChars = sText.Length;
			if(nChars < 2)
				return -2;
			nKey = sText[nChars-1] - 'a';
			sDecrypt = sText.Substring(0, nChars-1);

			switch(nKey)
			 {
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

						
						c = (ushort) (((c & 0x00f0) >> 4) | ((c & 0x000f) << 4));
						c++;
						char ch = System.Convert.ToChar(c);
						string s = ch.ToString();
						sDecrypt = sDecrypt.Insert(i, s);
						sDecrypt = sDecrypt.Remove(i + 1, 1);
					 }
					break;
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
					sDecrypt = sText;
					break;
			 }

			return nKey;
		 }
		// The inverse of DecryptText for key 0 (nibble swap) or key 1 (character table).
		public static string EncryptText(int nKey, string sText)
		 {
			StringBuilder sb = new StringBuilder();
			foreach(char ch in sText ?? "")
			 {
				if(nKey == 1)
				 {
					int nOffset = sEncrypt1.IndexOf(ch);
					sb.Append(nOffset >= 0 ? sEncrypt2[nOffset] : ch);
					continue;
				 }
				int c = (ch - 1) & 0xff;
				c = ((c & 0xf0) >> 4) | ((c & 0x0f) << 4);
				switch(c)
					{
						case 134: c = '\u2020'; break;
						case 150: c = '\u2013'; break;
						case 135: c = '\u2021'; break;
						case 151: c = '\u2014'; break;
						case 132: c = '\u201E'; break;
						case 148: c = '\u201D'; break;
						case 133: c = '\u2026'; break;
						case 149: c = '\u2022'; break;
						case 131: c = '\u0192'; break;
						case 146: c = '\u2019'; break;
						case 130: c = '\u201A'; break;
						case 147: c = '\u201C'; break;
					}
				sb.Append((char)c);
			 }
			sb.Append((char)('a' + nKey));
			return sb.ToString();
		 }

		// Secrets kept in the database (integration keys, tokens): AES-256 and an HMAC-SHA256
		// check, keys derived from the pass phrase; an empty pass phrase means the program's
		// default one. Stored as base64 of salt, IV, cipher text and HMAC.
		const string DEFAULT_PASSPHRASE = "<encryption-key>";
		public static string Encrypt(string sPlainText) { return Encrypt(sPlainText, DEFAULT_PASSPHRASE); }
		public static string Decrypt(string sCipherText) { return Decrypt(sCipherText, DEFAULT_PASSPHRASE); }
		static byte[] SecretKeys(string sPassPhrase, byte[] salt)
		 {
			using(Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(string.IsNullOrEmpty(sPassPhrase) ? DEFAULT_PASSPHRASE : sPassPhrase, salt, 10000))
				return kdf.GetBytes(64);	// 32 for AES, 32 for the HMAC
		 }
		public static string Encrypt(string sPlainText, string sPassPhrase)
		 {
			if(string.IsNullOrEmpty(sPlainText))
				return "";
			byte[] salt = new byte[16];
			using(RandomNumberGenerator rng = RandomNumberGenerator.Create())
				rng.GetBytes(salt);
			byte[] keys = SecretKeys(sPassPhrase, salt);
			using(Aes aes = Aes.Create())
			using(HMACSHA256 hmac = new HMACSHA256(keys.Skip(32).ToArray()))
			 {
				aes.Key = keys.Take(32).ToArray();
				aes.GenerateIV();
				byte[] plain = Encoding.UTF8.GetBytes(sPlainText);
				byte[] cipher;
				using(ICryptoTransform enc = aes.CreateEncryptor())
					cipher = enc.TransformFinalBlock(plain, 0, plain.Length);
				byte[] body = salt.Concat(aes.IV).Concat(cipher).ToArray();
				return Convert.ToBase64String(body.Concat(hmac.ComputeHash(body)).ToArray());
			 }
		 }
		// Text that is not such a cipher, or the wrong pass phrase, gives "".
		public static string Decrypt(string sCipherText, string sPassPhrase)
		 {
			if(string.IsNullOrEmpty(sCipherText))
				return "";
			try
			 {
				byte[] all = Convert.FromBase64String(sCipherText);
				if(all.Length < 80)
					return "";
				byte[] body = all.Take(all.Length - 32).ToArray();
				byte[] keys = SecretKeys(sPassPhrase, body.Take(16).ToArray());
				using(HMACSHA256 hmac = new HMACSHA256(keys.Skip(32).ToArray()))
					if(!hmac.ComputeHash(body).SequenceEqual(all.Skip(body.Length)))
						return "";
				using(Aes aes = Aes.Create())
				 {
					aes.Key = keys.Take(32).ToArray();
					aes.IV = body.Skip(16).Take(16).ToArray();
					using(ICryptoTransform dec = aes.CreateDecryptor())
						return Encoding.UTF8.GetString(dec.TransformFinalBlock(body, 32, body.Length - 32));
				 }
			 }
			catch(Exception)
			 { }
			return "";
		 }
		public static bool IsEncrypted(string sText, string sPassPhrase) { return !string.IsNullOrEmpty(sText) && Decrypt(sText, sPassPhrase).Length > 0; }
		public static string ConvertBase64ToUrlString(string sBase64) { return (sBase64 ?? "").TrimEnd('=').Replace('+', '-').Replace('/', '_'); }
		public static string ConvertUrlStringToBase64(string sUrl)
		 {
			string s = (sUrl ?? "").Replace('-', '+').Replace('_', '/');
			return s + new string('=', (4 - s.Length % 4) % 4);
		 }

		public static bool AuthenticateActiveDirectory(string sLdap, string sUsername, string sPassword, out string sError)
		 {
			sError = "";
			if(string.IsNullOrEmpty(sUsername) || string.IsNullOrEmpty(sPassword))
			 {
				sError = "Username and password are required";
				return false;
			 }
			try
			 {
				using(System.DirectoryServices.DirectoryEntry Entry = new System.DirectoryServices.DirectoryEntry(sLdap, sUsername, sPassword))
				 {
					object o = Entry.NativeObject;	// binds, so a wrong password throws here
					return o != null;
				 }
			 }
			catch(Exception e)
			 {
				sError = e.Message;
			 }
			return false;
		 }
		#endregion

		#region SQL
		// Escapes the LIKE wildcards so a value matches literally (SQL Server bracket form).
		public static string SqlEscapeLikeCharacters(string sValue)
		 {
			if(string.IsNullOrEmpty(sValue))
				return "";
			return sValue.Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]");
		 }
		public static string StripBrackets(string sValue)
		 {
			if(string.IsNullOrEmpty(sValue))
				return sValue ?? "";
			if(sValue.StartsWith("[") && sValue.EndsWith("]"))
				return sValue.Substring(1, sValue.Length - 2);
			return sValue;
		 }
		public static string StripAllBrackets(string sValue) { return (sValue ?? "").Replace("[", "").Replace("]", ""); }
		// "Table.Column" becomes "[Table].[Column]"; parts already bracketed stay.
		public static string CheckAddBrackets(string sDbColumn)
		 {
			if(string.IsNullOrEmpty(sDbColumn))
				return sDbColumn ?? "";
			return string.Join(".", sDbColumn.Split('.').Select(s => s.StartsWith("[") ? s : "[" + s + "]"));
		 }
		public static string DbColumnArrayToCsvWithBrackets(IEnumerable<string> Columns)
		 {
			return string.Join(",", (Columns ?? new string[0]).Select(CheckAddBrackets));
		 }
		public static void StripParentheses(ref string sName)
		 {
			if(string.IsNullOrEmpty(sName))
				return;
			sName = sName.Replace("(", "").Replace(")", "");
		 }
		public static string StripParentheses(string sName) { StripParentheses(ref sName); return sName; }
		public static object ObjectToOneZeroString(object obj)
		 {
			if(obj == null || obj == DBNull.Value)
				return obj;
			return StringToBool(obj) ? "1" : "0";
		 }
		public static object ObjectToBooleanString(object obj)
		 {
			if(obj == null || obj == DBNull.Value)
				return obj;
			return StringToBool(obj) ? "True" : "False";
		 }
		public static bool IsNumeric(DataColumn Column)
		 {
			return Column != null && IsNumericType(Column.DataType);
		 }
		static bool IsNumericType(Type t)
		 {
			return t == typeof(byte) || t == typeof(short) || t == typeof(int) || t == typeof(long) || t == typeof(float)
				|| t == typeof(double) || t == typeof(decimal) || t == typeof(sbyte) || t == typeof(ushort) || t == typeof(uint) || t == typeof(ulong);
		 }
		#endregion

		#region Lists and text
		// Splits one delimited line: fields may be quoted ("a, b"), with "" for a quote inside.
		// An empty line gives no fields.
		public static string[] SplitFields(string sLine, char chSep)
		 {
			if(string.IsNullOrEmpty(sLine))
				return new string[0];
			List<string> Fields = new List<string>();
			StringBuilder sb = new StringBuilder();
			bool bQuoted = false;
			for(int i = 0; i < sLine.Length; i++)
			 {
				char c = sLine[i];
				if(bQuoted)
				 {
					if(c == '"' && i + 1 < sLine.Length && sLine[i + 1] == '"') { sb.Append('"'); i++; }
					else if(c == '"') bQuoted = false;
					else sb.Append(c);
				 }
				else if(c == '"') bQuoted = true;
				else if(c == chSep) { Fields.Add(sb.ToString()); sb.Clear(); }
				else sb.Append(c);
			 }
			Fields.Add(sb.ToString());
			return Fields.ToArray();
		 }
		// Joins fields with commas, quoting those that hold a comma, quote or line break.
		public static string ArrayToCsv(string[] Values)
		 {
			if(Values == null)
				return "";
			return string.Join(",", Values.Select(s =>
				{
				s = s ?? "";
				if(s.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) >= 0)
					return "\"" + s.Replace("\"", "\"\"") + "\"";
				return s;
				}));
		 }
		public static List<string> StringToLines(string sText)
		 {
			if(string.IsNullOrEmpty(sText))
				return new List<string>();
			return sText.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n').ToList();
		 }
		public static string AddToCommaSepList(string sList, string sAdd, bool bAddSpace)
		 {
			if(string.IsNullOrEmpty(sList))
				return sAdd ?? "";
			if(string.IsNullOrEmpty(sAdd))
				return sList;
			return sList + (bAddSpace ? ", " : ",") + sAdd;
		 }
		public static string RemoveFromCommaSepList(string sList, string sRemove)
		 {
			if(string.IsNullOrEmpty(sList))
				return "";
			var Items = sList.Split(',').Where(s => string.Compare(s.Trim(), sRemove?.Trim(), true) != 0);
			return string.Join(",", Items.Select(s => s.Trim()).Where(s => s.Length > 0));
		 }
		public static string DeleteLeadingAndTrailingCommas(string sValue) { return (sValue ?? "").Trim().Trim(','); }
		// "Name[3.5h],Other[2h]" gives the names and their hours.
		public static void ParseCommaBracketString(string sValue, out List<string> Names, out List<double> Values)
		 {
			Names = new List<string>();
			Values = new List<double>();
			foreach(string sItem in (sValue ?? "").Split(','))
			 {
				string s = sItem.Trim();
				if(s.Length == 0)
					continue;
				int n = s.LastIndexOf('[');
				int m = s.LastIndexOf(']');
				if(n < 0 || m < n)
				 {
					Names.Add(s);
					Values.Add(0);
					continue;
				 }
				Names.Add(s.Substring(0, n).Trim());
				Values.Add(StringToDouble(s.Substring(n + 1, m - n - 1).Trim().TrimEnd('h', 'H', '%')));
			 }
		 }
		// Characters not allowed in file names become '-'.
		public static string ReplaceInvalidChars(string sValue)
		 {
			if(string.IsNullOrEmpty(sValue))
				return sValue ?? "";
			foreach(char c in Path.GetInvalidFileNameChars().Concat(new char[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }))
				sValue = sValue.Replace(c, '-');
			return sValue;
		 }
		public static bool HasAlphaChars(string s) { return (s ?? "").Any(char.IsLetter); }
		public static bool HasNumericChars(string s) { return (s ?? "").Any(char.IsDigit); }
		public static bool HasSpaceChars(string s) { return (s ?? "").Any(char.IsWhiteSpace); }
		public static bool HasSpecialChars(string s) { return (s ?? "").Any(c => !char.IsLetterOrDigit(c) && !char.IsWhiteSpace(c)); }
		public static string FirstCharToUpper(string s) { return string.IsNullOrEmpty(s) ? "" : char.ToUpper(s[0]) + s.Substring(1); }
		// "hh:mm" shows hours as hours and minutes (7.25 gives 7:15); otherwise two decimals.
		public static string DoubleToStringByFormat(double dValue, string sFormat)
		 {
			if(string.Compare(sFormat, "hh:mm", true) == 0)
			 {
				long nMinutes = (long)Math.Round(Math.Abs(dValue) * 60);
				return (dValue < 0 && nMinutes > 0 ? "-" : "") + (nMinutes / 60).ToString() + ":" + (nMinutes % 60).ToString("00");
			 }
			return dValue.ToString("F2");
		 }
		public static double RoundToNearest(double dValue, double dInterval, double dMidpoint)
		 {
			if(dInterval <= 0)
				return dValue;
			return Math.Floor(dValue / dInterval + dMidpoint) * dInterval;
		 }
		#endregion

		#region JSON and XML
		// JSON objects become Dictionary<string, object>, arrays List<object>, numbers long or
		// double, true/false bool, null null. Text that is not a JSON object gives an empty dictionary.
		public static Dictionary<string, object> ParseJSON(string sJson)
		 {
			try
			 {
				using(System.Text.Json.JsonDocument Doc = System.Text.Json.JsonDocument.Parse(sJson ?? ""))
					return JsonToObject(Doc.RootElement) as Dictionary<string, object> ?? new Dictionary<string, object>();
			 }
			catch(Exception)
			 { }
			return new Dictionary<string, object>();
		 }
		static object JsonToObject(System.Text.Json.JsonElement e)
		 {
			switch(e.ValueKind)
			 {
				case System.Text.Json.JsonValueKind.Object:
					Dictionary<string, object> d = new Dictionary<string, object>();
					foreach(var p in e.EnumerateObject())
						d[p.Name] = JsonToObject(p.Value);
					return d;
				case System.Text.Json.JsonValueKind.Array:
					return e.EnumerateArray().Select(JsonToObject).ToList();
				case System.Text.Json.JsonValueKind.String:
					return e.GetString();
				case System.Text.Json.JsonValueKind.Number:
					long l;
					if(e.TryGetInt64(out l))
						return l;
					return e.GetDouble();
				case System.Text.Json.JsonValueKind.True:
					return true;
				case System.Text.Json.JsonValueKind.False:
					return false;
			 }
			return null;
		 }
		public static bool IsJsonString(string sText)
		 {
			if(string.IsNullOrEmpty(sText))
				return false;
			sText = sText.Trim();
			if(!(sText.StartsWith("{") || sText.StartsWith("[")))
				return false;
			try
			 {
				using(System.Text.Json.JsonDocument.Parse(sText))
					return true;
			 }
			catch(Exception)
			 { }
			return false;
		 }
		// Public fields and properties of the object, dates as ISO text.
		public static string ToJson(object Value)
		 {
			return System.Text.Json.JsonSerializer.Serialize(Value, Value?.GetType() ?? typeof(object),
				new System.Text.Json.JsonSerializerOptions { IncludeFields = true });
		 }
		// Attributes become string members, child elements nested objects (repeated names an array).
		public static string XmlToJsonString(XElement Element)
		 {
			if(Element == null)
				return "{}";
			return System.Text.Json.JsonSerializer.Serialize(XElementToObject(Element));
		 }
		static object XElementToObject(XElement Element)
		 {
			if(!Element.HasAttributes && !Element.HasElements)
				return Element.Value;
			Dictionary<string, object> d = new Dictionary<string, object>();
			foreach(XAttribute a in Element.Attributes())
				d[a.Name.LocalName] = a.Value;
			foreach(var g in Element.Elements().GroupBy(x => x.Name.LocalName))
				d[g.Key] = g.Count() == 1 ? XElementToObject(g.First()) : (object)g.Select(XElementToObject).ToList();
			return d;
		 }
		public static string XmlSerializeOject<T>(T Value)
		 {
			if(Value == null)
				return "";
			XmlSerializer Serializer = new XmlSerializer(Value.GetType());
			using(StringWriter Writer = new StringWriter())
			 {
				Serializer.Serialize(Writer, Value);
				return Writer.ToString();
			 }
		 }
		public static object XmlDeserializeObject(Type ObjectType, string sXml)
		 {
			if(ObjectType == null || string.IsNullOrEmpty(sXml))
				return null;
			try
			 {
				XmlSerializer Serializer = new XmlSerializer(ObjectType);
				using(StringReader Reader = new StringReader(sXml))
					return Serializer.Deserialize(Reader);
			 }
			catch(Exception)
			 { }
			return null;
		 }
		public static XElement FindXElement(XElement xmlParent, string sName)
		{
			try
			{
				return xmlParent.Descendants(sName).FirstOrDefault();
			}
			catch (Exception ex) { string msg = ex.Message; }
			return null;
		}
		public static string DataTableToHtml(DataTable Table, string sTableClass, string sHeaderRowClass, string sFooterRowClass, string sRowClass, string sColClass)
		 {
			StringBuilder sb = new StringBuilder();
			sb.Append("<table class=\"" + sTableClass + "\">");
			if(Table != null)
			 {
				sb.Append("<tr class=\"" + sHeaderRowClass + "\">");
				foreach(DataColumn Col in Table.Columns)
					sb.Append("<th class=\"" + sColClass + "\">" + System.Net.WebUtility.HtmlEncode(Col.Caption) + "</th>");
				sb.Append("</tr>");
				foreach(DataRow Row in Table.Rows)
				 {
					sb.Append("<tr class=\"" + sRowClass + "\">");
					foreach(DataColumn Col in Table.Columns)
						sb.Append("<td class=\"" + sColClass + "\">" + System.Net.WebUtility.HtmlEncode(Row[Col]?.ToString() ?? "") + "</td>");
					sb.Append("</tr>");
				 }
			 }
			sb.Append("</table>");
			return sb.ToString();
		 }
		#endregion


		#region Windows and processes (from st, for wip and ra)
		const int SW_RESTORE = 9;
		[System.Runtime.InteropServices.DllImport("User32.dll")] static extern bool SetForegroundWindow(IntPtr handle);
		[System.Runtime.InteropServices.DllImport("User32.dll")] static extern bool ShowWindow(IntPtr handle, int nCmdShow);
		[System.Runtime.InteropServices.DllImport("User32.dll")] static extern bool IsIconic(IntPtr handle);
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
		public static void BringProcessToFront(Process process)
		 {
			if (process == null)
				return;

			IntPtr handle = process.MainWindowHandle;
			try
			 {
				if (IsIconic(handle))
				 {
					ShowWindow(handle, SW_RESTORE);
				 }

				SetForegroundWindow(handle);
			 }
			catch(EntryPointNotFoundException)
			 { }	// Mono's user32 has none of these: the other copy stays where it is
		 }
		public static void ExitApp(string sMsg)
		 {
			// display the message to the user even if we fail somewhere after here
			if(string.IsNullOrEmpty(sMsg) == false)
				MessageBox.Show(sMsg);

			Cursor.Current = Cursors.WaitCursor;
			Environment.Exit(0);
		 }
		// The account a process runs under: DOMAIN\user on Windows, the uid on Linux (/proc).
		// "" when it cannot be read.
		public static string GetProcessUser(Process process)
		 {
			try
			 {
				if(Environment.OSVersion.Platform == PlatformID.Unix)
				 {
					foreach(string sLine in File.ReadLines("/proc/" + process.Id + "/status"))
						if(sLine.StartsWith("Uid:"))
							return sLine.Substring(4).Trim().Split('\t', ' ')[0];
					return "";
				 }
				IntPtr Token;
				if(!OpenProcessToken(process.Handle, 8 /* TOKEN_QUERY */, out Token))
					return "";
				try
				 {
					using(System.Security.Principal.WindowsIdentity Identity = new System.Security.Principal.WindowsIdentity(Token))
						return Identity.Name;
				 }
				finally
				 {
					CloseHandle(Token);
				 }
			 }
			catch(Exception)
			 { }
			return "";
		 }
		[System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true)] static extern bool OpenProcessToken(IntPtr ProcessHandle, uint DesiredAccess, out IntPtr TokenHandle);
		[System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)] static extern bool CloseHandle(IntPtr hObject);
		// How many processes of this name run under the current process's user (this one included).
		public static int CountProcessesForThisUserByName(string sProcessName)
		 {
			string sUser = GetProcessUser(Process.GetCurrentProcess());
			int nCount = 0;
			foreach(Process process in Process.GetProcessesByName(sProcessName))
				if(string.Compare(GetProcessUser(process), sUser, true) == 0)
					nCount++;
			return nCount;
		 }
		#endregion

		#region Colors and drawing
		public static Color SwapRedAndBlue(Color cr)		// from 012_radata
		{
			return Color.FromArgb((int)cr.B, (int)cr.G, (int)cr.R);
		}
		public static Color Darken(Color c, float fFactor)	// from SimpleChart, kept within 0..255
		{
			return Color.FromArgb(c.A, Math.Min(255, (int)(c.R * fFactor)), Math.Min(255, (int)(c.G * fFactor)), Math.Min(255, (int)(c.B * fFactor)));
		}
		public static string ColorToHexString(Color c) { return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2"); }
		// The stored form StringToColor reads: 0x00BBGGRR as a number; black (0) and an empty
		// color give "" (ColorToStringAllowResultZero keeps the 0).
		public static string ColorToString(Color c)
		 {
			if(c.IsEmpty || ((c.B << 16) | (c.G << 8) | c.R) == 0)
				return "";
			return ColorToStringAllowResultZero(c);
		 }
		public static string ColorToStringAllowResultZero(Color c) { return ((c.B << 16) | (c.G << 8) | c.R).ToString(); }

		// from st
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
		// Rounded on the top corners only, square at the bottom.
		public static void FillHalfRoundedRectangle(Graphics graphics, Brush brush, RectangleF bounds, float cornerRadius)
		 {
			float d = cornerRadius * 2;
			using (GraphicsPath path = new GraphicsPath())
			 {
				path.AddArc(bounds.X, bounds.Y, d, d, 180, 90);
				path.AddArc(bounds.Right - d, bounds.Y, d, d, 270, 90);
				path.AddLine(bounds.Right, bounds.Bottom, bounds.X, bounds.Bottom);
				path.CloseFigure();
				graphics.FillPath(brush, path);
			 }
		 }
		#endregion

		#region Dates
		public static DateTime GetToday() { return DateTime.Now.Date; }			// from 015_wipdata
		public static DateTime GetTomorrow() { return GetToday().AddDays(1); }	// from 015_wipdata
		public static DateTime GetYesterday() { return GetToday().AddDays(-1); }
		public static void GetToday(out DateTime Start, out DateTime End) { Start = GetToday(); End = Start.AddDays(1); }
		public static void GetYesterday(out DateTime Start, out DateTime End) { Start = GetYesterday(); End = Start.AddDays(1); }
		// The first day of the week holding Date (from 015_wipdata's GetThisWeek, any start day)
		public static DateTime GetFirstDayOfWeek(DayOfWeek WeekStart, DateTime Date)
		 {
			DateTime day = Date.Date;
			while (day.DayOfWeek != WeekStart)
				day = day.AddDays(-1);
			return day;
		 }
		public static DateTime ThisWeek(DayOfWeek WeekStart = DayOfWeek.Monday) { return GetFirstDayOfWeek(WeekStart, DateTime.Now); }
		public static DateTime LastWeek(DayOfWeek WeekStart = DayOfWeek.Monday) { return ThisWeek(WeekStart).AddDays(-7); }
		public static DateTime NextWeek(DayOfWeek WeekStart = DayOfWeek.Monday) { return ThisWeek(WeekStart).AddDays(7); }
		public static DateTime ThisMonth() { return new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1); }
		public static DateTime LastMonth() { return ThisMonth().AddMonths(-1); }
		public static DateTime NextMonth() { return ThisMonth().AddMonths(1); }
		public static DateTime NextYear() { return new DateTime(DateTime.Now.Year + 1, 1, 1); }
		public static DateTime LastYear() { return new DateTime(DateTime.Now.Year - 1, 1, 1); }
		public static DateTime LastDays(int nDays) { return GetToday().AddDays(-nDays); }
		public static DateTime NextDays(int nDays) { return GetToday().AddDays(nDays); }
		public static DateTime GetNextMonth(DateTime Date) { return new DateTime(Date.Year, Date.Month, 1).AddMonths(1); }
		public static bool SameDay(DateTime a, DateTime b) { return a.Date == b.Date; }
		public static DateTime MaxDate(DateTime a, DateTime b) { return a > b ? a : b; }
		public static DateTime MinDate(DateTime a, DateTime b) { return a < b ? a : b; }
		// Two ranges meet when each starts before the other ends.
		public static bool DatesIntersect(DateTime Start1, DateTime End1, DateTime Start2, DateTime End2) { return Start1 < End2 && Start2 < End1; }
		public static string GetShortDayOfWeekName(DateTime Date) { return CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedDayName(Date.DayOfWeek); }
		public static string GetMonthYearString(DateTime t)		// from 012_radata
        {
            return t.Month.ToString("00") + "-" + t.Year.ToString();
        }
        public static string GetQuarterString(DateTime t)		// from 012_radata
        {
            string sRet;
            int qtr = 1;
            int iMo = t.Month;
            if (iMo >= 1 && iMo <= 3) qtr = 1;
            if (iMo >= 4 && iMo <= 6) qtr = 2;
            if (iMo >= 7 && iMo <= 9) qtr = 3;
            if (iMo >= 10 && iMo <= 12) qtr = 4;

            int iYr = t.Year;
            iYr -= iYr >= 2000 ? 2000 : 1900;

            sRet = "Q" + qtr.ToString() + " " + iYr.ToString();

            return sRet;
        }
		// Date ranges: Start is the first day, End the day after the last (exclusive).
		public static void GetThisWeek(DayOfWeek WeekStart, out DateTime Start, out DateTime End) { Start = ThisWeek(WeekStart); End = Start.AddDays(7); }
		public static void GetLastWeek(DayOfWeek WeekStart, out DateTime Start, out DateTime End) { Start = LastWeek(WeekStart); End = Start.AddDays(7); }
		public static void GetNextWeek(DayOfWeek WeekStart, out DateTime Start, out DateTime End) { Start = NextWeek(WeekStart); End = Start.AddDays(7); }
		public static void GetThisMonth(out DateTime Start, out DateTime End) { Start = ThisMonth(); End = Start.AddMonths(1); }
		public static void GetLastMonth(out DateTime Start, out DateTime End) { Start = LastMonth(); End = Start.AddMonths(1); }
		public static void GetNextMonth(out DateTime Start, out DateTime End) { Start = NextMonth(); End = Start.AddMonths(1); }
		public static void GetThisQtr(out DateTime Start, out DateTime End) { Start = new DateTime(DateTime.Now.Year, (DateTime.Now.Month - 1) / 3 * 3 + 1, 1); End = Start.AddMonths(3); }
		public static void GetLastQtr(out DateTime Start, out DateTime End) { GetThisQtr(out End, out Start); Start = End.AddMonths(-3); }
		public static void GetThisYear(out DateTime Start, out DateTime End) { Start = new DateTime(DateTime.Now.Year, 1, 1); End = Start.AddYears(1); }
		public static void GetLastYear(out DateTime Start, out DateTime End) { Start = LastYear(); End = Start.AddYears(1); }
		public static void GetLastDays(out DateTime Start, out DateTime End, int nDays) { End = GetTomorrow(); Start = LastDays(nDays); }
		public static void GetNextDays(out DateTime Start, out DateTime End, int nDays) { Start = GetToday(); End = NextDays(nDays + 1); }
		#endregion

		#region Folders
		// CodeBase is where the assembly was loaded from, not a shadow copy (ASP.NET, test runners).
		public static string AssemblyDirectory() { return Path.GetDirectoryName(new Uri(typeof(Globals).Assembly.CodeBase).LocalPath); }
		static string CheckCreate(string sDirectory, bool bCreate)
		 {
			if(bCreate && !Directory.Exists(sDirectory))
			 {
				try { Directory.CreateDirectory(sDirectory); }
				catch(Exception) { }
			 }
			return sDirectory;
		 }
		static string DocumentsFolder(Environment.SpecialFolder Folder)
		 {
			string s = Environment.GetFolderPath(Folder);
			if(string.IsNullOrEmpty(s))
				s = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
			if(string.IsNullOrEmpty(s))
				s = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			return s;
		 }
		public static string GetUserDocumentsStDirectory(bool bCreate = true) { return CheckCreate(Path.Combine(DocumentsFolder(Environment.SpecialFolder.MyDocuments), "FenmeNex"), bCreate); }
		public static string GetPublicDocumentsStDirectory(bool bCreate = true) { return CheckCreate(Path.Combine(DocumentsFolder(Environment.SpecialFolder.CommonDocuments), "FenmeNex"), bCreate); }
		public static string GetUserDocumentsReportsDirectory() { return CheckCreate(Path.Combine(GetUserDocumentsStDirectory(), "Reports"), true); }
		public static string GetUserDocumentsCustomReportsDirectory() { return CheckCreate(Path.Combine(GetUserDocumentsStDirectory(), "Custom Reports"), true); }
		public static string GetUserDocumentsInvoiceTemplatesDirectory() { return CheckCreate(Path.Combine(GetUserDocumentsStDirectory(), "Invoice Templates"), true); }
		public static string GetUserDocumentsInvoicesDirectory() { return CheckCreate(Path.Combine(GetUserDocumentsStDirectory(), "Invoices"), true); }
		public static string GetUserDocumentsExportDirectory() { return CheckCreate(Path.Combine(GetUserDocumentsStDirectory(), "Export"), true); }
		public static string GetUserDocumentsStInstallerDirectory() { return CheckCreate(Path.Combine(GetUserDocumentsStDirectory(), "Installer"), true); }
		public static string GetPublicDocumentsReportsDirectory() { return Path.Combine(GetPublicDocumentsStDirectory(false), "Reports"); }
		public static string GetPublicDocumentsInvoiceTemplatesDirectory() { return Path.Combine(GetPublicDocumentsStDirectory(false), "Invoice Templates"); }
		public static string GetExeReportsDirectory() { return Path.Combine(AssemblyDirectory(), "Reports"); }
		public static string GetExeInvoiceTemplatesDirectory() { return Path.Combine(AssemblyDirectory(), "Invoice Templates"); }
		public static string GetTempDirectory(string sSubfolder) { return CheckCreate(Path.Combine(Path.GetTempPath(), sSubfolder ?? ""), true); }
		public static string GetDownloadsTempExportsDirectory() { return GetTempDirectory(Path.Combine("FenmeNex", "Exports")); }
		public static bool IsDirectoryEmpty(string sDirectory) { return !Directory.Exists(sDirectory) || !Directory.EnumerateFileSystemEntries(sDirectory).Any(); }
		public static string FindFirstOdbcFileDsn(string sDirectory)
		 {
			if(string.IsNullOrEmpty(sDirectory) || !Directory.Exists(sDirectory))
				return "";
			return Directory.GetFiles(sDirectory, "*.dsn").OrderBy(s => s).FirstOrDefault() ?? "";
		 }
		// A report under the program's or the public Reports folder is a stock report.
		public static bool IsReportPathnameStockLocation(string sPathname, out string sDescription)
		 {
			sDescription = "";
			if(string.IsNullOrEmpty(sPathname))
				return false;
			string sFull = Path.GetFullPath(sPathname);
			if(sFull.StartsWith(Path.GetFullPath(GetExeReportsDirectory()) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
				sDescription = "Installed with the program";
			else if(sFull.StartsWith(Path.GetFullPath(GetPublicDocumentsReportsDirectory()) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
				sDescription = "Public documents reports";
			return sDescription.Length > 0;
		 }
		// A report path saved on another machine ("...\Reports\Sub\x.rpx") is moved under this
		// program's Reports folder; a path without a Reports folder comes back unchanged.
		public static string CheckReportReportsSubfolderTags(string sPathname)
		 {
			if(string.IsNullOrEmpty(sPathname))
				return sPathname ?? "";
			string[] Parts = sPathname.Split('\\', '/');
			int n = Array.FindLastIndex(Parts, s => string.Compare(s, "Reports", true) == 0);
			if(n < 0)
				return sPathname;
			return Path.Combine(new string[] { GetExeReportsDirectory() }.Concat(Parts.Skip(n + 1)).ToArray());
		 }
		#endregion
		}
	}
