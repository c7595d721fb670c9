namespace Alrivio.Forms {
    using System;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.Drawing;
    
    
    /// <summary>
    ///The horizontal twin of VRangeSlider: light-gray panels on the left and right of a horizontal
    ///range slider, each sized by dragging its splitter.
    ///
    ///Owner is on hook for making sure this is x-aligned with what it measures.
    /// </summary>
    public class HRangeSlider : UserControl {
        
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
            this.splitter2.Dock = System.Windows.Forms.DockStyle.Right;
            this.splitter2.Location = new System.Drawing.Point(247, 0);
            this.splitter2.MinExtra = 0;
            this.splitter2.MinSize = 0;
            this.splitter2.Name = "splitter2";
            this.splitter2.Size = new System.Drawing.Size(5, 52);
            this.splitter2.TabIndex = 7;
            this.splitter2.TabStop = false;
            this.splitter2.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.eitherSplitter_Moved);
            //
            //panel2
            //
            this.panel2.BackColor = System.Drawing.SystemColors.Control;
            this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel2.Location = new System.Drawing.Point(252, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(32, 52);
            this.panel2.TabIndex = 6;
            //
            //splitter1
            //
            this.splitter1.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Left;
            this.splitter1.Location = new System.Drawing.Point(32, 0);
            this.splitter1.MinExtra = 0;
            this.splitter1.MinSize = 0;
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(5, 52);
            this.splitter1.TabIndex = 5;
            this.splitter1.TabStop = false;
            this.splitter1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.eitherSplitter_Moved);
            //
            //panel1
            //
            this.panel1.BackColor = System.Drawing.SystemColors.Control;
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(32, 52);
            this.panel1.TabIndex = 4;
            //
            //HRangeSlider
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlDark;
            this.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.Controls.Add(this.splitter2);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.Name = "HRangeSlider";
            this.Size = new System.Drawing.Size(284, 52);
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
        
        public HRangeSlider() {
            InitializeComponent();
        }
        
        /// <summary>
        ///In pixels.  Value can be externally set for a manual approach to resize this widget
        ///instead of using the internal splitters / UI .
        ///
        ///Assume a valid value (in range 0 to MaximumWidth-MinAreaSize, inclusive)
        ///because this is a NutEditingForm-private widget, and the owning form should take responsibility
        ///for making sure it is valid.
        ///</summary>
        public int LeftSliderValue {
            // This is the left panel's width in pixels. 0 collapses it, which splitter1's MinSize
            // of 0 also allows by dragging.
            get { return panel1.Width; }
            set { panel1.Width = value; }
        }
        
        /// <summary>
        ///In pixels.  Value can be externally set for a manual approach to resize this widget
        ///instead of using the internal splitters / UI .
        ///
        ///Assume a valid value (in range 0 to MaximumWidth-MinAreaSize, inclusive)
        ///because this is a NutEditingForm-private widget, and the owning form should take responsibility
        ///for making sure it is valid.
        ///</summary>
        public int RightSliderValue {
            get { return panel2.Width; }
            // This is the right panel's width in pixels. 0 collapses it.
            set { panel2.Width = value; }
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
