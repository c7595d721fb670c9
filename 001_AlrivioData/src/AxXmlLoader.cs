/*
 * Reads an XML document whose single root element is axisbase1 and sorts its children into lists
 * of record, record-type, nut and display-type nodes. Records are collected depth-first, including
 * records nested inside records, and each distinct RecordType value is noted once. SaveFish, or
 * the older SaveFish_OLD, then turns the records of one type into Hashtables via nodeToValue and
 * saves them through the target pond. After each save the new key is written back into the record
 * node's key element, which nodeToValue reads when a nested record refers to its enclosing record,
 * so enclosing records must be saved first.
 */
using System;
using System.Xml;
using Alrivio.Util;
using Alrivio.Local3;
using Db = System.Data;
using System.Runtime.Remoting;
using System.Collections;
using System.Collections.Generic;

namespace Alrivio.Data {
    #region XML Loader

    /// <summary>
    /// Parse XML in axisbase1 composite back-up format
    /// </summary>
    public class AxXmlLoader
    {
        /// <summary>
        /// Kept so the save methods can create missing key elements in this same document.
        /// </summary>
        XmlDocument doc;

        /// <summary>
        /// These lists are filled once, by the constructor, in document order; only FishNodes also
        /// holds nested records, the others hold top-level children only.
        /// </summary>
        public List<XmlNode> TypeNodes = new List<XmlNode>();
        public List<XmlNode> FishNodes = new List<XmlNode>();
        public List<XmlNode> NutNodes = new List<XmlNode>();
        public List<XmlNode> DTypeNodes = new List<XmlNode>();

        /// <summary>
        /// Each RecordType value appears once here, in the order first seen; the Hashtable in the
        /// constructor is only used to test membership.
        /// </summary>
        public List<string> UniqueTypeNames = new List<string>();

        public AxXmlLoader(XmlDocument adoc)
        {
            doc = adoc;
            // XmlDocument.ChildNodes counts an XML declaration or a top-level comment too, so a
            // document with one beside the root also fails this check.
            if (doc.ChildNodes.Count != 1)
                throw new Exception("AxXmlLoader: document is empty");
            if (!doc.FirstChild.Name.Equals("axisbase1"))
                throw new Exception("AxXmlLoader: wrong format - outermost node must be axisbase1");
            Hashtable typenameH = new Hashtable(); // hash names to check for uniqueness
            FishNodes.Capacity = doc.FirstChild.ChildNodes.Count;
            // Children whose names match none of the four kinds are ignored.
            foreach (XmlNode xn in doc.FirstChild.ChildNodes) {
                if (IsRecordNode(xn)) {
                    addFishAndNestedFish(xn, typenameH);
                } else if (IsRecordTypeNode(xn)) {
                    TypeNodes.Add(xn);
                } else if (IsNutNode(xn)) {
                    NutNodes.Add(xn);
                } else if (IsDTypeNode(xn)) {
                    DTypeNodes.Add(xn);
                }
            }
        }

        /// <summary>
        /// All four name tests ignore case, so "record" and "RECORD" match as well.
        /// </summary>
        public static bool IsRecordNode(XmlNode n)
        {
            return string.Compare(n.Name, "Record", true) == 0;
        }
        public static bool IsRecordTypeNode(XmlNode n)
        {
            return string.Compare(n.Name, "RecordType", true) == 0;
        }
        public static bool IsDTypeNode(XmlNode n)
        {
            return string.Compare(n.Name, "DisplayType", true) == 0;
        }
        public static bool IsNutNode(XmlNode n)
        {
            return string.Compare(n.Name, "Nut", true) == 0;
        }

        // Depth-first search for fish record nodes, storing references in member FishNodes, 
        // uniquing type names in UniqueTypeNames
        private void addFishAndNestedFish(XmlNode parent, Hashtable typenameH)
        {
            FishNodes.Add(parent);
            // A record without a RecordType attribute makes Attributes return null, and reading
            // Value then throws a NullReferenceException.
            string typename = parent.Attributes["RecordType"].Value;
            if (!typenameH.ContainsKey(typename))
            {
                UniqueTypeNames.Add(typename);
                typenameH[typename] = null;
            }
            // The parent is added before recursing, so in FishNodes every record comes before the
            // records nested inside it.
            foreach (XmlNode xn in parent.ChildNodes) {
                if (IsRecordNode(xn)){
                    addFishAndNestedFish(xn, typenameH);
                }
            }
        }

        /// <summary>
        /// Scans all of FishNodes with an exact, case-sensitive comparison against the RecordType
        /// attribute.
        /// </summary>
        public int CountFishByType(string typeName)
        {
            int result = 0;
            foreach (XmlNode xn in FishNodes)
            {
                string curtype;
                curtype = xn.Attributes["RecordType"].Value;
                if (curtype == typeName)
                    result++;
            }
            return result;
        }

        public int Count { get { return FishNodes.Count; } }
        /// <summary>
        /// Saves one record at a time: with typeNameXML null every type is saved under its own
        /// name, otherwise only that type, optionally under typeNameFinal. A failed record is
        /// deleted and the user is asked whether to continue.
        /// </summary>
        public int SaveFish_OLD(System.Windows.Forms.Form callingForm, AxPond pond0, string typeNameXML, string typeNameFinal, 
            IProgressVisualizer progressVisualizer)
        {
            if (typeNameXML == null)
            {
                // No target type specified, bulk mode, tell target respective pond about all record types
                foreach (string typename in UniqueTypeNames)
                {
                    AxPond tpond;
                    AxCompoundType  t = pond0.GetLinkedAxisType(typename, out tpond);
                    if (t != null)
                        tpond.WarnBulkSave(t, CountFishByType(typename));
                }
            }
            else
            {
                AxPond tpond;
                AxCompoundType t = pond0.GetLinkedAxisType(typeNameFinal, out tpond);
                if (t != null)
                    tpond.WarnBulkSave(t, CountFishByType(typeNameXML));
            }
            int result = 0;
            int num = FishNodes.Count;
            int count = -1;
            foreach (XmlNode xn in FishNodes)
            {
                count++;
                // count starts at -1, so the first node reports 0 and progress shows at nodes 0,
                // 50, 100 and so on; with 200 nodes the 51st reports 50/200 = 0.25. Skipped nodes
                // count too.
                if (progressVisualizer != null && count % 50 == 0)
                    progressVisualizer.ShowProgress((double)count / num, count.ToString(), null);
                int keyVal = 0;
                AxPond tpond = null;
                AxCompoundType tparent = null;
                try
                {
                    string curtype;
                    curtype = xn.Attributes["RecordType"].Value;
                    if (typeNameXML != null)
                    {
                        // point at new type
                        if (curtype != typeNameXML)
                            continue;
                        // This saves the XML type under another name; for example, records typed
                        // "A" in the file are saved as type "B".
                        if (typeNameFinal != null)
                            curtype = typeNameFinal;
                    }
                    // find parent type, to get its field info
                    tparent = pond0.GetLinkedAxisType(curtype, out tpond);
                    if (tparent == null)
                        continue;
                    List<AxFieldInfo>fields = tpond.GetFieldInfo(tparent);
                    Hashtable fish = tpond.CreateFish(tparent);
                    // make new key if not there, we need it
                    XmlNode keyN = xn["key"];
                    if (keyN == null)
                    {
                        keyN = doc.CreateElement("key");
                        xn.AppendChild(keyN);
                    }
                    // CreateFish has already assigned the key, so it goes into the XML node before
                    // the fields are read, and nested records using ReferenceParent can find it.
                    keyVal = (int)fish["key"];
                    keyN.InnerText = keyVal.ToString();
                    foreach (AxFieldInfo field in fields)
                    {
                        // The key comes from CreateFish and ^ver is not copied, so XML values for
                        // these two fields are ignored.
                        if (field.Name.Equals("key") || field.Name.Equals("^ver"))
                            continue;
                        object value = nodeToValue(tpond, tparent, field, xn[field.Name]);
                        if (value != null)
                            fish[field.Name] = value;
                    }
                    tpond.SaveFish(tparent, fish);
                    result++;
                }
                catch (System.Exception e)
                {
                    // keyVal is nonzero only once CreateFish has produced a key, so a failure
                    // before that point deletes nothing.
                    if (keyVal != 0 && tpond != null)
                    {
                        try
                        {
                            // we had trouble, so delete record. We can get stuff saved already, and hey, 
                            // let client side code delete it, it might know more.
                            tpond.DeleteFish(tparent, keyVal);
                        }
                        catch {}
                    }
                    // Answering anything but Yes stops the import and returns the number saved so
                    // far.
                    if (System.Windows.Forms.MessageBox.Show(callingForm, e.Message + " - Continue?", "Import", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes)
                        return result;
                }
            }
            return result;
        }
        /// <summary>
        /// Imports only records whose RecordType equals typeNameXML into target type typeNameFinal,
        /// and returns the number saved. It returns 0 when the target type is not found, and adds
        /// one message to errors for each failed record.
        /// </summary>
        public int SaveFish(AxPond pond0, string typeNameXML, string typeNameFinal,  List<string> errors)
        {
            AxPond tpond;
            AxCompoundType t = pond0.GetLinkedAxisType(typeNameFinal, out tpond);
            if (t == null)
                return 0;
            tpond.WarnBulkSave(t, CountFishByType(typeNameXML));
            List<AxFieldInfo> fields = tpond.GetFieldInfo(t);
            int importcount = 0;

            // collect bunches of 50 fish
            int count = 0;
            List<Hashtable> fishL = new List<Hashtable>( 51 );
            List<XmlNode> fishN = new List<XmlNode>( 51 );
            foreach (XmlNode xn in FishNodes)
            {
                if (xn.Attributes["RecordType"].Value != typeNameXML)
                    continue;
                count++;
                // Create new fish and copy fields in
                Hashtable fish = new Hashtable();
                foreach (AxFieldInfo field in fields)
                {
                    if (field.Name.Equals("key") || field.Name.Equals("^ver"))
                        continue;
                    object value = nodeToValue(tpond, t, field, xn[field.Name]);
                    if (value != null)
                        fish[field.Name] = value;
                }
                fishL.Add(fish);
                fishN.Add(xn);
                // fishL and fishN grow together, so index i in saveChunk pairs each Hashtable with
                // the XML node it came from.
                if (count >= 50)
                {
                    saveChunk(tpond, t, fishL, errors, fishN, ref importcount);
                    count = 0;
                    fishL.Clear();
                    fishN.Clear();
                }
            }
            // Don't forget to save what we have now
            if (fishL.Count > 0)
            {
                saveChunk(tpond, t, fishL, errors, fishN, ref importcount);
            }
            return importcount;
        }

        /// <summary>
        /// Reads the key back out of the same Hashtable objects passed to SaveFishMulti and matches
        /// errs to them by index, so both must keep the input order.
        /// </summary>
        private void saveChunk(AxPond tpond, AxCompoundType t, List<Hashtable> fishL, List<string> errors, List<XmlNode> fishN, ref int importcount)
        {
            string[] errs = tpond.SaveFishMulti(t, fishL.ToArray());
            for (int i = 0; i < fishL.Count; i++)
            {
                Hashtable fish = fishL[i];
                // A record counts as failed if its errs entry is non-null or its Hashtable has no
                // key; that entry is what goes into errors.
                if (errs[i] != null || fish == null || !fish.Contains("key"))
                {
                    errors.Add(errs[i]);
                    continue;
                }
                int keyVal = (int)fish["key"];
                XmlNode xn = fishN[i];
                XmlNode keyN = xn["key"];
                if (keyN == null)
                {
                    keyN = doc.CreateElement("key");
                    xn.AppendChild(keyN);
                }
                keyN.InnerText = keyVal.ToString();
                importcount++;
            }
        }

        /// <summary>
        /// Returns null when the record has no element for the field, and the callers then leave
        /// that field unset.
        /// </summary>
        private object nodeToValue(AxPond pond, AxCompoundType t, AxFieldInfo field, XmlNode n)
        {
            if (n == null)
                return null;
            string txt = n.InnerText;
            // Special handling for foreign key fields - we want to see pointers to the parent node
            // if we use the ReferenceParent attribute. Resolve that to what the parent gets saved
            // as, which is its key.
            if (field.Property.IsReference)
            {
                // See if we need to nest into parent (new mode)
                XmlAttribute attr = n.Attributes["ReferenceParent"];
                // With ReferenceParent="true" (any case), the field element's grandparent is the
                // enclosing record, and its key element supplies the value. That key exists only
                // if the enclosing record was saved earlier.
                if (attr != null && string.Compare(attr.Value, "true", true) == 0)
                {
                    txt = n.ParentNode.ParentNode["key"].InnerText;
                }
                else
                {
                    // With ReferenceField, the field's text is matched against that field of the
                    // referenced type, and the key of the first matching row is used.
                    attr = n.Attributes["ReferenceField"];
                    if (attr != null)
                    {
                        // foreign key field pointing to parent field, use the attribute to look up the key value
                        string typeName = pond.AxisID + "." + field.Property.TypeName;
                        string refField = typeName + "." + attr.Value;
                        string refValue = n.InnerText;
                        FishnetBuilder fb = new FishnetBuilder(typeName, 1, null);
                        fb.FilterEquals(0, refField, refValue, null);
                        fb.Narrow(0, typeName + ".key");
                        AxDataSet ds = pond.CatchFish(fb.Fishnet);
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            txt = ds.Tables[0].Rows[0][0].ToString();
                        }
                        else
                        {
                            // Not found? Oh well, make it null, better than default parent, which was last node value
                            txt = "";
                        }
                    }
                }
            }
            return AxUtil.Convert(txt, field.ExtPrimitive);
        }


    }
    #endregion
}
