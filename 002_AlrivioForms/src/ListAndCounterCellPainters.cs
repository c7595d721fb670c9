/*
 * Cell painters that edit one DataRow column through DevExpress editors: a code-to-text list, a
 * free comma-delimited combo, a reference picker backed by cached references from a linked pond,
 * and a read-only counter display. The painters share a cycle: RefreshChoices fills the editor's
 * items, ShowControl places the editor over the cell, PopulateControl loads the row value into it,
 * and SaveValue writes it back, returning true only when the stored value changed. Choice lists
 * come from the tail of the 'c' entry of a ControlString. The reference painter also turns stored
 * integer keys into display text for painting, value lists and sorting, prefetching keys the cache
 * lacks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Drawing;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.Controls;

using Alrivio.Util;
using Alrivio.Data;

namespace Alrivio.Forms
{
    /// <summary>
    /// Stores a code in the column but shows its text; entries in 'c' look like "code=text", and
    /// dict maps each code to its text so Paint can work without the editor.
    /// </summary>
    public class CodeListCellPainter : ListCellPainter
    {
        protected Dictionary<string, string> dict = new Dictionary<string, string>();

        public CodeListCellPainter(CellData celldef, DataCellController cc, DataColumn col, bool readOnly, ControlString cs, Font font)
            : base(celldef, cc, col, readOnly, cs, true, font)
        {
        }

        /// <summary>
        /// A null argument keeps the current control string and only rebuilds the lists from it.
        /// </summary>
        public override void RefreshChoices(string replaceControlString)
        {
            if (replaceControlString != null)
            {
                cs = new ControlString(replaceControlString);
            }
            // The editor items and dict are cleared together so both hold the same entries after a
            // rebuild.
            this.ctrl.Properties.Items.Clear();
            dict.Clear();
            if (cs.Get('c') != null)
            {
                foreach (string s in cs.Get('c').Tail)
                {
                    CodeListItem item = new CodeListItem();
                    // Splits at the first '=' only, so "a = b=c" gives code "a" and text "b=c".
                    int i = s.IndexOf('=');
                    if (i >= 0)
                    {
                        item.Code = s.Substring(0, i).Trim();
                        item.Value = s.Substring(i + 1).Trim();
                    }
                    else
                    {
                        // An entry with no '=' is stored under the empty code, which matches a
                        // null column value in PopulateControl because DBNull prints as "".
                        item.Code = "";
                        item.Value = s.Trim();
                    }
                    this.ctrl.Properties.Items.Add(item);
                    // Dictionary.Add throws ArgumentException on a repeated code, including two
                    // entries with no '=', and the entries after it are then not added.
                    dict.Add(item.Code, item.Value);
                }
            }
        }

        /// <summary>
        /// ToString returns Value, so the combo lists the text while the item carries the code.
        /// </summary>
        protected class CodeListItem
        {
            public string Code, Value;
            public override string ToString()
            {
                return Value;
            }
        }

        public override void ShowControl(Control parent, Rectangle bounds)
        {
            positionEditor(ctrl, parent, bounds, 0, -2);
        }

        public override void PopulateControl(DataRow row)
        {
            // Clearing the selection first means a stored code with no matching item shows an
            // empty editor.
            ctrl.SelectedIndex = -1;
            string ix = row[column].ToString();
            // Compares the code text with the column value's ToString and selects the first match
            // found from the end of the list.
            for (int i = this.ctrl.Properties.Items.Count - 1; i >= 0; i--)
            {
                CodeListItem item = (CodeListItem)this.ctrl.Properties.Items[i];
                if (item.Code == ix)
                {
                    ctrl.SelectedIndex = i;
                    break;
                }
            }
        }

        public override bool SaveValue(DataRow row)
        {
            // A value that matches no code leaves no item selected, and the stored value is kept.
            CodeListItem item = ctrl.EditValue as CodeListItem;
            if (item == null || row[column].Equals(item.Code)) return false;
            row[column] = item.Code;
            return true;
        }

        public override void Paint(Graphics g, Rectangle cellRect, Rectangle dataRect, Rectangle visibleRect, DataRow row,  bool isForPrint)
        {
            string ix = row[column].ToString();
            string txt = "";
            // When the code is missing, TryGetValue sets txt to null rather than keeping the empty
            // string.
            dict.TryGetValue(ix, out txt);
            // The highlight flag and the last flag are on for screen drawing and off when
            // printing.
            DrawString(g, txt, font, !isForPrint /* highlight */, celldef, dataRect, visibleRect, color, align, !isForPrint);
        }
    }

    public class CommaDelimCellPainter : DataCellPainter
    {
        protected CommaDelimComboBox ctrl; // may not be a comma-delimited list if control string "c" given
        protected ControlString cs;

        // -----------------------
        // CommaDelimCellPainter
        //
        // combo box kind of editor where we store and display
        // the result as a comma-delimited list
        // -----------------------
        public CommaDelimCellPainter(CellData celldef, DataCellController cc, DataColumn col, bool readOnly, ControlString cs, Font font)
            : base(celldef, cc, col, font)
        {
            this.cs = cs;

            // The editor must exist before RefreshChoices, which clears and fills its items.
            ctrl = new CommaDelimComboBox();
            ctrl.ReadOnly = readOnly;
            RefreshChoices(null);

            ctrl.HAlignment = AlignmentToDevEx(celldef.Alignment);
        }

        public override void RefreshChoices(string replaceControlString)
        {
            if (replaceControlString != null)
            {
                cs = new ControlString(replaceControlString);
            }
            ctrl.ClearItems();
            if (cs.Get('c') != null)
            {
                foreach (string s in cs.Get('c').Tail)
                {
                    ctrl.AddItem(s);
                }
            }
        }

        public override Control Control { get { return ctrl; } }

        public override void ShowControl(Control parent, Rectangle bounds)
        {
            // The editor height is forced to 20 whatever height the cell has.
            bounds.Height = 20;
            positionEditor(ctrl, parent, bounds, 0, -2);
        }

        public override void PopulateControl(DataRow row)
        {
            ctrl.Text = row[column].ToString();
        }

        public override bool SaveValue(DataRow row)
        {
            // The text is compared with the stored object, so an empty editor over a DBNull value
            // counts as a change and stores "".
            if (row[column].Equals(ctrl.Text)) return false;
            row[column] = ctrl.Text;
            return true;
        }
    }

    /// <summary>
    /// Edits an integer key column whose choices are references of a linked type; key 0 means no
    /// reference.
    /// </summary>
    public class ReferenceListCellPainter : DataCellPainter
    {
        protected DevExpress.XtraEditors.ComboBoxEdit ctrl;
        protected AxTypeRef typeRef;
        protected bool allowNullRef;
        protected AxPond targetPond;

        public ReferenceListCellPainter(CellData celldef, DataCellController cc, DataColumn col, AxPond mainPond, bool readOnly, Font font)
            : base(celldef, cc, col, font)
        {
            ctrl = new ComboBoxEdit();
            ctrl.Properties.ReadOnly = readOnly;
            ctrl.KeyDown += new KeyEventHandler(ctrl_KeyDown);
            EditorButton bt = new EditorButton(ButtonPredefines.Combo);
            ctrl.Properties.Buttons.Add(bt);
            ctrl.ButtonClick += new ButtonPressedEventHandler(ctrl_ButtonPressed);
            ctrl.Properties.ImmediatePopup = true;
            // Set before RefreshChoices so the null reference is the first item.
            allowNullRef = true; // when unselected, like a comboBox

            // The link is looked up as "axisid.type" from the column's properties;
            // GetLinkedAxisType also sets targetPond.
            string axref = AxDataTable.GetColumnProperty(col, "axisid") + "." + AxDataTable.GetColumnProperty(col, "type");
            AxCompoundType targetType = mainPond.GetLinkedAxisType(axref, out targetPond);
            // With no target type typeRef stays null, and PopulateControl, SaveValue and the
            // search button then do nothing.
            if (targetType != null)
            {
                try
                {
                    typeRef = targetPond.GetCachedReferences(targetType);
                }
                catch (Exception ex)
                {
                    // A failed load is reported and leaves typeRef null, with the same effect as a
                    // missing type.
                    MessageForm.ShowOK(ctrl.FindForm(), ex.Message);
                    typeRef = null;
                }
                RefreshChoices(null);
            }

            ctrl.Properties.Appearance.TextOptions.HAlignment = AlignmentToDevEx(celldef.Alignment);
        }

        private void ctrl_KeyDown(object sender, KeyEventArgs e)
        {
            // pop-up the search screen if Enter key is hit
            if (e.KeyCode == Keys.Return && !ctrl.IsPopupOpen)
            {
                // Buttons[1] has to be a Combo-kind button, or ctrl_ButtonPressed returns without
                // opening the search.
                ctrl_ButtonPressed(ctrl,
                    new ButtonPressedEventArgs(ctrl.Properties.Buttons[1]));
            }
        }

        public override void RefreshChoices(string replaceControlString)
        {
            this.ctrl.Properties.Items.Clear();
            if (allowNullRef)
            {
                this.ctrl.Properties.Items.Add(AxFishRef.NullRef);
            }
            if (typeRef != null)
            {
                foreach (AxFishRef item in typeRef.GetAll())
                {
                    this.ctrl.Properties.Items.Add(item);
                }
            }
        }

        private void ctrl_ButtonPressed(object sender, ButtonPressedEventArgs e)
        {
            // Only the combo button opens the search; any other button is ignored.
            if (e.Button.Kind != DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)
            {
                return;
            }
            if (typeRef == null)
            {
                return;
            }
            // try to match the current text with an existing reference
            string typeString = null;
            // Typed text seeds the search; when a reference is already selected, EditValue is not
            // a string and the search starts empty.
            if (ctrl.EditValue is string)
            {
                typeString = ctrl.Text;
            }
            // show the search screen
            AxFishRef almostTargetItem;
            bool requireRefreshPond;
            using (SearchForm sf = new SearchForm())
            {
                // A cancelled search returns here and leaves the editor unchanged.
                if (!sf.ShowDialog(ctrl.FindForm(), targetPond, typeRef, typeString, 
                                   out almostTargetItem, out requireRefreshPond)) return;
            }
            // Reloading before selecting lets records created in the search appear in the list.
            if (requireRefreshPond && targetPond != null && typeRef != null)
            {
                // refresh so our screen shows the new record(s)
                typeRef.RefreshAll();
                RefreshChoices(null);
            }
            if (almostTargetItem != null)
            {
                // if our control doesn't have it, add it..

                int ix = ctrl.Properties.Items.IndexOf(almostTargetItem);
                // IndexOf relies on the reference's equality; a reference not in the list is
                // appended and selected.
                if (ix >= 0)
                {
                    ctrl.SelectedIndex = ix;
                }
                else
                {
                    ctrl.Properties.Items.Add(almostTargetItem);
                    ctrl.SelectedIndex = ctrl.Properties.Items.Count -1;
                }
            }
        }

        public override Control Control { get { return ctrl; } }

        public override void ShowControl(Control parent, Rectangle bounds)
        {
            positionEditor(ctrl, parent, bounds, 0, -2);
        }

        public override void PopulateControl(DataRow row)
        {
            if (typeRef == null) return;

            // The cast needs an int column; null and 0 both show as empty text.
            int val = row.IsNull(column) ? 0 : (int)row[column];
            if (val == 0)
            {
                ctrl.EditValue = "";
            }
            else
            {
                ctrl.EditValue = typeRef.Get(val); // may pass a "null" object
            }
        }

        public override bool SaveValue(DataRow row)
        {
            // Without the references the editor was not populated, so the stored key is kept.
            if (typeRef == null) return false;
            // The popup is closed before EditValue is read.
            ctrl.ClosePopup();
            int val = 0;
            // A string EditValue is text not matched to a reference: blank text stores 0, anything
            // else throws so the edit is refused.
            if (ctrl.EditValue is string)
            {
                if (((string)ctrl.EditValue).Trim().Length == 0)
                {
                    val = 0;
                }
                else
                {
                    throw new Exception("Must choose a value from the list");
                }
            }
            else if (ctrl.EditValue is AxFishRef)
            {
                val = ((AxFishRef)ctrl.EditValue).Key;
            }
            // The boxed int is compared with the stored value, so a DBNull cell differs from 0 and
            // gets 0 written.
            if (row[column].Equals(val)) return false;
            row[column] = val;
            return true;
        }

        /// <summary>
        /// Gives the display text for the row's key: "" for 0, the reference's Display when found,
        /// the raw value's text otherwise, and "?:" plus the column name if reading fails.
        /// </summary>
        public override object GetRowValue(DataRow row)
        {
            CellData cd = celldef;
            if (cd.Col == null || cd.Col.Length == 0) return null;

            try
            {
                object v = row[cd.Col];
                if (v is int && typeRef != null)
                {
                    int ix = (int)v;
                    if (ix == 0) return "";

                    AxFishRef fishRef;
                    if (typeRef.IsCached(ix))
                    {
                        fishRef = typeRef.Get(ix);
                    }
                    else
                    {
                        // On a cache miss the base UniqueValues collects every key in the table
                        // and PreFetch loads them together, so later rows find theirs cached.
                        object[] allValuesT, allValuesD;
                        base.UniqueValues((AxDataTable)column.Table,
                            out allValuesT, out allValuesD);
                        // make sure we have the display value..
                        typeRef.PreFetch(allValuesT);
                        fishRef = typeRef.Get(ix);
                    }
                    // A key still unknown after the prefetch falls through to its raw text.
                    if (fishRef != null) return fishRef.Display;
                }
                // else just return the "raw" value
                return v.ToString();
            }
            catch
            {
                return "?:" + cd.Col;
            }
        }

        /// <summary>
        /// Returns keys in allValuesT and matching display names in allValuesD, both null when
        /// there are no references.
        /// </summary>
        public override void UniqueValues(AxDataTable selTable, out object[] allValuesT, out object[] allValuesD)
        {
            allValuesT = null;
            allValuesD = null;
            if (typeRef == null) return;

            // this returns the set of keys
            base.UniqueValues(selTable, out allValuesT, out allValuesD);

            // build a matching array of displayable names, and sort this "type" array
            allValuesD = new object[allValuesT.Length];
            // The copy only sizes and fills the array; each slot is overwritten below.
            Array.Copy(allValuesT, allValuesD, allValuesT.Length);
            for (int i = allValuesT.Length - 1; i >= 0; i--)
            {
                // Keys must be boxed ints or this cast throws.
                int ii = (int)allValuesT[i];
                AxFishRef fishRef = typeRef.Get(ii); // if needed, the "get" will do a prefetch
                if (fishRef == null)
                {
                    // A key with no reference is shown as its number.
                    allValuesD[i] = ii.ToString();
                }
                else
                {
                    allValuesD[i] = fishRef.Display;
                }
            }
            // Sorts by display name and moves the keys with them; keys {3, 7} with names {"Zed",
            // "Abe"} become names {"Abe", "Zed"} and keys {7, 3}.
            Array.Sort(allValuesD, allValuesT);
        }
    }

    /// <summary>
    /// Shows the column value read-only, and for a row whose value is empty or 0 shows the next
    /// value of a counter from a linked pond instead.
    /// </summary>
    public class CounterCellPainter : DataCellPainter
    {
        protected TextEdit ctrl;
        protected AxPond counterPond;
        protected string counterName;

        public CounterCellPainter(CellData celldef, DataCellController cc
            , DataColumn col, Font font, AxPond mainPond, string qualCounterName)
            : base(celldef, cc, col, font)
        {
            ctrl = new TextEdit();
            ctrl.Properties.Appearance.TextOptions.HAlignment = AlignmentToDevEx(celldef.Alignment);
            ctrl.Properties.ReadOnly = true;

            // The qualified name splits at the first dot only, so "a.b.c" gives pond "a" and
            // counter "b.c"; a name with no dot leaves counterPond null and no counter is shown.
            string[] ss = qualCounterName.Split(AxUtil.SPLITBY_DOT, 2);
            if (ss.Length == 2)
            {
                counterPond = mainPond.GetLinkedPond(ss[0]);
                counterName = ss[1];
            }
        }

        public override Control Control { get { return ctrl; } }

        public override void ShowControl(Control parent, Rectangle bounds)
        {
            positionEditor(ctrl, parent, bounds, 0, -2);
        }

        public override void PopulateControl(DataRow row)
        {
            ctrl.EditValue = row[column];

            if (ctrl.Text.Length == 0 || ctrl.Text == "0") // new rows may have a temp id set to zero
            {
                if (counterPond != null)
                {
                    // id counter will be zero for "0"
                    CounterFormatter counterFormatter = CounterFormatter.CreateFromCounter(counterPond, counterName);
                    // The next value is formatted for the column's data type before being shown.
                    ctrl.EditValue = counterFormatter.FormatNextValue(column.DataType);
                }
            }
        }

        public override bool SaveValue(DataRow row)
        {
            // Whatever the editor holds is written back, so a row holding 0 receives the shown
            // counter value when it differs from the stored one.
            if (row[column].Equals(ctrl.EditValue)) return false;
            row[column] = ctrl.EditValue;
            return true;
        }
    }
}
