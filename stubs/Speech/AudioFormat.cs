// Stand-in for System.Speech (Windows' speech library, not in Mono): the System.Speech.AudioFormat
// namespace. st.exe names it in a using line and calls none of its members, so it holds only the
// audio format type, without members.
namespace System.Speech.AudioFormat
{
	public class SpeechAudioFormatInfo
	{
	}
}
