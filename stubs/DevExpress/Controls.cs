// Stand-in for the DevExpress library (namespace DevExpress.XtraEditors.Controls), written from how
// Alrivio.Forms calls it: editor buttons, item collections, the enums and the event arguments.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Controls
{
    /// <summary>Combo and DropDown open the editor's list; Plus is an action button.</summary>
    public enum ButtonPredefines { Combo, DropDown, Plus }

    /// <summary>Standard lets the user type; the others only let the user pick.</summary>
    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }

    public enum BorderStyles { Style3D, NoBorder }

    public class EditorButton
    {
        public EditorButton() { }
        public EditorButton(ButtonPredefines kind) { Kind = kind; }
        public ButtonPredefines Kind { get; private set; }
        public KeyShortcut Shortcut { get; set; }
    }

    /// <summary>
    /// The buttons of a ButtonEdit. An editor made in code starts with its own first button; the
    /// first buttons added while the Properties object is being initialised (designer code)
    /// take its place instead of following it.
    /// </summary>
    public class EditorButtonCollection
    {
        private readonly List<EditorButton> list = new List<EditorButton>();
        private readonly RepositoryItem owner;
        private bool holdsDefault;

        internal EditorButtonCollection(RepositoryItem owner) { this.owner = owner; }

        public EditorButton this[int index] { get { return list[index]; } }
        public int Count { get { return list.Count; } }

        public void Add(EditorButton button) { AddRange(new EditorButton[] { button }); }

        public void AddRange(EditorButton[] buttons)
        {
            if (holdsDefault && owner.Initializing)
                list.Clear();
            holdsDefault = false;
            list.AddRange(buttons);
            owner.OnChanged();
        }

        internal void AddDefault(EditorButton button)
        {
            list.Add(button);
            holdsDefault = true;
            owner.OnChanged();
        }
    }

    /// <summary>The items of a ComboBoxEdit, kept in its drop-down list.</summary>
    public class ComboBoxItemCollection
    {
        private readonly ComboBox.ObjectCollection items;
        private readonly Action<Action> update;

        /// <param name="update">runs a change of the list and then shows the editor's value again</param>
        internal ComboBoxItemCollection(ComboBox.ObjectCollection items, Action<Action> update)
        {
            this.items = items;
            this.update = update;
        }

        public int Count { get { return items.Count; } }

        public object this[int index]
        {
            get { return items[index]; }
            set { update(() => items[index] = value); }
        }

        public int Add(object item)
        {
            int index = -1;
            update(() => index = items.Add(item));
            return index;
        }

        public void AddRange(object[] newItems) { update(() => items.AddRange(newItems)); }
        public void Clear() { update(() => items.Clear()); }
        public void RemoveAt(int index) { update(() => items.RemoveAt(index)); }
        public int IndexOf(object item) { return item == null ? -1 : items.IndexOf(item); }
    }

    /// <summary>An entry of a CheckedListBoxControl; its check state lives in the control once added.</summary>
    public class CheckedListBoxItem
    {
        private CheckState checkState;
        internal CheckedListBoxControl Owner;

        public CheckedListBoxItem(object value) : this(value, false) { }

        public CheckedListBoxItem(object value, bool isChecked)
        {
            Value = value;
            checkState = isChecked ? CheckState.Checked : CheckState.Unchecked;
        }

        public object Value { get; set; }

        /// <summary>Setting it on an item in a list raises the list's ItemCheck.</summary>
        public CheckState CheckState
        {
            get
            {
                int index = Owner == null ? -1 : Owner.Items.IndexOf(this);
                return index < 0 ? checkState : Owner.GetItemCheckState(index);
            }
            set
            {
                int index = Owner == null ? -1 : Owner.Items.IndexOf(this);
                if (index < 0)
                    checkState = value;
                else
                    Owner.SetItemCheckState(index, value);
            }
        }

        public override string ToString() { return Value == null ? "" : Value.ToString(); }
    }

    public class CheckedListBoxItemCollection : IEnumerable
    {
        private readonly CheckedListBoxControl owner;

        internal CheckedListBoxItemCollection(CheckedListBoxControl owner) { this.owner = owner; }

        private CheckedListBox.ObjectCollection Items { get { return owner.ListItems; } }

        public int Count { get { return Items.Count; } }
        public CheckedListBoxItem this[int index] { get { return (CheckedListBoxItem)Items[index]; } }

        /// <summary>Adds a CheckedListBoxItem, or wraps any other value in an unchecked one.</summary>
        public int Add(object value)
        {
            CheckedListBoxItem item = value as CheckedListBoxItem ?? new CheckedListBoxItem(value);
            CheckState state = item.CheckState;
            item.Owner = owner;
            return Items.Add(item, state);
        }

        public void Clear() { Items.Clear(); }
        public void RemoveAt(int index) { Items.RemoveAt(index); }
        internal int IndexOf(CheckedListBoxItem item) { return Items.IndexOf(item); }
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button) { Button = button; }
        public EditorButton Button { get; private set; }
    }

    public delegate void ItemCheckEventHandler(object sender, ItemCheckEventArgs e);

    /// <summary>Raised once the item has its new state, which State gives.</summary>
    public class ItemCheckEventArgs : EventArgs
    {
        public ItemCheckEventArgs(int index, CheckState state)
        {
            Index = index;
            State = state;
        }
        public int Index { get; private set; }
        public CheckState State { get; private set; }
    }

    public delegate void CloseUpEventHandler(object sender, CloseUpEventArgs e);

    public class CloseUpEventArgs : EventArgs { }

    public delegate void QueryResultValueEventHandler(object sender, QueryResultValueEventArgs e);

    /// <summary>Value starts as the editor's value; what the handler leaves in it becomes the new value.</summary>
    public class QueryResultValueEventArgs : EventArgs
    {
        public QueryResultValueEventArgs(object value) { Value = value; }
        public object Value { get; set; }
    }

    public delegate void ConvertEditValueEventHandler(object sender, ConvertEditValueEventArgs e);

    /// <summary>Value starts as the typed text; what the handler leaves in it becomes the value.</summary>
    public class ConvertEditValueEventArgs : EventArgs
    {
        public ConvertEditValueEventArgs(object value) { Value = value; }
        public object Value { get; set; }
    }
}
