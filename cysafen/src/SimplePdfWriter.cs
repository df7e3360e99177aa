/*
 * Builds a PDF 1.4 file from queued paragraphs, spacers, rules, images, page breaks and tables,
 * using twelve of the standard Type 1 fonts by name so no font data is embedded. The Add methods
 * only record blocks in order; images are the exception and are decoded at once. ToBytes runs a
 * Layouter that walks the blocks top-down. It writes content-stream operators into one buffer per
 * page and notes which fonts and images each page uses, then draws headers and footers once the
 * page count is known. Assemble numbers the objects, writes catalog, page tree, info, fonts,
 * images and pages, and ends with the xref table and trailer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;

namespace cysafen
{
	public class SimplePdfWriter
	{
		/// <summary>
		/// Enforced in NewPage: asking for a page when this many already exist throws
		/// InvalidOperationException, which bounds layouts that would run on without end.
		/// </summary>
		public const int MAX_PAGES = 10000;
		/// <summary>
		/// Pixel budget for images decoded through .NET only; JPEG data that is passed through is
		/// never resized. An 8000x4000 bitmap (32 million pixels) is scaled by sqrt(16/32) to
		/// 5656x2828.
		/// </summary>
		private const long MAX_IMAGE_PIXELS = 16000000;
		/// <summary>
		/// With the 11 pt default, each line advances 13.2 pt.
		/// </summary>
		private const float LineHeightFactor = 1.200f; // line spacing, as a multiple of the font size
		/// <summary>
		/// Added to a line's top to get its baseline: 11 pt text whose line top is 72 pt from the
		/// page top has its baseline at 81.46 pt.
		/// </summary>
		private const float BaselineFactor = 0.860f; // baseline position, as a multiple of the font size
		/// <summary>
		/// Used when a style is null or its FontSize is not positive, and as the line height basis
		/// of a table row with no text.
		/// </summary>
		private const float DefaultFontSize = 11.000f;

		/// <summary>
		/// Alignment codes shared by ImageBlock.HAlign and the styles' HAlign; justify affects text
		/// only, and images treat any value other than center or right as left.
		/// </summary>
		private const int HAlignLeft = 0;
		private const int HAlignCenter = 1;
		private const int HAlignRight = 2;
		private const int HAlignJustify = 3;

		public SimplePdfWriter() { }

		// ---------------------------------------------------------------
		// Document model (blocks are queued and laid out at ToBytes time)
		// ---------------------------------------------------------------

		private sealed class ParaBlock
		{
			/// <summary>
			/// AddParagraph stores "" for null, so layout never meets a null text.
			/// </summary>
			public string Text;
			public PdfTextStyle Style;
			public float SpaceAfter; // < 0 - use ParagraphSpacing
		}

		private sealed class SpacerBlock
		{
			/// <summary>
			/// Never negative, because AddSpacer clamps it to 0.
			/// </summary>
			public float Height;
		}

		private sealed class RuleBlock
		{
			/// <summary>
			/// At least 0.1 pt; Color.Empty is drawn as black.
			/// </summary>
			public float Thickness;
			public Color Color;
		}

		private sealed class ImageBlock
		{
			public EmbeddedImage Image;
			public float Width;  // 0 - from Height or native size
			public float Height; // 0 - from Width or native size
			public int HAlign;
		}

		private sealed class PageBreakBlock
		{
		}

		/// <summary>
		/// Blocks in the order they were added: ParaBlock, SpacerBlock, RuleBlock, ImageBlock,
		/// PageBreakBlock or a PdfTable, told apart by type in Layouter.Run.
		/// </summary>
		private readonly List<object> _blocks = new List<object>();
		/// <summary>
		/// Decoded images keyed by the caller's array; the default comparer for byte[] compares
		/// references, so passing the same array again reuses one image object while an equal copy
		/// is decoded anew.
		/// </summary>
		private readonly Dictionary<byte[], EmbeddedImage> _images = new Dictionary<byte[], EmbeddedImage>();
		/// <summary>
		/// Count of distinct images loaded; the next image's Index is this plus one, so indexes
		/// start at 1 and give the /Im resource names.
		/// </summary>
		private int _imageCount;

		/// <summary>
		/// Applied in the Layouter, where width and height are swapped only when the width is the
		/// smaller, so a page that is already wide stays as set.
		/// </summary>
		public bool Landscape { get; set; }
		public float PageWidthPoints { get; set; } = 612; // letter
		public float PageHeightPoints { get; set; } = 792;
		/// <summary>
		/// Same margin on all four sides; headers and footers are centered vertically inside the
		/// top and bottom margins.
		/// </summary>
		public float MarginPoints { get; set; } = 72;
		public string Title { get; set; }
		public string Author { get; set; }
		public string Subject { get; set; }
		public string Keywords { get; set; }
		public string Creator { get; set; }
		public string Producer { get; set; } = "cysafen.SimplePdfWriter";
		/// <summary>
		/// Formatted with the machine's local UTC offset by PdfDate.
		/// </summary>
		public DateTime? CreationDate { get; set; } = null; // now (local time)
		/// <summary>
		/// Deflates page content streams and raster image data; JPEG data is always stored
		/// unchanged with DCTDecode.
		/// </summary>
		public bool Compress { get; set; } = true;
		public float ParagraphSpacing { get; set; } = 6; // points inserted between paragraphs / images / tables
		public string HeaderText { get; set; } // {page} and {pages} are replaced
		public string FooterText { get; set; } // {page} and {pages} are replaced
		/// <summary>
		/// When null, headers and footers use 9 pt gray centered text in Helvetica.
		/// </summary>
		public PdfTextStyle HeaderFooterStyle { get; set; }

		public void SetPageSize(PdfPageSize size)
		{
			// Unknown enum values fall through to Letter; the A4 sizes are 210x297 mm expressed in
			// points.
			switch (size)
			{
				case PdfPageSize.Legal:
					PageWidthPoints = 612;
					PageHeightPoints = 1008;
					break;
				case PdfPageSize.A4:
					PageWidthPoints = 595.28f;
					PageHeightPoints = 841.89f;
					break;
				default: // Letter
					PageWidthPoints = 612;
					PageHeightPoints = 792;
					break;
			}
		}

		// ---------------------------------------------------------------
		// Content (queued; laid out and drawn in ToBytes())
		// ---------------------------------------------------------------

		public void AddParagraph(string sText, PdfTextStyle style = null)
		{
			// -1 makes layout use ParagraphSpacing after this paragraph.
			AddParagraph(sText, style, -1);
		}

		/// <summary>
		/// A spaceAfterPoints of 0 or more replaces ParagraphSpacing for this paragraph, so 0 means
		/// no gap; negative values use ParagraphSpacing.
		/// </summary>
		public void AddParagraph(string sText, PdfTextStyle style, float spaceAfterPoints)
		{
			_blocks.Add(new ParaBlock { Text = sText ?? "", Style = style, SpaceAfter = spaceAfterPoints });
		}

		public void AddSpacer(float points)
		{
			// Negative heights become 0.
			_blocks.Add(new SpacerBlock { Height = Math.Max(0, points) });
		}

		public void AddRule()
		{
			// 0.75 pt rule; Color.Empty is drawn as black by Rgb.
			AddRule(0.75f, Color.Empty);
		}

		public void AddRule(float thicknessPoints, Color color)
		{
			// Thicknesses below 0.1 pt are raised to 0.1.
			_blocks.Add(new RuleBlock { Thickness = Math.Max(0.1f, thicknessPoints), Color = color });
		}

		public void AddPageBreak()
		{
			_blocks.Add(new PageBreakBlock());
		}

		/// <summary>
		/// Embed an image (JPEG, PNG, GIF, BMP, or any format .NET can decode).
		/// widthPoints=0 and heightPoints=0 use the image's 96 DPI size; specify just one to scale
		/// preserving the aspect ratio; scaled to the text area when it does not fit.
		/// </summary>
		public void AddImage(byte[] imageBytes, float widthPoints = 0, float heightPoints = 0, int hAlign = 0)
		{
			if (imageBytes == null || imageBytes.Length == 0)
			{
				throw new ArgumentException("No image data.", nameof(imageBytes));
			}

			// Decoding happens here, not in ToBytes, so unreadable image data throws
			// ArgumentException from this call.
			EmbeddedImage ei = LoadImage(imageBytes);
			// Widths or heights of 0 or less count as unset in LayoutImage; hAlign takes the
			// HAlign codes.
			_blocks.Add(new ImageBlock { Image = ei, Width = widthPoints, Height = heightPoints, HAlign = hAlign });
		}

		/// <summary>
		/// Add a table; fill it and it is laid out at ToBytes() time.
		/// Columns without a set width share the space the set widths leave.
		/// Text that does not fit the column width wraps; long tables break across pages, repeating
		/// the header rows at the top of each page when the header fits half a page.
		/// </summary>
		public PdfTable AddTable()
		{
			PdfTable t = new PdfTable();
			_blocks.Add(t);
			return t;
		}

		// ---------------------------------------------------------------
		// Output
		// ---------------------------------------------------------------

		public void Save(string sPath)
		{
			// Overwrites any existing file at sPath.
			File.WriteAllBytes(sPath, ToBytes());
		}

		public void Save(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}

			byte[] b = ToBytes();
			// The stream is neither flushed nor closed; it is left positioned after the PDF bytes.
			stream.Write(b, 0, b.Length);
		}

		public byte[] ToBytes()
		{
			// Layout starts from scratch on every call, so ToBytes can run again after more
			// content is added.
			Layouter lay = new Layouter(this);
			lay.Run();
			return Assemble(lay);
		}

		// ---------------------------------------------------------------
		// Fonts - twelve of the standard 14 PostScript fonts with WinAnsiEncoding; widths below
		// are the Adobe AFM ones for codes 32-126; accented letters take their base letter's width.
		// ---------------------------------------------------------------

		private static readonly string[] BaseFontNames = { "Helvetica", "Helvetica-Bold", "Helvetica-Oblique",
			"Helvetica-BoldOblique", "Times-Roman", "Times-Bold", "Times-Italic", "Times-BoldItalic", "Courier",
			"Courier-Bold", "Courier-Oblique", "Courier-BoldOblique" };

		/// <summary>
		/// Widths in thousandths of the font size for codes 32 to 126, one entry per code in order;
		/// BuildWidths copies entry c-32 to code c.
		/// </summary>
		private static readonly int[] HelveticaAscii = { 278, 278, 355, 556, 556, 889, 667, 191, 333, 333, 389, 584, 278,
			333, 278, 278, 556, 556, 556, 556, 556, 556, 556, 556, 556, 556, 278, 278, 584, 584, 584, 556, 1015,
			667, 667, 722, 722, 667, 611, 778, 722, 278, 500, 667, 556, 833, 722, 778, 667, 778, 722, 667, 611, 722,
			667, 944, 667, 667, 611, 278, 278, 278, 469, 556, 333, 556, 556, 500, 556, 556, 278, 556, 556, 222, 222,
			500, 222, 833, 556, 556, 556, 556, 333, 500, 278, 556, 500, 722, 500, 500, 500, 334, 260, 334, 584 };
		private static readonly int[] HelveticaBoldAscii = { 278, 333, 474, 556, 556, 889, 722, 238, 333, 333, 389,
			584, 278, 333, 278, 278, 556, 556, 556, 556, 556, 556, 556, 556, 556, 556, 333, 333, 584, 584, 584,
			611, 975, 722, 722, 722, 722, 667, 611, 778, 722, 278, 556, 722, 611, 833, 722, 778, 667, 778, 722, 667,
			611, 722, 667, 944, 667, 667, 611, 333, 278, 333, 584, 556, 333, 556, 611, 556, 611, 556, 333, 611, 611,
			278, 278, 556, 278, 889, 611, 611, 611, 611, 389, 556, 333, 611, 556, 778, 556, 556, 500, 389, 280, 389, 584 };
		private static readonly int[] TimesAscii = { 250, 333, 408, 500, 500, 833, 778, 180, 333, 333, 500, 564, 250,
			333, 250, 278, 500, 500, 500, 500, 500, 500, 500, 500, 500, 500, 278, 278, 564, 564, 564, 444, 921, 722,
			667, 667, 722, 611, 556, 722, 722, 333, 389, 722, 611, 889, 722, 722, 556, 722, 667, 556, 611, 722, 722,
			944, 722, 722, 611, 333, 278, 333, 469, 500, 333, 444, 500, 444, 500, 444, 333, 500, 500, 278, 278, 500,
			278, 778, 500, 500, 500, 500, 333, 389, 278, 500, 500, 722, 500, 500, 444, 480, 200, 480, 541 };
		private static readonly int[] TimesBoldAscii = { 250, 333, 555, 500, 500, 1000, 833, 278, 333, 333, 500, 570,
			250, 333, 250, 278, 500, 500, 500, 500, 500, 500, 500, 500, 500, 500, 333, 333, 570, 570, 570, 500, 930,
			722, 667, 722, 722, 667, 611, 778, 778, 389, 500, 778, 667, 944, 722, 778, 611, 778, 722, 556, 667, 722,
			722, 1000, 722, 722, 667, 333, 278, 333, 581, 500, 333, 500, 556, 444, 556, 444, 333, 500, 556, 278, 333,
			556, 278, 833, 556, 500, 556, 556, 444, 389, 333, 556, 500, 722, 500, 500, 444, 394, 220, 394, 520 };
		private static readonly int[] TimesItalicAscii = { 250, 333, 420, 500, 500, 833, 778, 214, 333, 333, 500,
			675, 250, 333, 250, 278, 500, 500, 500, 500, 500, 500, 500, 500, 500, 500, 333, 333, 675, 675, 675, 500,
			920, 611, 611, 667, 722, 611, 611, 722, 722, 333, 444, 667, 556, 833, 667, 722, 611, 722, 611, 500, 556,
			722, 611, 833, 611, 556, 556, 389, 278, 389, 422, 500, 333, 500, 500, 444, 500, 444, 278, 500, 500, 278,
			278, 444, 278, 722, 500, 500, 500, 500, 389, 389, 278, 500, 444, 667, 444, 444, 389, 400, 275, 400, 541 };
		private static readonly int[] TimesBoldItalicAscii = { 250, 389, 555, 500, 500, 833, 778, 278, 333, 333, 500,
			570, 250, 333, 250, 278, 500, 500, 500, 500, 500, 500, 500, 500, 500, 500, 333, 333, 570, 570, 570, 500,
			832, 667, 667, 667, 722, 667, 667, 722, 778, 389, 500, 667, 611, 889, 722, 722, 611, 722, 667, 556, 611,
			722, 667, 889, 667, 611, 611, 333, 278, 333, 570, 500, 333, 500, 500, 444, 500, 444, 333, 500, 556, 278,
			278, 500, 278, 778, 556, 500, 500, 500, 389, 389, 278, 556, 444, 667, 500, 444, 389, 348, 220, 348, 570 };

		/// <summary>
		/// Characters outside Windows-1252 encode as "?", which Win() then passes through like any
		/// other byte.
		/// </summary>
		private static readonly Encoding Win1252 = Encoding.GetEncoding(1252,
			new EncoderReplacementFallback("?"), new DecoderReplacementFallback("?"));

		// Base letters of the Windows-1252 accented letters 192 ... 255 (0 - no base letter).
		private const string AccentBase = "AAAAAA\0CEEEEIIII\0NOOOOO\0\0UUUUY\0\0aaaaaa\0ceeeeiiii\0nooooo\0\0uuuuy\0y";

		/// <summary>
		/// Twelve arrays of 256 widths, indexed first by ResolveFont's result and then by WinAnsi
		/// byte.
		/// </summary>
		private static readonly int[][] FontWidths;

		static SimplePdfWriter()
		{
			// Oblique variants reuse the upright widths, and all four Courier fonts share one
			// array of 600s since Courier is monospaced.
			FontWidths = new int[12][];
			FontWidths[0] = BuildWidths(HelveticaAscii, false, false);
			FontWidths[1] = BuildWidths(HelveticaBoldAscii, false, true);
			FontWidths[2] = FontWidths[0];
			FontWidths[3] = FontWidths[1];
			FontWidths[4] = BuildWidths(TimesAscii, true, false);
			FontWidths[5] = BuildWidths(TimesBoldAscii, true, true);
			FontWidths[6] = BuildWidths(TimesItalicAscii, true, false);
			FontWidths[7] = BuildWidths(TimesBoldItalicAscii, true, true);
			int[] courier = new int[256];
			for (int i = 0; i < 256; i++)
			{
				courier[i] = 600;
			}
			for (int i = 8; i < 12; i++)
			{
				FontWidths[i] = courier;
			}
		}

		/// <summary>
		/// times and bold choose between hard-coded widths for codes 128 to 255; ascii supplies
		/// codes 32 to 126 and the space width used as fallback.
		/// </summary>
		private static int[] BuildWidths(int[] ascii, bool times, bool bold)
		{
			int[] w = new int[256];
			for (int i = 0; i < 256; i++)
			{
				// Every code starts with the space width; codes never set below, the undefined
				// 129, 141, 143, 144 and 157, keep it, and Win() turns those into "?" anyway.
				w[i] = ascii[0]; // control characters
			}

			for (int c = 32; c <= 126; c++)
			{
				w[c] = ascii[c - 32];
			}

			// Windows-1252 positions 128 ... 159
			w[128] = times ? 500 : 556;
			w[130] = times ? 333 : bold ? 278 : 222;
			w[131] = times ? 500 : 556;
			w[132] = times ? (bold ? 500 : 444) : (bold ? 500 : 333);
			w[133] = 1000;
			w[134] = times ? 500 : 556;
			w[135] = times ? 500 : 556;
			w[136] = 333;
			w[137] = 1000;
			w[138] = w[0x53]; // S
			w[139] = 333;
			w[140] = times ? 889 : 1000;
			w[142] = w[0x5A]; // Z
			w[145] = times ? 333 : bold ? 278 : 222;
			w[146] = w[145];
			w[147] = times ? (bold ? 500 : 444) : (bold ? 500 : 333);
			w[148] = w[147];
			w[149] = 350;
			w[150] = times ? 500 : 556;
			w[151] = 1000;
			w[152] = 333;
			w[153] = times ? 980 : 1000;
			w[154] = w[0x73]; // s
			w[155] = 333;
			w[156] = times ? 722 : 944;
			w[158] = w[0x7A]; // z
			w[159] = w[0x59]; // Y

			for (int c = 160; c <= 255; c++)
			{
				// Codes 192 to 255 index AccentBase at c-192: code 233 reads index 41, 'e', so it
				// takes e's width; a zero entry sends the code to SpecialWidth instead.
				if (c >= 192 && AccentBase[c - 192] != 0)
				{
					w[c] = w[AccentBase[c - 192]];
				}
				else
				{
					w[c] = SpecialWidth(c, times, w);
				}
			}

			return w;
		}

		/// <summary>
		/// Widths for codes 160 to 255 with no base letter; codes not listed fall back to the space
		/// width w[32].
		/// </summary>
		private static int SpecialWidth(int c, bool times, int[] w)
		{
			switch (c)
			{
				case 160: return w[32]; // no-break space
				case 161: return 333; // inverted exclamation mark
				case 162:
				case 163:
				case 164:
				case 165: return times ? 500 : 556;
				case 166: return times ? 200 : 260; // broken bar
				case 167: return times ? 500 : 556;
				case 168: return 333; // diaeresis
				case 169:
				case 174: return times ? 760 : 737;
				case 170: return times ? 276 : 370; // feminine ordinal indicator
				case 171:
				case 187: return times ? 500 : 556;
				case 172: return times ? 564 : 584; // not sign
				case 173: return 333; // soft hyphen
				case 175: return 333; // macron
				case 176: return 400; // degree sign
				case 177: return times ? 564 : 584; // plus-minus sign
				case 178:
				case 179:
				case 185: return times ? 300 : 333;
				case 180: return 333; // acute accent
				case 181: return times ? 500 : 556;
				case 182: return times ? 453 : 537;
				case 183: return times ? 250 : 278; // middle dot
				case 184: return 333; // cedilla
				case 186: return times ? 310 : 365; // masculine ordinal indicator
				case 188:
				case 189:
				case 190: return times ? 750 : 834;
				case 191: return times ? 444 : 611;
				case 198: return times ? 889 : 1000; // AE
				case 208: return 722; // Eth
				case 215: return times ? 564 : 584;
				case 216: return times ? 722 : 778;
				case 222: return times ? 556 : 667; // Thorn
				case 223: return times ? 500 : 611; // eszett
				case 230: return times ? 667 : 889; // ae
				case 240: return times ? 500 : 556; // eth
				case 247: return times ? 564 : 584;
				case 248: return times ? 500 : 611;
				case 254: return times ? 500 : 556; // thorn
				default: return w[32];
			}
		}

		// Font name / bold / italic -> BaseFontNames index; anything unknown is Helvetica.
		private static int ResolveFont(PdfTextStyle st)
		{
			// Matching ignores case and surrounding spaces; a null style or null name gives
			// Helvetica.
			string fn = st != null && st.FontName != null ? st.FontName.Trim().ToLowerInvariant() : "";
			int family = 0; // 0 Helvetica, 1 Times, 2 Courier
			if (fn.StartsWith("times") || fn == "georgia" || fn == "cambria" || fn == "garamond" || fn.StartsWith("palatino") || fn == "book antiqua" || fn == "serif")
			{
				family = 1;
			}
			else if (fn.StartsWith("courier") || fn == "consolas" || fn == "lucida console" || fn.Contains("mono"))
			{
				family = 2;
			}

			bool bold = st != null && st.Bold;
			bool italic = st != null && st.Italic;
			// Family times 4, plus 1 for bold and 2 for italic, matching the BaseFontNames order:
			// a bold italic Times style gives 4 + 1 + 2 = 7, "Times-BoldItalic".
			return family * 4 + (bold ? 1 : 0) + (italic ? 2 : 0);
		}

		private static float ResolveSize(PdfTextStyle st)
		{
			// Zero, negative or absent sizes give 11; the result is clamped to 1 to 200 pt.
			float size = st != null && st.FontSize > 0 ? st.FontSize : DefaultFontSize;
			return Math.Min(Math.Max(size, 1f), 200f);
		}

		// ---------------------------------------------------------------
		// Text encoding, widths and wrapping
		// ---------------------------------------------------------------

		// WinAnsi bytes of the text (non-WinAnsi characters become "?"), newlines kept,
		// tabs become 4 spaces, other control characters dropped, and the undefined codes
		// 0x81/0x8D/0x8F/0x90/0x9D become "?".
		private static string Win(string s)
		{
			if (string.IsNullOrEmpty(s))
			{
				return "";
			}

			// Every kind of line break becomes \n so Wrap can split on one character; tabs are
			// expanded before encoding so they are measured as four spaces.
			s = s.Replace("\r\n", "\n").Replace('\r', '\n').Replace('\u2028', '\n').Replace('\u2029', '\n').Replace("\t", "    ");
			byte[] b = Win1252.GetBytes(s);
			StringBuilder sb = new StringBuilder(b.Length);
			// Each output char holds one WinAnsi byte (0 to 255), which Measure's table lookup and
			// Literal's octal escapes rely on.
			foreach (byte c in b)
			{
				if (c == 10)
				{
					sb.Append('\n');
				}
				else if (c >= 32 && c != 127)
				{
					if (c == 0x81 || c == 0x8D || c == 0x8F || c == 0x90 || c == 0x9D)
					{
						sb.Append('?');
					}
					else
					{
						sb.Append((char)c);
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Sums per-byte widths in thousandths of an em and scales by size: "abc" in Courier at 10
		/// pt is 1800 * 10 / 1000 = 18 pt. The long sum cannot overflow on long strings.
		/// </summary>
		private static float Measure(string win, int font, float size)
		{
			int[] w = FontWidths[font];
			long s = 0;
			for (int i = 0; i < win.Length; i++)
			{
				s += w[win[i] & 255];
			}

			return s * size / 1000f;
		}

		// Literal string for the Tj operator: (, ), \ escaped, other characters outside 32-126
		// written in octal.
		private static string Literal(string win)
		{
			// Characters from Win() are below 256, so an octal escape never needs more than three
			// digits.
			StringBuilder sb = new StringBuilder(win.Length + 2);
			sb.Append('(');
			foreach (char ch in win)
			{
				if (ch == '(' || ch == ')' || ch == '\\')
				{
					sb.Append('\\').Append(ch);
				}
				else if (ch < 32 || ch > 126)
				{
					sb.Append('\\').Append(Convert.ToString((int)ch, 8).PadLeft(3, '0'));
				}
				else
				{
					sb.Append(ch);
				}
			}

			sb.Append(')');
			return sb.ToString();
		}

		// One visual line - the text in WinAnsi, fitting maxWidth points when rendered; Last is
		// true for the end of a paragraph.
		private sealed class Line
		{
			public string Text;
			/// <summary>
			/// Marks the final line of a paragraph, so justified text leaves it unstretched.
			/// </summary>
			public bool Last;
		}

		// Lines of the text, broken at \n and between words; overly long words are split where
		// they stop fitting.
		private static List<Line> Wrap(string win, int font, float size, float maxWidth)
		{
			// Each \n-separated part yields at least one Line, even when empty, and only its final
			// Line has Last set. Words are split on single spaces, so runs of spaces survive
			// inside lines while trailing spaces are trimmed.
			List<Line> lines = new List<Line>();
			int[] w = FontWidths[font];
			string[] paragraphs = win.Split('\n');
			foreach (string para in paragraphs)
			{
				string line = "";
				bool haveLine = false;
				List<string> pending = new List<string>();
				string[] words = para.Split(' ');
				foreach (string word in words)
				{
					if (!haveLine)
					{
						line = word;
						haveLine = true;
					}
					else if (Measure(line + " " + word, font, size) <= maxWidth)
					{
						line = line + " " + word;
					}
					else
					{
						pending.Add(line);
						line = word;
					}

					// a word that even on its own does not fit - split it where it stops fitting
					while (line.Length > 1 && Measure(line, font, size) > maxWidth)
					{
						int width = 0;
						float s = 0;
						while (width < line.Length)
						{
							float cw = w[line[width] & 255] * size / 1000f;
							if (width > 0 && s + cw > maxWidth)
							{
								break;
							}

							s += cw;
							width++;
						}

						// Per-character sums can land on the other side of maxWidth than Measure
						// did; this exit keeps the loop from repeating without cutting anything.
						if (width >= line.Length)
						{
							break;
						}

						pending.Add(line.Substring(0, width));
						line = line.Substring(width);
					}
				}

				// The paragraph's last line is added here even when it is empty.
				pending.Add(line);
				for (int i = 0; i < pending.Count; i++)
				{
					lines.Add(new Line { Text = pending[i].TrimEnd(' '), Last = (i == pending.Count - 1) });
				}
			}

			return lines;
		}

		// Compact number for page streams: at most two decimals, "." separator, no trailing zeros.
		private static string N(float v)
		{
			// NaN and infinities print as 0 so the content stream stays parseable. For example,
			// 595.28 gives "595.28", 612 gives "612", and -0.001 rounds to "-0", which becomes
			// "0".
			if (float.IsNaN(v) || float.IsInfinity(v))
			{
				v = 0;
			}

			string s = Math.Round(v, 2).ToString("0.##", CultureInfo.InvariantCulture);
			return s == "-0" ? "0" : s;
		}

		/// <summary>
		/// Three-decimal form used for color components and word spacing.
		/// </summary>
		private static string F3(float v)
		{
			return Math.Round(v, 3).ToString("0.###", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Empty or fully transparent colors count as unset: no background fill, and black where a
		/// color must be written.
		/// </summary>
		private static bool IsNone(Color c)
		{
			return c.IsEmpty || c.A == 0;
		}

		/// <summary>
		/// Gray 96,96,96 gives "0.376 0.376 0.376"; callers follow it with rg (fill) or RG
		/// (stroke).
		/// </summary>
		private static string Rgb(Color c)
		{
			if (IsNone(c))
			{
				return "0 0 0";
			}

			return F3(c.R / 255f) + " " + F3(c.G / 255f) + " " + F3(c.B / 255f);
		}

		// ---------------------------------------------------------------
		// Images
		// ---------------------------------------------------------------

		// A width*height RGB image (DCT encoded or Flate encoded RGB + 8-bit alpha).
		private sealed class EmbeddedImage
		{
			/// <summary>
			/// Unique per distinct image and 1-based; it names the /ImN resource and orders the
			/// image objects in the file.
			/// </summary>
			public int Index;
			public int Width;
			public int Height;
			/// <summary>
			/// True means Data is a complete JPEG file embedded with DCTDecode.
			/// </summary>
			public bool Jpeg;
			public int Components; // 1 = DeviceGray, 3 = DeviceRGB
			public byte[] Data; // JPEG file data or raw RGB pixels
			public byte[] Alpha; // per-pixel alpha (255 = opaque) for DeviceRGB images, or null
		}

		/// <summary>
		/// JPEGs that TryReadJpegInfo accepts are copied unchanged; everything else, including
		/// JPEGs it rejects such as 4-component ones, goes through DecodeRaster. The counter and
		/// cache change only after decoding succeeds, so a failed image takes no index.
		/// </summary>
		private EmbeddedImage LoadImage(byte[] bytes)
		{
			EmbeddedImage cached;
			if (_images.TryGetValue(bytes, out cached))
			{
				return cached;
			}

			EmbeddedImage image = new EmbeddedImage();
			image.Index = _imageCount + 1;
			int w, h, comps;
			if (TryReadJpegInfo(bytes, out w, out h, out comps))
			{
				image.Jpeg = true;
				image.Width = w;
				image.Height = h;
				image.Components = comps;
				// The copy keeps later changes to the caller's array out of the embedded data.
				image.Data = (byte[])bytes.Clone();
			}
			else
			{
				DecodeRaster(bytes, image);
			}

			_imageCount++;
			_images[bytes] = image;
			return image;
		}

		// JPEG SOF segment (8-bit baseline / sequential, JFIF-like streams with 1 or 3 components);
		// everything else is decoded as a raster image.
		private static bool TryReadJpegInfo(byte[] d, out int width, out int height, out int comps)
		{
			// Walks the marker segments from just after SOI. Bytes other than 0xFF are skipped,
			// fill bytes and standalone markers advance without a length, and every other segment
			// is skipped by its two-byte big-endian length, which counts its own two bytes.
			// Meeting EOI or SOS before a frame header means no size is known, so the result is
			// false.
			width = height = comps = 0;
			if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8)
			{
				return false;
			}

			int offset = 2;
			while (offset + 3 < d.Length)
			{
				if (d[offset] != 0xFF)
				{
					offset++;
					continue;
				}

				int marker = d[offset + 1];
				if (marker == 0xFF)
				{
					offset++; // fill bytes
					continue;
				}

				if (marker == 0x00 || marker == 0x01 || marker == 0xD8 || (marker >= 0xD0 && marker <= 0xD7))
				{
					offset += 2; // TEM, RST, SOI
					continue;
				}

				if (marker == 0xD9 || marker == 0xDA)
				{
					return false; // EOI / scan data first
				}

				// SOF3 (lossless JPEG) and SOF5-SOF15 are not supported
				int len = (d[offset + 2] << 8) | d[offset + 3];
				// SOF0, SOF1 and SOF2 frame headers: after marker and length come precision,
				// height, width and component count.
				if (marker == 0xC0 || marker == 0xC1 || marker == 0xC2)
				{
					// Makes sure byte offset+9, the component count, exists.
					if (offset + 9 >= d.Length)
					{
						return false;
					}

					height = (d[offset + 5] << 8) | d[offset + 6];
					width = (d[offset + 7] << 8) | d[offset + 8];
					comps = d[offset + 9];
					int bits = d[offset + 4];
					// Only 8-bit gray or RGB is accepted; 4-component or 12-bit data fall back to
					// .NET decoding.
					if (bits != 8 || width <= 0 || height <= 0 || (comps != 1 && comps != 3))
					{
						return false;
					}

					// the stream must have the scan data and its end
					int scan = -1;
					// The SOS search starts after the frame header and the EOI search after the
					// SOS, so a stream cut short before its end marker is rejected.
					for (int p = offset + 2 + len; p + 1 < d.Length; p++)
					{
						if (d[p] == 0xFF && d[p + 1] == 0xDA)
						{
							scan = p;
							break;
						}
					}

					if (scan < 0)
					{
						return false;
					}

					for (int p = scan + 2; p + 1 < d.Length; p++)
					{
						if (d[p] == 0xFF && d[p + 1] == 0xD9)
						{
							return true;
						}
					}

					return false;
				}

				if (marker == 0xC3 || (marker >= 0xC5 && marker <= 0xC7) || (marker >= 0xC9 && marker <= 0xCB) || (marker >= 0xCD && marker <= 0xCF))
				{
					return false;
				}

				// A length below 2 cannot cover its own bytes; stopping here keeps the loop from
				// moving backward or standing still.
				if (len < 2)
				{
					return false;
				}

				offset += 2 + len;
			}

			return false;
		}

		// Non-JPEG image: pixels decoded by .NET, down-scaled above MAX_IMAGE_PIXELS and stored
		// as RGB plus an alpha soft mask when any pixel is not opaque.
		private static void DecodeRaster(byte[] bytes, EmbeddedImage ei)
		{
			try
			{
				// The MemoryStream must stay open while the GDI+ Image is in use, hence the nested
				// usings.
				using (MemoryStream ms = new MemoryStream(bytes))
				using (Image src = Image.FromStream(ms))
				{
					int w = src.Width;
					int h = src.Height;
					if (w <= 0 || h <= 0)
					{
						throw new ArgumentException("Image has no pixels.");
					}

					// down-scale very large images
					int outW = w;
					int outH = h;
					if ((long)w * h > MAX_IMAGE_PIXELS)
					{
						// The scale keeps the aspect ratio and brings the pixel count to at most
						// MAX_IMAGE_PIXELS; Math.Max keeps each side at 1 or more.
						double scale = Math.Sqrt((double)MAX_IMAGE_PIXELS / ((double)w * h));
						outW = Math.Max(1, (int)(w * scale));
						outH = Math.Max(1, (int)(h * scale));
					}

					using (Bitmap bmp = new Bitmap(outW, outH, PixelFormat.Format32bppArgb))
					{
						using (Graphics g = Graphics.FromImage(bmp))
						{
							// SourceCopy writes source pixels including alpha instead of blending
							// onto the empty bitmap, so transparency survives into the soft mask.
							g.CompositingMode = CompositingMode.SourceCopy;
							g.InterpolationMode = InterpolationMode.HighQualityBicubic;
							g.PixelOffsetMode = PixelOffsetMode.HighQuality;
							g.DrawImage(src, new Rectangle(0, 0, outW, outH),
								0, 0, w, h, GraphicsUnit.Pixel);
						}

						byte[] rgb = new byte[outW * outH * 3];
						byte[] alpha = new byte[outW * outH];
						bool hasAlpha = false;
						byte[] line = new byte[outW * 4];
						BitmapData bd = bmp.LockBits(new Rectangle(0, 0, outW, outH),
							ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
						try
						{
							for (int y = 0; y < outH; y++)
							{
								// Rows are copied one at a time by Stride, which can be larger
								// than outW * 4.
								Marshal.Copy(IntPtr.Add(bd.Scan0, y * bd.Stride), line, 0, outW * 4);
								for (int x = 0; x < outW; x++)
								{
									int s = x * 4;
									int p = y * outW + x;
									// Format32bppArgb holds each pixel as B, G, R, A in memory, so
									// the bytes are reordered to R, G, B.
									rgb[p * 3] = line[s + 2];
									rgb[p * 3 + 1] = line[s + 1];
									rgb[p * 3 + 2] = line[s];
									byte a = line[s + 3];
									alpha[p] = a;
									if (a != 255)
									{
										hasAlpha = true;
									}
								}
							}
						}
						finally
						{
							bmp.UnlockBits(bd);
						}

						ei.Width = outW;
						ei.Height = outH;
						ei.Jpeg = false;
						ei.Components = 3;
						ei.Data = rgb;
						// A fully opaque image keeps no alpha, so Assemble writes no SMask object
						// for it.
						ei.Alpha = hasAlpha ? alpha : null;
					}
				}
			}
			catch (Exception e)
			{
				// Any failure, including the no-pixels check above, is rethrown as
				// ArgumentException naming imageBytes, with the cause as inner exception.
				throw new ArgumentException("The bytes are not a readable JPEG, PNG, GIF or BMP image.", "imageBytes", e);
			}
		}

		// ---------------------------------------------------------------
		// PDF assembly - one object per font / image, a content stream per page, then the xref
		// table and the trailer.
		// ---------------------------------------------------------------

		private sealed class PageBuf
		{
			/// <summary>
			/// Content holds this page's operators in PDF coordinates; Fonts and Images record what
			/// the page draws so Assemble can declare them as resources.
			/// </summary>
			public readonly StringBuilder Content = new StringBuilder();
			public readonly HashSet<int> Fonts = new HashSet<int>();
			public readonly HashSet<EmbeddedImage> Images = new HashSet<EmbeddedImage>();
		}

		private static byte[] Ascii(string s)
		{
			return Encoding.ASCII.GetBytes(s);
		}

		private static byte[] Concat(params byte[][] parts)
		{
			int n = 0;
			foreach (byte[] p in parts)
			{
				n += p.Length;
			}

			byte[] b = new byte[n];
			int i = 0;
			foreach (byte[] p in parts)
			{
				Buffer.BlockCopy(p, 0, b, i, p.Length);
				i += p.Length;
			}

			return b;
		}

		// RFC 1950 zlib stream: header, raw DEFLATE data, Adler-32 checksum.
		private static byte[] Zlib(byte[] data)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				// The two RFC 1950 header bytes; DeflateStream writes only raw DEFLATE data, so
				// header and checksum are added by hand.
				ms.WriteByte(120);
				ms.WriteByte(156);
				// Empty input still needs a complete DEFLATE stream between the header and the
				// checksum.
				if (data.Length == 0)
				{
					// an empty final block
					ms.WriteByte(0x03);
					ms.WriteByte(0x00);
				}
				else
				{
					// leaveOpen is true so disposing the DeflateStream flushes its final block
					// without closing ms, which still takes the checksum.
					using (DeflateStream ds = new DeflateStream(ms, CompressionLevel.Optimal, true))
					{
						ds.Write(data, 0, data.Length);
					}
				}

				// Adler-32 of the uncompressed data, with a starting at 1 and b at 0; 5552 bytes
				// is the longest run whose sums cannot overflow a uint before the modulo 65521
				// reduction. The result is written big-endian.
				uint a = 1;
				uint b = 0;
				int i = 0;
				while (i < data.Length)
				{
					int n = Math.Min(5552, data.Length - i);
					for (int k = 0; k < n; k++)
					{
						a += data[i++];
						b += a;
					}

					a %= 65521;
					b %= 65521;
				}

				uint adler = (b << 16) | a;
				ms.WriteByte((byte)(adler >> 24));
				ms.WriteByte((byte)(adler >> 16));
				ms.WriteByte((byte)(adler >> 8));
				ms.WriteByte((byte)adler);
				return ms.ToArray();
			}
		}

		/// <summary>
		/// /Length is the stored byte count after compression; a caller that needs another filter,
		/// as for JPEG, puts it in dictBody and passes deflate false.
		/// </summary>
		private byte[] StreamObject(string dictBody, byte[] data, bool deflate)
		{
			byte[] stream = deflate ? Zlib(data) : data;
			string dict = "<< " + dictBody + " /Length " + stream.Length.ToString(CultureInfo.InvariantCulture)
				+ (deflate ? " /Filter /FlateDecode" : "") + " >>\nstream\n";
			return Concat(Ascii(dict), stream, Ascii("\nendstream"));
		}

		/// <summary>
		/// Printable ASCII becomes a literal string; anything else becomes a hex string of UTF-16BE
		/// code units after the FEFF byte-order mark, so "Ä" is written &lt;FEFF00C4&gt;.
		/// </summary>
		private static string InfoString(string s)
		{
			bool ascii = true;
			foreach (char c in s)
			{
				if (c < 32 || c > 126)
				{
					ascii = false;
					break;
				}
			}

			if (ascii)
			{
				return Literal(s);
			}

			StringBuilder hex = new StringBuilder("<FEFF");
			foreach (char c in s)
			{
				hex.Append(((int)c).ToString("X4", CultureInfo.InvariantCulture));
			}

			return hex.Append('>').ToString();
		}

		/// <summary>
		/// Produces D: and the local time as yyyyMMddHHmmss, then the local UTC offset as sign,
		/// hours and minutes: an offset of minus five and a half hours ends in -05'30'.
		/// </summary>
		private static string PdfDate(DateTime dt)
		{
			TimeSpan off = TimeZoneInfo.Local.GetUtcOffset(dt);
			string sign = off < TimeSpan.Zero ? "-" : "+";
			off = off.Duration();
			return "D:" + dt.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + sign
				+ off.Hours.ToString("00", CultureInfo.InvariantCulture) + "'"
				+ off.Minutes.ToString("00", CultureInfo.InvariantCulture) + "'";
		}

		/// <summary>
		/// Collects the fonts and images the pages really use, assigns object numbers, builds each
		/// object body into obj[n], then writes them in number order while recording offsets for
		/// the xref.
		/// </summary>
		private byte[] Assemble(Layouter lay)
		{
			List<PageBuf> pages = lay.Pages;
			SortedSet<int> fonts = new SortedSet<int>(); // base-font indexes actually used
			SortedDictionary<int, EmbeddedImage> images = new SortedDictionary<int, EmbeddedImage>();
			foreach (PageBuf pg in pages)
			{
				foreach (int f in pg.Fonts)
				{
					fonts.Add(f);
				}

				foreach (EmbeddedImage im in pg.Images)
				{
					images[im.Index] = im;
				}
			}

			// With no text drawn, Helvetica is still declared so every page has a non-empty /Font
			// resource.
			if (fonts.Count == 0)
			{
				fonts.Add(0);
			}

			// object numbers: 1 catalog, 2 page tree, 3 info, then fonts, images (+ their alpha
			// soft masks), page objects, page contents
			int next = 4;
			Dictionary<int, int> fontObj = new Dictionary<int, int>();
			foreach (int f in fonts)
			{
				fontObj[f] = next++;
			}

			Dictionary<int, int> imgObj = new Dictionary<int, int>();
			Dictionary<int, int> smaskObj = new Dictionary<int, int>();
			foreach (KeyValuePair<int, EmbeddedImage> kv in images)
			{
				imgObj[kv.Key] = next++;
				if (kv.Value.Alpha != null)
				{
					smaskObj[kv.Key] = next++;
				}
			}

			int[] pageObj = new int[pages.Count];
			int[] contObj = new int[pages.Count];
			for (int i = 0; i < pages.Count; i++)
			{
				pageObj[i] = next++;
				contObj[i] = next++;
			}

			int numObjects = next;

			byte[][] obj = new byte[numObjects][];
			obj[1] = Ascii("<< /Type /Catalog /Pages 2 0 R >>");
			StringBuilder kids = new StringBuilder();
			foreach (int o in pageObj)
			{
				kids.Append(o).Append(" 0 R ");
			}

			obj[2] = Ascii("<< /Type /Pages /Count " + pages.Count + " /Kids [" + kids.ToString().TrimEnd() + "] >>");

			StringBuilder info = new StringBuilder("<< ");
			if (!string.IsNullOrEmpty(Title)) { info.Append("/Title ").Append(InfoString(Title)).Append(' '); }
			if (!string.IsNullOrEmpty(Author)) { info.Append("/Author ").Append(InfoString(Author)).Append(' '); }
			if (!string.IsNullOrEmpty(Subject)) { info.Append("/Subject ").Append(InfoString(Subject)).Append(' '); }
			if (!string.IsNullOrEmpty(Keywords)) { info.Append("/Keywords ").Append(InfoString(Keywords)).Append(' '); }
			if (!string.IsNullOrEmpty(Creator)) { info.Append("/Creator ").Append(InfoString(Creator)).Append(' '); }
			if (!string.IsNullOrEmpty(Producer)) { info.Append("/Producer ").Append(InfoString(Producer)).Append(' '); }
			// When CreationDate is null the current time is taken at each ToBytes call.
			info.Append("/CreationDate ").Append(Literal(PdfDate(CreationDate ?? DateTime.Now))).Append(" >>");
			obj[3] = Ascii(info.ToString());

			// font dictionaries with explicit /Widths (matching the Win() character repertoire)
			foreach (int f in fonts)
			{
				int[] w = FontWidths[f];
				StringBuilder wb = new StringBuilder();
				// 224 widths for codes 32 to 255, matching /FirstChar and /LastChar, so viewers
				// space the text exactly as Measure did.
				for (int c = 32; c <= 255; c++)
				{
					wb.Append(w[c]).Append(' ');
				}

				obj[fontObj[f]] = Ascii("<< /Type /Font /Subtype /Type1 /BaseFont /" + BaseFontNames[f]
					+ " /Encoding /WinAnsiEncoding /FirstChar 32 /LastChar 255 /Widths ["
					+ wb.ToString().TrimEnd() + "] >>");
			}

			foreach (KeyValuePair<int, EmbeddedImage> kv in images)
			{
				EmbeddedImage ei = kv.Value;
				string dict = "/Type /XObject /Subtype /Image /Width " + ei.Width + " /Height " + ei.Height
					+ " /ColorSpace " + (ei.Components == 1 ? "/DeviceGray" : "/DeviceRGB") + " /BitsPerComponent 8";
				if (ei.Jpeg)
				{
					// JPEG bytes are embedded unchanged and never recompressed, whatever Compress
					// says.
					obj[imgObj[kv.Key]] = StreamObject(dict + " /Filter /DCTDecode", ei.Data, false);
				}
				else
				{
					if (ei.Alpha != null)
					{
						// The mask object repeats the image's Width and Height, as a soft mask
						// must match its image.
						dict += " /SMask " + smaskObj[kv.Key] + " 0 R";
					}

					obj[imgObj[kv.Key]] = StreamObject(dict, ei.Data, Compress);
					if (ei.Alpha != null)
					{
						obj[smaskObj[kv.Key]] = StreamObject("/Type /XObject /Subtype /Image /Width " + ei.Width + " /Height " + ei.Height
							+ " /ColorSpace /DeviceGray /BitsPerComponent 8", ei.Alpha, Compress);
					}
				}
			}

			// One font dictionary listing every used font is shared by all pages; the /F names use
			// the ResolveFont index, matching "/F" in DrawTextLine.
			StringBuilder fontRes = new StringBuilder("/Font << ");
			foreach (int f in fonts)
			{
				fontRes.Append("/F").Append(f).Append(' ').Append(fontObj[f]).Append(" 0 R ");
			}

			fontRes.Append(">>");

			string mediaBox = "[0 0 " + N(lay.PageW) + " " + N(lay.PageH) + "]";
			for (int i = 0; i < pages.Count; i++)
			{
				PageBuf pg = pages[i];
				string res = "<< " + fontRes;
				if (pg.Images.Count > 0)
				{
					StringBuilder xo = new StringBuilder(" /XObject << ");
					// Only images drawn on this page are listed, sorted by Index; the /Im names
					// match the Do operators from LayoutImage.
					List<EmbeddedImage> ordered = new List<EmbeddedImage>(pg.Images);
					ordered.Sort(delegate (EmbeddedImage a, EmbeddedImage b) { return a.Index.CompareTo(b.Index); });
					foreach (EmbeddedImage im in ordered)
					{
						xo.Append("/Im").Append(im.Index).Append(' ').Append(imgObj[im.Index]).Append(" 0 R ");
					}

					res += xo + ">>";
				}

				res += " >>";
				obj[pageObj[i]] = Ascii("<< /Type /Page /Parent 2 0 R /MediaBox " + mediaBox
					+ " /Contents " + contObj[i] + " 0 R /Resources " + res + " >>");
				obj[contObj[i]] = StreamObject("", Ascii(pg.Content.ToString()), Compress);
			}

			using (MemoryStream ms = new MemoryStream())
			{
				// The second line is a comment made of bytes above 127, the usual PDF hint that
				// the file holds binary data.
				byte[] header = Concat(Ascii("%PDF-1.4\n%"), new byte[] { 0xE2, 0xE3, 0xCF, 0xD3 }, Ascii("\n"));
				ms.Write(header, 0, header.Length);
				long[] offsets = new long[numObjects];
				for (int n = 1; n < numObjects; n++)
				{
					// Objects go out in number order, so offsets[n] is the position of "n 0 obj".
					offsets[n] = ms.Position;
					byte[] head = Ascii(n + " 0 obj\n");
					byte[] tail = Ascii("\nendobj\n");
					ms.Write(head, 0, head.Length);
					ms.Write(obj[n], 0, obj[n].Length);
					ms.Write(tail, 0, tail.Length);
				}

				long xref = ms.Position;
				StringBuilder x = new StringBuilder();
				x.Append("xref\n0 ").Append(numObjects).Append('\n');
				// Each xref entry is exactly 20 bytes: 10-digit offset, 5-digit generation, type
				// and a two-character end of line.
				x.Append("0000000000 65535 f \n");
				for (int n = 1; n < numObjects; n++)
				{
					x.Append(offsets[n].ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
				}

				// /Size counts object 0 as well, hence numObjects.
				x.Append("trailer\n<< /Size ").Append(numObjects).Append(" /Root 1 0 R /Info 3 0 R >>\nstartxref\n");
				x.Append(xref.ToString(CultureInfo.InvariantCulture)).Append("\n%%EOF\n");
				byte[] trailer = Ascii(x.ToString());
				ms.Write(trailer, 0, trailer.Length);
				return ms.ToArray();
			}
		}

		// ---------------------------------------------------------------
		// Layout - blocks are placed top-down inside the margins; a paragraph line, rule or
		// image that does not fit the rest of the page moves to a new page; table rows are
		// split across pages when needed.
		// ---------------------------------------------------------------

		private sealed class PCell
		{
			/// <summary>
			/// Per-cell values prepared once per row: resolved font index and size, line height Lh,
			/// colors, alignment and wrapped lines; Lines stays empty for absent cells or empty
			/// text.
			/// </summary>
			public int Font, Align;
			public float Size, Lh;
			public Color Color, Back;
			public bool Underline;
			public List<Line> Lines = new List<Line>();
		}

		private sealed class Layouter
		{
			private readonly SimplePdfWriter _w;
			public readonly List<PageBuf> Pages = new List<PageBuf>();
			public readonly float PageW;
			public readonly float PageH;
			private readonly float _margin;
			private readonly float _bodyW;
			private readonly float _bodyTop;
			private readonly float _bodyBottom;
			private PageBuf _pg;
			private float _y; // current position, points from the page top
			/// <summary>
			/// The _y at which this page's flowing content begins; fit checks move to a new page
			/// only when _y has passed it, so an item taller than the body is drawn on a fresh page
			/// instead of asking for pages without end. Repeated table headers move it down.
			/// </summary>
			private float _contentStart;
			/// <summary>
			/// Set per table by LayoutTable; TableBreak repeats header rows only when it is true.
			/// </summary>
			private bool _repeatHeaderOk;

			/// <summary>
			/// Letter with 72 pt margins gives a body 468 pt wide and 648 pt tall. The check
			/// rejects non-positive or NaN page sizes (!(x &gt; 0) is true for NaN), negative
			/// margins and bodies under 36 pt in either direction.
			/// </summary>
			public Layouter(SimplePdfWriter w)
			{
				_w = w;
				float pw = w.PageWidthPoints;
				float ph = w.PageHeightPoints;
				if (w.Landscape && pw < ph)
				{
					float t = pw;
					pw = ph;
					ph = t;
				}

				PageW = pw;
				PageH = ph;
				_margin = w.MarginPoints;
				_bodyW = pw - 2 * _margin;
				_bodyTop = _margin;
				_bodyBottom = ph - _margin;
				if (!(pw > 0) || !(ph > 0) || _margin < 0 || _bodyW < 36 || _bodyBottom - _bodyTop < 36)
				{
					throw new InvalidOperationException("Page size and margins leave no room for content.");
				}
			}

			public void Run()
			{
				// The first page exists before any block is placed.
				NewPage();
				foreach (object block in _w._blocks)
				{
					ParaBlock p = block as ParaBlock;
					if (p != null)
					{
						LayoutParagraph(p);
						continue;
					}

					SpacerBlock sp = block as SpacerBlock;
					if (sp != null)
					{
						// A spacer only moves _y; if it passes the bottom, the next block's fit
						// check starts a new page.
						_y += sp.Height;
						continue;
					}

					RuleBlock r = block as RuleBlock;
					if (r != null)
					{
						LayoutRule(r);
						continue;
					}

					ImageBlock ib = block as ImageBlock;
					if (ib != null)
					{
						LayoutImage(ib);
						continue;
					}

					PdfTable t = block as PdfTable;
					if (t != null)
					{
						LayoutTable(t);
						continue;
					}

					// A break is skipped while _y has not moved past the page's start, so
					// consecutive breaks, or a break at the top, make no blank pages.
					if (block is PageBreakBlock && _y > _contentStart + 0.01f)
					{
						NewPage();
					}
				}

				// an empty document still gets one page; a trailing page that nothing ever
				// reached is dropped (break right after the last element)
				if (Pages.Count > 1 && _pg.Content.Length == 0)
				{
					Pages.RemoveAt(Pages.Count - 1);
				}

				// Headers and footers need the final page count for {pages}, so they are drawn
				// last into each page's stream, on top of the body.
				DrawHeadersAndFooters();
			}

			private void NewPage()
			{
				if (Pages.Count >= MAX_PAGES)
				{
					throw new InvalidOperationException("The document would exceed " + MAX_PAGES + " pages.");
				}

				_pg = new PageBuf();
				Pages.Add(_pg);
				_y = _bodyTop;
				_contentStart = _y;
			}

			/// <summary>
			/// Lines are placed one at a time, so a paragraph can continue on the next page. An
			/// empty paragraph still takes one line height, because Wrap returns one empty line and
			/// only its drawing is skipped.
			/// </summary>
			private void LayoutParagraph(ParaBlock p)
			{
				int font = ResolveFont(p.Style);
				float size = ResolveSize(p.Style);
				float lh = size * LineHeightFactor;
				Color color = p.Style != null ? p.Style.ForeColor : Color.Empty;
				int align = p.Style != null ? p.Style.HAlign : HAlignLeft;
				bool underline = p.Style != null && p.Style.Underline;

				List<Line> lines = Wrap(Win(p.Text), font, size, _bodyW);
				foreach (Line line in lines)
				{
					if (_y + lh > _bodyBottom + 0.01f && _y > _contentStart + 0.01f)
					{
						NewPage();
					}

					DrawTextLine(line.Text, font, size, color, _margin, _y, _bodyW, align, line.Last, underline);
					_y += lh;
				}

				_y += p.SpaceAfter >= 0 ? p.SpaceAfter : _w.ParagraphSpacing;
			}

			/// <summary>
			/// Leaves 3 pt above and below the stroke: a 0.75 pt rule at _y 100 is stroked 103.375
			/// pt from the top and advances _y by 6.75.
			/// </summary>
			private void LayoutRule(RuleBlock r)
			{
				float need = r.Thickness + 6;
				if (_y + need > _bodyBottom + 0.01f && _y > _contentStart + 0.01f)
				{
					NewPage();
				}

				// PDF y runs upward from the page bottom, hence PageH minus the top-down position.
				float yy = PageH - (_y + 3 + r.Thickness / 2);
				_pg.Content.Append("q ").Append(Rgb(r.Color)).Append(" RG ").Append(N(r.Thickness)).Append(" w ")
					.Append(N(_margin)).Append(' ').Append(N(yy)).Append(" m ")
					.Append(N(_margin + _bodyW)).Append(' ').Append(N(yy)).Append(" l S Q\n");
				_y += need;
			}

			/// <summary>
			/// 96 DPI is 0.75 pt per pixel, so 400x300 px becomes 300x225 pt; a single given side
			/// scales the other by the pixel aspect ratio. Width and then height are capped to the
			/// body with the ratio kept: a 640 pt wide image on a 468 pt body is scaled by 468/640.
			/// </summary>
			private void LayoutImage(ImageBlock ib)
			{
				EmbeddedImage ei = ib.Image;
				float wd = ib.Width;
				float ht = ib.Height;
				if (wd <= 0 && ht <= 0)
				{
					// the image's 96 DPI pixel size
					wd = ei.Width * 0.75f;
					ht = ei.Height * 0.75f;
				}
				else if (ht <= 0)
				{
					ht = wd * ei.Height / ei.Width;
				}
				else if (wd <= 0)
				{
					wd = ht * ei.Width / ei.Height;
				}

				if (wd > _bodyW)
				{
					ht *= _bodyW / wd;
					wd = _bodyW;
				}

				float maxH = _bodyBottom - _bodyTop;
				if (ht > maxH)
				{
					wd *= maxH / ht;
					ht = maxH;
				}

				if (_y + ht > _bodyBottom + 0.01f && _y > _contentStart + 0.01f)
				{
					NewPage();
				}

				float x = _margin;
				if (ib.HAlign == HAlignCenter)
				{
					x = _margin + (_bodyW - wd) / 2;
				}
				else if (ib.HAlign == HAlignRight)
				{
					x = _margin + _bodyW - wd;
				}

				// The cm matrix stretches the unit-square image to wd by ht with its lower-left
				// corner at x, yy.
				float yy = PageH - (_y + ht);
				_pg.Images.Add(ei);
				_pg.Content.Append("q ").Append(N(wd)).Append(" 0 0 ").Append(N(ht)).Append(' ')
					.Append(N(x)).Append(' ').Append(N(yy)).Append(" cm /Im").Append(ei.Index).Append(" Do Q\n");
				// Images always add ParagraphSpacing below themselves.
				_y += ht + _w.ParagraphSpacing;
			}

			// top is the top of the line; the last line of a paragraph is not justified.
			private void DrawTextLine(string text, int font, float size, Color color, float x, float top,
				float width, int align, bool last, bool underline)
			{
				// Empty lines draw nothing and do not register the font on the page.
				if (text.Length == 0)
				{
					return;
				}

				float tw = Measure(text, font, size);
				float extra = 0;
				float ex = 0;
				if (align == HAlignCenter)
				{
					extra = (width - tw) / 2;
				}
				else if (align == HAlignRight)
				{
					extra = width - tw;
				}
				else if (align == HAlignJustify && !last)
				{
					// Extra width is spread over spaces with Tw word spacing, which acts on byte
					// 32 in these single-byte fonts: width 468, text 450 and 6 spaces give 3 pt
					// per space. Lines without spaces, or already full, stay left-aligned.
					int spaces = 0;
					foreach (char ch in text)
					{
						if (ch == ' ')
						{
							spaces++;
						}
					}

					if (spaces > 0 && tw < width)
					{
						ex = (width - tw) / spaces; // Tw takes unscaled text space units
						tw = width;
					}
				}

				// Centered or right-aligned lines wider than the area get a negative offset,
				// clamped so they start at the left edge.
				if (extra < 0)
				{
					extra = 0;
				}

				// 11 pt text whose line top is 72 pt has its baseline at 81.46 pt, so on a 792 pt
				// page ty is 710.54.
				float baseline = top + size * BaselineFactor;
				float tx = x + extra;
				float ty = PageH - baseline;
				StringBuilder b = _pg.Content;
				b.Append("BT\n/F").Append(font).Append(' ').Append(N(size)).Append(" Tf\n")
					.Append(Rgb(color)).Append(" rg\n").Append(N(tx)).Append(' ').Append(N(ty)).Append(" Td\n");
				if (ex > 0)
				{
					b.Append(F3(ex)).Append(" Tw\n");
				}

				b.Append(Literal(text)).Append(" Tj\n");
				if (ex > 0)
				{
					b.Append("0 Tw\n");
				}

				b.Append("ET\n");
				// Recorded so Assemble declares the font for this page.
				_pg.Fonts.Add(font);

				if (underline)
				{
					// a line just below the baseline
					float uy = PageH - (baseline + size * 0.12f);
					b.Append("q ").Append(Rgb(color)).Append(" RG ").Append(N(Math.Max(0.4f, size * 0.06f))).Append(" w ")
						.Append(N(tx)).Append(' ').Append(N(uy)).Append(" m ")
						.Append(N(tx + tw)).Append(' ').Append(N(uy)).Append(" l S Q\n");
				}
			}

			/// <summary>
			/// re takes the lower-left corner, so the bottom edge is PageH - (top + height).
			/// </summary>
			private void FillRect(float x, float top, float width, float height, Color color)
			{
				_pg.Content.Append("q ").Append(Rgb(color)).Append(" rg ")
					.Append(N(x)).Append(' ').Append(N(PageH - (top + height))).Append(' ')
					.Append(N(width)).Append(' ').Append(N(height)).Append(" re f Q\n");
			}

			private void LayoutTable(PdfTable t)
			{
				// Empty tables add nothing, not even spacing.
				if (t.RowCount == 0 || t.ColCount == 0)
				{
					return;
				}

				float[] cw = ResolveColumnWidths(t);
				_repeatHeaderOk = false;
				// For example, 3 rows with HeaderRows 5 give 2 header rows.
				int header = Math.Min(t.HeaderRows, t.RowCount - 1); // at least one body row remains
				if (header > 0)
				{
					float sum = 0;
					for (int r = 0; r < header; r++)
					{
						sum += RowHeight(t, PrepareRow(t, r, cw));
					}

					// On Letter with 72 pt margins the header rows must total under 324 pt to be
					// repeated.
					_repeatHeaderOk = sum < (_bodyBottom - _bodyTop) / 2;
				}

				for (int r = 0; r < t.RowCount; r++)
				{
					LayoutRow(t, r, cw, header, false);
				}

				_y += _w.ParagraphSpacing;
			}

			// Set widths; unset ones share the space left equally (at least 20 points); all are
			// scaled down when the table is wider than the body.
			private float[] ResolveColumnWidths(PdfTable t)
			{
				// Non-positive set widths count as unset. For example, widths 300 and 200 with one
				// unset column on a 468 pt body: the unset column gets the 20 pt minimum, and the
				// sum of 520 is scaled by 0.9 to 270, 180 and 18.
				int cols = t.ColCount;
				float[] cw = new float[cols];
				float set = 0;
				int unset = 0;
				for (int c = 0; c < cols; c++)
				{
					float width;
					if (t.ColWidths.TryGetValue(c, out width) && width > 0)
					{
						cw[c] = width;
						set += width;
					}
					else
					{
						unset++;
					}
				}

				if (unset > 0)
				{
					float each = Math.Max((_bodyW - set) / unset, 20);
					for (int c = 0; c < cols; c++)
					{
						if (cw[c] <= 0)
						{
							cw[c] = each;
						}
					}
				}

				float sum = 0;
				for (int c = 0; c < cols; c++)
				{
					sum += cw[c];
				}

				if (sum > _bodyW)
				{
					float k = _bodyW / sum;
					for (int c = 0; c < cols; c++)
					{
						cw[c] *= k;
					}
				}

				return cw;
			}

			// Per-cell font, lines (wrapped to the cell's text area) and line height.
			private PCell[] PrepareRow(PdfTable t, int r, float[] cw)
			{
				// Missing rows or cells get the default style and no lines; text wraps to the
				// column width minus padding on both sides, but at least 1 pt.
				int cols = cw.Length;
				PCell[] cell = new PCell[cols];
				Dictionary<int, PdfCell> cells;
				t.Rows.TryGetValue(r, out cells);
				for (int c = 0; c < cols; c++)
				{
					PdfCell dc = null;
					if (cells != null)
					{
						cells.TryGetValue(c, out dc);
					}

					PdfTextStyle st = dc != null ? dc.Style : null;
					PCell pc = new PCell();
					pc.Font = ResolveFont(st);
					pc.Size = ResolveSize(st);
					pc.Lh = pc.Size * LineHeightFactor;
					pc.Color = st != null ? st.ForeColor : Color.Empty;
					pc.Back = st != null ? st.BackColor : Color.Empty;
					pc.Align = st != null ? st.HAlign : HAlignLeft;
					pc.Underline = st != null && st.Underline;
					if (dc != null && dc.Text.Length > 0)
					{
						pc.Lines = Wrap(Win(dc.Text), pc.Font, pc.Size, Math.Max(cw[c] - 2 * t.CellPadding, 1));
					}

					cell[c] = pc;
				}

				return cell;
			}

			// An empty row keeps the height of one default-size line. Row height = padding, the
			// tallest cell's text, then padding again.
			private float RowHeight(PdfTable t, PCell[] cells)
			{
				// With CellPadding 4, a cell of three 11 pt lines gives 8 + 3 * 13.2 = 47.6 pt.
				float h = 0;
				bool any = false;
				foreach (PCell c in cells)
				{
					h = Math.Max(h, c.Lines.Count * c.Lh);
					if (c.Lines.Count > 0)
					{
						any = true;
					}
				}

				return 2 * t.CellPadding + (any ? h : DefaultFontSize * LineHeightFactor);
			}

			// One row - painted as many segments as the cell with most lines needs; following
			// segments start where the previous one stopped, on a new page, with the header rows
			// repeated when that is allowed.
			private void LayoutRow(PdfTable t, int r, float[] cw, int headerRows, bool repeating)
			{
				// Cells are prepared again on each call, so a repeated header is rewrapped with
				// the same widths.
				PCell[] cells = PrepareRow(t, r, cw);
				int cols = cells.Length;
				float pad = t.CellPadding;
				float rh = RowHeight(t, cells);
				bool text = false;
				foreach (PCell c in cells)
				{
					if (c.Lines.Count > 0)
					{
						text = true;
					}
				}

				// The whole row is checked first: a row that fits a fresh page moves there intact
				// instead of being split.
				if (_y + rh > _bodyBottom + 0.01f && _y > _contentStart + 0.01f)
				{
					TableBreak(t, r, cw, headerRows, repeating);
				}

				int[] pos = new int[cols];

				// Rows with no text are drawn as one block of the default height and never split.
				if (!text)
				{
					DrawRowSegment(t, cells, cw, pos, new int[cols], rh);
					_y += rh;
					return;
				}

				// all cells advance together; the tallest one dictates the segment height
				while (true)
				{
					// room is the text space left on this page after padding; each cell takes as
					// many whole lines as fit, and the segment is as tall as the tallest take.
					float room = _bodyBottom - _y - 2 * pad;
					int[] take = new int[cols];
					float maxText = 0;
					bool anyTake = false;
					bool more = false;
					for (int c = 0; c < cols; c++)
					{
						PCell def = cells[c];
						float h = 0;
						int k = 0;
						while (pos[c] + k < def.Lines.Count && h + def.Lh <= room + 0.01f)
						{
							h += def.Lh;
							k++;
						}

						take[c] = k;
						maxText = Math.Max(maxText, h);
						if (k > 0)
						{
							anyTake = true;
						}

						if (pos[c] + k < def.Lines.Count)
						{
							more = true;
						}
					}

					if (!anyTake) // nothing fits - break the page, or on a fresh page force one line per cell
					{
						if (_y > _contentStart + 0.01f)
						{
							TableBreak(t, r, cw, headerRows, repeating);
							// The segment is retried on the new page.
							continue;
						}

						// On a fresh page one line per unfinished cell is forced even past the
						// bottom, so every pass makes progress.
						maxText = 0;
						more = false;
						for (int c = 0; c < cols; c++)
						{
							if (pos[c] < cells[c].Lines.Count)
							{
								take[c] = 1;
								maxText = Math.Max(maxText, cells[c].Lh);
							}
						}

						for (int c = 0; c < cols; c++)
						{
							if (pos[c] + take[c] < cells[c].Lines.Count)
							{
								more = true;
							}
						}
					}

					float segH = 2 * pad + maxText;
					DrawRowSegment(t, cells, cw, pos, take, segH);
					_y += segH;
					for (int c = 0; c < cols; c++)
					{
						// Cells that finish early show only background and border in later
						// segments.
						pos[c] += take[c];
					}

					if (!more)
					{
						break;
					}

					// Lines remain, so the row continues on a new page, possibly below repeated
					// headers.
					TableBreak(t, r, cw, headerRows, repeating);
				}
			}

			// New page inside a table: the header rows are repeated first when allowed and
			// when not already repeating them.
			private void TableBreak(PdfTable t, int r, float[] cw, int headerRows, bool repeating)
			{
				NewPage();
				// repeating keeps headers drawn inside a repeat from repeating again, and r >=
				// headerRows keeps breaks within the header rows from repeating them.
				if (!repeating && headerRows > 0 && r >= headerRows && _repeatHeaderOk)
				{
					for (int h = 0; h < headerRows; h++)
					{
						LayoutRow(t, h, cw, headerRows, true);
					}

					// the repeated header counts as the start of the page
					_contentStart = _y;
				}
			}

			// _y is the segment top; pos are the first lines drawn, take their count.
			private void DrawRowSegment(PdfTable t, PCell[] cells, float[] cw, int[] pos, int[] take, float rowH)
			{
				// Backgrounds and text go first per cell and borders last, so a neighbour's fill
				// cannot cover a border.
				float pad = t.CellPadding;
				float x = _margin;
				for (int c = 0; c < cells.Length; c++)
				{
					PCell def = cells[c];
					if (!IsNone(def.Back))
					{
						FillRect(x, _y, cw[c], rowH, def.Back);
					}

					for (int k = 0; k < take[c]; k++)
					{
						Line line = def.Lines[pos[c] + k];
						DrawTextLine(line.Text, def.Font, def.Size, def.Color, x + pad,
							_y + pad + k * def.Lh, cw[c] - 2 * pad, def.Align, line.Last, def.Underline);
					}

					x += cw[c];
				}

				if (t.BorderWidth > 0)
				{
					StringBuilder b = _pg.Content;
					b.Append("q ").Append(N(t.BorderWidth)).Append(" w ").Append(Rgb(t.BorderColor)).Append(" RG\n");
					x = _margin;
					for (int c = 0; c < cells.Length; c++)
					{
						// Each cell gets its own rectangle, so shared edges are stroked twice in
						// the same place; the single S below strokes them all.
						b.Append(N(x)).Append(' ').Append(N(PageH - (_y + rowH))).Append(' ')
							.Append(N(cw[c])).Append(' ').Append(N(rowH)).Append(" re\n");
						x += cw[c];
					}

					b.Append("S\nQ\n");
				}
			}

			private void DrawHeadersAndFooters()
			{
				bool hasHeader = !string.IsNullOrEmpty(_w.HeaderText);
				bool hasFooter = !string.IsNullOrEmpty(_w.FooterText);
				if (!hasHeader && !hasFooter)
				{
					return;
				}

				// The default style is built per call and leaves the font name unset, so
				// ResolveFont gives Helvetica.
				PdfTextStyle st = _w.HeaderFooterStyle;
				if (st == null)
				{
					st = new PdfTextStyle();
					st.FontSize = 9;
					st.ForeColor = Color.FromArgb(96, 96, 96);
					st.HAlign = HAlignCenter;
				}

				int font = ResolveFont(st);
				float size = ResolveSize(st);
				float lh = size * LineHeightFactor;
				int pages = Pages.Count;
				for (int i = 0; i < pages; i++)
				{
					// Pointing _pg at each page makes DrawTextLine append there and register the
					// font for that page.
					_pg = Pages[i];
					if (hasHeader)
					{
						// Centered in the top margin: a 72 pt margin and 9 pt text (10.8 pt line)
						// put the line top at 30.6 pt.
						DrawHeaderFooterLine(_w.HeaderText, i + 1, pages, font, size, st, _margin / 2 - lh / 2);
					}

					if (hasFooter)
					{
						DrawHeaderFooterLine(_w.FooterText, i + 1, pages, font, size, st, PageH - _margin / 2 - lh / 2);
					}
				}
			}

			private void DrawHeaderFooterLine(string template, int page, int pages, int font, float size,
				PdfTextStyle st, float top)
			{
				// "{pages}" is not touched by the "{page}" replacement, since "s" follows "page"
				// in it. Only the first line is kept, and a line too wide is cut to what Wrap puts
				// on its first line.
				string text = Win(template.Replace("{page}", page.ToString(CultureInfo.InvariantCulture))
					.Replace("{pages}", pages.ToString(CultureInfo.InvariantCulture)));
				int nl = text.IndexOf('\n');
				if (nl >= 0)
				{
					text = text.Substring(0, nl);
				}

				float width = _bodyW;
				if (Measure(text, font, size) > width)
				{
					List<Line> lines = Wrap(text, font, size, width);
					text = lines.Count > 0 ? lines[0].Text : "";
				}

				// last is always true, so justified headers and footers are not stretched.
				DrawTextLine(text, font, size, st.ForeColor, _margin, top, width, st.HAlign, true, st.Underline);
			}
		}
	}
}
