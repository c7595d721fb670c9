/*
 * Lets the user pick the data subset and table that a TableDefPanel's fishnet table definition
 * reads from. Both combo boxes feed any_Changed, which writes the trimmed names into the panel's
 * AxFishnetTableDef and then asks the panel to mark the change and rebuild the start step.
 * Changing the subset name also refills the table list from panel.getTableNames. While
 * changedInCode is set, neither the definition nor the list is touched. callingForm must be a
 * TableDefPanel whose tabledef is an AxFishnetTableDef, or the casts throw.
 */
using System;
using System.Windows.Forms;
using Alrivio.Data;
using DevExpress.XtraEditors;

namespace Alrivio.Forms
{
    /// <summary>
    /// Edits the start of a table that takes its rows from a table of another data subset: the
    /// subset's name and the table's name within it.
    /// </summary>
    public class TableDef_FishnetTablePopup : TransientToolFormBase
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        internal DevExpress.XtraEditors.ComboBoxEdit eFishnetName;
        internal DevExpress.XtraEditors.ComboBoxEdit eFishnetTableName;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.eFishnetName = new DevExpress.XtraEditors.ComboBoxEdit();
            this.eFishnetTableName = new DevExpress.XtraEditors.ComboBoxEdit();
            ((System.ComponentModel.ISupportInitialize)(this.eFishnetName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.eFishnetTableName.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(66, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Data subset";
            // 
            // eFishnetName
            // 
            this.eFishnetName.EditValue = "";
            this.eFishnetName.Location = new System.Drawing.Point(119, 12);
            this.eFishnetName.Name = "eFishnetName";
            this.eFishnetName.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.eFishnetName.Properties.ImmediatePopup = true;
            this.eFishnetName.Size = new System.Drawing.Size(250, 20);
            this.eFishnetName.TabIndex = 1;
            this.eFishnetName.TextChanged += new System.EventHandler(this.eFishnetName_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 41);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(63, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Table name";
            // 
            // eFishnetTableName
            // 
            this.eFishnetTableName.EditValue = "";
            this.eFishnetTableName.Location = new System.Drawing.Point(119, 38);
            this.eFishnetTableName.Name = "eFishnetTableName";
            this.eFishnetTableName.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.eFishnetTableName.Properties.ImmediatePopup = true;
            this.eFishnetTableName.Size = new System.Drawing.Size(250, 20);
            this.eFishnetTableName.TabIndex = 3;
            this.eFishnetTableName.TextChanged += new System.EventHandler(this.any_Changed);
            // 
            // TableDef_FishnetTablePopup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(381, 70);
            this.Controls.Add(this.eFishnetTableName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.eFishnetName);
            this.Controls.Add(this.label1);
            this.Name = "TableDef_FishnetTablePopup";
            this.Text = "Table of Data Subset";
            ((System.ComponentModel.ISupportInitialize)(this.eFishnetName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.eFishnetTableName.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        public TableDef_FishnetTablePopup()
            : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Offers the tables of the subset named in eFishnetName. An unknown subset offers none.
        /// </summary>
        public void InitTableNames()
        {
            TableDefPanel panel = (TableDefPanel)this.callingForm;
            // The list is cleared first so it holds only the current subset's tables instead of
            // piling up.
            this.eFishnetTableName.Properties.Items.Clear();
            this.eFishnetTableName.Properties.Items.AddRange(panel.getTableNames(this.eFishnetName.Text));
        }

        /// <summary>
        /// Any edit rewrites both names of the AxFishnetTableDef held by the calling TableDefPanel,
        /// then redraws the start step. Skipped while changedInCode is set.
        /// </summary>
        private void any_Changed(object sender, EventArgs e)
        {
            if (this.changedInCode)
                return;
            TableDefPanel panel = (TableDefPanel)this.callingForm;
            AxFishnetTableDef tdef = (AxFishnetTableDef)panel.tabledef;
            // Trim applies only to the stored values; the boxes keep what was typed.
            tdef.FishnetName = this.eFishnetName.Text.Trim();
            tdef.FishnetTableName = this.eFishnetTableName.Text.Trim();
            panel.onChanged();
            panel.rebuildBasic();
        }

        private void eFishnetName_TextChanged(object sender, EventArgs e)
        {
            // The subset name is stored first, then the table choices follow the new subset.
            any_Changed(sender, e);
            // any_Changed has already returned early when changedInCode is set, and in that case
            // the list is left alone here too.
            if (!this.changedInCode)
                InitTableNames();
        }
    }
}
