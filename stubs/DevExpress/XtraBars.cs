// Stand-in for the DevExpress library (namespace DevExpress.XtraBars), written from how
// Alrivio.Forms calls it. The one form that has a bar manager creates no bars or items, so the
// manager only keeps what it is given and the dock controls stay empty and of no size.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
    public class BarManager : Component, ISupportInitialize
    {
        public BarManager() { DockControls = new List<BarDockControl>(); }

        public List<BarDockControl> DockControls { get; private set; }
        public Control Form { get; set; }
        public int MaxItemId { get; set; }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class BarDockControl : Panel
    {
        public BarDockControl() { Size = Size.Empty; }
    }
}
