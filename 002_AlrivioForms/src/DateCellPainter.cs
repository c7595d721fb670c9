using System;
using System.Windows.Forms;
using System.Data;
using System.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;

using Alrivio.Util;


namespace Alrivio.Forms {
	/// <summary>
	/// Date-only editor for AxDate columns, where a blank AxDate maps to an empty editor.
	/// </summary>
	public class DateCellPainter : DataCellPainter {
        protected DateEdit ctrl;

        public DateCellPainter(CellData celldef, DataCellController cc, DataColumn col, bool readOnly, Font font) : base(celldef, cc, col,font) {
            ctrl = new DateEdit();
            ctrl.Properties.Appearance.TextOptions.HAlignment = CellPainter.AlignmentToDevEx(celldef.Alignment);
            ctrl.Properties.DisplayFormat.FormatString = "d";
            ctrl.Properties.ReadOnly = readOnly;
            // Tick zero is the null date, so SaveValue treats zero ticks with text present as text
            // that did not parse.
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
            // DBNull is treated like the default AxDate and goes through the IsBlank test.
            AxDate v = (row.IsNull(column)) ? default(AxDate) : (AxDate)row[column];
            if (v.IsBlank)
                ctrl.EditValue = null;
            else
                ctrl.DateTime = v.ToDateTime();
            ctrl.SelectAll();
        }

        public override bool SaveValue(DataRow row) {

            if (ctrl.Text.Length > 0) {
                DateTime ctrlDT = ctrl.DateTime;
                if (ctrlDT.Ticks == 0)
                    throw new Exception("Invalid date");
            }

            object existingValue = row[column];
            if (existingValue is AxDate) {
                AxDate existingAxDate = (AxDate)existingValue;
                if (existingAxDate.IsBlank) {
                    // if existing data is a blank date, and the edit control is also blank, there's no change.
                    // if they are unequal, someone typed a date into the control, but there was no existing data.
                    if (ctrl.EditValue == null || ctrl.EditValue.Equals(""))
                        return false;
                } else {
                    // if the edit control is blank, but there is existing data, this is a change
                    // if they are unequal, someone changed the date.
                    AxDate controlDate = (AxDate)existingValue;
                    DateTime d = controlDate.ToDateTime();
                    // Only the date part of the stored value is compared, so a time portion in the
                    // row does not count as a change.
                    if (d.Date.Equals(ctrl.DateTime))
                        return false;
                }
            }

            if (ctrl.EditValue == null || ctrl.EditValue.Equals(""))
                row[column] = new AxDate(0,0,0);
            else
                row[column] = new AxDate(ctrl.DateTime);
            return true;
        }

        public override Object GetRowValue(DataRow row) {
            // overridden to display blanks as empty Strings
            Object val = base.GetRowValue(row);
            if (val is AxDate) {
                if (((AxDate)val).IsBlank)
                    return "";
            }
            return val;
        }

        /// <summary>
        /// Only the first blank date is shown as an empty string; the loop stops after it.
        /// </summary>
        public override void UniqueValues(AxDataTable selTable, out object[] allValuesT, out object[] allValuesD) {
            base.UniqueValues(selTable, out allValuesT, out allValuesD);
            // we need blank date to display as a blank string
            allValuesD = new object[allValuesT.Length];
            Array.Copy(allValuesT,allValuesD, allValuesT.Length);
            for (int i=0; i<allValuesD.Length; i++) {
                if (((AxDate)allValuesD[i]).IsBlank) {
                    allValuesD[i] = "";
                    break;
                }
            }
        }
    }
}
