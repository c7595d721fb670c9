using System;
using Alrivio.Local1;
using Alrivio.Util;

namespace Alrivio.Local2 {
	/// <summary>
	/// This internal object tracks where every handle is.
	/// Relevant for record coalláting
	/// </summary>
	internal class AxHeapMap : AxRecList {
		int scanRecno;  //so we can fly thru the vector
		long superMax;
		public AxHeapMap(AxVectorFile vfile, short vno) {
			this.vno = vno;
			FieldFactory ff = new FieldFactory();
			ff.Add(AxPrimitive.KEY);
			ff.Add(AxPrimitive.INT64);
			ff.Add(AxPrimitive.INT32);

			recsize=0;
			int chunkCount=0;
			bool isManaged = false;
			// A missing vector is created with the map's own record size, and init then checks
			// that size against the fields.
			if(!vfile.GetInfo(vno, ref recsize, ref isManaged, ref chunkCount)) {
				vfile.NewVector(ff.Size, vno, 1, true, true);
			}

			init(vfile, vno, ff.Size, ff.GetList());
			RecalcSuperMax();
		}

		//---------------------------------------------
		//---------------------------------------------
		internal class MapEntry : IComparable {
			public int Handle;
			public int Size;
			public long BOffs;
			public int CompareTo(object o) {
				// The comparison is negated so that sorting puts larger entries first.
				return -Size.CompareTo(((MapEntry)o).Size);
			}
		}

		public MapEntry RecalcSuperMax() {
			// Offset 0 is never given out; the end of the heap starts at 1, so a result of 0 from
			// ReallocateBlob can mean that nothing moved.
			superMax = 1;
			int recpos = file.AppendPosition(vno);
			if (file.Diag_AnyOnOrAfter(vno, recpos)) {
				throw new Exception("internal: 976543"); //oops
			}

			MapEntry lastMap = null;
			// The last non-blank entry is taken as the end of the heap, which holds only if
			// entries are kept in offset order.
			for (int i=recpos-1; i>=0; i--) {
				lastMap = LoadMapRecord(i);
				if (lastMap != null) {
					break;
				}
			}
			if (lastMap != null) {
				// For example, a last entry with BOffs 500 and Size 40 makes superMax 540.
				superMax = lastMap.BOffs + lastMap.Size;
			}
			if (superMax <= 0) {
				superMax = 1;
			}
			return lastMap;
		}

		public const int FINDEX_HANDLE=0;		//name of handle field returned by select
		public const int FINDEX_BLOBOFFS=1;	//OFFS, for keyword ordering by start.
		public const int FINDEX_BLOBSIZE=2; //keyword ordering by size while scanning

		/// <summary>
		/// if all recs positions are populated, this is extremely fast.
		/// 
		/// Mainly, it starts at a random spot and tries to find a hole large
		/// enough to hold the blob.
		///
		/// if not found, allocate an item at the end.
		/// Spin through the file without regard to record boundaries,
		/// but round to that if absolutely necessary.
		/// </summary>
		/// <returns>returns the AbsoluteOffset of the start of the blob</returns>
		public long AllocateBlob(int handle, int bsize, int recboundary) {
			int reccount = file.GetChunkCount(vno);
			if (scanRecno >= reccount) {
				scanRecno = 0;
			}
			int startHere = scanRecno;

			int insertHere = -1;
			long newOffs = -1;

			MapEntry previous = null;

			//search till a valid entry is found;
			//start at the entry read from the last time!!
			//Then search ten entries to find an empty hole.
			//that's to prevent O(N*N), and still be easier to insert into.
			//after the first lap around, empty holes are usually missing,
			//so quickly grab space at the end.
			int tries=0;
			while (tries<10) {
				scanRecno++;
				if (scanRecno >= reccount) {
					scanRecno = 0;
					previous = new MapEntry();
					previous.BOffs = 1;
					previous.Size = 0;
				}
				// Reaching startHere means the whole map has been walked once.
				if (scanRecno == startHere) {
					break;
				}
				MapEntry me = LoadMapRecord(scanRecno);
				if (me != null) {
					if (previous != null) {
						long lo = previous.BOffs+previous.Size;
						// With a boundary of 512 and lo at 510, the tail is 510; since 510 plus 4
						// is at least 512, lo moves on to 514.
						int tail = (int)(lo % recboundary);
						if (tail + 4>= recboundary) {
							lo+= 4;  //if less than 4 bytes left at boundary, skip it.
						}
						long diff = me.BOffs-lo;
						// The hole between the end of the previous blob and the start of this one
						// has to hold bsize bytes.
						if (diff >= bsize) {
							newOffs = lo;
							// Inserting at scanRecno puts the new entry just before me, which
							// keeps the map ordered by offset.
							insertHere = scanRecno;
							break;
						}
					}
					previous = me;
				}
				tries++;
			}

			if (newOffs<0) {
				//nothing was found by reading previously read values;
				//just append at superMax.
				int tail = (int)(superMax % recboundary);
				if (tail + 4 >= recboundary) {
					superMax += 4; //to prevent it from being allocated in pieces or at boundaries
				}
				newOffs = superMax;
				superMax += bsize;
				insertHere = file.AppendPosition(vno);
			}
			byte [] chunk;
			int offs;
			byte [] line = pack(new object [] {handle, newOffs, bsize});

			file.Insert(vno, insertHere, out chunk, out offs);
			Array.Copy(line, 0, chunk, offs, recsize);
			file.Save(vno, false);
			return newOffs;
		}

		public void StartPack() {
			// The next allocation then starts again from record 0.
			scanRecno = int.MaxValue;
		}

		/// <summary>
		/// Moves a blob into the first hole found before its current place.
		/// Returns 0 if no such hole is found.
		/// </summary>
		public long ReallocateBlob(MapEntry oldplace, int recboundary) {
			int reccount = file.GetChunkCount(vno);
			if (scanRecno >= reccount) {
				scanRecno = 0;
			}
			int startHere = scanRecno;

			int insertHere = -1;
			long newOffs = -1;

			MapEntry previous = null;

			//search till a valid entry is found;
			//start at the entry read from the last time!!
			//Then search up to a hundred entries to find an empty hole.
			int tries=0;
			while (tries<100) {
				scanRecno++;
				if (scanRecno >= reccount) {
					scanRecno = 0;
					previous = new MapEntry();
					previous.BOffs = 1;
					previous.Size = 0;
				}
				if (scanRecno == startHere) {
					break;
				}
				MapEntry me = LoadMapRecord(scanRecno);
				if (me != null) {
					if (me.BOffs >= oldplace.BOffs) {
						//we can't realloc beyond the end of the pck.
						//(that would suck in infinity)
						scanRecno = reccount;
					} else {
						tries++;
						if (previous != null) {
							long lo = previous.BOffs+previous.Size;
							int tail = (int)(lo % recboundary);
							if (tail + 4>= recboundary) {
								lo+= 4;  //if less than 4 bytes left at boundary, skip it.
							}
							long diff = me.BOffs-lo;
							if (diff >= oldplace.Size) {
								//ok, we found a new place to put it
								newOffs = lo;
								insertHere = scanRecno;
								break;
							}
						}
						previous = me;
					}
				}
			}

			if (newOffs<0) {
				//nothing was found by reading previously read values;
				//just bail out; no harm done.
				return 0; //stop trying.
			}
			byte [] line = pack(new object [] {oldplace.Handle, newOffs, oldplace.Size});
			byte [] chunk;
			int offs;
			file.Insert(vno, insertHere, out chunk, out offs);
			Array.Copy(line, 0, chunk, offs, recsize);
			file.Save(vno, true);

			// The new entry is inserted before the old one is deleted, and FindFirst by offset
			// then finds the old entry.
			DeleteBlob(oldplace.BOffs); //this is still pointing at the old blob, don't forget

			return newOffs;
		}

		public void DeleteBlob(long bpos) {
			int recnum;
			// FindFirst needs the map to be ordered by the offset field.
			if (!FindFirst(1, bpos, out recnum, false)) {
				throw new Exception("heap map: cannot delete nonexistent blob");
			}
			file.Delete(vno, recnum, true);
		}

		public MapEntry LoadMapRecord(int recno) {
			object [] rec = LoadRecord(recno);
			if (rec==null) {
				return null;
			}
			MapEntry en = new MapEntry();
			en.Handle = (int)rec[0]; //copy out fields by position
			en.Size = (int)rec[2];
			en.BOffs = (long)rec[1];
			return en;
		}
	}
}
