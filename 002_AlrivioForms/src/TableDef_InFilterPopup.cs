/*
 * Small tool popup that edits the current in-filter step of its calling TableDefPanel: editing
 * either combo writes the trimmed parameter and the filter column into that step and refreshes the
 * panel, and entering the property combo lets the panel preset it from its table definition.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using Alrivio.Data;

namespace Alrivio.Forms
{
	public class TableDef_InFilterPopup : Alrivio.Forms.TransientToolFormBase
	{
		private System.Windows.Forms.Label label6;
        internal DevExpress.XtraEditors.ComboBoxEdit eParam;
        private System.Windows.Forms.Label label1;
        internal DevExpress.XtraEditors.ComboBoxEdit eFilterProperty;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label6 = new System.Windows.Forms.Label();
            this.eParam = new DevExpress.XtraEditors.ComboBoxEdit();
            this.label1 = new System.Windows.Forms.Label();
            this.eFilterProperty = new DevExpress.XtraEditors.ComboBoxEdit();
            ((System.ComponentModel.ISupportInitialize)(this.eParam.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.eFilterProperty.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(10, 40);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(117, 13);
            this.label6.TabIndex = 10;
            this.label6.Text = "Multi-valued parameter:";
            // 
            // eParam
            // 
            this.eParam.EditValue = "";
            this.eParam.Location = new System.Drawing.Point(134, 38);
            this.eParam.Name = "eParam";
            this.eParam.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.eParam.Properties.ImmediatePopup = true;
            this.eParam.Size = new System.Drawing.Size(166, 20);
            this.eParam.TabIndex = 11;
            this.eParam.TextChanged += new System.EventHandler(this.any_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 12;
            this.label1.Text = "Property";
            // 
            // eFilterProperty
            // 
            this.eFilterProperty.EditValue = "";
            this.eFilterProperty.Location = new System.Drawing.Point(134, 12);
            this.eFilterProperty.Name = "eFilterProperty";
            this.eFilterProperty.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.eFilterProperty.Properties.ImmediatePopup = true;
            this.eFilterProperty.Size = new System.Drawing.Size(350, 20);
            this.eFilterProperty.TabIndex = 0;
            this.eFilterProperty.Enter += new System.EventHandler(this.eFilterProperty_Enter);
            this.eFilterProperty.TextChanged += new System.EventHandler(this.any_TextChanged);
            // 
            // TableDef_InFilterPopup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(496, 70);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.eFilterProperty);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.eParam);
            this.Name = "TableDef_InFilterPopup";
            this.Text = "Multi-valued Filter";
            ((System.ComponentModel.ISupportInitialize)(this.eParam.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.eFilterProperty.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        public TableDef_InFilterPopup()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		private void any_TextChanged(object sender, System.EventArgs e) {
            // Text set from code must not echo back into the step.
            if (changedInCode)
                return;
            // Assumes the caller is a TableDefPanel whose current step is an AxInFilterTableStep;
            // any other type makes these casts throw.
            TableDefPanel tableForm = (TableDefPanel)(object)callingForm;
            AxInFilterTableStep step = (AxInFilterTableStep)(object) tableForm.curStepDef;
			// A blank or whitespace-only parameter is stored as null.
			string s = eParam.Text.Trim();
			if(s.Length == 0)
				s = null;
			step.Parameter = s;
            step.FilterColumn = eFilterProperty.Text;
            tableForm.RefreshCurStep();
		}

        private void eFilterProperty_Enter(object sender, EventArgs e)
        {
            TableDefPanel tableForm = (TableDefPanel)(object)callingForm;
            tableForm.presetColumnTextBox(eFilterProperty, tableForm.tabledef);
        }
    }
}
