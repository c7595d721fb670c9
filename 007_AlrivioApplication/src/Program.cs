using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

using Alrivio.Data;
using Alrivio.Forms;
using Alrivio.Util;

namespace Alrivio.Application
{
	/// <summary>
	/// The client program axisbase1.exe. The launcher starts it as "F&lt;path&gt;" for a database
	/// file or "C&lt;host&gt; &lt;port&gt; &lt;axisID&gt;" for a server, with spaces in the path or
	/// host turned into '?'.
	/// </summary>
	public class Program
	{
		/// <summary>
		/// Asks the user for one line of text; returns null when the user cancels. Main asks with
		/// InputBox, tests answer without a person.
		/// </summary>
		public delegate string Asker(string caption, string prompt, bool secret);

		[STAThread]
		public static void Main(string[] args)
		{
			System.Windows.Forms.Application.EnableVisualStyles();
			AxPond pond;
			try
			{
				pond = OpenPond(args, new Asker(askUser));
			}
			catch (Exception e)
			{
				MessageForm.ShowOK(e.Message, null, e);
				return;
			}
			if (pond == null)
				return;	// the user cancelled

			try
			{
				WriteNotice(NoticeLine(args, pond));
				MainWindow w = new MainWindow(pond);
				MessageForm.HelpProvider = w;
				// An error in a window is shown and the program goes on (Mono would end it).
				System.Windows.Forms.Application.ThreadException += delegate(object sender, System.Threading.ThreadExceptionEventArgs e) { MessageForm.ShowOK(e.Exception.Message, null, e.Exception); };
				System.Windows.Forms.Application.Run(w);
			}
			catch (Exception e)
			{
				MessageForm.ShowOK(e.Message, null, e);
			}
			finally
			{
				ClosePond(pond);
			}
		}

		/// <summary>
		/// Opens the pond the command line names, or returns null when the user cancels a question.
		/// </summary>
		public static AxPond OpenPond(string[] args, Asker ask)
		{
			if (args.Length >= 1 && args[0].StartsWith("F") && args[0].Length > 1)
				return openFile(args[0].Substring(1).Replace('?', ' '), ask);
			// The launcher leaves out the AxisID when the user left it empty.
			if (args.Length >= 2 && args[0].StartsWith("C") && args[0].Length > 1)
				return connect(args[0].Substring(1).Replace('?', ' '), int.Parse(args[1]), args.Length > 2 ? args[2] : "", ask);
			throw new Exception("Start with F<path> for a database file, or C<host> <port> <axisID> for a server");
		}

		/// <summary>
		/// A missing file is created, and the new database gets the AxisID the user gives.
		/// </summary>
		private static AxPond openFile(string path, Asker ask)
		{
			path = Path.GetFullPath(path);
			if (File.Exists(path))
				return new AxLocalPond(path, false);

			string axisID = "";
			string prompt = "AxisID of the new database " + Path.GetFileName(path) + " (capital letters, digits and '_'):";
			while (!AxUtil.IsValidAxisID(axisID))
			{
				// Asked before the file is created, so cancelling leaves nothing behind.
				string lastTry = axisID;
				axisID = ask("New Database", lastTry.Length == 0 ? prompt : "'" + lastTry + "' is not a valid AxisID. " + prompt, false);
				if (axisID == null)
					return null;
			}
			AxLocalPond pond = new AxLocalPond(path, false);
			pond.AxisID = axisID;
			return pond;
		}

		/// <summary>
		/// An empty user name logs in as a guest. When the server asks for a new password, it is
		/// asked for and set before the program goes on.
		/// </summary>
		private static AxPond connect(string host, int port, string axisID, Asker ask)
		{
			string caption = "Log in to " + axisID + " on " + host;
			string user = ask(caption, "User name (leave empty for guest access):", false);
			if (user == null)
				return null;
			string password = "";
			if (user.Length > 0)
			{
				password = ask(caption, "Password for " + user + ":", true);
				if (password == null)
					return null;
			}

			AxRemotePond pond = new AxRemotePond(host, port, axisID, false, false);
			try
			{
				bool superAdmin;
				pond.Authenticate(user, password, out superAdmin);
				bool mustChange = pond.ShouldChangePassword;
				string note = "The server asks for a new password";
				while (mustChange)
				{
					string newPassword = ask("Change Password", note + " (5 or more characters, with upper and lower case letters and a non-letter):", true);
					if (newPassword == null)
					{
						pond.Close();
						return null;
					}
					if (ask("Change Password", "Type the new password again:", true) != newPassword)
					{
						note = "The two passwords differ; type a new password";
						continue;
					}
					try
					{
						pond.ChangePassword(password, newPassword);
						mustChange = false;
					}
					catch (Exception e)
					{
						note = e.Message + "; type another password";
					}
				}
			}
			catch
			{
				pond.Close();
				throw;
			}
			return pond;
		}

		/// <summary>
		/// The first line of the notice for the launcher's recent lists: "F&lt;path&gt;;&lt;axisID&gt;"
		/// for a file, "P&lt;port&gt;;&lt;host&gt;;&lt;axisID&gt;" for a server.
		/// </summary>
		public static string NoticeLine(string[] args, AxPond pond)
		{
			if (pond is AxLocalPond)
				return "F" + ((AxLocalPond)pond).FilePath + ";" + pond.AxisID;
			return "P" + args[1] + ";" + args[0].Substring(1).Replace('?', ' ') + ";" + pond.AxisID;
		}

		/// <summary>
		/// Writes a notice file that the launcher reads once and deletes; returns its path.
		/// </summary>
		public static string WriteNotice(string line)
		{
			string dir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			Directory.CreateDirectory(dir);
			string path = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".axis1notice");
			using (StreamWriter w = new StreamWriter(path))
			{
				w.WriteLine(line);
				w.WriteLine(DateTime.Now.ToString("s", CultureInfo.InvariantCulture));
			}
			return path;
		}

		public static void ClosePond(AxPond pond)
		{
			if (pond.LinkedPonds != null)
				pond.LinkedPonds.CloseAll();
			pond.Close();
		}

		private static string askUser(string caption, string prompt, bool secret)
		{
			using (InputBox box = new InputBox())
			{
				// The InputBox's own controls are used so that a password is not shown.
				box.Text = caption;
				Control label = box.Controls["ePrompt"];
				label.Text = prompt;
				box.Width = Math.Max(box.Width, label.Left + label.PreferredSize.Width + 24);
				TextBox text = (TextBox)box.Controls["eText"];
				text.UseSystemPasswordChar = secret;
				if (box.ShowDialog() != DialogResult.OK)
					return null;
				return secret ? text.Text : text.Text.Trim();
			}
		}
	}
}
