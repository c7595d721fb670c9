/*
 * Defines a generated table with a single column. By default the column is an INT32 named runner,
 * over a range given by start and end expressions from 1 to 100 in steps of 1. StartSweep only
 * declares that column, and getReferencesToParam reports the table when either range expression
 * uses the parameter.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using Alrivio.Util;

namespace Alrivio.Data
{
    /// <summary>Generates a sequence of values and stores them in a new table or materializes a new table. </summary>
    [Serializable()]
    public class AxSequenceTableDef : AxTableDef
    {
        public AxPrimitive Primitive = AxPrimitive.INT32;
        public string RangeStartExpr = "1";
        public string RangeEndExpr = "100";
        public int StepValue = 1;
        public string ColumnName = "runner";

        public AxSequenceTableDef(AxFishnet owner) : base(owner) { }

        public override void StartSweep(AxPond pond, IFishnetLocator locator, IPreloadedDataLocator preloader, AxParameterShed paramShed, int recursionCount)
        {
            // Only the column is declared here; no values are produced.
            BaseColumns = new List<AxFieldInfo>();
            AxFieldInfo fi = new AxFieldInfo(ColumnName, Primitive, null);
            BaseColumns.Add(fi);
        }

        internal override void getReferencesToParam(string name, IFishnetLocator locator, ref List<AxTableDef> referencingTables, ref List<AxTableStep> referencingSteps)
        {
            base.getReferencesToParam(name, locator, ref referencingTables, ref referencingSteps);
            // check expression.
            Expr ex = new Expr(RangeStartExpr);
            // Parameters are the variables listed under '@'.
            Dictionary<char, List<string>> list = ex.GetVariables();
            if (list.ContainsKey('@'))
            {
                foreach (string s in list['@'])
                {
                    if (s.Equals(name))
                    {
                        referencingTables.Add(this);
                        break;
                    }
                }
            }
            // The end expression is checked separately, so a parameter used in both the start and
            // the end adds this table twice.
            ex = new Expr(RangeEndExpr);
            list = ex.GetVariables();
            if (list.ContainsKey('@'))
            {
                foreach (string s in list['@'])
                {
                    if (s.Equals(name))
                    {
                        referencingTables.Add(this);
                        break;
                    }
                }
            }
        }
    }
}
