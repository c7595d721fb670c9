/*
 * Draws a small header strip with a close icon on the left, a name link in the middle and a
 * close-up icon on the right. The name link and the close-up icon are anchored to the right edge,
 * so they stretch or move with the header's width. Each click is passed on as a public event whose
 * sender is the header, not the inner label. Text and the two boolean properties read and write
 * the inner controls directly, so the header keeps no state of its own.
 */
using System;
using System.Windows.Forms;

namespace Alrivio.Forms
{
    public class ListFilterHeader : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.LinkLabel eName;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Label eClose;
        private System.Windows.Forms.Label eCloseUp;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ListFilterHeader));
            this.eName = new System.Windows.Forms.LinkLabel();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.eClose = new System.Windows.Forms.Label();
            this.eCloseUp = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // eName
            // 
            this.eName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.eName.AutoEllipsis = true;
            this.eName.Location = new System.Drawing.Point(17, 1);
            this.eName.Name = "eName";
            this.eName.Size = new System.Drawing.Size(102, 15);
            this.eName.TabIndex = 2;
            this.eName.TabStop = true;
            this.eName.Text = "name";
            this.eName.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.eName_LinkClicked);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.White;
            this.imageList1.Images.SetKeyName(0, "x.bmp");
            this.imageList1.Images.SetKeyName(1, "closeup.bmp");
            // 
            // eClose
            // 
            this.eClose.ImageIndex = 0;
            this.eClose.ImageList = this.imageList1;
            this.eClose.Location = new System.Drawing.Point(0, 0);
            this.eClose.Name = "eClose";
            this.eClose.Size = new System.Drawing.Size(16, 16);
            this.eClose.TabIndex = 3;
            this.eClose.Click += new System.EventHandler(this.eClose_Click);
            // 
            // eCloseUp
            // 
            this.eCloseUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.eCloseUp.ImageIndex = 1;
            this.eCloseUp.ImageList = this.imageList1;
            this.eCloseUp.Location = new System.Drawing.Point(118, 0);
            this.eCloseUp.Name = "eCloseUp";
            this.eCloseUp.Size = new System.Drawing.Size(16, 16);
            this.eCloseUp.TabIndex = 4;
            this.eCloseUp.Click += new System.EventHandler(this.eCloseUp_Click);
            // 
            // ListFilterHeader
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Khaki;
            this.Controls.Add(this.eCloseUp);
            this.Controls.Add(this.eClose);
            this.Controls.Add(this.eName);
            this.Name = "ListFilterHeader";
            this.Size = new System.Drawing.Size(134, 16);
            this.ResumeLayout(false);

        }

        public ListFilterHeader()
        {
            InitializeComponent();
        }

        public bool LabelTabStop
        {
            get { return eName.TabStop; }
            set { eName.TabStop = value; }
        }

        /// <summary>
        /// Redirected to the link label, so the header's text is the visible name and is not drawn
        /// anywhere else.
        /// </summary>
        public override string Text
        {
            get { return eName.Text; }
            set { eName.Text = value; }
        }

        public bool CloseUpVisible
        {
            get { return eCloseUp.Visible; }
            set { eCloseUp.Visible=value; }

        }

        /// <summary>
        /// Subscribers receive the header as sender and empty args, so they cannot tell which link
        /// area was clicked.
        /// </summary>
        public event EventHandler LinkClicked;

        public event EventHandler CloseClicked;

        public event EventHandler CloseUpClicked;

        private void eCloseUp_Click(object sender, EventArgs e)
        {
            if( CloseUpClicked != null )
                CloseUpClicked(this,EventArgs.Empty);
        }

        private void eClose_Click(object sender, EventArgs e)
        {
            if( CloseClicked != null )
                CloseClicked(this,EventArgs.Empty);

        }

        private void eName_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if( LinkClicked != null )
                LinkClicked(this,EventArgs.Empty);

        }

    }
}
