using System;

using Alrivio.Util;

namespace Alrivio.Local2
{
	[Serializable]
	internal struct AxField
	{
		/// <summary>
		/// Primitive kept in the fixed part of a row.
		/// </summary>
		public AxPrimitive FixedPrimitive;	// store in fixed part of row
		public byte Size;
		public short Offs;
		public bool UsingLengthByte;

	}
}
