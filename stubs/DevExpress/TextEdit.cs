// Stand-in for the DevExpress library (namespace DevExpress.XtraEditors), written from how
// Alrivio.Forms calls it: the text editor every other editor derives from, the editor with
// buttons, the memo and the spin editor. Each is a UserControl around a plain WinForms control.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Media;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// Holds EditValue and shows it in an inner control (a TextBox unless a subclass makes
    /// another). Text typed there becomes EditValue as it changes; setting EditValue shows it.
    /// Text, TextChanged, KeyDown and KeyPress are the inner control's; Enter, Leave and
    /// Validating come from the UserControl around it.
    /// </summary>
    public class TextEdit : UserControl
    {
        protected readonly Control editor;
        protected readonly RepositoryItem properties;
        /// <summary>Above 0 while the value is being shown, so the inner change is not read back.</summary>
        protected int syncing;
        private object editValue;

        public event EventHandler EditValueChanged;

        public TextEdit()
        {
            editor = CreateEditor();
            properties = CreateProperties();
            properties.OwnerEdit = this;
            properties.Changed = PropertiesChanged;
            editor.Dock = DockStyle.Fill;
            editor.TextChanged += (s, e) => { OnTextChanged(e); if (syncing == 0) OnEditorChanged(); };
            editor.KeyDown += (s, e) => OnKeyDown(e);
            editor.KeyPress += (s, e) => OnKeyPress(e);
            Controls.Add(editor);
            Size = new Size(100, editor.PreferredSize.Height);
            PropertiesChanged();
        }

        protected virtual Control CreateEditor() { return new TextBox(); }
        protected virtual RepositoryItem CreateProperties() { return new RepositoryItemTextEdit(); }

        public RepositoryItemTextEdit Properties { get { return (RepositoryItemTextEdit)properties; } }

        public virtual object EditValue
        {
            get { return editValue; }
            set { SetEditValue(ConvertEditValue(value), true); }
        }

        public override string Text
        {
            get { return editor.Text; }
            set { editor.Text = value; }
        }

        public void Select(int start, int length)
        {
            if (editor is TextBoxBase)
                ((TextBoxBase)editor).Select(start, length);
            else if (editor is ComboBox)
                ((ComboBox)editor).Select(start, length);
            else if (editor is UpDownBase)
                ((UpDownBase)editor).Select(start, length);
        }

        public void SelectAll() { Select(0, Text.Length); }

        public void ScrollToCaret()
        {
            if (editor is TextBoxBase)
                ((TextBoxBase)editor).ScrollToCaret();
        }

        /// <summary>Brings a value given from outside to the type this editor holds.</summary>
        protected virtual object ConvertEditValue(object value) { return value; }

        /// <summary>The value for text the user typed.</summary>
        protected virtual object ParseText(string text) { return text; }

        protected virtual string FormatValue(object value)
        {
            return value == null || value is DBNull ? "" : value.ToString();
        }

        /// <summary>Called when the inner control changed other than by showing the value.</summary>
        protected virtual void OnEditorChanged() { SetEditValue(ParseText(editor.Text), false); }

        /// <summary>Shows EditValue in the inner control.</summary>
        protected virtual void SyncInner()
        {
            syncing++;
            try { editor.Text = FormatValue(editValue); }
            finally { syncing--; }
        }

        /// <param name="show">false when the value came from the inner control, which already shows it</param>
        protected void SetEditValue(object value, bool show)
        {
            object oldValue = editValue;
            editValue = value;
            if (show)
                SyncInner();
            if (!object.Equals(oldValue, value))
                OnEditValueChanged(oldValue);
        }

        protected virtual void OnEditValueChanged(object oldValue)
        {
            if (EditValueChanged != null)
                EditValueChanged(this, EventArgs.Empty);
            properties.RaiseEditValueChanged();
        }

        /// <summary>False where the user may only pick a value.</summary>
        protected virtual bool TextEditable { get { return true; } }

        /// <summary>Applies the Properties to the inner control; called after each change to them.</summary>
        protected virtual void PropertiesChanged()
        {
            editor.Enabled = properties.Enabled;
            TextBox box = editor as TextBox;
            if (box == null)
                return;
            RepositoryItemTextEdit p = Properties;
            box.ReadOnly = p.ReadOnly || !TextEditable;
            box.MaxLength = p.MaxLength > 0 ? p.MaxLength : int.MaxValue;
            box.CharacterCasing = p.CharacterCasing;
            box.TextAlign = p.Appearance.TextOptions.ToHorizontalAlignment();
        }

        /// <summary>A text that the regular expression mask does not match keeps the focus.</summary>
        protected override void OnValidating(CancelEventArgs e)
        {
            MaskProperties mask = Properties.MaskData;
            if (mask.MaskType == MaskType.Regular && !string.IsNullOrEmpty(mask.EditMask) && Text.Length > 0
                && !Regex.IsMatch(Text, "^(?:" + mask.EditMask + ")$")) {
                if (mask.BeepOnError)
                    SystemSounds.Beep.Play();
                e.Cancel = true;
            }
            base.OnValidating(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            editor.Focus();
        }

        protected override void OnTabStopChanged(EventArgs e)
        {
            base.OnTabStopChanged(e);
            editor.TabStop = TabStop;
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            if (BackColor.A == 255)
                editor.BackColor = BackColor;
        }
    }

    /// <summary>
    /// A TextEdit with buttons at its right. Pressing one raises ButtonClick, as does its
    /// Shortcut key. Where the inner control draws the first button itself (combo arrow, spin
    /// arrows) only the others get a button of their own.
    /// </summary>
    public class ButtonEdit : TextEdit
    {
        private EditorButton[] shown = new EditorButton[0];

        public event ButtonPressedEventHandler ButtonClick;

        protected override RepositoryItem CreateProperties() { return new RepositoryItemButtonEdit(); }

        public new RepositoryItemButtonEdit Properties { get { return (RepositoryItemButtonEdit)properties; } }

        protected virtual bool FirstButtonBuiltIn { get { return false; } }

        protected override bool TextEditable { get { return Properties.TextEditStyle == TextEditStyles.Standard; } }

        protected override void PropertiesChanged()
        {
            base.PropertiesChanged();
            EditorButtonCollection buttons = Properties.Buttons;
            int first = FirstButtonBuiltIn ? 1 : 0;
            EditorButton[] wanted = new EditorButton[Math.Max(0, buttons.Count - first)];
            for (int i = 0; i < wanted.Length; i++)
                wanted[i] = buttons[i + first];
            bool same = wanted.Length == shown.Length;
            for (int i = 0; same && i < wanted.Length; i++)
                same = wanted[i] == shown[i];
            if (same)
                return;
            for (int i = Controls.Count - 1; i >= 0; i--)
                if (Controls[i] is Button) {
                    Control old = Controls[i];
                    Controls.RemoveAt(i);
                    old.Dispose();
                }
            foreach (EditorButton button in wanted) {
                Button b = new Button();
                b.Text = button.Kind == ButtonPredefines.Plus ? "+" : "...";
                b.Width = 20;
                b.Dock = DockStyle.Right;
                b.TabStop = false;
                b.Tag = button;
                b.Click += (s, e) => OnButtonPressed((EditorButton)((Control)s).Tag);
                Controls.Add(b);
            }
            editor.BringToFront();
            shown = wanted;
        }

        protected virtual void OnButtonPressed(EditorButton button)
        {
            if (ButtonClick != null)
                ButtonClick(this, new ButtonPressedEventArgs(button));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
                return;
            EditorButtonCollection buttons = Properties.Buttons;
            for (int i = 0; i < buttons.Count; i++)
                if (buttons[i].Shortcut != null && buttons[i].Shortcut.Key == e.KeyData) {
                    e.Handled = true;
                    OnButtonPressed(buttons[i]);
                    return;
                }
        }
    }

    /// <summary>A multi-line TextEdit.</summary>
    public class MemoEdit : TextEdit
    {
        protected override Control CreateEditor()
        {
            TextBox box = new TextBox();
            box.Multiline = true;
            box.AcceptsReturn = true;
            return box;
        }

        protected override RepositoryItem CreateProperties() { return new RepositoryItemMemoEdit(); }

        public new RepositoryItemMemoEdit Properties { get { return (RepositoryItemMemoEdit)properties; } }

        private TextBox Box { get { return (TextBox)editor; } }

        public string[] Lines { get { return Box.Lines; } }

        public int SelectionStart
        {
            get { return Box.SelectionStart; }
            set { Box.SelectionStart = value; }
        }

        protected override void PropertiesChanged()
        {
            base.PropertiesChanged();
            RepositoryItemMemoEdit p = Properties;
            Box.ScrollBars = p.ScrollBars;
            Box.WordWrap = p.WordWrap;
            Box.HideSelection = p.HideSelection;
            Box.BorderStyle = p.BorderStyle == BorderStyles.NoBorder ? BorderStyle.None : BorderStyle.Fixed3D;
        }
    }

    /// <summary>A number editor; EditValue and Value are decimal, kept within MinValue..MaxValue.</summary>
    public class SpinEdit : ButtonEdit
    {
        /// <summary>Shows a fractional value with all its digits rather than a fixed number of places.</summary>
        private class UpDown : NumericUpDown
        {
            internal bool AllDigits;

            protected override void UpdateEditText()
            {
                if (!AllDigits) {
                    base.UpdateEditText();
                    return;
                }
                ChangingText = true;
                Text = Value.ToString(CultureInfo.CurrentCulture);
            }
        }

        public SpinEdit()
        {
            Spin.ValueChanged += (s, e) => { if (syncing == 0) SetEditValue(ConvertEditValue(Spin.Value), false); };
            Properties.Buttons.AddDefault(new EditorButton());
            SetEditValue(0m, true);
        }

        protected override Control CreateEditor() { return new UpDown(); }
        protected override RepositoryItem CreateProperties() { return new RepositoryItemSpinEdit(); }

        public new RepositoryItemSpinEdit Properties { get { return (RepositoryItemSpinEdit)properties; } }

        private UpDown Spin { get { return (UpDown)editor; } }

        protected override bool FirstButtonBuiltIn { get { return true; } }

        /// <summary>Reading it takes in a number still being typed.</summary>
        public decimal Value
        {
            get { return (decimal)ConvertEditValue(Spin.Value); }
            set { EditValue = value; }
        }

        public override object EditValue
        {
            get { return Value; }
            set { base.EditValue = value; }
        }

        protected override object ConvertEditValue(object value)
        {
            decimal d = value == null || value is DBNull ? 0m : Convert.ToDecimal(value);
            if (!Properties.IsFloatValue)
                d = decimal.Round(d);
            return Math.Max(Spin.Minimum, Math.Min(Spin.Maximum, d));
        }

        /// <summary>The number is read when NumericUpDown takes in the text, not on each key.</summary>
        protected override void OnEditorChanged() { }

        protected override void SyncInner()
        {
            syncing++;
            try { Spin.Value = (decimal)base.EditValue; }
            finally { syncing--; }
        }

        protected override void PropertiesChanged()
        {
            base.PropertiesChanged();
            RepositoryItemSpinEdit p = Properties;
            bool limited = p.MinValue != p.MaxValue;
            Spin.Maximum = limited ? p.MaxValue : decimal.MaxValue;
            Spin.Minimum = limited ? p.MinValue : decimal.MinValue;
            Spin.AllDigits = p.IsFloatValue;
            Spin.ReadOnly = p.ReadOnly;
            Spin.InterceptArrowKeys = !p.ReadOnly;
            Spin.Increment = p.ReadOnly ? 0 : 1;
            Spin.TextAlign = p.Appearance.TextOptions.ToHorizontalAlignment();
        }
    }
}
