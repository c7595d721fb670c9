using System;
using System.Collections.Specialized;

namespace Alrivio.Forms {
	/// <summary>
	/// Link from a cell to another nut (nested or by full name), with the arguments passed to it.
	/// </summary>
	[Serializable]
	public class Hyperlink {
		public NutBase.UsedNut Target;
		public CellLinkMode LinkMode;			// Embed = shown inside the cell
		public NameValueCollection Args;		// parameter name -> expression; may be null
		public bool ArgsIncludeParams;			// pass on all current parameters first
		public NutDataSource DataSourceOverride;	// replaces the target list's data source; may be null

		/// <summary>
		/// A copy that shares no target, data source or argument list with this one.
		/// </summary>
		public Hyperlink Clone() {
			Hyperlink h = (Hyperlink) MemberwiseClone();
			if (Target != null)
				h.Target = Target.Clone();
			if (DataSourceOverride != null)
				h.DataSourceOverride = DataSourceOverride.Clone();
			if (Args != null)
				h.Args = new NameValueCollection(Args);
			return h;
		}
	}
}
