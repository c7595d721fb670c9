/*
 * Drives the report designer, the report viewer and the label printer against a local SHOP pond
 * holding 100 persons, P00 to P99, with cities C0 to C99. Printing goes to the default printer,
 * and PrintToPdf waits for the new PDF that queue writes; the tests then read it back with pdfinfo
 * and pdftotext. The test itself is blocked inside the call that opens a modal dialog, so the
 * print dialog and parameter prompts are answered by the Answering timer. Private controls of the
 * forms are reached by field name through Field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Alrivio.Data;
using Alrivio.Forms;
using Alrivio.Util;
using Xunit;

namespace Alrivio.Tests
{
	/// <summary>
	/// Reports (design, view, print) and label printing on SHOP with person(name, city). Printing
	/// goes to the default printer, which must be the cups-pdf queue (see README): the tests read
	/// the PDF files it writes with poppler's pdfinfo and pdftotext. The forms need a display.
	/// </summary>
	public class ReportTests : IDisposable
	{
		private readonly string dir;
		private readonly AxLocalPond pond;
		private readonly Form mdi;

		public ReportTests()
		{
			dir = Path.Combine(Path.GetTempPath(), "reports" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// The pond file lives in the per-test folder that Dispose deletes.
			pond = new AxLocalPond(Path.Combine(dir, "SHOP.alrivio"), false);
			AxProposedCompoundType person = new AxProposedCompoundType();
			person.Name = "person";
			person.Properties.Add(new AxProperty("name", "string", "name", "", 0, 50, false));
			person.Properties.Add(new AxProperty("city", "string", "city", "", 0, 50, false));
			pond.AddType(person);
			for (int i = 0; i < 100; i++)
			{
				Hashtable fish = new Hashtable();
				fish["name"] = "P" + i.ToString("00");
				fish["city"] = "C" + i;
				// Saved one at a time, in order, so the tests can expect P00 first and P99 last.
				pond.SaveFishMulti(pond.GetLocalAxisType("person"), new Hashtable[] { fish });
			}
			// A shown MDI container, passed to each form as its parent window.
			mdi = new Form();
			mdi.IsMdiContainer = true;
			mdi.Show();
		}

		public void Dispose()
		{
			mdi.Dispose();
			pond.Close();
			// Deletion errors are ignored so a file still held open does not fail the test.
			try { Directory.Delete(dir, true); } catch { }
		}

		private static T Field<T>(object o, string name)
		{
			// GetField returns null for an unknown name, so a renamed field shows up here as a
			// NullReferenceException.
			return (T)o.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o);
		}

		private static IEnumerable<Control> All(Control parent)
		{
			// Pre-order, depth-first and lazy: a control comes before its children.
			foreach (Control c in parent.Controls)
			{
				yield return c;
				foreach (Control inner in All(c))
					yield return inner;
			}
		}

		/// <summary>
		/// Runs action while a timer answers the dialogs it opens: Mono's print dialog gets the
		/// page range (when given) and OK, the parameter resolver gets answer in its first box.
		/// </summary>
		private static void Answering(Action action, string answer = null, int fromPage = 0, int toPage = 0)
		{
			using (Timer t = new Timer())
			{
				// A WinForms timer ticks on the UI thread only while messages are pumped, so it
				// fires while action sits in a modal dialog's message loop.
				t.Interval = 200;
				t.Tick += delegate {
					// Copied to a list first because clicking OK closes forms and changes
					// OpenForms during the loop.
					foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
					{
						if (!f.Visible) continue;
						// Ampersands are mnemonic markers, so "&OK" also matches.
						Button ok = All(f).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == "OK");
						if (f is ResolverForm)
						{
							All(f).OfType<DevExpress.XtraEditors.TextEdit>().First().Text = answer;
							ok.PerformClick();
						}
						else if (ok != null && All(f).OfType<RadioButton>().Any(r => r.Text.Replace("&", "") == "Pages"))
						{
							// With fromPage 0 the dialog keeps its default range and only OK is
							// clicked.
							if (fromPage > 0)
							{
								RadioButton pages = All(f).OfType<RadioButton>().First(r => r.Text.Replace("&", "") == "Pages");
								pages.Checked = true;
								// The two boxes beside the Pages button, sorted left to right so
								// the first holds the start page.
								TextBox[] range = pages.Parent.Controls.OfType<TextBox>().OrderBy(b => b.Left).ToArray();
								range[0].Text = fromPage.ToString();
								range[1].Text = toPage.ToString();
							}
							ok.PerformClick();
						}
					}
				};
				t.Start();
				action();
			}
		}

		/// <summary>The folder cups-pdf writes into, from its "Out" setting, for this user.</summary>
		private static string PdfFolder()
		{
			string line = File.ReadAllLines("/etc/cups/cups-pdf.conf").Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith("Out "));
			// Without an Out line the folder falls back to the per-user spool path; its
			// placeholders are filled in below.
			string folder = line == null ? "/var/spool/cups-pdf/${USER}" : line.Substring(4).Trim();
			// The sixth field of the user's passwd line is the home folder.
			string home = File.ReadAllLines("/etc/passwd").Select(l => l.Split(':')).First(f => f[0] == Environment.UserName)[5];
			return folder.Replace("${HOME}", home).Replace("${USER}", Environment.UserName);
		}

		/// <summary>Runs print and returns the PDF file that the printer writes for it.</summary>
		private static string PrintToPdf(Action print)
		{
			string folder = PdfFolder();
			// Files already present are remembered so only the one made by this print counts.
			HashSet<string> before = new HashSet<string>(Directory.Exists(folder) ? Directory.GetFiles(folder, "*.pdf") : new string[0]);
			print();
			// Polls up to 600 times at 100 ms, about a minute, before giving up.
			for (int i = 0; i < 600; i++)
			{
				string made = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.pdf").FirstOrDefault(p => !before.Contains(p)) : null;
				// A file still being written gives no Pages line from pdfinfo, so it is returned
				// only once readable.
				if (made != null && Poppler("pdfinfo", made).Contains("Pages:"))
					return made;
				System.Threading.Thread.Sleep(100);
			}
			throw new Exception("no PDF appeared in " + folder);
		}

		private static string Poppler(string tool, params string[] args)
		{
			// Each argument is quoted so paths with spaces stay one argument.
			ProcessStartInfo psi = new ProcessStartInfo(tool, string.Join(" ", args.Select(a => "\"" + a + "\"")));
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			using (Process p = Process.Start(psi))
			{
				// Standard output is read to the end before waiting, so a large output cannot fill
				// the pipe and block the tool.
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return output;
			}
		}

		private static int PageCount(string pdf)
		{
			// Takes the number after "Pages:" in pdfinfo's report.
			return int.Parse(Regex.Match(Poppler("pdfinfo", pdf), @"Pages:\s+(\d+)").Groups[1].Value);
		}

		private static string PageText(string pdf, int page)
		{
			// The same page is given as first and last, and "-" sends the text to standard output.
			return Poppler("pdftotext", "-f", page.ToString(), "-l", page.ToString(), pdf, "-");
		}

		private static List<string> Names(string text)
		{
			// Whole-word P plus two digits, so person names match and cities such as C4 do not.
			return Regex.Matches(text, @"\bP\d\d\b").Cast<Match>().Select(m => m.Value).ToList();
		}

		/// <summary>A report of all persons in a nested list, with the "title" parameter on every page.</summary>
		private ReportNut SavedRoster()
		{
			ListNut people = new ListNut();
			people.Repeater = new Band();
			people.Repeater.Cells.Add(new CellData { Col = "SHOP.person.name", Width = 100 });
			people.Repeater.Cells.Add(new CellData { Col = "SHOP.person.city", GridX = 1, Width = 100 });
			// AllOfOneType with no used nut lists every person.
			people.DataSource = new NutDataSource(NutDataSourceKind.AllOfOneType, "SHOP.person", (NutBase.UsedNut)null);
			ReportNut report = new ReportNut();
			report.Name = "Roster";
			// Width and height in hundredths of an inch.
			report.PaperSize = new PaperSize("A4", 827, 1169);
			report.Parameters = new AxParameterShed();
			report.Parameters.Add(new AxParameter("title", "Title", false, false, AxPrimitive.STRING, null, null), false, true);
			// The title parameter sits in the template band, which the view test expects on each
			// printed page.
			report.TemplateBand.Cells.Add(new CellParam { ParamName = "title", Width = 300 });
			// The nest embeds the people list in the stretch band; the view test expects 100
			// persons to take 2 pages.
			CellNest nest = new CellNest { MinLines = 8, Width = 400 };
			nest.Hyperlink = new Hyperlink();
			nest.Hyperlink.Target = new NutBase.UsedNut(people);
			report.StretchBand.Cells.Add(nest);
			report.Save(pond);
			return report;
		}

		private ReportViewForm View(NutGroup group)
		{
			ReportViewForm view = new ReportViewForm();
			// ResultsOnly, with no window manager, help, arguments or link.
			view.Execute(NutEditingContext.ResultsOnly, group, group.GetNut(pond.AxisID, "Roster", typeof(ReportNut)), mdi, null, null, null, null);
			return view;
		}

		[Fact]
		public void ReportDesignTakesPaperFromThePrinterAndKeepsBandsOrientationAndMargins()
		{
			ReportNut report = new ReportNut();
			report.Name = "Sheet";
			report.Save(pond);
			NutGroup group = new NutGroup(pond);
			ReportEditForm edit = new ReportEditForm();
			edit.Execute(NutEditingContext.DesignFirst, group, group.GetNut(pond.AxisID, "Sheet", typeof(ReportNut)), mdi, null, null, null, null);
			DevExpress.XtraEditors.ComboBoxEdit paper = Field<DevExpress.XtraEditors.ComboBoxEdit>(edit, "ePaperSize");
			// The A5 size as the printer reports it, to compare with what the designer saves.
			PaperSize a5 = new PrintDocument().PrinterSettings.PaperSizes.Cast<PaperSize>().First(p => p.PaperName == "A5");

			// The combo is filled from the printer's paper sizes, so A5 must be listed.
			Assert.Contains("A5", Enumerable.Range(0, paper.Properties.Items.Count).Select(i => paper.Properties.Items[i].ToString()));
			paper.Text = "A5";
			Field<DevExpress.XtraEditors.CheckEdit>(edit, "eLandscape").Checked = true;
			Field<BandEditPanel>(edit, "eTemplateBand").AddCell(new CellStaticText { Text = "Head" }, true, true);
			Field<BandEditPanel>(edit, "eStretchBand").AddCell(new CellStaticText { Text = "Body" }, true, true);
			Assert.True(edit.SaveNut());
			edit.Dispose();

			ReportNut back = (ReportNut)new NutGroup(pond).GetNut(pond.AxisID, "Sheet", typeof(ReportNut));
			// The saved size must carry the printer's A5 dimensions, not only the name, and
			// landscape must survive the round trip.
			Assert.Equal(new object[] { "A5", a5.Width, a5.Height, true }, new object[] { back.PaperSize.PaperName, back.PaperSize.Width, back.PaperSize.Height, back.Landscape });
			// No margins were set, so these are the values the report keeps by default.
			Assert.Equal(new[] { 100, 100, 100, 100 }, new[] { back.Margins.Left, back.Margins.Right, back.Margins.Top, back.Margins.Bottom });
			Assert.Equal("Head", ((CellStaticText)back.TemplateBand.Cells[0]).Text);
			Assert.Equal("Body", ((CellStaticText)back.StretchBand.Cells[0]).Text);
		}

		[Fact]
		public void ReportViewTakesParametersAndPrintsItsPagesWithTheData()
		{
			SavedRoster();
			ReportViewForm view = View(new NutGroup(pond));
			LinkLabel enter = All(view).OfType<LinkLabel>().First(l => l.Name == "eEnterParams");
			// OnLinkClicked is protected, so it is called by reflection to act as a click; the
			// resolver form that opens gets "Team roster" for the title.
			Answering(() => typeof(LinkLabel).GetMethod("OnLinkClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.Invoke(enter, new object[] { new LinkLabelLinkClickedEventArgs(enter.Links[0]) }), "Team roster");

			Assert.Equal("2 Pages", All(view).First(c => c.Name == "eNPages").Text);
			// Answering with no page range clicks OK in the print dialog, so all pages print.
			string pdf = PrintToPdf(() => Answering(All(view).OfType<Button>().First(b => b.Name == "ePrint").PerformClick));
			Assert.Equal(2, PageCount(pdf));
			string page1 = PageText(pdf, 1), page2 = PageText(pdf, 2);
			Assert.Contains("Team roster", page1);
			Assert.Contains("Team roster", page2);
			List<string> names = Names(page1).Concat(Names(page2)).ToList();
			// Joined over both pages, the names must be all 100, each once and in order; a row
			// lost or repeated at the page break would fail this.
			Assert.Equal(Enumerable.Range(0, 100).Select(i => "P" + i.ToString("00")), names);	// each once, in order
			Assert.Equal(new[] { "P00", "P99" }, new[] { Names(page1).First(), Names(page2).Last() });
			view.Dispose();
		}

		[Fact]
		public void PrintingAPageRangePrintsOnlyThosePages()
		{
			SavedRoster();
			ReportViewForm view = View(new NutGroup(pond));
			// Page range 2 to 2.
			string pdf = PrintToPdf(() => Answering(All(view).OfType<Button>().First(b => b.Name == "ePrint").PerformClick, null, 2, 2));

			Assert.Equal(1, PageCount(pdf));
			// The second page holds the end of the list, so P99 comes last and P00 is absent.
			Assert.Equal("P99", Names(PageText(pdf, 1)).Last());
			Assert.DoesNotContain("P00", Names(PageText(pdf, 1)));
			view.Dispose();
		}

		[Fact]
		public void LabelRunFromAGivenRowPutsTheChosenRecordsOnTheRightLabels()
		{
			LabelPrintNut labels = new LabelPrintNut();
			labels.Name = "Badges";
			labels.PaperSize = new PaperSize("A4", 827, 1169);
			labels.DataSource = new NutDataSource(NutDataSourceKind.AllOfOneType, "SHOP.person", (NutBase.UsedNut)null);
			labels.LabelBand.Cells.Add(new CellData { Col = "SHOP.person.name", Width = 100 });
			labels.LabelBand.Cells.Add(new CellData { Col = "SHOP.person.city", GridY = 1, Width = 100 });
			LabelPrintEditForm form = new LabelPrintEditForm();
			form.Execute(NutEditingContext.DesignFirst, new NutGroup(pond), labels, mdi, null, null, null, null);
			TabControl tabs = Field<TabControl>(form, "eTabs");
			// Switching to the print page loads the records with all of them chosen.
			tabs.SelectedTab = Field<TabPage>(form, "ePrintPage");	// loads the records, all chosen
			Field<NumericUpDown>(form, "eStartRow").Value = 11;	// the last row of the 3 x 11 sheet
			Field<CheckBox>(form, "ePreview").Checked = false;
			CheckedListBox chosen = Field<CheckedListBox>(form, "ePreviewList");
			// Items show as name/city.
			string[] wanted = { "P04/C4", "P05/C5", "P17/C17", "P50/C50" };
			for (int i = 0; i < chosen.Items.Count; i++)
				if (!wanted.Contains(chosen.Items[i].ToString()))
					chosen.SetItemChecked(i, false);
			// Lets queued messages run so the form updates its paper count after the unchecks.
			Application.DoEvents();

			// Three labels fit on row 11 of the first sheet, and the fourth starts a second sheet.
			Assert.Equal("2", Field<Label>(form, "ePaperCountLabel").Text);
			string pdf = PrintToPdf(() => Answering(Field<Button>(form, "ePrint").PerformClick));
			Assert.Equal(2, PageCount(pdf));
			// Labels are 250 x 100 hundredths of an inch from a 25 margin, 0.72 points to the hundredth:
			// each name is placed as column,row on its page.
			Func<string, int, int> slot = (points, size) => (int)((double.Parse(points, CultureInfo.InvariantCulture) / 0.72 - 25) / size);
			List<string> placed = new List<string>();
			// With -bbox each word comes with its box; splitting on "<page " and skipping the head
			// gives one piece per page.
			foreach (string page in Poppler("pdftotext", "-bbox", pdf, "-").Split(new[] { "<page " }, StringSplitOptions.None).Skip(1))
			{
				placed.Add("page");
				// Captures xMin, yMin and the word for each person name.
				foreach (Match m in Regex.Matches(page, @"xMin=""([\d.]+)"" yMin=""([\d.]+)""[^>]*>(P\d\d)<"))
					placed.Add(m.Groups[3].Value + "@" + slot(m.Groups[1].Value, 250) + "," + slot(m.Groups[2].Value, 100));
			}
			// Last row of page 1 across all three columns, then the first slot of page 2.
			Assert.Equal(new[] { "page", "P04@0,10", "P05@1,10", "P17@2,10", "page", "P50@0,0" }, placed);
			form.Dispose();
		}
	}
}
