/*
 * Modal dialog that searches a type reference's search field and lets the user pick one match.
 * ShowDialog resets the controls, offers the match modes that the field's primitive type allows
 * and, given an initial term, leaves the search to run once the form is shown. A search fills the
 * term combo's dropdown with the matches and opens it. Closing that popup sets autoAcceptFlag, so
 * the next value change runs the OK handler, which records the pick with the type reference and
 * closes with OK. Refresh closes with Retry, reported through refreshPressed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

using Alrivio.Data;
using Alrivio.Util;

namespace Alrivio.Forms {
	public class SearchForm : System.Windows.Forms.Form {
		const string EXCEEDMESSAGE = "More than 500 matches found.";
		const string NOMATCHMESSAGE = "No matches found";

		AxTypeRef typeRef;
		AxFishRef selectedRef;
		bool autoSearchFlag = false;
		bool autoAcceptFlag = false;

		private System.Windows.Forms.Label eMessage;
		private DevExpress.XtraEditors.ComboBoxEdit eMode;
		private DevExpress.XtraEditors.SimpleButton eSearch;
		private DevExpress.XtraEditors.ComboBoxEdit eTerm;
		private DevExpress.XtraEditors.SimpleButton eRefresh;
		private DevExpress.XtraEditors.SimpleButton eOK;
		private DevExpress.XtraEditors.SimpleButton eCancel;
		private System.ComponentModel.Container components = null;

		public SearchForm() {
			InitializeComponent();
		}
		void showMessage(string s) {
			eMessage.Text = s;
			eMessage.Visible = true;
		}

		public bool ShowDialog(Form caller, AxPond pond, AxTypeRef typeRef, string initialSearch, out AxFishRef fishRef, out bool refreshPressed) {
			fishRef = null;
			selectedRef = null;
			refreshPressed = false;

			this.typeRef = typeRef;
			eMode.SelectedIndex = 0;
			eMessage.Visible = false;
			eTerm.Properties.Items.Clear();
			// A non-empty initial term is put in the box here and searched by SearchForm_Shown.
			autoSearchFlag = initialSearch != null && initialSearch.Length > 0;
			if (autoSearchFlag)
				eTerm.Text = initialSearch;
			ActiveControl = eTerm;
			AcceptButton = eSearch;

			eMode.Properties.Items.Clear();
			// Only string fields offer partial matching; other fields offer Equals only.
			if (typeRef.SearchFieldInfo.ExtPrimitive == AxPrimitive.STRING) {
				eMode.Properties.Items.AddRange(new object[] {"Starts with", "Contains", "Equals"});
			} else {
				eMode.Properties.Items.Add("Equals");
			}
			// Index 0 is "Starts with" for string fields and "Equals" for all other fields.
			eMode.SelectedIndex = 0;


			// The window's close box also gives Cancel. A Retry result from Refresh still returns
			// true, with fishRef null, because selectedRef is only set together with an OK result.
			if (ShowDialog(caller) == DialogResult.Cancel) return false;
			if (DialogResult == DialogResult.Retry) refreshPressed = true;
			fishRef = selectedRef;

			return true;
		}
		private void eSearch_Click(object sender, System.EventArgs e) {
			// Equals, and every non-string field, keeps mode Equals.
			AxRefSearchMode mode = AxRefSearchMode.Equals;
			if (typeRef.SearchFieldInfo.ExtPrimitive == AxPrimitive.STRING) {
				if (eMode.SelectedIndex == 0) mode = AxRefSearchMode.StartsWith;
				else if (eMode.SelectedIndex == 1) mode = AxRefSearchMode.Contains;
			}

			try {
				List<AxFishRef> matches = typeRef.Search(eTerm.Text, mode);
				if (matches.Count == 0) {
					showMessage(NOMATCHMESSAGE);
				} else if (matches.Count >= AxTypeRef.MAXVISIBLE) {
					showMessage(EXCEEDMESSAGE);
				} else {
					showMessage("");
				}
				// The matches themselves become the dropdown items, so a picked EditValue is an
				// AxFishRef, which eOK_Click depends on.
				eTerm.Properties.Items.Clear();
				eTerm.Properties.Items.AddRange(matches.ToArray());
				eTerm.ShowPopup();
				// With matches, Enter now means OK; with none, it runs the search again.
				AcceptButton = matches.Count > 0 ? eOK : eSearch;
				Application.DoEvents();
				// DoEvents lets the opened popup handle pending messages before a Down key is sent
				// into the list.
				SendKeys.Send("{DOWN}");

			} catch (Exception ex) {
				// Search errors appear in the red message label and the dialog stays open.
				showMessage(ex.Message);
			}
	

		}
		/// <summary>
		/// Text typed by hand is not an AxFishRef, so nothing happens and the dialog stays open.
		/// </summary>
		private void eOK_Click(object sender, System.EventArgs e) {
			AxFishRef fishref = eTerm.EditValue as AxFishRef;
			if (fishref != null) {
				selectedRef = fishref;
				typeRef.AddFromSearch(fishref);
				DialogResult = DialogResult.OK;
			}
		}

		private void eTerm_CloseUp(object sender, DevExpress.XtraEditors.Controls.CloseUpEventArgs e) {
			autoAcceptFlag = true;
			AcceptButton = eSearch;
		}

		/// <summary>
		/// The flag is cleared after every value change, so only the first change after a popup
		/// closes triggers OK.
		/// </summary>
		private void eTerm_EditValueChanged(object sender, System.EventArgs e) {
			if (autoAcceptFlag) eOK_Click(this, EventArgs.Empty);
			autoAcceptFlag = false;
		}
		private void SearchForm_Shown(object sender, System.EventArgs e) {
			if (autoSearchFlag) eSearch_Click(null, null);
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.eMessage = new System.Windows.Forms.Label();
			this.eMode = new DevExpress.XtraEditors.ComboBoxEdit();
			this.eSearch = new DevExpress.XtraEditors.SimpleButton();
			this.eTerm = new DevExpress.XtraEditors.ComboBoxEdit();
			this.eRefresh = new DevExpress.XtraEditors.SimpleButton();
			this.eOK = new DevExpress.XtraEditors.SimpleButton();
			this.eCancel = new DevExpress.XtraEditors.SimpleButton();
			((System.ComponentModel.ISupportInitialize)(this.eMode.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eTerm.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// eMessage
			// 
			this.eMessage.AutoSize = true;
			this.eMessage.ForeColor = System.Drawing.Color.Red;
			this.eMessage.Location = new System.Drawing.Point(12, 9);
			this.eMessage.Name = "eMessage";
			this.eMessage.Size = new System.Drawing.Size(152, 13);
			this.eMessage.TabIndex = 0;
			this.eMessage.Text = EXCEEDMESSAGE;
			this.eMessage.Visible = false;
			// 
			// eMode
			// 
			this.eMode.EditValue = "comboBoxEdit1";
			this.eMode.Location = new System.Drawing.Point(13, 28);
			this.eMode.Name = "eMode";
			this.eMode.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
				new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.eMode.Properties.Items.AddRange(new object[] {
				"Starts with",
				"Contains",
				"Equals"});
			this.eMode.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			this.eMode.Size = new System.Drawing.Size(88, 20);
			this.eMode.TabIndex = 0;
			// 
			// eSearch
			// 
			this.eSearch.Location = new System.Drawing.Point(232, 24);
			this.eSearch.Name = "eSearch";
			this.eSearch.Size = new System.Drawing.Size(69, 23);
			this.eSearch.TabIndex = 2;
			this.eSearch.Text = "&Search";
			this.eSearch.Click += new System.EventHandler(this.eSearch_Click);
			// 
			// eTerm
			// 
			this.eTerm.EditValue = "";
			this.eTerm.Location = new System.Drawing.Point(107, 28);
			this.eTerm.Name = "eTerm";
			this.eTerm.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
				new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.eTerm.Properties.DropDownRows = 20;
			this.eTerm.Size = new System.Drawing.Size(119, 20);
			this.eTerm.TabIndex = 1;
			this.eTerm.EditValueChanged += new System.EventHandler(this.eTerm_EditValueChanged);
			this.eTerm.CloseUp += new DevExpress.XtraEditors.Controls.CloseUpEventHandler(this.eTerm_CloseUp);
			// 
			// eRefresh
			// 
			this.eRefresh.DialogResult = System.Windows.Forms.DialogResult.Retry;
			this.eRefresh.Location = new System.Drawing.Point(12, 83);
			this.eRefresh.Name = "eRefresh";
			this.eRefresh.Size = new System.Drawing.Size(109, 23);
			this.eRefresh.TabIndex = 3;
			this.eRefresh.Text = "&Refresh Choices";
			// 
			// eOK
			// 
			this.eOK.Location = new System.Drawing.Point(311, 24);
			this.eOK.Name = "eOK";
			this.eOK.Size = new System.Drawing.Size(69, 23);
			this.eOK.TabIndex = 5;
			this.eOK.Text = "&OK";
			this.eOK.Click += new System.EventHandler(this.eOK_Click);
			// 
			// eCancel
			// 
			this.eCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.eCancel.Location = new System.Drawing.Point(311, 53);
			this.eCancel.Name = "eCancel";
			this.eCancel.Size = new System.Drawing.Size(69, 23);
			this.eCancel.TabIndex = 6;
			this.eCancel.Text = "&Cancel";
			// 
			// SearchForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.eCancel;
			this.ClientSize = new System.Drawing.Size(387, 114);
			this.Controls.Add(this.eCancel);
			this.Controls.Add(this.eOK);
			this.Controls.Add(this.eRefresh);
			this.Controls.Add(this.eTerm);
			this.Controls.Add(this.eSearch);
			this.Controls.Add(this.eMode);
			this.Controls.Add(this.eMessage);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SearchForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Search";
			this.Shown += new System.EventHandler(this.SearchForm_Shown);
			((System.ComponentModel.ISupportInitialize)(this.eMode.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eTerm.Properties)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
