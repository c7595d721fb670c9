/*
 * Edits a user-defined block: its name, comment, data source, code block, and the names of a cell
 * class and a window class. Execute copies the block's values into the controls while
 * changedInCode is set, so the change events this raises do not mark the block dirty, and then
 * hands over to the base class's Execute. After that, any edit in one of the four text boxes or
 * the two panels reaches anyTextChanged, which marks the nut dirty. updateNutFromForm copies the
 * controls back into the block, and the View Form button calls it before opening a results-only
 * window so that window works from the edits made so far.
 */
using System;
using System.Windows.Forms;
using Alrivio.Util;

namespace Alrivio.Forms
{
    public class UserDefForm : NutFormBase  
    {
        /// <summary>
        /// The nut passed to Execute, held as UserDefNut so its data source, code and class-name
        /// properties can be read and written.
        /// </summary>
        UserDefNut udefNut;
        /// <summary>
        /// Set at the start of Execute and cleared only after base.Execute returns, so change
        /// events raised during the base class's setup are ignored as well.
        /// </summary>
        bool changedInCode;

        private System.ComponentModel.IContainer components;
        private Panel panel3;
        private Label label2;
        private TextBox eComment;
        private Label label3;
        private TextBox eName;
        private Label label1;
        private TextBox eCellClass;
        private NutDataSourcePanel eDataSource;
        private UsedNutPanel eCode;
        private Label label4;
        private Label label5;
        private Label label6;
        private Label label7;
        private Label label8;
        private TextBox eWindowClass;
        private Button eResults;
        private HelpButton eHelp;

        public UserDefForm ()
        {
            InitializeComponent ();
        }

        public override void Execute (NutEditingContext editingContext, NutGroup group, NutBase nut, Form mdi, INutWindowManager nutWindowManager,
                                        IHelpProvider hintSink, AxArgumentSet seedParams, Hyperlink hy)
        {
            changedInCode = true;
            // If nut is not a UserDefNut this cast throws before the try block is reached, and the
            // exception leaves Execute.
            udefNut = (UserDefNut) nut;
            nutGroup = group;

            // An exception while filling the controls is shown in a message and then swallowed, so
            // base.Execute still runs with whatever controls were filled before the failure.
            try
            {
                eName.Text = nut.Name;
                eComment.Text = nut.Comment;

                // A nested block's name is shown but cannot be edited.
                if (nut.IsNested)
                {   eName.Enabled = false;
                }

                // The panel is initialised whether or not there is a data source; when DataSource
                // is null, SetDataSource is skipped and the panel stays as Init left it.
                eDataSource.Init (nutGroup, nutWindowManager, this, nut);
                if (udefNut.DataSource != null)
                {   eDataSource.SetDataSource (udefNut.DataSource);
                }

                // Restricts the code picker to nuts of type NutType.Code.
                eCode.Init (nutGroup, new NutType [] {NutType.Code}, nutWindowManager, this, nut);
                eCode.UsedNut = udefNut.Code;

                eCellClass.Text = udefNut.CellControllerClassName;
                eWindowClass.Text = udefNut.WindowClassName;
            }
            catch (Exception ex)
            {   MessageForm.ShowOK ("Invalid object", null, ex);
            }
            
            // Runs after the controls are filled and before changedInCode is cleared.
            base.Execute (editingContext, group, nut, mdi, nutWindowManager, hintSink, seedParams, hy);
            changedInCode = false;
        }

        /// <summary>
        /// Shared handler for the name, comment and two class-name boxes and for the Changed events
        /// of the data source and code panels. Ignored while the form is being loaded.
        /// </summary>
        void anyTextChanged (object sender, EventArgs e)
        {
            if (changedInCode) return;
            nut.SetDirty ();
        }

        /// <summary>
        /// Overwrites all six properties from the controls, whether or not they were edited. The
        /// two class names are stored exactly as typed, and the requirements stated in label6 and
        /// label7 are not applied here.
        /// </summary>
        protected override void updateNutFromForm ()
        {
            nut.Name = eName.Text;
            nut.Comment = eComment.Text;
            udefNut.DataSource = eDataSource.GetDataSource ();
            udefNut.Code = eCode.UsedNut;
            udefNut.CellControllerClassName = eCellClass.Text;
            udefNut.WindowClassName = eWindowClass.Text;
        }

        /// <summary>
        /// Writes the form into the block first, so the window opened in
        /// NutEditingContext.ResultsOnly uses the current values rather than those present when
        /// Execute ran.
        /// </summary>
        private void eResults_Click(object sender, EventArgs e)
        {
            updateNutFromForm ();
            nutWindowManager.OpenNutWindow (udefNut, null, NutEditingContext.ResultsOnly, null, null);
        }

        private void eHelp_Click(object sender, EventArgs e)
        {
            // Asks the inherited help provider for the topic "user-defined block".
            hintSink.HelpProvider_GetHelp ("user-defined block", null);
        }

        protected override void Dispose (bool disposing)
        {
            if (disposing && (components != null))
            {   components.Dispose ();
            }
            base.Dispose (disposing);
        }

        private void InitializeComponent ()
        {
            // Resource manager keyed on this type, used here only to load the form's icon.
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager (typeof (UserDefForm));
            this.panel3 = new Panel ();
            this.label2 = new Label ();
            this.eComment = new TextBox ();
            this.label3 = new Label ();
            this.eName = new TextBox ();
            this.label1 = new Label ();
            this.eCellClass = new TextBox ();
            this.eDataSource = new NutDataSourcePanel ();
            this.eCode = new UsedNutPanel ();
            this.label4 = new Label ();
            this.label5 = new Label ();
            this.label6 = new Label ();
            this.label7 = new Label ();
            this.label8 = new Label ();
            this.eWindowClass = new TextBox ();
            this.eResults = new Button ();
            this.eHelp = new HelpButton ();
            // Layout of panel3 and of the form is suspended while children are added and resumed
            // at the end, panel3 first.
            this.panel3.SuspendLayout ();
            this.SuspendLayout ();
            //
            // panel3
            //
            this.panel3.AutoSize = true;
            // With AutoSize on, GrowAndShrink fits panel3 to its children, so the panel docked at
            // the top takes only the height of the name and comment row and the help button.
            this.panel3.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.panel3.Controls.Add (this.eHelp);
            this.panel3.Controls.Add (this.label2);
            this.panel3.Controls.Add (this.eComment);
            this.panel3.Controls.Add (this.label3);
            this.panel3.Controls.Add (this.eName);
            this.panel3.Dock = DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point (0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size (418, 50);
            this.panel3.TabIndex = 0;
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point (3, 30);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size (54, 13);
            this.label2.TabIndex = 14;
            this.label2.Text = "Comment:";
            //
            // eComment
            //
            this.eComment.Location = new System.Drawing.Point (88, 27);
            this.eComment.Name = "eComment";
            this.eComment.Size = new System.Drawing.Size (322, 20);
            this.eComment.TabIndex = 1;
            // All four text boxes share anyTextChanged, so editing any of them marks the nut dirty
            // once loading is over.
            this.eComment.TextChanged += new EventHandler (this.anyTextChanged);
            //
            // label3
            //
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point (2, 3);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size (38, 13);
            this.label3.TabIndex = 12;
            this.label3.Text = "Name:";
            //
            // eName
            //
            this.eName.Location = new System.Drawing.Point (88, 3);
            // Limits names typed into the box to 32 characters. Text assigned from code in Execute
            // is not cut to this length.
            this.eName.MaxLength = 32;
            this.eName.Name = "eName";
            this.eName.Size = new System.Drawing.Size (184, 20);
            this.eName.TabIndex = 0;
            this.eName.TextChanged += new EventHandler (this.anyTextChanged);
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point (5, 57);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size (65, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Data source";
            //
            // eCellClass
            //
            this.eCellClass.Location = new System.Drawing.Point (88, 150);
            this.eCellClass.Name = "eCellClass";
            this.eCellClass.Size = new System.Drawing.Size (268, 20);
            this.eCellClass.TabIndex = 3;
            this.eCellClass.TextChanged += new EventHandler (this.anyTextChanged);
            //
            // eDataSource
            //
            this.eDataSource.BackColor = System.Drawing.Color.Linen;
            this.eDataSource.Location = new System.Drawing.Point (88, 57);
            this.eDataSource.Name = "eDataSource";
            this.eDataSource.Size = new System.Drawing.Size (268, 40);
            this.eDataSource.TabIndex = 1;
            // The data source and code panels report edits through their Changed events, routed to
            // the same handler as the text boxes.
            this.eDataSource.Changed += new EventHandler (this.anyTextChanged);
            //
            // eCode
            //
            this.eCode.BackColor = System.Drawing.Color.Ivory;
            this.eCode.Location = new System.Drawing.Point (88, 104);
            this.eCode.Name = "eCode";
            this.eCode.Size = new System.Drawing.Size (268, 40);
            this.eCode.TabIndex = 2;
            this.eCode.Changed += new EventHandler (this.anyTextChanged);
            //
            // label4
            //
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point (3, 104);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size (61, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "Code block";
            //
            // label5
            //
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point (5, 153);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size (51, 13);
            this.label5.TabIndex = 9;
            this.label5.Text = "Cell class";
            //
            // label6
            //
            this.label6.Location = new System.Drawing.Point (85, 173);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size (271, 32);
            this.label6.TabIndex = 10;
            this.label6.Text = "The cell class must derive from CellController and have a specific constructor syntax.";
            //
            // label7
            //
            this.label7.Location = new System.Drawing.Point (85, 229);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size (271, 32);
            this.label7.TabIndex = 13;
            this.label7.Text = "The window class must derive from NutFormBase and override the Execute method.";
            //
            // label8
            //
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point (5, 209);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size (73, 13);
            this.label8.TabIndex = 12;
            this.label8.Text = "Window class";
            //
            // eWindowClass
            //
            this.eWindowClass.Location = new System.Drawing.Point (88, 206);
            this.eWindowClass.Name = "eWindowClass";
            this.eWindowClass.Size = new System.Drawing.Size (268, 20);
            this.eWindowClass.TabIndex = 4;
            this.eWindowClass.TextChanged += new EventHandler (this.anyTextChanged);
            //
            // eResults
            //
            this.eResults.Location = new System.Drawing.Point (311, 262);
            this.eResults.Name = "eResults";
            this.eResults.Size = new System.Drawing.Size (99, 23);
            this.eResults.TabIndex = 15;
            this.eResults.Text = "&View Form";
            this.eResults.UseVisualStyleBackColor = true;
            // Opens a results-only window for the block, after first copying the form's values
            // into it.
            this.eResults.Click += new EventHandler (this.eResults_Click);
            //
            // eHelp
            //
            this.eHelp.Anchor = ((AnchorStyles) ((AnchorStyles.Top | AnchorStyles.Right)));
            this.eHelp.AutoSize = true;
            this.eHelp.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // The help button sits inside panel3 and is anchored top-right, so it stays at the
            // right edge of the name row.
            this.eHelp.Location = new System.Drawing.Point (391, 3);
            this.eHelp.Name = "eHelp";
            this.eHelp.Size = new System.Drawing.Size (24, 21);
            this.eHelp.TabIndex = 15;
            this.eHelp.Click += new EventHandler (this.eHelp_Click);
            //
            // UserDefForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF (6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            // The client size is fixed because the border style below stops the user from
            // resizing, and every control is placed at fixed coordinates.
            this.ClientSize = new System.Drawing.Size (418, 297);
            this.Controls.Add (this.eResults);
            this.Controls.Add (this.label7);
            this.Controls.Add (this.label8);
            this.Controls.Add (this.eWindowClass);
            this.Controls.Add (this.label6);
            this.Controls.Add (this.label5);
            this.Controls.Add (this.label4);
            this.Controls.Add (this.eCode);
            this.Controls.Add (this.eDataSource);
            this.Controls.Add (this.eCellClass);
            this.Controls.Add (this.label1);
            this.Controls.Add (this.panel3);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            // The icon is read from the form's resources under the "$this.Icon" key.
            this.Icon = ((System.Drawing.Icon) (resources.GetObject ("$this.Icon")));
            this.Name = "UserDefForm";
            this.Text = "UserDefForm";
            // panel3 is resumed and laid out before the form, so its auto size is known when the
            // form lays out the docked panel.
            this.panel3.ResumeLayout (false);
            this.panel3.PerformLayout ();
            this.ResumeLayout (false);
            this.PerformLayout ();
        }
    }
}
