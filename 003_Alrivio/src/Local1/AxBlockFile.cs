/*
 * Manages one file as a set of numbered, variable-size blocks. The file starts with a 32-byte
 * header and is followed by a table of 35-byte records, one per block. Subclasses supply the raw
 * read, write, length, truncate and flush operations. init() must run after the subclass
 * constructor: it creates or loads the header and table, then starts a background thread that
 * calls LazyAction every two seconds. Public methods take the instance lock, change the in-memory
 * block list (kept in ascending StartsAt order) and set dirty or pack flags. LazyAction later
 * packs the file, rewrites the table and flushes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Alrivio.Util;

namespace Alrivio.Local1
{
    // this class handles all the functions of providing file area in the local
    // file system.
    //
    abstract class AxBlockFile
    {
        /// <summary>
        /// SaveCopyAs calls this once per block to get the bytes to copy; the callee may fill the
        /// supplied extension data, which becomes the copied block's table record. Returning null
        /// or an empty array skips that block.
        /// </summary>
        internal delegate byte[] SupplyBlockContentsEvent(short bno, BlockExtData extData);

        // offsets in block table
        private const int BTAB_BNO = 0;
        /// <summary>
        /// Record layout: block number at 0 (2 bytes), start and end file positions at 2 and 10 (8
        /// bytes each), then the extension fields, with the one-byte padding flags at 34.
        /// </summary>
        private const int BTAB_START = 2;
        private const int BTAB_END = 10;
        private const int BTAB_CHAINTO = 18;
        private const int BTAB_CHAINFROM = 20;
        private const int BTAB_CHUNKSIZE = 22;
        private const int BTAB_USER4 = 24;
        private const int BTAB_USEDCHUNKS = 26;
        private const int BTAB_USER6 = 30;
        private const int BTAB_PADFLAGS = 34;
        /// <summary>
        /// Record size; record i of the table sits at 32 + 35 * i, and a record whose block number
        /// is negative ends the table.
        /// </summary>
        private const int BTAB_BTABRECSIZE = 35;

        // misc file offsets
        private const long FILEPOS_BTAB = 32;
        /// <summary>
        /// Header fields: the 4-byte counter at 8 and the one-byte open flag at 12; the header is
        /// 32 bytes, so the table starts right after it.
        /// </summary>
        private const long FILEPOS_OBJNO = 8;
        private const long FILEPOS_OPENFLAG = 12;

        // block table
        private List<Block> blocks = new List<Block>();
        /// <summary>
        /// On a new file, auto-numbered blocks begin at 20; loading raises this to the highest
        /// number found in the table.
        /// </summary>
        private short maxBlockNo = 19;
        // NOTE: init'ing these by default will prevent a tiny amount of io processing
        //       during later startup.  This number of allocations is expected for most 
        //       files.  The number 20 was chosen to provide a small amount of growth
        //       space beyond what is allocated by default.
        private int allocatedBlockCount = 20;

        // recent access cache
        private Block recentBlock1;
        /// <summary>
        /// Four most recently found blocks for findBlock(bno); a newly scanned block enters at
        /// recentBlock1 and the oldest drops off.
        /// </summary>
        private Block recentBlock2;
        private Block recentBlock3;
        private Block recentBlock4;

        // file info
        private string filename;
        /// <summary>
        /// Last counter value handed out, mirrored in the header at offset 8; int.MinValue on a new
        /// file means none has been issued.
        /// </summary>
        private int maxCounterNo;

        // internal state
        private bool blockTableDirtyInt;
        /// <summary>
        /// The Int flag is set by layout changes inside this class, the Ext flag by SetExtDataDirty
        /// after callers edit an ExtData object; either one makes LazyAction rewrite the table.
        /// </summary>
        private bool blockTableDirtyExt;
        /// <summary>
        /// Requests a pack on the next LazyAction; set by DeleteBlock, TruncateBlock and Close.
        /// </summary>
        private bool packFlag;
        /// <summary>
        /// Set by the subclass on every write or truncate and cleared by its flush, so LazyAction
        /// flushes only after changes.
        /// </summary>
        protected bool flushFlag;
        /// <summary>
        /// Once true, the lazy thread exits, and LazyAction and Close do nothing.
        /// </summary>
        protected bool closedFlag;
        /// <summary>
        /// Set only on the target file in SaveCopyAs; it drops the padding gap after padded blocks
        /// so copied blocks are laid end to end.
        /// </summary>
        private bool packedMode;

        /// <summary>
        /// Raw I/O primitives on absolute byte positions; init calls them without the lock,
        /// everything else calls them while holding the instance lock.
        /// </summary>
        abstract protected void write(byte[] buf, int offset, int count, long pos);
        abstract protected void read(byte[] buf, int offset, int count, long pos);
        abstract protected long getFileLength();
        abstract protected void truncateFile(long length);
        abstract protected void flush();

        //---- methods ----

        // constructor
        public AxBlockFile(string filename, int initialBlockCapacity)
        {
            this.filename = filename;
            // The caller's capacity replaces the default 20 table slots reserved in front of the
            // first block.
            allocatedBlockCount = initialBlockCapacity;
        }

        // init() ... call after subclass constructor to create and/or load file
        protected void init(out List<string> diags)
        {
            bool unclean = false;
            diags = new List<string>();

            // FILEPOS_BTAB is 32, which equals the header length, so this buffer holds exactly one
            // header.
            byte[] buf = new byte[FILEPOS_BTAB];
            // A file of 0 or 1 bytes is treated as new and gets a fresh header and table.
            if (getFileLength() > 1)
            {
                // read header
                read(buf, 0, 32, 0);
                // The first six header bytes must equal the fixed signature this method writes for
                // new files.
                bool match = (buf[0] == 0x61 && buf[1] == 0x78 && buf[2] == 0x69
                    && buf[3] == 0x73 && buf[4] == 0x31 && buf[5] == 0);
                if (!match)
                    throw new Exception("File is not an Axisbase 1 file");
                maxCounterNo = AxUtil.ReadInt32(buf, (int)FILEPOS_OBJNO);
                // A nonzero open flag means the previous session never reached Close; it is
                // reported through diags.
                unclean = (buf[FILEPOS_OPENFLAG] != 0);

                // mark the file as open
                byte[] at = { 1 };
                // The flag is set at once, so a crash before Close is detected on the next open.
                write(at, 0, 1, FILEPOS_OPENFLAG);
            }
            else
            {
                // write empty header
                buf[0] = 0x61; buf[1] = 0x78; buf[2] = 0x69; buf[3] = 0x73;
                buf[4] = 0x31; buf[5] = 0;
                // Starting at int.MinValue makes the first GetCounter call return int.MinValue +
                // 1.
                maxCounterNo = int.MinValue;
                AxUtil.WriteInt32(buf, (int)FILEPOS_OBJNO, maxCounterNo);
                buf[FILEPOS_OPENFLAG] = 1; // mark the file as open
                write(buf, 0, 32, 0);

                // write empty block table
                byte[] bno = new byte[BTAB_BTABRECSIZE];
                // An empty table is just the terminator record with block number -1.
                AxUtil.WriteInt16(bno, 0, -1);
                write(bno, 0, BTAB_BTABRECSIZE, FILEPOS_BTAB);
            }

            // load blocks
            long predecessorEnd = 0;
            long pos = FILEPOS_BTAB;
            // Reads records one after another until a negative block number is found.
            while (true)
            {
                // read btab block
                byte[] bbuf = new byte[BTAB_BTABRECSIZE];
                read(bbuf, 0, BTAB_BTABRECSIZE, pos);
                pos += BTAB_BTABRECSIZE;

                short bno = AxUtil.ReadInt16(bbuf, BTAB_BNO);
                if (bno < 0)
                    break;
                Block b = new Block();
                b.BNo = bno;
                b.StartsAt = AxUtil.ReadInt64(bbuf, BTAB_START);
                b.EndsAt = AxUtil.ReadInt64(bbuf, BTAB_END);
                b.ExtData.ChainTo = AxUtil.ReadInt16(bbuf, BTAB_CHAINTO);
                b.ExtData.ChainFrom = AxUtil.ReadInt16(bbuf, BTAB_CHAINFROM);
                b.ExtData.Chunksize = AxUtil.ReadInt16(bbuf, BTAB_CHUNKSIZE);
                b.ExtData.UsedChunks = AxUtil.ReadInt32(bbuf, BTAB_USEDCHUNKS);
                b.ExtData.User4 = AxUtil.ReadInt16(bbuf, BTAB_USER4);
                b.ExtData.User6 = AxUtil.ReadInt32(bbuf, BTAB_USER6);
                b.ExtData.PadFlags = bbuf[BTAB_PADFLAGS];
                blocks.Add(b);
                if (b.BNo > maxBlockNo)
                    maxBlockNo = b.BNo;

                // limited integrity checks...
                if (b.StartsAt < predecessorEnd 
                    || b.EndsAt < b.StartsAt)
                    throw new Exception("Corrupted block table - unrecoverable");
                // predecessorEnd carries the previous block's end, so blocks must be stored in
                // ascending, non-overlapping order; for example, a previous end of 500 followed by
                // a start of 480 throws.
                predecessorEnd = b.EndsAt;
            }

            if (unclean)
            {
                // This is only a warning; loading continues.
                diags.Add("File was not closed properly after the last session");
            }

            // start lazy-thread
            ThreadStart start = new ThreadStart(lazyLoop);
            Thread thread = new Thread(start);
            // As a background thread it does not keep the process alive; it loops until closedFlag
            // is set.
            thread.IsBackground = true;
            thread.Start();
        }

        // close() ... safe shutdown - make sure that flushing is complete before closing
        public virtual void Close()
        {
            if (closedFlag)
                return;
            // Forcing a pack makes the final LazyAction trim the file and write the table before
            // the open flag is cleared.
            packFlag = true;
            LazyAction();

            lock (this)
            {
                // closedFlag is set under the lock, after LazyAction, so the lazy thread cannot
                // start another pass after the file is marked closed.
                closedFlag = true;
                byte[] at = { 0 };
                write(at, 0, 1, FILEPOS_OPENFLAG);
            }
        }

        // getCounter() ... get next counter value
        public int GetCounter()
        {
            // Values run from int.MinValue + 1 up to int.MaxValue, skipping 0; once MaxValue has
            // been issued, every further call throws.
            if (maxCounterNo == int.MaxValue)
                throw new Exception("No more records can be added to this file - 4 billion key values have been exhausted");

            lock (this)
            {
                maxCounterNo++;
                // For example, after -1 the next value is 1, never 0.
                if (maxCounterNo == 0)
                    maxCounterNo++;
                byte[] newval = new byte[4];
                AxUtil.WriteInt32(newval, 0, maxCounterNo);
                // Each value is written to the header at once, so it is kept even without a table
                // rewrite.
                write(newval, 0, 4, FILEPOS_OBJNO);

                return maxCounterNo;
            }
        }

        // get all block numbers
        public short[] GetAllBlockNos()
        {
            lock (this)
            {
                // Numbers come out in list order, which is file-position order.
                short[] rslt = new short[blocks.Count];

                for (int i = 0; i < blocks.Count; i++)
                {
                    rslt[i] = blocks[i].BNo;
                }

                return rslt;
            }
        }

        // findExtData() ... get btab extended info
        public BlockExtData GetExtData(short bno)
        {
            lock (this)
            {
                Block b = findBlock(bno);
                if (b == null)
                    return null;
                // Returns the live object, not a copy; edits reach disk only on a later table
                // write, for example after SetExtDataDirty.
                return b.ExtData;
            }
        }

        // newBlock() ... create new file block
        public short NewBlock(short bno, int initialSize)
        {
            lock (this)
            {
                if (initialSize < 1)
                    throw new Exception("can't create block with no size");

                // find new block # if none given
                Block b = new Block();
                // -1 asks for an automatic number one above the highest known.
                if (bno != -1)
                {
                    if (findBlock(bno) != null)
                        throw new Exception("Newblock: block # already exists");
                    b.BNo = bno;
                }
                else
                    b.BNo = maxBlockNo = (short)(maxBlockNo + 1);

                // placeBlock sets StartsAt and EndsAt and inserts the block into the list; the
                // table itself is written later by LazyAction.
                placeBlock(b, initialSize);
                blockTableDirtyInt = true;
                // Zero-filling the new range gives the block defined contents and extends the file
                // to the block's end if it was shorter.
                byte[] newbuf = new byte[initialSize];
                write(newbuf, 0, initialSize, b.StartsAt);

                return b.BNo;
            }
        }

        // deleteBlock()
        public void DeleteBlock(short bno)
        {
            lock (this)
            {
                Block b = findBlock(bno);

                // remove block from block table
                blocks.Remove(b);
                blockTableDirtyInt = true;
                packFlag = true;

                // The cache is cleared wholesale so it cannot return the removed block.
                recentBlock1 = recentBlock2 = recentBlock3 = recentBlock4 = null;
            }
        }

        // load()
        public byte[] Load(short bno, int startPos, int length)
        {
            // Allocates exactly the number of bytes read.
            return Load(bno, startPos, length, length);
        }
        /// <summary>
        /// lengthAlloc lets the caller get a larger buffer; only the first length bytes are read,
        /// and the rest stay zero. Returns null for an unknown block.
        /// </summary>
        public byte[] Load(short bno, int startPos, int length, int lengthAlloc)
        {
            lock (this)
            {
                Block b = findBlock(bno);
                if (b == null)
                    return null;

                byte[] buf = new byte[lengthAlloc];
                read(buf, 0, length, b.StartsAt + startPos);
                return buf;
            }
        }

        // save()
        public void Save(short bno, int startPos, int length, byte[] buf, int bufOffs)
        {
            lock (this)
            {
                Block b = findBlock(bno);
                if (b == null)
                    throw new Exception("can't find block to save to");

                // The range must end within the current size; for example, with Size 100, startPos
                // 90 and length 20, the call throws.
                if (startPos + length > b.Size)
                    throw new Exception("attempt to save past end of block");

                write(buf, bufOffs, length, b.StartsAt + startPos);
            }
        }

        // getBlockSize()
        public int GetBlockSize(short bno)
        {
            lock (this)
            {
                Block b = findBlock(bno);
                if (b == null)
                    return -1;

                // Size is EndsAt minus StartsAt; -1 above signals an unknown block.
                return b.Size;
            }
        }

        // truncateBlock() ... reduce block size
        public void TruncateBlock(short bno, int newSize)
        {
            lock (this)
            {
                Block b = findBlock(bno);
                if (b == null)
                    return;
                int currentSize = b.Size;

                // An unknown block or an unchanged size is a no-op; only shrinking to at least 1
                // byte is allowed.
                if (newSize == currentSize)
                    return;

                if (newSize > currentSize)
                    throw new Exception("truncate block size > current size");
                if (newSize < 1)
                    throw new Exception("can't truncate block to no size");

                // adjust block
                b.EndsAt = b.StartsAt + newSize;
                blockTableDirtyInt = true;
                packFlag = true;
            }
        }

        // extendBlockInPlace()
        public bool ExtendBlockInPlace(short bno, int newSize)
        {
            lock (this)
            {
                int bindex;
                // The index is needed to find the next block in file order.
                Block b = findBlock(bno, out bindex);
                if (b == null)
                    return false;

                int currentSize = b.Size;
                if (newSize == currentSize)
                    return true;

                if (newSize < currentSize)
                    throw new Exception("extend block size < current size");

                long newEnd = b.StartsAt + newSize;
                bool canExtend = false;
                // The last block can always grow, because the zero-fill write below extends the
                // file.
                if (bindex == blocks.Count - 1)
                {
                    canExtend = true;
                }
                else
                {
                    Block succ = blocks[bindex + 1];
                    // For example, a start of 1000 and a new size of 300 give newEnd 1300; a
                    // successor starting at 1280 makes this return false, and the caller must
                    // relocate instead.
                    if (newEnd <= succ.StartsAt)
                        canExtend = true;
                }

                if (!canExtend)
                    return false;

                // adjust block
                byte[] zeroBuf = new byte[newSize - currentSize];
                // The new tail is zeroed at the old end before EndsAt moves, so the added bytes
                // read as zeros.
                write(zeroBuf, 0, newSize - currentSize, b.EndsAt);
                b.EndsAt = newEnd;
                blockTableDirtyInt = true;

                return true;
            }
        }

        // resizeBlockAndForget() ... abandon old block and relocate as new resize... no copying is done.
        public void ResizeBlockAndForget(short bno, int newSize)
        {
            lock (this)
            {
                int bindex;
                Block b = findBlock(bno, out bindex);
                if (b == null)
                    throw new Exception("can't find block (resize)");
                
                // The block keeps its number and ExtData but gets a new range; old bytes are not
                // copied and the new range is not zeroed.
                blocks.Remove(b);

                // b.StartsAt still holds the old start here, which placeBlock uses to avoid
                // putting the block back into the same hole.
                placeBlock(b, newSize);
                blockTableDirtyInt = true;
            }
        }

        // setExtDataDirty
        public void SetExtDataDirty()
        {
            lock (this)
            {
                // Callers must call this after editing ExtData obtained from GetExtData; otherwise
                // the change waits for some other table write.
                blockTableDirtyExt = true;
            }
        }

        // lazyAction() ... call regularly to do maintenance
        public void LazyAction()
        {
            // The flag is checked again inside the lock because Close may set it while this call
            // waits.
            if (closedFlag)
                return;

            // serialize lazy actions here
            lock (this)
            {
                if (closedFlag)
                    return;

                // pack file
                if (packFlag)
                    pack();

                // write block ext data to block table
                if (blockTableDirtyInt || blockTableDirtyExt)
                    writeBlockTable();

                // flush op system
                if (flushFlag)
                    flush();
            }
        }

        //
        //
        // scaper section
        //
        //
        public ArrayList Diag_GetBlocks()
        {
            lock (this)
            {
                ArrayList tx = new ArrayList();

                foreach (Block b in blocks)
                {
                    // recs is the block size divided by Chunksize, with "!" when Chunksize is 0 to
                    // avoid division by zero; for example, 1000 to 1400 with Chunksize 40 gives
                    // recs=10.
                    string str = "#" + b.BNo + ":  ch(" + b.ExtData.ChainFrom + "-"
                        + b.ExtData.ChainTo + ") fil(" + b.StartsAt + "-" + b.EndsAt + ") recs="
                        + (b.ExtData.Chunksize == 0
                            ? "!"
                            : ((b.EndsAt - b.StartsAt) / b.ExtData.Chunksize).ToString())
                        + "(" + b.ExtData.UsedChunks + "u)x" + b.ExtData.Chunksize;
                    tx.Add(str);
                }

                // The last entry is the whole file length, which makes holes visible.
                tx.Add("file size = " + getFileLength());

                return tx; 
            }
        }

        // saveCopyAs()
        public void SaveCopyAs(string filename, AxBlockFile.SupplyBlockContentsEvent getContents)
        {
            lock (this)
            {
                if (File.Exists(filename))
                    File.Delete(filename);
                List<string> diags;
                // The copy always uses the FileStream-based implementation, with three more table
                // slots than current blocks.
                AxBlockFile newfile = new AxPortableBlockFile(filename, blocks.Count + 3, out diags);
                // Holding the copy's lock keeps its lazy thread out until the copy is finished;
                // the nested calls below take the same lock again on this thread, which Monitor
                // allows.
                lock(newfile)
                {
                    try
                    {
                        // open new one
                        newfile.packedMode = true;

                        // transfer objno info (file counter)
                        if (maxCounterNo != int.MinValue)
                        {
                            // Setting one less and calling GetCounter writes the same value into
                            // the copy's header; for example, 57 becomes 56 and then 57 again.
                            newfile.maxCounterNo = maxCounterNo - 1;
                            newfile.GetCounter();
                        }

                        // transfer all blocks
                        foreach (Block b in blocks)
                        {
                            BlockExtData ext = new BlockExtData();
                            // Contents and extension data come from the delegate, not from this
                            // file's bytes.
                            byte[] buf = getContents(b.BNo, ext);
                            if (buf == null || buf.Length == 0)
                                continue;
                            // The copy starts empty, so each block is appended after the previous
                            // one under its original number.
                            newfile.NewBlock(b.BNo, buf.Length);
                            Block b_new = newfile.findBlock(b.BNo);
                            b_new.ExtData = ext;
                            newfile.Save(b.BNo, 0, buf.Length, buf, 0);
                        }
                    }
                    finally
                    {
                        // Close packs, writes the table, flushes and clears the open flag, even if
                        // copying failed.
                        newfile.Close();
                    }
                }
            }
        }

        //
        //
        // utility
        //
        //
        private void lazyLoop()
        {
            while (!closedFlag)
            {
                // Maintenance runs about every two seconds; the loop ends once Close sets
                // closedFlag.
                Thread.Sleep(2000);
                LazyAction();
            }
        }

        // findBlock() ... one-level search
        private Block findBlock(short bno)
        {
            // look in recent access cache
            if (recentBlock1 != null && recentBlock1.BNo == bno)
                return recentBlock1;
            if (recentBlock2 != null && recentBlock2.BNo == bno)
                return recentBlock2;
            if (recentBlock3 != null && recentBlock3.BNo == bno)
                return recentBlock3;
            if (recentBlock4 != null && recentBlock4.BNo == bno)
                return recentBlock4;
            
            // find in block list
            Block rtn = null;
            // On a cache miss this falls back to a linear scan of the list.
            foreach (Block b in blocks)
            {
                if (b.BNo == bno)
                {
                    rtn = b;
                    break;
                }
            }

            if (rtn == null)
                return null;

            // update access cache
            recentBlock4 = recentBlock3;
            recentBlock3 = recentBlock2;
            recentBlock2 = recentBlock1;
            recentBlock1 = rtn;

            return rtn;
        }

        // findBlock() one-level with index
        private Block findBlock(short bno, out int bindex)
        {
            // Returns the list index alongside the block; it neither reads nor updates the cache.
            bindex = -1;

            // find in block list
            foreach (Block b in blocks)
            {
                bindex++;
                if (b.BNo == bno)
                    return b;
            }

            bindex = -1;
            return null;
        }

        // pack() ... remove holes in the file
        private void pack()
        {
            // step 1: truncate end
            if (blocks.Count > 0)
            {
                // The file is cut at the last block's end, or at the end of the reserved table
                // area when no blocks remain.
                Block last = blocks[blocks.Count - 1];
                truncateFile(last.EndsAt);
            }
            else
            {
                truncateFile(availablePositionAfter(null));
            }
            // The flag is cleared before the loop, so one request gives one pass even if the loop
            // stops early.
            packFlag = false;

            while (true)
            {
                // step 2: measure space utilization
                long filesize = getFileLength();
                // Files under 1024 bytes are not compacted.
                if (filesize < 1024)
                    return; // small files can just live...
                // Utilization counts the table records, including the terminator, plus every
                // block's size. For example, 3 blocks totalling 400 bytes in a 2000-byte file give
                // 140 + 400 = 540, a ratio of 0.27, so packing continues.
                long utilization = (blocks.Count + 1) * BTAB_BTABRECSIZE;
                foreach (Block b in blocks)
                {
                    utilization += b.Size;
                }
                double utilPer = (double)utilization / (double)filesize;
                if (utilPer > 0.5)
                    return; // if using more than 50 per cent, break and exit.. 

                // step 3: find a block that can be moved down
                Block moveb = null;
                // The scan runs from the last block backward, so the block nearest the end that
                // fits into an earlier gap moves first.
                for (int i = blocks.Count - 1; i >= 0; i--)
                {
                    Block b = blocks[i];
                    if (blockCanMoveDown(b))
                    {
                        moveb = b;
                        break;
                    }
                }
                if (moveb == null)
                    break; // it appears to be packed as well as it can get

                // move/save block
                moveBlock(moveb);
                // The table is written right after each move, so the on-disk table matches before
                // the old area is truncated.
                writeBlockTable();

                // now truncate file...
                Block last = blocks[blocks.Count - 1];
                truncateFile(last.EndsAt);
            }
        }

        // newBlockNo() ... get next available blockno, guaranteeing not to 
        // conflict with an existing one or reuse it.
        private short nextBlockNo()
        {
            // maxBlockNo is never lowered here, so numbers from this call are not reused while the
            // file is open.
            return maxBlockNo = (short)(maxBlockNo + 1);
        }

        // blockCanMoveDown()
        private bool blockCanMoveDown(Block b)
        {
            Block pred = null;
            long blockSize = b.Size;
            // Padded blocks need twice their size, matching placeBlock.
            if ((b.ExtData.PadFlags & 1) > 0)
                blockSize *= 2;
            foreach (Block a in blocks)
            {
                // Each gap is measured from the padded end of the previous block. The size test
                // runs before the a == b test, so the gap directly in front of b counts. For
                // example, a previous end of 600, b starting at 1000 and a size of 300 give a gap
                // of 400, so the result is true.
                long predPos = availablePositionAfter(pred);
                long availBytes = a.StartsAt - predPos;
                if (availBytes >= blockSize)
                    return true;
                if (a == b)
                    return false; // exit loop when we get to the one we are moving... 
                    
                // keep going until we get to where it belongs..
                pred = a;
            }

            return false;
        }

        // placeBlock()
        private void placeBlock(Block b, int size)
        {
            // Precondition: the block must already be removed from the list.
            if (blocks.IndexOf(b) >= 0)
                throw new Exception("can't place a block that is already in block table");

            long neededBytes = size;
            if ((b.ExtData.PadFlags & 1) > 0)
                neededBytes *= 2;

            // A start of 0 means "no spot found yet"; any real spot lies past the header.
            long start = 0;
            int where = -1;

            long predEnd = availablePositionAfter(null);
            Block pred = null;
            // The first candidate is the gap between the reserved table area and the first block;
            // where stays -1, so the block is inserted at index 0.
            if (blocks.Count == 0)
            {
                start = predEnd;
            }
            else
            {
                pred = blocks[0];
                if (pred.StartsAt - predEnd >= neededBytes)
                    start = predEnd;
            }

            // look through empty spaces in file for available hole
            if (start == 0)
            {
                for (int i = 1; i < blocks.Count; i++)
                {
                    Block succ = blocks[i];
                    predEnd = availablePositionAfter(pred);
                    long holeSize = succ.StartsAt - predEnd;
                    // A hole starting at the block's old position is skipped, so moving and
                    // resizing always relocate.
                    if (holeSize >= neededBytes && predEnd != b.StartsAt) // don't go right back into where it is...
                    {
                        start = predEnd;
                        where = i - 1;
                        break;
                    }
                    pred = succ;
                }
            }

            // append to end of file
            if (start == 0)
            {
                // Otherwise the block is appended after the last block, including that block's
                // padding.
                start = availablePositionAfter(pred);
                where = blocks.Count - 1;
            }

            // add to block table
            b.StartsAt = start;
            // The range covers only size bytes; padding is the free space availablePositionAfter
            // leaves after a padded block.
            b.EndsAt = start + size;
            blocks.Insert(where + 1, b);
        }

        // availablePositionAfter() ... determine the byte address after a block... take the block lead allocation 
        // and the table heading area into account.
        private long availablePositionAfter(Block bbefore)
        {
            // the lower limit to space allocated by the BLOCKTABLE is the current block count + the number of 
            // past held in resorvation.
            int btabPositions = blocks.Count + 20;
            // Table slots are the larger of the block count plus 20 and allocatedBlockCount. For
            // example, 5 blocks with 20 allocated give 25 slots, so data starts at 32 + 35 * 25 =
            // 907.
            if (allocatedBlockCount > btabPositions)
                btabPositions = allocatedBlockCount;

            if (bbefore == null)
                return FILEPOS_BTAB + BTAB_BTABRECSIZE * btabPositions;

            // always put some space at the beginning of a block, to protect against relocation on 
            // extension in the event that the user doen't know the proper resize value
            long filepos = bbefore.EndsAt;
            // In normal mode a padded block reserves extra space equal to its size, but at least
            // 256 bytes. For example, size 100 ending at 1100 gives 1200, which is raised to 1356.
            if ((bbefore.ExtData.PadFlags & 1) > 0 && !packedMode)
            {
                filepos += bbefore.Size;
                if (filepos < bbefore.EndsAt + 256)
                    filepos = bbefore.EndsAt + 256;
            }
            return filepos;
        }

        // writeBlockTable() - write block table to disk
        private void writeBlockTable()
        {
            // ensure there is enough space for block table (adjust later for preservation of file organization
            // in the case that more blocks are added...
            while (true)
            {
                if (blocks.Count < 1)
                    break;
                // The table needs count + 1 records, including the terminator. For example, 30
                // blocks end at 32 + 31 * 35 = 1117, so a first block starting at 1000 is moved
                // away and the check repeats.
                long btabEnd = FILEPOS_BTAB + (blocks.Count + 1) * BTAB_BTABRECSIZE;
                Block b = blocks[0];
                long pos = b.StartsAt;
                if (pos >= btabEnd)
                    break;

                // move block down...
                moveBlock(b);
            }

            // save BlockTable
            long filepos = FILEPOS_BTAB;
            byte[] bbuf = new byte[BTAB_BTABRECSIZE];
            // Records are written in list order, which keeps the ascending order that init checks.
            foreach (Block b in blocks)
            {
                AxUtil.WriteInt16(bbuf, BTAB_BNO, b.BNo);
                AxUtil.WriteInt64(bbuf, BTAB_START, b.StartsAt);
                AxUtil.WriteInt64(bbuf, BTAB_END, b.EndsAt);
                AxUtil.WriteInt16(bbuf, BTAB_CHAINTO, b.ExtData.ChainTo);
                AxUtil.WriteInt16(bbuf, BTAB_CHAINFROM, b.ExtData.ChainFrom);
                AxUtil.WriteInt16(bbuf, BTAB_CHUNKSIZE, b.ExtData.Chunksize);
                AxUtil.WriteInt32(bbuf, BTAB_USEDCHUNKS, b.ExtData.UsedChunks);
                AxUtil.WriteInt16(bbuf, BTAB_USER4, b.ExtData.User4);
                AxUtil.WriteInt32(bbuf, BTAB_USER6, b.ExtData.User6);
                bbuf[BTAB_PADFLAGS] = b.ExtData.PadFlags;
                write(bbuf, 0, BTAB_BTABRECSIZE, filepos);
                filepos += BTAB_BTABRECSIZE;
            }
                    
            // write end..
            AxUtil.WriteInt16(bbuf, BTAB_BNO, -1);
            // The terminator written after the last record ends the table on the next load.
            write(bbuf, 0, BTAB_BTABRECSIZE, filepos);

            // Both flags clear only after the whole table and its terminator are written.
            blockTableDirtyExt = blockTableDirtyInt = false;
        }

        // moveBlock()
        private void moveBlock(Block b)
        {
            // The data is held in memory, so it is safe even if the new range overlaps the old
            // one.
            int size = b.Size;
            byte[] moveBuf = new byte[size];
            read(moveBuf, 0, size, b.StartsAt);
            blocks.Remove(b);

            placeBlock(b, size);

            // The old area is left as it is and becomes a hole.
            write(moveBuf, 0, size, b.StartsAt);
            blockTableDirtyInt = true;
        }

        //----- class defs ------
        internal class BlockExtData
        {
            /// <summary>
            /// These fields are persisted in each table record; PadFlags bit 0 is the only one this
            /// class interprets, doubling the space reserved for the block.
            /// </summary>
            public short ChainTo;
            public short ChainFrom;
            public short Chunksize;
            public short User4;
            public int UsedChunks;
            public int User6;
            public byte PadFlags; // bit0 ... this block is extend-padded to preserve position on promote to level 2
        }

        private class Block
        {
            public short BNo;
            public long StartsAt;
            public long EndsAt;
            public BlockExtData ExtData;

            public Block()
            {
                ExtData = new BlockExtData();
            }

            public int Size
            {
                get
                {
                    // Narrowed to int, so every block size must fit in an int.
                    return (int)(EndsAt - StartsAt);
                }
            }
        }
    }
}
