/*
 * Keeps a comma-delimited list in a text editor whose drop-down is a checked list of possible
 * values. When the popup opens, presetChecks reads the current text and checks the matching items.
 * Any unrecognised entries are appended as temporary checked items, and CloseUp removes them
 * again. When the popup closes, the text is rebuilt from the checked items in list order.
 * Shift-clicking checks a whole range, using lastChecked as the anchor.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace Alrivio.Forms
{
	// A editor with built-in parse and format routines for comma-delimited strings
	// It also provides a list of possible values
	public class CommaDelimComboBox : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Index of the most recently checked item, used as the shift-click anchor; -1 means there
		/// is none.
		/// </summary>
		private int lastChecked = -1;
        private DevExpress.XtraEditors.PopupContainerControl eContainer;
		private TTCheckedListBoxControl eList;
        private DevExpress.XtraEditors.PopupContainerEdit eEditor;
		/// <summary>
		/// Index of the first temporary item added by presetChecks. Every item from here to the end
		/// is removed on close; -1 means there are none.
		/// </summary>
		private int firstTempItem = -1;

		public CommaDelimComboBox()
		{
			InitializeComponent();
			eList.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			eList.KeyDown += new KeyEventHandler(eList_KeyDown);
			eList.TabPressed += new EventHandler(eList_TabPressed);
			eList.ItemCheck += new DevExpress.XtraEditors.Controls.ItemCheckEventHandler(eList_ItemCheck);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		public void ClearItems()
		{
			eList.Items.Clear();
		}

		#region Public properties

		/// <summary>
		/// Reads and writes the editor's text directly. The list's checks are synchronised with it
		/// only when the popup opens.
		/// </summary>
		public string Text
		{
			get { return eEditor.Text; }
			set { eEditor.Text = value; }
		}

		public bool ReadOnly
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return eEditor.Properties.ReadOnly; }
			[System.Diagnostics.DebuggerStepThrough]
			set { eEditor.Properties.ReadOnly = value; }
		}

		public DevExpress.Utils.HorzAlignment HAlignment
		{
			get { return eEditor.Properties.Appearance.TextOptions.HAlignment; }
			set { eEditor.Properties.Appearance.TextOptions.HAlignment = value; }
		}

		#endregion

		public void AddItem(string itemText)
		{
            DevExpress.XtraEditors.Controls.CheckedListBoxItem item = new DevExpress.XtraEditors.Controls.CheckedListBoxItem(itemText);
			eList.Items.Add(item);
		}

		private void eEditor_QueryResultValue(object sender, DevExpress.XtraEditors.Controls.QueryResultValueEventArgs e)
		{
			e.Value = displayString();
		}

		/// <summary>
		/// Builds the result by adding ", " before each checked item and then dropping the first
		/// two characters. For example, with A and C checked, ", A, C" becomes "A, C"; with nothing
		/// checked, the result is an empty string.
		/// </summary>
		private string displayString()
		{
            string s = "";
            foreach (DevExpress.XtraEditors.Controls.CheckedListBoxItem item in eList.Items)
                if (item.CheckState == System.Windows.Forms.CheckState.Checked)
                    s = s + ", " + item.ToString();
            if (s.Length > 1)
                s = s.Substring(2);
			return s;
		}

		private void eEditor_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Enter opens the popup and moves focus into the list.
			if (e.KeyChar != (char)System.Windows.Forms.Keys.Enter)
				return;
			eEditor.ShowPopup();
			eList.Focus();
		}

		private void eList_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				// Enter inside the list closes the popup and is marked handled.
				eEditor.ClosePopup();
				e.Handled = true;
				return;
			}
		}

		private void eList_TabPressed(object sender, EventArgs e)
		{
			eEditor.ClosePopup();
			// After the popup closes, a Tab is sent again so focus moves on as a normal Tab would.
			SendKeys.Send("\t");
		}

		private void eEditor_QueryPopUp(object sender, System.ComponentModel.CancelEventArgs e)
		{
			eContainer.Width = eEditor.Width;
			// The checks are rebuilt from the current text before each display, so edits typed
			// since the last close are reflected.
			presetChecks();
		}

		private void this_BackColorChanged(object sender, EventArgs e)
		{
			eEditor.BackColor = this.BackColor;
			eList.BackColor = this.BackColor;
		}

		/// <summary>
		/// If lastChecked is 2 and item 5 is shift-clicked, items 3 and 4 are checked by the loop.
		/// The two ends are left to the anchor and the click itself.
		/// </summary>
		private void eList_ItemCheck(object sender, DevExpress.XtraEditors.Controls.ItemCheckEventArgs e)
		{
			// if shift is held down, then all between this item and the last item checked must also be checked
			if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
				if (lastChecked != -1)
					if (lastChecked < e.Index)
					{
						for (int i = lastChecked + 1; i < e.Index; i++)
							eList.SetItemChecked(i, true);
					}
					else
					{
						for (int i = e.Index + 1; i < lastChecked; i++)
							eList.SetItemChecked(i, true);
					}

			// remember this item
			if (e.State == System.Windows.Forms.CheckState.Checked)
				lastChecked = e.Index;
			else
			{
				// find the next highest item which is checked
				lastChecked = -1;
                // After an uncheck, the anchor moves to the nearest checked item above, or stays
                // -1 if there is none.
                for (int i = e.Index - 1; i >= 0; i--)
                    if (eList.GetItemChecked(i))
                    {
                        lastChecked = i;
                        break;
                    }
			}
		}

		private void eEditor_ParseEditValue(object sender, DevExpress.XtraEditors.Controls.ConvertEditValueEventArgs e)
		{
		}

		private void eEditor_QueryCloseUp(object sender, System.ComponentModel.CancelEventArgs e)
		{

		}

		private void eEditor_CloseUp(object sender, DevExpress.XtraEditors.Controls.CloseUpEventArgs e)
		{
			if (firstTempItem >= 0)
			{
				// Temporary items always sit at the end of the list, so removing repeatedly at
				// firstTempItem deletes all of them.
				while (eList.Items.Count > firstTempItem)
					eList.Items.RemoveAt(firstTempItem);
				firstTempItem = -1;
			}
		}

        private void InitializeComponent()
        {
            this.eContainer = new DevExpress.XtraEditors.PopupContainerControl();
            this.eList = new Alrivio.Forms.TTCheckedListBoxControl();
            this.eEditor = new DevExpress.XtraEditors.PopupContainerEdit();
            ((System.ComponentModel.ISupportInitialize)(this.eContainer)).BeginInit();
            this.eContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.eList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.eEditor.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // eContainer
            // 
            this.eContainer.Controls.Add(this.eList);
            this.eContainer.Location = new System.Drawing.Point(25, 68);
            this.eContainer.Name = "eContainer";
            this.eContainer.Size = new System.Drawing.Size(200, 100);
            this.eContainer.TabIndex = 1;
            // 
            // eList
            // 
            this.eList.CheckOnClick = true;
            this.eList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.eList.Location = new System.Drawing.Point(0, 0);
            this.eList.Name = "eList";
            this.eList.Size = new System.Drawing.Size(200, 100);
            this.eList.TabIndex = 0;
            // 
            // eEditor
            // 
            this.eEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.eEditor.EditValue = "";
            this.eEditor.Location = new System.Drawing.Point(0, 0);
            this.eEditor.Name = "eEditor";
            this.eEditor.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.eEditor.Properties.PopupControl = this.eContainer;
            this.eEditor.Properties.ShowPopupCloseButton = false;
            this.eEditor.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard;
            this.eEditor.Size = new System.Drawing.Size(271, 20);
            this.eEditor.TabIndex = 2;
            this.eEditor.QueryResultValue += new DevExpress.XtraEditors.Controls.QueryResultValueEventHandler(this.eEditor_QueryResultValue);
            this.eEditor.CloseUp += new DevExpress.XtraEditors.Controls.CloseUpEventHandler(this.eEditor_CloseUp);
            this.eEditor.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.eEditor_KeyPress);
            this.eEditor.ParseEditValue += new DevExpress.XtraEditors.Controls.ConvertEditValueEventHandler(this.eEditor_ParseEditValue);
            this.eEditor.QueryPopUp += new System.ComponentModel.CancelEventHandler(this.eEditor_QueryPopUp);
            this.eEditor.QueryCloseUp += new System.ComponentModel.CancelEventHandler(this.eEditor_QueryCloseUp);
            // 
            // CommaDelimComboBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.eEditor);
            this.Controls.Add(this.eContainer);
            this.Name = "CommaDelimComboBox";
            this.Size = new System.Drawing.Size(271, 20);
            this.BackColorChanged += new System.EventHandler(this.this_BackColorChanged);
            ((System.ComponentModel.ISupportInitialize)(this.eContainer)).EndInit();
            this.eContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.eList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.eEditor.Properties)).EndInit();
            this.ResumeLayout(false);

        }

		/// <summary>
		/// Clears every check, then checks each trimmed, non-empty entry whose item value matches
		/// it without regard to case. Entries with no match become new checked items.
		/// </summary>
		private void presetChecks()
		{
			string s = eEditor.Text;
			string[] sa = s.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < eList.Items.Count; i++)
				eList.SetItemChecked(i, false);
			foreach (string aItem in sa)
			{
				string item = aItem.Trim();
				string itemUpper = item.ToUpper();
				if (itemUpper.Length == 0)
					continue;

				// look for the item
                bool found = false;
                for (int i = 0; i < eList.Items.Count; i++)
                    if (eList.Items[i].Value.ToString().ToUpper() == itemUpper)
                    {
                        eList.SetItemChecked(i, true);
                        found = true;
                        break;
                    }

                // if couldn't find this item, add a temporary one
                if (!found)
				{
					// The index is set only once per popup, so it marks where the first temporary
					// item was appended.
					if (firstTempItem == -1)
						firstTempItem = eList.Items.Count;
                    DevExpress.XtraEditors.Controls.CheckedListBoxItem listItem = new DevExpress.XtraEditors.Controls.CheckedListBoxItem(item, true);
                    eList.Items.Add(listItem);
				}
			}
			// Rewrites the text in list order. With items A and B, the text "X, b" checks B and
			// appends X at index 2, giving "B, X". A repeated unknown entry matches the temporary
			// item already added, so it is not added twice.
			eEditor.EditValue = displayString();
		}
	}
}
