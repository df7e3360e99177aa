using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using cysafen;

namespace st
{
    /// <summary>
    /// The scope that a new AI chat starts with.
    ///
    /// This is shown BEFORE the conversation exists, so it can never retarget
    /// one that does: once a chat has sent its first message, its scope is
    /// fixed and the pane action reopens the visible chat instead of opening a
    /// second one or asking again (AiActionScopePlanner).
    ///
    /// The options are the things that were actually selected (the pane's scope
    /// key and the tasks highlighted in it at that moment), plus "None". Asking
    /// here, rather than resolving from whatever happens to be selected when
    /// Send is clicked later, is what keeps the scope a deliberate choice.
    /// </summary>
    public class FormAiChatScope : Form
    {
        readonly List<RadioButton> _radios = new List<RadioButton>();
        Button _startButton;
        public AiScopeRequest Chosen;

        public static AiScopeRequest Ask(IWin32Window Owner, string sPane, string sRecordId, List<string> TaskIds,
                                         bool bTasksAreView, bool bPreferTasks, string sEntryPoint)
        {
            using (FormAiChatScope frm = new FormAiChatScope(sPane, sRecordId, TaskIds, bTasksAreView, bPreferTasks))
            {
                // Cancel, closing the window, or an OK without a chosen scope all return null, so
                // callers treat null as "do not start a chat".
                if (frm.ShowDialog(Owner) != DialogResult.OK || frm.Chosen == null)
                    return null;
                // EntryPoint is stamped here, after the dialog, so the form itself never needs to
                // know which action opened it; a null entry point becomes "".
                frm.Chosen.EntryPoint = sEntryPoint ?? "";
                return frm.Chosen;
            }
        }

        FormAiChatScope(string sPane, string sRecordId, List<string> TaskIds, bool bTasksAreView, bool bPreferTasks)
        {
            Text = "AI Chat: With Selection";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(520, 250);
            Font = new Font("Segoe UI", 9F);

            string sPaneClean = AiToolSet.CleanName(sPane ?? "");
            AiToolContext Ctx = new AiToolContext(Program.GlobalVars);

            Label Heading = new Label
            {
                Text = "What should the AI start with?",
                Font = new Font(Font, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(14, 12)
            };
            Controls.Add(Heading);

            FlowLayoutPanel Stack = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoSize = true,
                Location = new Point(14, 40),
                MaximumSize = new Size(490, 0)
            };
            Controls.Add(Stack);

            // The record's project comes first: project chats are the most common reason for
            // asking about one project at a time (build a plan, check progress, ...).
            string sProjectId = string.IsNullOrEmpty(sRecordId) ? "" : AiToolSet.ProjectIdOfRecord(Ctx, sRecordId);
            if (sProjectId.Length > 0)
            {
                AiToolScope ProjScope = AiToolSet.BuildProjectScope(Ctx, sProjectId, sPaneClean);
                // A project that cannot be turned into a scope is left out entirely rather than
                // shown disabled.
                if (ProjScope != null)
                    AddOption(Stack, "Project: " + AiToolScope.Describe(Ctx, ProjScope).Description,
                              new AiScopeRequest { Kind = "Project", ProjectId = sProjectId, Origin = sPaneClean },
                              true, "");
            }

            string sTaskListError;
            if (TaskIds != null && TaskIds.Count > 0)
            {
                AiToolScope TaskScope = AiToolSet.BuildTaskScope(Ctx, TaskIds, sPaneClean, bTasksAreView, out sTaskListError);
                if (TaskScope != null)
                    AddOption(Stack, "Tasks: " + AiToolScope.Describe(Ctx, TaskScope).Description,
                              new AiScopeRequest
                              {
                                  Kind = "Tasks",
                                  Ids = TaskIds.ToList(),
                                  Snapshot = bTasksAreView,
                                  Origin = sPaneClean
                              },
                              true, "");
                else
                    AddOption(Stack, "Tasks: " + TaskIds.Count + " tasks in this view", null, false, sTaskListError);
            }

            // _radios only holds Project and Tasks options at this point, so a zero count means
            // neither was offered; the note is added before "None", which is always added and
            // always enabled.
            if (_radios.Count == 0)
            {
                Label NothingSelected = new Label
                {
                    Text = "Nothing is selected in " + (sPaneClean.Length > 0 ? sPaneClean : "this view") + ".",
                    AutoSize = true,
                    Margin = new Padding(3, 3, 3, 6)
                };
                Stack.Controls.Add(NothingSelected);
            }

            // "None" is added last, and the final fallback in the pre-select relies on that by
            // taking the last enabled radio.
            AddOption(Stack, "None: the AI will use only what you name in your message.",
                      new AiScopeRequest { Kind = "None", Origin = sPaneClean }, true, "");

            // Pre-select: in a specific task chat start with tasks, in a project chat start with
            // the project, otherwise prefer whatever was actually highlighted.
            RadioButton Preferred = null;
            // Tasks win only when asked for; otherwise Project beats Tasks, so a pane with both
            // pre-selects the project. A disabled Tasks option is never pre-selected.
            if (bPreferTasks)
                Preferred = _radios.FirstOrDefault(r => r.Enabled && r.Tag is AiScopeRequest rq && rq.Kind == "Tasks");
            if (Preferred == null)
                Preferred = _radios.FirstOrDefault(r => r.Enabled && r.Tag is AiScopeRequest rq && rq.Kind == "Project");
            if (Preferred == null)
                Preferred = _radios.FirstOrDefault(r => r.Enabled && r.Tag is AiScopeRequest rq && rq.Kind == "Tasks");
            if (Preferred == null)
                Preferred = _radios.LastOrDefault(r => r.Enabled);             // None
            if (Preferred != null)
                Preferred.Checked = true;

            Label Note = new Label
            {
                Text = "This is where the chat starts. You can still ask about other data; the " +
                       "line under the model name always shows the current scope.",
                AutoSize = false,
                Size = new Size(490, 34),
                Location = new Point(14, 160),
                ForeColor = SystemColors.GrayText
            };
            Controls.Add(Note);

            // DialogResult stays None so a click only closes the dialog once the handler has found
            // a checked option with a request; a disabled or empty choice leaves the dialog open.
            _startButton = new Button { Text = "Start chat", Size = new Size(96, 28), Location = new Point(ClientSize.Width - 96 - 106 - 14, ClientSize.Height - 40), DialogResult = DialogResult.None };
            Button Cancel = new Button { Text = "Cancel", Size = new Size(96, 28), Location = new Point(ClientSize.Width - 96 - 14, ClientSize.Height - 40), DialogResult = DialogResult.Cancel };
            _startButton.Click += delegate
            {
                RadioButton Checked = _radios.FirstOrDefault(r => r.Checked);
                // Disabled task options carry a null Tag, so even if one were checked it could not
                // produce a scope.
                Chosen = Checked == null ? null : Checked.Tag as AiScopeRequest;
                if (Chosen != null)
                    DialogResult = DialogResult.OK;
            };
            Controls.Add(_startButton);
            Controls.Add(Cancel);
            AcceptButton = _startButton;
            CancelButton = Cancel;
        }

        /// <summary>
        /// One option: a radio button (disabled, with the reason underneath,
        /// when that scope is not available) rather than a grey "None" nothing.
        /// </summary>
        void AddOption(FlowLayoutPanel Host, string sText, AiScopeRequest Request, bool bEnabled, string sWhyNot)
        {
            RadioButton Button = new RadioButton
            {
                Text = sText,
                AutoSize = true,
                MaximumSize = new Size(480, 0),
                Tag = Request,
                Enabled = bEnabled,
                Margin = new Padding(3, 3, 3, 3)
            };
            _radios.Add(Button);
            Host.Controls.Add(Button);
            // The reason label is only added for a disabled option with a non-empty reason;
            // callers pass "" for enabled ones.
            if (!bEnabled && sWhyNot.Length > 0)
            {
                Host.Controls.Add(new Label
                {
                    Text = sWhyNot,
                    AutoSize = true,
                    MaximumSize = new Size(460, 0),
                    ForeColor = SystemColors.GrayText,
                    Margin = new Padding(24, 0, 3, 6)
                });
            }
        }
    }

    /// <summary>
    /// The card a proposed change is drawn as. One code path draws it in the
    /// live chat and again in the conversation after a reopen: if these ever
    /// draw it separately the two start to disagree.
    /// 
    /// The card is its own grey rounded bubble, the same as every other message
    /// in the chat, and some of its parts are bubbles too: AI-made ones (the
    /// title, the summary and the Show rows list) take the AI grey, system ones
    /// (a change made or undone, which changes the workspace) take the app black
    /// with white text. The changes grid and its Apply/Cancel and Undo buttons
    /// keep their own grey background and black buttons, for legibility.
    /// </summary>
    public class AiProposalBubbleControl : UserControl
    {
        public event Action StateChanged;

        private delegate bool EngineCall(AiToolContext ctx, AiProposal P, string sUser, out string sError);
        public const string WaitText = "Wait for the AI to finish, or stop it.";

        private readonly AiDataChatSession Session;
        private readonly string sHandle;
        private readonly Action<MouseEventArgs> WheelForward;
        private bool bBusy;

        public AiProposalBubbleControl(AiDataChatSession session, string handle, int nWidth, Action<MouseEventArgs> wheelForward)
        {
            Session = session;
            sHandle = handle;
            WheelForward = wheelForward;
            Width = nWidth;
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
            ForeColor = AiBubbleStyle.AppText;
            BuildContent();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            AiBubbleStyle.PaintRounded(e.Graphics, ClientRectangle, AiBubbleStyle.AppFill, null, 14);
            base.OnPaint(e);
        }

        public string ProposalHandle { get { return sHandle; } }

        /// <summary>
        /// The card rebuilds only when this changes: the state, plus whether undo is still possible
        /// now. Undo can lapse with time alone, so a periodic RefreshIfChanged removes the Undo
        /// button when it expires even though the state did not change.
        /// </summary>
        private static string Signature(AiProposal P)
        {
            return P.State.ToString() + "|" + P.CanUndo(DateTime.UtcNow);
        }

        public bool RefreshIfChanged()
        {
            // No rebuild while an apply, cancel or undo is running, since rebuilding disposes the
            // buttons and controls that Run is working with.
            if (bBusy)
                return false;
            AiProposal P = Session.Ctx.TryGetProposal(sHandle);
            // A missing proposal returns false here, so a card that already showed content keeps
            // it until an action runs CanAct, which rebuilds to the "no longer available" text.
            if (P == null || Signature(P) == sShownSignature)
                return false;
            BuildContent();
            Action H = StateChanged;
            if (H != null) H();
            return true;
        }

        /// <summary>
        /// Left empty when the proposal is missing, so the first time it is found again the
        /// signature differs and the card rebuilds.
        /// </summary>
        private string sShownSignature = "";       // state the card was last built for

        private static int TextHeight(string s, Font f, int w)
        {
            // Width is clamped to at least 20 and height to at least 1 so a very narrow or empty
            // label still measures and shows.
            return Math.Max(1, TextRenderer.MeasureText(s, f, new Size(Math.Max(20, w), int.MaxValue),
                                                        TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak).Height);
        }

        private Label AddLabel(string sText, ref int y, Font f, Color c)
        {
            int nLabelWidth = Width - 24;
            Label L = new Label
            {
                AutoSize = false,
                Font = f,
                ForeColor = c,
                BackColor = Color.Transparent,
                Text = sText,
                Location = new Point(10, y)
            };
            L.Size = new Size(nLabelWidth, TextHeight(sText, f, nLabelWidth) + 2);
            // Child controls take the wheel event themselves; forwarding it lets the chat keep
            // scrolling while the pointer is over the card.
            L.MouseWheel += (s, e) => { if (WheelForward != null) WheelForward(e); };
            Controls.Add(L);
            y += L.Height + 4;
            return L;
        }

        // The same text the card's own grid uses, for other surfaces that have to
        // draw a card from scratch (the undo confirm, the results bubble).
        public static string RowStatus(AiProposalRow r)
        {
            // Order matters: an applied row always reads "changed", then a reason found at apply
            // time overrides the earlier proposal-time skip reason.
            if (r.Applied)
                return "changed";
            if (r.ApplySkipReason.Length > 0)
                return r.ApplySkipReason;
            return r.WillChange ? "will change" : r.SkipReason;
        }

        // One copy of the six columns the card, the confirm step and the results
        // bubble all draw the change list in, so they cannot drift apart. Rows that
        // would actually change come first: a very long list with the rest of the
        // changes hidden below "not applied" made the proposal look as if it meant
        // to change very little.
        public static void FillGrid(DataGridView G, AiProposal P, int nMax)
        {
            G.Rows.Clear();
            // OrderBy is stable, so rows keep their own order within the changing and not-changing
            // groups. Take(nMax) is applied after sorting, so the cut drops unchanging rows first.
            foreach (AiProposalRow R in P.Rows.OrderBy(x => x.WillChange ? 0 : 1).Take(nMax))
                G.Rows.Add(R.TaskName, R.ProjectName, R.Property, R.OldText,
                           (R.Applied && R.ReadBackText.Length > 0) ? R.ReadBackText : R.NewText,
                           RowStatus(R));
        }

        public static DataGridView NewGrid(bool bInBubble = false)
        {
            DataGridView G = new DataGridView
            {
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                ReadOnly = true,
                RowHeadersVisible = false,
                EditMode = DataGridViewEditMode.EditProgrammatically,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                BackgroundColor = bInBubble ? AiBubbleStyle.AppFill : Color.White,
                BorderStyle = bInBubble ? BorderStyle.None : BorderStyle.FixedSingle
            };
            if (bInBubble)
            {
                // The changes list is part of the AI's grey bubble; keep the headers
                // and rows in the same grey (white text), with only a thin divider.
                // System themes would otherwise paint their own white headers.
                G.EnableHeadersVisualStyles = false;
                G.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
                G.GridColor = System.Drawing.Color.FromArgb(125, 125, 125);
                G.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
                G.DefaultCellStyle.BackColor = AiBubbleStyle.AppFill;
                G.DefaultCellStyle.ForeColor = AiBubbleStyle.AppText;
                G.DefaultCellStyle.SelectionBackColor = System.Drawing.Color.FromArgb(105, 105, 105);
                G.DefaultCellStyle.SelectionForeColor = AiBubbleStyle.AppText;
                G.ColumnHeadersDefaultCellStyle.BackColor = AiBubbleStyle.AppFill;
                G.ColumnHeadersDefaultCellStyle.ForeColor = AiBubbleStyle.AppText;
                G.ColumnHeadersDefaultCellStyle.SelectionBackColor = AiBubbleStyle.AppFill;
                G.ColumnHeadersDefaultCellStyle.SelectionForeColor = AiBubbleStyle.AppText;
                G.ColumnHeadersDefaultCellStyle.Font = new System.Drawing.Font(G.Font, System.Drawing.FontStyle.Bold);
            }
            G.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            G.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            // The card's grid height is computed from this fixed row height; changing it here
            // changes every card's height.
            G.RowTemplate.Height = 20;
            foreach (string sName in new string[] { "Task", "Project", "Property", "Current", "New", "Status" })
                G.Columns.Add(new DataGridViewTextBoxColumn
                {
                    Name = sName,
                    HeaderText = sName,
                    SortMode = DataGridViewColumnSortMode.NotSortable,
                    FillWeight = (sName == "Task") ? 150 : 100
                });
            return G;
        }

        private void BuildContent()
        {
            SuspendLayout();
            // Copied to a list first because removing from Controls while enumerating it would
            // change the collection mid-loop.
            foreach (Control C in Controls.Cast<Control>().ToList())
            {
                Controls.Remove(C);
                C.Dispose();
            }
            AiProposal P = Session.Ctx.TryGetProposal(sHandle);
            if (P == null)
            {
                int g = 8;
                AddLabel("Proposed change: no longer available.", ref g, Font, System.Drawing.Color.Gainsboro);
                Height = g + 6;
                ResumeLayout();
                return;
            }
            // Recorded before building so RefreshIfChanged compares against the state this content
            // shows.
            sShownSignature = Signature(P);

            int y = 8;
            Font Bold = new Font(Font, FontStyle.Bold);
            AddLabel("Proposed change (" + P.State.ToString() + ")", ref y, Bold, AiBubbleStyle.AppText);
            AddLabel(P.SummaryLine(), ref y, Font, AiBubbleStyle.AppText);

            if (P.Rows.Count > 0)
            {
                DataGridView G = NewGrid(true);
                // At most 50 rows go into the card and 10 are visible before it scrolls; e.g. 120
                // rows show 50 in a 10-row scrolling grid, plus a "Show all 120 rows" link.
                FillGrid(G, P, 50);
                int nVisible = Math.Min(G.Rows.Count, 10);              // scrolls for the rest
                G.Location = new Point(10, y);
                // The +3 leaves room for the grid's edges so the last visible row is not clipped.
                G.Size = new Size(Width - 24, G.ColumnHeadersHeight + nVisible * G.RowTemplate.Height + 3);
                G.ScrollBars = G.Rows.Count > nVisible ? ScrollBars.Vertical : ScrollBars.None;
                G.MouseWheel += (s, e) => { if (WheelForward != null) WheelForward(e); };
                G.ClearSelection();
                Controls.Add(G);
                y += G.Height + 4;
                if (P.Rows.Count > 50)
                {
                    LinkLabel More = new LinkLabel
                    {
                        AutoSize = true,
                        Text = "Show all " + P.Rows.Count + " rows",
                        Location = new Point(10, y),
                        BackColor = Color.Transparent,
                        LinkColor = AiBubbleStyle.AppText,
                        ActiveLinkColor = AiBubbleStyle.AppText,
                        VisitedLinkColor = AiBubbleStyle.AppText
                    };
                    More.LinkClicked += (s, e) => AiChatTextForms.ShowProposalRows(FindForm(), P);
                    Controls.Add(More);
                    y += More.Height + 4;
                }
            }

            foreach (KeyValuePair<string, int> KP in P.SkippedByReason())
                AddLabel(KP.Key + ": " + KP.Value, ref y, Font, System.Drawing.Color.FromArgb(205, 205, 205));
            foreach (string sWarn in P.Warnings)
                AddLabel(sWarn, ref y, Font, System.Drawing.Color.FromArgb(255, 214, 140));
            if (P.UndoWarning.Length > 0)
                AddLabel(P.UndoWarning, ref y, Font, System.Drawing.Color.FromArgb(255, 214, 140));
            string sMissing = P.MissingText();
            if (sMissing.Length > 0)
                AddLabel(sMissing, ref y, Font, System.Drawing.Color.FromArgb(255, 214, 140));
            // Applied results are bold; results of any other finished state are grey, and a
            // still-proposed card shows no result text.
            if (P.State == AiProposalState.Applied && P.ResultText.Length > 0)
                AddLabel(P.ResultText, ref y, Bold, AiBubbleStyle.AppText);
            else if (P.State != AiProposalState.Proposed && P.State != AiProposalState.Applied && P.ResultText.Length > 0)
                AddLabel(P.ResultText, ref y, Font, System.Drawing.Color.FromArgb(205, 205, 205));

            // Read once so all buttons of one build agree; they are disabled while a reply runs,
            // and RefreshIfChanged does not rebuild just because the reply ended.
            bool bRunning = Session.IsRunning;
            int x = 10;
            System.Action<string, System.Action> AddButton = (sText, onClick) =>
            {
                Button B = new AiBubbleButton { Text = sText, Size = new Size(80, 24), Location = new Point(x, y), Enabled = !bRunning && !bBusy };
                B.Click += (s, e) => onClick();
                Controls.Add(B);
                x += 88;
            };
            if (P.State == AiProposalState.Proposed)
            {
                AddButton("Apply", DoApply);
                AddButton("Cancel", DoCancel);
                y += 30;
            }
            else if (P.CanUndo(DateTime.UtcNow))
            {
                AddButton("Undo", DoUndo);
                y += 30;
            }
            Height = y + 6;
            ResumeLayout();
        }

        // Act only when no AI reply is running and the same user is still signed in.
        private bool CanAct(out AiProposal P)
        {
            // The proposal is looked up before the checks so the caller gets it back, but it only
            // counts as usable when this returns true.
            P = Session.Ctx.TryGetProposal(sHandle);
            if (Session.IsRunning)
            {
                MessageBox.Show(FindForm(), WaitText, "AI Chat",
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            if (!Session.Ctx.IsSameLogin())
            {
                MessageBox.Show(FindForm(), "The signed-in user changed. This data chat is closed; start a new one.",
                                "AI Chat", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            // The proposal is gone: redraw as unavailable and tell the host so it can re-lay out
            // the chat.
            if (P == null)
            {
                BuildContent();
                Raise();
                return false;
            }
            return true;
        }

        private void Raise()
        {
            Action H = StateChanged;
            if (H != null) H();
        }

        private bool Run(AiProposal P, EngineCall Call, string sCaption)
        {
            bBusy = true;
            // Buttons are disabled for the call, but they are not re-enabled here; AfterChange
            // rebuilds the card with fresh buttons.
            foreach (Button B in Controls.OfType<Button>())
                B.Enabled = false;
            Cursor OldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            string sReason = "";
            bool ok = false;
            try
            {
                ok = Call(Session.Ctx, P, Session.Ctx.SelfName, out sReason);
            }
            catch (Exception ex)
            {
                // Any exception from the engine is turned into a failure message instead of
                // escaping the click handler.
                sReason = ex.Message;
            }
            finally
            {
                Cursor.Current = OldCursor;
                bBusy = false;
            }
            if (!ok)
                MessageBox.Show(FindForm(), sReason, sCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return ok;
        }

        private void AfterChange(bool bRefreshApp)
        {
            BuildContent();
            if (bRefreshApp && Form1.MainForm != null)
                Form1.MainForm.RebuildOnTimer(true, 250);
            Raise();
        }

        private void DoApply()
        {
            AiProposal P;
            if (!CanAct(out P))
                return;
            // The proposal may have been applied or cancelled elsewhere since the card was drawn;
            // show its current state instead of acting on it.
            if (P.State != AiProposalState.Proposed)
            {
                BuildContent();
                Raise();
                return;
            }
            if (P.NeedsConfirm)
            {
                // No is the default button, so pressing Enter on the confirm does not apply the
                // change.
                if (MessageBox.Show(FindForm(), P.ConfirmText, "Apply Change",
                                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                    return;
                // The confirm is modal: the session may have ended, or the bubble
                // been re-rendered, while it was open.
                if (!CanAct(out P))
                    return;
                if (P.State != AiProposalState.Proposed)
                {
                    BuildContent();
                    Raise();
                    return;
                }
            }
            bool gok = Run(P, AiProposalApply.Apply, "Apply Change");
            AfterChange(gok);
        }

        private void DoCancel()
        {
            AiProposal P;
            if (!CanAct(out P))
                return;
            // A failed cancel still rebuilds the card, so it shows whatever state the proposal is
            // really in.
            Run(P, AiProposalApply.Cancel, "Cancel Change");
            AfterChange(false);
        }

        private void DoUndo()
        {
            AiProposal P;
            if (!CanAct(out P))
                return;
            bool gok = Run(P, AiProposalApply.Undo, "Undo Change");
            AfterChange(gok);
        }
    }
}
