/*
 * Shows a docked AI chat control in its own window and passes the chat session and changes to the
 * main selection on to it. When the window closes, it cancels any data turn that is still running.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using cysafen;

namespace st {
    public class FormAiChat : Form {
        private IContainer components = null;
        private AiChatUserControl AiChatUserControl;

        public FormAiChat() {
            InitializeComponent();
        }

        public void SetDataChat(AiDataChatSession Session) {
            Text = "AI Chat";
            AiChatUserControl.SetDataChat(Session);
        }

        public void OnMainSelectionChanged(BaseDataSet Recordset) {
            AiChatUserControl.OnMainSelectionChanged(Recordset);
        }

        /// <summary>
        /// The data turn is cancelled before the base closing logic raises FormClosing, so it stays
        /// cancelled even if a handler then keeps the window open.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e) {
            AiChatUserControl.CancelDataTurn();
            base.OnFormClosing(e);
        }

        private void FormAiChat_Load(object sender, EventArgs e) { }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.AiChatUserControl = new AiChatUserControl();
            this.SuspendLayout();
            //
            // AiChatUserControl
            //
            this.AiChatUserControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AiChatUserControl.Location = new System.Drawing.Point(0, 0);
            this.AiChatUserControl.Name = "AiChatUserControl";
            this.AiChatUserControl.Size = new System.Drawing.Size(477, 755);
            this.AiChatUserControl.TabIndex = 0;
            //
            // FormAiChat
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(477, 755);
            this.Controls.Add(this.AiChatUserControl);
            this.Name = "FormAiChat";
            this.Text = "AI Chat";
            this.Load += new System.EventHandler(this.FormAiChat_Load);
            this.ResumeLayout(false);
        }
    }
}
