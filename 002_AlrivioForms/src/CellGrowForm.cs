/*
 * Modal dialog for editing a minimum and a maximum height in lines. The caller passes both in
 * through ShowDialog and gets them back only when the dialog ends with OK, which Enter or the OK
 * button produces.
 */
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

namespace Alrivio.Forms
{
	public class CellGrowForm : Form
	{
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Button eOK;
        private Button eCancel;
        private NumericUpDown eMin;
        private NumericUpDown eMax;
        private System.ComponentModel.Container components = null;

        public CellGrowForm()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null ) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.eOK = new System.Windows.Forms.Button();
            this.eCancel = new System.Windows.Forms.Button();
            this.eMin = new System.Windows.Forms.NumericUpDown();
            this.eMax = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.eMin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.eMax)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(84, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "Minimum height";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(8, 32);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(87, 16);
            this.label2.TabIndex = 1;
            this.label2.Text = "Maximum height";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(168, 8);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(28, 16);
            this.label3.TabIndex = 2;
            this.label3.Text = "lines";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(168, 32);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(97, 16);
            this.label4.TabIndex = 3;
            this.label4.Text = "lines (0=unlimited)";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(8, 80);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(272, 40);
            this.label5.TabIndex = 4;
            this.label5.Text = "Minimum height can also be controlled by the resize command (Ctrl+Arrows)";
            // 
            // eOK
            // 
            this.eOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.eOK.Location = new System.Drawing.Point(112, 128);
            this.eOK.Name = "eOK";
            this.eOK.TabIndex = 5;
            this.eOK.Text = "&OK";
            // 
            // eCancel
            // 
            this.eCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.eCancel.Location = new System.Drawing.Point(200, 128);
            this.eCancel.Name = "eCancel";
            this.eCancel.TabIndex = 6;
            this.eCancel.Text = "&Cancel";
            // 
            // eMin
            // 
            this.eMin.Location = new System.Drawing.Point(104, 8);
            this.eMin.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.eMin.Name = "eMin";
            this.eMin.Size = new System.Drawing.Size(56, 20);
            this.eMin.TabIndex = 0;
            this.eMin.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // eMax
            // 
            this.eMax.Location = new System.Drawing.Point(104, 32);
            this.eMax.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.eMax.Name = "eMax";
            this.eMax.Size = new System.Drawing.Size(56, 20);
            this.eMax.TabIndex = 1;
            // 
            // CellGrowForm
            // 
            this.AcceptButton = this.eOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.eCancel;
            this.ClientSize = new System.Drawing.Size(292, 160);
            this.Controls.Add(this.eMax);
            this.Controls.Add(this.eMin);
            this.Controls.Add(this.eCancel);
            this.Controls.Add(this.eOK);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CellGrowForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Grow to Fit";
            ((System.ComponentModel.ISupportInitialize)(this.eMin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.eMax)).EndInit();
            this.ResumeLayout(false);
        }
		#endregion

        //------------------------------------------------------------------
        public bool ShowDialog(Form caller, ref int minLines, ref int maxLines)
        {
            // NumericUpDown throws ArgumentOutOfRangeException for a value outside its range, so
            // minLines must lie in 1..100 (100 is the default Maximum) and maxLines in 0..1000.
            this.eMin.Value = minLines;
            this.eMax.Value = maxLines;

            // On Cancel or Escape the method returns false and leaves the ref arguments unchanged.
            if (base.ShowDialog(caller) != DialogResult.OK)
                return false;

            minLines = (int)this.eMin.Value;
            maxLines = (int)this.eMax.Value;

            return true;
        }
	}
}
