using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests
{
    // The web app as a browser uses it: the host script (FenmeNex_Web/host/start.sh: fastcgi-mono-server4
    // behind nginx) on free ports over a new database, then the page's requests. Needs the site built
    // (dotnet build FenmeNex_Web/FenmeNex_Web.csproj) and mono-fastcgi-server4 and nginx installed.
    public class WebTests
    {
        internal static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int nPort = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return nPort;
        }

        internal static string RepoRoot()
        {
            string sDir = AppDomain.CurrentDomain.BaseDirectory;
            while (sDir != null && !File.Exists(Path.Combine(sDir, "FenmeNex.slnx")))
                sDir = Path.GetDirectoryName(sDir.TrimEnd('/'));
            return sDir;
        }

        [Fact]
        public void LoginHomeIconsProjectsGridAndPropertyGridEdit()
        {
            string sSite = Path.Combine(RepoRoot(), "FenmeNex_Web");
            Assert.True(File.Exists(Path.Combine(sSite, "bin", "FenmeNex_Web.dll")), "build FenmeNex_Web/FenmeNex_Web.csproj first");
            string sTemp = Path.Combine(Path.GetTempPath(), "fenmenex-web-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sTemp);
            File.WriteAllText(Path.Combine(sTemp, "FenmeNex SQL.dsn"), "[ODBC]\nDRIVER=SQL Server\nSERVER=localhost\nDATABASE=WebTest\nTrusted_Connection=Yes\n");
            int nPort = FreePort(), nFcgiPort = FreePort();

            ProcessStartInfo Psi = new ProcessStartInfo("setsid", "bash \"" + Path.Combine(sSite, "host", "start.sh") + "\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            Psi.EnvironmentVariables["HOME"] = sTemp;
            Psi.EnvironmentVariables["FENMENEX_DB_DIR"] = Path.Combine(sTemp, "db");
            Psi.EnvironmentVariables["RUN"] = Path.Combine(sTemp, "run");
            Psi.EnvironmentVariables["PORT"] = nPort.ToString();
            Psi.EnvironmentVariables["FCGI_PORT"] = nFcgiPort.ToString();
            Process Host = Process.Start(Psi);
            try
            {
                HttpClient Client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { Timeout = TimeSpan.FromSeconds(120) };
                string sBase = "http://127.0.0.1:" + nPort + "/";
                Func<string, string> Get = sPath => Client.GetStringAsync(sBase + sPath).Result;
                Func<string, string> Post = sPath => Client.PostAsync(sBase + sPath, new StringContent("")).Result.Content.ReadAsStringAsync().Result;

                // the start page, once the site answers (bounded)
                string sPage = null;
                for (DateTime dtEnd = DateTime.Now.AddSeconds(120); sPage == null && DateTime.Now < dtEnd; )
                {
                    try { sPage = Get(""); } catch (AggregateException) { Thread.Sleep(1000); }
                }
                Assert.Contains("id=\"loginform\"", sPage);

                // the new database gets its tables, as the page does before login
                string sStep = Get("Home/AjaxNextValidateDatabaseColumn?RestartValidation=true");
                for (int i = 0; i < 500 && !sStep.Contains("\"Done\":true"); i++)
                {
                    Assert.Contains("\"success\":true", sStep);
                    sStep = Get("Home/AjaxNextValidateDatabaseColumn?RestartValidation=false");
                }

                // the first login on a database without users makes that user (the program's rule); then a wrong password is refused
                Assert.Contains("\"success\":true", Get("Home/AjaxValidateUser?sUsername=admin&sPassword=&sSaveUserLogin=true&sProgramStartup=true"));
                Assert.Contains("\"success\":false", Get("Home/AjaxValidateUser?sUsername=admin&sPassword=wrong&sSaveUserLogin=true&sProgramStartup=true"));
                Assert.Contains("\"success\":true", Get("Home/AjaxValidateUser?sUsername=admin&sPassword=&sSaveUserLogin=true&sProgramStartup=true"));
                Assert.Contains("data-stcontent=\"PROJECTSGRID\"", Get("Home/AjaxGetPartialViewByContentType?ContentType=HOMEALLVIEWS"));

                string sNew = Get("Home/AjaxCreateNewDatabaseRecord?ContentType=PROJECTSGRID&ObjectTable=Projects&FilterJsonString=%7B%7D");
                string sId = Regex.Match(sNew, "\"recordid\":\"([^\"]+)\"").Groups[1].Value;
                Assert.NotEqual("", sId);
                Assert.Contains("\"Success\":true", Post("Home/AjaxSetContentPropertyValue?NewValue=Bridge%20renovation&PropertyName=Name&PropertyId=Projects.Name&ContentType=PROJECTSGRID&TableName=Projects&RecordId=" + sId + "&FilterJsonString=%7B%7D"));
                // a link (a GET) sets nothing
                Assert.Throws<AggregateException>(() => Get("Home/AjaxSetContentPropertyValue?NewValue=Old%20bridge&PropertyName=Name&PropertyId=Projects.Name&ContentType=PROJECTSGRID&TableName=Projects&RecordId=" + sId + "&FilterJsonString=%7B%7D"));
                string sGrid = Get("Home/AjaxGetPartialViewByContentType?ContentType=PROJECTSGRID&FilterJsonString=%7B%7D");
                Assert.Contains("data-id=\"" + sId + "\"", sGrid);
                Assert.Contains("Bridge renovation", sGrid);
                Assert.Contains("value=\"Bridge renovation\"", Get("Home/AjaxGetPropertyGridPartialView?PropertyType=cysafen.BaseDataSet&ContentType=PROJECTSGRID&SelectedDataType=cysafen.BaseDataSet&SelectedTable=Projects&SelectedRecordId=" + sId + "&FilterJsonString=%7B%7D"));
            }
            finally
            {
                Process.Start("kill", "-TERM -- -" + Host.Id).WaitForExit();
                Host.WaitForExit(10000);
                try { Directory.Delete(sTemp, true); } catch (IOException) { }
            }
        }

        [Fact]
        public void FolderNameWithAnApostropheReachesItsEditorPanelWhole()
        {
            using (WebHost W = new WebHost())
            {
                string sId = W.NewProject("Quay");
                Assert.Contains("\"Success\":true", W.SetProperty("PROJECTSGRID", "Projects", sId, "Folder_Property", "Smith's jobs"));
                string sGrid = W.Get("Home/AjaxGetPropertyGridPartialView?PropertyType=cysafen.BaseDataSet&ContentType=PROJECTSGRID&SelectedDataType=cysafen.BaseDataSet&SelectedTable=Projects&SelectedRecordId=" + sId + "&FilterJsonString=%7B%7D");
                // the script arguments the folder panel's onload hands to CreatePropertyEditorPanel, read as the page reads them
                string sArgs = WebUtility.HtmlDecode(Regex.Match(sGrid, "CreatePropertyEditorPanel\\(\\$\\('#[^']*'\\), ('cysafen.FolderProperty'[^\"]*)\\); \"").Groups[1].Value);
                Assert.Equal("Smith's jobs", (string)Newtonsoft.Json.Linq.JArray.Parse("[" + sArgs + "]")[2]);
            }
        }
    }
}
