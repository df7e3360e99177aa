using System.Text;

namespace cysafen
{
	public static class McpFlags
	{
		/// <summary>
		/// A 7-character string is well formed, but CreatesAllowed rejects it, so DefaultFlags
		/// never permits creates.
		/// </summary>
		public const int MinLength = 7;
		public const int StoredLength = 8;
		public const string DefaultFlags = "0000100";

		// At least 7 characters, each 0 or 1.
		public static bool IsWellFormed(string sFlags)
		{
			// Only the lower bound is checked, so longer strings pass.
			if (sFlags == null || sFlags.Length < MinLength) return false;
			foreach (char c in sFlags)
			{
				if (c != '0' && c != '1') return false;
			}
			return true;
		}

		// Accepts a string of 0/1 characters and pads it to the stored length.
		// DATABASE_ACCESS is reset to 0; input shorter than the stored length gets
		// DATABASE_CREATES set, and flag 8 is always cleared.
		public static bool TryNormalize(string sFlags, out string sNormalized)
		{
			sNormalized = "";
			// Empty input is accepted and pads to all zeros before the flags below are applied.
			if (sFlags == null) return false;
			StringBuilder sb = new StringBuilder();
			foreach (char c in sFlags)
			{
				if (c != '0' && c != '1') return false;
				sb.Append(c);
			}
			bool bTruncated = sb.Length < StoredLength;
			// PadRight never shortens, so input longer than 8 keeps its extra characters. For
			// example, "0000100" becomes "00001000" before the flags are adjusted.
			string sPadded = sb.ToString().PadRight(StoredLength, '0');
			AiModelSet.SetExclusionFlag(ref sPadded, AiModelSet.EF_DATABASE_ACCESS, false);
			if (bTruncated)
			{
				AiModelSet.SetExclusionFlag(ref sPadded, AiModelSet.EF_DATABASE_CREATES, true);
			}
			AiModelSet.SetExclusionFlag(ref sPadded, 8, false);
			sNormalized = sPadded;
			return true;
		}

		// What the tool layer sees for an MCP call: DATABASE_ACCESS is cleared and
		// DATABASE_DELETES is set, so delete paths that consult it fail closed.
		// All other flags pass through unchanged.
		public static string ForContext(string sFlags)
		{
			string s = sFlags ?? "";
			AiModelSet.SetExclusionFlag(ref s, AiModelSet.EF_DATABASE_ACCESS, false);
			AiModelSet.SetExclusionFlag(ref s, AiModelSet.EF_DATABASE_DELETES, true);
			return s;
		}

		// Inverted flag: 0 = writes allowed (the inherited default), 1 = read-only.
		public static bool WritesAllowed(string sFlags)
		{
			// Malformed strings report false, so bad input reads as read-only.
			return IsWellFormed(sFlags) && !AiModelSet.HasExclusionFlag(sFlags, AiModelSet.EF_DATABASE_WRITES);
		}

		public static bool CreatesAllowed(string sFlags)
		{
			return IsWellFormed(sFlags) && sFlags.Length >= StoredLength
				&& !AiModelSet.HasExclusionFlag(sFlags, AiModelSet.EF_DATABASE_CREATES);
		}

		// Applies the writes setting to a stored string.
		public static string WithWrites(string sFlags, bool bAllowWrites)
		{
			string s = sFlags ?? "";
			// This pads to 7, not 8, and does not check the characters, so the result can still
			// fail CreatesAllowed or IsWellFormed.
			if (s.Length < MinLength) s = s.PadRight(MinLength, '0');
			AiModelSet.SetExclusionFlag(ref s, AiModelSet.EF_DATABASE_WRITES, !bAllowWrites);
			return s;
		}
	}
}
