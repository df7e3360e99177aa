using System;
using System.Data;
using System.Linq;
using cysafen;
using wipdata;
using Xunit;

namespace Tests
{
    // The work-in-progress grid (wipdata) over two projects: ann's timer running on "Shed" for
    // 90 minutes, bob's 2-hour log on "Barn".
    public class WipDataTests : IDisposable
    {
        readonly TestDatabase Db = new TestDatabase();
        internal static string ShedId, BarnId;

        public WipDataTests() { Seed(Db.Gv); }

        public void Dispose() { Db.Dispose(); }

        static string NewProject(GlobalVars gv, string sName)
        {
            ProjectCreator C = new ProjectCreator(gv);
            C.CreateProjectMethod = ProjectCreator.CREATEMETHOD.NEW;
            C.sNewProjectName = sName;
            C.sProjectTaskNames = "Design\r\nBuild";
            return C.CreateAllRecords();
        }

        static void Log(GlobalVars gv, string sUserId, string sProjectId, double dHoursAgo, bool bStop)
        {
            string sId = "";
            Assert.True(new TaskSet(gv).StartTimerByValues(sUserId, sProjectId, "", "", "", ref sId, 0));
            TaskSet Log = new TaskSet(gv);
            Log.QueryById(sId);
            Log.SetValue("StartTime", DateTime.Now.AddHours(-dHoursAgo).ToString());
            Log.Update();
            if (!bStop) return;
            new TaskSet(gv).StopTimerByUser(sUserId, false, false, ref sId);
            // a stopped log: dHoursAgo long from midnight, so that it is today's whatever the hour now
            Log.QueryById(sId);
            Log.SetValue("StartTime", DateTime.Today.ToString());
            Log.SetValue("EndTime", DateTime.Today.AddHours(dHoursAgo).ToString());
            Log.SetValue("Duration", (dHoursAgo * 3600).ToString());
            Log.Update();
        }

        internal static void Seed(GlobalVars gv)
        {
            UserLogin Login = new UserLogin(gv) { sUsername = "ann" };
            Assert.True(new UserSet(gv).CheckUserLogin(ref Login, out string sError), sError);
            gv.UserLogin = Login;
            BaseDataSet Bob = new UserSet(gv).CreateNewUser("bob", new UserSet(gv).QueryTopLevelGroup(), false);
            Bob.SetValue("Active", "1");
            Bob.Update();
            gv.GlobalUserSet = null;
            ShedId = NewProject(gv, "Shed");
            BarnId = NewProject(gv, "Barn");
            Log(gv, Login.sUserId, ShedId, 1.5, false);
            Log(gv, Bob.GetGUID(), BarnId, 2, true);
        }

        static DataTable Grid(GlobalVars gv, WipData.WIP_GROUP nGroup, string sProjectsFilter = null)
        {
            WipGridDisplayOptions Options = new WipGridDisplayOptions(gv) { nWipGroup = (int)nGroup };
            if (sProjectsFilter != null) Options.SetFilterValue("Projects", sProjectsFilter);
            WipData Wip = new WipData(gv);
            Wip.PrepDatabase();
            DataTable T = Wip.BuildGridDataTable(Options, out string sSql);
            return T;
        }

        static string Hours(DataTable T, string sName, string sColumn) { return T.Select("Name = '" + sName + "'")[0][sColumn].ToString(); }

        [Fact]
        public void EachGroupShowsItsRowsAndHoursAndAFilterNarrowsThem()
        {
            DataTable Projects = Grid(Db.Gv, WipData.WIP_GROUP.WIP_GROUP_PROJ);
            Assert.Equal(2, Projects.Rows.Count);
            Assert.Equal("1.50", Hours(Projects, "Shed", WipData.COLM_HOURS));
            Assert.Equal("Yes", Hours(Projects, "Shed", WipData.COLM_TIMER));
            Assert.Equal("2.00", Hours(Projects, "Barn", WipData.COLM_HOURS));
            // employees: every user under the company group, with today's hours
            DataTable Employees = Grid(Db.Gv, WipData.WIP_GROUP.WIP_GROUP_EMPL);
            Assert.Equal(Math.Min(1.5, (DateTime.Now - DateTime.Today).TotalHours).ToString("F2"), Hours(Employees, "ann", WipData.COLM_TODY));
            Assert.Equal("2.00", Hours(Employees, "bob", WipData.COLM_TODY));
            // top jobs: most hours first
            DataTable Top = Grid(Db.Gv, WipData.WIP_GROUP.WIP_GROUP_TOPJ);
            Assert.Equal(new[] { "Barn", "Shed" }, Top.Rows.Cast<DataRow>().Select(r => r["Name"].ToString()));
            DataTable Shed = Grid(Db.Gv, WipData.WIP_GROUP.WIP_GROUP_PROJ, ShedId);
            Assert.Equal("Shed", Assert.Single(Shed.Rows.Cast<DataRow>())["Name"]);
        }

        [Fact]
        public void ATimerRunningSinceYesterdayCountsTodayFromMidnight()
        {
            TaskSet Timer = new TaskSet(Db.Gv);
            Assert.Equal(1, Timer.QueryAllRunningTimers());   // ann's on Shed, moved to 30 hours ago
            Timer.SetValue("StartTime", DateTime.Now.AddHours(-30).ToString());
            Timer.Update();
            double dToday = double.Parse(Hours(Grid(Db.Gv, WipData.WIP_GROUP.WIP_GROUP_EMPL), "ann", WipData.COLM_TODY));
            Assert.InRange(dToday, (DateTime.Now - DateTime.Today).TotalHours - 0.02, (DateTime.Now - DateTime.Today).TotalHours + 0.01);
        }

        [Fact]
        public void WithoutFiltersOrDefaultDatesEveryJobIsListed()
        {
            // ann sees every user, so no condition at all is left for the query
            WipGridDisplayOptions Options = new WipGridDisplayOptions(Db.Gv) { nWipGroup = (int)WipData.WIP_GROUP.WIP_GROUP_PROJ, bSupplyDefaultDatesWhenNone = false };
            WipData Wip = new WipData(Db.Gv);
            Wip.PrepDatabase();
            Assert.Equal(2, Wip.BuildGridDataTable(Options, out string sSql).Rows.Count);
        }
    }
}
