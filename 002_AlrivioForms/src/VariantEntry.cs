/*
 * A single-value editor whose inner control is built from an AxPrimitive type. BOOL gets a check
 * box, DATE and DATETIME get a date editor, NULL and BLOB get none, and every other type gets a
 * text box. Values are read and written as typed objects or as strings through AxUtil. Edits made
 * in the inner control are raised again as Changed, with this control as the sender.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Alrivio.Util;

namespace Alrivio.Forms
{
	public class VariantEntry : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Backing delegate for Changed; variantEntry_Changed invokes it so subscribers see this
		/// control rather than the inner editor.
		/// </summary>
		private System.EventHandler at;
		private AxPrimitive entryType;

		public VariantEntry()
		{
			InitializeComponent();
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{ 			this.Name = "VariantEntry";
			this.Size = new System.Drawing.Size(128, 20);
		}

		public event EventHandler Changed
		{
			add {at+=value;}
			remove {at-=value;}
		}

		public AxPrimitive EntryType {
			get {
				return entryType;
			}
			// Dropping the old editor first and resetting the type means NULL or BLOB leave
			// no editor at all. TypedValue then reads null and ignores writes.
			set {
				// Whatever the user entered is lost together with the old editor.
				if (entryControl!=null)
					this.Controls.Clear();
				entryControl=null;
				entryType=AxPrimitive.NULL;
				createControl(value);
			}
		}

		public object TypedValue
		{
			get
			{
				if (entryControl==null)
					return null;
				if (entryControl is DevExpress.XtraEditors.DateEdit)
				{
					if (entryType==AxPrimitive.DATE)
					{
						// A fresh date editor starts with a null EditValue, so until a date is
						// picked DATE reads as AxDate(0,0,0) and DATETIME reads as DateTime with
						// zero ticks.
						if (((DevExpress.XtraEditors.DateEdit)entryControl).EditValue==null)
							return new AxDate(0,0,0);
						return new AxDate(((DevExpress.XtraEditors.DateEdit)entryControl).DateTime);
					}
					else
					{
						if (((DevExpress.XtraEditors.DateEdit)entryControl).EditValue==null)
							return new System.DateTime(0);
						return ((DevExpress.XtraEditors.DateEdit)entryControl).DateTime;
					}
				}
				if (entryControl is DevExpress.XtraEditors.CheckEdit)
					return ((DevExpress.XtraEditors.CheckEdit)entryControl).Checked;
				// For text editors the entered string is converted to entryType by AxUtil.Convert.
				string a=entryControl.Text;
				return AxUtil.Convert(a,entryType);
			}
			set
			{
				if (entryControl==null)
					return;
				if ((entryControl is DevExpress.XtraEditors.DateEdit)&&(value is DateTime)) 
				{
					// Zero ticks is treated as blank and clears the editor, which mirrors what the
					// getter returns for an empty DATETIME.
					if (((DateTime)value).Ticks==0) 
						((DevExpress.XtraEditors.DateEdit)entryControl).EditValue=null;
					else
						((DevExpress.XtraEditors.DateEdit)entryControl).DateTime=(DateTime)value; 
				}
				else if ((entryControl is DevExpress.XtraEditors.DateEdit)&&(value is AxDate)) 
				{
					if (((AxDate)value).IsBlank) 
						((DevExpress.XtraEditors.DateEdit)entryControl).EditValue=null;
					else
						((DevExpress.XtraEditors.DateEdit)entryControl).DateTime=((AxDate)value).ToDateTime();
				}					
				else if ((entryControl is DevExpress.XtraEditors.CheckEdit)&&(value is bool)) 
				{
					((DevExpress.XtraEditors.CheckEdit)entryControl).Checked=(bool)value;
				}
				else if (entryControl is DevExpress.XtraEditors.TextEdit) 
				{
					// Null is written as an empty string.
					string a=value==null ? "" : (value.ToString());
					((DevExpress.XtraEditors.TextEdit)entryControl).Text=a;
				}
			}
		}

		public string StringValue
		{
			get
			{
				// The string form is the typed value formatted by AxUtil, so it follows the
				// editor's current type.
				return AxUtil.PrimitiveValueToString(TypedValue);
			}
			set
			{
				// The string is converted to the current type first and then goes through the
				// TypedValue setter rules.
				TypedValue=AxUtil.Convert(value,entryType);
			}
		}

		System.Windows.Forms.Control entryControl=null;

		/// <summary>
		/// Sets entryType before building the editor, so NULL and BLOB keep that type with no
		/// editor.
		/// </summary>
		private void createControl(AxPrimitive t)
		{
			entryType=t;
			if (t==AxPrimitive.BOOL)
			{
				entryControl=new DevExpress.XtraEditors.CheckEdit();
				entryControl.Text="";
				((DevExpress.XtraEditors.CheckEdit)entryControl).CheckedChanged+=new System.EventHandler(this.variantEntry_Changed); 
			}
			else if ((t==AxPrimitive.DATETIME)||(t==AxPrimitive.DATE))
			{
				entryControl=new DevExpress.XtraEditors.DateEdit();
				((DevExpress.XtraEditors.DateEdit)entryControl).EditValue=null;
				((DevExpress.XtraEditors.DateEdit)entryControl).EditValueChanged+=new System.EventHandler(this.variantEntry_Changed); 
			}
			else if ((t==AxPrimitive.NULL)||(t==AxPrimitive.BLOB))
			{
				/// do nothing
			}
			else 
			{
				entryControl=new DevExpress.XtraEditors.TextEdit();
				((DevExpress.XtraEditors.TextEdit)entryControl).TextChanged+=new System.EventHandler(this.variantEntry_Changed); 
			}
			if (entryControl!=null) 
			{
				// Assigning Parent adds the editor to Controls; Dock fills the whole user control.
				entryControl.Parent=this;
				entryControl.Dock=DockStyle.Fill;
			}			
		}

		private void variantEntry_Changed(object sender, EventArgs e)
		{
			// Nothing is raised when no handler is attached.
			if (at!=null)
				at(this,e);
		}
	}
}
