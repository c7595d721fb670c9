using System;
using System.Collections;
using System.Threading;

namespace Alrivio.Server
{
	/// <summary>
	/// Ensures that no conflicting database operations run in parallel
	/// </summary>
    internal class ConflictManager
    {
        private ArrayList inclusiveWorkers = new ArrayList();
        private bool exclusiveMode = false;
        /// <summary>
        /// While any exclusive request is waiting, new inclusive work is held back, so exclusive
        /// requests aren't starved by a steady stream of readers.
        /// </summary>
        private int exclusivePending = 0;
        private object exclusiveWorker = null;

        /// <summary>
        /// Many inclusive workers may run together; exclusive work runs alone. The loop polls every
        /// 10 ms and throws after 10000 tries, about 100 s. Each successful call must be paired
        /// with EndWork using the same worker object.
        /// </summary>
        public void BeginWork(object worker, bool exclusive)
        {
            int numTests = 0;
            if (exclusive)
            {
                lock (this)
                {
                    // Counted before waiting so inclusive callers start backing off at once.
                    this.exclusivePending++;
                }
            }

            try
            {
                while (true)
                {
                    if (numTests > 0)
                        Thread.Sleep(10); // just means hanging around a decent amount of time before retrying

                    numTests++;
                    if (numTests > 10000)
                        throw new Exception("Waited too long for other threads to finish");

                    lock (this)
                    {
                        if (this.exclusiveMode)
                            continue; // can't start any work while exclusive

                        if (exclusive)
                        {
                            if (this.inclusiveWorkers.Count > 0)
                                continue; // can't start exclusive work while others are working

                            // Start exclusive work
                            this.exclusiveMode = true;
                            this.exclusiveWorker = worker;
                        }
                        else
                        {
                            if (this.exclusivePending > 0)
                                continue; // need to wait for all exclusive requests to be finished

                            this.inclusiveWorkers.Add(worker);
                        }

                        // done with checks
                        break;
                    }
                }
            }
            finally
            {
                // Decremented on success and on timeout alike, so a failed exclusive wait can't
                // block inclusive work for good.
                if (exclusive)
                {
                    lock (this)
                    {
                        this.exclusivePending--;
                    }
                }
            }
        }

        public void EndWork(object worker)
        {
            lock (this)
            {
                if (this.exclusiveWorker == worker)
                {
                    this.exclusiveWorker = null;
                    this.exclusiveMode = false;
                }
                // If the worker is listed more than once, only one occurrence is removed; removing
                // a worker that is absent does nothing.
                this.inclusiveWorkers.Remove(worker);
            }
        }
    }
}
