using System;

namespace Alrivio.Forms {
	/// <summary>
	/// Placeholder for a nested list, sub-report or user-defined cell: the nut shown is the
	/// target of the cell's Hyperlink.
	/// </summary>
	[Serializable]
	public class CellNest : CellBase {
		public override string ToString() {
			if (Hyperlink == null || Hyperlink.Target == null)
				return "(nest)";
			if (Hyperlink.Target.IsNested)
				return "Nested Object";
			return "\"" + Hyperlink.Target.FullName + "\"";
		}
	}
}
