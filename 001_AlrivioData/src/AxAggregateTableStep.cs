using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using Alrivio.Util;

namespace Alrivio.Data
{
    /// <summary>Aggregates data to provide summary information </summary>
    [Serializable()]
    public class AxAggregateTableStep : AxTableStep
    {
        /// <summary>
        /// The const is implicitly static, so it is never part of the serialized state either way.
        /// </summary>
        [NonSerializedAttribute()]
        public const string SUMSUFFIX = "_sum";

        [Serializable()]
        public class OutputDef
        {
            public string ColumnName;
            public string OutputColumnName;
            public AggregateKind Aggregation;

            public OutputDef Clone()
            {
                return (OutputDef)this.MemberwiseClone();
            }
        }
        public string GroupBy;
        /// <summary>If true then take all rows in each group, i.e. generate the AggregatedRows table, which can be used for further analysis. </summary>
        public bool RetainDetails;
        public int NValues = 1;
        public List<OutputDef> Outputs = new List<OutputDef>();
        [NonSerializedAttribute()]
        public string AggTableName;

        public AxAggregateTableStep(AxTableDef owner) : base(owner) { }

        public void AddOutput(string inColName, AggregateKind aggKind, string outColName)
        {
            OutputDef od = new OutputDef();
            od.Aggregation = aggKind;
            od.ColumnName = inColName;
            od.OutputColumnName = outColName;
            Outputs.Add(od);
        }

        /// <summary>Make a copy of the AxTableStep.  This is used when cloning a fishnet.</summary>
        /// <param name="newOwner">The AxTableDef owner of the table step; after cloning it will be assigned as owner of the step</param>
        /// <returns>The copy of the step</returns>
        public override AxTableStep Clone(AxTableDef newOwner)
        {
            AxAggregateTableStep copy = (AxAggregateTableStep)base.Clone(newOwner);
            copy.Outputs = new List<OutputDef>();
            foreach (OutputDef od in Outputs)
                copy.Outputs.Add(od.Clone());
            return copy;
        }

        public override void Sweep(List<AxFieldInfo> priorResultColumns, ref bool linkFound, AxParameterShed paramShed)
        {
            base.Sweep(priorResultColumns, ref linkFound, paramShed);
            // Each sweep makes a hidden summary table in the owning fishnet named owner name +
            // "_sum" + counter, e.g. Sales_sum1 for the table's first summary step; the counter
            // restarts with each sweep, so a new sweep names it the same.
            AxTypedTableDef t = new AxTypedTableDef(owner.owner);
            // Unnamed tables are generated with numbers; also unnamed tables are not persistent meaning they do not appear in the fishnet table list.
            t.Name = owner.Name + SUMSUFFIX + (++owner.autoTableNumber);
            AggTableName = t.Name;
            t.Persistent = false;
            // An existing table with that generated name is kept in the fishnet, while t is still
            // filled and used for links below.
            if (owner.owner.TableByName(t.Name) == null)
                owner.owner.AllTables.Add(t);
            UsedColumns = new List<AxFieldInfo>();
            List<AxFieldInfo> found = ColumnsByName(this.GroupBy, priorResultColumns);
            CheckNullCols(found, "Group by columns are invalid");
            // The summary table holds the group-by columns, then one Decimal column per output,
            // regardless of the input column type.
            AddColsNoDups(t.BaseColumns, found, false);
            AddColsNoDups(UsedColumns, found, false);
            foreach (OutputDef od in Outputs)
            {
                // A count takes no input column; every other output names one that must exist.
                if (od.Aggregation != AggregateKind.Count)
                {
                    found = ColumnsByName(new string[] { od.ColumnName }, priorResultColumns);
                    CheckNullCols(found, "Summary column is invalid: " + od.ColumnName);
                    AddColsNoDups(UsedColumns, found, false);
                }
                AxFieldInfo fi = new AxFieldInfo(od.OutputColumnName, AxPrimitive.DECIMAL, null);
                t.BaseColumns.Add(fi);
            }
            // The summary table records this step's table as a dependency so it is rebuilt from
            // it.
            if (t.dependentTables == null)
                t.dependentTables = new List<AxTableDef>();
            t.dependentTables.Add(owner);
            // Without RetainDetails the summary replaces the detail table, which is marked
            // consumed by it.
            if (!RetainDetails)
                owner.consumedByTable = t;
        }

        public override string GetDescription()
        {
            return "Summary: " + GroupBy;
        }

        public override bool TraverseAxisIDs(string oldID, string newID)
        {
            bool changed = base.TraverseAxisIDs(oldID, newID);
            // GroupBy is a comma list, so it is updated with the last flag false, unlike the
            // single column names below.
            changed |= AxUtil.UpdateAxisID(ref GroupBy, oldID, newID, false);
            foreach (OutputDef od in Outputs)
            {
                changed |= AxUtil.UpdateAxisID(ref od.ColumnName, oldID, newID, true);
            }
            return changed;
        }
    }
}
