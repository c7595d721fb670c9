/*
 * Defines one step of a bulk operation and runs it against a loaded data set. BulkOpStep holds a
 * step's settings and BulkOpMapping pairs a data-set column with a record field. BulkOpController
 * loads the data set once through a DataManager and caches it. DoOperation then branches on the
 * step kind to do one of these: massage a column, export, mail-merge, e-mail, create, modify or
 * delete records, or run a user-defined static method. The record branches first narrow the column
 * map to usable fields, then copy each row into a field hashtable. Cancelled file dialogs and
 * failed lookups surface as a plain Exception, which ends the step.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

using Alrivio.Util;
using Alrivio.Data;

namespace Alrivio.Forms
{
	[Serializable()]
	public class BulkOpStep
	{
		/// <summary>
		/// Selects which branch of DoOperation runs. Its integer value also indexes
		/// KINDDESCRIPTIONS in ToString.
		/// </summary>
		public BulkOpStepKind Kind;
		public string      OtherNut;
		public string      ReadFileName;
		public string      WriteFileName;
		public string      AffectedTableName;
		public string      AffectedColumnName;
		public string      TypeName;
		/// <summary>
		/// Starts empty, not null. The record branches treat a null map as an error.
		/// </summary>
		public List<BulkOpMapping> ColumnMap = new List<BulkOpMapping>();
		public MassageKind MassageKind;           
		public int         IntArg1;
		/// <summary>
		/// What this holds depends on Kind. For Export it names the format ("xml", "ms-xml" or
		/// "txt"). For UserDefined it names the static method to run. For Massage it is passed to
		/// MassageColumn along with IntArg1.
		/// </summary>
		public string      StringArg1;

		/// <summary>
		/// Indexed by (int)Kind, so the entries must stay in the same order as the enum's values.
		/// </summary>
		public static string[] KINDDESCRIPTIONS = new string[] {
			"User review/edit",
			"Mailmerge/report to file",
			"E-mail",
			"Massage one column",
			"Export to file",
			"Modify records",
			"Create records",
			"Delete records",
			"User-defined step"
		};

		public bool TraverseAxisIDs(string oldID, string newID)
		{
			// Compound-assigned with |= rather than ||, so every update call runs even after an
			// earlier one reports a change.
			bool replaced = false;

			// Only AffectedColumnName, TypeName and each mapping's TempColumnName are rewritten.
			// AffectedTableName, file names and FieldName are left as they are.
			replaced |= AxUtil.UpdateAxisID(ref AffectedColumnName, oldID, newID, true);
			replaced |= AxUtil.UpdateAxisID(ref TypeName, oldID, newID, true);

			if (ColumnMap != null) {
				foreach (BulkOpMapping map in ColumnMap) {
					replaced |= AxUtil.UpdateAxisID(ref map.TempColumnName, oldID, newID, true);
				}
			}

			return replaced;				
			}

		public override string ToString()
		{
			string s = KINDDESCRIPTIONS[(int)Kind];
			// Massage steps append the massage kind, for example "Massage one column: " followed
			// by the MassageKind value.
			if (Kind == BulkOpStepKind.Massage) s = s + ": " + MassageKind;
			if (TypeName != null) s = s + "; Type=" + TypeName;
			return s;
		}
	}

	[Serializable()]
	public class BulkOpMapping
	{
		/// <summary>
		/// Name of a column in the loaded data table; FieldName is the matching field of the record
		/// type.
		/// </summary>
		public string TempColumnName;
		public string FieldName;

		public BulkOpMapping(string tempColumnName, string fieldName)
		{
			TempColumnName = tempColumnName;
			FieldName = fieldName;
		}
	}

	public class BulkOpController
	{
		protected AxParameterShed paramShed;
		protected AxArgumentSet paramArgs;
		protected NutGroup nutGroup;
		protected BulkOpNut opNut;
		protected DataManager dataManager;

		/// <summary>
		/// Shared by both public constructors. The nut-based one builds the DataManager later, on
		/// first GetDataSet; the DataManager-based one supplies it up front and passes no argument
		/// set.
		/// </summary>
		private BulkOpController(AxParameterShed paramShed, AxArgumentSet paramArgs, NutGroup nutGroup)
		{ 
			this.paramShed = paramShed;
			this.paramArgs = paramArgs;
			this.nutGroup = nutGroup;
		}
		
		public BulkOpController(BulkOpNut opNut, AxParameterShed paramShed, AxArgumentSet paramArgs, NutGroup nutGroup)
			: this(paramShed, paramArgs, nutGroup)
		{
			this.opNut = opNut;
		}

		public BulkOpController(DataManager dm, NutGroup nutGroup)
			: this(dm.ParameterShed, null, nutGroup)
		{
			this.dataManager = dm;
		}
	
		public DataManager DataManager
		{
			get { return dataManager; }
		}

		public AxDataSet GetDataSet(bool forceReload)
		{
			if (opNut != null && !opNut.DataSource.IsValid) throw new Exception("Data source is not valid.");
			
			// Because && binds tighter than ||, the manager is built when none exists yet, or when
			// forceReload is set and a nut is present. Otherwise the cached manager is reused.
			if (dataManager == null || forceReload && opNut != null) dataManager = DataManager.CreateFromDataSource(
				opNut.DataSource, opNut, paramShed, paramArgs, nutGroup);
			return dataManager.GetData();
		}

		public void DoOperation(Form caller, BulkOpStep action, IHelpProvider hintSink)
		{
			AxDataSet acData = GetDataSet(false);
			AxDataTable acTable = (AxDataTable)(acData.Tables[action.AffectedTableName]);

			// Only these four kinds may run without a matching table; every other kind needs the
			// named table to exist in the data set.
			if ((action.Kind != BulkOpStepKind.UserReview) &&
				(action.Kind != BulkOpStepKind.Mailmerge) &&
				(action.Kind != BulkOpStepKind.Email) &&
				(action.Kind != BulkOpStepKind.UserDefined) &&
				(acTable == null))
			{
				throw new Exception("Table named in step is not one of the availalbe tables: " +
					action.AffectedTableName);
			}

			// conduct action according to its kind
			if (action.Kind == BulkOpStepKind.Massage)
			{
				acTable.MassageColumn(action.AffectedColumnName, action.MassageKind, action.StringArg1, action.IntArg1);
			}
			else if (action.Kind == BulkOpStepKind.Export)
			{
				// StringArg1 picks the output format. A value other than the three handled here
				// makes the export do nothing.
				if (action.StringArg1 == "xml")
				{
					string fileName = action.WriteFileName;
					if (fileName == null)
					{
						using (SaveFileDialog dialog = FormsUtils.GetSaveAsXMLDialog())
						{
							if (dialog.ShowDialog() != DialogResult.OK) throw new Exception("User canceled");
							fileName = dialog.FileName;
						}
					}

					// Writes the whole data set in the AxDataSet format; the "ms-xml" branch uses
					// the standard DataSet.WriteXml instead, and "txt" writes only the affected
					// table.
					acData.AxWriteXml(fileName, true);
				}
				else if (action.StringArg1 == "ms-xml")
				{
					string fileName = action.WriteFileName;
					if (fileName == null)
					{
						using (SaveFileDialog dialog = FormsUtils.GetSaveAsXMLDialog())
						{
							if (dialog.ShowDialog() != DialogResult.OK) throw new Exception("User canceled");
							fileName = dialog.FileName;
						}
					}

					acData.WriteXml(fileName);
				}
				else if (action.StringArg1 == "txt")
				{
					string fileName = action.WriteFileName;
					if (fileName == null)
					{
						using (SaveFileDialog dialog = FormsUtils.GetSaveAsTextDialog())
						{
							if (dialog.ShowDialog() != DialogResult.OK) throw new Exception("User canceled");
							fileName = dialog.FileName;
						}
					}

					acTable.WriteText(fileName, null);
				}
			}
			else if (action.Kind == BulkOpStepKind.Mailmerge)
			{
				string readFileName = action.ReadFileName;
				string writeFileName = action.WriteFileName;

				if (readFileName == null)
				{
					using (OpenFileDialog dialog = FormsUtils.GetOpenMergeableDialog("Choose Source"))
					{
						if (dialog.ShowDialog() != DialogResult.OK) throw new Exception("User canceled");
						readFileName = dialog.FileName;
					}
				}
				if (writeFileName == null)
				{
					using (SaveFileDialog dialog = new SaveFileDialog())
					{
						// The output dialog defaults to the template's extension, so choosing
						// "letter.rtf" as source suggests ".rtf" for the result.
						dialog.DefaultExt = Path.GetExtension(readFileName);
						if (dialog.ShowDialog() != DialogResult.OK) throw new Exception("User canceled");
						writeFileName = dialog.FileName;
					}
				}

				ProgressForm progressor = new ProgressForm();
				progressor.SetupAndShow(null, "Performing mailmerge", null, true, true);
				
				try
				{
					TextReportBuilder builder = TextReportBuilder.CreateFromFile(readFileName);

					builder.Build(acData, progressor);
					builder.SaveAs(writeFileName);
				}
				finally
				{
					// Runs in finally so the progress form is closed even when building or saving
					// the report throws.
					progressor.Finish();
				}                    
			}
			else if (action.Kind == BulkOpStepKind.Email)
			{
				string readFileName = action.ReadFileName;
				
				if (readFileName == null)
				{
					using (OpenFileDialog dialog = FormsUtils.GetOpenMergeableDialog("Choose Source"))
					{
						if (dialog.ShowDialog() != DialogResult.OK) throw new Exception("User canceled");
						readFileName = dialog.FileName;
					}
				}

				// read text.
				string templateText = File.ReadAllText(readFileName);

				// create merger
				TextMerger merger = new TextMerger(templateText);

				using (BulkEmailForm form = new BulkEmailForm())
				{
					// A false result means the e-mail form did not finish, and it is reported as a
					// cancellation.
					bool result = form.ShowDialog(caller, acTable, merger, action.AffectedColumnName, hintSink);

					if (!result) throw new Exception("Operation canceled while sending email");
				}
			}

				// actions that work with Fish table rows
			else
			{
				if (action.Kind == BulkOpStepKind.CreateFish)
				{
					AxPond pond;
					AxCompoundType type = this.getCompoundType(action.TypeName, out pond);

					// includeKey is false so a mapped key column cannot overwrite the key that
					// CreateFish assigned.
					List<BulkOpMapping> map = this.manifestMap(pond, type, action.ColumnMap, acTable, false);
					List<AxFieldInfo> fields = pond.GetFieldInfo(type);
					DataColumn keyCol = acTable.Columns[action.TypeName + ".key"];

					double rowsCount = acTable.Rows.Count;
					pond.WarnBulkSave(type, acTable.Rows.Count);
					int createCtr = -1;
					// progress feedback to user                
					ProgressForm progressor = new ProgressForm();
					
					try
					{
						progressor.SetupAndShow(null, "Creating records", null, false, true);

						foreach (DataRow row in acTable.Select(null, null, DataViewRowState.CurrentRows))
						{
							// The counter starts at -1, so the first row makes it 0 and progress
							// is shown at counts 1, 51, 101 and so on. With 200 rows, count 51
							// reports 51 / 200.0 = 0.255. rowsCount is a double, so the division
							// is not truncated to zero.
							if (++createCtr % 50 == 1)
							{
								progressor.ShowProgress(createCtr / rowsCount, null, null);
							}

							// make the new fish
							Hashtable fish = pond.CreateFish(type);
							// Read before copyRowToHash fills the hash, so it is the key assigned
							// by CreateFish.
							int newKey = (int)fish["key"];

							// stuff in the new column values
							this.copyRowToHash(row, fish, map, fields);
							pond.SaveFish(type, fish);

							// if the key column is present, also update the temporary table
							// and all temporary child tables so that their relations continue
							// to work.
							if (keyCol != null)
							{
								// update key
								row[keyCol] = newKey;

								// update all tables related to this one.
								foreach (DataRelation dr in acTable.ChildRelations)
								{
									// Only relations whose first parent column is this key column
									// are followed. Each child row's first child column then gets
									// the new key, so the rows stay linked after the temporary key
									// is replaced.
									if ((dr.ParentColumns.Length > 0) && (dr.ParentColumns[0] == keyCol))
									{
										foreach (DataRow childRow in row.GetChildRows(dr))
										{
											childRow[dr.ChildColumns[0]] = newKey;
										}
									}
								}
							}
						}
					}
					finally
					{
						progressor.Finish();
					}
				}
				else if (action.Kind == BulkOpStepKind.ModifyFish)
				{
					AxPond pond;
					AxCompoundType type = this.getCompoundType(action.TypeName, out pond);

					// includeKey is true here, so a mapped key column is copied into the fresh
					// hash. No other code in this branch puts a record key into the hash before
					// SaveFish.
					List<BulkOpMapping> map = this.manifestMap(pond, type, action.ColumnMap, acTable, true);
					List<AxFieldInfo> fields = pond.GetFieldInfo(type);

					double rowsCount = acTable.Rows.Count;
					pond.WarnBulkSave(type, acTable.Rows.Count);
					int modifyCtr = -1;

					// progress feedback to user                
					ProgressForm progressor = new ProgressForm();
					
					try
					{
						progressor.SetupAndShow(null, "Modifying records", null, false, true);

						foreach (DataRow row in acTable.Select(null, null, DataViewRowState.CurrentRows))
						{
							if (++modifyCtr % 50 == 1)
							{
								progressor.ShowProgress(modifyCtr / rowsCount, null, null);
							}

							Hashtable fish = new Hashtable();

							// stuff in the new column values
							this.copyRowToHash(row, fish, map, fields);
							pond.SaveFish(type, fish);
						}
					}
					finally
					{
						progressor.Finish();
					}
				}
				else if (action.Kind == BulkOpStepKind.DeleteFish)
				{
					AxPond pond;
					AxCompoundType type = this.getCompoundType(action.TypeName, out pond);

					// The key column is looked up by the pond's axis ID, the type name and ".key".
					// It must be Int32, because each key is cast to int before DeleteFish.
					DataColumn keyCol = acTable.Columns[pond.AxisID + "." + type.Name + ".key"];

					if (keyCol == null) throw new Exception("Cannot find key column for type " + action.TypeName);
					if (keyCol.DataType != typeof(Int32)) throw new Exception("Key column is the wrong type; must be Int32");

					double count = acTable.Rows.Count;
					pond.WarnBulkSave(type, acTable.Rows.Count);
					int ctr = -1;

					// progress feedback to user                
					ProgressForm progressor = new ProgressForm();
					
					try
					{
						progressor.SetupAndShow(null, "Deleting records", null, false, true);

						foreach (DataRow row in acTable.Select(null, null, DataViewRowState.CurrentRows))
						{
							if (++ctr % 50 == 1) progressor.ShowProgress(ctr / count, null, null);

							if (row.RowState != DataRowState.Deleted)
							{
								object keyObj = row[keyCol];
								// Rows whose key is not an Int32, such as DBNull, are skipped
								// without error.
								if (keyObj is Int32)
								{
									pond.DeleteFish(type, (int)keyObj);
								}
							}
						}
					}
					finally
					{
						progressor.Finish();
					}
				}

					// actions that have nothing to do with the Fish table row
				else
				{
					if (action.Kind == BulkOpStepKind.UserDefined)
					{
						// divvy up action name into name/qualifier and look up  script
						string nutName, qualifier;
						// OtherNut holds a qualified name that is split before the code nut is
						// looked up. The static method named by StringArg1 then gets the main
						// pond, the parameter shed and the whole data set.
						NutGroup.ParseQualifiedNutName(action.OtherNut, 
							out nutName, out qualifier);
						CodeNut nut = (CodeNut)nutGroup.GetNut(nutName, qualifier, typeof(CodeNut));
						CodeController controller = new CodeController(nut, nutGroup.MainPond);

						object returnValue;
						// A false return is treated as a cancellation and ends the step with an
						// exception.
						if (!controller.RunStatic(action.StringArg1, 
							new object[] {
								 nutGroup.MainPond, paramShed, acData},
								 out returnValue))
						{
							throw new Exception("Canceled by user");
						}
					}
				}
			}
		}

		private AxCompoundType getCompoundType(string typeName, out AxPond pond)
		{
			pond = nutGroup.MainPond;
			// The lookup starts at the main pond. Through the out parameter, pond may be replaced
			// with the pond the linked type belongs to, and callers use that pond for field info
			// and saves.
			AxCompoundType retVal = pond.GetLinkedAxisType(typeName, out pond);
			if (retVal == null) throw new Exception("Type not found: " + typeName);

			return retVal;
		}

		/// <summary>
		/// Keeps only the mappings whose data column exists in dt and whose field name exists in
		/// the type. "key" is dropped unless includeKey is set, and "^ver" is always dropped. A
		/// null map, or a result with no entries, throws.
		/// </summary>
		private List<BulkOpMapping> manifestMap(AxPond pond, AxCompoundType t, List<BulkOpMapping> map, AxDataTable dt, bool includeKey)
		{
			if (map == null) throw new Exception("Column mapping not set");

			// make a list to hold columns that are both specified and available. 
			List<BulkOpMapping> manifest = new List<BulkOpMapping>(map.Count);

			// look up all the field names in this type
			List<AxFieldInfo> fields = pond.GetFieldInfo(t);
									
			foreach (BulkOpMapping bops in map)
			{
				// make sure data column is in fact in the data set
				DataColumn dc = dt.Columns[bops.TempColumnName];
				if (dc != null)
				{
					// make sure field is in fact in type
					foreach (AxFieldInfo info in fields)
					{
						if (info.Name == bops.FieldName)
						{
							// ok, available
							if (includeKey || (info.Name != "key"))
							{
								// always exclude ^ver
								if (info.Name != "^ver")
								{
									manifest.Add(bops);
								}
							}
						}
					}
				}
			}

			if (manifest.Count == 0) throw new Exception("Column mapping resulted in no matches");

			return manifest;
		}

		/// <summary>
		/// Given a mapping and a data row, copy the row into a fish
		/// </summary>
		/// <param name="row"></param>
		/// <param name="fish"></param>
		/// <param name="map"></param>
		private void copyRowToHash(DataRow row, Hashtable fish, List<BulkOpMapping> map, List<AxFieldInfo> fields)
		{
			foreach (BulkOpMapping ccpm in map)
			{
				// find field info for the field name
				AxFieldInfo afi = null;
	
				foreach (AxFieldInfo info in fields)
				{
					if (info.Name == ccpm.FieldName)
					{
						afi = info;
						break;
					}
				}

				if (afi != null)
				{
					try
					{
						// Each value is converted to the field's ExtPrimitive before being stored.
						// A failed conversion is rethrown with the raw value and target type in
						// the message, and the original exception is kept as the inner one.
						object val = AxUtil.Convert(row[ccpm.TempColumnName], afi.ExtPrimitive);
						fish[ccpm.FieldName] = val;
					}
					catch (Exception e)
					{
						throw new Exception("Can't convert '" + row[ccpm.TempColumnName] + "' to " +
							AxUtil.PrimitiveToType(afi.ExtPrimitive), e);
					}
				}
			}
		}
	}
}
