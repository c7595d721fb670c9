/*
 * Opens slates, lists, code nuts and user-defined blocks in a local SHOP pond holding three items,
 * nut, bolt and gear, with quantities 2, 5 and 9. The test class acts as the client's window
 * manager. OpenNutWindow creates each window and appends it to opened, and each window receives
 * this class as its manager, so windows opened by a hyperlink land there too. The tests therefore
 * read the first window at opened[0] and a link's target at opened[1]. Code nuts use LIB, whose
 * compilation must first be accepted through CodeController's trust question, which TestCode
 * answers with a timer. Nuts are saved through Saved so the shared group hears of each change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Alrivio.Data;
using Alrivio.Forms;
using Alrivio.Util;
using Xunit;

namespace Alrivio.Tests
{
	/// <summary>
	/// Slates (window nuts), code nuts and user-defined blocks, opened as the client opens nut
	/// windows. The forms need a display (DISPLAY, e.g. Xvfb).
	/// </summary>
	public class SlateCodeTests : IDisposable, INutWindowManager
	{
		/// <summary>
		/// A code nut's source with one class for each hook the program offers to user code.
		/// </summary>
		private const string LIB = @"using System; using System.Collections; using System.Data; using System.Drawing; using System.Windows.Forms;
using Alrivio.Util; using Alrivio.Data; using Alrivio.Forms;
namespace Shop {
	public class Feed {
		public static AxDataSet Squares(string outsourceName) {
			AxDataSet ds = new AxDataSet(); AxDataTable t = new AxDataTable(outsourceName); t.Columns.Add(""n"", typeof(int));
			for (int i = 1; i <= 3; i++) t.Rows.Add(i * i);
			ds.Tables.Add(t); return ds;
		}
		public static object Restock(AxPond pond, AxParameterShed shed, AxDataSet data) {
			foreach (DataRow r in data.Tables[0].Rows) {
				Hashtable fish = new Hashtable(); fish[""name""] = ""more "" + r[""SHOP.item.name""]; fish[""qty""] = 10;
				pond.SaveFishMulti(pond.GetLocalAxisType(""item""), new Hashtable[] { fish });
			}
			return null;
		}
	}
	public class Stars : TextCellPainter {
		public Stars(CellData c, DataCellController cc, DataColumn col, bool readOnly, Font font) : base(c, cc, col, readOnly, font) { }
	}
	public class Gauge : CellController {
		public Gauge(BandController bc, CellBase def, bool isForPrint, bool bandEditMode) : base(bc, def, isForPrint) { }
		public override void ShowControl(Control parent, IListEditPanelOwner callbackObj, Rectangle cellRect) {
			Label l = new Label(); l.Name = ""gauge""; l.Bounds = cellRect; parent.Controls.Add(l);
		}
		protected override void paintContents(Graphics g, Rectangle cellRect, Rectangle dataRect, Rectangle visibleRect, DataRow row) { }
	}
	public class Hello : NutFormBase {
		public override void Execute(NutEditingContext c, NutGroup g, NutBase n, Form mdi, INutWindowManager m, IHelpProvider h, AxArgumentSet a, Hyperlink hy) {
			base.Execute(c, g, n, mdi, m, h, a, hy); Text = ""Hello from "" + n.Name;
		}
	}
}";

		private readonly string dir;
		private readonly AxLocalPond pond;
		private readonly NutGroup group;
		private readonly Form mdi;
		/// <summary>
		/// Windows in the order they opened; the tests index into it, and xUnit builds a new
		/// instance per test, so it starts empty.
		/// </summary>
		private readonly List<NutFormBase> opened = new List<NutFormBase>();

		public SlateCodeTests()
		{
			dir = Path.Combine(Path.GetTempPath(), "slatecode" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			pond = new AxLocalPond(Path.Combine(dir, "SHOP.alrivio"), false);
			AxProposedCompoundType pt = new AxProposedCompoundType();
			pt.Name = "item";
			pt.Properties.Add(new AxProperty("name", "string", "name", "", 0, 50, false));
			pt.Properties.Add(new AxProperty("qty", "int32", "qty", "", 0, 50, false));
			pond.AddType(pt);
			// Saved one at a time in this order, which the tests rely on for row order.
			foreach (object[] it in new object[][] { new object[] { "nut", 2 }, new object[] { "bolt", 5 }, new object[] { "gear", 9 } })
			{
				Hashtable fish = new Hashtable();
				fish["name"] = it[0];
				fish["qty"] = it[1];
				pond.SaveFishMulti(pond.GetLocalAxisType("item"), new Hashtable[] { fish });
			}
			// One group shared by every window opened here, so links resolve nuts against it.
			group = new NutGroup(pond);
			mdi = new Form();
			mdi.IsMdiContainer = true;
			mdi.Show();
		}

		public void Dispose()
		{
			mdi.Dispose();
			pond.Close();
			try { Directory.Delete(dir, true); } catch { }
		}

		/// <summary>
		/// Opens nut windows as the client's main window does.
		/// </summary>
		public void OpenNutWindow(NutBase nut, Form dependentMaster, NutEditingContext editingContext, AxArgumentSet seedParams, Hyperlink hy)
		{
			// CreateNutForm may give null; then nothing is opened or recorded.
			NutFormBase f = FormsUtils.CreateNutForm(nut, editingContext, group);
			if (f == null) return;
			// Passing this as the manager sends windows opened by links in this one back through
			// here.
			f.Execute(editingContext, group, nut, mdi, this, null, seedParams, hy);
			opened.Add(f);
		}

		private static T Find<T>(Control parent, string name = null) where T : Control
		{
			foreach (Control c in parent.Controls)
			{
				// Depth-first, returning the first match; a null name matches any control of type
				// T.
				if (c is T && (name == null || c.Name == name)) return (T)c;
				T inner = Find<T>(c, name);
				if (inner != null) return inner;
			}
			return null;
		}

		/// <summary>
		/// Raises an event of a control as the user's keyboard or mouse would.
		/// </summary>
		private static void Raise(Control c, string method, EventArgs e)
		{
			// The On... methods are protected, so reflection reaches them; an unknown name gives a
			// null method and then a NullReferenceException.
			c.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(c, new object[] { e });
		}

		private static void Mouse(Control c, string method, int x, int y)
		{
			// A single left click with no wheel movement.
			Raise(c, method, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
		}

		private T Saved<T>(T nut, string name) where T : NutBase
		{
			nut.Name = name;
			nut.Save(pond);
			// Tells the shared group about the saved nut before anything looks it up.
			group.NotifyChangedNut(nut, pond.AxisID);
			return nut;
		}

		private static List<object> Column(DataTable t, string col)
		{
			List<object> l = new List<object>();
			foreach (DataRow r in t.Rows) l.Add(r[col]);
			return l;
		}

		/// <summary>
		/// The list "Items" shows the items with more than "min" of them.
		/// </summary>
		private void ItemsAboveMin()
		{
			FishnetBuilder b = new FishnetBuilder("SHOP.item");
			// Keeps items whose qty is greater than the parameter "min"; with min 4, only bolt (5)
			// and gear (9).
			b.FilterGreaterThan(0, "SHOP.item.qty", false, null, "min");
			b.Fishnet.Params.Add(new AxParameter("min", "Minimum", false, false, AxPrimitive.INT32, null, null), false, true);
			Saved(new FishnetNut { Content = b.Fishnet }, "Big");
			ListNut list = new ListNut();
			list.Repeater = new Band();
			list.Repeater.Cells.Add(new CellData { Col = "SHOP.item.name" });
			// The list draws from the fishnet Big, so min must come from whoever opens Items.
			list.DataSource = new NutDataSource(NutDataSourceKind.Fishnet, "SHOP.item", new NutBase.UsedNut("SHOP.Big"));
			Saved(list, "Items");
		}

		private static Hyperlink LinkTo(string target, string arg, string expr)
		{
			Hyperlink hy = new Hyperlink { Target = new NutBase.UsedNut(target), LinkMode = CellLinkMode.Link };
			// Maps the target's parameter name to an expression; the tests use @ for a slate
			// parameter and # for a column of the clicked row.
			if (arg != null) hy.Args = new NameValueCollection { { arg, expr } };
			return hy;
		}

		/// <summary>
		/// A slate with a nested list of all items; nameLink, if any, is the link of its name cell.
		/// </summary>
		private SlateViewForm SlateWithItems(Hyperlink nameLink)
		{
			ListNut nested = new ListNut();
			nested.Repeater = new Band();
			nested.Repeater.Cells.Add(new CellData { Col = "SHOP.item.name", Width = 100, Hyperlink = nameLink });
			nested.Repeater.Cells.Add(new CellData { Col = "SHOP.item.qty", GridX = 1, Width = 60 });
			nested.DataSource = new NutDataSource(NutDataSourceKind.AllOfOneType, "SHOP.item", (NutBase.UsedNut)null);
			SlateNut slate = new SlateNut();
			CellNest nest = new CellNest { GridX = 2, GridY = 2, Width = 300, MinLines = 6 };
			nest.Hyperlink = new Hyperlink { Target = new NutBase.UsedNut(nested) };
			slate.Band.Cells.Add(nest);
			slate.Band.Cells.Add(new CellNest { GridX = 2, GridY = 3, Width = 100 });	// not linked yet: shows nothing
			OpenNutWindow(Saved(slate, "Home"), null, NutEditingContext.ResultsOnly, null, null);
			// The slate is taken as the first window opened, which holds only when no other window
			// is open yet.
			return (SlateViewForm)opened[0];
		}

		/// <summary>
		/// A code nut saved in the pond; the user answers the trust question once, when he tests
		/// that it compiles, and CodeController keeps the answer for the nut.
		/// </summary>
		private CodeNut TrustedCode()
		{
			CodeNut code = Saved(new CodeNut { SourceCode = LIB }, "Lib");
			// button0 accepts the trust question.
			TestCode(code, "button0");
			return code;
		}

		/// <summary>
		/// Tests the code as CodeForm's Test button does, answering the trust question with the
		/// given button (button0 OK, button1 Cancel); returns whether it was checked.
		/// </summary>
		private bool TestCode(CodeNut code, string answer)
		{
			using (Timer t = new Timer())
			{
				t.Interval = 100;
				t.Tick += delegate {
					// On each tick, finds a visible MessageForm and clicks the named button, then
					// stops for that tick.
					foreach (Form f in Application.OpenForms)
						if (f is MessageForm && f.Visible)
						{
							((IButtonControl)f.Controls.Find(answer, true)[0]).PerformClick();
							return;
						}
				};
				t.Start();
				// The timer ticks while Test waits on the trust question.
				return new CodeController(code, pond).Test();
			}
		}

		[Fact]
		public void CodeWithAWarningCompilesAndRunsAndADeclinedTestChecksNothing()
		{
			// The unused local gives a compiler warning, which must not stop compiling.
			CodeNut code = Saved(new CodeNut { SourceCode = "namespace Warn { public class A { public static int F() { int unused = 5; return 1; } } }" }, "Warn");
			// Declining the trust question compiles nothing, so Test reports false.
			Assert.False(TestCode(code, "button1"));
			Assert.True(TestCode(code, "button0"));
			object ret;
			// Runs after the accepted test without asking again and passes back F's return value.
			Assert.True(new CodeController(code, pond).RunStatic("Warn.A.F", null, out ret));
			Assert.Equal(1, ret);
		}

		[Fact]
		public void SlateHyperlinkPassesItsArgumentsToTheTargetList()
		{
			ItemsAboveMin();
			SlateNut slate = new SlateNut();
			slate.Parameters = new AxParameterShed();
			slate.Parameters.Add(new AxParameter("p", "Half", false, false, AxPrimitive.INT32, null, null), false, true);
			// With p at 2 the link passes min = 2 * 2 = 4, so Items shows bolt and gear.
			CellStaticText link = new CellStaticText { Text = "Show", GridX = 1, Width = 60, Hyperlink = LinkTo("SHOP.Items", "min", "@p * 2") };
			slate.Band.Cells.AddRange(new CellBase[] { new CellParam { ParamName = "p", Width = 60 }, link });
			Saved(slate, "Home");

			OpenNutWindow(group.GetNut("SHOP", "Home", typeof(SlateNut)), null, NutEditingContext.ResultsOnly, null, null);
			SlateViewForm view = (SlateViewForm)opened[0];
			DevExpress.XtraEditors.TextEdit p = Find<DevExpress.XtraEditors.TextEdit>(view);
			p.Text = "2";
			// Leaving the box commits the typed value to p.
			Raise(p, "OnLeave", EventArgs.Empty);
			// The pointer moves onto the link cell before pressing, as a real mouse would.
			Mouse(view, "OnMouseMove", 70, 30);
			Mouse(view, "OnMouseDown", 70, 30);

			// The link opened Items as the second window.
			ListForm target = (ListForm)opened[1];
			Assert.Equal(new object[] { "bolt", "gear" }, Column(Find<ListEditPanel>(target).Controller.DataTable, "SHOP.item.name"));
		}

		[Fact]
		public void LinkInARowOfASlatesNestedListPassesTheRowsValues()
		{
			ItemsAboveMin();
			SlateViewForm view = SlateWithItems(LinkTo("SHOP.Items", "min", "#SHOP.item.qty"));

			// Rows are laid out when the window paints, so a click before this would hit nothing.
			Application.DoEvents();	// the window paints before the user clicks
			// The first row is nut with qty 2, so min is 2 and Items keeps bolt (5) and gear (9).
			Mouse(Find<ListViewPanel>(view), "OnMouseDown", 20, 5);	// on "nut", 2 of them

			ListForm target = (ListForm)opened[1];
			Assert.Equal(new object[] { "bolt", "gear" }, Column(Find<ListEditPanel>(target).Controller.DataTable, "SHOP.item.name"));
		}

		[Fact]
		public void SlateCommitsTheEditsInItsNestedList()
		{
			SlateViewForm view = SlateWithItems(null);
			ListEditPanel panel = Find<ListEditPanel>(view);
			// The edit lands only in the panel's table until it is committed.
			panel.Controller.DataTable.Rows[0]["SHOP.item.qty"] = 20;

			// The commit handler is called directly, as if the panel's commit button were clicked.
			view.anyEditPanel_CommitClicked(panel, EventArgs.Empty);

			// Read back from the pond, so 20 appears only if the commit saved it.
			Assert.Equal(new object[] { 20, 5, 9 }, Column(pond.CatchFish("item", 10, null).Tables[0], "SHOP.item.qty"));
		}

		[Fact]
		public void CodeOutsourceMethodReturnsTheRowsItBuilds()
		{
			TrustedCode();
			// Squares in LIB returns a table named after the outsource, with n = 1, 4 and 9.
			OutsourceNut source = new OutsourceNut { Kind = OutsourceKind.Code, CodeNut = new NutBase.UsedNut("SHOP.Lib"), CodeMethod = "Shop.Feed.Squares" };
			Saved(source, "Squares");
			ListNut list = new ListNut();
			list.Repeater = new Band();
			list.Repeater.Cells.Add(new CellData { Col = "n" });
			list.DataSource = new NutDataSource(NutDataSourceKind.Outsource, "Squares", new NutBase.UsedNut("SHOP.Squares"));

			// The list is opened without being saved; only the outsource and the code nut are in
			// the pond.
			OpenNutWindow(list, null, NutEditingContext.ResultsOnly, null, null);

			Assert.Equal(new object[] { 1, 4, 9 }, Column(Find<ListEditPanel>(opened[0]).Controller.DataTable, "n"));
		}

		[Fact]
		public void BulkOperationRunsAUserDefinedStepOnItsData()
		{
			TrustedCode();
			BulkOpNut op = new BulkOpNut { DataSource = new NutDataSource(NutDataSourceKind.AllOfOneType, "SHOP.item", (NutBase.UsedNut)null) };
			// The step names the code nut and the static method, which gets the pond, the
			// parameters and the step's data.
			op.Steps.Add(new BulkOpStep { Kind = BulkOpStepKind.UserDefined, OtherNut = "SHOP.Lib", StringArg1 = "Shop.Feed.Restock" });

			// Runs only this step, with no parameters.
			new BulkOpController(op, new AxParameterShed(), null, group).DoOperation(null, op.Steps[0], null);

			// Restock adds a "more " item for each of the three rows, after the originals.
			Assert.Equal(new object[] { "nut", "bolt", "gear", "more nut", "more bolt", "more gear" },
				Column(pond.CatchFish("item", 10, null).Tables[0], "SHOP.item.name"));
		}

		[Fact]
		public void UdefDisplayControlPaintsWithTheCodesPainter()
		{
			TrustedCode();
			ListNut list = new ListNut();
			list.Repeater = new Band();
			// The tab-separated control string names the code nut and the painter class for the
			// cell.
			list.Repeater.Cells.Add(new CellData { Col = "SHOP.item.qty", Ctrl = "c:udef\tSHOP.Lib\tShop.Stars" });
			list.DataSource = new NutDataSource(NutDataSourceKind.AllOfOneType, "SHOP.item", (NutBase.UsedNut)null);

			OpenNutWindow(list, null, NutEditingContext.ResultsOnly, null, null);

			DataCellController cell = (DataCellController)Find<ListEditPanel>(opened[0]).Controller.GetCellController("SHOP.item.qty");
			// The painter is the class from the compiled code, not a built-in one.
			Assert.Equal("Shop.Stars", cell.Painter.GetType().FullName);
		}

		[Fact]
		public void CSharpFormulaInACellIsCompiledWithTheRowsValues()
		{
			ListNut list = new ListNut();
			list.Repeater = new Band();
			// The <% %> expression is compiled as C#; for the first row, qty 2 times 10 gives
			// "20".
			list.Repeater.Cells.Add(new CellData { Col = "SHOP.item.qty", DisplayExpr = "<% intex(\"#SHOP.item.qty\") * 10 %>" });
			list.DataSource = new NutDataSource(NutDataSourceKind.AllOfOneType, "SHOP.item", (NutBase.UsedNut)null);

			OpenNutWindow(list, null, NutEditingContext.ResultsOnly, null, null);

			ListController rows = Find<ListEditPanel>(opened[0]).Controller;
			Assert.Equal("20", ((DataCellController)rows.GetCellController("SHOP.item.qty")).Painter.GetText(rows.DataTable.Rows[0]));
		}

		[Fact]
		public void UserDefinedWindowClassOpensThroughCreateNutForm()
		{
			TrustedCode();
			// Hello sets the window title from the nut's name.
			UserDefNut udef = Saved(new UserDefNut { Code = new NutBase.UsedNut("SHOP.Lib"), WindowClassName = "Shop.Hello" }, "Greeter");

			OpenNutWindow(udef, null, NutEditingContext.ResultsOnly, null, null);

			// CreateNutForm built the class from the code nut.
			Assert.Equal("Shop.Hello", opened[0].GetType().FullName);
			Assert.Equal("Hello from Greeter", opened[0].Text);
			Assert.True(opened[0].Visible);
		}

		[Fact]
		public void SlateCellLinkedToAUserDefinedBlockRunsItsCellClass()
		{
			TrustedCode();
			// The block names only a cell controller class.
			Saved(new UserDefNut { Code = new NutBase.UsedNut("SHOP.Lib"), CellControllerClassName = "Shop.Gauge" }, "Meter");
			SlateNut slate = new SlateNut();
			// Linking a slate's nest to the block makes the slate run Gauge for that cell.
			slate.Band.Cells.Add(new CellNest { GridX = 2, GridY = 2, Width = 100, Hyperlink = new Hyperlink { Target = new NutBase.UsedNut("SHOP.Meter") } });

			OpenNutWindow(Saved(slate, "Dash"), null, NutEditingContext.ResultsOnly, null, null);

			// Gauge's ShowControl adds a label named gauge, so finding it shows the class ran.
			Assert.NotNull(Find<Label>(opened[0], "gauge"));
		}
	}
}
