/*
 * Reads an XML file with DataSet.ReadXml, which infers tables and relations from nested elements,
 * and copies every table and relation into a new AxDataSet. The top table name comes from the
 * source or, in learn mode, from a SelectForm choice. With overwriteMappings, that table's column
 * names and types become the source's TopTable mapping. All tables are returned, not only the
 * selected one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

using Alrivio.Util;

namespace Alrivio.Forms
{
	public class MsXmlOutsourceLoader : FileOutsourceLoader
	{
		public MsXmlOutsourceLoader(OutsourceNut source, bool learnMode, NutGroup nutGroup) : base(source, learnMode, nutGroup)
		{ }

		protected override AxDataSet load3(string filename, bool overwriteMappings)
		{
			AxDataSet ds = new AxDataSet();
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.DtdProcessing = DtdProcessing.Parse;
			// Inline DTDs are parsed, but with the resolver set to null, external DTDs or entities
			// that the file references are not fetched.
			settings.XmlResolver = null;
			using (XmlReader reader = XmlReader.Create(filename, settings))
			{
				ds.ReadXml(reader);
			}
			List<string> tableNames = new List<string>();
			foreach (DataTable dt in ds.Tables)
			{
				tableNames.Add(dt.TableName);
			}
			if (tableNames.Count == 0 && learnMode)
				throw new Exception("No records found in file");

			//Determine suggested table name
			suggestedTableName = source.TopTable.TableName;
			if (suggestedTableName == null)
			{
				if (!learnMode)
					throw new Exception("Table name is not set");
				using (SelectForm u = new SelectForm())
				{
					string selectedType = u.ShowDialog(null, "Select Record Type", "Types in file", tableNames);
					// A null selection makes the load return null.
					if (selectedType == null)
						return null;
					suggestedTableName = selectedType;
				}
			}

			DataTable resultTable = ds.Tables[suggestedTableName];

			if (overwriteMappings)
			{
				//Generate a sensible default mapping in source
				source.TopTable = new OutsourceTable();
				source.TopTable.TableName = suggestedTableName;
				source.TopTable.Columns = new OutsourceColumnMapping[resultTable.Columns.Count];
				for (int anyField = 0; anyField < resultTable.Columns.Count; anyField++)
				{
					OutsourceColumnMapping ocm = new OutsourceColumnMapping();
					ocm.OutputName = resultTable.Columns[anyField].ColumnName;
					ocm.DataType = resultTable.Columns[anyField].DataType;
					source.TopTable.Columns[anyField] = ocm;
				}
			}

			//Conversion time
			AxDataSet result = new AxDataSet();
			//convert each table
			foreach (DataTable dt in ds.Tables)
			{
				// Each table is rebuilt as an AxDataTable with the same column names and types.
				// Merge copies its rows, and AcceptChanges marks them unchanged.
				AxDataTable atab = new AxDataTable(dt.TableName);
				foreach (DataColumn dc in dt.Columns)
				{ //We hate strongly typed data sets.
					atab.Columns.Add(dc.ColumnName, dc.DataType);
				}
				atab.Merge(dt);
				atab.AcceptChanges();
				result.Tables.Add(atab);
			}
			// The relations of nested elements are copied too, so child rows stay reachable from
			// their parents.
			foreach (DataRelation rel in ds.Relations)
			{
				// Only the first column pair of each relation is carried over, matched by table
				// and column name in the new set.
				result.Relations.Add(rel.RelationName,
					result.Tables[rel.ParentTable.TableName].Columns[rel.ParentColumns[0].ColumnName],
					result.Tables[rel.ChildTable.TableName].Columns[rel.ChildColumns[0].ColumnName]);
			}
			return result;
		}
	}
}
