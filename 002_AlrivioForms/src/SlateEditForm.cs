/*
 * Edits a SlateNut: its name, comment, parameters and a single band of cells laid out on a
 * scrolling page. Execute casts the nut and creates a band and parameter shed if the slate lacks
 * them. It hands those same objects to the band editor and the parameter panel, then adds every
 * cell and packs once, all while changedInCode is set. updateNutFromForm writes back only the name
 * and comment. Keys typed in the band and commands from eBandEditMenu share one handler, and focus
 * moves keep the focused cell scrolled into view.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Alrivio.Util;

namespace Alrivio.Forms
{
	/// <summary>
	/// Designer for a slate (a window of cells and parameters); SlateViewForm shows the result.
	/// Built like ReportEditForm with a single band.
	/// </summary>
	public class SlateEditForm : NutFormBase
	{
		protected SlateNut slateNut;
		protected bool changedInCode;

		private TabControl eTabs;
		private TabPage eGeneralPage;
		private TabPage eLayoutPage;
		private Label label1;
		private TextBox eName;
		private Label label2;
		private TextBox eComment;
		private Label label3;
		private ParamListPanel eParams;
		private Button eLaunch;
		private AutoScrollPanel eScrollPanel;
		private BandEditPanel eBand;
		private BandEditMenu eBandEditMenu;
		private ContextMenu eBandMenu;
		private ContextMenu eInsertMenu;
		private System.ComponentModel.IContainer components = null;

		public SlateEditForm()
		{
			InitializeComponent();
		}

		public override void Execute(NutEditingContext editingContext, NutGroup group, NutBase nut, Form mdi,
			INutWindowManager nutWindowManager, IHelpProvider hintSink, AxArgumentSet paramArgs, Hyperlink hy)
		{
			try
			{
				slateNut = (SlateNut)nut;
				// Change events raised while the controls are filled do not mark the slate dirty.
				changedInCode = true;
				this.nutGroup = group;
				// A new, empty band or shed is stored on the nut itself, so the editors and later
				// code never get null.
				if (slateNut.Band == null) slateNut.Band = new Band();
				if (slateNut.Parameters == null) slateNut.Parameters = new AxParameterShed();
				eBand.BandController = new SlateBandController(slateNut.Band, this.Font, false,
					new NullNestedScrollBarProvider(), true, false, nutGroup);
				eBand.BandController.Packed += new EventHandler(bandController_Packed);
				eBand.ContextMenu = eBandMenu;
				eBand.Initialize(group, nut, nutWindowManager, hintSink, slateNut.Parameters, null);
				eName.Text = nut.Name;
				eComment.Text = nut.Comment;
				if (nut.IsNested) eName.Enabled = false;
				eParams.Init(slateNut.Parameters, group.MainPond);
				foreach (CellBase c in slateNut.Band.Cells)
					eBand.AddCell(c, false, false);
				// Pack runs once, after all cells are in. Its Packed event resizes eBand through
				// bandController_Packed.
				eBand.Pack();
				eTabs.SelectedTab = eGeneralPage;
			}
			finally
			{
				// finally clears the flag and runs base.Execute even when filling throws; the
				// exception still propagates afterwards.
				changedInCode = false;
				base.Execute(editingContext, group, nut, mdi, nutWindowManager, hintSink, paramArgs, hy);
			}
		}

		/// <summary>
		/// Only the name and comment are copied here, because Execute gave the band and parameters
		/// to their editors as the nut's own objects.
		/// </summary>
		protected override void updateNutFromForm()
		{
			nut.Name = eName.Text;
			nut.Comment = eComment.Text;
		}

		private void eParams_Changed(object sender, EventArgs e)
		{
			nut.SetDirty();
		}

		private void bandController_Packed(object sender, EventArgs e)
		{
			eBand.Size = eBand.BandController.PrefSize;
		}

		private void eLaunch_Click(object sender, EventArgs e)
		{
			nutWindowManager.OpenNutWindow(slateNut, null, NutEditingContext.ResultsOnly, null, null);
		}

		/// <summary>
		/// Keeps the focused cell in view with 40 pixels to spare, as in ReportEditForm.
		/// </summary>
		private void eBand_FocusRectChanged(BandEditPanel caller, int gridline, int x, int y)
		{
			Point prev = eScrollPanel.PointToClient(caller.PointToScreen(new Point(x, y)));
			Point orig = eScrollPanel.AutoScrollPosition;
			Point np = orig;
			// Example: the panel is 300 wide, AutoScrollPosition is (-100, 0) and the focus is at
			// x 290. Then 290 + 40 - 300 = 30, so np.X becomes -130 and the panel scrolls to 130.
			// With the focus at x -20 instead, np.X becomes -80 and the panel scrolls back to 80.
			if (prev.X + 40 > eScrollPanel.Width) np.X -= prev.X + 40 - eScrollPanel.Width;
			if (prev.X < 0) np.X -= prev.X;
			if (prev.Y + 40 > eScrollPanel.Height) np.Y -= prev.Y + 40 - eScrollPanel.Height;
			if (prev.Y < 0) np.Y -= prev.Y;
			// AutoScrollPosition reads back negative offsets but is set with positive ones, hence
			// Math.Abs.
			if (!np.Equals(orig))
				eScrollPanel.AutoScrollPosition = new Point(Math.Abs(np.X), Math.Abs(np.Y));
		}

		/// <summary>
		/// Keys typed in the band and commands from the BandEditMenu.
		/// </summary>
		private void eBand_KeyDown(object sender, KeyEventArgs e)
		{
			// This handler is also wired to eBandEditMenu.MenuCommand, so menu commands and typed
			// keys run the same code.
			bool handled = true;
			if (e.KeyCode == Keys.Return)
			{
				bool opened;
				eBand.CellCommand_Open(null, out opened);
				e.Handled = true;
				// An opened popup keeps the focus.
				if (!opened) eBand.Focus();
				return;
			}
			// KeyCode ignores modifiers, so L, E, R, F and B act with or without Ctrl, while the
			// arrow keys act only with Ctrl.
			if (e.KeyCode == Keys.Insert) eInsertMenu.Show(eBand, Point.Empty);
			else if (e.KeyCode == Keys.Delete) eBand.CellCommand_Delete();
			else if (e.KeyCode == Keys.Right && e.Control) eBand.CellCommand_Wider();
			else if (e.KeyCode == Keys.Left && e.Control) eBand.CellCommand_Narrower();
			else if (e.KeyCode == Keys.Down && e.Control) eBand.CellCommand_Taller();
			else if (e.KeyCode == Keys.Up && e.Control) eBand.CellCommand_Shorter();
			else if (e.KeyCode == Keys.Space) eBand.CellCommand_Merge();
			else if (e.KeyCode == Keys.OemQuestion) eBand.CellCommand_Split();
			else if (e.KeyCode == Keys.L) eBand.CellCommand_Alignment(ContentAlignment.TopLeft);
			else if (e.KeyCode == Keys.E) eBand.CellCommand_Alignment(ContentAlignment.TopCenter);
			else if (e.KeyCode == Keys.R) eBand.CellCommand_Alignment(ContentAlignment.TopRight);
			else if (e.KeyCode == Keys.F) eBand.CellCommand_Font();
			else if (e.KeyCode == Keys.B) eBand.CellCommand_Borders();
			else handled = false;
			e.Handled = handled;
			// Focus goes back to the band only for keys typed in it.
			if (sender is BandEditPanel) eBand.Focus();
		}

		private void insertCell(CellBase toInsert)
		{
			bool opened;
			eBand.CellCommand_Insert(toInsert, out opened);
			// The focus rule is the same as for Return: a popup opened for the new cell keeps the
			// focus.
			if (!opened) eBand.Focus();
		}

		private void menuInsertText_Click(object sender, EventArgs e) { insertCell(new CellStaticText()); }
		private void menuInsertImage_Click(object sender, EventArgs e) { insertCell(new CellStaticImage()); }
		private void menuInsertParam_Click(object sender, EventArgs e) { insertCell(new CellParam()); }
		private void menuInsertFormula_Click(object sender, EventArgs e) { insertCell(new CellData()); }
		private void menuInsertNested_Click(object sender, EventArgs e)
		{
			CellNest cn = new CellNest();
			// New nested cells start with 8 lines and a width of 400, as in reports.
			cn.MinLines = 8; cn.Width = 400;
			insertCell(cn);
		}

		private void menuCut_Click(object sender, EventArgs e)
		{
			// Copy must come before Delete, or the cell would be gone before it is copied.
			eBand.CellCommand_Copy();
			eBand.CellCommand_Delete();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Each call builds new items, so the Insert key menu and the context menu's Insert submenu
		/// each hold their own set.
		/// </summary>
		private MenuItem[] insertMenuItems()
		{
			return new MenuItem[] {
				new MenuItem("&Text", menuInsertText_Click),
				new MenuItem("&Image", menuInsertImage_Click),
				new MenuItem("&Nested Building Block", menuInsertNested_Click),
				new MenuItem("&Parameter", menuInsertParam_Click),
				new MenuItem("&Formula", menuInsertFormula_Click)};
		}

		private void InitializeComponent()
		{
			this.eTabs = new TabControl();
			this.eGeneralPage = new TabPage();
			this.eLayoutPage = new TabPage();
			this.label1 = new Label();
			this.eName = new TextBox();
			this.label2 = new Label();
			this.eComment = new TextBox();
			this.label3 = new Label();
			this.eParams = new ParamListPanel();
			this.eLaunch = new Button();
			this.eScrollPanel = new AutoScrollPanel();
			this.eBand = new BandEditPanel();
			this.eBandEditMenu = new BandEditMenu();
			this.eInsertMenu = new ContextMenu(insertMenuItems());
			this.eBandMenu = new ContextMenu(new MenuItem[] {
				new MenuItem("&Left", (s, e) => eBand.CellCommand_Alignment(ContentAlignment.TopLeft), Shortcut.CtrlL),
				new MenuItem("C&enter", (s, e) => eBand.CellCommand_Alignment(ContentAlignment.TopCenter), Shortcut.CtrlE),
				new MenuItem("&Right", (s, e) => eBand.CellCommand_Alignment(ContentAlignment.TopRight), Shortcut.CtrlR),
				new MenuItem("-"),
				new MenuItem("&Insert", insertMenuItems()),
				new MenuItem("Cut", menuCut_Click, Shortcut.CtrlX),
				new MenuItem("&Copy", (s, e) => eBand.CellCommand_Copy(), Shortcut.CtrlC),
				new MenuItem("&Paste", (s, e) => eBand.CellCommand_Paste(), Shortcut.CtrlV),
				new MenuItem("-"),
				new MenuItem("&Font...", (s, e) => eBand.CellCommand_Font(), Shortcut.CtrlF),
				new MenuItem("Clear Font", (s, e) => eBand.CellCommand_ClearFont(), Shortcut.CtrlK),
				new MenuItem("&Background/Borders...", (s, e) => eBand.CellCommand_Borders(), Shortcut.CtrlB),
				new MenuItem("Clear Background/Borders", (s, e) => eBand.CellCommand_ClearBorders()),
				new MenuItem("-"),
				new MenuItem("Nest/Lin&k Properties...", (s, e) => eBand.CellCommand_HyperlinkProperties()),
				new MenuItem("&Open Nest/Link Item", (s, e) => eBand.CellComment_OpenLinkedNut()),
				new MenuItem("&Grow to Fit...", (s, e) => eBand.CellCommand_Grow())});
			this.eTabs.SuspendLayout();
			this.eGeneralPage.SuspendLayout();
			this.eLayoutPage.SuspendLayout();
			this.eScrollPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// eTabs
			// 
			this.eTabs.Controls.Add(this.eGeneralPage);
			this.eTabs.Controls.Add(this.eLayoutPage);
			this.eTabs.Dock = DockStyle.Fill;
			this.eTabs.Name = "eTabs";
			// Sized as in the finished form, so the anchored controls on the pages keep their margins.
			this.eTabs.Size = new Size(536, 380);
			this.eTabs.TabIndex = 0;
			// 
			// eGeneralPage
			// 
			this.eGeneralPage.Controls.Add(this.eParams);
			this.eGeneralPage.Controls.Add(this.label3);
			this.eGeneralPage.Controls.Add(this.eLaunch);
			this.eGeneralPage.Controls.Add(this.eComment);
			this.eGeneralPage.Controls.Add(this.label2);
			this.eGeneralPage.Controls.Add(this.eName);
			this.eGeneralPage.Controls.Add(this.label1);
			this.eGeneralPage.Name = "eGeneralPage";
			this.eGeneralPage.Size = new Size(528, 354);
			this.eGeneralPage.Text = "General";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(8, 11);
			this.label1.Name = "label1";
			this.label1.Text = "Name:";
			// 
			// eName
			// 
			this.eName.Location = new Point(80, 8);
			this.eName.Name = "eName";
			this.eName.Size = new Size(200, 20);
			this.eName.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new Point(8, 37);
			this.label2.Name = "label2";
			this.label2.Text = "Comment:";
			// 
			// eComment
			// 
			this.eComment.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.eComment.Location = new Point(80, 34);
			this.eComment.Name = "eComment";
			this.eComment.Size = new Size(440, 20);
			this.eComment.TabIndex = 2;
			// 
			// eLaunch
			// 
			this.eLaunch.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.eLaunch.Location = new Point(430, 6);
			this.eLaunch.Name = "eLaunch";
			this.eLaunch.Size = new Size(90, 23);
			this.eLaunch.TabIndex = 0;
			this.eLaunch.Text = "&View Window";
			this.eLaunch.Click += new EventHandler(this.eLaunch_Click);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new Point(8, 64);
			this.label3.Name = "label3";
			this.label3.Text = "Parameters:";
			// 
			// eParams
			// 
			this.eParams.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.eParams.Location = new Point(8, 82);
			this.eParams.Name = "eParams";
			this.eParams.Size = new Size(512, 250);
			this.eParams.TabIndex = 3;
			this.eParams.Changed += new EventHandler(this.eParams_Changed);
			// 
			// eLayoutPage
			// 
			this.eLayoutPage.Controls.Add(this.eScrollPanel);
			this.eLayoutPage.Controls.Add(this.eBandEditMenu);
			this.eLayoutPage.Name = "eLayoutPage";
			this.eLayoutPage.Text = "Layout";
			// 
			// eScrollPanel
			// 
			this.eScrollPanel.BackColor = Color.PaleGoldenrod;
			this.eScrollPanel.Controls.Add(this.eBand);
			this.eScrollPanel.Dock = DockStyle.Fill;
			this.eScrollPanel.Name = "eScrollPanel";
			this.eScrollPanel.TabIndex = 0;
			// 
			// eBand
			// 
			this.eBand.BackColor = Color.White;
			this.eBand.Location = new Point(0, 0);
			this.eBand.Name = "eBand";
			this.eBand.Size = new Size(191, 131);
			this.eBand.TabIndex = 0;
			this.eBand.FocusRectChanged += new BandEditEventHandler(this.eBand_FocusRectChanged);
			this.eBand.KeyDown += new KeyEventHandler(this.eBand_KeyDown);
			// 
			// eBandEditMenu
			// 
			this.eBandEditMenu.Dock = DockStyle.Bottom;
			this.eBandEditMenu.Name = "eBandEditMenu";
			this.eBandEditMenu.Size = new Size(528, 51);
			this.eBandEditMenu.TabIndex = 1;
			this.eBandEditMenu.MenuCommand += new KeyEventHandler(this.eBand_KeyDown);
			// 
			// SlateEditForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(536, 380);
			this.Controls.Add(this.eTabs);
			this.Name = "SlateEditForm";
			this.Text = "Window";
			this.eScrollPanel.ResumeLayout(false);
			this.eLayoutPage.ResumeLayout(false);
			this.eGeneralPage.ResumeLayout(false);
			this.eGeneralPage.PerformLayout();
			this.eTabs.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
