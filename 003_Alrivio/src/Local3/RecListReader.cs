/*
 * Gives read access to stored records: heap handles resolve to strings or blobs, and record
 * lookups, counts and loads go to the layout's main list. IndexReader binds one record list to a
 * single field index and forwards each lookup and key scan to that list with that field.
 */
using Alrivio.Util;
using Alrivio.Local2;

namespace Alrivio.Local3 {
	public class RecListReader {
		AxHeap heap;
		AxTypeLayout tlay;

		internal RecListReader(AxHeap heap, AxTypeLayout tlay) {
			this.heap=heap;
			this.tlay=tlay;
		}

		public string GetHeapString(int handle) {
			return heap.GetString(handle);
		}

		public byte[] GetHeapBlob(int handle) {
			return heap.GetBlob(handle);
		}

		// find the first record matching the value in the given field
		public bool FindFirst(int findex, object val, out int recno,
			bool fieldKnownToBeUnique) {
				// A layout without a main list reads as empty, with no match and recno set to 0.
				if (tlay.Mainlist==null) {
					recno=0;
					return false;
				}

				return tlay.Mainlist.FindFirst(findex, val, out recno, fieldKnownToBeUnique);
		}

		// how many recs?
		public int RecordCount() {
			if (tlay.Mainlist==null) {
				return 0;
			}
            return tlay.Mainlist.RecordCount();
		}

		// load a record
		public object[] LoadRecord(int recno) {
			return tlay.Mainlist.LoadRecord(recno);
		}
	}

	public class IndexReader {
		AxRecList recList;
		/// <summary>
		/// The field index used for every lookup and scan made through this reader.
		/// </summary>
		int sortedFidx;

		internal IndexReader(AxRecList recList, int sortedFieldIdx) {
			this.recList=recList;
			this.sortedFidx=sortedFieldIdx;	
		}

		public void FindFirst(object val, out int recno) {
            // The found result is dropped and the field is not assumed unique, so callers get only
            // recno.
            recList.FindFirst(sortedFidx, val, out recno, false);
		}

		// how many recs?
		public int RecordCount() {
            return recList.RecordCount();
		}

		// scan the keys, starting at a given rec
		public int[] ScanKeys(object val, ScanOp op, int startRec, out int keyCount) {
            return recList.ScanKeys(sortedFidx, val, op, startRec, out keyCount);
		}

		/// <summary>
		/// Takes an array of values instead of one value and a ScanOp, on the same field.
		/// </summary>
		public int[] ScanKeysIN(object[] invalues, int startRec, out int keyCount) {
            return recList.ScanKeysIN(sortedFidx, invalues, startRec, out keyCount);
        }
    }
}
