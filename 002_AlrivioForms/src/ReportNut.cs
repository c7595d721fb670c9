/*
 * Describes a report page as paper size, orientation, margins, a template band, a stretch band and
 * parameters, and lets rename and axis-ID passes walk both bands, reporting whether either
 * changed.
 */
using System;
using System.Data.OleDb;
using Alrivio.Util;


using Alrivio.Data;


using System.Drawing.Printing;

namespace Alrivio.Forms
{
    [Serializable]
    public class ReportNut : NutBase
    {
        public PaperSize PaperSize;
        public bool Landscape;
        public Margins Margins = new Margins();
        public Band TemplateBand = new Band();
        public Band StretchBand = new Band();
        public AxParameterShed Parameters;
        public override bool TraverseReferences(string targetName, string newName, bool doUpdate)
        {
            bool bChanged = false;
            // The non-short-circuit |= still visits the stretch band after the template band
            // reports a change.
            bChanged |= TemplateBand.TraverseUsedNuts(this, targetName, newName, doUpdate);
            bChanged |= StretchBand.TraverseUsedNuts(this, targetName, newName, doUpdate);
            return bChanged;
        }
        public override bool TraverseAxisIDs(string oldID, string newID)
        {
            bool bChanged = false;
            bChanged |= TemplateBand.TraverseAxisIDs(this, oldID, newID);
            bChanged |= StretchBand.TraverseAxisIDs(this, oldID, newID);
            return bChanged;
        }
        public override NutBase Clone()
        {
            ReportNut rn = (ReportNut)base.Clone();
            // After the base copy, each band is reassigned to its own Clone result.
            rn.TemplateBand = this.TemplateBand.Clone();
            rn.StretchBand = this.StretchBand.Clone();
            return rn;
        }

    }
}
