/*
 * Lets a control show a hint or request help by search terms.
 */
using System;

namespace Alrivio.Forms
{
	public interface IHelpProvider
	{
		void HelpProvider_ShowHint(string hint, string searchTerms);

		void HelpProvider_GetHelp(string searchTerms, Exception ex);
	}
}
