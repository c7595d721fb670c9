namespace Alrivio.Forms
{
    partial class BulkOpStepForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( BulkOpStepForm ) );
            this.label1 = new System.Windows.Forms.Label();
            this.eKind = new System.Windows.Forms.ListBox();
            this.label2 = new System.Windows.Forms.Label();
            this.eReadFile = new System.Windows.Forms.TextBox();
            this.eBrowse1 = new System.Windows.Forms.Button();
            this.eBrowse2 = new System.Windows.Forms.Button();
            this.eWriteFile = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.eAffectedColumn = new DevExpress.XtraEditors.ComboBoxEdit();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.eRecordType = new DevExpress.XtraEditors.ComboBoxEdit();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label7 = new System.Windows.Forms.Label();
            this.eMassageKind = new DevExpress.XtraEditors.ComboBoxEdit();
            this.eStringArg1Label = new System.Windows.Forms.Label();
            this.eIntArg1Label = new System.Windows.Forms.Label();
            this.eIntArg1 = new System.Windows.Forms.NumericUpDown();
            this.eOK = new System.Windows.Forms.Button();
            this.eCancel = new System.Windows.Forms.Button();
            this.eStringArg1 = new DevExpress.XtraEditors.ComboBoxEdit();
            this.eMapBox = new System.Windows.Forms.GroupBox();
            this.eMapping = new Alrivio.Forms.ListEditPanel();
            this.label6 = new System.Windows.Forms.Label();
            this.eAffectedTable = new DevExpress.XtraEditors.ComboBoxEdit();
            ( (System.ComponentModel.ISupportInitialize)( this.eAffectedColumn.Properties ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.eRecordType.Properties ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.eMassageKind.Properties ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.eIntArg1 ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.eStringArg1.Properties ) ).BeginInit();
            this.eMapBox.SuspendLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.eAffectedTable.Properties ) ).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point( 13, 13 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 37, 13 );
            this.label1.TabIndex = 0;
            this.label1.Text = "Action";
            // 
            // eKind
            // 
            this.eKind.FormattingEnabled = true;
            this.eKind.Location = new System.Drawing.Point( 12, 29 );
            this.eKind.Name = "eKind";
            this.eKind.Size = new System.Drawing.Size( 150, 160 );
            this.eKind.TabIndex = 0;
            this.eKind.SelectedIndexChanged += new System.EventHandler( this.eKind_SelectedIndexChanged );
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point( 177, 17 );
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size( 52, 13 );
            this.label2.TabIndex = 2;
            this.label2.Text = "Read file:";
            // 
            // eReadFile
            // 
            this.eReadFile.Location = new System.Drawing.Point( 283, 14 );
            this.eReadFile.Name = "eReadFile";
            this.eReadFile.Size = new System.Drawing.Size( 188, 20 );
            this.eReadFile.TabIndex = 1;
            // 
            // eBrowse1
            // 
            this.eBrowse1.Location = new System.Drawing.Point( 477, 12 );
            this.eBrowse1.Name = "eBrowse1";
            this.eBrowse1.Size = new System.Drawing.Size( 75, 23 );
            this.eBrowse1.TabIndex = 2;
            this.eBrowse1.Text = "Browse..";
            this.eBrowse1.UseVisualStyleBackColor = true;
            this.eBrowse1.Click += new System.EventHandler( this.eBrowse1_Click );
            // 
            // eBrowse2
            // 
            this.eBrowse2.Location = new System.Drawing.Point( 477, 41 );
            this.eBrowse2.Name = "eBrowse2";
            this.eBrowse2.Size = new System.Drawing.Size( 75, 23 );
            this.eBrowse2.TabIndex = 4;
            this.eBrowse2.Text = "Browse..";
            this.eBrowse2.UseVisualStyleBackColor = true;
            this.eBrowse2.Click += new System.EventHandler( this.eBrowse2_Click );
            // 
            // eWriteFile
            // 
            this.eWriteFile.Location = new System.Drawing.Point( 283, 43 );
            this.eWriteFile.Name = "eWriteFile";
            this.eWriteFile.Size = new System.Drawing.Size( 188, 20 );
            this.eWriteFile.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point( 177, 45 );
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size( 51, 13 );
            this.label3.TabIndex = 5;
            this.label3.Text = "Write file:";
            // 
            // eAffectedColumn
            // 
            this.eAffectedColumn.EditValue = "";
            this.eAffectedColumn.Location = new System.Drawing.Point( 283, 95 );
            this.eAffectedColumn.Name = "eAffectedColumn";
            this.eAffectedColumn.Properties.Buttons.AddRange( new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton( DevExpress.XtraEditors.Controls.ButtonPredefines.Combo )} );
            this.eAffectedColumn.Size = new System.Drawing.Size( 188, 20 );
            this.eAffectedColumn.TabIndex = 5;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point( 178, 97 );
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size( 84, 13 );
            this.label4.TabIndex = 9;
            this.label4.Text = "Affected column";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point( 6, 22 );
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size( 76, 13 );
            this.label5.TabIndex = 11;
            this.label5.Text = "To record type";
            // 
            // eRecordType
            // 
            this.eRecordType.EditValue = "";
            this.eRecordType.Location = new System.Drawing.Point( 101, 19 );
            this.eRecordType.Name = "eRecordType";
            this.eRecordType.Properties.Buttons.AddRange( new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton( DevExpress.XtraEditors.Controls.ButtonPredefines.Combo )} );
            this.eRecordType.Size = new System.Drawing.Size( 188, 20 );
            this.eRecordType.TabIndex = 6;
            this.eRecordType.SelectedIndexChanged += new System.EventHandler( this.eRecordType_SelectedIndexChanged );
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel1.Location = new System.Drawing.Point( 168, 10 );
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size( 4, 180 );
            this.panel1.TabIndex = 14;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point( 178, 123 );
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size( 85, 13 );
            this.label7.TabIndex = 16;
            this.label7.Text = "Kind of massage";
            // 
            // eMassageKind
            // 
            this.eMassageKind.EditValue = "";
            this.eMassageKind.Location = new System.Drawing.Point( 283, 121 );
            this.eMassageKind.Name = "eMassageKind";
            this.eMassageKind.Properties.Buttons.AddRange( new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton( DevExpress.XtraEditors.Controls.ButtonPredefines.Combo )} );
            this.eMassageKind.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.eMassageKind.Size = new System.Drawing.Size( 188, 20 );
            this.eMassageKind.TabIndex = 8;
            this.eMassageKind.SelectedIndexChanged += new System.EventHandler( this.eKind_SelectedIndexChanged );
            // 
            // eStringArg1Label
            // 
            this.eStringArg1Label.AutoSize = true;
            this.eStringArg1Label.Location = new System.Drawing.Point( 177, 150 );
            this.eStringArg1Label.Name = "eStringArg1Label";
            this.eStringArg1Label.Size = new System.Drawing.Size( 22, 13 );
            this.eStringArg1Label.TabIndex = 17;
            this.eStringArg1Label.Text = "arg";
            // 
            // eIntArg1Label
            // 
            this.eIntArg1Label.AutoSize = true;
            this.eIntArg1Label.Location = new System.Drawing.Point( 177, 176 );
            this.eIntArg1Label.Name = "eIntArg1Label";
            this.eIntArg1Label.Size = new System.Drawing.Size( 22, 13 );
            this.eIntArg1Label.TabIndex = 19;
            this.eIntArg1Label.Text = "arg";
            // 
            // eIntArg1
            // 
            this.eIntArg1.Location = new System.Drawing.Point( 283, 174 );
            this.eIntArg1.Maximum = new decimal( new int[] {
            1000000000,
            0,
            0,
            0} );
            this.eIntArg1.Name = "eIntArg1";
            this.eIntArg1.Size = new System.Drawing.Size( 84, 20 );
            this.eIntArg1.TabIndex = 10;
            // 
            // eOK
            // 
            this.eOK.Location = new System.Drawing.Point( 477, 392 );
            this.eOK.Name = "eOK";
            this.eOK.Size = new System.Drawing.Size( 75, 23 );
            this.eOK.TabIndex = 11;
            this.eOK.Text = "&OK";
            this.eOK.UseVisualStyleBackColor = true;
            this.eOK.Click += new System.EventHandler( this.eOK_Click );
            // 
            // eCancel
            // 
            this.eCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.eCancel.Location = new System.Drawing.Point( 477, 421 );
            this.eCancel.Name = "eCancel";
            this.eCancel.Size = new System.Drawing.Size( 75, 23 );
            this.eCancel.TabIndex = 13;
            this.eCancel.Text = "&Cancel";
            this.eCancel.UseVisualStyleBackColor = true;
            // 
            // eStringArg1
            // 
            this.eStringArg1.EditValue = "";
            this.eStringArg1.Location = new System.Drawing.Point( 283, 147 );
            this.eStringArg1.Name = "eStringArg1";
            this.eStringArg1.Properties.Buttons.AddRange( new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton( DevExpress.XtraEditors.Controls.ButtonPredefines.Combo )} );
            this.eStringArg1.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.eStringArg1.Size = new System.Drawing.Size( 188, 20 );
            this.eStringArg1.TabIndex = 9;
            // 
            // eMapBox
            // 
            this.eMapBox.Controls.Add( this.eMapping );
            this.eMapBox.Controls.Add( this.eRecordType );
            this.eMapBox.Controls.Add( this.label5 );
            this.eMapBox.Location = new System.Drawing.Point( 12, 195 );
            this.eMapBox.Name = "eMapBox";
            this.eMapBox.Size = new System.Drawing.Size( 459, 241 );
            this.eMapBox.TabIndex = 20;
            this.eMapBox.TabStop = false;
            this.eMapBox.Text = "Map Columns From Intermediate Table";
            // 
            // eMapping
            // 
            this.eMapping.CloseVisible = false;
            this.eMapping.Location = new System.Drawing.Point( 9, 45 );
            this.eMapping.Name = "eMapping";
            this.eMapping.Size = new System.Drawing.Size( 432, 190 );
            this.eMapping.SmallDataMode = true;
            this.eMapping.TabIndex = 12;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point( 178, 71 );
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size( 76, 13 );
            this.label6.TabIndex = 22;
            this.label6.Text = "Afftected table";
            // 
            // eAffectedTable
            // 
            this.eAffectedTable.EditValue = "";
            this.eAffectedTable.Location = new System.Drawing.Point( 283, 69 );
            this.eAffectedTable.Name = "eAffectedTable";
            this.eAffectedTable.Properties.Buttons.AddRange( new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton( DevExpress.XtraEditors.Controls.ButtonPredefines.Combo )} );
            this.eAffectedTable.Size = new System.Drawing.Size( 188, 20 );
            this.eAffectedTable.TabIndex = 21;
            this.eAffectedTable.SelectedIndexChanged += new System.EventHandler( this.eAffectedTable_SelectedIndexChanged );
            // 
            // BulkOpStepForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size( 562, 452 );
            this.Controls.Add( this.label6 );
            this.Controls.Add( this.eAffectedTable );
            this.Controls.Add( this.eMapBox );
            this.Controls.Add( this.eStringArg1 );
            this.Controls.Add( this.eOK );
            this.Controls.Add( this.eCancel );
            this.Controls.Add( this.eIntArg1 );
            this.Controls.Add( this.eIntArg1Label );
            this.Controls.Add( this.eStringArg1Label );
            this.Controls.Add( this.label7 );
            this.Controls.Add( this.eMassageKind );
            this.Controls.Add( this.panel1 );
            this.Controls.Add( this.label4 );
            this.Controls.Add( this.eAffectedColumn );
            this.Controls.Add( this.eBrowse2 );
            this.Controls.Add( this.eWriteFile );
            this.Controls.Add( this.label3 );
            this.Controls.Add( this.eBrowse1 );
            this.Controls.Add( this.eReadFile );
            this.Controls.Add( this.label2 );
            this.Controls.Add( this.eKind );
            this.Controls.Add( this.label1 );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ( (System.Drawing.Icon)( resources.GetObject( "$this.Icon" ) ) );
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BulkOpStepForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Process Step";
            ( (System.ComponentModel.ISupportInitialize)( this.eAffectedColumn.Properties ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.eRecordType.Properties ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.eMassageKind.Properties ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.eIntArg1 ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.eStringArg1.Properties ) ).EndInit();
            this.eMapBox.ResumeLayout( false );
            this.eMapBox.PerformLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.eAffectedTable.Properties ) ).EndInit();
            this.ResumeLayout( false );
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListBox eKind;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox eReadFile;
        private System.Windows.Forms.Button eBrowse1;
        private System.Windows.Forms.Button eBrowse2;
        private System.Windows.Forms.TextBox eWriteFile;
        private System.Windows.Forms.Label label3;
        private DevExpress.XtraEditors.ComboBoxEdit eAffectedColumn;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private DevExpress.XtraEditors.ComboBoxEdit eRecordType;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label7;
        private DevExpress.XtraEditors.ComboBoxEdit eMassageKind;
        private System.Windows.Forms.Label eStringArg1Label;
        private System.Windows.Forms.Label eIntArg1Label;
        private System.Windows.Forms.NumericUpDown eIntArg1;
        private System.Windows.Forms.Button eOK;
        private System.Windows.Forms.Button eCancel;
        private DevExpress.XtraEditors.ComboBoxEdit eStringArg1;
        private System.Windows.Forms.GroupBox eMapBox;
        private ListEditPanel eMapping;
        private System.Windows.Forms.Label label6;
        private DevExpress.XtraEditors.ComboBoxEdit eAffectedTable;
    }
}
