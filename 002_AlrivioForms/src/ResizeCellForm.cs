/*
 * Modal dialog for resizing a cell with the arrow keys. Left and Right change the preview width by
 * 20 pixels; Up and Down change its line count by one. ShowDialog sets the preview from the
 * caller's width, lines, text and font, and it reports the new size through its out parameters
 * only when OK is chosen.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Alrivio.Forms
{
    public class ResizeCellForm : Form
    {
        /// <summary>
        /// Taken from font.Height; the preview height is always curLines times this value.
        /// </summary>
        int lineHeight;
        int curLines;

        private IContainer components;
        private Button eOK;
        private Button eCancel;
        private Label label1;
        private Label ePreview;

        public ResizeCellForm()
        {
            InitializeComponent();
        }

        public bool ShowDialog(Form caller, int origWidth, int origLines, string previewContents,
            Font font, out int finalWidth, out int finalLines)
        {
            // The out values are set first so that a cancel hands back the original size.
            finalWidth = origWidth;
            finalLines = origLines;
            ePreview.Width = origWidth;
            ePreview.Text = previewContents;
            ePreview.Font = font;
            lineHeight = font.Height;
            curLines = origLines;
            ePreview.Height = lineHeight * origLines;
            setFormSize();
            if (this.ShowDialog(caller) == System.Windows.Forms.DialogResult.OK)
            {
                finalWidth = ePreview.Width;
                finalLines = curLines;
                return true;
            }
            else
            {
                return false;
            }
        }

        void setFormSize()
        {
            // Keeps a minimum of 350 by 155. A 400-pixel preview gives a 442-pixel form; 3 lines
            // of 13 pixels give max(155, 154) = 155.
            this.Width = Math.Max(350, 42 + ePreview.Width);
            this.Height = Math.Max(155, 115 + ePreview.Height);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            int addWidth = 0; // pixels
            int addLines = 0;  // number
            // Clearing Control makes Ctrl+arrow act like a plain arrow; other modifiers still fall
            // through to the base.
            keyData &= ~Keys.Control;
            if (keyData == Keys.Left)
            {
                addWidth = -20;
            }
            else if (keyData == Keys.Right)
            {
                addWidth = +20;
            }
            else if (keyData == Keys.Up)
            {
                addLines = -1;
            }
            else if (keyData == Keys.Down)
            {
                addLines = +1;
            }

            if (addWidth == 0 && addLines == 0) return base.ProcessCmdKey(ref msg, keyData);

            // Width never drops below 20 and lines never below 1; for example, width 30 with Left
            // gives max(20, 10) = 20.
            ePreview.Width = Math.Max(20, ePreview.Width + addWidth);
            curLines = Math.Max(1, curLines + addLines);
            ePreview.Height = curLines * lineHeight;
            setFormSize();
            // Returning true consumes the arrow key, so it does not also move focus between the
            // buttons.
            return true;
        }



        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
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
            this.label1 = new System.Windows.Forms.Label();
            this.ePreview = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // eOK
            // 
            this.eOK.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.eOK.DialogResult = DialogResult.OK;
            this.eOK.Location = new System.Drawing.Point(179, 92);
            this.eOK.Name = "eOK";
            this.eOK.Size = new System.Drawing.Size(75, 23);
            this.eOK.TabIndex = 0;
            this.eOK.Text = "&OK";
            this.eOK.UseVisualStyleBackColor = true;
            // 
            // eCancel
            // 
            this.eCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.eCancel.DialogResult = DialogResult.Cancel;
            this.eCancel.Location = new System.Drawing.Point(260, 92);
            this.eCancel.Name = "eCancel";
            this.eCancel.Size = new System.Drawing.Size(75, 23);
            this.eCancel.TabIndex = 1;
            this.eCancel.Text = "&Cancel";
            this.eCancel.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(255, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Use ARROWS to change cell size, then press Enter.";
            // 
            // ePreview
            // 
            this.ePreview.BackColor = System.Drawing.Color.White;
            this.ePreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ePreview.Location = new System.Drawing.Point(35, 40);
            this.ePreview.Name = "ePreview";
            this.ePreview.Size = new System.Drawing.Size(80, 40);
            this.ePreview.TabIndex = 3;
            this.ePreview.Text = "CELL CONTENTS";
            // 
            // ResizeCellForm
            // 
            this.AcceptButton = this.eOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.eCancel;
            this.ClientSize = new System.Drawing.Size(342, 123);
            this.Controls.Add(this.ePreview);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.eCancel);
            this.Controls.Add(this.eOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ResizeCellForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Resize";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
