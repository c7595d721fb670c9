/*
 * Defines the row filters a table can apply, all sharing a Prompt through the abstract base. The
 * fast filter tests one column against a lower and an upper bound, each a literal or a parameter.
 * The list filter tests one column against a set of values, and the complex filter takes a free
 * expression. Each Sweep checks the named columns against the prior columns, records them in
 * UsedColumns and catalogs the parameters it uses in the shed. ResultColumns stay the copy of the
 * prior columns made by the base Sweep, so a filter never changes the columns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;
using Alrivio.Util;

namespace Alrivio.Data
{
    /// <summary>Filters the values in a result table.  This is an abstract class; see derived classes. </summary>
    [Serializable()]
    public abstract class AxFilterTableStep : AxTableStep
    {
        public string Prompt;

        public AxFilterTableStep(AxTableDef owner) : base(owner) { }
    }

    [Serializable()]
    public class AxFastFilterTableStep : AxFilterTableStep
    {
        public string FilterColumn;
        /// <summary>
        /// This is the lower bound kind: '[' is described as &gt;=, '(' as &gt; and '$' with ~.
        /// Operator2 is the upper bound kind: ']' is described as &lt;= and ')' as &lt;.
        /// </summary>
        public char Operator;
        public char Operator2;
        public string Value;
        public string Value2;
        /// <summary>
        /// When set, a parameter stands for its bound in the description in place of Value (or
        /// Value2 for Parameter2), and Sweep catalogs it.
        /// </summary>
        public string Parameter;
        public string Parameter2;

        public AxFastFilterTableStep(AxTableDef owner) : base(owner) { }

        public override void Sweep(List<AxFieldInfo> priorResultColumns, ref bool linkFound, AxParameterShed paramShed)
        {
            base.Sweep(priorResultColumns, ref linkFound, paramShed);
            UsedColumns = new List<AxFieldInfo>();
            List<AxFieldInfo> found = ColumnsByName(this.FilterColumn, priorResultColumns);
            // A null or empty name, several comma-separated names, or an unknown name all fail
            // this check.
            if (found.Count != 1 || found[0] == null)
                throw new AxTableStepException(this, "Filter column name is invalid");
            UsedColumns.Add(found[0]);
            // Each bound's parameter is cataloged on its own, so one bound can be a parameter
            // while the other is a literal.
            if (paramShed != null)
            {
                if (Parameter != null)
                    paramShed.Get(Parameter, true);
                if (Parameter2 != null)
                    paramShed.Get(Parameter2, true);
            }
        }

        public override string GetDescription()
        {
            StringBuilder sb = new StringBuilder(this.FilterColumn);
            // Equality is shown when both bounds are closed and Value equals Value2. Otherwise
            // each bound is written separately; for example '[' with 10 and ')' with 20 on Age
            // gives "Fast Filter: Age >=10 <20".
            if (Operator == '$')
                sb.Append(" ~" + loDescription());
            else if (Operator == '[' && Operator2 == ']' && Value != null && Value.Equals(Value2))
                sb.Append(" =" + loDescription());
            else
            {
                // If neither bound kind is set, as after construction, nothing follows the column
                // name, e.g. "Fast Filter: Age".
                if (Operator == '[')
                    sb.Append(" >=" + loDescription());
                if (Operator == '(')
                    sb.Append(" >" + loDescription());
                if (Operator2 == ']')
                    sb.Append(" <=" + hiDescription());
                if (Operator2 == ')')
                    sb.Append(" <" + hiDescription());
            }
            return "Fast Filter: " + sb.ToString();
        }
        
        private string loDescription()
        {
            if (Parameter == null)
                return Value;
            else
                return Parameter;
        }

        private string hiDescription()
        {
            if (Parameter2 == null)
                return Value2;
            return Parameter2;
        }

        /// <summary>
        /// Builds an equality test as the closed range from val to val.
        /// </summary>
        public static AxFastFilterTableStep EqualityInstance(AxTableDef owner, string column, string val)
        {
            AxFastFilterTableStep ts = new AxFastFilterTableStep(owner);
            ts.FilterColumn = column;
            ts.Operator = '[';
            ts.Operator2 = ']';
            ts.Value = val;
            ts.Value2 = val;
            return ts;
        }

        public override bool ReferencesParameter(string name)
        {
            // A parameter left null never matches, because a string never equals null.
            return name.Equals(Parameter) || name.Equals(Parameter2);
        }

        public override bool TraverseAxisIDs(string oldID, string newID)
        {
            bool changed = base.TraverseAxisIDs(oldID, newID);
            changed |= AxUtil.UpdateAxisID(ref FilterColumn, oldID, newID, true);
            return changed;
        }

    }

    [Serializable()]
    public class AxInFilterTableStep : AxFilterTableStep
    {
        public string FilterColumn;
        public object[] Values;
        public string Parameter;
        public AxInFilterTableStep(AxTableDef owner) : base(owner) { }

        public override void Sweep(List<AxFieldInfo> priorResultColumns, ref bool linkFound, AxParameterShed paramShed)
        {
            base.Sweep(priorResultColumns, ref linkFound, paramShed);
            UsedColumns = new List<AxFieldInfo>();
            List<AxFieldInfo> found = ColumnsByName(this.FilterColumn, priorResultColumns);
            if (found.Count != 1 || found[0] == null)
                throw new AxTableStepException(this, "Filter column name is invalid");
            UsedColumns.Add(found[0]);
            // Only the optional single parameter is cataloged; the entries in Values are not
            // checked here.
            if (paramShed != null && Parameter != null)
                paramShed.Get(Parameter, true);
        }

        public override bool ReferencesParameter(string name)
        {
            return name.Equals(Parameter);
        }

        public override string GetDescription()
        {
            return "Filter List of Values: " + FilterColumn;
        }

        public override AxTableStep Clone(AxTableDef newOwner)
        {
            AxInFilterTableStep copy = (AxInFilterTableStep)base.Clone(newOwner);
            // Gives the copy its own array, since the base memberwise clone would otherwise share
            // it; the elements themselves are still shared.
            if (this.Values != null)
            {
                copy.Values = new object[Values.Length];
                Array.Copy(Values, copy.Values, this.Values.Length);
            }
            return copy;
        }

        public override bool TraverseAxisIDs(string oldID, string newID)
        {
            bool changed = base.TraverseAxisIDs(oldID, newID);
            changed |= AxUtil.UpdateAxisID(ref FilterColumn, oldID, newID, true);
            return changed;
        }
    }

    [Serializable()]
    public class AxComplexFilterTableStep : AxFilterTableStep
    {
        // This string will be broken down using the Expr class.
        public string Expression;

        public AxComplexFilterTableStep(AxTableDef owner) : base(owner) { }

        public override void Sweep(List<AxFieldInfo> priorResultColumns, ref bool linkFound, AxParameterShed paramShed)
        {
            base.Sweep(priorResultColumns, ref linkFound, paramShed);
            // With a null or empty expression, UsedColumns stays null as set by the base Sweep,
            // rather than becoming an empty list.
            if (Expression != null && Expression.Length > 0)
            {
                Expr e = new Expr(Expression);
                Dictionary<char, List<string>> map = e.GetVariables();
                if (paramShed != null && map.ContainsKey('@'))
                {
                    foreach (string p in map['@'])
                        paramShed.Get(p, true);
                }
                // An expression that names no columns still gets an empty UsedColumns list.
                if (map.ContainsKey('#'))
                {
                    string[] lookup = map['#'].ToArray();
                    List<AxFieldInfo> found = ColumnsByName(lookup, priorResultColumns);
                    CheckNullCols(found, "Complex filter contains an invalid column name");
                    UsedColumns = new List<AxFieldInfo>();
                    AddColsNoDups(UsedColumns, found, false);
                }
                else
                    UsedColumns = new List<AxFieldInfo>();
            }
        }

        public override bool ReferencesParameter(string name)
        {
            // The expression is parsed again on each call; nothing from Sweep is reused.
            Expr e = new Expr(Expression);
            Dictionary<char, List<string>> map = e.GetVariables();
            if (map.ContainsKey('@'))
            {
                foreach (string p in map['@'])
                    if (p.Equals(name))
                        return true;
            }
            return false;
        }

        public override string GetDescription()
        {
            return "Complex Filter: " + Expression;
        }

        public override bool TraverseAxisIDs(string oldID, string newID)
        {
            bool changed = base.TraverseAxisIDs(oldID, newID);
            changed |= AxUtil.UpdateAxisIDInExpression(ref Expression, oldID, newID);
            return changed;
        }
    }
}
