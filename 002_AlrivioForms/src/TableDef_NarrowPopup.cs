#region Using directives

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Alrivio.Data;
#endregion

namespace Alrivio.Forms
{
	/// <summary>
	/// Popup for choosing and ordering the columns of a narrow-table step.
	/// </summary>
	public class TableDef_NarrowPopup : TransientToolFormBase
	{
		internal OrderedSubsetPanel eNames;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public TableDef_NarrowPopup()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.eNames = new OrderedSubsetPanel();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// eNames
			// 
			this.eNames.Location = new System.Drawing.Point(5, 6);
			this.eNames.Name = "eNames";
			this.eNames.SelectedItems = new object[0];
			this.eNames.Size = new System.Drawing.Size(567, 203);
			this.eNames.TabIndex = 0;
			this.eNames.Click += new System.EventHandler(this.eNames_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(5, 216);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(274, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "Chose columns to include, and drag to choose the order.";
			// 
			// TableDef_NarrowPopup
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(576, 232);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.eNames);
			this.Name = "TableDef_NarrowPopup";
			this.Text = "Choose Columns";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void eNames_Click(object sender, System.EventArgs e)
		{
			// Returns early while changedInCode is set, so only user clicks write back to the
			// step.
			if(changedInCode)
				return;

			// callingForm must be a TableDefPanel whose curStepDef is an AxNarrowTableStep; the
			// casts throw otherwise.
			TableDefPanel td = (TableDefPanel)callingForm;
			object [] selected = eNames.SelectedItems;
			System.Collections.Generic.List<string> selectedString = new System.Collections.Generic.List<string>(selected.Length);
			// Every selected item must be a string, and the selection order becomes the column
			// order.
			foreach(string x in selected)
				selectedString.Add(x);

			((AxNarrowTableStep)td.curStepDef).Columns = selectedString;
			td.RefreshCurStep();
		}
    }
}
