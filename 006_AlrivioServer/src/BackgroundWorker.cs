using System;
using System.Collections.Generic;
using System.Threading;
using Alrivio.Data;
using Alrivio.Util;

namespace Alrivio.Server
{
	/// <summary>
	/// The background worker wakes periodically and takes continues to do small jobs like cleaning up closed
	/// connections, taking backups, refreshing the ponds, etc.
	/// </summary>
	class BackgroundWorker
	{
		/// <summary>
		/// volatile so the loop in Execute sees a stop request made from another thread.
		/// </summary>
		volatile bool stopflag;

		public void PleaseStop()
		{
			this.stopflag = true;
		}

		public void Execute()
		{
            // Run forever until please stop is called.
            int count = 0;
            while (!stopflag)
            {
                halfMinuteIteration();

                // Wait 30 seconds, checking during each 200ms to see if they 
                // are asking us to quit
                for (int i = 0; i < 150; i++)
                {
                    // 150 checks 200ms apart make the 30 second wait, so a stop request is noticed
                    // within about 200ms instead of after a full wait.
                    if (stopflag)
                        return;
                    Thread.Sleep(200);
                }

                // Do some longer cycle stuff every 15 minutes
                if (++count > 30)
                {
                    // count passes 30 on every 31st pass, so this runs about every 15.5 minutes
                    // plus the time the half-minute work takes.
                    fifteenMinuteIteration();
                    count = 0;
                }
            }
		}

		private void halfMinuteIteration()
		{
			cleanupConnections();
			try
			{
				Globals.ConflictManager.BeginWork(this, true);
				try
				{
					// Refresh the ponds if needed.
					Globals.Ponds.Refresh();
					Globals.Ponds.WriteDiagnosticLogs();
					ServedPond need = Globals.Ponds.GetPondNeedingBackup();
					if (need != null)
						doBackup(need);
				}
				finally
				{
					// In a finally so every BeginWork is matched by EndWork even when refresh,
					// logging or backup throws.
					Globals.ConflictManager.EndWork(this);
				}
			}
			catch (Exception x)
			{
				// Logged and swallowed so one failed pass doesn't end the background thread.
				Utils.WriteErrorFile("background_worker_error.txt", false, null, x);
			}
		}

		private void fifteenMinuteIteration()
		{
			// At the moment, there is nothing here.
		}

		private void cleanupConnections()
		{
			// Any connection we handed out with a last access date of five minutes ago
			// should be cleaned up now.
			DateTime cutoff = DateTime.UtcNow.AddMinutes(-5);

			lock (Globals.Connections)
			{
				// Keys are collected first because removing from a Dictionary while enumerating
				// its Keys throws InvalidOperationException.
				List<string> toRemove = new List<string>();
				foreach (string key in Globals.Connections.Keys)
					if (Globals.Connections[key].LastAccessed < cutoff)
						toRemove.Add(key);
				foreach (string key in toRemove)
					Globals.Connections.Remove(key);
			}
		}

		private void doBackup(ServedPond sp)
		{
			try
			{
				// Stays null when the pond is closed or not local, which skips the cull in the
				// finally block.
				string backupFolder = null;
				try
				{
					// No backup possible - the pond is not open
					if (sp.Pond == null || sp.Pond.Closed)
						return;

					// Only local ponds need backup since remote ponds delegate to local ponds on some server
					// which will do their own backups
					if (!(sp.Pond is AxLocalPond))
						return;
					AxLocalPond p = sp.Pond as AxLocalPond;
					backupFolder = System.IO.Path.Combine(Globals.Ponds.ControlBackupPath, p.AxisID);
					System.IO.Directory.CreateDirectory(backupFolder);
					// Local time to the minute is appended, so two backups of one file within the
					// same minute get the same name.
					string backupFile = System.IO.Path.Combine(backupFolder, System.IO.Path.GetFileName(p.FilePath))
						+ "_" + DateTime.Now.ToString("yyyyMMddHHmm");
					try
					{
						if (sp.ChangedSinceBackup)
							lock (sp)
								p.SaveCopyAs(backupFile);
						// Cleared even when no copy was needed. If SaveCopyAs throws, this line is
						// skipped and the flag stays set.
						sp.ChangedSinceBackup = false;
					}
					catch (Exception x)
					{
						Utils.WriteErrorFile("backup_error.txt", true, null, x);
					}
				}
				finally
				{
					// Mark the pond as backed up in the config file.  Mark them all, no matter if
					// the backup was necessary, since we want the global background loop which cheks
					// if a backup is due may be eventually throttled, but we don't want this pond
					// to be the trigger for that (because we don't backup every time we come through here)
					FishnetBuilder fb = new FishnetBuilder(Globals.CONFIGPONDAXISID + ".file", 1, null);
					// The finally block also runs after the early returns above, so closed and
					// remote ponds still get a lastbackup stamp.
					fb.FilterEquals(0, Globals.CONFIGPONDAXISID + ".file.axisid", sp.AxisID, null);
					AxDataSet ds = Globals.Ponds.ConfigPond.CatchFish(fb.Fishnet);
					if (ds.Tables[0].Rows.Count > 0)
					{
						ds.Tables[0].Rows[0][Globals.CONFIGPONDAXISID + ".file.lastbackup"] =
							DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified);
						// Locks the config pond's ServedPond, the same kind of lock taken on sp
						// around SaveCopyAs.
						lock (Globals.Ponds.GetByAxisID(Globals.CONFIGPONDAXISID))
							Globals.Ponds.ConfigPond.SaveFish(ds, null);
					}

					// Delete old backups if needed
					if (backupFolder != null)
					{
						BackupFileSeries bfs = new BackupFileSeries(backupFolder);
						bfs.Cull(DateTime.Now);
					}
				}
			}
			catch (Exception x)
			{
				Utils.WriteErrorFile("background_worker_error.txt", false, null, x);
			}
		}
	}
}
