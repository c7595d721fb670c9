/*
 * Paints parameter values into grid cells and supplies a DevExpress editor for changing them.
 * CreateFromParameter picks a painter subclass from the parameter's primitive type and, when one
 * is configured, from the 'c' clause of a linked display type's control string. Each painter owns
 * one editor control. ShowControl places that editor over the cell, PopulateControl copies the
 * parameter into it (first writing a default into an unset parameter), and SaveValue writes the
 * edited value back; some overrides throw when the input can't be stored. Paint draws the stored
 * value as text through the shared DrawString.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using Alrivio.Data;
using Alrivio.Util;

using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;

namespace Alrivio.Forms {
	public abstract class CellPainter {
		public abstract Control Control { get; }
		/// <summary>
		/// Drawing settings used by Paint; ParamCellPainter's constructor fills color and align
		/// from the cell definition, or with black and TopLeft when no controller is given.
		/// </summary>
		protected Font font;
		protected Color color;
		protected ContentAlignment align;

		protected CellPainter() {
		}

		/// <summary>
		/// Rectangle is a struct, so Offset shifts only this local copy and the caller's bounds
		/// stay unchanged. Every painter here passes (0, -2), which lifts the editor two pixels
		/// above the cell. Bounds and Parent are set before Visible and Focus because a WinForms
		/// control can't take focus until it is parented and visible.
		/// </summary>
		protected void positionEditor(Control ctrl, Control parent, Rectangle bounds, int offsetx, int offsety) {
			bounds.Offset(offsetx, offsety);
			ctrl.Bounds = bounds;
			ctrl.Parent = parent;
			ctrl.Visible = true;
			ctrl.BringToFront();
			ctrl.Focus();
		}

		/// <summary>
		/// Only the horizontal part of the alignment is kept: the left column maps to Near, the
		/// right column to Far, and every centre value falls to Center.
		/// </summary>
		public static HorzAlignment AlignmentToDevEx(ContentAlignment align) {
			switch (align) {
				case ContentAlignment.TopLeft:
				case ContentAlignment.MiddleLeft:
				case ContentAlignment.BottomLeft:
					return HorzAlignment.Near;
				case ContentAlignment.TopRight:
				case ContentAlignment.MiddleRight:
				case ContentAlignment.BottomRight:
					return HorzAlignment.Far;
				default:
					return HorzAlignment.Center;
			}
		}

		/// <summary>
		/// Returns without drawing for a null string or when the data rectangle lies wholly outside
		/// the visible area. For example, a CodeList value with no dictionary entry arrives here as
		/// null and leaves the cell blank.
		/// </summary>
		public static void DrawString(Graphics g, string s, Font f, bool allowHyperlinkFormat, CellBase celldef, Rectangle dataRect, Rectangle visibleRect, Color color, ContentAlignment align, bool fastScreenMode) {
			if (s == null)
				return;
			if (!dataRect.IntersectsWith(visibleRect))
				return;

			// A new underlined Font is built only for cells whose definition carries a Hyperlink
			// and when the caller allows it; every Paint override here passes false.
			if (allowHyperlinkFormat && celldef != null && celldef.Hyperlink != null) {
				f = new Font(f, FontStyle.Underline);
			}

			// Paint passes !isForPrint, so screen painting takes this TextRenderer branch and
			// printing takes the GDI+ branch below. Text longer than 750 characters is cut to its
			// first 750 plus " ...".
			if (fastScreenMode) {
				// My tests show that TextRenderer w/ GDI has a good separation of text and ambience...
				if (s.Length > 750)
					s = s.Substring(0, 750) + " ...";
				TextFormatFlags flags = TextFormatFlags.NoPrefix | TextFormatFlags.TextBoxControl
					| TextFormatFlags.WordBreak | TextFormatFlags.PreserveGraphicsClipping; //PreserveGraphicsClipping - or cell will overlap here edit boxes
				// Only TopCenter and TopRight change the horizontal placement; any other
				// alignment, MiddleRight for instance, draws left-aligned from the top.
				if (align == ContentAlignment.TopCenter)
					flags |= TextFormatFlags.HorizontalCenter;
				else if (align == ContentAlignment.TopRight)
					flags |= TextFormatFlags.Right;
				TextRenderer.DrawText(g, s, f, dataRect, color, flags);
				return;
			}

			// The same two-case alignment mapping as the screen branch, expressed through
			// StringFormat for Graphics.DrawString.
			StringFormat sf = new StringFormat();
			if (align == ContentAlignment.TopCenter)
				sf.Alignment = StringAlignment.Center;
			else if (align == ContentAlignment.TopRight)
				sf.Alignment = StringAlignment.Far;
			g.DrawString(s, f, new SolidBrush(color), dataRect, sf);
		}
	}

	/// <summary>
	/// ParamCellWriter handles displaying and modifying a single parameter.
	/// It maintains an instance of a control for that purpose.
	/// </summary>
	public abstract class ParamCellPainter : CellPainter {
		protected AxParameter param;

		public abstract void ShowControl(Control parent, Rectangle bounds);
		public abstract void PopulateControl();
		public abstract void SaveValue();

		/// <summary>
		/// DisplayType is split once by AxUtil.SPLITBY_DOT: the first part names a linked pond and
		/// the second a display type in it, whose ControlString selects the widget. Without
		/// mainPond, or when any lookup fails, devStyle stays null and the choice rests on the
		/// primitive alone. Returns null for primitives with no painter.
		/// </summary>
		public static ParamCellPainter CreateFromParameter(AxParameter param, CellController cc, Font font, AxPond mainPond) {
			//first, see if the property has a display type that can specify different widgets to the user...
			string devStyle = null;
			string[] ss;
			AxPond subPond;
			if (mainPond != null && param.DisplayType != null) {
				ss = param.DisplayType.Split(AxUtil.SPLITBY_DOT, 2);
				if (ss.Length == 2) {
					subPond = mainPond.GetLinkedPond(ss[0]);
					if (subPond != null) {
						SysDisplayType sdt = subPond.DisplayTypes.Get(ss[1]);
						if (sdt != null) devStyle = sdt.ControlString;
					}
				}
			}

			ControlString cs = null;
			if (devStyle != null)
				cs = new ControlString(devStyle);

			ControlString.Clause controlClause = null;
			if (cs != null)
				controlClause = cs.Get('c');

			//then, write the parameter appropriately for its type
			if (param.Primitive == AxPrimitive.STRING) {
				if (controlClause != null && controlClause.Head == "list")
					return new ListParamCellPainter(param, font, cc, cs, false);
				if (controlClause != null && controlClause.Head == "combo")
					return new ListParamCellPainter(param, font, cc, cs, false);
				if (controlClause != null && controlClause.Head == "code")
					return new CodeListParamCellPainter(param, font, cc, cs);
				// Example: a 'c' clause with head "bool" and two tail items gives a checkbox that
				// stores the first item when checked and the second when unchecked. A "bool" head
				// with any other tail count falls through to a plain text editor.
				if (controlClause != null && controlClause.Head == "bool" && controlClause.Tail.Length == 2)
					return new CheckboxParamCellPainter(param, font, cc, controlClause.Tail[0], controlClause.Tail[1]);
				//else:
				return new TextParamCellPainter(param, font, cc);
			}
			if (param.Primitive == AxPrimitive.BOOL)
				return new CheckboxParamCellPainter(param, font, cc, true, false);
			// Numeric and KEY parameters marked IsReference get a dropdown of referenced records,
			// filled through mainPond; all others are edited as text.
			if (AxUtil.IsPrimitiveNumeric(param.Primitive) || param.Primitive == AxPrimitive.KEY) {
				if (param.IsReference)
					return new ReferenceListParamCellPainter(param, font, cc, mainPond);
				//else:
				return new TextParamCellPainter(param, font, cc);
			}
			if (param.Primitive == AxPrimitive.DATE)
				return new DateParamCellPainter(param, font, cc);
			if (param.Primitive == AxPrimitive.DATETIME)
				return new DateTimeParamCellPainter(param, font, cc);

			//else:
			return null;
		}

		protected ParamCellPainter(AxParameter param, Font font, CellController cc) : base() {
			this.param = param;
			this.font = font;
			if (cc != null) {
				this.color = cc.CellDef.FontColor;
				this.align = cc.CellDef.Alignment;
			} else {
				this.color = System.Drawing.Color.Black;
				this.align = ContentAlignment.TopLeft;
			}
		}

		public virtual void Paint(Graphics g, Rectangle cellRect, Rectangle dataRect, Rectangle visibleRect, bool isForPrint) {
			DrawString(g, param.ToString(), font, false, null, dataRect, visibleRect, color, align, !isForPrint);
		}
	}

	public class TextParamCellPainter : ParamCellPainter {
		protected TextEdit ctrl;

		public TextParamCellPainter(AxParameter param, Font font, CellController cc) : base(param, font, cc) {
			ctrl = new TextEdit();
		}

		public override Control Control {
			get { return ctrl; }
		}

		public override void ShowControl(Control parent, Rectangle bounds) {
			positionEditor(ctrl, parent, bounds, 0, -2);
		}

		public override void PopulateControl() {
			// Opening the editor on an unset single-valued parameter writes a default value into
			// the parameter itself, even if the user saves nothing later.
			if (!param.IsSet && !param.IsMultiple) //if it has no values (and it is not multiple), then we create a default value for it (makes it more user friendly)
				param.SingleValue = AxUtil.CreateDefaultValue(param.Primitive, null);
			ctrl.Text = param.ToString();
			ctrl.SelectAll();
		}

		/// <summary>
		/// Multiple-valued parameters accept comma-separated text, for example "3, 7" becoming two
		/// values. An empty list or an empty first entry clears the parameter. Every other entry is
		/// converted to the primitive's type, and the first one that fails raises an exception
		/// naming the bad text and the type, which replaces the conversion error.
		/// </summary>
		public override void SaveValue() {
			string[] epValues;
			if (param.IsMultiple)
				epValues = AxUtil.SplitTrimCommaDelimString(ctrl.Text);
			else
				epValues = new string[]{ ctrl.Text };
			if (epValues.Length == 0 || epValues[0].Length == 0) {
				param.Clear();
				return;
			}
			//else:
			ArrayList v = new ArrayList(epValues.Length);
			if (param.Primitive == AxPrimitive.STRING)
				v.AddRange(epValues);
			else {
				Type epType = AxUtil.PrimitiveToType(param.Primitive);
				for (int i = 0; i < epValues.Length; i++) {
					try {
						v.Add(AxUtil.Convert(epValues[i], epType));
					} catch {
						throw new Exception("'"+epValues[i]+"' is not a valid number("+epType.Name+")");
					}
				}
			}
			if (param.IsMultiple) {
				param.MultiValue = v;
			} else {
				// Single-valued parameters always produce exactly one entry here, since the text
				// was wrapped as one element and the empty case returned above.
				param.SingleValue = v[0];
			}
		}
	}

	public class CheckboxParamCellPainter : ParamCellPainter {
		protected CheckEdit ctrl;
		protected object trueValue;
		protected object falseValue;

		/// <summary>
		/// trueValue and falseValue are the objects stored in the parameter; the factory passes
		/// true/false for BOOL parameters and two strings for a "bool" control clause.
		/// </summary>
		public CheckboxParamCellPainter(AxParameter param, Font font, CellController cc, object trueValue, object falseValue) : base(param, font, cc) {
			if (param.IsMultiple)
				throw new Exception("Cannot display multiple parameters in a checkbox");
			this.trueValue = trueValue;
			this.falseValue = falseValue;
			ctrl = new CheckEdit();
			ctrl.Text = "";
			ctrl.BackColor = System.Drawing.Color.Transparent;
		}

		public override Control Control {
			get { return ctrl; }
		}

		public override void ShowControl(Control parent, Rectangle bounds) {
			positionEditor(ctrl, parent, bounds, 0, -2);
		}

		public override void PopulateControl() {
			if (!param.IsSet)
				param.SingleValue = falseValue;
			// Equals compares against trueValue, so any stored value other than trueValue shows
			// the box unchecked.
			ctrl.Checked = param.SingleValue.Equals(trueValue);
		}

		public override void SaveValue() {
			param.SingleValue = ctrl.Checked ? trueValue : falseValue;
		}
	}

	public class DateParamCellPainter : ParamCellPainter {
		protected DateEdit ctrl;

		public DateParamCellPainter(AxParameter param, Font font, CellController cc) : base(param, font, cc) {
			if (param.IsMultiple)
				throw new Exception("Cannot display multiple parameters in a DateTime control");

			ctrl = new DateEdit();
			ctrl.Properties.DisplayFormat.FormatString = "d";
			ctrl.Properties.EditFormat.FormatString = "d";
			// Setting NullDate to DateTime with zero ticks makes that value display as empty in
			// the editor.
			ctrl.Properties.NullDate = new DateTime(0);
		}

		public override Control Control {
			get { return ctrl; }
		}

		public override void ShowControl(Control parent, Rectangle bounds) {
			positionEditor(ctrl, parent, bounds, 0, -2);
		}

		public override void PopulateControl() {
			if (!param.IsSet) {
				param.SingleValue = new AxDate(DateTime.Today);
			}
			// The cast assumes a DATE parameter always holds an AxDate; a blank AxDate clears the
			// editor instead of showing a date.
			AxDate d = (AxDate)param.SingleValue;
			if (d.IsBlank)
				ctrl.EditValue = null;
			else
				ctrl.DateTime = d.ToDateTime();
			ctrl.SelectAll();
		}

		public override void SaveValue() {
			DateTime dt;
			// An emptied editor stores a parameterless AxDate rather than clearing the parameter.
			if (ctrl.EditValue == null)
				param.SingleValue = new AxDate();
			else {
				dt = ctrl.DateTime;
				param.SingleValue = new AxDate(dt);
			}
		}
	}

	public class DateTimeParamCellPainter : ParamCellPainter {
		protected DateEdit ctrl;

		public DateTimeParamCellPainter(AxParameter param, Font font, CellController cc) : base(param, font, cc) {
			if (param.IsMultiple)
				throw new Exception("Cannot display multiple parameters in a DateTime control");

			ctrl = new DateEdit();
			// "g" is the .NET general short date-and-time format, so the editor shows and accepts
			// times as well as dates.
			ctrl.Properties.EditFormat.FormatString = "g";
			ctrl.Properties.DisplayFormat.FormatString = "g";
			ctrl.Properties.NullDate = new DateTime(0);

		}

		public override Control Control {
			get { return ctrl; }
		}

		public override void ShowControl(Control parent, Rectangle bounds) {
			positionEditor(ctrl, parent, bounds, 0, -2);
		}

		public override void PopulateControl() {
			if (!param.IsSet)
				param.SingleValue = DateTime.Today;
			DateTime d = (DateTime)param.SingleValue;
			ctrl.DateTime = d;
			ctrl.SelectAll();
		}

		public override void SaveValue() {
			DateTime dt;
			// An emptied editor stores DateTime with zero ticks, which equals the control's
			// NullDate, so it shows as empty the next time the editor is filled.
			if (ctrl.EditValue == null)
				param.SingleValue = new DateTime(0);
			else {
				dt = ctrl.DateTime;
				param.SingleValue = dt;
			}
		}
	}

	public class ListParamCellPainter : ParamCellPainter {
		protected ComboBoxEdit ctrl;

		/// <summary>
		/// cs must carry a 'c' clause; its tail items become the dropdown entries. limitToList
		/// hides the text box so only listed entries can be picked; CodeListParamCellPainter passes
		/// true.
		/// </summary>
		public ListParamCellPainter(AxParameter param, Font font, CellController cc, ControlString cs, bool limitToList) : base(param, font, cc) {
			if (param.IsMultiple)
				throw new Exception("Cannot display multiple parameters in a list control");
			ctrl = new ComboBoxEdit();
			ctrl.Properties.TextEditStyle =
				limitToList ?
				DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor :
				DevExpress.XtraEditors.Controls.TextEditStyles.Standard;
			ControlString.Clause cc2 = cs.Get('c');
			foreach (string col in cc2.Tail)
				ctrl.Properties.Items.Add(col);
		}

		public override Control Control {
			get { return ctrl; }
		}

		public override void ShowControl(Control parent, Rectangle bounds) {
			positionEditor(ctrl, parent, bounds, 0, -2);
		}

		public override void PopulateControl() {
			if (!param.IsSet)
				param.SingleValue = "";
			// For code lists this puts the stored code, not its display text, into the editor.
			ctrl.Text = param.SingleValue.ToString();
		}

		public override void SaveValue() {
			param.SingleValue = ctrl.Text;
		}
	}

	public class CodeListParamCellPainter : ListParamCellPainter {
		protected class CodeListItem {
			public string Code;
			public string Value;
			public override string ToString() {
				return Value;
			}
		}
		protected Dictionary<string, string> dict = new Dictionary<string, string>();


		/// <summary>
		/// Each dropdown entry of the form "code=text" is replaced in place by a CodeListItem, so
		/// the list shows the text. For example "M = Male" gives code "M" and value "Male", while
		/// an entry without '=' gets the code "". dict.Add throws if two entries share a code,
		/// including two entries without '='.
		/// </summary>
		public CodeListParamCellPainter(AxParameter param, Font font, CellController cc, ControlString cs) : base(param, font, cc, cs, true) {
			//build a code list
			for (int i = ctrl.Properties.Items.Count-1; i >= 0; i--) {
				CodeListItem item = new CodeListItem();
				string s = (string)ctrl.Properties.Items[i];
				int I = s.IndexOf('=');
				if (I >= 0) {
					item.Code = s.Substring(0, I).Trim();
					item.Value = s.Substring(I+1).Trim();
				} else {
					item.Code = "";
					item.Value = s.Trim();
				}
				ctrl.Properties.Items[i] = item;
				dict.Add(item.Code, item.Value);
			}
		}

		public override void ShowControl(Control parent, Rectangle bounds) {
			// Clearing the selection first leaves nothing selected when the stored code matches no
			// entry.
			ctrl.SelectedIndex = -1;
			string sv = param.SingleValue.ToString();
			for (int i = ctrl.Properties.Items.Count-1; i >= 0; i--) {
				if (((CodeListItem)ctrl.Properties.Items[i]).Code == sv) {
					ctrl.SelectedIndex = i;
					break;
				}
			}
			positionEditor(ctrl, parent, bounds, 0, -2);
		}

		public override void SaveValue() {
			// A value that matches no code leaves no item selected, and the parameter keeps it.
			CodeListItem item = ctrl.EditValue as CodeListItem;
			if (item != null)
				param.SingleValue = item.Code;
		}

		/// <summary>
		/// Maps the stored code to its display text; TryGetValue yields null for an unknown code,
		/// and DrawString then draws nothing.
		/// </summary>
		public override void Paint(Graphics g, Rectangle cellRect, Rectangle dataRect, Rectangle visibleRect, bool isForPrint) {
			string v = param.IsSet ? param.SingleValue.ToString() : "";
			string displayValue = "";
			dict.TryGetValue(v, out displayValue);
			DrawString(g, displayValue, font, false, null, dataRect, visibleRect, color, align, !isForPrint);
		}
	}

	public class ReferenceListParamCellPainter : ParamCellPainter {
		protected ComboBoxEdit ctrl;
		protected AxTypeRef typeRef;
		protected AxPond targetPond;

		/// <summary>
		/// The Plus button, also triggered by Enter, opens a search form for finding or creating a
		/// referenced record. If the cached references can't be loaded, the error is shown and
		/// typeRef stays null, which turns PopulateControl and SaveValue into no-ops apart from
		/// defaulting the parameter.
		/// </summary>
		public ReferenceListParamCellPainter(AxParameter param, Font font, CellController cc, AxPond mainPond) : base(param, font, cc) {
			if (param.IsMultiple)
				throw new Exception("Cannot display multiple parameters in a reference control");

			//Control, Buttons
			ctrl = new ComboBoxEdit();
			DevExpress.XtraEditors.Controls.EditorButton plusButton = new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Plus);
			plusButton.Shortcut = new DevExpress.Utils.KeyShortcut(Keys.Enter);
			ctrl.Properties.Buttons.Add(plusButton);
			ctrl.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(ctrl_ButtonPressed);
			ctrl.Properties.ImmediatePopup = true;

			//Linked Properties
			AxPond useLinkedPond;
			AxCompoundType linkedType = mainPond.GetLinkedAxisType(param.RefAxisType, out useLinkedPond);
			if (useLinkedPond != null && linkedType != null) {
				targetPond = useLinkedPond;	// refreshed after the search form's Refresh Choices
				try {
					typeRef = useLinkedPond.GetCachedReferences(linkedType);
				} catch (Exception ex) {
					MessageForm.ShowOK(ctrl.FindForm(), ex.Message, null, ex);
					typeRef = null;
				}
				populateDropdown();
			}
		}

		private void populateDropdown() {
			ctrl.Properties.Items.Clear();
			if (typeRef != null)
				foreach (AxFishRef fish in typeRef.GetAll())
					ctrl.Properties.Items.Add(fish);
		}

		private void ctrl_ButtonPressed(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e) {
			if (e.Button.Kind != DevExpress.XtraEditors.Controls.ButtonPredefines.Plus)
				return;
			if (typeRef == null)
				return;

			string dupstr = null;
			// A string EditValue means the user typed text that matches no entry; that text is
			// handed to the search form.
			if (ctrl.EditValue is string) {
				dupstr = ctrl.Text;
			}

			bool agreedToSaveNewReference = false;
			AxFishRef newRef;
			using (SearchForm form = new SearchForm()) {
				if (!form.ShowDialog(ctrl.FindForm(), targetPond, typeRef, dupstr, out newRef, out agreedToSaveNewReference))
					return;
			}
			// A newly saved reference is only in the list after the cache is refreshed and the
			// dropdown rebuilt.
			if (agreedToSaveNewReference) {
				if (targetPond != null && typeRef != null) {
					typeRef.RefreshAll();
					populateDropdown();
				}
			}
			// The returned reference is selected if IndexOf finds it among the items; otherwise it
			// is appended and the last item is selected.
			if (newRef != null) {
				int I = ctrl.Properties.Items.IndexOf(newRef);
				if (I >= 0) {
					ctrl.SelectedIndex = I;
				} else {
					ctrl.Properties.Items.Add(newRef);
					ctrl.SelectedIndex = ctrl.Properties.Items.Count-1;
				}
			}
		}

		public override Control Control {
			get { return ctrl; }
		}

		public override void ShowControl(Control parent, Rectangle bounds) {
			positionEditor(ctrl, parent, bounds, 0, -2);
		}

		public override void PopulateControl() {
			if (!param.IsSet)
				param.SingleValue = 0;
			if (typeRef == null)
				return;
			// The cast assumes the stored value is a boxed int. The key 0 means "no reference" and
			// shows as empty text. A lookup failure leaves the editor as it was.
			int id = (int)param.SingleValue;
			if (id == 0) {
				ctrl.EditValue = "";
				return;
			}
			//else:
			try {
				ctrl.EditValue = typeRef.Get(id);
			} catch {} //carry on
		}

		public override void SaveValue() {
			// Without the references the editor was not populated, so the parameter is kept.
			if (typeRef == null)
				return;
			// Non-empty typed text that was not chosen from the list is rejected; an empty editor
			// or no selection stores the key 0.
			if (ctrl.EditValue is string && ((string)ctrl.EditValue).Length > 0)
				throw new Exception("Must choose a value from the list");
			AxFishRef fish = ctrl.EditValue as AxFishRef;
			int id = fish == null ? 0 : fish.Key;
			param.SingleValue = id;
		}

		public override void Paint(Graphics g, Rectangle cellRect, Rectangle dataRect, Rectangle visibleRect, bool isForPrint) {
			DrawString(g, GetDisplayValue(), font, false, null, dataRect, visibleRect, color, align, !isForPrint);
		}
		
		/// <summary>
		/// Key 0 shows as empty text and a found reference shows its Display text. A missing
		/// reference, a non-int value or no loaded references falls back to the raw value's text,
		/// and any exception, a null value for instance, shows "?".
		/// </summary>
		public string GetDisplayValue() {
			try {
				object val = param.SingleValue;
				if (val is int && typeRef != null) {
					if ((int)val == 0) {
						return "";
					} else {
						AxFishRef res = typeRef.Get((int)val);
						if (res != null)
							return res.Display;
					}
				}
				return val.ToString();
			} catch {
				return "?";
			}
		}
	}
}
