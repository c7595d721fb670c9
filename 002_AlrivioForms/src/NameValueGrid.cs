/*
 * Edits name/value string pairs in a ListEditPanel backed by a two-column in-memory table.
 * SetNamedValues builds a fresh table, data manager and controller each time and binds them to the
 * panel. GetNamedValues reads the rows back. Dirty reports edits made since the last load.
 */
using System;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Windows.Forms;

namespace Alrivio.Forms
{
	public class NameValueGrid : UserControl
	{
		private System.ComponentModel.Container components = null;
		private ListEditPanel eList;
		/// <summary>
		/// Replaced on every non-null SetNamedValues call. The constructor loads an empty
		/// collection, so the caption setters and Dirty always have a table to work on.
		/// </summary>
		private Alrivio.Util.AxDataTable dataTable;
		private string nameCaption = "Name";
		private string valueCaption = "Value";
		
		public NameValueGrid()
		{
			InitializeComponent();
			
			SetNamedValues(new NameValueCollection());
		}
		
		#region Component Designer generated code

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.eList = new ListEditPanel();
			this.SuspendLayout();
			// 
			// eList
			// 
			this.eList.CloseVisible = false;
			this.eList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.eList.Location = new System.Drawing.Point(0, 0);
			this.eList.Name = "eList";
			this.eList.Size = new System.Drawing.Size(352, 304);
			this.eList.SmallDataMode = true;
			this.eList.TabIndex = 0;
			// 
			// NameValueGrid
			// 
			this.Controls.Add(this.eList);
			this.Name = "NameValueGrid";
			this.Size = new System.Drawing.Size(352, 304);
			this.ResumeLayout(false);
		}
		#endregion

		public string NameCaption
		{
			get { return nameCaption; }
			set
			{
				nameCaption = value;
				// Updates the current table now, and later tables pick up the stored caption when
				// they are built.
				dataTable.Columns[0].Caption = nameCaption;
			}
		}
		
		public string ValueCaption
		{
			get { return valueCaption; }
			set
			{
				valueCaption = value;
				dataTable.Columns[1].Caption = valueCaption;
			}
		}
		
		public NameValueCollection GetNamedValues()
		{
			// Ends any cell edit still in progress before the rows are read.
			eList.StopEditingDataCell(false);

			NameValueCollection dict = new NameValueCollection(dataTable.Rows.Count);
			string key;
			foreach (System.Data.DataRow row in dataTable.Rows)
			{
				// Deleted rows are skipped because reading their values would throw. Names are
				// trimmed and blank ones dropped; values are kept as typed.
				if (row.RowState != System.Data.DataRowState.Deleted)
				{
					key = row[0].ToString().Trim();
					// A repeated name is appended to the same key, so rows a=1 and a=2 read back
					// as "1,2" through the collection's indexer.
					if (key.Length > 0)
						dict.Add(key, row[1].ToString());
				}
			}
			
			return dict;
		}

		public void SetNamedValues(NameValueCollection value)
		{
			// Null leaves the current table and binding unchanged.
			if (value == null)
				return;
			
			Alrivio.Util.AxDataSet dataSet = new Alrivio.Util.AxDataSet();
			dataTable = new Alrivio.Util.AxDataTable("t");
			dataSet.Tables.Add(dataTable);
			dataTable.Columns.Add("name", typeof(string)).Caption = nameCaption;
			dataTable.Columns.Add("value", typeof(string)).Caption = valueCaption;
			
			foreach (string key in value.AllKeys)
				dataTable.Rows.Add(new object[2] {key, value[key]});

			// Loaded rows are marked unchanged so Dirty starts out false.
			dataTable.AcceptChanges();

			ListNut nut = new ListBuilder(dataTable).Result;
			nut.Header.Cells[1].Width = 250;
			nut.Repeater.Cells[1].Width = 250;

			MemoryDataManager memoryMgr = new MemoryDataManager(new Alrivio.Util.AxParameterShed(), (Alrivio.Util.AxDataSet)dataTable.DataSet, null);
			ListController controller = new ListController(nut, null, memoryMgr, dataTable.TableName, Font, false, eList.NestedScrollbarProvider);
			controller.InitTopData();
			eList.Init(null, controller);
		}
		
		public bool Dirty
		{
			get
			{
				return dataTable.DataSet.HasChanges();
			}
		}
	}
}
