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
            // A null value opens the editor at today's date, so saving without edits writes that
            // date instead of keeping null.
            DateTime v = (row.IsNull(column)) ? DateTime.Today : (DateTime)row[column];
            ctrl.DateTime = v;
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
                // Clearing the editor stores the current time, not null.
                row[column] = System.DateTime.Now;
            } else {
                // needa SpecifyKind to LOCAL on placing the local value back into the row
                row[column] = DateTime.SpecifyKind(ctrl.DateTime,DateTimeKind.Local); 
            }
            return true;
        }
    }
}
