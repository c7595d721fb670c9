using System.Drawing;
using System.Windows.Forms;
using System.Data;

using DevExpress.XtraEditors.Repository;

using Alrivio.Util;
using Alrivio.Data;
using System.Web;

namespace Alrivio.Forms
{
    /// <summary>
    /// PaintedCellInfo - gives a view of the item currently being painted
    /// </summary>
    public class PaintedCellInfo
    {
        public ListController ListC;
        public CellController CellC;
        public BandController BandC;
        public DataRow Row;
        public int RowNo;
        public Rectangle Bounds;

        /// <summary>
        /// Only ListC is set here; the other fields keep their default values until a caller
        /// assigns them.
        /// </summary>
        public PaintedCellInfo(ListController listC)
        {
            ListC = listC;
        }
    }
}
