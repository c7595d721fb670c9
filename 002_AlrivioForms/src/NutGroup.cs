/*
 * Keeps an in-memory list of the nuts stored as ^form records in a main pond and its linked ponds.
 * Each nut's serialized object is loaded only when it is first asked for. The constructor queries
 * each pond for key, name, comment and class and builds one NutGroupItem per row. GetNut then
 * deserializes the nut and caches it on that item. Edits and deletions made elsewhere are reported
 * through NotifyChangedNut and NotifyDeletedNut, which keep the list in step and raise NutAdded,
 * NutChanged or NutDeleted. Nuts are addressed by a qualified name of the form axisID.name.
 */
using System;
using System.Collections.Generic;
using Alrivio.Data;
using Alrivio.Util;
using System.Collections;
using System.Data;

namespace Alrivio.Forms
{
    /// <summary>
    /// In-memory representation of a nut placeholder
    /// </summary>
    public class NutGroupItem : System.IComparable
    {
        /// <summary>
        /// Filled by NutGroup's loadGroup or NotifyChangedNut; _class holds the nut's type name and
        /// is what GetAllByClass filters on.
        /// </summary>
        internal string axisID, name, comment, _class;
        internal int key;
        /// <summary>
        /// Stays null until GetNut loads the nut or NotifyChangedNut adds it; several NutGroup
        /// methods find an item by comparing this reference.
        /// </summary>
        internal NutBase nut;

        public string FullName
        {
            // For example, axisID "A" and name "Labels" give "A.Labels", the form
            // ParseQualifiedNutName splits back apart.
            get { return this.axisID + "." + this.name; }
        }
        public string Name
        {
            get { return this.name; }
        }
        public string Comment
        {
            get { return this.comment; }
        }
        public string Class
        {
            get { return this._class; }
        }
        public int Key
        {
            get { return this.key; }
        }
        public string AxisID
        {
            get { return axisID; }
        }

        #region IComparable Members

        public int CompareTo(object obj)
        {
            // Items are ordered by plain string comparison of FullName, so the axis ID decides the
            // order before the name does.
            if (!(obj is NutGroupItem)) return 1; //not a NutGroupItem, always after
            return this.FullName.CompareTo(((NutGroupItem)obj).FullName);
        }

        #endregion
    }

    /// <summary>
    /// Represents a group of Nuts associated with an AxPond and its linked ponds.
    /// </summary>
    public class NutGroup : IFishnetLocator
    {
        protected AxPond mainPond;
        /// <summary>
        /// Kept in load and add order; GetAll and GetAllByClass sort copies rather than the list
        /// itself.
        /// </summary>
        protected List<NutGroupItem> items;

        #region events
        public event NutGroupItemEventHandler
NutChanged,
NutAdded,
NutDeleted;
        #endregion

        public NutGroup(AxPond startpond)
        {
            mainPond = startpond;
            items = new List<NutGroupItem>();
            
            //catch from main and all linked ponds
            loadGroup(startpond.AxisID);

            // With no linked ponds, only the main pond's nuts are loaded.
            if (startpond.LinkedPonds != null)
                foreach (string axisid in startpond.LinkedPonds.GetLinkedAxisIDs(false, false))
                    loadGroup(axisid);
        }

        #region properties

        /// <summary>
        /// The main pond for this group, as specified in the constructor 
        /// </summary>
        public AxPond MainPond
        {
            get { return mainPond; }
        }

        #endregion

        //An object in the group was deleted, is no longer present, notify group
        public void NotifyDeletedNut(NutBase nut)
        {
            // The match is by object reference, so a nut that this group never loaded or added
            // leaves the list unchanged and raises no event.
            NutGroupItem itt = null;
            foreach (NutGroupItem tempi in items)
                if (tempi.nut == nut)
                {
                    itt = tempi;
                    break;
                }
            if (itt == null) return;
            NotifyDeletedNut(itt);
        }

        //An object in the group was deleted, is no longer present, notify group
        public void NotifyDeletedNut(NutGroupItem it)
        {
            items.Remove(it);
            if (NutDeleted != null) NutDeleted(this, it); //event
        }

        //An object in the group was edited, notify to update name, etc.
        public void NotifyChangedNut(NutBase nut, string axisID)
        {
            //find in list
            NutGroupItem itt = null;
            foreach (NutGroupItem tempi in items)
                if (tempi.nut == nut)
                {
                    itt = tempi;
                    break;
                }

            // A nut not yet in the list is treated as new. Its key, class and axis ID are fixed
            // here from the nut as it is at this call. Later calls refresh only name and comment.
            bool isAdd = false;
            if (itt == null)
            {
                isAdd = true;
                itt = new NutGroupItem();
                itt.key = nut.AxisKey;
                itt._class = nut.GetType().Name;
                itt.axisID = axisID;
                itt.nut = nut;
                items.Add(itt);
            }
            itt.name = nut.Name;
            itt.comment = nut.Comment;

            if (isAdd)
            {
                if (NutAdded != null) NutAdded(this, itt); //event
            }
            else if (NutChanged != null) NutChanged(this, itt); //event
        }

        public string[] GetAllFishnetNames()
        {
            return GetAllByClass(NutType.Fishnet);
        }

        public string[] GetAllByClass(NutType nt)
        {
            // The lookup runs even for NutType.Any, but then the class test is skipped and every
            // item is returned.
            string cn = FormsUtils.NUTCLASSNAMES[(int)nt];
            List<string> names = new List<string>();
            foreach (NutGroupItem it in items)
                if (nt == NutType.Any || it._class.Equals(cn)) names.Add(it.FullName);
            names.Sort();
            return names.ToArray();
        }

        protected void loadGroup(string axisID)
        {
            // Column names carry the axis and type prefix; axisID "A" gives "A.^form.key".
            string axformprefix = axisID + ".";
            string colprefix = axformprefix + "^form.";
            AxFishnet fn = new AxFishnet();
            AxTypedTableDef tbl = new AxTypedTableDef(fn, axformprefix + "^form");
            fn.AllTables.Add(tbl);
            AxNarrowTableStep s = new AxNarrowTableStep(tbl);
            s.Columns.Add(colprefix + "key");
            s.Columns.Add(colprefix + "name");
            s.Columns.Add(colprefix + "comment");
            s.Columns.Add(colprefix + "class");
            tbl.Steps.Add(s);
            // The query goes through the main pond even for linked axis IDs, with this group
            // passed as the fishnet locator.
            AxDataSet axds = mainPond.CatchFish(fn, null, this, null, null, null);

            foreach (DataRow dr in axds.Tables[0].Rows)
            {
                NutGroupItem it = new NutGroupItem();
                it.key = (int)dr[colprefix + "key"];
                it.name = (string)dr[colprefix + "name"];
                it.comment = (string)dr[colprefix + "comment"];
                it._class = (string)dr[colprefix + "class"];
                it.axisID = axisID;
                items.Add(it);
            }
        }

        /// <summary>
        /// Linear search on the exact name and axis ID; a miss throws rather than returning null.
        /// </summary>
        public NutGroupItem GetItem(string axisID, string name)
        {
            foreach (NutGroupItem it in items)
                if (it.name.Equals(name) && it.axisID.Equals(axisID))
                    return it;
            throw new Exception("Object not found: " + name);
        }


        public NutBase GetNut(string axisID, string name, Type checkType)
        {
            return GetNut(GetItem(axisID, name), checkType);
        }

        public NutBase GetNut(NutGroupItem it, Type checkType)
        {
            // The first call deserializes and caches the nut, and later calls return that same
            // instance.
            if (it.nut == null)
                it.nut = loadNut(it);
            // The type test is exact, so a subclass of checkType is rejected.
            if (checkType != null && it.nut.GetType() != checkType)
                throw new Exception("Object is not of the expected type");
            return it.nut;
        }

        protected NutBase loadNut(NutGroupItem it)
        {
            AxPond pond;
            // pond receives the pond that defines the type for that axis ID. The nut remembers it
            // via InitAfterLoad, and NutBase.Save refuses any other pond.
            AxCompoundType at = mainPond.GetLinkedAxisType(it.axisID, "^form", out pond);
            if (at == null)
                throw new Exception("Can't find ^form type");

            Hashtable formIn = pond.LoadFish(at, it.key);
            byte[] blob = (byte[])formIn["serial"];
            object o = AxUtil.BlobToObject(blob);
            if (o == null || !(o is NutBase))
                throw new Exception("Deserialized to wrong type");
            NutBase rep = (NutBase)o;
            // Key, name and comment are NonSerialized in NutBase, so they are restored from the
            // catalogue item rather than from the blob.
            rep.InitAfterLoad(pond, it.key, it.name, it.comment);
            return rep;
        }

        //refresh a passed nut (applies to standalone nuts only)
        //updates version in memory with what is in pond
        public NutBase Refresh(NutBase nut)
        {
            NutGroupItem itt = null;
            foreach (NutGroupItem tempi in items)
                if (tempi.nut == nut)
                {
                    itt = tempi;
                    break;
                }

            if(itt == null)
                throw new Exception("Object not found for refresh: " + nut.Name);
            // The cached instance is replaced, so callers must use the returned nut; references to
            // the old one keep the old content.
            itt.nut = loadNut(itt);
            return itt.nut;
        }

        #region IFishnetLocator Members

        public AxFishnet LocateFishnet(string fullFishnetName)
        {
            //fullFishnetName form: {axisID}.{form name}
            string axisID, itemname;
            NutGroup.ParseQualifiedNutName(fullFishnetName, out axisID, out itemname);

            // GetNut already rejects anything that is not exactly a FishnetNut, so this cast
            // cannot fail on a loaded nut.
            FishnetNut fn = (FishnetNut)GetNut(axisID, itemname, typeof(FishnetNut));
            return fn.Content;
        }

        #endregion

        public static void ParseQualifiedNutName(string fullName, out string axisID, out string name)
        {
            // At most two parts are taken, so everything after the first separator stays in the
            // name; a name with no separator throws.
            string[] spl = fullName.Split(AxUtil.SPLITBY_DOT, 2);
            if (spl.Length != 2)
                throw new Exception("Invalid object name");
            axisID = spl[0];
            name = spl[1];
        }

        //returns group as sorted array
        public NutGroupItem[] GetAll()
        {
            NutGroupItem[] ret = new NutGroupItem[items.Count];
            items.CopyTo(ret);
            Array.Sort(ret);
            return ret;
        }

        //checks for duplicate name (except for nut if passed)
        public bool DuplicateNameExists(string axisID, string name, NutBase excluding)
        {
            // Exclusion compares references, so items whose nut was never loaded are still checked
            // against the name.
            foreach (NutGroupItem it in items)
                if (excluding == null || it.nut != excluding)
                    if (it.axisID.Equals(axisID) && it.name.Equals(name)) return true;
            return false;
        }

        public string ResolvePrompt(string col)
        {
            // col is expected as axisID, type and field; too few parts, an unknown type or an
            // unmatched field fall back to the bracketed column name.
            string[] comp = col.Split(AxUtil.SPLITBY_DOT, 3);
            AxPond localmostPond;
            AxCompoundType csrtype;
            if (comp.Length == 3)
            {
                csrtype = MainPond.GetLinkedAxisType(comp[0], comp[1], out localmostPond);
                if (csrtype != null)
                {
                    List<AxFieldInfo> fieldList = localmostPond.GetFieldInfo(csrtype);
                    foreach (AxFieldInfo qq in fieldList)
                    {
                        if (qq.Name == comp[2])
                            return qq.Property.Prompt;
                    }
                }
            }
            return "[" + col + "]";
        }

        //go through all nuts, get a list of nuts that reference the named nut
        public List<NutBase> GetReferringNuts(string target)
        {
            List<NutBase> ret = new List<NutBase>();
            foreach (NutGroupItem it in items)
            {
                // Every item's nut is loaded and cached here, and nuts that fail to load are
                // silently left out of the result.
                try
                {
                    NutBase nut = GetNut(it, null);
                    if (nut != null && nut.TraverseReferences(target, null, false))
                        ret.Add(nut);
                }
                catch { }
            }
            return ret;
        }
    }
}
