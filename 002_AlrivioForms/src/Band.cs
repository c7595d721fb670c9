using System;
using System.Collections.Generic;
using Alrivio.Util;

namespace Alrivio.Forms {
	/// <summary>
	/// A grid of cells: a list's repeater or header, a report's template, a slate, a label.
	/// </summary>
	[Serializable]
	public class Band {
		public List<CellBase> Cells = new List<CellBase>();

		/// <summary>
		/// A copy with cells of its own.
		/// </summary>
		public Band Clone() {
			Band b = (Band) MemberwiseClone();
			b.Cells = new List<CellBase>();
			foreach (CellBase c in Cells)
				b.Cells.Add(c.Clone());
			return b;
		}

		/// <summary>
		/// Renames references to targetName in the cells' hyperlinks (targets and data source
		/// overrides) if doUpdate; returns whether any cell refers to targetName. Every cell is
		/// visited. Nested targets are bound to owner first, so changes inside them reach it.
		/// </summary>
		public bool TraverseUsedNuts(NutBase owner, string targetName, string newName, bool doUpdate) {
			bool ret = false;
			foreach (CellBase c in Cells) {
				Hyperlink hy = c.Hyperlink;
				if (hy == null)
					continue;
				if (hy.Target != null) {
					if (hy.Target.IsNested)
						hy.Target.Resolve(null, owner);
					ret |= hy.Target.TraverseReferences(targetName, newName, doUpdate);
				}
				if (hy.DataSourceOverride != null)
					ret |= hy.DataSourceOverride.TraverseReferences(targetName, newName, doUpdate);
			}
			return ret;
		}

		/// <summary>
		/// Replaces the AxisID oldID by newID in the cells' columns, expressions and hyperlinks;
		/// returns whether any changed.
		/// </summary>
		public bool TraverseAxisIDs(NutBase owner, string oldID, string newID) {
			bool ret = false;
			foreach (CellBase c in Cells) {
				CellData d = c as CellData;
				if (d != null) {
					ret |= AxUtil.UpdateAxisID(ref d.Col, oldID, newID, true);
					ret |= AxUtil.UpdateAxisIDInExpression(ref d.DisplayExpr, oldID, newID);
					ret |= AxUtil.UpdateAxisIDInExpression(ref d.DefaultExpr, oldID, newID);
				}
				if (c is CellPrompt)
					ret |= AxUtil.UpdateAxisID(ref ((CellPrompt)c).Col, oldID, newID, true);
				Hyperlink hy = c.Hyperlink;
				if (hy == null)
					continue;
				if (hy.Target != null) {
					if (hy.Target.IsNested)
						hy.Target.Resolve(null, owner);
					ret |= hy.Target.TraverseAxisIDs(oldID, newID);
				}
				if (hy.DataSourceOverride != null)
					ret |= hy.DataSourceOverride.TraverseAxisIDs(oldID, newID);
			}
			return ret;
		}
	}
}
