using System;
using System.Collections;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using cysafen;

namespace rptdata
{
    /// <summary>
    /// The report: its page setup, styles, sections, objects and joins, read from and written to
    /// the .rpx XML; BuildDisplay runs its record set and lays the sections out into pages of
    /// DisplayObjects, BuildDesign lays out the designer view, and Export writes the pages out.
    /// </summary>
    public class RptReport
    {
        /// <summary>
        /// Grouping period. The numbers are stored in the .rpx and passed to
        /// BaseDataSet.GetGroupByColumnSql, so 0 is no grouping (every distinct value).
        /// </summary>
        public enum FOREACH
        {
            GROUP_NONE = 0,
            FOREACH_NONE = 0,
            DONTSPLIT = 0,
            FR_VALUE = 0,
            DISTINCT = 0,
            DAY = 1,
            WEEK = 2,
            MONTH = 3,
            QUARTER = 5,
            YEAR = 6
        }

        public const string RPX_ROOT = "RPTREPORT";

        public GlobalVars GlobalVars;
        public string sSQLConnect = "";
        public ReportDisplayOptions ReportDisplayOptions = null;
        public string sPathname = "";

        public string sTitle = "";
        public string sSubtitle = "";
        public string sCompany = "";
        public bool bPortrait = true;
        public double dPageWidthInches = 8.5;
        public double dPageHeightInches = 11.0;
        public double dLeftMarginInches = 0.5;
        public double dTopMarginInches = 0.5;
        public double dRightMarginInches = 0.5;
        public double dBottomMarginInches = 0.5;
        public bool bShowDetail = true;
        public string sUserFilter = "";
        public string sDisplayUserFilter = "";
        public string sUserDatabaseWhereSQL = "";
        public string sUserBeforeSQL = "";
        public string sUserAfterSQL = "";

        public bool bAskedParameters = false;
        public bool bIsLoaded = false;

        public List<RptStyle> Styles = new List<RptStyle>();
        public List<RptSection> Sections = new List<RptSection>();
        public List<RptObject> Items = new List<RptObject>();
        public List<RptJoin> Joins = new List<RptJoin>();
        public List<string> Sorts = new List<string>();
        public List<string> SortOrders = new List<string>();
        public List<string> FieldNames = new List<string>();

        public IndexerFields Field = new IndexerFields();
        public IndexerVariables Variable = new IndexerVariables();
        public IndexerSpecials Special = new IndexerSpecials();
        private Dictionary<string, object> Variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The report a subreport lays its objects into (null for a report of its own).</summary>
        public RptReport AddToReport = null;

        public DataRow CurrBuildDocumentDataRow = null;
        public DataRow PrevBuildDocumentDataRow = null;
        public DataRow NextBuildDocumentDataRow = null;
        public int nBuildDocumentCurRecord = 0;
        public int nBuildDocumentRecords = 0;

        public List<List<DisplayObject>> DisplayObjectPages = new List<List<DisplayObject>>();
        private double dBuildYPosInches = 0.0;
        private double dBuildMaxBottomInches = 0.0;
        private bool bBuildDesignMode = false;
        private Dictionary<string, string> SubprojectSql = new Dictionary<string, string>();

        public RptReport(GlobalVars gv)
        {
            GlobalVars = gv;
            if (gv != null)
                sSQLConnect = gv.sSQLConnect;
            Field.Report = this;
            Variable.Report = this;
            Special.Report = this;
        }

        #region reflection entry points (cysafen BaseDataSet: CreateRptReportIntance, LoadRptReport, ExportRptReport)

        public void SetSQLConnect(string sConnect)
        {
            sSQLConnect = sConnect;
        }

        public void SetUserLogin(UserLogin UserLogin)
        {
            if (GlobalVars != null)
                GlobalVars.UserLogin = UserLogin;
        }

        public void SetReportDisplayOptions(ReportDisplayOptions DisplayOptions)
        {
            ReportDisplayOptions = DisplayOptions;
        }

        public bool Load(string sLoadPathname, out string sError)
        {
            sError = "";
            return LoadFromFileOrRecord(sLoadPathname, ref sError);
        }

        #endregion

        #region XML helpers

        public static void GetXlmValue(XElement XElement, string sName, out string sValue)
        {
            XElement x = XElement == null ? null : XElement.Element(sName);
            sValue = x == null ? "" : x.Value;
        }

        public static void GetXlmValue(XElement XElement, string sName, out int nValue)
        {
            string s;
            GetXlmValue(XElement, sName, out s);
            nValue = 0;
            double d;
            if (!int.TryParse(s, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out nValue)
                && double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
                nValue = (int)d;
        }

        public static void GetXlmValue(XElement XElement, string sName, out double dValue)
        {
            string s;
            GetXlmValue(XElement, sName, out s);
            if (!double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dValue))
                dValue = 0.0;
        }

        public static void GetXlmValue(XElement XElement, string sName, bool bDefault, out bool bValue)
        {
            string s;
            GetXlmValue(XElement, sName, out s);
            s = s.Trim();
            if (s.Length == 0)
                bValue = bDefault;
            else
                bValue = s == "1" || string.Compare(s, "true", true) == 0;
        }

        public static void GetXlmValue(XElement XElement, string sName, out bool bValue)
        {
            GetXlmValue(XElement, sName, false, out bValue);
        }

        /// <summary>
        /// Colors are read as the number Globals.ColorToStringAllowResultZero writes (a Win32
        /// 0x00BBGGRR value, so 0 is black), "Color [Name]", "Color [A=.., R=.., G=.., B=..]",
        /// "#RRGGBB" or a color name; anything else gives the default.
        /// </summary>
        public static void GetXlmValue(XElement XElement, string sName, Color DefaultColor, out Color Value)
        {
            string s;
            GetXlmValue(XElement, sName, out s);
            Value = StringToColor(s, DefaultColor);
        }

        public static Color StringToColor(string s, Color DefaultColor)
        {
            s = (s ?? "").Trim();
            if (s.Length == 0)
                return DefaultColor;
            int nArgb;
            if (int.TryParse(s, out nArgb))
                return ColorTranslator.FromWin32(nArgb);
            Match m = Regex.Match(s, @"A=(\d+),\s*R=(\d+),\s*G=(\d+),\s*B=(\d+)");
            if (m.Success)
                return Color.FromArgb(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value), int.Parse(m.Groups[4].Value));
            m = Regex.Match(s, @"\[(\w+)\]");
            if (m.Success)
                s = m.Groups[1].Value;
            try
            {
                return ColorTranslator.FromHtml(s);
            }
            catch (Exception)
            {
                return DefaultColor;
            }
        }

        public XElement BuildJoinsElements(List<RptJoin> JoinList)
        {
            XElement xJoins = new XElement("JOINS");
            if (JoinList != null)
            {
                foreach (RptJoin Join in JoinList)
                    xJoins.Add(Join.Save());
            }
            return xJoins;
        }

        public bool LoadJoins(XElement xJoins, ref List<RptJoin> JoinList, ref string sError)
        {
            if (JoinList == null)
                JoinList = new List<RptJoin>();
            if (xJoins == null)
                return true;
            bool bOk = true;
            foreach (XElement xJoin in xJoins.Elements("OBJJOIN"))
            {
                RptJoin Join = new RptJoin();
                Join.Report = this;
                if (Join.Load(xJoin, ref sError))
                    JoinList.Add(Join);
                else
                    bOk = false;
            }
            return bOk;
        }

        /// <summary>One "Table.Column = Table.Column" line a join.</summary>
        public static string JoinsToString(List<RptJoin> JoinList)
        {
            if (JoinList == null)
                return "";
            return string.Join("\r\n", JoinList.Select(j => j.JoinToString()));
        }

        public static List<RptJoin> StringToJoins(string sJoins)
        {
            List<RptJoin> JoinList = new List<RptJoin>();
            if (string.IsNullOrEmpty(sJoins))
                return JoinList;
            foreach (string sLine in sJoins.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                RptJoin Join = new RptJoin();
                if (Join.StringToJoin(sLine))
                    JoinList.Add(Join);
            }
            return JoinList;
        }

        #endregion

        #region load and save

        /// <summary>
        /// A pathname that is an existing file is read as .rpx XML; otherwise it is taken as the
        /// GUID of a Reports record whose BinaryObject holds the XML.
        /// </summary>
        public bool LoadFromFileOrRecord(string sLoadPathname, ref string sError)
        {
            sError = "";
            try
            {
                if (string.IsNullOrEmpty(sLoadPathname))
                {
                    sError = "No report pathname supplied";
                    return false;
                }

                string sXml;
                if (File.Exists(sLoadPathname))
                {
                    sXml = File.ReadAllText(sLoadPathname);
                }
                else if (!IsRecordPathname(sLoadPathname))
                {
                    sError = "Report file does not exist: " + sLoadPathname;
                    return false;
                }
                else
                {
                    byte[] Data = LoadRecordBinaryObject(sLoadPathname, out sError);
                    if (Data == null || Data.Length == 0)
                    {
                        if (string.IsNullOrEmpty(sError))
                            sError = "Report does not exist: " + sLoadPathname;
                        return false;
                    }
                    sXml = Encoding.UTF8.GetString(Data);
                }

                sPathname = sLoadPathname;
                return LoadFromXml(sXml, ref sError);
            }
            catch (Exception ex)
            {
                sError = ex.Message;
                return false;
            }
        }

        private byte[] LoadRecordBinaryObject(string sGuid, out string sError)
        {
            sError = "";
            ReportSet ReportSet = new ReportSet(GlobalVars);
            ReportSet.QueryByIds(new ArrayList() { sGuid });
            return ReportSet.GetBinaryObject();
        }

        public bool LoadFromXml(string sXml, ref string sError)
        {
            XDocument XDocument = XDocument.Parse(sXml);
            return LoadFromXElement(XDocument.Root, ref sError);
        }

        /// <summary>
        /// Styles and sections are read before the objects, because each object looks up its
        /// style and section by name while it loads.
        /// </summary>
        public bool LoadFromXElement(XElement xRoot, ref string sError)
        {
            Styles = new List<RptStyle>();
            Sections = new List<RptSection>();
            Items = new List<RptObject>();
            Joins = new List<RptJoin>();
            Sorts = new List<string>();
            SortOrders = new List<string>();
            FieldNames = new List<string>();
            bool bOk = true;

            GetXlmValue(xRoot, "TITLE", out sTitle);
            GetXlmValue(xRoot, "SUBTITLE", out sSubtitle);
            GetXlmValue(xRoot, "COMPANY", out sCompany);
            GetXlmValue(xRoot, "PORTRAIT", true, out bPortrait);
            GetXlmValue(xRoot, "PAGEWIDTH", out dPageWidthInches);
            GetXlmValue(xRoot, "PAGEHEIGHT", out dPageHeightInches);
            GetXlmValue(xRoot, "LEFTMARGIN", out dLeftMarginInches);
            GetXlmValue(xRoot, "TOPMARGIN", out dTopMarginInches);
            GetXlmValue(xRoot, "RIGHTMARGIN", out dRightMarginInches);
            GetXlmValue(xRoot, "BOTMARGIN", out dBottomMarginInches);
            GetXlmValue(xRoot, "SHOWDETAIL", true, out bShowDetail);
            GetXlmValue(xRoot, "USERWHERESQL", out sUserDatabaseWhereSQL);
            GetXlmValue(xRoot, "USERBEFORESQL", out sUserBeforeSQL);
            GetXlmValue(xRoot, "USERAFTERSQL", out sUserAfterSQL);
            if (dPageWidthInches <= 0) dPageWidthInches = bPortrait ? 8.5 : 11.0;
            if (dPageHeightInches <= 0) dPageHeightInches = bPortrait ? 11.0 : 8.5;

            foreach (XElement xSort in xRoot.Elements("SORT"))
            {
                string sColumn, sOrder;
                GetXlmValue(xSort, "COLUMN", out sColumn);
                GetXlmValue(xSort, "ORDER", out sOrder);
                Sorts.Add(sColumn);
                SortOrders.Add(string.IsNullOrEmpty(sOrder) ? "ASC" : sOrder);
            }

            foreach (XElement x in xRoot.Elements("OBJSTYLE"))
            {
                RptStyle Style = new RptStyle();
                Style.Report = this;
                string sStyleError;
                if (Style.Load(x, out sStyleError))
                    Styles.Add(Style);
                else { sError += sStyleError; bOk = false; }
            }

            foreach (XElement x in xRoot.Elements("OBJSECTION"))
            {
                RptSection Section = new RptSection(GlobalVars);
                Section.Report = this;
                string sSectionError;
                if (Section.Load(x, out sSectionError))
                    Sections.Add(Section);
                else { sError += sSectionError; bOk = false; }
            }

            List<RptJoin> LoadedJoins = Joins;
            LoadJoins(xRoot.Element("JOINS"), ref LoadedJoins, ref sError);
            Joins = LoadedJoins;

            foreach (XElement x in xRoot.Elements())
            {
                RptObject Object = CreateObjectForElement(x.Name.LocalName);
                if (Object == null)
                    continue;
                Object.Report = this;
                if (Object.Load(x, ref sError))
                    Items.Add(Object);
                else
                    bOk = false;
            }

            foreach (XElement x in xRoot.Elements("OBJGUIDE"))
            {
                RptGuide Guide = new RptGuide();
                Guide.Report = this;
                Guide.Load(x, ref sError);
            }

            bIsLoaded = bOk;
            return bOk;
        }

        private RptObject CreateObjectForElement(string sElement)
        {
            switch (sElement)
            {
                case "OBJTEXT": return new RptText(GlobalVars);
                case "OBJFIELD": return new RptField(GlobalVars);
                case "OBJVARIABLE": return new RptVariable(GlobalVars);
                case "OBJSPECIAL": return new RptSpecial(GlobalVars);
                case "OBJLINE": return new RptGraphicLine(GlobalVars);
                case "OBJIMAGE": return new RptGraphicImage(GlobalVars);
                case "OBJSUB": return new RptSubreport(GlobalVars);
                case "OBJCHART": return new RptChart(GlobalVars);
                case "OBJGRID": return new RptGrid(GlobalVars);
                case "OBJPARAM": return new RptParam(GlobalVars);
                case "OBJFILTER": return new RptFilter(GlobalVars);
            }
            return null;
        }

        public XElement SaveToXElement()
        {
            XElement xRoot = new XElement(RPX_ROOT,
                new XElement("TITLE", sTitle ?? ""),
                new XElement("SUBTITLE", sSubtitle ?? ""),
                new XElement("COMPANY", sCompany ?? ""),
                new XElement("PORTRAIT", bPortrait ? "1" : "0"),
                new XElement("PAGEWIDTH", dPageWidthInches),
                new XElement("PAGEHEIGHT", dPageHeightInches),
                new XElement("LEFTMARGIN", dLeftMarginInches),
                new XElement("TOPMARGIN", dTopMarginInches),
                new XElement("RIGHTMARGIN", dRightMarginInches),
                new XElement("BOTMARGIN", dBottomMarginInches),
                new XElement("SHOWDETAIL", bShowDetail ? "1" : "0"),
                new XElement("USERWHERESQL", sUserDatabaseWhereSQL ?? ""),
                new XElement("USERBEFORESQL", sUserBeforeSQL ?? ""),
                new XElement("USERAFTERSQL", sUserAfterSQL ?? ""));

            for (int i = 0; i < Sorts.Count; i++)
                xRoot.Add(new XElement("SORT", new XElement("COLUMN", Sorts[i]), new XElement("ORDER", i < SortOrders.Count ? SortOrders[i] : "ASC")));
            foreach (RptStyle Style in Styles)
                xRoot.Add(Style.Save());
            foreach (RptSection Section in Sections)
                xRoot.Add(Section.Save());
            xRoot.Add(BuildJoinsElements(Joins));
            foreach (RptSection Section in Sections)
                foreach (RptObject Object in Section.Items)
                    xRoot.Add(Object.Save());
            foreach (RptSection Section in Sections)
                foreach (RptGuide Guide in Section.Guides)
                    xRoot.Add(Guide.Save());
            return xRoot;
        }

        public string SaveToXmlString()
        {
            XDocument XDocument = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), SaveToXElement());
            using (StringWriter Writer = new Utf8StringWriter())
            {
                XDocument.Save(Writer);
                return Writer.ToString();
            }
        }

        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding { get { return Encoding.UTF8; } }
        }

        /// <summary>Saves to the file or the Reports record named by sPathname.</summary>
        public bool Save(out string sError)
        {
            sError = "";
            if (string.IsNullOrEmpty(sPathname))
            {
                sError = "The report has no pathname";
                return false;
            }
            if (IsRecordPathname(sPathname))
                return SaveToRecordset(sPathname, ref sError);
            return SaveToFile(sPathname, ref sError);
        }

        private bool IsRecordPathname(string sPath)
        {
            Guid g;
            return !File.Exists(sPath) && Guid.TryParse(sPath, out g);
        }

        public bool SaveToFile(string sSavePathname, ref string sError)
        {
            try
            {
                File.WriteAllText(sSavePathname, SaveToXmlString(), Encoding.UTF8);
                sPathname = sSavePathname;
                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message;
                return false;
            }
        }

        public bool SaveToRecordset(string sGuid, ref string sError)
        {
            try
            {
                ReportSet ReportSet = new ReportSet(GlobalVars);
                ReportSet.QueryByIds(new ArrayList() { sGuid });
                if (ReportSet.Tables[ReportSet.sDbTable] == null || ReportSet.Tables[ReportSet.sDbTable].Rows.Count == 0)
                {
                    sError = "Report record not found: " + sGuid;
                    return false;
                }
                ReportSet.SetBinaryObject(Encoding.UTF8.GetBytes(SaveToXmlString()));
                ReportSet.SetTitle(GetTitle());
                ReportSet.Update();
                sPathname = sGuid;
                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message;
                return false;
            }
        }

        public bool SaveToNewRecordset(out string sNewRecordId, string sNewTitle, out string sError)
        {
            sError = "";
            sNewRecordId = "";
            try
            {
                ReportSet ReportSet = new ReportSet(GlobalVars);
                sNewRecordId = ReportSet.CreateRecord();
                if (!string.IsNullOrEmpty(sNewTitle))
                    SetTitle(sNewTitle);
                ReportSet.SetTitle(GetTitle());
                ReportSet.SetBinaryObject(Encoding.UTF8.GetBytes(SaveToXmlString()));
                ReportSet.Update();
                sPathname = sNewRecordId;
                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message;
                return false;
            }
        }

        public string SaveToBase64String(ref string sError)
        {
            try
            {
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(SaveToXmlString()));
            }
            catch (Exception ex)
            {
                sError = ex.Message;
                return "";
            }
        }

        public bool DeleteReport(out string sError)
        {
            sError = "";
            try
            {
                if (string.IsNullOrEmpty(sPathname))
                {
                    sError = "The report has no pathname";
                    return false;
                }
                if (File.Exists(sPathname))
                {
                    File.Delete(sPathname);
                    return true;
                }
                ReportSet ReportSet = new ReportSet(GlobalVars);
                ReportSet.QueryByIds(new ArrayList() { sPathname });
                ReportSet.DeleteRecord();
                ReportSet.Update();
                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message;
                return false;
            }
        }

        public string GetTitle()
        {
            return sTitle ?? "";
        }

        public void SetTitle(string sNewTitle)
        {
            sTitle = sNewTitle;
        }

        #endregion

        #region lookups

        public RptStyle GetStyleById(string sGuid)
        {
            if (string.IsNullOrEmpty(sGuid)) return null;
            return Styles.FirstOrDefault(s => string.Compare(s.sGuid, sGuid, true) == 0);
        }

        public RptStyle FindStyleByName(string sName)
        {
            if (string.IsNullOrEmpty(sName)) return null;
            return Styles.FirstOrDefault(s => string.Compare(s.sName, sName, true) == 0);
        }

        // The report's styles for the web's style editor (property sPropertyId of object sObjectId): a row
        // a style (Style = its name, GUID, SystemType), the object's current style sSelectedStyleId first.
        public DataTable BuildRptStylesEditorDataTable(string sPropertyId, string sObjectId, string sSelectedStyleId)
        {
            DataTable dt = new DataTable("RptStyles");
            dt.Columns.Add("Style", typeof(string));
            dt.Columns.Add("GUID", typeof(string));
            dt.Columns.Add("SystemType", typeof(string));
            foreach (RptStyle Style in Styles.OrderBy(s => string.Compare(s.sGuid, sSelectedStyleId, true) == 0 ? 0 : 1).ThenBy(s => s.sName))
                dt.Rows.Add(Style.sName, Style.sGuid, typeof(RptStyle).Name);
            return dt;
        }

        public RptSection FindSection(string sName)
        {
            if (string.IsNullOrEmpty(sName)) return null;
            return Sections.FirstOrDefault(s => string.Compare(s.sName, sName, true) == 0);
        }

        public RptSection FindSectionByGuid(string sGuid)
        {
            if (string.IsNullOrEmpty(sGuid)) return null;
            return Sections.FirstOrDefault(s => string.Compare(s.sGuid, sGuid, true) == 0);
        }

        public RptSection FindSectionByColumn(string sFullColumn)
        {
            if (string.IsNullOrEmpty(sFullColumn)) return null;
            return Sections.FirstOrDefault(s => s.nType == RptSection.RPT_SECTION_TYPE.SCT_HDR_GROUP && string.Compare(s.sFullColumn, sFullColumn, true) == 0);
        }

        public RptSection FindSectionByCustomOrderBy(string sOrderBy)
        {
            if (string.IsNullOrEmpty(sOrderBy)) return null;
            return Sections.FirstOrDefault(s => s.nType == RptSection.RPT_SECTION_TYPE.SCT_HDR_GROUP && string.Compare(s.sOrderBy, sOrderBy, true) == 0);
        }

        /// <summary>The group footer of a group header (same column), or the reverse.</summary>
        public RptSection FindMatchingFooterSection(RptSection Header)
        {
            if (Header == null) return null;
            RptSection.RPT_SECTION_TYPE nFooterType = Header.nType == RptSection.RPT_SECTION_TYPE.SCT_HDR_REPORT ? RptSection.RPT_SECTION_TYPE.SCT_FTR_REPORT
                : Header.nType == RptSection.RPT_SECTION_TYPE.SCT_HDR_PAGE ? RptSection.RPT_SECTION_TYPE.SCT_FTR_PAGE : RptSection.RPT_SECTION_TYPE.SCT_FTR_GROUP;
            if (nFooterType != RptSection.RPT_SECTION_TYPE.SCT_FTR_GROUP)
                return Sections.FirstOrDefault(s => s.nType == nFooterType);
            return Sections.FirstOrDefault(s => s.nType == nFooterType && string.Compare(s.sFullColumn ?? "", Header.sFullColumn ?? "", true) == 0);
        }

        public RptSection FindMatchingHeaderSection(RptSection Footer)
        {
            if (Footer == null) return null;
            RptSection.RPT_SECTION_TYPE nHeaderType = Footer.nType == RptSection.RPT_SECTION_TYPE.SCT_FTR_REPORT ? RptSection.RPT_SECTION_TYPE.SCT_HDR_REPORT
                : Footer.nType == RptSection.RPT_SECTION_TYPE.SCT_FTR_PAGE ? RptSection.RPT_SECTION_TYPE.SCT_HDR_PAGE : RptSection.RPT_SECTION_TYPE.SCT_HDR_GROUP;
            if (nHeaderType != RptSection.RPT_SECTION_TYPE.SCT_HDR_GROUP)
                return Sections.FirstOrDefault(s => s.nType == nHeaderType);
            return Sections.FirstOrDefault(s => s.nType == nHeaderType && string.Compare(s.sFullColumn ?? "", Footer.sFullColumn ?? "", true) == 0);
        }

        /// <summary>The group header just outside this one (null for the outermost group).</summary>
        public RptSection FindPreviousHeaderSection(RptSection Section)
        {
            int n = Sections.IndexOf(Section);
            for (int i = n - 1; i >= 0; i--)
                if (Sections[i].nType == RptSection.RPT_SECTION_TYPE.SCT_HDR_GROUP)
                    return Sections[i];
            return null;
        }

        /// <summary>The group footer just outside this one (null for the outermost group).</summary>
        public RptSection FindNextFooterSection(RptSection Section)
        {
            int n = Sections.IndexOf(Section);
            if (n < 0) return null;
            for (int i = n + 1; i < Sections.Count; i++)
                if (Sections[i].nType == RptSection.RPT_SECTION_TYPE.SCT_FTR_GROUP)
                    return Sections[i];
            return null;
        }

        public RptSection GetPreviousSection(RptSection Section)
        {
            int n = Sections.IndexOf(Section);
            return n > 0 ? Sections[n - 1] : null;
        }

        public List<RptObject> GetParameterObjects()
        {
            return Items.Where(o => o is RptParam).ToList();
        }

        public static DisplayObject FindDisplayObjectByGuid(List<List<DisplayObject>> Pages, string sGuid)
        {
            if (Pages == null || string.IsNullOrEmpty(sGuid)) return null;
            foreach (List<DisplayObject> Page in Pages)
                foreach (DisplayObject d in Page)
                    if (string.Compare(d.sGuid, sGuid, true) == 0)
                        return d;
            return null;
        }

        public int GetNumDisplayObjectPages()
        {
            return DisplayObjectPages == null ? 0 : DisplayObjectPages.Count;
        }

        public System.Drawing.Printing.Margins GetPageMarginsInHundredthInch()
        {
            return new System.Drawing.Printing.Margins((int)(dLeftMarginInches * 100), (int)(dRightMarginInches * 100), (int)(dTopMarginInches * 100), (int)(dBottomMarginInches * 100));
        }

        #endregion

        #region variables and specials

        public object GetVariableAsObject(string sName)
        {
            object o;
            if (sName != null && Variables.TryGetValue(sName, out o))
                return o;
            return null;
        }

        public string GetVariableAsString(string sName)
        {
            object o = GetVariableAsObject(sName);
            return o == null ? "" : o.ToString();
        }

        public void SetVariableAsObject(string sName, object Value)
        {
            if (sName != null)
                Variables[sName] = Value;
        }

        public void SetVariableAsString(string sName, string sValue)
        {
            SetVariableAsObject(sName, sValue);
        }

        /// <summary>Adds a field's number of the current record to a variable, for totals.</summary>
        public void AddFieldToVariable(string sName, string sFullColumn)
        {
            object oField = BaseDataSet.GetSafeDataRowValueByColumn(CurrBuildDocumentDataRow, sFullColumn);
            if (FieldNames.IndexOf(sFullColumn) < 0)
                FieldNames.Add(sFullColumn);
            double dAdd = 0, dHave = 0;
            if (oField != null && !(oField is DBNull))
                double.TryParse(Convert.ToString(oField, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dAdd);
            object oHave = GetVariableAsObject(sName);
            if (oHave != null)
                double.TryParse(Convert.ToString(oHave, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dHave);
            SetVariableAsObject(sName, dHave + dAdd);
        }

        public int GetSpecialFieldType(string sName)
        {
            return (int)RptSpecial.GetSpecialFieldType(sName);
        }

        public string GetSpecialFieldText(int iType)
        {
            return RptSpecial.GetSpecialFieldText(this, (RptSpecial.SPECIAL_TYPE)iType);
        }

        public void SetSpecialFieldText(int iType, string sValue, bool bUpdate)
        {
            RptSpecial.SetSpecialFieldText(this, (RptSpecial.SPECIAL_TYPE)iType, sValue);
        }

        /// <summary>
        /// Collects the columns the section scripts read (Field["T.C"] and AddFieldToVariable), so
        /// the record set selects them too.
        /// </summary>
        public void RefreshVariableList()
        {
            foreach (RptSection Section in Sections)
            {
                string sScript = Section.sCSScript ?? "";
                foreach (Match m in Regex.Matches(sScript, @"Field\s*\[\s*""([^""]+)""\s*\]"))
                    if (FieldNames.IndexOf(m.Groups[1].Value) < 0)
                        FieldNames.Add(m.Groups[1].Value);
                foreach (Match m in Regex.Matches(sScript, @"AddFieldToVariable\s*\(\s*""[^""]*""\s*,\s*""([^""]+)"""))
                    if (FieldNames.IndexOf(m.Groups[1].Value) < 0)
                        FieldNames.Add(m.Groups[1].Value);
            }
        }

        /// <summary>
        /// Runs a section's C# script with Report, Field, Variable and Special at hand. The
        /// script is compiled once and kept in the section's CompilerResults.
        /// </summary>
        public bool ExecuteScript(RptSection Section, out string sError)
        {
            sError = "";
            if (Section == null || string.IsNullOrEmpty(Section.sCSScript) || Section.sCSScript.Trim().Length == 0)
                return true;
            try
            {
                if (Section.CompilerResults == null)
                {
                    string sCode =
                        "using System;\r\nusing System.Data;\r\nusing System.Text.RegularExpressions;\r\nusing cysafen;\r\nusing rptdata;\r\n" +
                        "public class RptSectionScript\r\n{\r\n  public RptReport Report;\r\n" +
                        "  public void AddFieldToVariable(string sVariable, string sFullColumn) { Report.AddFieldToVariable(sVariable, sFullColumn); }\r\n" +
                        "  public void Run()\r\n  {\r\n" + Section.sCSScript + "\r\n  }\r\n}\r\n";
                    CompilerParameters Params = new CompilerParameters();
                    Params.GenerateInMemory = true;
                    Params.GenerateExecutable = false;
                    Params.ReferencedAssemblies.Add("System.dll");
                    Params.ReferencedAssemblies.Add("System.Core.dll");
                    Params.ReferencedAssemblies.Add("System.Data.dll");
                    Params.ReferencedAssemblies.Add("System.Xml.dll");
                    Params.ReferencedAssemblies.Add(typeof(RptReport).Assembly.Location);
                    Params.ReferencedAssemblies.Add(typeof(BaseDataSet).Assembly.Location);
                    using (CodeDomProvider Provider = new Microsoft.CSharp.CSharpCodeProvider())
                        Section.CompilerResults = Provider.CompileAssemblyFromSource(Params, sCode);
                }
                if (Section.CompilerResults.Errors.HasErrors)
                {
                    foreach (CompilerError Err in Section.CompilerResults.Errors)
                        if (!Err.IsWarning)
                            sError += "Script error in section " + Section.sName + ", line " + (Err.Line - 11) + ": " + Err.ErrorText + "\r\n";
                    return false;
                }
                Type tScript = Section.CompilerResults.CompiledAssembly.GetType("RptSectionScript");
                object oScript = Activator.CreateInstance(tScript);
                tScript.GetField("Report").SetValue(oScript, this);
                tScript.GetMethod("Run").Invoke(oScript, null);
                return true;
            }
            catch (Exception ex)
            {
                Exception e = ex.InnerException ?? ex;
                sError = "Script error in section " + Section.sName + ": " + e.Message;
                return false;
            }
        }

        #endregion

        #region choices

        public static TypeConverter.StandardValuesCollection GetEachChoices()
        {
            ArrayList Choices = new ArrayList();
            Choices.Add(new TreeListItem("Each value", ((int)FOREACH.GROUP_NONE).ToString()));
            Choices.Add(new TreeListItem("Day", ((int)FOREACH.DAY).ToString()));
            Choices.Add(new TreeListItem("Week", ((int)FOREACH.WEEK).ToString()));
            Choices.Add(new TreeListItem("Month", ((int)FOREACH.MONTH).ToString()));
            Choices.Add(new TreeListItem("Quarter", ((int)FOREACH.QUARTER).ToString()));
            Choices.Add(new TreeListItem("Year", ((int)FOREACH.YEAR).ToString()));
            return new TypeConverter.StandardValuesCollection(Choices);
        }

        /// <summary>The codes RptObject.GetFormattedDate knows.</summary>
        public static TypeConverter.StandardValuesCollection GetDateFmtChoices()
        {
            ArrayList Choices = new ArrayList();
            Choices.Add(new TreeListItem("Date and time", "0"));
            Choices.Add(new TreeListItem("Short date", "1"));
            Choices.Add(new TreeListItem("Long date", "2"));
            Choices.Add(new TreeListItem("Time", "3"));
            return new TypeConverter.StandardValuesCollection(Choices);
        }

        public TypeConverter.StandardValuesCollection GetHorzontalAlignmentChoices()
        {
            ArrayList Choices = new ArrayList();
            Choices.Add(new TreeListItem("Left", "0"));
            Choices.Add(new TreeListItem("Center", "1"));
            Choices.Add(new TreeListItem("Right", "2"));
            return new TypeConverter.StandardValuesCollection(Choices);
        }

        public TypeConverter.StandardValuesCollection GetVerticalAlignmentChoices()
        {
            ArrayList Choices = new ArrayList();
            Choices.Add(new TreeListItem("Top", "0"));
            Choices.Add(new TreeListItem("Middle", "1"));
            Choices.Add(new TreeListItem("Bottom", "2"));
            return new TypeConverter.StandardValuesCollection(Choices);
        }

        /// <summary>The dash patterns the designer draws: solid, dash, dot, dash-dot.</summary>
        public TypeConverter.StandardValuesCollection GetLineStyleChoices()
        {
            ArrayList Choices = new ArrayList();
            Choices.Add(new TreeListItem("Solid", "0"));
            Choices.Add(new TreeListItem("Dash", "1"));
            Choices.Add(new TreeListItem("Dot", "2"));
            Choices.Add(new TreeListItem("Dash dot", "3"));
            return new TypeConverter.StandardValuesCollection(Choices);
        }

        public TypeConverter.StandardValuesCollection GetStyleChoices(bool bAddNoneOption)
        {
            ArrayList Choices = new ArrayList();
            if (bAddNoneOption)
                Choices.Add(new TreeListItem("None", ""));
            foreach (RptStyle Style in Styles)
                Choices.Add(new TreeListItem(Style.sName, Style.sGuid));
            return new TypeConverter.StandardValuesCollection(Choices);
        }

        public TypeConverter.StandardValuesCollection GetDatabaseColumnChoices()
        {
            RptRecordset Recordset = new RptRecordset();
            Recordset.Report = this;
            Recordset.CollectDatabaseTables();
            return new TypeConverter.StandardValuesCollection(Recordset.BuildDatabaseColumnListItems());
        }

        public string GetItemChoiceAsText(TypeConverter.StandardValuesCollection Choices, string sValue, string sDefault)
        {
            if (Choices == null) return sDefault;
            foreach (object o in Choices)
            {
                TreeListItem Item = o as TreeListItem;
                if (Item != null && Item.Value != null && Item.Value.ToString() == sValue)
                    return Item.Text;
            }
            return sDefault;
        }

        /// <summary>
        /// The period label of a date: the day, "Week of" the week's first day (the user's week
        /// start), the month, the quarter or the year.
        /// </summary>
        public static string GetDateLabel(UserLogin UserLogin, DateTime dDate, FOREACH nEach)
        {
            switch (nEach)
            {
                case FOREACH.DAY:
                    return dDate.ToShortDateString();
                case FOREACH.WEEK:
                    DayOfWeek WeekStart = UserLogin != null ? UserLogin.WeekStart : DayOfWeek.Monday;
                    int nBack = ((int)dDate.DayOfWeek - (int)WeekStart + 7) % 7;
                    return "Week of " + dDate.Date.AddDays(-nBack).ToShortDateString();
                case FOREACH.MONTH:
                    return dDate.ToString("MMMM yyyy");
                case FOREACH.QUARTER:
                    return "Q" + ((dDate.Month - 1) / 3 + 1).ToString() + " " + dDate.Year.ToString();
                case FOREACH.YEAR:
                    return dDate.Year.ToString();
            }
            return dDate.ToString();
        }

        /// <summary>The chart's DateTimeIntervalType number for a period (0 = Auto).</summary>
        public int ForEachToDateTimeIntervalType(FOREACH nEach)
        {
            switch (nEach)
            {
                case FOREACH.DAY: return 5;     // Days
                case FOREACH.WEEK: return 4;    // Weeks
                case FOREACH.MONTH: return 3;   // Months
                case FOREACH.QUARTER: return 3; // Months
                case FOREACH.YEAR: return 2;    // Years
            }
            return 0;
        }

        #endregion

        #region report properties

        public object GetPropertyObjectValue(string sProperty)
        {
            switch (sProperty)
            {
                case DisplayObject.PROP_TITLE: return sTitle;
                case DisplayObject.PROP_SUBTITLE: return sSubtitle;
                case DisplayObject.PROP_ORIENTATION: return bPortrait ? "Portrait" : "Landscape";
                case DisplayObject.PROP_LEFTMARGIN: return dLeftMarginInches;
                case DisplayObject.PROP_TOPMARGIN: return dTopMarginInches;
                case DisplayObject.PROP_RIGHTMARGIN: return dRightMarginInches;
                case DisplayObject.PROP_BOTMARGIN: return dBottomMarginInches;
                case DisplayObject.PROP_JOINS: return new MultilineTextProperty(JoinsToString(Joins));
                case DisplayObject.PROP_USERWHERESQL: return new MultilineTextProperty(sUserDatabaseWhereSQL);
                case DisplayObject.PROP_USERBEFORESQL: return new MultilineTextProperty(sUserBeforeSQL);
                case DisplayObject.PROP_USERAFTERSQL: return new MultilineTextProperty(sUserAfterSQL);
            }
            return null;
        }

        public void SetPropertyObjectValue(string sProperty, object obj)
        {
            string sValue = obj == null ? "" : obj.ToString();
            TreeListItem tli = obj as TreeListItem;
            if (tli != null && tli.Value != null)
                sValue = tli.Value.ToString();
            double d;
            switch (sProperty)
            {
                case DisplayObject.PROP_TITLE: sTitle = sValue; break;
                case DisplayObject.PROP_SUBTITLE: sSubtitle = sValue; break;
                case DisplayObject.PROP_ORIENTATION:
                    bool bNewPortrait = string.Compare(sValue, "Landscape", true) != 0;
                    if (bNewPortrait != bPortrait)
                    {
                        double dSwap = dPageWidthInches;
                        dPageWidthInches = dPageHeightInches;
                        dPageHeightInches = dSwap;
                    }
                    bPortrait = bNewPortrait;
                    break;
                case DisplayObject.PROP_LEFTMARGIN: if (double.TryParse(sValue, out d)) dLeftMarginInches = d; break;
                case DisplayObject.PROP_TOPMARGIN: if (double.TryParse(sValue, out d)) dTopMarginInches = d; break;
                case DisplayObject.PROP_RIGHTMARGIN: if (double.TryParse(sValue, out d)) dRightMarginInches = d; break;
                case DisplayObject.PROP_BOTMARGIN: if (double.TryParse(sValue, out d)) dBottomMarginInches = d; break;
                case DisplayObject.PROP_JOINS: Joins = StringToJoins(sValue); break;
                case DisplayObject.PROP_USERWHERESQL: sUserDatabaseWhereSQL = sValue; break;
                case DisplayObject.PROP_USERBEFORESQL: sUserBeforeSQL = sValue; break;
                case DisplayObject.PROP_USERAFTERSQL: sUserAfterSQL = sValue; break;
            }
        }

        public TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
        {
            if (sProperty == DisplayObject.PROP_ORIENTATION)
                return new TypeConverter.StandardValuesCollection(new ArrayList() { new TreeListItem("Portrait", "Portrait"), new TreeListItem("Landscape", "Landscape") });
            return null;
        }

        public List<MenuCmdItem> GetMenuCmdItems()
        {
            DisplayObject ReportObject = new DisplayObject();
            ReportObject.Report = this;
            ReportObject.Type = DisplayObject.DISPLAYTYPE.REPORTPROP;
            return ReportObject.GetRptReportMenuCmdItems();
        }

        #endregion

        #region building the display document

        private RptReport Document
        {
            get { return AddToReport != null ? AddToReport.Document : this; }
        }

        private double UsableHeightInches()
        {
            double dPageFooters = Sections.Where(s => s.IsPageFooter()).Sum(s => s.dHeightInches);
            return Math.Max(0.0, dPageHeightInches - dTopMarginInches - dBottomMarginInches - dPageFooters);
        }

        /// <summary>
        /// Queries the report's record set and lays the report out into pages. sSql receives the
        /// query that ran.
        /// </summary>
        public List<List<DisplayObject>> BuildDisplay(ReportDisplayOptions DisplayOptions, ref string sSql, ref string sError)
        {
            try
            {
                if (DisplayOptions != null)
                    ReportDisplayOptions = DisplayOptions;
                if (ReportDisplayOptions == null)
                    ReportDisplayOptions = new ReportDisplayOptions(GlobalVars);
                RunUserSql(sUserBeforeSQL);
                RptRecordset Recordset = new RptRecordset();
                Recordset.Report = this;
                Recordset.Query();
                sSql = Recordset.sSql;
                DataTable Table = (Recordset.Recordset.Tables != null && Recordset.Recordset.Tables.Count > 0) ? Recordset.Recordset.Tables[0] : new DataTable();
                BuildDisplayDocument(Table);
                RunUserSql(sUserAfterSQL);
            }
            catch (Exception ex)
            {
                sError = ex.Message;
                if (DisplayObjectPages == null || DisplayObjectPages.Count == 0)
                {
                    DisplayObjectPages = new List<List<DisplayObject>>();
                    DisplayObjectPages.Add(new List<DisplayObject>());
                }
            }
            return Document.DisplayObjectPages;
        }

        private void RunUserSql(string sSql)
        {
            if (string.IsNullOrEmpty(sSql) || sSql.Trim().Length == 0)
                return;
            new BaseDataSet(GlobalVars).ExecuteSql(sSql);
        }

        /// <summary>
        /// Lays the report out over the rows of Table: report header, then per row the group
        /// headers that start, the detail and the group footers that end, then the report
        /// footer. Page headers and footers go on every page; [TOTALPAGES] is filled at the end.
        /// </summary>
        public List<List<DisplayObject>> BuildDisplayDocument(DataTable Table)
        {
            bBuildDesignMode = false;
            bool bSubreport = AddToReport != null;
            if (!bSubreport)
            {
                // The first page opens with the report header; its page header follows it.
                DisplayObjectPages = new List<List<DisplayObject>>();
                DisplayObjectPages.Add(new List<DisplayObject>());
                dBuildYPosInches = 0.0;
                dBuildMaxBottomInches = 0.0;
            }

            nBuildDocumentRecords = Table == null ? 0 : Table.Rows.Count;
            nBuildDocumentCurRecord = 0;
            CurrBuildDocumentDataRow = nBuildDocumentRecords > 0 ? Table.Rows[0] : null;
            PrevBuildDocumentDataRow = null;
            NextBuildDocumentDataRow = nBuildDocumentRecords > 1 ? Table.Rows[1] : null;

            foreach (RptSection Section in Sections.Where(s => s.IsReportHeader()))
                BuildSection(Section);
            if (!bSubreport)
                AddPageHeaders();

            for (int iRow = 0; iRow < nBuildDocumentRecords; iRow++)
            {
                nBuildDocumentCurRecord = iRow;
                PrevBuildDocumentDataRow = iRow > 0 ? Table.Rows[iRow - 1] : null;
                CurrBuildDocumentDataRow = Table.Rows[iRow];
                NextBuildDocumentDataRow = iRow + 1 < nBuildDocumentRecords ? Table.Rows[iRow + 1] : null;

                foreach (RptSection Section in Sections)
                {
                    if (Section.nType == RptSection.RPT_SECTION_TYPE.SCT_HDR_GROUP || Section.IsDetail() || Section.nType == RptSection.RPT_SECTION_TYPE.SCT_FTR_GROUP)
                    {
                        if (Section.ShouldBuildDisplayDocumentSection())
                            BuildSection(Section);
                    }
                }
            }

            foreach (RptSection Section in Sections.Where(s => s.IsReportFooter()))
                BuildSection(Section);

            if (!bSubreport)
            {
                AddPageFooters();
                string sTotalPages = DisplayObjectPages.Count.ToString();
                foreach (List<DisplayObject> Page in DisplayObjectPages)
                    foreach (DisplayObject d in Page)
                        if (d.sText != null && d.sText.Contains(RptSpecial.TAG_TOTALPAGES))
                            d.sText = d.sText.Replace(RptSpecial.TAG_TOTALPAGES, sTotalPages);
            }
            return Document.DisplayObjectPages;
        }

        /// <summary>Starts a new page when the section does not fit, then builds it.</summary>
        private void BuildSection(RptSection Section)
        {
            RptReport Doc = Document;
            if (Doc.dBuildYPosInches > 0 && Doc.dBuildYPosInches + Section.dHeightInches > Doc.UsableHeightInches() + 1e-6)
                Doc.AddNewDisplayObjectPage();
            Doc.dBuildMaxBottomInches = Doc.dBuildYPosInches;
            Section.BuildDisplayDocumentSection();
        }

        /// <summary>
        /// Closes the current page with its page footers and opens a new one with the page
        /// headers.
        /// </summary>
        public void AddNewDisplayObjectPage()
        {
            if (AddToReport != null)
            {
                AddToReport.AddNewDisplayObjectPage();
                return;
            }
            if (DisplayObjectPages.Count > 0)
                AddPageFooters();
            DisplayObjectPages.Add(new List<DisplayObject>());
            dBuildYPosInches = 0.0;
            dBuildMaxBottomInches = 0.0;
            AddPageHeaders();
        }

        private void AddPageHeaders()
        {
            foreach (RptSection Section in Sections.Where(s => s.IsPageHeader()))
            {
                foreach (RptObject Object in Section.Items)
                    AddDisplayObject(Object);
                dBuildYPosInches += Section.dHeightInches;
            }
        }

        private void AddPageFooters()
        {
            double dSaveY = dBuildYPosInches;
            dBuildYPosInches = UsableHeightInches();
            foreach (RptSection Section in Sections.Where(s => s.IsPageFooter()))
            {
                foreach (RptObject Object in Section.Items)
                    AddDisplayObject(Object);
                dBuildYPosInches += Section.dHeightInches;
            }
            dBuildYPosInches = dSaveY;
        }

        /// <summary>Adds an object at the current build position of the current page.</summary>
        public void AddDisplayObject(RptObject Object)
        {
            RptReport Doc = Document;
            if (Doc.DisplayObjectPages.Count == 0)
                Doc.DisplayObjectPages.Add(new List<DisplayObject>());
            DisplayObject d = Object.CreateNewDisplayObject(Doc.bBuildDesignMode, Doc.dBuildYPosInches);
            if (!Doc.bBuildDesignMode && Object.bHideIfEmpty && string.IsNullOrEmpty(d.sText) && d.DrawObject == null)
                return;
            Doc.DisplayObjectPages[Doc.DisplayObjectPages.Count - 1].Add(d);
            Doc.dBuildMaxBottomInches = Math.Max(Doc.dBuildMaxBottomInches, d.dYPosInches + d.dHeightInches);
        }

        public void AddDisplayDocumentYInches(double dAddInches)
        {
            RptReport Doc = Document;
            Doc.dBuildYPosInches += dAddInches;
            Doc.dBuildMaxBottomInches = Math.Max(Doc.dBuildMaxBottomInches, Doc.dBuildYPosInches);
        }

        /// <summary>
        /// Moves the build position below the section, or below its lowest object when objects
        /// grew taller than the section; then breaks the page if the section asks for it.
        /// </summary>
        public void EndBuildingSection(RptSection Section)
        {
            RptReport Doc = Document;
            // Object heights come back as float rectangles, so the lowest bottom is rounded before
            // it can push the position past the section's own height.
            Doc.dBuildYPosInches = Math.Max(Doc.dBuildYPosInches + Section.dHeightInches, Math.Round(Doc.dBuildMaxBottomInches, 4));
            Doc.dBuildMaxBottomInches = Doc.dBuildYPosInches;
            if (Section.bPageBreakAfter)
                Doc.AddNewDisplayObjectPage();
        }

        /// <summary>
        /// Sets the subreport's filter from its SQL, with each ##Table.Column## replaced by that
        /// column's value in the current record.
        /// </summary>
        public void SetSubreportFilter(RptSubreport Subreport)
        {
            if (Subreport == null || Subreport.SubReport == null)
                return;
            string sFilter = Subreport.sSubreportSQL ?? "";
            sFilter = Regex.Replace(sFilter, "##(.+?)##", m =>
            {
                object o = BaseDataSet.GetSafeDataRowValueByColumn(CurrBuildDocumentDataRow, m.Groups[1].Value);
                if (o == null || o is DBNull) return "NULL";
                if (o is DateTime) return "'" + ((DateTime)o).ToString("yyyy-MM-dd HH:mm:ss") + "'";
                if (o is string || o is Guid) return "'" + o.ToString().Replace("'", "''") + "'";
                return Convert.ToString(o, System.Globalization.CultureInfo.InvariantCulture);
            });
            Subreport.SubReport.sUserFilter = sFilter;
        }

        public void AddSubprojectSql(string sSubPathname, string sSql)
        {
            SubprojectSql[sSubPathname ?? ""] = sSql;
        }

        /// <summary>
        /// The designer layout: each section's label, then its objects at their design positions,
        /// one section under the other on a single page.
        /// </summary>
        public List<List<DisplayObject>> BuildDesign(ReportDisplayOptions DisplayOptions, ref string sSql, ref string sError)
        {
            try
            {
                if (DisplayOptions != null)
                    ReportDisplayOptions = DisplayOptions;
                bBuildDesignMode = true;
                DisplayObjectPages = new List<List<DisplayObject>>();
                List<DisplayObject> Page = new List<DisplayObject>();
                DisplayObjectPages.Add(Page);
                double dY = 0.0;
                foreach (RptSection Section in Sections)
                {
                    Page.Add(Section.CreateNewDisplayObject(true, dY));
                    double dObjectsY = dY + (Section.IsFooter() ? 0.0 : Section.dDesignLineHeightInches);
                    foreach (RptObject Object in Section.Items)
                        Page.Add(Object.CreateNewDisplayObject(true, dObjectsY));
                    dY += Section.dHeightInches + Section.dDesignLineHeightInches + (Section.IsFooter() ? Section.dDesignLineHeightInches + .01 : 0.0);
                }
            }
            catch (Exception ex)
            {
                sError = ex.Message;
            }
            finally
            {
                bBuildDesignMode = false;
            }
            return DisplayObjectPages;
        }

        #endregion

        #region designer edits

        public bool CanMoveSection(RptSection Section, bool bOutward)
        {
            if (Section == null || Section.nType != RptSection.RPT_SECTION_TYPE.SCT_HDR_GROUP)
                return false;
            int n = Sections.IndexOf(Section);
            if (bOutward)
                return n > 0 && Sections[n - 1].nType == RptSection.RPT_SECTION_TYPE.SCT_HDR_GROUP;
            return n >= 0 && n + 1 < Sections.Count && Sections[n + 1].nType == RptSection.RPT_SECTION_TYPE.SCT_HDR_GROUP;
        }

        public void AddNewObject(RptObject Object, RptSection Section, double dXPosInches, double dYPosInches)
        {
            Object.Report = this;
            Object.Section = Section;
            Object.sSection = Section.sName;
            Object.sSectionId = Section.sGuid;
            Object.dXPosInches = dXPosInches;
            Object.dYPosInches = dYPosInches;
            if (string.IsNullOrEmpty(Object.sGuid))
                Object.sGuid = Guid.NewGuid().ToString().ToUpper();
            // A new object with no size yet gets a one-line field's size; a sized line keeps its zero height.
            if (Object.dWidthInches <= 0 && Object.dHeightInches <= 0)
            {
                Object.dWidthInches = 1.0;
                Object.dHeightInches = 0.2;
            }
            Section.Items.Add(Object);
            Items.Add(Object);
        }

        /// <summary>
        /// Adds a group section pair for the dropped column, just inside the section it was
        /// dropped on: the header after that header, the footer before its footer.
        /// </summary>
        public bool AddNewSection(RptSection NewSection, RptSection OntoSection, double dXPosInches, double dYPosInches,
            out RptSection AddedSection, out RptSection AddedFooterSection, out string sError)
        {
            sError = "";
            AddedSection = null;
            AddedFooterSection = null;
            if (NewSection == null)
                return false;
            if (FindSectionByColumn(NewSection.sFullColumn) != null)
            {
                sError = "The report already groups by " + NewSection.sFullColumn;
                return false;
            }
            RptSection Header = NewSection;
            Header.Report = this;
            Header.nType = RptSection.RPT_SECTION_TYPE.SCT_HDR_GROUP;
            Header.sGuid = Guid.NewGuid().ToString().ToUpper();
            Header.sName = "Header " + Header.sFullColumn;
            if (Header.dHeightInches <= 0) Header.dHeightInches = 0.25;
            RptSection Footer = new RptSection(GlobalVars);
            Footer.Report = this;
            Footer.nType = RptSection.RPT_SECTION_TYPE.SCT_FTR_GROUP;
            Footer.sGuid = Guid.NewGuid().ToString().ToUpper();
            Footer.SetValueByString(Header.sFullColumn);
            Footer.sName = "Footer " + Header.sFullColumn;
            Footer.dHeightInches = 0.25;

            int nHeader = Sections.IndexOf(OntoSection);
            RptSection OntoFooter = OntoSection != null && OntoSection.IsHeader() ? FindMatchingFooterSection(OntoSection) : null;
            int nDetail = Sections.FindIndex(s => s.IsDetail());
            if (OntoSection == null || nHeader < 0 || OntoSection.IsFooter() || OntoSection.IsPageHeader())
                nHeader = nDetail >= 0 ? nDetail - 1 : Sections.Count - 1;
            Sections.Insert(nHeader + 1, Header);
            int nFooter = OntoFooter != null ? Sections.IndexOf(OntoFooter) : Sections.FindIndex(s => s.IsDetail()) + 1;
            if (nFooter <= 0) nFooter = Sections.Count;
            Sections.Insert(nFooter, Footer);
            AddedSection = Header;
            AddedFooterSection = Footer;
            return true;
        }

        public void DeleteDisplayObjects(List<DisplayObject> Objects)
        {
            if (Objects == null) return;
            foreach (DisplayObject d in Objects)
            {
                if (d.Object != null)
                    DeleteObject(d.Object);
                else if (d.Section != null && d.Section.CanDelete())
                    DeleteSection(d.Section);
            }
        }

        private void DeleteObject(RptObject Object)
        {
            Items.Remove(Object);
            foreach (RptSection Section in Sections)
                Section.Items.Remove(Object);
        }

        private void DeleteSection(RptSection Section)
        {
            RptSection Pair = Section.IsHeader() ? FindMatchingFooterSection(Section) : Section.IsFooter() ? FindMatchingHeaderSection(Section) : null;
            foreach (RptSection s in new RptSection[] { Section, Pair })
            {
                if (s == null) continue;
                foreach (RptObject Object in s.Items.ToList())
                    Items.Remove(Object);
                Sections.Remove(s);
            }
        }

        private RptObject FindObjectByGuid(string sGuid)
        {
            return Items.FirstOrDefault(o => string.Compare(o.sGuid, sGuid, true) == 0);
        }

        private static double ParseInches(string sValue)
        {
            double d;
            if (!double.TryParse(sValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
                d = 0.0;
            return d;
        }

        /// <summary>Moves an object by the given inches (text, as the web designer sends them).</summary>
        public bool MoveRecordPosition(string sRecordId, string sAddXInches, string sAddYInches, ref string sError)
        {
            RptObject Object = FindObjectByGuid(sRecordId);
            if (Object == null) { sError = "Object not found: " + sRecordId; return false; }
            Object.dXPosInches = Math.Max(0, Object.dXPosInches + ParseInches(sAddXInches));
            Object.dYPosInches = Math.Max(0, Object.dYPosInches + ParseInches(sAddYInches));
            if (Object.Section != null) Object.Section.ResetMaxHeightInches();
            return true;
        }

        /// <summary>Moves and resizes an object, or changes a section's height (never above its objects).</summary>
        public bool ResizeRecordPosition(string sRecordId, string sAddXInches, string sAddYInches, string sAddWidthInches, string sAddHeightInches, ref string sError)
        {
            RptObject Object = FindObjectByGuid(sRecordId);
            if (Object != null)
            {
                Object.dXPosInches = Math.Max(0, Object.dXPosInches + ParseInches(sAddXInches));
                Object.dYPosInches = Math.Max(0, Object.dYPosInches + ParseInches(sAddYInches));
                Object.dWidthInches = Math.Max(0, Object.dWidthInches + ParseInches(sAddWidthInches));
                Object.dHeightInches = Math.Max(0, Object.dHeightInches + ParseInches(sAddHeightInches));
                if (Object.Section != null) Object.Section.ResetMaxHeightInches();
                return true;
            }
            RptSection Section = FindSectionByGuid(sRecordId);
            if (Section == null) { sError = "Object not found: " + sRecordId; return false; }
            Section.dHeightInches = Math.Max(Section.GetMaxSectionObjectsBottomPosInches(), Section.dHeightInches + ParseInches(sAddHeightInches));
            return true;
        }

        /// <summary>
        /// Drops a designer tool (a field, variable, special or group section, by its type name
        /// and value) at a point of the design layout; the section under the point receives it.
        /// </summary>
        public bool InsertNewReportObject(string sSystemType, string sValue, string sXPosInches, string sYPosInches, ref string sNewObjectId, ref string sError)
        {
            double dX = ParseInches(sXPosInches), dY = ParseInches(sYPosInches);
            RptSection Onto = null;
            double dSectionTop = 0.0, dTop = 0.0;
            foreach (RptSection Section in Sections)
            {
                double dObjectsTop = dTop + (Section.IsFooter() ? 0.0 : Section.dDesignLineHeightInches);
                double dBottom = dTop + Section.dHeightInches + Section.dDesignLineHeightInches + (Section.IsFooter() ? Section.dDesignLineHeightInches + .01 : 0.0);
                if (Onto == null || dY >= dTop)
                {
                    Onto = Section;
                    dSectionTop = dObjectsTop;
                }
                dTop = dBottom;
            }
            Type tNew = typeof(RptReport).Assembly.GetType(sSystemType ?? "");
            if (tNew == null)
            {
                sError = "Unknown report object type: " + sSystemType;
                return false;
            }
            if (tNew == typeof(RptSection))
            {
                RptSection NewSection = new RptSection(GlobalVars);
                NewSection.SetValueByString(sValue);
                RptSection Added, AddedFooter;
                bool bAdded = AddNewSection(NewSection, Onto, dX, dY, out Added, out AddedFooter, out sError);
                if (bAdded) sNewObjectId = Added.sGuid;
                return bAdded;
            }
            if (Onto == null)
            {
                sError = "The report has no sections";
                return false;
            }
            RptObject Object = (RptObject)Activator.CreateInstance(tNew, GlobalVars);
            Object.Report = this;
            Object.SetValueByString(sValue);
            AddNewObject(Object, Onto, Math.Max(0, dX), Math.Max(0, dY - dSectionTop));
            Onto.ResetMaxHeightInches();
            sNewObjectId = Object.sGuid;
            return true;
        }

        /// <summary>
        /// The property editor's add: a new style (named Value, set on the object RecordId when
        /// there is one) or a table join ("Table.Column = Table.Column").
        /// </summary>
        public bool AddNewReportObject(string sPropertyId, string sValue, string sRecordId, string sObjectType, ref string sNewObjectId, ref string sError)
        {
            if (sPropertyId == DisplayObject.PROP_JOINS || string.Compare(sObjectType, "RptJoin", true) == 0 || (sObjectType ?? "").EndsWith(".RptJoin"))
            {
                RptJoin Join = new RptJoin();
                Join.Report = this;
                if (!Join.StringToJoin(sValue ?? ""))
                {
                    sError = "A join reads Table.Column = Table.Column";
                    return false;
                }
                Joins.Add(Join);
                sNewObjectId = Join.JoinToString();
                return true;
            }
            RptStyle Style = new RptStyle();
            Style.Report = this;
            Style.sGuid = Guid.NewGuid().ToString().ToUpper();
            Style.sName = string.IsNullOrEmpty(sValue) ? "Style " + (Styles.Count + 1).ToString() : sValue;
            Styles.Add(Style);
            RptObject Object = FindObjectByGuid(sRecordId);
            if (Object != null)
                Object.SetStyle(Style.sGuid);
            sNewObjectId = Style.sGuid;
            return true;
        }

        /// <summary>The property editor's delete: a style (no object keeps it) or a join.</summary>
        public bool DeleteReportObject(string sPropertyId, string sValue, string sRecordId, string sDeleteItemId, string sObjectType, ref string sNewObjectId, ref string sError)
        {
            RptStyle Style = GetStyleById(sDeleteItemId);
            if (Style != null)
            {
                foreach (RptObject Object in Items)
                    if (Object.Style == Style)
                        Object.RemoveStyle(Style);
                Styles.Remove(Style);
                sNewObjectId = sRecordId;
                return true;
            }
            RptJoin Join = Joins.FirstOrDefault(j => j.JoinToString() == sDeleteItemId);
            if (Join != null)
            {
                Joins.Remove(Join);
                sNewObjectId = sRecordId;
                return true;
            }
            sError = "Nothing to delete: " + sDeleteItemId;
            return false;
        }

        /// <summary>
        /// The web designer's tool list of one kind (Fields, Variables, Specials or Sections): one
        /// draggable entry a tool, carrying its type and value for InsertNewReportObject.
        /// </summary>
        public void GetDesignToolsHtml(string sToolType, string sOnClickFunction, string sOnDragStartFunction, ref string sHtml, ref string sError)
        {
            List<TreeListItem> Tools;
            string sKind = (sToolType ?? "").ToLower();
            if (sKind.StartsWith("var")) Tools = BuildVariableListItems();
            else if (sKind.StartsWith("spec")) Tools = BuildSpecialListItems();
            else if (sKind.StartsWith("sec") || sKind.StartsWith("group")) Tools = BuildSectionListItems();
            else Tools = BuildFieldListItems();
            StringBuilder sb = new StringBuilder();
            foreach (TreeListItem Tool in Tools)
            {
                string sText = System.Net.WebUtility.HtmlEncode(Tool.Text ?? "");
                if (Tool.Value is string)
                {
                    sb.Append("<div class=\"designtoolgroup\">" + sText + "</div>");
                    continue;
                }
                string sType = Tool.Value == null ? "" : Tool.Value.GetType().ToString();
                string sValue = Tool.Value == null ? "" : Tool.Value.ToString();
                sb.Append("<div class=\"designtool\" draggable=\"true\" data-systemtype=\"" + sType + "\" data-value=\"" + System.Net.WebUtility.HtmlEncode(sValue) + "\"" +
                    " onclick=\"" + sOnClickFunction + "(this)\" ondragstart=\"" + sOnDragStartFunction + "(event)\">" + sText + "</div>");
            }
            sHtml = sb.ToString();
        }

        /// <summary>
        /// Runs a designer menu command on the object or section named by the command's
        /// TargetReportObjectId (none: the report itself).
        /// </summary>
        public void PerformMenuItem(MenuCmdItem MenuCmdItem, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem, out string sError)
        {
            sNewRecordId = "";
            PostProcessMenuCmdItem = null;
            sError = "";
            if (MenuCmdItem == null) return;
            string sId = MenuCmdItem.TargetReportObjectId ?? "";
            RptObject Object = FindObjectByGuid(sId);
            RptSection Section = Object != null ? Object.Section : FindSectionByGuid(sId);
            const string dNudge = "0.01", dBack = "-0.01";
            string sText = MenuCmdItem.Text ?? "";
            if (sText.StartsWith("Nudge right")) MoveRecordPosition(sId, dNudge, "0", ref sError);
            else if (sText.StartsWith("Nudge left")) MoveRecordPosition(sId, dBack, "0", ref sError);
            else if (sText.StartsWith("Nudge up")) MoveRecordPosition(sId, "0", dBack, ref sError);
            else if (sText.StartsWith("Nudge down")) MoveRecordPosition(sId, "0", dNudge, ref sError);
            else if (sText.StartsWith("Taller")) ResizeRecordPosition(sId, "0", "0", "0", dNudge, ref sError);
            else if (sText.StartsWith("Not so tall")) ResizeRecordPosition(sId, "0", "0", "0", dBack, ref sError);
            else if (sText.StartsWith("Wider")) ResizeRecordPosition(sId, "0", "0", dNudge, "0", ref sError);
            else if (sText.StartsWith("Not so wide")) ResizeRecordPosition(sId, "0", "0", dBack, "0", ref sError);
            else if (sText == "Delete")
            {
                if (Object != null) DeleteObject(Object);
                else if (GetStyleById(sId) != null) Styles.Remove(GetStyleById(sId));
                else if (Section != null && Section.CanDelete()) DeleteSection(Section);
            }
            else if (sText == "Duplicate" && Object != null)
            {
                RptObject Copy = Object.Duplicate();
                Copy.sGuid = Guid.NewGuid().ToString().ToUpper();
                AddNewObject(Copy, Object.Section, Object.dXPosInches + 0.1, Object.dYPosInches + 0.1);
                sNewRecordId = Copy.sGuid;
            }
            else if ((sText == "Bring to Front" || sText == "Send to Back") && Object != null && Object.Section != null)
            {
                Object.Section.Items.Remove(Object);
                if (sText == "Bring to Front") Object.Section.Items.Add(Object);
                else Object.Section.Items.Insert(0, Object);
            }
            else if ((sText == "Move outward" || sText == "Move inward") && Section != null && CanMoveSection(Section, sText == "Move outward"))
            {
                RptSection Footer = FindMatchingFooterSection(Section);
                int n = Sections.IndexOf(Section);
                int nOther = sText == "Move outward" ? n - 1 : n + 1;
                RptSection Other = Sections[nOther];
                RptSection OtherFooter = FindMatchingFooterSection(Other);
                Sections[n] = Other; Sections[nOther] = Section;
                if (Footer != null && OtherFooter != null)
                {
                    int f = Sections.IndexOf(Footer), g = Sections.IndexOf(OtherFooter);
                    Sections[f] = OtherFooter; Sections[g] = Footer;
                }
            }
            else if (sText == "New Style")
            {
                RptStyle Style = new RptStyle();
                Style.Report = this;
                Style.sGuid = Guid.NewGuid().ToString().ToUpper();
                Style.sName = "Style " + (Styles.Count + 1).ToString();
                Styles.Add(Style);
                sNewRecordId = Style.sGuid;
                if (Object != null) Object.SetStyle(Style.sGuid);
            }
            else if (sText.StartsWith("Add New ") || sText == "Add User Filter")
            {
                RptObject NewObject = CreateNewObjectForMenuText(sText);
                RptSection Into = Section ?? Sections.FirstOrDefault(s => s.IsDetail()) ?? Sections.FirstOrDefault();
                if (NewObject == null || Into == null) { sError = "Cannot add: " + sText; return; }
                AddNewObject(NewObject, Into, 0.0, 0.0);
                Into.ResetMaxHeightInches();
                sNewRecordId = NewObject.sGuid;
            }
        }

        private RptObject CreateNewObjectForMenuText(string sText)
        {
            switch (sText)
            {
                case "Add New Field": return new RptField(GlobalVars);
                case "Add New Text": { RptText t = new RptText(GlobalVars); t.sText = "Text"; return t; }
                case "Add New Variable": return new RptVariable(GlobalVars);
                case "Add New Line": return new RptGraphicLine(GlobalVars);
                case "Add New Rectangle": { RptGraphicLine r = new RptGraphicLine(GlobalVars); r.bRect = true; return r; }
                case "Add New Image": return new RptGraphicImage(GlobalVars);
                case "Add New Subreport": return new RptSubreport(GlobalVars);
                case "Add New Chart": { RptChart c = new RptChart(GlobalVars); c.dWidthInches = 4; c.dHeightInches = 3; return c; }
                case "Add New Grid": { RptGrid g = new RptGrid(GlobalVars); g.dWidthInches = 4; g.dHeightInches = 2; return g; }
                case "Add New User Parameter": return new RptParam(GlobalVars);
                case "Add User Filter": return new RptFilter(GlobalVars);
            }
            return null;
        }

        #endregion

        #region designer lists

        private RptRecordset BuildListRecordset()
        {
            RptRecordset Recordset = new RptRecordset();
            Recordset.Report = this;
            Recordset.CollectDatabaseTables();
            return Recordset;
        }

        public List<TreeListItem> BuildFieldListItems()
        {
            return BuildListRecordset().BuildFieldListItems();
        }

        public List<TreeListItem> BuildSectionListItems()
        {
            return BuildListRecordset().BuildSectionListItems();
        }

        public List<TreeListItem> BuildVariableListItems()
        {
            RefreshVariableList();
            List<TreeListItem> List = new List<TreeListItem>();
            List<string> Names = new List<string>();
            foreach (RptSection Section in Sections)
                foreach (Match m in Regex.Matches(Section.sCSScript ?? "", @"Variable\s*\[\s*""([^""]+)""\s*\]|AddFieldToVariable\s*\(\s*""([^""]+)"""))
                {
                    string sName = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
                    if (Names.IndexOf(sName) < 0) Names.Add(sName);
                }
            foreach (string sName in Names)
            {
                RptVariable Var = new RptVariable(GlobalVars);
                Var.Report = this;
                Var.sVariable = sName;
                List.Add(new TreeListItem(sName, Var, null, 0));
            }
            return List;
        }

        public List<TreeListItem> BuildSpecialListItems()
        {
            List<TreeListItem> List = new List<TreeListItem>();
            foreach (RptSpecial.SPECIAL_TYPE Type in Enum.GetValues(typeof(RptSpecial.SPECIAL_TYPE)))
            {
                if (Type == RptSpecial.SPECIAL_TYPE.SPECIAL_NONE) continue;
                RptSpecial Special = new RptSpecial(GlobalVars);
                Special.Report = this;
                Special.nType = Type;
                List.Add(new TreeListItem(Special.GetDesignText(), Special, null, 0));
            }
            return List;
        }

        #endregion

        #region export

        /// <summary>
        /// Builds the report and writes it by the file's extension: .pdf (page images), .htm/.html,
        /// .rtf, or text (.txt, .csv and anything else) with one line a row of objects.
        /// </summary>
        public bool Export(string sExportPathname, out string sError)
        {
            sError = "";
            try
            {
                string sSql = "", sBuildError = "";
                List<List<DisplayObject>> Pages = BuildDisplay(ReportDisplayOptions, ref sSql, ref sBuildError);
                if (!string.IsNullOrEmpty(sBuildError))
                {
                    sError = sBuildError;
                    return false;
                }
                string sExt = (Path.GetExtension(sExportPathname) ?? "").ToLower();
                switch (sExt)
                {
                    case ".pdf": ExportPdf(Pages, sExportPathname); break;
                    case ".htm":
                    case ".html":
                        List<string> PageHtml = new List<string>();
                        string sHtml = "";
                        if (!DisplayObjectsToHtml(Pages, ref PageHtml, ref sHtml, ref sError)) return false;
                        File.WriteAllText(sExportPathname, "<html><head><meta charset=\"utf-8\"><title>" + System.Net.WebUtility.HtmlEncode(GetTitle()) + "</title></head><body>" + sHtml + "</body></html>", Encoding.UTF8);
                        break;
                    case ".rtf": File.WriteAllText(sExportPathname, PagesToRtf(Pages), Encoding.ASCII); break;
                    default: File.WriteAllText(sExportPathname, PagesToText(Pages, sExt == ".csv" ? "," : "\t"), Encoding.UTF8); break;
                }
                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message;
                return false;
            }
        }

        /// <summary>Rows of objects (same top) left to right, for the text exports.</summary>
        private static List<List<DisplayObject>> PageRows(List<DisplayObject> Page)
        {
            List<List<DisplayObject>> Rows = new List<List<DisplayObject>>();
            foreach (var Group in Page.Where(d => d.Type == DisplayObject.DISPLAYTYPE.TEXT || d.Type == DisplayObject.DISPLAYTYPE.GRID || d.Type == DisplayObject.DISPLAYTYPE.CHART)
                .GroupBy(d => Math.Round(d.dYPosInches, 2)).OrderBy(g => g.Key))
                Rows.Add(Group.OrderBy(d => d.dXPosInches).ToList());
            return Rows;
        }

        public string PagesToText(List<List<DisplayObject>> Pages, string sSeparator)
        {
            StringBuilder sb = new StringBuilder();
            foreach (List<DisplayObject> Page in Pages)
                foreach (List<DisplayObject> Row in PageRows(Page))
                    sb.AppendLine(string.Join(sSeparator, Row.Select(d => CellText(d, sSeparator))));
            return sb.ToString();
        }

        private static string CellText(DisplayObject d, string sSeparator)
        {
            string s = d.DrawObject != null ? d.GetDrawObjectAsText() : (d.sText ?? "");
            if (sSeparator == "," && (s.Contains(",") || s.Contains("\"") || s.Contains("\n")))
                s = "\"" + s.Replace("\"", "\"\"") + "\"";
            return s;
        }

        private string PagesToRtf(List<List<DisplayObject>> Pages)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\f0\fs18 ");
            for (int nPage = 0; nPage < Pages.Count; nPage++)
            {
                if (nPage > 0) sb.Append(@"\page ");
                foreach (List<DisplayObject> Row in PageRows(Pages[nPage]))
                {
                    sb.Append(@"\pard ");
                    foreach (DisplayObject d in Row)
                        sb.Append(@"\tx" + ((int)(d.dXPosInches * 1440)).ToString() + " ");
                    sb.Append(string.Join(@"\tab ", Row.Select(d => RtfEscape(d.DrawObject != null ? d.GetDrawObjectAsText() : d.sText))));
                    sb.Append(@"\par" + "\r\n");
                }
            }
            sb.Append("}");
            return sb.ToString();
        }

        private static string RtfEscape(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s ?? "")
            {
                if (c == '\\' || c == '{' || c == '}') sb.Append('\\').Append(c);
                else if (c == '\n') sb.Append(@"\line ");
                else if (c == '\r') continue;
                else if (c > 127) sb.Append(@"\u" + ((int)c).ToString() + "?");
                else sb.Append(c);
            }
            return sb.ToString();
        }

        private void ExportPdf(List<List<DisplayObject>> Pages, string sExportPathname)
        {
            SimplePdfWriter Pdf = new SimplePdfWriter();
            Pdf.PageWidthPoints = (float)(dPageWidthInches * 72);
            Pdf.PageHeightPoints = (float)(dPageHeightInches * 72);
            Pdf.MarginPoints = 0;
            Pdf.ParagraphSpacing = 0;
            Pdf.Title = GetTitle();
            for (int nPage = 0; nPage < Pages.Count; nPage++)
            {
                if (nPage > 0) Pdf.AddPageBreak();
                using (Bitmap Bmp = RenderPage(Pages[nPage], 150))
                using (MemoryStream ms = new MemoryStream())
                {
                    Bmp.Save(ms, ImageFormat.Png);
                    Pdf.AddImage(ms.ToArray(), Pdf.PageWidthPoints, Pdf.PageHeightPoints);
                }
            }
            Pdf.Save(sExportPathname);
        }

        /// <summary>Draws one page (paper size, margins applied) at the given resolution.</summary>
        public Bitmap RenderPage(List<DisplayObject> Page, int nDpi)
        {
            Bitmap Bmp = new Bitmap(Math.Max(1, (int)(dPageWidthInches * nDpi)), Math.Max(1, (int)(dPageHeightInches * nDpi)));
            Bmp.SetResolution(nDpi, nDpi);
            using (Graphics g = Graphics.FromImage(Bmp))
            {
                // Drawn in pixels (Mono lays text out wrongly in inch page units): positions and pen
                // widths are inches times the resolution, and point-sized fonts follow the bitmap's DPI.
                g.Clear(Color.White);
                g.PageUnit = GraphicsUnit.Pixel;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                foreach (DisplayObject d in Page)
                    DrawDisplayObject(g, d, nDpi, dLeftMarginInches, dTopMarginInches);
            }
            return Bmp;
        }

        private static void DrawDisplayObject(Graphics g, DisplayObject d, int nDpi, double dLeftInches, double dTopInches)
        {
            RectangleF r = new RectangleF((float)((d.dXPosInches + dLeftInches) * nDpi), (float)((d.dYPosInches + dTopInches) * nDpi), (float)(d.dWidthInches * nDpi), (float)(d.dHeightInches * nDpi));
            using (Pen ForePen = new Pen(d.ForeColor, Math.Max(1f, (float)(d.dLineWeightInches * nDpi))))
            {
                switch (d.iLineStyle)
                {
                    case 1: ForePen.DashStyle = DashStyle.Dash; break;
                    case 2: ForePen.DashStyle = DashStyle.Dot; break;
                    case 3: ForePen.DashStyle = DashStyle.DashDot; break;
                }
                if (d.BackColor.A > 0 && d.Type != DisplayObject.DISPLAYTYPE.LINE)
                    using (Brush Back = new SolidBrush(d.BackColor))
                        g.FillRectangle(Back, r);
                switch (d.Type)
                {
                    case DisplayObject.DISPLAYTYPE.LINE:
                        g.DrawLine(ForePen, r.Left, r.Top, r.Right, r.Bottom);
                        return;
                    case DisplayObject.DISPLAYTYPE.RECT:
                        g.DrawRectangle(ForePen, r.X, r.Y, r.Width, r.Height);
                        return;
                    case DisplayObject.DISPLAYTYPE.IMAGE:
                        if (d.Img != null) g.DrawImage(d.Img, r);
                        return;
                    case DisplayObject.DISPLAYTYPE.CHART:
                        RptChart Chart = d.Object as RptChart;
                        Image ChartImage = Chart != null ? Chart.BuildChartImage() : null;
                        if (ChartImage != null) { g.DrawImage(ChartImage, r); ChartImage.Dispose(); return; }
                        break;
                }
            }
            string sText = d.DrawObject != null ? d.GetDrawObjectAsText() : d.sText;
            if (string.IsNullOrEmpty(sText)) return;
            using (StringFormat Format = new StringFormat())
            using (Brush Fore = new SolidBrush(d.ForeColor.A == 0 ? Color.Black : d.ForeColor))
            {
                Format.Alignment = d.GetHorzStringAlignment();
                Format.LineAlignment = d.GetVertStringAlignment();
                if (d.Object != null && !d.Object.bWrapText)
                    Format.FormatFlags |= StringFormatFlags.NoWrap;
                g.DrawString(sText, d.Font ?? new Font("Arial", 9), Fore, r, Format);
            }
        }

        /// <summary>
        /// Each page's objects as absolutely placed HTML (DisplayObject.ObjectToHtml), one block a
        /// page in PageHtml and all pages in sHtml.
        /// </summary>
        public bool DisplayObjectsToHtml(List<List<DisplayObject>> Pages, ref List<string> PageHtml, ref string sHtml, ref string sError)
        {
            if (PageHtml == null) PageHtml = new List<string>();
            StringBuilder All = new StringBuilder();
            double dPageTop = 0.0;
            for (int nPage = 0; nPage < Pages.Count; nPage++)
            {
                StringBuilder Page = new StringBuilder();
                double dPageBottom = 0.0;
                foreach (DisplayObject d in Pages[nPage])
                {
                    string sSingle, sObjectError;
                    double dBottom;
                    string sObject = d.ObjectToHtml(dPageTop, nPage + 1, out sSingle, ref All, out dBottom, out sObjectError);
                    if (!string.IsNullOrEmpty(sObjectError)) { sError = sObjectError; return false; }
                    Page.Append(sSingle);
                    dPageBottom = Math.Max(dPageBottom, dBottom);
                }
                PageHtml.Add(Page.ToString());
                dPageTop += dPageHeightInches;
            }
            sHtml = All.ToString();
            return true;
        }

        #endregion
    }
}
