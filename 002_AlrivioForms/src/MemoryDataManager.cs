/*
 * Wraps an already built data set: GetData returns it as is, with no resolving or loading. Column
 * names come straight from the named table's columns. The base gets no argument set, and tables
 * are tied to the parameter shed only when a data set is given.
 */
using  System.Data;
using Alrivio.Util;
using System.Windows.Forms;

namespace Alrivio.Forms
{
    public class MemoryDataManager : DataManager
    {
        public MemoryDataManager(AxParameterShed paramShed, AxDataSet ds, NutGroup nutGroup)
            : base(paramShed, null, nutGroup)
		{
            dataSet = ds;
            if (ds != null)
            {
                this.setupDataSet();
            }
		}

        public override AxDataSet GetData()
        {
            return dataSet;
        }

        public override string[] GetColumnNames(string tableName)
        {
            // A null dataSet from the constructor also gives an empty array.
            DataTable tab = dataSet == null ? null : dataSet.Tables[tableName];
            // An unknown table name also yields an empty array rather than an exception.
            if (tab == null)
            {
                return new string[0];
            }
            string[] ret = new string[tab.Columns.Count];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = tab.Columns[i].ColumnName;
            }
            return ret;
        }
    }
}
