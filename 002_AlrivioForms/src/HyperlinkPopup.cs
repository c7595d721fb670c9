/*
 * Edits one cell's hyperlink. Init takes the cell's Hyperlink, or a new one when it has none, and
 * loads its fields into the editors. Each change handler writes its field into that same object
 * and calls store, which keeps the link on the cell only while it has a target and marks the nut
 * dirty. The argument grid is read back only on Leave and on closing. The handlers return early
 * while changedInCode is set.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;

namespace Alrivio.Forms {
	/// <summary>
	/// Edits the hyperlink of one cell: its target, how it opens, the arguments passed and the
	/// data source override. Every edit goes straight into the cell; a cell whose target is
	/// removed loses its hyperlink.
	/// </summary>
	public class HyperlinkPopup : TransientToolFormBase {
		private CellController cc;
		private NutBase nut;
		private Hyperlink hy;

		private Label label1;
		private UsedNutPanel eTarget;
		private Label label2;
		private ComboBox eLinkMode;
		private Label label3;
		private NutDataSourcePanel eDataSource;
		private CheckBox eArgsIncludeParams;
		private Label label4;
		private NameValueGrid eArgs;
		private System.ComponentModel.IContainer components = null;

		public HyperlinkPopup() {
			InitializeComponent();
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.label1 = new System.Windows.Forms.Label();
			this.eTarget = new UsedNutPanel();
			this.label2 = new System.Windows.Forms.Label();
			this.eLinkMode = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.eDataSource = new NutDataSourcePanel();
			this.eArgsIncludeParams = new System.Windows.Forms.CheckBox();
			this.label4 = new System.Windows.Forms.Label();
			this.eArgs = new NameValueGrid();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Text = "Linked object:";
			// 
			// eTarget
			// 
			this.eTarget.Location = new System.Drawing.Point(112, 8);
			this.eTarget.Name = "eTarget";
			this.eTarget.Size = new System.Drawing.Size(300, 40);
			this.eTarget.TabIndex = 0;
			this.eTarget.Changed += new System.EventHandler(this.eTarget_Changed);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(8, 56);
			this.label2.Name = "label2";
			this.label2.Text = "Show:";
			// 
			// eLinkMode
			// 
			this.eLinkMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.eLinkMode.Items.AddRange(new object[] {
				"Inside the cell",
				"Beside this window",
				"In a new window"});
			this.eLinkMode.Location = new System.Drawing.Point(112, 53);
			this.eLinkMode.Name = "eLinkMode";
			this.eLinkMode.Size = new System.Drawing.Size(200, 21);
			this.eLinkMode.TabIndex = 1;
			this.eLinkMode.SelectedIndexChanged += new System.EventHandler(this.eLinkMode_SelectedIndexChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(8, 84);
			this.label3.Name = "label3";
			this.label3.Text = "Data source:";
			// 
			// eDataSource
			// 
			this.eDataSource.Location = new System.Drawing.Point(112, 84);
			this.eDataSource.Name = "eDataSource";
			this.eDataSource.Size = new System.Drawing.Size(300, 40);
			this.eDataSource.TabIndex = 2;
			this.eDataSource.Changed += new System.EventHandler(this.eDataSource_Changed);
			// 
			// eArgsIncludeParams
			// 
			this.eArgsIncludeParams.AutoSize = true;
			this.eArgsIncludeParams.Location = new System.Drawing.Point(112, 130);
			this.eArgsIncludeParams.Name = "eArgsIncludeParams";
			this.eArgsIncludeParams.TabIndex = 3;
			this.eArgsIncludeParams.Text = "Pass on all parameters";
			this.eArgsIncludeParams.CheckedChanged += new System.EventHandler(this.eArgsIncludeParams_CheckedChanged);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(8, 156);
			this.label4.Name = "label4";
			this.label4.Text = "Arguments:";
			// 
			// eArgs
			// 
			this.eArgs.Location = new System.Drawing.Point(8, 174);
			this.eArgs.Name = "eArgs";
			this.eArgs.Size = new System.Drawing.Size(404, 150);
			this.eArgs.TabIndex = 4;
			this.eArgs.Leave += new System.EventHandler(this.eArgs_Leave);
			// 
			// HyperlinkPopup
			// 
			this.ClientSize = new System.Drawing.Size(420, 332);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.eTarget);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.eLinkMode);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.eDataSource);
			this.Controls.Add(this.eArgsIncludeParams);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.eArgs);
			this.Name = "HyperlinkPopup";
			this.Text = "Nest/Link Properties";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.HyperlinkPopup_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// Call between BeginSetup and EndSetup. A cell without a hyperlink gets one once a target
		/// is chosen; a new link shows a nest inside the cell and opens anything else in a new
		/// window.
		/// </summary>
		public void Init(NutFormBase owningForm, NutGroup group, CellController cc, NutBase nut, NutType[] allowedTypes,
			INutWindowManager windowManager, UsedNutEventHandler nutCreatedHandler) {
			this.cc = cc;
			this.nut = nut;
			hy = cc.CellDef.Hyperlink;
			if (hy == null) {
				hy = new Hyperlink();
				hy.LinkMode = (cc.CellDef is CellNest) ? CellLinkMode.Embed : CellLinkMode.Link;
			}

			eTarget.Init(group, allowedTypes, windowManager, owningForm, nut);
			if (nutCreatedHandler != null)
				eTarget.UsedNutCreated += nutCreatedHandler;
			eTarget.UsedNut = hy.Target;
			// The combo items must stay in CellLinkMode's order, because the index is cast to and
			// from the mode here and in eLinkMode_SelectedIndexChanged.
			eLinkMode.SelectedIndex = (int) hy.LinkMode;
			eDataSource.Init(group, windowManager, owningForm, nut);
			// The panel edits a source of kind None when there is no override.
			eDataSource.SetDataSource(hy.DataSourceOverride != null ? hy.DataSourceOverride : new NutDataSource());
			eArgsIncludeParams.Checked = hy.ArgsIncludeParams;
			eArgs.SetNamedValues(hy.Args != null ? hy.Args : new NameValueCollection());
		}

		/// <summary>
		/// The hyperlink stays on the cell only while it has a target.
		/// </summary>
		private void store() {
			// hy is kept even while it is off the cell, so choosing a target again brings back the
			// mode, arguments and source already entered.
			cc.CellDef.Hyperlink = (hy.Target != null) ? hy : null;
			// A design control other than a PictureBox shows the cell definition's text, so that
			// text is refreshed after each edit.
			if (cc.DesignControl != null && !(cc.DesignControl is PictureBox))
				cc.DesignControl.Text = cc.CellDef.ToString();
			nut.SetDirty();
		}

		private void eTarget_Changed(object sender, EventArgs e) {
			if (changedInCode) return;
			hy.Target = eTarget.UsedNut;
			store();
		}

		private void eLinkMode_SelectedIndexChanged(object sender, EventArgs e) {
			if (changedInCode) return;
			hy.LinkMode = (CellLinkMode) eLinkMode.SelectedIndex;
			store();
		}

		private void eDataSource_Changed(object sender, EventArgs e) {
			if (changedInCode) return;
			NutDataSource ds = eDataSource.GetDataSource();
			// Kind None means no override, matching the empty NutDataSource that Init gives the
			// panel when there is none.
			hy.DataSourceOverride = (ds.Kind == NutDataSourceKind.None) ? null : ds;
			store();
		}

		private void eArgsIncludeParams_CheckedChanged(object sender, EventArgs e) {
			if (changedInCode) return;
			hy.ArgsIncludeParams = eArgsIncludeParams.Checked;
			store();
		}

		/// <summary>
		/// The grid has no change event, so its rows are read back when it loses focus and when
		/// the popup closes. No rows means no arguments.
		/// </summary>
		private void storeArgs() {
			// hy is null if the popup closes before Init. An untouched grid is skipped, so closing
			// does not mark the nut dirty.
			if (hy == null || !eArgs.Dirty) return;
			NameValueCollection args = eArgs.GetNamedValues();
			// An emptied grid stores null, the same as a link that never had arguments.
			hy.Args = (args.Count > 0) ? args : null;
			store();
		}

		private void eArgs_Leave(object sender, EventArgs e) {
			storeArgs();
		}

		private void HyperlinkPopup_FormClosing(object sender, FormClosingEventArgs e) {
			storeArgs();
		}
	}
}
