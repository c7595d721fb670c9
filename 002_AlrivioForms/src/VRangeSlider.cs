namespace Alrivio.Forms {
    using System;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.Drawing;
    
    
    /// <summary>
    ///Class to draw light-gray-shadow panels on the top and bottom of a vertical range slider,
    ///so the strong ColorStripes colors don't affect the photographic quality of the actual datagrid,
    ///and visually treats the grid as more primary than the range slider.
    ///
    ///This is done in its own panel rather than as a panel on the grid so the grid is free to change height
    ///to reallocated its internals.
    ///
    ///Owner is on hook for making sure this is y-aligned with the grid correctly.
    ///If this becomes asynchronous due to timer events, owner is also on hook for making the async logic
    ///work correctly.
    /// </summary>
    public class VRangeSlider : UserControl {
        
        private System.ComponentModel.IContainer components;
        private Splitter splitter2;
        private Panel panel2;
        private Splitter splitter1;
        private Panel panel1;
        /// <summary>
        /// This is raised only from the splitters' SplitterMoved, never from the value setters.
        /// </summary>
        private EventHandler draggedByUser;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Controls added later dock first. This puts panel1 and panel2 at the edges with each
        /// splitter just inside its panel, so dragging a splitter resizes that panel. Defaults: two
        /// 32 px panels and two 5 px splitters within 284 px.
        /// </summary>
        private void InitializeComponent() {
            this.splitter2 = new System.Windows.Forms.Splitter();
            this.panel2 = new System.Windows.Forms.Panel();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.panel1 = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            //
            //splitter2
            //
            this.splitter2.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.splitter2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.splitter2.Location = new System.Drawing.Point(0, 247);
            this.splitter2.MinExtra = 0;
            this.splitter2.MinSize = 0;
            this.splitter2.Name = "splitter2";
            this.splitter2.Size = new System.Drawing.Size(52, 5);
            this.splitter2.TabIndex = 7;
            this.splitter2.TabStop = false;
            this.splitter2.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.eitherSplitter_Moved);
            //
            //panel2
            //
            this.panel2.BackColor = System.Drawing.SystemColors.Control;
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 252);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(52, 32);
            this.panel2.TabIndex = 6;
            //
            //splitter1
            //
            this.splitter1.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter1.Location = new System.Drawing.Point(0, 32);
            this.splitter1.MinExtra = 0;
            this.splitter1.MinSize = 0;
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(52, 5);
            this.splitter1.TabIndex = 5;
            this.splitter1.TabStop = false;
            this.splitter1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.eitherSplitter_Moved);
            //
            //panel1
            //
            this.panel1.BackColor = System.Drawing.SystemColors.Control;
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(52, 32);
            this.panel1.TabIndex = 4;
            //
            //VRangeSlider
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlDark;
            this.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.Controls.Add(this.splitter2);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.Name = "VRangeSlider";
            this.Size = new System.Drawing.Size(52, 284);
            this.ResumeLayout(false);
        }
    
        public event EventHandler DraggedByUser {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                // Synchronized means add and remove lock this instance.
                this.draggedByUser = ((EventHandler)(System.Delegate.Combine(this.draggedByUser, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.draggedByUser = ((EventHandler)(System.Delegate.Remove(this.draggedByUser, value)));
            }
        }
        
        public VRangeSlider() {
            InitializeComponent();
        }
        
        /// <summary>
        ///In pixels.  Value can be externally set for a manual approach to resize this widget
        ///instead of using the internal splitters / UI .
        ///
        ///Assume a valid value (in range 0 to MaximumHeight-MinAreaSize, inclusive)
        ///because this is a NutEditingForm-private widget, and the owning form should take responsibility
        ///for making sure it is valid.
        ///</summary>
        public int UpperSliderValue {
            // This is the top panel's height in pixels. 0 collapses it, which splitter1's MinSize
            // of 0 also allows by dragging.
            get { return panel1.Height; }
            set { panel1.Height = value; }
        }
        
        /// <summary>
        ///In pixels.  Value can be externally set for a manual approach to resize this widget
        ///instead of using the internal splitters / UI .
        ///
        ///Assume a valid value (in range 0 to MaximumHeight-MinAreaSize, inclusive)
        ///because this is a NutEditingForm-private widget, and the owning form should take responsibility
        ///for making sure it is valid.
        ///</summary>
        public int LowerSliderValue {
            get { return panel2.Height; }
            // This is the bottom panel's height in pixels. 0 collapses it.
            set { panel2.Height = value; }
        }
        
        /// <summary>
        /// Both splitters share this handler, and the event does not say which one moved. Listeners
        /// read both values.
        /// </summary>
        private void eitherSplitter_Moved(object sender, SplitterEventArgs e) {
            if (draggedByUser!=null) {
                draggedByUser(this, EventArgs.Empty);
            }
        }
    }
}
