/*
 * Edits and draws a two-state cell whose column holds one of two configured values. The factory in
 * DataCellPainter passes true and false for bool columns, or the two tail strings of a "bool"
 * control clause for string columns. PopulateControl sets the CheckEdit from the row, and
 * SaveValue writes one of the two values back, reporting whether the row changed. Paint draws a
 * baseline and a tick by hand on screen, and uses the base text output when printing.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

using Alrivio.Util;

namespace Alrivio.Forms {
	public class CheckboxCellPainter : DataCellPainter {
        public const int RADIUS = 12;
        protected CheckEdit ctrl;
        protected object trueValue;
        protected object falseValue;

        public CheckboxCellPainter(CellData celldef, DataCellController cc, DataColumn col, bool readOnly, object trueValue, object falseValue, Font font) : base(celldef, cc, col, font) {

            this.trueValue = trueValue;
            this.falseValue = falseValue;
            ctrl = new CheckEdit();
            ctrl.Text = "";
            ctrl.Width = 16;
            ctrl.BackColor = Color.Transparent;
            ctrl.Properties.GlyphAlignment = CellPainter.AlignmentToDevEx(celldef.Alignment);
            ctrl.Properties.ReadOnly = readOnly;
        }

        public override Control Control {
            get {
                return ctrl;
            }
        }

        public override void ShowControl(Control parent, Rectangle bounds) {
            bounds.Width = 16;
            positionEditor(ctrl, parent, bounds, 0, -2);
        }

        public override void PopulateControl(DataRow row) {
            // Any value other than trueValue leaves the box unchecked, whether it is falseValue,
            // DBNull or an unknown string.
            ctrl.Checked = row[column].Equals(trueValue);
        }

        public override bool SaveValue(DataRow row) {
            // Returns false only when the row already holds the value matching the box. DBNull or
            // any third value matches neither, so it is overwritten and reported as changed.
            if (ctrl.Checked && row[column].Equals(trueValue))
                return false;
            if (!ctrl.Checked && row[column].Equals(falseValue))
                return false;
            row[column] = (ctrl.Checked) ? trueValue : falseValue;
            return true;
        }

        public override int MeasureContents(DataRow row, bool isForPrint, Font font) {
            return RADIUS;
        }

        public override void Paint(Graphics g,Rectangle cellRect, Rectangle dataRect, Rectangle visibleRect, DataRow row, bool isForPrint) { 
            // Printing goes through GetText, so a bool column prints X or _ and a string column
            // prints its stored value.
            if (isForPrint) {
                base.Paint(g, cellRect, dataRect, visibleRect, row, isForPrint);
                return;
            }
            using (Pen outlinePen = new Pen(color, 1.0f)) {
                g.DrawLine(outlinePen, dataRect.X + 3, dataRect.Y + RADIUS, dataRect.X + 9, dataRect.Y + RADIUS);
                object value = GetRowValue(row);
                // Only the configured true value draws the tick, matching the editor.
                // Any other value shows just the baseline on screen.
                if (object.Equals(value, trueValue)) {
                    g.DrawLine(outlinePen, dataRect.X + 3, dataRect.Y + 6, dataRect.X + 6, dataRect.Y + 9);
                    g.DrawLine(outlinePen, dataRect.X + 6, dataRect.Y + 9, dataRect.X + 12, dataRect.Y + 3);
                }
            }
        }

    }
}
