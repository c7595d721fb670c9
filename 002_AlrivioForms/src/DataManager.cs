using System;
using System.Windows.Forms;
using Alrivio.Data;
using Alrivio.Util;

namespace Alrivio.Forms
{
	/// <summary>
	/// Hold DataSets of data that the user has asked to have loaded.
	/// There are separate subclasses depending on how they are to be loaded.
	/// </summary>
    public abstract class DataManager : IParamReferenceFinder
    {
        /// <summary>
        /// Null until a subclass loads or is given data; Unload in the loading subclasses sets it
        /// back to null.
        /// </summary>
        protected AxDataSet dataSet;
        protected AxParameterShed paramShed;
        protected AxArgumentSet paramArgs;
        protected NutGroup nutGroup;
        /// <summary>
        /// Set by resolve(), so it stays true even when the user cancelled the dialog.
        /// </summary>
        protected bool everResolved = false;


        /// <summary>
        /// It is usually easier to create the dataset before calling this,
        /// because we need to keep track of the "DataManager" pointer.
        /// </summary>
        /// <returns></returns>
        public abstract AxDataSet GetData();

        public abstract string[] GetColumnNames(string tablename);

        /// <summary>
        /// paramShed is required because resolve, setupDataSet and the subclasses use it unchecked;
        /// paramArgs and nutGroup may be null.
        /// </summary>
        protected DataManager(AxParameterShed paramShed, AxArgumentSet paramArgs, NutGroup nutGroup)
        {
            if (paramShed == null)
            {
                throw new Exception("Invalid call: paramShed must be set");
            }
            this.paramShed = paramShed;
            this.paramArgs = paramArgs;
            this.nutGroup = nutGroup;
        }

		
		/// <summary>
		/// Picks the manager for a data source. UsedNut is resolved first because the Fishnet and
		/// Outsource kinds need the resolved nut, while AllOfOneType only needs the table name. Any
		/// other kind, or a resolved nut of the wrong type, throws.
		/// </summary>
		public static DataManager CreateFromDataSource(NutDataSource dataSource, NutBase owningNut, AxParameterShed paramShed, AxArgumentSet paramArgs, NutGroup nutGroup)
		{
            NutBase usedNut = null;
            if (dataSource.UsedNut != null)
            {
                usedNut = dataSource.UsedNut.Resolve(nutGroup, owningNut);
            }
			if (dataSource.Kind == NutDataSourceKind.AllOfOneType)
			{
                return new FishnetDataManager(paramShed, paramArgs, nutGroup, dataSource.TableName);
			}
			else if (dataSource.Kind == NutDataSourceKind.Fishnet)
			{
                if (usedNut is FishnetNut)
                {
                    return new FishnetDataManager(paramShed, paramArgs, nutGroup, ((FishnetNut)usedNut).Content);
                }
                else throw new Exception("internal JITYER");
			}
			else if (dataSource.Kind == NutDataSourceKind.Outsource)
			{
                if (usedNut is OutsourceNut)
                {
                    return new OutsourceDataManager(paramShed, paramArgs, nutGroup, (OutsourceNut)usedNut);
                }
                else throw new Exception("internal JITYER2");
            }
            throw new Exception("internal JITYER3");
	    }

        public AxParameterShed ParameterShed { get { return paramShed; } }

        public bool EverResolved
        {
            get
            {
                return everResolved;
            }
            set
            {
                everResolved = value;
            }
        }

        /// <summary>
        /// Run after every (re)load so each table evaluates expressions against the current
        /// parameter shed.
        /// </summary>
        protected void setupDataSet()
        {
            foreach (AxDataTable table in dataSet.Tables)
            {
                table.ExprContextParams = paramShed;
            }
        }

        public virtual void Unload()
        {
        }

        /// <returns>true if this param name should cause the "do we have theright data" warnings, etc</returns>
        public virtual bool ParamReference_IsReferenced(string name)
        {
            // Default is to treat every name as referenced, so the warnings are shown unless a
            // subclass can prove otherwise.
            return true;
        }


        /// <summary>
        /// Allow user to resolve "Prompt"ed values.
        /// </summary>
        /// <param name="showResolved">show all resolved values, not just unresolved - rarely used.</param>
        /// <param name="canShortCircuit">may return true right away if there's nothing needed from user</param>
        /// <returns>false if user canceled - we should not proceed with loading</returns>
        protected bool resolve(bool showResolved, bool canShortCircuit)
        {
            // Set before the null check, so a manager with no NutGroup still counts as resolved.
            everResolved = true;
            if (nutGroup == null)
            {
                //no UI in this case
                return true;
            }
            using (ResolverForm resolver = new ResolverForm())
            {
                return resolver.ShowDialog(paramShed, this, showResolved, canShortCircuit, nutGroup.MainPond);
            }
        }

        public virtual bool ReResolve()
        {
            // canShortCircuit is false so the dialog always appears, even when nothing is
            // unresolved.
            return resolve(true /*so it's more obvious that user is returning to resolve page*/, false);
        }

        /// <summary>
        /// Collects filter prompts from this fishnet and, recursively, from every fishnet it uses.
        /// Throws only when a fishnet table is met and locator is null.
        /// </summary>
        public static void AddOptionalFiltersFromFishnet(AxParameterShed paramShed, AxFishnet fishnet, IFishnetLocator locator, int depth)
        {
            foreach (AxTableDef tableDef in fishnet.AllTables)
            {
                foreach (AxTableStep step in tableDef.Steps)
                {
                    if (step is AxFilterTableStep)
                    {
                        paramShed.OptionalFilters.Add(((AxFilterTableStep)step).Prompt);
                    }
                }
                AxFishnetTableDef testDef = tableDef as AxFishnetTableDef;
                if (testDef != null)
                {
                    AxFishnetTableDef fishnetDef = testDef;

                    if (locator == null)
                    {
                        throw new Exception("fishnet locator may not be null");
                    }
                    // Beyond depth 20 the rest of this fishnet's tables are skipped too, not just
                    // the nested one.
                    if (depth > 20)
                    {
                        return;//safety: return if circularly defined
                    }
                    AxFishnet used = locator.LocateFishnet(fishnetDef.FishnetName);
                    if (used != null)
                    {
                        DataManager.AddOptionalFiltersFromFishnet(paramShed, used, locator, depth+1);
                    }
                }
            }
        }
    }
}
