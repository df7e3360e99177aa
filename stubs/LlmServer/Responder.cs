// Stand-in for an LLM chat-completions server: the "model". It answers from the request alone:
// with tools offered and none run since the last user message it calls one chosen from the
// user's words (get_schema first, then get_schema for the entity the words name, then query
// built from that schema and the words); after tool results it answers in text built from
// them. A request to move named tasks' dates ("move the 'Design' task one week later") is
// proposed with propose_changes after the schema. A model name containing "loop" keeps calling
// tools until told not to. Asked for a JSON response format (json_schema), it answers JSON of
// that schema built from the project/task data in the conversation, such a move applied.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LlmServer
{
	public static class Responder
	{
		public class Call
		{
			public string Id = "call_" + Guid.NewGuid().ToString("N").Substring(0, 16);
			public string Name = "";
			public string Arguments = "{}";
		}

		public class Reply
		{
			public string Text;
			public List<Call> ToolCalls = new List<Call>();
			public string FinishReason { get { return ToolCalls.Count > 0 ? "tool_calls" : "stop"; } }

			public JObject Message()
			{
				JObject M = new JObject { ["role"] = "assistant", ["content"] = ToolCalls.Count > 0 ? null : Text, ["refusal"] = null };
				if (ToolCalls.Count > 0)
					M["tool_calls"] = new JArray(ToolCalls.Select(c => new JObject { ["id"] = c.Id, ["type"] = "function", ["function"] = new JObject { ["name"] = c.Name, ["arguments"] = c.Arguments } }));
				return M;
			}
		}

		// One tool call made since the last user message, with its result when there is one.
		private class Done
		{
			public string Name;
			public JObject Args;
			public string Result;
		}

		static readonly Regex NoToolsRx = new Regex(@"do not call any tool", RegexOptions.IgnoreCase);
		static readonly Regex CountRx = new Regex(@"\b(how many|count|number of)\b", RegexOptions.IgnoreCase);
		static readonly Regex SumRx = new Regex(@"\b(total|sum|how much)\b", RegexOptions.IgnoreCase);
		static readonly Regex AvgRx = new Regex(@"\b(average|mean)\b", RegexOptions.IgnoreCase);
		static readonly Regex GroupRx = new Regex(@"\b(?:per|by|for each|each)\s+([a-z]+)", RegexOptions.IgnoreCase);
		static readonly Regex QuotedRx = new Regex("[\"\u201c']([^\"\u201d']{2,60})[\"\u201d']");
		static readonly Regex YearRx = new Regex(@"\b(19[9]\d|20\d\d)\b");

		public static Reply Answer(JObject Req)
		{
			JArray Msgs = Req["messages"] as JArray ?? new JArray();
			string sModel = (string)Req["model"] ?? "";
			var Offered = new Dictionary<string, JObject>(StringComparer.Ordinal);
			if ((string)Req["tool_choice"] != "none")
				foreach (JToken T in Req["tools"] as JArray ?? new JArray())
					if (T["function"]?["name"] != null) Offered[(string)T["function"]["name"]] = (JObject)T["function"];

			int iUser = -1;
			for (int i = Msgs.Count - 1; i >= 0 && iUser < 0; i--) if ((string)Msgs[i]["role"] == "user") iUser = i;
			string sUser = iUser < 0 ? "" : Text(Msgs[iUser]["content"]);
			// The question is the last user message that is not one of the loop's own nudges.
			string sQuestion = sUser;
			for (int i = iUser; i >= 0; i--)
				if ((string)Msgs[i]["role"] == "user" && !NoToolsRx.IsMatch(Text(Msgs[i]["content"])) && !Text(Msgs[i]["content"]).StartsWith("Please state", StringComparison.Ordinal))
				{ sQuestion = Text(Msgs[i]["content"]); break; }

			List<Done> Calls = ToolsSince(Msgs, LastRealUser(Msgs, iUser));
			bool bNoTools = Offered.Count == 0 || NoToolsRx.IsMatch(sUser);
			bool bLoop = sModel.IndexOf("loop", StringComparison.OrdinalIgnoreCase) >= 0;

			if (!bNoTools && (Calls.Count == 0 || bLoop))
			{
				if (sQuestion.IndexOf("ask me", StringComparison.OrdinalIgnoreCase) >= 0 && Offered.ContainsKey("ask_user"))
					return CallTool("ask_user", new JObject { ["questions"] = new JArray(new JObject { ["question"] = "Which do you mean?", ["options"] = new JArray("Projects", "Tasks") }) });
				if (Offered.ContainsKey("get_schema")) return CallTool("get_schema", new JObject());
				if (Offered.ContainsKey("query"))
				{
					string sE = PickEntity(sQuestion, EntityEnum(Offered["query"]).Select(n => new KeyValuePair<string, string>(n, "")).ToList());
					if (sE != null) return CallTool("query", new JObject { ["entity"] = sE, ["limit"] = 10 });
				}
			}
			if (!bNoTools && Calls.Count > 0)
			{
				Done Last = Calls[Calls.Count - 1];
				JObject R = Parse(Last.Result);
				bool bError = R != null && R["error"] != null;
				if (!bError && Last.Name == "get_schema" && R != null && R["entities"] is JArray && R["fields"] == null
					&& Offered.ContainsKey("query") && !Calls.Any(c => c.Name == "query"))
				{
					var Entities = ((JArray)R["entities"]).Select(e => e.Type == JTokenType.Object
						? new KeyValuePair<string, string>((string)e["name"] ?? "", (string)e["description"] ?? "")
						: new KeyValuePair<string, string>((string)e ?? "", "")).ToList();
					string sE = PickEntity(sQuestion, Entities);
					if (sE != null) return CallTool("get_schema", new JObject { ["entity"] = sE });
				}
				// "move the 'Design' task one week later": the change is proposed for the tasks so named.
				JObject Change = ChangeRequest(sQuestion);
				if (!bError && Last.Name == "get_schema" && R != null && R["fields"] is JArray && Change != null && Offered.ContainsKey("propose_changes") && !Calls.Any(c => c.Name == "propose_changes"))
					return CallTool("propose_changes", new JObject { ["operations"] = new JArray(Change) });
				if (!bError && Last.Name == "get_schema" && R != null && R["fields"] is JArray && Offered.ContainsKey("query") && !Calls.Any(c => c.Name == "query"))
					return CallTool("query", BuildQuery((string)R["entity"] ?? (string)Last.Args["entity"], (JArray)R["fields"], sQuestion));
			}
			// Asked for a JSON response format, the answer is JSON of the requested shape.
			string sFormat = (string)Req["response_format"]?["type"];
			if (sFormat == "json_schema" || sFormat == "json_object")
				return new Reply { Text = JsonAnswer(Msgs, iUser, sQuestion, Req["response_format"]["json_schema"]?["schema"] as JObject).ToString(Formatting.None) };
			if (Calls.Count > 0)
			{
				Done Last = Calls.LastOrDefault(c => c.Result != null) ?? Calls[Calls.Count - 1];
				return new Reply { Text = Summarise(Last) };
			}
			return new Reply { Text = sQuestion.Length == 0 ? "Hello. What would you like to know?" : "You asked: \"" + Clip(sQuestion, 200) + "\". I have no data tools in this chat, so I can only answer in general terms." };
		}

		static readonly Regex MoveRx = new Regex(@"\b(?:move|shift|push|delay|postpone|bring)\b.*?\b(\d+|an?|one|two|three|four)\s+(day|week)s?\s+(later|earlier|sooner)", RegexOptions.IgnoreCase);

		// A set_property operation for a request to move named tasks' dates, or null.
		static JObject ChangeRequest(string sQuestion)
		{
			Match m = MoveRx.Match(sQuestion);
			Match qm = QuotedRx.Match(sQuestion);
			if (!m.Success || !qm.Success) return null;
			string sN = m.Groups[1].Value.ToLowerInvariant();
			int n = sN == "two" ? 2 : sN == "three" ? 3 : sN == "four" ? 4 : int.TryParse(sN, out int k) ? k : 1;
			n *= m.Groups[2].Value.ToLowerInvariant() == "week" ? 7 : 1;
			if (m.Groups[3].Value.ToLowerInvariant() != "later") n = -n;
			string sProperty = Regex.IsMatch(sQuestion, @"\b(finish|due|end)\b", RegexOptions.IgnoreCase) ? "FinishDate" : "StartDate";
			return new JObject
			{
				["op"] = "set_property",
				["scope"] = new JObject { ["filters"] = new JArray(new JObject { ["field"] = "Name", ["op"] = "=", ["value"] = qm.Groups[1].Value }) },
				["property"] = sProperty, ["mode"] = "adjust", ["value"] = new JObject { ["add_days"] = n }
			};
		}

		// The JSON answer: the schema's shape (json_object: the data's own) filled from the last
		// project/task data in the conversation, the program's or an earlier answer. A request to
		// move a named task's dates moves them; every other task comes back as it was.
		static JToken JsonAnswer(JArray Msgs, int iUser, string sQuestion, JObject Schema)
		{
			JObject Data = null;
			for (int i = Msgs.Count - 1; i >= 0 && Data == null; i--)
			{
				string s = Text(Msgs[i]["content"]);
				Data = DataIn(s);
				// Data sent with the question: the question is the words after it.
				if (Data != null && i == iUser) sQuestion = s.Substring(s.LastIndexOf('}') + 1).Trim();
			}
			JObject Project = Data?["project"] as JObject ?? new JObject { ["tasks"] = Data?["tasks"] ?? new JArray() };
			List<JObject> Tasks = (Project["tasks"] as JArray ?? new JArray()).OfType<JObject>().ToList();
			string sName = string.IsNullOrEmpty((string)Project["name"]) ? "the data" : (string)Project["name"], sShort, sDetail;
			JObject Change = ChangeRequest(sQuestion);
			if (Data == null)
			{
				sShort = "You asked: \"" + Clip(sQuestion, 200) + "\". There is no project or task data in this chat, so nothing was changed.";
				sDetail = sShort;
			}
			else if (Change != null)
			{
				string sTask = (string)Change["scope"]["filters"][0]["value"];
				int nDays = (int)Change["value"]["add_days"];
				var Moved = Tasks.Where(t => string.Equals((string)t["name"], sTask, StringComparison.OrdinalIgnoreCase)).ToList();
				var Before = Moved.Select(DatesOf).ToList();
				foreach (JObject T in Moved)
					foreach (string sKey in (string)Change["property"] == "FinishDate" ? new[] { "finish_date" } : new[] { "start_date", "finish_date" })
						T[sKey] = AddDays(T[sKey], nDays);
				sShort = Moved.Count == 0 ? "There is no task named '" + sTask + "' in " + sName + ", so nothing was changed."
					: "Moved '" + sTask + "' " + Math.Abs(nDays) + (Math.Abs(nDays) == 1 ? " day " : " days ") + (nDays > 0 ? "later" : "earlier") + " (" + DatesOf(Moved[0]) + ").";
				int nOther = Tasks.Count - Moved.Count;
				sDetail = string.Join("\n", Moved.Select((t, n) => (string)t["name"] + ": was " + Before[n] + "; now " + DatesOf(t) + "."))
					+ (Moved.Count == 0 ? sShort : nOther == 0 ? "" : "\nThe other " + nOther + (nOther == 1 ? " task is" : " tasks are") + " unchanged.");
			}
			else
			{
				string sFirst = Tasks.Select(t => (string)t["start_date"]).Where(d => d != null).DefaultIfEmpty("").Min();
				string sLast = Tasks.Select(t => (string)t["finish_date"]).Where(d => d != null).DefaultIfEmpty("").Max();
				sShort = "There " + (Tasks.Count == 1 ? "is 1 task" : "are " + Tasks.Count + " tasks") + " in " + sName + (sFirst.Length > 0 ? ", " + (sFirst + " to " + sLast).Replace('T', ' ') : "") + ". Nothing was changed.";
				sDetail = string.Concat(Tasks.Select(t => (string)t["name"] + ": " + DatesOf(t) + ", " + Value(t["duration_hours"]) + " hours\n")) + "No change was asked for, so every task is as it was.";
			}
			return Fill(Schema, new JObject { ["ShortSummary"] = sShort, ["DetailedSummary"] = sDetail, ["project"] = Project, ["new_resources"] = new JArray() });
		}

		// The first JSON object in the text that holds "project" or "tasks", or null.
		static JObject DataIn(string s)
		{
			for (int i = s.IndexOf('{'); i >= 0; i = s.IndexOf('{', i + 1))
				try
				{
					JObject O = JObject.Load(new JsonTextReader(new System.IO.StringReader(s.Substring(i))) { DateParseHandling = DateParseHandling.None });
					if (O["project"] is JObject || O["tasks"] is JArray) return O;
				}
				catch (JsonException) { }
			return null;
		}

		static string DatesOf(JObject Task) { return ("start " + Value(Task["start_date"]) + ", finish " + Value(Task["finish_date"])).Replace('T', ' '); }

		static JToken AddDays(JToken Date, int nDays)
		{
			string s = Date?.Type == JTokenType.String ? (string)Date : null;
			if (s == null || !DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d)) return Date;
			return d.AddDays(nDays).ToString(s.Length > 10 ? "s" : "yyyy-MM-dd", CultureInfo.InvariantCulture);
		}

		// A value of the schema's shape from v: an object's properties each from v's, an array's
		// items (a comma list counts as one), a missing value null where allowed, else empty.
		static JToken Fill(JToken Schema, JToken v)
		{
			if (Schema == null) return v ?? JValue.CreateNull();
			List<string> Types = Schema["type"] is JArray A ? A.Select(t => (string)t).ToList() : new List<string> { (string)Schema["type"] ?? "" };
			if (Types.Contains("object") && (v is JObject || !Types.Contains("null")))
				return new JObject((Schema["properties"] as JObject ?? new JObject()).Properties().Select(p => new JProperty(p.Name, Fill(p.Value, (v as JObject)?[p.Name]))));
			if (Types.Contains("array") && v is JArray L) return new JArray(L.Select(x => Fill(Schema["items"], x)));
			if (Types.Contains("array") && v?.Type == JTokenType.String)
				return new JArray(((string)v).Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).Select(x => Fill(Schema["items"], x)));
			if (v != null && v.Type != JTokenType.Null) return v;
			if (Types.Contains("null")) return JValue.CreateNull();
			return Types[0] == "string" ? (JToken)"" : Types[0] == "boolean" ? (JToken)false : Types[0] == "array" ? new JArray() : Types[0] == "number" || Types[0] == "integer" ? (JToken)0 : JValue.CreateNull();
		}

		public static JObject Usage(string sRequestBody, Reply R)
		{
			int nPrompt = (sRequestBody ?? "").Length / 4 + 1;
			int nOut = ((R.Text ?? "").Length + R.ToolCalls.Sum(c => c.Name.Length + c.Arguments.Length)) / 4 + 1;
			return new JObject { ["prompt_tokens"] = nPrompt, ["completion_tokens"] = nOut, ["total_tokens"] = nPrompt + nOut };
		}

		static Reply CallTool(string sName, JObject Args)
		{
			Reply R = new Reply();
			R.ToolCalls.Add(new Call { Name = sName, Arguments = Args.ToString(Formatting.None) });
			return R;
		}

		// The text of a message's content: a string, or the text parts of an array.
		static string Text(JToken Content)
		{
			if (Content == null || Content.Type == JTokenType.Null) return "";
			if (Content.Type == JTokenType.String) return (string)Content;
			if (Content is JArray A) return string.Join("\n", A.Where(p => p["text"] != null).Select(p => (string)p["text"]));
			return Content.ToString();
		}

		// The last user message that starts a question (not a nudge the client added).
		static int LastRealUser(JArray Msgs, int iUser)
		{
			for (int i = iUser; i >= 0; i--)
			{
				if ((string)Msgs[i]["role"] != "user") continue;
				string s = Text(Msgs[i]["content"]);
				if (NoToolsRx.IsMatch(s) || s.StartsWith("Please state", StringComparison.Ordinal) || s.StartsWith("That tool call was rejected", StringComparison.Ordinal)
					|| s.StartsWith("You have not done that", StringComparison.Ordinal) || s.StartsWith("Your last tool call", StringComparison.Ordinal)) continue;
				return i;
			}
			return iUser;
		}

		static List<Done> ToolsSince(JArray Msgs, int iFrom)
		{
			var L = new List<Done>();
			var ById = new Dictionary<string, Done>();
			for (int i = Math.Max(0, iFrom + 1); i < Msgs.Count; i++)
			{
				JToken M = Msgs[i];
				if ((string)M["role"] == "assistant" && M["tool_calls"] is JArray TC)
					foreach (JToken c in TC)
					{
						Done D = new Done { Name = (string)c["function"]?["name"] ?? "", Args = Parse((string)c["function"]?["arguments"]) ?? new JObject() };
						L.Add(D);
						if (c["id"] != null) ById[(string)c["id"]] = D;
					}
				if ((string)M["role"] == "tool" && M["tool_call_id"] != null && ById.TryGetValue((string)M["tool_call_id"], out Done R))
					R.Result = Text(M["content"]);
			}
			return L;
		}

		static JObject Parse(string s)
		{
			try { return string.IsNullOrWhiteSpace(s) ? null : JToken.Parse(s) as JObject; }
			catch (JsonException) { return null; }
		}

		static IEnumerable<string> EntityEnum(JObject Function)
		{
			return (Function["parameters"]?["properties"]?["entity"]?["enum"] as JArray ?? new JArray()).Select(t => (string)t);
		}

		static List<string> Words(string s)
		{
			return Regex.Split((s ?? "").ToLowerInvariant(), "[^a-z0-9]+").Where(w => w.Length >= 3).ToList();
		}

		// "ProjectTasks" gives project, tasks.
		static List<string> NameWords(string sName)
		{
			return Regex.Matches(sName ?? "", "[A-Z]+(?![a-z])|[A-Z]?[a-z]+|[0-9]+").Cast<Match>().Select(m => m.Value.ToLowerInvariant()).ToList();
		}

		static string Stem(string w) { return w.Length > 4 ? w.Substring(0, 4) : w; }

		// The entity whose name the words name best, its description breaking ties.
		static string PickEntity(string sQuestion, List<KeyValuePair<string, string>> Entities)
		{
			HashSet<string> Asked = new HashSet<string>(Words(sQuestion).Select(Stem));
			string sBest = null;
			double dBest = 0;
			foreach (var E in Entities.Where(e => e.Key.Length > 0))
			{
				List<string> N = NameWords(E.Key);
				int nName = N.Count(w => Asked.Contains(Stem(w)));
				int nDesc = Words(E.Value).Select(Stem).Distinct().Count(w => Asked.Contains(w));
				double d = 3 * nName + (N.Count > 0 && nName == N.Count ? 2 : 0) + 0.5 * nDesc;
				if (d > dBest) { dBest = d; sBest = E.Key; }
			}
			return sBest;
		}

		// A query from the entity's field lines ("Name: type [flags] description") and the words.
		static JObject BuildQuery(string sEntity, JArray FieldLines, string sQuestion)
		{
			var Fields = FieldLines.Select(t => (string)t ?? "").Select(l =>
			{
				int c = l.IndexOf(':');
				string sName = c > 0 ? l.Substring(0, c).Trim() : l.Trim();
				string sRest = c > 0 ? l.Substring(c + 1).Trim() : "";
				string sType = sRest.Split(' ')[0];
				Match m = Regex.Match(sRest, @"\[([^\]]*)\]");
				var Flags = new HashSet<string>(m.Success ? m.Groups[1].Value.Split(',') : new string[0]);
				return new { Name = sName, Type = sType, Flags = Flags };
			}).Where(f => f.Name.Length > 0).ToList();
			HashSet<string> Asked = new HashSet<string>(Words(sQuestion).Select(Stem));
			var Named = Fields.Where(f => f.Name != "Id" && NameWords(f.Name).Any(w => Asked.Contains(Stem(w)))).ToList();
			JObject Q = new JObject { ["entity"] = sEntity };

			Match g = GroupRx.Match(sQuestion);
			var Group = g.Success ? Fields.FirstOrDefault(f => f.Flags.Contains("group") && NameWords(f.Name).Any(w => Stem(w) == Stem(g.Groups[1].Value.ToLowerInvariant()))
				&& !(NameWords(f.Name).Last() == "id")) : null;
			// "how many hours" totals a number field the words name; "how many projects" counts.
			bool bNamedNumber = Named.Any(f => f.Type == "number" && f.Flags.Contains("sum"));
			string sAgg = AvgRx.IsMatch(sQuestion) ? "avg" : SumRx.IsMatch(sQuestion) || (CountRx.IsMatch(sQuestion) && bNamedNumber) ? "sum" : null;
			var Measure = sAgg == null ? null : (Named.FirstOrDefault(f => f.Type == "number" && f.Flags.Contains(sAgg))
				?? Fields.FirstOrDefault(f => f.Type == "number" && f.Flags.Contains(sAgg)));
			if (Measure != null)
				Q["metric"] = sAgg + ":" + Measure.Name;
			else if (CountRx.IsMatch(sQuestion) || sAgg != null)
				Q["metric"] = "count";
			if (Q["metric"] != null && Group != null) Q["group_by"] = new JArray(Group.Name);
			if (Q["metric"] == null)
			{
				var Show = Named.Where(f => f.Type != "guid").Take(5).Select(f => f.Name).ToList();
				if (!Show.Contains("Name") && Fields.Any(f => f.Name == "Name")) Show.Insert(0, "Name");
				if (Show.Count == 0) Show.AddRange(Fields.Where(f => f.Type != "guid").Take(4).Select(f => f.Name));
				Q["fields"] = new JArray(Show);
				Q["limit"] = 10;
			}

			var Filters = new JArray();
			Match qm = QuotedRx.Match(sQuestion);
			var NameField = Fields.FirstOrDefault(f => f.Name == "Name") ?? Fields.FirstOrDefault(f => f.Type == "text" && f.Flags.Contains("filter"));
			if (qm.Success && NameField != null)
				Filters.Add(new JObject { ["field"] = NameField.Name, ["op"] = "contains", ["value"] = qm.Groups[1].Value });
			Match ym = YearRx.Match(sQuestion);
			var DateField = Fields.FirstOrDefault(f => (f.Type == "datetime" || f.Type == "date") && f.Flags.Contains("filter"));
			if (ym.Success && DateField != null)
			{
				int y = int.Parse(ym.Value, CultureInfo.InvariantCulture);
				Filters.Add(new JObject { ["field"] = DateField.Name, ["op"] = ">=", ["value"] = y + "-01-01" });
				Filters.Add(new JObject { ["field"] = DateField.Name, ["op"] = "<", ["value"] = (y + 1) + "-01-01" });
			}
			if (Filters.Count > 0) Q["filters"] = Filters;
			return Q;
		}

		// The answer in words from the last tool result.
		static string Summarise(Done D)
		{
			JObject R = Parse(D.Result);
			if (R == null) return D.Result == null ? "I could not get a result for that." : "The " + D.Name + " lookup returned: " + Clip(D.Result, 300);
			if (R["error"] != null) return "I could not look that up: " + (string)R["error"];
			string sEntity = (string)R["entity"] ?? (string)D.Args["entity"] ?? "the data";
			if (R["rows"] is JArray Rows)
			{
				string sMetric = (string)R["metric"];
				if (Rows.Count == 0) return "No " + sEntity + " rows match the question.";
				if (sMetric != null && Rows.Count == 1 && ((JObject)Rows[0]).Count == 1 && Rows[0]["value"] != null)
					return "The " + sMetric + " of " + sEntity + " is " + Value(Rows[0]["value"]) + ".";
				var Sb = new StringBuilder();
				string sTotal = R["total_matching"] != null ? " of " + Value(R["total_matching"]) : "";
				Sb.Append(sMetric != null ? sMetric + " of " + sEntity + ":" : sEntity + ": " + Rows.Count + sTotal + " row" + (Rows.Count == 1 ? "" : "s") + ":");
				foreach (JObject Row in Rows.Take(10).OfType<JObject>())
					Sb.Append("\n- " + string.Join(", ", Row.Properties().Select(p => p.Name + ": " + Value(p.Value))));
				if (Rows.Count > 10) Sb.Append("\n(and " + (Rows.Count - 10) + " more)");
				return Sb.ToString();
			}
			if (D.Name == "propose_changes")
				return "I have proposed the change (" + Clip(R.ToString(Formatting.None), 200) + "). Nothing is written yet: check the preview and click Apply.";
			if (R["matches"] is JArray Matches)
				return Matches.Count == 0 ? "Nothing is named that." : "Found " + string.Join("; ", Matches.Take(10).Select(m => (string)m["type"] + " " + (string)m["name"]));
			if (R["entities"] is JArray Ents)
				return "There are " + Ents.Count + " kinds of data: " + string.Join(", ", Ents.Select(e => e.Type == JTokenType.Object ? (string)e["name"] : (string)e)) + ".";
			return "The " + D.Name + " lookup returned: " + Clip(R.ToString(Formatting.None), 300);
		}

		static string Value(JToken v)
		{
			if (v == null || v.Type == JTokenType.Null) return "(none)";
			if (v.Type == JTokenType.Float) return ((double)v).ToString("0.##", CultureInfo.InvariantCulture);
			return v.Type == JTokenType.String ? (string)v : v.ToString(Formatting.None);
		}

		static string Clip(string s, int n) { s = s ?? ""; return s.Length > n ? s.Substring(0, n) + "..." : s; }
	}
}
