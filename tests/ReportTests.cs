using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using cysafen;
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

        // A variable holding a table is exported as text: each row under its header, an empty value as an empty cell.
        [Fact]
        public void TableValueExportsAsTextUnderItsHeader()
        {
            DataTable Table = TimeLogs();
            Table.Rows.Add("Cy", DBNull.Value);
            DisplayObject Value = new DisplayObject { DrawObject = Table };

            Assert.Equal("Name\tHours\r\nAlice\t2.00\r\nAlice\t3.00\r\nBob\t4.00\r\nCy\t\r\n", Value.GetDrawObjectAsText());
        }

        // In design mode a table variable shows its name, escaped like any other text.
        [Fact]
        public void TableValueDesignNameIsEscapedInHtml()
        {
            DisplayObject Value = new DisplayObject { DrawObject = TimeLogs(), bDesignMode = true, Object = new RptVariable(null) { sVariable = "Hours < 8 & done" } };

            Assert.Contains(">Hours &lt; 8 &amp; done</span>", Value.DrawObjectToHtml());
        }

        [Fact]
        public void MissingReportFileFailsWithMessage()
        {
            RptReport Report = new RptReport(null);
            string sError;
            Assert.False(Report.Load(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "no-such-report.rpx"), out sError));
            Assert.False(string.IsNullOrEmpty(sError));
        }

        // The stock report beside the test assembly (the build copies rptdata/Reports there).
        private static readonly string StockReport = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Reports", "Time logs", "List, by employee.rpx");

        // Users "Ann Lee" (2 h and 3 h) and "Bob Ray" (4 h), each time log in Tasks.
        private static Dictionary<string, string> SeedTimeLogs(TestDatabase Db)
        {
            Dictionary<string, string> UserIds = new Dictionary<string, string>();
            foreach (var User in new[] { new { Name = "Ann Lee", Hours = new[] { 2.0, 3.0 } }, new { Name = "Bob Ray", Hours = new[] { 4.0 } } })
            {
                UserSet Users = new UserSet(Db.Gv);
                Users.CreateRecord();
                Users.SetValue("User", User.Name.Split(' ')[0].ToLower());
                Users.SetValue("Fullname", User.Name);
                Users.Update();
                UserIds[User.Name] = Users.GetGUID();
                DateTime Day = DateTime.Today.AddDays(-5); // within the stock report's default filter (last 30 days)
                foreach (double dHours in User.Hours)
                {
                    TaskSet Timelog = new TaskSet(Db.Gv);
                    Timelog.CreateRecord();
                    Timelog.SetValue("UserID", Users.GetGUID());
                    Timelog.SetValue("StartTime", Day.AddHours(8).ToString());
                    Timelog.SetValue("EndTime", Day.AddHours(8 + dHours).ToString());
                    Timelog.SetValue("Duration", ((long)(dHours * 3600)).ToString());
                    Timelog.SetValue("Desc", User.Name + " work " + dHours);
                    Timelog.Update();
                    Day = Day.AddDays(1);
                }
            }
            return UserIds;
        }

        [Fact]
        public void StockReportExportedThroughCysafenListsEachEmployeesLogsAndTotal()
        {
            using (TestDatabase Db = new TestDatabase())
            {
                SeedTimeLogs(Db);
                string sText = System.IO.Path.Combine(Db.Dir, "report.txt"), sPdf = System.IO.Path.Combine(Db.Dir, "report.pdf");
                // The test runner shadow-copies each assembly to its own folder: put rptdata.dll beside
                // cysafen.dll there, as the build puts it beside the programs.
                string sBeside = System.IO.Path.Combine(Globals.AssemblyDirectory(), "rptdata.dll");
                if (!System.IO.File.Exists(sBeside))
                    System.IO.File.Copy(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rptdata.dll"), sBeside);
                BaseDataSet Data = new BaseDataSet(Db.Gv);

                Assert.True(Data.ExportRptReport(StockReport, sText, out string sError), sError);
                Assert.True(Data.ExportRptReport(StockReport, sPdf, out sError), sError);

                string[] Lines = System.IO.File.ReadAllLines(sText);
                Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(System.IO.File.ReadAllBytes(sPdf), 0, 4));
                // one line a row: employee, logs (date, hours, description), total
                string Day = DateTime.Today.AddDays(-5).ToString("MM/dd/yyyy"), Next = DateTime.Today.AddDays(-4).ToString("MM/dd/yyyy");
                Assert.Equal(new[] { "Ann Lee", Day + "\t2.00\tAnn Lee work 2", Next + "\t3.00\tAnn Lee work 3", "Total\t5.00",
                    "Bob Ray", Day + "\t4.00\tBob Ray work 4", "Total\t4.00" }, Lines.SkipWhile(l => l != "Ann Lee").Take(7));
            }
        }

        // Time logs described "Design" and "Totals": the series value "Totals" meets the totals column's name.
        [Fact]
        public void GridSeriesValueNamedTotalsBuildsTheGrid()
        {
            using (TestDatabase Db = new TestDatabase())
            {
                foreach (string sDesc in new[] { "Design", "Totals" })
                {
                    TaskSet Timelog = new TaskSet(Db.Gv);
                    Timelog.CreateRecord();
                    Timelog.SetValue("UserID", "U1");
                    Timelog.SetValue("Duration", "3600");
                    Timelog.SetValue("Desc", sDesc);
                    Timelog.Update();
                }
                RptGrid Grid = new RptGrid(Db.Gv) { Report = new RptReport(Db.Gv), sSeriesColumn = "Tasks.Desc", sGroupColumn = "Tasks.UserID", sValueColumn = "Tasks.Duration" };

                Assert.True(Grid.Query(new ReportDisplayOptions(Db.Gv), out DataTable Table, out string sSql, out string sError), sError);
                Assert.Equal(new[] { " ", "Design", "Totals" }, Table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            }
        }

        // A subreport path typed into a new, unsaved report stays; a path then changed to a missing file drops the loaded subreport.
        [Fact]
        public void SubreportPathInANewReportStaysAndAMissingFileDropsTheOldSubreport()
        {
            RptReport Report = new RptReport(null);
            RptSection Detail = AddSection(Report, RptSection.RPT_SECTION_TYPE.SCT_DETAIL, "Detail", null);
            RptSubreport Subreport = new RptSubreport(null);
            Report.AddNewObject(Subreport, Detail, 0.0, 0.0);

            Subreport.SetPropertyObjectValue("Path", StockReport);
            Assert.Equal(StockReport, Subreport.sPathname);
            Assert.NotNull(Subreport.SubReport);

            Subreport.SetPropertyObjectValue("Path", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "no-such-report.rpx"));
            Assert.Null(Subreport.SubReport);
        }

        // A subreport path found in none of the searched folders of a saved report is kept as typed.
        [Fact]
        public void SubreportPathNotFoundInASavedReportIsKeptAsTyped()
        {
            RptReport Report = new RptReport(null);
            Report.sPathname = StockReport;
            RptSection Detail = AddSection(Report, RptSection.RPT_SECTION_TYPE.SCT_DETAIL, "Detail", null);
            RptSubreport Subreport = new RptSubreport(null);
            Report.AddNewObject(Subreport, Detail, 0.0, 0.0);

            string sMissing = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "no-such-report.rpx");
            Subreport.SetPropertyObjectValue("Path", sMissing);
            Assert.Equal(sMissing, Subreport.sPathname);
        }

        private static object Call(object Target, string sMethod, params object[] Args)
        {
            return Target.GetType().GetMethod(sMethod, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(Target, Args);
        }

        [Fact]
        public void ReportViewLaysOutTheReportAndADesignToolsFieldDroppedIsSaved()
        {
            using (TestDatabase Db = new TestDatabase())
            {
                SeedTimeLogs(Db);
                typeof(st.Form1).Assembly.GetType("st.Program").GetField("GlobalVars").SetValue(null, Db.Gv);
                st.Form1 MainForm = (st.Form1)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(st.Form1));
                // saving refills the main window's Reports ribbon panel
                typeof(st.Form1).GetField("ReportsRibbonPanel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(MainForm, new System.Windows.Forms.RibbonPanel());
                string sRpx = System.IO.Path.Combine(Db.Dir, "List, by employee.rpx");
                System.IO.File.Copy(StockReport, sRpx);
                using (st.FormReportView View = new st.FormReportView(MainForm))
                using (st.FormReportDesignTools Tools = new st.FormReportDesignTools(MainForm))
                {
                    View.DisplayOptions = new ReportDisplayOptions(Db.Gv) { sRptPathname = sRpx };
                    View.LoadAndRebuildReport();
                    List<string> Texts = PageTexts(View.RptReport.DisplayObjectPages);
                    // group header, detail hours, footer total (dates, descriptions, the line and the page footer left out)
                    Assert.Equal(new[] { "Ann Lee", "2.00", "3.00", "Total", "5.00", "Bob Ray", "4.00", "Total", "4.00" },
                        Texts.SkipWhile(t => t != "Ann Lee").Where(t => t != "" && !t.Contains("/") && !t.Contains("work") && !t.StartsWith("Page")));

                    // the preview page draws the detail text (Mono measured it in pixels on an inch page and dropped it)
                    using (System.Drawing.Bitmap Page = new System.Drawing.Bitmap(850, 1100))
                    {
                        using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(Page))
                        {
                            g.Clear(System.Drawing.Color.White);
                            Call(View, "DrawDisplayObjectPage", g, 0);
                        }
                        // "Ann Lee work 2" at 2.5 x 1.15 inches, 96 dpi
                        Assert.Contains(Enumerable.Range(240, 80).SelectMany(x => Enumerable.Range(110, 20).Select(y => Page.GetPixel(x, y))), c => c.R < 128);
                    }

                    // the Design tab: the tools list the report's fields; Tasks.Billable dropped on the detail band
                    typeof(st.FormReportView).GetField("bPreviewMode", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(View, false);
                    typeof(st.FormReportView).GetField("bDesignMode", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(View, true);
                    View.RebuildReportWithoutReload();
                    Tools.FormReportView = View;
                    typeof(st.FormReportDesignTools).GetField("RptReport", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(Tools, View.RptReport);
                    Call(Tools, "RefreshTreeBackgroundWorker_DoWork", null, null);
                    Call(Tools, "RefreshTreeBackgroundWorker_RunWorkerCompleted", null, null);
                    System.Windows.Forms.TreeView Fields = Tools.Controls.Find("FieldsTreeView", true).OfType<System.Windows.Forms.TreeView>().First();
                    RptField Billable = Fields.Nodes.Find("Tasks", false).Single().Nodes.Cast<System.Windows.Forms.TreeNode>()
                        .Select(n => ((TreeListItem)n.Tag).Value).OfType<RptField>().Single(f => f.sFullColumn == "Tasks.Billable");
                    DisplayObject DetailBand = View.RptReport.DisplayObjectPages[0].Single(d => d.Object == null && d.Section != null && d.Section.IsDetail());
                    Call(View, "DropObjectOntoSection", Billable, DetailBand, 6.5, 0.0);
                    View.SaveReport();
                }

                RptReport Saved = new RptReport(Db.Gv);
                Assert.True(Saved.Load(sRpx, out string sError), sError);
                Assert.Contains(Saved.FindSection("Detail").Items, o => (o as RptField)?.sFullColumn == "Tasks.Billable");
                string sSaved = System.IO.File.ReadAllText(sRpx);
                Assert.True(Saved.SaveToFile(sRpx, ref sError), sError);
                Assert.Equal(sSaved, System.IO.File.ReadAllText(sRpx));
            }
        }

        [Fact]
        public void UserFilterLimitsTheRowsAndAParameterShowsItsEnteredValue()
        {
            using (TestDatabase Db = new TestDatabase())
            {
                string sBobId = SeedTimeLogs(Db)["Bob Ray"];
                RptReport Report = new RptReport(Db.Gv);
                Assert.True(Report.Load(StockReport, out string sError), sError);
                RptParam Client = new RptParam(Db.Gv);
                Client.sName = "Client";
                Report.AddNewObject(Client, Report.FindSection("Report header"), 0.0, 0.4);
                ((RptParam)Report.GetParameterObjects().Single()).sValue = "Acme";
                ReportDisplayOptions Options = new ReportDisplayOptions(Db.Gv);
                Options.SetFilterValue("Users", sBobId);

                string sSql = "";
                List<string> Texts = PageTexts(Report.BuildDisplay(Options, ref sSql, ref sError));

                Assert.True(string.IsNullOrEmpty(sError), sError);
                Assert.Contains("Acme", Texts);
                Assert.Contains("Bob Ray", Texts);
                Assert.DoesNotContain("Ann Lee", Texts);
                Assert.StartsWith("Filtered by: ", Report.sDisplayUserFilter);
            }
        }
    }
}
