/*
 * Builds a table whose columns mirror a table in another fishnet. StartSweep locates that fishnet
 * and verifies it first, so that its tables have final columns. It then takes the named table's
 * final columns as this table's base columns. getReferencesToParam extends the parameter search
 * into the other fishnet.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using Alrivio.Util;

namespace Alrivio.Data
{
    /// <summary>Defines a table whose fields are from another table in a fishnet. </summary>
    [Serializable()]
    public class AxFishnetTableDef : AxTableDef
    {
        /// <summary>The name of the fishnet on which the other table resides; can be remote fishnet with backSlash notation</summary>
        public string FishnetName;
        /// <summary>The name of the table on the other fishnet</summary>
        public string FishnetTableName;

        public AxFishnetTableDef(AxFishnet owner) : base(owner) { }

        public override void StartSweep(AxPond pond, IFishnetLocator locator, IPreloadedDataLocator preloader, AxParameterShed paramShed, int recursionCount)
        {
            // The list is cleared first, so a repeated sweep, or one that throws partway, keeps
            // none of the earlier columns.
            BaseColumns = new List<AxFieldInfo>();
            AxFishnet fishnet = locator.LocateFishnet(FishnetName);
            if (fishnet == null)
                throw new Exception(FishnetName + " is referenced by " + Name + " but cannot be found");
            // Verification uses the other fishnet's own Params and passes recursionCount plus one,
            // so nested references count their depth.
            fishnet.Verify(pond, locator, preloader, fishnet.Params, recursionCount + 1);
            AxTableDef other = fishnet.TableByName(FishnetTableName);
            if (other == null)
                throw new Exception(FishnetTableName + " is not a table in " + FishnetName);
            // The same AxFieldInfo objects are added, not copies.
            foreach (AxFieldInfo fi in other.FinalColumns)
                BaseColumns.Add(fi);
        }

        public override bool TraverseAxisIDs(string oldID, string newID)
        {
            bool changed = base.TraverseAxisIDs(oldID, newID);
            changed |= AxUtil.UpdateAxisID(ref FishnetName, oldID, newID, true);
            changed |= AxUtil.UpdateAxisID(ref FishnetTableName, oldID, newID, true);
            return changed;
        }

        internal override void getReferencesToParam(string name, IFishnetLocator locator, ref List<AxTableDef> referencingTables, ref List<AxTableStep> referencingSteps)
        {
            base.getReferencesToParam(name, locator, ref referencingTables, ref referencingSteps);
            AxFishnet fn = locator.LocateFishnet(FishnetName);
            // A fishnet that cannot be located adds no references here, instead of throwing as
            // StartSweep does.
            if (fn != null)
            {
                List<AxTableDef> rt;
                List<AxTableStep> rs;
                fn.GetReferencesToParam(name, locator, out rt, out rs);
                referencingTables.AddRange(rt);
                referencingSteps.AddRange(rs);
            }
        }
    }
}
