using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Alrivio.Util;

namespace Alrivio.Data
{
    /// <summary>
    /// A database ("pond"), whether a local file (AxLocalPond) or one reached through a server.
    /// The storage-specific members are abstract; queries, links, display types, cached
    /// references, counters and the multi-record calls are built on them here.
    /// 
    /// Table names are qualified by the pond's AxisID ("AXISID.type") and column names by the
    /// table name ("AXISID.type.field").
    /// </summary>
    public abstract class AxPond
    {
        protected LinkedPondCollection linkedPonds;
        private bool linksLoaded;
        private DisplayTypeCollection displayTypes;
        private Dictionary<string, AxTypeRef> cachedReferences = new Dictionary<string, AxTypeRef>();

        #region Identity and lifetime

        public abstract string AxisID { get; set; }
        public abstract bool Closed { get; }
        public abstract void Close();
        /// <summary>Changes on every change of the types.</summary>
        public abstract short TypesVersion { get; }

        #endregion

        #region Types

        public abstract string[] GetLocalTypeNames(bool includeSystemTypes);

        public string[] GetLocalTypeNames()
        {
            return GetLocalTypeNames(false);
        }

        /// <summary>Return null if not found.</summary>
        public abstract AxCompoundType GetLocalAxisType(string name);
        public abstract List<AxFieldInfo> GetFieldInfo(AxCompoundType t);
        public abstract AxCompoundType AddType(AxProposedCompoundType t);
        public abstract AxTypeChangeInfo AnalyzeChangeType(AxCompoundType oldt, AxProposedCompoundType newt);
        /// <summary>Returns the changed type; types obtained before are no longer valid.</summary>
        public abstract AxCompoundType ChangeType(AxCompoundType oldt, AxProposedCompoundType newt, AxTypeChangeInfo defaultValues, IProgressVisualizer progress);
        public abstract void ChangePropertyNames(AxCompoundType t, List<string> oldnames, List<string> newnames);
        public abstract void DeleteType(AxCompoundType t);
        public abstract void RenameType(AxCompoundType t, string newName, string newComment, Dictionary<string, string> newTypeData);

        /// <summary>Qualified names (AXISID.type) of the user types of this pond and of every
        /// linked pond that is open.</summary>
        public string[] GetAllTypeNames()
        {
            List<string> names = new List<string>();
            foreach (string n in GetLocalTypeNames(false))
                names.Add(AxisID + "." + n);
            if (LinkedPonds != null)
            {
                foreach (string id in LinkedPonds.GetLinkedAxisIDs(false, false))
                {
                    AxPond pond = LinkedPonds.GetLinkedPond(id);
                    if (pond == null || pond == this)
                        continue;
                    foreach (string n in pond.GetLocalTypeNames(false))
                        names.Add(id + "." + n);
                }
            }
            return names.ToArray();
        }

        /// <summary>Find a type by its qualified name "AXISID.type", in this pond or a linked
        /// one; pond receives the pond that holds it. Return null if not found.</summary>
        public AxCompoundType GetLinkedAxisType(string qualifiedName, out AxPond pond)
        {
            pond = null;
            if (qualifiedName == null)
                return null;
            string[] parts = qualifiedName.Split(AxUtil.SPLITBY_DOT, 2);
            if (parts.Length < 2)
                return null;
            return GetLinkedAxisType(parts[0], parts[1], out pond);
        }

        public AxCompoundType GetLinkedAxisType(string axisID, string typeName, out AxPond pond)
        {
            pond = GetLinkedPond(axisID);
            if (pond == null)
                return null;
            return pond.GetLocalAxisType(typeName);
        }

        #endregion

        #region Records

        /// <summary>Create a record (written at once) and return its fields, key and ^ver included.</summary>
        public abstract Hashtable CreateFish(AxCompoundType t);
        public abstract Hashtable LoadFish(AxCompoundType t, int key);
        /// <summary>Save the record whose key is in fish; a ^ver that is out of date is refused.
        /// The new ^ver is left in fish.</summary>
        public abstract bool SaveFish(AxCompoundType t, Hashtable fish);
        public abstract void DeleteFish(AxCompoundType t, int key);
        public abstract void WarnBulkSave(AxCompoundType t, int count);

        /// <summary>Save several records; one without a key is created. The key and ^ver are
        /// written back into each one. Returns a message per record, null when it was saved.</summary>
        public virtual string[] SaveFishMulti(AxCompoundType t, Hashtable[] fishes)
        {
            string[] messages = new string[fishes.Length];
            for (int i = 0; i < fishes.Length; i++)
            {
                Hashtable fish = fishes[i];
                if (fish == null)
                    continue;
                bool created = false;
                try
                {
                    if (!fish.ContainsKey("key"))
                    {
                        Hashtable newFish = CreateFish(t);
                        fish["key"] = newFish["key"];
                        fish["^ver"] = newFish["^ver"];
                        created = true;
                    }
                    SaveFish(t, fish);
                }
                catch (Exception e)
                {
                    messages[i] = e.Message;
                    // a record created for a save that failed is taken out again
                    if (created)
                    {
                        try { DeleteFish(t, (int)fish["key"]); } catch { }
                        fish.Remove("key");
                    }
                }
            }
            return messages;
        }

        /// <summary>Delete several records; returns the keys of those that could not be deleted.</summary>
        public virtual string[] DeleteFishMulti(AxCompoundType t, int[] keys)
        {
            List<string> undeleted = new List<string>();
            foreach (int key in keys)
            {
                try
                {
                    DeleteFish(t, key);
                }
                catch
                {
                    undeleted.Add(key.ToString());
                }
            }
            return undeleted.ToArray();
        }

        /// <summary>Write the changes of a data set loaded by CatchFish back to the records of
        /// every keyed type in each table: added rows are created, changed rows saved (checking
        /// ^ver) and deleted rows deleted. Saved rows are accepted; a row that can't be saved (a
        /// ^ver out of date, no right) keeps its changes and gets the reason as its RowError.</summary>
        public void SaveFish(AxDataSet ds, IProgressVisualizer progress)
        {
            int total = 0;
            foreach (DataTable tab in ds.Tables)
                total += tab.Rows.Count;
            int done = 0;
            foreach (AxDataTable tab in ds.Tables)
            {
                List<string> typeNames = tab.GetKeyedTypeNames();
                // a copy, because accepting a deleted row takes it out of the table
                DataRow[] rows = new DataRow[tab.Rows.Count];
                tab.Rows.CopyTo(rows, 0);
                foreach (DataRow row in rows)
                {
                    if (progress != null && done++ % 50 == 0)
                        progress.ShowProgress((double)done / total, "Saving", null);
                    if (row.RowState != DataRowState.Added && row.RowState != DataRowState.Modified && row.RowState != DataRowState.Deleted)
                        continue;
                    try
                    {
                    foreach (string typeName in typeNames)
                    {
                        AxPond pond;
                        AxCompoundType t = GetLinkedAxisType(typeName, out pond);
                        if (t == null)
                            throw new Exception("Can't save: type not found: " + typeName);
                        string prefix = typeName + ".";
                        if (row.RowState == DataRowState.Deleted)
                        {
                            int oldKey = (int)row[prefix + "key", DataRowVersion.Original];
                            if (oldKey != 0)
                                pond.DeleteFish(t, oldKey);
                            continue;
                        }
                        int key = (int)row[prefix + "key"];
                        // a changed row without a record of this type (e.g. an unmatched join) leaves it alone
                        if (key == 0 && row.RowState == DataRowState.Modified)
                            continue;
                        Hashtable fish = new Hashtable();
                        foreach (DataColumn col in tab.Columns)
                        {
                            if (col.ColumnName.StartsWith(prefix))
                                fish[col.ColumnName.Substring(prefix.Length)] = row[col];
                        }
                        if (row.RowState == DataRowState.Added)
                        {
                            Hashtable newFish = pond.CreateFish(t);
                            fish["key"] = newFish["key"];
                            fish["^ver"] = newFish["^ver"];
                        }
                        try
                        {
                            pond.SaveFish(t, fish);
                        }
                        catch
                        {
                            // a record created for a save that failed is taken out again
                            if (row.RowState == DataRowState.Added)
                                pond.DeleteFish(t, (int)fish["key"]);
                            throw;
                        }
                        row[prefix + "key"] = fish["key"];
                        if (tab.Columns.Contains(prefix + "^ver"))
                            row[prefix + "^ver"] = fish["^ver"];
                    }
                    row.ClearErrors();
                    row.AcceptChanges();
                    }
                    catch (Exception e)
                    {
                        // the row keeps its changes and the reason, for the caller to show
                        row.RowError = e.Message;
                    }
                }
            }
        }

        #endregion

        #region Querying

        /// <summary>Load a fishnet with its own parameters.</summary>
        public AxDataSet CatchFish(AxFishnet net)
        {
            return CatchFish(net, net.Params, null, null, null, null);
        }

        /// <summary>Load up to maxRows records of a type of this pond into table AXISID.typeName.</summary>
        public AxDataSet CatchFish(string typeName, int maxRows, IProgressVisualizer progress)
        {
            return new Loader(this, null, progress).LoadAll(typeName, maxRows);
        }

        public AxDataSet CatchFish(AxFishnet net, AxParameterShed paramShed, IFishnetLocator locator, IPreloadedDataLocator preloader, string[] inactivePrompts, IProgressVisualizer progress)
        {
            return new Loader(this, net, progress).Load(paramShed, locator, preloader, inactivePrompts);
        }

        /// <summary>Load a fishnet of exactly one typed table of this pond with single-table steps.</summary>
        public abstract AxDataTable SimpleLoad(AxFishnet net, AxParameterShed paramShed, IProgressVisualizer progress);

        #endregion

        #region Links, display types, references, counters, rights

        /// <summary>The linked ponds (from ^axislink), opened on first use; null if the pond has
        /// no ^axislink type.</summary>
        public LinkedPondCollection LinkedPonds
        {
            get
            {
                if (!linksLoaded)
                {
                    linksLoaded = true;
                    if (GetLocalAxisType("^axislink") != null)
                    {
                        AxDataTable tab = (AxDataTable)CatchFish("^axislink", int.MaxValue, null).Tables[0];
                        List<SysAxisLink> links = new List<SysAxisLink>();
                        tab.ToObjects(AxisID + ".^axislink", typeof(SysAxisLink), links);
                        linkedPonds = new LinkedPondCollection(this, links);
                    }
                }
                return linkedPonds;
            }
        }

        /// <summary>This pond for its own AxisID, else the linked pond with that ID, else null.</summary>
        public AxPond GetLinkedPond(string axisID)
        {
            if (axisID == AxisID)
                return this;
            if (LinkedPonds == null)
                return null;
            return LinkedPonds.GetLinkedPond(axisID);
        }

        public DisplayTypeCollection DisplayTypes
        {
            get
            {
                if (displayTypes == null)
                    displayTypes = new DisplayTypeCollection(this);
                return displayTypes;
            }
        }

        /// <summary>One shared AxTypeRef per type, made afresh when the type has changed.</summary>
        public AxTypeRef GetCachedReferences(AxCompoundType t)
        {
            AxTypeRef tref;
            if (!cachedReferences.TryGetValue(t.Name, out tref) || tref.CompoundType != t)
            {
                tref = new AxTypeRef(this, t, null, null);
                cachedReferences[t.Name] = tref;
            }
            return tref;
        }

        /// <summary>The value of the named counter (^counter), incremented and saved first if
        /// increment is set; expr receives its formatting formula. A counter used for the first
        /// time starts at 0.</summary>
        public virtual long GetCounter(string name, bool increment, out string expr)
        {
            string tname = AxisID + ".^counter";
            FishnetBuilder fb = new FishnetBuilder(tname, 1, null);
            fb.FilterEquals(0, tname + ".name", name, null);
            List<SysCounter> counters = new List<SysCounter>();
            ((AxDataTable)CatchFish(fb.Fishnet).Tables[0]).ToObjects(tname, typeof(SysCounter), counters);
            SysCounter counter = counters.Count > 0 ? counters[0] : new SysCounter();
            counter.Name = name;
            if (increment)
            {
                counter.Value++;
                counter.Save(this, GetLocalAxisType("^counter"));
            }
            expr = counter.Expr;
            return counter.Value;
        }

        public abstract bool HasRight(string typeName, RightKind kind);

        #endregion
    }
}
