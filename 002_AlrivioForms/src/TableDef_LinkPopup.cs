/*
 * Tool window for editing a link-table step: the master table is read-only, while the detail table
 * and the related columns on each side can be edited. Each edit copies all three texts into the
 * calling TableDefPanel's current step, cast to AxLinkTableStep, and asks the panel to refresh.
 * Changing the other table also reloads the list in the other-columns box. Entering a column box
 * asks the panel to preset it from the matching table definition.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using DevExpress.XtraEditors;

namespace Alrivio.Forms
{
	public class TableDef_LinkPopup : Alrivio.Forms.TransientToolFormBase
	{
		internal DevExpress.XtraEditors.ComboBoxEdit eOtherTable;
		internal DevExpress.XtraEditors.ComboBoxEdit eMyColumns;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.GroupBox groupControl1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.GroupBox groupControl2;
		private System.Windows.Forms.Label label5;
		internal DevExpress.XtraEditors.TextEdit eThisTable;
		private System.Windows.Forms.Label label1;
		internal DevExpress.XtraEditors.ComboBoxEdit eOtherColumns;
		protected System.Windows.Forms.Label label3;
		private System.ComponentModel.IContainer components;

		public TableDef_LinkPopup()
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
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.eOtherTable = new DevExpress.XtraEditors.ComboBoxEdit();
			this.eMyColumns = new DevExpress.XtraEditors.ComboBoxEdit();
			this.label2 = new System.Windows.Forms.Label();
			this.groupControl1 = new System.Windows.Forms.GroupBox();
			this.eThisTable = new DevExpress.XtraEditors.TextEdit();
			this.label4 = new System.Windows.Forms.Label();
			this.groupControl2 = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.eOtherColumns = new DevExpress.XtraEditors.ComboBoxEdit();
			this.label5 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.eOtherTable.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eMyColumns.Properties)).BeginInit();
			this.groupControl1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.eThisTable.Properties)).BeginInit();
			this.groupControl2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.eOtherColumns.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// eOtherTable
			// 
			this.eOtherTable.EditValue = "";
			this.eOtherTable.Location = new System.Drawing.Point(136, 24);
			this.eOtherTable.Name = "eOtherTable";
			this.eOtherTable.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																												 new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.DropDown)});
			this.eOtherTable.Properties.ImmediatePopup = true;
			this.eOtherTable.Size = new System.Drawing.Size(224, 20);
			this.eOtherTable.TabIndex = 3;
			this.eOtherTable.TextChanged += new System.EventHandler(this.eOtherTable_TextChanged);
			// 
			// eMyColumns
			// 
			this.eMyColumns.EditValue = "";
			this.eMyColumns.Location = new System.Drawing.Point(136, 48);
			this.eMyColumns.Name = "eMyColumns";
			this.eMyColumns.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																												 new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.DropDown)});
			this.eMyColumns.Properties.ImmediatePopup = true;
			this.eMyColumns.Size = new System.Drawing.Size(280, 20);
			this.eMyColumns.TabIndex = 5;
			this.eMyColumns.TextChanged += new System.EventHandler(this.somethingChanged);
			this.eMyColumns.Enter += new System.EventHandler(this.eMyColumns_Enter);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(8, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(116, 13);
			this.label2.TabIndex = 4;
			this.label2.Text = "Column forming relation";
			// 
			// groupControl1
			// 
			this.groupControl1.Controls.AddRange(new System.Windows.Forms.Control[] {
																						this.eThisTable,
																						this.label4,
																						this.label2,
																						this.eMyColumns});
			this.groupControl1.Location = new System.Drawing.Point(8, 8);
			this.groupControl1.Name = "groupControl1";
			this.groupControl1.Size = new System.Drawing.Size(424, 72);
			this.groupControl1.TabIndex = 9;
			this.groupControl1.TabStop = false;
			this.groupControl1.Text = "Master Table";
			// 
			// eThisTable
			// 
			this.eThisTable.EditValue = "";
			this.eThisTable.Location = new System.Drawing.Point(136, 24);
			this.eThisTable.Name = "eThisTable";
			this.eThisTable.Properties.Enabled = false;
			this.eThisTable.Size = new System.Drawing.Size(200, 20);
			this.eThisTable.TabIndex = 6;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(8, 24);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(63, 13);
			this.label4.TabIndex = 5;
			this.label4.Text = "Table name";
			// 
			// groupControl2
			// 
			this.groupControl2.Controls.AddRange(new System.Windows.Forms.Control[] {
																						this.label3,
																						this.label1,
																						this.eOtherColumns,
																						this.label5,
																						this.eOtherTable});
			this.groupControl2.Location = new System.Drawing.Point(8, 88);
			this.groupControl2.Name = "groupControl2";
			this.groupControl2.Size = new System.Drawing.Size(424, 100);
			this.groupControl2.TabIndex = 10;
			this.groupControl2.TabStop = false;
			this.groupControl2.Text = "Detail Table";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(8, 48);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(116, 13);
			this.label1.TabIndex = 6;
			this.label1.Text = "Column forming relation";
			// 
			// eOtherColumns
			// 
			this.eOtherColumns.EditValue = "";
			this.eOtherColumns.Location = new System.Drawing.Point(136, 48);
			this.eOtherColumns.Name = "eOtherColumns";
			this.eOtherColumns.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																												  new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.DropDown)});
			this.eOtherColumns.Properties.ImmediatePopup = true;
			this.eOtherColumns.Size = new System.Drawing.Size(280, 20);
			this.eOtherColumns.TabIndex = 7;
			this.eOtherColumns.TextChanged += new System.EventHandler(this.somethingChanged);
			this.eOtherColumns.Enter += new System.EventHandler(this.eOtherColumns_Enter);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(8, 24);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(63, 13);
			this.label5.TabIndex = 5;
			this.label5.Text = "Table name";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(11, 77);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(292, 13);
			this.label3.TabIndex = 8;
			this.label3.Text = "Detail rows that don\'t match any parent row will be excluded.";
			// 
			// TableDef_LinkPopup
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(442, 200);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.groupControl2,
																		  this.groupControl1});
			this.Name = "TableDef_LinkPopup";
			this.Text = "Link Tables";
			((System.ComponentModel.ISupportInitialize)(this.eOtherTable.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eMyColumns.Properties)).EndInit();
			this.groupControl1.ResumeLayout(false);
			this.groupControl1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.eThisTable.Properties)).EndInit();
			this.groupControl2.ResumeLayout(false);
			this.groupControl2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.eOtherColumns.Properties)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		protected virtual void somethingChanged(object sender, System.EventArgs e)
		{
			// changedInCode suppresses the write-back while code itself is filling the boxes.
			if (changedInCode) return;
			TableDefPanel f = (TableDefPanel)callingForm;
			Alrivio.Data.AxLinkTableStep curStep = (Alrivio.Data.AxLinkTableStep)f.curStepDef;
			curStep.OtherTable = eOtherTable.Text;
			curStep.MyColumns = eMyColumns.Text;
			curStep.OtherColumns = eOtherColumns.Text;
			f.RefreshCurStep();
		}

		private void eOtherTable_TextChanged(object sender, System.EventArgs e)
		{
			// The step is updated before the column list is rebuilt, and the new list is based on
			// the newly typed table name.
			somethingChanged(null,null);

			TableDefPanel f = (TableDefPanel)callingForm;
			
			this.eOtherColumns.Properties.Items.Clear();
			this.eOtherColumns.Properties.Items.AddRange(
				f.getUsableColumnNamesOther(eOtherTable.Text, true));
		}

		private void eMyColumns_Enter(object sender, System.EventArgs e)
		{
			TableDefPanel f = (TableDefPanel)callingForm;
			f.presetColumnTextBox(eMyColumns, f.tabledef);
		}

		private void eOtherColumns_Enter(object sender, System.EventArgs e)
		{
			// Any exception from looking up the other table or presetting the box is ignored,
			// leaving the box without a preset.
			try
			{
				TableDefPanel f = (TableDefPanel)callingForm;
				Alrivio.Data.AxTableDef otherTabledef = f.Fishnet.TableByName(eOtherTable.Text);
				f.presetColumnTextBox(eOtherColumns, otherTabledef);
			}
			catch
			{
			}
		}
	}
}
