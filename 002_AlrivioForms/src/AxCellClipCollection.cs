using System.Collections.Generic;

namespace Alrivio.Forms
{
	/// <summary>
	/// Used by the grid controls to encapsulate a single copy buffer.
	/// </summary>
	[System.Serializable]
	public class AxCellClipCollection
	{
		protected List<CellBase> items = new List<CellBase>();

		/// <summary>
		/// Cells are stored relative to the base. For example, (5,3) with base (4,2) is kept as
		/// (1,1).
		/// </summary>
		public void Add(CellBase c, int xbase, int ybase)
		{
			// clone it so that if we later paste it we'll the template's
			// original location and not the last place we pasted it
			c = c.Clone();

			// make the cell coordinates start at 0.
			// thus a paste will place it where it wants.
			c.GridX -= xbase;
			c.GridY -= ybase;
		
			items.Add(c);
		}

		public void Clear()
		{
			items.Clear();
		}

		public CellBase[] GetAll(int xbase, int ybase)
		{
			// items are just a shell; change all their coordinates.
			// also, clone each item, since these are TEMPLATE items.
			CellBase[] result = new CellBase[items.Count];
			for (int i = 0; i < result.Length; i++)
			{
				// Cloning keeps the stored templates unchanged. With base (10,10), a stored (1,1)
				// comes back as (11,11).
				CellBase c = items[i].Clone();
				c.GridX += xbase;
				c.GridY += ybase;
				result[i] = c;
			}
			return result;
		}
	}
}
