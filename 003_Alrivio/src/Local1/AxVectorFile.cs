using System;
using System.Collections;
using System.Collections.Generic;

namespace Alrivio.Local1
{
	/// <summary>
	/// Stores vectors as chains of blocks in an AxBlockFile. A vector's number is the number of its
	/// first block. In managed vectors a chunk whose first 4 bytes are zero counts as blank, and
	/// each block's UsedChunks counts its non-blank chunks.
	/// </summary>
	public class AxVectorFile {
		/// <summary>
		/// Byte thresholds. rewriteManagedBlock joins neighbours whose used chunks total under
		/// 600000 bytes and splits a block whose used chunks exceed 800000. Extend stops growing a
		/// block once it reaches 800000 bytes.
		/// </summary>
		const int BLOCKSIZE_MIN_SPLIT = 800000;
		const int BLOCKSIZE_MAX_JOIN = 600000;
		const int MAX_BLOCKS_IN_VECTOR = 2000;
		byte PADMASK_UNMANAGED = 1;
		byte PADMASK_MANAGED = 2;
		byte PADMASK_SPARSE =  4;

		ArrayList vectors = new ArrayList();
		AxBlockFile file;
		/// <summary>
		/// The four most recently looked-up vectors, checked by findVector before the linear
		/// search.
		/// </summary>
		Vector recentVector1; //no LRU tricks because not enough of them, though perhaps can never hurt
		Vector recentVector2; //gain 30% on 100000 gotos
		Vector recentVector3;
		Vector recentVector4;
		int optimizeCounter1;
		Dictionary<short, NewBlockInfo> blockInfosToCopy;

		class VBlock {
			public short Bno;
			public int NChunks; //#chunks allocated to this block
			public AxBlockFile.BlockExtData ExtData;
			public int ChunkNo;
			/// <summary>
			/// Index within this block of the last non-blank chunk, or -1 when unknown.
			/// </summary>
			public int LastUsed = -1;
		}

		class Vector {
			public short BNo;
			public short ChunkSize;
			public int TotChunks;
			public ArrayList Chain = new ArrayList();
			public bool Managed;
			public bool Sparse;
			public int WindowStart = -1; //chunk # of 1st chunk in buffer, or -1 if invalid
			public byte[] DataWindow;
			public int WindowChunks; //chunks in buffer
			public bool InsertMode; //inserted blank chunk not yet saved to disk
			public int CurrentChunk;
			public VBlock FirstBlock() {return (VBlock)Chain[0];}
			public VBlock LastBlock() {return (VBlock)Chain[Chain.Count - 1];}
		}

		/// <summary>
		/// Rebuilds every vector from the chain links in block headers. Damage is repaired where
		/// possible and reported in diags rather than thrown.
		/// </summary>
		public AxVectorFile(string filename, out List<string> diags) { //throws exceptions
			//block headers are 16 bytes. This leaves 480 bytes on 512-byte hard disk sectors.
			//windows might be smart enough to honor 512 byte writes on 512-byte cylinders.
			//the speed penalty which might accrue on the few accesses that cross a cylinder boundary
			//would be far outweighted by the benefit of avoiding read-modify-write cycles
			if(Environment.OSVersion.Platform == PlatformID.Win32NT) {
				file = new AxWin32BlockFile(filename, 20, out diags);
			} else {
				file = new AxPortableBlockFile(filename, 20, out diags);
			}
			bool selfrepairUsedCounts = false;
			
			//construct a Vector object for each header-containing block...
			//and a VBlock object for each block, allowing definition of chains.
			short[] bnos = file.GetAllBlockNos();
			AxBlockFile.BlockExtData extData;
			Vector vector;
			short nextBlockInMyChain;
			int chunknum;
			VBlock vb;
			int bsize;
			int nchunksToMakeItIntegral;
			foreach(short thisBno in bnos) {
				extData = file.GetExtData(thisBno);
				// Only chain heads start a vector; other blocks are reached through ChainTo below.
				if(extData.ChainFrom > 0) {
					continue;
				}
				vector = new Vector();
				vector.BNo = thisBno;
				vector.ChunkSize = extData.Chunksize;
				// A head rejected here is never claimed, so it is deleted as an orphan further
				// down, along with its chain.
				if(vector.ChunkSize <= 0) {
					diags.Add("zero chunksize encountered; vector #" + thisBno + " not loaded");
					continue;
				}
				vector.Managed = (extData.PadFlags & PADMASK_MANAGED) > 0;
				vector.Sparse = (extData.PadFlags & PADMASK_SPARSE) > 0;
				this.vectors.Add(vector);

				nextBlockInMyChain = thisBno;
				chunknum = 0;
				// A ChainTo of 0 ends the chain.
				while(nextBlockInMyChain > 0) {
					vb = new VBlock();
					vb.Bno = nextBlockInMyChain;
					vb.ExtData = file.GetExtData(nextBlockInMyChain);
					if(vb.ExtData == null) {
						diags.Add("referenced block not found; block #" + nextBlockInMyChain + " not included");
						break;
					}
					if(vb.ExtData.Chunksize != vector.ChunkSize) {
						diags.Add("chunk size changed within a vector");
						vb.ExtData.Chunksize = vector.ChunkSize;
					}
					if(!vector.Managed) {
						vb.ExtData.UsedChunks = 0; //not used, insurance
					}
					// ChunkNo is the vector-wide number of the block's first chunk, that is, the
					// running total of the blocks before it.
					vb.ChunkNo = chunknum;
					bsize = file.GetBlockSize(nextBlockInMyChain);
					vb.NChunks = bsize / vector.ChunkSize;
					if(vb.NChunks < 1 || vb.ExtData.UsedChunks > vb.NChunks) {
						diags.Add("block " + vb.Bno + " too small or used count > 100%");
						selfrepairUsedCounts = true; //can happen if power failure during operations
					}
					// Cuts off the trailing partial chunk. For example, a 100-byte block with
					// 24-byte chunks keeps 4 chunks, or 96 bytes.
					if(vb.NChunks * vector.ChunkSize != bsize) {
						diags.Add("block " + vb.Bno + " is not an integral number of chunks");
						nchunksToMakeItIntegral = vb.NChunks * vector.ChunkSize;
						file.TruncateBlock(vb.Bno, nchunksToMakeItIntegral);
					}
					chunknum += vb.NChunks;
					vector.Chain.Add(vb);
					// Only reported; loading continues.
					if(vector.Chain.Count > MAX_BLOCKS_IN_VECTOR) {
						diags.Add("Too many blocks in a vector"); //fixed limit of 2000 blocks in vector
					}
					nextBlockInMyChain = vb.ExtData.ChainTo;
				}
				vector.TotChunks = chunknum;
			}

			short bno;
			int j;

			foreach(Vector v in vectors) {
				VBlock lastb = v.FirstBlock();
				// Forces the chain ends to 0, so later walks stop at the first and last loaded
				// block even when the chain was cut short by a missing block.
				lastb.ExtData.ChainFrom = 0;
				lastb = v.LastBlock();
				lastb.ExtData.ChainTo = 0;
				foreach(VBlock b in v.Chain) {
					bno = b.Bno;
					// Marks each claimed block with -1 so the orphan pass below skips it.
					for(j = 0;j < bnos.Length;j++) {
						if(bnos[j] == bno) {
							bnos[j] = -1;
							break;
						}
					}
				}
				// Any block can set the flag during loading, so once it is set every vector's
				// counts are recomputed, not only the vector with the bad block.
				if(selfrepairUsedCounts) {
					try {
						Diag_FixUsedCountCorruption(v.BNo);
					} catch(Exception e) {
						diags.Add(e.Message);
					}
				}
			}
			foreach(short b in bnos) { //all orphan blocks must be zero length due to failure to write header after create
				if(b != -1) {
					diags.Add("block #" + b + "is unused; has been removed");
					try {
						file.DeleteBlock(b);
					} catch {}
				}
			}
		}

		public void Close() {
			//for unit test because it checks for leakage of filehandles.. should call in normal operation as well
			file.Close();
			vectors = null; //further operations will cause exception
			file = null;
		}

		public int GetCounter() {
			return file.GetCounter();
		}
		/// <summary>
		/// Invalidates the window so the next Goto reloads from disk.
		/// </summary>
		private void cleanup(Vector v) { //op in progress is complete
			v.WindowStart = -1;
			v.WindowChunks = 0;
			v.DataWindow = null;
		}

		public bool GetInfo(short vno,ref short chunksize,ref bool isManaged,ref int chunkCount) { //for scanning
			Vector v = findVector(vno);
			if(v == null) {
				return false;
			}
			chunksize = v.ChunkSize;
			isManaged = v.Managed;
			chunkCount = v.TotChunks;
			return true;
		}
		public int GetChunkCount(short vno) {
			Vector v = findVector(vno);
			if(v == null) {
				return -1;
			}
			return v.TotChunks;
		}

		/// <summary>
		/// Returns a buffer and the offset of the chunk in it. callerData is null when chunknum is
		/// past the last chunk. A chunk inside the cached window is served without disk access.
		/// </summary>
		public void Goto(short vno,int chunknum,out byte[] callerData,out int callerOffs) {
			Vector v = findVector(vno);
			if(v == null) {
				throw new Exception("vector not found (goto)");
			}
			// A Goto abandons a pending Insert.
			v.InsertMode = false;
			v.CurrentChunk = chunknum;
			
			if(v.DataWindow != null) {
				if (chunknum >= v.WindowStart && chunknum < v.WindowStart + v.WindowChunks) {
					callerData = v.DataWindow;
					callerOffs = (chunknum - v.WindowStart) * v.ChunkSize;
					return;
				}
			}

			VBlock b;
			int nchunksInThisBlock;
			int chunkinBlock;
			chunknumToBlock(v,chunknum,out nchunksInThisBlock,out b,out chunkinBlock,false);
			if(b == null) {
				callerData = null; //at end
				callerOffs = 0;
				return;
			}
			if(chunkinBlock >= b.NChunks) {
				throw new Exception("inernal: nchunks corrupted");
			}

			//we now know we need to load the data.. now we just decide how much to load
			int bytesToLoad = 4096;
			int nchunksToLoad = bytesToLoad / v.ChunkSize; //day's chunk size is 24 bytes. That means we're usually loading 170 chunks
			// The window holds 4096 bytes' worth of chunks, at least one, and never runs past the
			// end of the block, so a window always lies inside one block. With 24-byte chunks that
			// is 4096/24 = 170 chunks.
			int chunksRemainingInBlock = b.NChunks - chunkinBlock;
			if(nchunksToLoad < 1) {
				nchunksToLoad = 1;
			}
			if (nchunksToLoad > chunksRemainingInBlock) {
				nchunksToLoad = chunksRemainingInBlock;
			}

			int blockOffs = chunkinBlock * v.ChunkSize;
			int btoload = v.ChunkSize * nchunksToLoad; 
			if(btoload == 0) {
				throw new Exception("internal: goto buflen == 0");
			}
			// The window starts at the requested chunk, so callerOffs is 0.
			v.WindowStart = chunknum;
			v.WindowChunks = nchunksToLoad;
			v.DataWindow = file.Load(b.Bno,blockOffs,btoload);
			callerData = v.DataWindow;
			callerOffs = 0;
		}

		/// <summary>
		/// Appends one chunk to an unmanaged vector and returns its chunk number.
		/// </summary>
		public int Extend(short bno,byte[] newchunk) { //don't call pack exact blocks later
			Vector v = findVector(bno);
			if(v == null) {
				throw new Exception("vector not found (extend)");
			}
			if(v.Managed) {
				throw new Exception("cant call extend on managed vector");
			}
			if(newchunk.Length != v.ChunkSize) {
				throw new Exception("attempt to extend vector using wrong size chunk");
			}
			VBlock b = v.LastBlock();
			int sizeb = b.NChunks * v.ChunkSize;
			// Below 800000 bytes the last block grows by one chunk. Otherwise a new one-chunk
			// block is chained after it.
			if(sizeb < BLOCKSIZE_MIN_SPLIT) { //extend the block..
				b.NChunks++;
				int newsiz = b.NChunks * v.ChunkSize;
				// ResizeBlockAndForget discards the contents, so the existing bytes are read first
				// and written back before the new chunk is saved.
				if(! file.ExtendBlockInPlace(b.Bno,newsiz)) {
					byte[] b1;
					b1 = file.Load(b.Bno,0,sizeb);
					file.ResizeBlockAndForget(b.Bno,newsiz);
					file.Save(b.Bno,0,sizeb,b1,0);				
				}
				file.Save(b.Bno,sizeb,v.ChunkSize,newchunk,0);
				v.TotChunks++;
				if(b.ChunkNo + b.NChunks != v.TotChunks) {
					throw new Exception("internal98475b");
				}
				return b.ChunkNo + b.NChunks - 1;
			} else {
				VBlock b1 = insertBlock(v,b,v.Chain.Count - 1,1);
				file.Save(b1.Bno,0,v.ChunkSize,newchunk,0);
				if(b1.ChunkNo != v.TotChunks) {
					throw new Exception("internal98475");
				}
				v.TotChunks++;
				return b1.ChunkNo;
			}
		}
		public void Truncate(short bno,int chunkcount) { //don't call pack exact blocks later
			//truncate does NOT shrink physical storage ... that is lazily done by pack
			Vector v = findVector(bno);
			if(v == null) {
				throw new Exception("vector not found (truncate)");
			}
			if(v.Managed) {
				throw new Exception("cant call truncate on managed vector");
			}
			if(chunkcount >= v.TotChunks) {
				throw new Exception("attempt to truncate vector to larger or equal size");
			}
			// Keeping at least one chunk means the first block is never deleted;
			// removeBlockFromChain refuses index 0.
			if(chunkcount < 1) {
				throw new Exception("attempt to truncate vector to zero size");
			}
			// Deletes whole trailing blocks that start at or after chunkcount, then trims the last
			// remaining block to the chunks still needed.
			while(v.TotChunks > chunkcount) {
				VBlock b = v.LastBlock();
				if(chunkcount <= b.ChunkNo) {
					v.TotChunks = b.ChunkNo;
					removeBlockFromChain(v,b,v.Chain.Count - 1);
					file.DeleteBlock(b.Bno);
				} else {
					int chunksToKeep = chunkcount - b.ChunkNo;
					file.TruncateBlock(b.Bno,chunksToKeep * v.ChunkSize);
					b.NChunks = chunksToKeep;
					v.TotChunks = chunkcount;
				}
			}
		}

		/// <summary>
		/// Only prepares a blank one-chunk window in insert mode. Nothing reaches the disk until
		/// Save, and Delete or Goto discard it.
		/// </summary>
		public void Insert(short bno,int chunknum,out byte[] callerData,out int callerOffs) {
			//insert is inefficient if aggregate of inserted chunks exceeds 2k
			//because it may have to reorganize back to end of the block
			Vector v = findVector(bno);
			if(v == null) {
				throw new Exception("vector not found (insert)");
			}
			if(! v.Managed) {
				throw new Exception("cant call insert on unmanaged vector");
			}
			v.DataWindow = new byte[v.ChunkSize];
			v.WindowStart = chunknum;
			v.WindowChunks = 1;
			v.InsertMode = true;
			v.CurrentChunk = chunknum;
			callerData = v.DataWindow;
			callerOffs = 0;
		}

		/// <summary>
		/// Marks a chunk blank by zeroing its first 4 bytes, and may repack its block. Returns
		/// false only when the block was rewritten.
		/// </summary>
		public bool Delete(short bno,int chunknum,bool allowPack) { //return true if block tests probably blank
			Vector v = findVector(bno);
			if(v == null) {
				throw new Exception("vector not found (delete)");
			}
			if(! v.Managed) {
				throw new Exception("can't call delete on unmanaged vector");
			}
			if(v.InsertMode) { //discard the new chunk
				v.InsertMode = false;
				cleanup(v);
				return true;
			}
			VBlock b;
			int nchunksInThisBlock;
			int chunkinBlock;
			// The third out value is the block's index in the chain, which is what
			// rewriteManagedBlock takes.
			chunknumToBlock(v,chunknum,out nchunksInThisBlock,out b,out chunkinBlock,false);
			if(b == null) {
				throw new Exception("can't delete nonexistent chunk number");
			}
			byte[] buf = file.Load(b.Bno,chunkinBlock * v.ChunkSize,4);
			if(buf[0] == 0 && buf[1] == 0 && buf[2] == 0 && buf[3] == 0) {
				return true; //already sparse 
			}
			buf[0] = 0;
			buf[1] = 0;
			buf[2] = 0;
			buf[3] = 0;
				//we used to load and save the whole chunk.. but really all we have to do to delete is
				//get the first 4 bytes and set to zero
			file.Save(b.Bno,chunkinBlock * v.ChunkSize,4,buf,0);
			b.ExtData.UsedChunks--;
			file.SetExtDataDirty();
			cleanup(v);
			bool dreorg = false;
			// Repacks when fewer than half of the block's slots are used, or fewer than a quarter
			// for sparse vectors. For example, a non-sparse block of 100 chunks with 49 used is
			// repacked.
			if(allowPack) {
				if(v.Sparse) //allow 4 times as much sparseness
					dreorg = b.ExtData.UsedChunks < b.NChunks / 4;
				else
					dreorg = b.ExtData.UsedChunks < b.NChunks / 2;
				// The counter advances only on deletes that allow packing and resets after any
				// rewrite.
				if(++optimizeCounter1 > 100) { //because upon reload or vector expansion, one could wind up
					dreorg = true; //with a block full of nulls, which would affect all subsequent scans negatively
				}
			}
			if(dreorg) {
				rewriteManagedBlock(v,nchunksInThisBlock,null,0);				
				optimizeCounter1 = 0;
			}
			return ! dreorg;
		}

		/// <summary>
		/// Writes the windowed chunk to the position set by Goto or Insert. With failIfWasBlank,
		/// overwriting a blank chunk is an error.
		/// </summary>
		public void Save(short vno,bool failIfWasBlank) {
			Vector v = findVector(vno);
			if(v == null) {
				throw new Exception("vector not found (save)");
			}
			if(v.DataWindow == null) {
				throw new Exception("data window no longer valid on save");
			}
			int chunknumT0 = 0;
			// In insert mode the window holds only the new chunk, at offset 0.
			if(! v.InsertMode) {
				chunknumT0 = v.CurrentChunk - v.WindowStart;
			}
			if(chunknumT0 < 0 || chunknumT0 >= v.WindowChunks) {
				throw new Exception("internal: can't save due to bug in chunknum calc");
			}
			int offsT0 = chunknumT0 * v.ChunkSize;
			if(v.Managed) { //forbid saving blank chunk because of use of blank as flag
				if(v.DataWindow[offsT0] == 0 && v.DataWindow[offsT0 + 1] == 0 &&
					v.DataWindow[offsT0 + 2] == 0 && v.DataWindow[offsT0 + 3] == 0) {
					throw new Exception("attempt to save a blank chunk");
				}
			}
			//locate chunk data goes to
			VBlock b;
			int chunkinBlock;
			int bindex;
			// allowPastEnd maps a chunk beyond the end to the last block, with chunkinBlock at or
			// past NChunks. No blank test is made for such a chunk.
			chunknumToBlock(v,v.CurrentChunk,out bindex,out b,out chunkinBlock,true);
			if(b == null) { //past end?
				throw new Exception("can't save: can't find chunk number");
			}
			int offs = chunkinBlock * v.ChunkSize;
			if(b.LastUsed < -1) {
				throw new Exception("Internal 7RD31");
			}
			bool wasblank = false;
			byte[] bufT2;
			if(chunkinBlock < b.NChunks) {
				bufT2 = file.Load(b.Bno,offs,4);
				wasblank = bufT2[0] == 0 && bufT2[1] == 0 && bufT2[2] == 0 && bufT2[3] == 0;
			}
			if(wasblank) {
				if(failIfWasBlank){
					throw new Exception("Internal 7RD33");
				}
			}

			// An insert over a blank chunk is written in place like an update; otherwise existing
			// chunks are shifted to make room.
			bool dosave = ! v.InsertMode;
			if(v.InsertMode) {
				if(wasblank) {
					dosave = true;
				}
			}
			v.InsertMode = false;
			if(dosave) {
				if(wasblank && v.Managed) {
					b.ExtData.UsedChunks += 1;
				}
				file.Save(b.Bno,offs,v.ChunkSize,v.DataWindow,offsT0);
				if(b.LastUsed >= 0 && b.LastUsed < chunkinBlock) {
					b.LastUsed = chunkinBlock;				
				}
			} else {
				if(! v.Managed) {
					throw new Exception("Internal BAP731");
				}
				byte[] dstBlockImage;
				int nchunksPreceedingTheInsertedChunk;
				bool result = loadChunkForInsert(v,b,chunkinBlock,out dstBlockImage,out nchunksPreceedingTheInsertedChunk);
				// LastUsed is kept only while the shifted range provably ends before it.
				if(chunkinBlock + nchunksPreceedingTheInsertedChunk > b.LastUsed) {
					b.LastUsed = -1;// no way to know what ending state is for sure
				}
				// A blank chunk was found later in the block, so the new chunk and the chunks
				// before that blank are written back shifted by one.
				if(result) {
					Array.Copy(v.DataWindow,offsT0,dstBlockImage,0,v.ChunkSize);
					file.Save(b.Bno,offs,nchunksPreceedingTheInsertedChunk*v.ChunkSize,dstBlockImage,0);
					b.ExtData.UsedChunks++;
				}
				// There is no blank chunk before the end of the block, so the whole block is
				// rebuilt with the chunk inserted. This may also join or split blocks.
				if(! result) {
					rewriteManagedBlock(v,bindex,v.DataWindow,chunkinBlock);
				}
			}
			cleanup(v);
			file.SetExtDataDirty(); //yes we do this also on delete.. as we have no ability to know if we have a sparse block
		}

		/// <summary>
		/// A vno greater than 0 requests that block number, which must be unused; a negative vno
		/// lets the block file choose. sparse is ignored for unmanaged vectors.
		/// </summary>
		public short NewVector(short chunksize,short vno,int initialchunks,bool managed,bool sparse) { //vno is for a pack operation
			if(vno == 0) {
				throw new Exception("bad new vector #: 0");
			}
			if(vno > 0) {
				short[] bnos = file.GetAllBlockNos();
				foreach(short bno in bnos) {
					if(bno == vno) {
						throw new Exception("new vector # already in use");
					}
				}
			}
			vno = file.NewBlock(vno,initialchunks * chunksize);
			byte padflags;
			if(managed) {
				padflags = PADMASK_MANAGED;
				if(sparse) {
					padflags |= PADMASK_SPARSE;
				}
			} else {
				padflags = PADMASK_UNMANAGED;
			}
			VBlock b = new VBlock();
			b.Bno = vno;
			b.NChunks = initialchunks;
			b.ExtData = file.GetExtData(vno);
			b.ExtData.Chunksize = chunksize;
			b.ExtData.PadFlags = padflags;
			Vector v = new Vector();
			v.BNo = vno;
			v.Chain.Add(b);
			v.Managed = managed;
			v.Sparse = managed ? sparse : false;
			v.TotChunks = initialchunks;
			v.ChunkSize = chunksize;
			vectors.Add(v);
			file.SetExtDataDirty();
			return vno;
		}

		public void DeleteVector(short vno) {
			Vector v = findVector(vno);
			if(v == null) {
				throw new Exception("can't find vector to delete");
			}
			foreach(VBlock b in v.Chain) {
				file.DeleteBlock(b.Bno);
			}
			vectors.Remove(v);
			// Cache entries could still point at the removed vector.
			recentVector1 = recentVector2 = recentVector3 = recentVector4 = null;
		}

		/// <summary>
		/// Returns the chunk number just after the last non-blank chunk of the last block. Earlier
		/// blocks are not examined.
		/// </summary>
		public int AppendPosition(short vno) {
			Vector v = findVector(vno);
			if(v == null) {
				throw new Exception("can't find vector for AppendPosition");
			}
			//total chunks is computed amidst other activities in other methods
			//during the load
			int retn = -1;
				VBlock b = v.LastBlock();
			// UsedChunks of 0 means the whole last block is blank.
			if(b.ExtData.UsedChunks == 0) { //optimize easy case
				return b.ChunkNo;
			}
			if(b.LastUsed != -1) {
				return b.ChunkNo + b.LastUsed + 1; //assume vector not screwed up.. not previously extended 
			}
				//now we look backwards as if we seek we must as otherwise our usedchunks thing would be worthless
			int nchunksToLoad = 2048 / v.ChunkSize;
			if(nchunksToLoad > b.NChunks) {
				nchunksToLoad = b.NChunks;
			}
			int startChunkInBlock = b.NChunks - nchunksToLoad;
			bool found = false;
			while(nchunksToLoad > 0) {
				int btoload = nchunksToLoad * v.ChunkSize;
				byte[] buf = file.Load(b.Bno,startChunkInBlock * v.ChunkSize,btoload);
				int currentChunkInBlock = startChunkInBlock + nchunksToLoad; 
				int offsInBuf = btoload - v.ChunkSize;
				while(offsInBuf >= 0) {
					currentChunkInBlock--;
					if(buf[offsInBuf] == 0 && buf[offsInBuf + 1] == 0 && buf[offsInBuf + 2] == 0 && buf[offsInBuf + 3] == 0) {
						// Keeps the lowest blank chunk that lies after the last non-blank one.
						retn = currentChunkInBlock + b.ChunkNo;

					} else {
						found = true;
						b.LastUsed = currentChunkInBlock;
						break;
					}
					offsInBuf -= v.ChunkSize;
				}
				if(found) {
					break;
				}
				startChunkInBlock -= nchunksToLoad;
				if(startChunkInBlock < 0) {
					nchunksToLoad += startChunkInBlock;
					startChunkInBlock = 0;
				}
			}
			if(retn != -1) { //nothing in block with usedcount > 0
				return retn; //this covers them all -- IF useccount is working correctl at all times
							//if block allocated with size=0 it won't be in vector structure so that works
			}
			// retn still being -1 here means either the last chunk is used, so appending goes past
			// the end, or no chunk was scanned at all.
			if(found) {
				return v.TotChunks;
			} else {
				if(b.ExtData.UsedChunks != 0) {
					throw new Exception("AppendPosition detected bad usedcount");
				}
				return b.ChunkNo; //a zero length block for schema! or number of chunks were erroneous...
			}
		}
		public ArrayList Diag_GetVectors() { //for unit test
			string s;
			int acc;
			int usedchunks;
			ArrayList retn = new ArrayList();
			foreach(Vector v in vectors) {
				s = "#" + v.BNo + ": " + v.ChunkSize + "x" + v.TotChunks;
				acc = 0;
				foreach(VBlock b in v.Chain) {
					usedchunks = b.ExtData.UsedChunks;
					acc += usedchunks;
					s = s + " >#" + b.Bno + "(" + usedchunks + "/" + b.NChunks + ")";
				}
				retn.Add(s);
				retn.Add("    totu=" + acc);
			}
			return retn;
		}
		public int GetVectorUsedChunks(short vno) { //for use by unit test
			Vector v = findVector(vno);
			if(v == null) {
				throw new Exception("can't find vector");
			}
			int retn = 0;
			foreach(VBlock b in v.Chain) {
				retn += b.ExtData.UsedChunks;
			}
			return retn;
		}

		public string Diag_CheckUsedCountCorruption(short vno,bool throwException) { //for use by unit test
			//returns null if no error
			Vector v = findVector(vno);
			if(v == null) {
				throw new Exception("can't find vector");
			}
			string errmsg = null;
			foreach(VBlock b in v.Chain) {
				byte[] image = file.Load(b.Bno,0,b.NChunks * v.ChunkSize);
				int actual = countUsedChunks(image,v);
				if(actual != b.ExtData.UsedChunks) {
					errmsg = "blk#" + b.Bno + " actual=" + actual + "  believed=" + b.ExtData.UsedChunks;
					break;
				}
			}
			if(errmsg != null) {
				if(throwException) {
					throw new Exception(errmsg);
				}
			}
			return errmsg;
		}
		/// <summary>
		/// Recounts each block's non-blank chunks from disk and overwrites UsedChunks; unmanaged
		/// vectors get 0.
		/// </summary>
		public void Diag_FixUsedCountCorruption(short vno) {
			Vector v = findVector(vno);
			if(v == null) {
				throw new Exception("can't find vector " + vno);
			}
			foreach(VBlock b in v.Chain) {
				byte[] image = file.Load(b.Bno,0,b.NChunks * v.ChunkSize);
				int actual = countUsedChunks(image,v);
				b.ExtData.UsedChunks = actual;
			}
			file.SetExtDataDirty();
		}

		public void Diag_Checktotchunks(short vno) {
			Vector v = findVector(vno);
			if(v == null) {
				throw new Exception("can't find vector");
			}
			VBlock b = v.LastBlock();
			if(b.ChunkNo + b.NChunks != v.TotChunks) {
				throw new Exception("chunkcount off in diag_checktotchunks");
			}
		}
		/// <summary>
		/// A null buffer from Goto also yields true.
		/// </summary>
		public bool Diag_AnyOnOrAfter(short vno,int chunknum) {
			int ncLast = GetChunkCount(vno);
			int cinb;
			byte[] buf;
			for(int rno2 = chunknum;rno2 < ncLast;rno2++) {
				Goto(vno,rno2,out buf,out cinb);
				if(buf == null) {
					return true;
				}
				if(buf[cinb] != 0 || buf[cinb + 1] != 0) {
					return true;
				}
				if(buf[cinb + 2] != 0 || buf[cinb + 3] != 0) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Links a new block of initialchunks chunks after bprev, both in Chain and in the header
		/// chain fields, and renumbers the blocks that follow. TotChunks is left to the caller.
		/// </summary>
		VBlock insertBlock(Vector v,VBlock bprev,int bprevindex,int initialchunks) {
			// -1 lets the block file pick the number.
			short bnonew = file.NewBlock(-1,v.ChunkSize * initialchunks);
				//we have question as to whether new blocks should be filled with nulls, at better cpu bottlenck or better disk utilization
			AxBlockFile.BlockExtData extData = file.GetExtData(bnonew);
			VBlock bnew = new VBlock();
			bnew.Bno = bnonew;	
			bnew.ExtData = extData;
			bnew.NChunks = initialchunks;
			int pos = bprevindex + 1;
			v.Chain.Insert(pos,bnew);
			propogateChunkNums(v,bprevindex);
			extData.PadFlags = bprev.ExtData.PadFlags;
			extData.Chunksize = v.ChunkSize;
			extData.ChainFrom = bprev.Bno;
			extData.ChainTo = bprev.ExtData.ChainTo;
			bprev.ExtData.ChainTo = bnonew;
			if(pos + 1 < v.Chain.Count) { //if not last block in chain
				VBlock b1 = (VBlock)v.Chain[pos + 1];
				b1.ExtData.ChainFrom = bnonew;
			}
			file.SetExtDataDirty();
			return bnew; 
		}
		/// <summary>
		/// Keeps block i's ChunkNo and renumbers each later block as a running sum. For example,
		/// block i at 100 with 50 chunks puts the next block at 150.
		/// </summary>
		void propogateChunkNums(Vector v,int i) { //inclusive of this block
			int acc = 0;
			for(int j = i;j < v.Chain.Count;j++) {
				VBlock b = (VBlock) v.Chain[j];
				if(j == i) {
					acc = b.ChunkNo;
				} else {
					b.ChunkNo = acc;
				}
				acc += b.NChunks;
			}
		}

		/// <summary>
		/// Repacks a managed block. It can insert chunktoInsert at toInsertAt and join with a
		/// neighbour. It then writes only the non-blank chunks back with spare blank room,
		/// splitting the block in two when its used bytes exceed BLOCKSIZE_MIN_SPLIT.
		/// </summary>
		void rewriteManagedBlock(Vector v,int bindex,byte[] chunktoInsert,int toInsertAt) {
			byte[] image1 = null;
			byte[] image2 = null;
			VBlock b = (VBlock)v.Chain[bindex];
			VBlock b2 = null;
			b.LastUsed = -1; //can have no more info than that from here on
			int imagelen = b.NChunks * v.ChunkSize;
			int imageOffs = 0;
			int imagelen2 = imagelen;
			if(chunktoInsert != null) {
				imagelen2 += v.ChunkSize; //insertion takes up one more chunk space
			}
			// The extra chunk of capacity leaves room for the shift.
			image1 = file.Load(b.Bno,0,imagelen,imagelen2);
			//if chunk toinsert != null.. this is an insertion... so we must shift from end to n+1 before applying pack
			//yes, even if we join.. they cant cross anyway
			if(chunktoInsert != null) {
				int i1a;
				int i2a;
				i1a = toInsertAt * v.ChunkSize;
					//we have to shift any chunks from i1A over 1 chunk for bytecount length imagelen-1
					//to grow, cont copy from imagelen - 1 to i1A
				for(i2a = imagelen - 1;i2a >= i1a;i2a--) {
					image1[i2a + v.ChunkSize] = image1[i2a];
				}
				for(i2a = 0;i2a < v.ChunkSize;i2a++) {
					image1[i1a + i2a] = chunktoInsert[i2a];
				}
				imagelen = imagelen2; //valid data extends to end of image1 now
				b.ExtData.UsedChunks++;
				file.SetExtDataDirty();
			}
			// When joining with the previous block, that block becomes the target: its image comes
			// first and the current one second, so chunk order is kept.
			if(b.ExtData.ChainFrom != 0 && bindex > 0) {
				VBlock bF = (VBlock)v.Chain[bindex - 1];
				if((b.ExtData.UsedChunks + bF.ExtData.UsedChunks) * v.ChunkSize < BLOCKSIZE_MAX_JOIN) {
					b2 = b;
					image2 = image1;
					imageOffs = imagelen;
					bindex--;
					b = bF;
					imagelen = b.NChunks * v.ChunkSize;
					image1 = file.Load(b.Bno,0,imagelen);
				}
			}
			if(image2 == null && b.ExtData.ChainTo != 0 && bindex < v.Chain.Count - 1) {
				VBlock bF = (VBlock)v.Chain[bindex + 1];
				if((b.ExtData.UsedChunks + bF.ExtData.UsedChunks) * v.ChunkSize < BLOCKSIZE_MAX_JOIN) {
					b2 = bF;
					imagelen2 = b2.NChunks * v.ChunkSize;
					image2 = file.Load(b2.Bno,0,imagelen2);
				}
			}
			// The later block of the pair is always at bindex + 1 and is removed; its data is
			// already in image2.
			if(image2 != null) { //we wind up joining blocks
				removeBlockFromChain(v,(VBlock)v.Chain[bindex + 1],bindex + 1);
				file.DeleteBlock(b2.Bno);
			}
			
			// The split decision uses only the target block's own used count, not the joined
			// total.
			long avgsiz = (long)b.ExtData.UsedChunks * v.ChunkSize;
			bool split = avgsiz > BLOCKSIZE_MIN_SPLIT;
			int usedSum = b.ExtData.UsedChunks; //usednumbers
			int n;
			int nsp = 0;
			if(image2 != null) {
				usedSum += b2.ExtData.UsedChunks;
			}

			// Each part gets its used chunks plus spare blank room: 25% for normal vectors, 100%
			// for sparse ones, and at least one. 40 used chunks give 50 slots, or 80 when sparse.
			n = split ? usedSum / 2 : usedSum;
			if(v.Sparse)
				nsp = n;
			else
				nsp = (int)(n * 0.25);
			if(nsp < 1) {
				nsp = 1;
			}

			int n2 = n + nsp;
			//now we need to write one part into the first block, and the other part into the 2nd block
			file.ResizeBlockAndForget(b.Bno,n2 * v.ChunkSize);
			b.NChunks = n2; //if sparse.. header doesnt matter
			//writing form the image, we must skip empty chunks
			int dActualWritten = writeImageManaged(image1,image2,v,b,0,n2);
			// The second part continues reading image1 at the offset where the first write
			// stopped.
			if(split) {
				if(dActualWritten < 0 || b2 != null) {
					throw new Exception("didn't expect to split and join in the same pass");
				}
				n = usedSum - n;
				if(v.Sparse)
					nsp = n;
				else
					nsp = (int)(n * 0.25);
				if(nsp < 1) {
					nsp = 1;
				}

				n2 = n + nsp;
				b2 = insertBlock(v,b,bindex,n2);
				writeImageManaged(image1,null,v,b2,dActualWritten,n2);
			}
			// Slot counts changed, so ChunkNo and TotChunks are recomputed.
			propogateChunkNums(v,bindex);
			int totchunks = 0;
			foreach(VBlock bx in v.Chain) {
				totchunks += bx.NChunks;
			}
			v.TotChunks = totchunks;
		}

		/// <summary>
		/// Linear scan for the block holding chunknum. When the chunk is not found and allowPastEnd
		/// is false, b_out is null and bindex is -1.
		/// </summary>
		void chunknumToBlock(Vector v,int chunknum,out int bindex,out VBlock b_out,out int chunk_in_block,bool allowPastEnd) {
			bindex = -1;
			foreach(VBlock b in v.Chain) {
				bindex++;
				if(chunknum < b.ChunkNo + b.NChunks) {
					b_out = b;
					chunk_in_block = chunknum - b.ChunkNo;
					return;
				}
			}
			if(allowPastEnd) {
				b_out = v.LastBlock();
				chunk_in_block = chunknum - b_out.ChunkNo;
				return;
			}
			b_out = null; //no exception
			chunk_in_block = 0;
			bindex = -1;
		}
		/// <summary>
		/// A hit does not reorder the cache. A vector found in the list moves to the front and the
		/// fourth entry is dropped.
		/// </summary>
		Vector findVector(short bno) { //eats a LRU cache
			if(vectors == null) {
				throw new Exception("AxVectorFile was closed and cannot be reused");
			}
			if(recentVector1 != null && recentVector1.BNo == bno) {
				return recentVector1;
			}
			if(recentVector2 != null && recentVector2.BNo == bno) {
				return recentVector2;
			}
			if(recentVector3 != null && recentVector3.BNo == bno) {
				return recentVector3;
			}
			if(recentVector4 != null && recentVector4.BNo == bno) {
				return recentVector4;
			}
			Vector retn = null;
			foreach(Vector v in vectors) {
				if(v.BNo == bno) {
					retn = v;
					break;
				}
			}
			if(retn == null) {
				return null;
			}
			recentVector4 = recentVector3;
			recentVector3 = recentVector2;
			recentVector2 = recentVector1;
			recentVector1 = retn;
			return retn;
		}
		
		/// <summary>
		/// Finds the first blank chunk at or after chunk_in_b and shifts the chunks before it one
		/// place right, leaving slot 0 of buf for the new chunk. chunksReorganized counts the
		/// shifted chunks plus that slot. Returns false when no blank chunk remains in the block.
		/// </summary>
		bool loadChunkForInsert(Vector v,VBlock b,int chunk_in_b,out byte[] buf,out int chunksReorganized) { //to end, allowing add row to be smart
			int nchunksToLoad = 1024 / v.ChunkSize;
			if(nchunksToLoad < 1) {
				nchunksToLoad = 1;
			}
			//we should load all from offs .. to nonsparse or end of block
			int nchunksRemainingInBlock = b.NChunks - chunk_in_b;
			int blockOffs = chunk_in_b * v.ChunkSize;
			int iEmptyChunkOffs = 0;
			int icopied = 0;
			chunksReorganized = 0;
			while(true) {
				// The window doubles on each pass. 24-byte chunks load 84 chunks first, then 168,
				// capped at what remains in the block.
				nchunksToLoad *= 2;
				if(nchunksToLoad > nchunksRemainingInBlock) {
					nchunksToLoad = nchunksRemainingInBlock;
				}
				int btoload = nchunksToLoad * v.ChunkSize;
				buf = file.Load(b.Bno,blockOffs,btoload);
				bool foundNull = false;
				icopied = 0;
				for(int i = 0;i < btoload;i += v.ChunkSize) {
					if(buf[i] == 0 && buf[i + 1] == 0 && buf[i + 2] == 0 && buf[i + 3] == 0) {
						// Save writes over a blank target in place, so it never gets here.
						if(i == 0) {
							throw new Exception("loadchunkforinsert didn't expect a blank chunk first");
						}
						foundNull = true;
						iEmptyChunkOffs = i;
						break;
					}
					icopied++;
				}
				if(foundNull) {
					break;
				} else {
					if(nchunksToLoad == nchunksRemainingInBlock) {//no room to push chunks back
						buf = null;
						return false;
					}
				}
			}
			// Moves chunks 0 to k-1 onto 1 to k, over the blank at k, copying backwards because
			// the ranges overlap.
			for(int i2 = iEmptyChunkOffs + v.ChunkSize - 1;i2 >= v.ChunkSize;i2--) {
				buf[i2] = buf[i2 - v.ChunkSize];
			}
			chunksReorganized = icopied + 1;
			return true;
		}
		/// <summary>
		/// Fills exactly maxchunks slots of b. It takes non-blank chunks in order from image1 at
		/// imageOffs and then from image2, and pads with blanks once both run out. Sparse vectors
		/// get a blank after every two non-blank chunks. Returns the image1 offset to continue
		/// from, or -1 once image2 was reached.
		/// </summary>
		int writeImageManaged(byte[] image1,byte[] image2,Vector v,VBlock b,int imageOffs,int maxchunks) {
			int thisBlockChunks = 0;
			int nContigNonempty = 0;
			byte[] buf = image1;
			int buflen = image1.Length;
			int vecszLocal = v.ChunkSize;
			byte[] blank = new byte[vecszLocal];
			int startingUsedchunks = 0;
			int bOffs = 0;
			bool nonblankinbuf = true;
			// Pre-decremented because the loop advances before reading.
			imageOffs -= vecszLocal;

			while(thisBlockChunks < maxchunks) {
				bool useblank = false;
				useblank = nContigNonempty > 1 && v.Sparse || ! nonblankinbuf; 
				if(! useblank) {
					do {
						imageOffs += vecszLocal;
						if(imageOffs >= buflen) {
							if(buf == image1 && image2 != null) {
								buf = image2;
								buflen = image2.Length;
								imageOffs = 0;
							} else {
								useblank = true;
								nonblankinbuf = false;
								break;
							}
						}
					} while(buf[imageOffs + 0] == 0 && buf[imageOffs + 1] == 0 && buf[imageOffs + 2] == 0 && buf[imageOffs + 3] == 0);
					
					if(! useblank) {
						file.Save(b.Bno,bOffs,vecszLocal,buf,imageOffs);
						b.LastUsed = thisBlockChunks;
						bOffs += vecszLocal;
						startingUsedchunks++;
						thisBlockChunks++;
						nContigNonempty++;
						
					}
				}

				if(useblank) {
					file.Save(b.Bno,bOffs,vecszLocal,blank,0);
					bOffs += vecszLocal;
					thisBlockChunks++;
					nContigNonempty = 0;
				}
			}
			// UsedChunks becomes exactly the number of non-blank chunks written.
			b.ExtData.UsedChunks = startingUsedchunks;
			file.SetExtDataDirty();
			if(buf == image1) {
				return imageOffs + vecszLocal;
			} else {
				return -1;
			}
		}
		int countUsedChunks(byte[] image,Vector v) {
			// Unmanaged vectors have no blank marker.
			if(! v.Managed) {
				return 0;
			}
			int ret = 0;
			for(int i = 0;i < image.Length;i += v.ChunkSize) {
				if(image[i] != 0 || image[i + 1] != 0 || image[i + 2] != 0 || image[i + 3] != 0) {
					ret++;
				}
			}
			return ret;
		}
		void removeBlockFromChain(Vector v,VBlock b,int bindex) {
			// The first block carries the vector's number.
			if(bindex <= 0) {
				throw new Exception("can't remove first block in chain");
			}
			if(bindex > 0) {
				((VBlock)v.Chain[bindex - 1]).ExtData.ChainTo = b.ExtData.ChainTo;
			}
			if(bindex < v.Chain.Count - 1) { //if not last block in chain
				((VBlock)v.Chain[bindex + 1]).ExtData.ChainFrom = b.ExtData.ChainFrom;
			}
			v.Chain.RemoveAt(bindex);
			if(v.Chain.Count == 0) {
				throw new Exception("Removed only block in chain");
			}
		}

		class NewBlockInfo {
			public Vector Vector;
			public VBlock Block;
			public short ChainTo;
			public short ChainFrom;
		}
		/// <summary>
		/// The copy's chain links come from the in-memory chains, and managed blocks are compacted
		/// to their non-blank chunks.
		/// </summary>
		public void SaveCopyAs(string filename,List<short> includeVnos) { //throws exception
			this.blockInfosToCopy = new Dictionary<short,NewBlockInfo>();
			foreach(Vector v in this.vectors) {
				ArrayList blocksSnapshot = new ArrayList(v.Chain.Count);
				foreach(VBlock b in v.Chain) {
					blocksSnapshot.Add(b); //they will be synchronized in next for loop
				}
				for(int i = 0;i < blocksSnapshot.Count;i++) {
					NewBlockInfo nbi = new NewBlockInfo();
					nbi.Vector = v;
					nbi.Block = (VBlock)blocksSnapshot[i];
					if(i > 0) {
						nbi.ChainFrom = ((VBlock)blocksSnapshot[i - 1]).Bno;
					}
					if(i < blocksSnapshot.Count - 1) {
						nbi.ChainTo = ((VBlock)blocksSnapshot[i + 1]).Bno;
					}
					blockInfosToCopy[nbi.Block.Bno] = nbi;
				}
			}
			try {
				file.SaveCopyAs(filename,new AxBlockFile.SupplyBlockContentsEvent(saveCopyAs_Contents));
			} finally {
				// The map is valid only while the copy callbacks run.
				this.blockInfosToCopy = null;
			}
		}
		/// <summary>
		/// Returns null for blocks that belong to no loaded vector.
		/// </summary>
		byte[] saveCopyAs_Contents(short bno,AxBlockFile.BlockExtData extData) {
			if(! blockInfosToCopy.ContainsKey(bno)) {
				return null;
			}
			NewBlockInfo nbi = blockInfosToCopy[bno];
			short cSize = nbi.Vector.ChunkSize;
			byte[] retn = file.Load(bno,0,nbi.Block.NChunks * cSize);
			if(file.GetBlockSize(bno) != nbi.Block.NChunks * cSize) { //not chunk multiple?
				throw new Exception("internal 89010-1");
			}
			extData.ChainFrom = nbi.ChainFrom;
			extData.ChainTo = nbi.ChainTo;
			extData.PadFlags = nbi.Block.ExtData.PadFlags;
			extData.UsedChunks = nbi.Block.ExtData.UsedChunks;
			extData.User4 = nbi.Block.ExtData.User4;
			extData.User6 = nbi.Block.ExtData.User6;
			extData.Chunksize = cSize;
			if(nbi.Vector.Managed) {
				int ucUpdated = countUsedChunks(retn,nbi.Vector);
				if(ucUpdated != extData.UsedChunks) {
					extData.UsedChunks = ucUpdated;
				}
				// Keeps the block at least one chunk long, while its UsedChunks, set above, stays
				// 0.
				if(ucUpdated == 0) {
					ucUpdated = 1;
					//this occurs when there is a block at end of chain with 
					//no info pre-used-count-imp... the last block is allocted when vector is created
				}
				//this is a managed vector and we've loaded all of it and counted up our used chunks
				//so now we make a sparse copy
				//we must compress out contiguous stretches of blank
				//so we load into memory and create the block all at once
				byte[] dst = new byte[ucUpdated * cSize];
				int iDst = 0;
				for(int i = 0;i < retn.Length; i+= cSize) {
					if(retn[i] != 0 || retn[i + 1] != 0 || retn[i + 2] != 0 || retn[i + 3] != 0) {
						Array.Copy(retn,i,dst,iDst,cSize);
						iDst += cSize;
					}
				}
				return dst;
			} else {
				return retn;
			}
		}

	}
}
