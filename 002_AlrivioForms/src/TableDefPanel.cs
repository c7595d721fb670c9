using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Alrivio.Data;
using Alrivio.Util;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

namespace Alrivio.Forms
{
	/// <summary>
	/// Designer panel for one report table: a start step naming the data source, then a stack of
	/// step panels kept in the same order as the table definition's steps.
	/// </summary>
	public class TableDefPanel : UserControl
	{
		/// <summary>
		/// Fixed height of every step panel. Layout and NaturalHeight both step by it, so a panel
		/// of another height would overlap its neighbours.
		/// </summary>
		protected const int STEPHEIGHT = 36;

		private TableStepPanel eStartStep;
		private System.Windows.Forms.ImageList eImages;
		private System.Windows.Forms.Label label1;
		internal System.Windows.Forms.TextBox eName;
		private System.Windows.Forms.Label eDelete;
		private DevExpress.XtraBars.BarManager barManager1;
		private DevExpress.XtraBars.BarDockControl barDockControlTop;
		private DevExpress.XtraBars.BarDockControl barDockControlBottom;
		private DevExpress.XtraBars.BarDockControl barDockControlLeft;
		private DevExpress.XtraBars.BarDockControl barDockControlRight;
		private System.Windows.Forms.ContextMenu eStartStepMenu;
		private System.Windows.Forms.MenuItem eUseTypedTableDef;
		private System.Windows.Forms.MenuItem eUseSequenceTableDef;
		private System.Windows.Forms.MenuItem eUseFishnetTableDef;
		private System.Windows.Forms.ContextMenu eStepMenu;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem menuItem12;
		private System.Windows.Forms.MenuItem eStepSort;
		private System.Windows.Forms.MenuItem eStepNarrow;
		private System.Windows.Forms.GroupBox eGroupBox;
		private System.Windows.Forms.MenuItem eStepFastFilter;
		private System.Windows.Forms.MenuItem eStepAggregate;
		private System.Windows.Forms.MenuItem eStepCalc;
		private System.Windows.Forms.MenuItem eStepLink;
		private System.Windows.Forms.MenuItem eStepCombine;
		private System.Windows.Forms.MenuItem eStepUnion;
		private System.Windows.Forms.MenuItem eStepComplexFilter;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.MenuItem eStepINFilter;
		private System.Windows.Forms.MenuItem eUseOutsourceTableDef;
		private System.ComponentModel.IContainer components;

		public TableDefPanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TableDefPanel));
			this.eImages = new System.Windows.Forms.ImageList(this.components);
			this.eGroupBox = new System.Windows.Forms.GroupBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.eName = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.eDelete = new System.Windows.Forms.Label();
			this.eStartStep = new Alrivio.Forms.TableStepPanel();
			this.barManager1 = new DevExpress.XtraBars.BarManager();
			this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
			this.eStartStepMenu = new System.Windows.Forms.ContextMenu();
			this.eUseTypedTableDef = new System.Windows.Forms.MenuItem();
			this.eUseSequenceTableDef = new System.Windows.Forms.MenuItem();
			this.eUseFishnetTableDef = new System.Windows.Forms.MenuItem();
			this.eUseOutsourceTableDef = new System.Windows.Forms.MenuItem();
			this.eStepMenu = new System.Windows.Forms.ContextMenu();
			this.eStepNarrow = new System.Windows.Forms.MenuItem();
			this.eStepSort = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.eStepFastFilter = new System.Windows.Forms.MenuItem();
			this.eStepComplexFilter = new System.Windows.Forms.MenuItem();
			this.eStepINFilter = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.eStepAggregate = new System.Windows.Forms.MenuItem();
			this.eStepCalc = new System.Windows.Forms.MenuItem();
			this.menuItem12 = new System.Windows.Forms.MenuItem();
			this.eStepLink = new System.Windows.Forms.MenuItem();
			this.eStepCombine = new System.Windows.Forms.MenuItem();
			this.eStepUnion = new System.Windows.Forms.MenuItem();
			this.eGroupBox.SuspendLayout();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
			this.SuspendLayout();
			// 
			// eImages
			// 
			this.eImages.ImageStream = (System.Windows.Forms.ImageListStreamer)(resources.GetObject("eImages.ImageStream"));
			this.eImages.TransparentColor = System.Drawing.Color.White;
			this.eImages.Images.SetKeyName(0, "");
			// 
			// eGroupBox
			// 
			this.eGroupBox.Controls.Add(this.eStartStep);
			this.eGroupBox.Controls.Add(this.panel1);
			this.eGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.eGroupBox.Location = new System.Drawing.Point(0, 0);
			this.eGroupBox.Name = "eGroupBox";
			this.eGroupBox.Size = new System.Drawing.Size(600, 99);
			this.eGroupBox.TabIndex = 8;
			this.eGroupBox.TabStop = false;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.eName);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.eDelete);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(3, 16);
			this.panel1.Name = "panel1";
			this.panel1.Padding = new System.Windows.Forms.Padding(0, 0, 8, 0);
			this.panel1.Size = new System.Drawing.Size(594, 22);
			this.panel1.TabIndex = 11;
			// 
			// eName
			// 
			this.eName.Dock = System.Windows.Forms.DockStyle.Fill;
			this.eName.Location = new System.Drawing.Point(91, 0);
			this.eName.Name = "eName";
			this.eName.Size = new System.Drawing.Size(495, 20);
			this.eName.TabIndex = 8;
			this.eName.TextChanged += new System.EventHandler(this.eName_TextChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Dock = System.Windows.Forms.DockStyle.Left;
			this.label1.Location = new System.Drawing.Point(18, 0);
			this.label1.Name = "label1";
			this.label1.Padding = new System.Windows.Forms.Padding(0, 0, 10, 0);
			this.label1.Size = new System.Drawing.Size(73, 13);
			this.label1.TabIndex = 7;
			this.label1.Text = "Table name";
			// 
			// eDelete
			// 
			this.eDelete.Cursor = System.Windows.Forms.Cursors.Hand;
			this.eDelete.Dock = System.Windows.Forms.DockStyle.Left;
			this.eDelete.ImageIndex = 0;
			this.eDelete.ImageList = this.eImages;
			this.eDelete.Location = new System.Drawing.Point(0, 0);
			this.eDelete.Name = "eDelete";
			this.eDelete.Size = new System.Drawing.Size(18, 22);
			this.eDelete.TabIndex = 10;
			this.eDelete.Click += new System.EventHandler(this.eDelete_LinkClicked);
			// 
			// eStartStep
			// 
			this.eStartStep.Dock = System.Windows.Forms.DockStyle.Top;
			this.eStartStep.Location = new System.Drawing.Point(3, 38);
			this.eStartStep.Name = "eStartStep";
			this.eStartStep.Size = new System.Drawing.Size(594, 32);
			this.eStartStep.StepText = "Step 1. Start with";
			this.eStartStep.TabIndex = 0;
			this.eStartStep.DeletingStep += new System.EventHandler(this.eStartStep_DeletingStep);
			this.eStartStep.EditingStep += new System.EventHandler(this.eStartStep_EditingStep);
			this.eStartStep.InsertingStep += new System.EventHandler(this.eStartStep_InsertingStep);
			// 
			// barManager1
			// 
			this.barManager1.DockControls.Add(this.barDockControlTop);
			this.barManager1.DockControls.Add(this.barDockControlBottom);
			this.barManager1.DockControls.Add(this.barDockControlLeft);
			this.barManager1.DockControls.Add(this.barDockControlRight);
			this.barManager1.Form = this;
			this.barManager1.MaxItemId = 0;
			// 
			// eStartStepMenu
			// 
			this.eStartStepMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.eUseTypedTableDef,
            this.eUseSequenceTableDef,
            this.eUseFishnetTableDef,
            this.eUseOutsourceTableDef});
			// 
			// eUseTypedTableDef
			// 
			this.eUseTypedTableDef.Index = 0;
			this.eUseTypedTableDef.Text = "Start with all records of a type";
			this.eUseTypedTableDef.Click += new System.EventHandler(this.eUseTypedTableDef_Click);
			// 
			// eUseSequenceTableDef
			// 
			this.eUseSequenceTableDef.Index = 1;
			this.eUseSequenceTableDef.Text = "Define a numeric/date sequence";
			this.eUseSequenceTableDef.Click += new System.EventHandler(this.eUseSequenceTableDef_Click);
			// 
			// eUseFishnetTableDef
			// 
			this.eUseFishnetTableDef.Index = 2;
			this.eUseFishnetTableDef.Text = "Use the results of a different data subset";
			this.eUseFishnetTableDef.Click += new System.EventHandler(this.eUseFishnetTableDef_Click);
			// 
			// eUseOutsourceTableDef
			// 
			this.eUseOutsourceTableDef.Index = 3;
			this.eUseOutsourceTableDef.Text = "Start with the results of a Data Outsource";
			this.eUseOutsourceTableDef.Click += new System.EventHandler(this.eUseOutsourceTableDef_Click);
			// 
			// eStepMenu
			// 
			this.eStepMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.eStepNarrow,
            this.eStepSort,
            this.menuItem7,
            this.eStepFastFilter,
            this.eStepComplexFilter,
            this.eStepINFilter,
            this.menuItem8,
            this.eStepAggregate,
            this.eStepCalc,
            this.menuItem12,
            this.eStepLink,
            this.eStepCombine,
            this.eStepUnion});
			// 
			// eStepNarrow
			// 
			this.eStepNarrow.Index = 0;
			this.eStepNarrow.Text = "Choose Columns";
			this.eStepNarrow.Click += new System.EventHandler(this.eStepNarrow_Click);
			// 
			// eStepSort
			// 
			this.eStepSort.Index = 1;
			this.eStepSort.Text = "Sort";
			this.eStepSort.Click += new System.EventHandler(this.eStepSort_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 2;
			this.menuItem7.Text = "-";
			// 
			// eStepFastFilter
			// 
			this.eStepFastFilter.Index = 3;
			this.eStepFastFilter.Text = "Fast Filter";
			this.eStepFastFilter.Click += new System.EventHandler(this.eStepFastFilter_Click);
			// 
			// eStepComplexFilter
			// 
			this.eStepComplexFilter.Index = 4;
			this.eStepComplexFilter.Text = "Complex Filter";
			this.eStepComplexFilter.Click += new System.EventHandler(this.eStepComplexFilter_Click);
			// 
			// eStepINFilter
			// 
			this.eStepINFilter.Index = 5;
			this.eStepINFilter.Text = "Multi-valued Parameter Filter";
			this.eStepINFilter.Click += new System.EventHandler(this.eStepINFilter_Click);
			// 
			// menuItem8
			// 
			this.menuItem8.Index = 6;
			this.menuItem8.Text = "-";
			// 
			// eStepAggregate
			// 
			this.eStepAggregate.Index = 7;
			this.eStepAggregate.Text = "Summary";
			this.eStepAggregate.Click += new System.EventHandler(this.eStepAggregate_Click);
			// 
			// eStepCalc
			// 
			this.eStepCalc.Index = 8;
			this.eStepCalc.Text = "Calculated Column";
			this.eStepCalc.Click += new System.EventHandler(this.eStepCalc_Click);
			// 
			// menuItem12
			// 
			this.menuItem12.Index = 9;
			this.menuItem12.Text = "-";
			// 
			// eStepLink
			// 
			this.eStepLink.Index = 10;
			this.eStepLink.Text = "Link Tables (master/detail)";
			this.eStepLink.Click += new System.EventHandler(this.eStepLink_Click);
			// 
			// eStepCombine
			// 
			this.eStepCombine.Index = 11;
			this.eStepCombine.Text = "Join Tables";
			this.eStepCombine.Click += new System.EventHandler(this.eStepCombine_Click);
			// 
			// eStepUnion
			// 
			this.eStepUnion.Index = 12;
			this.eStepUnion.Text = "Union of Tables";
			this.eStepUnion.Click += new System.EventHandler(this.eStepUnion_Click);
			// 
			// TableDefPanel
			// 
			this.Controls.Add(this.eGroupBox);
			this.Controls.Add(this.barDockControlLeft);
			this.Controls.Add(this.barDockControlRight);
			this.Controls.Add(this.barDockControlBottom);
			this.Controls.Add(this.barDockControlTop);
			this.Name = "TableDefPanel";
			this.Size = new System.Drawing.Size(600, 99);
			this.eGroupBox.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		internal AxTableDef tabledef;
		internal AxTableStep curStepDef;
		internal TableStepPanel curStepPanel;
		/// <summary>
		/// Parallel to tabledef.Steps: the panel at index i shows step i. Every insert or removal
		/// must change both lists at the same index.
		/// </summary>
		protected List<TableStepPanel> stepPanels = new List<TableStepPanel>();
		protected AxPond pond;
		protected AxFishnet fishnet;
		protected NutGroup nutGroup;
		protected AxParameterShed paramShed;
		protected bool changedInCode = false;
		protected bool hidingStartStep = false;
		protected string[] allTypeNames;
		protected string[] allFishnetNames;
		protected string[] allParamNames;
		protected int insertIdx;

		public event EventHandler DeletingTable;
		public event EventHandler Changed;

		//////////////////////////////////////////////////////////////////////////////
		// init
		//////////////////////////////////////////////////////////////////////////////

		public void Init(AxPond pond, AxFishnet fishnet, AxTableDef td, 
				NutGroup nutGroup, AxParameterShed paramShed) 
		{
			// With no definition given, a typed definition with an empty name stands in. The start
			// step is then shown as undefined, so a click on it offers the source menu instead of
			// a popup.
			bool newTabledef = td == null;
			if (newTabledef)
			{
				td = new AxTypedTableDef(fishnet, "");
			}
			tabledef = td;
			this.pond = pond;
			this.fishnet = fishnet;
			this.nutGroup = nutGroup;
			this.paramShed = paramShed;

			// The basic fields and the start step text come first. The step stack is then rebuilt
			// from tabledef.Steps.
			rebuildBasic();
			rebuildstepPanels();
			if (newTabledef)
			{
				eStartStep_DeletingStep(this, null);
			}
		}

		public void InitChoices(AxPond pond, string[] allFishnetNames, string[] allParamNames)
		{
			allTypeNames = pond.GetAllTypeNames();
			this.allFishnetNames = allFishnetNames;
			this.allParamNames = allParamNames;
		}

		public AxTableDef TableDef
		{
			get { return tabledef; }
		}

		public int NaturalHeight
		{
			// For example, with the start step ending at 70 and three steps, this gives 70 + 3 *
			// 36 + 16 = 194.
			get { return eStartStep.Bottom + (STEPHEIGHT * stepPanels.Count) + 16; }
		}

		public void RefreshCurStep()
		{
			if (curStepPanel == null || curStepDef == null)
			{
				return;
			}

			// The start step is number 1, so the panel at list index 0 is shown as step 2.
			int stepIdx = stepPanels.IndexOf(curStepPanel);
			int stepNum = stepIdx + 2;
			curStepPanel.StepText = stepNum + ". " + curStepDef.GetDescription();
		}

		public AxFishnet Fishnet
		{
			get { return fishnet; }
		}

		public NutGroup NutGroup
		{
			get { return nutGroup; }
		}

		/// <summary>
		/// Fills the name box and the start step text from the current definition. A definition of
		/// a kind not listed here leaves the text as "1. Start with ".
		/// </summary>
		internal void rebuildBasic()
		{
			changedInCode = true;
			// Setting the name box raises TextChanged, which writes the name back into the
			// definition and raises Changed.
			eName.Text = tabledef.Name;
			string desc = "1. Start with ";
			if (tabledef is AxTypedTableDef)
			{
				AxTypedTableDef ttd = (AxTypedTableDef) tabledef;
				desc = desc + "type " + ttd.AxisType;
			}
			else if (tabledef is AxFishnetTableDef)
			{
				AxFishnetTableDef ftd = (AxFishnetTableDef) tabledef;
				desc = desc + "subset: " + ftd.FishnetName + " : " + ftd.FishnetTableName;
			}
			else if (tabledef is AxSequenceTableDef)
			{
				AxSequenceTableDef sqd = (AxSequenceTableDef) tabledef;
				desc = desc + "sequence " + sqd.RangeStartExpr + "--" + sqd.RangeEndExpr;
			}
			else if (tabledef is AxPreloadedTableDef)
			{
				AxPreloadedTableDef ld = (AxPreloadedTableDef) tabledef;
				desc = desc + "Data Outsource \"" + ld.PreloadedDataName + "\"";
			}
			eStartStep.StepText = desc;
			changedInCode = false;
		}

		/// <summary>
		/// Throws away all step panels and creates one for each model step, in order. The model
		/// steps are not added again, which is why createStep is called with userInsert false.
		/// </summary>
		protected void rebuildstepPanels()
		{
			changedInCode = true;
			foreach (TableStepPanel stepPanel in stepPanels)
			{
				eGroupBox.Controls.Remove(stepPanel);
			}
			stepPanels.Clear();

			// now build the new stack of steps

			foreach (AxTableStep stepDef in tabledef.Steps)
			{
				createStep(stepDef, -1, false);
			}
			adjustStepPositions();
			changedInCode = false;
		}

		/// <summary>
		/// Adds a panel at idx, where -1 means append. Only with userInsert is the step also put
		/// into the model at the same index and the stack laid out again. Changed is raised for
		/// every panel created, during rebuilds as well.
		/// </summary>
		protected TableStepPanel createStep(AxTableStep stepdef, int idx, bool userInsert)
		{
			if (idx == -1)
			{
				idx = stepPanels.Count;
			}
			TableStepPanel stepPanel = new TableStepPanel();
			stepPanel.Height = STEPHEIGHT;
			stepPanel.Left = 4;
			stepPanel.DeletingStep += new EventHandler(step_DeletingStep);
			stepPanel.InsertingStep += new EventHandler(step_InsertingStep);
			stepPanel.EditingStep += new EventHandler(step_EditingStep);
			eGroupBox.Controls.Add(stepPanel);
			stepPanel.Width = eGroupBox.Width - 8;
			stepPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			stepPanels.Insert(idx, stepPanel);

			if (userInsert)
			{
				tabledef.Steps.Insert(idx, stepdef);
				adjustStepPositions();
			}
			onChanged();
			return stepPanel;
		}

		/// <summary>
		/// Reads tabledef.Steps by the panel's position, so the panel list must never be longer
		/// than the step list. n is incremented before the text is built, so the first panel is
		/// numbered 2.
		/// </summary>
		protected void adjustStepPositions()
		{
			int top = eStartStep.Bottom;
			int n = 0;
			foreach (TableStepPanel panel in stepPanels)
			{
				AxTableStep stepDef = tabledef.Steps[n++];
				panel.Top = top;
				panel.StepText = (n + 1) + ". " + stepDef.GetDescription();
				top += STEPHEIGHT;
			}
		}

		/// <summary>
		/// Only raises DeletingTable. Removing the panel is left to the handler.
		/// </summary>
		private void eDelete_LinkClicked(object sender, System.EventArgs e)
		{
			if (DeletingTable != null)
			{
				DeletingTable(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Only marks the start step as undefined and changes its text. The definition and its
		/// steps stay in place until a source kind is chosen from the menu.
		/// </summary>
		private void eStartStep_DeletingStep(object sender, System.EventArgs e)
		{
			hidingStartStep = true;
			eStartStep.StepText = "1. (undefined) Click here to define source of data.";
			onChanged();
		}

		private void eStartStep_EditingStep(object sender, System.EventArgs e)
		{
			DoStartStep();
		}

		/// <summary>
		/// While the start step is undefined, this shows the menu of source kinds. Otherwise it
		/// opens the popup that matches the definition's kind, filled from the definition.
		/// </summary>
		public void DoStartStep()
		{
			if (hidingStartStep)
			{
				eStartStepMenu.Show(eStartStep, new Point(50, 16));
			}
			else 
			{
				if (tabledef is AxTypedTableDef)
				{
					TableDef_TypedTablePopup f = new TableDef_TypedTablePopup();
					f.BeginSetup(this, getPopupScreenPoint(eStartStep));
					f.eAxisType.Properties.Items.AddRange(allTypeNames);
					f.eAxisType.Text = ((AxTypedTableDef) tabledef).AxisType;
					if (f.eAxisType.Text.Length == 0)
					{
						// An empty type is prefilled with the main axis ID and a dot, ready for
						// the type name to be typed after it.
						f.eAxisType.Text = nutGroup.MainPond.AxisID + ".";
					}
					f.eMaxRows.Value = tabledef.MaxBaseRows;
					f.EndSetup();
				}
				else if (tabledef is AxSequenceTableDef)
				{
					// Setting the name here also updates the definition's name through
					// TextChanged.
					if (eName.Text.Length == 0)
					{
						eName.Text = "sequence";
					}
					AxSequenceTableDef td = (AxSequenceTableDef) tabledef;
					TableDef_SequencePopup f = new TableDef_SequencePopup();
					f.BeginSetup(this, getPopupScreenPoint(eStartStep));
					// Index 1 stands for Date. Every other primitive shows as index 0.
					f.ePrimitive.SelectedIndex = td.Primitive == AxPrimitive.DATE ? 1 : 0;
					f.eStart.Text = td.RangeStartExpr;
					f.eEnd.Text = td.RangeEndExpr;
					f.eStep.Value = td.StepValue;
					f.eColumnName.Text = td.ColumnName;
					f.EndSetup();
				}
				else if (tabledef is AxFishnetTableDef)
				{
					TableDef_FishnetTablePopup f = new TableDef_FishnetTablePopup();
					f.BeginSetup(this, getPopupScreenPoint(eStartStep));
					f.eFishnetName.Properties.Items.AddRange(allFishnetNames);
					f.eFishnetName.Text = ((AxFishnetTableDef) tabledef).FishnetName;
					f.eFishnetTableName.Text = ((AxFishnetTableDef)tabledef).FishnetTableName;
					f.InitTableNames();
					f.EndSetup();
				}
				else if (tabledef is AxPreloadedTableDef)
				{
					string[] allNuts = nutGroup.GetAllByClass(NutType.Outsource);
					TableDef_PreloadedPopup tpop = new TableDef_PreloadedPopup();
					tpop.BeginSetup(this, getPopupScreenPoint(eStartStep));
					tpop.eNutName.Properties.Items.AddRange(allNuts);
					tpop.eNutName.Text = ((AxPreloadedTableDef) tabledef).PreloadedDataName;
					if (tpop.eNutName.Text.Length == 0)
					{
						tpop.eNutName.Text = nutGroup.MainPond.AxisID + ".";
					}
					tpop.eMaxRows.Value = tabledef.MaxBaseRows;
					tpop.EndSetup();
				}
			}
		}

		private void step_DeletingStep(object sender, System.EventArgs e)
		{
			TableStepPanel sp = (TableStepPanel) sender;
			// The index must be read before the panel leaves the list, because IndexOf would then
			// return -1. That index also removes the matching model step.
			int idx = stepPanels.IndexOf(sp);
			eGroupBox.Controls.Remove(sp);
			stepPanels.Remove(sp);
			tabledef.Steps.RemoveAt(idx);
			adjustStepPositions();
			onChanged();
		}

		private void eStartStep_InsertingStep(object sender, System.EventArgs e)
		{
			// Inserting from the start step puts the new step first. Inserting from any other
			// panel puts it right after that panel.
			insertIdx = 0;
			insertStep(eStartStep);
		}

		private void step_InsertingStep(object sender, System.EventArgs e)
		{
			TableStepPanel sp = (TableStepPanel) sender;
			// insertIdx must be set before the menu opens, because the menu's click handlers read
			// it later.
			insertIdx = stepPanels.IndexOf(sp) + 1;
			insertStep(sp);
		}

		protected void insertStep(Control caller)
		{
			eStepMenu.Show(caller, new Point(16, 16));
		}

		private void step_EditingStep(object sender, System.EventArgs e)
		{
			curStepPanel = (TableStepPanel) sender;
			int idx = stepPanels.IndexOf(curStepPanel);
			// The panel's list index is the index of its step in the model.
			curStepDef = tabledef.Steps[idx];
			editCurStep();
		}

		private void eUseTypedTableDef_Click(object sender, System.EventArgs e)
		{
			replaceTableDef(new AxTypedTableDef(fishnet, ""));
			DoStartStep();
		}

		private void eUseSequenceTableDef_Click(object sender, System.EventArgs e)
		{
			replaceTableDef(new AxSequenceTableDef(fishnet));
			DoStartStep();
		}

		private void eUseFishnetTableDef_Click(object sender, System.EventArgs e)
		{
			replaceTableDef(new AxFishnetTableDef(fishnet));
			DoStartStep();
		}

		private void eUseOutsourceTableDef_Click(object sender, System.EventArgs e)
		{
			replaceTableDef(new AxPreloadedTableDef(fishnet));
			DoStartStep();
		}

		/// <summary>
		/// Each step kind works the same way: create the model step, insert it and its panel at
		/// insertIdx, then open its editor.
		/// </summary>
		private void eStepNarrow_Click(object sender, System.EventArgs e)
		{
			curStepDef = new AxNarrowTableStep(tabledef);
			curStepPanel = createStep(curStepDef, insertIdx, true);
			editCurStep();
		}

		private void eStepSort_Click(object sender, System.EventArgs e)
		{
			curStepDef = new AxSortTableStep(tabledef);
			curStepPanel = createStep(curStepDef, insertIdx, true);
			editCurStep();
		}

		private void eStepFastFilter_Click(object sender, System.EventArgs e)
		{
			curStepDef = AxFastFilterTableStep.EqualityInstance(tabledef, "", "");
			curStepPanel = createStep(curStepDef, insertIdx, true);
			editCurStep();
		}

		private void eStepComplexFilter_Click(object sender, System.EventArgs e)
		{
			curStepDef = new AxComplexFilterTableStep(tabledef);
			curStepPanel = createStep(curStepDef, insertIdx, true);
			editCurStep();
		}

		private void eStepINFilter_Click(object sender, System.EventArgs e)
		{
			curStepDef = new AxInFilterTableStep(tabledef);
			curStepPanel = createStep(curStepDef, insertIdx, true);
			editCurStep();
		}

		private void eStepAggregate_Click(object sender, System.EventArgs e)
		{
			curStepDef = new AxAggregateTableStep(tabledef);
			curStepPanel = createStep(curStepDef, insertIdx, true);
			editCurStep();
		}

		private void eStepCalc_Click(object sender, System.EventArgs e)
		{
			curStepDef = new AxCalcTableStep(tabledef);
			curStepPanel = createStep(curStepDef, insertIdx, true);
			editCurStep();
		}

		private void eStepLink_Click(object sender, System.EventArgs e)
		{
			curStepDef = new AxLinkTableStep(tabledef);
			curStepPanel = createStep(curStepDef, insertIdx, true);
			editCurStep();
		}

		private void eStepCombine_Click(object sender, System.EventArgs e)
		{
			curStepDef = new AxCombineTableStep(tabledef);
			curStepPanel = createStep(curStepDef, insertIdx, true);
			editCurStep();
		}

		private void eStepUnion_Click(object sender, System.EventArgs e)
		{
			curStepDef = new AxUnionTableStep(tabledef);
			curStepPanel = createStep(curStepDef, insertIdx, true);
			editCurStep();
		}

		private void eName_TextChanged(object sender, System.EventArgs e)
		{
			tabledef.Name = eName.Text;
			onChanged();
		}

		/// <summary>
		/// Changed is raised before the popup opens, even if the user then makes no edit.
		/// </summary>
		protected void editCurStep()
		{
			onChanged();
			if (curStepDef is AxSortTableStep)
			{
				TableDef_SortPopup f = new TableDef_SortPopup();
				f.BeginSetup(this, getPopupScreenPoint(curStepPanel));
				f.eSortColumns.Properties.Items.AddRange(getCurUsableColumnNames(true));
				f.eSortParam.Properties.Items.AddRange(allParamNames);
				AxSortTableStep td = (AxSortTableStep) curStepDef;
				f.eSortColumns.Text = td.SortBy;
				f.eSortParam.Text = td.SortByParameter == null ? "" : td.SortByParameter;
				f.EndSetup();
			}
			else if (curStepDef is AxNarrowTableStep)
			{
				TableDef_NarrowPopup f = new TableDef_NarrowPopup();
				AxNarrowTableStep td = (AxNarrowTableStep) curStepDef;
				f.BeginSetup(this, getPopupScreenPoint(curStepPanel));
				f.eNames.Setup(getCurUsableColumnNames(true));
				f.eNames.SelectedItems = td.Columns.ToArray();;
				f.EndSetup();
			}
			else if (curStepDef is AxFastFilterTableStep)
			{
				TableDef_FastFilterPopup f = new TableDef_FastFilterPopup();
				AxFastFilterTableStep td = (AxFastFilterTableStep) curStepDef;
				f.BeginSetup(this, getPopupScreenPoint(curStepPanel));
				f.eFrom.InitChoices(allParamNames);
				f.eTo.InitChoices(allParamNames);
				f.eFilterProperty.Properties.Items.AddRange(getCurUsableColumnNames(true));
				f.eFilterProperty.Text = td.FilterColumn;
				f.eLoOperator.SelectedIndex = 0;
				f.eHiOperator.SelectedIndex = 0;
				try
				{
					f.eFrom.ConstantValue = td.Value;
				}
				catch
				{} // dates that make no sense may crash here
				f.eFrom.SelectedParam = td.Parameter;
				try
				{
					f.eTo.ConstantValue = td.Value2;
				}
				catch
				{} // dates that make no sense may crash here
				f.eTo.SelectedParam = td.Parameter2;
				// Equal inclusive bounds on one constant or one parameter show as mode 0. Operator
				// '$' shows as mode 1. Any other case is a range, with each bound's operator
				// character mapped to its own list.
				if (td.Operator == '[' && td.Operator2 == ']' &&
					((td.Parameter == null && 
							td.Parameter2 == null && 
							td.Value != null && 
							td.Value.Equals(td.Value2)) 
							|| 
						(td.Parameter != null &&
							td.Parameter.Equals(td.Parameter2))))
				{
					f.eMainOperator.SelectedIndex = 0;
				}
				else if (td.Operator == '$')
				{
					f.eMainOperator.SelectedIndex = 1;
				}
				else
				{
					f.eMainOperator.SelectedIndex = 2;
					if (td.Operator == '(')
					{
						f.eLoOperator.SelectedIndex = 1;
					}
					else if (td.Operator == '-')
					{
						f.eLoOperator.SelectedIndex = 2;				
					}
					if (td.Operator2 == ')')
					{
						f.eHiOperator.SelectedIndex = 1;
					}
					else if (td.Operator2 == '-')
					{
						f.eHiOperator.SelectedIndex = 2;				
					}
				}
				f.ePrompt.Text = ((AxFilterTableStep) td).Prompt;
				f.SetVisibility();
				f.EndSetup();
			}
			else if (curStepDef is AxComplexFilterTableStep)
			{
				TableDef_ComplexFilterPopup f = new TableDef_ComplexFilterPopup();
				AxComplexFilterTableStep td = (AxComplexFilterTableStep) curStepDef;
				f.BeginSetup(this, getPopupScreenPoint(curStepPanel));
				f.eExpr.Text = td.Expression;
				f.ePrompt.Text = ((AxFilterTableStep) td).Prompt;
				f.EndSetup();
			}
			else if (curStepDef is AxInFilterTableStep)
			{
				TableDef_InFilterPopup f = new TableDef_InFilterPopup();
				AxInFilterTableStep td = (AxInFilterTableStep) curStepDef;
				f.BeginSetup(this, getPopupScreenPoint(curStepPanel));
				f.eFilterProperty.Properties.Items.AddRange(getCurUsableColumnNames(true));
				f.eFilterProperty.Text = td.FilterColumn;
				f.eParam.Properties.Items.AddRange(allParamNames);
				f.eParam.Text = td.Parameter == null ? "" : td.Parameter;
				f.EndSetup();
			}
			else if (curStepDef is AxAggregateTableStep)
			{
				TableDef_AggregatePopup f = new TableDef_AggregatePopup();
				AxAggregateTableStep td = (AxAggregateTableStep) curStepDef;
				f.BeginSetup(this, getPopupScreenPoint(curStepPanel));
				List<AxFieldInfo> infolist = getCurUsableColumnDefs(true);
				f.AllColumnDefs = new List<AxFieldInfo>();
				foreach (AxFieldInfo info in infolist)
				{
					f.AllColumnDefs.Add(info);
				}
				// Text, DateTime and Bool columns are removed from the group-by choices. The loop
				// runs backwards so RemoveAt does not shift entries it has yet to visit.
				for (int i = f.AllColumnDefs.Count - 1; i >= 0; i--)
				{
					AxPrimitive prim = f.AllColumnDefs[i].ExtPrimitive;
					if (prim == AxPrimitive.STRING
							|| prim == AxPrimitive.DATETIME
							|| prim == AxPrimitive.BOOL)
					{
						f.AllColumnDefs.RemoveAt(i);
					}
				}
				foreach (AxFieldInfo info in f.AllColumnDefs)
				{
					f.eGroupBy.Properties.Items.Add(info.Name);
				}
				f.NumericColumnDefs = new List<AxFieldInfo>();
				foreach (AxFieldInfo info in infolist)
				{
					f.NumericColumnDefs.Add(info);
				}
				// Only numeric columns are kept as summary values (there is no TimeSpan or
				// Currency primitive; money is DECIMAL). Names ending in "^ver" are always excluded.
				for (int i = f.NumericColumnDefs.Count - 1; i >= 0; i--)
				{
					AxPrimitive prim = f.NumericColumnDefs[i].ExtPrimitive;
					bool usable = prim == AxPrimitive.INT32 
							|| prim == AxPrimitive.INT64 
							|| prim == AxPrimitive.DOUBLE
							|| prim == AxPrimitive.DECIMAL
							|| prim == AxPrimitive.INT16
							|| prim == AxPrimitive.UINT8;
					if (f.NumericColumnDefs[i].Name.EndsWith("^ver"))
					{
						usable = false;
					}
					if (!usable)
					{
						f.NumericColumnDefs.RemoveAt(i);
					}
				}
				// More than one value selects index 1. The date choices map 7, 30 and 365 to
				// indices 1 to 3, and any other count to 0.
				f.eIsRange.SelectedIndex = td.NValues > 1 ? 1 : 0;
				f.eGroupBy.Text = td.GroupBy;
				f.eNValues_Int.Value = td.NValues;
				if (td.NValues == 7)
				{
					f.eNValues_Date.SelectedIndex = 1;
				}
				else if (td.NValues == 30)
				{
					f.eNValues_Date.SelectedIndex = 2;
				}
				else if (td.NValues == 365)
				{
					f.eNValues_Date.SelectedIndex = 3;
				}
				else
				{
					f.eNValues_Date.SelectedIndex = 0;
				}
				f.BuildOutputList();
				f.eRetain.Checked = td.RetainDetails;
				f.setNValuesVisibility();
				f.EndSetup();
			}
			else if (curStepDef is AxCalcTableStep)
			{
				TableDef_CalcPopup f = new TableDef_CalcPopup();
				AxCalcTableStep td = (AxCalcTableStep) curStepDef;
				f.BeginSetup(this, getPopupScreenPoint(curStepPanel));
				f.eFormula.Text = td.Formula;
				f.SetPrimitive(td.Primitive);
				f.EndSetup();
			}
			else if (curStepDef is AxLinkTableStep)
			{
				TableDef_LinkPopup f = new TableDef_LinkPopup();
				AxLinkTableStep td = (AxLinkTableStep) curStepDef;
				f.BeginSetup(this, getPopupScreenPoint(curStepPanel));
				f.eThisTable.Text = tabledef.Name;
				f.eMyColumns.Text = td.MyColumns;
				f.eMyColumns.Properties.Items.AddRange(getCurUsableColumnNames(true));
				f.eOtherTable.Text = td.OtherTable;
				foreach (string tname in getUsableTableNames())
				{
					f.eOtherTable.Properties.Items.Add(tname);
				}
				// With no stored other table, the first candidate is preselected. Any exception
				// from that, for example with no candidates, is ignored and the box stays empty.
				try 
				{
					if (f.eOtherTable.Text.Length == 0)
					{
						f.eOtherTable.SelectedIndex = 0;
					}
				}
				catch
				{}
				f.eOtherColumns.Text = td.OtherColumns;
				f.EndSetup();
			}
			else if (curStepDef is AxCombineTableStep)
			{
				TableDef_CombinePopup f = new TableDef_CombinePopup();
				AxCombineTableStep td = (AxCombineTableStep) curStepDef;
				f.BeginSetup(this, getPopupScreenPoint(curStepPanel));
				f.eThisTable.Text = tabledef.Name;
				f.eMyColumns.Text = td.MyColumns;
				f.eMyColumns.Properties.Items.AddRange(getCurUsableColumnNames(true));
				f.eOtherTable.Text = td.OtherTable;
				foreach (string tname in getUsableTableNames())
				{
					f.eOtherTable.Properties.Items.Add(tname);
				}
				try 
				{
					if (f.eOtherTable.Text.Length == 0)
					{
						f.eOtherTable.SelectedIndex = 0;
					}
				}
				catch
				{}
				f.eOtherColumns.Text = td.OtherColumns;
				f.eExclude.Checked = td.ExcludeNonMatchingLeft;
				f.EndSetup();
			}
			else if (curStepDef is AxUnionTableStep)
			{
				TableDef_UnionPopup f = new TableDef_UnionPopup();
				AxUnionTableStep td = (AxUnionTableStep) curStepDef;
				f.BeginSetup(this, getPopupScreenPoint(curStepPanel));
				f.eOtherTable.Text = td.OtherTable;
				foreach (string tname in getUsableTableNames())
				{
					f.eOtherTable.Properties.Items.Add(tname);
				}
				try 
				{
					if (f.eOtherTable.Text.Length == 0)
					{
						f.eOtherTable.SelectedIndex = 0;
					}
				}
				catch
				{}
				f.EndSetup();
			}
		}

		/// <summary>
		/// The table's own name is left out, so a step cannot link, join or union the table with
		/// itself.
		/// </summary>
		internal List<string> getUsableTableNames()
		{
			List<string> tablenames = new List<string>();
			foreach (string localname in fishnet.TerminalTableNames())
			{
				if (!localname.Equals(tabledef.Name))
				{
					tablenames.Add(localname);
				}
			}
			return tablenames;
		}

		/// <summary>
		/// Returns an empty array when the named subset is not found or when verifying it throws.
		/// The subset is verified against this panel's pond, group and parameters before its table
		/// names are read.
		/// </summary>
		internal string[] getTableNames(string fishnetName)
		{
			try 
			{
				AxFishnet otherFishnet = nutGroup.LocateFishnet(fishnetName); 
				if (otherFishnet == null)
				{
					return new string[0];
				}
				otherFishnet.Verify(pond, nutGroup, 
						new PreloadedDataLocator(nutGroup), paramShed, 0);
				return otherFishnet.TerminalTableNames();
			}
			catch 
			{
				return new string[0];
			}
		}

		/// <summary>
		/// Columns come from the other table's last step, so they are that table's final output. An
		/// unknown table or a null column list gives an empty array.
		/// </summary>
		internal string[] getUsableColumnNamesOther(string tablename, bool doSweep)
		{
			AxTableDef tableDef = fishnet.TableByName(tablename);
			if (tableDef == null)
			{
				return new string[0];
			}
			List<AxFieldInfo> infos = tableDef.ColumnsAvailableToStep(tableDef.LastStep, doSweep, 
					pond, nutGroup, new PreloadedDataLocator(nutGroup), fishnet.Params);
			if (infos == null)
			{
				return new string[0];
			}
			string[] result = new string[infos.Count];
			int n = 0;
			foreach (AxFieldInfo info in infos)
			{
				result[n++] = info.Name;
			}
			return result;
		}

		/// <summary>
		/// Columns available to the current step. A null result becomes an empty list, so callers
		/// can iterate over it or AddRange it without a check.
		/// </summary>
		internal List<AxFieldInfo> getCurUsableColumnDefs(bool doSweep)
		{
			List<AxFieldInfo> infos = tabledef.ColumnsAvailableToStep(curStepDef, doSweep, 
					pond, nutGroup, new PreloadedDataLocator(nutGroup), fishnet.Params);
			if (infos == null)
			{
				return new List<AxFieldInfo>();
			}
			return infos;
		}

		/// <summary>
		/// The first exact, case-sensitive name match, or null if there is none.
		/// </summary>
		internal AxFieldInfo getCurUsableColumnDef(string name, bool doSweep)
		{
			List<AxFieldInfo> infos = getCurUsableColumnDefs(doSweep);
			foreach(AxFieldInfo info in infos)
			{
				if (info.Name.Equals(name))
				{
					return info;
				}
			}
			return null;
		}

		internal string[] getCurUsableColumnNames(bool doSweep)
		{
			List<AxFieldInfo> infos = getCurUsableColumnDefs(doSweep);
			string[] result = new string[infos.Count];
			int n = 0;
			foreach (AxFieldInfo info in infos)
			{
				result[n++] = info.Name;
			}
			return result;
		}

		internal void onChanged()
		{
			if (Changed != null)
			{
				Changed(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// The popup opens 70 to the right and 20 below the control's top-left in screen
		/// coordinates. A control at (100, 200) gives (170, 220).
		/// </summary>
		protected Point getPopupScreenPoint(Control c)
		{
			Point p = c.PointToScreen(Point.Empty);
			p.Offset(70, 20);
			return p;
		}

		/// <summary>
		/// The old steps move to the new definition in the same order, so the existing panels still
		/// match. The row limit is always reset to 1000000000, and the start step is no longer
		/// undefined.
		/// </summary>
		protected void replaceTableDef(AxTableDef td)
		{
			hidingStartStep = false;
			List<AxTableStep> steps = tabledef.Steps;
			tabledef = td;
			tabledef.MaxBaseRows = 1000000000;
			foreach (AxTableStep step in steps)
			{
				tabledef.Steps.Add(step);
			}
			onChanged();
		}

		/// <summary>
		/// Only for a typed table with an empty box: the type name and a dot are inserted, with the
		/// caret placed at the end.
		/// </summary>
		internal void presetColumnTextBox(TextEdit ctrl, AxTableDef tdef)
		{
			if (tdef is AxTypedTableDef && ctrl.Text.Length == 0)
			{
				ctrl.Text = ((AxTypedTableDef) tdef).AxisType + ".";
				ctrl.Select(ctrl.Text.Length, 0);
			}
		}
	}
}
