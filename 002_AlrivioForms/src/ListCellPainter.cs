/*
 * Edits a string column through a ComboBoxEdit whose items are the tail of the control string's
 * 'c' clause. With limitToList the text box is hidden, which is the "list" case; "combo" leaves
 * free typing. RefreshChoices rebuilds the items and can swap in a new control string, and the
 * constructor calls it once.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.Controls;

namespace Alrivio.Forms {
	public class ListCellPainter : DataCellPainter {
        protected ComboBoxEdit ctrl;
        protected ControlString cs;

        public ListCellPainter(CellData celldef, DataCellController cc, DataColumn col, bool readOnly, ControlString cs, bool limitToList, Font font) : base(celldef, cc, col,font) {
            this.cs = cs;
            ctrl = new ComboBoxEdit();
            ctrl.Properties.ReadOnly = readOnly;
            ctrl.Properties.TextEditStyle = limitToList ? TextEditStyles.HideTextEditor : TextEditStyles.Standard;
            RefreshChoices(null);
            ctrl.Properties.Appearance.TextOptions.HAlignment = CellPainter.AlignmentToDevEx(celldef.Alignment);
        }

        public override void RefreshChoices(string replaceControlString) {
            // A null argument keeps the current control string and only reloads its items.
            if (replaceControlString != null) {
                cs = new ControlString(replaceControlString);
            }
            ctrl.Properties.Items.Clear();
            // Without a 'c' clause, the list is left empty.
            if (cs.Get('c')!=null) {
                foreach (string s in cs.Get('c').Tail) {
                    ctrl.Properties.Items.Add(s);
                }
            }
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
            // A DBNull value shows as empty text.
            ctrl.Text = row[column].ToString();
            ctrl.SelectAll();
        }

        public override bool SaveValue(DataRow row) {
            // check for equality, but IGNORE type (string)... databases DON'T.
            if (row[column].Equals(ctrl.Text))
                return false;
            // A DBNull row never equals the editor text, so saving an untouched empty cell writes
            // an empty string and returns true.
            row[column] = ctrl.Text;
            return true;
        }
    }
}
