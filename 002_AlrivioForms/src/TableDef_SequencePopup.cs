/*
 * Lets the user edit the settings of a sequence table definition: value type, start and end
 * expressions, step and column name. Every editor shares one change handler, which copies all five
 * values into the calling TableDefPanel's tabledef and then makes the panel report the change and
 * redraw its basic view.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.XPath;
using Alrivio.Data;
using Alrivio.Util;
using System.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using System.ComponentModel;

namespace Alrivio.Forms
{
    /// <summary>
    /// All this stuff moved from TableDefPanel -- to improve readability,
    /// and hopefully with no significant performance hit.
    /// </summary>
    public class TableDef_SequencePopup : TransientToolFormBase
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        internal DevExpress.XtraEditors.ComboBoxEdit ePrimitive;
        internal DevExpress.XtraEditors.TextEdit eStart;
        internal DevExpress.XtraEditors.TextEdit eEnd;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        internal DevExpress.XtraEditors.SpinEdit eStep;
        internal DevExpress.XtraEditors.TextEdit eColumnName;
        private System.Windows.Forms.Label label5;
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
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.ePrimitive = new DevExpress.XtraEditors.ComboBoxEdit();
            this.eStart = new DevExpress.XtraEditors.TextEdit();
            this.eEnd = new DevExpress.XtraEditors.TextEdit();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.eStep = new DevExpress.XtraEditors.SpinEdit();
            this.eColumnName = new DevExpress.XtraEditors.TextEdit();
            this.label5 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.ePrimitive.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.eStart.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.eEnd.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.eStep.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.eColumnName.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(31, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Type";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 45);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Start at (expression)";
            // 
            // ePrimitive
            // 
            this.ePrimitive.EditValue = "";
            this.ePrimitive.Location = new System.Drawing.Point(119, 15);
            this.ePrimitive.Name = "ePrimitive";
            this.ePrimitive.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.ePrimitive.Properties.Items.AddRange(new object[] {
            "Number (int32)",
            "Date"});
            this.ePrimitive.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.ePrimitive.Size = new System.Drawing.Size(115, 20);
            this.ePrimitive.TabIndex = 2;
            this.ePrimitive.EditValueChanged += new System.EventHandler(this.any_Changed);
            // 
            // eStart
            // 
            this.eStart.EditValue = "";
            this.eStart.Location = new System.Drawing.Point(119, 42);
            this.eStart.Name = "eStart";
            this.eStart.Size = new System.Drawing.Size(197, 20);
            this.eStart.TabIndex = 3;
            this.eStart.EditValueChanged += new System.EventHandler(this.any_Changed);
            // 
            // eEnd
            // 
            this.eEnd.EditValue = "";
            this.eEnd.Location = new System.Drawing.Point(119, 68);
            this.eEnd.Name = "eEnd";
            this.eEnd.Size = new System.Drawing.Size(197, 20);
            this.eEnd.TabIndex = 5;
            this.eEnd.EditValueChanged += new System.EventHandler(this.any_Changed);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 71);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(97, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "End at (expression)";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 98);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(29, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "Step";
            // 
            // eStep
            // 
            this.eStep.EditValue = 1;
            this.eStep.Location = new System.Drawing.Point(119, 95);
            this.eStep.Name = "eStep";
            this.eStep.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.eStep.Properties.IsFloatValue = false;
            this.eStep.Properties.MaxValue = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.eStep.Properties.MinValue = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.eStep.Size = new System.Drawing.Size(75, 20);
            this.eStep.TabIndex = 7;
            this.eStep.EditValueChanged += new System.EventHandler(this.any_Changed);
            // 
            // eColumnName
            // 
            this.eColumnName.EditValue = "";
            this.eColumnName.Location = new System.Drawing.Point(119, 121);
            this.eColumnName.Name = "eColumnName";
            this.eColumnName.Size = new System.Drawing.Size(197, 20);
            this.eColumnName.TabIndex = 9;
            this.eColumnName.EditValueChanged += new System.EventHandler(this.any_Changed);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 124);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(71, 13);
            this.label5.TabIndex = 8;
            this.label5.Text = "Column name";
            // 
            // TableDef_SequencePopup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(328, 148);
            this.Controls.Add(this.eColumnName);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.eStep);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.eEnd);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.eStart);
            this.Controls.Add(this.ePrimitive);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "TableDef_SequencePopup";
            this.Text = "Sequence";
            ((System.ComponentModel.ISupportInitialize)(this.ePrimitive.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.eStart.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.eEnd.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.eStep.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.eColumnName.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        public TableDef_SequencePopup()
            : base()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Shared by all five editors, so any single edit rewrites every field of the definition
        /// from the current editor contents, not just the one that changed.
        /// </summary>
        private void any_Changed(object sender, EventArgs e)
        {
            // While changedInCode is true, editor changes are not written back into the
            // definition.
            if (this.changedInCode)
                return;
            // Throws InvalidCastException if callingForm is not a TableDefPanel or its tabledef is
            // not an AxSequenceTableDef.
            TableDefPanel panel = (TableDefPanel)this.callingForm;
            AxSequenceTableDef tdef = (AxSequenceTableDef)panel.tabledef;
            // Only index 1 ("Date") gives DATE; index 0 and the -1 of an empty selection both give
            // INT32.
            tdef.Primitive = this.ePrimitive.SelectedIndex == 1 ?
                AxPrimitive.DATE : AxPrimitive.INT32;

            tdef.RangeStartExpr = this.eStart.Text;
            tdef.RangeEndExpr = this.eEnd.Text;
            // The designer limits eStep to whole numbers from 1 to 1000000, so this cast drops no
            // fraction and always fits in an int.
            tdef.StepValue = (int) this.eStep.Value;
            tdef.ColumnName = this.eColumnName.Text;
            panel.onChanged();
            panel.rebuildBasic();   // only because the heading line has changed...
        }
    }
}
