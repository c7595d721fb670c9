/*
 * Edits one fishnet nut: its name and comment, its formal parameters, the table definitions on the
 * design page, and a preview page that loads the data as editable lists. Execute fills every page
 * from the nut's content and then, unless the context is DesignFirst, resolves parameters,
 * verifies the fishnet and opens on the preview. The changedInCode flag tells the change handlers
 * to ignore events raised while code is setting controls. paramShed holds the resolved parameter
 * values and is rebuilt on every resolution. Leaving or reloading the preview first goes through
 * okToDropData, which can commit pending edits.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DevExpress.XtraBars;
using DevExpress.XtraEditors;

using Alrivio.Data;
using Alrivio.Util;

#endregion

namespace Alrivio.Forms {
    /// <summary>
    /// IParamReferenceFinder is met by ParamReference_IsReferenced below.
    /// </summary>
    public class FishnetForm : NutFormBase, IParamReferenceFinder {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox eName;
        private System.Windows.Forms.TextBox eComment;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel eTablesPanel;
        private System.Windows.Forms.Button eAddTable;
        private System.Windows.Forms.Label label3;
        private ParamListPanel eParams;
        private System.Windows.Forms.Button eCheck;
        private System.Windows.Forms.LinkLabel eEnterParams;
        private System.Windows.Forms.TabControl eTabs;
        private System.Windows.Forms.TabPage eNameXPage;
        private System.Windows.Forms.TabPage eDesignXPage;
        private System.Windows.Forms.TabPage ePreviewXPage;
        private System.Windows.Forms.Panel eResultsButtonPanel;
        private Alrivio.Forms.PanelSeries eResultsSeries;
        private Alrivio.Forms.HelpButton eHelpDesign;
        private System.Windows.Forms.Panel panel3;
        private System.ComponentModel.IContainer components;

        public FishnetForm() {
            // The flag stays true until Execute's finally block clears it, so tab and panel change
            // events raised while InitializeComponent and Execute fill the form are ignored.
            changedInCode = true; // don't add any new tables
            InitializeComponent();
        }

        protected override void Dispose( bool disposing ) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FishnetForm));
            this.label3 = new System.Windows.Forms.Label();
            this.eParams = new Alrivio.Forms.ParamListPanel();
            this.eComment = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.eName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.eTablesPanel = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.eCheck = new System.Windows.Forms.Button();
            this.eAddTable = new System.Windows.Forms.Button();
            this.eEnterParams = new System.Windows.Forms.LinkLabel();
            this.eTabs = new System.Windows.Forms.TabControl();
            this.eNameXPage = new System.Windows.Forms.TabPage();
            this.panel3 = new System.Windows.Forms.Panel();
            this.eDesignXPage = new System.Windows.Forms.TabPage();
            this.ePreviewXPage = new System.Windows.Forms.TabPage();
            this.eResultsSeries = new Alrivio.Forms.PanelSeries();
            this.eResultsButtonPanel = new System.Windows.Forms.Panel();
            this.eHelpDesign = new Alrivio.Forms.HelpButton();
            this.panel1.SuspendLayout();
            this.eTabs.SuspendLayout();
            this.eNameXPage.SuspendLayout();
            this.panel3.SuspendLayout();
            this.eDesignXPage.SuspendLayout();
            this.ePreviewXPage.SuspendLayout();
            this.eResultsButtonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(3, 54);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(60, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Parameters";
            // 
            // eParams
            // 
            this.eParams.Dock = System.Windows.Forms.DockStyle.Fill;
            this.eParams.Location = new System.Drawing.Point(0, 72);
            this.eParams.Name = "eParams";
            this.eParams.Size = new System.Drawing.Size(636, 328);
            this.eParams.TabIndex = 5;
            this.eParams.Changed += new System.EventHandler(this.eParams_Changed);
            // 
            // eComment
            // 
            this.eComment.Location = new System.Drawing.Point(71, 29);
            this.eComment.Margin = new System.Windows.Forms.Padding(3, 3, 12, 3);
            this.eComment.Name = "eComment";
            this.eComment.Size = new System.Drawing.Size(336, 20);
            this.eComment.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 32);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(54, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Comment:";
            // 
            // eName
            // 
            this.eName.Location = new System.Drawing.Point(71, 6);
            this.eName.MaxLength = 32;
            this.eName.Name = "eName";
            this.eName.Size = new System.Drawing.Size(184, 20);
            this.eName.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(38, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Name:";
            // 
            // eTablesPanel
            // 
            this.eTablesPanel.AutoScroll = true;
            this.eTablesPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.eTablesPanel.Location = new System.Drawing.Point(0, 0);
            this.eTablesPanel.Name = "eTablesPanel";
            this.eTablesPanel.Size = new System.Drawing.Size(636, 368);
            this.eTablesPanel.TabIndex = 2;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.eHelpDesign);
            this.panel1.Controls.Add(this.eCheck);
            this.panel1.Controls.Add(this.eAddTable);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 368);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(636, 32);
            this.panel1.TabIndex = 1;
            // 
            // eCheck
            // 
            this.eCheck.Location = new System.Drawing.Point(96, 8);
            this.eCheck.Name = "eCheck";
            this.eCheck.Size = new System.Drawing.Size(75, 23);
            this.eCheck.TabIndex = 1;
            this.eCheck.Text = "&Check";
            this.eCheck.Click += new System.EventHandler(this.eCheck_Click);
            // 
            // eAddTable
            // 
            this.eAddTable.Location = new System.Drawing.Point(8, 8);
            this.eAddTable.Name = "eAddTable";
            this.eAddTable.Size = new System.Drawing.Size(75, 23);
            this.eAddTable.TabIndex = 0;
            this.eAddTable.Text = "&Add Table";
            this.eAddTable.Click += new System.EventHandler(this.eAddTable_Click);
            // 
            // eEnterParams
            // 
            this.eEnterParams.AutoSize = true;
            this.eEnterParams.Location = new System.Drawing.Point(3, 5);
            this.eEnterParams.Name = "eEnterParams";
            this.eEnterParams.Size = new System.Drawing.Size(88, 13);
            this.eEnterParams.TabIndex = 2;
            this.eEnterParams.TabStop = true;
            this.eEnterParams.Text = "Enter Parameters";
            this.eEnterParams.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.eEnterParams_LinkClicked);
            // 
            // eTabs
            // 
            this.eTabs.Controls.Add(this.eNameXPage);
            this.eTabs.Controls.Add(this.eDesignXPage);
            this.eTabs.Controls.Add(this.ePreviewXPage);
            this.eTabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.eTabs.Location = new System.Drawing.Point(0, 0);
            this.eTabs.Name = "eTabs";
            this.eTabs.SelectedIndex = 0;
            this.eTabs.Size = new System.Drawing.Size(644, 426);
            this.eTabs.TabIndex = 2;
            this.eTabs.Text = "xtraTabControl1";
            this.eTabs.SelectedIndexChanged += new System.EventHandler(this.eTabs_SelectedIndexChanged);
            // 
            // eNameXPage
            // 
            this.eNameXPage.Controls.Add(this.eParams);
            this.eNameXPage.Controls.Add(this.panel3);
            this.eNameXPage.Location = new System.Drawing.Point(4, 22);
            this.eNameXPage.Name = "eNameXPage";
            this.eNameXPage.Size = new System.Drawing.Size(636, 400);
            this.eNameXPage.TabIndex = 0;
            this.eNameXPage.Text = "Name/Parameters";
            this.eNameXPage.UseVisualStyleBackColor = true;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.label1);
            this.panel3.Controls.Add(this.eComment);
            this.panel3.Controls.Add(this.label3);
            this.panel3.Controls.Add(this.eName);
            this.panel3.Controls.Add(this.label2);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(636, 72);
            this.panel3.TabIndex = 8;
            // 
            // eDesignXPage
            // 
            this.eDesignXPage.Controls.Add(this.eTablesPanel);
            this.eDesignXPage.Controls.Add(this.panel1);
            this.eDesignXPage.Location = new System.Drawing.Point(4, 22);
            this.eDesignXPage.Name = "eDesignXPage";
            this.eDesignXPage.Size = new System.Drawing.Size(636, 400);
            this.eDesignXPage.TabIndex = 1;
            this.eDesignXPage.Text = "Design";
            this.eDesignXPage.UseVisualStyleBackColor = true;
            // 
            // ePreviewXPage
            // 
            this.ePreviewXPage.Controls.Add(this.eResultsSeries);
            this.ePreviewXPage.Controls.Add(this.eResultsButtonPanel);
            this.ePreviewXPage.Location = new System.Drawing.Point(4, 22);
            this.ePreviewXPage.Name = "ePreviewXPage";
            this.ePreviewXPage.Size = new System.Drawing.Size(636, 400);
            this.ePreviewXPage.TabIndex = 2;
            this.ePreviewXPage.Text = "Preview";
            this.ePreviewXPage.UseVisualStyleBackColor = true;
            // 
            // eResultsSeries
            // 
            this.eResultsSeries.Dock = System.Windows.Forms.DockStyle.Fill;
            this.eResultsSeries.Location = new System.Drawing.Point(0, 24);
            this.eResultsSeries.Name = "eResultsSeries";
            this.eResultsSeries.Size = new System.Drawing.Size(636, 376);
            this.eResultsSeries.TabIndex = 5;
            // 
            // eResultsButtonPanel
            // 
            this.eResultsButtonPanel.Controls.Add(this.eEnterParams);
            this.eResultsButtonPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.eResultsButtonPanel.Location = new System.Drawing.Point(0, 0);
            this.eResultsButtonPanel.Name = "eResultsButtonPanel";
            this.eResultsButtonPanel.Size = new System.Drawing.Size(636, 24);
            this.eResultsButtonPanel.TabIndex = 3;
            // 
            // eHelpDesign
            // 
            this.eHelpDesign.AutoSize = true;
            this.eHelpDesign.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.eHelpDesign.Location = new System.Drawing.Point(178, 8);
            this.eHelpDesign.Name = "eHelpDesign";
            this.eHelpDesign.Size = new System.Drawing.Size(24, 21);
            this.eHelpDesign.TabIndex = 2;
            this.eHelpDesign.Click += new System.EventHandler(this.eHelpDesign_Click);
            // 
            // FishnetForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(644, 426);
            this.Controls.Add(this.eTabs);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FishnetForm";
            this.SizeChanged += new System.EventHandler(this.FishnetForm_SizeChanged);
            this.Load += new System.EventHandler(this.FishnetForm_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.eTabs.ResumeLayout(false);
            this.eNameXPage.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.eDesignXPage.ResumeLayout(false);
            this.ePreviewXPage.ResumeLayout(false);
            this.eResultsButtonPanel.ResumeLayout(false);
            this.eResultsButtonPanel.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Set by Execute; FishnetForm_Load and most handlers dereference it, so they rely on
        /// Execute having run first.
        /// </summary>
        protected FishnetNut netnut;
        /// <summary>
        /// One panel per table definition on the design page, in display order;
        /// setTableTopAndHeight stacks them in this order.
        /// </summary>
        protected List<TableDefPanel> tpanels = new List<TableDefPanel>();
        /// <summary>
        /// Result of the most recent checkFishnet call; true only when Verify returned without
        /// throwing.
        /// </summary>
        protected bool fishnetOK;
        /// <summary>
        /// While true, tpanel_Changed and eTabs_SelectedIndexChanged return at once; code sets it
        /// around tab changes it makes itself, so those changes do not re-enter the handler.
        /// </summary>
        protected bool changedInCode;
        /// <summary>
        /// Data behind the preview page; cleared whenever another page is selected.
        /// </summary>
        protected AxDataSet dataSetShowing;
        /// <summary>
        /// The page selected before the current tab change; the tab handler compares against it to
        /// tell when the preview is being left, and restores it when a switch fails.
        /// </summary>
        protected TabPage curSelectedPage;
        /// <summary>
        /// Null until the first doResolveParams call; each later call replaces it with a new shed.
        /// </summary>
        protected AxParameterShed paramShed;

        /// <summary>
        /// Fills the form from the nut. Unless the context is DesignFirst, it resolves params,
        /// verifies quietly and opens on the preview. In ResultsOnly mode a failure disposes the form,
        /// and on success the form shows only the data.
        /// </summary>
        public override void Execute(NutEditingContext editingContext, NutGroup group, NutBase nut, Form mdi, INutWindowManager nutWindowManager, IHelpProvider hintSink, AxArgumentSet seedParams,
                Hyperlink hy) {
            try {
                // The finally block clears the flag again even if filling the form throws.
                changedInCode = true;
                netnut = (FishnetNut)nut;
                AxFishnet content = netnut.Content;
                eName.Text = nut.Name;
                eComment.Text = nut.Comment;
                if (nut.IsNested) {
                    eName.Enabled = false;
                }
                // Only persistent definitions get a panel; other definitions stay in the content
                // without one. On the first run paramShed is still null when it is passed to Init.
                foreach (AxTableDef tabledef in content.AllTables) {
                    if (tabledef.Persistent) {
                        TableDefPanel tpanel = createTableDefPanel();
                        tpanel.Init(group.MainPond, content, tabledef, group, paramShed);
                        tpanel.InitChoices(group.MainPond, group.GetAllFishnetNames(), content.Params.GetNames());
                    }
                }
                setTableTopAndHeight();
                // Any failure while applying the seed values is ignored, and the form opens
                // anyway.
                if (seedParams != null) {
                    try {
                        content.Params.Apply(seedParams);
                    } catch {
                    }
                }
                eParams.Init(content.Params, group.MainPond);
                eParams.Changed += new EventHandler(eParams_Changed);
                // nutGroup must be set before the resolution and verification below, which read
                // it.
                nutGroup = group;
                bool switchedBackToPreview = false;
                if (editingContext != NutEditingContext.DesignFirst) {
                    // The resolver dialog is shown even when every parameter is already resolved.
                    // The silent check only sets fishnetOK; loadPreview(true) then resolves and
                    // verifies again and shows any errors.
                    bool failed = !doResolveParams(true, false);
                    if (!failed) {
                        checkFishnet(false); // to discover errors in it, not to display them
                        if (fishnetOK && loadPreview(true)) {
                            switchedBackToPreview = true;
                            curSelectedPage = ePreviewXPage;
                        } else {
                            failed = true;
                        }
                    }
                    // After Dispose the finally block still runs, sees IsDisposed and skips
                    // base.Execute.
                    if (failed && editingContext == NutEditingContext.ResultsOnly) {
                        // Abandon this fishnet, since its data could not be shown.
                        Dispose(); // ok to call more than once
                        return;
                    }
                }
                // Without a working preview, the form opens on the design page.
                if (!switchedBackToPreview) {
                    curSelectedPage = eDesignXPage;
                }
                // changedInCode is still true here, so this selection does not run the tab
                // handler; curSelectedPage already matches it.
                eTabs.SelectedTab = curSelectedPage;
            } finally {
                changedInCode = false;
                if (!IsDisposed) {
                    base.Execute(editingContext, group, nut, mdi, nutWindowManager, hintSink, seedParams, hy);
                }
            }
            // In ResultsOnly mode the results list and the Enter Parameters link are moved onto
            // the form itself and the tabs are hidden, so only the data is shown.
            if (editingContext == NutEditingContext.ResultsOnly) {
                SuspendLayout();
                eResultsSeries.Parent = this;
                eResultsButtonPanel.Parent = this;
                eTabs.Hide();
                ResumeLayout();
            }
        }

        private void FishnetForm_Load(object sender, System.EventArgs e) {
            // With no tables yet, the form is shown and painted first, and then the add-table step
            // starts at once.
            if (netnut.Content.AllTables.Count == 0) {
                BringToFront();
                Show();
                Refresh(); // so that you see the design page before you get inundated in messagebox(es)
                eAddTable_Click(this, null);
            }
        }

        protected void setTableTopAndHeight() {
            // AutoScrollPosition.Y is zero or negative, so stacking starts in scrolled
            // coordinates. For example, when scrolled down 50 px with panels 120 and 80 high, the
            // panels go to Top -50 and 70.
            int nextY = eTablesPanel.AutoScrollPosition.Y;
            foreach (TableDefPanel tpanel in tpanels) {
                tpanel.Top = nextY;
                tpanel.Height = tpanel.NaturalHeight;
                nextY += tpanel.Height;
            }
        }


        private void tpanel_DeletingTable(object sender, System.EventArgs e) {
            TableDefPanel tpanel = (TableDefPanel) sender;
            // The index is taken before the control is removed; the panel, its list entry and its
            // definition are all removed, and the rest are restacked.
            int index = tpanels.IndexOf(tpanel);
            eTablesPanel.Controls.Remove(tpanel);
            tpanels.RemoveAt(index);
            netnut.Content.AllTables.Remove(tpanel.tabledef);
            setTableTopAndHeight();
            nut.SetDirty();
        }

        private void tpanel_Changed(object sender, System.EventArgs e) {
            if (changedInCode) {
                return;
            }
            TableDefPanel tpanel = (TableDefPanel) sender;
            // The stack is restacked only when this panel's natural height differs from its
            // current height.
            if (tpanel.NaturalHeight != tpanel.Height) {
                setTableTopAndHeight();
            }
            int index = netnut.Content.AllTables.IndexOf(tpanel.tabledef);
            // The panel's definition is not in the content yet. Persistent definitions that no
            // panel holds are dropped first, walking backwards so RemoveAt does not shift items
            // not yet visited, and then the panel's definition is appended.
            if (index == -1) {
                // Delete any persistent defs that were left around without a panel
                for (int i = netnut.Content.AllTables.Count - 1; i >= 0; i--) {
                    if (netnut.Content.AllTables[i].Persistent && findTableDefPanel(netnut.Content.AllTables[i]) == null) {
                        netnut.Content.AllTables.RemoveAt(i);
                    }
                }
                netnut.Content.AllTables.Add(tpanel.tabledef);
            }
            nut.SetDirty();
        }

        /// <summary>
        /// Matches by reference and returns null when no panel holds the definition.
        /// </summary>
        private object findTableDefPanel(AxTableDef td) {
            foreach (TableDefPanel tpanel in tpanels) {
                if (tpanel.tabledef == td) { return tpanel; }
            }
            return null;
        }

        private TableDefPanel createTableDefPanel() {
            // The panel is registered in tpanels and in the scroll panel, and anchored so it
            // stretches with the width. Its Top is set later by setTableTopAndHeight, and the
            // caller must still call Init and InitChoices.
            TableDefPanel tpanel = new TableDefPanel();
            tpanels.Add(tpanel);
            tpanel.Left = 0;
            tpanel.Width = eTablesPanel.Width;
            tpanel.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            tpanel.DeletingTable += new EventHandler(tpanel_DeletingTable);
            tpanel.Changed += new EventHandler(tpanel_Changed);
            eTablesPanel.Controls.Add(tpanel);
            return tpanel;
        }

        private void eAddTable_Click(object sender, System.EventArgs e) {
            // A blank typed definition is appended to the content, and the panel is initialised
            // without a definition. It is restacked before DoStartStep so the panel is already in
            // place when its first step starts.
            netnut.Content.AllTables.Add(new AxTypedTableDef(netnut.Content, ""));
            TableDefPanel tpanel = createTableDefPanel();
            tpanel.Init(nutGroup.MainPond, netnut.Content, null, nutGroup, paramShed);
            tpanel.InitChoices(nutGroup.MainPond, nutGroup.GetAllFishnetNames(), netnut.Content.Params.GetNames());
            setTableTopAndHeight();
            tpanel.DoStartStep();
        }
        
        protected override void updateNutFromForm() {
            nut.Name = eName.Text;
            nut.Comment = eComment.Text;
            // name validity checked within NutGroup
        }

        /// <summary>
        /// Verify signals a problem by throwing. The outcome goes to fishnetOK, and the message is
        /// shown only when displayErrors is true; Execute passes false so that it only learns the
        /// result.
        /// </summary>
        protected void checkFishnet(bool displayErrors) {
            try {
                netnut.Content.Verify(nutGroup.MainPond,
                    nutGroup,
                    new PreloadedDataLocator(nutGroup),
                    paramShed, 0);
                fishnetOK = true;
            } catch (Exception exc) {
                fishnetOK = false;
                if (displayErrors) {
                    MessageForm.ShowOK(this, exc.Message, null, exc);
                }
            }
        }

        private void eCheck_Click(object sender, System.EventArgs e) {
            // A failure is already reported inside checkFishnet, so only success needs a message
            // here.
            checkFishnet(true);
            if (fishnetOK) {
                MessageForm.ShowOK(this, "No errors found.");
            }
        }

        private void eTabs_SelectedIndexChanged(object sender, System.EventArgs e) {
            if (changedInCode) {
                return;
            }
            // curSelectedPage still holds the page being left.
            if (curSelectedPage == ePreviewXPage) {
                // Leaving preview page. Make sure we can.
                if (!okToDropData()) {
                    // Goes back to the preview with the flag set, so this reselection does not run
                    // the handler again.
                    changedInCode = true;
                    eTabs.SelectedTab = ePreviewXPage;
                    changedInCode = false;
                    return;
                }
            }
            if (eTabs.SelectedTab == ePreviewXPage) {
                // Going to preview page.
                if (!loadPreview(true)) {
                    changedInCode = true;
                    // A preview that fails to load returns the user to the page they came from.
                    eTabs.SelectedTab = curSelectedPage;
                    changedInCode = false;
                    return;
                }
            } else {
                dataSetShowing = null; // don't waste the memory while not on preview page
                eResultsSeries.Clear();
            }
            // Recorded only after the switch has succeeded.
            curSelectedPage = eTabs.SelectedTab;
        }

        /// <summary>
        /// Returns false if doCheckResolve is true and the user cancelled out of the resolve or the check;
        /// Always loads, regardless of structural errors -- so the preview is viable even if there are some.
        /// Returns false if load error (not structural).
        /// </summary>
        protected bool loadPreview(bool doCheckResolve) { // called when user clicks preview page or "enter parameters" on dataset form
            AxFishnet content = netnut.Content;
            if (doCheckResolve) {
                if (!doResolveParams(false, true)) { // call prevents prior preview data from being deleted
                    return false;
                }
                // Errors are shown to the user, and a failed verification stops the load.
                checkFishnet(true);
                if (!fishnetOK) {
                    return false;
                }
            }
            FishnetDataManager fdm;
            // paramShed non-null:
            try {
                // The manager is built on the shed just resolved, or on the existing one when
                // doCheckResolve is false.
                fdm = new FishnetDataManager(paramShed, null, nutGroup, content);
                fdm.EverResolved = true;
                dataSetShowing = fdm.GetData();
                // A null result is thrown into the same catch, so the user sees one message and
                // the method returns false.
                if (dataSetShowing == null) {
                    throw new Exception("Could not load data");
                }
            } catch (Exception e) {
                MessageForm.ShowOK(this, e.Message, null, e);
                return false;
            }

            eResultsSeries.Clear();
            try {
                foreach (AxDataTable tab in dataSetShowing.Tables) {
                    // Only tables without a parent relation get their own panel. Each panel sends
                    // commit and reload back to this form, and panels are added in table order.
                    if (tab.ParentRelations.Count <= 0) { // (top table cannot be cp version)
                        ListNut top = new ListBuilder(tab).Result;
                        ListEditPanel lep = new ListEditPanel();
                        lep.CloseVisible = false;
                        lep.CommitClicked += new EventHandler(anyEditPanel_CommitClicked);
                        lep.ReloadCommand += new ListCommandEventHandler(anyEditPanel_ReloadClicked);
                        ListController topC = new ListController(top,
                                nutGroup,
                                fdm,
                                tab.TableName,
                                this.Font,
                                false,
                                lep.NestedScrollbarProvider);
                        topC.InitTopData();
                        lep.Init(nutGroup.MainPond, topC);
                        eResultsSeries.AddPanel(lep);
                    }
                }
            } catch (Exception e) {
                MessageForm.ShowOK(this, e.Message, null, e);
                return false;
            }
            return true;
        }

        /// <param name="canShortCircuit">
        /// If true, returns false if canForward true,
        /// and resolver forms are skipped if nothing unresolved.</param>
        /// <returns>false if user cancelled out of the dialog or validator failed to resolve.
        /// </returns>
        protected bool doResolveParams(bool showResolved, bool canShortCircuit) { // ends with paramShed non-null
            // The first call creates an empty shed, so the OptionalFilters read below is never
            // null.
            if (paramShed == null) {
                paramShed = new AxParameterShed();
            }

            // Hang onto optional filters even if their params no longer exist until next resolution
            // if the user didn't ask to turn them off
            OptionalFilterList oldFilters = paramShed.OptionalFilters;
            // The old shed is kept so its values can be copied into the new one.
            AxParameterShed otherParams = paramShed;

            // The new shed starts empty and collects the formal parameters of this fishnet and of
            // the fishnets it uses.
            paramShed = new AxParameterShed();
            addParamsFromFishnet(netnut.Content, 0);
            // (do not resolve internal Fishnets)
            if (otherParams != null) {
                // Each name is copied from the old shed where possible; a failure on one name is
                // ignored, and the rest are still copied.
                foreach (string paramName in paramShed.GetNames()) {
                    try {
                        paramShed.Add(otherParams, paramName, true);
                    } catch {
                    }
                }
            }
            // The filters are rebuilt from the fishnet, and each prompt's active state is carried
            // over from the old list. For example, a prompt that was active before stays active.
            paramShed.OptionalFilters.Clear();
            DataManager.AddOptionalFiltersFromFishnet(paramShed, netnut.Content, nutGroup, 0);
            foreach (string prompt in paramShed.OptionalFilters.GetPrompts()) {
                paramShed.OptionalFilters.SetActive(prompt, oldFilters.IsActive(prompt));
            }
            // The dialog's result is returned directly, and the using block disposes the form
            // afterwards.
            using (ResolverForm resolverForm = new ResolverForm()) {
                return resolverForm.ShowDialog(paramShed, this, showResolved, canShortCircuit, nutGroup.MainPond);
            }
        }

        private void addParamsFromFishnet(AxFishnet net, int depth) {
            // must NOT call net.Params.Resolve, because we are
            // supposed to be showing user their *unresolved* formal parameters.

            paramShed.Add(net.Params, false, false);
            foreach (AxTableDef td in net.AllTables) {
                if (td is AxFishnetTableDef) {
                    // The check runs only when a nested fishnet table is reached. At depth 21 it
                    // returns, skipping the rest of that level, although that level's own
                    // parameters were already added. A fishnet that calls itself therefore stops
                    // after 22 levels.
                    if (depth > 20) { // something is wrong; a fishnet probably calls itself
                        return;
                    }
                    // Nested fishnet names that cannot be located are skipped.
                    AxFishnet innerNet = nutGroup.LocateFishnet(((AxFishnetTableDef)td).FishnetName);
                    if (innerNet != null) {
                        addParamsFromFishnet(innerNet, depth + 1);
                    }
                }
            }
        }

        private void eEnterParams_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
            // Pending edits are saved or dropped first. The resolver is then shown even when
            // everything is resolved, and the load skips the second resolve and check.
            if (!okToDropData()) {
                return;
            }
            if (doResolveParams(true, false)) {
                loadPreview(false);
            }
        }

        private void eParams_Changed(object sender, System.EventArgs e) {
            // Every panel's choice lists are rebuilt, so they offer the current parameter names.
            nut.SetDirty();
            foreach (TableDefPanel tpanel in tpanels) {
                tpanel.InitChoices(nutGroup.MainPond, nutGroup.GetAllFishnetNames(), netnut.Content.Params.GetNames());
            }
        }

        public bool ParamReference_IsReferenced(string name) {
            List<AxTableStep> filterSteps;
            List<AxTableDef> defs;
            // Definitions that reference the parameter count at once. A filter step counts only
            // while its optional filter is active, and any other step always counts.
            netnut.Content.GetReferencesToParam(name, nutGroup, out defs, out filterSteps);
            if (defs.Count > 0) { return true; }
            foreach (AxTableStep step in filterSteps) {
                if (step is AxFilterTableStep) {
                    AxFilterTableStep filterStep = (AxFilterTableStep) step;
                    if (!paramShed.OptionalFilters.IsActive(filterStep.Prompt)) {
                        continue; // not actively referenced
                    }
                }
                return true;
            }
            return false;
        }

        private void FishnetForm_SizeChanged(object sender, System.EventArgs e) {
            // Keeps the list inset from both sides by its Left, and 4 px above the bottom. For
            // example, a parent 636 wide with Left 0 gives width 636.
            eParams.Width = eParams.Parent.Width - 2*eParams.Left;
            eParams.Height = eParams.Parent.Height - eParams.Top - 4;
        }

        /// <summary>
        /// The sender is cast with as, so a sender that is not a ListEditPanel reaches
        /// commitChanges as null.
        /// </summary>
        private void anyEditPanel_CommitClicked(object sender, EventArgs e) {
            commitChanges(sender as ListEditPanel);
        }

        public void anyEditPanel_ReloadClicked(ListEditPanel sender, ListController listC, CellController cc, System.Data.DataRow row) {
                // Called when a child editpanel calls out for its parent to reload the data for a nested edit panel
            if (!okToDropData()) {
                return;
            }
            // Reloads with a full resolve and check.
            loadPreview(true);
        }

        protected override bool okToDropData() {
                // Cancel any active editing and ask user to save changes.
                // Result: true if changes have been saved or user doesn't care
                if (curSelectedPage != ePreviewXPage) {
                    return true;
                }

                // Cancel any active editing and ask user to save changes
                List<Control> panels = eResultsSeries.Panels; // cached list
                bool isChange = false;
                foreach (ListEditPanel lep in panels) {
                    // Each panel's in-place cell edit is ended first; if any panel refuses, the
                    // drop is refused too.
                    if (!lep.StopEditingDataCell(false)) {
                        return false;
                    }
                    if (lep.HasChanges) {
                        isChange = true;
                    }
                }
                if (!isChange) {
                    return true;
                }
                // Response 2 refuses the drop, 1 drops the data without saving, and any other
                // value commits every panel.
                int response = MessageForm.ShowYESNOCANCEL("There are uncommitted changes. Save now?");
                if (response == 2) {
                    return false;
                }
                if (response == 1) {
                    return true;
                }
                foreach (ListEditPanel lep in panels) {
                    // The first panel that fails to save stops the loop, and the drop is refused.
                    if (!commitChanges(lep)) {
                        return false;
                    }
                }
                return true;
        }

        private bool commitChanges(ListEditPanel lep) {
            try {
                // Saves the data set behind the panel's table; any exception is reported to the
                // caller as false, meaning not saved.
                AxDataSet ds = (AxDataSet) lep.Controller.DataTable.DataSet;
                return FormsUtils.SaveDataSet(this, ds, nutGroup.MainPond, lep.Controller);
            } catch {
                return false;
            }
        }

        private void eHelpDesign_Click(object sender, EventArgs e) {
            // hintSink is not assigned in this class; it is used with the help topic for this
            // form's design page.
            hintSink.HelpProvider_GetHelp("data subset", null);
        }
    }
}
