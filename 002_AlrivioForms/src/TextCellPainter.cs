using System;
using System.Windows.Forms;
using System.Data;
using System.Drawing;
using DevExpress.XtraEditors.Controls;

using Alrivio.Util;

namespace Alrivio.Forms {
	/// <summary>
	/// Multi-line text editor. It grows to multiple lines when the user presses Enter in a
	/// single-line cell.
	/// </summary>
	public class TextCellPainter : DataCellPainter {
        protected DevExpress.XtraEditors.MemoEdit ctrl;

        public TextCellPainter(CellData celldef, DataCellController cc, DataColumn col, bool readOnly, Font font) : base(celldef, cc, col,font) {
            ctrl = new DevExpress.XtraEditors.MemoEdit();
            ctrl.Properties.ReadOnly = readOnly;
            if (col != null) {
                // A negative MaxLength means the column has no limit, so the editor is left
                // unlimited.
                ctrl.Properties.MaxLength = col.MaxLength<0 ? Int32.MaxValue : col.MaxLength;
                if (AxDataTable.GetColumnProperty(col,"case")=="U")
                    ctrl.Properties.CharacterCasing = CharacterCasing.Upper;
            }
            ctrl.Properties.Appearance.TextOptions.HAlignment = CellPainter.AlignmentToDevEx(celldef.Alignment);
        }

        public override Control Control {
            get {
                return ctrl;
            }
        }

        public override void ShowControl(Control parent, Rectangle bounds) {
            // More than about two line heights is treated as a multi-line cell. With a 13 px font,
            // a 29 px cell is multi-line and a 28 px cell is not.
            if (bounds.Height > 2.2*ctrl.Font.Height) {
                // multi-line controls a word wrapped
                ctrl.Properties.ScrollBars = ScrollBars.Vertical;
                ctrl.Properties.WordWrap = true;
                bounds.Height += 8;
            } else {
                // single-line controls are not
                ctrl.Properties.ScrollBars = ScrollBars.None;
                ctrl.Properties.WordWrap = false;
                bounds.Height = Math.Max(bounds.Height + 2, ctrl.Font.Height + 8);
                // The handler is removed before it is added, so repeated shows of the same
                // painter keep a single subscription.
                ctrl.KeyPress -= new KeyPressEventHandler(ctrl_KeyPress);
                ctrl.KeyPress += new KeyPressEventHandler(ctrl_KeyPress);
            }
            
            positionEditor(ctrl, parent, bounds, 2, -2);
        }

        private void ctrl_KeyPress(object sender, KeyPressEventArgs e) {
            if (e.KeyChar=='\r') {
                // Room for the new line about to be inserted, capped by MaxLines when it is
                // positive, and also cut to stay inside the parent.
                int numLines = ctrl.Lines.Length + 1;

                int maxLines = cc.CellDef.MaxLines;
                if (maxLines > 0 && maxLines < numLines) {
                    numLines = maxLines;
                }

                int newHeight = Math.Max(ctrl.Height, numLines * ctrl.Font.Height + 8);
                if (ctrl.Top + newHeight > ctrl.Parent.Height) {
                    newHeight = ctrl.Parent.Height - ctrl.Top;
                }
                ctrl.Height = newHeight;

                if (!ctrl.Properties.WordWrap) {
                    ctrl.Properties.WordWrap = true;
                    ctrl.Properties.ScrollBars = ScrollBars.Vertical;
                    // must send \r again to get control to insert new line now that it is larger
                    SendKeys.Send("\r");
                    // The original key is consumed; the resent one inserts the newline.
                    e.Handled = true;
                    return;
                }
                // Otherwise the key is left unhandled so the editor inserts the newline itself.
                e.Handled = false;
            }
        }

        public override void PopulateControl(DataRow row) {
            ctrl.Text = row[column].ToString();
            // Caret goes to the end so the latest text is in view.
            ctrl.Select(ctrl.Text.Length,0);
            ctrl.ScrollToCaret();
        }

        public override void ZoomEdit() {
            using (ZoomTextForm zoomDialog = new ZoomTextForm()) {
                string newValue = zoomDialog.Execute(ctrl.Text, ctrl.Properties.MaxLength, !ctrl.Properties.ReadOnly);
                if (newValue != null) {
                    ctrl.Text = newValue;
                }
            }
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
