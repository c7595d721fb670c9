using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Alrivio.Util;

namespace Alrivio.Forms
{
	public partial class StyleForm : Form
	{
		Button eOK;
		Button eCancel;
		DevExpress.XtraEditors.ColorEdit eFillColor;
		DevExpress.XtraEditors.ColorEdit eLeftColor;
		DevExpress.XtraEditors.ColorEdit eBottomColor;
		DevExpress.XtraEditors.ColorEdit eRightColor;
		DevExpress.XtraEditors.ColorEdit eTopColor;
		DevExpress.XtraEditors.SpinEdit eBottomWidth;
		DevExpress.XtraEditors.SpinEdit eTopWidth;
		DevExpress.XtraEditors.SpinEdit eRightWidth;
		DevExpress.XtraEditors.SpinEdit eLeftWidth;
		CheckBox eLeft;
		CheckBox eRight;
		CheckBox eBottom;
		CheckBox eTop;
		CheckBox eFill;
		RadioButton eEachCell;
		RadioButton eAllCells;
		Panel eLeftSample;
		Panel eRightSample;
		Panel eTopSample;
		Panel eBottomSample;
		Panel eFillSample;
		DevExpress.XtraEditors.SpinEdit eAllWidth;
		DevExpress.XtraEditors.ColorEdit eAllColor;
		System.Windows.Forms.GroupBox groupBox1;
		System.ComponentModel.Container components;
		
		public StyleForm()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.eFillColor = new DevExpress.XtraEditors.ColorEdit();
			this.eLeftColor = new DevExpress.XtraEditors.ColorEdit();
			this.eOK = new System.Windows.Forms.Button();
			this.eCancel = new System.Windows.Forms.Button();
			this.eLeftSample = new System.Windows.Forms.Panel();
			this.eRightSample = new System.Windows.Forms.Panel();
			this.eTopSample = new System.Windows.Forms.Panel();
			this.eBottomSample = new System.Windows.Forms.Panel();
			this.eFillSample = new System.Windows.Forms.Panel();
			this.eFill = new System.Windows.Forms.CheckBox();
			this.eBottomColor = new DevExpress.XtraEditors.ColorEdit();
			this.eRightColor = new DevExpress.XtraEditors.ColorEdit();
			this.eTopColor = new DevExpress.XtraEditors.ColorEdit();
			this.eBottomWidth = new DevExpress.XtraEditors.SpinEdit();
			this.eTopWidth = new DevExpress.XtraEditors.SpinEdit();
			this.eRightWidth = new DevExpress.XtraEditors.SpinEdit();
			this.eLeftWidth = new DevExpress.XtraEditors.SpinEdit();
			this.eLeft = new System.Windows.Forms.CheckBox();
			this.eRight = new System.Windows.Forms.CheckBox();
			this.eBottom = new System.Windows.Forms.CheckBox();
			this.eTop = new System.Windows.Forms.CheckBox();
			this.eEachCell = new System.Windows.Forms.RadioButton();
			this.eAllCells = new System.Windows.Forms.RadioButton();
			this.eAllWidth = new DevExpress.XtraEditors.SpinEdit();
			this.eAllColor = new DevExpress.XtraEditors.ColorEdit();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			((System.ComponentModel.ISupportInitialize)(this.eFillColor.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eLeftColor.Properties)).BeginInit();
			this.eFillSample.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.eBottomColor.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eRightColor.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eTopColor.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eBottomWidth.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eTopWidth.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eRightWidth.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eLeftWidth.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eAllWidth.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eAllColor.Properties)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// eFillColor
			// 
			this.eFillColor.EditValue = System.Drawing.Color.Transparent;
			this.eFillColor.Location = new System.Drawing.Point(32, 48);
			this.eFillColor.Name = "eFillColor";
			this.eFillColor.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.eFillColor.Size = new System.Drawing.Size(48, 20);
			this.eFillColor.TabIndex = 0;
			this.eFillColor.EditValueChanged += new System.EventHandler(this.fillChanged);
			// 
			// eLeftColor
			// 
			this.eLeftColor.EditValue = System.Drawing.Color.Black;
			this.eLeftColor.Location = new System.Drawing.Point(72, 112);
			this.eLeftColor.Name = "eLeftColor";
			this.eLeftColor.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.eLeftColor.Size = new System.Drawing.Size(48, 20);
			this.eLeftColor.TabIndex = 2;
			this.eLeftColor.TabStop = false;
			this.eLeftColor.EditValueChanged += new System.EventHandler(this.leftChanged);
			// 
			// eOK
			// 
			this.eOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.eOK.Location = new System.Drawing.Point(288, 264);
			this.eOK.Name = "eOK";
			this.eOK.Size = new System.Drawing.Size(75, 23);
			this.eOK.TabIndex = 4;
			this.eOK.Text = "&OK";
			// 
			// eCancel
			// 
			this.eCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.eCancel.Location = new System.Drawing.Point(288, 296);
			this.eCancel.Name = "eCancel";
			this.eCancel.Size = new System.Drawing.Size(75, 23);
			this.eCancel.TabIndex = 5;
			this.eCancel.Text = "&Cancel";
			// 
			// eLeftSample
			// 
			this.eLeftSample.BackColor = System.Drawing.Color.RosyBrown;
			this.eLeftSample.Dock = System.Windows.Forms.DockStyle.Left;
			this.eLeftSample.Location = new System.Drawing.Point(0, 14);
			this.eLeftSample.Name = "eLeftSample";
			this.eLeftSample.Size = new System.Drawing.Size(16, 60);
			this.eLeftSample.TabIndex = 6;
			// 
			// eRightSample
			// 
			this.eRightSample.BackColor = System.Drawing.Color.RosyBrown;
			this.eRightSample.Dock = System.Windows.Forms.DockStyle.Right;
			this.eRightSample.Location = new System.Drawing.Point(88, 14);
			this.eRightSample.Name = "eRightSample";
			this.eRightSample.Size = new System.Drawing.Size(16, 60);
			this.eRightSample.TabIndex = 7;
			// 
			// eTopSample
			// 
			this.eTopSample.BackColor = System.Drawing.Color.RosyBrown;
			this.eTopSample.Dock = System.Windows.Forms.DockStyle.Top;
			this.eTopSample.Location = new System.Drawing.Point(0, 0);
			this.eTopSample.Name = "eTopSample";
			this.eTopSample.Size = new System.Drawing.Size(104, 14);
			this.eTopSample.TabIndex = 8;
			// 
			// eBottomSample
			// 
			this.eBottomSample.BackColor = System.Drawing.Color.RosyBrown;
			this.eBottomSample.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.eBottomSample.Location = new System.Drawing.Point(0, 74);
			this.eBottomSample.Name = "eBottomSample";
			this.eBottomSample.Size = new System.Drawing.Size(104, 14);
			this.eBottomSample.TabIndex = 9;
			// 
			// eFillSample
			// 
			this.eFillSample.BackColor = System.Drawing.Color.Aquamarine;
			this.eFillSample.Controls.Add(this.eRightSample);
			this.eFillSample.Controls.Add(this.eLeftSample);
			this.eFillSample.Controls.Add(this.eTopSample);
			this.eFillSample.Controls.Add(this.eBottomSample);
			this.eFillSample.Controls.Add(this.eFillColor);
			this.eFillSample.Controls.Add(this.eFill);
			this.eFillSample.Location = new System.Drawing.Point(128, 88);
			this.eFillSample.Name = "eFillSample";
			this.eFillSample.Size = new System.Drawing.Size(104, 88);
			this.eFillSample.TabIndex = 10;
			// 
			// eFill
			// 
			this.eFill.Location = new System.Drawing.Point(32, 24);
			this.eFill.Name = "eFill";
			this.eFill.Size = new System.Drawing.Size(80, 24);
			this.eFill.TabIndex = 19;
			this.eFill.Text = "&Fill";
			// 
			// eBottomColor
			// 
			this.eBottomColor.EditValue = System.Drawing.Color.Black;
			this.eBottomColor.Location = new System.Drawing.Point(152, 184);
			this.eBottomColor.Name = "eBottomColor";
			this.eBottomColor.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.eBottomColor.Size = new System.Drawing.Size(48, 20);
			this.eBottomColor.TabIndex = 11;
			this.eBottomColor.TabStop = false;
			this.eBottomColor.EditValueChanged += new System.EventHandler(this.bottomChanged);
			// 
			// eRightColor
			// 
			this.eRightColor.EditValue = System.Drawing.Color.Black;
			this.eRightColor.Location = new System.Drawing.Point(240, 112);
			this.eRightColor.Name = "eRightColor";
			this.eRightColor.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.eRightColor.Size = new System.Drawing.Size(48, 20);
			this.eRightColor.TabIndex = 12;
			this.eRightColor.TabStop = false;
			this.eRightColor.EditValueChanged += new System.EventHandler(this.rightChanged);
			// 
			// eTopColor
			// 
			this.eTopColor.EditValue = System.Drawing.Color.Black;
			this.eTopColor.Location = new System.Drawing.Point(152, 40);
			this.eTopColor.Name = "eTopColor";
			this.eTopColor.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.eTopColor.Size = new System.Drawing.Size(48, 20);
			this.eTopColor.TabIndex = 13;
			this.eTopColor.TabStop = false;
			this.eTopColor.EditValueChanged += new System.EventHandler(this.topChanged);
			// 
			// eBottomWidth
			// 
			this.eBottomWidth.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.eBottomWidth.Location = new System.Drawing.Point(152, 208);
			this.eBottomWidth.Name = "eBottomWidth";
			this.eBottomWidth.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
			this.eBottomWidth.Properties.IsFloatValue = false;
			this.eBottomWidth.Properties.MaxValue = new decimal(new int[] {
            20,
            0,
            0,
            0});
			this.eBottomWidth.Size = new System.Drawing.Size(48, 20);
			this.eBottomWidth.TabIndex = 14;
			this.eBottomWidth.TabStop = false;
			this.eBottomWidth.EditValueChanged += new System.EventHandler(this.bottomChanged);
			// 
			// eTopWidth
			// 
			this.eTopWidth.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.eTopWidth.Location = new System.Drawing.Point(152, 64);
			this.eTopWidth.Name = "eTopWidth";
			this.eTopWidth.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
			this.eTopWidth.Properties.IsFloatValue = false;
			this.eTopWidth.Properties.MaxValue = new decimal(new int[] {
            20,
            0,
            0,
            0});
			this.eTopWidth.Size = new System.Drawing.Size(48, 20);
			this.eTopWidth.TabIndex = 15;
			this.eTopWidth.TabStop = false;
			this.eTopWidth.EditValueChanged += new System.EventHandler(this.topChanged);
			// 
			// eRightWidth
			// 
			this.eRightWidth.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.eRightWidth.Location = new System.Drawing.Point(240, 136);
			this.eRightWidth.Name = "eRightWidth";
			this.eRightWidth.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
			this.eRightWidth.Properties.IsFloatValue = false;
			this.eRightWidth.Properties.MaxValue = new decimal(new int[] {
            20,
            0,
            0,
            0});
			this.eRightWidth.Size = new System.Drawing.Size(48, 20);
			this.eRightWidth.TabIndex = 16;
			this.eRightWidth.TabStop = false;
			this.eRightWidth.EditValueChanged += new System.EventHandler(this.rightChanged);
			// 
			// eLeftWidth
			// 
			this.eLeftWidth.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.eLeftWidth.Location = new System.Drawing.Point(72, 136);
			this.eLeftWidth.Name = "eLeftWidth";
			this.eLeftWidth.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
			this.eLeftWidth.Properties.IsFloatValue = false;
			this.eLeftWidth.Properties.MaxValue = new decimal(new int[] {
            20,
            0,
            0,
            0});
			this.eLeftWidth.Size = new System.Drawing.Size(48, 20);
			this.eLeftWidth.TabIndex = 17;
			this.eLeftWidth.TabStop = false;
			this.eLeftWidth.EditValueChanged += new System.EventHandler(this.leftChanged);
			// 
			// eLeft
			// 
			this.eLeft.Location = new System.Drawing.Point(16, 120);
			this.eLeft.Name = "eLeft";
			this.eLeft.Size = new System.Drawing.Size(80, 24);
			this.eLeft.TabIndex = 18;
			this.eLeft.TabStop = false;
			this.eLeft.Text = "&Left";
			// 
			// eRight
			// 
			this.eRight.Location = new System.Drawing.Point(296, 120);
			this.eRight.Name = "eRight";
			this.eRight.Size = new System.Drawing.Size(80, 24);
			this.eRight.TabIndex = 19;
			this.eRight.TabStop = false;
			this.eRight.Text = "&Right";
			// 
			// eBottom
			// 
			this.eBottom.Location = new System.Drawing.Point(152, 232);
			this.eBottom.Name = "eBottom";
			this.eBottom.Size = new System.Drawing.Size(80, 24);
			this.eBottom.TabIndex = 20;
			this.eBottom.TabStop = false;
			this.eBottom.Text = "&Bottom";
			// 
			// eTop
			// 
			this.eTop.Location = new System.Drawing.Point(152, 16);
			this.eTop.Name = "eTop";
			this.eTop.Size = new System.Drawing.Size(80, 24);
			this.eTop.TabIndex = 21;
			this.eTop.TabStop = false;
			this.eTop.Text = "&Top";
			// 
			// eEachCell
			// 
			this.eEachCell.Location = new System.Drawing.Point(16, 272);
			this.eEachCell.Name = "eEachCell";
			this.eEachCell.Size = new System.Drawing.Size(296, 24);
			this.eEachCell.TabIndex = 24;
			this.eEachCell.Text = "Apply borders to &each selected cell";
			// 
			// eAllCells
			// 
			this.eAllCells.Checked = true;
			this.eAllCells.Location = new System.Drawing.Point(16, 296);
			this.eAllCells.Name = "eAllCells";
			this.eAllCells.Size = new System.Drawing.Size(264, 24);
			this.eAllCells.TabIndex = 25;
			this.eAllCells.TabStop = true;
			this.eAllCells.Text = "Apply borders to &whole selection";
			// 
			// eAllWidth
			// 
			this.eAllWidth.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.eAllWidth.Location = new System.Drawing.Point(16, 40);
			this.eAllWidth.Name = "eAllWidth";
			this.eAllWidth.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
			this.eAllWidth.Properties.IsFloatValue = false;
			this.eAllWidth.Properties.MaxValue = new decimal(new int[] {
            20,
            0,
            0,
            0});
			this.eAllWidth.Size = new System.Drawing.Size(48, 20);
			this.eAllWidth.TabIndex = 27;
			this.eAllWidth.TabStop = false;
			this.eAllWidth.EditValueChanged += new System.EventHandler(this.eAllWidth_EditValueChanged);
			// 
			// eAllColor
			// 
			this.eAllColor.EditValue = System.Drawing.Color.Transparent;
			this.eAllColor.Location = new System.Drawing.Point(16, 16);
			this.eAllColor.Name = "eAllColor";
			this.eAllColor.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.eAllColor.Size = new System.Drawing.Size(48, 20);
			this.eAllColor.TabIndex = 26;
			this.eAllColor.TabStop = false;
			this.eAllColor.EditValueChanged += new System.EventHandler(this.eAllColor_EditValueChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.eAllWidth);
			this.groupBox1.Controls.Add(this.eAllColor);
			this.groupBox1.Location = new System.Drawing.Point(16, 16);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(88, 72);
			this.groupBox1.TabIndex = 28;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "All Borders";
			// 
			// StyleForm
			// 
			this.AcceptButton = this.eOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.eCancel;
			this.ClientSize = new System.Drawing.Size(378, 336);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.eOK);
			this.Controls.Add(this.eAllCells);
			this.Controls.Add(this.eEachCell);
			this.Controls.Add(this.eTop);
			this.Controls.Add(this.eRight);
			this.Controls.Add(this.eLeftWidth);
			this.Controls.Add(this.eRightWidth);
			this.Controls.Add(this.eTopWidth);
			this.Controls.Add(this.eBottomWidth);
			this.Controls.Add(this.eTopColor);
			this.Controls.Add(this.eRightColor);
			this.Controls.Add(this.eBottomColor);
			this.Controls.Add(this.eFillSample);
			this.Controls.Add(this.eCancel);
			this.Controls.Add(this.eLeftColor);
			this.Controls.Add(this.eLeft);
			this.Controls.Add(this.eBottom);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "StyleForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Background";
			((System.ComponentModel.ISupportInitialize)(this.eFillColor.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eLeftColor.Properties)).EndInit();
			this.eFillSample.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.eBottomColor.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eRightColor.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eTopColor.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eBottomWidth.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eTopWidth.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eRightWidth.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eLeftWidth.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eAllWidth.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eAllColor.Properties)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
