/*
 * Reads a delimited text file into a single-table AxDataSet. A hand-written parser splits lines on
 * the source's Delimiter, honours its Qualifier, lets a qualified field span lines, and reads a
 * doubled qualifier as one literal qualifier. When mappings are overwritten, column names come
 * from the first line or are numbered, and types are inferred from every data line. Fields are
 * then converted by position through the column map returned by CreateSchema. Lenient decides
 * whether count and conversion errors are skipped.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

using Alrivio.Util;
using System.Text;
using Alrivio.Data;

namespace Alrivio.Forms
{
	public class LineOutsourceLoader : FileOutsourceLoader
	{
		public LineOutsourceLoader(OutsourceNut source, bool learnMode, NutGroup nutGroup) : base(source, learnMode, nutGroup)
		{ }

		protected override AxDataSet load3(string filename, bool overwriteMappings)
		{
			suggestedTableName = source.TopTable.TableName;
			if (suggestedTableName == null)
			{
				if (learnMode)
				{
					suggestedTableName = "table";
				}
				else
				{
					throw new Exception("Table name is not set");
				}
			}

			StreamReader sr = new StreamReader(filename);
			List<string> lines = new List<string>(1000);
			while (!sr.EndOfStream)
			{
				lines.Add(sr.ReadLine());
			}
			// An empty file becomes one empty line. That line parses to a single empty field and
			// is dropped below.
			if (lines.Count == 0)
				lines.Add("");
			sr.Close();

			List<List<string>> fishList = new List<List<string>>();
			int maxLine = lines.Count;
			for (int anyLine = 0; anyLine < maxLine; anyLine++)
			{
				List<string> fields = new List<string>();
				string aLine = lines[anyLine];
				int maxChar = aLine.Length;
				// ptr starts before the line and is pre-incremented, so a field ends with ptr on
				// the delimiter or equal to maxChar. For example, "a,b," with delimiter ',' gives
				// "a", "b" and "", since the last delimiter leaves ptr at 3 rather than 4.
				int ptr = -1;
				do
				{
					StringBuilder buf = new StringBuilder(100);
					bool containsVisibleChar = false;
					bool fieldDone = false;
					bool isQualified = false;
					for (; ; )
					{
						char ch;
						if (++ptr < maxChar)
							ch = aLine[ptr];
						else
						{
							// Inside a qualifier, the end of a line does not end the field. A '\r'
							// stands for the break and anyLine advances, so the outer loop skips
							// the consumed lines. Reaching the last line with the qualifier still
							// open ends in the unterminated-qualifier error.
							if (!isQualified)
								break;
							ch = '\r';
							if (++anyLine == maxLine)
								break;
							ptr = -1;
							aLine = lines[anyLine];
							maxChar = aLine.Length;
						}
						if ((ch == source.Delimiter) && !isQualified)
							break;
						// A space qualifier is ignored. A qualifier opens quoting only before any
						// visible character and is kept as text after one. Inside quoting, a
						// doubled qualifier gives a literal one and a single one closes the field.
						if ((ch == source.Qualifier) && (ch != ' '))
						{
							if (isQualified)
							{
								if ((ptr + 1 < maxChar) && (aLine[ptr + 1] == source.Qualifier))
								{
									buf.Append(source.Qualifier);
									ptr++;
								}
								else
								{
									isQualified = false;
									fieldDone = true;
								}
							}
							else if (containsVisibleChar)
							{
								buf.Append(ch);
							}
							else
							{
								isQualified = true;
							}
						}
						else
						{
							// Only whitespace may follow a closing qualifier. That whitespace is
							// appended, and Trim later strips it together with any spaces at
							// either end inside the quotes.
							if (fieldDone && !Char.IsWhiteSpace(ch))
								throw new Exception("Characters found after closing qualifier, before delimiter");
							buf.Append(ch);
							if (ch == '\r') buf.Append('\n');
							if (!containsVisibleChar)
							{
								if (!Char.IsWhiteSpace(ch))
									containsVisibleChar = true;
							}
						}
					}
					if (isQualified)
						throw new Exception("Unterminated qualifier");
					fields.Add(buf.ToString().Trim());
				}
				while (ptr != maxChar); //Separation character at the end of line creates one final empty field

				// Blank and whitespace-only lines trim to one empty field and are dropped.
				if (fields.Count > 0)
				{
					if ((fields.Count > 1) || (fields[0].Length > 0))
						fishList.Add(fields);
				}
			}

			if (overwriteMappings)
			{
				//Generate a sensible, default mapping
				List<PotentialMapping> potMap = new List<PotentialMapping>();
				// The first parsed line sets the column count, whether or not it holds names.
				for (int anyField = 0; anyField < fishList[0].Count; anyField++)
				{
					if (source.FirstLineContainsFieldNames)
					{
						potMap.Add(new PotentialMapping(fishList[0][anyField]));
					}
					else
					{
						potMap.Add(new PotentialMapping("field" + anyField));
					}
				}
				for (int anyLine = (source.FirstLineContainsFieldNames ? 1 : 0); anyLine < fishList.Count; anyLine++)
				{
					List<string> fields = fishList[anyLine];
					// Only fields present in both the line and the mapping are tested, so short or
					// long lines stay in range.
					for (int anyField = Math.Min(fields.Count - 1, potMap.Count - 1); anyField >= 0; anyField--)
					{
						testPotentialType(potMap[anyField], fields[anyField]);
					}
				}
				source.TopTable.Columns = new OutsourceColumnMapping[potMap.Count];
				for (int anyField = 0; anyField < potMap.Count; anyField++)
				{
					OutsourceColumnMapping ocm = new OutsourceColumnMapping();
					ocm.OutputName = potMap[anyField].OutputName;
					if (potMap[anyField].CanBeDate)
						ocm.DataType = typeof(DateTime);
					else if (potMap[anyField].CanBeInt64)
						ocm.DataType = typeof(Int64);
					else if (potMap[anyField].CanBeDecimal)
						ocm.DataType = typeof(Decimal);
					else if (potMap[anyField].CanBeBool)
						ocm.DataType = typeof(Boolean);
					else
						ocm.DataType = typeof(String);
					source.TopTable.Columns[anyField] = ocm;
				}
			}
			// The field count comes from the mapping, not the file. With kept mappings, each line
			// must match it unless Lenient is set.
			int fieldsCount = source.TopTable.Columns.Length;

			int[] posMap;
			// posMap gives each field index its schema column, or -1 when the field is left out.
			AxDataSet ads = CreateSchema(source.TopTable, out posMap);
			AxDataTable dtabl = (AxDataTable)ads.Tables[0];

			for (int anyLine = (source.FirstLineContainsFieldNames ? 1 : 0); anyLine < fishList.Count; anyLine++)
			{
				List<string> fields = fishList[anyLine];
				if (!source.Lenient && (fields.Count != fieldsCount))
					throw new Exception("Line contains the wrong number of fields: " + AxUtil.JoinElements(fields, ", "));

				DataRow dr = dtabl.NewRow();
				for (int anyField = 0; anyField < fieldsCount; anyField++)
				{
					if (anyField >= fields.Count)
						break; //Lenient
					if (posMap[anyField] == -1)
						continue; //Field not included in schema
					OutsourceColumnMapping map = source.TopTable.Columns[anyField];
					try
					{
						// Dates, including AxDate, must match DateTimePattern exactly under the
						// invariant culture. Empty Decimal or Double fields go to AxUtil.Convert.
						if ((map.DataType == typeof(AxDate)) ||
							(map.DataType == typeof(DateTime)))
						{
							DateTime dt = DateTime.ParseExact(fields[anyField], source.DateTimePattern,
								CultureInfo.InvariantCulture);
							if (map.DataType == typeof(AxDate))
								dr[posMap[anyField]] = new AxDate(dt);
							else
								dr[posMap[anyField]] = dt;
						}
						else if (((map.DataType == typeof(Decimal)) || (map.DataType == typeof(Double))) && (fields[anyField].Length > 0))
						{
							// The nut's decimal point is read as the invariant culture's '.', so
							// "3,5" with ',' as decimal point gives 3.5.
							dr[posMap[anyField]] = System.Convert.ChangeType(fields[anyField].Replace(source.DecimalPoint, '.'),
								map.DataType, CultureInfo.InvariantCulture);
						}
						else
						{
							try
							{
								dr[posMap[anyField]] = AxUtil.Convert(fields[anyField], map.DataType);
							}
							catch (Exception ex)
							{
								throw new Exception("Can't convert '" + fields[anyField] + "' to " + map.DataType, ex);
							}
						}
					}
					catch (Exception ex)
					{
						// In Lenient mode a failed field is left unset and the row is still added.
						if (!source.Lenient)
							throw ex;
					}
				}
				dtabl.Rows.Add(dr);
			}
			return ads;
		}
	}
}
