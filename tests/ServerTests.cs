/*
 * Integration tests that start a real server process on freshly built database files and talk to
 * it over a loopback TCP port through AxRemotePond. TestServer's constructor prepares the folder,
 * configuration and databases, starts the process and blocks until the port accepts connections;
 * Dispose stops the process and deletes the folder. ServerTests share one TestServer through the
 * xUnit class fixture, so effects such as the changed AXIS password or the listed SECOND database
 * persist across its facts. ServerStopTests build a server per fact because they stop or pause it,
 * and WaitFor polls for conditions the server makes true later.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Alrivio.Data;
using Alrivio.Server;
using Alrivio.Util;
using Xunit;

namespace Alrivio.Tests
{
	/// <summary>
	/// A server run by mono-service from bin/ on a loopback port, in a folder of its own holding a copy of
	/// the shipped configuration (pointed at this port, a backup folder and the database SHOP) and the
	/// databases SHOP and SECOND (not yet listed).
	/// </summary>
	public sealed class TestServer : IDisposable
	{
		/// <summary>
		/// A fresh GUID gives each instance its own folder, so separate servers never share files;
		/// Dispose removes the whole tree.
		/// </summary>
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "axserver" + Guid.NewGuid().ToString("N"));
		public readonly int Port;
		public readonly string BackupDir;
		private Process process;

		public TestServer()
		{
			Directory.CreateDirectory(Dir);
			// Binding port 0 makes the OS pick a free port, which is read back from the endpoint
			// and released so the server can bind it.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			Port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			BackupDir = Path.Combine(Dir, "backup");
			string bin = AppDomain.CurrentDomain.BaseDirectory;

			// the shipped configuration: control points at this test, SHOP is due for its backup
			string config = Path.Combine(Dir, "ServerConfiguration.alrivio");
			File.Copy(Path.Combine(bin, "ServerConfiguration.alrivio"), config);
			AxLocalPond cp = new AxLocalPond(config, false);
			AxCompoundType control = cp.GetLocalAxisType("control");
			// The control record's key is read from the first row of a one-row catch, and the
			// whole record is then loaded by that key.
			Hashtable c = cp.LoadFish(control, (int)cp.CatchFish("control", 1, null).Tables[0].Rows[0]["AXIS.control.key"]);
			c["port"] = Port.ToString();
			// With backuptime set to the current hour and lastbackup two days back, SHOP's backup
			// is due as soon as the server runs, which the backup test waits for.
			c["backuptime"] = (short)DateTime.Now.Hour;
			c["backuppath"] = BackupDir;
			cp.SaveFish(control, c);
			// Only SHOP gets a file record here; SECOND is created below but left unlisted so a
			// test can list it through the server.
			Hashtable f = cp.CreateFish(cp.GetLocalAxisType("file"));
			f["axisid"] = "SHOP";
			f["path"] = Path.Combine(Dir, "shop.alrivio");
			f["dobackup"] = true;
			f["lastbackup"] = DateTime.Now.AddDays(-2);
			cp.SaveFish(cp.GetLocalAxisType("file"), f);
			cp.Close();

			// SHOP: items, the super user, a clerk whose role may view and edit items only
			AxLocalPond shop = new AxLocalPond(Path.Combine(Dir, "shop.alrivio"), false);
			shop.AxisID = "SHOP";
			AxProposedCompoundType item = new AxProposedCompoundType();
			item.Name = "item";
			item.Properties.Add(new AxProperty("name", "string", "name", "", 0, 32, false));
			item.Properties.Add(new AxProperty("note", "string", "note", "", 0, 2000, false));
			item.Properties.Add(new AxProperty("sold", "datetime", "sold", ""));
			item.Properties.Add(new AxProperty("due", "date", "due", ""));
			AxCompoundType it = shop.AddType(item);
			// 150 items named n000 to n149, each with a 1000-letter note cycling through a to z;
			// item 50 gets 'a' + 50 % 26 = 'y', which the fishnet test checks.
			Hashtable[] items = new Hashtable[150];
			for (int i = 0; i < items.Length; i++)
			{
				items[i] = new Hashtable();
				items[i]["name"] = "n" + i.ToString("000");
				items[i]["note"] = new string((char)('a' + i % 26), 1000);
			}
			shop.SaveFishMulti(it, items);
			add(shop, "^user", "user", "super", "password", "Super1!", "pwchangedate", DateTime.Today.AddYears(1));
			// The clerk's rights name the role added next, whose single roledet row grants view
			// and edit on item only.
			add(shop, "^user", "user", "clerk", "password", "Clerk1!", "rights", "Clerks", "pwchangedate", DateTime.Today.AddYears(1));
			add(shop, "^role", "name", "clerks");
			add(shop, "^roledet", "role", "clerks", "typename", "item", "canview", true, "canedit", true);
			shop.Close();
			// SECOND is an empty database with only its axis id set.
			AxLocalPond second = new AxLocalPond(Path.Combine(Dir, "second.alrivio"), false);
			second.AxisID = "SECOND";
			second.Close();

			// earlier backups of SHOP, a day apart, for the thinning
			Directory.CreateDirectory(Path.Combine(BackupDir, "SHOP"));
			// Ten backups dated 20 through 29 days back; with the new one they are the eleven
			// files the backup test expects thinned to three.
			BackupFileSeries old = new BackupFileSeries(Path.Combine(BackupDir, "SHOP"));
			for (int d = 20; d < 30; d++)
				old.DebugWrite(DateTime.Now.AddDays(-d));

			// -d makes the test folder the working directory, where the server finds the copied
			// configuration, and -l keeps the lock file there too.
			process = Process.Start(new ProcessStartInfo("mono-service",
				"--no-daemon -d:" + Dir + " -l:" + Path.Combine(Dir, "server.lock") + " " + Path.Combine(bin, "Axisbase1Server.exe")) { UseShellExecute = false });
			try
			{
				// A successful connect counts as ready; a refused connect throws, and WaitFor
				// retries until its cutoff.
				WaitFor(() => { using (TcpClient t = new TcpClient()) { t.Connect(IPAddress.Loopback, Port); return true; } });
			}
			catch
			{
				// A constructor that throws leaves no object for a using block or fixture to
				// dispose, so the process and folder are cleaned up here before rethrowing.
				Dispose();
				throw;
			}
		}

		/// <summary>
		/// Builds one record from alternating field name and value arguments and saves it; an odd
		/// count runs past the end of the array on the last name.
		/// </summary>
		private static void add(AxPond pond, string type, params object[] fields)
		{
			AxCompoundType t = pond.GetLocalAxisType(type);
			Hashtable h = pond.CreateFish(t);
			for (int i = 0; i < fields.Length; i += 2)
				h[fields[i]] = fields[i + 1];
			pond.SaveFish(t, h);
		}

		/// <summary>Polls for up to 45 s (the background worker runs every 30 s) until the test holds.</summary>
		public static void WaitFor(Func<bool> test)
		{
			DateTime cutoff = DateTime.UtcNow.AddSeconds(45);
			while (true)
			{
				try
				{
					// An exception from the test counts as not yet until the cutoff; after it that
					// exception is rethrown, while a test that kept returning false ends in
					// TimeoutException.
					if (test())
						return;
				}
				catch
				{
					if (DateTime.UtcNow > cutoff)
						throw;
				}
				if (DateTime.UtcNow > cutoff)
					throw new TimeoutException();
				Thread.Sleep(250);
			}
		}

		public AxRemotePond Login(string axisID, string user, string password)
		{
			// Authenticate throws on bad credentials, so a returned pond is logged in; the
			// super-admin flag is dropped.
			AxRemotePond pond = new AxRemotePond("127.0.0.1", Port, axisID, false, false);
			bool superAdmin;
			pond.Authenticate(user, password, out superAdmin);
			return pond;
		}

		/// <summary>Sends a signal as mono-service's control does: USR1 pauses, USR2 continues, TERM stops.</summary>
		public void Signal(string name)
		{
			// kill is awaited so the signal is delivered before the caller goes on; the server
			// reacts asynchronously, hence the callers' WaitFor.
			Process.Start("kill", "-" + name + " " + process.Id).WaitForExit();
		}

		public void Stop()
		{
			// Returns early once the process has exited, so a test may call Stop and Dispose may
			// call it again.
			if (process.HasExited)
				return;
			Signal("TERM");
			// TERM asks for an orderly stop, and the process is killed only if it has not exited
			// within 30 seconds.
			if (!process.WaitForExit(30000))
				process.Kill();
		}

		public void Dispose()
		{
			Stop();
			// Runs after Stop, so the process no longer has the database files open.
			Directory.Delete(Dir, true);
		}
	}

	/// <summary>Jobs of one running server.</summary>
	public class ServerTests : IClassFixture<TestServer>
	{
		private readonly TestServer server;

		public ServerTests(TestServer server)
		{
			this.server = server;
		}

		[Fact]
		public void GuestReadsOnlyTheDatabaseSettings()
		{
			// Never authenticated, this connection acts as a guest: ^^dbprop is readable while
			// item reads and record creation are refused.
			AxRemotePond guest = new AxRemotePond("127.0.0.1", server.Port, "SHOP", true, true);
			DataTable props = guest.CatchFish("^^dbprop", 1, null).Tables[0];
			Assert.Equal("SHOP", props.Rows[0]["SHOP.^^dbprop.axisid"]);
			Exception e = Assert.ThrowsAny<Exception>(() => guest.CatchFish("item", 10, null));
			Assert.Contains("guest access", e.Message);
			e = Assert.ThrowsAny<Exception>(() => guest.CreateFish(guest.GetLocalAxisType("item")));
			Assert.Contains("Not logged in", e.Message);
			Assert.False(guest.HasRight("item", RightKind.View));
			guest.Close();
		}

		[Fact]
		public void LoginRulesAndListingASecondDatabase()
		{
			Exception e = Assert.ThrowsAny<Exception>(() => server.Login("SHOP", "clerk", "Wrong1!"));
			Assert.Contains("Invalid user or password", e.Message);

			// the shipped configuration's super with its initial password
			AxRemotePond config = server.Login("AXIS", "super", "changeme");
			Assert.True(config.ShouldChangePassword);
			// simple has neither an uppercase letter nor a digit, so the password rule rejects it;
			// Simple1! has both.
			e = Assert.ThrowsAny<Exception>(() => config.ChangePassword("changeme", "simple"));
			Assert.Contains("not complex enough", e.Message);
			config.ChangePassword("changeme", "Simple1!");
			config.Close();
			// The shared fixture keeps the AXIS super password at Simple1! for the rest of this
			// server's life.
			Assert.ThrowsAny<Exception>(() => server.Login("AXIS", "super", "changeme"));
			config = server.Login("AXIS", "super", "Simple1!");
			Assert.False(config.ShouldChangePassword);

			// the superuser lists a database; it is served after the next refresh
			Assert.ThrowsAny<Exception>(() => server.Login("SECOND", "", null));
			AxCompoundType file = config.GetLocalAxisType("file");
			Hashtable f = config.CreateFish(file);
			f["axisid"] = "SECOND";
			f["path"] = Path.Combine(server.Dir, "second.alrivio");
			config.SaveFish(file, f);
			config.Close();
			// The new record only takes effect at the server's next refresh, so the login is
			// retried until it succeeds.
			TestServer.WaitFor(() => { server.Login("SECOND", "", null).Close(); return true; });
		}

		[Fact]
		public void RoleMayEditButNotAddOrDelete()
		{
			AxRemotePond clerk = server.Login("SHOP", "clerk", "Clerk1!");
			Assert.True(clerk.HasRight("item", RightKind.Edit));
			Assert.False(clerk.HasRight("item", RightKind.Add));
			Assert.False(clerk.HasRight("item", RightKind.Delete));

			AxCompoundType item = clerk.GetLocalAxisType("item");
			// Viewing is granted, so the clerk can read the first item's key the same way the
			// setup read the control key.
			int key = (int)clerk.CatchFish("item", 1, null).Tables[0].Rows[0]["SHOP.item.key"];
			Hashtable h = clerk.LoadFish(item, key);
			h["note"] = "edited";
			// Editing is granted, so the save succeeds and the reload shows the new note.
			Assert.True(clerk.SaveFish(item, h));
			Assert.Equal("edited", clerk.LoadFish(item, key)["note"]);
			Assert.Contains("permission", Assert.ThrowsAny<Exception>(() => clerk.CreateFish(item)).Message);
			Assert.Contains("permission", Assert.ThrowsAny<Exception>(() => clerk.DeleteFish(item, key)).Message);
			clerk.Close();
		}

		[Fact]
		public void FishnetComesBackInSimpleLoadChunks()
		{
			AxRemotePond clerk = server.Login("SHOP", "clerk", "Clerk1!");
			FishnetBuilder fb = new FishnetBuilder("SHOP.item", int.MaxValue, "SHOP.item.name");
			// The filter keeps names from n050 up, n050 included: n050 to n149 is 100 rows, and
			// n050's note is 1000 times 'y'.
			fb.FilterGreaterThan(0, "SHOP.item.name", true, "n050", null);
			DataTable dt = clerk.CatchFish(fb.Fishnet).Tables[0];
			// 100 rows of 1000 characters take more than one chunk
			Assert.Equal(100, dt.Rows.Count);
			Assert.Equal("n050", dt.Rows[0]["SHOP.item.name"]);
			Assert.Equal(new string('y', 1000), dt.Rows[0]["SHOP.item.note"]);
			clerk.Close();
		}

		[Fact]
		public void BackupWrittenAtTheConfiguredHourAndOldOnesThinned()
		{
			string dir = Path.Combine(server.BackupDir, "SHOP");
			// the new backup, and three of the eleven files are kept
			TestServer.WaitFor(() => Directory.GetFiles(dir, "shop.alrivio_*").Length == 1 && Directory.GetFiles(dir).Length == 3);
		}
	}

	/// <summary>Jobs that stop the server, each with a server of its own.</summary>
	public class ServerStopTests
	{
		[Fact]
		public void RecordsWrittenThroughTheRemotePondAreInTheServedFile()
		{
			// Whole seconds, so the value compares equal after the round trip through the server.
			DateTime sold = new DateTime(2020, 5, 6, 7, 8, 9);
			int created, deleted;
			using (TestServer server = new TestServer())
			{
				AxRemotePond pond = server.Login("SHOP", "super", "Super1!");
				AxCompoundType item = pond.GetLocalAxisType("item");
				Hashtable h = pond.CreateFish(item);
				// The key comes back from CreateFish and is needed later to find the record in the
				// file.
				created = (int)h["key"];
				h["name"] = "new";
				h["sold"] = sold;
				h["due"] = new AxDate(sold);
				Assert.True(pond.SaveFish(item, h));
				// A successful save leaves ^ver at 2 in the caller's hashtable.
				Assert.Equal((short)2, h["^ver"]);
				Hashtable loaded = pond.LoadFish(item, created);
				Assert.Equal("new", loaded["name"]);
				Assert.Equal(sold, loaded["sold"]);
				Assert.Equal(new AxDate(sold), loaded["due"]);
				// 150 seeded plus one created minus one deleted leaves the 150 rows checked below.
				deleted = (int)pond.CatchFish("item", 1, null).Tables[0].Rows[0]["SHOP.item.key"];
				pond.DeleteFish(item, deleted);
				pond.Close();

				// The server is stopped before the file is opened directly, so the rows checked
				// are those it wrote to disk.
				server.Stop();
				AxLocalPond file = new AxLocalPond(Path.Combine(server.Dir, "shop.alrivio"), true);
				DataTable dt = file.CatchFish("item", int.MaxValue, null).Tables[0];
				file.Close();
				Assert.Equal(150, dt.Rows.Count);
				Assert.Single(dt.Select("[SHOP.item.key] = " + created + " AND [SHOP.item.name] = 'new'"));
				Assert.Empty(dt.Select("[SHOP.item.key] = " + deleted));
			}
		}

		[Fact]
		public void PauseRefusesCallsAndContinueServesAgain()
		{
			using (TestServer server = new TestServer())
			{
				AxRemotePond pond = server.Login("SHOP", "super", "Super1!");
				server.Signal("USR1");
				// Until the pause takes effect the call succeeds, ThrowsAny throws and WaitFor
				// retries; once it is paused, the refusal message must mention paused.
				TestServer.WaitFor(() => Assert.ThrowsAny<Exception>(() => pond.GetLocalTypeNames(false)).Message.Contains("paused"));
				server.Signal("USR2");
				TestServer.WaitFor(() => pond.GetLocalTypeNames(false).Length > 0);
				pond.Close();
			}
		}
	}
}
