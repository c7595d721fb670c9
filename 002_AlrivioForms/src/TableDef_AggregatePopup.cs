/*
 * Popup form for editing the aggregate table step held in the calling TableDefPanel's curStepDef.
 * It covers the group-by columns, unique versus range grouping and its width, the calculated
 * output columns, and whether details are retained. Most handlers write each change straight into
 * that step and then call RefreshCurStep. Handlers that check changedInCode return early while it
 * is set, so controls can be filled from code without writing back. NumericColumnDefs and
 * AllColumnDefs must be assigned before the aggregation or group-by events fire, because those
 * handlers iterate them.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Alrivio.Forms {
	public class TableDef_AggregatePopup : Alrivio.Forms.TransientToolFormBase {
		#region  Constructor and Destructor
		public TableDef_AggregatePopup():base() {
			InitializeComponent();
		}
		/// <summary>
		/// Releases designer components only on an explicit dispose, then always defers to the base
		/// class.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Private Goo
		private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label eRangeLabel;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label eRangeExample;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		internal DevExpress.XtraEditors.ComboBoxEdit eIsRange;
        internal DevExpress.XtraEditors.ComboBoxEdit eGroupBy;
		internal DevExpress.XtraEditors.SpinEdit eNValues_Int;
		private System.Windows.Forms.Panel eNValues_IntPanel;
		internal DevExpress.XtraEditors.ComboBoxEdit eNValues_Date;
		private DevExpress.XtraEditors.ComboBoxEdit eInputCol;
		private DevExpress.XtraEditors.TextEdit eOutputCol;
		private System.Windows.Forms.ListBox eOutputList;
		private DevExpress.XtraEditors.SimpleButton eAdd;
		private System.Windows.Forms.Label label2;
		private DevExpress.XtraEditors.ComboBoxEdit eAggregation;
		private System.Windows.Forms.Label label4;
		internal DevExpress.XtraEditors.CheckEdit eRetain;
		private System.ComponentModel.IContainer components;


		/// <summary>
		/// Columns offered as inputs for every aggregation except Count.
		/// </summary>
		public List<Alrivio.Util.AxFieldInfo> NumericColumnDefs;
		/// <summary>
		/// Searched by exact name to find the type of the last group-by column.
		/// </summary>
		public List<Alrivio.Util.AxFieldInfo> AllColumnDefs;
		/// <summary>
		/// Records the showNumericOnly value the input list was last built for. It starts false,
		/// which matches the designer's single "Rows in group" item.
		/// </summary>
		private bool showingAllInputCols;

		private void InitializeComponent() {
			this.label1 = new System.Windows.Forms.Label();
			this.eRangeLabel = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.eRangeExample = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.eIsRange = new DevExpress.XtraEditors.ComboBoxEdit();
			this.eGroupBy = new DevExpress.XtraEditors.ComboBoxEdit();
			this.eNValues_Int = new DevExpress.XtraEditors.SpinEdit();
			this.eNValues_IntPanel = new System.Windows.Forms.Panel();
			this.eNValues_Date = new DevExpress.XtraEditors.ComboBoxEdit();
			this.eAggregation = new DevExpress.XtraEditors.ComboBoxEdit();
			this.eInputCol = new DevExpress.XtraEditors.ComboBoxEdit();
			this.eOutputCol = new DevExpress.XtraEditors.TextEdit();
			this.eOutputList = new System.Windows.Forms.ListBox();
			this.eAdd = new DevExpress.XtraEditors.SimpleButton();
			this.label2 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.eRetain = new DevExpress.XtraEditors.CheckEdit();
			((System.ComponentModel.ISupportInitialize)(this.eIsRange.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eGroupBy.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eNValues_Int.Properties)).BeginInit();
			this.eNValues_IntPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.eNValues_Date.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eAggregation.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eInputCol.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eOutputCol.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eRetain.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(5, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(121, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Create one row for each";
			// 
			// eRangeLabel
			// 
			this.eRangeLabel.AutoSize = true;
			this.eRangeLabel.Location = new System.Drawing.Point(56, 32);
			this.eRangeLabel.Name = "eRangeLabel";
			this.eRangeLabel.Size = new System.Drawing.Size(70, 13);
			this.eRangeLabel.TabIndex = 1;
			this.eRangeLabel.Text = "Ranges span";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(80, 0);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(87, 13);
			this.label3.TabIndex = 2;
			this.label3.Text = "values. Example:";
			// 
			// eRangeExample
			// 
			this.eRangeExample.AutoSize = true;
			this.eRangeExample.Location = new System.Drawing.Point(168, 0);
			this.eRangeExample.Name = "eRangeExample";
			this.eRangeExample.Size = new System.Drawing.Size(16, 13);
			this.eRangeExample.TabIndex = 3;
			this.eRangeExample.Text = "...";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(8, 56);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(118, 13);
			this.label5.TabIndex = 4;
			this.label5.Text = "For each row, calculate";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(216, 56);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(16, 13);
			this.label6.TabIndex = 5;
			this.label6.Text = "of";
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(64, 80);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(62, 13);
			this.label7.TabIndex = 6;
			this.label7.Text = "and name it";
			// 
			// eIsRange
			// 
			this.eIsRange.EditValue = "";
			this.eIsRange.Location = new System.Drawing.Point(136, 8);
			this.eIsRange.Name = "eIsRange";
			this.eIsRange.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
									      new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.eIsRange.Properties.ImmediatePopup = true;
			this.eIsRange.Properties.Items.AddRange(new object[] {
							     "unique",
							     "range of"});
			this.eIsRange.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			this.eIsRange.Size = new System.Drawing.Size(72, 20);
			this.eIsRange.TabIndex = 0;
			this.eIsRange.SelectedIndexChanged += new System.EventHandler(this.eIsRange_SelectedIndexChanged);
			// 
			// eGroupBy
			// 
			this.eGroupBy.EditValue = "";
			this.eGroupBy.Location = new System.Drawing.Point(216, 8);
			this.eGroupBy.Name = "eGroupBy";
			this.eGroupBy.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
									      new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.eGroupBy.Size = new System.Drawing.Size(248, 20);
			this.eGroupBy.TabIndex = 2;
			this.eGroupBy.Enter += new System.EventHandler(this.eGroupBy_Enter);
			this.eGroupBy.TextChanged += new System.EventHandler(this.eGroupBy_TextChanged);
			// 
			// eNValues_Int
			// 
			this.eNValues_Int.EditValue = new decimal(new int[] {
				1, 0, 0, 0});
			this.eNValues_Int.Location = new System.Drawing.Point(0, 0);
			this.eNValues_Int.Name = "eNValues_Int";
			this.eNValues_Int.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
									      new DevExpress.XtraEditors.Controls.EditorButton()});
			this.eNValues_Int.Properties.IsFloatValue = false;
			this.eNValues_Int.Properties.MaxValue = new decimal(new int[] {
				1000000, 0, 0, 0});
			this.eNValues_Int.Properties.MinValue = new decimal(new int[] {
				1, 0, 0, 0});
			this.eNValues_Int.Properties.EditValueChanged += new System.EventHandler(this.eNValues_Int_Properties_EditValueChanged);
			this.eNValues_Int.Size = new System.Drawing.Size(72, 20);
			this.eNValues_Int.TabIndex = 0;
			// 
			// eNValues_IntPanel
			// 
			this.eNValues_IntPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.eNValues_IntPanel.Controls.Add(this.eRangeExample);
			this.eNValues_IntPanel.Controls.Add(this.eNValues_Int);
			this.eNValues_IntPanel.Controls.Add(this.label3);
			this.eNValues_IntPanel.Location = new System.Drawing.Point(136, 32);
			this.eNValues_IntPanel.Name = "eNValues_IntPanel";
			this.eNValues_IntPanel.Size = new System.Drawing.Size(328, 24);
			this.eNValues_IntPanel.TabIndex = 2;
			this.eNValues_IntPanel.Text = "panelControl1";
			// 
			// eNValues_Date
			// 
			this.eNValues_Date.EditValue = "";
			this.eNValues_Date.Location = new System.Drawing.Point(136, 32);
			this.eNValues_Date.Name = "eNValues_Date";
			this.eNValues_Date.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
									       new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.eNValues_Date.Properties.Items.AddRange(new object[] {
								     "Day",
								     "Week",
								     "Month",
								     "Year"});
			this.eNValues_Date.Properties.EditValueChanged += new System.EventHandler(this.eNValues_Date_Properties_EditValueChanged);
			this.eNValues_Date.Size = new System.Drawing.Size(72, 20);
			this.eNValues_Date.TabIndex = 11;
			// 
			// eAggregation
			// 
			this.eAggregation.EditValue = "";
			this.eAggregation.Location = new System.Drawing.Point(136, 56);
			this.eAggregation.Name = "eAggregation";
			this.eAggregation.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
									      new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.eAggregation.Properties.Items.AddRange(new object[] {
							      "",
							      "Sum",
							      "Average",
							      "Minimum",
							      "Maximum",
							      "Count"});
			this.eAggregation.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			this.eAggregation.Size = new System.Drawing.Size(72, 20);
			this.eAggregation.TabIndex = 3;
			this.eAggregation.SelectedIndexChanged += new System.EventHandler(this.eAggregation_SelectedIndexChanged);
			// 
			// eInputCol
			// 
			this.eInputCol.EditValue = "";
			this.eInputCol.Location = new System.Drawing.Point(240, 56);
			this.eInputCol.Name = "eInputCol";
			this.eInputCol.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
									   new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.eInputCol.Properties.Items.AddRange(new object[] {
							 "Rows in group"});
			this.eInputCol.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			this.eInputCol.Size = new System.Drawing.Size(224, 20);
			this.eInputCol.TabIndex = 4;
			this.eInputCol.TextChanged += new System.EventHandler(this.eInputCol_TextChanged);
			// 
			// eOutputCol
			// 
			this.eOutputCol.EditValue = "";
			this.eOutputCol.Location = new System.Drawing.Point(136, 80);
			this.eOutputCol.Name = "eOutputCol";
			this.eOutputCol.Size = new System.Drawing.Size(240, 20);
			this.eOutputCol.TabIndex = 5;
			// 
			// eOutputList
			// 
			this.eOutputList.Location = new System.Drawing.Point(136, 104);
			this.eOutputList.Name = "eOutputList";
			this.eOutputList.Size = new System.Drawing.Size(328, 69);
			this.eOutputList.TabIndex = 7;
			this.eOutputList.DoubleClick += new System.EventHandler(this.eOutputList_DoubleClick);
			// 
			// eAdd
			// 
			this.eAdd.Location = new System.Drawing.Point(392, 80);
			this.eAdd.Name = "eAdd";
			this.eAdd.Size = new System.Drawing.Size(75, 23);
			this.eAdd.TabIndex = 6;
			this.eAdd.Text = "&Add";
			this.eAdd.Click += new System.EventHandler(this.eAdd_Click);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(27, 104);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(99, 13);
			this.label2.TabIndex = 17;
			this.label2.Text = "Calculated columns";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(133, 176);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(218, 13);
			this.label4.TabIndex = 18;
			this.label4.Text = "(double click to remove a calculated column)";
			// 
			// eRetain
			// 
			this.eRetain.Location = new System.Drawing.Point(12, 193);
			this.eRetain.Name = "eRetain";
			this.eRetain.Properties.Caption = "Retain original as a detail table";
			this.eRetain.Size = new System.Drawing.Size(207, 19);
			this.eRetain.TabIndex = 8;
			this.eRetain.CheckedChanged += new System.EventHandler(this.eRetain_CheckedChanged);
			// 
			// TableDef_AggregatePopup
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(474, 222);
			this.Controls.Add(this.eRetain);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.eNValues_IntPanel);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.eRangeLabel);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.eAdd);
			this.Controls.Add(this.eOutputList);
			this.Controls.Add(this.eOutputCol);
			this.Controls.Add(this.eInputCol);
			this.Controls.Add(this.eAggregation);
			this.Controls.Add(this.eGroupBy);
			this.Controls.Add(this.eIsRange);
			this.Controls.Add(this.eNValues_Date);
			this.Name = "TableDef_AggregatePopup";
			this.Text = "Summary";
			((System.ComponentModel.ISupportInitialize)(this.eIsRange.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eGroupBy.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eNValues_Int.Properties)).EndInit();
			this.eNValues_IntPanel.ResumeLayout(false);
			this.eNValues_IntPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.eNValues_Date.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eAggregation.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eInputCol.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eOutputCol.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eRetain.Properties)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Rebuilds the list in Outputs order, so a list index equals an Outputs index;
		/// double-click removal depends on this. A Sum of x named sumx shows as "sumx = Sum:x", and
		/// a Count shows as "count = Count:".
		/// </summary>
		public void BuildOutputList() {
			eOutputList.Items.Clear();
			TableDefPanel panel = (TableDefPanel)callingForm;
			Alrivio.Data.AxAggregateTableStep   ss = (Alrivio.Data.AxAggregateTableStep  ) panel.curStepDef;
			foreach(Alrivio.Data.AxAggregateTableStep.OutputDef o in ss.Outputs) {
				string s = o.OutputColumnName + " = " + o.Aggregation + ":" + o.ColumnName;
				eOutputList.Items.Add(s);
			}
			// Selects the blank aggregation item, which raises eAggregation_SelectedIndexChanged
			// and resets the input and output boxes.
			eAggregation.SelectedIndex = 0;
			System.Windows.Forms.Application.DoEvents();
		}


		private void eIsRange_SelectedIndexChanged(object sender, System.EventArgs e) {
			if (changedInCode) return;
			// switching back to unique, probably the last value might not be 1
			eNValues_Date.SelectedIndex = 0;		// day
			eNValues_Int.Value = 1;
			setNValuesVisibility();
			saveNValues();
		}

		/// <summary> the column definition of the last group by column, or null </summary>
		Alrivio.Util.AxFieldInfo lastGroupByColumnDef() {
			// For a group-by text of "Region, OrderDate", the last trimmed entry "OrderDate" is
			// matched case-sensitively against AllColumnDefs; no match gives null.
			string t = (string) eGroupBy.EditValue;
			if (t == null)
				return null;

			string[] groups = Alrivio.Util.AxUtil.SplitTrimCommaDelimString(t);
			if (groups.Length == 0)
				return null;

			t = groups[groups.Length-1];
			foreach (Alrivio.Util.AxFieldInfo colDef in AllColumnDefs) {
				if (colDef.Name.Equals(t))
					return colDef;
				}
			return null;
			}

		internal void setNValuesVisibility() {
			// Range controls appear only for "range of". Date and time columns get the period
			// combo; any other type, or an unknown column, gets the integer spinner.
			if (eIsRange.SelectedIndex != 1) {
				eRangeLabel.Visible = false;
				eNValues_IntPanel.Visible = false;
				eNValues_Date.Visible = false;
				return;
				}
			eRangeLabel.Visible = true;

			Alrivio.Util.AxFieldInfo colDef = lastGroupByColumnDef();
			if (colDef != null) {
				if (colDef.ExtPrimitive==Alrivio.Util.AxPrimitive.DATETIME || colDef.ExtPrimitive==Alrivio.Util.AxPrimitive.DATE) { 
					eNValues_Date.Visible = true;
					eNValues_IntPanel.Visible = false;
					return;
					}
				}

			// "ranges of"
			eNValues_Date.Visible = false;
			eNValues_IntPanel.Visible = true;
			}

		private void saveNValues() {
			TableDefPanel panel = (TableDefPanel)callingForm;
			Alrivio.Data.AxAggregateTableStep   ss = (Alrivio.Data.AxAggregateTableStep  ) panel.curStepDef;
			if (eNValues_Date.Visible) {
				int i = eNValues_Date.SelectedIndex;
				// Period indexes 0, 1 and 2 store 2, 7 and 30; any other index, including -1 for
				// no selection, stores 365.
				if (i == 0)
					ss.NValues = 2;		// day
				else if (i == 1)
					ss.NValues = 7;		// week
				else if (i == 2)
					ss.NValues = 30;		// month
				else 
					ss.NValues = 365;		// year
				}
			else 
				ss.NValues = (int) eNValues_Int.Value;

			panel.RefreshCurStep();
			}


		private void eGroupBy_TextChanged(object sender, System.EventArgs e) {
			if (changedInCode) return;

			TableDefPanel panel = (TableDefPanel)callingForm;
			Alrivio.Data.AxAggregateTableStep   ss = (Alrivio.Data.AxAggregateTableStep  ) panel.curStepDef;
			// The raw text is stored even when the last name matches no column.
			ss.GroupBy = eGroupBy.Text;
			panel.RefreshCurStep();

			Alrivio.Util.AxFieldInfo colDef = lastGroupByColumnDef();
			if (colDef == null) return;

			// if the last is a date/time, default to fixed size range
			Alrivio.Util.AxPrimitive xp = colDef.ExtPrimitive;
			// Setting eIsRange raises its SelectedIndexChanged handler, which resets and saves the
			// range size. Types other than these three leave the mode unchanged.
			if (xp == Alrivio.Util.AxPrimitive.DATETIME || xp == Alrivio.Util.AxPrimitive.DATE) { 
				eIsRange.SelectedIndex = 1;		// "range of"
				}
			if (xp == Alrivio.Util.AxPrimitive.INT32) { 
				eIsRange.SelectedIndex = 0;		// "unique"
				}
			} //EndSub
		
		private void eNValues_Int_Properties_EditValueChanged(object sender, System.EventArgs e) {
			saveNValues();
			// example of ranges
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// For a width of 5 this builds ",0-4,5-9,10-14"; the leading comma is then removed and
			// "..." appended.
			int start = 0;
			int del = (int) eNValues_Int.Value;
			for (int i=0; i<3; ++i) { 
				sb.Append(',');
				sb.Append(start);
				sb.Append('-');
				start += del;
				sb.Append(start-1);
				}
			sb.Remove(0,1);
			sb.Append("...");
			eRangeExample.Text = sb.ToString();
			}

		private void eNValues_Date_Properties_EditValueChanged(object sender, System.EventArgs e) {
			saveNValues();
			}

		// called when the Add button is pressed
		private void eAdd_Click(object sender, System.EventArgs e) {
			Alrivio.Data.AxAggregateTableStep.OutputDef outputDef = new Alrivio.Data.AxAggregateTableStep.OutputDef();
			// Padding with "///" keeps Substring(0,3) from throwing on blank or short text. The
			// blank item yields "///", matches nothing, and adds no output.
			string agg = (eAggregation.Text + "///").Substring(0,3).ToUpper();
			if ("SUM".Equals(agg))
				outputDef.Aggregation = Alrivio.Data.AggregateKind.Sum;
			else if ("MIN".Equals(agg))
				outputDef.Aggregation = Alrivio.Data.AggregateKind.Min;
			else if ("MAX".Equals(agg))
				outputDef.Aggregation = Alrivio.Data.AggregateKind.Max;
			else if ("AVE".Equals(agg))
				outputDef.Aggregation = Alrivio.Data.AggregateKind.Average;
			else if ("COU".Equals(agg))
				outputDef.Aggregation = Alrivio.Data.AggregateKind.Count;
			else
				return;	// bogus aggregation type

			// Count stores an empty source column name.
			outputDef.ColumnName = Alrivio.Data.AggregateKind.Count==outputDef.Aggregation? "": eInputCol.Text;
			outputDef.OutputColumnName = eOutputCol.Text;

			TableDefPanel panel = (TableDefPanel)callingForm;
			Alrivio.Data.AxAggregateTableStep   ss = (Alrivio.Data.AxAggregateTableStep  ) panel.curStepDef;
			ss.Outputs.Add(outputDef);

			BuildOutputList();
			}

		// called when one is double clicked
		private void eOutputList_DoubleClick(object sender, System.EventArgs e) { 
			// SelectedIndex is -1 when nothing is selected. The empty catch then ignores the
			// failed RemoveAt, and the list is simply rebuilt.
			int i = eOutputList.SelectedIndex;
			TableDefPanel panel = (TableDefPanel)callingForm;
			Alrivio.Data.AxAggregateTableStep   ss = (Alrivio.Data.AxAggregateTableStep  ) panel.curStepDef;
			try { ss.Outputs.RemoveAt(i); } catch { }
			BuildOutputList();
			}

		private void eAggregation_SelectedIndexChanged(object sender, System.EventArgs e) {
			string agg = eAggregation.Text;
			bool showNumericOnly = !"Count".Equals(agg);
			// The item list is rebuilt only when the mode flips between numeric columns and the
			// single "Rows in group" entry.
			if (showNumericOnly != showingAllInputCols) {
				eInputCol.Properties.Items.Clear();
				if (showNumericOnly) {
					foreach (Alrivio.Util.AxFieldInfo colDef in NumericColumnDefs) 
						eInputCol.Properties.Items.Add(colDef.Name);
					}
				else {
					eInputCol.Properties.Items.Add("Rows in group");
					}
				showingAllInputCols = showNumericOnly;
				}

			// sets text, which triggers TextChanged event
			try {
				// The try ignores any exception from selecting the first item.
				eInputCol.SelectedIndex = 0;
    			} catch {
				}

			// Called directly so the output name is refreshed even when the input text did not
			// change.
			eInputCol_TextChanged(null, null);
			}

		private void eInputCol_TextChanged(object sender, System.EventArgs e) {
			if ("Count".Equals(eAggregation.Text)) {
				eOutputCol.Text = "count";
				return;	// must be Count
				}

			// Uses the last dotted segment, so Sum of "Orders.Amount" gives "sumamount". A blank
			// aggregation yields just the lowercased column name.
			string s = eInputCol.Text;
			int j = s.LastIndexOf('.');
			if (j >= 0) s = s.Substring(j+1);
			eOutputCol.Text = (eAggregation.Text + s).ToLower();
			}

		private void eRetain_CheckedChanged(object sender, System.EventArgs e) {
			if (changedInCode) return;

			TableDefPanel panel = (TableDefPanel)callingForm;
			Alrivio.Data.AxAggregateTableStep   ss = (Alrivio.Data.AxAggregateTableStep  ) panel.curStepDef;
			// Unlike the other handlers, this one does not call RefreshCurStep.
			ss.RetainDetails = eRetain.Checked;
			}

		private void eGroupBy_Enter(object sender, EventArgs e) {
			TableDefPanel panel = (TableDefPanel)callingForm;
			// Passes the box and the panel's tabledef to presetColumnTextBox each time the
			// group-by box gains focus.
			panel.presetColumnTextBox(eGroupBy, panel.tabledef);
			}

		}
	} //EndNamespace
