/*
 * A borderless, topmost splash window centred on the screen. It closes itself when its 2.5-second
 * timer first ticks, or when the form or either label is clicked.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Axis.Launchpad
    {
    /// <summary>
    /// Shown before the main window while it loads. Main shows it without keeping hold of it, so it
    /// closes itself after a few seconds, or at once when clicked.
    /// </summary>
    public class SplashForm : System.Windows.Forms.Form
        {
        private System.Windows.Forms.Label lTitle;
        private System.Windows.Forms.Label lSubtitle;
        private System.Windows.Forms.Timer closeTimer;
        private System.ComponentModel.IContainer components;

        public SplashForm()
            {
            InitializeComponent();
            // The designer leaves the timer off, so it is started here and the countdown begins at
            // construction.
            closeTimer.Enabled = true;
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
            this.components = new System.ComponentModel.Container();
            this.lTitle = new System.Windows.Forms.Label();
            this.lSubtitle = new System.Windows.Forms.Label();
            this.closeTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lTitle
            // 
            this.lTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Bold);
            this.lTitle.Location = new System.Drawing.Point(0, 40);
            this.lTitle.Name = "lTitle";
            this.lTitle.Size = new System.Drawing.Size(320, 40);
            this.lTitle.TabIndex = 0;
            this.lTitle.Text = "Axisbase 1";
            this.lTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lTitle.Click += new System.EventHandler(this.SplashForm_Click);
            // 
            // lSubtitle
            // 
            this.lSubtitle.Location = new System.Drawing.Point(0, 90);
            this.lSubtitle.Name = "lSubtitle";
            this.lSubtitle.Size = new System.Drawing.Size(320, 20);
            this.lSubtitle.TabIndex = 1;
            this.lSubtitle.Text = "Launchpad is starting...";
            this.lSubtitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lSubtitle.Click += new System.EventHandler(this.SplashForm_Click);
            // 
            // closeTimer
            // 
            this.closeTimer.Interval = 2500;
            this.closeTimer.Tick += new System.EventHandler(this.closeTimer_Tick);
            // 
            // SplashForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.LightGoldenrodYellow;
            this.ClientSize = new System.Drawing.Size(320, 160);
            this.Controls.Add(this.lSubtitle);
            this.Controls.Add(this.lTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SplashForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.Click += new System.EventHandler(this.SplashForm_Click);
            this.ResumeLayout(false);
            }
        #endregion

        /// <summary>
        /// The timer ticks only once the message loop runs, so the splash stays up while the main
        /// window is being built.
        /// </summary>
        private void closeTimer_Tick(object sender, System.EventArgs e)
            {
            // Stopped before closing so the handler runs only once.
            closeTimer.Enabled = false;
            Close();
            }

        /// <summary>
        /// Both labels are wired to this handler too, because they cover most of the window and
        /// would otherwise take the clicks.
        /// </summary>
        private void SplashForm_Click(object sender, System.EventArgs e)
            {
            Close();
            }
        }
    }
