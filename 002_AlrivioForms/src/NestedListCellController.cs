/*
 * Embeds a whole list inside a list cell. When the cell's hyperlink is in Embed mode and resolves
 * to a ListNut, InitData builds a nested ListController over that nut's data source and
 * initialises it one nest level deeper. Measure asks the nested list for its height for the given
 * row, and paintNestedData draws it into the cell. Both pass page limits moved inward by the
 * cell's top and bottom insets. Without an embedded list, both fall back to base behaviour and the
 * cell draws nothing of its own.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Alrivio.Util;

namespace Alrivio.Forms
{
	public class NestedListCellController : ListCellController {
		protected ListController nestedList;
		public NestedListCellController (BandController bc,
		 CellBase def, bool isForPrint, bool bandEditMode) : base (bc, def, isForPrint) {
			if (bandEditMode) {
				DesignControl = new Label();
				DesignControl.Text = def.ToString();
				SetupControl();
			}
		}

		public ListController NestedList { get { return nestedList; } }

		public override bool InitData (DataManager dm,
		 NutGroup nutGroup, NutBase owningNut,
		 AxDataTable table,
		 bool isForPrint, int nestLevel, int taborder) {
			if (CellDef.Hyperlink != null) {
				Hyperlink hlink = CellDef.Hyperlink;
				// The nestLevel < 6 check bounds recursion, so a list embedding itself stops after
				// a few levels. Past the cap nestedList stays null, and Measure and
				// paintNestedData take their base or false paths.
				if (hlink.LinkMode == CellLinkMode.Embed && nestLevel < 6) {
					NutBase ret = hlink.Target.Resolve (nutGroup, owningNut);
					if (ret is ListNut) {
						ListNut lnut = (ListNut) ret;
						if (lnut.DataSource == null
						 || ! lnut.DataSource.IsValid) {
							throw new Exception ("Invalid data source in nested list");
						}
						nestedList = new ListController (lnut, nutGroup, dm,
						 lnut.DataSource.TableName, Font,
						 isForPrint, NestedScrollBarProvider);
						nestedList.InitNestedData (table, nestLevel + 1);
					}
				}
			}
			return base.InitData (dm, nutGroup, owningNut,
		 		table, isForPrint, nestLevel, taborder);
		}

		protected override void paintContents (Graphics g, Rectangle cellRect,
		 Rectangle dataRect, Rectangle visibleRect, DataRow row) {
			// CellNest's just act as placeholders.
		}

		public override int Measure (DataRow row,
									 int pageBreakEveryY, int thisCellY,
									 int nextPageWhiteY, int lastPageMaxY,
									 out int heightPlus, out bool fitsOnPage)
			{
			if (CellDef.Hyperlink == null || nestedList == null
			 || CellDef.Hyperlink.LinkMode != CellLinkMode.Embed)
				return base.Measure (row, pageBreakEveryY,
				  thisCellY, nextPageWhiteY, lastPageMaxY, out heightPlus, out fitsOnPage);

			// The nested list measures from just below the top inset and must end above the bottom
			// inset, e.g. thisCellY 100 with inset 3 starts it at 103.
			int rowHeight = nestedList.measureGroup (row, null, pageBreakEveryY,
			 thisCellY + TopInsetEff, nextPageWhiteY,
			 lastPageMaxY - BottomInsetEff);
			rowHeight += TopInsetEff + BottomInsetEff;
			measureMaxLines (ref rowHeight, out heightPlus);
			// Reported as fitting whatever the height; only the nested list sees the page limits.
			fitsOnPage = true;
			return rowHeight;
		}

		protected override bool paintNestedData (Graphics g,
		  Rectangle visibleRect, Rectangle origDataRect, Rectangle scrolledDataRect,
		  DataRow row, bool showSelection, bool showMenuDot,
		  int pageBreakEveryY, int thisCellY, int nextPageWhiteY, int lastPageMaxY) {
			
			if (CellDef.Hyperlink == null || nestedList == null
			 || CellDef.Hyperlink.LinkMode != CellLinkMode.Embed)
				return false;

			// Background for the nested rows is the cell's fill color, or white when none is set.
			Brush whiteness = new SolidBrush (CellDef.FillColor == Color.Empty ?
 					Color.White : CellDef.FillColor);
			nestedList.Paint (g, scrolledDataRect,
			 Rectangle.Intersect (visibleRect, origDataRect), 
			 row, whiteness, showSelection, showMenuDot,
			 pageBreakEveryY, thisCellY + TopInsetEff, nextPageWhiteY,
			 lastPageMaxY - BottomInsetEff);
			whiteness.Dispose();
			return true;
		}
	}
}
