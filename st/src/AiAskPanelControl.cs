using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using cysafen;

namespace st
{
   // The AI's ask_user questions under the chat: each question with its options
   // (A, B, ...) and an Other box. Send raises Answered with the reply in the form
   // AiAskPanel.ToToolResult reads ("1a, 2 other: by region").
   public class AiAskPanelControl : UserControl
   {
      public event Action<String> Answered;

      private readonly AiLoopResult _panel;
      private readonly List<List<RadioButton>> _choices = new List<List<RadioButton>>();
      private readonly List<TextBox> _others = new List<TextBox>();
      private readonly TextBox _freeText;

      public AiAskPanelControl(AiLoopResult Questions)
      {
         _panel = Questions;
         BackColor = AiBubbleStyle.ThinkingFill;
         Font = new Font("Segoe UI", 9f);
         int y = 6;
         for (int n = 0; n < Questions.Items.Count; n++)
         {
            AiAskItem Q = Questions.Items[n];
            Label L = new Label() {AutoSize = true, Text = (n + 1) + ". " + Q.Question, Location = new Point(8, y),
               Font = new Font(Font, FontStyle.Bold), ForeColor = AiBubbleStyle.ThinkingInk};
            Controls.Add(L);
            y += 22;
            // Each question's options are a group of their own.
            Panel group = new Panel() {Location = new Point(8, y), AutoSize = false};
            List<RadioButton> opts = new List<RadioButton>();
            int gy = 0;
            for (int i = 0; i < Q.Options.Count; i++)
            {
               RadioButton R = new RadioButton() {AutoSize = true, Text = (char)('A' + i) + ") " + Q.Options[i],
                  Location = new Point(12, gy), Checked = (i == Q.Default)};
               group.Controls.Add(R);
               opts.Add(R);
               gy += 22;
            }
            RadioButton Other = new RadioButton() {AutoSize = true, Text = "Other:", Location = new Point(12, gy)};
            TextBox T = new TextBox() {Location = new Point(80, gy - 2), Width = 260};
            T.TextChanged += delegate { if (T.Text.Length > 0) Other.Checked = true; };
            group.Controls.Add(Other);
            group.Controls.Add(T);
            opts.Add(Other);
            gy += 26;
            group.Size = new Size(360, gy);
            Controls.Add(group);
            _choices.Add(opts);
            _others.Add(T);
            y += gy;
         }
         if (Questions.Items.Count == 0)
         {
            // A question without items is answered in the user's own words.
            _freeText = new TextBox() {Location = new Point(8, y), Width = 340};
            Controls.Add(_freeText);
            y += 28;
         }
         if (Questions.PanelTruncated)
         {
            Controls.Add(new Label() {AutoSize = true, Text = "More questions follow once these are answered.",
               Location = new Point(8, y), ForeColor = AiBubbleStyle.ThinkingInk});
            y += 20;
         }
         Button Send = new Button() {Text = "Send", Size = new Size(80, 26), Location = new Point(8, y)};
         Send.Click += Send_Click;
         Controls.Add(Send);
         y += 32;
         Height = y;
      }

      // The reply text: a letter per answered question, or Other with its words.
      public String BuildReply()
      {
         if (_freeText != null)
            return _freeText.Text.Trim();
         List<String> parts = new List<String>();
         for (int n = 0; n < _choices.Count; n++)
         {
            List<RadioButton> opts = _choices[n];
            int nOther = opts.Count - 1;
            if (opts[nOther].Checked && _others[n].Text.Trim().Length > 0)
               parts.Add((n + 1) + " other: " + _others[n].Text.Trim());
            else
               for (int i = 0; i < nOther; i++)
                  if (opts[i].Checked)
                     parts.Add((n + 1).ToString() + (char)('a' + i));
         }
         return String.Join(", ", parts);
      }

      private void Send_Click(object sender, EventArgs e)
      {
         String sReply = BuildReply();
         if (sReply.Length == 0)
            return;
         Enabled = false;       // the chat enables it again when the turn ends
         if (Answered != null)
            Answered(sReply);
      }
   }
}
