using System;
using System.IO;

namespace Alrivio.Win32
{
    // PagedFile: the file that AxWin32BlockFile works on, written here on a plain FileStream.
    // Positions are 32-bit, so files are limited to 4 GB. Reads and writes past the end
    // behave like AxPortableBlockFile: the gap is zero-filled.
    //
    public class PagedFile
    {
        private FileStream ios;

        public PagedFile(string filename)
        {
            ios = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
        }

        // Length: setting it truncates or extends (with zeros) the file
        public uint Length
        {
            get { return (uint)ios.Length; }
            set { ios.SetLength(value); }
        }

        // Read()
        public void Read(byte[] buf, int offset, uint pos, int count)
        {
            seekWithExtend(pos);
            int done = 0;
            while (done < count)
            {
                int n = ios.Read(buf, offset + done, count - done);
                if (n <= 0)
                    break;
                done += n;
            }
            // bytes past the end read as zero
            Array.Clear(buf, offset + done, count - done);
        }

        // Write()
        public void Write(byte[] buf, int offset, uint pos, int count)
        {
            seekWithExtend(pos);
            ios.Write(buf, offset, count);
        }

        public void Flush()
        {
            ios.Flush();
        }

        public void Close()
        {
            ios.Close();
        }

        // seekWithExtend() ... zero-fills up to pos when pos is past the end
        private void seekWithExtend(uint pos)
        {
            if (pos > ios.Length)
                ios.SetLength(pos);
            ios.Seek(pos, SeekOrigin.Begin);
        }
    }
}
