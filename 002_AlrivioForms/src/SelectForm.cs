/*
 * Shows a modal list of strings and hands back the one picked, or null. ShowDialog(caller,
 * caption, prompt, choices) fills the caption, prompt and list, selects the first entry, and then
 * blocks on the standard modal ShowDialog. The OK button has no DialogResult of its own. eOK_Click
 * is reached by the button, by double-clicking the list, or by Enter through AcceptButton, and it
 * closes with OK only when an entry is selected. Cancel and Esc close with Cancel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Alrivio.Forms
{
	/// <summary>
	/// Modal picker that returns one string from a list of choices.
	/// </summary>
	public class SelectForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button eOK;
		private System.Windows.Forms.Button eCancel;
		private System.Windows.Forms.Label ePrompt;
		private ListBox eChoices;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SelectForm()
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
			this.eOK = new System.Windows.Forms.Button();
			this.eCancel = new System.Windows.Forms.Button();
			this.ePrompt = new System.Windows.Forms.Label();
			this.eChoices = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// eOK
			// 
			this.eOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.eOK.Location = new System.Drawing.Point(144, 208);
			this.eOK.Name = "eOK";
			this.eOK.Size = new System.Drawing.Size(75, 23);
			this.eOK.TabIndex = 2;
			this.eOK.Text = "&OK";
			this.eOK.Click += new System.EventHandler(this.eOK_Click);
			// 
			// eCancel
			// 
			this.eCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.eCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.eCancel.Location = new System.Drawing.Point(232, 208);
			this.eCancel.Name = "eCancel";
			this.eCancel.Size = new System.Drawing.Size(75, 23);
			this.eCancel.TabIndex = 3;
			this.eCancel.Text = "&Cancel";
			// 
			// ePrompt
			// 
			this.ePrompt.AutoSize = true;
			this.ePrompt.Location = new System.Drawing.Point(13, 9);
			this.ePrompt.Name = "ePrompt";
			this.ePrompt.Size = new System.Drawing.Size(0, 13);
			this.ePrompt.TabIndex = 0;
			// 
			// eChoices
			// 
			this.eChoices.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.eChoices.FormattingEnabled = true;
			this.eChoices.Location = new System.Drawing.Point(13, 29);
			this.eChoices.Name = "eChoices";
			this.eChoices.Size = new System.Drawing.Size(287, 173);
			this.eChoices.TabIndex = 1;
			this.eChoices.DoubleClick += new System.EventHandler(this.eOK_Click);
			// 
			// SelectForm
			// 
			this.AcceptButton = this.eOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.eCancel;
			this.ClientSize = new System.Drawing.Size(312, 234);
			this.Controls.Add(this.eChoices);
			this.Controls.Add(this.ePrompt);
			this.Controls.Add(this.eCancel);
			this.Controls.Add(this.eOK);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Returns the chosen string, or null on cancel. The first choice starts selected.
		/// </summary>
		public string ShowDialog(Form caller, string caption, string prompt, List<string> choices)
		{
			this.Text = caption;
			ePrompt.Text = prompt;
			eChoices.Items.Clear();
			// choices must not be null. An empty list leaves nothing selected, so OK then only
			// shows the message.
			eChoices.Items.AddRange(choices.ToArray());
			if (eChoices.Items.Count > 0)
				eChoices.SelectedIndex = 0;

			DialogResult rslt = this.ShowDialog(caller);

			// Cancel, Esc and the window's close box all end up here and give null.
			if (rslt != DialogResult.OK) return null;
			return (string)eChoices.SelectedItem;
		}

		private void eOK_Click(object sender, System.EventArgs e)
		{
			if (eChoices.SelectedIndex < 0)
			{
				Alrivio.Forms.MessageForm.ShowOK(this, "No item is selected.");
				return;
			}

			DialogResult = DialogResult.OK;
		}
	}
}
