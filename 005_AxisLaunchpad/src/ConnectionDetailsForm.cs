/*
 * A modal dialog that asks for a server host, port and database ID. The static Execute fills the
 * three text boxes from its ref arguments, shows the dialog, and writes the trimmed entries back
 * only when OK closes it. Enter and Escape act as OK and Cancel through AcceptButton and
 * CancelButton. The buttons' DialogResult values close the form without any click handlers.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Axis.Launchpad
    {
    /// <summary>
    /// Asks for the server host, port and database ID (AxisID) of a connection.
    /// </summary>
    public class ConnectionDetailsForm : System.Windows.Forms.Form
        {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox eHost;
        private System.Windows.Forms.TextBox ePort;
        private System.Windows.Forms.TextBox eAxisID;
        private System.Windows.Forms.Button eOK;
        private System.Windows.Forms.Button eCancel;
        private System.ComponentModel.Container components = null;

        public ConnectionDetailsForm()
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
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.eHost = new System.Windows.Forms.TextBox();
            this.ePort = new System.Windows.Forms.TextBox();
            this.eAxisID = new System.Windows.Forms.TextBox();
            this.eOK = new System.Windows.Forms.Button();
            this.eCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Server (host name):";
            // 
            // eHost
            // 
            this.eHost.Location = new System.Drawing.Point(120, 8);
            this.eHost.Name = "eHost";
            this.eHost.Size = new System.Drawing.Size(160, 20);
            this.eHost.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(8, 37);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(29, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Port:";
            // 
            // ePort
            // 
            this.ePort.Location = new System.Drawing.Point(120, 34);
            this.ePort.Name = "ePort";
            this.ePort.Size = new System.Drawing.Size(60, 20);
            this.ePort.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(8, 63);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(100, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Database (AxisID):";
            // 
            // eAxisID
            // 
            this.eAxisID.Location = new System.Drawing.Point(120, 60);
            this.eAxisID.Name = "eAxisID";
            this.eAxisID.Size = new System.Drawing.Size(160, 20);
            this.eAxisID.TabIndex = 5;
            // 
            // eOK
            // 
            this.eOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.eOK.Location = new System.Drawing.Point(124, 92);
            this.eOK.Name = "eOK";
            this.eOK.Size = new System.Drawing.Size(75, 23);
            this.eOK.TabIndex = 6;
            this.eOK.Text = "OK";
            // 
            // eCancel
            // 
            this.eCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.eCancel.Location = new System.Drawing.Point(205, 92);
            this.eCancel.Name = "eCancel";
            this.eCancel.Size = new System.Drawing.Size(75, 23);
            this.eCancel.TabIndex = 7;
            this.eCancel.Text = "Cancel";
            // 
            // ConnectionDetailsForm
            // 
            this.AcceptButton = this.eOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.eCancel;
            this.ClientSize = new System.Drawing.Size(290, 124);
            this.Controls.Add(this.eCancel);
            this.Controls.Add(this.eOK);
            this.Controls.Add(this.eAxisID);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.ePort);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.eHost);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConnectionDetailsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Connect to Server";
            this.ResumeLayout(false);
            this.PerformLayout();
            }
        #endregion

        /// <summary>
        /// Shows the dialog modally, filled from the arguments. On OK the entries are written back
        /// and true is returned; on Cancel the arguments are left as they were.
        /// </summary>
        public static bool Execute(ref string host, ref string port, ref string axisID)
            {
            // The using block disposes the form on every path, including the early return.
            using (ConnectionDetailsForm frm = new ConnectionDetailsForm())
                {
                frm.eHost.Text = host;
                frm.ePort.Text = port;
                frm.eAxisID.Text = axisID;
                // Closing with the title-bar button also gives Cancel, so any result but OK leaves
                // all three ref arguments unchanged.
                if (frm.ShowDialog() != DialogResult.OK)
                    return false;
                // Only the returned values are trimmed; the text boxes show the caller's strings
                // exactly as given.
                host = frm.eHost.Text.Trim();
                port = frm.ePort.Text.Trim();
                axisID = frm.eAxisID.Text.Trim();
                return true;
                }
            }
        }
    }
