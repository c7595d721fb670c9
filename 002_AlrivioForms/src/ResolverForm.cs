/*
 * Modal dialog that lets the user fill in a parameter shed through a docked ResolverPanel, with OK
 * and Cancel buttons below it. The ShowDialog overload snapshots the parameters and may return
 * true without showing anything. Otherwise it sizes the form to fit the panel and copies the
 * snapshot back when the dialog is not accepted.
 */
namespace Alrivio.Forms
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	using Alrivio.Data;
	using Alrivio.Util;

	public class ResolverForm : System.Windows.Forms.Form
	{
		private Alrivio.Forms.ResolverPanel eRPanel;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button eOK;
		private System.Windows.Forms.Button eCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Snapshot of the parameters taken at the start of ShowDialog and copied back into the
		/// caller's shed when the dialog ends without OK.
		/// </summary>
		AxParameterShed backupPShed;

		public ResolverForm()
		{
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
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.eRPanel = new Alrivio.Forms.ResolverPanel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.eCancel = new System.Windows.Forms.Button();
			this.eOK = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// eRPanel
			// 
			this.eRPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.eRPanel.Location = new System.Drawing.Point(0, 0);
			this.eRPanel.Name = "eRPanel";
			this.eRPanel.Size = new System.Drawing.Size(642, 287);
			this.eRPanel.TabIndex = 0;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.eCancel);
			this.panel1.Controls.Add(this.eOK);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 239);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(642, 48);
			this.panel1.TabIndex = 1;
			// 
			// eCancel
			// 
			this.eCancel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.eCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.eCancel.Location = new System.Drawing.Point(554, 16);
			this.eCancel.Name = "eCancel";
			this.eCancel.Size = new System.Drawing.Size(75, 23);
			this.eCancel.TabIndex = 1;
			this.eCancel.Text = "&Cancel";
			this.eCancel.Click += new System.EventHandler(this.eCancel_Click);
			// 
			// eOK
			// 
			this.eOK.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.eOK.Location = new System.Drawing.Point(466, 16);
			this.eOK.Name = "eOK";
			this.eOK.Size = new System.Drawing.Size(75, 23);
			this.eOK.TabIndex = 0;
			this.eOK.Text = "&OK";
			this.eOK.Click += new System.EventHandler(this.eOK_Click);
			// 
			// ResolverForm
			// 
			this.AcceptButton = this.eOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.eCancel;
			this.ClientSize = new System.Drawing.Size(642, 287);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.eRPanel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ResolverForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Parameters";
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		public bool ShowDialog(AxParameterShed plist, IParamReferenceFinder referenceFinder, bool showResolved, bool canShortCircuit, AxPond mainPond)
		{
			backupPShed = new AxParameterShed();
			backupPShed.Add(plist, false, true);

			// Read before the panel is initialized, so the short-circuit test uses the state as it
			// was passed in.
			bool initiallyResolved = plist.IsResolved();
			this.eRPanel.Init(mainPond, plist, referenceFinder, showResolved);
			// With no visible parameters and no optional filters there is nothing to ask, so the
			// dialog is skipped and counted as accepted.
			if (this.eRPanel.VisibleParamCount == 0 && plist.OptionalFilters.Count == 0)
				return true;

			if (canShortCircuit)
			{
				if (initiallyResolved)
					return true;
			}

			// Panel's preferred height plus 48 for the button strip and 26 more; a BestHeight of
			// 200 gives a form height of 274.
			this.Height = eRPanel.BestHeight + 48 + 26;
			bool retval = this.ShowDialog() == DialogResult.OK;
			// Any result other than OK copies the snapshot back into plist.
			if (!retval)
				plist.Add(backupPShed, false, true);
			return retval;
		}

		private void eOK_Click(object sender, System.EventArgs e)
		{
			// focus needs to leave current control
			this.eOK.Focus();
			// A failed save keeps the dialog open with no result set.
			if (!eRPanel.SaveEntries())
				return;
			if (eRPanel.IsResolved)
				DialogResult = DialogResult.OK;
			else
				MessageForm.ShowOK(this, "Not all values have been entered.");
		}

		private void eCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}
	}
}
