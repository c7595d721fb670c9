/*
 * Loads the data set for an outsource nut on demand. GetData asks the user to resolve prompted
 * values on every call, allowing a short-circuit, and loads through OutsourceLoader only once
 * until ReResolve or Unload clears the loaded flag. Column names are read from the outsource table
 * definitions, so they are available without loading.
 */
using Alrivio.Data;
using Alrivio.Util;
using System.Windows.Forms;
using System.IO;

namespace Alrivio.Forms
{
    /// <summary>
    /// part of a DataManager that keeps track of an outsource.
    /// </summary>
    public class OutsourceDataManager : DataManager
    {
        private OutsourceNut outsource;
        protected bool loaded = false;


        public OutsourceDataManager(AxParameterShed paramShed, AxArgumentSet paramArgs, NutGroup nutGroup, OutsourceNut outsource)
            : base(paramShed, paramArgs, nutGroup)
        {
            this.outsource = outsource;
        }

        private void load()
        {
            OutsourceLoader loader = OutsourceLoader.Create(outsource, false, nutGroup);
            dataSet = loader.Load(false);
            this.setupDataSet();
            loaded = true;
        }

        public override AxDataSet GetData()
        {
            // A cancelled resolve returns null and skips loading.
            if (!resolve(false, true))
            {
                return null;
            }
            if (!loaded)
            {
                load();
            }
            return dataSet;
        }

        public override void Unload()
        {
            base.Unload();
            this.dataSet = null;
            this.loaded = false;
        }

        public override bool ReResolve()
        {
            // Clearing loaded first makes the next GetData load again, even if the user cancels
            // this resolve.
            loaded = false;
            return base.ReResolve();
        }

        public override string[] GetColumnNames(string tablename)
        {
            OutsourceTable target = null;
            // The loop does not stop at a match, so with duplicate table names the last one wins.
            foreach (OutsourceTable t in outsource.GetAllTables())
            {
                if (t.TableName == tablename)
                {
                    target = t;
                }
            }

            if (target == null)
            {
                return new string[0];
            }

            OutsourceColumnMapping[] cols = target.Columns;
            string[] ret = new string[cols.Length];
            for (int j = 0; j < cols.Length; j++)
            {
                ret[j] = cols[j].OutputName;
            }
            return ret;
        }
    }
}
