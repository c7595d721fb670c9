/*
 * Builds a throwaway database file in a fresh temp folder for each test and fills two types with
 * four customers and three orders. It then checks reads, writes and reopen behaviour against that
 * file. xUnit creates a new instance per test, so the constructor runs before every test and
 * Dispose after it; each test starts from the same seven records and may add types or records
 * freely. AddType and Add write through the pond's own type and save calls. FishnetBuilder
 * assembles query definitions that CatchFish runs, and Catch and Column read the resulting tables
 * back in a fixed row order so list assertions are stable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Alrivio.Data;
using Alrivio.Util;
using Xunit;

namespace Alrivio.Tests
{
	/// <summary>Ponds and fishnets on small database files: SHOP with cust(name, city, amount)
	/// and ord(cust, total).</summary>
	public class DataTests : IDisposable
	{
		/// <summary>
		/// Unique per test instance through a fresh GUID, so runs don't share a file; Dispose
		/// deletes it recursively together with anything the tests wrote there.
		/// </summary>
		string dir;
		/// <summary>
		/// Open for the whole test; tests that close and reopen the file store the new pond here,
		/// so Dispose closes whichever one is current.
		/// </summary>
		AxLocalPond pond;

		public DataTests()
		{
			dir = Path.Combine(Path.GetTempPath(), "alrivio_data_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			pond = new AxLocalPond(Path.Combine(dir, "shop.alrivio"), false);
			AddType(pond, "cust", "name:string", "city:string", "amount:int32");
			AddType(pond, "ord", "cust:int32", "total:int32");
			// Add returns the key the save assigned, and the order rows below store it in their
			// cust field to point at their customer: Ann gets two orders, Cy one, Bob and Dee
			// none.
			int ann = Add(pond, "cust", "name", "Ann", "city", "Oslo", "amount", 10);
			Add(pond, "cust", "name", "Bob", "city", "Rome", "amount", 20);
			int cy = Add(pond, "cust", "name", "Cy", "city", "Oslo", "amount", 30);
			Add(pond, "cust", "name", "Dee", "city", "Rome", "amount", 40);
			Add(pond, "ord", "cust", ann, "total", 5);
			Add(pond, "ord", "cust", ann, "total", 7);
			Add(pond, "ord", "cust", cy, "total", 9);
		}

		public void Dispose()
		{
			// Some tests close the pond themselves, so Close is skipped when it is already closed.
			if (!pond.Closed) pond.Close();
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// Each field spec is "name:type", split on the colon into the property name and its type
		/// name; a spec without a colon makes nt[1] throw IndexOutOfRangeException. The name is
		/// passed again as the third AxProperty argument, and the remaining arguments are the same
		/// for every property.
		/// </summary>
		static void AddType(AxPond p, string name, params string[] fields)
		{
			AxProposedCompoundType pt = new AxProposedCompoundType();
			pt.Name = name;
			foreach (string f in fields)
			{
				string[] nt = f.Split(':');
				pt.Properties.Add(new AxProperty(nt[0], nt[1], nt[0], "", 0, 50, false));
			}
			p.AddType(pt);
		}

		/// <summary>
		/// values alternate field name and value, so an odd count throws on values[i + 1]. The same
		/// Hashtable goes to SaveFishMulti and the key is read back from it afterwards, so the save
		/// has to write the new record's key into the fish under "key"; otherwise the cast fails.
		/// </summary>
		static int Add(AxPond p, string type, params object[] values)
		{
			Hashtable fish = new Hashtable();
			for (int i = 0; i < values.Length; i += 2) fish[values[i]] = values[i + 1];
			// SaveFishMulti returns one entry per fish passed in; the single entry here has to be
			// null before the key is trusted.
			Assert.Null(p.SaveFishMulti(p.GetLocalAxisType(type), new Hashtable[] { fish })[0]);
			return (int)fish["key"];
		}

		/// <summary>
		/// Runs the builder's fishnet and returns one resulting table by qualified name, cast to
		/// AxDataTable so tests can read IsCompleteLoad and DefaultSortOrder.
		/// </summary>
		AxDataTable Catch(FishnetBuilder b, string table)
		{
			return (AxDataTable)pond.CatchFish(b.Fishnet).Tables[table];
		}

		static List<object> Column(DataTable t, string col, string sort = null)
		{
			List<object> l = new List<object>();
			// DataTable.Select with a sort returns current rows only, so deleted rows are left
			// out. With no sort given, the table's DefaultSortOrder is used, which requires t to
			// be an AxDataTable; the cast throws otherwise.
			foreach (DataRow r in t.Select(null, sort ?? ((AxDataTable)t).DefaultSortOrder)) l.Add(r[col]);
			return l;
		}

		[Fact]
		public void NewFileHasAxisIDAndSystemTypes()
		{
			// The file was created as shop.alrivio, and its axis ID reads SHOP; every qualified
			// name in these tests starts with it.
			Assert.Equal("SHOP", pond.AxisID);
			// System types such as ^counter show up when GetLocalTypeNames is asked to include
			// them, while GetAllTypeNames returns exactly the two user types, qualified, in this
			// order.
			Assert.Contains("^counter", pond.GetLocalTypeNames(true));
			Assert.Equal(new string[] { "SHOP.cust", "SHOP.ord" }, pond.GetAllTypeNames());
			// CatchFish by short type name names its table with the qualified name; the limit of
			// 10 exceeds the four stored rows, so all four come back.
			Assert.Equal(4, pond.CatchFish("cust", 10, null).Tables["SHOP.cust"].Rows.Count);
		}

		[Fact]
		public void TypedTableStopsAtMaxRows()
		{
			// A limit of 2 against four stored customers cuts the load short, and the table
			// reports this through IsCompleteLoad.
			AxDataTable t = Catch(new FishnetBuilder("SHOP.cust", 2, null), "SHOP.cust");
			Assert.Equal(2, t.Rows.Count);
			Assert.False(t.IsCompleteLoad);
		}

		[Fact]
		public void ChooseColumnsAndSort()
		{
			// The sort expression given to the builder becomes the table's default order, which
			// Column uses when no sort is passed: descending by name gives Dee, Cy, Bob, Ann.
			FishnetBuilder b = new FishnetBuilder("SHOP.cust", int.MaxValue, "SHOP.cust.name DESC");
			// Narrow on table 0 keeps only the name column, so the result has a single column.
			b.Narrow(0, "SHOP.cust.name");
			AxDataTable t = Catch(b, "SHOP.cust");
			Assert.Single(t.Columns);
			Assert.Equal(new object[] { "Dee", "Cy", "Bob", "Ann" }, Column(t, "SHOP.cust.name"));
		}

		[Fact]
		public void FastFilterWithConstantAndParameter()
		{
			FishnetBuilder b = new FishnetBuilder("SHOP.cust");
			// The constant Oslo keeps Ann (10) and Cy (30); the next filter compares amount
			// against parameter min, set to 15 below, which leaves Cy.
			b.FilterEquals(0, "SHOP.cust.city", "Oslo", null);
			b.FilterGreaterThan(0, "SHOP.cust.amount", false, null, "min");
			AxParameter min = new AxParameter("min", "Minimum", false, false, AxPrimitive.INT32, null, null);
			min.SingleValue = 15;
			// The parameter is added after the filter that names it; it only has to exist by the
			// time CatchFish resolves the fishnet.
			b.Fishnet.Params.Add(min, false, true);
			Assert.Equal(new object[] { "Cy" }, Column(Catch(b, "SHOP.cust"), "SHOP.cust.name"));
		}

		[Fact]
		public void UnresolvedParameterIsReported()
		{
			FishnetBuilder b = new FishnetBuilder("SHOP.cust");
			// The filter refers to parameter who, but no such parameter is added, so running the
			// fishnet must fail with a message that names it.
			b.FilterEquals(0, "SHOP.cust.name", null, "who");
			Exception e = Assert.ThrowsAny<Exception>(() => pond.CatchFish(b.Fishnet));
			Assert.Contains("who", e.Message);
		}

		[Fact]
		public void ComplexAndInFilters()
		{
			FishnetBuilder b = new FishnetBuilder("SHOP.cust");
			// # prefixes a qualified column name in expressions; amount above 15 and city Rome
			// leaves Bob (20) and Dee (40).
			b.FilterComplex(0, "#SHOP.cust.amount > 15 && #SHOP.cust.city = \"Rome\"");
			Assert.Equal(new object[] { "Bob", "Dee" }, Column(Catch(b, "SHOP.cust"), "SHOP.cust.name"));

			b = new FishnetBuilder("SHOP.cust");
			// An in filter keeps rows whose column equals any listed value: 10 and 40 match Ann
			// and Dee. It is built with null and attached to table 0 through AddStep, as the other
			// steps here are.
			AxInFilterTableStep inFilter = new AxInFilterTableStep(null);
			inFilter.FilterColumn = "SHOP.cust.amount";
			inFilter.Values = new object[] { 10, 40 };
			b.AddStep(0, inFilter);
			Assert.Equal(new object[] { "Ann", "Dee" }, Column(Catch(b, "SHOP.cust"), "SHOP.cust.name"));
		}

		[Fact]
		public void AggregateAndCalculatedColumn()
		{
			FishnetBuilder b = new FishnetBuilder("SHOP.cust");
			AxCalcTableStep calc = new AxCalcTableStep(null);
			// The calculated column twice doubles amount, giving 20, 40, 60 and 80. The aggregate
			// added after it can sum and count that column because it exists by then.
			calc.Formula = "twice = #SHOP.cust.amount * 2";
			calc.Primitive = AxPrimitive.INT32;
			b.AddStep(0, calc);
			AxAggregateTableStep agg = new AxAggregateTableStep(null);
			// Grouping by city: Oslo holds Ann and Cy, so twice sums to 20 + 60 = 80, count 2,
			// average amount (10 + 30) / 2 = 20.0; Rome gives 40 + 80 = 120, count 2, average
			// 30.0.
			agg.GroupBy = "SHOP.cust.city";
			agg.AddOutput("twice", AggregateKind.Sum, "sum");
			agg.AddOutput("twice", AggregateKind.Count, "n");
			agg.AddOutput("SHOP.cust.amount", AggregateKind.Average, "avg");
			b.AddStep(0, agg);
			AxDataSet ds = pond.CatchFish(b.Fishnet);
			// After aggregation the data set holds one table, named after the source table with a
			// suffix, in place of the customer table.
			DataTable t = ds.Tables["SHOP.cust_sum1"];
			Assert.Single(ds.Tables);
			Assert.Equal(new object[] { "Oslo", "Rome" }, Column(t, "SHOP.cust.city"));
			// The sum comes back as long (80L) while the count is int and the average double; the
			// assertions compare boxed values, so these exact types are required.
			Assert.Equal(new object[] { 80L, 120L }, Column(t, "sum"));
			Assert.Equal(new object[] { 2, 2 }, Column(t, "n"));
			Assert.Equal(new object[] { 20.0, 30.0 }, Column(t, "avg"));

			// the designer's check refuses an output that sums a column the table doesn't have
			agg.AddOutput("SHOP.cust.amout", AggregateKind.Sum, "bad");
			// Verify checks the step definitions against the pond's types without running the
			// query, with a fresh parameter shed and nulls for the other arguments.
			Assert.Throws<AxTableStepException>(() => b.Fishnet.Verify(pond, null, null, new AxParameterShed(), 0));
		}

		[Fact]
		public void LinkMasterDetail()
		{
			FishnetBuilder b = new FishnetBuilder("SHOP.cust");
			b.FilterEquals(0, "SHOP.cust.name", "Ann", null);
			// AddTypedTable returns the new table's index, which serves as the detail end of the
			// link.
			int ord = b.AddTypedTable("SHOP.ord", int.MaxValue);
			// The customer table is filtered to Ann before the link relates her key to each
			// order's cust field: one customer row and her two orders, both reachable as child
			// rows through the data set's first relation.
			b.Link(0, "SHOP.cust.key", ord, "SHOP.ord.cust");
			AxDataSet ds = pond.CatchFish(b.Fishnet);
			Assert.Equal(1, ds.Tables["SHOP.cust"].Rows.Count);
			Assert.Equal(2, ds.Tables["SHOP.ord"].Rows.Count);
			Assert.Equal(2, ds.Tables["SHOP.cust"].Rows[0].GetChildRows(ds.Relations[0]).Length);
		}

		[Fact]
		public void CombineAndUnion()
		{
			FishnetBuilder b = new FishnetBuilder("SHOP.cust");
			int ord = b.AddTypedTable("SHOP.ord", int.MaxValue);
			// Combine merges order columns into the customer table instead of adding a relation.
			// Ann's two orders give two rows and Cy's one gives one, while Bob and Dee, with no
			// orders, still appear once each: 2 + 1 + 1 + 1 = 5 rows in the single table.
			b.Combine(0, "SHOP.cust.key", ord, "SHOP.ord.cust");
			AxDataSet ds = pond.CatchFish(b.Fishnet);
			Assert.Single(ds.Tables);
			DataTable t = ds.Tables["SHOP.cust"];
			Assert.Equal(5, t.Rows.Count);
			Assert.Equal(2, t.Select("[SHOP.ord.total] > 0 AND [SHOP.cust.name] = 'Ann'").Length);

			// each of Ann's two orders meets both of her payments
			AddType(pond, "pay", "cust:int32", "paid:int32");
			// Both of Ann's combined rows carry the same key, so the first match is enough.
			int ann = (int)t.Select("[SHOP.cust.name] = 'Ann'")[0]["SHOP.cust.key"];
			Add(pond, "pay", "cust", ann, "paid", 1);
			Add(pond, "pay", "cust", ann, "paid", 2);
			b = new FishnetBuilder("SHOP.ord");
			// Combining orders with payments on the customer key pairs every order with every
			// payment of that customer: 2 orders × 2 payments = 4 rows for Ann.
			b.Combine(0, "SHOP.ord.cust", b.AddTypedTable("SHOP.pay", int.MaxValue), "SHOP.pay.cust");
			t = pond.CatchFish(b.Fishnet).Tables["SHOP.ord"];
			Assert.Equal(4, t.Select("[SHOP.ord.cust] = " + ann).Length);

			b = new FishnetBuilder("SHOP.cust");
			b.FilterEquals(0, "SHOP.cust.city", "Oslo", null);
			// A second typed table on the same type gets its own name so the union step can refer
			// to it by that name.
			AxTypedTableDef rome = new AxTypedTableDef(null, "SHOP.cust");
			rome.Name = "rome";
			int r = b.AddTable(rome);
			b.FilterEquals(r, "SHOP.cust.city", "Rome", null);
			AxUnionTableStep union = new AxUnionTableStep(null);
			union.OtherTable = "rome";
			// Each table keeps its own city filter; the union appends the two Rome rows to the two
			// Oslo rows, leaving one table of 4 rows.
			b.AddStep(0, union);
			ds = pond.CatchFish(b.Fishnet);
			Assert.Single(ds.Tables);
			Assert.Equal(4, ds.Tables["SHOP.cust"].Rows.Count);
		}

		/// <summary>
		/// Answers the fishnet and preloaded-data lookups that CatchFish makes for tables defined
		/// by name; only the two names used below resolve, and any other name gives null.
		/// </summary>
		class Locator : IFishnetLocator, IPreloadedDataLocator
		{
			public AxFishnet Net;
			public AxDataSet Data;
			public AxFishnet LocateFishnet(string qualifiedName) { return qualifiedName == "SHOP.oslo" ? Net : null; }
			public AxDataSet LocateDataSet(string qualifiedName, bool fill) { return qualifiedName == "SHOP.ext" ? Data : null; }
		}

		[Fact]
		public void SequenceFishnetAndPreloadedTables()
		{
			AxFishnet net = new AxFishnet();
			AxSequenceTableDef seq = new AxSequenceTableDef(net);
			seq.Name = "seq";
			// A sequence table needs no stored type; its range end is the expression @n, resolved
			// from parameter n, so n = 5 yields five rows.
			seq.RangeEndExpr = "@n";
			net.AllTables.Add(seq);
			AxParameter n = new AxParameter("n", "N", false, false, AxPrimitive.INT32, null, null);
			n.SingleValue = 5;
			net.Params.Add(n, false, true);
			Assert.Equal(5, pond.CatchFish(net).Tables["seq"].Rows.Count);

			Locator loc = new Locator();
			FishnetBuilder oslo = new FishnetBuilder("SHOP.cust");
			oslo.FilterEquals(0, "SHOP.cust.city", "Oslo", null);
			loc.Net = oslo.Fishnet;
			net = new AxFishnet();
			AxFishnetTableDef ftd = new AxFishnetTableDef(net);
			ftd.Name = "fromoslo";
			// The fishnet table runs the fishnet that the locator returns for SHOP.oslo and takes
			// its SHOP.cust table. It then applies its own step: of the Oslo customers Ann (10)
			// and Cy (30), only Cy passes amount > 15.
			ftd.FishnetName = "SHOP.oslo";
			ftd.FishnetTableName = "SHOP.cust";
			ftd.Steps.Add(new AxComplexFilterTableStep(ftd) { Expression = "#SHOP.cust.amount > 15" });
			net.AllTables.Add(ftd);
			// This overload takes the locators; only the fishnet locator is passed here, and the
			// preloaded one joins in the later call.
			AxDataSet ds = pond.CatchFish(net, net.Params, loc, null, null, null);
			Assert.Equal(new object[] { "Cy" }, Column(ds.Tables[0], "SHOP.cust.name"));

			AxDataTable ext = new AxDataTable("ext");
			ext.Columns.Add("a", typeof(int));
			foreach (int i in new int[] { 1, 2, 3 }) ext.Rows.Add(i);
			loc.Data = new AxDataSet();
			loc.Data.Tables.Add(ext);
			net = new AxFishnet();
			AxPreloadedTableDef ptd = new AxPreloadedTableDef(net);
			ptd.Name = "ext";
			// The preloaded table reads the data set the locator hands over for SHOP.ext and
			// filters it after loading: of 1, 2, 3 only 2 and 3 pass a > 1. The column is
			// unqualified, so the expression names it as #a.
			ptd.PreloadedDataName = "SHOP.ext";
			ptd.Steps.Add(new AxComplexFilterTableStep(ptd) { Expression = "#a > 1" });
			net.AllTables.Add(ptd);
			ds = pond.CatchFish(net, net.Params, loc, loc, null, null);
			Assert.Equal(new object[] { 2, 3 }, Column(ds.Tables["ext"], "a"));
		}

		[Fact]
		public void SaveDataSetAddsChangesDeletesAndRefusesStaleVersion()
		{
			AxDataSet ds = pond.CatchFish("cust", 100, null);
			DataTable t = ds.Tables["SHOP.cust"];
			t.Select("[SHOP.cust.name] = 'Ann'")[0]["SHOP.cust.amount"] = 11;
			t.Select("[SHOP.cust.name] = 'Bob'")[0].Delete();
			DataRow eve = t.NewRow();
			eve["SHOP.cust.name"] = "Eve";
			t.Rows.Add(eve);
			// stale is read before the save, so it holds the record versions that the save then
			// replaces.
			AxDataSet stale = pond.CatchFish("cust", 100, null);
			// One SaveFish call applies the change, the delete and the insert. Afterwards the data
			// set has no pending changes, and the new row carries the key the store assigned.
			pond.SaveFish(ds, null);
			Assert.False(ds.HasChanges());
			Assert.NotEqual(0, (int)eve["SHOP.cust.key"]);

			DataTable again = pond.CatchFish("cust", 100, null).Tables["SHOP.cust"];
			// Sorted by name: Bob is gone and Eve has been added.
			Assert.Equal(new object[] { "Ann", "Cy", "Dee", "Eve" }, Column(again, "SHOP.cust.name", "SHOP.cust.name"));
			Assert.Equal(11, again.Select("[SHOP.cust.name] = 'Ann'")[0]["SHOP.cust.amount"]);

			DataRow staleAnn = stale.Tables["SHOP.cust"].Select("[SHOP.cust.name] = 'Ann'")[0];
			staleAnn["SHOP.cust.amount"] = 12;
			// Saving the stale copy is refused for Ann's row without an exception. The row stays
			// Modified instead of being accepted, and its RowError explains the version conflict.
			pond.SaveFish(stale, null);
			Assert.Equal(DataRowState.Modified, staleAnn.RowState);
			Assert.Contains("changed by another user", staleAnn.RowError);
		}

		[Fact]
		public void IndexedFiltersOnALargeType()
		{
			AddType(pond, "num", "n:int32", "s:string");
			AxCompoundType num = pond.GetLocalAxisType("num");
			Hashtable[] fishes = new Hashtable[1200];
			// 1200 records with n = 0..1199 and s cycling v0..v9 by n % 10.
			for (int i = 0; i < fishes.Length; i++)
			{
				fishes[i] = new Hashtable();
				fishes[i]["n"] = i;
				fishes[i]["s"] = "v" + (i % 10);
			}
			pond.SaveFishMulti(num, fishes);
			FishnetBuilder b = new FishnetBuilder("SHOP.num");
			// Between 100 and 200, the values of n with s = v3 are 103, 113 and so on up to 193:
			// ten rows whether or not 200 counts, since 200 ends in 0.
			b.FilterRange(0, "SHOP.num.n", true, false, "100", null, "200", null);
			b.FilterEquals(0, "SHOP.num.s", "v3", null);
			Assert.Equal(10, Catch(b, "SHOP.num").Rows.Count);
			// After the filtered catch, GetIndex finds an index for the new type in the file.
			Assert.NotNull(pond.FishFile.GetIndex(num, 2));

			b = new FishnetBuilder("SHOP.num");
			AxInFilterTableStep inFilter = new AxInFilterTableStep(null);
			inFilter.FilterColumn = "SHOP.num.n";
			inFilter.Values = new object[] { 5, 500, 1199 };
			b.AddStep(0, inFilter);
			// The three in-filter values come back in key order, which for this type follows n.
			Assert.Equal(new object[] { 5, 500, 1199 }, Column(Catch(b, "SHOP.num"), "SHOP.num.n"));

			// no key passes the indexed filter; the steps after it still shape the table
			b = new FishnetBuilder("SHOP.num");
			// 5000 to 6000 lies beyond n's largest value of 1199.
			b.FilterRange(0, "SHOP.num.n", true, false, "5000", null, "6000", null);
			AxCalcTableStep calc = new AxCalcTableStep(null);
			calc.Formula = "twice = #SHOP.num.n * 2";
			calc.Primitive = AxPrimitive.INT32;
			b.AddStep(0, calc);
			AxDataTable none = Catch(b, "SHOP.num");
			Assert.Empty(none.Rows);
			Assert.Contains("twice", none.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
		}

		[Fact]
		public void CounterAndDisplayTypesKeepTheirValuesAcrossReopen()
		{
			string expr;
			// Called with true, GetCounter returns the next value: 1, then 2.
			Assert.Equal(1, pond.GetCounter("invoice", true, out expr));
			Assert.Equal(2, pond.GetCounter("invoice", true, out expr));
			SysDisplayType money = new SysDisplayType();
			money.Name = "money";
			money.ControlString = "n:2";
			pond.DisplayTypes.Save(money);
			pond.Close();

			// The pond is reopened from the same path, so the values below can only come from the
			// file.
			pond = new AxLocalPond(Path.Combine(dir, "shop.alrivio"), false);
			// Called with false after reopening, it returns 2: the counter persisted, and this
			// call does not advance it.
			Assert.Equal(2, pond.GetCounter("invoice", false, out expr));
			Assert.Equal("n:2", pond.DisplayTypes.Get("money").ControlString);
		}

		[Fact]
		public void LinkToSecondFileIsFollowed()
		{
			string stockPath = Path.Combine(dir, "stock.alrivio");
			// The second file is created, given one item and closed before the link is saved, so
			// the shop file refers to it only through the link's path and axis ID.
			AxLocalPond stock = new AxLocalPond(stockPath, false);
			AddType(stock, "item", "label:string");
			Add(stock, "item", "label", "bolt");
			stock.Close();

			SysAxisLink link = pond.LinkedPonds.CreateLink();
			link.LinkType = 1;
			link.PathOrHost = stockPath;
			link.AxisID = "STOCK";
			pond.LinkedPonds.SaveLink(link);
			pond.Close();

			// After reopening, the linked type resolves, its pond is the same object GetLinkedPond
			// returns, its qualified name is listed, and a fishnet on it reads the stored item.
			pond = new AxLocalPond(Path.Combine(dir, "shop.alrivio"), false);
			AxPond linked;
			AxCompoundType item = pond.GetLinkedAxisType("STOCK.item", out linked);
			Assert.Same(pond.GetLinkedPond("STOCK"), linked);
			Assert.Equal("item", item.Name);
			Assert.Contains("STOCK.item", pond.GetAllTypeNames());
			FishnetBuilder b = new FishnetBuilder("STOCK.item");
			Assert.Equal(new object[] { "bolt" }, Column(Catch(b, "STOCK.item"), "STOCK.item.label"));
		}
	}
}
