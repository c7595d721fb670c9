/*
 * Loads the tables a fishnet describes into an AxDataSet of AxDataTables. Load works on a clone of
 * the net. It expands tables that are based on other fishnets, drops filters whose prompt is
 * inactive and verifies the net. Then, for each terminal table that no other terminal table loads
 * as a dependency, it runs optimizeSteps and then loadLastStep. loadLastStep pops a table's last
 * step, recursively loads the rest, and then applies that step: union, link, combine, aggregate or
 * a single-table transform. Typed tables whose steps need no multi-table work go through
 * SimpleLoad, which reads the local fish file and narrows records with indexes for the leading
 * fast and IN filters. The loader keeps its pond, locality flag, net and progress sink as shared
 * state, and LoadAll replaces the net before calling Load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Alrivio.Util;
using System.Windows.Forms;
using Alrivio.Local3;


namespace Alrivio.Data
{
	internal class Loader
	{
		/// <summary>
		/// Pond that every type, field list, index and linked type is resolved against.
		/// </summary>
		protected AxPond mainPond;
		/// <summary>
		/// Fixed in the constructor; decides between direct fish-file reads and building a net for
		/// Load, and SimpleLoad refuses to run when it is false.
		/// </summary>
		protected bool isLocal;
		/// <summary>
		/// Net that Load and SimpleLoad clone before changing anything; LoadAll overwrites it, so
		/// later Load calls on the same loader use the net LoadAll built.
		/// </summary>
		protected AxFishnet originalNet;
		/// <summary>
		/// May be null; every progress report is guarded by a null check.
		/// </summary>
		protected IProgressVisualizer progress;



		public Loader(AxPond apond, AxFishnet net, IProgressVisualizer progress)
		{
			mainPond = apond;
			isLocal = apond is AxLocalPond;
			originalNet = net;
            this.progress = progress;
		}


		/// <summary>
		/// Returns up to maxRows records of one type as a single-table data set, either read
		/// straight from the local file or through a one-table net passed to Load.
		/// </summary>
		public AxDataSet LoadAll(string typeName, int maxRows)
		{
			if (isLocal)
			{
				return loadAllLocal(typeName, maxRows);
			}

			AxFishnet fish = new AxFishnet();
			// The table is named "<AxisID>.<typeName>", the same form loadAllLocal uses, so
			// callers see the same table name on either path.
			AxTypedTableDef typedef = new AxTypedTableDef(fish, mainPond.AxisID + "." + typeName);
			fish.AllTables.Add(typedef);
			typedef.MaxBaseRows = maxRows;
			originalNet = fish;

			// All of Load's arguments are null here; that works because the net holds a single
			// typed table def, so no fishnet expansion needs a locator and no filter prompt is
			// removed.
			return Load(null, (IFishnetLocator)null, (IPreloadedDataLocator)null, null);
		}


		/// <summary>
		/// Builds one column per field info in field order, then copies record values by position.
		/// Column i therefore takes recData[i], and the column order must match the order of the
		/// record layout.
		/// </summary>
		protected AxDataSet loadAllLocal(string typeName, int maxRows)
		{
			AxLocalPond localPond = (AxLocalPond)mainPond;
			AxCompoundType linkedFrom = mainPond.GetLocalAxisType(typeName);
			if (linkedFrom == null)
				throw new Exception("Loader.LoadAll: unknown type");
			List<AxFieldInfo> finfos = mainPond.GetFieldInfo(linkedFrom);
			string tableName = mainPond.AxisID + "." + typeName;
			AxDataTable table = new AxDataTable(tableName);

			foreach (AxFieldInfo fi in finfos)
			{
				DataColumn col = propertyToDataColumn(tableName + "." + fi.Name, mainPond, fi.Property, fi.ExtPrimitive);
				table.Columns.Add(col);
			}


			// With no reader, numRecords stays 0 and the result is an empty table still marked as
			// a complete load.
			RecListReader recReader = localPond.FishFile.GetReader(linkedFrom);
			table.IsCompleteLoad = true;
			int count = 0;
			int numRecords = 0;
			if (recReader != null)  numRecords = recReader.RecordCount();
			for (int r = 0; r < numRecords; r++)
			{
				// Progress is reported every 100 record positions as a fraction; for example,
				// position 300 of 1200 reports 0.25.
				if (progress != null && r % 100 == 0)  progress.ShowProgress((double)r / numRecords, "Loading record", null);

				object[] recData = recReader.LoadRecord(r);
				// Empty record slots are skipped and do not count toward maxRows.
				if (recData == null)  continue;
				count++;


				/* copy, allocating strings and blobs as we go */
				DataRow row = table.NewRow();
				for (int i = 0; i < table.Columns.Count; i++)
				{
					// String and blob fields arrive as integer heap offsets. A positive offset is
					// read from the heap, and zero or less becomes an empty string or an empty
					// byte array, since the columns do not accept DBNull.
					if (table.Columns[i].DataType == typeof(string) && recData[i] is int)
					{
						int stringDest = (int)recData[i];
						if (stringDest > 0)  row[i] = recReader.GetHeapString(stringDest);
						else  row[i] = "";
					}
					else if (table.Columns[i].DataType == typeof(byte[]) && recData[i] is int)
					{
						int blobDest = (int)recData[i];
						if (blobDest > 0)  row[i] = recReader.GetHeapBlob(blobDest);
						else  row[i] = new byte[0];
					}
					else
					{
						row[i] = recData[i];
					}
				}
				table.Rows.Add(row);

				// The limit is tested after the row is added, so with maxRows 50 the 50th row is
				// kept, the load stops there and the table is flagged incomplete.
				if (count >= maxRows)
				{
					table.IsCompleteLoad = false;  break;
				}
			}

			// Commits the added rows so they read as Unchanged rather than Added before the table
			// is handed out.
			table.AcceptChanges();
			table.RowsLoaded = count;
			AxDataSet ds = new AxDataSet();
			ds.DataSetName = table.TableName;
			ds.Tables.Add(table);
			return ds;
		} /* loadAllLocal */



		/// <summary>
		/// Decides whether one row satisfies one filter step. Fast filters compare a single column
		/// against a lower bound ('-' open, '[' inclusive, '(' exclusive, '$' starts-with) and an
		/// upper bound ('-' open, ']' inclusive, ')' exclusive). IN filters test membership in a
		/// list. Complex filters evaluate an expression. Any other filter kind throws.
		/// </summary>
		protected bool rowPassesFilter(AxDataTable table, DataRow row, AxFilterTableStep fstep, AxParameterShed paramShed)
		{
			if (fstep is AxFastFilterTableStep)
			{
				AxFastFilterTableStep filter = (AxFastFilterTableStep)fstep;
				AxFieldInfo fi0 = filter.UsedColumns[0];
				object lowerVal = null;
				// The row value's runtime type decides what the literal bounds are converted to,
				// so the literal text is compared as the same type as the column.
				object val = row[fi0.Name];

				// an open end ('-') has no value to convert, as in loadKeyList
				if (filter.Operator == '-')
				{
				}
				else if (filter.Parameter == null)
				{
					try
					{
						// A literal that cannot be converted to the column's type fails the whole
						// filter with a type error instead of rejecting just this row.
						lowerVal = AxUtil.Convert(filter.Value, val.GetType());
					}
					catch
					{
						throw new Exception("Value " + filter.Value + " is not the correct type");
					}
				}
				else
				{
					// A named parameter supplies the bound as its single value, without any
					// conversion to the column type.
					AxParameter p = paramShed.Get(filter.Parameter, true);
					lowerVal = p.SingleValue;
				}

				object upperVal = null;
				if (filter.Operator2 == '-')
				{
				}
				else if (filter.Parameter2 == null)
				{
					try
					{
						upperVal = AxUtil.Convert(filter.Value2, val.GetType());
					}
					catch
					{
						throw new Exception("Value " + filter.Value2 + " is not the correct type");
					}
				}
				else
				{
					AxParameter p2 = paramShed.Get(filter.Parameter2, true);
					upperVal = p2.SingleValue;
				}

				// Starts-with returns at once and ignores the upper bound. For example, val
				// "Smithers" and bound "smi" are both uppercased, and "SMITHERS" starts with
				// "SMI", so the row passes.
				if (filter.Operator == '$')
				{
					if (!(val is string) || !(lowerVal is string))
						throw new Exception("The 'starts with' operator only works on string data");

					/* uppercase for case insensitivity */
					return ((string)val).ToUpper().StartsWith(((string)lowerVal).ToUpper());
				}
				// '[' rejects values below the bound and '(' also rejects an equal value; with a
				// bound of 10, a value of 10 passes '[' but fails '('.
				if (filter.Operator == '[' || filter.Operator == '(')
				{
					if (lowerVal == null)
						throw new Exception("Expected nonnull lower bound in fast filter");

					if (filter.Operator == '[')
					{
						if (((IComparable)val).CompareTo(lowerVal) < 0)
							return false;
					}
					else if (filter.Operator == '(')
					{
						if (((IComparable)val).CompareTo(lowerVal) <= 0)
							return false;
					}
				}
				// Same test for the upper end: ']' rejects values above the bound and ')' also
				// rejects an equal value.
				if (filter.Operator2 == ']' || filter.Operator2 == ')')
				{
					if (upperVal == null)
						throw new Exception("Expected nonnull upper bound in fast filter");

					if (filter.Operator2 == ']')
					{
						if (((IComparable)val).CompareTo(upperVal) > 0)
							return false;
					}
					else if (filter.Operator2 == ')')
					{
						if (((IComparable)val).CompareTo(upperVal) >= 0)
							return false;
					}
				}

				/* all conditions satisfied */
				return true;
			}

			// A parameter's list is searched linearly with Equals, so the values must have the
			// same runtime type as the column value. Literal Values are searched with
			// Array.BinarySearch, which needs them sorted in default comparer order; UniqueValues
			// produces them that way.
			if (fstep is AxInFilterTableStep)
			{
				AxInFilterTableStep ifilter = (AxInFilterTableStep)fstep;
				AxFieldInfo fi = ifilter.UsedColumns[0];
				object val = row[fi.Name];

				if (ifilter.Parameter != null)
				{
					AxParameter p = paramShed.Get(ifilter.Parameter, true);
					ArrayList possibles = p.MultiValue;
					foreach (object possible in possibles)
					{
						if (possible.Equals(val))
							return true;
					}
					return false;
				}
				else
				{
					object[] possibles = ifilter.Values;
					int pos = Array.BinarySearch(possibles, val);
					return pos >= 0;
				}
			}

			// The table caches the parsed expression and supplies the current row and parameters
			// to it through its context properties, which must be set before Calc runs.
			if (fstep is AxComplexFilterTableStep)
			{
				AxComplexFilterTableStep cfStep = (AxComplexFilterTableStep)fstep;
				Expr expr = table.GetReusableExpression(cfStep.Expression);
				table.ExprContextRow = row;
                table.ExprContextParams = paramShed;
				object result = expr.Calc();
				// A bool result is used as is, and an int or long result passes when it is
				// nonzero; any other result type is an error.
				if (result is bool)  return (bool)result;
				if (result is int)  return (int)result != 0;
				if (result is long)  return (long)result != 0;

				throw new Exception("Filter: returns wrong type: " + cfStep.Expression);
			}

			throw new Exception("internal: invalid filter in RowPassesFilter");

		} // RowPassesFilter



		/// <summary>
		/// Maps a field to a non-nullable DataColumn and returns null when the primitive has no
		/// .NET type. The caption is the property prompt, or the name when there is no property.
		/// Axis, display type, type, reference and uppercase flags are stored as column properties.
		/// </summary>
		protected DataColumn propertyToDataColumn(string name, AxPond pond, AxProperty prop, AxPrimitive pt)
		{
			Type type = AxUtil.PrimitiveToType(pt);
			if (type == null)  return null;

			DataColumn col = new DataColumn(name, type);
			col.AllowDBNull = false;

			col.Caption = (prop == null ? name : prop.Prompt);

			if (type == typeof(string) && prop != null)
				col.MaxLength = prop.MaxLength;

			if (pond != null)
				AxDataTable.SetColumnProperty(col, "axisid", pond.AxisID);

            if (prop != null)
            {
                AxDataTable.SetColumnProperty(col, "dtype", prop.DisplayTypeName);
                AxDataTable.SetColumnProperty(col, "type", prop.TypeName);

                if (prop.IsReference)
                    AxDataTable.SetColumnProperty(col, "ref", "Y");

                if (prop.UpperCase)
                    AxDataTable.SetColumnProperty(col, "case", "U");
            }
			// The default is the primitive's conversion of an empty string, which matters because
			// the column rejects DBNull and rows created by union or combine leave some columns
			// unset.
			col.DefaultValue = AxUtil.Convert("", pt);

			// Key columns get a default of 0 in place of the converted empty string, and
			// SetReadOnly is applied to them.
			if (name.EndsWith(".key"))
			{
				AxDataTable.SetReadOnly(col, false, true);
				col.DefaultValue = 0;
			}

			return col;

		} // propertyToDataColumn




		/// <summary>
		/// Perform a load operation on the supplied AxFishnet and return the results.
		/// It's important to specify the parameters, because the AxFishnet may be
		/// entirely dependent on the parameters (as in a form that asks the user for
		/// the parameters).
		/// </summary>
		public AxDataSet Load(AxParameterShed paramShed, IFishnetLocator locator, IPreloadedDataLocator preloader, string[] inactivePrompts)
		{
			// Null only when the constructor received no net and LoadAll was not called.
			if (originalNet == null)
				throw new Exception("No fishnet supplied to Loader");

			/* We'll make a local copy because we expand the base tables
			 * of the AxFishnet, and other parts of the program expect
			 * the original net to stay unchanged. */
			AxFishnet net = originalNet.Clone();

			// Each pass of the loop expands one fishnet-based table def, so any net needing more
			// than 20 expansions is rejected the same way as a real loop.
			int iterLimit = 0;

			/* logically expand fishnet table defs into the tables of the
			 * nets they are based on. It's possible (though inadvisable)
			 * to create a logical loop: a table that is based on itself. */
			while (true)
			{
				if (++iterLimit > 20)
					throw new Exception("Logical loop found: a table is based on itself, perhaps indirectly.");

				AxFishnetTableDef btd = null;
				// Iterates over a snapshot and stops at the first fishnet-based def. The base def
				// that replaces it can itself be fishnet-based, and a later pass expands it.
				foreach (AxTableDef td in net.AllTables.ToArray())
				{
					if (td is AxFishnetTableDef)
					{
						btd = (AxFishnetTableDef)td;
						break;
					}
				}
				if (btd == null)
					break;

				copyBaseSteps(net, btd, locator, preloader, paramShed);
			}

			/* Remove inactive filters, if any are specified */
			if (inactivePrompts != null)
			{
				// Filter steps whose Prompt matches an inactive prompt are removed. Walking the
				// steps backwards keeps RemoveAt from shifting the steps that have not been
				// checked yet.
				foreach (AxTableDef td in net.AllTables)
				{
					for (int i = td.Steps.Count - 1; i >= 0; i--)
					{
						if (td.Steps[i] is AxFilterTableStep)
						{
							AxFilterTableStep fstep = (AxFilterTableStep)td.Steps[i];
							for (int j = inactivePrompts.Length - 1; j >= 0; j--)
							{
								if (inactivePrompts[j].Equals(fstep.Prompt))
								{
									td.Steps.RemoveAt(i);
									break;
								}
							}
						}
					}
				}
			}

			// Verify sees the net in its final shape, after expansion and filter removal.
			net.Verify(mainPond, locator, preloader, paramShed, 0);

			AxDataSet ds = new AxDataSet();

			// A terminal table listed among another terminal table's dependentTables is dropped
			// from this list, because loading the table that lists it loads it through the
			// non-persistent branch of loadLastStep.
			List<AxTableDef> terminalTables = net.GetTerminalTables();
			List<AxTableDef> potentialTerminalTables = new List<AxTableDef>(terminalTables);
			foreach (AxTableDef efta in terminalTables)
			{
				if (efta.dependentTables != null)
				{
					foreach (AxTableDef dftd in efta.dependentTables)
					{
						potentialTerminalTables.Remove(dftd);
					}
				}
			}

			// loadLastStep returns at once for a table already in the data set, so a table reached
			// by two paths is loaded once.
			foreach (AxTableDef efta in potentialTerminalTables)
			{
				optimizeSteps(net, efta, paramShed);
				loadLastStep(net, paramShed, efta, ds, preloader);
			}

			// Tables marked as consumed by another table were only inputs and are taken out of the
			// result by name.
			foreach (AxTableDef td in net.AllTables)
			{
				/* remove certain tables */
				if (td.consumedByTable != null)
				{
					if (ds.Tables.Contains(td.Name))
						ds.Tables.Remove(td.Name);
				}
			}

			// Commits all changes; rows that filter steps marked deleted are physically removed at
			// this point.
			ds.AcceptChanges();

			foreach (AxDataTable atab in ds.Tables)
				atab.SetUnkeyedReadOnly();

			return ds;

		} // Load



		/// <summary>
		/// Reorders and trims a table def's steps in place before it is loaded. It moves fast and
		/// IN filters as early as their column allows, drops columns no later step needs, and
		/// deletes calc steps whose result column was trimmed away.
		/// </summary>
		protected void optimizeSteps(AxFishnet net, AxTableDef td, AxParameterShed paramShed)
		{
			/* We're free to reorder TableDef steps to make things more efficient. */

			bool trash = false;
			// The flag FinishSweep sets through ref is discarded here.
			td.FinishSweep(ref trash, paramShed);


			/* move fast filters and IN filters as early as possible */
			List<AxTableStep> eligibleFilters = new List<AxTableStep>();
			// The eligible filters are collected first because the loop below moves steps inside
			// td.Steps.
			foreach (AxTableStep step in td.Steps)
			{
				if (step is AxFastFilterTableStep || step is AxInFilterTableStep)
				{
					eligibleFilters.Add(step);
				}
			}

			foreach (AxFilterTableStep filter in eligibleFilters)
			{
				int stepPos = td.Steps.IndexOf(filter);
				if (stepPos == 0)  continue;

				AxFieldInfo fi = filter.UsedColumns[0];
				// For a base column the filter may move to position 0. For a computed column,
				// minPos becomes one past the first step whose ResultColumns contain the field.
				int minPos = 0;

				/* as an optimization in cases where the column for this
				 * filter refers to a base column, and not a computed
				 * column, there is no purpose in moving the filter all
				 * the way down, since we're going to use an index against
				 * the base file anyway. */
				if (td.BaseColumns.IndexOf(fi) == -1)
				{
					/* make sure the minPos is greater than where the field
					 * is first generated */
					bool found = false;
					for (int i = 0; i < td.Steps.Count; i++)
					{
						if (td.Steps[i].ResultColumns.IndexOf(fi) >= 0)
						{
							minPos = i + 1;
							found = true;
							break;
						}
					}
					if (!found)  throw new Exception("internal 30091");
				}

				// Scans backwards from just above the filter; the nearest multi-table step caps
				// minPos just after it. For example, steps [Calc, Link, Sort, Filter] on a base
				// column give minPos 2, so the order becomes [Calc, Link, Filter, Sort].
				for (int j = stepPos - 1; j >= minPos; j--)
				{
					/* we can't pass the filter above a MultiTableStep */
					if (td.Steps[j] is AxMultiTableStep)
					{
						minPos = j + 1;
						break;
					}
				}

				/* move the filter up */
				if (minPos < stepPos)
				{
					// minPos is below stepPos, so removing the filter first does not shift the
					// insert position.
					td.Steps.RemoveAt(stepPos);
					td.Steps.Insert(minPos, filter);
				}
			}

			/* remove unnecessary columns to reduce memory storage and shuffling
			 * in inefficient table transforms like Sort and Link */
			for (int i = td.Steps.Count - 2; i >= 0; i--)
			{
				AxTableStep step = td.Steps[i];
				AxTableStep nextStep = td.Steps[i + 1];

				for (int j = step.ResultColumns.Count - 1; j >= 0; j--)
				{
					AxFieldInfo col = step.ResultColumns[j];
					if (nextStep.ResultColumns.IndexOf(col) >= 0)
						continue; // it's still there, keep it

					if (nextStep.UsedColumns != null && nextStep.UsedColumns.IndexOf(col) >= 0)
						continue; // we still need it for the next step

					step.ResultColumns.RemoveAt(j);
				}
			}
			// The base columns are trimmed against the first step the same way, so SimpleLoad
			// reads fewer fields.
			if (td.Steps.Count > 0)
			{
				/* We can trim off BaseColumns that aren't part of any
				 * step's ResultColumns and aren't UsedColumns of
				 * the very first step */
				AxTableStep firstStep = td.FirstStep;
				for (int j = td.BaseColumns.Count - 1; j >= 0; j--)
				{
					AxFieldInfo col = td.BaseColumns[j];
					if (firstStep.ResultColumns.IndexOf(col) >= 0)
						continue; // it's still there, keep it

					if (firstStep.UsedColumns != null && firstStep.UsedColumns.IndexOf(col) >= 0)
						continue; // we still need it for the first step

					td.BaseColumns.RemoveAt(j);
				}
			}


			/* delete calc steps whose result column isn't used in the final
			 * result, to avoid unnecessary processing. */
			for (int i = td.Steps.Count - 1; i >= 0; i--)
			{
				AxTableStep step = td.Steps[i];

				if (step is AxCalcTableStep)
				{
					bool usedFlag = false;
					string formula = ((AxCalcTableStep)step).Formula;
					try
					{
						string columnName = formula.Split(AxUtil.SPLITBY_EQUALS, 2)[0].Trim();
						foreach (AxFieldInfo fi in step.ResultColumns)
						{
							if (fi.Name.Equals(columnName))
							{
								usedFlag = true;  break;
							}
						}
					}
					catch { }
					if (!usedFlag)  td.Steps.RemoveAt(i);
				}
			}

		} // optimizeSteps



		/// <summary>
		/// Returns the index in ds of td's loaded table. This pops td's last step and recursively
		/// loads what remains, so td.Steps loses those steps permanently.
		/// </summary>
		protected int loadLastStep(AxFishnet net, AxParameterShed paramShed, AxTableDef td, AxDataSet ds, IPreloadedDataLocator preloader)
		{
			// A table already present under this name, for example one loaded as a dependency, is
			// reused instead of loaded again.
			int index = ds.Tables.IndexOf(td.Name);
			if (index >= 0)  return index;


			// Only steps other than Filter, Narrow, Calc and an aggregate without retained details
			// set computedResult. For example, [Filter, Sort] sets it, so Sort is popped first,
			// and the remaining [Filter] then goes to SimpleLoad.
			bool computedResult = false;
			foreach (AxTableStep step in td.Steps)
			{
				if (step is AxFilterTableStep || step is AxNarrowTableStep || step is AxCalcTableStep ||
					(step is AxAggregateTableStep && !((AxAggregateTableStep)step).RetainDetails))
					continue;

				computedResult = true;
			}

			/* empty tables are only created as the inputs to a "concat" table */
			if (!td.Persistent && td.Steps.Count == 0)
			{
				if (td.dependentTables == null || td.dependentTables.Count == 0)
					throw new Exception("a non-persistent table must have dependencies");

				foreach (AxTableDef btd in td.dependentTables.ToArray())
				{
					optimizeSteps(net, btd, paramShed);
					loadLastStep(net, paramShed, btd, ds, preloader);
				}
				index = ds.Tables.IndexOf(td.Name);
				if (index < 0)
					throw new Exception("a dependent table of a non-persistent table failed to load the non-persistent table");

				return index;
			}

			/* Sequence table is a special case. */
			if (td.Steps.Count == 0 && td is AxSequenceTableDef)
			{
				AxSequenceTableDef stab = (AxSequenceTableDef)td;

				// Evaluate RangeStart and RangeEnd.
				AxDataTable exprShim = new AxDataTable("dummy");
                exprShim.ExprContextParams = paramShed;
                Expr startExpr = exprShim.GetReusableExpression(stab.RangeStartExpr);
				Expr endExpr = exprShim.GetReusableExpression(stab.RangeEndExpr);
				object startExprVal = startExpr.Calc();
				object endExprVal = endExpr.Calc();

				AxDataTable sTable;
				if (stab.Primitive == AxPrimitive.INT32)
				{
					// INT32 ends go through Convert.ToInt32, while DATE ends must already evaluate
					// to AxDate values.
					int low = Convert.ToInt32(startExprVal);
					int high = Convert.ToInt32(endExprVal);
					sTable = SequenceGenerator.Generate(stab.Name, stab.ColumnName, low, high, stab.StepValue);
				}
				else if (stab.Primitive == AxPrimitive.DATE)
				{
					if (!(startExprVal is AxDate) || !(endExprVal is AxDate))
					{
						throw new Exception("Date sequence expression must evaluate to a date");
					}

					AxDate low = (AxDate)startExprVal;
					AxDate high = (AxDate)endExprVal;
					sTable = SequenceGenerator.Generate(stab.Name, stab.ColumnName, low, high, stab.StepValue);
				}
				else
				{
					throw new Exception("Sequence must be INT32 or DATE");
				}

				ds.Tables.Add(sTable);
				return ds.Tables.Count - 1;
			} // sequence tables

			/* Preloaded table is a special case. The data is supplied by an
			 * external locator provided by the object that is running the
			 * query, so we delegate the source table handling to it. */
			if (td.Steps.Count == 0 && td is AxPreloadedTableDef)
			{
				AxPreloadedTableDef pttd = (AxPreloadedTableDef)td;
				AxDataSet dataSet = preloader.LocateDataSet(pttd.PreloadedDataName, true);
				ds.Merge(dataSet);

				return ds.Tables.IndexOf(td.Name);
			}

			// A typed table whose steps are all simple is copied into a fresh one-table net that
			// shares the parameters. Its remaining steps are copied as references, so SimpleLoad
			// on the pond that owns the type can run them.
			if (!computedResult && td is AxTypedTableDef)
			{
				AxFishnet net2 = new AxFishnet();
				AxTableDef atd = td.Clone(net2, false);
				atd.Steps.AddRange(td.Steps);
				net2.AllTables.Add(atd);
				net2.Params = net.Params;

				AxPond pond;
				AxCompoundType axType = mainPond.GetLinkedAxisType(((AxTypedTableDef)atd).AxisType, out pond);

				if (axType == null)
					throw new Exception("LoadLastStep could not find Axis ID " + ((AxTypedTableDef)atd).AxisType);

                AxDataTable dataTab;
				// The recursive Loader is used only when the linked type lives in this same local
				// pond; any other pond loads through its own SimpleLoad.
				if (isLocal && object.ReferenceEquals(mainPond, pond))
				{
					Loader loader = new Loader(mainPond, net2, progress);
					dataTab = loader.SimpleLoad(paramShed);
				}
				else
				{
					dataTab = pond.SimpleLoad(net2, paramShed, progress);
				}


				ds.Tables.Add(dataTab);
	
				return ds.Tables.Count - 1;
			}

			/* begin special cases that we farm out to other functions */
			/* pop last step */
			int sPos = td.Steps.Count - 1;
			AxTableStep lastStep = td.Steps[sPos];
			td.Steps.RemoveAt(sPos);


			// Rows of the other table are appended to this table, copying only the columns whose
			// names occur in both; other columns keep their defaults.
			if (lastStep is AxUnionTableStep)
			{
				int myBaseIndex = loadLastStep(net, paramShed, td, ds, preloader);
				DataTable myTable = ds.Tables[myBaseIndex];

				AxUnionTableStep unionStep = (AxUnionTableStep)lastStep;
				AxTableDef otherTableDef = net.TableByName(unionStep.OtherTable);
				optimizeSteps(net, otherTableDef, paramShed);
				int otherBaseIndex = loadLastStep(net, paramShed, otherTableDef, ds, preloader);
				DataTable otherTable = ds.Tables[otherBaseIndex];


				/* Remove the other table from the DataSet because it's just going to
				 * serve as the origin of the concatenated rows. */
				ds.Tables.RemoveAt(otherBaseIndex);


				// Pairs of ordinals for columns common to both tables. For example, mine [a,b,c]
				// and other [c,a] give myOrdinals [0,2] and otherOrdinals [1,0], with numCommon 2,
				// and column b takes its default.
				int[] myOrdinals = new int[myTable.Columns.Count];
				int[] otherOrdinals = new int[myTable.Columns.Count];
				int numCommon = 0;
				foreach (DataColumn myCol in myTable.Columns)
				{
					DataColumn otherCol = otherTable.Columns[myCol.ColumnName];
					if (otherCol != null)
					{
						myOrdinals[numCommon] = myCol.Ordinal;
						otherOrdinals[numCommon++] = otherCol.Ordinal;
					}
				}

				foreach (DataRow otherRow in otherTable.Rows)
				{
					DataRow row = myTable.NewRow();
					for (int i = 0; i < numCommon; i++)
						row[myOrdinals[i]] = otherRow[otherOrdinals[i]];

					myTable.Rows.Add(row);
				}

				return myBaseIndex;
			}


			// Loads the master table, restricts the detail table to rows whose link values occur
			// in the master, and relates the two tables through a DataRelation.
			if (lastStep is AxLinkTableStep)
			{
				AxLinkTableStep linkStep = (AxLinkTableStep)lastStep;
				int basePos = loadLastStep(net, paramShed, td, ds, preloader);
				DataTable bt = ds.Tables[basePos];
				DataColumn[] btCols = dataColumnsByName(linkStep.MyColumns, bt);

				AxTableDef rightTable = net.TableByName(linkStep.OtherTable);
				string[] rtColnames = AxUtil.SplitTrimCommaDelimString(linkStep.OtherColumns);
				// Master and detail must name the same number of link columns, because they are
				// paired by position.
				if (rtColnames.Length != btCols.Length)
					throw new Exception("can't load a linked table because the number of columns named in the master table is not the same as the number in the detail table");

				int zi = -1;
				foreach (DataColumn col in btCols)
				{
					zi++;
					// One IN filter is added per link column, with the master's sorted distinct
					// values. The detail table is then optimized so these filters can move to the
					// index phase.
					object[] possibleValues = UniqueValues(bt, col.Ordinal);
					AxInFilterTableStep inFilter = new AxInFilterTableStep(td);
                    inFilter.FilterColumn = rtColnames[zi];
					inFilter.Values = possibleValues;
					rightTable.Steps.Add(inFilter);
				}
				optimizeSteps(net, rightTable, paramShed);
				int rtPos = loadLastStep(net, paramShed, rightTable, ds, preloader);
				DataTable rt = ds.Tables[rtPos];

				/* sort the two tables, and remove any rows that don't join */
				DataColumn[] rtCols = dataColumnsByName(linkStep.OtherColumns, rt);

				// The per-column IN filters still admit key combinations that the master lacks, so
				// with several link columns both sorted row sets are merged and detail rows
				// without a matching master key are removed.
				if (btCols.Length > 1)
				{
					DataRow[] btRows = bt.Select(null, linkStep.MyColumns);
					DataRow[] rtRows = rt.Select(null, linkStep.OtherColumns);

					int rtRowPos = 0;
					int rtRowsCount = rtRows.Length;

					int btRow = 0;
					int btRowsCount = btRows.Length;
					// Master keys (1,A),(2,B) and detail keys (1,A),(1,B),(2,B): (1,A) matches and
					// is kept; (1,B) is greater, so the master advances; (1,B) is now smaller and
					// is removed; (2,B) matches and is kept.
					while (rtRowPos < rtRowsCount)
					{
						DataRow thisBT = btRows[btRow];
						DataRow thisRT = rtRows[rtRowPos];

						int multiKeyComp = 0;
						for (int k = 0; k < btCols.Length; k++)
						{
							multiKeyComp = ((IComparable)thisRT[rtCols[k]]).CompareTo(thisBT[btCols[k]]);
							if (multiKeyComp != 0)  break;
						}

						if (multiKeyComp < 0)
						{
							/* this row can't be used, get rid of it */
							rt.Rows.Remove(thisRT);
							rtRowPos++;
						}
						else if (multiKeyComp > 0)
						{
							/* everything left in rt can be removed, move to the next
							 * base record */
							if (++btRow >= btRowsCount)
							{
								while (rtRowPos < rtRowsCount)
								{
									rt.Rows.Remove(rtRows[rtRowPos++]);
								}
							}
						}
						else
						{
							/* they're equal, that's all we wanted to know */
							rtRowPos++;
						}
					}
				}

				// The relation goes from the master columns (parent) to the detail columns
				// (child), and basePos refers to the master table.
				ds.Relations.Add(btCols, rtCols);
				return basePos;
			} /* link table implementation */


			// Joins the other (import) table's columns onto this (export) table. Each export row
			// gets one copy per matching import row, and with ExcludeNonMatchingLeft, export rows
			// without a match are dropped. Before loading, one side is narrowed with IN filters
			// built from the other side's distinct values.
			if (lastStep is AxCombineTableStep)
			{
				AxCombineTableStep combStep = (AxCombineTableStep)lastStep;

				/* There are three stages:
				 * 1 - Cull the export table
				 * 2 - Cull the import table
				 * 3 - Combine them
				 */

				/* 1 - Cull the export table */
				string[] exportTableColrefs = AxUtil.SplitTrimCommaDelimString(combStep.MyColumns);
				AxTableDef importTabdef = net.TableByName(combStep.OtherTable);
				string[] importColrefs = AxUtil.SplitTrimCommaDelimString(combStep.OtherColumns);

				if (importColrefs.Length != exportTableColrefs.Length)
					throw new Exception("can't load a combined table because the number of columns named in the left table is not the same as the number in the right table");

				AxDataTable exportTableTemp;
				int exportPos;
				DataColumn[] exportCols;
				AxDataTable importTableTemp;
				int importTableTempPos;
				DataColumn[] importCols;

				// When unmatched export rows are dropped and td has no fast filter of that exact
				// type, the import table loads first and its values filter the export table.
				// Otherwise the export table loads first and filters the import table.
				if (combStep.ExcludeNonMatchingLeft && !tableDefHasStepType(td, typeof(AxFastFilterTableStep)))
				{
					optimizeSteps(net, importTabdef, paramShed);
					importTableTempPos = loadLastStep(net, paramShed, importTabdef, ds, preloader);
					importTableTemp = (AxDataTable)ds.Tables[importTableTempPos];
					importCols = dataColumnsByName(combStep.OtherColumns, importTableTemp);

					int j = -1;
					foreach (DataColumn thiscol in importCols)
					{
						j++;
						object[] possibleValues = UniqueValues(importTableTemp, thiscol.Ordinal);

						AxInFilterTableStep inFilter = new AxInFilterTableStep(td);
						inFilter.FilterColumn = exportTableColrefs[j];
						inFilter.Values = possibleValues;
						// These IN filters follow the popped combine step, so the recursive load
						// either hands them to SimpleLoad or pops and applies them itself.
						// SweepLast runs after each one is added.
						td.Steps.Add(inFilter);
						td.SweepLast(paramShed);
					}
					exportPos = loadLastStep(net, paramShed, td, ds, preloader);
					exportTableTemp = (AxDataTable)ds.Tables[exportPos];
					exportCols = dataColumnsByName(combStep.MyColumns, exportTableTemp);
				}
				else
				{
					exportPos = loadLastStep(net, paramShed, td, ds, preloader);
					exportTableTemp = (AxDataTable)ds.Tables[exportPos];
					exportTableColrefs = AxUtil.SplitTrimCommaDelimString(combStep.MyColumns);
					exportCols = dataColumnsByName(combStep.MyColumns, exportTableTemp);

					int j = -1;
					foreach (DataColumn thiscol in exportCols)
					{
						j++;
						object[] possibleValues = UniqueValues(exportTableTemp, thiscol.Ordinal);

						AxInFilterTableStep inFilter = new AxInFilterTableStep(td);
						inFilter.FilterColumn = importColrefs[j];
						inFilter.Values = possibleValues;
						importTabdef.Steps.Add(inFilter);
					}

					optimizeSteps(net, importTabdef, paramShed);
					importTableTempPos = loadLastStep(net, paramShed, importTabdef, ds, preloader);
					importTableTemp = (AxDataTable)ds.Tables[importTableTempPos];
					importCols = dataColumnsByName(combStep.OtherColumns, importTableTemp);
				}

				/* the table is usually going to be read-only at this point in any case,
				 * but this step makes sure that the "Read-only" flag is cleared before
				 * we mess with the columns in the code below */
				foreach (DataColumn dc in exportTableTemp.Columns)
					AxDataTable.SetReadOnly(dc, false, true);

				/* all the data from importTableTemp is going into exportTableTemp. At
				 * the end of the Combine phase, the importTableTemp will go away because
				 * it's only an intermediate step. But first we need to move the columns
				 * over... */
				ds.Tables.RemoveAt(importTableTempPos);
				DataRow[] rowsImportTable = importTableTemp.Select(null, combStep.OtherColumns);
				// Import columns are appended after the export table's existing columns, so import
				// column k becomes column leftColCount + k, which the copy loop below relies on.
				int leftColCount = exportTableTemp.Columns.Count;
				foreach (DataColumn itc in importTableTemp.Columns)
				{
					// Each copied column takes the name, type, caption, extended properties and
					// default value of its source.
					DataColumn newCol = new DataColumn(itc.ColumnName, itc.DataType);
					newCol.Caption = itc.Caption;
					foreach (object key in itc.ExtendedProperties.Keys)
					{
						newCol.ExtendedProperties[key] = itc.ExtendedProperties[key];
					}
					newCol.DefaultValue = itc.DefaultValue;
					exportTableTemp.Columns.Add(newCol);
				}

				// Rows are selected after the new columns exist. Rows added later for extra
				// matches are not in this array and are not revisited.
				DataRow[] rowsExportTable = exportTableTemp.Select(null, combStep.MyColumns);

				int leftPos = 0, rightMax = rowsImportTable.Length;
				int leftMax = rowsExportTable.Length;

				List<DataRow> badRows = new List<DataRow>();

				// Despite its name, leftPos indexes the sorted import rows. For export keys
				// [1,1,2] and import keys [1,1,3], both export 1s collect import rows 0 and 1; for
				// export 2 the walk passes the 1s, stops at 3 and finds no match.
				for (int i = 0; i < leftMax; i++)
				{
					DataRow leftRow = rowsExportTable[i];
					List<DataRow> matches = new List<DataRow>();
					while (leftPos < rightMax)
					{
						DataRow rightRow = rowsImportTable[leftPos];
						int multiKeyComparison = 0;

						for (int k = 0; k < importCols.Length; k++)
						{
							multiKeyComparison = ((IComparable)rightRow[importCols[k]]).CompareTo(leftRow[exportCols[k]]);
							if (multiKeyComparison != 0)  break;
						}

						if (multiKeyComparison < 0)
						{
							leftPos++;
						}
						else if (multiKeyComparison > 0)
						{
							break;
						}
						else
						{
							matches.Add(rightRow);
							leftPos++;
						}
					}

					// Stepping back over the matches lets the next left row with the same key see
					// all of those right rows again.
					leftPos -= matches.Count;

					// Without ExcludeNonMatchingLeft, an unmatched export row stays and its import
					// columns keep their default values.
					if (matches.Count == 0 && combStep.ExcludeNonMatchingLeft)
					{
						badRows.Add(leftRow);
					}

					// The first match fills the export row in place; each further match adds a
					// copy of the row whose import columns are then overwritten.
					bool firstTime = true;
					foreach (DataRow matchRow in matches)
					{
						DataRow newRow = leftRow;
						if (!firstTime)
						{
							newRow = exportTableTemp.NewRow();
							newRow.ItemArray = leftRow.ItemArray;
							exportTableTemp.Rows.Add(newRow);
						}
						firstTime = false;
						for (int j = leftColCount; j < exportTableTemp.Columns.Count; j++)
						{
							newRow[j] = matchRow[j - leftColCount];
						}
					}
				}

				// Rows are removed only after the walk, because the row array is used during it.
				foreach (DataRow bad in badRows)
					exportTableTemp.Rows.Remove(bad);

				return ds.Tables.IndexOf(exportTableTemp);
			} // combine table


			/* standard table step (Aggregate, Calc, Filter, Sort, Narrow) */
			if (lastStep is AxAggregateTableStep)
			{
				AxAggregateTableStep aggStep = (AxAggregateTableStep)lastStep;
				int srcPos = loadLastStep(net, paramShed, td, ds, preloader);
                AxDataTable srcTab = (AxDataTable)ds.Tables[srcPos], aggTab;
				int aggPos = performAggregate(srcTab, aggStep, out aggTab);
				return aggPos;
			}

            {
                int srcPos = loadLastStep(net, paramShed, td, ds, preloader);
                AxDataTable srcTab = (AxDataTable)ds.Tables[srcPos];
                AxDataTable destTab = srcTab;

                singleSourceTransform(ref destTab, lastStep, paramShed);

                if (destTab != srcTab)  throw new Exception("internal HFX59");

                return srcPos;
            }
		} // LoadLastStep



        /// <summary>
        /// Compares exact runtime types, so a subclass of stepType does not count as a match.
        /// </summary>
        private bool tableDefHasStepType(AxTableDef td, Type stepType)
        {
            foreach (AxTableStep step in td.Steps)
            {
                if (step.GetType() == stepType)
                    return true;
            }
            return false;
        }


        /* Load is a more complete algorithm that can support logical complex
         * tables that may be defined in multiple parts, etc, but SimpleLoad
         * can be used very efficiently with the known limitation that the
         * table definition can only refer to a local source table (no linked
         * tables, etc), and its steps can only be single-table transforms
         * (Sort, Narrow, Filter, Calc, Aggregate). */
        public AxDataTable SimpleLoad(AxParameterShed paramShed)
        {
            // Works on a clone, because Verify and optimizeSteps reorder and trim the steps.
            AxFishnet net = originalNet.Clone();
            int pos = 0;

            if (net.AllTables.Count != 1)
                throw new Exception("SimpleLoad requires exacly one TableDef");

            if (!(net.AllTables[0] is AxTypedTableDef))
                throw new Exception("SimpleLoad requires an AxTypedTableDef");

            if (!isLocal)
                throw new Exception("SimpleLoad only works on local files");


            AxTypedTableDef atd = (AxTypedTableDef)net.AllTables[0];

            // optimizeSteps moves fast and IN filters forward, and that ordering matters because
            // the index loop below only looks at the leading filter steps.
            net.Verify(mainPond, null, null, paramShed, 0);
            optimizeSteps(net, atd, paramShed);

            AxPond pond;
            AxCompoundType axType = mainPond.GetLinkedAxisType(atd.AxisType, out pond);

            if (axType == null)
                throw new Exception("SimpleLoad could not find type " + atd.AxisType);

            // The linked type must belong to this loader's own pond, because its fish file is read
            // directly.
            if (!object.ReferenceEquals(mainPond, pond))
                throw new Exception("SimpleLoad was called on the wrong AxPond");

            AxFishFile ff = ((AxLocalPond)mainPond).FishFile;
            RecListReader recReader = ff.GetReader(axType);
            List<AxFieldInfo> finfos = mainPond.GetFieldInfo(axType);

            AxDataTable table = new AxDataTable(atd.Name);
            // Only base columns with a three-part dotted name whose third part names a field are
            // loaded. For example, base columns [P.Cust.name, P.Cust.key] with fields [key, name,
            // city] give myFields [name, key] and indexOrdinals [1, 0], so table column i reads
            // record position indexOrdinals[i].
            List<AxFieldInfo> myFields = new List<AxFieldInfo>(atd.BaseColumns.Count);

            int[] indexOrdinals = new int[atd.BaseColumns.Count];
            int iter = -1;
            foreach (AxFieldInfo badf in atd.BaseColumns)
            {
                iter++;

                AxFieldInfo actualFieldInfo = null;
                string[] refParts = badf.Name.Split(AxUtil.SPLITBY_DOT, 3);
                if (refParts.Length == 3)
                {
                    for (int i = 0; i < finfos.Count; i++)
                    {
                        if (finfos[i].Name.Equals(refParts[2]))
                        {
                            indexOrdinals[myFields.Count] = i; actualFieldInfo = finfos[i];  break;
                        }
                    }

                    if (actualFieldInfo != null)
                    {
                        myFields.Add(badf);

                        DataColumn col = propertyToDataColumn(badf.Name, mainPond, actualFieldInfo.Property, actualFieldInfo.ExtPrimitive);
                        table.Columns.Add(col);
                    }
                    
                }
            }

            int columnsToLoad = table.Columns.Count;

            // With no reader, the table has columns but no rows, and it is returned before any
            // step is applied.
            if (recReader == null)  return table;


            // Filters that still have to be tested on each row as it is read.
            List<AxTableStep> usedFilters = new List<AxTableStep>();
            bool haveIndexed = false;
            int[] preciseKeys = null;
            int preciseKeyCount = 0;


            AxTableStep unusedStep;


            // Index phase: each leading fast or IN filter on a loaded, indexed column becomes a
            // key list, and the lists are intersected. The phase stops at the first step that does
            // not qualify, and pos marks where the remaining steps start.
            for (; pos < atd.Steps.Count; pos++)
            {
                AxTableStep step = atd.Steps[pos];
                AxFastFilterTableStep fastFilter = null;
                AxInFilterTableStep inFilter = null;
                // 'F' marks a fast filter and 'I' an IN filter, selecting the loadKeyList overload
                // and the rules for re-checking rows.
                char filterType = 'F';


                if (step is AxFastFilterTableStep)  fastFilter = (AxFastFilterTableStep)step;
                else if (step is AxInFilterTableStep) { filterType = 'I'; inFilter = (AxInFilterTableStep) step; }
                else break;


                AxFieldInfo fi = step.UsedColumns[0];
                int columnPos = myFields.IndexOf(fi);
                if (columnPos < 0)  break;
                // The index is looked up by the field's position in the record, not its position
                // in the table.
                int recordOrdinal = indexOrdinals[columnPos];

                IndexReader indexReader = null;
                indexReader = ff.GetIndex(axType, recordOrdinal);
                if (indexReader == null)  break;

                bool isPerfect = true;

                int[] keyList;
                int keyCount;

                if (filterType == 'F')
                {
                    keyList = loadKeyList(fastFilter, fi, indexReader, paramShed, out keyCount, out isPerfect);

                }
                else
                {
                    keyList = loadKeyList(inFilter, fi, indexReader, paramShed, out keyCount);
                }

                // Sorted because intersectKeyLists and the record walk both expect ascending keys.
                Array.Sort(keyList, 0, keyCount);


                haveIndexed = true;
                if (preciseKeys == null)
                {
                    preciseKeys = keyList;
                    preciseKeyCount = keyCount;
                }
                else
                {
                    /* intersect the new list with the old list */
                    preciseKeys = intersectKeyLists(preciseKeys, preciseKeyCount, keyList, keyCount, out preciseKeyCount);
                }

                // Once the intersection of index results is empty, no record can pass, so the
                // remaining steps run on the table with its columns but with no rows.
                if (preciseKeyCount == 0)
                {
                    // The remaining steps, starting with the current filter, run on the empty
                    // table so its columns still match what the steps produce.
                    while (pos < atd.Steps.Count)
                        singleSourceTransform(ref table, atd.Steps[pos++], paramShed);
                    return table;
                }

                /* filters the index can't fully answer are still checked on each row */
                if (filterType == 'F' && !isPerfect)
                {
                    usedFilters.Add(fastFilter);
                }
                if (filterType == 'I' && fi.ExtPrimitive == AxPrimitive.STRING && fi.Property.MaxLength >= 8)
                {
                    usedFilters.Add(inFilter);
                }


            } // outer loop



            // With keys, the range becomes [first record with key >= lowest key, first record with
            // key >= highest + 1). For example, keys [40, 95] limit reading to the records from
            // key 40 up to key 95.
            int startAt = 0;
            int endAt = recReader.RecordCount();
            if (haveIndexed)
            {
                /* scan to see if we can reduce the range a little more based on our keys */
                int low = preciseKeys[0];
                recReader.FindFirst(0, low, out startAt, true);
                int high = preciseKeys[preciseKeyCount - 1];
                recReader.FindFirst(0, high + 1, out endAt, true);
            }


            // Seeking each key pays off only when the keys are sparse; with 30 keys across 1000
            // records, 1000/20 is 50, and 30 < 50 selects seek mode.
            bool optimizedMode = false;
            if (haveIndexed && preciseKeyCount < ((endAt - startAt) / 20))
            {
                optimizedMode = true;
            }

            // Any filter steps directly after the indexed ones are also tested per row instead of
            // as separate passes, stopping at the first step that is not a filter.
            while (pos < atd.Steps.Count)
            {
                AxTableStep step = atd.Steps[pos];
                if (!(step is AxFilterTableStep))
                    break;

                usedFilters.Add(step); pos++;
            }


            bool hasUnusedFilters = usedFilters.Count > 0;

            
            // One before startAt because each read loop pre-increments the position.
            int lastRecordPosition = startAt - 1;
            int keyIndex = -1;

            table.IsCompleteLoad = true;
            for (; ; )
            {
                // MaxBaseRows caps the rows that pass the filters; the cap is checked before each
                // read, and reaching it marks the load incomplete.
                if (table.RowsLoaded >= atd.MaxBaseRows)
                {
                    table.IsCompleteLoad = false;  break;
                }

                object[] recData = null;

                if (haveIndexed)
                {
                    if (++keyIndex >= preciseKeyCount)
                        break;

                    int wantedKey = preciseKeys[keyIndex];


                    if (optimizedMode)
                    {
                        // Seek mode jumps straight to the record for each key; a missing record is
                        // an internal error.
                        recReader.FindFirst(0, wantedKey, out lastRecordPosition, true);
                        recData = recReader.LoadRecord(lastRecordPosition);
                        if (recData == null)
                            throw new Exception("internal h!!nasd");
                    }
                    else
                    {
                        // Scan mode walks forward from the last position, skipping empty slots and
                        // smaller keys. It relies on records being ordered by ascending recData[0]
                        // and on every wanted key being present.
                        for (; ; )
                        {
                            lastRecordPosition++;
                            if (progress != null && lastRecordPosition % 100 == 0)  progress.ShowProgress((double)lastRecordPosition / (endAt - startAt), "Loading record", null);

                            if (lastRecordPosition >= endAt)
                                throw new Exception("internal bsdf$p");

                            recData = recReader.LoadRecord(lastRecordPosition);
                            if (recData == null)  continue;

                            int foundKey = (int)recData[0];
                            if (foundKey < wantedKey)  continue;
                            if (foundKey == wantedKey)  break;
                            else throw new Exception("internal &rtert");
                        }
                    }
                }
                else
                {

                    // Without an index, every non-empty record from startAt up to endAt is read in
                    // order.
                    for (; ; )
                    {
                        if (++lastRecordPosition >= endAt) break;

                        if (progress != null && lastRecordPosition % 100 == 0)  progress.ShowProgress((double)lastRecordPosition / (endAt - startAt), "Loading record", null);

                        recData = recReader.LoadRecord(lastRecordPosition);
                        if (recData != null)  break;
                    }

                    if (recData == null)  break;
                }


                /* allocate and copy string and blobs as we go */
                DataRow row = table.NewRow();
                for (int i = 0; i < columnsToLoad; i++)
                {
                    object thisVal = recData[indexOrdinals[i]];
                    AxFieldInfo fi = myFields[i];

                    // String values are truncated to the column's MaxLength; for example, a
                    // 14-character heap string in a column of length 10 keeps its first 10
                    // characters.
                    if (fi.ExtPrimitive == AxPrimitive.STRING && thisVal is int)
                    {
                        int stringDest = (int)thisVal;
                        if (stringDest > 0)  thisVal = recReader.GetHeapString(stringDest);
                        else thisVal = "";

                        /* the columns all have a maximum length as defined in the typestructure.
                         * However, these string values were allocated based on ext_string.
                         * So truncate to ensure no over-long values are copied into the table class. */
                        int thisLength = ((string)thisVal).Length;
                        if (thisLength > table.Columns[i].MaxLength)
                            thisVal = ((string)thisVal).Substring(0, table.Columns[i].MaxLength);
                    }
                    else if (fi.ExtPrimitive == AxPrimitive.BLOB && thisVal is int)
                    {
                        int blobDest = (int)thisVal;
                        if (blobDest > 0)  thisVal = recReader.GetHeapBlob(blobDest);
                        else thisVal = new byte[0];
                    }

                    row[i] = thisVal;

                } // i loop for each column


                // A row that fails any per-row filter is never added and does not count toward
                // MaxBaseRows.
                bool passesFilters = true;

                if (hasUnusedFilters)
                {
                    foreach (AxFilterTableStep usedStep in usedFilters)
                    {
                        if (!rowPassesFilter(table, row, usedStep, paramShed))
                        {
                            passesFilters = false;  break;
                        }
                    }
                }

                if (passesFilters)
                {
                    table.Rows.Add(row);
                    table.RowsLoaded++;
                }
            } // loop for each record


            /* do any remaining transform steps that weren't optimized */
            while (pos < atd.Steps.Count)
            {
                unusedStep = atd.Steps[pos++];
                singleSourceTransform(ref table, unusedStep, paramShed);
            }

            return table;

        } // SimpleLoad 



        /// <summary>
        /// Turns a fast filter into index keys. It seeks the first index entry at or after the
        /// lower bound ('(' bumps the key with AxUtil.IncrementPrimitive first, '-' starts at 0)
        /// and scans from there with the operator for the upper bound. isPerfect is cleared when a
        /// string bound has 8 or more characters.
        /// </summary>
        private int[] loadKeyList(AxFastFilterTableStep filter, AxFieldInfo fi, IndexReader index, AxParameterShed paramShed, out int keyCount, out bool isPerfect)
        {
            keyCount = 0;
            isPerfect = true;

            object lowerKey = null;
            if (filter.Operator != '-')
            {
                if (filter.Parameter == null)
                {
                    lowerKey = AxUtil.Convert(filter.Value, fi.ExtPrimitive);
                }
                else
                {
                    AxParameter parameter = paramShed.Get(filter.Parameter, true);
                    lowerKey = parameter.SingleValue;
                }
            }

            if (fi.ExtPrimitive == AxPrimitive.STRING && lowerKey != null)
            {
                if (((string)lowerKey).Length >= 8)
                    isPerfect = false;
                // String bounds are converted with MakeStringIndexable so they compare like the
                // keys stored in the index.
                lowerKey = AxFishFile.MakeStringIndexable((string)lowerKey);
            }

            int lowerIndex;
            if (filter.Operator == '$')
            {
                index.FindFirst(lowerKey, out lowerIndex);
            }
            else if (filter.Operator == '-')
            {
                lowerIndex = 0;
            }
            else if (filter.Operator == '[')
            {
                index.FindFirst(lowerKey, out lowerIndex);
            }
            else if (filter.Operator == '(')
            {
                lowerKey = AxUtil.IncrementPrimitive(fi.ExtPrimitive, lowerKey);
                index.FindFirst(lowerKey, out lowerIndex);
            }
            else
            {
                throw new Exception("LoadKeyList: invalid lower bound operator in AxFastFilterTableStep");
            }

            // A lower position beyond the index's record count means no entry can match.
            if (lowerIndex > index.RecordCount())
            {
                return new int[0];
            }

            object upperKey = null;
            if (filter.Operator2 != '-')
            {
                if (filter.Parameter2 == null)
                {
                    upperKey = AxUtil.Convert(filter.Value2, fi.ExtPrimitive);
                }
                else
                {
                    AxParameter parameter = paramShed.Get(filter.Parameter2, true);
                    upperKey = parameter.SingleValue;
                }
            }

            if (fi.ExtPrimitive == AxPrimitive.STRING && upperKey != null)
            {
                if (((string)upperKey).Length >= 8)
                    isPerfect = false;
                upperKey = AxFishFile.MakeStringIndexable((string)upperKey);
            }

            ScanOp scanOp;
            if (filter.Operator == '$')
            {
                scanOp = ScanOp.STARTSWITH;
                // Starts-with scans using the already indexable lower key as the prefix and
                // ignores Operator2; for an int filter [10, 20), the seek finds the first entry at
                // or above 10 and scans with LT against 20.
                upperKey = lowerKey;
            }
            else if (filter.Operator2 == '-')
            {
                scanOp = ScanOp.NONE;
            }
            else if (filter.Operator2 == ']')
            {
                scanOp = ScanOp.LE;
            }              
            else if (filter.Operator2 == ')')
            {
                scanOp = ScanOp.LT;
            }
            else
            {
                throw new Exception("LoadKeyList: invalid upper bound operator in AxFastFilterTableStep");
            }

            int[] keyList = index.ScanKeys(upperKey, scanOp, lowerIndex, out keyCount);
            return keyList;

        } // LoadKeyList (fast filter)



        /// <summary>
        /// Turns an IN filter into index keys. Values come from the parameter's list or the literal
        /// Values, and an empty list yields no keys. The scan starts at the first index entry for
        /// the first value, or at 0 when that seek runs past the end.
        /// </summary>
        private int[] loadKeyList(AxInFilterTableStep filter, AxFieldInfo fi, IndexReader index, AxParameterShed paramShed, out int keyCount)
        {
            keyCount = 0;

            object[] possibles = filter.Values;
            if (filter.Parameter != null)
            {
                AxParameter p = paramShed.Get(filter.Parameter, true);
                possibles = p.MultiValue.ToArray();
            }

            if (possibles.Length == 0)
                return new int[0];


            if (fi.ExtPrimitive == AxPrimitive.STRING && fi.Property.MaxLength > 8)
            {
                // Indexable forms go into a new array so the filter's own Values are left
                // unchanged.
                object[] newArray = new object[possibles.Length];
                Array.Copy(possibles, newArray, possibles.Length);
                for (int i = 0; i < possibles.Length; i++)
                {
                    newArray[i] = AxFishFile.MakeStringIndexable((string)possibles[i]);
                }
                possibles = newArray;
            }


            int startPoint;
            index.FindFirst(possibles[0], out startPoint);
            if (startPoint > index.RecordCount())
                startPoint = 0;

            int[] keyList = index.ScanKeysIN(possibles, startPoint, out keyCount);
            return keyList;

        } // loadKeyList (IN filter)



        /// <summary>
        /// Merge-intersects two ascending lists. Only the first combinedCount entries of the
        /// returned array are meaningful. For example, [2,5,7,9] and [5,6,9] give [5,9] with a
        /// count of 2, and equal entries pair off one-to-one, so [5,5] and [5] give [5].
        /// </summary>
        protected int[] intersectKeyLists(int[] list1, int count1, int[] list2, int count2, out int combinedCount)
        {
            int[] combinedKeys = new int[count1 + count2];
            int pos1 = 0;
            int pos2 = 0;

            combinedCount = 0;

            while (pos1 < count1 && pos2 < count2)
            {
                if (list1[pos1] == list2[pos2])
                {
                    combinedKeys[combinedCount++] = list1[pos1++];
                    pos2++;
                }
                else if (list1[pos1] > list2[pos2])
                {
                    pos2++;
                }
                else
                {
                    pos1++;
                }
            }

            return combinedKeys;

        } // Intersect key lists




        /// <summary>
        /// Replaces a fishnet-based table def with a verified clone of the table it names in the
        /// base fishnet. The final def's steps are appended after the base steps, and the base
        /// net's dependent tables come along with it.
        /// </summary>
        protected void copyBaseSteps(AxFishnet finalnet, AxFishnetTableDef finaltd, IFishnetLocator locator, IPreloadedDataLocator preloader, AxParameterShed paramShed)
        {
            AxFishnet basenet = locator.LocateFishnet(finaltd.FishnetName);
            if (basenet == null)
                throw new Exception("Loader can't find fishnet: " + finaltd.FishnetName);

            // The located net is cloned before Verify and the step changes, so the shared copy the
            // locator returns is not changed.
            basenet = basenet.Clone();
            basenet.Verify(mainPond, locator, preloader, paramShed, 0);
            AxTableDef basetd = basenet.TableByName(finaltd.FishnetTableName);
            if (basetd == null)
                throw new Exception("Can't find table " + finaltd.FishnetTableName + " in " + finaltd.FishnetName);

            if (basetd.consumedByTable != null)
                throw new Exception("Can't base a table on a source table that is consumed by another source table");

            basetd.Steps.AddRange(finaltd.Steps);
            // the expanded table keeps the name it has in this net, which its users refer to
            basetd.Name = finaltd.Name;

            finalnet.AllTables.Remove(finaltd);
            finalnet.AllTables.Add(basetd);

            List<AxTableDef> dependentTables = basenet.DependentTables(basetd);
            if (dependentTables != null)
            {
                // A dependent table whose name is already taken is renamed with the expanded
                // table's name as a prefix; for example, "Lines" becomes "Orders.Lines" when it
                // depends on "Orders".
                foreach (AxTableDef td in dependentTables)
                {
                    AxTableDef dt = finalnet.TableByName(td.Name);
                    if (dt != null)
                        td.Name = finaltd.Name + "." + td.Name;

                    finalnet.AllTables.Add(td);
                }
            }

        } // copyBaseSteps




        /// <summary>
        /// Resolves a comma list of names to columns in order; a name the table lacks leaves a null
        /// entry.
        /// </summary>
        protected DataColumn[] dataColumnsByName(string names, DataTable tab)
        {
            string[] reqColNames = AxUtil.SplitTrimCommaDelimString(names);
            DataColumn[] cols = new DataColumn[reqColNames.Length];
            for (int i = 0; i < reqColNames.Length; i++)
            {
                cols[i] = tab.Columns[reqColNames[i]];
            }
            return cols;
        }



        /// <summary>
        /// Returns the sorted distinct values of one column. Deleted rows are skipped because
        /// reading their current values throws. For example, [3,1,3,2] becomes [1,2,3], the sorted
        /// form that BinarySearch in rowPassesFilter needs for IN filters.
        /// </summary>
        public object[] UniqueValues(DataTable tab, int colIndex)
        {
            ArrayList values = new ArrayList(tab.Rows.Count);

            foreach (DataRow row in tab.Rows)
            {
                if (row.RowState == DataRowState.Deleted)
                    continue;

                values.Add(row[colIndex]);
            }

            if (values.Count == 0)  return new object[0];

            values.Sort();

            ArrayList trimmedValues = new ArrayList(values.Count);
            object lastVal = values[0];
            trimmedValues.Add(lastVal);
            for (int i = 1; i < values.Count; i++)
            {
                if (values[i].Equals(lastVal))  continue;
                lastVal = values[i];
                trimmedValues.Add(lastVal);
            }

            return trimmedValues.ToArray();

        } // UniqueValues



        /// <summary>
        /// tab is passed by ref because an aggregate step replaces it with a new table; every other
        /// step changes the table in place.
        /// </summary>
        protected void singleSourceTransform(ref AxDataTable tab, AxTableStep step, AxParameterShed paramShed)
        {
            if (step is AxSortTableStep)
            {
                AxSortTableStep sortStep = (AxSortTableStep)step;
                string sortBy = sortStep.SortBy;
                if (sortStep.SortByParameter != null)
                {
                    object p = paramShed.Get(sortStep.SortByParameter, true).SingleValue;
                    if (!(p is string))
                        throw new Exception("Sorting parameter " + sortStep.SortByParameter + " must evaluate to a string");

                    sortBy = (string)p;
                }
                // Only DefaultSortOrder changes, and the rows keep their stored order.
                tab.DefaultSortOrder = sortBy;
            }
            else if (step is AxNarrowTableStep)
            {
                AxNarrowTableStep narrowStep = (AxNarrowTableStep)step;
                // Backwards so RemoveAt does not shift columns still to be checked. For example,
                // columns [a,b,c,d] narrowed to [c,a] become [a,c] and are then reordered to
                // [c,a].
                for (int i = tab.Columns.Count - 1; i >= 0; i--)
                {
                    DataColumn c = tab.Columns[i];
                    string columnName = c.ColumnName;
                    if (!narrowStep.Columns.Contains(columnName))
                        tab.Columns.RemoveAt(i);
                }
                // the chosen order, as in the step's result columns
                int ordinal = 0;
                foreach (string columnName in narrowStep.Columns)
                    if (tab.Columns.Contains(columnName))
                        tab.Columns[columnName].SetOrdinal(ordinal++);
            }
            else if (step is AxFilterTableStep)
            {
                AxFilterTableStep filter = (AxFilterTableStep)step;
                // A CurrentRows snapshot lets rows be deleted while the loop runs. Unchanged rows
                // stay marked deleted until AcceptChanges, while Added rows are removed
                // immediately.
                foreach (DataRow row in tab.Select(null, null, DataViewRowState.CurrentRows))
                {
                    if (!rowPassesFilter(tab, row, filter, paramShed))
                        row.Delete();
                }
            }
            else if (step is AxCalcTableStep)
            {
                AxCalcTableStep calc = (AxCalcTableStep)step;
                string[] parts = calc.Formula.Split(AxUtil.SPLITBY_EQUALS, 2);
                // A formula without a separator adds no column and is skipped without an error.
                if (parts.Length == 2)
                {
                    string newColName = parts[0].Trim();
                    string formula = parts[1];
                    DataColumn theNewCol = propertyToDataColumn(newColName, null, null, calc.Primitive);
                    tab.Columns.Add(theNewCol);
                    AxDataTable.SetColumnProperty(theNewCol, "expr", formula);
                    Expr expr = tab.GetReusableExpression(formula);
                    tab.ExprContextParams = paramShed;
                    foreach (DataRow row in tab.Rows)
                    {
                        if (row.RowState == DataRowState.Deleted)
                            continue;
                        tab.ExprContextRow = row;
                        object result = expr.Calc();
                        // A row whose expression yields an Exception gets the column type's
                        // conversion of an empty string instead.
                        if (result is Exception)
                        {
                            row[theNewCol] = AxUtil.Convert("", theNewCol.DataType);
                        }
                        else
                        {
                            row[theNewCol] = AxUtil.Convert(result, theNewCol.DataType);
                        }
                    } // each row of data table

                    AxDataTable.SetReadOnly(theNewCol, false, true);

                }
            }
            else if (step is AxAggregateTableStep)
            {
                AxDataTable newTable;
                performAggregate(tab, (AxAggregateTableStep)step, out newTable);
                tab = newTable;
            }
            else throw new Exception("SingleSourceTransform called with bad step type");
        }




        /// <summary>
        /// Groups srcTab's rows by the GroupBy columns in sorted order and writes one row per group
        /// to a new table named AggTableName. With RetainDetails, a numbered relation links each
        /// group row to its source rows, and output columns are child-row expressions. Otherwise,
        /// the values are computed directly and the source table leaves the data set.
        /// </summary>
        protected int performAggregate(AxDataTable srcTab, AxAggregateTableStep step, out AxDataTable aggTab)
        {
            // so newly added expressions can be evaluated
            srcTab.AcceptChanges();

            AxDataSet dataSet = (AxDataSet)srcTab.DataSet;
            if (step.RetainDetails && dataSet == null)
                throw new Exception("internal TED84");

            if (step.GroupBy == null)
                step.GroupBy = "";

            string[] gbc = AxUtil.SplitTrimCommaDelimString(step.GroupBy);
            int gbCols = gbc.Length;
            // An empty GroupBy splits to one empty name, which means no group columns, so the
            // whole table forms a single group.
            if (gbc.Length == 1 && gbc[0].Length == 0)  gbCols = 0;
            DataColumn[] gbDC = new DataColumn[gbCols];
            for (int i = 0; i < gbCols; i++)
            {
                gbDC[i] = srcTab.Columns[gbc[i]];
                if (gbDC[i] == null)
                    throw new Exception("Group-by column does not exist: " + gbc[i]);
            }


            aggTab = new AxDataTable(step.AggTableName);
            // Group columns come first, so newRow[i] for i below gbCols matches the i-th group-by
            // column.
            foreach (DataColumn workCol in gbDC)
            {
                DataColumn destCol = new DataColumn(workCol.ColumnName, workCol.DataType);
                destCol.Caption = workCol.Caption;
                aggTab.Columns.Add(destCol);
            }

            // Picks the first unused relation name; if agg1 and agg2 exist, this uses agg3 with
            // link columns "^link3".
            int relCounter = 1;
            while (dataSet != null)
            {
                if (dataSet.Relations["agg" + relCounter] == null)
                    break;
                relCounter++;
            }


            string relName = "agg" + relCounter;
            DataColumn trueRelationKeyCol = new DataColumn("^link" + relCounter, typeof(int));
            DataColumn myRelationKeyCol = new DataColumn("^link" + relCounter, typeof(int));
            if (step.RetainDetails)
            {
                trueRelationKeyCol.DefaultValue = 0;
                myRelationKeyCol.DefaultValue = 0;
                srcTab.Columns.Add(myRelationKeyCol);
                aggTab.Columns.Add(trueRelationKeyCol);
                // Source rows start with link value 0, so a parent row with key 0 lets the
                // relation's foreign-key constraint accept them until each group's rows get their
                // own key.
                aggTab.Rows.Add(aggTab.NewRow());
            }

            DataRelation rel = null;
            if (dataSet != null)
            {
                dataSet.Tables.Add(aggTab);
                if (step.RetainDetails)
                {
                    rel = new DataRelation(relName, trueRelationKeyCol, myRelationKeyCol);
                    dataSet.Relations.Add(rel);
                }
                else
                {
                    dataSet.Tables.Remove(srcTab);
                }
            }


            foreach (AxAggregateTableStep.OutputDef o in step.Outputs)
            {
                DataColumn ttInput = null;
                Type outType = typeof(int);

                // Count has no source column, so the first column serves as input for the child
                // expression, and the count is an int.
                if (o.Aggregation == AggregateKind.Count)
                {
                    ttInput = srcTab.Columns[0];
                }
                else
                {
                    ttInput = srcTab.Columns[o.ColumnName];
                    if (ttInput == null)
                        throw new Exception("Aggregate source column does not exist: " + o.ColumnName);

                    outType = ttInput.DataType;
                }

                // Sums are widened so small types are less likely to overflow: byte and short
                // become int, and int becomes long.
                if (o.Aggregation == AggregateKind.Sum)
                {
                    if (outType == typeof(byte) || outType == typeof(short))
                        outType = typeof(int);
                    else if (outType == typeof(int))
                        outType = typeof(long);
                }

                if (o.Aggregation == AggregateKind.Average && outType != typeof(decimal))
                    outType = typeof(double);

                DataColumn destCol = new DataColumn(o.OutputColumnName, outType);
                aggTab.Columns.Add(destCol);

                if (step.RetainDetails)
                {
                    string exprText = "Sum";
                    if (o.Aggregation == AggregateKind.Average)
                        exprText = "Avg";
                    else if (o.Aggregation == AggregateKind.Min)
                        exprText = "Min";
                    else if (o.Aggregation == AggregateKind.Max)
                        exprText = "Max";
                    else if (o.Aggregation == AggregateKind.Count)
                        exprText = "Count";

                    // For example, Sum over "qty" through relation agg1 gives
                    // "Sum(child(agg1).[qty])".
                    destCol.Expression = exprText + "(child(" + relName + ").[" + ttInput.ColumnName + "])";
                }
            }

            foreach (DataColumn c in aggTab.Columns)
            {
                AxDataTable.SetReadOnly(c, false, true);
            }



            // Select with the GroupBy sort returns current rows only, so rows deleted by filters
            // are excluded from every group.
            DataRow[] srcRows = srcTab.Select(null, step.GroupBy);

            int srcPos = 0;
            int srcMax = srcRows.Length;
            int trueRelKey = 0;


            while (srcPos < srcMax)
            {
                DataRow firstRow = srcRows[srcPos];
                object[] matchValues = new object[gbCols];
                for (int i = 0; i < gbCols; i++)
                {
                    matchValues[i] = firstRow[gbDC[i]];
                }


                object[] nvalues = null;
                // When NValues is above 1, each group column gets an exclusive upper bound instead
                // of an exact match. Dates with 2 go to the next day, 7 to the next Sunday, 30 to
                // the first of the next month and 365 to January 1 of the next year. Numbers go to
                // the next multiple, so 23 with 10 gives 30 and 20 gives 30.
                if (step.NValues > 1)
                {
                    nvalues = new object[gbCols];

                    for (int i = 0; i < gbCols; i++)
                    {
                        if (matchValues[i] is System.DateTime || matchValues[i] is AxDate)
                        {
                            System.DateTime dtm; 
                            
                            if (matchValues[i] is System.DateTime)  dtm = (DateTime)matchValues[i];
                            else dtm = ((AxDate)matchValues[i]).ToDateTime();
                           

                            if (step.NValues == 2)
                            {
                                nvalues[i] = dtm.Date.AddDays(1);
                            }
                            else if (step.NValues == 7)
                            {
                                nvalues[i] = dtm.Date.AddDays(7 - (int)dtm.DayOfWeek);
                            }
                            else if (step.NValues == 30)
                            {
                                nvalues[i] = dtm.Date.AddDays(1 - dtm.Day).AddMonths(1);
                            }
                            else if (step.NValues == 365)
                            {
                                nvalues[i] = new System.DateTime(dtm.Year+1,1,1);
                            }

                        }
                        else
                        {
                            try
                            {
                                long l = System.Convert.ToInt64(matchValues[i]);
                                // A value that cannot be converted to a long leaves its bound
                                // null, and that column falls back to exact matching.
                                l += step.NValues - (l % step.NValues);
                                nvalues[i] = l;
                            }
                            catch { }
                        }
                    }
                } // nvalues mode


                int firstMatchOfClass = srcPos;

                // Extends the group while each later row stays below its bound, or equals the
                // first row's value where there is no bound. With first value 23 and bound 30,
                // rows 25 and 29 join and 30 starts a new group. On exit the group is
                // [firstMatchOfClass, srcPos).
                for (;;)
                {
                    if (++srcPos == srcMax)
                        break;

                    DataRow thisRow = srcRows[srcPos];
                    bool match = true;
                    for (int i = 0; i < gbCols; i++)
                    {
                        if (nvalues != null && nvalues[i] != null)
                        {
                            /* once enough groups are accumulated to exceed the nvalue threshold, move goal posts */
                            object nv = nvalues[i];
                            object thisval = AxUtil.Convert(thisRow[gbDC[i]], nv.GetType());

                            if (((IComparable)nv).CompareTo(thisval) > 0)
                                continue;

                            match = false;
                            break;
                        }
                        else
                        {
                            if (!matchValues[i].Equals(thisRow[gbDC[i]]))
                            {
                                match = false;
                                break;
                            }
                        }
                    }
                    if (!match)  break;
                } // Look ahead



                DataRow aggRow = srcRows[firstMatchOfClass];
                DataRow newRow = aggTab.NewRow();
                for (int i = 0; i < gbCols; i++)
                    newRow[i] = aggRow[gbDC[i]];


                if (step.RetainDetails)
                {
                    // Groups are keyed 1, 2, 3 and so on, leaving 0 to the placeholder row.
                    newRow[trueRelationKeyCol] = ++trueRelKey;
                }
                if (!step.RetainDetails)
                {
                    /* without retained details there are no child expressions,
                     * so compute the aggregate values directly */
                    foreach (AxAggregateTableStep.OutputDef o in step.Outputs)
                    {
                        object aResult = 0;
                        DataColumn typeColumn = srcTab.Columns[o.ColumnName];

                        if (o.Aggregation == AggregateKind.Count)
                        {
                            // Count is the group size and includes rows whose column is null.
                            aResult = srcPos - firstMatchOfClass;
                        }
                        else if (o.Aggregation == AggregateKind.Sum || o.Aggregation == AggregateKind.Average)
                        {
                            // The total starts as int 0 and takes the column's widened type. Nulls
                            // are skipped, but Average still divides by the whole group size; for
                            // example, a decimal sum of 10.5 over 3 rows averages to 3.5.
                            for (int j = firstMatchOfClass; j < srcPos; j++)
                            {
                                aggRow = srcRows[j];
                                if (aggRow.IsNull(typeColumn))  continue;

                                if (typeColumn.DataType == typeof(byte) || typeColumn.DataType == typeof(short))
                                    aResult = Convert.ToInt32(aResult) + Convert.ToInt32(aggRow[typeColumn]);
                                else if (typeColumn.DataType == typeof(int) || typeColumn.DataType == typeof(long))
                                    aResult = Convert.ToInt64(aResult) + Convert.ToInt64(aggRow[typeColumn]);
                                else if (typeColumn.DataType == typeof(decimal))
                                    aResult = Convert.ToDecimal(aResult) + Convert.ToDecimal(aggRow[typeColumn]);
                                else if (typeColumn.DataType == typeof(double))
                                    aResult = Convert.ToDouble(aResult) + Convert.ToDouble(aggRow[typeColumn]);
                                else
                                    throw new Exception("Invalid type for aggregation as Sum/Average");
                            }
                            if (o.Aggregation == AggregateKind.Average)
                            {
                                if (aResult is decimal)
                                {
                                    // A sum over byte, short, int or long values is an integer
                                    // or a long and is averaged as a double below.
                                    aResult = (decimal)aResult / (srcPos - firstMatchOfClass);
                                }
                                else if (aResult is double || aResult is int || aResult is long)
                                {
                                    aResult = Convert.ToDouble(aResult) / (srcPos - firstMatchOfClass);
                                }
                                else
                                {
                                    throw new Exception("Invalid type for aggregation as Average");
                                }

                            }
                        }
                        else
                        {
                            // Min and Max start from the first row's value and compare each later
                            // non-null value with the current result converted to that value's
                            // type.
                            aggRow = srcRows[firstMatchOfClass];
                            aResult = aggRow[typeColumn];

                            for (int j = (firstMatchOfClass + 1); j < srcPos; j++)
                            {
                                aggRow = srcRows[j];
                                if (aggRow.IsNull(typeColumn))  continue;

                                object thatVal = aggRow[typeColumn];
                                if (!(thatVal is IComparable))
                                    throw new Exception("Invalid type for Min or Max aggregation");

                                int c = ((IComparable)thatVal).CompareTo(AxUtil.Convert(aResult, thatVal.GetType()));
                                if (o.Aggregation == AggregateKind.Min)
                                {
                                    if (c < 0) aResult = thatVal;
                                }
                                else if (o.Aggregation == AggregateKind.Max)
                                {
                                    if (c > 0) aResult = thatVal;
                                }
                            }
                        }

                        if (aResult == null)  throw new Exception("internal fpwy2");
                        newRow[o.OutputColumnName] = aResult;
                    }
                }

                /* add into aggTab now to avoid exception tantrums while we're
                 * using the childRows property of a row not added to a table */
                aggTab.Rows.Add(newRow);

                // Setting the link key moves each source row under its group row, so the
                // expression columns now compute over that group.
                if (step.RetainDetails)
                {
                    for (int j = firstMatchOfClass; j < srcPos; j++)
                        srcRows[j][myRelationKeyCol] = trueRelKey;
                }
            } // main loop


            // The placeholder row with key 0 is dropped once no source row remains under it.
            if (step.RetainDetails && aggTab.Rows[0].GetChildRows(rel).Length == 0)
            {
                aggTab.Rows.RemoveAt(0);
            }

            // A source table outside any data set yields 0; otherwise the result is the aggregate
            // table's index in that set.
            if (dataSet == null) return 0;

            return dataSet.Tables.IndexOf(aggTab);

        } // performAggregate



    } // class loader
} // namespace
