using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using cysafen;
using radata;
using Xunit;

namespace Tests
{
    // Resource allocation (radata) over a small team: ann (the first login), bob and cy, each with
    // one task of a project, the tasks spread over two weeks from Monday 1 March 2027.
    public class RaDataTests : IDisposable
    {
        internal static readonly DateTime Monday = new DateTime(2027, 3, 1);
        readonly TestDatabase Db = new TestDatabase();
        readonly Dictionary<string, string> UserIds;

        public RaDataTests() { UserIds = Seed(Db.Gv, Monday); }

        public void Dispose() { Db.Dispose(); }

        // ann's "Design": 20 h from week 1's Monday, bob's "Build": 30 h from week 1's Wednesday,
        // cy's "Test": 10 h from week 2's Monday. Returns the users' ids by name.
        internal static Dictionary<string, string> Seed(GlobalVars gv, DateTime Monday)
        {
            UserLogin Login = new UserLogin(gv) { sUsername = "ann" };
            Assert.True(new UserSet(gv).CheckUserLogin(ref Login, out string sError), sError);
            gv.UserLogin = Login;
            Dictionary<string, string> Ids = new Dictionary<string, string> { { "ann", Login.sUserId } };
            string sTop = new UserSet(gv).QueryTopLevelGroup();
            foreach (string sName in new[] { "bob", "cy" })
            {
                BaseDataSet User = new UserSet(gv).CreateNewUser(sName, sTop, false);
                User.SetValue("Active", "1");
                User.Update();
                Ids[sName] = User.GetGUID();
            }
            gv.GlobalUserSet = null;

            ProjectCreator Creator = new ProjectCreator(gv);
            Creator.CreateProjectMethod = ProjectCreator.CREATEMETHOD.NEW;
            Creator.sNewProjectName = "Shed";
            Creator.sProjectTaskNames = "Design\r\nBuild\r\nTest";
            string sProjectId = Creator.CreateAllRecords();
            foreach (var T in new[] { Tuple.Create("Design", "ann", 0, 20.0), Tuple.Create("Build", "bob", 2, 30.0), Tuple.Create("Test", "cy", 7, 10.0) })
            {
                ProjectTaskSet Task = new ProjectTaskSet(gv);
                Assert.Equal(1, Task.QueryByName(T.Item1, sProjectId));
                Task.SetAssignmentByIds(Ids[T.Item2]);
                Task.SetStartDateNoUpdate(Monday.AddDays(T.Item3).AddHours(8));
                Task.SetDurationNoUpdate(T.Item4);
                Task.SetRemainingDurationNoUpdate(T.Item4);
                Task.Update();
            }
            return Ids;
        }

        [Fact]
        public void AllocationGridShowsEachUsersHoursPerWeek()
        {
            RaData Ra = new RaData(Db.Gv)
            {
                nShowUsers = RaData.SHOWUSERS.USERLIST,
                sSelectedUserId = new UserSet(Db.Gv).QueryTopLevelGroup(),
                QueryStart = Monday,
                QueryEnd = Monday.AddDays(14),
                nTimePeriod = RaData.TIMEPERIOD.WEEK,
                nViewType = RaData.VIEWTYPE.USERGRID,
            };
            DataTable T = Ra.Query();
            // bob's 30 h from Wednesday fill three 8-hour days of week 1 and 6 h of week 2
            Func<string, string, string> Cell = (sName, sColumn) => T.Select("Name = '" + sName + "'")[0][sColumn].ToString();
            string sWeek1 = Monday.ToShortDateString(), sWeek2 = Monday.AddDays(7).ToShortDateString();
            Assert.Equal("20.00", Cell("Shed/Design", sWeek1));
            Assert.Equal("24.00", Cell("Shed/Build", sWeek1));
            Assert.Equal("6.00", Cell("Shed/Build", sWeek2));
            Assert.Equal("10.00", Cell("Shed/Test", sWeek2));
            Assert.Equal("44.00", Cell("Total allocated hours", sWeek1));
            Assert.Equal("16.00", Cell("Total allocated hours", sWeek2));
        }

        [Fact]
        public void AiToolsGetResourceLoadAndOpenSlots()
        {
            AiToolContext Ctx = new AiToolContext(Db.Gv) { TurnGv = Db.Gv };
            RaDataProvider Provider = new RaDataProvider();
            List<AiProviderEntity> Entities = Provider.Entities(Ctx);
            AiProviderRequest Load = new AiProviderRequest { Entity = Entities.First(e => e.Name == RaDataProvider.EntityLoad) };
            Load.Params.Add(new AiProviderParam { Field = "User", Op = "=", Value = "bob" });
            Load.Params.Add(new AiProviderParam { Field = "PeriodStart", Op = ">=", Value = "2027-03-01" });
            Load.Params.Add(new AiProviderParam { Field = "PeriodStart", Op = "<", Value = "2027-03-15" });
            DataTable T = Provider.Query(Load, Ctx).Table;
            Assert.Equal(new[] { 24.0, 6.0 }, T.Rows.Cast<DataRow>().Select(r => (double)r["Allocated"]));

            // 24 h by Friday of week 1: ann (20 h free) and bob (16 h) have too few, cy fits them by Wednesday
            AiProviderRequest Slots = new AiProviderRequest { Entity = Entities.First(e => e.Name == RaDataProvider.EntitySlots) };
            Slots.Params.Add(new AiProviderParam { Field = "Hours", Op = "=", Value = 24 });
            Slots.Params.Add(new AiProviderParam { Field = "User", Op = "in", Value = new[] { "ann", "bob", "cy" } });
            Slots.Params.Add(new AiProviderParam { Field = "Earliest", Op = "=", Value = "2027-03-01" });
            Slots.Params.Add(new AiProviderParam { Field = "Deadline", Op = "=", Value = "2027-03-05" });
            T = Provider.Query(Slots, Ctx).Table;
            Assert.Equal(Monday.AddDays(2), (DateTime)Assert.Single(T.Rows.Cast<DataRow>())["Finish"]);
            Assert.Equal(new[] { "cy" }, T.Rows.Cast<DataRow>().Select(r => r["UserName"].ToString()));
        }

        // A what-if that adds a 16 h task for ann (the AI's schedule check) leaves bob's week as it is.
        [Fact]
        public void WhatIfNewTaskCountsOnlyForItsAssignee()
        {
            RaOptions WhatIf = new RaOptions { TaskDates = new Dictionary<string, RaTaskDates>
            {
                { Guid.NewGuid().ToString(), new RaTaskDates { IsNew = true, Name = "Paint", Hours = 16, AssigneeIds = new List<string> { UserIds["ann"] }, Start = Monday.AddHours(8), Finish = Monday.AddDays(4).AddHours(17) } }
            } };
            Func<string, double> Week1 = sName => new RaData(Db.Gv).GetUserPeriods(UserIds[sName], Monday, Monday.AddDays(7), RaData.TIMEPERIOD.WEEK, false, null, WhatIf).Rows
                .Single(r => r.UserId == UserIds[sName]).AllocatedHours;
            Assert.Equal(24.0, Week1("bob"), 2);
            Assert.Equal(36.0, Week1("ann"), 2);
        }

        // ra's save pass (QueryAndWriteResultsThread): bob's days of week 1 are stored, and a second
        // pass finds each day's row (ResAllocationSet.QueryByValues) and updates it.
        [Fact]
        public void SavedAllocationsAreUpdatedNotDuplicated()
        {
            RaData Ra = new RaData(Db.Gv)
            {
                nShowUsers = RaData.SHOWUSERS.USERLIST, sSelectedUserId = UserIds["bob"], SelectedProjectIds = new System.Collections.ArrayList(),
                QueryStart = Monday, QueryEnd = Monday.AddDays(7), nTimePeriod = RaData.TIMEPERIOD.DAY, nViewType = RaData.VIEWTYPE.RESALLOCBAR,
            };
            Ra.Query();
            Ra.WriteQueryResultsToDb();
            Ra.WriteQueryResultsToDb();
            ResAllocationSet Saved = new ResAllocationSet(Db.Gv);
            Assert.Equal(1, Saved.QueryByValues(Monday.AddDays(2), Monday.AddDays(3), UserIds["bob"], "", 0));
            Assert.Equal(8.0, Convert.ToDouble(Saved.Tables["ResAllocation"].Rows[0]["NominalValue"]));
        }
    }
    // ra.exe's chart: a bar double-clicked opens the Project Tasks dialog (EditProjectTasksForm), a task
    // double-clicked there opens its editor; the Duration edited there shows in the chart when the dialog closes.
    public class RaChartTests : IDisposable
    {
        readonly TestDatabase Db = new TestDatabase();

        public void Dispose() { Db.Dispose(); }

        [Fact]
        public void TaskEditedFromTheProjectTasksDialogRebuildsTheChart()
        {
            // ann's 20 h "Design" from next Monday, within the chart's first month
            RaDataTests.Seed(Db.Gv, DateTime.Today.AddDays(7 - ((int)DateTime.Today.DayOfWeek + 6) % 7));
            Type Program = typeof(ra.Form1).Assembly.GetType("ra.Program");
            Program.GetField("GlobalVars").SetValue(null, Db.Gv);
            ((DatabaseConnection)Program.GetField("DatabaseConnection").GetValue(null)).sSQLConnect = Db.Gv.sSQLConnect;
            using (ra.Form1 Ra = new ra.Form1())
            using (Timer Answerer = new Timer { Interval = 200 })
            {
                var Chart = (System.Windows.Forms.DataVisualization.Charting.Chart)typeof(ra.Form1).GetField("Chart1", Flags).GetValue(Ra);
                Func<double> Hours = () => Chart.DataSource == null ? 0 : ((DataTable)Chart.DataSource).Rows.Cast<DataRow>().Sum(r => Globals.StringToDouble(r[Chart.Series[0].YValueMembers].ToString()));
                Ra.Show();	// Form1_Shown sets up the controls and starts the first rebuild
                for (DateTime Until = DateTime.Now.AddSeconds(30); Hours() == 0 && DateTime.Now < Until; ) Application.DoEvents();
                Assert.Equal(20.0, Hours());
                Chart.Refresh();
                System.Drawing.Point Bar = Enumerable.Range(0, Chart.Width * Chart.Height / 9).Select(n => new System.Drawing.Point(n * 3 % Chart.Width, n * 3 / Chart.Width * 3))
                    .First(p => Chart.HitTest(p.X, p.Y, true).PointIndex >= 0 && Chart.Series[0].Points[Chart.HitTest(p.X, p.Y, true).PointIndex].Tag is System.Collections.ArrayList);

                bool bEdited = false;
                Answerer.Tick += (s, e) =>
                {
                    Form Dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                    if (Dialog is ra.EditProjectTasksForm && !bEdited)
                    {
                        bEdited = true;
                        // run from the dialog's message loop, not inside this tick (a busy timer does not tick again)
                        Dialog.BeginInvoke((Action)(() => typeof(ra.EditProjectTasksForm).GetMethod("DataGridView1_CellDoubleClick", Flags).Invoke(Dialog, new object[] { null, new DataGridViewCellEventArgs(0, 0) })));
                    }
                    else if (Dialog is ra.EditProjectTasksForm)
                        Dialog.Close();
                    else if (Dialog is st.FormRecordSetEditor)
                    {
                        // what the grid's edit box does with the typed text
                        PropertyGrid Grid = Dialog.Controls.OfType<PropertyGrid>().First();
                        GridItem Root = Grid.SelectedGridItem;
                        while (Root.Parent != null) Root = Root.Parent;
                        GridItem Duration = Root.GridItems.Cast<GridItem>().SelectMany(c => c.GridItems.Cast<GridItem>()).First(g => g.Label == "Duration");
                        Duration.GetType().GetMethod("SetValue", new[] { typeof(object), typeof(string).MakeByRefType() }).Invoke(Duration, new object[] { "40", null });
                        ((Form)Dialog).AcceptButton.PerformClick();
                    }
                };
                Answerer.Start();
                typeof(ra.Form1).GetMethod("Chart1_MouseDoubleClick", Flags).Invoke(Ra, new object[] { Chart, new MouseEventArgs(MouseButtons.Left, 2, Bar.X, Bar.Y, 0) });
                Assert.True(bEdited);
                Assert.Equal(40.0, Hours());
            }
        }

        // The folder list button lists the projects under their folders; a folder picked there selects its projects.
        [Fact]
        public void FolderListButtonListsTheProjectsByFolder()
        {
            RaDataTests.Seed(Db.Gv, RaDataTests.Monday);
            ProjectSet Shed = new ProjectSet(Db.Gv);
            string sShedId = Shed.QueryByNameOrCode("Shed");
            Shed.SetValue("Folder", "Garden");
            Shed.Update();
            Type Program = typeof(ra.Form1).Assembly.GetType("ra.Program");
            Program.GetField("GlobalVars").SetValue(null, Db.Gv);
            using (ra.Form1 Ra = new ra.Form1())
            {
                typeof(ra.Form1).GetMethod("FolderListButton_Click", Flags).Invoke(Ra, new object[] { null, EventArgs.Empty });
                ComboBox Projects = (ComboBox)typeof(ra.Form1).GetField("ProjectComboBox", Flags).GetValue(Ra);
                string[] Values = Projects.Items.Cast<TreeListItem>().Select(i => (string)i.Value).ToArray();
                typeof(ra.Form1).GetMethod("ProjectListButton_Click", Flags).Invoke(Ra, new object[] { null, EventArgs.Empty });
                Assert.Equal(new[] { "All projects", "FOLD:Garden", sShedId }, Values);

                typeof(ra.Form1).GetField("bSettingControls", Flags).SetValue(Ra, true);
                Projects.Items.Add(new TreeListItem("Garden", "FOLD:Garden", null));
                Projects.SelectedIndex = Projects.Items.Count - 1;
                Assert.Equal(new object[] { sShedId }, ((System.Collections.ArrayList)typeof(ra.Form1).GetMethod("GetSelectedProjects", Flags).Invoke(Ra, null)).ToArray());
            }
        }

        const BindingFlags Flags = BindingFlags.NonPublic | BindingFlags.Instance;
    }
}
