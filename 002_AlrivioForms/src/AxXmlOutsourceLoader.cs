/*
 * Loads a file of XML records into an AxDataSet through an AxXmlLoader, using each record node's
 * RecordType attribute as its table name. The top table name comes from the source's TopTable or,
 * in learn mode, from a type the user picks in a SelectForm. When mappings are overwritten,
 * matching records are scanned recursively into a PotentialTable tree whose column types come from
 * testPotentialType. realizePotentialTable then turns that tree into the source's TopTable before
 * CreateSchema builds the data set. Rows are filled by matching each column name to a child
 * element of the record.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data;

using Alrivio.Util;
using Alrivio.Data;

namespace Alrivio.Forms
{
	public class AxXmlOutsourceLoader : FileOutsourceLoader
	{
		public AxXmlOutsourceLoader(OutsourceNut source, bool learnMode, NutGroup nutGroup) : base(source, learnMode, nutGroup)
		{ }

		protected override AxDataSet load3(string filename, bool overwriteMappings)
		{
			XmlDocument doc = new XmlDocument();
			// With the resolver set to null, Load does not fetch external resources such as DTDs
			// or entities that the file references.
			doc.XmlResolver = null;
			doc.Load(filename);

			AxXmlLoader ldr = new AxXmlLoader(doc);
			List<string> uniqueTypes = ldr.UniqueTypeNames;
			// An empty file is an error only in learn mode; otherwise loading goes on.
			if ((uniqueTypes.Count == 0) && learnMode)
				throw new Exception("No records found in file");
			//Determine suggested table name
			suggestedTableName = source.TopTable.TableName;
			if (suggestedTableName == null)
			{
				if (!learnMode)
					throw new Exception("Table name is not set");
				using (SelectForm u = new SelectForm())
				{
					string selectedType = u.ShowDialog(null, "Select Record Type", "Types in file", uniqueTypes);
					// A null selection makes the whole load return null instead of a data set.
					if (selectedType == null)
						return null;
					suggestedTableName = selectedType;
				}
			}

			if (learnMode && (ldr.CountFishByType(suggestedTableName) == 0))
			{
				throw new Exception("No records found in file for the type: " + source.TopTable.TableName);
			}

			if (overwriteMappings)
			{
				//Generate a sensible, default mapping
				PotentialTable pTab = new PotentialTable();
				pTab.TableName = suggestedTableName;
				// Only records of the chosen type feed the inferred mapping. Each record can add
				// columns and widen their types, so a field present in only some records still
				// becomes a column.
				foreach (XmlNode recNode in ldr.FishNodes)
				{
					string recType = recNode.Attributes["RecordType"].Value;
					if (recType != suggestedTableName)
						continue;
					testFields(recNode, pTab);
				}
				// The inferred tree replaces the whole existing TopTable, including its child
				// tables.
				source.TopTable = realizePotentialTable(pTab);
			}
			AxDataSet ds = CreateSchema(source.TopTable);

			foreach (XmlNode recNode in ldr.FishNodes)
			{
				string recName = recNode.Attributes["RecordType"].Value;
				AxDataTable dtabl = (AxDataTable)(ds.Tables[recName]);
				// Records whose RecordType has no table in the schema are skipped, and columns
				// with no matching element are left unset in the row.
				if (dtabl == null)
					continue;
				DataRow dr = dtabl.NewRow();
				foreach (DataColumn col in dtabl.Columns)
				{
					XmlElement fValue = recNode[col.ColumnName];
					if (fValue != null)
					{
						string xml_str = fValue.InnerText;
						//If we're referencing the parent, select it.
						XmlAttribute xml_attr = fValue.Attributes["ReferenceParent"];
						// A ReferenceParent field takes the text of the parent node's key element
						// instead of its own. If the parent has no key element, the indexer yields
						// null and reading InnerText throws, so the value falls back to "0".
						if ((xml_attr != null) && string.Compare(xml_attr.Value, "true", true) == 0)
						{
							try
							{
								xml_str = recNode.ParentNode["key"].InnerText;
							}
							catch
							{
								xml_str = "0";
							}
						}
						dr[col] = AxUtil.Convert(xml_str, col.DataType);
					}
				}
				dtabl.Rows.Add(dr);
			}
			return ds;
		}

		/// <summary>
		/// Tree node for the inferred mapping, holding the table name, the column that links it to
		/// its parent, nested child tables, and one PotentialMapping per distinct field name.
		/// </summary>
		private class PotentialTable
		{
			public string TableName;
			public string ChildRelationColumnName;
			public List<PotentialTable> ChildTables = new List<PotentialTable>();
			public List<PotentialMapping> PMap = new List<PotentialMapping>();
		}

		/// <summary>
		/// Nested record nodes are merged into the child PotentialTable of the same RecordType and
		/// scanned recursively. Other nodes are treated as fields. Child tables and mappings are
		/// looked up by name before being added, so repeated record types and field names from
		/// sibling records build up a single entry.
		/// </summary>
		private void testFields(XmlNode recNode, PotentialTable pTab)
		{
			foreach (XmlNode fNode in recNode.ChildNodes)
			{
				if (AxXmlLoader.IsRecordNode(fNode))
				{
					//Populate a potential child with a potential field mapping
					string recType = fNode.Attributes["RecordType"].Value;
					PotentialTable pChild = null;
					//Find a potential map for the same table
					foreach (PotentialTable pt in pTab.ChildTables)
					{
						if (pt.TableName == recType)
						{
							pChild = pt;
							break;
						}
					}
					if (pChild == null)
					{
						pChild = new PotentialTable();
						pTab.ChildTables.Add(pChild);
						pChild.TableName = recType;
					}
					//Record records, recursively
					testFields(fNode, pChild);
					continue;
				}
				//Assuming fish nodes.
				string colName = fNode.Name;
				string colVal = fNode.InnerText;
				//If this fish node is flagged to reference the parent...
				XmlAttribute fAttr = fNode.Attributes["ReferenceParent"];
				if ((fAttr != null) && (string.Compare(fAttr.Value, "true", true) == 0))
				{
					// The link field's text is tested as "1" because loading later replaces it
					// with the parent's key. The last such field seen becomes
					// ChildRelationColumnName.
					colVal = "1";
					pTab.ChildRelationColumnName = fNode.Name;
				}
				//Select an ocm
				PotentialMapping ocm = null;
				foreach (PotentialMapping pocm in pTab.PMap)
				{
					//Find the column mapping or make a new one
					if (pocm.OutputName == colName)
					{
						ocm = pocm;
						break;
					}
				}
				if (ocm == null)
				{
					ocm = new PotentialMapping(colName);
					pTab.PMap.Add(ocm);
				}
				testPotentialType(ocm, colVal);
			}
		}
		/// <summary>
		/// Type precedence is date, then Int64, Decimal, Boolean and finally String. A column whose
		/// values pass both the Int64 and Decimal checks therefore becomes Int64.
		/// </summary>
		private OutsourceTable realizePotentialTable(PotentialTable ptab)
		{
			OutsourceTable mainTab = new OutsourceTable();
			mainTab.TableName = ptab.TableName;
			mainTab.Columns = new OutsourceColumnMapping[ptab.PMap.Count];
			for (int anyField = 0; anyField < ptab.PMap.Count; anyField++)
			{
				PotentialMapping pmap = ptab.PMap[anyField];
				OutsourceColumnMapping ocm = new OutsourceColumnMapping();
				ocm.OutputName = pmap.OutputName;
				if (pmap.CanBeDate)
					ocm.DataType = typeof(DateTime);
				else if (pmap.CanBeInt64)
					ocm.DataType = typeof(Int64);
				else if (pmap.CanBeDecimal)
					ocm.DataType = typeof(Decimal);
				else if (pmap.CanBeBool)
					ocm.DataType = typeof(Boolean);
				else
					ocm.DataType = typeof(String);
				mainTab.Columns[anyField] = ocm;
			}
			foreach (PotentialTable pc in ptab.ChildTables)
			{
				OutsourceTable muffet = realizePotentialTable(pc);
				// The link column is set only on child tables, so the top table never gets one
				// here.
				muffet.ChildRelationColumnName = pc.ChildRelationColumnName;
				if (mainTab.ChildTables == null)
				{
					mainTab.ChildTables = new List<OutsourceTable>();
				}
				mainTab.ChildTables.Add(muffet);
			}
			return mainTab;
		}
	}
}
