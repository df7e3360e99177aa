using System;
using System.ClientModel;
using System.ClientModel.Primitives;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using cysafen;
using LlmServer;
using OpenAI;
using OpenAI.Chat;
using Xunit;

// The data chat's tool loop (AiToolLoop.RunTurn) against the LLM stand-in (stubs/LlmServer)
// started in-process, through the OpenAI SDK the program uses.
public class AiLoopTests : IClassFixture<AiLoopTests.Server>
{
	public class Server : IDisposable
	{
		public readonly ChatServer Chat;
		public Server()
		{
			TcpListener L = new TcpListener(IPAddress.Loopback, 0);
			L.Start();
			int nPort = ((IPEndPoint)L.LocalEndpoint).Port;
			L.Stop();
			Chat = ChatServer.Start(nPort);
		}
		public void Dispose() { Chat.Dispose(); }
	}

	readonly Server S;
	public AiLoopTests(Server s) { S = s; }

	ChatClient Client(string sModel)
	{
		return new ChatClient(sModel, new ApiKeyCredential("none"), new OpenAIClientOptions { Endpoint = new Uri(S.Chat.BaseUrl), RetryPolicy = new ClientRetryPolicy(maxRetries: 0) });
	}

	static ChatCompletionOptions Options()
	{
		var O = new ChatCompletionOptions();
		O.Tools.Add(ChatTool.CreateFunctionTool("get_schema", "Entities, or one entity's fields.", BinaryData.FromString("{\"type\":\"object\",\"properties\":{\"entity\":{\"type\":\"string\"}}}")));
		O.Tools.Add(ChatTool.CreateFunctionTool("query", "Read data.", BinaryData.FromString("{\"type\":\"object\",\"properties\":{\"entity\":{\"type\":\"string\"},\"metric\":{\"type\":\"string\"}},\"required\":[\"entity\"]}")));
		return O;
	}

	static List<ChatMessage> Question(string s)
	{
		return new List<ChatMessage> { new SystemChatMessage("You answer from the data tools."), new UserChatMessage(s) };
	}

	// The tools' side: what AiToolSet.Run would return for this small catalogue.
	static Func<string, string, string> Tools(List<string> Calls)
	{
		return (sName, sArgs) =>
		{
			Calls.Add(sName + " " + sArgs);
			if (sName == "get_schema" && sArgs.Contains("Projects"))
				return "{\"entity\":\"Projects\",\"fields\":[\"Id: guid [filter] Project id\",\"Name: text [filter,group] Project name\"]}";
			if (sName == "get_schema")
				return "{\"entities\":[{\"name\":\"Projects\",\"description\":\"Projects\"},{\"name\":\"TimeLogs\",\"description\":\"Time entries\"}]}";
			return "{\"entity\":\"Projects\",\"metric\":\"count\",\"rows\":[{\"value\":7}],\"truncated\":false}";
		};
	}

	[Fact]
	public async Task ToolRoundsEndInAnAnswerFromTheQueryResult()
	{
		var Calls = new List<string>();
		ChatClient C = Client("stub");
		ChatCompletionOptions O = Options();
		AiLoopResult R = await AiToolLoop.RunTurn(Question("How many projects are there?"), async m => (await C.CompleteChatAsync(m, O)).Value, Tools(Calls));
		Assert.Equal(3, Calls.Count);
		Assert.StartsWith("query ", Calls[2]);
		Assert.Contains("\"metric\":\"count\"", Calls[2]);
		Assert.Contains("7", R.Text);
	}

	[Fact]
	public void TrimmingKeepsEveryResultOfTheLastRound()
	{
		string sLong = new string('x', 4000);
		var Msgs = Question("How many projects are there?");
		Msgs.Add(new AssistantChatMessage(new[] {
			ChatToolCall.CreateFunctionToolCall("a", "query", BinaryData.FromString("{}")),
			ChatToolCall.CreateFunctionToolCall("b", "query", BinaryData.FromString("{}")) }));
		Msgs.Add(new ToolChatMessage("a", sLong));
		Msgs.Add(new ToolChatMessage("b", sLong));
		Assert.Equal(0, AiToolLoop.TrimToBudget(Msgs, 100));
		Assert.Equal(sLong, ((ToolChatMessage)Msgs[3]).Content[0].Text);
	}

	[Fact]
	public async Task ASecondSchemaRejectionEndsTheTurnWithTheFixedText()
	{
		ChatClient C = Client("fail-schema");
		ChatCompletionOptions O = Options();
		var Msgs = Question("How many projects are there?");
		// As AiModelSet.CompleteForTools does: a provider's "did not match schema" becomes a violation.
		AiLoopResult R = await AiToolLoop.RunTurn(Msgs, async m =>
		{
			try { return (await C.CompleteChatAsync(m, O)).Value; }
			catch (ClientResultException E) { throw new AiToolSchemaViolation(E.Message); }
		}, Tools(new List<string>()));
		Assert.Equal(AiToolLoop.SchemaViolationText, R.Text);
		Assert.Equal(1, Msgs.OfType<UserChatMessage>().Count(u => u.Content[0].Text.StartsWith("That tool call was rejected")));
	}

	[Fact]
	public async Task RateLimitsLeadToTheFailoverModel()
	{
		ChatClient Current = Client("fail-429");
		ChatCompletionOptions O = Options();
		var Retry = new AiFailoverRetry { Delay = ts => Task.CompletedTask };
		bool bSwitched = false;
		AiLoopResult R = await AiToolLoop.RunTurn(Question("How many projects are there?"), async m =>
		{
			for (; ; )
			{
				try { return (await Current.CompleteChatAsync(m, O)).Value; }
				catch (ClientResultException E)
				{
					if (!await Retry.ShouldRetryAsync(d => { bSwitched = true; Current = Client("stub"); return true; }, E.Message)) throw;
				}
			}
		}, Tools(new List<string>()));
		Assert.True(bSwitched);
		Assert.Contains("7", R.Text);
	}

	[Fact]
	public async Task AModelThatKeepsCallingToolsIsStoppedAfterEightRounds()
	{
		var Calls = new List<string>();
		ChatClient C = Client("loop");
		ChatCompletionOptions O = Options();
		var Msgs = Question("How many projects are there?");
		AiLoopResult R = await AiToolLoop.RunTurn(Msgs, async m => (await C.CompleteChatAsync(m, O)).Value, Tools(Calls));
		Assert.Equal(AiToolLoop.MaxToolRounds, Calls.Count);
		Assert.DoesNotContain(Msgs.OfType<UserChatMessage>(), u => u.Content[0].Text == AiToolLoop.WrapUpText);
		Assert.StartsWith("There are 2 kinds of data", R.Text);
	}
}
