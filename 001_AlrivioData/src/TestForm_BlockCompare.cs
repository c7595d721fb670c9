#region USING_DIRECTIVES
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using Alrivio.Local3;
using Alrivio.Data;
#endregion

namespace Alrivio.Data
{
	/// <summary>
	/// Summary description for Form_BlockCompare
	/// </summary>
	public class TestForm_BlockCompare : System.Windows.Forms.Form
	{
		// * Component Controls
		private System.Windows.Forms.Button			eCompare;
		private System.Windows.Forms.ListBox			eList;
		// Required designer variable.
		private System.ComponentModel.Container components = null;

		public TestForm_BlockCompare()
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
			// Managed objects are released only on explicit disposal, never from the finalizer.
			if( disposing )
			{
				// InitializeComponent never creates a Container, so components stays null.
				if(components != null)
				{
					components.Dispose();
				}
			}
			// The base form disposes eList and eCompare through its Controls collection.
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.eCompare = new System.Windows.Forms.Button();
			this.eList = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// eCompare
			// 
			this.eCompare.Location = new System.Drawing.Point(16, 16);
			this.eCompare.Name = "eCompare";
			this.eCompare.TabIndex = 0;
			this.eCompare.Text = "Compare";

			// 
			// eList
			// 
			this.eList.Location = new System.Drawing.Point(16, 48);
			this.eList.Name = "eList";
			this.eList.Size = new System.Drawing.Size(544, 290);
			this.eList.TabIndex = 1;

			// 
			// TestForm_BlockCompare
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(568, 349);
			this.Controls.Add(this.eList);
			this.Controls.Add(this.eCompare);
			this.Name = "TestForm_BlockCompare";
			this.Text = "TestForm_BlockCompare";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
