using System;
using System.Data;
using System.Windows.Forms;

namespace Alrivio.Forms
{
	/// <summary>
	/// Implemented by the owner of list edit panels. Hyperlink and reload clicks pass the list,
	/// cell and row the click came from.
	/// </summary>
	public interface IListEditPanelOwner
	{
		void anyEditPanel_CloseClicked(object sender, EventArgs e);
		void anyEditPanel_CommitClicked(object sender, EventArgs e);

        void anyEditPanel_HyperlinkClicked(ListEditPanel sender, ListController listC, CellController cc, DataRow row);

        void anyEditPanel_ReloadClicked(ListEditPanel sender, ListController listC, CellController cc, DataRow row);
	}

	/// <summary>
	/// Tells caller to use edit panel with their own buttons, etc
	/// </summary>
	public delegate void ListCommandEventHandler(ListEditPanel sender, ListController listC, CellController cc, DataRow row);
}
