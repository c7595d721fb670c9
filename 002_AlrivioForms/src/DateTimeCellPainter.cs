using System;
using System.Windows.Forms;
using System.Data;
using System.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;

namespace Alrivio.Forms {
	/// <summary>
	/// Date and time editor using the general "g" pattern for showing and typing values.
	/// </summary>
	public class DateTimeCellPainter : DataCellPainter {
        protected DateEdit ctrl;

        public DateTimeCellPainter(CellData celldef, DataCellController cc, DataColumn col, bool readOnly, Font font) : base(celldef, cc, col,font) {
            ctrl = new DateEdit();
            ctrl.Properties.Appearance.TextOptions.HAlignment = CellPainter.AlignmentToDevEx(celldef.Alignment);
            ctrl.Properties.EditMask = "g";
            ctrl.Properties.DisplayFormat.FormatString = "g";
            ctrl.Properties.EditFormat.FormatString = "g";
            ctrl.Properties.ReadOnly = readOnly;
            ctrl.Properties.NullDate = new DateTime(0);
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
            // A null value opens the editor empty, so saving without edits keeps null.
            if (row.IsNull(column))
                ctrl.EditValue = null;
            else
                ctrl.DateTime = (DateTime)row[column];
            ctrl.SelectAll();
        }

        public override bool SaveValue(DataRow row) {
            if (ctrl.Text.Length > 0) {
                if (ctrl.DateTime.Ticks == 0)
                    throw new Exception("Invalid date");
            }
            if (row[column].Equals(ctrl.DateTime))
                return false;

            if (ctrl.EditValue == null || ctrl.Text.Length == 0) {
                // An empty editor leaves a null value alone. Clearing a date stores the current
                // time, not null, as date-time columns of a database take no null.
                if (row.IsNull(column))
                    return false;
                row[column] = System.DateTime.Now;
            } else {
                // needa SpecifyKind to LOCAL on placing the local value back into the row
                row[column] = DateTime.SpecifyKind(ctrl.DateTime,DateTimeKind.Local); 
            }
            return true;
        }
    }
}
