/*
 * Shows a modal dialog for defining a user-defined bulk-operation step. Its combo box is filled
 * with the code-class entries from the given group, and the method text box names the method to
 * call. On OK it builds a new step from the two fields; otherwise it returns null.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Alrivio.Data;

namespace Alrivio.Forms
{
	public class BulkOpCodeStepForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.TextBox eMethod;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Label label15;
		private DevExpress.XtraEditors.ComboBoxEdit eOtherNut;
		private System.Windows.Forms.Button eOK;
		private System.Windows.Forms.Button eCancel;
		private System.ComponentModel.IContainer components = null;
		private NutGroup nutGroup;

		public BulkOpCodeStepForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Any template only pre-fills the fields and is never changed. A fresh step is returned
		/// each time, and a null template starts the dialog blank.
		/// </summary>
		public BulkOpStep ShowDialog(
			BulkOpStep template,
			AxPond pond,
			NutGroup nutGroup)
		{
			this.nutGroup = nutGroup;
			eOtherNut.Properties.Items.Clear();
			eOtherNut.Properties.Items.AddRange(nutGroup.GetAllByClass(NutType.Code));
			if (template != null)
			{
				eOtherNut.Text = template.OtherNut;
				eMethod.Text = template.StringArg1;
			}
			// The OK button and the AcceptButton both produce DialogResult.OK. Cancel, Escape or
			// closing the window gives any other result, which returns null.
			if (this.ShowDialog() != System.Windows.Forms.DialogResult.OK)
				return null;
			BulkOpStep result = new BulkOpStep();
			result.Kind = BulkOpStepKind.UserDefined;
			result.OtherNut = eOtherNut.Text;
			result.StringArg1 = eMethod.Text;
			return result;
		}

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BulkOpCodeStepForm));
            this.label1 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.eMethod = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.eOtherNut = new DevExpress.XtraEditors.ComboBoxEdit();
            this.eOK = new System.Windows.Forms.Button();
            this.eCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.eOtherNut.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(61, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Code block";
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(12, 96);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(186, 13);
            this.label17.TabIndex = 18;
            this.label17.Text = "The method must have the signature: ";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(32, 114);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(437, 13);
            this.label16.TabIndex = 17;
            this.label16.Text = "public static object MyMethod(AxPond pond, AxParameterShed paramShed, AxDataSet ds" +
                ")";
            // 
            // eMethod
            // 
            this.eMethod.Location = new System.Drawing.Point(125, 39);
            this.eMethod.Name = "eMethod";
            this.eMethod.Size = new System.Drawing.Size(322, 20);
            this.eMethod.TabIndex = 1;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(122, 62);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(219, 13);
            this.label14.TabIndex = 16;
            this.label14.Text = "Example: MyNamespace.MyClass.MyMethod";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(12, 42);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(92, 13);
            this.label15.TabIndex = 15;
            this.label15.Text = "Class and Method";
            // 
            // eOtherNut
            // 
            this.eOtherNut.EditValue = "";
            this.eOtherNut.Location = new System.Drawing.Point(125, 13);
            this.eOtherNut.Name = "eOtherNut";
            this.eOtherNut.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.eOtherNut.Size = new System.Drawing.Size(322, 20);
            this.eOtherNut.TabIndex = 0;
            // 
            // eOK
            // 
            this.eOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.eOK.Location = new System.Drawing.Point(313, 143);
            this.eOK.Name = "eOK";
            this.eOK.Size = new System.Drawing.Size(75, 23);
            this.eOK.TabIndex = 19;
            this.eOK.Text = "&OK";
            this.eOK.UseVisualStyleBackColor = true;
            // 
            // eCancel
            // 
            this.eCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.eCancel.Location = new System.Drawing.Point(394, 143);
            this.eCancel.Name = "eCancel";
            this.eCancel.Size = new System.Drawing.Size(75, 23);
            this.eCancel.TabIndex = 20;
            this.eCancel.Text = "&Cancel";
            this.eCancel.UseVisualStyleBackColor = true;
            // 
            // BulkOpCodeStepForm
            // 
            this.AcceptButton = this.eOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.eCancel;
            this.ClientSize = new System.Drawing.Size(481, 178);
            this.Controls.Add(this.eOK);
            this.Controls.Add(this.eCancel);
            this.Controls.Add(this.eOtherNut);
            this.Controls.Add(this.label17);
            this.Controls.Add(this.label16);
            this.Controls.Add(this.eMethod);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.label15);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BulkOpCodeStepForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Process Step";
            ((System.ComponentModel.ISupportInitialize)(this.eOtherNut.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
	}
}
