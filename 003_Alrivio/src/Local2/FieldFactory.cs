using System;
using System.Collections.Generic;

using Alrivio.Util;

namespace Alrivio.Local2
	{
	/// <summary>
	/// Builds a record's fields in order, giving each the next free byte offset. Size is therefore
	/// the running total of the field sizes.
	/// </summary>
	internal class FieldFactory
		{
		/// <summary>
		/// Returns the number of fields currently defined in this object.
		/// </summary>
		public short Count
			{
			get
				{
				return ( short ) fields.Count;
				}
			}

		/// <summary>
		/// Adds an AxField to the end of this record.
		/// </summary>
		/// <param name="ftype">AxPrimitive value indicating the type of the field.</param> 
		public AxField Add( AxPrimitive ftype )
			{
			// A size of 0 is only correct for types that have a fixed size set by the switch
			// below.
			return Add( ftype, 0, false );
			}
		/// <summary>
		/// Adds an AxField to the end of this record.
		/// </summary>
		/// <param name="ftype">AxPrimitive value indicating the type of the field.</param>
		/// <param name="size">Size in bytes; only used for types that have no fixed size.</param>
		/// <param name="usingLengthByte">Indicates that a length byte is used with the data.</param>
		public AxField Add( AxPrimitive ftype, byte size, bool usingLengthByte )
			{
			AxField field = new AxField();
			field.FixedPrimitive = ftype;
			field.Size = size;
			field.UsingLengthByte = usingLengthByte;
			// Types not listed keep the caller's size. DATETIME takes 7 bytes.
			switch ( ftype )
				{
				case AxPrimitive.KEY:
				case AxPrimitive.INT32:
				case AxPrimitive.HANDLE:
					field.Size = 4;
					break;
				case AxPrimitive.INT64:
				case AxPrimitive.DOUBLE:
					field.Size = 8;
					break;
				case AxPrimitive.INT16:
					field.Size = 2;
					break;
				case AxPrimitive.UINT8:
				case AxPrimitive.BOOL:
					field.Size = 1;
					break;
				case AxPrimitive.DECIMAL:
					field.Size = 16;
					break;
				case AxPrimitive.DATE:
					field.Size = 4;
					break;
				case AxPrimitive.DATETIME:
					field.Size = 7;
					break;
				}

			field.Offs = nextOffs;
			// nextOffs is a short, so records totalling more than 32767 bytes overflow.
			nextOffs += field.Size;
			fields.Add( field );
			return field;
			}

		public AxField[] GetList()
			{
			if ( fields.Count < 1 )
				throw new Exception( "FieldFactory encountered zero-size record" );
			// The first field acts as the record key and must be KEY.
			if ( fields[0].FixedPrimitive != AxPrimitive.KEY )
				throw new Exception( "FieldFactory: first field must be typed as KEY" );
			return fields.ToArray();
			}

		/// <summary>
		/// Total number of bytes in the record.
		/// </summary>
		public short Size
			{
			get
				{
				return nextOffs;
				}
			}


		short nextOffs;
		List<AxField> fields = new List<AxField>();
		}
	}
