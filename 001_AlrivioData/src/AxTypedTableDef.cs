/*
 * Defines a table whose base columns are the fields of a named AxisType, which is resolved through
 * the pond when the table is swept.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using Alrivio.Util;

namespace Alrivio.Data
{
    /// <summary>Defines a table whose fields are from an AxisType </summary>
    [Serializable()]
    public class AxTypedTableDef : AxTableDef
    {
        /// <summary>The name of the AxisType this table reflects </summary>
        public string AxisType;

        public AxTypedTableDef(AxFishnet owner) : base(owner) { }
        public AxTypedTableDef(AxFishnet owner, string axisType)
            : base(owner)
        {
            AxisType = axisType;
            // The two-argument constructor also names the table after the type.
            Name = axisType;
        }

        public override void StartSweep(AxPond pond, IFishnetLocator locator, IPreloadedDataLocator preloader, AxParameterShed paramShed, int recursionCount)
        {
            AxPond otherPond;
            // The type can resolve to another pond, and that pond's field info is then used.
            AxCompoundType ct = pond.GetLinkedAxisType(AxisType, out otherPond);
            if (ct == null)
                throw new Exception("Table " + Name + " is based on an invalid type: " + AxisType);
            BaseColumns = otherPond.GetFieldInfo(ct);
            // Each name gets the type as a prefix, so field Id of type Customer becomes
            // Customer.Id.
            foreach (AxFieldInfo fi in BaseColumns)
                fi.Name = AxisType + "." + fi.Name;
        }

        public override bool TraverseAxisIDs(string oldID, string newID)
        {
            bool changed = base.TraverseAxisIDs(oldID, newID);
            changed |= AxUtil.UpdateAxisID(ref AxisType, oldID, newID, true);
            return changed;
        }
    }
}
