using System;
using System.Drawing;
using System.Windows.Forms;
using Alrivio.Util;

namespace Alrivio.Forms
{
	/// <summary>
	/// A small window that shows how far a long task has got. It is shown non-modally with
	/// SetupAndShow, fed through IProgressVisualizer.ShowProgress by the task (often a library
	/// routine), and closed with Finish. It is not reused after Finish.
	/// </summary>
	public class ProgressForm : System.Windows.Forms.Form, IProgressVisualizer
	{
		private System.Windows.Forms.Label eCaption;
		private System.Windows.Forms.ProgressBar eBar;
		private System.Windows.Forms.Label eLog;
		private System.ComponentModel.Container components = null;
		private string valuePrefix;

		public ProgressForm()
		{
			InitializeComponent();
		}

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

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.eCaption = new System.Windows.Forms.Label();
			this.eBar = new System.Windows.Forms.ProgressBar();
			this.eLog = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// eCaption
			// 
			this.eCaption.Location = new System.Drawing.Point(12, 9);
			this.eCaption.Name = "eCaption";
			this.eCaption.Size = new System.Drawing.Size(296, 16);
			this.eCaption.TabIndex = 0;
			// 
			// eBar
			// 
			this.eBar.Location = new System.Drawing.Point(12, 28);
			this.eBar.Maximum = 1000;
			this.eBar.Name = "eBar";
			this.eBar.Size = new System.Drawing.Size(296, 18);
			this.eBar.TabIndex = 1;
			// 
			// eLog
			// 
			this.eLog.Location = new System.Drawing.Point(12, 50);
			this.eLog.Name = "eLog";
			this.eLog.Size = new System.Drawing.Size(296, 16);
			this.eLog.TabIndex = 2;
			this.eLog.Visible = false;
			// 
			// ProgressForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(320, 72);
			this.ControlBox = false;
			this.Controls.Add(this.eLog);
			this.Controls.Add(this.eBar);
			this.Controls.Add(this.eCaption);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "ProgressForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Shows the window without blocking the caller.
		/// </summary>
		/// <param name="owner">window to stay in front of; may be null</param>
		/// <param name="caption">what is being done, e.g. "Saving"</param>
		/// <param name="valuePrefix">put before the value shown with each step, e.g. "Number sent: "; may be null</param>
		/// <param name="showLog">whether log texts sent with the steps are shown</param>
		/// <param name="topMost">whether the window stays above all others</param>
		public void SetupAndShow(Form owner, string caption, string valuePrefix, bool showLog, bool topMost)
		{
			this.valuePrefix = valuePrefix;
			this.Text = caption;
			eCaption.Text = caption;
			eLog.Visible = showLog;
			this.TopMost = topMost;
			if (owner != null)
				this.Owner = owner;
			this.Show();
			this.Refresh();
		}

		/// <summary>
		/// frac runs from 0 to 1. The value, when given, follows the caption; the log text, when
		/// given, replaces the last one. The window is redrawn at once, because the task keeps the
		/// message loop busy.
		/// </summary>
		public void ShowProgress(double frac, string displayValue, string logText)
		{
			if (this.IsDisposed)
				return;
			eBar.Value = (int)(Math.Max(0, Math.Min(1, frac)) * eBar.Maximum);
			if (displayValue != null)
				eCaption.Text = this.Text + " - " + valuePrefix + displayValue;
			if (logText != null)
				eLog.Text = logText;
			this.Refresh();
		}

		/// <summary>
		/// Closes the window.
		/// </summary>
		public void Finish()
		{
			this.Close();
			this.Dispose();
		}
	}
}
