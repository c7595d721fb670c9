using System;
using System.Drawing;
using System.Windows.Forms;

namespace Alrivio.Forms
{
	/// <summary>
	/// A strip of buttons under a band editor, one per cell command. Each button raises MenuCommand
	/// with the key that does the same in the band, so the owning form handles both in its band
	/// KeyDown handler.
	/// </summary>
	public class BandEditMenu : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.FlowLayoutPanel eButtons;

		/// <summary>
		/// Button captions and the keys they stand for, in the order shown.
		/// </summary>
		private static readonly string[] CAPTIONS = { "Open", "Insert", "Delete", "Wider", "Narrower",
			"Taller", "Shorter", "Split", "Merge", "Left", "Center", "Right", "Font", "Style" };
		private static readonly Keys[] COMMANDKEYS = { Keys.Return, Keys.Insert, Keys.Delete,
			Keys.Control | Keys.Right, Keys.Control | Keys.Left, Keys.Control | Keys.Down, Keys.Control | Keys.Up,
			Keys.OemQuestion, Keys.Space, Keys.L, Keys.E, Keys.R, Keys.F, Keys.B };

		public event KeyEventHandler MenuCommand;

		public BandEditMenu()
		{
			InitializeComponent();
			for (int i = 0; i < CAPTIONS.Length; i++)
			{
				Button b = new Button();
				b.Text = CAPTIONS[i];
				b.Tag = COMMANDKEYS[i];
				b.Size = new Size(64, 22);
				b.Margin = new Padding(1);
				b.TabStop = false;
				b.Click += new EventHandler(this.button_Click);
				eButtons.Controls.Add(b);
			}
		}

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

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.eButtons = new System.Windows.Forms.FlowLayoutPanel();
			this.SuspendLayout();
			// 
			// eButtons
			// 
			this.eButtons.Dock = System.Windows.Forms.DockStyle.Fill;
			this.eButtons.Location = new System.Drawing.Point(0, 0);
			this.eButtons.Name = "eButtons";
			this.eButtons.Padding = new System.Windows.Forms.Padding(2);
			this.eButtons.TabIndex = 0;
			// 
			// BandEditMenu
			// 
			this.Controls.Add(this.eButtons);
			this.Name = "BandEditMenu";
			this.Size = new System.Drawing.Size(600, 51);
			this.ResumeLayout(false);
		}
		#endregion

		private void button_Click(object sender, EventArgs e)
		{
			if (MenuCommand != null)
				MenuCommand(this, new KeyEventArgs((Keys)((Button)sender).Tag));
		}
	}
}
