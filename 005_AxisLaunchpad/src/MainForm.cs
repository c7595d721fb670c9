/*
 * Runs the single-instance launchpad window that starts axisbase1.exe, either on a local database
 * file or on a server connection. Recent files and connections are kept in a PersistentState
 * object, loaded from XML at construction and pruned and saved on closing. Notice files dropped in
 * the user's local application data folder are scanned at startup and every 15 seconds, and each
 * is turned into a recent-list entry. Each change to the lists rebuilds the nav bar groups, and
 * clicking an entry goes through LaunchAxisbase. The server group enables and relabels its
 * configuration link from the service panel's last known status.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.ServiceProcess;

namespace Axis.Launchpad
    {
    public class MainForm : System.Windows.Forms.Form
        {
        /// <summary>
        /// Default server port, used as the first value of lastEnteredPort and when connecting to
        /// the local service for configuration.
        /// </summary>
        public const string DEFAULTPORT = "3569";
        /// <summary>
        /// Name of the state file in local application data; its content is the XML written by
        /// MainForm_Closing.
        /// </summary>
        private const string INIFILE = "axisbase1.ini";
        private const string FILEDLG_EXT = "alrivio";
        private const string FILEDLG_FILTER = "axisbase 1 (*.alrivio)|*.alrivio";



        private DevExpress.XtraNavBar.NavBarControl navBar;
        private DevExpress.XtraNavBar.NavBarGroup navTasks;
        private DevExpress.XtraNavBar.NavBarGroup navRecentFiles;
        private DevExpress.XtraNavBar.NavBarGroup navRecentConnections;
        private DevExpress.XtraNavBar.NavBarGroup navServer;

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.LinkLabel linkAxisbase;
        private DevExpress.XtraNavBar.NavBarItem navBarItem5;
        private DevExpress.XtraNavBar.NavBarItem navBarItem6;
        private DevExpress.XtraNavBar.NavBarItem navBarItem7;
        private DevExpress.XtraNavBar.NavBarItem navBarItem8;
        private DevExpress.XtraNavBar.NavBarItem navBarItem9;
        private DevExpress.XtraNavBar.NavBarItem navNewFile;
        private DevExpress.XtraNavBar.NavBarItem navOpenFile;
        private DevExpress.XtraNavBar.NavBarItem navNewConn;
        private DevExpress.XtraNavBar.NavBarItem navBarItem1;
        private System.Windows.Forms.Timer dirScanTimer;
        private DevExpress.XtraNavBar.NavBarItem navBarItem2;
        private ServiceControlPanel eServiceCtrl;
        private DevExpress.XtraNavBar.NavBarGroupControlContainer navBarGroupControlContainer1;
        private LinkLabel eConfigureServer;
        private Label label3;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Kept in a static field so the mutex stays referenced for the life of the process while
        /// the message loop runs.
        /// </summary>
        private static Mutex singleInstanceMutex;

        [STAThread]
        static void Main()
            {
            bool createdNew;
            // The "Local\" prefix scopes the name to the current session, so a second launch in
            // the same session gets createdNew false, shows the message and exits before any form
            // is built.
            singleInstanceMutex = new Mutex(false,"Local\\axisbase1launchpad",out createdNew);
            if (!createdNew)
                {
                MessageBox.Show("The Axisbase launchpad is already running.","Run Launchpad");
                return; // already running
                }
            SplashForm sf = new SplashForm();
            sf.Show();
            Application.Run(new MainForm());
            }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
            {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.navBar = new DevExpress.XtraNavBar.NavBarControl();
            this.navTasks = new DevExpress.XtraNavBar.NavBarGroup();
            this.navNewFile = new DevExpress.XtraNavBar.NavBarItem();
            this.navOpenFile = new DevExpress.XtraNavBar.NavBarItem();
            this.navNewConn = new DevExpress.XtraNavBar.NavBarItem();
            this.navBarGroupControlContainer1 = new DevExpress.XtraNavBar.NavBarGroupControlContainer();
            this.label3 = new System.Windows.Forms.Label();
            this.eConfigureServer = new System.Windows.Forms.LinkLabel();
            this.eServiceCtrl = new Axis.Launchpad.ServiceControlPanel();
            this.navRecentFiles = new DevExpress.XtraNavBar.NavBarGroup();
            this.navRecentConnections = new DevExpress.XtraNavBar.NavBarGroup();
            this.navServer = new DevExpress.XtraNavBar.NavBarGroup();
            this.navBarItem5 = new DevExpress.XtraNavBar.NavBarItem();
            this.navBarItem6 = new DevExpress.XtraNavBar.NavBarItem();
            this.navBarItem7 = new DevExpress.XtraNavBar.NavBarItem();
            this.navBarItem8 = new DevExpress.XtraNavBar.NavBarItem();
            this.navBarItem9 = new DevExpress.XtraNavBar.NavBarItem();
            this.navBarItem1 = new DevExpress.XtraNavBar.NavBarItem();
            this.navBarItem2 = new DevExpress.XtraNavBar.NavBarItem();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.linkAxisbase = new System.Windows.Forms.LinkLabel();
            this.dirScanTimer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.navBar)).BeginInit();
            this.navBar.SuspendLayout();
            this.navBarGroupControlContainer1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // navBar
            // 
            this.navBar.ActiveGroup = this.navTasks;
            this.navBar.ContentButtonHint = null;
            this.navBar.Controls.Add(this.navBarGroupControlContainer1);
            this.navBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.navBar.Groups.AddRange(new DevExpress.XtraNavBar.NavBarGroup[] {
            this.navTasks,
            this.navRecentFiles,
            this.navRecentConnections,
            this.navServer});
            this.navBar.Items.AddRange(new DevExpress.XtraNavBar.NavBarItem[] {
            this.navNewFile,
            this.navOpenFile,
            this.navNewConn,
            this.navBarItem5,
            this.navBarItem6,
            this.navBarItem7,
            this.navBarItem8,
            this.navBarItem9,
            this.navBarItem1,
            this.navBarItem2});
            this.navBar.Location = new System.Drawing.Point(0, 0);
            this.navBar.Name = "navBar";
            this.navBar.OptionsNavPane.ExpandedWidth = 306;
            this.navBar.Size = new System.Drawing.Size(306, 372);
            this.navBar.TabIndex = 1;
            this.navBar.Text = "navBarControl1";
            this.navBar.View = new DevExpress.XtraNavBar.ViewInfo.AdvExplorerBarViewInfoRegistrator();
            // 
            // navTasks
            // 
            this.navTasks.Caption = "Tasks";
            this.navTasks.Expanded = true;
            this.navTasks.GroupStyle = DevExpress.XtraNavBar.NavBarGroupStyle.SmallIconsList;
            this.navTasks.ItemLinks.AddRange(new DevExpress.XtraNavBar.NavBarItemLink[] {
            new DevExpress.XtraNavBar.NavBarItemLink(this.navNewFile),
            new DevExpress.XtraNavBar.NavBarItemLink(this.navOpenFile),
            new DevExpress.XtraNavBar.NavBarItemLink(this.navNewConn)});
            this.navTasks.Name = "navTasks";
            // 
            // navNewFile
            // 
            this.navNewFile.Caption = "New Database File";
            this.navNewFile.Name = "navNewFile";
            this.navNewFile.LinkClicked += new DevExpress.XtraNavBar.NavBarLinkEventHandler(this.navNewFile_LinkClicked);
            // 
            // navOpenFile
            // 
            this.navOpenFile.Caption = "Open Database File";
            this.navOpenFile.Name = "navOpenFile";
            this.navOpenFile.LinkClicked += new DevExpress.XtraNavBar.NavBarLinkEventHandler(this.navOpenFile_LinkClicked);
            // 
            // navNewConn
            // 
            this.navNewConn.Caption = "Connect to Server";
            this.navNewConn.Name = "navNewConn";
            this.navNewConn.LinkClicked += new DevExpress.XtraNavBar.NavBarLinkEventHandler(this.navNewConn_LinkClicked);
            // 
            // navBarGroupControlContainer1
            // 
            this.navBarGroupControlContainer1.Controls.Add(this.label3);
            this.navBarGroupControlContainer1.Controls.Add(this.eConfigureServer);
            this.navBarGroupControlContainer1.Controls.Add(this.eServiceCtrl);
            this.navBarGroupControlContainer1.Name = "navBarGroupControlContainer1";
            this.navBarGroupControlContainer1.Size = new System.Drawing.Size(284, 145);
            this.navBarGroupControlContainer1.TabIndex = 0;
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Location = new System.Drawing.Point(2, 6);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(275, 30);
            this.label3.TabIndex = 9;
            this.label3.Text = "Use the Service status and Options only if you want this computer to act as a ser" +
                "ver for other computers.";
            // 
            // eConfigureServer
            // 
            this.eConfigureServer.AutoSize = true;
            this.eConfigureServer.BackColor = System.Drawing.Color.Transparent;
            this.eConfigureServer.Location = new System.Drawing.Point(3, 119);
            this.eConfigureServer.Name = "eConfigureServer";
            this.eConfigureServer.Size = new System.Drawing.Size(69, 13);
            this.eConfigureServer.TabIndex = 8;
            this.eConfigureServer.TabStop = true;
            this.eConfigureServer.Text = "Configuration";
            this.eConfigureServer.LinkClicked += new LinkLabelLinkClickedEventHandler(this.eConfigureServer_LinkClicked);
            // 
            // eServiceCtrl
            // 
            this.eServiceCtrl.BackColor = System.Drawing.Color.Transparent;
            this.eServiceCtrl.Location = new System.Drawing.Point(1, 32);
            this.eServiceCtrl.Name = "eServiceCtrl";
            this.eServiceCtrl.Size = new System.Drawing.Size(261, 84);
            this.eServiceCtrl.TabIndex = 7;
            this.eServiceCtrl.StatusChanged += new System.EventHandler(this.eServiceCtrl_StatusChanged);
            // 
            // navRecentFiles
            // 
            this.navRecentFiles.Caption = "Recent Files";
            this.navRecentFiles.Expanded = true;
            this.navRecentFiles.GroupStyle = DevExpress.XtraNavBar.NavBarGroupStyle.SmallIconsList;
            this.navRecentFiles.Name = "navRecentFiles";
            // 
            // navRecentConnections
            // 
            this.navRecentConnections.Caption = "Recent Connections";
            this.navRecentConnections.Expanded = true;
            this.navRecentConnections.GroupStyle = DevExpress.XtraNavBar.NavBarGroupStyle.SmallIconsList;
            this.navRecentConnections.Name = "navRecentConnections";
            // 
            // navServer
            // 
            this.navServer.Caption = "Axisbase Server";
            this.navServer.ControlContainer = this.navBarGroupControlContainer1;
            this.navServer.Expanded = true;
            this.navServer.GroupClientHeight = 146;
            this.navServer.GroupStyle = DevExpress.XtraNavBar.NavBarGroupStyle.ControlContainer;
            this.navServer.Name = "navServer";
            // 
            // navBarItem5
            // 
            this.navBarItem5.Caption = "Vectors";
            this.navBarItem5.Name = "navBarItem5";
            // 
            // navBarItem6
            // 
            this.navBarItem6.Caption = "Heap";
            this.navBarItem6.Name = "navBarItem6";
            // 
            // navBarItem7
            // 
            this.navBarItem7.Caption = "Expressions";
            this.navBarItem7.Name = "navBarItem7";
            // 
            // navBarItem8
            // 
            this.navBarItem8.Caption = "Types/Objects";
            this.navBarItem8.Hint = "Create types and objects";
            this.navBarItem8.Name = "navBarItem8";
            // 
            // navBarItem9
            // 
            this.navBarItem9.Caption = "SetView";
            this.navBarItem9.Name = "navBarItem9";
            // 
            // navBarItem1
            // 
            this.navBarItem1.Caption = "Compare blocks";
            this.navBarItem1.Name = "navBarItem1";
            // 
            // navBarItem2
            // 
            this.navBarItem2.Caption = "connect to server";
            this.navBarItem2.Name = "navBarItem2";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.linkAxisbase);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 372);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(306, 38);
            this.panel1.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(8, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(26, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Visit";
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(128, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(60, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "to get help.";
            // 
            // linkAxisbase
            // 
            this.linkAxisbase.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.linkAxisbase.AutoSize = true;
            this.linkAxisbase.Location = new System.Drawing.Point(32, 9);
            this.linkAxisbase.Name = "linkAxisbase";
            this.linkAxisbase.Size = new System.Drawing.Size(98, 13);
            this.linkAxisbase.TabIndex = 4;
            this.linkAxisbase.TabStop = true;
            this.linkAxisbase.Text = "www.product-help.example";
            this.linkAxisbase.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkAxisbase_LinkClicked);
            // 
            // dirScanTimer
            // 
            this.dirScanTimer.Interval = 15000;
            this.dirScanTimer.Tick += new System.EventHandler(this.dirScanTimer_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.LightGoldenrodYellow;
            this.ClientSize = new System.Drawing.Size(306, 410);
            this.Controls.Add(this.navBar);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(250, 300);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Launchpad - Axisbase 1";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
            ((System.ComponentModel.ISupportInitialize)(this.navBar)).EndInit();
            this.navBar.ResumeLayout(false);
            this.navBarGroupControlContainer1.ResumeLayout(false);
            this.navBarGroupControlContainer1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Values last typed in the connection dialog, kept only for this session so the next
        /// "Connect to Server" is prefilled; they are not written to the state file.
        /// </summary>
        string lastEnteredPort = DEFAULTPORT;
        string lastEnteredAxisID = "";
        string lastEnteredHost = "";


        public MainForm()
            {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Any failure here (no file yet, unreadable file or malformed XML) falls through to an
            // empty state, so the form always starts with a usable pstate.
            try
                {
                FileStream fs = new FileStream(GetPathInUserDir(INIFILE),FileMode.Open);
                System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(typeof(PersistentState));
                pstate = (PersistentState)s.Deserialize(fs);
                fs.Close();
                }
            catch 
                {
                pstate = new PersistentState();
                }

            // pstate must be set before this call and before the scan, since both read and change
            // its lists.
            SetupNavBar(true);
            scanForNoticeFiles();
            dirScanTimer.Enabled = true;

            // Called directly once so the configuration link is enabled and labelled before the
            // service panel raises its first event.
            eServiceCtrl_StatusChanged(null,null);
            }

        #region utility routines

        /// <summary>
        /// Joins the executable's folder, a separator and the file name, so axisbase1.exe is looked
        /// up beside the launchpad.
        /// </summary>
        public string GetPathInExeDir(string filename)
            {
            System.IO.FileInfo file = new System.IO.FileInfo(System.Windows.Forms.Application.ExecutablePath);
            return file.DirectoryName + System.IO.Path.DirectorySeparatorChar + filename;
            }

        /// <summary>
        /// With an empty file name Path.Combine returns the local application data folder itself,
        /// which is how the notice scan gets its directory.
        /// </summary>
        public string GetPathInUserDir(string filename)
            {
            return System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),filename);
            }

        /// <summary>
        /// Starts a program with its arguments. Tests put their own here to see what would be
        /// started.
        /// </summary>
        internal static Func<string, string, System.Diagnostics.Process> StartProcess = System.Diagnostics.Process.Start;

        /// <summary>
        /// Builds one argument string for axisbase1.exe: "C" followed by host, port and id
        /// separated by spaces for a server, or "F" followed by the path for a file. For example
        /// host "db one", port 3569 and id AXIS give "Cdb?one 3569 AXIS".
        /// </summary>
        public void LaunchAxisbase(bool isRemote,string pathOrHost, string port, string axisID)
            {
            this.Cursor = Cursors.AppStarting;

            try
                {       
                // Spaces separate the parts of args, so every space in the path or host becomes
                // '?' to keep it a single token.
                pathOrHost = pathOrHost.Replace(' ', '?');

                String args;

                if (isRemote)
                    args = "C" + pathOrHost + " " + port + " " + axisID;
                else
                    args = "F" + pathOrHost;

                try
                    {
                    // Goes through the StartProcess delegate; by default that is Process.Start
                    // with the program path and arguments.
                    StartProcess(GetPathInExeDir("axisbase1.exe"), args);
                    }
                catch (Exception e)
                    {
                    MessageBox.Show("Cannot run Axisbase: " + e.Message);
                    }
                }
            finally
                {
                // Runs on the UI thread whether or not the start failed, holding the app-starting
                // cursor for one second before the default cursor is restored.
                System.Threading.Thread.Sleep(1000);
                this.Cursor = Cursors.Default;
                }
            }


        #endregion

        #region persistent states

        private PersistentState pstate;

        /// <summary>
        /// Drops entries whose LastUsed plus 30 days falls before today's midnight, then overwrites
        /// the state file. An entry used 30 days ago at 10:00 gives today 10:00 and is kept; one
        /// used 31 days ago at 23:00 gives yesterday 23:00 and is removed.
        /// </summary>
        private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
            {
            // Walks backwards so RemoveAt does not shift the entries still to be checked.
            for (int i = pstate.RecentFiles.Count-1; i >= 0; i--)
                {
                PersistentState.File f = pstate.RecentFiles[i];
                if (f.LastUsed.AddDays(30) < DateTime.Today)
                    {
                    pstate.RecentFiles.RemoveAt(i);
                    }
                }

            for (int i = pstate.RecentConn.Count - 1; i >= 0; i--)
                {
                PersistentState.Connection c = pstate.RecentConn[i];
                if (c.LastUsed.AddDays(30) < DateTime.Today)
                    {
                    pstate.RecentConn.RemoveAt(i);
                    }
                }

            // FileMode.Create truncates any existing file, so the saved XML always reflects only
            // the pruned state.
            FileStream fs = new FileStream(GetPathInUserDir(INIFILE), FileMode.Create);
            System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(typeof(PersistentState));
            s.Serialize(fs, pstate);
            fs.Close();
            }


        /// <summary>
        /// Rebuilds both recent groups from pstate, newest first, with each nav item's Tag holding
        /// its entry for the click handlers. The expansion settings are applied only on the first
        /// call, so later rebuilds keep whatever the user has expanded or collapsed.
        /// </summary>
        private void SetupNavBar(bool firstTime)
            {
            // recent files

            navRecentFiles.ItemLinks.Clear();

            // Sorting pstate's own list also sets the order that is later saved to the state file.
            pstate.RecentFiles.Sort(new Comparison<PersistentState.File>(pStateComparer));

            foreach (PersistentState.File f in pstate.RecentFiles)
                {
                DevExpress.XtraNavBar.NavBarItem item = new DevExpress.XtraNavBar.NavBarItem(
                    f.AxisID + " (" + f.Path + ")");
                item.Tag = f;
                item.LinkClicked += new DevExpress.XtraNavBar.NavBarLinkEventHandler(this.navRecentFile_LinkClicked);
                navBar.Items.Add(item);
                navRecentFiles.ItemLinks.Add(item);
                }

            // recent conn

            navRecentConnections.ItemLinks.Clear();

            pstate.RecentConn.Sort(new Comparison<PersistentState.Connection>(pStateComparer));

            foreach (PersistentState.Connection c in pstate.RecentConn)
                {
                DevExpress.XtraNavBar.NavBarItem item = new DevExpress.XtraNavBar.NavBarItem(
                    c.AxisID + " (" + c.Host + ")");
                item.Tag = c;
                item.LinkClicked += new DevExpress.XtraNavBar.NavBarLinkEventHandler(this.navRecentConn_LinkClicked);
                navBar.Items.Add(item);
                navRecentConnections.ItemLinks.Add(item);
                }

            if (firstTime)
                {
                navRecentFiles.Expanded = true;
                navRecentConnections.Expanded = true;
                navServer.Expanded = false;
                // The Tasks group starts open only when both recent lists are empty.
                navTasks.Expanded = (pstate.RecentConn.Count + pstate.RecentFiles.Count) == 0;
                }
            }

        /// <summary>
        /// Compares p2 with p1, reversed, so later LastUsed values sort first; the parameters take
        /// the base type, so the same method serves as a comparison for both File and Connection
        /// lists.
        /// </summary>
        private int pStateComparer(PersistentState.PersistentItem p1,PersistentState.PersistentItem p2)
            {
            return p2.LastUsed.Ticks.CompareTo(p1.LastUsed.Ticks);
            }

        /// <summary>
        /// Matches an existing entry by path, ignoring case. The timestamp only ever moves forward,
        /// and a null axisID keeps the stored id; a new entry stores "" for a null id.
        /// </summary>
        private void AddToRecentFiles(DateTime when, string path, string axisID)
            {
            foreach (PersistentState.File f in pstate.RecentFiles)
                {
                if (String.Equals(f.Path, path, StringComparison.OrdinalIgnoreCase))
                    {
                    if (when > f.LastUsed) f.LastUsed = when;
                    if (axisID != null) f.AxisID = axisID;
                    SetupNavBar(false);
                    return;
                    }
                }

            PersistentState.File nf = new PersistentState.File();
            nf.AxisID = axisID == null ? "" : axisID;
            nf.LastUsed = when;
            nf.Path = path;
            pstate.RecentFiles.Add(nf);
            SetupNavBar(false);
            }

        /// <summary>
        /// An entry matches only when host and id are equal with case-sensitive comparison; a match
        /// takes the later timestamp and always takes the new port.
        /// </summary>
        private void AddToRecentConn(DateTime when, string host, string axisID, string port)
            {
            foreach (PersistentState.Connection c in pstate.RecentConn)
                {
                if (c.Host.Equals(host) && c.AxisID.Equals(axisID))
                    {
                    if (when > c.LastUsed) c.LastUsed = when;
                    c.Port = port;
                    SetupNavBar(false);
                    return;
                    }
                }

            PersistentState.Connection nc = new PersistentState.Connection();
            nc.Host = host;
            nc.AxisID = axisID;
            nc.LastUsed = when;
            nc.Port = port;
            pstate.RecentConn.Add(nc);
            SetupNavBar(false);
            }

        private void dirScanTimer_Tick(object sender, System.EventArgs e)
            {
            scanForNoticeFiles();
            }

        private void scanForNoticeFiles()
            {
            string[] files = Directory.GetFiles(GetPathInUserDir(""),"*.axis1notice");
            foreach (string f in files)
                {
                try
                    {
                    StreamReader sr = new StreamReader(f);
                    string str1 = sr.ReadLine();
                    string str2 = sr.ReadLine();
                    sr.Close();
                    // The timestamp is parsed before the first line is examined, so a missing or
                    // malformed second line makes the whole file skipped through the empty catch.
                    DateTime time = DateTime.ParseExact(str2,"s",System.Globalization.CultureInfo.InvariantCulture);
                    if (str1 != null && str1.Length > 1)
                        {
                        char c = str1[0];
                        string[] split = str1.Substring(1).Split(';');
                        if (c == 'F' && split.Length == 2)
                            {
                            AddToRecentFiles(time,split[0],split[1]);
                            }
                        if (c == 'P' && split.Length == 3)
                            {
                            AddToRecentConn(time,split[1],split[2],split[0]);
                            }
                        }
                    }
                catch 
                    {
                    }
                // Each notice file is deleted after it is read, whether or not it produced an
                // entry, so it is processed at most once.
                try
                    {
                    File.Delete(f);
                    }
                catch
                    {
                    }
                }
            }

        #endregion

        #region navigation events

        /// <summary>
        /// The save dialog is created on first use and then reused, keeping its settings between
        /// clicks; the chosen name is passed on as a local file path.
        /// </summary>
        private void navNewFile_LinkClicked(object sender, DevExpress.XtraNavBar.NavBarLinkEventArgs e)
            {
            if (savedlg == null)
                {
                savedlg = new SaveFileDialog();
                savedlg.DefaultExt = FILEDLG_EXT;
                savedlg.Filter = FILEDLG_FILTER;
                }
            if (savedlg.ShowDialog(this) == DialogResult.OK)
                {
                LaunchAxisbase(false,savedlg.FileName,null,null);
                }
            }

        OpenFileDialog opendlg;

        SaveFileDialog savedlg;

        /// <summary>
        /// With multiselect on, one axisbase process is started per chosen file, each with the
        /// one-second pause in LaunchAxisbase.
        /// </summary>
        private void navOpenFile_LinkClicked(object sender, DevExpress.XtraNavBar.NavBarLinkEventArgs e)
            {
            if (opendlg == null)
                {
                opendlg = new OpenFileDialog();
                opendlg.DefaultExt = FILEDLG_EXT;
                opendlg.Filter = FILEDLG_FILTER;
                opendlg.Multiselect = true;
                }
            if (opendlg.ShowDialog(this) == DialogResult.OK)
                {
                foreach (string filename in opendlg.FileNames)
                    {
                    LaunchAxisbase(false,filename,null,null);
                    }
                }
            }

        /// <summary>
        /// A recent file that no longer exists is removed from the list and the bar is rebuilt,
        /// instead of being launched.
        /// </summary>
        private void navRecentFile_LinkClicked(object sender, DevExpress.XtraNavBar.NavBarLinkEventArgs e)
            {
            DevExpress.XtraNavBar.NavBarItem item = (DevExpress.XtraNavBar.NavBarItem)sender;
            PersistentState.File f = (PersistentState.File)item.Tag;
            if (!File.Exists(f.Path))
                {
                MessageBox.Show(this,"File not found.","Open");
                pstate.RecentFiles.Remove(f);
                SetupNavBar(false);
                }
            else
                {
                LaunchAxisbase(false,f.Path,null,null);
                }
            }

        private void navRecentConn_LinkClicked(object sender, DevExpress.XtraNavBar.NavBarLinkEventArgs e)
            {
            DevExpress.XtraNavBar.NavBarItem item = (DevExpress.XtraNavBar.NavBarItem)sender;
            PersistentState.Connection c = (PersistentState.Connection)item.Tag;
            LaunchAxisbase(true,c.Host,c.Port,c.AxisID);
            }

        /// <summary>
        /// Prefills a fresh Connection from the last entered values and afterwards stores whatever
        /// doConnection left in its fields, whether the dialog was accepted or not.
        /// </summary>
        private void navNewConn_LinkClicked(object sender, DevExpress.XtraNavBar.NavBarLinkEventArgs e)
            {
            PersistentState.Connection c = new PersistentState.Connection();
            c.Port = lastEnteredPort;
            c.AxisID = lastEnteredAxisID;
            c.Host = lastEnteredHost;
            doConnection(c);
            lastEnteredPort = c.Port;
            lastEnteredAxisID = c.AxisID;
            lastEnteredHost = c.Host;
            }

        /// <summary>
        /// The Connection fields are passed by reference, so the dialog's edits land directly in c;
        /// launching happens only when Execute returns true.
        /// </summary>
        private void doConnection(PersistentState.Connection c)
            {
            if (!ConnectionDetailsForm.Execute(ref c.Host,ref c.Port,ref c.AxisID))
                return;
            
            LaunchAxisbase(true,c.Host,c.Port,c.AxisID);
            }

        #endregion server

        /// <summary>
        /// With the service running, connects to localhost on the default port with id AXIS. With
        /// it stopped, opens ServerConfiguration.alrivio from the application base folder as a
        /// file. Any other status does nothing.
        /// </summary>
        private void eConfigureServer_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
            {
            if (eServiceCtrl.LastKnownStatus == ServiceControllerStatus.Running)
                {
                LaunchAxisbase(true, "localhost", DEFAULTPORT, "AXIS");
                }
            else if (eServiceCtrl.LastKnownStatus == ServiceControllerStatus.Stopped)
                {
                LaunchAxisbase(false, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerConfiguration.alrivio"), null, null);
                }
            }

        /// <summary>
        /// Only Running and Stopped enable the link, each with its own label text; pending or other
        /// states disable it.
        /// </summary>
        private void eServiceCtrl_StatusChanged(object sender, System.EventArgs e)
            {     
            if (eServiceCtrl.LastKnownStatus == ServiceControllerStatus.Running)
                {
                eConfigureServer.Enabled = true;
                eConfigureServer.Text = "Connect to configuration database (AXIS) via server";
                }
            else if (eServiceCtrl.LastKnownStatus == ServiceControllerStatus.Stopped)
                {
                eConfigureServer.Enabled = true;
                eConfigureServer.Text = "Open configuration database (AXIS) as a file";
                }
            else
                {
                eConfigureServer.Enabled = false;
                }
            }

        

        private void linkAxisbase_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
            {
            System.Diagnostics.Process.Start("http://www.product-help.example");
            }

        private void MainForm_Load(object sender, System.EventArgs e)
            {
            // Sets the height to three quarters of the primary screen's working area, for example
            // 1040 gives 780; the width stays as set in the designer.
            Height = Screen.PrimaryScreen.WorkingArea.Height * 3 / 4;
            }



        }
    }
