/*
 * Holds one AI model record (a row of the AiModels table, read and written through OleDb) and, on
 * the same object, runs the chats made with that model. The record side builds an OpenAI SDK
 * client from the model's settings, falling back to its provider's settings, and stores exclusion
 * flags as a string of '0' and '1' characters; it also supplies the grid, menu and property-sheet
 * plumbing. A data-chat turn runs from SendChatMessageWithTools through PrepareToolChat and an
 * AiToolLoop run into CompleteForTools and CompleteWithFailoverAsync, and each tool call passes
 * through RunToolForChat. The message history, chat options and client are shared state that a
 * failover swaps out and a fail-back restores. The methods whose names end in Retired send project
 * JSON, ask for a schema-bound reply and apply that reply to project, subproject and task records,
 * while diagnostics text, chat events and the chat log record what happened for display.
 */
using System;
using System.ClientModel;
using System.ClientModel.Primitives;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using OpenAI;
using OpenAI.Chat;

namespace cysafen
{
    /// <summary>
    /// One instance is both the loaded record and the owner of one chat. The chat fields below
    /// belong to the instance; the context-window maps are static and shared by every instance in
    /// the process.
    /// </summary>
    public class AiModelSet : BaseDataSet
    {

        // === fields ===

        private readonly List<AiToolCallRecord> ToolCallLog = new List<AiToolCallRecord>();
        // Tool results already sent this turn, call-key to result, so an identical call
        // is answered with a pointer to the earlier result instead of running again.
        private readonly Dictionary<string, string> TurnCallResults = new Dictionary<string, string>();
        /// <summary>
        /// Used when neither the model record nor a learned cap gives a window. At 8192 it is below
        /// CompactToolsBelowTokens, so such models get compact tool definitions.
        /// </summary>
        public const int DefaultToolChatContextTokens = 8192;

        /// <summary>
        /// Error and switch events for the diagnostics. AddChatEvent caps the list at
        /// MaxChatEvents, and every access locks the list itself.
        /// </summary>
        private readonly List<AiModelSet.AiChatEvent> ChatEvents = new List<AiModelSet.AiChatEvent>();
        /// <summary>
        /// Scrubbed, truncated provider response body of the latest failure, set by
        /// RecordChatError. It is passed into AiToolSchemaViolation and printed only in the trace
        /// with data.
        /// </summary>
        private string sLastChatErrorBody = "";
        /// <summary>
        /// Applied by PrepareToolChat only when the record leaves Temperature at zero, because
        /// CreateAiClient leaves zero values off the options.
        /// </summary>
        public const float DefaultToolChatTemperature = 0.1f;
        /// <summary>
        /// Returned when ctx.IsSameLogin fails; ResetToolChat discards the history along with it.
        /// </summary>
        public const string LoginChangedText = "The signed-in user changed. This data chat is closed; start a new one.";
        /// <summary>
        /// Returned when the linked turn token fires after MaxTurnSeconds; bDeadlineExpired is set
        /// at the same time.
        /// </summary>
        public const string DeadlineText = "That took too long and was stopped. Try a narrower question.";

        // Below this context window the chat sends compact tool definitions.
        public const int CompactToolsBelowTokens = 16000;

        // A question or proposal waiting on the user's answer; cleared once answered.
        public AiLoopResult PendingPanel = null;
        /// <summary>
        /// Set only by the deadline catch in SendChatMessageWithTools and cleared at the start of
        /// every turn, so it always describes the latest turn.
        /// </summary>
        public bool bDeadlineExpired;
        // Tool defs, prompt, the answer waiting on an answer, repeated-call memory,
        // counters: all per chat, cleared by ResetToolChat.
        private bool bToolChatStarted = false;
        /// <summary>
        /// Sent back in place of running the tool again. Because it is a JSON error object,
        /// ToolCallLog marks the call as an error.
        /// </summary>
        public const string RepeatedCallResult = "{\"error\":\"You already made this exact call in this turn and its result is above. Use that result, or change the arguments.\"}";

        // Size limits of the diagnostics text.
        public const int MaxDiagnosticsChars = 60000;
        /// <summary>
        /// Used instead of MaxDiagnosticsChars when the trace includes tool results and the system
        /// prompt.
        /// </summary>
        public const int MaxDiagnosticsWithDataChars = 150000;
        /// <summary>
        /// Cut applied to each set of tool arguments and each tool result in the diagnostics text.
        /// </summary>
        private const int DiagnosticsDataChars = 4000;
        /// <summary>
        /// Cut applied to each user or assistant message in the conversation section.
        /// </summary>
        private const int DiagnosticsMessageChars = 1500;
        /// <summary>
        /// Cut applied to one-line entries such as the failover problem, the user-facing error and
        /// chat-log lines.
        /// </summary>
        private const int DiagnosticsLogChars = 300;
        /// <summary>
        /// Cut applied to the raw provider error text in the last-error section.
        /// </summary>
        private const int DiagnosticsRawErrorChars = 400;
        /// <summary>
        /// AddChatEvent drops the oldest events once the list grows past this count.
        /// </summary>
        private const int MaxChatEvents = 20;
        /// <summary>
        /// RecordChatError keeps at most this many characters of a response body.
        /// </summary>
        private const int DiagnosticsStoredBodyChars = 2000;
        /// <summary>
        /// DiagBody shortens any body longer than this to its first 350 and last 250 characters.
        /// </summary>
        private const int DiagnosticsEventBodyChars = 600;

        /// <summary>
        /// The running history sent with every request; in the data chat, index 0 holds the system
        /// message. ResetToolChat and the retired initializers replace this list rather than
        /// clearing it, so a reference held across those calls points to the old history.
        /// </summary>
        private List<OpenAI.Chat.ChatMessage> Messages = new List<OpenAI.Chat.ChatMessage>();
        /// <summary>
        /// Full exception detail of the latest failure, with provider hints appended; empty means
        /// the latest attempt did not fail. Failover classification, FailureText and the retry
        /// loops all read it.
        /// </summary>
        public string sLastChatError = "";
        /// <summary>
        /// Options of the model in use. TryFailoverCore points this at the failover's options, and
        /// ReturnToPrimary points it back.
        /// </summary>
        private OpenAI.Chat.ChatCompletionOptions ChatOptions;
        /// <summary>
        /// The record's own SystemPrompt, read only by InitializeChatMessagesRetired; the data chat
        /// builds its prompt with AiToolPrompt instead.
        /// </summary>
        private string sSystemPrompt;
        /// <summary>
        /// Client of the model in use; it is always swapped together with ChatOptions.
        /// </summary>
        private OpenAI.Chat.ChatClient ChatClient;

        // Failover state: the model in use when the primary failed, and the primary's client kept for the way back.
        private AiModelSet FailoverActive;
        /// <summary>
        /// Number of switches since the chat started or last returned to the primary. Once it
        /// reaches AiFailover.MaxFailoversPerChat, only an early return is tried.
        /// </summary>
        private int nFailovers;
        /// <summary>
        /// Timeout passed to TryCreateAiClientAndGetChatClient, reused when a failover client is
        /// created so both clients wait equally long.
        /// </summary>
        private TimeSpan? ClientTimeout;
        /// <summary>
        /// UTC time after which TryFailBack returns to the primary. It is null when the error gave
        /// no quiet period; then only an early return can end the failover.
        /// </summary>
        private DateTime? FailBackAt;
        /// <summary>
        /// Saved on the first switch only, so a second switch does not overwrite the primary with
        /// the first failover's client.
        /// </summary>
        private OpenAI.Chat.ChatClient PrimaryChatClient;
        /// <summary>
        /// Saved together with PrimaryChatClient. ReturnToPrimary copies the current tools and
        /// response format into it before restoring it.
        /// </summary>
        private OpenAI.Chat.ChatCompletionOptions PrimaryChatOptions;
        /// <summary>
        /// Selects data-chat behaviour: switches use the client prepared by PrepareFailover,
        /// FindUsableFailoverModel does not fall back to the user's setting, and the extra
        /// diagnostics menu entries appear.
        /// </summary>
        public bool bDataChat;
        /// <summary>
        /// Candidate failover GUIDs, tried in order. When this is null outside the data chat, the
        /// logged-in user's failover setting is used instead.
        /// </summary>
        public List<string> PreparedFailoverModelIds;
        /// <summary>
        /// Failover whose client PrepareFailover created ahead of time; the next data-chat switch
        /// consumes it.
        /// </summary>
        private AiModelSet PreparedFailover;
        /// <summary>
        /// Called with each switch notice. Any exception it throws is swallowed, so a failing
        /// listener cannot stop a switch.
        /// </summary>
        public Action<string> OnChatNotice;
        /// <summary>
        /// GUIDs this chat has already been sent to, compared ignoring case, so a failover never
        /// picks a model used earlier in the same stretch.
        /// </summary>
        private readonly List<string> UsedModelIds = new List<string>();
        /// <summary>
        /// Why the last switch attempt did not happen. FailureText shows some of these texts to the
        /// user, matched by their opening words.
        /// </summary>
        public string sFailoverProblem = "";
        /// <summary>
        /// UTC time of the latest switch away from the primary; TryEarlyFailBack requires 15
        /// minutes since then.
        /// </summary>
        private DateTime PrimaryFailedAt = DateTime.MinValue;
        /// <summary>
        /// Serialises TryFailover, TryFailBack, PrepareFailover and the reset in
        /// TryCreateAiClientAndGetChatClient.
        /// </summary>
        private readonly object FailoverLock = new object();
        /// <summary>
        /// Label and provider name captured when the primary client was created, so notices and
        /// diagnostics do not need to query the provider again.
        /// </summary>
        private string PrimaryLabel = "";
        private string PrimaryProviderName = "";
        private string FailoverActiveLabel = "";
        private string FailoverActiveProviderName = "";
        /// <summary>
        /// Label, provider and reason recorded by PrepareFailover; a data-chat switch copies them
        /// into the active fields.
        /// </summary>
        private string PreparedFailoverLabel = "";
        private string PreparedFailoverProviderName = "";
        private string PreparedFailoverProblem = "";
        /// <summary>
        /// Guards AiChatLog and its reply list, which the chat window and the diagnostics read
        /// while replies are being added.
        /// </summary>
        private readonly object ChatLogLock = new object();

        /// <summary>
        /// 1200 seconds is 20 minutes. SendChatMessageWithTools reads the value when a turn starts,
        /// so a change applies from the next turn on in every chat.
        /// </summary>
        public static int MaxTurnSeconds = 1200;  // whole-turn deadline, including all tool rounds
        public static readonly TimeSpan ToolChatTimeout = TimeSpan.FromMinutes(10);
        // The context window of each model, by model GUID, and a smaller cap learned
        // from a provider error (kept for this session only).
        private static readonly Dictionary<string, int> ContextWindowByModelId = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Filled by LearnCapFromError. A learned cap can only lower the configured window, never
        /// raise it.
        /// </summary>
        private static readonly Dictionary<string, int> LearnedCapByModelId = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Captures the first number after 'Limit' in an oversize-request error. Singleline lets
        /// the match span line breaks in the error detail.
        /// </summary>
        private static readonly Regex TooLargeRx = new Regex(@"Request too large.*?Limit (\d+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        // Credentials that could appear in provider response text: AIza keys, provider
        // sk-/gsk-/xai-/pk-/rk- keys, Bearer tokens, and any value following api_key.
        private static readonly Regex SecretRx = new Regex(
            @"AIza[0-9A-Za-z_\-]{20,}|\b(?:sk|gsk|xai|pk|rk)[-_][A-Za-z0-9_\-]{16,}|(?i:bearer)\s+[A-Za-z0-9._\-]{8,}|(?i:(?<=api[_-]?key[""']?\s*[:=]\s*[""']?))[^""'\s,}]{8,}",
            RegexOptions.Compiled);
        /// <summary>
        /// Accepts the quota limit whether the JSON holds it as a number or as a quoted number.
        /// </summary>
        private static readonly Regex QuotaValueRx = new Regex(@"""quotaValue""\s*:\s*""?(\d+)", RegexOptions.IgnoreCase);

        // Rights listed by name in the diagnostics.
        private static readonly KeyValuePair<int, string>[] KeyRights = new KeyValuePair<int, string>[]
        {
            new KeyValuePair<int, string>(2, "admin objects"),
            new KeyValuePair<int, string>(4, "project tasks"),
            new KeyValuePair<int, string>(5, "timesheet"),
            new KeyValuePair<int, string>(6, "time logs"),
            new KeyValuePair<int, string>(7, "expenses"),
            new KeyValuePair<int, string>(8, "invoicing"),
            new KeyValuePair<int, string>(19, "time off"),
            new KeyValuePair<int, string>(28, "stock reports"),
            new KeyValuePair<int, string>(29, "show only items assigned"),
            new KeyValuePair<int, string>(44, "inventory"),
            new KeyValuePair<int, string>(51, "AI")
        };

        /// <summary>
        /// One diagnostics event. Repeats of the same text are folded into it: Utc is the first
        /// occurrence, LastUtc the latest and Count how many there were.
        /// </summary>
        public class AiChatEvent
        {
            public System.DateTime Utc;
            public System.DateTime LastUtc;
            public int Count = 1;
            public string Text = "";
            public string Body = "";
            public AiChatEvent() { }
        }

        /// <summary>
        /// Sets the table metadata that BaseDataSet uses and wires up the adapter commands. OleDb
        /// binds '?' placeholders by position, so the order of each Parameters.Add sequence must
        /// match the column order in its SQL text. In the UPDATE the GUID comes last because it
        /// fills the WHERE clause.
        /// </summary>
        public AiModelSet(GlobalVars gv) : base(gv)
        {
            sDbTable = "AiModels";
            sDbNameColumn = "Name";
            bEnsureUniqueName = true;
            sImageName = Images.RECORD_AIMODEL_ENABLED;
            sDisplayName = "AI Model";
            sDisplayDesc = "Model to fine-tune results for an AI provider";
            sDbOrderBy = "AiModels.[Name]";
            bUIActionPropertiesRequiresAdmin = true;
            // Opening the properties needs both the admin flag and the AI access right.
            nUIActionPropertiesRequiresRight = UserSet.UR_AI_ACCESS;

            // The default load reads every model sorted by name; the QueryBy methods below replace
            // this command with a filtered one.
            SelectCommand = new OleDbCommand("SELECT * FROM AiModels ORDER BY [Name]", Connection);
            SelectCommand.CommandTimeout = 30;

            UpdateCommand = new OleDbCommand("UPDATE AiModels SET Modified = ?, Name = ?, ModelName = ?, Description = ?, Active = ?, AiProviderID = ?, SystemPrompt = ?, Temperature = ?, TopP = ?, MaxOutputTokenCount = ?, DeploymentName = ?, ApiKey = ?, ApiSecret = ?, BaseUrl = ?, ExclusionFlags = ?, ContextWindowTokens = ? WHERE (GUID = ?)", Connection);
            UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ModelName", OleDbType.VarWChar, 255, "ModelName"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 1073741823, "Description"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
            UpdateCommand.Parameters.Add(new OleDbParameter("AiProviderID", OleDbType.VarWChar, 255, "AiProviderID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("SystemPrompt", OleDbType.VarWChar, 1073741823, "SystemPrompt"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Temperature", OleDbType.Decimal, 9, "Temperature"));
            UpdateCommand.Parameters.Add(new OleDbParameter("TopP", OleDbType.Decimal, 9, "TopP"));
            UpdateCommand.Parameters.Add(new OleDbParameter("MaxOutputTokenCount", OleDbType.Integer, 4, "MaxOutputTokenCount"));
            UpdateCommand.Parameters.Add(new OleDbParameter("DeploymentName", OleDbType.VarWChar, 255, "DeploymentName"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ApiKey", OleDbType.VarWChar, 1073741823, "ApiKey"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ApiSecret", OleDbType.VarWChar, 1073741823, "ApiSecret"));
            UpdateCommand.Parameters.Add(new OleDbParameter("BaseUrl", OleDbType.VarWChar, 500, "BaseUrl"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ExclusionFlags", OleDbType.VarWChar, 255, "ExclusionFlags"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ContextWindowTokens", OleDbType.Integer, 4, "ContextWindowTokens"));
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // Created is written only by the insert; the update never changes it.
            InsertCommand = new OleDbCommand("INSERT INTO AiModels ([GUID], [Created], [Modified], [Name], [ModelName], [Description], [Active], [AiProviderID], [SystemPrompt], [Temperature], [TopP], [MaxOutputTokenCount], [DeploymentName], [ApiKey], [ApiSecret], [BaseUrl], [ExclusionFlags], [ContextWindowTokens]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);
            InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            InsertCommand.Parameters.Add(new OleDbParameter("ModelName", OleDbType.VarWChar, 255, "ModelName"));
            InsertCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 1073741823, "Description"));
            InsertCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
            InsertCommand.Parameters.Add(new OleDbParameter("AiProviderID", OleDbType.VarWChar, 255, "AiProviderID"));
            InsertCommand.Parameters.Add(new OleDbParameter("SystemPrompt", OleDbType.VarWChar, 1073741823, "SystemPrompt"));
            InsertCommand.Parameters.Add(new OleDbParameter("Temperature", OleDbType.Decimal, 9, "Temperature"));
            InsertCommand.Parameters.Add(new OleDbParameter("TopP", OleDbType.Decimal, 9, "TopP"));
            InsertCommand.Parameters.Add(new OleDbParameter("MaxOutputTokenCount", OleDbType.Integer, 4, "MaxOutputTokenCount"));
            InsertCommand.Parameters.Add(new OleDbParameter("DeploymentName", OleDbType.VarWChar, 255, "DeploymentName"));
            InsertCommand.Parameters.Add(new OleDbParameter("ApiKey", OleDbType.VarWChar, 1073741823, "ApiKey"));
            InsertCommand.Parameters.Add(new OleDbParameter("ApiSecret", OleDbType.VarWChar, 1073741823, "ApiSecret"));
            InsertCommand.Parameters.Add(new OleDbParameter("BaseUrl", OleDbType.VarWChar, 500, "BaseUrl"));
            InsertCommand.Parameters.Add(new OleDbParameter("ExclusionFlags", OleDbType.VarWChar, 255, "ExclusionFlags"));
            InsertCommand.Parameters.Add(new OleDbParameter("ContextWindowTokens", OleDbType.Integer, 4, "ContextWindowTokens"));

            DeleteCommand = new OleDbCommand("DELETE FROM AiModels WHERE ([GUID] = ?)", Connection);
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // With all four commands on the adapter, its Update sends added, changed and deleted
            // rows to the matching command.
            DataAdapter.SelectCommand = SelectCommand;
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }

        /// <summary>
        /// Lets BaseDataSet create another set of this type on the same GlobalVars.
        /// </summary>
        protected override BaseDataSet CreateInstance()
        {
            return new AiModelSet(GlobalVars);
        }

        /// <summary>
        /// Returns a copy taken under the lock, so the caller can enumerate it while new tool calls
        /// are still being added.
        /// </summary>
        public List<AiToolCallRecord> GetToolCallLog()
        {
            lock (ToolCallLog) return new List<AiToolCallRecord>(ToolCallLog);
        }

        /// <summary>
        /// Drops everything tied to the current data chat. The failover state and the chat log
        /// shown to the user stay as they are. The next PrepareToolChat sees bToolChatStarted as
        /// false and starts a fresh history.
        /// </summary>
        public void ResetToolChat()
        {
            Messages = new List<OpenAI.Chat.ChatMessage>();
            PendingPanel = null;
            bToolChatStarted = false;
            // The tool-call log and events are cleared under their own locks, because the
            // diagnostics may read them at the same moment.
            lock (ToolCallLog) ToolCallLog.Clear();
            lock (ChatEvents) ChatEvents.Clear();
            sLastChatErrorBody = "";
            // With nTurn back at 0, the next turn is numbered 1 again.
            nTurn = nTurnRequests = nTurnTrimmed = 0;
            TurnCallResults.Clear();
        }

        // Tool definitions (name, description, parameter schema) are sent every round;
        // this estimates their cost at about 3 characters per token.
        private int ToolOverheadTokens()
        {
            // Example: a tool with a 10-character name, a 50-character description and a
            // 240-character schema costs (300 / 3) + 4 = 104 tokens; every tool adds the fixed 4.
            int n = 0;
            // Before the first PrepareToolChat there are no options, so the overhead is 0.
            if (ChatOptions != null)
                foreach (OpenAI.Chat.ChatTool t in ChatOptions.Tools)
                    n += (((t.FunctionName ?? "").Length + (t.FunctionDescription ?? "").Length
                           + (t.FunctionParameters == null ? 0 : t.FunctionParameters.ToString().Length)) / 3) + 4;
            return n;
        }

        // Counters of the latest turn, shown in the diagnostics.
        private int nTurn = 0, nTurnRequests = 0, nTurnTrimmed = 0;

        // Shrinks old tool answers so the conversation fits the current model's window.
        private void TrimMessagesToCurrentModelWindow()
        {
            // TrimToBudget gets the window of whichever model is in use plus the tool overhead. It
            // returns how many earlier results it replaced, and that count feeds the turn counter
            // shown in the diagnostics.
            nTurnTrimmed += AiToolLoop.TrimToBudget(Messages, ToolChatBudgetTokens(CurrentModelId()), ToolOverheadTokens());
        }
        // Per-result size cap for the tool loop, taken from the model's context window
        // (three quarters of the token budget, in characters), never below 1,500.
        private int ResultCharBudget()
        {
            // Example: a budget of 8192 tokens gives (8192 / 4) * 3 = 6144 characters per result.
            // Any budget below 2000 tokens hits the floor of 1500.
            return Math.Max(1500, (ToolChatBudgetTokens(CurrentModelId()) / 4) * 3);
        }

        // A structured reply the provider rejected for not matching the schema.
        private static bool IsSchemaMismatch(string sError) =>
            (sError ?? "").IndexOf("did not match schema", StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>
        /// Runs at the start of every data-chat turn, before the history position is recorded for
        /// rollback. A new chat gets a fresh history holding only the system prompt. A running chat
        /// keeps its history and only has the system message at index 0 rebuilt from the current
        /// context.
        /// </summary>
        private void PrepareToolChat(AiToolContext ctx)
        {
            // The prompt is built on every turn, so changes in ctx, such as saved definitions or
            // the scope, reach the model in the next request.
            string system = AiToolPrompt.Build(ctx);
            // A history that is null or empty also counts as a new chat, and starting one clears
            // any pending question.
            if (!bToolChatStarted || Messages == null || Messages.Count == 0)
            {
                Messages = new List<OpenAI.Chat.ChatMessage> { new OpenAI.Chat.SystemChatMessage(system) };
                bToolChatStarted = true;
                PendingPanel = null;
            }
            else
                Messages[0] = new OpenAI.Chat.SystemChatMessage(system); // refresh scope note per turn

            // The tool chat answers in plain text.
            ChatOptions.ResponseFormat = null;
            // A Temperature taken from the record is kept; only an unset one gets the low default.
            if (ChatOptions.Temperature == null) ChatOptions.Temperature = DefaultToolChatTemperature;
            // The tools are cleared and added back below, so the set matches this turn's context
            // and window size.
            ChatOptions.Tools.Clear();
            // Ollama gets reasoning turned off ("none"); other providers get no setting.
            ChatReasoningEffortLevel? reasoning = ReasoningSettingFor(
                FailoverActive != null ? FailoverActiveProviderName : PrimaryProviderName);
            if (reasoning != null) ChatOptions.ReasoningEffortLevel = reasoning;

            // The model's context window sizes the chat; a cap learned from an error
            // wins for this model.
            RegisterContextWindow(this);
            // Both models are registered before the budget is read, so a window edited on either
            // record takes effect from this turn on.
            RegisterContextWindow(FailoverActive);

            // Example: with no window set the budget is 8192, below 16000, so compact definitions
            // go out; a window of 128000 with no learned cap gets the full ones.
            int toolBudget = ToolChatBudgetTokens(CurrentModelId());
            bool compact = toolBudget < CompactToolsBelowTokens;
            foreach (OpenAI.Chat.ChatTool t in AiToolSet.ToolDefs(ctx, compact))
                ChatOptions.Tools.Add(t);
        }
        /// <summary>
        /// Compares the provider name trimmed and ignoring case; a match gets a level built from
        /// the literal 'none'. Any other name, including null or empty, gives null.
        /// </summary>
        public static ChatReasoningEffortLevel? ReasoningSettingFor(string sProviderName)
        {
            if (string.Equals((sProviderName ?? "").Trim(), "Ollama", StringComparison.OrdinalIgnoreCase))
                return new ChatReasoningEffortLevel("none");
            return null;
        }
        /// <summary>
        /// A zero or negative count removes the entry, which returns the model to the default
        /// window. A null id is stored under the empty key.
        /// </summary>
        public static void SetToolChatContextWindow(string sModelId, int nTokens)
        {
            lock (ContextWindowByModelId)
            {
                if (nTokens <= 0) ContextWindowByModelId.Remove(sModelId ?? "");
                else ContextWindowByModelId[sModelId ?? ""] = nTokens;
            }
        }

        /// <summary>
        /// Copies the record's ContextWindowTokens into the shared map. A negative stored value is
        /// clamped to 0 and so removes the entry. A null model, or one without a GUID, changes
        /// nothing.
        /// </summary>
        public static void RegisterContextWindow(AiModelSet Model)
        {
            if (Model == null) return;
            string sId = Model.GetGUID();
            if (string.IsNullOrEmpty(sId)) return;
            SetToolChatContextWindow(sId, (int)Math.Max(0, Model.GetValueAsLong("ContextWindowTokens")));
        }

        // Forgets the caps learned from errors.
        public static void ClearLearnedToolChatLimits()
        {
            lock (LearnedCapByModelId) LearnedCapByModelId.Clear();
        }

        /// <summary>
        /// Returns the configured window, or the default, lowered by any positive learned cap.
        /// Example: a window of 128000 with a learned cap of 8192 gives 8192, while a cap of 200000
        /// on a 128000 window still gives 128000. The two locks are taken one after the other,
        /// never nested.
        /// </summary>
        public static int ToolChatBudgetTokens(string sModelId)
        {
            int n;
            lock (ContextWindowByModelId)
                if (!ContextWindowByModelId.TryGetValue(sModelId ?? "", out n)) n = DefaultToolChatContextTokens;
            lock (LearnedCapByModelId)
                if (LearnedCapByModelId.TryGetValue(sModelId ?? "", out int capped) && capped > 0) n = Math.Min(n, capped);
            return n;
        }

        // "Request too large ... Limit 8192" in an error names the window that is
        // really loaded, so the budget caps at it going forward.
        private bool LearnCapFromError(string sRawError)
        {
            // Example: an error containing 'Request too large ... Limit 6000' stores 6000 for the
            // model in use. A missing number, one that does not parse, or 0 stores nothing and
            // returns false.
            Match m = TooLargeRx.Match(sRawError ?? "");
            if (!m.Success || !int.TryParse(m.Groups[1].Value, out int n) || n <= 0) return false;
            // Keyed by the model in use, so after a switch the cap is recorded for the failover,
            // not for the primary.
            lock (LearnedCapByModelId) LearnedCapByModelId[CurrentModelId()] = n;
            return true;
        }

        // === data chat ===

        // The model in use right now: the failover, once the chat has switched.
        private string CurrentModelId() => FailoverActive != null ? FailoverActive.GetGUID() : GetGUID();

        // One model request of the tool loop. An overflow error that names the real
        // window is retried once after trimming; a schema mismatch is reported as such.
        private async Task<OpenAI.Chat.ChatCompletion> CompleteForTools(AiToolContext ctx, CancellationToken Token, Action<string> onStatus)
        {
            // nTry only matters for the retry that learns the window, which is allowed once; a
            // schema mismatch or any other error leaves on its first failure. Waits and switches
            // already happen inside CompleteWithFailoverAsync before an error reaches this loop.
            for (int nTry = 0; ; nTry++)
            {
                try
                {
                    // IsSchemaMismatch is passed as the not-retryable test, so a schema rejection
                    // comes straight back here instead of being retried or switched.
                    OpenAI.Chat.ChatCompletion c = await CompleteWithFailoverAsync(new AiFailoverRetry(), Token, IsSchemaMismatch,
                        onStatus, TrimMessagesToCurrentModelWindow).ConfigureAwait(false);
                    // The login is checked again after the await, so a reply that arrives after
                    // the signed-in user changed is dropped.
                    if (!ctx.IsSameLogin()) throw new AiLoginChangedException();
                    return c;
                }
                catch (AiLoginChangedException) { throw; }
                catch (Exception) when (!Token.IsCancellationRequested)
                {
                    // CompleteWithFailoverAsync has already stored the recorded detail in
                    // sLastChatError; the exception object itself is not inspected.
                    if (IsSchemaMismatch(sLastChatError))
                        throw new AiToolSchemaViolation(sLastChatError, sLastChatErrorBody);
                    // A cap is learned only on the first failure; a second overflow after trimming
                    // is rethrown.
                    if (nTry == 0 && LearnCapFromError(sLastChatError))
                    {
                        // Trimming against the newly lowered budget before looping is what lets
                        // the repeated request fit.
                        TrimMessagesToCurrentModelWindow();
                        continue;
                    }
                    throw;
                }
            }
        }

        // === chat log and tool rounds ===

        public void LogPendingExports(AiToolContext ctx)
        {
            // The queue is copied and cleared before logging, so each export reaches the chat log
            // once even if this method runs again.
            if (ctx == null || ctx.PendingExportLogs.Count == 0) return;
            List<AiExportFile> exports = new List<AiExportFile>(ctx.PendingExportLogs);
            ctx.PendingExportLogs.Clear();
            foreach (AiExportFile export in exports)
            {
                AiChatReply reply = new AiChatReply();
                // Example summary: 'Download link: report.csv (42 rows)'. The handle, file name
                // and row count travel with the reply to the chat window.
                reply.ShortSummary = "Download link: " + export.FileName + " (" + export.Rows + " rows)";
                reply.ExportHandle = export.Handle;
                reply.ExportFileName = export.FileName;
                reply.ExportRows = export.Rows;
                AddToChatLog(reply, "App");
            }
        }

        /// <summary>
        /// Same copy-then-clear pattern as LogPendingExports: each queued proposal becomes one App
        /// entry carrying its summary line and handle.
        /// </summary>
        public void LogPendingProposals(AiToolContext ctx)
        {
            if (ctx == null || ctx.PendingProposalLogs.Count == 0) return;
            List<AiProposal> proposals = new List<AiProposal>(ctx.PendingProposalLogs);
            ctx.PendingProposalLogs.Clear();
            foreach (AiProposal proposal in proposals)
                AddToChatLog(new AiChatReply { ShortSummary = proposal.SummaryLine(), ProposalHandle = proposal.Handle }, "App");
        }

        // The text of the model's last written answer (not a tool-call round).
        private string LastAssistantText()
        {
            // Walks back from the newest message, skipping assistant messages that called tools or
            // have no content. Returns the first content part of the latest written answer, or
            // empty when there is none.
            if (Messages == null) return "";
            for (int i = Messages.Count - 1; i >= 0; i--)
            {
                if (Messages[i] is OpenAI.Chat.AssistantChatMessage asst && asst.ToolCalls.Count == 0 && asst.Content.Count > 0)
                    return asst.Content[0].Text ?? "";
            }
            return "";
        }

        /// <summary>
        /// Runs one tool call for AiToolLoop and records it. Every call re-checks the login,
        /// resizes the per-result budget for the model in use, and answers an exact repeat of an
        /// earlier call in this turn with RepeatedCallResult instead of running the tool.
        /// </summary>
        private string RunToolForChat(string sName, string sArgs, AiToolContext ctx)
        {
            if (!ctx.IsSameLogin()) throw new AiLoginChangedException();
            // Set on every call, because a switch between rounds can change the window and with it
            // the budget.
            ctx.ResultCharBudget = ResultCharBudget();
            Stopwatch Watch = Stopwatch.StartNew();
            // The key is the tool name plus the trimmed argument text. Arguments that differ only
            // in outer whitespace match; a JSON object with its keys in another order does not.
            string sKey = sName + "|" + (sArgs ?? "").Trim();
            // A repeated call whose result is still in the history gets a pointer to it.
            string sPrev;
            // Exports, saved definitions and proposals are never treated as repeats. A repeat also
            // runs again when its earlier result text no longer appears in any tool message, for
            // example after trimming replaced it.
            bool bRepeated = sName != "export_file" && sName != "remember_definition" && sName != "propose_changes"
                && TurnCallResults.TryGetValue(sKey, out sPrev) && Messages != null
                && Messages.OfType<OpenAI.Chat.ToolChatMessage>().Any(t => t.Content.Count > 0 && t.Content[0].Text == sPrev);
            string sResult = bRepeated ? RepeatedCallResult : AiToolSet.Run(sName, sArgs, ctx);
            // A repeat leaves the stored result untouched, so later repeats still compare against
            // the original text.
            if (!bRepeated) TurnCallResults[sKey] = sResult;
            // Moves the export from LastExport to the pending queue, from which LogPendingExports
            // writes it to the chat log.
            if (sName == "export_file" && ctx.LastExport != null)
            {
                ctx.PendingExportLogs.Add(ctx.LastExport);
                ctx.LastExport = null;
            }
            // A saved definition goes into the system prompt at once.
            if (sName == "remember_definition" && sResult.StartsWith("{\"saved\"", StringComparison.Ordinal)
                && Messages != null && Messages.Count > 0)
                Messages[0] = new OpenAI.Chat.SystemChatMessage(AiToolPrompt.Build(ctx));
            // propose_changes arguments are stored redacted. bError tests for the same {"error"
            // prefix that RepeatedCallResult carries, so repeats are logged as errors.
            lock (ToolCallLog)
            {
                ToolCallLog.Add(new AiToolCallRecord
                {
                    Name = sName,
                    Arguments = sName == "propose_changes" ? AiToolSet.RedactedArguments(sArgs) : sArgs,
                    ElapsedMs = (int)Watch.ElapsedMilliseconds,
                    bError = sResult.StartsWith("{\"error\""),
                    ResultChars = sResult.Length,
                    Turn = nTurn,
                    Round = nTurnRequests
                });
            }
            return sResult;
        }

        /// <summary>
        /// Runs one user turn of the data chat and returns the text to show. It refuses when
        /// database access is excluded or no client exists, resets the per-turn counters, may fail
        /// back to the primary, and carries a pending change request across a plain 'yes'. It then
        /// either resumes a pending question or starts a new AiToolLoop run. One deadline covers
        /// every round; a failure rolls the history back, a login change resets the chat, and a
        /// cancellation by the caller is rethrown.
        /// </summary>
        public async Task<AiLoopResult> SendChatMessageWithTools(string sUserMessage, AiToolContext ctx, CancellationToken Token,
            Action<string> onStatus = null)
        {
            AiToolContext.RequireSqlServer(ctx.gv); // the data engine is SQL Server only

            // The flag check comes before the client check, so a model with reads excluded reports
            // that even when it is not set up.
            if (HasExclusionFlag(EF_DATABASE_ACCESS))
                return new AiLoopResult { Text = "Database access is turned off for this AI model.", Failed = true };
            if (!HasAiChatClient() || ChatOptions == null)
                return new AiLoopResult { Text = "This AI model is not set up.", Failed = true };

            // Both error fields are cleared so a new error can be told apart from the previous
            // turn's; the general catch below records an error only when none was set during the
            // turn.
            sLastChatError = "";
            sLastChatErrorBody = "";
            nTurn++;
            nTurnRequests = nTurnTrimmed = 0;
            TurnCallResults.Clear();
            sFailoverProblem = "";
            bDeadlineExpired = false;
            // If the quiet period has ended, the chat returns to the primary before this turn's
            // first request.
            TryFailBack();
            // A changed login ends the chat: ResetToolChat clears its history and the pending
            // answer before anything is sent.
            if (!ctx.IsSameLogin())
            {
                ResetToolChat();
                return new AiLoopResult { Text = LoginChangedText, Failed = true };
            }
            ctx.ExclusionFlags = GetValue("ExclusionFlags") ?? ""; // which context fields this model may not read
            ctx.AddUserText(sUserMessage);        // a message restating names counts toward the guardrail's allowlist
            ctx.PeriodFrom = ctx.PeriodTo = null; // the model sets the period while it plans each question
            // The previous turn's change flags are saved before NoteChangeRequest can overwrite
            // them.
            bool bPrevChange = ctx.ChangeRequested, bPrevDestructive = ctx.DestructiveRequested;
            // TurnProposeCalls still holds the previous turn's count here; it is read, then reset
            // for this turn.
            bool bNoProposeYet = ctx.TurnProposeCalls == 0;
            ctx.TurnProposeCalls = 0;
            // A change request from the previous question (the model asked "would you
            // like me to delete them?") still holds when the user answers with a plain "yes".
            if (PendingPanel == null) ctx.NoteChangeRequest(sUserMessage);
            if (!ctx.ChangeRequested && bPrevChange && bNoProposeYet && PendingPanel == null
                && AiToolPrompt.AsksUserForInput(LastAssistantText()))
            {
                ctx.ChangeRequested = true;
                ctx.DestructiveRequested = bPrevDestructive;
            }
            // Set after the carry-over above, so CanPropose sees this turn's final change flags.
            ctx.bProposeOffered = ctx.CanPropose();
            if (PendingPanel != null) ctx.bQuestionAnswered = true; // this message answers a question

            // One deadline for the whole turn, all rounds included.
            using var Turn = CancellationTokenSource.CreateLinkedTokenSource(Token);
            // MaxTurnSeconds is read once, when the turn starts. The linked source also fires when
            // the caller's token is cancelled.
            Turn.CancelAfter(TimeSpan.FromSeconds(MaxTurnSeconds));

            // A failed turn must not leave a half-asked question in the chat: roll the
            // history and the pending answer back to what they were before the turn.
            int nHistoryStart = -1;
            // While nHistoryStart is -1 and this is null, the turn failed before PrepareToolChat
            // finished; RollBackTurn then removes nothing and leaves the pending answer as it is.
            AiLoopResult PanelBefore = null;
            // The notes taken from ctx for this message. A rollback hands them back, so the next
            // message carries them instead.
            List<string> TakenNotes = new List<string>();
            // Removes every message added since nHistoryStart, including the user message and all
            // tool rounds, and restores the pending question that the resume path cleared. When
            // PanelBefore is null, PendingPanel stays as it is.
            void RollBackTurn()
            {
                foreach (string n in TakenNotes) ctx.AddProposalNote(n); // keep the notes for the next turn
                TakenNotes.Clear();
                if (nHistoryStart >= 0 && Messages != null && Messages.Count > nHistoryStart)
                    Messages.RemoveRange(nHistoryStart, Messages.Count - nHistoryStart);
                if (PanelBefore != null) PendingPanel = PanelBefore;
            }
            try
            {
                // Called inside the try, so a failure while building the prompt or the tools is
                // reported as a failed turn.
                PrepareToolChat(ctx);
                // Recorded after PrepareToolChat, so the system message and any history it created
                // survive a rollback.
                nHistoryStart = Messages.Count;
                PanelBefore = PendingPanel;
                // The loop's message argument is ignored: CompleteForTools always sends the shared
                // Messages list under the turn token.
                Func<IReadOnlyList<OpenAI.Chat.ChatMessage>, Task<OpenAI.Chat.ChatCompletion>> complete =
                    _ => CompleteForTools(ctx, Turn.Token, onStatus);
                Func<string, string, string> execute = (sName, sArgs) => RunToolForChat(sName, sArgs, ctx);
                // After each round the request counter rises and the history is trimmed to the
                // current window before the next request.
                Action afterRound = () => { nTurnRequests++; TrimMessagesToCurrentModelWindow(); };
                AiLoopResult res;
                if (PendingPanel != null)
                {
                    // This message answers the previous question instead of starting a question run.
                    AiLoopResult answered = PendingPanel;
                    // Cleared before resuming; if the turn fails, RollBackTurn restores it from
                    // PanelBefore.
                    PendingPanel = null;
                    res = await AiToolLoop.ResumeReply(Messages, answered, sUserMessage, complete, execute, onStatus, afterRound, Turn.Token)
                        .ConfigureAwait(false);
                }
                else
                {
                    // Notes left for the model ride along with this message, each wrapped
                    // in "[App note: ...]".
                    TakenNotes = ctx.TakeProposalNotes();
                    // Example: the notes 'A' and 'B' with the message 'go' give '[App note: A]',
                    // '[App note: B]' and 'go' on three lines.
                    string sMessageForModel = TakenNotes.Count == 0 ? sUserMessage
                        : string.Join("\n", TakenNotes.Select(n => "[App note: " + n + "]")) + "\n" + sUserMessage;
                    // The model receives the note-prefixed text, while ctx.AddUserText above
                    // received only the bare message.
                    Messages.Add(new OpenAI.Chat.UserChatMessage(sMessageForModel));
                    res = await AiToolLoop.RunTurn(Messages, complete, execute, onStatus, afterRound, Turn.Token)
                        .ConfigureAwait(false);
                }

                // A question or proposal is kept here, and the next message answers it through
                // ResumeReply.
                if (res.IsQuestion)
                {
                    PendingPanel = res; // questions and proposals wait on the user's answer
                }
                else if (ctx.ChangeRequested && ctx.TurnProposeCalls == 0
                         && AiToolPrompt.ClaimsAProposal(res.Text))
                {
                    // A claimed proposal without any propose call is never shown.
                    res.Text = "I could not prepare that change, so nothing was proposed and nothing was changed. Try asking again, naming the project or the tasks.";
                }
                return res;
            }
            catch (OperationCanceledException) when (Token.IsCancellationRequested)
            {
                // The caller's cancellation is tested first. The turn token is linked to it, so
                // both filters would match, and this one has to win.
                RollBackTurn();
                throw; // cancelled by the caller
            }
            catch (OperationCanceledException) when (Turn.IsCancellationRequested)
            {
                // Only the turn deadline fired, so the turn ends as a failed result rather than an
                // exception.
                RollBackTurn();
                bDeadlineExpired = true; // the turn ran longer than MaxTurnSeconds
                return new AiLoopResult { Text = DeadlineText, Failed = true };
            }
            catch (AiLoginChangedException)
            {
                // No rollback here; the whole chat is discarded instead.
                ResetToolChat();
                return new AiLoopResult { Text = LoginChangedText, Failed = true };
            }
            catch (System.NotSupportedException) { throw; }
            catch (Exception e)
            {
                // sLastChatError may already hold the detail recorded by
                // CompleteWithFailoverAsync; only an error raised elsewhere, for example inside a
                // tool, is recorded here.
                RollBackTurn();
                if (string.IsNullOrEmpty(sLastChatError)) sLastChatError = RecordChatError(e);
                return new AiLoopResult { Text = FailureText(), Failed = true };
            }
        }

        // What the user sees when a data-chat turn ends in an error: a reason with an action.
        private string FailureText()
        {
            // A daily-limit notice from AiFailover takes precedence. Otherwise an error classified
            // as wait-and-retry gets the rate-limit text, and any other error gets the generic
            // one.
            string sRaw = sLastChatError ?? "";
            string t = AiFailover.DailyLimitNotice(sRaw)
                ?? (AiFailover.Classify(sRaw, out _, out _) == AiFailoverAction.WaitAndRetry
                    ? "The AI provider's rate limit is still in effect. Try again in a minute."
                    : "The AI provider returned an error. Try again, or choose another AI model.");
            // Three failover problems are shown to the user word for word. Any other problem
            // beginning 'The failover model' is replaced by a short sentence, and an empty problem
            // adds nothing.
            string sProblem = sFailoverProblem ?? "";
            if (sProblem.StartsWith("The failover model is not active.") ||
                sProblem.StartsWith("The failover model excludes data") ||
                sProblem.StartsWith("The failover model is the same as"))
                t += " " + sProblem;
            else if (sProblem.StartsWith("The failover model"))
                t += " The failover model could not be started.";
            return t;
        }

        // Provider response bodies can echo request headers, so reader-visible text is scrubbed of credentials.
        public static string ScrubForDiagnostics(string s) => SecretRx.Replace(s ?? "", "[removed]");

        /// <summary>
        /// Turns line breaks and runs of whitespace into single spaces, then shortens bodies over
        /// 600 characters. Example: a 1000-character body becomes characters 1 to 350, ' ... ', and
        /// the last 250 characters.
        /// </summary>
        private static string DiagBody(string s)
        {
            s = Regex.Replace((s ?? "").Replace("\r", " ").Replace("\n", " "), @"\s+", " ").Trim();
            return s.Length <= DiagnosticsEventBodyChars ? s : s.Substring(0, 350) + " ... " + s.Substring(s.Length - 250);
        }

        /// <summary>
        /// Folds a repeat of the newest event's text into that event by raising Count and LastUtc;
        /// the body of a folded repeat is not stored. Only consecutive repeats fold, so A, B, A
        /// gives three events. Events beyond 20 are dropped from the oldest end.
        /// </summary>
        private void AddChatEvent(string sText, string sBody = "")
        {
            lock (ChatEvents)
            {
                AiChatEvent last = ChatEvents.Count == 0 ? null : ChatEvents[ChatEvents.Count - 1];
                if (last != null && last.Text == (sText ?? ""))
                {
                    last.Count++;
                    last.LastUtc = System.DateTime.UtcNow;
                    return;
                }
                System.DateTime now = System.DateTime.UtcNow;
                ChatEvents.Add(new AiChatEvent { Utc = now, LastUtc = now, Text = sText ?? "", Body = sBody ?? "" });
                while (ChatEvents.Count > MaxChatEvents) ChatEvents.RemoveAt(0);
            }
        }

        /// <summary>
        /// Copies the list under the lock. The event objects themselves are shared, so a later fold
        /// can still change their Count.
        /// </summary>
        public List<AiModelSet.AiChatEvent> GetChatEvents()
        {
            lock (ChatEvents) return new List<AiModelSet.AiChatEvent>(ChatEvents);
        }
        // Records a request failure as a chat event and returns its full exception detail.
        private string RecordChatError(Exception e)
        {
            // The detail string does not depend on the response body, so a failure while reading
            // the body still leaves a usable error text.
            string sDetail = BuildExceptionDetail(e);
            string sBody = "", sQuota = "", sHints = "";
            // This 160-character one-line form becomes the event text.
            string sShort = DiagOneLine(sDetail, 160);
            try
            {
                // The body is scrubbed before anything reads it, so the hints, the quota summary
                // and the stored body all come from the scrubbed text.
                string sRaw = ScrubForDiagnostics(ErrorResponseBodyOf(e));
                sHints = AiFailover.HintsFromBody(sDetail, sRaw);
                sQuota = QuotaSummary(sRaw);
                // At most DiagnosticsStoredBodyChars (2000) characters of the body are kept.
                sBody = sRaw.Length > DiagnosticsStoredBodyChars ? sRaw.Substring(0, DiagnosticsStoredBodyChars) : sRaw;
            }
            catch (Exception) { }
            // The hints from the response body ride along with the detail, once.
            if (sHints.Length > 0)
                sDetail = sDetail.TrimEnd() + "\r\n" + sHints + "\r\n";
            // Set even when empty, so a body from an earlier failure does not stay attached to
            // this one.
            sLastChatErrorBody = sBody;
            try
            {
                // The classification only labels the event; no retry is started here.
                AiFailoverAction action = AiFailover.Classify(sDetail, out _, out _);
                // Names the model that was in use when the request failed: the failover's label
                // while one is active, otherwise the primary label captured at client creation, or
                // the record's Name when that label is empty.
                string sModel = FailoverActive == null ? (PrimaryLabel.Length > 0 ? PrimaryLabel : GetValue("Name") ?? "")
                    : FailoverActiveLabel;
                AddChatEvent("request failed on " + sModel + ": " + sShort + " [" + action + "]"
                    + (sQuota.Length > 0 ? " quota " + sQuota : ""), sBody);
            }
            catch (Exception) { }
            return sDetail;
        }

        // A quota error names its quota in quotaId and the limit in quotaValue.
        private static string QuotaSummary(string sBody)
        {
            // Example: a body with "quotaId":"Q1" and "quotaValue":"250" gives 'Q1 (limit 250)'.
            // Without a quotaId the result is empty, even if a value is present.
            Match mId = Regex.Match(sBody ?? "", "\"quotaId\"\\s*:\\s*\"([^\"]*)\"");
            if (!mId.Success) return "";
            Match mValue = QuotaValueRx.Match(sBody);
            return mId.Groups[1].Value + (mValue.Success ? " (limit " + mValue.Groups[1].Value + ")" : "");
        }

        /// <summary>
        /// Sends the model's or provider's ApiSecret as an X-Api-Secret header. The synchronous and
        /// asynchronous paths both set the header, replacing any existing value, and then pass the
        /// message to the next policy.
        /// </summary>
        private sealed class ApiSecretHeaderPolicy : PipelinePolicy
        {
            private readonly string _secret;
            public ApiSecretHeaderPolicy(string secret) => _secret = secret;
            public override void Process(PipelineMessage message, IReadOnlyList<PipelinePolicy> pipeline, int currentIndex)
            {
                message.Request.Headers.Set("X-Api-Secret", _secret);
                ProcessNext(message, pipeline, currentIndex);
            }
            public override async ValueTask ProcessAsync(PipelineMessage message, IReadOnlyList<PipelinePolicy> pipeline, int currentIndex)
            {
                message.Request.Headers.Set("X-Api-Secret", _secret);
                await ProcessNextAsync(message, pipeline, currentIndex);
            }
        }

        /// <summary>
        /// Reports where requests go and which settings supply them, using the same
        /// model-over-provider precedence as CreateAiClient. It shows only whether a key exists,
        /// never the key itself.
        /// </summary>
        private string DescribeConnection(AiModelSet M)
        {
            StringBuilder sb = new StringBuilder();
            string sModelBaseUrl = M.GetValue("BaseUrl") ?? "",
                sProviderBaseUrl = M.GetAiProviderSet()?.GetValue("BaseUrl") ?? "";
            string sBaseUrl = sModelBaseUrl.Length > 0 ? sModelBaseUrl : sProviderBaseUrl;
            string sEndpoint = "the SDK default (api.openai.com)";
            if (sBaseUrl.Length > 0)
            {
                // GetComponents keeps only scheme, host, port and path, so any user info or query
                // string in the stored URL stays out of the report.
                sEndpoint = System.Uri.TryCreate(sBaseUrl, System.UriKind.Absolute, out var u)
                    ? u.GetComponents(System.UriComponents.Scheme | System.UriComponents.Host
                        | System.UriComponents.Port | System.UriComponents.Path, System.UriFormat.UriEscaped)
                    : "(not a valid URL)";
                sEndpoint += " (set on the " + (sModelBaseUrl.Length > 0 ? "model" : "provider")
                    + "; the SDK adds chat/completions to it)";
            }
            sb.AppendLine("Endpoint: " + sEndpoint);
            string sDeployment = M.GetValue("DeploymentName") ?? "";
            // Follows CreateAiClientAndGetChatClient: when DeploymentName is set, it replaces
            // ModelName as the id sent.
            sb.AppendLine("Model id sent: " + (sDeployment.Length > 0
                ? sDeployment + " (DeploymentName, which replaces ModelName)"
                : (M.GetValue("ModelName") + " (ModelName)")));
            bool bModelKey = (M.GetValue("ApiKey") ?? "").Length > 0;
            bool bProviderKey = (M.GetAiProviderSet()?.GetValue("ApiKey") ?? "").Length > 0;
            sb.AppendLine("Access key: " + (bModelKey ? "set on the model"
                : bProviderKey ? "set on the provider"
                : "none (a placeholder is sent; normal for a local Ollama only)"));
            string sWindow = M.GetValue("ContextWindowTokens") ?? "";
            sb.AppendLine("Context window setting: " + (sWindow.Length > 0
                ? sWindow + " tokens, set on the model"
                : "not set on the model (the budget above is the default or what an error taught the loop)"));
            return sb.ToString();
        }

        /// <summary>
        /// Example: 'a', a line break, then 'b', with a limit of 160, becomes 'a  b' because CR and
        /// LF each become a space. Text over the limit is cut and gets '...' appended, so the
        /// result can be three characters longer than nMax.
        /// </summary>
        private static string DiagOneLine(string s, int nMax)
        {
            s = (s ?? "").Replace("\r", " ").Replace("\n", " ").Trim();
            return s.Length <= nMax ? s : s.Substring(0, nMax) + "...";
        }

        // One copy-paste block for debugging. bWithData adds the data the model was
        // given (tool results, system prompt, response bodies).
        public string GetDiagnosticsText(AiToolContext ctx, bool bWithData = false)
        {
            // Sections are written in a fixed order. Each one goes through sect, so an exception
            // inside a section becomes a one-line note and the remaining sections still appear.
            StringBuilder sb = new StringBuilder();
            Action<string, Action> sect = (sTitle, Build) =>
            {
                sb.AppendLine("== " + sTitle + " ==");
                try { Build(); }
                catch (Exception e) { sb.AppendLine("(could not be built: " + DiagOneLine(e.Message, 200) + ")"); }
                sb.AppendLine();
            };
            sb.AppendLine("AI CHAT DIAGNOSTICS");
            // The header says which of the two variants this is, because the with-data variant
            // includes tool results and the system prompt.
            sb.AppendLine("Built " + System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") + " UTC. "
                + (bWithData
                    ? "WITH DATA: this includes the data the AI was given (tool results) and the system prompt. Send it only to people who may see that data."
                    : "Tool results are shown by size only, never their rows; questions and answers are as the user saw them."));
            sb.AppendLine();
            sect("Environment", () =>
            {
                string b = "";
                // The build time is the assembly file's last write time; if that cannot be read,
                // the suffix is left out.
                try { b = ", built " + File.GetLastWriteTimeUtc(typeof(AiModelSet).Assembly.Location).ToString("yyyy-MM-dd HH:mm") + " UTC"; }
                catch { }
                sb.AppendLine("App (cysafen): " + typeof(AiModelSet).Assembly.GetName().Version + b);
                // The sign is written separately because the custom TimeSpan format hh\:mm never
                // prints a minus sign.
                sb.AppendLine("Server time zone: " + TimeZoneInfo.Local.Id + " (UTC"
                    + (TimeZoneInfo.Local.GetUtcOffset(System.DateTime.Now) < TimeSpan.Zero ? "-" : "+")
                    + TimeZoneInfo.Local.GetUtcOffset(System.DateTime.Now).ToString(@"hh\:mm") + ")");
                sb.AppendLine("Database: " + (ctx == null ? "(no tool context)" : AiToolSet.DatabaseVersionText(ctx)));
            });
            sect("User", () =>
            {
                if (ctx == null) { sb.AppendLine("(no tool context)"); return; }
                sb.AppendLine("Known user: " + (ctx.bKnownUser ? "yes" : "NO (fails closed: no rights, no entities)"));
                sb.AppendLine("Admin: " + (ctx.gv.UserLogin != null && ctx.gv.UserLogin.bAdmin ? "yes" : "no")
                    + ", superuser: " + (ctx.gv.UserLogin != null && ctx.gv.UserLogin.bSuperuser ? "yes" : "no"));
                var rights = new List<int>();
                // Every right number from 1 to 100 is probed, so the line lists exactly the rights
                // held within that range.
                for (int r = 1; r <= 100; r++)
                    if (ctx.HasRight(r)) rights.Add(r);
                sb.AppendLine("Rights held: " + (rights.Count == 0 ? "none" : string.Join(",", rights)));
                sb.AppendLine("Key rights: " + string.Join(", ",
                    KeyRights.Select(k => k.Value + " " + (ctx.HasRight(k.Key) ? "yes" : "no"))));
                sb.AppendLine("Time zone: " + (ctx.UserZone == null ? "same as the server" : ctx.UserZone.Id));
                sb.AppendLine("Row scope: " + (ctx.AllowedUserIds == null ? "every user's rows" : ctx.AllowedUserIds.Count + " user(s)")
                    + ", " + ctx.Ancestors.Count + " ancestor(s)");
                sb.AppendLine("Names aliased: " + (ctx.ExcludeUserNames ? "yes" : "no") + ", costs withheld: " + (ctx.ExcludeCosts ? "yes" : "no"));
                sb.AppendLine("Selected records: " + (ctx.SelectedRecords.Count == 0 ? "none"
                    : string.Join("; ", ctx.SelectedRecords.Select(s => s.Type + " " + s.Id))));
                sb.AppendLine("Engine: data chat; opened from: " + (string.IsNullOrEmpty(ctx.EntryPoint) ? "(not recorded)" : ctx.EntryPoint));
                AiScopeInfo si = AiToolScope.Describe(ctx);
                // The scope's age and drift are shown only when a scope is set.
                sb.AppendLine(si.Line + (ctx.Scope.IsNone ? "" : " (" + si.Age + (si.Drift.Length > 0 ? "; " + si.Drift : "") + ")"));
                sb.AppendLine("Remembered definitions: " + ctx.Definitions.Count
                    + (ctx.Definitions.Count == 0 ? "" : " (" + string.Join(", ", ctx.Definitions.Select(d => d.Key)) + ")"));
            });
            sect("Model", () =>
            {
                // The budget shown is the one the next request would use, including any learned
                // cap.
                int nBudget = ToolChatBudgetTokens(CurrentModelId());
                sb.AppendLine("In use now: " + (FailoverActive != null ? FailoverActiveLabel + " (failover)"
                    : (PrimaryLabel.Length > 0 ? PrimaryLabel : GetChatModelLabel())));
                sb.AppendLine("Context budget: " + nBudget + " tokens; tool definitions: "
                    + (nBudget < CompactToolsBelowTokens ? "compact" : "full") + ", about " + ToolOverheadTokens() + " tokens");
                sb.AppendLine("Tools offered: " + (ChatOptions == null || ChatOptions.Tools.Count == 0 ? "none yet"
                    : string.Join(", ", ChatOptions.Tools.Select(t => t.FunctionName))));
                sb.AppendLine("Failovers this chat: " + nFailovers + (string.IsNullOrEmpty(sFailoverProblem) ? ""
                    : "; problem: " + DiagOneLine(sFailoverProblem, DiagnosticsLogChars)));
                sb.AppendLine();
                sb.AppendLine("Primary model:");
                sb.Append(DescribeConnection(this));
                sb.AppendLine();
                sb.Append(GetModelValuesAsString().TrimEnd());
                sb.AppendLine();
                if (FailoverActive != null)
                {
                    sb.AppendLine();
                    sb.AppendLine("Failover model in use (the chat is sent to this one, not the primary):");
                    sb.Append(DescribeConnection(FailoverActive));
                    sb.AppendLine();
                    sb.Append(FailoverActive.GetModelValuesAsString().TrimEnd());
                    sb.AppendLine();
                }
            });
            sect("Last error", () =>
            {
                string sc = sLastChatError ?? "";
                if (sc.Length == 0) { sb.AppendLine("none"); return; }
                AiFailoverAction action = AiFailover.Classify(sc, out _, out string sWhy);
                sb.AppendLine("Classified as: " + action + " (" + sWhy + ")");
                // For the data chat this repeats FailureText, so the line includes the failover
                // problem exactly as the user saw it.
                sb.AppendLine("Shown to the user: " + DiagOneLine(bDataChat ? FailureText() : AiChatErrors.Classify(sc), DiagnosticsLogChars));
                sb.AppendLine("Provider text: " + DiagOneLine(sc, DiagnosticsRawErrorChars));
                // Only the with-data variant prints the body; the plain variant just notes that
                // one exists.
                if ((sLastChatErrorBody ?? "").Length > 0)
                    sb.AppendLine(bWithData ? "Response body: " + DiagBody(sLastChatErrorBody)
                        : "Response body: (kept out of this trace; it is in the trace with data)");
                if (bDeadlineExpired)
                    sb.AppendLine("The last turn ended because it ran longer than " + MaxTurnSeconds + " seconds.");
            });
            sect("Error and failover events (this chat, oldest first)", () =>
            {
                List<AiModelSet.AiChatEvent> events = GetChatEvents();
                if (events.Count == 0) { sb.AppendLine("none"); return; }
                foreach (AiModelSet.AiChatEvent ev in events)
                {
                    // A folded event shows its first and last time and its repeat count.
                    sb.AppendLine("  " + ev.Utc.ToString("HH:mm:ss") + (ev.Count > 1
                        ? " to " + ev.LastUtc.ToString("HH:mm:ss") + " UTC  (" + ev.Count + " times) " : " UTC  ") + ev.Text);
                    if (ev.Body.Length > 0) sb.AppendLine(bWithData ? "      response body: " + DiagBody(ev.Body)
                        : "      (response body: in the trace with data)");
                }
            });
            sect("Schema check (every entity and field this user may query, run against this database)", () =>
            {
                if (ctx == null) { sb.AppendLine("(no tool context)"); return; }
                sb.Append(AiToolSet.SelfCheck(ctx));
            });
            sect("Tool calls (replayable: each CALL line is a tool call as the model sent it)", () =>
            {
                List<AiToolCallRecord> log = GetToolCallLog();
                // nTurnRequests is raised by afterRound once per completed round. A value above 8
                // makes the text report the extra wrap-up request.
                if (nTurn > 0)
                    sb.AppendLine("Latest turn (turn " + nTurn + "): " + nTurnRequests
                        + " request(s) to the model; the loop allows " + 8 + " rounds"
                        + (nTurnRequests > 8 ? ", then sent one wrap-up request (all rounds were used)" : "")
                        + "; " + nTurnTrimmed + " earlier tool result(s) were replaced to fit the context window.");
                if (log.Count == 0) { sb.AppendLine("none"); return; }
                int nCurTurn = -1, nCurRound = -1;
                foreach (AiToolCallRecord r in log)
                {
                    // A header line is written whenever the turn or round changes; records with a
                    // Turn of 0 get no header.
                    if (r.Turn > 0 && (r.Turn != nCurTurn || r.Round != nCurRound))
                    {
                        sb.AppendLine("  Turn " + r.Turn + ", round " + r.Round + ":");
                        nCurTurn = r.Turn; nCurRound = r.Round;
                    }
                    sb.AppendLine("  CALL " + r.Name + " " + DiagOneLine(r.Arguments, DiagnosticsDataChars));
                    sb.AppendLine("    -> " + r.ElapsedMs + " ms, " + r.ResultChars + " characters" + (r.bError ? ", ERROR" : ""));
                }
            });

            // Everything the model proposed in this chat, synced or not.
            if (ctx != null && ctx.GetProposalEvents().Count > 0)
                sect("Proposals (changes the AI proposed and what happened to them; counts only" + (bWithData ? ", with the arguments" : "") + ")", () =>
                {
                    foreach (AiProposalEvent ev in ctx.GetProposalEvents())
                    {
                        sb.AppendLine("  " + ev.Utc.ToString("HH:mm:ss") + " " + ev.ToLine(bWithData));
                        // The arguments of proposed and refused changes are printed only in the
                        // with-data variant.
                        if (bWithData && ev.Arguments.Length > 0 &&
                            (ev.Kind == "Proposed" || ev.Kind == "Refused"))
                            sb.AppendLine("    " + DiagOneLine(ev.Arguments, DiagnosticsDataChars));
                    }
                });
            sect("Conversation", () =>
            {
                List<(string sRole, string sText)> msgs = GetMessagesAsList();
                if (msgs.Count == 0) { sb.AppendLine("none"); return; }
                int n = 0;
                foreach ((string role, string detail) in msgs)
                {
                    n++;
                    // Tool results and the system prompt appear as lengths only, unless data is
                    // included. With data, the prompt is cut at 8000 characters and each tool
                    // result at 4000.
                    string text = role == "Tool" ? (bWithData
                            ? "(tool result, " + detail.Length + " characters) " + DiagOneLine(detail, DiagnosticsDataChars)
                            : "(tool result, " + detail.Length + " characters)")
                        : role == "System" ? (bWithData
                            ? "(system prompt, " + detail.Length + " characters) " + DiagOneLine(detail, 8000)
                            : "(system prompt, " + detail.Length + " characters)")
                        : DiagOneLine(detail, DiagnosticsMessageChars);
                    sb.AppendLine(n + ". [" + role + "] " + text);
                }
            });
            sect("Chat log (what the chat window shows)", () =>
            {
                List<AiChatReply> log;
                // The reply list is copied under ChatLogLock before formatting, so replies added
                // in the meantime do not disturb the loop.
                lock (ChatLogLock)
                    log = AiChatLog == null ? new List<AiChatReply>()
                        : new List<AiChatReply>(AiChatLog.AiChatReplies);
                if (log.Count == 0) { sb.AppendLine("none"); return; }
                int n = 0;
                foreach (AiChatReply r in log)
                {
                    n++;
                    sb.AppendLine(n + ". [" + (string.IsNullOrEmpty(r.Participant) ? "?" : r.Participant) + "] "
                        + DiagOneLine(r.GetFirstAvailableText(), DiagnosticsLogChars)
                        + (string.IsNullOrEmpty(r.FriendlyError) ? "" : "  (error explained to the user)"));
                }
            });
            string s = sb.ToString();
            // Example: a plain trace of 70000 characters is cut to 60000 and ends with a note
            // saying so; a with-data trace may run to 150000.
            int nCap = bWithData ? MaxDiagnosticsWithDataChars : MaxDiagnosticsChars;
            if (s.Length > nCap) s = s.Substring(0, nCap) + "\r\n[Cut at " + nCap + " characters.]\r\n";
            return s;
        }

        /// <summary>
        /// Reads the record's ExclusionFlags string; the static overload below describes the
        /// encoding.
        /// </summary>
        public bool HasExclusionFlag(int iFlag)
        {
            return HasExclusionFlag(GetValue("ExclusionFlags"), iFlag);
        }
        /// <summary>
        /// Flag n is the n-th character of the string, and only '1' means excluded. Example: '0101'
        /// has flags 2 and 4 set. Flag 5 lies past the end and reads as not set, as does any flag
        /// of 0 or below and a null or empty string.
        /// </summary>
        public static bool HasExclusionFlag(string sFlags, int iFlag)
        {
            if (string.IsNullOrEmpty(sFlags) || iFlag <= 0) return false;
            int index = iFlag - 1;
            return index < sFlags.Length && sFlags[index] == '1';
        }
        /// <summary>
        /// Reads the whole flags string, changes one position and writes it back through SetValue;
        /// the record is not saved here.
        /// </summary>
        public void SetExclusionFlag(int iFlag, bool bExclude)
        {
            string sFlags = GetValue("ExclusionFlags") ?? "";
            SetExclusionFlag(ref sFlags, iFlag, bExclude);
            SetValue("ExclusionFlags", sFlags);
        }
        /// <summary>
        /// Example: setting flag 3 on '' pads the string to '000' and then gives '001'. Clearing
        /// flag 6 on '0101' changes nothing, because nothing is stored that far. Flags of 0 or
        /// below are ignored. sFlags must not be null; the instance overload passes an empty string
        /// instead.
        /// </summary>
        public static void SetExclusionFlag(ref string sFlags, int iFlag, bool bExclude)
        {
            if (iFlag <= 0) return;
            int index = iFlag - 1;
            if (!bExclude && index >= sFlags.Length) return; // nothing stored for this flag
            while (sFlags.Length <= index) sFlags += "0";
            sFlags = sFlags.Remove(index, 1);
            sFlags = sFlags.Insert(index, bExclude ? "1" : "0");
        }
        /// <summary>
        /// Lists the seven flags the settings sheet offers, numbered 1 to 7, each checked when the
        /// record has it set.
        /// </summary>
        public List<TreeListItem> GetExclusionFlagsItemList()
        {
            string sFlags = GetValue("ExclusionFlags") ?? "";
            List<TreeListItem> items = new List<TreeListItem>();
            AddExclusionFlagItem(items, sFlags, EF_NAME_DATABASE_ACCESS, EF_DATABASE_ACCESS, EF_DESC_DATABASE_ACCESS);
            AddExclusionFlagItem(items, sFlags, EF_NAME_DATABASE_WRITES, EF_DATABASE_WRITES, EF_DESC_DATABASE_WRITES);
            AddExclusionFlagItem(items, sFlags, EF_NAME_DATABASE_CREATES, EF_DATABASE_CREATES, EF_DESC_DATABASE_CREATES);
            AddExclusionFlagItem(items, sFlags, EF_NAME_DATABASE_DELETES, EF_DATABASE_DELETES, EF_DESC_DATABASE_DELETES);
            AddExclusionFlagItem(items, sFlags, EF_NAME_COST_RATES, EF_COST_RATES, EF_DESC_COST_RATES);
            AddExclusionFlagItem(items, sFlags, EF_NAME_USER_NAMES, EF_USER_NAMES, EF_DESC_USER_NAMES);
            AddExclusionFlagItem(items, sFlags, EF_NAME_RESOURCES, EF_RESOURCES, EF_DESC_RESOURCES);
            return items;
        }
        /// <summary>
        /// The item's value is the flag number, which SetExclusionsListCheckList later reads back
        /// as IntValue.
        /// </summary>
        private void AddExclusionFlagItem(List<TreeListItem> Items, string sFlags, string sName, int iFlag, string sDesc = "")
        {
            TreeListItem item = new TreeListItem(sName, iFlag);
            item.Checked = HasExclusionFlag(sFlags, iFlag);
            item.Description = sDesc;
            item.Image = Images.GetImageStatic(Images.RECORD_AIMODEL_ENABLED);
            Items.Add(item);
        }
        /// <summary>
        /// The caption counts the checked items, giving for example '1 Exclusion' or '3
        /// Exclusions'.
        /// </summary>
        public CheckListProperty GetExclusionsListCheckList()
        {
            string sValue = GetValue("ExclusionFlags");
            List<TreeListItem> Items = GetExclusionFlagsItemList();
            int iCheckedCount = Items.Count(i => i.Checked);
            string sChecked = $"{iCheckedCount} Exclusion{(iCheckedCount == 1 ? "" : "s")}";
            return new CheckListProperty("Exclude from AI context", sChecked, Items);
        }
        /// <summary>
        /// Accepts three shapes: a CheckListProperty, a bare item list, or any string, which is
        /// read as comma-separated flag values. Every item in the resulting list is then written,
        /// checked or not, so the result replaces the earlier state of all seven flags.
        /// </summary>
        public void SetExclusionsListCheckList(object obj)
        {
            bool bConvertedFromCsvValueString = false;
            if (obj is string)
            {
                // Replace removes the prefix wherever it occurs. Example: 'CSV_VALUE:1,5' becomes
                // '1,5', which checks flags 1 and 5 and leaves the other five cleared.
                obj = ((string)obj).Replace("CSV_VALUE:", ""); // Remove the CSV value prefix
                bConvertedFromCsvValueString = true;
            }

            List<TreeListItem> Items = null;
            if (obj is CheckListProperty)
            {
                Items = ((CheckListProperty)obj).Items;
            }
            else if (obj is List<TreeListItem>)
            {
                Items = obj as List<TreeListItem>;
            }
            else if (bConvertedFromCsvValueString)
            {
                // Starts from the full list with everything unchecked, so any value not named in
                // the string ends up cleared.
                Items = GetExclusionFlagsItemList(); // Initilize possible Items
                TreeListItem.UncheckAllItems(Items); // Uncheck all before check items in CSV string
                foreach (string sValue in ((string)obj).Split(','))
                {
                    // Values that match no item are ignored.
                    TreeListItem item = TreeListItem.FindItemByValue(Items, sValue);
                    if (item != null) item.Checked = true;
                }
            }

            // Any other object type, or an empty list, leaves the flags unchanged.
            if (Items == null || Items.Count == 0) return;
            foreach (TreeListItem item in Items)
            {
                SetExclusionFlag(item.IntValue, item.Checked);
            }
        }
        /// <summary>
        /// Builds a readable summary of the record for the menu dialog and the diagnostics. The
        /// system prompt is cut to its first 100 characters plus '...', and no key or secret is
        /// included.
        /// </summary>
        public string GetModelValuesAsString()
        {
            string sPrompt = GetValue("SystemPrompt") ?? "";
            if (sPrompt.Length > 100) sPrompt = sPrompt.Substring(0, 100) + "...";

            string sTemp = GetValue("Temperature") ?? "";
            string sTopP = GetValue("TopP") ?? "";
            string sMaxTokens = GetValue("MaxOutputTokenCount") ?? "";
            string sModelName = GetValue("ModelName") ?? "";
            string sName = GetValue("Name") ?? "";
            string sProvider = GetProviderName();

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Model Name:");
            sb.AppendLine(string.IsNullOrEmpty(sName) && string.IsNullOrEmpty(sModelName) ? "[not set]" : sName + " (" + sModelName + ")");
            sb.AppendLine();
            sb.AppendLine("Provider:");
            sb.AppendLine(string.IsNullOrEmpty(sProvider) ? "[not set]" : sProvider);
            sb.AppendLine();
            sb.AppendLine("System Prompt:");
            sb.AppendLine(string.IsNullOrEmpty(sPrompt) ? "[none]" : sPrompt);
            sb.AppendLine();
            sb.AppendLine("Temperature:");
            sb.AppendLine(string.IsNullOrEmpty(sTemp) ? "[not set]" : sTemp);
            sb.AppendLine();
            sb.AppendLine("Top P:");
            sb.AppendLine(string.IsNullOrEmpty(sTopP) ? "[not set]" : sTopP);
            sb.AppendLine();
            sb.AppendLine("Max Output Token Count:");
            sb.AppendLine(string.IsNullOrEmpty(sMaxTokens) ? "[not set]" : sMaxTokens);
            sb.AppendLine();
            string sWindow = GetValue("ContextWindowTokens") ?? "";
            sb.AppendLine("Context window (tokens):");
            // An empty value or '0' is shown as the default of 8,192, matching how
            // RegisterContextWindow treats those values.
            sb.AppendLine(string.IsNullOrEmpty(sWindow) || sWindow == "0"
                ? "[default " + DefaultToolChatContextTokens.ToString("N0") + "]" : sWindow);
            sb.AppendLine();
            sb.AppendLine("Exclusion Flags:");
            // The two arrays are parallel: flags[i] is listed under the name flagNames[i].
            int[] flags = { EF_DATABASE_ACCESS, EF_DATABASE_WRITES, EF_DATABASE_CREATES, EF_DATABASE_DELETES, EF_COST_RATES, EF_USER_NAMES, EF_RESOURCES };
            string[] flagNames = { EF_NAME_DATABASE_ACCESS, EF_NAME_DATABASE_WRITES, EF_NAME_DATABASE_CREATES, EF_NAME_DATABASE_DELETES, EF_NAME_COST_RATES, EF_NAME_USER_NAMES, EF_NAME_RESOURCES };

            bool bAnyChecked = false;
            for (int i = 0; i < flags.Length; i++)
            {
                if (HasExclusionFlag(flags[i]))
                {
                    sb.AppendLine("• " + flagNames[i]);
                    bAnyChecked = true;
                }
            }
            if (!bAnyChecked) sb.AppendLine("[none]");
            sb.AppendLine();
            sb.AppendLine();
            return sb.ToString();
        }
        /// <summary>
        /// Checks the record without creating anything and collects every problem, joined by
        /// spaces, instead of stopping at the first. The key and the URL use the same
        /// model-then-provider fallback as CreateAiClient. Returns true only when no problem was
        /// found; with no record loaded it returns false at once.
        /// </summary>
        public bool CanCreateAiClient(out string sErrors)
        {
            List<string> errors = new List<string>();

            if (!HasRecord())
            {
                sErrors = "No AI model record is loaded.";
                return false;
            }

            string sModelName = GetValue("ModelName");
            if (string.IsNullOrEmpty(sModelName))
                errors.Add("Model name is not set.");

            string sProviderId = GetValue("AiProviderID");
            if (string.IsNullOrEmpty(sProviderId))
                errors.Add("No AI provider is linked to this model.");
            else
            {
                // A provider that cannot be loaded is reported separately from a missing provider
                // id.
                AiProviderSet Provider = GetAiProviderSet(sProviderId);
                if (Provider == null)
                    errors.Add("The linked AI provider could not be found.");
                else
                {
                    if (Provider.GetProviderType() == AiProviderSet.AiProviderType.None)
                        errors.Add("Provider type is not set.");

                    // Providers of a local type skip the key check; for any other type, the
                    // model's key, or else the provider's, must be non-empty.
                    if (!Provider.IsProviderTypeLocal())
                    {
                        string sKey = GetValue("ApiKey");
                        if (string.IsNullOrEmpty(sKey)) sKey = Provider.GetValue("ApiKey");
                        if (string.IsNullOrEmpty(sKey))
                            errors.Add("API key is required for cloud providers.");
                    }

                    string sBaseUrl = GetValue("BaseUrl");
                    if (string.IsNullOrEmpty(sBaseUrl)) sBaseUrl = Provider.GetValue("BaseUrl");
                    // An empty URL is allowed. Only a non-empty URL that is not absolute fails,
                    // and CreateAiClient would otherwise pass that value to new Uri.
                    if (!string.IsNullOrEmpty(sBaseUrl) && !System.Uri.TryCreate(sBaseUrl, System.UriKind.Absolute, out _))
                        errors.Add("Base URL is not a valid absolute URI.");
                }
            }

            sErrors = string.Join(" ", errors);
            return errors.Count == 0;
        }
        /// <summary>
        /// Builds an SDK client from the record, taking the key, the secret and the base URL each
        /// from the provider when the model leaves it empty. Returns null only when the linked
        /// provider cannot be found.
        /// </summary>
        public OpenAIClient CreateAiClient(TimeSpan? timeout = null)
        {
            string sProviderId = GetValue("AiProviderID");
            AiProviderSet Provider = GetAiProviderSet(sProviderId);
            if (Provider == null) return null;

            string sApiKey = GetValue("ApiKey");
            string sApiSecret = GetValue("ApiSecret");
            string sBaseUrl = GetValue("BaseUrl");

            if (string.IsNullOrEmpty(sApiKey)) sApiKey = Provider.GetValue("ApiKey");
            if (string.IsNullOrEmpty(sApiSecret)) sApiSecret = Provider.GetValue("ApiSecret");
            if (string.IsNullOrEmpty(sBaseUrl)) sBaseUrl = Provider.GetValue("BaseUrl");
            // A placeholder key is sent when neither record has one.
            if (string.IsNullOrEmpty(sApiKey)) sApiKey = "[EMPTY API KEY]"; // For local providers

            // NetworkTimeout is 60 seconds when no timeout is passed.
            OpenAIClientOptions clientOptions = new OpenAIClientOptions
            {
                NetworkTimeout = timeout ?? TimeSpan.FromSeconds(60),
                // The SDK's own retries are off; the chat decides when to retry.
                RetryPolicy = new ClientRetryPolicy(maxRetries: 0)
            };
            // A malformed URL throws here; CanCreateAiClient reports that case before any client
            // is made.
            if (!string.IsNullOrEmpty(sBaseUrl))
                clientOptions.Endpoint = new Uri(sBaseUrl);

            // The secret header policy is added at the per-call position, so it runs for every
            // request made through this client.
            if (!string.IsNullOrEmpty(sApiSecret))
                clientOptions.AddPolicy(new ApiSecretHeaderPolicy(sApiSecret), PipelinePosition.PerCall);
            return new OpenAIClient(new ApiKeyCredential(sApiKey), clientOptions);
        }
        /// <summary>
        /// Reads the sampling settings into new options and returns the client. Zero means unset: a
        /// stored Temperature, TopP or MaxOutputTokenCount of 0 is left off, so the provider's
        /// default applies.
        /// </summary>
        public OpenAIClient CreateAiClient(out ChatCompletionOptions ChatOptions, out string sSystemPrompt, TimeSpan? timeout = null)
        {
            ChatOptions = new ChatCompletionOptions();
            sSystemPrompt = GetValue("SystemPrompt") ?? "";

            // Set optional chat completion options
            double dTemp = GetValueAsDouble("Temperature");
            double dTopP = GetValueAsDouble("TopP");
            int nMaxTokens = GetValueAsInt("MaxOutputTokenCount");

            // Example: a Temperature of 0.7 is sent as 0.7f, while 0 is not sent at all;
            // PrepareToolChat can therefore still apply its 0.1 default.
            if (dTemp != 0) ChatOptions.Temperature = (float)dTemp;
            if (dTopP != 0) ChatOptions.TopP = (float)dTopP;
            if (nMaxTokens != 0) ChatOptions.MaxOutputTokenCount = nMaxTokens;

            return CreateAiClient(timeout);
        }
        /// <summary>
        /// Returns null when no provider is found. The chat client targets DeploymentName when it
        /// is set, otherwise ModelName.
        /// </summary>
        public ChatClient CreateAiClientAndGetChatClient(out ChatCompletionOptions ChatOptions, out string sSystemPrompt, TimeSpan? timeout = null)
        {
            OpenAIClient Client = CreateAiClient(out ChatOptions, out sSystemPrompt, timeout);
            if (Client == null) return null;

            string sDeployment = GetValue("DeploymentName");
            string sModel = GetValue("ModelName");

            string sModelName = !string.IsNullOrEmpty(sDeployment) ? sDeployment : sModel;

            return Client.GetChatClient(sModelName);
        }
        public AiProviderSet GetAiProviderSet()
        {
            string sProviderId = GetValue("AiProviderID");
            return GetAiProviderSet(sProviderId);
        }
        public AiProviderSet.AiProviderType GetProviderType()
        {
            AiProviderSet Provider = GetAiProviderSet();
            if (Provider == null) return AiProviderSet.AiProviderType.None;
            return Provider.GetProviderType();
        }
        /// <summary>
        /// True while the chat runs on a failover model.
        /// </summary>
        public bool bFailedOver => FailoverActive != null;

        /// <summary>
        /// Describes in words the JSON shape that BuildJsonSchemaRetired encodes, adding or
        /// dropping each optional section under the same exclusion flags, so prompt and schema
        /// agree. The closing sentences make deleted mandatory and state that an omitted task is
        /// kept, not deleted.
        /// </summary>
        private string BuildRespondPromptRetired(string sExclusionFlags)
        {
            StringBuilder prompt = new StringBuilder();
            prompt.Append("Respond with Json containing: ShortSummary (string), DetailedSummary (string), and project (object with guid (string — copy exactly from the project data provided, or empty string if not provided) and name (string)");

            if (!HasExclusionFlag(sExclusionFlags, EF_SUBPROJECTS))
                prompt.Append(" and subprojects (array of objects with guid (string — copy exactly from the subproject data provided, or empty string if not provided), name (string), start_date (string or null), finish_date (string or null))");

            prompt.Append(" and tasks (array of objects with guid (string — copy exactly from the task data provided, or empty string if not provided), name (string)");

            if (!HasExclusionFlag(sExclusionFlags, EF_TASK_DATES))
                prompt.Append(" and start_date (string or null) and finish_date (string or null), duration_hours (number or null)");

            if (!HasExclusionFlag(sExclusionFlags, EF_RESOURCES))
                prompt.Append(", resources (array of strings or null)");

            if (!HasExclusionFlag(sExclusionFlags, EF_RESOURCE_FULLPOOL))
                prompt.Append(" When assigning resources to tasks, prefer names from the available_resources list provided. If a task requires a role or skill not covered by any name in that list, add it to new_resources (a top-level array alongside project) with a suggested name and resource_type (Human, Material, or Machine). Leave new_resources as an empty array when the pool is sufficient.");

            if (!HasExclusionFlag(sExclusionFlags, EF_SUCCESSORS))
                prompt.Append(", successors (array of objects with successor_guid (string — copy exactly from the task GUID provided), link_type (string: \"FS\", \"SS\", \"FF\", or \"SF\"), and lag (number: days of lead/lag, positive = lag, negative = lead, 0 = none); use empty array [] when the task has no successors — never null)");

            prompt.Append(", and deleted (boolean — REQUIRED on every task; set to true only when explicitly deleting a task, otherwise always false))).");
            prompt.Append(" IMPORTANT: Always include every task from the provided project data in the tasks array. A task omitted from the response is NOT deleted — you must set deleted:true to delete a task and deleted:false to keep it.");

            return prompt.ToString();
        }
        /// <summary>
        /// Writes the JSON schema for a project reply with Utf8JsonWriter. Every object lists all
        /// its properties as required and sets additionalProperties to false, the shape that strict
        /// structured output expects. Nullable fields use a type array of the base type and 'null'.
        /// Each optional section and its required entry depend on the same flag, so a property is
        /// required exactly when it exists.
        /// </summary>
        private string BuildJsonSchemaRetired(string sExclusionFlags)
        {
            using var ms = new System.IO.MemoryStream();
            using var w = new Utf8JsonWriter(ms);

            w.WriteStartObject();
            w.WriteString("type", "object");
            w.WriteStartObject("properties");

            // ShortSummary
            w.WriteStartObject("ShortSummary");
            w.WriteString("type", "string");
            w.WriteEndObject();

            // DetailedSummary
            w.WriteStartObject("DetailedSummary");
            w.WriteString("type", "string");
            w.WriteEndObject();

            // project
            w.WriteStartObject(DROPKIND_PROJECT);
            // The project object sits under the DROPKIND_PROJECT key, the same key written into
            // the request JSON and read back by ApplyAiReplyToProject; its properties hold the
            // subproject and task arrays.
            w.WriteString("type", "object");
            w.WriteStartObject("properties");
            w.WriteStartObject("guid");
            w.WriteString("type", "string");
            w.WriteEndObject();
            w.WriteStartObject("name");
            w.WriteString("type", "string");
            w.WriteEndObject();
            // Each subproject item must carry guid, name and both dates, and each date may be
            // null.
            if (!HasExclusionFlag(sExclusionFlags, EF_SUBPROJECTS))
            {
                w.WriteStartObject("subprojects");
                w.WriteString("type", "array");
                w.WriteStartObject("items");
                w.WriteString("type", "object");
                w.WriteStartObject("properties");
                w.WriteStartObject("guid");
                w.WriteString("type", "string");
                w.WriteEndObject();
                w.WriteStartObject("name");
                w.WriteString("type", "string");
                w.WriteEndObject();
                w.WriteStartObject("start_date");
                w.WriteStartArray("type");
                w.WriteStringValue("string");
                w.WriteStringValue("null");
                w.WriteEndArray();
                w.WriteEndObject();
                w.WriteStartObject("finish_date");
                w.WriteStartArray("type");
                w.WriteStringValue("string");
                w.WriteStringValue("null");
                w.WriteEndArray();
                w.WriteEndObject();
                w.WriteEndObject(); // properties
                w.WriteStartArray("required");
                w.WriteStringValue("guid");
                w.WriteStringValue("name");
                w.WriteStringValue("start_date");
                w.WriteStringValue("finish_date");
                w.WriteEndArray();
                w.WriteBoolean("additionalProperties", false);
                w.WriteEndObject(); // items
                w.WriteEndObject(); // subprojects
            }

            // tasks (array)
            w.WriteStartObject("tasks");
            // Each task needs guid, name and deleted. The dates and duration, the resources and
            // the successors join both the task's properties and its required list under their
            // flags.
            w.WriteString("type", "array");
            w.WriteStartObject("items");
            w.WriteString("type", "object");
            w.WriteStartObject("properties");
            w.WriteStartObject("guid");
            w.WriteString("type", "string");
            w.WriteEndObject();
            w.WriteStartObject("name");
            w.WriteString("type", "string");
            w.WriteEndObject();

            if (!HasExclusionFlag(sExclusionFlags, EF_TASK_DATES))
            {
                w.WriteStartObject("start_date");
                w.WriteStartArray("type");
                w.WriteStringValue("string");
                w.WriteStringValue("null");
                w.WriteEndArray();
                w.WriteEndObject();
                w.WriteStartObject("finish_date");
                w.WriteStartArray("type");
                w.WriteStringValue("string");
                w.WriteStringValue("null");
                w.WriteEndArray();
                w.WriteEndObject();
                w.WriteStartObject("duration_hours");
                w.WriteStartArray("type");
                w.WriteStringValue("number");
                w.WriteStringValue("null");
                w.WriteEndArray();
                w.WriteEndObject();
            }

            if (!HasExclusionFlag(sExclusionFlags, EF_RESOURCES))
            {
                w.WriteStartObject("resources");
                w.WriteStartArray("type");
                w.WriteStringValue("array");
                w.WriteStringValue("null");
                w.WriteEndArray();
                w.WriteStartObject("items");
                w.WriteString("type", "string");
                w.WriteEndObject();
                w.WriteEndObject();
            }

            if (!HasExclusionFlag(sExclusionFlags, EF_SUCCESSORS))
            {
                w.WriteStartObject("successors");
                w.WriteString("type", "array");
                w.WriteStartObject("items");
                w.WriteString("type", "object");
                w.WriteStartObject("properties");
                w.WriteStartObject("successor_guid");
                w.WriteString("type", "string");
                w.WriteEndObject();
                w.WriteStartObject("link_type");
                w.WriteString("type", "string");
                // link_type is limited to the four codes FS, SS, FF and SF; lag may be any number.
                w.WriteStartArray("enum");
                w.WriteStringValue("FS");
                w.WriteStringValue("SS");
                w.WriteStringValue("FF");
                w.WriteStringValue("SF");
                w.WriteEndArray();
                w.WriteEndObject();
                w.WriteStartObject("lag");
                w.WriteString("type", "number");
                w.WriteEndObject();
                w.WriteEndObject(); // properties
                w.WriteStartArray("required");
                w.WriteStringValue("successor_guid");
                w.WriteStringValue("link_type");
                w.WriteStringValue("lag");
                w.WriteEndArray();
                w.WriteBoolean("additionalProperties", false);
                w.WriteEndObject(); // items
                w.WriteEndObject(); // successors
            }

            // deleted is a plain boolean and is always required, so the model must state it for
            // every task.
            w.WriteStartObject("deleted");
            w.WriteString("type", "boolean");
            w.WriteEndObject();

            w.WriteEndObject(); // task properties
            w.WriteStartArray("required");
            w.WriteStringValue("guid");
            w.WriteStringValue("name");
            if (!HasExclusionFlag(sExclusionFlags, EF_TASK_DATES))
            {
                w.WriteStringValue("start_date");
                w.WriteStringValue("finish_date");
                w.WriteStringValue("duration_hours");
            }
            if (!HasExclusionFlag(sExclusionFlags, EF_RESOURCES))
                w.WriteStringValue("resources");
            if (!HasExclusionFlag(sExclusionFlags, EF_SUCCESSORS))
                w.WriteStringValue("successors");
            w.WriteStringValue("deleted");
            w.WriteEndArray();
            w.WriteBoolean("additionalProperties", false);
            w.WriteEndObject(); // task items
            w.WriteEndObject(); // tasks

            // The tasks array lives inside the project object, so it is closed before the
            // project's required list is written.
            w.WriteEndObject(); // project.properties end

            // project required & additionalProperties
            w.WriteStartArray("required");
            w.WriteStringValue("guid");
            w.WriteStringValue("name");
            if (!HasExclusionFlag(sExclusionFlags, EF_SUBPROJECTS))
                w.WriteStringValue("subprojects");
            w.WriteStringValue("tasks");
            w.WriteEndArray();
            w.WriteBoolean("additionalProperties", false);
            w.WriteEndObject(); // project end

            // new_resources (top-level, only when the full resource pool is sent)
            if (!HasExclusionFlag(sExclusionFlags, EF_RESOURCE_FULLPOOL))
            {
                // new_resources sits at the root next to the project, and it is required whenever
                // it is written.
                w.WriteStartObject("new_resources");
                w.WriteString("type", "array");
                w.WriteStartObject("items");
                w.WriteString("type", "object");
                w.WriteStartObject("properties");
                w.WriteStartObject("name");
                w.WriteString("type", "string");
                w.WriteEndObject();
                w.WriteStartObject("resource_type");
                w.WriteString("type", "string");
                w.WriteStartArray("enum");
                w.WriteStringValue("Human");
                w.WriteStringValue("Material");
                w.WriteStringValue("Machine");
                w.WriteEndArray();
                w.WriteEndObject();
                w.WriteEndObject(); // properties
                w.WriteStartArray("required");
                w.WriteStringValue("name");
                w.WriteStringValue("resource_type");
                w.WriteEndArray();
                w.WriteBoolean("additionalProperties", false);
                w.WriteEndObject(); // items
                w.WriteEndObject(); // new_resources
            }

            w.WriteEndObject(); // root properties end

            // root required & additionalProperties
            w.WriteStartArray("required");
            w.WriteStringValue("ShortSummary");
            w.WriteStringValue("DetailedSummary");
            w.WriteStringValue(DROPKIND_PROJECT);
            if (!HasExclusionFlag(sExclusionFlags, EF_RESOURCE_FULLPOOL))
                w.WriteStringValue("new_resources");
            w.WriteEndArray();
            w.WriteBoolean("additionalProperties", false);

            w.WriteEndObject(); // root end
            // Flush writes the buffered JSON into the stream before its bytes are read.
            w.Flush();
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        public string GetLastChatError() { return sLastChatError; }

        // Walks the exception tree from the outer exception inward, capturing the type
        // name and message at every level.
        private static string BuildExceptionDetail(Exception e, int nLevel = 0)
        {
            // Null gives an empty string. Example: an AggregateException holding an
            // HttpRequestException whose inner exception is an IOException gives
            // '[AggregateException level 0]: 1 inner exception(s)', then '  [0]
            // [HttpRequestException level 1]: ...', then '[IOException level 2]: ...'. Flatten
            // lifts nested aggregates to one level, so they add no level of their own.
            if (e == null) return "";
            StringBuilder sb = new StringBuilder();
            AggregateException agg = e as AggregateException;
            if (agg != null)
            {
                AggregateException flat = agg.Flatten();
                sb.AppendLine("[AggregateException level " + nLevel + "]: " + flat.InnerExceptions.Count + " inner exception(s)");
                int nIdx = 0;
                foreach (Exception inner in flat.InnerExceptions)
                {
                    sb.Append("  [" + nIdx + "] ");
                    sb.Append(BuildExceptionDetail(inner, nLevel + 1));
                    nIdx++;
                }
            }
            else
            {
                sb.AppendLine("[" + e.GetType().Name + " level " + nLevel + "]: " + e.Message);
                if (e.InnerException != null)
                    sb.Append(BuildExceptionDetail(e.InnerException, nLevel + 1));
            }
            return sb.ToString();
        }
        /// <summary>
        /// Formats GetMessagesAsList as a role header, the text and a blank line for each message;
        /// an empty history gives '(No messages)'.
        /// </summary>
        public string GetMessagesAsString()
        {
            var messages = GetMessagesAsList();
            if (messages.Count == 0) return "(No messages)";

            var sb = new System.Text.StringBuilder();
            foreach (var (role, content) in messages)
            {
                sb.AppendLine($"[{role}]");
                sb.AppendLine(content);
                sb.AppendLine();
            }
            return sb.ToString();
        }
        /// <summary>
        /// Gives each history message a role label and the text of its first content part; message
        /// types not listed get 'Unknown'.
        /// </summary>
        public List<(string role, string content)> GetMessagesAsList()
        {
            var result = new List<(string role, string content)>();
            if (Messages == null) return result;
            foreach (var msg in Messages)
            {
                string role = msg is OpenAI.Chat.SystemChatMessage ? "System"
                    : msg is OpenAI.Chat.UserChatMessage ? "User"
                    : msg is OpenAI.Chat.AssistantChatMessage ? "AI"
                    : msg is OpenAI.Chat.ToolChatMessage ? "Tool"
                    : "Unknown";
                // Only the first content part is read, and a message without parts gives empty
                // text.
                string text = msg.Content?.Count > 0 ? msg.Content[0].Text : "";
                // A turn that only called tools has no text part; show the calls.
                if (string.IsNullOrEmpty(text) && msg is OpenAI.Chat.AssistantChatMessage asst
                    && asst.ToolCalls != null && asst.ToolCalls.Count > 0)
                    text = "(tool calls: " + string.Join(", ", asst.ToolCalls.Select(c => c.FunctionName)) + ")";
                result.Add((role, text));
            }
            return result;
        }

        // Native HTTP response body of a provider error, or "" when there is none.
        // Walks the exception tree (at most 8 levels).
        public static string ErrorResponseBodyOf(Exception e)
        {
            Exception cur = e;
            // Follows InnerException, or the first inner exception of a flattened aggregate, for
            // at most 8 steps. The first ClientResultException with a readable raw response wins;
            // one whose response cannot be read is passed over.
            for (int n = 0; cur != null && n < 8; n++)
            {
                if (cur is ClientResultException cre)
                {
                    try
                    {
                        PipelineResponse response = cre.GetRawResponse();
                        if (response != null) return response.Content.ToString();
                    }
                    catch (Exception) { }
                }
                AggregateException agg = cur as AggregateException;
                cur = agg != null ? agg.Flatten().InnerExceptions.FirstOrDefault() : cur.InnerException;
            }
            return "";
        }

        // Resets the failover state and creates a fresh client from the user's own
        // model; the starting point for a new chat.
        public bool TryCreateAiClientAndGetChatClient(TimeSpan? timeout = null)
        {
            // Cleared first, so a successful return leaves no stale error behind.
            sLastChatError = "";
            // Every failover field returns to its starting value, so the new client is the primary
            // and no switch or fail-back is pending.
            lock (FailoverLock)
            {
                FailoverActive = null;
                nFailovers = 0;
                UsedModelIds.Clear();
                sFailoverProblem = "";
                FailBackAt = null;
                PrimaryFailedAt = DateTime.MinValue;
                PrimaryChatClient = null;
                PrimaryChatOptions = null;
                ClientTimeout = timeout;
            }
            try
            {
                // The client is created outside the lock. On success, the primary's label and
                // provider name are captured for later notices and diagnostics.
                ChatClient = CreateAiClientAndGetChatClient(out ChatOptions, out sSystemPrompt, timeout);
                PrimaryLabel = GetChatModelLabel();
                PrimaryProviderName = GetProviderName();
                return true;
            }
            catch (Exception exc)
            {
                // A creation error is recorded like a request error, so it shows in the chat
                // events and in GetLastChatError.
                sLastChatError = RecordChatError(exc);
                return false;
            }
        }

        // Whether this model has a chat client.
        public bool HasAiChatClient() => ChatClient != null;

        /// <summary>
        /// Starts a fresh history with the default system message and the model's own prompt, then
        /// streams the first reply to onProgress. The JSON instructions and the schema format are
        /// applied only after that reply, so later requests ask for the structured reply. On error
        /// it returns empty with sLastChatError set, which is what RunWithFailover tests for.
        /// </summary>
        private async Task<string> TryBeginChatOnceRetired(Action<string> onProgress)
        {
            sLastChatError = "";
            try
            {
                InitializeChatMessagesRetired();

                StringBuilder sbReply = new StringBuilder();
                // The first content part of each update is appended and passed on as it arrives.
                await foreach (StreamingChatCompletionUpdate update in ChatClient.CompleteChatStreamingAsync(Messages, ChatOptions))
                {
                    if (update.ContentUpdate?.Count > 0)
                    {
                        string chunk = update.ContentUpdate[0].Text;
                        sbReply.Append(chunk);
                        onProgress?.Invoke(chunk);
                    }
                }

                ApplyJsonResponseFormatRetired(GetValue("ExclusionFlags") ?? "");
                return sbReply.ToString();
            }
            catch (Exception exc)
            {
                sLastChatError = RecordChatError(exc);
                return "";
            }
        }

        // The first attempt sends sUserMessage; a retry sends no new message and answers the history as it stands.
        public Task<string> SendChatMessageRetired(string sUserMessage, bool bClearMessagesAndBuildFromStart = false,
            Action<string> onChunk = null)
        {
            // A retry only runs while no chunk has reached the caller.
            int nChunks = 0;
            // Counts the chunks passed to the caller; RunWithFailover reads that count to decide
            // whether a retry is still allowed.
            Action<string> Counted = onChunk == null ? null : new Action<string>(chunk => { nChunks++; onChunk(chunk); });
            // The first attempt sends the user message. A retry passes null and false, so the
            // message already in the history is not added twice and the history is not rebuilt.
            return RunWithFailover(bFirst => bFirst
                    ? SendChatMessageOnceRetired(sUserMessage, bClearMessagesAndBuildFromStart, Counted)
                    : SendChatMessageOnceRetired(null, false, Counted),
                () => nChunks);
        }

        /// <summary>
        /// Same chunk-counting and retry scheme as SendChatMessageRetired, applied to the opening
        /// reply.
        /// </summary>
        public Task<string> TryBeginChatRetired(Action<string> onProgress = null)
        {
            int nChunks = 0;
            Action<string> Counted = onProgress == null ? null : new Action<string>(chunk => { nChunks++; onProgress(chunk); });
            return RunWithFailover(_ => TryBeginChatOnceRetired(Counted), () => nChunks);
        }

        /// <summary>
        /// Sends one request on the current history. With bClearMessagesAndBuildFromStart the
        /// history is rebuilt: the user message is folded into one prompt after the default message
        /// and the JSON instructions, preceded by a guardrail system message when that is enabled.
        /// It streams when onChunk is given and otherwise waits for the whole reply; in both cases
        /// the reply is appended as an assistant message.
        /// </summary>
        private async Task<string> SendChatMessageOnceRetired(string sUserMessage, bool bClearMessagesAndBuildFromStart,
            Action<string> onChunk)
        {
            sLastChatError = "";

            // Added before the rebuild check, so during a rebuild this message is discarded with
            // the old list and reaches the model inside sRespondPrompt instead.
            if (!string.IsNullOrEmpty(sUserMessage))
                Messages.Add(new OpenAI.Chat.UserChatMessage(sUserMessage));

            if (bClearMessagesAndBuildFromStart)
            {
                string sRespondPrompt = DefaultAiSystemChatMessageRetired + "\r\n\r\n"
                                        + BuildRespondPromptRetired(GetValue("ExclusionFlags") ?? "")
                                        + "\r\n\r\n";

                if (!string.IsNullOrEmpty(sUserMessage))
                    sRespondPrompt += (sUserMessage + "\r\n");

                Messages = new List<OpenAI.Chat.ChatMessage>();
                if (AiProjectMismatch.GuardrailEnabled)
                    Messages.Add(new OpenAI.Chat.SystemChatMessage("This conversation is about the project in the data provided. If the user asks about another project, say that this chat covers only the current project and do not guess about others."));
                Messages.Add(new OpenAI.Chat.UserChatMessage(sRespondPrompt));
            }

            try
            {
                if (onChunk != null)
                {
                    StringBuilder sbReply = new StringBuilder();
                    await foreach (OpenAI.Chat.StreamingChatCompletionUpdate update in ChatClient.CompleteChatStreamingAsync(Messages, ChatOptions))
                    {
                        if (update.ContentUpdate?.Count > 0)
                        {
                            string chunk = update.ContentUpdate[0].Text;
                            sbReply.Append(chunk);
                            onChunk(chunk);
                        }
                    }
                    string sFull = sbReply.ToString();
                    Messages.Add(new OpenAI.Chat.AssistantChatMessage(sFull));
                    return sFull;
                }

                System.ClientModel.ClientResult<OpenAI.Chat.ChatCompletion> result = await ChatClient.CompleteChatAsync(Messages, ChatOptions);
                // The non-streaming path takes the first content part of the completion.
                string sResponse = result.Value.Content[0].Text;
                Messages.Add(new OpenAI.Chat.AssistantChatMessage(sResponse));
                return sResponse;
            }
            catch (Exception exc)
            {
                // Returning empty with sLastChatError set is the failure signal that
                // RunWithFailover checks for.
                sLastChatError = RecordChatError(exc);
                return "";
            }

        }
        /// <summary>
        /// Returns the logged-in user's failover model as a one-element list, or an empty list when
        /// none is set.
        /// </summary>
        public List<string> ResolveFailoverModelIds()
        {
            List<string> ids = new List<string>();
            AiModelSet Failover = new UserSet(GlobalVars).GetLoggedInUserAiFailoverModelSet(true);
            if (Failover != null) ids.Add(Failover.GetGUID());
            return ids;
        }

        // The first failover model (PreparedFailoverModelIds, or the user's failover
        // setting outside the data chat) that is active, set up and not yet used in
        // this chat. sWhyNot explains the last one set aside.
        public AiModelSet FindUsableFailoverModel(out string sWhyNot)
        {
            sWhyNot = "";
            List<string> candidates = PreparedFailoverModelIds;
            // Outside the data chat a missing list falls back to the user's setting; in the data
            // chat only the prepared list counts.
            if (candidates == null && !bDataChat) candidates = ResolveFailoverModelIds();
            if (candidates == null || candidates.Count == 0) return null;
            // Seeding the list with this model's GUID on first use stops the primary from being
            // picked as its own failover.
            if (UsedModelIds.Count == 0) UsedModelIds.Add(GetGUID());
            foreach (string sFailoverId in candidates)
            {
                if (string.IsNullOrEmpty(sFailoverId)) continue;
                if (UsedModelIds.Exists(u => string.Equals(u, sFailoverId, StringComparison.OrdinalIgnoreCase)))
                {
                    sWhyNot = "The failover model is the same as a model this chat has already used.";
                    continue;
                }
                AiModelSet Failover = new AiModelSet(GlobalVars);
                // A candidate that does not load as exactly one row is skipped without recording a
                // reason.
                if (Failover.QueryById(sFailoverId) != 1) continue;
                if (!Failover.GetActive())
                {
                    sWhyNot = "The failover model is not active.";
                    continue;
                }
                if (!Failover.CanCreateAiClient(out string sClientErrors))
                {
                    sWhyNot = "The failover model is not set up correctly: " + sClientErrors;
                    continue;
                }
                // A failover must not be sent data that this model excludes.
                if (!AiFailover.ExcludesNoMoreThan(Failover.GetValue("ExclusionFlags"), GetValue("ExclusionFlags"), !bDataChat))
                {
                    sWhyNot = "The failover model excludes data that this chat has sent or may send, so it cannot take over.";
                    continue;
                }
                return Failover;
            }
            return null;
        }

        // Switches this chat's client from the failed model to a failover.
        // On success sets FailoverActive, rebinds ChatClient/ChatOptions, and appends
        // a notice to the chat log. Returns false if no failover could be used; once the
        // failover limit is reached it can only return early to the primary.
        public bool TryFailover(string sShortReason)
        {
            // Takes FailoverLock for the whole switch. Any exception becomes sFailoverProblem and
            // a false result, so the retry policy that calls this sees a plain refusal.
            try
            {
                lock (FailoverLock) return TryFailoverCore(sShortReason);
            }
            catch (Exception exc)
            {
                sFailoverProblem = "The failover could not be attempted: " + exc.Message;
                return false;
            }
        }

        /// <summary>
        /// Picks the next model, copies the tools and response format onto its options, swaps the
        /// client and options, and records the switch with notices. Always runs under FailoverLock.
        /// </summary>
        private bool TryFailoverCore(string sShortReason)
        {
            // Once the per-chat limit is reached, no new model is tried; the only way out is an
            // early return to the primary.
            if (nFailovers >= AiFailover.MaxFailoversPerChat)
                return TryEarlyFailBack(sShortReason);
            AiModelSet Failover;
            string sFailoverLabel, sFailoverProviderName;
            if (bDataChat)
            {
                // The data chat uses the failover client prepared before the round.
                Failover = PreparedFailover;
                // A prepared model that this chat has already used is refused, and the reason
                // recorded by PrepareFailover is reported.
                if (Failover == null || UsedModelIds.Exists(u => string.Equals(u, Failover.GetGUID(), StringComparison.OrdinalIgnoreCase)))
                {
                    sFailoverProblem = PreparedFailoverProblem;
                    return false;
                }
                sFailoverLabel = PreparedFailoverLabel;
                sFailoverProviderName = PreparedFailoverProviderName;
                // Consumed here so the same prepared model is not offered twice; PrepareFailover
                // fills it again before the next round.
                PreparedFailover = null;
            }
            else
            {
                Failover = FindUsableFailoverModel(out string sWhyNot);
                if (Failover == null)
                {
                    sFailoverProblem = sWhyNot;
                    return false;
                }
                // Outside the data chat the failover's client is created now, with the same
                // timeout as the primary's.
                if (!Failover.TryCreateAiClientAndGetChatClient(ClientTimeout) || !Failover.HasAiChatClient())
                {
                    sFailoverProblem = "The failover model could not be started: " + Failover.GetLastChatError();
                    return false;
                }
                sFailoverLabel = Failover.GetChatModelLabel();
                sFailoverProviderName = Failover.GetProviderName();
            }

            // Preserve response format and tools from the existing client
            if (ChatOptions != null)
            {
                // The failover keeps its own sampling settings; only the response format and the
                // tool definitions are copied, so the conversation can continue on the new model.
                Failover.ChatOptions.ResponseFormat = ChatOptions.ResponseFormat;
                Failover.ChatOptions.Tools.Clear();
                foreach (var tool in ChatOptions.Tools) Failover.ChatOptions.Tools.Add(tool);
                if (bDataChat)
                {
                    // The failover's provider decides its own reasoning setting.
                    ChatReasoningEffortLevel? reasoning = ReasoningSettingFor(sFailoverProviderName);
                    if (reasoning != null) Failover.ChatOptions.ReasoningEffortLevel = reasoning;
                }
            }

            // Only the first switch saves the primary; on a later switch the primary slots already
            // hold it.
            if (FailoverActive == null)
            {
                PrimaryChatClient = ChatClient;
                PrimaryChatOptions = ChatOptions;
            }

            // Read before the swap, from the error that caused it; a negative value means no timed
            // return.
            double nBackAfter = AiFailover.FailBackSeconds(sLastChatError);
            // Captured before FailoverActive changes, so the notice names the model being left.
            string sWasLabel = FailoverActive != null ? FailoverActiveLabel : PrimaryLabel;
            ChatClient = Failover.ChatClient;
            ChatOptions = Failover.ChatOptions;
            FailoverActive = Failover;
            RegisterContextWindow(Failover); // the chat now talks to the failover's window
            FailoverActiveLabel = sFailoverLabel;
            FailoverActiveProviderName = sFailoverProviderName;
            nFailovers++;
            UsedModelIds.Add(Failover.GetGUID());
            // Example: a FailBackSeconds result of 300 makes TryFailBack return to the primary at
            // the first turn that starts 5 or more minutes after this switch.
            FailBackAt = nBackAfter < 0 ? (DateTime?)null : DateTime.UtcNow.AddSeconds(nBackAfter);
            PrimaryFailedAt = DateTime.UtcNow;

            // The notice goes to the chat log as an App entry and to OnChatNotice; the event line
            // keeps a shorter form for the diagnostics.
            string sNotice = "Switched from " + sWasLabel + " to " + sFailoverLabel + " because " + sShortReason +
                             ". The rest of this chat is now sent to " + sFailoverProviderName + ".";
            AddChatEvent("switched " + sWasLabel + " -> " + sFailoverLabel + " (" + sShortReason + ")");
            AddToChatLog(sNotice, "App");
            try { OnChatNotice?.Invoke(sNotice); } catch (Exception) { }
            return true;
        }

        // Returns to the primary model once its quiet period has passed.
        public bool TryFailBack()
        {
            try
            {
                lock (FailoverLock)
                {
                    // Nothing happens unless a failover is active, a quiet period was set, and the
                    // primary's client and options were saved.
                    if (FailoverActive == null || FailBackAt == null || PrimaryChatClient == null || PrimaryChatOptions == null) return false;
                    if (DateTime.UtcNow < FailBackAt.Value) return false;
                    return ReturnToPrimary("");
                }
            }
            catch (Exception) { return false; }
        }

        // Returns to the primary before its quiet period ends when the failover ran out
        // of credits and the primary failed at least 15 minutes ago.
        private bool TryEarlyFailBack(string sShortReason)
        {
            // Same preconditions as TryFailBack. FailBackAt must be set, so a failover without a
            // timed return has no early return either.
            if (FailoverActive == null || FailBackAt == null || PrimaryChatClient == null || PrimaryChatOptions == null) return false;
            // Applies only when the error is classified FailoverNow and its category equals this
            // credits-exhausted text exactly.
            if (AiFailover.Classify(sLastChatError, out string sCategory, out _) != AiFailoverAction.FailoverNow
                || sCategory != "The AI account has run out of available tokens or credits for this billing period. Add credits or wait for the quota to reset before continuing.") return false;
            // 900 seconds is the 15 minutes.
            if ((DateTime.UtcNow - PrimaryFailedAt).TotalSeconds < 900) return false;
            return ReturnToPrimary(" because " + sShortReason);
        }

        /// <summary>
        /// Restores the saved primary client and options and resets the switch count and the
        /// used-model list. In the data chat the failover stays prepared, so a renewed failure can
        /// switch again without creating a client. PrimaryFailedAt keeps its value.
        /// </summary>
        private bool ReturnToPrimary(string sBecause)
        {
            if (ChatOptions != null) // keep anything the chat gained over the failover's lifetime
            {
                PrimaryChatOptions.ResponseFormat = ChatOptions.ResponseFormat;
                PrimaryChatOptions.Tools.Clear();
                foreach (OpenAI.Chat.ChatTool t in ChatOptions.Tools) PrimaryChatOptions.Tools.Add(t);
            }
            string sFailedLabel = FailoverActiveLabel;
            if (bDataChat) // keep the failover's client ready for the next switch
            {
                PreparedFailover = FailoverActive;
                PreparedFailoverLabel = FailoverActiveLabel;
                PreparedFailoverProviderName = FailoverActiveProviderName;
                PreparedFailoverProblem = "";
            }
            ChatClient = PrimaryChatClient;
            ChatOptions = PrimaryChatOptions;
            FailoverActive = null;
            nFailovers = 0;
            UsedModelIds.Clear();
            // The primary is marked as used again, so FindUsableFailoverModel still skips it.
            UsedModelIds.Add(GetGUID());
            FailBackAt = null;
            PrimaryChatClient = null;
            PrimaryChatOptions = null;
            // sBecause is empty for a timed return and holds ' because ...' for an early one.
            string sNotice = "Switched back from " + sFailedLabel + " to " + PrimaryLabel + sBecause +
                             ". The rest of this chat is sent to " + PrimaryProviderName + " again.";
            AddChatEvent("switched back " + sFailedLabel + " -> " + PrimaryLabel + sBecause);
            AddToChatLog(sNotice, "App");
            try { OnChatNotice?.Invoke(sNotice); } catch (Exception) { }
            return true;
        }

        // Resolves and creates the failover client ahead of time (the window calls this
        // before a chat round), so a switch needs no wait.
        public void PrepareFailover()
        {
            lock (FailoverLock)
            {
                // Drop any prepared failover; it is prepared again below if still usable.
                PreparedFailover = null;
                PreparedFailoverLabel = "";
                PreparedFailoverProviderName = "";
                PreparedFailoverProblem = "";
                // While a failover is active nothing is prepared, and the fields stay cleared.
                if (FailoverActive != null) return; // already on a failover; nothing to prepare
                AiModelSet Failover = FindUsableFailoverModel(out string sWhyNot);
                // The reason is kept so that a later data-chat switch can report why no failover
                // was available.
                if (Failover == null) { PreparedFailoverProblem = sWhyNot; return; }
                if (!Failover.TryCreateAiClientAndGetChatClient(ClientTimeout) || !Failover.HasAiChatClient())
                {
                    PreparedFailoverProblem = "The failover model could not be started: " + Failover.GetLastChatError();
                    return;
                }
                PreparedFailover = Failover;
                PreparedFailoverLabel = Failover.GetChatModelLabel();
                PreparedFailoverProviderName = Failover.GetProviderName();
            }
        }

        // One completion against whatever model the chat is using right now; on a
        // model error, wait out a rate limit or switch to a failover and try again, as
        // the retry policy allows. IsNotRetryable: an error the caller handles itself;
        // it is rethrown with sLastChatError set.
        private async Task<OpenAI.Chat.ChatCompletion> CompleteWithFailoverAsync(
            AiFailoverRetry Retry, CancellationToken Token, Func<string, bool> IsNotRetryable = null,
            Action<string> onStatus = null, Action BeforeRetry = null)
        {
            // Waits run on the caller's token, so a cancelled turn stops a rate-limit wait at
            // once.
            Retry.Delay = ts => Task.Delay(ts, Token);
            Retry.OnWait = onStatus;
            // Cleared on each call, so a problem from an earlier request does not appear in this
            // one's failure text.
            sFailoverProblem = "";
            // A hint added after a rejected tool call; removed again when this call ends.
            OpenAI.Chat.ChatMessage RetryHint = null;
            try
            {
                for (; ; )
                {
                    try
                    {
                        // Messages and ChatOptions are read on every pass, so after TryFailover
                        // swaps them the next pass goes to the failover.
                        return (await ChatClient.CompleteChatAsync(Messages, ChatOptions, Token)).Value;
                    }
                    catch (Exception e)
                    {
                        // Cancellation is rethrown without recording an error, so it never counts
                        // as a model failure or triggers a switch.
                        if (Token.IsCancellationRequested) throw; // cancelled: not a failure
                        sLastChatError = RecordChatError(e);
                        // The error is recorded before a not-retryable one is rethrown, so the
                        // caller can read sLastChatError.
                        if (IsNotRetryable != null && IsNotRetryable(sLastChatError)) throw;
                        // ShouldRetryAsync decides whether to wait, to call TryFailover, or to
                        // give up; a false result rethrows the original error.
                        if (!await Retry.ShouldRetryAsync(TryFailover, sLastChatError)) throw;
                        BeforeRetry?.Invoke(); // an overflow retry must see a request the loaded window can take
                        // A provider that rejected malformed tool-call JSON gets told why before the retry.
                        if (RetryHint == null
                            && (sLastChatError.IndexOf("error parsing tool call", StringComparison.OrdinalIgnoreCase) >= 0
                                || sLastChatError.IndexOf("tool_use_failed", StringComparison.OrdinalIgnoreCase) >= 0))
                        {
                            // The hint is added only once per call, even if several retries fail
                            // the same way.
                            RetryHint = new OpenAI.Chat.UserChatMessage("Your last tool call was not valid JSON and was rejected. Call the tool again with valid JSON: every filter is an object like {\"field\":\"StartTime\",\"op\":\">=\",\"value\":\"2025-01-01\"} (keys field, op and value, each key followed by a colon).");
                            Messages.Add(RetryHint);
                        }
                    }
                }
            }
            finally
            {
                // Removed on every exit, success included, so the hint goes only with the retried
                // requests and never stays in the history.
                if (RetryHint != null) Messages.Remove(RetryHint);
            }
        }

        // Runs one attempt and, while it failed before any chunk reached the caller,
        // retries (waiting or switching to a failover) as the retry policy allows.
        // Returns the reply, or "" after the last failure.
        private async Task<string> RunWithFailover(Func<bool, Task<string>> Attempt, Func<int> nEmitted)
        {
            // A new retry policy for each message keeps its counts limited to that message.
            AiFailoverRetry Retry = new AiFailoverRetry();
            sFailoverProblem = "";
            TryFailBack(); // the primary's quiet period may be over
            string sReply = await Attempt(true);
            // Retries only while the attempt returned nothing, an error was recorded and no chunk
            // reached the caller. Any text, or an empty reply without an error, ends the loop.
            while (string.IsNullOrEmpty(sReply) && !string.IsNullOrEmpty(sLastChatError) && nEmitted() == 0)
            {
                if (!await Retry.ShouldRetryAsync(TryFailover, sLastChatError)) break;
                sReply = await Attempt(false);
            }
            return sReply;
        }

        // Starts the history again with the given JSON and asks for a structured reply.
        public void RestartChatWithMessageAndJsonRetired(string sJson)
        {
            // The new history holds, in order: the default system message, the model's own prompt
            // when set, the guardrail message when enabled, the JSON as a user message, and the
            // JSON instructions as a final system message.
            InitializeChatMessagesRetired();
            if (AiProjectMismatch.GuardrailEnabled)
                Messages.Add(new OpenAI.Chat.SystemChatMessage("This conversation is about the project in the data provided. If the user asks about another project, say that this chat covers only the current project and do not guess about others."));
            if (!string.IsNullOrEmpty(sJson))
                Messages.Add(new OpenAI.Chat.UserChatMessage(sJson));
            ApplyJsonResponseFormatRetired(GetValue("ExclusionFlags") ?? "");
        }

        /// <summary>
        /// Replaces the history with the default system message, followed by the model's own
        /// SystemPrompt when it has one.
        /// </summary>
        public void InitializeChatMessagesRetired()
        {
            Messages = new List<OpenAI.Chat.ChatMessage>();
            Messages.Add(new OpenAI.Chat.SystemChatMessage(DefaultAiSystemChatMessageRetired));
            if (!string.IsNullOrEmpty(sSystemPrompt))
                Messages.Add(new OpenAI.Chat.SystemChatMessage(sSystemPrompt));
        }

        public static string DefaultAiSystemChatMessageRetired = "You are a project management expert in scheduling, task timelines, resource assignments. Task durations are in hours. Be brief and succinct.";
        /// <summary>
        /// The replies shown in the chat window; every access goes through ChatLogLock.
        /// </summary>
        public AiChatLog AiChatLog;
        public void CreateChatLog()
        {
            lock (ChatLogLock) this.AiChatLog = new AiChatLog();
        }
        /// <summary>
        /// Creates the log on first use and stamps the reply with its participant before adding it.
        /// </summary>
        public AiChatLog AddToChatLog(AiChatReply AiChatReply, string sParticipant)
        {
            lock (ChatLogLock)
            {
                if (this.AiChatLog == null) this.AiChatLog = new AiChatLog();
                AiChatReply.Participant = sParticipant;
                this.AiChatLog.AiChatReplies.Add(AiChatReply);
                return this.AiChatLog;
            }
        }
        /// <summary>
        /// Wraps plain text as a reply whose ShortSummary is that text, as used for the App switch
        /// notices.
        /// </summary>
        public AiChatLog AddToChatLog(string sMessage, string sParticipant)
        {
            lock (ChatLogLock)
            {
                if (this.AiChatLog == null) this.AiChatLog = new AiChatLog();
                AiChatReply AiChatReply = new AiChatReply();
                AiChatReply.ShortSummary = sMessage;
                AiChatReply.Participant = sParticipant;
                this.AiChatLog.AiChatReplies.Add(AiChatReply);
                return this.AiChatLog;
            }
        }
        /// <summary>
        /// Returns null when there is no log or the log is empty.
        /// </summary>
        public AiChatReply GetLastAiChatReply()
        {
            lock (ChatLogLock)
            {
                if (this.AiChatLog == null || this.AiChatLog.AiChatReplies == null || this.AiChatLog.AiChatReplies.Count == 0) return null;
                return this.AiChatLog.AiChatReplies[this.AiChatLog.AiChatReplies.Count - 1];
            }
        }
        // Snapshot safe for concurrent add/clear (Diagnostics, the chat window).
        public List<AiChatReply> GetChatLogSnapshot()
        {
            lock (ChatLogLock)
                return this.AiChatLog == null || this.AiChatLog.AiChatReplies == null
                    ? new List<AiChatReply>() : new List<AiChatReply>(this.AiChatLog.AiChatReplies);
        }

        /// <summary>
        /// Appends the JSON instructions as a system message and sets a strict schema response
        /// format on the current options; each call adds another instruction message to the
        /// history.
        /// </summary>
        private void ApplyJsonResponseFormatRetired(string sExclusionFlags = "")
        {
            // Force JSON reply, overriding any user SystemPrompt instructional text
            Messages.Add(new OpenAI.Chat.SystemChatMessage(BuildRespondPromptRetired(sExclusionFlags)));
            ChatOptions.ResponseFormat = OpenAI.Chat.ChatResponseFormat.CreateJsonSchemaFormat(
                JsonSchemaFormatNameRetired,
                BinaryData.FromString(BuildJsonSchemaRetired(sExclusionFlags)),
                null,
                true);
        }
        private const string JsonSchemaFormatNameRetired = "ProjectManagementResponse";

        public void AddUserMessageToHistoryRetired(string sMessage)
        {
            if (!string.IsNullOrEmpty(sMessage))
                Messages.Add(new OpenAI.Chat.UserChatMessage(sMessage));
        }

        /// <summary>
        /// Serialises the loaded project record, its subprojects and its tasks into indented JSON
        /// under the project key, leaving out each section whose exclusion flag is set. Returns
        /// empty when no project record is loaded, and empty with sError holding the message and
        /// stack trace when a query or write throws.
        /// </summary>
        public string BuildJsonFromProjectForAiRetired(ProjectSet ProjectSet, out string sError)
        {
            sError = "";
            if (ProjectSet == null) return "";
            if (!ProjectSet.HasRecord()) return "";
            if (ProjectSet == null || !ProjectSet.HasRecord())
            {
                sError = "ProjectSet is null or has no record.";
                return "";
            }
            try
            {
                string sProjectId = ProjectSet.GetGUID();
                string sExclusionFlags = GetValue("ExclusionFlags") ?? "";

                // Subprojects
                SubprojectSet subprojects = new SubprojectSet(GlobalVars);
                subprojects.QueryByProject(sProjectId);
                // Subprojects come back in a table named Subsystems.
                DataTable subprojectsTable = subprojects.Tables["Subsystems"];

                // Tasks
                ProjectTaskSet tasks = new ProjectTaskSet(GlobalVars);
                tasks.QueryByValues(sProjectId, new List<string>());
                DataTable tasksTable = tasks.Tables["ProjectTasks"];
                using var ms = new System.IO.MemoryStream();
                using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = true }))
                {
                    w.WriteStartObject();

                    w.WriteStartObject(DROPKIND_PROJECT);
                    w.WriteString("guid", sProjectId);
                    w.WriteString("name", ProjectSet.GetName() ?? "");

                    if (!HasExclusionFlag(sExclusionFlags, EF_DESCRIPTIONS))
                        w.WriteString("description", ProjectSet.GetValue("Description") ?? "");

                    w.WriteString("status", ProjectSet.GetValue("Status") ?? "");
                    w.WriteString("priority", ProjectSet.GetValue("Priority") ?? "");
                    WriteNullableDateRetired(w, "start_date", ProjectSet.GetStartDate());
                    WriteNullableDateRetired(w, "finish_date", ProjectSet.GetFinishDate());
                    // QuotedDuration is stored in seconds. Example: 36000 becomes 10 hours and
                    // 5400 becomes 1.5.
                    w.WriteNumber("quoted_duration_hours", ProjectSet.GetValueAsInt("QuotedDuration") / 3600.0);

                    if (!HasExclusionFlag(sExclusionFlags, EF_SUBPROJECTS))
                    {
                        w.WriteStartArray("subprojects");
                        if (subprojectsTable != null)
                        {
                            foreach (DataRow rowSub in subprojectsTable.Rows)
                            {
                                w.WriteStartObject();
                                w.WriteString("guid", rowSub["GUID"].ToString());
                                w.WriteString("name", rowSub["Name"].ToString());
                                w.WriteString("parent_guid", rowSub["ParentUID"] == DBNull.Value ? "" : rowSub["ParentUID"].ToString());
                                w.WriteString("status", rowSub["Status"] == DBNull.Value ? "" : rowSub["Status"].ToString());
                                WriteNullableDateRowRetired(w, "start_date", rowSub, "StartDate");
                                WriteNullableDateRowRetired(w, "finish_date", rowSub, "FinishDate");
                                w.WriteEndObject();
                            }
                        }
                        w.WriteEndArray();
                    }

                    // Map of user name and full name to resource type, when resources are sent.
                    Dictionary<string, string> ResourceTypeMap = null;
                    // The type map is built when task resources are sent and also when the full
                    // pool is sent.
                    if (!HasExclusionFlag(sExclusionFlags, EF_RESOURCES) || !HasExclusionFlag(sExclusionFlags, EF_RESOURCE_FULLPOOL))
                        ResourceTypeMap = BuildResourceTypeMap();

                    w.WriteStartArray("tasks");
                    if (tasksTable != null)
                    {
                        foreach (DataRow row in tasksTable.Rows)
                        {
                            WriteTaskObjectRetired(w, row, sExclusionFlags, ResourceTypeMap);
                        }
                    }
                    w.WriteEndArray();

                    if (!HasExclusionFlag(sExclusionFlags, EF_RESOURCE_FULLPOOL))
                    {
                        w.WriteStartArray("available_resources");
                        foreach (string sResource in BuildAvailableResourcesListRetired())
                            w.WriteStringValue(sResource);
                        w.WriteEndArray();
                    }

                    w.WriteEndObject(); // project
                    w.WriteEndObject(); // root
                }

                // The writer is disposed at the end of its using block, which flushes it before
                // the bytes are read here.
                return Encoding.UTF8.GetString(ms.ToArray());
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
                return "";
            }
        }
        /// <summary>
        /// Maps both the login name and the full name of every non-workgroup user to Human,
        /// Material or Machine: ResourceType 1 is Material, 2 is Machine, and anything else, null
        /// included, is Human. Lookups ignore case, the first user to claim a name keeps it, and
        /// inactive users are included.
        /// </summary>
        private Dictionary<string, string> BuildResourceTypeMap()
        {
            Dictionary<string, string> map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            UserSet gUserset = GetGlobalUserSet(false);

            if (gUserset == null) return map;
            DataTable userTable = gUserset.Tables["Users"];
            if (userTable == null) return map;

            foreach (DataRow row in userTable.Rows)
            {
                if (Globals.StringToBool(row["Workgroup"].ToString())) continue;
                long rType = row["ResourceType"] == DBNull.Value ? 0 : Globals.StringToLong(row["ResourceType"].ToString());
                string sTypeName = rType == 1 ? "Material" : (rType == 2 ? "Machine" : "Human");
                string sUser = row["User"].ToString();
                string sFullname = row["Fullname"].ToString();

                if (!string.IsNullOrEmpty(sUser) && !map.ContainsKey(sUser)) map[sUser] = sTypeName;
                if (!string.IsNullOrEmpty(sFullname) && !map.ContainsKey(sFullname)) map[sFullname] = sTypeName;
            }

            return map;
        }

        /// <summary>
        /// Lists active, non-workgroup users as 'name (Type)', using the login name or, when that
        /// is empty, the full name. Example: login 'ann' with ResourceType 2 gives 'ann (Machine)'.
        /// </summary>
        private List<string> BuildAvailableResourcesListRetired()
        {
            List<string> list = new List<string>();
            UserSet userSet = GetGlobalUserSet(false);
            if (userSet == null) return list;
            DataTable table = userSet.Tables["Users"];
            if (table == null) return list;

            foreach (DataRow row in table.Rows)
            {
                if (Globals.StringToBool(row["Workgroup"].ToString())) continue;
                if (!Globals.StringToBool(row["Active"].ToString())) continue;
                long rType = row["ResourceType"] == DBNull.Value ? 0 : Globals.StringToLong(row["ResourceType"].ToString());
                string sTypeName = rType == 1 ? "Material" : (rType == 2 ? "Machine" : "Human");
                string sUser = row["User"].ToString(), sFullname = row["Fullname"].ToString();
                string sDisplay = !string.IsNullOrEmpty(sUser) ? sUser : sFullname;
                if (!string.IsNullOrEmpty(sDisplay))
                    list.Add(sDisplay + " (" + sTypeName + ")");
            }
            return list;
        }

        /// <summary>
        /// Writes one task row as a JSON object. The guid, name and subproject fields are always
        /// written; status, resources, dates, progress and successors each depend on their own
        /// flag.
        /// </summary>
        private static void WriteTaskObjectRetired(Utf8JsonWriter w, DataRow row, string sExclusionFlags, Dictionary<string, string> ResourceTypeMap = null)
        {
            w.WriteStartObject();
            w.WriteString("guid", row["GUID"].ToString());
            w.WriteString("name", row["Name"].ToString());
            w.WriteString("subproject_guid", row["SubsystemID"] == DBNull.Value ? "" : row["SubsystemID"].ToString());

            if (!HasExclusionFlag(sExclusionFlags, EF_TASK_STATUS))
                w.WriteString("status", row["Status"] == DBNull.Value ? "" : row["Status"].ToString());

            if (!HasExclusionFlag(sExclusionFlags, EF_RESOURCES))
            {
                string sResources = row["Resources"] == DBNull.Value ? "" : row["Resources"].ToString();
                // Example: 'ann, bob' where only ann is in the map becomes 'ann (Human), bob', and
                // empty parts are dropped. Without a map the stored text goes out unchanged.
                if (ResourceTypeMap != null && !string.IsNullOrEmpty(sResources))
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    foreach (string part in sResources.Split(','))
                    {
                        string sUser = part.Trim();
                        if (sUser.Length == 0) continue;
                        if (sb.Length > 0) sb.Append(", ");
                        if (ResourceTypeMap.TryGetValue(sUser, out string sType))
                            sb.Append(sUser).Append(" (").Append(sType).Append(")");
                        else
                            sb.Append(sUser);
                    }
                    sResources = sb.ToString();
                }
                w.WriteString("resources", sResources);
            }

            if (!HasExclusionFlag(sExclusionFlags, EF_TASK_DATES))
            {
                WriteNullableDateRowRetired(w, "start_date", row, "StartDate");
                WriteNullableDateRowRetired(w, "finish_date", row, "FinishDate");
                // Duration is stored in seconds, so 7200 becomes 2; a null is written as 0 rather
                // than as null.
                w.WriteNumber("duration_hours", row["Duration"] == DBNull.Value ? 0 : Convert.ToInt32(row["Duration"]) / 3600.0);
            }

            if (!HasExclusionFlag(sExclusionFlags, EF_PROGRESS))
            {
                w.WriteNumber("percent_complete", row["PercentComplete"] == DBNull.Value ? 0 : Convert.ToInt32(row["PercentComplete"]));
                w.WriteBoolean("completed", row["Completed"] != DBNull.Value && Convert.ToInt32(row["Completed"]) != 0);
            }

            if (!HasExclusionFlag(sExclusionFlags, EF_SUCCESSORS))
            {
                w.WriteStartArray("successors");
                // Entries are comma-separated, each a GUID optionally followed by a bracketed link
                // code and lag. Example: 'abc[SS2.5]' gives link type SS with lag 2.5, 'abc[FF]'
                // gives FF with lag 0, and a plain 'abc' gives FS with lag 0.
                string sSuccessors = row["Successors"] == DBNull.Value ? "" : row["Successors"].ToString();
                if (!string.IsNullOrEmpty(sSuccessors))
                {
                    foreach (string entry in sSuccessors.Split(','))
                    {
                        int nBracket = entry.IndexOf('[');
                        string sGuid = nBracket > 0 ? entry.Substring(0, nBracket).Trim() : entry.Trim();
                        string sLink = nBracket > 0 && entry.EndsWith("]")
                            ? entry.Substring(nBracket + 1, entry.Length - nBracket - 2)
                            : "";
                        // A link code shorter than two characters falls back to FS, and a lag that
                        // does not parse stays 0.
                        string sLinkType = sLink.Length >= 2 ? sLink.Substring(0, 2) : "FS";
                        double nLag = 0;
                        if (sLink.Length > 2)
                            double.TryParse(sLink.Substring(2), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out nLag);
                        if (!string.IsNullOrEmpty(sGuid))
                        {
                            w.WriteStartObject();
                            w.WriteString("successor_guid", sGuid);
                            w.WriteString("link_type", sLinkType);
                            w.WriteNumber("lag", nLag);
                            w.WriteEndObject();
                        }
                    }
                }
                w.WriteEndArray();
            }

            w.WriteEndObject();
        }
        /// <summary>
        /// Works like the project serialiser, but for a comma-separated list of task GUIDs, with no
        /// project wrapper and no subprojects. Blank entries are dropped; with no ids at all it
        /// returns empty without an error.
        /// </summary>
        public string BuildJsonFromRecordIdsForAiRetired(string sRecordIds, out string sError)
        {
            sError = "";
            if (string.IsNullOrEmpty(sRecordIds)) return "";
            try
            {
                System.Collections.ArrayList taskIds = new System.Collections.ArrayList();
                foreach (string part in sRecordIds.Split(','))
                {
                    string sId = part.Trim();
                    if (!string.IsNullOrEmpty(sId)) taskIds.Add(sId);
                }
                if (taskIds.Count == 0) return "";

                string sExclusionFlags = GetValue("ExclusionFlags") ?? "";

                ProjectTaskSet tasks = new ProjectTaskSet(GlobalVars);
                tasks.QueryByIds(taskIds);
                DataTable tasksTable = tasks.Tables["ProjectTasks"];

                using var ms = new System.IO.MemoryStream();
                using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = true }))
                {
                    Dictionary<string, string> rtMap = (!HasExclusionFlag(sExclusionFlags, EF_RESOURCES) || !HasExclusionFlag(sExclusionFlags, EF_RESOURCE_FULLPOOL))
                        ? BuildResourceTypeMap() : null;
                    w.WriteStartObject();
                    w.WriteStartArray("tasks");
                    if (tasksTable != null)
                    {
                        foreach (DataRow row in tasksTable.Rows)
                            WriteTaskObjectRetired(w, row, sExclusionFlags, rtMap);
                    }
                    w.WriteEndArray();
                    if (!HasExclusionFlag(sExclusionFlags, EF_RESOURCE_FULLPOOL))
                    {
                        w.WriteStartArray("available_resources");
                        foreach (string sRes in BuildAvailableResourcesListRetired())
                            w.WriteStringValue(sRes);
                        w.WriteEndArray();
                    }
                    w.WriteEndObject();
                }

                return Encoding.UTF8.GetString(ms.ToArray());
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
                return "";
            }
        }
        /// <summary>
        /// Applies a structured reply to the database, or only fills ParseSummary when
        /// bUpdateRecords is false. The project, its subprojects and its tasks are each found by
        /// GUID, else by name, else created, and only properties present with the right JSON type
        /// are written. After a real update the project's start and finish are recalculated.
        /// </summary>
        public bool ApplyAiReplyToProject(string AiChatReplyJsonString, bool bUpdateRecords, out AiChatReplyParseSummary ParseSummary, out string sError)
        {
            ParseSummary = new AiChatReplyParseSummary();
            sError = "";
            if (string.IsNullOrEmpty(AiChatReplyJsonString))
            {
                sError = "AI reply string is empty.";
                return false;
            }

            JsonDocument root;
            try
            {
                // A parse failure ends the method here with its own message; after parsing, the
                // using block below disposes the document.
                root = JsonDocument.Parse(AiChatReplyJsonString);
            }
            catch (Exception ex)
            {
                sError = "Failed to parse AI reply JSON: " + ex.Message;
                return false;
            }

            try
            {
                using (root)
                {
                    JsonElement rootElement = root.RootElement;

                    if (!rootElement.TryGetProperty(DROPKIND_PROJECT, out JsonElement projectEl))
                    {
                        sError = "AI reply JSON does not contain a 'project' object.";
                        return false;
                    }

                    ProjectSet projectSet = new ProjectSet(GlobalVars);

                    // Project: Query (Guid → Name → No Record). If not found, insert.
                    string sProjectGuid = "";
                    if (projectEl.TryGetProperty("guid", out JsonElement projectGuidEl))
                        sProjectGuid = projectGuidEl.GetString() ?? "";

                    // A GUID that matches no record leads to creation; the name is looked up only
                    // when the GUID is empty.
                    if (!string.IsNullOrEmpty(sProjectGuid))
                        projectSet.QueryById(sProjectGuid);
                    else if (projectEl.TryGetProperty("name", out JsonElement projectNameEl) && projectNameEl.ValueKind == JsonValueKind.String)
                    {
                        string sProjectName = projectNameEl.GetString();
                        if (!string.IsNullOrEmpty(sProjectName))
                            sProjectGuid = projectSet.QueryByName(sProjectName);
                    }

                    ParseSummary.bProjectExists = projectSet.HasRecord();
                    if (!ParseSummary.bProjectExists)
                    {
                        // A new project starts as 'New Project' with AI updates allowed; the
                        // reply's name then replaces the placeholder when it has one.
                        projectSet.CreateRecord();
                        projectSet.SetName("New Project");
                        projectSet.SetAllowAiUpdates("1");
                    }
                    ParseSummary.sProjectId = projectSet.GetGUID();

                    if (projectEl.TryGetProperty("name", out JsonElement projectNameEl2) && projectNameEl2.ValueKind == JsonValueKind.String)
                        projectSet.SetValue("Name", projectNameEl2.GetString() ?? "");
                    ParseSummary.sProjectName = projectSet.GetName();
                    if (projectEl.TryGetProperty("status", out JsonElement projectStatusEl) && projectStatusEl.ValueKind == JsonValueKind.String)
                        projectSet.SetValue("Status", projectStatusEl.GetString() ?? "");
                    // Dates are set only when DateTime.TryParse accepts them under the current
                    // culture; a null or unparseable date leaves the stored value.
                    if (projectEl.TryGetProperty("start_date", out JsonElement projectStartEl) && projectStartEl.ValueKind == JsonValueKind.String
                        && DateTime.TryParse(projectStartEl.GetString(), out DateTime projectStartDate))
                        projectSet.SetObjectValue("StartDate", projectStartDate);
                    if (projectEl.TryGetProperty("finish_date", out JsonElement projectFinishEl) && projectFinishEl.ValueKind == JsonValueKind.String
                        && DateTime.TryParse(projectFinishEl.GetString(), out DateTime projectFinishDate))
                        projectSet.SetObjectValue("FinishDate", projectFinishDate);

                    // The project is saved before the subprojects and tasks that refer to it.
                    if (bUpdateRecords)
                        projectSet.Update();

                    // Subprojects: Query (Guid → Name → No Record). If not found, insert.
                    if (projectEl.TryGetProperty("subprojects", out JsonElement subprojectsEl) && subprojectsEl.ValueKind == JsonValueKind.Array)
                    {
                        foreach (JsonElement subEl in subprojectsEl.EnumerateArray())
                        {
                            SubprojectSet subprojectSet = new SubprojectSet(GlobalVars);
                            string sSubGuid = "";
                            if (subEl.TryGetProperty("guid", out JsonElement subGuidEl))
                                sSubGuid = subGuidEl.GetString() ?? "";

                            if (!string.IsNullOrEmpty(sSubGuid))
                                subprojectSet.QueryById(sSubGuid);
                            else if (subEl.TryGetProperty("name", out JsonElement subNameEl) && subNameEl.ValueKind == JsonValueKind.String)
                                subprojectSet.QueryByName(subNameEl.GetString() ?? "", ParseSummary.sProjectId);

                            // Subproject names are looked up within this project only.
                            if (!subprojectSet.HasRecord())
                            {
                                subprojectSet.CreateRecord();
                                subprojectSet.SetName("New Subproject");
                            }

                            // Every subproject in the reply is attached to this project, including
                            // one found by a GUID that belonged elsewhere.
                            subprojectSet.SetProjectId(ParseSummary.sProjectId);

                            if (subEl.TryGetProperty("name", out JsonElement subNameEl2) && subNameEl2.ValueKind == JsonValueKind.String)
                            {
                                subprojectSet.SetValue("Name", subNameEl2.GetString() ?? "");
                                ParseSummary.SubprojectNames.Add(subNameEl2.GetString() ?? "");
                            }
                            if (subEl.TryGetProperty("status", out JsonElement subStatusEl) && subStatusEl.ValueKind == JsonValueKind.String)
                                subprojectSet.SetValue("Status", subStatusEl.GetString() ?? "");
                            if (subEl.TryGetProperty("start_date", out JsonElement subStartEl) && subStartEl.ValueKind == JsonValueKind.String
                                && DateTime.TryParse(subStartEl.GetString(), out DateTime subStartDate))
                                subprojectSet.SetObjectValue("StartDate", subStartDate);
                            if (subEl.TryGetProperty("finish_date", out JsonElement subFinishEl) && subFinishEl.ValueKind == JsonValueKind.String
                                && DateTime.TryParse(subFinishEl.GetString(), out DateTime subFinishDate))
                                subprojectSet.SetObjectValue("FinishDate", subFinishDate);

                            if (bUpdateRecords)
                                subprojectSet.Update();
                        }
                    }

                    // Tasks: Query (Guid → Name → No Record). If not found, insert.
                    if (projectEl.TryGetProperty("tasks", out JsonElement tasksEl) && tasksEl.ValueKind == JsonValueKind.Array)
                    {
                        // Task updates, deletion and successor linking are shared with
                        // ApplyAiReplyToRecordIds.
                        ApplyTasksFromJson(tasksEl, bUpdateRecords, ParseSummary, GetValue("ExclusionFlags") ?? "");
                    }

                    // new_resources is read from the root, next to the project object.
                    ParseNewResourcesFromRoot(rootElement, ParseSummary);
                }

                // After all tasks, recalculate the project's dates.
                if (bUpdateRecords && !string.IsNullOrEmpty(ParseSummary.sProjectId))
                {
                    ProjectSet projectRecalc = new ProjectSet(GlobalVars);
                    projectRecalc.QueryUpdateProjectStartFinish(ParseSummary.sProjectId);
                }
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Processes the tasks in stages. First each task is found or created, then deleted or
        /// updated; next the successor links are added with their type and lag; then, for tasks
        /// that sent a list, links missing from it are removed, and every touched task gets its
        /// predecessor data refreshed. Linking waits until all tasks exist, so a successor created
        /// later in the same reply can be found.
        /// </summary>
        private void ApplyTasksFromJson(JsonElement tasks, bool bUpdateRecords, AiChatReplyParseSummary ParseSummary, string sExclusionFlags = "")
        {
            var pendingSuccessors = new List<(string taskId, string succId, string linkType, double lag)>();
            var allTaskIds = new List<string>();
            // Tasks that sent a successor list, with the successors to keep; every other
            // successor of such a task is unlinked (an empty list clears them all).
            var replaceSuccessors = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

            // Known resource names and their types; null when resources are excluded.
            Dictionary<string, string> rtMap = HasExclusionFlag(sExclusionFlags, EF_RESOURCES)
                ? null : BuildResourceTypeMap();

            foreach (JsonElement taskEl in tasks.EnumerateArray())
            {
                ProjectTaskSet taskSet = new ProjectTaskSet(GlobalVars);
                string sTaskGuid = "";
                if (taskEl.TryGetProperty("guid", out JsonElement taskGuidEl))
                    sTaskGuid = taskGuidEl.GetString() ?? "";

                if (!string.IsNullOrEmpty(sTaskGuid))
                    taskSet.QueryById(sTaskGuid);
                else if (taskEl.TryGetProperty("name", out JsonElement taskNameEl) && taskNameEl.ValueKind == JsonValueKind.String)
                    taskSet.QueryByName(taskNameEl.GetString() ?? "", ParseSummary.sProjectId, "");

                // Only a JSON true deletes; a missing, false or non-boolean value keeps the task.
                bool bDeleted = taskEl.TryGetProperty("deleted", out JsonElement deletedEl) && deletedEl.ValueKind == JsonValueKind.True;

                if (!taskSet.HasRecord())
                {
                    // A delete aimed at a task that does not exist is skipped rather than creating
                    // the task.
                    if (bDeleted) continue;
                    taskSet.CreateRecord();
                    taskSet.SetName("New Task");
                }
                else if (bDeleted)
                {
                    // The name is listed even in a dry run, so the summary shows what would be
                    // deleted.
                    ParseSummary.TasksToBeDeleted.Add(taskSet.GetName());
                    if (bUpdateRecords)
                        taskSet.DeleteRecord();
                    continue;
                }

                // Tasks are attached to the project whenever the summary holds a project id.
                if (!string.IsNullOrEmpty(ParseSummary.sProjectId))
                    taskSet.SetProjectId(ParseSummary.sProjectId);

                if (taskEl.TryGetProperty("name", out JsonElement taskNameEl2) && taskNameEl2.ValueKind == JsonValueKind.String)
                {
                    taskSet.SetValue("Name", taskNameEl2.GetString() ?? "");
                    ParseSummary.TaskNames.Add(taskNameEl2.GetString() ?? "");
                }
                if (!HasExclusionFlag(sExclusionFlags, EF_TASK_STATUS) && taskEl.TryGetProperty("status", out JsonElement taskStatusEl) && taskStatusEl.ValueKind == JsonValueKind.String)
                    taskSet.SetValue("Status", taskStatusEl.GetString() ?? "");

                if (!HasExclusionFlag(sExclusionFlags, EF_TASK_DATES))
                {
                    if (taskEl.TryGetProperty("start_date", out JsonElement taskStartEl))
                    {
                        // An explicit null clears the date; an absent property or an unparseable
                        // string leaves it as it was.
                        if (taskStartEl.ValueKind == JsonValueKind.Null) taskSet.SetObjectValue("StartDate", DBNull.Value);
                        else if (taskStartEl.ValueKind == JsonValueKind.String && DateTime.TryParse(taskStartEl.GetString(), out DateTime taskStartDate))
                            taskSet.SetObjectValue("StartDate", taskStartDate);
                    }
                    if (taskEl.TryGetProperty("finish_date", out JsonElement taskFinishEl))
                    {
                        if (taskFinishEl.ValueKind == JsonValueKind.Null) taskSet.SetObjectValue("FinishDate", DBNull.Value);
                        else if (taskFinishEl.ValueKind == JsonValueKind.String && DateTime.TryParse(taskFinishEl.GetString(), out DateTime taskFinishDate))
                            taskSet.SetObjectValue("FinishDate", taskFinishDate);
                    }
                    // Hours become whole seconds, truncated: 1.5 gives 5400 and 0.0001 gives 0.
                    if (taskEl.TryGetProperty("duration_hours", out JsonElement taskDurEl) && taskDurEl.ValueKind == JsonValueKind.Number)
                        taskSet.SetObjectValue("Duration", (int)(taskDurEl.GetDouble() * 3600.0));
                }

                if (!HasExclusionFlag(sExclusionFlags, EF_RESOURCES) && taskEl.TryGetProperty("resources", out JsonElement resourcesEl) && resourcesEl.ValueKind == JsonValueKind.Array)
                {
                    List<string> names = new List<string>();
                    foreach (JsonElement nameEl in resourcesEl.EnumerateArray())
                    {
                        if (nameEl.ValueKind == JsonValueKind.String)
                            names.Add(nameEl.GetString() ?? "");
                    }
                    List<string> known = new List<string>();
                    foreach (string sEntry in names)
                    {
                        string sBareName = sEntry;
                        string sParsedType = "Human";
                        // Example: 'Ann (Material)' splits into the name Ann and the type
                        // Material, while 'Ann (Lead)' keeps the whole text as the name, typed
                        // Human, because only the three resource types are recognised.
                        int nParen = sEntry.LastIndexOf('(');
                        if (nParen > 0 && sEntry.EndsWith(")"))
                        {
                            string sCandidate = sEntry.Substring(nParen + 1, sEntry.Length - nParen - 2).Trim();
                            if (sCandidate == "Human" || sCandidate == "Material" || sCandidate == "Machine")
                            {
                                sBareName = sEntry.Substring(0, nParen).Trim();
                                sParsedType = sCandidate;
                            }
                        }
                        if (string.IsNullOrEmpty(sBareName)) continue;
                        // Names are matched against both login and full names, ignoring case.
                        if (rtMap != null && !rtMap.ContainsKey(sBareName))
                        {
                            // A name not in the resource list becomes a suggested new
                            // resource and is not assigned.
                            if (!ParseSummary.NewResources.Exists(nr =>
                                    string.Equals(nr.Name, sBareName, StringComparison.OrdinalIgnoreCase)))
                                ParseSummary.NewResources.Add(new AiSuggestedResource { Name = sBareName, ResourceType = sParsedType });
                            continue;
                        }
                        // Known names are kept without the type suffix, as the user list names them.
                        known.Add(sBareName);
                    }
                    // An empty array clears the assignment; a list with at least one known name
                    // replaces it with the known names; a list of only unknown names leaves the
                    // assignment as it was.
                    if (names.Count == 0 || known.Count > 0)
                    {
                        string sResources = string.Join(", ", known);
                        taskSet.SetAssignmentByUsernames(sResources);
                        taskSet.SetValue("Resources", sResources);
                    }
                }

                if (bUpdateRecords)
                    taskSet.Update();

                // The GUID is read after the optional save, and new tasks are collected too, for
                // the refresh pass at the end.
                string sSavedId = taskSet.GetGUID();
                if (!string.IsNullOrEmpty(sSavedId))
                    allTaskIds.Add(sSavedId);

                // Defer successor linking until all tasks exist
                string sCurrentTaskId = taskSet.GetGUID();
                if (!HasExclusionFlag(sExclusionFlags, EF_SUCCESSORS) && !string.IsNullOrEmpty(sCurrentTaskId)
                    && taskEl.TryGetProperty("successors", out JsonElement succEl))
                {
                    // A null works like an empty list and marks every existing successor for
                    // removal; a missing property leaves the links alone.
                    if (succEl.ValueKind == JsonValueKind.Array || succEl.ValueKind == JsonValueKind.Null)
                    {
                        var keep = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        if (succEl.ValueKind == JsonValueKind.Array)
                        {
                            foreach (JsonElement se in succEl.EnumerateArray())
                            {
                                if (se.TryGetProperty("successor_guid", out JsonElement sg) && sg.ValueKind == JsonValueKind.String)
                                {
                                    string sSuccessorGuid = sg.GetString() ?? "";
                                    string sLinkType = "FS";
                                    if (se.TryGetProperty("link_type", out JsonElement lt) && lt.ValueKind == JsonValueKind.String)
                                        sLinkType = lt.GetString() ?? "FS";
                                    double nLag = 0;
                                    if (se.TryGetProperty("lag", out JsonElement lg) && lg.ValueKind == JsonValueKind.Number)
                                        lg.TryGetDouble(out nLag);
                                    if (!string.IsNullOrEmpty(sSuccessorGuid))
                                    {
                                        // Successor GUIDs are not checked here; one that matches
                                        // no task is dropped in the linking pass.
                                        pendingSuccessors.Add((sCurrentTaskId, sSuccessorGuid, sLinkType, nLag));
                                        keep.Add(sSuccessorGuid);
                                    }
                                }
                            }
                        }
                        replaceSuccessors[sCurrentTaskId] = keep; // empty list = none wanted
                    }
                }
            }

            if (!HasExclusionFlag(sExclusionFlags, EF_SUCCESSORS))
            {
                // Link each pending successor; link type and lag are written on every pass.
                foreach (var (sTaskId, sSuccId, sLinkType, nLag) in pendingSuccessors)
                {
                    ProjectTaskSet currentTask = new ProjectTaskSet(GlobalVars);
                    currentTask.QueryById(sTaskId);
                    if (!currentTask.HasRecord()) continue;
                    ProjectTaskSet successorTask = new ProjectTaskSet(GlobalVars);
                    successorTask.QueryById(sSuccId);
                    if (!successorTask.HasRecord()) continue;

                    // An existing link is not added a second time, but its type and lag are still
                    // rewritten when updating.
                    if (!currentTask.IsSuccessor(sSuccId))
                    {
                        currentTask.AddSuccessor(sSuccId);
                        successorTask.AddPredecessor(sTaskId);
                    }
                    if (bUpdateRecords)
                        currentTask.SetSuccessorLinkType(successorTask, sLinkType, nLag);
                }
            }
            // Unlink successors missing from each task's list.
            if (bUpdateRecords && !HasExclusionFlag(sExclusionFlags, EF_SUCCESSORS))
            {
                // Runs only when updating; it removes every current successor whose GUID is not in
                // the task's keep set, comparing ignoring case.
                foreach (var kv in replaceSuccessors)
                {
                    ProjectTaskSet ownerTask = new ProjectTaskSet(GlobalVars);
                    ownerTask.QueryById(kv.Key);
                    if (!ownerTask.HasRecord()) continue;
                    foreach (string succIdOld in ownerTask.GetSuccessorIds())
                    {
                        if (!kv.Value.Contains(succIdOld))
                            ownerTask.UnlinkSuccessor(succIdOld);
                    }
                }
            }
            // Refresh predecessor derivation ONCE per task, after all successor links are in place.
            if (bUpdateRecords)
            {
                // Runs once per task after every link change, so each refresh sees the final set
                // of links.
                foreach (string sTaskId in allTaskIds)
                {
                    ProjectTaskSet t = new ProjectTaskSet(GlobalVars);
                    t.QueryById(sTaskId);
                    if (t.HasRecord())
                        t.UpdateSuccessorsOrPredecessors();
                }
            }
        }

        // Applies a reply that holds a task list (optionally inside a project object)
        // and suggested new resources.
        public bool ApplyAiReplyToRecordIds(string AiChatReplyJsonString, bool bUpdateRecords, out AiChatReplyParseSummary ParseSummary, out string sError)
        {
            // Parses and applies tasks the same way as ApplyAiReplyToProject, but touches no
            // project or subproject record and does not recalculate project dates.
            ParseSummary = new AiChatReplyParseSummary();
            sError = "";
            if (string.IsNullOrEmpty(AiChatReplyJsonString)) { sError = "AI reply string is empty."; return false; }

            JsonDocument root;
            try { root = JsonDocument.Parse(AiChatReplyJsonString); }
            catch (Exception ex) { sError = "Failed to parse AI reply JSON: " + ex.Message; return false; }

            try
            {
                using (root)
                {
                    JsonElement rootElement = root.RootElement;
                    // The tasks may sit inside a project object.
                    JsonElement tasksEl = rootElement;
                    // When a project object is present, its tasks are used instead of any
                    // root-level ones.
                    if (rootElement.TryGetProperty(DROPKIND_PROJECT, out JsonElement projectWrapEl) && projectWrapEl.ValueKind == JsonValueKind.Object)
                        tasksEl = projectWrapEl;
                    if (!tasksEl.TryGetProperty("tasks", out JsonElement tasksEl2) || tasksEl2.ValueKind != JsonValueKind.Array)
                    { sError = "AI reply JSON does not contain a 'tasks' array."; return false; }
                    ApplyTasksFromJson(tasksEl2, bUpdateRecords, ParseSummary, GetValue("ExclusionFlags") ?? "");
                    ParseNewResourcesFromRoot(rootElement, ParseSummary);
                }
            }
            catch (Exception ex) { sError = ex.Message + "\r\n\r\n" + ex.StackTrace; return false; }
            return true;
        }

        /// <summary>
        /// Adds each new_resources entry that has a name, with its type text exactly as given;
        /// entries are not compared with names the task pass already suggested.
        /// </summary>
        private static void ParseNewResourcesFromRoot(JsonElement root, AiChatReplyParseSummary ParseSummary)
        {
            if (!root.TryGetProperty("new_resources", out JsonElement newResourcesEl) || newResourcesEl.ValueKind != JsonValueKind.Array) return;
            foreach (JsonElement nrEl in newResourcesEl.EnumerateArray())
            {
                string sNrName = "", sNrType = "";
                if (nrEl.TryGetProperty("name", out JsonElement nrNameEl) && nrNameEl.ValueKind == JsonValueKind.String)
                    sNrName = nrNameEl.GetString() ?? "";
                if (nrEl.TryGetProperty("resource_type", out JsonElement nrTypeEl) && nrTypeEl.ValueKind == JsonValueKind.String)
                    sNrType = nrTypeEl.GetString() ?? "";
                if (!string.IsNullOrEmpty(sNrName))
                    ParseSummary.NewResources.Add(new AiSuggestedResource { Name = sNrName, ResourceType = sNrType });
            }
        }

        /// <summary>
        /// A date before 1970 counts as empty and is written as null; any other date is written as
        /// date only, in yyyy-MM-dd form.
        /// </summary>
        private static void WriteNullableDateRetired(Utf8JsonWriter w, string propertyName, DateTime date)
        {
            if (date.Year < 1970) { w.WriteNull(propertyName); return; }
            w.WriteString(propertyName, date.ToString("yyyy-MM-dd"));
        }

        private static void WriteNullableDateRowRetired(Utf8JsonWriter w, string propertyName, DataRow row, string column)
        {
            // Dates are written with the time, as yyyy-MM-ddTHH:mm:ss, so a reply that keeps them keeps the time.
            if (row[column] == DBNull.Value) { w.WriteNull(propertyName); return; }
            // Any value that is not DBNull is cast straight to DateTime.
            w.WriteString(propertyName, ((DateTime)row[column]).ToString("s"));
        }
        ////////////////////////////////////////////////////////////////////
        /// UI and properties
        ///
        public string Duplicate(string sNewName)
        {

            // Copies the loaded model's first row, settings and keys included, into a new record
            // with a new GUID, fresh Created and Modified stamps and a unique name. Returns the
            // new GUID, or empty when nothing is loaded or the new row is missing.
            DataTable originalTable = Tables[sDbTable];
            if (originalTable == null) return "";
            if (originalTable.Rows.Count == 0) return "";

            sNewName = new AiModelSet(GlobalVars).QueryUniqueName(sNewName);

            AiModelSet newModel = new AiModelSet(GlobalVars);
            string sNewGuid = newModel.CreateRecord();

            DataTable dupeTable = newModel.Tables[newModel.sDbTable];
            if (dupeTable == null || dupeTable.Rows.Count == 0) return "";

            DateTime dateNow = DateTime.Now;
            string sNow = dateNow.ToShortDateString() + " " + dateNow.ToLongTimeString();

            BaseDataSet RecordOwner = new BaseDataSet(GlobalVars);
            sNewName = RecordOwner.QueryUniqueName(sNewName, sNewGuid, sDbTable);

            // ItemArray copies every column, GUID included, which is why GUID, Created and
            // Modified are overwritten right after.
            dupeTable.Rows[0].ItemArray = originalTable.Rows[0].ItemArray;
            dupeTable.Rows[0]["GUID"] = sNewGuid;
            dupeTable.Rows[0]["Created"] = sNow;
            dupeTable.Rows[0]["Modified"] = sNow;
            newModel.SetValue("Name", sNewName);
            newModel.Update();
            return newModel.GetGUID();
        }
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            // Builds the record menu for the model. The menu texts are the keys that
            // PerformMenuItem switches on, and texts it does not handle go to the base class.
            List<MenuCmdItem> Items = new List<MenuCmdItem>();
            if (!this.HasRecord()) return Items;
            MenuCmdItem FolderMenu = new MenuCmdItem("AI Model: " + GetName(), Images.RECORD_AIPROVIDER_ENABLED);
            FolderMenu.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));
            FolderMenu.Items.Add(new MenuCmdItem("Add AI Model To This Provider", Images.ADD, this, typeof(AiModelSet)));
            FolderMenu.Items.Add(new MenuCmdItem("Rename", null, SelectedRecordset, this, Prompt.PromptForValue("Rename AI Model", "Enter a new name to proceed.", GetName())));
            FolderMenu.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, Prompt.YesNoWithDoubleVerification("Delete AI Model", string.Format("Are you sure you want to delete the AI model?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?", GetName()), Prompt.sDoubleVerifyYES)));
            FolderMenu.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this, Prompt.PromptForValue("Duplicate AI Model", "AI Model", GetName() + " - Copy")));
            FolderMenu.Items.Add(new MenuCmdItem("-", ""));
            FolderMenu.Items.Add(new MenuCmdItem("Open Chat", Images.CHAT, this, "OpenAiDataChat"));
            Items.Add(FolderMenu);

            // Base views are appended after a separator, and only when there are any.
            List<MenuCmdItem> Views = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            if (Views != null && Views.Count > 0)
            {
                Items.Add(new MenuCmdItem("-", ""));
                Items.AddRange(Views);
            }
            return Items;
        }

        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            return new List<MenuCmdItem> { new MenuCmdItem("Add AI Model To This Provider", Images.ADD, this, typeof(AiModelSet)) };
        }

        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            PostProcessMenuCmdItem = null;
            // The new record id defaults to this record; Duplicate replaces it with the copy's
            // GUID.
            sNewRecordId = GetGUID();
            string sName = GetName();
            switch (sMenuText)
            {
                case "Duplicate":
                    // The prompt's value is used only when the user entered a non-empty one;
                    // otherwise the current name is passed on. Duplicate then makes it unique, and
                    // RenameAndUpdate treats it as unchanged.
                    if (MenuCmdItem?.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                        sName = MenuCmdItem.Prompt.sValue;
                    sNewRecordId = Duplicate(sName);
                    break;
                case "Rename":
                    if (MenuCmdItem?.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                        sName = MenuCmdItem.Prompt.sValue;
                    RenameAndUpdate(sName);
                    break;
                default:
                    base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
                    break;
            }
        }

        /// <summary>
        /// Entries for the chat window; the three diagnostics entries appear only in the data chat.
        /// </summary>
        public List<MenuCmdItem> GetAiChatMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            List<MenuCmdItem> Items = new List<MenuCmdItem>();
            Items.Add(new MenuCmdItem("Display AI Short Summary", Images.CHAT, this, "OnAiChatShortSummary"));
            Items.Add(new MenuCmdItem("Display AI Detailed Summary", Images.CHAT, this, "OnAiChatDetailedSummary"));
            Items.Add(new MenuCmdItem("Display AI Full Json Response", Images.CHAT, this, "OnAiChatFullResponseSummary"));
            Items.Add(new MenuCmdItem("-", ""));
            Items.Add(new MenuCmdItem("Show AI Message List", Images.CHAT, this, "AiChatShowMessageList"));
            if (bDataChat)
                Items.Add(new MenuCmdItem("Show Tool Calls", Images.CHAT, this, "AiChatShowToolCalls"));
            if (bDataChat)
                Items.Add(new MenuCmdItem("Show Diagnostics", Images.CHAT, this, "AiChatShowDiagnostics"));
            if (bDataChat)
                Items.Add(new MenuCmdItem("Show Diagnostics (with data)", Images.CHAT, this, "AiChatShowDiagnosticsWithData"));
            Items.Add(new MenuCmdItem("Show AI Model Values", Images.CHAT, this, this, Prompt.SimpleOKConfirmation("AI Model Values", GetModelValuesAsString())));

            return Items;
        }
        public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
        {
            string sWhere = "";
            // Filters on the Created range and on the item name when the display options set them.
            DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Created"), "AiModels.Created", ref sWhere);
            AddItemNameWhereClause(DisplayOptions.GetFilterValue("Item name"), "AiModels.[Name]", ref sWhere);
            return sWhere;
        }
        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            GridColumns Columns = base.InitializeGridColumns(Options);
            Columns.sSortDbColumn = "AiModels.[Name]";
            Columns.bSortAscending = true;
            sDbNameColumn = "Name";
            return Columns;
        }
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            return CreateGridColumnsFromPropertyDescriptors();
        }
        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            List<GridColumn> Valid = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);
            FindAndAddGridColumnByDbColumn(AllGridColumns, Valid, "AiModels.[Name]");
            FindAndAddGridColumnByDbColumn(AllGridColumns, Valid, "AiModels.Description");
            return Valid;
        }
        /// <summary>
        /// Maps the property names used by the grid to qualified columns; any other name goes to
        /// the base class.
        /// </summary>
        public override string GetDbColumnFromProperty(string sProperty)
        {
            switch (sProperty)
            {
                case "Active_Property": return "AiModels.Active";
                case "ModelName": return "AiModels.ModelName";
                case "SystemPrompt": return "AiModels.SystemPrompt";
                case "Temperature": return "AiModels.Temperature";
                case "TopP": return "AiModels.TopP";
                case "MaxOutputTokenCount": return "AiModels.MaxOutputTokenCount";
                case "DeploymentName": return "AiModels.DeploymentName";
                case "ContextWindowTokens": return "AiModels.ContextWindowTokens";
                case "ExcludeList_Property": return "AiModels.ExclusionFlags";
                default: return base.GetDbColumnFromProperty(sProperty);
            }
        }
        public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect) { }
        public override void InsertSummaryRows(RecordsetGridDisplayOptions Options) { }
        public override void GetHiddenGroupColumns(out ArrayList HiddenColumns, bool bGroupRecords, bool bTotalsAtTop)
        {
            HiddenColumns = new ArrayList();
        }
        public override DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
        {
            return base.GetDataGridViewAttributes(bGroupRecords, bTotalsAtTop);
        }
        /// <summary>
        /// Each case returns the value object the property grid works with: long text gets a
        /// multiline text property and the exclusion flags a check list.
        /// </summary>
        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            switch (sDbColumn)
            {
                case "Active_Property": return GetActive();
                case "Description": return new MultilineRecordsetTextProperty(this, "Description");
                case "Provider_Property": return GetProviderName();
                case "ModelName": return GetValue("ModelName");
                case "SystemPrompt": return new MultilineRecordsetTextProperty(this, "SystemPrompt");
                case "Temperature": return GetValueAsDouble("Temperature");
                case "TopP": return GetValueAsDouble("TopP");
                case "MaxOutputTokenCount": return GetValueAsInt("MaxOutputTokenCount");
                case "DeploymentName": return GetValue("DeploymentName");
                case "ContextWindowTokens": return GetValueAsInt("ContextWindowTokens");
                case "ExcludeList_Property": return GetExclusionsListCheckList();
                default: return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
            }
        }
        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            switch (sDbColumn)
            {
                case "Active_Property": SetActive(obj); break;
                // The provider is shown but cannot be changed here.
                case "Provider_Property": break; // Read only.
                case "ModelName": SetValue("ModelName", obj != null ? obj.ToString() : ""); break;
                case "SystemPrompt": SetValue("SystemPrompt", obj != null ? obj.ToString() : ""); break;
                // Parsed with the current culture; a null stores 0, which CreateAiClient treats as
                // unset.
                case "Temperature": SetValue("Temperature", obj != null ? double.Parse(obj.ToString()) : 0.0); break;
                case "TopP": SetValue("TopP", obj != null ? double.Parse(obj.ToString()) : 0.0); break;
                case "MaxOutputTokenCount": SetValue("MaxOutputTokenCount", obj != null ? long.Parse(obj.ToString()) : 0); break;
                case "DeploymentName": SetValue("DeploymentName", obj != null ? obj.ToString() : ""); break;
                case "ContextWindowTokens": SetValue("ContextWindowTokens", obj != null ? long.Parse(obj.ToString()) : 0); break;
                case "ExcludeList_Property": SetExclusionsListCheckList(obj); break;
                default: base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj); break;
            }
        }
        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
        {
            // Two fixed choices are inserted at the top. Because each goes to index 0, the final
            // order is the group default first, then '[No AI Model]' with value '0', then the
            // models.
            List<TreeListItem> Items = this.BuildArrayListByFolder(null, 0, false, false);
            Items.Insert(0, new TreeListItem("[No AI Model]", "0", Images.GetImageStatic(Images.DELETE), 0));
            Items.Insert(0, new TreeListItem(USEGROUPDEFAULT, "", Images.GetImageStatic(Images.RECORD_USER_WORKGROUP), 0));
            return new System.ComponentModel.TypeConverter.StandardValuesCollection(Items);
        }
        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            List<RecordsetPropertyDescriptor> Desc = base.GetPropertyDescriptors();
            Desc.Add(new RecordsetPropertyDescriptor(this, "Name", "[Name]", new Attribute[]
                { new CategorySorterAttribute("Name and Description", 1, 15), new DescriptionAttribute("Name"), new BrowsableAttribute(true), new PropertyOrderAttribute(1) }));
            Desc.Add(new RecordsetPropertyDescriptor(this, "Description", "Description", new Attribute[]
                { new CategorySorterAttribute("Name and Description", 1, 15), new DescriptionAttribute("Description"), new BrowsableAttribute(true), new PropertyOrderAttribute(2) }));
            Desc.Add(new RecordsetPropertyDescriptor(this, "Active", "Active_Property", new Attribute[]
                { new CategorySorterAttribute("Name and Description", 1, 15), new DescriptionAttribute("Is the AI model in use"), new BrowsableAttribute(true), new PropertyOrderAttribute(3),
                  new ColumnValueTypeAttribute(typeof(Boolean)), new TypeConverterAttribute(typeof(YesNoConverter))
                }));
            Desc.Add(new RecordsetPropertyDescriptor(this, "Model name", "ModelName", new Attribute[]
                { new CategorySorterAttribute("Name and Description", 1, 15), new DescriptionAttribute("API identifier sent to the provider (e.g. gpt-4o, claude-sonnet-4-6)"),
                  new BrowsableAttribute(true), new PropertyOrderAttribute(4) }));
            Desc.Add(new RecordsetPropertyDescriptor(this, "Provider", "Provider_Property", new Attribute[]
                { new CategorySorterAttribute("Provider", 2, 15), new DescriptionAttribute("The AI provider this model belongs to"),
                  new BrowsableAttribute(true), new PropertyOrderAttribute(1), new ReadOnlyAttribute(true) }));
            Desc.Add(new RecordsetPropertyDescriptor(this, "API key", "ApiKey", new Attribute[]
                { new CategorySorterAttribute("Overrides", 3, 15), new DescriptionAttribute("Override Provider. Secret key used to authenticate requests to the provider API"),
                  new BrowsableAttribute(true), new PropertyOrderAttribute(1) }));
            Desc.Add(new RecordsetPropertyDescriptor(this, "API secret", "ApiSecret", new Attribute[]
                { new CategorySorterAttribute("Overrides", 3, 15), new DescriptionAttribute("Override Provider. Secondary secret used by providers that require two-part authentication"),
                  new BrowsableAttribute(true), new PropertyOrderAttribute(2) }));
            Desc.Add(new RecordsetPropertyDescriptor(this, "Base URL", "BaseUrl", new Attribute[]
                { new CategorySorterAttribute("Overrides", 3, 15), new DescriptionAttribute("Override Provider. Base endpoint URL for the provider API (e.g. https://api.anthropic.com). Leave blank for OpenAI"),
                  new BrowsableAttribute(true), new PropertyOrderAttribute(3) }));
            Desc.Add(new RecordsetPropertyDescriptor(this, "Exclude from AI context", "ExcludeList_Property", new Attribute[]
                { new CategorySorterAttribute("Settings", 4, 15), new DescriptionAttribute("Select data fields to omit from the AI context. Excluding unused fields reduces token usage."), new BrowsableAttribute(true), new PropertyOrderAttribute(1) }));
            Desc.Add(new RecordsetPropertyDescriptor(this, "System prompt", "SystemPrompt", new Attribute[]
                { new CategorySorterAttribute("Settings", 4, 15), new DescriptionAttribute("Instructions prepended to every conversation to set the model's persona and behavior"), new BrowsableAttribute(true), new PropertyOrderAttribute(2) }));
            Desc.Add(new RecordsetPropertyDescriptor(this, "Temperature", "Temperature", new Attribute[]
                { new CategorySorterAttribute("Settings", 4, 15), new DescriptionAttribute("Sampling temperature (0–2). Higher values produce more creative output; lower values are more deterministic. Leave at 0 to use the provider default"), new BrowsableAttribute(true), new PropertyOrderAttribute(3), new FormattedDoubleFormatString("F2"), new TypeConverterAttribute(typeof(FormattedDoubleConverter)) }));
            Desc.Add(new RecordsetPropertyDescriptor(this, "Top P", "TopP", new Attribute[]
                { new CategorySorterAttribute("Settings", 4, 15), new DescriptionAttribute("Nucleus sampling probability mass (0–1). Leave at 0 to use the provider default"), new BrowsableAttribute(true), new PropertyOrderAttribute(4), new FormattedDoubleFormatString("F2"), new TypeConverterAttribute(typeof(FormattedDoubleConverter)) }));
            Desc.Add(new RecordsetPropertyDescriptor(this, "Max output token count", "MaxOutputTokenCount", new Attribute[]
                { new CategorySorterAttribute("Settings", 4, 15), new DescriptionAttribute("Maximum number of tokens the model may generate in a single response. Leave at 0 to use the provider default"), new BrowsableAttribute(true), new PropertyOrderAttribute(5) }));
            Desc.Add(new RecordsetPropertyDescriptor(this, "Deployment name", "DeploymentName", new Attribute[]
                { new CategorySorterAttribute("Settings", 4, 15), new DescriptionAttribute("Azure OpenAI deployment name. Overrides Model name when set"), new BrowsableAttribute(true), new PropertyOrderAttribute(6) }));
            Desc.Add(new RecordsetPropertyDescriptor(this, "Context window (tokens)", "ContextWindowTokens", new Attribute[]
                { new CategorySorterAttribute("Settings", 4, 15),
                  new System.ComponentModel.DescriptionAttribute("How many tokens the model can read at once, used by AI Chat: Data. Leave at 0 for the safe default of 8,192, which sends shorter tool descriptions and trims long chats. Set the model's real window (for example 128000) to send the full descriptions"),
                  new BrowsableAttribute(true), new PropertyOrderAttribute(7) }));
            return Desc;
        }
        /// <summary>
        /// Flag numbers are 1-based positions in the ExclusionFlags string.
        /// </summary>
        public static int EF_NONE = 0;

        public static int EF_DATABASE_ACCESS = 1;
        public static string EF_NAME_DATABASE_ACCESS = "Exclude database reads";
        public static string EF_DESC_DATABASE_ACCESS = "Do not let the AI look up your FenmeNex data. The AI cannot look up FenmeNex data, so the data chat refuses to answer. This also turns off every database write, delete and record creation.";

        public static int EF_DATABASE_WRITES = 2;
        public static string EF_NAME_DATABASE_WRITES = "Exclude database writes";
        public static string EF_DESC_DATABASE_WRITES = "Do not let the AI propose changes to your FenmeNex data (including deleting and creating records). It can still look data up. Changes are never made without your click on Apply.";

        public static int EF_DATABASE_CREATES = 3;
        public static string EF_NAME_DATABASE_CREATES = "Exclude database record creation";
        public static string EF_DESC_DATABASE_CREATES = "Do not let the AI propose creating records (split, copy and create). It can still edit and delete. Nothing is changed without your click on Apply.";

        public static int EF_DATABASE_DELETES = 4;
        public static string EF_NAME_DATABASE_DELETES = "Exclude database deletes";
        public static string EF_DESC_DATABASE_DELETES = "Do not let the AI propose deleting records (delete and merge). It can still edit and create. Nothing is changed without your click on Apply.";

        public static int EF_COST_RATES = 5;
        public static string EF_NAME_COST_RATES = "Exclude cost and rate fields";
        public static string EF_DESC_COST_RATES = "Do not let the AI see client or salary costs and rates, even for users who may see them.";

        public static int EF_USER_NAMES = 6;
        public static string EF_NAME_USER_NAMES = "Exclude user names";
        public static string EF_DESC_USER_NAMES = "Give the AI aliases (User 1, User 2) instead of user names. Names typed inside descriptions or task names are not hidden.";

        public static int EF_RESOURCES = 7;
        public static string EF_NAME_RESOURCES = "Exclude resource assignments";
        public static string EF_DESC_RESOURCES = "Do not send user/resource names assigned to tasks; reduces token use on projects with many assignees. In the data chat it also stops the AI assigning anyone when it creates tasks.";

        public static int EF_SUCCESSORS = 0;
        public static string EF_NAME_SUCCESSORS = "Exclude successor links";
        public static string EF_DESC_SUCCESSORS = "Do not send task-to-task link relationships; reduces token use on projects with complex dependency networks";

        public static int EF_SUBPROJECTS = 0;
        public static string EF_NAME_SUBPROJECTS = "Exclude subproject list";
        public static string EF_DESC_SUBPROJECTS = "Do not send the subproject hierarchy; reduces token use on projects with many phases or subprojects";

        public static int EF_DESCRIPTIONS = 0;
        public static string EF_NAME_DESCRIPTIONS = "Exclude descriptions";
        public static string EF_DESC_DESCRIPTIONS = "Do not send project or task description text; reduces token use when descriptions are long";

        public static int EF_PROGRESS = 0;
        public static string EF_NAME_PROGRESS = "Exclude progress fields";
        public static string EF_DESC_PROGRESS = "Do not send percent complete or completed status; reduces token use when progress data is not relevant";

        public static int EF_TASK_DATES = 0;
        public static string EF_NAME_TASK_DATES = "Exclude task schedule dates";
        public static string EF_DESC_TASK_DATES = "Do not send task start date, finish date, or duration; reduces token use when schedule is not relevant";

        public static int EF_TASK_STATUS = 0;
        public static string EF_NAME_TASK_STATUS = "Exclude task status";
        public static string EF_DESC_TASK_STATUS = "Do not send the status field on individual tasks";

        public static int EF_RESOURCE_FULLPOOL = 0;
        public static string EF_NAME_RESOURCE_FULLPOOL = "Exclude full resource pool";
        public static string EF_DESC_RESOURCE_FULLPOOL = "Do not send the full system resource list to the AI; uncheck to include all resources and enable assignment recommendations for unstaffed tasks";

        /// <summary>
        /// True when the id is non-empty and GetAiModelSet finds a model for it.
        /// </summary>
        public bool VerifyAiModelId(string sAiModelId)
        {
            if (string.IsNullOrEmpty(sAiModelId)) return false;
            return GetAiModelSet(sAiModelId, false) != null;
        }

        /// <summary>
        /// Replaces the select command with one filtered on ModelName, fills the set and returns
        /// the first row's GUID. Single quotes in the name are doubled for the SQL literal.
        /// </summary>
        public string QueryByModelName(string sModelName)
        {
            string sWhere = "ModelName = '" + sModelName.Replace("'", "''") + "'";
            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sWhere, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            return GetValue("GUID");
        }

        /// <summary>
        /// Loads the provider's models sorted by name and returns how many rows came back. The
        /// filtered command remains the adapter's select command afterwards.
        /// </summary>
        public int QueryByProvider(string sProviderId)
        {
            string sWhere = "";
            sWhere += "AiProviderID = '" + (sProviderId ?? "").Replace("'", "''") + "'";
            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sWhere + " ORDER BY [Name]", Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            int nCount = 0;
            DataTable Table = Tables[sDbTable];
            if (Table != null)
            {
                nCount = Table.Rows.Count;
            }
            return nCount;
        }

        /// <summary>
        /// Same as QueryByProvider, but only rows whose Active value is non-zero.
        /// </summary>
        public int QueryActiveByProvider(string sProviderId)
        {
            string sWhere = "AiProviderID = '" + (sProviderId ?? "").Replace("'", "''") + "' AND Active <> 0";
            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sWhere + " ORDER BY [Name]", Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            int nCount = 0;
            DataTable Table = Tables[sDbTable];
            if (Table != null)
            {
                nCount = Table.Rows.Count;
            }
            return nCount;
        }
        /// <summary>
        /// Clears this model from every user's AiModelID and AiFailoverModelID before deleting it,
        /// so no user row keeps referring to the removed model.
        /// </summary>
        public override void DeleteRecordAndDependents()
        {
            string sModelId = GetGUID();
            if (string.IsNullOrEmpty(sModelId)) return;

            BaseDataSet Db = new BaseDataSet(GlobalVars);
            Db.QueryUpdateDbColumn("Users", "AiModelID", sModelId, "");
            Db.QueryUpdateDbColumn("Users", "AiFailoverModelID", sModelId, "");

            base.DeleteRecordAndDependents();
        }
        public bool GetActive()
        {
            return GetValueAsBool("Active");
        }
        /// <summary>
        /// A bool is used as it is; any other value goes through Globals.StringToBool.
        /// </summary>
        public void SetActive(object obj)
        {
            bool bValue = true;
            if (obj is bool) bValue = (bool)obj;
            else bValue = Globals.StringToBool(obj);
            SetValue("Active", bValue);
        }

        /// <summary>
        /// Returns empty when the provider cannot be found.
        /// </summary>
        public string GetProviderName()
        {
            string sProviderId = GetValue("AiProviderID");
            AiProviderSet Provider = GetAiProviderSet(sProviderId);
            if (Provider == null) return "";
            return Provider.GetValue("Name");
        }

        public string GetModelName()
        {
            return GetValue("ModelName");
        }

        // The model's own name, its provider and its model id.
        public string GetChatModelLabel()
        {
            return GetName() + ", " + GetProviderName() + "/" + GetModelName();
        }

        /// <summary>
        /// Creates and saves a record whose name is made unique against the existing models.
        /// </summary>
        public BaseDataSet CreateNewAiModel(string sNewName)
        {
            sNewName = new AiModelSet(GlobalVars).QueryUniqueName(sNewName);
            AiModelSet NewAiModel = new AiModelSet(GlobalVars);
            NewAiModel.CreateRecord();
            NewAiModel.SetValue("Name", sNewName);
            NewAiModel.Update();
            return NewAiModel;
        }

        /// <summary>
        /// New rows start active, with no exclusion flags set.
        /// </summary>
        public override void InitRowEnd(ref DataRow NewRow)
        {
            string sDate = DateTime.Now.ToString();
            NewRow["Active"] = "1";
            NewRow["ExclusionFlags"] = "";
        }
        /// <summary>
        /// Creating from a provider links the new model to that provider; creating from another
        /// model links it to that model's provider.
        /// </summary>
        public override void CopyValuesFromRecordset(BaseDataSet SrcRecordset)
        {
            if (SrcRecordset is AiProviderSet)
            {
                SetValue("AiProviderID", SrcRecordset.GetValue("GUID"));
            }
            else if (SrcRecordset is AiModelSet)
            {
                SetValue("AiProviderID", SrcRecordset.GetValue("AiProviderID"));
            }
        }
        /// <summary>
        /// Creates and saves a model, named 'New AI Model' when no name is given; the name is not
        /// made unique here.
        /// </summary>
        public override BaseDataSet UIActionCreateNewRecord(string sName, DateTime NewStart, string sUserId)
        {
            if (string.IsNullOrEmpty(sUserId))
            {
                UserSet userSet = new UserSet(GlobalVars);
                sUserId = userSet.QueryFirstAdminUserId();
            }

            if (string.IsNullOrEmpty(sName))
                sName = "New AI Model";

            AiModelSet UserSet = new AiModelSet(GlobalVars);
            UserSet.CreateRecord();
            UserSet.SetValue("Name", sName);
            UserSet.Update();
            return UserSet;
        }

        /// <summary>
        /// Renames and saves the record. A name that differs only in letter case counts as
        /// unchanged, and an empty name becomes the current name plus ' - copy'. The final name is
        /// made unique before saving.
        /// </summary>
        public void RenameAndUpdate(string sNewName)
        {
            string sName = GetName();
            if (String.Compare(sName, sNewName, true) == 0) return;//no change

            if (String.IsNullOrEmpty(sNewName))
                sNewName = sName + " - copy";

            sNewName = new AiModelSet(GlobalVars).QueryUniqueName(sNewName);
            SetValue("Name", sNewName);
            Update();
        }
    }
}
