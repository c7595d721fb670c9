/*
 * Opens a window for a nut with an editing context, seed arguments and hyperlink.
 */
using Alrivio.Util;

namespace Alrivio.Forms
{
	public interface INutWindowManager
	{
		void OpenNutWindow(NutBase nut, System.Windows.Forms.Form dependentMaster, NutEditingContext editingContext, AxArgumentSet seedParams, Hyperlink hy);
	}
}
