/*
 * Exercises imports of outside data and bulk operations against a throwaway database. Each test
 * instance makes its own temporary folder holding the pond file BULK.alrivio with one type, cust,
 * and removes the folder in Dispose. Input files are written into that folder, and records are
 * stored and read back through the pond. Outsources are loaded the way a data source loads them,
 * through DataManager. Bulk steps go to a BulkOpController one call at a time, and the controller
 * keeps its rows between calls, so a massage step changes what a later export, merge, modify or
 * mail step sees. Actions that open dialogs run inside Answering, whose timer answers the modal
 * forms and collects their messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Alrivio.Data;
using Alrivio.Forms;
using Alrivio.Util;
using Xunit;

namespace Alrivio.Tests
{
	/// <summary>
	/// Outsources (delimited text, axisbase1 XML, MS DataSet XML, code) and bulk operations with
	/// every step kind, on a database BULK with cust(name, email, city, amount). Mail goes to a
	/// local SMTP server (Debian's python3-aiosmtpd). The forms need a display (DISPLAY, e.g. Xvfb).
	/// </summary>
	public class BulkOpTests : IDisposable
	{
		/// <summary>
		/// The "N" format writes the Guid as 32 hex digits without dashes, so two runs do not share
		/// a folder.
		/// </summary>
		private readonly string dir;
		private readonly AxLocalPond pond;
		/// <summary>
		/// The shared group is handed to the MsXml loader; the other helpers build their own
		/// NutGroup over the pond.
		/// </summary>
		private readonly NutGroup group;
		/// <summary>
		/// The main window for the form tests is made on first use and disposed in Dispose only if
		/// a test made it.
		/// </summary>
		private Form mdi;

		public BulkOpTests()
		{
			dir = Path.Combine(Path.GetTempPath(), "bulkop" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// The pond file lives inside dir, so deleting the folder in Dispose also removes the
			// database.
			pond = new AxLocalPond(Path.Combine(dir, "BULK.alrivio"), false);
			AxProposedCompoundType pt = new AxProposedCompoundType();
			pt.Name = "cust";
			// Each entry is split at the colon. For example, "amount:int32" gives the name amount,
			// which is also passed as the third argument, and the type name int32.
			foreach (string f in new[] { "name:string", "email:string", "city:string", "amount:int32" })
				pt.Properties.Add(new AxProperty(f.Split(':')[0], f.Split(':')[1], f.Split(':')[0], "", 0, 50, false));
			pond.AddType(pt);
			group = new NutGroup(pond);
		}

		public void Dispose()
		{
			if (mdi != null)
				mdi.Dispose();
			// Closing the pond first releases its file before the folder holding it is deleted.
			pond.Close();
			// Any failure to delete the folder is ignored, so cleanup cannot fail a test whose
			// asserts passed.
			try { Directory.Delete(dir, true); } catch { }
		}

		private string Write(string name, string text)
		{
			string path = Path.Combine(dir, name);
			File.WriteAllText(path, text);
			return path;
		}

		private void AddCustomer(string name, string email, string city, int amount)
		{
			Hashtable fish = new Hashtable { { "name", name }, { "email", email }, { "city", city }, { "amount", amount } };
			// SaveFishMulti returns one entry per record passed in, and the test treats a null
			// entry as that record having been saved.
			Assert.Null(pond.SaveFishMulti(pond.GetLocalAxisType("cust"), new Hashtable[] { fish })[0]);
		}

		private List<object[]> Customers()
		{
			// Table and column names carry the full BULK.cust prefix. Rows are ordered by name so
			// comparisons do not depend on storage order.
			DataTable t = pond.CatchFish("cust", 100, null).Tables["BULK.cust"];
			return t.Rows.Cast<DataRow>().OrderBy(r => (string)r["BULK.cust.name"])
				.Select(r => new object[] { r["BULK.cust.name"], r["BULK.cust.email"], r["BULK.cust.city"], r["BULK.cust.amount"] }).ToList();
		}

		private static object[][] Rows(DataTable t)
		{
			// ItemArray keeps every column in table order, so an expected row must list all of
			// them.
			return t.Rows.Cast<DataRow>().Select(r => r.ItemArray).ToArray();
		}

		private static T Find<T>(Control parent, string name) where T : Control
		{
			// The search is depth first: a control's descendants are searched before its later
			// siblings. A null name matches the first control of type T, and null comes back when
			// nothing matches.
			foreach (Control c in parent.Controls)
			{
				if (c is T && (name == null || c.Name == name)) return (T)c;
				T inner = Find<T>(c, name);
				if (inner != null) return inner;
			}
			return null;
		}

		/// <summary>
		/// Runs action while a timer hands each modal form that opens to answer, and returns the
		/// texts of the MessageForms met (answered with their first button unless answer says
		/// otherwise).
		/// </summary>
		private static List<string> Answering(Action action, Func<Form, bool> answer = null)
		{
			List<string> texts = new List<string>();
			using (Timer t = new Timer())
			{
				// A Windows Forms timer ticks through the message loop on the UI thread, so ticks
				// still arrive while action is blocked inside a modal dialog's own loop.
				t.Interval = 100;
				t.Tick += delegate {
					// ToList takes a snapshot, because answering a form closes it and changes
					// Application.OpenForms during the loop.
					foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
					{
						if (!f.Visible || !f.Modal) continue;
						// An answer that returns true has handled the form. The tick then ends, so
						// at most one form is answered per tick.
						if (answer != null && answer(f)) return;
						// Only MessageForms get the default answer; any other modal form that
						// answer does not handle is left open.
						if (f is MessageForm)
						{
							texts.Add(Find<DevExpress.XtraEditors.MemoEdit>(f, "eMessage").Text);
							((IButtonControl)Find<Control>(f, "button0")).PerformClick();
							return;
						}
					}
				};
				t.Start();
				// Runs synchronously; leaving the using then disposes the timer, so dialogs shown
				// after action returns are not answered.
				action();
			}
			return texts;
		}

		/// <summary>
		/// Saved into the pond so that outsources and steps can name it as BULK followed by a dot
		/// and the name.
		/// </summary>
		private CodeNut SaveCode(string name, string source)
		{
			CodeNut code = new CodeNut();
			code.Name = name;
			code.SourceCode = source;
			code.Save(pond);
			return code;
		}

		private OutsourceNut SaveOutsource(OutsourceNut nut, string name)
		{
			nut.Name = name;
			nut.Save(pond);
			return nut;
		}

		private AxDataSet DataSourceData(string nutName, string table)
		{
			// The table argument picks which table of the outsource to read. GetData performs the
			// actual load through a new NutGroup over the pond.
			NutDataSource ds = new NutDataSource(NutDataSourceKind.Outsource, table, new NutBase.UsedNut("BULK." + nutName));
			return DataManager.CreateFromDataSource(ds, null, new AxParameterShed(), null, new NutGroup(pond)).GetData();
		}

		// ----- outsources

		/// <summary>
		/// Opens a saved, empty outsource in its window, lets fill set the widgets, runs Test Import
		/// (answer handles any dialog it opens) and saves the outsource; returns the messages shown.
		/// </summary>
		private List<string> TestImportInWindow(string name, Action<OutsourceForm> fill, Func<Form, bool> answer = null)
		{
			// An empty outsource is saved first, because the window is given the nut by looking it
			// up by pond, name and type in a group.
			SaveOutsource(new OutsourceNut(), name);
			NutGroup opened = new NutGroup(pond);
			// One MDI parent is reused within a test; Dispose disposes it.
			mdi = mdi ?? new Form { IsMdiContainer = true };
			mdi.Show();
			OutsourceForm form = new OutsourceForm();
			form.Execute(NutEditingContext.DesignFirst, opened, opened.GetNut("BULK", name, typeof(OutsourceNut)), mdi, null, null, null, null);
			fill(form);
			// The Test Import click runs inside Answering so that the dialogs it opens are
			// answered instead of blocking the test.
			List<string> said = Answering(Find<Button>(form, "eRunFileImport").PerformClick, answer);
			// Saving stores the settings that fill put in the widgets, and DataSourceData later
			// loads the outsource with those settings.
			Assert.True(form.SaveNut());
			form.Dispose();
			return said;
		}

		[Fact]
		public void DelimitedTextTestImportedInItsWindowFeedsAListDataSource()
		{
			// Traced: the qualifier keeps "Ann; A" as one field despite the delimiter inside it.
			// "3,5" with a comma decimal point becomes 3.5m, and "24.12.1990" read as d.M.yyyy
			// becomes 24 December 1990. The empty line gives no row, and Cy's line lacks the
			// member field, which lenient mode accepts.
			string file = Write("prices.txt", "name;price;born;member\n'Ann; A';3,5;24.12.1990;true\n\nBob;12;1.2.1985;false\nCy;7,25;3.3.2000\n");
			List<string> said = TestImportInWindow("Prices", form => {
				Find<TextBox>(form, "eFilename").Text = file;
				Find<TextBox>(form, "eDelimiter").Text = ";";
				Find<TextBox>(form, "eQualifier").Text = "'";
				Find<TextBox>(form, "eDecimalPoint").Text = ",";
				Find<ComboBox>(form, "eDateTimeFormat").Text = "d.M.yyyy";
				Find<CheckBox>(form, "eFirstLine").Checked = true;
				Find<CheckBox>(form, "eLenient").Checked = true;
			});
			Assert.Equal(new[] { "Import test is complete." }, said);

			AxDataTable t = (AxDataTable)DataSourceData("Prices", "table").Tables["table"];
			// Column types are inferred from the values: string, decimal, DateTime and bool.
			Assert.Equal(new[] { typeof(string), typeof(decimal), typeof(DateTime), typeof(bool) }, t.Columns.Cast<DataColumn>().Select(c => c.DataType));
			Assert.Equal(new[] { "name", "price", "born", "member" }, t.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
			Assert.Equal(new object[] { "Ann; A", 3.5m, new DateTime(1990, 12, 24), true }, t.Rows[0].ItemArray);
			Assert.Equal(new object[] { "Bob", 12m, new DateTime(1985, 2, 1), false }, t.Rows[1].ItemArray);
			// Only Cy's first three fields are checked, as his line has no member value.
			Assert.Equal(new object[] { "Cy", 7.25m, new DateTime(2000, 3, 3) }, t.Rows[2].ItemArray.Take(3));
		}

		[Fact]
		public void DelimitedTextRefusesAShortLineUnlessLenient()
		{
			OutsourceNut nut = new OutsourceNut { FileName = Write("short.csv", "a,b\n1,2\n3\n"), FirstLineContainsFieldNames = true };
			nut.TopTable.TableName = "t";
			// The line "3" has one field where the header has two, so a strict load throws.
			Exception e = Assert.ThrowsAny<Exception>(() => OutsourceLoader.Create(nut, true, null).Load(true));
			Assert.Contains("wrong number of fields", e.Message);
			nut.Lenient = true;
			// In lenient mode both data lines load, the short one included.
			Assert.Equal(2, OutsourceLoader.Create(nut, true, null).Load(true).Tables["t"].Rows.Count);
		}

		[Fact]
		public void AxisXmlOutsourceTestImportedInItsWindowReadsNestedTablesAndFeedsAFishnet()
		{
			// Each ord record sits inside its cust record and marks its cust field as a reference
			// to that parent.
			string file = Write("orders.xml", "<axisbase1>" +
				"<Record RecordType=\"cust\"><key>1</key><name>Ann</name>" +
				"<Record RecordType=\"ord\"><cust ReferenceParent=\"true\"/><total>5.5</total></Record>" +
				"<Record RecordType=\"ord\"><cust ReferenceParent=\"true\"/><total>7</total></Record></Record>" +
				"<Record RecordType=\"cust\"><key>2</key><name>Bob</name></Record></axisbase1>");
			List<string> types = null;
			List<string> said = TestImportInWindow("Orders", form => {
				Find<TextBox>(form, "eFilename").Text = file;
				Find<ComboBox>(form, "eFileFormat").SelectedIndex = 1;
			}, f => {
				if (!(f is SelectForm)) return false;
				types = Find<ListBox>(f, "eChoices").Items.Cast<string>().ToList();
				Find<ListBox>(f, "eChoices").SelectedItem = "cust";
				Find<Button>(f, "eOK").PerformClick();
				return true;
			});
			Assert.Equal(new[] { "cust", "ord" }, types);	// the window asks which record type of the file to read
			Assert.Equal(new[] { "Import test is complete." }, said);

			AxDataSet ds = DataSourceData("Orders", "cust");
			// Keys come back as long and totals as decimal. Each ord row's cust column holds its
			// parent's key, 1 for both of Ann's orders.
			Assert.Equal(new[] { new object[] { 1L, "Ann" }, new object[] { 2L, "Bob" } }, Rows(ds.Tables["cust"]));
			Assert.Equal(new[] { new object[] { 1L, 5.5m }, new object[] { 1L, 7m } }, Rows(ds.Tables["ord"]));
			Assert.Equal(2, ds.Tables["cust"].Rows[0].GetChildRows(ds.Relations[0]).Length);

			AxFishnet net = new AxFishnet();
			AxPreloadedTableDef ptd = new AxPreloadedTableDef(net);
			ptd.Name = "ord";
			// The preloaded data named BULK.Orders is the outsource saved above, so the fishnet
			// filters its ord table rather than pond records.
			ptd.PreloadedDataName = "BULK.Orders";
			// Traced: totals 5.5 and 7 tested against > 6 leave only the row with 7.
			ptd.Steps.Add(new AxComplexFilterTableStep(ptd) { Expression = "#total > 6" });
			net.AllTables.Add(ptd);
			NutGroup opened = new NutGroup(pond);
			AxDataSet caught = pond.CatchFish(net, net.Params, opened, new PreloadedDataLocator(opened), null, null);
			Assert.Equal(new[] { new object[] { 1L, 7m } }, Rows(caught.Tables["ord"]));
		}

		[Fact]
		public void MsXmlOutsourceReadsDataSetXmlWithNestedTable()
		{
			DataSet src = new DataSet("shop");
			DataTable c = src.Tables.Add("cust");
			c.Columns.Add("key", typeof(int));
			c.Columns.Add("name", typeof(string));
			DataTable o = src.Tables.Add("ord");
			o.Columns.Add("cust", typeof(int));
			o.Columns.Add("total", typeof(decimal));
			// A nested relation makes WriteXml put each ord element inside its cust element.
			src.Relations.Add(c.Columns["key"], o.Columns["cust"]).Nested = true;
			c.Rows.Add(1, "Ann");
			o.Rows.Add(1, 5.5m);
			string file = Path.Combine(dir, "shop.xml");
			// WriteSchema writes the column types next to the data; the asserts below expect key
			// back as int and total as decimal.
			src.WriteXml(file, XmlWriteMode.WriteSchema);
			OutsourceNut nut = new OutsourceNut { FileFormat = OutsourceFileFormat.MsXml, FileName = file };
			nut.TopTable.TableName = "cust";
			OutsourceLoader.Create(nut, true, group).Load(true);
			SaveOutsource(nut, "Shop");

			AxDataSet ds = DataSourceData("Shop", "cust");
			Assert.Equal(new[] { new object[] { 1, "Ann" } }, Rows(ds.Tables["cust"]));
			Assert.Equal(new[] { new object[] { 1, 5.5m } }, Rows(ds.Tables["ord"]));
			// Ann's one order is reached through the first relation.
			Assert.Single(ds.Tables["cust"].Rows[0].GetChildRows(ds.Relations[0]));
		}

		[Fact]
		public void CodeOutsourceRunsTheCodeNutMethod()
		{
			// The compiled method builds a one-column table, named by its argument, holding rows 1
			// and 2.
			SaveCode("Lib", "using System.Data; using Alrivio.Util; namespace Src { public class Make { " +
				"public static AxDataSet Table(string name) { AxDataSet ds = new AxDataSet(); AxDataTable t = new AxDataTable(name); " +
				"t.Columns.Add(\"n\", typeof(int)); t.Rows.Add(1); t.Rows.Add(2); ds.Tables.Add(t); return ds; } } }");
			// CodeNut names the code nut by its full name, and CodeMethod names the namespace,
			// class and method to call.
			OutsourceNut nut = new OutsourceNut { Kind = OutsourceKind.Code, CodeNut = new NutBase.UsedNut("BULK.Lib"), CodeMethod = "Src.Make.Table" };
			SaveOutsource(nut, "Gen");

			AxDataSet ds = null;
			// Loading through a code outsource shows the trust question first. Answering clicks
			// its first button, and the load goes on to return the method's rows.
			List<string> said = Answering(() => ds = DataSourceData("Gen", "Gen"));
			Assert.Contains("Do you trust the author?", said.Single());
			Assert.Equal(new[] { new object[] { 1 }, new object[] { 2 } }, Rows(ds.Tables["Gen"]));
		}

		// ----- bulk operations

		private BulkOpController Controller(NutDataSource source)
		{
			// The nut holds only the data source; steps are not added to it but passed one at a
			// time to DoOperation.
			BulkOpNut op = new BulkOpNut();
			op.DataSource = source;
			return new BulkOpController(op, new AxParameterShed(), null, new NutGroup(pond));
		}

		/// <summary>
		/// Without a used nut, AllOfOneType reads every record of BULK.cust.
		/// </summary>
		private static readonly NutDataSource AllCustomers = new NutDataSource(NutDataSourceKind.AllOfOneType, "BULK.cust", (NutBase.UsedNut)null);

		private static BulkOpStep Step(BulkOpStepKind kind, string table = "BULK.cust", string column = null, string read = null, string write = null, string arg = null)
		{
			// By default a step targets table BULK.cust, and its column, file names and argument
			// stay null unless given.
			return new BulkOpStep { Kind = kind, AffectedTableName = table, AffectedColumnName = column, ReadFileName = read, WriteFileName = write, StringArg1 = arg };
		}

		private void SeedCustomers()
		{
			// Ann's name carries spaces on both sides for the massage steps to trim.
			AddCustomer("  Ann ", "ann@example.org", "Oslo", 10);
			AddCustomer("Bob", "bob@example.org", "Rome", 20);
		}

		[Fact]
		public void MassageStepsChangeTheRowsThatExportStepsWriteAsTextXmlAndMsXml()
		{
			SeedCustomers();
			BulkOpController c = Controller(AllCustomers);
			// A massage step left at its default kind trims the name: "  Ann " becomes "Ann", as
			// the export below shows.
			c.DoOperation(null, Step(BulkOpStepKind.Massage, column: "BULK.cust.name"), null);
			BulkOpStep truncate = Step(BulkOpStepKind.Massage, column: "BULK.cust.city");
			truncate.MassageKind = MassageKind.Truncate;
			// Truncating to 2 characters turns Oslo into Os and Rome into Ro.
			truncate.IntArg1 = 2;
			c.DoOperation(null, truncate, null);
			foreach (string format in new[] { "txt", "xml", "ms-xml" })
				c.DoOperation(null, Step(BulkOpStepKind.Export, write: Path.Combine(dir, format + ".out"), arg: format), null);

			string[] text = File.ReadAllLines(Path.Combine(dir, "txt.out"));
			Assert.Contains("BULK.cust.name,BULK.cust.email,BULK.cust.city,BULK.cust.amount", text[0]);
			// The leading comma shows that a field is written before name.
			Assert.Contains(",Ann,ann@example.org,Os,10", text[1]);
			Assert.Contains(",Bob,bob@example.org,Ro,20", text[2]);
			DataSet xml = new DataSet();
			xml.ReadXml(Path.Combine(dir, "xml.out"));
			Assert.Equal(new[] { "Ann", "Bob" }, xml.Tables["Record"].Rows.Cast<DataRow>().Select(r => r["name"]));
			// axisbase1 XML writes each row as a Record element whose RecordType attribute names
			// the table.
			Assert.Equal("BULK.cust", xml.Tables["Record"].Rows[0]["RecordType"]);
			DataSet msxml = new DataSet();
			msxml.ReadXml(Path.Combine(dir, "ms-xml.out"));
			// MS DataSet XML keeps the full table and column names.
			Assert.Equal(new[] { "Os", "Ro" }, msxml.Tables["BULK.cust"].Rows.Cast<DataRow>().Select(r => r["BULK.cust.city"]));
		}

		[Fact]
		public void MailmergeStepFillsTextRtfHtmlAndXmlTemplates()
		{
			SeedCustomers();
			BulkOpController c = Controller(AllCustomers);
			c.DoOperation(null, Step(BulkOpStepKind.Massage, column: "BULK.cust.name"), null);
			// The loop repeats its body once per row of BULK.cust, replacing each #column# with
			// that row's value.
			string loop = "$loop BULK.cust$#BULK.cust.name#:#BULK.cust.amount#;$endloop$";
			// Each entry gives a template file name, its text and the expected output. The output
			// equals the template with only the loop expanded, so RTF control words and HTML tags
			// pass through unchanged.
			string[][] templates = {
				new[] { "t.txt", "Customers " + loop, "Customers Ann:10;Bob:20;" },
				new[] { "t.rtf", @"{\rtf1 {\b Customers}\par " + loop + "}", @"{\rtf1 {\b Customers}\par Ann:10;Bob:20;}" },
				new[] { "t.html", "<ul>$loop BULK.cust$<li>#BULK.cust.name#</li>$endloop$</ul>", "<ul><li>Ann</li><li>Bob</li></ul>" },
				new[] { "t.xml", "<list>" + loop + "</list>", "<list>Ann:10;Bob:20;</list>" } };
			foreach (string[] t in templates)
			{
				string output = Path.Combine(dir, "out-" + t[0]);
				c.DoOperation(null, Step(BulkOpStepKind.Mailmerge, read: Write(t[0], t[1]), write: output), null);
				Assert.Equal(t[2], File.ReadAllText(output));
			}
		}

		[Fact]
		public void CreateModifyAndDeleteStepsWriteMappedColumnsToRecords()
		{
			OutsourceNut nut = new OutsourceNut { FirstLineContainsFieldNames = true };
			// The header's mail and town differ from cust's email and city; ColumnMap pairs each
			// source column with the property it fills.
			nut.FileName = Write("new.csv", "name,mail,town,amount\nAnn,ann@example.org,Oslo,10\nBob,bob@example.org,Rome,20\n");
			nut.TopTable.TableName = "new";
			OutsourceLoader.Create(nut, true, null).Load(true);
			SaveOutsource(nut, "NewCustomers");
			BulkOpStep create = Step(BulkOpStepKind.CreateFish, table: "new");
			create.TypeName = "BULK.cust";
			create.ColumnMap = new List<BulkOpMapping> { new BulkOpMapping("name", "name"), new BulkOpMapping("mail", "email"),
				new BulkOpMapping("town", "city"), new BulkOpMapping("amount", "amount") };
			// The data source is the outsource's table new, so each CSV row becomes a new cust
			// record.
			Controller(new NutDataSource(NutDataSourceKind.Outsource, "new", new NutBase.UsedNut("BULK.NewCustomers"))).DoOperation(null, create, null);
			Assert.Equal(new[] { new object[] { "Ann", "ann@example.org", "Oslo", 10 }, new object[] { "Bob", "bob@example.org", "Rome", 20 } }, Customers());

			BulkOpController c = Controller(AllCustomers);
			BulkOpStep truncate = Step(BulkOpStepKind.Massage, column: "BULK.cust.city");
			truncate.MassageKind = MassageKind.Truncate;
			// Cities are cut to one letter in the controller's rows only; the modify step then
			// writes them to the records, so Oslo becomes O and Rome becomes R.
			truncate.IntArg1 = 1;
			c.DoOperation(null, truncate, null);
			BulkOpStep modify = Step(BulkOpStepKind.ModifyFish);
			modify.TypeName = "BULK.cust";
			// Still exactly two records afterwards, so the key mapping updates the existing
			// records instead of adding new ones.
			modify.ColumnMap = new List<BulkOpMapping> { new BulkOpMapping("BULK.cust.key", "key"), new BulkOpMapping("BULK.cust.city", "city") };
			c.DoOperation(null, modify, null);
			Assert.Equal(new[] { "O", "R" }, Customers().Select(r => r[2]));

			FishnetNut inRome = new FishnetNut();
			inRome.Name = "InRome";
			FishnetBuilder b = new FishnetBuilder("BULK.cust");
			// The fishnet keeps records whose city equals R, which after the modify step is Bob
			// alone.
			b.FilterEquals(0, "BULK.cust.city", "R", null);
			inRome.Content = b.Fishnet;
			inRome.Save(pond);
			BulkOpStep delete = Step(BulkOpStepKind.DeleteFish);
			delete.TypeName = "BULK.cust";
			// The delete step reads the fishnet as its data source, so only the rows it catches
			// are removed.
			Controller(new NutDataSource(NutDataSourceKind.Fishnet, "BULK.cust", new NutBase.UsedNut("BULK.InRome"))).DoOperation(null, delete, null);
			Assert.Equal(new[] { "Ann" }, Customers().Select(r => r[0]));
		}

		/// <summary>
		/// Starts Debian's aiosmtpd on a free loopback port, writing the mails it receives into
		/// a Maildir folder, runs action with the port and returns the texts of the mails.
		/// </summary>
		private List<string> Mails(Action<int> action)
		{
			// Port 0 lets the system choose a free loopback port; the listener is stopped at once
			// so that the server can bind that port.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			string maildir = Path.Combine(dir, "mail");
			ProcessStartInfo psi = new ProcessStartInfo("/usr/bin/python3",
				"-m aiosmtpd -n -l 127.0.0.1:" + port + " -c aiosmtpd.handlers.Mailbox " + maildir) { UseShellExecute = false };
			using (Process server = Process.Start(psi))
			{
				try
				{
					// Polls until the server accepts a connection: up to 101 attempts 100 ms
					// apart, after which the last SocketException is rethrown.
					for (int i = 0; ; i++)
					{
						try { new TcpClient("127.0.0.1", port).Close(); break; }
						catch (SocketException) { if (i == 100) throw; System.Threading.Thread.Sleep(100); }
					}
					action(port);
				}
				finally
				{
					// Kill runs even when action throws, so no server outlives the test.
					server.Kill();
				}
			}
			// New mails land in the Maildir's new subfolder. Sorting by their full text gives an
			// order that does not depend on file names.
			return Directory.GetFiles(Path.Combine(maildir, "new")).Select(File.ReadAllText).OrderBy(m => m).ToList();
		}

		[Fact]
		public void EmailStepSendsOneMergedMailPerRowThroughTheServerInTheFormsSettings()
		{
			SeedCustomers();
			string oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
			// Settings are read from the local application data folder, which under Mono follows
			// XDG_DATA_HOME. Pointing it at dir makes the ini file written below the one used; the
			// finally block restores the old value.
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
			try
			{
				List<string> said = null;
				List<string> mails = Mails(port => {
					File.WriteAllText(Path.Combine(dir, "AxisbaseEmail.ini"), "from=shop@example.org\nsmtp=127.0.0.1:" + port + "\n");
					BulkOpController c = Controller(AllCustomers);
					c.DoOperation(null, Step(BulkOpStepKind.Massage, column: "BULK.cust.name"), null);
					// The recipient comes from the email column. The template's first line becomes
					// the subject and the rest the body, as the Subject and Dear asserts show.
					BulkOpStep mail = Step(BulkOpStepKind.Email, column: "BULK.cust.email", read: Write("mail.txt", "Hello #BULK.cust.name#\nDear #BULK.cust.name#, you owe #BULK.cust.amount#.\n"));
					bool clicked = false;
					said = Answering(() => c.DoOperation(null, mail, null), f => {
						// clicked lets the send happen once. On later ticks the BulkEmailForm is
						// passed over, so the message the send shows reaches the MessageForm
						// branch.
						if (!(f is BulkEmailForm) || clicked) return false;
						clicked = true;
						// BeginInvoke posts the click to run after this tick returns, not inside
						// it.
						f.BeginInvoke((Action)Find<Button>(f, "eSend").PerformClick);
						return true;
					});
				});

				// One mail per row: two customers give two mails.
				Assert.Equal(new[] { "2 emails sent." }, said);
				Assert.Equal(2, mails.Count);
				Assert.Contains("Subject: Hello Ann", mails[0]);
				Assert.Contains("To: ann@example.org", mails[0]);
				Assert.Contains("From: shop@example.org", mails[0]);
				Assert.Contains("Dear Ann, you owe 10.", mails[0]);
				Assert.Contains("Subject: Hello Bob", mails[1]);
				Assert.Contains("Dear Bob, you owe 20.", mails[1]);
			}
			finally
			{
				Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
			}
		}

		[Fact]
		public void UserDefinedStepCallsTheCodeNutMethodWithPondParametersAndData()
		{
			SeedCustomers();
			SaveCode("Steps", "using System.IO; using Alrivio.Data; using Alrivio.Util; namespace Ops { public class Count { " +
				"public static void Rows(AxPond p, AxParameterShed s, AxDataSet d) { File.WriteAllText(@\"" + Path.Combine(dir, "count.txt") +
				"\", p.AxisID + \" \" + d.Tables[\"BULK.cust\"].Rows.Count); } } }");
			// With no table the step is given the whole data set. OtherNut names the code nut and
			// the argument names the method.
			BulkOpStep step = Step(BulkOpStepKind.UserDefined, table: null, arg: "Ops.Count.Rows");
			step.OtherNut = "BULK.Steps";

			List<string> said = Answering(() => Controller(AllCustomers).DoOperation(null, step, null));
			Assert.Contains("Do you trust the author?", said.Single());
			// Traced: AxisID BULK and the two seeded rows give "BULK 2".
			Assert.Equal("BULK 2", File.ReadAllText(Path.Combine(dir, "count.txt")));
		}

		[Fact]
		public void BulkOpWindowRunsAllStepsPausingForReviewAndRunsSelectedStepsInDraggedOrder()
		{
			SeedCustomers();
			BulkOpNut op = new BulkOpNut();
			op.Name = "Tidy";
			op.DataSource = AllCustomers;
			string export = Path.Combine(dir, "export.txt");
			op.Steps.Add(Step(BulkOpStepKind.Massage, column: "BULK.cust.name"));
			op.Steps.Add(Step(BulkOpStepKind.UserReview));
			op.Steps.Add(Step(BulkOpStepKind.Export, write: export, arg: "txt"));
			op.Save(pond);
			NutGroup opened = new NutGroup(pond);
			mdi = new Form { IsMdiContainer = true };
			mdi.Show();
			BulkOpForm form = new BulkOpForm();
			form.Execute(NutEditingContext.ResultsFirst, opened, opened.GetNut("BULK", "Tidy", typeof(BulkOpNut)), mdi, null, null, null, null);

			// Run All stops at the review step: the massage has run but the export has not, and
			// the window shows its paused panel on the preview tab.
			Find<Button>(form, "eRunAll").PerformClick();
			Assert.False(File.Exists(export));
			Assert.True(Find<Panel>(form, "ePausedForPreviewPanel").Visible);
			Assert.Equal("ePreviewPage", Find<TabControl>(form, "eTabs").SelectedTab.Name);
			// Continue runs the remaining export step.
			List<string> said = Answering(Find<Button>(form, "eContinue").PerformClick);
			Assert.Equal(new[] { "Processing complete" }, said);
			Assert.Contains(",Ann,", File.ReadAllText(export));

			ListView steps = Find<ListView>(form, "eStepList");
			foreach (ListViewItem item in steps.Items)
				item.Selected = item.Index == 2;
			// OnDragDrop is protected, so it is invoked by reflection. Its data uses the
			// DragAndDropListView type name as format and the list itself as value. Dropped at
			// point 0,0, the selected step moves to the front, as the asserted order shows.
			typeof(Control).GetMethod("OnDragDrop", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(steps,
				new object[] { new DragEventArgs(new DataObject(typeof(DragAndDropListView).FullName, steps), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move) });
			BulkOpNut reordered = (BulkOpNut)form.Nut;
			Assert.Equal(new[] { BulkOpStepKind.Export, BulkOpStepKind.Massage, BulkOpStepKind.UserReview }, reordered.Steps.Select(st => st.Kind).ToArray());
			// The export file is deleted so that its reappearance shows the selected run wrote it.
			File.Delete(export);
			Assert.Equal(new[] { "Processing complete" }, Answering(Find<Button>(form, "eRunSelected").PerformClick));
			Assert.True(File.Exists(export));
			form.Dispose();
		}
	}
}
