/*
 * Lets the user pick how a string column is edited (list, checkbox, pattern, user-defined code and
 * so on) and converts that choice to and from a ControlString. Setting Text parses the string into
 * cs, and setupControls turns its 'c' clause into a selected kind plus filled-in fields. Reading
 * Text or calling ValidateCS runs readControls, which writes the current controls back into that
 * same clause; the getter then rebuilds the string. Only the panel that matches the selected kind
 * is shown. Initialize fills the code-block choices and is independent of Text.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using System.Collections.Generic;

using Alrivio;
using Alrivio.Data;
using Alrivio.Util;

namespace Alrivio.Forms
{
  /// <summary>
  /// Provides facility to specify the details of a display control attached to a string-valued database column.
  /// </summary>
  public class ControlStringPanel : System.Windows.Forms.UserControl
  {
    // Editor kinds -- indices into the list.
    public const int IDXDEFAULT = 0;
    /// <summary>
    /// These values are positions in eKind's item list, so their order must match the items added
    /// in InitializeComponent. The range IDXLIST through IDXCOMMADELIM shares one editor panel.
    /// </summary>
    public const int IDXLIST = 1;
    public const int IDXCOMBO = 2;
    public const int IDXCODE = 3;
    public const int IDXCOMMADELIM = 4;
    public const int IDXBOOL = 5;
    public const int IDXREGEX = 6;
    public const int IDXIMAGE = 7;
    public const int IDXUDEF = 8;
    public const int IDXCOUNTER = 9;

    private System.Windows.Forms.ListBox eKind;
    private System.Windows.Forms.Panel eListPanel;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.TextBox eListOptions;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.TextBox eCheckTrue;
    private System.Windows.Forms.TextBox eCheckFalse;
    private System.Windows.Forms.Label label8;
    private System.Windows.Forms.ListView ePatternSamples;
    private System.Windows.Forms.ColumnHeader columnHeader1;
    private System.Windows.Forms.ColumnHeader columnHeader2;
    private System.Windows.Forms.Panel eCheckboxPanel;
    private System.Windows.Forms.Panel ePatternPanel;
    private System.Windows.Forms.TextBox ePattern;
    private System.Windows.Forms.Label lbl1;
    private System.Windows.Forms.Panel eUDPanel;
    private DevExpress.XtraEditors.ComboBoxEdit eUDCode;
    private System.Windows.Forms.TextBox eUDClass;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.Panel eCounterPanel;
    private System.Windows.Forms.TextBox eCounterName;
    private System.Windows.Forms.Label label9;
    private System.Windows.Forms.Label label11;
    private System.Windows.Forms.Label label10;
    private System.ComponentModel.Container components;

    /// <summary>
    /// Holds the parsed control string. It is null until Text is set, and readControls changes it
    /// in place each time Text is read or ValidateCS is called.
    /// </summary>
    private ControlString cs;

    public ControlStringPanel()
    {
      InitializeComponent();
      // Each row pairs a regular expression with a sample value. The rows are shown beside
      // ePattern for reference.
      ePatternSamples.Items.AddRange(
        new System.Windows.Forms.ListViewItem[] {
          new System.Windows.Forms.ListViewItem(new string[] {"[A-Z]{4}", "AXIS"}),
          new System.Windows.Forms.ListViewItem(new string[] {"[A-Za-z]*", "AnyAlpha"}),
          new System.Windows.Forms.ListViewItem(new string[] {"[0-9]+", "908"}),
          new System.Windows.Forms.ListViewItem(new string[] {@"NY\-[0-9]{2}\-[A-Z].*", "NY-4-Any"}),
          new System.Windows.Forms.ListViewItem(new string[] {@"[0-9]{3}\-[0-9]{2}\-[0-9]{4}", "382-99-1927"}),
          new System.Windows.Forms.ListViewItem(new string[] {@".*\w.*", "at least one space"}),
        });
      // Every editor panel is docked to fill and starts hidden. Setting eKind to 0 raises
      // SelectedIndexChanged, which decides which panel is visible.
      eListPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      eListPanel.Visible = false;
      eCheckboxPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      eCheckboxPanel.Visible = false;
      ePatternPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      ePatternPanel.Visible = false;
      eKind.SelectedIndex = 0; // default
      eUDPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      eUDPanel.Visible = false;
      eCounterPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      eCounterPanel.Visible = false;
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

  #region Component Designer generated code
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.eKind = new System.Windows.Forms.ListBox();
      this.eListPanel = new System.Windows.Forms.Panel();
      this.eListOptions = new System.Windows.Forms.TextBox();
      this.lbl1 = new System.Windows.Forms.Label();
      this.panel1 = new System.Windows.Forms.Panel();
      this.label1 = new System.Windows.Forms.Label();
      this.eCheckboxPanel = new System.Windows.Forms.Panel();
      this.eCheckFalse = new System.Windows.Forms.TextBox();
      this.eCheckTrue = new System.Windows.Forms.TextBox();
      this.label5 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.ePatternPanel = new System.Windows.Forms.Panel();
      this.ePatternSamples = new System.Windows.Forms.ListView();
      this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
      this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
      this.ePattern = new System.Windows.Forms.TextBox();
      this.label8 = new System.Windows.Forms.Label();
      this.eUDPanel = new System.Windows.Forms.Panel();
      this.eUDCode = new DevExpress.XtraEditors.ComboBoxEdit();
      this.eUDClass = new System.Windows.Forms.TextBox();
      this.label2 = new System.Windows.Forms.Label();
      this.label6 = new System.Windows.Forms.Label();
      this.label7 = new System.Windows.Forms.Label();
      this.eCounterPanel = new System.Windows.Forms.Panel();
      this.eCounterName = new System.Windows.Forms.TextBox();
      this.label9 = new System.Windows.Forms.Label();
      this.label11 = new System.Windows.Forms.Label();
      this.label10 = new System.Windows.Forms.Label();
      this.eListPanel.SuspendLayout();
      this.panel1.SuspendLayout();
      this.eCheckboxPanel.SuspendLayout();
      this.ePatternPanel.SuspendLayout();
      this.eUDPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.eUDCode.Properties)).BeginInit();
      this.eCounterPanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // eKind
      // 
      this.eKind.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right;
      this.eKind.Items.AddRange(new object[] {
                                               "Default",
                                               "List of options",
                                               "List of suggestions",
                                               "Encoded list",
                                               "Multiselect list",
                                               "Checkbox",
                                               "Pattern",
                                               "Image",
                                               "User-defined code",
                                               "Counter"});
      this.eKind.Location = new System.Drawing.Point(0, 24);
      this.eKind.Name = "eKind";
      this.eKind.Size = new System.Drawing.Size(104, 303);
      this.eKind.TabIndex = 0;
      this.eKind.SelectedIndexChanged += new System.EventHandler(this.eKind_SelectedIndexChanged);
      // 
      // eListPanel
      // 
      this.eListPanel.Controls.Add(this.eListOptions);
      this.eListPanel.Controls.Add(this.lbl1);
      this.eListPanel.Location = new System.Drawing.Point(136, 40);
      this.eListPanel.Name = "eListPanel";
      this.eListPanel.Size = new System.Drawing.Size(104, 192);
      this.eListPanel.TabIndex = 1;
      // 
      // eListOptions
      // 
      this.eListOptions.AcceptsReturn = true;
      this.eListOptions.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right;
      this.eListOptions.Location = new System.Drawing.Point(8, 24);
      this.eListOptions.Multiline = true;
      this.eListOptions.Name = "eListOptions";
      this.eListOptions.Size = new System.Drawing.Size(88, 160);
      this.eListOptions.TabIndex = 3;
      // 
      // lbl1
      // 
      this.lbl1.AutoSize = true;
      this.lbl1.Location = new System.Drawing.Point(0, 0);
      this.lbl1.Name = "lbl1";
      this.lbl1.Size = new System.Drawing.Size(72, 13);
      this.lbl1.TabIndex = 2;
      this.lbl1.Text = "List of options";
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.label1);
      this.panel1.Controls.Add(this.eKind);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
      this.panel1.Location = new System.Drawing.Point(0, 0);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(104, 343);
      this.panel1.TabIndex = 0;
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(0, 0);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(71, 13);
      this.label1.TabIndex = 1;
      this.label1.Text = "Editing mode:";
      // 
      // eCheckboxPanel
      // 
      this.eCheckboxPanel.Controls.Add(this.eCheckFalse);
      this.eCheckboxPanel.Controls.Add(this.eCheckTrue);
      this.eCheckboxPanel.Controls.Add(this.label5);
      this.eCheckboxPanel.Controls.Add(this.label4);
      this.eCheckboxPanel.Controls.Add(this.label3);
      this.eCheckboxPanel.Location = new System.Drawing.Point(248, 40);
      this.eCheckboxPanel.Name = "eCheckboxPanel";
      this.eCheckboxPanel.Size = new System.Drawing.Size(152, 88);
      this.eCheckboxPanel.TabIndex = 3;
      // 
      // eCheckFalse
      // 
      this.eCheckFalse.Location = new System.Drawing.Point(104, 56);
      this.eCheckFalse.Name = "eCheckFalse";
      this.eCheckFalse.Size = new System.Drawing.Size(40, 20);
      this.eCheckFalse.TabIndex = 6;
      this.eCheckFalse.Text = "N";
      // 
      // eCheckTrue
      // 
      this.eCheckTrue.Location = new System.Drawing.Point(104, 32);
      this.eCheckTrue.Name = "eCheckTrue";
      this.eCheckTrue.Size = new System.Drawing.Size(40, 20);
      this.eCheckTrue.TabIndex = 5;
      this.eCheckTrue.Text = "Y";
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(8, 56);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(83, 13);
      this.label5.TabIndex = 4;
      this.label5.Text = "If cleared, store:";
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(8, 32);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(90, 13);
      this.label4.TabIndex = 3;
      this.label4.Text = "If checked, store:";
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(0, 0);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(55, 13);
      this.label3.TabIndex = 2;
      this.label3.Text = "Checkbox";
      // 
      // ePatternPanel
      // 
      this.ePatternPanel.Controls.Add(this.ePatternSamples);
      this.ePatternPanel.Controls.Add(this.ePattern);
      this.ePatternPanel.Controls.Add(this.label8);
      this.ePatternPanel.Location = new System.Drawing.Point(248, 144);
      this.ePatternPanel.Name = "ePatternPanel";
      this.ePatternPanel.Size = new System.Drawing.Size(200, 176);
      this.ePatternPanel.TabIndex = 4;
      // 
      // ePatternSamples
      // 
      this.ePatternSamples.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right;
      this.ePatternSamples.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                      this.columnHeader1,
                                                                                      this.columnHeader2});
      this.ePatternSamples.Location = new System.Drawing.Point(8, 40);
      this.ePatternSamples.Name = "ePatternSamples";
      this.ePatternSamples.Size = new System.Drawing.Size(184, 128);
      this.ePatternSamples.TabIndex = 7;
      this.ePatternSamples.UseCompatibleStateImageBehavior = false;
      this.ePatternSamples.View = System.Windows.Forms.View.Details;
      // 
      // columnHeader1
      // 
      this.columnHeader1.Text = "Pattern";
      this.columnHeader1.Width = 72;
      // 
      // columnHeader2
      // 
      this.columnHeader2.Text = "Sample Match";
      this.columnHeader2.Width = 85;
      // 
      // ePattern
      // 
      this.ePattern.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right);
      this.ePattern.Location = new System.Drawing.Point(8, 16);
      this.ePattern.Name = "ePattern";
      this.ePattern.Size = new System.Drawing.Size(184, 20);
      this.ePattern.TabIndex = 5;
      // 
      // label8
      // 
      this.label8.AutoSize = true;
      this.label8.Location = new System.Drawing.Point(0, 0);
      this.label8.Name = "label8";
      this.label8.Size = new System.Drawing.Size(41, 13);
      this.label8.TabIndex = 2;
      this.label8.Text = "Pattern";
      // 
      // eUDPanel
      // 
      this.eUDPanel.Controls.Add(this.eUDCode);
      this.eUDPanel.Controls.Add(this.eUDClass);
      this.eUDPanel.Controls.Add(this.label2);
      this.eUDPanel.Controls.Add(this.label6);
      this.eUDPanel.Controls.Add(this.label7);
      this.eUDPanel.Location = new System.Drawing.Point(136, 245);
      this.eUDPanel.Name = "eUDPanel";
      this.eUDPanel.Size = new System.Drawing.Size(217, 88);
      this.eUDPanel.TabIndex = 5;
      // 
      // eUDCode
      // 
      this.eUDCode.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right);
      this.eUDCode.EditValue = "";
      this.eUDCode.Location = new System.Drawing.Point(75, 30);
      this.eUDCode.Name = "eUDCode";
      this.eUDCode.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                                                                                                    new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
      this.eUDCode.Size = new System.Drawing.Size(131, 20);
      this.eUDCode.TabIndex = 7;
      // 
      // eUDClass
      // 
      this.eUDClass.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right);
      this.eUDClass.Location = new System.Drawing.Point(75, 56);
      this.eUDClass.Name = "eUDClass";
      this.eUDClass.Size = new System.Drawing.Size(131, 20);
      this.eUDClass.TabIndex = 6;
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(8, 56);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(61, 13);
      this.label2.TabIndex = 4;
      this.label2.Text = "Class name";
      // 
      // label6
      // 
      this.label6.AutoSize = true;
      this.label6.Location = new System.Drawing.Point(8, 32);
      this.label6.Name = "label6";
      this.label6.Size = new System.Drawing.Size(61, 13);
      this.label6.TabIndex = 3;
      this.label6.Text = "Code block";
      // 
      // label7
      // 
      this.label7.AutoSize = true;
      this.label7.Location = new System.Drawing.Point(0, 0);
      this.label7.Name = "label7";
      this.label7.Size = new System.Drawing.Size(67, 13);
      this.label7.TabIndex = 2;
      this.label7.Text = "User defined";
      // 
      // eCounterPanel
      // 
      this.eCounterPanel.Controls.Add(this.label10);
      this.eCounterPanel.Controls.Add(this.eCounterName);
      this.eCounterPanel.Controls.Add(this.label9);
      this.eCounterPanel.Controls.Add(this.label11);
      this.eCounterPanel.Location = new System.Drawing.Point(359, 245);
      this.eCounterPanel.Name = "eCounterPanel";
      this.eCounterPanel.Size = new System.Drawing.Size(217, 88);
      this.eCounterPanel.TabIndex = 6;
      // 
      // eCounterName
      // 
      this.eCounterName.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right);
      this.eCounterName.Location = new System.Drawing.Point(87, 29);
      this.eCounterName.MaxLength = 32;
      this.eCounterName.Name = "eCounterName";
      this.eCounterName.Size = new System.Drawing.Size(119, 20);
      this.eCounterName.TabIndex = 6;
      // 
      // label9
      // 
      this.label9.AutoSize = true;
      this.label9.Location = new System.Drawing.Point(8, 29);
      this.label9.Name = "label9";
      this.label9.Size = new System.Drawing.Size(73, 13);
      this.label9.TabIndex = 4;
      this.label9.Text = "Counter name";
      // 
      // label11
      // 
      this.label11.AutoSize = true;
      this.label11.Location = new System.Drawing.Point(0, 0);
      this.label11.Name = "label11";
      this.label11.Size = new System.Drawing.Size(44, 13);
      this.label11.TabIndex = 2;
      this.label11.Text = "Counter";
      // 
      // label10
      // 
      this.label10.Location = new System.Drawing.Point(8, 54);
      this.label10.Name = "label10";
      this.label10.Size = new System.Drawing.Size(165, 34);
      this.label10.TabIndex = 7;
      this.label10.Text = "Prefix with Axis ID, for example: SATURN.job";
      // 
      // ControlStringPanel
      // 
      this.Controls.Add(this.eCounterPanel);
      this.Controls.Add(this.eUDPanel);
      this.Controls.Add(this.eListPanel);
      this.Controls.Add(this.ePatternPanel);
      this.Controls.Add(this.eCheckboxPanel);
      this.Controls.Add(this.panel1);
      this.Name = "ControlStringPanel";
      this.Size = new System.Drawing.Size(588, 343);
      this.eListPanel.ResumeLayout(false);
      this.eListPanel.PerformLayout();
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.eCheckboxPanel.ResumeLayout(false);
      this.eCheckboxPanel.PerformLayout();
      this.ePatternPanel.ResumeLayout(false);
      this.ePatternPanel.PerformLayout();
      this.eUDPanel.ResumeLayout(false);
      this.eUDPanel.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.eUDCode.Properties)).EndInit();
      this.eCounterPanel.ResumeLayout(false);
      this.eCounterPanel.PerformLayout();
      this.ResumeLayout(false);

    }
  #endregion

    public void Initialize(NutGroup nutGroup)
    {
      // Clearing first keeps repeated calls from adding the Code items twice.
      eUDCode.Properties.Items.Clear();
      eUDCode.Properties.Items.AddRange(nutGroup.GetAllByClass(NutType.Code));
    }

    /// <summary>
    /// The getter returns "" until a value has been assigned. After that, each read first rewrites
    /// the 'c' clause from the controls, so it can throw the same encoded-list error as ValidateCS.
    /// The setter replaces cs completely and reloads the controls from it.
    /// </summary>
    public string Text
    {
      get
      {
        if (cs == null) return "";
        readControls();
        return cs.Build();
      }
      set
      {
        cs = new ControlString(value);
        setupControls();
      }
    }

    /// <summary>
    /// Force a parse to check for errors entered in a text box. The caller
    /// must trap exceptions.
    /// </summary>
    public void ValidateCS()
    {
      // Text must be set first, because readControls writes into cs.
      readControls();
    }

    private void eKind_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      int selectedIndex = eKind.SelectedIndex;
      // Kinds 1 to 4 all use eListPanel, and lbl1 shows the chosen kind's name. For example, index
      // 3 shows the list panel with the label "Encoded list".
      eListPanel.Visible = (selectedIndex >= IDXLIST) && (selectedIndex <= IDXCOMMADELIM);
      eCheckboxPanel.Visible = (selectedIndex == IDXBOOL);
      ePatternPanel.Visible = (selectedIndex == IDXREGEX);
      eUDPanel.Visible = (selectedIndex == IDXUDEF);
      eCounterPanel.Visible = (selectedIndex == IDXCOUNTER);
      lbl1.Text = eKind.SelectedItem.ToString();
    }


    private void setupControls()
    {
      // Only the 'c' clause is read here. If it is absent, the kind falls back to Default; other
      // clauses in cs are left alone.
      ControlString.Clause clause = cs.Get('c');
      if (clause == null)
      {
        eKind.SelectedIndex = 0;
        return;
      }

      // Heads are matched exactly and are case-sensitive. An unrecognised head leaves eKind at
      // whatever it was already set to.
      if (clause.Head.Equals("list"))			// list of options
      {
        eKind.SelectedIndex = IDXLIST;
        eListOptions.Lines = clause.Tail;
      }

      else if (clause.Head.Equals("combo")) 	// list of suggestions
      {
        eKind.SelectedIndex = IDXCOMBO;
        eListOptions.Lines = clause.Tail;
      }

      else if (clause.Head.Equals("code")) 		// encoded list of options
      {
        eKind.SelectedIndex = IDXCODE;
        eListOptions.Lines = clause.Tail;
      }

      else if (clause.Head.Equals("comma")) 	// comma-delimited
      {
        eKind.SelectedIndex = IDXCOMMADELIM;
        eListOptions.Lines = clause.Tail;
      }

      else if (clause.Head.Equals("bool")) 		// checkbox
      {
        eKind.SelectedIndex = IDXBOOL;
        // If the tail has fewer than two entries, the exception is swallowed. For example, a tail
        // of ["T"] sets the checked value and leaves the cleared box at its previous text, which
        // starts as "N".
        try
        {
          eCheckTrue.Text = clause.Tail[0];
          eCheckFalse.Text = clause.Tail[1];
        }
        catch
        {}
      }

      else if (clause.Head.Equals("regex")) 		// pattern
      {
        eKind.SelectedIndex = IDXREGEX;
        try
        {
          ePattern.Text = clause.Tail[0];
        }
        catch
        {}
      }

      else if (clause.Head.Equals("image")) 		// image/blob
        eKind.SelectedIndex = IDXIMAGE;

      else if (clause.Head.Equals("udef")) 		// user-defined code
      {
        eKind.SelectedIndex = IDXUDEF;
        try
        {
          // eUDCode's text is set directly, so it need not be one of the items loaded by
          // Initialize.
          eUDCode.Text = clause.Tail[0];
          eUDClass.Text = clause.Tail[1];
        }
        catch
        {}
      }

      else if (clause.Head.Equals("count")) 		// counter value
      {
        eKind.SelectedIndex = IDXCOUNTER;
        try
        {
          eCounterName.Text = clause.Tail[0];
        }
        catch
        {}
      }
    }

    private void readControls()
    {
      // The list lines are read for every kind, but only the four list kinds use them.
      string[] htmlLines = eListOptions.Lines;
      switch (eKind.SelectedIndex)
      {
        case IDXDEFAULT:      // default 
          // Removing the clause makes the built string carry no 'c' clause at all, which
          // setupControls reads back as Default.
          cs.Remove('c');
          break;
        case IDXLIST:       // list of options
          cs.AddOrReplace('c', new ControlString.Clause("list", htmlLines));
          break;
        case IDXCOMBO:      // list of suggestions
          cs.AddOrReplace('c', new ControlString.Clause("combo", htmlLines));
          break;
        case IDXCOMMADELIM:     // comma-delimited
          cs.AddOrReplace('c', new ControlString.Clause("comma", htmlLines));
          break;      
        case IDXCODE:     // list of encoded options
          // Encoded lists are trimmed and blank lines are dropped, while the other list kinds keep
          // the raw lines. For example, "A=Apple", "  " and " B=Banana " become
          // ["A=Apple","B=Banana"]. A line such as "C" throws before cs is changed.
          List<string> lines = new List<string>();
          string trim;
          foreach (string line in htmlLines)
          {
            trim = line.Trim();
            if (trim.Length > 0)
            {
              if (trim.IndexOf('=') == -1) throw new Exception("Each line in an encoded list must be in the form CODE=DISPLAY");
              else lines.Add(trim);
            }
          }
          cs.AddOrReplace('c', new ControlString.Clause("code", lines.ToArray()));
          break;
        case IDXBOOL:       // checkbox options
          // The checked value comes first, matching the Tail[0] and Tail[1] order that
          // setupControls reads.
          string[] options = new string[] {eCheckTrue.Text, eCheckFalse.Text};
          cs.AddOrReplace('c', new ControlString.Clause("bool", options));
          break;
        case IDXREGEX:      // pattern
          string[] match = new string[] {ePattern.Text};
          cs.AddOrReplace('c', new ControlString.Clause("regex", match));
          break;
        case IDXIMAGE:      // image/blob
          // An image clause carries a head with no tail values.
          cs.AddOrReplace('c', new ControlString.Clause("image"));
          break;
        case IDXUDEF:     // user-defined code
          // The code block comes first and the class name second, mirroring setupControls.
          string[] udef = new string[] {eUDCode.Text, eUDClass.Text};
          cs.AddOrReplace('c', new ControlString.Clause("udef", udef));
          break;
        case IDXCOUNTER:    // counter value
          // The name is limited to 32 characters by eCounterName.MaxLength.
          string[] counter = new string[] {eCounterName.Text};
          cs.AddOrReplace('c', new ControlString.Clause("count", counter));
          break;
      }
    }
  }
}
