using Alrivio.Util;
using System.Windows.Forms;
using System.Drawing;
using System.Data;

namespace Alrivio.Forms
{
    /// <summary>
    /// The same cell can have a separate nested scrollbar in each row, so both methods take the
    /// cell and the row.
    /// </summary>
    public interface INestedScrollBarProvider
    {
        /// <summary>
        /// find out for any given nested scrollbar what value to assume.  If allowChange is true, then we're willing to proceed with a flash guess of what the value should be.
        /// </summary>
        /// <param name="cc">column to get value for</param>
        /// <param name="row">row to get it for</param>
        /// <param name="allowChange">whether or not to allow it to change value</param>
        /// <param name="dataRect">area on screen that the already laid-out stuff is/ will need</param>
        /// <param name="visibleRect">area on screen available to display - cell is area that's visible within layout containers</param>
        /// <returns>the scroll position expressed within the block of parameters given</returns>
        int GetScrollPos(CellController cc, DataRow row, bool allowChange, Rectangle dataRect, Rectangle visibleRect, int maxValue);

        /// <summary>
        /// For this cell, this row - you should already have gotten a ScrollPos for it.-
        /// where is the associated scrollbar?
        /// </summary>
        /// <returns></returns>
        VScrollBar GetScrollBar(CellController cc, DataRow row);
    }
}
