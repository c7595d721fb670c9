/*
 * A modal form that sends one email per row of a DataTable. ShowDialog must run first: it stores
 * the table, the TextMerger, the recipient column name and the help sink in fields, loads the
 * sender, server and login settings from an ini file, and previews the merged text of the first
 * current row. eSend_Click then walks the rows, builds each message through tm.Build and
 * splitSubject, and sends it with an SmtpClient from createSmtpClient. Failures pause the run with
 * a choice to retry, skip or cancel. The ini settings are written back when the dialog closes,
 * whatever the result.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;

namespace Alrivio.Forms {
	public class BulkEmailForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox eFrom;
		private System.Windows.Forms.TextBox eHost;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label eSubject;
		private System.Windows.Forms.TextBox ePreview;
		private System.Windows.Forms.Button eSend;
		private System.Windows.Forms.Button eCancel;
		private System.Windows.Forms.CheckBox eAttachCheck;
		private System.Windows.Forms.Label eAttachPath;
		private HelpButton eHelp;
        private System.Windows.Forms.TextBox eUser;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox ePassword;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox eDoLogin;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.CheckBox eSSL;

		/// <summary>
		/// These four fields are set only by ShowDialog, and eSend_Click and eHelp_Click read them,
		/// so the form must be opened through that overload.
		/// </summary>
		System.Data.DataTable dt;
		TextMerger tm;
		string toColumnName;
        IHelpProvider hintSink;
		protected override void Dispose(bool disposing) {
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#region Windows Form Designer generated code
		private void InitializeComponent() {
            this.label1 = new System.Windows.Forms.Label();
            this.eFrom = new System.Windows.Forms.TextBox();
            this.eHost = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.eSubject = new System.Windows.Forms.Label();
            this.ePreview = new System.Windows.Forms.TextBox();
            this.eSend = new System.Windows.Forms.Button();
            this.eCancel = new System.Windows.Forms.Button();
            this.eAttachCheck = new System.Windows.Forms.CheckBox();
            this.eAttachPath = new System.Windows.Forms.Label();
            this.eHelp = new Alrivio.Forms.HelpButton();
            this.eUser = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.ePassword = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.eDoLogin = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.eSSL = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(70, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "From address";
            // 
            // eFrom
            // 
            this.eFrom.Location = new System.Drawing.Point(128, 10);
            this.eFrom.Name = "eFrom";
            this.eFrom.Size = new System.Drawing.Size(173, 20);
            this.eFrom.TabIndex = 0;
            // 
            // eHost
            // 
            this.eHost.Location = new System.Drawing.Point(128, 36);
            this.eHost.Name = "eHost";
            this.eHost.Size = new System.Drawing.Size(173, 20);
            this.eHost.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 39);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(103, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Outgoing mail server";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.eSubject);
            this.groupBox1.Controls.Add(this.ePreview);
            this.groupBox1.Location = new System.Drawing.Point(16, 142);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(578, 184);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Preview";
            // 
            // eSubject
            // 
            this.eSubject.AutoSize = true;
            this.eSubject.Location = new System.Drawing.Point(7, 18);
            this.eSubject.Name = "eSubject";
            this.eSubject.Size = new System.Drawing.Size(46, 13);
            this.eSubject.TabIndex = 1;
            this.eSubject.Text = "Subject:";
            // 
            // ePreview
            // 
            this.ePreview.Location = new System.Drawing.Point(6, 36);
            this.ePreview.Multiline = true;
            this.ePreview.Name = "ePreview";
            this.ePreview.ReadOnly = true;
            this.ePreview.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.ePreview.Size = new System.Drawing.Size(566, 142);
            this.ePreview.TabIndex = 0;
            // 
            // eSend
            // 
            this.eSend.Location = new System.Drawing.Point(398, 332);
            this.eSend.Name = "eSend";
            this.eSend.Size = new System.Drawing.Size(115, 23);
            this.eSend.TabIndex = 7;
            this.eSend.Text = "&Send All Emails";
            this.eSend.UseVisualStyleBackColor = true;
            this.eSend.Click += new System.EventHandler(this.eSend_Click);
            // 
            // eCancel
            // 
            this.eCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.eCancel.Location = new System.Drawing.Point(519, 332);
            this.eCancel.Name = "eCancel";
            this.eCancel.Size = new System.Drawing.Size(75, 23);
            this.eCancel.TabIndex = 8;
            this.eCancel.Text = "Cancel";
            this.eCancel.UseVisualStyleBackColor = true;
            // 
            // eAttachCheck
            // 
            this.eAttachCheck.AutoSize = true;
            this.eAttachCheck.Location = new System.Drawing.Point(337, 35);
            this.eAttachCheck.Name = "eAttachCheck";
            this.eAttachCheck.Size = new System.Drawing.Size(117, 17);
            this.eAttachCheck.TabIndex = 4;
            this.eAttachCheck.Text = "Include attachment";
            this.eAttachCheck.UseVisualStyleBackColor = true;
            this.eAttachCheck.CheckedChanged += new System.EventHandler(this.eAttachCheck_CheckedChanged);
            // 
            // eAttachPath
            // 
            this.eAttachPath.AutoSize = true;
            this.eAttachPath.ForeColor = System.Drawing.Color.Brown;
            this.eAttachPath.Location = new System.Drawing.Point(358, 53);
            this.eAttachPath.Name = "eAttachPath";
            this.eAttachPath.Size = new System.Drawing.Size(75, 13);
            this.eAttachPath.TabIndex = 9;
            this.eAttachPath.Text = "c:\\something..";
            // 
            // eHelp
            // 
            this.eHelp.AutoSize = true;
            this.eHelp.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.eHelp.Location = new System.Drawing.Point(3, 334);
            this.eHelp.Name = "eHelp";
            this.eHelp.Size = new System.Drawing.Size(24, 21);
            this.eHelp.TabIndex = 6;
            this.eHelp.Click += new System.EventHandler(this.eHelp_Click);
            // 
            // eUser
            // 
            this.eUser.Location = new System.Drawing.Point(112, 19);
            this.eUser.Name = "eUser";
            this.eUser.Size = new System.Drawing.Size(173, 20);
            this.eUser.TabIndex = 0;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 22);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(58, 13);
            this.label3.TabIndex = 20;
            this.label3.Text = "User name";
            // 
            // ePassword
            // 
            this.ePassword.Location = new System.Drawing.Point(112, 45);
            this.ePassword.Name = "ePassword";
            this.ePassword.PasswordChar = '-';
            this.ePassword.Size = new System.Drawing.Size(173, 20);
            this.ePassword.TabIndex = 1;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 48);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(53, 13);
            this.label4.TabIndex = 22;
            this.label4.Text = "Password";
            // 
            // eDoLogin
            // 
            this.eDoLogin.AutoSize = true;
            this.eDoLogin.Location = new System.Drawing.Point(6, 0);
            this.eDoLogin.Name = "eDoLogin";
            this.eDoLogin.Size = new System.Drawing.Size(120, 17);
            this.eDoLogin.TabIndex = 23;
            this.eDoLogin.Text = "Log in to mail server";
            this.eDoLogin.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.ePassword);
            this.groupBox2.Controls.Add(this.eDoLogin);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.eUser);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Location = new System.Drawing.Point(16, 62);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(309, 74);
            this.groupBox2.TabIndex = 2;
            this.groupBox2.TabStop = false;
            // 
            // eSSL
            // 
            this.eSSL.AutoSize = true;
            this.eSSL.Location = new System.Drawing.Point(337, 12);
            this.eSSL.Name = "eSSL";
            this.eSSL.Size = new System.Drawing.Size(107, 17);
            this.eSSL.TabIndex = 3;
            this.eSSL.Text = "Use SSL security";
            this.eSSL.UseVisualStyleBackColor = true;
            // 
            // BulkEmailForm
            // 
            this.AcceptButton = this.eSend;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.eCancel;
            this.ClientSize = new System.Drawing.Size(606, 361);
            this.Controls.Add(this.eSSL);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.eHelp);
            this.Controls.Add(this.eAttachPath);
            this.Controls.Add(this.eAttachCheck);
            this.Controls.Add(this.eCancel);
            this.Controls.Add(this.eSend);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.eHost);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.eFrom);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BulkEmailForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Bulk Email";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
		public BulkEmailForm() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public bool ShowDialog(Form caller, System.Data.DataTable dt, TextMerger tm, string toColumnName, IHelpProvider hintSink) {
			this.dt = dt;
			this.tm = tm;
			this.toColumnName = toColumnName;
			this.hintSink = hintSink;
			eAttachPath.Text = "";

			// A null or empty table shows a message and returns true without opening the form. A
			// missing recipient column returns false.
			if(dt==null || dt.Rows.Count==0) {
				MessageForm.ShowOK("There are no addresses to send email to.");
				return true;
			}
			if(dt.Columns[toColumnName]==null) {
				MessageForm.ShowOK("The table does not contain the recipient column: "+toColumnName);
				return false;
			}
			Alrivio.Util.IniFile ini = new Alrivio.Util.IniFile("AxisbaseEmail.ini");
			eFrom.Text = ini.GetString("from");
			eHost.Text = ini.GetString("smtp");
			eSSL.Checked = ini.GetString("ssl")=="Y";
			eDoLogin.Checked = ini.GetString("dologin")=="Y";
			eUser.Text = ini.GetString("user");
			ePassword.Text = ini.GetString("password");
			System.Data.DataRow first = null;
			// The CurrentRows filter leaves out deleted rows, so the preview uses the first row
			// that will actually be sent.
			foreach(System.Data.DataRow dr in dt.Select(null,null,DataViewRowState.CurrentRows)) {
				first = dr;
				break;
			}
			// If every row is deleted, the preview shows "No data" and splitSubject leaves it as
			// the body with an empty subject.
			string buff = first!=null ? tm.Build(first) : "No data";
			string subj = splitSubject(ref buff);
			eSubject.Text = "Subject: "+subj;
			ePreview.Text = buff;
			// Only eSend_Click sets DialogResult.OK, so itsOK is true only after a send run
			// reaches its end.
			bool itsOK = ShowDialog(caller)==DialogResult.OK;
			// These settings are saved on OK and on Cancel alike, so edits made in the form
			// persist either way.
			ini.Set("from",eFrom.Text);
			ini.Set("smtp",eHost.Text);
			ini.Set("ssl",eSSL.Checked ? "Y" : "N");
			ini.Set("dologin",eDoLogin.Checked ? "Y" : "N");
			ini.Set("user",eUser.Text);
			ini.Set("password",ePassword.Text);
			ini.SaveConfigFile();
			return itsOK;
		}
		/// <summary>
		/// The first line up to CRLF or LF becomes the subject and the rest stays as the body.
		/// "Hi\r\nText" gives subject "Hi" and body "Text". With no line break the subject is empty
		/// and the body is unchanged.
		/// </summary>
		string splitSubject(ref string whole) {
			int ix = whole.IndexOf("\n");
			if(ix<0)
				return "";
			string subj = whole.Substring(0,ix).TrimEnd('\r');
			whole = whole.Substring(ix+1);
			return subj;
		}
		/// <summary>
		/// The server box takes "host" or "host:port"; SmtpClient itself does not read a port from
		/// the host name.
		/// </summary>
		private SmtpClient createSmtpClient() {
			// "host:25" gives host "host" and port 25. Text with no colon, or with two or more
			// colons, goes whole to the host-only constructor. A non-numeric port makes int.Parse
			// throw.
			string[] hostPort = eHost.Text.Split(':');
			SmtpClient sc = hostPort.Length==2 ? new SmtpClient(hostPort[0],int.Parse(hostPort[1])) : new SmtpClient(eHost.Text);
			if(eDoLogin.Checked)
				sc.Credentials = new System.Net.NetworkCredential(eUser.Text,ePassword.Text);
			sc.EnableSsl = eSSL.Checked;
			return sc;
		}
		private void eSend_Click(object sender, System.EventArgs e) {
			SmtpClient sc = null;
			// nRows counts deleted rows too, so the progress fraction can stay below 1 when rows
			// have been deleted.
			int nRows = dt.Rows.Count;
			int cc = 0;
			ProgressForm pform = new ProgressForm();
			pform.SetupAndShow(this,"Sending email","Number sent: ",false,true);
			try {
				foreach(System.Data.DataRow dr in dt.Rows) {
					if(dr.RowState==System.Data.DataRowState.Deleted)
						continue;
					// A new client is made whenever the sent count is a multiple of 5: at 0, 5, 10
					// and so on. A skipped row leaves cc unchanged, so the next row makes a fresh
					// client again.
					if(cc%5==0) {
						sc = createSmtpClient();
					}
					bool skip = false;
					// The message is rebuilt on each pass, so a retry resends the same row from
					// scratch.
					while(true) {
						string whole = tm.Build(dr);
						string subj = splitSubject(ref whole);
						try {
							using(var mm = new MailMessage(eFrom.Text,dr[toColumnName].ToString(),subj,whole)) {
								if(eAttachCheck.Checked) {
									var at = new Attachment(eAttachPath.Text);
									mm.Attachments.Add(at);
								}
								sc.Send(mm);
							}
							break;
						}
						catch(Exception ex) {
							pform.Finish();
							string msg = ex.Message;
							if(ex.InnerException!=null)
								msg+="; "+ex.InnerException.Message;
							msg = msg+". "+cc+" were sent so far.";
							// Button index 0 retries, 1 skips the row and 2 cancels. Cancel
							// returns without setting DialogResult, so the form stays open.
							int ret = MessageForm.Show(msg,new string[]{"Try Again","Skip This and Continue",MessageForm.CANCEL},0,2,"bulk email",ex);
							if(ret==2)
								return;
							// The progress form was closed to show the message, so it is reopened,
							// and the client is recreated before the retry or the skip.
							pform = new ProgressForm();
							pform.SetupAndShow(this,"Sending email","Number sent: ",false,true);
							sc = createSmtpClient();
							if(ret==0)
								continue;
							if(ret==1)
								skip = true;
							break;
						}
					}
					if(skip)
						continue;
					cc++;
					pform.ShowProgress(((double)cc)/((double)nRows),null,null);
				} // for each row
			}
			finally {
				pform.Finish();
			}
			// After the loop, setting DialogResult closes the form with OK.
			MessageForm.ShowOK(cc+" emails sent.");
			DialogResult = DialogResult.OK;
		}

		private void eAttachCheck_CheckedChanged(object sender, System.EventArgs e)
		{
			// Cancelling the file dialog unchecks the box. That fires this handler again, which
			// clears the path label.
			if(eAttachCheck.Checked) {
				System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
				if(ofd.ShowDialog(this)==DialogResult.OK) {
					eAttachPath.Text = ofd.FileName;
				}
				else
					eAttachCheck.Checked = false;
			}
			else
				eAttachPath.Text = "";
		}
		private void eHelp_Click(object sender, EventArgs e) {
			if(this.hintSink!=null) {
				this.hintSink.HelpProvider_GetHelp("bulk email",null);
			}
		}

	} // class BulkEmailForm
}
