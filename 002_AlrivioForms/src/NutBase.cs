using System;
using System.Collections;
using Alrivio.Data;
using Alrivio.Util;
using System.Xml;

namespace Alrivio.Forms
{
    [Serializable]
    public abstract class NutBase: IAxObject
    {
        //nests either a dataset, a print, or whatever with an associated variableshed

        //nut members marked Serializable are serialized into the nut
        //nut members marked NonSerializable are either not serialized, or
        //are specially serialized, like NutBase's IAxObject properties

        [NonSerialized]
        private int key;
        [NonSerialized]
        private string name;
        [NonSerialized]
        private string comment;
        [NonSerialized]
        private bool isDirty;
        [NonSerialized]
        protected NutBase owningNut; //if nested within another nut
        [NonSerialized]
        protected AxPond loadedFrom; //where this object came from
        //changes each time dirty status is flipped, prevents need to track isDirty flag in subclasses
        //useful to quickly determine whether to resave the params in subclasses
        [NonSerialized]
        private short setDirtyCount;

        //update any referenced objects of the given name if DoUpdate==true, return true if targetName is referenced at all
        public abstract bool TraverseReferences(string targetName, string newName, bool doUpdate);
        //replace any references to a axisID in this object (oldID to newID)
        public abstract bool TraverseAxisIDs(string oldID, string newID);

        #region IAxObject implementation
        /// <summary>
        /// These fields are NonSerialized, so this call restores what the serialized blob leaves
        /// out.
        /// </summary>
        internal void InitAfterLoad(AxPond source, int key, string name, string comment)
        {
            loadedFrom = source;
            this.key = key; this.name = name; this.comment = comment;
        }
        
        public int AxisKey
        {
            get { return key; }
            // The key is set only by InitAfterLoad or by Save when it creates the record.
            set { throw new Exception("Cannot set key of a NutBase"); }
        }
        //always '^form'
        public string AxisType
        {
            get { return "^form"; }
            set { throw new Exception("Cannot set AxisType of a NutBase"); }
        }
        public string Name
        {
            get { return name == null ? "" : name; }
            set 
            {
                // Null and "" count as the same name, so assigning null to an unnamed nut does not
                // mark it dirty.
                string newval = value == null ? "" : value;
                if (name == null) name = "";
                if (name.Equals(newval)) return;
                name = newval;
                SetDirty();
            }
        }

        public string Comment
        {
            get { return comment; }
            set
            {
                // While the comment is null, every assignment, even of null, marks the nut dirty.
                if (comment != null && comment.Equals(value)) return;
                comment = value;
                SetDirty();
            }
        }

        //whether or not the object has been changed since it has been saved to the database
        public bool IsDirty
        {
            get { return isDirty; }
        }

        public void SetDirty()
        {
            // A nested nut never sets its own flag. Only the outermost owner's IsDirty becomes
            // true, but every nut along the chain still bumps its count.
            if (owningNut == null)
                isDirty = true;
            else
                owningNut.SetDirty(); //propagates to outermost nest
            // The count wraps from 32767 to -32768 instead of overflowing, so compare a remembered
            // count only for inequality, not for order.
            if (setDirtyCount == Int16.MaxValue)
                setDirtyCount = Int16.MinValue;
            else
                setDirtyCount++;
        }

        //returns a loop count of the number of times dirty has been called.  Useful for remembering when to re-save
        //parameters in subclasses
        public short SetDirtyCount
        {
            get { return setDirtyCount; }
        }

        //true if the nut is the child of another nut
        public bool IsNested
        {
            get { return owningNut != null; }
        }
        #endregion

        //get the pond that the object was loaded from, or null of none (e.g. the object has not been saved)
        public AxPond GetPond()
        {
            return loadedFrom;
        }

        //the name should not be empty and cannot contain dots
        public void Save(AxPond pond)
        {
            // Full names join the axis ID and the name with a dot, so a dot inside the name is
            // refused.
            if (name == null || name.Trim().Length == 0 || name.IndexOf('.') >= 0)
                throw new Exception("Invalid name: must be non-blank and not contain '.'");
            name = name.Trim();
            // A loaded nut may be saved only back to its own pond. A nut with no pond, either new
            // or cloned, may be saved to any pond.
            if (loadedFrom != null && pond != loadedFrom)
                throw new Exception("Attempt to save to a different pond than the nut was loaded from");

            Hashtable ht;
            //look up def for the type '^form'
            AxCompoundType at = pond.GetLocalAxisType("^form");
            
            // Key 0 means the nut was never saved. Clone resets it to 0, so a clone is always
            // inserted as a new record.
            bool create = key == 0;
            if (create) 
            {
                ht = pond.CreateFish(at); //create a new key
                key = (int)ht["key"];
            }
            else 
                ht = new Hashtable(); //don't need to create a key, should already be in pond

            //insert name, comment and serial
            ht["key"] = key;
            ht["name"] = name;
            ht["comment"] = comment;
            // The key, name, comment, dirty state, owner and pond are NonSerialized. They are
            // stored only in their own columns and restored through InitAfterLoad.
            ht["serial"] = AxUtil.ObjectToBlob(this);
            ht["class"] = this.GetType().Name; //store the class name in the ^form so we don't have to deserialize just to find the class name
            
            pond.SaveFish(at, ht);

            // Binding the pond here makes later saves go to the same pond.
            loadedFrom = pond;
            //supress setting dirty here
            isDirty = false;
        }

        //returns a clone of this nut
        public virtual NutBase Clone()
        {
            // Reference members stay shared with the original, so subclasses must clone their own
            // mutable members. Name, comment and setDirtyCount are copied as they are.
            NutBase ret = (NutBase)MemberwiseClone();
            ret.key = 0; //cloned object will always be a new add
            ret.owningNut = null;
            ret.loadedFrom = null;
            ret.isDirty = false;
            return ret;
        }

        //write self out to XML
        public XmlNode ToXML(XmlDocument doc)
        {
            XmlNode retn = doc.CreateNode(XmlNodeType.Element, "Nut", null);

            AxUtil.AppendXmlNode(doc, retn, "Name", name);
            AxUtil.AppendXmlNode(doc, retn, "Comment", comment);
            //serialize the object into binary, convert binary to base-64 string
            byte[] blob = AxUtil.ObjectToBlob(this);
            string blob64 = Convert.ToBase64String(blob, Base64FormattingOptions.InsertLineBreaks);
            AxUtil.AppendXmlNode(doc, retn, "Serial", blob64);

            return retn;
        }

        //represents a nest UsedNut or a reference to a standalone nut somewhere else in a NutGroup
        [Serializable]
        public class UsedNut
        {
            /// <summary>
            /// Exactly one of these two fields is set, depending on which constructor ran.
            /// </summary>
            private NutBase nestedNut; //nut is nested
            private string referencedFullName; //this nut is a reference to another nut

            public UsedNut(NutBase p)
            {
                this.nestedNut = p;
            }

            public UsedNut(string fullname)
            {
                this.referencedFullName = fullname;
            }

            public bool IsNested
            {
                get { return nestedNut != null; }
            }

            //never use referencedFullName directly outside of this class - always go through resolve
            public string FullName
            {
                // This is null for a nested UsedNut.
                get { return referencedFullName; }
            }

            //resolves the reference and returns either a nested nut
            //or a standalone nut loaded from the group
            public NutBase Resolve(NutGroup group, NutBase owner)
            {
                if (nestedNut != null)
                {
                    // owningNut is NonSerialized and cleared by Clone. Setting it on every resolve
                    // makes the nested nut's SetDirty reach its owner again.
                    nestedNut.owningNut = owner;
                    return nestedNut;
                }
                else
                {
                    string axisID, n;
                    NutGroup.ParseQualifiedNutName(referencedFullName, out axisID, out n);
                    // GetNut throws when the name is not in the group. No type check is made here.
                    return group.GetNut(axisID, n, null);
                }
            }

            //creates and returns a copy of this object, cloning nested nut if present
            public UsedNut Clone()
            {
                UsedNut ret = (UsedNut)MemberwiseClone();
                if (nestedNut != null)
                    ret.nestedNut = nestedNut.Clone(); //deep clone
                return ret;
            }

            //if doUpdate is true, updates references to the named params to the new name
            //in this UsedNut, and returns whether or not the named param is referenced
            public bool TraverseReferences(string targetName, string newName, bool doUpdate)
            {
                bool ret = false;
                if (IsNested)
                    ret |= nestedNut.TraverseReferences(targetName, newName, doUpdate);
                else if (targetName == referencedFullName)
                {
                    if (doUpdate) referencedFullName = newName;
                    ret = true;
                }
                return ret;
            }


            //used for export: go through a named nut, replace affected axisID references
            public bool TraverseAxisIDs(string oldID, string newID)
            {
                bool ret = false;
                if (IsNested)
                    ret |= nestedNut.TraverseAxisIDs(oldID, newID);
                else
                    ret |= AxUtil.UpdateAxisID(ref referencedFullName, oldID, newID, true);
                return ret;
            }

        }
    }
}
