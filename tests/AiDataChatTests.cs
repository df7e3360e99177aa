using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using cysafen;
using LlmServer;
using Xunit;

namespace Tests
{
    // The AI data chat against a small database: the seeded Ollama provider pointed at the LLM
    // stand-in (stubs/LlmServer) started in-process on a free port.
    public class AiDataChatTests : IDisposable
    {
        readonly TestDatabase Db = new TestDatabase();
        readonly ChatServer Llm;

        public AiDataChatTests()
        {
            TcpListener L = new TcpListener(IPAddress.Loopback, 0);
            L.Start();
            int nPort = ((IPEndPoint)L.LocalEndpoint).Port;
            L.Stop();
            Llm = ChatServer.Start(nPort);
            // "ann", the first login, is the administrator the tools read as.
            UserLogin Login = new UserLogin(Db.Gv) { sUsername = "ann" };
            Assert.True(new UserSet(Db.Gv).CheckUserLogin(ref Login, out string sError), sError);
            Db.Gv.UserLogin = Login;
        }

        public void Dispose() { Llm.Dispose(); Db.Dispose(); }

        // The defaults as "Add Default AI Providers and Models" adds them, the Ollama provider's
        // base URL set to the stand-in; returns the id of its model llama3.3.
        string SeedModel()
        {
            AiProviderSet.EnsureDefaultProvidersAndModels(Db.Gv);
            AiProviderSet P = new AiProviderSet(Db.Gv);
            P.QueryByProviderType(AiProviderSet.AiProviderType.Ollama);
            P.SetValue("BaseUrl", Llm.BaseUrl);
            P.Update();
            return new AiModelSet(Db.Gv).QueryByModelName("llama3.3");
        }

        static string NewProject(GlobalVars gv, string sName)
        {
            ProjectCreator C = new ProjectCreator(gv);
            C.CreateProjectMethod = ProjectCreator.CREATEMETHOD.NEW;
            C.sNewProjectName = sName;
            C.sProjectTaskNames = "Design\r\nBuild";
            return C.CreateAllRecords();
        }

        [Fact]
        public void AQuestionRunsTheSchemaAndQueryToolsOnTheDatabase()
        {
            NewProject(Db.Gv, "Alpha");
            NewProject(Db.Gv, "Beta");
            NewProject(Db.Gv, "Gamma");
            string sError;
            AiDataChatSession S = AiDataChatSession.Create(Db.Gv, SeedModel(), out sError);
            Assert.True(S != null, sError);
            CancellationToken Token;
            Assert.Equal("", S.BeginTurn("How many projects are there?", out Token));
            AiTurnOutcome Out = S.RunTurnAsync("How many projects are there?", Token, null).Result;
            Assert.Equal(AiTurnOutcome.StateDone, Out.State);
            Assert.Contains(S.Model.GetToolCallLog(), c => c.Name == "get_schema");
            Assert.Contains(S.Model.GetToolCallLog(), c => c.Name == "query" && !c.bError);
            Assert.Contains("3", Out.Reply);
        }

        [Fact]
        public void AProposalToMoveTasksIsAppliedAndUndone()
        {
            string sProjectId = NewProject(Db.Gv, "Alpha");
            ProjectTaskSet Design = new ProjectTaskSet(Db.Gv);
            Assert.Equal(1, Design.QueryByName("Design", sProjectId));
            Design.SetStartDateNoUpdate(new DateTime(2026, 3, 2, 8, 0, 0));
            Design.Update();
            string sTaskId = Design.GetGUID();

            AiToolContext Ctx = new AiToolContext(Db.Gv);
            Ctx.NoteChangeRequest("Move the Design task one week later");
            AiToolSet.Run("propose_changes", "{\"operations\":[{\"op\":\"set_property\",\"scope\":{\"ids\":[\"" + sTaskId
                + "\"]},\"property\":\"StartDate\",\"mode\":\"adjust\",\"value\":{\"add_days\":7}}]}", Ctx);
            AiProposal P = Ctx.PendingProposalLogs[Ctx.PendingProposalLogs.Count - 1];

            string sError;
            Assert.True(AiProposalApply.Apply(Ctx, P, "ann", out sError), sError);
            Assert.Equal(new DateTime(2026, 3, 9), StartOf(sTaskId).Date);
            Assert.True(AiProposalApply.Undo(Ctx, P, "ann", out sError), sError);
            Assert.Equal(new DateTime(2026, 3, 2), StartOf(sTaskId).Date);
        }

        [Fact]
        public void TasksMadeInANewProjectAndSubprojectAreUndone()
        {
            AiToolContext Ctx = new AiToolContext(Db.Gv);
            Ctx.NoteChangeRequest("Create a Garden project with a Beds subproject and a Dig task");
            string sResult = AiToolSet.Run("propose_changes", "{\"operations\":[{\"op\":\"create\",\"args\":{\"new_project_name\":\"Garden\","
                + "\"new_subproject_name\":\"Beds\",\"tasks\":[{\"name\":\"Dig\",\"hours\":4}]}}]}", Ctx);
            Assert.True(Ctx.PendingProposalLogs.Count > 0, sResult);
            AiProposal P = Ctx.PendingProposalLogs[Ctx.PendingProposalLogs.Count - 1];

            string sError;
            Assert.True(AiProposalApply.Apply(Ctx, P, "ann", out sError), sError);
            Assert.NotEqual("", new ProjectSet(Db.Gv).QueryByNameOrCode("Garden"));
            Assert.True(AiProposalApply.Undo(Ctx, P, "ann", out sError), sError);
            Assert.Equal("", new ProjectSet(Db.Gv).QueryByNameOrCode("Garden") ?? "");
        }

        // The web page's chat: the project sent, a move asked for, the JSON reply applied.
        [Fact]
        public void AWebChatMoveIsAnsweredInItsJsonSchemaAndApplied()
        {
            string sProjectId = NewProject(Db.Gv, "Alpha");
            ProjectTaskSet Design = new ProjectTaskSet(Db.Gv), Build = new ProjectTaskSet(Db.Gv);
            Design.QueryByName("Design", sProjectId);
            Design.SetStartDateNoUpdate(new DateTime(2026, 3, 2, 8, 0, 0));
            Design.SetFinishDateNoUpdate(new DateTime(2026, 3, 2, 17, 0, 0));
            Design.Update();
            Build.QueryByName("Build", sProjectId);
            Build.SetStartDateNoUpdate(new DateTime(2026, 3, 16, 8, 0, 0));
            Build.SetValue("Resources", "ann");
            Build.Update();
            new BaseDataSet(Db.Gv).GetGlobalUserSet(true);   // with ann, so her name goes out as "ann (Human)"

            AiModelSet M = new AiModelSet(Db.Gv);
            Assert.Equal(1, M.QueryById(SeedModel()));
            Assert.True(M.TryCreateAiClientAndGetChatClient(), M.GetLastChatError());
            Assert.NotEqual("", M.TryBeginChatRetired().Result);
            string sJson = M.BuildJsonFromProjectForAiRetired(new BaseDataSet(Db.Gv).GetProjectSet(sProjectId, true), out string sError);
            Assert.Contains("Nothing was changed", M.SendChatMessageRetired(sJson + "\r\n\r\nGive me a summary of project.", true).Result);
            string sReply = M.SendChatMessageRetired("Move the 'Design' task one week later").Result;
            Assert.True(M.ApplyAiReplyToProject(sReply, true, out _, out sError), sError + sReply);
            Assert.Equal(new DateTime(2026, 3, 9, 8, 0, 0), StartOf(Design.GetGUID()));
            Assert.Equal(new DateTime(2026, 3, 9, 17, 0, 0), StartOf(Design.GetGUID(), "FinishDate"));
            Assert.Equal(new DateTime(2026, 3, 16, 8, 0, 0), StartOf(Build.GetGUID()));
            Assert.Equal("ann", new BaseDataSet(Db.Gv).GetProjectTaskSet(Build.GetGUID(), true).GetValue("Resources"));
        }

        [Fact]
        public void AnMcpClientWithAKeyListsAndCallsTheTools()
        {
            NewProject(Db.Gv, "Alpha");
            NewProject(Db.Gv, "Beta");
            string sKey, sError, sRefusal;
            Assert.True(McpApiKeysSet.IssueKey(Db.Gv, Db.Gv.UserLogin, Db.Gv.UserLogin.sUserId, "test", "", null, out sKey, out sError), sError);
            McpPersona Persona;
            Assert.True(McpAuth.Resolve(Db.Gv, sKey, out Persona, out sRefusal), sRefusal);
            Assert.False(McpAuth.Resolve(Db.Gv, sKey.Substring(0, sKey.Length - 1) + (sKey.EndsWith("a") ? "b" : "a"), out _, out sRefusal));

            int nStatus;
            string sInit = McpServer.Handle(Persona, "{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"initialize\",\"params\":{\"protocolVersion\":\"2025-06-18\",\"capabilities\":{},\"clientInfo\":{\"name\":\"test\",\"version\":\"1\"}}}", out nStatus);
            Assert.Equal(200, nStatus);
            Assert.Contains("\"protocolVersion\":\"2025-06-18\"", sInit);
            string sList = McpServer.Handle(Persona, "{\"jsonrpc\":\"2.0\",\"id\":2,\"method\":\"tools/list\"}", out nStatus);
            Assert.Contains("\"query\"", sList);
            string sCall = McpServer.Handle(Persona, "{\"jsonrpc\":\"2.0\",\"id\":3,\"method\":\"tools/call\",\"params\":{\"name\":\"query\",\"arguments\":{\"entity\":\"Projects\",\"metric\":\"count\"}}}", out nStatus);
            Assert.Equal(200, nStatus);
            Assert.DoesNotContain("\"isError\":true", sCall);
            Assert.Contains("{\\\"value\\\":2}", sCall);
        }

        [Fact]
        public void AnODataQueryFiltersOrdersAndTakesTheTopProjects()
        {
            NewProject(Db.Gv, "Alpha");
            NewProject(Db.Gv, "Beta");
            NewProject(Db.Gv, "Gamma");
            var Qs = new System.Collections.Specialized.NameValueCollection { { "$filter", "ProjectName ne 'Beta'" }, { "$orderby", "ProjectName desc" }, { "$top", "1" }, { "$count", "true" } };
            ODataQueryOptions O = ModelOData.ParseQueryOptions(Qs);
            Assert.False(O.HasParseError, O.ParseErrorMessage);
            System.Data.DataTable All = ModelOData.ApplyOrderBy(ModelOData.ApplyFilter(ODataQueries.ExecuteQuery(ODataQueries.SqlProjects(), Db.Gv.sSQLConnect), O.Filter), O.OrderBy);
            System.Data.DataTable Page = All.Clone();
            for (int i = O.Skip; i < All.Rows.Count && i < O.Skip + O.Top; i++) Page.ImportRow(All.Rows[i]);
            string sJson = ModelOData.ToODataJson(Page, "Projects", O.Count, All.Rows.Count, "http://localhost/odata/$metadata#Projects", null, null);
            Assert.Contains("\"@odata.count\":2", sJson);
            Assert.Contains("\"ProjectName\":\"Gamma\"", sJson);
            Assert.DoesNotContain("Alpha", sJson);
        }

        [Fact]
        public void AWebhookPayloadCarriesAChangedProject()
        {
            string sProjectId = NewProject(Db.Gv, "Alpha");
            ProjectSet Project = new BaseDataSet(Db.Gv).GetProjectSet(sProjectId, true);
            Project.SetValue("Name", "Alpha \"2\"");
            Project.SetStartDateNoUpdate(new DateTime(2026, 3, 2, 8, 0, 0));
            Project.Update();
            Project = new BaseDataSet(Db.Gv).GetProjectSet(sProjectId, true);
            string sJson = WebhookPayload.FromProject(Project, WebhookSubscriptionSet.EVENT_PROJECT_UPDATED);
            System.Collections.Generic.Dictionary<string, object> P = AiJson.DeserializeObject(sJson);
            Assert.Equal("project.updated", P["event"]);
            Assert.Equal(sProjectId, P["ProjectID"]);
            Assert.Equal("Alpha \"2\"", P["ProjectName"]);
            Assert.StartsWith("2026-03-02", P["StartDate"].ToString());
        }

        DateTime StartOf(string sTaskId, string sColumn = "StartDate")
        {
            ProjectTaskSet T = new ProjectTaskSet(Db.Gv);
            Assert.Equal(1, T.QueryById(sTaskId));
            return T.GetValueAsDateTime(sColumn);
        }
    }
}
