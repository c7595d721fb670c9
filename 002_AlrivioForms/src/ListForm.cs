/*
 * An editor window for one ListNut has three tabs. General edits the list's options and data
 * source, Layout edits five bands of cells, and Results previews live data in a series of
 * ListEditPanel views. Execute binds the window to its nut, and the handlers rely on it having set
 * listNut. It fills the controls while changedInCode is set, builds and links a BandController for
 * each band, and tries a preview. Switching tabs runs the leave logic for the previous page
 * (curSelectedPage) and then the enter logic for the new one. dataManager is shared by the
 * preview, the column-name lookups and auto-layout; it is created lazily and dropped whenever the
 * data source changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Alrivio.Data;
using Alrivio.Util;

namespace Alrivio.Forms
{
	public class ListForm : NutFormBase, IListEditPanelOwner
	{
		/// <summary>
		/// Floor for the starting client width. Execute widens the form beyond this only when the
		/// bands or the preview panel need more room.
		/// </summary>
		public const int STARTWIDTH = 680;
		/// <summary>
		/// Static, so it is shared by every ListForm. hyperlink_NestedListCreated sets it, and the
		/// next form to load clears it, opens its data source chooser and marks the source as
		/// changed.
		/// </summary>
		public static bool ChooseFishnetsNextTime = false;

		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.CheckBox eLabelsAbove;
		private System.Windows.Forms.CheckBox eCanEdit;
		private System.Windows.Forms.CheckBox eCanAdd;
		private System.Windows.Forms.CheckBox eCanDelete;
		private System.Windows.Forms.NumericUpDown eColWidth;
		private System.Windows.Forms.TextBox eGroupBy;
		private System.Windows.Forms.Label lblHeader;
		private System.Windows.Forms.Label lblRepeater;
		private System.Windows.Forms.Label lblConc;
		private System.Windows.Forms.Label lblBrokenHeader;
		private System.Windows.Forms.Label lblIntro;
		private Alrivio.Forms.BandEditPanel eBrokenHeader;
		private Alrivio.Forms.BandEditPanel eConc;
		private Alrivio.Forms.BandEditPanel eRepeater;
		private Alrivio.Forms.BandEditPanel eIntro;
		private Alrivio.Forms.BandEditPanel eHeader;
		private System.Windows.Forms.NumericUpDown eCols;
		private Alrivio.Forms.AutoScrollPanel eLayoutScrollPanel;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox eComment;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox eName;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.TabPage eGeneralPage;
		private System.Windows.Forms.TabPage eLayoutPage;
		private System.Windows.Forms.TabControl eTabs;
		private System.Windows.Forms.TabPage eResultsPage;
		private System.Windows.Forms.ContextMenu eBandMenu;
		private System.Windows.Forms.MenuItem menuLeft;
		private System.Windows.Forms.MenuItem menuCenter;
		private System.Windows.Forms.MenuItem menuRight;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuCut;
		private System.Windows.Forms.MenuItem menuCopy;
		private System.Windows.Forms.MenuItem menuPaste;
		private System.Windows.Forms.MenuItem menuItem10;
		private System.Windows.Forms.MenuItem menuFont;
		private System.Windows.Forms.MenuItem menuBackground;
		private System.Windows.Forms.MenuItem menuClearBackground;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuHyperlink;
		private System.Windows.Forms.Panel eParamPanel;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.NumericUpDown eStickyMargin;
		private System.Windows.Forms.MenuItem menuOpenHyperlink;
		private System.Windows.Forms.MenuItem menuGrow;
		private System.Windows.Forms.Panel panel3;
		private Alrivio.Forms.PanelSeries eResultSeries;
		private DevExpress.XtraEditors.ColorEdit eBackColor;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.LinkLabel eEnterParams;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuInsertText;
		private System.Windows.Forms.MenuItem menuInsertImage;
		private System.Windows.Forms.MenuItem menuInsertNest;
		private System.Windows.Forms.MenuItem menuInsertParam;
		private System.Windows.Forms.ContextMenu eInsertMenu;
		private System.Windows.Forms.MenuItem menuInsertText2;
		private System.Windows.Forms.MenuItem menuInsertImage2;
		private System.Windows.Forms.MenuItem menuInsertNest2;
		private System.Windows.Forms.MenuItem menuInsertParam2;
		private System.Windows.Forms.MenuItem menuInsertData;
		private System.Windows.Forms.MenuItem menuInsertData2;
		private Alrivio.Forms.BandEditMenu bandEditMenu1;
		private Alrivio.Forms.NutDataSourcePanel eDataSource;
		private System.Windows.Forms.MenuItem menuInsertFormula;
		private System.Windows.Forms.MenuItem menuInsertFormula2;
		private Alrivio.Forms.HelpButton eHelp;
		private System.Windows.Forms.MenuItem menuClearStyle;

		protected ListNut listNut;
		/// <summary>
		/// While true, opitonChanged, eDataSource_Changed and eTabs_SelectedIndexChanged return at
		/// once. Code that sets controls or switches tabs itself raises it so the nut is not
		/// dirtied and tab logic does not re-enter.
		/// </summary>
		protected bool changedInCode = false;
		/// <summary>
		/// Set when the data source changes or the chooser is forced on load. It is consumed when
		/// the user leaves the General tab, where it triggers the offer to rebuild the layout.
		/// </summary>
		protected bool sourceChangedFlag = false;
		protected bool editable = true;
		/// <summary>
		/// Holds the Intro, Repeater, Header, Conc and BrokenHeader panels. It is used for
		/// Initialize, for the Packed subscriptions and for resizing each band to its controller's
		/// preferred size.
		/// </summary>
		protected BandEditPanel[] allBands;
		/// <summary>
		/// The page that was showing before the current tab switch. eTabs_SelectedIndexChanged
		/// compares against it to run leave logic, and updates it only after the switch succeeds.
		/// </summary>
		protected TabPage curSelectedPage;
		/// <summary>
		/// Always the first panel in eResultSeries. clearResults unbinds it instead of removing it,
		/// so it survives every reload.
		/// </summary>
		protected ListEditPanel mainEditPanel;
		/// <summary>
		/// Collects master/detail parameters and optional filters while a DataManager is built.
		/// showHideResultsPanel reads its counts.
		/// </summary>
		protected AxParameterShed paramShed;
		protected AxArgumentSet paramArgs;
		protected NutDataSource dataSourceOverride = null; // from the Hyperlink record
		/// <summary>
		/// Set in bandPanel_Enter and never cleared. Every cell command acts on this band, so
		/// before any band has taken focus those commands do nothing.
		/// </summary>
		protected BandEditPanel recentlyFocusedBand = null;
		protected DataManager dataManager = null; // created lazily

		public ListForm()
		{
			// Raised around InitializeComponent and the first tab selection so events fired during
			// setup do not reach handlers that dereference listNut, which is still null.
			changedInCode = true;

			InitializeComponent();

			// Built after InitializeComponent because the panel fields are null until the designer
			// code runs.
			allBands = new BandEditPanel[] {this.eIntro, this.eRepeater,
				this.eHeader, this.eConc, this.eBrokenHeader};
			eTabs.SelectedTab = eGeneralPage;

			changedInCode = false;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void ListForm_Load(object sender, EventArgs e)
		{
			// Consumes the static flag raised by another form's nested-list creation. The user is
			// asked for a data source straight away, and the flag makes leaving General offer an
			// auto-layout.
			if (ChooseFishnetsNextTime)
			{
				ChooseFishnetsNextTime = false;
				this.eDataSource.SimulateUserClick3();
				sourceChangedFlag = true;
			}
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ListForm));
			this.eLayoutScrollPanel = new Alrivio.Forms.AutoScrollPanel();
			this.lblHeader = new System.Windows.Forms.Label();
			this.lblRepeater = new System.Windows.Forms.Label();
			this.lblConc = new System.Windows.Forms.Label();
			this.lblBrokenHeader = new System.Windows.Forms.Label();
			this.lblIntro = new System.Windows.Forms.Label();
			this.eBrokenHeader = new Alrivio.Forms.BandEditPanel();
			this.eBandMenu = new System.Windows.Forms.ContextMenu();
			this.menuLeft = new System.Windows.Forms.MenuItem();
			this.menuCenter = new System.Windows.Forms.MenuItem();
			this.menuRight = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuInsertData = new System.Windows.Forms.MenuItem();
			this.menuInsertText = new System.Windows.Forms.MenuItem();
			this.menuInsertImage = new System.Windows.Forms.MenuItem();
			this.menuInsertNest = new System.Windows.Forms.MenuItem();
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
			this.menuGrow = new System.Windows.Forms.MenuItem();
			this.eConc = new Alrivio.Forms.BandEditPanel();
			this.eRepeater = new Alrivio.Forms.BandEditPanel();
			this.eIntro = new Alrivio.Forms.BandEditPanel();
			this.eHeader = new Alrivio.Forms.BandEditPanel();
			this.eGroupBy = new System.Windows.Forms.TextBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.eColWidth = new System.Windows.Forms.NumericUpDown();
			this.label11 = new System.Windows.Forms.Label();
			this.eCols = new System.Windows.Forms.NumericUpDown();
			this.label8 = new System.Windows.Forms.Label();
			this.eCanDelete = new System.Windows.Forms.CheckBox();
			this.eCanAdd = new System.Windows.Forms.CheckBox();
			this.eCanEdit = new System.Windows.Forms.CheckBox();
			this.label7 = new System.Windows.Forms.Label();
			this.eLabelsAbove = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.eDataSource = new Alrivio.Forms.NutDataSourcePanel();
			this.eComment = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.eName = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.eTabs = new System.Windows.Forms.TabControl();
			this.eGeneralPage = new System.Windows.Forms.TabPage();
			this.eBackColor = new DevExpress.XtraEditors.ColorEdit();
			this.label1 = new System.Windows.Forms.Label();
			this.panel3 = new System.Windows.Forms.Panel();
			this.label12 = new System.Windows.Forms.Label();
			this.eStickyMargin = new System.Windows.Forms.NumericUpDown();
			this.label4 = new System.Windows.Forms.Label();
			this.eLayoutPage = new System.Windows.Forms.TabPage();
			this.bandEditMenu1 = new Alrivio.Forms.BandEditMenu();
			this.eResultsPage = new System.Windows.Forms.TabPage();
			this.eResultSeries = new Alrivio.Forms.PanelSeries();
			this.eParamPanel = new System.Windows.Forms.Panel();
			this.eEnterParams = new System.Windows.Forms.LinkLabel();
			this.eInsertMenu = new System.Windows.Forms.ContextMenu();
			this.menuInsertData2 = new System.Windows.Forms.MenuItem();
			this.menuInsertText2 = new System.Windows.Forms.MenuItem();
			this.menuInsertImage2 = new System.Windows.Forms.MenuItem();
			this.menuInsertNest2 = new System.Windows.Forms.MenuItem();
			this.menuInsertParam2 = new System.Windows.Forms.MenuItem();
			this.menuInsertFormula2 = new System.Windows.Forms.MenuItem();
			this.eHelp = new Alrivio.Forms.HelpButton();
			this.eLayoutScrollPanel.SuspendLayout();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.eColWidth)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eCols)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.eTabs.SuspendLayout();
			this.eGeneralPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.eBackColor.Properties)).BeginInit();
			this.panel3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.eStickyMargin)).BeginInit();
			this.eLayoutPage.SuspendLayout();
			this.eResultsPage.SuspendLayout();
			this.eParamPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// eLayoutScrollPanel
			// 
			this.eLayoutScrollPanel.AutoScroll = true;
			this.eLayoutScrollPanel.Controls.Add(this.lblHeader);
			this.eLayoutScrollPanel.Controls.Add(this.lblRepeater);
			this.eLayoutScrollPanel.Controls.Add(this.lblConc);
			this.eLayoutScrollPanel.Controls.Add(this.lblBrokenHeader);
			this.eLayoutScrollPanel.Controls.Add(this.lblIntro);
			this.eLayoutScrollPanel.Controls.Add(this.eBrokenHeader);
			this.eLayoutScrollPanel.Controls.Add(this.eConc);
			this.eLayoutScrollPanel.Controls.Add(this.eRepeater);
			this.eLayoutScrollPanel.Controls.Add(this.eIntro);
			this.eLayoutScrollPanel.Controls.Add(this.eHeader);
			this.eLayoutScrollPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.eLayoutScrollPanel.Location = new System.Drawing.Point(0, 0);
			this.eLayoutScrollPanel.Name = "eLayoutScrollPanel";
			this.eLayoutScrollPanel.Size = new System.Drawing.Size(668, 273);
			this.eLayoutScrollPanel.TabIndex = 13;
			// 
			// lblHeader
			// 
			this.lblHeader.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblHeader.Location = new System.Drawing.Point(0, 48);
			this.lblHeader.Name = "lblHeader";
			this.lblHeader.Size = new System.Drawing.Size(72, 32);
			this.lblHeader.TabIndex = 23;
			this.lblHeader.Text = "Header";
			// 
			// lblRepeater
			// 
			this.lblRepeater.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblRepeater.Location = new System.Drawing.Point(0, 88);
			this.lblRepeater.Name = "lblRepeater";
			this.lblRepeater.Size = new System.Drawing.Size(72, 32);
			this.lblRepeater.TabIndex = 22;
			this.lblRepeater.Text = "Repeater (detail)";
			// 
			// lblConc
			// 
			this.lblConc.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblConc.Location = new System.Drawing.Point(0, 128);
			this.lblConc.Name = "lblConc";
			this.lblConc.Size = new System.Drawing.Size(72, 32);
			this.lblConc.TabIndex = 20;
			this.lblConc.Text = "Conclusion (summary)";
			// 
			// lblBrokenHeader
			// 
			this.lblBrokenHeader.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblBrokenHeader.Location = new System.Drawing.Point(0, 208);
			this.lblBrokenHeader.Name = "lblBrokenHeader";
			this.lblBrokenHeader.Size = new System.Drawing.Size(72, 32);
			this.lblBrokenHeader.TabIndex = 19;
			this.lblBrokenHeader.Text = "Broken header";
			this.lblBrokenHeader.Visible = false;
			// 
			// lblIntro
			// 
			this.lblIntro.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblIntro.Location = new System.Drawing.Point(0, 8);
			this.lblIntro.Name = "lblIntro";
			this.lblIntro.Size = new System.Drawing.Size(72, 32);
			this.lblIntro.TabIndex = 18;
			this.lblIntro.Text = "Introduction";
			// 
			// eBrokenHeader
			// 
			this.eBrokenHeader.BackColor = System.Drawing.Color.White;
			this.eBrokenHeader.BandController = null;
			this.eBrokenHeader.ContextMenu = this.eBandMenu;
			this.eBrokenHeader.Location = new System.Drawing.Point(72, 208);
			this.eBrokenHeader.Name = "eBrokenHeader";
			this.eBrokenHeader.Size = new System.Drawing.Size(144, 32);
			this.eBrokenHeader.TabIndex = 5;
			this.eBrokenHeader.Text = "BandEditPanel4";
			this.eBrokenHeader.Visible = false;
			this.eBrokenHeader.Enter += new System.EventHandler(this.bandPanel_Enter);
			this.eBrokenHeader.DoubleClick += new System.EventHandler(this.bandPanel_DoubleClick);
			this.eBrokenHeader.FocusRectChanged += new Alrivio.Forms.BandEditEventHandler(this.bandPanel_FocusRectChanged);
			this.eBrokenHeader.KeyDown += new System.Windows.Forms.KeyEventHandler(this.bandPanel_KeyDown);
			// 
			// eBandMenu
			// 
			this.eBandMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuLeft,
            this.menuCenter,
            this.menuRight,
            this.menuItem6,
            this.menuItem2,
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
            this.menuGrow});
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
			// menuItem2
			// 
			this.menuItem2.Index = 4;
			this.menuItem2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuInsertData,
            this.menuInsertText,
            this.menuInsertImage,
            this.menuInsertNest,
            this.menuInsertParam,
            this.menuInsertFormula});
			this.menuItem2.Text = "&Insert";
			// 
			// menuInsertData
			// 
			this.menuInsertData.Index = 0;
			this.menuInsertData.Text = "&Data or Prompts";
			this.menuInsertData.Click += new System.EventHandler(this.menuInsertData_Click);
			// 
			// menuInsertText
			// 
			this.menuInsertText.Index = 1;
			this.menuInsertText.Text = "&Text";
			this.menuInsertText.Click += new System.EventHandler(this.menuInsertText_Click);
			// 
			// menuInsertImage
			// 
			this.menuInsertImage.Index = 2;
			this.menuInsertImage.Text = "&Image";
			this.menuInsertImage.Click += new System.EventHandler(this.menuInsertImage_Click);
			// 
			// menuInsertNest
			// 
			this.menuInsertNest.Index = 3;
			this.menuInsertNest.Text = "&Nested Building Block";
			this.menuInsertNest.Click += new System.EventHandler(this.menuInsertNest_Click);
			// 
			// menuInsertParam
			// 
			this.menuInsertParam.Index = 4;
			this.menuInsertParam.Text = "&Parameter Entry";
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
			this.menuClearStyle.Click += new System.EventHandler(this.menuClearStyle_Click);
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
			// menuGrow
			// 
			this.menuGrow.Index = 16;
			this.menuGrow.Text = "&Grow to Fit...";
			this.menuGrow.Click += new System.EventHandler(this.menuGrow_Click);
			// 
			// eConc
			// 
			this.eConc.BackColor = System.Drawing.Color.White;
			this.eConc.BandController = null;
			this.eConc.ContextMenu = this.eBandMenu;
			this.eConc.Location = new System.Drawing.Point(72, 128);
			this.eConc.Name = "eConc";
			this.eConc.Size = new System.Drawing.Size(144, 32);
			this.eConc.TabIndex = 3;
			this.eConc.Text = "BandEditPanel3";
			this.eConc.Enter += new System.EventHandler(this.bandPanel_Enter);
			this.eConc.DoubleClick += new System.EventHandler(this.bandPanel_DoubleClick);
			this.eConc.FocusRectChanged += new Alrivio.Forms.BandEditEventHandler(this.bandPanel_FocusRectChanged);
			this.eConc.KeyDown += new System.Windows.Forms.KeyEventHandler(this.bandPanel_KeyDown);
			// 
			// eRepeater
			// 
			this.eRepeater.BackColor = System.Drawing.Color.White;
			this.eRepeater.BandController = null;
			this.eRepeater.ContextMenu = this.eBandMenu;
			this.eRepeater.Location = new System.Drawing.Point(72, 88);
			this.eRepeater.Name = "eRepeater";
			this.eRepeater.Size = new System.Drawing.Size(144, 32);
			this.eRepeater.TabIndex = 2;
			this.eRepeater.Text = "BandEditPanel1";
			this.eRepeater.Enter += new System.EventHandler(this.bandPanel_Enter);
			this.eRepeater.DoubleClick += new System.EventHandler(this.bandPanel_DoubleClick);
			this.eRepeater.FocusRectChanged += new Alrivio.Forms.BandEditEventHandler(this.bandPanel_FocusRectChanged);
			this.eRepeater.KeyDown += new System.Windows.Forms.KeyEventHandler(this.bandPanel_KeyDown);
			// 
			// eIntro
			// 
			this.eIntro.BackColor = System.Drawing.Color.White;
			this.eIntro.BandController = null;
			this.eIntro.ContextMenu = this.eBandMenu;
			this.eIntro.Location = new System.Drawing.Point(72, 8);
			this.eIntro.Name = "eIntro";
			this.eIntro.Size = new System.Drawing.Size(144, 32);
			this.eIntro.TabIndex = 0;
			this.eIntro.Text = "BandEditPanel1";
			this.eIntro.Enter += new System.EventHandler(this.bandPanel_Enter);
			this.eIntro.DoubleClick += new System.EventHandler(this.bandPanel_DoubleClick);
			this.eIntro.FocusRectChanged += new Alrivio.Forms.BandEditEventHandler(this.bandPanel_FocusRectChanged);
			this.eIntro.KeyDown += new System.Windows.Forms.KeyEventHandler(this.bandPanel_KeyDown);
			// 
			// eHeader
			// 
			this.eHeader.BackColor = System.Drawing.Color.White;
			this.eHeader.BandController = null;
			this.eHeader.ContextMenu = this.eBandMenu;
			this.eHeader.Location = new System.Drawing.Point(72, 48);
			this.eHeader.Name = "eHeader";
			this.eHeader.Size = new System.Drawing.Size(144, 32);
			this.eHeader.TabIndex = 1;
			this.eHeader.Text = "BandEditPanel1";
			this.eHeader.Enter += new System.EventHandler(this.bandPanel_Enter);
			this.eHeader.DoubleClick += new System.EventHandler(this.bandPanel_DoubleClick);
			this.eHeader.FocusRectChanged += new Alrivio.Forms.BandEditEventHandler(this.bandPanel_FocusRectChanged);
			this.eHeader.KeyDown += new System.Windows.Forms.KeyEventHandler(this.bandPanel_KeyDown);
			// 
			// eGroupBy
			// 
			this.eGroupBy.Location = new System.Drawing.Point(101, 121);
			this.eGroupBy.Name = "eGroupBy";
			this.eGroupBy.Size = new System.Drawing.Size(298, 20);
			this.eGroupBy.TabIndex = 2;
			this.eGroupBy.TextChanged += new System.EventHandler(this.opitonChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.eColWidth);
			this.groupBox2.Controls.Add(this.label11);
			this.groupBox2.Controls.Add(this.eCols);
			this.groupBox2.Controls.Add(this.label8);
			this.groupBox2.Location = new System.Drawing.Point(408, 163);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(234, 64);
			this.groupBox2.TabIndex = 6;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Printing options";
			this.groupBox2.Visible = false;
			// 
			// eColWidth
			// 
			this.eColWidth.Location = new System.Drawing.Point(120, 40);
			this.eColWidth.Name = "eColWidth";
			this.eColWidth.Size = new System.Drawing.Size(56, 20);
			this.eColWidth.TabIndex = 1;
			this.eColWidth.ValueChanged += new System.EventHandler(this.opitonChanged);
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(16, 40);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(70, 13);
			this.label11.TabIndex = 4;
			this.label11.Text = "Column width";
			// 
			// eCols
			// 
			this.eCols.Location = new System.Drawing.Point(120, 16);
			this.eCols.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.eCols.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.eCols.Name = "eCols";
			this.eCols.Size = new System.Drawing.Size(56, 20);
			this.eCols.TabIndex = 0;
			this.eCols.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.eCols.ValueChanged += new System.EventHandler(this.opitonChanged);
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(16, 16);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(47, 13);
			this.label8.TabIndex = 0;
			this.label8.Text = "Columns";
			// 
			// eCanDelete
			// 
			this.eCanDelete.Location = new System.Drawing.Point(6, 52);
			this.eCanDelete.Name = "eCanDelete";
			this.eCanDelete.Size = new System.Drawing.Size(200, 20);
			this.eCanDelete.TabIndex = 3;
			this.eCanDelete.Text = "User can delete rows";
			this.eCanDelete.CheckedChanged += new System.EventHandler(this.opitonChanged);
			// 
			// eCanAdd
			// 
			this.eCanAdd.Location = new System.Drawing.Point(6, 36);
			this.eCanAdd.Name = "eCanAdd";
			this.eCanAdd.Size = new System.Drawing.Size(200, 20);
			this.eCanAdd.TabIndex = 2;
			this.eCanAdd.Text = "User can add rows";
			this.eCanAdd.CheckedChanged += new System.EventHandler(this.opitonChanged);
			// 
			// eCanEdit
			// 
			this.eCanEdit.Location = new System.Drawing.Point(6, 20);
			this.eCanEdit.Name = "eCanEdit";
			this.eCanEdit.Size = new System.Drawing.Size(200, 20);
			this.eCanEdit.TabIndex = 1;
			this.eCanEdit.Text = "User can edit rows";
			this.eCanEdit.CheckedChanged += new System.EventHandler(this.opitonChanged);
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(5, 121);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(58, 13);
			this.label7.TabIndex = 4;
			this.label7.Text = "Initial filters";
			// 
			// eLabelsAbove
			// 
			this.eLabelsAbove.Location = new System.Drawing.Point(6, 68);
			this.eLabelsAbove.Name = "eLabelsAbove";
			this.eLabelsAbove.Size = new System.Drawing.Size(200, 20);
			this.eLabelsAbove.TabIndex = 4;
			this.eLabelsAbove.Text = "Labels above (grid layout)";
			this.eLabelsAbove.CheckedChanged += new System.EventHandler(this.opitonChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.eDataSource);
			this.groupBox1.Location = new System.Drawing.Point(5, 53);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(394, 56);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Data Source";
			// 
			// eDataSource
			// 
			this.eDataSource.Location = new System.Drawing.Point(20, 20);
			this.eDataSource.Name = "eDataSource";
			this.eDataSource.Size = new System.Drawing.Size(368, 40);
			this.eDataSource.TabIndex = 0;
			this.eDataSource.Changed += new System.EventHandler(this.eDataSource_Changed);
			// 
			// eComment
			// 
			this.eComment.Location = new System.Drawing.Point(74, 29);
			this.eComment.Name = "eComment";
			this.eComment.Size = new System.Drawing.Size(322, 20);
			this.eComment.TabIndex = 15;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(2, 29);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(54, 13);
			this.label2.TabIndex = 14;
			this.label2.Text = "Comment:";
			// 
			// eName
			// 
			this.eName.Location = new System.Drawing.Point(74, 5);
			this.eName.MaxLength = 32;
			this.eName.Name = "eName";
			this.eName.Size = new System.Drawing.Size(184, 20);
			this.eName.TabIndex = 13;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(2, 5);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(38, 13);
			this.label3.TabIndex = 12;
			this.label3.Text = "Name:";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.eLabelsAbove);
			this.groupBox3.Controls.Add(this.eCanDelete);
			this.groupBox3.Controls.Add(this.eCanAdd);
			this.groupBox3.Controls.Add(this.eCanEdit);
			this.groupBox3.Location = new System.Drawing.Point(408, 53);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(234, 104);
			this.groupBox3.TabIndex = 5;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Options";
			// 
			// eTabs
			// 
			this.eTabs.Controls.Add(this.eGeneralPage);
			this.eTabs.Controls.Add(this.eLayoutPage);
			this.eTabs.Controls.Add(this.eResultsPage);
			this.eTabs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.eTabs.Location = new System.Drawing.Point(0, 0);
			this.eTabs.Name = "eTabs";
			this.eTabs.SelectedIndex = 0;
			this.eTabs.Size = new System.Drawing.Size(676, 350);
			this.eTabs.TabIndex = 1;
			this.eTabs.TabStop = false;
			this.eTabs.SelectedIndexChanged += new System.EventHandler(this.eTabs_SelectedIndexChanged);
			// 
			// eGeneralPage
			// 
			this.eGeneralPage.BackColor = System.Drawing.Color.Transparent;
			this.eGeneralPage.Controls.Add(this.eBackColor);
			this.eGeneralPage.Controls.Add(this.label1);
			this.eGeneralPage.Controls.Add(this.panel3);
			this.eGeneralPage.Controls.Add(this.label12);
			this.eGeneralPage.Controls.Add(this.eStickyMargin);
			this.eGeneralPage.Controls.Add(this.label4);
			this.eGeneralPage.Controls.Add(this.groupBox2);
			this.eGeneralPage.Controls.Add(this.groupBox1);
			this.eGeneralPage.Controls.Add(this.groupBox3);
			this.eGeneralPage.Controls.Add(this.eGroupBy);
			this.eGeneralPage.Controls.Add(this.label7);
			this.eGeneralPage.Location = new System.Drawing.Point(4, 22);
			this.eGeneralPage.Name = "eGeneralPage";
			this.eGeneralPage.Size = new System.Drawing.Size(668, 324);
			this.eGeneralPage.TabIndex = 0;
			this.eGeneralPage.Text = "General";
			this.eGeneralPage.UseVisualStyleBackColor = true;
			// 
			// eBackColor
			// 
			this.eBackColor.EditValue = System.Drawing.Color.Empty;
			this.eBackColor.Location = new System.Drawing.Point(101, 172);
			this.eBackColor.Name = "eBackColor";
			this.eBackColor.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.eBackColor.Size = new System.Drawing.Size(45, 20);
			this.eBackColor.TabIndex = 4;
			this.eBackColor.EditValueChanged += new System.EventHandler(this.opitonChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(7, 172);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(91, 13);
			this.label1.TabIndex = 21;
			this.label1.Text = "Background color";
			// 
			// panel3
			// 
			this.panel3.AutoSize = true;
			this.panel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.panel3.Controls.Add(this.eHelp);
			this.panel3.Controls.Add(this.eComment);
			this.panel3.Controls.Add(this.label3);
			this.panel3.Controls.Add(this.eName);
			this.panel3.Controls.Add(this.label2);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel3.Location = new System.Drawing.Point(0, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(668, 52);
			this.panel3.TabIndex = 0;
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new System.Drawing.Point(157, 145);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(183, 13);
			this.label12.TabIndex = 20;
			this.label12.Text = "(Number of grid rows in the Repeater)";
			// 
			// eStickyMargin
			// 
			this.eStickyMargin.Location = new System.Drawing.Point(101, 145);
			this.eStickyMargin.Name = "eStickyMargin";
			this.eStickyMargin.Size = new System.Drawing.Size(56, 20);
			this.eStickyMargin.TabIndex = 3;
			this.eStickyMargin.ValueChanged += new System.EventHandler(this.opitonChanged);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(5, 145);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(70, 13);
			this.label4.TabIndex = 18;
			this.label4.Text = "Sticky margin";
			// 
			// eLayoutPage
			// 
			this.eLayoutPage.Controls.Add(this.eLayoutScrollPanel);
			this.eLayoutPage.Controls.Add(this.bandEditMenu1);
			this.eLayoutPage.Location = new System.Drawing.Point(4, 22);
			this.eLayoutPage.Name = "eLayoutPage";
			this.eLayoutPage.Size = new System.Drawing.Size(668, 324);
			this.eLayoutPage.TabIndex = 1;
			this.eLayoutPage.Text = "Layout";
			this.eLayoutPage.UseVisualStyleBackColor = true;
			// 
			// bandEditMenu1
			// 
			this.bandEditMenu1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.bandEditMenu1.Location = new System.Drawing.Point(0, 273);
			this.bandEditMenu1.Name = "bandEditMenu1";
			this.bandEditMenu1.Size = new System.Drawing.Size(668, 51);
			this.bandEditMenu1.TabIndex = 14;
			this.bandEditMenu1.MenuCommand += new System.Windows.Forms.KeyEventHandler(this.bandPanel_KeyDown);
			// 
			// eResultsPage
			// 
			this.eResultsPage.Controls.Add(this.eResultSeries);
			this.eResultsPage.Controls.Add(this.eParamPanel);
			this.eResultsPage.Location = new System.Drawing.Point(4, 22);
			this.eResultsPage.Name = "eResultsPage";
			this.eResultsPage.Size = new System.Drawing.Size(668, 324);
			this.eResultsPage.TabIndex = 2;
			this.eResultsPage.Text = "Results";
			this.eResultsPage.UseVisualStyleBackColor = true;
			// 
			// eResultSeries
			// 
			this.eResultSeries.Dock = System.Windows.Forms.DockStyle.Fill;
			this.eResultSeries.Location = new System.Drawing.Point(0, 20);
			this.eResultSeries.Name = "eResultSeries";
			this.eResultSeries.Size = new System.Drawing.Size(668, 304);
			this.eResultSeries.TabIndex = 2;
			// 
			// eParamPanel
			// 
			this.eParamPanel.Controls.Add(this.eEnterParams);
			this.eParamPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.eParamPanel.Location = new System.Drawing.Point(0, 0);
			this.eParamPanel.Name = "eParamPanel";
			this.eParamPanel.Size = new System.Drawing.Size(668, 20);
			this.eParamPanel.TabIndex = 1;
			// 
			// eEnterParams
			// 
			this.eEnterParams.AutoSize = true;
			this.eEnterParams.Location = new System.Drawing.Point(11, 3);
			this.eEnterParams.Name = "eEnterParams";
			this.eEnterParams.Size = new System.Drawing.Size(88, 13);
			this.eEnterParams.TabIndex = 5;
			this.eEnterParams.TabStop = true;
			this.eEnterParams.Text = "Enter Parameters";
			this.eEnterParams.Click += new System.EventHandler(this.eEnterParams_Click);
			// 
			// eInsertMenu
			// 
			this.eInsertMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuInsertData2,
            this.menuInsertText2,
            this.menuInsertImage2,
            this.menuInsertNest2,
            this.menuInsertParam2,
            this.menuInsertFormula2});
			// 
			// menuInsertData2
			// 
			this.menuInsertData2.Index = 0;
			this.menuInsertData2.Text = "&Data or Prompts";
			this.menuInsertData2.Click += new System.EventHandler(this.menuInsertData_Click);
			// 
			// menuInsertText2
			// 
			this.menuInsertText2.Index = 1;
			this.menuInsertText2.Text = "&Text";
			this.menuInsertText2.Click += new System.EventHandler(this.menuInsertText_Click);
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
			this.menuInsertNest2.Click += new System.EventHandler(this.menuInsertNest_Click);
			// 
			// menuInsertParam2
			// 
			this.menuInsertParam2.Index = 4;
			this.menuInsertParam2.Text = "&Parameter Entry";
			this.menuInsertParam2.Click += new System.EventHandler(this.menuInsertParam_Click);
			// 
			// menuInsertFormula2
			// 
			this.menuInsertFormula2.Index = 5;
			this.menuInsertFormula2.Text = "&Formula";
			this.menuInsertFormula2.Click += new System.EventHandler(this.menuInsertFormula_Click);
			// 
			// eHelp
			// 
			this.eHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.eHelp.AutoSize = true;
			this.eHelp.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.eHelp.Location = new System.Drawing.Point(641, 3);
			this.eHelp.Name = "eHelp";
			this.eHelp.Size = new System.Drawing.Size(24, 21);
			this.eHelp.TabIndex = 16;
			this.eHelp.Click += new System.EventHandler(this.eHelp_Click);
			// 
			// ListForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(676, 350);
			this.Controls.Add(this.eTabs);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.Name = "ListForm";
			this.Load += new System.EventHandler(this.ListForm_Load);
			this.eLayoutScrollPanel.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.eColWidth)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eCols)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.eTabs.ResumeLayout(false);
			this.eGeneralPage.ResumeLayout(false);
			this.eGeneralPage.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.eBackColor.Properties)).EndInit();
			this.panel3.ResumeLayout(false);
			this.panel3.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.eStickyMargin)).EndInit();
			this.eLayoutPage.ResumeLayout(false);
			this.eResultsPage.ResumeLayout(false);
			this.eParamPanel.ResumeLayout(false);
			this.eParamPanel.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion


		public override void Execute(NutEditingContext editingContext, NutGroup group,
			NutBase nut, Form mdi, INutWindowManager nutWindowManager, IHelpProvider hintSink,
			AxArgumentSet paramArgs, Hyperlink hy)
		{
			try
			{
				// Everything below runs with changedInCode raised. The finally block lowers it and
				// calls base.Execute, even when an exception escapes.
				listNut = (ListNut)nut;
				changedInCode = true;
				nutGroup = group;
				// The override applies only in ResultsOnly context. createDataManager prefers it over
				// listNut.DataSource.
				if (hy != null && editingContext == NutEditingContext.ResultsOnly)
					dataSourceOverride = hy.DataSourceOverride;

				// defind default bands if necessary
				if(listNut.Intro == null)
					listNut.Intro = new Band();
				// Every band is guaranteed non-null from here on, so band controllers and
				// addToBand can use them without checks.
				if (listNut.Header == null)
					listNut.Header = new Band();
				if (listNut.Repeater == null)
					listNut.Repeater = new Band();
				if (listNut.Conc == null)
					listNut.Conc = new Band();
				if (listNut.BrokenHeader == null)
					listNut.BrokenHeader = new Band();

				// create a ParameterShed exemplar to collect master/detail params
				// (none should be present at design time, but there's no way to
				// tell them apart from the table row params, and/or optional filters)
				paramShed = new AxParameterShed();
				// Stored for createDataManager, which passes these arguments with paramShed when
				// it builds the design-time DataManager.
				this.paramArgs = paramArgs;

				// create already so the edit panels can use it
				mainEditPanel = new ListEditPanel();
				mainEditPanel.CloseVisible = false; // never allow closing the main display
				// Added to the series before any preview is loaded so loadPreview and the band
				// panels find it ready.
				eResultSeries.AddPanel(mainEditPanel);
				mainEditPanel.ReloadCommand +=
					new ListCommandEventHandler(
					anyEditPanel_ReloadClicked);
				mainEditPanel.HyperlinkClicked += new
					ListCommandEventHandler(
					anyEditPanel_HyperlinkClicked);

				mainEditPanel.CommitClicked += new System.EventHandler(
					this.anyEditPanel_CommitClicked);

				// addCells is false here because the existing cells are added through addToBand
				// below. Linking has to follow creation, because each call replaces all five
				// controllers.
				createBandControllers( false );
				linkBandControllers();
				// Each band panel gets the same shared paramShed and routes nested-list creation
				// back to hyperlink_NestedListCreated.
				foreach (BandEditPanel panel in allBands)
					panel.Initialize( group, nut, nutWindowManager,
						hintSink, paramShed, new UsedNutEventHandler(
						this.hyperlink_NestedListCreated) );

				// Basic design-language controls.
				eName.Text = nut.Name;
				eComment.Text = nut.Comment;
				if (nut.IsNested)
					eName.Enabled = false; // lame, but:
				// nested nuts must have the same name as the used nut they reference.

				if (listNut.DataSource == null)
					listNut.DataSource = new NutDataSource();
				// The data source was made non-null just above, because Init and SetDataSource
				// both receive it.
				eDataSource.Init(nutGroup, nutWindowManager, this, listNut);
				eDataSource.SetDataSource(listNut.DataSource);
				eCanEdit.Checked = listNut.CanEdit;
				eCanAdd.Checked = listNut.CanAdd;
				eCanDelete.Checked = listNut.CanDelete;
				eLabelsAbove.Checked = listNut.LabelsAboveDefault;
				// NumericUpDown throws ArgumentOutOfRangeException for values outside its range.
				// The designer sets no bounds for eStickyMargin, so the default 0–100 applies.
				eStickyMargin.Value = listNut.RepeaterStickyMargin;
				eBackColor.Color = listNut.BackColor;
				eGroupBy.Text = listNut.GroupBy1;

				// band layout
				if (editingContext != NutEditingContext.ResultsOnly)
				{
					// In ResultsOnly context the band panels stay empty, because the tabs are
					// hidden and only the results are shown.
					addToBand(eIntro, listNut.Intro);
					addToBand(eHeader, listNut.Header);
					addToBand(eRepeater, listNut.Repeater);
					addToBand(eConc, listNut.Conc);
					addToBand(eBrokenHeader, listNut.BrokenHeader);
				}

				this.curSelectedPage = eGeneralPage;
				this.MdiParent = mdi;

				// DesignFirst skips the preview and opens on General. Any other context tries the
				// preview. Only ResultsOnly treats a failed preview as fatal.
				if (editingContext != NutEditingContext.DesignFirst
					&& loadPreview(false))
				{
					// A successful preview opens the form on Results. curSelectedPage is set first
					// so the tab switch is treated as already on Results.
					this.curSelectedPage = eResultsPage;
					eTabs.SelectedTab = eResultsPage;
					showHideResultsPanel();
				}
				else if (editingContext == NutEditingContext.ResultsOnly)
				{
					Dispose();
					return;
				}

				// Packing triggers anyBandController_Packed, which sizes and stacks the band
				// panels before the width is computed below.
				packAll(true);
			
				// make the form not too squishy by default
				int minWidth = eRepeater.BandController.PrefSize.Width; // doesn't
			// consider possible wider header or conc, or bands being added later
				if (mainEditPanel != null && mainEditPanel.Controller != null)
					minWidth = mainEditPanel.Controller.Width + 16; // pack
			// inserted scrollview to tighter width than above
				this.ClientSize = new System.Drawing.Size(
					Math.Max(STARTWIDTH, minWidth), this.ClientSize.Height);
			}
			finally
			{
				// Reset here so a failure anywhere above still leaves the option and tab handlers
				// active.
				changedInCode = false;
				if (!IsDisposed) // if loadPreview failed, we already disposed
					base.Execute(editingContext, group, nut, mdi, nutWindowManager,
						hintSink, paramArgs, hy);
			}
			// The form disposes itself inside the try when a ResultsOnly preview fails. Nothing
			// after this point may touch controls in that case.
			if (IsDisposed)
				return;
			// Example: a repeater preferred width of 500 and a preview controller width of 700
			// give minWidth 716, so the client width becomes Math.Max(680, 716) = 716.
			if (editingContext == NutEditingContext.ResultsOnly)
			{
				// In ResultsOnly context only the results show. The series and parameter bar are
				// reparented onto the form and the tabs are hidden. Layout is suspended so the
				// move lays out once.
				this.SuspendLayout(); // eResultSeries (a scrollpanel) must be
				eResultSeries.Parent = this; // parented to the ListForm, thus
				eParamPanel.Parent = this; // removed from the [empty] eTabs
				eTabs.Hide();
				this.ResumeLayout();
			}
		}


		/// <summary>
		/// Header, Conc and Repeater each see the other two, so styles and tags can be considered
		/// across them. Intro and BrokenHeader are not linked. This must be rerun after
		/// createBandControllers, since the old links point at discarded controllers.
		/// </summary>
		private void linkBandControllers()
		{
			// link masters to detail cell controllers for styles/tags to consider
			eHeader.BandController.XMen =
				new BandController[] {eRepeater.BandController , eConc.BandController};
			eConc.BandController.XMen =
				new BandController[] {eRepeater.BandController , eHeader.BandController};
			eRepeater.BandController.XMen =
				new BandController[] {eConc.BandController , eHeader.BandController};
		}


		/// <summary>
		/// Replaces the controller on all five bands and subscribes Packed on each new one. Every
		/// controller shares one NullNestedScrollBarProvider and the form's font. addCells is true
		/// only when rebuilding after auto-layout.
		/// </summary>
		protected void createBandControllers(bool addCells)
		{
			NullNestedScrollBarProvider nsp = new NullNestedScrollBarProvider();
			eIntro.BandController = new ListBandController( listNut.Intro, this.Font,
				addCells, nsp, true, false, nutGroup );
			eHeader.BandController = new ListBandController( listNut.Header, this.Font,
				addCells, nsp, true, false, nutGroup );
			eRepeater.BandController = new ListBandController( listNut.Repeater, this.Font,
				addCells, nsp, true, false, nutGroup );
			eConc.BandController = new ListBandController( listNut.Conc, this.Font,
				addCells, nsp, true, false, nutGroup );
			eBrokenHeader.BandController = new ListBandController( listNut.BrokenHeader, this.Font,
				addCells, nsp, true, false, nutGroup );
			foreach (BandEditPanel panel in allBands)
				panel.BandController.Packed +=
					new EventHandler(anyBandController_Packed);
		}


		/// <summary>
		/// A null band is skipped. Cells are added one by one, and the band is packed once at the
		/// end.
		/// </summary>
		protected void addToBand(BandEditPanel bandedit, Band band)
		{
			if (band == null)
				return;
			foreach (CellBase cell in band.Cells)
				bandedit.AddCell(cell, false, false);
			bandedit.Pack();
		}


		/// <summary>
		/// Only Intro, Repeater and BrokenHeader are packed here, as the existing comment notes for
		/// Header and Conc.
		/// </summary>
		protected void packAll(bool stylesChanged)
		{
			eIntro.Pack(stylesChanged);
			eRepeater.Pack(stylesChanged);
			// can't repack Header or Conc here, masterSavvy
			eBrokenHeader.Pack(stylesChanged);
		}


		#region DESIGN AND DATA

		/// <summary>
		/// Only name and comment are copied here. The other options are written straight into
		/// listNut by opitonChanged as they change.
		/// </summary>
		protected override void updateNutFromForm()
		{
			// save design-language issues
			nut.Name = eName.Text;
			nut.Comment = eComment.Text;
		}

		/// <summary>
		/// When a nested cell creates a used list, that list gets a clone of this list's data
		/// source, so edits to one do not affect the other. The static flag then makes the next
		/// ListForm that loads open the chooser. Returns false in every case.
		/// </summary>
		private bool hyperlink_NestedListCreated(object sender, NutBase.UsedNut usedNut)
		{
			NutBase u = usedNut.Resolve(nutGroup, listNut);
			if (u is ListNut)
			{
				ListNut use = (ListNut)u;
				use.DataSource = listNut.DataSource.Clone();

				ChooseFishnetsNextTime = true;
			}

			return false;
		}

		/// <summary>
		/// Returns whether the results may be discarded. An open cell whose edit fails validation
		/// stops everything. The dialog answers are: 2 (cancel) keeps the data, 1 (no) discards it,
		/// and any other answer commits every panel. Example: two panels where only the second has
		/// changes, and the user answers yes, so both are passed to commitChanges; a failure on
		/// either returns false.
		/// </summary>
		protected override bool okToDropData()
		{
			if (curSelectedPage != eResultsPage)
				return true; // no panels to commit changes on
			List<Control> panels = eResultSeries.Panels;
			bool atLeastOneHasChanges = false;
			foreach (ListEditPanel each in panels)
			{
				if (! each.StopEditingDataCell(false))
					return false; // validation error
				if (each.HasChanges)
					atLeastOneHasChanges = true;
			}
			if (! atLeastOneHasChanges)
				return true;
			int answer = MessageForm.ShowYESNOCANCEL( "There are uncommitted changes. Save now?");
			if (answer == 2)
				return false; // cancel
			if (answer == 1)
				return true; // no, discard changes
			foreach (ListEditPanel each in panels)
			{
				if (! commitChanges(each))
					return false;
			}
			return true;
		}


		/// <summary>
		/// Builds a new results panel for a Crowd hyperlink to the right of the clicked panel. hy
		/// is dereferenced, so callers must pass it non-null.
		/// </summary>
		private void crowdResults(ListEditPanel clickedon, ListNut list, AxArgumentSet targetArgs,
			Hyperlink hy)
		{
			if (! okToDropData())
				return;
			// remove any other panels in the series "right" of the parent
			eResultSeries.ClearFrom(clickedon, false, false);

			AxParameterShed oppggs = paramShed;
			// With explicit target arguments, a fresh shed is used so the crowd query's parameters
			// do not land in the form's own paramShed.
			if (targetArgs != null)
				oppggs = new AxParameterShed();
			try
			{
				// The hyperlink's data source override, when present, replaces the target list's
				// own source. Its TableName is then used for the controller as well.
				NutDataSource fishnet = list.DataSource;
				if (hy.DataSourceOverride != null)
					fishnet = hy.DataSourceOverride;
				DataManager dataManager = DataManager.CreateFromDataSource(
					fishnet, listNut, oppggs, targetArgs, nutGroup);

				ListEditPanel panel = new ListEditPanel();
				eResultSeries.AddPanel(panel);
				// Created after the panel joins the series because the controller needs the
				// panel's nested scrollbar provider.
				ListController crowdLic = new ListController(list,
					nutGroup, dataManager, fishnet.TableName, this.Font,
					false, panel.NestedScrollbarProvider); // not readonly
				crowdLic.InitTopData();
				panel.Init(nutGroup.MainPond, crowdLic);

				panel.ReloadCommand +=
					new ListCommandEventHandler(
					anyEditPanel_ReloadClicked);
				panel.HyperlinkClicked +=
					new ListCommandEventHandler(
					anyEditPanel_HyperlinkClicked);
				panel.CloseClicked +=
					new System.EventHandler(this.anyEditPanel_CloseClicked);
				panel.CommitClicked += new System.EventHandler(this.anyEditPanel_CommitClicked);
			}
			catch (Exception ohQ)
			{
				MessageForm.ShowOK(this, ohQ.Message, null, ohQ);
				return;
			}
		}


		private bool commitChanges(ListEditPanel lep)
		{
			try
			{
				// Saves the panel's whole DataSet through FormsUtils. Any exception gives false,
				// because the save reports its own errors.
				AxDataSet dataSet = (AxDataSet) lep.Controller.DataTable.DataSet;
				return FormsUtils.SaveDataSet(this, dataSet, nutGroup.MainPond,
					lep.Controller);
			}
			catch {return false;} // problem was already reported
		}


		/// <summary>
		/// Cache-or-fetch from dataManager
		/// Will set dataManager into existence if it's null.
		/// </summary>  
		protected string[] getColNames()
		{
			// After a failed createDataManager the user has already seen an error. An empty array
			// is returned so callers get no columns instead of an exception.
			if (dataManager == null)
				createDataManager();
			if (dataManager == null)
				return new string[0]; // caller gives user feedback
			return dataManager.GetColumnNames( listNut.DataSource.TableName );
		}


		/// <summary>
		/// Reports the focused band panel and its model Band. Both are null, with false returned,
		/// until some band has received focus.
		/// </summary>
		protected bool getSelectedBand(out Band band, out BandEditPanel bandedit)
		{
			bandedit = recentlyFocusedBand;
			if (bandedit == null)
			{
				band = null;
				return false;
			}
			band = bandedit.BandController.Band;
			return true;
		}


		protected BandEditPanel getSelectedBand()
		{
			Band test;
			BandEditPanel result;
			if (! getSelectedBand(out test, out result))
				return null;
			return result;
		}


		/// <summary>
		/// if-yesno; modifies listNut; clears bands and recreates
		/// </summary>  
		private void offerToAutoCreateCells()
		{
			// If the Repeater already has cells, the question mentions erasing and button 1 is the
			// default; otherwise button 0 is. An answer of 1 abandons the operation.
			bool detailLayoutDetermined = listNut.Repeater.Cells.Count > 0;
			string confirm = detailLayoutDetermined
				? "Erase layout and recreate it based on new data source?"
				: "Auto-create layout based on this datasource?";
			int defButn = detailLayoutDetermined ? 1 : 0;
			if (MessageForm.Show(confirm, MessageForm.AYESNO, defButn, 1)
				== 1)
				return;
			try
			{
				if (dataManager == null)
					createDataManager();
				// A dataManager that is still null after createDataManager makes this throw. The
				// catch below then shows that error as well.
				AxDataSet loadMe = dataManager.GetData();
				ListNut prefab = new ListBuilder( (AxDataTable)loadMe.Tables[
					listNut.DataSource.TableName], listNut.DataSource,
					eLabelsAbove.Checked, true, listNut.DataSource.Kind).Result;
				// The Repeater is always replaced from the generated list. The Header is replaced
				// only when labels go above, because only then do the labels live in the Header
				// band.
				listNut.Repeater.Cells.Clear();
				listNut.Repeater.Cells.AddRange(prefab.Repeater.Cells);
				if (eLabelsAbove.Checked)
				{
					listNut.Header.Cells.Clear();
					listNut.Header.Cells.AddRange(prefab.Header.Cells);
				}
				// The model's cells changed, so the controllers are rebuilt with addCells true,
				// then relinked and repacked.
				createBandControllers( true );
				linkBandControllers();
				packAll( true );
			}
			catch (Exception ohH)
			{
				MessageForm.ShowOK(this, ohH.Message, null, ohH);
			}
		}

		#endregion

		#region UNPRODUCTIVE FLOW CONTROL, EVENTS, ETC

		private void btnOpen_Click( object sender, EventArgs e )
		{
			BandEditPanel panel = getSelectedBand();
			if (panel == null)
				return;
			bool unclaimed;
			// Column names are passed so the open command can offer data columns. The band regains
			// focus only if the command handled the request.
			panel.CellCommand_Open( this.getColNames(), out unclaimed);
			if (! unclaimed)
				panel.Focus();
		}
		private void btnInsert_Click( object sender, EventArgs e )
		{
			BandEditPanel panel = getSelectedBand();
			if (panel == null)
				return;
			// Shows the insert menu at the panel's top-left corner. Its items reuse the handlers
			// of the band context menu's Insert submenu.
			eInsertMenu.Show(panel, Point.Empty);
		}

		private void menuInsertData_Click( object sender, EventArgs e )
		{
			BandEditPanel panel = getSelectedBand();
			if (panel == null)
				return;
			bool unclaimed;
			// belongs on header if repeater instigator
			BandEditPanel crosstown;
			// When inserting from the Repeater, the companion band is the Header so column labels
			// go above the details. From any other band, the band itself is used.
			crosstown = panel == eRepeater ? eHeader : panel;
			panel.CellCommand_InsertDataCells(this.getColNames(),
				listNut.LabelsAboveDefault, crosstown, out unclaimed);
			if (! unclaimed)
				panel.Focus();
		}


		private void menuInsertHelper(CellBase toInsert)
		{
			BandEditPanel panel = getSelectedBand();
			if (panel == null)
				return;
			bool unclaimed;
			// Shared by the text, image, nest, parameter and formula inserts. Each passes a
			// freshly created cell, so no cell instance is shared between inserts.
			panel.CellCommand_Insert(toInsert, out unclaimed);
			if (! unclaimed)
				panel.Focus();
		}

		private void menuInsertText_Click( object sender, EventArgs e )
		{
			this.menuInsertHelper(new CellStaticText());
		}
		private void menuInsertImage_Click( object sender, EventArgs e )
		{
			this.menuInsertHelper(new CellStaticImage());
		}
		private void menuInsertNest_Click( object sender, EventArgs e )
		{
			this.menuInsertHelper(new CellNest());
		}
		private void menuInsertParam_Click( object sender, EventArgs e )
		{
			this.menuInsertHelper(new CellParam());
		}
		private void menuInsertFormula_Click( object sender, EventArgs e )
		{
			// The Formula menu item inserts a CellData cell.
			this.menuInsertHelper(new CellData());
		}
		private void btnDelete_Click( object sender, EventArgs e )
		{
			BandEditPanel panel = getSelectedBand();
			if (panel == null)
				return;
			panel.CellCommand_Delete();
		}
		private void menuHyperlink_Click(object sender, EventArgs e)
		{
			BandEditPanel panel = getSelectedBand();
			if (panel == null)
				return;
			panel.CellCommand_HyperlinkProperties();
		}
		private void btnWider_Click( object sender, EventArgs e )
		{
			BandEditPanel panel = getSelectedBand();
			if (panel == null)
				return;
			panel.CellCommand_Wider();
		}
		private void btnNarrower_Click( object sender, EventArgs e )
		{
			BandEditPanel panel = getSelectedBand();
			if (panel == null)
				return;
			panel.CellCommand_Narrower();
		}
		private void btnTaller_Click( object sender, EventArgs e )
		{
			BandEditPanel panel = getSelectedBand();
			if (panel == null)
				return;
			panel.CellCommand_Taller();
		}
		private void btnShorter_Click( object sender, EventArgs e )
		{
			BandEditPanel panel = getSelectedBand();
			if (panel == null)
				return;
			panel.CellCommand_Shorter();
		}
		private void btnMerge_Click( object sender, EventArgs e )
		{
			BandEditPanel panel = getSelectedBand();
			if (panel == null)
				return;
			panel.CellCommand_Merge();
		}
		private void btnSplit_Click( object sender, EventArgs e )
		{
			BandEditPanel panel = getSelectedBand();
			if (panel == null)
				return;
			panel.CellCommand_Split();
		}
		private void setSelectedAlignment( System.Drawing.ContentAlignment align )
		{
			BandEditPanel panel = getSelectedBand();
			if (panel == null)
				return;
			panel.CellCommand_Alignment(align);
		}
		private void btnLeft_Click( object sender, EventArgs e )
		{
			this.setSelectedAlignment(ContentAlignment.TopLeft);
		}
		private void btnCenter_Click( object sender, EventArgs e )
		{
			this.setSelectedAlignment(ContentAlignment.TopCenter);
		}
		private void btnRight_Click( object sender, EventArgs e )
		{
			this.setSelectedAlignment(ContentAlignment.TopRight);
		}
		private void btnFont_Click( object sender, EventArgs e )
		{
			BandEditPanel panel = getSelectedBand();
			if (panel == null)
				return;
			panel.CellCommand_Font();
		}
		private void btnStyle_Click( object sender, EventArgs e )
		{
			BandEditPanel panel = getSelectedBand();
			if (panel == null)
				return;
			panel.CellCommand_Borders();
		}
		private void menuClearStyle_Click( object sender, EventArgs e )
		{
			BandEditPanel panel = getSelectedBand();
			if (panel == null)
				return;
			panel.CellCommand_ClearFont();
		}
		private void menuClearBackground_Click( object sender, EventArgs e )
		{
			BandEditPanel panel = getSelectedBand();
			if (panel == null)
				return;
			panel.CellCommand_ClearBorders();
		}
		private void menuCut_Click( object sender, EventArgs e )
		{
			// Cut is copy followed by delete on the same focused band. With no focused band, both
			// steps do nothing.
			this.menuCopy_Click( sender, e );
			this.btnDelete_Click( sender, e );
		}
		private void menuCopy_Click( object sender, EventArgs e )
		{
			BandEditPanel panel = getSelectedBand();
			if (panel == null)
				return;
			panel.CellCommand_Copy();
		}
		private void menuPaste_Click( object sender, EventArgs e )
		{
			BandEditPanel panel = getSelectedBand();
			if (panel == null)
				return;
			panel.CellCommand_Paste();
		}
		private void menuOpenHyperlink_Click(object sender, System.EventArgs e)
		{
			BandEditPanel panel = getSelectedBand();
			if (panel == null)
				return;
			panel.CellComment_OpenLinkedNut();
		}
		private void menuGrow_Click( object sender, EventArgs e )
		{
			BandEditPanel panel = getSelectedBand();
			if (panel == null)
				return;
			panel.CellCommand_Grow();
		}

		private void opitonChanged(object sender, System.EventArgs e)
		{
			if (changedInCode)
				return;
			// Writes every option back from its control on each change, whichever control fired.
			// The nut is marked dirty before the values are copied.
			listNut.SetDirty();
			listNut.CanAdd = eCanAdd.Checked;
			listNut.CanEdit = eCanEdit.Checked;
			listNut.CanDelete = eCanDelete.Checked;
			listNut.LabelsAboveDefault = eLabelsAbove.Checked;
			listNut.RepeaterStickyMargin = (int) eStickyMargin.Value;
			listNut.BackColor = this.eBackColor.Color;
			listNut.GroupBy1 = eGroupBy.Text;
		}

		private void eDataSource_Changed(object sender, System.EventArgs e)
		{
			if (changedInCode)
				return;
			listNut.SetDirty();
			// The cached DataManager belongs to the old source. Clearing it makes the next
			// getColNames, preview or auto-layout build a new one.
			dataManager = null; // recreated lazily for the new source
			sourceChangedFlag = true;
			// design-time data retrieval handled in response to tab change
		}

		private void bandPanel_KeyDown( object sender, KeyEventArgs e )
		{
			// Also wired to bandEditMenu1.MenuCommand, so that menu's commands arrive here as key
			// events. Return opens the cell and Insert shows the insert menu.
			if (e.KeyCode == Keys.Return)
			{ 
				this.btnOpen_Click(null, null);
				e.Handled = true;
			}
			if (e.KeyCode == Keys.Insert)
			{
				this.btnInsert_Click(null, null);
				e.Handled = true;
			}
			// Ctrl+Right is tested only when the key is not Delete. The other checks are
			// independent ifs.
			if (e.KeyCode == Keys.Delete)
			{
				this.btnDelete_Click(null, null);
				e.Handled = true;
			}
			else if (e.KeyCode == Keys.Right && e.Control)
			{
				this.btnWider_Click(null, null);
				e.Handled = true;
			}
			if (e.KeyCode == Keys.Left && e.Control)
			{
				this.btnNarrower_Click(null, null);
				e.Handled = true;
			}
			if (e.KeyCode == Keys.Down && e.Control)
			{
				this.btnTaller_Click(null, null);
				e.Handled = true;
			}
			if (e.KeyCode == Keys.Up && e.Control)
			{
				this.btnShorter_Click(null, null);
				e.Handled = true;
			}
			if (e.KeyCode == Keys.OemQuestion)
			{
				this.btnSplit_Click(null, null);
				e.Handled = true;
			}
			if (e.KeyCode == Keys.Space)
			{
				this.btnMerge_Click(null, null);
				e.Handled = true;
			}
			// The letter checks compare KeyCode only and ignore modifiers, so Ctrl+L and plain L
			// both align left. The same holds for E, R, F and B.
			if (e.KeyCode == Keys.L)
			{
				this.btnLeft_Click(null, null);
				e.Handled = true;
			}
			if (e.KeyCode == Keys.E)
			{
				this.btnCenter_Click(null, null);
				e.Handled = true;
			}
			if (e.KeyCode == Keys.R)
			{
				this.btnRight_Click(null, null);
				e.Handled = true;
			}
			if (e.KeyCode == Keys.F)
			{
				this.btnFont_Click(null, null);
				e.Handled = true;
			}
			if (e.KeyCode == Keys.B)
			{
				this.btnStyle_Click(null, null);
				e.Handled = true;
			}
		}


		private void bandPanel_Enter(object sender, EventArgs e)
		{
			// The band that last gained focus stays the command target even after focus moves to
			// another control.
			recentlyFocusedBand = sender as BandEditPanel;
		}

		/// <summary>
		/// Every panel is sized to its controller's preferred size. Bands are then stacked under
		/// Intro, each advancing by at least the label height. Example: Intro at top 8 with height
		/// 20 and labels 32 high puts Header at 8 + 32 = 40; a Header 50 high then puts Repeater at
		/// 90. Each label follows its band.
		/// </summary>
		private void anyBandController_Packed(object sender, EventArgs e)
		{
			foreach (BandEditPanel panel in allBands)
				panel.Size = panel.BandController.PrefSize;
			int lblH = lblIntro.Height;
			// don't put this logic in bandController, the refresh event lags
			// the initial upper-left positioning when the form first loads
			int top = eIntro.Top +
				Math.Max(eIntro.Height, lblH);
			eHeader.Top = top;
			top += Math.Max(eHeader.Height, lblH);
			eRepeater.Top = top;
			top += Math.Max(eRepeater.Height, lblH);
			eConc.Top = top;
			top += Math.Max(eConc.Height, lblH);
			eBrokenHeader.Top = top;
			lblHeader.Top = eHeader.Top;
			lblRepeater.Top = eRepeater.Top;
			lblConc.Top = eConc.Top;
			lblBrokenHeader.Top = eBrokenHeader.Top;
		}

		private void bandPanel_FocusRectChanged(BandEditPanel caller, int gridline, int x, int y)
		{
			// The focus point is converted from band coordinates to scroll-panel coordinates
			// through screen coordinates.
			Point onScreen = caller.PointToScreen(new Point(x, y));
			Point inNestPanelCoords = eLayoutScrollPanel.PointToClient(onScreen);
			Point orgPos = eLayoutScrollPanel.AutoScrollPosition;
			Point newPos = orgPos;
			// Margin kept between the focus point and the panel edges.
			int testWid = 40; // totally arbitrary

			// Example: with a panel 668 wide, a point at X 650 overshoots by 650 + 40 − 668 = 22.
			// From a scroll position of −100 that gives −122, which is set as 122 below.
			if (inNestPanelCoords.X + testWid > eLayoutScrollPanel.Width)
				newPos.X -= inNestPanelCoords.X + testWid - eLayoutScrollPanel.Width;
			if (inNestPanelCoords.X < 0)
				newPos.X -= inNestPanelCoords.X;

			if (inNestPanelCoords.Y + testWid > eLayoutScrollPanel.Height)
				newPos.Y -= inNestPanelCoords.Y + testWid - eLayoutScrollPanel.Height;
			if (inNestPanelCoords.Y < 0)
				newPos.Y -= inNestPanelCoords.Y;

			if (! newPos.Equals(orgPos))
			{
				// AutoScrollPosition reads back as negative offsets but must be set with positive
				// ones, hence Math.Abs before assigning.
				newPos.X = Math.Abs( newPos.X );
				newPos.Y = Math.Abs( newPos.Y );
				eLayoutScrollPanel.AutoScrollPosition = newPos;
			}
		}

		private void bandPanel_DoubleClick(object sender, System.EventArgs e)
		{
		}

		private void eTabs_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (changedInCode)
				return;
			// Leaving General: with no table chosen yet, the chooser opens. If the source changed,
			// the user is offered a rebuilt layout.
			if (curSelectedPage == eGeneralPage)
			{
				if (listNut.DataSource.TableName == null)
					// only way to select table at the moment
					this.eDataSource.SimulateUserClick3();
				if (sourceChangedFlag)
					offerToAutoCreateCells(); // will accomplish band recreation
				sourceChangedFlag = false;
			}
			// Leaving Results: if the user refuses to drop uncommitted changes, the selection
			// reverts to Results without re-running this handler.
			if (curSelectedPage == eResultsPage)
			{
				if (! okToDropData())
				{
					changedInCode = true;
					eTabs.SelectedTab = eResultsPage;
					changedInCode = false;
					return;
				}
				clearResults();
			}

			if (eTabs.SelectedTab == eResultsPage)
			{
				// Entering Results: a failed preview sends the tab back to the previous page and
				// clears the partial results.
				if (! loadPreview(false))
				{
					changedInCode = true;
					eTabs.SelectedTab = curSelectedPage;
					clearResults();
					changedInCode = false;
					return;
				}
				showHideResultsPanel();
				eResultSeries.FocusFirst();
			}

			if (eTabs.SelectedTab == eLayoutPage)
				packAll(true);
			// Recorded only after every check passed, so the early returns keep the previous page
			// as current.
			curSelectedPage = eTabs.SelectedTab;
		}


		/// <summary>
		/// run through master and detail controls removing all bindings
		/// </summary>  
		private void clearResults()
		{
			// mainEditPanel is kept and only unbound. Every panel from index 1 on is removed from
			// the series.
			mainEditPanel.Init(null, null);
			eResultSeries.ClearFrom(1, true);
		}


		/// <summary>
		/// Hide or show in/out optional paramshed UI
		/// </summary>  
		private void showHideResultsPanel()
		{
			// The parameter bar shows only when the last DataManager build collected at least one
			// parameter or optional filter.
			bool visible = paramShed.Count + paramShed.OptionalFilters.Count > 0;
			eEnterParams.Visible = visible;
			eParamPanel.Visible = visible;
		}


		// need this stuff to populate the column headers panel at design time
		// without hitting the database over and over
		private void createDataManager()
		{
			try
			{
				NutDataSource usedThis = listNut.DataSource;
				// A hyperlink's override takes precedence over the list's own source. It is set
				// only in ResultsOnly context.
				if (dataSourceOverride != null)
					usedThis = dataSourceOverride;
				if (! usedThis.IsValid)
					throw new Exception("Invalid data source");
				this.dataManager = DataManager.CreateFromDataSource(
					usedThis, listNut, paramShed, paramArgs, nutGroup);
			}
			catch (Exception ohJ)
			{
				// On failure the cache is left null and the user is told. Every caller checks for
				// null afterwards.
				this.dataManager = null;
				MessageForm.ShowOK(ohJ.Message, null, ohJ);
			}
		}


		/// <summary>
		/// Loads/reloads preview data in the results panel.  Returns false
		/// if the Results data cannot be loaded, e.g., because the current
		/// list is invalid.
		/// </summary>  
		private bool loadPreview(bool forceReload)
		{
			try
			{
				// Old bindings are cleared first, so a failed load leaves an empty main panel
				// instead of stale rows.
				clearResults();
				if (dataManager == null)
					createDataManager();
				if (dataManager == null)
					return false; // user has already been told
				if (forceReload)
					dataManager.Unload();
				ListController listC = new ListController(listNut,
					nutGroup, dataManager, listNut.DataSource.TableName, this.Font,
					false, mainEditPanel.NestedScrollbarProvider); // not readonly
				listC.InitTopData();
				// No top table means there is nothing to bind. False is returned without a
				// message.
				if (listC.DataTable == null)
					return false;
				mainEditPanel.Init(nutGroup.MainPond, listC); // binds bands
			}
			catch(Exception ohK)
			{
				// The form is shown before the error dialog, which matters in Execute when the
				// form may not be visible yet.
				this.Show();
				MessageForm.ShowOK(this, ohK.Message, null, ohK);
				return false;
			}
			return true;
		}


		private void eEnterParams_Click(object sender, EventArgs e)
		{
			if (! okToDropData())
				return;
			// do param entry
			if (dataManager.ReResolve())
				loadPreview(false);
		}

		public void anyEditPanel_ReloadClicked( ListEditPanel sender,
			ListController listC, CellController cc, DataRow row)
		{
			if (! okToDropData())
				return;
			// Reload passes forceReload so the data is fetched again instead of reused from the
			// cache.
			loadPreview(true);
		}

		public void anyEditPanel_CloseClicked( object sender, EventArgs e )
		{
			if (! okToDropData())
				return;
			eResultSeries.ClearFrom( sender as Control, true, true );
		}

		public void anyEditPanel_CommitClicked( object sender, EventArgs e )
		{
			ListEditPanel lep = (ListEditPanel) sender;
			// The result is ignored, because a failed save has already reported itself.
			commitChanges(lep);
		}

		public void anyEditPanel_HyperlinkClicked( ListEditPanel sender,
			ListController listC, CellController cc, DataRow row)
		{
			// Cells without a hyperlink or target are ignored. Errors from resolving or opening
			// the target are shown to the user.
			if (cc == null || cc.CellDef == null || cc.CellDef.Hyperlink == null)
				return;
			try
			{
				Hyperlink hy = cc.CellDef.Hyperlink;
				if (hy.Target == null)
					return;
				NutBase target = hy.Target.Resolve( nutGroup, listC.ListNut );
				// The target's required arguments are built from the clicked row and the form's
				// parameter shed.
				AxArgumentSet obligatoryParams = listC.GetHyperlinkArgs(hy, row, paramShed);
		
				// Crowd appends a panel in this window and handles ListNut targets only. Link
				// opens the target in its own ResultsOnly window and passes the hyperlink, so that
				// window can apply the hyperlink's data source override.
				if (hy.LinkMode == CellLinkMode.Crowd)
				{
					if (target is ListNut)
					{	
						ListNut list = (ListNut)target;
						this.crowdResults(sender, list, obligatoryParams, hy);
					}
					else
						MessageForm.ShowOK(this, "Only list hyperlinks are supported for now.");
				}
				else if (hy.LinkMode == CellLinkMode.Link)
				{
					nutWindowManager.OpenNutWindow(target, null,
						NutEditingContext.ResultsOnly,
						obligatoryParams, hy);
				}
			}
			catch (Exception ohI)
			{
				MessageForm.ShowOK(this, ohI.Message, null, ohI);
			}
		}

		private void eHelp_Click(object sender, System.EventArgs e)
		{
			// Requests help for the list block topic from the help provider that Execute received.
			hintSink.HelpProvider_GetHelp("list block", null);
		}
		#endregion
	}
}
