using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using Alrivio.Data;
using AxException = Alrivio.Util.AxException;
using AxParamDesc = Alrivio.Util.AxParamDesc;
using AxArgumentSet = Alrivio.Util.AxArgumentSet;

namespace Alrivio.Forms
{
	/// <summary>
	/// Summary description for FormBase.
	/// </summary>
	public class NutFormBase : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;
		protected NutBase nut = null;
		protected NutGroup nutGroup = null;
		protected INutWindowManager nutWindowManager = null;
		protected IHelpProvider    hintSink = null;
		protected NutEditingContext editingContext;

		public NutFormBase()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// FormBase
			// 
			this.SuspendLayout();
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Name = "FormBase";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.formBase_Closing);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Stores the editing state and sets the caption, then shows the form. With no MDI parent
		/// it runs modally and disposes itself once the dialog closes. Otherwise it becomes an MDI
		/// child and returns at once.
		/// </summary>
		public virtual void Execute(
			NutEditingContext editingContext, 
			NutGroup group, 
			NutBase nut,  System.Windows.Forms.Form mdi, INutWindowManager nutWindowManager, IHelpProvider hintSink, AxArgumentSet seedParams, Hyperlink hy)
		{
			this.nut           = nut;
			this.nutGroup      = group;
			this.nutWindowManager   = nutWindowManager;
			this.hintSink      = hintSink;
			this.editingContext = editingContext;

			SetCaption();

			if (mdi == null)
			{
				this.ShowDialog();
				// ShowDialog does not dispose the form on close, so the modal path disposes it
				// here.
				this.Dispose();
			}
			else
			{
				this.MdiParent = mdi;
				this.Show();
			}
		}

		public virtual void SetCaption()
		{
			if (this.nut.IsNested)
				Text = "Nested Object";
			else
				Text = this.nut.Name;
		}

	
		protected virtual bool okToDropData()
		{
			return true;
		}

		#region inner edit handling

		/// <summary>
		/// Each check can veto the close in turn: dependent forms first, then the subclass's
		/// okToDropData, then the save prompt. Any refusal cancels and stops the remaining checks.
		/// </summary>
		private void formBase_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// give forms a chance to complain
			if (!DependentFormManager.CanCloseOuter(this))
			{
				e.Cancel = true;
				return;
			}

			// give forms a chance to complain
			if (!this.okToDropData())
			{
				e.Cancel = true;
				return;
			}

			// Read before the form data is pulled back. A null pond means the nut was never saved,
			// so answering No has nothing stored to revert to.
			AxPond savePond = this.nut.GetPond();

			// pull data back before we ask 'IsDirty'
			this.updateNutFromForm();

			// Nested nuts are never prompted here.
			if (this.nut.IsDirty && !this.nut.IsNested)
			{
				int answer = MessageForm.ShowYESNOCANCEL("Save changes to " + this.nut.Name + "?");

				// 2 is Cancel and keeps the form open, 0 is Yes, and anything else is treated as
				// No.
				if (answer == 2)
					e.Cancel = true;
				else if (answer == 0)
				{
					// handle if user cancelled out of further dialogs
					if (!SaveNut())
						e.Cancel = true;
				}
				else // NO
				{
					// revert
					if (savePond != null) // if not first save
					{
						// Reloads the nut from its pond to drop the edits. If that fails, the
						// error is shown but the close still goes ahead.
						try {nutGroup.Refresh(this.nut);}
						catch (Exception exception) {MessageForm.ShowOK(this, "Could not undo changes - internal error", null, exception);}
					}
					this.Dispose();
				}
			}
		}


		protected virtual void updateNutFromForm()
		{
		}

		/// <summary>
		/// Returns false if the user cancels the pond choice, the name collides, or Save throws.
		/// The caller then cancels the close. Nested nuts return true without saving.
		/// </summary>
		public virtual bool SaveNut()
		{
			if (this.nut.IsNested)
				return true;

			// pull data back before we ask 'IsDirty'
			this.updateNutFromForm();

			// update caption
			SetCaption();

			// determine pond
			AxPond pond = this.nut.GetPond(); // could be null if first save 

			if (pond == null)
			{
				pond = FormsUtils.UserSelectPond(this, nutGroup.MainPond, "Choose database to save block in:");
				if (pond == null)
					return false;
			}

			// check for collisions
			if ((pond != null) && nutGroup.DuplicateNameExists(pond.AxisID, this.nut.Name, this.nut))
			{
				MessageForm.ShowOK(this, "Choose a different name. This name already exists: " + this.nut.Name);
				return false;
			}

			try
			{
				nut.Save(pond); 
			}
			catch (Exception e)
			{
				MessageForm.ShowOK(this, "Cannot save. " + e.Message, null, e);
				return false;
			}

			// Listeners are told only after a successful save.
			nutGroup.NotifyChangedNut(this.nut, pond.AxisID);

			return true;
		}

		public NutBase Nut
		{
			get
			{
				return this.nut;
			}
		}

		public NutEditingContext EditingContext
		{
			get
			{
				
				return this.editingContext;
			}
		}


		#endregion
	}
}
