/*
 * Turns CSS text into a CssStyleSheet of rules, each holding its comma-split selectors and
 * name/value declarations. Parse strips block comments first, then walks brace-delimited blocks
 * using quote-aware searches and splits. As it goes, it collects custom properties (names starting
 * with "--") into the sheet. Only after every rule is read does it substitute var() references, so
 * a reference can use a property declared in a later rule, and a property assigned twice resolves
 * to the last value seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace st
{
	public static class CssParser
	{
		/// <summary>
		/// Matches a trailing !important with any spacing and case; the flag is dropped, not
		/// recorded.
		/// </summary>
		private static readonly Regex ImportantSuffix = new Regex(@"\s*!\s*important\s*$", RegexOptions.IgnoreCase);

		public static CssStyleSheet Parse(string sCssText)
		{
			var sheet = new CssStyleSheet();

			if (String.IsNullOrEmpty(sCssText))
			{
				return sheet;
			}

			string sCss = StripComments(sCssText);
			int iPos = 0;

			while (iPos < sCss.Length)
			{
				int iOpenBrace = IndexOfOutsideQuotes(sCss, '{', iPos);

				// Text between the previous closing brace and this opening brace becomes the
				// selector list; once no complete brace pair remains, the rest of the text is
				// ignored.
				if (iOpenBrace < 0)
				{
					break;
				}

				int iCloseBrace = IndexOfOutsideQuotes(sCss, '}', iOpenBrace + 1);

				if (iCloseBrace < 0)
				{
					break;
				}

				string sSelectorText = sCss.Substring(iPos, iOpenBrace - iPos).Trim();
				string sDeclarations = sCss.Substring(iOpenBrace + 1, iCloseBrace - iOpenBrace - 1);

				var rule = new CssRule();
				rule.Selectors = SplitOutsideQuotes(sSelectorText, ',')
					.Select(s => s.Trim())
					.Where(s => s.Length > 0)
					.ToList();

				// Parts that are empty after trimming, such as the one after a final semicolon,
				// are skipped, as are parts without a colon.
				foreach (string sDeclaration in SplitOutsideQuotes(sDeclarations, ';'))
				{
					string sPair = sDeclaration.Trim();

					if (sPair.Length == 0)
					{
						continue;
					}

					int iColon = IndexOfOutsideQuotes(sPair, ':', 0);

					if (iColon < 0)
					{
						continue;
					}

					string sName = sPair.Substring(0, iColon).Trim();
					string sValue = StripImportant(sPair.Substring(iColon + 1).Trim());

					rule.Declarations.Add(new CssDeclaration(sName, sValue));

					// Stored after !important is removed but before var() resolution, so chained
					// references are left for the recursive resolver.
					if (sName.StartsWith("--"))
					{
						sheet.CustomProperties[sName] = sValue;
					}
				}

				sheet.Rules.Add(rule);
				iPos = iCloseBrace + 1;
			}

			ResolveVarFunctions(sheet);

			return sheet;
		}

		private static void ResolveVarFunctions(CssStyleSheet Sheet)
		{
			foreach (CssRule rule in Sheet.Rules)
			{
				foreach (CssDeclaration decl in rule.Declarations)
				{
					if (decl.Value.IndexOf("var(", StringComparison.OrdinalIgnoreCase) < 0)
					{
						continue;
					}

					decl.Value = ResolveVarFunctions(decl.Value, Sheet.CustomProperties, 0);
				}
			}
		}

		/// <summary>
		/// Replaces the first var() with the property value, or else the fallback after the first
		/// comma, or else an empty string, then recurses for the next one. With --a: var(--b) and
		/// --b: red, var(--a) becomes var(--b) and then red; past depth 8 the remaining text is
		/// returned as is.
		/// </summary>
		private static string ResolveVarFunctions(string sValue, Dictionary<string, string> CustomProperties, int nDepth)
		{
			const int MaxDepth = 8;

			if (nDepth > MaxDepth)
			{
				return sValue;
			}

			int iStart = sValue.IndexOf("var(", StringComparison.OrdinalIgnoreCase);

			if (iStart < 0)
			{
				return sValue;
			}

			int iClose = sValue.IndexOf(')', iStart);

			if (iClose < 0)
			{
				return sValue;
			}

			string sInner = sValue.Substring(iStart + 4, iClose - iStart - 4);
			string[] aParts = sInner.Split(new char[] {','}, 2);
			string sName = aParts[0].Trim();
			string sFallback = (aParts.Length > 1) ? aParts[1].Trim() : null;

			if (!CustomProperties.TryGetValue(sName, out string sResolved) || sResolved == null)
			{
				sResolved = sFallback ?? "";
			}

			string sNewValue = sValue.Substring(0, iStart) + sResolved + sValue.Substring(iClose + 1);

			return ResolveVarFunctions(sNewValue, CustomProperties, nDepth + 1);
		}

		private static string StripImportant(string sValue)
		{
			return ImportantSuffix.Replace(sValue, "");
		}

		private static string StripComments(string sCss)
		{
			var sb = new StringBuilder(sCss.Length);

			int i = 0;

			while (i < sCss.Length)
			{
				if (i + 1 < sCss.Length && sCss[i] == '/' && sCss[i + 1] == '*')
				{
					int iEnd = sCss.IndexOf("*/", i + 2, StringComparison.Ordinal);
					i = (iEnd < 0) ? sCss.Length : iEnd + 2;
					continue;
				}

				sb.Append(sCss[i]);
				i++;
			}

			return sb.ToString();
		}

		/// <summary>
		/// Quote state starts closed at iStart and toggles on each quote of the kind not already
		/// open, so targets inside '...' or "..." are passed over.
		/// </summary>
		private static int IndexOfOutsideQuotes(string s, char chTarget, int iStart)
		{
			bool bInSingleQuote = false;
			bool bInDoubleQuote = false;

			for (int i = iStart; i < s.Length; i++)
			{
				char ch = s[i];

				if (ch == '\'' && !bInDoubleQuote)
				{
					bInSingleQuote = !bInSingleQuote;
				}
				else if (ch == '"' && !bInSingleQuote)
				{
					bInDoubleQuote = !bInDoubleQuote;
				}
				else if (ch == chTarget && !bInSingleQuote && !bInDoubleQuote)
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Always returns at least one part; an empty string yields one empty part, which callers
		/// filter out.
		/// </summary>
		private static List<string> SplitOutsideQuotes(string s, char chSep)
		{
			var parts = new List<string>();

			bool bInSingleQuote = false;
			bool bInDoubleQuote = false;
			int iStart = 0;

			for (int i = 0; i < s.Length; i++)
			{
				char ch = s[i];

				if (ch == '\'' && !bInDoubleQuote)
				{
					bInSingleQuote = !bInSingleQuote;
				}
				else if (ch == '"' && !bInSingleQuote)
				{
					bInDoubleQuote = !bInDoubleQuote;
				}
				else if (ch == chSep && !bInSingleQuote && !bInDoubleQuote)
				{
					parts.Add(s.Substring(iStart, i - iStart));
					iStart = i + 1;
				}
			}

			parts.Add(s.Substring(iStart));

			return parts;
		}
	}
}
