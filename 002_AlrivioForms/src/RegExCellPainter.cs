/*
 * Edits a string column through a TextEdit with a regular-expression mask taken from the single
 * tail value of a "regex" control clause. Input that breaks the pattern makes the editor beep.
 * Length is capped from the column, and a "case" column property of U forces upper case.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Drawing;

using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;

using Alrivio.Util;


namespace Alrivio.Forms {
	public class RegExCellPainter : DataCellPainter {
        protected DevExpress.XtraEditors.TextEdit ctrl;

        public RegExCellPainter(CellData celldef, DataCellController cc, DataColumn col, bool readOnly, string regex, Font font) : base(celldef, cc, col,font) {
            ctrl = new DevExpress.XtraEditors.TextEdit();
            // A negative MaxLength, which DataColumn uses for no limit, becomes Int32.MaxValue.
            ctrl.Properties.MaxLength = col.MaxLength<0 ? Int32.MaxValue : col.MaxLength;
            ctrl.Properties.ReadOnly = readOnly;
            if (AxDataTable.GetColumnProperty(col,"case")=="U")
                ctrl.Properties.CharacterCasing = CharacterCasing.Upper;
            ctrl.Properties.Appearance.TextOptions.HAlignment = CellPainter.AlignmentToDevEx(celldef.Alignment);
            ctrl.Properties.MaskData.MaskType = MaskType.Regular;
            ctrl.Properties.MaskData.EditMask = regex;
            ctrl.Properties.MaskData.BeepOnError = true;
        }

        public override Control Control {
            get {
                return ctrl;
            }
        }

        public override void ShowControl(Control parent, Rectangle bounds) {
            // The editor is made at least two pixels taller than the cell and at least the font
            // height plus four. For example, a 14-pixel cell with a 13-pixel font gives max(16,
            // 17) = 17.
            bounds.Height = Math.Max(bounds.Height + 2, ctrl.Font.Height + 4);
            positionEditor(ctrl, parent, bounds, 0, -2);
        }

        public override void PopulateControl(DataRow row) {
            ctrl.Text = row[column].ToString();
            // The caret goes to the start and the view scrolls there, so a long value shows its
            // beginning.
            ctrl.Select(0,0);
            ctrl.ScrollToCaret();
        }

        public override bool SaveValue(DataRow row) {
            // check for equality, but IGNORE type (string)... databases DON'T.
            if (row[column].Equals(ctrl.Text))
                return false;
            row[column] = ctrl.Text;
            return true;
        }
    }
}
