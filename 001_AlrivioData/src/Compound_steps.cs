using System;
using Alrivio.Util;
using Db = System.Data;
using System.Collections.Generic;

namespace Alrivio.Data
{
    #region Sort table step

    /// <summary>
    /// Sort step: SortBy is a comma-delimited list of column names, each optionally ending in ASC
    /// or DESC; SortByParameter, when set, takes precedence in the description.
    /// </summary>
    [Serializable]
    public class AxSortTableStep : AxTableStep
    {
        public AxSortTableStep(AxTableDef owner) : base(owner) { }

        public string SortBy;
        public string SortByParameter;

        /// <summary>
        /// The parameter name wins over SortBy whenever SortByParameter is non-null, even if SortBy
        /// is also set.
        /// </summary>
        public override string GetDescription()
        {
            return "Sort by " + (SortByParameter==null ? SortBy : "parameter " + SortByParameter);
        }

        /// <summary>
        /// Every named sort column must resolve against the prior step's result columns, otherwise
        /// CheckNullCols throws.
        /// </summary>
        public override void Sweep(List<AxFieldInfo> priorResultColumns, ref bool linkFound, AxParameterShed paramShed)
        {
            base.Sweep(priorResultColumns, ref linkFound, paramShed);
            // UsedColumns is rebuilt on every sweep, so repeated sweeps do not accumulate stale
            // columns.
            UsedColumns = new List<AxFieldInfo>();

            List<AxFieldInfo> list = new List<AxFieldInfo>();
            if (SortBy != null)
            {
                string[] names = AxUtil.SplitTrimCommaDelimString(SortBy);
                foreach (string name0 in names)
                {
                    string name = name0;
                    // The suffix match is case-insensitive but needs the leading space, so "Name
                    // DESC" is trimmed to "Name" while a column literally called "DESC" is left
                    // alone.
                    string aname = name.ToUpper();
                    if (aname.EndsWith(" ASC"))
                        name = name.Substring(0, name.Length - 4).Trim();
                    else if (aname.EndsWith(" DESC"))
                        name = name.Substring(0, name.Length - 5).Trim();

                    // ColumnByName can yield null for an unknown name; that null is kept here so
                    // CheckNullCols can report it.
                    list.Add(AxTableStep.ColumnByName(name, priorResultColumns));
                }
            }
            CheckNullCols(list, "A sort-by column name is invalid");
            AddColsNoDups(UsedColumns, list, false);

            // Drop happiness bomb if a sort by parameter is missing
            if (paramShed != null && SortByParameter != null)
                paramShed.Get(SortByParameter, true);
        }

        /// <summary>
        /// See if this table references a named parameter ("host variable")
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public override bool ReferencesParameter(string name)
        {
            // Equals is called on the argument, so name must not be null; a null SortByParameter
            // simply yields false.
            return name.Equals(SortByParameter);
        }

        /// <summary>
        /// Check this step source text for references to another table and update it.
        /// </summary>
        /// <param name="oldID"></param>
        /// <param name="newID"></param>
        /// <returns>true if something was updated</returns>
        public override bool TraverseAxisIDs(string oldID, string newID)
        {
            bool updated = base.TraverseAxisIDs(oldID, newID);

            // Only SortBy is rewritten; SortByParameter holds a parameter name rather than a table
            // reference.
            updated |= AxUtil.UpdateAxisID(ref SortBy, oldID, newID, false);

            return updated;
        }
    }
    #endregion

    #region Multi-table steps (join, union, link)
    /// <summary>
    /// Base class for steps that join the output of other tables
    /// </summary>
    [Serializable]
    public abstract class AxMultiTableStep : AxTableStep
    {
        /// <summary>
        /// Multi-table steps resolve OtherTable during the sweep and record it as a dependent of
        /// the owning table.
        /// </summary>
        public AxMultiTableStep(AxTableDef owner) : base(owner) { }

        public string OtherTable; // name of other table

        [NonSerialized]
        protected AxTableDef othertd; // said other table, save at sweep

        /// <summary>
        /// Checks run in this order: the table exists, it is not the owner, and it is not consumed
        /// by another table, before its sweep is finished, so a bad reference fails before any
        /// recursion.
        /// </summary>
        public override void Sweep(List<AxFieldInfo> priorResultColumns, ref bool linkFound, AxParameterShed paramShed)
        {
            base.Sweep(priorResultColumns, ref linkFound, paramShed);

            // Save other table reference (this validates table exists)
            othertd = owner.owner.TableByName(OtherTable);
            // TableByName returns null for an unknown name, and the step reports that instead of
            // failing later on othertd.
            if (othertd == null)
                throw new AxTableStepException(this, "Table not found: " + OtherTable + "; referenced by " + owner.Name);
            if (othertd == owner)
                throw new AxTableStepException(this, "Table references itself: " + OtherTable);
            // Other table can't belong to some other table's join
            if (othertd.consumedByTable != null && othertd.consumedByTable != owner)
                throw new AxTableStepException(this, "Table " + OtherTable + " is already consumed and cannot be consumed by " + owner.Name);

            // Finish off sweeping other table
            if (!othertd.swept)
                othertd.FinishSweep(ref linkFound, paramShed);

            // Update the dependents list for the owning table
            if (owner.dependentTables == null)
                owner.dependentTables = new List<AxTableDef>();
            // The same table is appended again on every sweep, since there is no duplicate check.
            owner.dependentTables.Add(othertd);
        }


        /// <summary>
        /// Check this step source text for references to another table and update it.
        /// </summary>
        /// <param name="oldID"></param>
        /// <param name="newID"></param>
        /// <returns>true if something was updated</returns>
        public override bool TraverseAxisIDs(string oldID, string newID)
        {
            bool updated = base.TraverseAxisIDs(oldID, newID);

            // OtherTable is passed true where column lists pass false, because this field names a
            // table.
            updated |= AxUtil.UpdateAxisID(ref OtherTable, oldID, newID, true);

            return updated;
        }

    }
    #endregion

    #region Link table step

    /// <summary>
    /// Link step: the master table's MyColumns are matched with the detail table's OtherColumns,
    /// and the linked table is not merged into this table's result.
    /// </summary>
    [Serializable]
    public class AxLinkTableStep : AxMultiTableStep
    {
        public AxLinkTableStep(AxTableDef owner) : base(owner) { }

        public string MyColumns;
        public string OtherColumns;

        public override void Sweep(List<AxFieldInfo> priorResultColumns, ref bool linkFound, AxParameterShed paramShed)
        {
            // This is set before the base sweep so it is already true while the linked table's
            // sweep is finished.
            linkFound = true; // Let outer tables know they can't link to us

            base.Sweep(priorResultColumns, ref linkFound, paramShed);
            UsedColumns = new List<AxFieldInfo>();

            // Master half of link must exist in master table
            List<AxFieldInfo> list = ColumnsByName(MyColumns, priorResultColumns);
            CheckNullCols(list, "A linking column name is invalid (master table)");
            AddColsNoDups(UsedColumns, list, true);

            // Detail half of link must exist in detail table (or in its last step)
            List<AxFieldInfo> FinalColumns = othertd.FinalColumns;
            // When the detail table has steps, the link columns are added to its last step's
            // UsedColumns so that step keeps them; otherwise they go into its FinalColumns.
            if (othertd.Steps.Count > 0)
            {
                AxTableStep lastStep = othertd.LastStep;
                if (lastStep.UsedColumns == null)
                    lastStep.UsedColumns = new List<AxFieldInfo>(); 
                FinalColumns = lastStep.UsedColumns;
            }

            // Names resolve against the detail table's final output even when FinalColumns now
            // points to the last step's UsedColumns.
            list = ColumnsByName(OtherColumns, othertd.FinalColumns);
            CheckNullCols(list, "A linking column name is invalid (detail table)");

            List<AxFieldInfo> links = new List<AxFieldInfo>();
            // Collecting into a separate list first drops duplicate names before they are merged
            // into the detail table's columns.
            AddColsNoDups(links, list, true);
            AddColsNoDups(FinalColumns, links, false);
        }

        public override string GetDescription()
        {
            return "Link Table with " + OtherTable;
        }


        /// <summary>
        /// Check this step source text for references to another table and update it.
        /// </summary>
        /// <param name="oldID"></param>
        /// <param name="newID"></param>
        /// <returns>true if something was updated</returns>
        public override bool TraverseAxisIDs(string oldID, string newID)
        {
            bool updated = base.TraverseAxisIDs(oldID, newID);

            updated |= AxUtil.UpdateAxisID(ref MyColumns, oldID, newID, false);
            updated |= AxUtil.UpdateAxisID(ref OtherColumns, oldID, newID, false);

            return updated;
        }


    }
    #endregion

    #region Combine (Join) table step

    /// <summary>
    /// Join step: the other table's final columns are appended to this table's result, and the
    /// other table is marked consumed so no third table can join it.
    /// </summary>
    [Serializable]
    public class AxCombineTableStep : AxMultiTableStep
    {
        public AxCombineTableStep(AxTableDef owner) : base(owner) { }

        public string MyColumns;
        public string OtherColumns;
        public bool ExcludeNonMatchingLeft;

        public override void Sweep(List<AxFieldInfo> priorResultColumns, ref bool linkFound, AxParameterShed paramShed)
        {
            base.Sweep(priorResultColumns, ref linkFound, paramShed);
            ResultColumns = new List<AxFieldInfo>();
            // The result starts from the prior columns so that columns from the other table come
            // after this table's own columns.
            ResultColumns.AddRange(priorResultColumns);

            // Other table's output also passes on for further columns (this requires the other table to be swept)
            List<AxFieldInfo> FinalColumns = othertd.FinalColumns;       
            // The other table must already be swept here, which the base Sweep guarantees, so that
            // its FinalColumns are filled.
            AddColsNoDups(ResultColumns, FinalColumns, true);

            UsedColumns = new List<AxFieldInfo>();

            List<AxFieldInfo> list = ColumnsByName(MyColumns, priorResultColumns);
            CheckNullCols(list, "A linking column name is invalid (master table)");
            AddColsNoDups(UsedColumns, list, true);

            FinalColumns = othertd.FinalColumns;       
            // The detail-side link columns go through the same last-step choice as in the link
            // step.
            if (othertd.Steps.Count > 0)
            {
                AxTableStep lastStep = othertd.LastStep;
                if (lastStep.UsedColumns == null)
                    lastStep.UsedColumns = new List<AxFieldInfo>(); 
                FinalColumns = lastStep.UsedColumns;
            }

            list = ColumnsByName(OtherColumns, othertd.FinalColumns);
            CheckNullCols(list, "A linking column name is invalid (detail table)");

            List<AxFieldInfo> links = new List<AxFieldInfo>();
            AddColsNoDups(links, list, true);
            AddColsNoDups(FinalColumns, links, false);

            // Mark the table thus consumed
            othertd.consumedByTable = owner;
        }

        public override string GetDescription()
        {
            return "Join Table with " + OtherTable;
        }


        /// <summary>
        /// Check this step source text for references to another table and update it.
        /// </summary>
        /// <param name="oldID"></param>
        /// <param name="newID"></param>
        /// <returns>true if something was updated</returns>
        public override bool TraverseAxisIDs(string oldID, string newID)
        {
            bool updated = base.TraverseAxisIDs(oldID, newID);

            updated |= AxUtil.UpdateAxisID(ref MyColumns, oldID, newID, false);
            updated |= AxUtil.UpdateAxisID(ref OtherColumns, oldID, newID, false);

            return updated;
        }

    }
    #endregion

    #region Union table step

    /// <summary>
    /// Union step: the other table's rows are appended, so that table may not contain any link
    /// steps.
    /// </summary>
    [Serializable]
    public class AxUnionTableStep : AxMultiTableStep
    {
        public AxUnionTableStep(AxTableDef owner) : base(owner) { }

        public override void Sweep(List<AxFieldInfo> priorResultColumns, ref bool linkFound, AxParameterShed paramShed)
        {
            // This starts clear rather than copying the caller's flag, so a link found while
            // sweeping the union's table can be told apart from links found elsewhere.
            bool busyLink = false;
            base.Sweep(priorResultColumns, ref linkFound, paramShed);

            // Other table must not have linked tables, so finish its sweep separately
            othertd.FinishSweep(ref busyLink, paramShed);
            // The flag is set only by links within the unioned table, so earlier links elsewhere
            // do not trigger this error.
            if (busyLink)
                throw new AxTableStepException(this, "Table in union has linked tables; unions can't have linked tables");

            // Done like join, mark other table as consumed
            othertd.consumedByTable = owner;
        }

        public override string GetDescription()
        {
            return "Union Table with " + OtherTable;
        }
    }
    #endregion
}
