/*
 * Pairs a plain character with the start and length of its raw span.
 */
using System.Drawing.Drawing2D;

namespace cysafen
{
	public struct RtfPlainChar
	{
		public char Ch;
		public int RawStart;
		public int RawLen;
	}
}
