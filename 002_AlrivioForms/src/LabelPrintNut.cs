/*
 * Holds the layout settings for printing labels, such as size, margins, spacing, paper and
 * orientation, along with a band and a data source. Reference renames, axis ID replacements and
 * cloning are passed down to those two parts.
 */
using System;
using Alrivio.Data;
using Alrivio.Util;
using System.Drawing.Printing;

namespace Alrivio.Forms
{
    [Serializable]
    public class LabelPrintNut : NutBase
    {
        public int LabelWidth = 250;
        public int LabelHeight = 100;
        public int TopMargin = 25;
        public int LeftMargin = 25;
        public Band LabelBand = new Band();
        public PaperSize PaperSize;
        public int VertSpacing;
        public int HorzSpacing;
        public bool Landscape;
        public NutDataSource DataSource = new NutDataSource();

        public override bool TraverseReferences(string targetName, string newName, bool doUpdate)
        {
            bool ret = false;
            // Each part's result is OR-ed in, so true means the band or the data source refers to
            // targetName; both are visited either way.
            ret |= LabelBand.TraverseUsedNuts(this, targetName, newName, doUpdate);
            if (DataSource != null) ret |= DataSource.TraverseReferences(targetName, newName, doUpdate);
            return ret;
        }

        public override bool TraverseAxisIDs(string oldID, string newID)
        {
            bool ret = false;
            ret |= LabelBand.TraverseAxisIDs(this, oldID, newID);
            if (DataSource != null) ret |= DataSource.TraverseAxisIDs(oldID, newID);
            return ret;
        }

        public override NutBase Clone()
        {
            LabelPrintNut ret = (LabelPrintNut)base.Clone();
            // The clones replace the band and data source references that the base memberwise copy
            // took from this object.
            ret.LabelBand = LabelBand.Clone();
            ret.DataSource = DataSource.Clone();
            return ret;
        }
    }
}
