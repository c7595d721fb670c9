using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.ServiceProcess;
using System.Threading;

namespace Alrivio.Server
{
	public class WindowsService : ServiceBase
    {
        public static string SERVICENAME = "Axisbase1Server";

		private bool isrunning;

        public WindowsService()
        {
            ServiceName = SERVICENAME;
            CanShutdown = true;
            CanStop = true;
            CanPauseAndContinue = true;
            CanHandlePowerEvent = false;
            CanHandleSessionChangeEvent = false;
        }
 
        protected override void OnStart(string[] args)
        {
			try
			{
				// Prepare the ponds.  Calls for service stop are ill fated if we have to wait for prepare ponds to finish.
				string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Globals.CONFIGPONDNAME);
				Globals.Ponds = new ServedPondCollection(path);

				// Prepare to talk to clients
				Globals.ServingClients = true;
				IDictionary properties = new Hashtable();
				properties["port"] = Globals.Ponds.ControlPort;
				properties["customErrors"] = "Off";
				// Low limits which types the binary formatter will deserialize from client
				// messages.
				properties["typeFilterLevel"] = TypeFilterLevel.Low;

				BinaryServerFormatterSinkProvider props = new BinaryServerFormatterSinkProvider();
				props.TypeFilterLevel = TypeFilterLevel.Low;
				ClientIPServerSinkProvider IPsinkprovider = new ClientIPServerSinkProvider();
				// The client IP sink runs after the formatter in the server sink chain.
				props.Next = IPsinkprovider;

				string configpath = AppDomain.CurrentDomain.BaseDirectory + "\\Axisbase1Server.exe.config";
				if (File.Exists(configpath))
					RemotingConfiguration.Configure(configpath, false);
				
				channel1 = new TcpChannel(properties, null, props);
				try
				{
					// Registration errors are ignored, so a channel that is already registered
					// doesn't stop startup.
					ChannelServices.RegisterChannel(channel1, false);
				}
				catch
				{
				}
				RemotingConfiguration.RegisterWellKnownServiceType(typeof(AxListener), "axisbase1", WellKnownObjectMode.Singleton);

				// Setup the background work
				Globals.BackgroundWorker = new BackgroundWorker();
				Globals.BackgroundThread = new Thread(Globals.BackgroundWorker.Execute);
				Globals.BackgroundThread.Start();

				// Set only after every step succeeded, so OnStop does nothing after a failed
				// start.
				isrunning = true;
			}
			catch (Exception x)
			{
				Utils.WriteErrorFile("service_start_error.txt", false, null, x);
				// Rethrown so the service control manager sees the start as failed.
				throw;
			}
        }

		protected override void OnStop()
		{
			if (!isrunning)
				return;
			Globals.ServingClients = false;

			// Cancel any background work
			Globals.BackgroundWorker.PleaseStop();
			// Waits up to 12s in 250ms steps. The worker checks its flag every 200ms, but a pass
			// already in progress can take longer.
			DateTime cutoff = DateTime.UtcNow.AddSeconds(12);
			Thread.Sleep(250);
			while (Globals.BackgroundThread.IsAlive && DateTime.UtcNow < cutoff)
				Thread.Sleep(250);
			if (Globals.BackgroundThread.IsAlive)
			{
				EventLog.WriteEntry(ServiceName, "axisbase1 aborted the background thread after it did not stop in 12s");
				Globals.BackgroundThread.Abort();
			}

			// Tell the Service Control manager that this might take a while. (Mono's ServiceBase has no
			// such manager to tell and throws NotImplementedException, which must not stop the closing.)
			try
			{
				// Asks for 40 seconds more for unregistering and closing the ponds.
				this.RequestAdditionalTime(40000);
			}
			catch (NotImplementedException)
			{
			}

			// Stop listening for clients
			ChannelServices.UnregisterChannel(channel1);

			// Wait until no client is running, then close each pond which saves INI changes and throws away field locks
			// and record locks.
			Globals.ConflictManager.BeginWork(this, true);
			Globals.Ponds.Close();

			isrunning = false;
		}

		protected override void OnPause()
		{
			Globals.ServingClients = false;
		}

		protected override void OnContinue()
		{
			Globals.ServingClients = true;
		}

		protected override void OnShutdown()
		{
			// Do the same as stop
			this.OnStop();
		}

		private static TcpChannel channel1;
	}
}
