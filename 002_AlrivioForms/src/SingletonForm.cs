/*
 * Lets the user build a list of properties for a singleton in a modal dialog. Each row of the list
 * view keeps its AxProperty in the row's Tag. New and Open both go through TypePropertyForm, which
 * can chain several additions through its AddAnother flag. ShowDialog loads a seed list and, after
 * an OK, collects the Tags back in display order. It returns null when the user leaves by Cancel
 * or by closing the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Alrivio.Data;
using Alrivio.Util;

namespace Alrivio.Forms
{
    public class SingletonForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button eCancel;
        private System.Windows.Forms.Button eOK;
        private System.Windows.Forms.Button eOpenProp;
        private System.Windows.Forms.Button eDeleteProp;
        private System.Windows.Forms.Button eNewProp;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ListView eProperties;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Set only by eOK_Click and cleared at the start of each ShowDialog call. It tells OK
        /// apart from every other way of closing, because the modal result itself is not read.
        /// </summary>
        private bool OKPressed;

        /// <summary>
        /// The pond whose local and display types the property form offers.
        /// </summary>
        private AxPond pond;

        public SingletonForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.eCancel = new System.Windows.Forms.Button();
            this.eOK = new System.Windows.Forms.Button();
            this.eOpenProp = new System.Windows.Forms.Button();
            this.eDeleteProp = new System.Windows.Forms.Button();
            this.eNewProp = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.eProperties = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // eCancel
            // 
            this.eCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.eCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.eCancel.Location = new System.Drawing.Point(560, 200);
            this.eCancel.Name = "eCancel";
            this.eCancel.TabIndex = 18;
            this.eCancel.Text = "C&ancel";
            // 
            // eOK
            // 
            this.eOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.eOK.Location = new System.Drawing.Point(472, 200);
            this.eOK.Name = "eOK";
            this.eOK.TabIndex = 17;
            this.eOK.Text = "O&K";
            this.eOK.Click += new System.EventHandler(this.eOK_Click);
            // 
            // eOpenProp
            // 
            this.eOpenProp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.eOpenProp.Location = new System.Drawing.Point(560, 56);
            this.eOpenProp.Name = "eOpenProp";
            this.eOpenProp.Size = new System.Drawing.Size(72, 23);
            this.eOpenProp.TabIndex = 14;
            this.eOpenProp.Text = "&Open";
            this.eOpenProp.Click += new System.EventHandler(this.eOpenProp_Click);
            // 
            // eDeleteProp
            // 
            this.eDeleteProp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.eDeleteProp.Location = new System.Drawing.Point(560, 88);
            this.eDeleteProp.Name = "eDeleteProp";
            this.eDeleteProp.Size = new System.Drawing.Size(72, 23);
            this.eDeleteProp.TabIndex = 15;
            this.eDeleteProp.Text = "&Delete";
            this.eDeleteProp.Click += new System.EventHandler(this.eDeleteProp_Click);
            // 
            // eNewProp
            // 
            this.eNewProp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.eNewProp.Location = new System.Drawing.Point(560, 24);
            this.eNewProp.Name = "eNewProp";
            this.eNewProp.Size = new System.Drawing.Size(72, 23);
            this.eNewProp.TabIndex = 13;
            this.eNewProp.Text = "&New";
            this.eNewProp.Click += new System.EventHandler(this.eNewProp_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(8, 8);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(58, 16);
            this.label3.TabIndex = 11;
            this.label3.Text = "Properties";
            // 
            // eProperties
            // 
            this.eProperties.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.eProperties.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.eProperties.GridLines = true;
            this.eProperties.Location = new System.Drawing.Point(8, 24);
            this.eProperties.MultiSelect = false;
            this.eProperties.Name = "eProperties";
            this.eProperties.Size = new System.Drawing.Size(544, 168);
            this.eProperties.TabIndex = 12;
            this.eProperties.View = System.Windows.Forms.View.Details;
            this.eProperties.DoubleClick += new System.EventHandler(this.eOpenProp_Click);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Description";
            this.columnHeader1.Width = 108;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Name";
            this.columnHeader2.Width = 82;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Type";
            this.columnHeader3.Width = 122;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Comment";
            this.columnHeader4.Width = 213;
            // 
            // SingletonForm
            // 
            this.AcceptButton = this.eOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.eCancel;
            this.ClientSize = new System.Drawing.Size(640, 230);
            this.Controls.Add(this.eCancel);
            this.Controls.Add(this.eOK);
            this.Controls.Add(this.eOpenProp);
            this.Controls.Add(this.eDeleteProp);
            this.Controls.Add(this.eNewProp);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.eProperties);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SingletonForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Define Singleton";
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Returns null unless OK was pressed. Otherwise it returns a new list in list-view order
        /// holding the same AxProperty objects that were shown, including seed objects the user did
        /// not edit. The seed list itself is never modified.
        /// </summary>
        public List<AxProperty> ShowDialog(List<AxProperty> seed, AxPond pond)
        {
            this.pond = pond;
            // Resetting here keeps an OK from an earlier use of this form from counting.
            this.OKPressed = false;

            eProperties.Items.Clear();

            if (seed != null)
            {
                foreach (AxProperty p in seed)
                    eProperties.Items.Add(PropToListViewItem(p));
            }

            base.ShowDialog();
            if (!this.OKPressed) return null;

            List<AxProperty> list = new List<AxProperty>();
            foreach (ListViewItem item in eProperties.Items)
            {
                // Each item's Tag was set by PropToListViewItem, so every row yields its
                // AxProperty.
                list.Add(item.Tag as AxProperty);
            }
            return list;
        }

        /// <summary>
        /// Keeps reopening the property form while its AddAnother flag is set. A null result, from
        /// a cancel, stops the loop without adding a row.
        /// </summary>
        private void eNewProp_Click(object sender, System.EventArgs e)
        {
            using (TypePropertyForm f = new TypePropertyForm())
            {
                while (true)
                {
                    AxProperty prop = f.ShowDialog(pond, null);
                    if (prop == null) return;

                    eProperties.Items.Add(PropToListViewItem(prop));
                    if (!f.AddAnother) return;
                }
            }
        }

        /// <summary>
        /// The first pass edits the selected property and replaces its row. Passes after an
        /// AddAnother start from a blank property and add new rows instead.
        /// </summary>
        private void eOpenProp_Click(object sender, System.EventArgs e)
        {
            if (eProperties.SelectedItems.Count == 0) return;

            AxProperty prop = (AxProperty)eProperties.SelectedItems[0].Tag;

            bool replace = true;
            using (TypePropertyForm f = new TypePropertyForm())
            {
                while (true)
                {
                    prop = f.ShowDialog(pond, prop);
                    if (prop == null) return;

                    if (replace)
                        eProperties.Items[eProperties.SelectedIndices[0]] = PropToListViewItem(prop);
                    else
                        eProperties.Items.Add(PropToListViewItem(prop));

                    if (!f.AddAnother) break;
                    // Clearing prop makes the next dialog open empty instead of re-editing the
                    // same property.
                    prop = null;
                    replace = false;
                }
            }
        }

        private void eDeleteProp_Click(object sender, System.EventArgs e)
        {
            // With MultiSelect off, at most one row is removed.
            if (eProperties.SelectedItems.Count == 0) return;

            int index = eProperties.SelectedIndices[0];

            eProperties.Items.RemoveAt(index);
        }

        private void eOK_Click(object sender, System.EventArgs e)
        {
            // OK is refused while the list is empty, so a non-null result always holds at least
            // one property.
            if (eProperties.Items.Count == 0)
            {
                MessageForm.ShowOK(this, "There must be at least one property.");
                return;
            }

            OKPressed = true;
            // Close ends the modal loop started in ShowDialog, with OKPressed already set.
            this.Close();
        }

        /// <summary>
        /// Fills the four columns in order: description from Prompt, then Name, TypeName and
        /// Comment.
        /// </summary>
        private ListViewItem PropToListViewItem(AxProperty p)
        {
            ListViewItem item = new ListViewItem(p.Prompt);
            item.SubItems.Add(p.Name);
            item.SubItems.Add(p.TypeName);
            item.SubItems.Add(p.Comment);
            item.Tag = p;

            return item;
        }
    }
}
