using System.Windows.Forms;
using System.Drawing;

using Alrivio.Util;

using Point = System.Drawing.Point;

// The auto scroll panel does not propagate its AutoScrollPosition changes to its child
// controls. For example, you can change the panel's AutoScrollPosition, but its child
// controls will not move. We need to correct this behavior so panels can scroll in
// response to the keyboard focus controller.

namespace Alrivio.Forms
{
    public class AutoScrollPanel : Panel
    {
        public AutoScrollPanel ()
        {
            this.AutoScroll = true;
        }

        // bug fix over the standard behavior! 
        protected override Point ScrollToControl (Control activeControl)
        {
            // Returning the current scroll origin means focusing a child never scrolls the panel
            // by itself. Scrolling is left to the caller.
            return this.DisplayRectangle.Location;
        }
        
    }
}
