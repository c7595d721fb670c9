/*
 * Edits a union step: whatever is typed or picked in the table box becomes the other table of the
 * calling panel's current step, and the panel then refreshes that step.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Alrivio.Data;
using Alrivio.Util;

namespace Alrivio.Forms
{
	public class TableDef_UnionPopup : TransientToolFormBase
	{
		private System.Windows.Forms.Label label1;
		internal DevExpress.XtraEditors.ComboBoxEdit eOtherTable;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public TableDef_UnionPopup()
		{
			//
			// Required for Windows Form Designer support
			//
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
			this.eOtherTable = new DevExpress.XtraEditors.ComboBoxEdit();
			((System.ComponentModel.ISupportInitialize)(this.eOtherTable.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(123, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Append rows from table";
			// 
			// eOtherTable
			// 
			this.eOtherTable.EditValue = "";
			this.eOtherTable.Location = new System.Drawing.Point(136, 8);
			this.eOtherTable.Name = "eOtherTable";
			this.eOtherTable.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																												 new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.eOtherTable.Properties.ImmediatePopup = true;
			this.eOtherTable.Size = new System.Drawing.Size(224, 20);
			this.eOtherTable.TabIndex = 1;
			this.eOtherTable.TextChanged += new System.EventHandler(this.eOtherTable_TextChanged);
			// 
			// TableDef_UnionPopup
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(370, 40);
			this.Controls.Add(this.eOtherTable);
			this.Controls.Add(this.label1);
			this.Name = "TableDef_UnionPopup";
			this.Text = "Union of Tables";
			((System.ComponentModel.ISupportInitialize)(this.eOtherTable.Properties)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void eOtherTable_TextChanged(object sender, System.EventArgs e)
		{
			// Text set while changedInCode is true is not written back to the step.
			if (changedInCode)
				return;
			TableDefPanel ff=(TableDefPanel)callingForm;
			((AxUnionTableStep)(ff.curStepDef)).OtherTable=eOtherTable.Text;
			// The step is refreshed on every keystroke, not only when a complete table name is
			// chosen.
			ff.RefreshCurStep();
		}
	}
}
