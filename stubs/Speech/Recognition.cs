// Stand-in for System.Speech (Windows' speech library, not in Mono): the System.Speech.Recognition
// namespace, with the recognizer members st.exe's speech dialog calls. Mono has no speech
// recognizer, so SetInputToDefaultAudioDevice reports that no audio input can be used (as the real
// engine does on a machine without one) and the dialog falls back to typing.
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
		public RecognitionResult Result { get; internal set; }
	}

	public class SpeechRecognitionEngine : IDisposable
	{
		public event EventHandler<SpeechRecognizedEventArgs> SpeechRecognized;

		public void SetInputToDefaultAudioDevice()
		{
			throw new InvalidOperationException("No speech recognizer or audio input device is available.");
		}

		public void LoadGrammar(Grammar grammar)
		{
		}

		public void RecognizeAsync(RecognizeMode mode)
		{
			throw new InvalidOperationException("No speech recognizer or audio input device is available.");
		}

		public void RecognizeAsyncStop()
		{
		}

		public void Dispose()
		{
			SpeechRecognized = null;
		}
	}
}
