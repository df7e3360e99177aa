using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace cysafen
{
    // One data chat, running against live data.
    public class AiDataChatSession
    {
        public AiModelSet Model;
        public AiToolContext Ctx;
        public string sAiModelSetId = "";

        private CancellationTokenSource Cts;
        /// <summary>
        /// Volatile because IsRunning, IsClosed, Cancel and RunTurnCore's finally touch these flags
        /// without taking StateLock.
        /// </summary>
        private volatile bool bRunning;
        private volatile bool bClosed;
        private readonly object StateLock = new object();

        public bool IsRunning { get { return bRunning; } }
        public bool IsClosed { get { return bClosed; } }

        // ---------------- creating ----------------

        public static AiDataChatSession Create(GlobalVars GlobalVars, string sAiModelSetId,
                                               out string sError,
                                               string sSelectedProjectId = null,
                                               AiScopeRequest ScopeRequest = null)
        {
            // Returns null with sError set on any failure. The checks run in this order, and the
            // session is built only after all of them pass.
            sError = "";

            // Before anything is constructed: the tools do not run against a local database.
            if (GlobalVars.bMsAccess)
            {
                sError = new AiToolsNotSupportedException().Message;
                return null;
            }

            AiModelSet Model = new AiModelSet(GlobalVars);

            if (string.IsNullOrEmpty(sAiModelSetId) || Model.QueryById(sAiModelSetId) != 1)
            {
                sError = "AI model cannot be loaded";
                return null;
            }

            if (Model.HasExclusionFlag(AiModelSet.EF_DATABASE_ACCESS))
            {
                sError = "Database access is turned off for this AI model.";
                return null;
            }

            if (!Model.TryCreateAiClientAndGetChatClient(AiModelSet.ToolChatTimeout)
                || !Model.HasAiChatClient())
            {
                sError = "The AI model could not be started.";
                return null;
            }

            Model.bDataChat = true;
            Model.CreateChatLog();
            Model.AddToChatLog("Ask about your FenmeNex data. "
                + "For example: How many hours were logged last month?", "App");

            AiToolContext Ctx = new AiToolContext(GlobalVars);
            Ctx.AiModelSetId = sAiModelSetId;

            if (!string.IsNullOrEmpty(sSelectedProjectId))
            {
                // Set before any scope request is built, so BuildScope receives a context that
                // already holds it.
                AiToolSet.SetSelectedProject(Ctx, sSelectedProjectId, false, "");
            }

            if (ScopeRequest != null)
            {
                // The origin decides what a scope may do with no project of its own.
                Ctx.EntryPoint = ScopeRequest.EntryPoint ?? "";
            }

            // A KindNone request still sets EntryPoint above but builds no scope.
            if (ScopeRequest != null && ScopeRequest.Kind != AiToolScope.KindNone)
            {
                string sError2;
                AiToolScope Scope = AiToolSet.BuildScope(Ctx, ScopeRequest, out sError2);

                if (Scope != null)
                {
                    AiToolSet.ApplyScope(Ctx, Scope, false);
                    Model.AddToChatLog("Scope: " + AiToolScope.Describe(Ctx).Description, "App");
                }
                else
                {
                    // Not an error: the chat still starts, only with no scope.
                    Model.AddToChatLog("The selection could not be used: " + sError2
                        + " The chat starts with no scope.", "App");
                }
            }

            AiDataChatSession S = new AiDataChatSession();
            S.Model = Model;
            S.Ctx = Ctx;
            S.sAiModelSetId = sAiModelSetId;
            return S;
        }

        // ---------------- one turn ----------------

        // Claims the model BEFORE the turn starts. The caller clears its question panel and
        // sets its Busy flag based on the answer, so nothing may be awaited in between - a
        // second Send arriving during that gap would read Busy = false and line two turns up
        // against the same database and the same conversation history.
        public string BeginTurn(string sText, out CancellationToken Token)
        {
            // A refused turn leaves Token as None. A closed chat also returns an empty string, so
            // an empty return alone does not mean the turn started. A non-empty return is a
            // message for the user.
            Token = CancellationToken.None;

            lock (StateLock)
            {
                if (bClosed) return "";

                if (bRunning) return "Still working on the previous question.";

                // Once the chat is closed, every later BeginTurn and ChangeScope is refused;
                // nothing here reopens it.
                if (!Ctx.IsSameLogin())
                {
                    Model.ResetToolChat();
                    Model.AddToChatLog("The signed-in user changed. This data chat is closed; "
                        + "start a new one.", "App");
                    bClosed = true;
                    return "";
                }

                // The refresh and failover preparation run under the lock and before bRunning is
                // set, so no second turn can start against half-prepared state.
                Ctx.Refresh(true);
                Ctx.bTurnRunning = true;
                Model.PreparedFailoverModelIds = Model.ResolveFailoverModelIds();
                Model.PrepareFailover();

                // Logged before the turn runs, so the question stays in the log even if the turn
                // is cancelled or fails.
                Model.AddToChatLog(sText, "You");

                bRunning = true;
                Cts = new CancellationTokenSource();
                Token = Cts.Token;
            }

            return "";
        }

        /// <summary>
        /// Takes the Token from BeginTurn. RunTurnCore's finally clears the flags BeginTurn set,
        /// whatever the outcome.
        /// </summary>
        public Task<AiTurnOutcome> RunTurnAsync(string sText, CancellationToken Token,
                                                Action<string> onStatus)
        {
            // Task.Run keeps the LLM call off the UI thread.
            return Task.Run(() => RunTurnCore(sText, Token, onStatus));
        }

        private async Task<AiTurnOutcome> RunTurnCore(string sText, CancellationToken Token,
                                                      Action<string> onStatus)
        {
            AiTurnOutcome Out = new AiTurnOutcome();

            try
            {
                AiLoopResult R = await Model.SendChatMessageWithTools(
                    sText, Ctx, Token, onStatus).ConfigureAwait(false);

                // No ids reach the user, whether in the reply or in a question the model asks.
                R.Text = AiToolSet.HideIds(R.Text);

                foreach (AiAskItem item in R.Items)
                {
                    item.Question = AiToolSet.HideIds(item.Question);
                    for (int i = 0; i < item.Options.Count; i++)
                    {
                        item.Options[i] = AiToolSet.HideIds(item.Options[i]);
                    }
                }

                // Checked before Failed, so a result marked as both is shown as a question.
                if (R.IsQuestion)
                {
                    Model.AddToChatLog(FormatPanel(R), "AI");
                    // Every exit that produces output logs pending exports and proposals after its
                    // own chat entry; the cancel path clears them instead.
                    Model.LogPendingExports(Ctx);
                    Model.LogPendingProposals(Ctx);
                    Out.State = AiTurnOutcome.StateAsk;
                    Out.Panel = R;
                    return Out;
                }

                if (R.Failed)
                {
                    Model.AddToChatLog(R.Text, "App");
                    Model.LogPendingExports(Ctx);
                    Model.LogPendingProposals(Ctx);
                    Out.State = AiTurnOutcome.StateFailed;
                    Out.Reply = R.Text;
                    return Out;
                }

                string sReply = string.IsNullOrWhiteSpace(R.Text)
                    ? "The AI gave no answer. Try asking again in different words."
                    : R.Text;

                // The newest proposal is the only one this turn could have written.
                AiProposal op = Ctx.PendingProposalLogs.LastOrDefault();
                if (op != null && op.IsOpen)
                {
                    sReply = sReply + "\r\n\r\n" + op.CountLine();
                }
                else if (Ctx.TurnProposeCalls == 0
                         && Regex.IsMatch(sReply, "click Apply|check the preview|I (have )?proposed",
                                          RegexOptions.IgnoreCase))
                {
                    // A reply that promises a change no tool call prepared is corrected by
                    // appending, so whatever the model did say survives.
                    sReply = sReply + "\r\n\r\nNo change was prepared, so there is nothing to apply. "
                        + "Try asking again in different words.";
                }

                // The scope line is added only to completed answers, never to questions or
                // failures.
                sReply = sReply + "\r\n\r\n" + AiToolSet.ReplyScopeLine(Ctx, Model.GetToolCallLog());

                Model.AddToChatLog(new AiChatReply { ShortSummary = sReply, DetailedSummary = sReply,
                                                     RawText = sReply }, "AI");
                Model.LogPendingExports(Ctx);
                Model.LogPendingProposals(Ctx);

                Out.State = AiTurnOutcome.StateDone;
                Out.Reply = sReply;
                return Out;
            }
            catch (OperationCanceledException)
            {
                // Whatever had not yet been delivered is dropped, and any pending proposal is
                // withdrawn.
                Ctx.PendingExportLogs.Clear();
                Ctx.DiscardPendingProposals();
                // Nothing is added to the chat log for a cancelled turn.
                Out.State = AiTurnOutcome.StateNone;
                return Out;
            }
            catch (NotSupportedException ex)
            {
                // Unlike other exceptions, the message of a NotSupportedException is shown to the
                // user.
                Model.AddToChatLog(ex.Message, "App");
                Out.State = AiTurnOutcome.StateFailed;
                Out.Reply = ex.Message;
                return Out;
            }
            catch (Exception)
            {
                // The exception detail is not shown to the user.
                string sMsg = "Something went wrong while answering. Please try again.";
                Model.AddToChatLog(sMsg, "App");
                Out.State = AiTurnOutcome.StateFailed;
                Out.Reply = sMsg;
                return Out;
            }
            finally
            {
                Ctx.bTurnRunning = false;
                // Written outside StateLock; volatile makes the cleared flag visible to the next
                // BeginTurn.
                bRunning = false;
            }
        }

        // ---------------- scope ----------------

        public AiScopeInfo DescribeScope()
        {
            return AiToolScope.Describe(Ctx);
        }

        // Records a new scope, refused while a turn is running or a question is waiting.
        public string ChangeScope(AiScopeRequest R)
        {
            // The checks and the apply run under the same lock as BeginTurn, so no turn can start
            // between them.
            lock (StateLock)
            {
            if (bClosed) return "This chat is closed.";

            if (bRunning || Ctx.bTurnRunning) return "The AI is still working. Try again in a moment.";

            // A non-null PendingPanel means the model's question is still waiting for an answer.
            if (Model.PendingPanel != null) return "Answer the AI's question first, then change the scope.";

            string sError;
            AiToolScope S = AiToolSet.BuildScope(Ctx, R, out sError);

            if (S == null) return sError.Length > 0 ? sError : "That selection is not available to you.";

            AiToolSet.ApplyScope(Ctx, S, true);
            // The recorded scope replaces whatever difference DescribeCandidate had noted.
            Ctx.MainWindowDrift = "";

            Model.AddToChatLog("Scope changed to: " + AiToolScope.Describe(Ctx).Description, "App");
            return "";
            }
        }

        // The scope the grid shows right now, computed without recording anything. Returns
        // null when it is the same as the current scope or cannot be built.
        public AiScopeInfo DescribeCandidate(AiScopeRequest R)
        {
            // The only state this writes is Ctx.MainWindowDrift. It is cleared when there is no
            // candidate or the candidate matches, and otherwise set to the candidate's
            // description. This runs without StateLock.
            if (R == null || R.Kind == AiToolScope.KindNone)
            {
                Ctx.MainWindowDrift = "";
                return null;
            }

            string sError;
            AiToolScope S = AiToolSet.BuildScope(Ctx, R, out sError);

            if (S == null)
            {
                Ctx.MainWindowDrift = "";
                return null;
            }

            AiScopeInfo Info = AiToolScope.Describe(Ctx, S);

            // Content equality, never reference equality: a project scope compares its
            // project, any other scope its source and its ids in any order.
            bool bSame = Ctx.Scope != null
                && Ctx.Scope.Kind == S.Kind
                && (S.Kind == "Project"
                    ? string.Equals(Ctx.Scope.ProjectId, S.ProjectId, StringComparison.OrdinalIgnoreCase)
                    : Ctx.Scope.Source == S.Source
                        && Ctx.Scope.Ids.OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
                            .SequenceEqual(S.Ids.OrderBy(x => x, StringComparer.OrdinalIgnoreCase),
                                           StringComparer.OrdinalIgnoreCase));

            // For example, ids {a, B} and {b, A} from the same source count as the same scope.
            Ctx.MainWindowDrift = bSame ? "" : Info.Description;

            return bSame ? null : Info;
        }

        // ---------------- misc ----------------

        // Signals the running turn to stop; the caller does not wait for it to return.
        public void Cancel()
        {
            // Cts is read once into a local, so the check and the Cancel call use the same source.
            CancellationTokenSource C = Cts;
            if (C != null && bRunning) C.Cancel();
        }

        /// <summary>
        /// Writes one line per question, numbered only when there are several, then options
        /// lettered from A. The option whose index equals Default is marked, and Default -1 marks
        /// none. Example: "1. Which month?" then "   A) Last month (default)".
        /// </summary>
        public static string FormatPanel(AiLoopResult R)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < R.Items.Count; i++)
            {
                AiAskItem it = R.Items[i];
                sb.AppendLine((R.Items.Count > 1 ? (i + 1) + ". " : "") + it.Question);

                for (int j = 0; j < it.Options.Count; j++)
                {
                    sb.AppendLine("   " + (char)('A' + j) + ") " + it.Options[j]
                        + (j == it.Default ? " (default)" : ""));
                }
            }

            sb.Append(R.Items.Count > 1
                ? "Reply like \"1A 2B\", or in your own words."
                : "Reply with a letter, or in your own words.");
            return sb.ToString();
        }
    }

}
