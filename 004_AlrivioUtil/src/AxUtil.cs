using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;

namespace Alrivio.Util {

/// <summary> Abstract utility class of static Axis utility methods </summary>
public abstract class AxUtil {
	public const string KEY    = "key";			// FISHBOWL for the key property
	public const string VER    = "^ver";		// FISHBOWL for the version number
	public const string SUPER  = "super";		// FISHBOWL for the superclass name

	public static readonly char[] SPLITBY_COMMASEMICOLON = new char[] { ',', ';' };
	public static readonly char[] SPLITBY_COMMA =          new char[] { ',' };
	public static readonly char[] SPLITBY_TAB =            new char[] { '\t' };
	public static readonly char[] SPLITBY_EQUALS =         new char[] { '=' };
	public static readonly char[] SPLITBY_DOT =            new char[] { '.' };

	public static readonly string[] PRIMITIVE_DESCRIPTION =
	{
		"string (text)",
		"uint8 (integer 0-255)",
		"int16 (integer +/-32767)",
		"int32 (integer +/-2 billion)",
		"int64 (integer +/-10^19)",
		"double (number 15-digit precision)",
		"decimal (currency 28-digit precision)",
		"blob (binary object)",
		"date",
		"datetime (timezone adjusted)",
		"bool (yes/no)"
	};

	public static int NUTNAME_MAXLEN =     32;
	public static int DISPLAYTYPENAME_MAXLEN = 32;
	public static int AXISID_MAXLEN =      32;
	public static int USERNAME_MAXLEN =    32;

	public static void CheckType(System.Type expectedType, object actualValue) {
		if (expectedType == actualValue.GetType()) { return; }
		throw new Exception("Bad type: expected "+expectedType.Name+" but got "+actualValue.GetType().Name);
	}

	public static string FixName(string s, bool upper, bool lower, int maxlength) {
		if (s == null) { s = ""; }
		if (upper) { s = s.ToUpper(); }
		if (lower) { s = s.ToLower(); }
		StringBuilder sb = new StringBuilder();
		int len = s.Length;
		for (int i=0; i<len; i++) {
			// Digits are kept except in the first position. Other symbols are dropped before
			// truncating, so "9ab-c1" becomes "abc1". With both upper and lower set, the result is
			// lowercase.
			if (char.IsDigit(s,i) && i > 0) { sb.Append(s[i]);
			} else if (char.IsLetter(s,i)) { sb.Append(s[i]);
			} else if (s[i] == '_')        { sb.Append('_');
			}
		}
		if (sb.Length > maxlength) { sb.Remove(maxlength, sb.Length-maxlength); }
		return sb.ToString();
	}

	public static bool ContainsLowerCase(string s) {
		if (s == null) { return false; }
		for (int i=s.Length-1; i>=0; i--) {
			if (char.IsLower(s,i)) { return true; }
		}
		return false;
	}

	public static bool ContainsUpperCase(string s) {
		if (s == null) { return false; }
		for (int i=s.Length-1; i>=0; i--) {
			if (char.IsUpper(s,i)) { return true; }
		}
		return false;
	}

	/// <summary> Tests if a string is a valid Axis name given some allowances </summary>
	public static bool IsValidIdentifier(string s, bool allowDots, bool allowUpper, bool allowLower) {
		if (! Expr.IsValidIdentifier(s)) { return false; }
		// A leading digit is rejected here, whatever Expr.IsValidIdentifier allows.
		if (Char.IsDigit(s[0])) { return false; }
		if (! allowDots && s.IndexOf('.') >= 0) { return false; }
		if (! allowUpper && ContainsUpperCase(s)) { return false; }
		if (! allowLower && ContainsLowerCase(s)) { return false; }
		return true;
	}

	/// <summary> Tests if a string is valid as a password </summary>
	/// <remarks> Valid password requires 5+ chars and at least 1 uppercase, 1 lowercase, 1 nonletter </remarks>
	public static bool IsValidPassword(string s) {
		if (s == null || s.Length < 5) { return false; }
		if (! ContainsUpperCase(s)) { return false; }
		if (! ContainsLowerCase(s)) { return false; }
		bool containsNonLetter = false;
		// Digits, punctuation and spaces all count as non-letters; "Abcd1" passes.
		foreach (char c in s) { if (! Char.IsLetter(c)) { containsNonLetter = true; break; } }
		if (! containsNonLetter) { return false; }
		return true;
	}

	/// <summary> Tests if a string is a valid AxisID </summary>
	/// <remarks> Valid AxisID is 32 or fewer uppercase alphanumeric or underscore chars </remarks>
	public static bool IsValidAxisID(string s) {
		if (s == null) { return false; }
		if (s.Length > AXISID_MAXLEN || s.Length == 0) { return false; }
		for (int i=s.Length-1; i>=0; i--) {
			// Char.IsUpper and Char.IsDigit also accept non-ASCII uppercase letters and Unicode
			// digits.
			if (! Char.IsUpper(s,i) && ! Char.IsDigit(s,i) && s[i] != '_') { return false; }
		}
		return true;
	}

	//
	// Conversion routines between Axis primitives and C# primitives
	// Useful for stream and database I/O routines
	//

	public static long ReadInt64(byte[] array, int offs) {
		// The 64-bit routines use BitConverter, whose byte order follows the machine. The 32- and
		// 16-bit routines always use big-endian order. Doubles go through the 64-bit pair.
		return BitConverter.ToInt64(array, offs);
	}

	public static void WriteInt64(byte[] array, int offs, long i) {
		byte[] bytes = BitConverter.GetBytes(i);
		Array.Copy(bytes, 0, array, offs, 8);
	}

	public static int ReadInt32(byte[] array, int offs) {
		// Big-endian: bytes 01 02 03 04 read as 0x01020304. WriteInt32 produces the same layout.
		uint i = (uint)array[offs    ]; i <<= 8;
		     i |= (uint)array[offs + 1]; i <<= 8;
		     i |= (uint)array[offs + 2]; i <<= 8;
		     i |= (uint)array[offs + 3];
		return (int)i;
	}

	public static void WriteInt32(byte[] array, int offs, int i) {
		array[offs + 3] = (byte)(i & 0xFF); i >>= 8;
		array[offs + 2] = (byte)(i & 0xFF); i >>= 8;
		array[offs + 1] = (byte)(i & 0xFF); i >>= 8;
		array[offs    ] = (byte)(i & 0xFF);
	}

	public static short ReadInt16(byte[] array, int offs) {
		ushort i = (ushort)(array[offs]     << 8);
		       i |= (ushort) array[offs + 1];
		return (short)i;
	}

	public static void WriteInt16(byte[] array, int offs, short i) {
		array[offs + 1] = (byte)(i & 0xFF); i >>= 8;
		array[offs    ] = (byte)(i & 0xFF);
	}

	public static double ReadDouble(byte[] array, int offs) {
		return BitConverter.Int64BitsToDouble(AxUtil.ReadInt64(array, offs));
	}

	public static void WriteDouble(byte[] array, int offs, double x) {
		AxUtil.WriteInt64(array, offs, BitConverter.DoubleToInt64Bits(x));
	}

	public static decimal ReadDecimal(byte[] array, int offs) {
		// Decimals take 16 bytes: the four GetBits ints (low, mid, high, flags), each big-endian.
		int[] parts = new int[4];
		parts[0] = AxUtil.ReadInt32(array, offs     );
		parts[1] = AxUtil.ReadInt32(array, offs +  4);
		parts[2] = AxUtil.ReadInt32(array, offs +  8);
		parts[3] = AxUtil.ReadInt32(array, offs + 12);
		return new decimal(parts);
	}

	public static void WriteDecimal(byte[] array, int offs, decimal x) {
		int[] parts = decimal.GetBits(x);
		AxUtil.WriteInt32(array, offs     , parts[0]);
		AxUtil.WriteInt32(array, offs +  4, parts[1]);
		AxUtil.WriteInt32(array, offs +  8, parts[2]);
		AxUtil.WriteInt32(array, offs + 12, parts[3]);
	}

	/// <summary>
	/// Dates take 4 bytes: a big-endian year, then month, then day.
	/// </summary>
	public static AxDate ReadDate(byte[] array, int offs) {
		return new AxDate(AxUtil.ReadInt16(array, offs), array[offs+2], array[offs+3]);
	}

	public static void WriteDate(byte[] array, int offs, AxDate d) {
		AxUtil.WriteInt16(array, offs, d.Year);
		array[offs + 2] = d.Month;
		array[offs + 3] = d.Day;
	}

	/// <summary>
	/// DateTimes take 7 bytes and are stored in UTC with whole seconds. Anything below a second is
	/// dropped, and reading converts back to local time.
	/// </summary>
	public static DateTime ReadDateTime(byte[] array, int offs) {
		int yr = (int)AxUtil.ReadInt16(array, offs);
		int mn = (int)array[offs + 2];
		int dy = (int)array[offs + 3];
		int hr = (int)array[offs + 4];
		int mi = (int)array[offs + 5];
		int sc = (int)array[offs + 6];
		DateTime utc = new DateTime(yr, mn, dy, hr, mi, sc, DateTimeKind.Utc);
		return utc.ToLocalTime();
	}

	public static void WriteDateTime(byte[] array, int offs, DateTime d) {
		d = d.ToUniversalTime();
		AxUtil.WriteInt16(array, offs, (short)d.Year);
		array[offs + 2] = (byte)d.Month;
		array[offs + 3] = (byte)d.Day;
		array[offs + 4] = (byte)d.Hour;
		array[offs + 5] = (byte)d.Minute;
		array[offs + 6] = (byte)d.Second;
	}

	public static bool ReadBool(byte[] array, int offs) {
		return (array[offs] != 0);
	}

	public static void WriteBool(byte[] array, int offs, bool b) {
		array[offs] = b ? (byte)1 : (byte)0;
	}

	//
	// Conversion routines between primitive types and blobs
	//

	public static byte[] ObjectToBlob(object obj) {
		BinaryFormatter f = new BinaryFormatter();
		MemoryStream mstrm = new MemoryStream();
		f.Serialize(mstrm, obj);
		mstrm.Close();
		// MemoryStream.ToArray still works after Close.
		return mstrm.ToArray();
	}

	public static object BlobToObject(byte[] blob) {
		if (blob == null || blob.Length == 0) { return null; }
		MemoryStream mstrm = new MemoryStream(blob);
		BinaryFormatter f = new BinaryFormatter();
		// Empty input and any deserialization failure both return null, so callers cannot tell a
		// bad blob from an absent one.
		try { return f.Deserialize(mstrm);
		} catch { return null; } // ignore errors, find only objects
	}

	//
	// Conversion routines between AxPrimitive and C# Types
	//

	/// <summary> Convert an Axis primitive name into a Primitive object </summary>
	public static AxPrimitive PrimitiveByName(string name) {
		// Matching is case-sensitive. Unknown names give AxPrimitive.NULL.
		if ("blob"    .Equals(name)) { return AxPrimitive.BLOB;     }
		if ("bool"    .Equals(name)) { return AxPrimitive.BOOL;     }
		if ("date"    .Equals(name)) { return AxPrimitive.DATE;     }
		if ("datetime".Equals(name)) { return AxPrimitive.DATETIME; }
		if ("decimal" .Equals(name)) { return AxPrimitive.DECIMAL;  }
		if ("double"  .Equals(name)) { return AxPrimitive.DOUBLE;   }
		if ("handle"  .Equals(name)) { return AxPrimitive.HANDLE;   }	// not allowed as prop type
		if ("int16"   .Equals(name)) { return AxPrimitive.INT16;    }
		if ("int32"   .Equals(name)) { return AxPrimitive.INT32;    }
		if ("int64"   .Equals(name)) { return AxPrimitive.INT64;    }
		if (KEY       .Equals(name)) { return AxPrimitive.KEY;      }	// not allowed as prop type
		if ("string"  .Equals(name)) { return AxPrimitive.STRING;   }
		if ("uint8"   .Equals(name)) { return AxPrimitive.UINT8;    }
		return AxPrimitive.NULL;
	}

	/// <summary> Convert an AxPrimitive to the corresponding Type object </summary>
	public static System.Type PrimitiveToType(AxPrimitive p) {
		// KEY and INT32 both map to int, but TypeToPrimitive maps int back to INT32 only, so KEY
		// does not survive the round trip.
		if (p == AxPrimitive.KEY)      { return typeof(int);         }
		if (p == AxPrimitive.INT16)    { return typeof(short);       }
		if (p == AxPrimitive.INT32)    { return typeof(int);         }
		if (p == AxPrimitive.INT64)    { return typeof(long);        }
		if (p == AxPrimitive.STRING)   { return typeof(string);      }
		if (p == AxPrimitive.BLOB)     { return typeof(byte[]);      }
		if (p == AxPrimitive.BOOL)     { return typeof(bool);        }
		if (p == AxPrimitive.DATE)     { return typeof(AxDate);      }
		if (p == AxPrimitive.DATETIME) { return typeof(DateTime);    }
		if (p == AxPrimitive.DECIMAL)  { return typeof(decimal);     }
		if (p == AxPrimitive.DOUBLE)   { return typeof(double);      }
		if (p == AxPrimitive.UINT8)    { return typeof(byte);        }
		// NULL and HANDLE have no C# type.
		return null;
	}

	/// <summary> Convert a C# Type to the corresponding AxPrimitive object </summary>
	public static AxPrimitive TypeToPrimitive(System.Type t) {
		if (t == typeof(short   )) { return AxPrimitive.INT16;    }
		if (t == typeof(int     )) { return AxPrimitive.INT32;    }
		if (t == typeof(long    )) { return AxPrimitive.INT64;    }
		if (t == typeof(string  )) { return AxPrimitive.STRING;   }
		if (t == typeof(byte[]  )) { return AxPrimitive.BLOB;     }
		if (t == typeof(bool    )) { return AxPrimitive.BOOL;     }
		if (t == typeof(AxDate  )) { return AxPrimitive.DATE;     }
		if (t == typeof(DateTime)) { return AxPrimitive.DATETIME; }
		if (t == typeof(decimal )) { return AxPrimitive.DECIMAL;  }
		if (t == typeof(double  )) { return AxPrimitive.DOUBLE;   }
		if (t == typeof(byte    )) { return AxPrimitive.UINT8;    }
		return AxPrimitive.NULL;
	}

	public static string CreateString(int length) { return "".PadLeft(length); }
	public static byte[] CreateBlob(int length) { return new byte[length]; }

	/// <summary> Create a "default" instance of the requested type </summary>
	public static object CreateDefaultValue(AxPrimitive prim, AxProperty prop) {
		// Starts from the empty-string conversion, which is zero, blank, or the current time for
		// DATETIME.
		object val = AxUtil.Convert("", prim);
		// if restricted range, and we're numeric, and MinValue is in range, make that the default
		if (prop != null) {
			if (prop.MinLength > 0) {
				// A minimum length makes the default that many spaces, or that many zero bytes for
				// a blob.
				if      (prim == AxPrimitive.STRING) { val = AxUtil.CreateString(prop.MinLength); }
				else if (prim == AxPrimitive.BLOB)   { val = AxUtil.CreateBlob(  prop.MinLength); }
			}
			// A positive minimum (say 10) or a negative maximum becomes the default, so a numeric
			// default stays inside the range.
			if (prop.MinValue > 0 && IsPrimitiveNumeric(prim)) {
				val = AxUtil.Convert(prop.MinValue, val.GetType());
			} else if (prop.MaxValue < 0 && AxUtil.IsPrimitiveNumeric(prim)) {
				val = AxUtil.Convert(prop.MaxValue, val.GetType());
			}
		}
		return val;
	}

	/// <summary> Return an "incremented" version of passed object </summary>
	/// <remarks> Increments only limited set of primitive objects </remarks>
	public static object IncrementPrimitive(AxPrimitive p, Object o) {
		// Each result is the smallest step above the input: one extra char for a string, one day
		// for a date, one 100 ns tick for a DateTime.
		if (p == AxPrimitive.STRING)   { return ((string)   o) + '\x0001'; }
		// The short and byte casts wrap in an unchecked context, so 32767 becomes -32768 and 255
		// becomes 0. int and long wrap the same way.
		if (p == AxPrimitive.INT16)    { return (short)(((short)o) + 1);  }
		if (p == AxPrimitive.INT32)    { return ((int)      o) +   1;      }
		if (p == AxPrimitive.INT64)    { return ((long)     o) +   1;      }
		if (p == AxPrimitive.DATE)     { AxDate d = (AxDate)o;             // can't just add since it's immutable
		                                 DateTime dt = d.ToDateTime();
		                                 return new AxDate(dt.AddDays(1));
		                                                                   }
		if (p == AxPrimitive.DATETIME) { return ((DateTime) o).AddTicks(1); }
		if (p == AxPrimitive.UINT8)    { return (byte)(((byte)o) + 1);      }
		// KEY, BLOB, BOOL, DOUBLE and DECIMAL all reach this throw.
		throw new Exception("Cannot increment floating point or bool types");
	}

	/// <summary> Returns a string version of a primitive value </summary>
	/// <remarks> Defined only for standard primitive objects of non-array types </remarks>
	public static string PrimitiveValueToString(Object o) {
		if (o == null)              { return ""; }
		if (o is DateTime)          { DateTime d = (DateTime)o;
		                              return d.ToString("s"); }	// sortable time with hh:mm:ss
		if (o is AxDate)            { AxDate d = (AxDate)o;
		                              if (d.IsBlank) { return ""; }
		                              return ((AxDate)o).ToDateTime().ToString("yyyy-MM-dd"); }
		if (o is bool)              { return (((bool)o) ? "true" : "false");            }
		return o.ToString();
	}

	/// <summary> Determine if an AxPrimitive has a numeric value </summary>
	public static bool IsPrimitiveNumeric(AxPrimitive prim) {
		return prim == AxPrimitive.UINT8  || prim == AxPrimitive.INT16  || prim == AxPrimitive.INT32 ||
		       prim == AxPrimitive.INT64  || prim == AxPrimitive.DOUBLE || prim == AxPrimitive.DECIMAL;
	}

	/// <summary> Determine if a property is valid for a given value </summary>
	/// <remarks> Checks primitive, min/max length/value, uppercase restrictions </remarks>
	public static bool IsValidValue(AxProperty prop, object val) {
		if (val == null) { return false; }
		AxPrimitive prim = AxUtil.PrimitiveByName(prop.TypeName);
		if (prim == AxPrimitive.NULL) { return false; }
		return IsValidValue(prim, prop, val);
	}

	/// <summary> Determine if a property is valid for a given value </summary>
	/// <remarks> Checks primitive, min/max length/value, uppercase restrictions </remarks>
	public static bool IsValidValue(AxPrimitive prim, AxProperty prop, object val) {
		if (val == null) { return false; }
		if (val.GetType() != AxUtil.PrimitiveToType(prim)) { return false; }
		// check restrictions (not all of these apply to all types)
		if (prim == AxPrimitive.STRING) {
			int len = ((string)val).Length;
			if (len < prop.MinLength || len > prop.MaxLength) { return false; }
			if (prop.UpperCase && ContainsLowerCase((string)val)) { return false; } 
		} else
		if (prim == AxPrimitive.BLOB) {
			int len = ((byte[])val).Length;
			if (len < prop.MinLength || len > prop.MaxLength) { return false; }
		}
		if (prop.RestrictRange) {
			// Range limits are compared as long, so a double or decimal is rounded first; 9.6 is
			// checked as 10.
			long l = System.Convert.ToInt64(val);
			long min = prop.MinValue;
			if (min.CompareTo(l) > 0) { return false; }
			if (prop.MaxValue.CompareTo(l) < 0) { return false; }
		}
		return true;
	}

	//
	// Conversion routines between Types and String versions
	//

	/// <summary> Convert an object to C# type </summary>
	public static object Convert(object value, AxPrimitive prim) {
		return Convert(value, AxUtil.PrimitiveToType(prim));
	}

	/// <summary> Dumb converter that restricts nulls and converts empty strings to default type </summary>
	public static object Convert(object value, System.Type toType) {
		if (value == null                 ) { 
			throw new Exception("Can't convert null to a primitive type"); }
		if (toType == value.GetType()     ) { return value; }
		// An empty string maps to the zero value of the target type. DateTime gets the current
		// local time. int and KEY reach the final return of int 0.
		if (value is string && ((string)value).Length == 0) {
			if      (toType == typeof(string  )) { return "";             }
			else if (toType == typeof(short   )) { return (short   )0;     }
			else if (toType == typeof(long    )) { return (long    )0;     }
			else if (toType == typeof(AxDate  )) { return new AxDate(0,0,0);}
			else if (toType == typeof(DateTime)) { return DateTime.Now;    }
			else if (toType == typeof(byte    )) { return (byte)0;         }
			else if (toType == typeof(bool    )) { return false;           }
			else if (toType == typeof(decimal )) { return new decimal(0);  }
			else if (toType == typeof(double  )) { return 0.0;             }
			else if (toType == typeof(byte[]  )) { return new byte[0];     }
			return 0;
		}
		if (value is AxDate) {
			if (toType == typeof(DateTime)) { AxDate d = (AxDate)value;
			                                  return d.ToDateTime();        }
			if (toType == typeof(string  )) { return ((AxDate)value).ToString("s"); }	// sortable
		}
		if (value is DateTime) {
			if (toType == typeof(AxDate  )) { return new AxDate((DateTime)value); }
			if (toType == typeof(string  )) { return ((DateTime)value).ToString("s"); }	// sortable
		}
		if (value is string) {
			string s = (string)value;
			// Only the first char decides, case-insensitively: "Yes", "true" and "1x" give true,
			// and everything else gives false.
			if (toType == typeof(bool    )) { if (s.Length == 0) { return false; }
			                                  char c = Char.ToLower(s[0]);
			                                  return (c == 'y' || c == 't' || c == '1'); }
			if (toType == typeof(AxDate  )) { return new AxDate(DateTime.Parse(s, CultureInfo.InvariantCulture)); }
			if (toType == typeof(DateTime)) { return DateTime.Parse(s, CultureInfo.InvariantCulture); }
		}
		object o;
		// Any other pairing goes through System.Convert, and failures are rethrown with both type
		// names.
		try { o = System.Convert.ChangeType(value, toType);
		} catch { throw new Exception("Type conversion not allowed: "+value.GetType().Name+" -> "+toType.Name); }
		return o;
	}

	/// <summary> Joins ArrayList elements with the given delimiter into a single string </summary>
	public static string JoinElements(ArrayList a, string delim) {
		StringBuilder sb = new StringBuilder();
		bool first = true;
		foreach (object o in a) {
			// Null entries are skipped without an empty slot: [a, null, b] joins to "a,b".
			if (o == null) { continue; }
			if (! first) { sb.Append(delim); }
			first = false;
			sb.Append(o.ToString());
		}
		return sb.ToString();
	}

	/// <summary> Joins list of strings with the given delimiter into a single string </summary>
	public static string JoinElements(List<string> a, string delim) {
		StringBuilder sb = new StringBuilder();
		bool first = true;
		foreach (string s in a) {
			if (s == null) { continue; }
			if (! first) { sb.Append(delim); }
			first = false;
			sb.Append(s);
		}
		return sb.ToString();
	}

	/// <summary> Tests for equality between two byte arrays </summary>
	public static bool ArraysEqual(byte[] a, byte[] b) {
		// Two null arrays are equal; one null array never equals a non-null one.
		if (a == null) { return (b == null); }
		if (b == null) { return (a == null); }
		if (a.Length != b.Length) { return false; }
		for (int i=0; i<a.Length; i++) {
			if (a[i] != b[i]) { return false; }
		}
		return true;
	}

	/// <summary> Convert fish elements for datetime properties to UTC times </summary>
	public static void FishTimes_LocalToUTC(Hashtable fish, List<AxFieldInfo> fis) {
		foreach (AxFieldInfo fi in fis) {
			if (fi.ExtPrimitive == AxPrimitive.DATETIME && fish.ContainsKey(fi.Name)) {
				// Converts in place. A value stored under a DATETIME field name must be a DateTime
				// or the cast throws.
				fish[fi.Name] = ((DateTime)fish[fi.Name]).ToUniversalTime();
			}
		}
	}

	/// <summary> Convert fish elements for datetime properties to local times </summary>
	public static void FishTimes_UTCToLocal(Hashtable fish, List<AxFieldInfo> fis) {
		foreach (AxFieldInfo fi in fis) {
			if (fi.ExtPrimitive == AxPrimitive.DATETIME && fish.ContainsKey(fi.Name)) {
				fish[fi.Name] = ((DateTime)fish[fi.Name]).ToLocalTime();
			}
		}
	}

	/// <summary> Split comma- or semicolon-delimited string into trimmed pieces </summary>
	/// <remarks> Skips all empty strings that result from the split </remarks>
	public static string[] SplitTrimCommaDelimString(string s) {
		// Empty entries are removed before trimming, so a whitespace-only piece such as " " in "
		// ,x" comes back as "".
		string[] pieces = s.Split(AxUtil.SPLITBY_COMMASEMICOLON, StringSplitOptions.RemoveEmptyEntries);
		for (int i=0; i<pieces.Length; i++) { pieces[i] = pieces[i].Trim(); }
		return pieces;
	}

	/// <summary> Replace case-insensitive substring by actual substring </summary>
	public static string StringReplaceNoCase(string original, string pattern, string replacement) {
		int position0 = 0, pattern0 = 0, position1 = 0;
		int origlen = original.Length;
		int patlen = pattern.Length;
		int replen = replacement.Length;
		if (patlen == 0) { return original; }
		string upperString = original.ToUpper(), upperPattern = pattern.ToUpper();

		//  compute the output length so that we can allocate a max sized array:
		int matchexpansion = origlen/patlen * (replen-patlen);
		int maxgrow = Math.Max(0, matchexpansion);

		char[] newInstrChars = new char[origlen  + maxgrow];
		while ((pattern0 = upperString.IndexOf(upperPattern, position0)) != -1) {
			for (int r = position0; r < pattern0; ++r) {
				newInstrChars[position1++] = original[r];
			}
			for (int r = 0; r < replen; ++r) {
				newInstrChars[position1++] = replacement[r];
			}
			position0 = pattern0 + pattern.Length;
		}

		// Every match moves position0 past at least one char, so it is still 0 only when nothing
		// matched.
		if (position0 == 0) { return original; }
		for (int r = position0; r < origlen; ++r) {
			newInstrChars[position1++] = original[r];
		}

		return new String(newInstrChars, 0, position1);
	}

	public static void AppendXmlNode(XmlDocument doc, XmlNode appendto, string nodename, string val) {
		// Null and empty values write no node, and GetXmlNodeText returns "" for a missing node,
		// so both read back as "".
		if (val == null || val.Length == 0) { return; }
		XmlNode n = doc.CreateNode(XmlNodeType.Element, nodename, null);
		n.InnerText = val;
		appendto.AppendChild(n);
	}

	public static void AppendXmlNode(XmlDocument doc, XmlNode appendto, string nodename, bool val) {
		AppendXmlNode(doc, appendto, nodename, val ? "true" : "false");
	}

	public static void AppendXmlNode(XmlDocument doc, XmlNode appendto, string nodename, long val) {
		AppendXmlNode(doc, appendto, nodename, val.ToString());
	}

	/// <summary> Returns the contents of the given parent node's child, or "" if there is none </summary>
	public static string GetXmlNodeText(XmlNode parent, string nodeName) {
		return GetXmlNodeText(parent, nodeName, "");
	}

	public static string GetXmlNodeText(XmlNode parent, string nodeName, string defaultValue) {
		// The indexer returns the first child element with that name.
		XmlNode n = parent[nodeName];
		if (n == null) { return defaultValue; }
		return n.InnerText.Trim();
	}

	public static bool GetXmlNodeBool(XmlNode parent, string nodeName) {
		XmlNode n = parent[nodeName];
		if (n == null) { return false; }
		// Exact, case-sensitive and untrimmed match on "true", the form written by the bool
		// AppendXmlNode.
		return "true".Equals(n.InnerText);
	}

	/// <summary> Replace an involved AxisID, optionally only at the beginning of a built string </summary>
	public static bool UpdateAxisID(ref string s, string fromID, string toID, bool beginningOnly) {
		if (s == null) { return false; }
		// The trailing dot keeps "AB" from matching inside "ABC.x".
		string axid = fromID+".";
		if (beginningOnly) {
			// The substring keeps the dot, so "OLD.name" becomes "NEW.name".
			if (s.StartsWith(axid)) { s = toID+s.Substring(fromID.Length); return true; }
			return false;
		}
		if (! s.Contains(axid)) { return false; }
		s = s.Replace(axid, toID+".");
		return true;
	}

	/// <summary> Replace an involved AxisID, optionally only at the beginning of a built string </summary>
	public static bool UpdateAxisID(List<string> slist, string fromID, string toID, bool beginningOnly) {
		if (slist == null) { return false; }
		bool found = false;
		for (int i=0; i<slist.Count; i++) {
			string s = slist[i];
			bool res = UpdateAxisID(ref s, fromID, toID, beginningOnly);
			if (res) { slist[i] = s; }
			found |= res;
		}
		return found;
	}

	/// <summary> Replace an involved AxisID, for a string expression (only single strings at a time) </summary>
	public static bool UpdateAxisIDInExpression(ref string s, string fromID, string toID) {
		if (s == null) { return false; }
		// Only IDs prefixed with '#' are rewritten in expressions.
		string axid = "#"+fromID+".";
		if (! s.Contains(axid)) { return false; }
		s = s.Replace(axid, "#"+toID+".");
		return true;
	}

	//
	// Timing and debugging methods
	//

	public static ArrayList PerformanceList = new ArrayList();
	public static void PerformanceTick(string s) { PerformanceList.Add(s+": "+DateTime.Now.Ticks); }

	public static Random DebugRandomizer = new Random();
	/// <summary> Throws an exception with a probability of 1/N </summary>
	public static void Debug_RandomException2(int onceInNTimes, string message) {
		// Next(n) returns 0..n-1, so n = 1 always throws and n = 4 throws about a quarter of the
		// time.
		if (DebugRandomizer.Next(onceInNTimes) == 0) {
			throw new Exception(message);
		}
	}

	/// <summary> Debugging: writes a file in c:\temp with string contents and an optional exception </summary>
	public static void DebugWriteErrorFile(string filename, bool append, bool tempDir, string contents, Exception ex) {
		StreamWriter wtr = new StreamWriter(Path.Combine(tempDir ? "c:\\temp" : AppDomain.CurrentDomain.BaseDirectory, filename), append);
		wtr.WriteLine(DateTime.Now);
		if (contents != null) { wtr.WriteLine(contents); }
		if (ex != null) {
			wtr.WriteLine(ex.Message);
			wtr.WriteLine(ex.StackTrace);
			if(ex.InnerException != null) {
				wtr.WriteLine("Inner: "+ex.InnerException.Message);
			}
		}
		wtr.WriteLine();
		wtr.Close();
	}
}

}
