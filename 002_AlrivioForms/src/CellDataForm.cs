/*
 * A modal editor for one CellData: its column (picked from the supplied names or typed), a display
 * expression, a default value expression and an optional control string. ShowDialog copies the
 * values into the editors and writes them back only when the dialog ends with OK. eOK_Click sets
 * OK only after eCtrl accepts the control string, whenever the override box is ticked.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Alrivio.Data;
using System.Data;

namespace Alrivio.Forms
{
	public class CellDataForm : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        private DevExpress.XtraEditors.ComboBoxEdit eCol;
        private DevExpress.XtraEditors.TextEdit eDisplayExpr;
        private ControlStringPanel eCtrl;
        private System.Windows.Forms.Button eOK;
        private System.Windows.Forms.Button eCancel;
        private DevExpress.XtraEditors.CheckEdit eOverrideDType;
        private DevExpress.XtraEditors.TextEdit eDefaultExpr;
		private System.Windows.Forms.Label label2;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CellDataForm()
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
				if (components != null) 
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
            this.label3 = new System.Windows.Forms.Label();
            this.eCol = new DevExpress.XtraEditors.ComboBoxEdit();
            this.eDisplayExpr = new DevExpress.XtraEditors.TextEdit();
            this.eOK = new System.Windows.Forms.Button();
            this.eCancel = new System.Windows.Forms.Button();
            this.eOverrideDType = new DevExpress.XtraEditors.CheckEdit();
            this.eCtrl = new ControlStringPanel();
            this.eDefaultExpr = new DevExpress.XtraEditors.TextEdit();
            this.label2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.eCol.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.eDisplayExpr.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.eOverrideDType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.eDefaultExpr.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(62, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Edit column";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(8, 37);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(94, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Display expression";
            // 
            // eCol
            // 
            this.eCol.EditValue = "";
            this.eCol.Location = new System.Drawing.Point(120, 8);
            this.eCol.Name = "eCol";
            this.eCol.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.eCol.Size = new System.Drawing.Size(224, 20);
            this.eCol.TabIndex = 0;
            // 
            // eDisplayExpr
            // 
            this.eDisplayExpr.EditValue = "";
            this.eDisplayExpr.Location = new System.Drawing.Point(120, 34);
            this.eDisplayExpr.Name = "eDisplayExpr";
            this.eDisplayExpr.Size = new System.Drawing.Size(224, 20);
            this.eDisplayExpr.TabIndex = 1;
            // 
            // eOK
            // 
            this.eOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.eOK.Location = new System.Drawing.Point(353, 249);
            this.eOK.Name = "eOK";
            this.eOK.Size = new System.Drawing.Size(60, 23);
            this.eOK.TabIndex = 4;
            this.eOK.Text = "&OK";
            this.eOK.Click += new System.EventHandler(this.eOK_Click);
            // 
            // eCancel
            // 
            this.eCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.eCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.eCancel.Location = new System.Drawing.Point(353, 281);
            this.eCancel.Name = "eCancel";
            this.eCancel.Size = new System.Drawing.Size(60, 23);
            this.eCancel.TabIndex = 5;
            this.eCancel.Text = "&Cancel";
            // 
            // eOverrideDType
            // 
            this.eOverrideDType.EditValue = true;
            this.eOverrideDType.Location = new System.Drawing.Point(11, 87);
            this.eOverrideDType.Name = "eOverrideDType";
            this.eOverrideDType.Properties.Caption = "Override display type";
            this.eOverrideDType.Size = new System.Drawing.Size(130, 19);
            this.eOverrideDType.TabIndex = 10;
            this.eOverrideDType.CheckedChanged += new System.EventHandler(this.eOverrideDType_CheckedChanged);
            // 
            // eCtrl
            // 
            this.eCtrl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.eCtrl.Location = new System.Drawing.Point(8, 112);
            this.eCtrl.Name = "eCtrl";
            this.eCtrl.Size = new System.Drawing.Size(329, 193);
            this.eCtrl.TabIndex = 3;
            // 
            // eDefaultExpr
            // 
            this.eDefaultExpr.EditValue = "";
            this.eDefaultExpr.Location = new System.Drawing.Point(120, 60);
            this.eDefaultExpr.Name = "eDefaultExpr";
            this.eDefaultExpr.Size = new System.Drawing.Size(224, 20);
            this.eDefaultExpr.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(8, 63);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(96, 13);
            this.label2.TabIndex = 11;
            this.label2.Text = "Default value expr.";
            // 
            // CellDataForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.eCancel;
            this.ClientSize = new System.Drawing.Size(425, 311);
            this.Controls.Add(this.eDefaultExpr);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.eOverrideDType);
            this.Controls.Add(this.eCancel);
            this.Controls.Add(this.eOK);
            this.Controls.Add(this.eDisplayExpr);
            this.Controls.Add(this.eCol);
            this.Controls.Add(this.eCtrl);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CellDataForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Data Cell";
            this.Shown += new System.EventHandler(this.CellDataForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.eCol.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.eDisplayExpr.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.eOverrideDType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.eDefaultExpr.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

		public bool ShowDialog(Form caller, CellData cd, string[] colnames, NutGroup nutGroup) {
			eCol.Text = cd.Col;
			eCol.Properties.Items.Clear();
			if(colnames!=null)
				eCol.Properties.Items.AddRange(colnames);
			eDisplayExpr.Text = cd.DisplayExpr;
			eDefaultExpr.Text = cd.DefaultExpr;

			// A null Ctrl means no override: the box is unchecked and the panel starts empty.
			if(cd.Ctrl==null) {
				eOverrideDType.Checked = false;
				eCtrl.Text = "";
			}
			else {
				eOverrideDType.Checked = true;
				eCtrl.Text = cd.Ctrl;
			}
			eCtrl.Initialize(nutGroup);
				
			if(ShowDialog(caller)==DialogResult.OK) {
				cd.Col = eCol.Text;
				cd.DisplayExpr = eDisplayExpr.Text;
				cd.DefaultExpr = eDefaultExpr.Text;
				// Unticking the override box stores null in Ctrl, even if the panel still holds
				// text.
				if(eOverrideDType.Checked)
					cd.Ctrl = eCtrl.Text;
				else
					cd.Ctrl = null;
				return true;
			}
			else
				return false;
		}
		/// <summary>
		/// If ValidateCS throws, its message is shown and DialogResult stays unset, so the dialog
		/// remains open for correction.
		/// </summary>
		private void eOK_Click(object sender, System.EventArgs e) {
			try {
				if(eOverrideDType.Checked)
					eCtrl.ValidateCS();
				DialogResult = DialogResult.OK;
			} catch(Exception ex) {
				MessageForm.ShowOK(this,ex.Message);
			}
		}

		private void eOverrideDType_CheckedChanged(object sender, System.EventArgs e)
		{
			// The CheckedChanged handler also runs when ShowDialog sets Checked, so the panel's
			// visibility follows the loaded value.
			eCtrl.Visible = eOverrideDType.Checked;
		}
		private void fixScrollProblem(DevExpress.XtraEditors.TextEdit ed) {
			// otherwise pretext get clobbered
			ed.Select(0,0);
			ed.ScrollToCaret();
		}
		/// <summary>
		/// This runs on Shown, once the editors are on screen, so the caret reset acts on their
		/// displayed text.
		/// </summary>
		private void CellDataForm_Shown(object sender, System.EventArgs e) {
			fixScrollProblem(eCol);
			fixScrollProblem(eDisplayExpr);
			fixScrollProblem(eDefaultExpr);
		}

	} // class CellDataForm
} // ns
