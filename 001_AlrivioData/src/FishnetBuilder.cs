using System;
using System.Collections.Generic;

namespace Alrivio.Data
{
    /// <summary>
    /// This is a helper class to help construct a Fishnet.
    /// </summary>
    public class FishnetBuilder
    {
        /// <summary>
        /// Table 0 is the base table made by the constructor; later tables get the next index in
        /// AllTables.
        /// </summary>
        protected AxFishnet net;
        protected AxTableDef tab0;

        /// <summary>Create a builder, using the specified typename as the base-table.
        /// This automatically creates a top-level table, which you can do
        /// more actions on (sort, filter, join, etc.)</summary>
        public FishnetBuilder(string typename, int maxrows, string sortby)
        {
            net = new AxFishnet();
            AddTypedTable(typename, maxrows);
            if (sortby != null)
            {
                Sort(0, sortby);
            }
        }

        /// <summary>Create a builder, using the specified typename as the base-table.
        /// This automatically creates a top-level table, which you can do
        /// more actions on (sort, filter, join, etc.)</summary>
        public FishnetBuilder(string typename)
            : this(typename, int.MaxValue, null)
        {
        }

        /// <summary>Create a single-row Fishnet search, where the specified property has a value equal to val.
        /// If the property is a primary key, you are guaranteed to not match more than one row.
        /// If the property holds a unique value in the pond, you will have a good idea.
        /// The FishnetBuilder.Narrow() can then be used to limit the values you retrieve.</summary>
        public static FishnetBuilder CreateSingleRow(string typename, string uqFilerCol, string val)
        {
            FishnetBuilder b = new FishnetBuilder(typename, 1, null);
            // Only the first matching row is kept, because maxrows is 1.
            b.FilterEquals(0, typename + "." + uqFilerCol, val, null);
            return b;
        }

        /// <summary>Create a single-row Fishnet search, where the specified property has a value equal to val.
        /// If the property is a primary key, you are guaranteed to not match more than one row.
        /// If the property holds a unique value in the pond, you will have a good idea.
        /// This also setup a narrow to see only the column you are interested in.</summary>
        public static FishnetBuilder CreateSingleValue(string typename, string uqFilerCol, string val, string uqNarrowCol)
        {
            FishnetBuilder b = CreateSingleRow(typename, uqFilerCol, val);
            b.Narrow(0, typename + "." + uqNarrowCol);
            return b;
        }

        /// <summary>Get the Fishnet defined.</summary>
        public AxFishnet Fishnet
        {
            get { return net; }
        }

        /// <summary>Add a table to the Fishnet to be built.</summary>
        /// <returns>The table number created.</returns>
        public int AddTable(AxTableDef tab)
        {
            // A table may be added only to the net that owns it, or be unowned, so one definition
            // never sits in two nets.
            if (tab.owner != null && tab.owner != net)
            {
                throw new Exception("AxTableDef is not owned by this AxFishnet");
            }
            tab.owner = net;
            net.AllTables.Add(tab);
            // The returned number is the index used by the step methods for tabNo.
            return net.AllTables.Count - 1;
        }

        /// <summary>Add a base table for the specified classtype.</summary>
        /// <returns>The table number created.</returns>
        public int AddTypedTable(string typename, int maxrows)
        {
            AxTypedTableDef tab = new AxTypedTableDef(net, typename);
            tab.MaxBaseRows = maxrows;
            return AddTable(tab);
        }

        private void checkTabNo(int tabNo)
        {
            if (tabNo < 0 || tabNo >= net.AllTables.Count)
            {
                throw new Exception("invalid table number");
            }
        }

        /// <summary>Add a customized table step to the Fishnet to be built.</summary>
        public void AddStep(int tabNo, AxTableStep step)
        {
            this.checkTabNo(tabNo);
            // Same ownership rule as AddTable, one level down: a step belongs to exactly one
            // table.
            if (step.owner != null && step.owner != net.AllTables[tabNo])
            {
                throw new Exception("AxTableStep is not owned by this AxTableDef");
            }
            step.owner = net.AllTables[tabNo];
            net.AllTables[tabNo].Steps.Add(step);
        }

        /// <summary>Join the other table based on a left equi-join, joining without
        /// repetition. In case many matches, get only a single match.</summary>
        public void Link(int parentTabNo, string parentColName, int childTabNo, string childColName)
        {
            this.checkTabNo(parentTabNo);
            this.checkTabNo(childTabNo);
            AxLinkTableStep step = new AxLinkTableStep(null);
            // Joins refer to the child table by name, not by index, so table names must be unique
            // within the net.
            step.OtherTable = net.AllTables[childTabNo].Name;
            step.MyColumns = parentColName;
            step.OtherColumns = childColName;
            this.AddStep(parentTabNo, step);
        }

        /// <summary>Join the other table based on a left equi-join, joining with
        /// repetition. In case many matches, get all matches on
        /// respective rows in expanded columns.</summary>
        public void Combine(int parentTabNo, string parentColName, int childTabNo, string childColName)
        {
            this.checkTabNo(parentTabNo);
            this.checkTabNo(childTabNo);
            AxCombineTableStep step = new AxCombineTableStep(null);
            step.OtherTable = net.AllTables[childTabNo].Name;
            step.MyColumns = parentColName;
            step.OtherColumns = childColName;
            this.AddStep(parentTabNo, step);
        }

        /// <summary>Add sort step to the Fishnet to be built.
        /// In case you give more than one column the sorting is hierarchical.</summary>
        public void Sort(int tabNo, string sortCols)
        {
            this.checkTabNo(tabNo);
            AxSortTableStep step = new AxSortTableStep(null);
            step.SortBy = sortCols;
            this.AddStep(tabNo, step);
        }

        /// <summary>Add equality filter step to the Fishnet to be built. 
        /// Only rows that have the specified column value are included in the result.
        /// You can specify parameters to give the search criteria dynamic consistency.
        /// You can specify either the value, or the parameter, not both.</summary>
        public void FilterEquals(int tabNo, string filterCol, string val, string paramName)
        {
            this.checkTabNo(tabNo);
            AxFastFilterTableStep step = new AxFastFilterTableStep(null);
            step.FilterColumn = filterCol;
            // '[' and ']' make a closed range with the same value at both ends, which is equality.
            step.Operator = '[';
            step.Operator2 = ']';
            step.Value = step.Value2 = val;
            step.Parameter = step.Parameter2 = paramName;
            this.AddStep(tabNo, step);
        }

        /// <summary>Add less-than filter step to the Fishnet to be built. 
        /// Only rows that are less than the specified column value are included in the result.
        /// You can specify a parameter to give the search criterium dynamic consistency.
        /// You can specify either the value, or the parameter, not both.
        /// You can specify if the condition is strict or lax.</summary>
        public void FilterLessThan(int tabNo, string filterCol, bool orEquals, string val, string paramName)
        {
            this.checkTabNo(tabNo);
            AxFastFilterTableStep step = new AxFastFilterTableStep(null);
            step.FilterColumn = filterCol;
            // '-' marks an open end of the range; only the upper bound is used here.
            step.Operator = '-';
            // ']' includes the bound and ')' excludes it.
            step.Operator2 = orEquals ? ']' : ')';
            step.Value2 = val;
            step.Parameter2 = paramName;
            this.AddStep(tabNo, step);
        }

        /// <summary>Add greater-than filter step to the Fishnet to be built. 
        /// Only rows that are greater than the specified column value are included in the result.
        /// You can specify a parameter to give the search criterium dynamic consistency.
        /// You can specify either the value, or the parameter, not both.
        /// You can specify if the condition is strict or lax.</summary>
        public void FilterGreaterThan(int tabNo, string filterCol, bool orEquals, string val, string paramName)
        {
            this.checkTabNo(tabNo);
            AxFastFilterTableStep step = new AxFastFilterTableStep(null);
            step.FilterColumn = filterCol;
            // '[' includes the lower bound and '(' excludes it; the upper end is left open.
            step.Operator = orEquals ? '[' : '(';
            step.Operator2 = '-';
            step.Value = val;
            step.Parameter = paramName;
            this.AddStep(tabNo, step);
        }

        /// <summary>Add lower- and/or upper-bounded range filter step to the Fishnet to be built. 
        /// Only rows that are greater than the former value and/or less than the latter value are 
        /// included in the result.
        /// You can specify a parameter to give the search criterium dynamic consistency.
        /// You can specify either a value, or a parameter, not both.
        /// You can specify if the conditions is strict or lax.</summary>
        public void FilterRange(int tabNo, string filterCol, bool lowerBounded, bool upperBounded, string lowVal, string lowParamName, string highVal, string highParamName)
        {
            this.checkTabNo(tabNo);
            AxFastFilterTableStep step = new AxFastFilterTableStep(null);
            step.FilterColumn = filterCol;
            // The flags choose inclusive or exclusive bounds, not whether a bound exists; pass
            // null value and parameter for an open end.
            step.Operator = lowerBounded ? '[' : '(';
            step.Operator2 = upperBounded ? ']' : ')';
            step.Value = lowVal;
            step.Value2 = highVal;
            step.Parameter = lowParamName;
            step.Parameter2 = highParamName;
            this.AddStep(tabNo, step);
        }

        /// <summary>Add string prefix filter step to the Fishnet to be built. 
        /// Only rows that have the a column that starts with the given string are 
        /// included in the result.
        /// You can specify a parameter to give the search criterium dynamic consistency.
        /// You can specify either a value, or a prameter, not both.</summary>
        public void FilterLike(int tabNo, string filterCol, string val, string paramName)
        {
            this.checkTabNo(tabNo);
            AxFastFilterTableStep step = new AxFastFilterTableStep(null);
            step.FilterColumn = filterCol;
            // '$' on both ends marks a prefix match rather than a range.
            step.Operator2 = step.Operator = '$';
            step.Value = step.Value2 = val;
            step.Parameter = step.Parameter2 = paramName;
            this.AddStep(tabNo, step);
        }

        /// <summary>Add programmable filter step to the Fishnet to be built. The expression you
        /// provide is an Axis expression which can use any situational calculated 
        /// values, parameters, and of course also column values of the otherwise
        /// assembled table.</summary>
        public void FilterComplex(int tabNo, string expr)
        {
            this.checkTabNo(tabNo);
            AxComplexFilterTableStep step = new AxComplexFilterTableStep(null);
            step.Expression = expr;
            this.AddStep(tabNo, step);
        }

        /// <summary>Narrow the Table-step to only include the following columns. This can also be
        /// used to change the order of the columns, and to create new columns, based
        /// on expressions with build-time constant values, build-time available Table
        /// values, and of course Table column values.</summary>
        public void Narrow(int tabNo, List<string> columns)
        {
            this.checkTabNo(tabNo);
            AxNarrowTableStep step = new AxNarrowTableStep(null);
            // The list is copied, so later changes to the caller's list do not change the step.
            step.Columns = new List<string>(columns);
            this.AddStep(tabNo, step);
        }

        /// <summary>Narrow the Table-step to only include the following columns. This can also be
        /// used to change the order of the columns, and to create new columns, based
        /// on expressions with build-time constant values, build-time available Table
        /// values, and of course Table column values.</summary>
        public void Narrow(int tabNo, string[] columns)
        {
            this.checkTabNo(tabNo);
            AxNarrowTableStep step = new AxNarrowTableStep(null);
            step.Columns = new List<string>(columns);
            this.AddStep(tabNo, step);
        }

        /// <summary>Narrow the Table-step to only include the following column. 
        /// See also the other Narrow variants, which have effect on multiple columns.</summary>
        public void Narrow(int tabNo, string column)
        {
            this.checkTabNo(tabNo);
            AxNarrowTableStep step = new AxNarrowTableStep(null);
            // Assumes the step's constructor creates an empty Columns list to add to.
            step.Columns.Add(column);
            this.AddStep(tabNo, step);
        }
    }
}
