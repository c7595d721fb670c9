/*
 * Drives the data subset design window through its own controls to build tables and steps, save
 * them as nuts, reopen them for results only and check the rows shown. FishnetWindow holds the
 * helpers. Pick opens a context menu inside a small modal host and clicks an item from a timer.
 * Answer runs an action while a timer answers each modal form that appears, and reflection reaches
 * private fields and protected On... handlers. The shared fields pond, group, form and mdi carry
 * state between helpers, so a test calls NewFishnet, then popups and InsertStep, then
 * SaveAndClose, then Preview, and form always names the window opened last.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Alrivio.Data;
using Alrivio.Forms;
using Alrivio.Util;
using DevExpress.XtraEditors;
using Xunit;

namespace Alrivio.Tests
{
	/// <summary>
	/// The fishnet (data subset) window driven as a user drives it: the start step and step menus
	/// of TableDefPanel, the TableDef_* popups, the parameter list, the resolver and the preview's
	/// lists. The forms need a display (DISPLAY, e.g. Xvfb).
	/// </summary>
	public abstract class FishnetWindow : IDisposable
	{
		/// <summary>
		/// Assigned by each derived constructor; Dispose closes it last, after every window that
		/// may still use it is gone.
		/// </summary>
		protected AxPond pond;
		/// <summary>
		/// Passed to every window NewFishnet opens; Preview replaces it with a fresh group so a
		/// saved nut is read back from the pond.
		/// </summary>
		protected NutGroup group;
		/// <summary>
		/// The MDI parent handed to every Execute call; it is shown at once so child windows have a
		/// visible container.
		/// </summary>
		protected readonly Form mdi;

		protected FishnetWindow()
		{
			mdi = new Form();
			mdi.IsMdiContainer = true;
			mdi.Show();
		}

		/// <summary>
		/// Popups go first, then the parent, then the pond, so no window is left working on a
		/// closed pond.
		/// </summary>
		public virtual void Dispose()
		{
			// Iterates a copied list, because disposing a form removes it from
			// Application.OpenForms during the loop.
			foreach (Form f in OpenForms())
				if (f is TransientToolFormBase) f.Dispose();
			// Disposing the parent closes the subset window; any MessageForm it raises is answered
			// with its first button.
			Answer(mdi.Dispose);	// a failed test may leave changes, which the window asks to save
			pond.Close();
		}

		/// <summary>
		/// A snapshot of Application.OpenForms that callers can iterate while forms open, close or
		/// are disposed.
		/// </summary>
		protected static List<Form> OpenForms()
		{
			List<Form> l = new List<Form>();
			foreach (Form f in Application.OpenForms) l.Add(f);
			return l;
		}

		/// <summary>
		/// Depth-first search in Controls order that returns the first T whose name matches, with
		/// null matching any name; returns null when nothing matches.
		/// </summary>
		protected static T Find<T>(Control parent, string name) where T : Control
		{
			foreach (Control c in parent.Controls)
			{
				if (c is T && (name == null || c.Name == name)) return (T)c;
				T inner = Find<T>(c, name);
				if (inner != null) return inner;
			}
			return null;
		}

		/// <summary>
		/// Collects every T in depth-first pre-order into one shared list, so the order matches the
		/// order in which Find would meet them.
		/// </summary>
		protected static List<T> FindAll<T>(Control parent, List<T> found = null) where T : Control
		{
			found = found ?? new List<T>();
			foreach (Control c in parent.Controls)
			{
				if (c is T) found.Add((T)c);
				FindAll<T>(c, found);
			}
			return found;
		}

		/// <summary>
		/// Walks up the base types because GetField on a derived type does not return private
		/// fields declared in a base class; throws ArgumentException carrying the name when no type
		/// in the chain has the field.
		/// </summary>
		protected static object Field(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo fi = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (fi != null) return fi.GetValue(o);
			}
			throw new ArgumentException(name);
		}

		/// <summary>A mouse click on a control, through its protected On... method (PerformClick does
		/// nothing while a modal form is up).</summary>
		protected static void Click(Control c)
		{
			// A LinkLabel reports clicks through OnLinkClicked, so that handler is called with its
			// first link, or with null when it has no links.
			if (c is LinkLabel)
			{
				MethodInfo m = typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic);
				m.Invoke(c, new object[] { new LinkLabelLinkClickedEventArgs(((LinkLabel)c).Links.Count > 0 ? ((LinkLabel)c).Links[0] : null) });
			}
			else
				typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { EventArgs.Empty });
		}

		/// <summary>
		/// Runs open, which shows a context menu; picks the item with the given text from the menu
		/// that menu() then returns, and closes the menu. Mono runs timers inside a menu's loop only
		/// within a modal loop, hence the small dialog around it.
		/// </summary>
		protected static void Pick(Func<ContextMenu> menu, string item, Action open)
		{
			// Pick's flow: ShowDialog starts a modal loop and Shown fires. The timer starts before
			// open(), because open() blocks inside the menu's loop. Every 50 ms the tick polls
			// menu() until it returns a menu, clicks the item and hides the menu. Only then does
			// open() return, and closing the host ends ShowDialog.
			using (Form host = new Form())
			using (Timer t = new Timer())
			{
				t.Interval = 50;
				t.Tick += delegate {
					ContextMenu m = menu();
					if (m == null) return;
					t.Stop();
					// Clicks every item whose text is an exact match; a text that matches no item
					// clicks nothing, and the menu is still hidden.
					foreach (MenuItem mi in m.MenuItems)
						if (mi.Text == item) mi.PerformClick();
					// Hide is not public and is called through reflection; it ends the menu's loop
					// so open() can return.
					typeof(ContextMenu).GetMethod("Hide", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(m, null);
				};
				host.ShowInTaskbar = false;
				host.Shown += delegate {
					t.Start();
					open();
					host.Close();
				};
				host.ShowDialog();
			}
		}

		/// <summary>
		/// Runs action; each modal form that opens meanwhile is handed to answer, which must close it
		/// (without answer, its accept button is pressed).
		/// Returns the texts of the MessageForms answered with their first button.
		/// </summary>
		protected static List<string> Answer(Action action, Action<Form> answer = null)
		{
			// The action runs on the UI thread, so ticks fire only while it pumps messages, for
			// example inside a ShowDialog. Each tick answers at most one form, every 100 ms. The
			// timer is disposed when the action returns, so forms that open later are not
			// answered.
			List<string> texts = new List<string>();
			List<Form> answered = new List<Form>();
			using (Timer t = new Timer())
			{
				t.Interval = 100;
				t.Tick += delegate {
					// the topmost modal form, each once: answering may open another
					Form top = null;
					foreach (Form f in OpenForms())
						if (f.Visible && f.Modal && !answered.Contains(f)) top = f;
					if (top == null) return;
					// Recorded before the answer runs, so a later tick skips this form even while
					// it is still visible.
					answered.Add(top);
					// outside the tick, so that timers run in a dialog the answer opens
					top.BeginInvoke((MethodInvoker)delegate {
						// A MessageForm is always answered by its first button and its text is
						// recorded, even when an answer callback is given.
						if (top is MessageForm)
						{
							texts.Add(Find<MemoEdit>(top, "eMessage").Text);
							((IButtonControl)Find<Control>(top, "button0")).PerformClick();
						}
						else if (answer != null)
							answer(top);
						else
							top.AcceptButton.PerformClick();
					});
				};
				// Started before the action, because the action may block in a modal loop until
				// its dialog is answered.
				t.Start();
				action();
			}
			return texts;
		}

		/// <summary>
		/// Takes the last open, undisposed form of type T, and fails the test with the type's name
		/// when there is none.
		/// </summary>
		protected static T Popup<T>() where T : Form
		{
			T found = null;
			foreach (Form f in OpenForms())
				if (f is T && !f.IsDisposed) found = (T)f;
			Assert.True(found != null, typeof(T).Name + " is not open");
			return found;
		}

		protected FishnetForm form;

		/// <summary>
		/// Rebuilt from the control tree on each read, in depth-first order, so it always reflects
		/// tables that were just added.
		/// </summary>
		protected List<TableDefPanel> Tables
		{
			get { return FindAll<TableDefPanel>(form); }
		}

		/// <summary>A new data subset opened for design, as the client's New command does; the
		/// window starts by asking for the first table's start step.</summary>
		protected TableDefPanel NewFishnet(string startStep)
		{
			// Execute with DesignFirst shows the window, which opens the first table's start-step
			// menu. Pick keeps polling while no table panel exists, because the lambda returns
			// null until then.
			form = new FishnetForm();
			Pick(() => Tables.Count == 0 ? null : (ContextMenu)Field(Tables[0], "eStartStepMenu"), startStep,
				() => form.Execute(NutEditingContext.DesignFirst, group, new FishnetNut(), mdi, null, null, null, null));
			return Tables[0];
		}

		protected TableDefPanel AddTable(string startStep)
		{
			// The count is taken before the click, so the new panel is read at index n, the end of
			// the depth-first list.
			int n = Tables.Count;
			Pick(() => Tables.Count == n ? null : (ContextMenu)Field(Tables[n], "eStartStepMenu"), startStep,
				() => Click(Find<Button>(form, "eAddTable")));
			return Tables[n];
		}

		protected static List<TableStepPanel> Steps(TableDefPanel table)
		{
			// The private list holds the steps after the start step: index 0 is the step numbered
			// "2." in StepText.
			return (List<TableStepPanel>)Field(table, "stepPanels");
		}

		/// <summary>Inserts a step of the given kind after step panel 'after' (null: after the start
		/// step) and returns its popup.</summary>
		protected static Form InsertStep(TableDefPanel table, TableStepPanel after, string kind)
		{
			// With no 'after' panel, the insert link of the start step is used, so the new step
			// becomes the first step in the list.
			TableStepPanel at = after ?? (TableStepPanel)Field(table, "eStartStep");
			Pick(() => (ContextMenu)Field(table, "eStepMenu"), kind, () => Click(Find<Label>(at, "eInsert")));
			// The popup of the new step is taken as the last visible tool form, or null when none
			// is open.
			return LastPopup();
		}

		protected static Form LastPopup()
		{
			Form last = null;
			foreach (Form f in OpenForms())
				if (f is TransientToolFormBase && f.Visible) last = f;
			return last;
		}

		protected static void SetText(Control popup, string name, string text)
		{
			// Fails the test with a clear assertion when the named control is absent, instead of a
			// null dereference.
			Control c = Find<Control>(popup, name);
			Assert.NotNull(c);
			c.Text = text;
		}

		/// <summary>Names the subset, saves it (into the only database offered) and closes it.</summary>
		protected void SaveAndClose(string name)
		{
			// Assert.Empty means no MessageForm appeared during the save; any other modal dialog
			// is accepted with its default button.
			Find<TextBox>(form, "eName").Text = name;
			bool saved = false;
			Assert.Empty(Answer(() => saved = form.SaveNut()));
			Assert.True(saved);
			form.Close();
		}

		/// <summary>Opens the saved subset from a fresh group for its results, as the client's
		/// Open command does, and returns the table of each list shown.</summary>
		protected List<DataTable> Preview(string name, Action<Form> answerResolver = null)
		{
			// A new group makes GetNut read the nut from the pond rather than reuse one already
			// loaded. answerResolver handles dialogs that are not MessageForms, such as the
			// parameter resolver. The window must still be undisposed afterwards, which is how a
			// shown result is recognized.
			group = new NutGroup(pond);
			NutBase nut = group.GetNut(pond.AxisID, name, typeof(FishnetNut));
			form = (FishnetForm)FormsUtils.CreateNutForm(nut, NutEditingContext.ResultsOnly, group);
			List<string> messages = Answer(() => form.Execute(NutEditingContext.ResultsOnly, group, nut, mdi, null, null, null, null), answerResolver);
			Assert.Empty(messages);
			Assert.False(form.IsDisposed, "no results shown");
			List<DataTable> tables = new List<DataTable>();
			// One DataTable per ListEditPanel, in depth-first order; tests then pick tables by
			// TableName rather than by index.
			foreach (ListEditPanel lep in FindAll<ListEditPanel>(form))
				tables.Add(lep.Controller.DataTable);
			return tables;
		}

		/// <summary>A column's values in the table's sort order, or in the given one.</summary>
		protected static List<object> Column(DataTable t, string col, string sort = null)
		{
			List<object> l = new List<object>();
			// A null filter keeps every row. Without a sort, the table's DefaultSortOrder is used,
			// which requires t to be an AxDataTable; Column(t, "b", "a") returns b ordered by a.
			foreach (DataRow r in t.Select(null, sort ?? ((AxDataTable)t).DefaultSortOrder)) l.Add(r[col]);
			return l;
		}

		/// <summary>Sets the constant of a VariantOrParamEntry (eFrom, eTo).</summary>
		protected static void SetConstant(Form popup, string entry, string value)
		{
			// The named entry control, then the first VariantEntry inside it, then the first
			// TextEdit inside that.
			Find<TextEdit>(Find<VariantEntry>(Find<Control>(popup, entry), null), null).Text = value;
		}

		protected TableDefPanel TypedTable(TableDefPanel table, string type, string name)
		{
			// Expects the typed-table popup that the start step opened; the table name is typed on
			// the panel after the popup closes.
			Form typed = Popup<TableDef_TypedTablePopup>();
			SetText(typed, "eAxisType", type);
			typed.Close();
			Find<TextBox>(table, "eName").Text = name;
			return table;
		}

		protected static void FilterEquals(TableDefPanel table, string column, string value)
		{
			// The filter is inserted after the current last step, or after the start step when
			// there are none, so successive filters keep their order.
			Form fast = InsertStep(table, Steps(table).Count == 0 ? null : Steps(table)[Steps(table).Count - 1], "Fast Filter");
			SetText(fast, "eFilterProperty", column);
			Find<ComboBoxEdit>(fast, "eMainOperator").SelectedIndex = 0;
			SetConstant(fast, "eFrom", value);
			fast.Close();
		}

		/// <summary>Adds a parameter on the Name/Parameters page through ParamDefForm.</summary>
		protected void AddParameter(string name, string prompt, string type, bool multi)
		{
			// Clicks Add on the parameter list panel; the ParamDefForm that opens modally is
			// handed to the lambda, which fills it and presses OK.
			Answer(() => Click(Find<Button>(Find<ParamListPanel>(form, null), "eAdd")), f => {
				SetText(f, "ePrompt", prompt);
				SetText(f, "eName", name);
				ComboBoxEdit types = Find<ComboBoxEdit>(f, "eType");
				// Selects the last type entry whose text starts with 'type'; "SHOP.cust" chooses
				// the record type of that name.
				for (int i = 0; i < types.Properties.Items.Count; i++)
					if (((string)types.Properties.Items[i]).StartsWith(type)) types.SelectedIndex = i;
				Find<CheckBox>(f, "eMulti").Checked = multi;
				Find<Button>(f, "eOK").PerformClick();
			});
		}

		/// <summary>Fills the resolver's entry for each prompt (text entries) and presses OK.</summary>
		protected static Action<Form> Resolve(params string[] promptsAndValues)
		{
			// Takes (prompt, value) pairs. Each label whose text matches a prompt exactly gives
			// its value to every TextEdit whose Top lies within 5 px of the label's. A label at
			// Top 40 fills an edit at Top 43 but not one at Top 70.
			return f => {
				for (int i = 0; i < promptsAndValues.Length; i += 2)
					foreach (Label l in FindAll<Label>(f))
						if (l.Text == promptsAndValues[i])
							foreach (TextEdit e in FindAll<TextEdit>(f))
								if (Math.Abs(e.Top - l.Top) < 6) e.Text = promptsAndValues[i + 1];
				Find<Button>(f, "eOK").PerformClick();
			};
		}

		protected static void Key(Control c, Keys key)
		{
			// Raises the key through the protected OnKeyDown by reflection, in the same way Click
			// raises OnClick.
			typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { new KeyEventArgs(key) });
		}

		/// <summary>Types a value into the first row's cell of the column, with the keyboard: Home
		/// to the row, Right to the cell, Return to edit.</summary>
		protected static void EditFirstRow(ListEditPanel list, string col, string value)
		{
			// Right is pressed at most 20 times, until the selected cell belongs to col. If it
			// never does, Return edits whichever cell is selected. The visible TextEdit is the
			// in-place editor, and StopEditingDataCell(false) must report success.
			Control view = (Control)Field(list, "eListView");
			Application.DoEvents();	// laid out
			Key(view, Keys.Home);
			for (int i = 0; i < 20 && (list.Controller.SelectedCell == null || ((CellData)list.Controller.SelectedCell.CellDef).Col != col); i++)
				Key(view, Keys.Right);
			Key(view, Keys.Return);
			FindAll<TextEdit>(view).Find(e => e.Visible).Text = value;
			Assert.True(list.StopEditingDataCell(false));
		}
	}

	/// <summary>
	/// Data subsets designed in the window, saved as nuts, reloaded and previewed, on a database
	/// file SHOP with cust(name, city, amount) and ord(cust, a reference to cust; total).
	/// </summary>
	public class FishnetTests : FishnetWindow
	{
		/// <summary>
		/// A unique temporary directory per instance; xUnit creates a new instance for each test,
		/// so every test gets its own database file.
		/// </summary>
		private readonly string dir;

		public FishnetTests()
		{
			dir = Path.Combine(Path.GetTempPath(), "fishnets" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// Types are later named with the SHOP. prefix, for example SHOP.cust.
			pond = new AxLocalPond(Path.Combine(dir, "SHOP.alrivio"), false);
			// A field spec is "name:type", or "name:type:ref" for a reference to another type.
			AddType("cust", "name:string", "city:string", "amount:int32");
			AddType("ord", "cust:cust:ref", "total:int32");
			// The keys of Ann and Cy feed ord.cust. Ann has orders 5 and 7, Cy has order 9, and
			// Bob and Dee have none; amounts run 10, 20, 30, 40.
			int ann = Add("cust", "name", "Ann", "city", "Oslo", "amount", 10);
			Add("cust", "name", "Bob", "city", "Rome", "amount", 20);
			int cy = Add("cust", "name", "Cy", "city", "Oslo", "amount", 30);
			Add("cust", "name", "Dee", "city", "Rome", "amount", 40);
			Add("ord", "cust", ann, "total", 5);
			Add("ord", "cust", ann, "total", 7);
			Add("ord", "cust", cy, "total", 9);
			group = new NutGroup(pond);
		}

		public override void Dispose()
		{
			base.Dispose();
			// A failure to delete the directory is ignored, so it cannot hide the test's own
			// outcome.
			try { Directory.Delete(dir, true); } catch { }
		}

		private void AddType(string name, params string[] fields)
		{
			// Three parts select the reference-property constructor and two parts the plain one;
			// the property name doubles as its label.
			AxProposedCompoundType pt = new AxProposedCompoundType();
			pt.Name = name;
			foreach (string f in fields)
			{
				string[] nt = f.Split(':');
				pt.Properties.Add(nt.Length == 3 ? new AxProperty(nt[0], nt[1], null, nt[0], "", true, false, 0, 0, false, 0, 0, false)
					: new AxProperty(nt[0], nt[1], nt[0], "", 0, 50, false));
			}
			pond.AddType(pt);
		}

		private int Add(string type, params object[] values)
		{
			// Alternating name/value pairs. A null first result means the record saved, and the
			// new key is then read from the same Hashtable, which the save fills.
			Hashtable fish = new Hashtable();
			for (int i = 0; i < values.Length; i += 2) fish[values[i]] = values[i + 1];
			Assert.Null(pond.SaveFishMulti(pond.GetLocalAxisType(type), new Hashtable[] { fish })[0]);
			return (int)fish["key"];
		}

		private object Amount(string name)
		{
			// Reads up to 100 cust rows straight from the pond, bypassing the window, to prove an
			// edit was committed; columns are qualified as SHOP.cust.x.
			DataTable t = pond.CatchFish("cust", 100, null).Tables["SHOP.cust"];
			return t.Select("[SHOP.cust.name] = '" + name + "'")[0]["SHOP.cust.amount"];
		}

		[Fact]
		public void StepsOfOneTableInsertedEditedAndDeletedPreviewAfterReload()
		{
			// The trace through the steps: the Fast Filter (>15 after the edit) keeps Bob 20, Cy
			// 30 and Dee 40. The Complex Filter (<40) keeps Bob and Cy. twice gives Bob 40 and Cy
			// 60. The Sort (DESC) gives Cy then Bob, and Choose Columns leaves twice and the name.
			TableDefPanel cust = TypedTable(NewFishnet("Start with all records of a type"), "SHOP.cust", "cust");
			Form calc = InsertStep(cust, null, "Calculated Column");
			SetText(calc, "eFormula", "twice = #SHOP.cust.amount * 2");
			Find<ComboBoxEdit>(calc, "ePrimitive").SelectedIndex = 3;		// int32
			calc.Close();
			// filters go before it: inserted after the start step
			Form complex = InsertStep(cust, null, "Complex Filter");
			SetText(complex, "eExpr", "#SHOP.cust.amount < 40");
			complex.Close();
			// Inserting again after the start step pushes earlier steps down, so the order is Fast
			// Filter, Complex Filter, Calculated Column.
			Form fast = InsertStep(cust, null, "Fast Filter");
			SetText(fast, "eFilterProperty", "SHOP.cust.amount");
			Find<ComboBoxEdit>(fast, "eMainOperator").SelectedIndex = 2;	// is in range
			Find<ComboBoxEdit>(fast, "eLoOperator").SelectedIndex = 1;		// greater than
			Find<ComboBoxEdit>(fast, "eHiOperator").SelectedIndex = 2;		// no upper limit
			SetConstant(fast, "eFrom", "10");
			fast.Close();
			// Index 2 is the Calculated Column, so the Sort follows it and can use twice.
			Form sort = InsertStep(cust, Steps(cust)[2], "Sort");
			SetText(sort, "eSortColumns", "twice DESC");
			sort.Close();
			Form narrow = InsertStep(cust, Steps(cust)[3], "Choose Columns");
			CheckedListBoxControl available = Find<CheckedListBoxControl>(narrow, "eAvailable");
			available.SetItemChecked(available.FindStringExact("twice"), true);
			available.SetItemChecked(available.FindStringExact("SHOP.cust.name"), true);
			narrow.Close();
			// a step added by mistake and deleted again
			InsertStep(cust, Steps(cust)[4], "Sort").Close();
			Click(Find<Label>(Steps(cust)[5], "eDelete"));
			// a step edited again through its text
			Click(Find<LinkLabel>(Steps(cust)[0], "eText"));
			SetConstant(Popup<TableDef_FastFilterPopup>(), "eFrom", "15");
			Popup<TableDef_FastFilterPopup>().Close();
			Assert.Equal(new string[] { "2. Fast Filter: SHOP.cust.amount >15", "3. Complex Filter: #SHOP.cust.amount < 40",
				"4. Calculated Column: twice = #SHOP.cust.amount * 2", "5. Sort by twice DESC", "6. Choose Columns: twice, SHOP.cust.name" },
				Steps(cust).ConvertAll(p => p.StepText));
			SaveAndClose("Customers");

			DataTable shown = Assert.Single(Preview("Customers"));
			Assert.Equal(new object[] { "twice", "SHOP.cust.name" }, new object[] { shown.Columns[0].ColumnName, shown.Columns[1].ColumnName });
			Assert.Equal(new object[] { "Cy", "Bob" }, Column(shown, "SHOP.cust.name"));
			Assert.Equal(new object[] { 60, 40 }, Column(shown, "twice"));
		}

		[Fact]
		public void LinkJoinUnionAndSummaryAcrossTablesPreviewAfterReload()
		{
			// Link gives each cust row its ord child rows, with Ann's orders 5 and 7. The oslo
			// table (Ann 10, Cy 30) is united with rome (Bob 20, Dee 40) and summed by city,
			// giving Oslo 40 and Rome 60 as longs. Only two lists are shown.
			TableDefPanel cust = TypedTable(NewFishnet("Start with all records of a type"), "SHOP.cust", "cust");
			TypedTable(AddTable("Start with all records of a type"), "SHOP.ord", "ord");
			Form link = InsertStep(cust, null, "Link Tables (master/detail)");
			SetText(link, "eMyColumns", "SHOP.cust.key");
			SetText(link, "eOtherTable", "ord");
			SetText(link, "eOtherColumns", "SHOP.ord.cust");
			link.Close();
			TableDefPanel oslo = TypedTable(AddTable("Start with all records of a type"), "SHOP.cust", "oslo");
			FilterEquals(oslo, "SHOP.cust.city", "Oslo");
			TableDefPanel rome = TypedTable(AddTable("Start with all records of a type"), "SHOP.cust", "rome");
			FilterEquals(rome, "SHOP.cust.city", "Rome");
			Form union = InsertStep(oslo, Steps(oslo)[0], "Union of Tables");
			SetText(union, "eOtherTable", "rome");
			union.Close();
			Form summary = InsertStep(oslo, Steps(oslo)[1], "Summary");
			SetText(summary, "eGroupBy", "SHOP.cust.city");
			Find<ComboBoxEdit>(summary, "eAggregation").SelectedIndex = 1;		// Sum
			ComboBoxEdit input = Find<ComboBoxEdit>(summary, "eInputCol");
			// IndexOf gives -1 when the column is not offered, which would select no input column.
			input.SelectedIndex = input.Properties.Items.IndexOf("SHOP.cust.amount");
			Find<SimpleButton>(summary, "eAdd").PerformClick();
			summary.Close();
			SaveAndClose("Sales");

			List<DataTable> shown = Preview("Sales");
			Assert.Equal(2, shown.Count);
			DataTable master = shown.Find(t => t.TableName == "cust");
			Assert.Equal(4, master.Rows.Count);
			DataRow ann = master.Select("[SHOP.cust.name] = 'Ann'")[0];
			Assert.Equal(new object[] { 5, 7 }, Array.ConvertAll(ann.GetChildRows(master.ChildRelations[0]), r => r["SHOP.ord.total"]));
			DataTable cities = shown.Find(t => t != master);
			Assert.Equal(new object[] { "Oslo", "Rome" }, Column(cities, "SHOP.cust.city"));
			Assert.Equal(new object[] { 40L, 60L }, Column(cities, "sumamount"));

			// A second window in the same test; NewFishnet replaces form, and the first window was
			// already closed by SaveAndClose.
			cust = TypedTable(NewFishnet("Start with all records of a type"), "SHOP.cust", "cust");
			TypedTable(AddTable("Start with all records of a type"), "SHOP.ord", "ord");
			Form join = InsertStep(cust, null, "Join Tables");
			SetText(join, "eMyColumns", "SHOP.cust.key");
			SetText(join, "eOtherTable", "ord");
			SetText(join, "eOtherColumns", "SHOP.ord.cust");
			Find<CheckEdit>(join, "eExclude").Checked = true;
			join.Close();
			SaveAndClose("Bought");

			DataTable joined = Assert.Single(Preview("Bought"));
			// With the exclude box checked, one row per order remains and Bob and Dee are absent;
			// sorting by total makes the order fixed.
			Assert.Equal(new object[] { 5, 7, 9 }, Column(joined, "SHOP.ord.total", "[SHOP.ord.total]"));
			Assert.Equal(new object[] { "Ann", "Ann", "Cy" }, Column(joined, "SHOP.cust.name", "[SHOP.ord.total]"));
		}

		[Fact]
		public void SequenceOtherSubsetAndOutsourceStartStepsPreview()
		{
			// Three start kinds are tested: a sequence ending at 3 gives runner 1, 2, 3; a table
			// taken from the saved Oslo subset gives Ann and Cy; an outsource of the CSV gives b
			// as x, y, z when ordered by a.
			TableDefPanel oslo = TypedTable(NewFishnet("Start with all records of a type"), "SHOP.cust", "cust");
			FilterEquals(oslo, "SHOP.cust.city", "Oslo");
			SaveAndClose("Oslo");
			string csv = Path.Combine(dir, "ext.csv");
			// A header line a,b followed by three rows; a is mapped as int and b as string.
			File.WriteAllText(csv, "a,b\n1,x\n2,y\n3,z\n");
			OutsourceNut ext = new OutsourceNut();
			ext.Name = "Ext";
			ext.FileName = csv;
			ext.FirstLineContainsFieldNames = true;
			ext.TopTable.TableName = "ext";
			ext.TopTable.Columns = new OutsourceColumnMapping[] {
				new OutsourceColumnMapping { OutputName = "a", DataType = typeof(int) }, new OutsourceColumnMapping { OutputName = "b", DataType = typeof(string) } };
			ext.Save(pond);
			// A new group after saving, so the new window offers the Oslo and Ext nuts.
			group = new NutGroup(pond);

			NewFishnet("Define a numeric/date sequence");
			Form seq = Popup<TableDef_SequencePopup>();
			SetText(seq, "eEnd", "3");
			seq.Close();
			// a start step chosen again keeps the table's name
			TableDefPanel other = TypedTable(AddTable("Start with all records of a type"), "SHOP.cust", "fromoslo");
			Control start = (Control)Field(other, "eStartStep");
			Click(Find<Label>(start, "eDelete"));
			Pick(() => (ContextMenu)Field(other, "eStartStepMenu"), "Use the results of a different data subset",
				() => Click(Find<LinkLabel>(start, "eText")));
			Form subset = Popup<TableDef_FishnetTablePopup>();
			SetText(subset, "eFishnetName", "SHOP.Oslo");
			ComboBoxEdit tableNames = Find<ComboBoxEdit>(subset, "eFishnetTableName");
			// The Oslo subset has a single table, so the table combo offers exactly "cust".
			Assert.Equal(new object[] { 1, "cust" }, new object[] { tableNames.Properties.Items.Count, tableNames.Properties.Items[0] });
			SetText(subset, "eFishnetTableName", "cust");
			subset.Close();
			TableDefPanel outsourced = AddTable("Start with the results of a Data Outsource");
			Form pre = Popup<TableDef_PreloadedPopup>();
			SetText(pre, "eNutName", "SHOP.Ext");
			pre.Close();
			Find<TextBox>(outsourced, "eName").Text = "ext";
			SaveAndClose("Starts");

			List<DataTable> shown = Preview("Starts");
			Assert.Equal(3, shown.Count);
			Assert.Equal(new object[] { 1, 2, 3 }, Column(shown.Find(t => t.TableName == "sequence"), "runner"));
			Assert.Equal(new object[] { "Ann", "Cy" }, Column(shown.Find(t => t.TableName == "fromoslo"), "SHOP.cust.name", "[SHOP.cust.name]"));
			Assert.Equal(new object[] { "x", "y", "z" }, Column(shown.Find(t => t.TableName == "ext"), "b", "a"));
		}

		[Fact]
		public void ParametersDefinedAndResolvedFilterTheRows()
		{
			// The first resolve uses min 15 and cities Oslo, which keeps Cy (30) and drops Ann
			// (10). The second resolve fills only Cities with Oslo and Rome, and the result Bob,
			// Cy, Dee shows that min stays at 15.
			TableDefPanel cust = TypedTable(NewFishnet("Start with all records of a type"), "SHOP.cust", "cust");
			AddParameter("min", "Lowest amount", "int32", false);
			AddParameter("cities", "Cities", "string", true);
			// The parameter list shows the parameters in the order they were added.
			Assert.Equal(new string[] { "min", "cities" }, Array.ConvertAll(FindAll<ListView>(Find<ParamListPanel>(form, null)).ToArray()[0].Items.Cast<ListViewItem>().ToArray(), i => i.Text));
			Form fast = InsertStep(cust, null, "Fast Filter");
			SetText(fast, "eFilterProperty", "SHOP.cust.amount");
			Find<ComboBoxEdit>(fast, "eMainOperator").SelectedIndex = 2;	// is in range
			Find<ComboBoxEdit>(fast, "eLoOperator").SelectedIndex = 1;		// greater than
			Find<ComboBoxEdit>(fast, "eHiOperator").SelectedIndex = 2;		// no upper limit
			Find<ComboBoxEdit>(Find<VariantOrParamEntry>(fast, "eFrom"), "eParam").SelectedIndex = 1;	// min
			fast.Close();
			Form inFilter = InsertStep(cust, Steps(cust)[0], "Multi-valued Parameter Filter");
			SetText(inFilter, "eFilterProperty", "SHOP.cust.city");
			SetText(inFilter, "eParam", "cities");
			inFilter.Close();
			SaveAndClose("Chosen");

			DataTable shown = Assert.Single(Preview("Chosen", Resolve("Lowest amount", "15", "Cities", "Oslo")));
			Assert.Equal(new object[] { "Cy" }, Column(shown, "SHOP.cust.name"));
			// the parameters entered again on the preview
			Assert.Empty(Answer(() => Click(Find<LinkLabel>(form, "eEnterParams")), Resolve("Cities", "Oslo, Rome")));
			// Entering the parameters again refreshes the list in the same window, so it is read
			// again from form.
			shown = Assert.Single(FindAll<ListEditPanel>(form)).Controller.DataTable;
			Assert.Equal(new object[] { "Bob", "Cy", "Dee" }, Column(shown, "SHOP.cust.name", "[SHOP.cust.name]"));
		}

		[Fact]
		public void ReferenceParameterResolvedThroughSearch()
		{
			// The resolver's "+" button opens a SearchForm while the resolver is still open.
			// Because Answer answers outside the tick, the same callback also receives that
			// SearchForm. It searches for Cy and picks the first hit before the resolver's OK,
			// which leaves Cy's order 9.
			TableDefPanel ord = TypedTable(NewFishnet("Start with all records of a type"), "SHOP.ord", "ord");
			AddParameter("who", "Customer", "SHOP.cust", false);
			Form fast = InsertStep(ord, null, "Fast Filter");
			SetText(fast, "eFilterProperty", "SHOP.ord.cust");
			Find<ComboBoxEdit>(Find<VariantOrParamEntry>(fast, "eFrom"), "eParam").SelectedIndex = 1;	// who
			fast.Close();
			SaveAndClose("ByCustomer");

			DataTable shown = Assert.Single(Preview("ByCustomer", f => {
				if (f is ResolverForm)
				{
					Click(FindAll<Button>(f).Find(b => b.Text == "+"));
					Find<Button>(f, "eOK").PerformClick();
				}
				else
				{
					Assert.IsType<SearchForm>(f);
					ComboBoxEdit term = Find<ComboBoxEdit>(f, "eTerm");
					term.Text = "Cy";
					Find<SimpleButton>(f, "eSearch").PerformClick();
					term.EditValue = term.Properties.Items[0];
					Find<SimpleButton>(f, "eOK").PerformClick();
				}
			}));
			Assert.Equal(new object[] { 9 }, Column(shown, "SHOP.ord.total"));
		}

		[Fact]
		public void CheckReportsAStepThatRefersToAMissingColumn()
		{
			// Check reports the sort on a column the type lacks; once the column is valid, the
			// same button reports no errors.
			TableDefPanel cust = TypedTable(NewFishnet("Start with all records of a type"), "SHOP.cust", "cust");
			Form sort = InsertStep(cust, null, "Sort");
			SetText(sort, "eSortColumns", "SHOP.cust.phone");
			Button check = Find<Button>(form, "eCheck");
			Assert.Equal(new string[] { "A sort-by column name is invalid" }, Answer(check.PerformClick));
			SetText(sort, "eSortColumns", "SHOP.cust.city");
			sort.Close();
			Assert.Equal(new string[] { "No errors found." }, Answer(check.PerformClick));
		}

		[Fact]
		public void EditsMadeInThePreviewAreSaved()
		{
			// The filter leaves only Ann, so the first row is hers. Tab 2 shows the preview in the
			// design window. The first edit is committed from the menu. The second is saved
			// through the prompt that leaving the tab raises, which Answer accepts with its first
			// button.
			TableDefPanel cust = TypedTable(NewFishnet("Start with all records of a type"), "SHOP.cust", "cust");
			FilterEquals(cust, "SHOP.cust.name", "Ann");
			TabControl tabs = Find<TabControl>(form, "eTabs");
			tabs.SelectedIndex = 2;		// Preview
			ListEditPanel list = Assert.Single(FindAll<ListEditPanel>(form));
			EditFirstRow(list, "SHOP.cust.amount", "11");
			((ToolStripMenuItem)Field(list, "commitChangesMToolStripMenuItem")).PerformClick();
			Assert.Equal(11, Amount("Ann"));

			EditFirstRow(list, "SHOP.cust.amount", "12");
			// leaving the preview asks to save; the first answer is Yes
			Assert.Equal(new string[] { "There are uncommitted changes. Save now?" }, Answer(() => tabs.SelectedIndex = 1));
			Assert.Equal(12, Amount("Ann"));
		}
	}

	/// <summary>
	/// The same window on a database served by the server (006) through AxRemotePond, logged in as
	/// super; SHOP there has item(name, note, sold) with items n000 to n149.
	/// </summary>
	public class ServedFishnetTests : FishnetWindow, IClassFixture<TestServer>
	{
		/// <summary>
		/// One server fixture is shared by the class; each test logs in again and builds a fresh
		/// group.
		/// </summary>
		public ServedFishnetTests(TestServer server)
		{
			pond = server.Login("SHOP", "super", "Super1!");
			group = new NutGroup(pond);
		}

		[Fact]
		public void SubsetWithStepsAndAParameterPreviewsAndSavesEdits()
		{
			// The prefix n01 keeps n010 to n019, the Complex Filter drops n015, and the descending
			// sort leaves nine rows from n019 down to n010; the first row edited is n019.
			TableDefPanel items = TypedTable(NewFishnet("Start with all records of a type"), "SHOP.item", "item");
			AddParameter("prefix", "Name starts with", "string", false);
			Form fast = InsertStep(items, null, "Fast Filter");
			SetText(fast, "eFilterProperty", "SHOP.item.name");
			Find<ComboBoxEdit>(fast, "eMainOperator").SelectedIndex = 1;	// starts with
			Find<ComboBoxEdit>(Find<VariantOrParamEntry>(fast, "eFrom"), "eParam").SelectedIndex = 1;	// prefix
			fast.Close();
			Form complex = InsertStep(items, Steps(items)[0], "Complex Filter");
			SetText(complex, "eExpr", "#SHOP.item.name <> \"n015\"");
			complex.Close();
			Form sort = InsertStep(items, Steps(items)[1], "Sort");
			SetText(sort, "eSortColumns", "SHOP.item.name DESC");
			sort.Close();
			SaveAndClose("Items");

			DataTable shown = Assert.Single(Preview("Items", Resolve("Name starts with", "n01")));
			Assert.Equal(new object[] { "n019", "n018", "n017", "n016", "n014", "n013", "n012", "n011", "n010" }, Column(shown, "SHOP.item.name"));
			ListEditPanel list = Assert.Single(FindAll<ListEditPanel>(form));
			EditFirstRow(list, "SHOP.item.note", "changed");	// long texts: the cells have scroll bars
			Assert.Empty(Answer(((ToolStripMenuItem)Field(list, "commitChangesMToolStripMenuItem")).PerformClick));
			// 1000 is above the 150 items, so the read covers every row.
			DataTable saved = pond.CatchFish("item", 1000, null).Tables["SHOP.item"];
			Assert.Equal("changed", saved.Select("[SHOP.item.name] = 'n019'")[0]["SHOP.item.note"]);
		}
	}
}
