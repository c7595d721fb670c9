// Stand-in for the DevExpress library (namespace DevExpress.XtraEditors), written from how
// Alrivio.Forms calls it: the check box, the button and the checked list, each a plain WinForms
// control with the members the callers add.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>A CheckBox whose EditValue is Checked.</summary>
    public class CheckEdit : CheckBox
    {
        private readonly RepositoryItemCheckEdit properties = new RepositoryItemCheckEdit();

        public event EventHandler EditValueChanged;

        public CheckEdit()
        {
            properties.OwnerEdit = this;
            properties.Changed = PropertiesChanged;
        }

        public RepositoryItemCheckEdit Properties { get { return properties; } }

        public object EditValue
        {
            get { return Checked; }
            set { Checked = value is bool && (bool)value; }
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
            if (EditValueChanged != null)
                EditValueChanged(this, EventArgs.Empty);
            properties.RaiseEditValueChanged();
        }

        private void PropertiesChanged()
        {
            AutoCheck = !properties.ReadOnly;
            Enabled = properties.Enabled;
            HorzAlignment glyph = properties.GlyphAlignment;
            CheckAlign = glyph == HorzAlignment.Center ? ContentAlignment.MiddleCenter
                : glyph == HorzAlignment.Far ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft;
        }
    }

    public class SimpleButton : Button { }

    /// <summary>
    /// A CheckedListBox of CheckedListBoxItems. ItemCheck is raised for every change of a check,
    /// by the user or by code (SetItemChecked, SetItemCheckState, CheckedListBoxItem.CheckState);
    /// during it the item already reads as having its new state.
    /// </summary>
    public class CheckedListBoxControl : CheckedListBox, ISupportInitialize
    {
        private readonly CheckedListBoxItemCollection items;
        private int changingIndex = -1;
        private CheckState changingState;

        public new event DevExpress.XtraEditors.Controls.ItemCheckEventHandler ItemCheck;

        public CheckedListBoxControl() { items = new CheckedListBoxItemCollection(this); }

        public new CheckedListBoxItemCollection Items { get { return items; } }

        internal ObjectCollection ListItems { get { return base.Items; } }

        public new BorderStyles BorderStyle
        {
            get { return base.BorderStyle == System.Windows.Forms.BorderStyle.None ? BorderStyles.NoBorder : BorderStyles.Style3D; }
            set { base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.Fixed3D; }
        }

        public new CheckState GetItemCheckState(int index)
        {
            return index == changingIndex ? changingState : base.GetItemCheckState(index);
        }

        public new bool GetItemChecked(int index) { return GetItemCheckState(index) == CheckState.Checked; }

        protected override void OnItemCheck(System.Windows.Forms.ItemCheckEventArgs e)
        {
            base.OnItemCheck(e);
            int outerIndex = changingIndex;
            CheckState outerState = changingState;
            changingIndex = e.Index;
            changingState = e.NewValue;
            try {
                if (ItemCheck != null)
                    ItemCheck(this, new DevExpress.XtraEditors.Controls.ItemCheckEventArgs(e.Index, e.NewValue));
            } finally {
                changingIndex = outerIndex;
                changingState = outerState;
            }
        }

        void ISupportInitialize.BeginInit() { BeginUpdate(); }
        void ISupportInitialize.EndInit() { EndUpdate(); }
    }
}
