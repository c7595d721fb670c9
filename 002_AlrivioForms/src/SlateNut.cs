using System;
using System.Drawing.Printing;

using Alrivio.Util;

namespace Alrivio.Forms {
	[Serializable]
	public class SlateNut : NutBase {
		public Band Band = new Band();

		public AxParameterShed Parameters;
		/// <summary>
		/// Renames are applied only through the band's cells.
		/// </summary>
		public override bool TraverseReferences (string targetName, string newName, bool doUpdate) {
			// The concern here is really just about CellLabel (title referenced in Hyperlinks)
			return Band.TraverseUsedNuts (this, targetName, newName, doUpdate);
		}
		public override bool TraverseAxisIDs (string oldID, string newID) {
			// The concern here is really just about CellLabel (ID referenced in Hyperlinks)
			return Band.TraverseAxisIDs (this, oldID, newID);
		}

		/// <summary>
		/// The band is cloned separately so the copy does not share cells with the original.
		/// </summary>
		public override NutBase Clone () {
			SlateNut n = (SlateNut) base.Clone ();
			n.Band = Band.Clone ();
			return n;
		}
	}
}
