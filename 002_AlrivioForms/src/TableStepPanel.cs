/*
 * User control for one step in a list of steps. A link showing the step text raises EditingStep,
 * and two icon labels drawn from the resource image list raise DeletingStep and InsertingStep.
 * Each event passes the panel itself as sender, so a host with several panels can tell which step
 * was acted on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Alrivio.Forms
{
	public class TableStepPanel : System.Windows.Forms.UserControl
	{
        private ImageList eImages;
        private System.Windows.Forms.LinkLabel eText;
        private System.Windows.Forms.Label eInsert;
        private System.Windows.Forms.Label eDelete;
        private System.ComponentModel.IContainer components;
        public event EventHandler EditingStep;
        public event EventHandler DeletingStep;
        public event EventHandler InsertingStep;

        public TableStepPanel()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(TableStepPanel));
            this.eImages = new System.Windows.Forms.ImageList(this.components);
            this.eText = new System.Windows.Forms.LinkLabel();
            this.eInsert = new System.Windows.Forms.Label();
            this.eDelete = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // eImages
            // 
            this.eImages.ImageSize = new System.Drawing.Size(16, 16);
            this.eImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("eImages.ImageStream")));
            this.eImages.TransparentColor = System.Drawing.Color.White;
            // 
            // eText
            // 
            this.eText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.eText.Location = new System.Drawing.Point(24, 0);
            this.eText.Name = "eText";
            this.eText.Size = new System.Drawing.Size(360, 14);
            this.eText.TabIndex = 2;
            this.eText.TabStop = true;
            this.eText.Text = "1. Step";
            this.eText.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.eText_LinkClicked);
            // 
            // eInsert
            // 
            this.eInsert.Cursor = System.Windows.Forms.Cursors.Hand;
            this.eInsert.ImageIndex = 1;
            this.eInsert.ImageList = this.eImages;
            this.eInsert.Location = new System.Drawing.Point(18, 16);
            this.eInsert.Name = "eInsert";
            this.eInsert.Size = new System.Drawing.Size(18, 16);
            this.eInsert.TabIndex = 6;
            this.eInsert.Click += new System.EventHandler(this.eInsert_LinkClicked);
            // 
            // eDelete
            // 
            this.eDelete.Cursor = System.Windows.Forms.Cursors.Hand;
            this.eDelete.ImageIndex = 0;
            this.eDelete.ImageList = this.eImages;
            this.eDelete.Location = new System.Drawing.Point(0, 0);
            this.eDelete.Name = "eDelete";
            this.eDelete.Size = new System.Drawing.Size(18, 16);
            this.eDelete.TabIndex = 7;
            this.eDelete.Click += new System.EventHandler(this.eDelete_LinkClicked);
            // 
            // TableStepPanel
            // 
            this.Controls.Add(this.eDelete);
            this.Controls.Add(this.eInsert);
            this.Controls.Add(this.eText);
            this.Name = "TableStepPanel";
            this.Size = new System.Drawing.Size(392, 344);
            this.ResumeLayout(false);
        }
		#endregion

        /// <summary>
        /// Reads and writes the link's text directly; the panel keeps no separate copy.
        /// </summary>
        public string StepText
        {
            get { return this.eText.Text; }
            set { this.eText.Text = value; }
        }

        private void eDelete_LinkClicked(object sender, EventArgs e)
        {
            // The null check skips raising the event when nothing subscribes, since invoking a
            // null delegate would throw NullReferenceException.
            if (DeletingStep != null)
            {
                DeletingStep(this, EventArgs.Empty);
            }
        }

        private void eInsert_LinkClicked(object sender, EventArgs e)
        {
            if (InsertingStep != null)
            {
                InsertingStep(this, EventArgs.Empty);
            }
        }

        private void eText_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            if (EditingStep != null)
            {
                EditingStep(this, EventArgs.Empty);
            }
        }
	}
}
