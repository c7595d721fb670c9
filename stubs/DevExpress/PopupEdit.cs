// Stand-in for the DevExpress library (namespace DevExpress.XtraEditors), written from how
// Alrivio.Forms calls it: editors whose first button opens a popup (date, colour, popup
// container) and the panel a popup container shows.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// A ButtonEdit whose first button (Combo) opens a popup under it, showing PopupContent in a
    /// ToolStripDropDown. QueryPopUp and QueryCloseUp may cancel; CloseUp follows the closing.
    /// </summary>
    public class PopupBaseEdit : ButtonEdit
    {
        private ToolStripDropDown dropDown;
        private ToolStripControlHost host;

        public event CancelEventHandler QueryPopUp;
        public event CancelEventHandler QueryCloseUp;
        public event CloseUpEventHandler CloseUp;

        public PopupBaseEdit() { Properties.Buttons.AddDefault(new EditorButton(ButtonPredefines.Combo)); }

        protected virtual Control PopupContent { get { return null; } }

        public virtual bool IsPopupOpen { get { return dropDown != null && dropDown.Visible; } }

        public virtual void ShowPopup()
        {
            if (IsPopupOpen || Properties.ReadOnly)
                return;
            CancelEventArgs query = new CancelEventArgs();
            if (QueryPopUp != null)
                QueryPopUp(this, query);
            Control content = PopupContent;
            if (query.Cancel || content == null)
                return;
            if (dropDown == null) {
                host = new ToolStripControlHost(content);
                host.AutoSize = false;
                host.Margin = Padding.Empty;
                host.Padding = Padding.Empty;
                dropDown = new ToolStripDropDown();
                dropDown.Padding = Padding.Empty;
                dropDown.Items.Add(host);
                dropDown.Closing += (s, e) => {
                    CancelEventArgs closing = new CancelEventArgs();
                    if (QueryCloseUp != null)
                        QueryCloseUp(this, closing);
                    e.Cancel = closing.Cancel;
                };
                dropDown.Closed += (s, e) => OnPopupClosed();
            }
            content.Visible = true;
            host.Size = content.Size;
            dropDown.Show(this, new Point(0, Height));
        }

        public virtual void ClosePopup()
        {
            if (IsPopupOpen)
                dropDown.Close();
        }

        protected virtual void OnPopupClosed()
        {
            if (CloseUp != null)
                CloseUp(this, new CloseUpEventArgs());
        }

        protected override void OnButtonPressed(EditorButton button)
        {
            if (button != Properties.Buttons[0])
                base.OnButtonPressed(button);
            else if (IsPopupOpen)
                ClosePopup();
            else
                ShowPopup();
        }
    }

    /// <summary>The panel a PopupContainerEdit shows as its popup; hidden where the designer places it.</summary>
    public class PopupContainerControl : Panel, ISupportInitialize
    {
        public PopupContainerControl() { Visible = false; }

        void ISupportInitialize.BeginInit() { SuspendLayout(); }
        void ISupportInitialize.EndInit() { ResumeLayout(); }
    }

    /// <summary>
    /// Shows Properties.PopupControl as its popup. When the popup closes, QueryResultValue gives
    /// the new EditValue. Typed text goes through ParseEditValue.
    /// </summary>
    public class PopupContainerEdit : PopupBaseEdit
    {
        public event QueryResultValueEventHandler QueryResultValue;
        public event ConvertEditValueEventHandler ParseEditValue;

        protected override RepositoryItem CreateProperties() { return new RepositoryItemPopupContainerEdit(); }

        public new RepositoryItemPopupContainerEdit Properties { get { return (RepositoryItemPopupContainerEdit)properties; } }

        protected override Control PopupContent { get { return Properties.PopupControl; } }

        protected override void OnPopupClosed()
        {
            QueryResultValueEventArgs e = new QueryResultValueEventArgs(EditValue);
            if (QueryResultValue != null)
                QueryResultValue(this, e);
            EditValue = e.Value;
            base.OnPopupClosed();
        }

        protected override object ParseText(string text)
        {
            ConvertEditValueEventArgs e = new ConvertEditValueEventArgs(text);
            if (ParseEditValue != null)
                ParseEditValue(this, e);
            return e.Value;
        }
    }

    /// <summary>
    /// A date editor that may be blank: EditValue is null, a DateTime, or typed text that is no
    /// date. DateTime gives Properties.NullDate unless EditValue is a date; setting NullDate
    /// blanks it. The popup is a month calendar.
    /// </summary>
    public class DateEdit : PopupBaseEdit
    {
        private MonthCalendar calendar;

        protected override RepositoryItem CreateProperties() { return new RepositoryItemDateEdit(); }

        public new RepositoryItemDateEdit Properties { get { return (RepositoryItemDateEdit)properties; } }

        public DateTime DateTime
        {
            get { return EditValue is DateTime ? (DateTime)EditValue : Properties.NullDate; }
            set { EditValue = value; }
        }

        protected override object ConvertEditValue(object value)
        {
            return value is DateTime && (DateTime)value == Properties.NullDate ? null : value;
        }

        private string Format
        {
            get {
                RepositoryItemDateEdit p = Properties;
                foreach (string format in new string[] { p.EditFormat.FormatString, p.DisplayFormat.FormatString, p.EditMask })
                    if (!string.IsNullOrEmpty(format))
                        return format;
                return "d";
            }
        }

        protected override string FormatValue(object value)
        {
            return value is DateTime ? ((DateTime)value).ToString(Format) : base.FormatValue(value);
        }

        protected override object ParseText(string text)
        {
            DateTime date;
            if (text.Trim().Length == 0)
                return null;
            return DateTime.TryParse(text, out date) ? (object)date : text;
        }

        protected override Control PopupContent
        {
            get {
                if (calendar == null) {
                    calendar = new MonthCalendar();
                    calendar.MaxSelectionCount = 1;
                    calendar.DateSelected += (s, e) => {
                        TimeSpan time = EditValue is DateTime ? ((DateTime)EditValue).TimeOfDay : TimeSpan.Zero;
                        DateTime = e.Start.Date + time;
                        ClosePopup();
                    };
                }
                calendar.SetDate(EditValue is DateTime ? (DateTime)EditValue : DateTime.Today);
                return calendar;
            }
        }
    }

    /// <summary>A colour chosen with the colour dialog; EditValue is the Color, its name shown as text.</summary>
    public class ColorEdit : PopupBaseEdit
    {
        public ColorEdit() { Color = Color.Empty; }

        protected override RepositoryItem CreateProperties() { return new RepositoryItemColorEdit(); }

        public new RepositoryItemColorEdit Properties { get { return (RepositoryItemColorEdit)properties; } }

        public Color Color
        {
            get { return EditValue is Color ? (Color)EditValue : Color.Empty; }
            set { EditValue = value; }
        }

        protected override bool TextEditable { get { return false; } }

        protected override string FormatValue(object value)
        {
            if (!(value is Color))
                return base.FormatValue(value);
            Color color = (Color)value;
            return color.IsNamedColor ? color.Name : color.IsEmpty ? "" : ColorTranslator.ToHtml(color);
        }

        /// <summary>
        /// This stub opens the Windows colour dialog and raises neither QueryPopUp nor
        /// QueryCloseUp. DevExpress's ColorEdit instead drops down its own colour palette, with
        /// those events raised as for other popup editors.
        /// </summary>
        public override void ShowPopup()
        {
            if (Properties.ReadOnly)
                return;
            using (ColorDialog dialog = new ColorDialog()) {
                dialog.Color = Color;
                dialog.FullOpen = true;
                if (dialog.ShowDialog(FindForm()) == DialogResult.OK)
                    Color = dialog.Color;
            }
            OnPopupClosed();
        }
    }
}
