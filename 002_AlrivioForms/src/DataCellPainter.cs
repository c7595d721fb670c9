using System;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using Alrivio.Util;
using Alrivio.Data;

namespace Alrivio.Forms {
    /// <summary>
    /// Abstract base for painters of cells bound to one column. Subclasses own one edit control and
    /// implement show, populate and save; the base supplies text rendering, measuring and row value
    /// lookup.
    /// </summary>
    public abstract class DataCellPainter : CellPainter {
        /**
        * The purpose of this class is to paint the contents of a document data cell which displays
        * data from a particular database column.  For read-only operations such as printing and
        * just viewing a document, the DataCellPainter can simply paint the appropriate data.
        *
        * For new document entry, the DataCellPainter must be able to create an edit control, put it into
        * the correct position in a browsing form and send the result back to the underlying data component
        */ 

        protected CellData celldef;
        protected DataCellController cc;
        protected DataColumn column;

        public abstract void ShowControl(Control parent, Rectangle bounds);
        public abstract void PopulateControl(DataRow row);
        /// <summary>
        /// Callers rely on the return value to know whether the row was modified, so
        /// implementations compare before assigning.
        /// </summary>
        public abstract bool SaveValue(DataRow row);   // return true only if value is changed

        /// <summary>
        /// Picks a painter in a fixed order: no column, then "udef", then "count", then by column
        /// data type. Returns null when no branch matches, for example a byte[] column without an
        /// "image" clause.
        /// </summary>
        public static DataCellPainter CreateFromCellData(CellData celldef, DataCellController cc, DataColumn col, bool readOnly, Font font, AxPond mainPond, NutGroup nutGroup) {
            // if no column (but there is an expression), the painter can only perform readonly display of data

            if (col == null)
                return new TextCellPainter(celldef, cc, col, true, font);

            // An explicit control string on the cell wins; the display type lookup below only runs
            // when this is null.
            string ctrl = celldef.Ctrl;

            // for data display types, a control string come from the appropriate display type

            if (ctrl == null && mainPond!=null) {
                // An empty "dtype" property skips the lookup, so a column without a display type
                // keeps a null control string.
                string dtypeCode = AxDataTable.GetColumnProperty(col,"dtype");
                if (dtypeCode.Length > 0) {
                    string axisId = AxDataTable.GetColumnProperty(col,"axisid");
                    AxPond linkedPond = mainPond.GetLinkedPond(axisId);
                    if (linkedPond != null) {
                        SysDisplayType dtype = linkedPond.DisplayTypes.Get(dtypeCode);
                        if (dtype != null)
                            ctrl = dtype.ControlString;
                    }
                }
            }

            ControlString cs = new ControlString(ctrl);
            ControlString.Clause clause = cs.Get('c');

            // "udef" is a special control string that paints elements defined in code

            if (clause!=null && clause.Head == "udef") {
                // Any failure here (missing tail entries, unknown nut or type, no matching
                // constructor, a cast that fails) is swallowed and selection falls through to the
                // type-based painters.
                try {
                    string codeNutQualifiedName = clause.Tail[0];
                    string typeName = clause.Tail[1];
                    string codeNutName, codeNutNamespace;
                    NutGroup.ParseQualifiedNutName(codeNutQualifiedName, out codeNutNamespace, out codeNutName);
                    CodeNut cn = (CodeNut)nutGroup.GetNut(codeNutNamespace, codeNutName, typeof(CodeNut));
                    CodeController codeController = new CodeController(cn,  nutGroup.MainPond);
                    Type cpclass = codeController.FindType(typeName);
                    // A custom painter type must declare a public constructor with exactly this
                    // signature, or GetConstructor returns null and the invoke throws.
                    ConstructorInfo cpctor = cpclass.GetConstructor(new Type[] {typeof(CellData), typeof(DataCellController), typeof(DataColumn), typeof(bool), typeof(Font)});
                    DataCellPainter retval = (DataCellPainter)cpctor.Invoke(new object[] {celldef, cc, col, readOnly, font});
                    return retval;
                } catch { }
            }

            // "count" control shows the number of rows in the browser

            if (clause!=null && clause.Head == "count") {
                // A "count" clause with no tail entry throws on Tail[0]; the catch sends it on to
                // the type-based choice.
                try {
                    return new CounterCellPainter(celldef, cc, col, font, mainPond, clause.Tail[0]);
                } catch { }
            }

            // with data columns, the data type is especially important

            if (col.DataType == typeof(string)) {

                // Clause heads are tested in order and only the first match is used; "bool" and
                // "regex" need an exact tail length and otherwise fall back to plain text.
                if (clause!=null && clause.Head=="list")
                    return new ListCellPainter(celldef, cc, col, readOnly, cs, true, font);
                if (clause!=null && clause.Head=="combo")
                    return new ListCellPainter(celldef, cc, col, readOnly, cs, false, font);
                if (clause!=null && clause.Head=="code")
                    return new CodeListCellPainter(celldef, cc, col, readOnly, cs, font);
                if (clause!=null && clause.Head=="comma")
                    return new CommaDelimCellPainter(celldef, cc, col, readOnly, cs, font);
                // The two tail strings become the stored true and false values, so the column
                // keeps strings, not booleans.
                if (clause!=null && clause.Head=="bool" && clause.Tail.Length == 2)
                    return new CheckboxCellPainter(celldef, cc, col, readOnly, clause.Tail[0], clause.Tail[1], font);
                if (clause!=null && clause.Head=="regex" && clause.Tail.Length == 1)
                    return new RegExCellPainter(celldef,cc, col, readOnly, clause.Tail[0], font);

                // otherwise, just text
                return new TextCellPainter(celldef, cc, col, readOnly, font);
            }

            if (col.DataType == typeof(bool)) {
                return new CheckboxCellPainter(celldef, cc, col, readOnly, true, false, font);
            }

            // A numeric column with property "ref" set to "Y" gets a reference list only when a
            // main pond is available; otherwise it falls back to a spin editor.
            if (AxUtil.IsPrimitiveNumeric(AxUtil.TypeToPrimitive(col.DataType))) {
                if (mainPond!=null && AxDataTable.GetColumnProperty(col,"ref")=="Y")
                    return new ReferenceListCellPainter(celldef, cc, col, mainPond,  readOnly, font);
                return new NumericCellPainter(celldef, cc, col, readOnly, font);
            }

            if (col.DataType == typeof(AxDate)) {
                return new DateCellPainter(celldef, cc, col, readOnly, font);
            }

            if (col.DataType == typeof(DateTime)) {
                return new DateTimeCellPainter(celldef, cc, col, readOnly, font);
            }

            if (col.DataType == typeof(byte[]) && clause!=null && clause.Head=="image") {
                return new ImageCellPainter(celldef, cc, col, readOnly, font);
            }

            return null;
        }

        protected DataCellPainter(CellData celldef, DataCellController cc, DataColumn col, Font font) {
            this.celldef = celldef;
            this.cc = cc;
            this.font = font;
            this.column = col;

            // With no controller, default to black, top-left text.
            if (cc != null) {
                this.color = cc.CellDef.FontColor;
                this.align = cc.CellDef.Alignment;
            } else {
                this.color = Color.Black;
                this.align = ContentAlignment.TopLeft;
            }
        }

        public virtual void RefreshChoices(string replaceControlString) {
        }

        public virtual void ZoomEdit() {
            // only implement this operation if you expect to display a zoom dialog
        }

        public virtual int MeasureContents(DataRow row, bool isForPrint, Font font) {
            string text = GetText(row);
            return CellController.MeasureTextHeight(text, celldef.Width, font, !isForPrint);
        }

        public virtual void Paint(Graphics g,Rectangle cellRect, Rectangle dataRect, Rectangle visibleRect, DataRow row, bool isForPrint) { 
            string text = GetText(row);
            DrawString(g,text,font, !isForPrint, celldef,dataRect,visibleRect,this.color,this.align, !isForPrint);
        }

        /// <summary>
        /// A display expression takes priority over the column value. An expression error is shown
        /// as its message text instead of being thrown, so painting never fails on a bad
        /// expression.
        /// </summary>
        public string GetText(DataRow row) {
            // get a text string representing a row's CellData definition

            CellData cd = celldef;
            if (cd.DisplayExpr != null && cd.DisplayExpr.Length > 0) {

                AxDataTable table = (AxDataTable)row.Table;

                try {
                    Expr e = table.GetReusableExpression(cd.DisplayExpr);
                    // The context row must be set before Calc, because the reusable expression is
                    // shared across rows of the table.
                    table.ExprContextRow = row;  
                    object val = e.Calc();
                    if (val == null)
                        return "";
                    else
                        return val.ToString();
                } catch (Exception ex) {
                    return ex.Message;
                }
            } else {

                object rowValue = GetRowValue(row);
                if (rowValue == null)
                    return "";

                // Booleans are shown as "X" for true and "_" for false, which is also what print
                // output of checkboxes uses.
                if (rowValue is bool) {
                    if (!(bool)rowValue)
                        return "_";
                    else
                        return "X";
                }

                if (rowValue is AxDate) {
                    AxDate d = (AxDate)rowValue;
                    DateTime dd = d.ToDateTime();
                    return dd.ToString("d");
                }

                if (rowValue is DateTime) {
                    return ((DateTime)rowValue).ToString("g");
                }

                if (rowValue is byte[]) {
                    return "(Editing mode not set for binary data)";
                }

                return rowValue.ToString();
            }
        }
        
        public virtual object GetRowValue(DataRow row) {
            CellData cd = celldef;

            // for cells without a column for data, there is no value per a row
            if (cd.Col == null || cd.Col.Length == 0)
                return null;
            // Deleted rows throw on current-version access, so the original version is read
            // instead.
            try {
                if (row.RowState == DataRowState.Deleted)
                    return row[cd.Col,DataRowVersion.Original];
                else
                    return row[cd.Col];
            } catch {
                // if this is a mystery column name, show it as such. 
                return "?:"+cd.Col;
            }
        }

        /// <summary>
        /// T holds the raw values and D their display forms; the base makes both the same array, so
        /// subclasses that change D must copy it first.
        /// </summary>
        public virtual void UniqueValues(AxDataTable selTable, out object[] allValuesT, out object[] allValuesD) {
            // only implement this operation if you expect to display sorted controls
            allValuesT = (object[])selTable.UniqueValues(celldef.Col);
            allValuesD = allValuesT;
        }
    }
}
