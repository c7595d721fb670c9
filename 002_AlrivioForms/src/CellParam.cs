using System;

namespace Alrivio.Forms {
	/// <summary>
	/// An editor for the parameter ParamName.
	/// </summary>
	[Serializable]
	public class CellParam : CellBase {
		public string ParamName;

		public override string ToString() {
			return ParamName == null ? "(parameter)" : "@" + ParamName;
		}
	}
}
