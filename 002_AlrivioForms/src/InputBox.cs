/*
 * Modal single-line text prompt: Execute copies caption, prompt, text and length limits into a new
 * form and shows it over the caller. OK closes it only when the trimmed entry reaches minLength,
 * Cancel or Escape closes it at once, and only OK writes the trimmed text back.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Alrivio.Forms
{
	/// <summary>
	/// General input box.
	/// </summary>
	public class InputBox : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label	ePrompt;
		private System.Windows.Forms.TextBox	eText;
		private System.Windows.Forms.Button	eOK;
		private System.Windows.Forms.Button	eCancel;
		private System.ComponentModel.Container components = null;
        /// <summary>
        /// Minimum trimmed length checked by eOK_Click; stays 0 unless Execute sets it, so any
        /// entry passes.
        /// </summary>
        private int minLength;

        public InputBox()
		{
			InitializeComponent();
		}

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

		#region InputBox_InitializeComponents
		private void InitializeComponent()
		{
			this.ePrompt = new System.Windows.Forms.Label();
			this.eText = new System.Windows.Forms.TextBox();
			this.eOK = new System.Windows.Forms.Button();
			this.eCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// ePrompt
			this.ePrompt.AutoSize = true;
			this.ePrompt.Location = new System.Drawing.Point(8, 8);
			this.ePrompt.Name = "ePrompt";
			this.ePrompt.Size = new System.Drawing.Size(55, 13);
			this.ePrompt.TabIndex = 0;
			this.ePrompt.Text = "Enter text:";
			// eText
			this.eText.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.eText.Location = new System.Drawing.Point(8, 24);
			this.eText.Name = "eText";
			this.eText.Size = new System.Drawing.Size(400, 20);
			this.eText.TabIndex = 1;
			// eOK
			this.eOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.eOK.Location = new System.Drawing.Point(240, 48);
			this.eOK.Name = "eOK";
			this.eOK.Size = new System.Drawing.Size(75, 23);
			this.eOK.TabIndex = 2;
			this.eOK.Text = "OK";
			this.eOK.Click += new System.EventHandler(this.eOK_Click);
			// eCancel
			this.eCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.eCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.eCancel.Location = new System.Drawing.Point(320, 48);
			this.eCancel.Name = "eCancel";
			this.eCancel.Size = new System.Drawing.Size(75, 23);
			this.eCancel.TabIndex = 3;
			this.eCancel.Text = "Cancel";
			// InputBox
			this.AcceptButton = this.eOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.eCancel;
			this.ClientSize = new System.Drawing.Size(416, 77);
			this.Controls.Add(this.eCancel);
			this.Controls.Add(this.eOK);
			this.Controls.Add(this.eText);
			this.Controls.Add(this.ePrompt);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(424, 111);
			this.Name = "InputBox";
			this.ShowIcon = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Text";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// Call the input box as a Modal box, the calling form is locked until the box closes.
		/// </summary>
		/// <returns>true if OK button pressed.</returns>
		public static bool Execute(Form caller, string formCaption, string prompt, ref string text, int minLength, int maxlength)	
		{
			using (InputBox frm = new InputBox())
			{
                frm.minLength = minLength;
				frm.Text = formCaption;
				frm.ePrompt.Text = prompt;
                frm.eText.MaxLength = maxlength;
				frm.eText.Text = text;
				// ShowDialog blocks until DialogResult is set by eOK_Click or by Cancel.
				if (frm.ShowDialog(caller) == DialogResult.OK)
				{
                    text = frm.eText.Text.Trim();
                    return true;
                }
				return false;
			}
		}
		private void eOK_Click(object sender, System.EventArgs e)
		{
			// Whitespace doesn't count: with minLength 3, "  ab " trims to 2 and the dialog stays
			// open.
			if (eText.Text.Trim().Length >= minLength)
            {
                // Setting DialogResult closes the modal form.
                DialogResult = DialogResult.OK;
            }
            else
            {
                MessageForm.ShowOK(this, "Entry too short, or not entered.");
            }
		}
	}
}
