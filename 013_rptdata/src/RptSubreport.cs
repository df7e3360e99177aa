/*
 * Embeds another report file in a parent report. A path arrives from the property grid
 * (SetPathname) or from saved XML (Load). LoadSubreport then resolves it through FindSubreport's
 * folder search and builds a nested RptReport. The nested report shares the parent's sSQLConnect.
 * AddToDisplayDocument renders the loaded report into the parent's display, or shows an error text
 * box when SubReport is null. Save writes the path, filter SQL and flag back as XML.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Linq;
using cysafen;

namespace rptdata
{
	#region RptSubreport

	public class RptSubreport : RptObject
	{
		#region Global variables

		public string sPathname;
		/// <summary>
		/// Null until LoadSubreport succeeds. It is reset to null whenever loading fails.
		/// </summary>
		public RptReport SubReport;
		public string sSubreportSQL;
		public bool bApplyUserFilter = false;
		/// <summary>
		/// Only LoadSubreport updates this field. AddToDisplayDocument declares a local of the same
		/// name, which shadows it.
		/// </summary>
		public bool bFileExists = false;

		#endregion

		#region Constructors

		public RptSubreport(GlobalVars gv) : base(gv)
		{
			
		}

		#endregion

		#region Overridden functions

		public override string ToString()
		{
			return sPathname + "," + sSubreportSQL;
		}

		public override void AddToDisplayDocument()
		{
			// Implements it's own layout - no need to call the base class

			Report.SetSubreportFilter(this);
			// Moves the parent's display position down by this element's Y offset before the
			// subreport content is added.
			Report.AddDisplayDocumentYInches(dYPosInches);

			if (SubReport != null)
			{
				string sLoopDisplayDocumentxml;
				string sLoopPageDocumentxml;

				// Builds the nested report with the parent's display options. The page document
				// output is discarded.
				SubReport.BuildDisplay(Report.ReportDisplayOptions, out sLoopDisplayDocumentxml, out sLoopPageDocumentxml);
				
				// The nested display XML is handed to the parent, keyed by the subreport path.
				Report.AddSubprojectSql(sPathname, sLoopDisplayDocumentxml);

			}
			else
			{
				// Error choice: an empty path gives "No pathname supplied", and a missing file
				// gives "Path does not exist". An existing file whose load failed falls through to
				// "SubReport has no report object".
				bool bFileExists = File.Exists(sPathname);
				string sError = "";

				if (!bFileExists)
				{
					if (string.IsNullOrEmpty(sPathname))
						sError = "No pathname supplied";
					else
						sError = "Path does not exist: " + sPathname;
				}

				if (string.IsNullOrEmpty(sError))
					sError = "SubReport has no report object";

				// A placeholder text 7 by 4 inches at the origin carries the error. The parent's
				// position then advances by its 4-inch height.
				RptText RptText = new RptText(Report.GlobalVars);
				RptText.Report = Report;
				RptText.sText = sError;
				RptText.dXPosInches = 0;
				RptText.dYPosInches = 0;
				RptText.dWidthInches = 7;
				RptText.dHeightInches = 4;
				RptText.AddToDisplayDocument();

				Report.AddDisplayDocumentYInches(RptText.dHeightInches);

			}
		}

		public void SetPathname(object obj)
		{
			string sOldPathname = sPathname;
			// A non-string value gives null here. A FileOpenPathProperty then overrides that with
			// its Text, read through StringValueProperty.
			sPathname = obj as String;
			var fopath = obj as FileOpenPathProperty;
			if (fopath != null)
				sPathname = ((StringValueProperty)obj).Text;
			// Reloads only on a real change, so assigning the same path again leaves the loaded
			// SubReport as it is.
			if (sOldPathname != sPathname)
			{
				string sError;
				LoadSubreport(out sError);
			}
		}

		#endregion

		#region Gui functions
		public override string GetDesignText()
		{
			if (string.IsNullOrEmpty(sPathname))
				return "Subreport";
			return System.IO.Path.GetFileName(sPathname);
		}

		public override object GetPropertyObjectValue(string sProperty)
		{
			switch (sProperty)
			{
				case "Path":
					// The property shows the full path with the bare file name as its display
					// text.
					return new FileOpenPathProperty(sPathname, Path.GetFileName(sPathname));
				case "Filter subreport SQL":
					return new MultilineTextProperty(sSubreportSQL);
				case "Apply user filter":
					return bApplyUserFilter;
				default:
					return base.GetPropertyObjectValue(sProperty);
			}
		}

		public override void SetPropertyObjectValue(string sProperty, object obj)
		{
			string sValue = obj as String;
			double d = Globals.StringToDouble(sValue);

			if (obj is double)
				d = (double)obj;
			
			switch (sProperty)
			{
				case "Path":
					SetPathname(obj);
					break;
				case "Filter subreport SQL":
					sSubreportSQL = obj as String;
					break;
				case "Apply user filter":
					// Globals.StringToBool receives the raw value, not the string cast.
					bApplyUserFilter = Globals.StringToBool(obj);
					break;
				default:
					base.SetPropertyObjectValue(sProperty, obj);
					break;
			}
		}
		#endregion

		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
		{		
			return base.GetPropertyComboBoxListChoices(sProperty, bAddAllOption, bAddNoneOption);
		}


		#region Load/save functions
		/// <summary>
		/// The path FindSubreport resolved replaces sPathname, so a saved report stores the
		/// resolved location rather than the typed one.
		/// </summary>
		public bool LoadSubreport(out string sError)
		{
			sError = "";

			string sEr;
			// FindSubreport's own error text is discarded. An empty result keeps sPathname
			// unchanged.
			string sFound = FindSubreport(out sEr);
			if (!string.IsNullOrEmpty(sFound))
				sPathname = sFound;
			bFileExists = System.IO.File.Exists(sPathname);

			if (bFileExists)
			{
				SubReport = new RptReport(Report.GlobalVars);

				// The nested report reuses the parent's sSQLConnect and is linked back to it
				// through AddToReport.
				SubReport.sSQLConnect = Report.sSQLConnect;
				SubReport.AddToReport = Report;

				string sMsg;
				bool bOK = SubReport.LoadFromFileOrRecord(sPathname, out sMsg);
				if (!bOK)
				{
					sError += "Subreport load: " + sMsg;
					// Clearing SubReport makes AddToDisplayDocument show the error text instead of
					// stale content.
					SubReport = null;
					return false;
				}
				return true;
			}
			else
			{
				sError = "File does not exist: " + sPathname;
				SubReport = null;
				return false;
			}
		}

		public override bool Load(XElement XElement, ref string sError)
		{
			bool bOK = base.Load(XElement, ref sError);
			if (!bOK)
				return false;

			try
			{
				RptReport.GetXlmValue(XElement, "PATHNAME", out sPathname);
				RptReport.GetXlmValue(XElement, "SQLSUB", out sSubreportSQL);
				RptReport.GetXlmValue(XElement, "APPLYUF", true, out bApplyUserFilter);


				// The result is ignored, so a missing or unloadable subreport file still lets Load
				// return true. Any message is left in sError.
				LoadSubreport(out sError);

				return true;

			}
			catch (Exception ex)
			{
				sError += ex.Message;
				return false;
			}
		}

		public override XElement Save()
		{
			XElement XElement = new XElement("OBJSUB");

			// Null strings are written as empty elements, so a later Load reads back "" rather
			// than null.
			XElement.Add(
				new XElement("PATHNAME", sPathname != null ? sPathname : ""),
				new XElement("SQLSUB", sSubreportSQL != null ? sSubreportSQL : ""),
				new XElement("APPLYUF", bApplyUserFilter)
				);
			// Base-class elements are appended after the subreport's own three children.
			base.AddElements(XElement);
			return XElement;
		}
		#endregion

		#region Utility functions

		/// <summary>
		/// Search order: the path as given, then the report's own folder, then a "subreports"
		/// folder beside it, then a "subreports" folder one level up. On a miss it returns the path
		/// as given, not "", so callers must check File.Exists themselves.
		/// </summary>
		public string FindSubreport(out string sError)
		{
			sError = "";
			if (Report == null)
			{
				sError = "No report object";
				return "";
			}

			if (string.IsNullOrEmpty(sPathname))
			{
				sError = "No path supplied";
				return "";
			}

			if (string.IsNullOrEmpty(Report.sPathname))
			{
				sError = "No report path supplied";
				return "";
			}

			// Example: path C:\old\sub.rpt with the report at D:\rpts\main.rpt tries
			// C:\old\sub.rpt, then D:\rpts\sub.rpt, then D:\rpts\subreports\sub.rpt, then
			// D:\subreports\sub.rpt.
			string sFilename = Path.GetFileName(sPathname);
			if (string.IsNullOrEmpty(sFilename))
			{
				sError = "No filename supplied";
				return "";
			}


			if (System.IO.File.Exists(sPathname))
				return sPathname;

			// Find in same folder, or in a subfolder of the current folder called "subreports"

			string sRptFolder = Path.GetDirectoryName(Report.sPathname);
			string sFound = Path.Combine(sRptFolder, sFilename);
			if (System.IO.File.Exists(sFound))
				return sFound;

			// The report folder is recomputed from Report.sPathname rather than reusing the
			// previous value.
			sRptFolder = Path.GetDirectoryName(Report.sPathname);
			sRptFolder = Path.Combine(sRptFolder, "subreports");
			sFound = Path.Combine(sRptFolder, sFilename);
			if (System.IO.File.Exists(sFound))
				return sFound;

			// Check a subfolder named "subreports" one level up
			sRptFolder = Path.GetDirectoryName(Report.sPathname);
			// GetParent returns null at a drive root, where there is no level up to search.
			DirectoryInfo parentDir = Directory.GetParent(sRptFolder);
			if (parentDir == null)
				return sPathname;
			sRptFolder = parentDir.FullName;
			sRptFolder = Path.Combine(sRptFolder, "subreports");

			sFound = Path.Combine(sRptFolder, sFilename);
			if (System.IO.File.Exists(sFound))
				return sFound;
			return sPathname;

		}

		#endregion
	}
	#endregion
}
