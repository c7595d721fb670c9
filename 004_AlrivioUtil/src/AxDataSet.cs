/*
 * Extends DataSet and DataTable to export rows as nested XML or CSV, copy rows into objects by
 * reflection, filter and sort rows, work out Expr column formulas, and make bulk edits to a
 * column. Export starts at AxDataSet.AxWriteXml, which writes the top-level tables; each
 * AxDataTable then recurses into its child relations. SelectUsingValueFilters moves the rows that
 * match the ValueFilters to the front with FilterSortedRows, then sorts them with
 * MultiColumnComparer. An Expr from GetReusableExpression reads '#' and '@' variables from
 * ExprContextRow and ExprContextParams, so set those fields before calling Calc. FontSurrogate
 * stores a Font as one converter string for serialization.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Text;

namespace Alrivio.Util
{
#pragma warning disable 1591

    [Serializable()]
    public class AxDataSet : DataSet
    {
        public AxDataSet() { }
        /// <summary>
        /// Deserialization constructor; DataSet's own serialization support needs this signature to
        /// rebuild the object.
        /// </summary>
        public AxDataSet(SerializationInfo info, StreamingContext context) : base (info, context) { }

        public void AxWriteXml(string path, bool includeChildRows)
        {
            // The file is written as UTF-16, and the finally block closes it even if the export
            // throws.
            XmlWriter w = new XmlTextWriter(path, Encoding.Unicode);
            try
            {
                AxWriteXml(w, includeChildRows);
            }
            finally
            {
                w.Close();
            }
        }

        public void AxWriteXml(XmlWriter w, bool includeChildRows)
        {
            // With includeChildRows a child table's rows are written nested under their parents,
            // so the child table is not written again at the top level.
            w.WriteStartElement("axisbase1");
            // The foreach casts each table, so every table in the set must be an AxDataTable or an
            // InvalidCastException is thrown.
            foreach (AxDataTable tab in Tables)
            {
                if (includeChildRows && tab.ParentRelations.Count > 0) continue;
                // Null rows means all of the table's rows, and null parentRefColumn means every
                // column value is written out.
                tab.axWriteXml(w, null, includeChildRows, null);
            }
            w.WriteEndElement();
        }

        /// <summary>
        /// DateTime uses the sortable "s" pattern, which has no fractional seconds and no zone.
        /// Byte arrays give an empty string, and everything else uses ToString, so DBNull gives an
        /// empty string.
        /// </summary>
        public static string ValueToXml(object val)
        {
            if (val is DateTime) return ((DateTime)val).ToString("s");
            else if (val is byte[]) return ""; // Not a great answer
            else return val.ToString();
        }

        /// <summary>
        /// Removes the table, every relation it takes part in, and then, recursively, each table
        /// that was its child. Relations go first because a DataSet will not remove a table that is
        /// still in a relation.
        /// </summary>
        public void RemoveTableAndRelations(DataTable tab)
        {
            // Make a list of the child rows to recurse into after removing to avoid modifying the
            // collection of relations while iterating over it.
            List<DataTable> children = new List<DataTable>();
            // Going backwards means RemoveAt never shifts an index that has not been visited yet.
            for (int xi = Relations.Count-1; xi >= 0; --xi) // Go backwards because we might be remove things
            {
                if (Relations[xi].ParentTable == tab)
                {
                    children.Add(Relations[xi].ChildTable);
                    this.Relations.RemoveAt(xi);
                }
                else if (Relations[xi].ChildTable == tab)
                {
                    this.Relations.RemoveAt(xi);
                }    
            }

            Tables.Remove(tab);

            foreach (DataTable child in children)
            {
                // A child can be listed twice, or removed by an earlier recursion; the Contains
                // check skips children that are already gone.
                if (Tables.Contains(child.TableName)) RemoveTableAndRelations(child);
            }
        }

        /// <summary>
        /// Tables with no parent relation, which are the roots that nested XML export starts from.
        /// Each one is cast, so they must all be AxDataTable.
        /// </summary>
        public AxDataTable[] TopTables
        {
            get
            {
                List<AxDataTable> axTabs = new List<AxDataTable>(Tables.Count);
                foreach (DataTable tab in Tables)
                {
                    if(tab.ParentRelations.Count == 0) axTabs.Add((AxDataTable)tab);
                }
                return axTabs.ToArray();
            }
        }
    }

    [Serializable()]
    public class AxDataTable : DataTable
    {
        [NonSerialized()]                             // This is a cached optimization - there is
        protected Dictionary<string,Expr> expressionCache; // no need (or way) to serialize it.
        /// <summary>
        /// A comma-separated list of column names, each with an optional " ASC" or " DESC".
        /// SelectUsingValueFilters uses it only when no ValueFilters are set.
        /// </summary>
        public string DefaultSortOrder;
        public bool IsCompleteLoad;    // Telling whether we've confirmed that this DataTable is loaded with its normal WHERE clause
        public int RowsLoaded;          // How many rows the last Scan loaded into the DataTable
        [NonSerialized()]
        public List<ValueFilter> ValueFilters; // Using ValueFilters is a way of doing GetChildRows
        /// <summary>
        /// The row that '#' variables resolve against. RecalculateExpressions writes into it, and
        /// MassageColumn moves it to each row in turn and leaves it on the last one.
        /// </summary>
        [NonSerialized()]
        public DataRow ExprContextRow;
        /// <summary>
        /// Supplies the values for '@' variables in expressions; if it is null, resolving a
        /// parameter throws.
        /// </summary>
        [NonSerialized()]
        public AxParameterShed ExprContextParams;

        protected AxDataTable() { }

        public AxDataTable(string name) : base(name) { }

        /// <summary>
        /// Reads back the three Ax fields that GetObjectData stores, so the key names here and
        /// there must match. The NonSerialized fields come back null.
        /// </summary>
        public AxDataTable(SerializationInfo info, StreamingContext context) : base (info, context)
        {
            DefaultSortOrder = info.GetString("AxDefaultSortOrder");
            IsCompleteLoad = info.GetBoolean("AxIsCompleteLoad");
            RowsLoaded = info.GetInt32("AxRowsLoaded");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context) 
        {
            base.GetObjectData(info, context);
            info.AddValue("AxDefaultSortOrder", DefaultSortOrder);
            info.AddValue("AxIsCompleteLoad", IsCompleteLoad);
            info.AddValue("AxRowsLoaded", RowsLoaded);
        }

        /// <summary>
        /// Returns null for an out-of-range row. Otherwise the keys are the column names with the
        /// "axisID.localType." prefix removed, e.g. axisID "A", localType "B", column "A.B.name"
        /// gives key "name". Values are copied as stored, DBNull included.
        /// </summary>
        public System.Collections.Hashtable ToHashtable(string axisID, string localType, int rowNo)
        {
            if (rowNo < 0 || rowNo >= Rows.Count) return null;
            DataRow row = this.Rows[rowNo];
            System.Collections.Hashtable ret = new System.Collections.Hashtable();
            string colMatch = axisID + "." + localType + ".";
            foreach (DataColumn col in this.Columns)
            {
                if (col.ColumnName.StartsWith(colMatch))
                {
                    ret[col.ColumnName.Substring(colMatch.Length)] = row[col];
                }
            }
            return ret;
        }

        /// --- Take the rows in this subset of AxisBase, and turn them into objects
        public void ToObjects(string axisType, Type objType, System.Collections.IList ret)
        {
            // Find the indices in the appropriate rows
            System.Reflection.FieldInfo[] fis = objType.GetFields();
            // For each public field F of objType, inds holds the index of the column named
            // axisType + "." + F, or -1 when there is none; fields without a column keep their
            // default value.
            int[] inds = new int[fis.Length];
            int i;
            for (i = 0; i < fis.Length; i++)
            {
                inds[i] = this.Columns.IndexOf(axisType + "." + fis[i].Name);
            }
            int keyIndex = this.Columns.IndexOf(axisType + ".key");
            // Only a public parameterless constructor is found here.
            System.Reflection.ConstructorInfo cons = objType.GetConstructor(Type.EmptyTypes);
            if (cons == null)
            {
                throw new Exception("Type " + objType.Name + " has no parameterless constructor, so it can't be used by AxDataTable.ToObjects");
            }
            foreach (DataRow row in this.Rows)
            {
                // Make a new instance of the target object
                Object newInst = cons.Invoke(new Object[0]);
                // Set the proper values into its fields
                for (i = 0; i < fis.Length; i++)
                {
                    if (inds[i] >= 0)
                    {
                        // The cell value is assigned as it is, so its runtime type has to be
                        // assignable to the field's type.
                        fis[i].SetValue(newInst, row[inds[i]]);
                    }
                }
                // Save it for return
                ret.Add(newInst);
                // Save the Axis key if appropriate
                if (newInst is IAxObject && keyIndex >= 0)
                {
                    ((IAxObject)newInst).AxisKey = (int)row[keyIndex];
                }
            }
        }

        /// <summary>
        /// Uses the same "axisbase1" root element as the DataSet export; null rows exports every
        /// row of this table.
        /// </summary>
        public void AxWriteXml(string path, List<DataRow> rows, bool includeChildRows)
        {
            XmlWriter w = new XmlTextWriter(path, Encoding.Unicode);
            try
            {
                w.WriteStartElement("axisbase1");
                    axWriteXml(w, rows, includeChildRows, null);
                w.WriteEndElement();
            }
            finally
            {
                w.Close();
            }
        }

        /// <summary>
        /// Writes one Record element per row, with RecordType set to the table name and one child
        /// element per column. With includeChildRows, the child rows of every child relation are
        /// written inside the parent's Record. parentRefColumn is the child's column that points
        /// back to the enclosing parent.
        /// </summary>
        internal void axWriteXml(XmlWriter w, List<DataRow> rows, bool includeChildRows, DataColumn parentRefColumn)
        {
            // Column names that start with "TableName." lose that prefix in the element name, e.g.
            // table "Person", column "Person.name" becomes element "name". Columns ending in
            // ".^ver" are left out.
            string tabPrefix = TableName + ".";
            int tabPrefixLength = tabPrefix.Length;
            // Build arrays of our desired column index values and column names.
            List<int> colIndListA = new List<int>();
            List<string> colNameListA = new List<string>();
            foreach (DataColumn column in Columns)
            {
                if (column.ColumnName.EndsWith(".^ver")) continue;
                if (column.ColumnName.StartsWith(tabPrefix))
                {
                    colNameListA.Add(column.ColumnName.Substring(tabPrefixLength));
                }
                else
                {
                    colNameListA.Add(column.ColumnName);
                }
                colIndListA.Add(column.Ordinal);
            }
            int colCountA = colIndListA.Count;
            // Write each indicated row in the table to the XML output
            string myName = TableName;
            foreach(DataRow row in rows == null ? (System.Collections.IEnumerable)Rows : rows)
            {
                // Every row passed in must belong to this table, because values are read by this
                // table's column ordinals.
                if (row.Table != this) throw new Exception("Attempt to export a row from another table");
                w.WriteStartElement("Record");
                w.WriteAttributeString("RecordType", myName);
                for (int colOrd = 0; colOrd < colCountA; colOrd++)
                {
                    int ind = colIndListA[colOrd];
                    // The column that links to the parent is written as an empty element marked
                    // ReferenceParent instead of its value, because the enclosing Record already
                    // identifies the parent.
                    if (Columns[ind] == parentRefColumn)
                    {
                        w.WriteStartElement(colNameListA[colOrd]);
                        w.WriteAttributeString("ReferenceParent", "true");
                        w.WriteEndElement();
                    }
                    else
                    {
                        w.WriteElementString(colNameListA[colOrd], AxDataSet.ValueToXml(row[ind]));
                    }
                }
                if (includeChildRows)
                {
                    foreach (DataRelation rel in ChildRelations)
                    {
                        List<DataRow> childRows = new List<DataRow>(row.GetChildRows(rel));
                        // A relation on several columns passes null, so all of that child's
                        // columns are written with their values. The child table is cast to
                        // AxDataTable and must be one.
                        DataColumn myRefColumn = rel.ChildColumns.Length == 1 ? rel.ChildColumns[0] : null;
                        ((AxDataTable)rel.ChildTable).axWriteXml(w, childRows, true, myRefColumn);
                    }

                }
                w.WriteEndElement(); // of Record
            }
        }

        /// <summary>
        /// The header holds the full column names and each row holds every column, including
        /// ".^ver" columns, which the XML export skips. Null rows means every row.
        /// </summary>
        public void WriteText(string path, List<DataRow> rows)
        {
            System.IO.StreamWriter w = new System.IO.StreamWriter(path);
            bool first = true;

            // Write column headers
            foreach (DataColumn column in Columns)
            {
                if (first) first = false;
                else w.Write(',');
                w.Write(column.ColumnName);
            }            
            w.WriteLine();

            int nCols = this.Columns.Count;
            foreach(DataRow row in rows == null ? (System.Collections.IEnumerable)Rows : rows)
            {
                if (row.Table != this) throw new Exception("Attempt to export a row from another table");
                for (int colOrd = 0; colOrd < nCols; colOrd++)
                {
                    if (colOrd > 0) w.Write(',');
                    w.Write(ObjectToCSV(row[colOrd]));                        
                }
                w.WriteLine();
            }
            w.Close();
        }

        /// <summary>
        /// A value containing a double quote is wrapped in quotes with its quotes doubled (a"b
        /// gives "a""b"). A value containing CR, LF or a comma is only wrapped (a,b gives "a,b").
        /// Byte arrays give an empty field.
        /// </summary>
        public static string ObjectToCSV(Object o)
        {
            if (o is byte[]) return ""; // cop out
            string s = o.ToString();
            if (s.IndexOf('\"') >= 0) s = "\"" + s.Replace("\"", "\"\"") + "\"";
            else if (s.IndexOf('\r') >= 0 || s.IndexOf('\n') >= 0 || s.IndexOf(',') >= 0) s = "\"" + s + "\"";
            return s;
        }

        /// <summary>
        /// Returns the distinct values of the column in ascending order, taken from rows that are
        /// not deleted. Returns null if the column is missing or its type does not implement
        /// IComparable.
        /// </summary>
        public Object[] UniqueValues(string col)
        {
            System.Collections.Hashtable ht = new System.Collections.Hashtable();
            int colInd = Columns.IndexOf(col);
            if (colInd < 0) return null; // Should never happen, but don't die.
            if (Columns[colInd].DataType.GetInterface("IComparable") == null) return null;
            foreach (DataRow row in Rows)
            {
                if (row.RowState != DataRowState.Deleted)
                {
                    // Hashtable keys merge values that are equal by Equals and GetHashCode; the
                    // stored value is not used.
                    ht[row[colInd]] = null; // Just need to record (possible) fact that it's there.
                }
            }
            int count = ht.Count;
            Object[] ret = new Object[count];
            int i = -1;
            // i starts at -1 and is pre-incremented, so the keys fill indexes 0 to count-1.
            foreach (Object o in ht.Keys) ret[++i] = o;
            Array.Sort(ret);
            return ret;
        }

        /// <summary>
        /// Splits each column name into at most three pieces with AxUtil.SPLITBY_DOT. When the
        /// third piece is exactly "key", the first two pieces are returned as a type name, so the
        /// list holds one entry per key column.
        /// </summary>
        public List<string> GetKeyedTypeNames()
        {
            List<string> ret = new List<string>();
            foreach (DataColumn col in Columns)
            {
                string[] subPieces = col.ColumnName.Split(AxUtil.SPLITBY_DOT, 3);
                if (subPieces.Length == 3 && subPieces[2] == "key")
                {
                    ret.Add(subPieces[0] + "." + subPieces[1]);
                }
            }
            return ret;
        }

        public static void SetColumnProperty(DataColumn c, string name, string prop)
        {
            c.ExtendedProperties[name] = prop;
        }
        /// <summary>
        /// A missing property, or one stored as something other than a string, reads as an empty
        /// string.
        /// </summary>
        public static string GetColumnProperty(DataColumn c, string name)
        {
            string ret = c.ExtendedProperties[name] as string;
            if (ret == null) ret = "";
            return ret;
        }
        /// <summary>
        /// The two flags are separate: enforced sets DataColumn.ReadOnly, and suggested only stores
        /// "readonly"="Y". Neither flag ever clears an existing setting.
        /// </summary>
        public static void SetReadOnly(DataColumn c, bool enforced, bool suggested)
        {
            if (enforced) c.ReadOnly = true;
            if(suggested) SetColumnProperty(c, "readonly", "Y");
        }
        public static bool GetReadOnly(DataColumn c)
        {
            return c.ReadOnly || GetColumnProperty(c, "readonly") == "Y";
        }
        /// <summary>
        /// Flags as suggested read-only every column except the non-key columns of a type that has
        /// a key column. The key columns themselves, and names with fewer than three pieces, get
        /// the flag.
        /// </summary>
        public void SetUnkeyedReadOnly()
        {
            List<string> types = GetKeyedTypeNames();
            foreach (DataColumn col in Columns)
            {
                string[] subPieces = col.ColumnName.Split(AxUtil.SPLITBY_DOT, 3);
                bool isProtected = false;
                if (subPieces.Length > 2 && subPieces[2] != "key")
                {
                    string c = subPieces[0] + "." + subPieces[1];
                    if (types.Contains(c))
                    {
                        isProtected = true;
                    }
                }
                if (!isProtected)
                {
                    SetReadOnly(col, false, true);
                }
            }
        }

        /// --- Make the Expr-based columns actually calculate with the proper contexts
        public void RecalculateExpressions()
        {
            // Columns are handled in column order, so a '#' reference reads the new value of an
            // expression column that comes earlier and the old value of one that comes later.
            // ExprContextRow must be a row of this table.
            foreach (DataColumn col in Columns)
            {
                string exprS = GetColumnProperty(col, "expr");
                if (exprS.Length > 0)
                {
                    Expr expr = GetReusableExpression(exprS);
                    ExprContextRow[col] = expr.Calc();
                }
            }
        }

        /// --- Save the process of re-parsing Exprs
        public Expr GetReusableExpression(string exprS)
        {
            Expr expr = null;
            if (expressionCache == null)
            {
                // The cache is created lazily; it is also null after deserialization, because it
                // is NonSerialized.
                expressionCache = new Dictionary<string, Expr>();
            }
            else if (expressionCache.ContainsKey(exprS))
            {
                expr = expressionCache[exprS];
            }
            if(expr == null)
            {
                expr = new Expr(exprS);
                expr.EvalVariable += new Expr_EvalIdentifierHandler(expr_EvalVariable);
                expressionCache[exprS] = expr;
            }
            return expr;
        }

        /// --- Resolve Expr variables to the current row
        private object expr_EvalVariable(object sender, char prefix, string ident, object tag)
        {
            if (prefix == '#')
            {
                if (ExprContextRow == null) throw new Exception("Attempt to resolve variable, when no current row exists");
                DataColumn col = ExprContextRow.Table.Columns[ident];
                if (col == null) throw new Exception("Column referenced in expression does not exist: " + ident);
                return ExprContextRow[col];
            }
            else if (prefix == '@')
            {
                if (ExprContextParams == null) throw new Exception("Attempt to resolve parameter, when no parameters exist");
                AxParameter p = ExprContextParams.Get(ident, false);
                if (p == null) throw new Exception("Parameter referenced in expression does not exist: " + ident);
                return p.SingleValue;
            }
            else if (prefix == '$' && ident == "now")
            {
                return DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Local);
            }
            else
            {
                throw new Exception("Unknown variable prefix: " + prefix);
            }
        }

        /// --- Given this DataTable, and a set of criteria, return the DataRows relevant to the current
        /// --- search.
        public DataRow[] SelectUsingValueFilters(DataRow parentRow, DataRelation parentRelation, out int nrows)
        {
            nrows = 0;
            DataRow[] rows;
            List<ValueFilter> sorters = new List<ValueFilter>();

            // Use any ValueFilters which have been set
            if (ValueFilters != null)
            {
                foreach (ValueFilter sorter in ValueFilters)
                {
                    // Only filters for this table that carry Values take part in filtering.
                    if (sorter.Column.Table == this && sorter.Values != null) sorters.Add(sorter);
                }
            }

            if (parentRelation == null) // We're at the top level get ALL THE ROWS
            {
                rows = Select();
            }
            else // Get the child rows.
            {
                rows = parentRow.GetChildRows(parentRelation);
            }
            // Once filtering is done the list is cleared and reused to hold the sort keys.
            nrows = FilterSortedRows(rows, sorters);
            sorters.Clear();

            // Process DefaultSortOrder for top level and child tables
            if (ValueFilters == null || ValueFilters.Count == 0)
            {
                if (DefaultSortOrder != null)
                {
                    string[] sortColS = AxUtil.SplitTrimCommaDelimString(DefaultSortOrder);
                    foreach (string cs in sortColS)
                    {
                        ValueFilter sorter = new ValueFilter();
                        string csT = cs.Trim();
                        // The suffix test is not case-sensitive, e.g. "Name desc" sorts column
                        // "Name" descending. Names of columns that do not exist are ignored.
                        if (cs.ToUpper().EndsWith(" ASC"))
                        {
                            csT = csT.Substring(0, csT.Length - 4).Trim();
                        }
                        if (cs.ToUpper().EndsWith(" DESC"))
                        {
                            sorter.Descending = true;
                            csT = csT.Substring(0, csT.Length - 5).Trim();
                        }
                        DataColumn col = Columns[csT];
                        if (col != null)
                        {
                            sorter.Column = col;
                            sorters.Add(sorter);
                        }
                    }
                }
            }
            else
            {
                // Every filter for this table becomes a sort key, including filters whose Values
                // is null, which compare raw column values.
                foreach (ValueFilter vf in ValueFilters) if (vf.Column.Table == this) sorters.Add(vf);
            }

            // Only the range [0, nrows) is sorted, so rows that were filtered out stay after it.
            if (sorters.Count > 0) Array.Sort(rows, 0, nrows, new MultiColumnComparer(sorters));

            return rows;
        }

        /// <summary>
        /// Moves rows that pass every filter with non-null Values to the front, in order, and
        /// returns how many there are. A row passes a filter when its value is a key in Values.
        /// With no filters, or none with Values, it returns rows.Length and nothing moves.
        /// </summary>
        public static int FilterSortedRows(DataRow[] rows, List<ValueFilter> vfs)
        {
            int nrows = 0;
            if (vfs == null || vfs.Count == 0 || rows.Length == 0) return rows.Length;
            // If it's all null, it has the same effect as a count > 0
            bool gotAnyFilterValues = false;            
            foreach (ValueFilter vf in vfs)
            {
                if (vf.Values != null) gotAnyFilterValues = true;
            }
            if (!gotAnyFilterValues) return rows.Length;
            int vfCount = vfs.Count;
            int[] vfColInd = new int[vfCount];
            int i;
            for (i = 0; i < vfCount; i++)
            {
                // Columns are looked up by name in the first row's table, so every row must come
                // from that table; a missing column throws.
                vfColInd[i] = rows[0].Table.Columns.IndexOf(vfs[i].Column.ColumnName);
                if (vfColInd[i] == -1) throw new Exception("590e");
            }
            int nrow = rows.Length;
            for (int row = 0; row < nrow; row++)
            {
                DataRow thisRow = rows[row];
                bool all_matched = true;
                for (int vfi = 0; vfi < vfCount; vfi++)
                {
                    if (vfs[vfi].Values != null)
                    {
                        Object val = thisRow[vfColInd[vfi]];
                        bool found = vfs[vfi].Values.ContainsKey(val);
                        if (!found) { all_matched = false; break; }
                    }
                }
                    
                if (all_matched)
                {
                    // Example: for [a,b,c] where b fails, a stays at 0, c is copied to index 1,
                    // and 2 is returned; index 2 still holds c.
                    if (row > nrows) rows[nrows] = rows[row];
                    nrows++;
                }
            }

            return nrows;
        }

        /// --- Change every value in the current selection to satisfy the given case.
        public int MassageColumn(string columnName, MassageKind kind, string arg1, int arg2)
        {
            // Works on every current row and passes null for arg3 and false for arg4.
            DataRow[] rows = this.Select();
            return MassageColumn(columnName, kind, rows, arg1, arg2, null, false);            
        }
        /// <summary>
        /// arg1 is the new value text (SetValue), the replacement text (ReplaceValue) or the
        /// expression (SetExpression, ReplaceExpression). arg2 is the length limit for Truncate,
        /// arg3 is the text to search for, and arg4 means case-sensitive. Returns how many rows
        /// changed; a missing column returns 0.
        /// </summary>
        public int MassageColumn(string columnName, MassageKind kind, DataRow[] rows, string arg1, int arg2, string arg3, bool arg4)
        {
            DataColumn column = this.Columns[columnName];
            if (column == null) return 0;
            if ((kind == MassageKind.TrimLR) ||
                (kind == MassageKind.Truncate) ||
                (kind == MassageKind.ReplaceValue) ||
                (kind == MassageKind.ReplaceExpression)
                )
            {
                // The check runs before any row is touched, so a wrong column type throws without
                // making partial edits.
                if (column.DataType != typeof(string))
                {
                    throw new Exception("The massage type " + kind + " can only be done on string columns");
                }
            }

            int changedValues = 0;

            if (kind == MassageKind.TrimLR)
            {
                foreach (DataRow row in rows)
                {
                    string val = row[column].ToString().Trim();
                    // A string never equals DBNull, so a null cell is replaced by an empty string
                    // and counted as a change.
                    if (!val.Equals(row[column]))
                    {
                        row[column] = val;
                        changedValues++;
                    }
                }
            }
            else if (kind == MassageKind.Truncate)
            {
                foreach (DataRow row in rows)
                {
                    string val = row[column].ToString();
                    // Example: with arg2 of 3, "abcdef" becomes "abc", and "ab" is left alone.
                    if (val.Length > arg2)
                    {
                        row[column] = val.Substring(0, arg2);
                        changedValues++;
                    }
                }
            }
            else if (kind == MassageKind.SetValue)
            {
                // First turn the string into the correct value
                object replVal = AxUtil.Convert(arg1, column.DataType);
                foreach (DataRow row in rows)
                {
                    // The text is converted once, before the loop. Rows that already hold an equal
                    // value are neither written nor counted.
                    if (!row[column].Equals(replVal))
                    {
                        row[column] = replVal;
                        changedValues++;
                    }
                }
            }
            else if (kind == MassageKind.ReplaceValue)
            {
                foreach (DataRow row in rows)
                {
                    string val = row[column].ToString();
                    if (arg4) // caseSens
                    {
                        if (val.IndexOf(arg3) >= 0)
                        {
                            row[column] = val.Replace(arg3, arg1);
                            changedValues++;
                        }
                    }
                    else
                    {
                        string rep = AxUtil.StringReplaceNoCase(val, arg3, arg1);
                        if (val != rep)
                        {
                            row[column] = rep;
                            changedValues++;
                        }
                    }
                }
            }
            else if (kind == MassageKind.SetExpression)
            {
                Expr evalExpr = GetReusableExpression(arg1);
                foreach (DataRow row in rows)
                {
                    // Each row becomes the context before Calc, so '#' variables read that row.
                    // The result is stored as Calc returns it.
                    ExprContextRow = row;
                    object oval = evalExpr.Calc();
                    if (!row[column].Equals(oval))
                    {
                        row[column] = oval;
                        changedValues++;
                    }
                }
            }
            else if (kind == MassageKind.ReplaceExpression)
            {
                Expr expr = GetReusableExpression(arg1);
                foreach (DataRow row in rows)
                {
                    ExprContextRow = row;
                    string val = row[column].ToString();
                    if (arg4) // caseSens
                    {
                        // The expression is evaluated only when arg3 is found, and the row counts
                        // as changed even if the new text matches the old.
                        if (val.IndexOf(arg3) >= 0)
                        {
                            string storeVal = AxUtil.Convert(expr.Calc(), typeof(string)).ToString();
                            row[column] = val.Replace(arg3, storeVal);
                            changedValues++;
                        }
                    }
                    else
                    {
                        // Without case sensitivity, the expression is evaluated for every row, and
                        // a row counts only when its text actually changes.
                        string storeVal = AxUtil.Convert(expr.Calc(), typeof(string)).ToString();
                        string rep = AxUtil.StringReplaceNoCase(val, arg3, storeVal);
                        if (val != rep)
                        {
                            row[column] = rep;
                            changedValues++;
                        }
                    }
                }
            }

            return changedValues;
        }
#pragma warning restore 1591
    }

    /// <summary>
    /// Compares rows on each ValueFilter's column in list order; the first non-zero result decides,
    /// and Descending reverses it.
    /// </summary>
    public class MultiColumnComparer : System.Collections.IComparer
    {
        private List<ValueFilter> vfs;
        private int vfCount;

        public MultiColumnComparer(List<ValueFilter> vfs)
        {
            this.vfs = vfs;
            // The count is captured here, so filters added to the list afterwards are ignored.
            vfCount = vfs.Count;
        }

        public int Compare(object x, object y)
        {
            DataRow row1 = (DataRow)x;
            DataRow row2 = (DataRow)y;
            for (int i = 0; i < vfCount; i++)
            {
                ValueFilter vf = vfs[i];
                Object val1 = row1[vf.Column];
                Object val2 = row2[vf.Column];
                if (vf.CustomSort && vf.Values != null)
                {
                    int sortVal1 = 0, sortVal2 = 0;
                    // With CustomSort, rows are ranked by the integer stored in Values. A value
                    // missing from Values gets rank 0, because TryGetValue leaves the default.
                    vf.Values.TryGetValue(val1, out sortVal1);
                    vf.Values.TryGetValue(val2, out sortVal2);
                    int res = sortVal1.CompareTo(sortVal2);
                    if (res != 0)
                    {
                        return vf.Descending ? -res : res;
                    }
                }
                else
                {
                    // Without CustomSort, the first row's value must implement IComparable.
                    int res = ((IComparable)val1).CompareTo(val2);
                    if (res != 0)
                    {
                        return vf.Descending ? -res : res;
                    }
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// Column also names the table the filter applies to. The keys of Values are the allowed
    /// values, and their integers are the sort ranks used with CustomSort.
    /// </summary>
    public class ValueFilter
    {
        public DataColumn Column;
        public Dictionary<Object, int> Values;
        public bool Descending;
        public bool CustomSort;
    }

    /// <summary>
    /// Serializes a Font as one FontConverter string under "Encoded"; SetObjectData parses it back
    /// into a new Font and ignores the obj passed in.
    /// </summary>
    public class FontSurrogate : ISerializationSurrogate
    {
        public void GetObjectData(Object obj, System.Runtime.Serialization.SerializationInfo info, StreamingContext context)
        {
            System.Drawing.Font font = obj as System.Drawing.Font;
            System.Drawing.FontConverter converter = new System.Drawing.FontConverter();
            info.AddValue("Encoded", converter.ConvertToString(font));
        }

        public Object SetObjectData(Object obj, System.Runtime.Serialization.SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            System.Drawing.FontConverter converter = new System.Drawing.FontConverter();
            return converter.ConvertFromString(info.GetString("Encoded"));
        }  
    }

}
