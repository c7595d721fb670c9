using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using Alrivio.Util;
using Alrivio.Data;

namespace Alrivio.Forms
{
	/// <summary>
	/// Summary description for ReportViewForm.
	/// </summary>
	public class ReportViewForm : NutFormBase
	{
		/// <summary>
		/// Preview padding around each page, in pixels. The larger top value leaves room for the
		/// page number drawn above the paper.
		/// </summary>
		public const int PAGEPADDING_LEFT   = 8; // pixels
		public const int PAGEPADDING_RIGHT  = 8;
		public const int PAGEPADDING_TOP    = 18;
		public const int PAGEPADDING_BOTTOM = 4;

		protected ReportNut            reportNut;
		protected AxParameterShed      paramShed;
		protected AxArgumentSet        paramArgs;
		protected ReportBandController templateBandController;
		protected ReportBandController stretchBandController;
		protected int                  stretchHeight; // what it says
		protected int                  stretchHeightPerPage;
		protected int                  nPagesTotal;
		protected int                  nPagesAcross;
		protected int                  paperWidth;
		protected int                  paperHeight;
		protected int                  pageWidth;
		protected int                  pageHeight;
		protected float                scaleFactor;
		protected SlateDataManager     topDataManager;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel eButtonPanel;
		private System.Windows.Forms.LinkLabel eEnterParams;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TrackBar eZoom;
		private System.Windows.Forms.Button ePrint;
		private System.Windows.Forms.HScrollBar eHScroll;
		private System.Windows.Forms.VScrollBar eVScroll;
		private System.Windows.Forms.Label eNPages;

		public ReportViewForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// The form works on a clone, so the empty bands and parameter defaults added here never
		/// touch the stored report. The finally block shows the form unless cancelled parameter
		/// entry has already disposed it.
		/// </summary>
		public override void Execute(
			NutEditingContext editingContext, 
			NutGroup group, 
			NutBase nut,  System.Windows.Forms.Form mdi, INutWindowManager nutWindowManager, IHelpProvider hintSink, AxArgumentSet paramArgs, Hyperlink hy)
		{
			try
			{
				// The reassigned nut is the clone, and that is what base.Execute later stores.
				nut = nut.Clone();
				this.reportNut                 = (ReportNut) nut;
				this.nutGroup                  = group;

				if (this.reportNut.TemplateBand == null)
				{
					this.reportNut.TemplateBand = new Band();
				}

				if (this.reportNut.StretchBand == null)
				{
					this.reportNut.StretchBand = new Band();
				}

				this.paramShed                 = new AxParameterShed();
				this.paramArgs                 = paramArgs;

				// promote all parameters
				if (reportNut.Parameters == null)
					reportNut.Parameters = new AxParameterShed();

				// The report's own parameters go in first, so the seed arguments applied next can
				// override their defaults.
				paramShed.Add(reportNut.Parameters, false, true);

				// set everything to defaults, if no seed (e.g. if first time through, or executed from toolbar)
				if (paramArgs != null)
				{
					try
					{
						// If the seed arguments fail to apply, the error is ignored and the
						// parameters keep their defaults.
						this.paramShed.Apply(this.paramArgs);
					}
					catch (Exception)
					{
						// error on first-time through is bad, but don't know how to tell 9/05
					}
				}

				NullNestedScrollBarProvider nullProvider = new NullNestedScrollBarProvider();
				this.templateBandController = new ReportBandController(this.reportNut.TemplateBand, this.Font, true, nullProvider, false, true, this.nutGroup);
				this.stretchBandController  = new ReportBandController(this.reportNut.StretchBand,  this.Font, true, nullProvider, false, true, this.nutGroup);

				// Disposing here makes the finally block skip base.Execute, so the form is never
				// shown.
				if (!init2(true)) // first run all required parameters will be in seed params
				{
					Dispose(); // bail if cancelled out of parameter entry
					return;
				}

				setupScrollRange();
			}
			finally
			{
				// this may fail too (for various reasons...) but not sure how to handle; punt for now 9/05
				if (!IsDisposed)
					base.Execute(editingContext, group, nut, mdi, nutWindowManager, hintSink, paramArgs, hy);
			}
		}

		// on first run, parameters come in via seed parms
		// if user hits "enter parameters" link, the seed parms may not be valid so no longer use them
		private bool init2(bool firstTime)
		{
			try
			{
				// full names of nut parameters that we want to suppress if they are passed in
				List<string> suppressedParameterNames = new List<string>();

				foreach (string name in reportNut.Parameters.GetNames())
				{
					suppressedParameterNames.Add(name);
				}

				// The data manager is created only on the first run. Later runs reuse it, so list
				// cells register their child managers only once.
				if (firstTime)
					this.topDataManager = new SlateDataManager(this.paramShed, this.nutGroup, suppressedParameterNames); //note: collection created

				if (!this.templateBandController.InitData(this.topDataManager, nut /* IGNORED*/, this.topDataManager.DummyTable, 0))            return false;
				if (!this.stretchBandController.InitData(this.topDataManager,  nut /* IGNORED*/, this.topDataManager.DummyTable, 0))            return false;
			}
			catch (Exception exception)
			{
				MessageForm.ShowOK(exception.Message, null, exception);
				return false;
			}

			if (firstTime)
			{
				foreach (CellController cell in this.templateBandController.Cells)
				{
					if (cell is ReportListCellController)
					{
						this.topDataManager.AddChildManager(((ReportListCellController) cell).ChildDataManager);
					}
				}

				foreach (CellController cell in this.stretchBandController.Cells)
				{
					if (cell is ReportListCellController)
					{
						this.topDataManager.AddChildManager(((ReportListCellController) cell).ChildDataManager);
					}
				}
			}

			// button only needed if there are params
			bool showButton = this.paramShed.Count > 0 || this.paramShed.OptionalFilters.Count > 0;
			this.eEnterParams.Visible = showButton;

			// measure
			this.stretchHeightPerPage = (this.getRotatedPaperHeight()  - this.reportNut.Margins.Top  - this.reportNut.Margins.Bottom) * 100 / 100;
			this.stretchHeight        = this.stretchBandController.Measure (this.topDataManager.DummyRow, this.stretchHeightPerPage, 0, 0, stretchHeightPerPage, true);

			// measure
			this.nPagesTotal = (int) Math.Ceiling((float) stretchHeight / (float) this.stretchHeightPerPage);

			// special case blank page
			if (nPagesTotal < 1)
				nPagesTotal = 1;

			// KLUDGE: set result
			this.eNPages.Text = nPagesTotal.ToString() + " Pages";

			// KLUDGE 2: stash result in parameter shed
			AxParameter param   = new AxParameter("pages", "Number of pages", false, false, AxPrimitive.INT32, null, null);
			param.SingleValue   = this.nPagesTotal;
			this.paramShed.Add(param, false, true);

			return true;
		}

		private void setupScrollRange()
		{
			// Zoom is quadratic in the slider value. 0 gives 0.1, the default 65 gives
			// 0.65²·2.5+0.1 ≈ 1.156, and 99 gives ≈ 2.55.
			scaleFactor = eZoom.Value * eZoom.Value / 10000F * 2.5F + .1F;

			// same calc as DoPaint
			this.paperWidth = (int)(this.getRotatedPaperWidth() * 100 / 100F * this.scaleFactor);
			// Example: a paper width of 850 at scale 1.156 gives 982 preview pixels.
			this.paperHeight = (int)(this.getRotatedPaperHeight() * 100 / 100F * this.scaleFactor);

			this.pageWidth  = paperWidth  + PAGEPADDING_LEFT + PAGEPADDING_RIGHT;
			this.pageHeight = paperHeight + PAGEPADDING_TOP + PAGEPADDING_BOTTOM;

			Rectangle visibleRect = getVisibleRect();
			// As many whole pages as fit the visible width, but at least 1 even when a page is
			// wider than the view.
			nPagesAcross = visibleRect.Width / this.pageWidth;
			if (nPagesAcross == 0)
				nPagesAcross = 1;

			// Example: 5 pages at 2 across gives 3 rows.
			int nPagesHigh = (int) Math.Ceiling((double) nPagesTotal/nPagesAcross);

			// setup ranges
			this.eHScroll.Maximum = nPagesAcross * pageWidth;
			this.eVScroll.Maximum = nPagesHigh * pageHeight;

			// step
			this.eHScroll.SmallChange = 8;
			this.eVScroll.SmallChange = 8;

			// step
			this.eHScroll.LargeChange = eHScroll.Width/2;
			this.eVScroll.LargeChange = eVScroll.Height/2;

			// take care of resize
			if (eVScroll.Value > eVScroll.Maximum - eVScroll.Height)
				eVScroll.Value = Math.Max(0, eVScroll.Maximum - eVScroll.Height);

			if (eHScroll.Value > eHScroll.Maximum - eHScroll.Width)
				eHScroll.Value = Math.Max(0, eHScroll.Maximum - eHScroll.Width);
		}

		private void ReportViewForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Set while parameters are being re-entered.
			if (suppressPaint)
				return;

			paintPreview(e.Graphics);
		}

		private Rectangle getVisibleRect()
		{
			// leave out scroll bars
			return new Rectangle(0, 0, this.eVScroll.Left, this.eHScroll.Top);
		}

		private void paintPreview(Graphics g)
		{
			Rectangle visibleRect = this.getVisibleRect();

			Font font = new Font(this.Font, FontStyle.Bold);

			int pt = 100;

			Rectangle rect1 = new Rectangle(0, 
				0, 
				getRotatedPaperWidth()   * pt/100, 
				getRotatedPaperHeight()  * pt/100);

			Rectangle rect2 = new Rectangle(
				this.reportNut.Margins.Left * pt/100,
				this.reportNut.Margins.Top  * pt/100,
				(getRotatedPaperWidth()-this.reportNut.Margins.Right-this.reportNut.Margins.Left) * pt/100,
				this.stretchHeightPerPage);

			// The page parameter is set before each page paints, so cells bound to it show that
			// page's number.
			AxParameter parami = new AxParameter("page", "Page number", false, false, AxPrimitive.INT32, null, null);
			this.paramShed.Add(parami, false, true);

			int count=-1;
			int iy=0;

			for (int i = 0; i < this.nPagesTotal; i++)
			{
				// auto-increment
				if (++count == this.nPagesAcross)
				{
					count = 0;
					iy++;
				}

				parami.SingleValue = i+1;

				int xp = count*(pageWidth)-this.eHScroll.Value;
				int yp = iy*(pageHeight)-this.eVScroll.Value;

				Rectangle rect0 = new Rectangle (xp, yp, pageWidth, pageHeight);

				// Only pages that overlap the visible area are drawn.
				if (visibleRect.IntersectsWith(rect0))
				{
					Rectangle rect3 = new Rectangle (rect0.X+PAGEPADDING_LEFT, rect0.Y+PAGEPADDING_TOP, paperWidth, paperHeight);

					g.FillRectangle(Brushes.White, rect3);
					g.DrawRectangle(Pens.Black, rect3);

					// shadows
					g.FillRectangle(Brushes.Gray, rect3.Right + 1, rect3.Top + 3, 2, paperHeight);
					g.FillRectangle(Brushes.Gray, rect3.X+3, rect3.Bottom + 1, paperWidth, 2);

					g.DrawString((i+1).ToString(), font, Brushes.Purple, 	rect3.X, rect3.Y - PAGEPADDING_TOP + 4);

					// Puts the origin at the paper's top-left and scales report units to preview
					// pixels. The transform is reset after each page so the next page's rectangles
					// stay in screen pixels.
					Matrix xform = new Matrix();
					xform.Translate(rect3.X, rect3.Y);
					xform.Scale(scaleFactor, scaleFactor);
					g.Transform = xform;
					
					// one 'page'
					templateBandController.Paint(g, rect1, rect1, topDataManager.DummyRow, Brushes.White, null, false, paramShed, false, false, int.MaxValue, /*scrollMax*/ 0/*N/A*/, 0/*N/A*/, int.MaxValue);

					// subset of long strip
					Rectangle rect4 = rect2;
					// The stretch band is one long strip. Page i shows the slice starting at
					// i·stretchHeightPerPage. Example: with 900 per page, page 3 shifts the strip
					// up by 1800.
					rect4.Y -= (stretchHeightPerPage * (i));
					rect4.Height = stretchHeight;

					// clip at bottom of page
					stretchBandController.Paint(g, rect4, rect2, topDataManager.DummyRow, Brushes.White, null, false,
						paramShed /*N/A*/, false /*captureLinks*/, false /*markLinks*/, 
						this.stretchHeightPerPage /*clipBottom*/, 0/*scrollMax*/, 0/*scrollSize*/, this.stretchHeightPerPage /*stretchPageSize*/); 

					g.ResetTransform();
				}
			}
		}
		#region event handlers

		private void eHScroll_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			Invalidate(false);
		}

		private void eVScroll_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			Invalidate(false);
		}
		#endregion

		private void eZoom_Scroll(object sender, System.EventArgs e)
		{
			setupScrollRange();
			Invalidate(false);
		}

		private void eEnterParams_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			this.suppressPaint = true; // we are dispatching, so that OutsourceForm can capture the Enter key. Bit of a hack but OK
			try
			{
				// The report's own parameters are asked for here, as on a slate; the nested lists
				// ask only for those their data uses. Cancelling keeps the pages as they are.
				if (!this.topDataManager.ReResolve())
					return;

				// A false result closes the form.
				if (!init2(false)) // parameters no longer in args; come from UI now
				{
					Close();
					return;
				}

				setupScrollRange();
				Invalidate();
			}
			finally
			{
				suppressPaint = false;
			}
		}

		
		private void ePrint_Click(object sender, System.EventArgs e)
		{					
			PrintDocument doc = new PrintDocument();

			// setup to reflect print preferences on NUT (may be 'landscape' but printer might not be <grr>
			doc.DefaultPageSettings = new PageSettings();
			// Preloads the report's paper settings. The print dialog may change them.
			doc.DefaultPageSettings.Landscape = this.reportNut.Landscape;
			doc.DefaultPageSettings.PaperSize = this.reportNut.PaperSize;

			// usual event trigger: user chose Print
			doc.PrintPage+= new PrintPageEventHandler(doc_PrintPage);
            
			using (PrintDialog printDialog = new PrintDialog())
			{
				printDialog.AllowSomePages = true;
				printDialog.AllowPrintToFile = false;

				// don't try this: printDialog.AllowSelection; don;'t assume the user chose subsrange

				// default to all pages; actually help out because we have lastname/firstname/no. of pages (info's already entered)
				doc.PrinterSettings.FromPage = 1;
				doc.PrinterSettings.ToPage   = nPagesTotal;

				printDialog.Document         = doc;

				if (printDialog.ShowDialog() != DialogResult.OK)
					return;
			}

			// detect mismatch between specified print areas and printer 'driver'
			if (doc.DefaultPageSettings.Landscape != this.reportNut.Landscape || 
				doc.DefaultPageSettings.PaperSize.Height != this.reportNut.PaperSize.Height ||
				doc.DefaultPageSettings.PaperSize.Width  != this.reportNut.PaperSize.Width)
			{
				if (!MessageForm.ShowOKCANCEL("The paper size and orientation defined by the report will be used instead of the size and orientation specified in the Printer Settings windows."))
					return;
				
				doc.DefaultPageSettings.PaperSize = this.reportNut.PaperSize;
				doc.DefaultPageSettings.Landscape = this.reportNut.Landscape;
			}
				
			try
			{
				// nextPageNo and lastPageNo drive doc_PrintPage. Without a page range, all pages
				// are printed.
				if (doc.PrinterSettings.PrintRange == PrintRange.SomePages)
				{
					this.nextPageNo = doc.PrinterSettings.FromPage;
					this.lastPageNo = doc.PrinterSettings.ToPage;
				}
				else
				{
					this.nextPageNo = 1;
					this.lastPageNo = nPagesTotal;
				}

				doc.Print();
			}	
			catch (Exception exception)
			{
				MessageForm.ShowOK(this, exception.Message);
			}

		}

		int nextPageNo;
		int lastPageNo;

		/// <summary>
		/// Called once per sheet. It prints nextPageNo, then advances. Example: From 2 To 3 prints
		/// page 2 and then page 3.
		/// </summary>
		private void doc_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
		{
			// follow the conventions somewhat used elsewhere (see ReportDesignerViewForm.DoPaint)
			Graphics g = e.Graphics;
			int pt = 100; // what we generate at

			AxParameter parami = new AxParameter("page", "Page number", false, false, AxPrimitive.INT32, null, null);
			this.paramShed.Add(parami, false, true);

			parami.SingleValue = this.nextPageNo;

			Matrix xform = new Matrix();

			// conform to paper
			float scaleFactor = ((float) e.PageBounds.Width / (float) getRotatedPaperWidth()) * 100 / pt; // preserve ratio, so uses width, even though it's usually portrait

			xform.Scale(scaleFactor, scaleFactor);

			// Mono's printer graphics places text in points whatever the page unit, while lines and
			// clips follow the unit; so there the page is drawn in points, hundredths of an inch
			// times 0.72 (text then prints at 72% of its size).
			if (Type.GetType("Mono.Runtime") != null && !((PrintDocument) sender).PrintController.IsPreview)
			{
				g.PageUnit = GraphicsUnit.Point;
				xform.Scale(0.72F, 0.72F);
			}

			g.Transform = xform;

			// wanted 'page bounds' for paper size, but it returns smallest size possible. grr!
			this.templateBandController.Paint(g, e.PageBounds, e.PageBounds, this.topDataManager.DummyRow, Brushes.White, null, false, paramShed, false, false, stretchHeightPerPage, 0, 0, stretchHeightPerPage);

			Rectangle rect2 = new Rectangle(
				this.reportNut.Margins.Left * pt/100,
				this.reportNut.Margins.Top  * pt/100,
				(getRotatedPaperWidth()-this.reportNut.Margins.Right-this.reportNut.Margins.Left) * pt/100,
				this.stretchHeightPerPage);

			Rectangle rect4 = rect2;
			rect4.Y -= (stretchHeightPerPage * (nextPageNo - 1));
			rect4.Height = stretchHeight;

			// clip at bottom of page
			this.stretchBandController.Paint(g, rect4, rect2, this.topDataManager.DummyRow, Brushes.White, null, false,
					paramShed /*N/A*/, false /*captureLinks*/, false /*markLinks*/, 
					this.stretchHeightPerPage /*clipBottom*/, 0/*scrollMax*/, 0/*scrollSize*/, this.stretchHeightPerPage /*stretchPageSize*/);

			g.ResetTransform();

			// The post-increment compares the page just printed with lastPageNo, so printing stops
			// after lastPageNo.
			e.HasMorePages = this.nextPageNo++ < lastPageNo;
		}

		#region helpers

		/// <summary>
		/// In landscape the paper's width and height swap roles.
		/// </summary>
		protected int getRotatedPaperHeight()
		{
			return (this.reportNut.Landscape ? this.reportNut.PaperSize.Width  : this.reportNut.PaperSize.Height);
		}

		protected int getRotatedPaperWidth()
		{
			return (this.reportNut.Landscape ? this.reportNut.PaperSize.Height : this.reportNut.PaperSize.Width);
		}
		#endregion

		private void ReportViewForm_SizeChanged(object sender, System.EventArgs e)
		{
			// A new size changes how many pages fit across and may need the scroll position
			// clamped. The form is also resized while InitializeComponent scales it to the
			// screen's font, before Execute has given it a report.
			if (this.reportNut == null)
				return;
			setupScrollRange();
		}

#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportViewForm));
			this.eButtonPanel = new System.Windows.Forms.Panel();
			this.eNPages = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.ePrint = new System.Windows.Forms.Button();
			this.eZoom = new System.Windows.Forms.TrackBar();
			this.eEnterParams = new System.Windows.Forms.LinkLabel();
			this.eHScroll = new System.Windows.Forms.HScrollBar();
			this.eVScroll = new System.Windows.Forms.VScrollBar();
			this.eButtonPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.eZoom)).BeginInit();
			this.SuspendLayout();
			// 
			// eButtonPanel
			// 
			this.eButtonPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.eButtonPanel.Controls.Add(this.eNPages);
			this.eButtonPanel.Controls.Add(this.label1);
			this.eButtonPanel.Controls.Add(this.ePrint);
			this.eButtonPanel.Controls.Add(this.eZoom);
			this.eButtonPanel.Controls.Add(this.eEnterParams);
			this.eButtonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.eButtonPanel.Location = new System.Drawing.Point(0, 438);
			this.eButtonPanel.Name = "eButtonPanel";
			this.eButtonPanel.Size = new System.Drawing.Size(525, 28);
			this.eButtonPanel.TabIndex = 1;
			// 
			// eNPages
			// 
			this.eNPages.AutoSize = true;
			this.eNPages.Location = new System.Drawing.Point(270, 5);
			this.eNPages.Name = "eNPages";
			this.eNPages.Size = new System.Drawing.Size(46, 13);
			this.eNPages.TabIndex = 5;
			this.eNPages.Text = "2 Pages";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(107, 6);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(34, 13);
			this.label1.TabIndex = 4;
			this.label1.Text = "Zoom";
			// 
			// ePrint
			// 
			this.ePrint.Location = new System.Drawing.Point(348, 1);
			this.ePrint.Name = "ePrint";
			this.ePrint.Size = new System.Drawing.Size(75, 23);
			this.ePrint.TabIndex = 2;
			this.ePrint.Text = "&Print...";
			this.ePrint.UseVisualStyleBackColor = true;
			this.ePrint.Click += new System.EventHandler(this.ePrint_Click);
			// 
			// eZoom
			// 
			this.eZoom.LargeChange = 20;
			this.eZoom.Location = new System.Drawing.Point(136, -6);
			this.eZoom.Maximum = 99;
			this.eZoom.Name = "eZoom";
			this.eZoom.Size = new System.Drawing.Size(127, 45);
			this.eZoom.SmallChange = 5;
			this.eZoom.TabIndex = 3;
			this.eZoom.TabStop = false;
			this.eZoom.TickFrequency = 5;
			this.eZoom.Value = 65;
			this.eZoom.Scroll += new System.EventHandler(this.eZoom_Scroll);
			// 
			// eEnterParams
			// 
			this.eEnterParams.AutoSize = true;
			this.eEnterParams.Location = new System.Drawing.Point(3, 6);
			this.eEnterParams.Name = "eEnterParams";
			this.eEnterParams.Size = new System.Drawing.Size(88, 13);
			this.eEnterParams.TabIndex = 1;
			this.eEnterParams.TabStop = true;
			this.eEnterParams.Text = "Enter Parameters";
			this.eEnterParams.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.eEnterParams_LinkClicked);
			// 
			// eHScroll
			// 
			this.eHScroll.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.eHScroll.Location = new System.Drawing.Point(0, 421);
			this.eHScroll.Name = "eHScroll";
			this.eHScroll.Size = new System.Drawing.Size(525, 17);
			this.eHScroll.TabIndex = 0;
			this.eHScroll.Scroll += new System.Windows.Forms.ScrollEventHandler(this.eHScroll_Scroll);
			// 
			// eVScroll
			// 
			this.eVScroll.Dock = System.Windows.Forms.DockStyle.Right;
			this.eVScroll.Location = new System.Drawing.Point(508, 0);
			this.eVScroll.Name = "eVScroll";
			this.eVScroll.Size = new System.Drawing.Size(17, 421);
			this.eVScroll.TabIndex = 2;
			this.eVScroll.Scroll += new System.Windows.Forms.ScrollEventHandler(this.eVScroll_Scroll);
			// 
			// ReportViewForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(525, 466);
			this.Controls.Add(this.eVScroll);
			this.Controls.Add(this.eHScroll);
			this.Controls.Add(this.eButtonPanel);
			this.DoubleBuffered = true;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "ReportViewForm";
			this.Text = "ReportViewForm";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.ReportViewForm_Paint);
			this.SizeChanged += new System.EventHandler(this.ReportViewForm_SizeChanged);
			this.eButtonPanel.ResumeLayout(false);
			this.eButtonPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.eZoom)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		bool suppressPaint;
	}
}
