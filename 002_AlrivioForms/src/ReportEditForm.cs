/*
 * Edits a report on three tabs: its name, comment and parameters; a page-template band with paper
 * size, orientation and draggable margins; and a content band. Execute loads the ReportNut's two
 * bands into BandEditPanels through SlateBandControllers, fills the paper-size list from the
 * default printer and sizes the margin rulers, with changedInCode raised while it runs. Paper and
 * margin values stay in hundredths of an inch and are drawn at PIXELSPERINCH, so
 * handleChangedPageSize, setupMarginSliders and the slider drag handler convert between the two.
 * Cell commands from keys and menus reach the band of the selected tab through
 * getActiveBandEditPanel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Printing;
using Alrivio.Data;
using Alrivio.Util;

namespace Alrivio.Forms
{
	 public class ReportEditForm : NutFormBase{
		/// <summary>
		/// Screen pixels per inch of paper; paper and margin values are in hundredths of an inch,
		/// so at 100 one pixel is one hundredth of an inch.
		/// </summary>
		public const int PIXELSPERINCH = 100;
		
		protected ReportNut reportNut;
		/// <summary>
		/// True while the form sets control values itself; ePaperWidthOrHeight_Leave returns early
		/// when it is set, so loading and redrawing are not taken as user edits.
		/// </summary>
		protected bool	changedInCode;
		/// <summary>
		/// Paper sizes of the default printer, read once in the constructor; the combo box is
		/// filled from them and handleChangedPageSize looks names up here.
		/// </summary>
		protected PrinterSettings.PaperSizeCollection allPaperSizes;
		
		private System.Windows.Forms.TabControl eTabs;
		private System.Windows.Forms.TabPage eGeneralPage;
		private System.Windows.Forms.TabPage eTemplatePage;
		private System.Windows.Forms.Panel	panel1;
		private System.Windows.Forms.Button eLaunch;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.TextBox eComment;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox eName;
		private System.Windows.Forms.Label label2;
		private ParamListPanel eParams;
		private System.Windows.Forms.Label label1;
		private AutoScrollPanel eTemplateScrollPanel;
		private BandEditPanel eTemplateBand;
		private ContextMenu eBandMenu;
		private MenuItem menuLeft;
		private MenuItem menuCenter;
		private MenuItem menuRight;
		private MenuItem menuItem6;
		private MenuItem menuCut;
		private MenuItem menuCopy;
		private MenuItem menuPaste;
		private MenuItem menuItem10;
		private MenuItem menuFont;
		private MenuItem menuClearStyle;
		private MenuItem menuBackground;
		private MenuItem menuClearBackground;
		private MenuItem menuItem1;
		private MenuItem menuHyperlink;
		private MenuItem menuOpenHyperlink;
		private MenuItem menuInsert;
		private MenuItem menuInsertText;
		private MenuItem menuInsertImage;
		private MenuItem menuInsertNested;
		private MenuItem menuInsertParam;
		private ContextMenu eInsertMenu;
		private MenuItem menuInsertText2;
		private MenuItem menuInsertImage2;
		private MenuItem menuInsertNest2;
		private MenuItem menuInsertParam2;
		private DevExpress.XtraEditors.ComboBoxEdit ePaperSize;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label11;
		private DevExpress.XtraEditors.TextEdit ePaperHeight;
		private System.Windows.Forms.Label label8;
		private DevExpress.XtraEditors.TextEdit ePaperWidth;
		private System.Windows.Forms.Label label7;
		private VRangeSlider eVertMargins;
		private HRangeSlider eHorzMargins;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Panel panel4;
		private System.Windows.Forms.Panel panel6;
		private System.Windows.Forms.Panel panel5;
		private System.Windows.Forms.TabPage eStretchPage;
		private AutoScrollPanel eStretchScrollPanel;
		private BandEditPanel eStretchBand;
		private BandEditMenu eBandMenu_Stretch;
		private System.Windows.Forms.Panel eContentWidthPanel;
		private System.Windows.Forms.Label label13;
		private BandEditMenu bandEditMenu2;
		private DevExpress.XtraEditors.CheckEdit eLandscape;
		private System.Windows.Forms.MenuItem menuInsertFormula;
		private System.Windows.Forms.MenuItem menuInsertFormula2;
		private System.Windows.Forms.MenuItem menuGrowtoFit;
		private HelpButton eHelp;
		private System.ComponentModel.IContainer components = null;

		public ReportEditForm()
		{
			InitializeComponent();
			PrintDocument p = new PrintDocument();
			allPaperSizes = p.PrinterSettings.PaperSizes;
		}

		public override void Execute( NutEditingContext editingContext,  NutGroup group, 
			NutBase nut,  Form mdi,  INutWindowManager nutWindowManager,  IHelpProvider hintSink, 
			AxArgumentSet paramArgs, Hyperlink hy)
		{
			try
			{
				// The nut must be a ReportNut; any other type makes the cast throw, and the
				// finally block still resets the flag and runs base.Execute.
				reportNut = (ReportNut)nut;
				changedInCode = true;
				this.nutGroup = group;
				// Missing bands and parameters are created here, before the controllers and panels
				// below receive them.
				if( reportNut.TemplateBand == null) reportNut.TemplateBand = new Band();
				if( reportNut.StretchBand == null) reportNut.StretchBand = new Band();
				NullNestedScrollBarProvider nnsbp = new NullNestedScrollBarProvider();
				eTemplateBand.BandController = new SlateBandController( reportNut.TemplateBand, 
					this.Font, false, nnsbp, true, true, nutGroup);
				// Packed resizes the panel to the controller's preferred size, so the handler must
				// be attached before the first Pack call below.
				eTemplateBand.BandController.Packed += new EventHandler( templateBandController_Packed);
				eTemplateBand.ContextMenu = eBandMenu;
				eStretchBand.BandController = new SlateBandController( reportNut.StretchBand, 
					this.Font, false, nnsbp, true, true, nutGroup);
				eStretchBand.BandController.Packed += new EventHandler( stretchBandController_Packed);
				eStretchBand.ContextMenu = eBandMenu;
				if( reportNut.Parameters == null) reportNut.Parameters = new AxParameterShed();
				// really just needed for param list panel:
				eTemplateBand.Initialize( group, nut, nutWindowManager, hintSink, reportNut.Parameters, null);
				eStretchBand.Initialize( group, nut, nutWindowManager, hintSink, reportNut.Parameters, null);
				eName.Text = nut.Name;
				eComment.Text = nut.Comment;
				if( nut.IsNested) eName.Enabled = false;  // window managers don't like names changing much

				eParams.Init( reportNut.Parameters, group.MainPond);
				foreach( CellBase c in reportNut.TemplateBand.Cells)
				{ eTemplateBand.AddCell( c, false, false);}
				// Pack runs after every template cell is added, so layout happens once for the
				// whole band.
				eTemplateBand.Pack();
				ePaperSize.Properties.Items.Clear();
				foreach( System.Drawing.Printing.PaperSize ps in allPaperSizes)
				{ ePaperSize.Properties.Items.Add( ps.PaperName);}
				// A report with no saved paper size takes the default printer's page size, so the
				// lookups below always have a PaperName to compare.
				if( reportNut.PaperSize == null)
				{ reportNut.PaperSize = new PrintDocument().PrinterSettings.DefaultPageSettings.PaperSize;}
				ePaperSize.Text = reportNut.PaperSize.PaperName;
				eLandscape.Checked = reportNut.Landscape;
				if( reportNut.Margins == null) reportNut.Margins = new Margins();
				// Called with setDirty false so loading does not mark the report changed; it can
				// still mark it dirty if the stored margins do not fit the paper.
				handleChangedPageSize( false, 0, 0, false);
				setupMarginSliders();
				// Places the rulers against the current scroll offset; the handler ignores its
				// null arguments.
				eTemplateScrollPanel_Scroll( null, null);

				foreach( CellBase c in reportNut.StretchBand.Cells)
				{ eStretchBand.AddCell( c, false, false);}
				eStretchBand.Pack();

				eTabs.SelectedTab = eGeneralPage;
								
			} finally
			{
				// The finally block clears the flag even if loading throws.
				changedInCode = false;
				base.Execute(editingContext, group, nut, mdi, nutWindowManager, hintSink, paramArgs, hy);
			}
		}

		private void setupMarginSliders()
		{
			// Converts hundredths of an inch to ruler pixels, e.g. a 100 margin at 100 pixels per
			// inch gives 100 pixels; eitherMargins_DraggedByUser does the reverse.
			eHorzMargins.LeftSliderValue = reportNut.Margins.Left * PIXELSPERINCH / 100;
			eHorzMargins.RightSliderValue = reportNut.Margins.Right * PIXELSPERINCH / 100;
			eVertMargins.UpperSliderValue = reportNut.Margins.Top * PIXELSPERINCH / 100;
			eVertMargins.LowerSliderValue = reportNut.Margins.Bottom * PIXELSPERINCH / 100;
		}

		protected override void updateNutFromForm()
		{
			nut.Name = eName.Text;
			nut.Comment = eComment.Text;
		}

		/// <summary>
		/// Applies a paper change and redraws rulers and scroll area. With fromCustomSize it stores
		/// a "Custom" PaperSize of the given hundredths; otherwise, if the combo text differs from
		/// the stored name, it takes the first matching entry of allPaperSizes and leaves the size
		/// unchanged when none matches.
		/// </summary>
		protected void handleChangedPageSize( bool fromCustomSize,
			int customWidth, int customHeight, 
		    bool setDirtyOnChange)
		{
			// The previous flag value is restored at the end rather than cleared, so calls made
			// during Execute keep the flag raised.
			bool weret = this.changedInCode;
			this.changedInCode = true;
			int j;
			if( fromCustomSize)
			{
				this.ePaperSize.Text = "Custom";
				if( setDirtyOnChange) reportNut.SetDirty();
				reportNut.PaperSize = new PaperSize("Custom", customWidth, customHeight);
			} else if( this.ePaperSize.Text != reportNut.PaperSize.PaperName)
			{
				if( setDirtyOnChange) reportNut.SetDirty();
				for( j = 0; j < allPaperSizes.Count; j++)
				{
					if( allPaperSizes[j].PaperName == this.ePaperSize.Text)
					{
						reportNut.PaperSize = allPaperSizes[j]; 
						break;
					}
				}
			}
			int h = reportNut.PaperSize.Height;
			int w = reportNut.PaperSize.Width;
			// The boxes show inches in portrait order, e.g. 850 x 1100 shows "8.5" and "11", even
			// when landscape is on.
			this.ePaperWidth.Text = (w/100.0).ToString();
			this.ePaperHeight.Text = (h/100.0).ToString();
			// Only the drawn sizes are swapped for landscape: 850 x 1100 gives a 1100-pixel
			// horizontal ruler and an 850-pixel vertical one.
			if( reportNut.Landscape)
			{
				int temp = h; h = w; w = temp;
			}

			this.eHorzMargins.Width = w * PIXELSPERINCH / 100;
			this.eVertMargins.Height = h * PIXELSPERINCH / 100;
			// The extra 10 pixels let the page's right and bottom edges scroll into view.
			this.eTemplateScrollPanel.AutoScrollMinSize = 
				new Size( this.eHorzMargins.Width + 10, this.eVertMargins.Height + 10);
			positionMarginControls();
			// Margins wider than the paper are reset to a third each: w = 400 with margins 250 and
			// 250 gives 133 and 133, and the report is marked dirty.
			if( w < reportNut.Margins.Left + reportNut.Margins.Right) 
			{ 
				reportNut.Margins.Left = w / 3; 
				reportNut.Margins.Right = reportNut.Margins.Left; 
				setupMarginSliders();
				reportNut.SetDirty();
			}
			if( h < reportNut.Margins.Top + reportNut.Margins.Bottom) 
			{ 
				reportNut.Margins.Top = h/ 3;
				reportNut.Margins.Bottom = reportNut.Margins.Top;
				setupMarginSliders();
				reportNut.SetDirty();
			}


			this.changedInCode = weret;
 
		}

		private void eParams_Changed(object sender, System.EventArgs e)
		{
			nut.SetDirty();
		}

		private void templateBandController_Packed(object sender, System.EventArgs e)
		{
			eTemplateBand.Size = this.eTemplateBand.BandController.PrefSize;
			positionMarginControls();
		}

		/// <summary>
		/// Reads the inch value from the box the user left and converts it to hundredths, e.g.
		/// "8.5" gives 850. Unparsable text keeps the old value.
		/// </summary>
		private void ePaperWidthOrHeight_Leave(object sender, System.EventArgs e)
		{
			if( this.changedInCode) return;
			bool changed = false;
			int h = reportNut.PaperSize.Height;
			int w = reportNut.PaperSize.Width;
			int newH = h;
			int newW = w;
			if( sender == this.ePaperHeight)
			{
				float fheight; 
				if( float.TryParse( this.ePaperHeight.Text, out fheight))
				{ newH = (int)(fheight * 100.0f);
				}
				// The int cast truncates, so a value typed back from the display can come out a
				// hundredth or two off; changes of up to 2 are not treated as a new size.
				changed = changed || Math.Abs( newH - h) > 2;
			}
			if( sender == this.ePaperWidth)
			{
				float fwidth; 
				if( float.TryParse( this.ePaperWidth.Text, out fwidth))
				{ newW = (int)(fwidth * 100.0f);
				}
				changed = changed || Math.Abs( newW - w) > 2;
			}
			// If nothing changed, the false arguments only redraw the page from the stored size.
			handleChangedPageSize( changed, newW, newH, changed);
		}

		private void eLandscape_EditValueChanged(object sender, System.EventArgs e)
		{
			// The report is marked dirty only when the stored orientation actually differs; the
			// redraw runs either way.
			if( reportNut.Landscape != eLandscape.Checked) 
			{
				reportNut.Landscape = eLandscape.Checked;
				reportNut.SetDirty();
			}
			handleChangedPageSize( false, 0, 0, false);
		}


		/// <summary>
		/// Converts ruler pixels back to hundredths of an inch and stores all four margins,
		/// whichever slider moved.
		/// </summary>
		private void eitherMargins_DraggedByUser(object sender, System.EventArgs e)
		{
			reportNut.SetDirty();
			reportNut.Margins.Left = this.eHorzMargins.LeftSliderValue * PIXELSPERINCH / 100;
			reportNut.Margins.Right = this.eHorzMargins.RightSliderValue * PIXELSPERINCH / 100;
			reportNut.Margins.Top = this.eVertMargins.UpperSliderValue * PIXELSPERINCH / 100;
			reportNut.Margins.Bottom = this.eVertMargins.LowerSliderValue * PIXELSPERINCH / 100;
		}

		private void ePaperSize_EditValueChanged(object sender, System.EventArgs e)
		{
			handleChangedPageSize(false, 0, 0, true);
		}

		private void eTemplateScrollPanel_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			positionMarginControls();
		}

		/// <summary>
		/// AutoScrollPosition is zero or negative when scrolled, so adding it moves the rulers with
		/// the band; the horizontal ruler also starts after the vertical ruler's width.
		/// </summary>
		private void positionMarginControls()
		{
			this.eHorzMargins.Left = this.eVertMargins.Width
				+ this.eTemplateScrollPanel.AutoScrollPosition.X + 8 + 24;
			this.eVertMargins.Top = this.eTemplateScrollPanel.AutoScrollPosition.Y + 8 + 24;
		}

		/// <summary>
		/// The content band has no rulers, so it is only resized.
		/// </summary>
		private void stretchBandController_Packed(object sender, System.EventArgs e)
		{
			eStretchBand.Size = this.eStretchBand.BandController.PrefSize;
		}

		/// <summary>
		/// Scrolls the tab's panel so the focused cell stays inside it with 40 pixels to spare. The
		/// point is turned from band to panel coordinates through screen coordinates.
		/// </summary>
		private void anyBand_FocusRectChanged(BandEditPanel caller, int gridline, int x, int y)
		{
			AutoScrollPanel scrollPanel = ( (caller == this.eTemplateBand) ? 
				eTemplateScrollPanel : eStretchScrollPanel);
			Point pt = caller.PointToScreen(new Point(x, y));
			Point prev = scrollPanel.PointToClient(pt);
			Point orig = scrollPanel.AutoScrollPosition;
			Point np = orig;
			if( prev.X + 40 > scrollPanel.Width) 
			{ np.X -= (prev.X + 40 - scrollPanel.Width); }
			if( prev.X < 0) { np.X -= prev.X;}
			if( prev.Y + 40 > scrollPanel.Height) 
			{ np.Y -= (prev.Y + 40 - scrollPanel.Height); }
			if( prev.Y < 0 ) { np.Y -= prev.Y;}
			// The getter returns negative offsets and the setter takes positive ones, hence
			// Math.Abs. Example: offset Y -100, point at 300 in a 271-high panel gives 300 + 40 -
			// 271 = 69, so np.Y becomes -169 and the panel scrolls to 169.
			if( !np.Equals( orig)) 
			{ 
				np.X = Math.Abs( np.X);
				np.Y = Math.Abs( np.Y);
				scrollPanel.AutoScrollPosition = np;
				positionMarginControls();
			}
		}

		/// <summary>
		/// Any tab other than Contents, including General, maps to the template band.
		/// </summary>
		private BandEditPanel getActiveBandEditPanel()
		{
			return ((this.eTabs.SelectedTab == this.eStretchPage) ? 
				this.eStretchBand : this.eTemplateBand);

		}

		/// <summary>
		/// Serves both band panels and both BandEditMenus' MenuCommand events. The letter keys are
		/// tested without a modifier check, so Ctrl+L and plain L both set left alignment.
		/// </summary>
		private void anyBand_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			BandEditPanel bep = this.getActiveBandEditPanel();
			if( e.KeyCode == Keys.Return) 
			{
				bool handled;
				// If opening the cell does not handle the key, focus goes back to the band.
				bep.CellCommand_Open( null, out handled);
				if( !handled) bep.Focus();
				e.Handled = true;
			}
			if( e.KeyCode == Keys.Insert) { this.eInsertMenu.Show( bep, Point.Empty);e.Handled = true;}
			// Only Delete and Ctrl+Right are joined by else; every other test runs independently.
			if( e.KeyCode == Keys.Delete) { bep.CellCommand_Delete(); e.Handled = true; }
			else if( e.KeyCode == Keys.Right && e.Control) { bep.CellCommand_Wider(); e.Handled = true; }
			if( e.KeyCode == Keys.Left && e.Control) { bep.CellCommand_Narrower(); e.Handled = true; }
			if( e.KeyCode == Keys.Down && e.Control) { bep.CellCommand_Taller(); e.Handled = true; }
			if( e.KeyCode == Keys.Up && e.Control) { bep.CellCommand_Shorter(); e.Handled = true; }
			if( e.KeyCode == Keys.Space) { bep.CellCommand_Merge(); e.Handled = true; }
			if( e.KeyCode == Keys.OemQuestion) { bep.CellCommand_Split(); e.Handled = true;}
			if( e.KeyCode == Keys.L) { this.setSelectedAlignment( ContentAlignment.TopLeft); e.Handled = true;}
			if( e.KeyCode == Keys.E) { this.setSelectedAlignment( ContentAlignment.TopCenter); e.Handled = true;}
			if( e.KeyCode == Keys.R) { this.setSelectedAlignment( ContentAlignment.TopRight); e.Handled = true;}
			if( e.KeyCode == Keys.F) { this.btnFont_Click( null, null); e.Handled = true;}
			if( e.KeyCode == Keys.B) { this.btnStyle_Click( null, null); e.Handled = true;}
			// Calls from the menu bars have a different sender, so they do not pull focus to the
			// band.
			if( sender is BandEditPanel) bep.Focus();
		}

		/// <summary>
		/// When nothing is inserted, focus returns to the band panel.
		/// </summary>
		private void menuInsertHelper( CellBase toInsert)
		{
			bool inserted;
			BandEditPanel bep = getActiveBandEditPanel();
			bep.CellCommand_Insert( toInsert, out inserted);
			if( !inserted) bep.Focus();
		}

			private void menuInsertText_Click(object sender, System.EventArgs e)
		{
			menuInsertHelper( new CellStaticText());
		}

		private void menuInsertImage_Click(object sender, System.EventArgs e)
		{
			menuInsertHelper( new CellStaticImage());
		}
			
		private void menuInsertNested_Click(object sender, System.EventArgs e)
		{
			CellNest cn = new CellNest();
			// A new nested cell starts with at least 8 lines and a width of 400.
			cn.MinLines = 8; cn.Width = 400;
			menuInsertHelper( cn);
		}

		private void menuInsertParam_Click(object sender, System.EventArgs e)
		{
			menuInsertHelper( new CellParam());
		}

		private void menuInsertFormula_Click(object sender, System.EventArgs e)
		{
			menuInsertHelper( new CellData());
		}

		private void menuHyperlink_Click(object sender, System.EventArgs e)
		{
			this.getActiveBandEditPanel().CellCommand_HyperlinkProperties();
		}


		private void menuGrowtoFit_Click(object sender, System.EventArgs e)
		{
			this.getActiveBandEditPanel().CellCommand_Grow();
		}

		private void setSelectedAlignment( ContentAlignment align)
		{
			this.getActiveBandEditPanel().CellCommand_Alignment( align);
		}

		private void btnLeft_Click(object sender, System.EventArgs e)
		{
			setSelectedAlignment( ContentAlignment.TopLeft);
		}

		private void btnCenter_Click(object sender, System.EventArgs e)
		{
			setSelectedAlignment( ContentAlignment.TopCenter);
		}


		private void btnRight_Click(object sender, System.EventArgs e)
		{
			setSelectedAlignment( ContentAlignment.TopRight);
		}

		private void btnFont_Click(object sender, System.EventArgs e)
		{
			this.getActiveBandEditPanel().CellCommand_Font();
		}

		private void btnStyle_Click(object sender, System.EventArgs e)
		{
			this.getActiveBandEditPanel().CellCommand_Borders();
		}

		private void menuClearFont_Click(object sender, System.EventArgs e)
		{
			this.getActiveBandEditPanel().CellCommand_ClearFont();
		}

		private void menuClearBackground_Click(object sender, System.EventArgs e)
		{
			this.getActiveBandEditPanel().CellCommand_ClearBorders();
		}

		/// <summary>
		/// Copy runs before delete so the cells are copied while they still exist.
		/// </summary>
		private void menuCut_Click(object sender, System.EventArgs e)
		{
			this.menuCopy_Click( sender, e);
			this.getActiveBandEditPanel().CellCommand_Delete();
		}

		private void menuCopy_Click(object sender, System.EventArgs e)
		{
			this.getActiveBandEditPanel().CellCommand_Copy();
		}

		private void menuPaste_Click(object sender, System.EventArgs e)
		{
			this.getActiveBandEditPanel().CellCommand_Paste();
		}

		private void menuOpenHyperlink_Click(object sender, System.EventArgs e)
		{
			this.getActiveBandEditPanel().CellComment_OpenLinkedNut();
		}

		private void eLaunch_Click(object sender, System.EventArgs e)
		{
			// Opens the report in a results-only window through the window manager.
			this.nutWindowManager.OpenNutWindow( this.reportNut, null, NutEditingContext.ResultsOnly, null, null);
		}

		private void ReportEditForm_SizeChanged(object sender, System.EventArgs e)
		{
			this.positionMarginControls();
		}

		/// <summary>
		/// On the Contents tab, the gray bar shows the usable width: paper width minus both
		/// margins, using height when landscape. Letter portrait 850 - 100 - 100 gives 650 pixels.
		/// </summary>
		private void eTabs_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if( this.eTabs.SelectedTab == this.eStretchPage) 
			{
				this.eContentWidthPanel.Left = 32;
				int paperWidth = (this.eLandscape.Checked) ? this.reportNut.PaperSize.Height : this.reportNut.PaperSize.Width;
				this.eContentWidthPanel.Width = 
					(paperWidth - this.reportNut.Margins.Left - this.reportNut.Margins.Right) * PIXELSPERINCH / 100;
			}
		}

		private void eHelp_Click(object sender, System.EventArgs e)
		{
			hintSink.HelpProvider_GetHelp( "report", null);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only designer components are disposed here; base.Dispose runs in every case.
			if( disposing)
			{
				if(components != null) components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportEditForm));
			this.eTabs = new System.Windows.Forms.TabControl();
			this.eGeneralPage = new System.Windows.Forms.TabPage();
			this.eParams = new Alrivio.Forms.ParamListPanel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.eComment = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.eName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.eTemplatePage = new System.Windows.Forms.TabPage();
			this.eTemplateScrollPanel = new Alrivio.Forms.AutoScrollPanel();
			this.eTemplateBand = new Alrivio.Forms.BandEditPanel();
			this.panel6 = new System.Windows.Forms.Panel();
			this.eVertMargins = new Alrivio.Forms.VRangeSlider();
			this.panel5 = new System.Windows.Forms.Panel();
			this.eHorzMargins = new Alrivio.Forms.HRangeSlider();
			this.panel4 = new System.Windows.Forms.Panel();
			this.eLandscape = new DevExpress.XtraEditors.CheckEdit();
			this.label12 = new System.Windows.Forms.Label();
			this.ePaperSize = new DevExpress.XtraEditors.ComboBoxEdit();
			this.label4 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.ePaperWidth = new DevExpress.XtraEditors.TextEdit();
			this.ePaperHeight = new DevExpress.XtraEditors.TextEdit();
			this.label8 = new System.Windows.Forms.Label();
			this.bandEditMenu2 = new Alrivio.Forms.BandEditMenu();
			this.eStretchPage = new System.Windows.Forms.TabPage();
			this.eStretchScrollPanel = new Alrivio.Forms.AutoScrollPanel();
			this.eContentWidthPanel = new System.Windows.Forms.Panel();
			this.label13 = new System.Windows.Forms.Label();
			this.eStretchBand = new Alrivio.Forms.BandEditPanel();
			this.eBandMenu_Stretch = new Alrivio.Forms.BandEditMenu();
			this.panel1 = new System.Windows.Forms.Panel();
			this.eLaunch = new System.Windows.Forms.Button();
			this.eBandMenu = new System.Windows.Forms.ContextMenu();
			this.menuLeft = new System.Windows.Forms.MenuItem();
			this.menuCenter = new System.Windows.Forms.MenuItem();
			this.menuRight = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menuInsert = new System.Windows.Forms.MenuItem();
			this.menuInsertText = new System.Windows.Forms.MenuItem();
			this.menuInsertImage = new System.Windows.Forms.MenuItem();
			this.menuInsertNested = new System.Windows.Forms.MenuItem();
			this.menuInsertParam = new System.Windows.Forms.MenuItem();
			this.menuInsertFormula = new System.Windows.Forms.MenuItem();
			this.menuCut = new System.Windows.Forms.MenuItem();
			this.menuCopy = new System.Windows.Forms.MenuItem();
			this.menuPaste = new System.Windows.Forms.MenuItem();
			this.menuItem10 = new System.Windows.Forms.MenuItem();
			this.menuFont = new System.Windows.Forms.MenuItem();
			this.menuClearStyle = new System.Windows.Forms.MenuItem();
			this.menuBackground = new System.Windows.Forms.MenuItem();
			this.menuClearBackground = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuHyperlink = new System.Windows.Forms.MenuItem();
			this.menuOpenHyperlink = new System.Windows.Forms.MenuItem();
			this.menuGrowtoFit = new System.Windows.Forms.MenuItem();
			this.eInsertMenu = new System.Windows.Forms.ContextMenu();
			this.menuInsertText2 = new System.Windows.Forms.MenuItem();
			this.menuInsertImage2 = new System.Windows.Forms.MenuItem();
			this.menuInsertNest2 = new System.Windows.Forms.MenuItem();
			this.menuInsertParam2 = new System.Windows.Forms.MenuItem();
			this.menuInsertFormula2 = new System.Windows.Forms.MenuItem();
			this.eHelp = new Alrivio.Forms.HelpButton();
			this.eTabs.SuspendLayout();
			this.eGeneralPage.SuspendLayout();
			this.panel3.SuspendLayout();
			this.eTemplatePage.SuspendLayout();
			this.eTemplateScrollPanel.SuspendLayout();
			this.panel6.SuspendLayout();
			this.panel5.SuspendLayout();
			this.panel4.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.eLandscape.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ePaperSize.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ePaperWidth.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ePaperHeight.Properties)).BeginInit();
			this.eStretchPage.SuspendLayout();
			this.eStretchScrollPanel.SuspendLayout();
			this.eContentWidthPanel.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// eTabs
			// 
			this.eTabs.Controls.Add(this.eGeneralPage);
			this.eTabs.Controls.Add(this.eTemplatePage);
			this.eTabs.Controls.Add(this.eStretchPage);
			this.eTabs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.eTabs.Location = new System.Drawing.Point(0, 0);
			this.eTabs.Name = "eTabs";
			this.eTabs.SelectedIndex = 0;
			this.eTabs.Size = new System.Drawing.Size(690, 404);
			this.eTabs.TabIndex = 0;
			this.eTabs.SelectedIndexChanged += new System.EventHandler(this.eTabs_SelectedIndexChanged);
			// 
			// eGeneralPage
			// 
			this.eGeneralPage.Controls.Add(this.eParams);
			this.eGeneralPage.Controls.Add(this.panel3);
			this.eGeneralPage.Location = new System.Drawing.Point(4, 22);
			this.eGeneralPage.Name = "eGeneralPage";
			this.eGeneralPage.Padding = new System.Windows.Forms.Padding(3);
			this.eGeneralPage.Size = new System.Drawing.Size(682, 378);
			this.eGeneralPage.TabIndex = 0;
			this.eGeneralPage.Text = "General";
			this.eGeneralPage.UseVisualStyleBackColor = true;
			// 
			// eParams
			// 
			this.eParams.Dock = System.Windows.Forms.DockStyle.Fill;
			this.eParams.Location = new System.Drawing.Point(3, 70);
			this.eParams.Name = "eParams";
			this.eParams.Size = new System.Drawing.Size(676, 305);
			this.eParams.TabIndex = 6;
			this.eParams.Changed += new System.EventHandler(this.eParams_Changed);
			// 
			// panel3
			// 
			this.panel3.AutoSize = true;
			this.panel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.panel3.Controls.Add(this.label1);
			this.panel3.Controls.Add(this.eComment);
			this.panel3.Controls.Add(this.label3);
			this.panel3.Controls.Add(this.eName);
			this.panel3.Controls.Add(this.label2);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel3.Location = new System.Drawing.Point(3, 3);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(676, 67);
			this.panel3.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(5, 54);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(60, 13);
			this.label1.TabIndex = 17;
			this.label1.Text = "Parameters";
			// 
			// eComment
			// 
			this.eComment.Location = new System.Drawing.Point(74, 24);
			this.eComment.Name = "eComment";
			this.eComment.Size = new System.Drawing.Size(322, 20);
			this.eComment.TabIndex = 15;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(2, 0);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(38, 13);
			this.label3.TabIndex = 12;
			this.label3.Text = "Name:";
			// 
			// eName
			// 
			this.eName.Location = new System.Drawing.Point(74, 0);
			this.eName.MaxLength = 32;
			this.eName.Name = "eName";
			this.eName.Size = new System.Drawing.Size(184, 20);
			this.eName.TabIndex = 13;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(2, 24);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(54, 13);
			this.label2.TabIndex = 14;
			this.label2.Text = "Comment:";
			// 
			// eTemplatePage
			// 
			this.eTemplatePage.Controls.Add(this.eTemplateScrollPanel);
			this.eTemplatePage.Controls.Add(this.panel6);
			this.eTemplatePage.Controls.Add(this.panel5);
			this.eTemplatePage.Controls.Add(this.panel4);
			this.eTemplatePage.Controls.Add(this.bandEditMenu2);
			this.eTemplatePage.Location = new System.Drawing.Point(4, 22);
			this.eTemplatePage.Name = "eTemplatePage";
			this.eTemplatePage.Padding = new System.Windows.Forms.Padding(3);
			this.eTemplatePage.Size = new System.Drawing.Size(682, 378);
			this.eTemplatePage.TabIndex = 1;
			this.eTemplatePage.Text = "Page Template";
			this.eTemplatePage.UseVisualStyleBackColor = true;
			// 
			// eTemplateScrollPanel
			// 
			this.eTemplateScrollPanel.AutoScroll = true;
			this.eTemplateScrollPanel.BackColor = System.Drawing.Color.PaleGoldenrod;
			this.eTemplateScrollPanel.Controls.Add(this.eTemplateBand);
			this.eTemplateScrollPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.eTemplateScrollPanel.Location = new System.Drawing.Point(13, 53);
			this.eTemplateScrollPanel.Name = "eTemplateScrollPanel";
			this.eTemplateScrollPanel.Size = new System.Drawing.Size(666, 271);
			this.eTemplateScrollPanel.TabIndex = 16;
			this.eTemplateScrollPanel.Scroll += new System.Windows.Forms.ScrollEventHandler(this.eTemplateScrollPanel_Scroll);
			// 
			// eTemplateBand
			// 
			this.eTemplateBand.BackColor = System.Drawing.Color.White;
			this.eTemplateBand.BandController = null;
			this.eTemplateBand.Location = new System.Drawing.Point(0, 0);
			this.eTemplateBand.Name = "eTemplateBand";
			this.eTemplateBand.Size = new System.Drawing.Size(191, 131);
			this.eTemplateBand.TabIndex = 1;
			this.eTemplateBand.Text = "BandEditPanel1";
			this.eTemplateBand.FocusRectChanged += new Alrivio.Forms.BandEditEventHandler(this.anyBand_FocusRectChanged);
			this.eTemplateBand.KeyDown += new System.Windows.Forms.KeyEventHandler(this.anyBand_KeyDown);
			// 
			// panel6
			// 
			this.panel6.Controls.Add(this.eVertMargins);
			this.panel6.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel6.Location = new System.Drawing.Point(3, 53);
			this.panel6.Name = "panel6";
			this.panel6.Size = new System.Drawing.Size(10, 271);
			this.panel6.TabIndex = 19;
			// 
			// eVertMargins
			// 
			this.eVertMargins.BackColor = System.Drawing.SystemColors.ControlDark;
			this.eVertMargins.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.eVertMargins.Location = new System.Drawing.Point(0, 0);
			this.eVertMargins.LowerSliderValue = 32;
			this.eVertMargins.Name = "eVertMargins";
			this.eVertMargins.Size = new System.Drawing.Size(10, 131);
			this.eVertMargins.TabIndex = 10;
			this.eVertMargins.UpperSliderValue = 32;
			this.eVertMargins.DraggedByUser += new System.EventHandler(this.eitherMargins_DraggedByUser);
			// 
			// panel5
			// 
			this.panel5.Controls.Add(this.eHorzMargins);
			this.panel5.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel5.Location = new System.Drawing.Point(3, 43);
			this.panel5.Name = "panel5";
			this.panel5.Size = new System.Drawing.Size(676, 10);
			this.panel5.TabIndex = 18;
			// 
			// eHorzMargins
			// 
			this.eHorzMargins.BackColor = System.Drawing.SystemColors.ControlDark;
			this.eHorzMargins.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.eHorzMargins.LeftSliderValue = 55;
			this.eHorzMargins.Location = new System.Drawing.Point(0, 0);
			this.eHorzMargins.Name = "eHorzMargins";
			this.eHorzMargins.RightSliderValue = 55;
			this.eHorzMargins.Size = new System.Drawing.Size(191, 10);
			this.eHorzMargins.TabIndex = 9;
			this.eHorzMargins.DraggedByUser += new System.EventHandler(this.eitherMargins_DraggedByUser);
			// 
			// panel4
			// 
			this.panel4.Controls.Add(this.eLandscape);
			this.panel4.Controls.Add(this.label12);
			this.panel4.Controls.Add(this.ePaperSize);
			this.panel4.Controls.Add(this.label4);
			this.panel4.Controls.Add(this.label7);
			this.panel4.Controls.Add(this.label11);
			this.panel4.Controls.Add(this.ePaperWidth);
			this.panel4.Controls.Add(this.ePaperHeight);
			this.panel4.Controls.Add(this.label8);
			this.panel4.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel4.Location = new System.Drawing.Point(3, 3);
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(676, 40);
			this.panel4.TabIndex = 17;
			// 
			// eLandscape
			// 
			this.eLandscape.Location = new System.Drawing.Point(428, 4);
			this.eLandscape.Name = "eLandscape";
			this.eLandscape.Properties.Caption = "Landscape";
			this.eLandscape.Size = new System.Drawing.Size(111, 19);
			this.eLandscape.TabIndex = 12;
			this.eLandscape.EditValueChanged += new System.EventHandler(this.eLandscape_EditValueChanged);
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new System.Drawing.Point(7, 23);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(567, 13);
			this.label12.TabIndex = 11;
			this.label12.Text = "Cells shown here will appear on each page. Gray bars represent the page size. Dra" +
				"g dark gray bars to set data margins.";
			// 
			// ePaperSize
			// 
			this.ePaperSize.EditValue = "comboBoxEdit1";
			this.ePaperSize.Location = new System.Drawing.Point(70, 3);
			this.ePaperSize.Name = "ePaperSize";
			this.ePaperSize.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.ePaperSize.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
			this.ePaperSize.Size = new System.Drawing.Size(146, 20);
			this.ePaperSize.TabIndex = 3;
			this.ePaperSize.EditValueChanged += new System.EventHandler(this.ePaperSize_EditValueChanged);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(4, 6);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(59, 13);
			this.label4.TabIndex = 2;
			this.label4.Text = "Paper size:";
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(222, 6);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(35, 13);
			this.label7.TabIndex = 4;
			this.label7.Text = "Width";
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(403, 7);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(18, 13);
			this.label11.TabIndex = 8;
			this.label11.Text = "in.";
			// 
			// ePaperWidth
			// 
			this.ePaperWidth.EditValue = "";
			this.ePaperWidth.Location = new System.Drawing.Point(264, 2);
			this.ePaperWidth.Name = "ePaperWidth";
			this.ePaperWidth.Size = new System.Drawing.Size(38, 20);
			this.ePaperWidth.TabIndex = 5;
			this.ePaperWidth.Leave += new System.EventHandler(this.ePaperWidthOrHeight_Leave);
			// 
			// ePaperHeight
			// 
			this.ePaperHeight.EditValue = "";
			this.ePaperHeight.Location = new System.Drawing.Point(359, 3);
			this.ePaperHeight.Name = "ePaperHeight";
			this.ePaperHeight.Size = new System.Drawing.Size(38, 20);
			this.ePaperHeight.TabIndex = 7;
			this.ePaperHeight.Leave += new System.EventHandler(this.ePaperWidthOrHeight_Leave);
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(307, 7);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(46, 13);
			this.label8.TabIndex = 6;
			this.label8.Text = "x Height";
			// 
			// bandEditMenu2
			// 
			this.bandEditMenu2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.bandEditMenu2.Location = new System.Drawing.Point(3, 324);
			this.bandEditMenu2.Name = "bandEditMenu2";
			this.bandEditMenu2.Size = new System.Drawing.Size(676, 51);
			this.bandEditMenu2.TabIndex = 20;
			this.bandEditMenu2.MenuCommand += new System.Windows.Forms.KeyEventHandler(this.anyBand_KeyDown);
			// 
			// eStretchPage
			// 
			this.eStretchPage.Controls.Add(this.eStretchScrollPanel);
			this.eStretchPage.Controls.Add(this.eBandMenu_Stretch);
			this.eStretchPage.Location = new System.Drawing.Point(4, 22);
			this.eStretchPage.Name = "eStretchPage";
			this.eStretchPage.Padding = new System.Windows.Forms.Padding(3);
			this.eStretchPage.Size = new System.Drawing.Size(682, 378);
			this.eStretchPage.TabIndex = 2;
			this.eStretchPage.Text = "Contents";
			this.eStretchPage.UseVisualStyleBackColor = true;
			// 
			// eStretchScrollPanel
			// 
			this.eStretchScrollPanel.AutoScroll = true;
			this.eStretchScrollPanel.BackColor = System.Drawing.Color.PaleGoldenrod;
			this.eStretchScrollPanel.Controls.Add(this.eContentWidthPanel);
			this.eStretchScrollPanel.Controls.Add(this.eStretchBand);
			this.eStretchScrollPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.eStretchScrollPanel.Location = new System.Drawing.Point(3, 3);
			this.eStretchScrollPanel.Name = "eStretchScrollPanel";
			this.eStretchScrollPanel.Size = new System.Drawing.Size(676, 321);
			this.eStretchScrollPanel.TabIndex = 17;
			// 
			// eContentWidthPanel
			// 
			this.eContentWidthPanel.BackColor = System.Drawing.Color.Gray;
			this.eContentWidthPanel.Controls.Add(this.label13);
			this.eContentWidthPanel.Location = new System.Drawing.Point(0, 0);
			this.eContentWidthPanel.Name = "eContentWidthPanel";
			this.eContentWidthPanel.Size = new System.Drawing.Size(200, 13);
			this.eContentWidthPanel.TabIndex = 2;
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.ForeColor = System.Drawing.Color.White;
			this.label13.Location = new System.Drawing.Point(3, 0);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(101, 13);
			this.label13.TabIndex = 0;
			this.label13.Text = "Max. Content Width";
			// 
			// eStretchBand
			// 
			this.eStretchBand.BackColor = System.Drawing.Color.White;
			this.eStretchBand.BandController = null;
			this.eStretchBand.Location = new System.Drawing.Point(0, 14);
			this.eStretchBand.Name = "eStretchBand";
			this.eStretchBand.Size = new System.Drawing.Size(191, 131);
			this.eStretchBand.TabIndex = 1;
			this.eStretchBand.Text = "BandEditPanel1";
			this.eStretchBand.FocusRectChanged += new Alrivio.Forms.BandEditEventHandler(this.anyBand_FocusRectChanged);
			this.eStretchBand.KeyDown += new System.Windows.Forms.KeyEventHandler(this.anyBand_KeyDown);
			// 
			// eBandMenu_Stretch
			// 
			this.eBandMenu_Stretch.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.eBandMenu_Stretch.Location = new System.Drawing.Point(3, 324);
			this.eBandMenu_Stretch.Name = "eBandMenu_Stretch";
			this.eBandMenu_Stretch.Size = new System.Drawing.Size(676, 51);
			this.eBandMenu_Stretch.TabIndex = 18;
			this.eBandMenu_Stretch.MenuCommand += new System.Windows.Forms.KeyEventHandler(this.anyBand_KeyDown);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.eHelp);
			this.panel1.Controls.Add(this.eLaunch);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 404);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(690, 30);
			this.panel1.TabIndex = 1;
			// 
			// eLaunch
			// 
			this.eLaunch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.eLaunch.Location = new System.Drawing.Point(557, 3);
			this.eLaunch.Name = "eLaunch";
			this.eLaunch.Size = new System.Drawing.Size(121, 23);
			this.eLaunch.TabIndex = 0;
			this.eLaunch.Text = "&View Results";
			this.eLaunch.UseVisualStyleBackColor = true;
			this.eLaunch.Click += new System.EventHandler(this.eLaunch_Click);
			// 
			// eBandMenu
			// 
			this.eBandMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuLeft,
            this.menuCenter,
            this.menuRight,
            this.menuItem6,
            this.menuInsert,
            this.menuCut,
            this.menuCopy,
            this.menuPaste,
            this.menuItem10,
            this.menuFont,
            this.menuClearStyle,
            this.menuBackground,
            this.menuClearBackground,
            this.menuItem1,
            this.menuHyperlink,
            this.menuOpenHyperlink,
            this.menuGrowtoFit});
			// 
			// menuLeft
			// 
			this.menuLeft.Index = 0;
			this.menuLeft.Shortcut = System.Windows.Forms.Shortcut.CtrlL;
			this.menuLeft.Text = "&Left";
			this.menuLeft.Click += new System.EventHandler(this.btnLeft_Click);
			// 
			// menuCenter
			// 
			this.menuCenter.Index = 1;
			this.menuCenter.Shortcut = System.Windows.Forms.Shortcut.CtrlE;
			this.menuCenter.Text = "C&enter";
			this.menuCenter.Click += new System.EventHandler(this.btnCenter_Click);
			// 
			// menuRight
			// 
			this.menuRight.Index = 2;
			this.menuRight.Shortcut = System.Windows.Forms.Shortcut.CtrlR;
			this.menuRight.Text = "&Right";
			this.menuRight.Click += new System.EventHandler(this.btnRight_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 3;
			this.menuItem6.Text = "-";
			// 
			// menuInsert
			// 
			this.menuInsert.Index = 4;
			this.menuInsert.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuInsertText,
            this.menuInsertImage,
            this.menuInsertNested,
            this.menuInsertParam,
            this.menuInsertFormula});
			this.menuInsert.Text = "&Insert";
			// 
			// menuInsertText
			// 
			this.menuInsertText.Index = 0;
			this.menuInsertText.Text = "&Text";
			this.menuInsertText.Click += new System.EventHandler(this.menuInsertText_Click);
			// 
			// menuInsertImage
			// 
			this.menuInsertImage.Index = 1;
			this.menuInsertImage.Text = "&Image";
			this.menuInsertImage.Click += new System.EventHandler(this.menuInsertImage_Click);
			// 
			// menuInsertNested
			// 
			this.menuInsertNested.Index = 2;
			this.menuInsertNested.Text = "&Nested Building Block";
			this.menuInsertNested.Click += new System.EventHandler(this.menuInsertNested_Click);
			// 
			// menuInsertParam
			// 
			this.menuInsertParam.Index = 3;
			this.menuInsertParam.Text = "&Parameter";
			this.menuInsertParam.Click += new System.EventHandler(this.menuInsertParam_Click);
			// 
			// menuInsertFormula
			// 
			this.menuInsertFormula.Index = 4;
			this.menuInsertFormula.Text = "&Formula";
			this.menuInsertFormula.Click += new System.EventHandler(this.menuInsertFormula_Click);
			// 
			// menuCut
			// 
			this.menuCut.Index = 5;
			this.menuCut.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
			this.menuCut.Text = "Cut";
			this.menuCut.Click += new System.EventHandler(this.menuCut_Click);
			// 
			// menuCopy
			// 
			this.menuCopy.Index = 6;
			this.menuCopy.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
			this.menuCopy.Text = "&Copy";
			this.menuCopy.Click += new System.EventHandler(this.menuCopy_Click);
			// 
			// menuPaste
			// 
			this.menuPaste.Index = 7;
			this.menuPaste.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
			this.menuPaste.Text = "&Paste";
			this.menuPaste.Click += new System.EventHandler(this.menuPaste_Click);
			// 
			// menuItem10
			// 
			this.menuItem10.Index = 8;
			this.menuItem10.Text = "-";
			// 
			// menuFont
			// 
			this.menuFont.Index = 9;
			this.menuFont.Shortcut = System.Windows.Forms.Shortcut.CtrlF;
			this.menuFont.Text = "&Font...";
			this.menuFont.Click += new System.EventHandler(this.btnFont_Click);
			// 
			// menuClearStyle
			// 
			this.menuClearStyle.Index = 10;
			this.menuClearStyle.Shortcut = System.Windows.Forms.Shortcut.CtrlK;
			this.menuClearStyle.Text = "Clear Font";
			this.menuClearStyle.Click += new System.EventHandler(this.menuClearFont_Click);
			// 
			// menuBackground
			// 
			this.menuBackground.Index = 11;
			this.menuBackground.Shortcut = System.Windows.Forms.Shortcut.CtrlB;
			this.menuBackground.Text = "&Background/Borders...";
			this.menuBackground.Click += new System.EventHandler(this.btnStyle_Click);
			// 
			// menuClearBackground
			// 
			this.menuClearBackground.Index = 12;
			this.menuClearBackground.Text = "Clear Background/Borders";
			this.menuClearBackground.Click += new System.EventHandler(this.menuClearBackground_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 13;
			this.menuItem1.Text = "-";
			// 
			// menuHyperlink
			// 
			this.menuHyperlink.Index = 14;
			this.menuHyperlink.Text = "Nest/Lin&k Properties...";
			this.menuHyperlink.Click += new System.EventHandler(this.menuHyperlink_Click);
			// 
			// menuOpenHyperlink
			// 
			this.menuOpenHyperlink.Index = 15;
			this.menuOpenHyperlink.Text = "&Open Nest/Link Item";
			this.menuOpenHyperlink.Click += new System.EventHandler(this.menuOpenHyperlink_Click);
			// 
			// menuGrowtoFit
			// 
			this.menuGrowtoFit.Index = 16;
			this.menuGrowtoFit.Text = "&Grow to Fit...";
			this.menuGrowtoFit.Click += new System.EventHandler(this.menuGrowtoFit_Click);
			// 
			// eInsertMenu
			// 
			this.eInsertMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuInsertText2,
            this.menuInsertImage2,
            this.menuInsertNest2,
            this.menuInsertParam2,
            this.menuInsertFormula2});
			// 
			// menuInsertText2
			// 
			this.menuInsertText2.Index = 0;
			this.menuInsertText2.Text = "&Text";
			this.menuInsertText2.Click += new System.EventHandler(this.menuInsertText_Click);
			// 
			// menuInsertImage2
			// 
			this.menuInsertImage2.Index = 1;
			this.menuInsertImage2.Text = "&Image";
			this.menuInsertImage2.Click += new System.EventHandler(this.menuInsertImage_Click);
			// 
			// menuInsertNest2
			// 
			this.menuInsertNest2.Index = 2;
			this.menuInsertNest2.Text = "&Nested Building Block";
			this.menuInsertNest2.Click += new System.EventHandler(this.menuInsertNested_Click);
			// 
			// menuInsertParam2
			// 
			this.menuInsertParam2.Index = 3;
			this.menuInsertParam2.Text = "&Parameter";
			this.menuInsertParam2.Click += new System.EventHandler(this.menuInsertParam_Click);
			// 
			// menuInsertFormula2
			// 
			this.menuInsertFormula2.Index = 4;
			this.menuInsertFormula2.Text = "&Formula";
			this.menuInsertFormula2.Click += new System.EventHandler(this.menuInsertFormula_Click);
			// 
			// eHelp
			// 
			this.eHelp.AutoSize = true;
			this.eHelp.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.eHelp.Location = new System.Drawing.Point(3, 6);
			this.eHelp.Name = "eHelp";
			this.eHelp.Size = new System.Drawing.Size(24, 21);
			this.eHelp.TabIndex = 17;
			this.eHelp.Click += new System.EventHandler(this.eHelp_Click);
			// 
			// ReportEditForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(690, 434);
			this.Controls.Add(this.eTabs);
			this.Controls.Add(this.panel1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "ReportEditForm";
			this.Text = "ReportEditForm";
			this.SizeChanged += new System.EventHandler(this.ReportEditForm_SizeChanged);
			this.eTabs.ResumeLayout(false);
			this.eGeneralPage.ResumeLayout(false);
			this.eGeneralPage.PerformLayout();
			this.panel3.ResumeLayout(false);
			this.panel3.PerformLayout();
			this.eTemplatePage.ResumeLayout(false);
			this.eTemplateScrollPanel.ResumeLayout(false);
			this.panel6.ResumeLayout(false);
			this.panel5.ResumeLayout(false);
			this.panel4.ResumeLayout(false);
			this.panel4.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.eLandscape.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ePaperSize.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ePaperWidth.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ePaperHeight.Properties)).EndInit();
			this.eStretchPage.ResumeLayout(false);
			this.eStretchScrollPanel.ResumeLayout(false);
			this.eContentWidthPanel.ResumeLayout(false);
			this.eContentWidthPanel.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
