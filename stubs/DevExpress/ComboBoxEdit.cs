// Stand-in for the DevExpress library (namespace DevExpress.XtraEditors), written from how
// Alrivio.Forms calls it: the combo box editor, around a WinForms ComboBox.
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// EditValue is the chosen item, or the typed text when it names no item; SelectedIndex is
    /// the index of EditValue among the items. A change raises SelectedIndexChanged (when the
    /// index moved) and EditValueChanged, once each. While the list is open the choice is only
    /// taken when it closes, after CloseUp. The ComboBox's arrow is Properties.Buttons[0]; further
    /// buttons raise ButtonClick.
    /// </summary>
    public class ComboBoxEdit : PopupBaseEdit
    {
        /// <summary>The inner control changed since EditValue was last taken from it or shown in it.</summary>
        private bool dirty;

        public event EventHandler SelectedIndexChanged;

        protected override Control CreateEditor()
        {
            ComboBox combo = new ComboBox();
            combo.SelectedIndexChanged += (s, e) => { if (syncing == 0) OnEditorChanged(); };
            combo.DropDownClosed += (s, e) => {
                OnPopupClosed();
                Commit();
            };
            return combo;
        }

        protected override RepositoryItem CreateProperties()
        {
            return new RepositoryItemComboBox(new ComboBoxItemCollection(Combo.Items, ChangeItems));
        }

        public new RepositoryItemComboBox Properties { get { return (RepositoryItemComboBox)properties; } }

        private ComboBox Combo { get { return (ComboBox)editor; } }

        protected override bool FirstButtonBuiltIn { get { return true; } }

        public int SelectedIndex
        {
            get { return Properties.Items.IndexOf(EditValue); }
            set { EditValue = value >= 0 && value < Properties.Items.Count ? Properties.Items[value] : null; }
        }

        public override bool IsPopupOpen { get { return Combo.DroppedDown; } }

        public override void ShowPopup()
        {
            Combo.Focus();
            Combo.DroppedDown = true;
        }

        public override void ClosePopup()
        {
            Combo.DroppedDown = false;
            Commit();
        }

        private void ChangeItems(Action change)
        {
            syncing++;
            try { change(); }
            finally { syncing--; }
            SyncInner();
        }

        protected override void OnEditorChanged()
        {
            dirty = true;
            if (!Combo.DroppedDown)
                Commit();
        }

        /// <summary>Takes EditValue from the inner ComboBox: its selected item, an item with the typed text, or the text.</summary>
        private void Commit()
        {
            if (!dirty)
                return;
            dirty = false;
            if (Properties.ReadOnly) {
                SyncInner();
                return;
            }
            int index = Combo.SelectedIndex;
            if (index < 0 || Combo.GetItemText(Combo.Items[index]) != Combo.Text)
                index = Combo.FindStringExact(Combo.Text);
            SetEditValue(index >= 0 ? Combo.Items[index] : Combo.Text, false);
        }

        protected override void SyncInner()
        {
            syncing++;
            try {
                int index = SelectedIndex;
                Combo.SelectedIndex = index;
                if (index < 0)
                    Combo.Text = FormatValue(EditValue);
            } finally {
                syncing--;
            }
            dirty = false;
        }

        protected override void OnEditValueChanged(object oldValue)
        {
            if (Properties.Items.IndexOf(oldValue) != SelectedIndex && SelectedIndexChanged != null)
                SelectedIndexChanged(this, EventArgs.Empty);
            base.OnEditValueChanged(oldValue);
        }

        protected override void PropertiesChanged()
        {
            base.PropertiesChanged();
            RepositoryItemComboBox p = Properties;
            ComboBoxStyle style = p.TextEditStyle == TextEditStyles.Standard ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
            if (Combo.DropDownStyle != style) {
                syncing++;
                try { Combo.DropDownStyle = style; }
                finally { syncing--; }
                SyncInner();
            }
            if (p.DropDownRows > 0)
                Combo.MaxDropDownItems = Math.Min(p.DropDownRows, 100);
            AutoCompleteMode complete = p.ImmediatePopup && style == ComboBoxStyle.DropDown ? AutoCompleteMode.SuggestAppend : AutoCompleteMode.None;
            if (Combo.AutoCompleteMode != complete) {
                Combo.AutoCompleteSource = AutoCompleteSource.ListItems;
                Combo.AutoCompleteMode = complete;
            }
        }
    }
}
