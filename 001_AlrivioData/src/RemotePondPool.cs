/*
 * Pools authenticated AxRemotePond connections, keyed by host, port, axis ID, user and password.
 * Get reuses a matching idle connection that is still active, or creates and authenticates a new
 * one, and puts it in the in-use list. Release moves it back to the idle list unless it is closed.
 * A background thread, started once by init, runs every 15 seconds and closes idle entries last
 * used more than 120 seconds ago and in-use entries more than 60 seconds old. Both lists are
 * guarded by one lock on the available list.
 */
using System;
using Db = System.Data;
using System.Runtime.Remoting;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using Alrivio.Util;

namespace Alrivio.Data
{
    /// <summary>
    /// Used to access a remote pond, pooling authenticated connections for reuse.
    /// </summary>
    public abstract class RemotePondPool
    {
        class PoolItem
        {
            public AxRemotePond Pond;
            public string Host;
            public int Port;
            public string AxisID;
            public string User;
            public string Password;
            /// <summary>
            /// Every one of the five values must be equal, compared as ordinal strings, for a
            /// connection to be reused.
            /// </summary>
            public bool IsMatch(string host, int port, string axisID, string user, string password)
            {
                return host == Host && port == Port && axisID == AxisID && user == User && password == Password;
            }

            /// <summary>
            /// Set at creation and on each reuse in Get, but not on Release, so idle and in-use
            /// ages both count from the last Get.
            /// </summary>
            public DateTime LastUsed = DateTime.UtcNow;
            public PoolItem(AxRemotePond pond,
                string host,
                int port,
                string axisID,
                string user,
                string password)
            {
                Pond = pond;
                Host = host;
                Port = port;
                AxisID = axisID;
                User = user;
                Password = password;
            }
        }

        private static List<PoolItem> available;
        private static List<PoolItem> inUse;
        private static readonly object initLock = new object();
        /// <summary>
        /// This lazy setup runs under a lock, so only one thread creates the lists and starts a
        /// sweeper.
        /// </summary>
        private static void init()
        {
            lock (initLock)
            {
                if (available == null)
                {
                    inUse = new List<PoolItem>();
                    available = new List<PoolItem>();
                    Thread th = new Thread(doBackgroundWork);
                    th.IsBackground = true;
                    th.Start();
                }
            }
        }

        public static AxRemotePond Get(string host, int port, string axisID, string user, string password)
        {
            init();
            // Look to find a remote pond we can reuse
            lock (available)
            {
                // Scans backwards so RemoveAt(i) does not shift entries still to be visited; the
                // most recently released match is tried first.
                for (int i = available.Count - 1; i >= 0; i--)
                {
                    PoolItem item = available[i];
                    if (item.IsMatch(host, port, axisID, user, password))
                    {
                        // A match is removed before its activity is checked, so an inactive one
                        // drops out of the pool without being closed here.
                        available.RemoveAt(i);
                        if (item.Pond.IsConnectionActive())
                        {
                            inUse.Add(item);
                            item.LastUsed = DateTime.UtcNow;
                            return item.Pond;
                        }
                    }
                }
            }

            // Need a new connection and authentication for the pond in the pool
            AxRemotePond pond = new AxRemotePond(host, port, axisID, false, false);
            bool superAdmin;
            // This runs outside the lock; if Authenticate throws, nothing is added to the pool.
            pond.Authenticate(user, password, out superAdmin);
            PoolItem itemx = new PoolItem(pond, host, port, axisID, user, password);
            lock (available)
                inUse.Add(itemx);
            return pond;
        }

        public static void Release(AxRemotePond pond)
        {
            init();
            lock (available)
            {
                for (int i = inUse.Count - 1; i >= 0; i--)
                {
                    PoolItem item = inUse[i];
                    if (item.Pond == pond)
                    {
                        inUse.RemoveAt(i);
                        // A closed pond is dropped rather than pooled, and a pond not found in
                        // inUse is ignored.
                        if (!pond.Closed)
                            available.Add(item);
                        return;
                    }
                }
            }
        }

        private static void doBackgroundWork()
        {
            while (true)
            {
                Thread.Sleep(15000);
                List<AxRemotePond> closers = new List<AxRemotePond>();
                lock (available)
                {
                    DateTime now = DateTime.UtcNow;
                    DateTime cutoff = now.AddSeconds(-120);
                    for (int i = available.Count - 1; i >= 0; i--)
                    {
                        PoolItem item = available[i];
                        if (item.LastUsed < cutoff)
                        {
                            closers.Add(item.Pond);
                            available.RemoveAt(i);
                        }
                    }
                    cutoff = DateTime.UtcNow.AddSeconds(-60);
                    // This closes in-use ponds whose last Get was over 60 seconds ago, even while
                    // a caller still holds them.
                    for (int i = inUse.Count - 1; i >= 0; i--)
                    {
                        PoolItem item = inUse[i];
                        if (item.LastUsed < cutoff)
                        {
                            closers.Add(item.Pond);
                            inUse.RemoveAt(i);
                        }
                    }
                }

                // Closing happens after the lock is released, and each Close failure is swallowed
                // so the remaining ponds are still closed.
                foreach (AxRemotePond pond in closers)
                {
                    try
                    {
                        pond.Close();
                    }
                    catch { }
                }
            }
        }
    }
}
