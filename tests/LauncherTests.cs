/*
 * Checks the launcher window's unattended work: turning notice files into recent-entry links,
 * dropping entries older than thirty days when the window closes, and building the command line it
 * starts the program with. Each test points XDG_DATA_HOME at a fresh temporary folder and writes
 * notice files or an ini file there. It then builds a MainForm and reads the link texts it shows.
 * The process-start hook is swapped for a recorder and put back afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Axis.Launchpad;
using Xunit;

namespace Alrivio.Tests
{
	/// <summary>
	/// The launcher's jobs that run without a person. Each test gets its own local application
	/// data folder (XDG_DATA_HOME under Mono), where the launcher keeps its ini file and finds
	/// notice files.
	/// </summary>
	public class LauncherTests : IDisposable
	{
		private readonly string dataDir;
		private readonly string oldDataHome;

		public LauncherTests()
		{
			// A new name for each test, so ini and notice files from one test never reach another.
			dataDir = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dataDir);
			// The variable is process-wide, so its previous value is kept for Dispose to put back.
			oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataDir);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
			Directory.Delete(dataDir, true);
		}

		/// <summary>The texts of all links the window shows.</summary>
		private static List<string> LinkTexts(Control parent)
		{
			// Walks the control tree depth-first, so links inside panels and other containers
			// count too.
			List<string> texts = new List<string>();
			foreach (Control c in parent.Controls)
			{
				if (c is LinkLabel)
					texts.Add(c.Text);
				texts.AddRange(LinkTexts(c));
			}
			return texts;
		}

		[Fact]
		public void NoticeFilesBecomeRecentEntriesAndAreDeleted()
		{
			// The sortable "s" format in the invariant culture gives the same timestamp text on
			// any locale, for the second line of each notice.
			string now = DateTime.Now.ToString("s", System.Globalization.CultureInfo.InvariantCulture);
			// The first line names the entry, the second gives the time; the test expects the file
			// to show as id and path and the connection as id and host.
			File.WriteAllText(Path.Combine(dataDir, "a.axis1notice"), "F/data/my shop.alrivio;SHOP\n" + now + "\n");
			File.WriteAllText(Path.Combine(dataDir, "b.axis1notice"), "P3569;dbhost;SALES\n" + now + "\n");
			// This one has no time line, so the test expects no link for it, yet the file must
			// still be removed.
			File.WriteAllText(Path.Combine(dataDir, "c.axis1notice"), "Fno date line;X\n");

			using (MainForm form = new MainForm())
			{
				List<string> links = LinkTexts(form);
				Assert.Contains("SHOP (/data/my shop.alrivio)", links);
				Assert.Contains("SALES (dbhost)", links);
				Assert.DoesNotContain("X (no date line)", links);
			}
			Assert.Empty(Directory.GetFiles(dataDir, "*.axis1notice"));
		}

		[Fact]
		public void EntriesOlderThan30DaysGoOnCloseAndTheRestAreReadBack()
		{
			PersistentState state = new PersistentState();
			// Exactly 30 days old is kept, while the next entry, one second older, is dropped.
			state.RecentFiles.Add(new PersistentState.File { AxisID = "KEPT", Path = "/data/kept.alrivio", LastUsed = DateTime.Today.AddDays(-30) });
			state.RecentFiles.Add(new PersistentState.File { AxisID = "OLD", Path = "/data/old.alrivio", LastUsed = DateTime.Today.AddDays(-30).AddSeconds(-1) });
			state.RecentConn.Add(new PersistentState.Connection { AxisID = "SALES", Host = "newhost", Port = "3569", LastUsed = DateTime.Now });
			state.RecentConn.Add(new PersistentState.Connection { AxisID = "SALES", Host = "oldhost", Port = "3569", LastUsed = DateTime.Today.AddDays(-40) });
			using (FileStream fs = new FileStream(Path.Combine(dataDir, "axisbase1.ini"), FileMode.Create))
				new XmlSerializer(typeof(PersistentState)).Serialize(fs, state);

			// Pruning happens on close, not on load, so OLD is still listed here.
			using (MainForm form = new MainForm())
			{
				Assert.Contains("OLD (/data/old.alrivio)", LinkTexts(form));
				// Close on a form that was never shown disposes it without raising the closing
				// events, so Show comes first to let the launcher save its pruned state.
				form.Show();
				form.Close();
			}

			using (MainForm form = new MainForm())
			{
				List<string> links = LinkTexts(form);
				Assert.Contains("KEPT (/data/kept.alrivio)", links);
				Assert.Contains("SALES (newhost)", links);
				Assert.DoesNotContain("OLD (/data/old.alrivio)", links);
				Assert.DoesNotContain("SALES (oldhost)", links);
			}
		}

		[Fact]
		public void CommandLineForFileWithSpacesAndForConnection()
		{
			List<string> started = new List<string>();
			Func<string, string, System.Diagnostics.Process> oldStart = MainForm.StartProcess;
			// StartProcess is a static hook; the stub records "path|args" and starts nothing, and
			// finally restores the real hook for other tests.
			MainForm.StartProcess = (path, args) => { started.Add(path + "|" + args); return null; };
			try
			{
				using (MainForm form = new MainForm())
				{
					form.LaunchAxisbase(false, "/data/my shop.alrivio", null, null);
					form.LaunchAxisbase(true, "dbhost", "3569", "SALES");
				}
			}
			finally
			{
				MainForm.StartProcess = oldStart;
			}
			string exe = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "axisbase1.exe");
			// The space in the file path is expected as '?', and a connection as C followed by
			// host, port and id separated by spaces.
			Assert.Equal(new[] { exe + "|F/data/my?shop.alrivio", exe + "|Cdbhost 3569 SALES" }, started);
		}
	}
}
