/*
 * Converts CSS value strings into System.Drawing colors, fonts and point sizes. TryParseColor
 * handles rgb()/rgba() itself and passes other text, such as hex or named colors, to
 * ColorTranslator.FromHtml. ResolveFont reads one CssRule's font properties through GetValue and
 * builds a Font from the base font, using IsBoldWeight and TryParseSizeInPoints for weight and
 * size.
 */
using System;
using System.Drawing;
using System.Globalization;

namespace st
{
	public static class CssValueParser
	{
		public static bool TryParseColor(string sValue, out Color color)
		{
			color = Color.Empty;

			if (string.IsNullOrWhiteSpace(sValue))
			{
				return false;
			}

			string s = sValue.Trim();

			if (s.StartsWith("rgba(", StringComparison.OrdinalIgnoreCase) ||
				s.StartsWith("rgb(", StringComparison.OrdinalIgnoreCase))
			{
				return TryParseRgbFunction(s, out color);
			}

			try
			{
				color = ColorTranslator.FromHtml(s);
				return true;
			}
			catch
			{
				return false;
			}
		}

		private static bool TryParseRgbFunction(string s, out Color color)
		{
			color = Color.Empty;

			int iOpen = s.IndexOf('(');
			int iClose = s.LastIndexOf(')');

			if (iOpen < 0 || iClose < 0 || iClose <= iOpen)
			{
				return false;
			}

			// Percent or decimal components fail the integer parse and make the whole color
			// invalid; integer channels outside 0–255 are clamped instead.
			string[] parts = s.Substring(iOpen + 1, iClose - iOpen - 1).Split(',');

			if (parts.Length < 3)
			{
				return false;
			}

			if (!int.TryParse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int r) ||
				!int.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int g) ||
				!int.TryParse(parts[2].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int b))
			{
				return false;
			}

			int a = 255;

			// An unparseable alpha leaves the color opaque; otherwise it is clamped to 0–1 and
			// scaled, so 0.5 gives round(127.5) = 128.
			if (parts.Length >= 4 &&
				double.TryParse(parts[3].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double dAlpha))
			{
				dAlpha = Math.Max(0.0, Math.Min(1.0, dAlpha));
				a = (int)Math.Round(dAlpha * 255.0);
			}

			color = Color.FromArgb(a, Clamp(r), Clamp(g), Clamp(b));
			return true;
		}

		private static int Clamp(int n)
		{
			return Math.Max(0, Math.Min(255, n));
		}

		public static Font ResolveFont(CssRule Rule, Font fBase)
		{
			if (Rule == null)
			{
				return fBase;
			}

			string sFamily = Rule.GetValue("font-family");
			string sSize = Rule.GetValue("font-size");
			string sWeight = Rule.GetValue("font-weight");
			string sStyle = Rule.GetValue("font-style");

			// A rule with none of the four properties returns the base font object itself.
			if (sFamily == null && sSize == null && sWeight == null && sStyle == null)
			{
				return fBase;
			}

			string facename = fBase.FontFamily.Name;

			if (sFamily != null)
			{
				string firstFamily = sFamily.Split(',')[0].Trim().Trim('"', '\'');

				if (firstFamily.Length > 0)
				{
					facename = firstFamily;
				}
			}

			float fSize = fBase.SizeInPoints;

			if (sSize != null && TryParseSizeInPoints(sSize, out float fParsedSize))
			{
				fSize = fParsedSize;
			}

			// Style starts from Regular rather than the base font's style, so a bold or italic
			// base font loses that style unless the rule sets it again.
			FontStyle style = FontStyle.Regular;

			if (IsBoldWeight(sWeight))
			{
				style |= FontStyle.Bold;
			}

			if (sStyle != null && sStyle.Trim().Equals("italic", StringComparison.OrdinalIgnoreCase))
			{
				style |= FontStyle.Italic;
			}

			// If the Font constructor throws, the base font is returned unchanged.
			try
			{
				return new Font(facename, fSize, style);
			}
			catch
			{
				return fBase;
			}
		}

		/// <summary>
		/// Only "bold" or an integer of 600 or more counts; keywords such as "bolder" return false.
		/// </summary>
		public static bool IsBoldWeight(string sWeight)
		{
			if (sWeight == null)
			{
				return false;
			}

			string sTrimmed = sWeight.Trim();

			if (sTrimmed.Equals("bold", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			return int.TryParse(sTrimmed, out int nValue) && nValue >= 600;
		}

		/// <summary>
		/// Pixels convert at 0.75 points each, so 16px gives 12pt; a bare number is taken as
		/// points, and other units such as em return false. sSize must not be null.
		/// </summary>
		public static bool TryParseSizeInPoints(string sSize, out float fPoints)
		{
			fPoints = 0f;

			string sTrimmed = sSize.Trim().ToLowerInvariant();

			if (sTrimmed.EndsWith("pt"))
			{
				if (float.TryParse(sTrimmed.Substring(0, sTrimmed.Length - 2), NumberStyles.Float, CultureInfo.InvariantCulture, out float fPt))
				{
					fPoints = fPt;
					return true;
				}
			}
			else if (sTrimmed.EndsWith("px"))
			{
				if (float.TryParse(sTrimmed.Substring(0, sTrimmed.Length - 2), NumberStyles.Float, CultureInfo.InvariantCulture, out float fPx))
				{
					fPoints = fPx * 0.75f;
					return true;
				}
			}
			else if (float.TryParse(sTrimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out float fNumber))
			{
				fPoints = fNumber;
				return true;
			}

			return false;
		}
	}
}
