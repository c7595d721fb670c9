using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Data;
using Alrivio.Util;

namespace Alrivio.Data
{
    /// <summary>Defines a table whose fields are from a preloaded data set; this can include all columns of the data set table, which becomes the indicated table from this fishnet, as well as optionally any other tables in that data set.</summary>
    [Serializable()]
    public class AxPreloadedTableDef : AxTableDef
    {
        /// <summary>The name of the external table.</summary>
        public string PreloadedDataName;

        public AxPreloadedTableDef(AxFishnet owner) : base(owner) { }

        public override void StartSweep(AxPond pond, IFishnetLocator locator, IPreloadedDataLocator preloader, AxParameterShed paramShed, int recursionCount)
        {
            // Without a preloader this definition cannot resolve its data set, so sweeping fails
            // at once.
            if (preloader == null)
                throw new Exception("IPreloadedDataLocator is required for fishnets that contatain an AxPreloadedTableDef");
            AxDataSet d = preloader.LocateDataSet(PreloadedDataName, false);
            bool found = false;
            // The data set table whose name matches this table supplies BaseColumns; every other
            // table in the set is registered on the owner as a non-persistent preloaded table.
            foreach (AxDataTable t in d.Tables)
            {
                List<AxFieldInfo> fields;
                if (t.TableName == Name)
                {
                    BaseColumns = new List<AxFieldInfo>();
                    fields = BaseColumns;
                    found = true;
                }
                else
                {
                    AxPreloadedTableDef ptd = new AxPreloadedTableDef(owner);
                    ptd.Name = t.TableName;
                    ptd.Persistent = false;
                    // A table already present under that name is kept, and the new definition is
                    // only filled with columns, not added.
                    if (owner.TableByName(ptd.Name) == null)
                        owner.AllTables.Add(ptd);
                    fields = ptd.BaseColumns;
                }
                foreach (DataColumn dc in t.Columns)
                {
                    AxFieldInfo fi = new AxFieldInfo(dc.ColumnName, AxUtil.TypeToPrimitive(dc.DataType), null);
                    fields.Add(fi);
                }
            }
            // If no table in the data set carries this table's name, the definition is invalid
            // even though sibling tables were registered.
            if (!found)
                throw new Exception("External data table name does not match data subset table name");
        }

        public override bool TraverseAxisIDs(string oldID, string newID)
        {
            bool changed = base.TraverseAxisIDs(oldID, newID);
            changed |= AxUtil.UpdateAxisID(ref PreloadedDataName, oldID, newID, true);
            return changed;
        }
    }
}
