using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Alrivio.Util;

namespace Alrivio.Forms
{
	/// <summary>
	/// Takes either a constant, typed in the VariantEntry on the right, or the name of a parameter,
	/// chosen in the list on the left. The list's first entry stands for "use the constant".
	/// Changes to either part are raised as Changed.
	/// </summary>
	public class VariantOrParamEntry : System.Windows.Forms.UserControl
	{
		private const string CONSTANTCHOICE = "(value)";
		private System.ComponentModel.Container components = null;
		private DevExpress.XtraEditors.ComboBoxEdit eParam;
		private VariantEntry eValue;
		private System.EventHandler at;

		public VariantOrParamEntry()
		{
			InitializeComponent();
			InitChoices(new string[0]);
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.eParam = new DevExpress.XtraEditors.ComboBoxEdit();
			this.eValue = new VariantEntry();
			((System.ComponentModel.ISupportInitialize)(this.eParam.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// eParam
			// 
			this.eParam.Dock = System.Windows.Forms.DockStyle.Left;
			this.eParam.Name = "eParam";
			this.eParam.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
				new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.eParam.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			this.eParam.Size = new System.Drawing.Size(120, 20);
			this.eParam.TabIndex = 0;
			this.eParam.SelectedIndexChanged += new System.EventHandler(this.eParam_SelectedIndexChanged);
			// 
			// eValue
			// 
			this.eValue.Dock = System.Windows.Forms.DockStyle.Fill;
			this.eValue.Name = "eValue";
			this.eValue.TabIndex = 1;
			this.eValue.Changed += new System.EventHandler(this.any_Changed);
			// 
			// VariantOrParamEntry
			// 
			this.Controls.Add(this.eValue);
			this.Controls.Add(this.eParam);
			this.Name = "VariantOrParamEntry";
			this.Size = new System.Drawing.Size(320, 20);
			((System.ComponentModel.ISupportInitialize)(this.eParam.Properties)).EndInit();
			this.ResumeLayout(false);
		}

		public event EventHandler Changed
		{
			add {at+=value;}
			remove {at-=value;}
		}

		/// <summary>
		/// The parameters offered. A parameter already chosen stays chosen if it is among them.
		/// </summary>
		public void InitChoices(string[] paramNames)
		{
			string prior = SelectedParam;
			eParam.Properties.Items.Clear();
			eParam.Properties.Items.Add(CONSTANTCHOICE);
			eParam.Properties.Items.AddRange(paramNames);
			SelectedParam = prior;
		}

		/// <summary>
		/// The editor kind for the constant, as in VariantEntry. Setting it clears the constant.
		/// </summary>
		public AxPrimitive EntryType
		{
			get { return eValue.EntryType; }
			set { eValue.EntryType = value; }
		}

		/// <summary>
		/// The constant as a string. EntryType must be set first, because the text is converted
		/// to that type.
		/// </summary>
		public string ConstantValue
		{
			get { return eValue.StringValue; }
			set { eValue.StringValue = value; }
		}

		/// <summary>
		/// The chosen parameter's name, or null when the constant is used. A name not offered by
		/// InitChoices is added to the choices so it is kept.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string SelectedParam
		{
			get
			{
				if (eParam.SelectedIndex <= 0)
					return null;
				return (string)eParam.Properties.Items[eParam.SelectedIndex];
			}
			set
			{
				int index = 0;
				if (value != null)
				{
					index = eParam.Properties.Items.IndexOf(value);
					if (index < 0)
					{
						eParam.Properties.Items.Add(value);
						index = eParam.Properties.Items.Count - 1;
					}
				}
				eParam.SelectedIndex = index;
				eValue.Visible = index == 0;
			}
		}

		private void eParam_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The constant is shown only while no parameter is chosen.
			eValue.Visible = eParam.SelectedIndex <= 0;
			any_Changed(sender, e);
		}

		/// <summary>
		/// Sender is this control, not the inner editor.
		/// </summary>
		private void any_Changed(object sender, EventArgs e)
		{
			if (at!=null)
				at(this,e);
		}
	}
}
