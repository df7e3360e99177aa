// Stand-in for the Word object model (Microsoft.Office.Interop.Word) that st's DataGridViewExporter.ExportToWord
// drives through COM: Application, Documents, Document (over st's own _Document), PageSetup, Selection,
// ParagraphFormat, TabStops, Range, Font and the Wd enums. Word is a Windows host program that is not
// installed here: creating the Application fails as COM does when the class is not registered, and
// ExportToWord reports the error. The program's own writer (cysafen's SimpleMsWordExport, used by
// ExportWithSimpleMsWord, which the grid's Word export calls) does not need Word. Called members only.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
	public enum WdOrientation { wdOrientLandscape = 1 }
	public enum WdAlignmentTabAlignment { wdLeft = 0, wdCenter = 1, wdRight = 2 }
	public enum WdUnderline { wdUnderlineSingle = 1 }
	public enum WdColor { }

	public class Application
	{
		const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

		public Application()
		{
			throw new COMException("Microsoft Word is not installed (class not registered).", REGDB_E_CLASSNOTREG);
		}

		public bool ShowAnimation { get; set; }
		public bool Visible { get; set; }
		public Documents Documents { get; }
		public Selection Selection { get; }
		public float PointsToInches(float Points) { return Points / 72f; }
		public float InchesToPoints(float Inches) { return Inches * 72f; }
		public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) { }
	}

	public interface Documents { Document Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible); }
	public interface Document : _Document { }
	public interface PageSetup { WdOrientation Orientation { get; set; } float PageWidth { get; } float LeftMargin { get; } float RightMargin { get; } }
	public interface Selection { ParagraphFormat ParagraphFormat { get; } int End { get; } void TypeText(string Text); }
	public interface ParagraphFormat { float SpaceAfter { get; set; } float LeftIndent { get; set; } TabStops TabStops { get; } }
	public interface TabStops { object Add(float Position, ref object Alignment, ref object Leader); }
	public interface Range { Font Font { get; } }
	public interface Font { int Bold { get; set; } int Italic { get; set; } WdUnderline Underline { get; set; } int StrikeThrough { get; set; } WdColor Color { get; set; } }
}
