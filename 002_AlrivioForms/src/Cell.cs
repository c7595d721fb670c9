/*
 * Measures, paints and, where needed, hosts a live control for one cell of a band, with a subclass
 * chosen by the kind of cell definition. CreateForSlateOrReport maps a definition to a controller;
 * a nest whose hyperlink targets a user-defined nut gets a controller type loaded by reflection
 * from that nut's code. The band calls Measure for a height and then Paint, which draws fill and
 * borders, shifts the data rectangle for alignment and scrolling, and hands off to paintNestedData
 * or the subclass's paintContents. InitData prepares any data-backed editor and ShowControl places
 * it on a parent. The *InsetEff fields stay zero until SetEffectiveInsets runs, and both measuring
 * and painting read them.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Alrivio.Data;
using Alrivio.Util;
using DevExpress.XtraEditors;

namespace Alrivio.Forms {

	public abstract class CellController {

		public CellBase CellDef;

		public Control DesignControl;
		/// <summary>
		/// Effective insets from SetEffectiveInsets: the definition's insets, raised to at least 1
		/// in band edit mode.
		/// </summary>
		public int LeftInsetEff;
		public int TopInsetEff;
		public int RightInsetEff;
		public int BottomInsetEff;
		protected BandController owner;
		/// <summary>
		/// Cached once in the constructor, so a later change to the cell's or band's font does not
		/// alter measured heights.
		/// </summary>
		protected int fontHeight;
		protected bool isForPrint;
		/// <summary>
		/// Assigned by the factory; Paint dereferences it whenever on-screen content overflows
		/// MaxLines.
		/// </summary>
		public INestedScrollBarProvider NestedScrollBarProvider;
		
		public const int DYNAMICSCROLLBARWIDTH = 16;
		/// <summary>
		/// Fast screen measuring cuts text to this many characters.
		/// </summary>
		public const int MAXDISPLAYCHARS = 750;
		
		protected abstract void paintContents(Graphics g, Rectangle cellRect, Rectangle dataRect,
			Rectangle visibleRect, DataRow row);
		/// <summary>
		/// Builds the controller for a definition. For a nest with a hyperlink to a UserDefNut, the
		/// nut's code is compiled or looked up, the named class found, and its (BandController,
		/// CellBase, bool isForPrint, bool bandEditMode) constructor invoked.
		/// </summary>
		public static CellController CreateForSlateOrReport(BandController bc, CellBase celldef, bool isForPrint, INestedScrollBarProvider nsbp, bool bandEditMode, NutGroup nutGroup) {
				
			CellController cc = null;
			if (celldef is CellData) {
				cc = new DataCellController(bc, celldef, isForPrint, bandEditMode);
			} else if (celldef is CellNest) {
				
				if (celldef.Hyperlink != null) {
					NutBase target = celldef.Hyperlink.Target.Resolve(nutGroup, null);
					if (target is UserDefNut) {
						UserDefNut un = (UserDefNut)target;
						CodeNut codeNut = (CodeNut)un.Code.Resolve(nutGroup, un);
						CodeController cc2 = new CodeController(codeNut, nutGroup.MainPond);
						Type t = cc2.FindType(un.CellControllerClassName);
						System.Reflection.ConstructorInfo ci = t.GetConstructor(new Type[] {typeof(BandController), typeof(CellBase), typeof(bool), typeof(bool)});
						cc = (CellController)ci.Invoke(new object[] {bc, celldef, isForPrint, bandEditMode});
					}
				}
			
				// Nests with no hyperlink, or whose target is not a UserDefNut, fall back to the
				// list controller.
				if (cc == null) {
					cc = new TopListCellController(bc, celldef, isForPrint, bandEditMode);
				}
			} else if (celldef is CellStaticText) {
				cc = new StaticTextCellController(bc, celldef, isForPrint, bandEditMode);
			} else if (celldef is CellParam) {
				cc = new ParamCellController(bc, celldef, isForPrint, bandEditMode);
			} else if (celldef is CellStaticImage) {
				cc = new StaticImageCellController(bc, celldef, isForPrint, bandEditMode);
			}
			// Any other CellBase subtype is rejected here.
			if (cc == null) {
				throw new Exception("Bad CellBase type");
			}
			
			cc.NestedScrollBarProvider = nsbp;
			
			return cc;
		}
			
		public CellController(BandController bc, CellBase def, bool isForPrint) {
			owner = bc;
			CellDef = def;
			this.isForPrint = isForPrint;
			// Font reads CellDef and owner, so both must be assigned before this line.
			fontHeight = Font.Height;
		}

		public virtual void SetupControl() {
			if (DesignControl != null) {
				setupControl(DesignControl);
			}
		}
		protected void setupControl(Control c) {
			c.Font = Font;
			// Color.Empty means no fill, so the control keeps its default background.
			if (CellDef.FillColor != Color.Empty) {
				c.BackColor = CellDef.FillColor;
			}
			
			c.ForeColor = CellDef.FontColor;
			c.Width = CellDef.Width;
			// One pixel more than the lines: Mono's Label leaves out a line that only just fits.
			c.Height = CellDef.MinLines * c.Font.Height + 1;
			if (DesignControl is Label) {
				((Label)DesignControl).TextAlign = CellDef.Alignment;
			}
		}

		public Font Font {

			get {
				if (CellDef.Font != null) {
					return CellDef.Font;
				} else {
					return owner.Font;
				}
			}
		}

		/// <summary>
		/// Shading tone per channel: dark values are lifted by 100, light ones lowered by 60, so 50
		/// becomes 150 and 200 becomes 140; the result always stays within 0..255.
		/// </summary>
		private byte midColorByte(byte b) {
			return (byte)(b < 128 ? b + 100 : b - 60);
		}


		/// <summary>
		/// Base height is MinLines lines plus effective insets, e.g. 2 lines at 15 px with insets
		/// of 1 gives 32; heightPlus returns the unclamped height and the return value the clamped
		/// one.
		/// </summary>
		public virtual int Measure(DataRow row, int pageBreakEveryY, int thisCellY, int nextPageWhiteY, 
			int lastPageMaxY, out int heightPlus, out bool fitsOnPage) {
			
			int height = CellDef.MinLines * fontHeight + TopInsetEff + BottomInsetEff;
			measureMaxLines(ref height, out heightPlus);
			measureFitsOnPage(height, pageBreakEveryY, thisCellY, nextPageWhiteY, lastPageMaxY, out fitsOnPage);
			return height;
		}

		/// <summary>
		/// Reports false only when printing, the cell would cross lastPageMaxY and it would fit on
		/// a fresh page; e.g. y 900, h 200, max 1000, next white 100 gives false. A cell taller
		/// than a page still reports true.
		/// </summary>
		protected void measureFitsOnPage(int h, int pageBreakEveryY, int thisCellY, int nextPageWhiteY, 
			int lastPageMaxY, out bool fitsOnPage) {
				
			fitsOnPage = true;
			if (isForPrint && thisCellY + h > lastPageMaxY && lastPageMaxY - nextPageWhiteY > h) {
				fitsOnPage = false;
			}
		}
		/// <summary>
		/// On screen, clamps to max(MaxLines, MinLines) lines; e.g. content 120 px, MaxLines 5,
		/// font 15, no insets gives 75 with heightPlus 120. A MaxLines below MinLines is lifted to
		/// MinLines.
		/// </summary>
		protected void measureMaxLines(ref int h, out int heightPlus) {
			heightPlus = h;
			if (!isForPrint && CellDef.MaxLines > 0) {
				int maxRows = Math.Max(CellDef.MaxLines, CellDef.MinLines);
				h = Math.Min(h, maxRows * fontHeight + TopInsetEff + BottomInsetEff);
			}
		}
		
		public void Paint(Graphics g, Rectangle cellRect, Rectangle visibleRect, DataRow row, bool suppressTopBorder, bool isShaded,
			bool drawMenuDotHere, AxParameterShed paramShed, bool showSelection, bool showMenuDot, int pageBreakEveryY, int thisCellY, int nextPageWhiteY, int lastPageMaxY) {
			// The clip stays in place for paintContents and the menu dot.
			g.SetClip(visibleRect);
			
			// Shading with no fill gives light grey; with a fill, each channel goes through
			// midColorByte.
			if (CellDef.FillColor != Color.Empty || isShaded) {
				Color c = CellDef.FillColor;
				if (isShaded) {
					c = (c == Color.Empty) ? Color.FromArgb(200, 200, 200) : Color.FromArgb(midColorByte(c.R), midColorByte(c.G), midColorByte(c.B));
				}
				Brush b = new SolidBrush(c);
				g.FillRectangle(b, cellRect);
				b.Dispose();
			}
			
			// Borders are filled strips as thick as the definition's own insets, drawn inside
			// cellRect; the top one can be suppressed by the caller.
			if (CellDef.TopColor != Color.Empty && !suppressTopBorder) {
				Brush b = new SolidBrush(CellDef.TopColor);
				g.FillRectangle(b, cellRect.Left, cellRect.Top, cellRect.Width, CellDef.TopInset);
				b.Dispose();
			}			
			if (CellDef.BottomColor != Color.Empty) {
				Brush b = new SolidBrush(CellDef.BottomColor);
				g.FillRectangle(b, cellRect.Left, cellRect.Top + cellRect.Height - CellDef.BottomInset, cellRect.Width, CellDef.BottomInset);
				b.Dispose();
			}
			
			if (CellDef.LeftColor != Color.Empty) {
				Brush b = new SolidBrush(CellDef.LeftColor);
				g.FillRectangle(b, cellRect.Left, cellRect.Top, CellDef.LeftInset, cellRect.Height);
				b.Dispose();
			}
			
			if (CellDef.RightColor != Color.Empty) {
				Brush b = new SolidBrush(CellDef.RightColor);
				g.FillRectangle(b, cellRect.Left + cellRect.Width - CellDef.RightInset, cellRect.Top, CellDef.RightInset, cellRect.Height);
				b.Dispose();
			}

			// The data area starts inside the effective insets and is CellDef.Width wide, not the
			// cell's full width.
			Rectangle dataRect = new Rectangle(cellRect.X + LeftInsetEff, cellRect.Y + TopInsetEff, 
				CellDef.Width, cellRect.Height - BottomInsetEff - TopInsetEff);
				
			//
			//	Width specified and alignment parameters
			//
			if (CellDef.Alignment == ContentAlignment.TopCenter) {
				// Centred in the space between insets; e.g. cell 200, insets 2 and 2, width 100
				// gives an offset of 48.
				dataRect.X += (cellRect.Width - LeftInsetEff - RightInsetEff - CellDef.Width) / 2;
			} else if (CellDef.Alignment == ContentAlignment.TopRight) {
				dataRect.X += cellRect.Width - LeftInsetEff - RightInsetEff - CellDef.Width;
			}

			//
			// Scrolling
			//
			Rectangle scrolledDataRect = dataRect;
			// On screen only: heightPlus above the clamped height means content overflows, so the
			// rect moves up by the scroll position, grows by the same amount to keep its bottom,
			// and narrows for the scrollbar.
			if (!isForPrint) {
				int h = Measure(row, 0, 0, 0, 0, out int unneeded, out bool fitsOnPage);	// IN-MEMORY - detect scrolling
				if (unneeded > h) {
					int scroll = NestedScrollBarProvider.GetScrollPos(this, row, true, scrolledDataRect, visibleRect, unneeded);
					scrolledDataRect.Y -= scroll;
					scrolledDataRect.Height += scroll;
					scrolledDataRect.Width -= DYNAMICSCROLLBARWIDTH;
				}
			}

			//
			//	Draw actual data
			//
			if (paintNestedData(g, visibleRect, dataRect, scrolledDataRect, row, showSelection, showMenuDot, pageBreakEveryY, thisCellY, nextPageWhiteY, lastPageMaxY)) {	// sub class has painted (e.g. RNest)
				g.ResetClip();
			} else {	// not RNest
				paintContents(g, cellRect, scrolledDataRect, visibleRect, row);
			}
			
			// Menu marker: an 11 px wide downward triangle at the top-right corner, outlined in
			// white, then filled black.
			if (drawMenuDotHere) {
				int x = cellRect.Right - 11;
				int y = cellRect.Y;
				g.DrawLines(new Pen(Color.White), new Point[] {new Point(x,y), new Point(x + 11, y), new Point(x + 6, y + 7), new Point(x, y)});
				g.FillPolygon(Brushes.Black, new Point[] {new Point(x + 1,y + 1), new Point(x + 11, y + 1), new Point(x + 6, y + 7), new Point(x + 1, y + 1)});
			}
		}

		/// subclasses must return TRUE if they're doing the painting
		protected virtual bool paintNestedData(Graphics g, Rectangle visibleRect, Rectangle origDataRect, Rectangle scrolledDataRect, DataRow row, bool showSelection, bool showMenuDot, int pageBreakEveryY, int thisCellY, int nextPageWhiteY, int lastPageMaxY) {
			return false;
		}
		/// <summary>
		/// Base cells host no live control.
		/// </summary>
		public virtual void ShowControl(Control parent, IListEditPanelOwner callbackObj, Rectangle cellRect) {
		}
		/// <summary>
		/// Base setup only styles the design control and always succeeds.
		/// </summary>
		public virtual bool InitData(DataManager dm, NutGroup nutGroup, NutBase owningNut, AxDataTable table, bool isForPrint, int nestLevel, int taborder) {
			SetupControl();
			return true;
		}

		/// <summary>
		/// Returns 0 for null text. Fast mode uses TextRenderer with word wrapping and adds 18 px
		/// when text longer than 750 characters was cut; otherwise GDI+ MeasureString runs on a
		/// shared Graphics.
		/// </summary>
		public static int MeasureTextHeight(string text, int width, Font font, bool fastScreenMode) {
			if (text == null) return 0;
			
			if (fastScreenMode) {
				bool isTruncated = false;
				if (text.Length > MAXDISPLAYCHARS) {
					isTruncated = true;
					text = text.Substring(0, MAXDISPLAYCHARS);
				}
				return TextRenderer.MeasureText(text, font, new Size(width, int.MaxValue), TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.PreserveGraphicsClipping | TextFormatFlags.TextBoxControl).Height + (isTruncated ? 18 : 0);
			} else {
				if (graphicsForMeasuring == null) {
					Label l = new Label();
					graphicsForMeasuring = l.CreateGraphics();
				}
				return (int)graphicsForMeasuring.MeasureString(text, font, new SizeF(width, float.MaxValue)).Height;
			}
		}
		/// <summary>
		/// Created from a Label on the first slow measure and reused by every later call.
		/// </summary>
		private static Graphics graphicsForMeasuring = null;


		public int CalcWidth() {
			return CellDef.Width + LeftInsetEff + RightInsetEff;
		}
		/// <summary>
		/// Same formula as the base Measure before MaxLines clamping.
		/// </summary>
		public int CalcHeight() {
			return CellDef.MinLines * fontHeight + TopInsetEff + BottomInsetEff;
		}

		/// <summary>
		/// E.g. a LeftInset of 0 becomes 1 in band edit mode and stays 0 otherwise; an inset of 3
		/// stays 3 either way.
		/// </summary>
		public void SetEffectiveInsets(bool bandEditMode) {
			int effectiveDefaultInset = bandEditMode ? 1 : 0;
			LeftInsetEff = Math.Max(effectiveDefaultInset, CellDef.LeftInset);
			RightInsetEff = Math.Max(effectiveDefaultInset, CellDef.RightInset);
			TopInsetEff = Math.Max(effectiveDefaultInset, CellDef.TopInset);
			BottomInsetEff = Math.Max(effectiveDefaultInset, CellDef.BottomInset);
		}

		/// <summary>
		/// Only the horizontal part counts; vertical position is ignored and centre alignments map
		/// to Center.
		/// </summary>
		public static StringAlignment AlignmentToPaintAlignment(ContentAlignment align) {
			switch (align) {
				case ContentAlignment.TopLeft:
				case ContentAlignment.MiddleLeft:
				case ContentAlignment.BottomLeft:
					return StringAlignment.Near; 
				case ContentAlignment.TopRight:
				case ContentAlignment.MiddleRight:
				case ContentAlignment.BottomRight:
					return StringAlignment.Far;
				default:				
					return StringAlignment.Center;
			}
		}

	}	// end class CellController



	/// <summary>
	/// Draws the definition's fixed text; in band edit mode a Label showing the definition stands
	/// in for the designer.
	/// </summary>
	public class StaticTextCellController : CellController {
		
		public StaticTextCellController(BandController bc, CellBase def, bool isForPrint, bool bandEditMode): base(bc, def, isForPrint) {
			if (bandEditMode) {
				DesignControl = new Label();
				DesignControl.Text = def.ToString();
				SetupControl();
			}
		}
		protected override void paintContents(Graphics g, Rectangle cellRect, Rectangle dataRect, Rectangle visibleRect, DataRow row) {
			CellPainter.DrawString(g, ((CellStaticText)CellDef).Text, Font, !isForPrint, CellDef, dataRect, 
				visibleRect, CellDef.FontColor, CellDef.Alignment, !isForPrint);
		}
	}

	/// <summary>
	/// Draws the definition's image stretched to the data rectangle; in band edit mode a stretching
	/// PictureBox stands in.
	/// </summary>
	public class StaticImageCellController : CellController {
		public StaticImageCellController(BandController bc, CellBase def, bool isForPrint, bool bandEditMode): base(bc, def, isForPrint) {
			if (bandEditMode) {
				PictureBox pb = new PictureBox();
				pb.SizeMode = PictureBoxSizeMode.StretchImage;
				pb.Image = ((CellStaticImage)def).Image;
				DesignControl = pb;
				SetupControl();
			}
		}
		protected override void paintContents(Graphics g, Rectangle cellRect, Rectangle dataRect, Rectangle visibleRect, DataRow row) {
			CellStaticImage csi = (CellStaticImage)CellDef;

//
//	Width specified and alignment parameters
//
			if (CellDef.Alignment == ContentAlignment.TopCenter) {
				// Centred on the whole cell; e.g. cell X 10, width 200, image width 100 gives X
				// 60.
				dataRect.X = cellRect.X + (cellRect.Width - CellDef.Width) / 2;
			} else if (CellDef.Alignment == ContentAlignment.TopRight) {
				// Right-aligned against the effective right inset.
				dataRect.X = cellRect.Right - RightInsetEff - CellDef.Width;
			}
			
			g.DrawImage(csi.Image, dataRect);
		}
	}
	
	/// <summary>
	/// Edits a named parameter from the ParameterShed through a ParamCellPainter, which owns the
	/// live control.
	/// </summary>
	public class ParamCellController : CellController {
		public ParamCellPainter Painter;
		/// <summary>
		/// Once true, the live control replaces painting and the Leave handler is already attached.
		/// </summary>
		private bool everShown = false;
		
		public ParamCellController(BandController bc, CellBase def, bool isForPrint, bool bandEditMode): base(bc, def, isForPrint) {
			if (bandEditMode) {
				DesignControl = new Label();
				DesignControl.Text = def.ToString();
				SetupControl();
			}
		}
		public override bool InitData(DataManager dm, NutGroup nutGroup, NutBase owningNut, AxDataTable table, bool isForPrint, int nestLevel, int taborder) {
			// The painter is built once. A missing parameter returns true with no painter and
			// skips base InitData, so SetupControl does not run.
			if (Painter == null) {
				AxParameter param = dm.ParameterShed.Get(((CellParam)CellDef).ParamName, false);
				if (param == null) {
					return true;
				}
				Painter = ParamCellPainter.CreateFromParameter(param, this, Font, nutGroup.MainPond);
				if (Painter != null) {
					// CreateFromParameter may yield null, leaving the cell blank.
					Painter.Control.TabIndex = taborder;
				}
			}
			return base.InitData(dm, nutGroup, owningNut, table, isForPrint, nestLevel, taborder);
		}

		public override int Measure(DataRow row, int pageBreakEveryY, int thisCellY, int nextPageWhiteY, 
			int lastPageMaxY, out int heightPlus, out bool fitsOnPage) {

			int height = CellDef.MinLines * fontHeight + TopInsetEff + BottomInsetEff;
			// A fixed 4 px is added before clamping, so heightPlus includes it too; e.g. 1 line at
			// 15 px with no insets gives 19.
			height += 4;
			measureMaxLines(ref height, out heightPlus);
			measureFitsOnPage(height, pageBreakEveryY, thisCellY, nextPageWhiteY, lastPageMaxY, out fitsOnPage);
			return height;
		}
		
		public override void ShowControl(Control parent, IListEditPanelOwner callbackObj, Rectangle cellRect) {
			if (Painter == null) return;
			
			// The control's width is forced to the definition's width, whatever width was passed.
			cellRect.Width = CellDef.Width;
			Painter.ShowControl(parent, cellRect);
			Painter.PopulateControl();
			
			// Subscribing only once keeps SaveValue from running more than once per Leave.
			if(!everShown) {
				Painter.Control.Leave += Control_Leave;
				everShown = true;
			}
			
			base.ShowControl(parent, callbackObj, cellRect);
		}
		
		/// <summary>
		/// Saves on leaving the control. On failure the user is asked; OK refocuses the control to
		/// keep editing, Cancel repopulates it.
		/// </summary>
		private void Control_Leave(object sender, EventArgs e) {
			try {
				Painter.SaveValue();
			} catch (Exception ex) {
				if (MessageForm.ShowOKCANCEL(ex.Message + " - Continue editing?")) {
					Painter.Control.Focus();
				} else {
					Painter.PopulateControl();
				}
			}
		}

		protected override void paintContents(Graphics g, Rectangle cellRect, Rectangle dataRect, Rectangle visibleRect, DataRow row) {
			// After the first show the live control draws itself, so painting stops.
			if (Painter != null && !everShown) {
				Painter.Paint(g, cellRect, dataRect, visibleRect, isForPrint);
			}
		}
	}
	
	/// <summary>
	/// Hosts a ListEditPanel showing the list nut the nest's hyperlink resolves to.
	/// </summary>
	public class TopListCellController : CellController {
		private ListEditPanel panel;
		private bool everShown = false;

		public TopListCellController(BandController bc, CellBase def, bool isForPrint, bool bandEditMode): base(bc, def, isForPrint) {
			if (bandEditMode) {
				DesignControl = new Label();
				DesignControl.Text = def.ToString();
				SetupControl();
			}
		}

		public override bool InitData(DataManager dm, NutGroup nutGroup, NutBase owningNut, AxDataTable table, bool isForPrint, int nestLevel, int taborder) {
			// No hyperlink, no list nut or no data source returns true with no panel and skips
			// base InitData.
			if (CellDef.Hyperlink == null) return true;
			ListNut ln = CellDef.Hyperlink.Target.Resolve(nutGroup, owningNut) as ListNut;
			if (ln == null || ln.DataSource == null) return true;

			NutDataSource dataSource = ln.DataSource;
			// A hyperlink's data source override replaces the list's own source.
			if (CellDef.Hyperlink.DataSourceOverride != null) {
				dataSource = CellDef.Hyperlink.DataSourceOverride;
			}
			
			// The panel is created once and reused, but each InitData call builds a fresh
			// DataManager and ListController.
			if (panel == null) {
				panel = new ListEditPanel();
				panel.CloseVisible = false;
				panel.TabIndex = taborder;
			}

			DataManager dm2 = DataManager.CreateFromDataSource(dataSource, owningNut, dm.ParameterShed, null, nutGroup);
			ListController lc = new ListController(ln, nutGroup, dm2, dataSource.TableName, Font, false, panel.NestedScrollbarProvider);
			bool ok = lc.InitTopData();
			// On failure the panel is not initialized and base InitData is skipped.
			if (!ok) {
				return false;
			}

			panel.Init(nutGroup.MainPond, lc);
			base.InitData(dm, nutGroup, owningNut, table, isForPrint, nestLevel, taborder);
			return ok;
		}
		/// <summary>
		/// Null until InitData has initialized the panel with a controller.
		/// </summary>
		public DataManager ChildDataManager {
			get {
				if (panel == null || panel.Controller == null) return null;
				return panel.Controller.DataManager;
			}
		}
		
		public override void ShowControl(Control parent, IListEditPanelOwner callbackObj, Rectangle cellRect) {
			// A nest without a list to show got no panel in InitData, so it shows nothing.
			if (panel == null) return;
			// Events are wired once to the first callback object; later calls with another object
			// keep the first one's handlers.
			if (!everShown) {
				panel.ReloadCommand += callbackObj.anyEditPanel_ReloadClicked;
				panel.HyperlinkClicked += callbackObj.anyEditPanel_HyperlinkClicked;
				panel.CloseClicked += callbackObj.anyEditPanel_CloseClicked;
				panel.CommitClicked += callbackObj.anyEditPanel_CommitClicked;
				everShown = true;
			}
			// Each call reparents and repositions the panel.
			panel.Parent = parent;
			panel.Bounds = cellRect;
			panel.Show();
			base.ShowControl(parent, callbackObj, cellRect);
		}
		/// <summary>
		/// Empty because the panel draws itself.
		/// </summary>
		protected override void paintContents(Graphics g, Rectangle cellRect, Rectangle dataRect, Rectangle visibleRect, DataRow row) {
		}
	}	// END CLASS TopListCellController
}
