// Stand-in for System.Speech (Windows' speech library, not in Mono): the System.Speech.Recognition
// namespace. Holds the members st.exe's FormSpeechRecognition calls. This stand-in recognises
// nothing: listening starts and stops, and SpeechRecognized is never raised.
using System;

namespace System.Speech.Recognition
{
	public enum RecognizeMode
	{
		Single,
		Multiple
	}

	public class Grammar
	{
	}

	public class DictationGrammar : Grammar
	{
	}

	public class RecognitionResult
	{
		public string Text { get; internal set; }
	}

	public class SpeechRecognizedEventArgs : EventArgs
	{
		internal SpeechRecognizedEventArgs(RecognitionResult result)
		{
			Result = result;
		}

		public RecognitionResult Result { get; private set; }
	}

	public class SpeechRecognitionEngine : IDisposable
	{
#pragma warning disable 67
		public event EventHandler<SpeechRecognizedEventArgs> SpeechRecognized;
#pragma warning restore 67

		public void SetInputToDefaultAudioDevice()
		{
		}

		public void LoadGrammar(Grammar grammar)
		{
			if (grammar == null) throw new ArgumentNullException("grammar");
		}

		public void RecognizeAsync(RecognizeMode mode)
		{
		}

		public void RecognizeAsyncCancel()
		{
		}

		public void Dispose()
		{
		}
	}
}
