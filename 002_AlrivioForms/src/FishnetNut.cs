/*
 * Wraps an AxFishnet as a serializable nut. Reference renames report no change, axis ID renames go
 * into its params and every table, and a clone is given Content.Clone() in place of the Content
 * that base.Clone() left.
 */
using System;

using Alrivio.Data;

namespace Alrivio.Forms
{
    [Serializable]
    public class FishnetNut : NutBase
    {
        public AxFishnet Content = new AxFishnet();

        public override bool TraverseReferences(string targetName, string newName, bool doUpdate)
        {
            return false;
        }

        public override bool TraverseAxisIDs(string oldID, string newID)
        {
            bool didUpdate = false;
            // Uses |= rather than || so every table is still visited after one reports a change.
            didUpdate |= this.Content.Params.TraverseAxisIDs(oldID, newID);
            foreach (AxTableDef td in this.Content.AllTables)
            {
                didUpdate |= td.TraverseAxisIDs(oldID, newID);
            }
            if (didUpdate)
            {
                this.SetDirty();
            }
            return didUpdate;
        }

        public override NutBase Clone()
        {
            FishnetNut copy = (FishnetNut)base.Clone();
            copy.Content = this.Content.Clone();
            return copy;
        }
    }
}
