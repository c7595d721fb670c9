/*
 * A modal dialog for creating or editing one AxProperty. ShowDialog(pond, prop) fills the type and
 * display-type lists, loads the fields from prop or resets them, and shows the form modally. It
 * returns the AxProperty that saveEntries built when a save button was pressed, or null if the
 * dialog closed without a valid save. setAbilities enables or hides the range, length, uppercase
 * and unique fields to match the selected type and the "Any range" checkbox. The "One"/"Reference
 * to" choice in eRef decides which types loadTypes lists.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Alrivio.Data;
using Alrivio.Util;

namespace Alrivio.Forms
{
	public class TypePropertyForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.CheckBox eUnique;
		private System.Windows.Forms.CheckBox eUppercase;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label eCharOrByte;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Button eOK;
		private System.Windows.Forms.Button eCancel;
		private System.Windows.Forms.Button eNew;
		private System.Windows.Forms.CheckBox eDontRestrict;
		private System.Windows.Forms.Label label7;
		private DevExpress.XtraEditors.TextEdit eDesc;
		private DevExpress.XtraEditors.TextEdit eName;
		private DevExpress.XtraEditors.ComboBoxEdit eRef;
		private DevExpress.XtraEditors.ComboBoxEdit eType;
		private DevExpress.XtraEditors.ComboBoxEdit eDisplayType;
		private DevExpress.XtraEditors.MemoEdit eComment;
		private DevExpress.XtraEditors.TextEdit eMinLength;
		private DevExpress.XtraEditors.TextEdit eMaxLength;
		private DevExpress.XtraEditors.TextEdit eMaxValue;
		private DevExpress.XtraEditors.TextEdit eMinValue;

		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set to true only by Save and New and reset on each ShowDialog call, so the caller can
		/// tell whether to open the dialog again.
		/// </summary>
		public bool AddAnother=false;

		/// <summary>
		/// May be null, in which case no display types or local types are listed and the reference
		/// option is removed.
		/// </summary>
		private AxPond pond;
		/// <summary>
		/// Stays null unless saveEntries accepts the input, which is how a cancelled dialog returns
		/// null.
		/// </summary>
		private AxProperty returnProp;

		/// <summary>
		/// Guards the first-call defaults, so a reused form with a null prop keeps the range and
		/// length text from its last use.
		/// </summary>
		bool initialized=false;
		String[] primitives = AxUtil.PRIMITIVE_DESCRIPTION;

		public TypePropertyForm()
		{
			InitializeComponent();
		}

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
			this.label4 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.eUnique = new System.Windows.Forms.CheckBox();
			this.eUppercase = new System.Windows.Forms.CheckBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.eCharOrByte = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.eOK = new System.Windows.Forms.Button();
			this.eCancel = new System.Windows.Forms.Button();
			this.eNew = new System.Windows.Forms.Button();
			this.eDontRestrict = new System.Windows.Forms.CheckBox();
			this.label7 = new System.Windows.Forms.Label();
			this.eDesc = new DevExpress.XtraEditors.TextEdit();
			this.eName = new DevExpress.XtraEditors.TextEdit();
			this.eRef = new DevExpress.XtraEditors.ComboBoxEdit();
			this.eType = new DevExpress.XtraEditors.ComboBoxEdit();
			this.eDisplayType = new DevExpress.XtraEditors.ComboBoxEdit();
			this.eComment = new DevExpress.XtraEditors.MemoEdit();
			this.eMinLength = new DevExpress.XtraEditors.TextEdit();
			this.eMaxLength = new DevExpress.XtraEditors.TextEdit();
			this.eMaxValue = new DevExpress.XtraEditors.TextEdit();
			this.eMinValue = new DevExpress.XtraEditors.TextEdit();
			((System.ComponentModel.ISupportInitialize)(this.eDesc.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eName.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eRef.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eType.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eDisplayType.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eComment.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eMinLength.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eMaxLength.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eMaxValue.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eMinValue.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(8, 8);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(60, 13);
			this.label4.TabIndex = 9;
			this.label4.Text = "Description";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(8, 110);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(51, 13);
			this.label2.TabIndex = 8;
			this.label2.Text = "Comment";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(8, 32);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(75, 13);
			this.label1.TabIndex = 7;
			this.label1.Text = "Property name";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(8, 56);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(31, 13);
			this.label3.TabIndex = 13;
			this.label3.Text = "Type";
			// 
			// eUnique
			// 
			this.eUnique.Location = new System.Drawing.Point(8, 229);
			this.eUnique.Name = "eUnique";
			this.eUnique.Size = new System.Drawing.Size(376, 24);
			this.eUnique.TabIndex = 11;
			this.eUnique.Text = "Unique: no two objects can have the same value of this property";
			// 
			// eUppercase
			// 
			this.eUppercase.Location = new System.Drawing.Point(8, 253);
			this.eUppercase.Name = "eUppercase";
			this.eUppercase.Size = new System.Drawing.Size(168, 24);
			this.eUppercase.TabIndex = 12;
			this.eUppercase.Text = "Force uppercase";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(8, 176);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(99, 13);
			this.label5.TabIndex = 18;
			this.label5.Text = "Length can be from";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(173, 176);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(16, 13);
			this.label6.TabIndex = 19;
			this.label6.Text = "to";
			// 
			// eCharOrByte
			// 
			this.eCharOrByte.AutoSize = true;
			this.eCharOrByte.Location = new System.Drawing.Point(262, 176);
			this.eCharOrByte.Name = "eCharOrByte";
			this.eCharOrByte.Size = new System.Drawing.Size(57, 13);
			this.eCharOrByte.TabIndex = 20;
			this.eCharOrByte.Text = "characters";
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(173, 202);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(16, 13);
			this.label9.TabIndex = 22;
			this.label9.Text = "to";
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(8, 202);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(79, 13);
			this.label10.TabIndex = 21;
			this.label10.Text = "Numeric range:";
			// 
			// eOK
			// 
			this.eOK.Location = new System.Drawing.Point(275, 259);
			this.eOK.Name = "eOK";
			this.eOK.Size = new System.Drawing.Size(104, 23);
			this.eOK.TabIndex = 14;
			this.eOK.Text = "Save and &Close";
			this.eOK.Click += new System.EventHandler(this.eOK_Click);
			// 
			// eCancel
			// 
			this.eCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.eCancel.Location = new System.Drawing.Point(385, 259);
			this.eCancel.Name = "eCancel";
			this.eCancel.Size = new System.Drawing.Size(75, 23);
			this.eCancel.TabIndex = 15;
			this.eCancel.Text = "C&ancel";
			// 
			// eNew
			// 
			this.eNew.Location = new System.Drawing.Point(155, 259);
			this.eNew.Name = "eNew";
			this.eNew.Size = new System.Drawing.Size(112, 23);
			this.eNew.TabIndex = 13;
			this.eNew.Text = "Save and New";
			this.eNew.Click += new System.EventHandler(this.eNew_Click);
			// 
			// eDontRestrict
			// 
			this.eDontRestrict.Location = new System.Drawing.Point(262, 197);
			this.eDontRestrict.Name = "eDontRestrict";
			this.eDontRestrict.Size = new System.Drawing.Size(104, 24);
			this.eDontRestrict.TabIndex = 8;
			this.eDontRestrict.Text = "Any range";
			this.eDontRestrict.CheckedChanged += new System.EventHandler(this.eDontRestrict_CheckedChanged);
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(8, 83);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(64, 13);
			this.label7.TabIndex = 27;
			this.label7.Text = "Display type";
			// 
			// eDesc
			// 
			this.eDesc.EditValue = "";
			this.eDesc.Location = new System.Drawing.Point(112, 8);
			this.eDesc.Name = "eDesc";
			this.eDesc.Size = new System.Drawing.Size(352, 20);
			this.eDesc.TabIndex = 0;
			// 
			// eName
			// 
			this.eName.EditValue = "";
			this.eName.Location = new System.Drawing.Point(112, 34);
			this.eName.Name = "eName";
			this.eName.Size = new System.Drawing.Size(352, 20);
			this.eName.TabIndex = 1;
			this.eName.Enter += new System.EventHandler(this.eName_Enter);
			this.eName.Leave += new System.EventHandler(this.eName_Leave);
			// 
			// eRef
			// 
			this.eRef.EditValue = "";
			this.eRef.Location = new System.Drawing.Point(112, 60);
			this.eRef.Name = "eRef";
			this.eRef.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																										  new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.DropDown)});
			this.eRef.Properties.Items.AddRange(new object[] {
																 "One",
																 "Reference to"});
			this.eRef.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			this.eRef.Size = new System.Drawing.Size(144, 20);
			this.eRef.TabIndex = 2;
			this.eRef.SelectedIndexChanged += new System.EventHandler(this.eRef_SelectedIndexChanged);
			// 
			// eType
			// 
			this.eType.EditValue = "";
			this.eType.Location = new System.Drawing.Point(262, 60);
			this.eType.Name = "eType";
			this.eType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																										   new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.DropDown)});
			this.eType.Properties.Items.AddRange(new object[] {
																  "One",
																  "Reference to"});
			this.eType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			this.eType.Size = new System.Drawing.Size(202, 20);
			this.eType.TabIndex = 3;
			this.eType.SelectedIndexChanged += new System.EventHandler(this.eType_SelectedIndexChanged);
			// 
			// eDisplayType
			// 
			this.eDisplayType.EditValue = "";
			this.eDisplayType.Location = new System.Drawing.Point(112, 86);
			this.eDisplayType.Name = "eDisplayType";
			this.eDisplayType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																												 new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.DropDown)});
			this.eDisplayType.Size = new System.Drawing.Size(144, 20);
			this.eDisplayType.TabIndex = 4;
			// 
			// eComment
			// 
			this.eComment.EditValue = "";
			this.eComment.Location = new System.Drawing.Point(112, 112);
			this.eComment.Name = "eComment";
			this.eComment.Size = new System.Drawing.Size(352, 55);
			this.eComment.TabIndex = 5;
			// 
			// eMinLength
			// 
			this.eMinLength.EditValue = "";
			this.eMinLength.Location = new System.Drawing.Point(112, 173);
			this.eMinLength.Name = "eMinLength";
			this.eMinLength.Size = new System.Drawing.Size(55, 20);
			this.eMinLength.TabIndex = 6;
			this.eMinLength.Validating += new System.ComponentModel.CancelEventHandler(this.validateInt32);
			// 
			// eMaxLength
			// 
			this.eMaxLength.EditValue = "";
			this.eMaxLength.Location = new System.Drawing.Point(195, 173);
			this.eMaxLength.Name = "eMaxLength";
			this.eMaxLength.Size = new System.Drawing.Size(61, 20);
			this.eMaxLength.TabIndex = 7;
			this.eMaxLength.Validating += new System.ComponentModel.CancelEventHandler(this.validateInt32);
			// 
			// eMaxValue
			// 
			this.eMaxValue.EditValue = "";
			this.eMaxValue.Location = new System.Drawing.Point(195, 199);
			this.eMaxValue.Name = "eMaxValue";
			this.eMaxValue.Size = new System.Drawing.Size(61, 20);
			this.eMaxValue.TabIndex = 10;
			this.eMaxValue.Validating += new System.ComponentModel.CancelEventHandler(this.validateInt64);
			// 
			// eMinValue
			// 
			this.eMinValue.EditValue = "";
			this.eMinValue.Location = new System.Drawing.Point(112, 199);
			this.eMinValue.Name = "eMinValue";
			this.eMinValue.Size = new System.Drawing.Size(55, 20);
			this.eMinValue.TabIndex = 9;
			this.eMinValue.Validating += new System.ComponentModel.CancelEventHandler(this.validateInt64);
			// 
			// TypePropertyForm
			// 
			this.AcceptButton = this.eNew;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.eCancel;
			this.ClientSize = new System.Drawing.Size(472, 288);
			this.Controls.Add(this.eMaxValue);
			this.Controls.Add(this.eMinValue);
			this.Controls.Add(this.eMaxLength);
			this.Controls.Add(this.eMinLength);
			this.Controls.Add(this.eComment);
			this.Controls.Add(this.eDisplayType);
			this.Controls.Add(this.eType);
			this.Controls.Add(this.eRef);
			this.Controls.Add(this.eName);
			this.Controls.Add(this.eDesc);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.eDontRestrict);
			this.Controls.Add(this.eNew);
			this.Controls.Add(this.eCancel);
			this.Controls.Add(this.eOK);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.label10);
			this.Controls.Add(this.eCharOrByte);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.eUppercase);
			this.Controls.Add(this.eUnique);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(432, 312);
			this.Name = "TypePropertyForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Property Detail";
			((System.ComponentModel.ISupportInitialize)(this.eDesc.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eName.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eRef.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eType.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eDisplayType.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eComment.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eMinLength.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eMaxLength.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eMaxValue.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eMinValue.Properties)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public AxProperty ShowDialog(AxPond pond, AxProperty prop)
		{
			this.pond = pond;
			loadTypes();
			loadDisplayTypes();

			// Runs once per form instance, because removing the reference item from eRef cannot be
			// done twice meaningfully.
			if(!initialized)
			{
				initialized = true;

				// First time only... set up default ranges and lengths.
				eMinValue.Text = "0";
				eMaxValue.Text = "0";
				eMinLength.Text   = "0";
				eMaxLength.Text   = "100";
				
				eRef.SelectedIndex=0;
				if(pond==null)
				{
					// Leaves only "One", since references need the pond's local type names.
					while(eRef.Properties.Items.Count>1)
						eRef.Properties.Items.RemoveAt(1);
				}
			}

			// Reset everything to zero, unless we are editing a property, then set
			// the properties to those from the property.
			eDesc.Text           = "";
			eName.Text           = "";
			eDisplayType.Text    = "";
			eComment.Text        = "";
			eUnique.Checked 	 = false;
			eUppercase.Checked   = false;
			eDontRestrict.Checked= true;

			if(prop!=null)
			{
				eDesc.Text		     = prop.Prompt;
				eName.Text			 = prop.Name;
				// eType depends on eRef, and must be set AFTER eRef is set;
				if(prop.IsReference)
					eRef.SelectedIndex = 1;
				else
					eRef.SelectedIndex = 0;

				eComment.Text		 = prop.Comment;
				eMinValue.Text       = prop.MinValue.ToString();
				eMaxValue.Text       = prop.MaxValue.ToString();
				eDontRestrict.Checked= !prop.RestrictRange;
				eMinLength.Text      = prop.MinLength.ToString();
				eMaxLength.Text      = prop.MaxLength.ToString();
				eUppercase.Checked   = prop.UpperCase;
				eUnique.Checked 	 = prop.IsUnique;

				// Load the type AFTER ereference is setup
				loadTypes();  // Must load types AFTER eRef has been set
				bool found = false;
				// Prefix match because dropdown entries can carry a " (" suffix. While eRef is
				// "One", loadTypes adds the primitives first, so index i is that same entry in
				// eType.
				for(int i=0; i<primitives.Length; i++)
				{
					if(primitives[i].StartsWith(prop.TypeName))
					{
						eType.SelectedIndex = i;
						found=true;
						break;
					}
				}

				// Falls back to an exact match among the other listed entries, and leaves the
				// first entry selected if none matches.
				if(!found)
				{
					int n = eType.Properties.Items.IndexOf(prop.TypeName);
					if(n>=0) eType.SelectedIndex = n;
				}
				eDisplayType.Text = prop.DisplayTypeName;
			}
			setAbilities();

			// Show the dialog...
			returnProp = null;
			AddAnother=false;
			this.ActiveControl = eDesc;
			// Blocks until Close; saveEntries sets returnProp while the dialog is open.
			ShowDialog();

			return returnProp;
		}


		private void loadDisplayTypes()
		{
			eDisplayType.Properties.Items.Clear();
			if(pond!=null) eDisplayType.Properties.Items.AddRange(pond.DisplayTypes.GetNames());
		}


		/// <summary>
		/// Clears and refills the list, then selects the first entry, which raises
		/// eType_SelectedIndexChanged and so setAbilities.
		/// </summary>
		private void loadTypes()
		{
			eType.Properties.Items.Clear();
			eType.Text = "";
			if(eRef.SelectedIndex==0) eType.Properties.Items.AddRange(primitives);
			if(pond!=null) eType.Properties.Items.AddRange(pond.GetLocalTypeNames());
			if(eType.Properties.Items.Count>0)
				eType.SelectedIndex = 0;
		}


		/// <summary>
		/// Turns unparsable text into "0" instead of cancelling focus, so the long.Parse calls in
		/// saveEntries get numbers; out-of-range text such as a twenty-digit number also becomes
		/// "0".
		/// </summary>
		private void validateInt64(object sender, System.ComponentModel.CancelEventArgs e)
		{
			DevExpress.XtraEditors.TextEdit edit = (DevExpress.XtraEditors.TextEdit)sender;
			try{long.Parse(edit.Text);}
			catch{edit.Text="0";}
		}


		/// <summary>
		/// Same as validateInt64 for the length fields, so "3000000000" overflows int and becomes
		/// "0".
		/// </summary>
		private void validateInt32(object sender, System.ComponentModel.CancelEventArgs e)
		{
			DevExpress.XtraEditors.TextEdit edit = (DevExpress.XtraEditors.TextEdit)sender;
			try{int.Parse(edit.Text);}
			catch{edit.Text="0";}
		}


		private void eRef_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Keeps the current type selected after the reload if it is still in the new list.
			string type = eType.Text;
			loadTypes();
			int pos = eType.Properties.Items.IndexOf(type);
			if(pos>=0) eType.SelectedIndex = pos;
			setAbilities();
		}


		private void eType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			setAbilities();
		}


		/// <summary>
		/// Determine abilities based upon the data type.
		/// </summary>
		private void setAbilities()
		{
			string s = eType.Text;
			bool primitive = false;

			// Exact comparison, suffix included, so only dropdown primitives count as primitive.
			foreach(string p in primitives) if(p.Equals(s)) primitive=true;
			s = selectedTypeWithoutParens();

			bool isString		= s.Equals("string");
			// Needs both conditions, so a local type whose name contains "int" does not get
			// numeric ranges.
			bool isInteger		= s.IndexOf("int")>=0 && primitive;
			bool isFloating		= s.Equals("double") || s.Equals("decimal");
			bool isBlob			= s.Equals("blob");

			eUppercase.Visible  = isString;
			// Range fields are usable only for numeric types while "Any range" is unchecked.
			eMinValue.Enabled	= eDontRestrict.Checked ? false : (isInteger || isFloating);
			eMaxValue.Enabled	= eMinValue.Enabled;						// Same.
			eMinLength.Enabled	= (isString || isBlob) ? true : false;
			eMaxLength.Enabled	= (isString || isBlob) ? true : false;
			// Only primitive types can be marked unique.
			eUnique.Enabled		= primitive;

			if(isBlob) eCharOrByte.Text = "bytes";
			else if(isString) eCharOrByte.Text="characters";
			else eCharOrByte.Text="";
		}

		// Save and New button
		private void eNew_Click(object sender, System.EventArgs e)
		{
			// Closes only on a valid save; otherwise the form stays open with the message shown.
			if(saveEntries())
			{
				AddAnother = true;
				Close();
			}
		}


		// Save and close button
		private void eOK_Click(object sender, System.EventArgs e)
		{
			if(saveEntries())
				Close();
		}

		private void eName_Enter(object sender, System.EventArgs e)
		{
			// Suggests a name from the description only when the name is still empty, so an edited
			// name is never overwritten.
			if(eName.Text.Length==0)
				eName.Text = AxUtil.FixName(eDesc.Text, false, true, 32);
		}


		/// <summary>
		/// Validates the fields, shows a message and returns false on the first problem, or builds
		/// returnProp and returns true.
		/// </summary>
		private bool saveEntries()
		{
			string name = eName.Text.Trim();
			string desc = eDesc.Text.Trim();
			if(name.Length==0 || desc.Length==0)
			{
				MessageForm.ShowOK(this, "Name and description are required.");
				return false;
			}

			// Read ranges and lengths
			long minval = long.Parse(eMinValue.Text);
			long maxval = long.Parse(eMaxValue.Text);
			int minlen  = int.Parse(eMinLength.Text);
			int maxlen  = int.Parse(eMaxLength.Text);
			if(eMinLength.Enabled)
			{
				// Applies only to string and blob types. For example min 5 and max 3 fail, and so
				// do min 0 and max 0.
				if(minlen>maxlen || (minlen==0 && maxlen==0) || minlen<0)
				{
					MessageForm.ShowOK(this, "Check minimum/maximum length.");
					return false;
				}
			}

			// The minimum must be strictly less, so 10 to 10 is rejected.
			if(eMinValue.Enabled && minval>=maxval)
			{
				MessageForm.ShowOK(this, "Check minimum/maximum values.");
				return false;
			}

			if(eType.Text.Length==0)
			{
				MessageForm.ShowOK(this, "Invalid type selected.");
				return false;
			}

			string type       = selectedTypeWithoutParens();
			bool isReference  = eRef.SelectedIndex==1;
			// A checked box is ignored while it is disabled for a non-primitive type.
			bool isUnique	  = eUnique.Checked && eUnique.Enabled;
			string dis        = eDisplayType.Text;
			// An empty display type is stored as null.
			if(dis.Length==0) dis=null;

			returnProp = new AxProperty(name, type, dis, desc, eComment.Text, isReference, isUnique, 
												minval, maxval, !eDontRestrict.Checked, minlen, maxlen, 
												eUppercase.Checked);
			return true;
		}


		/// <summary>
		/// Removes the extra characters added as a suffix in the data type dropdown
		/// </summary>
		/// <returns>the type name without extra characters added as description</returns>
		private string selectedTypeWithoutParens()
		{
			string type = eType.Text;
			// For example "abc (xyz)" becomes "abc", and text with no " (" is returned as is.
			int pos = type.IndexOf(" (");
			if(pos>=0) type = type.Substring(0,pos);
			return type;
		}


		private void eName_Leave(object sender, System.EventArgs e)
		{
			// Normalizes whatever the user typed, with the same arguments used for the suggested
			// name.
			eName.Text = AxUtil.FixName(eName.Text, false, true, 32);
		}

		private void eDontRestrict_CheckedChanged(object sender, System.EventArgs e)
		{
			setAbilities();
		}
	}
}
