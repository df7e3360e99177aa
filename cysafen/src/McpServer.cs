using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using OpenAI.Chat;

namespace cysafen
{
	// FenmeNex MCP server: JSON-RPC messages in, one JSON response out. The controller
	// authenticates the key and calls Handle.
	public static class McpServer
	{
		public const string ServerName = "FenmeNex";
		// server version, not the assembly version, which is pinned at 1.0.0.0 for every build
		public const string ServerVersion = "1.1";
		public const int MaxRequestChars = 1000000;
		public const int MaxArgumentChars = 100000;
		public const int MaxPreviewRows = 25;
		public const int MaxBatchItems = 20;
		public static int MaxConcurrentCalls = 32;
		// hard wall per call; an abandoned call may still run to completion on its worker thread
		public static int CallTimeoutSeconds = 90;
		private static int _runningCalls = 0;
		public static string WebsiteUrl = ""; // spec 2025-11-25: shown in client UIs
		public static string IconUrl = ""; // spec 2025-11-25: icon for client UIs, full https URL to a PNG, JPEG or SVG

		public static readonly string[] ProtocolVersions = new[] { "2025-11-25", "2025-06-18", "2025-03-26", "2024-11-05" };

		private static readonly string[] ReadToolNames = new[] { "get_schema", "find_entities", "query" };
		private static readonly string[] OwnWriteToolNames = new[] { "apply_proposal", "cancel_proposal", "undo_proposal" };

		private static readonly Dictionary<string, string> ToolTitles = new Dictionary<string, string> {
			{ "get_schema", "Describe available data" },
			{ "find_entities", "Find projects, tasks and people by name" },
			{ "query", "Query project and time data" },
			{ "propose_changes", "Propose changes (preview only)" },
			{ "apply_proposal", "Apply an approved proposal" },
			{ "cancel_proposal", "Discard a proposal" },
			{ "undo_proposal", "Undo an applied proposal" }
		};

		private const string Instructions = "FenmeNex project and time data, read as the user this connection belongs to: you see what that user may see, and nothing more. Call get_schema first (it gives today's date and the kinds of data), use find_entities to turn a name into an id, then query. Never guess an id and never calculate totals yourself: ask query for them. Where propose_changes is offered, a proposal changes nothing. Show the user the preview and call apply_proposal only after they agree. This server has no ask_user tool and no Apply button: where a tool's own text says to use ask_user or to tell the user to click Apply, ask in your reply and use apply_proposal instead. To build a schedule larger than 25 tasks, propose and apply the first 25, then attach the next ones to the returned project id.";

		private const string NoProposalText = "That proposal is no longer available. A proposal lasts 30 minutes and is lost if the server restarts. Propose the change again.";

		private const int GateWaitSeconds = 30;
		private const int MaxGateWaiters = 4;

		/// <summary>One request: one JSON-RPC message, or an array of them. Returns the response body, or
		/// null for accepted notifications (HTTP 202).</summary>
		public static string Handle(McpPersona Persona, string sBody, out int nHttpStatus)
		{
			nHttpStatus = 200;
			// Handles proposed during an earlier request are forgotten here. ProposalTool relies
			// on this to refuse apply_proposal only for a proposal made in this same request.
			Persona.ProposedHandles.Clear();
			// the controller may hand over a caller-supplied string: strip a byte-order mark like the
			// other endpoints' object readers do, so a BOM does not turn into a parse error
			if (sBody != null)
				sBody = sBody.TrimStart('\uFEFF');
			if (string.IsNullOrWhiteSpace(sBody))
			{
				nHttpStatus = 400;
				return Error(null, -32600, "Empty request.");
			}
			if (sBody.Length > MaxRequestChars)
			{
				nHttpStatus = 413;
				return Error(null, -32600, "The request is too large.");
			}
			object oParsed;
			try { oParsed = AiJson.DeserializeValue(sBody); }
			catch (Exception) { nHttpStatus = 400; return Error(null, -32700, "Parse error."); }

			IList aBatch = oParsed as IList;
			if (aBatch != null)
			{
				if (aBatch.Count == 0 || aBatch.Count > MaxBatchItems)
				{
					nHttpStatus = 400;
					return Error(null, -32600, "A batch holds 1 to " + MaxBatchItems + " messages.");
				}
				List<string> aResponses = new List<string>();
				// the first message was rate-checked by the controller; the rest are checked here
				int nBatchIndex = -1;
				Persona.InBatch = true;
				System.Diagnostics.Stopwatch oBatchWatch = System.Diagnostics.Stopwatch.StartNew();
				Persona.ContextRefreshed = false;
				try
				{
					foreach (object oItem in aBatch)
					{
						Dictionary<string, object> oMessage = oItem as Dictionary<string, object>;
						nBatchIndex++;
						// one batch holds many model turns, so it needs its own time budget
						if (oMessage != null && oBatchWatch.ElapsedMilliseconds >= Math.Max(1, CallTimeoutSeconds) * 1000L)
						{
							string sOut = oMessage.ContainsKey("id") ? Error(oMessage["id"], -32000, "The batch took too long; this message was not run.") : null;
							if (sOut != null) aResponses.Add(sOut);
							continue;
						}
						int nItemStatus;
						int nWait;
						// The first message is skipped here because the controller has already
						// counted it; counting it again would charge it twice.
						if (oMessage != null && nBatchIndex > 0 && Persona.RateLimitPerMinute > 0 && McpAuth.RateLimited(Persona.KeyId, Persona.RateLimitPerMinute, out nWait))
						{
							string sOut = oMessage.ContainsKey("id") ? Error(oMessage["id"], -32000, "Rate limit exceeded. Try again in " + nWait + " seconds.") : null;
							if (sOut != null) aResponses.Add(sOut);
							continue;
						}
						// An array element that is not an object gets an error with a null id,
						// because no id can be read from it.
						string sResponse = oMessage == null ? Error(null, -32600, "Invalid request.") : HandleOne(Persona, oMessage, out nItemStatus);
						if (sResponse != null) aResponses.Add(sResponse);
					}
				}
				finally { Persona.InBatch = false; Persona.ContextRefreshed = false; }
				// A batch made only of notifications and client responses has nothing to return,
				// so it gets 202 with no body.
				if (aResponses.Count == 0) { nHttpStatus = 202; return null; }
				return "[" + string.Join(",", aResponses) + "]";
			}

			Dictionary<string, object> oSingle = oParsed as Dictionary<string, object>;
			if (oSingle == null)
			{
				nHttpStatus = 400;
				return Error(null, -32600, "Send a JSON-RPC object, or an array of them.");
			}
			return HandleOne(Persona, oSingle, out nHttpStatus);
		}

		private static string HandleOne(McpPersona Persona, Dictionary<string, object> Req, out int nHttpStatus)
		{
			nHttpStatus = 200;
			bool bHasId = Req.ContainsKey("id");
			object oId = bHasId ? Req["id"] : null;
			string sMethod = Req.ContainsKey("method") ? Req["method"] as string : null;
			if (sMethod == null)
			{
				// a client-sent result or error is a response to something we never asked: accept it
				if (Req.ContainsKey("result") || Req.ContainsKey("error")) { nHttpStatus = 202; return null; }
				nHttpStatus = 400;
				return Error(oId, -32600, "Invalid request: no method.");
			}
			// Any message without an id counts as a notification and gets no response, even if its
			// method is unknown or its params are bad.
			if (!bHasId)
			{
				// a notification: any method, known or not, gets no response
				nHttpStatus = 202;
				return null;
			}
			// An id that is present but null is refused, unlike a missing id, which marks a
			// notification.
			if (oId == null)
			{
				nHttpStatus = 400;
				return Error(null, -32600, "Invalid request: id must not be null.");
			}
			object oParams = Req.ContainsKey("params") ? Req["params"] : null;
			if (!(oId is string) && !IsJsonNumber(oId))
			{
				nHttpStatus = 400;
				return Error(null, -32600, "Invalid request: id must be a string or a number.");
			}
			// The id is known to be valid here, so this error carries it, and the HTTP status
			// stays at 200.
			if (oParams != null && !(oParams is Dictionary<string, object>))
				return Error(oId, -32602, "Invalid params: params must be an object.");
			Dictionary<string, object> aParams = oParams as Dictionary<string, object> ?? new Dictionary<string, object>();

			try
			{
				switch (sMethod)
				{
					case "initialize": return Result(oId, Initialize(aParams));
					case "ping": return Result(oId, new Dictionary<string, object>());
					case "prompts/list":
						return Result(oId, new Dictionary<string, object> {
							{ "prompts", McpPrompts.List(Persona.CanWrite && McpFlags.CreatesAllowed(Persona.ExclusionFlags), Persona.CanWrite) } });
					case "prompts/get":
					{
						string sPromptName = Str(aParams, "name");
						Dictionary<string, object> aPromptArgs = aParams.ContainsKey("arguments") ? aParams["arguments"] as Dictionary<string, object> : null;
						string sPromptErr;
						Dictionary<string, object> oPrompt = McpPrompts.Get(sPromptName, aPromptArgs, Persona.CanWrite && McpFlags.CreatesAllowed(Persona.ExclusionFlags), Persona.CanWrite, out sPromptErr);
						if (sPromptErr != null) return Error(oId, -32602, "Invalid params: " + sPromptErr);
						return Result(oId, oPrompt);
					}
					// no change notifications, so the list never needs to change
					case "tools/list": return Result(oId, new Dictionary<string, object> { { "tools", ListTools(Persona) } });
					case "tools/call":
						if (Str(aParams, "name").Length == 0) return Error(oId, -32602, "Invalid params: tools/call needs a tool name.");
						string sUnknownTool;
						Dictionary<string, object> oCallResult = CallTool(Persona, aParams, out sUnknownTool);
						// unoffered or unknown tool: protocol error, per spec 2025-11-25
						if (sUnknownTool != null) return Error(oId, -32602, sUnknownTool);
						return Result(oId, oCallResult);
					default: return Error(oId, -32601, "Method not found: " + sMethod);
				}
			}
			catch (NotSupportedException) { throw; }
			catch (McpCancelledException)
			{
				// the client can no longer read a response, but a well-formed one is still fine
				return Error(oId, -32000, "The request was cancelled.");
			}
			catch (McpTimeoutException oTimeout)
			{
				McpDebugSet.Log(Persona.Gv, Persona.TraceLevel, "McpServer." + sMethod, "Abandoned: the call took longer than " + CallTimeoutSeconds + " seconds", "Warning", "", Persona.UserId, Persona.KeyId, sMethod == "tools/call" ? Clip(Str(aParams, "name"), 100) : "", -1, true);
				// a change may still be writing: the client must not repeat it, and must say something
				if (oTimeout.Write)
					return Error(oId, -32000, "The change is taking longer than expected and may still complete. Do not repeat it: ask the user to check the project, or call propose_changes again only if the change is not there.");
				return Error(oId, -32000, "The request took too long and was abandoned. Try a narrower request.");
			}
			catch (McpBusyException)
			{
				if (sMethod == "tools/call") McpDebugSet.Log(Persona.Gv, Persona.TraceLevel, "McpServer.tools/call", "Busy: another call of this credential is still running", "Warning", "", Persona.UserId, Persona.KeyId, Clip(Str(aParams, "name"), 100), -1, true);
				return Error(oId, -32000, "This connection is busy with another request. Try again in a moment.");
			}
			// an internal failure that reaches this point is a runtime defect, not a user error: log
			// it rather than returning -32603 silently. The client still gets a terse message that
			// does not reveal the stack or type name
			catch (Exception oEx)
			{
				McpDebugSet.Log(Persona.Gv, Persona.TraceLevel, "McpServer." + sMethod, "Unhandled: " + oEx.GetType().Name, "Error", "", Persona.UserId, Persona.KeyId, sMethod == "tools/call" ? Clip(Str(aParams, "name"), 100) : "", -1, true);
				return Error(oId, -32603, "Internal error.");
			}
		}

		private static Dictionary<string, object> Initialize(Dictionary<string, object> Params)
		{
			string sRequested = Str(Params, "protocolVersion");
			// A missing or unknown protocol version gets the newest one, which is the first entry
			// in ProtocolVersions.
			string sChosen = Array.IndexOf(ProtocolVersions, sRequested) >= 0 ? sRequested : ProtocolVersions[0];
			Dictionary<string, object> oServerInfo = new Dictionary<string, object> {
				{ "name", ServerName }, { "title", ServerName }, { "version", ServerVersion },
				{ "description", "Project, task and time data for a FenmeNex tenant." } };
			if (!string.IsNullOrWhiteSpace(WebsiteUrl)) oServerInfo["websiteUrl"] = WebsiteUrl.Trim();
			if (!string.IsNullOrWhiteSpace(IconUrl))
			{
				string sIcon = IconUrl.Trim();
				Dictionary<string, object> oIcon = new Dictionary<string, object> { { "src", sIcon } };
				string sIconLower = sIcon;
				// The query or fragment is cut off before the extension test, so "icon.png?v=2"
				// still counts as PNG. An unknown extension sends the icon without a mimeType.
				int nQuery = sIconLower.IndexOfAny(new[] { '?', '#' });
				if (nQuery >= 0) sIconLower = sIconLower.Substring(0, nQuery);
				sIconLower = sIconLower.ToLowerInvariant();
				if (sIconLower.EndsWith(".svg")) { oIcon["mimeType"] = "image/svg+xml"; oIcon["sizes"] = new List<object> { "any" }; }
				else if (sIconLower.EndsWith(".png")) oIcon["mimeType"] = "image/png";
				else if (sIconLower.EndsWith(".jpg") || sIconLower.EndsWith(".jpeg")) oIcon["mimeType"] = "image/jpeg";
				else if (sIconLower.EndsWith(".ico")) oIcon["mimeType"] = "image/x-icon";
				oServerInfo["icons"] = new List<object> { oIcon };
			}
			return new Dictionary<string, object> {
				{ "protocolVersion", sChosen },
				{ "capabilities", new Dictionary<string, object> { { "tools", new Dictionary<string, object> { { "listChanged", false } } }, { "prompts", new Dictionary<string, object> { { "listChanged", false } } } } },
				{ "serverInfo", oServerInfo },
				{ "instructions", Instructions }
			};
		}

		/// <summary>Read only tools, plus the propose/apply/cancel/undo group where the credential may
		/// write. Takes the session lock and brings the session up to date, because the list must match
		/// what tools/call would offer.</summary>
		private static List<object> ListTools(McpPersona P) { return RunLimited(P, delegate { return ListToolsGated(P); }); }
		private static List<object> ListToolsGated(McpPersona P)
		{
			McpSession S = McpSessions.GetOrCreate(P);
			EnterGate(S);
			try { return BuildToolList(Prepare(S, P), P); }
			finally { Monitor.Exit(S.Gate); }
		}
		/// <summary>Runs a method handler on its own thread and abandons it after the time limit: the
		/// client must never wait on a hung database call. An abandoned call holds its session lock until
		/// it finishes, so the next request of the same credential waits for it rather than racing it.</summary>
		private static T RunLimited<T>(McpPersona P, Func<T> Body, bool bWrite = false)
		{
			// The counter goes up before the check and comes down again on refusal, so two racing
			// callers can never both slip past the limit. Once a call is admitted, the count drops
			// only in the worker's finally, which means an abandoned call still counts against the
			// limit until its thread really ends.
			if (Interlocked.Increment(ref _runningCalls) > Math.Max(1, MaxConcurrentCalls))
			{
				Interlocked.Decrement(ref _runningCalls);
				throw new McpBusyException();
			}
			// the work runs on its own thread, so the caller's cultures travel to it
			CultureInfo Culture = Thread.CurrentThread.CurrentCulture;
			CultureInfo UiCulture = Thread.CurrentThread.CurrentUICulture;
			Task<T> oTask;
			try
			{
				oTask = Task.Run(
					delegate
					{
						try { Thread.CurrentThread.CurrentCulture = Culture; Thread.CurrentThread.CurrentUICulture = UiCulture; return Body(); }
						finally { Interlocked.Decrement(ref _runningCalls); }
					});
			}
			catch (Exception) { Interlocked.Decrement(ref _runningCalls); throw; }
			bool bDone;
			// Writes get four times the budget: with the default 90 seconds a read waits 90
			// seconds and apply or undo waits 360.
			try { bDone = oTask.Wait(TimeSpan.FromSeconds(Math.Max(1, CallTimeoutSeconds) * (bWrite ? 4 : 1))); }
			catch (AggregateException oAgg) { ExceptionDispatchInfo.Capture(oAgg.InnerException ?? oAgg).Throw(); throw; }
			if (!bDone)
			{
				// Observes the exception of a task that is abandoned and later faults, so it does
				// not surface later as an unobserved task exception.
				oTask.ContinueWith(delegate(Task<T> t) { var e = t.Exception; }, TaskContinuationOptions.OnlyOnFaulted);
				throw new McpTimeoutException { Write = bWrite };
			}
			return oTask.Result;
		}

		private static void RunLimited(McpPersona P, bool bWrite, Action Body)
		{
			RunLimited<bool>(P, delegate { Body(); return true; }, bWrite);
		}

		private static bool ClientHasGone(McpPersona P)
		{
			try { return P.ClientGone != null && P.ClientGone(); } catch (Exception) { return false; }
		}

		private class McpBusyException : Exception { }
		private class McpTimeoutException : Exception { public bool Write; }
		private class McpCancelledException : Exception { }

		private static void EnterGate(McpSession S)
		{
			// Waiters counts only threads waiting for the lock, not the holder. With
			// MaxGateWaiters at 4, a fifth waiter is refused at once instead of queueing.
			if (Interlocked.Increment(ref S.Waiters) > MaxGateWaiters)
			{
				Interlocked.Decrement(ref S.Waiters);
				throw new McpBusyException();
			}
			// The count drops whether or not the lock was taken. A caller that returns normally
			// holds S.Gate and must release it with Monitor.Exit.
			try { if (!Monitor.TryEnter(S.Gate, TimeSpan.FromSeconds(GateWaitSeconds))) throw new McpBusyException(); }
			finally { Interlocked.Decrement(ref S.Waiters); }
		}

		private static List<object> BuildToolList(AiToolContext C, McpPersona P)
		{
			List<object> aTools = new List<object>();
			foreach (ChatTool oTool in AiToolSet.ToolDefs(C, false))
			{
				string sName = oTool.FunctionName;
				bool bRead = Array.IndexOf(ReadToolNames, sName) >= 0;
				bool bPropose = sName == "propose_changes";
				// Only read tools and propose_changes are passed on from AiToolSet; any other
				// definition it returns is never offered here.
				if (!(bRead || bPropose)) continue;
				Dictionary<string, object> oDef = new Dictionary<string, object> {
					{ "name", sName },
					{ "description", oTool.FunctionDescription ?? "" },
					{ "inputSchema", AiJson.DeserializeValue(oTool.FunctionParameters.ToString()) },
					{ "annotations", Annotations(sName, true, false) }
				};
				AddTitle(oDef, sName);
				aTools.Add(oDef);
			}
			// propose is above; apply, cancel and undo are own tools, offered where this credential may
			// write and the context can propose
			if (P.CanWrite && C.CanPropose())
			{
				aTools.Add(OwnTool("apply_proposal",
					"Apply the open proposal from propose_changes. Call it only after the user has seen the preview and agreed. It also needs confirmed set to true whenever the proposal result says needs_confirm. It returns created_project_ids, created_task_ids and created_subproject_ids where it created anything.",
					"{\"type\":\"object\",\"properties\":{\"handle\":{\"type\":\"string\",\"description\":\"proposal_handle from propose_changes\"},\"confirmed\":{\"type\":\"boolean\",\"description\":\"true only when the user agreed to the warning in the proposal\"}},\"required\":[\"handle\"]}",
					false, true));
				aTools.Add(OwnTool("cancel_proposal", "Discard an open proposal without changing anything.",
					"{\"type\":\"object\",\"properties\":{\"handle\":{\"type\":\"string\"}},\"required\":[\"handle\"]}",
					false, false, true));
				aTools.Add(OwnTool("undo_proposal", "Undo a proposal that was applied, within 30 minutes of applying it. Restores changed tasks and removes tasks, subprojects and projects the proposal created.",
					"{\"type\":\"object\",\"properties\":{\"handle\":{\"type\":\"string\"}},\"required\":[\"handle\"]}",
					false, true));
			}
			return aTools;
		}

		/// <summary>A hand-written tool definition with its annotations and title.</summary>
		private static Dictionary<string, object> OwnTool(string sName, string sDescription, string sSchemaJson, bool bReadOnly, bool bDestructive, bool bIdempotent = false)
		{
			Dictionary<string, object> oDef = new Dictionary<string, object> {
				{ "name", sName }, { "description", sDescription },
				{ "inputSchema", AiJson.DeserializeValue(sSchemaJson) },
				{ "annotations", Annotations(sName, bReadOnly, bDestructive, bIdempotent) }
			};
			AddTitle(oDef, sName);
			return oDef;
		}

		private static void AddTitle(Dictionary<string, object> Def, string sName) { string t; if (ToolTitles.TryGetValue(sName, out t)) Def["title"] = t; }

		/// <summary>Titles for both of pickers: annotations.title is the spec 2025-11-25 place, the
		/// top-level title is for clients that read it from there.</summary>
		private static Dictionary<string, object> Annotations(string sName, bool bReadOnly, bool bDestructive, bool bIdempotent = false)
		{
			Dictionary<string, object> A = new Dictionary<string, object> { { "readOnlyHint", bReadOnly } };
			string sTitle; if (ToolTitles.TryGetValue(sName, out sTitle)) A["title"] = sTitle;
			// a read-only tool changes nothing, so destructive and idempotent hints do not apply to it
			if (!bReadOnly) { A["destructiveHint"] = bDestructive; A["idempotentHint"] = bIdempotent; }
			A["openWorldHint"] = false;
			return A;
		}

		private static Dictionary<string, object> CallTool(McpPersona P, Dictionary<string, object> Params, out string sUnknownTool)
		{
			sUnknownTool = null;
			string sName = Str(Params, "name");
			object oArgs = Params.ContainsKey("arguments") ? Params["arguments"] : null;
			if (oArgs != null && !(oArgs is Dictionary<string, object>))
				return ToolResult(ErrorJson("The arguments must be a JSON object."), true);
			// The size check applies to the arguments after they are serialized again, not to the
			// raw request text.
			string sArgs = oArgs == null ? "{}" : AiJson.Serialize(oArgs);
			if (sArgs.Length > MaxArgumentChars) return ToolResult(ErrorJson("The arguments are too large."), true);

			McpSession S = McpSessions.GetOrCreate(P);
			// spec 2025-11-25 error convention splits failures in two: an unoffered or unknown tool is a
			// protocol error, but a tool that runs and fails is an isError result
			string sText = null;
			bool bError = false;
			int nRows = -1;
			string sUnknown = null;
			RunLimited(P, sName == "apply_proposal" || sName == "undo_proposal", delegate
			{
				EnterGate(S);
				try
				{
					// the client left while this call waited for the gate: a change must not run unseen
					if (ClientHasGone(P)) throw new McpCancelledException();
					AiToolContext C = Prepare(S, P);
					// the list is the authority on what may be called
					bool bOffered = false;
					// The list is rebuilt from the freshly prepared context, so rights or flags
					// that changed since tools/list are honoured here.
					foreach (Dictionary<string, object> oDef in BuildToolList(C, P))
					{
						if (string.Equals(Convert.ToString(oDef["name"]), sName, StringComparison.Ordinal)) { bOffered = true; break; }
					}
					if (!bOffered)
					{
						McpDebugSet.Log(P.Gv, P.TraceLevel, "McpServer.tools/call", "Refused: tool not offered: " + Clip(sName, 60), "Warning", "", P.UserId, P.KeyId, Clip(sName, 100), -1, false);
						sUnknown = "Unknown or unavailable tool '" + Clip(sName, 60) + "'.";
						return;
					}
					if (Array.IndexOf(OwnWriteToolNames, sName) >= 0)
					{
						sText = ProposalTool(C, P, sName, sArgs, out bError, out nRows);
						return;
					}
					sText = AiToolSet.Run(sName, sArgs, C);
					// AiToolSet.Run reports failure as text, so a failure is recognised only by a
					// JSON object whose first key is "error". Leading whitespace is ignored.
					bError = (sText ?? "").TrimStart().StartsWith("{\"error\"", StringComparison.Ordinal);
					if (sName == "propose_changes" && !bError)
					{
						sText = EnrichProposal(C, sText);
						// The handle is recorded only when propose_changes really opened a
						// proposal during this call, since TurnProposeCalls is reset to zero in
						// Prepare.
						AiProposal oNew = C.TurnProposeCalls > 0 ? C.OpenProposal() : null;
						if (oNew != null && !P.ProposedHandles.Contains(oNew.Handle)) P.ProposedHandles.Add(oNew.Handle);
					}
				}
				finally { Monitor.Exit(S.Gate); }
			});
			// An unoffered tool leaves nothing to log as a result; the refusal was already logged
			// inside the gate.
			if (sUnknown != null) { sUnknownTool = sUnknown; return null; }
			sText = sText ?? "";
			// Arguments are logged only at trace level 3 and above, with description values
			// reduced to their lengths by LogArguments.
			McpDebugSet.Log(P.Gv, P.TraceLevel, "McpServer.tools/call", (bError ? "Error result, " : "OK, ") + sText.Length.ToString(CultureInfo.InvariantCulture) + " characters", bError ? "Warning" : "Info", P.TraceLevel >= 3 ? LogArguments(sArgs, AiModelSet.HasExclusionFlag(P.ExclusionFlags, AiModelSet.EF_USER_NAMES)) : "", P.UserId, P.KeyId, Clip(sName, 100), nRows, true);
			return ToolResult(sText, bError);
		}

		/// <summary>Adds the proposal handle and the exact preview the model must show, so it relays
		/// facts instead of composing a description of them. Above 25 changes the preview is capped,
		/// unless the proposal is destructive, and says how many are not listed.</summary>
		private static string EnrichProposal(AiToolContext C, string sJson)
		{
			if (C.TurnProposeCalls <= 0) return sJson;
			AiProposal oProp = C.OpenProposal();
			Dictionary<string, object> aResult;
			try { aResult = AiJson.DeserializeObject(sJson); } catch (Exception) { return sJson; }
			if (oProp == null || aResult == null) return sJson;
			bool bHide = C.ExcludeUserNames;
			List<object> aPreview = new List<object>();
			List<AiProposalRow> aChanges = oProp.Rows.Where(delegate(AiProposalRow r) { return r.WillChange; }).ToList();
			// A destructive proposal always lists every change. Any other proposal is cut to
			// MaxPreviewRows: with 40 changes, 25 are listed, preview_total is 40 and
			// preview_omitted is 15.
			foreach (AiProposalRow oRow in oProp.Destructive ? aChanges : aChanges.Take(MaxPreviewRows))
			{
				Dictionary<string, object> oItem = new Dictionary<string, object> {
					{ "task", oRow.TaskName }, { "project", oRow.ProjectName }, { "property", oRow.Property } };
				// descriptions never move as their text
				if (!(oRow.Property == "Description" || (bHide && (oRow.Property == "Assignment" || oRow.Property == "Create"))))
				{
					oItem["from"] = oRow.OldText;
					oItem["to"] = oRow.NewText;
				}
				aPreview.Add(oItem);
			}
			// Where user names are hidden and any row is an assignment, the summary is built from
			// counts only rather than from SummaryLine.
			aResult["summary"] = (bHide && oProp.Rows.Any(delegate(AiProposalRow r) { return r.Property == "Assignment"; })
				? "Assignment changes on " + oProp.WillChange + " of " + oProp.Matched + (oProp.EntityEdit || oProp.ProjectMove ? " projects" : " tasks") + (oProp.Skipped > 0 ? "; " + oProp.Skipped + " skipped" : "")
				: oProp.SummaryLine()) + ". Nothing has been changed yet.";
			aResult["proposal_handle"] = oProp.Handle;
			aResult["expires_in_minutes"] = GateWaitSeconds;
			aResult["needs_confirm"] = oProp.NeedsConfirm;
			if (oProp.NeedsConfirm) aResult["confirm_text"] = oProp.ConfirmText;
			aResult["preview"] = aPreview;
			int nHidden = aChanges.Count - aPreview.Count;
			if (nHidden > 0) { aResult["preview_total"] = aChanges.Count; aResult["preview_omitted"] = nHidden; }
			aResult["next_step"] = "Show the user this preview" + (nHidden > 0 ? " and tell them that " + nHidden + " more of the " + aChanges.Count + " changes are not listed" : "") + ". " + (oProp.Impact != null ? "State the impact in one sentence; if the user only asked what would happen, say nothing was changed and do not call apply_proposal. " : "") + "Only after they agree, call apply_proposal with proposal_handle" + (oProp.NeedsConfirm ? " and confirmed true." : ".");
			return AiJson.Serialize(aResult);
		}

		private static string ProposalTool(AiToolContext C, McpPersona P, string sName, string sArgs, out bool bError, out int nRows)
		{
			// Starts as an error, so every early return below reports isError; it is cleared only
			// after the action succeeds.
			bError = true;
			nRows = -1;
			Dictionary<string, object> A;
			try { A = AiJson.DeserializeObject(sArgs) ?? new Dictionary<string, object>(); }
			catch (Exception) { return ErrorJson("The arguments must be a JSON object."); }
			AiProposal P2 = C.TryGetProposal(Str(A, "handle"));
			if (P2 == null) return ErrorJson(NoProposalText);
			string sBy = C.SelfName + " via MCP";
			string sMessage;
			bool bOk;
			switch (sName)
			{
				case "apply_proposal":
					// the model may only act on a proposal the user has actually seen: never in the same request
					if (P.ProposedHandles.Contains(P2.Handle)) return ErrorJson("A proposal cannot be applied in the same request that made it. Show the user the preview, and call apply_proposal in a later request once they agree.");
					// A missing, false or non-boolean confirmed value stops here; only a true
					// boolean or the string "true" passes.
					if (P2.NeedsConfirm && !IsTrue(A, "confirmed")) return ErrorJson(P2.ConfirmText + " Ask the user, then call apply_proposal again with confirmed set to true.");
					bOk = AiProposalApply.Apply(C, P2, sBy, out sMessage); break;
				case "cancel_proposal": bOk = AiProposalApply.Cancel(C, P2, sBy, out sMessage); break;
				default: bOk = AiProposalApply.Undo(C, P2, sBy, out sMessage); break;
			}
			if (!bOk) return ErrorJson(sMessage);

			bError = false;
			Dictionary<string, object> out2 = new Dictionary<string, object> {
				{ "state", P2.State.ToString() }, { "result", P2.ResultText } };
			if (sName == "apply_proposal")
			{
				// the same change arrives as many rows under different properties, and an object repeated
				// under the same key would overwrite: hence grouping rather than a map
				nRows = P2.Rows.Count(delegate(AiProposalRow r) { return r.Applied; });
				out2["applied"] = nRows;
				out2["skipped"] = P2.Rows.Where(delegate(AiProposalRow r) { return r.ApplySkipReason.Length > 0; })
					.GroupBy(delegate(AiProposalRow r) { return r.ApplySkipReason; })
					.Select(delegate(IGrouping<string, AiProposalRow> g) { return new Dictionary<string, object> { { "reason", g.Key }, { "count", g.Count() } }; }).ToList();
				if (P2.UndoWarning.Length > 0) out2["undo_warning"] = P2.UndoWarning;
				// so the model can continue, and offer undo, without re-reading the projects
				if (P2.CreatedProjectIds.Count > 0) out2["created_project_ids"] = P2.CreatedProjectIds.Cast<object>().ToList();
				if (P2.CreatedIds.Count > 0) out2["created_task_ids"] = P2.CreatedIds.Cast<object>().ToList();
				if (P2.CreatedSubprojectIds.Count > 0) out2["created_subproject_ids"] = P2.CreatedSubprojectIds.Cast<object>().ToList();
			}
			return AiJson.Serialize(out2);
		}

		/// <summary>The session's retained context, created once and refreshed on later calls; inside a
		/// batch it is refreshed only once.</summary>
		private static AiToolContext Prepare(McpSession S, McpPersona P)
		{
			// A new context is built already current, so Fresh skips the refresh on its first
			// call.
			if (S.Ctx == null)
			{
				S.Ctx = new AiToolContext(P.Gv);
				S.Ctx.KeepOpenProposals = true;
				// before any refresh, so every module reads stable ids
				S.Ctx.SeedStableAliases(P.KeyId);
				S.Fresh = true;
			}
			AiToolContext C = S.Ctx;
			if (!S.Fresh)
			{
				// The persona is rebuilt for every request, so the retained context takes the
				// current settings and connection string from it on each call.
				C.gv = P.Gv;
				C.ConnectString = P.Gv.sSQLConnect;
				// inside a batch only the first message after the batch began may pay for a refresh
				if (!P.InBatch || !P.ContextRefreshed) C.Refresh(!P.UsersFresh);
			}
			if (P.InBatch) P.ContextRefreshed = true;
			S.Fresh = false;
			P.UsersFresh = false;
			// The flags and per-call state below are set on every call, including the first,
			// whether or not a refresh ran.
			C.ExclusionFlags = McpFlags.ForContext(P.ExclusionFlags);
			// the credential's write ceiling: changes, and creating or destructive changes
			C.ChangeRequested = McpFlags.WritesAllowed(P.ExclusionFlags);
			C.DestructiveRequested = McpFlags.CreatesAllowed(P.ExclusionFlags);
			// reset per call
			C.TurnProposeCalls = 0;
			C.PeriodFrom = C.PeriodTo = null;
			C.PendingProposalLogs.Clear();
			// discard notes a failed call left behind, so none of them leaks into the next result
			C.TakeProposalNotes();
			C.bProposeOffered = C.CanPropose();
			return C;
		}

		private static string Result(object Id, object ResultObj)
		{
			return AiJson.Serialize(new Dictionary<string, object> { { "jsonrpc", "2.0" }, { "id", Id }, { "result", ResultObj } });
		}

		private static string Error(object Id, int nCode, string sMessage)
		{
			// no data member and no URL: error text lands in a model context
			return AiJson.Serialize(new Dictionary<string, object> { { "jsonrpc", "2.0" }, { "id", Id }, { "error", new Dictionary<string, object> { { "code", nCode }, { "message", sMessage } } } });
		}

		private static Dictionary<string, object> ToolResult(string sText, bool bError)
		{
			return new Dictionary<string, object> {
				{ "content", new List<object> { new Dictionary<string, object> { { "type", "text" }, { "text", sText } } } },
				{ "isError", bError } };
		}

		private static string ErrorJson(string sMessage)
		{
			return AiJson.Serialize(new Dictionary<string, object> { { "error", sMessage } });
		}

		private static bool IsJsonNumber(object o)
		{
			return o is int || o is long || o is double || o is decimal || o is float || o is short || o is byte;
		}

		internal static string Str(Dictionary<string, object> A, string sKey)
		{
			object o;
			// A missing key and a JSON null both read as "", so callers test only for length.
			if (!A.TryGetValue(sKey, out o) || o == null) return "";
			return Convert.ToString(o, CultureInfo.InvariantCulture);
		}

		/// <summary>Loose boolean from JSON: a true boolean, or the string "true" in any case.</summary>
		private static bool IsTrue(Dictionary<string, object> A, string sKey)
		{
			object o;
			if (!A.TryGetValue(sKey, out o) || o == null) return false;
			if (o is bool) return (bool)o;
			return string.Equals(Convert.ToString(o, CultureInfo.InvariantCulture), "true", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Arguments for the debug log: description values are replaced by their length, and
		/// nothing is logged where user names are hidden for this credential.</summary>
		private static string LogArguments(string sArgs, bool bHideNames)
		{
			if (bHideNames) return "(arguments not logged: user names are hidden for this credential)";
			try
			{
				Dictionary<string, object> A = AiJson.DeserializeObject(sArgs);
				object o;
				if (A == null || !A.TryGetValue("operations", out o) || !(o is IEnumerable)) return sArgs;
				bool bChanged = false;
				foreach (object x in (IEnumerable)o)
				{
					Dictionary<string, object> row = x as Dictionary<string, object>;
					object p;
					if (row == null || !row.TryGetValue("property", out p) || p == null) continue;
					// The property name matches Description with underscores and spaces removed
					// and case ignored, so "description" and "DESCRIPTION" are both caught.
					if (!string.Equals(Convert.ToString(p, CultureInfo.InvariantCulture).Replace("_", "").Replace(" ", ""), "Description", StringComparison.OrdinalIgnoreCase)) continue;
					if (!row.ContainsKey("value")) continue;
					string sText = row["value"] as string;
					row["value"] = sText == null ? "(not text)" : "(" + sText.Length.ToString(CultureInfo.InvariantCulture) + " characters)";
					bChanged = true;
				}
				return bChanged ? AiJson.Serialize(A) : sArgs;
			}
			catch (Exception) { return "(arguments not logged)"; }
		}

		internal static string Clip(string s, int nMax)
		{
			// null counts as empty, so Clip always returns a string of at most nMax characters.
			s = s ?? "";
			return s.Length > nMax ? s.Substring(0, nMax) : s;
		}
	}
}
