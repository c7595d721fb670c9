/*
 * Prints one data table's rows as labels, several across and down on each page, through
 * System.Drawing.Printing. The constructor selects the table's current rows in default sort order
 * and sets up a list band controller that paints one label per row. SetupStock must run before
 * Print, because it fixes the grid size, the chosen row indices and the page count that Print and
 * the page handler rely on. Print shows the printer dialog and then prints or previews. The
 * BeginPrint and PrintPage handlers share nextPageNo and nextDatarowIndex, so each run starts
 * again at page 1 and the first chosen row.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing.Printing;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Data;
using Alrivio;
using Alrivio.Util;

namespace Alrivio.Forms
{
	public class LabelPrintController
	{
		LabelPrintNut labelNut;
		DataManager dm;
		BandController repeaterBC;
		DataRow[] datarows;
		int nAcross;
		int nDown;
		int nPages;
		/// <summary>
		/// Indices into datarows in print order, one label each; set by SetupStock.
		/// </summary>
		int[] rowindices;

		int nextPageNo;
		int lastPageNo;
		int nextDatarowIndex;
		/// <summary>
		/// 1-based label row on the first page where printing starts; rows above it on that page
		/// stay blank.
		/// </summary>
		int firstUsableLabelRow = 1;

		public LabelPrintController(LabelPrintNut labelNut, DataManager dm, Font font, NutGroup nutGroup)
		{
			this.labelNut = labelNut;
			this.dm = dm;
			AxDataSet ds = dm.GetData();
			AxDataTable tab = (AxDataTable)ds.Tables[labelNut.DataSource.TableName];
			// A null filter selects every current row, so deleted rows are left out; rowindices
			// index into this array.
			datarows = tab.Select(null, tab.DefaultSortOrder, DataViewRowState.CurrentRows);
			repeaterBC = new ListBandController(labelNut.LabelBand, font, true, null, false, true, nutGroup);
			repeaterBC.InitData(dm, labelNut, tab, 0);
		}
		/// <summary>
		/// The spacing is added to the free width because the last label needs no gap after it. For
		/// example, width 850, margin 25, label 250 and spacing 10 give (850 - 25 + 10) / 260 = 3
		/// across. If label size plus spacing is zero or less, the count stays 1, and any result
		/// below 1 is raised to 1.
		/// </summary>
		public static void CalcMetrics(LabelPrintNut labelNut, out int nAcross, out int nDown)
		{
			int pageWidth = labelNut.PaperSize.Width;
			int pageHeight = labelNut.PaperSize.Height;
			// Swaps width and height so they follow the printed orientation.
			if (labelNut.Landscape)
			{
				int tmp = pageWidth;
				pageWidth = pageHeight;
				pageHeight = tmp;
			}
			nAcross = nDown = 1;
			if (labelNut.LabelWidth + labelNut.HorzSpacing > 0)
				nAcross = (pageWidth - labelNut.LeftMargin + labelNut.HorzSpacing) / (labelNut.LabelWidth + labelNut.HorzSpacing);
			if (labelNut.LabelHeight + labelNut.VertSpacing > 0)
				nDown = (pageHeight - labelNut.TopMargin + labelNut.VertSpacing) / (labelNut.LabelHeight + labelNut.VertSpacing);
			if (nAcross < 1)
				nAcross = 1;
			if (nDown < 1)
				nDown = 1;
		}
		/// <summary>
		/// Gives one string per row, made of each data cell's text joined by '/'. A row yields
		/// nothing when the band has no data cells, so the list can be empty.
		/// </summary>
		public List<string> GetPreviewStrings()
		{
			if (this.datarows == null)
				return new List<string>();
			List<string> result = new List<string>(datarows.Length);
			foreach (DataRow dr in datarows)
			{
				StringBuilder sb = new StringBuilder();
				foreach (CellController cc in repeaterBC.Cells)
				{
					if (cc is DataCellController)
					{
						sb.Append('/');
						sb.Append(((DataCellController)cc).Painter.GetText(dr));
					}
				}
				if (sb.Length > 0)
				{
					// Drops the leading '/' added before the first cell.
					sb.Remove(0, 1);
					result.Add(sb.ToString());
				}
			}
			return result;
		}
		
		/// <summary>
		/// For example, 3 across, 10 down, first usable row 4 and 50 indices give 21 labels on page
		/// 1 and 29 left over; 29 / 30 is 0 with remainder 29, so there are 2 pages. Empty input
		/// still gives 1 page. A first usable row below 1 is not rejected.
		/// </summary>
		public void SetupStock(int[] rowindices, int firstUsableRow, out int nPages)
		{
			CalcMetrics(labelNut, out nAcross, out nDown);
			if (firstUsableRow > nDown)
				throw new Exception("First usable row is more than the rows on a page");
			firstUsableLabelRow = firstUsableRow;
			this.rowindices = rowindices;
			int labelsPerFullPage = nAcross * nDown;
			int labelsOnFirstPage = nAcross * (nDown - firstUsableRow + 1);
			// Calculate # of pages, allowing for the useful label rows on the first page
			if (rowindices.Length <= labelsOnFirstPage)
				nPages = 1;
			else
			{
				nPages = 1;
				int labelsOnRemainingRows = rowindices.Length - labelsOnFirstPage;
				nPages += labelsOnRemainingRows / labelsPerFullPage;
				if (labelsOnRemainingRows % labelsPerFullPage > 0)
					nPages++;
			}
			this.nPages = nPages;
		}
		public void Print(bool preview)
		{
			PrintDocument doc = new PrintDocument();
			doc.DefaultPageSettings = new PageSettings();
			doc.DefaultPageSettings.Landscape = labelNut.Landscape;
			doc.DefaultPageSettings.PaperSize = labelNut.PaperSize;
			doc.BeginPrint += new PrintEventHandler(doc_BeginPrint);
			doc.PrintPage += new PrintPageEventHandler(doc_PrintPage);
			using (PrintDialog pd = new PrintDialog())
			{
				pd.AllowSomePages = false;
				pd.AllowPrintToFile = false;
				doc.PrinterSettings.FromPage = 1;
				doc.PrinterSettings.ToPage = nPages;
				pd.Document = doc;
				if (pd.ShowDialog() != DialogResult.OK)
					return;
			}
			// The dialog may change paper or orientation; the report's own values are restored,
			// and Cancel stops printing.
			if (doc.DefaultPageSettings.Landscape != labelNut.Landscape || doc.DefaultPageSettings.PaperSize.Height != labelNut.PaperSize.Height || doc.DefaultPageSettings.PaperSize.Width != labelNut.PaperSize.Width)
			{
				if (!MessageForm.ShowOKCANCEL("The paper size and orientation defined by the report will be used instead of the size and orientation specified in the Printer Settings windows."))
					return;
				doc.DefaultPageSettings.PaperSize = labelNut.PaperSize;
				doc.DefaultPageSettings.Landscape = labelNut.Landscape;
			}
			try
			{
				lastPageNo = nPages;
				if (preview)
				{
					using (PrintPreviewDialog ppd = new PrintPreviewDialog())
					{
						// Mono's print dialog leaves a print controller of its own on the document,
						// which its preview then keeps and prints through; with a plain one the
						// preview puts in its own.
						doc.PrintController = new StandardPrintController();
						ppd.Document = doc;
						ppd.ShowDialog();
					}
				}
				else
				{
					doc.Print();
				}
			}
			catch (Exception ex)
			{
				// A failure while printing or previewing is shown as a message rather than thrown.
				MessageForm.ShowOK(ex.Message);
			}
		}
		private void doc_BeginPrint(object sender, PrintEventArgs e)
		{
			nextPageNo = 1;
			nextDatarowIndex = 0;
		}
		/// <summary>
		/// Fills one page per call. xrow starts at -1, so the first step gives column 0. When a
		/// column count wraps, yrow moves down, and reaching nDown ends the page before that label
		/// is drawn. With 3 across and first usable row 4, page 1 draws columns 0 to 2 in row index
		/// 3, then row index 4, and so on.
		/// </summary>
		private void doc_PrintPage(object sender, PrintPageEventArgs e)
		{
			Graphics g = e.Graphics;
			int dpi = 100;
			// The current page number is set as a "page" parameter so the painted cells can use
			// it.
			AxParameter pageParam = new AxParameter("page", "Page number", false, false, AxPrimitive.INT32, null, null);
			dm.ParameterShed.Add(pageParam, false, true);
			pageParam.SingleValue = nextPageNo;
			int yrow = 0;
			int xrow = -1;
			if (nextPageNo == 1)
				yrow = firstUsableLabelRow - 1; // as in 2-1; 1 = first row
			while (nextDatarowIndex < rowindices.Length)
			{
				if (++xrow == nAcross)
				{
					xrow = 0;
					if (++yrow == nDown)
						break; // page finished
				}
				Matrix m = new Matrix();
				// With dpi at 100 the scale is 1, so the rectangle stays in hundredths of an inch,
				// the printer graphics' default unit.
				float s = 100f / dpi;
				m.Scale(s, s);
				// Mono's printer graphics places text in points whatever the page unit, while lines
				// and clips follow the unit; so there the labels are drawn in points, hundredths of
				// an inch times 0.72 (text then prints at 72% of its size).
				if (Type.GetType("Mono.Runtime") != null && !((PrintDocument)sender).PrintController.IsPreview)
				{
					g.PageUnit = GraphicsUnit.Point;
					m.Scale(0.72f, 0.72f);
				}
				g.Transform = m;
				Rectangle r = new Rectangle(
					(int)((labelNut.LeftMargin + xrow * (labelNut.HorzSpacing + labelNut.LabelWidth)) / s),
					(int)((labelNut.TopMargin + yrow * (labelNut.VertSpacing + labelNut.LabelHeight)) / s),
					(int)(labelNut.LabelWidth / s),
					(int)(labelNut.LabelHeight / s));
				DataRow datarow = datarows[rowindices[nextDatarowIndex]];
				repeaterBC.Paint(g, r, r, datarow, Brushes.White, null, false, dm.ParameterShed, false, false, int.MaxValue, 0,0, int.MaxValue);
				g.ResetTransform();
				nextDatarowIndex++;
			}
			nextPageNo++;
			// More pages are asked for while rows remain; nPages only sets the dialog's page
			// range.
			e.HasMorePages = (nextDatarowIndex < rowindices.Length);
		}
	}
}
