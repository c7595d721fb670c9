/*
 * Popup that edits the sort settings of the calling TableDefPanel's current step, which must be an
 * AxSortTableStep. Each text edit writes straight into that step, SortBy from the column box and
 * SortByParameter from the parameter box, and then asks the panel to refresh the step. Changes
 * that the base class flags as made in code are skipped. Entering the column box first has the
 * panel preset it from its table definition.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using System.ComponentModel;
using Alrivio;
using Alrivio.Data;

namespace Alrivio.Forms {
	public class TableDef_SortPopup : Alrivio.Forms.TransientToolFormBase {
		internal DevExpress.XtraEditors.ComboBoxEdit eSortParam;
		private System.Windows.Forms.Label label6;
		internal DevExpress.XtraEditors.ComboBoxEdit eSortColumns;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label1;
		private System.ComponentModel.IContainer components = null;

		public TableDef_SortPopup() {
			InitializeComponent();
		}

		protected override void Dispose(bool disposing) {
			if( disposing )
				if(components != null)
					components.Dispose();
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.eSortParam = new DevExpress.XtraEditors.ComboBoxEdit();
			this.label6 = new System.Windows.Forms.Label();
			this.eSortColumns = new DevExpress.XtraEditors.ComboBoxEdit();
			this.label4 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.eSortParam.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eSortColumns.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// eSortParam
			// 
			this.eSortParam.EditValue = "";
			this.eSortParam.Location = new System.Drawing.Point(112, 56);
			this.eSortParam.Name = "eSortParam";
			this.eSortParam.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																											   new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.eSortParam.Properties.ImmediatePopup = true;
			this.eSortParam.Size = new System.Drawing.Size(144, 20);
			this.eSortParam.TabIndex = 9;
			this.eSortParam.TextChanged += new System.EventHandler(this.eSortParam_TextChanged);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(8, 56);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(82, 13);
			this.label6.TabIndex = 8;
			this.label6.Text = "Or by parameter";
			// 
			// eSortColumns
			// 
			this.eSortColumns.EditValue = "";
			this.eSortColumns.Location = new System.Drawing.Point(112, 8);
			this.eSortColumns.Name = "eSortColumns";
			this.eSortColumns.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																												 new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.eSortColumns.Properties.ImmediatePopup = true;
			this.eSortColumns.Size = new System.Drawing.Size(416, 20);
			this.eSortColumns.TabIndex = 7;
			this.eSortColumns.Enter += new System.EventHandler(this.eSortColumns_Enter);
			this.eSortColumns.TextChanged += new System.EventHandler(this.eSortColumns_TextChanged);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(8, 8);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(84, 13);
			this.label4.TabIndex = 6;
			this.label4.Text = "Sort by property:";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(112, 32);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(364, 13);
			this.label1.TabIndex = 10;
			this.label1.Text = "Choose a single property from the list, or type multiple separated by commas.";
			// 
			// TableDef_SortPopup
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(570, 88);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.eSortParam);
			this.Controls.Add(this.eSortColumns);
			this.Name = "TableDef_SortPopup";
			this.Text = "Sort";
			((System.ComponentModel.ISupportInitialize)(this.eSortParam.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eSortColumns.Properties)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void eSortColumns_TextChanged(object sender, System.EventArgs e) {
			if (!base.changedInCode) {
				TableDefPanel tdf = (TableDefPanel) this.callingForm;
				((AxSortTableStep) tdf.curStepDef).SortBy = this.eSortColumns.Text.Trim();
				tdf.RefreshCurStep();
			}
		}

		private void eSortParam_TextChanged(object sender, System.EventArgs e) {
			if (!base.changedInCode) {
				TableDefPanel tdf = (TableDefPanel) this.callingForm;
				string val = this.eSortParam.Text.Trim();
				// Blank input is stored as null, not as an empty string.
				if (val.Length == 0) val = null;
				((AxSortTableStep) tdf.curStepDef).SortByParameter = val;
				tdf.RefreshCurStep();
			}
		}

		private void eSortColumns_Enter(object sender, System.EventArgs e) {
			TableDefPanel tdf = (TableDefPanel) this.callingForm;
			tdf.presetColumnTextBox(this.eSortColumns, tdf.tabledef);
		}
	}
}
