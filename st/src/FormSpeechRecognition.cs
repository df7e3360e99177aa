using System;
using System.Drawing;
using System.Speech.Recognition;
using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// Listens on the default microphone and shows what is heard; the text can be corrected by
    /// hand. OK hands the text back in sAcceptedText.
    /// </summary>
    public class FormSpeechRecognition : Form
    {
        public string sAcceptedText = "";

        SpeechRecognitionEngine Engine;
        Label StatusLabel;
        TextBox HeardTextBox;
        Button AcceptButtonCtl;
        Button CancelButtonCtl;

        public FormSpeechRecognition()
        {
            Text = "Speech Recognition";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(420, 170);

            StatusLabel = new Label() { Location = new Point(12, 12), Size = new Size(396, 20), Text = "Listening..." };
            HeardTextBox = new TextBox() { Location = new Point(12, 38), Size = new Size(396, 80), Multiline = true };
            AcceptButtonCtl = new Button() { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(252, 130), Size = new Size(75, 28) };
            CancelButtonCtl = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(333, 130), Size = new Size(75, 28) };
            AcceptButtonCtl.Click += AcceptButton_Click;
            Controls.AddRange(new Control[] { StatusLabel, HeardTextBox, AcceptButtonCtl, CancelButtonCtl });
            AcceptButton = AcceptButtonCtl;
            CancelButton = CancelButtonCtl;

            Load += FormSpeechRecognition_Load;
            FormClosed += FormSpeechRecognition_FormClosed;
        }

        private void FormSpeechRecognition_Load(object sender, EventArgs e)
        {
            try
            {
                Engine = new SpeechRecognitionEngine();
                Engine.SetInputToDefaultAudioDevice();
                Engine.LoadGrammar(new DictationGrammar());
                Engine.SpeechRecognized += Engine_SpeechRecognized;
                Engine.RecognizeAsync(RecognizeMode.Multiple);
            }
            catch (Exception ex)
            {
                // No microphone or no recogniser: the text can still be typed.
                StatusLabel.Text = "Speech recognition is not available: " + ex.Message;
            }
        }

        private void Engine_SpeechRecognized(object sender, SpeechRecognizedEventArgs e)
        {
            if (e.Result == null || string.IsNullOrEmpty(e.Result.Text))
                return;
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => Engine_SpeechRecognized(sender, e)));
                return;
            }
            HeardTextBox.Text = (HeardTextBox.Text.Length > 0 ? HeardTextBox.Text + " " : "") + e.Result.Text;
        }

        private void AcceptButton_Click(object sender, EventArgs e)
        {
            sAcceptedText = HeardTextBox.Text.Trim();
        }

        private void FormSpeechRecognition_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (Engine != null)
            {
                Engine.RecognizeAsyncCancel();
                Engine.Dispose();
                Engine = null;
            }
        }
    }
}
