/*
 * Opens single forms and controls of the forms library directly: the message and selection
 * dialogs, the drag-and-drop list view, start-step and filter popups bound to in-memory fishnet
 * definitions, and the list panel's keyboard scrolling. WhenShown polls with a timer until a
 * dialog is visible, acts on it, and stores any exception so that Rethrow raises it after
 * ShowDialog returns. Each instance gets its own temporary directory for a local database file,
 * and Dispose disposes every open form before deleting that directory.
 */
using System;
using System.Collections.Generic;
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
	/// <summary>Forms and controls of Alrivio.Forms, shown on the X display of the test run. Test
	/// classes that open windows share the WinForms collection, so they do not run at once.</summary>
	[Collection("WinForms")]
	public class FormsTests : IDisposable
	{
		string dir;
		/// <summary>
		/// Set only inside a timer callback, so a test must call Rethrow after the modal call
		/// returns or the failure goes unnoticed.
		/// </summary>
		Exception failure;

		public FormsTests()
		{
			dir = Path.Combine(Path.GetTempPath(), "alrivio_forms_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Dispose();
			Directory.Delete(dir, true);
		}

		/// <summary>Once a visible T is open (e.g. inside a modal ShowDialog), act on it. A failure
		/// closes it and is kept for Rethrow.</summary>
		void WhenShown<T>(Action<T> act) where T : Form
		{
			// The timer is stopped and disposed before act runs, so act is applied once, to the
			// first visible T. On an exception the form is closed so that ShowDialog returns.
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += (s, e) => {
				T f = Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible);
				if (f == null) return;
				timer.Stop();
				timer.Dispose();
				try { act(f); }
				catch (Exception ex) { failure = ex; f.Close(); }
			};
			timer.Start();
		}

		void Rethrow()
		{
			if (failure != null) throw new Exception("in the dialog: " + failure.Message, failure);
		}

		static T Find<T>(Control parent, string name) where T : Control
		{
			// Controls.Find searches all descendants by name, and Single throws unless exactly one
			// matches, so a missing control fails here instead of returning null.
			return (T)parent.Controls.Find(name, true).Single();
		}

		/// <summary>
		/// A lazy depth-first pre-order of every descendant control.
		/// </summary>
		static IEnumerable<Control> All(Control parent)
		{
			foreach (Control c in parent.Controls)
			{
				yield return c;
				foreach (Control inner in All(c)) yield return inner;
			}
		}

		/// <summary>
		/// DoEvents lets the form lay out the control and create its handles before the test reads
		/// bounds or sizes.
		/// </summary>
		static Form Host(Control c, int width, int height)
		{
			Form f = new Form();
			f.ClientSize = new Size(width, height);
			c.Dock = DockStyle.Fill;
			f.Controls.Add(c);
			f.Show();
			Application.DoEvents();
			return f;
		}

		[Fact]
		public void MessageFormShowsDetailsAndWrapsWithinItsWidth()
		{
			// The text repeats a sentence 20 times. lines is the label height divided by the font
			// height, so four or more means the text wrapped. Pressing Details must make the form
			// taller, and the exception text must begin with "disk full".
			string text = string.Join(" ", Enumerable.Repeat("The record could not be saved.", 20));
			int width = 0, maxWidth = 0, height = 0, heightWithDetails = 0, lines = 0;
			string shown = null, details = null;
			WhenShown<MessageForm>(f => {
				width = f.Width; maxWidth = f.MaximumSize.Width; height = f.Height;
				Control message = Find<Control>(f, "eMessage");
				shown = message.Text;
				lines = message.Height / message.Font.Height;
				Find<Button>(f, "bDetails").PerformClick();
				heightWithDetails = f.Height;
				details = Find<Control>(f, "eException").Text;
				Find<Button>(f, "button0").PerformClick();
			});
			int chosen = MessageForm.Show(text, MessageForm.AOK, 0, 0, null, new IOException("disk full"));
			Rethrow();
			Assert.Equal(0, chosen);
			Assert.Equal(text, shown);
			Assert.True(width <= maxWidth && width > maxWidth - 100, "as wide as the text allows");
			Assert.True(lines >= 4, "the text wraps onto several lines");
			Assert.True(heightWithDetails > height);
			Assert.StartsWith("disk full", details);
		}

		[Fact]
		public void SelectFormReturnsTheChoiceOrNullOnCancel()
		{
			List<string> choices = new List<string> { "SHOP.cust", "SHOP.ord", "SHOP.item" };
			// Registered before ShowDialog, because that call blocks; index 1 selects "SHOP.ord",
			// and Cancel makes ShowDialog return null.
			WhenShown<SelectForm>(f => {
				Find<ListBox>(f, "eChoices").SelectedIndex = 1;
				Find<Button>(f, "eOK").PerformClick();
			});
			using (SelectForm sf = new SelectForm())
				Assert.Equal("SHOP.ord", sf.ShowDialog(null, "Select Record Type", "Types in file", choices));
			Rethrow();
			WhenShown<SelectForm>(f => Find<Button>(f, "eCancel").PerformClick());
			using (SelectForm sf = new SelectForm())
				Assert.Null(sf.ShowDialog(null, "Select Record Type", "Types in file", choices));
			Rethrow();
		}

		/// <summary>
		/// Exposes the protected OnDragDrop so that a drop can be raised without a real drag.
		/// </summary>
		class DropListView : DragAndDropListView
		{
			public void Drop(DragEventArgs e) { OnDragDrop(e); }
		}

		[Fact]
		public void DragAndDropListViewReordersBeforeDragDrop()
		{
			// D (index 3) is dropped on the top half of B (index 1) and lands before B. The
			// handler records "ADBC" when DragDrop is raised, so the move has already happened by
			// then. The point is converted to screen coordinates, as DragEventArgs expects.
			DropListView lv = new DropListView();
			lv.AllowDrop = true;
			lv.AllowReorder = true;
			lv.View = View.Details;
			lv.Columns.Add("Steps", 200);
			foreach (string s in new[] { "A", "B", "C", "D" }) lv.Items.Add(s);
			using (Form f = Host(lv, 300, 200))
			{
				string seen = null;
				lv.DragDrop += (s, e) => seen = string.Concat(lv.Items.Cast<ListViewItem>().Select(i => i.Text));
				lv.Items[3].Selected = true;
				Rectangle b = lv.Items[1].Bounds;
				Point onTopHalfOfB = lv.PointToScreen(new Point(b.Left + 5, b.Top + 1));
				DataObject data = new DataObject(typeof(DragAndDropListView).FullName, lv);
				lv.Drop(new DragEventArgs(data, 0, onTopHalfOfB.X, onTopHalfOfB.Y, DragDropEffects.Move, DragDropEffects.Move));
				Assert.Equal("ADBC", seen);
			}
		}

		AxLocalPond newPond()
		{
			// A local file holding one type, cust, with a name field.
			AxLocalPond pond = new AxLocalPond(Path.Combine(dir, "shop.alrivio"), false);
			AxProposedCompoundType pt = new AxProposedCompoundType();
			pt.Name = "cust";
			pt.Properties.Add(new AxProperty("name", "string", "name", "", 0, 50, false));
			pond.AddType(pt);
			return pond;
		}

		/// <summary>Opens the start step's popup of a table panel holding td.</summary>
		static T OpenStartStep<T>(TableDefPanel panel, AxPond pond, AxFishnet fn, AxTableDef td) where T : Form
		{
			// Init and InitChoices bind the panel to the table, with no parameter names;
			// DoStartStep opens the popup, DoEvents shows it, and Single requires exactly one
			// open.
			NutGroup group = new NutGroup(pond);
			panel.Init(pond, fn, td, group, new AxParameterShed());
			panel.InitChoices(pond, group.GetAllFishnetNames(), new string[0]);
			panel.DoStartStep();
			Application.DoEvents();
			return Application.OpenForms.OfType<T>().Single();
		}

		[Fact]
		public void TypedTablePopupWritesWhatIsTypedIntoTheTable()
		{
			// An empty axis type is shown as "SHOP.", and typed values go straight into td, the
			// step text included.
			AxLocalPond pond = newPond();
			AxFishnet fn = new AxFishnet();
			AxTypedTableDef td = new AxTypedTableDef(fn, "");
			fn.AllTables.Add(td);
			TableDefPanel panel = new TableDefPanel();
			using (Form f = Host(panel, 500, 300))
			{
				TableDef_TypedTablePopup popup = OpenStartStep<TableDef_TypedTablePopup>(panel, pond, fn, td);
				Assert.Equal("SHOP.", Find<Control>(popup, "eAxisType").Text);
				Find<DevExpress.XtraEditors.SpinEdit>(popup, "eMaxRows").Value = 50;
				Find<Control>(popup, "eAxisType").Text = "SHOP.cust";
				Assert.Equal("SHOP.cust", td.AxisType);
				Assert.Equal(50, td.MaxBaseRows);
				Assert.Equal("1. Start with type SHOP.cust", Find<TableStepPanel>(panel, "eStartStep").StepText);
				popup.Close();
			}
			pond.Close();
		}

		[Fact]
		public void SequencePopupTypeChangeIsWrittenOnce()
		{
			AxLocalPond pond = newPond();
			AxFishnet fn = new AxFishnet();
			AxSequenceTableDef td = new AxSequenceTableDef(fn);
			td.Name = "days";
			td.Primitive = AxPrimitive.INT32;
			fn.AllTables.Add(td);
			TableDefPanel panel = new TableDefPanel();
			using (Form f = Host(panel, 500, 300))
			{
				TableDef_SequencePopup popup = OpenStartStep<TableDef_SequencePopup>(panel, pond, fn, td);
				// The counter is attached after the popup opens, so opening does not count; index
				// 1 sets DATE and raises Changed once.
				int changes = 0;
				panel.Changed += (s, e) => changes++;
				Find<DevExpress.XtraEditors.ComboBoxEdit>(popup, "ePrimitive").SelectedIndex = 1;
				Assert.Equal(1, changes);
				Assert.Equal(AxPrimitive.DATE, td.Primitive);
				popup.Close();
			}
			pond.Close();
		}

		[Fact]
		public void FastFilterPopupTakesAConstantOrAParameter()
		{
			AxLocalPond pond = newPond();
			AxFishnet fn = new AxFishnet();
			// The step starts as an equality on "Ann". Its private link handler is invoked with
			// null arguments to open the popup. Choosing "who" writes Parameter, and clearing it
			// with a new constant writes Value.
			AxTypedTableDef td = new AxTypedTableDef(fn, "SHOP.cust");
			AxFastFilterTableStep step = AxFastFilterTableStep.EqualityInstance(td, "SHOP.cust.name", "Ann");
			td.Steps.Add(step);
			fn.AllTables.Add(td);
			TableDefPanel panel = new TableDefPanel();
			using (Form f = Host(panel, 500, 300))
			{
				NutGroup group = new NutGroup(pond);
				panel.Init(pond, fn, td, group, new AxParameterShed());
				panel.InitChoices(pond, group.GetAllFishnetNames(), new string[] { "who" });
				TableStepPanel stepPanel = All(panel).OfType<TableStepPanel>().Single(p => p.Name != "eStartStep");
				typeof(TableStepPanel).GetMethod("eText_LinkClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(stepPanel, new object[] { null, null });
				Application.DoEvents();
				TableDef_FastFilterPopup popup = Application.OpenForms.OfType<TableDef_FastFilterPopup>().Single();
				VariantOrParamEntry from = Find<VariantOrParamEntry>(popup, "eFrom");
				Assert.Equal("Ann", from.ConstantValue);
				Assert.Null(from.SelectedParam);

				from.SelectedParam = "who";
				Assert.Equal("who", step.Parameter);
				from.SelectedParam = null;
				from.ConstantValue = "Bob";
				Assert.Null(step.Parameter);
				Assert.Equal("Bob", step.Value);
				Assert.Equal("2. " + step.GetDescription(), stepPanel.StepText);
				popup.Close();
			}
			pond.Close();
		}

		[Fact]
		public void ListScrollsToTheRowSelectedByKeys()
		{
			AxDataSet ds = new AxDataSet();
			AxDataTable t = new AxDataTable("t");
			ds.Tables.Add(t);
			t.Columns.Add("name", typeof(string));
			// 200 rows, so the list is taller than its visible area.
			for (int i = 0; i < 200; i++) t.Rows.Add(new object[] { "row " + i });
			t.AcceptChanges();
			ListNut nut = new ListBuilder(t).Result;
			ListEditPanel lep = new ListEditPanel();
			using (Form f = Host(lep, 400, 300))
			{
				ListController lc = new ListController(nut, null, new MemoryDataManager(new AxParameterShed(), ds, null),
					"t", lep.Font, false, lep.NestedScrollbarProvider);
				lc.InitTopData();
				lep.Init(null, lc);
				Application.DoEvents();
				ListViewPanel lv = Find<ListViewPanel>(lep, "eListView");
				Assert.True(lc.IsHeightReadable, "the first paint lays the list out");
				Assert.True(lc.Height > lv.GetVisibleRect(false).Height);

				MethodInfo onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
				// End selects row 199 and scrolls, making ListRect.Y negative with the selected
				// cell inside the visible rectangle; Home returns to row 0 and Y 0.
				onKeyDown.Invoke(lv, new object[] { new KeyEventArgs(Keys.End) });
				Assert.Equal("row 199", lc.SelectedRow["name"]);
				Assert.True(lv.ListRect.Y < 0, "scrolled down");
				Assert.True(lv.GetVisibleRect(false).Contains(lc.GetSelectedCellRect(lv.ListRect, true, true)));

				onKeyDown.Invoke(lv, new object[] { new KeyEventArgs(Keys.Home) });
				Assert.Equal("row 0", lc.SelectedRow["name"]);
				Assert.Equal(0, lv.ListRect.Y);
			}
		}
	}
}
