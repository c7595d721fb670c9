/*
 * A do-nothing INestedScrollBarProvider: the scroll position is always 0 and no scroll bar is
 * returned for any cell or row.
 */
using System.Data;
using System.Windows.Forms;
using System.Drawing;

namespace Alrivio.Forms {
	public class NullNestedScrollBarProvider : INestedScrollBarProvider {
		
		public int GetScrollPos(CellController cc, DataRow row, bool allowChange, Rectangle dataRect, Rectangle visibleRect, int maxValue) {
			return 0;
		}										 
		public VScrollBar GetScrollBar(CellController cc, DataRow row) {
			return null;
		}

	}
}
