/*
 * Shows one band of cells from a cloned SlateNut, bound to a parameter shed built from the nut's
 * own parameters plus any arguments passed in. Execute builds the band controller and a top data
 * manager, attaches child managers from top-list cells, sizes the client area to the measured band
 * plus the optional parameter panel, and places the cell controls. Paint draws the band into
 * bandRect. Mouse moves record the hyperlink cell under the pointer, so a click can open its
 * target window with arguments taken from the shed. List edit panels send reload, commit and
 * hyperlink clicks here, and okToDropData asks about unsaved panel changes before any reload or
 * parameter re-entry.
 */
#region Using directives

using System;
using System.Data;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Alrivio.Util;
using Alrivio.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
#endregion

namespace Alrivio.Forms
{
    /// <summary>
    /// Implements IListEditPanelOwner so that list edit panels placed on the band send their
    /// reload, close, commit and hyperlink clicks to the handlers below.
    /// </summary>
    public class SlateViewForm : NutFormBase, IListEditPanelOwner
    {
        /// <summary>
        /// The cloned nut shown by this form; the nut the caller passed in stays unchanged.
        /// </summary>
        protected SlateNut slateNut;
        /// <summary>
        /// Working parameters: the nut's own parameters first, then the passed arguments applied on
        /// top. Painting, hyperlink arguments and @ variables all read from it.
        /// </summary>
        protected AxParameterShed paramShed;
        /// <summary>
        /// The arguments passed to Execute, kept as they were given.
        /// </summary>
        protected AxArgumentSet paramArgs;

        protected SlateBandController bandController;
        protected SlateDataManager topDataManager;
        /// <summary>
        /// Client area taken by the band. It sits below the button panel when that panel is
        /// visible, and mouse positions are shifted by its origin.
        /// </summary>
        protected Rectangle bandRect;
        /// <summary>
        /// Set by MouseMove while the pointer is over a cell with a hyperlink, and null otherwise;
        /// MouseDown opens this cell's hyperlink.
        /// </summary>
        protected CellController hlinkCell;
        private System.ComponentModel.IContainer components;
        private Panel eButtonPanel;
        private LinkLabel eEnterParams;

        #region SlateViewForm
        public SlateViewForm()
        {
            InitializeComponent();
        }
        #endregion

        #region Execute
        public override void Execute(NutEditingContext editingContext, NutGroup group, NutBase nut, System.Windows.Forms.Form mdi, INutWindowManager nutWindowManager, IHelpProvider hintSink, AxArgumentSet paramArgs, Hyperlink hy)
        {
            try
            {
                nut = nut.Clone(); // never modify the passed-in one
                slateNut = (SlateNut)nut;

                this.nutGroup = group;

                // A missing band is replaced with an empty one so the band controller always has a
                // band to lay out.
                if (slateNut.Band == null)
                    slateNut.Band = new Band();

                paramShed = new AxParameterShed();
                this.paramArgs = paramArgs;

                // To the Shed add own AxParams, with OverwriteKeepCurValue = false:

                if(slateNut.Parameters == null)
                    slateNut.Parameters = new AxParameterShed();

                paramShed.Add(slateNut.Parameters,false, true); 

                // To the Shed add passed-in paramArgsAxParams, with OverwriteKeepCurValue = true:

                if (paramArgs != null)
                {
                    try
                    {
                        // Errors from applying the passed arguments are swallowed, so the form
                        // still opens using its own parameter values.
                        paramShed.Apply(paramArgs); 
                    }
                    catch { }
                }

                NullNestedScrollBarProvider scrollbarprov = new NullNestedScrollBarProvider();

                this.bandController = new SlateBandController(slateNut.Band,this.Font, true, scrollbarprov,false,false,nutGroup);

                if (slateNut.Parameters != null)
                {
                    List<string> pnames = new List<string>();
                    // Only the nut's own parameter names go to the data manager; passed arguments
                    // do not add names here.
                    foreach (string pname in slateNut.Parameters.GetNames())
                        pnames.Add(pname);

                    try
                    {
                        topDataManager = new SlateDataManager(paramShed,nutGroup, pnames);// Either via parameter linking, or own params

                        // If InitData fails, the form disposes itself and returns. The finally
                        // block then sees IsDisposed and skips base.Execute, so the window never
                        // shows.
                        if (!bandController.InitData(topDataManager, nut, topDataManager.DummyTable, 0))
                        {
                            base.Dispose();
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Construction errors are reported and then take the same dispose-and-skip
                        // path as a failed InitData.
                        MessageForm.ShowOK(ex.Message, null, ex);
                        base.Dispose();
                        return;
                    }
                }

                // A nest without a list has no data manager to add.
                foreach (CellController cc in bandController.Cells)
                    if (cc is TopListCellController && ((TopListCellController)cc).ChildDataManager != null)
                        topDataManager.AddChildManager(((TopListCellController)cc).ChildDataManager);

                // Counts every entry in the shed, so the Enter Parameters link and its panel
                // appear whenever any parameter exists.
                bool haveParams = (paramShed.Count > 0);
                eEnterParams.Visible = haveParams;
                this.eButtonPanel.Visible = haveParams;
                // Height is measured for the dummy row. For example, bandHeight 200 with the
                // 20-pixel panel visible gives a client height of 224, y = 20 and bandRect (0, 20,
                // width, 200).
                int bandHeight = bandController.Measure(topDataManager.DummyRow, 0, 0, 0, 0, true);
                int height = bandHeight + 4; // fixed edge
                int width = bandController.PrefSize.Width;
                int y = 0;
                if (haveParams) { height += eButtonPanel.Height; y = eButtonPanel.Height; };

                this.ClientSize = new Size(width,height);

                bandRect = new Rectangle(0, y, width, bandHeight);

                // Places the cell controls on this form inside bandRect, using the dummy row as
                // the data source.
                bandController.ShowControls(topDataManager.DummyRow, this, this, bandRect);
            }
            finally
            {
                // Base decides whether to show or not
                if(!IsDisposed)
                    base.Execute(editingContext, group, nut, mdi, nutWindowManager, hintSink, paramArgs, hy);
            }
        }
        #endregion

        #region SlateViewForm_Paint
        private void SlateViewForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {

            // Draws every cell of the band for the dummy row on a window-colour background, with
            // paramShed supplying parameter values.
            bandController.Paint
                     (e.Graphics, bandRect, bandRect, 
                      topDataManager.DummyRow,
                      new System.Drawing.SolidBrush(SystemColors.Window),
                      null, false,paramShed, false,false,0,0,0,0);
        }
        #endregion

        #region commitChanges
        /// <summary>
        /// Saves the dataset behind the panel's table to the group's main pond. Any exception
        /// counts as a failed save and returns false.
        /// </summary>
        private bool commitChanges(ListEditPanel lep)
        {
            try
            {
                AxDataSet ds = (AxDataSet)lep.Controller.DataTable.DataSet;
                return FormsUtils.SaveDataSet(this, ds, nutGroup.MainPond, lep.Controller);
            }
            catch
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Returns true when no panel has unsaved changes or the user answers No. Returns false
        /// when a cell edit cannot be stopped, the user cancels, or a commit fails. Only the form's
        /// direct child controls are scanned.
        /// </summary>
        protected override bool okToDropData()
        {
            List<ListEditPanel> panelsWithChanges = new List<ListEditPanel>();

            // We've got to do a little work to find all the panels with changes

            bool haveChanges = false;

            foreach (Control c in this.Controls)
            {
                if (c is ListEditPanel)
                {
                    ListEditPanel lep = (ListEditPanel)c;

                    // The cell edit is stopped first so that a value still being typed counts in
                    // HasChanges.
                    if (!lep.StopEditingDataCell(false))
                        return false;

                    if (lep.HasChanges)
                    {
                        haveChanges = true;
                        panelsWithChanges.Add(lep);
                    }
                }
            }

            if (!haveChanges)
                return true;

            // Result 2 means Cancel and 1 means No; any other result goes on to commit.
            int res = MessageForm.ShowYESNOCANCEL("There are uncommitted changes. Save now?");
            if (res == 2) // cancel
                return false;

            if (res == 1) // no
                return true;

            // YES: commit all the edits

            foreach (ListEditPanel lep in panelsWithChanges)
                if (!commitChanges(lep))
                    return false;

            return true;
        }


        #region anyEditPanel_ReloadClicked
		/// <summary>
		/// After the user agrees to drop or save changes, the panel's data manager is unloaded and
		/// its top data reloaded. A load error is shown, but the panel is still repainted.
		/// </summary>
		public void anyEditPanel_ReloadClicked(	ListEditPanel sender, 
			ListController listC, CellController cc, DataRow row)
		{
            if (!okToDropData())
                return;

            if (sender.Controller == null)
                return;

            sender.Controller.DataManager.Unload();

            try
            {
                sender.Controller.InitTopData();
            }
            catch(Exception ex)
            {
                MessageForm.ShowOK(ex.Message);
            }
            sender.Invalidate(true);
			}
        #endregion
        #region anyEditPanel_CloseClicked
        public void anyEditPanel_CloseClicked(object sender, System.EventArgs e)
        {
        }
        #endregion
        #region anyEditPanel_CommitClicked
        public void anyEditPanel_CommitClicked(object sender, System.EventArgs e)
        {
            // The result of the commit is not checked here.
            commitChanges((ListEditPanel)sender);
        }
        #endregion
        #region anyEditPanel_HyperlinkClicked
        public void anyEditPanel_HyperlinkClicked(ListEditPanel sender, ListController listC, CellController cc, DataRow row)
        {
            // We could have linked to a Cell in a list which does not have a Hlink, yet
            // has a decoration in a cell with a Hlink. In this case, ignore the cell's Hlink.

            if ((cc == null) || (cc.CellDef == null) || (cc.CellDef.Hyperlink == null))
                return;

            try
            {
                Hyperlink h = cc.CellDef.Hyperlink;
                // The target is resolved relative to the list's nut. Arguments come from the
                // clicked row and the shed, and the target opens in results-only mode.
                NutBase target = h.Target.Resolve(nutGroup, listC.ListNut);

                Alrivio.Util.AxArgumentSet argset = listC.GetHyperlinkArgs(h, row, paramShed);

                nutWindowManager.OpenNutWindow(target, null, NutEditingContext.ResultsOnly, argset, h);
            }
            catch (Exception ex)
            {
                MessageForm.ShowOK(ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Stops if the user refuses to drop changes or ReResolve returns false. Otherwise it
        /// rebinds the band and shows its controls again in the existing bandRect, without resizing
        /// the form.
        /// </summary>
        private void eEnterParams_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            if(!okToDropData())
                return;

            if (!topDataManager.ReResolve())
                return;

            bandController.InitData(topDataManager, nut, null, 0);
            bandController.ShowControls(topDataManager.DummyRow, this,this,bandRect);
        }

        #region SlateViewForm_MouseMove
        private void SlateViewForm_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            int row;
            int col;
            // Mouse coordinates are shifted by the bandRect origin so that they are relative to
            // the band.
            bandController.PointToCell(topDataManager.DummyRow,e.X-bandRect.X,e.Y-bandRect.Y, out row, out col);

            CellController cell = bandController.FindCellController(row, col);

            // store where the hand-cursor is, in case the user clicks

            bool isLink = (cell != null) && (cell.CellDef.Hyperlink != null);

            if (isLink)
            {
                hlinkCell = cell;
                Cursor = Cursors.Hand;
            }
            else
            {
                hlinkCell = null;
                Cursor = Cursors.Default;
            }
        }
        #endregion
        #region SlateViewForm_MouseDown
        private void SlateViewForm_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (hlinkCell != null)
            {
                // Edits are ended before opening so the focused control commits its value first.
                EndEdits();
                openHyperlink(hlinkCell.CellDef.Hyperlink);
            }
        }
        #endregion
        #region EndEdits

        /// <summary>
        /// Moves focus to the next control in tab order and then back, so the active control loses
        /// and regains focus.
        /// </summary>
        public void EndEdits()
        {
            // The only problem with this is that it refocuses on the correct control on
            // the form (callingForm), not on a properly-nested control.

            // LostFocus is not adequate, since the control has not yet lost focus, and the
            // saveEHS code relies on it.

            if(ActiveControl == null)
                return;

            Control previousFocus = ActiveControl;
            this.SelectNextControl (previousFocus, true, false, true, true);
            previousFocus.Select();
        }
        #endregion
        #region openHyperlink
        /// <summary>
        /// Builds a fresh argument set. When ArgsIncludeParams is set, it first copies each shed
        /// parameter's single value and silently skips any that fail. Each Args expression is then
        /// evaluated and overrides a copied value under the same key. Any error is shown and
        /// nothing is opened.
        /// </summary>
        private void openHyperlink(Hyperlink h)
        {
            try
            {
                if(h==null || h.Target==null)
                    return;

                NutBase target = h.Target.Resolve(nutGroup, slateNut);
                if(target==null)
                    return;

                AxArgumentSet argset1 = new AxArgumentSet();

                if(h.ArgsIncludeParams)
                    foreach(string pname in paramShed.GetNames())
                { try { argset1[pname]=paramShed.Get(pname,true).SingleValue; } catch { }}

                // Apply children of h.Args onto argset1, with evaluation using @ and #, and 1st priority to #

                if(h.Args!=null)
                {
                    foreach (string key in h.Args.AllKeys)
                    {
                        string expr = h.Args[key];
                        try
                        {
                            Expr x = new Expr(expr);
                            x.EvalVariable += new Expr_EvalIdentifierHandler(expr_EvalVariable);
                            object obj = x.Calc();
                            // A result that is an Exception is dropped without a message, leaving
                            // that key unset or holding the copied parameter value.
                            if(!(obj is Exception))
                                argset1[key] = obj;
                        }
                        catch(Exception ex)
                        {
                            MessageForm.ShowOK(this,ex.Message,null,ex);
                            return;
                        }
                    }
                }
                nutWindowManager.OpenNutWindow(target, null, NutEditingContext.ResultsOnly, argset1, h);
            }
            catch(Exception ex)
            {
                MessageForm.ShowOK(ex.Message,null,ex);
            }
        }

        private object expr_EvalVariable(object sender, Char prefix, string ident,object tag)
        {
            if(prefix=='@') // Only allow parameters, which have passed from the form that triggered the hlink
            {
                AxParameter p = paramShed.Get(ident,false);
                if(p==null)
                    throw new Exception("Parameter referenced in expression does not exist: " + ident);
                return p.SingleValue;
            }
            else if (prefix=='#')
                throw new Exception("Prefix # not allowed in formulas evaluated at the window level; it can only be used in a list row");
            else throw new Exception("Unavailable variable prefix: " + prefix);
        }

        #endregion

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SlateViewForm));
            this.eButtonPanel = new System.Windows.Forms.Panel();
            this.eEnterParams = new System.Windows.Forms.LinkLabel();
            this.eButtonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // eButtonPanel
            // 
            this.eButtonPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.eButtonPanel.Controls.Add(this.eEnterParams);
            this.eButtonPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.eButtonPanel.Location = new System.Drawing.Point(0, 0);
            this.eButtonPanel.Name = "eButtonPanel";
            this.eButtonPanel.Size = new System.Drawing.Size(341, 20);
            this.eButtonPanel.TabIndex = 0;
            // 
            // eEnterParams
            // 
            this.eEnterParams.AutoSize = true;
            this.eEnterParams.Location = new System.Drawing.Point(3, 0);
            this.eEnterParams.Name = "eEnterParams";
            this.eEnterParams.Size = new System.Drawing.Size(88, 13);
            this.eEnterParams.TabIndex = 1;
            this.eEnterParams.TabStop = true;
            this.eEnterParams.Text = "Enter Parameters";
            this.eEnterParams.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.eEnterParams_LinkClicked);
            // 
            // SlateViewForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(341, 300);
            this.Controls.Add(this.eButtonPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SlateViewForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Auto;
            this.Text = "SlateViewForm";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.SlateViewForm_Paint);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.SlateViewForm_MouseMove);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SlateViewForm_MouseDown);
            this.eButtonPanel.ResumeLayout(false);
            this.eButtonPanel.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
