/*
 * Intercepts the Tab key in a DevExpress checked list box: a Tab key-down raises TabPressed and is
 * consumed, and every other message gets normal preprocessing.
 */
namespace Alrivio.Forms
{
    using DevExpress.XtraEditors;
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    public class TTCheckedListBoxControl : CheckedListBoxControl
    {
        private EventHandler tabPressed;

        public event EventHandler TabPressed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.tabPressed = (EventHandler) Delegate.Combine(this.tabPressed, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.tabPressed = (EventHandler) Delegate.Remove(this.tabPressed, value);
            }
        }

        public override bool PreProcessMessage(ref Message msg)
        {
            // 0x100 is WM_KEYDOWN and wParam 9 is the Tab virtual-key code; any other message
            // falls through to the base handler.
            if ((msg.Msg != 0x100) || (((int) msg.WParam) != 9))
            {
                return base.PreProcessMessage(ref msg);
            }
            if (this.tabPressed != null)
            {
                this.tabPressed(this, new EventArgs());
            }
            // Returning true marks the message handled, so the Tab is swallowed even when no
            // handler is attached.
            return true;
        }
    }
}
