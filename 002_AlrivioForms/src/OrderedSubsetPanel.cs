/*
 * Lets the user pick a subset of items in a chosen order: eAvailable lists every candidate with a
 * checkbox, and each checked candidate appears as a checked row in eChosen, where rows can be
 * dragged to reorder. The ItemCheck handlers of the two lists mirror each other, with
 * changedInCode stopping each echo, and each user change raises the control's Click event. Setup
 * should come before setting SelectedItems, because the setter only checks items already in
 * eAvailable. A timer removes rows left unchecked in eChosen once a second has passed since the
 * last check there.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Alrivio.Forms {
	public class OrderedSubsetPanel : UserControl {
		/// <summary>
		/// Set while the code itself changes check states, so the ItemCheck handlers return early
		/// instead of mirroring the change back and recursing.
		/// </summary>
		bool changedInCode = false;
		/// <summary>
		/// Time of the last check change in eChosen; starting at the minimum value means the timer
		/// does not wait before its first cleanup.
		/// </summary>
		DateTime lastChosenCheck = new DateTime(0);

		private System.ComponentModel.IContainer components;
		private DevExpress.XtraEditors.CheckedListBoxControl eAvailable;
		private System.Windows.Forms.Splitter splitter1;
		private DragAndDropListView eChosen;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.Timer eTimer;

		#region Setup and Output
		/// <summary>
		/// Null entries are skipped; the flag keeps the clearing and filling from reaching the
		/// handlers, so no Click is raised and eChosen starts empty.
		/// </summary>
		public void Setup(object[] availableItems) {
			changedInCode = true;
			this.eChosen.Items.Clear();
			this.eAvailable.Items.Clear();
			for (int i=0; i<availableItems.Length; ++i)
				if (availableItems[i] != null)
					this.eAvailable.Items.Add(new DevExpress.XtraEditors.Controls.CheckedListBoxItem(availableItems[i]));
			changedInCode = false;
		}

		public object[] SelectedItems {
			get {
				List<object> list = new List<object>();
				// Rows are read in their displayed order, so the array follows the user's drag
				// order; unchecked rows still waiting for the timer are left out.
				foreach (ListViewItem vitem in this.eChosen.Items)
					if (vitem.Checked)
						list.Add(vitem.Tag);
				return list.ToArray();
			}
			set {
				// Unchecking runs with the flag set, so eAvailable_ItemCheck does not touch
				// eChosen, which has just been emptied.
				this.changedInCode = true;
				this.eChosen.Items.Clear();
				for (int i=this.eAvailable.Items.Count-1; i>=0; --i) // reversed order
					this.eAvailable.SetItemChecked(i, false);
				// The flag is cleared before checking, so eAvailable_ItemCheck can append one row
				// per match and eChosen follows the order of value; entries with no Equals match
				// in eAvailable are ignored.
				this.changedInCode = false;
				for (int i=0; i<value.Length; ++i) {
					DevExpress.XtraEditors.Controls.CheckedListBoxItem item = null;
					foreach (DevExpress.XtraEditors.Controls.CheckedListBoxItem cand in this.eAvailable.Items)
						if (cand.Value.Equals(value[i])) {
							item = cand;
							break;
						}
					if (item != null)
						item.CheckState = CheckState.Checked;
				}
			}
		}
		#endregion

		#region Click Event Handling
		// we want a single unified Click event to call after any change in the available or chosen items
		
		private void eAvailable_ItemCheck(object sender, DevExpress.XtraEditors.Controls.ItemCheckEventArgs e) {
			if (this.changedInCode)
				return;
			this.changedInCode = true;
			// Rows are matched to items by reference here, so a row's Tag must be the same object
			// as the item's Value.
			DevExpress.XtraEditors.Controls.CheckedListBoxItem item = this.eAvailable.Items[e.Index];
			if (e.State == CheckState.Checked) { // do not check for Intermediate - cannot arise at all here
				bool found = false;
				// A row unchecked in eChosen but not yet removed by the timer is rechecked in
				// place and keeps its position; otherwise the item is appended at the end.
				foreach (ListViewItem vitem in this.eChosen.Items)
					if (vitem.Tag == item.Value) {
						vitem.Checked = true;
						found = true;
					}
				if (!found) {
					ListViewItem vitem = new ListViewItem(item.Value.ToString());
					vitem.Checked = true;
					vitem.Tag = item.Value;
					this.eChosen.Items.Add(vitem);
				}
			} else { // e.State == CheckState.Unchecked (again, no Intermediate)
				for (int i=this.eChosen.Items.Count-1; i>=0; --i) // reversed to be able to delete item while iterating
					if (this.eChosen.Items[i].Tag == item.Value)
						this.eChosen.Items.RemoveAt(i);
			}
			this.changedInCode = false;
			// Raising Click after the flag is cleared gives listeners one notification per user
			// change.
			this.OnClick(null);
		}

		private void eChosen_ItemCheck(object sender, ItemCheckEventArgs e) {
			if (this.changedInCode)
				return;
			// Stamped so the timer holds off removing the row for a second, letting an uncheck be
			// undone in place.
			this.lastChosenCheck = DateTime.UtcNow;
			this.changedInCode = true;
			object val = this.eChosen.Items[e.Index].Tag;
			foreach (DevExpress.XtraEditors.Controls.CheckedListBoxItem item in this.eAvailable.Items)
				if (item.Value == val)
					item.CheckState = e.NewValue;
			this.changedInCode = false;
			this.OnClick(null);
		}

		private void eChosen_DragDrop(object sender, DragEventArgs e) {
			// Reordering changes the order SelectedItems returns, so it counts as a change too.
			this.OnClick(null);
		}

		private void eTimer_Tick(object sender, EventArgs e) {
			// Example: a row unchecked at t=0 survives the ticks at 0.3, 0.6 and 0.9 seconds and
			// is removed at the 1.2 second tick, the first one past the one-second wait.
			if (this.lastChosenCheck.AddSeconds(1) > DateTime.UtcNow)
				return;
			// remove items unchecked in ListView - due to a bug (DevExpress.XtraEditors-v7.3; XTraCore.dll-v9.1.2707.32074/Jun 16, 2005/2.00.50727.100), we are not notified when a chosen item is unchecked
			// (but this notification works in the opposite direction via ListView.ItemCheck event)
			for (int i=this.eChosen.Items.Count-1; i>=0; --i)
				if (!this.eChosen.Items[i].Checked)
					this.eChosen.Items.RemoveAt(i);
		}
		#endregion

		#region GUI
		public OrderedSubsetPanel() {
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					// components holds eTimer, so this disposes the timer as well.
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent () {
			this.components = new System.ComponentModel.Container();
			this.eAvailable = new DevExpress.XtraEditors.CheckedListBoxControl();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.eChosen = new DragAndDropListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.eTimer = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.eAvailable)).BeginInit();
			this.SuspendLayout();
			// 
			// eAvailable
			// 
			this.eAvailable.Dock = System.Windows.Forms.DockStyle.Left;
			this.eAvailable.Location = new System.Drawing.Point(0, 0);
			this.eAvailable.Name = "eAvailable";
			this.eAvailable.Size = new System.Drawing.Size(212, 203);
			this.eAvailable.TabIndex = 0;
			this.eAvailable.ItemCheck += new DevExpress.XtraEditors.Controls.ItemCheckEventHandler(this.eAvailable_ItemCheck);
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(212, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 203);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			// 
			// eChosen
			// 
			this.eChosen.AllowDrop = true;
			this.eChosen.AllowReorder = true;
			this.eChosen.CheckBoxes = true;
			this.eChosen.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																																						this.columnHeader1});
			this.eChosen.Dock = System.Windows.Forms.DockStyle.Fill;
			this.eChosen.FullRowSelect = true;
			this.eChosen.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.eChosen.LineColor = System.Drawing.Color.Red;
			this.eChosen.Location = new System.Drawing.Point(215, 0);
			this.eChosen.MultiSelect = false;
			this.eChosen.Name = "eChosen";
			this.eChosen.Size = new System.Drawing.Size(302, 203);
			this.eChosen.TabIndex = 2;
			this.eChosen.UseCompatibleStateImageBehavior = false;
			this.eChosen.View = System.Windows.Forms.View.Details;
			this.eChosen.DragDrop += new System.Windows.Forms.DragEventHandler(this.eChosen_DragDrop);
			this.eChosen.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.eChosen_ItemCheck);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Chosen Items";
			this.columnHeader1.Width = 199;
			// 
			// eTimer
			// 
			this.eTimer.Enabled = true;
			this.eTimer.Interval = 300;
			this.eTimer.Tick += new System.EventHandler(this.eTimer_Tick);
			// 
			// OrderedSubsetPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			// Docking is laid out in reverse of adding order, so eAvailable takes the left edge,
			// the splitter sits beside it and eChosen fills the rest.
			this.Controls.Add(this.eChosen);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.eAvailable);
			this.Name = "OrderedSubsetPanel";
			this.Size = new System.Drawing.Size(517, 203);
			((System.ComponentModel.ISupportInitialize)(this.eAvailable)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
