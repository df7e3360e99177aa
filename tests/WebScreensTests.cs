using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LlmServer;
using Xunit;

namespace Tests
{
    // One web host (FenmeNex_Web/host/start.sh over a new database, as WebTests) for the screens' tests, logged in as
    // the first user; each test makes its own records through the page's actions.
    public sealed class WebHost : IDisposable
    {
        public readonly string Temp = Path.Combine(Path.GetTempPath(), "fenmenex-webscreens-" + Guid.NewGuid().ToString("N"));
        public readonly string Base;
        public readonly int GoogleSignInPort = WebTests.FreePort();
        public readonly HttpClient Client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { Timeout = TimeSpan.FromSeconds(120) };
        readonly Process Host;

        public WebHost()
        {
            string sSite = Path.Combine(WebTests.RepoRoot(), "FenmeNex_Web");
            Assert.True(File.Exists(Path.Combine(sSite, "bin", "FenmeNex_Web.dll")), "build FenmeNex_Web/FenmeNex_Web.csproj first");
            Directory.CreateDirectory(Temp);
            File.WriteAllText(Path.Combine(Temp, "FenmeNex SQL.dsn"), "[ODBC]\nDRIVER=SQL Server\nSERVER=localhost\nDATABASE=WebScreens\nTrusted_Connection=Yes\n");
            // the site through a link in Temp: a new customer's folder goes beside the site (Temp/Customers), not into the repo
            Process.Start("ln", "-s \"" + sSite + "\" \"" + Path.Combine(Temp, "site") + "\"").WaitForExit();
            int nPort = WebTests.FreePort(), nFcgiPort = WebTests.FreePort();
            ProcessStartInfo Psi = new ProcessStartInfo("setsid", "bash \"" + Path.Combine(sSite, "host", "start.sh") + "\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            Psi.EnvironmentVariables["HOME"] = Temp;
            Psi.EnvironmentVariables["FENMENEX_DB_DIR"] = Path.Combine(Temp, "db");
            Psi.EnvironmentVariables["QBO_STANDIN_DIR"] = Path.Combine(Temp, "qbo");
            Psi.EnvironmentVariables["RUN"] = Path.Combine(Temp, "run");
            Psi.EnvironmentVariables["SITE"] = Path.Combine(Temp, "site");
            Psi.EnvironmentVariables["PORT"] = nPort.ToString();
            Psi.EnvironmentVariables["FCGI_PORT"] = nFcgiPort.ToString();
            Psi.EnvironmentVariables["FENMENEX_GOOGLE_SIGNIN_URL"] = "http://127.0.0.1:" + GoogleSignInPort + "/";
            Host = Process.Start(Psi);
            Base = "http://127.0.0.1:" + nPort + "/";

            string sPage = null;
            for (DateTime dtEnd = DateTime.Now.AddSeconds(120); sPage == null && DateTime.Now < dtEnd; )
            {
                try { sPage = Get(""); } catch (AggregateException) { Thread.Sleep(1000); }
            }
            Assert.NotNull(sPage);
            string sStep = Get("Home/AjaxNextValidateDatabaseColumn?RestartValidation=true");
            for (int i = 0; i < 500 && !sStep.Contains("\"Done\":true"); i++)
                sStep = Get("Home/AjaxNextValidateDatabaseColumn?RestartValidation=false");
            Assert.Contains("\"success\":true", Get("Home/AjaxValidateUser?sUsername=admin&sPassword=&sSaveUserLogin=true&sProgramStartup=true"));
        }

        public string Get(string sPath) { return Client.GetStringAsync(Base + sPath).Result; }

        public string Post(string sPath, params string[] NameValues)
        {
            var Form = new List<KeyValuePair<string, string>>();
            for (int i = 0; i + 1 < NameValues.Length; i += 2) Form.Add(new KeyValuePair<string, string>(NameValues[i], NameValues[i + 1]));
            return Client.PostAsync(Base + sPath, new FormUrlEncodedContent(Form)).Result.Content.ReadAsStringAsync().Result;
        }

        public static string Q(string s) { return Uri.EscapeDataString(s ?? ""); }

        // A project with tasks Design and Build, made by the project assistant; its id.
        public string NewProject(string sName)
        {
            Get("Home/AjaxGetProjectCreatorObject");
            string sJson = "{\"ProjectCreator\":{\"CreateProjectMethod\":1,\"sNewProjectName\":\"" + sName + "\",\"sProjectTaskNames\":\"Design\\r\\nBuild\","
                + "\"sDuplicateFromProjectId\":\"\",\"sExistingProjectId\":\"\",\"CreateClientMethod\":2,\"sExistingClientId\":\"\",\"sNewClientName\":\"\",\"bBillable\":false}}";
            string sResult = Post("Home/AjaxProjectAssistantFinish", "ProjectCreatorJsonString", sJson);
            string sId = Regex.Match(sResult, "\"ProjectsQuery\":\"([^\"]+)\"").Groups[1].Value;
            Assert.True(sId != "", sResult);
            return sId;
        }

        // The rows (data-id, text) of a content's grid as the page gets it.
        public Dictionary<string, string> Rows(string sContentType, string sFilterJson)
        {
            string sHtml = Get("Home/AjaxGetPartialViewByContentType?ContentType=" + sContentType + "&FilterJsonString=" + Q(sFilterJson));
            var Rows = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(sHtml, "<tr[^>]*data-id=\"([^\"]+)\"[^>]*>(.*?)</tr>", RegexOptions.Singleline))
                Rows[m.Groups[1].Value] = Regex.Replace(Regex.Replace(m.Groups[2].Value, "<script.*?</script>", "", RegexOptions.Singleline), "<[^>]+>", " ");
            return Rows;
        }

        public string RowId(string sContentType, string sFilterJson, string sText)
        {
            foreach (var Row in Rows(sContentType, sFilterJson))
                if (Regex.IsMatch(Row.Value, "(^|\\s)" + Regex.Escape(sText) + "(\\s|$)")) return Row.Key;
            return null;
        }

        public string SetProperty(string sContentType, string sTable, string sRecordId, string sPropertyId, string sValue)
        {
            return Post("Home/AjaxSetContentPropertyValue?NewValue=" + Q(sValue) + "&PropertyName=&PropertyId=" + Q(sPropertyId) + "&ContentType=" + sContentType
                + "&TableName=" + sTable + "&RecordId=" + sRecordId + "&FilterJsonString=%7B%7D");
        }

        // One barcode scan as the scan screen sends it: begin, then end with what begin gave back.
        public string Scan(string sText)
        {
            string sBegin = Get("Home/AjaxProcessBarcodeScanBegin?BarcodeText=" + Q(sText));
            string sBcData = Newtonsoft.Json.Linq.JObject.Parse(sBegin)["BcDataJsonString"].ToString();
            string sEnd = Post("Home/AjaxProcessBarcodeScanEnd", "BcDataJsonString", sBcData);
            return Newtonsoft.Json.Linq.JObject.Parse(Newtonsoft.Json.Linq.JObject.Parse(sEnd)["BcDataJsonString"].ToString())["StatusLabel_Text"].ToString();
        }

        // A new record of a table, as the grid's New makes it; its id.
        public string NewRecord(string sContentType, string sTable)
        {
            return Regex.Match(Get("Home/AjaxCreateNewDatabaseRecord?ContentType=" + sContentType + "&ObjectTable=" + sTable + "&FilterJsonString=%7B%7D"), "\"recordid\":\"([^\"]+)\"").Groups[1].Value;
        }

        // A property editor's panel (Views/PropertyEditors) as the property grid loads it.
        public string Editor(string sPropertyType, string sPropertyId, string sDataType, string sTable, string sRecordId)
        {
            return Get("Home/AjaxGetPropertyEditorPartialView?PropertyType=" + sPropertyType + "&PropertyId=" + Q(sPropertyId) + "&PropertyValue=&SelectedDataType=" + sDataType
                + "&SelectedTable=" + Q(sTable) + "&SelectedRecordId=" + sRecordId + "&DisplayText=");
        }

        // A file posted as the editors post one (the file, then the named fields).
        public string PostFile(string sAction, string sFileName, byte[] Bytes, params string[] NameValues)
        {
            var Form = new MultipartFormDataContent();
            Form.Add(new ByteArrayContent(Bytes), "file", sFileName);
            for (int i = 0; i + 1 < NameValues.Length; i += 2) Form.Add(new StringContent(NameValues[i + 1]), NameValues[i]);
            return Client.PostAsync(Base + sAction, Form).Result.Content.ReadAsStringAsync().Result;
        }

        // A stock report (as the session keeps it, unsaved) with a new image object: { report, object }.
        public string[] NewReportImage()
        {
            string sReport = Regex.Match(Get("Home/AjaxGetReportFolders"), "OpenReportByPathname\\\\\":\\\\\"([^\\\\]+\\.rpx)").Groups[1].Value;
            string sObject = Regex.Match(Get("Home/AjaxInsertNewContentRecordByValue?ContentType=REPORTVIEW&TableName=" + Q(sReport) + "&RecordSystemType=rptdata.RptGraphicImage&RecordValue=&XPosInches=1&YPosInches=1&FilterJsonString=%7B%7D"),
                "\"reportobject_recordid\":\"([^\"]+)\"").Groups[1].Value;
            Assert.True(sObject != "", sReport);
            return new[] { sReport, sObject };
        }

        // The admin's chat model (Llama 3.3 of the default Ollama provider, pointed at the LLM stand-in at sBaseUrl); its id.
        public string ChatModel(string sBaseUrl)
        {
            // the default providers and models, from an AI provider's menu
            if (RowId("AIGRID", "{}", "Ollama") == null)
            {
                string sFirst = Regex.Match(Get("Home/AjaxCreateNewDatabaseRecord?ContentType=AIGRID&ObjectTable=AiProviders&FilterJsonString=%7B%7D"), "\"recordid\":\"([^\"]+)\"").Groups[1].Value;
                string sCmd = "{\"JSMenuCmd\":{\"text\":\"Add Default AI Providers and Models\",\"TargetRecordset\":{\"tablename\":\"AiProviders\",\"recordid\":\"" + sFirst + "\"},"
                    + "\"Prompt\":{\"bValueEntered\":true}},\"SelectedDbTableCsvIds\":\"AiProviders\",\"SelectedDbRecordCsvIds\":\"" + sFirst + "\"}";
                Assert.Contains("\"success\":true", Client.PostAsync(Base + "Home/AjaxExecuteMenuCmd", new StringContent(sCmd, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result);
            }
            string sOllama = RowId("AIGRID", "{}", "Ollama");
            Assert.Contains("\"Success\":true", SetProperty("AIGRID", "AiProviders", sOllama, "BaseUrl", sBaseUrl));

            // the user's provider and model, as the users' property grid sets them
            string sUser = RowId("USERSGRID", "{}", "admin");
            SetProperty("USERSGRID", "Users", sUser, "AiProvider_Property", sOllama);
            string sGrid = Get("Home/AjaxGetPropertyGridPartialView?PropertyType=cysafen.BaseDataSet&ContentType=USERSGRID&SelectedDataType=cysafen.BaseDataSet&SelectedTable=Users&SelectedRecordId=" + sUser + "&FilterJsonString=%7B%7D");
            string sModel = Regex.Match(sGrid, "<option value =\"([^\"]+)\"[^>]*>Llama 3\\.3<").Groups[1].Value;
            SetProperty("USERSGRID", "Users", sUser, "AiModel_Property", sModel);
            return sModel;
        }

        public void Dispose()
        {
            Process.Start("kill", "-TERM -- -" + Host.Id).WaitForExit();
            Host.WaitForExit(10000);
            try { Directory.Delete(Temp, true); } catch (IOException) { }
        }
    }

    public class WebScreensTests : IClassFixture<WebHost>
    {
        readonly WebHost W;
        public WebScreensTests(WebHost Host) { W = Host; }

        [Fact]
        public void NewDatabaseLoginMeetsTheLicenceCheckAndAMadeUpCodeIsRefused()
        {
            // after login the page asks for the licence check: a new database has no licence code, so it may not proceed
            var Check = Newtonsoft.Json.Linq.JObject.Parse(W.Get("Home/AjaxCheckUserLicenses?NumChecks=0"));
            Assert.False((bool)Check["IsMayProceed"]);
            Assert.StartsWith("You don't seem to have enough licenses.", (string)Check["LicenseCheckMssg"]);
            // New on User Licenses: the server's prompt, then the code typed in, which the licence server stand-in refuses
            string sArgs = "ContentType=LICENSESGRID&SelectedDataType=cysafen.LicenseSet&SelectedTableId=Licenses&FilterJsonString=%7B%7D&SettingsJsonString=";
            Assert.Contains("\"sPromptText\":\"Add License Code\"", W.Get("Home/AjaxCreateNewContentRecord?" + sArgs));
            Assert.Contains("\"messageTitle\":\"Invalid Code\"", W.Get("Home/AjaxCreateNewContentRecordWithPromptValue?" + sArgs + "&PromptValue=MADE-UP-CODE-1234"));
            Assert.False((bool)Newtonsoft.Json.Linq.JObject.Parse(W.Get("Home/AjaxCheckUserLicenses?NumChecks=0"))["IsMayProceed"]);
        }

        [Fact]
        public void ProjectsGridFilterTreeChoiceShowsOnlyMatchingProjects()
        {
            string sOn = W.NewProject("Orchard"), sOff = W.NewProject("Quarry");
            Assert.Contains("\"Success\":true", W.SetProperty("PROJECTSGRID", "Projects", sOff, "Active_Property", "False"));
            // the filter tree offers Active / Inactive; checking one sends {"Active": ["..."]}
            Assert.Contains("data-key=\"Active\" value=\"Inactive\"", W.Get("Home/AjaxGetFilterTreePartialView?ContentType=PROJECTSGRID"));
            var Active = W.Rows("PROJECTSGRID", "{\"Active\":[\"Active\"]}");
            Assert.True(Active.ContainsKey(sOn) && !Active.ContainsKey(sOff));
            var Inactive = W.Rows("PROJECTSGRID", "{\"Active\":[\"Inactive\"]}");
            Assert.True(Inactive.ContainsKey(sOff) && !Inactive.ContainsKey(sOn));
        }

        [Fact]
        public void BarcodeScanPairStartsThenStopsTheUsersTimer()
        {
            W.NewProject("Kiln");
            W.Scan("admin");
            W.Scan("Kiln");
            Assert.StartsWith("Started", W.Scan("Design"));
            string sStatus = W.Get("Home/AjaxCheckTimerStatusForLoggedInUser");
            Assert.Contains("A timer is running for admin", sStatus);
            Assert.Contains("Kiln", sStatus);
            Assert.Contains("Timer stopped", W.Scan("stop"));
            Assert.Contains("A timer is not running", W.Get("Home/AjaxCheckTimerStatusForLoggedInUser"));
        }

        // Scan Barcodes' "Start timer on the selected record": the timer starts now, not at 08:00 of today
        [Fact]
        public void TimerStartedOnTheSelectedRecordStartsNow()
        {
            string sProject = W.NewProject("Lathe");
            string sStart = W.Get("Home/AjaxCheckStartTimerForLoggedInUser?ContentType=PROJTASKGRID&SelectedDataType=cysafen.BaseDataSet&SelectedTableId=Projects&SelectedRecordId=" + sProject + "&FilterJsonString=%7B%7D&StopRunningTimer=true");
            W.Get("Home/AjaxCheckStopTimerForLoggedInUser");
            DateTime dtStart = DateTime.Parse(((string)Newtonsoft.Json.Linq.JObject.Parse(sStart)["body"]).Split('\n')[1].Trim());
            Assert.True(Math.Abs((dtStart - DateTime.Now).TotalMinutes) < 3, sStart);
        }

        [Fact]
        public void TimesheetSubmitSendsTheWeekForApproval()
        {
            Assert.Contains("\"success\":true", W.Get("Home/AjaxSetupSubmitTimesheet?FilterJsonString=%7B%7D&SettingsJsonString="));
            Assert.Contains("Your timesheet was submitted for approval!", W.Get("Home/AjaxFinishSubmitTimesheet?FilterJsonString=%7B%7D&SettingsJsonString="));
        }

        [Fact]
        public void TaskLinkMakesTheOtherTaskAPredecessor()
        {
            string sProject = W.NewProject("Bridge");
            string sFilter = "{\"Projects\":[\"" + sProject + "\"]}";
            string sDesign = W.RowId("PROJTASKGRID", sFilter, "Design"), sBuild = W.RowId("PROJTASKGRID", sFilter, "Build");
            Assert.NotNull(sDesign);
            Assert.Contains(sDesign, W.Get("Home/AjaxGetProjectTaskLinkMenuItems?PredecessorSection=true&ProjectTaskId=" + sBuild));
            Assert.Contains("\"success\":true", W.Get("Home/AjaxAddProjectTaskLink?PredecessorSection=true&ProjectTaskId=" + sBuild + "&AddProjectTaskId=" + sDesign));
            string sDetails = W.Get("Home/AjaxProjectTaskLinkDetailsPartialView?ProjectTaskId=" + sBuild);
            string sPredecessors = sDetails.Substring(sDetails.IndexOf("Predecessors"), sDetails.IndexOf("Successors") - sDetails.IndexOf("Predecessors"));
            Assert.Contains("Design", sPredecessors);
        }

        // the Gantt header's Auto schedule (the active projects): a successor starting before its predecessor ends is moved after it
        [Fact]
        public void AutoScheduleMovesASuccessorAfterItsPredecessor()
        {
            string sProject = W.NewProject("Culvert"), sFilter = "{\"Projects\":[\"" + sProject + "\"]}";
            string sDesign = W.RowId("PROJTASKGRID", sFilter, "Design"), sBuild = W.RowId("PROJTASKGRID", sFilter, "Build");
            W.SetProperty("PROJTASKGRID", "ProjectTasks", sDesign, "StartDate_Property", "2026-03-02T08:00:00");
            W.Get("Home/AjaxAddProjectTaskLink?PredecessorSection=true&ProjectTaskId=" + sBuild + "&AddProjectTaskId=" + sDesign);
            W.SetProperty("PROJTASKGRID", "ProjectTasks", sBuild, "StartDate_Property", "2026-03-02T10:00:00");
            Func<string, string> Start = sId => W.Get("Home/AjaxGetContentPropertyValue?ContentType=PROJTASKGRID&TableName=ProjectTasks&RecordId=" + sId + "&DbColumn=StartDate_Property");
            Assert.Contains("\"PropertyValue\":\"03/02/2026 10:00:00\"", Start(sBuild));
            Assert.Matches("Scheduled ([1-9]\\d*) of \\1 projects", W.Get("Home/AjaxGetAutoScheduleStatus?Restart=true&sAutoScheduleProjectTasksId="));
            Assert.Contains("\"PropertyValue\":\"03/03/2026 08:00:00\"", Start(sBuild));
        }

        [Fact]
        public void ReportRunListsTheTimeLogged()
        {
            W.NewProject("Foundry");
            W.Scan("admin");
            W.Scan("Foundry");
            W.Scan("Design");
            W.Scan("stop");
            string sFolders = W.Get("Home/AjaxGetReportFolders");
            string sPathname = Regex.Match(sFolders, "OpenReportByPathname\\\\\":\\\\\"([^\\\\]+List, by employee\\.rpx)").Groups[1].Value;
            Assert.True(sPathname != "", sFolders.Substring(0, Math.Min(300, sFolders.Length)));
            string sReport = W.Get("Home/AjaxGetPartialViewByContentType?ContentType=REPORTVIEW&FilterJsonString=%7B%7D&ValueString=" + WebHost.Q(sPathname));
            Assert.Contains("Time logs: list, by employee", sReport);
            Assert.Contains("admin, Foundry, Design", sReport);
        }

        [Fact]
        public void ReportSavedAsCustomReportIsRenamedThenDeleted()
        {
            string sStock = Regex.Match(W.Get("Home/AjaxGetReportFolders"), "OpenReportByPathname\\\\\":\\\\\"([^\\\\]+\\.rpx)").Groups[1].Value;
            string sSaved = W.Get("Home/AjaxSaveReport?SaveAs=true&NewTitle=Crew%20hours&Pathname=" + WebHost.Q(sStock));
            string sCustom = Regex.Match(sSaved, "\"Pathname\":\"([^\"]+)\"").Groups[1].Value;
            Assert.True(sCustom != "", sSaved);
            Assert.Contains("Crew hours", W.Get("Home/AjaxGetReportFolders"));
            Assert.DoesNotContain("Crew hours", W.Get("Home/AjaxGetPartialViewByContentType?ContentType=REPORTVIEW&FilterJsonString=%7B%7D&ValueString=" + WebHost.Q(sStock)));
            Assert.Contains("\"success\":true", W.Get("Home/AjaxRenameReport?GetPrompt=false&NewTitle=Hours%20by%20crew&Pathname=" + sCustom));
            string sFolders = W.Get("Home/AjaxGetReportFolders");
            Assert.Contains("Hours by crew", sFolders);
            Assert.DoesNotContain("Crew hours", sFolders);
            Assert.Contains("\"result\":true", W.Get("Home/AjaxGetReportRpxFile?Pathname=" + sCustom));
            Assert.Contains("\"success\":true", W.Get("Home/AjaxDeleteReport?Pathname=" + sCustom));
            Assert.DoesNotContain("Hours by crew", W.Get("Home/AjaxGetReportFolders"));
        }

        [Fact]
        public void ReportDesignEditsInsertsMovesAndResizesObjectsAndSaveAsKeepsThem()
        {
            // the designer's own session: edits stay in its copy of the report until saved
            using (var D = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { Timeout = TimeSpan.FromSeconds(120) })
            {
                Func<HttpClient, string, string> Get = (C, s) => C.GetStringAsync(W.Base + "Home/" + s).Result;
                Func<HttpClient, string, string> Post = (C, s) => C.PostAsync(W.Base + "Home/" + s, new StringContent("")).Result.Content.ReadAsStringAsync().Result;
                Func<HttpClient, string, string, string> Grid = (C, sReport, sId) => Get(C, "AjaxGetPropertyGridPartialView?PropertyType=rptdata.RptObject&ContentType=REPORTVIEW"
                    + "&SelectedDataType=rptdata.RptObject&SelectedTable=" + WebHost.Q(sReport) + "&SelectedRecordId=" + sId + "&FilterJsonString=%7B%7D");
                Func<string, string, string> Prop = (sGrid, sName) => Regex.Match(sGrid, "id=\"" + sName + "Id\" type =\"text\" value=\"([^\"]*)\"").Groups[1].Value;
                Assert.Contains("\"success\":true", Get(D, "AjaxValidateUser?sUsername=admin&sPassword=&sSaveUserLogin=true&sProgramStartup=true"));
                string sStock = Regex.Match(Get(D, "AjaxGetReportFolders"), "OpenReportByPathname\\\\\":\\\\\"([^\\\\]+\\.rpx)").Groups[1].Value, P = WebHost.Q(sStock);
                string sReport = Get(D, "AjaxGetPartialViewByContentType?ContentType=REPORTVIEW&FilterJsonString=%7B%7D&ValueString=" + P);
                Assert.Contains("class=\"reportdesign\"", sReport);
                string sDate = Regex.Match(sReport, "data-guid=\"([^\"]+)\"[^>]*><span[^>]*>Date</span>").Groups[1].Value;
                // a click shows the object's properties; its text and width are edited there (the grid's own TableName)
                string sGrid = Grid(D, sStock, sDate);
                Assert.Equal("Date", Prop(sGrid, "Text"));
                string sTable = Regex.Match(sGrid, "AjaxSetContentPropertyValueByElement\\(this, 'Text', 'Text', 'rptdata.RptObject', '([^']+)'").Groups[1].Value;
                foreach (var Edit in new[] { new[] { "Text", "When" }, new[] { "Width", "1.6" } })
                    Assert.Contains("\"Success\":true", Post(D, "AjaxSetContentPropertyValue?NewValue=" + Edit[1] + "&PropertyName=" + Edit[0] + "&PropertyId=" + Edit[0]
                        + "&ContentType=rptdata.RptObject&TableName=" + WebHost.Q(sTable) + "&RecordId=" + sDate + "&FilterJsonString=%7B%7D"));
                Assert.Contains(">When</span>", Get(D, "AjaxGetPartialViewByContentType?ContentType=REPORTVIEW&FilterJsonString=%7B%7D&ValueString=" + P));
                // its Style editor lists the report's styles (it gets the grid's escaped pathname too)
                Assert.Contains("'RptStyle'", Get(D, "AjaxGetPropertyEditorPartialView?PropertyType=rptdata.RptStylesProperty&PropertyId=Style&PropertyValue=&SelectedDataType=rptdata.DisplayObject"
                    + "&SelectedTable=" + WebHost.Q(sTable) + "&SelectedRecordId=" + sDate + "&DisplayText="));
                // right click: the object's menu; Nudge right runs through AjaxExecuteMenuCmd on the target report object
                var Menu = Newtonsoft.Json.Linq.JArray.Parse(Newtonsoft.Json.Linq.JObject.Parse(Get(D, "AjaxGetObjectContextMenu?ContentType=REPORTVIEW&DataType=rptdata.RptObject&TableName="
                    + P + "&RecordId=" + sDate + "&FilterJsonString=%7B%7D"))["ContextMenu"].ToString());
                var Nudge = Menu[0]["sub"].First(m => m["text"].ToString().StartsWith("Nudge right"))["MenuCmd"];
                string sCmd = "{\"JSMenuCmd\":" + Nudge.ToString() + ",\"SelectedDbTableCsvIds\":\"\",\"SelectedDbRecordCsvIds\":\"\"}";
                Assert.Contains("\"success\":true", D.PostAsync(W.Base + "Home/AjaxExecuteMenuCmd", new StringContent(sCmd, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result);
                // a field from the design tools dropped at 1in, then moved half an inch right and made a quarter inch wider
                string sTools = Newtonsoft.Json.Linq.JObject.Parse(Get(D, "AjaxGetReportDesignToolsHtml?Pathname=" + P + "&ToolType=Fields&OnClickFunction=OnClickReportDesignTool"
                    + "&OnDragStartFunction=OnDragStartReportDesignTool"))["html"].ToString();
                string sField = Regex.Match(sTools, "data-systemtype=\"rptdata.RptField\" data-value=\"([^\"]+)\"").Groups[1].Value;
                string sNew = Newtonsoft.Json.Linq.JObject.Parse(Get(D, "AjaxInsertNewContentRecordByValue?ContentType=rptdata.RptObject&TableName=" + P + "&RecordSystemType=rptdata.RptField"
                    + "&RecordValue=" + WebHost.Q(sField) + "&XPosInches=1&YPosInches=1.2&FilterJsonString=%7B%7D"))["reportobject_recordid"].ToString();
                // a special tool (its value holds '<') goes as a JSON body, as the page sends it
                string sSpecial = Newtonsoft.Json.JsonConvert.SerializeObject(new { ContentType = "rptdata.RptObject", TableName = sStock, RecordSystemType = "rptdata.RptSpecial",
                    RecordValue = "<SPECIAL_COMPANY>", XPosInches = "3", YPosInches = "0", FilterJsonString = "{}" });
                Assert.Contains("\"success\":true", D.PostAsync(W.Base + "Home/AjaxInsertNewContentRecordByValue", new StringContent(sSpecial, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result);
                Assert.Contains("\"success\":true", Get(D, "AjaxMoveRecordPosition?ContentType=rptdata.RptObject&TableName=" + P + "&RecordId=" + sNew + "&AddXPosInches=0.5&AddYPosInches=0&FilterJsonString=%7B%7D"));
                Assert.Contains("\"success\":true", Get(D, "AjaxResizeRecordPosition?ContentType=rptdata.RptObject&TableName=" + P + "&RecordId=" + sNew
                    + "&AddXPosInches=0&AddYPosInches=0&AddWidthInches=0.25&AddHeightInches=0&FilterJsonString=%7B%7D"));
                string sSaved = Regex.Match(Get(D, "AjaxSaveReport?SaveAs=true&NewTitle=Designed&Pathname=" + P), "\"Pathname\":\"([^\"]+)\"").Groups[1].Value;
                // the saved report, read back from the database in the other session
                string sDateBack = Grid(W.Client, sSaved, sDate), sNewBack = Grid(W.Client, sSaved, sNew);
                Assert.Equal(new[] { "When", "1.60", "0.21" }, new[] { Prop(sDateBack, "Text"), Prop(sDateBack, "Width"), Prop(sDateBack, "X Position") });
                Assert.Equal(new[] { "1.50", "1.25" }, new[] { Prop(sNewBack, "X Position"), Prop(sNewBack, "Width") });
                Assert.Contains("&lt;SPECIAL_COMPANY&gt;", Get(W.Client, "AjaxGetPartialViewByContentType?ContentType=REPORTVIEW&FilterJsonString=%7B%7D&ValueString=" + sSaved));
            }
        }

        [Fact]
        public void CalendarChartResourceAndWipScreensShowTheProjectsRecords()
        {
            string sProject = W.NewProject("Granary");
            string sFilter = WebHost.Q("{\"Projects\":[\"" + sProject + "\"]}");
            Func<string, string> Screen = sContent => W.Get("Home/AjaxGetPartialViewByContentType?ContentType=" + sContent + "&FilterJsonString=" + sFilter);
            // resource allocation counts the work remaining: 8 hours left on Design
            string sDesign = W.RowId("PROJTASKGRID", "{\"Projects\":[\"" + sProject + "\"]}", "Design");
            Assert.Contains("\"Success\":true", W.SetProperty("PROJTASKGRID", "ProjectTasks", sDesign, "Remaining_Property", "8"));
            string sCalendar = Screen("PROJTASKCALENDAR");
            Assert.Contains("\"title\":\"Design", sCalendar);
            Assert.Contains("RenderChart(", Screen("PROJECTREVENUECHART"));
            Assert.Contains("Granary", Screen("RA_TASKGRID"));
            Assert.Contains("<table", Screen("WIP_GROUP_PROJ"));
            Assert.DoesNotContain("Not available", Screen("RA_RESALLOCBAR"));
        }

        [Fact]
        public void MsProjectXmlImportAddsTasksToTheSelectedProjectAndGridExportsCsv()
        {
            string sProject = W.NewProject("Harbour");
            string sXml = "<?xml version=\"1.0\"?><Project xmlns=\"http://schemas.microsoft.com/project\"><Tasks>"
                + "<Task><UID>1</UID><ID>1</ID><Name>Survey</Name><OutlineLevel>1</OutlineLevel><Start>2026-12-14T08:00:00</Start><Finish>2026-12-14T17:00:00</Finish><Duration>PT8H0M0S</Duration></Task>"
                + "</Tasks></Project>";
            var Form = new MultipartFormDataContent();
            var File = new ByteArrayContent(Encoding.UTF8.GetBytes(sXml));
            File.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/xml");
            Form.Add(File, "xml-project", "plan.xml");
            Form.Add(new StringContent("Projects"), "SelectedTableId");
            Form.Add(new StringContent(sProject), "SelectedRecordId");
            string sResult = W.Client.PostAsync(W.Base + "Home/AjaxUploadImportFile", Form).Result.Content.ReadAsStringAsync().Result;
            Assert.Contains("1 tasks imported", sResult);
            Assert.NotNull(W.RowId("PROJTASKGRID", "{\"Projects\":[\"" + sProject + "\"]}", "Survey"));

            string sExport = W.Get("Home/AjaxExportContent?ContentType=PROJECTSGRID&ContentTitle=Projects&ExportType=CSV&ExportFileExt=csv&FilterJsonString=%7B%7D");
            string sCsv = Encoding.UTF8.GetString(Convert.FromBase64String(Newtonsoft.Json.Linq.JObject.Parse(sExport)["Content"].ToString()));
            Assert.Contains("Harbour", sCsv);
        }

        [Fact]
        public void QuickBooksOnlineSignInThenCustomerImportMakesClients()
        {
            string sCompany = Path.Combine(W.Temp, "qbo", "1234567890");
            Directory.CreateDirectory(sCompany);
            System.IO.File.WriteAllText(Path.Combine(sCompany, "Customer.json"),
                "[{\"Id\":\"1\",\"DisplayName\":\"Tidewater Mills\",\"FullyQualifiedName\":\"Tidewater Mills\",\"Active\":true,\"MetaData\":{\"CreateTime\":\"2026-12-01T09:00:00\"}}]");
            // the sign-in's state carries the page's query string: the start page was opened with one
            W.Get("?from=qbo");
            string sRedirect = Newtonsoft.Json.Linq.JObject.Parse(W.Get("Home/AjaxConnectToQuickBooksOnline"))["RedirectUrl"].ToString();
            Assert.Contains("code=", sRedirect);
            W.Client.GetStringAsync(sRedirect).Wait();
            Assert.Contains("\"Success\":true", W.Get("Home/AjaxQueryQbCustomerCount?ContentType=CLIENTSGRID"));
            for (int i = 0; i < 5 && !W.Get("Home/AjaxImportNextQBCustomer").Contains("\"bDone\":true"); i++) { }
            W.Get("Home/AjaxEndQbCustomerImport");
            Assert.NotNull(W.RowId("CLIENTSGRID", "{}", "Tidewater Mills"));
        }

        [Fact]
        public void QuickBooksOnlineExpenseExportSendsTheChosenExpensesAndAnInvoiceArrivesWithItsLines()
        {
            W.Get("?from=qbo");
            W.Client.GetStringAsync(Newtonsoft.Json.Linq.JObject.Parse(W.Get("Home/AjaxConnectToQuickBooksOnline"))["RedirectUrl"].ToString()).Wait();
            Func<string, string, string[], string> New = (sType, sTable, Props) =>
            {
                string sId = W.NewRecord(sType, sTable);
                for (int i = 0; i + 1 < Props.Length; i += 2) Assert.Contains("\"Success\":true", W.SetProperty(sType, sTable, sId, Props[i], Props[i + 1]));
                return sId;
            };
            string sClient = New("CLIENTSGRID", "Clients", new[] { "Company Name", "Quayside Ltd" });
            string sAcct = New("EXPENSEGRID", "Accounts", new[] { "Name_Property", "Fuel", "ActType_Property", "2" });
            string sBank = New("EXPENSEGRID", "Accounts", new[] { "Name_Property", "Current", "ActType_Property", "1" });
            foreach (string[] E in new[] { new[] { "2025-03-04", "Diesel" }, new[] { "2025-03-20", "Lube oil" } })
                New("EXPENSEGRID", "Expenses", new[] { "Start_Property", E[0] + " 08:00", "Client_Property", sClient, "Acct_Property", sAcct, "Bank_Property", sBank, "Billable_Property", "1", "Amount_Property", "30", "Notes_Property", E[1] });
            New("TIMELOGGRID", "Tasks", new[] { "Start_Property", "2025-03-04 10:00", "Stop_Property", "2025-03-04 12:00", "Client_Property", sClient, "Billable_Property", "1", "ClientRate_Property", "50", "Notes_Property", "Mooring check" });

            // the expense export's choices (its property grid's rows): this client, the 4th of March
            foreach (string[] C in new[] { new[] { "Client_Property", sClient }, new[] { "StartDate_Property", "2025-03-04T00:00" }, new[] { "EndDate_Property", "2025-03-05T00:00" } })
                W.SetProperty("QBEXPORTEXPENSES", "", "", C[0], C[1]);
            Assert.Contains("\"iCount\":1,", W.Get("Home/AjaxQueryQbExportRecordCount?ObjectDataType=QBEXPORTEXPENSES&FirstQuery=true"));
            for (int i = 0; i < 5 && !W.Get("Home/AjaxExportNextQBRecord").Contains("\"bDone\":true"); i++) { }
            W.Get("Home/AjaxEndQbExportRecords");
            string sCompany = Path.Combine(W.Temp, "qbo", "1234567890");
            string sPurchases = File.ReadAllText(Path.Combine(sCompany, "Purchase.json"));
            Assert.Contains("Diesel", sPurchases);
            Assert.DoesNotContain("Lube oil", sPurchases);

            // an invoice of that client over the 4th: one invoice with the time log's and the expense's lines
            string sInvoice = New("INVOICEGRID", "Invoices", new[] { "Client_Property", sClient, "Start_Property", "2025-03-04", "End_Property", "2025-03-04" });
            Assert.Contains("\"Success\":true", W.Get("Home/AjaxExportInvoiceToQb?InvoiceId=" + sInvoice));
            var Invoice = Newtonsoft.Json.Linq.JArray.Parse(File.ReadAllText(Path.Combine(sCompany, "Invoice.json"))).Single(x => (string)x["CustomerRef"]["name"] == "Quayside Ltd");
            Assert.Equal(new[] { "Mooring check", "Diesel" }, Invoice["Line"].Select(l => (string)l["Description"]));
            Assert.Equal(130m, (decimal)Invoice["TotalAmt"]);
        }

        // the grid as the page asks for it after a header action: its columns (LayoutString) and filter
        string Grid(string sContentType, string sLayout, string sFilterJson)
        {
            return W.Get("Home/AjaxGetPartialViewByContentType?ContentType=" + sContentType + "&LayoutString=" + WebHost.Q(sLayout) + "&FilterJsonString=" + WebHost.Q(sFilterJson));
        }
        static string Layout(string sJson) { return Newtonsoft.Json.Linq.JObject.Parse(sJson)["LayoutString"].ToString(); }

        [Fact]
        public void HeaderClickSortsRowsAndHiddenColumnStaysOutUntilInserted()
        {
            W.NewProject("Alder"); W.NewProject("Birch");
            string sAsc = Layout(W.Get("Home/AjaxSortGridColumn?ContentType=PROJECTSGRID&LayoutString=&SortGridDbColumn=Projects.Name&SortGridColumnIndex=0"));
            string sGrid = Grid("PROJECTSGRID", sAsc, "{}");
            Assert.True(sGrid.IndexOf(">Alder<") < sGrid.IndexOf(">Birch<"));
            string sDesc = Layout(W.Get("Home/AjaxSortGridColumn?ContentType=PROJECTSGRID&SortGridDbColumn=Projects.Name&SortGridColumnIndex=0&LayoutString=" + WebHost.Q(sAsc)));
            sGrid = Grid("PROJECTSGRID", sDesc, "{}");
            Assert.True(sGrid.IndexOf(">Birch<") < sGrid.IndexOf(">Alder<"));

            string sColumn = Regex.Match(sGrid, "<th data-key=\"([^\"]+)\"[^>]*>[^<]+</th><th data-key=\"FILLERCOLUMN\"").Groups[1].Value;
            string sHidden = Layout(W.Get("Home/AjaxHideGridColumn?ContentType=PROJECTSGRID&HideGridDbColumn=" + sColumn + "&HideGridColumnIndex=-1&LayoutString=" + WebHost.Q(sDesc)));
            Assert.DoesNotContain("<th data-key=\"" + sColumn + "\"", Grid("PROJECTSGRID", sHidden, "{}"));
            string sInserted = Layout(W.Get("Home/AjaxInsertGridColumn?ContentType=PROJECTSGRID&InsertGridDbColumn=" + sColumn + "&InsertAtColumnIndex=1&LayoutString=" + WebHost.Q(sHidden)));
            Assert.Contains("<th data-key=\"" + sColumn + "\"", Grid("PROJECTSGRID", sInserted, "{}"));
        }

        [Fact]
        public void GanttColumnCarriesTaskDatesAndDraggedFinishIsSaved()
        {
            string sProject = W.NewProject("Viaduct");
            string sFilter = "{\"Projects\":[\"" + sProject + "\"]}";
            string sDesign = W.RowId("PROJTASKGRID", sFilter, "Design");
            string sLayout = Layout(W.Get("Home/AjaxInsertGridColumn?ContentType=PROJTASKGRID&LayoutString=&InsertGridDbColumn=Gantt_Property&InsertAtColumnIndex=1"));
            // the bar's right end dragged to a later day
            string sFinish = DateTime.Today.AddDays(9).ToString("yyyy-MM-dd") + " 17:00:00";
            Assert.Contains("\"Success\":true", W.Get("Home/AjaxSetGanttRecordFinishDate?ContentType=PROJTASKGRID&DbTable=ProjectTasks&RecordId=" + sDesign + "&NewFinishDate=" + WebHost.Q(sFinish)));
            string sValues = System.Net.WebUtility.HtmlDecode(Grid("PROJTASKGRID", sLayout, sFilter));
            Assert.Contains("\"GUID\":\"" + sDesign + "\"", sValues);
            Assert.Matches("\"Name\":\"Design\".*?\"Finish\":\"" + Regex.Escape(DateTime.Today.AddDays(9).ToString("MM/dd/yyyy")) + " 17:00:00\"", sValues);
            // the header menu's interval: the cells' scale follows
            Assert.Contains("\"Success\":true", W.Get("Home/AjaxSetGanttInterval?ContentType=PROJTASKGRID&GanttInterval=DAYS"));
            Assert.Contains("\"dPixelsPerDay\":60.0,\"CellScale\":0", Grid("PROJTASKGRID", sLayout, sFilter));
        }

        // the printable Gantt of the tasks the project tasks grid shows with its filter
        [Fact]
        public void PrintableGanttHasTheTasksOfTheGridsFilter()
        {
            string sProject = W.NewProject("Trestle");
            W.NewProject("Jetty");
            string sHtml = Newtonsoft.Json.Linq.JObject.Parse(W.Get("Home/AjaxGetPrintableProjectTaskGanttFromSql?ContentType=PROJTASKGRID&FilterJsonString="
                + WebHost.Q("{\"Projects\":[\"" + sProject + "\"]}")))["sPrintableReport"].ToString();
            Assert.Contains("Trestle", sHtml);
            Assert.DoesNotContain("Jetty", sHtml);
        }

        [Fact]
        public void TaskLinkTypeIsSetThenUnlinked()
        {
            string sProject = W.NewProject("Aqueduct");
            string sFilter = "{\"Projects\":[\"" + sProject + "\"]}";
            string sDesign = W.RowId("PROJTASKGRID", sFilter, "Design"), sBuild = W.RowId("PROJTASKGRID", sFilter, "Build");
            W.Get("Home/AjaxAddProjectTaskLink?PredecessorSection=true&ProjectTaskId=" + sBuild + "&AddProjectTaskId=" + sDesign);
            string sLink = "ProjectTaskId=" + sBuild + "&ProjectTaskPredecessorId=" + sDesign + "&ProjectTaskSuccessorId=" + sBuild;
            Assert.Contains("\"Success\":true", W.Get("Home/AjaxSetProjectTaskLinkType?" + sLink + "&LinkType=SS&LagDays=2"));
            Assert.Contains("SS+2", W.Get("Home/AjaxProjectTaskLinkDetailsPartialView?ProjectTaskId=" + sBuild));
            Assert.Contains("\"Success\":true", W.Get("Home/AjaxProjectTaskUnlinkSuccessor?ProjectTaskPredecessorId=" + sDesign + "&ProjectTaskSuccessorId=" + sBuild));
            Assert.DoesNotContain("Design", W.Get("Home/AjaxProjectTaskLinkDetailsPartialView?ProjectTaskId=" + sBuild));
        }

        [Fact]
        public void NextWeekArrowShowsNextWeeksTimeLogs()
        {
            Func<string> NewLog = () => Regex.Match(W.Get("Home/AjaxCreateNewDatabaseRecord?ContentType=TIMELOGGRID&ObjectTable=Tasks&FilterJsonString=%7B%7D"), "\"recordid\":\"([^\"]+)\"").Groups[1].Value;
            string sNow = NewLog(), sNext = NewLog();
            W.SetProperty("TIMELOGGRID", "Tasks", sNow, "Start_Property", DateTime.Today.ToString("yyyy-MM-dd") + " 10:00");
            W.SetProperty("TIMELOGGRID", "Tasks", sNext, "Start_Property", DateTime.Today.AddDays(7).ToString("yyyy-MM-dd") + " 10:00");
            string sFilter = Newtonsoft.Json.Linq.JObject.Parse(W.Get("Home/AjaxGetFilterJsonStringByWeekOffset?ContentType=TIMELOGGRID&CurrentFilterJsonString=%7B%7D&WeekOffset=1000"))["FilterJsonString"].ToString();
            var Rows = W.Rows("TIMELOGGRID", sFilter);
            Assert.True(Rows.ContainsKey(sNext) && !Rows.ContainsKey(sNow));
        }

        [Fact]
        public void RenamedFolderKeepsItsRecords()
        {
            string sOne = W.NewProject("Silo"), sTwo = W.NewProject("Mill");
            W.SetProperty("PROJECTSGRID", "Projects", sOne, "Folder_Property", "Farm");
            W.SetProperty("PROJECTSGRID", "Projects", sTwo, "Folder_Property", "Farm:Sheds");
            Assert.Contains("Rename folder", W.Get("Home/AjaxGetFolderEditorContextMenu?SelectedFolder=Farm"));
            Assert.Contains("\"Success\":true", W.Get("Home/AjaxRenameFolder?DbTable=Projects&OldFolder=Farm&NewFolder=Ranch"));
            Func<string, string> Folder = sId => W.Get("Home/AjaxGetContentPropertyValue?ContentType=PROJECTSGRID&TableName=Projects&DbColumn=Projects.Folder&RecordId=" + sId);
            Assert.Contains("\"PropertyValue\":\"Ranch\"", Folder(sOne));
            Assert.Contains("\"PropertyValue\":\"Ranch:Sheds\"", Folder(sTwo));
        }

        [Fact]
        public void FolderRenamedInTheGridKeepsItsParentsName()
        {
            string sId = W.NewRecord("PROJECTSGRID", "Projects");
            W.SetProperty("PROJECTSGRID", "Projects", sId, "Folder_Property", "Barn:Barn");
            // the subfolder row's Name cell edited from Barn to Loft, its prompt agreed to
            Assert.Contains("\"ValueSet\":true", W.Post("Home/AjaxSetContentGridValue?NewValue=Loft&OldValue=Barn&ContentType=PROJECTSGRID&TableName=Projects&DbColumn=Projects.Name&RecordId="
                + WebHost.Q("FOLD:Barn:Barn") + "&IgnorePrompts=true&FilterJsonString=%7B%7D"));
            Assert.Contains("\"PropertyValue\":\"Barn:Loft\"", W.Get("Home/AjaxGetContentPropertyValue?ContentType=PROJECTSGRID&TableName=Projects&DbColumn=Projects.Folder&RecordId=" + sId));
        }

        [Fact]
        public void NewThenDeleteRemovesTheSelectedRows()
        {
            var Ids = new List<string>();
            for (int i = 0; i < 4; i++)
                Ids.Add(Regex.Match(W.Get("Home/AjaxCreateNewContentRecord?ContentType=CLIENTSGRID&SelectedDataType=cysafen.BaseDataSet&SelectedTableId=Clients&FilterJsonString=%7B%7D"), "\"recordid\":\"([^\"]+)\"").Groups[1].Value);
            string sThree = string.Join(",", Ids.GetRange(0, 3));
            Assert.Contains("Deleted 3 records", W.Get("Home/AjaxDeleteMultipleContentRecords?ContentType=CLIENTSGRID&DbTableIds=Clients,Clients,Clients&DbRecordIds=" + sThree));
            var Rows = W.Rows("CLIENTSGRID", "{}");
            Assert.True(!Rows.ContainsKey(Ids[0]) && !Rows.ContainsKey(Ids[1]) && !Rows.ContainsKey(Ids[2]) && Rows.ContainsKey(Ids[3]));
            Assert.Contains("\"success\":true", W.Get("Home/AjaxDeleteContentRecord?ContentType=CLIENTSGRID&TableId=Clients&RecordId=" + Ids[3]));
            Assert.False(W.Rows("CLIENTSGRID", "{}").ContainsKey(Ids[3]));
        }

        [Fact]
        public void ProjectsPlusListsItsSubprojectsAndOneFiltersTheGrid()
        {
            string sProject = W.NewProject("Vineyard");
            Assert.Contains("ShowTreeListSubitems(this)", W.Get("Home/AjaxGetFilterTreePartialView?ContentType=PROJTASKGRID"));
            // "New subproject" from the project's record menu, its name answered as RunMenuCmd answers a prompt
            var Menu = Newtonsoft.Json.Linq.JArray.Parse(Newtonsoft.Json.Linq.JObject.Parse(W.Get("Home/AjaxGetObjectContextMenu?ContentType=PROJECTSGRID&DataType=cysafen.BaseDataSet&TableName=Projects&RecordId=" + sProject))["ContextMenu"].ToString());
            var Cmd = Menu[0]["sub"].First(m => (string)m["text"] == "New subproject")["MenuCmd"];
            Cmd["Prompt"]["bValueEntered"] = true; Cmd["Prompt"]["sValue"] = "Terraces"; Cmd["Prompt"]["sDoubleVerifyAnswer"] = "YES";
            string sCmd = new Newtonsoft.Json.Linq.JObject { ["JSMenuCmd"] = Cmd, ["SelectedDbTableCsvIds"] = "Projects", ["SelectedDbRecordCsvIds"] = sProject }.ToString();
            Assert.Contains("\"success\":true", W.Client.PostAsync(W.Base + "Home/AjaxExecuteMenuCmd", new StringContent(sCmd, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result);

            string sItems = Newtonsoft.Json.Linq.JObject.Parse(W.Get("Home/AjaxGetTreeListSubitems?ItemText=Vineyard&ItemValue=" + sProject + "&ItemType=Projects"))["JsonResult"].ToString();
            var Sub = Newtonsoft.Json.Linq.JArray.Parse(sItems).First(m => (string)m["text"] == "Terraces");
            string sFilter = Newtonsoft.Json.Linq.JObject.Parse(W.Get("Home/AjaxGetFilterJsonString?ContentType=PROJTASKGRID&CurrentFilterJsonString=%7B%7D&FilterText=Terraces&FilterValue="
                + WebHost.Q((string)Sub["valuekey"]) + "&FilterType=Projects"))["FilterJsonString"].ToString();
            Assert.Contains((string)Sub["value"], sFilter);
            // the project's tasks are in no subproject: the subproject's grid has none of them
            Assert.NotNull(W.RowId("PROJTASKGRID", "{\"Projects\":[\"" + sProject + "\"]}", "Design"));
            Assert.Null(W.RowId("PROJTASKGRID", sFilter, "Design"));
        }

        [Fact]
        public void CalendarItemDroppedOnAnotherDayMovesThere()
        {
            string sLog = Regex.Match(W.Get("Home/AjaxCreateNewContentRecord?ContentType=TIMELOGCALENDAR&SelectedDataType=cysafen.BaseDataSet&SelectedTableId=Tasks&FilterJsonString=%7B%7D"), "\"recordid\":\"([^\"]+)\"").Groups[1].Value;
            Assert.Contains("\"CanSaveContentRecord\":true", W.Get("Home/AjaxCanSaveContentRecord?ContentType=TIMELOGCALENDAR&TableId=Tasks&RecordId=" + sLog));
            string sDay = DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd");
            Assert.Contains("\"isrecord\":true", W.Get("Home/AjaxIsDatabaseRecord?ObjectTable=Tasks&ObjectRecordId=" + sLog));
            Assert.Contains("\"Success\":true", W.Get("Home/AjaxMoveRecord?ContentType=TIMELOGCALENDAR&DbTable=Tasks&RecordId=" + sLog + "&StartDate=" + WebHost.Q(sDay + " 10:00:00") + "&EndDate=" + WebHost.Q(sDay + " 11:30:00")));
            Assert.Contains(sLog + "\",\"start\":\"" + sDay + "T10:00:00\",\"end\":\"" + sDay + "T11:30:00\"",
                W.Get("Home/AjaxGetPartialViewByContentType?ContentType=TIMELOGCALENDAR&FilterJsonString=" + WebHost.Q("{\"Date range\":[\"All dates\"]}")));
        }

        [Fact]
        public void CalendarDayDoubleClickedMakesTheRecordThereAt8()
        {
            // the page's NewRecord with the day as DateString; a time off starts on its BeginDate
            string sDay = DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd");
            string sOff = Regex.Match(W.Get("Home/AjaxCreateNewContentRecord?ContentType=TIMEOFFCALENDAR&SelectedDataType=cysafen.BaseDataSet&SelectedTableId=&FilterJsonString=%7B%7D&DateString=" + sDay), "\"recordid\":\"([^\"]+)\"").Groups[1].Value;
            Assert.Contains(sOff + "\",\"start\":\"" + sDay + "T08:00:00\"",
                W.Get("Home/AjaxGetPartialViewByContentType?ContentType=TIMEOFFCALENDAR&FilterJsonString=" + WebHost.Q("{\"Date range\":[\"All dates\"]}")));
        }

        [Fact]
        public void TypedNamePopsUpTheNamesStartingWithIt()
        {
            W.NewProject("Pasture"); W.NewProject("Paddock"); W.NewProject("Meadow");
            string sNames = Newtonsoft.Json.Linq.JObject.Parse(W.Get("Home/AjaxQueryStartsWith?DbTableName=Projects&FindPartialName=Pa"))["QueryErrors"].ToString();
            string sPopup = WebUtility.HtmlDecode(Newtonsoft.Json.Linq.JObject.Parse(W.Get("Home/AjaxGetCsvItemsInPopupList?CsvItems=" + WebHost.Q(sNames) + "&OnClickFunction=PickStartsWithName&OnDragStartFunction="))["HtmlString"].ToString());
            Assert.Contains("PickStartsWithName('Pasture')", sPopup);
            Assert.Contains("PickStartsWithName('Paddock')", sPopup);
            Assert.DoesNotContain("Meadow", sPopup);
        }

        [Fact]
        public void ChangedPasswordIsNeededAtTheNextLoginAndAUserWithoutTheAiRightIsDenied()
        {
            // a user who may log in and change the password, without Access to AI, signed in on a client of its own
            string sUser = Regex.Match(W.Get("Home/AjaxCreateNewDatabaseRecord?ContentType=USERSGRID&ObjectTable=Users&FilterJsonString=%7B%7D"), "\"recordid\":\"([^\"]+)\"").Groups[1].Value;
            W.SetProperty("USERSGRID", "Users", sUser, "User_Property", "rowan");
            W.SetProperty("USERSGRID", "Users", sUser, "Login_Property", "True");
            W.SetProperty("USERSGRID", "Users", sUser, "Rights_Property", "CSV_VALUE:10,11");
            var Rowan = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
            Func<string, string> Get = sPath => Rowan.GetStringAsync(W.Base + sPath).Result;
            Func<string, string> Login = sPassword => Get("Home/AjaxValidateUser?sSaveUserLogin=true&sProgramStartup=true&sUsername=rowan&sPassword=" + WebHost.Q(sPassword));
            Assert.Contains("\"success\":true", Login(""));
            Assert.Contains("\"HasRight\":false", Get("Home/AjaxLoggedInUserHasRight?UserRight=UR_AI_ACCESS"));
            Assert.Contains("The old password does not match", Get("Home/AjaxChangeUserPassword?UserId=" + sUser + "&OldPassword=x&NewPassword=" + WebHost.Q("N3w!pass99")));
            Assert.Contains("\"success\":true", Get("Home/AjaxChangeUserPassword?UserId=" + sUser + "&OldPassword=&NewPassword=" + WebHost.Q("N3w!pass99")));
            Assert.Contains("\"success\":false", Login(""));
            Assert.Contains("\"success\":true", Login("N3w!pass99"));
            Assert.Contains("Version: ", Get("Home/AjaxGetFenmeNexAboutMessage"));
            Assert.Contains("\"ctokenPassword\":\"\"", Login("N3w!pass99"));   // the auto-login tokens carry no password
            // without the auto-login right the next session takes the login by frameURL
            W.SetProperty("USERSGRID", "Users", sUser, "Rights_Property", "CSV_VALUE:11");
            string sFrameUrl = Newtonsoft.Json.Linq.JObject.Parse(Login("N3w!pass99"))["frameURL"].ToString();
            Assert.Contains("\"Username\":\"rowan\"", Get("Home/AjaxRestoreSessionLogin?ctoken=" + WebHost.Q(sFrameUrl)));
        }

        [Fact]
        public void ZapierKeyIsMadeShownAsPresentThenRevoked()
        {
            string sKey = Newtonsoft.Json.Linq.JObject.Parse(W.Post("Home/AjaxGenerateZapierApiKey"))["ApiKey"].ToString();
            Assert.Contains("\"success\":true", W.Post("Home/AjaxSetZapierTraceLevel", "nTraceLevel", "1"));
            Assert.Contains("\"hasactivekey\":true,\"keyprefix\":\"" + sKey.Substring(0, 8) + "\",\"tracelevel\":1", W.Get("Home/AjaxGetZapierApiKeyStatus"));
            Assert.Contains("\"Success\":true", W.Post("Home/AjaxRevokeZapierApiKey"));
            Assert.Contains("\"hasactivekey\":false", W.Get("Home/AjaxGetZapierApiKeyStatus"));
        }

        [Fact]
        public void NewCustomerDatabaseIsProvisionedListedAndOpensByItsId()
        {
            var New = Newtonsoft.Json.Linq.JObject.Parse(W.Get("Home/AjaxProvisionNewCustomer?CustomerId="));
            string sId = (string)New["CustomerId"];
            Assert.True((bool)New["success"], (string)New["message"]);
            Assert.Contains(sId, New["Customers"].ToObject<string[]>());
            Assert.True(File.Exists(Path.Combine(W.Temp, "Customers", sId, "FenmeNex SQL.dsn")) && File.Exists(Path.Combine(W.Temp, "db", "localhost", sId + ".sqlite")));
            Assert.NotEmpty(W.Rows("USERSGRID", "{}"));   // the admin's session stays on its own database
            // the page opened with ?cid=<id> works on the customer's database, found through the catalogue
            var Customer = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
            Customer.GetStringAsync(W.Base + "?cid=" + sId).Wait();
            Assert.Contains("\"connectionSuccess\":true,\"status\":true", Customer.GetStringAsync(W.Base + "Home/AjaxGetDatabaseConnectionStatus").Result);
        }

        [Fact]
        public void CustomerDatabaseThatCannotBeOpenedIsTriedAgainOnTheNextLoad()
        {
            string sId = (string)Newtonsoft.Json.Linq.JObject.Parse(W.Get("Home/AjaxProvisionNewCustomer?CustomerId="))["CustomerId"];
            string sDb = Path.Combine(W.Temp, "db", "localhost", sId + ".sqlite");
            File.Move(sDb, sDb + ".away");
            Directory.CreateDirectory(sDb);   // the customer's database cannot be opened
            var Customer = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
            Customer.GetStringAsync(W.Base + "?cid=" + sId).Wait();
            Assert.Contains("\"status\":false", Customer.GetStringAsync(W.Base + "Home/AjaxGetDatabaseConnectionStatus").Result);
            Directory.Delete(sDb);
            File.Move(sDb + ".away", sDb);
            Customer.GetStringAsync(W.Base + "?cid=" + sId).Wait();
            Assert.Contains("\"connectionSuccess\":true,\"status\":true", Customer.GetStringAsync(W.Base + "Home/AjaxGetDatabaseConnectionStatus").Result);
        }

        [Fact]
        public void SaveOfTheContentShownSaysWhereItIsSaved()
        {
            // the page's Ctrl+S (st's Save of the active content): a grid's records are saved from the properties panel, a report from its menu
            Assert.Contains("Use Properties panel to save this content: PROJECTSGRID", W.Get("Home/AjaxSaveAppContent?ContentType=PROJECTSGRID&FilterJsonString=%7B%7D&SettingsJsonString="));
            Assert.Contains("Use the Options menu to save this content", W.Get("Home/AjaxSaveAppContent?ContentType=REPORTVIEW&FilterJsonString=%7B%7D&SettingsJsonString="));
        }

        [Fact]
        public void GoogleSheetsSignInThroughTheSignInServiceConnectsTheAccountThenSignsOut()
        {
            using (Process SignIn = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(WebTests.RepoRoot(), "bin", "GoogleSignIn.exe") + "\" " + W.GoogleSignInPort) { UseShellExecute = false }))
            {
                try
                {
                    W.Get("Home/AjaxSaveGoogleIntegrationSettings?nAuthType=2&sSaClientEmail=&sSaPrivateKey=&sSaProjectId=&sOAuthClientId=web-client&sOAuthClientSecret=s3cret");
                    string sAuthUrl = Newtonsoft.Json.Linq.JObject.Parse(W.Get("Home/AjaxBeginGoogleOAuth"))["sAuthUrl"].ToString();
                    Assert.StartsWith("http://127.0.0.1:" + W.GoogleSignInPort + "/auth", sAuthUrl);
                    // the pop-up: the sign-in service approves and sends it back to GoogleOAuthCallback, which keeps the user's tokens
                    string sPopup = null;
                    for (int i = 0; i < 30 && sPopup == null; i++)
                        try { sPopup = W.Client.GetStringAsync(sAuthUrl).Result; } catch (AggregateException) { Thread.Sleep(500); }
                    Assert.Contains("OnGoogleOAuthComplete(true)", sPopup);
                    Assert.Contains("\"bConnected\":true", W.Get("Home/AjaxGetGoogleAccountStatus"));
                    W.Get("Home/AjaxClearGoogleTokens");
                    Assert.Contains("\"bConnected\":false", W.Get("Home/AjaxGetGoogleAccountStatus"));
                }
                finally { SignIn.Kill(); }
            }
        }

        [Fact]
        public void BarcodeRequiredScanIsCheckedAScanInProgressIsCancelledAndTapToStartStartsATimer()
        {
            W.NewProject("Forge");
            W.Get("Home/AjaxCheckStopTimerForLoggedInUser");
            // a required scan (numbers only), asked when a timer starts
            string sReq = Regex.Match(W.Get("Home/AjaxCreateNewDatabaseRecord?ContentType=BARCODEREQGRID&ObjectTable=BarcodeReq&FilterJsonString=%7B%7D"), "\"recordid\":\"([^\"]+)\"").Groups[1].Value;
            W.SetProperty("BARCODEREQGRID", "BarcodeReq", sReq, "Name", "Batch");
            W.SetProperty("BARCODEREQGRID", "BarcodeReq", sReq, "AllowLetters_Property", "False");
            // the scan box's scan with its required scans answered (the page's ScanBarcode/BarcodeAsk)
            Func<string, string, Newtonsoft.Json.Linq.JObject> Begin = (sText, sAnswer) =>
            {
                var Bc = Newtonsoft.Json.Linq.JObject.Parse(Newtonsoft.Json.Linq.JObject.Parse(W.Get("Home/AjaxProcessBarcodeScanBegin?BarcodeText=" + sText))["BcDataJsonString"].ToString());
                foreach (var Prompt in Bc["Prompts"]) Prompt["sValue"] = sAnswer;
                return Bc;
            };
            Func<string, string> Scan = sText => Newtonsoft.Json.Linq.JObject.Parse(Newtonsoft.Json.Linq.JObject.Parse(W.Post("Home/AjaxProcessBarcodeScanEnd", "BcDataJsonString",
                new Newtonsoft.Json.Linq.JObject { ["BcData"] = Begin(sText, "1234") }.ToString()))["BcDataJsonString"].ToString())["StatusLabel_Text"].ToString();

            string sPrompt = Begin("admin", "AB12")["Prompts"][0].ToString();
            Assert.Contains("\"NotScannable\":true", W.Post("Home/AjaxCheckBarcodeRequiredScanConditions", "PromptJsonString", sPrompt));
            Assert.Contains("does not allow letters", W.Post("Home/AjaxCheckBarcodeRequiredScanRules", "PromptJsonString", sPrompt));
            Assert.Contains("\"ScanIsOK\":true", W.Post("Home/AjaxCheckBarcodeRequiredScanRules", "PromptJsonString", sPrompt.Replace("AB12", "1234")));
            // the scan in progress cancelled: no timer
            Assert.Contains("Waiting for scan", W.Get("Home/AjaxBarcodeCancel"));
            Assert.Contains("A timer is not running", W.Get("Home/AjaxCheckTimerStatusForLoggedInUser"));
            Assert.Contains("\"Success\":true", W.Get("Home/AjaxBarcodeClear"));

            // tap to start: each button lists its choices, a choice is scanned by its name
            Func<string, string, string> Choices = (sType, sTable) => W.Get("Home/AjaxTapToStartItemChooserHtml?ItemPropertyType=cysafen.TreeListItem&OnClickFunction=OnClickTapToStartChoice&ItemObjectType=" + sType + "&ItemDbTable=" + sTable);
            Assert.Contains("admin", Choices("cysafen.UserSet", "Users"));
            Scan("admin");
            Assert.Contains("Forge", Choices("cysafen.ProjectSet", "Projects"));
            Scan("Forge");
            Assert.Contains("Design", Choices("cysafen.ProjectTaskSet", "ProjectTasks"));
            Assert.Contains("Forge, Design, 1234", Scan("Design"));
            Assert.Contains("Forge", W.Get("Home/AjaxCheckTimerStatusForLoggedInUser"));
            W.Get("Home/AjaxCheckStopTimerForLoggedInUser");
            W.SetProperty("BARCODEREQGRID", "BarcodeReq", sReq, "Active_Property", "False");
        }

        [Fact]
        public void AiChatQuestionIsAnsweredThroughTheChatModel()
        {
            using (ChatServer Llm = ChatServer.Start(WebTests.FreePort()))
            {
                string sModel = W.ChatModel(Llm.BaseUrl);
                Assert.Contains(sModel, W.Get("Home/AjaxAiGetSelectedModelId?AiChatSessionId=&SelectedRecordId="));

                Assert.Contains("Llama 3.3", W.Get("Home/AjaxGetPartialViewByContentType?ContentType=AICHAT&ValueString=" + sModel));
                Assert.Contains("\"success\":true", W.Post("Home/AjaxAiProcessChatSend", "AiChatSessionId", "", "AiModelSetId", sModel, "AiChatText", "How many projects are there?", "ClearMessagesAndBuildFromStart", "false"));
                string sMessages = W.Get("Home/AjaxAiGetChatMessageList?AiChatSessionId=&AiModelSetId=" + sModel);
                Assert.Contains("\"participant\":\"AI\",\"text\":\"{\\\"ShortSummary\\\":", sMessages);
            }
        }

        [Fact]
        public void AiChatSendWithoutALoadedModelAnswersTheSendsOwnError()
        {
            // a chat never opened: its model cannot be loaded, and the send reports that failure itself
            Assert.Contains("\"success\":false,\"errormessage\":\"Object reference", W.Post("Home/AjaxAiProcessChatSend", "AiChatSessionId", "never-opened",
                "AiModelSetId", Guid.NewGuid().ToString(), "AiChatText", "Hello", "ClearMessagesAndBuildFromStart", "false"));
        }
        // the property grid's client functions (Scripts/property_editors.js): a view setting kept in the page and sent with
        // the content; the barcode defaults from their cookies, sent to the session
        [Fact]
        public void PropertyGridClientSettingsAreKeptAndUsed()
        {
            string sSettings = Newtonsoft.Json.Linq.JObject.Parse(W.Get("Home/AjaxGetSettingsJsonString?ContentType=PROJECTSGRID&CurrentSettingsJsonString="
                + "&SettingsText=Totals%20at%20top&SettingsValue=1&SettingsType=Totals%20at%20top"))["SettingsJsonString"].ToString();
            Assert.Contains("TOTALS_TOP_ROW", W.Get("Home/AjaxGetPartialViewByContentType?ContentType=PROJECTSGRID&FilterJsonString=%7B%7D&SettingsJsonString=" + WebHost.Q(sSettings)));
            // the Settings panel opened again (ShowViewSettings sends the kept settings) shows the change
            Assert.Contains("<option value=\"1\"selected>Yes</option>", Regex.Match(W.Get("Home/AjaxGetPropertyGridPartialView?PropertyType=VIEWSETTINGS&ContentType=PROJECTSGRID&SelectedDataType=PROJECTSGRID"
                + "&SelectedTable=SETTINGS&SelectedRecordId=SETTINGS&FilterJsonString=%7B%7D&PropertyValuesJsonString=" + WebHost.Q(sSettings)), "id=\"Totals at topId\".*?</select>", RegexOptions.Singleline).Value);
            Assert.Contains("\"Success\":true", W.Get("Home/AjaxSetBarcodeDefaults?sDefaultUserId=&sDefaultProjectId=&sDefaultTaskId=&sDefaultTaskName=&sDefaultCategoryId="
                + "&sDefaultText1=Bench%204&sDefaultText2=&sDefaultText3=&sDefaultLocation=&sDefaultDevice="));
            string sDefaults = W.Get("Home/AjaxGetPropertyGridPartialView?PropertyType=BarcodeDefaults&ContentType=BARCODESCAN&SelectedDataType=BarcodeDefaults&SelectedTable=NOTABLE&SelectedRecordId=SETTINGS&FilterJsonString=%7B%7D");
            Assert.Matches("id=\"Text1_PropertyId\" type =\"text\" value=\"Bench 4\"[^>]*SetCookiePropertyValue\\(this, 'Text 1', 'ST-BarcodeDefaults-Text1_Property'", sDefaults);
        }

        [Fact]
        public void MultilinePropertySavesFromItsDialog()
        {
            string sScript = W.NewRecord("SCRIPTGRID", "Scripts");
            Assert.Contains("OpenRecordsetMultilineModalDialog('" + sScript + "', 'Scripts', 'Script_Property', 'Script')", W.Get("Home/AjaxGetPropertyGridPartialView?PropertyType=cysafen.BaseDataSet"
                + "&ContentType=SCRIPTGRID&SelectedDataType=cysafen.BaseDataSet&SelectedTable=Scripts&SelectedRecordId=" + sScript + "&FilterJsonString=%7B%7D"));
            Assert.Contains("\"Success\":true", W.Post("Home/AjaxSetContentPropertyValue?NewValue=" + WebHost.Q("line one\nline two") + "&PropertyName=Script&PropertyId=Script_Property"
                + "&ContentType=SCRIPTGRID&TableName=Scripts&RecordId=" + sScript + "&FilterJsonString=%7B%7D"));
            Assert.Contains("\"PropertyValue\":\"line one\\nline two\"", W.Get("Home/AjaxGetContentPropertyValue?ContentType=SCRIPTGRID&TableName=Scripts&RecordId=" + sScript + "&DbColumn=Script_Property"));
        }

        [Fact]
        public void InventoryBomItemIsAddedChangedMovedAndRemoved()
        {
            string sBom = W.NewRecord("INVENTORYGRID", "Inventory"), sBolt = W.NewRecord("INVENTORYGRID", "Inventory"), sNut = W.NewRecord("INVENTORYGRID", "Inventory");
            Func<string> Editor = () => W.Editor("cysafen.InventoryBomProperty", "Inventory_Bom_Property", "cysafen.InventorySet", "Inventory", sBom);
            Assert.Contains("OnAddInventoryBomItemByPopupList(this, &quot;Inventory&quot;, &quot;" + sBom + "&quot;)", Editor());
            Assert.Contains(sBolt, W.Get("Home/AjaxGetRecordItemsContentMenu?ContentType=INVENTORYGRID&TableName=Inventory&RecordId=" + sBom + "&PerformMenuAction=AddInventoryBomItem"));
            foreach (string sItem in new[] { sBolt, sNut })
                Assert.Contains("\"result\":true", W.Get("Home/AjaxAddInventoryItemToBom?ToAddInventoryName=&ToAddInventoryId=" + sItem + "&AddToInventoryBomId=" + sBom));
            Assert.Contains("\"result\":true", W.Get("Home/AjaxChangeInventoryBomItemQty?ToChangeInventoryName=&ToChangeInventoryId=" + sBolt + "&ChangeInventoryBomId=" + sBom + "&NewValue=3"));
            Assert.Contains("data-invitemid=\"" + sBolt + "\"  value=\"3\"", Editor());
            Assert.Contains("\"result\":true", W.Get("Home/AjaxMoveInventoryBomItem?ToMoveInventoryName=&ToMoveInventoryId=" + sNut + "&MoveWithinInventoryBomId=" + sBom + "&MoveUp=true"));
            Assert.True(Editor().IndexOf("data-invitemid=\"" + sNut) < Editor().IndexOf("data-invitemid=\"" + sBolt));
            Assert.Contains("\"result\":true", W.Get("Home/AjaxRemoveInventoryItemFromBom?ToRemoveInventoryName=&ToRemoveInventoryId=" + sBolt + "&RemoveFromInventoryBomId=" + sBom));
            Assert.DoesNotContain(sBolt, Editor());
            Assert.Contains("The item is not in the list.", W.Get("Home/AjaxRemoveInventoryItemFromBom?ToRemoveInventoryName=Bolt&ToRemoveInventoryId=" + sBolt + "&RemoveFromInventoryBomId=" + sBom));
        }

        [Fact]
        public void InventoryLocationIsAddedChangedAndDeleted()
        {
            string sItem = W.NewRecord("INVENTORYGRID", "Inventory");
            Func<string> Editor = () => W.Editor("cysafen.InventoryLocationsProperty", "Locations_Property", "cysafen.InventorySet", "Inventory", sItem);
            Assert.Contains("\"result\":true", W.Get("Home/AjaxAddInventoryLocation?DbTable=Inventory&RecordId=" + sItem + "&Location=Shelf%20A"));
            Assert.Contains("The location already exists: Shelf A", W.Get("Home/AjaxAddInventoryLocation?DbTable=Inventory&RecordId=" + sItem + "&Location=Shelf%20A"));
            string sLocation = Regex.Match(Editor(), "value=\"Shelf A\" data-guid=\"([^\"]+)\" data-column=\"Location\"").Groups[1].Value;
            Assert.Contains("\"result\":true", W.Get("Home/AjaxUpdateInventoryLocation?RecordId=" + sLocation + "&ColumnKey=Location&OldValue=Shelf%20A&NewValue=Shelf%20B"));
            Assert.Contains("OnDeleteInventoryLocation(&quot;Inventory&quot;, &quot;" + sItem + "&quot;, &quot;Shelf B&quot;)", Editor());
            Assert.Contains("\"result\":true", W.Get("Home/AjaxDeleteInventoryLocation?DbTable=Inventory&RecordId=" + sItem + "&Location=Shelf%20B"));
            Assert.DoesNotContain("Shelf B", Editor());
        }

        [Fact]
        public void BillingDateRangeIsAddedChangedAndDeleted()
        {
            string sRate = W.NewRecord("BILLINGRATESGRID", "BillingRates");
            Func<string> Editor = () => W.Editor("cysafen.BillingDateRangesProperty", "DateRanges_Property", "cysafen.BillingRateSet", "BillingRates", sRate);
            Assert.Contains("Date range is not formatted correctly: May", W.Get("Home/AjaxAddBillingDateRange?DbTable=BillingRates&RecordId=" + sRate + "&DateRange=May"));
            Assert.Contains("\"result\":true", W.Get("Home/AjaxAddBillingDateRange?DbTable=BillingRates&RecordId=" + sRate + "&DateRange=" + WebHost.Q("01/01/2027 - 06/30/2027")));
            Assert.Contains("OnEditBillingDateRange(&quot;BillingRates&quot;, &quot;" + sRate + "&quot;, &quot;01/01/2027 - 06/30/2027&quot;)", Editor());
            Assert.Contains("\"result\":true", W.Get("Home/AjaxUpdateBillingDateRange?RecordId=" + sRate + "&ColumnKey=Date%20Range&OldValue=" + WebHost.Q("01/01/2027 - 06/30/2027")
                + "&NewValue=" + WebHost.Q("01/01/2027 - 12/31/2027")));
            Assert.Contains("01/01/2027 - 12/31/2027", Editor());
            Assert.Contains("\"result\":true", W.Get("Home/AjaxDeleteBillingDateRange?DbTable=BillingRates&RecordId=" + sRate + "&DateRange=" + WebHost.Q("01/01/2027 - 12/31/2027")));
            Assert.DoesNotContain("01/01/2027", Editor());
        }

        [Fact]
        public void FileIsAttachedShownThenDeleted()
        {
            string sItem = W.NewRecord("INVENTORYGRID", "Inventory");
            byte[] Png = File.ReadAllBytes(Path.Combine(WebTests.RepoRoot(), "cysafen", "images", "blank.png"));
            Assert.Contains("The uploaded file was zero-length", W.PostFile("Home/AjaxUploadAttachmentFile", "empty.png", new byte[0], "dbtable", "Inventory", "recordid", sItem));
            Assert.Contains("\"Success\":true", W.PostFile("Home/AjaxUploadAttachmentFile", "label.png", Png, "dbtable", "Inventory", "recordid", sItem));
            Func<string> Editor = () => W.Editor("cysafen.AttachmentsProperty", "Attachments_Property", "cysafen.InventorySet", "Inventory", sItem);
            string sAttachment = Regex.Match(Editor(), "OnViewRecordsetAttachment\\(&quot;Inventory&quot;, &quot;" + sItem + "&quot;, &quot;([^&]+)&quot;\\)").Groups[1].Value;
            Assert.Contains("label.png", Editor());
            string sImage = W.Get("Home/AjaxGetAttachmentImage?Attachment=" + sAttachment);
            Assert.Contains("\"UrlString\":\"data:image/", sImage);
            Assert.Contains("\"FileName\":\"label.png\"", sImage);
            Assert.Contains("\"Success\":true", W.Get("Home/AjaxDeleteAttachment?DbTable=Inventory&RecordId=" + sItem + "&Attachment=" + sAttachment));
            Assert.DoesNotContain("label.png", Editor());
        }

        [Fact]
        public void ImageIsUploadedOntoAReportObjectThenDeleted()
        {
            string[] Image = W.NewReportImage();
            string sUpload = "Home/AjaxGetContentPropertyValue?ContentType=REPORTVIEW&TableName=" + WebHost.Q(Image[0]) + "&RecordId=" + Image[1] + "&DbColumn=Upload";
            byte[] Png = File.ReadAllBytes(Path.Combine(WebTests.RepoRoot(), "cysafen", "images", "blank.png"));
            // the report's path as the page holds it (URL-encoded in the object's property grid), posted decoded as the editor posts it
            string sHeld = Regex.Match(W.Get("Home/AjaxGetPropertyGridPartialView?PropertyType=rptdata.RptObject&ContentType=REPORTVIEW&SelectedDataType=rptdata.RptObject&SelectedTable="
                + WebHost.Q(Image[0]) + "&SelectedRecordId=" + Image[1] + "&FilterJsonString=%7B%7D"), "'cysafen.UploadImageProperty', 'Upload', '', 'rptdata.DisplayObject', '([^']+)'").Groups[1].Value;
            string sEditor = W.Editor("cysafen.UploadImageProperty", "Upload", "rptdata.DisplayObject", sHeld, Image[1]);
            Assert.Contains("data-datatype=\"rptdata.DisplayObject\"", sEditor);
            string sPath = WebUtility.UrlDecode(Regex.Match(sEditor, "data-table=\"([^\"]+)\"").Groups[1].Value);
            Assert.Contains("The uploaded file was zero-length", W.PostFile("Home/AjaxUploadImageFile", "empty.png", new byte[0], "ContentType", "rptdata.DisplayObject", "ValueString", "Upload", "dbtable", sPath, "recordid", Image[1]));
            Assert.Contains("\"result\":true", W.PostFile("Home/AjaxUploadImageFile", "logo.png", Png, "ContentType", "rptdata.DisplayObject", "ValueString", "Upload", "dbtable", sPath, "recordid", Image[1]));
            Assert.Contains("\"PropertyValue\":\"logo.png\"", W.Get(sUpload));
            Assert.Contains("\"result\":true", W.Get("Home/AjaxDeleteContentImage?ContentType=rptdata.DisplayObject&ValueString=Upload&DbTable=" + WebHost.Q(sPath) + "&RecordId=" + Image[1]));
            Assert.Contains("\"PropertyValue\":\"\"", W.Get(sUpload));
        }

        // a list editor's Add: a report's editors take the new item (a style, set on the object); others answer with the action's message
        [Fact]
        public void ListEditorAddsAnItem()
        {
            string[] Image = W.NewReportImage();
            Assert.Contains("\"Success\":true", W.Get("Home/AjaxPropertyEditorAddItem?ContentType=REPORTVIEW&PropertyId=Style&Value=Big%20red&DbTable=" + WebHost.Q(Image[0]) + "&RecordId=" + Image[1] + "&ObjectType=rptdata.DisplayObject"));
            Assert.Contains("\"PropertyValue\":\"Big red\"", W.Get("Home/AjaxGetContentPropertyValue?ContentType=REPORTVIEW&TableName=" + WebHost.Q(Image[0]) + "&RecordId=" + Image[1] + "&DbColumn=Style"));
            string sScript = W.NewRecord("SCRIPTGRID", "Scripts");
            Assert.Contains("class=\"additem\" onclick=\"PropertyEditorAddItem(this)\"", W.Editor("cysafen.CheckListProperty", "RequireScans_Property", "cysafen.ScriptSet", "Scripts", sScript));
            Assert.Contains("AjaxPropertyEditorAddItem failed!", W.Get("Home/AjaxPropertyEditorAddItem?ContentType=SCRIPTGRID&PropertyId=RequireScans_Property&Value=Badge&DbTable=Scripts&RecordId=" + sScript + "&ObjectType=cysafen.ScriptSet"));
        }

        // a project's "New project task" (a menu command naming another record type): that type's grid, its new record made from the project
        [Fact]
        public void NewProjectTaskFromAProjectsMenuIsInItsGrid()
        {
            string sProject = W.NewProject("Hayloft");
            var Menu = Newtonsoft.Json.Linq.JArray.Parse(Newtonsoft.Json.Linq.JObject.Parse(W.Get("Home/AjaxGetObjectContextMenu?ContentType=PROJECTSGRID&DataType=cysafen.BaseDataSet&TableName=Projects&RecordId=" + sProject))["ContextMenu"].ToString());
            var Cmd = Menu[0]["sub"].First(m => (string)m["text"] == "New project task")["MenuCmd"];
            string sType = (string)Newtonsoft.Json.Linq.JObject.Parse(W.Get("Home/AjaxGetContentTypeFromObjectType?ObjectType=" + Cmd["CreateNewObjectType"]))["ContentType"];
            Assert.Equal("PROJTASKGRID", sType);
            string sTask = Regex.Match(W.Get("Home/AjaxCreateNewContentRecord?ContentType=" + sType + "&SelectedDataType=cysafen.BaseDataSet&SelectedTableId=" + Cmd["SenderRecordset"]["tablename"]
                + "&SelectedRecordId=" + Cmd["SenderRecordset"]["recordid"] + "&FilterJsonString=%7B%7D"), "\"recordid\":\"([^\"]+)\"").Groups[1].Value;
            Assert.True(W.Rows(sType, "{\"Projects\":[\"" + sProject + "\"]}").ContainsKey(sTask));
        }

        [Fact]
        public void ImportExportMenusListTheActionsItems()
        {
            Assert.Contains("\"Text\":\"Clients (*.csv, *.xlsx)\",\"OnClickFunction\":\"OnImportClients()\"", W.Get("Home/AjaxBuildImportMenuItems"));
            Assert.Contains("\"Text\":\"Excel (*.csv)\",\"OnClickFunction\":\"OnExportExcelCsv()\"", W.Get("Home/AjaxBuildExportMenuItems"));
        }

        [Fact]
        public void AiChatOnTheSelectedProjectAnswersAboutItsRecords()
        {
            using (ChatServer Llm = ChatServer.Start(WebTests.FreePort()))
            {
                string sModel = W.ChatModel(Llm.BaseUrl), sProject = W.NewProject("Quay");
                W.Get("Home/AjaxGetPartialViewByContentType?ContentType=AICHAT&ValueString=" + sModel);
                // the project selected in its grid, analysed once the user agrees
                string[] Selected = { "AiChatSessionId", "", "PropertyType", "cysafen.BaseDataSet", "ContentType", "AICHAT", "SelectedDataType", "cysafen.BaseDataSet",
                    "SelectedTable", "Projects", "SelectedRecordId", sProject, "SelectedAiModelSetId", sModel, "AskFirst", "true" };
                Assert.Contains("Would you like AI to analyze Quay?", W.Post("Home/AjaxAiSelectPropertiesChange", Selected));
                Selected[Selected.Length - 1] = "false";
                Assert.Contains("\"success\":true", W.Post("Home/AjaxAiSelectPropertiesChange", Selected));
                Assert.Contains("\"hasoneselectedrecord\":true", W.Post("Home/AjaxAiProcessChatSend", "AiChatSessionId", "", "AiModelSetId", sModel, "AiChatText", "Which tasks does Quay have?", "ClearMessagesAndBuildFromStart", "false"));
                string sMessages = W.Get("Home/AjaxAiGetChatMessageList?AiChatSessionId=&AiModelSetId=" + sModel);
                Assert.Contains("\\\"name\\\": \\\"Quay\\\"", sMessages);
                Assert.Contains("There are 2 tasks in Quay. Nothing was changed.", sMessages);
                // the project tasks of the filter
                string sIds = Newtonsoft.Json.Linq.JObject.Parse(W.Post("Home/AjaxAiQueryForRecordIds", "AiChatSessionId", "", "FilterJsonString", "{\"Projects\":[\"" + sProject + "\"]}"))["recordids"].ToString();
                Assert.Equal(2, sIds.Split(',').Length);
                Assert.Contains("Would you like AI to analyze 2 Project tasks?", W.Post("Home/AjaxAiSelectRecordIdsChange", "AiChatSessionId", "", "ContentType", "AICHAT", "SelectedDataType", "cysafen.ProjectTaskSet",
                    "RecordIds", sIds, "SelectedAiModelSetId", sModel, "AskFirst", "true"));
                Assert.Contains("\"success\":true", W.Get("Home/AjaxAiSetChatDisplayType?AiChatSessionId=&AiChatReplyDisplayType=RawText&AiModelSetId=" + sModel));
                Assert.Contains("Display AI Full Json Response", W.Get("Home/AjaxAiGetChatContextMenu?AiChatSessionId=&AiModelSetId=" + sModel));
                Assert.Contains("AI chat: Llama 3.3", W.Get("Home/GetAiChatWindowFullPageView?AiChatSessionId=&AiModelSetId=" + sModel));
            }
        }
    }
}
