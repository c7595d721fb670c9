/*
 * Edits the formula and result type of a calculated step in a popup owned by a TableDefPanel. Each
 * user edit is written straight into the panel's curStepDef, which must be an AxCalcTableStep.
 * SetPrimitive selects a type from code with changedInCode raised, so the change handlers ignore
 * that selection and do not write it back.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;

using Alrivio.Util;
using Alrivio.Data;

namespace Alrivio.Forms
{
	public class TableDef_CalcPopup : TransientToolFormBase
	{
		private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        internal DevExpress.XtraEditors.ComboBoxEdit ePrimitive;
        internal DevExpress.XtraEditors.MemoEdit eFormula;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public TableDef_CalcPopup()
		{
			InitializeComponent();

            // The type choices come from AxUtil.PRIMITIVE_DESCRIPTION, leaving out any entry that
            // starts with "blob".
            foreach (string type in AxUtil.PRIMITIVE_DESCRIPTION)
            {
                if (!type.StartsWith("blob"))
                    ePrimitive.Properties.Items.Add(type);
            }
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.ePrimitive = new DevExpress.XtraEditors.ComboBoxEdit();
            this.eFormula = new DevExpress.XtraEditors.MemoEdit();
            ((System.ComponentModel.ISupportInitialize)(this.ePrimitive.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.eFormula.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(44, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Formula";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(125, 71);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(183, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "doublesalary = #DATA.emp.salary * 2";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(61, 71);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(54, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Example";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(9, 95);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(31, 13);
            this.label4.TabIndex = 4;
            this.label4.Text = "Type";
            // 
            // ePrimitive
            // 
            this.ePrimitive.EditValue = "";
            this.ePrimitive.Location = new System.Drawing.Point(64, 95);
            this.ePrimitive.Name = "ePrimitive";
            this.ePrimitive.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.ePrimitive.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.ePrimitive.Size = new System.Drawing.Size(132, 20);
            this.ePrimitive.TabIndex = 1;
            this.ePrimitive.SelectedIndexChanged += new System.EventHandler(this.ePrimitive_SelectedIndexChanged);
            // 
            // eFormula
            // 
            this.eFormula.EditValue = "";
            this.eFormula.Location = new System.Drawing.Point(64, 4);
            this.eFormula.Name = "eFormula";
            this.eFormula.Size = new System.Drawing.Size(414, 63);
            this.eFormula.TabIndex = 0;
            this.eFormula.TextChanged += new System.EventHandler(this.eFormula_TextChanged);
            // 
            // TableDef_CalcPopup
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(490, 122);
            this.Controls.Add(this.eFormula);
            this.Controls.Add(this.ePrimitive);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "TableDef_CalcPopup";
            this.Text = "Calculated Column";
            ((System.ComponentModel.ISupportInitialize)(this.ePrimitive.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.eFormula.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

        /// <summary>
        /// Finds the combo entry whose name resolves to prim and selects it. If no entry matches,
        /// the selection stays as it was.
        /// </summary>
        public void SetPrimitive(AxPrimitive prim)
        {
            try
            {
                changedInCode = true;

                for (int i = 0; i < ePrimitive.Properties.Items.Count; i++)
                {
                    string name = ePrimitive.Properties.Items[i].ToString();
                    {
                        // A label such as "x (y)" is cut to "x" before it is looked up by name.
                        // The change handler applies the same rule.
                        int index = name.IndexOf(" (");
                        if (index >= 0)
                            name = name.Substring(0, index);
                    }

                    AxPrimitive p = AxUtil.PrimitiveByName(name);
                    if (p == prim)
                    {
                        ePrimitive.SelectedIndex = i;
                        break;
                    }
                }
            }
            finally
            {
                // The flag is cleared in finally, so an exception cannot leave the handlers
                // switched off.
                changedInCode = false;
            }
        }

        private void eFormula_TextChanged(object sender, System.EventArgs e)
        {
            // Ignores text set from code, so loading a step does not write it back as an edit.
            if (changedInCode) return;

            // The cast throws if the calling form is not a TableDefPanel.
            TableDefPanel f = (TableDefPanel)this.callingForm;

            ((AxCalcTableStep)f.curStepDef).Formula = eFormula.Text;

            // Lets the panel show the new formula for the current step.
            f.RefreshCurStep();
        }

        private void ePrimitive_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (changedInCode) return;

            TableDefPanel f = (TableDefPanel)this.callingForm;

            // The text editor is disabled, so the selection is always one of the listed entries.
            string name = ePrimitive.Properties.Items[ePrimitive.SelectedIndex].ToString();
            {
                int index = name.IndexOf(" (");
                if (index >= 0)
                    name = name.Substring(0, index);
            }

            AxPrimitive p = AxUtil.PrimitiveByName(name);

            ((AxCalcTableStep)f.curStepDef).Primitive = p;
        }
    }
}
