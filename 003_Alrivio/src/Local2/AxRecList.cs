using System;
using System.Text;
using Alrivio.Util;

namespace Alrivio.Local2 {
	/// <summary>
	/// There are multiple table models based on Record.
	/// Fox example, there are tables based on object serialization,
	/// Tables based on C# data structures with simple mapping, and
	/// Tables based on C data structures with simple mapping.
	/// This class is the persistent store underlying
	/// all mapped-record tables.
	/// </summary>
	internal class AxRecList {
		internal Alrivio.Local1.AxVectorFile file;
		protected short vno;
		protected short recsize;

		protected internal AxField[] fields;

		protected byte [] lastChunk;
		protected int lastChunkOffs;

		protected int lastRecno = -1;
		internal string corruptionMessage;

		protected AxRecList() {
		}

		internal AxRecList(Alrivio.Local1.AxVectorFile vfile,
								short vno,
								int size,
								AxField [] fields) {
			init(vfile, vno, size, fields);
		}

		internal void init(Alrivio.Local1.AxVectorFile vfile,
										short vno,
										int size,
										AxField [] fields) {
			this.file = vfile;
			this.vno = vno;
			this.fields = fields;

			recsize = 0;
			int chunkCount = 0;
			bool isManaged = false;
			// GetInfo fills recsize from the vector itself, so the checks below compare the stored
			// chunk size against both the field list and the size argument.
			if(!file.GetInfo(vno, ref recsize, ref isManaged, ref chunkCount)) {
				throw new Exception("can't open reclist: bad vno");
			}

			if(!isManaged) {
				throw new Exception("can't open reclist: vector is not managed");
			}

			// The field sizes must add up exactly to the stored chunk size, because pack and
			// Unpack lay fields out by their Offs within one chunk.
			if(recsize != TotalFieldSize()) {
				throw new Exception("can't open reclist: chunk size doesn't match fields supplied");
			}

			if(recsize != size) {
				throw new Exception("can't open reclist: chunk size doesn't match size supplied");
			}
		}

		//-------------------------------------------------
		//-------- external interface: read only

		public short VectorNum {
			get {
				return vno;
			}
		}

		public int NonBlankRecordCount() {
			return file.GetVectorUsedChunks(vno);
		}

		/// <summary>
		/// The sum is kept in a short, so a field list totalling more than 32767 bytes wraps around
		/// and then fails the size check in init.
		/// </summary>
		public short TotalFieldSize() {
			short tfs = 0;
			foreach(AxField f in fields) {
				tfs += f.Size;
			}
			return tfs;
		}

		public int FieldCount() {
			return fields.Length;
		}

		//gets the latest record count, without resyncing with disk.
		public int RecordCount() {
			return file.GetChunkCount(vno);
		}

		/// <summary>
		/// this method reads in the given record, dealing with chunks
		/// as it goes.
		/// Returns a non-null record for every access.
		/// </summary>
		public object [] LoadRecord(int recno) {
			// lastRecno and lastChunk are kept so that Save can write back into this same chunk
			// and FindFirst can test this record first.
			lastRecno = recno;
			file.Goto(vno, recno, out lastChunk, out lastChunkOffs);

			if (lastChunk == null) {
				throw new Exception("Attempt to load invalid record#");
			}
			return Unpack(lastChunk, lastChunkOffs);
		}

		/// <summary>
		/// this method reads a single field in the given record.
		/// This works only for non-blank records; it returns null if
		/// you try to read a blanked live record.
		/// </summary>
		public object LoadSingleField(int recno, AxField f) {
			lastRecno = recno;
			file.Goto(vno, recno, out lastChunk, out lastChunkOffs);
			// A zero first field marks a blank record, so null here means blank rather than a
			// stored null value.
			if (AxUtil.ReadInt32(lastChunk, lastChunkOffs)==0) {
				return null;
			}
			return UnpackField(lastChunk, f, lastChunkOffs);
		}

		//----------------------------------------------------
		//----------------------------------------------------

		/// <summary>
		/// this method requires that the record be loaded still.
		/// It throws otherwise.
		/// </summary>
		public void Save(object [] rec, bool debugFailIfWasBlank) {
			// Save writes straight into the chunk left by the last Goto, so a LoadRecord,
			// LoadSingleField or Delete must come before it; AppendRecord clears lastChunk, so
			// Save throws after an append.
			if(lastChunk==null) {
				throw new Exception("internal 435kj435");
			}

			byte [] ch = pack(rec);
			// Only recsize bytes are copied, which is the full packed record because pack always
			// allocates exactly recsize bytes.
			Array.Copy(ch, 0, lastChunk, lastChunkOffs, recsize);
			file.Save(vno, debugFailIfWasBlank);
		}

		//MIGHT MESS UP lastChunk associations!!!
		public void Delete(int recno, bool allowPack) {
			file.Goto(vno, recno, out lastChunk, out lastChunkOffs);
			if (lastChunk == null) {
				throw new Exception("internal 635kj435");
			}
			file.Delete(vno, recno, allowPack);
		}

		/// <summary>
		/// this method appends a new record.
		/// </summary>
		public void AppendRecord(object [] rec) {
			// Insert hands back a fresh chunk that is never stored in lastChunk, so the old one is
			// dropped to stop a later Save from writing into a stale buffer.
			lastChunk = null; //no longer connected to anything valid
			byte [] ch = pack(rec);

			byte [] chunk;
			int offs;
			int newpos = file.AppendPosition(vno);
			lastRecno = newpos; //remember it just in case
			file.Insert(vno, newpos, out chunk, out offs);
			Array.Copy(ch, 0, chunk, offs, ch.Length);
			file.Save(vno, false);
		}

		//-----------------------------------------
		public void InsertRecord(int recno, object [] rec) {
			lastRecno = recno;
			byte [] ch = pack(rec);
			byte [] chunk;
			int offs;
			file.Insert(vno, recno, out chunk, out offs);
			Array.Copy(ch, 0, chunk, offs, ch.Length);
			file.Save(vno, true);
		}

		//-----------------------------------------
		/// <summary>
		/// This method will find the first match, meaning
		/// that duplicate keys will remain unfound.
		/// 
		/// It returns false on end not found, leaving the record
		/// at the end of the key list.
		/// 
		/// If fieldKnownToBeUnique==true, it starts with a quick test.
		/// </summary>
		public bool FindFirst(int findex, object val, out int recno, bool fieldKnownToBeUnique) {
			recno = 0;
			int totcount = file.GetChunkCount(vno);

			int lo = -1;
			int hi = totcount;

			int lof = 0;  //	(used as a safety net)	but they should be the same anyway

			AxField field = fields[findex];
			// With unique keys, a repeated lookup of the record last touched needs a single read
			// instead of a binary search.
			if (lastRecno >= 0 && lastRecno < totcount
						&& fieldKnownToBeUnique) {
				//first check lastRecno; assume unique keys; ok to fail.
				object o2 = LoadSingleField(lastRecno, field);
				if (o2 != null && ((IComparable)o2).CompareTo(val)==0) {
					//got it!!
					recno = lastRecno;
					return true;
				}
			}

			// The binary search stops with fewer than five candidates left, and the linear pass
			// below covers the rest.
			while (lo+4 < hi) {
				int mid = ((hi - lo) / 2) + lo;

				// Find the nearest non-null record that is >= mid, capping at hi to
				// detect it if none.
				object mv=null;
				// Blank records have no key, so the probe moves forward to the first non-blank
				// record at or after mid.
				for (lof=mid; lof<hi; lof++) {
					mv = LoadSingleField(lof, field);
					if (mv != null) {
						break;
					}
				}

				if (lof>=hi) {
					//none were non-null
					hi = mid;  //so bail out; to be taken care of later
				} else {
					int cmp = ((IComparable)mv).CompareTo(val);
					if (cmp < 0) {
						// Every non-blank key at or before lof is below val, so the first match
						// can only come after lof.
						lo = lof;  //don't include 'lof' anywhere below
					} else {
						// Setting hi to mid instead of lof keeps any equal key at or after mid
						// inside the linear scan, which is what lets duplicates resolve to the
						// first one.
						hi = mid;
					}
				}
			}

			//how it ended up here is, val>= all LoadSingleField(lof) where
			//lof<=lo and val< all LoadSingleField(lof) where lof>hi-1.
			//i.e. ignoring nulls, spanning from lo to hi.
			
			//possibilities:
			//---the lo==hi (what started it at equal)
			//---lo==hi-1 or lo==hi-2 or lo==hi-3
			//---lo==hi-4 or lo==hi-5 (4-5 unsearched items)
			//In all cases search [lo+1, hi).
			
			//return the FIRST record with that key!!

			for (recno=lo+1; recno<totcount; recno++) {
				object of = LoadSingleField(recno, field);
				if (of != null) {
					int c = ((IComparable)of).CompareTo(val);
					if (c==0) {
						//found it!!
						return true;
					}
					if (c>0) {
						return false; //fell off end; record isn't found
					}
				}
			}
			return false;
		}

		//----------------------- additional key scan functions
		//note: the first field must also be the key field
		//findex is probably zero in each of these

		public int [] ScanKeys(int findex, object val, ScanOp op, int startAt, out int keycount) {
			// Every scan returns field 0 as the key, so field 0 has to be the KEY field.
			if (fields[0].FixedPrimitive != AxPrimitive.KEY) {
				throw new Exception("ScanKeys only works if the first field is KEY"); 
			}
			keycount = 0;
			int reccount = file.GetChunkCount(vno);
			if (startAt >= reccount) {
				return new int[0];
			}
			// The array is sized for every remaining record; only the first keycount entries are
			// valid.
			int [] recnos = new int[reccount-startAt];
			for (int i=startAt; i<reccount; i++) {
				object o = LoadRecord(i);
				if (o != null) {
					// These breaks assume records are ordered by field findex, so the first row
					// that fails the test ends the scan.
					if (op==ScanOp.STARTSWITH) {
						//see if string starts with
						if (((string)((object[])o)[findex]).StartsWith((string)val)) {
							//it does
						} else {
							//it should, but it no longer does; therefore
							//it is not there
							break;
						}
					} else if (op != ScanOp.NONE) {

						//standard orderwise comparisons
						int cmp = ((IComparable)((object[])o)[findex]).CompareTo(val);
						// Under LT, rows are kept while the field is below val and the scan stops
						// at the first field that reaches val.
						if (op==ScanOp.LT) {
							if (cmp < 0) {
								//smaller; keep it
							} else {
								//otherwise leave
								break; //finished with the LT scan		
							}
						} else if (op==ScanOp.LE) {
							// Under LE, rows are kept while the field is at most val and the scan
							// stops at the first larger field.
							if (cmp > 0) {
								//too big; leave
								break;
							} else {
								//ok; fall through
							}
						}
					}
					//got it
					recnos[keycount++]=(int)((object[])o)[0];
				}
			}
			return recnos;
		}

		//only use this if ScanKeyIN(key) is keyword ordered.
		public int [] ScanKeysIN(int findex, object [] invals, int startAt, out int keycount) {
			if (fields[0].FixedPrimitive != AxPrimitive.KEY) {
				throw new Exception("ScanKeysIN only works if the first field is KEY"); 
			}
			keycount = 0;
			int reccount = file.GetChunkCount(vno);
			if (startAt >= reccount || invals.Length==0) {
				return new int[0];
			}
			int [] recnos = new int[reccount-startAt];
			int pos=0;
			// invals must be sorted ascending in the same order as the records, because both lists
			// advance in one merge pass.
			object ov = invals[pos];
			for (int i=startAt; i<reccount; i++) {
				object o = LoadRecord(i);
				if (o != null) {
					object thiso = ((object[])o)[findex];
					int cmp = ((IComparable)thiso).CompareTo(ov);
					if (cmp==0) {
						//ok
						recnos[keycount++]=(int)((object[])o)[0];
					} else if (cmp>0) {
						// invals is advanced until it reaches the row value; if invals runs out,
						// no later row can match, so the result is returned early.
						do {
							if (++pos >= invals.Length) {
								return recnos;
							}
							ov = invals[pos];
							cmp = ((IComparable)thiso).CompareTo(ov);
							if (cmp==0) {
								//ok
								recnos[keycount++]=(int)((object[])o)[0];
							}
						} while (cmp>0);
						//ok now try again
					}
					//cmp<0 means "on to next row"
				}
			}
			return recnos;
		}

		public int FindRecNoOfKey(int key, int startAt) {
			if (fields[0].FixedPrimitive != AxPrimitive.KEY) {
				throw new Exception("FindRecNoOfKey only works if the first field is KEY"); 
			}
			int reccount = file.GetChunkCount(vno);
			for (int i=startAt; i<reccount; i++) {
				object o = LoadRecord(i);
				if (o != null && (int)((object[])o)[0]==key) {
					return i;
				}
			}
			return -1;
		}

		//------------------------------------------------
		protected byte [] pack(object [] rec) {

			// Fields that are not written stay zero, and a zero in field 0 is what Unpack treats
			// as a blank record.
			byte [] ch = new byte[recsize];  //zeroes it out to blank
			for (int i=0; i<fields.Length; i++) {
				AxField f = fields[i];
				AxPrimitive prim = f.FixedPrimitive;
				int offs = f.Offs;
				if (prim==AxPrimitive.HANDLE
												|| prim==AxPrimitive.KEY
												|| prim==AxPrimitive.INT32) {
					AxUtil.WriteInt32(ch, offs, (int)rec[i]);
				} else if (prim==AxPrimitive.INT16) {
					AxUtil.WriteInt16(ch, offs, (short)rec[i]);
				} else if (prim==AxPrimitive.INT64) {
					AxUtil.WriteInt64(ch, offs, (long)rec[i]);
				} else if (prim==AxPrimitive.UINT8) {
					ch[offs] = (byte)rec[i];
				} else if (prim==AxPrimitive.DOUBLE) {
					AxUtil.WriteDouble(ch, offs, (double)rec[i]);
				} else if (prim==AxPrimitive.DECIMAL) {
					AxUtil.WriteDecimal(ch, offs, (decimal)rec[i]);
				} else if (prim==AxPrimitive.DATE) {
					AxUtil.WriteDate(ch, offs, (AxDate)rec[i]);
				} else if (prim==AxPrimitive.DATETIME) {
					AxUtil.WriteDateTime(ch, offs, (DateTime)rec[i]);
				} else if (prim==AxPrimitive.BOOL) {
					AxUtil.WriteBool(ch, offs, (bool)rec[i]);
				} else if (prim==AxPrimitive.BLOB) {
					int fieldsize = fields[i].Size;
					// The length byte takes up the first byte of the field, which leaves Size
					// minus one bytes for data.
					if (f.UsingLengthByte) {
						fieldsize--;
					}

					// A null blob is left as zero bytes, so a length-byte field reads back empty
					// and a fixed field reads back as zeros.
					byte [] blob = (byte [])rec[i];
					if (blob!=null) {
						if (f.UsingLengthByte) {
							if(blob.Length > fieldsize) {
								throw new Exception("Attempt to store blob larger than allocated size");
							}
							ch[offs] = (byte)blob.Length;
							Array.Copy(blob, 0, ch, offs+1, blob.Length);
						} else {
							if(blob.Length != fieldsize) {
								throw new Exception("Attempt to store blob with a size different than the declared fixed size");
							}
							Array.Copy(blob, 0, ch, offs, blob.Length);
						}
					}
				} else if (prim==AxPrimitive.STRING) {
					int fieldsize = fields[i].Size;
					if (f.UsingLengthByte) {
						fieldsize--;
					}

					string s = (string)rec[i];
					if (s==null) {
						s = "";
					}
					int chars = s.Length;
					// UTF-16 uses two bytes per char, so a 20-char string with a length byte needs
					// 40 data bytes plus the length byte, 41 in all.
					int byteLen = Encoding.Unicode.GetByteCount(s);
					if (f.UsingLengthByte) {
						//byteLen is number of bytes in string.  Maxlength is store size byte count
						if (byteLen > fieldsize) {
							throw new Exception("Attempt to store string larger than allocated size");
						}
						ch[offs] = (byte)byteLen;
						Encoding.Unicode.GetBytes(s, 0, chars, ch, offs+1);
					} else {
						// Fixed-length strings must fill the field exactly, for example 10 chars
						// into a 20-byte field.
						if (byteLen != fieldsize) {
							throw new Exception("Attempt to store string shorter or longer than declared length");
						}
						Encoding.Unicode.GetBytes(s, 0, chars, ch, offs);
					}
				}
			}
			return ch;
		}

		//----------------------------------------------------------------
		//execute a gigantic switch statement on the 'fixedPrimitive'
		protected object UnpackField(byte [] chunk, AxField f, int rbase) {

			AxPrimitive fromPrim = f.FixedPrimitive;
			try {

				int offs = rbase + f.Offs;
				if (fromPrim==AxPrimitive.HANDLE
									|| fromPrim==AxPrimitive.KEY
									|| fromPrim==AxPrimitive.INT32) {
					return AxUtil.ReadInt32(chunk, offs);
				} else if (fromPrim==AxPrimitive.INT16) {
					return AxUtil.ReadInt16(chunk, offs);
				} else if (fromPrim==AxPrimitive.INT64) {
					return AxUtil.ReadInt64(chunk, offs);
				} else if (fromPrim==AxPrimitive.UINT8) {
					return chunk[offs];
				} else if (fromPrim==AxPrimitive.DOUBLE) {
					return AxUtil.ReadDouble(chunk, offs);
				} else if (fromPrim==AxPrimitive.DECIMAL) {
					return AxUtil.ReadDecimal(chunk, offs);
				} else if (fromPrim==AxPrimitive.DATE) {
					return AxUtil.ReadDate(chunk, offs);
				} else if (fromPrim==AxPrimitive.DATETIME) {
					return AxUtil.ReadDateTime(chunk, offs);
				} else if (fromPrim==AxPrimitive.BOOL) {
					return AxUtil.ReadBool(chunk, offs);
				} else if (fromPrim==AxPrimitive.BLOB) {

					// Size fits in a byte because LayoutFactory builds blob and string fields of
					// at most 241 bytes.
					byte fieldSize = (byte)f.Size; //this number is non-negative
					byte realSize = fieldSize;
					if (f.UsingLengthByte) {
						fieldSize--; //this is how len-1 is allocated for BLOBS
						realSize = chunk[offs];				
					}					
					//correct for the possibility that we are reading in a field that is
					//shorter than the prior value, which is now corrupted
					if (realSize > fieldSize) {
						realSize = fieldSize;
					}
					byte [] val = new byte[realSize];
					if (f.UsingLengthByte) {
						Array.Copy(chunk, offs+1, val, 0, realSize);
					} else {
						Array.Copy(chunk, offs, val, 0, realSize);
					}
					return val;
				} else if (fromPrim==AxPrimitive.STRING) {
					byte fieldSize = (byte)f.Size;
					byte realSize = fieldSize;
					if (f.UsingLengthByte) {
						fieldSize--; //the length byte takes one of the allocated bytes
						realSize = chunk[offs];
					}					
					//correct for the possibility that we are reading in a field that is
					//shorter than the prior value, which is now corrupted
					if (realSize > fieldSize) {
						realSize = fieldSize;
					}
					if (f.UsingLengthByte) {
						return Encoding.Unicode.GetString(chunk, offs+1, realSize);
					} else {
						return Encoding.Unicode.GetString(chunk, offs, realSize);
					}
				}
				return null;

			} catch (Exception e) {
				// Any read error is turned into the default value for that type, and the problem
				// is only recorded in corruptionMessage.
				corruptionMessage = "Corruption detected in file: "+e.Message;
				//just successfully read back a default response without complaint
				return AxUtil.Convert("", f.FixedPrimitive);
			}
		}

		//------------------------------------------------------
		//from a single chunk with all the data in it, unpack the record
		protected object [] Unpack(byte [] chunk, int offs) {
			object [] rec = new object[fields.Length];

			if (chunk.Length + offs < recsize) {
				throw new Exception("can't unpack record: chunk too short");
			}
			rec[0] = UnpackField(chunk, fields[0], offs);
			// Field 0 is cast to int, so the first field must be one of the four-byte kinds, and a
			// zero there marks a blank record.
			if ((int)rec[0]==0) {
				return null; //blank record!!!
			}
			for (int i=1; i<fields.Length; i++) {
				rec[i] = UnpackField(chunk, fields[i], offs);
			};
			return rec;
		}
	}
}
