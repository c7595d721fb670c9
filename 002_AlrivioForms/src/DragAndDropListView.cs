using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Alrivio.Forms
{
	/// <summary>
	/// A list view whose items the user can drag up and down. The selected items move together to
	/// where they are dropped, and only then is DragDrop raised, so its handlers see the new order.
	/// While dragging, a line in LineColor marks the place they will go.
	/// </summary>
	public class DragAndDropListView : System.Windows.Forms.ListView
	{
		private bool allowReorder = false;
		private Color lineColor = Color.Red;

		public DragAndDropListView()
		{
		}

		public bool AllowReorder
		{
			get { return allowReorder; }
			set { allowReorder = value; }
		}

		public Color LineColor
		{
			get { return lineColor; }
			set { lineColor = value; }
		}

		protected override void OnItemDrag(ItemDragEventArgs e)
		{
			base.OnItemDrag(e);
			if (!allowReorder)
				return;
			DoDragDrop(this, DragDropEffects.Move);
		}

		protected override void OnDragEnter(DragEventArgs e)
		{
			base.OnDragEnter(e);
			if (allowReorder && e.Data.GetDataPresent(typeof(DragAndDropListView)))
				e.Effect = DragDropEffects.Move;
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			base.OnDragOver(e);
			if (!allowReorder || e.Data.GetData(typeof(DragAndDropListView)) != this)
			{
				e.Effect = DragDropEffects.None;
				return;
			}
			e.Effect = DragDropEffects.Move;
			int index = dropIndex(PointToClient(new Point(e.X, e.Y)));
			InsertionMark.Color = lineColor;
			InsertionMark.AppearsAfterItem = index >= Items.Count;
			InsertionMark.Index = index >= Items.Count ? Items.Count - 1 : index;
		}

		protected override void OnDragLeave(EventArgs e)
		{
			InsertionMark.Index = -1;
			base.OnDragLeave(e);
		}

		/// <summary>
		/// The selected items are taken out in their present order and put back in front of the
		/// item the drop falls on (or at the end), then DragDrop is raised.
		/// </summary>
		protected override void OnDragDrop(DragEventArgs e)
		{
			InsertionMark.Index = -1;
			if (allowReorder && e.Data.GetData(typeof(DragAndDropListView)) == this && SelectedItems.Count > 0)
			{
				int index = dropIndex(PointToClient(new Point(e.X, e.Y)));
				List<ListViewItem> moving = new List<ListViewItem>();
				foreach (ListViewItem item in SelectedItems)
					moving.Add(item);
				// Items above the drop place that are moved shift the place up by one each.
				foreach (ListViewItem item in moving)
					if (item.Index < index)
						index--;
				BeginUpdate();
				foreach (ListViewItem item in moving)
					Items.Remove(item);
				foreach (ListViewItem item in moving)
					Items.Insert(index++, item);
				EndUpdate();
			}
			base.OnDragDrop(e);
		}

		/// <summary>
		/// The index an item dropped at clientPoint goes to: in front of the first item whose
		/// middle is below the point, or Items.Count when the point is below every middle.
		/// </summary>
		private int dropIndex(Point clientPoint)
		{
			foreach (ListViewItem item in Items)
			{
				Rectangle bounds = item.Bounds;
				if (clientPoint.Y < bounds.Top + bounds.Height / 2)
					return item.Index;
			}
			return Items.Count;
		}
	}
}
