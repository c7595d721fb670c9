using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.ServiceProcess;

namespace Axis.Launchpad
    {
    /// <summary>
    /// Shows the status of the local Axisbase server service and starts or stops it. The status is
    /// polled, and StatusChanged is raised whenever the polled status differs from the last one.
    /// </summary>
    public class ServiceControlPanel : System.Windows.Forms.UserControl
        {
        /// <summary>
        /// The name the server registers its Windows service under (WindowsService.SERVICENAME in
        /// the server).
        /// </summary>
        public const string SERVICENAME = "Axisbase1Server";

        private System.Windows.Forms.Label eStatus;
        private System.Windows.Forms.Button eStart;
        private System.Windows.Forms.Button eStop;
        private System.Windows.Forms.Timer pollTimer;
        private System.ComponentModel.IContainer components;

        private ServiceControllerStatus lastKnownStatus = ServiceControllerStatus.Stopped;

        /// <summary>
        /// The status found by the last poll. Where the service cannot be queried (not installed,
        /// or no service manager answers) it is Stopped.
        /// </summary>
        public ServiceControllerStatus LastKnownStatus
            {
            get { return lastKnownStatus; }
            }

        public event EventHandler StatusChanged;

        public ServiceControlPanel()
            {
            InitializeComponent();
            PollStatus();
            pollTimer.Enabled = true;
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

        #region Component Designer generated code
        private void InitializeComponent()
            {
            this.components = new System.ComponentModel.Container();
            this.eStatus = new System.Windows.Forms.Label();
            this.eStart = new System.Windows.Forms.Button();
            this.eStop = new System.Windows.Forms.Button();
            this.pollTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // eStatus
            // 
            this.eStatus.BackColor = System.Drawing.Color.Transparent;
            this.eStatus.Location = new System.Drawing.Point(2, 4);
            this.eStatus.Name = "eStatus";
            this.eStatus.Size = new System.Drawing.Size(256, 44);
            this.eStatus.TabIndex = 0;
            this.eStatus.Text = "Service status:";
            // 
            // eStart
            // 
            this.eStart.Location = new System.Drawing.Point(2, 54);
            this.eStart.Name = "eStart";
            this.eStart.Size = new System.Drawing.Size(75, 23);
            this.eStart.TabIndex = 1;
            this.eStart.Text = "Start";
            this.eStart.Click += new System.EventHandler(this.eStart_Click);
            // 
            // eStop
            // 
            this.eStop.Location = new System.Drawing.Point(83, 54);
            this.eStop.Name = "eStop";
            this.eStop.Size = new System.Drawing.Size(75, 23);
            this.eStop.TabIndex = 2;
            this.eStop.Text = "Stop";
            this.eStop.Click += new System.EventHandler(this.eStop_Click);
            // 
            // pollTimer
            // 
            this.pollTimer.Interval = 3000;
            this.pollTimer.Tick += new System.EventHandler(this.pollTimer_Tick);
            // 
            // ServiceControlPanel
            // 
            this.Controls.Add(this.eStop);
            this.Controls.Add(this.eStart);
            this.Controls.Add(this.eStatus);
            this.Name = "ServiceControlPanel";
            this.Size = new System.Drawing.Size(261, 84);
            this.ResumeLayout(false);
            }
        #endregion

        /// <summary>
        /// Reads the service status, shows it, sets which buttons apply and raises StatusChanged
        /// when it differs from the last poll.
        /// </summary>
        private void PollStatus()
            {
            ServiceControllerStatus status;
            bool known;
            try
                {
                using (ServiceController sc = new ServiceController(SERVICENAME))
                    {
                    status = sc.Status;
                    }
                known = true;
                eStatus.Text = "Service status: " + status.ToString();
                }
            catch (Exception)
                {
                // Not installed (InvalidOperationException), or no service manager to ask, as
                // under Mono (NotImplementedException): report it as stopped, unless Mono's
                // service host runs it.
                status = MonoServiceRunning() ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
                known = false;
                if (status == ServiceControllerStatus.Running)
                    eStatus.Text = "Service status: Running (under mono-service)";
                else
                    eStatus.Text = "Service status: the " + SERVICENAME + " service is not installed or cannot be queried on this computer.";
                }

            eStart.Enabled = known && status == ServiceControllerStatus.Stopped;
            eStop.Enabled = known && status == ServiceControllerStatus.Running;

            if (status != lastKnownStatus)
                {
                lastKnownStatus = status;
                if (StatusChanged != null)
                    StatusChanged(this, EventArgs.Empty);
                }
            }

        /// <summary>
        /// Under Mono the server runs in mono-service, which keeps the server's process id in its
        /// lock file, by default Axisbase1Server.exe.lock in the temporary folder.
        /// </summary>
        private static bool MonoServiceRunning()
            {
            try
                {
                string lockFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), SERVICENAME + ".exe.lock");
                int pid = int.Parse(System.IO.File.ReadAllText(lockFile).Trim());
                return !System.Diagnostics.Process.GetProcessById(pid).HasExited;
                }
            catch (Exception)
                {
                return false;
                }
            }

        private void pollTimer_Tick(object sender, System.EventArgs e)
            {
            PollStatus();
            }

        private void eStart_Click(object sender, System.EventArgs e)
            {
            ControlService(true);
            }

        private void eStop_Click(object sender, System.EventArgs e)
            {
            ControlService(false);
            }

        private void ControlService(bool start)
            {
            try
                {
                using (ServiceController sc = new ServiceController(SERVICENAME))
                    {
                    if (start)
                        sc.Start();
                    else
                        sc.Stop();
                    }
                }
            catch (Exception ex)
                {
                MessageBox.Show(this, "Cannot " + (start ? "start" : "stop") + " the service: " + ex.Message, "Axisbase Server");
                }
            PollStatus();
            }
        }
    }
