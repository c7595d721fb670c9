/*
 * Lets the user list, add, edit and delete the parameters held in an AxParameterShed. Init stores
 * the shed, gathers the type names offered to ParamDefForm and fills the list view. Each button
 * handler then changes the shed, rebuilds the whole list from it and raises Changed. Init must run
 * before any button is used, since the handlers and buildList read the shed it sets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Alrivio.Util;
using Alrivio.Data;

namespace Alrivio.Forms
{
	public class ParamListPanel : UserControl
	{
		private Button eAdd;
		private Button eEdit;
		private Button eDelete;
		private ListView eParams;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private ColumnHeader columnHeader3;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private Container components = null;

		private AxParameterShed pShed;
		private string[] typeNames;
		private string[] displayTypeNames;

		public ParamListPanel()
		{
			// This call is required by the Windows.Forms Designer.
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.eAdd = new System.Windows.Forms.Button();
			this.eEdit = new System.Windows.Forms.Button();
			this.eDelete = new System.Windows.Forms.Button();
			this.eParams = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// eAdd
			// 
			this.eAdd.Anchor = ((AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
			this.eAdd.Location = new System.Drawing.Point(8, 152);
			this.eAdd.Name = "eAdd";
			this.eAdd.TabIndex = 1;
			this.eAdd.Text = "Add";
			this.eAdd.Click += new System.EventHandler(this.eAdd_Click);
			// 
			// eEdit
			// 
			this.eEdit.Anchor = ((AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
			this.eEdit.Location = new System.Drawing.Point(88, 152);
			this.eEdit.Name = "eEdit";
			this.eEdit.TabIndex = 2;
			this.eEdit.Text = "Edit";
			this.eEdit.Click += new System.EventHandler(this.eEdit_Click);
			// 
			// eDelete
			// 
			this.eDelete.Anchor = ((AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
			this.eDelete.Location = new System.Drawing.Point(168, 152);
			this.eDelete.Name = "eDelete";
			this.eDelete.TabIndex = 3;
			this.eDelete.Text = "Delete";
			this.eDelete.Click += new System.EventHandler(this.eDelete_Click);
			// 
			// eParams
			// 
			this.eParams.Anchor = ((AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom));
			this.eParams.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.columnHeader1, 
            this.columnHeader2, this.columnHeader3 });
			this.eParams.Location = new System.Drawing.Point(8, 8);
			this.eParams.Name = "eParams";
			this.eParams.Size = new System.Drawing.Size(328, 136);
			this.eParams.TabIndex = 4;
			this.eParams.View = System.Windows.Forms.View.Details;
			this.eParams.DoubleClick += new System.EventHandler(this.eEdit_Click);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Name";
			this.columnHeader1.Width = 122;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Type";
			this.columnHeader2.Width = 110;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Prompt";
			this.columnHeader3.Width = 195;
			// 
			// ParamListPanel
			// 
			this.Controls.Add(this.eParams);
			this.Controls.Add(this.eDelete);
			this.Controls.Add(this.eEdit);
			this.Controls.Add(this.eAdd);
			this.Name = "ParamListPanel";
			this.Size = new System.Drawing.Size(344, 184);
			this.ResumeLayout(false);
		}
		#endregion

		public event EventHandler Changed;

		/// <summary>
		/// typeNames holds the primitive descriptions followed by every type name in the pond.
		/// displayTypeNames holds one "axisid.TypeName" entry per display type of each linked pond,
		/// and axis IDs whose linked pond is null add nothing.
		/// </summary>
		public void Init(AxParameterShed p, AxPond pond)
		{
			pShed = p;
			List<string> types = new List<string>();
			types.AddRange(AxUtil.PRIMITIVE_DESCRIPTION);
			types.AddRange(pond.GetAllTypeNames());
			typeNames = types.ToArray();

			List<string> dispTypes = new List<string>();
			foreach (string axisid in pond.LinkedPonds.GetLinkedAxisIDs(false, true))
			{
				AxPond linkPond = pond.GetLinkedPond(axisid);

				if (linkPond != null)
				{
					foreach (string linkTypeName in linkPond.DisplayTypes.GetNames())
					{
						dispTypes.Add(axisid + "." + linkTypeName);
					}
				}
			}
			displayTypeNames = dispTypes.ToArray();

			buildList();
		}

		protected void onChanged()
		{
			if (Changed != null)
				Changed(this, EventArgs.Empty);
		}

		/// <summary>
		/// Rebuilds every row from the shed. A reference parameter shows its RefAxisType in place
		/// of the primitive, so a multiple reference loses the "(multi)" suffix.
		/// </summary>
		void buildList()
		{
			eParams.Items.Clear();
			foreach (string name in pShed.GetNames())
			{
				AxParameter p = pShed.Get(name, true);
				string typeName = p.Primitive.ToString();
				if (p.IsMultiple)
				{
					typeName += "(multi)";
				}
				if (p.IsReference)
				{
					typeName = p.RefAxisType;
				}
				ListViewItem li = new ListViewItem(new string[] {
                    name, typeName, p.Prompt });
				eParams.Items.Add(li);
			}
		}

		string getFocusedName()
		{
			if (eParams.FocusedItem == null)
				return null;
			else
				return eParams.FocusedItem.Text;
		}

		/// <summary>
		/// Also runs on a double-click in the list. The old entry is removed by its name before the
		/// edited parameter is added, so a renamed parameter replaces the old one rather than
		/// sitting beside it. A cancelled dialog leaves the shed unchanged.
		/// </summary>
		private void eEdit_Click(object sender, EventArgs e)
		{
			string name = getFocusedName();
			AxParameter p = pShed.Get(name, false);
			if (p == null)
				return;

			if (name == null)
				return;

			p = ParamDefForm.Execute(p, typeNames, displayTypeNames);
			if (p == null)
				return;

			pShed.Remove(name);
			pShed.Add(p, false, true);
			buildList();
			onChanged();
		}

		private void eAdd_Click(object sender, EventArgs e)
		{
			AxParameter p = ParamDefForm.Execute(null, typeNames, displayTypeNames);
			if (p == null)
				return;

			pShed.Add(p, false, true);
			buildList();
			onChanged();
		}

		private void eDelete_Click(object sender, EventArgs e)
		{
			String name = getFocusedName();
			if (name == null)
				return;

			pShed.Remove(name);
			buildList();
			onChanged();
		}
	}
}
