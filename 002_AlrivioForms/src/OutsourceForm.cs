/*
 * Edits an OutsourceNut, whose data comes either from a file or from a static method in a code
 * block. Execute copies the nut into the widgets, and updateNutFromForm copies them back. The
 * selected tab decides the nut's Kind and which group of settings is written. The changedInCode
 * flag keeps widget events from marking the nut dirty while Execute fills the form. Each button
 * handler calls updateNutFromForm first, so OutsourceLoader and the dialogs work from what is on
 * screen. Test imports can then refill the table name and the column grid.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Alrivio.Data;
using Alrivio.Util;

namespace Alrivio.Forms
{
	public class OutsourceForm : NutFormBase
	{
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.TextBox eComment;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox eName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TabControl eTabs;
		private System.Windows.Forms.TabPage eFilePage;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox eFilename;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TabPage eCodePage;
		private System.Windows.Forms.Button eChooseFile1;
		private System.Windows.Forms.ComboBox eFileFormat;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.CheckBox eLenient;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TextBox eTableName;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TextBox eDelimiter;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.LinkLabel eUseTab;
		private System.Windows.Forms.TextBox eDecimalPoint;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.TextBox eQualifier;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.ComboBox eDateTimeFormat;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label13;
		private ListEditPanel eColList;
		private System.Windows.Forms.Button eRunFileImport;
		private System.Windows.Forms.CheckBox eFirstLine;
		private System.Windows.Forms.Button eNestedTables;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.TextBox eMethod;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Label label15;
		private UsedNutPanel eCodeNut;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.Button eTestCode;
		private HelpButton eHelp;

		/// <summary>
		/// The same object as the base class's nut, already cast, so the outsource-specific
		/// properties can be reached directly.
		/// </summary>
		protected OutsourceNut outsourceNut;

		/// <summary>
		/// True only while Execute loads widgets; anything_Changed checks it so that programmatic
		/// assignments do not dirty the nut.
		/// </summary>
		protected bool changedInCode;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OutsourceForm));
			this.panel3 = new System.Windows.Forms.Panel();
			this.eComment = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.eName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.eTabs = new System.Windows.Forms.TabControl();
			this.eFilePage = new System.Windows.Forms.TabPage();
			this.eNestedTables = new System.Windows.Forms.Button();
			this.eFirstLine = new System.Windows.Forms.CheckBox();
			this.eRunFileImport = new System.Windows.Forms.Button();
			this.label13 = new System.Windows.Forms.Label();
			this.eColList = new Alrivio.Forms.ListEditPanel();
			this.eDateTimeFormat = new System.Windows.Forms.ComboBox();
			this.label12 = new System.Windows.Forms.Label();
			this.eDecimalPoint = new System.Windows.Forms.TextBox();
			this.label11 = new System.Windows.Forms.Label();
			this.eQualifier = new System.Windows.Forms.TextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.eUseTab = new System.Windows.Forms.LinkLabel();
			this.eDelimiter = new System.Windows.Forms.TextBox();
			this.label9 = new System.Windows.Forms.Label();
			this.eLenient = new System.Windows.Forms.CheckBox();
			this.label8 = new System.Windows.Forms.Label();
			this.eTableName = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.eFileFormat = new System.Windows.Forms.ComboBox();
			this.label6 = new System.Windows.Forms.Label();
			this.eChooseFile1 = new System.Windows.Forms.Button();
			this.eFilename = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.eCodePage = new System.Windows.Forms.TabPage();
			this.eTestCode = new System.Windows.Forms.Button();
			this.label18 = new System.Windows.Forms.Label();
			this.eCodeNut = new Alrivio.Forms.UsedNutPanel();
			this.label17 = new System.Windows.Forms.Label();
			this.label16 = new System.Windows.Forms.Label();
			this.eMethod = new System.Windows.Forms.TextBox();
			this.label14 = new System.Windows.Forms.Label();
			this.label15 = new System.Windows.Forms.Label();
			this.eHelp = new Alrivio.Forms.HelpButton();
			this.panel3.SuspendLayout();
			this.eTabs.SuspendLayout();
			this.eFilePage.SuspendLayout();
			this.eCodePage.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel3
			// 
			this.panel3.AutoSize = true;
			this.panel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.panel3.Controls.Add(this.eHelp);
			this.panel3.Controls.Add(this.eComment);
			this.panel3.Controls.Add(this.label3);
			this.panel3.Controls.Add(this.eName);
			this.panel3.Controls.Add(this.label2);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel3.Location = new System.Drawing.Point(0, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(601, 50);
			this.panel3.TabIndex = 0;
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
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(2, 27);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(54, 13);
			this.label2.TabIndex = 14;
			this.label2.Text = "Comment:";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(0, 54);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(176, 13);
			this.label1.TabIndex = 3;
			this.label1.Text = "Choose the type of outsourced data";
			// 
			// eTabs
			// 
			this.eTabs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.eTabs.Controls.Add(this.eFilePage);
			this.eTabs.Controls.Add(this.eCodePage);
			this.eTabs.Location = new System.Drawing.Point(5, 70);
			this.eTabs.Name = "eTabs";
			this.eTabs.SelectedIndex = 0;
			this.eTabs.Size = new System.Drawing.Size(596, 309);
			this.eTabs.TabIndex = 1;
			// 
			// eFilePage
			// 
			this.eFilePage.Controls.Add(this.eNestedTables);
			this.eFilePage.Controls.Add(this.eFirstLine);
			this.eFilePage.Controls.Add(this.eRunFileImport);
			this.eFilePage.Controls.Add(this.label13);
			this.eFilePage.Controls.Add(this.eColList);
			this.eFilePage.Controls.Add(this.eDateTimeFormat);
			this.eFilePage.Controls.Add(this.label12);
			this.eFilePage.Controls.Add(this.eDecimalPoint);
			this.eFilePage.Controls.Add(this.label11);
			this.eFilePage.Controls.Add(this.eQualifier);
			this.eFilePage.Controls.Add(this.label10);
			this.eFilePage.Controls.Add(this.eUseTab);
			this.eFilePage.Controls.Add(this.eDelimiter);
			this.eFilePage.Controls.Add(this.label9);
			this.eFilePage.Controls.Add(this.eLenient);
			this.eFilePage.Controls.Add(this.label8);
			this.eFilePage.Controls.Add(this.eTableName);
			this.eFilePage.Controls.Add(this.label7);
			this.eFilePage.Controls.Add(this.eFileFormat);
			this.eFilePage.Controls.Add(this.label6);
			this.eFilePage.Controls.Add(this.eChooseFile1);
			this.eFilePage.Controls.Add(this.eFilename);
			this.eFilePage.Controls.Add(this.label5);
			this.eFilePage.Controls.Add(this.label4);
			this.eFilePage.Location = new System.Drawing.Point(4, 22);
			this.eFilePage.Name = "eFilePage";
			this.eFilePage.Padding = new System.Windows.Forms.Padding(3);
			this.eFilePage.Size = new System.Drawing.Size(588, 283);
			this.eFilePage.TabIndex = 0;
			this.eFilePage.Text = "File";
			this.eFilePage.UseVisualStyleBackColor = true;
			// 
			// eNestedTables
			// 
			this.eNestedTables.Location = new System.Drawing.Point(404, 33);
			this.eNestedTables.Name = "eNestedTables";
			this.eNestedTables.Size = new System.Drawing.Size(176, 23);
			this.eNestedTables.TabIndex = 35;
			this.eNestedTables.Text = "&Nested Tables...";
			this.eNestedTables.UseVisualStyleBackColor = true;
			this.eNestedTables.Click += new System.EventHandler(this.eNestedTables_Click);
			// 
			// eFirstLine
			// 
			this.eFirstLine.AutoSize = true;
			this.eFirstLine.Location = new System.Drawing.Point(76, 106);
			this.eFirstLine.Name = "eFirstLine";
			this.eFirstLine.Size = new System.Drawing.Size(163, 17);
			this.eFirstLine.TabIndex = 5;
			this.eFirstLine.Text = "First line contains field names";
			this.eFirstLine.UseVisualStyleBackColor = true;
			this.eFirstLine.CheckedChanged += new System.EventHandler(this.anything_Changed);
			// 
			// eRunFileImport
			// 
			this.eRunFileImport.Location = new System.Drawing.Point(485, 4);
			this.eRunFileImport.Name = "eRunFileImport";
			this.eRunFileImport.Size = new System.Drawing.Size(95, 23);
			this.eRunFileImport.TabIndex = 2;
			this.eRunFileImport.Text = "&Test Import";
			this.eRunFileImport.UseVisualStyleBackColor = true;
			this.eRunFileImport.Click += new System.EventHandler(this.eRunFileImport_Click);
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.Location = new System.Drawing.Point(273, 38);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(50, 13);
			this.label13.TabIndex = 34;
			this.label13.Text = "Columns ";
			// 
			// eColList
			// 
			this.eColList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.eColList.CloseVisible = false;
			this.eColList.Location = new System.Drawing.Point(276, 56);
			this.eColList.Name = "eColList";
			this.eColList.Size = new System.Drawing.Size(304, 221);
			this.eColList.SmallDataMode = false;
			this.eColList.TabIndex = 12;
			// 
			// eDateTimeFormat
			// 
			this.eDateTimeFormat.FormattingEnabled = true;
			this.eDateTimeFormat.Items.AddRange(new object[] {
            "M/d/yyyy",
            "M/d/yyyy h:m:s tt",
            "M/d/yyyy H:m:s",
            "d/M/yyyy",
            "d/M/yy",
            ""});
			this.eDateTimeFormat.Location = new System.Drawing.Point(114, 252);
			this.eDateTimeFormat.Name = "eDateTimeFormat";
			this.eDateTimeFormat.Size = new System.Drawing.Size(147, 21);
			this.eDateTimeFormat.TabIndex = 11;
			this.eDateTimeFormat.TextChanged += new System.EventHandler(this.anything_Changed);
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new System.Drawing.Point(6, 255);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(90, 13);
			this.label12.TabIndex = 31;
			this.label12.Text = "Date/time pattern";
			// 
			// eDecimalPoint
			// 
			this.eDecimalPoint.Location = new System.Drawing.Point(238, 226);
			this.eDecimalPoint.MaxLength = 1;
			this.eDecimalPoint.Name = "eDecimalPoint";
			this.eDecimalPoint.Size = new System.Drawing.Size(23, 20);
			this.eDecimalPoint.TabIndex = 10;
			this.eDecimalPoint.TextChanged += new System.EventHandler(this.anything_Changed);
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(6, 229);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(119, 13);
			this.label11.TabIndex = 29;
			this.label11.Text = "Decimal point character";
			// 
			// eQualifier
			// 
			this.eQualifier.Location = new System.Drawing.Point(238, 200);
			this.eQualifier.Name = "eQualifier";
			this.eQualifier.Size = new System.Drawing.Size(23, 20);
			this.eQualifier.TabIndex = 9;
			this.eQualifier.TextChanged += new System.EventHandler(this.anything_Changed);
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(6, 203);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(214, 13);
			this.label10.TabIndex = 27;
			this.label10.Text = "Qualifier - the character that surrounds fields";
			// 
			// eUseTab
			// 
			this.eUseTab.AutoSize = true;
			this.eUseTab.Location = new System.Drawing.Point(178, 187);
			this.eUseTab.Name = "eUseTab";
			this.eUseTab.Size = new System.Drawing.Size(54, 13);
			this.eUseTab.TabIndex = 8;
			this.eUseTab.TabStop = true;
			this.eUseTab.Text = "(Use Tab)";
			this.eUseTab.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.eUseTab_LinkClicked);
			// 
			// eDelimiter
			// 
			this.eDelimiter.Location = new System.Drawing.Point(238, 171);
			this.eDelimiter.Name = "eDelimiter";
			this.eDelimiter.Size = new System.Drawing.Size(23, 20);
			this.eDelimiter.TabIndex = 7;
			this.eDelimiter.TextChanged += new System.EventHandler(this.anything_Changed);
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(6, 174);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(226, 13);
			this.label9.TabIndex = 24;
			this.label9.Text = "Delimiter - The character(s) that separate fields";
			// 
			// eLenient
			// 
			this.eLenient.AutoSize = true;
			this.eLenient.Location = new System.Drawing.Point(76, 83);
			this.eLenient.Name = "eLenient";
			this.eLenient.Size = new System.Drawing.Size(148, 17);
			this.eLenient.TabIndex = 4;
			this.eLenient.Text = "Skip malformatted records";
			this.eLenient.UseVisualStyleBackColor = true;
			this.eLenient.CheckedChanged += new System.EventHandler(this.anything_Changed);
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(75, 149);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(146, 13);
			this.label8.TabIndex = 22;
			this.label8.Text = "(Press Test Import to auto-fill.)";
			// 
			// eTableName
			// 
			this.eTableName.Location = new System.Drawing.Point(76, 126);
			this.eTableName.Name = "eTableName";
			this.eTableName.Size = new System.Drawing.Size(173, 20);
			this.eTableName.TabIndex = 6;
			this.eTableName.TextChanged += new System.EventHandler(this.anything_Changed);
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(6, 129);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(63, 13);
			this.label7.TabIndex = 20;
			this.label7.Text = "Table name";
			// 
			// eFileFormat
			// 
			this.eFileFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.eFileFormat.FormattingEnabled = true;
			this.eFileFormat.Items.AddRange(new object[] {
            "One record per line",
            "Axisbase XML",
            "Microsoft XML"});
			this.eFileFormat.Location = new System.Drawing.Point(76, 56);
			this.eFileFormat.Name = "eFileFormat";
			this.eFileFormat.Size = new System.Drawing.Size(173, 21);
			this.eFileFormat.TabIndex = 3;
			this.eFileFormat.TextChanged += new System.EventHandler(this.anything_Changed);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(6, 56);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(39, 13);
			this.label6.TabIndex = 18;
			this.label6.Text = "Format";
			// 
			// eChooseFile1
			// 
			this.eChooseFile1.Location = new System.Drawing.Point(404, 4);
			this.eChooseFile1.Name = "eChooseFile1";
			this.eChooseFile1.Size = new System.Drawing.Size(75, 23);
			this.eChooseFile1.TabIndex = 1;
			this.eChooseFile1.Text = "&Browse...";
			this.eChooseFile1.UseVisualStyleBackColor = true;
			this.eChooseFile1.Click += new System.EventHandler(this.eChooseFile1_Click);
			// 
			// eFilename
			// 
			this.eFilename.Location = new System.Drawing.Point(76, 6);
			this.eFilename.Name = "eFilename";
			this.eFilename.Size = new System.Drawing.Size(322, 20);
			this.eFilename.TabIndex = 0;
			this.eFilename.TextChanged += new System.EventHandler(this.anything_Changed);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(73, 29);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(182, 13);
			this.label5.TabIndex = 5;
			this.label5.Text = "(Leave blank to choose the file later.)";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(6, 9);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(52, 13);
			this.label4.TabIndex = 4;
			this.label4.Text = "File name";
			// 
			// eCodePage
			// 
			this.eCodePage.Controls.Add(this.eTestCode);
			this.eCodePage.Controls.Add(this.label18);
			this.eCodePage.Controls.Add(this.eCodeNut);
			this.eCodePage.Controls.Add(this.label17);
			this.eCodePage.Controls.Add(this.label16);
			this.eCodePage.Controls.Add(this.eMethod);
			this.eCodePage.Controls.Add(this.label14);
			this.eCodePage.Controls.Add(this.label15);
			this.eCodePage.Location = new System.Drawing.Point(4, 22);
			this.eCodePage.Name = "eCodePage";
			this.eCodePage.Padding = new System.Windows.Forms.Padding(3);
			this.eCodePage.Size = new System.Drawing.Size(588, 283);
			this.eCodePage.TabIndex = 1;
			this.eCodePage.Text = "Code";
			this.eCodePage.UseVisualStyleBackColor = true;
			// 
			// eTestCode
			// 
			this.eTestCode.Location = new System.Drawing.Point(124, 171);
			this.eTestCode.Name = "eTestCode";
			this.eTestCode.Size = new System.Drawing.Size(143, 23);
			this.eTestCode.TabIndex = 13;
			this.eTestCode.Text = "&Test Import from Code";
			this.eTestCode.UseVisualStyleBackColor = true;
			this.eTestCode.Click += new System.EventHandler(this.eTestCode_Click);
			// 
			// label18
			// 
			this.label18.AutoSize = true;
			this.label18.Location = new System.Drawing.Point(11, 6);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(61, 13);
			this.label18.TabIndex = 12;
			this.label18.Text = "Code block";
			// 
			// eCodeNut
			// 
			this.eCodeNut.Location = new System.Drawing.Point(124, 6);
			this.eCodeNut.Name = "eCodeNut";
			this.eCodeNut.Size = new System.Drawing.Size(268, 40);
			this.eCodeNut.TabIndex = 0;
			this.eCodeNut.Changed += new System.EventHandler(this.anything_Changed);
			// 
			// label17
			// 
			this.label17.AutoSize = true;
			this.label17.Location = new System.Drawing.Point(11, 122);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(186, 13);
			this.label17.TabIndex = 10;
			this.label17.Text = "The method must have the signature: ";
			// 
			// label16
			// 
			this.label16.AutoSize = true;
			this.label16.Location = new System.Drawing.Point(121, 139);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(282, 13);
			this.label16.TabIndex = 9;
			this.label16.Text = "public static AxDataSet MyMethod( string outsourceName)";
			// 
			// eMethod
			// 
			this.eMethod.Location = new System.Drawing.Point(124, 65);
			this.eMethod.Name = "eMethod";
			this.eMethod.Size = new System.Drawing.Size(322, 20);
			this.eMethod.TabIndex = 1;
			this.eMethod.TextChanged += new System.EventHandler(this.anything_Changed);
			// 
			// label14
			// 
			this.label14.AutoSize = true;
			this.label14.Location = new System.Drawing.Point(121, 88);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(219, 13);
			this.label14.TabIndex = 8;
			this.label14.Text = "Example: MyNamespace.MyClass.MyMethod";
			// 
			// label15
			// 
			this.label15.AutoSize = true;
			this.label15.Location = new System.Drawing.Point(11, 68);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(92, 13);
			this.label15.TabIndex = 7;
			this.label15.Text = "Class and Method";
			// 
			// eHelp
			// 
			this.eHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.eHelp.AutoSize = true;
			this.eHelp.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.eHelp.Location = new System.Drawing.Point(572, 3);
			this.eHelp.Name = "eHelp";
			this.eHelp.Size = new System.Drawing.Size(24, 21);
			this.eHelp.TabIndex = 16;
			this.eHelp.Click += new System.EventHandler(this.eHelp_Click);
			// 
			// OutsourceForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(601, 380);
			this.Controls.Add(this.eTabs);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.panel3);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(609, 390);
			this.Name = "OutsourceForm";
			this.Text = "OutsourceForm";
			this.panel3.ResumeLayout(false);
			this.panel3.PerformLayout();
			this.eTabs.ResumeLayout(false);
			this.eFilePage.ResumeLayout(false);
			this.eFilePage.PerformLayout();
			this.eCodePage.ResumeLayout(false);
			this.eCodePage.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public OutsourceForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Update the form's widgets to reflect the nut
		/// </summary>
		public override void Execute(NutEditingContext editingContext, NutGroup group, NutBase nut, Form mdi, INutWindowManager nutWindowManager, IHelpProvider hintSink, AxArgumentSet seedParams, Hyperlink hy)
		{
			// The cast throws if the nut passed in is not an OutsourceNut.
			outsourceNut = ((OutsourceNut)(nut));

			// Raised before any widget is assigned, because each assignment below fires
			// TextChanged or CheckedChanged into anything_Changed.
			changedInCode = true;

			nutGroup = group;

			eName.Text = nut.Name;
			eComment.Text = nut.Comment;

			// A nested nut keeps its name fixed; only the comment and settings stay editable.
			if (nut.IsNested)
			{
				eName.Enabled = false;
			}

			// Every kind other than Code opens the File tab.
			switch (outsourceNut.Kind)
			{
				case OutsourceKind.Code:
					eTabs.SelectedTab = eCodePage;
					break;
				default:
					eTabs.SelectedTab = eFilePage;
					break;			
			}

			eFilename.Text = outsourceNut.FileName;
			// The format maps to the combo's item order: AxisXml to 1, MsXml to 2, and any other
			// format to 0, the line-per-record entry.
			eFileFormat.SelectedIndex = 0;
			if (outsourceNut.FileFormat == OutsourceFileFormat.AxisXml)
				eFileFormat.SelectedIndex = 1;
			if (outsourceNut.FileFormat == OutsourceFileFormat.MsXml)
				eFileFormat.SelectedIndex = 2;
			eTableName.Text = outsourceNut.TopTable.TableName;
			eLenient.Checked = outsourceNut.Lenient;
			eFirstLine.Checked = outsourceNut.FirstLineContainsFieldNames;
			// A tab delimiter is shown as the two characters backslash and t, so it is visible and
			// typeable in the one-line box.
			eDelimiter.Text = escapeEntry(outsourceNut.Delimiter.ToString());
			eQualifier.Text = outsourceNut.Qualifier.ToString();
			eDecimalPoint.Text = outsourceNut.DecimalPoint.ToString();
			eDateTimeFormat.Text = outsourceNut.DateTimePattern;
			OutsourceColumnsForm.SetupColumnMapping( outsourceNut.TopTable.Columns, eColList);

			eCodeNut.Init(nutGroup, new NutType [] { NutType.Code},
				nutWindowManager, this, outsourceNut);
			eCodeNut.UsedNut = outsourceNut.CodeNut;

			eMethod.Text = outsourceNut.CodeMethod;
			
			// Cleared before base.Execute, so edits from then on mark the nut dirty.
			changedInCode = false;

			base.Execute(editingContext, group, nut, mdi, nutWindowManager, hintSink, seedParams, hy);
		}

		/// <summary>
		/// Turn an empty string into null
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		private string emptyToNull(string s)
		{
			// Trims before testing, so "  " and "" both give null, while " x " gives "x".
			if (s == null)
				return null;
			s = s.Trim();
			if (s.Length == 0)
				return null;
			return s;
		}

		/// <summary>
		/// Update the nut to match what's appearing on the form
		/// </summary>
		protected override void updateNutFromForm()
		{
			nut.Name = eName.Text;
			nut.Comment = eComment.Text;

			// The visible tab, not the stored Kind, decides whether this is a file or a code
			// outsource.
			bool useFileTabPage = (eTabs.SelectedTab == eFilePage);
			bool useCodeTabPage = !useFileTabPage;

			// Switching between file and code is a change even when no field was edited.
			if (useFileTabPage != (outsourceNut.Kind == OutsourceKind.File))
				outsourceNut.SetDirty();

			// Only a text file gets the default name; the XML formats leave it empty so that Test
			// Import asks which record type of the file to use and fills it in.
			if ((emptyToNull(eTableName.Text) == null) && (eFileFormat.SelectedIndex == 0))
			{
				eTableName.Text = "table";
			}

			// Blank names are stored as null; for the XML formats the Test Import handler then
			// fills in the loader's suggestion.
			outsourceNut.TopTable.TableName = emptyToNull(eTableName.Text);
			outsourceNut.Kind = useFileTabPage? OutsourceKind.File : OutsourceKind.Code;

			if (useFileTabPage)
			{
				outsourceNut.FileName =	emptyToNull(eFilename.Text);
				outsourceNut.FileFormat = OutsourceFileFormat.RecordPerLine;
				if (eFileFormat.SelectedIndex == 1)
					outsourceNut.FileFormat = OutsourceFileFormat.AxisXml;
				if (eFileFormat.SelectedIndex == 2)
					outsourceNut.FileFormat = OutsourceFileFormat.MsXml;
				outsourceNut.Lenient = eLenient.Checked;
				outsourceNut.FirstLineContainsFieldNames = eFirstLine.Checked;
				// Only the first character is kept. After unescaping, an entry of backslash and t
				// becomes a tab, and an empty entry falls back to ',' through the appended
				// default.
				outsourceNut.Delimiter = (unescapeEntry(eDelimiter.Text) + ",")[0];
				// An empty qualifier becomes a space, and an empty decimal point becomes '.' on
				// the next line.
				outsourceNut.Qualifier = (eQualifier.Text + " ")[0];
				outsourceNut.DecimalPoint = (eDecimalPoint.Text + ".")[0];
				outsourceNut.DateTimePattern = eDateTimeFormat.Text;

				// Commits a cell still being edited, so HasChanges below sees the user's last grid
				// edit.
				eColList.StopEditingDataCell(true);
				// Columns are rebuilt from the grid only when its data set reports changes;
				// otherwise the nut's current columns are kept.
				if ((eColList.Controller != null) && (eColList.Controller.DataTable.DataSet.HasChanges()))
				{
					outsourceNut.SetDirty();
					outsourceNut.TopTable.Columns = OutsourceColumnsForm.ColumnMappingFromScreen(eColList);
				}
			}

			// Code settings are written only from the Code tab. File settings stay untouched then,
			// and the code settings stay untouched when the File tab is used.
			if (useCodeTabPage)
			{
				outsourceNut.CodeNut = eCodeNut.UsedNut;
				outsourceNut.CodeMethod = eMethod.Text;
			}
		}

		/// <summary>
		/// Convert tab character to '\t' sequence
		/// </summary>
		private string escapeEntry(string s)
		{
			// The reverse of unescapeEntry. Any typed backslash-t sequence also turns into a real
			// tab on the way back.
			return s.Replace("\t", "\\t");
		}

		/// <summary>
		/// Convert '\t' seuqence to tab character
		/// </summary>
		private string unescapeEntry(string s)
		{
			return s.Replace("\\t", "\t");
		}

		private void eUseTab_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Sets the escaped form. The TextChanged event marks the nut dirty, and
			// updateNutFromForm later turns it into a tab character.
			eDelimiter.Text = "\\t";
		}

		/// <summary>
		/// Prompt user for a new file name
		/// </summary>
		private void eChooseFile1_Click(object sender, System.EventArgs e)
		{
			// Pushes current entries into the nut before it is handed to the file prompt. A null
			// result leaves the file name box unchanged.
			updateNutFromForm();
			string fileName = OutsourceLoader.AskUserForFileName(outsourceNut);
			if (fileName != null)
			eFilename.Text = fileName;
		}

		/// <summary>
		/// Read the file and show it to the user
		/// </summary>
		private void eRunFileImport_Click(object sender, System.EventArgs e)
		{
			updateNutFromForm();
			outsourceNut.SetDirty();

			try
			{
				bool rebuildColumns = false;

				// With no columns yet, the list is rebuilt without asking.
				if ((outsourceNut.TopTable.Columns == null)||(outsourceNut.TopTable.Columns.Length == 0))
				{
					rebuildColumns = true;
				}
				else
				{
					// The code treats 0 as rebuild, 2 as abandoning the test, and any other value
					// as keeping the existing columns.
					int i = MessageForm.ShowYESNOCANCEL("Rebuild list of columns?");
					if (i == 2)
						return;
					if (i == 0)
						rebuildColumns = true;
				}
				
				OutsourceLoader loader = OutsourceLoader.Create(outsourceNut, true, nutGroup);
				AxDataSet data = loader.Load(rebuildColumns);
				// A null data set ends the test with no message.
				if (data == null)
					return;
				// The suggestion is stored only when the nut has no table name, although the text
				// box always shows it.
				if (outsourceNut.TopTable.TableName == null)
					outsourceNut.TopTable.TableName = loader.SuggestedTableName;
				eTableName.Text = loader.SuggestedTableName;

				// The grid is reloaded only after a rebuild, when the nut's column list may have
				// been replaced.
				if (rebuildColumns)
					OutsourceColumnsForm.SetupColumnMapping( outsourceNut.TopTable.Columns, eColList);

				MessageForm.ShowOK("Import test is complete.");

			}
			catch (Exception ex)
			{
				// Any failure in loading is shown as a message rather than propagated.
				MessageForm.ShowOK( this, "Import error: " + ex.Message + "", null, ex);
			}
		}

		/// <summary>
		/// User edited the form - set the dirty bit in the nut
		/// </summary>
		private void anything_Changed(object sender, System.EventArgs e)
		{
			if (!changedInCode)
				outsourceNut.SetDirty();
		}

		private void eNestedTables_Click(object sender, System.EventArgs e)
		{
			updateNutFromForm();
			using (OutsourceTableStructureForm tableStructureForm = new OutsourceTableStructureForm())
			{
				tableStructureForm.ShowDialog(outsourceNut);
			}
			// After the dialog closes, the grid is reloaded from the nut, so it shows whatever
			// columns the dialog left there.
			OutsourceColumnsForm.SetupColumnMapping(outsourceNut.TopTable.Columns, eColList);
		}

		private void eTestCode_Click(object sender, System.EventArgs e)
		{
			outsourceNut.SetDirty();
			updateNutFromForm();
			try
			{				
				// A missing code block is raised as an exception, so it is reported through the
				// same catch as load errors.
				if (outsourceNut.CodeNut == null)
					throw new Exception("The code block has not been specified.");
				
				OutsourceLoader loader = OutsourceLoader.Create(outsourceNut, false, nutGroup);
				AxDataSet data = loader.Load(true);
				// An empty result set leaves the table name box as it was.
				if (data.Tables.Count > 0)
					eTableName.Text = data.Tables[0].TableName;

				MessageForm.ShowOK("Import test is complete.");

			}
			catch (Exception ex)
			{
				MessageForm.ShowOK( this, "Import error: " + ex.Message + "", null, ex);
			}
		}

		private void eHelp_Click(object sender, EventArgs e)
		{
			// Asks the help provider for the topic keyed by this fixed string.
			hintSink.HelpProvider_GetHelp("data outsource", null);
		}
	}
}
