/*
 * A Windows Forms panel that lets the user enter values for parameters from a parameter shed. Init
 * stores its inputs, then stacks one checkbox per optional filter at the top, builds a label and
 * value painter for each parameter (all of them, or only unset ones), and lays out only the
 * parameters the reference finder reports as referenced. Toggling a filter checkbox updates the
 * shed and redoes the layout. SaveEntries writes back each visible painter's value and stops at
 * the first failure.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Alrivio.Util;
using Alrivio.Data;

namespace Alrivio.Forms
{
	public class ResolverPanel : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Per-parameter row; Painter may be null, so every use checks it first.
		/// </summary>
		protected class PCItem
		{
			public string Name;
			public ParamCellPainter Painter;
			public Label Label;
			public bool Visible;
		}

		protected AxPond mainPond;
		protected List<PCItem> paramControls = new List<PCItem>();
		protected int paramVisibleCount;
		protected AxParameterShed pshed;
		protected IParamReferenceFinder referenceFinder;
		protected bool showResolved;
		/// <summary>
		/// Y where parameter rows begin, just below the filter checkboxes; createFilterChecks sets
		/// it.
		/// </summary>
		protected int firstParamY;

		/// <summary>
		/// Reset by Init, set after any successful save.
		/// </summary>
		protected bool anyChanges;

		public ResolverPanel()
		{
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

		#region Component Designer generated code
		private void InitializeComponent()
		{
			// 
			// ResolverPanel
			// 
			this.Name = "ResolverPanel";
			this.Size = new Size(240, 184);
		}
		#endregion

		/// <summary>
		/// Order matters: createFilterChecks sets firstParamY and createParams fills paramControls,
		/// both before placeParams reads them.
		/// </summary>
		public void Init(AxPond mainPond, AxParameterShed plist,
			IParamReferenceFinder referenceFinder, bool showResolved)
		{
			this.mainPond = mainPond;
			pshed = plist;
			this.referenceFinder = referenceFinder;
			this.showResolved = showResolved;
			anyChanges = false;

			createFilterChecks();
			createParams();
			placeParams();
		}

		public int VisibleParamCount
		{
			get
			{
				int filterCount = pshed.OptionalFilters.Count;
				return paramVisibleCount;
			}
		}

		public bool IsResolved
		{
			get
			{
				// Only visible rows count; hidden parameters never block resolution.
				foreach(PCItem pci in paramControls)
					if(pci.Visible)
						if(! pshed.Get(pci.Name, true).IsSet) return false;
				return true;
			}
		}

		public bool SaveEntries()
		{
			foreach(PCItem pci in paramControls)
			{
				if(pci.Visible && pci.Painter != null)
				{
					try
					{
						// On an exception the message is shown, focus moves to the failing control
						// and false is returned; rows saved before it stay saved.
						pci.Painter.SaveValue();
						anyChanges = true;
					}
					catch(Exception exc)
					{
						MessageForm.ShowOK(FindForm(), exc.Message, null, exc);
						pci.Painter.Control.Focus();
						return false;
					}
				}
			}
			return true;
		}

		protected void createFilterChecks()
		{
			firstParamY = 4;

			foreach(string prompt in pshed.OptionalFilters.GetPrompts())
			{
				CheckBox c = new CheckBox();
				c.Text = prompt;
				c.CheckedChanged += new EventHandler(optionalFilter_CheckedChanged);

				c.Width = Width - 4;
				c.Top = firstParamY;
				// Rows are 24 px apart, so two prompts sit at 4 and 28 and firstParamY ends at 52.
				firstParamY += 24;
				c.Left = 4;
				c.Parent = this;
				c.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
				// Setting Checked after attaching the handler fires it when the value changes,
				// calling SetActive and placeParams; on Init paramControls is still empty here.
				c.Checked = pshed.OptionalFilters.IsActive(prompt);
			}
		}

		protected void createParams()
		{
			string[] parameterNames = pshed.GetNames();

			SuspendLayout();
			foreach(string pname in parameterNames)
			{
				AxParameter p = pshed.Get(pname, true);
				// With showResolved false, parameters that are already set get no row.
				if(showResolved || !p.IsSet)
				{
					PCItem pc = new PCItem();
					pc.Name = pname;
					pc.Painter = ParamCellPainter.CreateFromParameter(p, null, Font, mainPond);
					if(pc.Painter != null)
					{
						// Tag lets the control find its row.
						pc.Painter.Control.Tag = pc;
						pc.Painter.PopulateControl();
					}
					// Stays hidden until placeParams decides.
					pc.Visible = false;
					pc.Label = new Label();
					pc.Label.Text = p.Prompt;
					pc.Label.Parent = this;
					pc.Label.AutoSize = true;
					pc.Label.Visible = false;
					paramControls.Add(pc);
				}
			}

			ResumeLayout();
		}

		protected void placeParams()
		{
			SuspendLayout();
			int top = firstParamY;
			paramVisibleCount = 0;

			foreach(PCItem pci in paramControls)
			{
				bool referenced = referenceFinder.ParamReference_IsReferenced(pci.Name);
				if(referenced) ++paramVisibleCount;
				pci.Visible = referenced;
				pci.Label.Visible = pci.Visible;
				if(referenced && pci.Painter != null)
				{
					pci.Painter.ShowControl(this, new Rectangle(200, top, 400, 18));
					pci.Label.Top = top;
					pci.Label.Left = 4;
					top += 24;
				}
				else
				{
					if(pci.Painter != null) pci.Painter.Control.Hide();
				}
			}

			ResumeLayout();
		}

		/// <summary>
		/// Counts every parameter in the shed, not just visible ones: firstParamY 52 with 3
		/// parameters gives 52 + 72 + 18 = 142.
		/// </summary>
		public int BestHeight {get {return firstParamY + 24*pshed.Count + 18;}}

		void optionalFilter_CheckedChanged(object sender, EventArgs e)
		{
			CheckBox c = (CheckBox) sender;
			// The checkbox text is the prompt used as the filter key.
			pshed.OptionalFilters.SetActive(c.Text, c.Checked);
			placeParams();
		}
	}

}
