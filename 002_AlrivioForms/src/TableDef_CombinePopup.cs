using System;
using System.Windows.Forms;
using System.ComponentModel;
using DevExpress.XtraEditors;

namespace Alrivio.Forms
{
	/// <summary>
	/// Edits the combine (join) step that is current in the calling TableDefPanel: the link popup's
	/// boxes, with a check box for excluding unmatched master rows in place of the link's note. The
	/// casts require the caller to be that panel and its current step to be an AxCombineTableStep.
	/// </summary>
	public class TableDef_CombinePopup : TableDef_LinkPopup
	{
		internal DevExpress.XtraEditors.CheckEdit eExclude;

		public TableDef_CombinePopup()
		{
			this.eExclude = new DevExpress.XtraEditors.CheckEdit();
			((System.ComponentModel.ISupportInitialize)(this.eExclude.Properties)).BeginInit();
			this.label3.Visible = false;
			this.eExclude.Location = new System.Drawing.Point(8, 196);
			this.eExclude.Name = "eExclude";
			this.eExclude.Properties.Caption = "Exclude master rows that don\'t match any detail row";
			this.eExclude.Size = new System.Drawing.Size(400, 19);
			this.eExclude.TabIndex = 11;
			this.eExclude.CheckedChanged += new System.EventHandler(this.somethingChanged);
			this.ClientSize = new System.Drawing.Size(442, 224);
			this.Controls.Add(this.eExclude);
			this.Name = "TableDef_CombinePopup";
			this.Text = "Join Tables";
			((System.ComponentModel.ISupportInitialize)(this.eExclude.Properties)).EndInit();
		}

		/// <summary>
		/// Copies all three boxes and the check box into the step on every edit, then redraws the
		/// step. It is skipped while changedInCode is set, so values filled in by code are not
		/// written back.
		/// </summary>
		protected override void somethingChanged(object sender, System.EventArgs e)
		{
			if (changedInCode) return;
			TableDefPanel f = (TableDefPanel)callingForm;
			Alrivio.Data.AxCombineTableStep curStep = (Alrivio.Data.AxCombineTableStep)f.curStepDef;
			curStep.OtherTable = eOtherTable.Text;
			curStep.MyColumns = eMyColumns.Text;
			curStep.OtherColumns = eOtherColumns.Text;
			curStep.ExcludeNonMatchingLeft = eExclude.Checked;
			f.RefreshCurStep();
		}
	}
}
