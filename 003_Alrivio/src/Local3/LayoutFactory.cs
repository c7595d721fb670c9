using System.Collections.Generic;
using Alrivio.Local1;
using Alrivio.Local2;
using Alrivio.Util;
using Alrivio.Win32;

namespace Alrivio.Local3 {
	/// <summary>
	/// Takes a schema and determines the field layout.  Contains the logic for converting
	/// logical schema types into page layouts.
	/// </summary>
	internal class LayoutFactory {
		FieldFactory ff = new FieldFactory();
		AxTypeLayout layout = new AxTypeLayout();
		public LayoutFactory(AxCompoundType userType) {
			layout.FieldLayouts = new List<AxFieldLayout>();
			layout.UserType = userType;			
		}

		/// <summary>
		/// Add a user field, passing up the entire existing property object.
		/// Seed the layout with the extended properties (which can be different)
		/// </summary>
		public void Add(string name, AxPrimitive extPrim, AxProperty prop) {
			AxPrimitive prim = extPrim;
			bool usingLengthByte = false;
			byte size=0;
			if (extPrim==AxPrimitive.STRING) {
				// Strings of fixed length up to 100 chars take 200 bytes, and those up to 20 chars
				// take 41 bytes with the length byte; anything else is stored as a HANDLE field.
				if (prop.MinLength==prop.MaxLength && prop.MaxLength <= 100) {
					//store at twice the length to allow for UNICODE.
					size = (byte)(prop.MaxLength * 2);
				} else if (prop.MaxLength <= 20) { // max 40 bytes, *plus* length byte
					usingLengthByte = true;
					size = (byte)(prop.MaxLength * 2 + 1);
				} else {
					prim = AxPrimitive.HANDLE;
				}
			} else if (extPrim==AxPrimitive.BLOB) {
				// Fixed blobs go up to 240 bytes and variable blobs up to 40 bytes plus the length
				// byte; anything larger is stored as a HANDLE field.
				if (prop.MinLength==prop.MaxLength && prop.MaxLength <= 240) {
					size = (byte)prop.MaxLength;
				} else if (prop.MaxLength <= 40) { // max 40 bytes, *plus* length byte
					usingLengthByte = true;
					size = (byte)(prop.MaxLength + 1);
				} else {
					prim = AxPrimitive.HANDLE;
				}
			}			
			// The FieldFactory gives each field its offset in the order that Add is called, so the
			// order of calls fixes the record layout.
			AxField f = ff.Add(prim, size, usingLengthByte);

			AxFieldLayout layout = new AxFieldLayout();
			layout.ExtPrimitive = extPrim;
			layout.Field = f;
			layout.Name = name;
			layout.Property = prop;

			this.layout.FieldLayouts.Add(layout);
		}
		//spawn off a slave for every field in the flay
		internal void Add(string name, AxFieldLayout flaySource) {
			// The copy keeps the source field's primitive, size and length-byte setting, but it
			// gets a new offset in this layout.
			AxField f = ff.Add(flaySource.Field.FixedPrimitive, flaySource.Field.Size, flaySource.Field.UsingLengthByte);
			
			AxFieldLayout layout = new AxFieldLayout();
			layout.ExtPrimitive = flaySource.ExtPrimitive;
			layout.Field = f;
			layout.Name = name;
			layout.Property = flaySource.Property;
			this.layout.FieldLayouts.Add(layout);
		}

		internal AxTypeLayout Results {
			get {
				return layout;
			}
		}
	}
}
