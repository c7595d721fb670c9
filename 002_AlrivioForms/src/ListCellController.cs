/*
 * Chooses the controller for a list cell by the runtime type of its definition. Data and prompt
 * cells, and nest cells whose hyperlink target resolves to a ListNut, get list-specific
 * controllers with the scroll bar provider attached. Every other case, including nest cells
 * linking elsewhere, is handed to CellController.CreateForSlateOrReport.
 */
using System.Windows.Forms;

using Alrivio.Util;

namespace Alrivio.Forms
{
	public abstract class ListCellController : CellController {
		public static CellController CreateForList (
			BandController bc, CellBase celldef,
			bool isForPrint, INestedScrollBarProvider nsbp,
			bool bandEditMode, NutGroup nutGroup
		) {
			CellController cellControl = null;
			if (celldef is CellData) {
				cellControl = new DataCellController (bc, celldef, isForPrint, bandEditMode);
			} else if (celldef is CellNest) {
				if (celldef.Hyperlink != null
				 && celldef.Hyperlink.Target.Resolve (nutGroup, null) is ListNut) {
					cellControl = new NestedListCellController (bc, celldef, isForPrint, bandEditMode);
				}
			} else if (celldef is CellPrompt) {
				cellControl = new PromptCellController (bc, celldef, isForPrint, bandEditMode);
			} // CellLabel is processed by base class
			if (cellControl != null) {
				cellControl.NestedScrollBarProvider = nsbp;
				return cellControl;
			}
			return CellController.CreateForSlateOrReport (bc, celldef, isForPrint, 
				nsbp, bandEditMode, nutGroup);
		}

		protected ListCellController (BandController bc, CellBase def, bool isForPrint) : base (bc, def, isForPrint) {}
	}
}
