#region Using directives

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Alrivio.Util;
using Alrivio.Data;
using DevExpress.XtraEditors;
#endregion

namespace Alrivio.Forms
{
    /// <summary>
    /// Pupup box that displays text when the user clicks a Magic Expand button.
    /// </summary>

	public class ZoomTextForm : System.Windows.Forms.Form
	{
        private System.ComponentModel.IContainer components;
        private Button eCancel;
        private Button eOK;
        private MemoEdit eText;

        /// <summary>
        /// Holds the caller's text from Execute until the Shown handler copies it into the editor.
        /// </summary>
        private string toShow;

		public ZoomTextForm()
		{
			InitializeComponent();
		}
        #region public string Execute (string value, int maxLength, bool editable)
        /// <summary>   Sets up the text edit control and brings this form to the front. </summary>
        /// <param name="value">            The value to put in the edit. </param>
        /// <param name="maxLength">        The max length allowed, or 0 for unlimited. </param>
        /// <param name="editable">         True to edit, false to show only. </param>
        /// <returns>   new text value, or null if cancelled or read only. </returns>

        public string Execute(string value, int maxLength, bool editable)
        {
            eText.Properties.ReadOnly = (!editable);
            eText.Properties.MaxLength = maxLength;
            toShow = value;
            ActiveControl = eText;

            // Only OK returns the editor text; Cancel, Escape and closing the window all give
            // null.
            return (ShowDialog() == System.Windows.Forms.DialogResult.OK)
                 ? (string)eText.Text
                 : null;
        }
        #endregion
        #region private void ZoomTextForm_Shown (object sender, EventArgs e)
        private void ZoomTextForm_Shown(object sender, EventArgs e)
        {
            // The text is applied in Shown, once the editor is on screen, so the caret move and
            // scroll below act on a visible control.
            eText.Text = toShow;
            // The caret goes to the end of the text; value must not be null, since its Length is
            // read here.
            eText.SelectionStart = toShow.Length;
            eText.ScrollToCaret();
            toShow = null; // don't wast memory.
        }
        #endregion

		#region Dispose (bool disposing)
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.eCancel = new System.Windows.Forms.Button();
            this.eOK = new System.Windows.Forms.Button();
            this.eText = new DevExpress.XtraEditors.MemoEdit();
            ((System.ComponentModel.ISupportInitialize)(this.eText.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // eCancel
            // 
            this.eCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.eCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.eCancel.Location = new System.Drawing.Point(537, 409);
            this.eCancel.Name = "eCancel";
            this.eCancel.Size = new System.Drawing.Size(75, 23);
            this.eCancel.TabIndex = 7;
            this.eCancel.Text = "Cancel";
            // 
            // eOK
            // 
            this.eOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.eOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.eOK.Location = new System.Drawing.Point(457, 409);
            this.eOK.Name = "eOK";
            this.eOK.Size = new System.Drawing.Size(75, 23);
            this.eOK.TabIndex = 6;
            this.eOK.Text = "&OK";
            // 
            // eText
            // 
            this.eText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.eText.Location = new System.Drawing.Point(12, 12);
            this.eText.Name = "eText";
            this.eText.Size = new System.Drawing.Size(600, 391);
            this.eText.TabIndex = 10;
            // 
            // ZoomTextForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.eCancel;
            this.ClientSize = new System.Drawing.Size(624, 444);
            this.Controls.Add(this.eText);
            this.Controls.Add(this.eCancel);
            this.Controls.Add(this.eOK);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ZoomTextForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Zoom Edit";
            this.Shown += new System.EventHandler(this.ZoomTextForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.eText.Properties)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

    }
}
