/*
 * A WinForms control for editing the cells of one band on a grid. It hosts each cell's design
 * control as a child and paints the grid lines, cell fills, borders and selection highlights. It
 * turns mouse and arrow-key input into selecting, drag-moving, and inserting or deleting columns
 * and rows. Grid geometry, occupancy and packing come from the attached BandController, while this
 * panel keeps the selection in grid cells (SelX1..SelY2) and the drag state. Most CellCommand_
 * methods read the selection through GetSelectedControls, change the cell definitions, repack and
 * mark the nut dirty. A mouse gesture runs OnMouseDown, then OnMouseMove (preview), then OnMouseUp
 * (commit and extendSelection).
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Alrivio.Data;
using Alrivio.Util;

// Band Editor panel.
namespace Alrivio.Forms {
	/// <summary>
	/// Nothing grid-related happens until BandController is set. Initialize must also run before
	/// any command that dirties the nut or uses the window manager, hint sink or parameter shed,
	/// because those fields start as null.
	/// </summary>
	public class BandEditPanel : Control {
		/// <summary>
		/// Raised by doMove after a successful drag-move has repositioned the selected cells and
		/// repacked the band.
		/// </summary>
		public event EventHandler CellsMoved;
		/// <summary>
		/// The Band edit events pass the panel, an index (the column or row for deletions, 0
		/// otherwise) and the mouse pixel position of the click.
		/// </summary>
		public event BandEditEventHandler ColumnAdded;
		public event BandEditEventHandler RowAdded;
		public event BandEditEventHandler ColumnDeleted;
		public event BandEditEventHandler RowDeleted;
		/// <summary>
		/// Raised by makeVisible with the pixel left and top edge of the focused cell, so a host
		/// can scroll that cell into view.
		/// </summary>
		public event BandEditEventHandler FocusRectChanged;

		// = = = =

		private const int maxCellsX = 100;
		private const int maxCellsY = 100;

		private System.ComponentModel.IContainer components = null;
		private BandController bandController = null;
		/// <summary>
		/// Built once by createXCursor. It is shown while the pointer is in the margin over a
		/// column or row that a click would delete.
		/// </summary>
		private static Cursor xCursor = createXCursor();
		/// <summary>
		/// Font for the red "x" markers that OnPaint draws in the margin beside unused columns and
		/// rows.
		/// </summary>
		private static Font xFont = new Font(FontFamily.GenericSansSerif, 8);

		// Current selection, in grid cells
		public int SelX1, SelY1, SelX2, SelY2;

		// Variables for the mouse-drag operation:
		private bool focusFlag = false;
		/// <summary>
		/// The target rectangle previews a drag. OnPaint draws it only when X1 &lt;= X2 and both
		/// are in range, so an X2 of -1 hides it.
		/// </summary>
		private int targetX1, targetX2 = -1;
		private int targetY1, targetY2 = -1;
		private char mouseOp = ' ';		// ' ' stationary, 'M' moving cell block, 'S' selecting
		/// <summary>
		/// Besides ' ', 'M' and 'S', this also holds 'x'/'y' (delete an unused column/row) and
		/// 'X'/'Y' (add a column/row). OnMouseMove sets it from the 8-pixel margin, and OnMouseDown
		/// acts on it and resets it.
		/// </summary>
		private char mouseCanOp = ' ';	// Same as above, but only shown while mouse moves, not clicked
		/// <summary>
		/// Also serves as the keyboard cursor: ProcessCmdKey moves it and keyboardSelection builds
		/// the selection from it.
		/// </summary>
		private int lastX, lastY;		// Most recent mouse coordinates (processed)
		private int selOriginX;			// When selecting cells using the mouse, the cell at which the mouse went down
		private int selOriginY;

		// Context set by Initialize
		private NutGroup nutGroup = null;
		private NutBase nut = null;
		private INutWindowManager windowManager = null;
		private IHelpProvider hintSink = null;
		private AxParameterShed paramShed = null;
		private UsedNutEventHandler nutCreatedHandler = null;
	
		// Initialize the Band Editor using this.
		public void Initialize(NutGroup nutGroup, NutBase nut, 
			INutWindowManager windowManager, IHelpProvider hintSink, AxParameterShed paramShed, UsedNutEventHandler nutCreatedHandler)
		{
			this.nutGroup = nutGroup;
			this.windowManager = windowManager;
			this.nut = nut;
			this.hintSink = hintSink;
			this.paramShed = paramShed;
			this.nutCreatedHandler = nutCreatedHandler;
		}

		/// <summary>
		/// Delegates are kept in fields so the same instances can be unsubscribed when
		/// BandController is replaced.
		/// </summary>
		private MouseEventHandler mouseDownHandler;
		private TranslateEventHandler translateEventHandler;
		private EventHandler packedEventHandler;

		public BandEditPanel() {
			InitializeComponent();

			// UserPaint with AllPaintingInWmPaint and DoubleBuffer lets OnPaint draw the whole
			// surface without flicker. Selectable lets the panel take focus so ProcessCmdKey
			// receives arrow keys.
			this.SetStyle(ControlStyles.ContainerControl | 
				ControlStyles.UserPaint | ControlStyles.Selectable | 
				ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

			this.BackColor = System.Drawing.Color.White;

			// One shared handler for every child design control, so the BandController setter can
			// detach it with -=.
			mouseDownHandler = new MouseEventHandler(childControl_MouseDown);
		}
		protected override void Dispose( bool disposing ) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#region Component Designer generated code //======================================================================
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
		}
		#endregion //==================================================================================================
		
		/// <summary>
		/// The setter detaches the old band, then removes all child controls (even when the new
		/// value is null). It then adds each new cell's design control and hooks its MouseDown.
		/// Packed is subscribed before Pack runs, so the first layout already triggers a repaint,
		/// and the panel takes the packed preferred size.
		/// </summary>
		public BandController BandController {
			get {
				return bandController;
			}
			set {
				// First cleanup?
				if (bandController != null) {
					foreach (CellController cc in bandController.Cells) {
						cc.DesignControl.MouseDown -= mouseDownHandler;
					}
					bandController.Translated -= translateEventHandler;
					bandController.Packed -= packedEventHandler;
				}
				Controls.Clear();
				
				bandController = value;
				
				if (bandController != null) {
					foreach (CellController cc in bandController.Cells) {
						this.Controls.Add(cc.DesignControl);
						cc.DesignControl.MouseDown += mouseDownHandler;
					}
					packedEventHandler = new EventHandler(bandController_Packed);
					bandController.Packed += packedEventHandler;
					bandController.Pack();
					this.Size = bandController.PrefSize;

					translateEventHandler = new TranslateEventHandler(bandController_Translated);
					bandController.Translated += translateEventHandler;
				}
			}
		}


		/// <summary>
		/// Runs when the controller shifts the whole grid. The selection, the drag origin and the
		/// keyboard cursor move by the same amount so they still point at the same cells. For
		/// example, a selection of columns 2..3 with slidex 1 becomes 3..4.
		/// </summary>
		private void bandController_Translated(BandController bc, int slidex, int slidey) {
			this.SelX1 += slidex;
			this.SelX2 += slidex;
			this.SelY1 += slidey;
			this.SelY2 += slidey;
			selOriginX += slidex;
			this.lastX += slidex;
			selOriginY += slidey;
			this.lastY += slidey;
		}
		public void Pack() { this.Pack(false); }
		/// <summary>
		/// When stylesChanged is true, each cell's fill colour is pushed to its design control
		/// before repacking. An empty FillColor falls back to the panel's own BackColor, which is
		/// white. bandController must be set, because it is used here without a null check.
		/// </summary>
		public void Pack(bool stylesChanged) {
			if (stylesChanged) {
				foreach (CellController cc in bandController.Cells) {
					if (cc.CellDef.FillColor != System.Drawing.Color.Empty)
						cc.DesignControl.BackColor = cc.CellDef.FillColor;
					else
						cc.DesignControl.BackColor = this.BackColor;
					cc.SetupControl();
				}
			}
			bandController.Pack();
			Invalidate();
		}
		private void bandController_Packed(object sender, EventArgs e) {
			this.Invalidate();
		}
		
		/// <summary>
		/// The cell goes on the band only when addToBand is true, and only then is the nut dirtied.
		/// Prompt cells get their text from nutGroup.ResolvePrompt for their column. An exception
		/// while adding is shown to the user rather than rethrown, and the optional pack still runs
		/// afterward.
		/// </summary>
		public void AddCell(CellBase celldef, bool addToBand, bool pack) {
			if (bandController == null)
				return;
			try {
				CellController cc = bandController.AddCell(celldef, addToBand);
				if (addToBand)
					nut.SetDirty();
				if (celldef is CellPrompt && nutGroup != null)
					cc.DesignControl.Text = nutGroup.ResolvePrompt(((CellPrompt) celldef).Col);
				this.Controls.Add(cc.DesignControl);
				cc.DesignControl.MouseDown += mouseDownHandler;
			}
			catch (Exception ex) {
				MessageForm.ShowOK(ex.Message, null, ex);
			}
			if (pack)
				bandController.Pack();
		}
		/// <summary>
		/// Removes the child control first, then the cell from the controller, so the panel keeps
		/// no control for a cell that is gone.
		/// </summary>
		public void RemoveCell(CellController cc) {
			if (bandController == null)
				return;
			if (cc.DesignControl != null)
				this.Controls.Remove(cc.DesignControl);
			bandController.RemoveCell(cc);
			nut.SetDirty();
		}
		/// <summary>
		/// Columns are shared by every band and subband in XMenInclusive, so all of them are
		/// checked and shifted. The first pass throws before anything changes if a single-width
		/// cell sits in column x. The second pass shifts cells right of x one column left and
		/// shrinks cells that cross x. For example, GridX 1 SpanX 3, deleting x=2, becomes SpanX 2.
		/// </summary>
		public void DeleteColumn(int x) {
			if (bandController == null)					return;
			if (x < 0 || x >= maxCellsX)					return;

			BandController[] bcs = bandController.XMenInclusive; // All bands and subbands
			foreach (BandController bc in bcs) {
				foreach (CellController cc in bc.Cells) {
					if (cc.CellDef.GridX == x && cc.CellDef.SpanX == 1)
						throw new Exception("Cannot delete this column");
				}
			}
			foreach (BandController bc in bcs) {
				foreach (CellController cc in bc.Cells) {
					if (cc.CellDef.GridX > x)		cc.CellDef.GridX--;
					else if (cc.CellDef.GridX + cc.CellDef.SpanX > x)
						cc.CellDef.SpanX--;
				}
				bc.Pack();
			}
			nut.SetDirty();
		}
		/// <summary>
		/// Same two-pass scheme as DeleteColumn, but only this band's own cells are checked and
		/// adjusted. It throws if a single-height cell occupies row y.
		/// </summary>
		public void DeleteRow(int y) {
			if (bandController == null)					return;
			if (y < 0 || y >= maxCellsY)					return;

			foreach (CellController cc in bandController.Cells) {
				if (cc.CellDef.GridY == y && cc.CellDef.SpanY == 1)
					throw new Exception("Cannot delete this row");
			}
			foreach (CellController cc in bandController.Cells) {
				if (cc.CellDef.GridY > y)		cc.CellDef.GridY--;
				else if (cc.CellDef.GridY + cc.CellDef.SpanY > y)
					cc.CellDef.SpanY--;
			}
			nut.SetDirty();
			bandController.Pack();			
		}
		/// <summary>
		/// px is a pixel position. The new column index is the first grid index whose right edge
		/// GetGridX(i) lies beyond px; if none does within maxCellsX, nothing happens. Cells right
		/// of that index shift one column right. A cell crossing it widens its span only if its own
		/// Width, measured from its left edge, reaches px. Every band in XMenInclusive is adjusted
		/// and repacked.
		/// </summary>
		public void AddColumn(int px) {
			if (bandController == null)					return;
			int x = -1;
			for (int i = 0; i < maxCellsX; i++) {
				if (bandController.GetGridX(i) > px) {
					x = i;
					break;
				}
			}
			if (x < 0)								return;

			BandController[] bcs = bandController.XMenInclusive; // All bands and subbands
			foreach (BandController bc in bcs) {
				foreach (CellController cc in bc.Cells) {
					if (cc.CellDef.GridX > x)		cc.CellDef.GridX++;
					else if (cc.CellDef.GridX + cc.CellDef.SpanX > x &&
						(bandController.GetGridX(cc.CellDef.GridX - 1) + cc.CellDef.Width >= px))
						cc.CellDef.SpanX++;
				}
				bc.Pack();
			}
			nut.SetDirty();
		}
		/// <summary>
		/// Row version of AddColumn for this band only. A crossing cell's height is taken as its
		/// font height times MinLines. For example, a 15-pixel font with 2 lines gives 30 pixels,
		/// and the cell gains a row only if its top edge plus that reaches py.
		/// </summary>
		public void AddRow(int py) {
			if (bandController == null)					return;
			int y = -1;
			for (int i = 0; i < maxCellsY; i++) {
				if (bandController.GetGridY(i) > py) {
					y = i;
					break;
				}
			}
			if (y < 0)								return;
			foreach (CellController cc in bandController.Cells) {
				if (cc.CellDef.GridY > y)			cc.CellDef.GridY++;
				else if (cc.CellDef.GridY + cc.CellDef.SpanY > y &&
					(bandController.GetGridY(cc.CellDef.GridY - 1) + cc.Font.Height * cc.CellDef.MinLines >= py))
					cc.CellDef.SpanY++;
			}
			nut.SetDirty();
			bandController.Pack();
		}
		/// <summary>
		/// A cell counts as selected when any part of its span overlaps the selection rectangle.
		/// The list is empty when no band is attached.
		/// </summary>
		public List<CellController> GetSelectedControls() {
			List<CellController> ctls = new List<CellController>();
			if (bandController == null)					return ctls;
			foreach (CellController cc in bandController.Cells) {
				if (cellIsSelected(cc))
					ctls.Add(cc);
			}
			return ctls;
		}
		/// <summary>
		/// The span grows one column at a time while the next column is within SelX2 and free over
		/// the cell's rows, then one row at a time downward. For example, a cell at column 1 with
		/// SpanX 1 and SelX2 3 grows to SpanX 3 if columns 2 and 3 are empty.
		/// </summary>
		public void ExpandCell(CellController cc) {
			if (bandController == null)							return;
			while (cc.CellDef.GridX + cc.CellDef.SpanX <= this.SelX2 &&
				!bandController.CellIsOccupied(cc.CellDef.GridX + cc.CellDef.SpanX, cc.CellDef.GridY, 1, cc.CellDef.SpanY))
				cc.CellDef.SpanX++;
			while (cc.CellDef.GridY + cc.CellDef.SpanY <= this.SelY2 &&
				!bandController.CellIsOccupied(cc.CellDef.GridX, cc.CellDef.GridY + cc.CellDef.SpanY, cc.CellDef.SpanX, 1))
				cc.CellDef.SpanY++;
			nut.SetDirty();
		}			
		/// <summary>
		/// With an empty selection, this creates a static text cell covering the selection. With
		/// exactly one selected cell, it opens the editor for that cell's type. colNames is used
		/// only by the CellData branch. openedPopup is set true only for nested cells, whose popup
		/// stays open after return.
		/// </summary>
		public void CellCommand_Open(string[] colNames, out bool openedPopup) {
			List<CellController> ctls = GetSelectedControls();
			openedPopup = false;
			
			// New cell:
			if (ctls.Count == 0) {
				string s = "";
				if (!InputBox.Execute(FindForm(), "Text", "Enter text", ref s, 0, 32767))
					return;
				CellStaticText cst = new CellStaticText();
				cst.Text = s;
				cst.GridX = SelX1; 
				cst.GridY = SelY1;
				cst.SpanX = SelX2 - SelX1 + 1; 
				cst.SpanY = SelY2 - SelY1 + 1;
				Graphics g = CreateGraphics();
				// The text is measured with a 400-pixel layout width and 12 pixels of padding are
				// added. The result is snapped to the grid.
				cst.Width = (int) g.MeasureString(s, this.Font, 400).Width + 12;
				cst.Width = BandController.SnapX(cst.Width); // Snap to the grid
				g.Dispose();
				AddCell(cst, true, false);
				nut.SetDirty();
				Pack();
				return;
			}

			// Existing cell:
			if (ctls.Count != 1) {
				hintSink.HelpProvider_ShowHint("There is more than one control selected.", null);
				return;
			}

			CellController cc = ctls[0];

			if (cc.CellDef is CellStaticText) {
				string s = cc.DesignControl.Text;
				if (!InputBox.Execute(FindForm(), "Text", "Enter text", ref s, 0, 32767))
					return;
				cc.DesignControl.Text = s;
				((CellStaticText) cc.CellDef).Text = s;
				nut.SetDirty();
				// Very narrow controls are widened to the grid-snapped 50 pixels, and the
				// definition takes the same width so the text measurement below uses it.
				if (cc.DesignControl.Width < 20) {
					cc.DesignControl.Width = BandController.SnapX(50);
					cc.CellDef.Width = cc.DesignControl.Width;
				}
				// The measured height is divided by the font height to get a line count. For
				// example, 45 / 15 gives 3 lines, and anything under one line's height still gives
				// 1.
				int nlines = CellController.MeasureTextHeight(s, cc.CellDef.Width, cc.Font, true);
				int fontHeight = cc.Font.Height;
				cc.CellDef.MinLines = Math.Max(1, nlines / fontHeight);
				cc.SetupControl();
				return;
			}

			if (cc.CellDef is CellPrompt) {
				MessageForm.ShowOK(FindForm(), "You can delete prompts, then re-insert them by pressing Insert; but you cannot edit an automatic prompt.");
				return;
			}

			if (cc.CellDef is CellParam) {
				List<string> paramNames = new List<string>(paramShed.GetNames());
				using (SelectForm sf = new SelectForm()) {
					// The dialog returns null on cancel, and then the parameter name is left
					// unchanged.
					string b4 = sf.ShowDialog(FindForm(), "Select Parameter", "Parameters", paramNames);
					if (b4 != null) {
						CellParam cp = (CellParam) cc.CellDef;
						cp.ParamName = b4;
						cc.DesignControl.Text = cp.ToString();
						nut.SetDirty();
					}
				}
				return;
			}

			if (cc.CellDef is CellData) {
				CellData cd = (CellData) cc.CellDef;
				using (CellDataForm cdf = new CellDataForm()) {
					// The nut is dirtied only when the dialog reports a change, but the control's
					// text is refreshed either way.
					if (cdf.ShowDialog(FindForm(), cd, colNames, nutGroup))
						nut.SetDirty();
				}
				cc.DesignControl.Text = cd.ToString();
				return;
			}

			if (cc.CellDef is CellNest) {
				CellCommand_HyperlinkProperties();
				openedPopup = true;
				return;
			}

			if (cc.CellDef is CellStaticImage) {
				CellStaticImage csi = (CellStaticImage) cc.CellDef;
				string path = ImageEditor.AskUserForImageFile();
				if (path == null)		return;
				// Files over 1,000,000 bytes are refused. Files over 25,000 bytes need
				// confirmation, and a result of 1 from the yes/no prompt cancels.
				long filesize = new FileInfo(path).Length;
				if (filesize > 1000000) {
					MessageForm.ShowOK(FindForm(), "The image file is too large. (1 MB limit)");
					return;
				}
				if (filesize > 25000 && MessageForm.ShowYESNO(
					"The image file is " + filesize + " bytes. Continue?") == 1)
					return;

				try {
					csi.Image = System.Drawing.Image.FromFile(path);
					csi.Width = csi.Image.Width;
					int fontHeight = cc.Font.Height;
					// MinLines is rounded up to cover the image. For example, a 100-pixel image
					// with a 15-pixel font gives 100/15+1 = 7 lines.
					csi.MinLines = csi.Image.Height / fontHeight + 1;
					nut.SetDirty();
					// Adjust the picture box too. To be safe. 
					PictureBox dc = (PictureBox) cc.DesignControl;
					dc.Image = csi.Image;
					dc.Width = csi.Width;
					dc.Height = csi.Image.Height;
				}
				catch (Exception ex) {
					MessageForm.ShowOK(FindForm(), "Could not load image", null, ex);
				}
			}	// Static image
		}
		/// <summary>
		/// Needs an empty selection. Data cells are placed from the selection's top-left corner,
		/// one per column when labels go above and one per row otherwise. Each data cell gets an
		/// optional prompt cell, placed in this panel or in panelForPrompts. The nut is marked
		/// dirty on every exit path after the try block, including cancel.
		/// </summary>
		public void CellCommand_InsertDataCells(string[] colNames, bool labelsAboveDefault, BandEditPanel panelForPrompts, out bool openedPopup) {
			List<CellController> ctls = GetSelectedControls();
			openedPopup = false;
			try {
				if (ctls.Count > 0) {
					MessageForm.ShowOK(FindForm(), "The selection is not empty; can't insert here.");
					return;
				}
				using (InsertDataCellForm idc = new InsertDataCellForm()) {
					if (! idc.ShowDialog(FindForm(), colNames, labelsAboveDefault))				return;	// User cancelled
					if (idc.DataToInsert != null) {
						int gridX = this.SelX1;
						int gridY = this.SelY1;
						int promptGapX = 0;
						int promptGapY = 0;
						if (idc.DoInsertPrompts) {
							// A separate prompt panel is used only when labels go above data cells
							// that are also inserted; otherwise prompts stay in this panel.
							if (panelForPrompts == null || ! idc.LabelsAbove || ! idc.DoInsertData)		panelForPrompts = this;
							if (idc.DoInsertData) {
								// With data present, each prompt sits one row above or one column
								// left of its data cell. Without data, the prompt takes the data
								// cell's own position.
								if (idc.LabelsAbove)				promptGapY = -1;
								else								promptGapX = -1;
							}
							// Prompts in the other panel are pinned to row 2 there. For example,
							// SelY1 5 gives a gap of -3, and 5 + (-3) = 2.
							if (panelForPrompts != this)			promptGapY = 2 - gridY;
						}
						// If the user turned off inserting prompts, do not insert prompts
						if (! idc.DoInsertPrompts)		panelForPrompts = null;
						foreach (CellData cd in idc.DataToInsert) {
							// Main cell
							if (idc.DoInsertData) {
								cd.GridX = gridX;		cd.GridY = gridY;
								AddCell(cd, true, false);
							}
							// Prompt
							if (panelForPrompts != null && !panelForPrompts.bandController.CellIsOccupied(gridX + promptGapX, gridY + promptGapY)) {
								CellPrompt cp = new CellPrompt();
								cp.GridX = gridX + promptGapX;		cp.GridY = gridY + promptGapY;
								cp.Col = cd.Col;
								panelForPrompts.AddCell(cp, true, false);
							}
							// After each cell, the position advances to the next free column along
							// SelY1, or the next free row down column SelX1. It stops at the grid
							// limit.
							if (idc.LabelsAbove) {
								// New column, search forward for a free vacancy
								while (++gridX < maxCellsX && bandController.CellIsOccupied(gridX, this.SelY1));
							} else {
								// Vertical, new row, search forward for a free vacancy but of course the starting location has been freed up
								while (++gridY < maxCellsY && bandController.CellIsOccupied(this.SelX1, gridY));
							}
						} //foreach CellData
						Pack();
						if (panelForPrompts != null && panelForPrompts != this)
							panelForPrompts.Pack();
					}	//not cancelled
				}	//using
			}	
			catch (Exception ex) {
				MessageForm.ShowOK(ex.Message);
			}
			nut.SetDirty();
		}
		/// <summary>
		/// Needs an empty selection. Static text is not placed directly; it goes through
		/// CellCommand_Open's new-cell branch, which builds its own cell from user input. Other
		/// cells fill the selection and are then opened so the user can set them up.
		/// </summary>
		public void CellCommand_Insert(CellBase toInsert, out bool openedPopup) {
			List<CellController> ctls = GetSelectedControls();
			openedPopup = false;
			if (ctls.Count > 0) {
				MessageForm.ShowOK(FindForm(), "The selection is not empty; can't insert here.");
				return;
			}
			if (toInsert is CellStaticText) {		// User can edit the StaticText with the popup
				CellCommand_Open(null, out openedPopup);
				return;
			}
			toInsert.GridX = SelX1; 
			toInsert.GridY = SelY1;
			toInsert.SpanX = SelX2 - SelX1 + 1; 
			toInsert.SpanY = SelY2 - SelY1 + 1;
			AddCell(toInsert, true, true);
			CellCommand_Open(null, out openedPopup);
			Pack();
			nut.SetDirty();
		}
		/// <summary>
		/// Only the first selected cell whose hyperlink target has no FullName triggers the
		/// question. Answering 0 proceeds with deleting every selected cell, and any other answer
		/// deletes nothing.
		/// </summary>
		public void CellCommand_Delete() {
			List<CellController> ctls = GetSelectedControls();
			foreach (CellController cc in ctls) {
				if (cc.CellDef.Hyperlink != null && cc.CellDef.Hyperlink.Target != null && cc.CellDef.Hyperlink.Target.FullName == null) {
					if (MessageForm.ShowYESNO("Delete nested objects?") == 0)		break;
					return;
				}
			}
			foreach (CellController cc in ctls) {
				RemoveCell(cc);
			}
			Pack();
			nut.SetDirty();
		}		
		/// <summary>
		/// Needs exactly one selected cell. The popup is positioned at the panel's top-left corner
		/// in screen coordinates and is restricted to the listed nut types.
		/// </summary>
		public void CellCommand_HyperlinkProperties() {
			List<CellController> ctls = GetSelectedControls();
			if (ctls.Count != 1) {
				MessageForm.ShowOK(FindForm(), "Only one hyperlink can be edited at a time.");
				return;
			}
			CellController cc = ctls[0];
			nut.SetDirty();
			HyperlinkPopup popup = new HyperlinkPopup();
			popup.BeginSetup(this, this.PointToScreen(Point.Empty));
			popup.Init(this.FindForm() as NutFormBase, nutGroup, cc, nut, 
				new NutType[] { NutType.Any, NutType.Outsource, NutType.List, NutType.Slate, NutType.Report, NutType.LabelPrint, NutType.BulkOp, NutType.UserDef },
				windowManager, nutCreatedHandler);
			popup.EndSetup();
			nut.SetDirty();
		}
		public void CellCommand_Wider() {
			List<CellController> ctls = GetSelectedControls();
			foreach (CellController cc in ctls) {
				// The controller adjusts the width by a delta of 20. CellCommand_Narrower passes
				// -20.
				bandController.SetCellWidth(cc, 20);
			}
			Pack();
			nut.SetDirty();
		}
		public void CellCommand_Narrower() {
			List<CellController> ctls = GetSelectedControls();
			foreach (CellController cc in ctls) {
				bandController.SetCellWidth(cc, -20);
			}
			Pack();
			nut.SetDirty();
		}
		public void CellCommand_Taller() {
			List<CellController> ctls = GetSelectedControls();
			foreach (CellController cc in ctls) {
				cc.CellDef.MinLines++;
				cc.SetupControl();
			}
			Pack();
			nut.SetDirty();
		}
		/// <summary>
		/// MinLines never goes below 1, so a one-line cell stays one line.
		/// </summary>
		public void CellCommand_Shorter() {
			List<CellController> ctls = GetSelectedControls();
			foreach (CellController cc in ctls) {
				cc.CellDef.MinLines--;
				if (cc.CellDef.MinLines <= 0)
					cc.CellDef.MinLines = 1;
				cc.SetupControl();
			}
			Pack();
			nut.SetDirty();
		}
		/// <summary>
		/// Each selected cell grows into free squares up to the selection's right and bottom edges.
		/// </summary>
		public void CellCommand_Merge() {
			List<CellController> ctls = GetSelectedControls();
			foreach (CellController cc in ctls) {
				ExpandCell(cc);
			}
			Pack();
			nut.SetDirty();
		}
		/// <summary>
		/// Each selected cell loses one column and one row of span where it has more than one. The
		/// selection also shrinks by one from its right and bottom edges, but never below a single
		/// cell.
		/// </summary>
		public void CellCommand_Split() {
			List<CellController> ctls = GetSelectedControls();
			foreach (CellController cc in ctls) {
				if (cc.CellDef.SpanX > 1)		cc.CellDef.SpanX--;
				if (cc.CellDef.SpanY > 1)		cc.CellDef.SpanY--;
			}
			if (SelX2 > SelX1) {
				SelX2--;
			}
			if (SelY2 > SelY1) {
				SelY2--;
			}
			Pack();
			nut.SetDirty();
		}
		public void CellCommand_Alignment(System.Drawing.ContentAlignment align) {
			List<CellController> ctls = GetSelectedControls();
			foreach (CellController cc in ctls) {
				cc.CellDef.Alignment = align;
				cc.SetupControl();
			}
			nut.SetDirty();
			Pack();
		}
		/// <summary>
		/// The dialog starts from the first selected cell's font, or the panel font when it has
		/// none. The choice is applied to every selected cell. Nothing happens with an empty
		/// selection.
		/// </summary>
		public void CellCommand_Font() {
			List<CellController> ctls = GetSelectedControls();
			if (ctls.Count == 0)			return;
			using (FontDialog fd = new FontDialog()) {
				CellController cc1 = ctls[0];
				if (cc1.CellDef.Font != null)	fd.Font = cc1.CellDef.Font;
				else							fd.Font = this.Font;
				fd.Color = cc1.CellDef.FontColor;
				fd.ShowColor = true;
				DialogResult dr = fd.ShowDialog(this);
				Focus();	// Keeps the arrow keys working after the dialog closes.
				if (dr != DialogResult.OK)			return;
				foreach (CellController cc in ctls) {
					cc.CellDef.Font = fd.Font;
					cc.CellDef.FontColor = fd.Color;
					cc.SetupControl();
				}
				nut.SetDirty();
				Pack(true);
			}
		}
		/// <summary>
		/// StyleForm returns a style template, or null on cancel, plus an enclose flag. Empty
		/// squares in the selection are first filled with blank 20-pixel text cells so they take
		/// the style too. A negative inset on the template leaves that side untouched. With enclose
		/// set, a side is styled only on cells at that edge of the selection.
		/// </summary>
		public void CellCommand_Borders() {
			List<CellController> ctls = GetSelectedControls();
			CellBase b1 = null;
			if (ctls.Count > 0) {
				b1 = ctls[0].CellDef;
			}
			bool enclose;
			CellBase b3;
			using (StyleForm sf = new StyleForm()) {
				b3 = sf.ShowDialog(FindForm(), b1, out enclose);
			}
			if (b3 == null)						return;				// User cancelled
			Focus();
			// Fill the empty squares of the selection so each of them gets the style.
			for (int x = SelX1; x <= SelX2; x++) {
				for (int y = SelY1; y <= SelY2; y++) {
					if (! bandController.CellIsOccupied(x, y)) {
						CellStaticText cst = new CellStaticText();
						cst.Text = "";
						cst.Width = 20;
						cst.GridX = x;	cst.GridY = y;
						AddCell(cst, true, false);
					}
				}
			}
			
			// Queried again so the filler cells just added are included.
			ctls = GetSelectedControls();
			foreach (CellController cc in ctls) {
				if (b3.FillColor != System.Drawing.Color.Empty)
					cc.CellDef.FillColor = b3.FillColor;
				if (b3.TopInset >= 0) {
					if (!enclose || cc.CellDef.GridY == SelY1) {
						bool top = (cc.CellDef.GridY == SelY1);
						// Top and left sides use the template colour only on the selection's first
						// row or column. Other cells get a transparent colour with the same inset,
						// which can only happen when enclose is off.
						cc.CellDef.TopColor = top ? b3.TopColor : System.Drawing.Color.Transparent;
						cc.CellDef.TopInset = b3.TopInset;
					}
				}
				if (b3.RightInset >= 0) {
					if (! enclose || cc.CellDef.GridX + cc.CellDef.SpanX == SelX2 + 1) {
						cc.CellDef.RightColor = b3.RightColor;
						cc.CellDef.RightInset = b3.RightInset;
					}
				}
				if (b3.BottomInset >= 0) {
					if (! enclose || cc.CellDef.GridY + cc.CellDef.SpanY == SelY2 + 1) {
						cc.CellDef.BottomColor = b3.BottomColor;
						cc.CellDef.BottomInset = b3.BottomInset;
					}				
				}
				if (b3.LeftInset >= 0) {
					if (! enclose || cc.CellDef.GridX == SelX1) {
						bool left = (cc.CellDef.GridX == SelX1);
						cc.CellDef.LeftColor = left ? b3.LeftColor : System.Drawing.Color.Transparent;
						cc.CellDef.LeftInset = b3.LeftInset;
					}
				}
				cc.SetEffectiveInsets(true);
			}
			Pack(true);
			nut.SetDirty();
		}
		/// <summary>
		/// A null Font lets the cell fall back to the default font, and the colour resets to black.
		/// </summary>
		public void CellCommand_ClearFont() {
			List<CellController> ctls = GetSelectedControls();
			foreach (CellController cc in ctls) {
				cc.CellDef.Font = null;
				cc.CellDef.FontColor = Color.Black;
				cc.SetupControl();
			}
			nut.SetDirty();
			Pack(true);
		}
		/// <summary>
		/// Colours go back to Empty, which OnPaint treats as no border and panel background fill,
		/// and insets go back to CellBase.DEFAULTINSET.
		/// </summary>
		public void CellCommand_ClearBorders() {
			List<CellController> ctls = GetSelectedControls();
			foreach (CellController cc in ctls) {
				cc.CellDef.FillColor = cc.CellDef.TopColor = cc.CellDef.RightColor = cc.CellDef.BottomColor = cc.CellDef.LeftColor = System.Drawing.Color.Empty;
				cc.CellDef.TopInset = cc.CellDef.RightInset = cc.CellDef.BottomInset = cc.CellDef.LeftInset = CellBase.DEFAULTINSET;
				cc.SetEffectiveInsets(true);
			}
			nut.SetDirty();
			Pack(true);
		}
		/// <summary>
		/// Each selected cell is added with the selection's top-left corner as origin. Paste passes
		/// its own selection corner to GetAll to place the cells.
		/// </summary>
		public void CellCommand_Copy() {
			AxCellClipCollection coll = new AxCellClipCollection();
			foreach (CellController cc in GetSelectedControls()) {
				coll.Add(cc.CellDef, this.SelX1, this.SelY1);
			}
			Clipboard.SetDataObject(new DataObject(coll), false);
		}
		/// <summary>
		/// Every pasted cell is checked for overlap before any is added, so a paste is applied
		/// entirely or not at all.
		/// </summary>
		public void CellCommand_Paste() {
			IDataObject idobj = Clipboard.GetDataObject();
			if (! idobj.GetDataPresent(typeof(AxCellClipCollection))) 	return;
			AxCellClipCollection coll = (AxCellClipCollection) idobj.GetData(typeof(AxCellClipCollection));
			CellBase[] celldefs = coll.GetAll(SelX1, SelY1);
			// Don't paste onto occupied cells.
			foreach (CellBase cb in celldefs) {
				if (bandController.CellIsOccupied(cb.GridX, cb.GridY, cb.SpanX, cb.SpanY)) {
					MessageForm.ShowOK(FindForm(), "Cannot paste because it would overwrite occupied cells.");
					return;
				}
			}
			// Paste
			foreach (CellBase cb in celldefs) {
				AddCell(cb, true, false);
			}
			Pack(true);
			nut.SetDirty();
		}
		/// <summary>
		/// Every selected cell that has a hyperlink opens its target window.
		/// </summary>
		public void CellComment_OpenLinkedNut() {	// To open the new window in the usual way
			List<CellController> ctls = GetSelectedControls();
			foreach (CellController cc in ctls) {
				Hyperlink hy = cc.CellDef.Hyperlink;
				if (hy != null) {
					openHyperlink(hy);
				}
			}
		}

		/// <summary>
		/// The dialog starts from the first selected cell's MinLines and MaxLines. The result is
		/// applied to every selected cell.
		/// </summary>
		public void CellCommand_Grow() {
			List<CellController> ctls = GetSelectedControls();
			if (ctls.Count == 0)			return;
			CellController cc = ctls[0];
			int minMaxLines1 = cc.CellDef.MinLines;
			int minMaxLines2 = cc.CellDef.MaxLines;
			using (CellGrowForm cgf = new CellGrowForm()) {
				if (! cgf.ShowDialog(FindForm(), ref minMaxLines1, ref minMaxLines2))
					return;
			}
			foreach (CellController cc2 in ctls) {
				cc2.CellDef.MinLines = minMaxLines1;
				cc2.CellDef.MaxLines = minMaxLines2;
				cc2.SetupControl();
			}
			Pack();
			nut.SetDirty();
		}

		// = = = =
		private void childControl_MouseDown(object sender, MouseEventArgs e) {
            // Capturing the mouse sends the following move and up events to the panel, not the
            // child control.
            Capture = true;
			mouseCanOp = ' ';	// a click on a cell's control is no margin operation, whatever the last move over the panel offered
			// The child's coordinates are offset by its Left and Top so OnMouseDown sees panel
			// coordinates.
			OnMouseDown(new MouseEventArgs(e.Button, e.Clicks, e.X + ((Control) sender).Left, e.Y + ((Control) sender).Top, e.Delta));
		}
		/// <summary>
		/// Painting order matters: first the margin strips, grid lines and unused markers, then
		/// each cell's fill and borders, then the committed selection, then the drag preview. The
		/// child controls, being separate windows, appear over the cell areas.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) {
			if (bandController == null)		return;

			Pen pen1 = new Pen(Brushes.Aqua, 1);
			pen1.DashStyle = DashStyle.Dot;
			Brush red = Brushes.Red;
			
			e.Graphics.FillRectangle(Brushes.Wheat, 0, 0, this.Width, 8);
			e.Graphics.FillRectangle(Brushes.Wheat, 0, 0, 8, this.Height);

			for (int i = 0; i < maxCellsX; i++) {
				// GetGridX(i - 1) is the left edge of column i. The loop stops at the first line
				// beyond the panel width.
				int x = bandController.GetGridX(i - 1);
				if (x > this.Width)		break;
				e.Graphics.DrawLine(pen1, x, 8, x, this.Height);
				// Columns the controller reports as unused get a red "x" in the top margin,
				// matching the spots where OnMouseMove offers a delete.
				if (!bandController.GetUsedFlagX(i))
					e.Graphics.DrawString("x", xFont, red, x, -4);
			}
			for (int i = 0; i < maxCellsY; i++ ) {
				int y = bandController.GetGridY(i - 1);
				if (y > this.Height)	break;
				e.Graphics.DrawLine(pen1, 8, y, this.Width, y);
				if (!bandController.GetUsedFlagY(i))
					e.Graphics.DrawString("x", xFont, red, 0, y);
			}

			// Draw colored areas for each cell
			foreach (CellController cc in bandController.Cells) {
				// A cell spans from its first column's left edge to its last column's right edge.
				// For example, GridX 2 SpanX 2 runs from GetGridX(1) to GetGridX(3).
				int x = bandController.GetGridX(cc.CellDef.GridX - 1),
					y = bandController.GetGridY(cc.CellDef.GridY - 1),
					finishx = bandController.GetGridX(cc.CellDef.GridX + cc.CellDef.SpanX - 1),
					finishy = bandController.GetGridY(cc.CellDef.GridY + cc.CellDef.SpanY - 1);

				// Each brush is created per colour and disposed right after use.
				Brush b1 = new SolidBrush(cc.CellDef.FillColor == Color.Empty ? BackColor : cc.CellDef.FillColor);
				e.Graphics.FillRectangle(b1, x, y, finishx - x, finishy - y);
				b1.Dispose();

				if (cc.CellDef.TopColor != Color.Empty) {
					b1 = new SolidBrush(cc.CellDef.TopColor);
					e.Graphics.FillRectangle(b1, x, y, finishx - x, cc.CellDef.TopInset);
					b1.Dispose();
				}
				if (cc.CellDef.BottomColor != Color.Empty) {
					b1 = new SolidBrush(cc.CellDef.BottomColor);
					e.Graphics.FillRectangle(b1, x, finishy - cc.CellDef.BottomInset, finishx - x, cc.CellDef.BottomInset);
					b1.Dispose();
				}
				if (cc.CellDef.LeftColor != Color.Empty) {
					b1 = new SolidBrush(cc.CellDef.LeftColor);
					e.Graphics.FillRectangle(b1, x, y, cc.CellDef.LeftInset, finishy - y);
					b1.Dispose();
				}
				if (cc.CellDef.RightColor != Color.Empty) {
					b1 = new SolidBrush(cc.CellDef.RightColor);
					e.Graphics.FillRectangle(b1, finishx - cc.CellDef.RightInset, y, cc.CellDef.RightInset, finishy - y);
					b1.Dispose();
				}
				
			}

			// Draw the highlight on the selection. First the old selection.
			if (mouseOp != 'S' && this.SelX1 >= 0 && this.SelX1 < maxCellsX && this.SelX2 >= this.SelX1 && SelX2 < maxCellsX && 
				this.SelY1 >= 0 && this.SelY1 < maxCellsY && this.SelY2 >= SelY1 && SelY2 < maxCellsY) {
				// This is skipped during a drag-select, where the preview rectangle below takes
				// its place. It is yellow when the panel has focus and khaki otherwise.
				int le = bandController.GetGridX(this.SelX1 - 1),
					to = bandController.GetGridY(this.SelY1 - 1),
					ri = bandController.GetGridX(this.SelX2),
					bt = bandController.GetGridY(this.SelY2);
				e.Graphics.FillRectangle(this.Focused ? Brushes.Yellow : Brushes.Khaki, le, to, ri - le, bt - to);
			}
			// Now if we're moving controls, show where they wil be.
			if (this.targetX1 >= 0 && this.targetX1 < maxCellsX && this.targetX2 >= this.targetX1 && this.targetX2 < maxCellsX && 
				this.targetY1 >= 0 && this.targetY1 < maxCellsY && this.targetY2 >= targetY1 && this.targetY2 < maxCellsY) {
				int le = bandController.GetGridX(this.targetX1 - 1),
					to = bandController.GetGridY(this.targetY1 - 1),
					ri = bandController.GetGridX(this.targetX2),
					bt = bandController.GetGridY(this.targetY2);
				// Color for drag select, different color for drag move
				e.Graphics.FillRectangle(this.mouseOp == 'S' ? Brushes.Yellow : Brushes.Pink, le, to, ri - le, bt - to);
			}
		}
		/// <summary>
		/// Ignored while a drag is in progress. A right click selects the clicked cell only if it
		/// lies outside the current selection, so a right click inside keeps a multi-cell selection
		/// intact. A pending margin operation runs and ends the click. Otherwise a click inside the
		/// selection starts a move, and one outside starts a new selection.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e) {
			if (bandController == null)		return;
			this.Focus();
			if (this.mouseOp != ' ')		return;
			// Records the clicked cell as the drag origin; Shift+arrow keys later extend from the
			// same origin.
			bandController.PointToCell(e.X, e.Y, out this.selOriginX, out this.selOriginY);
			if (e.Button == System.Windows.Forms.MouseButtons.Right) {
				if (!this.cellIsSelected(selOriginX, selOriginY)) {
					SelX1 = SelX2 = selOriginX;
					SelY1 = SelY2 = selOriginY;
					Invalidate();
				}
				return;
			}
			if (mouseCanOp == 'x') {	// Delete column
				DeleteColumn(selOriginX);
				if (ColumnDeleted != null)		ColumnDeleted(this, selOriginX, e.X, e.Y);
				mouseCanOp = ' ';
				return;
			}
			if (mouseCanOp == 'y') {	// Delete row
				DeleteRow(selOriginY);
				if (RowDeleted != null)			RowDeleted(this, selOriginY, e.X, e.Y);
				mouseCanOp = ' ';
				return;
			}
			if (mouseCanOp == 'X') {	// Add column
				AddColumn(e.X);
				if (ColumnAdded != null)		ColumnAdded(this, 0, e.X, e.Y);
				mouseCanOp = ' ';
				return;
			}
			if (mouseCanOp == 'Y') {	// Add row
				AddRow(e.Y);
				if (RowAdded != null)			RowAdded(this, 0, e.X, e.Y);
				mouseCanOp = ' ';
				return;
			}
			// If the click is off the working area, return
			if (!bandController.CellExists(selOriginX, selOriginY))			return;
			if (cellIsSelected(selOriginX, selOriginY)) {
				// Clicking on a selected cell starts a drag.
				mouseOp = 'M';
			} else {
				mouseOp = 'S';
				SelX1 = SelX2 = selOriginX;
				SelY1 = SelY2 = selOriginY;
				// Invalidate now, because we just changed the selection, and therefore may want the old 
				// selection indicator to go away. Don't erase the background, because we are explicitly
				// painting the background of the new selection and don't want it 
				// completely erased before it's repainted (causes flashing).
				Invalidate(false);	
			}
			focusFlag = true;	// It gets inverted in the following procedure
			OnMouseMove(e);		// For consistent results whether user clicked or pressed W etc.
		}
		/// <summary>
		/// While idle, this only updates the hint and cursor. Within 8 pixels of the top or left
		/// edge it offers deleting an unused row or column, or else adding one. Elsewhere it offers
		/// a move over the selection and a select outside it. During a drag, it recomputes the
		/// preview rectangle only when the pointer enters a new cell.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e) {
			if (bandController == null)		return;
			int x, y;
			// Hotspot of the mouse pointer = tip of the up-arrow.
			bandController.PointToCell(e.X, e.Y, out x, out y);
			if (mouseOp == ' ') {
				mouseCanOp = ' ';
				bool marginal = (e.X < 8 || e.Y < 8);	// In the region where a click might cause insert and delete to happen
				if (marginal) {
					// Give the user a hint about what will happen if the mouse is clicked.
					if (x < 0 && y >= 0 && !bandController.GetUsedFlagY(y))
						mouseCanOp = 'y';
					else if (y < 0 && x >= 0 && !bandController.GetUsedFlagX(x))
						mouseCanOp = 'x';
					else if (e.X < 8)
						mouseCanOp = 'Y';
					else if (e.Y < 8)
						mouseCanOp = 'X';
				} else {
					if (cellIsSelected(x, y))
						mouseCanOp = 'M';	// Move
					else
						mouseCanOp = 'S';	// Select
				}
				if (mouseCanOp == 'M')
					Cursor = System.Windows.Forms.Cursors.SizeAll;
				else if (mouseCanOp == 'S')
					Cursor = System.Windows.Forms.Cursors.Default;
				else if (mouseCanOp == 'x' || mouseCanOp == 'y')
					Cursor = xCursor;
				else if (mouseCanOp == 'X')
					Cursor = System.Windows.Forms.Cursors.VSplit;
				else if (mouseCanOp == 'Y')
					Cursor = System.Windows.Forms.Cursors.HSplit;
			}
			// With no button held, any drag state is dropped, so a lost mouse-up cannot leave the
			// panel stuck mid-drag.
			if (e.Button == MouseButtons.None) {
				mouseOp = ' ';
			}
			if (mouseOp == ' ')				return;
			if (!bandController.CellExists(x, y))	return;
			if (x == lastX && y == lastY && !focusFlag)		return;
			lastX = x; lastY = y;
			focusFlag = false;
			makeVisible(x, y);
			// A move keeps the selection's size with its top-left corner at the pointer cell. For
			// example, a selection of columns 2..4 with the mouse at 6 gives a target of 6..8.
			if (mouseOp == 'M') {
				targetX1 = x;
				targetY1 = y;
				targetX2 = x + (this.SelX2 - this.SelX1);
				targetY2 = y + (this.SelY2 - this.SelY1);
			}
			if (mouseOp == 'S') {
				targetX1 = this.SelX1;
				targetY1 = this.SelY1;
				targetX2 = x;
				targetY2 = y;
				// A select spans from the anchor to the pointer, sorted so X1 <= X2 and Y1 <= Y2
				// even when dragging up or left.
				BandController.SortPoints(ref targetX1, ref targetY1, ref targetX2, ref targetY2);
			}
			Invalidate();
		}
        // the mouse button went up
		protected override void OnMouseUp(MouseEventArgs e) {
			if (bandController == null)
				return;

			// Handle the mouseOp and reset it
			bool okay = true;
			// If doMove finds a collision it changes nothing, and the selection stays where it
			// was.
			if (mouseOp == 'M') {
				okay = doMove();
			} else if (mouseOp == 'S') {
				if (okay) {
					SelX1 = targetX1;
					SelY1 = targetY1;
					SelX2 = targetX2;
					SelY2 = targetY2;
				}
			}
			// Resetting X2 and Y2 to -1 makes OnPaint's range check fail, which removes the
			// preview.
			targetX1 = 0;
			targetY1 = 0;
			targetX2 = -1;
			targetY2 = -1;

			// The committed selection is grown to cover whole cells before repainting.
			extendSelection();
			Invalidate();
			mouseOp = ' ';
		}
		protected override void OnGotFocus(EventArgs e) {
			// The next mouse move is processed even if the pointer has not changed cell. The
			// repaint switches the highlight between yellow and khaki.
			focusFlag = true;
			base.OnGotFocus (e);
			Invalidate();
		}
		protected override void OnLostFocus(EventArgs e) {
			Invalidate();
			base.OnLostFocus(e);
		}
		/// <summary>
		/// Arrow keys move the keyboard cursor, clamped to 0..XLineCount-1 or 0..YLineCount-1.
		/// Holding Shift extends the selection from the origin instead of collapsing it. Other keys
		/// go to the base handler.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
			if (bandController == null)			return false;
			switch(keyData) {
			case Keys.Left:		case Keys.Left | Keys.Shift:
				if (--lastX < 0)
					lastX = 0;
				keyboardSelection(keyData);
				return true;
			case Keys.Right:	case Keys.Right | Keys.Shift:
				if (++lastX >= bandController.XLineCount)
					lastX = bandController.XLineCount - 1;
				keyboardSelection(keyData);
				return true;
			case Keys.Up:		case Keys.Up | Keys.Shift:
				if (--lastY < 0)
					lastY = 0;
				keyboardSelection(keyData);
				return true;
			case Keys.Down:		case Keys.Down | Keys.Shift:
				if (++lastY >= bandController.YLineCount)
					lastY = bandController.YLineCount - 1;
				keyboardSelection(keyData);
				return true;
			}
			return base.ProcessCmdKey (ref msg, keyData);
		}
		// = = = = = = = = = =
		protected bool cellIsSelected(int x, int y) {
			// Inclusive test of one grid square against the selection rectangle.
			return x >= this.SelX1 && x <= this.SelX2 && y >= this.SelY1 && y <= this.SelY2;
		}
		/// <summary>
		/// Overlap test on the cell's whole span. For example, a cell at GridX 1 with SpanX 2
		/// covers 1..2, so a selection of 2..5 selects it because 3 &gt; 2 and 1 &lt;= 5.
		/// </summary>
		protected bool cellIsSelected(CellController cc) {
			return cc.CellDef.GridX + cc.CellDef.SpanX > this.SelX1 && cc.CellDef.GridX <= SelX2 && 
				cc.CellDef.GridY + cc.CellDef.SpanY > this.SelY1 && cc.CellDef.GridY <= SelY2;
		}
		// Actually move the selected cells to the new place.
		protected bool doMove() {
			// The slide is the offset from the selection's top-left corner to the target's. Only
			// cells whose top-left square lies in the selection move. Each square of a moved
			// footprint must be inside the current selection, which will be vacated, or
			// unoccupied; otherwise the move is rejected before anything changes.
			int slideX = targetX1 - this.SelX1;
			int slideY = targetY1 - this.SelY1;
			// Make sure cells are not colliding
			foreach (CellController c1 in bandController.Cells) {
				if (cellIsSelected(c1.CellDef.GridX, c1.CellDef.GridY)) {
					for (int i = c1.CellDef.GridX + slideX; i < c1.CellDef.GridX + c1.CellDef.SpanX + slideX; i++) {
						for (int j = c1.CellDef.GridY + slideY; j < c1.CellDef.GridY + c1.CellDef.SpanY + slideY; j++) {
							// See if the target area is free!
							if (!cellIsSelected(i, j) && bandController.CellIsOccupied(i, j))
								return false;
						}
					}
				}
			}
			// Move all cells and update the selection rect
			foreach (CellController cc in bandController.Cells) {
				if (cellIsSelected(cc.CellDef.GridX, cc.CellDef.GridY)) {
					cc.CellDef.GridX += slideX;
					cc.CellDef.GridY += slideY;
				}
			}
			this.SelX1 = targetX1;
			this.SelY1 = targetY1;
			this.SelX2 = targetX2;
			this.SelY2 = targetY2;
			bandController.Pack();
			nut.SetDirty();
			if (this.CellsMoved != null)
				CellsMoved(this, EventArgs.Empty);
			return true;
		}
		// Grow the selection until it fully covers every cell that it touches.
		protected void extendSelection() {
			// Action of one iteration of this loop may change some other hovering cell. 
			// Continue iterating as long as something changes.
			bool changes;
			// Each pass grows the selection by at most one square per side for each cell that
			// sticks out. Growing can pull in more cells, so passes repeat until nothing changes.
			// For example, a selection at column 2 touching a cell over columns 1..3 becomes 1..3
			// in one pass.
			do {
				changes = false;
				foreach (CellController cc in bandController.Cells) {
					if (cellIsSelected(cc)) {
						if (cc.CellDef.GridX + cc.CellDef.SpanX > this.SelX2 + 1) {
							SelX2++;
							changes = true;
						}
						if (cc.CellDef.GridY + cc.CellDef.SpanY > this.SelY2 + 1) {
							SelY2++;
							changes = true;
						}
						if (cc.CellDef.GridX < this.SelX1) {
							SelX1--;
							changes = true;
						}
						if (cc.CellDef.GridY < this.SelY1) {
							SelY1--;
							changes = true;
						}
					}
				}
			} while (changes);
		}
		
		protected void keyboardSelection(Keys keyData) {
			// Without Shift, the origin jumps to the cursor, so the selection collapses to a
			// single cell.
			if ((Keys.Shift & keyData) == 0) {
				selOriginX = lastX;
				selOriginY = lastY;
			}
			this.SelX1 = selOriginX; this.SelY1 = selOriginY;
			this.SelX2 = lastX; this.SelY2 = lastY;
			this.makeVisible(lastX, lastY);
			BandController.SortPoints(ref this.SelX1, ref this.SelY1, ref this.SelX2, ref this.SelY2);
			extendSelection();
			Invalidate(false);
		}
		// Tell listeners where the focused cell is, so they can scroll it into view
		protected void makeVisible(int gridX, int gridY) {
			// The listener receives the left and top pixel edges of the cell, which are the right
			// and bottom edges of the previous column and row.
			if (!bandController.CellExists(gridX, gridY))
				return;
			if (this.FocusRectChanged != null)
				FocusRectChanged(this, 0, bandController.GetGridX(gridX - 1), bandController.GetGridY(gridY - 1));
		}
		// = = = = = = = = = =
		private static Cursor createXCursor() {
			// Each string is one pixel row: 'r' becomes red and anything else transparent. The
			// 14x15 pattern is drawn at offset (9, 8) inside a fully transparent 32x32 bitmap,
			// which GetHicon turns into the cursor.
			string[] y = new string[14];
			y[0 ] = "-rr------------";
			y[1 ] = "rrrr-------rrr-";
			y[2 ] = "rrrrr-----rrrrr";
			y[3 ] = "-rrrrr--rrrrrr-";
			y[4 ] = "--rrrrrrrrrr---";
			y[5 ] = "---rrrrrrrr----";
			y[6 ] = "----rrrrr------";
			y[7 ] = "---rrrrrrr-----";
			y[8 ] = "--rrrrrrrr-----";
			y[9 ] = "-rrrrrrrrrr----";
			y[10] = "rrrrr--rrrrr---";
			y[11] = "rrrr----rrrrr--";
			y[12] = "rrr------rrrr--";
			y[13] = "-r--------rr---";
			Bitmap idc = new Bitmap(32, 32);
			for (int j = 0; j < 32; j++) {
				for (int i = 0; i < 32; i++) {
					idc.SetPixel(i, j, Color.Transparent);
				}
			}
			for (int j = 0; j < 14; j++) {
				for (int i = 0; i < 15; i++) {
					Color c = (y[j][i] == 'r') ? Color.Red : Color.Transparent;
					idc.SetPixel(i + 9, j + 8, c);
				}
			}
			Cursor cur = new Cursor(idc.GetHicon());
			return cur;
		}

		private void openHyperlink(Hyperlink hy) {
			try {
				// The target is resolved against the current group and nut; if nothing resolves,
				// no window opens. Nested targets are opened with this form as owner, and others
				// with none.
				NutBase nb = hy.Target.Resolve(nutGroup, nut);
				if (nb == null)		return;
				windowManager.OpenNutWindow(nb, hy.Target.IsNested ? this.FindForm() : null, NutEditingContext.DesignFirst, null, hy);
			} catch {
				// Exceptions are reported to user in the OpenNutWindow method, so this is safe to leave out ex handling
			}
		}
	}
}
