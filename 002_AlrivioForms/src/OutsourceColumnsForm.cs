/*
 * Shows and edits a list of output column mappings, each a name plus a data type, in a modal
 * dialog. SetupColumnMapping copies the mappings into a two-column in-memory table, turning each
 * type into a text label, and binds that table to a ListEditPanel. ShowDialog fills the panel,
 * waits for the dialog to close, then calls ColumnMappingFromScreen to turn the labels back into
 * types. It does that only if the user changed something, and passes the new array back through
 * the ref parameter.
 */
using System;
using System.Windows.Forms;
using System.Data;

using Alrivio.Util;
using Alrivio.Data;

namespace Alrivio.Forms
{
    public class OutsourceColumnsForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Alrivio.Forms.ListEditPanel eColList;
        private System.Windows.Forms.Button button1;

        public OutsourceColumnsForm()
        {
            //
            // Required for Windows Form Designer support
            //
            this.InitializeComponent();
        }

        /// <summary>
        /// The mappings array is replaced only when the table reports changes. Otherwise the caller
        /// keeps its original array reference untouched.
        /// </summary>
        public void ShowDialog(ref OutsourceColumnMapping[] mappings)
        {
            SetupColumnMapping(mappings, eColList);

            // The return value is ignored, so closing with the Close button or with the window
            // frame leads to the same change check below.
            base.ShowDialog();
            // Ends any cell edit still open when the dialog closed, before the table is checked
            // for changes.
            eColList.StopEditingDataCell(true);

            if (eColList.Controller != null && eColList.Controller.DataTable.DataSet.HasChanges())
                mappings = ColumnMappingFromScreen(eColList);
        }
        
        static public void SetupColumnMapping(OutsourceColumnMapping[] mappings, ListEditPanel lep)
        {
            // The panel is initialised with nulls before the null check, so a null mappings array
            // still resets it and then shows nothing.
            lep.Init(null, null);

            if (mappings == null) return;

            AxDataSet ds = new AxDataSet();
            
            AxDataTable t = new AxDataTable("t");
            ds.Tables.Add(t);

            {   
                t.Columns.Add("name", typeof(string)  ).Caption = "Name";
                t.Columns.Add("type", typeof(string)  ).Caption = "Data Type";
                // Rows the user adds in the panel start with the string type.
                t.Columns["type"].DefaultValue = "string";
            }

            foreach (OutsourceColumnMapping m in mappings)
            {
                // Any DataType not matched below shows as this label. For example, typeof(long)
                // becomes "integer", while a type such as int falls through to the skip label.
                string type = "skip this column";

                if (m.DataType == typeof(string))
                    type = "string";
                else if (m.DataType == typeof(bool))
                    type = "bool";
                else if (m.DataType == typeof(long))
                    type = "integer";
                else if (m.DataType == typeof(decimal))
                    type = "decimal";
                else if (m.DataType == typeof(AxDate))
                    type = "date";
                else if (m.DataType == typeof(DateTime))
                    type = "date-time";

                t.Rows.Add(m.OutputName, type);
            }

            // Marks the loaded rows as unchanged, so HasChanges in ShowDialog reports only the
            // user's edits, not this initial fill.
            t.AcceptChanges();
            {
                ListNut lnut = new ListBuilder(t).Result;
                lnut.Repeater.Cells[0].Width = 150;
                lnut.Repeater.Cells[1].Width = 150;
                ((CellData)lnut.Repeater.Cells[1]).Ctrl = "c:list\t-skip this column-\tstring\tbool\tinteger\tdecimal\tdate-time";

                MemoryDataManager dmgr = new MemoryDataManager(new AxParameterShed(), ds, null);
                {
                    ListController ctrllist = new ListController(lnut, null, dmgr, t.TableName, lep.Font
                        , false  
                        , lep.NestedScrollbarProvider
                        );
                    ctrllist.InitTopData();

                    lep.Init(null, ctrllist);
                }
            }
        }

        /// <summary>
        /// Builds one mapping per current row of the panel's table, in row order. It needs
        /// lep.Controller to be set, as SetupColumnMapping does when it is given non-null mappings.
        /// </summary>
        static public OutsourceColumnMapping[] ColumnMappingFromScreen(ListEditPanel lep)
        {
            // Select() with no filter returns the current rows, so rows deleted in the panel are
            // left out.
            DataRow[] rows = lep.Controller.DataTable.Select();

            OutsourceColumnMapping[] mappings = new OutsourceColumnMapping[rows.Length];

            for (int i = 0; i < rows.Length; i++)
            {
                OutsourceColumnMapping m = new OutsourceColumnMapping();

                // A name that is empty or only whitespace becomes null. For example, "  " gives a
                // null OutputName.
                string str = rows[i]["name"].ToString().Trim();
                if (str.Length == 0)
                    str = null;
                m.OutputName = str;

                // This reverses the labels from SetupColumnMapping, for example "integer" back to
                // typeof(long). Any other text, such as the skip choice, assigns no DataType.
                str = rows[i]["type"].ToString();
                if (str == "string")
                    m.DataType = typeof(string);
                else if (str == "bool")
                    m.DataType = typeof(bool);
                else if (str == "integer")
                    m.DataType = typeof(long);
                else if (str == "decimal")
                    m.DataType = typeof(decimal);
                else if (str == "date")
                    m.DataType = typeof(AxDate);
                else if (str == "date-time")
                    m.DataType = typeof(DateTime);

                mappings[i] = m;
            }

            return mappings;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.eColList = new Alrivio.Forms.ListEditPanel();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // eColList
            // 
            this.eColList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.eColList.CloseVisible = false;
            this.eColList.Location = new System.Drawing.Point(12, 12);
            this.eColList.Name = "eColList";
            this.eColList.Size = new System.Drawing.Size(382, 271);
            this.eColList.SmallDataMode = false;
            this.eColList.TabIndex = 13;
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Location = new System.Drawing.Point(400, 260);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 14;
            this.button1.Text = "&Close";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // OutsourceColumnsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(488, 295);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.eColList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OutsourceColumnsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Columns";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
