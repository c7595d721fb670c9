using System;
using System.Drawing;

namespace Alrivio.Forms {
	/// <summary>
	/// One cell of a band: where it sits on the band's grid, how big it is and how it looks.
	/// Cells are stored with their nut as a BinaryFormatter blob and copied through the clipboard
	/// the same way, so the type and field names must stay as they are.
	/// </summary>
	[Serializable]
	public abstract class CellBase {
		/// <summary>
		/// Border width given to a new cell, and restored by "clear borders".
		/// </summary>
		public const int DEFAULTINSET = 1;

		// Top-left grid line; the cell covers GridX..GridX+SpanX-1 (end exclusive)
		public int GridX;
		public int GridY;
		public int SpanX = 1;
		public int SpanY = 1;
		// Width of the data area in pixels, and height in lines of the cell's font
		public int Width = 100;
		public int MinLines = 1;
		public int MaxLines = 0;	// 0 = no cap
		public ContentAlignment Alignment = ContentAlignment.TopLeft;
		public Font Font = null;	// null = the band's font
		public Color FontColor = Color.Black;
		// Color.Empty = not painted
		public Color FillColor = Color.Empty;
		public Color TopColor = Color.Empty;
		public Color RightColor = Color.Empty;
		public Color BottomColor = Color.Empty;
		public Color LeftColor = Color.Empty;
		public int TopInset = DEFAULTINSET;
		public int RightInset = DEFAULTINSET;
		public int BottomInset = DEFAULTINSET;
		public int LeftInset = DEFAULTINSET;
		public Hyperlink Hyperlink = null;

		/// <summary>
		/// A copy that shares no hyperlink (and so no nested nut) with this cell.
		/// </summary>
		public virtual CellBase Clone() {
			CellBase c = (CellBase) MemberwiseClone();
			if (Hyperlink != null)
				c.Hyperlink = Hyperlink.Clone();
			return c;
		}
	}
}
