/*
 * Base control with a caption and three links, for choosing or creating a referenced nested nut.
 * Each link records its number in whichLinkClicked and calls a virtual doAction method that
 * derived classes override. Their overrides can call showMenu, which lists the allowed nut types
 * and passes the chosen tag to doHandleMenuItem; doChangeLink, which saves or drops a nested
 * object; or askUserForReferencedNut. baseInit must supply the group, types, manager, form and nut
 * before these helpers run. Each modal step is wrapped in StartingDialog and EndingDialog events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Drawing;
using Alrivio.Util;
using Alrivio.Data;

namespace Alrivio.Forms
{
    public class UsedNutPanelBase : UserControl
    {
        public UsedNutPanelBase()
        {
            InitializeComponent();
            // setTexts is virtual and runs from this constructor, so a derived override runs
            // before the derived constructor body and cannot rely on fields set there.
            setTexts();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) components.Dispose();
            }
            base.Dispose(disposing);
        }
        private IContainer components;
        protected Label eCaption;
        protected LinkLabel linkLabel1;
        protected LinkLabel linkLabel2;
        ToolStripMenuItem toolStripMenuItem1;
        ContextMenuStrip eMenu;
        protected LinkLabel linkLabel3;
        /// <summary>
        /// Set by the link click handlers before they call doActionx().
        /// </summary>
        protected int whichLinkClicked;
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.eCaption = new System.Windows.Forms.Label();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.linkLabel2 = new System.Windows.Forms.LinkLabel();
            this.eMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.linkLabel3 = new System.Windows.Forms.LinkLabel();
            this.eMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // eCaption
            // 
            this.eCaption.Dock = System.Windows.Forms.DockStyle.Top;
            this.eCaption.Location = new System.Drawing.Point(0, 0);
            this.eCaption.Name = "eCaption";
            this.eCaption.Size = new System.Drawing.Size(268, 16);
            this.eCaption.TabIndex = 0;
            this.eCaption.Text = "(none)";
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(0, 16);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(38, 13);
            this.linkLabel1.TabIndex = 1;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Create";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // linkLabel2
            // 
            this.linkLabel2.AutoSize = true;
            this.linkLabel2.Location = new System.Drawing.Point(81, 16);
            this.linkLabel2.Name = "linkLabel2";
            this.linkLabel2.Size = new System.Drawing.Size(76, 13);
            this.linkLabel2.TabIndex = 2;
            this.linkLabel2.TabStop = true;
            this.linkLabel2.Text = "Select Existing";
            this.linkLabel2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel2_LinkClicked);
            // 
            // eMenu
            // 
            this.eMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1});
            this.eMenu.Name = "eMenu";
            this.eMenu.Size = new System.Drawing.Size(180, 26);
            this.eMenu.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.eMenu_Closed);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(179, 22);
            this.toolStripMenuItem1.Text = "toolStripMenuItem1";
            // 
            // linkLabel3
            // 
            this.linkLabel3.AutoSize = true;
            this.linkLabel3.Location = new System.Drawing.Point(176, 16);
            this.linkLabel3.Name = "linkLabel3";
            this.linkLabel3.Size = new System.Drawing.Size(73, 13);
            this.linkLabel3.TabIndex = 3;
            this.linkLabel3.TabStop = true;
            this.linkLabel3.Text = "Choose Table";
            this.linkLabel3.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel3_LinkClicked);
            // 
            // UsedNutPanelBase
            // 
            this.Controls.Add(this.linkLabel3);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.eCaption);
            this.Controls.Add(this.linkLabel2);
            this.Name = "UsedNutPanelBase";
            this.Size = new System.Drawing.Size(268, 40);
            this.eMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #region Members relating to data this control works on.
        /// <summary>
        /// Passed on in various ways. VERY IMPORTANT: defines which related nuts can be chosen.
        /// </summary>
        protected NutGroup nutGroup;
        /// <summary>
        /// At present, only nest managers (forms) implement this.
        /// </summary>
        protected INutWindowManager nutWindowManager;
        protected NutFormBase owningForm;
        protected NutBase owningNut;
        /// <summary>
        /// Starts empty, so showMenu does nothing until baseInit supplies a non-empty array.
        /// </summary>
        protected NutType[] allowedNutTypes = new NutType[0];
        #endregion
        #region Events and related such
        /// <summary>
        /// Fired when either of these four action methods has done anything.
        /// Also by derived classes at appropriate points.
        /// </summary>
        public event EventHandler Changed;
        /// <summary>
        /// fired after the user goes through (what amounts to)
        /// new nut creation process.
        /// Note that this event is not fired in the initial
        /// configuration loop.
        /// </summary>
        public event UsedNutEventHandler UsedNutCreated;
        public event EventHandler StartingDialog;
        public event EventHandler EndingDialog;
        #endregion
        #region Public methods
        /// <summary>
        /// The link handlers never read their event args, so passing null is enough to simulate a
        /// click.
        /// </summary>
        public void SimulateUserClick1()
        {
            this.linkLabel1_LinkClicked(this, null);
        }
        public void SimulateUserClick2()
        {
            this.linkLabel2_LinkClicked(this, null);
        }
        public void SimulateUserClick3()
        {
            this.linkLabel3_LinkClicked(this, null);
        }
        #endregion
        #region Protected methods
        /// <summary>
        /// Only stores its arguments. A null group makes askUserForReferencedNut return null, and
        /// an empty type array makes showMenu return at once.
        /// </summary>
        protected void baseInit(NutGroup group, NutType[] allowedNutTypes,
            INutWindowManager nutWindowManager,
            NutFormBase owningForm, NutBase owningNut)
        {
            this.nutGroup = group;
            this.allowedNutTypes = allowedNutTypes;
            this.nutWindowManager = nutWindowManager;
            this.owningForm = owningForm;
            this.owningNut = owningNut;
        }
        protected virtual void setTexts()
        {
        }
        protected virtual void doAction1() { }
        protected virtual void doAction2() { }
        protected virtual void doAction3() { }
        protected void onChanged()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            whichLinkClicked = 1;
            doAction1();
        }
        private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            whichLinkClicked = 2;
            doAction2();
        }
        private void linkLabel3_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            whichLinkClicked = 3;
            doAction3();
        }
        /// <summary>
        /// onStartingDialog is raised here, but the matching onEndingDialog is raised in
        /// createMenuItem_Click, or in eMenu_Closed when the menu closes without a choice.
        /// </summary>
        protected void showMenu(Control caller, bool includeAllOfOneType)
        {
            // Returns before StartingDialog is raised, so no EndingDialog is owed on this path.
            if (allowedNutTypes == null || allowedNutTypes.Length == 0)
                return;     // e.g. table panel
            onStartingDialog();
            eMenu.Items.Clear();
            if (includeAllOfOneType)
            {
                ToolStripMenuItem allitem = new ToolStripMenuItem("All Records", null, new EventHandler(createMenuItem_Click));
                // The tag -2 marks "All Records". createMenuItem_Click passes -2 on unchanged but
                // maps it to NutType value 0 for its second argument.
                allitem.Tag = -2;
                eMenu.Items.Add(allitem);
            }
            foreach (NutType ntype in allowedNutTypes)
            {
                // Any only picks an existing object of any type; there is nothing to create.
                if (ntype == NutType.Any && whichLinkClicked == 1)
                    continue;
                ToolStripMenuItem item =
                   new ToolStripMenuItem(FormsUtils.NUTDISPLAYNAMES[(int)ntype], null, new EventHandler(createMenuItem_Click));
                item.Tag = (int)ntype;
                eMenu.Items.Add(item);
            }
            // With exactly one entry the click is handled at once and the menu is never shown, so
            // eMenu_Closed does not run. createMenuItem_Click then raises the EndingDialog
            // matching the StartingDialog above.
            if (eMenu.Items.Count == 1)
                // menu with one item is silly; either include all recs there or not; so do the immediately
                createMenuItem_Click(eMenu.Items[0], EventArgs.Empty);
            else
                eMenu.Show(caller, Point.Empty);
        }
        protected void onUsedNutCreated(NutBase.UsedNut usedNut)
        {
            if (UsedNutCreated != null)
                UsedNutCreated(this, usedNut);
        }
        protected bool usedNutIsOpen(NutBase.UsedNut usedNut)
        {
            // A reference that resolves to nothing counts as not open. Otherwise the nut is open
            // if DependentFormManager finds an inner form for it; the user is then warned, that
            // form is brought to the front and the method returns true.
            NutBase theNut = usedNut.Resolve(nutGroup, owningNut);
            if (theNut == null)
                return false;
            Form innerForm = DependentFormManager.GetInnerForm(owningForm, theNut);
            if (innerForm != null)
            {
                this.onStartingDialog();
                MessageForm.ShowOK(this.FindForm(), "The action can't continue because the nested object is open in another window.");
                this.onEndingDialog();
                innerForm.BringToFront();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Attempt to change a nested object reference.
        /// </summary>
        /// <param name="usedNut">the current reference</param>
        /// <param name="newUsedNut">the reference to use instead; null for none</param>
        /// <returns>true if the reference is to be changed</returns>
        protected bool doChangeLink(NutBase.UsedNut usedNut, out NutBase.UsedNut newUsedNut)
        {
            // MessageForm results are read as 0 = yes, 2 = cancel and anything else = no. A return
            // of true with a null newUsedNut means the reference is to be removed.
            newUsedNut = null;
            if (usedNutIsOpen(usedNut))
                return false;
            this.onStartingDialog();
            int result = MessageForm.ShowYESNOCANCEL("Save nested object with a name?");
            this.onEndingDialog();
            if (result == 2)    // cancel
                return false;
            if (result == 0)    // yes
            {
                // save the nested nut under a new name and then use that.
                string newnutname = "";
                this.onStartingDialog();
                // The name must have at least 1 and at most AxUtil.NUTNAME_MAXLEN characters. A
                // cancelled box returns false and leaves the reference as it was.
                bool ok = InputBox.Execute(this.FindForm(), "Save", "Enter name to save as", ref newnutname, 1, AxUtil.NUTNAME_MAXLEN);
                this.onEndingDialog();
                if (!ok)
                    return false;
                // Resolves with a null owning nut, unlike usedNutIsOpen, which passes owningNut.
                NutBase theNutToSave = usedNut.Resolve(nutGroup, null);
                if (theNutToSave == null)  // shouldn't happen
                    return false;
                // A nut without a pond asks the user for one, offering nutGroup.MainPond;
                // cancelling that choice returns false.
                AxPond pond = theNutToSave.GetPond();
                if (pond == null)
                {
                    this.onStartingDialog();
                    pond = FormsUtils.UserSelectPond( this.FindForm() , nutGroup.MainPond,
                        "Choose database to save object in:");
                    this.onEndingDialog();
                    if (pond == null)
                        return false;
                }
                theNutToSave.Name = newnutname;
                // The nut itself is passed along with the pond id and the new name when checking
                // for a duplicate.
                if (pond != null && nutGroup.DuplicateNameExists(pond.AxisID, theNutToSave.Name, theNutToSave))
                {
                    this.onStartingDialog();
                    MessageForm.ShowOK(this.FindForm(), "This name already exists: " + theNutToSave.Name);
                    this.onEndingDialog();
                    return false;
                }

                theNutToSave.Save(pond);
                nutGroup.NotifyChangedNut(theNutToSave, pond.AxisID);
                // The new reference is the pond's AxisID, a dot and the name; for example, an
                // AxisID of P and the name Orders give "P.Orders".
                newUsedNut = new NutBase.UsedNut(pond.AxisID + "." + theNutToSave.Name);
                return true;
            }
            // else result is NO
            this.onStartingDialog();
            // Reached on "no" to saving. Here yes drops the reference, while no or cancel keeps it
            // (returns false).
            result = MessageForm.ShowYESNOCANCEL("Delete nested object?");
            this.onEndingDialog();
            if (result == 2)    // cancel
                return false;
            if (result == 0)    // yes
            {
                newUsedNut = null;   // so use nothing at all
                return true;
            }
            return false;
        }
        protected virtual void doHandleMenuItem(int menuTag, NutType ntype)
        {
        }
        private void createMenuItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem tag = sender as ToolStripMenuItem;
            // Unboxes the Tag as int, which holds for every item showMenu adds.
            int intag = (int)tag.Tag;
            NutType ntype = (NutType)(intag < 0 ? 0 : intag);
            // EndingDialog is raised before doHandleMenuItem, so dialogs the handler opens are
            // outside the menu's Starting/Ending pair.
            this.onEndingDialog();
            doHandleMenuItem(intag, ntype);
        }
        private void eMenu_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            // Closed also fires after an item click, and createMenuItem_Click has already raised
            // EndingDialog then, so this raises it only for other close reasons such as a click
            // elsewhere or Escape.
            if (e.CloseReason != ToolStripDropDownCloseReason.ItemClicked)
                this.onEndingDialog();
        }
        protected NutBase createNutByType(NutType ntype)
        {
            // Type.GetType with a name that is not assembly-qualified searches only the calling
            // assembly and mscorlib. The class must therefore live there and have a public
            // parameterless constructor; otherwise nutClass or the constructor is null and this
            // throws.
            Type nutClass = Type.GetType("Alrivio.Forms." + FormsUtils.NUTCLASSNAMES[(int)ntype]);
            return (NutBase)nutClass.GetConstructor(new Type[0]).Invoke(new object[0]);
        }
        protected void onStartingDialog()
        {
            if (this.StartingDialog != null)
                this.StartingDialog( this, EventArgs.Empty);
        }
        protected void onEndingDialog()
        {
            if (this.EndingDialog != null)
                this.EndingDialog( this, EventArgs.Empty);
        }
        protected string askUserForReferencedNut( NutType ntype)
        {
            // Returns null when no group has been set, without showing anything.
            if (this.nutGroup == null)
                return null;            // not a user-agit error
            using (SelectNutForm form = new SelectNutForm())
            {
                this.onStartingDialog();
                // Returns whatever the select form returns; the form is disposed when the using
                // block ends.
                string result = form.ShowDialog(this.FindForm(),
                    nutGroup, ntype, null);   // these nuts don't have resolve capabilities
                this.onEndingDialog();
                return result;
            }
        }

        #endregion
    }
}
