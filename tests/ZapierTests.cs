using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests
{
    // The Zapier API through the running web host (as WebTests): a key made in the app creates a project and a
    // time entry and lists projects; a wrong key gets the filter's 401; a revoked key no longer passes.
    public class ZapierTests
    {
        [Fact]
        public void ApiKeyCreatesProjectAndTimeEntryWrongOrRevokedKeyRefused()
        {
            string sSite = Path.Combine(WebTests.RepoRoot(), "FenmeNex_Web");
            Assert.True(File.Exists(Path.Combine(sSite, "bin", "FenmeNex_Web.dll")), "build FenmeNex_Web/FenmeNex_Web.csproj first");
            string sTemp = Path.Combine(Path.GetTempPath(), "fenmenex-zapier-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sTemp);
            File.WriteAllText(Path.Combine(sTemp, "FenmeNex SQL.dsn"), "[ODBC]\nDRIVER=SQL Server\nSERVER=localhost\nDATABASE=ZapierTest\nTrusted_Connection=Yes\n");
            int nPort = WebTests.FreePort(), nFcgiPort = WebTests.FreePort();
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
                Func<string, string, HttpResponseMessage> Api = (sKey, sPath) =>
                {
                    HttpRequestMessage Req = new HttpRequestMessage(sPath.Contains("{") ? HttpMethod.Post : HttpMethod.Get, sBase + "Zapier/" + sPath.Split('|')[0]);
                    Req.Headers.Add("X-ST-Api-Key", sKey);
                    if (sPath.Contains("|")) Req.Content = new StringContent(sPath.Split('|')[1], Encoding.UTF8, "application/json");
                    return new HttpClient { Timeout = TimeSpan.FromSeconds(120) }.SendAsync(Req).Result;
                };

                string sPage = null;
                for (DateTime dtEnd = DateTime.Now.AddSeconds(120); sPage == null && DateTime.Now < dtEnd; )
                {
                    try { sPage = Get(""); } catch (AggregateException) { Thread.Sleep(1000); }
                }
                Assert.Contains("id=\"loginform\"", sPage);
                string sStep = Get("Home/AjaxNextValidateDatabaseColumn?RestartValidation=true");
                for (int i = 0; i < 500 && !sStep.Contains("\"Done\":true"); i++)
                    sStep = Get("Home/AjaxNextValidateDatabaseColumn?RestartValidation=false");
                Assert.Contains("\"success\":true", Get("Home/AjaxValidateUser?sUsername=admin&sPassword=&sSaveUserLogin=true&sProgramStartup=true"));

                string sKey = Regex.Match(Client.PostAsync(sBase + "Home/AjaxGenerateZapierApiKey", null).Result.Content.ReadAsStringAsync().Result, "\"ApiKey\":\"([^\"]+)\"").Groups[1].Value;
                Assert.StartsWith("st_", sKey);

                string sProject = Api(sKey, "CreateProject|{\"Name\":\"Zapier project\"}").Content.ReadAsStringAsync().Result;
                string sProjectId = Regex.Match(sProject, "\"id\":\"([^\"]+)\"").Groups[1].Value;
                Assert.NotEqual("", sProjectId);
                string sTime = Api(sKey, "CreateTimeEntry|{\"ProjectId\":\"" + sProjectId + "\",\"StartTime\":\"2026-01-05 09:00:00\",\"Duration\":2,\"Description\":\"Zapier time\"}").Content.ReadAsStringAsync().Result;
                Assert.Contains("\"projectId\":\"" + sProjectId + "\"", sTime);
                Assert.Contains("\"description\":\"Zapier time\"", sTime);
                // Duration is given in hours; the entry, read back, keeps it in seconds
                Assert.Contains("\"duration\":7200", sTime);
                string sTimeId = Regex.Match(sTime, "\"id\":\"([^\"]+)\"").Groups[1].Value;
                Assert.Contains("\"duration\":10800", Api(sKey, "UpdateTimeEntry/" + sTimeId + "|{\"Duration\":3}").Content.ReadAsStringAsync().Result);
                Assert.Contains("\"name\":\"Zapier project\"", Api(sKey, "GetProjects").Content.ReadAsStringAsync().Result);

                HttpResponseMessage Wrong = Api("st_wrong", "GetProjects");
                Assert.Equal(HttpStatusCode.Unauthorized, Wrong.StatusCode);
                Assert.Contains("Invalid or revoked API key", Wrong.Content.ReadAsStringAsync().Result);

                Assert.Contains("\"Success\":true", Client.PostAsync(sBase + "Home/AjaxRevokeZapierApiKey", null).Result.Content.ReadAsStringAsync().Result);
                Assert.Equal(HttpStatusCode.Unauthorized, Api(sKey, "TestAuth").StatusCode);
            }
            finally
            {
                Process.Start("kill", "-TERM -- -" + Host.Id).WaitForExit();
                Host.WaitForExit(10000);
                try { Directory.Delete(sTemp, true); } catch (IOException) { }
            }
        }
    }
}
