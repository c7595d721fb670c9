/*
 * Edits a label-printing item in a tabbed form: name, comment, data source, paper and label sizes
 * on the General tab, the label's cell layout on the Layout tab, and the choice of records and
 * print run on the Print tab. Sizes are kept on the nut in hundredths of an inch and shown in
 * inches. Execute loads the nut into the controls, and the change handlers write edits back and
 * mark the nut dirty. The shared changedInCode flag keeps handlers from reacting to values the
 * code sets itself. The data manager and print controller are built only when columns or preview
 * results are needed, and are dropped again when the data source changes.
 */
namespace Alrivio.Forms {
  using System;
  using System.Drawing;
  using System.ComponentModel;
  using System.Windows.Forms;
  using System.Drawing.Drawing2D;
  using System.Drawing.Imaging;
  using System.Drawing.Printing;
  using Alrivio.Data;
  using Alrivio.Util;

  public class LabelPrintEditForm : NutFormBase {
    /// <summary>
    /// Scales the nut's hundredth-inch label sizes to the screen widths of the gray ruler panels on
    /// the Layout tab.
    /// </summary>
    public const int PIXELSPERINCH = 100; // arbitrary design

    protected LabelPrintNut labelNut;

    /// <summary>
    /// While true, the control change handlers return at once, so values written by code are not
    /// taken as user edits and do not mark the nut dirty.
    /// </summary>
    protected bool changedInCode = false;
    /// <summary>
    /// Read once in the constructor from a new PrintDocument's printer settings. Its entries fill
    /// the paper-size combo, and a chosen name is matched back against them.
    /// </summary>
    protected PrinterSettings.PaperSizeCollection allPaperSizes;
    protected AxParameterShed paramShed;
    protected AxArgumentSet paramArgs;
    protected int nAcross;
    protected int nDown;
    /// <summary>
    /// Set only when Execute arrives from a link in the DesignFirst context. When present,
    /// createDataManager uses it in place of the nut's own data source.
    /// </summary>
    protected NutDataSource dataSourceOverride;

    /// <summary>
    /// Built on first use by createDataManager and set back to null when the data source changes,
    /// so the next use queries again.
    /// </summary>
    protected DataManager dataManager;
    /// <summary>
    /// Created by loadResults. setupStock and ePrint_Click use it, so the Print tab must have
    /// loaded results first.
    /// </summary>
    protected LabelPrintController printController;
    #region Windows Form Designer generated code
    private MenuItem menuInsertImage;
    private MenuItem menuInsertText;
    private MenuItem menuInsert;
    private MenuItem menuInsertNested;
    private MenuItem menuInsertParam;
    private MenuItem menuInsertFormula;
    private MenuItem menuCut;
    private MenuItem menuItem6;
    private ContextMenu eBandMenu;
    private MenuItem menuLeft;
    private MenuItem menuCenter;
    private MenuItem menuRight;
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
    private MenuItem menuInsertText2;
    private ContextMenu eInsertMenu;
    private MenuItem menuInsertImage2;
    private MenuItem menuInsertNest2;
    private MenuItem menuInsertParam2;
    private MenuItem menuInsertFormula2;
    private AutoScrollPanel eScrollPanel;

    private BandEditPanel eLabelBand;
    private System.Windows.Forms.Label label2;

    private System.Windows.Forms.TabPage eLayoutPage;
    private BandEditMenu eBandEditMenu;
    private System.Windows.Forms.TabPage eGeneralPage;
    private System.Windows.Forms.TextBox eComment;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.TextBox eName;
    private System.Windows.Forms.TabControl eTabs;
    private System.Windows.Forms.TabPage ePrintPage;
    private System.Windows.Forms.GroupBox groupBox1;
    private NutDataSourcePanel eDataSource;
    private System.Windows.Forms.GroupBox groupBox2;
    private DevExpress.XtraEditors.CheckEdit eLandscape;
    private DevExpress.XtraEditors.ComboBoxEdit ePaperSize;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.Label label11;
    private DevExpress.XtraEditors.TextEdit ePaperWidth;
    private DevExpress.XtraEditors.TextEdit ePaperHeight;
    private System.Windows.Forms.Label label8;
    private System.Windows.Forms.GroupBox groupBox3;
    private System.Windows.Forms.Label label14;
    private System.Windows.Forms.Label label12;
    private System.Windows.Forms.Label label10;
    private System.Windows.Forms.Label label6;
    private DevExpress.XtraEditors.TextEdit eVertSpacing;
    private System.Windows.Forms.Label label9;
    private DevExpress.XtraEditors.TextEdit eHorzSpacing;
    private System.Windows.Forms.Label label1;
    private DevExpress.XtraEditors.TextEdit eLabelHeight;
    private System.Windows.Forms.Label label5;
    private DevExpress.XtraEditors.TextEdit eLabelWidth;
    private System.Windows.Forms.Label eLabelsPerPage;
    private System.Windows.Forms.Label label15;
    private System.Windows.Forms.Panel eContentHeightPanel;
    private System.Windows.Forms.Panel eContentWidthPanel;
    private System.Windows.Forms.Label label17;
    private System.ComponentModel.IContainer components;
    private MenuItem menuDataPrompts;
    private MenuItem menuItem2;
    private Panel panel1;
    private Label label13;
    private CheckedListBox ePreviewList;
    private Splitter splitter1;
    private Label label18;
    private Label label16;
    private LinkLabel eReload;
    private NumericUpDown eStartRow;
    private Label label21;
    private Label label19;
    private Label label20;
    private Label label23;
    private Label label22;
    private Label ePaperCountLabel;
    private Button ePrint;
    private CheckBox ePreview;
    private LinkLabel ePreviewSelectNone;
    private LinkLabel ePreviewSelectAll;
    private Label label24;
    private MenuItem menuGrowToFit;
    private HelpButton eHelp;

    /// <summary>
    /// Paper sizes come from the printer settings of a fresh PrintDocument, the same source Execute
    /// uses for the default paper size.
    /// </summary>
    public LabelPrintEditForm() {
      InitializeComponent();
      PrintDocument probe = new PrintDocument();
      this.allPaperSizes = probe.PrinterSettings.PaperSizes;
    }

    /// <summary>
    /// Loads the nut into every control while changedInCode is true, so the EditValueChanged
    /// handlers fired by these assignments do nothing. The finally block clears the flag and calls
    /// base.Execute even if loading throws.
    /// </summary>
    override public void Execute(NutEditingContext editingContext, NutGroup group, NutBase nut, Form mdi, INutWindowManager nutWindowManager, IHelpProvider hintSink, AxArgumentSet paramArgs, Hyperlink hy) {
      try {
        this.labelNut = (LabelPrintNut) nut;
        this.changedInCode = true;
        this.nutGroup = group;
        this.paramArgs = paramArgs;
        this.paramShed = new AxParameterShed();

        // A nut without a band gets an empty one, so the band controller and the cell loop below
        // always have a band to work with.
        if (this.labelNut.LabelBand == null) {
          this.labelNut.LabelBand = new Band();
        }

        // if we came in from a link item, the datasource expression in
        // the link node takes precedence. This will typically not work
        // but it's a convenient design time behavior.
        if (null != hy && editingContext == NutEditingContext.DesignFirst) {
          this.dataSourceOverride = hy.DataSourceOverride;
        }

        // set up the label's bandcontroller.

        NullNestedScrollBarProvider scrollProvider = new NullNestedScrollBarProvider();
        // The controller is attached before Initialize and before cells are added, because AddCell
        // and Pack below work through it.
        this.eLabelBand.BandController = new ListBandController(this.labelNut.LabelBand, this.Font, false, scrollProvider, true, true, this.nutGroup);
        // Every pack resizes the edit panel to the controller's preferred size, so the scroll
        // panel's scroll range follows the layout.
        this.eLabelBand.BandController.Packed += new EventHandler(this.labelBandController_Packed);
        this.eLabelBand.ContextMenu = this.eBandMenu;

        this.eLabelBand.Initialize(group, nut, nutWindowManager, hintSink, this.paramShed, null);

        this.eName.Text = nut.Name;
        this.eComment.Text = nut.Comment;
        // A nested item's name cannot be edited here.
        if (nut.IsNested) {
          eName.Enabled = false;
        }

        this.eDataSource.Init(this.nutGroup, nutWindowManager, this, this.labelNut);
        this.eDataSource.SetDataSource(this.labelNut.DataSource);

        // Initialize page- and label-size portion of form

        this.ePaperSize.Properties.Items.Clear();
        foreach(PaperSize itm in this.allPaperSizes) {
          this.ePaperSize.Properties.Items.Add(itm.PaperName);
        }

        // A nut with no paper size takes the default printer's default page size, so every later
        // step can rely on PaperSize being set.
        if (this.labelNut.PaperSize == null) {
          PrintDocument probe = new PrintDocument();
          this.labelNut.PaperSize = probe.PrinterSettings.DefaultPageSettings.PaperSize;
        }

        this.ePaperSize.Text = this.labelNut.PaperSize.PaperName;

        this.eLandscape.Checked = this.labelNut.Landscape;

        // Stored hundredths become inches for display. For example, 263 shows as "2.63".
        // labelSizeChanged reverses this conversion.
        this.eLabelWidth.Text = ((float)this.labelNut.LabelWidth/100f).ToString();
        this.eLabelHeight.Text = ((float)this.labelNut.LabelHeight/100f).ToString();
        this.eHorzSpacing.Text = ((float)this.labelNut.HorzSpacing/100f).ToString();
        this.eVertSpacing.Text = ((float)this.labelNut.VertSpacing/100f).ToString();

        // Passing false for the custom size and for dirtying fills the paper width and height
        // boxes and the labels-per-page text without marking the nut changed.
        this.handleChangedPageSize(false, 0, 0, false);

        foreach (CellBase entry in labelNut.LabelBand.Cells) {
          this.eLabelBand.AddCell(entry, false, false);
        }
        // Cells are added without repacking, then packed once, which raises Packed and sizes the
        // panel.
        this.eLabelBand.Pack();

        this.eTabs.SelectedTab = this.eGeneralPage;
      } finally {
        this.changedInCode = false;
        base.Execute(editingContext, group, nut, mdi, nutWindowManager, hintSink, paramArgs, hy);
      }
    }
    #endregion

    /// <summary>
    /// The override, when set, wins over the nut's data source. An invalid source or a failing
    /// factory call shows a message and returns false, leaving dataManager as it was.
    /// </summary>
    private bool createDataManager() {
      try {
        NutDataSource ds = this.labelNut.DataSource;
        if (this.dataSourceOverride != null) {
          ds = this.dataSourceOverride;
        }
        if (!ds.IsValid) {
          throw new Exception("Invalid data source");
        }
        this.dataManager = DataManager.CreateFromDataSource(ds, this.labelNut, this.paramShed, this.paramArgs, this.nutGroup);
        return true;
      } catch (Exception ex) {
        MessageForm.ShowOK(ex.Message, null, ex);
        return false;
      }
    } 

    /// <summary>
    /// Builds the data manager on demand. It returns an empty array when the manager cannot be
    /// built or column lookup throws, so the data-cell insert command gets no columns instead of an
    /// error.
    /// </summary>
    protected string[] getColNames() {
      if (null == this.dataManager && !this.createDataManager()) {
        return new string[0];
      }
      try {
        return this.dataManager.GetColumnNames(this.labelNut.DataSource.TableName);
      } catch {
        return new string[0];
      }
    }

    override protected void updateNutFromForm() {
      this.nut.Name = this.eName.Text;
      this.nut.Comment = this.eComment.Text;
    }

    /// <summary>
    /// With fromCustomSize set, the nut gets a new "Custom" size of the given hundredths. Otherwise
    /// the nut takes the printer size whose name matches the combo text, but only if that name
    /// differs from the current one. If no size has that name, PaperSize stays as it was. The paper
    /// boxes are then refilled from the nut. changedInCode is saved and restored rather than
    /// cleared, so a caller that had it set keeps it set.
    /// </summary>
    protected void handleChangedPageSize(bool fromCustomSize, int customWidth, int customHeight,  bool setDirtyOnChange) {

      bool save = this.changedInCode;
      this.changedInCode = true;
      if (fromCustomSize) {
        // Setting the combo text raises ePaperSize_EditValueChanged. The flag set above makes that
        // handler return, so it does not match "Custom" against the printer sizes.
        this.ePaperSize.Text = "Custom";
        if (setDirtyOnChange) {
          this.labelNut.SetDirty();
        }
        this.labelNut.PaperSize = new PaperSize("Custom", customWidth, customHeight);
      }
      else {
        if (this.ePaperSize.Text != this.labelNut.PaperSize.PaperName) {
          if (setDirtyOnChange) {
            this.labelNut.SetDirty();
          }
          for (int i = 0; i < this.allPaperSizes.Count; i++) {
            if (this.allPaperSizes[i].PaperName == this.ePaperSize.Text) {
              this.labelNut.PaperSize = this.allPaperSizes[i];
              break;
            }
          }
        }
      }

      int hh = this.labelNut.PaperSize.Height;
      int ww = this.labelNut.PaperSize.Width; ;

      // Rewriting the boxes from the nut drops any typed value that was not taken. For example,
      // 850 by 1100 shows as 8.5 and 11.
      this.ePaperWidth.Text = ((float)ww/100f).ToString();
      this.ePaperHeight.Text = ((float)hh/100f).ToString();

      if (this.labelNut.Landscape) {
        // swap x, y
        int t = hh;
        hh = ww;
        ww = t;
      }

      this.calcLabelsPerPage();

      this.changedInCode = save;
    }
    /// <summary>
    /// Shows columns x rows = total from LabelPrintController.CalcMetrics, for example "3 x 10 =
    /// 30".
    /// </summary>
    protected void calcLabelsPerPage() {

      int x, y;
      LabelPrintController.CalcMetrics(this.labelNut, out x, out y);
      this.eLabelsPerPage.Text = x.ToString() + " x " + y.ToString() + " = " + (x*y).ToString();
    }

    /// <summary>
    /// Dropping the data manager makes the next column lookup or preview load query the new source.
    /// </summary>
    private void eDataSource_Changed(object sender, System.EventArgs e) {
      if (this.changedInCode) {
        return;
      }
      this.labelNut.SetDirty();
      this.dataManager = null; // forget results
    }

    /// <summary>
    /// Each box is parsed as inches and truncated to hundredths. For example, "2.625" becomes 262.
    /// A box that fails to parse keeps the nut's current value. When all four values match the nut,
    /// nothing is marked dirty and nothing is recalculated.
    /// </summary>
    private void labelSizeChanged(object sender, EventArgs e) {
      if (this.changedInCode) {
        return;
      }
      int lw = this.labelNut.LabelWidth,
        lh = this.labelNut.LabelHeight,
        hs = this.labelNut.HorzSpacing,
        vs = this.labelNut.VertSpacing;

      float f;
      if (float.TryParse(this.eLabelWidth.Text, out f)) {
        lw = (int) (f * 100);
      }
      if (float.TryParse(this.eLabelHeight.Text, out f)) {
        lh = (int) (f * 100);
      }
      if (float.TryParse(this.eHorzSpacing.Text, out f)) {
        hs = (int) (f * 100);
      }
      if (float.TryParse(this.eVertSpacing.Text, out f)) {
        vs = (int) (f * 100);
      }

      if (lw == this.labelNut.LabelWidth && lh == this.labelNut.LabelHeight && hs == this.labelNut.HorzSpacing && vs == this.labelNut.VertSpacing) {
        return;
      }

      this.labelNut.SetDirty();
      this.labelNut.LabelWidth = lw;
      this.labelNut.LabelHeight = lh;
      this.labelNut.HorzSpacing = hs;
      this.labelNut.VertSpacing = vs;

      this.calcLabelsPerPage();

    }

    /// <summary>
    /// Only the box that lost focus is parsed. The other dimension keeps the nut's value. A
    /// difference of 2 hundredths or less counts as no change. For example, width 850 with "8.52"
    /// typed gives 852, a difference of 2, so nothing changes and the box is reset to 8.5. Typing
    /// "8.6" gives 860, which turns the page into a Custom size of 860 by the old height and marks
    /// the nut dirty.
    /// </summary>
    private void ePaperWidthOrHeight_Leave(object sender, System.EventArgs e) {
      if (this.changedInCode) {
        return;
      }
      bool setDirty = false;
      // convert visual form to hundredths of an inch
      int hh = this.labelNut.PaperSize.Height,
        ww = this.labelNut.PaperSize.Width;
      int hhh = hh, // form's copy, compare it with the real thing
        www = ww;

      if (sender == this.ePaperHeight) {
        float f;
        if (float.TryParse(this.ePaperHeight.Text, out f)) hhh = (int) (f * 100);
        setDirty |= (Math.Abs(hhh - hh) > 2);
      }
      if (sender == this.ePaperWidth) {
        float f;
        if (float.TryParse(this.ePaperWidth.Text, out f)) www = (int) (f * 100);
        setDirty |= (Math.Abs(www - ww) > 2);
      }

      this.handleChangedPageSize(setDirty, www, hhh, setDirty);
    }

    /// <summary>
    /// The nut is marked dirty only when the check state differs from the stored value. The refresh
    /// that follows never dirties.
    /// </summary>
    private void eLandscape_EditValueChanged(object sender, System.EventArgs e) {
      if (this.changedInCode) {
        return;
      }
      if (this.labelNut.Landscape != this.eLandscape.Checked) {
        this.labelNut.Landscape = this.eLandscape.Checked;
        this.labelNut.SetDirty();
      }

      this.handleChangedPageSize(false, 0, 0, false);
    }

    /// <summary>
    /// Dirtying is requested here, so a paper name that differs from the nut's marks the nut
    /// changed before the matching size is looked up.
    /// </summary>
    private void ePaperSize_EditValueChanged(object sender, System.EventArgs e) {
      if (this.changedInCode) {
        return;
      }

      this.handleChangedPageSize(false, 0, 0, true);
    }

    private void labelBandController_Packed(object sender, EventArgs e) {
      this.eLabelBand.Size = this.eLabelBand.BandController.PrefSize;
    }

    /// <summary>
    /// Converts the focus point from band coordinates to scroll-panel coordinates through screen
    /// coordinates. The panel then scrolls so the point stays at least 40 pixels inside the right
    /// and bottom edges and not past the left and top edges.
    /// </summary>
    private void anyBand_FocusRectChanged(BandEditPanel caller, int gridline, int x, int y) {

      Panel reel = this.eScrollPanel;

      Point bankSet = caller.PointToScreen(new Point(x, y));
      Point panelSet = reel.PointToClient(bankSet);
      Point oldy = reel.AutoScrollPosition;
      Point newy = oldy;

      const int MARGIN = 40;

      if (panelSet.X + MARGIN > reel.Width) {
        newy.X -= panelSet.X + MARGIN - reel.Width;
      }
      if (panelSet.X < 0) {
        newy.X -= panelSet.X;
      }

      if (panelSet.Y + MARGIN > reel.Height) {
        newy.Y -= panelSet.Y + MARGIN - reel.Height;
      }
      if (panelSet.Y < 0) {
        newy.Y -= panelSet.Y;
      }

      // AutoScrollPosition reads back as negative offsets but is set with positive ones, hence
      // Math.Abs. For example, at a read value of -100 with a point at X=570 in a 591-wide panel,
      // X moves by 570+40-591=19 to -119, and the scroll position is set to 119.
      if (!newy.Equals(oldy)) {
        newy.X = Math.Abs(newy.X);
        newy.Y = Math.Abs(newy.Y);
        reel.AutoScrollPosition = newy;
      }
    }

    /// <summary>
    /// Also receives the band edit menu's MenuCommand events, so menu buttons arrive here as key
    /// codes. Every check tests against the same band panel.
    /// </summary>
    private void anyBand_KeyDown(object sender, KeyEventArgs e) {
      BandEditPanel pan = (BandEditPanel) this.eLabelBand;

      if (e.KeyCode == System.Windows.Forms.Keys.Return) {
        bool replaced;
        pan.CellCommand_Open(null, out replaced);
        if (!replaced) {
          pan.Focus();
        }
        e.Handled = true;
      }
      if (e.KeyCode == System.Windows.Forms.Keys.Insert) {
        // show menu
        this.eInsertMenu.Show(pan, Point.Empty);
        e.Handled = true;
      }
      // Delete and Ctrl+Right form one if/else chain. Every other key is tested on its own, so
      // more than one branch can run only if the key codes overlap.
      if (e.KeyCode == System.Windows.Forms.Keys.Delete) {
        pan.CellCommand_Delete();
        e.Handled = true;
      }
      else if (e.KeyCode == Keys.Right && 0 != (e.Modifiers & Keys.Control)) {
        pan.CellCommand_Wider();
        e.Handled = true;
      }
      if (e.KeyCode == Keys.Left && 0 != (e.Modifiers & Keys.Control)) {
        pan.CellCommand_Narrower();
        e.Handled = true;
      }
      if (e.KeyCode == Keys.Down && 0 != (e.Modifiers & Keys.Control)) {
        pan.CellCommand_Taller();
        e.Handled = true;
      }
      if (e.KeyCode == Keys.Up && 0 != (e.Modifiers & Keys.Control)) {
        pan.CellCommand_Shorter();
        e.Handled = true;
      }
      if (e.KeyCode == Keys.Space) {
        pan.CellCommand_Merge();
        e.Handled = true;
      }
      if (e.KeyCode == Keys.OemQuestion) {
        pan.CellCommand_Split();
        e.Handled = true;
      }
      // The letter keys are matched without checking modifiers.
      if (e.KeyCode == Keys.L) {
        this.setSelectedAlignment(ContentAlignment.TopLeft);
        e.Handled = true;
      }
      if (e.KeyCode == Keys.E) {
        this.setSelectedAlignment(ContentAlignment.TopCenter);
        e.Handled = true;
      }
      if (e.KeyCode == Keys.R) {
        this.setSelectedAlignment(ContentAlignment.TopRight);
        e.Handled = true;
      }
      if (e.KeyCode == Keys.F) {
        this.btnFont_Click(null, null);
        e.Handled = true;
      }
      if (e.KeyCode == Keys.B) {
        this.btnStyle_Click(null, null);
        e.Handled = true;
      }
      // Focus goes back to the band only when the event came from the panel itself, not from the
      // band edit menu.
      if (sender is BandEditPanel) {
        pan.Focus();
      }
    }

    /// <summary>
    /// Focus goes back to the band panel only when CellCommand_Insert reports replaced as false.
    /// </summary>
    private void menuInsertHelper(CellBase toInsert) {
      bool replaced;
      eLabelBand.CellCommand_Insert(toInsert, out replaced);
      if (!replaced) {
        eLabelBand.Focus();
      }
    }
    /// <summary>
    /// Column names come from getColNames, which may build the data manager, or may show an error
    /// and yield an empty list.
    /// </summary>
    private void menuDataPrompts_Click(object sender, System.EventArgs e) {
      bool replaced;
      this.eLabelBand.CellCommand_InsertDataCells(this.getColNames(), false, this.eLabelBand, out replaced);
      if (!replaced) {
        this.eLabelBand.Focus();
      }
    }

    private void menuInsertText_Click(object sender, System.EventArgs e) {
      this.menuInsertHelper(new CellStaticText());
    }

    private void menuInsertImage_Click(object sender, System.EventArgs e) {
      this.menuInsertHelper(new CellStaticImage());
    }

    /// <summary>
    /// A nest cell gets a minimum of 8 lines and a width of 400 before it is inserted.
    /// </summary>
    private void menuInsertNested_Click(object sender, System.EventArgs e) {
      CellNest cell = new CellNest();
      // one cell's worth
      cell.MinLines = 8;
      cell.Width = 400;
      this.menuInsertHelper(cell);
    }

    private void menuInsertParam_Click(object sender, System.EventArgs e) {
      this.menuInsertHelper(new CellParam());
    }

    private void menuInsertFormula_Click(object sender, System.EventArgs e) {
      this.menuInsertHelper(new CellData());
    }
    private void menuGrowToFit_Click(object sender, EventArgs e) {
      this.eLabelBand.CellCommand_Grow();
    }

    private void menuHyperlink_Click(object sender, System.EventArgs e) {
      this.eLabelBand.CellCommand_HyperlinkProperties();
    }

    private void setSelectedAlignment(ContentAlignment align) {
      this.eLabelBand.CellCommand_Alignment(align);
    }
    private void btnFont_Click(object sender, System.EventArgs e) {
      this.eLabelBand.CellCommand_Font();
    }

    private void btnStyle_Click(object sender, System.EventArgs e) {
      this.eLabelBand.CellCommand_Borders();
    }

    private void menuClearFont_Click(object sender, System.EventArgs e) {
      this.eLabelBand.CellCommand_ClearFont();
    }

    private void menuClearBackground_Click(object sender, System.EventArgs e) {
      this.eLabelBand.CellCommand_ClearBorders();
    }

    /// <summary>
    /// Copy runs before delete so the clipboard takes the cells that are about to be removed.
    /// </summary>
    private void menuCut_Click(object sender, System.EventArgs e) {
      this.menuCopy_Click(sender, e);
      this.eLabelBand.CellCommand_Delete();
    }

    private void menuCopy_Click(object sender, System.EventArgs e) {
      this.eLabelBand.CellCommand_Copy();
    }

    private void menuPaste_Click(object sender, System.EventArgs e) {
      this.eLabelBand.CellCommand_Paste();
    }

    private void menuOpenHyperlink_Click(object sender, System.EventArgs e) {
      this.eLabelBand.CellComment_OpenLinkedNut();
    }

    private void btnLeft_Click(object sender, System.EventArgs e) {
      this.setSelectedAlignment(ContentAlignment.TopLeft);
    }

    private void btnCenter_Click(object sender, System.EventArgs e) {
      this.setSelectedAlignment(ContentAlignment.TopCenter);
    }

    private void btnRight_Click(object sender, System.EventArgs e) {
      this.setSelectedAlignment(ContentAlignment.TopRight);
    }

    /// <summary>
    /// Leaving General with no table name on the nut's data source runs the data source panel's
    /// simulated click before any other tab uses the schema.
    /// </summary>
    private void eTabs_SelectedIndexChanged(object sender, System.EventArgs e) {

      if (this.eTabs.SelectedTab != this.eGeneralPage && this.labelNut.DataSource.TableName == null) {
        // force a schema load on first visit
        this.eDataSource.SimulateUserClick3();
      }

      if (this.eTabs.SelectedTab == this.eLayoutPage) {
        // The width ruler starts past the height ruler plus a 32-pixel gap. Multiplying before
        // dividing keeps hundredths from being truncated. For example, LabelWidth 263 gives
        // 263*100/100 = 263 pixels.
        this.eContentWidthPanel.Left = this.eContentHeightPanel.Width + 8 + 24;
        this.eContentWidthPanel.Width = this.labelNut.LabelWidth * PIXELSPERINCH/100;

        this.eContentHeightPanel.Top = this.eContentWidthPanel.Height + 8 + 24;
        this.eContentHeightPanel.Height = this.labelNut.LabelHeight * PIXELSPERINCH/100;
      }

      // If results cannot be loaded, the user is sent back to the Layout tab instead of staying on
      // an empty Print tab.
      if (this.eTabs.SelectedTab == this.ePrintPage) {
        // run through the labels and create a set of rendered strings
        // for the printable labels, how many labels per sheet.
        if (!this.loadResults()) {
          this.eTabs.SelectedTab = this.eLayoutPage;
        }
      }
    }

    /// <summary>
    /// Needs the data manager, building it if absent. A new print controller supplies one preview
    /// string per list item, every item starts checked, and setupStock shows the sheet count. Any
    /// exception shows its message and returns false.
    /// </summary>
    private bool loadResults() {
      if (null == this.dataManager && !this.createDataManager()) {
        return false;
      }
      try {
        this.printController = new LabelPrintController(this.labelNut, this.dataManager, this.Font, this.nutGroup);

        // Load the results into the preview control.

        this.ePreviewList.Items.Clear();
        this.ePreviewList.Items.AddRange(this.printController.GetPreviewStrings().ToArray());

        this.changedInCode = true;
        this.checkAllPreview(true);
        this.changedInCode = false;

        this.setupStock();
      }catch (Exception ex) {
        MessageForm.ShowOK(ex.Message);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Sets changedInCode around the loop so ItemCheck posts no setupStock per item, then counts
    /// once at the end. The flag is left false on return, whatever it was before.
    /// </summary>
    private void checkAllPreview(bool chk) {
      this.changedInCode = true;
      for(int i=0; i<this.ePreviewList.Items.Count; i++) {
        this.ePreviewList.SetItemChecked(i, chk);
      }
      this.changedInCode = false;
      this.setupStock();
    }

    private void ePreviewList_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e) {
      if (this.changedInCode) {
        return;
      }
      // The list takes the item's new check state only after this event, so the labels are
      // counted once it has.
      this.BeginInvoke(new MethodInvoker(this.setupStock));
    }

    private void eStartRow_ValueChanged(object sender, System.EventArgs e) {
      if (this.changedInCode) {
        return;
      }
      this.setupStock();
    }

    /// <summary>
    /// Passes the checked list positions and the start row (1 to 19 in the spinner) to the
    /// controller, which returns the number of sheets needed. If the controller throws, the message
    /// is shown and the count label keeps its old text.
    /// </summary>
    private void setupStock() {
      int[] a = new int[this.ePreviewList.CheckedIndices.Count];
      this.ePreviewList.CheckedIndices.CopyTo(a, 0);
      int paperCount;
      try {
        this.printController.SetupStock(a, (int)this.eStartRow.Value, out paperCount);
      } catch (Exception ex) {
        MessageForm.ShowOK(ex.Message, "print labels", ex);
        return;
      }
      this.ePaperCountLabel.Text = paperCount.ToString();
    }

    /// <summary>
    /// Unloads and re-resolves the existing data manager, then rebuilds the controller and preview
    /// list from fresh results.
    /// </summary>
    private void eReload_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
      this.dataManager.Unload();
      this.dataManager.ReResolve();
      loadResults();
    }

    private void ePreviewSelectNone_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
      this.changedInCode = true;
      this.checkAllPreview(false);
      this.changedInCode = false;
    }

    private void ePreviewSelectAll_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
      this.changedInCode = true;
      this.checkAllPreview(true);
      this.changedInCode = false;
    }

    /// <summary>
    /// Without a data manager, no results have been loaded and the click does nothing. The Preview
    /// pages box chooses between previewing and printing directly.
    /// </summary>
    private void ePrint_Click(object sender, System.EventArgs e) {

      if(this.dataManager == null) {
        return;
      }
      this.printController.Print(this.ePreview.Checked);
    }

    /// <summary>
    /// Opens help for the "label printer" topic through the help provider passed to Execute.
    /// </summary>
    private void eHelp_Click(object sender, EventArgs e) {
      this.hintSink.HelpProvider_GetHelp("label printer", null);
    }

    /// <summary>
    ///  Wrap things up
    /// </summary>
    protected override void Dispose( bool disposing ) {
      // The designer container is disposed only on an explicit Dispose, not from a finalizer.
      if( disposing ) {
        if (components != null) {
          components.Dispose();
        }
      }
      // The base class disposal runs in both cases, after the container.
      base.Dispose( disposing );
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LabelPrintEditForm));
      this.menuInsertImage = new System.Windows.Forms.MenuItem();
      this.menuInsertText = new System.Windows.Forms.MenuItem();
      this.menuInsert = new System.Windows.Forms.MenuItem();
      this.menuDataPrompts = new System.Windows.Forms.MenuItem();
      this.menuInsertNested = new System.Windows.Forms.MenuItem();
      this.menuInsertParam = new System.Windows.Forms.MenuItem();
      this.menuInsertFormula = new System.Windows.Forms.MenuItem();
      this.menuCut = new System.Windows.Forms.MenuItem();
      this.menuItem6 = new System.Windows.Forms.MenuItem();
      this.eBandMenu = new System.Windows.Forms.ContextMenu();
      this.menuLeft = new System.Windows.Forms.MenuItem();
      this.menuCenter = new System.Windows.Forms.MenuItem();
      this.menuRight = new System.Windows.Forms.MenuItem();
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
      this.menuGrowToFit = new System.Windows.Forms.MenuItem();
      this.menuInsertText2 = new System.Windows.Forms.MenuItem();
      this.eInsertMenu = new System.Windows.Forms.ContextMenu();
      this.menuItem2 = new System.Windows.Forms.MenuItem();
      this.menuInsertImage2 = new System.Windows.Forms.MenuItem();
      this.menuInsertNest2 = new System.Windows.Forms.MenuItem();
      this.menuInsertParam2 = new System.Windows.Forms.MenuItem();
      this.menuInsertFormula2 = new System.Windows.Forms.MenuItem();
      this.eScrollPanel = new Alrivio.Forms.AutoScrollPanel();
      this.eContentHeightPanel = new System.Windows.Forms.Panel();
      this.eContentWidthPanel = new System.Windows.Forms.Panel();
      this.label17 = new System.Windows.Forms.Label();
      this.eLabelBand = new Alrivio.Forms.BandEditPanel();
      this.label2 = new System.Windows.Forms.Label();
      this.eLayoutPage = new System.Windows.Forms.TabPage();
      this.eBandEditMenu = new Alrivio.Forms.BandEditMenu();
      this.eGeneralPage = new System.Windows.Forms.TabPage();
      this.eHelp = new Alrivio.Forms.HelpButton();
      this.groupBox3 = new System.Windows.Forms.GroupBox();
      this.eLabelsPerPage = new System.Windows.Forms.Label();
      this.label15 = new System.Windows.Forms.Label();
      this.label14 = new System.Windows.Forms.Label();
      this.label12 = new System.Windows.Forms.Label();
      this.label10 = new System.Windows.Forms.Label();
      this.label6 = new System.Windows.Forms.Label();
      this.eVertSpacing = new DevExpress.XtraEditors.TextEdit();
      this.label9 = new System.Windows.Forms.Label();
      this.eHorzSpacing = new DevExpress.XtraEditors.TextEdit();
      this.label1 = new System.Windows.Forms.Label();
      this.eLabelHeight = new DevExpress.XtraEditors.TextEdit();
      this.label5 = new System.Windows.Forms.Label();
      this.eLabelWidth = new DevExpress.XtraEditors.TextEdit();
      this.groupBox2 = new System.Windows.Forms.GroupBox();
      this.eLandscape = new DevExpress.XtraEditors.CheckEdit();
      this.ePaperSize = new DevExpress.XtraEditors.ComboBoxEdit();
      this.label8 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.ePaperHeight = new DevExpress.XtraEditors.TextEdit();
      this.label7 = new System.Windows.Forms.Label();
      this.ePaperWidth = new DevExpress.XtraEditors.TextEdit();
      this.label11 = new System.Windows.Forms.Label();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.eDataSource = new Alrivio.Forms.NutDataSourcePanel();
      this.eComment = new System.Windows.Forms.TextBox();
      this.label3 = new System.Windows.Forms.Label();
      this.eName = new System.Windows.Forms.TextBox();
      this.eTabs = new System.Windows.Forms.TabControl();
      this.ePrintPage = new System.Windows.Forms.TabPage();
      this.ePreview = new System.Windows.Forms.CheckBox();
      this.label24 = new System.Windows.Forms.Label();
      this.ePrint = new System.Windows.Forms.Button();
      this.label23 = new System.Windows.Forms.Label();
      this.label22 = new System.Windows.Forms.Label();
      this.ePaperCountLabel = new System.Windows.Forms.Label();
      this.eReload = new System.Windows.Forms.LinkLabel();
      this.eStartRow = new System.Windows.Forms.NumericUpDown();
      this.label21 = new System.Windows.Forms.Label();
      this.label19 = new System.Windows.Forms.Label();
      this.label20 = new System.Windows.Forms.Label();
      this.label18 = new System.Windows.Forms.Label();
      this.label16 = new System.Windows.Forms.Label();
      this.splitter1 = new System.Windows.Forms.Splitter();
      this.panel1 = new System.Windows.Forms.Panel();
      this.ePreviewSelectNone = new System.Windows.Forms.LinkLabel();
      this.ePreviewSelectAll = new System.Windows.Forms.LinkLabel();
      this.label13 = new System.Windows.Forms.Label();
      this.ePreviewList = new System.Windows.Forms.CheckedListBox();
      this.eScrollPanel.SuspendLayout();
      this.eContentWidthPanel.SuspendLayout();
      this.eLayoutPage.SuspendLayout();
      this.eGeneralPage.SuspendLayout();
      this.groupBox3.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.eVertSpacing.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.eHorzSpacing.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.eLabelHeight.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.eLabelWidth.Properties)).BeginInit();
      this.groupBox2.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.eLandscape.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.ePaperSize.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.ePaperHeight.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.ePaperWidth.Properties)).BeginInit();
      this.groupBox1.SuspendLayout();
      this.eTabs.SuspendLayout();
      this.ePrintPage.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.eStartRow)).BeginInit();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // menuInsertImage
      // 
      this.menuInsertImage.Index = 2;
      this.menuInsertImage.Text = "&Image";
      this.menuInsertImage.Click += new System.EventHandler(this.menuInsertImage_Click);
      // 
      // menuInsertText
      // 
      this.menuInsertText.Index = 1;
      this.menuInsertText.Text = "&Text";
      this.menuInsertText.Click += new System.EventHandler(this.menuInsertText_Click);
      // 
      // menuInsert
      // 
      this.menuInsert.Index = 4;
      this.menuInsert.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuDataPrompts,
            this.menuInsertText,
            this.menuInsertImage,
            this.menuInsertNested,
            this.menuInsertParam,
            this.menuInsertFormula});
      this.menuInsert.Text = "&Insert";
      // 
      // menuDataPrompts
      // 
      this.menuDataPrompts.Index = 0;
      this.menuDataPrompts.Text = "&Data and Prompts";
      this.menuDataPrompts.Click += new System.EventHandler(this.menuDataPrompts_Click);
      // 
      // menuInsertNested
      // 
      this.menuInsertNested.Index = 3;
      this.menuInsertNested.Text = "&Nested Building Block";
      this.menuInsertNested.Click += new System.EventHandler(this.menuInsertNested_Click);
      // 
      // menuInsertParam
      // 
      this.menuInsertParam.Index = 4;
      this.menuInsertParam.Text = "&Parameter";
      this.menuInsertParam.Click += new System.EventHandler(this.menuInsertParam_Click);
      // 
      // menuInsertFormula
      // 
      this.menuInsertFormula.Index = 5;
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
      // menuItem6
      // 
      this.menuItem6.Index = 3;
      this.menuItem6.Text = "-";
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
            this.menuGrowToFit});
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
      // menuGrowToFit
      // 
      this.menuGrowToFit.Index = 16;
      this.menuGrowToFit.Text = "&Grow to Fit...";
      this.menuGrowToFit.Click += new System.EventHandler(this.menuGrowToFit_Click);
      // 
      // menuInsertText2
      // 
      this.menuInsertText2.Index = 1;
      this.menuInsertText2.Text = "&Text";
      this.menuInsertText2.Click += new System.EventHandler(this.menuInsertText_Click);
      // 
      // eInsertMenu
      // 
      this.eInsertMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem2,
            this.menuInsertText2,
            this.menuInsertImage2,
            this.menuInsertNest2,
            this.menuInsertParam2,
            this.menuInsertFormula2});
      // 
      // menuItem2
      // 
      this.menuItem2.Index = 0;
      this.menuItem2.Text = "&Data and Prompts";
      this.menuItem2.Click += new System.EventHandler(this.menuDataPrompts_Click);
      // 
      // menuInsertImage2
      // 
      this.menuInsertImage2.Index = 2;
      this.menuInsertImage2.Text = "&Image";
      this.menuInsertImage2.Click += new System.EventHandler(this.menuInsertImage_Click);
      // 
      // menuInsertNest2
      // 
      this.menuInsertNest2.Index = 3;
      this.menuInsertNest2.Text = "&Nested Building Block";
      this.menuInsertNest2.Click += new System.EventHandler(this.menuInsertNested_Click);
      // 
      // menuInsertParam2
      // 
      this.menuInsertParam2.Index = 4;
      this.menuInsertParam2.Text = "&Parameter";
      this.menuInsertParam2.Click += new System.EventHandler(this.menuInsertParam_Click);
      // 
      // menuInsertFormula2
      // 
      this.menuInsertFormula2.Index = 5;
      this.menuInsertFormula2.Text = "&Formula";
      this.menuInsertFormula2.Click += new System.EventHandler(this.menuInsertFormula_Click);
      // 
      // eScrollPanel
      // 
      this.eScrollPanel.AutoScroll = true;
      this.eScrollPanel.BackColor = System.Drawing.Color.PaleGoldenrod;
      this.eScrollPanel.Controls.Add(this.eContentHeightPanel);
      this.eScrollPanel.Controls.Add(this.eContentWidthPanel);
      this.eScrollPanel.Controls.Add(this.eLabelBand);
      this.eScrollPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.eScrollPanel.Location = new System.Drawing.Point(3, 3);
      this.eScrollPanel.Name = "eScrollPanel";
      this.eScrollPanel.Size = new System.Drawing.Size(591, 279);
      this.eScrollPanel.TabIndex = 16;
      // 
      // eContentHeightPanel
      // 
      this.eContentHeightPanel.BackColor = System.Drawing.Color.Gray;
      this.eContentHeightPanel.Location = new System.Drawing.Point(0, 13);
      this.eContentHeightPanel.Name = "eContentHeightPanel";
      this.eContentHeightPanel.Size = new System.Drawing.Size(13, 200);
      this.eContentHeightPanel.TabIndex = 4;
      // 
      // eContentWidthPanel
      // 
      this.eContentWidthPanel.BackColor = System.Drawing.Color.Gray;
      this.eContentWidthPanel.Controls.Add(this.label17);
      this.eContentWidthPanel.Location = new System.Drawing.Point(14, 0);
      this.eContentWidthPanel.Name = "eContentWidthPanel";
      this.eContentWidthPanel.Size = new System.Drawing.Size(200, 13);
      this.eContentWidthPanel.TabIndex = 3;
      // 
      // label17
      // 
      this.label17.AutoSize = true;
      this.label17.ForeColor = System.Drawing.Color.White;
      this.label17.Location = new System.Drawing.Point(3, 0);
      this.label17.Name = "label17";
      this.label17.Size = new System.Drawing.Size(93, 13);
      this.label17.TabIndex = 0;
      this.label17.Text = "Max. Content Size";
      // 
      // eLabelBand
      // 
      this.eLabelBand.BackColor = System.Drawing.Color.White;
      this.eLabelBand.BandController = null;
      this.eLabelBand.Location = new System.Drawing.Point(14, 14);
      this.eLabelBand.Name = "eLabelBand";
      this.eLabelBand.Size = new System.Drawing.Size(191, 131);
      this.eLabelBand.TabIndex = 1;
      this.eLabelBand.Text = "BandEditPanel1";
      this.eLabelBand.FocusRectChanged += new Alrivio.Forms.BandEditEventHandler(this.anyBand_FocusRectChanged);
      this.eLabelBand.KeyDown += new System.Windows.Forms.KeyEventHandler(this.anyBand_KeyDown);
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(8, 33);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(54, 13);
      this.label2.TabIndex = 14;
      this.label2.Text = "Comment:";
      // 
      // eLayoutPage
      // 
      this.eLayoutPage.Controls.Add(this.eScrollPanel);
      this.eLayoutPage.Controls.Add(this.eBandEditMenu);
      this.eLayoutPage.Location = new System.Drawing.Point(4, 22);
      this.eLayoutPage.Name = "eLayoutPage";
      this.eLayoutPage.Padding = new System.Windows.Forms.Padding(3);
      this.eLayoutPage.Size = new System.Drawing.Size(597, 336);
      this.eLayoutPage.TabIndex = 1;
      this.eLayoutPage.Text = "Layout";
      this.eLayoutPage.UseVisualStyleBackColor = true;
      // 
      // eBandEditMenu
      // 
      this.eBandEditMenu.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.eBandEditMenu.Location = new System.Drawing.Point(3, 282);
      this.eBandEditMenu.Name = "eBandEditMenu";
      this.eBandEditMenu.Size = new System.Drawing.Size(591, 51);
      this.eBandEditMenu.TabIndex = 20;
      this.eBandEditMenu.MenuCommand += new System.Windows.Forms.KeyEventHandler(this.anyBand_KeyDown);
      // 
      // eGeneralPage
      // 
      this.eGeneralPage.Controls.Add(this.eHelp);
      this.eGeneralPage.Controls.Add(this.groupBox3);
      this.eGeneralPage.Controls.Add(this.groupBox2);
      this.eGeneralPage.Controls.Add(this.groupBox1);
      this.eGeneralPage.Controls.Add(this.eComment);
      this.eGeneralPage.Controls.Add(this.label3);
      this.eGeneralPage.Controls.Add(this.eName);
      this.eGeneralPage.Controls.Add(this.label2);
      this.eGeneralPage.Location = new System.Drawing.Point(4, 22);
      this.eGeneralPage.Name = "eGeneralPage";
      this.eGeneralPage.Padding = new System.Windows.Forms.Padding(3);
      this.eGeneralPage.Size = new System.Drawing.Size(597, 336);
      this.eGeneralPage.TabIndex = 0;
      this.eGeneralPage.Text = "General";
      this.eGeneralPage.UseVisualStyleBackColor = true;
      // 
      // eHelp
      // 
      this.eHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.eHelp.AutoSize = true;
      this.eHelp.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.eHelp.Location = new System.Drawing.Point(570, 3);
      this.eHelp.Name = "eHelp";
      this.eHelp.Size = new System.Drawing.Size(24, 21);
      this.eHelp.TabIndex = 21;
      this.eHelp.Click += new System.EventHandler(this.eHelp_Click);
      // 
      // groupBox3
      // 
      this.groupBox3.Controls.Add(this.eLabelsPerPage);
      this.groupBox3.Controls.Add(this.label15);
      this.groupBox3.Controls.Add(this.label14);
      this.groupBox3.Controls.Add(this.label12);
      this.groupBox3.Controls.Add(this.label10);
      this.groupBox3.Controls.Add(this.label6);
      this.groupBox3.Controls.Add(this.eVertSpacing);
      this.groupBox3.Controls.Add(this.label9);
      this.groupBox3.Controls.Add(this.eHorzSpacing);
      this.groupBox3.Controls.Add(this.label1);
      this.groupBox3.Controls.Add(this.eLabelHeight);
      this.groupBox3.Controls.Add(this.label5);
      this.groupBox3.Controls.Add(this.eLabelWidth);
      this.groupBox3.Location = new System.Drawing.Point(11, 180);
      this.groupBox3.Name = "groupBox3";
      this.groupBox3.Size = new System.Drawing.Size(532, 99);
      this.groupBox3.TabIndex = 20;
      this.groupBox3.TabStop = false;
      this.groupBox3.Text = "Label Size";
      // 
      // eLabelsPerPage
      // 
      this.eLabelsPerPage.AutoSize = true;
      this.eLabelsPerPage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.eLabelsPerPage.Location = new System.Drawing.Point(356, 23);
      this.eLabelsPerPage.Name = "eLabelsPerPage";
      this.eLabelsPerPage.Size = new System.Drawing.Size(71, 13);
      this.eLabelsPerPage.TabIndex = 20;
      this.eLabelsPerPage.Text = "3 x 10 = 30";
      // 
      // label15
      // 
      this.label15.AutoSize = true;
      this.label15.Location = new System.Drawing.Point(261, 23);
      this.label15.Name = "label15";
      this.label15.Size = new System.Drawing.Size(86, 13);
      this.label15.TabIndex = 19;
      this.label15.Text = "Labels per page:";
      // 
      // label14
      // 
      this.label14.AutoSize = true;
      this.label14.Location = new System.Drawing.Point(205, 75);
      this.label14.Name = "label14";
      this.label14.Size = new System.Drawing.Size(18, 13);
      this.label14.TabIndex = 18;
      this.label14.Text = "in.";
      // 
      // label12
      // 
      this.label12.AutoSize = true;
      this.label12.Location = new System.Drawing.Point(205, 48);
      this.label12.Name = "label12";
      this.label12.Size = new System.Drawing.Size(18, 13);
      this.label12.TabIndex = 17;
      this.label12.Text = "in.";
      // 
      // label10
      // 
      this.label10.AutoSize = true;
      this.label10.Location = new System.Drawing.Point(205, 22);
      this.label10.Name = "label10";
      this.label10.Size = new System.Drawing.Size(18, 13);
      this.label10.TabIndex = 16;
      this.label10.Text = "in.";
      // 
      // label6
      // 
      this.label6.AutoSize = true;
      this.label6.Location = new System.Drawing.Point(8, 75);
      this.label6.Name = "label6";
      this.label6.Size = new System.Drawing.Size(143, 13);
      this.label6.TabIndex = 14;
      this.label6.Text = "Vertical space between rows";
      // 
      // eVertSpacing
      // 
      this.eVertSpacing.EditValue = "";
      this.eVertSpacing.Location = new System.Drawing.Point(161, 72);
      this.eVertSpacing.Name = "eVertSpacing";
      this.eVertSpacing.Size = new System.Drawing.Size(38, 20);
      this.eVertSpacing.TabIndex = 15;
      this.eVertSpacing.EditValueChanged += new System.EventHandler(this.labelSizeChanged);
      // 
      // label9
      // 
      this.label9.AutoSize = true;
      this.label9.Location = new System.Drawing.Point(8, 48);
      this.label9.Name = "label9";
      this.label9.Size = new System.Drawing.Size(147, 13);
      this.label9.TabIndex = 12;
      this.label9.Text = "Horz space between columns";
      // 
      // eHorzSpacing
      // 
      this.eHorzSpacing.EditValue = "";
      this.eHorzSpacing.Location = new System.Drawing.Point(161, 45);
      this.eHorzSpacing.Name = "eHorzSpacing";
      this.eHorzSpacing.Size = new System.Drawing.Size(38, 20);
      this.eHorzSpacing.TabIndex = 13;
      this.eHorzSpacing.EditValueChanged += new System.EventHandler(this.labelSizeChanged);
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(109, 23);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(46, 13);
      this.label1.TabIndex = 10;
      this.label1.Text = "x Height";
      // 
      // eLabelHeight
      // 
      this.eLabelHeight.EditValue = "";
      this.eLabelHeight.Location = new System.Drawing.Point(161, 19);
      this.eLabelHeight.Name = "eLabelHeight";
      this.eLabelHeight.Size = new System.Drawing.Size(38, 20);
      this.eLabelHeight.TabIndex = 11;
      this.eLabelHeight.EditValueChanged += new System.EventHandler(this.labelSizeChanged);
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(24, 22);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(35, 13);
      this.label5.TabIndex = 8;
      this.label5.Text = "Width";
      // 
      // eLabelWidth
      // 
      this.eLabelWidth.EditValue = "";
      this.eLabelWidth.Location = new System.Drawing.Point(66, 18);
      this.eLabelWidth.Name = "eLabelWidth";
      this.eLabelWidth.Size = new System.Drawing.Size(38, 20);
      this.eLabelWidth.TabIndex = 9;
      this.eLabelWidth.EditValueChanged += new System.EventHandler(this.labelSizeChanged);
      // 
      // groupBox2
      // 
      this.groupBox2.Controls.Add(this.eLandscape);
      this.groupBox2.Controls.Add(this.ePaperSize);
      this.groupBox2.Controls.Add(this.label8);
      this.groupBox2.Controls.Add(this.label4);
      this.groupBox2.Controls.Add(this.ePaperHeight);
      this.groupBox2.Controls.Add(this.label7);
      this.groupBox2.Controls.Add(this.ePaperWidth);
      this.groupBox2.Controls.Add(this.label11);
      this.groupBox2.Location = new System.Drawing.Point(11, 128);
      this.groupBox2.Name = "groupBox2";
      this.groupBox2.Size = new System.Drawing.Size(532, 46);
      this.groupBox2.TabIndex = 19;
      this.groupBox2.TabStop = false;
      this.groupBox2.Text = "Paper Size";
      // 
      // eLandscape
      // 
      this.eLandscape.Location = new System.Drawing.Point(428, 20);
      this.eLandscape.Name = "eLandscape";
      this.eLandscape.Properties.Caption = "Landscape";
      this.eLandscape.Size = new System.Drawing.Size(111, 19);
      this.eLandscape.TabIndex = 12;
      this.eLandscape.EditValueChanged += new System.EventHandler(this.eLandscape_EditValueChanged);
      // 
      // ePaperSize
      // 
      this.ePaperSize.EditValue = "comboBoxEdit1";
      this.ePaperSize.Location = new System.Drawing.Point(70, 19);
      this.ePaperSize.Name = "ePaperSize";
      this.ePaperSize.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
      this.ePaperSize.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
      this.ePaperSize.Size = new System.Drawing.Size(146, 20);
      this.ePaperSize.TabIndex = 3;
      this.ePaperSize.EditValueChanged += new System.EventHandler(this.ePaperSize_EditValueChanged);
      // 
      // label8
      // 
      this.label8.AutoSize = true;
      this.label8.Location = new System.Drawing.Point(307, 23);
      this.label8.Name = "label8";
      this.label8.Size = new System.Drawing.Size(46, 13);
      this.label8.TabIndex = 6;
      this.label8.Text = "x Height";
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(4, 22);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(59, 13);
      this.label4.TabIndex = 2;
      this.label4.Text = "Paper size:";
      // 
      // ePaperHeight
      // 
      this.ePaperHeight.EditValue = "";
      this.ePaperHeight.Location = new System.Drawing.Point(359, 19);
      this.ePaperHeight.Name = "ePaperHeight";
      this.ePaperHeight.Size = new System.Drawing.Size(38, 20);
      this.ePaperHeight.TabIndex = 7;
      this.ePaperHeight.Leave += new System.EventHandler(this.ePaperWidthOrHeight_Leave);
      // 
      // label7
      // 
      this.label7.AutoSize = true;
      this.label7.Location = new System.Drawing.Point(222, 22);
      this.label7.Name = "label7";
      this.label7.Size = new System.Drawing.Size(35, 13);
      this.label7.TabIndex = 4;
      this.label7.Text = "Width";
      // 
      // ePaperWidth
      // 
      this.ePaperWidth.EditValue = "";
      this.ePaperWidth.Location = new System.Drawing.Point(264, 18);
      this.ePaperWidth.Name = "ePaperWidth";
      this.ePaperWidth.Size = new System.Drawing.Size(38, 20);
      this.ePaperWidth.TabIndex = 5;
      this.ePaperWidth.Leave += new System.EventHandler(this.ePaperWidthOrHeight_Leave);
      // 
      // label11
      // 
      this.label11.AutoSize = true;
      this.label11.Location = new System.Drawing.Point(403, 23);
      this.label11.Name = "label11";
      this.label11.Size = new System.Drawing.Size(18, 13);
      this.label11.TabIndex = 8;
      this.label11.Text = "in.";
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.eDataSource);
      this.groupBox1.Location = new System.Drawing.Point(11, 59);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(394, 60);
      this.groupBox1.TabIndex = 16;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Data Source";
      // 
      // eDataSource
      // 
      this.eDataSource.Location = new System.Drawing.Point(20, 20);
      this.eDataSource.Name = "eDataSource";
      this.eDataSource.Size = new System.Drawing.Size(368, 34);
      this.eDataSource.TabIndex = 0;
      this.eDataSource.Changed += new System.EventHandler(this.eDataSource_Changed);
      // 
      // eComment
      // 
      this.eComment.Location = new System.Drawing.Point(80, 33);
      this.eComment.Name = "eComment";
      this.eComment.Size = new System.Drawing.Size(322, 20);
      this.eComment.TabIndex = 15;
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(8, 9);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(38, 13);
      this.label3.TabIndex = 12;
      this.label3.Text = "Name:";
      // 
      // eName
      // 
      this.eName.Location = new System.Drawing.Point(80, 9);
      this.eName.MaxLength = 32;
      this.eName.Name = "eName";
      this.eName.Size = new System.Drawing.Size(184, 20);
      this.eName.TabIndex = 13;
      // 
      // eTabs
      // 
      this.eTabs.Controls.Add(this.eGeneralPage);
      this.eTabs.Controls.Add(this.eLayoutPage);
      this.eTabs.Controls.Add(this.ePrintPage);
      this.eTabs.Dock = System.Windows.Forms.DockStyle.Fill;
      this.eTabs.Location = new System.Drawing.Point(0, 0);
      this.eTabs.Name = "eTabs";
      this.eTabs.SelectedIndex = 0;
      this.eTabs.Size = new System.Drawing.Size(605, 362);
      this.eTabs.TabIndex = 2;
      this.eTabs.SelectedIndexChanged += new System.EventHandler(this.eTabs_SelectedIndexChanged);
      // 
      // ePrintPage
      // 
      this.ePrintPage.Controls.Add(this.ePreview);
      this.ePrintPage.Controls.Add(this.label24);
      this.ePrintPage.Controls.Add(this.ePrint);
      this.ePrintPage.Controls.Add(this.label23);
      this.ePrintPage.Controls.Add(this.label22);
      this.ePrintPage.Controls.Add(this.ePaperCountLabel);
      this.ePrintPage.Controls.Add(this.eReload);
      this.ePrintPage.Controls.Add(this.eStartRow);
      this.ePrintPage.Controls.Add(this.label21);
      this.ePrintPage.Controls.Add(this.label19);
      this.ePrintPage.Controls.Add(this.label20);
      this.ePrintPage.Controls.Add(this.label18);
      this.ePrintPage.Controls.Add(this.label16);
      this.ePrintPage.Controls.Add(this.splitter1);
      this.ePrintPage.Controls.Add(this.panel1);
      this.ePrintPage.Location = new System.Drawing.Point(4, 22);
      this.ePrintPage.Name = "ePrintPage";
      this.ePrintPage.Padding = new System.Windows.Forms.Padding(3);
      this.ePrintPage.Size = new System.Drawing.Size(597, 336);
      this.ePrintPage.TabIndex = 2;
      this.ePrintPage.Text = "Print";
      this.ePrintPage.UseVisualStyleBackColor = true;
      // 
      // ePreview
      // 
      this.ePreview.AutoSize = true;
      this.ePreview.Checked = true;
      this.ePreview.CheckState = System.Windows.Forms.CheckState.Checked;
      this.ePreview.Location = new System.Drawing.Point(121, 200);
      this.ePreview.Name = "ePreview";
      this.ePreview.Size = new System.Drawing.Size(96, 17);
      this.ePreview.TabIndex = 16;
      this.ePreview.Text = "Preview pages";
      this.ePreview.UseVisualStyleBackColor = true;
      // 
      // label24
      // 
      this.label24.AutoSize = true;
      this.label24.Location = new System.Drawing.Point(36, 158);
      this.label24.Name = "label24";
      this.label24.Size = new System.Drawing.Size(81, 13);
      this.label24.TabIndex = 15;
      this.label24.Text = "Pages required:";
      // 
      // ePrint
      // 
      this.ePrint.Location = new System.Drawing.Point(39, 195);
      this.ePrint.Name = "ePrint";
      this.ePrint.Size = new System.Drawing.Size(75, 23);
      this.ePrint.TabIndex = 14;
      this.ePrint.Text = "&Print";
      this.ePrint.UseVisualStyleBackColor = true;
      this.ePrint.Click += new System.EventHandler(this.ePrint_Click);
      // 
      // label23
      // 
      this.label23.AutoSize = true;
      this.label23.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label23.ForeColor = System.Drawing.Color.Maroon;
      this.label23.Location = new System.Drawing.Point(8, 195);
      this.label23.Name = "label23";
      this.label23.Size = new System.Drawing.Size(22, 18);
      this.label23.TabIndex = 13;
      this.label23.Text = "4.";
      // 
      // label22
      // 
      this.label22.AutoSize = true;
      this.label22.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label22.ForeColor = System.Drawing.Color.Maroon;
      this.label22.Location = new System.Drawing.Point(8, 154);
      this.label22.Name = "label22";
      this.label22.Size = new System.Drawing.Size(22, 18);
      this.label22.TabIndex = 11;
      this.label22.Text = "3.";
      // 
      // ePaperCountLabel
      // 
      this.ePaperCountLabel.AutoSize = true;
      this.ePaperCountLabel.BackColor = System.Drawing.Color.Yellow;
      this.ePaperCountLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.ePaperCountLabel.Location = new System.Drawing.Point(135, 154);
      this.ePaperCountLabel.Name = "ePaperCountLabel";
      this.ePaperCountLabel.Size = new System.Drawing.Size(26, 18);
      this.ePaperCountLabel.TabIndex = 10;
      this.ePaperCountLabel.Text = "45";
      // 
      // eReload
      // 
      this.eReload.AutoSize = true;
      this.eReload.Location = new System.Drawing.Point(48, 60);
      this.eReload.Name = "eReload";
      this.eReload.Size = new System.Drawing.Size(138, 13);
      this.eReload.TabIndex = 9;
      this.eReload.TabStop = true;
      this.eReload.Text = "Reload/Change parameters";
      this.eReload.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.eReload_LinkClicked);
      // 
      // eStartRow
      // 
      this.eStartRow.Location = new System.Drawing.Point(281, 98);
      this.eStartRow.Maximum = new decimal(new int[] {
            19,
            0,
            0,
            0});
      this.eStartRow.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this.eStartRow.Name = "eStartRow";
      this.eStartRow.Size = new System.Drawing.Size(59, 20);
      this.eStartRow.TabIndex = 8;
      this.eStartRow.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this.eStartRow.ValueChanged += new System.EventHandler(this.eStartRow_ValueChanged);
      // 
      // label21
      // 
      this.label21.Location = new System.Drawing.Point(48, 83);
      this.label21.Name = "label21";
      this.label21.Size = new System.Drawing.Size(236, 53);
      this.label21.TabIndex = 7;
      this.label21.Text = "If you have already used some labels from the first sheet, enter the row number o" +
    "f the first full row of labels. All subsequent sheets must be completely unused." +
    "";
      // 
      // label19
      // 
      this.label19.AutoSize = true;
      this.label19.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label19.ForeColor = System.Drawing.Color.Maroon;
      this.label19.Location = new System.Drawing.Point(8, 32);
      this.label19.Name = "label19";
      this.label19.Size = new System.Drawing.Size(22, 18);
      this.label19.TabIndex = 6;
      this.label19.Text = "2.";
      // 
      // label20
      // 
      this.label20.AutoSize = true;
      this.label20.Location = new System.Drawing.Point(36, 37);
      this.label20.Name = "label20";
      this.label20.Size = new System.Drawing.Size(83, 13);
      this.label20.TabIndex = 5;
      this.label20.Text = "Choose options:";
      // 
      // label18
      // 
      this.label18.AutoSize = true;
      this.label18.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label18.ForeColor = System.Drawing.Color.Maroon;
      this.label18.Location = new System.Drawing.Point(8, 3);
      this.label18.Name = "label18";
      this.label18.Size = new System.Drawing.Size(22, 18);
      this.label18.TabIndex = 4;
      this.label18.Text = "1.";
      // 
      // label16
      // 
      this.label16.AutoSize = true;
      this.label16.Location = new System.Drawing.Point(36, 8);
      this.label16.Name = "label16";
      this.label16.Size = new System.Drawing.Size(192, 13);
      this.label16.TabIndex = 3;
      this.label16.Text = "Select which labels to print on the right.";
      // 
      // splitter1
      // 
      this.splitter1.BackColor = System.Drawing.SystemColors.ControlDark;
      this.splitter1.Dock = System.Windows.Forms.DockStyle.Right;
      this.splitter1.Location = new System.Drawing.Point(391, 3);
      this.splitter1.Name = "splitter1";
      this.splitter1.Size = new System.Drawing.Size(3, 330);
      this.splitter1.TabIndex = 2;
      this.splitter1.TabStop = false;
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.ePreviewSelectNone);
      this.panel1.Controls.Add(this.ePreviewSelectAll);
      this.panel1.Controls.Add(this.label13);
      this.panel1.Controls.Add(this.ePreviewList);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
      this.panel1.Location = new System.Drawing.Point(394, 3);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(200, 330);
      this.panel1.TabIndex = 1;
      // 
      // ePreviewSelectNone
      // 
      this.ePreviewSelectNone.AutoSize = true;
      this.ePreviewSelectNone.Location = new System.Drawing.Point(161, 6);
      this.ePreviewSelectNone.Name = "ePreviewSelectNone";
      this.ePreviewSelectNone.Size = new System.Drawing.Size(25, 13);
      this.ePreviewSelectNone.TabIndex = 2;
      this.ePreviewSelectNone.TabStop = true;
      this.ePreviewSelectNone.Text = " [  ] ";
      this.ePreviewSelectNone.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ePreviewSelectNone_LinkClicked);
      // 
      // ePreviewSelectAll
      // 
      this.ePreviewSelectAll.AutoSize = true;
      this.ePreviewSelectAll.Location = new System.Drawing.Point(120, 6);
      this.ePreviewSelectAll.Name = "ePreviewSelectAll";
      this.ePreviewSelectAll.Size = new System.Drawing.Size(25, 13);
      this.ePreviewSelectAll.TabIndex = 1;
      this.ePreviewSelectAll.TabStop = true;
      this.ePreviewSelectAll.Text = " [+] ";
      this.ePreviewSelectAll.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ePreviewSelectAll_LinkClicked);
      // 
      // label13
      // 
      this.label13.AutoSize = true;
      this.label13.Location = new System.Drawing.Point(3, 6);
      this.label13.Name = "label13";
      this.label13.Size = new System.Drawing.Size(74, 13);
      this.label13.TabIndex = 0;
      this.label13.Text = "Labels to Print";
      // 
      // ePreviewList
      // 
      this.ePreviewList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.ePreviewList.FormattingEnabled = true;
      this.ePreviewList.Location = new System.Drawing.Point(6, 34);
      this.ePreviewList.Name = "ePreviewList";
      this.ePreviewList.Size = new System.Drawing.Size(191, 289);
      this.ePreviewList.TabIndex = 0;
      this.ePreviewList.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.ePreviewList_ItemCheck);
      // 
      // LabelPrintEditForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(605, 362);
      this.Controls.Add(this.eTabs);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "LabelPrintEditForm";
      this.Text = "LabelPrintEditForm";
      this.eScrollPanel.ResumeLayout(false);
      this.eContentWidthPanel.ResumeLayout(false);
      this.eContentWidthPanel.PerformLayout();
      this.eLayoutPage.ResumeLayout(false);
      this.eGeneralPage.ResumeLayout(false);
      this.eGeneralPage.PerformLayout();
      this.groupBox3.ResumeLayout(false);
      this.groupBox3.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.eVertSpacing.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.eHorzSpacing.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.eLabelHeight.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.eLabelWidth.Properties)).EndInit();
      this.groupBox2.ResumeLayout(false);
      this.groupBox2.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.eLandscape.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.ePaperSize.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.ePaperHeight.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.ePaperWidth.Properties)).EndInit();
      this.groupBox1.ResumeLayout(false);
      this.eTabs.ResumeLayout(false);
      this.ePrintPage.ResumeLayout(false);
      this.ePrintPage.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.eStartRow)).EndInit();
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.ResumeLayout(false);

    }

  }
}
