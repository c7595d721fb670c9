/*
 * Runs a modal find/replace dialog that collects a search mode, search text, replacement text and
 * two flags, returning them through the out parameters of ShowDialog. The OK handler checks the
 * input, stores the search and replacement text in fields, and sets DialogResult only when the
 * checks pass. Typing in the find box selects the within-cells mode.
 */
using System;
using System.Windows.Forms;


namespace Alrivio.Forms
{
	/// <summary>
	/// This is a dialog to find and replace cell contents.
	/// </summary>
	public class FindReplaceForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Button eCancel;
		private System.Windows.Forms.Button eOK;
		private System.Windows.Forms.TextBox eReplace;
		private DevExpress.XtraEditors.TextEdit eFindWhat;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton eFindWithin;
		private System.Windows.Forms.RadioButton eFindAll;
		private System.Windows.Forms.CheckBox eFormula;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox eMatchCase;
		
		/// <summary>
		/// Filled by eOK_Click and read by ShowDialog after the dialog closes; a null findInCells
		/// means all cells are included.
		/// </summary>
		private string findInCells, replaceWith;
		
		protected override void Dispose( bool disposing )
		{
			if ( disposing && components != null )
			{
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
			this.eCancel = new System.Windows.Forms.Button();
			this.eOK = new System.Windows.Forms.Button();
			this.eReplace = new System.Windows.Forms.TextBox();
			this.eFindWhat = new DevExpress.XtraEditors.TextEdit();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.eFindWithin = new System.Windows.Forms.RadioButton();
			this.eMatchCase = new System.Windows.Forms.CheckBox();
			this.eFindAll = new System.Windows.Forms.RadioButton();
			this.eFormula = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.eFindWhat.Properties)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// eCancel
			// 
			this.eCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.eCancel.Location = new System.Drawing.Point(314, 184);
			this.eCancel.Name = "eCancel";
			this.eCancel.Size = new System.Drawing.Size(75, 23);
			this.eCancel.TabIndex = 4;
			this.eCancel.Text = "Cancel";
			// 
			// eOK
			// 
			this.eOK.Location = new System.Drawing.Point(234, 184);
			this.eOK.Name = "eOK";
			this.eOK.Size = new System.Drawing.Size(75, 23);
			this.eOK.TabIndex = 3;
			this.eOK.Text = "OK";
			this.eOK.Click += new System.EventHandler(this.eOK_Click);
			// 
			// eReplace
			// 
			this.eReplace.Location = new System.Drawing.Point(12, 141);
			this.eReplace.Name = "eReplace";
			this.eReplace.Size = new System.Drawing.Size(377, 20);
			this.eReplace.TabIndex = 1;
			// 
			// eFindWhat
			// 
			this.eFindWhat.EditValue = "";
			this.eFindWhat.Location = new System.Drawing.Point(153, 43);
			this.eFindWhat.Name = "eFindWhat";
			this.eFindWhat.Size = new System.Drawing.Size(218, 20);
			this.eFindWhat.TabIndex = 2;
			this.eFindWhat.EditValueChanged += new System.EventHandler(this.eFindWhat_EditValueChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.eFindWithin);
			this.groupBox1.Controls.Add(this.eMatchCase);
			this.groupBox1.Controls.Add(this.eFindWhat);
			this.groupBox1.Controls.Add(this.eFindAll);
			this.groupBox1.Location = new System.Drawing.Point(12, 12);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(377, 102);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Find";
			// 
			// eFindWithin
			// 
			this.eFindWithin.AutoSize = true;
			this.eFindWithin.Location = new System.Drawing.Point(7, 43);
			this.eFindWithin.Name = "eFindWithin";
			this.eFindWithin.Size = new System.Drawing.Size(130, 17);
			this.eFindWithin.TabIndex = 1;
			this.eFindWithin.Text = "Find Text Within Cells:";
			this.eFindWithin.UseVisualStyleBackColor = true;
			// 
			// eMatchCase
			// 
			this.eMatchCase.AutoSize = true;
			this.eMatchCase.Location = new System.Drawing.Point(153, 69);
			this.eMatchCase.Name = "eMatchCase";
			this.eMatchCase.Size = new System.Drawing.Size(142, 17);
			this.eMatchCase.TabIndex = 3;
			this.eMatchCase.Text = "Match upper/lower case";
			this.eMatchCase.UseVisualStyleBackColor = true;
			// 
			// eFindAll
			// 
			this.eFindAll.AutoSize = true;
			this.eFindAll.Checked = true;
			this.eFindAll.Location = new System.Drawing.Point(7, 20);
			this.eFindAll.Name = "eFindAll";
			this.eFindAll.Size = new System.Drawing.Size(99, 17);
			this.eFindAll.TabIndex = 0;
			this.eFindAll.TabStop = true;
			this.eFindAll.Text = "Include All Cells";
			this.eFindAll.UseVisualStyleBackColor = true;
			// 
			// eFormula
			// 
			this.eFormula.AutoSize = true;
			this.eFormula.Location = new System.Drawing.Point(12, 167);
			this.eFormula.Name = "eFormula";
			this.eFormula.Size = new System.Drawing.Size(157, 17);
			this.eFormula.TabIndex = 2;
			this.eFormula.Text = "\"Replace with\" is a Formula";
			this.eFormula.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 122);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 13);
			this.label1.TabIndex = 11;
			this.label1.Text = "Replace with:";
			// 
			// FindReplaceForm
			// 
			this.AcceptButton = this.eOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.eCancel;
			this.ClientSize = new System.Drawing.Size(398, 220);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.eFormula);
			this.Controls.Add(this.eReplace);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.eCancel);
			this.Controls.Add(this.eOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FindReplaceForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Find/Replace Cells";
			((System.ComponentModel.ISupportInitialize)(this.eFindWhat.Properties)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		public FindReplaceForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Displays this modal form.
		/// </summary>
		/// <returns>True if the user clicks OK, otherwise false.</returns>
		public bool ShowDialog(out string findInCells, out string replaceWith, out bool isFormula, 
			out bool matchCase)
		{
			// Defaults mean a cancelled dialog yields null strings and false flags.
			findInCells = replaceWith = null;
			isFormula = matchCase = false;
			ActiveControl = this.eFindWhat;
			if(base.ShowDialog() != DialogResult.OK)
				return false;
            
			findInCells = this.findInCells;
			replaceWith = this.replaceWith;
			isFormula = eFormula.Checked;
			matchCase = eMatchCase.Checked;
			return true;
		}

		private void eOK_Click(object sender, System.EventArgs e)
		{
			// All-cells mode ignores the find box; within-cells mode rejects empty text.
			if(eFindAll.Checked)
				findInCells = null;
			else
			{
				findInCells = eFindWhat.Text;
				if(findInCells.Length == 0)
				{
					MessageForm.ShowOK("Enter something to find.");
					return;
				}
			}
			replaceWith = eReplace.Text;

			// If the formula checkbox is checked, but there's no actual formula,
			// uncheck it.
			if(replaceWith.Trim().Length == 0)
				eFormula.Checked = false;
			
			// If they entered a formula, make sure that it's valid.
			if(eFormula.Checked)
			{
				try
				{
					// Building an Expr parses the formula; a thrown exception is reported and the
					// dialog stays open.
					new Alrivio.Util.Expr(replaceWith);
				}
				catch(Exception ex)
				{
					MessageForm.ShowOK(ex.Message, "formulas", ex);
					return;
				}
			}
				
			// eOK has no DialogResult of its own, so each early return above leaves the dialog
			// open.
			DialogResult = DialogResult.OK;
		}

		private void eFindWhat_EditValueChanged(object sender, System.EventArgs e)
		{
			// Any edit, including clearing the box, switches the mode.
			eFindWithin.Checked = true;
		}
	}
}
