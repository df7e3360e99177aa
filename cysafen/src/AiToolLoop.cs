using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using OpenAI.Chat;

namespace cysafen
{
    // One tool call as it happened. ResultChars is the length of the result the model
    // had returned to it, which is a rough measure of cost since results go back into
    // the conversation and get resent on every later step.
    public class AiToolCallRecord
    {
        public int Turn;
        public int Round;
        public string Name = "";
        public string Arguments = "";
        public int ElapsedMs;
        public bool bError;
        public int ResultChars;
    }

    // The signed-in user changed while a turn was running. The conversation belonged
    // to the previous person, so the response must be abandoned rather than shown or
    // written into the new session.
    public class AiLoginChangedException : Exception
    {
        public AiLoginChangedException() : base("The signed-in user changed.")
        {
        }
    }

    // The tool loop itself, run client side: the model never sees a login or a
    // password, it sees a list of tools and a reply.
    public static class AiToolLoop
    {
        /// <summary>
        /// Nudges and rejected calls end with continue, so they use up rounds too. A turn makes at
        /// most eight model calls with tools, plus the one wrap-up call.
        /// </summary>
        public const int MaxToolRounds = 8;
        // A panel is at most three questions of at most six options, shown at once in
        // small type without scrolling.
        public const int MaxAskOptions = 6;
        public const int MaxAskQuestions = 3;
        // What the user is shown when the model cannot call a tool at all: their role
        // lacks the tool, or it asks for an enumerated value they do not have.
        public const string SchemaViolationText = "That is not available to your account.";
        // Separate wording for the other kind of rejection, where the model sent
        // arguments in the wrong shape for the tool rather than an unavailable value.
        public const string MalformedCallText = "I could not build a valid request for that. Try asking in a different way.";
        // Said to the model on the last step so it stops calling tools and answers with
        // what it has. The step cap is otherwise a hard stop.
        public const string WrapUpText = "You have no lookups left. Do not call any tool. State the answer in words using the results above; if you had to choose a measure or a meaning, say which in one short sentence. If the results do not answer the question, say what is missing.";
        // How much of the window a turn may use before the oldest tool results are
        // shortened. The rest is left for the replies and the answer.
        public const double ContextUseLimit = 0.75;
        // What replaces a tool result that is trimmed from an earlier round. The full
        // result has already been acted on by the model, but a later round may want to
        // refer back to it, so the note says to call the tool again rather than saying
        // the data is gone.
        public const string OmittedText = "[earlier result omitted to save space; call the tool again if you still need it]";

        static int EstimateTokens(string t)
        {
            // About three characters a token, plus one so that a null or empty text still counts.
            // For example, 300 characters give 101.
            return (t ?? "").Length / 3 + 1;
        }

        // A rough count of everything that will be sent: the text of each message and the
        // tool calls the model has made. It does not need to be exact, only to notice
        // that the conversation is getting close to the window.
        public static int EstimateTokens(IEnumerable<ChatMessage> Msgs, int nFixedOverhead = 0)
        {
            int n = nFixedOverhead;
            foreach (ChatMessage m in Msgs)
            {
                foreach (ChatMessageContentPart p in m.Content)
                {
                    n += EstimateTokens(p.Text);
                }
                if (m is AssistantChatMessage a)
                {
                    foreach (ChatToolCall c in a.ToolCalls)
                    {
                        // The call's name and arguments are resent with the history, so they count
                        // like text.
                        n += EstimateTokens(c.FunctionName) + EstimateTokens(c.FunctionArguments.ToString());
                    }
                }
                // A fixed allowance per message for the role and framing that the text does not
                // show.
                n += 4;
            }
            return n;
        }
        static readonly Regex AnnounceRx = new Regex(@"\b(?:I will|I'll|I am going to|I'm going to|let me|first,? I)\b", RegexOptions.IgnoreCase);
        static readonly Regex AskIdRx = new Regex(@"\b(?:ids?|identifiers?)\b", RegexOptions.IgnoreCase);
        public static bool AnnouncesAction(string sText)
        {
            // a question is not a statement of intent, however it is worded
            return !string.IsNullOrWhiteSpace(sText) && sText.IndexOf('?') < 0 && AnnounceRx.IsMatch(sText);
        }

        // Ids are internal, so asking the user for one is the model giving up on the data
        // rather than waiting for an answer, and the same nudge applies.
        public static bool AsksForId(string sText)
        {
            // Word boundaries keep "idea" or "valid" from matching. A question mark is required.
            return !string.IsNullOrWhiteSpace(sText) && sText.IndexOf('?') >= 0 && AskIdRx.IsMatch(sText);
        }

        // True when the tool result the model has just seen says a lookup went wrong. Only
        // then is the model pushed to act, because a result that did arrive with data in it
        // is the answer and must not be questioned.
        static bool LastToolResultWasError(List<ChatMessage> Messages)
        {
            // the second last message when the assistant's reply is the last one
            if (Messages.Count >= 2 && Messages[Messages.Count - 2] is ToolChatMessage tm && tm.Content.Count > 0)
            {
                // This only recognises a result whose first characters are exactly {"error". The
                // loop's own error results have that form.
                return (tm.Content[0].Text ?? "").StartsWith("{\"error\"", StringComparison.Ordinal);
            }
            return false;
        }

        // Shortens the oldest tool results, which are made to be read once. The question
        // itself, the user's own words and the model's replies are kept, because the
        // answer depends on them. Returns how many results were shortened.
        public static int TrimToBudget(List<ChatMessage> Messages, int nMaxContextTokens, int nFixedOverhead = 0)
        {
            // A window of zero or less means no budget is known, so nothing is trimmed.
            if (nMaxContextTokens <= 0) {
                return 0;
            }
            // For example, a 128000-token window gives a limit of 96000.
            int nLimit = (int)(nMaxContextTokens * ContextUseLimit);
            int nTrimmed = 0;
            // never trim the results the model is about to act on, nor the question
            int nProtected = -1;
            // If there is no tool result at all, nProtected stays -1 and nothing is trimmed.
            for (int i = Messages.Count - 1; i >= 0; i--) {
                if (Messages[i] is ToolChatMessage) {
                    nProtected = i;
                    // the same round's other results sit directly before it
                    while (nProtected > 0 && Messages[nProtected - 1] is ToolChatMessage) {
                        nProtected--;
                    }
                    break;
                }
            }
            // The whole conversation is re-estimated after each replacement, so trimming stops at
            // the first result that brings it under the limit. The oldest results go first.
            for (int i = 0; i < nProtected && EstimateTokens(Messages, nFixedOverhead) > nLimit; i++)
            {
                // Results that are already replaced, or shorter than 120 characters, are left
                // alone. Swapping them for the note would save little or nothing.
                if (Messages[i] is ToolChatMessage t && t.Content.Count > 0 && t.Content[0].Text != OmittedText && t.Content[0].Text.Length >= 120)
                {
                    // The call id is kept, so the assistant's call still has an answer and the
                    // history stays valid.
                    Messages[i] = new ToolChatMessage(t.ToolCallId, OmittedText);
                    nTrimmed++;
                }
            }
            return nTrimmed;
        }

        // RunTool(name, argumentsJson) returns the result JSON that goes back to the
        // model. The host decides what to expose: tools the signed-in user is not
        // entitled to are simply not offered. Complete is the model call for one round,
        // passed in so the loop can be driven without a configured connection.
        public static async Task<AiLoopResult> RunTurn(List<ChatMessage> Messages, Func<IReadOnlyList<ChatMessage>, Task<ChatCompletion>> Complete, Func<string, string, string> RunTool, Action<string> onStatus = null, Action BeforeRound = null, CancellationToken Token = default(CancellationToken))
        {
            // Each nudge is sent at most once per RunTurn call. A resume starts a new call, so
            // they are all available again.
            bool bNudged = false;
            bool bSchemaNudged = false;
            bool bActionNudged = false;
            for (int nRound = 0; nRound < MaxToolRounds; nRound++)
            {
                // Runs before every model call, including the wrap-up. A throw here ends the turn
                // before anything is sent.
                if (BeforeRound != null) {
                    BeforeRound();
                }
                Token.ThrowIfCancellationRequested();
                ChatCompletion completion;
                try {
                    completion = await Complete(Messages).ConfigureAwait(false);
                }
                catch (AiToolSchemaViolation schemaEx) {
                    // Two shapes arrive here and each wants different advice. An enumerated
                    // value is one the model may simply have invented, so it is pointed at
                    // the values on offer. A malformed argument, such as an array sent
                    // where the tool wants a single string, is one it knows and got wrong,
                    // so it needs the shape rather than the advice about using what exists.
                    bool bMalformed = schemaEx.IsMalformedArguments;
                    // A second rejection in the same turn ends it with fixed text. The rejected
                    // call was never added, so no call is left unanswered.
                    if (bSchemaNudged) {
                        return new AiLoopResult { Text = bMalformed ? MalformedCallText : SchemaViolationText };
                    }
                    bSchemaNudged = true;
                    if (bMalformed) {
                        string sDetail = schemaEx.Detail;
                        Messages.Add(new UserChatMessage("That tool call was rejected because an argument had the wrong form" + (sDetail.Length > 0 ? " (" + sDetail + ")" : "") + ". Call the tool again with every argument in the form its definition shows: an array where it shows an array, a string where it shows a string."));
                        continue;
                    }
                    Messages.Add(new UserChatMessage("That tool call was rejected because it used a value that is not one of the allowed values. If the user asked for something that is not offered to this user, say that it is not available to them. Otherwise call the tool again using only the allowed values."));
                    continue;
                }
                // Added before the calls are handled, so each tool result follows the message that
                // made its call.
                Messages.Add(new AssistantChatMessage(completion));
                // Any finish other than a tool call, such as stop or length, is taken as the final
                // reply.
                if (completion.FinishReason != ChatFinishReason.ToolCalls)
                {
                    string sText = completion.Content.Count > 0 ? completion.Content[0].Text : "";
                    if (string.IsNullOrWhiteSpace(sText) && !bNudged)
                    {
                        bNudged = true;
                        // On a later round the data may already be in the history, so the model is
                        // asked only to put it into words.
                        Messages.Add(new UserChatMessage(nRound > 0 ? "Please state the answer in words, using the results above." : "Your reply was empty. Use the tools to look up the data, then state the answer in words."));
                        continue;
                    }
                    // "I will get..." followed by no call is the model finishing a tool turn
                    // without making one, and the words go no further. After a failed lookup
                    // it is told once to act rather than announce or ask for ids.
                    if (!bActionNudged && LastToolResultWasError(Messages) && (AnnouncesAction(sText) || AsksForId(sText)))
                    {
                        bActionNudged = true;
                        Messages.Add(new UserChatMessage("You have not done that yet. Call the tool now, using what the error message says. Do not ask the user for ids."));
                        continue;
                    }
                    // A second empty reply is returned as it is, because the empty nudge is spent.
                    return new AiLoopResult { Text = sText };
                }
                AiLoopResult pending = null;
                var roundStart = Messages.Count - 1; // the assistant message of this round
                foreach (ChatToolCall call in completion.ToolCalls)
                {
                    // Stopping mid round must leave the history valid: every tool call
                    // needs a result, so undo whatever this round did rather than let the
                    // caller save a conversation whose calls are unanswered.
                    if (Token.IsCancellationRequested)
                    {
                        // This removes this round's assistant message and every result after it.
                        // The history then ends where it stood before this round's model call.
                        Messages.RemoveRange(roundStart, Messages.Count - roundStart);
                        throw new System.OperationCanceledException(Token);
                    }
                    // ask_user never reaches RunTool. It becomes a panel for the caller.
                    if (call.FunctionName == "ask_user")
                    {
                        // The loop never asks the question itself. It returns it, and
                        // the caller can answer now, in another process, much later.
                        if (pending != null)
                        {
                            // One panel at a time: the resume mechanism has a single
                            // answer, and the reply has to be tied to one tool call.
                            Messages.Add(new ToolChatMessage(call.Id, "{\"error\":\"Ask one panel at a time.\"}"));
                            // The extra call still gets a result, so every call id in the round is
                            // answered.
                            continue;
                        }
                        AiLoopResult panel = ParsePanel(call.FunctionArguments.ToString());
                        if (panel.Items.Count == 0)
                        {
                            Messages.Add(new ToolChatMessage(call.Id, "{\"error\":\"ask_user needs a question.\"}"));
                            continue;
                        }
                        // This call stays without a result until ResumeReply or Resume adds one
                        // under AskId. No further completion may be requested before that.
                        panel.AskId = call.Id;
                        pending = panel;
                        // Other calls in the same round still run. The panel is returned only
                        // after they are all answered.
                        continue;
                    }
                    if (onStatus != null) {
                        onStatus("Looking up data (" + call.FunctionName + ")...");
                    }
                    string sResult;
                    try {
                        sResult = RunTool(call.FunctionName, call.FunctionArguments.ToString());
                    }
                    catch (NotSupportedException) {
                        // A tool the entitlement does not allow: undo the round and let
                        // the caller report it.
                        Messages.RemoveRange(roundStart, Messages.Count - roundStart);
                        // Rethrowing with throw keeps the original stack trace for the caller.
                        throw;
                    }
                    catch (AiLoginChangedException) {
                        Messages.RemoveRange(roundStart, Messages.Count - roundStart);
                        throw;
                    }
                    catch (Exception) {
                        // Any other failure becomes an error result the model can react to. The
                        // {"error" prefix is what LastToolResultWasError looks for.
                        sResult = "{\"error\":\"The tool failed unexpectedly. Try different arguments or ask the user.\"}";
                    }
                    Messages.Add(new ToolChatMessage(call.Id, sResult));
                }
                if (pending != null) {
                    return pending;
                }
            }
            // Step budget spent with the model still calling tools. The answer is already
            // sitting in the returned data, so give it one more exchange with tools withheld
            // rather than ending on a fixed sentence, which looks like no answer at all.
            BeforeRound?.Invoke();
            // The login hook and cancellation are checked here as for any round, so the wrap-up is
            // not sent for a changed user.
            Token.ThrowIfCancellationRequested();
            Messages.Add(new UserChatMessage(WrapUpText));
            // The position is taken before the call, so the finally removes this instruction.
            // Exceptions other than AiToolSchemaViolation still propagate after that removal.
            int nWrapUpAt = Messages.Count - 1;
            ChatCompletion wrap = null;
            try
            {
                wrap = await Complete(Messages).ConfigureAwait(false);
            }
            catch (AiToolSchemaViolation)
            {
                // the fixed sentence below answers then
            }
            finally
            {
                // Never leave the instruction in the conversation: it would be resent on every
                // later question and the model would refuse the tools all session.
                Messages.RemoveAt(nWrapUpAt);
            }
            // A wrap-up that still calls tools is discarded, calls included, so no unanswered call
            // enters the history.
            if (wrap != null && wrap.FinishReason != ChatFinishReason.ToolCalls)
            {
                string sText = wrap.Content.Count > 0 ? wrap.Content[0].Text : "";
                if (!string.IsNullOrWhiteSpace(sText))
                {
                    // Keep the assistant turn so the next question has it in context, and so
                    // the saved history is valid: every call in a turn needs an answer.
                    Messages.Add(new AssistantChatMessage(wrap));
                    return new AiLoopResult { Text = sText };
                }
            }
            // Reached when the wrap-up was rejected, still called tools, or was empty.
            return new AiLoopResult { Text = "I couldn't finish that within the allowed number of lookups. Please narrow the question." };
        }

        // An option may arrive as a plain string or as an object. For an object the text
        // is looked for under any of the names a model might give it, and failing those
        // the first string value is taken.
        static string OptionText(object x)
        {
            // Convert.ToString returns an empty string for null, so a null option is dropped later
            // as empty.
            if (!(x is Dictionary<string, object> o))
            {
                return Convert.ToString(x) ?? "";
            }
            foreach (string sKey in new[] { "label", "text", "option", "name", "value", "title" })
            {
                // Nested objects are skipped. Numbers and booleans are taken as text, so {"value":
                // 3} gives "3".
                if (o.TryGetValue(sKey, out object v) && v != null && !(v is Dictionary<string, object>))
                {
                    return Convert.ToString(v);
                }
            }
            // This fallback accepts only strings.
            foreach (object v in o.Values)
            {
                if (v is string s)
                {
                    return s;
                }
            }
            return "";
        }
        static AiAskItem ParseItem(Dictionary<string, object> A)
        {
            var Q = new AiAskItem();
            if (A.TryGetValue("question", out object oQ) && oQ != null) {
                Q.Question = Convert.ToString(oQ).Trim();
            }
            // A string is itself enumerable, so it is excluded to stop one string being read
            // character by character.
            if (A.TryGetValue("options", out object oO) && oO is System.Collections.IEnumerable eO && !(oO is string))
            {
                foreach (object x in eO)
                {
                    string s = OptionText(x).Trim();
                    // Removes a label the model put in front, such as "(B) Revenue" or "a. Units",
                    // because letters are assigned by position. A space must follow, so "A:B" is
                    // kept.
                    s = Regex.Replace(s, @"^\(?[A-Fa-f][\)\.:]\s+", "");
                    // Empty options are dropped before the cap, so the letters follow the kept
                    // options. Anything after the sixth kept option is discarded.
                    if (s.Length > 0 && Q.Options.Count < AiToolLoop.MaxAskOptions) {
                        Q.Options.Add(s.Length > 80 ? s.Substring(0, 80) : s);
                    }
                }
            }
            if (A.TryGetValue("default", out object oD) && oD != null)
            {
                string sD = Convert.ToString(oD).Trim();
                if (sD.Length == 1 && char.IsLetter(sD[0])) {
                    // A letter default counts from A, so "b" gives 1.
                    Q.Default = char.ToUpperInvariant(sD[0]) - 65;
                }
                else if (int.TryParse(sD, out int nd)) {
                    // A number default counts from one, so "2" gives 1 and "0" gives -1.
                    Q.Default = nd - 1;
                }
                else {
                    // A case-insensitive match on option text. -1 when none matches.
                    Q.Default = Q.Options.FindIndex(x => string.Equals(x, sD, StringComparison.OrdinalIgnoreCase));
                }
                // Only the upper end is clamped here. Values below zero stay and are never applied
                // as a default.
                if (Q.Default >= Q.Options.Count) {
                    Q.Default = -1;
                }
            }
            return Q;
        }

        // Returns every question asked in one go, at most three; more are dropped and the
        // panel is marked as truncated. Old one question asks are still read, so nothing
        // already in anyone's conversation breaks.
        public static AiLoopResult ParsePanel(string sArgs)
        {
            var panel = new AiLoopResult();
            try
            {
                Dictionary<string, object> args = AiJson.DeserializeObject(sArgs);
                if (args == null) {
                    return panel;
                }
                if (args.TryGetValue("questions", out object oList) && oList is System.Collections.IEnumerable eList && !(oList is string))
                {
                    foreach (object y in eList)
                    {
                        if (y is Dictionary<string, object> A)
                        {
                            var It = ParseItem(A);
                            if (It.Question.Length > 0) {
                                // Only questions with text count toward the three. Later ones set
                                // the flag and are dropped.
                                if (panel.Items.Count >= AiToolLoop.MaxAskQuestions) {
                                    panel.PanelTruncated = true;
                                }
                                else {
                                    panel.Items.Add(It);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The single-question form, with question and options at the top level.
                    var One = ParseItem(args);
                    if (One.Question.Length > 0) {
                        panel.Items.Add(One);
                    }
                }
            }
            catch (Exception)
            {
                // a malformed ask_user is treated as no question
            }
            return panel;
        }

        /// <summary>
        /// Panel must be the one RunTurn returned, since its AskId names the unanswered ask_user
        /// call.
        /// </summary>
        public static Task<AiLoopResult> ResumeReply(List<ChatMessage> Messages, AiLoopResult Panel, string sReply, Func<IReadOnlyList<ChatMessage>, Task<ChatCompletion>> Complete, Func<string, string, string> RunTool, Action<string> onStatus = null, Action BeforeRound = null, CancellationToken Token = default(CancellationToken))
        {
            Messages.Add(new ToolChatMessage(Panel.AskId, AiAskPanel.ToToolResult(Panel, sReply)));
            return RunTurn(Messages, Complete, RunTool, onStatus, BeforeRound, Token);
        }

        public static Task<AiLoopResult> Resume(List<ChatMessage> Messages, string sAskId, string sAnswer, Func<IReadOnlyList<ChatMessage>, Task<ChatCompletion>> Complete, Func<string, string, string> RunTool, Action<string> onStatus = null)
        {
            // The answer is passed through as raw text, not read against the panel's options.
            Messages.Add(new ToolChatMessage(sAskId, AiJson.Serialize(new Dictionary<string, object> { { "answer", sAnswer } })));
            return RunTurn(Messages, Complete, RunTool, onStatus);
        }

        public static async Task<string> Run(List<ChatMessage> Messages, Func<IReadOnlyList<ChatMessage>, Task<ChatCompletion>> Complete, Func<string, string, string> RunTool, Action<string> onStatus = null)
        {
            AiLoopResult r = await RunTurn(Messages, Complete, RunTool, onStatus).ConfigureAwait(false);
            // A turn that ends on a panel yields AskQuestion in place of an answer. The ask_user
            // call is left without a result in Messages.
            return r.IsQuestion ? r.AskQuestion : r.Text;
        }
    }
}
