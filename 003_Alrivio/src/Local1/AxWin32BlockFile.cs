/*
 * Implements the block-file primitives on a PagedFile. Every position and length is narrowed to
 * uint, and values above uint.MaxValue throw "File is too large". Writes and truncates set
 * flushFlag for the base class's periodic flush.
 */
using System;
using System.Collections.Generic;

using Alrivio.Win32;

namespace Alrivio.Local1
{
    // AxBlockFile implementation using PagedFile (win32) mechanism
    //
    class AxWin32BlockFile: AxBlockFile
    {
        private PagedFile file;

        public AxWin32BlockFile(string filename, int initialBlockCapacity, out List<string> diags)
            : base(filename, initialBlockCapacity)
        {
            file = new PagedFile(filename);
            try
            {
                init(out diags);
            }
            catch (Exception e)
            {
                // If init throws, the paged file is closed before the exception is passed on.
                Close();
                throw e;
            }
        }

        protected override long getFileLength()
        {
            return file.Length;
        }

        // checkHugeSize() ... trap out files that don't fit in file page
        private uint checkHugeSize(long x)
        {
            // For example, a position of 5,000,000,000 is above uint.MaxValue (4,294,967,295) and
            // throws.
            if (x > uint.MaxValue)
                throw new Exception("File is too large");

            return (uint)x;
        }

        // read()
        protected override void read(byte[] buf, int offset, int count, long pos)
        {
            uint upos = checkHugeSize(pos);
            file.Read(buf, offset, upos, count);
        }

        // write()
        protected override void write(byte[] buf, int offset, int count, long pos)
        {
            uint upos = checkHugeSize(pos);
            file.Write(buf, offset, upos, count);
            // This marks pending data for the next LazyAction flush.
            flushFlag = true;
        }

        // flush
        protected override void flush()
        {
            file.Flush();
            flushFlag = false;
        }

        /// <summary>
        /// The base close runs first; the paged file is then flushed and closed even if that fails,
        /// and flush errors are swallowed.
        /// </summary>
        public override void Close()
        {
            try
            {
                base.Close();
            }
            finally
            {
                lock (this)
                {
                    try
                    {
                        file.Flush();
                    }
                    catch(Exception)
                    {
                    }
                    file.Close();
                }
            }
        }

        // truncateFile()
        protected override void truncateFile(long length)
        {
            uint ulength = checkHugeSize(length);

            // The length is set through the Length property after the size check.
            file.Length = ulength;
            flushFlag = true;
        }
    }
}
