/*
 * Opens a local database file and serves it as a pond. The constructor opens the file through
 * AxFishFile, adds any missing system types unless read-only, and then reads the AxisID from
 * ^^dbprop. Almost every pond member passes straight through to that one open file object, so
 * schema, record and load calls all share it. Close shuts the linked ponds that were opened before
 * closing the file, and HasRight grants everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Alrivio.Util;
using Alrivio.Local3;

namespace Alrivio.Data
{
    /// <summary>
    /// A pond in a local database file, worked through the AxFishFile that holds it open.
    /// Opening a path that does not exist creates a new database with the system types.
    /// With readOnly (linked ponds) a missing file is not created, and nothing is added to it.
    /// </summary>
    public class AxLocalPond : AxPond
    {
        /// <summary>
        /// The open file that every member works through; it is closed again if the constructor
        /// fails, and in Close.
        /// </summary>
        private AxFishFile fishFile;
        private string filePath;
        /// <summary>
        /// Set before any setup step runs: it stops addSystemTypes from being called, and it makes
        /// loadDBProp keep a derived AxisID in memory instead of saving it.
        /// </summary>
        private bool readOnly;
        private bool closed;
        /// <summary>
        /// Holds the AxisID that the AxisID property returns and that CatchFish uses to qualify
        /// table names.
        /// </summary>
        private SysDBProp dbProp;

        public AxLocalPond(string path, bool readOnly)
        {
            // Made absolute, so FilePath and the file name used later for a default AxisID do not
            // depend on the working directory.
            filePath = Path.GetFullPath(path);
            this.readOnly = readOnly;
            // Checked before the file is opened, since opening a missing path creates a new
            // database, which a read-only pond must not do.
            if (readOnly && !File.Exists(filePath))
                throw new FileNotFoundException("Database file not found: " + filePath);
            fishFile = new AxFishFile(filePath);
            try
            {
                // System types are added before loadDBProp, which looks for ^^dbprop. A read-only
                // file without that type ends up with an empty AxisID.
                if (!readOnly)
                    addSystemTypes();
                loadDBProp();
            }
            catch
            {
                // The file is closed before the exception is rethrown, so a failed constructor
                // does not leave it open.
                fishFile.Close();
                throw;
            }
        }

        public AxFishFile FishFile
        {
            get { return fishFile; }
        }

        public string FilePath
        {
            get { return filePath; }
        }

        /// <summary>Write a packed copy of the database file.</summary>
        public void SaveCopyAs(string path)
        {
            fishFile.SaveCopyAs(path);
        }

        #region System types

        /// <summary>Each system type: its name, then name:type pairs; strings carry their maximum length.</summary>
        private static readonly string[][] SYSTEMTYPES = new string[][] {
            new string[] { "^^dbprop", "axisid:string:32" },
            new string[] { "^axislink", "axisid:string:32", "linktype:int32", "pathorhost:string:500", "port:string:10", "user:string:32", "password:string:100" },
            new string[] { "^displaytype", "name:string:32", "comment:string:500", "controlstring:string:2000" },
            new string[] { "^counter", "name:string:100", "expr:string:500", "value:int64" },
            new string[] { "^form", "name:string:32", "comment:string:500", "class:string:200", "serial:blob" },
            new string[] { "^user", "user:string:32", "password:string:100", "initialpassword:string:100", "rights:string:1000", "pwchangedate:datetime" },
            new string[] { "^role", "name:string:32" },
            new string[] { "^roledet", "role:string:32", "typename:string:100", "canview:bool", "canedit:bool", "canadd:bool", "candelete:bool" },
        };

        /// <summary>Add the system types the file does not have yet.</summary>
        private void addSystemTypes()
        {
            // Types the file already has are skipped, so opening an existing file again adds only
            // the ones that are missing.
            foreach (string[] def in SYSTEMTYPES)
            {
                if (fishFile.GetAxisType(def[0]) != null)
                    continue;
                AxProposedCompoundType pt = new AxProposedCompoundType();
                pt.Name = def[0];
                pt.Comment = "";
                for (int i = 1; i < def.Length; i++)
                {
                    // For example, "axisid:string:32" splits into the name axisid, the type string
                    // and the maximum length 32. A blob gets int.MaxValue as its length, and any
                    // other type uses the short AxProperty form.
                    string[] f = def[i].Split(':');
                    if (f[1] == "string")
                        pt.Properties.Add(new AxProperty(f[0], f[1], f[0], "", 0, int.Parse(f[2]), false));
                    else if (f[1] == "blob")
                        pt.Properties.Add(new AxProperty(f[0], f[1], f[0], "", 0, int.MaxValue, false));
                    else
                        pt.Properties.Add(new AxProperty(f[0], f[1], f[0], ""));
                }
                // Each type is added on its own, so a failure part-way through leaves the types
                // added before it in the file.
                fishFile.AddType(pt);
            }
        }

        /// <summary>Read the AxisID from ^^dbprop; a new file gets one made from its file name.</summary>
        private void loadDBProp()
        {
            // Without a ^^dbprop type there is no record to read, so the AxisID stays empty.
            AxCompoundType t = fishFile.GetAxisType("^^dbprop");
            if (t == null)
            {
                dbProp = new SysDBProp();
                dbProp.AxisID = "";
                return;
            }
            // the table is named with the AxisID, which is not known yet: read it under ""
            dbProp = new SysDBProp();
            dbProp.AxisID = "";
            List<SysDBProp> props = new List<SysDBProp>();
            ((AxDataTable)CatchFish("^^dbprop", 1, null).Tables[0]).ToObjects(".^^dbprop", typeof(SysDBProp), props);
            // The first ^^dbprop record, if any, supplies the AxisID.
            if (props.Count > 0)
            {
                dbProp = props[0];
                return;
            }
            // With no record yet, the AxisID is made from the file name through FixName, capped at
            // AXISID_MAXLEN. If the result is not a valid AxisID, "AXIS" is used instead.
            string id = AxUtil.FixName(Path.GetFileNameWithoutExtension(filePath), true, false, AxUtil.AXISID_MAXLEN);
            if (!AxUtil.IsValidAxisID(id))
                id = "AXIS";
            // A writable pond goes through the AxisID setter, which also saves the value into
            // ^^dbprop; a read-only pond keeps it only in memory.
            if (!readOnly)
                AxisID = id;
            else
                dbProp.AxisID = id;
        }

        #endregion

        #region AxPond

        public override string AxisID
        {
            get { return dbProp.AxisID; }
            set
            {
                // The new value is saved into ^^dbprop straight away, so a change of AxisID is
                // written to the file at once.
                dbProp.AxisID = value;
                dbProp.Save(this, fishFile.GetAxisType("^^dbprop"));
            }
        }

        public override bool Closed
        {
            get { return closed; }
        }

        public override void Close()
        {
            // only links that were opened
            if (linkedPonds != null)
                linkedPonds.CloseAll();
            // Linked ponds are closed first and the file second. Closed becomes true only if
            // fishFile.Close returns without throwing.
            fishFile.Close();
            closed = true;
        }

        public override short TypesVersion
        {
            get { return fishFile.TypesVersion; }
        }

        public override string[] GetLocalTypeNames(bool includeSystemTypes)
        {
            return fishFile.GetTypeNames(includeSystemTypes);
        }

        public override AxCompoundType GetLocalAxisType(string name)
        {
            return fishFile.GetAxisType(name);
        }

        public override List<AxFieldInfo> GetFieldInfo(AxCompoundType t)
        {
            return fishFile.GetFieldInfo(t);
        }

        public override AxCompoundType AddType(AxProposedCompoundType t)
        {
            return fishFile.AddType(t);
        }

        public override AxTypeChangeInfo AnalyzeChangeType(AxCompoundType oldt, AxProposedCompoundType newt)
        {
            return fishFile.AnalyzeChangeType(oldt, newt);
        }

        public override AxCompoundType ChangeType(AxCompoundType oldt, AxProposedCompoundType newt, AxTypeChangeInfo defaultValues, IProgressVisualizer progress)
        {
            // The type is fetched again by its new name after the change, because type objects
            // obtained before a change are no longer valid.
            fishFile.ChangeType(oldt, newt, defaultValues, progress);
            return fishFile.GetAxisType(newt.Name);
        }

        public override void ChangePropertyNames(AxCompoundType t, List<string> oldnames, List<string> newnames)
        {
            fishFile.ChangePropertyNames(t, oldnames, newnames);
        }

        public override void DeleteType(AxCompoundType t)
        {
            fishFile.DeleteType(t);
        }

        public override void RenameType(AxCompoundType t, string newName, string newComment, Dictionary<string, string> newTypeData)
        {
            fishFile.RenameType(t, newName, newComment, newTypeData);
        }

        public override Hashtable CreateFish(AxCompoundType t)
        {
            return fishFile.CreateFish(t, null);
        }

        public override Hashtable LoadFish(AxCompoundType t, int key)
        {
            return fishFile.LoadFish(t, key);
        }

        public override bool SaveFish(AxCompoundType t, Hashtable fish)
        {
            // True is returned whenever the file save returns, so a refused save can only show up
            // as an exception from the file object.
            fishFile.SaveFish(t, fish);
            return true;
        }

        public override void DeleteFish(AxCompoundType t, int key)
        {
            fishFile.DeleteFish(t, key);
        }

        public override void WarnBulkSave(AxCompoundType t, int count)
        {
            fishFile.WarnBulkSave(t, count);
        }

        public override AxDataTable SimpleLoad(AxFishnet net, AxParameterShed paramShed, IProgressVisualizer progress)
        {
            // The same Loader that CatchFish uses runs against this pond directly; unlike a served
            // pond, nothing is fetched in chunks.
            return new Loader(this, net, progress).SimpleLoad(paramShed);
        }

        /// <summary>A file has no log-in, so every right is granted.</summary>
        public override bool HasRight(string typeName, RightKind kind)
        {
            return true;
        }

        #endregion
    }
}
