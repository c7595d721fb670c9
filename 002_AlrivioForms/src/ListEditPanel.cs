/*
 * A WinForms panel that wraps a list view with a toolbar of drop-down menus, a per-cell context
 * menu, single-key shortcuts, a row of column filters and in-place cell editing. Init stores the
 * pond, hands the ListController to the list view and calls Reset, which can build filters from
 * the list's group-by columns. Nearly every command first calls StopEditingDataCell so an open
 * editor saves or cancels the command. It then changes rows or filters and calls rebuild, which
 * turns the FilterBarItem list into ValueFilters on the tables and lays the list out again. Open
 * filter bars always come before closed headers in the list.
 */
namespace Alrivio.Forms {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.Drawing;
	using System.Media;
	using System.Security.Cryptography;
	using System.Windows.Forms;
	using System.Web;

	using Alrivio.Data;
	using Alrivio.Util;

	public class ListEditPanel : UserControl {
		/// <summary>
		/// Owns the context menu and the image list, so Dispose releases both through it.
		/// </summary>
		private IContainer components;

		private ToolStrip eTools;
		private ToolStripDropDownButton eChangesMenu;
		private ToolStripMenuItem commitChangesMToolStripMenuItem;
		private ToolStripMenuItem undoCurrentRecordUToolStripMenuItem;
		private ToolStripMenuItem undoAllRecordsShiftUToolStripMenuItem;
		private ToolStripDropDownButton eListMenu;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripDropDownButton eSelectedMenu;
		private ToolStripSeparator toolStripSeparator1;
		private ListViewPanel eListView;
		private ToolStripMenuItem menuReload;
		private ToolStripMenuItem newRecordNToolStripMenuItem;
		private ToolStripMenuItem selectAllRowsAToolStripMenuItem;
		private ToolStripMenuItem deleteSelectedRowsDelToolStripMenuItem;
		private ToolStripMenuItem exportSelectedRowsEToolStripMenuItem;
		private ContextMenuStrip eDotMenu;
		private ToolStripMenuItem sortSToolStripMenuItem;
		private ToolStripMenuItem reverseSortRToolStripMenuItem;
		private ToolStripMenuItem onlyShowRowsWithThisValueTToolStripMenuItem;
		private ToolStripMenuItem chooseValuesToShowFToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripMenuItem resizeCellToolStripMenuItem;
		private ToolStripMenuItem followHyperlinkStripMenuItem;
		private Label eClose;
		private ImageList eImages;
		
		/// <summary>
		/// Width in pixels of each open filter bar, each closed header and each blank toolbar label
		/// that makes room for a header, so all three line up.
		/// </summary>
		private const int HEADERWIDTH=90;
		private ToolStripMenuItem removeFiltersAndSortingToolStripMenuItem;
		private ToolStripMenuItem massageWholeColumnToolStripMenuItem;
		private ToolStripMenuItem trimSpacesToolStripMenuItem;
		private ToolStripMenuItem truncateToolStripMenuItem;
		private ToolStripMenuItem copySelectedRowsCToolStripMenuItem;
		private ToolStripMenuItem findReplaceToolStripMenuItem;
		private ToolStripMenuItem zoomEditZToolStripMenuItem;

		#region dispose
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null){
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion //dispose

		#region events
		/// <summary>
		/// Builds the toolbar with its List, Selected and Changes drop-downs, the eDotMenu context
		/// menu, the close label and the list view, and wires their events. eDotMenu is not
		/// attached to any control; ShowDotMenu opens it at the selected cell.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ListEditPanel));
			this.eTools = new System.Windows.Forms.ToolStrip();
			this.eListMenu = new System.Windows.Forms.ToolStripDropDownButton();
			this.menuReload = new System.Windows.Forms.ToolStripMenuItem();
			this.newRecordNToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.removeFiltersAndSortingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.eSelectedMenu = new System.Windows.Forms.ToolStripDropDownButton();
			this.selectAllRowsAToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteSelectedRowsDelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exportSelectedRowsEToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.copySelectedRowsCToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.eChangesMenu = new System.Windows.Forms.ToolStripDropDownButton();
			this.commitChangesMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.undoCurrentRecordUToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.undoAllRecordsShiftUToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.eDotMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.sortSToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.reverseSortRToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.onlyShowRowsWithThisValueTToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.chooseValuesToShowFToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.resizeCellToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.followHyperlinkStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.massageWholeColumnToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.trimSpacesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.truncateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.findReplaceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.eImages = new System.Windows.Forms.ImageList(this.components);
			this.eListView = new Alrivio.Forms.ListViewPanel();
			this.eClose = new System.Windows.Forms.Label();
			this.zoomEditZToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.eTools.SuspendLayout();
			this.eDotMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// eTools
			// 
			this.eTools.AutoSize = false;
			this.eTools.BackColor = System.Drawing.Color.Gainsboro;
			this.eTools.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.eTools.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
						this.eListMenu,
						this.toolStripSeparator2,
						this.eSelectedMenu,
						this.toolStripSeparator1,
						this.eChangesMenu});
			this.eTools.Location = new System.Drawing.Point(0, 0);
			this.eTools.Name = "eTools";
			this.eTools.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.eTools.ShowItemToolTips = false;
			this.eTools.Size = new System.Drawing.Size(360, 22);
			this.eTools.TabIndex = 3;
			this.eTools.Text = "toolStrip1";
			// 
			// eListMenu
			// 
			this.eListMenu.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.eListMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
						this.menuReload,
						this.newRecordNToolStripMenuItem,
						this.removeFiltersAndSortingToolStripMenuItem});
			this.eListMenu.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.eListMenu.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.eListMenu.Name = "eListMenu";
			this.eListMenu.Size = new System.Drawing.Size(38, 19);
			this.eListMenu.Text = "List";
			this.eListMenu.MouseDown += new System.Windows.Forms.MouseEventHandler(this.eListMenu_MouseDown);
			// 
			// menuReload
			// 
			this.menuReload.Name = "menuReload";
			this.menuReload.Size = new System.Drawing.Size(232, 22);
			this.menuReload.Text = "Reload Data (L)";
			this.menuReload.Click += new System.EventHandler(this.reloadMenuItem_Click);
			// 
			// newRecordNToolStripMenuItem
			// 
			this.newRecordNToolStripMenuItem.Name = "newRecordNToolStripMenuItem";
			this.newRecordNToolStripMenuItem.Size = new System.Drawing.Size(232, 22);
			this.newRecordNToolStripMenuItem.Text = "New Row (Insert)";
			this.newRecordNToolStripMenuItem.Click += new System.EventHandler(this.newRecordNToolStripMenuItem_Click);
			// 
			// removeFiltersAndSortingToolStripMenuItem
			// 
			this.removeFiltersAndSortingToolStripMenuItem.Name = "removeFiltersAndSortingToolStripMenuItem";
			this.removeFiltersAndSortingToolStripMenuItem.Size = new System.Drawing.Size(232, 22);
			this.removeFiltersAndSortingToolStripMenuItem.Text = "Remove Filters and Sorting (0)";
			this.removeFiltersAndSortingToolStripMenuItem.Click += new System.EventHandler(this.removeFiltersAndSortingToolStripMenuItem_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 22);
			// 
			// eSelectedMenu
			// 
			this.eSelectedMenu.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.eSelectedMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
						this.selectAllRowsAToolStripMenuItem,
						this.deleteSelectedRowsDelToolStripMenuItem,
						this.exportSelectedRowsEToolStripMenuItem,
						this.copySelectedRowsCToolStripMenuItem});
			this.eSelectedMenu.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.eSelectedMenu.Name = "eSelectedMenu";
			this.eSelectedMenu.Size = new System.Drawing.Size(73, 19);
			this.eSelectedMenu.Text = "1 Selected";
			// 
			// selectAllRowsAToolStripMenuItem
			// 
			this.selectAllRowsAToolStripMenuItem.Name = "selectAllRowsAToolStripMenuItem";
			this.selectAllRowsAToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
			this.selectAllRowsAToolStripMenuItem.Text = "Select All Rows (A)";
			this.selectAllRowsAToolStripMenuItem.Click += new System.EventHandler(this.selectAllRowsAToolStripMenuItem_Click);
			// 
			// deleteSelectedRowsDelToolStripMenuItem
			// 
			this.deleteSelectedRowsDelToolStripMenuItem.Name = "deleteSelectedRowsDelToolStripMenuItem";
			this.deleteSelectedRowsDelToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
			this.deleteSelectedRowsDelToolStripMenuItem.Text = "Delete Selected Rows (Del)";
			this.deleteSelectedRowsDelToolStripMenuItem.Click += new System.EventHandler(this.deleteSelectedRowsDelToolStripMenuItem_Click);
			// 
			// exportSelectedRowsEToolStripMenuItem
			// 
			this.exportSelectedRowsEToolStripMenuItem.Name = "exportSelectedRowsEToolStripMenuItem";
			this.exportSelectedRowsEToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
			this.exportSelectedRowsEToolStripMenuItem.Text = "Export Selected Rows (E)";
			this.exportSelectedRowsEToolStripMenuItem.Click += new System.EventHandler(this.exportSelectedRowsEToolStripMenuItem_Click);
			// 
			// copySelectedRowsCToolStripMenuItem
			// 
			this.copySelectedRowsCToolStripMenuItem.Name = "copySelectedRowsCToolStripMenuItem";
			this.copySelectedRowsCToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
			this.copySelectedRowsCToolStripMenuItem.Text = "Copy Selected Rows (C)";
			this.copySelectedRowsCToolStripMenuItem.Click += new System.EventHandler(this.copySelectedRowsCToolStripMenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 22);
			// 
			// eChangesMenu
			// 
			this.eChangesMenu.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.eChangesMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
						this.commitChangesMToolStripMenuItem,
						this.undoCurrentRecordUToolStripMenuItem,
						this.undoAllRecordsShiftUToolStripMenuItem});
			this.eChangesMenu.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.eChangesMenu.Name = "eChangesMenu";
			this.eChangesMenu.Size = new System.Drawing.Size(75, 19);
			this.eChangesMenu.Text = "0 Changes";
			this.eChangesMenu.MouseDown += new System.Windows.Forms.MouseEventHandler(this.eChangesMenu_MouseDown);
			// 
			// commitChangesMToolStripMenuItem
			// 
			this.commitChangesMToolStripMenuItem.Name = "commitChangesMToolStripMenuItem";
			this.commitChangesMToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
			this.commitChangesMToolStripMenuItem.Text = "Commit Changes (M)";
			this.commitChangesMToolStripMenuItem.Click += new System.EventHandler(this.commitChangesMToolStripMenuItem_Click);
			// 
			// undoCurrentRecordUToolStripMenuItem
			// 
			this.undoCurrentRecordUToolStripMenuItem.Name = "undoCurrentRecordUToolStripMenuItem";
			this.undoCurrentRecordUToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
			this.undoCurrentRecordUToolStripMenuItem.Text = "Undo Selected Row(s) (U)";
			this.undoCurrentRecordUToolStripMenuItem.Click += new System.EventHandler(this.undoCurrentRecordUToolStripMenuItem_Click);
			// 
			// undoAllRecordsShiftUToolStripMenuItem
			// 
			this.undoAllRecordsShiftUToolStripMenuItem.Name = "undoAllRecordsShiftUToolStripMenuItem";
			this.undoAllRecordsShiftUToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
			this.undoAllRecordsShiftUToolStripMenuItem.Text = "Undo All Rows (Shift-U)";
			this.undoAllRecordsShiftUToolStripMenuItem.Click += new System.EventHandler(this.undoAllRecordsShiftUToolStripMenuItem_Click);
			// 
			// eDotMenu
			// 
			this.eDotMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
						this.sortSToolStripMenuItem,
						this.reverseSortRToolStripMenuItem,
						this.onlyShowRowsWithThisValueTToolStripMenuItem,
						this.chooseValuesToShowFToolStripMenuItem,
						this.toolStripSeparator3,
						this.resizeCellToolStripMenuItem,
						this.zoomEditZToolStripMenuItem,
						this.followHyperlinkStripMenuItem,
						this.massageWholeColumnToolStripMenuItem});
			this.eDotMenu.Name = "contextMenuStrip1";
			this.eDotMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.eDotMenu.Size = new System.Drawing.Size(236, 208);
			// 
			// sortSToolStripMenuItem
			// 
			this.sortSToolStripMenuItem.Name = "sortSToolStripMenuItem";
			this.sortSToolStripMenuItem.Size = new System.Drawing.Size(235, 22);
			this.sortSToolStripMenuItem.Text = "Sort (S)";
			this.sortSToolStripMenuItem.Click += new System.EventHandler(this.sortSToolStripMenuItem_Click);
			// 
			// reverseSortRToolStripMenuItem
			// 
			this.reverseSortRToolStripMenuItem.Name = "reverseSortRToolStripMenuItem";
			this.reverseSortRToolStripMenuItem.Size = new System.Drawing.Size(235, 22);
			this.reverseSortRToolStripMenuItem.Text = "Reverse Sort (R)";
			this.reverseSortRToolStripMenuItem.Click += new System.EventHandler(this.reverseSortRToolStripMenuItem_Click);
			// 
			// onlyShowRowsWithThisValueTToolStripMenuItem
			// 
			this.onlyShowRowsWithThisValueTToolStripMenuItem.Name = "onlyShowRowsWithThisValueTToolStripMenuItem";
			this.onlyShowRowsWithThisValueTToolStripMenuItem.Size = new System.Drawing.Size(235, 22);
			this.onlyShowRowsWithThisValueTToolStripMenuItem.Text = "Show Rows with This Value (T)";
			this.onlyShowRowsWithThisValueTToolStripMenuItem.Click += new System.EventHandler(this.onlyShowRowsWithThisValueTToolStripMenuItem_Click);
			// 
			// chooseValuesToShowFToolStripMenuItem
			// 
			this.chooseValuesToShowFToolStripMenuItem.Name = "chooseValuesToShowFToolStripMenuItem";
			this.chooseValuesToShowFToolStripMenuItem.Size = new System.Drawing.Size(235, 22);
			this.chooseValuesToShowFToolStripMenuItem.Text = "Choose Values to Show (F)";
			this.chooseValuesToShowFToolStripMenuItem.Click += new System.EventHandler(this.chooseValuesToShowFToolStripMenuItem_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(232, 6);
			// 
			// resizeCellToolStripMenuItem
			// 
			this.resizeCellToolStripMenuItem.Name = "resizeCellToolStripMenuItem";
			this.resizeCellToolStripMenuItem.Size = new System.Drawing.Size(235, 22);
			this.resizeCellToolStripMenuItem.Text = "Resize Cell";
			this.resizeCellToolStripMenuItem.Click += new System.EventHandler(this.resizeCellToolStripMenuItem_Click);
			// 
			// followHyperlinkStripMenuItem
			// 
			this.followHyperlinkStripMenuItem.Name = "followHyperlinkStripMenuItem";
			this.followHyperlinkStripMenuItem.Size = new System.Drawing.Size(235, 22);
			this.followHyperlinkStripMenuItem.Text = "Follow Hyperlink (G)";
			this.followHyperlinkStripMenuItem.Click += new System.EventHandler(this.followHyperlinklToolStripMenuItem_Click);
			// 
			// massageWholeColumnToolStripMenuItem
			// 
			this.massageWholeColumnToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
						this.findReplaceToolStripMenuItem,
						this.trimSpacesToolStripMenuItem,
						this.truncateToolStripMenuItem});
			this.massageWholeColumnToolStripMenuItem.Name = "massageWholeColumnToolStripMenuItem";
			this.massageWholeColumnToolStripMenuItem.Size = new System.Drawing.Size(235, 22);
			this.massageWholeColumnToolStripMenuItem.Text = "Massage Whole Column";
			// 
			// trimSpacesToolStripMenuItem
			// 
			this.trimSpacesToolStripMenuItem.Name = "trimSpacesToolStripMenuItem";
			this.trimSpacesToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.trimSpacesToolStripMenuItem.Text = "Trim Spaces";
			this.trimSpacesToolStripMenuItem.Click += new System.EventHandler(this.trimSpacesToolStripMenuItem_Click);
			// 
			// truncateToolStripMenuItem
			// 
			this.truncateToolStripMenuItem.Name = "truncateToolStripMenuItem";
			this.truncateToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.truncateToolStripMenuItem.Text = "Truncate...";
			this.truncateToolStripMenuItem.Click += new System.EventHandler(this.truncateToolStripMenuItem_Click);
			// 
			// findReplaceToolStripMenuItem
			// 
			this.findReplaceToolStripMenuItem.Name = "findReplaceToolStripMenuItem";
			this.findReplaceToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.findReplaceToolStripMenuItem.Text = "Find/Replace...";
			this.findReplaceToolStripMenuItem.Click += new System.EventHandler(this.findReplaceToolStripMenuItem_Click);
			// 
			// eImages
			// 
			this.eImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("eImages.ImageStream")));
			this.eImages.TransparentColor = System.Drawing.Color.White;
			this.eImages.Images.SetKeyName(0, "");
			// 
			// eListView
			// 
			this.eListView.BackColor = System.Drawing.Color.White;
			this.eListView.Controller = null;
			this.eListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.eListView.Location = new System.Drawing.Point(0, 22);
			this.eListView.Name = "eListView";
			this.eListView.ShowMenuDot = true;
			this.eListView.ShowSelection = false;
			this.eListView.Size = new System.Drawing.Size(360, 290);
			this.eListView.TabIndex = 99;
			this.eListView.CellMouseDrag += new System.Windows.Forms.MouseEventHandler(this.eListView_CellMouseDrag);
			this.eListView.CellMouseDown += new System.Windows.Forms.MouseEventHandler(this.eListView_CellMouseDown);
			this.eListView.ControllerChanged += new System.EventHandler(this.eListView_ControllerChanged);
			this.eListView.CellDoubleClick += new System.Windows.Forms.MouseEventHandler(this.eListView_CellDoubleClick);
			this.eListView.Scroll2 += new System.EventHandler(this.eListView_Scroll2);
			this.eListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.eListView_KeyDown);
			// 
			// eClose
			// 
			this.eClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.eClose.BackColor = System.Drawing.Color.Gainsboro;
			this.eClose.ImageIndex = 0;
			this.eClose.ImageList = this.eImages;
			this.eClose.Location = new System.Drawing.Point(331, 0);
			this.eClose.Name = "eClose";
			this.eClose.Size = new System.Drawing.Size(26, 19);
			this.eClose.TabIndex = 101;
			this.eClose.Click += new System.EventHandler(this.eClose_Click);
			// 
			// zoomEditZToolStripMenuItem
			// 
			this.zoomEditZToolStripMenuItem.Name = "zoomEditZToolStripMenuItem";
			this.zoomEditZToolStripMenuItem.Size = new System.Drawing.Size(235, 22);
			this.zoomEditZToolStripMenuItem.Text = "Zoom Edit (Z)";
			this.zoomEditZToolStripMenuItem.Click += new System.EventHandler(this.zoomEditZToolStripMenuItem_Click);
			// 
			// ListEditPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.eClose);
			this.Controls.Add(this.eListView);
			this.Controls.Add(this.eTools);
			this.Name = "ListEditPanel";
			this.Size = new System.Drawing.Size(360, 312);
			this.VisibleChanged += new System.EventHandler(this.ListEditPanel_VisibleChanged);
			this.Leave += new System.EventHandler(this.ListEditPanel_Leave);
			this.Enter += new System.EventHandler(this.ListEditPanel_Enter);
			this.eTools.ResumeLayout(false);
			this.eTools.PerformLayout();
			this.eDotMenu.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Raised by Reload with the controller and null cell and row. When nobody subscribes,
		/// eListMenu_MouseDown hides the Reload item.
		/// </summary>
		public event ListCommandEventHandler ReloadCommand;
		/// <summary>
		/// Raised by Follow Hyperlink and by clicks on Link or Crowd cells. The Follow Hyperlink
		/// item is shown only while this has a subscriber.
		/// </summary>
		public event ListCommandEventHandler HyperlinkClicked;
		public event EventHandler CloseClicked;
		/// <summary>
		/// Raised by Commit. Its subscribers do the saving; the change count is read again from the
		/// DataSet afterwards, and the yellow highlight appears only while this has a subscriber.
		/// </summary>
		public event EventHandler CommitClicked;
		#endregion //events

		#region static constructed+delete managers

		#region internal constructed+delete managers
		/// <summary>
		/// One delegate instance is kept so the same handler can be added to and later removed from
		/// each editor control's Leave event.
		/// </summary>
		public ListEditPanel() {
			InitializeComponent();
			this.editorLeaveHandler=new EventHandler(editor_Leave);
		}

		#endregion //internal constructed+delete managers

		#endregion //static constructed+delete managers
	
		#region Properties
		//. . . . . . . . . . . . . . . .misc Properties
		public ListController Controller {
			get {
				// Null until Init assigns a controller, since the designer sets it to null.
				return this.eListView.Controller;
			}
		}
		
		public INestedScrollBarProvider NestedScrollbarProvider {
			get {
				return this.eListView;
			}
		}
				
		//. . . . . . . . . . . . . . . ..
		public bool CloseVisible {
			get {
				return this.eClose.Visible;
			}
			set {
				this.eClose.Visible=value;
			}
		}
		//. . . . . . . . . . . . . . . ..
		public bool HasChanges {
			get {
				// Reads the cached count, which updateCommitMenu(true) can raise by one without
				// rescanning the DataSet.
				return this.changeCountForDisplay>0;
			}
		}

		//. . . . . . . . . . . . . . . ..
		bool smallDataMode;
		public bool SmallDataMode {
			get {
				return this.smallDataMode;
			}
			set {
				// Setting the same value again does nothing. When small mode is on, the menu dot,
				// the dot menu, resizing and the remove-filters item are turned off.
				if (this.smallDataMode==value) return;
				this.smallDataMode=value;
				this.eListView.ShowMenuDot=!this.smallDataMode;
			}
		}

		//. . . . . . . . . . . . . . . ..filters
		private List<FilterBarItem> filters=new List<FilterBarItem>();
	
		#endregion //Properties

		#region Variables
		/// <summary>
		/// Pointer position at the previous drag event outside the visible area; -1,-1 means the
		/// pointer was last inside it.
		/// </summary>
		protected int priorMousePosX=-1, priorMousePosY=-1;
		/// <summary>
		/// The data cell whose edit control is shown, or null when nothing is being edited;
		/// StopEditingDataCell and Tab handling both test it.
		/// </summary>
		private DataCellController activeEditor;

		protected EventHandler editorLeaveHandler;
		private int changeCountForDisplay=0;
		/// <summary>
		/// Set in eListView_ControllerChanged from the table and the pond; both become true when
		/// there is no pond.
		/// </summary>
		private bool canAddByRight=false, canDeleteByRight=false;

		private AxPond mainPond;
		#endregion //Variables

		#region Functions

		//. . . . . . . . . . . . . .static creation
		public void Init(AxPond pond,ListController lc) {
			// Stored before the controller is assigned because the ControllerChanged handler reads
			// mainPond to infer add and delete rights.
			this.mainPond=pond;
			this.eListView.Controller=lc;
			this.Reset(true,false);
		}

		/// <summary>
		/// clearFilters drops every filter and opens one bar for each group-by column.
		/// rebuildController reapplies filters and lays out again. The two menu labels are always
		/// refreshed.
		/// </summary>
		public void Reset(bool clearFilters, bool rebuildController) {
			if (clearFilters) {
				this.removeAllFilters();
				if (this.eListView.Controller!=null && this.eListView.Controller.ListNut.GroupBy1!=null) {
					// reads comma-separated list of column names, then creates a filter for each one out of its unique values
					string groupBy=this.eListView.Controller.ListNut.GroupBy1;
					// For example, a GroupBy1 of "Region, Year" yields two columns, each filtered
					// in that order.
					string[] cols=AxUtil.SplitTrimCommaDelimString(groupBy);
					foreach (string col in cols) {
						// createFilter returns null for a column with no data cell or no values,
						// and that column is skipped. The filter just added is last, so opening
						// index Count-1 meets openUpFilter's rule that the previous bar is already
						// open.
						FilterBarItem fbi = this.createFilter(col);
						if (fbi!=null) {
							this.openUpFilter(this.filters.Count-1,false);
						}
					}
				}
			}
			if (rebuildController) {
				this.rebuild(true,false,false);
			}


			this.updateCommitMenu(false);
			this.updateSelectedMenu();
		}

		//. . . . . . . . . . . . . .static tools menu events

		private void removeFiltersAndSortingToolStripMenuItem_Click(object sender, EventArgs e) {
			// StopEditingDataCell returns false only when saving failed and the user chose to keep
			// editing; the command is then dropped. Every command below follows this pattern.
			if (!this.StopEditingDataCell(false)) return;
			this.removeAllFilters();
			this.rebuild(true,false, false);
		}


		private void reloadMenuItem_Click(object sender, EventArgs e) {
			if (!this.StopEditingDataCell(false)) return;
			// Only the filter bars are removed here; the ReloadCommand subscribers do the reload,
			// and without one nothing is loaded.
			this.removeAllFilters();
			if (this.ReloadCommand != null) {
				this.ReloadCommand.Invoke(this, this.eListView.Controller, null, null);
			}
		}

		private void newRecordNToolStripMenuItem_Click(object sender, EventArgs e) {
			if (!this.StopEditingDataCell(false)) return;
			this.eListView.Focus();
			// Pending messages are handled after the focus change so the list has focus before the
			// row is added and its editor opens.
			Application.DoEvents();
			this.doNewRow(true);
		}

		private bool doNewRow(bool startEditingIt) {
			// Both the list's CanAdd and the user's add right are needed; otherwise nothing
			// happens and false is returned.
			if (!this.eListView.Controller.SelectedList.ListNut.CanAdd || !this.canAddByRight) return false;

			if (!this.StopEditingDataCell(false)) return false;
			try {
				int newUp, newDown, newRight;
				// The controller reports whether a row was added and how far the view must move to
				// keep it visible; those offsets are passed to Slide.
				bool added=this.eListView.Controller.NewRowAtSelection(this.eListView.ListRect, this.eListView.GetVisibleRect(false), out newUp, out newDown, out newRight);
				this.eListView.Reset();
				if (newDown!=0 || newUp!=0) this.eListView.Slide(newUp,newDown);
				// A new row counts as one more change without rescanning the DataSet.
				if (added) updateCommitMenu(true);
				updateSelectedMenu();
				if (startEditingIt) this.startEditingDataCell(false,false,false);
				return true;
			} catch(Exception ex) {
				MessageForm.ShowOK(this.FindForm(), ex.Message, null, ex);
				return false;
			}
		}

		private void selectAllRowsAToolStripMenuItem_Click(object sender, EventArgs e) {
			if (!this.StopEditingDataCell(false)) return;
			this.eListView.Focus();
			int deltaUp;
			// This Navigate call, with only its sixth flag set, is the select-all form used in
			// this control.
			this.eListView.Controller.Navigate(false, false, 0, false, false, true, null, false, false, this.eListView.ListRect, this.eListView.GetVisibleRect(false), out deltaUp);
			this.eListView.InvalidateList();
			this.updateSelectedMenu();
		}

		private void deleteSelectedRowsDelToolStripMenuItem_Click(object sender, EventArgs e) {
			if (!this.StopEditingDataCell(false)) return;
			// Both the list's CanDelete and the user's delete right are needed.
			if (!this.eListView.Controller.SelectedList.ListNut.CanDelete || !this.canDeleteByRight) return;

			List<DataRow> drs=this.eListView.Controller.SelectedRows;
			foreach (DataRow dr in drs) {
				// DataRow.Delete marks existing rows Deleted and removes rows that were Added and
				// never accepted.
				dr.Delete();
			}
			this.afterDeleteTasks();
		}

		/// <summary>
		/// Shared by delete and by undo of added rows, since in both cases rows vanish from the
		/// layout.
		/// </summary>
		private void afterDeleteTasks() {
			// Reapplies filters and rebuilds from the selection with the delete flag, then
			// recounts changes from the DataSet.
			this.rebuild(true,true,true);
			this.updateCommitMenu(false);

			int deltaUp;
			// When the selected row has gone, Navigate is asked to choose a row, and the view
			// slides by the amount it reports.
			bool needRow = this.eListView.Controller.SelectedRow==null;
			this.eListView.Controller.Navigate(false, true, 0, false, false, false, null, false, needRow, this.eListView.ListRect, this.eListView.GetVisibleRect(false), out deltaUp);
			if (deltaUp!=0) this.eListView.Slide(0, deltaUp);
			Application.DoEvents();
		}

		private void exportSelectedRowsEToolStripMenuItem_Click(object sender, EventArgs e) {
			if (!this.StopEditingDataCell(false)) return;
			
			using (SaveFileDialog sfd=FormsUtils.GetSaveAsXMLDialog()) {
				// A cancelled dialog returns before the cursor changes. The using block disposes
				// the dialog on every path.
				if (sfd.ShowDialog(this) != DialogResult.OK) return;
				List<DataRow> prs=this.eListView.Controller.SelectedRows;
				this.Cursor=Cursors.WaitCursor;
				try {
					// Only the selected rows are written; the cursor is restored in finally even
					// when writing throws.
					this.eListView.Controller.DataTable.AxWriteXml(sfd.FileName, prs, true);
				} catch(Exception ex) {
					MessageForm.ShowOK(this.FindForm(), ex.Message, null, ex);
				} finally {
					this.Cursor=Cursors.Default;
				}
			}
		}

		private void commitChangesMToolStripMenuItem_Click(object sender, EventArgs e) {
			if (!this.StopEditingDataCell(false)) return;
			if (this.CommitClicked!=null ) this.CommitClicked.Invoke(this,EventArgs.Empty);
			// Recounts after the subscribers ran, so changes they accepted bring the label back to
			// zero. The sound plays even without a subscriber.
			this.updateCommitMenu(false);

			SoundPlayer simpleSound = new SoundPlayer(Properties.Resources.PopSound);
			simpleSound.Play();
		}

		private void undoCurrentRecordUToolStripMenuItem_Click(object sender, EventArgs e) {
			// Forced stop discards the editor's value without saving it before the rows are rolled
			// back.
			if (!this.StopEditingDataCell(true)) return;

			List<DataRow> drs=this.eListView.Controller.SelectedRows;
			bool foundAdd=false, foundMod=false;
			foreach (DataRow dr in drs) {
				// Row states are read before RejectChanges, which removes Added rows and returns
				// Modified rows to their original values.
				foundAdd |= dr.RowState==DataRowState.Added;
				foundMod |= dr.RowState==DataRowState.Modified;
				dr.RejectChanges();
			}
			// Only added rows means rows vanished, so the delete path runs. One modified row
			// rebuilds from the selection only. Any other mix lays the list out fully. For
			// example, three rows with two Modified and one Added take the last branch; if no row
			// was Added or Modified, nothing is redrawn.
			if (foundAdd && !foundMod) {
				this.afterDeleteTasks();
			} else if (foundMod && drs.Count==1) {
				this.rebuild(false,true,false);
				this.updateCommitMenu(false);
			} else if (foundAdd || foundMod) {
				this.rebuild(false,false,false);
				this.updateCommitMenu(false);
			}
		}

		private void undoAllRecordsShiftUToolStripMenuItem_Click(object sender, EventArgs e) {
			if (!this.StopEditingDataCell(true)) return;
			// Rolls back every table in the DataSet, then reapplies the filters and lays out
			// again.
			this.eListView.Controller.DataTable.DataSet.RejectChanges();
			this.rebuild(true,false,false);
			this.updateCommitMenu(false);
		}

		//. . . . . . . . . . . . . . . ..filter events
		private FilterBarItem createFilter(string colName) {
			AxDataTable dt=this.eListView.Controller.SelectedDataTable;
			CellController cc;
			if (colName==null) cc=this.eListView.Controller.SelectedCell;
			else cc=this.eListView.Controller.GetCellController(colName);
			if (cc==null || !(cc.CellDef is CellData)) {
				return null;
			}
			DataCellController dcc=(DataCellController)cc;
			CellData cd=(CellData)cc.CellDef;
			if (cd.Col==null || cd.Col.Length==0) {
				return null;
			}
			this.removeFilter(cd.Col);
			object[] uvd, uvt;
			dcc.Painter.UniqueValues(dt, out uvt, out uvd);
			if (uvd==null || uvd.Length==0) return null;
			FilterBarItem fbi=new FilterBarItem(dt.TableName, cd.Col, uvt, uvd);
			this.filters.Add(fbi);
			return fbi;
		}
		
		/// <summary>
		/// A sort is a closed filter with no chosen values, so rebuild only ranks rows by each
		/// value's position. It is closed at the last index, which closeUpFilter allows.
		/// </summary>
		private void sortSToolStripMenuItem_Click(object sender, EventArgs e) {
			if (!this.StopEditingDataCell(false)) return;
			FilterBarItem fbi=createFilter(null);
			if (fbi==null) return;
			this.closeUpFilter(this.filters.Count-1,false);
			this.rebuild(true, false, false);
		}

		private void reverseSortRToolStripMenuItem_Click(object sender, EventArgs e) {
			if (!this.StopEditingDataCell(false)) return;
			FilterBarItem fbi=createFilter(null);
			if (fbi==null) return;
			fbi.Descending=true;
			Array.Reverse(fbi.UniqueValuesD);
			// When both fields hold the same array, one reverse already turned both, and a second
			// would undo it.
			if (fbi.UniqueValuesD!=fbi.UniqueValuesT) Array.Reverse(fbi.UniqueValuesT);
			this.closeUpFilter(this.filters.Count-1,false);
			this.rebuild(true, false, false);
		}

		private void onlyShowRowsWithThisValueTToolStripMenuItem_Click(object sender, EventArgs e) {
			if (!this.StopEditingDataCell(false)) return;
			FilterBarItem fbi=createFilter(null);
			if (fbi==null) return;
			object val=this.eListView.Controller.SelectedRow[fbi.ColumnName];
			// Array.IndexOf compares with Equals, so a boxed row value matches an equal unique
			// value. When nothing matches, the filter stays a plain sort.
			int selectIndex=Array.IndexOf(fbi.UniqueValuesT,val);
			if (selectIndex>=0) {
				fbi.SelectedIndices=new int[]{selectIndex};
			}
			this.closeUpFilter(this.filters.Count-1,false);
			this.rebuild(true, false, false);
		}

		/// <summary>
		/// Every closed filter is opened first, left to right, because the new bar opened at the
		/// end requires all earlier bars to be open.
		/// </summary>
		private void chooseValuesToShowFToolStripMenuItem_Click(object sender, EventArgs e) {
			if (!this.StopEditingDataCell(false)) return;
			int idx=-1;
			foreach (FilterBarItem fbi in this.filters) {
				idx++;
				if (fbi.ClosedBar!=null) this.openUpFilter(idx,true);
			}
			FilterBarItem newBi=this.createFilter(null);
			if (newBi==null) return;
			// An empty selection, unlike null, makes rebuild build an empty value set instead of
			// ranking every value.
			newBi.SelectedIndices=new int[]{};
			this.openUpFilter(this.filters.Count-1,false);
			this.rebuild(true,false,false);
		}

		//. . . . . . . . . . . . . . . .other events
		private void resizeCellToolStripMenuItem_Click(object sender, EventArgs e) {
			if (!this.StopEditingDataCell(false)) return;
			CellController cc=this.eListView.Controller.SelectedCell;
			using (ResizeCellForm rcf = new ResizeCellForm()) {
				int newMinLines, newWidth;
				// The sample text previews the font and width. Width and minimum lines change only
				// when the dialog returns true.
				if (!rcf.ShowDialog(this.FindForm(), cc.CellDef.Width, cc.CellDef.MinLines, "Abc def ghi jkl mno pqr stu vwx yz", cc.Font, out newWidth, out newMinLines)) return;
				cc.CellDef.Width=newWidth;
				cc.CellDef.MinLines=newMinLines;
			}
			// Pack is called before the layout is rebuilt; filters are not reapplied.
			this.eListView.Controller.Pack();
			this.rebuild(false,false,false);
		}

		private void zoomEditZToolStripMenuItem_Click(object sender, EventArgs e) {
			// No stop comes first: startEditingDataCell returns early while an editor is already
			// open, so zoom affects only a newly opened editor.
			this.startEditingDataCell(false,false,true);
		}

		private void followHyperlinklToolStripMenuItem_Click(object sender, EventArgs e) {
			if (!this.StopEditingDataCell(false)) return;
			if (this.HyperlinkClicked!=null)
				this.HyperlinkClicked.Invoke(this, this.eListView.Controller, this.eListView.Controller.SelectedCell, this.eListView.Controller.SelectedRow);
		}

		private void copySelectedRowsCToolStripMenuItem_Click(object sender, EventArgs e) {
			if (!this.StopEditingDataCell(false)) return;
			
			List<DataRow> drs=this.eListView.Controller.SelectedRows;
			FormsUtils.CopyTabularToClipboard(drs);
		}


		//. . . . . . . . . . . . . . . ..filter bar events
		private void filterBar_CloseClicked(object sender, EventArgs e) {
			// Removes the filter whose open bar sent the event, moves the remaining headers and
			// reapplies the filters.
			FilterBarItem fbi = this.findFilterByOpenBar(sender as ListFilterBar);
			this.removeFilter(fbi);
			this.positionAllFilterHeaders();
			this.rebuild(true, false, false);
		}

		private void filterBar_CloseUpClicked(object sender, EventArgs e) {
			// Walks back from the last filter and closes every open one up to and including the
			// clicked bar. Closing from the right keeps open bars before closed ones. For example,
			// with bars 0, 1 and 2 open, clicking bar 1 closes 2 and then 1, and bar 0 stays open.
			for (int i=this.filters.Count-1; i>=0; --i) {
				bool doMe = this.filters[i].OpenBar==sender;
				if (this.filters[i].OpenBar!=null) {
					this.closeUpFilter(i,true);
				}
				if (doMe) break;
			}
		}

		private void filterHeader_LinkClicked(object sender, EventArgs e) {
			//open this one and all to the left of it
			for (int i=0; i<this.filters.Count; ++i) {
				bool doMe = this.filters[i].ClosedBar==sender;
				if (this.filters[i].OpenBar==null) {
					this.openUpFilter(i,true);
				}
				if (doMe) break;
			}
		}

		private void filterHeader_CloseClicked(object sender, EventArgs e) {
			FilterBarItem fbi = this.findFilterByClosedBar(sender as ListFilterHeader);
			this.removeFilter(fbi);
			this.positionAllFilterHeaders();
			this.rebuild(true, false, false);
		}

		//. . . . . . . . . . . . . . . ..misc control events
		private void ShowDotMenu() {
			if (!this.StopEditingDataCell(false)) return;
			// The menu opens at the selected cell's rectangle, and its hyperlink item shows only
			// while HyperlinkClicked has a subscriber.
			this.followHyperlinkStripMenuItem.Visible=(this.HyperlinkClicked!=null);
			this.eDotMenu.Show(this.eListView, this.eListView.Controller.GetSelectedCellRect(this.eListView.ListRect,true, true).Location);
		}

		private void filterBar_FilterChanged(object sender, EventArgs e) {
			FilterBarItem fbi = this.findFilterByOpenBar(sender as ListFilterBar);
			if (fbi==null) return;
			// The bar's indices are copied into the item before rebuild reads them. An unknown
			// sender is ignored.
			fbi.SelectedIndices=fbi.OpenBar.SelectedIndices;
			this.rebuild(true,false,false);
		}

		private void ListEditPanel_VisibleChanged(object sender, EventArgs e) {
			if (this.Visible) this.eListView.FocusList();
		}

		private void eListView_Scroll2(object sender, EventArgs e) {
			// The editor is placed at the cell's rectangle when shown, so a scroll closes it,
			// keeping its value.
			this.StopEditingDataCell(false);
		}

		private void eListView_ControllerChanged(object sender, EventArgs e) {
			// Rights and the New Row item are cleared first, so a null controller leaves them off.
			this.canAddByRight=this.canDeleteByRight=false;
			this.newRecordNToolStripMenuItem.Visible=false;
			if (this.eListView.Controller!=null) {
				ListNut ln=this.eListView.Controller.ListNut;
				if (this.mainPond!=null) {
					FormsUtils.InferTableRights(this.eListView.Controller.DataTable, this.mainPond, out this.canAddByRight, out this.canDeleteByRight);
				} else {
					this.canAddByRight=this.canDeleteByRight=true;
				}
				this.newRecordNToolStripMenuItem.Visible=(ln.CanAdd && this.canAddByRight);
				this.deleteSelectedRowsDelToolStripMenuItem.Visible=(ln.CanDelete && this.canDeleteByRight);
			}
		}

		private void ListEditPanel_Enter(object sender, EventArgs e) {
			// Selection is drawn only while focus is inside the panel.
			this.eListView.ShowSelection=true;
		}

		private void ListEditPanel_Leave(object sender, EventArgs e) {
			this.eListView.ShowSelection=false;
		}

		private void eListMenu_MouseDown(object sender, MouseEventArgs e) {
			// Visibility is worked out each time the menu is pressed, so subscribers added later
			// are taken into account.
			this.menuReload.Visible=(this.ReloadCommand!=null);
			this.removeFiltersAndSortingToolStripMenuItem.Visible=!this.smallDataMode;
		}

		private void eChangesMenu_MouseDown(object sender, MouseEventArgs e) {
			this.commitChangesMToolStripMenuItem.Visible=(this.CommitClicked!=null);
		}

		//. . . . . . . . . . . . . . . ..other helpers
		private void updateSelectedMenu() {
			int cnt=0;
			if (this.eListView.Controller!=null) {
				cnt=this.eListView.Controller.SelectedRowCount;
			}
			// Shows "0 Selected" while there is no controller.
			this.eSelectedMenu.Text=cnt+" Selected";
		}

		/// <summary>
		/// justAddOne adds one to the cached count without scanning the DataSet; otherwise the
		/// count is rebuilt, or left as it is when there is no controller or table. For example,
		/// two changes with a commit subscriber show "2 Changes" on yellow; one shows "1 Change".
		/// </summary>
		private void updateCommitMenu(bool justAddOne) {
			if (justAddOne) this.changeCountForDisplay+=1;
			else {
				if (this.eListView.Controller==null || this.eListView.Controller.DataTable==null) return;
				this.changeCountForDisplay=countChanges();
			}
			this.eChangesMenu.Text=changeCountForDisplay+(changeCountForDisplay==1? " Change":" Changes");
			this.eChangesMenu.BackColor=(changeCountForDisplay==0 || this.CommitClicked==null?Color.Transparent:Color.Yellow);
		}
		
		/// <summary>
		/// GetChanges copies the changed rows into a new DataSet, and their counts are summed over
		/// all tables. For example, one modified Orders row and two added Lines rows give 3.
		/// </summary>
		protected int countChanges(){
			DataSet ds=this.Controller.DataTable.DataSet;
			if(!ds.HasChanges()){
				return 0;
			}
			ds=ds.GetChanges();
			int rtrn=0;
			foreach(System.Data.DataTable dt in ds.Tables){
				rtrn+=dt.Rows.Count;
			}
			return rtrn;
		}


		//. . . . . . . . . . . . . . . filter helpers
		private void removeFilter(string name) {
			// Returning right after the removal matters: the called overload changes the list,
			// which would break this foreach if it kept iterating.
			foreach (FilterBarItem fbi in this.filters) {
				if (fbi.ColumnName==name) {
					this.removeFilter(fbi);
					return;
				}
			}
		}

		/// <summary>
		/// An open filter owns a bar and a splitter; a closed one owns a header and one blank label
		/// at the front of the toolbar. All those labels look the same, so removing the first one
		/// is enough.
		/// </summary>
		private void removeFilter(FilterBarItem bi) {
			this.filters.Remove(bi);
			if (bi.OpenBar!=null) {
				this.Controls.Remove(bi.OpenBar);
				this.Controls.Remove(bi.Splitter);
			}
			if (bi.ClosedBar!=null) {
				this.Controls.Remove(bi.ClosedBar);
				this.eTools.Items.RemoveAt(0);
			}
		}

		private void removeAllFilters() {
			this.SuspendLayout();
			// Leading items with empty text are the blank labels closeUpFilter inserted; the List
			// menu's text ends the loop.
			while (this.eTools.Items[0].Text=="") {
				this.eTools.Items.RemoveAt(0);
			}
			foreach (FilterBarItem fbi in this.filters) {
				if (fbi.ClosedBar!=null) this.Controls.Remove(fbi.ClosedBar);
				if (fbi.Splitter!=null) this.Controls.Remove(fbi.Splitter);
				if (fbi.OpenBar!=null) this.Controls.Remove(fbi.OpenBar);
			}
			this.filters.Clear();
			this.ResumeLayout();
		}

		/// <summary>
		/// rebuildFilters clears every table's ValueFilters and builds one ValueFilter per filter,
		/// skipping missing tables or columns; every table must cast to AxDataTable. selectionOnly
		/// rebuilds from the selection with deleteFlag; otherwise a full layout runs behind a
		/// progress form.
		/// </summary>
		private void rebuild(bool rebuildFilters, bool selectionOnly, bool deleteFlag) {
			if (this.eListView.Controller==null) return;
			DataSet ds=this.eListView.Controller.DataTable.DataSet;
			if (rebuildFilters) {
				foreach (DataTable dt in ds.Tables) {
					((AxDataTable)dt).ValueFilters=null;
				}
				foreach (FilterBarItem fbi in this.filters) {
					ValueFilter vf=new ValueFilter();
					vf.Descending=fbi.Descending;
					AxDataTable dt=(AxDataTable)ds.Tables[fbi.TableName];
					if (dt==null) continue;
					vf.Column=dt.Columns[fbi.ColumnName];
					if (vf.Column==null) continue;
					vf.CustomSort=true;
					if (dt.ValueFilters==null) dt.ValueFilters=new List<ValueFilter>();
					dt.ValueFilters.Add(vf);
					// With chosen values, only those values are keyed, each to its own index. For
					// example, UniqueValuesT [x,y,z] with indices {2,0} gives {z:2, x:0}, and
					// Descending is turned off.
					if (fbi.SelectedIndices!=null) {
						vf.Values=new Dictionary<object, int>();
						foreach (int i in fbi.SelectedIndices) {
							object uv=fbi.UniqueValuesT[i];
							((Dictionary<object, int>)vf.Values)[uv]=i;
						}
						vf.Descending=false;
					} else {
						// Without chosen values every value is ranked. For example, [x,y,z] gives
						// x:0, y:1, z:2, or x:3, y:2, z:1 when descending.
						vf.Values=new Dictionary<object, int>();
						int cnt=fbi.UniqueValuesT.Length;
						for (int i=0; i<cnt; ++i) {
							object uv=fbi.UniqueValuesT[i];
							((Dictionary<object, int>)vf.Values)[uv]=(fbi.Descending? cnt-i:i);
						}
					}
				}

			}
			if (selectionOnly) {
				this.eListView.Controller.RebuildFromSelection(null, deleteFlag);
			} else {
				ProgressForm pf=new ProgressForm();
				pf.SetupAndShow(this.FindForm(), "Laying out data", null, true, false);
				try {
					this.eListView.Controller.Rebuild(pf);
				} finally {
					// The progress form is finished even when Rebuild throws.
					pf.Finish();
				}
			}
			this.eListView.Reset();
			this.updateSelectedMenu();
		}

		/// <summary>
		/// Throws PF672 unless the previous filter is already open, and PF673 if this one is
		/// already open. exists means a closed header is present, so it and one blank toolbar label
		/// are removed.
		/// </summary>
		private void openUpFilter(int idx, bool exists) {
			if (idx>0 && this.filters[idx-1].OpenBar==null) throw new Exception("PF672");
			if (this.filters[idx].OpenBar!=null) throw new Exception("PF673");
			FilterBarItem fbi = this.filters[idx];
			if (exists) {
				this.Controls.Remove(fbi.ClosedBar);
				this.eTools.Items.RemoveAt(0);
				fbi.ClosedBar=null;
			}
			fbi.OpenBar=new ListFilterBar();
			fbi.OpenBar.TabIndex=idx;
			fbi.OpenBar.Width=HEADERWIDTH;
			fbi.OpenBar.Dock=DockStyle.Left;
			// A missing column or caption leaves the bar's own text.
			try {
				fbi.OpenBar.Text=this.eListView.Controller.DataTable.Columns[fbi.ColumnName].Caption;
			} catch {}
			// The bar lists display values; indices it reports are used against UniqueValuesT in
			// rebuild.
			fbi.OpenBar.Fill(fbi.UniqueValuesD);
			if (fbi.SelectedIndices!=null) fbi.OpenBar.SelectedIndices=fbi.SelectedIndices;
			fbi.OpenBar.CloseClicked+=new EventHandler(this.filterBar_CloseClicked);
			fbi.OpenBar.CloseUpClicked+=new EventHandler(this.filterBar_CloseUpClicked);
			fbi.OpenBar.FilterChanged+=new EventHandler(this.filterBar_FilterChanged);
			this.Controls.Add(fbi.OpenBar);
			fbi.OpenBar.BringToFront();
			fbi.OpenBar.Focus();
			// add splitter:
			fbi.Splitter=new Splitter();
			fbi.Splitter.Width=3;
			fbi.Splitter.BackColor=Color.Gainsboro;
			this.Controls.Add(fbi.Splitter);
			fbi.Splitter.BringToFront();

			// Docked controls are laid out from the back of the z-order. Bringing these three to
			// the front after the bar and splitter lets older bars dock left of the new one, and
			// the filled list view takes the remaining space.
			this.eTools.BringToFront();
			this.eListView.BringToFront();
			this.eClose.BringToFront();
			this.positionAllFilterHeaders();
		}

		private void closeUpFilter(int idx, bool exists) {
			// Throws PF674 if the next filter is open, since open bars must come first, and PF675
			// if exists is set but this one has no open bar.
			if (idx<this.filters.Count-1 && this.filters[idx+1].OpenBar!=null) throw new Exception("PF674");
			if (exists && this.filters[idx].OpenBar==null) throw new Exception("PF675");
			ToolStripItem tsi=new ToolStripLabel("");
			tsi.AutoSize=false;
			tsi.Width=HEADERWIDTH;
			// A blank label of header width is always inserted at the front of the toolbar to make
			// room for the header drawn over it.
			this.eTools.Items.Insert(0,tsi);
			FilterBarItem fbi = this.filters[idx];
			if (exists) {
				this.Controls.Remove(fbi.OpenBar);
				this.Controls.Remove(fbi.Splitter);
				fbi.OpenBar=null;
				fbi.Splitter=null;
			}
			fbi.ClosedBar=new ListFilterHeader();
			try {
				fbi.ClosedBar.Text=this.eListView.Controller.DataTable.Columns[fbi.ColumnName].Caption;
			} catch {}
			fbi.ClosedBar.Location=new Point(0,2);
			fbi.ClosedBar.Width=HEADERWIDTH;
			fbi.ClosedBar.CloseUpVisible=false;
			fbi.ClosedBar.CloseClicked+=new EventHandler(filterHeader_CloseClicked);
			fbi.ClosedBar.LinkClicked+=new EventHandler(filterHeader_LinkClicked);
			this.Controls.Add(fbi.ClosedBar);
			this.positionAllFilterHeaders();
		}

		/// <summary>
		/// Closed headers are placed left to right starting at the last open filter's splitter. For
		/// example, with one open bar whose splitter is at 90, two headers go to 90 and 180; with
		/// no open bars they go to 0 and 90.
		/// </summary>
		private void positionAllFilterHeaders() {
			int nextLeft=0;
			for (int i=0; i<this.filters.Count; ++i) {
				if (this.filters[i].Splitter!=null) {
					nextLeft=this.filters[i].Splitter.Left;
				}
				if (this.filters[i].ClosedBar!=null) {
					this.filters[i].ClosedBar.Left=nextLeft;
					this.filters[i].ClosedBar.BringToFront();
					nextLeft+=HEADERWIDTH;
				}
			}
		}

		/// <summary>
		/// Returns null when no filter owns the bar.
		/// </summary>
		private FilterBarItem findFilterByOpenBar(ListFilterBar bar) {
			foreach (FilterBarItem fbi in this.filters) {
				if (fbi.OpenBar==bar) return fbi;
			}
			return null;
		}
		private FilterBarItem findFilterByClosedBar(ListFilterHeader head) {
			foreach (FilterBarItem fbi in this.filters) {
				if (fbi.ClosedBar==head) return fbi;
			}
			return null;
		}

		/// <summary>
		/// One filtered or sorted column. Once shown it has either an open bar with its splitter or
		/// a closed header. SelectedIndices index both value arrays; null means all values, ranked.
		/// </summary>
		protected class FilterBarItem {
			public string TableName;
			public string ColumnName;
			public ListFilterBar OpenBar;
			public Splitter Splitter;
			public ListFilterHeader ClosedBar;
			public object[] UniqueValuesT;
			public object[] UniqueValuesD;
			public int[] SelectedIndices;
			public bool Descending;
			public FilterBarItem(string table, string column, object[] uniqueValuesT, object[] uniqueValuesD) {
				this.TableName=table;
				this.ColumnName=column;
				this.UniqueValuesT=uniqueValuesT;
				this.UniqueValuesD=uniqueValuesD;
			}
		}


		//. . . . . . . . . . . . . . . . .cell editing:
		private void startEditingDataCell(bool navigateFirst, bool backwards, bool doZoomFirst) {
			if (!this.eListView.Controller.SelectedList.ListNut.CanEdit) return;
			try {
				this.eListView.SuspendLayout();
				if (navigateFirst) {
					if (this.activeEditor!=null) {
						if (!this.StopEditingDataCell(false)) return;
					}
					CellController initialCc=this.eListView.Controller.SelectedCell;
					DataRow initialDr=this.eListView.Controller.SelectedRow;
					CellController cc;
					int nowX,nowY;
					bool ok;
					do {
						ok=this.eListView.Controller.NavigateCell(backwards,false,this.eListView.ListRect, this.eListView.GetVisibleRect(false), out nowX, out nowY);
						if (nowX!=0 || nowY!=0) this.eListView.Slide(nowX,nowY);
						if (!ok) {
							this.eListView.Controller.Navigate(false,backwards,0,true,false,false,null,false,false,this.eListView.ListRect,this.eListView.GetVisibleRect(false),out nowY);	
							if (nowY!=0) this.eListView.Slide(0,nowY);
							// Moves into the cells of the new row only when the row actually
							// changed.
							if (this.eListView.Controller.SelectedRow!=initialDr) {
								this.eListView.Controller.NavigateCell(backwards,true,this.eListView.ListRect, this.eListView.GetVisibleRect(false),out nowX, out nowY);	
								if (nowX!=0 || nowY!=0) this.eListView.Slide(nowX,nowY);
							}
						}
						cc=this.eListView.Controller.SelectedCell;
						if (cc==null || cc==initialCc || (cc is DataCellController && ((DataCellController)cc).EditControlExists) || cc is NestedListCellController) {
							break;
						} 
					} while (true);
				}
				// While an editor stays open, a second one is not opened.
				if (this.activeEditor!=null) return;
				DataCellController dcc=this.eListView.Controller.SelectedCell as DataCellController;
				if (dcc==null || !(dcc.CellDef is CellData)) {
					return;
				}
				CellData cd=(CellData)dcc.CellDef;
				if (cd.Col==null || cd.Col.Length==0) {
					return;
				}
				if (!dcc.EditControlExists) {
					return;
				}
				Rectangle rect=this.eListView.Controller.GetSelectedCellRect(this.eListView.ListRect,false,true);
				int maxWidth=dcc.CalcWidth();
				// The editor is no wider than the cell's computed width.
				if (rect.Width>maxWidth) rect.Width=maxWidth;
				dcc.Painter.ShowControl(this.eListView, rect);
				dcc.Painter.PopulateControl(this.eListView.Controller.SelectedRow);
				if (doZoomFirst) dcc.Painter.ZoomEdit();
				// Leave closes the editor when focus moves elsewhere. ShowSelection is turned off
				// so the selection is not drawn under the editor.
				dcc.Painter.Control.Leave+=this.editorLeaveHandler;
				this.activeEditor=dcc;
				this.eListView.ShowSelection=false;
				this.eListView.InvalidateList();
			} finally {
				// Layout resumes even on the early returns above.
				this.eListView.ResumeLayout();
			}
		}

		private void editor_Leave(object sender, EventArgs e) {
			this.StopEditingDataCell(false);
		}

		/// <summary>
		/// Returns true when nothing is being edited or the editor was closed. It returns false
		/// only when saving threw and the user chose to keep editing, and focus then goes back to
		/// the editor. forced, or an editor that is not Editable, closes without saving.
		/// </summary>
		public bool StopEditingDataCell(bool forced) {
			if (this.activeEditor==null) return true;
			if (!forced && this.activeEditor.Editable) {
				try {
					DataRow dr=this.eListView.Controller.SelectedRow;
					// Only a row that was Unchanged before the save adds one to the change count;
					// rows already changed are counted once.
					bool newChange=dr.RowState==DataRowState.Unchanged;
					bool madeChange=this.activeEditor.Painter.SaveValue(dr);
					if (newChange) {
						if (madeChange) this.updateCommitMenu(true);
					}
					((AxDataTable)dr.Table).ExprContextRow=dr;
					((AxDataTable)dr.Table).RecalculateExpressions();
				} catch(Exception ex) {
					if (MessageForm.ShowOKCANCEL(ex.Message+" - Continue editing?")) {
						this.activeEditor.Painter.Control.Focus();
						return false;
					}
				}
			}
			// The handler is removed before hiding, so hiding cannot re-enter this method through
			// Leave.
			this.activeEditor.Painter.Control.Leave-=this.editorLeaveHandler;
			this.activeEditor.Painter.Control.Hide();
			this.activeEditor=null;
			this.eListView.FocusList();
			this.eListView.Controller.RebuildFromSelection(null,false);
			this.eListView.InvalidateList(true);
			return true;
		}


		/// <summary>
		/// Sees keys before the editor control does. While editing, Tab and Shift-Tab go to the
		/// next or previous editable cell, and Escape and Insert take the list's key path. Ctrl+Up
		/// or Ctrl+Down saves, moves the selection as a plain Up or Down, and reopens the editor if
		/// one was open.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
			bool isKeyDataTabKey=false, isShiftTabKey=false;
			if (this.activeEditor!=null) {
				if (keyData == Keys.Tab) {
					isKeyDataTabKey=true;
				} else if (keyData == (Keys.Tab | Keys.Shift)) {
					isKeyDataTabKey=isShiftTabKey=true;
				}
			}
			if (isKeyDataTabKey) {
				this.startEditingDataCell(true, isShiftTabKey, false);
				return true;
			}
			if (keyData == Keys.Escape && this.activeEditor!=null) {
				this.eListView_KeyDown(this, new KeyEventArgs(keyData));
				return true;
			}
			if (keyData == Keys.Insert && this.activeEditor!=null) {
				this.eListView_KeyDown(this, new KeyEventArgs(keyData));
				return true;
			}

			bool reactWithDown=false;
			Keys  tweakedKey=Keys.NoName;
			if (keyData==(Keys.Up | Keys.Control)) {
				reactWithDown=true;
				tweakedKey=Keys.Up;
			}
			if (keyData==(Keys.Down | Keys.Control)) {
				reactWithDown=true;
				tweakedKey=Keys.Down;
			}
			if (reactWithDown) {
				bool resumeEditing=this.activeEditor!=null;
				if (!this.StopEditingDataCell(false)) return true;
				this.eListView_KeyDown(this.eListView, new KeyEventArgs(tweakedKey));
				if (resumeEditing) this.startEditingDataCell(false,false,false);
				return true;
			}
			return base.ProcessCmdKey (ref msg, keyData);
		}

		private void eListView_KeyDown(object sender, KeyEventArgs e) {
			if (this.eListView.Controller== null) return;
			// Taken before navigation, so only the union of the old and new cell is repainted when
			// nothing else needs it.
			Rectangle oldRect=this.eListView.Controller.GetSelectedCellRect(this.eListView.ListRect,true,true);
			bool mustPaint=this.eListView.Controller.SelectMode==AxSelectMode.Range; // if shift was down toggle changes selection so must also repaint
			bool readyForEffects=false;
			bool paintAll=false;
			int nowX=0;
			int nowY=0;
			// Key values 48 to 51 are the top-row digits 0 to 3: 0 removes filters and sorting,
			// and 1 to 3 focus the first three filters. focusFilter ignores an index past the last
			// filter.
			if (e.KeyValue==48) {
				removeFiltersAndSortingToolStripMenuItem_Click(this,EventArgs.Empty);
				e.Handled=true;
			} else if (e.KeyValue==49) {
				if (this.filters.Count>=1) this.focusFilter(0);
				e.Handled=true;
			} else if (e.KeyValue==50) {
				if (this.filters.Count>=1) this.focusFilter(1);
				e.Handled=true;
			} else if (e.KeyValue==51) {
				if (this.filters.Count>=1) this.focusFilter(2);
				e.Handled=true;
			} else if (e.KeyCode==Keys.L) {
				this.reloadMenuItem_Click(this,null);
				e.Handled=true;
			} else if (e.KeyCode==Keys.Insert) {
				this.doNewRow(true);
				e.Handled=true;
			} else if (e.Control && (e.KeyCode==Keys.Left || e.KeyCode==Keys.Right || e.KeyCode==Keys.Up || e.KeyCode==Keys.Down)) {
				if (!this.smallDataMode) this.resizeCellToolStripMenuItem_Click(this,EventArgs.Empty);
			} else if (e.KeyCode==Keys.Down || e.KeyCode==Keys.Up) {
				// Shift extends the selection; PageUp and PageDown move by the visible height.
				this.eListView.Controller.Navigate(e.Shift,e.KeyCode==Keys.Up,0,true,false,false,null,false,false,this.eListView.ListRect,this.eListView.GetVisibleRect(false),out nowY);
				readyForEffects=true;
			} else if (e.KeyCode==Keys.Home || e.KeyCode==Keys.End) {
				this.eListView.Controller.Navigate(e.Shift,e.KeyCode==Keys.Home,0,false,true,false,null,false,false,this.eListView.ListRect,this.eListView.GetVisibleRect(false),out nowY);
				readyForEffects=true;
			} else if (e.KeyCode==Keys.PageDown || e.KeyCode==Keys.PageUp) {
				Rectangle rect=this.eListView.GetVisibleRect(false);
				this.eListView.Controller.Navigate(e.Shift,e.KeyCode==Keys.PageUp,rect.Height,false,false,false,null,false,false,this.eListView.ListRect,rect,out nowY);
				readyForEffects=true;
				paintAll=true;
			} else if (e.KeyCode==Keys.Left || e.KeyCode==Keys.Right) {
				this.eListView.Controller.NavigateCell(e.KeyCode==Keys.Left,false, this.eListView.ListRect, this.eListView.GetVisibleRect(false), out nowX,out nowY);
				readyForEffects=true;
			} else if (e.KeyCode==Keys.Return) {
				// Return enters a nested list when one is selected, otherwise opens the cell's
				// editor.
				if (this.eListView.Controller.SelectionIsNestedList) {
					this.eListView.Controller.Navigate(false,false,0,false,false,false,null,true,false,this.eListView.ListRect, this.eListView.GetVisibleRect(false),out nowY);
				} else {
					this.startEditingDataCell(false,false,false);
				}
				readyForEffects=true;
			} else if (e.KeyCode==Keys.Escape) {
				if (this.activeEditor!=null) {
					// Escape closes an open editor through the non-forced path, which keeps the
					// typed value.
					this.StopEditingDataCell(false);
				} else {
					this.eListView.Controller.Navigate(false,false,0,false,false,false,null,false,true,this.eListView.ListRect, this.eListView.GetVisibleRect(false),out nowY);
				}
				readyForEffects=true;
			} else if (e.KeyCode==Keys.C) {
				this.copySelectedRowsCToolStripMenuItem_Click(this,EventArgs.Empty);
				e.Handled=true;
			} else if (e.KeyCode==Keys.G) {
				this.followHyperlinklToolStripMenuItem_Click(this,EventArgs.Empty);
				e.Handled=true;
			} else if (e.KeyCode==Keys.A) {
				this.selectAllRowsAToolStripMenuItem_Click(this,EventArgs.Empty);
				e.Handled=true;
			} else if (e.KeyCode==Keys.E) {
				this.exportSelectedRowsEToolStripMenuItem_Click(this,EventArgs.Empty);
				e.Handled=true;
			} else if (e.KeyCode==Keys.Delete) {
				this.deleteSelectedRowsDelToolStripMenuItem_Click(this,EventArgs.Empty);
				e.Handled=true;
			} else if (e.KeyCode==Keys.M) {
				this.commitChangesMToolStripMenuItem_Click(this,EventArgs.Empty);
				e.Handled=true;
			} else if (e.KeyCode==Keys.U) {
				if (e.Shift) this.undoAllRecordsShiftUToolStripMenuItem_Click(this,EventArgs.Empty);
				else this.undoCurrentRecordUToolStripMenuItem_Click(this,EventArgs.Empty);
				e.Handled=true;
			} else if (e.KeyCode==Keys.Apps) {
				if (!this.smallDataMode) this.ShowDotMenu();
			} else if (e.KeyCode==Keys.S) {
				this.sortSToolStripMenuItem_Click(this,null);
				e.Handled=true;
			} else if (e.KeyCode==Keys.R) {
				this.reverseSortRToolStripMenuItem_Click(this,null);
				e.Handled=true;
			} else if (e.KeyCode==Keys.T) {
				this.onlyShowRowsWithThisValueTToolStripMenuItem_Click(this,null);
				e.Handled=true;
			} else if (e.KeyCode==Keys.F) {
				this.chooseValuesToShowFToolStripMenuItem_Click(this,null);
				e.Handled=true;
			} else if (e.KeyCode==Keys.Z) {
				this.zoomEditZToolStripMenuItem_Click(this,null);
				e.Handled=true;
			}

			// Scrolling, Shift, range selection or paging repaints the whole list. Otherwise, for
			// example a Right move without scrolling, only the old and new cell rectangles are
			// repainted.
			if (readyForEffects) {
				if (e.Shift || mustPaint) paintAll=true;
				if (nowX!=0 || nowY!=0) {
					paintAll=true;
					this.eListView.Slide(nowX,nowY);			
				}
				if (paintAll) {
					this.eListView.InvalidateList();
				} else {
					Rectangle newRect=this.eListView.Controller.GetSelectedCellRect(this.eListView.ListRect,true,true);
					this.eListView.PaintRect(Rectangle.Union(oldRect, newRect));
				}
				e.Handled=true;
				this.updateSelectedMenu();
			}

			// Unhandled keys go to OnKeyDown, which raises the panel's own KeyDown.
			if (!e.Handled) base.OnKeyDown(e);
		}

		/// <summary>
		/// Opens filters 0 through idx in order when the target is closed, keeping open bars first,
		/// then focuses it. For example, pressing 3 with two filters does nothing.
		/// </summary>
		protected void focusFilter(int idx) {
			if (this.filters.Count<=idx) return;
			//open if closed,
			if (this.filters[idx].ClosedBar!=null) {
				for (int i=0; i<=idx; ++i) {
					if (this.filters[i].OpenBar==null) this.openUpFilter(i,true);
				}
			}
			if (this.filters[idx].OpenBar!=null) this.filters[idx].OpenBar.Focus();
		}

		private void eListView_CellMouseDown(object sender, MouseEventArgs e) {
			if (this.eListView.Controller==null) return;
			List<PaintedCellInfo> pcis=this.eListView.HoverCells;
			if (pcis==null || pcis.Count==0) return;
			// The last hover entry is the cell that is used.
			PaintedCellInfo pci=pcis[pcis.Count-1];
			bool cellMatters=true;
			if (pci.CellC==null ||  pci.Row==null) cellMatters=false;
			CellController oldCc=this.eListView.Controller.SelectedCell;
			DataRow oldRow=this.eListView.Controller.SelectedRow;
			AxSelectMode oldSelMode=this.eListView.Controller.SelectMode;
			bool shiftIsDown=FormsUtils.ShiftKeyIsDown();
			this.eListView.Controller.Navigate(e.Location, this.eListView.ListRect, null, shiftIsDown);
			this.eListView.InvalidateList();
			this.updateSelectedMenu();
			// A second click on the same cell under single-row selection within 8 pixels of its
			// right edge and 4 of its top counts as special. For example, bounds Right 200 and Top
			// 50 with a click at (195,52) give 5 and 2.
			bool specialClicked= oldSelMode==AxSelectMode.OneRow 
				&& this.eListView.Controller.SelectedRow==oldRow
				&& this.eListView.Controller.SelectedCell==oldCc
				&& pci.Bounds.Right-e.X < 8
				&& e.Y-pci.Bounds.Top < 4 ;
			if (e.Button==MouseButtons.Right || specialClicked) {
				this.eListView.CancelCapture();
				if (!this.smallDataMode) this.ShowDotMenu();
			} else if (cellMatters && pci.CellC.CellDef.Hyperlink!=null) {
				if (pci.CellC.CellDef.Hyperlink.LinkMode==CellLinkMode.Link ||
					pci.CellC.CellDef.Hyperlink.LinkMode==CellLinkMode.Crowd) {
					this.eListView.CancelCapture();
					if (this.HyperlinkClicked!=null)
						this.HyperlinkClicked.Invoke(this, pci.ListC, pci.CellC, pci.Row);
				}
			}
		}

		private void eListView_CellMouseDrag(object sender, MouseEventArgs e) {
			List<PaintedCellInfo> pcis=this.eListView.HoverCells;
			if (pcis==null || pcis.Count==0) return;
			PaintedCellInfo pci=pcis[pcis.Count-1];
			if (pci.CellC==null ||  pci.Row==null) return;
			// Dragging always extends the selection, as if Shift were held.
			this.eListView.Controller.Navigate(e.Location, this.eListView.ListRect, null, true);
			this.eListView.InvalidateList();
			this.updateSelectedMenu();
				Rectangle visRect=this.eListView.GetVisibleRect(false);
				bool up=false, down=false;
				if (e.Y<visRect.Top) {
					up=true;
				} else if (e.Y>visRect.Bottom) {
					down=true;
				} else {
					this.priorMousePosX=this.priorMousePosY=-1;
				}
				// Outside the visible area the view scrolls by the horizontal movement plus the
				// vertical movement further out since the last event. For example, below the list,
				// moving from (100,400) to (110,420) gives 10 + 20 = 30 down; the first event
				// outside only records the position.
				if (up||down) {
					if (this.priorMousePosX==-1 && this.priorMousePosY==-1) {
						this.priorMousePosX=e.X;
						this.priorMousePosY=e.Y;
					}
					int amount=Math.Abs(e.X-this.priorMousePosX);
					if (up) amount+=Math.Max(this.priorMousePosY-e.Y, 0);
					else amount+=Math.Max(e.Y-this.priorMousePosY, 0);
					this.priorMousePosX=e.X;
					this.priorMousePosY=e.Y;
					this.eListView.Slide(0,up? -amount: amount);
				}
		}

		private void eListView_CellDoubleClick(object sender, MouseEventArgs e) {
			// MouseDown has already selected the cell, so editing opens on it.
			this.startEditingDataCell(false,false,false);
		}

		private void eClose_Click(object sender, EventArgs e) {
			if (this.CloseClicked!=null) this.CloseClicked.Invoke(this, EventArgs.Empty);
		}
		#endregion //Functions

		#region  Massage
		/// <summary>
		/// Applies a column change to the selected cell's column, but only on the rows that pass
		/// the current filters.
		/// </summary>
		private void doMassage(Alrivio.Util.MassageKind kind, string arg1, int arg2, string arg3, bool arg4) {
			AxDataTable dt=this.eListView.Controller.SelectedDataTable;
			CellController cc=this.eListView.Controller.SelectedCell;
			if (cc==null || !(cc.CellDef is CellData)) {
				return;
			}
			DataCellController dcc=(DataCellController)cc;
			CellData cd=(CellData)cc.CellDef;
			if (cd.Col==null || cd.Col.Length==0) {
				return;
			}
			int rowCount;
			DataRow[] rows = dt.SelectUsingValueFilters(null, null, out rowCount);
			DataRow[] row2;
			// Only the first rowCount entries are valid. For example, 50 returned rows with
			// rowCount 12 are copied into 12.
			if (rowCount==rows.Length) {
				row2=rows;
			} else {
				row2=new DataRow[rowCount];
				Array.Copy(rows,row2, rowCount);
			}

			try {
				int cnt=((AxDataTable)dt).MassageColumn(cd.Col, kind, row2, arg1, arg2, arg3, arg4);
				MessageForm.ShowOK(cnt+" row(s) changed.");
			} catch (Exception ex) {
				MessageForm.ShowOK(ex.Message, null, ex);
			}

			// Filters are reapplied and changes recounted whether or not MassageColumn threw.
			this.rebuild(true,false,false);
			this.updateCommitMenu(false);
		}

		private void trimSpacesToolStripMenuItem_Click(object sender, EventArgs e) {
			this.doMassage(MassageKind.TrimLR, null, 0, null, false);
		}

		private void truncateToolStripMenuItem_Click(object sender, EventArgs e) {
			string input="10";
			// The dialog starts with 10; cancel or input that is not an integer does nothing.
			if (!InputBox.Execute(this.FindForm(), "Truncate", "Maximum number of characters", ref input, 1, 4)) {
				return;
			}
			int count;
			if (!int.TryParse(input, out count)) {
				return;
			}
			this.doMassage(MassageKind.Truncate, null, count, null, false);
		}

		private void findReplaceToolStripMenuItem_Click(object sender, EventArgs e) {
			string findTo;
			string replaceText;
			bool options, secondOption;
			// The form is disposed in finally, also on cancel.
			FindReplaceForm f=new FindReplaceForm();
			try {
				if (!f.ShowDialog(out findTo, out replaceText, out options, out secondOption)) {
					return;
				}
				// With no find text, replaceText alone is set into every cell, as a value or as a
				// formula. Otherwise the replace kinds get findTo and the match-case option.
				if (findTo==null) {
					if (options) {
						this.doMassage(MassageKind.SetExpression, replaceText, 0, null, false);
					} else {
						this.doMassage(MassageKind.SetValue, replaceText, 0, null, false);
					}
				} else {
					if (options) {
						this.doMassage(MassageKind.ReplaceExpression, replaceText, 0, findTo, secondOption);
					} else {
						this.doMassage(MassageKind.ReplaceValue, replaceText, 0, findTo, secondOption);
					}
				}
			} finally {
				if (f!=null) ((IDisposable)f).Dispose();
			}
		}
		#endregion //Massage

	}
}
