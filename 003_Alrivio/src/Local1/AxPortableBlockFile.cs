/*
 * Implements the block-file primitives with a FileStream opened for exclusive read/write. Any read
 * or write past the current end first pads the file with zero bytes. Each write or truncate sets
 * flushFlag so the base class's LazyAction flushes later.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Alrivio.Win32;

namespace Alrivio.Local1
{
    class AxPortableBlockFile: AxBlockFile
    {
        private FileStream ios;
        
        public AxPortableBlockFile(string filename, int initialBlockCapacity, out List<string> diags)
            : base(filename, initialBlockCapacity)
        {
            // use standard system library to do file work
            ios = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            // If init throws, the stream is closed before the exception is passed on.
            try
            {
                init(out diags);
            }
            catch (Exception e)
            {
                Close();
                throw e;
            }
        }

        // write()
        protected override void write(byte[] buf, int offset, int count, long pos)
        {
            seekWithExtend(pos);
            ios.Write(buf, offset, count);
            // This marks pending data for the next LazyAction flush.
            flushFlag = true;
        }

        // read()
        protected override void read(byte[] buf, int offset, int count, long pos)
        {
            seekWithExtend(pos);
            ios.Read(buf, offset, count);
        }

        // getFileLength()
        protected override long getFileLength()
        {
            return ios.Length;
        }

        // flush()
        protected override void flush()
        {
            ios.Flush();
            flushFlag = false;
        }

        // seekWithExtend()
        protected void seekWithExtend(long pos)
        {
            // The gap is filled with zero bytes one at a time; for example, length 100 and pos 130
            // write 30 zeros before the seek.
            long length = ios.Length;
            if (pos > length)
            {
                // extend file
                ios.Seek(0, SeekOrigin.End);
                for (long i = length; i < pos; i++)
                {
                    ios.WriteByte(0);
                }
                flushFlag = true;
            }
            ios.Seek(pos, SeekOrigin.Begin);
        }

        /// <summary>
        /// The base close runs first (pack, table, open flag); the stream is then flushed and
        /// closed even if that fails, and any flush error is swallowed so Close still happens.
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
                        ios.Flush();
                    }
                    catch(Exception)
                    {
                    }
                    ios.Close();
                }
            }
        }

        // truncateFile()
        protected override void truncateFile(long length)
        {
            ios.SetLength(length);
            // Shrinking or growing the file counts as a change needing flush.
            flushFlag = true;
        }
    }
}
