/*
 * Loads a fishnet's data set on demand, built either from a given fishnet or from a one-table
 * fishnet for a type name. Construction gathers parameters and optional filters from the fishnet
 * and any nested fishnets into the shared parameter shed, then applies the arguments. GetData runs
 * a one-time verify, asks the user to resolve prompts on each call, and loads once. ReResolve and
 * Unload clear the loaded flag so the next GetData loads again, while verification stays done.
 */
using System;
using System.Collections.Generic;
using Alrivio.Data;
using Alrivio.Util;
using System.Windows.Forms;

namespace Alrivio.Forms
{
    /// <summary>
    /// part of a DataManager that keeps track of a fishnet.
    /// </summary>
    public class FishnetDataManager : DataManager
    {
        private AxFishnet loadFromNet;
        /// <summary>
        /// Verification runs lazily on first use by GetData, GetFinalColumns or Fishnet, and is
        /// never reset.
        /// </summary>
        protected bool verified = false;
        protected bool loaded = false;
        protected PreloadedDataLocator preloadedDataLocator;


        public FishnetDataManager(AxParameterShed paramShed, AxArgumentSet paramArgs, NutGroup nutGroup, AxFishnet net)
            : base(paramShed, paramArgs, nutGroup)
        {
            loadFromNet = net;
            finishConstructor();
        }

        public FishnetDataManager(AxParameterShed paramShed, AxArgumentSet paramArgs, NutGroup nutGroup, string typeName)
            : base(paramShed, paramArgs, nutGroup)
        {
            // A max row count of zero leaves the table's row limit unset.
            loadFromNet =  FishnetFromType(typeName, 0);
            finishConstructor();
        }

        private void finishConstructor()
        {
            // A null group is refused here, so load and addParamsFromFishnet use nutGroup without
            // checks.
            if (this.nutGroup == null)
            {
                throw new Exception("FishnetDataManager requires non-null NutGroup");
            }
            this.preloadedDataLocator = new PreloadedDataLocator(nutGroup);


            addParamsFromFishnet(loadFromNet, 0);
            DataManager.AddOptionalFiltersFromFishnet(paramShed, loadFromNet, this.nutGroup, 0);
            // Arguments are applied after both collection passes, so the shed already holds params
            // from nested fishnets.
            if (paramArgs != null && paramShed != null)
            {
                paramShed.Apply(paramArgs);
            }
        }

        private void verify()
        {
            AxPond pond = null;
            if (nutGroup != null)
            {
                pond = nutGroup.MainPond;
            }
            loadFromNet.Verify(pond, nutGroup/*as locator*/, preloadedDataLocator, paramShed, 0);
            verified = true;
        }

        private void load(IProgressVisualizer progress)
        {
            // Filters whose prompts are inactive are passed in separately, and afterwards
            // setupDataSet points every table's expressions at the shed.
            dataSet = nutGroup.MainPond.CatchFish(loadFromNet, paramShed, nutGroup/*as locator*/, this.preloadedDataLocator, paramShed.OptionalFilters.GetInactivePrompts(), progress);
            this.setupDataSet();
            loaded = true;
        }

        public override AxDataSet GetData()
        {
            if (!verified)
            {
                verify();
            }
            // The first call, when optional filters exist, shows every value and cannot
            // short-circuit; after that resolve may return at once. A cancel returns null without
            // loading.
            if (!resolve(!everResolved && paramShed.OptionalFilters.Count > 0, everResolved))
            {
                return null;
            }
            if (!loaded)
            {
                ProgressForm progress = new ProgressForm();
                progress.SetupAndShow(null, "Loading", null, true, true);
                try
                {
                    load(progress);
                }
                finally
                {
                    // Finish runs in finally so the progress form is closed even when loading
                    // throws.
                    progress.Finish();
                }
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
            // Clearing loaded before resolving means the next GetData reloads, even if the user
            // cancels here.
            loaded = false;
            return base.ReResolve();
        }

        /// <summary>
        /// Unlike the memory and outsource managers, an unknown table name throws here via
        /// GetFinalColumns instead of giving an empty array.
        /// </summary>
        public override string[] GetColumnNames(string tableName)
        {
            List<AxFieldInfo> fields = this.GetFinalColumns(tableName);
            string[] ret = new string[fields.Count];
            int i = 0;
            foreach (AxFieldInfo field in fields)
            {
                ret[i++] = field.Name;
            }
            return ret;
        }

        public List<AxFieldInfo> GetFinalColumns(string tableName)
        {
            if (!verified)
            {
                verify();
            }
            AxTableDef tab = this.loadFromNet.TableByName(tableName);
            if (tab == null)
            {
                throw new Exception("Table does not exist: " + tableName);
            }
            return tab.FinalColumns;
        }

        public AxFishnet Fishnet
        {
            get
            {
                if (!verified)
                {
                    verify();
                }
                return loadFromNet;
            }
        }

        public static AxFishnet FishnetFromType(string typeName, int maxrows)
        {
            AxFishnet fish = new AxFishnet();
            AxTypedTableDef tableDef = new AxTypedTableDef(fish, typeName);
            tableDef.Name = typeName;
            if (maxrows > 0)
            {
                tableDef.MaxBaseRows = maxrows;
            }
            fish.AllTables.Add(tableDef);
            return fish;
        }

        /// <summary>
        /// A param counts as referenced if any table def depends on it, or if any referencing step
        /// is not a filter step or is a filter with an active prompt. Example: referenced only by
        /// one filter whose prompt is inactive, it returns false.
        /// </summary>
        public override bool ParamReference_IsReferenced(string name)
        {
            List<AxTableStep> steps;
            List<AxTableDef> deps;
            this.loadFromNet.GetReferencesToParam(name, this.nutGroup, out deps, out steps);
            if (deps.Count > 0)
            {
                return true; //anyone at all uses this as an argument
            }
            foreach (AxTableStep s in steps)
            {
                if (s is AxFilterTableStep)
                {
                    AxFilterTableStep fs = (AxFilterTableStep)s;
                    if (!paramShed.OptionalFilters.IsActive(fs.Prompt))
                    {
                        continue;
                    }
                }
                return true;
            }
            return false;
        }

        protected void addParamsFromFishnet(AxFishnet net, int depth)
        {
            paramShed.Add(net.Params, true, false);
            foreach (AxTableDef tableDef in net.AllTables)
            {
                AxFishnetTableDef testDef = tableDef as AxFishnetTableDef;
                if (testDef != null)
                {
                    AxFishnetTableDef fishnetDef = testDef;

                    // The guard returns at depth 21, skipping the rest of that net's tables; a
                    // self-referencing fishnet therefore adds its params 22 times, depths 0
                    // through 21.
                    if (depth > 20)
                    {
                        return;//safety: return if circularly defined
                    }
                    AxFishnet used = nutGroup.LocateFishnet(fishnetDef.FishnetName);
                    if (used != null)
                    {
                        this.addParamsFromFishnet(used, depth+1);
                    }
                }
            }
        }

    }
}
