/*
 * Puts a data-bound cell into a list band: in band edit mode it shows a label with the
 * definition's text. Once InitData runs, it looks up the bound column and builds a DataCellPainter
 * from the definition and column. That painter then does both measuring and painting. With no
 * painter, measuring falls back to the base controller and nothing is painted.
 */
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Alrivio.Util;

namespace Alrivio.Forms
{
	public class DataCellController : ListCellController {
		public DataCellController (BandController bc, CellBase def, bool isForPrint,
		 bool bandEditMode) : base (bc, def, isForPrint) {
			CellData cellDef = (CellData) def;
			if (bandEditMode) {
				DesignControl = new Label();
				DesignControl.Text = cellDef.ToString();
				SetupControl();
			}
		}

		/// <summary>
		/// Set only by InitData: true when a painter exists and the bound column is not read-only.
		/// A cell with no column name, or a name the table lacks, is never editable.
		/// </summary>
		private bool editable;
		public DataCellPainter Painter;
		public override void SetupControl() {
			base.SetupControl();
			if (Painter != null) 
				setupControl (Painter.Control);
		}
		public bool EditControlExists { get { return (Painter != null); }}
		public bool Editable { get { return editable; }}

		public override bool InitData (DataManager dm,
		 NutGroup nutGroup, NutBase owningNut,
		 AxDataTable table, bool isForPrint, int nestLevel, int taborder) {
			CellData cellDef = (CellData) CellDef;
			DataColumn dc = null;
			if (cellDef.Col != null && cellDef.Col.Length > 0) {
				dc = ((DataTable) table).Columns[cellDef.Col];
			}
			// Starts as read-only, so a cell whose column cannot be found is treated as
			// display-only.
			bool readOnly = true;
			if (dc != null) {
				readOnly = AxDataTable.GetReadOnly (dc);
			}
			Painter = DataCellPainter.CreateFromCellData (cellDef, this, dc, readOnly, Font, 
				(nutGroup == null) ? null : nutGroup.MainPond, nutGroup);
			editable = (Painter != null) && ! readOnly;
			return base.InitData (dm, nutGroup, owningNut,  table, isForPrint, nestLevel, taborder);
		}
		public override int Measure (DataRow row,
									 int pageBreakEveryY, int thisCellY,
									 int nextPageWhiteY, int lastPageMaxY,
									 out int heightPlus, out bool fitsOnPage) {

			if (Painter == null)
				return base.Measure (row, 
				 pageBreakEveryY, thisCellY, nextPageWhiteY, lastPageMaxY,
				 out heightPlus, out fitsOnPage);
			// Painter content height plus the effective insets, e.g. 14 + 2 + 2 = 18.
			// measureMaxLines may then adjust it and report the extra in heightPlus.
			int cellHeight = Painter.MeasureContents (row, isForPrint, Font);
			cellHeight += TopInsetEff + BottomInsetEff;
			measureMaxLines (ref cellHeight, out heightPlus);
			measureFitsOnPage (cellHeight, pageBreakEveryY, thisCellY, nextPageWhiteY,
			  lastPageMaxY, out fitsOnPage);
			return cellHeight;
		}

		protected override void paintContents (Graphics g, Rectangle cellRect, 
		 Rectangle dataRect, Rectangle visibleRect, DataRow row) {
			if (Painter != null)
				Painter.Paint (g, cellRect, dataRect, visibleRect, row, isForPrint);
		}
	}
}
