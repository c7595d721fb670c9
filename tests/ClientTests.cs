/*
 * Drives the client program against real pond files in a temporary folder. Program.OpenPond opens
 * or creates each file, with scripted replies standing in for its prompts. A MainWindow shown over
 * the pond then receives commands, either as method calls or as menu clicks whose dialogs a timer
 * answers. Each pond and window opened is recorded, so Dispose can dispose the windows, close
 * ponds the test left open and remove the folder. Reopening a file after ClosePond checks that a
 * command's effect was written to the file and not only held in memory.
 */
extern alias client;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Axis.Launchpad;
using client::Alrivio.Application;
using Alrivio.Data;
using Alrivio.Forms;
using Alrivio.Util;
using Xunit;

namespace Alrivio.Tests
{
	/// <summary>
	/// The client program: its start, and the main window's commands, driven with the answers a
	/// user would give.
	/// </summary>
	[Collection("WinForms")]
	public class ClientTests : IDisposable
	{
		/// <summary>
		/// The folder name contains a space, so every path handed to OpenPond goes through the '?'
		/// replacement.
		/// </summary>
		private string dir = Path.Combine(Path.GetTempPath(), "client test " + Guid.NewGuid().ToString("N"));
		private List<AxPond> ponds = new List<AxPond>();
		private List<MainWindow> windows = new List<MainWindow>();

		public ClientTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			// Windows are disposed first and ponds a test already closed are skipped; the folder
			// is removed last, once every pond is closed.
			foreach (MainWindow w in windows)
				w.Dispose();
			foreach (AxPond p in ponds)
				if (!p.Closed)
					Program.ClosePond(p);
			Directory.Delete(dir, true);
		}

		private static Program.Asker answers(params string[] replies)
		{
			// Replies are handed out in order, whatever the caption or prompt. A prompt beyond
			// them dequeues from an empty queue, which throws and fails the test.
			Queue<string> q = new Queue<string>(replies);
			return delegate(string caption, string prompt, bool secret) { return q.Dequeue(); };
		}

		private AxPond newPond(string fileName, string axisID)
		{
			// The file argument is F followed by the path with spaces written as '?'; the single
			// reply answers the ID prompt.
			AxPond pond = Program.OpenPond(new string[] { "F" + Path.Combine(dir, fileName).Replace(' ', '?') }, answers(axisID));
			ponds.Add(pond);
			return pond;
		}

		private MainWindow window(AxPond pond)
		{
			MainWindow w = new MainWindow(pond);
			windows.Add(w);
			w.Show();
			return w;
		}

		private static NutGroupItem listed(MainWindow w, NutType type, string name)
		{
			// A linear search by short name that returns null when the nut is absent, which the
			// delete test relies on.
			foreach (NutGroupItem it in w.ListedNuts(type))
				if (it.Name == name)
					return it;
			return null;
		}

		private static void save(MainWindow w, NutBase nut, string name)
		{
			// What NutFormBase.SaveNut does once the user has named the nut and chosen its pond.
			nut.Name = name;
			nut.Save(w.Group.MainPond);
			w.Group.NotifyChangedNut(nut, w.Group.MainPond.AxisID);
		}

		[Fact]
		public void StartOnNewFileCreatesItAndWritesNotice()
		{
			string path = Path.Combine(dir, "new file.alrivio");
			string[] args = { "F" + path.Replace(' ', '?') };
			// The first reply is not taken as the ID; the pond gets NEWDB from the second.
			AxPond pond = Program.OpenPond(args, answers("not valid", "NEWDB"));
			ponds.Add(pond);
			Assert.True(File.Exists(path));
			Assert.Equal("NEWDB", pond.AxisID);

			// The launcher finds the notice in the local application data folder (XDG_DATA_HOME
			// under Mono) and lists the file among its recent files.
			string oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
			try
			{
				Program.WriteNotice(Program.NoticeLine(args, pond));
				using (MainForm launcher = new MainForm())
					Assert.Contains("NEWDB (" + path + ")", linkTexts(launcher));
			}
			finally
			{
				Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
			}

			Program.ClosePond(pond);
			// No replies: reopening the existing file must not prompt, or the empty queue throws.
			pond = Program.OpenPond(args, answers());
			ponds.Add(pond);
			Assert.Equal("NEWDB", pond.AxisID);
		}

		[Fact]
		public void TypeCommandsDefineChangeRenameAndDelete()
		{
			AxPond pond = newPond("types.alrivio", "TYPES");
			MainWindow w = window(pond);
			w.AddType("person", "", new List<AxProperty> { new AxProperty("name", "string", "Name", "") });
			// The confirmation delegate answers yes to any question ChangeType asks.
			w.ChangeType("person", new List<AxProperty> { new AxProperty("name", "string", "Name", ""), new AxProperty("age", "int32", "Age", "") },
				delegate(string question) { return true; });

			List<string> names = new List<string>();
			foreach (AxFieldInfo f in pond.GetFieldInfo(pond.GetLocalAxisType("person")))
				names.Add(f.Name + ":" + f.Property.TypeName);
			Assert.Contains("name:string", names);
			Assert.Contains("age:int32", names);
			Assert.Contains("TYPES.person", w.ListedTypes());
			Assert.Contains("TYPES.^form", w.ListedTypes());

			w.RenameType("person", "member");
			Assert.Contains("TYPES.member", w.ListedTypes());
			w.DeleteType("member");
			Assert.Null(pond.GetLocalAxisType("member"));
			Assert.DoesNotContain("TYPES.member", w.ListedTypes());
		}

		[Fact]
		public void NewTypeMenuDefinesAReferenceToALocalTypeWithADisplayType()
		{
			AxPond pond = newPond("reference.alrivio", "REF");
			MainWindow w = window(pond);
			w.AddType("customer", "", new List<AxProperty> { new AxProperty("name", "string", "Name", "") });
			pond.DisplayTypes.Save(new SysDisplayType { Name = "money", ControlString = "n:2" });
			ToolStripMenuItem types = (ToolStripMenuItem)w.MainMenuStrip.Items[2];
			// Answers run in the order the dialogs open: the name prompt, then the type dialog,
			// then the property dialog that eNewProp opens, and finally OK in the type dialog.
			answering(delegate { types.DropDownItems[1].PerformClick(); },	// New type...
				delegate(Form f) { f.Controls.Find("eText", true)[0].Text = "order"; ((Button)f.Controls.Find("eOK", true)[0]).PerformClick(); },
				delegate(Form f) { ((Button)f.Controls.Find("eNewProp", true)[0]).PerformClick(); },
				delegate(Form f) {
					f.Controls.Find("eDesc", true)[0].Text = "Customer";
					f.Controls.Find("eName", true)[0].Text = "customer";
					((DevExpress.XtraEditors.ComboBoxEdit)f.Controls.Find("eRef", true)[0]).SelectedIndex = 1;	// Reference to
					DevExpress.XtraEditors.ComboBoxEdit type = (DevExpress.XtraEditors.ComboBoxEdit)f.Controls.Find("eType", true)[0];
					type.SelectedIndex = type.Properties.Items.IndexOf("customer");
					DevExpress.XtraEditors.ComboBoxEdit display = (DevExpress.XtraEditors.ComboBoxEdit)f.Controls.Find("eDisplayType", true)[0];
					display.SelectedIndex = display.Properties.Items.IndexOf("money");
					((Button)f.Controls.Find("eOK", true)[0]).PerformClick();
				},
				delegate(Form f) { ((Button)f.Controls.Find("eOK", true)[0]).PerformClick(); });

			AxProperty customer = pond.GetFieldInfo(pond.GetLocalAxisType("order")).Find(delegate(AxFieldInfo f) { return f.Name == "customer"; }).Property;
			// The new property refers to customer and is shown with the money display type.
			Assert.Equal(new object[] { true, "customer", "money" }, new object[] { customer.IsReference, customer.TypeName, customer.DisplayTypeName });
		}

		/// <summary>
		/// Runs action while a timer hands the topmost modal form to each answer in turn. An answer
		/// that fails, or a dialog left when the answers are given, closes the dialogs and fails.
		/// </summary>
		private static void answering(MethodInvoker action, params Action<Form>[] answers)
		{
			Queue<Action<Form>> q = new Queue<Action<Form>>(answers);
			// busy stays true from posting an answer until it starts to run, so a tick in between
			// does not hand out the next answer.
			bool busy = false;
			// last is the dialog answered most recently. While it is still open and no answers are
			// left, ticks wait for it to close instead of calling it unexpected.
			Form last = null;
			Exception failure = null;
			using (Timer t = new Timer())
			{
				t.Interval = 100;
				t.Tick += delegate {
					Form top = null;
					foreach (Form f in Application.OpenForms)
						if (f.Visible && f.Modal)
							top = f;
					if (busy || top == null || top == last && q.Count == 0)
						return;
					// A new dialog with no answer left is recorded and closed. Only the first
					// failure is kept, and closing the dialog lets action return.
					if (q.Count == 0)
					{
						failure = failure ?? new Exception("a dialog no answer was meant for: " + top.Text);
						top.Close();
						return;
					}
					busy = true;
					last = top;
					Action<Form> answer = q.Dequeue();
					// outside the tick, so that timers run in a dialog the answer opens
					top.BeginInvoke((MethodInvoker)delegate {
						busy = false;
						try { answer(top); }
						catch (Exception e) { failure = e; q.Clear(); top.Close(); }
					});
				};
				t.Start();
				action();
			}
			if (failure != null)
				throw new Exception("in a dialog: " + failure.Message, failure);
		}

		[Fact]
		public void NewNutIsSavedListedAndReopened()
		{
			AxPond pond = newPond("nuts.alrivio", "NUTS");
			MainWindow w = window(pond);
			NutFormBase f = w.NewNut(NutType.List);
			Assert.IsType<ListForm>(f);
			save(w, f.Nut, "people");
			f.Dispose();
			Assert.NotNull(listed(w, NutType.List, "people"));

			Program.ClosePond(pond);
			// A new pond and window over the same file, so the nut listed here must come from the
			// file; the one reply is null.
			w = window(newPond("nuts.alrivio", null));
			f = w.OpenNut(listed(w, NutType.List, "people"), NutEditingContext.DesignFirst);
			Assert.IsType<ListForm>(f);
			Assert.Equal("people", f.Nut.Name);
		}

		[Fact]
		public void DeletingAReferredNutWarns()
		{
			AxPond pond = newPond("delete.alrivio", "DEL");
			MainWindow w = window(pond);
			save(w, new FishnetNut(), "subset");
			ListNut list = new ListNut();
			list.DataSource = new NutDataSource(NutDataSourceKind.Fishnet, "DEL.person", new NutBase.UsedNut("DEL.subset"));
			save(w, list, "people");

			string question = null;
			// When the user declines, DeleteNut returns false, the question names the referring
			// list people, and subset stays listed.
			Assert.False(w.DeleteNut(listed(w, NutType.Fishnet, "subset"), delegate(string q) { question = q; return false; }));
			Assert.Contains("people", question);
			Assert.NotNull(listed(w, NutType.Fishnet, "subset"));

			Assert.True(w.DeleteNut(listed(w, NutType.Fishnet, "subset"), delegate(string q) { return true; }));
			Assert.Null(listed(w, NutType.Fishnet, "subset"));
			// Only people remains once subset is deleted.
			Assert.Single(new NutGroup(pond).GetAll());
		}

		[Fact]
		public void ExportedXmlImportsIntoNewDatabase()
		{
			AxPond pond = newPond("export.alrivio", "SOURCE");
			MainWindow w = window(pond);
			AxCompoundType person = w.AddType("person", "people", new List<AxProperty> { new AxProperty("name", "string", "Name", "", 0, 100, false), new AxProperty("age", "int32", "Age", "") });
			foreach (string name in new string[] { "Ann", "Bob" })
			{
				Hashtable fish = pond.CreateFish(person);
				fish["name"] = name;
				// Traced: both names have three letters, so each age is 30 and rows gives Ann/30
				// and Bob/30.
				fish["age"] = name.Length * 10;
				pond.SaveFish(person, fish);
			}
			// a pet refers to its owner, by key
			AxCompoundType pet = w.AddType("pet", "", new List<AxProperty> { new AxProperty("name", "string", "Name", "", 0, 100, false),
				new AxProperty("owner", "person", null, "Owner", "", true, false, 0, 0, false, 0, 0, false) });
			foreach (string[] nameOwner in new string[][] { new[] { "Rex", "Bob" }, new[] { "Tom", "Ann" } })
			{
				Hashtable fish = pond.CreateFish(pet);
				fish["name"] = nameOwner[0];
				// The owner field gets the key of the person with that name, found with Select on
				// the caught table.
				fish["owner"] = pond.CatchFish("person", 100, null).Tables[0].Select("[SOURCE.person.name] = '" + nameOwner[1] + "'")[0]["SOURCE.person.key"];
				pond.SaveFish(pet, fish);
			}
			save(w, new FishnetNut(), "subset");
			ListNut list = new ListNut();
			list.DataSource = new NutDataSource(NutDataSourceKind.Fishnet, "SOURCE.person", new NutBase.UsedNut("SOURCE.subset"));
			list.Repeater = new Band();
			list.Repeater.Cells.AddRange(new CellBase[] { new CellPrompt { Col = "SOURCE.person.name" }, new CellData { Col = "SOURCE.person.name" }, new CellData { DisplayExpr = "#SOURCE.person.age + 1" } });
			save(w, list, "people");
			string xml = Path.Combine(dir, "export.xml");
			w.ExportXml(xml);

			AxPond copy = newPond("import.alrivio", "COPY");
			MainWindow wc = window(copy);
			List<string> errors = new List<string>();
			Assert.Equal(4, wc.ImportXml(xml, errors));
			Assert.Empty(errors);

			Assert.Equal(pond.GetLocalTypeNames(false), copy.GetLocalTypeNames(false));
			AxCompoundType copied = copy.GetLocalAxisType("person");
			Assert.Equal("people", copied.Comment);
			Assert.Equal(pond.GetFieldInfo(person).Count, copy.GetFieldInfo(copied).Count);
			Assert.Equal(rows(pond, "person"), rows(copy, "person"));
			NutGroupItem[] nuts = new NutGroup(copy).GetAll();
			// Imported nut names take the copy's ID, COPY, in place of SOURCE.
			Assert.Equal(new string[] { "COPY.people", "COPY.subset" }, Array.ConvertAll(nuts, delegate(NutGroupItem it) { return it.FullName; }));
			// The nuts and their cells point at the database they were imported into.
			ListNut people = (ListNut)wc.Group.GetNut(nuts[0], null);
			Assert.True(people.TraverseReferences("COPY.subset", null, false));
			// The prompt cell shows its column in brackets, the data cell its column name, and the
			// expression cell its text after an = sign, each now under COPY.
			Assert.Equal(new[] { "[COPY.person.name]", "COPY.person.name", "=#COPY.person.age + 1" }, people.Repeater.Cells.ConvertAll(c => c.ToString()));
			// Each pet refers to the same owner as before.
			List<string> owners = new List<string>();
			foreach (DataRow r in copy.CatchFish("pet", 100, null).Tables[0].Rows)
				owners.Add(r["COPY.pet.name"] + ":" + copy.LoadFish(copied, (int)r["COPY.pet.owner"])["name"]);
			owners.Sort();
			Assert.Equal(new[] { "Rex:Bob", "Tom:Ann" }, owners);
		}

		private static List<string> linkTexts(Control parent)
		{
			List<string> texts = new List<string>();
			foreach (Control c in parent.Controls)
			{
				if (c is LinkLabel)
					texts.Add(c.Text);
				// Recurses into every control, so LinkLabels nested inside panels are found too.
				texts.AddRange(linkTexts(c));
			}
			return texts;
		}

		private static List<string> rows(AxPond pond, string typeName)
		{
			List<string> ret = new List<string>();
			// Column names are prefixed with the pond's ID, so one helper reads both the SOURCE
			// and COPY ponds; sorting removes row order from the comparison.
			string prefix = pond.AxisID + "." + typeName + ".";
			foreach (DataRow row in pond.CatchFish(typeName, 100, null).Tables[0].Rows)
				ret.Add(row[prefix + "name"] + "/" + row[prefix + "age"]);
			ret.Sort();
			return ret;
		}
	}
}
