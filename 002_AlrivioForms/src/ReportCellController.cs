using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Alrivio.Data;
using Alrivio.Util;

namespace Alrivio.Forms
{
	public abstract class ReportCellController : CellController
	{
		public static CellController CreateForReport(BandController bc, CellBase celldef, INestedScrollBarProvider nsbp, bool bandEditMode, NutGroup nutGroup)
		{
			CellController targetCellController = null;
            // Only a nest cell whose link resolves to a list gets the list controller; all others
            // use the standard cells.
            if (celldef is CellNest
                && celldef.Hyperlink != null
                && celldef.Hyperlink.Target.Resolve(nutGroup, null) as ListNut != null
                )
            {
                targetCellController = (CellController)new ReportListCellController(bc, celldef, true, bandEditMode);
            }

            if (targetCellController != null)
            {
                targetCellController.NestedScrollBarProvider = nsbp;
                return targetCellController;
            }
            else
            {
                return CreateForSlateOrReport(bc, celldef, true, nsbp, bandEditMode, nutGroup);
            }
		}

		protected ReportCellController(BandController bc, CellBase def, bool isForPrint)
		: base(bc, def, isForPrint)
		{
		}
	}

	public class ReportListCellController : ReportCellController
	{
		protected ListController nestedList;

		public ReportListCellController(BandController bc, CellBase def, bool isForPrint, bool bandEditMode)
		: base(bc, def, isForPrint)
		{
			if (bandEditMode)
			{
				this.DesignControl = new Label();
				this.DesignControl.Text = def.ToString();
				SetupControl();
			}
		}

		public override bool InitData(DataManager dm, NutGroup nutGroup, NutBase owningNut, AxDataTable table, bool isForPrint, int nestLevel, int taborder)
		{
			// A missing link or a target that is not a list is not an error; the cell stays
			// without a nest.
			if (CellDef.Hyperlink == null)
			{
				return true;
			}
			ListNut nest = CellDef.Hyperlink.Target.Resolve(nutGroup, owningNut) as ListNut;
			if (nest == null)
			{
				return true;
			}
			//re-srv: if the nested data is coming from a different table, the parentage of
			//the data nuts is the same, so they are not checking cycles.
			//Probably won't be a problem, because won't have a wrecking effect, just extra queries.
			NutDataSource ds = nest.DataSource;
			if (CellDef.Hyperlink.DataSourceOverride != null)
			{
				ds = CellDef.Hyperlink.DataSourceOverride;
			}
			DataManager childDataManager = DataManager.CreateFromDataSource(ds, owningNut, dm.ParameterShed, null, nutGroup);
			// The embedded list gets a scroll provider with no scroll bars of its own.
			NullNestedScrollBarProvider scrollProvider = new NullNestedScrollBarProvider();
			nestedList = new ListController(nest, nutGroup, childDataManager, ds.TableName, Font, true, scrollProvider);
			bool ok = nestedList.InitTopData();
			// Runs after the child list has loaded; its result is ignored and only the child load
			// result is returned.
			base.InitData(dm, nutGroup, owningNut, table, isForPrint, nestLevel, taborder);
			return ok;
		}

		public DataManager ChildDataManager
		{
			get
			{
				if (nestedList == null)
				{
					return null;
				}
				return nestedList.DataManager;
			}
		}

		protected override void paintContents(Graphics g, Rectangle cellRect, Rectangle dataRect, Rectangle visibleRect, DataRow row)
		{
			//background, borders and text done separately
			//ListCells don't use textalign or wordwrap
		}

		public override int Measure(DataRow row, int pageBreakEveryY, int thisCellY, int nextPageWhiteY, int lastPageMaxY, out int heightPlus, out bool fitsOnPage)
		{
			//re srv: Don't recurse for 2 reasons - wd give bad results, and may not need it -
			// the nest may just be a hyperlink (fields or query string).
			if (CellDef.Hyperlink == null || nestedList == null || CellDef.Hyperlink.LinkMode != CellLinkMode.Embed)
			{	//ask the base, which doesn't know about nests, but pass the parameters thru
				int x = base.Measure(row, pageBreakEveryY, thisCellY, nextPageWhiteY, lastPageMaxY, out heightPlus, out fitsOnPage);
				return x;
			}
			// The nest is measured inside the cell's insets: it starts TopInsetEff below the cell
			// top and must stop BottomInsetEff above the last page limit, so page breaks inside
			// the sub-report line up with the cell's content area.
			int y = nestedList.measureGroup(row, null, pageBreakEveryY, thisCellY + TopInsetEff, nextPageWhiteY, lastPageMaxY - this.BottomInsetEff);
			// Adds the insets back so the returned height covers the whole cell, e.g. nest 200
			// with insets 4 and 6 gives 210 before the line cap.
			y += TopInsetEff + BottomInsetEff;
			measureMaxLines(ref y, out heightPlus);
			// Always reported as fitting, since the nested measure already accounts for the page
			// breaks it crosses.
			fitsOnPage = true;
			return y;
		}

		protected override bool paintNestedData(Graphics g, Rectangle visibleRect, Rectangle origDataRect, Rectangle scrolledDataRect, DataRow row, bool showSelection, bool showMenuDot, int pageBreakEveryY, int thisCellY, int nextPageWhiteY, int lastPageMaxY)
		{
			// Returning false leaves the nested area unpainted by this cell, matching the fallback
			// in Measure.
			if (CellDef.Hyperlink == null || nestedList == null || CellDef.Hyperlink.LinkMode != CellLinkMode.Embed)
			{
				return false;
			}
			// An unset fill colour paints the sub-report on white.
			Brush fillBrush = new SolidBrush(CellDef.FillColor == Color.Empty ? Color.White : CellDef.FillColor);
			// Uses the same inset offsets as Measure so the painted rows land where they were
			// measured; drawing is clipped to the visible part of the original data rect.
			nestedList.Paint(g, scrolledDataRect, Rectangle.Intersect(visibleRect, origDataRect), row, fillBrush, showSelection, showMenuDot, pageBreakEveryY, thisCellY + TopInsetEff, nextPageWhiteY, lastPageMaxY - this.BottomInsetEff);
			fillBrush.Dispose();
			return true;
		}
	}
}
