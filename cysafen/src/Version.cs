using System;
using System.Data.OleDb;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using cysafen;

namespace cysafen
{
	public class Version
	{
		public GlobalVars GlobalVars;

		public Version (GlobalVars gv)
		{
			GlobalVars = gv;
		}


		static public string sVer
		{
			get {
				FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
				string[] versionParts = info.FileVersion.Split('.');

				if (versionParts != null && versionParts.Length >= 2)
					return versionParts[0] + "." + versionParts[1];

				return info.FileVersion;
			}
		}


		static public double dVer
		{
			get {
				return Globals.StringToDouble(sVer);
			}
		}


		/// <summary>
		/// The cast truncates toward zero, so 5.2 gives 5.
		/// </summary>
		static public int MajorVersion
		{
			get {
				return (int)dVer;
			}
		}

		/// <summary>
		/// This constructor leaves GlobalVars null, so the name-based properties fall back to their
		/// built-in defaults.
		/// </summary>
		public Version ()
		{
		}

		public string Copyright
		{
			get {
				string sCompanyName;
				if (GlobalVars != null && !string.IsNullOrEmpty(GlobalVars.sCompanyName))
					sCompanyName = GlobalVars.sCompanyName;
				else
					sCompanyName = "Renvotix, Inc.";

				// Get the copyright from the assembly
				Assembly entryAssembly = Assembly.GetEntryAssembly();
				// Assembly.GetEntryAssembly returns null when no managed entry point started the
				// process, so the assembly that holds BaseDataSet is used instead.
				if (entryAssembly == null)
					entryAssembly = new BaseDataSet(GlobalVars).GetType().Assembly;

				if (entryAssembly != null && entryAssembly.Location != null)
				{
					string cr = FileVersionInfo.GetVersionInfo(entryAssembly.Location).LegalCopyright;
					if (!string.IsNullOrEmpty(cr))
						return cr.Replace("Renvotix, Inc.", sCompanyName);
				}

				// The assembly didn't have a copyright field, so build a copyright string on-the-fly
				return "Copyright © " + DateTime.Now.Year + " " + sCompanyName;
			}
		}


		public string AllRightsReserved {
			get {
				 return (GlobalVars != null && !string.IsNullOrEmpty(GlobalVars.sCompanyName) ? GlobalVars.sCompanyName : "Renvotix, Inc.") + " All Rights Reserved";
			}
		}


		public string Trademarked {
			get {
				string sName;
				if (GlobalVars != null && !string.IsNullOrEmpty(GlobalVars.sAppName))
					sName = GlobalVars.sAppName;
				else
					sName = "FenmeNex";

				// Get the trademark from the assembly
				Assembly entryAssembly = Assembly.GetEntryAssembly();
				if (entryAssembly == null)
					entryAssembly = new BaseDataSet(GlobalVars).GetType().Assembly;

				if (entryAssembly != null && entryAssembly.Location != null)
				{
					string tm = FileVersionInfo.GetVersionInfo(entryAssembly.Location).LegalTrademarks;
					if (!string.IsNullOrEmpty(tm))
						return tm.Replace("FenmeNex", sName);
				}

				// The assembly didn't have a trademark field, so build a trademark string on-the-fly
				return sName + "® is a registered trademark";
			}
		}

		static public string BuildDateAsText
		{
			get {
				return cysafen.Properties.Resources.BuildDate;
			}
		}

		static public DateTime BuildDate
		{
			get {
				return Globals.StringToDateTime(cysafen.Properties.Resources.BuildDate);
			}
		}
	}
}
