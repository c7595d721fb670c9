/*
 * A double-buffered user control that can take focus and passes arrow keys to its own KeyDown
 * handling instead of letting them move focus.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Alrivio.Forms
{
	public class SelectablePanel : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components = null;

		public SelectablePanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			SetStyle(ControlStyles.Selectable, true);
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			Keys key = keyData & Keys.KeyCode;
			// Arrow keys match even with modifiers held, since only the key code is compared.
			// Returning true stops any further handling of the key.
			if (key == Keys.Up || key == Keys.Down || key == Keys.Left || key == Keys.Right)
			{
				OnKeyDown(new KeyEventArgs(keyData));
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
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
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.DoubleBuffered = true;
			this.Name = "SelectablePanel";
			this.ResumeLayout(false);
		}

		#endregion

	}
}
