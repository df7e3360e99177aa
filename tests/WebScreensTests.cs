using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LlmServer;
using Xunit;

namespace Tests
{
    // One web host (014_FenmeNexWeb/host/start.sh over a new database, as WebTests) for the screens' tests, logged in as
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
            string sSite = Path.Combine(WebTests.RepoRoot(), "014_FenmeNexWeb");
            Assert.True(File.Exists(Path.Combine(sSite, "bin", "FenmeNex_Web.dll")), "build 014_FenmeNexWeb/FenmeNex_Web.csproj first");
            Directory.CreateDirectory(Temp);
            File.WriteAllText(Path.Combine(Temp, "FenmeNex SQL.dsn"), "[ODBC]\nDRIVER=SQL Server\nSERVER=localhost\nDATABASE=WebScreens\nTrusted_Connection=Yes\n");
            int nPort = WebTests.FreePort(), nFcgiPort = WebTests.FreePort();
            ProcessStartInfo Psi = new ProcessStartInfo("setsid", "bash \"" + Path.Combine(sSite, "host", "start.sh") + "\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            Psi.EnvironmentVariables["HOME"] = Temp;
            Psi.EnvironmentVariables["FENMENEX_DB_DIR"] = Path.Combine(Temp, "db");
            Psi.EnvironmentVariables["QBO_STANDIN_DIR"] = Path.Combine(Temp, "qbo");
            Psi.EnvironmentVariables["RUN"] = Path.Combine(Temp, "run");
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
            return Get("Home/AjaxSetContentPropertyValue?NewValue=" + Q(sValue) + "&PropertyName=&PropertyId=" + Q(sPropertyId) + "&ContentType=" + sContentType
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
            Assert.Contains("\"success\":true", W.Get("Home/AjaxRenameReport?GetPrompt=false&NewTitle=Hours%20by%20crew&Pathname=" + sCustom));
            string sFolders = W.Get("Home/AjaxGetReportFolders");
            Assert.Contains("Hours by crew", sFolders);
            Assert.DoesNotContain("Crew hours", sFolders);
            Assert.Contains("\"result\":true", W.Get("Home/AjaxGetReportRpxFile?Pathname=" + sCustom));
            Assert.Contains("\"success\":true", W.Get("Home/AjaxDeleteReport?Pathname=" + sCustom));
            Assert.DoesNotContain("Hours by crew", W.Get("Home/AjaxGetReportFolders"));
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
            W.NewProject("Mill");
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
            Assert.Contains("Mill", Choices("cysafen.ProjectSet", "Projects"));
            Scan("Mill");
            Assert.Contains("Design", Choices("cysafen.ProjectTaskSet", "ProjectTasks"));
            Assert.Contains("Mill, Design, 1234", Scan("Design"));
            Assert.Contains("Mill", W.Get("Home/AjaxCheckTimerStatusForLoggedInUser"));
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
                Assert.Contains("\"participant\":\"AI\",\"text\":\"You asked:", sMessages);
            }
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
                Assert.Contains("You asked: \\\"Which tasks does Quay have?", sMessages);
                // the projects a query finds
                string sIds = Newtonsoft.Json.Linq.JObject.Parse(W.Post("Home/AjaxAiQueryForRecordIds", "AiChatSessionId", "", "SqlScript", "SELECT * FROM Projects WHERE Name = 'Quay'"))["recordids"].ToString();
                Assert.Equal(sProject, sIds);
                Assert.Contains("Would you like AI to analyze 1 Project?", W.Post("Home/AjaxAiSelectRecordIdsChange", "AiChatSessionId", "", "ContentType", "AICHAT", "SelectedDataType", "cysafen.ProjectSet",
                    "RecordIds", sIds, "SelectedAiModelSetId", sModel, "AskFirst", "true"));
                Assert.Contains("\"success\":true", W.Get("Home/AjaxAiSetChatDisplayType?AiChatSessionId=&AiChatReplyDisplayType=RawText&AiModelSetId=" + sModel));
                Assert.Contains("Display AI Full Json Response", W.Get("Home/AjaxAiGetChatContextMenu?AiChatSessionId=&AiModelSetId=" + sModel));
                Assert.Contains("AI chat: Llama 3.3", W.Get("Home/GetAiChatWindowFullPageView?AiChatSessionId=&AiModelSetId=" + sModel));
            }
        }
    }
}
