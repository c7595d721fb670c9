/*
 * Edits one code block: Execute copies the block's fields into the controls while changedInCode is
 * set, then hands over to the base form. Afterwards each edit to a code box, the DLL path or the
 * mode buttons goes through anyTextChanged, which updates which box is enabled and marks the block
 * dirty. updateNutFromForm copies the controls back into the block. eTest_Click runs it first and
 * then asks a CodeController built on the group's main pond to test the block. References and
 * search paths are edited as text with one entry per line and stored as string arrays.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Alrivio.Util;

namespace Alrivio.Forms
{
    /// <summary>
    /// Editor window for a code block: C# source or a compiled DLL, the assemblies the source
    /// references and the folders searched for the DLL's dependencies. Test compiles the code.
    /// </summary>
    public class CodeForm : NutFormBase
    {
        /// <summary>
        /// The same object as the base form's nut, cast once in Execute so the code-specific fields
        /// can be read and written.
        /// </summary>
        CodeNut codeNut;
        /// <summary>
        /// True while Execute fills the controls, so the change events that filling raises neither
        /// call showMode early nor mark the block dirty just because it was opened.
        /// </summary>
        bool changedInCode;

        private System.ComponentModel.IContainer components = null;
        private Panel panel1;
        private Label label1;
        private TextBox eName;
        private Label label2;
        private TextBox eComment;
        private RadioButton eUseSource;
        private RadioButton eUseDll;
        private TextBox eDllPath;
        private Button eTest;
        private TabControl eTabs;
        private TabPage eSourcePage;
        private TabPage eReferencesPage;
        private TabPage eSearchPathsPage;
        private TextBox eSource;
        private TextBox eReferences;
        private TextBox eSearchPaths;

        public CodeForm ()
        {
            InitializeComponent ();
        }

        /// <summary>
        /// A block with neither source nor DLL path starts in source mode.
        /// </summary>
        public override void Execute (NutEditingContext editingContext, NutGroup group, NutBase nut, Form mdi, INutWindowManager nutWindowManager,
                                        IHelpProvider hintSink, AxArgumentSet seedParams, Hyperlink hy)
        {
            // Set before the first control is filled; the finally clears it even if filling
            // throws.
            changedInCode = true;
            codeNut = (CodeNut) nut;
            nutGroup = group;
            try
            {
                eName.Text = nut.Name;
                eComment.Text = nut.Comment;
                if (nut.IsNested)
                {   eName.Enabled = false;
                }
                eSource.Text = codeNut.SourceCode;
                eDllPath.Text = codeNut.DllPath;
                // Worked cases: source null and DLL "x.dll" gives DLL mode; both null gives source
                // mode; both set gives source mode, matching updateNutFromForm, which keeps the
                // source only in that mode.
                eUseSource.Checked = codeNut.SourceCode != null || codeNut.DllPath == null;
                eUseDll.Checked = !eUseSource.Checked;
                // A null array shows as an empty box, and splitLines turns an empty box back into
                // null.
                eReferences.Text = joinLines (codeNut.References);
                eSearchPaths.Text = joinLines (codeNut.DependentDllSearchPaths);
                showMode ();
            }
            finally
            {   changedInCode = false;
            }
            // Runs after changedInCode is cleared, so from here on every change counts as an edit.
            base.Execute (editingContext, group, nut, mdi, nutWindowManager, hintSink, seedParams, hy);
        }

        static string joinLines (string[] lines)
        {
            return lines == null ? "" : string.Join (Environment.NewLine, lines);
        }

        /// <summary>
        /// One entry per non-blank line; no lines gives null.
        /// </summary>
        static string[] splitLines (string text)
        {
            // Splitting on both CR and LF and dropping empty entries handles any line-ending
            // style; for example "a.dll\r\n  \r\n b.dll " yields "a.dll" and "b.dll", because
            // whitespace-only lines are skipped and each entry is trimmed.
            string[] lines = text.Split (new char[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
            System.Collections.Generic.List<string> ret = new System.Collections.Generic.List<string> ();
            foreach (string s in lines)
            {   if (s.Trim ().Length > 0) ret.Add (s.Trim ());
            }
            // Null rather than an empty array, so an emptied list is stored the same way as one
            // that was never set.
            return ret.Count == 0 ? null : ret.ToArray ();
        }

        void showMode ()
        {
            eSource.Enabled = eUseSource.Checked;
            eDllPath.Enabled = eUseDll.Checked;
        }

        /// <summary>
        /// Every edit marks the block dirty, which also makes CodeController compile it afresh.
        /// </summary>
        void anyTextChanged (object sender, EventArgs e)
        {
            // Ignores the events Execute raises while loading the block.
            if (changedInCode) return;
            showMode ();
            nut.SetDirty ();
        }

        /// <summary>
        /// The source is kept only in source mode, because CodeController compiles the source
        /// whenever there is one.
        /// </summary>
        protected override void updateNutFromForm ()
        {
            nut.Name = eName.Text;
            nut.Comment = eComment.Text;
            codeNut.SourceCode = eUseSource.Checked ? eSource.Text : null;
            // The DLL path is kept in either mode, trimmed; a blank box is stored as null, which
            // is what Execute checks when choosing the mode.
            codeNut.DllPath = eDllPath.Text.Trim ().Length == 0 ? null : eDllPath.Text.Trim ();
            codeNut.References = splitLines (eReferences.Text);
            codeNut.DependentDllSearchPaths = splitLines (eSearchPaths.Text);
        }

        private void eTest_Click (object sender, EventArgs e)
        {
            // Writes the form back first so the test uses what is on screen, not the block as it
            // was last stored.
            updateNutFromForm ();
            try
            {
                // A false result returns without the success message; "No errors found." is shown
                // only when Test returns true.
                if (!new CodeController (codeNut, nutGroup.MainPond).Test ())
                    return;
            }
            catch (Exception ex)
            {   MessageForm.ShowOK (this, ex.Message, null, ex);
                // A thrown exception is shown with its message and also ends the handler before
                // the success message.
                return;
            }
            MessageForm.ShowOK (this, "No errors found.");
        }

        protected override void Dispose (bool disposing)
        {
            if (disposing && (components != null))
            {   components.Dispose ();
            }
            base.Dispose (disposing);
        }

        private TextBox codeBox (string name)
        {
            TextBox t = new TextBox ();
            // With these set, Enter and Tab go into the text instead of moving focus or pressing a
            // default button, as code editing needs.
            t.AcceptsReturn = true;
            t.AcceptsTab = true;
            t.Dock = DockStyle.Fill;
            t.Font = new Font (FontFamily.GenericMonospace, 9);
            t.Multiline = true;
            t.Name = name;
            // Horizontal scrolling with WordWrap off keeps long code lines on one line.
            t.ScrollBars = ScrollBars.Both;
            t.WordWrap = false;
            // Every box made here shares this handler, so edits to the source, the references and
            // the search paths all mark the block dirty.
            t.TextChanged += new EventHandler (this.anyTextChanged);
            return t;
        }

        private void InitializeComponent ()
        {
            this.panel1 = new Panel ();
            this.label1 = new Label ();
            this.eName = new TextBox ();
            this.label2 = new Label ();
            this.eComment = new TextBox ();
            this.eUseSource = new RadioButton ();
            this.eUseDll = new RadioButton ();
            this.eDllPath = new TextBox ();
            this.eTest = new Button ();
            this.eTabs = new TabControl ();
            this.eSourcePage = new TabPage ("Source Code");
            this.eReferencesPage = new TabPage ("References");
            this.eSearchPathsPage = new TabPage ("DLL Search Paths");
            // The three code boxes come from codeBox, so they share its font, scrolling and change
            // handler.
            this.eSource = codeBox ("eSource");
            this.eReferences = codeBox ("eReferences");
            this.eSearchPaths = codeBox ("eSearchPaths");
            this.panel1.SuspendLayout ();
            this.eTabs.SuspendLayout ();
            this.SuspendLayout ();
            //
            // panel1
            //
            this.panel1.Controls.Add (this.label1);
            this.panel1.Controls.Add (this.eName);
            this.panel1.Controls.Add (this.label2);
            this.panel1.Controls.Add (this.eComment);
            this.panel1.Controls.Add (this.eUseSource);
            this.panel1.Controls.Add (this.eUseDll);
            this.panel1.Controls.Add (this.eDllPath);
            this.panel1.Controls.Add (this.eTest);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size (560, 86);
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new Point (8, 11);
            this.label1.Name = "label1";
            this.label1.Text = "Name:";
            //
            // eName
            //
            this.eName.Location = new Point (80, 8);
            this.eName.Name = "eName";
            this.eName.Size = new Size (200, 20);
            this.eName.TabIndex = 0;
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new Point (8, 37);
            this.label2.Name = "label2";
            this.label2.Text = "Comment:";
            //
            // eComment
            //
            this.eComment.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.eComment.Location = new Point (80, 34);
            this.eComment.Name = "eComment";
            this.eComment.Size = new Size (472, 20);
            this.eComment.TabIndex = 1;
            //
            // eUseSource
            //
            this.eUseSource.AutoSize = true;
            this.eUseSource.Location = new Point (8, 62);
            this.eUseSource.Name = "eUseSource";
            this.eUseSource.TabIndex = 2;
            this.eUseSource.Text = "Source code";
            // Only eUseSource's CheckedChanged is wired. Both radio buttons sit in panel1, so
            // choosing either one flips eUseSource as well, and this single handler sees the
            // switch in both directions.
            this.eUseSource.CheckedChanged += new EventHandler (this.anyTextChanged);
            //
            // eUseDll
            //
            this.eUseDll.AutoSize = true;
            this.eUseDll.Location = new Point (120, 62);
            this.eUseDll.Name = "eUseDll";
            this.eUseDll.TabIndex = 3;
            this.eUseDll.Text = "DLL:";
            //
            // eDllPath
            //
            this.eDllPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.eDllPath.Location = new Point (176, 60);
            this.eDllPath.Name = "eDllPath";
            this.eDllPath.Size = new Size (290, 20);
            this.eDllPath.TabIndex = 4;
            this.eDllPath.TextChanged += new EventHandler (this.anyTextChanged);
            //
            // eTest
            //
            this.eTest.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.eTest.Location = new Point (477, 58);
            this.eTest.Name = "eTest";
            this.eTest.Size = new Size (75, 23);
            this.eTest.TabIndex = 5;
            this.eTest.Text = "&Test";
            this.eTest.Click += new EventHandler (this.eTest_Click);
            //
            // eTabs
            //
            this.eSourcePage.Controls.Add (this.eSource);
            this.eReferencesPage.Controls.Add (this.eReferences);
            this.eSearchPathsPage.Controls.Add (this.eSearchPaths);
            this.eTabs.Controls.Add (this.eSourcePage);
            this.eTabs.Controls.Add (this.eReferencesPage);
            this.eTabs.Controls.Add (this.eSearchPathsPage);
            this.eTabs.Dock = DockStyle.Fill;
            this.eTabs.Name = "eTabs";
            this.eTabs.TabIndex = 6;
            //
            // CodeForm
            //
            this.ClientSize = new Size (560, 420);
            // Docking is laid out from the last-added control first, so panel1, added after eTabs,
            // claims the top strip and the tab control fills the rest; in the other order the tabs
            // would fill the whole form and the panel would overlap them.
            this.Controls.Add (this.eTabs);
            this.Controls.Add (this.panel1);
            this.Name = "CodeForm";
            this.Text = "Code";
            this.panel1.ResumeLayout (false);
            this.panel1.PerformLayout ();
            this.eTabs.ResumeLayout (false);
            this.ResumeLayout (false);
        }
    }
}
