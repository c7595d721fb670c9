/*
 * Loads outsourced data into an AxDataSet and builds the dataset's schema from table mappings.
 * Create picks a loader subclass by source Kind, then by FileFormat. Load resets the suggested
 * table name, runs the subclass's load2 and accepts changes, so loaded rows start out unmodified.
 * testPotentialType narrows a column's candidate types sample by sample, and CreateSchema turns an
 * OutsourceTable tree into tables, typed columns and parent-child relations.
 */
using System;
using System.IO;
using System.Globalization;
using System.Data;
using System.Windows.Forms;
using System.Xml.Xsl;

using Alrivio.Data;
using Alrivio.Util;

namespace Alrivio.Forms {
	public abstract class OutsourceLoader {
		protected OutsourceNut source;
		protected bool learnMode;
		protected NutGroup nutGroup;
		protected string suggestedTableName;

		protected abstract AxDataSet load2(bool overwriteMappings);

		protected OutsourceLoader(OutsourceNut source, bool learnMode, NutGroup nutGroup) {
			this.source = source;
			this.learnMode = learnMode;
			this.nutGroup = nutGroup;
		}

		/// <summary>
		/// Code sources are checked before FileFormat; a file format with no loader returns null.
		/// </summary>
		public static OutsourceLoader Create(OutsourceNut source, bool learnMode, NutGroup nutGroup) {
			if (source.Kind == OutsourceKind.Code) {
				return new CodeOutsourceLoader(source, nutGroup);
			} else if (source.FileFormat == OutsourceFileFormat.RecordPerLine) {
				return new LineOutsourceLoader(source, learnMode, nutGroup);
			} else if (source.FileFormat == OutsourceFileFormat.AxisXml) {
				return new AxXmlOutsourceLoader(source, learnMode, nutGroup);
			} else if (source.FileFormat == OutsourceFileFormat.MsXml) {
				return new MsXmlOutsourceLoader(source, learnMode, nutGroup);
			} else {
				return null;
			}
		}

		public string SuggestedTableName {
			get { return suggestedTableName; }
		}

		public static string AskUserForFileName(OutsourceNut source) {
			// AxisXml sources get an XML file dialog and every other format a text dialog; a
			// cancelled dialog returns null.
			using (System.Windows.Forms.OpenFileDialog d = (source.FileFormat == OutsourceFileFormat.AxisXml) ?
				FormsUtils.GetOpenXMLDialog("Choose File") :
				FormsUtils.GetOpenTextDialog("Choose File")) {
				if (d.ShowDialog() != DialogResult.OK)
					return null;
				return d.FileName;
			}
		}

		public AxDataSet Load(bool overwriteMappings) {
			suggestedTableName = null;
			AxDataSet ds = load2(overwriteMappings);
			if (ds != null) //when ds is null, it cant AcceptChanges
				ds.AcceptChanges();
			return ds;
		}

		/// <summary>
		/// Every candidate flag starts true and testPotentialType only ever clears it, so after all
		/// samples are tested a flag still true means every sample parsed as that type.
		/// </summary>
		protected class PotentialMapping {
			public string OutputName;
			public bool CanBeDate = true;
			public bool CanBeDecimal = true;
			public bool CanBeInt64 = true;
			public bool CanBeBool = true;

			public PotentialMapping(string outputName) {
				OutputName = outputName;
			}
		}

		protected void testPotentialType(PotentialMapping pm, string s) {
			bool tb;
			if (pm.CanBeBool && !bool.TryParse(s, out tb))
				pm.CanBeBool = false;
			DateTime dt;
			// Dates must match source.DateTimePattern exactly, apart from the allowed surrounding
			// and inner whitespace.
			if (pm.CanBeDate && !DateTime.TryParseExact(s, source.DateTimePattern, null, DateTimeStyles.AssumeLocal | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite, out dt))
				pm.CanBeDate = false;
			if (pm.CanBeDecimal) {
				decimal td;
				// The source's decimal point is swapped for '.' and parsed with the invariant
				// culture. Failing as a decimal also rules out Int64. Example: with DecimalPoint
				// ',', "1,5" parses as 1.5, but long.TryParse of the raw "1,5" fails, so only the
				// decimal flag stays set.
				if (!decimal.TryParse(s.Replace(source.DecimalPoint, '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out td)) {
					pm.CanBeDecimal = false;
					pm.CanBeInt64 = false;
				}
				long tl;
				if (pm.CanBeInt64 && !long.TryParse(s, out tl))
					pm.CanBeInt64 = false;
			}
		}

		public AxDataSet CreateSchema(OutsourceTable otab) {
			int[] colIndexMap;
			return CreateSchema(otab, out colIndexMap);
		}


		public AxDataSet CreateSchema(OutsourceTable otab, out int[] colIndexMap) {
			AxDataSet ds = new AxDataSet();
			addTableSchema(ds, otab, out colIndexMap);
			return ds;
		}

		/// <summary>
		/// colIndexMap maps each mapping's position to its DataTable column index, with -1 for
		/// mappings that have no DataType and add no column. Example: types [int, null, string]
		/// give [0, -1, 1].
		/// </summary>
		private void addTableSchema(AxDataSet ds, OutsourceTable otab, out int[] colIndexMap) {
			AxDataTable dataTable = new AxDataTable(otab.TableName);
			if (otab.Columns != null) {
				int count = otab.Columns.Length;				
				colIndexMap = new int[count];
				int index = -1;
				foreach (OutsourceColumnMapping cm in otab.Columns) {
					colIndexMap[++index] = dataTable.Columns.Count; //this is REALLY a +1, which is confusing because of the above 
					if (cm.DataType == null) {
						colIndexMap[index] = -1;
					} else {
						DataColumn c = new DataColumn(cm.OutputName, cm.DataType);
						// Each column's default is the empty string converted to its type.
						c.DefaultValue = AxUtil.Convert("", cm.DataType);
						dataTable.Columns.Add(c);
					}
				}
			} else {
				colIndexMap = new int[0];
			}

			ds.Tables.Add(dataTable);

			// Child tables are added recursively after their parent and related from the parent's
			// "key" column to the child's ChildRelationColumnName. Relations.Add with two columns
			// also creates unique and foreign-key constraints, so parent keys must be unique. The
			// child's column map is not kept.
			if (otab.ChildTables != null) {
				foreach (OutsourceTable childotab in otab.ChildTables) {
					int[] childColumnMap;
					addTableSchema(ds, childotab, out childColumnMap);

					DataColumn primaryColumn = dataTable.Columns["key"];
					if (primaryColumn == null)
						throw new Exception("Parent column of relation not found; there must be a 'key' column in the parent table when nested data exists");

					DataTable childDataTable = ds.Tables[childotab.TableName];
					if (childDataTable == null)
						throw new Exception("internal 773kw");

					if (childotab.ChildRelationColumnName == null)
						throw new Exception("Child column of relation not defined; one nested node must have the ReferenceParent attribute");
					DataColumn foreignKeyColumn = childDataTable.Columns[childotab.ChildRelationColumnName];
					if (foreignKeyColumn == null)
						throw new Exception("Child column of relation not found: " + childotab.ChildRelationColumnName);

					ds.Relations.Add(primaryColumn, foreignKeyColumn);
				}
			}
		}
	}
}
