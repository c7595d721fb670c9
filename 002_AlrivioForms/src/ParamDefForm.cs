using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

using Alrivio.Util;

namespace Alrivio.Forms
{
	/// <summary>
	/// Dialog for defining one report parameter. Callers use the static Execute, which returns the
	/// new parameter or null on cancel.
	/// </summary>
	public class ParamDefForm : Form
	{
        private Label label1;
        private Label label2;
        private TextEdit eName;
        private ComboBoxEdit eType;
        private Button eOK;
        private Button eCancel;
        private TextEdit ePrompt;
        private Label label3;
        private CheckBox eMulti;
        private Label label4;
        private Label label5;
        private ComboBoxEdit eDisplayType;
        private System.ComponentModel.Container components = null;

        public ParamDefForm()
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
            this.eName = new DevExpress.XtraEditors.TextEdit();
            this.eType = new DevExpress.XtraEditors.ComboBoxEdit();
            this.eOK = new System.Windows.Forms.Button();
            this.eCancel = new System.Windows.Forms.Button();
            this.ePrompt = new DevExpress.XtraEditors.TextEdit();
            this.label3 = new System.Windows.Forms.Label();
            this.eMulti = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.eDisplayType = new DevExpress.XtraEditors.ComboBoxEdit();
            ((System.ComponentModel.ISupportInitialize)(this.eName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.eType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ePrompt.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.eDisplayType.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 33);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(38, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Name:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(16, 60);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(34, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Type:";
            // 
            // eName
            // 
            this.eName.EditValue = "";
            this.eName.Location = new System.Drawing.Point(90, 33);
            this.eName.Name = "eName";
            this.eName.Size = new System.Drawing.Size(214, 20);
            this.eName.TabIndex = 1;
            this.eName.Leave += new System.EventHandler(this.eName_Leave);
            // 
            // eType
            // 
            this.eType.EditValue = "";
            this.eType.Location = new System.Drawing.Point(90, 60);
            this.eType.Name = "eType";
            this.eType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.eType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.eType.Size = new System.Drawing.Size(214, 20);
            this.eType.TabIndex = 2;
            // 
            // eOK
            // 
            this.eOK.Location = new System.Drawing.Point(130, 172);
            this.eOK.Name = "eOK";
            this.eOK.Size = new System.Drawing.Size(75, 23);
            this.eOK.TabIndex = 5;
            this.eOK.Text = "&OK";
            this.eOK.Click += new System.EventHandler(this.eOK_Click);
            // 
            // eCancel
            // 
            this.eCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.eCancel.Location = new System.Drawing.Point(218, 172);
            this.eCancel.Name = "eCancel";
            this.eCancel.Size = new System.Drawing.Size(75, 23);
            this.eCancel.TabIndex = 6;
            this.eCancel.Text = "&Cancel";
            // 
            // ePrompt
            // 
            this.ePrompt.EditValue = "";
            this.ePrompt.Location = new System.Drawing.Point(90, 7);
            this.ePrompt.Name = "ePrompt";
            this.ePrompt.Size = new System.Drawing.Size(214, 20);
            this.ePrompt.TabIndex = 0;
            this.ePrompt.Leave += new System.EventHandler(this.ePrompt_Leave);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(16, 7);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(43, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Prompt:";
            // 
            // eMulti
            // 
            this.eMulti.AutoSize = true;
            this.eMulti.Location = new System.Drawing.Point(19, 112);
            this.eMulti.Name = "eMulti";
            this.eMulti.Size = new System.Drawing.Size(123, 17);
            this.eMulti.TabIndex = 4;
            this.eMulti.Text = "Allow multiple values";
            this.eMulti.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(53, 132);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(210, 37);
            this.label4.TabIndex = 9;
            this.label4.Text = "Multiple-values parameters can only be used in certain situations.";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(16, 86);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(67, 13);
            this.label5.TabIndex = 10;
            this.label5.Text = "Display type:";
            // 
            // eDisplayType
            // 
            this.eDisplayType.EditValue = "";
            this.eDisplayType.Location = new System.Drawing.Point(90, 86);
            this.eDisplayType.Name = "eDisplayType";
            this.eDisplayType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.eDisplayType.Size = new System.Drawing.Size(214, 20);
            this.eDisplayType.TabIndex = 3;
            // 
            // ParamDefForm
            // 
            this.AcceptButton = this.eOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.eCancel;
            this.ClientSize = new System.Drawing.Size(311, 203);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.eDisplayType);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.eMulti);
            this.Controls.Add(this.ePrompt);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.eCancel);
            this.Controls.Add(this.eOK);
            this.Controls.Add(this.eType);
            this.Controls.Add(this.eName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ParamDefForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Parameter";
            ((System.ComponentModel.ISupportInitialize)(this.eName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.eType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ePrompt.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.eDisplayType.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
		#endregion

        //-------------------------------------------------------------------------
        public static AxParameter Execute(AxParameter oldp, string[] availableTypes, string[] availableDisplayTypes)
        {
            using (ParamDefForm frm = new ParamDefForm())
            {
                frm.eType.Properties.Items.AddRange(availableTypes);
                frm.eDisplayType.Properties.Items.AddRange(availableDisplayTypes);

                if (oldp != null)
                {
                    frm.eName.Text = oldp.Name;
                    if (oldp.IsReference)
                    {
                        frm.eType.Text = oldp.RefAxisType;
                    }
                    else
                    {
                        // The first PRIMITIVE_DESCRIPTION.Length entries of availableTypes must be
                        // the primitive types. If availableTypes is shorter, this loop throws.
                        int n = AxUtil.PRIMITIVE_DESCRIPTION.Length;
                        for (int i = 0; i < n; i++)
                        {
                            string s = availableTypes[i];
                            // Entries may carry a description after " (", so "X (y)" is matched as
                            // "X".
                            int j = s.IndexOf(" (");
                            if (j >= 0)
                                s = s.Substring(0, j);
                            if (AxUtil.PrimitiveByName(s) == oldp.Primitive)
                            {
                                frm.eType.SelectedIndex = i;
                                break;
                            }
                        }
                    }

                    frm.ePrompt.Text = oldp.Prompt;
                    // eDisplayType allows typing, so a value outside the list is kept as entered.
                    frm.eDisplayType.Text = oldp.DisplayType;

                    frm.eMulti.Checked = oldp.IsMultiple;
                }

                // Values are read before the using block disposes the form.
                if (frm.ShowDialog() != DialogResult.OK) return null;

                string stype = frm.eType.Text;
                int k = stype.IndexOf(" (");
                if (k >= 0)
                    stype = stype.Substring(0, k);

                bool isref = false;
                AxPrimitive pr = AxPrimitive.STRING;
                // A type name containing "." is taken as a reference type. Its name stays in stype
                // and the primitive stays Text. Otherwise stype is cleared.
                if (stype.Contains("."))
                    isref = true;
                else
                {
                    pr = AxUtil.PrimitiveByName(stype);
                    stype = "";
                }

                return new AxParameter(frm.eName.Text, frm.ePrompt.Text, frm.eMulti.Checked, isref, pr, stype, frm.eDisplayType.Text);
            }
        }

        //-------------------------------------------------------------------------
        private void eOK_Click(object sender, EventArgs e)
        {
            // eOK has no DialogResult, so Enter and click both land here. The form closes only
            // when the normalized name and the type are non-empty.
            this.eName.Text = AxUtil.FixName(this.eName.Text, false, false, 50);

            if (this.eName.Text.Trim().Length > 0 && this.eType.Text.Trim().Length > 0)
                this.DialogResult = DialogResult.OK;
        }

        private void eName_Leave(object sender, EventArgs e)
        {
        }

        private void ePrompt_Leave(object sender, EventArgs e)
        {
            // The name is derived from the prompt only while empty, so a typed name is never
            // overwritten.
            if (this.eName.Text.Length == 0)
                this.eName.Text = AxUtil.FixName(this.ePrompt.Text, false, true, 50);
        }
    }
}
