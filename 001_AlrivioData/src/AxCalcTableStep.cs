/*
 * Adds one calculated column to a table's results. Sweep parses Formula into a new column name and
 * an expression, and rejects a name that is already a column. It then has the shed catalog the
 * expression's parameters, checks every referenced column against the prior columns, and appends
 * the new column with the step's Primitive type. ReferencesParameter and TraverseAxisIDs work on
 * the same Formula text.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using Alrivio.Util;

namespace Alrivio.Data
{
    /// <summary>Defines a new column based on the contents of prior columns.</summary>
    [Serializable()]
    public class AxCalcTableStep : AxTableStep
    {
        public string Formula;
        public AxPrimitive Primitive;

        public AxCalcTableStep(AxTableDef owner) : base(owner) { }

        /// <summary>Validates the table step, producing new columns</summary>
        /// <param name="priorResultColumns">The final columns produced by the prior step or the base table steps.</param>
        /// <param name="linkFound">If false no linkage has been established, if true one active step found and the link is inactive.</param>
        /// <param name="paramShed">The parameter shed cataloging the value of parameters used in filter expressions.</param>
        public override void Sweep(List<AxFieldInfo> priorResultColumns, ref bool linkFound, AxParameterShed paramShed)
        {
            base.Sweep(priorResultColumns, ref linkFound, paramShed);
            ResultColumns = new List<AxFieldInfo>();
            ResultColumns.AddRange(priorResultColumns);
            if (Formula == null)
                throw new AxTableStepException(this, "Formula is blank");
            // The split yields at most two parts, so any later separator stays in the expression;
            // for example "Margin = X" trims to the name "Margin" and the expression "X".
            string[] s = Formula.Split(AxUtil.SPLITBY_EQUALS, 2);
            if (s.Length != 2)
                throw new AxTableStepException(this, "Formula is invalid, no = sign");
            String newColumn = s[0].Trim();
            String formula = s[1].Trim();
            if (newColumn.Length == 0)
                throw new AxTableStepException(this, "Formula has no name");
            if (formula.Length == 0)
                throw new AxTableStepException(this, "Formula is blank");
            // The new name must not match a prior column; only the first entry of the lookup
            // result is tested.
            List<AxFieldInfo> check = ColumnsByName(newColumn, ResultColumns);
            if (check.Count > 0 && check[0] != null)
                throw new AxTableStepException(this, "Formula name is already a column name; change the name");

            Expr e = new Expr(formula);
            Dictionary<char, List<string>> map = e.GetVariables();
            // Parameters are the variables listed under '@', and each one is passed to the shed so
            // that it catalogs every parameter the formula uses.
            if (paramShed != null && map.ContainsKey('@'))
            {
                foreach (string p in map['@'])
                    paramShed.Get(p, true);
            }
            // Column references are the variables listed under '#'. With none, the lookup is
            // empty, the null check passes and UsedColumns stays empty. Lookups use only the prior
            // columns, so the formula cannot refer to its own new column.
            string[] lookup = map.ContainsKey('#') ? map['#'].ToArray() : new string[] { };
            List<AxFieldInfo> found = ColumnsByName(lookup, priorResultColumns);
            CheckNullCols(found, "Calculated column contains an invalid column name");
            UsedColumns = new List<AxFieldInfo>();
            AddColsNoDups(UsedColumns, found, false);
            // The column's type comes from Primitive, not from the expression.
            AxFieldInfo fInfo = new AxFieldInfo(newColumn, Primitive, null);
            ResultColumns.Add(fInfo);
        }

        public override string GetDescription()
        {
            return "Calculated Column: " + Formula;
        }

        public override bool ReferencesParameter(string name)
        {
            // This splits the formula as Sweep does; a formula without a separator references no
            // parameter.
            string[] s = Formula.Split(AxUtil.SPLITBY_EQUALS, 2);
            if (s.Length != 2)
                return false;
            string formula = s[1];
            Expr e = new Expr(formula);
            Dictionary<char, List<string>> map = e.GetVariables();
            if (map.ContainsKey('@'))
            {
                foreach (string p in map['@'])
                    if (p.Equals(name))
                        return true;
            }
            return false;
        }
        public override bool TraverseAxisIDs(string oldID, string newID)
        {
            bool changed = base.TraverseAxisIDs(oldID, newID);
            changed |= AxUtil.UpdateAxisIDInExpression(ref Formula, oldID, newID);
            return changed;
        }
    }
}
