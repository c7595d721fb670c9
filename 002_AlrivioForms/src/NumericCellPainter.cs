/*
 * Edits a numeric column with a SpinEdit. PopulateControl puts the raw row value into the editor.
 * SaveValue compares the editor's decimal Value with the row, and writes it back only when it
 * differs.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Drawing;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors;

namespace Alrivio.Forms {
	public class NumericCellPainter : DataCellPainter {
        protected SpinEdit ctrl;

        public NumericCellPainter(CellData celldef, DataCellController cc, DataColumn col, bool readOnly, Font font) : base(celldef, cc, col, font) {
            ctrl = new SpinEdit();
            ctrl.Properties.Appearance.TextOptions.HAlignment = CellPainter.AlignmentToDevEx(celldef.Alignment);
            ctrl.Properties.ReadOnly = readOnly;
            // Floating-point entry is enabled only for float, double and decimal columns. Integer
            // types get whole-number spinning.
            ctrl.Properties.IsFloatValue = (col.DataType == typeof(float) || col.DataType == typeof(double) || col.DataType == typeof(decimal));
        }

        public override Control Control {
            get {
                return ctrl;
            }
        }

        public override void ShowControl(Control parent, Rectangle bounds) {
            positionEditor(ctrl, parent, bounds, 0, -2);
        }

        public override void PopulateControl(DataRow row) {
            // A DBNull value is handed to the editor unchanged.
            ctrl.EditValue = row[column];
            ctrl.SelectAll();
        }

        public override bool SaveValue(DataRow row) {
            // Values are compared as decimal so that, for example, int 5 and decimal 5 count as
            // unchanged. A DBNull value always counts as changed.
            if (!(row[column] is DBNull) && Convert.ToDecimal(row[column]).Equals(ctrl.Value))
                return false;

            row[column] = ctrl.Value;
            return true;
        }
    }
}
