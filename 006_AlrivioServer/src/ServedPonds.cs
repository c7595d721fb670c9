using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Alrivio.Data;
using Alrivio.Local3;
using Alrivio.Util;

namespace Alrivio.Server
{
    /// <summary>
    /// Set of ServedPonds loaded from the config database
    /// Make sure to synchronize access to objects of this class
    /// </summary>
	internal class ServedPondCollection
	{
        #region Fields

        /// <summary>Database used to store configuration information</summary>
        public AxPond ConfigPond = null;

        /// <summary>Fake served pond representing the config database</summary>
        private ServedPond configSP;

        /// <summary>Control port property</summary>
        public string ControlPort
        {
            get
            {
                return this.controlPort;
            }
        }

        /// <summary>string port = 3569 by default</summary>
        private string controlPort;

        /// <summary>Control backup path property</summary>
        public string ControlBackupPath
        {
            get
            {
                return this.controlBackupPath;
            }
        }

        /// <summary>Hour of the day (24-hr format) that backups should be performed in the backup directory.</summary>
        private int controlBackupTime;

        /// <summary>Control enforce IP access property</summary>
        public bool ControlEnforceIP
        {
            get
            {
                return this.controlEnforceIP;
            }
        }

        /// <summary>absolute path</summary>
        private string controlBackupPath;

        /// <summary>Collection containing ServedPond objects</summary>
        private List<ServedPond> spList = new List<ServedPond>();

        /// <summary>Whether IP access restrictions are enforced</summary>
        private bool controlEnforceIP = true;

        #endregion

        #region Constructors

        /// <summary>
		/// Load the configuration database
		/// </summary>
		/// <param name="configfile">Path to the configuration database</param>
		public ServedPondCollection(string configfile)
		{
			try
			{
				// The configuration database is opened first and tagged with the reserved AxisID
				// "AXIS"; Refresh and GetByAxisID treat that ID as the config database itself, not
				// as a served file.
				this.ConfigPond = new AxLocalPond(configfile, false);
			    this.ConfigPond.AxisID = "AXIS";

                // Check for valid database: fish type named Control
                if (this.ConfigPond.GetLocalAxisType("control") == null)
				{
				    throw new Exception("Configuration database is corrupt or does not contain the right record types: try opening it as a file");
				}

			    // Fake ServedPond
                this.configSP = new ServedPond();
                this.configSP.AxisID = "AXIS";
                this.configSP.Pond = this.ConfigPond;
			    this.configSP.RightsCache = new RightsCache(this.ConfigPond);
            }
			catch (Exception e)
			{
				// Overwrites config_read_error.txt, so only the latest startup failure is kept.
				Utils.WriteErrorFile("config_read_error.txt", false, null, e);
				if (this.ConfigPond != null)
				{
					try
					{
						// Errors from Close are ignored so the original load failure is what gets
						// logged.
						this.ConfigPond.Close();
					}
					catch {}
				}

				this.ConfigPond = null;
				// Without the configuration there is nothing to serve, so the start fails with the
				// load error rather than with a null reference in Refresh.
				throw;
			}

            this.Refresh();
		}

        /// <summary>
        /// Load Control info and ServedPond info
        /// </summary>
        public void Refresh()
		{
            // Load the control singleton
            AxDataSet ds = this.ConfigPond.CatchFish("control", 1, null);
            // With no control record, one is created with the default port "3569" and re-read, so
            // row 0 exists from here on.
            if (ds.Tables[0].Rows.Count == 0)
            {
                // No control singleton: create one
                AxCompoundType t = this.ConfigPond.GetLocalAxisType("control");
                Hashtable h = this.ConfigPond.CreateFish(t);
                h["port"] = AxListener.DEFAULTPORT;
                this.ConfigPond.SaveFish(t, h);
                ds = this.ConfigPond.CatchFish("control", 1, null);
            }

            DataRow r = ds.Tables[0].Rows[0];

			// These casts need non-null values of exactly these types; backuptime must be stored
			// as a short.
			this.controlPort = (string)r["AXIS.control.port"];
            this.controlBackupTime = (short)r["AXIS.control.backuptime"];
            this.controlBackupPath = (string)r["AXIS.control.backuppath"];

		    // controlEnforceIP column might be missing
		    if (r.Table.Columns.Contains("AXIS.control.enforceip"))
		    {
		        // When the column is absent, the previous value is kept, which starts as true.
		        this.controlEnforceIP = (bool)r["AXIS.control.enforceip"];
		    }

			// Get the served databases
			AxDataSet dsFile = this.ConfigPond.CatchFish("file", 10000, null);
            // Snapshot taken under the lock so the matching below can run without holding it.
            // Entries matched below are removed from spListOld; whatever is left is no longer
            // served and gets closed.
            List<ServedPond> spListOld = new List<ServedPond>();
            List<ServedPond> addToRefresh = new List<ServedPond>();
            lock (this.spList) { spListOld.AddRange(this.spList); }

            foreach (DataRow row in dsFile.Tables[0].Rows)
			{
				string axisID = (string)row["AXIS.file.axisid"];
				string path = (string)row["AXIS.file.path"];
			    
                // Try to find in old database list
				ServedPond knownSP = null;
				// Matching is by path, not AxisID. A record whose AxisID changes but keeps its
				// path reuses the existing entry and its open pond.
				foreach (ServedPond sp in spListOld)
				{
					if (sp.Path == path)
					{
						knownSP = sp;
						break;
					}
				}

			    // Add to master database list
				lock (this.spList)
				{
					// An "AXIS" record always maps to the config entry, whatever its path, and
					// that entry is added to the list only once.
					if (axisID == "AXIS")
					{
						knownSP = this.configSP;
					    if (!this.spList.Contains(knownSP))
					    {
                            this.spList.Add(knownSP);
					    }
					}

					if (knownSP == null)
					{
						knownSP = new ServedPond();
						addToRefresh.Add(knownSP);
                        this.spList.Add(knownSP);
					}
					else
					{
						spListOld.Remove(knownSP);

                        // Only refresh if previous connection was lost
					    if (knownSP.Pond == null || knownSP.Pond.Closed)
					    {
					        addToRefresh.Add(knownSP);
					    }
					}
				}

			    // Update file serving variables
				knownSP.Path = path;
				knownSP.AxisID = axisID;
                knownSP.DoBackup = (bool)row["AXIS.file.dobackup"];
                knownSP.LastBackup = (DateTime)row["AXIS.file.lastbackup"];
			}

			// Get rid of non-served databases
			foreach (ServedPond sp in spListOld)
			{
                // The config entry is never closed or dropped here, even when no file record names
                // "AXIS".
                if (sp == this.configSP) continue;
				
                // Close connection
                if (sp.Pond != null)
				{
					sp.Pond.Close();
				}

				sp.Pond = null;
                sp.ErrorMessage = "AxisID is no longer being served";
                // Once removed, GetByAxisID no longer returns it. The error message is left for
                // any connection still holding the object.
                lock (this.spList) { this.spList.Remove(sp); }
			}

            // Open each databases that needs refreshing
		    try
		    {
		        foreach (ServedPond sp in addToRefresh)
		        {
		            // Each pond has its own catch, so one missing or unreadable file doesn't stop
		            // the others from opening. The failure is kept in ErrorMessage.
		            try
		            {
		                if (!File.Exists(sp.Path)) throw new Exception("File does not exist for AxisID " + sp.AxisID);
		                sp.Pond = new AxLocalPond(sp.Path, false);
                        sp.RightsCache = new RightsCache(sp.Pond);
		                sp.ErrorMessage = null;
		            }
		            catch (Exception e)
		            {
		                sp.Pond = null;
		                sp.ErrorMessage = e.Message;
                        sp.RightsCache = null;
		            }

		            // Do a final check to confirm AxisID
		            if (sp.Pond != null && sp.Pond.AxisID != sp.AxisID)
		            {
		                sp.Pond.Close();
		                sp.Pond = null;
		                sp.ErrorMessage = "AxisID of file doesn't match expected AxisID in server configuration";
		            }
		        }
		    }
		    catch (Exception e)
		    {
		        // Appends to refresh_error.txt, so earlier failures are kept.
		        Utils.WriteErrorFile("refresh_error.txt", true, "", e);
		    }
		}

		/// <summary>
		/// Close and clear databases
		/// </summary>
		public void Close()
		{
			if (this.ConfigPond != null && !this.ConfigPond.Closed)
			{
				try
				{
					this.ConfigPond.Close();
				}
				catch {}
			}

			this.ConfigPond = null;
			
            lock (this.spList)
            {
                foreach (ServedPond sp in this.spList)
                {
                    // Each entry is locked before its pond is closed, so code that locks the same
                    // ServedPond around pond use finishes first.
                    lock (sp)
                    {
                        if (sp.Pond != null && !sp.Pond.Closed)
                        {
                            try
                            {
                                sp.Pond.Close();
                            }
                            catch { }
                        }
                    }
                }

                this.spList.Clear();
            }
		}

        /// <summary>
        /// Gets an "open" or "not open" served pond by its AxisID
        /// </summary>
        /// <param name="axisID"></param>
        /// <returns></returns>
	    public ServedPond GetByAxisID(string axisID)
	    {
	        // "AXIS" is answered even when no file record lists it.
	        if (axisID == "AXIS") return this.configSP;

	        lock (this.spList)
	        {
	            foreach (ServedPond sp in this.spList)
	            {
                    // The first match wins. The entry may have a null Pond, with the reason in
                    // ErrorMessage.
                    if(sp.AxisID==axisID) return sp;
	            }
            }
            return null;
	    }
        
        /// <summary>
        /// Find one pond that needs backing up
        /// </summary>
        /// <returns></returns>
        public ServedPond GetPondNeedingBackup()
        {
            // Compute the most recent time we would backup
            DateTime lastBackupDate = DateTime.Today.AddHours(this.controlBackupTime);
            // Example: backuptime 2 at 01:00 gives yesterday 02:00, and at 03:00 gives today
            // 02:00. Ponds last backed up before that time are due.
            if (lastBackupDate > DateTime.Now)
            {
                // We haven't reached backup time today, so we back up from yesterday
                lastBackupDate = lastBackupDate.AddDays(-1);
            }

            // Find someone who needs backing up
            lock (this.spList)
            {
                foreach (ServedPond sp in this.spList)
                {
                    // Only the first due pond is returned per call; null means none are due.
                    if (sp.DoBackup && sp.LastBackup < lastBackupDate)
                    {
                        return sp;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Checks each pond for ballooning error logs and creates one if there are any
        /// </summary>
        public void WriteDiagnosticLogs()
        {
            lock (this.spList)
            {
                foreach (ServedPond sp in this.spList)
                {
                    // Errors for one pond are ignored so the remaining ponds are still logged.
                    try
                    {
                        if (sp.Pond == null || sp.Pond.Closed) continue;
                        if (! (sp.Pond is AxLocalPond)) continue;
                        List<string> messages = ((AxLocalPond) sp.Pond).FishFile.Diagnostic_GetMessages();
                        if (messages.Count > 0)
                        {
                            // Messages are appended to a file next to the database, named after
                            // its path plus ".errors.txt".
                            StreamWriter w = new StreamWriter(sp.Path + ".errors.txt", true);
                            foreach (string s in messages) w.WriteLine("\r\n" + DateTime.Now + ": " + s);
                            w.Close();
                        }                    
                    } catch {}
                }
            }

            // Write a status log
            try
            {
                StringBuilder b = new StringBuilder();
                b.Append("Version: Axisbase 1, 20091023");

                b.Append("\r\nServing clients: " + Globals.ServingClients);

                // Held while enumerating so the connection set can't change mid-loop.
                lock (Globals.Connections)
                {
                    b.Append("\r\n\r\nConnections: " + Globals.Connections.Count);
                    foreach (AxConnection con in Globals.Connections.Values)
                    {
                        b.Append("\r\n" + con.IPAddress + " connected to " + con.ServedPond?.AxisID + " as " + con.UserName);
                    }
                }

                b.Append("\r\n\r\nDatabases:");

                lock (this.spList)
                {
                    foreach (ServedPond sp in this.spList)
                    {
                        b.Append("\r\n\r\nAxis ID: " + sp.AxisID + " in " + sp.Path );
                        if (sp.Pond != null && !sp.Pond.Closed) b.Append(" - OPEN");
                        if (sp.ErrorMessage != null) b.Append(" - ERROR:" + sp.ErrorMessage);
                    }
                }

                // Overwritten each call, so the status file holds only the latest snapshot.
                Utils.WriteErrorFile("axisbase1server.status.txt", false, b.ToString(), null);
            } catch {}
        }

        #endregion
    }

    /// <summary>
    /// Represents one AxisID served by Axis
    /// </summary>
	internal class ServedPond
	{
		/// <summary>Open pond object</summary>
		public AxPond Pond = null;
        /// <summary>If null, last refresh was successful, and pond is open</summary>
        public string ErrorMessage;

        /// <summary>Each pond has a rights cache</summary>
        public RightsCache RightsCache = null;
        /// <summary>AxisID of this served database</summary>
        public string AxisID;
        /// <summary>Caches configured file path to this database - for easy lookup</summary>
        public string Path;
        /// <summary>Time of the last backup of this database</summary>
        public DateTime LastBackup = DateTime.MinValue;
        /// <summary>True if this database should be backed up</summary>
        public bool DoBackup = false;
        /// <summary>True if this database changed since the last backup</summary>
        public bool ChangedSinceBackup = true;

        /// <summary>
        /// Constructor
        /// </summary>
        public ServedPond() {}
	}
}
