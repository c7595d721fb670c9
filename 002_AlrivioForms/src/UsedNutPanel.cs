/*
 * Panel that shows one used nut reference and two link actions whose meaning depends on its state:
 * none, nested, or referenced by name. setTexts relabels the caption and links for the state. With
 * nothing set, each link shows a menu of nut types, and the chosen item comes back through
 * doHandleMenuItem, which creates a new nested nut for the first link or asks for an existing one
 * by name for the second. Otherwise link one opens the nut and link two changes a nested link or
 * clears a named one. Changes made through the links call onChanged; setting UsedNut from code
 * only relabels.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace Alrivio.Forms {
	public class UsedNutPanel : UsedNutPanelBase {
		NutBase.UsedNut usedNut;
		private System.ComponentModel.IContainer components = null;
		
		public UsedNutPanel() {
			InitializeComponent();
		}

		public void Init(NutGroup group, NutType[] allowedNutTypes, INutWindowManager nutWindowManager, NutFormBase owningForm, NutBase owningNut) {
			baseInit(group, allowedNutTypes, nutWindowManager, owningForm, owningNut);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual NutBase.UsedNut UsedNut {
			get {return usedNut;}
			set {
				usedNut = value;
				setTexts();
			}
		}

		protected override void setTexts() {
			// linkLabel3 is cleared in every state.
			linkLabel3.Text = "";
			if (usedNut == null) {
				eCaption.Text = "Nothing";
				linkLabel1.Text = "Create";
				linkLabel2.Text = "Select Existing";
				return;
			}

			if (usedNut.IsNested) {
				eCaption.Text = "Nested Object";
				linkLabel1.Text = "Open";
				linkLabel2.Text = "Change Link";
				return;
			}

			eCaption.Text = "\"" + usedNut.FullName + "\"";				
			linkLabel1.Text = "Open";
			linkLabel2.Text = "Unlink";
		}

		protected override void doAction1() {
			if (usedNut == null) {
				showMenu(linkLabel1, false);
				return;
			}

			doOpen();
		}

		protected override void doAction2() {
			if (usedNut == null) {
				showMenu(linkLabel2, false);
				return;
			}

			if (usedNut.IsNested) {
				NutBase.UsedNut newValue;
				// If the change is cancelled, the current link and labels are kept.
				if (!doChangeLink(usedNut, out newValue)) {
					return;
				}
				usedNut = newValue;
				onChanged();
				setTexts();
				return;
			}

			usedNut = null;
			setTexts();
			onChanged();
		}

		protected void doOpen() {
			// The start and end dialog calls bracket only the resolve step, and the failure path
			// ends the dialog too.
			onStartingDialog();
			NutBase nutUnderEdit;
			try {
				nutUnderEdit = usedNut.Resolve(nutGroup, owningNut);
			} catch (Exception e) {
				MessageForm.ShowOK(e.Message, (string)null, e);
				onEndingDialog();
				return;
			}
			// Nested nuts open their window on the owning form, while named ones open with no
			// owner.
			Form owningFormToOpenOn = usedNut.IsNested ? owningForm : null;
			onEndingDialog();

			nutWindowManager.OpenNutWindow(nutUnderEdit, owningFormToOpenOn, NutEditingContext.DesignFirst, null, null);
		}

		protected override void doHandleMenuItem(int menuTag, NutType ntype) {
			if (whichLinkClicked == 1) {
				NutBase newNutUnderEdit = createNutByType(ntype);
				usedNut = new NutBase.UsedNut(newNutUnderEdit);
				onUsedNutCreated(usedNut);
				onChanged();
				// The new nut opens right after it is created and reported, before the labels
				// change.
				doOpen();
				setTexts();
			} else {
				string nutName = askUserForReferencedNut(ntype);
				// Giving no name leaves the panel unchanged.
				if (nutName == null)
					return;
				usedNut = new NutBase.UsedNut(nutName);
				onChanged();
				setTexts();
			}
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		}
		#endregion
	}
}
