using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using cysafen;

namespace st
{
   // The chat title menu's read-only windows: tool calls, diagnostics, and all
   // rows of a proposal.
   public static class AiChatTextForms
   {
      public static void ShowToolCalls(Form Owner, AiDataChatSession Session)
      {
         StringBuilder sb = new StringBuilder();
         if (Session != null)
            foreach (AiToolCallRecord C in Session.Model.GetToolCallLog())
               sb.AppendLine("Turn " + C.Turn + ", round " + C.Round + ": " + C.Name + " " + C.Arguments
                  + "  (" + C.ElapsedMs + " ms, " + C.ResultChars + " chars" + (C.bError ? ", error" : "") + ")");
         ShowText(Owner, "AI Tool Calls", sb.Length == 0 ? "(No tool calls)" : sb.ToString());
      }

      public static void ShowDiagnostics(Form Owner, AiDataChatSession Session, bool bWithData)
      {
         String s = Session == null ? "(No chat)" : Session.Model.GetDiagnosticsText(Session.Ctx, bWithData);
         ShowText(Owner, bWithData ? "AI Diagnostics (with data)" : "AI Diagnostics", s);
      }

      public static void ShowProposalRows(Form Owner, AiProposal P)
      {
         Form f = NewWindow("Proposed change: " + P.Rows.Count + " rows");
         DataGridView G = AiProposalBubbleControl.NewGrid();
         AiProposalBubbleControl.FillGrid(G, P, P.Rows.Count);
         G.Dock = DockStyle.Fill;
         f.Controls.Add(G);
         f.ShowDialog(Owner);
      }

      // A read-only text window; Esc closes it.
      private static void ShowText(Form Owner, String sTitle, String s)
      {
         Form f = NewWindow(sTitle);
         TextBox b = new TextBox() {Font = new Font("Consolas", 9), Text = s.Replace("\r\n", "\n").Replace("\n", "\r\n"),
            Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill};
         f.Controls.Add(b);
         f.ShowDialog(Owner);
      }

      private static Form NewWindow(String sTitle)
      {
         Form f = new Form() {StartPosition = FormStartPosition.CenterParent, Size = new Size(800, 600), Text = sTitle};
         Button esc = new Button() {Size = new Size(0, 0), TabStop = false};
         esc.Click += delegate { f.Close(); };
         f.Controls.Add(esc);
         f.CancelButton = esc;
         return f;
      }
   }
}
