/*
 * Tool popup that edits the expression and prompt of a complex filter step in the calling
 * TableDefPanel. Each edit is written straight into the panel's current step, which must be an
 * AxComplexFilterTableStep. Only expression edits make the panel refresh that step.
 */
namespace Alrivio.Forms
{
	public class TableDef_ComplexFilterPopup : Alrivio.Forms.TransientToolFormBase
	{
		private System.Windows.Forms.Label label1;
		internal DevExpress.XtraEditors.TextEdit ePrompt;
		private System.Windows.Forms.Label label3;
		internal DevExpress.XtraEditors.MemoEdit eExpr;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public TableDef_ComplexFilterPopup()
		{
			InitializeComponent();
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
			this.ePrompt = new DevExpress.XtraEditors.TextEdit();
			this.label3 = new System.Windows.Forms.Label();
			this.eExpr = new DevExpress.XtraEditors.MemoEdit();
			((System.ComponentModel.ISupportInitialize)(this.ePrompt.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eExpr.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(60, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Expression";
			// 
			// ePrompt
			// 
			this.ePrompt.EditValue = "";
			this.ePrompt.Location = new System.Drawing.Point(224, 72);
			this.ePrompt.Name = "ePrompt";
			this.ePrompt.Size = new System.Drawing.Size(408, 20);
			this.ePrompt.TabIndex = 1;
			this.ePrompt.TextChanged += new System.EventHandler(this.ePrompt_TextChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(8, 72);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(209, 16);
			this.label3.TabIndex = 19;
			this.label3.Text = "Prompt to control whether filter is applied";
			// 
			// eExpr
			// 
			this.eExpr.EditValue = "";
			this.eExpr.Location = new System.Drawing.Point(80, 8);
			this.eExpr.Name = "eExpr";
			this.eExpr.Size = new System.Drawing.Size(552, 56);
			this.eExpr.TabIndex = 0;
			this.eExpr.TextChanged += new System.EventHandler(this.eExpr_TextChanged);
			// 
			// TableDef_ComplexFilterPopup
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(642, 96);
			this.Controls.Add(this.eExpr);
			this.Controls.Add(this.ePrompt);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label1);
			this.Name = "TableDef_ComplexFilterPopup";
			this.Text = "Complex Filter";
			((System.ComponentModel.ISupportInitialize)(this.ePrompt.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eExpr.Properties)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void eExpr_TextChanged(object sender, System.EventArgs e)
		{
			// Skips updates while text is set from code, so loading a step does not write back
			// into it.
			if (changedInCode)
				return;
			// Throws if callingForm is not a TableDefPanel.
			TableDefPanel tdp = (TableDefPanel)callingForm;
			((Alrivio.Data.AxComplexFilterTableStep)tdp.curStepDef).Expression = eExpr.Text;
			tdp.RefreshCurStep();
		}

		private void ePrompt_TextChanged(object sender, System.EventArgs e)
		{
			if (changedInCode)
				return;
			TableDefPanel tdp = (TableDefPanel)callingForm;
			((Alrivio.Data.AxComplexFilterTableStep)tdp.curStepDef).Prompt = ePrompt.Text;
		}
	}
}
