/*
 * Draws a column heading in a list cell. InitData stores the caption of the DataTable column named
 * by the prompt definition. If that lookup throws, it asks the NutGroup to resolve a prompt for
 * the name instead. paintContents then draws the stored text with the cell's font, color and
 * alignment.
 */
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Alrivio.Util;

namespace Alrivio.Forms
{
	public class PromptCellController : ListCellController {
		public PromptCellController (BandController bc, CellBase def, bool isForPrint,
		 bool bandEditMode) : base (bc, def, isForPrint) {
			if (bandEditMode) {
				DesignControl = new Label();
				DesignControl.Text = def.ToString();
				SetupControl();
			}
		}
		private string promptText;
		public override bool InitData (DataManager dm,
		 NutGroup nutGroup, NutBase owningNut,
		 AxDataTable table, bool isForPrint, int nestLevel, int taborder) {
			base.InitData (dm, nutGroup, owningNut,  table, isForPrint, nestLevel, taborder);
			try {
				promptText = ((DataTable) table).Columns[
					((CellPrompt) CellDef).Col].Caption;
			} catch {
				// When designing from a query that returns no rows, no schema.
				// Sort of an edge case anyway, so just go the easy route:
				promptText = nutGroup.ResolvePrompt (((CellPrompt) CellDef).Col);
			}
			// Returns true regardless of what the base InitData returned.
			return true;
		}
		protected override void paintContents (Graphics g, Rectangle cellRect,
		 Rectangle dataRect, Rectangle visibleRect, DataRow row) {
			CellPainter.DrawString (g, promptText, Font,
			  ! isForPrint, CellDef, dataRect, visibleRect,
			  CellDef.FontColor, CellDef.Alignment, ! isForPrint);
		}
	}
}
