/*
 * Shows a report in a docked pane with a Preview tab and, for admins, a Design tab, each hosting
 * an embedded print preview painted by this form. A rebuild loads and builds the report on a
 * background worker. On completion, the active tab's PrintDocument is configured and handed to its
 * preview, and the printing events this triggers record page size, margins, DPI and which pages
 * exist. The Paint handler draws those pages as bitmaps and records their screen rectangles. The
 * mouse, selection and drag-drop code use those rectangles to turn client pixels into page inches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;
using cal;
using radata;
using rptdata;
using cysafen;

namespace st
{
	/// <summary>
	/// Holds one RptReport at a time and replaces it on every load. Both tabs build from that same
	/// instance, so switching tabs rebuilds the current report in the other mode rather than
	/// keeping two copies.
	/// </summary>
	public class FormReportView : FormRecordsetDockContent
    {
		private UserLogin UserLogin = new UserLogin(Program.GlobalVars);
		/// <summary>
		/// Replaced by LoadReport and ReloadReport, so other code should read this field each time
		/// rather than keep a reference across a rebuild.
		/// </summary>
		public RptReport RptReport = new RptReport(Program.GlobalVars);
		/// <summary>
		/// Runs load and build off the UI thread. Rebuild guards it with bRebuilding because
		/// RunWorkerAsync throws when the worker is already busy.
		/// </summary>
		private BackgroundWorker RebuildBackgroundWorker = new BackgroundWorker();
        /// <summary>
        /// The two documents are wired to the same print handlers, so those handlers pick the
        /// active one through GetPrintDocument rather than from the sender.
        /// </summary>
        private PrintDocument PreviewTabPrintDocument = new PrintDocument();
        private PrintDocument DesignTabPrintDocument = new PrintDocument();
        /// <summary>
        /// Client-pixel rectangle of each page drawn by the last Paint, indexed by page number. It
        /// stays empty until Paint has drawn a page, so hit testing finds nothing before then.
        /// Pages before the preview's start page hold empty rectangles that never contain a point.
        /// </summary>
        private List<Rectangle> PreviewPageRectangles = new List<Rectangle>();
        /// <summary>
        /// Overwritten with the event's page settings on every printed page.
        /// </summary>
        private PageSettings PageSettings = new PageSettings();
		/// <summary>
		/// Created in AddPrintPreviewDialog during Load; both stay null before that.
		/// </summary>
		private PrintPreviewDialog PreviewTabPrintPreviewDialog;
		private PrintPreviewDialog DesignTabPrintPreviewDialog;
		/// <summary>
		/// Page bounds from the last PrintPage, in hundredths of an inch. Paint uses it as the page
		/// bitmap size and treats a zero width or height as nothing printed yet.
		/// </summary>
		Size PrinterPageSize;
		// section positions include margins and are defined normalized to zero
		// to print report sections normalized to zero you must transform the coordinates
		System.Drawing.RectangleF PrintableArea;
		/// <summary>
		/// Printable area in inches, with X/Y and width/height swapped for landscape. Section
		/// labels are placed two inches left of its right edge.
		/// </summary>
		System.Drawing.RectangleF PrintableAreaInches;
		/// <summary>
		/// Offsets in inches, applied as a translation before any report object is drawn and added
		/// back in every pixel/inch conversion. Pixel conversions that leave them out are off by
		/// the margin.
		/// </summary>
		float dXMarginTransform = 0;
		float dYMarginTransform = 0;
		/// <summary>
		/// Inches-to-pixels factors used by hit testing and inch conversions. They start at 600,
		/// are overwritten by each PrintPage from the printer graphics, and then by each page
		/// bitmap in Paint. Whichever ran last wins.
		/// </summary>
		float dDpiX = 600f;
		float dDpiY = 600f;
		/// <summary>
		/// BeginPrint moves this to the first requested page, and PrintPage advances it by one
		/// after each page.
		/// </summary>
		int nPrintingPage = 0; // page currently being printed, including pages printed between start and end
		/// <summary>
		/// Paint draws no page whose index is above this, so nothing is shown while it is -1.
		/// </summary>
		int nLastPrintedPage = -1; // last page printed, 0..nNumPages
		/// <summary>
		/// Last object reported through FireSelectedObjectChanged, kept so the same object is not
		/// reported twice in a row.
		/// </summary>
		DisplayObject SelectedDisplayObject;
		bool bDesignMode = false;
		/// <summary>
		/// Records that Rebuild switched to the wait cursor, so RefreshPrintPreview restores the
		/// default cursor only in that case.
		/// </summary>
		bool bRebuildWaitCursor = false;
		/// <summary>
		/// True when LoadReport opened a different pathname from the previous load. Only then does
		/// SetupPrintDocument push the report's margins and orientation, so printer settings
		/// changed by the user survive rebuilds of the same report.
		/// </summary>
		bool bPathnameChanged = false;
		string sLastReportPathname = "";
		/// <summary>
		/// Set together with bDesignMode from the selected tab; at most one of the two is true, and
		/// GetPrintDocument and GetPrintPreviewDialog choose by them.
		/// </summary>
		bool bPreviewMode = true;
        Color SelectColor = Color.DarkOrange;
		/// <summary>
		/// Client points on the design preview control. The mouse-down point anchors both the
		/// drag-select rectangle and the distance a dragged selection moves.
		/// </summary>
		Point ptLastClientMouseDown = new Point(0, 0);
		Point ptLastClientMouseMove = new Point(0, 0);
		Point ptLastClientMouseUp = new Point(0, 0);
		/// <summary>
		/// The same drag-select box in client pixels and in page inches. DrawDisplayObjectPage
		/// paints the inch version only while both its width and height are positive.
		/// </summary>
		Rectangle rClientDragSelectObjects = new Rectangle();
		RectangleF rPageDragSelectObjects = new RectangleF();
		/// <summary>
		/// Drop positions and move distances are rounded to this grid.
		/// </summary>
		double dSnapGridInterval = 0.1d; // inches
		/// <summary>
		/// Form1 is set first because the handler wiring below uses it.
		/// </summary>
		public FormReportView(Form1 parent)
        {
			Form1 = parent;
			InitializeComponent();
			RefreshButton.Image = Images.GetImageByPreferredSizeStatic(Images.REFRESH, 24);
            NewContentButton.Image = Images.GetImageByPreferredSizeStatic(Images.ADD, 24);
            DeleteContentButton.Image = Images.GetImageByPreferredSizeStatic(Images.DELETE, 24);
            OptionsMenuButton.Image = Images.GetImageByPreferredSizeStatic(Images.OPTTIONSMENU, 24);
            FilterButton.Image = Images.GetImageByPreferredSizeStatic(Images.FILTER, 16);
            // Texts are cleared so the buttons show only their images.
            RefreshButton.Text = "";
            NewContentButton.Text = "";
            DeleteContentButton.Text = "";
            OptionsMenuButton.Text = "";
            FilterButton.Text = "";
            RefreshButton.bDrawBackgroundOnPaint = false;
            NewContentButton.bDrawBackgroundOnPaint = false;
            DeleteContentButton.bDrawBackgroundOnPaint = false;
            OptionsMenuButton.bDrawBackgroundOnPaint = false;
            FilterButton.bDrawBackgroundOnPaint = false;
            // Removing before adding keeps the handler attached exactly once; removing a handler
            // that was never attached does nothing.
            SelectedObjectChanged -= new BaseDockContent.SelectedObjectChangedEventHandler(Form1.DockContent_SelectedObjectChanged);
			SelectedObjectChanged += new BaseDockContent.SelectedObjectChangedEventHandler(Form1.DockContent_SelectedObjectChanged);
			
			PreviewTabPrintDocument.BeginPrint += new PrintEventHandler(PrintDocument_BeginPrint);
			PreviewTabPrintDocument.PrintPage += new PrintPageEventHandler(PrintDocument_PrintPage);
			PreviewTabPrintDocument.EndPrint += new PrintEventHandler(PrintDocument_EndPrint);

			DesignTabPrintDocument.BeginPrint += new PrintEventHandler(PrintDocument_BeginPrint);
			DesignTabPrintDocument.PrintPage += new PrintPageEventHandler(PrintDocument_PrintPage);
			DesignTabPrintDocument.EndPrint += new PrintEventHandler(PrintDocument_EndPrint);

            // ProgressChanged is wired but its handler is empty, and DoWork never reports
            // progress.
            RebuildBackgroundWorker.WorkerReportsProgress = true;
            RebuildBackgroundWorker.WorkerSupportsCancellation = true;
            RebuildBackgroundWorker.DoWork += new DoWorkEventHandler(RebuildBackgroundWorker_DoWork);
            RebuildBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(RebuildBackgroundWorker_ProgressChanged);
            RebuildBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RebuildBackgroundWorker_RunWorkerCompleted);
		}

        /// <summary>
        /// The Design tab is removed for users who are not admins, so bDesignMode can only become
        /// true for an admin. The tab control stays hidden until the first build completes.
        /// </summary>
        private void FormReportView_Load(object sender, EventArgs e)
        {
			tabControl1.SelectedTab = PreviewTabPage;
			if(Program.GlobalVars.UserLogin == null || !Program.GlobalVars.UserLogin.bAdmin)
			{
				tabControl1.Controls.Remove(DesignTabPage);
			}
			// Attached after SelectedTab is set, so switching from the designer's initial Design
			// tab to Preview does not trigger a rebuild here; Shown schedules the first one.
			tabControl1.Selected += TabControl1_Selected;
			tabControl1.Visible = false;
			// Both preview dialogs must exist before any rebuild, since RefreshPrintPreview and
			// every hit test go through them.
			AddPrintPreviewDialog();
		}

		/// <summary>
		/// Creates the display options if needed, then optionally resets the filters and asks for
		/// new ones before the first rebuild, which runs 100 ms later.
		/// </summary>
		private void FormReportView_Shown(object sender, EventArgs e)
		{
			if(DisplayOptions == null)
			{
				DisplayOptions = new ReportDisplayOptions(Program.GlobalVars);
			}
			DisplayOptions.PropertyChanged += DisplayOptions_PropertyChanged;
			UpdateFilterLabels();
			// The filter popup opens when the stored preference reads as true or when Shift is
			// held as the pane is shown.
			if(Globals.StringToBool(Globals.GetRegKey("FenmeNex\\Prefs", "Report filter popup")) || Globals.ShiftKeyDown())
			{
				DisplayOptions.ClearFilters();
				UpdateFilterLabels();
				OpenFilterPopupForm(true, "View Report");
			}
			RebuildOnTimer(true, 100);
		}

		/// <summary>
		/// Design tools belong to the main form, so they are closed along with the pane.
		/// </summary>
		private void FormReportView_FormClosing(object sender, FormClosingEventArgs e)
		{
			Form1.CloseReportDesignTools();
		}

		/// <summary>
		/// A tab switch changes which document and preview are active. The page metrics left by the
		/// other tab are cleared, so Paint shows only its placeholder until the new preview prints.
		/// </summary>
		private void TabControl1_Selected(object sender, TabControlEventArgs e)
		{
			// Reset these global vars which may be changed on open or close
			nPrintingPage = 0;
			nLastPrintedPage = -1;
			PrinterPageSize = new Size();
			PrintableArea = new RectangleF();
			PrintableAreaInches = new RectangleF();
			
			PreviewPageRectangles = new List<Rectangle>();

			bPreviewMode = tabControl1.SelectedTab == PreviewTabPage;
			bDesignMode = tabControl1.SelectedTab == DesignTabPage;

			// Returning to Preview clears the asked flag, so report parameters are prompted again
			// before the next display build.
			if(bPreviewMode)
				RptReport.bAskedParameters = false;

			RebuildOnTimer(true, 100);

			if(bDesignMode)
			{
				ShowReportDesignTools();
			}
			else
			{
				 HideReportDesignTools();			
			} 
		}

		/// <summary>
		/// Activation brings the design tools back only in design mode; deactivation below hides
		/// them in any mode.
		/// </summary>
		public override void OnActivated()
		{
			if(bDesignMode)
			{
				ShowReportDesignTools();
			}
		}

		public void ShowReportDesignTools()
		{
			Form1.ShowReportDesignTools();
			RebuildReportDesignTools();
		}

		public void HideReportDesignTools()
		{
			Form1.CloseReportDesignTools();
		}

		public override void OnDeactivated()
		{
			HideReportDesignTools();
		}

		/// <summary>
		/// Called from DoWork on the worker thread. Parameters are prompted for first so the build
		/// uses the answers. When neither mode is set, nothing is built.
		/// </summary>
		public void RebuildReportWithoutReload()
		{
			if(RptReport == null) return;

			CheckPromptForReportParameters();
			if(bPreviewMode)
			{
				BuildReportForDisplay();
			}
			else if(bDesignMode)
			{
				BuildReportForDesign();
			}
		}

		/// <summary>
		/// With no pathname yet, a default report is chosen before loading.
		/// </summary>
		public void LoadAndRebuildReport()
		{
			if(string.IsNullOrEmpty(GetReportPathname()))
			{
				SetupDefaultReportPathname();
			}

			LoadReport();
			RebuildReportWithoutReload();
		}

		/// <summary>
		/// The report is replaced even when loading fails, leaving an unloaded instance in place. A
		/// message appears only when the loader returned error text.
		/// </summary>
		private void LoadReport()
		{
			RptReport = new RptReport(Program.GlobalVars);
			RptReport.sSQLConnect = Program.GlobalVars.sSQLConnect;
			string sRptPathname = GetReportPathname();
			// Compared before sLastReportPathname is updated; this is the only place
			// bPathnameChanged is set.
			bPathnameChanged = sRptPathname != sLastReportPathname;
			sLastReportPathname = sRptPathname;
            string sError = "";
            if(!RptReport.LoadFromFileOrRecord(sRptPathname, ref sError))
            {
				if(!string.IsNullOrEmpty(sError))
				{
					MessageBox.Show("Report load:\r\n" + sRptPathname + "\r\n\r\n" + sError);
				}
				return;
            }
		}

		/// <summary>
		/// Configure the print document with:
		///		report name 
		///		portrait/landscape
		///		page margins
		/// </summary>
		private void SetupPrintDocument()
		{
			// Runs on the UI thread after a successful build and before the preview is refreshed,
			// so the preview prints with these settings.
			if(RptReport == null) return;
            PrintDocument PrintDocument = GetPrintDocument();
            PrintDocument.DocumentName = RptReport.sTitle;
			if(bPathnameChanged)
			{
				// set default printer settings
				Margins Margins = RptReport.GetPageMarginsInHundredthInch();
				PrintDocument.DefaultPageSettings.Margins = Margins;
				PrintDocument.DefaultPageSettings.Landscape = !RptReport.bPortrait;
				PrintDocument.PrinterSettings.DefaultPageSettings.Landscape = !RptReport.bPortrait;
			}
			// Usable page height in inches is the page bounds height minus the top and bottom
			// margins, divided by 100. For example, portrait Letter at 1100 with 100 and 100
			// margins gives 9.0 inches.
			int nMarginVert = PrintDocument.DefaultPageSettings.Margins.Top + PrintDocument.DefaultPageSettings.Margins.Bottom;
			double dHeight = (PrintDocument.DefaultPageSettings.Bounds.Height - nMarginVert) / 100d;
			RptReport.dPageHeightInches = dHeight;
		}

		/// <summary>
		/// The first string the builder fills is kept as sResultsSql. sBuildError is cleared first
		/// so an earlier failure does not survive a good build. Charts and grids append their own
		/// SQL to sResultsSql later, while pages are drawn.
		/// </summary>
		private void BuildReportForDisplay()
		{
			ReportDisplayOptions RelationshipDisplayOptions = DisplayOptions as ReportDisplayOptions;
			string sError = "";
			sBuildError = "";
			RptReport.BuildDisplay(RelationshipDisplayOptions, ref sError, ref sBuildError);
			sResultsSql = sError;
		}
		
		/// <summary>
		/// Same as the display build but in design form, with the same handling of sResultsSql and
		/// sBuildError.
		/// </summary>
		private void BuildReportForDesign()
		{
			ReportDisplayOptions RelationshipDisplayOptions = DisplayOptions as ReportDisplayOptions;
			string sError = "";
			sBuildError = "";
			RptReport.BuildDesign(RelationshipDisplayOptions, ref sError, ref sBuildError);
			sResultsSql = sError;
		}

		/// <summary>
		/// Restores the cursor only when Rebuild had set the wait cursor, then clears that flag.
		/// </summary>
		private void RefreshPrintPreview()
		{
			PrintPreviewDialog PrintPreviewDialog1 = GetPrintPreviewDialog();
            PrintDocument PrintDocument = GetPrintDocument();
            if (PrintPreviewDialog1 == null) return;
            if (PrintDocument == null) return;

			// Assigning null first hands the preview a fresh assignment even though the document
			// object is the same one.
			PrintPreviewDialog1.Document = null;
            PrintPreviewDialog1.Document = PrintDocument;
			PrintPreviewDialog1.Show();
			if(bRebuildWaitCursor) this.Cursor = this.DefaultCursor;
			bRebuildWaitCursor = false;
		}

		/// <summary>
		/// When neither mode is set, a new unconnected document is returned, so callers never
		/// receive null.
		/// </summary>
		private PrintDocument GetPrintDocument()
		{
			if(bPreviewMode)
			{
				return PreviewTabPrintDocument;
			}
			else if(bDesignMode)
			{
				return DesignTabPrintDocument;
			}
			return new PrintDocument();
		}

		/// <summary>
		/// Likewise returns a new unhosted dialog when neither mode is set.
		/// </summary>
		private PrintPreviewDialog GetPrintPreviewDialog()
		{
			if(bPreviewMode)
			{
				return PreviewTabPrintPreviewDialog;
			}
			else if(bDesignMode)
			{
				return DesignTabPrintPreviewDialog;
			}
			return new PrintPreviewDialog();
		}

		/// <summary>
		/// Loads the file into a throwaway report only to check it. Any exception becomes false
		/// with the message and stack trace in sError.
		/// </summary>
		public static bool VerifyReportFile(string sRptPathname, out string sError)
		{
			sError = "";
			try
			{
				RptReport oRptReport = new RptReport(Program.GlobalVars);
				return oRptReport.LoadFromFileOrRecord(sRptPathname, ref sError);
			}
			catch (Exception oError)
			{
				sError = oError.Message + "\r\n\r\n" + oError.StackTrace;
				return false;
			}
		}

		/// <summary>
		/// Stores the new pathname and drops the current report for a fresh instance, so the
		/// scheduled rebuild goes through LoadAndRebuildReport when that instance is not marked
		/// loaded.
		/// </summary>
		public void ReloadReport(string sRptPathname)
		{
			if(DisplayOptions == null)
			{
				DisplayOptions = new ReportDisplayOptions(Program.GlobalVars);
			}
			ReportDisplayOptions RelationshipDisplayOptions = DisplayOptions as ReportDisplayOptions;
			if(RelationshipDisplayOptions == null) return;
			RelationshipDisplayOptions.sRptPathname = sRptPathname;
            RptReport = new RptReport(Program.GlobalVars);
            RebuildOnTimer(true, 100);
		}

		/// <summary>
		/// Returns an empty string when DisplayOptions exists but is not a ReportDisplayOptions.
		/// </summary>
		public string GetReportPathname()
		{
			if(DisplayOptions == null)
			{
				DisplayOptions = new ReportDisplayOptions(Program.GlobalVars);
			}
			ReportDisplayOptions RelationshipDisplayOptions = DisplayOptions as ReportDisplayOptions;
			if(RelationshipDisplayOptions == null) return "";
			return RelationshipDisplayOptions.sRptPathname;
		}

		/// <summary>
		/// Does nothing when DisplayOptions exists but is not a ReportDisplayOptions.
		/// </summary>
		public void SetReportPathname(string sNewPathname)
		{
			if(DisplayOptions == null)
			{
				DisplayOptions = new ReportDisplayOptions(Program.GlobalVars);
			}
			ReportDisplayOptions RelationshipDisplayOptions = DisplayOptions as ReportDisplayOptions;
			if(RelationshipDisplayOptions == null) return;
			RelationshipDisplayOptions.sRptPathname = sNewPathname;
		}

		/// <summary>
		/// Prompts once per report until bAskedParameters is cleared. Each parameter object is cast
		/// to RptParam, so a parameter of another type throws here.
		/// </summary>
		public void CheckPromptForReportParameters()
		{
			if(RptReport == null) return;
			if(RptReport.bAskedParameters) return;

			List<RptObject> Params = RptReport.GetParameterObjects();
			if(Params == null || Params.Count == 0)
			{
				return;
			}

			foreach(RptObject oRptObject in Params)
			{
				RptParam Param = (RptParam)oRptObject;
				FormPromptValue Form = new FormPromptValue();
				Form.sTitle = Param.sName;
				Form.sPrompt = Param.sPrompt;
				Form.sValue = Param.sValue;
				// Cancelling a prompt keeps the parameter's previous value, and the report is
				// still marked as asked.
				if(Form.ShowDialog() == DialogResult.OK)
				{
					Param.sValue = Form.sValue;
				}
			}
			RptReport.bAskedParameters = true;
		}

		/// <summary>
		/// The print system calls this before the first page of every print or preview pass. The
		/// state it clears is what PrintPage and Paint fill in again.
		/// </summary>
		private void PrintDocument_BeginPrint(object sender, PrintEventArgs e)
		{
			// Reset these global vars which may be changed on open or close
			nPrintingPage = 0;
			nLastPrintedPage = -1;
			PrinterPageSize = new Size();
			PrintableArea = new RectangleF();
			PrintableAreaInches = new RectangleF();
			
			PreviewPageRectangles = new List<Rectangle>();

            PrintDocument PrintDocument = GetPrintDocument();
            // The dialog numbers pages from 1 and DisplayObjectPages from 0, so FromPage 3 starts
            // at index 2.
            if(PrintDocument.PrinterSettings.PrintRange == PrintRange.SomePages)
			{
				nPrintingPage = PrintDocument.PrinterSettings.FromPage - 1;
			}
		}

		private void PrintDocument_EndPrint(object sender, PrintEventArgs e)
		{
		}
		
		/// <summary>
		/// Called once per page until HasMorePages is false. With no report data, a single page
		/// with a notice is produced.
		/// </summary>
		private void PrintDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
			if(RptReport == null || RptReport.DisplayObjectPages == null || RptReport.GetNumDisplayObjectPages() == 0)
			{
				e.Graphics.DrawString("No report data", new Font("Arial", 9), new SolidBrush(Color.Black), 0, 0);
				e.HasMorePages = false;
				return;
			}

			int nPage = nPrintingPage;

			// Returning without setting HasMorePages leaves it false, which ends the pass.
			if(nPage >= RptReport.GetNumDisplayObjectPages())
			{
				return;
			}
			PageSettings = e.PageSettings;

			PrinterPageSize = e.PageBounds.Size;

			// margin bounds and hard margins are in hundredths of an inch
			dXMarginTransform = (e.MarginBounds.X - e.PageSettings.HardMarginX) / 100f;
			dYMarginTransform = (e.MarginBounds.Y - e.PageSettings.HardMarginY) / 100f;

			dDpiX = e.Graphics.DpiX;
			dDpiY = e.Graphics.DpiY;
			PrintableArea = e.PageSettings.PrintableArea;
			PrintableAreaInches = new RectangleF(PrintableArea.Left / 100.0f, PrintableArea.Top / 100.0f, PrintableArea.Width / 100.0f, PrintableArea.Height / 100.0f);

			// In landscape the axes are exchanged. For example, an area of (0.25, 0.2, 8.0, 10.6)
			// becomes (0.2, 0.25, 10.6, 8.0).
			PrintableAreaInches = new RectangleF( // Left = X
													e.PageSettings.Landscape ? PrintableAreaInches.Y : PrintableAreaInches.X,
													// Top = Y
													e.PageSettings.Landscape ? PrintableAreaInches.X : PrintableAreaInches.Y,
													// Width
													e.PageSettings.Landscape ? PrintableAreaInches.Height : PrintableAreaInches.Width,
													// Height
													e.PageSettings.Landscape ? PrintableAreaInches.Width : PrintableAreaInches.Height);

			DrawDisplayObjectPage(e.Graphics, nPrintingPage);
			// Paint reads this to decide how many pages it may draw.
			nLastPrintedPage = nPrintingPage;
			nPrintingPage++;
            e.HasMorePages = nPrintingPage < RptReport.GetNumDisplayObjectPages();

            // A zero ToPage is treated as no upper limit. With From 2 and To 3, printing starts at
            // index 1 and stops once nPrintingPage reaches 3, after two pages.
            if (e.PageSettings.PrinterSettings.PrintRange == PrintRange.SomePages && e.PageSettings.PrinterSettings.ToPage>0 && nPrintingPage >= e.PageSettings.PrinterSettings.ToPage)
			{
				e.HasMorePages = false;
			}
        }

		/// <summary>
		/// Shared by PrintPage, which draws on printer or preview graphics, and Paint, which draws
		/// into a page bitmap. Objects are drawn in list order so later ones cover earlier ones,
		/// which is why hit tests walk the list backwards.
		/// </summary>
		private void DrawDisplayObjectPage(Graphics g, int nPage)
		{
			if(RptReport == null || RptReport.DisplayObjectPages == null || RptReport.GetNumDisplayObjectPages() == 0)
			{
				g.DrawString("No report data", new Font("Arial", 9), new SolidBrush(Color.Black), 0, 0);
				return;
			}


			if(nPage >= RptReport.GetNumDisplayObjectPages())
			{
				return;
			}

			// This page transformation is standard in all printing functions of this app
			g.PageUnit = GraphicsUnit.Inch;
			g.ResetTransform();
			g.TranslateTransform(dXMarginTransform, dYMarginTransform);

			// The drag-select box is painted before the objects so they stay visible on top of it.
			if(rPageDragSelectObjects.Width > 0 && rPageDragSelectObjects.Height > 0)
			{
				Brush oBrush = new SolidBrush(Color.FromArgb(198, 214, 239));
				Pen oPen = new Pen(Color.FromArgb(49, 106, 197), 0.01f);
				g.FillRectangle(oBrush, rPageDragSelectObjects.X, rPageDragSelectObjects.Y, rPageDragSelectObjects.Width, rPageDragSelectObjects.Height);
				g.DrawRectangle(oPen, rPageDragSelectObjects.X, rPageDragSelectObjects.Y, rPageDragSelectObjects.Width, rPageDragSelectObjects.Height);
			}

			// ToList makes a copy so we can delete
			List<DisplayObject> DisplayObjects = RptReport.DisplayObjectPages[nPage].ToList();
			foreach(DisplayObject DisplayObject in DisplayObjects)
			{
				// ptSize holds the bottom-right corner; only the LINE case reads it, after
				// recomputing it.
				PointF ptPos = new PointF((float)DisplayObject.dXPosInches, (float)DisplayObject.dYPosInches);
				PointF ptSize = ptPos;
				ptSize.X += (float)DisplayObject.dWidthInches;
				ptSize.Y += (float)DisplayObject.dHeightInches;
				RectangleF rObjectInches = DisplayObject.rObjectInches;

				// Objects without their own font are drawn in Arial 9.
				Font oFont = new Font("Arial", 9);
				if(DisplayObject.Font != null) oFont = DisplayObject.Font;

				bool bNoWrap = DisplayObject.Object != null && !DisplayObject.Object.bWrapText;
				StringFormat oStringFormat = new StringFormat();
				oStringFormat.LineAlignment = DisplayObject.GetVertStringAlignment();
				oStringFormat.Alignment = DisplayObject.GetHorzStringAlignment();
				// Design mode never wraps, so labels stay on one line while being laid out.
				if(bNoWrap || DisplayObject.bDesignMode)
				{
					oStringFormat.FormatFlags |= StringFormatFlags.NoWrap;
				}

				// Pen width is the line weight divided by 20, in inches; a weight of 1 gives a
				// 0.05-inch pen.
				Pen ForePen = new Pen(DisplayObject.ForeColor, ((float)DisplayObject.dLineWeightInches) / 20);
				Brush ForeBrush = new SolidBrush(DisplayObject.ForeColor);
				Brush BackBrush = new SolidBrush(DisplayObject.BackColor);
				Brush SelectedFillBrush = new SolidBrush(SelectColor);
				// GDI+ dash pattern entries are multiples of the pen width, so these patterns
				// scale with the line weight.
				switch(DisplayObject.iLineStyle)
				{
					case 1: // dash
						ForePen.DashPattern = new float[] { 0.1f, 0.1f };
						break;
					case 2: // dot
						ForePen.DashPattern = new float[] { 0.03f, 0.03f };
						break;
					case 0: // solid
					default:
						break;
				}
				// Selected objects get an orange fill under their content.
				if(DisplayObject.bSelected)
				{
					g.FillRectangle(SelectedFillBrush, (float)DisplayObject.dXPosInches, (float)DisplayObject.dYPosInches, (float)DisplayObject.dWidthInches, (float)DisplayObject.dHeightInches);
				}
				switch(DisplayObject.Type)
				{
					case DisplayObject.DISPLAYTYPE.TEXT:
						// extra vertical space for label
						rObjectInches = new RectangleF(rObjectInches.X, rObjectInches.Y, rObjectInches.Width, (float)(rObjectInches.Height * 2));
						DrawStringInPixels(g, DisplayObject.sText, oFont, ForeBrush, rObjectInches, oStringFormat);
						DrawDesignEdges(g, DisplayObject);
						break;
					// A line is horizontal when wider than tall, otherwise vertical, so it is
					// never diagonal. For example, a 2 x 0.01 object draws a 2-inch horizontal
					// line.
					case DisplayObject.DISPLAYTYPE.LINE:
						ptSize = ptPos;
						if(DisplayObject.dWidthInches > DisplayObject.dHeightInches)
						{
							ptSize.X += (float)DisplayObject.dWidthInches;
						}
						else
						{
							ptSize.Y += (float)DisplayObject.dHeightInches;
						}
						g.DrawLine(ForePen, ptPos, ptSize);
						break;
					case DisplayObject.DISPLAYTYPE.RECT:
						// A zero radius draws a plain rectangle; any other radius uses the rounded
						// helpers on the object's rectangle. The border is drawn only when the pen
						// has width.
						if(DisplayObject.dRoundRadiusInches == 0)
						{
							g.FillRectangle(DisplayObject.bSelected ? SelectedFillBrush : BackBrush,
								(float)DisplayObject.dXPosInches,
								(float)DisplayObject.dYPosInches,
								(float)DisplayObject.dWidthInches,
								(float)DisplayObject.dHeightInches);
							if(ForePen.Width > 0)
							{
								g.DrawRectangle(ForePen,
									(float)DisplayObject.dXPosInches,
									(float)DisplayObject.dYPosInches,
									(float)DisplayObject.dWidthInches,
									(float)DisplayObject.dHeightInches);
							}
						}
						else
						{
							Globals.FillRoundedRectangle(g,
								DisplayObject.bSelected ? SelectedFillBrush : BackBrush,
								rObjectInches,
								(float)DisplayObject.dRoundRadiusInches);
							if(ForePen.Width > 0)
							{
								Globals.DrawRoundedRectangle(g,
									ForePen,
									rObjectInches,
									(float)DisplayObject.dRoundRadiusInches);
							}
						}
						break;
					case DisplayObject.DISPLAYTYPE.IMAGE:
						DrawRptImage(g, DisplayObject, rObjectInches, ForePen, ForeBrush, BackBrush, SelectedFillBrush);
						break;
					// Header bar in the fore color, with its name on a grey 3 x 0.1-inch tag that
					// starts two inches left of the printable right edge, just below the bar.
					case DisplayObject.DISPLAYTYPE.SECTIONHDR:
						RectangleF rHeader = new RectangleF(ptPos.X,
							ptPos.Y,
							(float)DisplayObject.dWidthInches,
							(float)DisplayObject.dHeightInches);
						g.FillRectangle(DisplayObject.bSelected ? SelectedFillBrush : ForeBrush, rHeader);
						RectangleF rLabel = new RectangleF((float)(PrintableAreaInches.Right - 2), (float)(DisplayObject.dYPosInches + DisplayObject.dHeightInches),
							3f, 0.1f);
						g.FillRectangle(Brushes.LightGray, rLabel);
						DrawStringInPixels(g, DisplayObject.sText, oFont, Brushes.Black, rLabel, oStringFormat);
						break;
					// Footer tags sit just above the bar, since the footer's content lies above
					// it.
					case DisplayObject.DISPLAYTYPE.SECTIONFTR:
						RectangleF rFooter = new RectangleF(ptPos.X, ptPos.Y, (float)DisplayObject.dWidthInches, (float)DisplayObject.dHeightInches);
						g.FillRectangle(DisplayObject.bSelected ? SelectedFillBrush : ForeBrush, rFooter);
						rLabel = new RectangleF((float)(PrintableAreaInches.Right - 2), (float)(rFooter.Top - 0.1f),
							3f, 0.1f);
						g.FillRectangle(Brushes.LightGray, rLabel);
						DrawStringInPixels(g, DisplayObject.sText, oFont, Brushes.Black, rLabel, oStringFormat);
						break;
					// Detail top and bottom bars use the fore color darkened by Darken with 1.5.
					// Their tag appears only when the object has text.
					case DisplayObject.DISPLAYTYPE.SECTIONDETAILTOP:
					case DisplayObject.DISPLAYTYPE.SECTIONDETAILBOT:
						RectangleF rGroupBreak = new RectangleF(ptPos.X, ptPos.Y, (float)DisplayObject.dWidthInches, (float)DisplayObject.dHeightInches);
						Brush GroupBreakBrush = new SolidBrush(cysafen.Globals.Darken(DisplayObject.ForeColor, 1.5f));
						g.FillRectangle(DisplayObject.bSelected ? SelectedFillBrush : GroupBreakBrush, rGroupBreak);
						rLabel = new RectangleF((float)(PrintableAreaInches.Right - 2), (float)(rGroupBreak.Bottom),
							3f, 0.1f);
						if(!string.IsNullOrEmpty(DisplayObject.sText))
						{
							g.FillRectangle(Brushes.LightGray, rLabel);
							DrawStringInPixels(g, DisplayObject.sText, oFont, Brushes.Black, rLabel, oStringFormat);
						}
						break;
					case DisplayObject.DISPLAYTYPE.CHART:
						DrawRptChart(g, DisplayObject, rObjectInches, ForePen, ForeBrush, BackBrush, SelectedFillBrush);
						break;
					case DisplayObject.DISPLAYTYPE.GRID:
						DrawRptGrid(g, DisplayObject, rObjectInches, ForePen, ForeBrush, BackBrush, SelectedFillBrush);
						break;
					// Any other type is drawn as a filled, outlined box.
					default:
						g.FillRectangle(DisplayObject.bSelected ? SelectedFillBrush : BackBrush,
							(float)DisplayObject.dXPosInches,
							(float)DisplayObject.dYPosInches,
							(float)DisplayObject.dWidthInches,
							(float)DisplayObject.dHeightInches);
						g.DrawRectangle(ForePen,
							(float)DisplayObject.dXPosInches,
							(float)DisplayObject.dYPosInches,
							(float)DisplayObject.dWidthInches,
							(float)DisplayObject.dHeightInches);
						break;
				}
			}
		}

		// Mono measures text in pixels whatever the page unit, so text laid out in inches does not fit its
		// rectangle and is not drawn: the inch rectangle is taken to device pixels and drawn there.
		private static void DrawStringInPixels(Graphics g, string sText, Font oFont, Brush oBrush, RectangleF rInches, StringFormat oFormat)
		{
			// The corners go through the current world transform, which holds the margin
			// translation, and then from inches to device pixels. For example, X 1.0 with a 0.75
			// translation at DpiX 96 and PageScale 1 lands at 168 pixels.
			PointF[] pts = { rInches.Location, new PointF(rInches.Right, rInches.Bottom) };
			using(System.Drawing.Drawing2D.Matrix m = g.Transform) m.TransformPoints(pts);
			for(int i = 0; i < pts.Length; i++) pts[i] = new PointF(pts[i].X * g.DpiX * g.PageScale, pts[i].Y * g.DpiY * g.PageScale);
			// Saving and restoring the state gives back the inch unit and margin transform for the
			// objects drawn after this text.
			System.Drawing.Drawing2D.GraphicsState State = g.Save();
			g.ResetTransform();
			g.PageUnit = GraphicsUnit.Pixel;
			g.DrawString(sText, oFont, oBrush, RectangleF.FromLTRB(pts[0].X, pts[0].Y, pts[1].X, pts[1].Y), oFormat);
			g.Restore(State);
		}

		private void DrawDesignEdges(Graphics g, DisplayObject DisplayObject)
		{
			// Draws 0.05-inch corner ticks, two strokes per corner, only for objects built in
			// design mode.
			if(!DisplayObject.bDesignMode) return;
			Pen oPen = new Pen(Color.Black, 0.01f);
			float dSide = 0.05f;
			// upper left corner
			g.DrawLine(oPen, (float)DisplayObject.dXPosInches, (float)DisplayObject.dYPosInches, (float)DisplayObject.dXPosInches + dSide, (float)DisplayObject.dYPosInches);
			g.DrawLine(oPen, (float)DisplayObject.dXPosInches, (float)DisplayObject.dYPosInches + dSide, (float)DisplayObject.dXPosInches, (float)DisplayObject.dYPosInches);
			// lower left corner
			g.DrawLine(oPen, (float)DisplayObject.dXPosInches, (float)(DisplayObject.dYPosInches + DisplayObject.dHeightInches), (float)DisplayObject.dXPosInches + dSide, (float)(DisplayObject.dYPosInches + DisplayObject.dHeightInches));
			g.DrawLine(oPen, (float)DisplayObject.dXPosInches, (float)(DisplayObject.dYPosInches + DisplayObject.dHeightInches - dSide), (float)DisplayObject.dXPosInches, (float)(DisplayObject.dYPosInches + DisplayObject.dHeightInches));
			// upper right corner
			g.DrawLine(oPen, (float)(DisplayObject.dXPosInches + DisplayObject.dWidthInches), (float)DisplayObject.dYPosInches, (float)(DisplayObject.dXPosInches + DisplayObject.dWidthInches - dSide), (float)DisplayObject.dYPosInches);
			g.DrawLine(oPen, (float)(DisplayObject.dXPosInches + DisplayObject.dWidthInches), (float)DisplayObject.dYPosInches + dSide, (float)(DisplayObject.dXPosInches + DisplayObject.dWidthInches), (float)DisplayObject.dYPosInches);
			// lower right corner
			g.DrawLine(oPen, (float)(DisplayObject.dXPosInches + DisplayObject.dWidthInches), (float)(DisplayObject.dYPosInches + DisplayObject.dHeightInches), (float)(DisplayObject.dXPosInches + DisplayObject.dWidthInches - dSide), (float)(DisplayObject.dYPosInches + DisplayObject.dHeightInches));
			g.DrawLine(oPen, (float)(DisplayObject.dXPosInches + DisplayObject.dWidthInches), (float)(DisplayObject.dYPosInches + DisplayObject.dHeightInches), (float)(DisplayObject.dXPosInches + DisplayObject.dWidthInches), (float)(DisplayObject.dYPosInches + DisplayObject.dHeightInches - dSide));
		}

		/// <summary>
		/// Paints the background and design edges, then queries and renders the chart. On failure
		/// it shows a notice and a placeholder image instead.
		/// </summary>
		private void DrawRptChart(Graphics g, DisplayObject DisplayObject, RectangleF rObjectInches,
			Pen ForePen, Brush ForeBrush, Brush BackBrush, Brush SelectedFillBrush)
		{
			if(DisplayObject == null) return;
			if(DisplayObject.Object == null) return;
			RptChart RptChart = DisplayObject.Object as RptChart;
			if(RptChart == null) return;
			PointF ptPos = new PointF((float)DisplayObject.dXPosInches, (float)DisplayObject.dYPosInches);
			g.FillRectangle(DisplayObject.bSelected ? SelectedFillBrush : BackBrush, ptPos.X, ptPos.Y, (float)DisplayObject.dWidthInches, (float)DisplayObject.dHeightInches);
			DrawDesignEdges(g, DisplayObject);
			SimpleChart Chart1 = BuildChart(RptChart);
			if(Chart1 != null)
			{
				DrawChart(Chart1, g, rObjectInches);
			}
			else
			{
				g.DrawString("Something went wrong with the chart", this.Font, Brushes.Black, ptPos.X + 1, ptPos.Y);
				// The placeholder shrinks by 10 percent on every side but stays at least 0.25
				// inch. For example, 2 x 1 inches becomes 1.6 x 0.8.
				rObjectInches.Inflate(-rObjectInches.Width * 0.1f, -rObjectInches.Height * 0.1f);
				rObjectInches.Width = Math.Max(rObjectInches.Width, 0.25f);
				rObjectInches.Height = Math.Max(rObjectInches.Height, 0.25f);
				Image ImageChart = Images.GetImageByPreferredSizeStatic(Images.CHARTBARS, 256);
				g.DrawImage(ImageChart, rObjectInches);
			}
		}

		/// <summary>
		/// Runs the chart query on every draw. Its SQL is appended to sResultsSql under a headline
		/// with the chart title, only when that headline is not already there.
		/// </summary>
		private SimpleChart BuildChart(RptChart RptChart)
		{
			if(RptChart == null) return null;
			string sSql = "";
			string sError = "";
			string sBuildError = "";
			ReportDisplayOptions RelationshipDisplayOptions = DisplayOptions as ReportDisplayOptions;
			SimpleChart Chart = RptChart.BuildSimpleChart(RelationshipDisplayOptions, out sSql, out sError, out sBuildError);
			string sHeadLine = "-- Chart SQL: " + RptChart.sTitle;
			if(!string.IsNullOrEmpty(sSql) && sResultsSql.IndexOf(sHeadLine) < 0)
			{
				sResultsSql += "\r\n\r\n";
				sResultsSql += sHeadLine;
				sResultsSql += "\r\n";
				sResultsSql += sSql;
			}
			if(Chart == null)
			{
				// Build errors take precedence over query errors in the message.
				string sErrorText = !string.IsNullOrEmpty(sBuildError) ? sBuildError : sError;
				if(!string.IsNullOrEmpty(sErrorText))
				{
					MessageBox.Show(sErrorText);
				}
			}
			return Chart;
		}

		/// <summary>
		/// Renders in pixel units and puts the unit back to inches for the rest of the page
		/// drawing. The rectangle is shifted by the margins and converted at zoom 1 with the
		/// current DPI fields.
		/// </summary>
		public void DrawChart(SimpleChart Chart1, Graphics g, RectangleF rChartInches)
		{
			g.PageUnit = GraphicsUnit.Pixel;
			PrintPreviewDialog PrintPreviewDialog1 = GetPrintPreviewDialog();
			Rectangle rChart = new Rectangle();
			rChartInches.Offset(dXMarginTransform, dYMarginTransform);
			InchesToClient(PrintPreviewDialog1.PrintPreviewControl, rChartInches, out rChart);
			Chart1.Render(g, rChart);
			g.PageUnit = GraphicsUnit.Inch;
		}

	
		/// <summary>
		/// Paints the grid from a rendered bitmap. The height the rows actually needed is written
		/// back into both the display object and the RptGrid.
		/// </summary>
		private void DrawRptGrid(Graphics g, DisplayObject DisplayObject, RectangleF rObjectInches,
			Pen ForePen, Brush ForeBrush, Brush BackBrush, Brush SelectedFillBrush)
		{
			if(DisplayObject == null) return;
			if(DisplayObject.Object == null) return;
			RptGrid RptGrid = DisplayObject.Object as RptGrid;
			if(RptGrid == null) return;
			PointF ptPos = new PointF((float)DisplayObject.dXPosInches, (float)DisplayObject.dYPosInches);
			g.FillRectangle(DisplayObject.bSelected ? SelectedFillBrush : BackBrush, ptPos.X, ptPos.Y, (float)DisplayObject.dWidthInches, (float)DisplayObject.dHeightInches);
			DataGridView DataGridView1 = BuildDataGridView(RptGrid, rObjectInches);
			if(DataGridView1 != null)
			{
				Size ResultingSize = new Size();
				DrawDataGridView(DataGridView1, DisplayObject, g, rObjectInches, out ResultingSize, ForePen, ForeBrush, BackBrush, SelectedFillBrush);
				// For example, 300 pixels at dDpiY 600 is 0.5 inch; anything below 0.25 inch is
				// raised to 0.25.
				double dHeightInches = ResultingSize.Height / dDpiY;
				dHeightInches = Math.Max(dHeightInches, 0.25);
				DisplayObject.dHeightInches = dHeightInches;
				RptGrid.dHeightInches = dHeightInches;
			}
			else
			{
				g.DrawRectangle(ForePen, ptPos.X, ptPos.Y, (float)DisplayObject.dWidthInches, (float)DisplayObject.dHeightInches);
			}
			DrawDesignEdges(g, DisplayObject);
		}

		/// <summary>
		/// Runs the grid query and builds an offscreen, read-only grid sized to the object's width.
		/// Returns null when the query fails or anything throws.
		/// </summary>
		public DataGridView BuildDataGridView(RptGrid RptGrid, RectangleF rObjectInches)
		{
			if(RptGrid == null) return null;
			try
			{
				string sError = "";
				string sSql = "";
				DataTable DataTable1 = null;

				ReportDisplayOptions RelationshipDisplayOptions = DisplayOptions as ReportDisplayOptions;
				bool bOk = RptGrid.Query(RelationshipDisplayOptions, out DataTable1, out sError, out sSql);
				string sHeadLine = "-- Grid SQL: ";
				// The headline carries no grid title, so SQL is appended only while no grid SQL
				// headline is present yet.
				if(sResultsSql.IndexOf(sHeadLine) < 0)
				{
					sResultsSql += "\r\n\r\n";
					sResultsSql += sHeadLine;
					sResultsSql += "\r\n";
					sResultsSql += sSql;
				}
				if(!bOk)
				{
					if(!string.IsNullOrEmpty(sError))
					{
						MessageBox.Show(sError);
					}
					return null;
				}

				DataGridView DataGridView1 = new DataGridView();
				PrintPreviewDialog PrintPreviewDialog1 = GetPrintPreviewDialog();
				Rectangle rDataGridView1 = new Rectangle();
				RectangleF rDataGridView1Inches = rObjectInches;
				rObjectInches.Offset(dXMarginTransform, dYMarginTransform);
				InchesToClient(PrintPreviewDialog1.PrintPreviewControl, rDataGridView1Inches, out rDataGridView1);
				DataGridView1.Width = rDataGridView1.Width;
				// The height is set large so every row can lay out before the real content height
				// is measured.
				DataGridView1.Height = 2000;
				DataGridView1.AutoGenerateColumns = true;
				DataGridView1.AllowDrop = false;
				DataGridView1.DataSource = null;
				DataGridView1.DataSource = DataTable1;
				DataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
				DataGridView1.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
				DataGridView1.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
				DataGridView1.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
				DataGridView1.AllowUserToResizeColumns = false;
				DataGridView1.AllowUserToOrderColumns = false;
				DataGridView1.AllowUserToResizeRows = false;
				DataGridView1.AllowUserToAddRows = false;
				DataGridView1.ColumnHeadersVisible = RptGrid.bColHeader;
				DataGridView1.RowHeadersVisible = false;
				DataGridView1.ReadOnly = true;
				DataGridView1.BorderStyle = BorderStyle.None;
				DataGridView1.BackgroundColor = Color.White;
				return DataGridView1;
			}
			catch(Exception oError)
			{
				MessageBox.Show(oError.Message + "\r\n\r\n" + oError.StackTrace);
			}
			return null;
		}

		/// <summary>
		/// Renders the grid twice: once at its full control size, then cropped to the measured
		/// columns and rows, and draws the crop at the object's position.
		/// </summary>
		public void DrawDataGridView(DataGridView DataGridView1,
			DisplayObject DisplayObject,
			Graphics g, RectangleF rGridInches,
			out Size ResultingSize,
			Pen ForePen, Brush ForeBrush, Brush BackBrush, Brush SelectedFillBrush)
		{
			ResultingSize = new Size(100, 100);
			// Parenting the grid to a form gives it the binding context it needs to create columns
			// and rows from its DataSource before drawing.
			Form DataGridFooler = new Form();
			DataGridFooler.Controls.Add(DataGridView1);
			DataGridFooler.Size = DataGridView1.Size;
			Bitmap DataGridBitmap = new Bitmap(DataGridView1.Width, DataGridView1.Height);
			DataGridView1.DrawToBitmap(DataGridBitmap, new Rectangle(0, 0, DataGridView1.Width, DataGridView1.Height));
			DataGridView1.ClearSelection();
			// The width gets one extra pixel; the height adds the column header height to the row
			// heights.
			int nTotalWidth = DataGridView1.Columns.GetColumnsWidth(DataGridViewElementStates.None);
			int nTotalHeight = DataGridView1.Rows.GetRowsHeight(DataGridViewElementStates.None);
			nTotalHeight += DataGridView1.ColumnHeadersHeight;
			nTotalWidth++;
			// Selection is shown by recoloring the cells before the second, cropped render.
			if(DisplayObject.bSelected)
			{
				SetCellsBkColor(DataGridView1, SelectColor);
			}
			Bitmap DataGridBitmapResize = new Bitmap(nTotalWidth, nTotalHeight);
			DataGridView1.DrawToBitmap(DataGridBitmapResize, new Rectangle(0, 0, nTotalWidth, nTotalHeight));
			g.DrawImage(DataGridBitmapResize, rGridInches.X, rGridInches.Y);
			ResultingSize = new Size(nTotalWidth, nTotalHeight);
			// The hidden form disposes the grid with it.
			DataGridBitmap.Dispose();
			DataGridBitmapResize.Dispose();
			DataGridFooler.Dispose();
		}

		/// <summary>
		/// Draws the image no larger than the object's box, shrinking it with aspect kept but never
		/// enlarging it. With no image, an outline is drawn.
		/// </summary>
		private void DrawRptImage(Graphics g, DisplayObject DisplayObject, RectangleF rObjectInches,
			Pen ForePen, Brush ForeBrush, Brush BackBrush, Brush SelectedFillBrush)
		{
			if(DisplayObject == null) return;
			if(DisplayObject.Object == null) return;
			RptGraphicImage RptImage = DisplayObject.Object as RptGraphicImage;
			if(RptImage == null) return;

			PrintPreviewDialog PrintPreviewDialog1 = GetPrintPreviewDialog();
			PointF ptPos = new PointF((float)DisplayObject.dXPosInches, (float)DisplayObject.dYPosInches);
			Image Image = RptImage.GetImage();
			g.FillRectangle(DisplayObject.bSelected ? SelectedFillBrush : BackBrush, ptPos.X, ptPos.Y, (float)DisplayObject.dWidthInches, (float)DisplayObject.dHeightInches);
			if(Image != null)
			{
				Point ptWidthHeight = new Point();
				InchesToClient(PrintPreviewDialog1.PrintPreviewControl, (float)DisplayObject.dWidthInches, (float)DisplayObject.dHeightInches, out ptWidthHeight);
				// For example, a 600 x 300 pixel box and a 1200 x 400 image give ratios 0.5 and
				// 0.75, so 0.5 is passed as the resize factor.
				if((Image.Width > 0 && Image.Height > 0) && (Image.Width > ptWidthHeight.X || Image.Height > ptWidthHeight.Y))
				{
					double dHorzRatio = (double)ptWidthHeight.X / Image.Width;
					double dVertRatio = (double)ptWidthHeight.Y / Image.Height;
					double dMostShrinkage = Math.Min(dHorzRatio, dVertRatio);
					Image = ImageProcessor.ResizeImageByPercent(Image, dMostShrinkage);
				}
				Point pt = new Point(Image.Width, Image.Height);
				double dXInches, dYInches;

				// The final pixel size is turned back into inches through the first page's zoom.
				SizeToInchesOnFirstPage(PrintPreviewDialog1.PrintPreviewControl, pt, out dXInches, out dYInches);
				g.DrawImage(Image, ptPos.X, ptPos.Y, (float)dXInches, (float)dYInches);
			}
			else
			{
				g.DrawRectangle(ForePen, ptPos.X, ptPos.Y, (float)DisplayObject.dWidthInches, (float)DisplayObject.dHeightInches);
			}
			DrawDesignEdges(g, DisplayObject);
		}

		/// <summary>
		/// Header visual styles must be off for the header back color to show. Selection color
		/// matches so a selected cell does not stand out.
		/// </summary>
		public void SetCellsBkColor(DataGridView DataGridView1, Color BkColor)
		{
			DataGridView1.EnableHeadersVisualStyles = false;
			DataGridView1.ColumnHeadersDefaultCellStyle.BackColor = BkColor;
			DataGridView1.RowHeadersDefaultCellStyle.BackColor = BkColor; // we don't show this but in case
			foreach(DataGridViewColumn oColumn in DataGridView1.Columns)
			{
				oColumn.DefaultCellStyle.BackColor = BkColor;
				oColumn.DefaultCellStyle.SelectionBackColor = BkColor;
			}
		}

		/// <summary>
		/// Hosts a PrintPreviewDialog in each tab's panel. A dialog is a form, so TopLevel is
		/// cleared to let it sit inside a panel. Both previews share the same custom Paint handler.
		/// </summary>
		private void AddPrintPreviewDialog()
		{
			PreviewTabPrintPreviewDialog = new PrintPreviewDialog();
			PreviewTabPrintPreviewDialog.TopLevel = false;
			PreviewTabPrintPreviewDialog.FormBorderStyle = FormBorderStyle.None;
			PreviewTabPrintPreviewDialog.Location = new Point(0, 0);
			PreviewTabPrintPreviewDialog.Dock = DockStyle.Fill;
			PreviewTabPrintPreviewPanel.Controls.Add(PreviewTabPrintPreviewDialog);
			PreviewTabPrintPreviewDialog.Document = PreviewTabPrintDocument;
			HidePrintPreviewCloseButton(PreviewTabPrintPreviewDialog);
			PreviewTabPrintPreviewDialog.PrintPreviewControl.MouseClick += PreviewTabPrintPreviewDialog_MouseClick;
			PreviewTabPrintPreviewDialog.PrintPreviewControl.MouseDoubleClick += PreviewTabPrintPreviewDialog_MouseDoubleClick;
			PreviewTabPrintPreviewDialog.PrintPreviewControl.Paint += DesignTabPrintPreviewControl_Paint;
			PreviewTabPrintPreviewDialog.PrintPreviewControl.DragDrop += PreviewTabPrintPreview_DragDrop;
			PreviewTabPrintPreviewDialog.PrintPreviewControl.DragOver += PreviewTabPrintPreview_DragOver;
			PreviewTabPrintPreviewDialog.PrintPreviewControl.GiveFeedback += PreviewTabPrintPreview_GiveFeedback;

			PreviewTabPrintPreviewDialog.PrintPreviewControl.AllowDrop = true;
			// With AutoZoom off and Zoom 1, Paint sizes pages straight from PrinterPageSize.
			PreviewTabPrintPreviewDialog.PrintPreviewControl.AutoZoom = false;
			PreviewTabPrintPreviewDialog.PrintPreviewControl.Zoom = 1;

			DesignTabPrintPreviewDialog = new PrintPreviewDialog();
			DesignTabPrintPreviewDialog.TopLevel = false;
			DesignTabPrintPreviewDialog.FormBorderStyle = FormBorderStyle.None;
			DesignTabPrintPreviewDialog.Location = new Point(0, 0);
			DesignTabPrintPreviewDialog.Dock = DockStyle.Fill;
			DesignTabPrintPreviewPanel.Controls.Add(DesignTabPrintPreviewDialog);
			DesignTabPrintPreviewDialog.Document = DesignTabPrintDocument;
			DesignTabPrintPreviewDialog.PrintPreviewControl.AutoZoom = false;
			DesignTabPrintPreviewDialog.PrintPreviewControl.Zoom = 1;
			HidePrintPreviewCloseButton(DesignTabPrintPreviewDialog);
			DesignTabPrintPreviewDialog.PrintPreviewControl.MouseClick += DesignTabPrintPreviewDialog_MouseClick;
			DesignTabPrintPreviewDialog.PrintPreviewControl.MouseDown += DesignTabPrintPreviewDialog_MouseDown;
			DesignTabPrintPreviewDialog.PrintPreviewControl.MouseMove += DesignTabPrintPreviewDialog_MouseMove;
			DesignTabPrintPreviewDialog.PrintPreviewControl.MouseUp += DesignTabPrintPreviewDialog_MouseUp;
			DesignTabPrintPreviewDialog.PrintPreviewControl.MouseDoubleClick += DesignTabPrintPreviewDialog_MouseDoubleClick;
			DesignTabPrintPreviewDialog.PrintPreviewControl.Paint += DesignTabPrintPreviewControl_Paint;
			DesignTabPrintPreviewDialog.PrintPreviewControl.DragDrop += DesignTabPrintPreview_DragDrop;
			DesignTabPrintPreviewDialog.PrintPreviewControl.DragOver += DesignTabPrintPreview_DragOver;
			DesignTabPrintPreviewDialog.PrintPreviewControl.GiveFeedback += DesignTabPrintPreview_GiveFeedback;
			DesignTabPrintPreviewDialog.PrintPreviewControl.AllowDrop = true;
		}

		/// <summary>
		/// Paints the preview instead of relying on the default preview. It fills the area grey
		/// with a placeholder and returns early while the filter popup is open or before any page
		/// has printed. Otherwise it lays out Rows x Columns pages from StartPage, renders each
		/// into a bitmap, and records where each landed.
		/// </summary>
		private void DesignTabPrintPreviewControl_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.FillRectangle(Brushes.Gray, e.ClipRectangle);
			if(IsFilterModalPopupOpen())
			{
				base.OnPaint(e);
				return;
			}
			e.Graphics.DrawString("Building Preview...", this.Font, Brushes.White, new Point(50, 50));
			PrintPreviewControl PrintPreviewControl = sender as PrintPreviewControl;
			if(PrintPreviewControl == null)
			{
				base.OnPaint(e);
				return;
			}
			if(PrinterPageSize.Width == 0 || PrinterPageSize.Height == 0)
			{
				base.OnPaint(e);
				return;
			}
			PreviewPageRectangles = new List<Rectangle>();
			Brush oBkBrush = new SolidBrush(PrintPreviewControl.BackColor);
			Brush oFgBrush = new SolidBrush(PrintPreviewControl.ForeColor);

			try
			{
				int nSep = 10;

				// 1a. Figure out the DPI of the drawing surface.
				Point ptDpi = new Point();
				ptDpi.X = (int)e.Graphics.DpiX;
				ptDpi.Y = (int)e.Graphics.DpiY;

				// 1b. Translate the printer area into pixels.
				Size pixelPageArea_ScreenDpi = new Size((int)(PrintPreviewControl.Zoom * PrinterPageSize.Width), (int)(PrintPreviewControl.Zoom * PrinterPageSize.Height));
				Point pixelPageArea_PrinterDpi = PhysicalToPixels(
				   new Point(pixelPageArea_ScreenDpi),
				   ptDpi);

				// 1c. Compute the part of the display area that we're actually using.
				int nTotalWidth =
					pixelPageArea_ScreenDpi.Width * PrintPreviewControl.Columns +
				  nSep * (PrintPreviewControl.Columns + 1);

				int nTotalHeight =
					pixelPageArea_ScreenDpi.Height * PrintPreviewControl.Rows +
				  nSep * (PrintPreviewControl.Rows + 1);

				// 1d. Fill the graphics surface with the parent's color.
				e.Graphics.FillRectangle(oBkBrush, e.ClipRectangle);

				// 1e. Save the scroll state.
				int nScrollV = 0, nScrollH = 0;
				try
				{
					nScrollV = Globals.GetScrollPos(PrintPreviewControl.Handle, 1); // SB_VERT
					nScrollH = Globals.GetScrollPos(PrintPreviewControl.Handle, 0); // SB_HORZ
				}
				catch(EntryPointNotFoundException)
				{ }	// Mono's user32 has no GetScrollPos: the pages are drawn unscrolled

				// 1f. Compute some helper values.
				int nPageGapWidth = PhysicalToPixels(nSep, ptDpi.X);
				int nPageGapHeight = PhysicalToPixels(nSep, ptDpi.Y);
				Point ptUpperLeft = new Point();
				int nMaxPageHeight = 0;
				Point ptDisplayAreaUsage = new Point();
				ptDisplayAreaUsage.X = nTotalWidth;
				ptDisplayAreaUsage.Y = nTotalHeight;
				Point ptDisplayAreaUsageOffset = new Point();
				ptDisplayAreaUsageOffset.X = Math.Max(0, (PrintPreviewControl.Size.Width - ptDisplayAreaUsage.X) / 2);
				ptDisplayAreaUsageOffset.Y = Math.Max(0, (PrintPreviewControl.Size.Height - ptDisplayAreaUsage.Y) / 2);
				for(int nRow = 0; nRow < PrintPreviewControl.Rows; nRow++)
				{
					ptUpperLeft.X = 0;
					// Each row starts below the tallest page drawn so far times the row index; for
					// the first row that height is still 0.
					ptUpperLeft.Y = nMaxPageHeight * nRow;
					for(int nCols = 0; nCols < PrintPreviewControl.Columns; nCols++)
					{
						// For example, StartPage 2 with two columns puts row 1, column 0 at page
						// 4.
						int nIdx = PrintPreviewControl.StartPage + nCols + nRow * PrintPreviewControl.Columns;

						// Pages not yet produced by PrintPage are skipped; later indices are
						// larger, so the rest of the row is skipped too.
						if(nIdx > nLastPrintedPage) break;

						int nX = ptDisplayAreaUsageOffset.X + nPageGapWidth * (nCols + 1) + ptUpperLeft.X;
						int nY = ptDisplayAreaUsageOffset.Y + nPageGapHeight * (nRow + 1) + ptUpperLeft.Y;
						ptUpperLeft.X += pixelPageArea_PrinterDpi.X;
						nMaxPageHeight = Math.Max(nMaxPageHeight, pixelPageArea_PrinterDpi.Y);

						// 1g. Get the page bitmap.
						int nSvPage = nIdx;
						Rectangle PageRectangle = new Rectangle(nX, nY,
							pixelPageArea_PrinterDpi.X, pixelPageArea_PrinterDpi.Y);
						Image img = new Bitmap(PrinterPageSize.Width, PrinterPageSize.Height);
						Graphics g2 = Graphics.FromImage(img);
						// Hit testing and inch conversions later use these bitmap DPI values
						// rather than the printer's.
						dDpiX = g2.DpiX;
						dDpiY = g2.DpiY;
						g2.FillRectangle(oFgBrush, new Rectangle(0, 0, PrinterPageSize.Width, PrinterPageSize.Height));
						DrawDisplayObjectPage(g2, nSvPage);

						// 1h. Draw the background.
						PageRectangle.Offset(-nScrollH, -nScrollV);
						Rectangle DrawPageRect = PageRectangle;
						// The border is inset so the outline falls inside the page image.
						DrawPageRect.Inflate(-1, -1);
						DrawPageRect.Width -= 1;
						DrawPageRect.Height -= 1;
						e.Graphics.FillRectangle(oFgBrush, PageRectangle);

						// 1i. Paint the bitmap onto the display bits.
						e.Graphics.DrawImage(img, PageRectangle);
						g2.Dispose();
						img.Dispose();
						e.Graphics.DrawRectangle(Pens.Black, DrawPageRect);
						// The list is padded with empty rectangles so each index equals its page
						// number.
						while(nSvPage >= PreviewPageRectangles.Count)
						{
							PreviewPageRectangles.Add(new Rectangle());
						}
						PreviewPageRectangles[nSvPage] = PageRectangle;
					}
				}
			}
			finally
			{
				oBkBrush.Dispose();
				oFgBrush.Dispose();
			}

			base.OnPaint(e);
		}

		#region DPI CONVERSION HELPERS
		/// <summary>
		/// Convert a physical distance to a pixel distance.
		/// </summary>
		private static int PhysicalToPixels(int physicalSize, int dpi)
		{
			// Hundredths of an inch to pixels, truncated: 850 at 96 DPI gives 816.
			return (int)((physicalSize * dpi) / 100.0);
		}

		private static Point PhysicalToPixels(Point physical, Point dpi)
		{
			return new Point(PhysicalToPixels(physical.X, dpi.X), PhysicalToPixels(physical.Y, dpi.Y));
		}

		private static Size PhysicalToPixels(Size physicalSize, Point dpi)
		{
			return new Size(PhysicalToPixels(physicalSize.Width, dpi.X), PhysicalToPixels(physicalSize.Height, dpi.Y));
		}

		/// <summary>
		/// Convert a logical distance to a physical distance.
		/// </summary>
		private static int PixelsToPhysical(int pixels, int dpi)
		{
			// The inverse, also truncated: 816 pixels at 96 DPI gives 850.
			return (int)(pixels * 100.0 / dpi);
		}

		private static Point PixelsToPhysical(Point pixels, Point dpi)
		{
			return new Point(PixelsToPhysical(pixels.X, dpi.X), PixelsToPhysical(pixels.Y, dpi.Y));
		}

		private static Size PixelsToPhysical(Size pixels, Point dpi)
		{
			return new Size(PixelsToPhysical(pixels.Width, dpi.X), PixelsToPhysical(pixels.Height, dpi.Y));
		}

		#endregion

		/// <summary>
		/// Hides the first ToolStrip item per strip whose text, without ampersands and lowercased,
		/// is "close".
		/// </summary>
		private void HidePrintPreviewCloseButton(PrintPreviewDialog PrintPreviewDialog)
		{
			foreach(Control oControl in PrintPreviewDialog.Controls)
			{
				if(oControl is ToolStrip)
				{
					foreach(ToolStripItem oItem in (oControl as ToolStrip).Items)
					{
						if(oItem.Text.Replace("&", "").ToLower() == "close")
						{
							oItem.Visible = false;
							break;
						}
					}
				}
			}
		}

		private void DisplayOptions_PropertyChanged(object sender, DisplayOptionsPropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// The wait-cursor flag is stored even when a build is already running, and bRebuilding is
		/// cleared again in RunWorkerCompleted.
		/// </summary>
		public override void Rebuild(bool bWaitCursor)
		{
			bRebuildWaitCursor = bWaitCursor;
            base.Rebuild(bWaitCursor);
            if (bRebuilding)
			{
				return;
			}

			bRebuilding = true;
			if(bWaitCursor)
				this.Cursor = Cursors.WaitCursor;
			RebuildBackgroundWorker.RunWorkerAsync();
		}
		
		/// <summary>
		/// Points at a fixed report under a Reports folder beside the application. If that file is
		/// missing, the user picks one, and cancelling leaves the pathname empty for LoadReport.
		/// </summary>
		private void SetupDefaultReportPathname()
		{
			if(DisplayOptions == null)
			{
				DisplayOptions = new ReportDisplayOptions(Program.GlobalVars);
			}
			ReportDisplayOptions RelationshipDisplayOptions = DisplayOptions as ReportDisplayOptions;
			if(RelationshipDisplayOptions == null) return;
			RelationshipDisplayOptions.sRptPathname = AppDomain.CurrentDomain.BaseDirectory;
            RelationshipDisplayOptions.sRptPathname = System.IO.Path.Combine(RelationshipDisplayOptions.sRptPathname, "Reports");
            RelationshipDisplayOptions.sRptPathname = System.IO.Path.Combine(RelationshipDisplayOptions.sRptPathname, "Time logs");
            RelationshipDisplayOptions.sRptPathname = System.IO.Path.Combine(RelationshipDisplayOptions.sRptPathname, "List, by employee.rpx");
            if (!System.IO.File.Exists(RelationshipDisplayOptions.sRptPathname))
			{
				RelationshipDisplayOptions.sRptPathname = "";
				OpenFileDialog OpenFileDialog1 = new OpenFileDialog();
				// This runs on the rebuild worker, so the dialog is shown on the form's own thread.
				if((DialogResult)Invoke(new Func<DialogResult>(() => OpenFileDialog1.ShowDialog())) != DialogResult.OK)
				{
					return;
				}
				RelationshipDisplayOptions.sRptPathname = OpenFileDialog1.FileName;
			}
		}

		/// <summary>
		/// The type name written when the pane is persisted to XML.
		/// </summary>
		public override string GetXmlPersistType()
		{
			return "FormReportView";
		}

		/// <summary>
		/// While the filter popup is open, the value is only stored; the labels, rebuild, highlight
		/// and registry save happen on a later call.
		/// </summary>
		public override void FilterItem(string sName, string sType, string sFilter)
		{
			if(DisplayOptions != null)
			{
				DisplayOptions.SetFilterValue(sType, sFilter);
				if(IsFilterModalPopupOpen())
				{
					return;
				}
				UpdateFilterLabels();
				Rebuild(true);
				Form1.MainForm.ShowGlowingRectangleOnTimer(filterStatusUserControl1);
				SaveFilterToReg();
			}
		}

		/// <summary>
		/// Either tab's double click opens the properties pane for this view.
		/// </summary>
		private void PreviewTabPrintPreviewDialog_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			Form1.ShowProperties();
			if(Form1.FormViewProperties != null)
				Form1.FormViewProperties.RefreshDockContent(this);
		}

		private void DesignTabPrintPreviewDialog_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			Form1.ShowProperties();
			if(Form1.FormViewProperties != null)
				Form1.FormViewProperties.RefreshDockContent(this);
		}

		/// <summary>
		/// Shift or Ctrl adds to the selection; a plain click replaces it. Change is reported only
		/// if the first selected object differs from the last one reported.
		/// </summary>
		private void PreviewTabPrintPreviewDialog_MouseClick(object sender, MouseEventArgs e)
		{
			PrintPreviewControl PrintPreviewControl = sender as PrintPreviewControl;
			if(PrintPreviewControl == null) return;

			bool bShift = (ModifierKeys & Keys.Shift) == Keys.Shift;
			bool bCtrl = (ModifierKeys & Keys.Control) == Keys.Control;
			if(!bShift && !bCtrl)
			{
				UnselectAllDisplayObjects();
			}

			rptdata.DisplayObject DisplayObject = GetDisplayObjectAtPoint(PrintPreviewControl, e.Location);
			if(DisplayObject != null)
			{
				DisplayObject.bSelected = true;
				this.Refresh();
			}
			CheckFireSelectedObjectChanged();
			PrintPreviewControl.Refresh();
		}

		/// <summary>
		/// Pressing an object that is already selected keeps the selection, so a multi-selection
		/// can be dragged together. A single left press on empty space starts a rubber-band
		/// selection instead.
		/// </summary>
		private void DesignTabPrintPreviewDialog_MouseDown(object sender, MouseEventArgs e)
		{		
			PrintPreviewControl PrintPreviewControl = sender as PrintPreviewControl;
			if(PrintPreviewControl == null) return;

			bool bLeftClick = e.Button == MouseButtons.Left && e.Clicks == 1;
			ptLastClientMouseDown = e.Location;
			rptdata.DisplayObject DisplayObject = GetDisplayObjectAtPoint(PrintPreviewControl, e.Location);
			bool bAlreadySelected = DisplayObject != null && DisplayObject.bSelected;
			bool bShift = (ModifierKeys & Keys.Shift) == Keys.Shift;
			bool bCtrl = (ModifierKeys & Keys.Control) == Keys.Control;
			if(!bShift && !bCtrl && !bAlreadySelected)
			{
				UnselectAllDisplayObjects();
			}
			if(bLeftClick && DisplayObject == null)
			{
				BeginDragSelectObjects(e);
				return;
			}
			if(DisplayObject != null)
			{
				DisplayObject.bSelected = true;
				this.Refresh();
			}
			CheckFireSelectedObjectChanged();
			PrintPreviewControl.Refresh();

			// The context menu shows the hit object's commands, or the report's when nothing is
			// under the pointer.
			if(e.Button == MouseButtons.Right)
			{
				ShowContextMenu(sender, e.Location, DisplayObject);
			}

			List<DisplayObject> oSelected = GetSelectedRptDisplayObjects();
			if(oSelected != null && oSelected.Count > 0 && bLeftClick)
			{
				// Starts a move drag of the selected objects, which the design DragOver and
				// DragDrop handlers recognize by their list type.
				DoDragDrop(oSelected, DragDropEffects.Move);
			}
		}

		private void DesignTabPrintPreviewDialog_MouseClick(object sender, MouseEventArgs e)
		{
		}

		/// <summary>
		/// Updates the rubber band only while BeginDragSelectObjects holds mouse capture.
		/// </summary>
		private void DesignTabPrintPreviewDialog_MouseMove(object sender, MouseEventArgs e)
		{
			ptLastClientMouseMove = e.Location;
			if(DesignTabPrintPreviewDialog.PrintPreviewControl.Capture)
			{
				DoDragSelectObjects(e);
				return;
			}
		}

		private void DesignTabPrintPreviewDialog_MouseUp(object sender, MouseEventArgs e)
		{
			ptLastClientMouseUp = e.Location;
			if(DesignTabPrintPreviewDialog.PrintPreviewControl.Capture)
			{
				EndDragSelectObjects(e);
				return;
			}
		}

		/// <summary>
		/// Uses the first selected object, or the report when nothing is selected, with the menu
		/// placed at the cursor relative to the button.
		/// </summary>
		private void OptionsMenuButton_Click(object sender, EventArgs e)
		{
			DisplayObject SelectedDisplayObject = GetSelectedObject() as DisplayObject;
			Point ptMouse = OptionsMenuButton.PointToClient(Cursor.Position);
			ShowContextMenu(sender, ptMouse, SelectedDisplayObject);
		}

		public void ShowContextMenu(object sender, Point ptMenuClientLocation, DisplayObject DisplayObject)
		{
			// Each item is routed to ContextMenuEventHandler with its MenuCmdItem in Tag.
			ContextMenuStrip ContextMenu = new ContextMenuStrip();
			if(DisplayObject != null)
			{
				List<MenuCmdItem> Items = DisplayObject.GetMenuCmdItems();
				AddToContextMenuStrip(ContextMenu, DisplayObject, Items);
			}
			else
			{
				List<MenuCmdItem> Items = RptReport.GetMenuCmdItems();
				AddToContextMenuStrip(ContextMenu, DisplayObject, Items);
			}
			Control control = sender as Control;
			ContextMenu.Show(control, new Point(ptMenuClientLocation.X, ptMenuClientLocation.Y));
		}

		private List<MenuCmdItem> GetNonRecordMenuCmdItems()
		{
			return null;
		}

		// For right-click context menus on text objects but also set for MainMenu and ContextMenus
		public void AddToContextMenuStrip(ContextMenuStrip ContextMenuStrip, DisplayObject DisplayObject, List<MenuCmdItem> Items)
		{
			// Items with children get a submenu through the ToolStripMenuItem overload, recursing
			// to any depth.
			if(ContextMenuStrip == null) return;
			if(Items == null) return;

			foreach(MenuCmdItem MenuCmdItem in Items)
			{
				ToolStripItem oContextMenuItem = ContextMenuStrip.Items.Add(MenuCmdItem.Text, MenuCmdItem.Image, ContextMenuEventHandler);
				oContextMenuItem.Tag = MenuCmdItem;

				if(MenuCmdItem.Items != null && MenuCmdItem.Items.Count > 0)
				{
					ToolStripMenuItem ContextMenuItem = oContextMenuItem as ToolStripMenuItem;
					AddToContextMenuStrip(ContextMenuItem, DisplayObject, MenuCmdItem.Items);
				}
			}
		}

		public void AddToContextMenuStrip(ContextMenuStrip ContextMenuStrip, DisplayObject DisplayObject, MenuCmdItem Item)
		{
			if(ContextMenuStrip == null) return;
			if(Item == null) return;

			// Single-item form of the same recursion.
			ToolStripItem oContextMenuItem = ContextMenuStrip.Items.Add(Item.Text, Item.Image, ContextMenuEventHandler);
			oContextMenuItem.Tag = Item;

			if(Item.Items != null && Item.Items.Count > 0)
			{
				ToolStripMenuItem ContextMenuItem = oContextMenuItem as ToolStripMenuItem;
				AddToContextMenuStrip(ContextMenuItem, DisplayObject, Item.Items);
			}
		}

		public void AddToContextMenuStrip(ToolStripMenuItem AddToToolStripItem, DisplayObject DisplayObject, List<MenuCmdItem> Items)
		{
			// Adds to a submenu's drop-down, recursing for nested children.
			if(AddToToolStripItem == null) return;
			if(Items == null) return;

			foreach(MenuCmdItem MenuCmdItem in Items)
			{
				ToolStripItem oContextMenuItem = AddToToolStripItem.DropDownItems.Add(MenuCmdItem.Text, MenuCmdItem.Image, ContextMenuEventHandler);
				oContextMenuItem.Tag = MenuCmdItem;

				if(MenuCmdItem.Items != null && MenuCmdItem.Items.Count > 0)
				{
					ToolStripMenuItem ContextMenuItem = oContextMenuItem as ToolStripMenuItem;
					AddToContextMenuStrip(ContextMenuItem, DisplayObject, MenuCmdItem.Items);
				}
			}
		}

		/// <summary>
		/// Get the menu items for selected objects if any are selected. 
		/// </summary>
		/// <returns></returns>
		public override List<MenuCmdItem> GetContextMenuItems()
		{
			// The first selected object's commands, otherwise the report's commands.
			DisplayObject SelectedDisplayObject = GetSelectedObject() as DisplayObject;
			if(SelectedDisplayObject != null)
			{
				return SelectedDisplayObject.GetMenuCmdItems();
			}
			return RptReport.GetMenuCmdItems();
		}

		/// <summary>
		/// With more than one object selected, the command runs once per selected object that has a
		/// Guid, retargeted each time, and the out values keep only the last run's results.
		/// Otherwise it runs once as given.
		/// </summary>
		public override void ProcessMenuCmdSenderObject(MenuCmdItem MenuCmdItem, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem, out string sError)
		{
			sNewRecordId = "";
			PostProcessMenuCmdItem = null;
			sError = "";
			if(RptReport == null) return;
			if(MenuCmdItem == null) return;

			List<rptdata.DisplayObject> SelectedDisplayObjects = GetSelectedRptDisplayObjects();
			if(SelectedDisplayObjects != null && SelectedDisplayObjects.Count > 1)
			{
				foreach(DisplayObject DisplayObject in SelectedDisplayObjects)
				{
					if(DisplayObject == null) continue;
					if(!string.IsNullOrEmpty(DisplayObject.sGuid))
					{
						MenuCmdItem.TargetReportObjectId = DisplayObject.sGuid;
						RptReport.PerformMenuItem(MenuCmdItem, out sNewRecordId, out PostProcessMenuCmdItem, out sError);
					}
				}
			}
			else
			{
				RptReport.PerformMenuItem(MenuCmdItem, out sNewRecordId, out PostProcessMenuCmdItem, out sError);
			}
		}

		/// <summary>
		/// Capturing the mouse makes MouseMove and MouseUp treat the following moves as a rubber
		/// band anchored at the mouse-down point.
		/// </summary>
		private void BeginDragSelectObjects(MouseEventArgs e)
		{
			if(DesignTabPrintPreviewDialog.PrintPreviewControl.Capture)
			{
				return;
			}

			DesignTabPrintPreviewDialog.PrintPreviewControl.Capture = true;
			rClientDragSelectObjects = new Rectangle(ptLastClientMouseDown, new Size());
			rPageDragSelectObjects = new RectangleF();
		}

		private void DoDragSelectObjects(MouseEventArgs e)
		{
			if(!DesignTabPrintPreviewDialog.PrintPreviewControl.Capture)
			{
				return;
			}

			PrintPreviewDialog PrintPreviewDialog1 = GetPrintPreviewDialog();
			if(PrintPreviewDialog1 == null) return;

			// The box is normalized whichever way the mouse moved. For example, down at (200,150)
			// and move to (120,180) gives (120,150,80,30).
			Point ptDragDropTopLeft = new Point(
				Math.Min(ptLastClientMouseDown.X, ptLastClientMouseMove.X),
				Math.Min(ptLastClientMouseDown.Y, ptLastClientMouseMove.Y));
			Point ptDragDropBottomRight = new Point(
				Math.Max(ptLastClientMouseDown.X, ptLastClientMouseMove.X),
				Math.Max(ptLastClientMouseDown.Y, ptLastClientMouseMove.Y));
			rClientDragSelectObjects = new Rectangle(ptDragDropTopLeft.X, ptDragDropTopLeft.Y,
				ptDragDropBottomRight.X - ptDragDropTopLeft.X, ptDragDropBottomRight.Y - ptDragDropTopLeft.Y);
			rPageDragSelectObjects = ClientRectangleToInches(PrintPreviewDialog1.PrintPreviewControl, rClientDragSelectObjects);

			SelectIntersectingObjects(rPageDragSelectObjects);
			this.Refresh();
		}

		/// <summary>
		/// Clearing both rectangles stops the box from being painted on the next refresh.
		/// </summary>
		private void EndDragSelectObjects(MouseEventArgs e)
		{
			if(!DesignTabPrintPreviewDialog.PrintPreviewControl.Capture)
			{
				return;
			}

			this.Capture = false;

			rClientDragSelectObjects = new Rectangle();
			rPageDragSelectObjects = new RectangleF();
			this.Refresh();
		}

		/// <summary>
		/// The selection is replaced on every move. The page is taken from the client box's
		/// top-left corner, so a box starting off any page selects nothing. Objects without a
		/// backing Object are never selected.
		/// </summary>
		private void SelectIntersectingObjects(RectangleF rSelect)
		{
			PrintPreviewDialog PrintPreviewDialog1 = GetPrintPreviewDialog();
			if(PrintPreviewDialog1 == null) return;

			UnselectAllDisplayObjects();
			List<rptdata.DisplayObject> SelectObjects = GetDisplayObjectsInRectangle(PrintPreviewDialog1.PrintPreviewControl, rClientDragSelectObjects);
			if(SelectObjects == null || SelectObjects.Count == 0)
			{
				return;
			}
			foreach(rptdata.DisplayObject DisplayObject in SelectObjects)
			{
				if(DisplayObject.Object != null)
				{
					DisplayObject.bSelected = true;
				}
			}
			if(SelectObjects.Count > 0)
			{
				CheckFireSelectedObjectChanged();
			}
		}

		/// <summary>
		/// A stock report first asks about Save As: Yes diverts there, Cancel stops, No saves in
		/// place. A report without a pathname is new and goes to a database recordset, taking the
		/// new record id as its pathname. Any failed save falls through to Save As.
		/// </summary>
		public override void SaveDocument()
		{
			if(RptReport == null) return;
			bool bCancelOperation = false;
			if(SuggestSaveAsNotInStockFolder(out bCancelOperation))
			{
				if(!bCancelOperation)
				{
					SaveAsDocument();
				}
				return;
			}
			else if(bCancelOperation)
			{
				return;
			}
			Cursor oSvCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			string sError = "";
			bool bSaveAs = false;
			if(string.IsNullOrEmpty(RptReport.sPathname))
			{
				// This is a new report - File/New
				if(RptReport.SaveToNewRecordset(out string sNewRecordId, RptReport.GetTitle(), out sError))
				{
					SetReportPathname(sNewRecordId);
					Form1.FillReportsRibbon();
				}
				else
				{
					bSaveAs = true;
				}
			}
			else
			{
				if(!RptReport.Save(out sError))
				{
					bSaveAs = true;
				}
			}
			if(!string.IsNullOrEmpty(sError))
			{
				MessageBox.Show(sError);
			}
			if(bSaveAs)
			{
				SaveAsDocument();
			}
			Form1.FillReportsRibbon();
			Cursor.Current = oSvCursor;
		}

		/// <summary>
		/// The save-options form chooses between the database and a file.
		/// </summary>
		public override void SaveAsDocument()
		{
			if(RptReport == null) return;
			FormReportSaveOptions Form = new FormReportSaveOptions();
			if(Form.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			if(Form.DatabaseRadioButton.Checked)
			{
				SaveAsDatabase();
			}
			else
			{
				SaveAsHardDrive();
			}
		}

		/// <summary>
		/// Only proceeds once a rename is accepted. A title that already exists in the database
		/// must be confirmed. On success the pathname becomes the new record id.
		/// </summary>
		public void SaveAsDatabase()
		{
			if(RptReport == null) return;
			AskRenameReport(out string sNewReportTitle, out bool bChanged);
			if(!bChanged)
			{
				return;
			}
			string sTitle = RptReport.GetTitle();
			ReportSet ReportSet1 = new ReportSet(Program.GlobalVars);
			string sRecordId = ReportSet1.QueryRecordBasedReportByName(sTitle);
			if(!string.IsNullOrEmpty(sRecordId))
			{
				if(MessageBox.Show("A report with this title already exists in your database. See \"Custom reports\" in the Reports ribbon.\r\n\r\n" + sTitle + "\r\n\r\nAre you sure you wish to proceed?",
					"Report Already Exists",
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Information) != DialogResult.Yes)
				{
					return;
				}
			}
			if(RptReport.SaveToNewRecordset(out sRecordId, sTitle, out string sError))
			{
				string sId = sRecordId;
				SetReportPathname(sId);
				Form1.FillReportsRibbon();
				MessageBox.Show("Saved!\r\n\r\nLook for \"" + RptReport.GetTitle() + "\" in the \"Custom reports\" section of the Reports ribbon.",
					"Custom Report",
					MessageBoxButtons.OK);
			}
			else
			{
				if(string.IsNullOrEmpty(sError))
				{
					sError = "Failed to save report to database!";
				}
				MessageBox.Show(sError);
			}
		}

		/// <summary>
		/// The report's pathname changes before saving, but the view's pathname follows only when
		/// the save succeeds.
		/// </summary>
		public void SaveAsHardDrive()
		{
			string sPathname = "";
			DialogResult dr = Globals.FileSaveChooseReportRpx(cysafen.Globals.GetUserDocumentsCustomReportsDirectory(), out sPathname);
			if(dr == DialogResult.Cancel)
			{
				return;
			}
			RptReport.sPathname = sPathname;
			string sError = "";
			bool bSaveOk = RptReport.Save(out sError);
			if(!string.IsNullOrEmpty(sError))
			{
				MessageBox.Show(sError);
			}
			if(bSaveOk)
			{
				SetReportPathname(sPathname);
			}
		}

		public void SaveReport()
		{
			if(RptReport == null) return;
			SaveDocument();
		}

		public void SaveReportAs()
		{
			if(RptReport == null) return;
			SaveAsDocument();
		}

		public void RenameReport()
		{
			if(RptReport == null) return;
			AskRenameReport(out string sNewTitle, out bool bChanged);
			if(bChanged)
			{
				Rebuild(true);
			}
		}

		/// <summary>
		/// Yes or OK both accept; the trimmed title is applied to the report at once, before any
		/// save.
		/// </summary>
		public void AskRenameReport(out string sNewReportTitle, out bool bChanged)
		{
			sNewReportTitle = "";
			bChanged = false;
			string sInitialText = RptReport.GetTitle();
			FormPromptValue Form = new FormPromptValue();
			Form.Text = "Report Title";
			Form.sPrompt = "Enter a new report title";
			Form.sValue = sInitialText;
			DialogResult dr = Form.ShowDialog();
			if(dr == DialogResult.Yes || dr == DialogResult.OK)
			{
				sNewReportTitle = Form.sValue.Trim();
				RptReport.SetTitle(sNewReportTitle);
				bChanged = true;
			}
		}

		/// <summary>
		/// Stock reports are refused with instructions. Others need double confirmation, and a
		/// successful delete closes the pane.
		/// </summary>
		public void DeleteReport()
		{
			if(RptReport == null) return;
			string sStockReportDescription;
			if(cysafen.Globals.IsReportPathnameStockLocation(RptReport.sPathname, out sStockReportDescription))
			{
				MessageBox.Show("This looks like a stock report. Delete this file from your hard drive, then restart ST.\r\n\r\nPath:\r\n" + RptReport.sPathname, "Delete Stock Report");
				return;
			}
			if(!Globals.PromptDoubleVerifyDelete("Delete Report", "Are you sure you wish to delete this report?", "YES"))
			{
				return;
			}
			string sError = "";
			bool bOk = RptReport.DeleteReport(out sError);
			if(bOk)
			{
				RptReport.sPathname = "";
				Form1.FillReportsRibbon();
				MessageBox.Show("Report deleted. This page will now close.");
				DockHandler.Close();
			}
			else
			{
				MessageBox.Show(sError);
			}
		}

		/// <summary>
		/// Returns true only for Yes. Cancel sets bCancelOperation. No, or a non-stock report,
		/// returns false with the flag false.
		/// </summary>
		public bool SuggestSaveAsNotInStockFolder(out bool bCancelOperation)
		{
			bCancelOperation = false;
			if(RptReport == null) return false;
			string sStockReportDescription;
			if(cysafen.Globals.IsReportPathnameStockLocation(RptReport.sPathname, out sStockReportDescription))
			{
				DialogResult dr = MessageBox.Show(sStockReportDescription, "Updating Stock Report", MessageBoxButtons.YesNoCancel);
				if(dr == DialogResult.Yes)
				{
					return true;
				}
				else if(dr == DialogResult.Cancel)
				{
					bCancelOperation = true;
				}
			}
			return false;
		}

		/// <summary>
		/// Printing runs BeginPrint and PrintPage, which overwrite the page metrics the preview and
		/// hit testing share.
		/// </summary>
		public override void Print()
		{
			PrintDocument PrintDocument = GetPrintDocument();
			if(PrintDocument == null) return;
			PrintDialog PrintDialog = new PrintDialog();
			PrintDialog.Document = PrintDocument;
			DialogResult dr = PrintDialog.ShowDialog();
			if(dr != DialogResult.OK)
			{
				return;
			}
			if(PrintDocument != null)
				PrintDocument.Print();
		}

		/// <summary>
		/// Prints without a dialog, using the document's current settings.
		/// </summary>
		public override void QuickPrint()
		{
			PrintDocument PrintDocument = GetPrintDocument();
			if(PrintDocument != null)
				PrintDocument.Print();
		}

		public override void PrintPreview()
		{
		}

		/// <summary>
		/// Returns the first recorded page rectangle that contains the point, or -1.
		/// </summary>
		private int GetPageAtPoint(PrintPreviewControl PrintPreviewControl, Point ptClient, out Rectangle rGetPage)
		{
			rGetPage = new Rectangle();
			if(PrintPreviewControl == null) return -1;
			if(PreviewPageRectangles == null || PreviewPageRectangles.Count == 0) return -1;

			for(int nPage = 0; nPage < PreviewPageRectangles.Count; nPage++)
			{
				Rectangle PageRectangle = PreviewPageRectangles[nPage];
				if(PageRectangle.Contains(ptClient))
				{
					rGetPage = PageRectangle;
					return nPage;
				}
			}
			return -1;
		}

		/// <summary>
		/// Always returns entry 0, which is an empty rectangle when the preview starts after the
		/// first page.
		/// </summary>
		private int GetFirstPageRect(PrintPreviewControl PrintPreviewControl, out Rectangle rGetPage)
		{
			rGetPage = new Rectangle();
			if(PrintPreviewControl == null) return -1;
			if(PreviewPageRectangles == null || PreviewPageRectangles.Count == 0) return -1;

			rGetPage = PreviewPageRectangles[0];
			return 0;
		}

		private DisplayObject GetDisplayObjectAtPoint(PrintPreviewControl PrintPreviewControl, Point ptClient)
		{
			if(PrintPreviewControl == null)
				return null;

			Rectangle rGetPage;
			int nGetPage = GetPageAtPoint(PrintPreviewControl, ptClient, out rGetPage);
			if(nGetPage < 0)
			{
				return null;
			}

			if(nGetPage >= RptReport.DisplayObjectPages.Count)
			{
				return null;
			}

			// Zoom compares the drawn page width with the printer width. For example, 816 over 850
			// is 0.96, so an object at 1.0 inch with a 0.75 margin at 96 DPI starts at pixel 161
			// on the page.
			double dZoom = (double)rGetPage.Width / PrinterPageSize.Width;
			Point ptPageClient = new Point(ptClient.X - rGetPage.Left, ptClient.Y - rGetPage.Top);
			List<DisplayObject> DisplayObjects = RptReport.DisplayObjectPages[nGetPage];
			// select first object under the mouse, including boxes and lines and around labels and textboxes
			// reverse order so labels and textboxes take precedence over boxes
			for(int n = DisplayObjects.Count - 1; n >= 0; n--)
			{
				DisplayObject DisplayObject = DisplayObjects[n];
				RectangleF rObjectInches = DisplayObject.rObjectInches;
				rObjectInches.Offset(dXMarginTransform, dYMarginTransform);
				int nLeftPixels = (int)(rObjectInches.X * dDpiX * dZoom);
				int nTopPixels = (int)(rObjectInches.Y * dDpiY * dZoom);
				int nWidthPixels = (int)(rObjectInches.Width * dDpiX * dZoom);
				int nHeightPixels = (int)(rObjectInches.Height * dDpiY * dZoom);
				Rectangle rObject = new Rectangle(nLeftPixels, nTopPixels, nWidthPixels, nHeightPixels);
				if(rObject.Contains(ptPageClient))
				{
					return DisplayObject;
				}
			}
			return null;
		}

		/// <summary>
		/// The page comes from the rectangle's top-left corner. Objects are collected in reverse
		/// draw order when their pixel box intersects the rectangle.
		/// </summary>
		private List<DisplayObject> GetDisplayObjectsInRectangle(PrintPreviewControl PrintPreviewControl, Rectangle rClient)
		{
			if(PrintPreviewControl == null)
				return null;
			List<DisplayObject> DisplayObjects = new List<DisplayObject>();

			Rectangle rGetPage;
			int nGetPage = GetPageAtPoint(PrintPreviewControl, new Point(rClient.Left, rClient.Top), out rGetPage);
			if(nGetPage < 0)
			{
				return null;
			}

			if(nGetPage >= RptReport.DisplayObjectPages.Count)
			{
				return null;
			}

			double dZoom = (double)rGetPage.Width / PrinterPageSize.Width;
			Point ptPageClientTopLeft = new Point(rClient.Left - rGetPage.Left, rClient.Top - rGetPage.Top);
			Point ptPageClientBottomRight = new Point(rClient.Left + rClient.Width - rGetPage.Left, rClient.Top + rClient.Height - rGetPage.Top);
			Rectangle rPageClient = new Rectangle(ptPageClientTopLeft.X, ptPageClientTopLeft.Y, ptPageClientBottomRight.X - ptPageClientTopLeft.X, ptPageClientBottomRight.Y - ptPageClientTopLeft.Y);
			List<DisplayObject> DisplayObjectsInPage = RptReport.DisplayObjectPages[nGetPage];
			for(int n = DisplayObjectsInPage.Count - 1; n >= 0; n--)
			{
				DisplayObject DisplayObject = DisplayObjectsInPage[n];
				RectangleF rObjectInches = DisplayObject.rObjectInches;
				rObjectInches.Offset(dXMarginTransform, dYMarginTransform);
				int nLeftPixels = (int)(rObjectInches.X * dDpiX * dZoom);
				int nTopPixels = (int)(rObjectInches.Y * dDpiY * dZoom);
				int nWidthPixels = (int)(rObjectInches.Width * dDpiX * dZoom);
				int nHeightPixels = (int)(rObjectInches.Height * dDpiY * dZoom);
				Rectangle rObject = new Rectangle(nLeftPixels, nTopPixels, nWidthPixels, nHeightPixels);
				if(rObject.IntersectsWith(rPageClient))
				{
					DisplayObjects.Add(DisplayObject);
				}
			}
			return DisplayObjects;
		}

		/// <summary>
		/// Only section marker objects that have a Section can be hit. Their area is the bar plus
		/// the section's height, extending upward for footers. The out position is relative to the
		/// section's content.
		/// </summary>
		private DisplayObject GetReportSectionAtPoint(PrintPreviewControl PrintPreviewControl, Point ptClient, out double dXPosInches, out double dYPosInches)
		{
			dXPosInches = 0;
			dYPosInches = 0;
			if(PrintPreviewControl == null) return null;
			Rectangle rGetPage;
			int nGetPage = GetPageAtPoint(PrintPreviewControl, ptClient, out rGetPage );
			if(nGetPage < 0)
			{
				return null;
			}

			if(nGetPage >= RptReport.DisplayObjectPages.Count)
			{
				return null;
			}
			
			double dZoom = (double)rGetPage.Width / PrinterPageSize.Width;
			Point ptPageClient = new Point(ptClient.X - rGetPage.Left, ptClient.Y - rGetPage.Top);
			PrintPreviewDialog PrintPreviewDialog1 = GetPrintPreviewDialog();
			List<DisplayObject> DisplayObjects = RptReport.DisplayObjectPages[nGetPage];
			// Select first section under the mouse in reverse order
			for(int n = DisplayObjects.Count -1; n >= 0; n--)
			{
				DisplayObject DisplayObject = DisplayObjects[n];
				if((rptdata.DisplayObject.DISPLAYTYPE.SECTIONHDR == DisplayObject.Type) ||
					(rptdata.DisplayObject.DISPLAYTYPE.SECTIONFTR == DisplayObject.Type) ||
					(rptdata.DisplayObject.DISPLAYTYPE.SECTIONDETAILTOP == DisplayObject.Type) ||
					(rptdata.DisplayObject.DISPLAYTYPE.SECTIONDETAILBOT == DisplayObject.Type))
				{
					if(DisplayObject.Section != null)
					{
						RectangleF rSectionInches = DisplayObject.rObjectInches;
						rSectionInches.Offset(dXMarginTransform, dYMarginTransform);
						int nLeftPixels = (int)(rSectionInches.X * dDpiX * dZoom);
						int nTopPixels = (int)(rSectionInches.Y * dDpiY * dZoom);
						int nWidthPixels = (int)(rSectionInches.Width * dDpiX * dZoom);
						int nHeightPixels = (int)((rSectionInches.Height + DisplayObject.Section.dHeightInches) * dDpiY * dZoom);
						if(rptdata.DisplayObject.DISPLAYTYPE.SECTIONFTR == DisplayObject.Type)
						{
							nTopPixels -= (int)(DisplayObject.Section.dHeightInches * dDpiY * dZoom);
						}
						Rectangle rSection = new Rectangle(nLeftPixels, nTopPixels, nWidthPixels, nHeightPixels);
						if(rSection.Contains(ptPageClient))
						{
							PointToInches(PrintPreviewDialog1.PrintPreviewControl, ptClient, out dXPosInches, out dYPosInches);
							// For a header, the bar height is removed too, so 0 is just below the
							// bar. For example, a bar at 1.0 inch, 0.1 high, with the pointer at
							// 1.5 gives 0.4.
							dYPosInches -= DisplayObject.dYPosInches;
							if(DisplayObject.Section.IsHeader())
							{
								dYPosInches -= DisplayObject.dHeightInches;
							}
							// Footer content lies above its bar, so adding the section height
							// makes the position count from the content's top.
							if(DisplayObject.Section.IsFooter())
							{
								dYPosInches += DisplayObject.Section.dHeightInches;
							}
							return DisplayObject;
						}
					}
				}
			}
			return null;
		}
		
		/// <summary>
		/// The inverse of the hit-test mapping: pixels divided by DPI and zoom, minus the margins.
		/// A point off every page yields (0,0).
		/// </summary>
		private void PointToInches(PrintPreviewControl PrintPreviewControl, Point ptClient, out double dXInches, out double dYInches)
		{
			dXInches = 0;
			dYInches = 0;
			Rectangle rGetPage;

			int nGetPage = GetPageAtPoint(PrintPreviewControl, ptClient, out rGetPage );
			if(nGetPage < 0)
			{
				return;
			}

			if(nGetPage >= RptReport.DisplayObjectPages.Count)
			{
				return;
			}

			double dZoom = (double)rGetPage.Width / PrinterPageSize.Width;
			Point ptPageClient = new Point(ptClient.X - rGetPage.Left, ptClient.Y - rGetPage.Top);
			dXInches = (double)ptPageClient.X / dDpiX / dZoom;
			dYInches = (double)ptPageClient.Y / dDpiY / dZoom;

			dXInches -= dXMarginTransform;
			dYInches -= dYMarginTransform;
		}

		/// <summary>
		/// Ignores the control and uses zoom 1, so the result is a pixel distance at the current
		/// DPI fields. For example, 2 inches at 96 DPI gives 192.
		/// </summary>
		private void InchesToClient(PrintPreviewControl PrintPreviewControl, double dXInches, double dYInches, out Point ptClient)
		{
			double dZoom = 1;
			int nLeftPixels = (int)(dXInches * dDpiX * dZoom);
			int nTopPixels = (int)(dYInches * dDpiY * dZoom);
			ptClient = new Point(nLeftPixels, nTopPixels);
		}

		/// <summary>
		/// Converts the two corners separately and builds the rectangle from them.
		/// </summary>
		private void InchesToClient(PrintPreviewControl PrintPreviewControl, RectangleF rInches, out Rectangle rClient)
		{
			Point ptPages;
			InchesToClient(PrintPreviewControl, (double)rInches.Left, (double)rInches.Top, out ptPages);
			Point ptSize;
			InchesToClient(PrintPreviewControl, (double)rInches.Right, (double)rInches.Bottom, out ptSize);
			rClient = new Rectangle(ptPages.X, ptPages.Y, ptSize.X - ptPages.X, ptSize.Y - ptPages.Y);
		}

		/// <summary>
		/// Each corner is mapped on its own page; a corner off every page maps to (0,0).
		/// </summary>
		private RectangleF ClientRectangleToInches(PrintPreviewControl PrintPreviewControl, Rectangle rClient)
		{
			double dLeftInches = 0;
			double dTopInches = 0;
			double dRightInches = 0;
			double dBottomInches = 0;
			PointToInches(PrintPreviewControl, new Point(rClient.Left, rClient.Top), out dLeftInches, out dTopInches);
			PointToInches(PrintPreviewControl, new Point(rClient.Left + rClient.Width, rClient.Top + rClient.Height), out dRightInches, out dBottomInches);
			return new RectangleF((float)dLeftInches, (float)dTopInches, (float)(dRightInches - dLeftInches), (float)(dBottomInches - dTopInches));
		}

		/// <summary>
		/// Always measures against the first page's rectangle and zoom, whatever page the point
		/// lies on.
		/// </summary>
		private void PointToInchesOnFirstPage(PrintPreviewControl PrintPreviewControl, Point ptClient, out double dXInches, out double dYInches)
		{
			dXInches = 0;
			dYInches = 0;
			double dZoom = 1;
			Rectangle rPageOne;
			int nPageOne = GetFirstPageRect(PrintPreviewControl, out rPageOne);
			if(nPageOne >= 0)
			{
				dZoom = (double)rPageOne.Width / PrinterPageSize.Width;
			}
			Point ptPageOneClient = new Point(ptClient.X - rPageOne.Left, ptClient.Y - rPageOne.Top);
			dXInches = (double)ptPageOneClient.X / dDpiX / dZoom;
			dYInches = (double)ptPageOneClient.Y / dDpiY / dZoom;
			dXInches -= dXMarginTransform;
			dYInches -= dYMarginTransform;
		}

		/// <summary>
		/// Like PointToInchesOnFirstPage, but without the page origin and margin shift, because the
		/// input is a size and not a position. Without any rendered page the zoom stays 1.
		/// </summary>
		private void SizeToInchesOnFirstPage(PrintPreviewControl PrintPreviewControl, Point ptClient, out double dXInches, out double dYInches)
		{
			dXInches = 0;
			dYInches = 0;
			double dZoom = 1;
			Rectangle rPageOne;
			int nPageOne = GetFirstPageRect(PrintPreviewControl, out rPageOne);
			if(nPageOne >= 0)
			{
				dZoom = (double)rPageOne.Width / PrinterPageSize.Width;
			}
			dXInches = (double)ptClient.X / dDpiX / dZoom;
			dYInches = (double)ptClient.Y / dDpiY / dZoom;
		}

		/// <summary>
		/// Clears the selection, then selects the first object whose Guid matches without regard to
		/// case.
		/// </summary>
		public override void SelectRecordById(string sGuid)
		{
			if(string.IsNullOrEmpty(sGuid)) return;
			UnselectAllDisplayObjects();
			int nNumPages = RptReport.DisplayObjectPages.Count;
			for(int nPage = 0; nPage < nNumPages; nPage++)
			{
				List<DisplayObject> DisplayObjects = RptReport.DisplayObjectPages[nPage];
				for(int n = 0; n < DisplayObjects.Count; n++)
				{
					DisplayObject DisplayObject = DisplayObjects[n];
					if(DisplayObject != null && string.Compare(DisplayObject.sGuid, sGuid, true) == 0)
					{
						DisplayObject.bSelected = true;
						return;
					}
				}
			}
		}

		/// <summary>
		/// Walks every page's objects, so DisplayObjectPages must exist.
		/// </summary>
		private void UnselectAllDisplayObjects()
		{
			int nNumPages = RptReport.DisplayObjectPages.Count;
			for(int nPage = 0; nPage < nNumPages; nPage++)
			{
				List<DisplayObject> DisplayObjects = RptReport.DisplayObjectPages[nPage];
				for(int n = 0; n < DisplayObjects.Count; n++)
				{
					DisplayObject DisplayObject = DisplayObjects[n];
					DisplayObject.bSelected = false;
				}
			}
		}

		/// <summary>
		/// Returns the first selected object in page and list order.
		/// </summary>
		public override object GetSelectedObject()
		{
			int nNumPages = RptReport.DisplayObjectPages.Count;
			for(int nPage = 0; nPage < nNumPages; nPage++)
			{
				List<DisplayObject> DisplayObjects = RptReport.DisplayObjectPages[nPage];
				for(int n = 0; n < DisplayObjects.Count; n++)
				{
					DisplayObject DisplayObject = DisplayObjects[n];
					if(DisplayObject.bSelected)
					{
						return DisplayObject;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// All selected objects in page and list order, as plain objects for the base class.
		/// </summary>
		public override List<object> GetSelectedObjects()
		{
			List<object> SelectedObjects = new List<object>();
			int nNumPages = RptReport.DisplayObjectPages.Count;
			for(int nPage = 0; nPage < nNumPages; nPage++)
			{
				List<DisplayObject> DisplayObjects = RptReport.DisplayObjectPages[nPage];
				for(int n = 0; n < DisplayObjects.Count; n++)
				{
					DisplayObject DisplayObject = DisplayObjects[n];
					if(DisplayObject.bSelected)
					{
						SelectedObjects.Add(DisplayObject);
					}
				}
			}
			return SelectedObjects;
		}

		/// <summary>
		/// Same walk, typed for this view's own callers.
		/// </summary>
		public List<DisplayObject> GetSelectedRptDisplayObjects()
		{
			List<DisplayObject> SelectedObjects = new List<DisplayObject>();
			int nNumPages = RptReport.DisplayObjectPages.Count;
			for(int nPage = 0; nPage < nNumPages; nPage++)
			{
				List<DisplayObject> DisplayObjects = RptReport.DisplayObjectPages[nPage];
				for(int n = 0; n < DisplayObjects.Count; n++)
				{
					DisplayObject DisplayObject = DisplayObjects[n];
					if(DisplayObject.bSelected)
					{
						SelectedObjects.Add(DisplayObject);
					}
				}
			}
			return SelectedObjects;
		}

		/// <summary>
		/// Guids of the selection, which DoWork saves so the selection can be restored after a
		/// rebuild.
		/// </summary>
		public override List<string> GetSelectedIds()
		{
			List<string> Ids = new List<string>();
			int nNumPages = RptReport.DisplayObjectPages.Count;
			for(int nPage = 0; nPage < nNumPages; nPage++)
			{
				List<DisplayObject> DisplayObjects = RptReport.DisplayObjectPages[nPage];
				for(int n = 0; n < DisplayObjects.Count; n++)
				{
					DisplayObject DisplayObject = DisplayObjects[n];
					if(DisplayObject.bSelected)
					{
						Ids.Add(DisplayObject.sGuid);
					}
				}
			}
			return Ids;
		}

		/// <summary>
		/// Applies the saved Guids once and then clears them, so the selection carries across the
		/// rebuild by Guid rather than by object reference.
		/// </summary>
		public override void ReselectObjectsAfterRebuild()
		{
			base.ReselectObjectsAfterRebuild();

            if (SelectGuidsAfterRebuild != null && SelectGuidsAfterRebuild.Count > 0)
            {
                SelectGuids(SelectGuidsAfterRebuild);
                SelectGuidsAfterRebuild = null;
                Refresh();
                CheckFireSelectedObjectChanged();
            }
        }

        /// <summary>
        /// Case-insensitive Guid search; returns the first match or null.
        /// </summary>
        public DisplayObject FindObjectById(string sGuid)
		{
			int nNumPages = RptReport.DisplayObjectPages.Count;
			for(int nPage = 0; nPage < nNumPages; nPage++)
			{
				List<DisplayObject> DisplayObjects = RptReport.DisplayObjectPages[nPage];
				for(int n = 0; n < DisplayObjects.Count; n++)
				{
					DisplayObject DisplayObject = DisplayObjects[n];
					if(string.Compare(sGuid, DisplayObject.sGuid, true) == 0)
					{
						return DisplayObject;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Adds to the current selection; Guids not found are ignored.
		/// </summary>
		public override void SelectGuids(List<string> Ids)
		{
			foreach(string sId in Ids)
			{
				DisplayObject DisplayObject = FindObjectById(sId);
				if(DisplayObject != null)
				{
					DisplayObject.bSelected = true;
				}
			}
		}

		/// <summary>
		/// Fires only for a non-null first selected object that differs from the last one reported,
		/// so clearing the selection never fires.
		/// </summary>
		public void CheckFireSelectedObjectChanged()
		{
			DisplayObject SelectedObject = GetSelectedObject() as DisplayObject;
			if(SelectedObject != null && SelectedObject != SelectedDisplayObject)
			{
				SelectedDisplayObject = SelectedObject;
				FireSelectedObjectChanged(new SelectedObjectChangedEventArgs(SelectedObject, SelectedObject.sGuid, SelectedObject.sText));
			}
		}

		public override List<TreeListItem> GetFilterTreeItems(int nShowActive)
		{
			return base.GetFilterTreeItems(nShowActive);
		}

		/// <summary>
		/// Runs on the worker thread. An exception is kept in sBuildError for the completed handler
		/// instead of being rethrown.
		/// </summary>
		private void RebuildBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
                SelectGuidsAfterRebuild = GetSelectedIds();
                if (RptReport.bIsLoaded)
				{
					RebuildReportWithoutReload();
				}
				else
				{
					LoadAndRebuildReport();
				}
			}
			catch(Exception oError)
			{
				sBuildError = "Report build error:\r\n\r\n" + oError.Message + "\r\n\r\n" + oError.StackTrace;
			}
		}

		private void RebuildBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
		}

		/// <summary>
		/// Runs on the UI thread. bRebuilding is cleared first so a later Rebuild can start even if
		/// the rest fails. The print document is set up before the preview refresh so the preview
		/// prints with the new margins.
		/// </summary>
		private void RebuildBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			bRebuilding = false;
			try
			{
				if(bFormClosing)
				{
					return;
				}

				// On a build error the preview is not refreshed, but the tabs are still made
				// visible.
				if(!string.IsNullOrEmpty(sBuildError))
				{
					MessageBox.Show("Report display build:\r\n\r\n" + sBuildError);
					tabControl1.Visible = true;
					return;
				}

				SetupPrintDocument();

				RefreshPrintPreview();

				RebuildReportDesignTools();
				UpdateFilterLabels();
				ReselectObjectsAfterRebuild();
			}
			catch(Exception oError)
			{
				MessageBox.Show("Report print preview error:\r\n\r\n" + oError.Message + "\r\n\r\n" + oError.StackTrace);
			}
			// Reached on success and after a caught error; skipped only while closing or after a
			// build error, which shows the tabs itself.
			tabControl1.Visible = true;
		}

		/// <summary>
		/// Points the main form's design tools at this view and rebuilds them 100 ms later.
		/// </summary>
		private void RebuildReportDesignTools()
		{
			if(Form1.FormReportDesignTools != null)
			{
				Form1.FormReportDesignTools.FormReportView = this;
				Form1.FormReportDesignTools.RebuildOnTimer(true, 100);
			}
		}

		private void PreviewTabPrintPreview_GiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
		}

		private void DesignTabPrintPreview_GiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
		}

		/// <summary>
		/// Accepting every drag lets the drop reach the handler that shows the hint to use the
		/// Design tab.
		/// </summary>
		private void PreviewTabPrintPreview_DragOver(object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.Copy;
		}

		/// <summary>
		/// Tree items copy and lists of display objects move; any other data also shows Copy.
		/// </summary>
		private void DesignTabPrintPreview_DragOver(object sender, DragEventArgs e)
		{
			if(e == null || e.Data == null) return;
			e.Effect = DragDropEffects.Copy;
			TreeListItem ReportTreeItem = e.Data.GetData(typeof(TreeListItem)) as TreeListItem;
			if(ReportTreeItem != null)
			{
				e.Effect = DragDropEffects.Copy;
				return;
			}
			List<rptdata.DisplayObject> DisplayObjects = e.Data.GetData(typeof(List<rptdata.DisplayObject>)) as List<rptdata.DisplayObject>;
			if(DisplayObjects != null)
			{
				e.Effect = DragDropEffects.Move;
				return;
			}
		}

		private void PreviewTabPrintPreview_DragDrop(object sender, DragEventArgs e)
		{
			StToaster.ShowInfo("", "Click the Design tab to drag and drop report objects");
		}

		/// <summary>
		/// Drag/drop a report element onto the page
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DesignTabPrintPreview_DragDrop(object sender, DragEventArgs e)
		{
			// e.X and e.Y are screen coordinates, so they are converted to the preview control's
			// client coordinates before any hit testing.
			PrintPreviewDialog PrintPreviewDialog1 = GetPrintPreviewDialog();
			Point ptDroppedClient = new Point(e.X, e.Y);
			Point ptDropClient = PrintPreviewDialog1.PrintPreviewControl.PointToClient(ptDroppedClient);
			TreeListItem ReportTreeItem = e.Data.GetData(typeof(TreeListItem)) as TreeListItem;
			if(ReportTreeItem != null)
			{
				DragDropTreeListItem(ReportTreeItem, ptDropClient);
				return;
			}
			List<DisplayObject> DisplayObjects = e.Data.GetData(typeof(List<DisplayObject>)) as List<DisplayObject>;
			if(DisplayObjects != null)
			{
				DragDropDisplayObjects(DisplayObjects, ptDropClient);
				return;
			}
		}

		/// <summary>
		/// Adds a dragged report object or section where it is dropped. The drop must land on a
		/// section, and the position inside that section is snapped to the grid.
		/// </summary>
		private void DragDropTreeListItem(TreeListItem TreeListItem, Point ptDropClient)
		{
			if(TreeListItem == null) return;
			object oValue = TreeListItem.Value;
			rptdata.RptObject RptObject = oValue as rptdata.RptObject;
			bool bIsReportObject = RptObject != null;
			if(bIsReportObject)
			{
				RptObject.GetDesignText();
			}
			rptdata.RptSection RptSection = oValue as rptdata.RptSection;
			bool bIsReportSection = RptSection != null;
			if(bIsReportSection)
			{
				RptSection.GetDesignIDText();
			}

			double dObjectXPosInches = 0;
			double dObjectYPosInches = 0;
			PrintPreviewDialog PrintPreviewDialog1 = GetPrintPreviewDialog();
			DisplayObject OntoSectionObject = GetReportSectionAtPoint(PrintPreviewDialog1.PrintPreviewControl, ptDropClient, out dObjectXPosInches, out dObjectYPosInches);

			dObjectXPosInches = cysafen.Globals.RoundToNearest(dObjectXPosInches, dSnapGridInterval, 0.5);
			dObjectYPosInches = cysafen.Globals.RoundToNearest(dObjectYPosInches, dSnapGridInterval, 0.5);
			if(OntoSectionObject != null)
			{
				OntoSectionObject.Section.GetDesignIDText();
			}
			if(OntoSectionObject == null)
			{
				StToaster.ShowWarning("", "Oops! Items must be dropped onto a report section");
				return;
			}

			if(bIsReportObject)
			{
				DropObjectOntoSection(RptObject, OntoSectionObject, dObjectXPosInches, dObjectYPosInches);
			}
			else if(bIsReportSection)
			{
				DropSectionOntoSection(RptSection, OntoSectionObject, dObjectXPosInches, dObjectYPosInches);
			}
		}

		/// <summary>
		/// Moves every dragged object by the distance between the mouse-down point and the drop
		/// point, both in page inches, snapped to the grid. For example, a press at 1.0 and a drop
		/// at 1.37 is a 0.37-inch move before snapping.
		/// </summary>
		private void DragDropDisplayObjects(List<DisplayObject> DisplayObjects, Point ptDropClient)
		{
			if(DisplayObjects == null || DisplayObjects.Count == 0) return;
			PrintPreviewDialog PrintPreviewDialog1 = GetPrintPreviewDialog();

			// current drop location
			double dDropLocationX = 0;
			double dDropLocationY = 0;
			PointToInches(PrintPreviewDialog1.PrintPreviewControl, ptDropClient, out dDropLocationX, out dDropLocationY);

			// move by the distance from the mouse down location
			double dBeginDragX = 0;
			double dBeginDragY = 0;
			PointToInches(PrintPreviewDialog1.PrintPreviewControl, ptLastClientMouseDown, out dBeginDragX, out dBeginDragY);
			double dDistanceDeltaX = dDropLocationX - dBeginDragX;
			double dDistanceDeltaY = dDropLocationY - dBeginDragY;
			dDistanceDeltaX = cysafen.Globals.RoundToNearest(dDistanceDeltaX, dSnapGridInterval, 0.5);
			dDistanceDeltaY = cysafen.Globals.RoundToNearest(dDistanceDeltaY, dSnapGridInterval, 0.5);
			foreach(DisplayObject DisplayObject in DisplayObjects)
			{
				DisplayObject.SetXPosInches(DisplayObject.GetXPos() + dDistanceDeltaX);
				DisplayObject.SetYPosInches(DisplayObject.GetYPos() + dDistanceDeltaY);
			}
            RebuildOnTimer(true, 100);
        }

		/// <summary>
		/// The vertical position is kept at or below the section's top edge only down to 0; X is
		/// used as given. The section's height is reset and a rebuild scheduled.
		/// </summary>
		private void DropObjectOntoSection(RptObject DroppedRptObject, DisplayObject OntoSectionObject, double dObjectXPosInches, double dObjectYPosInches)
		{
			if(DroppedRptObject == null) return;
			if(OntoSectionObject == null) return;
			if(OntoSectionObject.Section == null) return;
			if(OntoSectionObject.Report == null) return;

			dObjectYPosInches = Math.Max(dObjectYPosInches, 0);

			OntoSectionObject.Report.AddNewObject(DroppedRptObject, OntoSectionObject.Section, dObjectXPosInches, dObjectYPosInches);
			OntoSectionObject.Section.ResetMaxHeightInches();
            RebuildOnTimer(true, 100);
        }

		/// <summary>
		/// Adds the dropped section relative to the target and schedules a rebuild.
		/// </summary>
		private void DropSectionOntoSection(RptSection DroppedRptSection, DisplayObject OntoSectionObject, double dObjectXPosInches, double dObjectYPosInches)
		{
			if(DroppedRptSection == null) return;
			if(OntoSectionObject == null) return;
			if(OntoSectionObject.Section == null) return;
			if(OntoSectionObject.Report == null) return;

			string sError = "";
			OntoSectionObject.Report.AddNewSection(DroppedRptSection, OntoSectionObject.Section, dObjectXPosInches, dObjectYPosInches,
				out RptSection AddedRptSection, out RptSection RptSectionReportHeaderFooterGroup, out sError);
			RebuildOnTimer(true, 100);
		}

		/// <summary>
		/// Comma-separated display names; an empty or null list gives an empty string.
		/// </summary>
		public string GetObjectNames(List<DisplayObject> Objects)
		{
			if(Objects == null) return "";
			string sNames = "";
			foreach(DisplayObject oDisplayObject in Objects)
			{
				if(!string.IsNullOrEmpty(sNames)) sNames += ", ";
				sNames += oDisplayObject.GetDisplayName();
			}
			return sNames;
		}

		/// <summary>
		/// Deletes the selected objects after confirmation; with nothing selected, the base delete
		/// behavior runs.
		/// </summary>
		public override void ProcessDeleteButtonClick()
		{
			List<DisplayObject> Objects = GetSelectedRptDisplayObjects();
			if(Objects != null && Objects.Count > 0)
			{
				string sNames = GetObjectNames(Objects);
				DialogResult drDeleteObjects = MessageBox.Show(
						$"Are you sure you want to delete?\r\n    {sNames}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?",
						"Delete", MessageBoxButtons.YesNo);
				if(drDeleteObjects == DialogResult.Yes)
				{
					RptReport.DeleteDisplayObjects(Objects);
                    RebuildOnTimer(true, 100);
                }
			}
			else
			{
				base.ProcessDeleteButtonClick();
			}
		}

		/// <summary>
		/// Exports from a separate report loaded from the same pathname with the current display
		/// options, leaving the displayed report untouched. The exported file is opened with its
		/// associated program when it exists.
		/// </summary>
		public override void Export(string sExportPathname, string sFilterType)
		{
			string sError = "";
			RptReport oRptReportToExport = new RptReport(Program.GlobalVars);
			oRptReportToExport.sPathname = RptReport.sPathname;
			oRptReportToExport.sSQLConnect = Program.GlobalVars.sSQLConnect;
			if(DisplayOptions is ReportDisplayOptions)
			{
				oRptReportToExport.ReportDisplayOptions = DisplayOptions as ReportDisplayOptions;
			}
			if(!oRptReportToExport.LoadFromFileOrRecord(oRptReportToExport.sPathname, ref sError))
			{
				MessageBox.Show(sError);
				return;
			}
			oRptReportToExport.Export(sExportPathname, out sError);
			if(!string.IsNullOrEmpty(sError))
			{
				MessageBox.Show(sError);
			}
			if(System.IO.File.Exists(sExportPathname))
			{
				System.Diagnostics.Process.Start(sExportPathname);
			}
		}

		/// <summary>
		/// Uses the title, or "Report", plus the short date. Every invalid file or path character,
		/// such as a date's '/', becomes '-', then the extension is set.
		/// </summary>
		public override string GetDefaultExportFilename(string sInitialExt)
		{
			string sReportTitle = "Report";
			if(!string.IsNullOrEmpty(RptReport.sTitle))
			{
				sReportTitle = RptReport.sTitle;
			}
			string sDate = DateTime.Now.ToShortDateString();
			string sExportFilename = sReportTitle + " " + sDate;
			string sBadChars = new string(System.IO.Path.GetInvalidFileNameChars()) + new string(System.IO.Path.GetInvalidPathChars());
			for(int n = 0; n < sBadChars.Length; n++)
			{
				char cBad = sBadChars[n];
				sExportFilename = sExportFilename.Replace(cBad.ToString(), "-");
			}
			sExportFilename = System.IO.Path.ChangeExtension(sExportFilename, sInitialExt);
			return sExportFilename;
		}

		#region Windows Designer
		/// <summary>
		/// Disposes designer components, then the base form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Design is added first, so the designer's SelectedIndex 0 opens on Design until Load
		/// switches to Preview.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormReportView));
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.DesignTabPage = new System.Windows.Forms.TabPage();
			this.DesignTabPrintPreviewPanel = new System.Windows.Forms.Panel();
			this.PreviewTabPage = new System.Windows.Forms.TabPage();
			this.PreviewTabPrintPreviewPanel = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.GridDataTable)).BeginInit();
			this.tabControl1.SuspendLayout();
			this.DesignTabPage.SuspendLayout();
			this.PreviewTabPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// RefreshButton
			// 
			this.RefreshButton.FlatAppearance.BorderSize = 0;
			// 
			// OptionsMenuButton
			// 
			this.OptionsMenuButton.FlatAppearance.BorderSize = 0;
			this.OptionsMenuButton.Click += this.OptionsMenuButton_Click;
			// 
			// NewContentButton
			// 
			this.NewContentButton.FlatAppearance.BorderSize = 0;
			// 
			// DeleteContentButton
			// 
			this.DeleteContentButton.FlatAppearance.BorderSize = 0;
			// 
			// filterStatusUserControl1
			// 
			this.filterStatusUserControl1.Size = new System.Drawing.Size(151, 30);
			// 
			// tabControl1
			// 
			this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl1.Controls.Add(this.DesignTabPage);
			this.tabControl1.Controls.Add(this.PreviewTabPage);
			this.tabControl1.Location = new System.Drawing.Point(6, 44);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(1023, 528);
			this.tabControl1.TabIndex = 19;
			// 
			// DesignTabPage
			// 
			this.DesignTabPage.Controls.Add(this.DesignTabPrintPreviewPanel);
			this.DesignTabPage.Location = new System.Drawing.Point(4, 22);
			this.DesignTabPage.Name = "DesignTabPage";
			this.DesignTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.DesignTabPage.Size = new System.Drawing.Size(1015, 502);
			this.DesignTabPage.TabIndex = 0;
			this.DesignTabPage.Text = "Design";
			this.DesignTabPage.UseVisualStyleBackColor = true;
			// 
			// DesignTabPrintPreviewPanel
			// 
			this.DesignTabPrintPreviewPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.DesignTabPrintPreviewPanel.Location = new System.Drawing.Point(3, 3);
			this.DesignTabPrintPreviewPanel.Name = "DesignTabPrintPreviewPanel";
			this.DesignTabPrintPreviewPanel.Size = new System.Drawing.Size(1009, 496);
			this.DesignTabPrintPreviewPanel.TabIndex = 0;
			// 
			// PreviewTabPage
			// 
			this.PreviewTabPage.Controls.Add(this.PreviewTabPrintPreviewPanel);
			this.PreviewTabPage.Location = new System.Drawing.Point(4, 22);
			this.PreviewTabPage.Name = "PreviewTabPage";
			this.PreviewTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.PreviewTabPage.Size = new System.Drawing.Size(1015, 502);
			this.PreviewTabPage.TabIndex = 1;
			this.PreviewTabPage.Text = "Preview";
			this.PreviewTabPage.UseVisualStyleBackColor = true;
			// 
			// PreviewTabPrintPreviewPanel
			// 
			this.PreviewTabPrintPreviewPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PreviewTabPrintPreviewPanel.Location = new System.Drawing.Point(3, 3);
			this.PreviewTabPrintPreviewPanel.Name = "PreviewTabPrintPreviewPanel";
			this.PreviewTabPrintPreviewPanel.Size = new System.Drawing.Size(1009, 496);
			this.PreviewTabPrintPreviewPanel.TabIndex = 0;
			// 
			// FormReportView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.ClientSize = new System.Drawing.Size(1033, 584);
			this.Controls.Add(this.tabControl1);
			this.Name = "FormReportView";
			this.Text = "Report";
			this.FormClosing += this.FormReportView_FormClosing;
			this.Load += this.FormReportView_Load;
			this.Shown += this.FormReportView_Shown;
			this.Controls.SetChildIndex(this.OptionsMenuButton, 0);
			this.Controls.SetChildIndex(this.NewContentButton, 0);
			this.Controls.SetChildIndex(this.DeleteContentButton, 0);
			this.Controls.SetChildIndex(this.filterStatusUserControl1, 0);
			this.Controls.SetChildIndex(this.RefreshButton, 0);
			this.Controls.SetChildIndex(this.tabControl1, 0);
			((System.ComponentModel.ISupportInitialize)(this.GridDataTable)).EndInit();
			this.tabControl1.ResumeLayout(false);
			this.DesignTabPage.ResumeLayout(false);
			this.PreviewTabPage.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region Windows Designer
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage DesignTabPage;
		private System.Windows.Forms.TabPage PreviewTabPage;
		private System.Windows.Forms.Panel PreviewTabPrintPreviewPanel;
		private System.Windows.Forms.Panel DesignTabPrintPreviewPanel;
		#endregion
	}
}
