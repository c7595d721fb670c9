using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Alrivio.Forms
{
	/// <summary>
	/// The scrolling surface a ListController paints on. It keeps the scroll position of the whole
	/// list, with its own scroll bars, and one small scroll bar for every cell (in every row) whose
	/// nested content is taller than the cell. Mouse and key input is passed on as events, with the
	/// cells under the mouse in HoverCells; editor controls are placed on it by the owner. It is a
	/// plain control, not a container: focusing it after an edit must not hand the focus on to the
	/// editor it last held.
	/// </summary>
	public class ListViewPanel : System.Windows.Forms.Control, INestedScrollBarProvider
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.VScrollBar vBar;
		private System.Windows.Forms.HScrollBar hBar;

		private ListController controller;
		private int scrollX, scrollY;
		private bool showSelection, showMenuDot;
		private bool mouseCaptured;
		private bool updatingBars;
		private List<PaintedCellInfo> hoverCells;

		/// <summary>
		/// The nested scroll bars by cell and row. While painting, the bars painted are gathered in
		/// paintedBars, and the others are hidden afterwards because their cells are out of view.
		/// </summary>
		private Dictionary<Tuple<CellController, DataRow>, VScrollBar> nestedBars = new Dictionary<Tuple<CellController, DataRow>, VScrollBar>();
		private List<VScrollBar> paintedBars;

		public event EventHandler ControllerChanged;
		public event EventHandler Scroll2;
		public event MouseEventHandler CellMouseDown;
		public event MouseEventHandler CellMouseDrag;
		public event MouseEventHandler CellDoubleClick;

		public ListViewPanel()
		{
			InitializeComponent();
			SetStyle(ControlStyles.Selectable | ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer
				| ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
		}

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
		private void InitializeComponent()
		{
			this.vBar = new System.Windows.Forms.VScrollBar();
			this.hBar = new System.Windows.Forms.HScrollBar();
			this.SuspendLayout();
			// 
			// vBar
			// 
			this.vBar.Dock = System.Windows.Forms.DockStyle.Right;
			this.vBar.Name = "vBar";
			this.vBar.TabStop = false;
			this.vBar.Visible = false;
			this.vBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.bar_Scroll);
			// 
			// hBar
			// 
			this.hBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.hBar.Name = "hBar";
			this.hBar.TabStop = false;
			this.hBar.Visible = false;
			this.hBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.bar_Scroll);
			// 
			// ListViewPanel
			// 
			this.Controls.Add(this.hBar);
			this.Controls.Add(this.vBar);
			this.Name = "ListViewPanel";
			this.Size = new System.Drawing.Size(360, 290);
			this.ResumeLayout(false);
		}
		#endregion

		#region Properties
		/// <summary>
		/// Setting a controller starts at the top left again.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ListController Controller
		{
			get { return controller; }
			set
			{
				controller = value;
				scrollX = scrollY = 0;
				Reset();
				if (ControllerChanged != null)
					ControllerChanged(this, EventArgs.Empty);
			}
		}

		public bool ShowSelection
		{
			get { return showSelection; }
			set
			{
				if (showSelection == value) return;
				showSelection = value;
				Invalidate();
			}
		}

		public bool ShowMenuDot
		{
			get { return showMenuDot; }
			set
			{
				if (showMenuDot == value) return;
				showMenuDot = value;
				Invalidate();
			}
		}

		/// <summary>
		/// The whole list in client coordinates, moved by the scroll position. Until the list is
		/// first laid out (at its first paint) its height is the visible height.
		/// </summary>
		public Rectangle ListRect
		{
			get
			{
				if (controller == null) return Rectangle.Empty;
				int height = controller.IsHeightReadable ? controller.Height : GetVisibleRect(true).Height;
				return new Rectangle(-scrollX, -scrollY, controller.Width, height);
			}
		}

		/// <summary>
		/// The cells under the mouse at the last press or drag, outer list first, or null.
		/// </summary>
		public List<PaintedCellInfo> HoverCells
		{
			get { return hoverCells; }
		}
		#endregion

		#region Scrolling
		/// <summary>
		/// The client area not covered by the list's own scroll bars. Without includeHeader, the
		/// part below the list header, which stays at the top while the rows scroll under it:
		/// the rows (and the selection) are visible only there.
		/// </summary>
		public Rectangle GetVisibleRect(bool includeHeader)
		{
			Rectangle r = ClientRectangle;
			if (vBar.Visible) r.Width -= vBar.Width;
			if (hBar.Visible) r.Height -= hBar.Height;
			if (!includeHeader && controller != null)
			{
				int header = Math.Min(controller.HeaderHeight, r.Height);
				r.Y += header;
				r.Height -= header;
			}
			return r;
		}

		/// <summary>
		/// Scrolls the list by dx and dy pixels (positive moves the view right and down), within
		/// the list's extent.
		/// </summary>
		public void Slide(int dx, int dy)
		{
			scrollX += dx;
			scrollY += dy;
			updateScrollBars();
			Invalidate();
		}

		/// <summary>
		/// After the list was rebuilt or grew: the nested scroll bars are dropped (they are made
		/// again as their cells are painted) and the scroll extent follows the list's size.
		/// </summary>
		public void Reset()
		{
			foreach (VScrollBar bar in nestedBars.Values)
			{
				Controls.Remove(bar);
				bar.Dispose();
			}
			nestedBars.Clear();
			updateScrollBars();
			Invalidate();
		}

		/// <summary>
		/// Shows each bar only when the list is larger than the view that way, and keeps the scroll
		/// position within the list.
		/// </summary>
		private void updateScrollBars()
		{
			updatingBars = true;
			try
			{
				if (controller == null || !controller.IsHeightReadable)
				{
					vBar.Visible = hBar.Visible = false;
					scrollX = scrollY = 0;
					return;
				}
				int width = controller.Width, height = controller.Height;
				Size client = ClientSize;
				bool needV = height > client.Height;
				bool needH = width > client.Width - (needV ? vBar.Width : 0);
				if (needH && !needV)
					needV = height > client.Height - hBar.Height;
				vBar.Visible = needV;
				hBar.Visible = needH;
				Rectangle visible = GetVisibleRect(true);
				scrollX = Math.Max(0, Math.Min(scrollX, width - visible.Width));
				scrollY = Math.Max(0, Math.Min(scrollY, height - visible.Height));
				setBar(vBar, height, visible.Height, scrollY);
				setBar(hBar, width, visible.Width, scrollX);
			}
			finally
			{
				updatingBars = false;
			}
		}

		private static void setBar(ScrollBar bar, int extent, int view, int value)
		{
			bar.Minimum = 0;
			bar.Maximum = Math.Max(0, extent - 1);
			bar.LargeChange = Math.Max(1, view);
			bar.SmallChange = 16;
			bar.Value = Math.Min(value, bar.Maximum);
		}

		private void bar_Scroll(object sender, ScrollEventArgs e)
		{
			if (updatingBars) return;
			if (sender == vBar) scrollY = e.NewValue; else scrollX = e.NewValue;
			Invalidate();
			onScroll2();
		}

		private void onScroll2()
		{
			if (Scroll2 != null)
				Scroll2(this, EventArgs.Empty);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			if (!vBar.Visible) return;
			// Three lines of 16 pixels for each notch.
			Slide(0, -e.Delta / 120 * 48);
			onScroll2();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			updateScrollBars();
		}
		#endregion

		#region Painting
		public void InvalidateList()
		{
			Invalidate();
		}

		/// <summary>
		/// With relayout, the scroll extent is first brought up to date with the list's height.
		/// </summary>
		public void InvalidateList(bool relayout)
		{
			if (relayout) updateScrollBars();
			Invalidate();
		}

		public void PaintRect(Rectangle rect)
		{
			Invalidate(rect);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (controller == null) return;
			// The first paint lays the list out, so only then is its height known.
			bool wasLaidOut = controller.IsHeightReadable;
			// A nested bar first shown while painting can make Mono paint the list again inside
			// this paint; that inner paint gathers its own bars and leaves these for this one.
			List<VScrollBar> outerBars = paintedBars;
			List<VScrollBar> painted = new List<VScrollBar>();
			paintedBars = painted;
			try
			{
				using (SolidBrush background = new SolidBrush(BackColor))
				{
					controller.Paint(e.Graphics, ListRect, GetVisibleRect(true), null, background,
						showSelection, showMenuDot, 0, 0, 0, 0);
				}
				foreach (VScrollBar bar in new List<VScrollBar>(nestedBars.Values))
				{
					if (!painted.Contains(bar)) bar.Visible = false;
				}
			}
			finally
			{
				paintedBars = outerBars;
			}
			if (!wasLaidOut && controller.IsHeightReadable)
			{
				updateScrollBars();
				Invalidate();
			}
		}
		#endregion

		#region Nested scroll bars
		/// <summary>
		/// The scroll position of the cell's content in that row. With allowChange, the cell's bar
		/// is made if there is none yet and placed at the right of dataRect, scrolling over
		/// maxValue pixels of content.
		/// </summary>
		public int GetScrollPos(CellController cc, DataRow row, bool allowChange, Rectangle dataRect, Rectangle visibleRect, int maxValue)
		{
			Tuple<CellController, DataRow> key = Tuple.Create(cc, row);
			VScrollBar bar;
			nestedBars.TryGetValue(key, out bar);
			if (!allowChange)
				return bar == null ? 0 : bar.Value;
			if (bar == null)
			{
				bar = new VScrollBar();
				bar.TabStop = false;
				bar.Scroll += new ScrollEventHandler(this.nestedBar_Scroll);
				nestedBars[key] = bar;
				Controls.Add(bar);
			}
			Rectangle bounds = new Rectangle(dataRect.Right - CellController.DYNAMICSCROLLBARWIDTH, dataRect.Top,
				CellController.DYNAMICSCROLLBARWIDTH, dataRect.Height);
			if (bar.Bounds != bounds) bar.Bounds = bounds;
			bar.Minimum = 0;
			if (bar.Maximum != maxValue) bar.Maximum = Math.Max(0, maxValue);
			bar.LargeChange = Math.Max(1, dataRect.Height);
			bar.SmallChange = 16;
			if (!bar.Visible) bar.Visible = true;
			if (paintedBars != null) paintedBars.Add(bar);
			return bar.Value;
		}

		public VScrollBar GetScrollBar(CellController cc, DataRow row)
		{
			VScrollBar bar;
			nestedBars.TryGetValue(Tuple.Create(cc, row), out bar);
			return bar;
		}

		private void nestedBar_Scroll(object sender, ScrollEventArgs e)
		{
			Invalidate();
			onScroll2();
		}
		#endregion

		#region Mouse and keys
		/// <summary>
		/// The list takes the keys again and shows its selection (hidden while a cell editor was
		/// open).
		/// </summary>
		public void FocusList()
		{
			Focus();
			ShowSelection = true;
		}

		/// <summary>
		/// Ends the drag that a mouse press started, so no more CellMouseDrag is raised until the
		/// next press.
		/// </summary>
		public void CancelCapture()
		{
			mouseCaptured = false;
			Capture = false;
		}

		private void findHoverCells(Point p)
		{
			hoverCells = null;
			if (controller == null || !controller.IsHeightReadable) return;
			hoverCells = controller.PointToCellInfo(p, ListRect, null);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			Focus();
			base.OnMouseDown(e);
			findHoverCells(e.Location);
			mouseCaptured = true;
			if (CellMouseDown != null)
				CellMouseDown(this, e);
		}

		/// <summary>
		/// While a button is held after a press, moves are passed on also outside the client area,
		/// so the owner can scroll the list as the mouse leaves it.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (!mouseCaptured || e.Button == MouseButtons.None) return;
			findHoverCells(e.Location);
			if (CellMouseDrag != null)
				CellMouseDrag(this, e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			mouseCaptured = false;
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			findHoverCells(e.Location);
			if (CellDoubleClick != null)
				CellDoubleClick(this, e);
		}

		/// <summary>
		/// Arrows, Return and Escape come to KeyDown instead of moving the focus or pressing the
		/// form's buttons. Keys typed in an editor on the panel stay with the editor.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
				case Keys.Return:
				case Keys.Escape:
					return true;
			}
			return base.IsInputKey(keyData);
		}
		#endregion
	}
}
