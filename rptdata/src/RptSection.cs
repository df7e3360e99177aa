/*
 * Holds one band of a report layout (detail, report, page or group header or footer) and
 * everything done with it. Load reads the band from an XML element, decodes the bracketed
 * line-break tokens and, when no C# script was stored, derives one from the JavaScript script by a
 * fixed chain of text replacements; Save writes it back with the line breaks encoded again. The
 * property-grid methods read and write the band's settings by display name, and group settings are
 * mirrored onto the matching header or footer section. While a document is built,
 * ShouldBuildDisplayDocumentSection decides whether the band appears for the current record, and
 * BuildDisplayDocumentSection runs its script and adds its items in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Linq;
using System.ComponentModel;
using System.CodeDom.Compiler;
using cysafen;

namespace rptdata
{
    public class RptSection
    {
        /// <summary>
        /// Type codes are stored as plain ints in the TYPE element, so the member order here fixes
        /// the saved values.
        /// </summary>
        public enum RPT_SECTION_TYPE
        {
            SCT_TYPE_NONE,
            SCT_DETAIL,
            SCT_HDR_REPORT,
            SCT_FTR_REPORT,
            SCT_HDR_PAGE,
            SCT_FTR_PAGE,
            SCT_HDR_GROUP,
            SCT_FTR_GROUP
        }
        /// <summary>
        /// Runs only when sCSScript is empty, so a C# script loaded from CSSCRIPT or set by the
        /// user is never overwritten. The order matters: brackets replace the call parentheses
        /// before CheckCastFieldObjectToString matches "(Report.Field", and semicolons are added
        /// before the other rewrites.
        /// </summary>
        private void ConvertJavaScriptToCSharp()
        {
            if (string.IsNullOrEmpty(sCSScript) == false)
                return;

            sCSScript = sJSScript;
            CheckReplaceParans(".Field");
            CheckReplaceParans(".Variable");
            CheckReplaceParans(".Special");
            CheckAddSemiColons();
            CheckRemoveReplace();
            CheckCastSwitch();
            CheckConvertVar();
            CheckCastFieldObjectToString();

            CheckConvertLength();
            CheckConvertRound();
            CheckConvertSplit();
            CheckConvertRegularExpressions();
            CheckConvertNewDate();
            CheckConvertMathMethods();

            // A script that held nothing before conversion ends up as the lone ";" appended by
            // CheckAddSemiColons, so it is reset to empty here.
            if (sCSScript == ";")
                sCSScript = "";

            // Collapses doubled semicolons left by the inserts after AddFieldToVariable calls;
            // each pass over ";;" shortens a run by one.
            sCSScript = sCSScript.Replace(";;", ";");
        }
        /// <summary>
        /// Undoes ConvertCrLfForXml: the literal four-character tokens [\r] and [\n] written by
        /// Save become real carriage returns and line feeds again.
        /// </summary>
        private void ConvertXmlCrLf()
        {
            //Database script will contain \r\n, instead of \r\n. Convert it.
            sJSScript = sJSScript.Replace("[\\r]", "\r");
            sJSScript = sJSScript.Replace("[\\n]", "\n");

            sCSScript = sCSScript.Replace("[\\r]", "\r");
            sCSScript = sCSScript.Replace("[\\n]", "\n");
        }
        /// <summary>
        /// Encodes line breaks as the literal text [\r] and [\n], so a saved node holds no CR or LF
        /// characters. Load reverses this through ConvertXmlCrLf.
        /// </summary>
        private string ConvertCrLfForXml(string sScript)
        {
            sScript = sScript.Replace("\r", "[\\r]");
            sScript = sScript.Replace("\n", "[\\n]");
            return sScript;
        }
        /// <summary>
        /// Turns a call such as Report.Field("A.B") into an indexer Report.Field["A.B"] by swapping
        /// the "(" right after the tag for "[" and the first ")" found after it for "]". The
        /// counter stops the loop after 102 replacements, so a tag whose closing parenthesis is
        /// never found cannot keep the loop running forever.
        /// </summary>
        private void CheckReplaceParans(string sTag)
        {
            int iPosOpen = sCSScript.IndexOf(sTag + "(");
            int cnt = 0;

            while (iPosOpen >= 0)
            {
                // Remove and Insert at the same index swap one character in place, so every later
                // position stays valid.
                sCSScript = sCSScript.Remove((iPosOpen + sTag.Length), 1);
                sCSScript = sCSScript.Insert((iPosOpen + sTag.Length), "[");

                for (int imatch = (iPosOpen + sTag.Length); imatch < sCSScript.Length; imatch++)
                {
                    if (sCSScript[imatch] == ')')
                    {
                        sCSScript = sCSScript.Remove(imatch, 1);
                        sCSScript = sCSScript.Insert(imatch, "]");
                        break;
                    }
                }

                if (cnt++ > 100)
                    break;

                // The search restarts from index 0 each time; converted tags no longer match
                // because their "(" is now "[".
                iPosOpen = sCSScript.IndexOf(sTag + "(");
            }
        }
        /// <summary>
        /// Appends a semicolon when the script has none, has no line break, or its first semicolon
        /// comes after the first line break; a one-line "x = 1" becomes "x = 1;".
        /// </summary>
        private void CheckAddSemiColons()
        {
            int iPosCrLf = sCSScript.IndexOfAny("\r\n".ToCharArray());
            int iPosSemiColon = sCSScript.IndexOf(";");

            if (iPosSemiColon < 0 || iPosCrLf < 0 || iPosSemiColon > iPosCrLf)
                sCSScript += ";";

            //Search AddFieldToVariable(), and add a semi-colon if not found.
            int iPosAddVar = sCSScript.IndexOf("AddFieldToVariable", 0);

            while (iPosAddVar >= 0)
            {
                // Takes the first ")" after the name; a call whose argument holds its own
                // parentheses gets the semicolon after the inner one.
                int iPosAddClose = sCSScript.IndexOf(")", iPosAddVar);

                if (iPosAddClose > 0)
                {
                    sCSScript = sCSScript.Insert((iPosAddClose + 1), ";");
                }

                // Searching from one past the last match finds each AddFieldToVariable once, even
                // though the insert shifts the text after it.
                iPosAddVar = sCSScript.IndexOf("AddFieldToVariable", (iPosAddVar + 1));
            }
        }
        /// <summary>
        /// Removes every ".replace(/,/,".")" outright, then renames the remaining JavaScript
        /// replace calls to the .NET String.Replace spelling.
        /// </summary>
        private void CheckRemoveReplace()
        {
            //Remove the .replace(/,/,"."). It does not work with C#.
            string sRemove = ".replace(/,/,\".\")";
            int iFoundRemove = sCSScript.IndexOf(sRemove, 0);

            while (iFoundRemove >= 0)
            {
                sCSScript = sCSScript.Remove(iFoundRemove, sRemove.Length);
                // Rescans from the start because each removal shifts later positions.
                iFoundRemove = sCSScript.IndexOf(sRemove, 0);
            }

            //Change replace( to Replace(
            sCSScript = sCSScript.Replace(".replace(", ".Replace(");
        }
        /// <summary>
        /// Adds an int cast to switch (Number...), with or without the space, so the switch works
        /// on an integer value.
        /// </summary>
        private void CheckCastSwitch()
        {
            sCSScript = sCSScript.Replace("switch (Number", "switch ((int)Number");
            sCSScript = sCSScript.Replace("switch(Number", "switch ((int)Number");
        }
        /// <summary>
        /// Casts field reads to string where they are assigned or appear right after an opening
        /// parenthesis, such as in a comparison.
        /// </summary>
        private void CheckCastFieldObjectToString()
        {
            sCSScript = sCSScript.Replace("= Report.Field", "= (string)Report.Field");
            sCSScript = sCSScript.Replace("(Report.Field", "((string)Report.Field"); //convert to string before comparing strings
        }
        /// <summary>
        /// Every ".length" gets a ToString() first, so it works on any field object, not only on
        /// strings.
        /// </summary>
        private void CheckConvertLength()
        {
            sCSScript = sCSScript.Replace(".length", ".ToString().Length");
        }
        /// <summary>
        /// Only declarations written as "var s..." are rewritten, to string; other var declarations
        /// stay as they are.
        /// </summary>
        private void CheckConvertVar()
        {
            sCSScript = sCSScript.Replace("var s", "string s");
        }
        /// <summary>
        /// Only the name changes. JavaScript rounds halves up, so 2.5 gives 3, while the default
        /// .NET Math.Round rounds halves to even, so 2.5 gives 2.
        /// </summary>
        private void CheckConvertRound()
        {
            //JavaScript Math.round and C# Math.Round is not compatible.
            //C# must be a double. https://stackoverflow.com/questions/33578370/why-does-math-round16-5-return-16-but-math-round17-5-return-18 .
            sCSScript = sCSScript.Replace("Math.round", "Math.Round");
        }
        private void CheckConvertSplit()
        {
            sCSScript = sCSScript.Replace(".split(", ".Split(");
        }
        /// <summary>
        /// Only the two literal patterns / /g and /:/g become the plain strings " " and ":"; no
        /// other regular expression is converted.
        /// </summary>
        private void CheckConvertRegularExpressions()
        {
            sCSScript = sCSScript.Replace("/ /g", "\" \"");
            sCSScript = sCSScript.Replace("/:/g", "\":\"");
        }
        /// <summary>
        /// Every "new Date(" becomes a call to cysafen.Globals.StringToDateTime, with the same
        /// arguments.
        /// </summary>
        private void CheckConvertNewDate()
        {
            sCSScript = sCSScript.Replace("new Date(", "cysafen.Globals.StringToDateTime(");
        }
        private void CheckConvertMathMethods()
        {
            sCSScript = sCSScript.Replace("Math.abs(", "Math.Abs(");
            sCSScript = sCSScript.Replace("Math.min(", "Math.Min(");
            sCSScript = sCSScript.Replace("Math.max(", "Math.Max(");
        }
        /// <summary>
        /// Accepts a plain string or a MultilineTextProperty's text; null is ignored, and any other
        /// type leaves the script unchanged. In each case except null, CompilerResults is cleared,
        /// so the script is compiled again and no earlier compilation is reused.
        /// </summary>
        public void SetScript(Object obj)
        {
            if (obj == null)
                return;

            string sScript = sCSScript;

            if (obj is string)
                sScript = obj as string;

            else if (obj is MultilineTextProperty)
                sScript = ((MultilineTextProperty)obj).Text;

            sCSScript = sScript;
            CompilerResults = null;
        }
        /// <summary>
        /// Builds the grey label bar that marks this section in the design view, placed at
        /// dBuildYPosInches.
        /// </summary>
        public DisplayObject CreateNewDisplayObject(bool bDesignMode, double dBuildYPosInches)
        {
            DisplayObject DisplayObject = new DisplayObject();

            DisplayObject.sGuid = this.sGuid;
            DisplayObject.sText = GetDesignIDText();
            DisplayObject.Type = IsHeader() ? DisplayObject.DISPLAYTYPE.ObjectHeader : IsFooter() ? DisplayObject.DISPLAYTYPE.ObjectFooter : DisplayObject.DISPLAYTYPE.ObjectSectionLabel;
            // The bar starts 2 inches left of the page and is page width plus 8 inches wide, so it
            // runs past both page edges.
            DisplayObject.dXPosInches = -2.0; //should be tiny but > 0, so the label will be on every track.
            // A footer's label goes below its content: with dBuildYPosInches 3.0, a height of 1.0
            // and the default line height of 0.08, it sits at 3.0 + 1.0 + 0.08 + 0.01 = 4.09.
            // Headers and other sections get it at 3.0.
            DisplayObject.dYPosInches = dBuildYPosInches + (IsFooter() ? (dHeightInches + dDesignLineHeightInches + .01) : 0.0);
            DisplayObject.dWidthInches = Report.dPageWidthInches + 8.0;
            DisplayObject.dHeightInches = dDesignLineHeightInches;
            DisplayObject.rObjectInches = new RectangleF((float)DisplayObject.dXPosInches, (float)DisplayObject.dYPosInches, (float)DisplayObject.dWidthInches, (float)DisplayObject.dHeightInches);
            DisplayObject.Font = new Font("Arial", 7.0F);
            DisplayObject.ForeColor = Color.DarkGray;
            DisplayObject.BackColor = Color.DarkGray;
            DisplayObject.nHorzAlign = (int)DisplayObject.HORZ_ALIGN.ALIGN_HORZ_LEFT;
            DisplayObject.nVertAlign = (int)DisplayObject.VERT_ALIGN.ALIGN_VERT_TOP;
            DisplayObject.bDesignMode = bDesignMode;
            DisplayObject.sSectionName = GetDesignIDText();
            DisplayObject.sSectionId = sGuid;
            DisplayObject.Object = null;
            DisplayObject.Section = this;
            DisplayObject.Report = this.Report;
            DisplayObject.Style = new RptStyle();
            DisplayObject.Style.Font = new Font("Arial", 7.0F);
            DisplayObject.Style.TextColor = Color.Black;

            //Make Detail labels lighter.
            if (IsDetail())
            {
                DisplayObject.ForeColor = Globals.Darken(DisplayObject.ForeColor, 1.5F);
                DisplayObject.BackColor = Globals.Darken(DisplayObject.BackColor, 1.5F);
            }

            return DisplayObject;
        }
        /// <summary>
        /// Converts the enum to its int code and uses it as the key to look up the display text
        /// among the report's each-choices.
        /// </summary>
        public string GetGroupEachAsString()
        {
            int iValue = GetGroupEachAsInt();
            return Report.GetItemChoiceAsText(RptReport.GetEachChoices(), iValue.ToString(), "Unknown");
        }
        public int GetGroupEachAsInt()
        {
            return (int)nGroupEach;
        }
        /// <summary>
        /// The new value comes from a TreeListItem's Value or a string, and any other type
        /// re-applies the current value. It is parsed as a number and cast to FOREACH, then copied
        /// to the matching footer, so header and footer group the same way.
        /// </summary>
        public void SetGroupEach(Object obj)
        {
            if (obj == null)
                return;

            string sValue = GetGroupEachAsInt().ToString();

            if (obj is TreeListItem)
                sValue = ((TreeListItem)obj).Value.ToString();

            else if (obj is string)
                sValue = (string)obj;

            nGroupEach = (RptReport.FOREACH)Globals.StringToLong(sValue);

            RptSection Section = Report.FindMatchingFooterSection(this);

            if (Section != null)
                Section.nGroupEach = nGroupEach;
        }
        /// <summary>
        /// Parses the flag with Globals.StringToBool and copies it to the matching footer section,
        /// if one is found.
        /// </summary>
        public void SetSortOrder(Object obj)
        {
            if (obj == null)
                return;

            bSortAscending = Globals.StringToBool(obj);

            RptSection Section = Report.FindMatchingFooterSection(this);

            if (Section != null)
                Section.bSortAscending = bSortAscending;
        }
        /// <summary>
        /// Applies the value through SetGroupEach, reading the group code before and after the
        /// call.
        /// </summary>
        public void SetGroupEachUpdate(Object obj)
        {
            int iValueOld = GetGroupEachAsInt();
            SetGroupEach(obj);
            int iValueNew = GetGroupEachAsInt();
        }
        /// <summary>
        /// Detail, report header and report footer sections are fixed parts of every report. Page
        /// and group sections, and sections typed NONE, may be deleted.
        /// </summary>
        public bool CanDelete()
        {
            if (nType == RPT_SECTION_TYPE.SCT_DETAIL)
                return false;

            if (nType == RPT_SECTION_TYPE.SCT_HDR_REPORT)
                return false;

            if (nType == RPT_SECTION_TYPE.SCT_FTR_REPORT)
                return false;

            return true;
        }
        /// <summary>
        /// Changes the grouping column on this section and on its partner, the footer for a header
        /// or else the header. A null or empty value does nothing. A missing partner, or a lookup
        /// that returns this same section, throws before either section changes.
        /// </summary>
        public void SetFullColumn(Object obj)
        {
            string sValue = obj as string;

            if (obj is TreeListItem)
                sValue = ((TreeListItem)obj).Value.ToString();

            if (string.IsNullOrEmpty(sValue) == false)
            {
                RptSection Section = null;

                if (IsHeader())
                    Section = Report.FindMatchingFooterSection(this);
                else
                    Section = Report.FindMatchingHeaderSection(this);

                if (Section == null)
                    throw new Exception("Cannot find matching section for: " + sName);

                if (Section == this)
                    throw new Exception("Incorrect matching section for: " + sName);

                sFullColumn = sValue;
                Section.sFullColumn = sValue;
            }
        }
        public double GetHeightAsRoundedDouble()
        {
            return Math.Round(dHeightInches, 3);
        }
        /// <summary>
        /// Builds a clickable div for the designer page. The text is XML-escaped, and the section's
        /// guid and report path go into data attributes. The layout values remain as TAG-* tokens,
        /// which this method does not fill in. sError is always empty.
        /// </summary>
        public virtual string ObjectToHtml(DisplayObject DisplayObject, out string sError)
        {
            sError = "";

            string sText = DisplayObject.sText;
            sText = System.Security.SecurityElement.Escape(sText);

            string sHtml = "";
            sHtml += "<div class=\"searchableitem lightgrayhover\" style=\"position: absolute; left: TAG-POS-LEFT; top: TAG-POS-TOP; width: TAG-WIDTH; height: TAG-HEIGHT; overflow: hidden; color: TAG-COLOR; background-color: TAG-BK-COLOR; cursor: pointer; font-family: TAG-FONT-FAMILY; font-size: TAG-FONT-SIZE;font-weight: TAG-FONT-WEIGHT;text-align: TAG-TEXT-ALIGN;\"" +
              "onclick=\"OnClickReportObject(this)\"ondblclick=\"OnDoubleClickReportObject(this)\"oncontextmenu=\"OnRightClickReportObject(this)\"" +
                "data-guid=\"" + sGuid + "\"data-pathname=\"" + Report.sPathname + "\"" +
             "draggable=\"true\"ondragstart=\"OnDragStartMoveReportObject(event)\">" +
            "<span style =\"display:inline-block; vertical-align: TAG-VERTICAL-ALIGN; line-height: TAG-LINE-HEIGHT;\">" +
            sText + "</span></div>";

            return sHtml;
        }
        /// <summary>
        /// Maps property-grid names to values; multi-line fields are wrapped in
        /// MultilineModalDialogTextProperty, and an unknown name returns null.
        /// </summary>
        public virtual object GetPropertyObjectValue(string sProperty)
        {
            switch (sProperty)
            {
                case "Section":
                    return GetDesignIDText();
                case "Column":
                    return new TreeListItem(sFullColumn, sFullColumn);
                case "Height":
                    return (this.GetHeightAsRoundedDouble());
                case "Script": 
                    return new MultilineModalDialogTextProperty(sCSScript);

                // Returns a TreeListItem with the display text and the numeric code as a string,
                // the code form that SetGroupEach parses back.
                case "Group for every":
                    string sText = GetGroupEachAsString();
                    int nRes = GetGroupEachAsInt();
                    return new TreeListItem(sText, nRes.ToString());

                case "Sort ascending":
                    return bSortAscending;

                case "Page break before":
                    return bPageBreakBefore;

                case "Page break after":
                    return bPageBreakAfter;

                case "Filter subreport SQL":
                    return new MultilineModalDialogTextProperty(sSubreportSQL);

                case "Order by SQL":
                    return sOrderBy;
            }

            return null;
        }
        /// <summary>
        /// The parsed double is used only by "Height". A string value goes through
        /// Globals.StringToDouble, and a boxed double is taken directly. "Section" is read-only,
        /// and an unknown name is ignored.
        /// </summary>
        public virtual void SetPropertyObjectValue(string sProperty, Object obj)
        {
            double dValue = Globals.StringToDouble(obj as string);

            if (obj is double)
                dValue = (double)obj;

            switch (sProperty)
            {
                case "Section":
                    break;
                case "Column":
                    SetFullColumn(obj);
                    break;
                // Goes through SetHeightInches, so a height below the lowest item's bottom is
                // raised to it.
                case "Height":
                    SetHeightInches(dValue);
                    break;
                case "Script":
                    SetScript(obj);
                    break;
                case "Group for every":
                    SetGroupEach(obj);
                    break;
                case "Sort ascending":
                    SetSortOrder(obj);
                    break;
                case "Page break before":
                    bPageBreakBefore = Globals.StringToBool(obj);
                    break;
                case "Page break after":
                    bPageBreakAfter = Globals.StringToBool(obj);
                    break;
                case "Filter subreport SQL":
                    sSubreportSQL = obj as string;
                    break;
                case "Order by SQL":
                    sOrderBy = obj as string;
                    break;
            }
        }
        /// <summary>
        /// Returns the drop-down choices for a property name, or null when that property has no
        /// fixed list. "Date label" uses the same list as "Group for every".
        /// </summary>
        public virtual TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
        {
            switch (sProperty)
            {
                case "Column":
                    return Report.GetDatabaseColumnChoices();
                case "Style":
                    return Report.GetStyleChoices(bAddNoneOption);
                case "Horzontal":
                    return Report.GetHorzontalAlignmentChoices();
                case "Vertical":
                    return Report.GetVerticalAlignmentChoices();
                case "Group for every":
                    return RptReport.GetEachChoices();

                case "Date format":
                    return RptReport.GetDateFmtChoices();
                case "Date label":
                    return RptReport.GetEachChoices();
            }

            return null;
        }
        /// <summary>
        /// Returns false with the exception message in sError if reading or converting throws.
        /// Fields already read by then keep their new values.
        /// </summary>
        public bool Load(XElement XElement, out string sError)
        {
            sError = "";

            try
            {
                RptReport.GetXlmValue(XElement, "GUID", out sGuid);
                RptReport.GetXlmValue(XElement, "NAME", out sName);
                RptReport.GetXlmValue(XElement, "COLUMN", out sFullColumn);
                RptReport.GetXlmValue(XElement, "HEIGHT", out dHeightInches);
                RptReport.GetXlmValue(XElement, "SCRIPT", out sJSScript);

                RptReport.GetXlmValue(XElement, "CSSCRIPT", out sCSScript);
                RptReport.GetXlmValue(XElement, "SORTASCEND", true, out bSortAscending);
                RptReport.GetXlmValue(XElement, "PBBEFORE", false, out bPageBreakBefore);
                RptReport.GetXlmValue(XElement, "PBAFTER", false, out bPageBreakAfter);
                RptReport.GetXlmValue(XElement, "SQLSUB", out sSubreportSQL);
                RptReport.GetXlmValue(XElement, "ORDERBY", out sOrderBy);

                //SectionId is used for syncing/matching the section to any running background processes. 
                string sSectionId = "";
                RptReport.GetXlmValue(XElement, "SECTIONID", out sSectionId);

                // A stored SECTIONID replaces GUID, so the section keeps the id that background
                // processes match it by; a new uppercase GUID is made only when both are empty.
                if (string.IsNullOrEmpty(sSectionId) == false)
                    sGuid = sSectionId;

                if (string.IsNullOrEmpty(sGuid))
                    sGuid = Guid.NewGuid().ToString().ToUpper();

                // A negative stored height is clamped to 0.
                dHeightInches = Math.Max(dHeightInches, 0.0);

                // The defaults stay in place when the split cannot set them from sFullColumn.
                sTableOnly = "[NOTABLE]";
                sColumnOnly = "[NOCOLUMN]";
                BaseDataSet.SplitTableAndColumn(sFullColumn, ref sTableOnly, ref sColumnOnly);

                int nValue32 = 0;
                RptReport.GetXlmValue(XElement, "GROUPEVERY", out nValue32);
                nGroupEach = (RptReport.FOREACH)nValue32;

                int nx = 0;
                RptReport.GetXlmValue(XElement, "TYPE", out nx);
                nType = (RPT_SECTION_TYPE)nx;

                // If an xml node contains \r or \n characters, the XDocument Save to the database or to an XML file, the whole xml node will be enclosed
                //   in CDATA. This will cause reports created by ReportSectionRead to show \ and _ when reopened.
                // The same thing if done in ReportObject.cs, ReportGuide.cs, or ReportSection.cs.
                // Use CrLfToXml() or CrLfFromXml() or ReportSaveXml and ReportSectionRead to solve the issue.
                // See also ReportSaveXml.Save() and ReportSectionWrite.Save()
                ConvertXmlCrLf();
                // Line breaks are decoded first, so the JavaScript conversion sees real CR/LF when
                // CheckAddSemiColons looks for the first line break.
                ConvertJavaScriptToCSharp();

                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Items and Guides are not written. SORTASCEND is written as "1"/"0", but the page-break
        /// flags as XML booleans. The guid goes into both GUID and SECTIONID, and Load prefers
        /// SECTIONID.
        /// </summary>
        public XElement Save()
        {
            XElement XElement = new XElement("OBJSECTION",
               new XElement("GUID", sGuid), //string
               new XElement("NAME", sName ?? ""), //string
               new XElement("TYPE", (int)nType), //int
               new XElement("COLUMN", sFullColumn ?? ""), //string
               new XElement("HEIGHT", dHeightInches), //double
               new XElement("SCRIPT", (sJSScript != null ? ConvertCrLfForXml(sJSScript) : "")), //string
               new XElement("CSSCRIPT", (sCSScript != null ? ConvertCrLfForXml(sCSScript) : "")), //string
               new XElement("SORTASCEND", (bSortAscending ? "1" : "0")), //bool
               new XElement("PBBEFORE", bPageBreakBefore), //bool
               new XElement("PBAFTER", bPageBreakAfter), //bool
               new XElement("SQLSUB", sSubreportSQL ?? ""), //string
               new XElement("GROUPEVERY", (int)nGroupEach), //int
               new XElement("ORDERBY", sOrderBy ?? ""), //string
               new XElement("SECTIONID", sGuid ?? "")); //string

            return XElement;
        }
        /// <summary>
        /// Kept out of data-contract serialization; this back-reference to the owning report must
        /// be set before any method here that uses Report is called.
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public RptReport Report = null;

        public string sGuid = "";
        public string sName = "";
        public string sFullColumn = null; //Table.Column
        public string sColumnOnly = null; //Column only
        public string sTableOnly = null; //Table only
        public string sJSScript = null;
        public string sCSScript = null;
        public double dHeightInches = 0.0;
        public double dInitHeight = 0.0;
        public RPT_SECTION_TYPE nType = RPT_SECTION_TYPE.SCT_TYPE_NONE;
        public ArrayList DataArray = null; //External data
        public int iSplitter = -1;
        public Rectangle rLabel = new Rectangle(); //Used for designing only.
        public int ySectionOffset = 0;
        public int iLastTrack = 0;
        public bool bPageBreakBefore = false;
        public bool bPageBreakAfter = false;
        public string sSubreportSQL = null;
        public RptReport.FOREACH nGroupEach = RptReport.FOREACH.GROUP_NONE;
        /// <summary>
        /// Cleared by SetScript whenever the script text changes.
        /// </summary>
        public CompilerResults CompilerResults = null; //If not null, we compiled C# CSScript.
        public List<RptObject> Items = new List<RptObject>(); //Not Saved externally
        public string sOrderBy = ""; //Detail/body only.
        public bool bSortAscending = true;
        /// <summary>
        /// Height of the design label bar, also added to the footer label's offset in
        /// CreateNewDisplayObject.
        /// </summary>
        public double dDesignLineHeightInches = 0.08;
        public List<RptGuide> Guides = new List<RptGuide>(); //Design only

        /// <summary>
        /// The GlobalVars argument is not stored; every field keeps its initializer value.
        /// </summary>
        public RptSection(GlobalVars gv)
        {
        }
        /// <summary>
        /// Returns the table.column text, which is null for a section that has no column.
        /// </summary>
        public override string ToString()
        {
            return sFullColumn;
        }
        /// <summary>
        /// Sets table to the whole value and column to a placeholder before splitting, so both
        /// parts are non-null even if the split leaves them unchanged; the name becomes the full
        /// column text.
        /// </summary>
        public void SetValueByString(string sValue)
        {
            sFullColumn = sValue;
            sTableOnly = sFullColumn;
            sColumnOnly = "GUID"; //Just anything to avoid a null error.
            BaseDataSet.SplitTableAndColumn(sFullColumn, ref sTableOnly, ref sColumnOnly);
            sName = sFullColumn;
        }
        public void CheckBuildDisplayDocumentSection()
        {
            if (ShouldBuildDisplayDocumentSection() == false)
                return;

            BuildDisplayDocumentSection();
        }
        /// <summary>
        /// Order matters: a page break comes before the script runs, and a script error is printed
        /// ahead of the items. A section of zero or negative height still runs its script, but adds
        /// no items and does not call EndBuildingSection.
        /// </summary>
        public void BuildDisplayDocumentSection()
        {
            if (bPageBreakBefore)
                Report.AddNewDisplayObjectPage();

            string sError = "";
            Report.ExecuteScript(this, out sError);
            CheckAddErrorToDisplayDocument(sError);

            if (dHeightInches <= 0.0)
                return;

            //Now go thru each object and add them to the display document.
            foreach (RptObject obj in Items)
            {
                obj.AddToDisplayDocument();
            }

            Report.EndBuildingSection(this);
        }
        /// <summary>
        /// Shows a script error as a 7 by 4 inch text block at the document's current position,
        /// then advances the report's y position by the block's 4 inch height.
        /// </summary>
        private void CheckAddErrorToDisplayDocument(string sError)
        {
            if (string.IsNullOrEmpty(sError))
                return;

            RptText RptText = new RptText(Report.GlobalVars);

            RptText.Report = Report;
            RptText.sText = sError;
            RptText.dXPosInches = 0.0;
            RptText.dYPosInches = 0.0;
            RptText.dWidthInches = 7.0;
            RptText.dHeightInches = 4.0;
            RptText.AddToDisplayDocument();
            Report.AddDisplayDocumentYInches(RptText.dHeightInches);
        }
        /// <summary>
        /// Report and page headers and footers return false, because they are added elsewhere.
        /// Detail follows Report.bShowDetail, group sections follow the change tests below, and
        /// SCT_TYPE_NONE falls through to true.
        /// </summary>
        public bool ShouldBuildDisplayDocumentSection()
        {
            switch (nType)
            {
                case RPT_SECTION_TYPE.SCT_TYPE_NONE:
                    break;

                case RPT_SECTION_TYPE.SCT_DETAIL:
                    return Report.bShowDetail;

                case RPT_SECTION_TYPE.SCT_HDR_REPORT:
                    return false; //Added to document when added to workspace. See EndBuildingWorkspace().

                case RPT_SECTION_TYPE.SCT_FTR_REPORT:
                    return false; //Added to document when added to workspace. See EndBuildingWorkspace().

                case RPT_SECTION_TYPE.SCT_HDR_PAGE:
                    return false; //Page headers are added to workspace when a page is created. See AddNewDisplayObjectPage().

                case RPT_SECTION_TYPE.SCT_FTR_PAGE:
                    return false; //Page footers are added to workspace when a page is created. See AddNewDisplayObjectPage().

                case RPT_SECTION_TYPE.SCT_HDR_GROUP:
                    return ShouldDrawHeader();

                case RPT_SECTION_TYPE.SCT_FTR_GROUP:
                    return ShouldDrawFooter(); 
            }
            return true;
        }
        public bool IsHeader()
        {
            return nType == RPT_SECTION_TYPE.SCT_HDR_REPORT || nType == RPT_SECTION_TYPE.SCT_HDR_PAGE || nType == RPT_SECTION_TYPE.SCT_HDR_GROUP;
        }
        public bool IsFooter()
        {
            return nType == RPT_SECTION_TYPE.SCT_FTR_REPORT || nType == RPT_SECTION_TYPE.SCT_FTR_PAGE || nType == RPT_SECTION_TYPE.SCT_FTR_GROUP;
        }
        public bool IsDetail()
        {
            return nType == RPT_SECTION_TYPE.SCT_DETAIL;
        }
        public bool IsDetailTop()
        {
            //Could have more than one section in the future.
            return nType == RPT_SECTION_TYPE.SCT_DETAIL;
        }
        public bool IsDetailBottom()
        {
            //Could have more than one section in the future.
            return nType == RPT_SECTION_TYPE.SCT_DETAIL;
        }
        public bool IsReportHeader()
        {
            return nType == RPT_SECTION_TYPE.SCT_HDR_REPORT;
        }
        public bool IsReportFooter()
        {
            return nType == RPT_SECTION_TYPE.SCT_FTR_REPORT;
        }
        public bool IsPageHeader()
        {
            return nType == RPT_SECTION_TYPE.SCT_HDR_PAGE;
        }
        public bool IsPageFooter()
        {
            return nType == RPT_SECTION_TYPE.SCT_FTR_PAGE;
        }
        /// <summary>
        /// The stored height never ends up below the lowest item: setting 0.5 when an item ends at
        /// 1.25 leaves 1.25.
        /// </summary>
        public void SetHeightInches(double dNewHeightInches)
        {
            dHeightInches = dNewHeightInches;
            ResetMaxHeightInches();
        }
        /// <summary>
        /// Largest item bottom (y plus height); 0 when there are no items or every bottom is
        /// negative.
        /// </summary>
        public double GetMaxSectionObjectsBottomPosInches()
        {
            double dMax = 0.0;

            foreach (RptObject obj in Items)
            {
                double dPos = obj.dYPosInches + obj.dHeightInches;
                if (dPos > dMax)
                    dMax = dPos;
            }

            dMax = Math.Max(dMax, 0.0);
            return dMax;
        }
        public void ResetMaxHeightInches()
        {
            double dMaxBottomInches = GetMaxSectionObjectsBottomPosInches();
            this.dHeightInches = Math.Max(this.dHeightInches, dMaxBottomInches);
        }
        /// <summary>
        /// A group header is drawn on the first record, or when the group column's value differs
        /// from the previous row's. If the values match, the next header section returned by
        /// FindPreviousHeaderSection decides, so a change in an outer group also redraws this
        /// header. With no current row it returns false.
        /// </summary>
        public bool ShouldDrawHeader()
        {
            if (Report == null)
                return false;

            if (Report.CurrBuildDocumentDataRow == null)
                return false;

            if (Report.nBuildDocumentCurRecord == 0)
                return true;

            //Get the current cur/prev data row values
            object PrevRow = BaseDataSet.GetSafeDataRowValueByColumn(Report.PrevBuildDocumentDataRow, this.sFullColumn);
            object CurrRow = BaseDataSet.GetSafeDataRowValueByColumn(Report.CurrBuildDocumentDataRow, this.sFullColumn);

            bool bPrevDbNull = (PrevRow == null || PrevRow == DBNull.Value);
            bool bCurrDbNull = (CurrRow == null || CurrRow == DBNull.Value);

            bool bIsDateTime0 = (bPrevDbNull == false && PrevRow is DateTime);
            bool bIsDateTime1 = (bCurrDbNull == false && CurrRow is DateTime);

            // Both values null counts as no change and returns false right away, without asking
            // the previous header. When just one is null, it compares as "" against the other
            // value's text, so the header is drawn.
            if (bPrevDbNull && bCurrDbNull)
                return false;

            string sPrevRow = (bPrevDbNull == false ? PrevRow.ToString() : "");
            string sCurrRow = (bCurrDbNull == false ? CurrRow.ToString() : "");

            //If we have a DateTime and a selected 'group for every' do something different.
            if (bIsDateTime0 && bIsDateTime1 && (this.nGroupEach != RptReport.FOREACH.GROUP_NONE))
            {
                DateTime ValuePrev = (DateTime)PrevRow;
                DateTime ValueCurr = (DateTime)CurrRow;

                sPrevRow = RptReport.GetDateLabel(Report.GlobalVars.UserLogin, ValuePrev, this.nGroupEach);
                sCurrRow = RptReport.GetDateLabel(Report.GlobalVars.UserLogin, ValueCurr, this.nGroupEach);

                // The comparison ignores case, so "abc" and "ABC" count as the same group.
                if (string.Compare(sPrevRow, sCurrRow, true) != 0)
                    return true;
            }

            else if (string.Compare(sPrevRow, sCurrRow, true) != 0)
                return true;

            RptSection SectionFound = Report.FindPreviousHeaderSection(this);

            if (SectionFound != null)
                return SectionFound.ShouldDrawHeader();

            return false;
        }
        /// <summary>
        /// Mirrors ShouldDrawHeader, comparing the current row with the next one. It returns true
        /// on the last record, where nBuildDocumentCurRecord equals nBuildDocumentRecords - 1, and
        /// defers to FindNextFooterSection when the values match.
        /// </summary>
        public bool ShouldDrawFooter()
        {
            if (Report == null)
                return false;

            if (Report.CurrBuildDocumentDataRow == null)
                return false;

            if (Report.nBuildDocumentCurRecord >= (Report.nBuildDocumentRecords - 1))
                return true;

            //Get the current cur/prev data row values
            object CurrRow = BaseDataSet.GetSafeDataRowValueByColumn(Report.CurrBuildDocumentDataRow, this.sFullColumn);
            object NextRow = BaseDataSet.GetSafeDataRowValueByColumn(Report.NextBuildDocumentDataRow, this.sFullColumn);

            bool bCurrDbNull = (CurrRow == null || CurrRow == DBNull.Value);
            bool bNextDbNull = (NextRow == null || NextRow == DBNull.Value);

            bool bIsDateTime0 = (bCurrDbNull == false && CurrRow is DateTime);
            bool bIsDateTime1 = (bNextDbNull == false && NextRow is DateTime);

            if (bCurrDbNull && bNextDbNull)
                return false;

            string sCurrRow = (bCurrDbNull == false ? CurrRow.ToString() : "");
            string sNextRow = (bNextDbNull == false ? NextRow.ToString() : "");

            //If we have a DateTime and a selected 'group for every' do something different.
            if (bIsDateTime0 && bIsDateTime1 && (this.nGroupEach != RptReport.FOREACH.GROUP_NONE))
            {
                DateTime ValueCurr = (DateTime)CurrRow;
                DateTime ValueNext = (DateTime)NextRow;

                sCurrRow = RptReport.GetDateLabel(Report.GlobalVars.UserLogin, ValueCurr, this.nGroupEach);
                sNextRow = RptReport.GetDateLabel(Report.GlobalVars.UserLogin, ValueNext, this.nGroupEach);

                if (string.Compare(sCurrRow, sNextRow, true) != 0)
                    return true;
            }

            else if (string.Compare(sCurrRow, sNextRow, true) != 0)
                return true;

            RptSection SectionFound = Report.FindNextFooterSection(this);

            if (SectionFound != null)
                return SectionFound.ShouldDrawFooter();

            return false;
        }
        /// <summary>
        /// Label text for the design view; group sections add their column, and a section typed
        /// NONE gets an empty string.
        /// </summary>
        public string GetDesignIDText()
        {
            switch (nType)
            {
                case RPT_SECTION_TYPE.SCT_TYPE_NONE:
                    break;
                case RPT_SECTION_TYPE.SCT_DETAIL:
                    return "Detail";
                case RPT_SECTION_TYPE.SCT_HDR_REPORT:
                    return "Report header";
                case RPT_SECTION_TYPE.SCT_FTR_REPORT:
                    return "Report footer";
                case RPT_SECTION_TYPE.SCT_HDR_PAGE:
                    return "Page header";
                case RPT_SECTION_TYPE.SCT_FTR_PAGE:
                    return "Page footer";
                case RPT_SECTION_TYPE.SCT_HDR_GROUP:
                    return "Group header: " + sFullColumn;
                case RPT_SECTION_TYPE.SCT_FTR_GROUP:
                    return "Group footer: " + sFullColumn;
            }
            return "";
        }
    }
}
