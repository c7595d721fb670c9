/*
 * Edits the record type and row limit of an AxTypedTableDef held by a TableDefPanel. The panel
 * fills both editors between BeginSetup and EndSetup. After that, each change in either editor
 * copies both values into the definition, then has the panel mark itself changed and redraw.
 */
using System;
using System.Windows.Forms;
using Alrivio.Data;
using DevExpress.XtraEditors;

namespace Alrivio.Forms
{
    /// <summary>
    /// Edits the start of a table that takes its rows from one record type: the type name and the
    /// most rows to load.
    /// </summary>
    public class TableDef_TypedTablePopup : TransientToolFormBase
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        internal DevExpress.XtraEditors.ComboBoxEdit eAxisType;
        internal DevExpress.XtraEditors.SpinEdit eMaxRows;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.eAxisType = new DevExpress.XtraEditors.ComboBoxEdit();
            this.eMaxRows = new DevExpress.XtraEditors.SpinEdit();
            ((System.ComponentModel.ISupportInitialize)(this.eAxisType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.eMaxRows.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(66, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Record type";
            // 
            // eAxisType
            // 
            this.eAxisType.EditValue = "";
            this.eAxisType.Location = new System.Drawing.Point(119, 12);
            this.eAxisType.Name = "eAxisType";
            this.eAxisType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.eAxisType.Properties.ImmediatePopup = true;
            this.eAxisType.Size = new System.Drawing.Size(250, 20);
            this.eAxisType.TabIndex = 1;
            this.eAxisType.TextChanged += new System.EventHandler(this.any_Changed);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 41);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(96, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Maximum records";
            // 
            // eMaxRows
            // 
            this.eMaxRows.EditValue = 1;
            this.eMaxRows.Location = new System.Drawing.Point(119, 38);
            this.eMaxRows.Name = "eMaxRows";
            this.eMaxRows.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.eMaxRows.Properties.IsFloatValue = false;
            this.eMaxRows.Properties.MaxValue = int.MaxValue;
            this.eMaxRows.Properties.MinValue = 0;
            this.eMaxRows.Size = new System.Drawing.Size(100, 20);
            this.eMaxRows.TabIndex = 3;
            this.eMaxRows.EditValueChanged += new System.EventHandler(this.any_Changed);
            // 
            // TableDef_TypedTablePopup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(381, 70);
            this.Controls.Add(this.eMaxRows);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.eAxisType);
            this.Controls.Add(this.label1);
            this.Name = "TableDef_TypedTablePopup";
            this.Text = "Records of a Type";
            ((System.ComponentModel.ISupportInitialize)(this.eAxisType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.eMaxRows.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        public TableDef_TypedTablePopup()
            : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any edit rewrites both fields of the AxTypedTableDef held by the calling TableDefPanel,
        /// then redraws the start step. Skipped while changedInCode is set.
        /// </summary>
        private void any_Changed(object sender, EventArgs e)
        {
            // Without this check, filling the editors would already write back: the first one
            // filled would save the other editor's not-yet-filled value.
            if (this.changedInCode)
                return;
            TableDefPanel panel = (TableDefPanel)this.callingForm;
            AxTypedTableDef tdef = (AxTypedTableDef)panel.tabledef;
            tdef.AxisType = this.eAxisType.Text.Trim();
            // The spin editor holds whole numbers from 0 to int.MaxValue, so the cast to int
            // cannot overflow.
            tdef.MaxBaseRows = (int)this.eMaxRows.Value;
            panel.onChanged();
            panel.rebuildBasic();
        }
    }
}
