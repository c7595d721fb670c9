/*
 * Builds a list layout automatically from one table: a data cell with its prompt for each shown
 * column, and a nested list cell for each child relation. Data cells go in the Repeater band.
 * Prompts go in the Header band when labels sit above, and otherwise one column left of the cell
 * in the Repeater. nextX and nextY hold the next grid slot, moving right when labels sit above and
 * down otherwise. Child tables are built by recursion, and a per-thread set of tables being built
 * stops cycles.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using Alrivio;
using Alrivio.Util;

namespace Alrivio.Forms
{
	public class ListBuilder
	{
		public ListNut Result { get { return listNut; } }
		protected ListNut listNut = new ListNut();

		static protected Font headerFont = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Bold);
		protected int nextX = 2;
		protected int nextY = 2;
		public int DefaultMaxLines = 8;
		/// <summary>
		/// ThreadStatic, so each thread has its own set; it is created lazily in the constructor
		/// because a static initialiser would only run for the first thread.
		/// </summary>
		[ThreadStatic]
		private static HashSet<DataTable> tablesInProgress;
		public ListBuilder()
		{
			listNut.Name = "automatic";
			listNut.Repeater = new Band();
			listNut.Header = new Band();
			listNut.DataSource.Kind = NutDataSourceKind.AllOfOneType;
		}
		public ListBuilder(NutDataSource dataSourceOverride, bool gridStyle, bool editable, NutDataSourceKind sourceKind)
			: this()
		{
			if (dataSourceOverride != null)
				listNut.DataSource = dataSourceOverride.Clone();
			// sourceKind always replaces the kind, even when an override source is given.
			listNut.DataSource.Kind = sourceKind; // overrides any value in the NutDataSource
			listNut.LabelsAboveDefault = gridStyle;
			listNut.CanEdit = editable;
			listNut.CanAdd = editable;
			listNut.CanDelete = editable;
		}
		public ListBuilder(AxDataTable tab, NutDataSource dataSourceOverride, bool gridStyle, bool editable, NutDataSourceKind sourceKind)
			: this(dataSourceOverride, gridStyle, editable, sourceKind)
		{
			if (tab == null)
				throw new Exception("Table cannot be null when autocreating list");
			listNut.DataSource.TableName = tab.TableName;
			const string keyColSuffix = ".key";
			const string versionColSuffix = ".^ver";
			foreach (DataColumn c in tab.Columns)
			{
				// Key columns are skipped unless they are the only column, and version columns are
				// always skipped.
				if (c.ColumnName.EndsWith(keyColSuffix) && tab.Columns.Count > 1)
					continue;
				if (c.ColumnName.EndsWith(versionColSuffix))
					continue;
				// A reference column is left out when some parent relation uses it as a child
				// column.
				if (AxDataTable.GetColumnProperty(c, "ref") == "Y")
				{
					// Check whether there is matching relation
					// We do not want nests with less detail than header
					bool foundParentRelation = false;
					foreach (DataRelation parentRelation in tab.ParentRelations)
					{
						if (Array.IndexOf(parentRelation.ChildColumns, c) >= 0)
							foundParentRelation = true;
					}
					if (foundParentRelation)
						continue;
				}
				AddDataCell(c.ColumnName, true);
			}
			if (tablesInProgress == null)
				tablesInProgress = new HashSet<DataTable>();
			tablesInProgress.Add(tab);
			try
			{
				foreach (DataRelation r in tab.ChildRelations)
				{
					// Recurses once per child relation, so a deep relation chain gives nested lists of
					// matching depth. Nested lists are always grid style, whatever gridStyle the
					// caller passed. A table already being built higher up the chain is not nested again.
					if (tablesInProgress.Contains(r.ChildTable))
						continue;
					// The nested builder always passes true for gridStyle.
					ListNut nestedList = new ListBuilder((AxDataTable)r.ChildTable, dataSourceOverride, true, editable, sourceKind).Result;
					nestedList.DataSource.TableName = r.ChildTable.TableName;
					AddNestedList(nestedList);
				}
			}
			finally
			{
				// Removed in finally, so an exception does not leave the table blocking later
				// builds on this thread.
				tablesInProgress.Remove(tab);
			}
		}
		public ListBuilder(AxDataTable tab)
			: this(tab, null, true, true, NutDataSourceKind.AllOfOneType)
		{
		}

		protected void advanceXY()
		{
			if (listNut.LabelsAboveDefault)
				nextX++;
			else
				nextY++;
		}
		
		protected void setDefaults(CellBase cell)
		{
			cell.MaxLines = DefaultMaxLines;
		}
		public CellData AddDataCell(string col, bool includePrompt)
		{
			return AddDataCell(col, includePrompt, null);
		}
		public CellData AddDataCell(string col, bool includePrompt, string ctrlString)
		{
			CellData dc = new CellData();
			dc.Col = col;
			dc.Ctrl = ctrlString;
			dc.GridX = nextX;
			dc.GridY = nextY;
			this.setDefaults(dc);
			listNut.Repeater.Cells.Add(dc);
			if (includePrompt)
			{
				CellPrompt cp = new CellPrompt();
				cp.Col = dc.Col;
				cp.Font = ListBuilder.headerFont; ;
				this.setDefaults(cp);
				// nextX starts at 2, so in this layout the first prompt lands in column 1,
				// right-aligned against its cell.
				if (!listNut.LabelsAboveDefault)
				{
					cp.Alignment = ContentAlignment.TopRight;
					cp.GridX = nextX - 1;
					cp.GridY = nextY;
					listNut.Repeater.Cells.Add(cp);
				}
				else
				{
					cp.GridX = nextX;
					cp.GridY = nextY;
					listNut.Header.Cells.Add(cp);
				}
			}
			advanceXY();
			return dc;
		}
		public CellNest AddNestedList(ListNut nestedList)
		{
			CellNest cn = new CellNest();
			// The nest is widened by the number of cells in the nested repeater.
			cn.Width *= nestedList.Repeater.Cells.Count;
			cn.Hyperlink = new Hyperlink();
			cn.Hyperlink.Target = new NutBase.UsedNut(nestedList);
			cn.GridX = nextX;
			cn.GridY = nextY;
			this.setDefaults(cn);
			listNut.Repeater.Cells.Add(cn);
			advanceXY();
			return cn;
		}
		/// <summary>
		/// Does not move nextX or nextY, so the caller picks the slot.
		/// </summary>
		public CellStaticText AddHeaderText(string s, int gridx, int gridy)
		{
			CellStaticText cell = new CellStaticText();
			cell.Text = s;
			cell.GridX = gridx;
			cell.GridY = gridy;
			cell.Font = ListBuilder.headerFont;
			this.setDefaults(cell);
			listNut.Header.Cells.Add(cell);
			return cell;
		}
		/// <summary>
		/// Unlike the other adders, this applies no defaults and does not advance the grid
		/// position.
		/// </summary>
		public void AddCell(CellBase cell, int gridx, int gridy)
		{
			cell.GridX = gridx;
			cell.GridY = gridy;
			this.listNut.Repeater.Cells.Add(cell);
		}
	}
}
