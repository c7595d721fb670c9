using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Drawing;

using Alrivio.Util;

namespace Alrivio.Forms
{
	/// <summary>
	/// Base for the list, report and slate bands, which differ only in the cell controller that
	/// createCellController returns.
	/// </summary>
	public abstract class BandController
	{
		/// <summary>
		/// Number of grid lines per axis; every grid and flag array is this long, and cell
		/// positions and spans are clamped to fit it.
		/// </summary>
		public const int MAXDIM = 100;
		/// <summary>
		/// Pixel offset of the grid's top-left corner in band edit mode, stored into gridXMin and
		/// gridYMin.
		/// </summary>
		public const int BANDEDITMODEOFFS = 8;
		public const int SNAPX = 8;
		public const int EMPTYX = 12;
		public const int EMPTYY = 12;

		public event EventHandler Packed = null;
		public event TranslateEventHandler Translated = null;

		public int StickyMargin = 0; // number of key columns that have sticky behaviour

		protected bool bandEditMode;
		protected Font font;
		protected int prefWidth, prefHeight;
		/// <summary>
		/// After PackX each entry is the right edge of that column line (cumulative), not its
		/// width.
		/// </summary>
		protected int[] gridX = new int[MAXDIM];
		/// <summary>
		/// After PackY each entry is the bottom edge of that row line (cumulative), using design
		/// heights only; row-specific heights come from packYForPaint.
		/// </summary>
		protected int[] gridY = new int[MAXDIM];
		protected bool[] usedFlagX = new bool[MAXDIM];
		protected bool[] usedFlagY = new bool[MAXDIM];
		// caching packYForPaint outputs for performance reasons
		protected int[] lastPackYForPaintResultP = null;
		protected int[] lastPackYForPaintResultH = null;
		protected System.Data.DataRow lastPackYForPaintRow = null;
		protected List<CellController> cells = new List<CellController>();
		/// <summary>
		/// Built once by NextCell and then reused, so later cell changes and a different gridStyle
		/// argument are not reflected.
		/// </summary>
		protected List<CellController> focusableCells = null;
		protected Band band;
		protected NutGroup nutGroup; // if this band is part of a NutGroup, there's a reference
		protected bool isForPrint;
		protected INestedScrollBarProvider nestedScrollBarProvider;

		/// <summary>
		/// One past the highest line used by any cell, plus two in edit mode; zero when there are
		/// no cells.
		/// </summary>
		protected int xCount, yCount; // these are set in Pack
		protected int gridXMin, gridYMin;
		/// <summary>
		/// Other bands that share this band's columns; PackX aligns their cells together and copies
		/// the column layout into them.
		/// </summary>
		protected BandController[] xMen; // optional; for flash bands..

		protected abstract CellController createCellController(CellBase celldef, INestedScrollBarProvider nsbp, bool bandEditMode);

		public BandController(Band band, Font font, bool initCells, INestedScrollBarProvider nsbp, bool bandEditMode, bool isForPrint, NutGroup nutGroup)
		{
			this.nutGroup = nutGroup;
			this.band = band;
			this.font = font;
			this.nestedScrollBarProvider = nsbp;
			this.bandEditMode = bandEditMode;
			this.isForPrint = isForPrint;
			this.gridXMin = this.gridYMin = bandEditMode ? BANDEDITMODEOFFS : 0;
			if (initCells && band != null)
			{
				foreach (CellBase cb in band.Cells)
				{
					CellController cc = createCellController(cb, nestedScrollBarProvider, bandEditMode);
					cc.SetEffectiveInsets(bandEditMode);
					cells.Add(cc);
				}
				// Packing right away means the grid arrays and PrefSize are valid as soon as the
				// constructor returns when cells are created.
				Pack();
			}
		}

		public Band Band { get { return band; } }
		/// <summary>
		/// Returns a copy, so callers may loop over it while the internal list is re-sorted.
		/// </summary>
		public CellController[] Cells { get { return cells.ToArray(); } }
		public Font Font { get { return font; } set { font = value; } }
		public Size PrefSize { get { return new Size(this.prefWidth, this.prefHeight); } }
		public int PrefHeight { get { return this.prefHeight; } }
		public BandController[] XMen { set { xMen = value; } get { return xMen; } }

		/// <summary>
		/// Does not re-pack; the grid arrays and the cached row groups keep the old layout until
		/// Pack or PackY runs again.
		/// </summary>
		public CellController AddCell(CellBase celldef, bool addToBand)
		{
			if (addToBand) band.Cells.Add(celldef);
			CellController cc = createCellController(celldef, nestedScrollBarProvider, bandEditMode);
			cc.SetEffectiveInsets(bandEditMode);
			cells.Add(cc);
			return cc;
		}
		/// <summary>
		/// A controller that is not in this band is ignored; otherwise its definition is also
		/// removed from the band. No re-pack happens here.
		/// </summary>
		public void RemoveCell(CellController cc)
		{
			int ix = cells.IndexOf(cc);
			if (ix < 0) return;
			cells.RemoveAt(ix);
			band.Cells.Remove(cc.CellDef);
		}

		/// <summary>
		/// A negative line gives the grid's starting edge (gridXMin), and a line past MAXDIM gives
		/// 0; GetGridY follows the same rules.
		/// </summary>
		public int GetGridX(int lineno) { return lineno < 0 ? gridXMin : lineno < MAXDIM ? gridX[lineno] : 0; }
		public int GetGridY(int lineno) { return lineno < 0 ? this.gridYMin : lineno < MAXDIM ? gridY[lineno] : 0; }
		public bool GetUsedFlagX(int lineno) { return lineno < 0 || lineno >= MAXDIM ? false : usedFlagX[lineno]; }
		public bool GetUsedFlagY(int lineno) { return lineno < 0 || lineno >= MAXDIM ? false : usedFlagY[lineno]; }
		public int XLineCount { get { return xCount; } }
		public int YLineCount { get { return yCount; } }

		/// <summary>
		/// returns the array of xmen with itself already added
		/// </summary>
		public BandController[] XMenInclusive
		{
			get
			{
				if (xMen == null)
				{
					return new BandController[] { this };
				}
				else
				{
					BandController[] arrx = new BandController[xMen.Length+1];
					Array.Copy(xMen, arrx, xMen.Length);
					arrx[arrx.Length - 1] = this;
					return arrx;
				}
			}
		}

		/// <summary>
		/// Columns must be packed before rows, because cell heights may depend on the widths PackX
		/// sets.
		/// </summary>
		public void Pack()
		{
			this.PackX();
			this.PackY();
		}

		public void PackX()
		{
			xCount = 0;
			// All bands in the group are packed as one, so their columns line up.
			BandController[] xmeninc = XMenInclusive;

			#region find grid xpos
			// The sentinel 1000000 stays in place only when no band in the group has any cells;
			// then the grid is not shifted and xCount stays 0.
			int minGridX = 1000000;
			foreach (BandController bc in xmeninc)
			{
				foreach (CellController cc in bc.cells)
				{
					if (cc.CellDef.GridX < minGridX) minGridX = cc.CellDef.GridX;
				}
			}
			if (minGridX < 1000000)
			{
				// Shift so the leftmost cell lands on column 2; for example cells at GridX 5 and 7
				// move to 2 and 4 with deltax -3.
				int deltax = 2 - minGridX;
				// run again moving grid and span to start from 2
				foreach (BandController bc in xmeninc)
				{
					foreach (CellController cc in bc.cells)
					{
						cc.CellDef.GridX += deltax;
						if (cc.CellDef.SpanX < 1) cc.CellDef.SpanX = 1; // can't really happen but force it anyway
						// A start beyond the grid is pulled back to the last line (99), and the
						// span is then trimmed so GridX+SpanX never exceeds MAXDIM.
						if (cc.CellDef.GridX >= MAXDIM) cc.CellDef.GridX = 99;
						if (cc.CellDef.GridX + cc.CellDef.SpanX > MAXDIM) cc.CellDef.SpanX = MAXDIM - cc.CellDef.GridX;
						if (cc.CellDef.GridX + cc.CellDef.SpanX > xCount) xCount = cc.CellDef.GridX + cc.CellDef.SpanX;
					}
					// Each band that was moved is told the shift it received, even when that band
					// has no cells.
					if (deltax != 0 && bc.Translated != null) bc.Translated(bc, deltax, 0);
				}
			}
			#endregion find grid xpos

			#region determine sizes and pack horizontally
			for (int i = 0; i < MAXDIM; i++)
			{
				// Outside edit mode columns 0 and 1 start at zero width, so the lines before the
				// first cell take no space; in edit mode they also get EMPTYX.
				gridX[i] = bandEditMode || i > 1 ? EMPTYX : 0;
				usedFlagX[i] = false;
			}
			// Spans are handled from 1 upward, so single-column cells size their columns first and
			// wider cells only add what is still missing; cells spanning 50 or more columns never
			// widen the grid.
			for (int ix = 1; ix < 50; ix++) // 'spanx'
			{
				for (int xpos = 0; xpos + ix <= xCount; xpos++) // 'gridx'
				{
					expandX(xmeninc, xpos, ix);
				}
			}
			gridX[0] += this.gridXMin;
			// Running sum turns widths into right edges; for example widths 0,0,40,12 become edges
			// 0,0,40,52.
			for (int i = 1; i < MAXDIM; i++)
			{
				gridX[i] += gridX[i - 1];
			}
			foreach (BandController bc in xmeninc)
			{
				foreach (CellController cc in bc.cells)
				{
					int cellx = cc.CellDef.GridX;
					int spanx = cc.CellDef.SpanX;
					if (cc.DesignControl != null)
					{
						// The left edge of a cell is the right edge of the line before it, or
						// gridXMin for column 0.
						int prevpos = cellx == 0 ? this.gridXMin : gridX[cellx - 1];
						int curpos = gridX[cellx + spanx - 1];
						if (cc.CellDef.Alignment == System.Drawing.ContentAlignment.TopCenter)
						{
							// Centres the control between the cell's left and right edges; insets
							// are only used by the left and right alignments.
							cc.DesignControl.Left = (curpos - prevpos - cc.DesignControl.Width) / 2 + prevpos;
						}
						else if (cc.CellDef.Alignment == System.Drawing.ContentAlignment.TopRight)
						{
							cc.DesignControl.Left = curpos - cc.RightInsetEff - cc.DesignControl.Width;
						}
						else
						{
							cc.DesignControl.Left = prevpos + cc.LeftInsetEff;
						}
					}
					for (int pos = cellx; pos < cellx + spanx; pos++)
					{
						usedFlagX[pos] = true;
					}
				}
			}
			if (this.bandEditMode)
			{
				// Edit mode adds two spare lines after the content and marks the two lines at each
				// end as used, giving room to place new cells; the count is clamped to MAXDIM.
				xCount += 2;
				if (xCount > MAXDIM) xCount = MAXDIM;
				usedFlagX[0] = true;
				usedFlagX[1] = true;
				usedFlagX[xCount - 1] = true;
				usedFlagX[xCount - 2] = true;
			}
			// The right edge of the last line is the preferred width, or just gridXMin when there
			// are no lines.
			this.prefWidth = xCount == 0 ? this.gridXMin : gridX[xCount - 1];

			#region some handlers
			if (Packed != null) Packed(this, EventArgs.Empty);
			#endregion some handlers

			if (xMen != null)
			{
				foreach (BandController bc in xMen)
				{
					// Other bands take over this band's column layout as is rather than packing
					// again, and then get their own Packed event.
					bc.xCount = xCount; bc.prefWidth = prefWidth;
					for (int i = 0; i < MAXDIM; i++)
					{
						bc.usedFlagX[i] = this.usedFlagX[i];
						bc.gridX[i] = this.gridX[i];
					}
					if (bc.Packed != null) bc.Packed(bc, EventArgs.Empty);
				}
			}
			#endregion determine sizes and pack horizontally
		}

		/// <summary>
		/// Unlike PackX this only looks at this band's own cells.
		/// </summary>
		public void PackY()
		{
			yCount = 0;
			// Dropping the row groups and the per-row cache forces packYForPaint to rebuild them
			// from the new layout.
			this.yCellGroups = null;
			this.lastPackYForPaintRow = null;
			if (cells.Count > 0) // sometimes there are no cells...
			{
				#region initial pos and translate
				int minGridY = 1000000;
				foreach (CellController cc in cells)
				{
					if (cc.CellDef.GridY < minGridY) minGridY = cc.CellDef.GridY;
				}
				int deltay = 2 - minGridY;
				foreach (CellController cc in cells)
				{
					cc.CellDef.GridY += deltay;
					if (cc.CellDef.SpanY < 1) cc.CellDef.SpanY = 1; // can't really happen but force it anyway
					if (cc.CellDef.GridY >= MAXDIM) cc.CellDef.GridY = 99;
					if (cc.CellDef.GridY + cc.CellDef.SpanY > MAXDIM) cc.CellDef.SpanY = MAXDIM - cc.CellDef.GridY;
					if (cc.CellDef.GridY + cc.CellDef.SpanY > yCount) yCount = cc.CellDef.GridY + cc.CellDef.SpanY;
				}
				if (deltay != 0 && Translated != null) Translated(this, 0, deltay);
				#endregion
			}
			// Sorting by SpanY then GridY lets expandY size single-line cells before the ones
			// spanning several lines; InitData restores this order after its own sort.
			cells.Sort(new Comparison<CellController>(compareCellsBySpanY));
			#region determine sizes and pack vertically
			for (int i = 0; i < MAXDIM; i++)
			{
				gridY[i] = bandEditMode || i > 1 ? EMPTYY : 0;
				usedFlagY[i] = false;
			}
			// One pass in sorted order is enough, because wider spans come later and only top up
			// their last line.
			expandY();
			gridY[0] += this.gridYMin;
			for (int i = 1; i < MAXDIM; i++)
			{
				gridY[i] += gridY[i - 1];
			}
			foreach (CellController cc in cells)
			{
				if (cc.DesignControl != null)
				{
					int prevpos = cc.CellDef.GridY == 0 ? this.gridYMin : gridY[cc.CellDef.GridY - 1];
					// Only the top inset is used; the control is not sized or aligned vertically
					// here.
					cc.DesignControl.Top = prevpos + cc.TopInsetEff;
				}
				for (int pos = cc.CellDef.GridY; pos < cc.CellDef.GridY + cc.CellDef.SpanY; pos++)
				{
					usedFlagY[pos] = true;
				}
			}
			if (this.bandEditMode)
			{
				yCount += 2;
				if (yCount > MAXDIM) yCount = MAXDIM;
				usedFlagY[0] = true;
				usedFlagY[1] = true;
				usedFlagY[yCount - 1] = true;
				usedFlagY[yCount - 2] = true;
			}
			// The bottom edge of the last line is the preferred height; with no cells and not in
			// edit mode yCount is 0 and this is gridYMin.
			this.prefHeight = yCount == 0 ? this.gridYMin : gridY[yCount - 1];

			#region some handlers
			if (Packed != null) Packed(this, EventArgs.Empty);
			#endregion some handlers
			#endregion determine sizes and pack vertically
		}

		#region expand
		/// <summary>
		/// Called once per span and start column by PackX; any shortfall goes into the cell's last
		/// column, so for example a 100-pixel cell over columns of 40 and 12 adds 48 to the second.
		/// </summary>
		protected void expandX(BandController[] xmeninc, int x, int span)
		{
			foreach (BandController bc in xmeninc)
			{
				foreach (CellController cc in bc.cells)
				{
					if (cc.CellDef.SpanX == span && cc.CellDef.GridX == x)
					{
						int reqspan = cc.CalcWidth();
						int existing = 0;
						for (int i = 0; i < span; i++)
						{
							existing += gridX[cc.CellDef.GridX + i];
						}
						if (reqspan > existing)
						{
							gridX[cc.CellDef.GridX + span - 1] += reqspan - existing;
						}
					}
				}
			}
		}
		/// <summary>
		/// Relies on cells being sorted by span first (PackY does this) and on gridY still holding
		/// per-line heights, not edges.
		/// </summary>
		protected void expandY()
		{
			foreach (CellController cc in cells)
			{
				int reqspan = cc.CalcHeight();
				int existing = 0;
				int spany = cc.CellDef.SpanY;
				for (int i = 0; i < spany; i++)
				{
					existing += gridY[cc.CellDef.GridY + i];
				}
				if (reqspan > existing)
				{
					gridY[cc.CellDef.GridY + spany - 1] += reqspan - existing;
				}
			}
		}
		#endregion expand

		/// <summary>
		/// Orders cells by SpanY, then by GridY; this order is kept on cells between calls.
		/// </summary>
		protected static int compareCellsBySpanY(CellController a, CellController b)
		{
			if (a.CellDef.SpanY > b.CellDef.SpanY) return 1;
			else if (a.CellDef.SpanY < b.CellDef.SpanY) return -1;
			else if (a.CellDef.GridY > b.CellDef.GridY) return 1;
			else if (a.CellDef.GridY < b.CellDef.GridY) return -1;
			else return 0;
		}

		/// <summary>
		/// Reading order: row first, then column. Used for InitData numbering and grid-style focus
		/// order.
		/// </summary>
		protected static int compareCellsByGridOrder(CellController a, CellController b)
		{
			int c = a.CellDef.GridY.CompareTo(b.CellDef.GridY);
			if (c != 0) return c;
			else return a.CellDef.GridX.CompareTo(b.CellDef.GridX);
		}

		/// <summary>
		/// Column first, then row. Used for focus order on cards, when gridStyle is false.
		/// </summary>
		protected static int compareCellsByCardOrder(CellController a, CellController b)
		{
			int c = a.CellDef.GridX.CompareTo(b.CellDef.GridX);
			if (c != 0) return c;
			else return a.CellDef.GridY.CompareTo(b.CellDef.GridY);
		}

		public void SetCellWidth(CellController cc, int delta)
		{
			cc.CellDef.Width += delta;
			// Widths below 20 are raised to 20; the grid is not re-packed here.
			if (cc.CellDef.Width < 20) cc.CellDef.Width = 20;
			if (cc.DesignControl != null) cc.DesignControl.Width = cc.CellDef.Width;
		}

		/// <summary>
		/// Hit test against the design row heights, with no data row.
		/// </summary>
		public void PointToCell(int px, int py, out int cellx, out int celly)
		{
			pointToCell(gridY, px, py, out cellx, out celly);
		}

		/// <summary>
		/// Hit test using the row heights packed for this data row, so cells that grew are hit
		/// where they are painted.
		/// </summary>
		public void PointToCell(DataRow row, int px, int py, out int cellx, out int celly)
		{
			int[] gridYRowP, gridYRowH;
			this.packYForPaint(row, true, 0, 0, 0, 0, out gridYRowP, out gridYRowH);
			pointToCell(gridYRowP, px, py, out cellx, out celly);
		}

		/// <summary>
		/// Finds the first line whose right or bottom edge is past the point; a coordinate at or
		/// before the grid start, or past the last edge, leaves -1.
		/// </summary>
		private void pointToCell(int[] gridY2, int px, int py, out int cellx, out int celly)
		{
			cellx = -1; celly = -1;
			if (px > gridXMin)
			{
				for (int i = 0; i < MAXDIM; i++)
				{
					if (gridX[i] > px)
					{
						cellx = i;
						break;
					}
				}
			}
			if (py > gridYMin)
			{
				for (int i = 0; i < gridY2.Length; i++)
				{
					if (gridY2[i] > py)
					{
						celly = i;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Only checks that the coordinates lie inside the MAXDIM grid; it does not look for a cell
		/// there.
		/// </summary>
		public bool CellExists(int x, int y)
		{
			return x >= 0 && x < MAXDIM && y >= 0 && y < MAXDIM;
		}

		public static int SnapX(int x)
		{
			// Integer division rounds toward zero, so 21 snaps to 16 and -3 snaps to 0.
			return (x / SNAPX) * SNAPX;
		}

		public static void SortPoints(ref int x1, ref int y1, ref int x2, ref int y2)
		{
			if (x1 > x2)
			{
				int xx = x1;
				x1 = x2;
				x2 = xx;
			}
			if (y1 > y2)
			{
				int yy = y1;
				y1 = y2;
				y2 = yy;
			}
		}

		/// <summary>
		/// Rectangles overlap when their half-open ranges overlap on both axes; a cell ending at
		/// column 5 does not occupy a region starting at 5.
		/// </summary>
		public bool CellIsOccupied(int x, int y, int spanx, int spany)
		{
			foreach (CellController cc in cells)
			{
				if (cc.CellDef.GridX < x + spanx && cc.CellDef.GridX + cc.CellDef.SpanX > x && cc.CellDef.GridY < y + spany && cc.CellDef.GridY + cc.CellDef.SpanY > y)
				{
					return true;
				}
			}
			return false;
		}

		public bool CellIsOccupied(int cellx, int celly)
		{
			return this.FindCellController(cellx, celly) != null;
		}

		/// <summary>
		/// Returns the first covering cell in the list's current order, or null when the point is
		/// empty.
		/// </summary>
		public CellController FindCellController(int cellx, int celly)
		{
			foreach (CellController cc in cells)
			{
				if (cc.CellDef.GridX <= cellx && cc.CellDef.GridX + cc.CellDef.SpanX > cellx && cc.CellDef.GridY <= celly && cc.CellDef.GridY + cc.CellDef.SpanY > celly)
				{
					return cc;
				}
			}
			return null;
		}

		#region data & paint
		/// <summary>
		/// Cells are initialised in reading order, and each one gets a 1-based running userIndex;
		/// the first failure stops the loop and returns false.
		/// </summary>
		public bool InitData(DataManager dm, NutBase owningNut, AxDataTable table, int nestLevel)
		{
			this.lastPackYForPaintRow = null;
			cells.Sort(new Comparison<CellController>(compareCellsByGridOrder));
			try
			{
				int userIndex = 0;
				foreach (CellController cc in this.Cells)
				{
					if (!cc.InitData(dm, nutGroup, owningNut, table, isForPrint, nestLevel, ++userIndex))
					{
						return false;
					}
				}
				return true;
			}
			finally
			{
				// restore
				cells.Sort(new Comparison<CellController>(compareCellsBySpanY));
			}
		}

		/// <summary>
		/// Height this row needs: the bottom edge of the last packed line, or gridYMin when there
		/// are no lines.
		/// </summary>
		public int Measure(DataRow row, int pageBreakEveryY, int thisBandY, int nextPageWhiteY, int lastPageMaxY, bool allowshortcircuit)
		{
			int[] gridYRowP, gridYRowH;
			this.packYForPaint(row, allowshortcircuit, pageBreakEveryY, thisBandY, nextPageWhiteY, lastPageMaxY, out gridYRowP, out gridYRowH);
			if (this.yCount != 0) return gridYRowP[yCount - 1];
			else return this.gridYMin;
		}

		/// <summary>
		/// Starts from the design layout and grows rows to fit what each cell measures for this
		/// row. P holds the cumulative bottom edges and H holds the per-line heights.
		/// </summary>
		protected void packYForPaint(DataRow row, bool allowShortCircuit, int pageBreakEveryY, int thisBandY, int nextPageWhiteY, int lastPageMaxY, out int[] gridYRowP, out int[] gridYRowH)
		{
			#region short-circuit if caching via lastPackYForPaintRow
			// The cache is matched only by row reference, not by the paging arguments, so it is
			// best bypassed when those change for the same row.
			if (allowShortCircuit && lastPackYForPaintRow == row && this.lastPackYForPaintResultP != null)
			{
				gridYRowP = lastPackYForPaintResultP;
				gridYRowH = lastPackYForPaintResultH;
				return;
			}
			#endregion short-circuit
			#region gather initial values
			gridYRowP = new int[yCount]; gridYRowH = new int[yCount];
			if (this.yCount == 0) return;
			Array.Copy(this.gridY, gridYRowP, this.yCount);
			// H is rebuilt from the design edges: for example edges 0,0,12,52 give heights
			// 0,0,12,40.
			gridYRowH[0] = gridYRowP[0];
			for (int i = 1; i < this.yCount; i++)
			{
				gridYRowH[i] = gridYRowP[i] - gridYRowP[i - 1];
			}
			#endregion gather
			#region prepare groups by y, then loop and measure; process until no more pagebreaks requested
			// Groups are built lazily and reused until PackY clears them.
			if (this.yCellGroups == null) buildYCellGroups();
			foreach (YCellGroup ycg in yCellGroups)
			{
				bool haveAppliedPagebreakYet = false;
				bool haveWrappedCells;
				do // repeat for current y group as long as we ask for pagebreaks
				{
					// calculate our position in the page before measuring any cells
					int thisPageY = isForPrint ? (thisBandY + gridYRowP[ycg.GridY - 1]) % pageBreakEveryY : 0;
					int fromend = pageBreakEveryY - thisPageY;
					haveWrappedCells = false;
					foreach (CellController cc in ycg.Cells)
					{
						int newsizetotal;
						bool nonewpage;
						int newsize = cc.Measure(row, pageBreakEveryY, thisPageY, nextPageWhiteY, lastPageMaxY, out newsizetotal, out nonewpage);
						int curCellGY = cc.CellDef.GridY;
						int curCellSpanY = cc.CellDef.SpanY;
						// Space the cell currently has, from the top of its first line to the
						// bottom of its last.
						int oldsize = gridYRowP[curCellGY + curCellSpanY - 1] - gridYRowP[curCellGY - 1];
						if (newsize > oldsize)
						{
							// Growth goes into the cell's last line, and every edge from there
							// down moves with it.
							gridYRowH[curCellGY + curCellSpanY - 1] += newsize - oldsize;
							addToRange(gridYRowP, curCellGY + curCellSpanY - 1, newsize - oldsize);
						}
						// A cell that cannot stay on this page pushes its whole group to the next
						// page once. With fromend 50 and nextPageWhiteY 20, the group top moves
						// down by 70.
						if (this.isForPrint && !nonewpage && !haveAppliedPagebreakYet)
						{
							haveWrappedCells = true;
							haveAppliedPagebreakYet = true;
							int addition = fromend + nextPageWhiteY;
							addToRange(gridYRowP, ycg.GridY - 1, addition);
							// Lines from the group onward return to their design heights, and the
							// group is measured again from its new position; the break flag makes
							// this happen at most once per group.
							for (int j = ycg.GridY; j < this.yCount; j++)
							{
								gridYRowH[j] = gridY[j] - gridY[j - 1];
								gridYRowP[j] = gridYRowP[j - 1] + gridYRowH[j];
							}
							break;
						}
					}
				} while (haveWrappedCells);
			}
			#endregion prepare and loop
			lastPackYForPaintResultP = gridYRowP;
			lastPackYForPaintResultH = gridYRowH;
			lastPackYForPaintRow = row;
		}

		protected List<YCellGroup> yCellGroups = null;
		/// <summary>
		/// Splits the rows into groups that start at a line which no cell crosses from above, so
		/// cells spanning several rows are measured together with the rows they cover.
		/// </summary>
		protected void buildYCellGroups()
		{
			yCellGroups = new List<YCellGroup>();

			bool[] anyGridYIsSpannedByCell = new bool[this.yCount];
			// process all cells by spans, locate unspanned cells
			foreach (CellController cc in cells)
			{
				int y = cc.CellDef.GridY;
				int span = cc.CellDef.SpanY;
				// The loop stops one short of the span end, so line indices here are one below
				// GridY and a group begins at the line after.
				for (int j = y; j < y + span - 1; j++)
				{
					// A true entry at j means some cell continues from line j into line j+1.
					anyGridYIsSpannedByCell[j] = true;
				}
			}
			// create groups, initially for single lines
			for (int i = 0; i < this.yCount - 1; i++)
			{
				if (!anyGridYIsSpannedByCell[i])
				{
					// Example: A at GridY 2 with span 2, B at 3 and C at 4, with yCount 5. Only
					// entry 2 is set, so groups start at 1, 2 and 4; A and B join group 2, C joins
					// group 4, and the empty group 1 is removed.
					yCellGroups.Add(new YCellGroup(i + 1));
				}
			}
			int cntUsed = yCellGroups.Count;
			int cellsUsed = 0;
			// classify any cells into these groups
			foreach (CellController cc in cells)
			{
				int y = cc.CellDef.GridY;
				// Each cell goes to the last group that starts at or before its row.
				for (int j = cntUsed - 1; j >= 0; j--)
				{
					if (y >= yCellGroups[j].GridY)
					{
						yCellGroups[j].Cells.Add(cc);
						cellsUsed++;
						break;
					}
				}
			}
			// A cell placed above the first group would not be counted; the exception stops
			// packing with a layout that leaves cells out.
			if (cellsUsed != cells.Count)
			{
				throw new Exception("internal 4pwci");
			}
			// remove emptied out groups
			for (int i = yCellGroups.Count - 1; i >= 0; i--)
			{
				if (yCellGroups[i].Cells.Count == 0)
				{
					yCellGroups.RemoveAt(i);
				}
			}
		}
		/// <summary>
		/// A row where a group starts, and the cells measured as one unit from there.
		/// </summary>
		protected class YCellGroup
		{
			public int GridY;
			public List<CellController> Cells = new List<CellController>();
			public YCellGroup(int gy)
			{
				GridY = gy;
			}
		}

		/// <summary>
		/// starting at index startAt, we increase every index in array a by delta
		/// </summary>
		protected static void addToRange(int[] a, int startAt, int delta)
		{
			for (int i = a.Length - 1; i >= startAt; i--)
			{
				a[i] += delta;
			}
		}

		/// <summary>
		/// Cell rectangle for this row's packed heights, moved by the band's location.
		/// </summary>
		public Rectangle CalcCellRect(CellController cc, DataRow row, Rectangle bandRect)
		{
			int[] gridYRowP, gridYRowH;
			this.packYForPaint(row, true, 0, 0, 0, 0, out gridYRowP, out gridYRowH);
			return calcCellRect(cc, gridYRowP, gridYRowH, bandRect);
		}

		protected Rectangle calcCellRect(CellController cc, int[] gridYRowP, int[] gridYRowH, Rectangle bandRect)
		{
			int cellx = cc.CellDef.GridX;
			int celly = cc.CellDef.GridY;
			int spanx = cc.CellDef.SpanX;
			int spany = cc.CellDef.SpanY;

			// gridX and gridYRowP are cumulative and 1-indexed, i.e. they're the BOTTOM or RIGHT of a given cell
			int left = cellx == 0 ? this.gridXMin : gridX[cellx - 1];
			int right = gridX[cellx + spanx - 1];
			int top = celly == 0 ? this.gridYMin : gridYRowP[celly - 1];
			// The bottom comes from the second-to-last edge plus the last line's height, not from
			// P. This way space that a page break adds to positions (but not to heights) stays out
			// of the cell just above it.
			int secondToBottom = spany <= 1 ? top : gridYRowP[celly + spany - 2];
			int bottom = secondToBottom + gridYRowH[celly + spany - 1];
			Rectangle dirtyrc = Rectangle.FromLTRB(left, top, right, bottom);
			dirtyrc.Offset(bandRect.Location);
			return dirtyrc;
		}

		/// <summary>
		/// Moves through the focusable cells: data cells with a column, nested lists, and cells
		/// with a hyperlink.
		/// </summary>
		public CellController NextCell(CellController startFrom, bool backwards, bool gridStyle, bool wraparound)
		{
			// init the focusablecells array
			if (focusableCells == null)
			{
				focusableCells = new List<CellController>();
				foreach (CellController cc in cells)
				{
					if (cc is DataCellController && ((CellData)cc.CellDef).Col != null ||
						cc is NestedListCellController ||
						cc.CellDef.Hyperlink != null)
						focusableCells.Add(cc);
				}
				if (gridStyle) focusableCells.Sort(new Comparison<CellController>(compareCellsByGridOrder));
				else focusableCells.Sort(new Comparison<CellController>(compareCellsByCardOrder));
			}
			// With no start cell, forward begins at the first cell and backward at the last. A
			// start cell that is not in the list gives -1, so forward goes to the first cell.
			int curpos = backwards ? focusableCells.Count : -1;
			if (startFrom != null) curpos = focusableCells.IndexOf(startFrom);
			// move the pointer
			if (backwards)
			{
				if (--curpos < 0)
				{
					if (wraparound) curpos = focusableCells.Count - 1;
				}
			}
			else
			{
				if (++curpos >= focusableCells.Count)
				{
					if (wraparound) curpos = 0;
				}
			}
			// Without wraparound, stepping off either end returns null.
			return curpos < 0 || curpos >= focusableCells.Count ? null : focusableCells[curpos];
		}

		// if xxxCellSelected we paint selected text on entire band
		// if mouseSelRect is not null we also paint selection rect where cells overlap it
		public void Paint(Graphics g, Rectangle bandRect, Rectangle visibleRect, DataRow row, Brush backgroundBrush, CellController selectedCell, bool allCellsSelected, AxParameterShed paramShed, bool showSelection, bool showMenuDot, int pageBreakEveryY, int thisBandY, int nextPageWhiteY, int lastPageMaxY)
		{
			int[] gridYRowP, gridYRowH;
			// Rows are packed for this data row before any cell is placed, and the row-keyed cache
			// makes repeated paints of the same row cheap.
			packYForPaint(row, true, pageBreakEveryY, thisBandY, nextPageWhiteY, lastPageMaxY, out gridYRowP, out gridYRowH);
			if (gridYRowP.Length == 0) return;
			Rectangle actualVisibleRect = visibleRect; // if we're not sticky, the real visible rect for normal-Y is this
			if (!this.isForPrint && this.StickyMargin > 0 && yCount > 0) // modify when scrolled so that sticky bit is taken from visiblerect
			{
				// Bottom edge of the last sticky line; max counts the two leading lines plus
				// StickyMargin rows, limited to yCount.
				int max = Math.Min(yCount, this.StickyMargin + 2);
				int stickyoffs = gridYRowP[max - 1];
				// Rows that scroll normally are clipped below the sticky strip, so they never show
				// under it.
				actualVisibleRect.Y += stickyoffs; // cut the sticky part OFF of the top of the visiblerect
				actualVisibleRect.Height -= stickyoffs;
			}
			#region paint cell contents
			foreach (CellController cc in this.cells)
			{
				Rectangle totalCellRect = this.calcCellRect(cc, gridYRowP, gridYRowH, bandRect);
				// Sticky rows clip against the whole visible area and all other rows against the
				// reduced one.
				Rectangle thisVisibleRect = System.Drawing.Rectangle.Intersect(totalCellRect, (cc.CellDef.GridY < this.StickyMargin + 2 ? visibleRect : actualVisibleRect));
				int cellYDistFromTop = thisBandY + (cc.CellDef.GridY == 0 ? this.gridYMin : gridYRowP[cc.CellDef.GridY - 1]);
				if (!thisVisibleRect.IsEmpty)
				{
					// The menu dot is drawn only on the single selected cell, never when the whole
					// band is selected.
					bool cellIslit = (cc == selectedCell) ? true : allCellsSelected;
					cc.Paint(g, totalCellRect, thisVisibleRect, row, false, cellIslit,
						showMenuDot && cellIslit != false && !allCellsSelected,
						paramShed, showSelection, showMenuDot,
						pageBreakEveryY, cellYDistFromTop, nextPageWhiteY, lastPageMaxY);
				}
			}
			#endregion paint cell contents
			#region paint background where sticky extends over visiblerect (as sticky bits are cut from visiblerect at all times)
			// When the band's top has scrolled above the view, the sticky rows are drawn again at
			// the top of the visible area over a background fill.
			if (!this.isForPrint && this.StickyMargin > 0 &&
				bandRect.Y < visibleRect.Y && yCount > 0)
			{
				int max = Math.Min(yCount, this.StickyMargin + 2);
				int stickycutoffposition = gridYRowP[max - 1];
				int deltyfromscroll = visibleRect.Y - bandRect.Y;
				Rectangle stickybkgrc = bandRect;
				stickybkgrc.Y = visibleRect.Y;
				stickybkgrc.Height = stickycutoffposition;
				stickybkgrc.Intersect(bandRect);
				g.SetClip(stickybkgrc);
				g.FillRectangle(backgroundBrush, stickybkgrc);
				#region paint cell contents
				foreach (CellController cc in this.cells)
				{
					if (cc.CellDef.GridY < max)
					{
						Rectangle totalCellRect = this.calcCellRect(cc, gridYRowP, gridYRowH, bandRect);
						// Shifting by the scroll distance moves the sticky cells from their place
						// in the band to the top of the view.
						totalCellRect.Offset(0, deltyfromscroll);
						Rectangle thisVisibleRect = System.Drawing.Rectangle.Intersect(totalCellRect, stickybkgrc);
						if (!thisVisibleRect.IsEmpty)
						{
							// The pinned copy is drawn without selection and without paging
							// values.
							cc.Paint(g, totalCellRect, thisVisibleRect, row, false, false, false, paramShed, showSelection, showMenuDot,
								0, 0, 0, 0);
						}
					}
				}
				#endregion paint cell contents
			}
			#endregion
		}
		#endregion data & paint
	}
	public class ListBandController : BandController
	{
		public ListBandController(Band band, Font font, bool initCells, INestedScrollBarProvider nsbp, bool bandEditMode, bool isForPrint, NutGroup nutGroup)
			: base(band, font, initCells, nsbp, bandEditMode, isForPrint, nutGroup)
		{
		}
		/// <summary>
		/// List cells get this band's print flag; the nsbp argument is ignored in favour of the
		/// stored provider.
		/// </summary>
		protected override CellController createCellController(CellBase celldef, INestedScrollBarProvider nsbp, bool bandEditMode)
		{
			return ListCellController.CreateForList(this, celldef, this.isForPrint, nestedScrollBarProvider, bandEditMode, this.nutGroup);
		}
	}

	public class ReportBandController : BandController
	{
		public ReportBandController(Band band, Font font, bool initCells, INestedScrollBarProvider nsbp, bool bandEditMode, bool isForPrint, NutGroup nutGroup)
			: base(band, font, initCells, nsbp, bandEditMode, isForPrint, nutGroup)
		{
		}
		/// <summary>
		/// Report cells are created without a print flag.
		/// </summary>
		protected override CellController createCellController(CellBase celldef, INestedScrollBarProvider nsbp, bool bandEditMode)
		{
			return ReportCellController.CreateForReport(this, celldef, nestedScrollBarProvider, bandEditMode, this.nutGroup);
		}
	}

	public class SlateBandController : BandController
	{
		public SlateBandController(Band band, Font font, bool initCells, INestedScrollBarProvider nsbp, bool bandEditMode, bool isForPrint, NutGroup nutGroup)
			: base(band, font, initCells, nsbp, bandEditMode, isForPrint, nutGroup)
		{
		}
		/// <summary>
		/// Slate cells are always created with false for the flag passed in that position.
		/// </summary>
		protected override CellController createCellController(CellBase celldef, INestedScrollBarProvider nsbp, bool bandEditMode)
		{
			return CellController.CreateForSlateOrReport(this, celldef, false, nestedScrollBarProvider, bandEditMode, this.nutGroup);
		}

		/// <summary>
		/// Places each cell's control inside its packed rectangle for this row, shrunk by the
		/// cell's effective insets on all four sides.
		/// </summary>
		public void ShowControls(DataRow row, Control parent, IListEditPanelOwner callbackObj, Rectangle bandRect)
		{
			int[] gridYRowP, gridYRowH;
			this.packYForPaint(row, true, 0, 0, 0, 0, out gridYRowP, out gridYRowH);
			foreach (CellController cc in cells)
			{
				Rectangle vr = this.calcCellRect(cc, gridYRowP, gridYRowH, bandRect);
				vr.X += cc.LeftInsetEff;
				vr.Width -= cc.LeftInsetEff + cc.RightInsetEff;
				vr.Y += cc.TopInsetEff;
				vr.Height -= cc.TopInsetEff + cc.BottomInsetEff;
				cc.ShowControl(parent, callbackObj, vr);
			}
		}
	}
}
