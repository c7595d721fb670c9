/*
 * Edits a fast-filter step of a table definition: a column, a main operator (Equals, Starts with
 * or Is in range), bound values or parameters and a prompt. Every edit ends in somethingChanged.
 * It updates which bound controls are shown and, unless changedInCode is set, copies the whole
 * form into the calling TableDefPanel's current step and refreshes it. Choosing a column retypes
 * both bound entries to that column's primitive type, and boolean columns are forced back to
 * Equals.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Alrivio.Data;
using Alrivio.Util;

namespace Alrivio.Forms
{
	public class TableDef_FastFilterPopup : TransientToolFormBase
	{
		private System.Windows.Forms.Label label1;
		internal DevExpress.XtraEditors.ComboBoxEdit eFilterProperty;
		internal DevExpress.XtraEditors.ComboBoxEdit eMainOperator;
		private System.Windows.Forms.Label label2;
		internal VariantOrParamEntry eFrom;
		internal VariantOrParamEntry eTo;
		internal DevExpress.XtraEditors.ComboBoxEdit eLoOperator;
		internal DevExpress.XtraEditors.ComboBoxEdit eHiOperator;
		private System.Windows.Forms.Label label3;
		internal DevExpress.XtraEditors.TextEdit ePrompt;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Type of the last column that was matched; checkBoolRestriction reads it to keep boolean
		/// columns on Equals.
		/// </summary>
		AxPrimitive curPrimitive=AxPrimitive.NULL;
		public TableDef_FastFilterPopup()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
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
			this.eFilterProperty = new DevExpress.XtraEditors.ComboBoxEdit();
			this.eMainOperator = new DevExpress.XtraEditors.ComboBoxEdit();
			this.label2 = new System.Windows.Forms.Label();
			this.eFrom = new VariantOrParamEntry();
			this.eTo = new VariantOrParamEntry();
			this.eLoOperator = new DevExpress.XtraEditors.ComboBoxEdit();
			this.eHiOperator = new DevExpress.XtraEditors.ComboBoxEdit();
			this.label3 = new System.Windows.Forms.Label();
			this.ePrompt = new DevExpress.XtraEditors.TextEdit();
			((System.ComponentModel.ISupportInitialize)(this.eFilterProperty.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eMainOperator.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eLoOperator.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eHiOperator.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ePrompt.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(46, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Property";
			// 
			// eFilterProperty
			// 
			this.eFilterProperty.EditValue = "";
			this.eFilterProperty.Location = new System.Drawing.Point(64, 8);
			this.eFilterProperty.Name = "eFilterProperty";
			this.eFilterProperty.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																													new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.eFilterProperty.Properties.ImmediatePopup = true;
			this.eFilterProperty.Size = new System.Drawing.Size(416, 20);
			this.eFilterProperty.TabIndex = 8;
			this.eFilterProperty.Enter += new System.EventHandler(this.eFilterProperty_Enter);
			this.eFilterProperty.TextChanged += new System.EventHandler(this.eFilterProperty_TextChanged);
			// 
			// eMainOperator
			// 
			this.eMainOperator.EditValue = "";
			this.eMainOperator.Location = new System.Drawing.Point(64, 32);
			this.eMainOperator.Name = "eMainOperator";
			this.eMainOperator.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																												  new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.eMainOperator.Properties.Items.AddRange(new object[] {
																		  "Equals",
																		  "Starts with",
																		  "Is in range"});
			this.eMainOperator.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			this.eMainOperator.Size = new System.Drawing.Size(96, 20);
			this.eMainOperator.TabIndex = 9;
			this.eMainOperator.SelectedIndexChanged += new System.EventHandler(this.eMainOperator_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(8, 32);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(29, 13);
			this.label2.TabIndex = 10;
			this.label2.Text = "Filter";
			// 
			// eFrom
			// 
			this.eFrom.ConstantValue = "";
			this.eFrom.EntryType = Alrivio.Util.AxPrimitive.NULL;
			this.eFrom.Location = new System.Drawing.Point(136, 56);
			this.eFrom.Name = "eFrom";
			this.eFrom.SelectedParam = null;
			this.eFrom.Size = new System.Drawing.Size(536, 22);
			this.eFrom.TabIndex = 11;
			this.eFrom.Changed += new System.EventHandler(this.somethingChanged);
			// 
			// eTo
			// 
			this.eTo.ConstantValue = "";
			this.eTo.EntryType = Alrivio.Util.AxPrimitive.NULL;
			this.eTo.Location = new System.Drawing.Point(136, 80);
			this.eTo.Name = "eTo";
			this.eTo.SelectedParam = null;
			this.eTo.Size = new System.Drawing.Size(536, 22);
			this.eTo.TabIndex = 14;
			this.eTo.Changed += new System.EventHandler(this.somethingChanged);
			// 
			// eLoOperator
			// 
			this.eLoOperator.EditValue = "";
			this.eLoOperator.Location = new System.Drawing.Point(8, 56);
			this.eLoOperator.Name = "eLoOperator";
			this.eLoOperator.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																												 new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.eLoOperator.Properties.Items.AddRange(new object[] {
																		">=",
																		">",
																		"No lower limit"});
			this.eLoOperator.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			this.eLoOperator.Size = new System.Drawing.Size(119, 20);
			this.eLoOperator.TabIndex = 15;
			this.eLoOperator.SelectedIndexChanged += new System.EventHandler(this.somethingChanged);
			// 
			// eHiOperator
			// 
			this.eHiOperator.EditValue = "";
			this.eHiOperator.Location = new System.Drawing.Point(8, 80);
			this.eHiOperator.Name = "eHiOperator";
			this.eHiOperator.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																												 new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.eHiOperator.Properties.Items.AddRange(new object[] {
																		"<=",
																		"<",
																		"No upper limit"});
			this.eHiOperator.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			this.eHiOperator.Size = new System.Drawing.Size(119, 20);
			this.eHiOperator.TabIndex = 16;
			this.eHiOperator.SelectedIndexChanged += new System.EventHandler(this.somethingChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(8, 112);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(197, 13);
			this.label3.TabIndex = 17;
			this.label3.Text = "Prompt to control whether filter is applied";
			// 
			// ePrompt
			// 
			this.ePrompt.EditValue = "";
			this.ePrompt.Location = new System.Drawing.Point(224, 112);
			this.ePrompt.Name = "ePrompt";
			this.ePrompt.Size = new System.Drawing.Size(440, 20);
			this.ePrompt.TabIndex = 18;
			this.ePrompt.TextChanged += new System.EventHandler(this.somethingChanged);
			// 
			// TableDef_FastFilterPopup
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(674, 136);
			this.Controls.Add(this.ePrompt);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.eHiOperator);
			this.Controls.Add(this.eLoOperator);
			this.Controls.Add(this.eTo);
			this.Controls.Add(this.eFrom);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.eMainOperator);
			this.Controls.Add(this.eFilterProperty);
			this.Name = "TableDef_FastFilterPopup";
			this.Text = "Fast Filter";
			((System.ComponentModel.ISupportInitialize)(this.eFilterProperty.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eMainOperator.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eLoOperator.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eHiOperator.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ePrompt.Properties)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Index 2 is "Is in range". Each bound entry shows only while its operator index is below
		/// 2, so "No lower limit" hides eFrom, and an unselected operator (-1) still shows it.
		/// </summary>
		public void SetVisibility() {
			if (eMainOperator.SelectedIndex==2)
			{
				eLoOperator.Visible=true;
				eHiOperator.Visible=true;
				eFrom.Visible=eLoOperator.SelectedIndex<2;
				eTo.Visible=eHiOperator.SelectedIndex<2;
			}
			else
			{
				eLoOperator.Visible=false;
				eHiOperator.Visible=false;
				eFrom.Visible=true;
				eTo.Visible=false;
			}
		}

		private void somethingChanged(object sender, System.EventArgs e)
		{	
			SetVisibility();
			// Visibility is updated before this guard, so the layout follows changes made in code
			// as well.
			if (changedInCode)
				return;
			TableDefPanel ff=(TableDefPanel)callingForm;
			AxFastFilterTableStep fs=(AxFastFilterTableStep)(ff.curStepDef);

			fs.FilterColumn=eFilterProperty.Text;
			try
			{
				// If reading the constant throws, the step gets an empty string and the update
				// carries on.
				fs.Value=eFrom.ConstantValue;
			}
			catch
			{
				fs.Value="";			
			}
			// Both bounds start as copies of the first entry with inclusive '[' and ']', so Equals
			// and Starts with leave Value2 and Parameter2 equal to the first bound.
			fs.Value2=fs.Value;

			fs.Operator='[';
			fs.Operator2=']';
			fs.Parameter=eFrom.SelectedParam;
			fs.Parameter2=fs.Parameter;
			if (eMainOperator.SelectedIndex==1)
			{
				fs.Operator='$';
			}
			else if (eMainOperator.SelectedIndex==2)
			{
				try
				{
					// Example: choosing ">" with "No upper limit" gives Operator '(' and Operator2
					// '-', and Parameter2 becomes null while Value2 still holds eTo's value.
					fs.Value2=eTo.ConstantValue;
				}
				catch
				{
					fs.Value2="";			
				}
				fs.Parameter2=eTo.SelectedParam;
				if (eLoOperator.SelectedIndex==1)
				{
					fs.Operator='(';
				}
				else if (eLoOperator.SelectedIndex==2)
				{
					fs.Operator='-';
					fs.Parameter=null;
				}
				if (eHiOperator.SelectedIndex==1)
				{
					fs.Operator2=')';
				}
				else if (eHiOperator.SelectedIndex==2)
				{
					fs.Operator2='-';
					fs.Parameter2=null;
				}
			}
			fs.Prompt=ePrompt.Text;
			ff.RefreshCurStep();
		}

		private void eFilterProperty_TextChanged(object sender, System.EventArgs e)
		{
			TableDefPanel ff=(TableDefPanel)callingForm;
			AxFieldInfo f=ff.getCurUsableColumnDef(eFilterProperty.Text,false);
			// When no usable column matches, both entries get the NULL type and lose their
			// editors.
			if (f==null)
			{
				eFrom.EntryType=AxPrimitive.NULL;
				eTo.EntryType=AxPrimitive.NULL;
			}	
			else
			{
				curPrimitive=f.ExtPrimitive;
				eFrom.EntryType=f.ExtPrimitive;
				eTo.EntryType=f.ExtPrimitive;
			}
			checkBoolRestriction();
			// The column change is then written to the step through the same path as every other
			// edit.
			somethingChanged(eFilterProperty,e);
		}

		bool checkBoolRestriction() {
			if (curPrimitive==AxPrimitive.BOOL && eMainOperator.SelectedIndex>0)
			{
				// Setting SelectedIndex re-raises SelectedIndexChanged. The flag makes that inner
				// somethingChanged return after SetVisibility, so the caller writes the step only
				// once.
				changedInCode=true;
				eMainOperator.SelectedIndex=0;
				changedInCode=false;
				return true;
			}
			return false;
		}

		private void eMainOperator_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			checkBoolRestriction();
			somethingChanged(sender,e);
		}

		private void eFilterProperty_Enter(object sender, System.EventArgs e)
		{
			TableDefPanel ff=(TableDefPanel)callingForm;
			// Each time the column box gains focus, the panel fills its list from the current
			// table definition.
			ff.presetColumnTextBox(eFilterProperty,ff.tabledef);
		}
	}
}
