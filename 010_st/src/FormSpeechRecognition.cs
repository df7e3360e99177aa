using System;
using System.Drawing;
using System.Speech.Recognition;
using System.Windows.Forms;

namespace st
{
	/// <summary>
	/// Takes a scan by voice: dictation fills the text box, which can also be typed in or
	/// corrected; Accept returns its text as sAcceptedText. Where no recognizer or microphone
	/// can be used, the dialog says so and the text is typed.
	/// </summary>
	public class FormSpeechRecognition : Form
	{
		public string sAcceptedText = "";
		private readonly TextBox SpokenTextBox = new TextBox();
		private readonly Label StatusLabel = new Label();
		private SpeechRecognitionEngine Recognizer;

		public FormSpeechRecognition()
		{
			Text = "Speech Recognition";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ClientSize = new Size(400, 140);

			StatusLabel.SetBounds(12, 12, 376, 36);
			Controls.Add(StatusLabel);
			SpokenTextBox.SetBounds(12, 54, 376, 23);
			Controls.Add(SpokenTextBox);
			Button AcceptSpeechButton = new Button { Text = "Accept", DialogResult = DialogResult.OK, Location = new Point(222, 100) };
			Button CancelSpeechButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(312, 100) };
			Controls.Add(AcceptSpeechButton);
			Controls.Add(CancelSpeechButton);
			AcceptButton = AcceptSpeechButton;
			CancelButton = CancelSpeechButton;

			Shown += (s, e) => StartListening();
			FormClosing += FormSpeechRecognition_FormClosing;
		}

		void StartListening()
		{
			try
			{
				Recognizer = new SpeechRecognitionEngine();
				Recognizer.SetInputToDefaultAudioDevice();
				Recognizer.LoadGrammar(new DictationGrammar());
				Recognizer.SpeechRecognized += Recognizer_SpeechRecognized;
				Recognizer.RecognizeAsync(RecognizeMode.Multiple);
				StatusLabel.Text = "Listening... speak the scan, then Accept.";
			}
			catch (Exception ex)
			{
				StatusLabel.Text = "Speech recognition is not available (" + ex.Message + ") Type the scan instead.";
				StopListening();
			}
			SpokenTextBox.Focus();
		}

		private void Recognizer_SpeechRecognized(object sender, SpeechRecognizedEventArgs e)
		{
			if (e.Result == null || IsDisposed)
				return;
			BeginInvoke((Action)(() => SpokenTextBox.Text = e.Result.Text));
		}

		void StopListening()
		{
			if (Recognizer == null)
				return;
			try { Recognizer.RecognizeAsyncStop(); } catch (InvalidOperationException) { }
			Recognizer.Dispose();
			Recognizer = null;
		}

		private void FormSpeechRecognition_FormClosing(object sender, FormClosingEventArgs e)
		{
			StopListening();
			if (DialogResult == DialogResult.OK)
				sAcceptedText = SpokenTextBox.Text.Trim();
		}
	}
}
