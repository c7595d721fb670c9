using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Alrivio.Forms
{
	/// <summary>
	/// Stacks child controls vertically, with a splitter between each pair. The newest control
	/// fills the leftover space, while earlier ones are docked to the top with equal heights.
	/// Removing from a given position takes away those controls with their splitters and shares the
	/// height again among the ones left.
	/// </summary>
	public class PanelSeries : UserControl
	{
		public const int SPLITTERHEIGHT = 4;

		private System.ComponentModel.IContainer components = null;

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
			this.Name = "ListViewSeriesPanel";
			this.ResumeLayout(false);
		}

		#endregion

		/// <summary>
		/// Invariant: splitters has one entry fewer than series, and splitters[i - 1] sits just
		/// above series[i].
		/// </summary>
		private List<Control> series = new List<Control>();
		private List<Splitter> splitters = new List<Splitter>();

		public PanelSeries()
		{
			InitializeComponent();
		}
		
		public List<Control> Panels
		{
			// Returns a copy, so callers cannot change the internal list.
			get { return new List<Control>(series); }
		}
		
		public void AddPanel(Control pan)
		{
			SuspendLayout();
			pan.Dock = DockStyle.Fill;
			
			if (series.Count == 0)
			{
				pan.Parent = this;
			}
			else
			{
				Splitter s = new Splitter();
				s.Dock = DockStyle.Top;
				s.Height = SPLITTERHEIGHT;

				// Example: with Height 300 and two existing panels, 300 / 3 - 4 = 96, so each
				// earlier panel becomes 96 pixels tall.
				int ph = Height / (series.Count + 1) - SPLITTERHEIGHT;
				foreach (Control pan2 in series)
				{
					pan2.Dock = DockStyle.Top;
					pan2.Height = ph;
				}
				
				s.Parent = this;
				pan.Parent = this;

				// Bringing the splitter and then the new panel to the front makes them dock after
				// the earlier panels. They appear below those panels, and the Fill panel gets
				// whatever space is left.
				s.BringToFront();

				splitters.Add(s);
			}

			pan.BringToFront();
			series.Add(pan);
			
			ResumeLayout();
		}
		
		public void Clear()
		{
			SuspendLayout();
			
			series.Clear();
			splitters.Clear();

			Controls.Clear();

			ResumeLayout();
		}
		
		public void ClearFrom(int index, bool adjustFill)
		{
			SuspendLayout();
			int i;
			// Works from the last panel back to index, so an index of 0 or less empties the
			// series. The splitter above panel i is splitters[i - 1], and panel 0 has none.
			for (i = series.Count - 1; i >= index && i >= 0; i--)
			{
				if (i > 0)
				{
					Controls.Remove(splitters[i - 1]);
					splitters.RemoveAt(i - 1);
				}

				Controls.Remove(series[i]);
				series.RemoveAt(i);
			}
			
			if (series.Count > 0)
			{
				// Example: with Height 300 and three panels left, each gets 300 / 3 - 4 = 96.
				int ph = Height / series.Count - SPLITTERHEIGHT;
				foreach (Control pan2 in series)
					pan2.Height = ph;
			}

			if (series.Count >= 1)
				if (adjustFill)
					series[series.Count - 1].Dock = DockStyle.Fill;

			ResumeLayout();
		}
		
		public void ClearFrom(Control ctrl, bool removeCtrl, bool adjustFill)
		{
			for (int i = 0; i < series.Count; i++)
			{
				if (series[i] == ctrl)
				{
					// removeCtrl decides whether ctrl itself goes or only the panels after it. An
					// unknown ctrl changes nothing.
					ClearFrom(removeCtrl ? i : i + 1, adjustFill);
					break;
				}
			}
		}
		
		public void FocusFirst()
		{
			if (series.Count > 0)
				series[0].Focus();
		}
	}
}
