using System;
using System.Drawing;
using System.Windows.Forms;

namespace Alrivio.Forms
{
	/// <summary>
	/// Base of the small editing popups. The caller opens one with BeginSetup, fills its controls,
	/// then calls EndSetup to show it. There is no OK or Cancel: every edit is written straight
	/// into the caller's object. The popup closes on Escape or when another window takes the focus,
	/// unless that window is a dialog (e.g. one the popup itself opened).
	/// </summary>
	public class TransientToolFormBase : System.Windows.Forms.Form
	{
		/// <summary>
		/// The control that opened the popup, e.g. a TableDefPanel or a BandEditPanel.
		/// </summary>
		protected Control callingForm;

		/// <summary>
		/// True while code fills the controls, so change handlers do not write back into the
		/// caller's object.
		/// </summary>
		protected bool changedInCode = false;

		public TransientToolFormBase()
		{
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.KeyPreview = true;
		}

		/// <summary>
		/// Placed with its top-left corner at screenPoint. Controls filled after this call do not
		/// write back until EndSetup.
		/// </summary>
		public void BeginSetup(Control caller, Point screenPoint)
		{
			callingForm = caller;
			changedInCode = true;
			this.Location = screenPoint;
		}

		/// <summary>
		/// Shows the popup non-modally, owned by the caller's form so it stays in front of it.
		/// </summary>
		public void EndSetup()
		{
			changedInCode = false;
			if (callingForm != null && callingForm.FindForm() != null)
				this.Owner = callingForm.FindForm();
			this.Show();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.KeyCode == Keys.Escape)
			{
				e.Handled = true;
				this.Close();
			}
		}

		protected override void OnDeactivate(EventArgs e)
		{
			base.OnDeactivate(e);
			// Closing is left until the deactivation is over. By then a dialog opened from the
			// popup (e.g. a message or a chooser) is shown, and keeps the popup open.
			if (this.IsHandleCreated)
				this.BeginInvoke(new MethodInvoker(this.closeUnlessInDialog));
		}

		private void closeUnlessInDialog()
		{
			if (this.IsDisposed || this.OwnedForms.Length > 0)
				return;
			foreach (Form f in Application.OpenForms)
			{
				if (f.Modal && f.Visible)
					return;
			}
			this.Close();
		}
	}
}
