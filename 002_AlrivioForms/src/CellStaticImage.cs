using System;
using System.Drawing;

namespace Alrivio.Forms {
	/// <summary>
	/// A fixed image, stored inside the nut.
	/// </summary>
	[Serializable]
	public class CellStaticImage : CellBase {
		public Image Image;

		public override string ToString() {
			return "Image";
		}
	}
}
