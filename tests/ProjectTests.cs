using System;
using System.Data;
using System.IO;
using System.Text;
using cysafen;
using Xunit;

namespace Tests
{
    // Projects, tasks, links, critical path, Gantt and MS Project XML through a File DSN database:
    // a SQLite file in a temp folder whose tables DatabaseUpgrader creates.
    public class ProjectTests : IDisposable
    {
        private readonly string Dir;
        private readonly GlobalVars gv;

        public ProjectTests()
        {
            Dir = Path.Combine(Path.GetTempPath(), "fnx-proj-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            string sDsn = Path.Combine(Dir, "FenmeNex SQL.dsn");
            File.WriteAllText(sDsn, "[ODBC]\r\nDRIVER=SQL Server\r\nSERVER=localhost\r\nDATABASE=FenmeNex\r\nTrusted_Connection=Yes\r\n" +
                "SQLCONNECT=Provider=SQLOLEDB;Data Source=" + Path.Combine(Dir, "FenmeNex.sqlite") + "\r\n");

            DatabaseConnection Db = new DatabaseConnection();
            Db.sFileDsnPathname = sDsn;
            string sResults;
            Assert.True(Db.LoadFileDsnConnectionValues(out sResults), sResults);
            Db.BuildConnectString();

            gv = new GlobalVars();
            gv.UserLogin = new UserLogin(gv);
            gv.sSQLConnect = Db.sSQLConnect;
            gv.bMsAccess = Db.IsMsAccess();
            gv.sFileDsnPathname = sDsn;
            Db.GlobalVars = gv;

            DatabaseUpgrader Upgrader = new DatabaseUpgrader(gv);
            Upgrader.DatabaseConnection = Db;
            for (int i = 0; i < Upgrader.GetNumColumns(); i++)
            {
                string sError;
                Upgrader.ColumnExists(i, true, out sError);
            }
        }

        public void Dispose()
        {
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }

        // A new project with tasks "Design", "Build", "Test" (ProjectCreator, as the new-project
        // dialog does); Design (8 h) -> Build (16 h) linked; Test (4 h) unlinked.
        private string CreateProject(string sName, out ProjectTaskSet Design, out ProjectTaskSet Build)
        {
            ProjectCreator Creator = new ProjectCreator(gv);
            Creator.CreateProjectMethod = ProjectCreator.CREATEMETHOD.NEW;
            Creator.sNewProjectName = sName;
            Creator.sProjectTaskNames = "Design\r\nBuild\r\nTest";
            string sError;
            Assert.True(Creator.CanCreateRecords(out sError), sError);
            string sProjectId = Creator.CreateAllRecords();
            Assert.False(string.IsNullOrEmpty(sProjectId));

            ProjectSet Project = new BaseDataSet(gv).GetProjectSet(sProjectId, true);
            Project.SetStartDateNoUpdate(new DateTime(2026, 3, 2, 8, 0, 0));
            Project.Update();

            Design = SetDuration(sProjectId, "Design", 8);
            Build = SetDuration(sProjectId, "Build", 16);
            SetDuration(sProjectId, "Test", 4);
            Design.LinkToSuccessor(Build);
            return sProjectId;
        }

        private ProjectTaskSet SetDuration(string sProjectId, string sName, double dHours)
        {
            ProjectTaskSet Task = new ProjectTaskSet(gv);
            Assert.Equal(1, Task.QueryByName(sName, sProjectId));
            Task.SetStartDateNoUpdate(new DateTime(2026, 3, 2, 8, 0, 0));
            Task.SetDurationNoUpdate(dHours);
            Task.Update();
            return Task;
        }

        [Fact]
        public void ProjectWithTasksAndLinkReadsBack()
        {
            ProjectTaskSet Design, Build;
            string sProjectId = CreateProject("Shed", out Design, out Build);

            ProjectTaskSet Tasks = new ProjectTaskSet(gv);
            Assert.Equal(3, Tasks.QueryRecordCount("ProjectID = '" + sProjectId + "'"));

            ProjectTaskSet ReadBuild = new ProjectTaskSet(gv);
            Assert.Equal(1, ReadBuild.QueryByName("Build", sProjectId));
            Assert.Equal(16, ReadBuild.GetDuration());
            Assert.Contains(Design.GetGUID(), ReadBuild.GetValue("Predecessors"));
            ProjectTaskSet ReadDesign = new ProjectTaskSet(gv);
            ReadDesign.QueryById(Design.GetGUID());
            Assert.Contains(Build.GetGUID(), ReadDesign.GetValue("Successors"));
            // The link moves the successor to start once its predecessor is done.
            Assert.True(ReadBuild.GetStartDate() >= ReadDesign.GetFinishDate());
        }

        [Fact]
        public void CriticalPathFollowsTheLinkedChain()
        {
            ProjectTaskSet Design, Build;
            string sProjectId = CreateProject("Garage", out Design, out Build);
            ProjectTaskSet Test = new ProjectTaskSet(gv);
            Test.QueryByName("Test", sProjectId);

            CriticalPathCalculator Cpm = new CriticalPathCalculator(gv, sProjectId);
            Cpm.ForceCompute();
            Assert.Null(Cpm.LastError);
            Assert.True(Cpm.IsCritical(Design.GetGUID()));
            Assert.True(Cpm.IsCritical(Build.GetGUID()));
            Assert.False(Cpm.IsCritical(Test.GetGUID()));
            // Test (4 h) can slip by the chain's 24 h less its own 4 h: 20 h, in calendar days.
            Assert.Equal(20.0 / 24, Cpm.GetFloat(Test.GetGUID()), 3);
        }

        [Fact]
        public void LinkCycleIsReportedNotScheduled()
        {
            ProjectTaskSet Design, Build;
            string sProjectId = CreateProject("Loop", out Design, out Build);
            // A second link back makes Design -> Build -> Design.
            Build.QueryById(Build.GetGUID());
            Build.SetValue("Successors", Design.GetGUID());
            Build.Update();

            CriticalPathCalculator Cpm = new CriticalPathCalculator(gv, sProjectId);
            Cpm.ForceCompute();
            Assert.False(string.IsNullOrEmpty(Cpm.LastError));
            Assert.False(Cpm.IsCritical(Design.GetGUID()));
        }

        [Fact]
        public void MoveBySkillAssignsTheUserWithTheTasksSkill()
        {
            ProjectTaskSet Design, Build;
            CreateProject("Barn", out Design, out Build);
            UserSet Bob = new UserSet(gv);
            Bob.CreateRecord();
            Bob.SetValue("User", "bob");
            Bob.SetValue("Skills", "Welding");
            Bob.Update();
            Build.QueryById(Build.GetGUID());
            Build.SetValue("Skills", "Welding");
            Build.Update();

            string sNewId;
            MenuCmdItem Post;
            Build.PerformMenuItem("Move to next time slot by skill assignment", new MenuCmdItem("Move"), null, out sNewId, out Post);

            ProjectTaskSet Read = new ProjectTaskSet(gv);
            Read.QueryById(Build.GetGUID());
            Assert.Equal(Bob.GetGUID(), Read.GetValue("UserIDs"));
        }

        [Fact]
        public void GanttShowsTasksAndTheCriticalLink()
        {
            ProjectTaskSet Design, Build;
            string sProjectId = CreateProject("Barn", out Design, out Build);
            new CriticalPathCalculator(gv, sProjectId).ForceCompute();

            string sHtml = GanttHtmlBuilder.BuildProjectTaskGanttHtml(gv,
                "SELECT * FROM ProjectTasks WHERE ProjectID = '" + sProjectId + "'", "Barn");
            Assert.Contains("Design", sHtml);
            Assert.Contains("Build", sHtml);
            Assert.Contains("Test", sHtml);
            // One link line, in the critical colour since both of its tasks are critical.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(sHtml, "marker-end=\"url\\(#arrow-"));
            Assert.Contains("marker-end=\"url(#arrow-crit)\"", sHtml);
        }

        [Fact]
        public void GanttBarTakesItsTasksColour()
        {
            ProjectTaskSet Design, Build;
            string sProjectId = CreateProject("Shed", out Design, out Build);
            ProjectTaskSet Test = new ProjectTaskSet(gv);
            Test.QueryByName("Test", sProjectId);
            Test.SetObjectColor("#568ABE");
            Test.Update();

            // Test is off the critical path, so its bar keeps its own colour.
            string sHtml = GanttHtmlBuilder.BuildProjectTaskGanttHtml(gv,
                "SELECT * FROM ProjectTasks WHERE ProjectID = '" + sProjectId + "'", "Shed");
            Assert.Contains("background-color:#568ABE", sHtml);
        }

        [Fact]
        public void GanttPrintsFromAQueryWithASubquery()
        {
            ProjectTaskSet Design, Build;
            CreateProject("Barn", out Design, out Build);

            // Only the outer column list becomes *; the subquery keeps its one column.
            string sHtml = GanttHtmlBuilder.BuildProjectTaskGanttHtml(gv,
                "SELECT Name FROM ProjectTasks WHERE ProjectID IN (SELECT GUID FROM Projects WHERE Name = 'Barn')", "Barn");
            Assert.Contains("Design", sHtml);
            Assert.Contains("Test", sHtml);
        }

        [Fact]
        public void UncompletedTasksQueryLeavesOutACompletedTask()
        {
            ProjectTaskSet Design, Build;
            string sProjectId = CreateProject("Porch", out Design, out Build);
            Design.QueryById(Design.GetGUID());
            Design.SetValue("Completed", "1");
            Design.Update();

            Assert.Equal(2, new ProjectTaskSet(gv).QueryByValues("", sProjectId, "", new DateTime(), new DateTime(), true, false));
            Assert.Equal(3, new ProjectTaskSet(gv).QueryByValues("", sProjectId, "", new DateTime(), new DateTime(), false, false));
        }

        [Fact]
        public void TaskChoicesForAUserLeaveOutCompletedAndOthersTasks()
        {
            ProjectTaskSet Design, Build;
            string sProjectId = CreateProject("Deck", out Design, out Build);
            foreach (ProjectTaskSet Task in new[] { Design, Build })
            {
                Task.QueryById(Task.GetGUID());
                Task.SetValue("OwnerID", "USER-BOB");
                Task.SetValue("Completed", Task == Design ? "1" : "0");
                Task.Update();
            }

            var Choices = new ProjectTaskSet(gv).GetTaskListChoicesAsTreeListItems(sProjectId, "", "USER-BOB", false, false);
            Assert.Equal(new[] { "Build" }, Choices.ConvertAll(c => c.Text));
        }

        [Fact]
        public void TimesheetProjectsFilterByAnAssemblyLineFolder()
        {
            AssemblyLineSet Line = new AssemblyLineSet(gv);
            Line.CreateRecord();
            Line.SetValue("Name", "Line A");
            Line.SetValue("Folder", "Plant");
            Line.Update();
            ProjectSet Project = new ProjectSet(gv);
            Project.CreateRecord();
            Project.SetValue("Name", "Frames");
            Project.SetValue("AssemblyLineIDs", Line.GetGUID());
            Project.Update();
            ProjectSet Other = new ProjectSet(gv);
            Other.CreateRecord();
            Other.SetValue("Name", "Doors");
            Other.Update();

            TimesheetGridDisplayOptions Options = new TimesheetGridDisplayOptions(gv);
            Options.SetFilterValue("Assembly lines", BaseDataSet.FOLDERLISTPREFIX + "Plant");
            ProjectSet Found = new ProjectSet(gv);
            Assert.Equal(1, Found.QueryTimesheetProjects(Options, null));
            Assert.Equal("Frames", Found.GetName());
        }

        [Fact]
        public void ProjectExportsToMsProjectXmlAndImportsBack()
        {
            ProjectTaskSet Design, Build;
            string sProjectId = CreateProject("House", out Design, out Build);

            // The project grid rows: the project, then its tasks one level below.
            DataTable Grid = new DataTable();
            Grid.Columns.Add("GUID");
            Grid.Columns.Add(BaseDataSet.COL_DBTABLE);
            Grid.Columns.Add(BaseDataSet.COL_LEVEL);
            Grid.Rows.Add(sProjectId, "Projects", "0");
            ProjectTaskSet Tasks = new ProjectTaskSet(gv);
            foreach (string sName in new[] { "Design", "Build", "Test" })
            {
                Tasks.QueryByName(sName, sProjectId);
                Grid.Rows.Add(Tasks.GetGUID(), "ProjectTasks", "1");
            }
            byte[] Xml;
            string sResults, sError;
            Assert.True(new DataTableExporter(gv).ExportWithSimpleMsProject(gv, Grid, out Xml, out sResults, out sError), sError);
            Assert.Contains("<Name>Build</Name>", Encoding.UTF8.GetString(Xml));

            ProjectCreator Creator = new ProjectCreator(gv);
            Creator.CreateProjectMethod = ProjectCreator.CREATEMETHOD.NEW;
            Creator.sNewProjectName = "House copy";
            Creator.sProjectTaskNames = "";
            string sCopyId = Creator.CreateAllRecords();

            SimpleMsProjectImport Importer = new SimpleMsProjectImport(gv);
            string sImportError = "";
            Assert.True(Importer.ImportFromBytes(Xml, sCopyId, ref sImportError), sImportError);
            Assert.Equal(3, Importer.ImportedTasks);

            ProjectTaskSet CopyDesign = new ProjectTaskSet(gv);
            Assert.Equal(1, CopyDesign.QueryByName("Design", sCopyId));
            ProjectTaskSet CopyBuild = new ProjectTaskSet(gv);
            Assert.Equal(1, CopyBuild.QueryByName("Build", sCopyId));
            Assert.Equal(16, CopyBuild.GetDuration());
            Assert.Contains(CopyDesign.GetGUID(), CopyBuild.GetValue("Predecessors"));

            // Importing the same file again updates the tasks instead of adding more.
            Assert.True(new SimpleMsProjectImport(gv).ImportFromBytes(Xml, sCopyId, ref sImportError), sImportError);
            Assert.Equal(3, new ProjectTaskSet(gv).QueryRecordCount("ProjectID = '" + sCopyId + "'"));
        }

        [Fact]
        public void ImportRefusesFileThatIsNotMsProjectXml()
        {
            ProjectTaskSet Design, Build;
            string sProjectId = CreateProject("Pier", out Design, out Build);
            string sError = "";
            Assert.False(new SimpleMsProjectImport(gv).ImportFromBytes(Encoding.UTF8.GetBytes("<Workbook/>"), sProjectId, ref sError));
            Assert.Contains("not an MS Project XML", sError);
            Assert.Equal(3, new ProjectTaskSet(gv).QueryRecordCount("ProjectID = '" + sProjectId + "'"));
        }
    }
}
