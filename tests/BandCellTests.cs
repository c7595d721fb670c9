/*
 * Tests the band and cell model and the editors built on it. The model is checked by saving it to
 * a pond file and loading it back, by cloning, by renaming references, and by copying and pasting
 * cells. The editors checked are the hyperlink popup, the slate edit and view forms, and the code
 * form. The constructor builds a pond in a fresh temporary directory, and Dispose closes the MDI
 * parent (if a test made one), closes the pond and removes the directory. Find searches a control
 * tree. AnswerMessages answers message boxes with a timer while a blocking action runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Alrivio.Data;
using Alrivio.Forms;
using Xunit;

namespace Alrivio.Tests
{
	/// <summary>
	/// The band and cell model as the nuts and the band editors use it; the slate and code
	/// editors. The forms need a display (DISPLAY, e.g. Xvfb).
	/// </summary>
	[Collection("WinForms")]
	public class BandCellTests : IDisposable
	{
		private readonly string dir;
		private readonly AxLocalPond pond;

		public BandCellTests()
		{
			// A GUID in the directory name keeps test instances from sharing a pond file.
			dir = Path.Combine(Path.GetTempPath(), "bandcell" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			pond = new AxLocalPond(Path.Combine(dir, "BANDS.alrivio"), false);
		}

		public void Dispose()
		{
			// mdi is only set when a test calls MdiParent, so it is null for the other tests.
			if (mdi != null)
				mdi.Dispose();	// with the nut windows in it
			pond.Close();
			// A failure to delete is ignored, so a file that is still held open does not fail the
			// test.
			try { Directory.Delete(dir, true); } catch { }
		}

		private static IEnumerable<Form> OpenForms()
		{
			// The forms are yielded lazily, so the caller must not open or close forms while it
			// iterates.
			foreach (Form f in Application.OpenForms)
				yield return f;
		}

		private static T Find<T>(Control parent, string name) where T : Control
		{
			// Searches depth-first, checking each child before its descendants, and returns the
			// first control of type T whose name matches. A null name matches any name.
			foreach (Control c in parent.Controls)
			{
				if (c is T && (name == null || c.Name == name)) return (T)c;
				T inner = Find<T>(c, name);
				if (inner != null) return inner;
			}
			return null;
		}

		/// <summary>
		/// Answers every MessageForm that opens during action with its first button and returns
		/// their texts.
		/// </summary>
		private static List<string> AnswerMessages(Action action)
		{
			List<string> texts = new List<string>();
			// A Windows Forms timer ticks on the UI thread, so it can only fire while the action
			// pumps messages, for example inside a modal dialog.
			using (Timer t = new Timer())
			{
				t.Interval = 100;
				t.Tick += delegate {
					foreach (Form f in OpenForms())
					{
						if (f is MessageForm && f.Visible)
						{
							// The message text is read from the memo named eMessage before the
							// dialog is answered.
							texts.Add(Find<DevExpress.XtraEditors.MemoEdit>(f, "eMessage").Text);
							((IButtonControl)Find<Control>(f, "button0")).PerformClick();
							// One message is answered per tick, and returning right away stops the
							// loop before the click can change the open-forms collection being
							// enumerated.
							return;
						}
					}
				};
				t.Start();
				// The action runs synchronously, so every message it raises is answered and
				// recorded before it returns.
				action();
			}
			// The texts are in the order the messages appeared.
			return texts;
		}

		private Form mdi;

		private Form MdiParent()
		{
			// Kept in a field so Dispose can close it together with any child forms the editors
			// open in it.
			mdi = new Form();
			mdi.IsMdiContainer = true;
			mdi.Show();
			return mdi;
		}

		private static ListNut NestedList(string tableName)
		{
			ListNut nested = new ListNut();
			nested.Repeater = new Band();
			nested.Repeater.Cells.Add(new CellData { Col = "qty" });
			// The cast to UsedNut picks the constructor overload for a null source nut.
			nested.DataSource = new NutDataSource(NutDataSourceKind.AllOfOneType, tableName, (NutBase.UsedNut)null);
			return nested;
		}

		private Hyperlink LinkTo(NutBase.UsedNut target)
		{
			Hyperlink hy = new Hyperlink();
			hy.Target = target;
			return hy;
		}

		[Fact]
		public void ListWithEveryCellKindSavesToPondAndLoadsBack()
		{
			Font font = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Italic);
			ListNut list = new ListNut();
			list.Name = "People";
			list.Repeater = new Band();
			list.Header = new Band();
			// Nearly every property gets a non-default value, so a property dropped by saving or
			// loading shows up as a mismatch.
			CellData data = new CellData { Col = "name", Ctrl = "c:list\ta\tb", DisplayExpr = "#x", DefaultExpr = "'n'", GridX = 3, SpanX = 2, Width = 150,
				Font = font, FontColor = Color.Red, FillColor = Color.Yellow, TopColor = Color.Blue, TopInset = 3, LeftInset = 0, MaxLines = 4,
				Alignment = ContentAlignment.TopRight };
			data.Hyperlink = LinkTo(new NutBase.UsedNut(pond.AxisID + ".Detail"));
			data.Hyperlink.LinkMode = CellLinkMode.Crowd;
			data.Hyperlink.Args = new NameValueCollection { { "who", "#name" } };
			data.Hyperlink.ArgsIncludeParams = true;
			CellNest nest = new CellNest { GridY = 1, MinLines = 8 };
			nest.Hyperlink = LinkTo(new NutBase.UsedNut(NestedList("orders")));
			nest.Hyperlink.DataSourceOverride = new NutDataSource(NutDataSourceKind.Outsource, "t", new NutBase.UsedNut(pond.AxisID + ".File"));
			Bitmap bitmap = new Bitmap(5, 4);
			bitmap.SetPixel(1, 1, Color.Green);
			list.Repeater.Cells.AddRange(new CellBase[] { data, nest, new CellParam { ParamName = "p" }, new CellStaticImage { Image = bitmap } });
			list.Header.Cells.AddRange(new CellBase[] { new CellPrompt { Col = "name" }, new CellStaticText { Text = "Title", Font = font } });
			list.Save(pond);

			// A new NutGroup reads the nut from the pond, so the checks see stored values and not
			// the object built above.
			ListNut back = (ListNut)new NutGroup(pond).GetNut(pond.AxisID, "People", typeof(ListNut));

			Assert.Equal(4, back.Repeater.Cells.Count);
			CellData d = (CellData)back.Repeater.Cells[0];
			// GridY and SpanY were never set, so 0 and 1 are the defaults that come back.
			Assert.Equal(new object[] { "name", "c:list\ta\tb", "#x", "'n'", 3, 0, 2, 1, 150, 4, ContentAlignment.TopRight },
				new object[] { d.Col, d.Ctrl, d.DisplayExpr, d.DefaultExpr, d.GridX, d.GridY, d.SpanX, d.SpanY, d.Width, d.MaxLines, d.Alignment });
			Assert.Equal(font, d.Font);
			Assert.Equal(new[] { Color.Red.ToArgb(), Color.Yellow.ToArgb(), Color.Blue.ToArgb() }, new[] { d.FontColor.ToArgb(), d.FillColor.ToArgb(), d.TopColor.ToArgb() });
			Assert.Equal(Color.Empty, d.BottomColor);
			// Only TopInset and LeftInset were set. RightInset and BottomInset return as
			// DEFAULTINSET, and LeftInset returning 0 shows an explicit zero is kept rather than
			// replaced by the default.
			Assert.Equal(new[] { 3, CellBase.DEFAULTINSET, CellBase.DEFAULTINSET, 0 }, new[] { d.TopInset, d.RightInset, d.BottomInset, d.LeftInset });
			Assert.Equal(pond.AxisID + ".Detail", d.Hyperlink.Target.FullName);
			Assert.Equal(CellLinkMode.Crowd, d.Hyperlink.LinkMode);
			Assert.Equal("#name", d.Hyperlink.Args["who"]);
			Assert.True(d.Hyperlink.ArgsIncludeParams);
			CellNest n = (CellNest)back.Repeater.Cells[1];
			// The nest's link mode was never set, yet it loads as Embed.
			Assert.Equal(CellLinkMode.Embed, n.Hyperlink.LinkMode);
			// Resolving the embedded target against the loaded nut yields the nested list, whose
			// cell must survive the round trip.
			ListNut nestedBack = (ListNut)n.Hyperlink.Target.Resolve(null, back);
			Assert.Equal("qty", ((CellData)nestedBack.Repeater.Cells[0]).Col);
			Assert.Equal(pond.AxisID + ".File", n.Hyperlink.DataSourceOverride.UsedNut.FullName);
			Assert.Equal("p", ((CellParam)back.Repeater.Cells[2]).ParamName);
			Bitmap image = (Bitmap)((CellStaticImage)back.Repeater.Cells[3]).Image;
			Assert.Equal(new Size(5, 4), image.Size);
			// The pixel check confirms the image content was stored, not just its size.
			Assert.Equal(Color.Green.ToArgb(), image.GetPixel(1, 1).ToArgb());
			Assert.Equal("name", ((CellPrompt)back.Header.Cells[0]).Col);
			Assert.Equal("Title", ((CellStaticText)back.Header.Cells[1]).Text);
			Assert.Equal(font, back.Header.Cells[1].Font);
		}

		[Fact]
		public void ClonedNutHasBandsSharingNoCellOrHyperlink()
		{
			ListNut list = new ListNut();
			list.Repeater = new Band();
			CellNest nest = new CellNest();
			nest.Hyperlink = LinkTo(new NutBase.UsedNut(NestedList("orders")));
			nest.Hyperlink.Args = new NameValueCollection { { "a", "1" } };
			nest.Hyperlink.DataSourceOverride = new NutDataSource(NutDataSourceKind.Fishnet, "t", new NutBase.UsedNut("X.F"));
			list.Repeater.Cells.Add(nest);
			list.DataSource = new NutDataSource(NutDataSourceKind.AllOfOneType, "t", (NutBase.UsedNut)null);

			// The copy's table name, argument, override table and grid position are all changed,
			// and the original must keep "1", "t", 0 and "t".
			ListNut copy = (ListNut)list.Clone();
			copy.DataSource.TableName = "u";
			CellNest nestCopy = (CellNest)copy.Repeater.Cells[0];
			nestCopy.Hyperlink.Args["a"] = "2";
			nestCopy.Hyperlink.DataSourceOverride.TableName = "u";
			nestCopy.GridX = 7;

			Assert.NotSame(list.Repeater, copy.Repeater);
			Assert.NotSame(nest, nestCopy);
			Assert.NotSame(nest.Hyperlink, nestCopy.Hyperlink);
			// Even the embedded nested nuts that the two hyperlinks resolve to must be separate
			// objects.
			Assert.NotSame(nest.Hyperlink.Target.Resolve(null, list), nestCopy.Hyperlink.Target.Resolve(null, copy));
			Assert.Equal(new object[] { "1", "t", 0, "t" }, new object[] { nest.Hyperlink.Args["a"], nest.Hyperlink.DataSourceOverride.TableName, nest.GridX, list.DataSource.TableName });
		}

		[Fact]
		public void RenameAndAxisIDChangeReachHyperlinksInCells()
		{
			SlateNut slate = new SlateNut();
			CellStaticText title = new CellStaticText { Text = "Orders" };
			title.Hyperlink = LinkTo(new NutBase.UsedNut("AX.Orders"));
			CellNest nest = new CellNest();
			ListNut nested = NestedList("orders");
			nested.DataSource = new NutDataSource(NutDataSourceKind.Fishnet, "AX.t", new NutBase.UsedNut("AX.Orders"));
			nest.Hyperlink = LinkTo(new NutBase.UsedNut(nested));
			nest.Hyperlink.DataSourceOverride = new NutDataSource(NutDataSourceKind.Fishnet, "t", new NutBase.UsedNut("AX.Orders"));
			slate.Band.Cells.AddRange(new CellBase[] { new CellParam { ParamName = "p" }, title, nest });

			// No cell refers to AX.Other, so nothing is found and the call returns false.
			Assert.False(slate.TraverseReferences("AX.Other", "AX.New", true));
			// With false as the last argument the reference is reported but not rewritten, as the
			// next assertion shows.
			Assert.True(slate.TraverseReferences("AX.Orders", "AX.Sales", false));
			Assert.Equal("AX.Orders", title.Hyperlink.Target.FullName);
			Assert.True(slate.TraverseReferences("AX.Orders", "AX.Sales", true));
			// The rename reaches three places: a cell hyperlink, the data source of an embedded
			// nut, and a hyperlink's data source override.
			Assert.Equal(new[] { "AX.Sales", "AX.Sales", "AX.Sales" },
				new[] { title.Hyperlink.Target.FullName, nested.DataSource.UsedNut.FullName, nest.Hyperlink.DataSourceOverride.UsedNut.FullName });

			Assert.True(slate.TraverseAxisIDs("AX", "BX"));
			// Changing the axis id also rewrites the table name "AX.t" to "BX.t".
			Assert.Equal(new[] { "BX.Sales", "BX.Sales", "BX.Sales", "BX.t" },
				new[] { title.Hyperlink.Target.FullName, nested.DataSource.UsedNut.FullName, nest.Hyperlink.DataSourceOverride.UsedNut.FullName, nested.DataSource.TableName });
			// No AX reference is left after the change to BX, so this call returns false.
			Assert.False(slate.TraverseAxisIDs("AX", "CX"));
		}

		[Fact]
		public void CellsCopiedThroughClipboardPasteAsIndependentCopies()
		{
			SlateNut slate = new SlateNut();
			CellNest nest = new CellNest { GridX = 2, GridY = 2 };
			nest.Hyperlink = LinkTo(new NutBase.UsedNut(NestedList("orders")));
			slate.Band.Cells.Add(nest);
			BandEditPanel panel = new BandEditPanel();
			panel.Initialize(null, slate, null, null, new Alrivio.Util.AxParameterShed(), null);
			// The panel works without a hosting form; the cells are added by hand so it knows
			// about the existing nest.
			panel.BandController = new SlateBandController(slate.Band, panel.Font, false, new NullNestedScrollBarProvider(), true, false, null);
			foreach (CellBase c in slate.Band.Cells)
				panel.AddCell(c, false, false);

			// Selecting 2,2 picks out the nest cell for copying.
			panel.SelX1 = panel.SelX2 = 2;
			panel.SelY1 = panel.SelY2 = 2;
			panel.CellCommand_Copy();
			nest.Hyperlink.LinkMode = CellLinkMode.Link;	// later edits of the original do not reach the clipboard
			panel.SelX1 = panel.SelX2 = 4;
			// Pastes at 4,2 and then at 4,3, giving two more cells.
			panel.CellCommand_Paste();
			panel.SelY1 = panel.SelY2 = 3;
			panel.CellCommand_Paste();

			Assert.Equal(3, slate.Band.Cells.Count);
			CellBase first = slate.Band.Cells[1], second = slate.Band.Cells[2];
			Assert.Equal(new[] { 4, 2, 4, 3 }, new[] { first.GridX, first.GridY, second.GridX, second.GridY });
			// Embed rather than Link shows the copy was taken before the original was edited.
			Assert.Equal(CellLinkMode.Embed, first.Hyperlink.LinkMode);
			Assert.NotSame(first.Hyperlink, second.Hyperlink);
			NutBase a = nest.Hyperlink.Target.Resolve(null, slate), b = first.Hyperlink.Target.Resolve(null, slate), c2 = second.Hyperlink.Target.Resolve(null, slate);
			// The original and both pastes each resolve to their own nested nut.
			Assert.True(a != b && b != c2 && a != c2);
			Assert.True(slate.IsDirty);
		}

		[Fact]
		public void HyperlinkPopupWritesItsEditsIntoTheCell()
		{
			SlateNut slate = new SlateNut();
			CellNest nest = new CellNest { GridX = 2, GridY = 2 };
			nest.Hyperlink = LinkTo(new NutBase.UsedNut(NestedList("orders")));
			slate.Band.Cells.Add(nest);
			BandEditPanel panel = new BandEditPanel();
			panel.Initialize(new NutGroup(pond), slate, null, null, new Alrivio.Util.AxParameterShed(), null);
			panel.BandController = new SlateBandController(slate.Band, panel.Font, true, new NullNestedScrollBarProvider(), true, false, null);
			// The panel is hosted in a shown MDI parent before the popup is opened from it.
			MdiParent().Controls.Add(panel);
			panel.SelX1 = panel.SelX2 = 2;
			panel.SelY1 = panel.SelY2 = 2;

			// The popup is looked up among the open forms afterwards, so this call returns while
			// the popup is still open.
			panel.CellCommand_HyperlinkProperties();
			HyperlinkPopup popup = null;
			foreach (Form f in OpenForms())
				if (f is HyperlinkPopup) popup = (HyperlinkPopup)f;
			// The index is taken from the enum value, which matches the combo's item order.
			Find<ComboBox>(popup, "eLinkMode").SelectedIndex = (int)CellLinkMode.Link;
			Find<CheckBox>(popup, "eArgsIncludeParams").Checked = true;
			// Closing the popup writes its edits into the cell. Args and DataSourceOverride were
			// never set, so they stay null.
			popup.Close();

			Assert.Equal(CellLinkMode.Link, nest.Hyperlink.LinkMode);
			Assert.True(nest.Hyperlink.ArgsIncludeParams);
			Assert.Null(nest.Hyperlink.Args);
			Assert.Null(nest.Hyperlink.DataSourceOverride);
		}

		[Fact]
		public void SlateDesignedInEditFormOpensInViewForm()
		{
			SlateNut slate = new SlateNut();
			slate.Name = "Welcome";
			slate.Save(pond);
			NutGroup group = new NutGroup(pond);
			slate = (SlateNut)group.GetNut(pond.AxisID, "Welcome", typeof(SlateNut));
			MdiParent();

			SlateEditForm edit = new SlateEditForm();
			edit.Execute(NutEditingContext.DesignFirst, group, slate, mdi, null, null, null, null);
			BandEditPanel band = Find<BandEditPanel>(edit, null);
			band.AddCell(new CellStaticText { Text = "Hello", GridX = 2, GridY = 2, Width = 60 }, true, true);
			band.SelX1 = band.SelX2 = 2;
			band.SelY1 = band.SelY2 = 2;
			// Widens the selected cell; the view later shows 80 where the cell was added with 60.
			band.CellCommand_Wider();
			Find<TextBox>(edit, "eComment").Text = "greeting";
			// SaveNut returns true once the nut and its comment are stored in the pond.
			Assert.True(edit.SaveNut());
			edit.Dispose();

			// A new group reloads from the pond, so the view shows what was saved and not the
			// edited object.
			NutGroup group2 = new NutGroup(pond);
			SlateNut saved = (SlateNut)group2.GetNut(pond.AxisID, "Welcome", typeof(SlateNut));
			Assert.Equal("greeting", group2.GetItem(pond.AxisID, "Welcome").Comment);
			SlateViewForm view = new SlateViewForm();
			view.Execute(NutEditingContext.ResultsOnly, group2, saved, mdi, null, null, null, null);
			Assert.True(view.Visible);
			CellStaticText hello = (CellStaticText)((SlateNut)view.Nut).Band.Cells[0];
			Assert.Equal(new object[] { "Hello", 80 }, new object[] { hello.Text, hello.Width });
		}

		[Fact]
		public void CodeFormReportsCompileErrorsOfItsSource()
		{
			CodeNut code = new CodeNut();
			code.Name = "Lib";
			MdiParent();
			CodeForm form = new CodeForm();
			form.Execute(NutEditingContext.DesignFirst, new NutGroup(pond), code, mdi, null, null, null, null);
			TextBox source = Find<TextBox>(form, "eSource");
			Button test = Find<Button>(form, "eTest");

			source.Text = "public class Lib { public static int F() { return undefinedName; } }";
			// The Test button raises two messages for each click, and both are answered so the
			// click can return.
			List<string> bad = AnswerMessages(test.PerformClick);
			source.Text = "public class Lib { public static int F() { return 1; } }";
			List<string> good = AnswerMessages(test.PerformClick);

			Assert.Equal(2, bad.Count);		// the trust question, then the result
			// The second message names the undeclared identifier reported by the compiler.
			Assert.Contains("undefinedName", bad[1]);
			Assert.Equal("No errors found.", good[1]);
			// Testing copies the text box source into the nut.
			Assert.Equal(code.SourceCode, source.Text);
		}
	}
}
