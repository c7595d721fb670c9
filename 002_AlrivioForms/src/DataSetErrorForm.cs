/*
 * Shows a modal list of the rows that carry an error in a data set, one line per row with a short
 * record label and the row's error text. ShowDialog clears the list and fills it through setup1,
 * either from every table of the data set or from the list controller's table and, recursively,
 * the child tables reached through its relations. setup1 labels each row with at most three
 * values, taken from the list controller's cell painters where any qualify and otherwise from the
 * table's first columns. InitializeComponent builds the fixed layout: a two-column details list,
 * an explanatory label and a Close button.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Alrivio.Util;
using System.Data;

namespace Alrivio.Forms
{
    public class DataSetErrorForm : Form
    {
        private System.ComponentModel.IContainer components;
        private ListView eList;
        private ColumnHeader ecol1;
        private ColumnHeader ecol2;
        private Label label1;
        private Button eClose;

        public DataSetErrorForm ()
        {
            InitializeComponent ();
        }

        /// <summary>
        /// With no list controller, each table of the data set is scanned once without recursion.
        /// With one, only lc.DataTable and the tables below it through child relations are scanned,
        /// so errors in other tables of ds are not listed.
        /// </summary>
        public void ShowDialog (AxDataSet ds, ListController lc)
        {
            // Cleared first so that showing the same form again does not append to the rows of an
            // earlier call.
            eList.Items.Clear ();

            if (lc == null)
            {   foreach (DataTable dt in ds.Tables)
                {   setup1 (dt, null, false);
                }
            }
            else
            {   setup1 (lc.DataTable, lc, true);
            }

            // Calls the parameterless Form.ShowDialog, so this method blocks until the Close
            // button, Enter or Esc dismisses the form.
            this.ShowDialog ();
        }

        /// <summary>
        /// Builds one list item per row returned by dt.GetErrors, whose label joins up to three
        /// values with "/". When recurse is true it descends into each child relation's table,
        /// passing along the nested list controller if there is one.
        /// </summary>
        void setup1 (DataTable dt, ListController lc, bool recurse)
        {
            // Only the painter loop counts before the column loop, and only when it adds a
            // painter, so the count is still 0 whenever no painter qualified and the fallback gets
            // its full three columns.
            int colcount = 0;
            List <DataCellPainter> cpList = new List <DataCellPainter> ();
            if (lc != null)
            {   foreach (DataColumn dc in dt.Columns)
                {   CellController cc = lc.GetCellController (dc.ColumnName);
                    if (cc is DataCellController)
                    {   DataCellController dcc = (DataCellController) cc;
                        // Only cells whose painter is a ReferenceListCellPainter or whose column
                        // type is string are used, and the scan stops after the third match.
                        if ((dcc.Painter is ReferenceListCellPainter)
                        || (dc.DataType == typeof (string)))
                        {   cpList.Add (((DataCellController) cc).Painter);
                            if (++colcount >= 3) break;
                        }
                    }
                }
 
            }
            bool useCellPainters = cpList.Count > 0;

            List <DataColumn> colList = new List <DataColumn> ();
            // Fallback when there is no controller or no cell qualified: the first three columns
            // in table order, whatever their type.
            if (! useCellPainters)
            {   foreach (DataColumn dc in dt.Columns)
                {   colList.Add (dc);
                    if (++colcount >= 3) break;
                }
            }

            foreach (DataRow dr in dt.GetErrors ())
            {   StringBuilder sb = new StringBuilder ();
                if (useCellPainters)
                {   foreach (DataCellPainter p in cpList)
                    {   sb.Append ("/" + p.GetText (dr));
                    }
                }
                else
                {   foreach (DataColumn dc in colList)
                    {   sb.Append ("/" + dr [dc].ToString ());
                    }
                }
                // Each value was prefixed with "/", so the leading one is dropped: values A, B and
                // C give "/A/B/C" and then "A/B/C". With no values the builder is empty and
                // nothing is removed.
                if (sb.Length > 0) sb.Remove (0, 1);

                ListViewItem lvi = new ListViewItem (sb.ToString ());
                // The second subitem fills the "Error" column with the message set on the row.
                lvi.SubItems.Add (dr.RowError);
                eList.Items.Add (lvi);
            }

            if (recurse)
            {   foreach (DataRelation dr in dt.ChildRelations)
                {   ListController lcNested = null;
                    // Without a controller the nested one stays null, so the child table is
                    // labelled by its first columns.
                    if (lc != null)
                    {   lcNested = lc.GetNestedList (dr.ChildTable.TableName);
                    }
                    setup1 (dr.ChildTable, lcNested, true);
                }
            }
        }

        protected override void Dispose (bool disposing)
        {
            if (disposing && (components != null))
            {   components.Dispose ();
            }
            base.Dispose (disposing);
        }

        private void InitializeComponent ()
        {
            this.eList = new ListView ();
            this.ecol1 = new ColumnHeader ();
            this.ecol2 = new ColumnHeader ();
            this.label1 = new Label ();
            this.eClose = new Button ();
            this.SuspendLayout ();
            //
            // eList
            //
            this.eList.Anchor = ((AnchorStyles) ((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.eList.Columns.AddRange (new ColumnHeader [] {
                this.ecol1,
                this.ecol2});
            this.eList.FullRowSelect = true;
            this.eList.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.eList.Location = new System.Drawing.Point (3, 3);
            this.eList.MultiSelect = false;
            this.eList.Name = "eList";
            this.eList.Size = new System.Drawing.Size (593, 193);
            this.eList.TabIndex = 0;
            this.eList.UseCompatibleStateImageBehavior = false;
            this.eList.View = View.Details;
            //
            // ecol1
            //
            this.ecol1.Text = "Record";
            this.ecol1.Width = 174;
            //
            // ecol2
            //
            this.ecol2.Text = "Error";
            this.ecol2.Width = 383;
            //
            // label1
            //
            this.label1.Anchor = ((AnchorStyles) ((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.label1.Location = new System.Drawing.Point (12, 199);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size (288, 58);
            this.label1.TabIndex = 1;
            this.label1.Text = "Not all changes were saved. After reviewing errors, you may either undo changes, close the underlying window without saving, or correct the unsaved records and try again.";
            //
            // eClose
            //
            this.eClose.Anchor = ((AnchorStyles) ((AnchorStyles.Bottom | AnchorStyles.Right)));
            // The button ends ShowDialog with Cancel, and because the form also makes it both
            // AcceptButton and CancelButton, Enter and Esc close the dialog the same way.
            this.eClose.DialogResult = DialogResult.Cancel;
            this.eClose.Location = new System.Drawing.Point (511, 234);
            this.eClose.Name = "eClose";
            this.eClose.Size = new System.Drawing.Size (75, 23);
            this.eClose.TabIndex = 2;
            this.eClose.Text = "&Close";
            this.eClose.UseVisualStyleBackColor = true;
            //
            // DataSetErrorForm
            //
            this.AcceptButton = this.eClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF (6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.eClose;
            this.ClientSize = new System.Drawing.Size (598, 266);
            this.Controls.Add (this.eClose);
            this.Controls.Add (this.label1);
            this.Controls.Add (this.eList);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DataSetErrorForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Saving Errors";
            this.ResumeLayout (false);
        }
    }
}
