/*
 * Declares three serializable cell link modes, numbered zero to two.
 */
using System;

namespace Alrivio.Forms
{
	[Serializable]
	public enum CellLinkMode
	{
		Embed	= 0,
		Crowd = 1,
		Link = 2
	}
}
