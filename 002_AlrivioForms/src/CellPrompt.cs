using System;

namespace Alrivio.Forms {
	/// <summary>
	/// Shows the caption of column Col.
	/// </summary>
	[Serializable]
	public class CellPrompt : CellBase {
		public string Col;

		public override string ToString() {
			return "[" + Col + "]";
		}
	}
}
