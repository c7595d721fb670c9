/*
 * Opens a database kept in a vector file and runs all type and record ("fish") operations on it.
 * An AxHeap built on the same file stores strings and blobs, and records hold only integer handles
 * to them. Type layouts are serialized into the "serial" blob of records in the root vector, whose
 * layout is always alltypes[0]. Every layout change goes through saveType, which writes that root
 * record. Records of each type live in an AxRecList opened on demand by initializeLists. Optional
 * per-field sorted index vectors are kept in step by updateIndexes, aged once a day and dropped
 * when they fail or are too small to use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Alrivio.Util;
using Alrivio.Win32;
using Alrivio.Local1;
using Alrivio.Local2;

namespace Alrivio.Local3
{
    /// <summary>
    /// This is the C# object used to work with an Axis database.
    /// There is normally only one instance of this class open on a database at one time.
    /// </summary>
    public class AxFishFile
    {
        /// <summary>
        /// Vector number of the root type list; loadTypes gives the root layout this vector number
        /// directly.
        /// </summary>
        public const short VNO_ROOT = 1;
        /// <summary>
        /// MakeStringIndexable keeps at most this many characters of a string when it is put into
        /// an index.
        /// </summary>
        public const byte STRINGINDEXCHARS = 8;
        /// <summary>
        /// Width of the value column for string indexes, as passed to the field factory in
        /// indexFieldFactory.
        /// </summary>
        public const byte STRINGINDEXBYTES = 17;

        /// <summary>
        /// Types with fewer records than this get no index reader from GetIndex, and Close drops
        /// their indexes.
        /// </summary>
        protected const int VECTORSIZE_REMOVEINDEX = 700;
        /// <summary>
        /// GetIndex builds a new index only once a type has at least this many records. The same
        /// number is also passed to NewVector when the index vector is created.
        /// </summary>
        protected const int VECTORSIZE_BUILDINDEX = 1000;
        /// <summary>
        /// UTC date of the last aging check; tasksOnWrite ages indexes when the current UTC date
        /// passes it.
        /// </summary>
        private DateTime lastWriteDate = DateTime.UtcNow.Date;

        /// <summary>
        /// The underlying vector file. The heap, the root list and every type and index list are
        /// opened on it.
        /// </summary>
        private AxVectorFile vFile;
        /// <summary>
        /// Heap for string and blob values; records hold the integer handles it returns, and 0
        /// means nothing is stored.
        /// </summary>
        private AxHeap heap;
        /// <summary>
        /// Layouts of all types. Index 0 is always the hard-coded root layout; the rest are
        /// deserialized from root records.
        /// </summary>
        private List<AxTypeLayout> alltypes;
        /// <summary>
        /// Counter bumped on every type change; it wraps from short.MaxValue to short.MinValue.
        /// </summary>
        private short typesVersion;
        /// <summary>
        /// Messages collected from opening, corruption checks and index failures. The constructor
        /// replaces this list with the one the vector file returns, and Diagnostic_GetMessages
        /// swaps in a fresh list.
        /// </summary>
        private List<string> diagnosticMessages = new List<string>();

        // -----------------------------------------------------------------------
        // Diagnostic interface

        public int Diagnostic_HeapAdd(string s)
        {
            // Returns the handle the heap assigns; the other Diagnostic_Heap methods take this
            // handle.
            return heap.Store(s);
        }

        /// <summary>
        /// Reads back the string stored under handle h.
        /// </summary>
        public string Diagnostic_HeapGet(int h)
        {
            return heap.GetString(h);
        }

        /// <summary>
        /// Frees the heap item stored under handle h.
        /// </summary>
        public void Diagnostic_HeapDelete(int h)
        {
            heap.Delete(h);
        }

        public List<string> Diagnostic_HeapGetHandles()
        {
            return heap.Diag_gethandles();
        }

        public List<string> Diagnostic_HeapGetMap()
        {
            return heap.Diag_GetMap();
        }

        /// <summary>
        /// Drops indexes on every layout, the root layout included. Progress is done/total; with 4
        /// types it reports 0.25, 0.5, 0.75 and 1.
        /// </summary>
        public void Diagnostic_DropIndexes(IProgressVisualizer progress)
        {
            int done = 0;
            foreach (AxTypeLayout tlay in alltypes)
            {
                done++;
                if (progress != null)
                    progress.ShowProgress((double)done / alltypes.Count, null, null);
                dropAllIndexes(tlay);
            }
        }

        /// <summary>
        /// Check the handle table, the heap map and all handles stored in records against each other,
        /// repairing what can be repaired and deleting unreferenced handles.
        /// </summary>
        public void Diagnostic_HeapCheck(IProgressVisualizer progress)
        {
            // (1) read the handle table into an array of blob offsets
            ArrayList htab = heap.Diagnostic_HTab;
            // Each handle table page is 800 bytes of 8-byte offsets, so 100 slots per page. A
            // handle is slot*8, so handle 1616 is slot 202 (page 2, byte 16).
            long[] offsets = new long[htab.Count * 800 / 8];
            for (int ipage = 0; ipage < htab.Count; ipage++)
            {
                byte[] page = (byte[])htab[ipage];
                for (int ibyte = 0; ibyte < 800; ibyte += 8)
                {
                    int slot = (ipage * 800 + ibyte) / 8;
                    // After this loop, offsets[slot] holds the blob offset for handle slot*8. A
                    // value of 0 is a free slot, and a negative value is removed in step 3.
                    offsets[slot] = AxUtil.ReadInt64(page, ibyte);
                }
            }
            if (progress != null)
                progress.ShowProgress(0d, null, offsets.Length + " handles allocated");

            // (2) check each heap map entry against the handle table
            int[] sizes = new int[offsets.Length];
            // The heap map lists blob entries with their handle, offset and size.
            AxHeapMap map = heap.Diagnostic_HeapMap;
            int mapCount = map.RecordCount();
            AxHeapMap.MapEntry prevEntry = null;
            for (int imap = 0; imap < mapCount; imap++)
            {
                if (imap % 100 == 0 && progress != null)
                    progress.ShowProgress((double)imap / mapCount, "Scanning heap map", null);
                AxHeapMap.MapEntry entry = map.LoadMapRecord(imap);
                if (entry != null)
                {
                    // Overlap is tested only against the previous non-null entry in map order. For
                    // example, a previous entry at offset 100 of size 50 ends at 150, so an entry
                    // starting at 140 overlaps. This is reported but left in place.
                    if (prevEntry != null && prevEntry.BOffs + prevEntry.Size > entry.BOffs && progress != null)
                        progress.ShowProgress(0d, null, "found overlapping blob - not fixed");
                    prevEntry = entry;
                    string problem = null;
                    // A valid handle is positive, a multiple of 8 and below offsets.Length*8. The
                    // first failing check names the problem.
                    int slot = entry.Handle / 8;
                    if (entry.Handle <= 0 || slot >= offsets.Length || entry.Handle % 8 != 0)
                        problem = "found handle out of range in map: " + entry.Handle;
                    else if (entry.BOffs <= 0L)
                        problem = "found invalid blob offset in map";
                    else if (entry.Size <= 0)
                        problem = "found map entry with invalid size";
                    else if (offsets[slot] != entry.BOffs)
                        problem = "found map entry that does not match blob offset in handle table";
                    if (problem != null)
                    {
                        // A failing map delete is swallowed, so the scan goes on to the next
                        // entry.
                        try { map.Delete(imap, false); }
                        catch { }
                        problem += "; deleting map entry";
                        if (progress != null)
                            progress.ShowProgress(0d, null, problem);
                    }
                    else
                        sizes[entry.Handle / 8] = entry.Size;
                }
            }

            // (3) delete handles that have no map entry
            for (int ihandle = 0; ihandle < offsets.Length; ihandle++)
                if (offsets[ihandle] < 0L || offsets[ihandle] > 0L && sizes[ihandle] <= 0)
                {
                    // The slot is cleared in both arrays, so steps 4 and 5 treat it as free.
                    offsets[ihandle] = 0L;
                    sizes[ihandle] = 0;
                    if (progress != null)
                        progress.ShowProgress(0d, null, "deleting handle that has no map entry");
                    try { heap.Diagnostic_DeleteHtabEntry(ihandle * 8); }
                    catch { }
                }

            // (4) check every handle stored in records; each valid one is marked as used
            int inUse = 0;
            // Each valid handle found in a record zeroes its slot in offsets. If two records hold
            // the same handle, the second finds the slot already 0 and has its field reset.
            // Whatever stays positive after this loop is referenced by no record.
            foreach (AxTypeLayout tlay in alltypes)
            {
                // With forWriting false this only opens an existing vector; a type that never had
                // records keeps a null Mainlist and is skipped.
                initializeLists(tlay, false, false);
                if (tlay.Mainlist != null)
                {
                    // Types with no HANDLE field are skipped without loading any record.
                    AxField[] fields = tlay.FieldArray;
                    bool hasHandles = false;
                    foreach (AxField fld in fields)
                        if (fld.FixedPrimitive == AxPrimitive.HANDLE)
                            hasHandles = true;
                    if (hasHandles)
                    {
                        int count = tlay.Mainlist.RecordCount();
                        for (int irec = 0; irec < count; irec++)
                        {
                            if (irec % 100 == 0 && progress != null)
                                progress.ShowProgress((double)irec / count, "Scanning records in " + tlay.UserType.Name, null);
                            object[] rec = tlay.Mainlist.LoadRecord(irec);
                            if (rec != null)
                            {
                                bool dirty = false;
                                // Starts at 1 because field 0 is the key.
                                for (int ifld = 1; ifld < fields.Length; ifld++)
                                    if (fields[ifld].FixedPrimitive == AxPrimitive.HANDLE)
                                    {
                                        string problem = null;
                                        // Handle fields are expected to hold boxed ints; anything
                                        // else counts as a problem.
                                        if (!(rec[ifld] is int))
                                            problem = "record contained non-integer in handle position";
                                        else
                                        {
                                            int h = (int)rec[ifld];
                                            if (h % 8 != 0)
                                                problem = "record contained non-long-aligned handle";
                                            else if (h < 0)
                                                problem = "record contained an invalid handle";
                                            else if (h > 0)
                                            {
                                                int slot = h / 8;
                                                if (slot < 0 || slot >= offsets.Length)
                                                    problem = "record contained an invalid handle";
                                                else if (offsets[slot] <= 0L)
                                                    problem = "record contained a handle for an invalid blob location";
                                                else
                                                {
                                                    offsets[slot] = 0L;
                                                    inUse++;
                                                }
                                            }
                                        }
                                        if (problem != null)
                                        {
                                            if (progress != null)
                                                progress.ShowProgress((double)irec / count, null,
                                                    "In " + tlay.UserType.Name + ", rec# " + irec + ", " + problem);
                                            // A bad handle becomes 0, meaning no stored value. The
                                            // record is saved once after all of its fields are
                                            // checked.
                                            rec[ifld] = 0;
                                            dirty = true;
                                        }
                                    }
                                if (dirty)
                                    tlay.Mainlist.Save(rec, false);
                            }
                        }
                    }
                }
            }
            if (progress != null)
                progress.ShowProgress(0d, null, inUse + " handles in use");

            // (5) delete handles that no record refers to
            int deleted = 0;
            // Slots still positive here belong to no record, and each is freed by its handle,
            // slot*8.
            for (int ihandle = 0; ihandle < offsets.Length; ihandle++)
                if (offsets[ihandle] > 0L)
                {
                    heap.Delete(ihandle * 8);
                    deleted++;
                }
            if (deleted > 0 && progress != null)
                progress.ShowProgress(0d, null, deleted + " unreferenced handles were deleted");
        }

        /// <summary>
        /// Check that the keys of each type are in ascending order; if not, all records of the type are deleted.
        /// </summary>
        public void Diagnostic_VerifyKeyOrder(IProgressVisualizer progress)
        {
            // Each type is checked on its own; only types whose keys are out of order lose their
            // records.
            foreach (AxTypeLayout tlay in alltypes)
            {
                bool inOrder = true;
                initializeLists(tlay, false, false);
                if (tlay.Mainlist != null)
                {
                    int count = tlay.Mainlist.RecordCount();
                    // prevKey 0 means there is nothing to compare against yet. For keys 5, 9, 7,
                    // the 7 is flagged because 7 <= 9.
                    int prevKey = 0;
                    for (int irec = 0; irec < count; irec++)
                    {
                        if (irec % 100 == 0 && progress != null)
                            progress.ShowProgress((double)irec / count, "Scanning records in " + tlay.UserType.Name, null);
                        // Only field 0, the key, is loaded; null means a blank record and is
                        // skipped.
                        object keyval = tlay.Mainlist.LoadSingleField(irec, tlay.FieldArray[0]);
                        if (keyval != null)
                        {
                            int key = (int)keyval;
                            if (prevKey != 0 && key <= prevKey)
                            {
                                if (progress != null)
                                    progress.ShowProgress(0d, null, "Key is out of order: " + tlay.UserType.Name + ", " + key);
                                inOrder = false;
                            }
                            prevKey = key;
                        }
                    }
                    if (!inOrder)
                    {
                        if (progress != null)
                            progress.ShowProgress(0d, null, "Deleting all records of type " + tlay.UserType.Name);
                        try
                        {
                            // Indexes are dropped before the main vector is deleted. Vno is then
                            // cleared and the layout saved, so the root record no longer names the
                            // deleted vector. The next write creates a new one through
                            // initializeLists.
                            dropAllIndexes(tlay);
                            vFile.DeleteVector(tlay.Vno);
                            tlay.Mainlist = null;
                            tlay.Vno = 0;
                            saveType(tlay, false);
                        }
                        catch (Exception ex)
                        {
                            // A failure is reported through progress and not rethrown, so the
                            // remaining types are still checked.
                            if (progress != null)
                                progress.ShowProgress(0d, null, ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Return all diagnostic messages collected so far, and clear them.
        /// </summary>
        public List<string> Diagnostic_GetMessages()
        {
            // The list is swapped out, so messages added later go to the new list and each message
            // is returned once.
            List<string> messages = diagnosticMessages;
            diagnosticMessages = new List<string>();
            // Corruption messages held by the heap and by open main lists are added and then
            // cleared, so they are not returned twice.
            if (heap.corruptionMessage != null)
            {
                messages.Add(heap.corruptionMessage);
                heap.corruptionMessage = null;
            }
            foreach (AxTypeLayout tlay in alltypes)
                if (tlay.Mainlist != null && tlay.Mainlist.corruptionMessage != null)
                {
                    messages.Add(tlay.Mainlist.corruptionMessage);
                    tlay.Mainlist.corruptionMessage = null;
                }
            return messages;
        }

        // -----------------------------------------------------------------------

        /// <summary>
        /// Call constructor to open an Axis database.
        /// </summary>
        public AxFishFile(string filename)
        {
            // The file's last write date is read before the vector file opens it. For a missing
            // file, FileInfo reports a fixed early date, so createToday is false.
            FileInfo f = new FileInfo(filename);
            bool createToday = f.LastWriteTimeUtc.Date == DateTime.UtcNow.Date;

            // Open/create vector file
            vFile = new AxVectorFile(filename, out diagnosticMessages);

            // The heap must exist before loadTypes, which reads each serialized layout from the
            // heap.
            heap = new AxHeap(vFile);

            // load all types
            loadTypes(true);

            // check for index counter corruption
            foreach (AxTypeLayout tlay in alltypes)
            {
                // Only types that have a main vector are checked. Their index vectors are checked
                // the same way, and every problem is logged and repaired.
                if (tlay.Vno > 0)
                {
                    string msg = vFile.Diag_CheckUsedCountCorruption(tlay.Vno, false);
                    if (msg != null)
                    {
                        diagnosticMessages.Add(msg);
                        vFile.Diag_FixUsedCountCorruption(tlay.Vno);
                    }
                    foreach (AxFieldLayout flay in tlay.FieldLayouts)
                        if (flay.IndexVno > 0)
                        {
                            msg = vFile.Diag_CheckUsedCountCorruption(flay.IndexVno, false);
                            if (msg != null)
                            {
                                diagnosticMessages.Add(msg);
                                vFile.Diag_FixUsedCountCorruption(flay.IndexVno);
                            }
                        }
                }
            }
            // Indexes are aged once at open unless the file was already written today;
            // tasksOnWrite handles later days while the file stays open.
            if (!createToday)
                ageAllIndexes();
        }

        /// <summary>
        /// Close the Axis file. Must be done explicitly.
        /// </summary>
        public void Close()
        {
            // Indexes on types under VECTORSIZE_REMOVEINDEX records are dropped before the heap is
            // packed. The vector file is closed in finally even if either step throws.
            try
            {
                foreach (AxTypeLayout tlay in alltypes)
                    if (tlay.Mainlist != null
                     && tlay.Mainlist.RecordCount() < VECTORSIZE_REMOVEINDEX)
                        dropAllIndexes(tlay);

                heap.Pack();
            }
            finally
            {
                vFile.Close();
            }
        }

        /// <summary>
        /// The null second argument is passed through to AxVectorFile.SaveCopyAs.
        /// </summary>
        public void SaveCopyAs(string filename)
        {
            vFile.SaveCopyAs(filename, null);
        }

        /// <summary>
        /// Changes whenever a type is added, renamed, changed or deleted, so callers can compare
        /// values to detect type changes.
        /// </summary>
        public short TypesVersion
        { get { return typesVersion; } }

        // -------------------------------------------------------------------

        /// <summary>
        /// Add a new user type.
        /// </summary>
        public AxCompoundType AddType(AxProposedCompoundType proposed)
        {
            // The name must be new. proposedTypeToUserType then puts key and ^ver in front of the
            // proposed properties.
            validateProposedType(proposed, true);
            AxCompoundType usertype = proposedTypeToUserType(proposed);
            // Create layout using the complete usertype in case there is an internal error
            // thereby avoiding actually modifying the Axis file.
            AxTypeLayout tlay = userTypeToLayout(usertype, null);
            // The version is bumped before the write. saveType with create true adds a root record
            // through CreateFish and sets tlay.Key.
            incrementTypesVersion();
            // The layout is added to alltypes only after saveType returns, so a failed save leaves
            // the type out of the in-memory list.
            saveType(tlay, true);
            // Make sure it gets added to the list:
            alltypes.Add(tlay);
            return usertype;
        }

        /// <summary>
        /// Get names of all user types, sorted.
        /// </summary>
        public string[] GetTypeNames(bool includeSystemTypes)
        {
            // System types are included only when asked for; the result is sorted with the default
            // string comparer.
            List<string> names = new List<string>(alltypes.Count);
            foreach (AxTypeLayout tlay in alltypes)
                if (includeSystemTypes || !tlay.UserType.IsSys)
                    names.Add(tlay.UserType.Name);
            names.Sort();
            return names.ToArray();
        }

        /// <summary>
        /// Return null if not found.
        /// </summary>
        public AxCompoundType GetAxisType(string name)
        {
            // Names are compared with Equals, which is case-sensitive; the first match is
            // returned.
            foreach (AxTypeLayout tlay in alltypes)
                if (tlay.UserType.Name.Equals(name))
                    return tlay.UserType;
            return null;
        }

        /// <summary>
        /// For a given type, get a list of AxField objects.
        /// </summary>
        public List<AxFieldInfo> GetFieldInfo(AxCompoundType t)
        {
            // One entry per field layout. This includes key, ^ver and the dotted fields flattened
            // from contained types, such as "addr.city".
            AxTypeLayout tlay = getTypeLayout(t, "GetFieldInfo");
            List<AxFieldInfo> list = new List<AxFieldInfo>(tlay.FieldLayouts.Count);
            foreach (AxFieldLayout flay in tlay.FieldLayouts)
            {
                AxFieldInfo af = new AxFieldInfo(flay.Name, flay.ExtPrimitive, flay.Property);
                list.Add(af);
            }
            return list;
        }

        public void DeleteType(AxCompoundType usertype)
        {
            // All checks run before anything is changed: no non-blank records, no type containing
            // this one and no type referencing it. The first dependent found is named in the
            // error.
            AxTypeLayout tlay = getTypeLayout(usertype, "DeleteType");
            initializeLists(tlay, false, false);
            if (tlay.Mainlist != null && tlay.Mainlist.NonBlankRecordCount() > 0)
                throw new Exception("Cannot delete type because records of the type exist");
            // If we succeed in finding any type directly containing this one, then
            // the type can't be deleted.
            List<AxTypeLayout> dependents = findTypesDirectlyContaining(tlay);
            if (dependents.Count > 0)
                throw new Exception("Cannot delete type because it is contained in type " + dependents[0].UserType.Name);
            // Check for references for the same reason
            dependents = findTypesDirectlyReferencing(tlay);
            if (dependents.Count > 0)
                throw new Exception("Cannot delete type because it is referenced by type " + dependents[0].UserType.Name);
            // Indexes are dropped and the version bumped before the main vector goes. A type that
            // never had records has no Mainlist and no vector to delete.
            dropAllIndexes(tlay);
            incrementTypesVersion();
            if (tlay.Mainlist != null) // type might not have sub tables unless records were added
                vFile.DeleteVector(tlay.Mainlist.VectorNum);

            // The type's own root record is deleted by tlay.Key, which saveType assigned.
            // DeleteFish also frees that record's serialized layout blob.
            AxTypeLayout types0 = alltypes[0]; // ^^root
            DeleteFish(types0.UserType, tlay.Key);
            alltypes.Remove(tlay);
        }

        /// <summary>
        /// Analyze what a proposed change of a type would do to the type and all types containing it.
        /// </summary>
        public AxTypeChangeInfo AnalyzeChangeType(AxCompoundType oldt0, AxProposedCompoundType newpt0)
        {
            // The analysis writes nothing. The duplicate-name check runs only when the name
            // changes, and the new layout is built in memory only.
            AxTypeChangeInfo changeInfo = new AxTypeChangeInfo();
            AxTypeLayout tlayOldToBe = getTypeLayout(oldt0, "AnalyzeChangeType");
            validateProposedType(newpt0, !oldt0.Name.Equals(newpt0.Name));
            AxCompoundType usertypeNewToBe = proposedTypeToUserType(newpt0);
            AxTypeLayout tlayNewToBe = userTypeToLayout(usertypeNewToBe, null);

            List<AxTypeLayout> tempLayouts = new List<AxTypeLayout>();
            // findAllAffectedTypes lists the outermost containers first and the changed type last.
            // The loop walks backward, so the changed type is handled first and each container
            // after the types it contains.
            List<AxTypeLayout> affectedTlays = findAllAffectedTypes(tlayOldToBe);
            // True only on the first pass, which must be the changed type itself; otherwise the
            // code throws.
            bool useNewPropsForFirstType = true;
            for (int i = affectedTlays.Count - 1; i >= 0; i--)
            {
                AxTypeLayout oldtlay = affectedTlays[i];

                AxTypeChangeInfo.TCIAffectedType affT = new AxTypeChangeInfo.TCIAffectedType();
                changeInfo.AffectedTypes.Add(affT);
                affT.TypeName = oldtlay.UserType.Name;
                initializeLists(oldtlay, false, false);
                // A type counts as having affected records only if its vector exists and holds a
                // non-blank record.
                affT.AnyRecordsAffected = oldtlay.Mainlist != null && oldtlay.Mainlist.NonBlankRecordCount() > 0;

                // Every old field starts out marked for deletion; the walk of the new layout below
                // claims those that survive, matched by name.
                foreach (AxFieldLayout old_flay in oldtlay.FieldLayouts)
                {
                    AxTypeChangeInfo.TCIField field = new AxTypeChangeInfo.TCIField();
                    affT.Fields.Add(field);
                    field.BelongsToOld = true;
                    field.Description = "Field and data will be deleted";
                    field.FieldName = old_flay.Name;
                    field.OldExtPrimitive = old_flay.ExtPrimitive;
                    field.OldProperty = old_flay.Property;
                }

                AxTypeLayout newtlay;
                if (useNewPropsForFirstType)
                {
                    if (oldt0 != oldtlay.UserType)
                        throw new Exception("APLKM");
                    newtlay = tlayNewToBe;
                }
                else
                {
                    // Create layout using the incomplete usertype in case there is an internal error
                    // thereby avoiding actually modifying the Axis file.
                    newtlay = userTypeToLayout(oldtlay.UserType, tempLayouts.ToArray());
                }
                // Added so that outer containers processed later see this new layout.
                tempLayouts.Add(newtlay);

                #region walk new layout
                foreach (AxFieldLayout new_flay in newtlay.FieldLayouts)
                {
                    AxTypeChangeInfo.TCIField field = null;
                    // see if old layout had the property
                    foreach (AxTypeChangeInfo.TCIField f in affT.Fields)
                        if (f.FieldName.Equals(new_flay.Name))
                            field = f; // exists
                    if (field == null)
                    { // it's new in the layout
                        field = new AxTypeChangeInfo.TCIField();
                        affT.Fields.Add(field);
                        field.BelongsToNew = true;
                        field.Description = "Field will be added";
                        field.FieldName = new_flay.Name;
                        field.NewProperty = new_flay.Property;
                        field.OldExtPrimitive = AxPrimitive.NULL;
                        field.NewExtPrimitive = new_flay.ExtPrimitive;
                    }
                    else
                    {
                        field.BelongsToNew = true;
                        field.Description = "No change";
                        field.NewExtPrimitive = new_flay.ExtPrimitive;
                        field.NewProperty = new_flay.Property;
                        // With the same primitive, only tighter length limits matter. For a string
                        // that means LossConversion; for a blob the change is disallowed; other
                        // primitives stay NoChange.
                        if (field.NewExtPrimitive == field.OldExtPrimitive)
                        {// may be slight change in the name or length constraints
                            field.ChangeMode = PropertyChangeMode.NoChange;
                            // Only re-build string if the length constraints got tighter.
                            if (field.NewProperty.MaxLength < field.OldProperty.MaxLength ||
                                field.NewProperty.MinLength > field.OldProperty.MinLength)
                            {
                                if (field.NewExtPrimitive == AxPrimitive.STRING)
                                {
                                    field.ChangeMode = PropertyChangeMode.LossConversion;
                                    field.Description = "Data may be truncated or lengthened";
                                }
                                else if (field.NewExtPrimitive == AxPrimitive.BLOB)
                                {
                                    field.SetDisallowed();
                                    changeInfo.Allowed = false;
                                }
                            }
                        }
                        else if (field.NewExtPrimitive == AxPrimitive.DOUBLE
                              || field.NewExtPrimitive == AxPrimitive.DECIMAL)
                        {
                            if (field.OldExtPrimitive == AxPrimitive.UINT8
                             || field.OldExtPrimitive == AxPrimitive.INT16
                             || field.OldExtPrimitive == AxPrimitive.INT32
                             || field.OldExtPrimitive == AxPrimitive.INT64)
                                field.SetAsSafeConversion();
                            else
                            {
                                field.SetDisallowed();
                                changeInfo.Allowed = false;
                            }
                        }
                        else if (field.NewExtPrimitive == AxPrimitive.UINT8)
                        {
                            if (field.OldExtPrimitive == AxPrimitive.INT16
                             || field.OldExtPrimitive == AxPrimitive.INT32
                             || field.OldExtPrimitive == AxPrimitive.INT64
                             || field.OldExtPrimitive == AxPrimitive.DECIMAL
                             || field.OldExtPrimitive == AxPrimitive.DOUBLE)
                                field.SetAsLossConversion();
                            else
                            {
                                field.SetDisallowed();
                                changeInfo.Allowed = false;
                            }
                        }
                        else if (field.NewExtPrimitive == AxPrimitive.INT16)
                        {
                            if (field.OldExtPrimitive == AxPrimitive.UINT8)
                                field.SetAsSafeConversion();
                            else if (field.OldExtPrimitive == AxPrimitive.INT32
                                  || field.OldExtPrimitive == AxPrimitive.INT64
                                  || field.OldExtPrimitive == AxPrimitive.DECIMAL
                                  || field.OldExtPrimitive == AxPrimitive.DOUBLE)
                                field.SetAsLossConversion();
                            else
                            {
                                field.SetDisallowed();
                                changeInfo.Allowed = false;
                            }
                        }
                        else if (field.NewExtPrimitive == AxPrimitive.INT32)
                        {
                            if (field.OldExtPrimitive == AxPrimitive.UINT8
                             || field.OldExtPrimitive == AxPrimitive.INT16)
                                field.SetAsSafeConversion();
                            else if (field.OldExtPrimitive == AxPrimitive.INT64
                                  || field.OldExtPrimitive == AxPrimitive.DECIMAL
                                  || field.OldExtPrimitive == AxPrimitive.DOUBLE)
                                field.SetAsLossConversion();
                            else
                            {
                                field.SetDisallowed();
                                changeInfo.Allowed = false;
                            }
                        }
                        else if (field.NewExtPrimitive == AxPrimitive.INT64)
                        {
                            if (field.OldExtPrimitive == AxPrimitive.UINT8
                             || field.OldExtPrimitive == AxPrimitive.INT16
                             || field.OldExtPrimitive == AxPrimitive.INT32)
                                field.SetAsSafeConversion();
                            else if (field.OldExtPrimitive == AxPrimitive.DECIMAL
                                  || field.OldExtPrimitive == AxPrimitive.DOUBLE)
                                field.SetAsLossConversion();
                            else
                            {
                                field.SetDisallowed();
                                changeInfo.Allowed = false;
                            }
                        }
                        else if (field.OldExtPrimitive == AxPrimitive.DATETIME
                             && field.NewExtPrimitive == AxPrimitive.DATE)
                            field.SetAsLossConversion();
                        else if (field.OldExtPrimitive == AxPrimitive.DATE
                             && field.NewExtPrimitive == AxPrimitive.DATETIME)
                            field.SetAsSafeConversion();
                        else if (field.NewExtPrimitive == AxPrimitive.STRING)
                            field.SetAsLossConversion();
                        else
                        {
                            field.SetDisallowed();
                            changeInfo.Allowed = false;
                        }
                    }
                    // drop the default value into the TCIField
                    field.DefaultValue = AxUtil.CreateDefaultValue(new_flay.ExtPrimitive, new_flay.Property);
                } // foreach new_flay in newtlay.FieldLayouts
                #endregion
                useNewPropsForFirstType = false;
            } // for each affected type

            return changeInfo;
        }

        /// <summary>
        /// Change a type and all types containing it, converting the existing records.
        /// </summary>
        public void ChangeType(AxCompoundType oldt, AxProposedCompoundType newpt,
            AxTypeChangeInfo defaultValues, IProgressVisualizer progressVisualizer)
        {
            // The analysis is run again here, so the caller's defaultValues is read only for its
            // DefaultValue entries; its flags have no effect.
            AxTypeChangeInfo changeInfo = AnalyzeChangeType(oldt, newpt);

            if (!changeInfo.Allowed)
                throw new Exception("Type change not allowed");

            // The version is bumped even if the change turns out to touch only the name, comment
            // or type data.
            incrementTypesVersion();

            #region handle case when only you just rename type, comment, or typedata
            // Fish allows changing the Type Data without re-compiling,
            // beware that it may cause complications later getting
            // data through the navigator.
            List<AxProperty> oldProps = new List<AxProperty>(oldt.Properties);
            // The first property, key, is removed before comparing with the proposal's list.
            oldProps.RemoveAt(0); // remove Key
            // When the property lists are equal, records need no conversion, and the type is
            // updated in place through RenameType.
            if (propertyListsEqual(oldProps, newpt.Properties))
            {
                if (!oldt.Name.Equals(newpt.Name) || !oldt.Comment.Equals(newpt.Comment)
                 || !oldt.GetTypeData().Equals(newpt.TypeData))
                    RenameType(oldt, newpt.Name, newpt.Comment, newpt.TypeData);
                return;
            }
            #endregion handle case when only you just rename type, comment, or typedata

            bool oldIsNew = true; // true when first one in list affectedTypes, false for all derivatives
            foreach (AxTypeChangeInfo.TCIAffectedType affT in changeInfo.AffectedTypes)
            {
                // The old type first takes an "_old_" name so that AddType can reuse the original
                // name without failing the duplicate check.
                string oldname = "_old_" + affT.TypeName;
                AxTypeLayout oldtlay = getTypeLayout(affT.TypeName);
                RenameType(oldtlay.UserType, oldname, oldtlay.UserType.Comment, null); // remove the original name

                initializeLists(oldtlay, false, false);

                AxTypeLayout newtlay;
                // The changed type is added from the caller's proposal. Containers are re-added
                // from their own definitions under their original names. userTypeToLayout finds
                // contained types by name, so each container's new layout picks up the newly added
                // types.
                if (oldIsNew)
                {
                    AxCompoundType addedT = AddType(newpt); // use it as is
                    newtlay = getTypeLayout(addedT, "ChangeType");
                }
                else
                {
                    AxProposedCompoundType proposed = new AxProposedCompoundType(oldtlay.UserType);
                    proposed.Name = affT.TypeName; // use old name, not _old_nnnn
                    AxCompoundType addedT = AddType(proposed);
                    newtlay = getTypeLayout(addedT, "ChangeType");
                }
                bool converted = false;
                try
                {
                    int newFieldCount = newtlay.FieldLayouts.Count;
                    // loop on each property in the new layout, setting up an array of arguments for AxRecList.AppendRecord()

                    // (4) because indexing through models of changed types is complex, find everything in advance:
                    // - index into each old record array
                    // - AxTypeChangeInfo.TCIField
                    // - DefaultValue
                    AxTypeChangeInfo.TCIField[] fields = new AxTypeChangeInfo.TCIField[newFieldCount];
                    // oldIndex -1 marks a new field with no old source, which keeps its default.
                    int[] oldIndex = new int[newFieldCount];
                    object[] defaults = new object[newFieldCount];
                    // Slot 0, the key, is skipped here and set after the loop.
                    for (int igen = 1; igen < newFieldCount; igen++) // skip key
                    {
                        oldIndex[igen] = -1;
                        AxFieldLayout new_flay = newtlay.FieldLayouts[igen];
                        // find where new field (and TCIField) is in proposed property list
                        foreach (AxTypeChangeInfo.TCIField f in affT.Fields)
                            if (f.FieldName.Equals(new_flay.Name))
                                fields[igen] = f;
                        if (fields[igen] == null)
                            throw new Exception("%F0(-)");
                        // The analysis default is used unless defaultValues holds one for the same
                        // type and field name. An override must have the same runtime type to be
                        // used: an Int32 default for an Int64 field is ignored.
                        defaults[igen] = fields[igen].DefaultValue;
                        if (defaults[igen] == null)
                            throw new Exception("PQpq");
                        // see if defaultValues offers any specific defaults for this new property
                        if (defaultValues != null)
                            foreach (AxTypeChangeInfo.TCIAffectedType affMod in defaultValues.AffectedTypes)
                                if (affMod.TypeName == affT.TypeName)
                                    foreach (AxTypeChangeInfo.TCIField zz in affMod.Fields)
                                        if (zz.FieldName.Equals(new_flay.Name))
                                            if (zz.DefaultValue != null)
                                                if (fields[igen].DefaultValue.GetType() == zz.DefaultValue.GetType())
                                                    defaults[igen] = zz.DefaultValue;
                        // Only fields that existed before get an old position. The position is in
                        // the old type's field layouts, which may differ from the new order.
                        if (fields[igen].BelongsToOld)
                            for (int iold = 1; iold < oldtlay.FieldLayouts.Count; iold++)
                                if (oldtlay.FieldLayouts[iold].Name.Equals(fields[igen].FieldName))
                                    oldIndex[igen] = iold;
                    } // for igen each property in new list

                    // Slot 0 copies the old key unchanged, so converted records keep their keys
                    // and references to them still hold.
                    fields[0] = new AxTypeChangeInfo.TCIField(); // fake TCIField
                    fields[0].ChangeMode = PropertyChangeMode.NoChange;
                    oldIndex[0] = 0;

                    // Old indexes are dropped before conversion, so nothing tries to keep them in
                    // step while the old type is emptied.
                    dropAllIndexes(oldtlay);

                    // Copy the list from the old type IF there are any records in the old list.
                    if (affT.AnyRecordsAffected && oldtlay.Mainlist != null)
                    {
                        // Put heap file property values from old tlay in hash relative to new tlay
                        initializeLists(newtlay, true, true);
                        int oldcount = oldtlay.Mainlist.RecordCount();
                        for (int oldrecno = 0; oldrecno < oldcount; oldrecno++)
                        {
                            // This is the slow part of the convert operation, so provide a progress bar here:
                            if (progressVisualizer != null && oldrecno % 50 == 0)
                                progressVisualizer.ShowProgress((double)oldrecno / oldcount, oldrecno.ToString(), null);

                            // Null means a blank record, which is skipped.
                            object[] oldRec = oldtlay.Mainlist.LoadRecord(oldrecno);
                            if (oldRec != null)
                            {
                                // pack up an array for calling newtlay.Mainlist.AppendRecord()
                                object[] newargs = new object[newFieldCount];
                                // loop on each property in the new layout
                                for (int inull = 0; inull < newFieldCount; inull++)
                                {
                                    AxTypeChangeInfo.TCIField field = fields[inull];
                                    // Each slot starts with its default and is replaced only when
                                    // the old record has a value for the field.
                                    newargs[inull] = defaults[inull];
                                    if (oldIndex[inull] >= 0)
                                    {
                                        // get old property value
                                        object prop = oldRec[oldIndex[inull]];
                                        // NoChange copies the stored value as is. For a handle
                                        // field that is the handle integer, so the new record
                                        // keeps the old heap item and the store step below does
                                        // not run for it.
                                        if (field.ChangeMode == PropertyChangeMode.NoChange)
                                            newargs[inull] = prop;
                                        else if (field.ChangeMode == PropertyChangeMode.SafeConversion)
                                            newargs[inull] = AxUtil.Convert(prop, AxUtil.PrimitiveToType(field.NewExtPrimitive));
                                        else if (field.ChangeMode == PropertyChangeMode.LossConversion)
                                        {
                                            // An old string value is either inline text or a heap
                                            // handle. Handle text is read and freed, then padded
                                            // to MinLength and cut to MaxLength; with MaxLength 5,
                                            // "abcdefg" becomes "abcde".
                                            if (field.OldExtPrimitive == AxPrimitive.STRING
                                             && field.NewExtPrimitive == AxPrimitive.STRING)
                                            {
                                                string s = "";
                                                if (prop is string)
                                                    s = (string)prop;
                                                else if (prop is int && ((int)prop) != 0)
                                                {
                                                    s = heap.GetString((int)prop);
                                                    heap.Delete((int)prop);
                                                }
                                                if (s.Length < field.NewProperty.MinLength)
                                                    s += AxUtil.CreateString(field.NewProperty.MinLength - s.Length);
                                                if (s.Length > field.NewProperty.MaxLength)
                                                    s = s.Substring(0, field.NewProperty.MaxLength);
                                                newargs[inull] = s;
                                            }
                                            else
                                            {
                                                // Other lossy conversions go through AxUtil.Convert.
                                                // A string result is only shortened to MaxLength,
                                                // never padded.
                                                newargs[inull] = AxUtil.Convert(prop, AxUtil.PrimitiveToType(field.NewExtPrimitive));
                                                if (field.NewExtPrimitive == AxPrimitive.STRING)
                                                {
                                                    string s = (string)newargs[inull];
                                                    if (s.Length > field.NewProperty.MaxLength)
                                                        newargs[inull] = s.Substring(0, field.NewProperty.MaxLength);
                                                }
                                            }
                                        }
                                    } // if property existed in old list.
                                    // Converted strings and blobs bound for handle fields are
                                    // stored in the heap here. An empty blob is stored as 0, not
                                    // as a heap item.
                                    if (field.NewExtPrimitive == AxPrimitive.STRING
                                     && newtlay.FieldLayouts[inull].Field.FixedPrimitive == AxPrimitive.HANDLE
                                     && newargs[inull] is string)
                                        newargs[inull] = heap.Store((string)newargs[inull]);
                                    else if (field.NewExtPrimitive == AxPrimitive.BLOB
                                      && newtlay.FieldLayouts[inull].Field.FixedPrimitive == AxPrimitive.HANDLE
                                      && newargs[inull] is byte[])
                                    {
                                        byte[] blob = (byte[])newargs[inull];
                                        if (blob.Length == 0) // use 0 for zero-length, not an address
                                            newargs[inull] = 0;
                                        else
                                            newargs[inull] = heap.Store(blob);
                                    }
                                } // for each new property
                                // Now make the new record:
                                newtlay.Mainlist.AppendRecord(newargs);
                            } // if old record
                        } // for each old record
                    } // if any records
                    // Set only if every record was appended. On failure the old type stays under
                    // its "_old_" name with its vector, and the exception propagates.
                    converted = true;
                } // try
                finally // delete the old type once all its records are converted
                {
                    // The old vector is deleted and the layout saved with Vno 0. DeleteType then
                    // finds no record list, so its record check passes and it removes the old
                    // type.
                    if (converted && oldtlay.Mainlist != null)
                    {
                        vFile.DeleteVector(oldtlay.Vno);
                        oldtlay.Vno = 0;
                        oldtlay.Mainlist = null;
                        saveType(oldtlay, false);
                    }
                    if (converted)
                        DeleteType(oldtlay.UserType);
                }
                oldIsNew = false;
            } // Each affected type
        }

        public void RenameType(AxCompoundType t, string newName, string newComment, Dictionary<string, string> newTypeData)
        {
            // validate: name isn't blank; name isn't duplicate
            AxTypeLayout tlay = getTypeLayout(t, "RenameType");
            // A null or empty name is rejected. The name is lowercased before the duplicate check,
            // and keeping the current name is allowed.
            if (newName == null || newName.Length == 0)
                throw new Exception("New name is blank");
            newName = newName.ToLower();
            if (!tlay.UserType.Name.Equals(newName) && getTypeLayout(newName) != null)
                throw new Exception("Type name already exists");
            incrementTypesVersion();
            // A new AxCompoundType replaces the old one. getTypeLayout matches by reference, so
            // callers still holding t get the "type not found" error from then on.
            tlay.UserType = new AxCompoundType(t, newName, newComment, newTypeData);
            saveType(tlay, false);
        }

        /// <summary>
        /// Note that after the name change, the method creates a NEW UserType and thus makes the old
        /// invalid.
        /// </summary>
        public void ChangePropertyNames(AxCompoundType t, List<string> oldnames, List<string> newnames)
        {
            // The two lists must be non-empty and the same length; pair i renames oldnames[i] to
            // newnames[i].
            if (oldnames == null || oldnames.Count == 0 || newnames == null || newnames.Count != oldnames.Count)
                throw new Exception("Invalid call to ChangePropertyNames: arrays must be nonempty and parallel");
            incrementTypesVersion();
            AxTypeLayout tlay = getTypeLayout(t, "ChangePropertyNames");
            // Copies of the property array and the field layouts are edited, so a missing name
            // throws before the layout is touched. The version has already been bumped by then.
            AxProperty[] newprops = (AxProperty[])t.Properties.Clone(); // old props
            AxFieldLayout[] newfields = tlay.FieldLayouts.ToArray(); // old affects tlay.FieldLayouts, so clone
            for (int i = 0; i < oldnames.Count; i++)
            {
                string oldname = oldnames[i];
                string newname = newnames[i];
                int oldnamelen = (oldname).Length;
                bool found = false;
                AxProperty affprop = null;
                // Only the first property with the old name is replaced, by a clone carrying the
                // new name.
                for (int j = 0; j < newprops.Length; j++)
                    if (newprops[j].Name == oldname)
                    {
                        affprop = newprops[j].Clone(newname);
                        newprops[j] = affprop;
                        found = true;
                        break;
                    }
                if (!found)
                    throw new Exception("Property to be renamed does not exist: " + oldname);
                // The exact field takes the new name and property. Dotted child fields keep their
                // suffix: renaming "addr" to "home" turns "addr.city" into "home.city", since
                // Substring(4) leaves ".city".
                for (int j = 0; j < newfields.Length; j++)
                    if (newfields[j].Name == oldname)
                    {
                        newfields[j] = newfields[j].Clone();
                        newfields[j].Name = newname;
                        newfields[j].Property = affprop;
                    }
                    else if (newfields[j].Name.StartsWith(oldname + "."))
                    {
                        newfields[j] = newfields[j].Clone();
                        string oldfnm = newfields[j].Name;
                        newfields[j].Name = newname + oldfnm.Substring(oldnamelen);
                    }
            } // for each name change
            AxProposedCompoundType proposed = new AxProposedCompoundType(t);
            proposed.Properties.Clear();
            // Starts at 2 to skip key and ^ver, which proposedTypeToUserType adds again.
            for (int i = 2; i < newprops.Length; i++) // remove predefined properties from proposal.
                proposed.Properties.Add(newprops[i]);
            AxCompoundType newt = proposedTypeToUserType(proposed);
            // compile to check for errors
            userTypeToLayout(newt, null);
            tlay.UserType = newt;

            tlay.FieldLayouts.Clear();
            tlay.FieldLayouts.AddRange(newfields);
            saveType(tlay, false);
        }

        // ------------------------------------------------------------------

        /// <summary>
        /// Create a new fish.
        /// Upon return, the hashtable passed in as initialHash has been modified with
        /// the given key and version and includes all the properties including binary data properties.
        /// </summary>
        public Hashtable CreateFish(AxCompoundType usertype, Hashtable initialHash)
        {
            // The aging check runs before the write. The type's vector is created on its first
            // record.
            tasksOnWrite();
            AxTypeLayout tlay = getTypeLayout(usertype, "CreateFish");
            if (tlay.Mainlist == null)
                initializeLists(tlay, true, false);
            if (initialHash == null)
                initialHash = new Hashtable();
            Hashtable origProps;
            // origRec is all nulls because no prior record exists, so hashToRecord2 uses defaults
            // for every field missing from the table.
            object[] origRec = new object[tlay.FieldLayouts.Count];
            object[] finalRec = new object[tlay.FieldLayouts.Count];
            hashToRecord2(tlay, initialHash, origRec, out finalRec, out origProps);

            // The key comes from the vector file counter. Key and version 1 go into both the
            // record and the caller's table, so the returned table matches what is stored.
            int newkey = vFile.GetCounter();
            finalRec[0] = newkey;
            initialHash["key"] = newkey;
            finalRec[1] = (short)1;
            initialHash["^ver"] = (short)1;
            
            tlay.Mainlist.AppendRecord(finalRec);
            // Insert-only index update: there is no old record to remove.
            updateIndexes(tlay, newkey, false, true, null, null, finalRec, initialHash);
            return initialHash;
        }

        /// <summary>
        /// Load a single fish, by type and key.
        /// </summary>
        public Hashtable LoadFish(AxCompoundType t, int key)
        {
            // Throws if the key is missing; recordToHash turns heap handles back into strings and
            // blobs.
            AxTypeLayout tlay = getTypeLayout(t, "LoadFish");
            object[] rec;
            int recno;
            loadFish(tlay, key, false, out rec, out recno);
            Hashtable results = recordToHash(tlay, rec);
            return results;
        }

        /// <summary>
        /// Looks up field 0, the key, in the main list and loads that record along with its record
        /// number.
        /// </summary>
        private void loadFish(AxTypeLayout tlay, int key, bool forWriting, out object[] rec, out int recno)
        {
            if (tlay.Mainlist == null)
                initializeLists(tlay, forWriting, false);
            if (!tlay.Mainlist.FindFirst(0, key, out recno, true))
                throw new Exception("Key " + key + " doesn't exist");
            rec = tlay.Mainlist.LoadRecord(recno);
        }

        /// <summary>
        /// Return true if the given key exists, else false.
        /// </summary>
        public bool KeyExists(AxCompoundType t, int key)
        {
            // Unlike LoadFish, returns false when the type has no vector yet instead of failing.
            AxTypeLayout tlay = getTypeLayout(t, "LoadFish");
            if (tlay.Mainlist == null)
                initializeLists(tlay, false, false);
            if (tlay.Mainlist == null)
                return false;
            int recno;
            return tlay.Mainlist.FindFirst(0, key, out recno, true);
        }

        /// <summary>
        /// Save a single fish, by usertype and key.
        /// The hashtable contains named properties and their contents.
        /// If the record could not be saved, an exception is thrown.
        /// </summary>
        public void SaveFish(AxCompoundType t, Hashtable newProps)
        {
            // The key must be present and nonzero, and the record is loaded for writing before any
            // change.
            tasksOnWrite();
            AxTypeLayout tlay = getTypeLayout(t, "SaveFish");
            object key = newProps["key"];
            if (key == null)
                throw new Exception("Hashtable does not contain key.");
            int keyint = (int)key;
            if (keyint == 0)
                throw new Exception("Attempt to save when key=0");
            object[] origRec;
            int recno;
            loadFish(tlay, keyint, true, out origRec, out recno);
            short origVersion = (short)origRec[1];
            object newVer = newProps["^ver"];
            // The check runs only when the table carries ^ver as a short. A missing or differently
            // typed ^ver skips it.
            if (newVer is short && (short)newVer != origVersion)
                throw new Exception("Record has been changed by another user since it was loaded, so it can't be saved");

            object[] finalRec;
            Hashtable origProps;
            // origProps receives the previous text of each replaced string or blob; updateIndexes
            // needs it to find the old index entries.
            hashToRecord2(tlay, newProps, origRec, out finalRec, out origProps);
            // bump uptick:
            short newVersion;
            // The version wraps: 32767 becomes -32768.
            if (origVersion == short.MaxValue)
                newVersion = short.MinValue;
            else
                newVersion = (short)(origVersion + 1);
            finalRec[1] = newVersion;
            newProps["^ver"] = newVersion; // bump uptick in hash as well

            tlay.Mainlist.Save(finalRec, false);
            // Delete-and-insert index update, using the old and new records and their heap values.
            updateIndexes(tlay, keyint, true, true, origRec, origProps, finalRec, newProps);
        }

        public void DeleteFish(AxCompoundType t, int key)
        {
            // The aging check runs before the record is deleted.
            tasksOnWrite();
            deleteFishWithouFlush(t, key);
        }

        private void deleteFishWithouFlush(AxCompoundType t, int key)
        {
            AxTypeLayout tlay = getTypeLayout(t, "DeleteFish");
            Object[] rec;
            int recno;
            loadFish(tlay, key, true, out rec, out recno);

            // The table is built before the handles are freed, because recordToHash reads strings
            // from the heap and updateIndexes needs the old text to remove string index entries.
            Hashtable origProps = recordToHash(tlay, rec);
            // free strings and blobs
            for (int i = 0; i < tlay.FieldLayouts.Count; i++)
                if (tlay.FieldLayouts[i].Field.FixedPrimitive == AxPrimitive.HANDLE)
                {
                    // Handle fields hold boxed ints, and 0 means nothing is stored.
                    int h = (int)rec[i];
                    if (h != 0) // if it's allocated
                        heap.Delete(h);
                }

            updateIndexes(tlay, key, true, false, rec, origProps, null, null);

            // The record is deleted last, after its heap items and index entries are gone.
            tlay.Mainlist.Delete(recno, true);
        }

        // ----------------------------------------------------------------

        /// <summary>
        /// Call this to help optimize bulk-save tasks. The most important optimization is
        /// is to delete indexes.
        /// </summary>
        public void WarnBulkSave(AxCompoundType t, int count)
        {
            // Returns without action when the type has no vector yet.
            AxTypeLayout tlay = getTypeLayout(t, "WarnBulkSave");
            if (tlay == null)
                return;
            initializeLists(tlay, false, false);
            if (tlay.Mainlist == null)
                return;
            // Indexes are dropped when the batch exceeds 1% of existing records. With 10,000
            // records, 101 saves drop them and 100 do not. With fewer than 100 records the limit
            // is 0, so any positive count drops them.
            if (count > tlay.Mainlist.RecordCount() / 100)
                dropAllIndexes(tlay);
        }

        // -------------------------------------------------------------

        /// <summary>
        /// Return a Hashtable of boxed values, given a typelay and flat array of boxed values.
        /// This includes blobs and strings.
        /// </summary>
        private Hashtable recordToHash(AxTypeLayout tlay, object[] rec)
        {
            // Keys are field names, dotted paths included. A null value in the record is treated
            // as an internal error.
            Hashtable arg = new Hashtable();
            for (int i = 0; i < tlay.FieldLayouts.Count; i++)
            {
                AxFieldLayout flay = tlay.FieldLayouts[i];
                object val = rec[i];
                if (val == null)
                    throw new Exception("internal TY^6");
                // A string handle of 0 reads as "" and a blob handle of 0 as null. Other values
                // pass through as stored.
                if (flay.Field.FixedPrimitive == AxPrimitive.HANDLE)
                {
                    int x = (int)val;
                    if (flay.ExtPrimitive == AxPrimitive.STRING)
                    {
                        if (x == 0)
                            val = "";
                        else
                        {
                            if (heap == null)
                                throw new Exception("internal TY441");
                            val = heap.GetString(x);
                        }
                    }
                    if (flay.ExtPrimitive == AxPrimitive.BLOB)
                    {
                        if (x == 0)
                            val = null;
                        else
                            val = heap.GetBlob(x);
                    }
                }
                arg[flay.Name] = val;
            }
            return arg;
        }

        /// <summary>
        /// Return record ready for save, given properties and typelay.
        /// </summary>
        private void hashToRecord2(AxTypeLayout tlay, Hashtable finalProps, object[] origRec,
            out object[] finalRec, out Hashtable origProps)
        {
            // (1) verify length and type if specified
            for (int i = 0; i < tlay.FieldLayouts.Count; i++)
            {
                // Every supplied value is checked first, so invalid input throws before any heap
                // item is freed or written.
                AxFieldLayout flay = tlay.FieldLayouts[i];
                object finalValue = finalProps[flay.Name];
                if (finalValue is DBNull || finalValue == null)
                    continue; // strings or blobs may be null
                if (!AxUtil.IsValidValue(flay.ExtPrimitive, flay.Property, finalValue))
                    throw new Exception("Invalid length, type, or range in " + flay.Property.Name + ": '"
                         + finalValue + "'");
            }

            // (2) demarshall to record
            finalRec = new object[tlay.FieldLayouts.Count];
            origProps = new Hashtable();
            for (int irec = 0; irec < tlay.FieldLayouts.Count; irec++)
            {
                AxFieldLayout flay = tlay.FieldLayouts[irec];
                object origValue = origRec[irec];
                object finalValue = finalProps[flay.Name];
                object finalFlatValue = null;
                // A field missing from the table (null) keeps the original value or handle, with
                // no heap write. DBNull, or null with no original as in CreateFish, brings in the
                // default.
                if (flay.ExtPrimitive == AxPrimitive.STRING)
                {
                    // if final is null, use original pointer:
                    if (finalValue == null && origValue != null)
                        finalFlatValue = origValue;
                    else
                    {
                        // if original is null, substitute in new default
                        if (finalValue == null || finalValue is DBNull)
                        {
                            finalValue = AxUtil.CreateDefaultValue(flay.ExtPrimitive, flay.Property);
                            finalProps[flay.Name] = finalValue; // not necessary but keeps tables and record consistent
                        }
                        AxUtil.CheckType(typeof(string), finalValue);
                        // if original pointer exists, delete it
                        if (flay.Field.FixedPrimitive == AxPrimitive.HANDLE
                         && origValue != null && (int)origValue != 0)
                        {
                            // The old text is kept in origProps for index removal, then its handle
                            // is freed. A new handle is stored even if the text is unchanged.
                            origProps[flay.Name] = heap.GetString((int)origValue);
                            heap.Delete((int)origValue);
                        }
                        // write new string and set finalFlatValue
                        if (flay.Field.FixedPrimitive == AxPrimitive.HANDLE)
                        {
                            // An empty string is stored as handle 0 rather than as a heap item.
                            if (((string)finalValue).Length == 0)
                                finalFlatValue = 0; // use 0 for length 0, not an address
                            else
                                finalFlatValue = heap.Store((string)finalValue);
                        }
                        else
                            finalFlatValue = finalValue;
                    }
                }
                else if (flay.ExtPrimitive == AxPrimitive.BLOB)
                {
                    // if final is null, use original pointer:
                    if (finalValue == null && origValue != null)
                        finalFlatValue = origValue;
                    else
                    {
                        // if original is null, substitute in new default
                        if (finalValue == null || finalValue is DBNull)
                        {
                            // Blobs follow the same rules as strings: a missing value keeps the
                            // old handle, and DBNull or nothing at all gets the default.
                            finalValue = AxUtil.CreateDefaultValue(flay.ExtPrimitive, flay.Property);
                            finalProps[flay.Name] = finalValue; // not necessary but keeps tables and record consistent
                        }
                        AxUtil.CheckType(typeof(byte[]), finalValue);
                        // if original pointer exists, delete it
                        if (flay.Field.FixedPrimitive == AxPrimitive.HANDLE
                         && origValue != null && (int)origValue != 0)
                        {
                            // The old bytes are kept for index removal, then freed before the new
                            // blob is stored.
                            origProps[flay.Name] = heap.GetBlob((int)origValue);
                            heap.Delete((int)origValue);
                        }
                        // write new blob and set finalFlatValue
                        if (flay.Field.FixedPrimitive == AxPrimitive.HANDLE)
                        {
                            if (((byte[])finalValue).Length == 0)
                                finalFlatValue = 0; // use 0 for length 0, not an address
                            else
                                finalFlatValue = heap.Store((byte[])finalValue);
                        }
                        else
                            finalFlatValue = finalValue;
                    }
                }
                else // not heap value
                {
                    // For fixed fields the new value is used, else the original, else the default.
                    // The default is written back into the table, so CreateFish without an "age"
                    // entry returns one.
                    object defaultValue = AxUtil.CreateDefaultValue(flay.ExtPrimitive, flay.Property);
                    if (finalValue != null)
                        finalFlatValue = finalValue;
                    if (finalFlatValue == null)
                        finalFlatValue = origValue; // use original value if create or save doesn't fill this one
                    if (finalFlatValue is DBNull || finalFlatValue == null)
                    { // provide a default in final
                        finalFlatValue = defaultValue;
                        finalProps[flay.Name] = finalFlatValue;
                    }
                    else // validate types - allowing for integer vs short vs byte.
                        AxUtil.CheckType(defaultValue.GetType(), finalFlatValue);
                }
                // Every slot must be filled by now.
                if (finalFlatValue == null)
                    throw new Exception("internal 7v@KK");
                finalRec[irec] = finalFlatValue;
            } // for each field
        }

        // -------------------------------------------------------------

        /// <summary>
        /// This is called whenever the types change.
        /// </summary>
        private void incrementTypesVersion()
        {
            // Wraps instead of overflowing: 32767 is followed by -32768.
            if (typesVersion == short.MaxValue)
                typesVersion = short.MinValue;
            else
                typesVersion++;
        }

        /// <summary>
        /// Matches by reference, so only the current AxCompoundType instance of a type is found; an
        /// instance replaced by a rename raises this error.
        /// </summary>
        private AxTypeLayout getTypeLayout(AxCompoundType t, string callingMethod)
        {
            foreach (AxTypeLayout tlay in alltypes)
                if (tlay.UserType == t)
                    return tlay;
            throw new Exception("Internal error 1854: type not found by " + callingMethod);
        }

        /// <summary>
        /// Exact, case-sensitive name lookup that returns null instead of throwing.
        /// </summary>
        private AxTypeLayout getTypeLayout(string name)
        {
            foreach (AxTypeLayout tlay in alltypes)
                if (tlay.UserType.Name.Equals(name))
                    return tlay;
            return null;
        }

        private AxCompoundType proposedTypeToUserType(AxProposedCompoundType proposed)
        {
            // Every type starts with key (full int range) and ^ver (full short range). Proposed
            // properties may not reuse those names, since the duplicate check also runs against
            // them.
            List<AxProperty> combinedProps = new List<AxProperty>();
            // add predefined properties
            AxProperty pidkey = new AxProperty("key", "key",
                null, "key", "key",
                 false, true, (long)int.MinValue, (long)int.MaxValue, false, 0, 0, false);
            combinedProps.Add(pidkey);
            AxProperty pidver = new AxProperty("^ver", "int16",
                null, "Version", "",
                false, false, (long)short.MinValue, (long)short.MaxValue, false, 0, 0, false);
            combinedProps.Add(pidver);
            // add proposed properties
            foreach (AxProperty ap in proposed.Properties)
            {
                validateProposedProperty(ap);
                foreach (AxProperty bp in combinedProps)
                    if (bp.Name.Equals(ap.Name))
                        throw new Exception("Duplicate property names: " + ap.Name);
                combinedProps.Add(ap);
            }
            AxCompoundType usertype = new AxCompoundType(proposed, combinedProps);
            return usertype;
        }

        private AxTypeLayout userTypeToLayout(AxCompoundType usertype, AxTypeLayout[] changedTlays)
        {
            // Primitive properties become fields directly, and reference properties are rejected
            // for them. A compound property is either a reference, stored as a KEY field, or
            // embedded.
            LayoutFactory factory = new LayoutFactory(usertype);
            foreach (AxProperty axprop in usertype.Properties)
            {
                AxPrimitive ap = AxUtil.PrimitiveByName(axprop.TypeName);
                if (ap != AxPrimitive.NULL)
                {
                    if (axprop.IsReference)
                        throw new Exception("Internal 4HCLP");
                    factory.Add(axprop.Name, ap, axprop);
                }
                else // must exist as compound type
                {
                    AxTypeLayout tlay = getTypeLayout(axprop.TypeName);
                    if (tlay == null)
                        throw new Exception("Can't find type " + axprop.TypeName);
                    // use the changed layout if caller proposing to change type.
                    if (changedTlays != null)
                        foreach (AxTypeLayout changedTlay in changedTlays)
                            if (axprop.TypeName == changedTlay.UserType.Name)
                            {
                                tlay = changedTlay;
                                break;
                            }
                    // A reference stores only the referenced key. An embedded type is flattened
                    // into dotted fields without its own key and ^ver, so property "addr" with
                    // field "city" gives "addr.city".
                    if (axprop.IsReference)
                        factory.Add(axprop.Name, AxPrimitive.KEY, axprop);
                    else
                        foreach (AxFieldLayout afld in tlay.FieldLayouts)
                            if (afld.Name != "key"
                             && afld.Name != "^ver")
                                factory.Add(axprop.Name + '.' + afld.Name, afld);
                }
            }
            return factory.Results;
        }

        /// <summary>
        /// Load the in-memory version of the root vector.
        /// If alwaysLoad is FALSE, load the root vector only if not already loaded.
        /// </summary>
        protected void loadTypes(bool alwaysLoad)
        {
            // With alwaysLoad true, every layout is read from the file again.
            if (!alwaysLoad && alltypes != null)
                return; // already loaded
            alltypes = new List<AxTypeLayout>();
            // The root layout is built in code with key, ^ver and serial, because the layouts
            // stored in the file cannot be read without it.
            LayoutFactory factory = new LayoutFactory(null);
            factory.Add("key", AxPrimitive.KEY, new AxProperty("key",
                "key", null, null));
            factory.Add("^ver", AxPrimitive.INT16, new AxProperty("^ver",
                "int16", null, null));
            factory.Add("serial", AxPrimitive.BLOB, new AxProperty("serial",
                "blob", null, null, 0, int.MaxValue, false));
            AxTypeLayout tlay0 = factory.Results;
            // Init all types with hard-coded factory/typelayout to get vector 1:
            tlay0.Vno = 1;
            alltypes.Add(tlay0);
            AxProposedCompoundType proposed = new AxProposedCompoundType();
            proposed.Name = "^^root";
            tlay0.UserType = new AxCompoundType(proposed, new List<AxProperty>());
            // Assume types v1 exists:
            initializeLists(tlay0, true, !vectorExists(tlay0.Vno));
            int recno2 = tlay0.Mainlist.RecordCount();
            bool crashed = false;
            for (int index = 0; index < recno2; index++)
            {
                object[] rec = tlay0.Mainlist.LoadRecord(index);
                if (rec != null)
                {
                    // Field 2 is the serial blob handle. Each non-blank root record deserializes
                    // into one layout, and its record key becomes the layout's Key.
                    byte[] serial = heap.GetBlob((int)rec[2]);
                    AxTypeLayout newTlay = (AxTypeLayout)AxUtil.BlobToObject(serial);
                    if (newTlay == null)
                    { diagnosticMessages.Add("Catastrohic corruption: all records of a type were lost"); crashed = true; }
                    else
                    {
                        newTlay.Key = (int)rec[0];
                        alltypes.Add(newTlay);
                    }
                }
            }
            // After a lost layout, all root records are removed, walking backward and ignoring
            // per-record failures. Each loaded layout with a nonzero key is then written again
            // with create true, which gives it a new key.
            if (crashed)
                try
                {
                    int reccount = tlay0.Mainlist.RecordCount();
                    for (int irec = reccount; irec >= 0; irec--)
                        try { tlay0.Mainlist.Delete(irec, false); }
                        catch { }
                    foreach (AxTypeLayout tlay in alltypes)
                        if (tlay.Key != 0)
                            saveType(tlay, true);
                }
                catch (Exception ex)
                { diagnosticMessages.Add("Could not re-write types: " + ex.Message); }
        }

        /// <summary>
        /// Names must pass AxUtil.IsValidIdentifier; the duplicate check is optional so that a
        /// change can keep its own name.
        /// </summary>
        protected void validateProposedType(AxProposedCompoundType proposed, bool checkDupName)
        {
            if (proposed.Properties == null || proposed.Properties.Count == 0)
                throw new Exception("New type has no properties.");
            if (proposed.Name == null || proposed.Name.Length == 0)
                throw new Exception("New type has no name.");
            if (!AxUtil.IsValidIdentifier(proposed.Name, false, false, true))
                throw new Exception("Invalid type name - remove uppercase, spaces and punctuation");
            if (checkDupName && GetAxisType(proposed.Name) != null)
                throw new Exception("Type name already exists");
        }

        protected void validateProposedProperty(AxProperty prop)
        {
            if (prop.Name == null || prop.Name.Length == 0)
                throw new Exception("Property has no name.");
            if (!AxUtil.IsValidIdentifier(prop.Name, false, false, true))
                throw new Exception("Invalid property name - remove uppercase, spaces and punctuation");
            if (prop.TypeName == null || prop.TypeName.Length == 0)
                throw new Exception("Property has no type.");
            // Lengths must satisfy 0 <= MinLength <= MaxLength, so MinLength 5 with MaxLength 3 is
            // rejected. A restricted range needs MinValue strictly below MaxValue.
            if (prop.MinLength < 0 || prop.MinLength > prop.MaxLength || prop.MaxLength < 0)
                throw new Exception("Property length is irrational. Minimum must be less/equal maximum, and cannot be less than zero");
            if (prop.RestrictRange && prop.MinValue >= prop.MaxValue)
                throw new Exception("Property numeric range is irrational. Maximum must be more than minimum");
        }

        /// <summary>
        /// Perform various tasks on the tlay:
        /// (1) Open, IF it exists and FALSE is passed in for force_create, else create a new vector.
        /// (2) Write the tlay, saving the generated vector number.
        /// </summary>
        private void initializeLists(AxTypeLayout tlay, bool forWriting, bool forceCreate)
        {
            // A vector is created when none exists and a write is intended, or when forceCreate is
            // set. An existing vector is opened once. With Vno 0 and forWriting false nothing
            // happens, and Mainlist stays null for callers to test.
            bool create = tlay.Vno == 0 && forWriting != false ? true : forceCreate;
            bool open = !create && tlay.Vno != 0 && tlay.Mainlist == null;
            if (open)
            {
                tlay.Mainlist = new AxRecList(vFile, tlay.Vno, (int)tlay.Size, tlay.FieldArray);
            }
            else if (create)
            {
                // We cannot depend on the counter to have value FILE_HEADER_LEN after we have created a previous vector.
                tlay.Vno = vFile.NewVector(tlay.Size, tlay.Vno == 0 ? (short)-1 : tlay.Vno, 1, true, false);
                tlay.Mainlist = new AxRecList(vFile, tlay.Vno, (int)tlay.Size, tlay.FieldArray);
                // The new vector number is saved into the type's root record, so reopening the
                // file finds it.
                if (tlay.Vno != 1) // record for v1 is created in loadTypes().
                    saveType(tlay, false);
            }
        }

        private void saveType(AxTypeLayout tlay, bool create)
        {
            // Creating adds a root record through CreateFish and stores its key on the layout
            // before serializing, so the saved blob carries its own key.
            AxTypeLayout types0 = alltypes[0]; // ^^root
            Hashtable origProps;
            if (create)
            {
                origProps = CreateFish(types0.UserType, null);
                tlay.Key = (int)origProps["key"];
            }
            else
            {
                origProps = new Hashtable();
                origProps.Add("key", tlay.Key);
            }
            byte[] newBlob = AxUtil.ObjectToBlob(tlay);
            origProps["serial"] = newBlob;
            // No ^ver is passed, so SaveFish skips its version check. hashToRecord2 frees the
            // previous serial blob when the new one is stored.
            SaveFish(types0.UserType, origProps);
        }

        /// <summary>
        /// Return a list of all types that reference (depend on) the passed-in type.
        /// This method is used on dev tasks: delete type, save type.
        /// </summary>
        private List<AxTypeLayout> findTypesDirectlyReferencing(AxTypeLayout t0)
        {
            // Uses DependsOnType with the flags (false, true); the next method uses (true, false).
            List<AxTypeLayout> results = new List<AxTypeLayout>();
            foreach (AxTypeLayout tlay in alltypes)
                if (tlay.DependsOnType(t0.UserType.Name, false, true))
                    results.Add(tlay);
            return results;
        }

        /// <summary>
        /// Return a list of all types that contain (depend on) the passed-in type.
        /// This method is used on dev tasks: delete type, save type.
        /// </summary>
        private List<AxTypeLayout> findTypesDirectlyContaining(AxTypeLayout t0)
        {
            List<AxTypeLayout> results = new List<AxTypeLayout>();
            foreach (AxTypeLayout tlay in alltypes)
                if (tlay.DependsOnType(t0.UserType.Name, true, false))
                    results.Add(tlay);
            return results;
        }

        /// <summary>
        /// Return a list of all types that are EFFECTED by the passed in type.
        /// That includes the one before it, if it were defined in a struct or based on
        /// a struct.
        /// </summary>
        private List<AxTypeLayout> findAllAffectedTypes(AxTypeLayout t0)
        {
            // Recursion puts outer containers first: if A is in B and B is in C, the result for A
            // is [C, B, A]. Duplicates are skipped, and t0 turning up among its own containers
            // throws.
            List<AxTypeLayout> directs = findTypesDirectlyContaining(t0);
            List<AxTypeLayout> results = new List<AxTypeLayout>();
            foreach (AxTypeLayout tlay in directs)
            {
                List<AxTypeLayout> recursions = findAllAffectedTypes(tlay);
                foreach (AxTypeLayout rlay in recursions)
                    if (!results.Contains(rlay))
                        results.Add(rlay);
            }
            if (results.Contains(t0))
                throw new Exception("internal 5%FVL");
            results.Add(t0);
            return results;
        }

        /// <summary>
        /// This is called after each update of a type or fish; it ages the indexes at most once a day.
        /// </summary>
        private void tasksOnWrite()
        {
            // Runs at most once per UTC day for this instance.
            DateTime now = DateTime.UtcNow;
            if (now.Date > lastWriteDate)
            {
                lastWriteDate = DateTime.UtcNow.Date;
                ageAllIndexes();
            }
        }

        /// <summary>
        /// Equal only with the same count and pairwise Equals in the same order.
        /// </summary>
        private bool propertyListsEqual(List<AxProperty> lista, List<AxProperty> listb)
        {
            if (lista.Count != listb.Count)
                return false;
            for (int i = 0; i < lista.Count; i++)
                if (!lista[i].Equals(listb[i]))
                    return false;
            return true;
        }

        private bool vectorExists(short vno)
        {
            short slots = 0;
            bool isText = false;
            int size = 0;
            // Only the bool result is used; the slot, text and size outputs are discarded.
            return vFile.GetInfo(vno, ref slots, ref isText, ref size);
        }

        // ---------------------------------------------------------------------

        /// <summary>
        /// Return a cursor that reads all the records in the vector associated with the
        /// given user type.
        /// </summary>
        public RecListReader GetReader(AxCompoundType t)
        {
            // Opens the type's list if it exists; a type without records leaves Mainlist null.
            AxTypeLayout tlay = getTypeLayout(t, "Loader");
            initializeLists(tlay, false, false);
            RecListReader ld = new RecListReader(heap, tlay);
            return ld;
        }

        /// <summary>
        /// Drop any indexes ready to be dropped (only do this once a day)
        /// </summary>
        private void ageAllIndexes()
        {
            // Each call adds one to the age of every index. An index that reaches 15 is dropped,
            // unless GetIndex reset its age to 0 in between. Each type with a dropped index is
            // saved once.
            foreach (AxTypeLayout tlay in alltypes)
            {
                bool dirty = false;
                foreach (AxFieldLayout flay in tlay.FieldLayouts)
                    if (flay.IndexVno != 0)
                        if (++flay.IndexAge > 14) // 14 days
                        {
                            dropIndex(tlay, flay);
                            dirty = true;
                        }
                if (dirty)
                    saveType(tlay, false);
            }
        }

        /// <summary>
        /// Return a list reader over a sorted index, or null if an index is not an
        /// option. If 0 is passed for field index, the caller doesn't want the index,
        /// it wants a list reader instead.
        /// The field index must one that can appear in a LIKE expression, i.e. int64, double, string.
        /// </summary>
        public IndexReader GetIndex(AxCompoundType t, int fldidx)
        {
            // Returns null when the type has no records, or has fewer than VECTORSIZE_REMOVEINDEX.
            // An existing index stays in use from 700 records on, but a new one is built only from
            // 1000, so at 800 records only an existing index is returned.
            AxTypeLayout tlay = getTypeLayout(t, "GetIndex");
            AxFieldLayout flay = tlay.FieldLayouts[fldidx];
            initializeLists(tlay, false, false); // if it exists
            if (tlay.Mainlist == null)
                return null; // no data records, so no index

            if (tlay.Mainlist.RecordCount() < VECTORSIZE_REMOVEINDEX)
                return null;

            // Field 0 needs no index, because the main list is already in key order.
            if (fldidx <= 0)
                return new IndexReader(tlay.Mainlist, 0); // sort by keyfield = natural order for this vector.

            if (flay.ExtPrimitive == AxPrimitive.NULL || flay.ExtPrimitive == AxPrimitive.BLOB)
                return null;

            // Get rid of index if corrupted
            if (flay.IndexVno > 0 && !vectorExists(flay.IndexVno))
                flay.IndexVno = 0;

            if (flay.IndexVno == 0)
            {
                if (tlay.Mainlist.RecordCount() < VECTORSIZE_BUILDINDEX)
                    return null;
                // First create the vector as empty (-1=auto slots, not indexed).
                FieldFactory factory = indexFieldFactory(flay);
                flay.IndexVno = vFile.NewVector(factory.Size, -1, VECTORSIZE_BUILDINDEX, true, true);
                flay.IndexList = new AxRecList(vFile, flay.IndexVno, (int)factory.Size, factory.GetList());
                flay.IndexAge = 0;
                // The empty index vector is saved into the layout before it is filled, so the root
                // record already names it.
                saveType(tlay, false);
                // Use sort and append into the new index.
                int count = tlay.Mainlist.RecordCount();
                SortByValueList sorter = new SortByValueList(count);
                for (int jrec = 0; jrec < count; jrec++)
                {
                    object[] src = tlay.Mainlist.LoadRecord(jrec);
                    if (src != null)
                    {
                        int recKey = (int)src[0];
                        // Records with key 0 are skipped. Handle values are resolved to text
                        // first, with 0 read as "".
                        if (recKey != 0) // if null, skip it!
                        {
                            object fieldVal = src[fldidx];
                            if (flay.Field.FixedPrimitive == AxPrimitive.HANDLE)
                                fieldVal = ((int)fieldVal == 0) ? "" : heap.GetString((int)fieldVal);
                            sorter.Add(recKey, (IComparable)fieldVal);
                        }
                    }
                }
                sorter.SortByValue();
                // Sorting uses the full values. String values are only then cut to 8 characters
                // and uppercased, matching what updateIndexes looks up.
                bool makeIndexable = flay.ExtPrimitive == AxPrimitive.STRING;
                int leng = sorter.Count;
                for (int isort = 0; isort < leng; isort++)
                {
                    SortByValueListItem item = sorter[isort];
                    object[] dest = new object[2];
                    dest[0] = item.Key;
                    object value = item.Value;
                    if (value == null)
                        throw new Exception("internal 1$1");
                    // sorter only takes comparables, so null values become ""
                    if (makeIndexable)
                        value = MakeStringIndexable(value);
                    dest[1] = value;
                    flay.IndexList.AppendRecord(dest);
                }
            }
            else
            {
                if (flay.IndexList == null)
                {
                    FieldFactory factory = indexFieldFactory(flay);
                    flay.IndexList = new AxRecList(vFile, flay.IndexVno, (int)factory.Size, factory.GetList());
                }
                // Use resets the age, so an index used at least once in every 15 aging passes is
                // never dropped.
                if (flay.IndexAge != 0)
                {
                    flay.IndexAge = 0;
                    saveType(tlay, false);
                }
            }
            // The reader reads column 1, the value column, of the index list.
            return new IndexReader(flay.IndexList, 1); // read (pre-sorted) field idx through index that exists
        }

        private FieldFactory indexFieldFactory(AxFieldLayout flay)
        {
            // Each index record has two columns, the record key and the field value. String values
            // use a fixed STRINGINDEXBYTES-wide column.
            FieldFactory factory = new FieldFactory();
            factory.Add(AxPrimitive.KEY);
            if (flay.ExtPrimitive == AxPrimitive.STRING)
                factory.Add(AxPrimitive.STRING, STRINGINDEXBYTES, true); // special field
            else
                factory.Add(flay.ExtPrimitive);
            return factory;
        }

        /// <summary>
        /// Call this method whenever a fish is modified - any key properties changed, or if an
        /// insert or delete is to occur.
        ///
        /// The caller passes a list of all blob and string values that will
        /// be stored in strings and blobs, as byte arrays, in a separate hashtable,
        /// keyed by property name. If a field is left out of the hashtable, the old native value
        /// is used along with the old myHash value.
        ///
        /// If doDelete is TRUE, the oldRec and oldHeapProps parameters are required.
        /// If doDelete is FALSE, those parameters MUST be null.
        /// If doInsert is TRUE, the newRec and newHeapProps parameters are required.
        /// If doInsert is FALSE, those parameters MUST be null.
        /// </summary>
        private void updateIndexes(AxTypeLayout tlay, int key, bool doDelete, bool doInsert,
               object[] oldRec, Hashtable oldHeapProps, object[] newRec, Hashtable newHeapProps)
        {
            // Enforces the contract: doDelete exactly when oldRec and oldHeapProps are both given,
            // and doInsert exactly when newRec and newHeapProps are.
            if (doDelete == (oldRec == null || oldHeapProps == null))
                throw new Exception("JJ7");
            if (doInsert == (newRec == null || newHeapProps == null))
                throw new Exception("JJ8");
            try
            {
                for (int i = 1; i < tlay.FieldLayouts.Count; i++) // don't index key, which is Field 0
                {
                    AxFieldLayout flay = tlay.FieldLayouts[i];
                    if (flay.IndexVno != 0)
                    {
                        // small optimization: if both, no change, skip it.
                        if (doInsert && doDelete && oldRec[i].Equals(newRec[i]))
                            continue;
                        if (flay.IndexList == null)
                        {
                            FieldFactory factory = indexFieldFactory(flay);
                            flay.IndexList = new AxRecList(vFile, flay.IndexVno, (int)factory.Size, factory.GetList());
                        }
                        if (doDelete)
                        {
                            object fldval;
                            if (flay.ExtPrimitive == AxPrimitive.STRING)
                                fldval = MakeStringIndexable(oldHeapProps[flay.Name]);
                            else if (flay.ExtPrimitive == AxPrimitive.BLOB)
                                fldval = oldHeapProps[flay.Name];
                            else
                                fldval = oldRec[i];
                            if (fldval == null) throw new Exception("JJN2");
                            int recno;
                            // Several records may share a value. FindFirst finds the first entry
                            // with it, and FindRecNoOfKey then searches from there for this
                            // record's key.
                            if (!flay.IndexList.FindFirst(1, fldval, out recno, false))
                                throw new Exception("BWS39: should have found exact value in index");
                            recno = flay.IndexList.FindRecNoOfKey(key, recno);
                            if (recno < 0)
                                throw new Exception("BWS40: index didn't contain old value");
                            flay.IndexList.Delete(recno, true);
                        }
                        if (doInsert)
                        {
                            object fldval;
                            if (flay.ExtPrimitive == AxPrimitive.STRING)
                                fldval = MakeStringIndexable(newHeapProps[flay.Name]);
                            else if (flay.ExtPrimitive == AxPrimitive.BLOB)
                                fldval = newHeapProps[flay.Name];
                            else
                                fldval = newRec[i];
                            if (fldval == null) throw new Exception("JJN1");
                            object[] args = new object[2];
                            args[0] = key;
                            args[1] = fldval;
                            int recno;
                            // The position FindFirst gives keeps the index sorted; it is used
                            // whether or not the value was found.
                            flay.IndexList.FindFirst(1, fldval, out recno, false);
                            flay.IndexList.InsertRecord(recno, args);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure logs its message and drops every index of the type; GetIndex can
                // rebuild them later.
                diagnosticMessages.Add(ex.Message);
                dropAllIndexes(tlay);
            }
        }

        public static string MakeStringIndexable(object val)
        {
            // Null becomes "". Otherwise the value is cut to STRINGINDEXCHARS and uppercased, so
            // "Hello World" becomes "HELLO WO".
            if (val == null)
                return "";
            AxUtil.CheckType(typeof(string), val);
            string s = (string)val;
            if (s.Length > STRINGINDEXCHARS)
                return s.Substring(0, STRINGINDEXCHARS).ToUpper();
            else
                return s.ToUpper();
        }

        /// <summary>
        /// Returns whether an index was dropped and does not save the layout; callers save it.
        /// </summary>
        private bool dropIndex(AxTypeLayout tlay, AxFieldLayout flay)
        {
            if (flay.IndexVno == 0)
                return false;
            vFile.DeleteVector(flay.IndexVno);
            flay.IndexList = null;
            flay.IndexVno = 0;
            flay.IndexAge = 0;
            return true;
        }

        private void dropAllIndexes(AxTypeLayout tlay)
        {
            bool dirty = false;
            // Every index of the type is dropped, and the layout is saved once if any was.
            foreach (AxFieldLayout flay in tlay.FieldLayouts)
                dirty |= dropIndex(tlay, flay);
            if (dirty)
                saveType(tlay, false);
        }
    }
}
