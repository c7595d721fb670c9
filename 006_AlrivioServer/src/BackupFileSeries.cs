using System;
using System.Data;
using System.IO;

namespace Alrivio.Server
{
    /// <summary>
    /// Makes a collection of numbered XML files backing up the server
    /// </summary>
    public class BackupFileSeries
    {
        public BackupFileSeries(string dir)
        {
            this.dir = dir;
        }

        public void DebugWrite(DateTime d)
        {
            DataSet ds = new DataSet();
            // Names run file1, file2 and so on from a per-instance counter, so a new instance
            // reuses names. Timestamps are backdated so Cull can be exercised.
            string t = Path.Combine(this.dir, "file" + ++this.namecounter);
            ds.WriteXml(t);

            FileInfo f = new FileInfo(t);
            f.CreationTime = f.LastWriteTime = f.LastAccessTime = d;
        }

        /// <summary>
        /// Delete some of the files.  The goal is to cut the space taken up by the backup,
        /// while still preserving important time points.  In particular, this algorithm
        /// makes sure that the last few backups are conserved, and that all backups made
        /// in the last day are conservedd, and that some of the most recent backups are conserved.
        /// However, the farther back in time you go, the more discretion this method has in
        /// cutting out files.
        /// </summary>
        /// <param name="now">Pass DateTime.Now in.  This specifies what time we should consider the present.</param>
        public void Cull(DateTime now)
        {
            // Get the time since each version was created
            DirectoryInfo d = new DirectoryInfo(this.dir);
            // Every file in the directory takes part, whatever its name.
            FileInfo[] files = d.GetFiles();
            if (files.Length == 0) return;
            double[] hoursSince = new double[files.Length];
            int i;
            for (i = 0; i < files.Length; i++)
                hoursSince[i] = now.Subtract(files[i].LastWriteTime).TotalHours; // could be negative due to time conversions

            // Sort by date
            Array.Sort(hoursSince, files);

            // Select the version to delete
            double ageLimit = 0;
            // Setting a files entry to null means keep it; whatever stays non-null is deleted at
            // the end. For each age limit (0, 1, then ×1.4, growing by at most 8760 h per step),
            // the oldest file younger than the limit is kept. Example: ages 0.5, 1.2, 1.3 and 3 h
            // keep 0.5, 1.3 and 3, and delete 1.2. A thousand steps reach close to a thousand
            // years of age, so the break normally ends the loop.
            for (int foo = 0; foo < 1000; foo++)
            {
                int toDelete = Array.BinarySearch(hoursSince, ageLimit);
                if (toDelete < 0) toDelete = ~toDelete;

                if (toDelete >= 0)
                {
                    // remove version to delete (make note in array)
                    if (toDelete >= hoursSince.Length)
                    {
                        // Once every file is younger than the limit, the oldest file is kept and
                        // the loop stops.
                        files[hoursSince.Length - 1] = null;
                        break; // all out of files
                    }
                    if (toDelete - 1 >= 0)
                        files[toDelete - 1] = null;

                    // set new age limit
                    if (ageLimit == 0) ageLimit = 1;
                    else ageLimit = Math.Min(ageLimit*1.4, ageLimit + 365*24);
                }
            }

            // Delete the files still left in the array
            for (int n = 0; n < files.Length; n++)
            {
                if (files[n] != null)
                    files[n].Delete();
            }
        }

        private string dir;
        private int namecounter;
    }
}
