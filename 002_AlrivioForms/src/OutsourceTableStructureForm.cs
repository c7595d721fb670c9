/*
 * Shows an outsource nut's table hierarchy as a tree and lets the user open a columns dialog for
 * the selected table. ShowDialog(onut) builds the tree from the top table, marks the nut dirty,
 * then shows the form modally.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Alrivio.Forms
{
	/// <summary>
	/// Summary description for OutsourceTableStructureForm.
	/// </summary>
	public class OutsourceTableStructureForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TreeView eTree;
		private System.Windows.Forms.Button eCols;
		private System.Windows.Forms.Button button1;

		public OutsourceTableStructureForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public void ShowDialog(OutsourceNut onut)
		{
			addToTree(this.eTree.Nodes, onut.TopTable);
			eTree.ExpandAll();

			// The nut is marked dirty before showing, whether or not any columns end up edited.
			onut.SetDirty(); // XML changes (but doesn't know it!) 
			ShowDialog();
		}

		/// <summary>
		/// Each node's Tag holds its table, which eCols_Click reads back; recursion stops where
		/// ChildTables is null.
		/// </summary>
		private void addToTree(TreeNodeCollection coll, OutsourceTable ot)
		{
			TreeNode node = new TreeNode(ot.TableName);
			node.Tag      = ot;
			coll.Add(node);

			if (ot.ChildTables != null)
			{
				foreach (OutsourceTable child in ot.ChildTables)
				{
					addToTree(node.Nodes, child);
				}
			}
		}


		private void eCols_Click(object sender, System.EventArgs e)
		{
			// With no node selected, the click does nothing.
			if (this.eTree.SelectedNode == null)
				return;

			OutsourceTable table = (OutsourceTable) this.eTree.SelectedNode.Tag;
			
			using (OutsourceColumnsForm form = new OutsourceColumnsForm())
			{
				// Passed by ref, so the columns dialog can replace the table's Columns field
				// itself.
				form.ShowDialog(ref table.Columns);
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.eTree = new System.Windows.Forms.TreeView();
			this.eCols = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// eTree
			// 
			this.eTree.Location = new System.Drawing.Point(2, 3);
			this.eTree.Name = "eTree";
			this.eTree.Size = new System.Drawing.Size(215, 229);
			this.eTree.TabIndex = 0;
			// 
			// eCols
			// 
			this.eCols.Location = new System.Drawing.Point(224, 13);
			this.eCols.Name = "eCols";
			this.eCols.Size = new System.Drawing.Size(75, 23);
			this.eCols.TabIndex = 1;
			this.eCols.Text = "&Columns...";
			this.eCols.UseVisualStyleBackColor = true;
			this.eCols.Click += new System.EventHandler(this.eCols_Click);
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.Location = new System.Drawing.Point(224, 201);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 2;
			this.button1.Text = "Close";
			this.button1.UseVisualStyleBackColor = true;
			// 
			// OutsourceTableStructureForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(306, 236);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.eCols);
			this.Controls.Add(this.eTree);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OutsourceTableStructureForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Table Structure";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
