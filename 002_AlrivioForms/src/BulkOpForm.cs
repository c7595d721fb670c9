/*
 * Edits a bulk operation's name, comment, data source and ordered step list, and runs those steps
 * through a BulkOpController. Execute fills the widgets from the nut while changedInCode is true,
 * then builds the controller. In the step list, each item's Tag holds that step's index in
 * opNut.Steps. The add, edit, delete and drag handlers keep the list view and opNut.Steps in the
 * same order, and each marks the nut dirty. Running a set of steps fills remainingSteps with
 * indices, and RunRemainingSteps takes them from the front. A UserReview step pauses on the
 * preview tab, and Continue resumes the same queue.
 */
namespace Alrivio.Forms {
    using System;
    using System.Diagnostics;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.Drawing;
    using DevExpress.XtraEditors;
    using Alrivio.Util;
    using Alrivio.Data;
    using System.Collections.Generic;
    using System.Data;
    
    
    /// <summary>
    ///Form for updating a BulkOpNut
    ///
    ///If changedInCode==false we are in a widget's event system and it makes sense to update widgets' contents.
    ///We do not update widgets that triggered the event that led to anything being called.
    ///
    ///Outside the widgets' event system, or in response to changing another widget with changedInCode==true,
    ///anything goes.
    ///</summary>
    public class BulkOpForm : NutFormBase {
        
        private System.ComponentModel.IContainer components;

        protected BulkOpNut opNut;

        /// <summary>
        ///IMPORTANT:  Make sure to call SetDataSource before calling Init() instead of Init() touching the datasource.
        ///This creates a cleaner event structure in this form.
        ///</summary>
        protected BulkOpController opController;
            
        /// <summary>
        /// True only while Execute is loading widgets from the nut, then reset to false, so
        /// handlers can tell code-driven changes from user edits as the class summary describes.
        /// </summary>
        protected bool changedInCode;

        /// <summary>
        ///List of steps to complete before stopping if we are a step in a previewable bulk-op
        ///</summary>
        protected List<int> remainingSteps;

        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.TextBox eComment;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox eName;
        private System.Windows.Forms.Label label2;
        private NutDataSourcePanel eDataSource;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TabControl eTabs;
        private System.Windows.Forms.TabPage eDataSourcePage;
        private System.Windows.Forms.TabPage ePreviewPage;
        private System.Windows.Forms.Panel ePausedForPreviewPanel;
        private System.Windows.Forms.Label label4;
        private ListEditPanel ePreview;
        private System.Windows.Forms.Button eContinue;
        private System.Windows.Forms.TabPage eStepsPage;
        private DragAndDropListView eStepList;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button eDelete;
        private System.Windows.Forms.Button eEdit;
        private System.Windows.Forms.Button eAdd;
        private System.Windows.Forms.Button eRunSelected;
        private System.Windows.Forms.Button eRunAll;
        private System.Windows.Forms.Button eAddUser;
        private HelpButton eHelp;

        public BulkOpForm() {
            InitializeComponent();
        }
        
        /// <summary><see cref="NutFormBase.Execute"/></summary>
        public override void Execute(NutEditingContext editingContext, NutGroup group, NutBase nut, Form mdi, INutWindowManager nutWindowManager, IHelpProvider hintSink, AxArgumentSet seedParams, Hyperlink hy) {
            opNut = (BulkOpNut) nut;
            changedInCode = true;
            nutGroup = group;

            try {
                // Only this controller receives seedParams; eDataSource_Changed rebuilds it with
                // null instead.
                opController = new BulkOpController(opNut, new AxParameterShed(), seedParams, nutGroup);
                
                eName.Text = nut.Name;
                eComment.Text = nut.Comment;
                if (nut.IsNested) { eName.Enabled = false; }
                // Later code reads opNut.DataSource.TableName without a null check, so a missing
                // data source is replaced with an empty one here.
                if (opNut.DataSource == null) {
                    opNut.DataSource = new NutDataSource();
                }
                // SetDataSource must come before Init, as the field comment on opController
                // requires.
                eDataSource.SetDataSource(opNut.DataSource);
                eDataSource.Init(nutGroup, nutWindowManager, this, opNut);
                    
                ePausedForPreviewPanel.Visible = false;
                    
                //  load the step list
                eStepList.Items.Clear();
                // Starts at -1 so the pre-increment gives the first step Tag 0; with three steps
                // the Tags are 0, 1, 2, matching their positions in opNut.Steps.
                int i=-1;
                foreach (BulkOpStep step in opNut.Steps) {
                    ListViewItem li = new ListViewItem(step.ToString());
                    li.Tag = ++i;
                    eStepList.Items.Add(li);
                }

                // A DesignFirst context opens on the data source tab; any other context opens on
                // the steps tab.
                if (editingContext == NutEditingContext.DesignFirst) {
                    eTabs.SelectedTab = eDataSourcePage;
                }
                else {
                    eTabs.SelectedTab = eStepsPage;
                }
                
             }
             catch (Exception exp) {
                 // After a failure the message is shown, but changedInCode is still cleared and
                 // base.Execute still runs.
                 MessageForm.ShowOK("Invalid object", null, exp);
             }
            
            changedInCode = false;
            
            base.Execute(editingContext, group, nut, mdi, nutWindowManager, hintSink, seedParams, hy);
        }

        protected override void updateNutFromForm() {
            nut.Name = eName.Text;
            nut.Comment = eComment.Text;
        }
        
        /// <summary>
        ///IMPORTANT:  Make sure to call SetDataSource before calling Init() instead of Init() touching the datasource
        ///The approach here has a cleaner event structure in this form.
        ///</summary>
        private void eDataSource_Changed(object sender, EventArgs e) {
            // Replacing the controller drops whatever it held, so later previews, edits and runs
            // build their data from the new data source.
            opNut.SetDirty();
            opController = new BulkOpController(opNut, new AxParameterShed(), null, nutGroup);
        }
        
        private void eTabs_SelectedIndexChanged(object sender, EventArgs e) {
            if (eTabs.SelectedTab == ePreviewPage  ||  eTabs.SelectedTab == eStepsPage) {
                // If no table has been chosen yet, clicking over to the preview or steps tab first
                // drives the data source panel as if the user had clicked it.
                if (opNut.DataSource.TableName == null) {
                    eDataSource.SimulateUserClick3();
                }
            }
            
            if (eTabs.SelectedTab == ePreviewPage) { loadPreview(false); }
        }
        
        private void loadPreview(bool forceReload) {
            // Clears the preview first, so a failure below leaves it empty rather than showing
            // stale rows.
            ePreview.Init(null, null);
            
            AxDataSet ds;
            
            try {
                // forceReload is true only from the preview's reload command; switching tabs
                // reuses whatever the controller already has.
                ds = opController.GetDataSet(forceReload);
            }
            catch (Exception x) {
                MessageForm.ShowOK(x.Message, null, x);
                return;
            }
            
            try {
                // Builds a list definition for the data source's table and a controller over the
                // shared DataManager. On any failure the user is sent back to the data source tab.
                ListNut ln = new ListBuilder(
                  (AxDataTable)ds.Tables[opNut.DataSource.TableName], null, true, true, NutDataSourceKind.AllOfOneType
                  ).Result;
                ListController lc = new ListController(ln, nutGroup, opController.DataManager
                  , opNut.DataSource.TableName, this.Font, false, ePreview.NestedScrollbarProvider);
                lc.InitTopData();
                ePreview.Init(((NutGroup)nutGroup).MainPond, lc);
            } catch (Exception exp) {
                MessageForm.ShowOK(exp.Message, null, exp);
                eTabs.SelectedTab = eDataSourcePage;
                return;
            }
        }
        
        /// <summary>
        /// Shows the error and returns null when the data set can't be built; the add and edit
        /// handlers stop on null.
        /// </summary>
        private AxDataSet getDataSetOrShowError() {
            try {
                AxDataSet ds = opController.GetDataSet(false);
                return ds;
            }
            catch (Exception exp) {
                MessageForm.ShowOK("Cannot compute table structure because the data source is not valid.", null, exp);
                return null;
            }
        }

        private void eContinue_Click(object sender, EventArgs e) {
            //  stop preview editing, this will have already fired LostFocus downstream, but no harm in making sure.
            if (!ePreview.StopEditingDataCell(false)) {
                return;
            }
            eTabs.SelectedTab = eStepsPage;
            ePausedForPreviewPanel.Visible = false;
            RunRemainingSteps();
        }

        private void eAdd_Click(object sender, EventArgs e) {
            AxDataSet ds = getDataSetOrShowError();
            if(ds==null) { return; }
            
            using (BulkOpStepForm f = new BulkOpStepForm()) {
                BulkOpStep o = f.ShowDialog(null, nutGroup.MainPond, ds);
                if (o == null) return;
                opNut.Steps.Add(o);
                    
                // The new item's Tag is Count-1, which equals the index of the step just appended
                // to opNut.Steps.
                eStepList.Items.Add(o.ToString()).Focused=true;
                eStepList.FocusedItem.Tag=eStepList.Items.Count-1;
                opNut.SetDirty();
            }
        }

        private void eAddUser_Click(object sender, EventArgs e) {
            using (BulkOpCodeStepForm f = new BulkOpCodeStepForm()) {
                BulkOpStep o = f.ShowDialog(null, nutGroup.MainPond, nutGroup);
                if (o == null) return;
                opNut.Steps.Add(o);
                    
                eStepList.Items.Add(o.ToString()).Focused=true;
                eStepList.FocusedItem.Tag=eStepList.Items.Count-1;
                opNut.SetDirty();
            }
        }

        private void eEdit_Click(object sender, EventArgs e) {
            // Only the first selected step is edited when several are selected.
            if (eStepList.SelectedIndices.Count==0) return;
            int i = eStepList.SelectedIndices[0];

            AxDataSet ds = getDataSetOrShowError();
            if(ds==null) { return; }

            BulkOpStep st = opNut.Steps[i];
            // UserDefined steps open the code step dialog; every other kind opens the table-based
            // dialog with the current data set.
            if (st.Kind == BulkOpStepKind.UserDefined) {
                using (BulkOpCodeStepForm f = new BulkOpCodeStepForm()) {
                    st = f.ShowDialog(st, nutGroup.MainPond, nutGroup);
                }
            } else {
                using (BulkOpStepForm f = new BulkOpStepForm()) {
                    st = f.ShowDialog(st, nutGroup.MainPond, ds);
                }
            }
            // A null result means the dialog was cancelled, so nothing is changed.
            if (st == null) return;

            opNut.Steps[i] = st;
            eStepList.Items[i].Text = st.ToString();
            opNut.SetDirty();
        }

        private void eDelete_Click(object sender, EventArgs e) {
            if (eStepList.SelectedIndices.Count==0) return;

            //  copy tmp list of indices, sort in reverse order, and delete from last to first (so we repect indices)
            List<int> si = new List<int>();
            foreach (int i in eStepList.SelectedIndices) si.Add(i);
            // Sorted ascending and removed from the end. For selected indices 1 and 3, index 3
            // goes first, so index 1 still names the same step.
            si.Sort();
            for (int i=si.Count-1; i>=0; --i) {
                opNut.Steps.RemoveAt(si[i]);
                eStepList.Items.RemoveAt(si[i]);
            }
            // Deletion shifts positions, so every Tag is renumbered to match the new index in
            // opNut.Steps.
            for (int j=0; j<eStepList.Items.Count; ++j) eStepList.Items[j].Tag=j;
            opNut.SetDirty();
        }

        private void eStepList_DragDrop(object sender, DragEventArgs e) {
            // When the drop fires, the items are already in their new order but their Tags still
            // hold the old indices. For Tags 2, 0, 1 the new Steps list is old[2], old[0], old[1],
            // and the Tags become 0, 1, 2.
            List<BulkOpStep> oldList = opNut.Steps;
            lock (this) {
                opNut.Steps=new List<BulkOpStep>();
                int i=-1;
                foreach (ListViewItem li in eStepList.Items) {
                    opNut.Steps.Add(oldList[(int)li.Tag]);
                    li.Tag=++i;
                }
            }
            opNut.SetDirty();   //  must be done last
        }

        private void eRunAll_Click(object sender, EventArgs e) {
            // Queues every step index in list order.
            remainingSteps=new List<int>();
            for (int i=0; i<opNut.Steps.Count; ++i) {
                remainingSteps.Add(i);
            }
            RunRemainingSteps();
        }

        private void eRunSelected_Click(object sender, EventArgs e) {
            remainingSteps=new List<int>();
            for (int i=0; i<opNut.Steps.Count; ++i) {
                // Relies on list item i matching opNut.Steps[i], which the Tag upkeep above
                // preserves.
                if (eStepList.Items[i].Selected) remainingSteps.Add(i);
            }
            RunRemainingSteps();
        }
        
        protected void RunRemainingSteps() {
            if (remainingSteps==null) return;  //  user is still editing, not autorunning something
            bool finishedNormally=true;
            while (remainingSteps.Count>0) {
                // Always takes the head of the queue. Each step is removed only after it runs, or
                // when it pauses.
                BulkOpStep step = opNut.Steps[remainingSteps[0]];
                // The review step is removed before the break, so Continue resumes with the step
                // after it.
                if (step.Kind==BulkOpStepKind.UserReview) {
                    ePausedForPreviewPanel.Visible=true;
                    eTabs.SelectedTab = ePreviewPage;
                    finishedNormally=false;
                    remainingSteps.RemoveAt(0);
                    break;
                }
                try {
                    opController.DoOperation(this, step, hintSink);
                    remainingSteps.RemoveAt(0);
                }
                catch (Exception exp) {  //  caught here for better user thrashing recovery
                    // A failed step empties the queue, so no later queued step runs.
                    remainingSteps.Clear();
                    finishedNormally=false;
                    MessageForm.ShowOK("Bulk operation failed on step: " + step, null, exp);
                }
            }
            // Resetting to null makes a stray Continue call return at once.
            if (remainingSteps.Count==0) remainingSteps=null;  //  in case finish normally at the last thing in the step list
            // Shown only when the queue drained without a pause or failure. An empty queue, such
            // as Run Selected with nothing selected, still reports completion.
            if (finishedNormally) MessageForm.ShowOK("Processing complete");
        }

        private void ePreview_ReloadCommand(ListEditPanel sender, ListController listC, CellController cc, DataRow row) {
            loadPreview(true);
        }

        private void eHelp_Click(object sender, EventArgs e) {
            hintSink.HelpProvider_GetHelp("bulk operation", null);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BulkOpForm));
            this.panel3 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.eComment = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.eName = new System.Windows.Forms.TextBox();
            this.eDataSource = new Alrivio.Forms.NutDataSourcePanel();
            this.label1 = new System.Windows.Forms.Label();
            this.eTabs = new System.Windows.Forms.TabControl();
            this.eDataSourcePage = new System.Windows.Forms.TabPage();
            this.ePreviewPage = new System.Windows.Forms.TabPage();
            this.ePreview = new Alrivio.Forms.ListEditPanel();
            this.ePausedForPreviewPanel = new System.Windows.Forms.Panel();
            this.eContinue = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.eStepsPage = new System.Windows.Forms.TabPage();
            this.eStepList = new Alrivio.Forms.DragAndDropListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.panel2 = new System.Windows.Forms.Panel();
            this.eAddUser = new System.Windows.Forms.Button();
            this.eDelete = new System.Windows.Forms.Button();
            this.eEdit = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.eAdd = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.eRunSelected = new System.Windows.Forms.Button();
            this.eRunAll = new System.Windows.Forms.Button();
            this.eHelp = new Alrivio.Forms.HelpButton();
            this.panel3.SuspendLayout();
            this.eTabs.SuspendLayout();
            this.eDataSourcePage.SuspendLayout();
            this.ePreviewPage.SuspendLayout();
            this.ePausedForPreviewPanel.SuspendLayout();
            this.eStepsPage.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel3
            // 
            this.panel3.AutoSize = true;
            this.panel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel3.Controls.Add(this.eHelp);
            this.panel3.Controls.Add(this.label2);
            this.panel3.Controls.Add(this.eComment);
            this.panel3.Controls.Add(this.label3);
            this.panel3.Controls.Add(this.eName);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(3, 3);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(548, 50);
            this.panel3.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 30);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(54, 13);
            this.label2.TabIndex = 14;
            this.label2.Text = "Comment:";
            // 
            // eComment
            // 
            this.eComment.Location = new System.Drawing.Point(74, 27);
            this.eComment.Name = "eComment";
            this.eComment.Size = new System.Drawing.Size(322, 20);
            this.eComment.TabIndex = 15;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(2, 3);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(38, 13);
            this.label3.TabIndex = 12;
            this.label3.Text = "Name:";
            // 
            // eName
            // 
            this.eName.Location = new System.Drawing.Point(74, 3);
            this.eName.MaxLength = 32;
            this.eName.Name = "eName";
            this.eName.Size = new System.Drawing.Size(184, 20);
            this.eName.TabIndex = 13;
            // 
            // eDataSource
            // 
            this.eDataSource.BackColor = System.Drawing.Color.Snow;
            this.eDataSource.Location = new System.Drawing.Point(77, 59);
            this.eDataSource.Name = "eDataSource";
            this.eDataSource.Size = new System.Drawing.Size(322, 40);
            this.eDataSource.TabIndex = 2;
            this.eDataSource.Changed += new System.EventHandler(this.eDataSource_Changed);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(5, 59);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(65, 13);
            this.label1.TabIndex = 15;
            this.label1.Text = "Data source";
            // 
            // eTabs
            // 
            this.eTabs.Controls.Add(this.eDataSourcePage);
            this.eTabs.Controls.Add(this.ePreviewPage);
            this.eTabs.Controls.Add(this.eStepsPage);
            this.eTabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.eTabs.Location = new System.Drawing.Point(0, 0);
            this.eTabs.Name = "eTabs";
            this.eTabs.SelectedIndex = 0;
            this.eTabs.Size = new System.Drawing.Size(562, 332);
            this.eTabs.TabIndex = 16;
            this.eTabs.SelectedIndexChanged += new System.EventHandler(this.eTabs_SelectedIndexChanged);
            // 
            // eDataSourcePage
            // 
            this.eDataSourcePage.Controls.Add(this.eDataSource);
            this.eDataSourcePage.Controls.Add(this.panel3);
            this.eDataSourcePage.Controls.Add(this.label1);
            this.eDataSourcePage.Location = new System.Drawing.Point(4, 22);
            this.eDataSourcePage.Name = "eDataSourcePage";
            this.eDataSourcePage.Padding = new System.Windows.Forms.Padding(3);
            this.eDataSourcePage.Size = new System.Drawing.Size(554, 306);
            this.eDataSourcePage.TabIndex = 0;
            this.eDataSourcePage.Text = "Data Source";
            this.eDataSourcePage.UseVisualStyleBackColor = true;
            // 
            // ePreviewPage
            // 
            this.ePreviewPage.Controls.Add(this.ePreview);
            this.ePreviewPage.Controls.Add(this.ePausedForPreviewPanel);
            this.ePreviewPage.Location = new System.Drawing.Point(4, 22);
            this.ePreviewPage.Name = "ePreviewPage";
            this.ePreviewPage.Padding = new System.Windows.Forms.Padding(3);
            this.ePreviewPage.Size = new System.Drawing.Size(554, 306);
            this.ePreviewPage.TabIndex = 1;
            this.ePreviewPage.Text = "Preview Intermediate Data";
            this.ePreviewPage.UseVisualStyleBackColor = true;
            // 
            // ePreview
            // 
            this.ePreview.CloseVisible = false;
            this.ePreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ePreview.Location = new System.Drawing.Point(3, 34);
            this.ePreview.Name = "ePreview";
            this.ePreview.Size = new System.Drawing.Size(548, 269);
            this.ePreview.SmallDataMode = false;
            this.ePreview.TabIndex = 0;
            this.ePreview.ReloadCommand += new Alrivio.Forms.ListCommandEventHandler(this.ePreview_ReloadCommand);
            // 
            // ePausedForPreviewPanel
            // 
            this.ePausedForPreviewPanel.BackColor = System.Drawing.SystemColors.Info;
            this.ePausedForPreviewPanel.Controls.Add(this.eContinue);
            this.ePausedForPreviewPanel.Controls.Add(this.label4);
            this.ePausedForPreviewPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.ePausedForPreviewPanel.Location = new System.Drawing.Point(3, 3);
            this.ePausedForPreviewPanel.Name = "ePausedForPreviewPanel";
            this.ePausedForPreviewPanel.Size = new System.Drawing.Size(548, 31);
            this.ePausedForPreviewPanel.TabIndex = 1;
            // 
            // eContinue
            // 
            this.eContinue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.eContinue.BackColor = System.Drawing.SystemColors.Control;
            this.eContinue.Location = new System.Drawing.Point(470, 3);
            this.eContinue.Name = "eContinue";
            this.eContinue.Size = new System.Drawing.Size(75, 23);
            this.eContinue.TabIndex = 1;
            this.eContinue.Text = "Continue";
            this.eContinue.UseVisualStyleBackColor = false;
            this.eContinue.Click += new System.EventHandler(this.eContinue_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(5, 4);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(255, 13);
            this.label4.TabIndex = 0;
            this.label4.Text = "The process is paused for review and edits.";
            // 
            // eStepsPage
            // 
            this.eStepsPage.Controls.Add(this.eStepList);
            this.eStepsPage.Controls.Add(this.panel2);
            this.eStepsPage.Controls.Add(this.panel1);
            this.eStepsPage.Location = new System.Drawing.Point(4, 22);
            this.eStepsPage.Name = "eStepsPage";
            this.eStepsPage.Padding = new System.Windows.Forms.Padding(3);
            this.eStepsPage.Size = new System.Drawing.Size(554, 306);
            this.eStepsPage.TabIndex = 2;
            this.eStepsPage.Text = "Process Steps";
            this.eStepsPage.UseVisualStyleBackColor = true;
            // 
            // eStepList
            // 
            this.eStepList.AllowDrop = true;
            this.eStepList.AllowReorder = true;
            this.eStepList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.eStepList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.eStepList.FullRowSelect = true;
            this.eStepList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.eStepList.HideSelection = false;
            this.eStepList.LineColor = System.Drawing.Color.Red;
            this.eStepList.Location = new System.Drawing.Point(3, 3);
            this.eStepList.Name = "eStepList";
            this.eStepList.Size = new System.Drawing.Size(408, 269);
            this.eStepList.TabIndex = 1;
            this.eStepList.UseCompatibleStateImageBehavior = false;
            this.eStepList.View = System.Windows.Forms.View.Details;
            this.eStepList.DragDrop += new System.Windows.Forms.DragEventHandler(this.eStepList_DragDrop);
            this.eStepList.DoubleClick += new System.EventHandler(this.eEdit_Click);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Step";
            this.columnHeader1.Width = 389;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.eAddUser);
            this.panel2.Controls.Add(this.eDelete);
            this.panel2.Controls.Add(this.eEdit);
            this.panel2.Controls.Add(this.label5);
            this.panel2.Controls.Add(this.eAdd);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel2.Location = new System.Drawing.Point(411, 3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(140, 269);
            this.panel2.TabIndex = 3;
            // 
            // eAddUser
            // 
            this.eAddUser.Location = new System.Drawing.Point(6, 33);
            this.eAddUser.Name = "eAddUser";
            this.eAddUser.Size = new System.Drawing.Size(123, 23);
            this.eAddUser.TabIndex = 1;
            this.eAddUser.Text = "Add User-defined";
            this.eAddUser.UseVisualStyleBackColor = true;
            this.eAddUser.Click += new System.EventHandler(this.eAddUser_Click);
            // 
            // eDelete
            // 
            this.eDelete.Location = new System.Drawing.Point(6, 91);
            this.eDelete.Name = "eDelete";
            this.eDelete.Size = new System.Drawing.Size(123, 23);
            this.eDelete.TabIndex = 3;
            this.eDelete.Text = "Delete";
            this.eDelete.UseVisualStyleBackColor = true;
            this.eDelete.Click += new System.EventHandler(this.eDelete_Click);
            // 
            // eEdit
            // 
            this.eEdit.Location = new System.Drawing.Point(6, 62);
            this.eEdit.Name = "eEdit";
            this.eEdit.Size = new System.Drawing.Size(123, 23);
            this.eEdit.TabIndex = 2;
            this.eEdit.Text = "Edit";
            this.eEdit.UseVisualStyleBackColor = true;
            this.eEdit.Click += new System.EventHandler(this.eEdit_Click);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(3, 160);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(78, 47);
            this.label5.TabIndex = 0;
            this.label5.Text = "Drag/drop to change order";
            // 
            // eAdd
            // 
            this.eAdd.Location = new System.Drawing.Point(6, 4);
            this.eAdd.Name = "eAdd";
            this.eAdd.Size = new System.Drawing.Size(123, 23);
            this.eAdd.TabIndex = 0;
            this.eAdd.Text = "Add";
            this.eAdd.UseVisualStyleBackColor = true;
            this.eAdd.Click += new System.EventHandler(this.eAdd_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.eRunSelected);
            this.panel1.Controls.Add(this.eRunAll);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(3, 272);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(548, 31);
            this.panel1.TabIndex = 2;
            // 
            // eRunSelected
            // 
            this.eRunSelected.Location = new System.Drawing.Point(132, 4);
            this.eRunSelected.Name = "eRunSelected";
            this.eRunSelected.Size = new System.Drawing.Size(120, 23);
            this.eRunSelected.TabIndex = 1;
            this.eRunSelected.Text = "Run Selected Steps";
            this.eRunSelected.UseVisualStyleBackColor = true;
            this.eRunSelected.Click += new System.EventHandler(this.eRunSelected_Click);
            // 
            // eRunAll
            // 
            this.eRunAll.Location = new System.Drawing.Point(6, 4);
            this.eRunAll.Name = "eRunAll";
            this.eRunAll.Size = new System.Drawing.Size(120, 23);
            this.eRunAll.TabIndex = 0;
            this.eRunAll.Text = "Run All Steps";
            this.eRunAll.UseVisualStyleBackColor = true;
            this.eRunAll.Click += new System.EventHandler(this.eRunAll_Click);
            // 
            // eHelp
            // 
            this.eHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.eHelp.AutoSize = true;
            this.eHelp.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.eHelp.Location = new System.Drawing.Point(521, 0);
            this.eHelp.Name = "eHelp";
            this.eHelp.Size = new System.Drawing.Size(24, 21);
            this.eHelp.TabIndex = 17;
            this.eHelp.Click += new System.EventHandler(this.eHelp_Click);
            // 
            // BulkOpForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(562, 332);
            this.Controls.Add(this.eTabs);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "BulkOpForm";
            this.Text = "BulkOpForm";
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.eTabs.ResumeLayout(false);
            this.eDataSourcePage.ResumeLayout(false);
            this.eDataSourcePage.PerformLayout();
            this.ePreviewPage.ResumeLayout(false);
            this.ePausedForPreviewPanel.ResumeLayout(false);
            this.ePausedForPreviewPanel.PerformLayout();
            this.eStepsPage.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    
    
    }
}
