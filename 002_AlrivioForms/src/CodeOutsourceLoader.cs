/*
 * Gets a data set by running a static method named by the source through a CodeController, passing
 * the source's name as the only argument. It then rebuilds the source's TopTable tree from the
 * returned tables and their relations.
 */
using System;
using Alrivio.Util;
using System.Data;
using System.Collections.Generic;

namespace Alrivio.Forms
{
	public class CodeOutsourceLoader : OutsourceLoader
	{
		public CodeOutsourceLoader(OutsourceNut source, NutGroup nutGroup) : base(source, false, nutGroup)
		{ }

		protected override AxDataSet load2(bool overwriteMappings)
		{
			CodeNut cn = (CodeNut)source.CodeNut.Resolve(nutGroup, source);

			CodeController cc = new CodeController(cn, nutGroup.MainPond);
			object obj;
			// A false result from RunStatic makes the load return null.
			if (!cc.RunStatic(source.CodeMethod, new object[] { source.Name }, out obj))
				return null;
			if (!(obj is AxDataSet))
				throw new Exception("Method did not return type AxDataSet");
			AxDataSet ds = (AxDataSet)obj;
			//Now determine table structure
			source.TopTable = new OutsourceTable();
			DataTable mainTable = null;
			// The first table with no parent relation becomes the top table. If every table has a
			// parent, TopTable stays a new, unnamed OutsourceTable.
			foreach (DataTable dt in ds.Tables)
			{
				if (dt.ParentRelations.Count == 0)
				{
					mainTable = dt;
					break;
				}
			}
			if (mainTable == null)
				return ds;
			source.TopTable.TableName = mainTable.TableName;
			addChildTables(mainTable, source.TopTable, overwriteMappings);
			return ds;
		}
		/// <summary>
		/// Mirrors the DataTable's child relations into OutsourceTable children, recursing down the
		/// relation tree. Columns are copied, in order and with their DataType, only when
		/// overwriteMappings is set. Only the first child column of each relation is recorded as
		/// the link column.
		/// </summary>
		private void addChildTables(DataTable dt, OutsourceTable ot, bool overwriteMappings)
		{
			if (overwriteMappings)
			{
				ot.Columns = new OutsourceColumnMapping[dt.Columns.Count];
				for (int anyField = 0; anyField < ot.Columns.Length; anyField++)
				{
					ot.Columns[anyField] = new OutsourceColumnMapping();
					ot.Columns[anyField].DataType = dt.Columns[anyField].DataType;
					ot.Columns[anyField].OutputName = dt.Columns[anyField].ColumnName;
				}
			}
			foreach (DataRelation dr in dt.ChildRelations)
			{
				if (ot.ChildTables == null)
				{
					ot.ChildTables = new List<OutsourceTable>();
				}
				OutsourceTable relChild = new OutsourceTable();
				relChild.TableName = dr.ChildTable.TableName;
				relChild.ChildRelationColumnName = dr.ChildColumns[0].ColumnName;
				ot.ChildTables.Add(relChild);
				addChildTables(dr.ChildTable, relChild, overwriteMappings);
			}
		}
	}
}
