/*
 * Shows one image as the control's zoomed background and lets the user load it from a file, clear
 * it, copy it, paste it or save it through a drop-down menu. The image itself lives only in
 * BackgroundImage, and JpegBytes converts it to and from JPEG bytes using the encoder and
 * quality-100 setting prepared in the constructor. ReadOnly hides the Load link and the Clear and
 * Paste items, and makes the handlers that change the image return early. Changes made through the
 * control's own UI (load, clear, paste) raise UserChangedImage, while setting JpegBytes does not.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;

namespace Alrivio.Forms
{
    public class ImageEditor : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.LinkLabel eLoad;
        private System.Windows.Forms.ImageList imageList1;
        /// <summary>
        /// Checked by the load, Enter-key, clear and paste handlers; copy and save still work when
        /// this is true.
        /// </summary>
        private bool isReadOnly = false;
        private System.Windows.Forms.Label eMore;
        private ContextMenuStrip eMoreMenu;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private ToolStripMenuItem clearToolStripMenuItem;
        private ToolStripMenuItem copyToolStripMenuItem;
        private ToolStripMenuItem pasteToolStripMenuItem;
        /// <summary>
        /// JPEG encoder found once in the constructor and shared by JpegBytes and the Save menu
        /// item.
        /// </summary>
        private ImageCodecInfo jpegCodec;
        private EncoderParameters jpegEncp;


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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImageEditor));
            this.eLoad = new System.Windows.Forms.LinkLabel();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.eMore = new System.Windows.Forms.Label();
            this.eMoreMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.eMoreMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // eLoad
            // 
            this.eLoad.AutoSize = true;
            this.eLoad.BackColor = System.Drawing.SystemColors.Control;
            this.eLoad.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.eLoad.Location = new System.Drawing.Point(3, 0);
            this.eLoad.Name = "eLoad";
            this.eLoad.Size = new System.Drawing.Size(33, 15);
            this.eLoad.TabIndex = 1;
            this.eLoad.TabStop = true;
            this.eLoad.Text = "Load";
            this.eLoad.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.eLoad_LinkClicked);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Black;
            this.imageList1.Images.SetKeyName(0, "menudrop.bmp");
            // 
            // eMore
            // 
            this.eMore.Cursor = System.Windows.Forms.Cursors.Hand;
            this.eMore.ImageIndex = 0;
            this.eMore.ImageList = this.imageList1;
            this.eMore.Location = new System.Drawing.Point(37, 0);
            this.eMore.Name = "eMore";
            this.eMore.Size = new System.Drawing.Size(15, 13);
            this.eMore.TabIndex = 3;
            this.eMore.Click += new System.EventHandler(this.eMore_Click);
            // 
            // eMoreMenu
            // 
            this.eMoreMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveToolStripMenuItem,
            this.clearToolStripMenuItem,
            this.copyToolStripMenuItem,
            this.pasteToolStripMenuItem});
            this.eMoreMenu.Name = "eMoreMenu";
            this.eMoreMenu.Size = new System.Drawing.Size(153, 114);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.saveToolStripMenuItem.Text = "Save";
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // clearToolStripMenuItem
            // 
            this.clearToolStripMenuItem.Name = "clearToolStripMenuItem";
            this.clearToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.clearToolStripMenuItem.Text = "Clear";
            this.clearToolStripMenuItem.Click += new System.EventHandler(this.clearToolStripMenuItem_Click);
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.copyToolStripMenuItem.Text = "Copy";
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.pasteToolStripMenuItem.Text = "Paste";
            this.pasteToolStripMenuItem.Click += new System.EventHandler(this.pasteToolStripMenuItem_Click);
            // 
            // ImageEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Khaki;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.Controls.Add(this.eMore);
            this.Controls.Add(this.eLoad);
            this.Name = "ImageEditor";
            this.Size = new System.Drawing.Size(253, 84);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ImageEditor_KeyPress);
            this.eMoreMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Raised after Load, Clear and Paste from the UI; assigning JpegBytes or BackgroundImage
        /// in code does not raise it.
        /// </summary>
        public event EventHandler UserChangedImage;

        public ImageEditor()
        {
            InitializeComponent();
            jpegCodec = GetImageCodecInfo(ImageFormat.Jpeg);
            jpegEncp = new EncoderParameters(1);
            // One parameter, quality 100, so every JPEG written by this control uses the highest
            // quality setting.
            jpegEncp.Param = new EncoderParameter[] { new EncoderParameter(Encoder.Quality, 100L) };
        }

        public bool ReadOnly
        {
            get { return isReadOnly; }
            // Hiding the link keeps users from starting a load; the flag also blocks the Enter-key
            // path to the same handler.
            set { isReadOnly = value; eLoad.Visible = !value; }
        }

        public byte[] JpegBytes
        {
            // Re-encodes the current image on every read, so repeated reads cost a full JPEG
            // encode each time; no image gives an empty array.
            get
            {
                if (this.BackgroundImage == null)
                    return new byte[0];
                MemoryStream ms = new MemoryStream();
                this.BackgroundImage.Save(ms, jpegCodec, jpegEncp);
                return ms.ToArray();
            }
            set
            {
                // Null and empty input both clear the image, matching what the getter returns for
                // no image.
                if (value == null || value.Length == 0)
                {
                    this.BackgroundImage = null;
                    return;
                }
                MemoryStream ms = new MemoryStream(value);
                // The stream is left open because a Bitmap built from a stream keeps reading from
                // it for its lifetime.
                this.BackgroundImage = new Bitmap(ms);
            }

        }

        /// <summary>
        /// Returns the chosen path, or null when the dialog is cancelled.
        /// </summary>
        public static string AskUserForImageFile()
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "Image Files|*.BMP;*.JPG;*.GIF";
                if (ofd.ShowDialog() != DialogResult.OK)
                    return null;
                return ofd.FileName;
            }
        }

        private void eLoad_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (isReadOnly)
                return;
            string filename = AskUserForImageFile();
            if (filename == null)
                return;
            try
            {
                this.BackgroundImage = new Bitmap(filename);
            }
            catch (Exception ex)
            {
                MessageForm.ShowOK(ex.Message, null, ex);
            }
            onImageChanged();

        }

        private void onImageChanged()
        {
            if (UserChangedImage != null)
                UserChangedImage(this, EventArgs.Empty);
        }

        /// <summary>
        /// Pressing Enter while the control has focus acts as clicking Load; the null event args
        /// are never read by that handler.
        /// </summary>
        private void ImageEditor_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (isReadOnly)
                return;
            if (e.KeyChar == '\n')
                eLoad_LinkClicked(this, null);
        }

        private void eMore_Click(object sender, EventArgs e)
        {
            // Clear and Paste are hidden rather than disabled in read-only mode; Save and Copy
            // stay available.
            clearToolStripMenuItem.Visible = !isReadOnly;
            pasteToolStripMenuItem.Visible = !isReadOnly;
            eMoreMenu.Show(eMore,Point.Empty);
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.BackgroundImage == null)
                return;
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = "JPEG|*.JPG|BMP|*.BMP|GIF|*.GIF";
                sfd.FilterIndex = 0;
                if (sfd.ShowDialog() != DialogResult.OK)
                    return;
                // FilterIndex is 1-based, so picking "GIF" yields 3 and selects Gif, "BMP" yields
                // 2 and falls to the Bmp default, and "JPEG" yields 1.
                if (sfd.FilterIndex == 1)// jpeg
                    this.BackgroundImage.Save(sfd.FileName, jpegCodec, jpegEncp);
                else
                {
                    ImageFormat format = ImageFormat.Bmp;
                    if (sfd.FilterIndex == 3)
                        format = ImageFormat.Gif;
                    this.BackgroundImage.Save(sfd.FileName, format);
                }
            }

        }

        /// <summary>
        /// Scans the installed encoders for one whose FormatID equals the format's Guid, returning
        /// null when none matches.
        /// </summary>
        public static ImageCodecInfo GetImageCodecInfo(ImageFormat format)
        {
            ImageCodecInfo[] ici = ImageCodecInfo.GetImageEncoders();

            foreach (ImageCodecInfo ici0 in ici)
                if (ici0.FormatID == format.Guid)
                    return ici0;

            return null;
        }

        private void clearToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (isReadOnly)
                return;
            this.BackgroundImage = null;
            onImageChanged();
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.BackgroundImage != null)
                Clipboard.SetImage(this.BackgroundImage);
        }

        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (isReadOnly)
                return;
            // When the clipboard has no image, the current image is kept, no event is raised and
            // the user gets a message instead.
            if (Clipboard.ContainsImage())
            {
                this.BackgroundImage = Clipboard.GetImage();
                onImageChanged();
                return;
            }
            MessageBox.Show(this.FindForm(), "Clipboard does not contain an image.", "Paste");
        }

    }
}
