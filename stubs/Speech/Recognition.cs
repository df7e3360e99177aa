// Stand-in for System.Speech (Windows' speech library, not in Mono): the System.Speech.Recognition
// namespace. st.exe names it in using lines and calls none of its members, so it holds only the
// recognizer type, without members.
namespace System.Speech.Recognition
{
	public class SpeechRecognitionEngine
	{
	}
}
