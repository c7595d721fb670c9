/*
 * xUnit tests that drive AxFishFile against a fresh database file in the temp folder and check
 * what survives saving, reloading and reopening. xUnit builds a new instance for each test, so
 * each test gets its own file name, and Dispose deletes that file along with any copy. The tests
 * cover record lifecycle across a reopen, refusal of a save that carries an old version, index
 * range and prefix scans, conversion of stored records when a type changes, and SaveCopyAs. Each
 * AxFishFile is closed in a finally block so that Dispose can delete the file afterwards.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Alrivio.Local3;
using Alrivio.Util;
using Xunit;

namespace Alrivio.Tests
{
	// The storage layer (003) as the pond uses it: one AxFishFile on a temporary database file.
	public class StorageTests : IDisposable
	{
		/// <summary>
		/// A random GUID in the name keeps tests from sharing a file, even when they run in
		/// parallel.
		/// </summary>
		string path = Path.Combine(Path.GetTempPath(), "storage_" + Guid.NewGuid().ToString("N") + ".alrivio");
		string copyPath;

		public void Dispose()
		{
			File.Delete(path);
			// Only the copy test sets copyPath, so the other tests have no second file to delete.
			if (copyPath != null)
				File.Delete(copyPath);
		}

		static AxProperty Prop(string name, string type, int minLength = 0, int maxLength = 0)
		{
			// Only the name, type and length bounds vary; every other argument is fixed for all
			// test properties.
			return new AxProperty(name, type, name, "", minLength, maxLength, false);
		}

		// A type with a property of each primitive kind; "name" and "tiny" fit in the record,
		// "note" and "pic" are long enough to go to the heap.
		static AxCompoundType AddThing(AxFishFile ff)
		{
			AxProposedCompoundType p = new AxProposedCompoundType();
			p.Name = "thing";
			p.Properties.Add(Prop("name", "string", 0, 20));
			p.Properties.Add(Prop("note", "string", 0, 5000));
			p.Properties.Add(Prop("n8", "uint8"));
			p.Properties.Add(Prop("n16", "int16"));
			p.Properties.Add(Prop("n32", "int32"));
			p.Properties.Add(Prop("n64", "int64"));
			p.Properties.Add(Prop("dbl", "double"));
			p.Properties.Add(Prop("dec", "decimal"));
			p.Properties.Add(Prop("day", "date"));
			p.Properties.Add(Prop("stamp", "datetime"));
			p.Properties.Add(Prop("flag", "bool"));
			p.Properties.Add(Prop("tiny", "blob", 0, 10));
			p.Properties.Add(Prop("pic", "blob", 0, 5000));
			return ff.AddType(p);
		}

		static Hashtable Values(int i)
		{
			Hashtable h = new Hashtable();
			h["name"] = "name" + i;
			// The string is 3000 copies of 'x' followed by the number, so Values(1) gives 3001
			// characters.
			h["note"] = new string('x', 3000) + i;
			h["n8"] = (byte)7;
			h["n16"] = (short)-16;
			h["n32"] = i;
			// 1L << 40 is 1099511627776, which is beyond the int32 range; a later type change
			// relies on this value failing to convert.
			h["n64"] = 1L << 40;
			h["dbl"] = 2.5;
			h["dec"] = 12.34m;
			h["day"] = new AxDate(new DateTime(2020, 2, 29));
			h["stamp"] = new DateTime(2021, 3, 4, 5, 6, 7);
			h["flag"] = true;
			h["tiny"] = new byte[] { 1, 2, 3 };
			// The cast wraps, so the 2000 bytes run 0..255 and then start again at 0.
			h["pic"] = Enumerable.Range(0, 2000).Select(b => (byte)b).ToArray();
			return h;
		}

		static void AssertSame(Hashtable expected, Hashtable actual)
		{
			// Only keys of the expected table are checked, so extra entries in the actual table
			// are ignored. Values are compared through ToString, so a boxed int and a boxed short
			// with the same digits count as equal; blobs are compared byte by byte.
			foreach (string name in expected.Keys)
				if (expected[name] is byte[])
					Assert.Equal((byte[])expected[name], (byte[])actual[name]);
				else
					Assert.Equal(expected[name].ToString(), actual[name].ToString());
		}

		[Fact]
		public void RecordsAreSavedLoadedDeletedAndSurviveReopen()
		{
			AxFishFile ff = new AxFishFile(path);
			AxCompoundType t = AddThing(ff);
			// With null values, the returned table still carries the new key and a "^ver" of 1.
			Hashtable a = ff.CreateFish(t, null);
			Assert.Equal((short)1, a["^ver"]);
			// A string that has never been set loads as "", not null.
			Assert.Equal("", ff.LoadFish(t, (int)a["key"])["note"]);

			Hashtable values = Values(1);
			values["key"] = a["key"];
			// SaveFish writes the new version into the table it was given (1 becomes 2).
			// AssertSame after the reopen therefore also checks "^ver" == 2 and the key.
			ff.SaveFish(t, values);
			Assert.Equal((short)2, values["^ver"]);
			int doomed = (int)ff.CreateFish(t, Values(2))["key"];
			ff.DeleteFish(t, doomed);
			Assert.False(ff.KeyExists(t, doomed));
			// Closing before reopening means the second AxFishFile sees only what reached the
			// file.
			ff.Close();

			ff = new AxFishFile(path);
			try
			{
				Assert.Equal(new[] { "thing" }, ff.GetTypeNames(false));
				// The type must be looked up again from the reopened file; the earlier object
				// belongs to the closed instance.
				t = ff.GetAxisType("thing");
				Hashtable loaded = ff.LoadFish(t, (int)a["key"]);
				AssertSame(values, loaded);
				Assert.False(ff.KeyExists(t, doomed));
				Assert.Empty(ff.Diagnostic_GetMessages());

				// a shorter heap string replaces the long one; the empty blob frees its heap space
				loaded["note"] = "short";
				// An empty blob loads back as null, not as an empty array.
				loaded["pic"] = new byte[0];
				ff.SaveFish(t, loaded);
				Hashtable again = ff.LoadFish(t, (int)a["key"]);
				Assert.Equal("short", again["note"]);
				Assert.Null(again["pic"]);

				// the block table grows over the first blocks of the file
				for (int i = 0; i < 30; i++)
				{
					AxProposedCompoundType more = new AxProposedCompoundType();
					more.Name = "more" + i;
					more.Properties.Add(Prop("n", "int32"));
					ff.CreateFish(ff.AddType(more), null);
				}
				ff.Close();
				// Reopening checks that the larger table built by the 30 added types reads back
				// and still finds the first record.
				ff = new AxFishFile(path);
				Assert.Equal("short", ff.LoadFish(ff.GetAxisType("thing"), (int)a["key"])["note"]);
			}
			finally
			{
				ff.Close();
			}
		}

		[Fact]
		public void SaveWithStaleVersionIsRefused()
		{
			AxFishFile ff = new AxFishFile(path);
			try
			{
				AxCompoundType t = AddThing(ff);
				int key = (int)ff.CreateFish(t, null)["key"];
				Hashtable mine = ff.LoadFish(t, key);
				// Both tables carry version 1. After "theirs" is saved the stored version is 2, so
				// "mine" is stale.
				Hashtable theirs = ff.LoadFish(t, key);
				theirs["n32"] = 1;
				ff.SaveFish(t, theirs);
				mine["n32"] = 2;
				Exception e = Assert.Throws<Exception>(() => ff.SaveFish(t, mine));
				Assert.Contains("changed by another user", e.Message);
				// The refused save leaves the value written by the first save.
				Assert.Equal(1, ff.LoadFish(t, key)["n32"]);
			}
			finally
			{
				ff.Close();
			}
		}

		[Fact]
		public void IndexFindsKeysByRangeAndPrefix()
		{
			AxFishFile ff = new AxFishFile(path);
			try
			{
				AxProposedCompoundType p = new AxProposedCompoundType();
				p.Name = "person";
				p.Properties.Add(Prop("name", "string", 0, 40));
				p.Properties.Add(Prop("age", "int32"));
				AxCompoundType t = ff.AddType(p);
				int[] keys = new int[1000];
				for (int i = 0; i < 1000; i++)
				{
					Hashtable h = new Hashtable();
					// For example, i = 10 gives "Smith010" and i = 11 gives "Jones011".
					h["name"] = (i % 2 == 0 ? "Smith" : "Jones") + i.ToString("000");
					// Ages fall as i rises, so ages 10..19 belong to i = 989 down to 980, which is
					// the range the first assertion expects.
					h["age"] = 999 - i;
					keys[i] = (int)ff.CreateFish(t, h)["key"];
				}
				int ageIdx = ff.GetFieldInfo(t).FindIndex(f => f.Name == "age");
				int nameIdx = ff.GetFieldInfo(t).FindIndex(f => f.Name == "name");

				// age in [10, 20): LT keeps rows below the bound, LE also the bound itself
				IndexReader ages = ff.GetIndex(t, ageIdx);
				int start, count;
				ages.FindFirst(10, out start);
				// The returned array can be longer than the match count, so only the first count
				// keys are compared.
				int[] found = ages.ScanKeys(20, ScanOp.LT, start, out count);
				Assert.Equal(Enumerable.Range(980, 10).Select(i => keys[i]).OrderBy(k => k),
					found.Take(count).OrderBy(k => k));
				ages.ScanKeys(20, ScanOp.LE, start, out count);
				// LE adds age 20 (i = 979), so the count grows from 10 to 11.
				Assert.Equal(11, count);

				IndexReader names = ff.GetIndex(t, nameIdx);
				// The search value goes through the same normalisation as the index; lowercase
				// "smith01" matches "Smith010".."Smith019", and only the even ones (010 to 018)
				// are Smiths.
				string prefix = AxFishFile.MakeStringIndexable("smith01");
				names.FindFirst(prefix, out start);
				found = names.ScanKeys(prefix, ScanOp.STARTSWITH, start, out count);
				Assert.Equal(new[] { 10, 12, 14, 16, 18 }.Select(i => keys[i]),
					found.Take(count).OrderBy(k => k));

				// the index follows a change of the indexed value
				Hashtable moved = ff.LoadFish(t, keys[1]);
				// keys[1] was "Jones001". The IndexReader fetched earlier is reused here, so the
				// test also checks that an open reader sees the update.
				moved["name"] = "Smithy";
				ff.SaveFish(t, moved);
				prefix = AxFishFile.MakeStringIndexable("smithy");
				names.FindFirst(prefix, out start);
				found = names.ScanKeys(prefix, ScanOp.STARTSWITH, start, out count);
				Assert.Equal(new[] { keys[1] }, found.Take(count));
			}
			finally
			{
				ff.Close();
			}
		}

		[Fact]
		public void TypeChangeConvertsAllowedValuesAndRefusesTheRest()
		{
			AxFishFile ff = new AxFishFile(path);
			try
			{
				AxCompoundType t = AddThing(ff);
				// n32 becomes 70000. With the new string limit of 3 this converts with loss to
				// "700", while -16 widens to int64 unchanged.
				Hashtable h = Values(70000);
				int key = (int)ff.CreateFish(t, h)["key"];

				AxProposedCompoundType p = new AxProposedCompoundType(t);
				p.Properties[p.Properties.FindIndex(x => x.Name == "n16")] = Prop("n16", "int64");
				p.Properties[p.Properties.FindIndex(x => x.Name == "n32")] = Prop("n32", "string", 0, 3);
				p.Properties.Add(Prop("extra", "int32"));
				AxTypeChangeInfo info = ff.AnalyzeChangeType(t, p);
				Assert.True(info.Allowed);
				Func<string, PropertyChangeMode> mode = name =>
					info.AffectedTypes[0].Fields.First(f => f.FieldName == name).ChangeMode;
				Assert.Equal(PropertyChangeMode.SafeConversion, mode("n16"));
				Assert.Equal(PropertyChangeMode.LossConversion, mode("n32"));
				Assert.Equal(PropertyChangeMode.NoChange, mode("note"));

				// ChangeType replaces the type, so it is fetched again by name before loading.
				ff.ChangeType(t, p, info, null);
				t = ff.GetAxisType("thing");
				Hashtable changed = ff.LoadFish(t, key);
				Assert.Equal(-16L, changed["n16"]);
				Assert.Equal("700", changed["n32"]);
				// A property added by the change loads as 0 in existing records.
				Assert.Equal(0, changed["extra"]);
				Assert.Equal(h["note"], changed["note"]);
				Assert.Equal((byte[])h["pic"], (byte[])changed["pic"]);

				// a bool cannot become a number
				p = new AxProposedCompoundType(t);
				p.Properties[p.Properties.FindIndex(x => x.Name == "flag")] = Prop("flag", "int32");
				info = ff.AnalyzeChangeType(t, p);
				Assert.False(info.Allowed);
				Assert.Equal(PropertyChangeMode.Disallowed,
					info.AffectedTypes[0].Fields.First(f => f.FieldName == "flag").ChangeMode);
				Assert.Throws<Exception>(() => ff.ChangeType(t, p, info, null));
				// The refused change leaves the stored bool as it was.
				Assert.Equal(true, ff.LoadFish(ff.GetAxisType("thing"), key)["flag"]);

				// a value that does not convert stops the change; the records stay under the old type
				p = new AxProposedCompoundType(ff.GetAxisType("thing"));
				p.Properties[p.Properties.FindIndex(x => x.Name == "n64")] = Prop("n64", "int32");
				info = ff.AnalyzeChangeType(ff.GetAxisType("thing"), p);
				Assert.ThrowsAny<Exception>(() => ff.ChangeType(ff.GetAxisType("thing"), p, info, null));
				// After the failed conversion the record is read under "_old_thing", still holding
				// the original 64-bit value.
				Assert.Equal(1L << 40, ff.LoadFish(ff.GetAxisType("_old_thing"), key)["n64"]);

				// a change of a type is carried into the type that embeds it
				AxProposedCompoundType addr = new AxProposedCompoundType();
				addr.Name = "addr";
				addr.Properties.Add(Prop("city", "string", 0, 20));
				AxCompoundType at = ff.AddType(addr);
				AxProposedCompoundType person = new AxProposedCompoundType();
				person.Name = "person";
				person.Properties.Add(Prop("name", "string", 0, 20));
				person.Properties.Add(Prop("home", "addr"));
				Hashtable ann = new Hashtable();
				ann["name"] = "Ann";
				// Ann is created with no value for "home".
				key = (int)ff.CreateFish(ff.AddType(person), ann)["key"];
				p = new AxProposedCompoundType(at);
				p.Properties.Add(Prop("zip", "string", 0, 10));
				ff.ChangeType(at, p, ff.AnalyzeChangeType(at, p), null);
				Assert.Equal("Ann", ff.LoadFish(ff.GetAxisType("person"), key)["name"]);
				// Fields of the embedded type appear in person's field list under a dotted path.
				Assert.Contains("home.zip", ff.GetFieldInfo(ff.GetAxisType("person")).Select(f => f.Name));
			}
			finally
			{
				ff.Close();
			}
		}

		[Fact]
		public void SaveCopyAsWritesACopyThatOpensWithTheSameContent()
		{
			copyPath = path + ".copy";
			AxFishFile ff = new AxFishFile(path);
			Hashtable h = Values(5);
			try
			{
				// a file that has issued no counter yet
				ff.SaveCopyAs(copyPath);
				AxCompoundType t = AddThing(ff);
				ff.CreateFish(t, h);
				// The second copy overwrites the first at the same path and now includes the
				// record.
				ff.SaveCopyAs(copyPath);
			}
			finally
			{
				ff.Close();
			}
			// The original is already closed, so the copy is opened on its own.
			AxFishFile copy = new AxFishFile(copyPath);
			try
			{
				// CreateFish wrote the new key into h, which is why h can supply the key here.
				AssertSame(h, copy.LoadFish(copy.GetAxisType("thing"), (int)h["key"]));
			}
			finally
			{
				copy.Close();
			}
		}
	}
}
