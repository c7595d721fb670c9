// Stand-in for the DevExpress library (namespace DevExpress.Utils), written from how Alrivio.Forms
// calls it: text alignment, key shortcuts for editor buttons, appearance and format settings.
using System;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum HorzAlignment { Near, Center, Far }

    /// <summary>A key that presses an editor button (see ButtonEdit).</summary>
    public class KeyShortcut
    {
        public KeyShortcut(Keys key) { Key = key; }
        public Keys Key { get; private set; }
    }

    /// <summary>Text options of an editor; a change is passed on to the editor that owns them.</summary>
    public class TextOptions
    {
        private readonly Action changed;
        private HorzAlignment hAlignment;

        internal TextOptions(Action changed) { this.changed = changed; }

        public HorzAlignment HAlignment
        {
            get { return hAlignment; }
            set { hAlignment = value; changed(); }
        }

        internal HorizontalAlignment ToHorizontalAlignment()
        {
            return hAlignment == HorzAlignment.Center ? HorizontalAlignment.Center
                : hAlignment == HorzAlignment.Far ? HorizontalAlignment.Right : HorizontalAlignment.Left;
        }
    }

    public class AppearanceObject
    {
        internal AppearanceObject(Action changed) { TextOptions = new TextOptions(changed); }
        public TextOptions TextOptions { get; private set; }
    }

    /// <summary>A .NET format string used to show and edit a value.</summary>
    public class FormatInfo
    {
        public string FormatString { get; set; }
    }
}
