/*
 * Hosts one data-chat session as a WinForms chat panel. It shows a title bar with the model name
 * and scope line, a drift bar offering a new scope, a scrolling transcript of bubble rows, a
 * question panel and a send box that grows with its text. A send passes the trimmed text to the
 * session's BeginTurn and then awaits RunTurnAsync, while each status update is posted back
 * through BeginInvoke into a status row kept at the foot of the transcript. Most changes (resize,
 * scope switch, proposal state, turn end) redraw the transcript whole through RebuildBubbles,
 * which disposes every row and replays the model's chat-log snapshot; a flag blocks re-entry and
 * QueueRebuild defers rebuilds requested from inside a child's click. SetDataChat must run before
 * sends do anything, because DataSession and AiModelSet stay null until then, and two timers poll:
 * a 500 ms debounce on main-window selection changes and a 30 s tick for proposal bubbles and the
 * scope line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Drawing;
using cysafen;

namespace st
{
   /// <summary>
   /// The designer builds a four-row table that BuildDataChatLayout reshapes into six rows in the
   /// constructor; the row indexes 1, 3, 4 and 5 used throughout this class depend on that
   /// reshaping.
   /// </summary>
   public class AiChatUserControl : UserControl
   {
      /// <summary>
      /// RebuildBubbles replays this model's chat-log snapshot, so while it is null (before
      /// SetDataChat) the transcript stays empty.
      /// </summary>
      public AiModelSet AiModelSet;         // taken from the active data-chat session
      /// <summary>
      /// Re-entry guard: while a rebuild runs, any nested call, such as one raised by
      /// ClientSizeChanged as rows are removed or added, returns at once.
      /// </summary>
      private bool _rebuilding = false;

      // Title-bar menu (rebuilt each time the host attaches a session).
      private ContextMenuStrip _titleMenu;

      /// <summary>
      /// Carries the full scope line, which TitleSelectionLabel may cut off with an ellipsis.
      /// </summary>
      private ToolTip _titleToolTip = new ToolTip();

      // The data-chat session this control shows; set by the main window
      // while it hosts this chat for a project.
      public AiDataChatSession DataSession;
      /// <summary>
      /// Bar in layout row 1 offering the scope the main window's selection points to; its row is 0
      /// px high while hidden and 84 px while shown.
      /// </summary>
      private FlowLayoutPanel _driftHost;
      private Label _driftLabel;
      /// <summary>
      /// The candidate scope behind the shown drift bar; HideDrift sets it back to null, and
      /// UseDriftScope does nothing while it is null.
      /// </summary>
      private AiScopeRequest _driftRequest;
      /// <summary>
      /// Debounce timer for OnMainSelectionChanged, created on first use and disposed along with
      /// the control.
      /// </summary>
      private System.Windows.Forms.Timer _selectionTimer;
      /// <summary>
      /// Latest GUID from OnMainSelectionChanged; CheckMainSelection takes it and resets it to
      /// empty, so a tick with nothing pending returns early.
      /// </summary>
      private string _pendingSelectionId = "";
      /// <summary>
      /// The question panel now in row 3, or null; ShowAskPanel closes any earlier one before
      /// adding a new one.
      /// </summary>
      private AiAskPanelControl _askPanel;
      private Panel _askHost;
      // A status line / Stop box at the end of the chat while a turn is
      // running, and the send row at the bottom.
      private string _statusText = null;
      private DoubleBufferedPanel _statusBox;
      private Label _statusLabel;
      /// <summary>
      /// Created by the first SetDataChat only; later calls on the same instance reuse it.
      /// </summary>
      private System.Windows.Forms.Timer _expiryTimer;
      private bool _titleMenuWired = false;   // TitlePictureBox.Click wired once, not per model
      /// <summary>
      /// Once set, every later send returns early and the timer tick skips the scope refresh.
      /// </summary>
      private bool _chatClosed = false;
      /// <summary>
      /// Coalesces QueueRebuild calls: while one posted rebuild is pending, further requests add
      /// nothing.
      /// </summary>
      private bool _rebuildQueued = false;

      /// <summary>
      /// Bubble widths are worked out from the panel width when each row is made and do not follow
      /// later resizes, so the panel's ClientSizeChanged handler rebuilds every row and keeps the
      /// scroll position.
      /// </summary>
      public AiChatUserControl()
      {
         InitializeComponent();
         ChatHistoryPanel.ClientSizeChanged += delegate { RebuildBubbles(true); };
         // After this call the table has six row styles, which FitInputBox checks before it
         // touches row 5.
         BuildDataChatLayout();
         // The send box grows with its text (up to six lines).
         NewMessageTextBox.TextChanged += delegate { FitInputBox(); };
         NewMessageTextBox.ClientSizeChanged += delegate { FitInputBox(); };
      }

      /// <summary>
      /// Control.Bottom is relative to the current view, so adding viewTop turns each child's
      /// bottom into content coordinates. Example: a row whose Bottom is 300 while the view is
      /// scrolled 200 px down ends at content y 500, so end becomes 506.
      /// </summary>
      private void ScrollChatToEnd()
      {
         // Find the bottom of the conversation right now.
         int viewTop = -ChatHistoryPanel.AutoScrollPosition.Y;
         int end = 0;
         foreach (Control c in ChatHistoryPanel.Controls)
            end = Math.Max(end, c.Bottom + viewTop);
         end += 6;
         // AutoScrollMinSize persists: a scroll position past it is clamped
         // back down on the next rebuild or refresh. Then scroll into that
         // range.
         ChatHistoryPanel.AutoScrollMinSize = new Size(0, end);
         // A scroll position past the reachable range is clamped, so this lands the view at the
         // very bottom.
         ChatHistoryPanel.AutoScrollPosition = new Point(0, end);
      }

      // Grows the send box with its text - about one and a half lines, up to
      // six lines - then holds there and scrolls within. Manual breaks count
      // too (a trailing one adds its new empty line only while measuring).
      private void FitInputBox()
      {
         // Does nothing until BuildDataChatLayout has added row 5, and while the box is still too
         // narrow to give a useful measurement.
         if (tableLayoutPanel1.RowStyles.Count < 6 || NewMessageTextBox.ClientSize.Width < 20)
            return;
         String t = NewMessageTextBox.Text;
         if (t.EndsWith("\n"))
            t += " ";
         int w = NewMessageTextBox.ClientSize.Width - 2;
         // The height of one line, taken from a sample that has both a tall letter and one with a
         // descender.
         int lineH = TextRenderer.MeasureText("Ag", NewMessageTextBox.Font).Height;
         int textH = t.Length == 0
            ? lineH
            : TextRenderer.MeasureText(t, NewMessageTextBox.Font, new Size(w, int.MaxValue),
               TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak).Height;
         // Example: with lineH 15 and textH 50, ceil(3.33) gives 4 lines, so want = max(40,
         // 4*15+16) = 76. An empty box counts as one line, 31 px, so the 40 px minimum wins.
         int lines = Math.Max(1, Math.Min(InputMaxLines, (int)Math.Ceiling((double)textH / lineH)));
         int want = Math.Max(InputMinRowHeight, lines * lineH + 16);
         // The scroll bar appears only when the text is taller than six full lines; below that the
         // row grows instead.
         bool overflow = textH > InputMaxLines * lineH;
         NewMessageTextBox.ScrollBars = overflow ? ScrollBars.Vertical : ScrollBars.None;
         RowStyle row = tableLayoutPanel1.RowStyles[5];
         // The style is replaced only when its height really changes, so typing within the same
         // line does not reset the row on every key.
         if (row.SizeType != SizeType.Absolute || (int)row.Height != want)
            tableLayoutPanel1.RowStyles[5] = new RowStyle(SizeType.Absolute, want);
      }

      // Adds drift/ask/status rows to the base layout at run time: six rows -
      // title, drift bar, history, ask panel, thinking, send row at the
      // bottom - every extra row collapsed while unused.
      private void BuildDataChatLayout()
      {
         // Fills row 3 and stays hidden until ShowAskPanel puts a panel in it.
         _askHost = new Panel() {Dock = DockStyle.Fill, Margin = new Padding(3, 0, 3, 0), Visible = false};

         _driftHost = new FlowLayoutPanel() {Dock = DockStyle.Fill, Margin = new Padding(3, 0, 3, 0), Visible = false,
            WrapContents = true, BackColor = Color.FromArgb(255, 250, 230),
            BorderStyle = BorderStyle.FixedSingle, Padding = new Padding(4)};
         _driftLabel = new Label() {AutoSize = true, Margin = new Padding(2, 2, 2, 4)};
         Button useBtn = new Button() {Text = "Use that", AutoSize = true};
         Button keepBtn = new Button() {Text = "Keep this scope", AutoSize = true};
         // "Use that" adopts the candidate scope; "Keep this scope" only hides the bar and forgets
         // the candidate, leaving the session's scope as it was.
         useBtn.Click += delegate { UseDriftScope(); };
         keepBtn.Click += delegate { HideDrift(); };
         _driftHost.Controls.Add(_driftLabel); _driftHost.Controls.Add(useBtn); _driftHost.Controls.Add(keepBtn);

         // Long scope lines clip at the right instead of widening the column.
         TitleSelectionLabel.AutoSize = false;
         TitleSelectionLabel.AutoEllipsis = true;
         TitleSelectionLabel.Dock = DockStyle.Fill;

         // The controls are moved first and the two new row styles inserted afterwards; the end
         // layout is title 0, drift 1, history 2, ask 3, status/thinking 4, send 5.
         tableLayoutPanel1.SuspendLayout();
         tableLayoutPanel1.SetRow(TextInputTableLayoutPanel, 5);     // send row to bottom - row 4 stays for the status line
         tableLayoutPanel1.SetRow(ThinkingTableLayoutPanel, 4);      // thinking row next to it
         tableLayoutPanel1.SetRow(ChatHistoryPanel, 2);              // history after the new bars
         // Inserting shifts the designer's styles: [50, 100%, 20, 40] becomes [50, 0, 100%, 20,
         // 40] and after the next insert [50, 0, 100%, 0, 20, 40], so the history keeps its 100%
         // row and the send row keeps 40 px until FitInputBox resizes it.
         tableLayoutPanel1.RowStyles.Insert(1, new RowStyle(SizeType.Absolute, 0)); // drift bar row
         tableLayoutPanel1.RowStyles.Insert(3, new RowStyle(SizeType.Absolute, 0)); // ask panel row
         tableLayoutPanel1.RowCount = 6;
         tableLayoutPanel1.Controls.Add(_driftHost, 0, 1);
         tableLayoutPanel1.Controls.Add(_askHost, 0, 3);
         tableLayoutPanel1.RowStyles[4] = new RowStyle(SizeType.Absolute, 20);   // status line height (text stays left; no wrap)
         tableLayoutPanel1.ResumeLayout(true);
      }

      // Sets the status line shown at the end of the chat; null text removes
      // it.
      private void SetStatus(String sText)
      {
         // Stored first, so that a rebuild during the turn recreates the row with this text.
         _statusText = sText;
         if (sText == null)
         {
            // The turn is over: the status line leaves the conversation.
            if (_statusBox != null && _statusBox.Parent != null)
            {
               // The box sits inside the row panel made by AddControlRow, so the row is removed
               // and disposed, and disposing it takes the box and its Stop button along.
               Control row = _statusBox.Parent;
               ChatHistoryPanel.Controls.Remove(row);
               row.Dispose();
            }
            _statusBox = null;
            _statusLabel = null;
            return;
         }
         // A box that is missing, disposed or detached (as after a rebuild cleared the panel) gets
         // a new row; otherwise only the text and heights change.
         if (_statusBox == null || _statusBox.IsDisposed || _statusBox.Parent == null)
            AddStatusRow();
         else
            FitStatusRow();
         ScrollChatToEnd();
      }

      // A rounded box painted in the given colours; its height is kept by
      // the caller.
      private DoubleBufferedPanel NewRoundedBox(int nWidth, Color Fill, Color? Outline)
      {
         // The transparent back colour lets the row's background show around the rounded corners,
         // and Resize invalidates so the shape repaints at the new size.
         DoubleBufferedPanel Box = new DoubleBufferedPanel() {Width = nWidth, BackColor = Color.Transparent};
         Box.Resize += delegate { Box.Invalidate(); };
         Box.Paint += delegate(Object s, PaintEventArgs pe)
         {
            AiBubbleStyle.PaintRounded(pe.Graphics, new Rectangle(0, 0, Box.Width, Box.Height), Fill, Outline, 14);
         };
         return Box;
      }

      // The status line as a row of the chat itself: it scrolls with the
      // conversation and stays at its foot.
      private void AddStatusRow()
      {
         // Width available to a row: the panel's client width less 8 px of margin and a vertical
         // scroll bar's width, reserved whether or not the bar shows.
         int outerW = ChatHistoryPanel.ClientSize.Width - 8 - SystemInformation.VerticalScrollBarWidth;
         // 78% of that width and never under 240 px; for example, an outerW of 500 gives a 390 px
         // box.
         _statusBox = NewRoundedBox(Math.Max(240, (int)(outerW * 0.78)),
            AiBubbleStyle.ThinkingFill, AiBubbleStyle.ThinkingInk);
         _statusLabel = new Label() {AutoSize = false, Font = new Font("Segoe UI", 9.5f, FontStyle.Italic),
            ForeColor = AiBubbleStyle.ThinkingInk, BackColor = Color.Transparent, Location = new Point(10, 6)};
         Button stopBtn = new AiBubbleButton() {Text = "Stop", Size = new Size(56, 24), Ink = AiBubbleStyle.ThinkingInk, Surface = AiBubbleStyle.ThinkingFill};
         // Stop only asks the session to cancel; the row stays until SendDataMessageAsync clears
         // _statusText after the turn returns.
         stopBtn.Click += delegate { if (DataSession != null) DataSession.Cancel(); };
         _statusBox.Controls.Add(_statusLabel);
         _statusBox.Controls.Add(stopBtn);
         // Sized before AddControlRow, which takes the row height from the box's height.
         FitStatusRow();
         AddControlRow(_statusBox);
      }

      // Text + Stop control + box height for the current status text.
      private void FitStatusRow()
      {
         // Text width leaves room for the left padding and the 56 px Stop button with its margins;
         // a 390 px box gives 390-8-56-16 = 310 px.
         int textW = _statusBox.Width - 8 - 56 - 16;
         _statusLabel.Text = _statusText;
         int textH = MeasureTextHeight(_statusText, _statusLabel.Font, textW);
         _statusLabel.Size = new Size(textW, textH);
         // At least 36 px, so the 24 px button placed 6 px down always fits; longer text makes the
         // box taller.
         _statusBox.Height = Math.Max(textH + 12, 36);
         // The Stop button is found as the box's first Button child.
         _statusBox.Controls.OfType<Button>().First().Location = new Point(_statusBox.Width - 56 - 8, 6);
         if (_statusBox.Parent != null)
         {
            // The row panel stays 6 px taller than the box, matching the 3 px above and below that
            // AddControlRow gives.
            _statusBox.Parent.Height = _statusBox.Height + 6;
            ScrollChatToEnd();
         }
         _statusBox.Invalidate();
         if (_statusBox.Parent != null) _statusBox.Parent.Invalidate(true);
         ChatHistoryPanel.Invalidate(true);
         // Update forces the pending paint now instead of waiting for the message loop.
         ChatHistoryPanel.Update();
      }

      // Each adopted chat runs its own database connection and model, so it
      // gets its own control instance - a tab switch merely shows the
      // matching existing one.
      public void SetDataChat(AiDataChatSession Session)
      {
         DataSession = Session;
         AiModelSet = Session.Model;
         AiModelSet.OnChatNotice = null;     // replies arrive on the UI thread now
         if (AiModelSet.AiChatLog != null)
            AiModelSet.AiChatLog.AiChatReplyDisplayType = AiChatReplyDisplayType.AiPublicReply;
         TitleModelLabel.Text = AiModelSet.GetName() + "," + AiModelSet.GetProviderName() + "/" + AiModelSet.GetModelName();
         RefreshScopeBar();
         BuildTitleMenu();
         NewMessageTextBox.Text = "";
         NewMessageTextBox.Enabled = true;
         SendBtn.Enabled = true;
         // EM_SETCUEBANNER sets the grey hint text of an empty edit box, and wParam 1 keeps it
         // shown while the box has focus; without a handle yet this is skipped and the Load
         // handler sets it once the handle exists.
         if (NewMessageTextBox.IsHandleCreated)
            SendMessage(NewMessageTextBox.Handle, EM_SETCUEBANNER, (IntPtr)1,
               "Ask about your data, for example: How many hours were logged last month?");
         // A second SetDataChat on the same instance keeps the running timer instead of adding
         // another one.
         if (_expiryTimer == null)
         {
            _expiryTimer = new System.Windows.Forms.Timer() {Interval = 30000};
            _expiryTimer.Tick += delegate
            {
               RefreshProposalBubbles();
               if (DataSession != null && !DataSession.IsRunning && !_chatClosed)
                  RefreshScopeBar();      // the "Last edited" age words turn over across midnight
            };
            _expiryTimer.Start();
            // The timer is stopped and freed together with the control.
            this.Disposed += delegate
            {
               _expiryTimer.Stop();
               _expiryTimer.Dispose();
            };
         }
         // Replays the new session's log from the top; the old scroll position is not kept.
         RebuildBubbles();
         NewMessageTextBox.Focus();
      }

      /// <summary>
      /// The line is built from DescribeScope: the base line, then the drift in parentheses, then
      /// the age unless the kind is "None", then a warning when stale. Example: Line "L", Drift
      /// "D", Kind "Project", Age "A" and Stale false give "L (D), A".
      /// </summary>
      public void RefreshScopeBar()
      {
         if (DataSession == null)
            return;
         AiScopeInfo info = DataSession.DescribeScope();
         String line = info.Line + (info.Drift.Length > 0 ? " (" + info.Drift + ")" : "");
         if (info.Kind != "None" && info.Age.Length > 0)
            line += ", " + info.Age;
         if (info.Stale)
            line += ". Check that this is still what you mean.";
         TitleSelectionLabel.Text = line;
         _titleToolTip.SetToolTip(TitleSelectionLabel, line);
      }

      // Hook called by the main window when its selected record changes.
      // The check runs after a short idle pause, never per keystroke (so
      // arrowing down the Projects list checks only the row it lands on),
      // and never interrupts a running turn.
      public void OnMainSelectionChanged(BaseDataSet Recordset)
      {
         if (DataSession == null || IsDisposed || Recordset == null)
            return;
         String sGuid = Recordset.GetGUID();
         if (String.IsNullOrEmpty(sGuid))
            return;
         // Only the newest GUID is kept; restarting the timer below moves the check to 500 ms
         // after the last change.
         _pendingSelectionId = sGuid;
         if (_selectionTimer == null)
         {
            _selectionTimer = new System.Windows.Forms.Timer();
            _selectionTimer.Interval = 500;
            _selectionTimer.Tick += delegate
            {
               _selectionTimer.Stop();
               CheckMainSelection();
            };
            this.Disposed += delegate
            {
               _selectionTimer.Stop();
               _selectionTimer.Dispose();
            };
         }
         // Stop followed by Start restarts the countdown from zero.
         _selectionTimer.Stop();
         _selectionTimer.Start();
      }

      private void CheckMainSelection()
      {
         // Taken and cleared first, so the same selection is checked at most once whatever the
         // outcome.
         String sGuid = _pendingSelectionId;
         _pendingSelectionId = "";
         // During a running turn the check is dropped, and the selection is not tried again when
         // the turn ends.
         if (DataSession == null || DataSession.IsClosed || DataSession.IsRunning || IsDisposed
            || String.IsNullOrEmpty(sGuid))
            return;
         String ProjId = AiToolSet.ProjectIdOfRecord(new AiToolContext(Program.GlobalVars), sGuid);
         if (ProjId.Length == 0)
            return;       // unknown types keep the current scope
         AiScopeRequest req = new AiScopeRequest() {Kind = "Project", ProjectId = ProjId, Origin = "main window"};
         // A non-null description means the main window points somewhere else; the bar then shows
         // it and replaces any earlier candidate.
         AiScopeInfo info = DataSession.DescribeCandidate(req);
         if (info == null)
         {
            HideDrift();      // the outcome matches the scope already
            return;
         }
         _driftRequest = req;
         _driftLabel.MaximumSize = new Size(Math.Max(120, _driftHost.ClientSize.Width - 16), 0);  // wraps at the bar's inner width
         _driftLabel.Text = "The main window now shows " + info.Description + ". Use it as the scope?";
         _driftHost.Visible = true;
         // Row 1 opens to a fixed 84 px, whatever the length of the text.
         tableLayoutPanel1.RowStyles[1] = new RowStyle(SizeType.Absolute, 84);
      }

      private void HideDrift()
      {
         _driftRequest = null;
         _driftHost.Visible = false;
         tableLayoutPanel1.RowStyles[1] = new RowStyle(SizeType.Absolute, 0);
      }

      private void UseDriftScope()
      {
         if (DataSession == null || _driftRequest == null)
            return;
         // A non-empty notice is shown and the bar stays up with its candidate; an empty one hides
         // the bar, refreshes the title line and replays the transcript under the new scope.
         String sNotice = DataSession.ChangeScope(_driftRequest);
         if (sNotice.Length > 0)
            MessageBox.Show(FindForm(), sNotice, "AI Chat", MessageBoxButtons.OK, MessageBoxIcon.Information);
         else
         {
            HideDrift();
            RefreshScopeBar();
            RebuildBubbles();
         }
      }

      // Called by the main window's Stop command while this chat is active.
      public void CancelDataTurn()
      {
         if (DataSession != null)
            DataSession.Cancel();
      }

      // Rebuilds the open proposal bubble(s) when their state changed. The
      // refresh runs from a timer tick, so it rebuilds only when this chat
      // form is the active form.
      private void RefreshProposalBubbles()
      {
         if (DataSession == null || IsDisposed || !IsHandleCreated)
            return;
         Form me = FindForm();
         if (me == null || Form.ActiveForm != me)
            return;
         bool bChanged = false;
         // Each proposal bubble sits one level down, inside its row panel, so the scan walks the
         // rows and then their children.
         foreach (Control outer in ChatHistoryPanel.Controls)
            foreach (Control c in outer.Controls)
               if (c is AiProposalBubbleControl pb && pb.RefreshIfChanged())
                  bChanged = true;
         // However many bubbles changed, the transcript is rebuilt once, and only through the
         // queue.
         if (bChanged)
            QueueRebuild();
      }

      // A rebuild queued by the proposal bubble's own Button.Click must defer:
      // rebuilding from inside the control's click would dispose the control
      // that just signalled it.
      private void QueueRebuild()
      {
         if (_rebuildQueued || IsDisposed || !IsHandleCreated)
            return;
         _rebuildQueued = true;
         // BeginInvoke posts the rebuild to run after the current event returns; the flag is
         // cleared inside, so a later change can queue again, and the rebuild keeps the scroll
         // position.
         BeginInvoke((Action)delegate
         {
            _rebuildQueued = false;
            if (!IsDisposed)
               RebuildBubbles(true);
         });
      }

      /// <summary>
      /// Adds one bubble straight to the panel without writing to the chat log, so the next rebuild
      /// drops it unless the log holds the same reply.
      /// </summary>
      public void AddTextToHistory(String sText, String sParticipant, Boolean bAddCrLf = true)
      {
         AddBubble(sText, sParticipant);
      }

      private void RebuildBubbles(Boolean bKeepScroll = false)
      {
         if (_rebuilding) return;
         _rebuilding = true;

         // Read before the rows are removed, so that bKeepScroll can put the view back afterwards.
         int currentViewTop = -ChatHistoryPanel.AutoScrollPosition.Y;

         try
         {
            // Dispose the removed children wholesale.
            foreach (Control c in ChatHistoryPanel.Controls.Cast<Control>().ToList())
            {
               ChatHistoryPanel.Controls.Remove(c);
               c.Dispose();
            }

            // With no model or no log the panel is left empty, and the finally block still clears
            // the flag.
            if (AiModelSet == null || AiModelSet.AiChatLog == null)
               return;

            // Document-order walk: proposal handle, export handle, prose.
            foreach (AiChatReply reply in AiModelSet.GetChatLogSnapshot())
            {
               try
               {
                  // Each reply shows as exactly one kind: a proposal handle wins over an export
                  // handle, and otherwise the public text becomes a bubble.
                  if (!String.IsNullOrEmpty(reply.ProposalHandle))
                     AddProposalBubble(reply.ProposalHandle);
                  else if (!String.IsNullOrEmpty(reply.ExportHandle))
                     AddExportBubble(reply);
                  else
                     AddBubble(reply.GetTextByDisplayType(AiChatReplyDisplayType.AiPublicReply), reply.Participant);
               }
               catch { }     // one bad row does not stop the rebuild
            }

            // The status row, if any, moves to the end.
            _statusBox = null;
            _statusLabel = null;
            if (_statusText != null)
               AddStatusRow();

            // Without bKeepScroll the view stays at the bottom, where the last added row left it.
            if (bKeepScroll)
               ChatHistoryPanel.AutoScrollPosition = new Point(0, currentViewTop);
         }
         finally
         {
            _rebuilding = false;
         }
      }

      // One transcript row: the row panel holds the control and forwards
      // the mouse wheel.
      private void AddControlRow(Control c)
      {
         int outerW = ChatHistoryPanel.ClientSize.Width - 8 - SystemInformation.VerticalScrollBarWidth;
         DoubleBufferedPanel outer = new DoubleBufferedPanel();
         outer.Width = outerW;
         // The row is 6 px taller than its control, which sits 3 px down.
         outer.Height = c.Height + 6;
         c.Location = new Point(0, 3);
         outer.Controls.Add(c);
         outer.MouseWheel += ChatPanel_MouseWheel;
         // Rows stack 4 px apart. The last child's Bottom and the new Location are both
         // view-relative, so appending while scrolled still lands right after the last row.
         int y = 4;
         if (ChatHistoryPanel.Controls.Count > 0)
            y = ChatHistoryPanel.Controls[ChatHistoryPanel.Controls.Count - 1].Bottom + 4;
         outer.Location = new Point(4, y);
         ChatHistoryPanel.Controls.Add(outer);
         ScrollChatToEnd();
      }

      private void AddProposalBubble(String sHandle)
      {
         int outerW = ChatHistoryPanel.ClientSize.Width - 8 - SystemInformation.VerticalScrollBarWidth;
         // 95% of the row width, wider than the 78% used by prose bubbles, and never under 240 px.
         int bubbleW = Math.Max(240, (int)(outerW * 0.95));
         // The callback passes wheel turns from inside the bubble on to the transcript.
         AiProposalBubbleControl bubble = new AiProposalBubbleControl(DataSession, sHandle, bubbleW,
            delegate(MouseEventArgs e) { ChatPanel_MouseWheel(this, e); });
         bubble.StateChanged += delegate { QueueRebuild(); };   // deferred: the bubble signals here
         AddControlRow(bubble);
      }

      private void AddExportBubble(AiChatReply reply)
      {
         int outerW = ChatHistoryPanel.ClientSize.Width - 8 - SystemInformation.VerticalScrollBarWidth;
         DoubleBufferedPanel box = NewRoundedBox(Math.Max(240, (int)(outerW * 0.78)), AiBubbleStyle.AppFill, null);
         // A fixed 62 px: the 18 px name line at top 8 and the 24 px button at top 30 end at 54,
         // plus 8 px below.
         box.Height = 62;
         Label nameLabel = new Label() {AutoSize = false, ForeColor = AiBubbleStyle.AppText, BackColor = Color.Transparent,
            Location = new Point(10, 8), Size = new Size(box.Width - 24, 18),
            Text = reply.ExportFileName + "  (" + reply.ExportRows.ToString("N0") + " rows)"};
         Button btn = new AiBubbleButton() {Text = "Save as...", Size = new Size(90, 24), Location = new Point(10, 30)};
         // Only the handle is captured; the bytes are fetched from the session at click time, so a
         // file that has gone is reported then.
         String sHandle = reply.ExportHandle;
         btn.Click += delegate { SaveExport(sHandle); };
         box.Controls.Add(nameLabel);
         box.Controls.Add(btn);
         AddControlRow(box);
      }

      // Writes the held bytes with a user-chosen name; the Save As dialog takes
      // the file's extension into its filter.
      private void SaveExport(String sHandle)
      {
         // A null result means the session no longer holds a file for this handle.
         AiExportFile file = DataSession.Ctx.TryGetExport(sHandle);
         if (file == null)
         {
            MessageBox.Show(FindForm(), "That file is no longer available (files are kept for 30 minutes). Ask for it again.",
               "Save File", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
         }
         // Extension lower-cased and without its dot; a null or extensionless name gives "" and
         // only the all-files filter. Example: "report.CSV" gives "CSV files (*.csv)|*.csv|All
         // files (*.*)|*.*".
         String ext = Path.GetExtension(file.FileName ?? "").TrimStart('.').ToLowerInvariant();
         using (SaveFileDialog dlg = new SaveFileDialog())
         {
            dlg.FileName = file.FileName;
            dlg.OverwritePrompt = true;
            dlg.Filter = (ext.Length > 0 ? ext.ToUpperInvariant() + " files (*." + ext + ")|*." + ext + "|" : "") + "All files (*.*)|*.*";
            if (dlg.ShowDialog(FindForm()) != DialogResult.OK)
               return;
            try
            {
               File.WriteAllBytes(dlg.FileName, file.Bytes);
               StToaster.ShowInfo("File saved", dlg.FileName, -1);
            }
            catch (Exception ex)
            {
               // Write failures, such as a locked file or missing rights, are shown to the user
               // instead of thrown.
               MessageBox.Show(FindForm(), "Could not save the file: " + ex.Message, "Save File", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
         }
      }

      private void ChatPanel_MouseWheel(Object sender, MouseEventArgs e)
      {
         // One wheel notch is a Delta of 120 and each scroll line moves 20 px. Example: one notch
         // up with 3 lines per notch gives a step of 60, moving the view 60 px toward the top.
         // Integer division drops partial notches.
         int step = (e.Delta / 120) * SystemInformation.MouseWheelScrollLines * 20;
         // Held at 0 at the top; a value past the bottom is clamped by the panel when assigned.
         int newTop = Math.Max(0, -ChatHistoryPanel.AutoScrollPosition.Y - step);
         ChatHistoryPanel.AutoScrollPosition = new Point(0, newTop);
      }

      private int MeasureTextHeight(String text, Font font, int width)
      {
         // Width and result are each kept at least 1, so callers never size a label or text box to
         // zero.
         if (width < 1) width = 1;
         // TextBoxControl with WordBreak measures the text the way a multiline TextBox wraps it,
         // so the height fits the bubble's TextBox.
         Size sz = TextRenderer.MeasureText(
            text,
            font,
            new Size(width, int.MaxValue),
            TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak);
         return Math.Max(1, sz.Height);
      }

      private void AddBubble(String sText, String sParticipant)
      {
         // The participant picks colour and side: "You" is blue on the right, "App" grey, and any
         // other name green on the left.
         bool isYou = (sParticipant == "You");
         bool isApp = (sParticipant == "App");

         int outerW = ChatHistoryPanel.ClientSize.Width - 8 - SystemInformation.VerticalScrollBarWidth;
         int bubbleW = (int)(outerW * 0.78);

         Color bubbleColor = isYou ? Color.FromArgb(0, 70, 160) :
                            isApp ? Color.FromArgb(80, 80, 80) :
                            Color.FromArgb(30, 107, 60);

         Font f = new Font("Segoe UI", 9.5f);
         int textW = bubbleW - 16;
         // The speaker's name goes in front of the text. Line endings become CRLF because a
         // multiline TextBox breaks lines only on CRLF: "a\nb" becomes "a\r\nb", and an existing
         // "\r\n" is not doubled.
         String full = (sParticipant + ": " + sText.Trim()).Replace("\r\n", "\n").Replace("\n", "\r\n");
         int textH = MeasureTextHeight(full, f, textW);
         // 6 px of padding above and below the text.
         int h = textH + 12;

         // A read-only borderless TextBox instead of a Label, so the user can select and copy the
         // text.
         TextBox txt = new TextBox();
         txt.Text = full;
         txt.Font = f;
         txt.ForeColor = Color.White;
         txt.BackColor = bubbleColor;
         txt.ReadOnly = true;
         txt.Multiline = true;
         txt.BorderStyle = BorderStyle.None;
         txt.ScrollBars = ScrollBars.None;
         txt.WordWrap = true;
         txt.TabStop = false;
         txt.Location = new Point(8, 6);
         txt.Size = new Size(textW, textH);
         txt.SelectionLength = 0;
         // Any selection is cleared when focus arrives, so entering the box does not highlight its
         // text.
         txt.Enter += delegate { txt.SelectionLength = 0; };
         txt.MouseWheel += ChatPanel_MouseWheel;

         DoubleBufferedPanel bubble = new DoubleBufferedPanel();
         bubble.BackColor = Color.Transparent;
         bubble.Size = new Size(bubbleW, h);
         bubble.Paint += delegate (Object s, PaintEventArgs pe)
         {
            pe.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            int r = 14;
            // One pixel smaller than the panel, so the right and bottom arcs stay inside its
            // bounds.
            Rectangle rect = new Rectangle(0, 0, bubble.Width - 1, bubble.Height - 1);

            using (System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath())
            {
               // Four 14 px arcs, one per corner clockwise from the top left, joined into one
               // closed rounded shape.
               path.AddArc(rect.X, rect.Y, r, r, 180, 90);
               path.AddArc(rect.Right - r, rect.Y, r, r, 270, 90);
               path.AddArc(rect.Right - r, rect.Bottom - r, r, r, 0, 90);
               path.AddArc(rect.X, rect.Bottom - r, r, r, 90, 90);
               path.CloseFigure();

               using (SolidBrush bub = new SolidBrush(bubbleColor))
               {
                  pe.Graphics.FillPath(bub, path);
               }
            }
         };

         bubble.Controls.Add(txt);
         bubble.MouseWheel += ChatPanel_MouseWheel;

         DoubleBufferedPanel outer = new DoubleBufferedPanel();
         outer.Width = outerW;
         outer.Height = bubble.Height + 6;
         bubble.Top = 3;
         // Your bubbles align to the right edge of the row and all others to the left.
         bubble.Left = isYou ? outer.Width - bubble.Width : 0;
         outer.Controls.Add(bubble);
         outer.MouseWheel += ChatPanel_MouseWheel;

         int y = 4;
         if (ChatHistoryPanel.Controls.Count > 0)
            y = ChatHistoryPanel.Controls[ChatHistoryPanel.Controls.Count - 1].Bottom + 4;

         outer.Location = new Point(4, y);
         ChatHistoryPanel.Controls.Add(outer);
         ScrollChatToEnd();
      }

      public async Task SendNewMessageTextAsync()
      {
         await SendDataMessageAsync(NewMessageTextBox.Text, true);
      }

      // One data-chat submission: pressing Send or a question panel answer.
      // The input controls are off while the session runs; the chat is
      // rebuilt on completion.
      private async Task SendDataMessageAsync(String sText, Boolean bFromInputBox)
      {
         // Empty or blank text, no session or a closed chat sends nothing and leaves the input as
         // it is.
         String msg = (sText ?? "").Trim();
         if (msg.Length == 0 || DataSession == null || _chatClosed)
            return;

         CancellationToken token;
         // BeginTurn decides whether the turn may start; a non-empty return is shown as an App
         // bubble (not logged here, so a rebuild removes it) and the typed text stays in the box.
         String sAdmit = DataSession.BeginTurn(msg, out token);
         if (sAdmit != "")
         {
            AddBubble(sAdmit, "App");
            return;
         }
         if (DataSession.IsClosed)          // the model lacked tool support
         {
            // From here the input stays locked: _chatClosed makes every later send return early.
            _chatClosed = true;
            CloseAskPanel();
            RebuildBubbles();
            NewMessageTextBox.Enabled = false;
            SendBtn.Enabled = false;
            return;
         }
         // Only typed text is cleared; an answer from the ask panel leaves the input box alone.
         if (bFromInputBox)
            NewMessageTextBox.Text = "";
         NewMessageTextBox.Enabled = false;
         SendBtn.Enabled = false;
         if (_askPanel != null) _askPanel.Enabled = false;
         // Set before the rebuild so the replayed transcript ends with the "Thinking..." row.
         _statusText = "Thinking...";
         RebuildBubbles();

         AiTurnOutcome outcome = null;
         try
         {
            // The status callback hands each status to the UI thread with BeginInvoke; a post that
            // fails because the control is going away is swallowed.
            outcome = await DataSession.RunTurnAsync(msg, token, delegate(String sStatus)
            {
               if (IsDisposed || !IsHandleCreated)
                  return;
               try { BeginInvoke((Action)delegate { if (!IsDisposed) SetStatus(sStatus); }); } catch { }
            });
         }
         catch { }
         if (IsDisposed || !IsHandleCreated)
            return;
         _statusText = null;          // the status line had its turn
         RebuildBubbles();
         // Checked in order: an asking outcome with a panel shows it, a done outcome closes any
         // panel, and otherwise a pending question on the model is shown when no panel is up.
         if (outcome != null && outcome.State == "ask" && outcome.Panel != null)
            ShowAskPanel(outcome.Panel);
         else if (outcome != null && outcome.State == "done")
            CloseAskPanel();
         else if (_askPanel == null && DataSession.Model.PendingPanel != null
            && DataSession.Model.PendingPanel.IsQuestion)
            ShowAskPanel(DataSession.Model.PendingPanel);   // a closed tab kept its asking panel
         if (_askPanel != null) _askPanel.Enabled = true;
         NewMessageTextBox.Enabled = true;
         SendBtn.Enabled = true;
         RefreshScopeBar();
         NewMessageTextBox.Focus();
      }

      private void ShowAskPanel(AiLoopResult Questions)
      {
         CloseAskPanel();
         _askPanel = new AiAskPanelControl(Questions) {Dock = DockStyle.Fill};
         // The answer is sent as the next message of the chat.
         _askPanel.Answered += delegate(String sReply) { SendDataMessageAsync(sReply, false); };
         _askHost.Controls.Add(_askPanel);
         _askHost.Visible = true;
         // Row 3 opens to the panel's own height plus 4 px.
         tableLayoutPanel1.RowStyles[3] = new RowStyle(SizeType.Absolute, _askPanel.Height + 4);
      }

      private void CloseAskPanel()
      {
         if (_askPanel != null)
         {
            _askHost.Controls.Remove(_askPanel);
            _askPanel.Dispose();
            _askPanel = null;
         }
         _askHost.Visible = false;
         // Row 3 collapses to 0 px whether or not a panel was open.
         tableLayoutPanel1.RowStyles[3] = new RowStyle(SizeType.Absolute, 0);
      }

      // Shows or hides the thinking indicator.
      private void SetThinking(bool thinking)
      {
         ThinkingTableLayoutPanel.Visible = thinking;
      }

      // Screen rectangle of the input box.
      internal Rectangle GetNewMessageTextBoxScreenBounds()
      {
         // The top-left corner is turned into screen coordinates; the size is the box's outer
         // size.
         return new Rectangle(NewMessageTextBox.PointToScreen(Point.Empty), NewMessageTextBox.Size);
      }

      private void AiChatUserControl_Load(object sender, EventArgs e)
      {
         // The raster chat image as the title logo.
         TitlePictureBox.BackgroundImage = Images.GetImageByPreferredSizeStatic(Images.CHAT, 256);
         TitlePictureBox.BackgroundImageLayout = ImageLayout.Zoom;
         // With no session both inputs stay disabled, so a preview cannot send.
         if (DataSession == null)            // preview / designer
         {
            NewMessageTextBox.Enabled = false;
            SendBtn.Enabled = false;
         }
         else if (NewMessageTextBox.IsHandleCreated)
            SendMessage(NewMessageTextBox.Handle, EM_SETCUEBANNER, (IntPtr)1,
               "Ask about your data, for example: How many hours were logged last month?");
         // Built here too, so a title click works before SetDataChat; SetDataChat builds it again,
         // replacing this strip.
         BuildTitleMenu();
      }

      private void BuildTitleMenu()
      {
         // A new strip on every call; the click handler reads _titleMenu when clicked, so it shows
         // the newest one.
         _titleMenu = new ContextMenuStrip();
         _titleMenu.Items.Add("Show AI Message List", null, TitleMenu_ShowMessageList_Click);
         // The lambdas capture this, so each item uses DataSession as it is at click time, not
         // when the menu was built.
         _titleMenu.Items.Add("Show Tool Calls", null, delegate { AiChatTextForms.ShowToolCalls(FindForm(), DataSession); });
         _titleMenu.Items.Add("Show Diagnostics", null, delegate { AiChatTextForms.ShowDiagnostics(FindForm(), DataSession, false); });
         _titleMenu.Items.Add("Show Diagnostics (with data) (contains your data)", null, delegate { AiChatTextForms.ShowDiagnostics(FindForm(), DataSession, true); });
         _titleMenu.Items.Add("Show AI Model Values", null, TitleMenu_ShowModelValues_Click);
         if (!_titleMenuWired)        // the handler wired once, not per model
         {
            _titleMenuWired = true;
            TitlePictureBox.Click += TitlePictureBox_Click;
         }
      }

      private void TitlePictureBox_Click(object sender, EventArgs e)
      {
         // Opens at the cursor, converted into the picture box's own coordinates.
         _titleMenu.Show(TitlePictureBox, TitlePictureBox.PointToClient(Cursor.Position));
      }

      private void TitleMenu_ShowMessageList_Click(object sender, EventArgs e)
      {
         ShowMessageList();
      }

      private void TitleMenu_ShowModelValues_Click(object sender, EventArgs e)
      {
         MessageBox.Show(AiModelSet?.GetModelValuesAsString() ?? "(No model)", "AI Model Values", MessageBoxButtons.OK, MessageBoxIcon.Information);
      }

      public void ShowMessageList()
      {
         String s = AiModelSet?.GetMessagesAsString() ?? "(No messages)";
         Form f = new Form();
         f.StartPosition = FormStartPosition.CenterScreen;
         f.Size = new Size(700, 500);
         f.Text = "AI Message List";
         // Lists longer than 30 lines open 800 px tall instead of 500.
         if (s.Split('\n').Length > 30)
            f.Size = new Size(f.Size.Width, 800);
         TextBox b = new TextBox();
         b.Font = new Font("Arial", 10);
         b.Text = s;
         b.Multiline = true;
         b.ReadOnly = true;
         b.ScrollBars = ScrollBars.Both;
         b.Dock = DockStyle.Fill;
         f.Controls.Add(b);
         // A hidden 0x0 button carries the Cancel role, so Esc closes the form.
         Button esc = new Button();
         esc.Size = new Size(0, 0);
         esc.TabStop = false;
         f.Controls.Add(esc);
         f.CancelButton = esc;
         // Modal: the call returns only after the form is closed.
         f.ShowDialog();
      }

      private void NewMessageTextBox_KeyDown(object sender, KeyEventArgs e)
      {
         // Enter sends and Shift+Enter inserts a new line; suppressing the key press keeps the
         // Enter newline out of the box.
         if (e.KeyCode == Keys.Return && !e.Shift)
         {
            e.SuppressKeyPress = true;
            // PerformClick goes through the same Click handler as pressing the button.
            SendBtn.PerformClick();
         }
      }

      private void SendBtn_Click(object sender, EventArgs e)
      {
         // The task is discarded, so the click returns at once while the send runs on with its own
         // handling around the turn.
         _ = SendNewMessageTextAsync();
      }

      protected override void Dispose(bool disposing)
      {
         // The two timers are freed by their own Disposed handlers, not here.
         if (disposing && components != null)
            components.Dispose();
         base.Dispose(disposing);
      }

      /// <summary>
      /// Designer layout with four rows; BuildDataChatLayout later reorders them and adds two more,
      /// so the row numbers here are not the ones used at run time.
      /// </summary>
      private void InitializeComponent()
      {
         tableLayoutPanel1 = new TableLayoutPanel();
         tableLayoutPanel2 = new TableLayoutPanel();
         TitlePictureBox = new PictureBox();
         tableLayoutPanel4 = new TableLayoutPanel();
         TitleModelLabel = new Label();
         TitleSelectionLabel = new Label();
         ChatHistoryPanel = new Panel();
         TextInputTableLayoutPanel = new TableLayoutPanel();
         SendBtn = new Button();
         NewMessageTextBox = new TextBox();
         ThinkingTableLayoutPanel = new TableLayoutPanel();
         ThinkingLabel = new Label();
         tableLayoutPanel1.SuspendLayout();
         tableLayoutPanel2.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)TitlePictureBox).BeginInit();
         tableLayoutPanel4.SuspendLayout();
         TextInputTableLayoutPanel.SuspendLayout();
         ThinkingTableLayoutPanel.SuspendLayout();
         SuspendLayout();
         // 
         // tableLayoutPanel1
         // 
         tableLayoutPanel1.ColumnCount = 1;
         tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
         tableLayoutPanel1.Controls.Add(tableLayoutPanel2, 0, 0);
         tableLayoutPanel1.Controls.Add(ChatHistoryPanel, 0, 1);
         tableLayoutPanel1.Controls.Add(TextInputTableLayoutPanel, 0, 3);
         tableLayoutPanel1.Controls.Add(ThinkingTableLayoutPanel, 0, 2);
         tableLayoutPanel1.Dock = DockStyle.Fill;
         tableLayoutPanel1.Location = new Point(0, 0);
         tableLayoutPanel1.Name = "tableLayoutPanel1";
         tableLayoutPanel1.RowCount = 4;
         tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
         tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
         tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
         tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
         tableLayoutPanel1.Size = new Size(391, 673);
         tableLayoutPanel1.TabIndex = 0;
         // 
         // tableLayoutPanel2
         // 
         tableLayoutPanel2.ColumnCount = 2;
         tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 50F));
         tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
         tableLayoutPanel2.Controls.Add(TitlePictureBox, 0, 0);
         tableLayoutPanel2.Controls.Add(tableLayoutPanel4, 1, 0);
         tableLayoutPanel2.Dock = DockStyle.Fill;
         tableLayoutPanel2.Location = new Point(3, 3);
         tableLayoutPanel2.Name = "tableLayoutPanel2";
         tableLayoutPanel2.RowCount = 1;
         tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
         tableLayoutPanel2.Size = new Size(385, 44);
         tableLayoutPanel2.TabIndex = 0;
         // 
         // TitlePictureBox
         // 
         TitlePictureBox.Location = new Point(3, 3);
         TitlePictureBox.Name = "TitlePictureBox";
         TitlePictureBox.Size = new Size(44, 38);
         TitlePictureBox.TabIndex = 0;
         TitlePictureBox.TabStop = false;
         // 
         // tableLayoutPanel4
         // 
         tableLayoutPanel4.ColumnCount = 1;
         tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
         tableLayoutPanel4.Controls.Add(TitleModelLabel, 0, 0);
         tableLayoutPanel4.Controls.Add(TitleSelectionLabel, 0, 1);
         tableLayoutPanel4.Dock = DockStyle.Fill;
         tableLayoutPanel4.Location = new Point(53, 3);
         tableLayoutPanel4.Name = "tableLayoutPanel4";
         tableLayoutPanel4.RowCount = 2;
         tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
         tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
         tableLayoutPanel4.Size = new Size(329, 38);
         tableLayoutPanel4.TabIndex = 1;
         // 
         // TitleModelLabel
         // 
         TitleModelLabel.AutoSize = true;
         TitleModelLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
         TitleModelLabel.Location = new Point(3, 0);
         TitleModelLabel.Name = "TitleModelLabel";
         TitleModelLabel.Size = new Size(57, 13);
         TitleModelLabel.TabIndex = 0;
         TitleModelLabel.Text = "AI Model";
         // 
         // TitleSelectionLabel
         // 
         TitleSelectionLabel.AutoSize = true;
         TitleSelectionLabel.Location = new Point(3, 19);
         TitleSelectionLabel.Name = "TitleSelectionLabel";
         TitleSelectionLabel.Size = new Size(147, 13);
         TitleSelectionLabel.TabIndex = 1;
         TitleSelectionLabel.Text = "Select a project to chat about";
         // 
         // ChatHistoryPanel
         // 
         ChatHistoryPanel.AutoScroll = true;
         ChatHistoryPanel.BackColor = Color.WhiteSmoke;
         ChatHistoryPanel.Dock = DockStyle.Fill;
         ChatHistoryPanel.Location = new Point(3, 53);
         ChatHistoryPanel.Name = "ChatHistoryPanel";
         ChatHistoryPanel.Size = new Size(385, 557);
         ChatHistoryPanel.TabIndex = 1;
         // 
         // TextInputTableLayoutPanel
         // 
         TextInputTableLayoutPanel.ColumnCount = 2;
         TextInputTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
         TextInputTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 50F));
         TextInputTableLayoutPanel.Controls.Add(SendBtn, 1, 0);
         TextInputTableLayoutPanel.Controls.Add(NewMessageTextBox, 0, 0);
         TextInputTableLayoutPanel.Dock = DockStyle.Fill;
         TextInputTableLayoutPanel.Location = new Point(3, 636);
         TextInputTableLayoutPanel.Name = "TextInputTableLayoutPanel";
         TextInputTableLayoutPanel.RowCount = 1;
         TextInputTableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
         TextInputTableLayoutPanel.Size = new Size(385, 34);
         TextInputTableLayoutPanel.TabIndex = 2;
         // 
         // SendBtn
         // 
         SendBtn.Dock = DockStyle.Fill;
         SendBtn.Location = new Point(338, 3);
         SendBtn.Name = "SendBtn";
         SendBtn.Size = new Size(44, 28);
         SendBtn.TabIndex = 0;
         SendBtn.Text = "Send";
         SendBtn.UseVisualStyleBackColor = true;
         SendBtn.Click += SendBtn_Click;
         // 
         // NewMessageTextBox
         // 
         NewMessageTextBox.Dock = DockStyle.Fill;
         NewMessageTextBox.Location = new Point(3, 3);
         NewMessageTextBox.Multiline = true;
         NewMessageTextBox.Name = "NewMessageTextBox";
         NewMessageTextBox.Size = new Size(329, 28);
         NewMessageTextBox.TabIndex = 1;
         NewMessageTextBox.KeyDown += NewMessageTextBox_KeyDown;
         // 
         // ThinkingTableLayoutPanel
         // 
         ThinkingTableLayoutPanel.ColumnCount = 2;
         ThinkingTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 30F));
         ThinkingTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
         ThinkingTableLayoutPanel.Controls.Add(ThinkingLabel, 1, 0);
         ThinkingTableLayoutPanel.Dock = DockStyle.Fill;
         ThinkingTableLayoutPanel.Location = new Point(3, 616);
         ThinkingTableLayoutPanel.Name = "ThinkingTableLayoutPanel";
         ThinkingTableLayoutPanel.RowCount = 1;
         ThinkingTableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
         ThinkingTableLayoutPanel.Size = new Size(385, 14);
         ThinkingTableLayoutPanel.TabIndex = 3;
         ThinkingTableLayoutPanel.Visible = false;
         // 
         // ThinkingLabel
         // 
         ThinkingLabel.AutoSize = true;
         ThinkingLabel.Dock = DockStyle.Fill;
         ThinkingLabel.Font = new Font("Segoe UI", 8.25f, FontStyle.Italic);
         ThinkingLabel.ForeColor = Color.Gray;
         ThinkingLabel.Location = new Point(33, 0);
         ThinkingLabel.Name = "ThinkingLabel";
         ThinkingLabel.Size = new Size(349, 14);
         ThinkingLabel.TabIndex = 0;
         ThinkingLabel.Text = "AI is thinking…";
         ThinkingLabel.TextAlign = ContentAlignment.MiddleLeft;
         // 
         // AiChatUserControl
         // 
         AutoScaleDimensions = new SizeF(6F, 13F);
         AutoScaleMode = AutoScaleMode.Font;
         Controls.Add(tableLayoutPanel1);
         Name = "AiChatUserControl";
         Size = new Size(391, 673);
         Load += AiChatUserControl_Load;
         tableLayoutPanel1.ResumeLayout(false);
         tableLayoutPanel2.ResumeLayout(false);
         ((System.ComponentModel.ISupportInitialize)TitlePictureBox).EndInit();
         tableLayoutPanel4.ResumeLayout(false);
         tableLayoutPanel4.PerformLayout();
         TextInputTableLayoutPanel.ResumeLayout(false);
         TextInputTableLayoutPanel.PerformLayout();
         ThinkingTableLayoutPanel.ResumeLayout(false);
         ThinkingTableLayoutPanel.PerformLayout();
         ResumeLayout(false);
      }

      private System.ComponentModel.IContainer components;
      private TableLayoutPanel tableLayoutPanel1;
      private TableLayoutPanel tableLayoutPanel2;
      private PictureBox TitlePictureBox;
      private Panel ChatHistoryPanel;
      private TableLayoutPanel TextInputTableLayoutPanel;
      private Button SendBtn;
      private TextBox NewMessageTextBox;
      private TableLayoutPanel tableLayoutPanel4;
      private Label TitleModelLabel;
      private Label TitleSelectionLabel;
      private TableLayoutPanel ThinkingTableLayoutPanel;
      private Label ThinkingLabel;

      // Auto: SendMessageW on Windows; under Mono the ANSI name, the one its user32 stand-in has (Unicode found none and threw).
      [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "SendMessage")]
      private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);
      /// <summary>
      /// The edit-control message that sets an edit box's grey hint text.
      /// </summary>
      private const int EM_SETCUEBANNER = 0x1501;
      private const int InputMinRowHeight = 40;   // one and a half lines
      /// <summary>
      /// The send box grows up to this many lines and scrolls once the text is taller.
      /// </summary>
      private const int InputMaxLines = 6;
   }
}
