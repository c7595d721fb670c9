using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using Alrivio.Local1;
using Alrivio.Util;

namespace Alrivio.Local2
	{
	/// <summary>
	/// Stores variable-length blobs in fixed 4000-byte records. A handle is htrecno * 800 + byte
	/// offset into the handle table, and each 8-byte slot holds the blob position. A slot holding
	/// zero is free.
	/// </summary>
	internal class AxHeap
		{
		public const short VNO_HANDLES = 2;
		public const short VNO_MAP = 3;
		public const short VNO_BLOBS = 4;
		public const short RECSIZE_HANDLES = 800;
		public const short RECSIZE_BLOBS = 4000;
		/// <summary>
		/// Offset 8 is where a handle search starts, so the first slot search begins at offset 16.
		/// The slot at offset 0 of record 0 would give handle 0, which checkPositive rejects.
		/// </summary>
		int lastHtabOffs = 8;

		// Creates a new Heap object on the given vector file.
		public AxHeap( AxVectorFile vfile )
			{
			file = vfile;
			map = new AxHeapMap( vfile, VNO_MAP );
			htab = new ArrayList();
			short recsizeHandles = 0;
			int recCount = 0;
			bool htbitsUnused = false;
			if ( !file.GetInfo( VNO_HANDLES, ref recsizeHandles, ref htbitsUnused, ref recCount ) )
				{
				//table does not exist yet, create it
				file.NewVector( RECSIZE_HANDLES, VNO_HANDLES, 1, false, false );
				recsizeHandles = RECSIZE_HANDLES;
				recCount = 1;
				}
			// Handles encode the record number using this size, so a table written with a
			// different record size cannot be decoded.
			if ( recsizeHandles != RECSIZE_HANDLES )
				throw new Exception( "heap handle table: record size incorrect" );
			//load the handle table, as it will be quickly needed by every fetch operation
			int n;
			byte[] srcArray;
			int offs;
			for ( n = 0; n < recCount; n++ )
				{
				file.Goto( VNO_HANDLES, n, out srcArray, out offs );
				byte[] recArray = new byte[RECSIZE_HANDLES];
				Array.Copy( srcArray, offs, recArray, 0, RECSIZE_HANDLES );
				htab.Add( recArray );
				}

			short recsizeBlobs = 0;
			if ( !file.GetInfo( VNO_BLOBS, ref recsizeBlobs, ref htbitsUnused, ref blobRecCount ) )
				{
				file.NewVector( RECSIZE_BLOBS, VNO_BLOBS, 1, false, false );
				blobRecCount = 1;
				}
			}

		public AxHeapMap Diagnostic_HeapMap { get { return map; } }
		public ArrayList Diagnostic_HTab { get { return htab; } }

		/// <summary>
		/// Returns null for a free handle (negative position), and an empty string if reading
		/// fails, because GetBlob then returns an empty array.
		/// </summary>
		public string GetString( int handle )
			{
			byte[] b = GetBlob( handle );
			return b == null ? null : Encoding.UTF8.GetString( b, 0, b.Length );
			}

		/// <summary>
		/// On-disk format: a 4-byte length followed by the bytes, possibly running across
		/// consecutive blob records. Errors are not thrown: corruptionMessage is set and an empty
		/// array is returned.
		/// </summary>
		public byte[] GetBlob( int handle )
			{
			try
				{
				checkPositive( handle );
				long bpos = dereferenceHandle( handle );
				if ( bpos < 0 )
					return null;
				// Example: bpos 8010 gives record 2, offset 10.
				int startRecno = ( int ) ( bpos / RECSIZE_BLOBS );
				int offs = ( int ) ( bpos % RECSIZE_BLOBS );
				byte[] srcArray;
				int srcOffs;
				file.Goto( VNO_BLOBS, startRecno, out srcArray, out srcOffs );

				int blobLen = AxUtil.ReadInt32( srcArray, srcOffs + offs );
				byte[] blob = new byte[blobLen];

				offs += 4;
				int dstOffs = 0;
				while ( true )
					{
					int NoOfBytesThisRound = RECSIZE_BLOBS - offs;
					int availableInTotal = blobLen - dstOffs;
					if ( NoOfBytesThisRound > availableInTotal )
						NoOfBytesThisRound = availableInTotal;
					Array.Copy( srcArray, offs + srcOffs, blob, dstOffs, NoOfBytesThisRound );
					offs += NoOfBytesThisRound;
					dstOffs += NoOfBytesThisRound;
					if ( dstOffs >= blobLen )
						break;
					startRecno++;
					file.Goto( VNO_BLOBS, startRecno, out srcArray, out srcOffs );
					offs = 0;
					}
				return blob;
				}
			catch ( Exception e )
				{
				corruptionMessage = "Corruption found while reading from the heap: " + e.Message;
				return new byte[0];
				}
			}

		/// <summary>
		/// Writes the given string to the heap, and retrieves a 'handle' that gives access to
		/// that string.
		/// </summary>
		public int Store( string s )
			{
			int blobLen = Encoding.UTF8.GetByteCount( s );
			byte[] blob = new byte[blobLen];
			// Encodes s.Length chars and fills exactly the blobLen bytes counted above. A null s
			// throws.
			Encoding.UTF8.GetBytes( s, 0, s.Length, blob, 0 );
			return Store( blob );
			}

		/// <summary>
		/// Writes the given blob to the heap, and retrieves a 'handle' that gives access to
		/// that blob.
		/// </summary>
		public int Store( byte[] blob )
			{
			int htrecno, htoffs;
			getNewHandle( out htrecno, out htoffs );
			if ( htrecno >= htab.Count )
				throw new Exception( "internal 06624" );
			// Example: record 2, offset 16 gives handle 1616.
			int handle = htrecno * RECSIZE_HANDLES + htoffs;

			// 4 extra bytes hold the length prefix written by writeBlob.
			int allocSize = blob.Length + 4;
			long bpos = map.AllocateBlob( handle, allocSize, RECSIZE_BLOBS );
			writeHandle( handle, bpos );
			writeBlob( blob, allocSize, bpos );
			return handle;
			}

		/// <summary>
		/// The returned handle may differ from the old one, so callers must replace the stored
		/// handle.
		/// </summary>
		public int Overwrite( int handle, string s )
			{
			Delete( handle );
			return Store( s );
			}

		public int Overwrite( int handle, byte[] blob )
			{
			Delete( handle );
			return Store( blob );
			}


		/// <summary>
		/// Deletes a blob by marking it as free, while also marking the handle as unused and available for reuse. The handle must not be used again,
		/// because it does not refer to the same blob anymore.
		/// </summary>
		public void Delete( int handle )
			{
			// Both the handle clear and the map free are attempted even if one fails; the messages
			// are combined and rethrown once.
			string s = "";//accumulate error messages, don't stop on exceptions (the preceding is more important)
			try
				{
				checkPositive( handle );
				long bpos = dereferenceHandle( handle );
				try
					{
					writeHandle( handle, 0 );//mark the handle as unused/available
					}
				catch ( Exception xc )
					{
					s += xc.Message + ". ";
					}
				try
					{
					map.DeleteBlob( bpos );
					}
				catch ( Exception xc )
					{
					s += xc.Message + ". ";
					}

				if ( s.Length > 0 )
					throw new Exception( s );

				if ( file.GetChunkCount( VNO_HANDLES ) != htab.Count )
					throw new Exception( "heap handle record count is incorrect" );

				// Every 1001 deletions a Pack is run.
				optimizerCounter2++;
				if ( optimizerCounter2 > 1000 )
					{
					optimizerCounter2 = 0;
					Pack();
					}

				optimizerCounter3++;
				if ( optimizerCounter3 > 400 )
					{
					optimizerCounter3 = 0;
					//try to see if the record containing the small handles got emptied:
					htabNearlyFull = false;
					}
				}
			catch ( Exception e )
				{
				corruptionMessage = "Corruption found while deleting from the heap: " + e.Message;
				}
			}

		public void Diagnostic_DeleteHtabEntry( int handle )
			{
			if ( handle < 0 )
				throw new Exception( "Negative handle encountered" );
			writeHandle( handle, 0 );
			}

		/// <summary>
		/// Reallocates blobs in a new empty area, if possible. The most recently added map entries (up to a third of the map,
		///  at most 10000) are checked for this possibility. This way the total freespace is reduced AND memory allocation
		///  requests can be serviced with smaller blobs.
		/// </summary>
		public void Pack()
			{
			List<AxHeapMap.MapEntry> freeTailList = new List<AxHeapMap.MapEntry>( 1000 );
			int mapSize = file.AppendPosition( VNO_MAP );
			const int MaxUnsortedTail = 10000;
			// Only the newest third of the map is examined, capped at 10000 entries; a map under 3
			// entries is not scanned.
			int range = Math.Min( mapSize / 3, MaxUnsortedTail );
			if ( range > 0 )
				{
				int startPos = mapSize - range;
				if ( startPos < 0 )
					startPos = 0;
				for ( int n = startPos; n < mapSize; n++ )
					{
					AxHeapMap.MapEntry me = map.LoadMapRecord( n );
					if ( me != null )
						freeTailList.Add( me );
					}
				}
			// Relies on MapEntry's sort order. Once a failed move meets an entry under 100 bytes
			// the loop stops, skipping the remaining entries.
			freeTailList.Sort();
			map.StartPack();

			foreach ( AxHeapMap.MapEntry me in freeTailList )
				{
				long newPos = map.ReallocateBlob( me, RECSIZE_BLOBS );
				if ( newPos > 0 )
					{
					//move to the new position
					byte[] blob = GetBlob( me.Handle );
					// A mismatch means the handle no longer points at the blob this map entry
					// describes.
					if ( blob.Length + 4 != me.Size )
						throw new Exception( "internal: 29385662" );
					writeHandle( me.Handle, newPos );
					writeBlob( blob, me.Size, newPos );
					continue;
					}
				if ( me.Size < 100 )
					break;
				}

			// If no blob is left, the blob vector is cut back to a single record.
			AxHeapMap.MapEntry maxme = map.RecalcSuperMax();
			if ( maxme == null )
				{
				blobRecCount = 1;
				file.Truncate( VNO_BLOBS, 1 );
				return;
				}
			// Example: last blob ending at byte 8100 needs records 0..2, so 3 records are kept.
			int smallestSpaceOccupied = ( int ) ( ( maxme.BOffs + maxme.Size ) / RECSIZE_BLOBS ) + 1;
			if ( smallestSpaceOccupied < blobRecCount )
				{
				//this means one could then truncate the blobs file:
				file.Truncate( VNO_BLOBS, smallestSpaceOccupied );
				blobRecCount = smallestSpaceOccupied;
				}
			}


		public List<string> Diag_gethandles()
			{
			List<string> l = new List<string>();
			foreach ( byte[] srcArray in htab )
				{
				StringBuilder sb = new StringBuilder();
				for ( int offs = 0; offs < RECSIZE_HANDLES; offs += 8 )
					{
					sb.Append( AxUtil.ReadInt64( srcArray, offs ) );
					sb.Append( ',' );
					}
				l.Add( sb.ToString() );
				}
			return l;
			}

		public List<string> Diag_GetMap()
			{
			List<string> l = new List<string>();
			int mapSize = file.AppendPosition( VNO_MAP );
			for ( int i = 0; i < mapSize; i++ )
				{
				AxHeapMap.MapEntry me = map.LoadMapRecord( i );
				if ( me != null )
					l.Add( "h" + me.Handle + " at p" + me.BOffs + " (s" + me.Size + ")" );
				}
			return l;
			}

		AxVectorFile file;
		AxHeapMap map;
		ArrayList htab;

		int lastHtabRecno;

		int blobRecCount;

		/// <summary>
		/// Zero is also rejected, since a zero slot value marks a free handle.
		/// </summary>
		void checkPositive( int handle )
			{
			if ( handle <= 0 )
				throw new Exception( "Negative handle encountered" );
			}

		void writeBlob( byte[] blob, int allocSize, long bpos )
			{
			int blobRecno = ( int ) ( bpos / RECSIZE_BLOBS );
			int blobOffs = ( int ) ( bpos % RECSIZE_BLOBS );
			long endPos = bpos + allocSize;
			// Counts the record holding endPos even when the blob ends exactly on a record
			// boundary, so one spare record may be added.
			int maxrecno = ( int ) ( endPos / RECSIZE_BLOBS );
			while ( maxrecno >= blobRecCount )
				{
				//create a new record in the blobs file.
				int n = maxrecno - blobRecCount + 1;
				for ( int i = 0; i < n; i++ )
					file.Extend( VNO_BLOBS, new byte[RECSIZE_BLOBS] );
				blobRecCount += n;
				}

			byte[] dstArray;
			int dstOffs;

			file.Goto( VNO_BLOBS, blobRecno, out dstArray, out dstOffs );
			int srcOffs = 0;
			// The 4-byte length prefix must fit in the starting record; the allocator is expected
			// never to place a blob within 4 bytes of a record end.
			if ( blobOffs + 4 >= RECSIZE_BLOBS )
				throw new Exception( "internal 23948" );
			AxUtil.WriteInt32( dstArray, blobOffs + dstOffs, blob.Length );
			blobOffs += 4;
			if ( blobOffs >= RECSIZE_BLOBS )
				throw new Exception( "internal 23948" );

			while ( true )
				{
				int xCount = blob.Length - srcOffs;
				if ( xCount > RECSIZE_BLOBS - blobOffs )
					xCount = RECSIZE_BLOBS - blobOffs;
				if ( blobRecno == maxrecno )
					if ( srcOffs + xCount < blob.Length )
						throw new Exception( "internal 5345" );
				Array.Copy( blob, srcOffs, dstArray, blobOffs + dstOffs, xCount );
				srcOffs += xCount;
				blobOffs += xCount;
				file.Save( VNO_BLOBS, false );
				if ( srcOffs >= blob.Length )
					break;
				blobOffs = 0;
				blobRecno++;
				if ( blobRecno > maxrecno )
					throw new Exception( "internal 5345" );
				file.Goto( VNO_BLOBS, blobRecno, out dstArray, out dstOffs );
				}

			file.Diag_Checktotchunks( VNO_HANDLES );
			}

		long dereferenceHandle( int handle )
			{
			int recno = handle / RECSIZE_HANDLES;
			int offs = handle % RECSIZE_HANDLES;
			if ( ( recno >= htab.Count ) || ( recno < 0 ) )
				throw new Exception( "attempt to dereference invalid blob handle" );
			byte[] srcArray = ( byte[] ) htab[recno];
			long ret = AxUtil.ReadInt64( srcArray, offs );
			return ret;
			}

		internal string corruptionMessage = null;

		int optimizerCounter1;
		int optimizerCounter2;
		int optimizerCounter3;
		bool htabNearlyFull;


		/// <summary>
		/// Searches slots 8 bytes apart, starting after the last hit, for one that holds zero.
		/// Every 100 calls the search restarts near the table start so freed low slots are reused.
		/// If a full pass finds nothing, or the end of the first record is reached while
		/// htabNearlyFull is set, a zeroed record is appended and its slot at offset 0 is returned.
		/// </summary>
		void getNewHandle( out int htabRecno, out int offs )
			{
			optimizerCounter1++;
			if ( optimizerCounter1 > 99 || lastHtabRecno >= htab.Count )
				{
				optimizerCounter1 = 0;
				lastHtabRecno = 0;
				lastHtabOffs = 8;
				}
			htabRecno = lastHtabRecno;
			offs = lastHtabOffs;
			bool found = true;
			do
				{
				offs += 8;
				if ( offs >= RECSIZE_HANDLES )
					{
					if ( htabNearlyFull )
						{
						found = false;
						break;//it is not worth the work; freespace is needed for ordinary heap handle management
						}
					offs = 0;
					htabRecno++;
					}
				if ( htabRecno >= htab.Count )
					{
					htabRecno = 0;
					offs = 8;
					}
				if ( htabRecno == lastHtabRecno && offs == lastHtabOffs )
					{
					found = false;
					break;
					}
				}
			while ( AxUtil.ReadInt64( ( byte[] ) htab[htabRecno], offs ) != 0 );
			if ( found )
				{
				//a free space within a record has been found
				lastHtabRecno = htabRecno;
				lastHtabOffs = offs;
				return;
				}

			//a new record has to be added, so that any free space in virgin records will be preferred.
			htabNearlyFull = true;
			byte[] iarray = new byte[RECSIZE_HANDLES];
			htabRecno = file.Extend( VNO_HANDLES, iarray );
			if ( htabRecno != htab.Count )
				throw new Exception( "internal 293874" );
			htab.Add( iarray );
			offs = 0;
			lastHtabRecno = htabRecno;
			lastHtabOffs = 0;
			}

		/// <summary>
		/// Removes trailing handle records that are entirely zero, always keeping record 0.
		/// </summary>
		private void packHandleTable()
			{
			while ( htab.Count > 1 )
				{
				int trecno = htab.Count - 1;
				byte[] srcArray = ( byte[] ) htab[trecno];
				for ( int offs = 0; offs < RECSIZE_HANDLES; offs++ )
					if ( srcArray[offs] != 0 )
						return;
				htab.RemoveAt( trecno );
				file.Truncate( VNO_HANDLES, trecno );
				file.Diag_Checktotchunks( VNO_HANDLES );
				}
			}

		void writeHandle( int handle, long val )
			{
			int recno = handle / RECSIZE_HANDLES;
			int offs = handle % RECSIZE_HANDLES;
			if ( htab.Count <= recno )
				throw new Exception( "attempt to write an invalid blob handle" );
			byte[] memcopy = ( byte[] ) htab[recno];
			AxUtil.WriteInt64( memcopy, offs, val );

			// Clearing a slot in the last record (not record 0) may empty it. In that case the
			// record is truncated instead of written, and any empty records before it are dropped
			// too.
			if ( val == 0 && recno == htab.Count - 1 && recno > 0 )
				{
				//check if thw whole record is unused, if so truncate it
				bool nonzeroFound = false;
				for ( int i = 0; i < RECSIZE_HANDLES; i++ )
					{
					if ( memcopy[i] != 0 )
						{
						//record is not empty, so the truncation is not possible
						nonzeroFound = true;
						break;
						}
					}
				if ( !nonzeroFound )
					{
					htab.RemoveAt( recno );
					file.Truncate( VNO_HANDLES, recno );
					file.Diag_Checktotchunks( VNO_HANDLES );
					packHandleTable();
					return;
					}
				}
			byte[] dstArray;
			int dstOffs;
			file.Goto( VNO_HANDLES, recno, out dstArray, out dstOffs );
			AxUtil.WriteInt64( dstArray, dstOffs + offs, val ); //this is the real writing
			file.Save( VNO_HANDLES, false );
			file.Diag_Checktotchunks( VNO_HANDLES );
			}
		}
	}
