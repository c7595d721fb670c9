/*
 * Shows a modal list of the names that a NutGroup returns for a NutType and returns the one the
 * user picks. It preselects a prior value when that value is in the list, and returns null when
 * the user cancels or nothing is selected.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Alrivio.Forms
{
	public class SelectNutForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button eOK;
		private System.Windows.Forms.Button eCancel;
        private ListBox eNuts;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SelectNutForm()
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
            this.eNuts = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // eOK
            // 
            this.eOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.eOK.Location = new System.Drawing.Point(144, 192);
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
            this.eCancel.Location = new System.Drawing.Point(232, 192);
            this.eCancel.Name = "eCancel";
            this.eCancel.Size = new System.Drawing.Size(75, 23);
            this.eCancel.TabIndex = 3;
            this.eCancel.Text = "&Cancel";
            // 
            // eNuts
            // 
            this.eNuts.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.eNuts.FormattingEnabled = true;
            this.eNuts.Location = new System.Drawing.Point(13, 13);
            this.eNuts.Name = "eNuts";
            this.eNuts.Size = new System.Drawing.Size(287, 173);
            this.eNuts.TabIndex = 4;
            this.eNuts.DoubleClick += new System.EventHandler(this.eOK_Click);
            // 
            // SelectNutForm
            // 
            this.AcceptButton = this.eOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.eCancel;
            this.ClientSize = new System.Drawing.Size(312, 218);
            this.Controls.Add(this.eNuts);
            this.Controls.Add(this.eCancel);
            this.Controls.Add(this.eOK);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectNutForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select";
            this.ResumeLayout(false);

        }
		#endregion   

        /// <summary>
        /// The list is cleared and refilled on every call, so the same form can be reused for
        /// different groups.
        /// </summary>
        public string ShowDialog(Form caller, NutGroup group, NutType ntype, string prior)
        {
            eNuts.Items.Clear();
            eNuts.Items.AddRange(group.GetAllByClass(ntype));

            if (prior!=null)
            {
                // IndexOf finds only an item equal to prior. When there is no match, the list
                // opens with no selection.
                int index = eNuts.Items.IndexOf(prior);
                if (index>=0)
                    eNuts.SelectedIndex = index;
            }

            // The dialog returns OK only through eOK_Click, which the OK button and a double-click
            // on the list both reach.
            DialogResult rslt = this.ShowDialog(caller);

            if (rslt!=DialogResult.OK) return null;

            if (eNuts.SelectedIndex<0) return null;
            return (string)eNuts.SelectedItem;
        } 

        private void eOK_Click(object sender, System.EventArgs e)
        {
            // Keeps the dialog open and shows a message instead of accepting an empty choice.
            if (eNuts.SelectedIndex < 0)
            {
                Alrivio.Forms.MessageForm.ShowOK(this, "No item is selected.");
                return;
            }
            
            DialogResult = DialogResult.OK;
        }
	}
}
