/*
 * Drives list windows end to end on a throwaway database of three customers. Each test opens a
 * ListForm under an MDI parent, sends it keys, mouse events and menu clicks, and checks the list's
 * controller, the stored records or the saved list definitions. The test class is itself the
 * window manager the forms call to open further windows, and it records those windows in opened.
 * Modal dialogs block the call that opens them, so a test queues answers with Answer before that
 * call. A timer then acts on each dialog as it appears, and Done checks that every answer was used
 * and rethrows any failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Alrivio.Data;
using Alrivio.Forms;
using Alrivio.Util;
using Xunit;

namespace Alrivio.Tests
{
	/// <summary>
	/// Lists of records: a ListForm on SHOP (cust: name, city, amount) designs a list, browses, edits
	/// and commits records through its ListEditPanel and ListController, as the client's window
	/// manager opens it. Dialogs are answered through their own controls.
	/// </summary>
	[Collection("WinForms")]
	public class ListTests : IDisposable, INutWindowManager
	{
		string dir;
		AxLocalPond pond;
		/// <summary>
		/// Tests that save definitions before opening a form replace this with a new NutGroup built
		/// on the same pond.
		/// </summary>
		NutGroup group;
		/// <summary>
		/// Shown in the constructor; every form these tests open is executed with it as parent.
		/// </summary>
		Form mdi;
		Timer watchdog;
		/// <summary>
		/// Set by the watchdog or by an answer that throws; Done rethrows it, so a dialog problem
		/// fails the test at the next Done.
		/// </summary>
		Exception failure;
		/// <summary>
		/// Texts of the message boxes answered with Ok, in order; one test compares the whole list.
		/// </summary>
		List<string> messages = new List<string>();
		/// <summary>
		/// Forms opened through OpenNutWindow, that is, windows the code under test opens on its
		/// own.
		/// </summary>
		List<NutFormBase> opened = new List<NutFormBase>();
		/// <summary>
		/// Dialog actions not yet used, taken first in, first out by the timers that Answer starts.
		/// </summary>
		Queue<Action<Form>> answers = new Queue<Action<Form>>();
		/// <summary>
		/// The last dialog acted on. A tick that finds the same dialog still open does nothing, so
		/// a dialog that is still closing never takes a second answer.
		/// </summary>
		Form answered;

		public ListTests()
		{
			dir = Path.Combine(Path.GetTempPath(), "alrivio_lists_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			pond = new AxLocalPond(Path.Combine(dir, "shop.alrivio"), false);
			AddType("cust", "name:string", "city:string", "amount:int32");
			Add("cust", "name", "Ann", "city", "Oslo", "amount", 10);
			Add("cust", "name", "Bob", "city", "Rome", "amount", 20);
			Add("cust", "name", "Cy", "city", "Oslo", "amount", 30);
			group = new NutGroup(pond);
			mdi = new Form();
			mdi.IsMdiContainer = true;
			mdi.Show();
			// a dialog left unanswered is closed after a while, so the test fails instead of waiting
			watchdog = new Timer();
			watchdog.Interval = 30000;
			watchdog.Tick += (s, e) => {
				// ToList copies OpenForms first, since closing forms changes the collection being
				// enumerated.
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(x => x.Visible && x.Modal).ToList())
				{
					failure = new Exception("unanswered dialog " + f.GetType().Name + " " + f.Text);
					f.Close();
				}
			};
			watchdog.Start();
		}

		public void Dispose()
		{
			watchdog.Dispose();
			// Disposes every open form, including dialogs and list windows left behind by a failed
			// test, before closing the pond; the folder delete runs last and any error from it is
			// ignored.
			foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Dispose();
			if (!pond.Closed) pond.Close();
			try { Directory.Delete(dir, true); } catch { }
		}

		/// <summary>Opens the nut in its window, as the client's main window does.</summary>
		void INutWindowManager.OpenNutWindow(NutBase nut, Form dependentMaster, NutEditingContext editingContext, AxArgumentSet seedParams, Hyperlink hy)
		{
			// The form type is chosen from the nut. Execute places the form under mdi with this
			// class as its window manager again, so windows opened from it come back here too.
			NutFormBase f = FormsUtils.CreateNutForm(nut, editingContext, group);
			f.Execute(editingContext, group, nut, mdi, this, null, seedParams, hy);
			opened.Add(f);
		}

		/// <summary>
		/// Each spec is "name:type", split on the colon into property name and type name.
		/// </summary>
		void AddType(string name, params string[] fields)
		{
			AxProposedCompoundType pt = new AxProposedCompoundType();
			pt.Name = name;
			foreach (string f in fields)
			{
				string[] nt = f.Split(':');
				pt.Properties.Add(new AxProperty(nt[0], nt[1], nt[0], "", 0, 50, false));
			}
			pond.AddType(pt);
		}

		/// <summary>
		/// values alternate field name and value; the save writes the new record's key into the
		/// same hashtable, where it is read back.
		/// </summary>
		int Add(string type, params object[] values)
		{
			Hashtable fish = new Hashtable();
			for (int i = 0; i < values.Length; i += 2) fish[values[i]] = values[i + 1];
			Assert.Null(pond.SaveFishMulti(pond.GetLocalAxisType(type), new Hashtable[] { fish })[0]);
			return (int)fish["key"];
		}

		/// <summary>The values of a column of the stored records, in key order.</summary>
		List<object> Stored(string type, string col)
		{
			DataTable t = pond.CatchFish(type, int.MaxValue, null).Tables[pond.AxisID + "." + type];
			// Rows are ordered by the type's key column, so the values follow key order regardless
			// of any sorting in the list.
			return t.Select(null, pond.AxisID + "." + type + ".key").Select(r => r[pond.AxisID + "." + type + "." + col]).ToList();
		}

		/// <summary>Browses all records of the type, as the client's "Browse all records" does.</summary>
		ListForm Browse(string type)
		{
			return Browse(group, type);
		}

		ListForm Browse(NutGroup group, string type)
		{
			// Builds the list as browsing does: a data source for all records of the type, its
			// data fetched through DataManager, and a ListNut generated from the fetched table.
			NutDataSource source = new NutDataSource(NutDataSourceKind.AllOfOneType, type, (NutBase.UsedNut)null);
			AxDataSet ds = DataManager.CreateFromDataSource(source, null, new AxParameterShed(), null, group).GetData();
			ListNut list = new ListBuilder((AxDataTable)ds.Tables[type], source, true, true, NutDataSourceKind.AllOfOneType).Result;
			ListForm form = new ListForm();
			// ResultsOnly opens the list showing data; DoEvents then processes the messages the
			// opening left pending, before the test sends keys.
			form.Execute(NutEditingContext.ResultsOnly, group, list, mdi, this, null, null, null);
			Application.DoEvents();
			return form;
		}

		/// <summary>A list of cust in design, its auto layout made, with its repeater band entered.</summary>
		BandEditPanel DesignRepeater(out ListForm form, out ListNut nut)
		{
			NutDataSource source = new NutDataSource(NutDataSourceKind.AllOfOneType, "SHOP.cust", (NutBase.UsedNut)null);
			AxDataSet ds = DataManager.CreateFromDataSource(source, null, new AxParameterShed(), null, group).GetData();
			// ListBuilder makes the layout from the table, so switching to the layout tab asks
			// nothing, unlike a list designed from an empty nut.
			nut = new ListBuilder((AxDataTable)ds.Tables["SHOP.cust"], source, true, true, NutDataSourceKind.AllOfOneType).Result;
			form = new ListForm();
			form.Execute(NutEditingContext.DesignFirst, group, nut, mdi, this, null, null, null);
			FindIn<TabControl>(form, "eTabs").SelectedTab = FindIn<TabPage>(form, "eLayoutPage");
			BandEditPanel repeater = FindIn<BandEditPanel>(form, "eRepeater");
			// Entering the repeater band makes it the band that design keys and menu commands act
			// on.
			Enter(repeater);
			return repeater;
		}

		static T Field<T>(object o, string name)
		{
			// Searches the runtime type and then each base type, since GetField on a derived type
			// does not return private fields declared by a base class. If no class declares the
			// name, t becomes null after object and the next GetField call throws
			// NullReferenceException.
			for (Type t = o.GetType(); ; t = t.BaseType)
			{
				FieldInfo fi = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (fi != null) return (T)fi.GetValue(o);
			}
		}

		static T FindIn<T>(Control parent, string name) where T : Control
		{
			// Searches all descendants; Single throws when the name matches no control or several,
			// and the test fails at that point.
			return (T)parent.Controls.Find(name, true).Single();
		}

		static void Menu(ListEditPanel lep, string item)
		{
			// Menu items are fields of the panel found by name; DoEvents processes pending
			// messages before the test goes on.
			Field<ToolStripMenuItem>(lep, item).PerformClick();
			Application.DoEvents();
		}

		static void Key(ListEditPanel lep, Keys key)
		{
			// Keys for a list go to its ListViewPanel, which handles navigation and list commands.
			Key(Field<ListViewPanel>(lep, "eListView"), key);
		}

		static void Key(Control lv, Keys key)
		{
			// Calls the protected OnKeyDown directly, so the key reaches the control whether or
			// not it has focus and without passing through the message loop; DoEvents then handles
			// whatever the key set off.
			typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(lv, new object[] { new KeyEventArgs(key) });
			Application.DoEvents();
		}

		static void Enter(Control c)
		{
			// Raises Enter by calling the protected OnEnter; the tests enter a band this way
			// before acting on it.
			typeof(Control).GetMethod("OnEnter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { EventArgs.Empty });
		}

		static void Select(BandEditPanel band, int x1, int x2, int y)
		{
			// Coordinates are grid squares: x1..x2 spans columns on the single row y. In the
			// generated layout the repeater's cells start at column 2 of row 2.
			band.SelX1 = x1;
			band.SelX2 = x2;
			band.SelY1 = band.SelY2 = y;
		}

		/// <summary>Opens the editor on the selected cell, types text and leaves it.</summary>
		static void Type(ListEditPanel lep, string text)
		{
			// Return opens the editor on the selected cell, the text is written straight into the
			// editor's control, and Escape leaves; later assertions find the text in the row, so
			// leaving with Escape keeps it.
			Key(lep, Keys.Return);
			DataCellController dcc = (DataCellController)lep.Controller.SelectedCell;
			dcc.Painter.Control.Text = text;
			Key(lep, Keys.Escape);
		}

		static List<object> Shown(ListController lc, string col)
		{
			// Current rows in the table's own order, not the list's: added rows are included,
			// deleted rows are left out, and any sort or filter the list applies is ignored.
			return lc.DataTable.Select(null, null, DataViewRowState.CurrentRows).Select(r => r[col]).ToList();
		}

		/// <summary>The rows as the list shows them, read by walking down from the first and back.</summary>
		static List<object> Listed(ListEditPanel lep, string col)
		{
			List<object> values = new List<object>();
			// Reads the list as displayed by moving the selection. Home goes to the first row, and
			// each Down moves on until the selected row stops changing, which happens at the last
			// row. An empty list gives no values, and the final Home puts the selection back on
			// the first row for the keys that follow.
			Key(lep, Keys.Home);
			DataRow last = null;
			while (lep.Controller.SelectedRow != null && lep.Controller.SelectedRow != last)
			{
				last = lep.Controller.SelectedRow;
				values.Add(last["SHOP.cust." + col]);
				Key(lep, Keys.Down);
			}
			Key(lep, Keys.Home);
			return values;
		}

		static void Wait(int ms)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			// Pumps messages for the given time instead of sleeping outright, so timers and other
			// UI-thread work still run meanwhile.
			while (DateTime.Now < end) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
		}

		/// <summary>
		/// Acts on the dialogs that open from now on, one action each in turn, as a user would; a
		/// failure closes the dialog and is thrown by Done.
		/// </summary>
		void Answer(params Action<Form>[] acts)
		{
			foreach (Action<Form> a in acts) answers.Enqueue(a);
			// A modal dialog runs its own message loop, so this 50 ms timer keeps ticking while
			// the call that opened the dialog is blocked. Each tick looks for the topmost visible
			// modal form.
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += (s, e) => {
				Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Visible && x.Modal);
				// No dialog is open, or the one already answered is still closing: wait for the
				// next tick.
				if (f == null || f == answered) return;
				answered = f;
				Action<Form> act = answers.Dequeue();
				// The timer stops once the queue is empty; with several actions queued, it keeps
				// running and gives each one to the next new dialog.
				if (answers.Count == 0) { timer.Stop(); timer.Dispose(); }
				// An action that throws closes its dialog so the blocked call returns, and the
				// exception waits in failure until Done.
				try { act(f); }
				catch (Exception ex) { failure = ex; f.Close(); }
			};
			timer.Start();
		}

		void Done()
		{
			// An action still in the queue means an expected dialog never opened.
			Assert.Empty(answers);
			if (failure != null) throw new Exception("in a dialog: " + failure.Message, failure);
		}

		/// <summary>Reads a MessageForm and presses its first button.</summary>
		void Ok(Form f)
		{
			// The message text is kept for assertions on what was reported; button0 is the first
			// button.
			messages.Add(FindIn<Control>(f, "eMessage").Text);
			((IButtonControl)FindIn<Control>(f, "button0")).PerformClick();
		}

		/// <summary>Picks the choice in a SelectForm and presses OK.</summary>
		static Action<Form> Choose(string choice)
		{
			return f => {
				ListBox choices = FindIn<ListBox>(f, "eChoices");
				choices.SelectedItem = choice;
				FindIn<Button>(f, "eOK").PerformClick();
			};
		}

		/// <summary>Enters the value of the (first) parameter in the ResolverForm and presses OK.</summary>
		static Action<Form> Resolve(string value)
		{
			return f => {
				ResolverPanel rp = FindIn<ResolverPanel>(f, "eRPanel");
				// The value goes into the first control that is neither a label nor a check box,
				// which is the first parameter's input.
				rp.Controls.Cast<Control>().First(c => !(c is Label) && !(c is CheckBox)).Text = value;
				FindIn<Button>(f, "eOK").PerformClick();
			};
		}

		/// <summary>Types the path into Mono's file dialog and presses its Save button.</summary>
		static void SaveAs(Form dialog, string path)
		{
			// The form passed in is the one the file dialog shows; its owner field leads back to
			// the FileDialog, whose private name box and button take the path and the press.
			FileDialog fd = Field<FileDialog>(dialog, "owner");
			Field<ComboBox>(fd, "fileNameComboBox").Text = path;
			Field<Button>(fd, "openSaveButton").PerformClick();
		}

		[Fact]
		public void BrowseAllRecordsOfAType()
		{
			ListForm form = Browse("SHOP.cust");
			Assert.False(form.IsDisposed);
			ListEditPanel lep = Field<ListEditPanel>(form, "mainEditPanel");
			ListController lc = lep.Controller;
			Assert.Equal(3, lc.DataTable.Rows.Count);
			ListViewPanel lv = Field<ListViewPanel>(lep, "eListView");
			// The selected cell starts as the first row's name. Moving a third of the panel's
			// width right lands in the city column, and one row height plus 2 pixels down lands
			// inside the second row, so the mouse down selects that row.
			Rectangle bob = lc.GetSelectedCellRect(lv.ListRect, false, false);
			bob.Offset(lv.Width / 3, bob.Height + 2);		// the city of the second row
			typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(lv,
				new object[] { new MouseEventArgs(MouseButtons.Left, 1, bob.X, bob.Y, 0) });
			Assert.Equal("Bob", lc.SelectedRow["SHOP.cust.name"]);
		}

		[Fact]
		public void DesignAListOnAllRecordsOfATypeSaveAndRunIt()
		{
			ListNut nut = new ListNut();
			nut.Name = "Customers";
			ListForm form = new ListForm();
			form.Execute(NutEditingContext.DesignFirst, group, nut, mdi, this, null, null, null);
			NutDataSourcePanel source = FindIn<NutDataSourcePanel>(form, "eDataSource");
			source.SimulateUserClick2();		// Select Existing
			// The answer is queued before the click that opens the type chooser, as for every
			// dialog below.
			Answer(Choose("SHOP.cust"));
			Field<ContextMenuStrip>(source, "eMenu").Items[0].PerformClick();		// All Records
			Done();
			TabControl tabs = FindIn<TabControl>(form, "eTabs");
			// Opening the layout tab on a list without cells asks whether to create a layout; Ok
			// accepts, giving a data cell and a header prompt for each of the three fields.
			Answer(Ok);		// auto-create the layout
			tabs.SelectedTab = FindIn<TabPage>(form, "eLayoutPage");
			Done();
			Assert.Equal(new[] { "SHOP.cust.name", "SHOP.cust.city", "SHOP.cust.amount" }, nut.Repeater.Cells.OfType<CellData>().Select(c => c.Col));
			Assert.Equal(3, nut.Header.Cells.OfType<CellPrompt>().Count());

			BandEditPanel repeater = FindIn<BandEditPanel>(form, "eRepeater");
			Enter(repeater);
			// Square (3, 2) holds city. After it is deleted and inserted again through the column
			// chooser, the cell list has city last, after amount.
			repeater.SelX1 = repeater.SelX2 = 3;
			repeater.SelY1 = repeater.SelY2 = 2;
			Key(repeater, Keys.Delete);		// the city cell
			Answer(f => {
				FindIn<ListBox>(f, "eColumns").SelectedItem = "SHOP.cust.city";
				FindIn<Button>(f, "eInsertData").PerformClick();
			});
			Field<MenuItem>(form, "menuInsertData").PerformClick();
			Done();
			Assert.Equal(new[] { "SHOP.cust.name", "SHOP.cust.amount", "SHOP.cust.city" }, nut.Repeater.Cells.OfType<CellData>().Select(c => c.Col));
			// A new list has no database yet, so saving asks which one; SaveNut returns true once
			// the list is stored.
			Answer(Choose("SHOP"));		// the database to save the new list in
			Assert.True(form.SaveNut());
			Done();

			// A fresh NutGroup reads the list back from the pond, so the assertions check what was
			// stored.
			ListNut saved = (ListNut)new NutGroup(pond).GetNut(pond.AxisID, "Customers", typeof(ListNut));
			Assert.Equal(NutDataSourceKind.AllOfOneType, saved.DataSource.Kind);
			Assert.Equal(3, saved.Repeater.Cells.Count);
			tabs.SelectedTab = FindIn<TabPage>(form, "eResultsPage");
			Assert.Equal(3, Field<ListEditPanel>(form, "mainEditPanel").Controller.DataTable.Rows.Count);
		}

		[Fact]
		public void DesignCommandsChangeTheSelectedCells()
		{
			ListForm form;
			ListNut nut;
			BandEditPanel band = DesignRepeater(out form, out nut);
			CellData name = (CellData)nut.Repeater.Cells[0], city = (CellData)nut.Repeater.Cells[1];
			int width = name.Width;
			Select(band, 2, 2, 2);
			// Ctrl+Right twice and Ctrl+Left once leave the cell one step wider, 20 more;
			// Ctrl+Down twice and Ctrl+Up once leave MinLines at 2; R aligns the cell right.
			Key(band, Keys.Control | Keys.Right);
			Key(band, Keys.Control | Keys.Right);
			Key(band, Keys.Control | Keys.Left);
			Key(band, Keys.Control | Keys.Down);
			Key(band, Keys.Control | Keys.Down);
			Key(band, Keys.Control | Keys.Up);
			Key(band, Keys.R);
			Assert.Equal(new object[] { width + 20, 2, ContentAlignment.TopRight }, new object[] { name.Width, name.MinLines, name.Alignment });

			Select(band, 5, 6, 2);		// two empty squares right of amount
			// The text cell fills both selected squares, so it starts at 5 and spans 2.
			Answer(f => { FindIn<TextBox>(f, "eText").Text = "Note"; FindIn<Button>(f, "eOK").PerformClick(); });
			Field<MenuItem>(form, "menuInsertText").PerformClick();
			CellStaticText note = nut.Repeater.Cells.OfType<CellStaticText>().Single();
			Assert.Equal(new object[] { "Note", 5, 2 }, new object[] { note.Text, note.GridX, note.SpanX });
			nut.Name = "Design";
			nut.Save(pond);		// saved, so that the split alone must mark it changed
			Key(band, Keys.OemQuestion);		// split
			// The split leaves the note on its first square only.
			Assert.Equal(1, note.SpanX);
			Assert.True(nut.IsDirty);
			Select(band, 5, 6, 2);
			// Selecting both squares again and pressing Space merges them back into a span of 2.
			Key(band, Keys.Space);		// merge
			Assert.Equal(2, note.SpanX);

			string bmp = Path.Combine(dir, "dot.bmp");
			// A 30 × 20 bitmap is written to the test folder and chosen in the file dialog; the
			// inserted image cell keeps that size.
			using (Bitmap b = new Bitmap(30, 20)) b.Save(bmp, System.Drawing.Imaging.ImageFormat.Bmp);
			Select(band, 7, 7, 2);
			Answer(f => SaveAs(f, bmp));
			Field<MenuItem>(form, "menuInsertImage").PerformClick();
			Done();
			Assert.Equal(new Size(30, 20), nut.Repeater.Cells.OfType<CellStaticImage>().Single().Image.Size);

			Select(band, 2, 3, 2);		// name and city
			// With name and city selected, F opens the font dialog, B the fill and border dialog,
			// and the grow item the line limits; each opens one dialog, and the answers are queued
			// in that order.
			Answer(f => {
				FontDialog fd = Field<FontDialog>(f, "owner");
				ListBox styles = Field<ListBox>(fd, "fontstyleListBox");
				styles.SelectedIndex = styles.Items.Cast<object>().ToList().FindIndex(i => i.ToString() == "Bold");
				Field<Button>(fd, "okButton").PerformClick();
			});
			Key(band, Keys.F);
			Answer(f => {
				FindIn<DevExpress.XtraEditors.ColorEdit>(f, "eFillColor").Color = Color.Yellow;
				FindIn<DevExpress.XtraEditors.SpinEdit>(f, "eAllWidth").Value = 2;
				FindIn<DevExpress.XtraEditors.ColorEdit>(f, "eAllColor").Color = Color.Blue;
				FindIn<Button>(f, "eOK").PerformClick();
			});
			Key(band, Keys.B);
			Answer(f => {
				FindIn<NumericUpDown>(f, "eMin").Value = 3;
				FindIn<NumericUpDown>(f, "eMax").Value = 6;
				FindIn<Button>(f, "eOK").PerformClick();
			});
			Field<MenuItem>(form, "menuGrow").PerformClick();
			Done();
			Assert.True(name.Font.Bold && city.Font.Bold);
			// Border width 2 shows up in every inset and the border colour on every side. Colours
			// are compared through ToArgb because Color equality also compares how a colour was
			// made, not only its value.
			Assert.Equal(new object[] { Color.Yellow, Color.Yellow, 2, 2, 2, Color.Blue.ToArgb(), Color.Blue.ToArgb() },
				new object[] { name.FillColor, city.FillColor, name.TopInset, name.LeftInset, city.RightInset, name.LeftColor.ToArgb(), city.RightColor.ToArgb() });
			Assert.Equal(new[] { 3, 6, 3, 6 }, new[] { name.MinLines, name.MaxLines, city.MinLines, city.MaxLines });
			Assert.True(nut.IsDirty);

			// the pointer goes from the top margin, where a click adds a column, straight onto the
			// name cell's control: a click there selects the cell
			Select(band, 3, 3, 2);
			MethodInfo mouse = typeof(Control).GetMethod("OnMouseMove", BindingFlags.Instance | BindingFlags.NonPublic);
			// GetGridX(2) - 5 at y = 3 is just left of column 2, in the top margin.
			mouse.Invoke(band, new object[] { new MouseEventArgs(MouseButtons.None, 0, band.BandController.GetGridX(2) - 5, 3, 0) });
			Control nameControl = band.BandController.Cells.Single(c => c.CellDef == name).DesignControl;
			typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(nameControl,
				new object[] { new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0) });
			// The mouse up arrives at the band at the control's position; afterwards the name cell
			// is selected alone and has not moved.
			typeof(Control).GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(band,
				new object[] { new MouseEventArgs(MouseButtons.Left, 1, nameControl.Left + 2, nameControl.Top + 2, 0) });
			Assert.Equal(new[] { 2, 2, 2, 2, 2 }, new[] { name.GridX, band.SelX1, band.SelX2, band.SelY1, band.SelY2 });
		}

		[Fact]
		public void CodeAndReferenceEditorsKeepAValueTheyCannotShow()
		{
			Font font = SystemFonts.DefaultFont;
			DataTable cust = pond.CatchFish("cust", int.MaxValue, null).Tables[0];
			DataRow bob = cust.Select("[SHOP.cust.city] = 'Rome'")[0];
			// The code list knows only O = Oslo, so the row's Rome can't be shown, and SaveValue
			// returns false; the parameter editor likewise leaves Rome in the parameter.
			CodeListCellPainter code = new CodeListCellPainter(new CellData(), null, cust.Columns["SHOP.cust.city"], false, new ControlString("c:code\tO=Oslo"), font);
			code.PopulateControl(bob);
			Assert.False(code.SaveValue(bob));
			AxParameter town = new AxParameter("town", "Town", false, false, AxPrimitive.STRING, null, null);
			town.SingleValue = "Rome";
			CodeListParamCellPainter codeParam = new CodeListParamCellPainter(town, font, null, new ControlString("c:code\tO=Oslo"));
			codeParam.PopulateControl();
			codeParam.ShowControl(mdi, new Rectangle(0, 0, 100, 20));
			codeParam.SaveValue();
			Assert.Equal("Rome", town.SingleValue);

			// a reference whose database isn't linked here: its references can't be loaded
			DataTable visits = new DataTable();
			DataColumn who = visits.Columns.Add("who", typeof(int));
			// Column properties give the reference's axis ID and type. ELSEWHERE isn't linked to
			// this pond, so the stored key 5 survives SaveValue.
			AxDataTable.SetColumnProperty(who, "axisid", "ELSEWHERE");
			AxDataTable.SetColumnProperty(who, "type", "cust");
			DataRow visit = visits.Rows.Add(5);
			ReferenceListCellPainter reference = new ReferenceListCellPainter(new CellData(), null, who, pond, false, font);
			reference.PopulateControl(visit);
			Assert.False(reference.SaveValue(visit));
			Assert.Equal(5, visit["who"]);
			// a reference parameter that is not set yet is saved as no reference
			AxParameter customer = new AxParameter("customer", "Customer", false, true, AxPrimitive.KEY, "SHOP.cust", null);
			ReferenceListParamCellPainter refParam = new ReferenceListParamCellPainter(customer, font, null, pond);
			refParam.PopulateControl();
			refParam.SaveValue();
			Assert.Equal(0, customer.SingleValue);
			AxParameter visitor = new AxParameter("visitor", "Visitor", false, true, AxPrimitive.KEY, "ELSEWHERE.cust", null);
			visitor.SingleValue = 5;
			refParam = new ReferenceListParamCellPainter(visitor, font, null, pond);
			refParam.PopulateControl();
			refParam.SaveValue();
			Assert.Equal(5, visitor.SingleValue);
		}

		[Fact]
		public void ListOnADataSubsetNestsDetailsAndShowsParameters()
		{
			AddType("ord", "custname:string", "total:int32");
			Add("ord", "custname", "Ann", "total", 5);
			Add("ord", "custname", "Ann", "total", 7);
			Add("ord", "custname", "Bob", "total", 9);
			FishnetNut custOrders = new FishnetNut();
			custOrders.Name = "CustOrders";
			FishnetBuilder fb = new FishnetBuilder("SHOP.cust");
			// The fishnet filters customers by parameter town and links each customer to its
			// orders by name; it is saved and the group recreated so that the designer can find
			// it.
			fb.FilterEquals(0, "SHOP.cust.city", null, "town");
			fb.Fishnet.Params.Add(new AxParameter("town", "Town", false, false, AxPrimitive.STRING, null, null), false, true);
			fb.Link(0, "SHOP.cust.name", fb.AddTypedTable("SHOP.ord", int.MaxValue), "SHOP.ord.custname");
			custOrders.Content = fb.Fishnet;
			custOrders.Save(pond);
			group = new NutGroup(pond);

			ListNut nut = new ListNut();
			nut.Name = "CustomerOrders";
			ListForm form = new ListForm();
			form.Execute(NutEditingContext.DesignFirst, group, nut, mdi, this, null, null, null);
			NutDataSourcePanel source = FindIn<NutDataSourcePanel>(form, "eDataSource");
			source.SimulateUserClick2();		// Select Existing
			// Two dialogs follow the Data Subset click: the first picks the first listed saved
			// fishnet, the second picks which of its tables to list.
			Answer(f => { FindIn<ListBox>(f, "eNuts").SelectedIndex = 0; FindIn<Button>(f, "eOK").PerformClick(); }, Choose("SHOP.cust"));
			Field<ContextMenuStrip>(source, "eMenu").Items[1].PerformClick();		// Data Subset
			Done();
			Assert.Equal("SHOP.CustOrders", nut.DataSource.UsedNut.FullName);
			// The layout question is followed by the parameter dialog for town, where Oslo is
			// entered.
			Answer(Ok, Resolve("Oslo"));		// auto-create the layout
			FindIn<TabControl>(form, "eTabs").SelectedTab = FindIn<TabPage>(form, "eLayoutPage");
			Done();
			// The fishnet's link makes the layout nest a list of orders in each customer row; the
			// nested list resolves through the cell's hyperlink and shows the order total.
			CellNest nest = nut.Repeater.Cells.OfType<CellNest>().Single();
			ListNut nested = (ListNut)nest.Hyperlink.Target.Resolve(group, nut);
			Assert.Equal(new[] { "SHOP.ord.total" }, nested.Repeater.Cells.OfType<CellData>().Select(c => c.Col).Where(c => c.EndsWith("total")));

			BandEditPanel band = FindIn<BandEditPanel>(form, "eHeader");
			Enter(band);
			// Square (8, 1) of the header band receives a parameter cell for town.
			Select(band, 8, 8, 1);
			Answer(Choose("town"));
			Field<MenuItem>(form, "menuInsertParam").PerformClick();
			Done();
			Assert.Equal("town", nut.Header.Cells.OfType<CellParam>().Single().ParamName);

			FindIn<TabControl>(form, "eTabs").SelectedTab = FindIn<TabPage>(form, "eResultsPage");
			ListController lc = Field<ListEditPanel>(form, "mainEditPanel").Controller;
			// With town = Oslo the results hold Ann and Cy, and Ann's child rows through the
			// table's first child relation are her orders 5 and 7.
			Assert.Equal(new object[] { "Ann", "Cy" }, lc.DataTable.Select(null, "SHOP.cust.name").Select(r => r["SHOP.cust.name"]));
			Assert.Equal(new object[] { 5, 7 }, lc.DataTable.Select("[SHOP.cust.name] = 'Ann'")[0].GetChildRows(lc.DataTable.ChildRelations[0]).Select(r => r["SHOP.ord.total"]).OrderBy(t => t));
			Answer(Resolve("Rome"));
			// The handler behind entering parameters is invoked directly, and the dialog is
			// answered with Rome. The controller is then read again from the panel, where Bob is
			// the only Rome customer.
			typeof(ListForm).GetMethod("eEnterParams_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, null });
			Done();
			lc = Field<ListEditPanel>(form, "mainEditPanel").Controller;
			Assert.Equal(new object[] { "Bob" }, lc.DataTable.Select().Select(r => r["SHOP.cust.name"]));

			// a new nested list, made from the cell's hyperlink popup, opens in design on the list's subset
			FindIn<TabControl>(form, "eTabs").SelectedTab = FindIn<TabPage>(form, "eLayoutPage");
			band = FindIn<BandEditPanel>(form, "eRepeater");
			Enter(band);
			Select(band, 9, 9, 2);
			Field<MenuItem>(form, "menuInsertNest").PerformClick();
			// The popup is not modal, since the click returns while it is open, so it is found
			// among the open forms instead of being answered.
			HyperlinkPopup popup = Application.OpenForms.OfType<HyperlinkPopup>().Single();
			UsedNutPanel target = FindIn<UsedNutPanel>(popup, "eTarget");
			target.SimulateUserClick1();		// Create
			Answer(Choose("SHOP.cust"));		// the new list's table
			// Create followed by the List item makes the new list on the same fishnet. It opens
			// through OpenNutWindow, so it is the one entry in opened.
			Field<ContextMenuStrip>(target, "eMenu").Items.Cast<ToolStripItem>().Single(i => i.Text == "List").PerformClick();
			Done();
			popup.Close();
			CellNest inserted = nut.Repeater.Cells.OfType<CellNest>().Single(c => c.GridX == 9);
			ListNut newList = (ListNut)inserted.Hyperlink.Target.Resolve(group, nut);
			Assert.Equal("SHOP.CustOrders", newList.DataSource.UsedNut.FullName);
			Assert.Same(newList, ((ListForm)opened.Single()).Nut);
		}

		[Fact]
		public void AddChangeDeleteUndoAndCommitRows()
		{
			ListEditPanel lep = Field<ListEditPanel>(Browse("SHOP.cust"), "mainEditPanel");
			ListController lc = lep.Controller;
			// The first row's name is selected when the list opens.
			Assert.Equal("Ann", lc.SelectedRow["SHOP.cust.name"]);
			Type(lep, "Anne");
			ListViewPanel lv = Field<ListViewPanel>(lep, "eListView");
			Assert.True(lv.Focused && lv.ShowSelection, "the keys go to the list again after an edit, and it shows the selected cell");
			// Insert adds a row and opens its name editor, which receives Dee directly.
			Key(lep, Keys.Insert);
			((DataCellController)lc.SelectedCell).Painter.Control.Text = "Dee";
			Key(lep, Keys.Escape);
			Assert.True(lep.HasChanges);
			// The new row comes last because Shown follows table order.
			Assert.Equal(new object[] { "Anne", "Bob", "Cy", "Dee" }, Shown(lc, "SHOP.cust.name"));
			Key(lep, Keys.Home);
			Key(lep, Keys.Down);
			Assert.Equal("Bob", lc.SelectedRow["SHOP.cust.name"]);
			// Delete marks Bob's row, and M commits the edits and the delete together; the stored
			// names then read Anne, Cy, Dee in key order.
			Key(lep, Keys.Delete);
			Key(lep, Keys.M);
			Assert.False(lep.HasChanges);
			Assert.Equal(new object[] { "Anne", "Cy", "Dee" }, Stored("cust", "name"));

			Key(lep, Keys.Home);
			Type(lep, "Al");
			Key(lep, Keys.Down);
			Type(lep, "Cyd");
			// U undoes only the last edit, Cyd back to Cy; Shift+U undoes the rest, Al back to
			// Anne, which leaves nothing to commit.
			Key(lep, Keys.U);
			Assert.Equal(new object[] { "Al", "Cy", "Dee" }, Shown(lc, "SHOP.cust.name"));
			Key(lep, Keys.U | Keys.Shift);
			Assert.Equal(new object[] { "Anne", "Cy", "Dee" }, Shown(lc, "SHOP.cust.name"));
			Assert.False(lep.HasChanges);
		}

		[Fact]
		public void CommitRefusesAVersionConflictAndShowsItsError()
		{
			ListEditPanel first = Field<ListEditPanel>(Browse("SHOP.cust"), "mainEditPanel");
			ListEditPanel second = Field<ListEditPanel>(Browse("SHOP.cust"), "mainEditPanel");
			// Both windows load the same rows; the second commits Anna first, so the first
			// window's copy of that row is stale when it commits.
			Type(second, "Anna");
			Key(second, Keys.M);
			Type(first, "Annie");
			Key(first, Keys.Down);
			Type(first, "Bobby");
			List<string> errors = null;
			// The commit shows a dialog listing errors; the answer reads the message column and
			// closes it.
			Answer(f => {
				errors = FindIn<ListView>(f, "eList").Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToList();
				f.Close();
			});
			Key(first, Keys.M);
			Done();
			Assert.Equal(new[] { "Record has been changed by another user since it was loaded, so it can't be saved" }, errors);
			// Bob's edit is stored while Ann keeps the other window's value, and the refused edit
			// stays pending in the first window.
			Assert.Equal(new object[] { "Anna", "Bobby", "Cy" }, Stored("cust", "name"));
			Assert.True(first.HasChanges);
		}

		[Fact]
		public void ServedDatabaseGrantsEditButNotAddOrDeleteToARole()
		{
			using (TestServer server = new TestServer())
			{
				// The served database holds 150 items; the clerk's role may edit them but not add
				// or delete.
				AxRemotePond clerk = server.Login("SHOP", "clerk", "Clerk1!");
				ListEditPanel lep = Field<ListEditPanel>(Browse(new NutGroup(clerk), "SHOP.item"), "mainEditPanel");
				ListController lc = lep.Controller;
				Assert.Equal(150, lc.DataTable.Rows.Count);
				// The add and delete commands are hidden from the clerk, and their keys change
				// nothing; an edit of the first item still commits.
				Assert.False(Field<ToolStripMenuItem>(lep, "newRecordNToolStripMenuItem").Available);
				Assert.False(Field<ToolStripMenuItem>(lep, "deleteSelectedRowsDelToolStripMenuItem").Available);
				Key(lep, Keys.Insert);
				Key(lep, Keys.Delete);
				Assert.False(lep.HasChanges);
				Type(lep, "n000 edited");
				Key(lep, Keys.M);
				Assert.False(lep.HasChanges);
				clerk.Close();

				AxRemotePond super = server.Login("SHOP", "super", "Super1!");
				// A second user sees the clerk's edit stored.
				Assert.Equal(1, super.CatchFish("item", int.MaxValue, null).Tables[0].Select("[SHOP.item.name] = 'n000 edited'").Length);
				lep = Field<ListEditPanel>(Browse(new NutGroup(super), "SHOP.item"), "mainEditPanel");
				Assert.True(Field<ToolStripMenuItem>(lep, "newRecordNToolStripMenuItem").Available);
				// The super user's delete of the first row commits, leaving 149.
				Key(lep, Keys.Delete);
				Key(lep, Keys.M);
				Assert.Equal(149, super.CatchFish("item", int.MaxValue, null).Tables[0].Rows.Count);
				super.Close();
			}
		}

		[Fact]
		public void SortReverseAndFilterByValues()
		{
			ListEditPanel lep = Field<ListEditPanel>(Browse("SHOP.cust"), "mainEditPanel");
			Key(lep, Keys.Right);
			// Right moves from name to city, and S sorts on it.
			Key(lep, Keys.S);		// sort on city
			Assert.Equal(new object[] { "Oslo", "Oslo", "Rome" }, Listed(lep, "city"));
			Key(lep, Keys.Right);		// a new layout selects the first cell
			Key(lep, Keys.Right);
			// Sorts accumulate: the city sort stays, and amount descending applies within it, so
			// Oslo's Cy (30) comes before Ann (10) and Rome's Bob follows.
			Key(lep, Keys.R);		// then reverse sort on amount
			Assert.Equal(new object[] { "Cy", "Ann", "Bob" }, Listed(lep, "name"));
			Key(lep, Keys.Right);
			// T keeps rows whose city equals the selected cell's, Oslo from the first row, Cy.
			Key(lep, Keys.T);		// only Oslo (the first row's)
			Assert.Equal(new object[] { "Cy", "Ann" }, Listed(lep, "name"));
			// Without sort or filters, the list returns to key order.
			Key(lep, Keys.D0);		// remove filters and sorting
			Assert.Equal(new object[] { "Ann", "Bob", "Cy" }, Listed(lep, "name"));
			Key(lep, Keys.Right);
			Key(lep, Keys.F);		// choose values of city
			ListView values = Field<ListView>(lep.Controls.OfType<ListFilterBar>().Single(), "eList");
			// The filter bar lists the column's values; selecting the second, Rome, leaves Bob.
			// Wait gives the bar time to apply the choice before the list is read.
			values.Items[1].Selected = true;
			Wait(700);
			Assert.Equal(new object[] { "Bob" }, Listed(lep, "name"));
		}

		[Fact]
		public void MassageColumnResizeCellAndZoomEdit()
		{
			ListEditPanel lep = Field<ListEditPanel>(Browse("SHOP.cust"), "mainEditPanel");
			ListController lc = lep.Controller;
			Type(lep, "  Ann ");
			Answer(Ok);
			// Trim acts on the name column of the selected cell; its message reports 1 row
			// changed, the only name with spaces.
			Menu(lep, "trimSpacesToolStripMenuItem");
			Assert.Equal(new object[] { "Ann", "Bob", "Cy" }, Shown(lc, "SHOP.cust.name"));

			Key(lep, Keys.Right);		// city
			Answer(f => { FindIn<TextBox>(f, "eText").Text = "3"; FindIn<Button>(f, "eOK").PerformClick(); }, Ok);
			// Truncating city to 3 characters turns Oslo into Osl and Rome into Rom, changing all
			// 3 rows.
			Menu(lep, "truncateToolStripMenuItem");
			Answer(f => {
				FindIn<Control>(f, "eFindWhat").Text = "o";
				FindIn<Control>(f, "eReplace").Text = "0";
				FindIn<Button>(f, "eOK").PerformClick();
			}, Ok);
			Key(lep, Keys.Right);		// a new layout selects the first cell
			// Replacing o with 0 also replaces the capital O: Osl becomes 0sl and Rom becomes R0m.
			Menu(lep, "findReplaceToolStripMenuItem");
			Assert.Equal(new object[] { "0sl", "R0m", "0sl" }, Shown(lc, "SHOP.cust.city"));
			Answer(f => {
				FindIn<Control>(f, "eFindWhat").Text = "0";
				FindIn<Control>(f, "eReplace").Text = "#SHOP.cust.amount / 10";
				// With Formula checked, the replacement is evaluated per row: amount / 10 gives 1,
				// 2 and 3, so 0sl becomes 1sl and R0m becomes R2m.
				FindIn<CheckBox>(f, "eFormula").Checked = true;
				FindIn<Button>(f, "eOK").PerformClick();
			}, Ok);
			Key(lep, Keys.Right);		// a new layout selects the first cell
			Menu(lep, "findReplaceToolStripMenuItem");
			Assert.Equal(new object[] { "1sl", "R2m", "3sl" }, Shown(lc, "SHOP.cust.city"));

			Answer(f => { FindIn<Control>(f, "eText").Text = "Ann\r\nof Oslo"; FindIn<Button>(f, "eOK").PerformClick(); });
			// Z opens a text dialog on the name, and the two-line text replaces it.
			Key(lep, Keys.Z);		// zoom-edit the name
			Key(lep, Keys.Escape);
			Assert.Equal("Ann\r\nof Oslo", Shown(lc, "SHOP.cust.name")[0]);

			CellBase name = lc.SelectedCell.CellDef;
			int width = name.Width, lines = name.MinLines;
			Answer(f => {
				// ProcessCmdKey is invoked directly with an empty message; one Right and one Down
				// widen the cell by 20 and add a line.
				MethodInfo cmdKey = typeof(ResizeCellForm).GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic);
				Message msg = new Message();
				cmdKey.Invoke(f, new object[] { msg, Keys.Right });
				cmdKey.Invoke(f, new object[] { msg, Keys.Down });
				FindIn<Button>(f, "eOK").PerformClick();
			});
			// Ctrl+Right on the results list opens the resize dialog answered above.
			Key(lep, Keys.Right | Keys.Control);
			Done();
			Assert.Equal(new object[] { width + 20, lines + 1 }, new object[] { name.Width, name.MinLines });
			// One message per operation: the trim changed one row, and the truncate and both
			// replaces changed all three.
			Assert.Equal(new[] { "1 row(s) changed.", "3 row(s) changed.", "3 row(s) changed.", "3 row(s) changed." }, messages);
		}

		[Fact]
		public void ReferenceIsPickedThroughTheSearchForm()
		{
			AxProposedCompoundType pt = new AxProposedCompoundType();
			pt.Name = "visit";
			// The property who refers to type cust; the visit record starts with key 0, that is,
			// no customer.
			pt.Properties.Add(new AxProperty("who", "cust", null, "who", "", true, false, 0, 0, false, 0, 0, false));
			pond.AddType(pt);
			Add("visit", "who", 0);
			ListEditPanel lep = Field<ListEditPanel>(Browse("SHOP.visit"), "mainEditPanel");
			Key(lep, Keys.Return);
			Control combo = ((DataCellController)lep.Controller.SelectedCell).Painter.Control;
			Answer(f => {
				FindIn<Control>(f, "eTerm").Text = "B";
				FindIn<DevExpress.XtraEditors.SimpleButton>(f, "eSearch").PerformClick();
				DevExpress.XtraEditors.ComboBoxEdit term = FindIn<DevExpress.XtraEditors.ComboBoxEdit>(f, "eTerm");
				Assert.Equal(1, term.Properties.Items.Count);
				Assert.Equal("Bob", term.Properties.Items[0].ToString());
				term.SelectedIndex = 0;
				FindIn<DevExpress.XtraEditors.SimpleButton>(f, "eOK").PerformClick();
			});
			// Return on the reference combo opens the search form answered above, where searching
			// for B finds only Bob.
			typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(combo, new object[] { new KeyEventArgs(Keys.Return) });
			Done();
			Key(lep, Keys.Escape);
			Key(lep, Keys.M);
			// In key order Bob's key is the second, and the committed visit now holds it.
			Assert.Equal(new object[] { Stored("cust", "key")[1] }, Stored("visit", "who"));
		}

		[Fact]
		public void HyperlinksOpenTheLinkedListBesideOrInItsOwnWindow()
		{
			AddType("ord", "custname:string", "total:int32");
			Add("ord", "custname", "Ann", "total", 5);
			Add("ord", "custname", "Ann", "total", 7);
			Add("ord", "custname", "Cy", "total", 9);
			FishnetNut ordersOf = new FishnetNut();
			ordersOf.Name = "OrdersOf";
			FishnetBuilder fb = new FishnetBuilder("SHOP.ord");
			// OrdersOf filters orders by parameter who, and the saved list Orders shows their
			// totals through it; the group is recreated so that the hyperlink's target is found.
			fb.FilterEquals(0, "SHOP.ord.custname", null, "who");
			fb.Fishnet.Params.Add(new AxParameter("who", "Customer", false, false, AxPrimitive.STRING, null, null), false, true);
			ordersOf.Content = fb.Fishnet;
			ordersOf.Save(pond);
			NutDataSource source = new NutDataSource(NutDataSourceKind.Fishnet, "SHOP.ord", new NutBase.UsedNut("SHOP.OrdersOf"));
			ListNut orders = new ListBuilder(source, true, true, NutDataSourceKind.Fishnet).Result;
			orders.DataSource.TableName = "SHOP.ord";
			orders.Repeater.Cells.Add(new CellData { Col = "SHOP.ord.total", GridX = 2, GridY = 2 });
			orders.Name = "Orders";
			orders.Save(pond);
			group = new NutGroup(pond);

			ListForm form = Browse("SHOP.cust");
			ListNut customers = Field<ListNut>(form, "listNut");
			Hyperlink hy = new Hyperlink();
			hy.Target = new NutBase.UsedNut("SHOP.Orders");
			// The argument who takes the row's name, so following the link from Ann's row lists
			// her orders.
			hy.Args = new System.Collections.Specialized.NameValueCollection { { "who", "#SHOP.cust.name" } };
			hy.LinkMode = CellLinkMode.Crowd;
			customers.Repeater.Cells.OfType<CellData>().First().Hyperlink = hy;
			ListEditPanel lep = Field<ListEditPanel>(form, "mainEditPanel");
			// G follows the selected cell's hyperlink; in Crowd mode the linked list opens as
			// another panel in the same window's series.
			Key(lep, Keys.G);
			ListEditPanel crowd = Field<PanelSeries>(form, "eResultSeries").Panels.OfType<ListEditPanel>().Last();
			Assert.NotSame(lep, crowd);
			Assert.Equal(new object[] { 5, 7 }, crowd.Controller.DataTable.Select(null, "SHOP.ord.total").Select(r => r["SHOP.ord.total"]));

			hy.LinkMode = CellLinkMode.Link;
			// In Link mode the list opens in its own window through OpenNutWindow; from the last
			// row, Cy, it lists the single total 9.
			Key(lep, Keys.End);
			Key(lep, Keys.G);
			ListForm own = (ListForm)opened.Single();
			Assert.Equal(new object[] { 9 }, Field<ListEditPanel>(own, "mainEditPanel").Controller.DataTable.Select().Select(r => r["SHOP.ord.total"]));
		}

		[Fact]
		public void ExportAndCopySelectedRows()
		{
			ListEditPanel lep = Field<ListEditPanel>(Browse("SHOP.cust"), "mainEditPanel");
			// Shift+Down extends the selection from the first row to the second.
			Key(lep, Keys.Down | Keys.Shift);
			Assert.Equal(2, lep.Controller.SelectedRowCount);
			string file = Path.Combine(dir, "two.xml");
			Answer(f => SaveAs(f, file));
			// E exports the selected rows to XML through a save dialog, one Record element per
			// row.
			Key(lep, Keys.E);
			Done();
			System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
			xml.Load(file);
			Assert.Equal(new[] { "Ann", "Bob" }, xml.SelectNodes("/axisbase1/Record[@RecordType='SHOP.cust']/name").Cast<System.Xml.XmlNode>().Select(n => n.InnerText));

			// C puts the selected rows on the clipboard as text and as HTML.
			Key(lep, Keys.C);
			IDataObject data = Clipboard.GetDataObject();
			string[] csv = ((string)data.GetData(DataFormats.UnicodeText)).Split(new[] { "\r\n" }, StringSplitOptions.None);
			// Each CSV line is cut at its second comma, keeping that comma and what follows, so
			// the two leading fields are ignored: "x,y,name,city,amount" gives
			// ",name,city,amount". The empty last line has no comma, IndexOf returns -1, and Max
			// keeps the whole empty string.
			Assert.Equal(new[] { ",name,city,amount", ",Ann,Oslo,10", ",Bob,Rome,20", "" }, csv.Select(l => l.Substring(Math.Max(0, l.IndexOf(",", l.IndexOf(",") + 1)))).ToArray());
			// The HTML format arrives as a stream and is read whole; a header cell and Bob's row
			// confirm the table.
			string html = new StreamReader((Stream)data.GetData(DataFormats.Html)).ReadToEnd();
			Assert.Contains("<table border=1><tr><th>key</th>", html);
			Assert.Contains("<td>Bob</td><td>Rome</td><td>20</td></tr>", html);
		}
	}
}
