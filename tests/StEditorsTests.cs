using System;
using System.Reflection;
using System.Windows.Forms;
using bcdata;
using cysafen;
using st;
using Xunit;

namespace Tests
{
    // st.exe's Scan Barcodes view (FormBarcodeScanView): scans typed into its input box, handled as
    // its 100 ms input timer hands them on (ProcessInputText), on a temp SQLite database.
    // Needs st.exe, so it is built once st compiles (and tests reference 010_st/st.csproj).
    public class StEditorsTests : IDisposable
    {
        private readonly TestDatabase Db = new TestDatabase();
        private readonly string sUserId;
        private readonly FormBarcodeScanView View;

        public StEditorsTests()
        {
            GlobalVars gv = Db.Gv;
            UserLogin Login = new UserLogin(gv) { sUsername = "ann" };
            Assert.True(new UserSet(gv).CheckUserLogin(ref Login, out string sLoginError), sLoginError);
            gv.UserLogin = Login;
            sUserId = Login.sUserId;
            UserSet Ann = new UserSet(gv);
            Ann.QueryById(sUserId);
            Ann.SetValue("Active", "1");
            Ann.SetValue("Login", "1");
            Ann.Update();
            gv.GlobalUserSet = null;
            // st.Program is internal: its GlobalVars is set through reflection
            typeof(FormBarcodeScanView).Assembly.GetType("st.Program").GetField("GlobalVars").SetValue(null, gv);

            View = new FormBarcodeScanView(null);
            // the view refocuses its input box with BeginInvoke, which needs a window handle
            IntPtr Handle = View.Handle;
        }

        public void Dispose()
        {
            View.Dispose();
            Db.Dispose();
        }

        private BcData Bc => (BcData)typeof(FormBarcodeScanView).GetField("BcData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(View);

        // Types the text, lets nSecondsIdle pass since the last keystroke, then runs one input tick.
        private void Type(string sText, double nSecondsIdle = 1)
        {
            ((TextBox)View.Controls.Find("InputTextBox", true)[0]).Text = sText;
            typeof(FormBarcodeScanView).GetField("LastInput", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(View, DateTime.Now.AddSeconds(-nSecondsIdle));
            typeof(FormBarcodeScanView).GetMethod("ProcessInputText", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(View, null);
        }

        [Fact]
        public void TypedBadgeProjectAndTaskStartATimer()
        {
            ProjectCreator Creator = new ProjectCreator(Db.Gv);
            Creator.CreateProjectMethod = ProjectCreator.CREATEMETHOD.NEW;
            Creator.sNewProjectName = "Shed";
            Creator.sProjectTaskNames = "Design\r\nBuild";
            Assert.True(Creator.CanCreateRecords(out string sError), sError);
            ProjectSet Project = new BaseDataSet(Db.Gv).GetProjectSet(Creator.CreateAllRecords(), true);
            Project.SetValue("Active", "1");
            Project.SetValue("CanLogTime", "1");
            Project.Update();

            Type("ann");
            Type("Shed");
            Type("Design");

            string sStatus = "";
            Assert.True(new TaskSet(Db.Gv).QueryTimingTask(sUserId, ref sStatus), Bc.StatusLabel_Text);
            Assert.Equal("", ((TextBox)View.Controls.Find("InputTextBox", true)[0]).Text);
        }

        [Fact]
        public void WithAutoAcceptOffAScanWaitsForEnter()
        {
            View.bAutoAcceptInput = false;
            Type("ann");
            Assert.Equal("", Bc.sUserId);
            Type("ann\r\n");
            Assert.Equal(sUserId, Bc.sUserId);
        }

        [Fact]
        public void IdleViewClearsTheScannedEmployee()
        {
            Type("ann");
            Assert.Equal(sUserId, Bc.sUserId);
            Type("", View.nAutoClearSecs + 1);
            Assert.Equal("", Bc.sUserId);
        }
    }
}
