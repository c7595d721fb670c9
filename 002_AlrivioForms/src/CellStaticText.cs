using System;

namespace Alrivio.Forms {
	/// <summary>
	/// Fixed text (called CellLabel in some comments).
	/// </summary>
	[Serializable]
	public class CellStaticText : CellBase {
		public string Text;

		public override string ToString() {
			return Text == null ? "" : Text;
		}
	}
}
