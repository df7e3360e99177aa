using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Text;
using cysafen;
using Xunit;

namespace Tests
{
    // Grids, display options, charts, import/export, scheduled exports and scripts, each through
    // the program's own classes on a SQLite database made by DatabaseUpgrader (the OleDb stand-in).
    public class GridsTests : IDisposable
    {
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "gridstests-" + Guid.NewGuid().ToString("N"));
        private readonly GlobalVars Gv = new GlobalVars();
        private const string UserId = "USER-ANN";
        // a Monday, so the week periods start on the first log
        private static readonly DateTime Week1 = new DateTime(2026, 3, 2, 9, 0, 0);

        public GridsTests()
        {
            Directory.CreateDirectory(Dir);
            File.Copy(Template.Value, Path.Combine(Dir, "grids.sqlite"));
            Gv.sSQLConnect = "Provider=SQLOLEDB;Data Source=" + Path.Combine(Dir, "grids.sqlite") + ";";
            Exec("INSERT INTO Users (GUID, [User], Active, Workgroup, ParentUID) VALUES (?, ?, ?, ?, ?)", UserId, "ann", 1, 0, "");
            Gv.UserLogin = new UserLogin(Gv);
            Gv.UserLogin.sUserId = UserId;
            new BaseDataSet(Gv).GetGlobalUserSet(true);
            // three time logs: 1 h and 2 h in the first week, 4 h in the third
            AddTimeLog("T1", "alpha", Week1, 3600);
            AddTimeLog("T2", "bravo", Week1.AddDays(2), 7200);
            AddTimeLog("T3", "charlie", Week1.AddDays(14), 14400);
        }

        // The tables, made once by DatabaseUpgrader; each test works on its own copy.
        private static readonly Lazy<string> Template = new Lazy<string>(() =>
        {
            string sPath = Path.Combine(Path.GetTempPath(), "gridstests-template-" + Guid.NewGuid().ToString("N") + ".sqlite");
            var gv = new GlobalVars();
            gv.sSQLConnect = "Provider=SQLOLEDB;Data Source=" + sPath + ";";
            gv.UserLogin = new UserLogin(gv);
            DatabaseUpgrader Upgrader = new DatabaseUpgrader(gv);
            for (int i = 0; i < Upgrader.GetNumColumns(); i++)
            {
                string sError;
                Upgrader.ColumnExists(i, true, out sError);
            }
            return sPath;
        });

        public void Dispose()
        {
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }

        private void Exec(string sSql, params object[] Values)
        {
            using (var Cn = new OleDbConnection(Gv.sSQLConnect))
            {
                Cn.Open();
                var Cmd = new OleDbCommand(sSql, Cn);
                foreach (object v in Values)
                    Cmd.Parameters.Add(new OleDbParameter("p" + Cmd.Parameters.Count, v));
                Cmd.ExecuteNonQuery();
            }
        }

        private DataTable Query(string sSql)
        {
            var Table = new DataTable();
            using (var Cn = new OleDbConnection(Gv.sSQLConnect))
                new OleDbDataAdapter(new OleDbCommand(sSql, Cn)).Fill(Table);
            return Table;
        }

        private void AddTimeLog(string sGuid, string sDesc, DateTime Start, int nSeconds)
        {
            Exec("INSERT INTO Tasks (GUID, Created, Modified, StartTime, EndTime, Duration, [Desc], UserID) VALUES (?, ?, ?, ?, ?, ?, ?, ?)",
                sGuid, Start, Start, Start, Start.AddSeconds(nSeconds), nSeconds, sDesc, UserId);
        }

        // The time logs as grid rows: description (sorted, newest name first) and hours.
        private DataTable BuildGrid(RecordsetGridDisplayOptions Options)
        {
            Options.SetCustomWhereFilter("Tasks.Duration > 0");
            TaskSet Logs = new TaskSet(Gv);
            Options.Columns = Logs.InitializeGridColumns(Options);
            Options.BuildDisplayColumnsFromLayoutString("Tasks.[Desc] " + GridColumns.SORT_DESC + ",Actual_Property", Logs);
            string sSql;
            return Logs.BuildGridDataTable(Options, out sSql);
        }

        [Fact]
        public void RecordSetBuildsGridRowsWithItsDisplayOptions()
        {
            var Options = new RecordsetGridDisplayOptions(Gv);
            Options.bGroupRecords = false;
            Options.bTotalsAtBot = true;
            DataTable Grid = BuildGrid(Options);
            Assert.Equal(2, Options.Columns.DisplayGridColumns.Count);

            // the three logs sorted by description, newest name first, then one totals row
            var Names = Grid.Rows.Cast<DataRow>().Select(r => r[BaseDataSet.COL_NAME].ToString()).ToList();
            Assert.Equal(new[] { "charlie", "bravo", "alpha" }, Names.Take(3));
            Assert.Equal(4, Grid.Rows.Count);
            string sActual = Options.Columns.DisplayGridColumns[1].sHeader;
            Assert.Contains("7", Grid.Rows[3][sActual].ToString());   // 1 + 2 + 4 hours

            // grouped by project: a summary row heads the logs
            Options.bGroupRecords = true;
            Options.GroupBy = RecordsetGridDisplayOptions.ReportGroupByChoice.ByProject;
            DataTable Grouped = BuildGrid(Options);
            Assert.True(Grouped.Rows.Cast<DataRow>().Any(r => Globals.StringToBool(r[BaseDataSet.COL_SUMMARY].ToString())));
        }

        [Fact]
        public void NextWeekArrowFiltersTheSevenDaysThatFollow()
        {
            var Options = new RecordsetGridDisplayOptions(Gv);
            Options.bGroupRecords = false;
            TaskSet Logs = new TaskSet(Gv);
            Options.Columns = Logs.InitializeGridColumns(Options);
            Options.BuildDisplayColumnsFromLayoutString("Tasks.[Desc]", Logs);
            Func<List<string>> Names = () => Logs.BuildGridDataTable(Options, out string sSql).Rows.Cast<DataRow>()
                .Select(r => r[BaseDataSet.COL_NAME].ToString()).ToList();
            Func<int, string> Day = n => Week1.Date.AddDays(n).ToShortDateString();
            Options.SetFilterValue("Date range", Day(0) + " ~ " + Day(6));
            Options.SetFilterNextWeek();
            Assert.Equal(Day(7) + " ~ " + Day(13), Options.GetFilterValue("Date range"));
            // charlie's log is on day 14, the first day of the week after
            Assert.DoesNotContain("charlie", Names());
            Options.SetFilterNextWeek();
            Assert.Contains("charlie", Names());
        }

        [Fact]
        public void GridSettingsWithAnEmptyListStillLoadTheOthers()
        {
            var Options = new RecordsetGridDisplayOptions(Gv);
            Options.bFitCols100Perc = false;
            Options.BuildPropertiesFromJsonString("{\"Group-records\": [], \"Fit-columns-100\": \"1\"}");
            Assert.True(Options.bFitCols100Perc);
        }

        [Fact]
        public void ChartSeriesSumsTimeLogsByWeek()
        {
            var ChartOptions = new RecordsetChartDisplayOptions(Gv);
            ChartOptions.SetCustomWhereFilter("Tasks.Duration > 0");
            var Builder = new RecordSetChartBuilder(Gv);
            Builder.sSelectedUserId = UserId;
            Builder.nTimePeriod = RecordSetChartBuilder.TIMEPERIOD.WEEK;
            Builder.QueryStart = Week1.Date;
            Builder.QueryEnd = Week1.Date.AddDays(21);
            string sSql;
            RecordSetChartResults Results = Builder.BuildChart(new TaskSet(Gv), ChartOptions, true, out sSql);

            Assert.Equal("Hours", Results.YValueMembers);
            var Hours = Results.TableResults.Rows.Cast<DataRow>().Select(r => (double)r[Results.YValueMembers]).ToList();
            Assert.Equal(new double[] { 3, 0, 4 }, Hours.Take(3));
        }

        [Fact]
        public void ImportsRecordsFromCsvAndXlsx()
        {
            var Importer = new ImportRecordset(Gv);
            int nImported, nCreated;
            string sError;
            byte[] Csv = Encoding.UTF8.GetBytes("Company name,Description\r\nAcme,first\r\nBeta,second\r\n");
            Assert.True(Importer.ImportRecords(typeof(ClientSet).ToString(), "clients.csv", Csv, out nImported, out nCreated, out sError), sError);
            Assert.Equal(2, nCreated);

            var Sheet = new SimpleMsExcelExport("Clients");
            Sheet.SetCell(0, 0, "Company name");
            Sheet.SetCell(0, 1, "Description");
            Sheet.SetCell(1, 0, "Gamma");
            Sheet.SetCell(1, 1, "from a workbook");
            Assert.True(Importer.ImportRecords(typeof(ClientSet).ToString(), "clients.xlsx", Sheet.ToBytes(), out nImported, out nCreated, out sError), sError);
            Assert.Equal(1, nCreated);

            DataTable Clients = Query("SELECT [Company name], Description FROM Clients ORDER BY [Company name]");
            Assert.Equal(new[] { "Acme", "Beta", "Gamma" }, Clients.Rows.Cast<DataRow>().Select(r => r[0].ToString()));
            Assert.Equal("from a workbook", Clients.Rows[2][1].ToString());
        }

        [Fact]
        public void ImportsProjectsFromTsvWithARelatedColumn()
        {
            var Importer = new ImportRecordset(Gv);
            int nUpdated, nRelated;
            string sError;
            // Clients.Description goes to the project's client; the others are the project's own.
            byte[] Tsv = Encoding.UTF8.GetBytes("Name\tDescription\tClients.Description\r\nKiln\tfire bricks\tbrick maker\r\n");
            Assert.True(Importer.ImportWithRelated(typeof(ProjectSet).ToString(), "projects.tsv", Tsv, out nUpdated, out nRelated, out sError), sError);

            DataTable Projects = Query("SELECT Description FROM Projects WHERE Name = 'Kiln'");
            Assert.Equal("fire bricks", Projects.Rows.Cast<DataRow>().Single()[0].ToString());
        }

        [Fact]
        public void GridExportsToEachFormatAndReadsBack()
        {
            var Exporter = new DataTableExporter(Gv);
            string sResults, sError;
            byte[] Data;
            var Options = new RecordsetGridDisplayOptions(Gv);
            Options.bGroupRecords = false;
            DataTable Grid = BuildGrid(Options);
            foreach (string sExt in new[] { "csv", "txt", "xlsx", "docx" })
            {
                string sPath = Path.Combine(Dir, "grid." + sExt);
                Assert.True(Exporter.ExportToFile(Grid, sPath, true, out Data, out sResults, out sError), sExt + ": " + sError);
                Assert.Equal("Exported 3 rows", sResults);
                byte[] Bytes = File.ReadAllBytes(sPath);
                string sText = sExt == "xlsx" ? SimpleXlsxParser.ToPlainText(Bytes, out sError)
                    : sExt == "docx" ? SimpleMsWordParser.ToPlainText(Bytes, out sError)
                    : Encoding.UTF8.GetString(Bytes);
                Assert.Contains("bravo", sText);
                Assert.Contains(BaseDataSet.COL_NAME, sText);
            }
            Assert.Matches("charlie,[^\r]*\r\nbravo,", File.ReadAllText(Path.Combine(Dir, "grid.csv")));
            Assert.Contains("alpha\t", File.ReadAllText(Path.Combine(Dir, "grid.txt")));

            // .rtf and .pdf: the grid's shown columns as a table through the program's own writers
            var Rtf = new SimpleRtfWriter();
            var Pdf = new SimplePdfWriter();
            PdfTable PdfGrid = Pdf.AddTable();
            var Shown = Grid.Columns.Cast<DataColumn>().Where(c => !BaseDataSet.IsDataColumnHidden(c)).ToList();
            for (int c = 0; c < Shown.Count; c++)
            {
                Rtf.SetCell(0, c, Shown[c].ColumnName);
                PdfGrid.SetCell(0, c, Shown[c].ColumnName);
            }
            for (int r = 0; r < Grid.Rows.Count; r++)
                for (int c = 0; c < Shown.Count; c++)
                {
                    Rtf.SetCell(r + 1, c, Grid.Rows[r][Shown[c]].ToString());
                    PdfGrid.SetCell(r + 1, c, Grid.Rows[r][Shown[c]].ToString());
                }
            Rtf.Save(Path.Combine(Dir, "grid.rtf"));
            Pdf.Save(Path.Combine(Dir, "grid.pdf"));
            Assert.Contains("bravo", SimpleRtfParser.ToPlainText(File.ReadAllText(Path.Combine(Dir, "grid.rtf"))));
            byte[] PdfBytes = File.ReadAllBytes(Path.Combine(Dir, "grid.pdf"));
            Assert.True(SimplePdfParser.LooksLikePdf(PdfBytes));
            Assert.NotNull(SimplePdfParser.GetPreviewImage(PdfBytes, 200, 200, out sError));
        }

        [Fact]
        public void CsvExportKeepsTextBeyondAscii()
        {
            string sDesc = "Zo\u00EB's caf\u00E9 in \u0141\u00F3d\u017A";
            AddTimeLog("T4", sDesc, Week1.AddDays(1), 1800);
            var Options = new RecordsetGridDisplayOptions(Gv);
            Options.bGroupRecords = false;
            DataTable Grid = BuildGrid(Options);
            byte[] Data;
            string sResults, sError;
            Assert.True(new DataTableExporter(Gv).ExportToValueSeparatedText(Grid, ",", out Data, out sResults, out sError), sError);
            Assert.Contains(sDesc, Encoding.UTF8.GetString(Data));
        }

        private string AddScheduledExport(string sGuid, DateTime ExportTime, string sPath)
        {
            Exec("INSERT INTO ScheduledExports (GUID, Created, Modified, [Name], Active, ExportPath, ExportPathAdd, SqlTableSrc, SqlWhereSrc, ColumnLayout, ExportTime, Frequency, DaysMap, DayType) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
                sGuid, DateTime.Now, DateTime.Now, "Export " + sGuid, 1, sPath, 0, "Tasks", "Tasks.Duration > 0", "Tasks.[Desc],Actual_Property", ExportTime, 1, 0xFE, 0);
            return sPath;
        }

        [Fact]
        public void ScheduledExportRunsOnlyWhenItsTimeHasCome()
        {
            // weekly on every day (DaysMap bits 1..7); one due now, one 5 hours away
            string sDue = AddScheduledExport("SE-DUE", DateTime.Now, Path.Combine(Dir, "due.csv"));
            string sLater = AddScheduledExport("SE-LATER", DateTime.Now.AddHours(5), Path.Combine(Dir, "later.csv"));

            string sStatus, sError;
            new ScheduledExportSet(Gv).RunScheduledExports(out sStatus, out sError);

            Assert.True(File.Exists(sDue), sError);
            Assert.Contains("charlie", File.ReadAllText(sDue));
            Assert.False(File.Exists(sLater));
        }

        [Fact]
        public void ScriptRunOnARecordChangesItAsWritten()
        {
            Exec("INSERT INTO Scripts (GUID, Created, Modified, [Name], Active, ScriptType, Script) VALUES (?, ?, ?, ?, ?, ?, ?)",
                "S1", DateTime.Now, DateTime.Now, "Mark reviewed", 1, (int)Globals.EScriptType.ScriptSQL,
                "UPDATE Tasks SET [Desc] = [Desc] + ' (reviewed)' WHERE GUID = 'TAG_TLOGID'");
            ScriptSet Script = new ScriptSet(Gv);
            Assert.Equal(1, Script.QueryById("S1"));
            TaskSet Log = new TaskSet(Gv);
            Assert.Equal(1, Log.QueryById("T2"));

            Script.Run(Log);

            DataTable Logs = Query("SELECT GUID, [Desc] FROM Tasks ORDER BY GUID");
            Assert.Equal(new[] { "alpha", "bravo (reviewed)", "charlie" }, Logs.Rows.Cast<DataRow>().Select(r => r[1].ToString()));
        }

        // The "Run script" menu runs on the record being edited: an edited C# script runs its new text.
        [Fact]
        public void EditedScriptRunsItsNewText()
        {
            Exec("INSERT INTO Scripts (GUID, Created, Modified, [Name], Active, ScriptType, Script) VALUES (?, ?, ?, ?, ?, ?, ?)",
                "S2", DateTime.Now, DateTime.Now, "Answer", 1, (int)Globals.EScriptType.ScriptCSharp,
                "ScriptSet1.sScriptTempResultData = \"one\";");
            ScriptSet Script = new ScriptSet(Gv);
            Assert.Equal(1, Script.QueryById("S2"));
            Assert.Equal("one", Script.Run());

            Script.SetValue("Script", "ScriptSet1.sScriptTempResultData = \"two\";");
            Assert.Equal("two", Script.Run());
        }

        // A scheduled script's run (RunWithValues) hands back its own SQL error, and none once mended.
        [Fact]
        public void ScriptRunWithValuesHandsBackItsError()
        {
            Exec("INSERT INTO Scripts (GUID, Created, Modified, [Name], Active, ScriptType, Script) VALUES (?, ?, ?, ?, ?, ?, ?)",
                "S3", DateTime.Now, DateTime.Now, "Count", 1, (int)Globals.EScriptType.ScriptSQL,
                "SELECT COUNT(*) AS RETURN_VALUE FROM NoSuchTable");
            ScriptSet Script = new ScriptSet(Gv);
            Assert.Equal(1, Script.QueryById("S3"));
            Script.RunWithValues("", "", "", out string sResults, out string sError);
            Assert.Contains("NoSuchTable", sError);

            Script.SetValue("Script", "SELECT COUNT(*) AS RETURN_VALUE FROM Tasks");
            Script.RunWithValues("", "", "", out sResults, out sError);
            Assert.Equal("", sError);
            Assert.Equal("3", sResults);
        }
    }
}
