/*
 * Dialog for picking one or more column names and building new cells from them. A caller uses the
 * ShowDialog(caller, names, labelsAbove) overload and, when it returns true, reads DataToInsert
 * along with the prompt, data and orientation choices. The Insert button sets an OK result only
 * when at least one column is selected. Cancel and Escape close it with Cancel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Alrivio.Forms
{
	public class InsertDataCellForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListBox eColumns;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.RadioButton eLeftToRight;
		private System.Windows.Forms.RadioButton eTopToBottom;
		private System.Windows.Forms.CheckBox eAutoPrompt;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button eInsertData;
		private System.Windows.Forms.CheckBox eInsData;
		private System.Windows.Forms.Button eCancel;
		private System.ComponentModel.Container components = null;

		public InsertDataCellForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.eInsData = new System.Windows.Forms.CheckBox();
			this.eInsertData = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.eAutoPrompt = new System.Windows.Forms.CheckBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.eTopToBottom = new System.Windows.Forms.RadioButton();
			this.eLeftToRight = new System.Windows.Forms.RadioButton();
			this.eColumns = new System.Windows.Forms.ListBox();
			this.eCancel = new System.Windows.Forms.Button();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// eInsData
			// 
			this.eInsData.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
			this.eInsData.Checked = true;
			this.eInsData.CheckState = System.Windows.Forms.CheckState.Checked;
			this.eInsData.Location = new System.Drawing.Point(220, 154);
			this.eInsData.Name = "eInsData";
			this.eInsData.Size = new System.Drawing.Size(144, 24);
			this.eInsData.TabIndex = 2;
			this.eInsData.Text = "Insert &data cells";
			// 
			// eInsertData
			// 
			this.eInsertData.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.eInsertData.Location = new System.Drawing.Point(225, 211);
			this.eInsertData.Name = "eInsertData";
			this.eInsertData.Size = new System.Drawing.Size(128, 23);
			this.eInsertData.TabIndex = 4;
			this.eInsertData.Text = "&Insert Data/Prompts";
			this.eInsertData.Click += new System.EventHandler(this.eInsertData_Click);
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 138);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(141, 13);
			this.label1.TabIndex = 3;
			this.label1.Text = "Shift/Ctrl-Click to multi-select";
			// 
			// eAutoPrompt
			// 
			this.eAutoPrompt.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
			this.eAutoPrompt.Checked = true;
			this.eAutoPrompt.CheckState = System.Windows.Forms.CheckState.Checked;
			this.eAutoPrompt.Location = new System.Drawing.Point(220, 178);
			this.eAutoPrompt.Name = "eAutoPrompt";
			this.eAutoPrompt.Size = new System.Drawing.Size(144, 24);
			this.eAutoPrompt.TabIndex = 3;
			this.eAutoPrompt.Text = "Insert &prompt cells";
			// 
			// groupBox3
			// 
			this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
			this.groupBox3.Controls.Add(this.eTopToBottom);
			this.groupBox3.Controls.Add(this.eLeftToRight);
			this.groupBox3.Location = new System.Drawing.Point(12, 162);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(200, 72);
			this.groupBox3.TabIndex = 1;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Orientation";
			// 
			// eTopToBottom
			// 
			this.eTopToBottom.Location = new System.Drawing.Point(8, 40);
			this.eTopToBottom.Name = "eTopToBottom";
			this.eTopToBottom.Size = new System.Drawing.Size(184, 24);
			this.eTopToBottom.TabIndex = 1;
			this.eTopToBottom.Text = "Top to bottom (prompts &left)";
			// 
			// eLeftToRight
			// 
			this.eLeftToRight.Location = new System.Drawing.Point(8, 16);
			this.eLeftToRight.Name = "eLeftToRight";
			this.eLeftToRight.Size = new System.Drawing.Size(184, 24);
			this.eLeftToRight.TabIndex = 0;
			this.eLeftToRight.Text = "Left to right (prompts &above)";
			// 
			// eColumns
			// 
			this.eColumns.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.eColumns.Location = new System.Drawing.Point(12, 12);
			this.eColumns.Name = "eColumns";
			this.eColumns.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.eColumns.Size = new System.Drawing.Size(430, 121);
			this.eColumns.TabIndex = 0;
			// 
			// eCancel
			// 
			this.eCancel.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.eCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.eCancel.Location = new System.Drawing.Point(359, 211);
			this.eCancel.Name = "eCancel";
			this.eCancel.Size = new System.Drawing.Size(83, 23);
			this.eCancel.TabIndex = 6;
			this.eCancel.Text = "Cancel";
			// 
			// InsertDataCellForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.eCancel;
			this.ClientSize = new System.Drawing.Size(454, 239);
			this.Controls.Add(this.eInsData);
			this.Controls.Add(this.eCancel);
			this.Controls.Add(this.eInsertData);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.eColumns);
			this.Controls.Add(this.eAutoPrompt);
			this.Controls.Add(this.groupBox3);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InsertDataCellForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "New Cell";
			this.groupBox3.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		
		/// <summary>
		/// Stays null unless Insert is clicked with a selection, and is reset each time the dialog
		/// is shown, so an earlier run's cells never leak into a cancelled one.
		/// </summary>
		private CellData[] dataToInsert = null;
		
		// - return false if user did not select anything
		public bool ShowDialog(Form caller, string[] availColumnNames, bool labelsAbove)
		{
			dataToInsert = null;

			eColumns.Items.Clear();
			if (availColumnNames != null)
				eColumns.Items.AddRange(availColumnNames);

			// The two radio buttons are set together so exactly one starts checked, matching the
			// caller's orientation.
			eLeftToRight.Checked = labelsAbove;
			eTopToBottom.Checked = !eLeftToRight.Checked;

			// True only when eInsertData_Click set an OK result. Cancel, Escape or closing the
			// window give false.
			DialogResult dr = ShowDialog(caller);
			return (dr == DialogResult.OK);
		}

		public CellData[] DataToInsert
		{
			get { return dataToInsert; }
		}

		public bool DoInsertPrompts
		{
			get { return eAutoPrompt.Checked; }
		}

		public bool DoInsertData
		{
			get { return eInsData.Checked; }
		}

		public bool LabelsAbove
		{
			get	{ return eLeftToRight.Checked; }
		}

		private void eInsertData_Click(object sender, System.EventArgs e)
		{
			int cc = eColumns.SelectedItems.Count;
			// With nothing selected the click does nothing and the dialog stays open.
			if (cc == 0)
				return;
			
			dataToInsert = new CellData[cc];
			for (int i = 0; i < cc; i++)
			{
				CellData cell = new CellData();
				// Cells follow the list's selection order, one per selected column, and each gets
				// a fixed width of 120.
				cell.Col = eColumns.SelectedItems[i].ToString();
				cell.Width = 120;

				dataToInsert[i] = cell;
			}
			
			// Setting DialogResult on a modal form closes it.
			DialogResult = DialogResult.OK;
		}
	}
}
