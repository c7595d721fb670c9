// Stand-in for the DevExpress library (namespace DevExpress.XtraEditors.Repository), written from
// how Alrivio.Forms calls it: the settings behind each editor's Properties. Every change is passed
// to the editor that owns them, which applies it to its control.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem : ISupportInitialize
    {
        private bool readOnly;
        private bool enabled = true;
        internal Control OwnerEdit;
        internal Action Changed;
        internal bool Initializing;

        public RepositoryItem() { Appearance = new AppearanceObject(OnChanged); }

        /// <summary>Raised after the owning editor's EditValueChanged, with the editor as sender.</summary>
        public event EventHandler EditValueChanged;

        public AppearanceObject Appearance { get; private set; }

        public bool ReadOnly
        {
            get { return readOnly; }
            set { readOnly = value; OnChanged(); }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; OnChanged(); }
        }

        internal void OnChanged()
        {
            if (Changed != null)
                Changed();
        }

        internal void RaiseEditValueChanged()
        {
            if (EditValueChanged != null)
                EditValueChanged(OwnerEdit, EventArgs.Empty);
        }

        void ISupportInitialize.BeginInit() { Initializing = true; }

        void ISupportInitialize.EndInit()
        {
            Initializing = false;
            OnChanged();
        }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        private int maxLength;
        private CharacterCasing characterCasing;

        public RepositoryItemTextEdit() { MaskData = new MaskProperties(); }

        /// <summary>0 means no limit.</summary>
        public int MaxLength
        {
            get { return maxLength; }
            set { maxLength = value; OnChanged(); }
        }

        public CharacterCasing CharacterCasing
        {
            get { return characterCasing; }
            set { characterCasing = value; OnChanged(); }
        }

        public MaskProperties MaskData { get; private set; }
    }

    public class RepositoryItemMemoEdit : RepositoryItemTextEdit
    {
        private ScrollBars scrollBars = ScrollBars.Vertical;
        private bool wordWrap = true;
        private bool hideSelection = true;
        private BorderStyles borderStyle;

        public ScrollBars ScrollBars
        {
            get { return scrollBars; }
            set { scrollBars = value; OnChanged(); }
        }

        public bool WordWrap
        {
            get { return wordWrap; }
            set { wordWrap = value; OnChanged(); }
        }

        public bool HideSelection
        {
            get { return hideSelection; }
            set { hideSelection = value; OnChanged(); }
        }

        public BorderStyles BorderStyle
        {
            get { return borderStyle; }
            set { borderStyle = value; OnChanged(); }
        }
    }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        private TextEditStyles textEditStyle;

        public RepositoryItemButtonEdit() { Buttons = new EditorButtonCollection(this); }

        public EditorButtonCollection Buttons { get; private set; }

        public TextEditStyles TextEditStyle
        {
            get { return textEditStyle; }
            set { textEditStyle = value; OnChanged(); }
        }
    }

    public class RepositoryItemComboBox : RepositoryItemButtonEdit
    {
        private bool immediatePopup;
        private int dropDownRows = 7;

        internal RepositoryItemComboBox(ComboBoxItemCollection items) { Items = items; }

        public ComboBoxItemCollection Items { get; private set; }

        /// <summary>Offers the matching items while the user types.</summary>
        public bool ImmediatePopup
        {
            get { return immediatePopup; }
            set { immediatePopup = value; OnChanged(); }
        }

        public int DropDownRows
        {
            get { return dropDownRows; }
            set { dropDownRows = value; OnChanged(); }
        }
    }

    public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
    {
        private bool isFloatValue = true;
        private decimal minValue, maxValue;

        /// <summary>False keeps the value a whole number.</summary>
        public bool IsFloatValue
        {
            get { return isFloatValue; }
            set { isFloatValue = value; OnChanged(); }
        }

        /// <summary>When MinValue equals MaxValue the value has no limits.</summary>
        public decimal MinValue
        {
            get { return minValue; }
            set { minValue = value; OnChanged(); }
        }

        public decimal MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; OnChanged(); }
        }
    }

    public class RepositoryItemDateEdit : RepositoryItemButtonEdit
    {
        public RepositoryItemDateEdit()
        {
            DisplayFormat = new FormatInfo();
            EditFormat = new FormatInfo();
            NullDate = DateTime.MinValue;
        }

        public FormatInfo DisplayFormat { get; private set; }
        public FormatInfo EditFormat { get; private set; }

        /// <summary>A date equal to NullDate leaves the editor blank (EditValue null).</summary>
        public DateTime NullDate { get; set; }

        /// <summary>A format string, used when neither format is set.</summary>
        public string EditMask { get; set; }
    }

    public class RepositoryItemColorEdit : RepositoryItemButtonEdit { }

    public class RepositoryItemPopupContainerEdit : RepositoryItemButtonEdit
    {
        public PopupContainerControl PopupControl { get; set; }

        /// <summary>Kept only: the popup here has no close button of its own, and the one caller turns it off.</summary>
        public bool ShowPopupCloseButton { get; set; }
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        private HorzAlignment glyphAlignment;

        /// <summary>The text beside the box, which is the CheckEdit's Text.</summary>
        public string Caption
        {
            get { return OwnerEdit.Text; }
            set { OwnerEdit.Text = value; }
        }

        public HorzAlignment GlyphAlignment
        {
            get { return glyphAlignment; }
            set { glyphAlignment = value; OnChanged(); }
        }
    }
}
