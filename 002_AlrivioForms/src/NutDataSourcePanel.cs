/*
 * Shows and edits which data source a nut uses: nothing, all records of one record type, or one
 * table of a Fishnet or Outsource nut. setTexts turns the state of dataSource into a caption and
 * up to three link texts. doAction1, doAction2, doAction3 and doHandleMenuItem respond to those
 * links: they change dataSource, then call setTexts and onChanged. Steps that show dialogs sit
 * between onStartingDialog and onEndingDialog. Init must run first so the base knows the group,
 * the window manager and the owners.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Alrivio.Util;
using Alrivio.Data;
using DevExpress.XtraEditors;

namespace Alrivio.Forms
{
	public class NutDataSourcePanel : UsedNutPanelBase
	{ 
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Starts non-null, and SetDataSource rejects null, so the action handlers read Kind
		/// without checking; setTexts and doAction2 still guard against null.
		/// </summary>
		private NutDataSource dataSource = new NutDataSource();

		public NutDataSourcePanel()
		{
			InitializeComponent();
		}

		public void Init(NutGroup group, INutWindowManager nutWindowManager,
			NutFormBase owningForm, NutBase owningNut)
		{
			// Only Fishnet and Outsource are offered as nut types; doHandleMenuItem throws for any
			// other type it receives.
			base.baseInit(group, new NutType[] { NutType.Fishnet, NutType.Outsource }, nutWindowManager, 
				owningForm, owningNut);
		}

		#region Component Designer generated code
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null) components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// NutDataSourcePanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "NutDataSourcePanel";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		public NutDataSource GetDataSource() {
			return dataSource;
		}

		public void SetDataSource(NutDataSource value) {
			if (value == null) throw new Exception("DataSource may not be null");
			dataSource = value;
			setTexts();
		}

		/// <summary>
		/// All three links are blanked first, so a state with fewer actions leaves the rest empty;
		/// for example, Kind None shows only "Create" and "Select Existing".
		/// </summary>
		protected override void setTexts() {
			linkLabel1.Text = "";
			linkLabel2.Text = "";
			linkLabel3.Text = "";
			if (dataSource == null) {
				eCaption.Text = "Invalid: no data source";
			} else if (dataSource.Kind == NutDataSourceKind.None) {
				eCaption.Text = "Nothing";
				linkLabel1.Text = "Create";
				linkLabel2.Text = "Select Existing";
			} else if (dataSource.Kind == NutDataSourceKind.AllOfOneType) {
				eCaption.Text = "\"" + dataSource.TableName + "\" (All records)";
				linkLabel1.Text = "Open";
				linkLabel2.Text = "Unlink"; 
			} else {
				// Reached for every Kind other than None and AllOfOneType. Without a used nut, no
				// links are shown.
				if (dataSource.UsedNut == null) {
					eCaption.Text = "Invalid: no used nut";
				} else {
					// A nested nut offers "Change Link" instead of "Unlink"; doAction2 tests
					// IsNested the same way to decide which one to do.
					if (dataSource.UsedNut.IsNested) {
						eCaption.Text = "Table \"" + dataSource.TableName + "\" of nested object";
						linkLabel1.Text = "Open";
						linkLabel2.Text = "Change Link";
						linkLabel3.Text = "Choose Table";
					} else {
						eCaption.Text = "\"" + dataSource.UsedNut.FullName + "\", Table \""
							+ dataSource.TableName + "\"";
						linkLabel1.Text = "Open";
						linkLabel2.Text = "Unlink";
						linkLabel3.Text = "Choose Table";
					}
				}
			}
		}

		/// <summary>
		/// With no used nut for a table kind, this does nothing, which matches the blank first link
		/// that setTexts shows.
		/// </summary>
		protected override void doAction1() {
			if (dataSource.Kind == NutDataSourceKind.None) {
				showMenu(linkLabel1, false);
			} else if (dataSource.Kind == NutDataSourceKind.AllOfOneType) {
				doOpen();
			} else {
				if (dataSource.UsedNut != null) {
					doOpen();
				}
			}
		}

		protected override void doAction2() {
			if (dataSource == null) return;
			
			if (dataSource.Kind == NutDataSourceKind.None) {
				showMenu(linkLabel2, true);
				return;
			}

			if (dataSource.UsedNut != null && dataSource.UsedNut.IsNested) {
				NutBase.UsedNut newUsedNut;
				// False means the user cancelled and nothing changes. A null new link turns the
				// source into None but keeps TableName.
				if (!doChangeLink(dataSource.UsedNut, out newUsedNut)) return;
				dataSource.UsedNut = newUsedNut;
				if (newUsedNut == null) dataSource.Kind = NutDataSourceKind.None;
				setTexts();
				onChanged();
			} else {
				// Unlink clears the link, the kind and the table name together, so the panel goes
				// back to the "Nothing" state.
				dataSource.UsedNut = null;
				dataSource.Kind = NutDataSourceKind.None;
				dataSource.TableName = null;
				setTexts();
				onChanged();
			}
		}

		/// <summary>
		/// Resolves the used nut, collects the table names it defines and lets the user pick one.
		/// The finally block runs onEndingDialog on every early return. A failed resolve, including
		/// one on a null UsedNut, is caught and reported as "Can't find data source".
		/// </summary>
		protected override void doAction3() {
			NutBase nut = null;
			onStartingDialog();
			try {
				try {
					nut = dataSource.UsedNut.Resolve(nutGroup, owningNut);
				}
				catch {}

				if (nut == null) {
					MessageForm.ShowOK("Can't find data source");
					return;
				}

				List<string> options;

				if (dataSource.Kind == NutDataSourceKind.Fishnet) {
					AxFishnet fn = ((FishnetNut)nut).Content;
					try {
						// The Fishnet is verified before its terminal tables are listed; any
						// error's message is shown and the choice is abandoned.
						fn.Verify(nutGroup.MainPond, (IFishnetLocator)nutGroup,
							new PreloadedDataLocator(nutGroup), null, 0);
					} catch (Exception x) {
						MessageForm.ShowOK(x.Message);
						return;
					}
					options = new List<string>(fn.TerminalTableNames());
				} else if (dataSource.Kind == NutDataSourceKind.Outsource) {
					options = new List<string>();
					OutsourceNut outs = (OutsourceNut)nut;
					addOutsourceTableName(options, outs.TopTable, 0);
				} else {
					return;
				}

				string newTableName;
				using (var dlg = new SelectForm()) {
					newTableName = dlg.ShowDialog(this.FindForm(), "Choose Table",
						"Choose one of the tables defined by the data source", options);
				}

				// Null means the dialog was cancelled, so the table name stays as it was.
				if (newTableName == null) return;
				dataSource.TableName = newTableName;
				setTexts();
				onChanged();
			} finally {
				onEndingDialog();
			}
		}

		/// <summary>
		/// Adds table names depth-first, parent before children. The top table is depth 0, so a
		/// table at depth 20 is still added but its children are not, which gives at most 21
		/// levels.
		/// </summary>
		private void addOutsourceTableName(List<string> options, OutsourceTable ot, int recurseDepth) {
			options.Add(ot.TableName);
			if (ot.ChildTables != null && recurseDepth < 20) {
				foreach (OutsourceTable outsChild in ot.ChildTables) {
					addOutsourceTableName(options, outsChild, recurseDepth + 1);
				}
				
			}
		}

		/// <summary>
		/// Unlike doAction3, this method calls onEndingDialog by hand on each path that started a
		/// dialog.
		/// </summary>
		protected void doOpen() {
			if (dataSource == null) return;
			
			if (dataSource.UsedNut != null) {
				onStartingDialog();
				NutBase b = null;
				try {
					b = dataSource.UsedNut.Resolve(nutGroup, owningNut);
				}
				catch {}

				if (b == null) {
					MessageForm.ShowOK("Can't find data source");
					onEndingDialog();
					return;
				}
				// A nested nut opens owned by the panel's form; a referenced nut opens without an
				// owner.
				Form owner = dataSource.UsedNut.IsNested ? owningForm : null;
				nutWindowManager.OpenNutWindow(b, owner, NutEditingContext.DesignFirst,
					null, null);
				onEndingDialog();
			} else if (dataSource.Kind == NutDataSourceKind.AllOfOneType) {
				onStartingDialog();
				MessageForm.ShowOK("Use the command 'Browse all records' on the sidebar to view all records.");
				onEndingDialog();
			}
		}

		protected override void doHandleMenuItem(int menuTag, NutType ntype) {
			// Tag -2 leads to the "Select Existing" record-type dialog; every other tag is handled
			// by nut type below.
			if (menuTag == -2) {
				string tableName = null;
				using (var dlg = new SelectForm()) {
					List<string> choices = new List<string>(nutGroup.MainPond.GetAllTypeNames());
					tableName = dlg.ShowDialog(this.FindForm(), "Select Existing",
						"Choose Record Type", choices );
					if (tableName == null) return;
				}

				dataSource.UsedNut = null;
				dataSource.TableName = tableName;
				dataSource.Kind = NutDataSourceKind.AllOfOneType;
				setTexts();
				onChanged();
				return;
			}

			// Kind is changed before the file prompt, so it is saved here and put back if the
			// prompt is cancelled.
			NutDataSourceKind oldKind = dataSource.Kind;
			if (ntype == NutType.Fishnet) {
				dataSource.Kind = NutDataSourceKind.Fishnet;
			} else if (ntype == NutType.Outsource) {
				dataSource.Kind = NutDataSourceKind.Outsource;
			} else {
				throw new Exception("internal 3#3");
			}

			if (whichLinkClicked == 1) {
				NutBase nut = createNutByType(ntype);
				dataSource.UsedNut = new NutBase.UsedNut(nut);
				onUsedNutCreated(dataSource.UsedNut);
				// The new nut is linked first so doAction3 can resolve it and pick a table; only
				// then is it opened.
				doAction3();
				doOpen();
				setTexts();
				return;
			}
			
			string fileName = askUserForReferencedNut(ntype);
			if (fileName == null) { dataSource.Kind = oldKind; return; }
			dataSource.UsedNut = new NutBase.UsedNut(fileName);

			doAction3();
			setTexts();
		}
	}
}
