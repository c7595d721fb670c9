using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;
using Alrivio.Util;

namespace Alrivio.Data
{
    /// <summary>Narrows the columns in a result table.</summary>
    [Serializable()]
    public class AxNarrowTableStep : AxTableStep
    {
        public List<string> Columns = new List<string>();

        public AxNarrowTableStep(AxTableDef owner) : base(owner) { }

        /// <summary>Make a copy of the AxTableStep.  This is used when cloning a fishnet.</summary>
        /// <param name="newOwner">The AxTableDef owner of the table step; after cloning it will be assigned as owner of the step</param>
        /// <returns>The copy of the step</returns>
        public override AxTableStep Clone(AxTableDef newOwner)
        {
            AxNarrowTableStep copy = (AxNarrowTableStep)base.Clone(newOwner);
            copy.Columns = new List<string>();
            foreach (string s in Columns)
                copy.Columns.Add(s);
            return copy;
        }

        public override void Sweep(List<AxFieldInfo> priorResultColumns, ref bool linkFound, AxParameterShed paramShed)
        {
            base.Sweep(priorResultColumns, ref linkFound, paramShed);
            // Lookup is against priorResultColumns, the same list base.Sweep copied into
            // ResultColumns.
            string[] lookup = Columns.ToArray();
            List<AxFieldInfo> found = ColumnsByName(lookup, priorResultColumns);
            // An empty Columns list is rejected before names are checked; a narrowing must keep at
            // least one column.
            if (found.Count == 0)
                throw new AxTableStepException(this, "Narrowing contains no columns");
            CheckNullCols(found, "Narrowing contains an invalid column name");
            // ResultColumns is rebuilt in the listed order, replacing the copy made by base.Sweep;
            // naming a column twice throws.
            ResultColumns = new List<AxFieldInfo>();
            AddColsNoDups(ResultColumns, found, true);
        }

        public override string GetDescription()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string cName in Columns)
                sb.Append(", " + cName);
            // Removes the leading ", " from the first entry; with no columns the text is just the
            // prefix.
            if (sb.Length > 2)
                sb.Remove(0, 2);
            sb.Insert(0, "Choose Columns: ");
            return sb.ToString();
        }

        public override bool TraverseAxisIDs(string oldID, string newID)
        {
            bool changed = base.TraverseAxisIDs(oldID, newID);
            changed |= AxUtil.UpdateAxisID(Columns, oldID, newID, true);
            return changed;
        }

    }
}
