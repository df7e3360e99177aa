// Stand-in for an LLM chat-completions server: the HTTP side. OpenAI-compatible
// POST {base}/chat/completions (plain JSON, or server-sent events when "stream": true) and
// GET {base}/models, on 127.0.0.1. The replies come from Responder, worked out from the request.
// A test reaches the error paths with a model name "fail-429", "fail-503" or "fail-schema", or
// with the header X-Stub-Fail: 429 | 503 | schema.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LlmServer
{
	public sealed class ChatServer : IDisposable
	{
		public const int DefaultPort = 11434;
		private readonly HttpListener Listener = new HttpListener();
		private int nRequests;

		public int Port { get; private set; }
		public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/v1"; } }
		/// <summary>Chat completion requests answered so far.</summary>
		public int Requests { get { return nRequests; } }

		public static ChatServer Start(int nPort)
		{
			ChatServer S = new ChatServer { Port = nPort };
			S.Listener.Prefixes.Add("http://127.0.0.1:" + nPort + "/");
			S.Listener.Prefixes.Add("http://localhost:" + nPort + "/");
			S.Listener.Start();
			Task.Run(() => S.Loop());
			return S;
		}

		private async Task Loop()
		{
			while (Listener.IsListening)
			{
				HttpListenerContext C;
				try { C = await Listener.GetContextAsync().ConfigureAwait(false); }
				catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => Handle(C));
			}
		}

		private void Handle(HttpListenerContext C)
		{
			try
			{
				string sPath = C.Request.Url.AbsolutePath.TrimEnd('/');
				if (C.Request.HttpMethod == "GET" && sPath.EndsWith("/models", StringComparison.Ordinal))
				{
					// The list is fixed to one model named stub, whatever the requests use,
					// whereas a real server lists the models it has.
					Send(C, 200, new JObject { ["object"] = "list", ["data"] = new JArray(new JObject { ["id"] = "stub", ["object"] = "model", ["created"] = 0, ["owned_by"] = "stub" }) });
					return;
				}
				if (C.Request.HttpMethod != "POST" || !sPath.EndsWith("/chat/completions", StringComparison.Ordinal))
				{
					Send(C, 404, Error("Not found: " + C.Request.HttpMethod + " " + sPath, "invalid_request_error", null));
					return;
				}
				string sBody;
				using (StreamReader R = new StreamReader(C.Request.InputStream, Encoding.UTF8)) sBody = R.ReadToEnd();
				JObject Req;
				try { Req = JObject.Parse(sBody); }
				catch (JsonException) { Send(C, 400, Error("The request body is not a JSON object.", "invalid_request_error", null)); return; }
				Interlocked.Increment(ref nRequests);

				// No field is required or checked, so any model name is answered and a body
				// without messages still gets a reply, where the OpenAI API answers 404 for an
				// unknown model and 400 for missing messages.
				string sModel = (string)Req["model"] ?? "";
				string sFail = C.Request.Headers["X-Stub-Fail"] ?? (sModel.StartsWith("fail-", StringComparison.OrdinalIgnoreCase) ? sModel.Substring(5) : "");
				if (sFail == "429")
				{
					C.Response.AddHeader("Retry-After", "1");
					Send(C, 429, Error("Rate limit reached for model " + sModel + ". Please try again in 1s.", "rate_limit_error", "rate_limit_exceeded"));
					return;
				}
				if (sFail == "503")
				{
					Send(C, 503, Error("The model is overloaded. Please try again later.", "server_error", "service_unavailable"));
					return;
				}
				if (sFail == "schema" && Req["tools"] is JArray)
				{
					Send(C, 400, Error("tool call validation failed: parameters for tool query did not match schema: errors: [`/entity`: value must be one of the allowed values]", "invalid_request_error", "tool_use_failed"));
					return;
				}

				Responder.Reply Answer = Responder.Answer(Req);
				string sId = "chatcmpl-" + Guid.NewGuid().ToString("N").Substring(0, 12);
				long nCreated = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
				JObject Usage = Responder.Usage(sBody, Answer);
				if ((bool?)Req["stream"] == true)
				{
					bool bUsage = (bool?)Req["stream_options"]?["include_usage"] == true;
					Stream(C, sId, nCreated, sModel, Answer, bUsage ? Usage : null);
					return;
				}
				// Only one choice is returned, whatever n asks for.
				Send(C, 200, new JObject
				{
					["id"] = sId, ["object"] = "chat.completion", ["created"] = nCreated, ["model"] = sModel,
					["choices"] = new JArray(new JObject { ["index"] = 0, ["message"] = Answer.Message(), ["logprobs"] = null, ["finish_reason"] = Answer.FinishReason }),
					["usage"] = Usage
				});
			}
			catch (Exception E)
			{
				try { Send(C, 500, Error("Stand-in failure: " + E.Message, "server_error", null)); } catch (Exception) { }
			}
		}

		private static JObject Error(string sMessage, string sType, string sCode)
		{
			return new JObject { ["error"] = new JObject { ["message"] = sMessage, ["type"] = sType, ["param"] = null, ["code"] = sCode } };
		}

		private static void Send(HttpListenerContext C, int nStatus, JObject Body)
		{
			byte[] B = Encoding.UTF8.GetBytes(Body.ToString(Formatting.None));
			C.Response.StatusCode = nStatus;
			C.Response.ContentType = "application/json";
			C.Response.ContentLength64 = B.Length;
			C.Response.OutputStream.Write(B, 0, B.Length);
			C.Response.OutputStream.Close();
		}

		// Server-sent events: the role, then the text or each tool call in pieces, then the
		// finish reason, the usage when asked, and [DONE].
		private static void Stream(HttpListenerContext C, string sId, long nCreated, string sModel, Responder.Reply Answer, JObject Usage)
		{
			C.Response.StatusCode = 200;
			C.Response.ContentType = "text/event-stream";
			C.Response.SendChunked = true;
			Stream Out = C.Response.OutputStream;
			Func<JObject, object, JObject> Chunk = (Delta, Finish) => new JObject
			{
				["id"] = sId, ["object"] = "chat.completion.chunk", ["created"] = nCreated, ["model"] = sModel,
				["choices"] = new JArray(new JObject { ["index"] = 0, ["delta"] = Delta, ["logprobs"] = null, ["finish_reason"] = Finish == null ? null : JToken.FromObject(Finish) })
			};
			Action<JObject> Emit = J =>
			{
				byte[] B = Encoding.UTF8.GetBytes("data: " + J.ToString(Formatting.None) + "\n\n");
				Out.Write(B, 0, B.Length);
				Out.Flush();
			};
			Emit(Chunk(new JObject { ["role"] = "assistant", ["content"] = "" }, null));
			if (Answer.ToolCalls.Count == 0)
			{
				string s = Answer.Text ?? "";
				// Text goes out in pieces of 24 characters, and tool arguments below in pieces of
				// 40, not in the model's tokens as a real server streams them.
				for (int i = 0; i < s.Length; i += 24)
					Emit(Chunk(new JObject { ["content"] = s.Substring(i, Math.Min(24, s.Length - i)) }, null));
			}
			for (int n = 0; n < Answer.ToolCalls.Count; n++)
			{
				Responder.Call T = Answer.ToolCalls[n];
				Emit(Chunk(new JObject { ["tool_calls"] = new JArray(new JObject { ["index"] = n, ["id"] = T.Id, ["type"] = "function", ["function"] = new JObject { ["name"] = T.Name, ["arguments"] = "" } }) }, null));
				for (int i = 0; i < T.Arguments.Length; i += 40)
					Emit(Chunk(new JObject { ["tool_calls"] = new JArray(new JObject { ["index"] = n, ["function"] = new JObject { ["arguments"] = T.Arguments.Substring(i, Math.Min(40, T.Arguments.Length - i)) } }) }, null));
			}
			Emit(Chunk(new JObject(), Answer.FinishReason));
			if (Usage != null)
				Emit(new JObject { ["id"] = sId, ["object"] = "chat.completion.chunk", ["created"] = nCreated, ["model"] = sModel, ["choices"] = new JArray(), ["usage"] = Usage });
			byte[] Done = Encoding.UTF8.GetBytes("data: [DONE]\n\n");
			Out.Write(Done, 0, Done.Length);
			Out.Close();
		}

		public void Dispose()
		{
			try { Listener.Stop(); Listener.Close(); } catch (Exception) { }
		}
	}
}
