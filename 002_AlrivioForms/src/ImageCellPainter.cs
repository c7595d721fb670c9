/*
 * Shows a binary column as a picture. An ImageEditor edits it, and Paint decodes the bytes and
 * draws them fitted to the cell. The editor's UserChangedImage event sets modifiedFlag, which
 * PopulateControl clears on each load and SaveValue checks. A row is therefore written only when
 * the user changed the image after the last populate.
 */
using System;
using System.Windows.Forms;
using System.Data;

using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;


namespace Alrivio.Forms {
	public class ImageCellPainter : DataCellPainter {
        protected ImageEditor ctrl;
        protected bool modifiedFlag;

        public ImageCellPainter(CellData celldef, DataCellController cc, DataColumn col, bool readOnly, Font font) : base(celldef, cc, col, font) {
            ctrl = new ImageEditor();
            ctrl.ReadOnly = readOnly;
            ctrl.UserChangedImage += new EventHandler(ctrl_UserChangedImage);
        }

        private void ctrl_UserChangedImage(object sender, EventArgs e) {
            this.modifiedFlag = true;
        }

        public override Control Control {
            get {
                return ctrl;
            }
        }

        public override void ShowControl(Control parent, Rectangle bounds) {
            positionEditor(ctrl, parent, bounds, 0, 0);
        }

        public override void PopulateControl(DataRow row) {
            modifiedFlag = false;
            try { 
                // A DBNull value fails the cast, so the editor opens with no image.
                ctrl.JpegBytes = (byte[])row[column];
            } catch { 
                ctrl.JpegBytes = null;
            }
        }

        public override bool SaveValue(DataRow row) {
            if (!modifiedFlag)
                return false;
            row[column] = ctrl.JpegBytes;
            return true;
        }

        public override int MeasureContents(DataRow row, bool isForPrint, Font font) {
            // The height is MinLines lines of the given font, whatever the image size.
            return celldef.MinLines * font.Height;
        }

        public override void Paint(Graphics g,Rectangle cellRect, Rectangle dataRect, Rectangle visibleRect, DataRow row, bool isForPrint) { 
            object val = GetRowValue(row);
            if (val is byte[]) {
                // Bytes that fail to decode draw nothing, because the catch swallows the error.
                try { 
                    using (MemoryStream imageStream = new MemoryStream((byte[])val))
                    using (Image i =  new Bitmap(imageStream)) {
                    int iw = i.Width;
                    int ih = i.Height;
                    if (iw == 0 || ih == 0)
                        return;
                    // Images are only scaled down, and the aspect ratio is kept. For example, a
                    // 400x200 image in a 100x100 rect becomes 100x50 and is centred 25 pixels
                    // down. Smaller images keep their own size.
                    if (iw > dataRect.Width) {
                        ih = (ih * dataRect.Width)/iw;
                        iw = dataRect.Width;
                    }
                    if (ih > dataRect.Height) {
                        iw = (iw * dataRect.Height)/ih;
                        ih = dataRect.Height;
                    }
                    dataRect.X += (dataRect.Width - iw) / 2;
                    dataRect.Y += (dataRect.Height - ih) / 2;
                    dataRect.Width = iw;
                    dataRect.Height = ih;
                    g.DrawImage(i,dataRect);
                    }
                } catch { }
            }
        }
    }
}
