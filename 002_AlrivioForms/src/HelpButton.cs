/*
 * Shows the first image of its image list on a hand-cursor label filling the control, and turns a
 * click on the label into the control's own Click event, which designers pick as the default
 * event.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;

namespace Alrivio.Forms
{
	[DefaultEvent("Click")]
	public class HelpButton : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList eImages;
		private System.Windows.Forms.Label eLabel;

		public HelpButton()
		{
			InitializeComponent();
		}

		private void eLabel_Click(object sender, System.EventArgs e)
		{
			// The AppStarting cursor shows while Click handlers run. The UI thread then sleeps a
			// full second before the hand cursor comes back, so the whole window stops responding
			// for that second.
			Cursor = Cursors.AppStarting;
			OnClick(EventArgs.Empty);
			Thread.Sleep(1000);
			Cursor = Cursors.Hand;
		}

		#region Component Designer generated code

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

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HelpButton));
			this.eImages = new System.Windows.Forms.ImageList(this.components);
			this.eLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// eImages
			// 
			this.eImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("eImages.ImageStream")));
			this.eImages.TransparentColor = System.Drawing.Color.White;
			this.eImages.Images.SetKeyName(0, "help.bmp");
			// 
			// eLabel
			// 
			this.eLabel.Cursor = System.Windows.Forms.Cursors.Hand;
			this.eLabel.ImageIndex = 0;
			this.eLabel.ImageList = this.eImages;
			this.eLabel.Location = new System.Drawing.Point(0, 0);
			this.eLabel.Name = "eLabel";
			this.eLabel.Size = new System.Drawing.Size(21, 21);
			this.eLabel.TabIndex = 0;
			this.eLabel.Click += new System.EventHandler(this.eLabel_Click);
			// 
			// HelpButton
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add(this.eLabel);
			this.Name = "HelpButton";
			this.Size = new System.Drawing.Size(24, 21);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
