using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace st
{
	/// <summary>
	/// Prints a control (calendar, chart...) as its picture, fitted to one page under a title and
	/// subtitle, with a footer; set up like the grid printer.
	/// </summary>
	public class PrintWindowsControl
	{
		public PrintDocument printDocument = new PrintDocument();
		public string Title = "";
		public string SubTitle = "";
		public Font SubTitleFont = new Font("Tahoma", 9);
		public StringFormatFlags SubTitleFormatFlags = StringFormatFlags.LineLimit;
		public bool PageNumbers = true;
		public bool PageNumberInHeader = false;
		public bool PorportionalColumns = true;
		public StringAlignment HeaderCellAlignment = StringAlignment.Near;
		public string Footer = "";
		public Font FooterFont = new Font("Tahoma", 8);
		public float FooterSpacing = 0;

		Bitmap picture;

		public PrintWindowsControl()
		{
			printDocument.PrintPage += PrintPage;
		}

		public DialogResult DisplayPrintDialog()
		{
			using (PrintDialog dlg = new PrintDialog())
			{
				dlg.Document = printDocument;
				dlg.UseEXDialog = true;
				return dlg.ShowDialog();
			}
		}

		public void PrintNoDisplay(Control ctrl)
		{
			TakePicture(ctrl);
			printDocument.DocumentName = Title;
			printDocument.Print();
		}

		public void PrintPreviewNoDisplay(Control ctrl)
		{
			TakePicture(ctrl);
			printDocument.DocumentName = Title;
			using (PrintPreviewDialog dlg = new PrintPreviewDialog())
			{
				dlg.Document = printDocument;
				dlg.ShowDialog();
			}
		}

		void TakePicture(Control ctrl)
		{
			picture = new Bitmap(Math.Max(1, ctrl.Width), Math.Max(1, ctrl.Height));
			ctrl.DrawToBitmap(picture, new Rectangle(0, 0, picture.Width, picture.Height));
		}

		void PrintPage(object sender, PrintPageEventArgs e)
		{
			Graphics g = e.Graphics;
			RectangleF area = e.MarginBounds;
			float y = area.Top;
			using (Font titleFont = new Font("Tahoma", 14, FontStyle.Bold))
			{
				if (!string.IsNullOrEmpty(Title))
				{
					g.DrawString(Title, titleFont, Brushes.Black, area.Left, y);
					y += titleFont.GetHeight(g);
				}
			}
			if (!string.IsNullOrEmpty(SubTitle))
			{
				StringFormat fmt = new StringFormat(SubTitleFormatFlags);
				SizeF size = g.MeasureString(SubTitle, SubTitleFont, (int)area.Width, fmt);
				g.DrawString(SubTitle, SubTitleFont, Brushes.Black, new RectangleF(area.Left, y, area.Width, size.Height), fmt);
				y += size.Height + 4;
			}
			float footerY = area.Bottom - FooterFont.GetHeight(g);
			float room = footerY - FooterSpacing / 10f - y;
			if (picture != null && room > 0)
			{
				// fitted to the space left, keeping its proportions
				float scale = Math.Min(area.Width / picture.Width, room / picture.Height);
				g.DrawImage(picture, area.Left, y, picture.Width * scale, picture.Height * scale);
			}
			if (!string.IsNullOrEmpty(Footer))
				g.DrawString(Footer, FooterFont, Brushes.Black, area.Left, footerY);
			if (PageNumbers)
				g.DrawString("Page 1", FooterFont, Brushes.Black, area.Right - g.MeasureString("Page 1", FooterFont).Width, PageNumberInHeader ? area.Top - FooterFont.GetHeight(g) : footerY);
			e.HasMorePages = false;
		}
	}
}
