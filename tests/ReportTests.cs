using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using rptdata;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The report engine (rptdata.RptReport) without a database: the .rpx round trip, and the
    /// layout run over an in-memory table (group headers and footers, script totals).
    /// </summary>
    public class ReportTests
    {
        // Report header, group header on Users.Name, detail with the hours, group footer.
        private static RptReport NewTimeByEmployeeReport(RptObject FooterObject)
        {
            RptReport Report = new RptReport(null);
            Report.sTitle = "Time by employee";
            RptStyle Style = new RptStyle();
            Style.Report = Report;
            Style.sGuid = Guid.NewGuid().ToString().ToUpper();
            Style.sName = "Bold";
            Report.Styles.Add(Style);

            RptSection Header = AddSection(Report, RptSection.RPT_SECTION_TYPE.SCT_HDR_REPORT, "Report header", null);
            RptSection Group = AddSection(Report, RptSection.RPT_SECTION_TYPE.SCT_HDR_GROUP, "Header Users.Name", "Users.Name");
            RptSection Detail = AddSection(Report, RptSection.RPT_SECTION_TYPE.SCT_DETAIL, "Detail", null);
            RptSection Footer = AddSection(Report, RptSection.RPT_SECTION_TYPE.SCT_FTR_GROUP, "Footer Users.Name", "Users.Name");

            RptText Title = new RptText(null);
            Title.sText = "Time by employee";
            Report.AddNewObject(Title, Header, 0.0, 0.0);
            Title.SetStyle(Style.sGuid);
            RptField Name = new RptField(null);
            Name.sFullColumn = "Users.Name";
            Report.AddNewObject(Name, Group, 0.0, 0.0);
            RptField Hours = new RptField(null);
            Hours.sFullColumn = "TimeLogs.Hours";
            Report.AddNewObject(Hours, Detail, 1.0, 0.0);
            if (FooterObject != null)
                Report.AddNewObject(FooterObject, Footer, 1.0, 0.0);
            return Report;
        }

        private static RptSection AddSection(RptReport Report, RptSection.RPT_SECTION_TYPE nType, string sName, string sColumn)
        {
            RptSection Section = new RptSection(null);
            Section.Report = Report;
            Section.nType = nType;
            Section.sName = sName;
            Section.sGuid = Guid.NewGuid().ToString().ToUpper();
            Section.sFullColumn = sColumn;
            Section.dHeightInches = 0.25;
            Section.sCSScript = "";
            Report.Sections.Add(Section);
            return Section;
        }

        private static DataTable TimeLogs()
        {
            DataTable Table = new DataTable();
            Table.Columns.Add("Name", typeof(string));
            Table.Columns.Add("Hours", typeof(double));
            Table.Rows.Add("Alice", 2.0);
            Table.Rows.Add("Alice", 3.0);
            Table.Rows.Add("Bob", 4.0);
            return Table;
        }

        private static List<string> PageTexts(List<List<DisplayObject>> Pages)
        {
            return Pages.SelectMany(p => p.OrderBy(d => d.dYPosInches).ThenBy(d => d.dXPosInches)).Select(d => d.sText).ToList();
        }

        [Fact]
        public void RpxSavedThenLoadedSavesTheSame()
        {
            RptReport Report = NewTimeByEmployeeReport(null);
            Report.Joins = RptReport.StringToJoins("TimeLogs.UserId = Users.GUID");
            Report.sUserDatabaseWhereSQL = "TimeLogs.Hours > 0";
            string sFirst = Report.SaveToXmlString();

            RptReport Reloaded = new RptReport(null);
            string sError = "";
            Assert.True(Reloaded.LoadFromXml(sFirst, ref sError), sError);

            Assert.Equal(sFirst, Reloaded.SaveToXmlString());
            Assert.Equal(4, Reloaded.Sections.Count);
            Assert.Same(Reloaded.FindStyleByName("Bold"), Reloaded.Sections[0].Items[0].Style);
            Assert.Equal("Users.GUID", Reloaded.Joins[0].sColumnTo);
        }

        [Fact]
        public void GroupHeaderOpensAndFooterClosesEachEmployee()
        {
            RptText FooterText = new RptText(null);
            FooterText.sText = "end";
            RptReport Report = NewTimeByEmployeeReport(FooterText);

            List<string> Texts = PageTexts(Report.BuildDisplayDocument(TimeLogs()));

            Assert.Equal(new[] { "Time by employee", "Alice", "2", "3", "end", "Bob", "4", "end" }, Texts);
        }

        [Fact]
        public void ScriptTotalsRestartForEachGroup()
        {
            RptVariable Total = new RptVariable(null);
            Total.sVariable = "Total";
            RptReport Report = NewTimeByEmployeeReport(Total);
            Report.Sections[1].sCSScript = "Report.Variable[\"Total\"] = 0.0;";
            Report.Sections[2].sCSScript = "AddFieldToVariable(\"Total\", \"TimeLogs.Hours\");";

            List<string> Texts = PageTexts(Report.BuildDisplayDocument(TimeLogs()));

            Assert.Equal(new[] { "Time by employee", "Alice", "2", "3", "5", "Bob", "4", "4" }, Texts);
        }

        [Fact]
        public void PagesBreakWhenASectionDoesNotFitAndCountTotalPages()
        {
            RptReport Report = NewTimeByEmployeeReport(null);
            Report.dPageHeightInches = 2.0; // 1 inch between the margins, 0.8 above the page footer
            Report.Sections[1].dHeightInches = 0.2;
            Report.Sections[2].dHeightInches = 0.3;
            Report.Sections[3].dHeightInches = 0.0;
            RptSpecial PageNums = new RptSpecial(null);
            PageNums.nType = RptSpecial.SPECIAL_TYPE.SPECIAL_PAGENUMS;
            RptSection PageFooter = AddSection(Report, RptSection.RPT_SECTION_TYPE.SCT_FTR_PAGE, "Page footer", null);
            PageFooter.dHeightInches = 0.2;
            Report.AddNewObject(PageNums, PageFooter, 0.0, 0.0);

            List<List<DisplayObject>> Pages = Report.BuildDisplayDocument(TimeLogs());

            Assert.Equal(2, Pages.Count);
            Assert.Equal("Page 1 of 2", Pages[0].Single(d => d.Object == PageNums).sText);
            Assert.Equal("Page 2 of 2", Pages[1].Single(d => d.Object == PageNums).sText);
            Assert.All(Pages.SelectMany(p => p), d => Assert.True(d.dYPosInches + d.dHeightInches <= 1.0 + 1e-6));
        }

        [Fact]
        public void FieldDroppedOnTheDesignLandsInTheSectionUnderThePoint()
        {
            RptReport Report = NewTimeByEmployeeReport(null);
            // Design rows: each section's 0.08 inch label, then its 0.25 inch band; the detail
            // band starts at 2 * 0.33 + 0.08 = 0.74 inch.
            string sNewId = "", sError = "";

            Assert.True(Report.InsertNewReportObject("rptdata.RptField", "TimeLogs.Desc", "2.0", "0.84", ref sNewId, ref sError), sError);

            RptObject Added = Report.Sections[2].Items.Single(o => o.sGuid == sNewId);
            Assert.Equal("TimeLogs.Desc", ((RptField)Added).sFullColumn);
            Assert.Equal(0.10, Added.dYPosInches, 6);
        }

        [Fact]
        public void MissingReportFileFailsWithMessage()
        {
            RptReport Report = new RptReport(null);
            string sError;
            Assert.False(Report.Load(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "no-such-report.rpx"), out sError));
            Assert.False(string.IsNullOrEmpty(sError));
        }
    }
}
