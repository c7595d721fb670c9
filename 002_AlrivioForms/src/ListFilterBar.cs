/*
 * A header bar above a single-column list, used as a filter picker. Selection changes are not
 * reported at once: the selection handler only marks a change as pending and stamps its time. A
 * 200 ms timer raises FilterChanged once no further change has come for 400 ms. Escape and Return
 * in the list raise the same CloseClicked and CloseUpClicked events as the header's buttons.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Alrivio.Forms
{
	public class ListFilterBar : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ListView eList;
		private System.Windows.Forms.ColumnHeader eListCol;
		private ListFilterHeader eHeader;
		
		/// <summary>
		/// Set during Fill so that refilling the list is not treated as a user filter change.
		/// </summary>
		private bool suppressEvents = false;
		private System.Windows.Forms.Timer timer1;
		/// <summary>
		/// Shared by the selection handler, which writes these two fields, and the timer, which
		/// reads them and clears the flag.
		/// </summary>
		private DateTime lastUserActivity;

		private bool filterChangedPending;
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.eList = new System.Windows.Forms.ListView();
			this.eListCol = new System.Windows.Forms.ColumnHeader();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.eHeader = new ListFilterHeader();
			this.SuspendLayout();
			// 
			// eList
			// 
			this.eList.BackColor = System.Drawing.Color.OldLace;
			this.eList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                     this.eListCol});
			this.eList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.eList.FullRowSelect = true;
			this.eList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.eList.HideSelection = false;
			this.eList.Location = new System.Drawing.Point(0, 20);
			this.eList.Name = "eList";
			this.eList.Size = new System.Drawing.Size(166, 302);
			this.eList.TabIndex = 0;
			this.eList.UseCompatibleStateImageBehavior = false;
			this.eList.View = System.Windows.Forms.View.Details;
			this.eList.SelectedIndexChanged += new System.EventHandler(this.eList_SelectedIndexChanged);
			this.eList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.eList_KeyDown);
			// 
			// eListCol
			// 
			this.eListCol.Text = "Prompt";
			this.eListCol.Width = 90;
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 200;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// eHeader
			// 
			this.eHeader.BackColor = System.Drawing.Color.Gainsboro;
			this.eHeader.CloseUpVisible = true;
			this.eHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this.eHeader.LabelTabStop = true;
			this.eHeader.Location = new System.Drawing.Point(0, 0);
			this.eHeader.Name = "eHeader";
			this.eHeader.Size = new System.Drawing.Size(166, 20);
			this.eHeader.TabIndex = 1;
			this.eHeader.TabStop = false;
			this.eHeader.CloseUpClicked += new System.EventHandler(this.eHeader_CloseUpClicked);
			this.eHeader.CloseClicked += new System.EventHandler(this.eHeader_CloseClicked);
			// 
			// ListFilterBar
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.eList);
			this.Controls.Add(this.eHeader);
			this.Name = "ListFilterBar";
			this.Size = new System.Drawing.Size(166, 322);
			this.ResumeLayout(false);
		}
		#endregion

		public ListFilterBar()
		{
			InitializeComponent();
			
			ActiveControl = eList;
		}
		
		public event EventHandler CloseClicked;
		public event EventHandler CloseUpClicked;
		public event EventHandler FilterChanged;

		public override string Text
		{
			get { return eHeader.Text; }
			set { eHeader.Text = value; }
		}
		
		/// <summary>
		/// Both values and every element must be non-null, since the loop enumerates the array and
		/// calls ToString on each item.
		/// </summary>
		public void Fill(object[] values)
		{
			suppressEvents = true;
			
			eList.Items.Clear();
			foreach (object val in values)
				eList.Items.Add(val.ToString());
			
			suppressEvents = false;
		}
		
		// if none or all items selected, returns null
		// otherwise, returns indices of selected items, 0-based
		public int[] SelectedIndices
		{
			get
			{
				// None selected and all selected both mean "no filter". With 5 items and 5
				// selected, this returns null, the same as with 0 selected.
				if (eList.SelectedItems.Count == 0 || eList.SelectedItems.Count == eList.Items.Count)
					return null;

				List<int> values = new List<int>();
				foreach (int i in eList.SelectedIndices)
					values.Add(i);

				return values.ToArray();
			}
			set
			{
				// Every item is deselected first. Indices outside the list throw from the Items
				// indexer. Because suppressEvents is not set here, these changes also schedule a
				// FilterChanged.
				foreach (ListViewItem item in eList.Items)
					item.Selected = false;

				if (value != null)
					foreach (int i in value)
					{
						eList.Items[i].Selected = true;
					}
			}
		}
		
		private void eList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (suppressEvents)
				return;
			
			filterChangedPending = true;
			lastUserActivity = DateTime.UtcNow;
		}

		private void eHeader_CloseClicked(object sender, System.EventArgs e)
		{
			if (CloseClicked != null)
				CloseClicked(this, EventArgs.Empty);
		}
		
		//when user changes a filter, we wait a while to see if we get any additional
		//requests for filter changes because that is slow
		//so we coalesce many changes into one event
		private void timer1_Tick(object sender, System.EventArgs e)
		{
			if (!filterChangedPending)
				return;
			
			// Example: with the last change at time t, the ticks at t+200 ms find too little quiet
			// time and return. The first tick at or after t+400 ms raises the event, so it arrives
			// 400 to 600 ms after the last change.
			if (lastUserActivity.AddMilliseconds(400) > DateTime.UtcNow)
				return;

			// The flag is cleared before the event is raised, so a burst of changes yields a
			// single FilterChanged.
			filterChangedPending = false;
			if (FilterChanged != null)
				FilterChanged(this, EventArgs.Empty);
		}

		private void eHeader_CloseUpClicked(object sender, System.EventArgs e)
		{
			if (CloseUpClicked != null)
				CloseUpClicked(this, EventArgs.Empty);
		}

		private void eList_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				// The header handlers are called directly so the keys behave exactly like the
				// header's buttons.
				eHeader_CloseClicked(this, null);
				e.Handled = true;
			}

			if (e.KeyCode == Keys.Return)
			{
				eHeader_CloseUpClicked(this, null);
				e.Handled = true;
			}
		}
	}
}
