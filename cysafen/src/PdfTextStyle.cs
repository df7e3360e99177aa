using System.Drawing;

namespace cysafen
{
	/// <summary>
	/// Text formatting for SimplePdfWriter paragraphs, headers/footers and PdfTable cells.
	/// A null FontName or FontSize of 0 or less keeps the writer's defaults (Helvetica, its
	/// default size); an empty colour keeps black text on no fill. HAlign: 0 left, 1 centre,
	/// 2 right, 3 justify.
	/// </summary>
	public class PdfTextStyle
	{
		public string FontName;
		public float FontSize;
		public bool Bold;
		public bool Italic;
		public bool Underline;
		public Color ForeColor = Color.Empty;
		public Color BackColor = Color.Empty;
		public int HAlign;
	}
}
