/*
 * Provides a memory data set holding one table named "dummy" with one integer column and a single
 * row, so expressions can evaluate against the parameter shed and that row. It answers
 * parameter-reference queries by combining a fixed list of names with the answers of any child
 * managers added to it.
 */
using System;
using System.Collections.Generic;
using  System.Data;
using Alrivio.Util;

namespace Alrivio.Forms
{
    public class SlateDataManager : MemoryDataManager
    {
        private List<string> alwaysReferencedParamNames;
        private List<DataManager> childManagers = new List<DataManager>();

        public SlateDataManager(AxParameterShed paramShed, NutGroup nutGroup, List<string> alwaysReferencedParamNames)
            : base(paramShed, null, nutGroup)
        {
            this.alwaysReferencedParamNames = alwaysReferencedParamNames;
            this.dataSet = new AxDataSet();
            AxDataTable dt = new AxDataTable("dummy");
            dt.Columns.Add("a", typeof(System.Int32));
            dt.Rows.Add(1);
            dataSet.Tables.Add(dt);
            dt.ExprContextParams = paramShed;
            // DummyRow reads Tables[0], which is the table added just above.
            dt.ExprContextRow = DummyRow;
        }

        public AxDataTable DummyTable
        {
            get { return (AxDataTable)dataSet.Tables[0]; }
        }

        public DataRow DummyRow { get { return DummyTable.Rows[0]; } }

        public void AddChildManager(DataManager child)
        {
            childManagers.Add(child);
        }

        /// <summary>
        /// A name counts as referenced if it is in the list or any child reports it; with a null
        /// list and no children every name returns false, unlike the base default of true.
        /// </summary>
        public override bool ParamReference_IsReferenced(string name)
        {
            if (alwaysReferencedParamNames != null &&
                alwaysReferencedParamNames.Contains(name))
            {
                return true;
            }
            foreach (DataManager dm in childManagers)
            {
                if (dm.ParamReference_IsReferenced(name))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
