// Stand-in for DGVPrinter (DataGridView printing library, not served): the grid printer st.exe's
// grid and resource views call. It prints the grid's visible columns and rows through a
// PrintDocument: title, subtitle, column headers, rows page by page, footer and page numbers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

public class DataGridViewPrinter
{
	public PrintDocument printDocument = new PrintDocument();
	public string Title = "";
	public string SubTitle = "";
	public Font TitleFont = new Font("Tahoma", 14, FontStyle.Bold);
	public Font SubTitleFont = new Font("Tahoma", 10);
	public StringFormatFlags SubTitleFormatFlags = StringFormatFlags.LineLimit;
	public bool PageNumbers = true;
	public bool PageNumberInHeader = false;
	public bool PorportionalColumns = false;
	public StringAlignment HeaderCellAlignment = StringAlignment.Near;
	public string Footer = "";
	public Font FooterFont = new Font("Tahoma", 8);
	public float FooterSpacing = 0;

	DataGridView grid;
	int nextRow;
	int pageNumber;

	public DataGridViewPrinter()
	{
		printDocument.BeginPrint += (s, e) => { nextRow = 0; pageNumber = 0; };
		printDocument.PrintPage += PrintPage;
	}

	/// <summary>Shows the print dialog on printDocument; OK keeps the chosen printer and pages.</summary>
	public DialogResult DisplayPrintDialog()
	{
		using (PrintDialog dlg = new PrintDialog())
		{
			dlg.Document = printDocument;
			dlg.UseEXDialog = true;
			return dlg.ShowDialog();
		}
	}

	public void PrintNoDisplay(DataGridView dgv)
	{
		grid = dgv;
		printDocument.DocumentName = Title;
		printDocument.Print();
	}

	public void PrintPreviewNoDisplay(DataGridView dgv)
	{
		grid = dgv;
		printDocument.DocumentName = Title;
		using (PrintPreviewDialog dlg = new PrintPreviewDialog())
		{
			dlg.Document = printDocument;
			dlg.ShowDialog();
		}
	}

	void PrintPage(object sender, PrintPageEventArgs e)
	{
		pageNumber++;
		Graphics g = e.Graphics;
		RectangleF area = e.MarginBounds;
		float y = area.Top;

		// title and subtitle on the first page
		if (pageNumber == 1)
		{
			if (!string.IsNullOrEmpty(Title))
			{
				SizeF size = g.MeasureString(Title, TitleFont, (int)area.Width);
				g.DrawString(Title, TitleFont, Brushes.Black, new RectangleF(area.Left, y, area.Width, size.Height));
				y += size.Height;
			}
			if (!string.IsNullOrEmpty(SubTitle))
			{
				StringFormat fmt = new StringFormat(SubTitleFormatFlags);
				SizeF size = g.MeasureString(SubTitle, SubTitleFont, (int)area.Width, fmt);
				g.DrawString(SubTitle, SubTitleFont, Brushes.Black, new RectangleF(area.Left, y, area.Width, size.Height), fmt);
				y += size.Height + 4;
			}
		}
		if (PageNumbers && PageNumberInHeader)
		{
			string sPage = "Page " + pageNumber;
			g.DrawString(sPage, FooterFont, Brushes.Black, area.Right - g.MeasureString(sPage, FooterFont).Width, area.Top - FooterFont.GetHeight(g) - 2);
		}

		// the footer area is kept free at the bottom
		float footerHeight = FooterFont.GetHeight(g) + FooterSpacing / 10f;
		float bottom = area.Bottom - footerHeight;

		List<DataGridViewColumn> columns = new List<DataGridViewColumn>();
		float totalWidth = 0;
		if (grid != null)
			foreach (DataGridViewColumn col in grid.Columns)
				if (col.Visible)
				{
					columns.Add(col);
					totalWidth += col.Width;
				}
		columns.Sort((a, b) => a.DisplayIndex.CompareTo(b.DisplayIndex));
		// When the visible columns are wider than the page, all of them are shrunk to fit on one
		// page, whereas DGVPrinter carries the columns that do not fit onto further pages.
		float scale = (PorportionalColumns || totalWidth > area.Width) && totalWidth > 0 ? area.Width / totalWidth : 1f;

		if (grid != null && columns.Count > 0)
		{
			Font headerFont = grid.ColumnHeadersDefaultCellStyle.Font ?? grid.Font;
			Font cellFont = grid.DefaultCellStyle.Font ?? grid.Font;
			float headerHeight = headerFont.GetHeight(g) + 6;
			StringFormat headerFmt = new StringFormat { Alignment = HeaderCellAlignment, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap };
			StringFormat cellFmt = new StringFormat { LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap };

			float x = area.Left;
			foreach (DataGridViewColumn col in columns)
			{
				RectangleF rc = new RectangleF(x, y, col.Width * scale, headerHeight);
				g.FillRectangle(Brushes.LightGray, rc);
				g.DrawRectangle(Pens.Black, rc.X, rc.Y, rc.Width, rc.Height);
				g.DrawString(col.HeaderText, headerFont, Brushes.Black, rc, headerFmt);
				x += rc.Width;
			}
			y += headerHeight;

			float rowHeight = cellFont.GetHeight(g) + 6;
			while (nextRow < grid.Rows.Count)
			{
				DataGridViewRow row = grid.Rows[nextRow];
				if (row.IsNewRow || !row.Visible)
				{
					nextRow++;
					continue;
				}
				if (y + rowHeight > bottom)
					break;
				x = area.Left;
				foreach (DataGridViewColumn col in columns)
				{
					RectangleF rc = new RectangleF(x, y, col.Width * scale, rowHeight);
					g.DrawRectangle(Pens.Gray, rc.X, rc.Y, rc.Width, rc.Height);
					object value = row.Cells[col.Index].FormattedValue;
					g.DrawString(value == null ? "" : value.ToString(), cellFont, Brushes.Black, rc, cellFmt);
					x += rc.Width;
				}
				y += rowHeight;
				nextRow++;
			}
		}

		// footer and page number
		float footerY = area.Bottom - FooterFont.GetHeight(g);
		if (!string.IsNullOrEmpty(Footer))
			g.DrawString(Footer, FooterFont, Brushes.Black, area.Left, footerY);
		if (PageNumbers && !PageNumberInHeader)
		{
			string sPage = "Page " + pageNumber;
			g.DrawString(sPage, FooterFont, Brushes.Black, area.Right - g.MeasureString(sPage, FooterFont).Width, footerY);
		}

		e.HasMorePages = grid != null && nextRow < grid.Rows.Count;
	}
}

namespace DGVPrinterHelper
{
	/// <summary>The library's own name for the grid printer (files name its namespace).</summary>
	public class DGVPrinter : DataGridViewPrinter
	{
	}
}

/// <summary>
/// The library's arguments of its owner-draw cell event; st.exe names the type in an event
/// handler delegate and reads none of its members.
/// </summary>
public class DGVCellDrawingEventArgs : EventArgs
{
}
