using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using Alrivio.Util;

namespace Alrivio.Data
{
    /// <summary>Each table step takes a table and build a new table, the last table in the chain produces the final output table.</summary>
    [Serializable()]
    public abstract class AxTableStep
    {
        /// <summary>
        /// Computed columns are not serialized and must be rebuilt by Sweep after loading or
        /// cloning.
        /// </summary>
        [NonSerialized]
        public List<AxFieldInfo> ResultColumns;
        [NonSerialized]
        public List<AxFieldInfo> UsedColumns;
        [NonSerialized]
        internal AxTableDef owner;

        protected AxTableStep(AxTableDef owner)
        {
            this.owner = owner;
        }

        /// <summary>Validates the table step, verifies column names, and if everything vaidates defines the columns in ResultColumns and UsedColumns.</summary>
        /// <param name="priorResultColumns">The final columns produced by the prior step or the base table steps.</param>
        /// <param name="linkFound">If false no linkage has been established, if true one active step found and the link is inactive.</param>
        /// <param name="paramShed">The parameter shed cataloging the value of parameters used in filter expressions.</param>
        public virtual void Sweep(List<AxFieldInfo> priorResultColumns, ref bool linkFound, AxParameterShed paramShed)
        {
            // The default step passes every prior column through unchanged and uses none.
            UsedColumns = null;
            ResultColumns = new List<AxFieldInfo>(priorResultColumns.Count);
            foreach (AxFieldInfo p in priorResultColumns)
                ResultColumns.Add(p);
        }

        /// <summary>Make a copy of the AxTableStep.  This is used when cloning a fishnet.</summary>
        /// <param name="newOwner">The AxTableDef owner of the table step; after cloning it will be assigned as owner of the step</param>
        /// <returns>The copy of the step</returns>
        public virtual AxTableStep Clone(AxTableDef newOwner)
        {
            // MemberwiseClone shares reference fields, so derived steps holding lists or arrays
            // copy them in their own Clone overrides.
            AxTableStep copy = (AxTableStep) this.MemberwiseClone();
            copy.owner = newOwner;
            copy.ResultColumns = null;
            copy.UsedColumns = null;
            return copy;
        }

        /// <summary>
        /// A null names string gives an empty list rather than an error.
        /// </summary>
        public static List<AxFieldInfo> ColumnsByName(string names, List<AxFieldInfo> cols)
        {
            if (names == null)
                return new List<AxFieldInfo>();
            string[] lookup = AxUtil.SplitTrimCommaDelimString(names);
            // An empty name string splits into one empty entry; it is read as no columns, not as a
            // column named by the empty string.
            if (lookup.Length == 1 && lookup[0].Length == 0) // this handles the case where all the columns were removed in an expression.
                return new List<AxFieldInfo>();
            return ColumnsByName(lookup, cols);
        }

        /// <summary>Finds a set of columns by name in a list of columns. </summary>
        /// <param name="names">The names of the columns; missing columns will be listed as null values</param>
        /// <param name="cols">The list of available columns</param>
        /// <returns>The columns found (or null values if not found) in the same order as the names provided.</returns>
        public static List<AxFieldInfo> ColumnsByName(string[] names, List<AxFieldInfo> cols)
        {
            // The result keeps the order and count of names, with null for each name not found, so
            // callers check with CheckNullCols.
            List<AxFieldInfo> list = new List<AxFieldInfo>(names.Length);
            foreach (string name in names)
                list.Add(ColumnByName(name, cols));
            return list;
        }


        public static AxFieldInfo ColumnByName(string name, List<AxFieldInfo> cols)
        {
            // Matching is exact and case-sensitive; the first column with the name wins.
            foreach (AxFieldInfo fi in cols)
                if (name.Equals(fi.Name))
                    return fi;
            return null;
        }

        protected void CheckNullCols(List<AxFieldInfo> list, string message)
        {
            if (list.Contains(null))
                throw new AxTableStepException(this, message);
        }

        /// <summary>
        /// Duplicates are detected by column object identity; with throwException false they are
        /// silently dropped.
        /// </summary>
        protected void AddColsNoDups(List<AxFieldInfo> target, List<AxFieldInfo> source, bool throwException)
        {
            foreach (AxFieldInfo fi in source)
            {
                if (!target.Contains(fi))
                    target.Add(fi);
                else if (throwException)
                {
                    throw new AxTableStepException(this, "Duplicate column name found");
                }
            }            
        }

        public virtual string GetDescription()
        {
            return "Undefined";
        }

        /// <summary>Tests whether the receiver is affected by changes to the provided parameter name.</summary>
        public virtual bool ReferencesParameter(string name)
        {
            return false;
        }
        /// <summary>Updates the receiver to replace oldID with newID. Return true iff a change was performed</summary>
        /// <param name="oldID">The AxisID prior to rename</param>
        /// <param name="newID">The new AxisID</param>
        public virtual bool TraverseAxisIDs(string oldID, string newID)
        {
            return false;
        }

    }
}
