// Stand-in for System.Speech (Windows' speech library, not in Mono): the System.Speech.Synthesis
// namespace. st.exe names it in using lines and calls none of its members, so it holds only the
// synthesizer type, without members; bc.exe does not use speech.
namespace System.Speech.Synthesis
{
	public sealed class SpeechSynthesizer
	{
	}
}
