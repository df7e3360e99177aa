/*
 * Holds one band of a report layout: a detail, report, page or group header or footer, its items,
 * height, grouping column and script. While the report is built, CheckBuildDisplayDocumentSection
 * decides whether the band appears for the current record, runs its script through the owning
 * report and adds its items to the display document. Group headers and footers compare the
 * grouping column across the previous, current and next data rows held by the report, and defer to
 * the outer group band when the values match. The designer reads and writes settings by property
 * name and pairs each group header with its footer for column, grouping and sort order. Load reads
 * XML saved by Save, turning legacy JavaScript into C# when no C# script is stored.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Security;
using System.Xml.Linq;
using cysafen;

namespace rptdata
{
    public class RptSection
    {
        /// <summary>
        /// Back-reference to the owning report; almost every method here dereferences it, so it
        /// must be set before building, designing or changing grouped settings. The attribute keeps
        /// it out of data-contract serialization, and Save does not write it either.
        /// </summary>
        [IgnoreDataMember]
        public RptReport Report = null;

        public string sGuid = "";
        public string sName = "";
        /// <summary>
        /// Grouping or data column as written by the user; sTableOnly and sColumnOnly are its two
        /// parts, split by BaseDataSet.SplitTableAndColumn in Load and SetValueByString.
        /// </summary>
        public string sFullColumn;
        public string sColumnOnly;
        public string sTableOnly;
        /// <summary>
        /// Legacy script text; Load converts it into sCSScript only when no C# script was saved.
        /// </summary>
        public string sJSScript;
        public string sOrderBy = "";

        public bool bPageBreakBefore = false;
        public bool bPageBreakAfter = false;

        public bool bSortAscending = true;

        public List<RptObject> Items = new List<RptObject>();
        /// <summary>
        /// Height of the thin design band drawn for this section in CreateNewDisplayObject; footer
        /// bands are also pushed down by this amount.
        /// </summary>
        public double dDesignLineHeightInches = .08;

        /// <summary>
        /// Section height, kept at least as tall as its lowest item by SetHeightInches and at least
        /// zero by Load.
        /// </summary>
        public double dHeightInches;

        public double dInitHeight;

        /// <summary>
        /// The numeric values are written to and read from the TYPE element, so renumbering them
        /// would change what saved layouts mean.
        /// </summary>
        public enum RPT_SECTION_TYPE
        {
            SCT_TYPE_NONE = 0,
            SCT_DETAIL = 1,
            SCT_HDR_REPORT = 2,
            SCT_FTR_REPORT = 3,
            SCT_HDR_PAGE = 4,
            SCT_FTR_PAGE = 5,
            SCT_HDR_GROUP = 6,
            SCT_FTR_GROUP = 7
        }
        public RPT_SECTION_TYPE nType;

        public string sCSScript;

        public List<RptGuide> Guides = new List<RptGuide>();
        public ArrayList DataArray;

        public CompilerResults CompilerResults = null;

        public int iSplitter;
        public int ySectionOffset;

        public int iLastTrack;
        public Rectangle rLabel;

        public string sSubreportSQL;

        public RptReport.FOREACH nGroupEach;

        /// <summary>
        /// The argument is not used; Report must be assigned separately after construction.
        /// </summary>
        public RptSection(GlobalVars gv)
        {
        }

        public override string ToString()
        {
            return sFullColumn;
        }



        /// <summary>
        /// Defaults are set first so that any part SplitTableAndColumn leaves untouched keeps them:
        /// the table part defaults to the whole value and the column part to "GUID".
        /// </summary>
        public void SetValueByString(string sValue)
        {
            sFullColumn = sValue;
            sTableOnly = sFullColumn;
            sColumnOnly = "GUID";
            BaseDataSet.SplitTableAndColumn(sFullColumn, ref sTableOnly, ref sColumnOnly);
            sName = sFullColumn;
        }
        /// <summary>
        /// Entry point for the build pass: report and page bands return false from the check and
        /// are not built here.
        /// </summary>
        public void CheckBuildDisplayDocumentSection()
        {
            bool bShouldBuild = ShouldBuildDisplayDocumentSection();
            if (!bShouldBuild) return;
            BuildDisplayDocumentSection();
        }

        /// <summary>
        /// The height test comes after the script call, so a section of zero or negative height
        /// still runs its script and shows any error text, but adds no items and does not reach
        /// EndBuildingSection.
        /// </summary>
        public void BuildDisplayDocumentSection()
        {
            if (bPageBreakBefore) Report.AddNewDisplayObjectPage();
            string sError = "";
            Report.ExecuteScript(this, out sError);
            CheckAddErrorToDisplayDocument(sError);

            if (dHeightInches <= 0) return;
            foreach (RptObject O in Items) O.AddToDisplayDocument();
            Report.EndBuildingSection(this);
        }

        /// <summary>
        /// Script errors become a 7 by 4 inch text item at the origin, after which the report's Y
        /// position moves down by the 4 inch height so later content is placed below it.
        /// </summary>
        private void CheckAddErrorToDisplayDocument(string sError)
        {
            if (string.IsNullOrEmpty(sError)) return;
            RptText T = new RptText(Report.GlobalVars);
            T.Report = Report;
            T.sText = sError;
            T.dXPosInches = 0;
            T.dYPosInches = 0;
            T.dWidthInches = 7;
            T.dHeightInches = 4;
            T.AddToDisplayDocument();
            Report.AddDisplayDocumentYInches(T.dHeightInches);
        }

        /// <summary>
        /// Detail sections depend on the report's bShowDetail switch, group bands on a change in
        /// the grouping value, and unknown types are always built.
        /// </summary>
        public bool ShouldBuildDisplayDocumentSection()
        {
            switch (nType)
            {
                case RPT_SECTION_TYPE.SCT_TYPE_NONE:
                default:
                    return true;
                case RPT_SECTION_TYPE.SCT_DETAIL:
                    if (Report.bShowDetail == false) return false;
                    return true;
                case RPT_SECTION_TYPE.SCT_HDR_REPORT:
                    return false;
                case RPT_SECTION_TYPE.SCT_FTR_REPORT:
                    return false;
                case RPT_SECTION_TYPE.SCT_HDR_PAGE:
                    return false;
                case RPT_SECTION_TYPE.SCT_FTR_PAGE:
                    return false;
                case RPT_SECTION_TYPE.SCT_HDR_GROUP:
                    return ShouldDrawHeader();
                case RPT_SECTION_TYPE.SCT_FTR_GROUP:
                    return ShouldDrawFooter();
            }
        }

        public bool IsHeader()
        {
            if (nType == RPT_SECTION_TYPE.SCT_HDR_REPORT) return true;
            if (nType == RPT_SECTION_TYPE.SCT_HDR_PAGE) return true;
            if (nType == RPT_SECTION_TYPE.SCT_HDR_GROUP) return true;
            return false;
        }

        public bool IsFooter()
        {
            if (nType == RPT_SECTION_TYPE.SCT_FTR_REPORT) return true;
            if (nType == RPT_SECTION_TYPE.SCT_FTR_PAGE) return true;
            if (nType == RPT_SECTION_TYPE.SCT_FTR_GROUP) return true;
            return false;
        }

        public bool IsDetail()
        {
            if (nType == RPT_SECTION_TYPE.SCT_DETAIL) return true;
            return false;
        }

        /// <summary>
        /// Same test as IsDetail; both this and IsDetailBottom are true for every detail section.
        /// </summary>
        public bool IsDetailTop()
        {
            if (nType == RPT_SECTION_TYPE.SCT_DETAIL) return true;
            return false;
        }

        public bool IsDetailBottom()
        {
            if (nType == RPT_SECTION_TYPE.SCT_DETAIL) return true;
            return false;
        }

        public bool IsReportHeader()
        {
            if (nType == RPT_SECTION_TYPE.SCT_HDR_REPORT) return true;
            return false;
        }

        public bool IsReportFooter()
        {
            if (nType == RPT_SECTION_TYPE.SCT_FTR_REPORT) return true;
            return false;
        }

        public bool IsPageHeader()
        {
            if (nType == RPT_SECTION_TYPE.SCT_HDR_PAGE) return true;
            return false;
        }

        public bool IsPageFooter()
        {
            if (nType == RPT_SECTION_TYPE.SCT_FTR_PAGE) return true;
            return false;
        }

        /// <summary>
        /// The requested height is a lower bound request only: ResetMaxHeightInches raises it to
        /// the lowest item bottom. Example: an item at 0.2 in with height 0.3 in makes a request of
        /// 0.4 end as 0.5.
        /// </summary>
        public void SetHeightInches(double dNewHeightInches)
        {
            dHeightInches = dNewHeightInches;
            ResetMaxHeightInches();
        }

        /// <summary>
        /// Returns the largest Y plus height over all items, never below zero; an empty section
        /// gives 0.
        /// </summary>
        public double GetMaxSectionObjectsBottomPosInches()
        {
            double dMax = 0;
            foreach (RptObject O in Items) {
                double dTest = O.dYPosInches + O.dHeightInches;
                if (dTest > dMax) dMax = dTest;
            }
            dMax = Math.Max(dMax, 0);
            return dMax;
        }

        public void ResetMaxHeightInches()
        {
            double dMax = GetMaxSectionObjectsBottomPosInches();
            dHeightInches = Math.Max(dHeightInches, dMax);
        }
        /// <summary>
        /// A group header is due on the first record or when the grouping value differs from the
        /// previous row, compared case-insensitively as text. Example: previous "east", current
        /// "East" is no break; previous null, current "East" is a break because null becomes "".
        /// When both are null the result is false without asking any other header. When the values
        /// match, the answer comes from the header returned by FindPreviousHeaderSection, so a
        /// change in that group also starts this one.
        /// </summary>
        public bool ShouldDrawHeader()
        {
            if (Report == null) return false;
            if (Report.CurrBuildDocumentDataRow == null) return false;
            if (Report.nBuildDocumentCurRecord == 0) return true;
            object oPrev = BaseDataSet.GetSafeDataRowValueByColumn(Report.PrevBuildDocumentDataRow, sFullColumn);
            object oCurr = BaseDataSet.GetSafeDataRowValueByColumn(Report.CurrBuildDocumentDataRow, sFullColumn);
            bool bPrevNull = oPrev == null || oPrev is DBNull;
            bool bCurrNull = oCurr == null || oCurr is DBNull;
            bool bPrevDate = !bPrevNull && (oPrev is DateTime);
            bool bCurrDate = !bCurrNull && (oCurr is DateTime);
            if (bPrevNull && bCurrNull) return false;
            string sPrev = !bPrevNull ? oPrev.ToString() : "";
            string sCurr = !bCurrNull ? oCurr.ToString() : "";
            // Dates are compared by their label for the chosen interval, so with FR_VALUE or a
            // non-date on either side the raw text is compared instead.
            if ((bPrevDate && bCurrDate) && nGroupEach != RptReport.FOREACH.FR_VALUE)
            {
                DateTime dPrev = (DateTime)oPrev;
                DateTime dCurr = (DateTime)oCurr;
                sPrev = RptReport.GetDateLabel(Report.GlobalVars.UserLogin, dPrev, nGroupEach);
                sCurr = RptReport.GetDateLabel(Report.GlobalVars.UserLogin, dCurr, nGroupEach);
                if (string.Compare(sPrev, sCurr, true) != 0) return true;
            }
            else
            {
                if (string.Compare(sPrev, sCurr, true) != 0) return true;
            }
            // Recursion walks outward through earlier headers until one reports a change or none
            // is left.
            RptSection Header = Report.FindPreviousHeaderSection(this);
            if (Header != null) return Header.ShouldDrawHeader();
            return false;
        }

        /// <summary>
        /// Mirror of ShouldDrawHeader looking forward: the footer closes the group on the last
        /// record or when the next row's grouping value differs, and otherwise defers to the footer
        /// from FindNextFooterSection.
        /// </summary>
        public bool ShouldDrawFooter()
        {
            if (Report == null) return false;
            if (Report.CurrBuildDocumentDataRow == null) return false;
            // With nBuildDocumentRecords of 10, record index 9 is the last and always ends the
            // group.
            if (Report.nBuildDocumentCurRecord >= (Report.nBuildDocumentRecords - 1)) return true;
            object oCurr = BaseDataSet.GetSafeDataRowValueByColumn(Report.CurrBuildDocumentDataRow, sFullColumn);
            object oNext = BaseDataSet.GetSafeDataRowValueByColumn(Report.NextBuildDocumentDataRow, sFullColumn);
            bool bCurrNull = oCurr == null || oCurr is DBNull;
            bool bNextNull = oNext == null || oNext is DBNull;
            bool bCurrDate = !bCurrNull && (oCurr is DateTime);
            bool bNextDate = !bNextNull && (oNext is DateTime);
            if (bCurrNull && bNextNull) return false;
            string sCurr = !bCurrNull ? oCurr.ToString() : "";
            string sNext = !bNextNull ? oNext.ToString() : "";
            if ((bCurrDate && bNextDate) && nGroupEach != RptReport.FOREACH.FR_VALUE)
            {
                DateTime dCurr = (DateTime)oCurr;
                DateTime dNext = (DateTime)oNext;
                sCurr = RptReport.GetDateLabel(Report.GlobalVars.UserLogin, dCurr, nGroupEach);
                sNext = RptReport.GetDateLabel(Report.GlobalVars.UserLogin, dNext, nGroupEach);
                if (string.Compare(sCurr, sNext, true) != 0) return true;
            }
            else
            {
                if (string.Compare(sCurr, sNext, true) != 0) return true;
            }
            RptSection Footer = Report.FindNextFooterSection(this);
            if (Footer != null) return Footer.ShouldDrawFooter();
            return false;
        }

        /// <summary>
        /// Label shown on the design band and as the Section property; group bands add the grouping
        /// column.
        /// </summary>
        public string GetDesignIDText()
        {
            switch (nType)
            {
                case RPT_SECTION_TYPE.SCT_TYPE_NONE:
                    return "";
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
                default:
                    return "";
            }
        }

        #region Script Engine

        /// <summary>
        /// Runs once per load: any stored C# script wins, and only an empty one is rebuilt from
        /// sJSScript by plain text rewrites. The order matters, because later steps look for text
        /// produced by earlier ones, for example "= Report.Field[" only exists after the
        /// parentheses have become brackets.
        /// </summary>
        private void ConvertJavaScriptToCSharp()
        {
            if (!string.IsNullOrEmpty(sCSScript)) return;
            sCSScript = sJSScript;
            CheckReplaceParans(".Field"); //Report.Field(...)
            CheckReplaceParans(".Variable"); //Report.Variable(...)
            CheckReplaceParans(".Special"); //Report.Special(...)
            CheckAddSemiColons();
            CheckRemoveReplace(); // .replace(/,/,".")
            CheckCastSwitch(); //switch (Num) => switch((int)Num)
            CheckConvertVar(); // var s => string s
            CheckCastFieldObjectToString(); //Report.Field => (string)Report.Field
            CheckConvertLength(); //abc.length => abc.ToString().length 
            CheckConvertRound(); // Math.round => Math.Round
            CheckConvertSplit(); // string.split => string.Split
            CheckConvertRegularExpressions(); // Regular expression => string
            CheckConvertNewDate();
            CheckConvertMathMethods();
            // A script that was empty apart from the added semicolon is cleared; doubled
            // semicolons from the insertions are then collapsed.
            if (sCSScript == ";") sCSScript = "";
            sCSScript = sCSScript.Replace(";;", ";");
        }

        /// <summary>
        /// Save writes line breaks as the literal tokens [\r] and [\n]; this restores them in both
        /// script fields.
        /// </summary>
        private void ConvertXmlCrLf()
        {
            sJSScript = sJSScript.Replace("[\\r]", "\r");
            sJSScript = sJSScript.Replace("[\\n]", "\n");
            sCSScript = sCSScript.Replace("[\\r]", "\r");
            sCSScript = sCSScript.Replace("[\\n]", "\n");
        }

        private string ConvertCrLfForXml(string sScript)
        {
            sScript = sScript.Replace("\r", "[\\r]");
            sScript = sScript.Replace("\n", "[\\n]");
            return sScript;
        }

        /// <summary>
        /// Turns tag(...) into tag[...], closing at the first ')' after the tag. Example:
        /// Report.Field("A.B") becomes Report.Field["A.B"]; with nested parentheses the first inner
        /// ')' becomes the bracket.
        /// </summary>
        private void CheckReplaceParans(string sTag)
        {
            int iPos = sCSScript.IndexOf(sTag + "(");
            int iTrap = 0;
            while (iPos >= 0)
            {
                sCSScript = sCSScript.Remove(iPos + sTag.Length, 1);
                sCSScript = sCSScript.Insert(iPos + sTag.Length, "[");
                for (int ii = iPos + sTag.Length; ii < sCSScript.Length; ii++)
                {
                    if (sCSScript[ii] == ')')
                    {
                        sCSScript = sCSScript.Remove(ii, 1);
                        sCSScript = sCSScript.Insert(ii, "]");
                        break;
                    }
                }
                // Loop cap: after the 102nd rewrite the method returns even if more occurrences
                // remain.
                if (iTrap++ > 100) return;
                iPos = sCSScript.IndexOf(sTag + "(");
            }
        }

        /// <summary>
        /// A ';' is appended unless the first ';' appears at or before the first line break; for a
        /// single-line script without a line break one is always appended.
        /// </summary>
        private void CheckAddSemiColons()
        {
            int iCrLf = sCSScript.IndexOfAny("\r\n".ToCharArray());
            int iSemiColon = sCSScript.IndexOf(";");
            if (!(iSemiColon >= 0 && iCrLf >= 0 && iSemiColon <= iCrLf)) sCSScript += ";";
            // Each AddFieldToVariable call gets a ';' after the first ')' that follows it; the
            // search resumes just past the call name, so the inserted text does not shift iPos.
            int iPos = sCSScript.IndexOf("AddFieldToVariable", 0);
            while (iPos >= 0)
            {
                int iParen = sCSScript.IndexOf(")", iPos);
                if (iParen > 0)
                {
                    sCSScript = sCSScript.Insert(iParen + 1, ";");
                }
                iPos = sCSScript.IndexOf("AddFieldToVariable", iPos + 1);
            }
        }

        /// <summary>
        /// The comma-to-dot replace call is removed outright wherever it appears, then any other
        /// lowercase replace call is mapped to String.Replace.
        /// </summary>
        private void CheckRemoveReplace()
        {
            string sTag = ".replace(/,/,\".\")";
            int iPos = sCSScript.IndexOf(sTag, 0);
            while (iPos >= 0)
            {
                sCSScript = sCSScript.Remove(iPos, sTag.Length);
                iPos = sCSScript.IndexOf(sTag, 0);
            }
            sCSScript = sCSScript.Replace(".replace(", ".Replace(");
        }

        private void CheckCastSwitch()
        {
            // Only switch statements on an identifier that starts with Number get the int cast,
            // with or without a space after switch.
            sCSScript = sCSScript.Replace("switch (Number", "switch ((int)Number");
            sCSScript = sCSScript.Replace("switch(Number", "switch ((int)Number");
        }

        private void CheckCastFieldObjectToString()
        {
            // Adds a string cast where a field read is assigned or opens a parenthesised
            // expression.
            sCSScript = sCSScript.Replace("= Report.Field", "= (string)Report.Field");
            sCSScript = sCSScript.Replace("(Report.Field", "((string)Report.Field");
        }

        private void CheckConvertLength()
        {
            // Applies to every .length, whatever the receiver, so numbers and strings alike go
            // through ToString.
            sCSScript = sCSScript.Replace(".length", ".ToString().Length");
        }

        private void CheckConvertVar()
        {
            // Matches any "var s" prefix, so "var sum" also becomes "string sum".
            sCSScript = sCSScript.Replace("var s", "string s");
        }

        private void CheckConvertRound()
        {
            sCSScript = sCSScript.Replace("Math.round", "Math.Round");
        }

        private void CheckConvertSplit()
        {
            sCSScript = sCSScript.Replace(".split(", ".Split(");
        }

        private void CheckConvertRegularExpressions()
        {
            // Only the space and colon global regex literals are turned into string literals.
            sCSScript = sCSScript.Replace("/ /g", "\" \"");
            sCSScript = sCSScript.Replace("/:/g", "\":\"");
        }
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

        #endregion

        /// <summary>
        /// Accepts a plain string or a MultilineTextProperty; other non-null objects keep the
        /// current script. The compile result is dropped so it no longer stands for the old text.
        /// </summary>
        public void SetScript(object obj)
        {
            if (obj == null) return;
            string sVal = sCSScript;
            if (obj is string) sVal = obj as string;
            else if (obj is MultilineTextProperty) sVal = ((MultilineTextProperty)obj).Text;
            sCSScript = sVal;
            CompilerResults = null;
        }

        /// <summary>
        /// Builds the design band for this section. It starts 2 inches left of the page and is 8
        /// inches wider than it, and footer bands sit below the section body: with height 1.0 in
        /// and the default line height, Y is dBuildYPosInches plus 1.09 in. Detail bands are drawn
        /// darker.
        /// </summary>
        public DisplayObject CreateNewDisplayObject(bool bDesignMode, double dBuildYPosInches)
        {
            DisplayObject DisplayObject = new DisplayObject();

            DisplayObject.sGuid = sGuid;
            DisplayObject.sText = GetDesignIDText();
            DisplayObject.Type = IsHeader() ? DisplayObject.DISPLAYTYPE.SECTION_HEADER : IsFooter() ? DisplayObject.DISPLAYTYPE.SECTION_FOOTER : DisplayObject.DISPLAYTYPE.SECTION;
            DisplayObject.dXPosInches = -2;
            double dPreYInches = IsFooter() ? dHeightInches + dDesignLineHeightInches + .01 : 0;
            DisplayObject.dYPosInches = dBuildYPosInches + dPreYInches;
            DisplayObject.dWidthInches = Report.dPageWidthInches + 8;
            DisplayObject.dHeightInches = dDesignLineHeightInches;
            DisplayObject.rObjectInches = new System.Drawing.RectangleF((float)DisplayObject.dXPosInches, (float)DisplayObject.dYPosInches, (float)DisplayObject.dWidthInches, (float)DisplayObject.dHeightInches);
            DisplayObject.Font = new Font("Arial", 7);
            DisplayObject.ForeColor = Color.DarkGray;
            DisplayObject.BackColor = Color.DarkGray;
            DisplayObject.nHorzAlign = 1;
            DisplayObject.nVertAlign = 0;
            DisplayObject.bDesignMode = bDesignMode;
            DisplayObject.sSectionName = GetDesignIDText();
            DisplayObject.sSectionId = sGuid;
            DisplayObject.Object = null;
            DisplayObject.Section = this;
            DisplayObject.Report = Report;
            DisplayObject.Style = new RptStyle();
            DisplayObject.Style.Font = new Font("Arial", 7);
            DisplayObject.Style.TextColor = Color.Black;
            if (IsDetail())
            {
                DisplayObject.ForeColor = Globals.Darken(DisplayObject.ForeColor, 1.5f);
                DisplayObject.BackColor = Globals.Darken(DisplayObject.BackColor, 1.5f);
            }
            return DisplayObject;
        }

        /// <summary>
        /// Maps the numeric grouping interval to its choice text, passing "Unknown" as the
        /// fallback.
        /// </summary>
        public string GetGroupEachAsString()
        {
            return Report.GetItemChoiceAsText(RptReport.GetEachChoices(), GetGroupEachAsInt().ToString(), "Unknown");
        }

        public int GetGroupEachAsInt()
        {
            return ((int)nGroupEach);
        }

        /// <summary>
        /// Takes the value of a TreeListItem, a string, or else keeps the current interval,
        /// converts it to a number and copies the result to the matching footer so both bands group
        /// the same way.
        /// </summary>
        public void SetGroupEach(object obj)
        {
            if (obj == null) return;

            string s0 = GetGroupEachAsInt().ToString();
            if (obj is cysafen.TreeListItem) s0 = ((cysafen.TreeListItem)obj).Value.ToString();
            else if (obj is string) s0 = (string)obj;

            nGroupEach = (RptReport.FOREACH)cysafen.Globals.StringToLong(s0);

            RptSection Footer = Report.FindMatchingFooterSection(this);
            if (Footer != null) Footer.nGroupEach = nGroupEach;
        }

        /// <summary>
        /// The sort direction is copied to the matching footer too.
        /// </summary>
        public void SetSortOrder(object obj)
        {
            if (obj == null) return;

            bSortAscending = cysafen.Globals.StringToBool(obj);
            RptSection Footer = Report.FindMatchingFooterSection(this);
            if (Footer != null) Footer.bSortAscending = bSortAscending;
        }

        public void SetGroupEachUpdate(object obj)
        {
            SetGroupEach(obj);
        }

        /// <summary>
        /// Detail and report header and footer sections cannot be removed; page and group bands and
        /// untyped ones can.
        /// </summary>
        public bool CanDelete()
        {
            if (nType == RPT_SECTION_TYPE.SCT_DETAIL) return false;
            if (nType == RPT_SECTION_TYPE.SCT_HDR_REPORT) return false;
            if (nType == RPT_SECTION_TYPE.SCT_FTR_REPORT) return false;
            return true;
        }

        /// <summary>
        /// Empty or null input changes nothing. A header looks up its footer and any other section
        /// its header, and both get the new column, keeping the pair grouped on one value; a
        /// missing partner or one that is this same section throws.
        /// </summary>
        public void SetFullColumn(object obj)
        {
            string s = obj as string;
            if (obj is TreeListItem) s = ((TreeListItem)obj).Value.ToString();
            if (!string.IsNullOrEmpty(s))
            {
                RptSection SectionMate = null;
                if (IsHeader()) SectionMate = Report.FindMatchingFooterSection(this);
                else SectionMate = Report.FindMatchingHeaderSection(this);
                if (SectionMate == null) throw new Exception("Cannot find matching section for: " + sName);
                if (SectionMate == this) throw new Exception("Incorrect matching section for: " + sName);
                sFullColumn = s;
                SectionMate.sFullColumn = s;
            }
        }

        public double GetHeightAsRoundedDouble()
        {
            return Math.Round(dHeightInches, 3);
        }

        #region Property Methods

        /// <summary>
        /// Text, GUID and report path are escaped for HTML; the TAG-* names stay in the markup as
        /// literal placeholders, as this method does not replace them.
        /// </summary>
        public virtual string ObjectToHtml(DisplayObject DisplayObject, out string sError)
        {
            sError = "";
            string sText = SecurityElement.Escape(DisplayObject.sText);

            string sHtml = "";
            sHtml += "<div class=\"searchableitem lightgrayhover\" style=\"position: absolute; left: TAG-POS-LEFT; top: TAG-POS-TOP; width: TAG-WIDTH; height: TAG-HEIGHT; overflow: hidden; color: TAG-COLOR; background-color: TAG-BK-COLOR; cursor: pointer; font-family: TAG-FONT-FAMILY; font-size: TAG-FONT-SIZE;font-weight: TAG-FONT-WEIGHT;text-align: TAG-TEXT-ALIGN;\"" +
"onclick=\"OnClickReportObject(this)\"" +
"ondblclick=\"OnDoubleClickReportObject(this)\"" +
"oncontextmenu=\"OnRightClickReportObject(this)\"" +
"data-guid=\"" + SecurityElement.Escape(sGuid) + "\"" +
"data-pathname=\"" + SecurityElement.Escape(Report.sPathname) + "\"" +
"draggable=\"true\"" +
"ondragstart=\"OnDragStartMoveReportObject(event)\"" +
"><span style =\"display:inline-block; vertical-align: TAG-VERTICAL-ALIGN; line-height: TAG-LINE-HEIGHT;\">" + sText + "</span></div>";

            return sHtml;
        }

        /// <summary>
        /// The property names here and in SetPropertyObjectValue must match exactly; unknown names
        /// give null.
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
                    return GetHeightAsRoundedDouble();
                case "Script":
                    return new MultilineModalDialogTextProperty(sCSScript);
                case "Group for every":
                    return new TreeListItem(GetGroupEachAsString(), GetGroupEachAsInt().ToString());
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
                default:
                    return null;
            }
        }

        /// <summary>
        /// A number is parsed from string input, or taken directly when a double is passed, before
        /// the switch; only Height uses it. Section is read-only and is ignored.
        /// </summary>
        public virtual void SetPropertyObjectValue(string sProperty, object obj)
        {
            string s = obj as string;
            double d = Globals.StringToDouble(s);
            if (obj is double) d = (double)obj;
            switch (sProperty)
            {
                case "Section":
                    break;
                case "Column":
                    SetFullColumn(obj);
                    break;
                case "Height":
                    SetHeightInches(d);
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
                default:
                    break;
            }
        }
        /// <summary>
        /// Lists the choices for drop-down properties; names without a list return null.
        /// </summary>
        public virtual System.ComponentModel.TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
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
                default:
                    return null;
            }
        }
        #endregion
        /// <summary>
        /// Reads one OBJSECTION element, as written by Save. Any exception inside is reported
        /// through sError with a false return instead of being thrown.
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

                string sSectionId = "";
                RptReport.GetXlmValue(XElement, "SECTIONID", out sSectionId);
                // SECTIONID, when present, overrides GUID; if neither is given a new upper-case
                // GUID is created so every section has an id.
                if (!string.IsNullOrEmpty(sSectionId))
                {
                    sGuid = sSectionId;
                }
                if (string.IsNullOrEmpty(sGuid))
                {
                    sGuid = System.Guid.NewGuid().ToString().ToUpper();
                }
                dHeightInches = Math.Max(dHeightInches, 0);

                // Placeholders stay in place for any part that SplitTableAndColumn does not fill.
                sTableOnly = "[NOTABLE]";
                sColumnOnly = "[NOCOLUMN]";
                BaseDataSet.SplitTableAndColumn(sFullColumn, ref sTableOnly, ref sColumnOnly);

                int iGroupEach = 0;
                RptReport.GetXlmValue(XElement, "GROUPEVERY", out iGroupEach);
                nGroupEach = (RptReport.FOREACH)iGroupEach;

                int iType = 0;
                RptReport.GetXlmValue(XElement, "TYPE", out iType);
                nType = (RPT_SECTION_TYPE)iType;
                // Line-break tokens must be restored before conversion, since the semicolon check
                // looks for the first line break.
                ConvertXmlCrLf();
                ConvertJavaScriptToCSharp();

                return true;
            }
            catch (Exception Exception)
            {
                sError = Exception.Message;
                return false;
            }
        }
        /// <summary>
        /// Null strings are written as empty elements, scripts have their line breaks encoded as
        /// tokens, and the id is written both as GUID and SECTIONID.
        /// </summary>
        public XElement Save()
        {
            XElement XElementObject = new XElement(XName.Get("OBJSECTION"),
                                                new XElement(XName.Get("GUID"), sGuid),
                                                new XElement(XName.Get("NAME"), sName != null ? sName : ""),
                                                new XElement(XName.Get("TYPE"), (int)nType),
                                                new XElement(XName.Get("COLUMN"), sFullColumn != null ? sFullColumn : ""),
                                                new XElement(XName.Get("HEIGHT"), dHeightInches),
                                                new XElement(XName.Get("SCRIPT"), sJSScript != null ? ConvertCrLfForXml(sJSScript) : ""),
                                                new XElement(XName.Get("CSSCRIPT"), sCSScript != null ? ConvertCrLfForXml(sCSScript) : ""),
                                                new XElement(XName.Get("SORTASCEND"), bSortAscending ? "1" : "0"),
                                                new XElement(XName.Get("PBBEFORE"), bPageBreakBefore),
                                                new XElement(XName.Get("PBAFTER"), bPageBreakAfter),
                                                new XElement(XName.Get("SQLSUB"), sSubreportSQL != null ? sSubreportSQL : ""),
                                                new XElement(XName.Get("GROUPEVERY"), (int)nGroupEach),
                                                new XElement(XName.Get("ORDERBY"), sOrderBy != null ? sOrderBy : ""),
                                                new XElement(XName.Get("SECTIONID"), sGuid != null ? sGuid : "")
                                                );

            return XElementObject;
        }
    }

}
