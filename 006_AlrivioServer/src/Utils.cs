using System;
using System.IO;

namespace Alrivio.Server
{
	// Utility methods
	public abstract class Utils
	{
        /// <summary>
        /// Write the given stuff to a file.
        /// </summary>
        /// <param name="filename">file name</param>
        /// <param name="append">true to append, false to overwrite</param>
        /// <param name="contents">text to write - can be null</param>
        /// <param name="ex">exception to write - can be null</param>
        public static void WriteErrorFile(string filename, bool append, string contents, Exception ex)
        {
            // Written to the application base directory, because a service's working directory is
            // not its install folder. Errors creating the file reach the caller.
            StreamWriter f = new StreamWriter(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filename), append);
            // Each entry starts with a timestamp and ends with a blank line. When append is false,
            // earlier content is replaced.
            f.WriteLine(DateTime.Now);
            if (contents != null) f.WriteLine(contents);
            if (ex != null)
            {
                f.WriteLine(ex.Message);
                f.WriteLine(ex.StackTrace);
                if (ex.InnerException != null) f.WriteLine("Inner: " + ex.InnerException.Message);
            }
            f.WriteLine();
            f.Close();
        }
    }
}
