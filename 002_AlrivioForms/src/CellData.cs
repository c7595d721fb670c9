using System;

namespace Alrivio.Forms {
	/// <summary>
	/// A data cell (a column of the row) or a formula cell (DisplayExpr).
	/// </summary>
	[Serializable]
	public class CellData : CellBase {
		public string Col;
		public string Ctrl;			// control string; null = the column's display type
		public string DisplayExpr;
		public string DefaultExpr;	// value for new rows

		public override string ToString() {
			if (Col != null && Col.Length > 0)
				return Col;
			if (DisplayExpr != null && DisplayExpr.Length > 0)
				return "=" + DisplayExpr;
			return "(formula)";
		}
	}
}
