/*
 * Caches the data sets of outsource nuts by qualified name, loading each one through an
 * OutsourceLoader on its first request and reusing it afterwards. An entry that holds only a
 * schema is replaced when a filled data set is later asked for.
 */
using System;
using System.Collections.Generic;
using Alrivio.Data;
using Alrivio.Util;

namespace Alrivio.Forms
{
    /// <summary>
    /// IDataLocator that searches a static dictionary of PreloadedDataSet objects
    /// </summary>
    public class PreloadedDataLocator : IPreloadedDataLocator
    {
        private NutGroup nutGroup;
        /// <summary>
        /// Created on the first cache miss, so it stays null until then.
        /// </summary>
        private Dictionary<string, PreloadedItem> loadedItems;

        public PreloadedDataLocator(NutGroup nutGroup)
        {
            this.nutGroup = nutGroup;
        }

        #region IDataLocator Members

        public AxDataSet LocateDataSet(string qualifiedName, bool fill)
        {
            if (loadedItems != null && loadedItems.ContainsKey(qualifiedName))
            {
                PreloadedItem pre = loadedItems[qualifiedName];
                // A filled entry serves both kinds of request; a schema-only entry serves only
                // requests with fill false.
                if(pre.Loaded || !fill)
                    return pre.DataSet;
            }
            string axisid, itemname;
            NutGroup.ParseQualifiedNutName(qualifiedName, out axisid, out itemname);
            OutsourceNut loader = (OutsourceNut)nutGroup.GetNut(axisid, itemname, typeof(OutsourceNut) );
            if (loader == null)
                throw new Exception("Data Outsource not found: " + qualifiedName);

            AxDataSet ds;
            
            OutsourceLoader lo = OutsourceLoader.Create(loader, false, nutGroup);
            if(fill)
                ds = lo.Load(false);
            else
                ds = lo.CreateSchema(loader.TopTable);

            if (loadedItems == null)
                loadedItems = new Dictionary<string, PreloadedItem>();
            PreloadedItem pres = new PreloadedItem();
            pres.Loaded = fill;
            pres.DataSet = ds;
            // Any earlier schema-only entry under the same name is overwritten here.
            loadedItems[qualifiedName] = pres;

            return ds;
        }

        #endregion

        private class PreloadedItem 
        {
            public bool Loaded;
            public AxDataSet DataSet;
        }
    }
}
