/*
 * Unit tests for utility code: the password rule, the expression evaluator with variables and a
 * comma culture, parameter sheds applying argument sets, and data tables that rewrite columns and
 * export CSV and XML. MakeTable builds a two-row table with a quote in one name and a comma in the
 * other, which the writing tests use to check escaping.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using Alrivio.Util;
using Xunit;

namespace Alrivio.Tests
{
	public class UtilTests
	{
		[Fact]
		public void PasswordRule()
		{
			// A valid password needs an uppercase letter, a lowercase letter and a digit; each
			// false case lacks exactly one of them.
			Assert.True(AxUtil.IsValidPassword("Abcd1"));
			Assert.False(AxUtil.IsValidPassword("abcd1"));
			Assert.False(AxUtil.IsValidPassword("ABCD1"));
			Assert.False(AxUtil.IsValidPassword("Abcde"));
		}

		[Fact]
		public void ExprEvaluatesPrecedenceAndVariables()
		{
			Assert.Equal(7L, new Expr("1+2*3").Calc());
			Assert.Equal(9L, new Expr("(1+2)*3").Calc());
			Expr e = new Expr("#qty * 2 > 5");
			// The handler gives 3 for qty and null for any other name, so 3 * 2 = 6 > 5 is true.
			e.EvalVariable += (sender, prefix, ident, tag) => ident == "qty" ? (object)3 : null;
			Assert.Equal(true, e.Calc());
			// each search word is matched as written
			Assert.Equal(-2L, new Expr("matchf(\"1+1 (c)\", \"1+1 (c)\")").Calc());

			// two int32 results of functions, and a decimal literal under a comma culture
			Expr product = new Expr("length(\"ab\") * length(\"abc\") + 0.5");
			// The culture is changed only around Calc and restored in finally so later tests keep
			// theirs; 2 * 3 + 0.5 gives the double 6.5.
			System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				Assert.Equal(6.5, product.Calc());
			}
			finally
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void ApplyGivesArgumentsToSingleValuedParameters()
		{
			AxParameterShed shed = new AxParameterShed();
			// Only the third argument differs: city is single-valued and cities is not, so Apply
			// sets city and leaves cities unset.
			shed.Add(new AxParameter("city", "City", false, false, AxPrimitive.STRING, null, null), false, true);
			shed.Add(new AxParameter("cities", "Cities", true, false, AxPrimitive.STRING, null, null), false, true);
			AxArgumentSet args = new AxArgumentSet();
			args["city"] = "Oslo";
			args["cities"] = "Rome";
			shed.Apply(args);
			Assert.Equal("Oslo", shed.Get("city", true).SingleValue);
			Assert.False(shed.Get("cities", true).IsSet);
		}

		static AxDataTable MakeTable(AxDataSet ds)
		{
			AxDataTable t = new AxDataTable("A.t");
			t.Columns.Add("A.t.key", typeof(int));
			t.Columns.Add("A.t.name", typeof(string));
			t.Columns.Add("A.t.^ver", typeof(short));
			ds.Tables.Add(t);
			// The quote in a"b and the comma in c,d are the values the CSV test expects to be
			// quoted.
			t.Rows.Add(1, "a\"b", 1);
			t.Rows.Add(2, "c,d", 1);
			return t;
		}

		[Fact]
		public void MassageColumnRewritesRowsFromExpression()
		{
			AxDataTable t = MakeTable(new AxDataSet());
			// SetExpression evaluates the expression for each row and returns the number of rows
			// changed, 2; key 1 gives 10, stored as text in the string column.
			Assert.Equal(2, t.MassageColumn("A.t.name", MassageKind.SetExpression, "#A.t.key * 10", 0));
			Assert.Equal("10", t.Rows[0]["A.t.name"]);
			// ReplaceValue over all rows changes only the value 20, which after the previous step
			// is row 1, key 2.
			Assert.Equal(1, t.MassageColumn("A.t.name", MassageKind.ReplaceValue, t.Select(), "y", 0, "20", false));
			Assert.Equal("y", t.Rows[1]["A.t.name"]);
		}

		[Fact]
		public void WriteTextQuotesAndXmlNestsChildren()
		{
			AxDataSet ds = new AxDataSet();
			AxDataTable t = MakeTable(ds);
			string path = Path.GetTempFileName();
			try
			{
				t.WriteText(path, null);
				string[] lines = File.ReadAllLines(path);
				Assert.Equal("A.t.key,A.t.name,A.t.^ver", lines[0]);
				// An embedded quote is doubled and the field wrapped in quotes; a comma only needs
				// the wrapping.
				Assert.Equal("1,\"a\"\"b\",1", lines[1]);
				Assert.Equal("2,\"c,d\",1", lines[2]);

				AxDataTable c = new AxDataTable("A.c");
				c.Columns.Add("A.c.parent", typeof(int));
				c.Columns.Add("A.c.note", typeof(string));
				ds.Tables.Add(c);
				c.Rows.Add(1, "n1");
				// The relation lets the XML writer nest child records under their parent row.
				ds.Relations.Add(t.Columns["A.t.key"], c.Columns["A.c.parent"]);
				// Only row 0 is written with its children: ^ver is left out, and the child record
				// nests under it with its parent column marked ReferenceParent.
				t.AxWriteXml(path, new List<DataRow> { t.Rows[0] }, true);
				XmlDocument doc = new XmlDocument();
				doc.Load(path);
				XmlElement rec = (XmlElement)doc.SelectSingleNode("/axisbase1/Record");
				Assert.Equal("A.t", rec.GetAttribute("RecordType"));
				Assert.Equal(2, rec.SelectNodes("key|name").Count);
				Assert.DoesNotContain("^ver", rec.InnerXml);
				XmlElement child = (XmlElement)rec.SelectSingleNode("Record");
				Assert.Equal("true", ((XmlElement)child.SelectSingleNode("parent")).GetAttribute("ReferenceParent"));
				Assert.Equal("n1", child.SelectSingleNode("note").InnerText);
				// the whole data set: the child record stands once, under its parent
				ds.AxWriteXml(path, true);
				doc.Load(path);
				Assert.Single(doc.SelectNodes("//Record[@RecordType='A.c']"));
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
