using System;
using System.IO;
using bcdata;
using cysafen;
using Xunit;

namespace Tests
{
    // The barcode station's scan rules (bcdata.BcData) as bc.exe runs them: each scan goes through
    // ProcessScanBegin, then (with the prompts answered) ProcessScanEnd, on a SQLite database in a
    // temp folder whose tables DatabaseUpgrader creates. "ann" is the first login (the admin).
    public class BarcodeTests : IDisposable
    {
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "fnx-bc-" + Guid.NewGuid().ToString("N"));
        private readonly GlobalVars gv = new GlobalVars { sHistorySource = "Bc" };
        private readonly string sUserId;

        public BarcodeTests()
        {
            Directory.CreateDirectory(Dir);
            gv.sSQLConnect = "Data Source=" + Path.Combine(Dir, "FenmeNex.sqlite");
            gv.UserLogin = new UserLogin(gv);
            DatabaseUpgrader Upgrader = new DatabaseUpgrader(gv);
            for (int i = 0; i < Upgrader.GetNumColumns(); i++)
                Upgrader.ColumnExists(i, true, out string sError);

            UserLogin Login = new UserLogin(gv) { sUsername = "ann" };
            Assert.True(new UserSet(gv).CheckUserLogin(ref Login, out string sLoginError), sLoginError);
            gv.UserLogin = Login;
            sUserId = Login.sUserId;
            UserSet Ann = new UserSet(gv);
            Ann.QueryById(sUserId);
            Ann.SetValue("Active", "1");
            Ann.SetValue("Login", "1");
            Ann.Update();
            // the shared user list is read again with ann in it
            gv.GlobalUserSet = null;
        }

        public void Dispose()
        {
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }

        // One scan as bc.exe's Form1.ProcessScan runs it when no prompt is cancelled.
        private static void Scan(BcData Bc, string sText)
        {
            Bc.ProcessScanBegin(sText);
            Bc.ProcessScanEnd(sText);
        }

        // Project "Shed" with tasks "Design" and "Build", open for time logging.
        private string CreateProject()
        {
            ProjectCreator Creator = new ProjectCreator(gv);
            Creator.CreateProjectMethod = ProjectCreator.CREATEMETHOD.NEW;
            Creator.sNewProjectName = "Shed";
            Creator.sProjectTaskNames = "Design\r\nBuild";
            Assert.True(Creator.CanCreateRecords(out string sError), sError);
            string sProjectId = Creator.CreateAllRecords();
            ProjectSet Project = new BaseDataSet(gv).GetProjectSet(sProjectId, true);
            Project.SetValue("Active", "1");
            Project.SetValue("CanLogTime", "1");
            Project.Update();
            return sProjectId;
        }

        // A required scan on "Shed" asked before the timer starts, into the given field(s); ann
        // then scans Shed and begins the scan of task Design, which asks the one prompt.
        private BcData BeginScanWithRequiredScan(string sName, string sPrompt, string sFieldName)
        {
            BarcodeReqSet Req = new BarcodeReqSet(gv);
            Req.CreateRecord();
            Req.SetValue("Name", sName);
            Req.SetValue("Prompt", sPrompt);
            Req.SetValue("FieldName", sFieldName);
            Req.SetValue("ProjectID", CreateProject());
            Req.SetValue("ScanWhen", ((int)BarcodeReqScanWhenType.Before).ToString());
            Req.Update();

            BcData Bc = new BcData(gv);
            Scan(Bc, "ann");
            Scan(Bc, "Shed");
            Bc.ProcessScanBegin("Design");
            return Bc;
        }

        [Fact]
        public void BadgeProjectTaskStartsATimerAndStopEndsItsTimeLog()
        {
            string sProjectId = CreateProject();
            BcData Bc = new BcData(gv);
            Scan(Bc, "ann");
            Assert.Equal(sUserId, Bc.sUserId);
            Scan(Bc, "Shed");
            Assert.Equal(sProjectId, Bc.sProjectId);
            Scan(Bc, "Design");
            Assert.True(Bc.bTimerStarted, Bc.StatusLabel_Text);
            string sTimelogId = Bc.sTimelogId;

            TaskSet Running = new TaskSet(gv);
            Assert.Equal(1, Running.QueryById(sTimelogId));
            Assert.Equal(sProjectId, Running.GetValue("ProjectID"), ignoreCase: true);
            Assert.Equal(Bc.sTaskId, Running.GetValue("ProjectTaskID"), ignoreCase: true);
            Assert.True(string.IsNullOrEmpty(Running.GetValue("EndTime")));

            Scan(Bc, "stop");
            Assert.True(Bc.bTimerStopped, Bc.StatusLabel_Text);
            TaskSet Stopped = new TaskSet(gv);
            Stopped.QueryById(sTimelogId);
            Assert.False(string.IsNullOrEmpty(Stopped.GetValue("EndTime")));
            string sStatus = "";
            Assert.False(new TaskSet(gv).QueryTimingTask(sUserId, ref sStatus));
        }

        [Fact]
        public void CompositeScanStartsTheTimerOnItsTask()
        {
            string sProjectId = CreateProject();
            ProjectTaskSet Build = new ProjectTaskSet(gv);
            Assert.Equal(1, Build.QueryByNameOrId("Build", sProjectId, ""));
            BcData Bc = new BcData(gv);
            Scan(Bc, "USERNAME:ann PROJECT:Shed TASK:Build");
            Assert.True(Bc.bTimerStarted, Bc.StatusLabel_Text);

            TaskSet Running = new TaskSet(gv);
            Assert.Equal(1, Running.QueryById(Bc.sTimelogId));
            Assert.Equal(sProjectId, Running.GetValue("ProjectID"), ignoreCase: true);
            Assert.Equal(Build.GetValue("GUID"), Running.GetValue("ProjectTaskID"), ignoreCase: true);
        }

        [Fact]
        public void TaskChooserListsTheScannedProjectsTasksAsAClickableTree()
        {
            CreateProject();
            BcData Bc = new BcData(gv);
            Scan(Bc, "ann");
            Scan(Bc, "Shed");
            string sHtml = Bc.GetTapToStartItemsAsMiniHtmlTreeView(typeof(ProjectTaskSet).ToString(), "", "", "", "", "", "OnPick", "", out string sError);
            Assert.True(string.IsNullOrEmpty(sError), sError);
            Assert.StartsWith("<ul", sHtml);
            Assert.Contains(">Design</span>", sHtml);
            Assert.Contains(">Build</span>", sHtml);
            Assert.Contains("onclick=\"OnPick(", sHtml);
        }

        [Fact]
        public void InventoryItemScanTakesOneOutOfStock()
        {
            InventorySet Item = new InventorySet(gv);
            Item.CreateRecord();
            Item.SetValue("Name", "Widget");
            Item.SetValue("QtyInStock", "10");
            Item.Update();
            string sItemId = Item.GetGUID();

            BcData Bc = new BcData(gv);
            Scan(Bc, "ann");
            Scan(Bc, "Widget");

            // a new item makes an expense by default (CreateNewExpense)
            Assert.Equal("Widget subtracted from inventory, Expense added", Bc.StatusLabel_Text);
            InventorySet Read = new InventorySet(gv);
            Read.QueryById(sItemId);
            Assert.Equal(9, cysafen.Globals.StringToDouble(Read.GetValue("QtyInStock")));
        }

        [Fact]
        public void InventoryScanWithAddPrefixPutsItsAmountIntoStock()
        {
            InventorySet Item = new InventorySet(gv);
            Item.CreateRecord();
            Item.SetValue("Name", "Widget");
            Item.SetValue("QtyInStock", "10");
            Item.Update();
            string sItemId = Item.GetGUID();

            BcData Bc = new BcData(gv);
            Scan(Bc, "ann");
            Scan(Bc, "ADD-3-Widget");

            InventorySet Read = new InventorySet(gv);
            Read.QueryById(sItemId);
            Assert.Equal(13, cysafen.Globals.StringToDouble(Read.GetValue("QtyInStock")));
        }

        [Fact]
        public void ToolScanChecksOutThenChecksIn()
        {
            ToolControlSet Tool = new ToolControlSet(gv);
            Tool.CreateRecord();
            Tool.SetValue("Name", "Hammer");
            Tool.Update();
            string sToolId = Tool.GetGUID();

            BcData Bc = new BcData(gv);
            Scan(Bc, "ann");
            Scan(Bc, "checkout Hammer");
            Assert.True(new ToolControlSet(gv).IsCheckedOut(sToolId), Bc.StatusLabel_Text);
            Scan(Bc, "checkin Hammer");
            Assert.False(new ToolControlSet(gv).IsCheckedOut(sToolId), Bc.StatusLabel_Text);
        }

        [Fact]
        public void ToolScanBeforeTheBadgeAsksForTheEmployeeFirst()
        {
            BcData Bc = new BcData(gv);
            Scan(Bc, "checkout Hammer");
            Assert.Equal("Please scan username first", Bc.StatusLabel_Text);
            Assert.False(Bc.bUnrecognizedScan);
        }

        [Fact]
        public void InventorySubtractPromptsTakeTheQuantityOutWhenTheKindComesBackAsLong()
        {
            InventorySet Item = new InventorySet(gv);
            Item.CreateRecord();
            Item.SetValue("Name", "Widget");
            Item.SetValue("QtyInStock", "10");
            Item.Update();
            string sItemId = Item.GetGUID();

            BcData Bc = new BcData(gv);
            Scan(Bc, "ann");
            Bc.ProcessScanBegin("INV-SUB");
            Assert.Equal(2, Bc.Prompts.Count);
            string[] Answers = { "Widget", "3" };
            for (int i = 0; i < 2; i++)
            {
                Prompt Answer = (Prompt)Bc.Prompts[i];
                // the web app's barcode page hands the prompts back through JSON, where the kind is a long
                Answer.UserObject2 = Convert.ToInt64(Answer.UserObject2);
                Answer.sValue = Answers[i];
                Answer.bValueEntered = true;
            }
            Bc.ProcessScanEnd("INV-SUB");

            InventorySet Read = new InventorySet(gv);
            Read.QueryById(sItemId);
            Assert.Equal(7, cysafen.Globals.StringToDouble(Read.GetValue("QtyInStock")));
        }

        [Fact]
        public void UnknownCodeIsReportedAsUnrecognized()
        {
            BcData Bc = new BcData(gv);
            Scan(Bc, "ann");
            Scan(Bc, "XQ-4711");
            Assert.True(Bc.bUnrecognizedScan);
            Assert.Equal("XQ-4711", Bc.sUnrecognizedScan);
            Assert.False(Bc.bTimerStarted);
        }

        [Fact]
        public void RenamedMacroKeepsItsNewName()
        {
            BarcodeMacroSet Macro = new BarcodeMacroSet(gv);
            string sMacroId = Macro.CreateRecord();
            Macro.SetValue("Scan", "Start day");
            Macro.SetValue("Macro", "ann\r\nShed");
            Macro.Update();
            Macro.RenameAndUpdate("Morning");
            BarcodeMacroSet Read = new BarcodeMacroSet(gv);
            Assert.Equal(1, Read.QueryById(sMacroId));
            Assert.Equal("Morning", Read.GetName());
        }

        [Fact]
        public void RequiredScanIsPromptedBeforeTheTimerStartsAndLandsInTheTimeLog()
        {
            BcData Bc = BeginScanWithRequiredScan("Serial number", "Scan the serial number", "Text 1");
            Assert.Single(Bc.Prompts);
            Prompt Serial = (Prompt)Bc.Prompts[0];
            Assert.Equal("Serial number", Serial.sTitle);
            // bc.exe's FormRequiredScan takes the answer
            Serial.sValue = "SN-42";
            Serial.bValueEntered = true;
            Bc.ProcessScanEnd("Design");

            Assert.True(Bc.bTimerStarted, Bc.StatusLabel_Text);
            TaskSet Timelog = new TaskSet(gv);
            Timelog.QueryById(Bc.sTimelogId);
            Assert.Equal("SN-42", Timelog.GetValue("UserText1"));
        }

        [Fact]
        public void RequiredScanOfTwoFieldsRecordsEachFieldsOwnValue()
        {
            BcData Bc = BeginScanWithRequiredScan("Serial and lot", "Scan the serial and lot", "Text 1~Text 2");
            Prompt Serial = (Prompt)Assert.Single(Bc.Prompts);
            Serial.sValue = "SN-42~LOT-7";
            Serial.bValueEntered = true;
            Bc.ProcessScanEnd("Design");

            TaskSet Timelog = new TaskSet(gv);
            Timelog.QueryById(Bc.sTimelogId);
            Assert.Equal("SN-42", Timelog.GetValue("UserText1"));
            Assert.Equal("LOT-7", Timelog.GetValue("UserText2"));
            Assert.Equal("UserText1,UserText2", Timelog.GetValue("RequiredScanFields"));
            Assert.Equal("SN-42,LOT-7", Timelog.GetValue("RequiredScanValues"));
        }

        [Fact]
        public void ScannableTaskListHasTheOpenTasksNotTheCompletedOnes()
        {
            string sProjectId = CreateProject();
            ProjectTaskSet Build = new ProjectTaskSet(gv);
            Build.QueryByNameOrId("Build", sProjectId, "");
            Build.SetValue("Completed", "1");
            Build.Update();
            string sHtml = new BcData(gv).GetRecordItemsAsMiniHtmlTreeView(typeof(ProjectTaskSet).ToString(), "ProjectTasks", "OnPick", "", out string sError);
            Assert.Contains(">Design</span>", sHtml);
            Assert.DoesNotContain(">Build</span>", sHtml);
        }
    }
}
