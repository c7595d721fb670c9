using System;
using System.Collections;
using System.Text;

namespace Alrivio.Util {
/* * * * * * * * * * * * * * * * * * * * *\
*  A X   P A R A M E T E R               *
\* * * * * * * * * * * * * * * * * * * * */

/// <summary> An AxParameter is a strongly typed method parameter or tag name/value </summary>
[Serializable]
public class AxParameter {
	private bool						isMultiple;
	private bool						isReference;
	private AxPrimitive					primitive;
	private string						name;
	private string						prompt;
	private string						refAxisType;
	private string						displayType;
	private object						valu;

	public AxParameter(string name, string prompt, bool isMulti, bool isRef,
			AxPrimitive primitive, string refAxisType, string displayType) {
		// A reference axis type is required only when isRef is set. The display type may be null.
		// The value starts unset.
		if (name == null || prompt == null || primitive == AxPrimitive.NULL ||
				(isRef && refAxisType == null)) {
			throw new Exception("Attempt to add parameter with null name, prompt, or type");
		}
		// Only the space character is rejected; other whitespace passes.
		if (name.Contains(" ")) {
			throw new Exception("Attempt to add parameter name that includes whitespace");
		}
		this.name				= name;
		this.prompt				= prompt;
		this.isMultiple			= isMulti;
		this.isReference		= isRef;
		this.primitive			= primitive;
		this.refAxisType		= refAxisType;
		this.displayType		= displayType;
	}

	//
	// Equality tests
	//

	/// <summary> Tests if parameters have the same type and value </summary>
	public bool TypeEquals(AxParameter p2) {
		if (this.isReference == p2.isReference &&
			this.isMultiple == p2.isMultiple &&
			this.primitive == p2.primitive) {
			// The referenced axis type matters only for reference parameters. Name, prompt and
			// display type never take part in type equality.
			if (this.isReference) {
				if (this.refAxisType != p2.refAxisType) { return false; }
			}
			return true;
		}
		return false;
	}

	/// <summary> Tests if parameters have the same type and value </summary>
	public bool ValueEquals(AxParameter p2) {
		if (! TypeEquals(p2)) { return false; }
		// An unset parameter is never equal to anything, not even another unset one.
		if (! IsSet || ! p2.IsSet) { return false; }
		// A single value must implement IComparable to compare at all, so two BLOB parameters
		// holding identical byte arrays are never value-equal.
		if (! isMultiple && ! (valu is IComparable)) { return false; }
		if (isMultiple) {
			ArrayList args = (ArrayList)valu;
			ArrayList args2 = (ArrayList)p2.valu;
			if (args.Count != args2.Count) { return false; }
			// Sorting reorders both parameters' stored lists in place, so insertion order is lost
			// after any multi-valued comparison.
			args.Sort();
			args2.Sort();
			for (int i = args.Count - 1; i >= 0; i--) {
				if (! ((IComparable)args[i]).Equals(args2[i])) { return false; }
			}
			return true;
		}
		return ((IComparable)valu).Equals(p2.valu);
	}

	/// <summary> Repopulates the parm with an empty value </summary>
	public void Clear() { this.valu = null; }

	//
	// Checking methods
	//

	/// <summary> Checks if a parameter is multi-valued and throws if it doesn't match the argument </summary>
	public void CheckMulti(bool isMulti) {
		if ( isMultiple && !isMulti ) { throw new Exception(
			"A multi-valued parameter was found when a single-valued parameter was expected"); }
		if (!isMultiple &&  isMulti ) { throw new Exception(
			"A single-valued parameter was found when a multi-valued parameter was expected"); }
	}

	/// <summary> Checks if the parameter has a non-null arg value </summary>
	public bool IsSet {
		get { return (valu != null); }
	}

	//
	// Properties
	//

	/// <summary> True if argument is a multi-valued type </summary>
	public bool					IsMultiple	{ get { return isMultiple;  } }

	/// <summary> True if argument is a reference type </summary>
	public bool					IsReference	{ get { return isReference; } }

	/// <summary> Primitive/key type </summary>
	public AxPrimitive			Primitive	{ get { return primitive;   } }

	/// <summary> Name of the parameter </summary>
	public string				Name		{ get { return name;        } }

	/// <summary> Transient field that holds the parameter's prompt </summary>
	public string				Prompt		{ get { return prompt;      } }

	/// <summary> Axis class name for reference type </summary>
	public string RefAxisType {
		get { return refAxisType; }
		// Null is refused only for reference parameters.
		set { if (isReference && value == null) { throw new Exception(
			"Attempt to set reference parameter type to null"); } refAxisType = value;
		}
	}

	/// <summary> The type name of the parameter (visible to user) </summary>
	public string				DisplayType	{ get { return displayType; } }

	//
	// Methods
	//

	/// <summary> Get and set single-valued parameters </summary>
	public object SingleValue {
		get {
			CheckMulti(false);
			if (valu == null) {
				throw new Exception("Attempt to access null parameter value");
			}
			return valu;
		}
		set {
			CheckMulti(false);
			if (value == null) {
				throw new Exception("Attempt to set null parameter value");
			}
			Type valueType = AxUtil.PrimitiveToType(primitive);
			// Values of the exact mapped type are stored as given. Other values are coerced only
			// for numeric and KEY parameters; an int 5 set on an INT64 parameter is stored as 5L.
			// Any other mismatch throws.
			if (value.GetType() == valueType) {
				this.valu = value;
			} else if (AxUtil.IsPrimitiveNumeric(primitive) ||
				primitive == AxPrimitive.KEY) {
				this.valu = AxUtil.Convert(value, valueType);
			} else {
				throw new Exception("Attempt to set a parameter to the wrong type");
			}
		}
	}

	/// <summary> Get and set multi-valued parameters </summary>
	public ArrayList MultiValue {
		get {
			CheckMulti(true);
			if (valu == null) {
				throw new Exception("Attempt to access null parameter value");
			}
			// Returns a copy, so editing the result leaves the stored list unchanged.
			return new ArrayList((ArrayList)valu);
		}
		set {
			CheckMulti(true);
			if (value == null) {
				throw new Exception("Attempt to set null parameter value");
			}
			Type valueType = AxUtil.PrimitiveToType(primitive);
			// Unlike SingleValue, no coercion is done here: every element must be non-null and of
			// exactly the mapped type. An empty list is accepted and counts as set.
			foreach (object o in value) {
				if (o == null) {
					throw new Exception("Attempt to set null parameter value");
				}
				if (o.GetType() != valueType) {
					throw new Exception("Attempt to set a parameter to the wrong type");
				}
			}
			// The list is copied so that later changes to the caller's list do not reach this
			// parameter.
			this.valu = new ArrayList(value);
		}
	}

	/// <summary> Create a copy of this AxParameter, with its own private value(s) </summary>
	/// <remarks> If someone passes in an AxParameter, they don't want to trash it </remarks>
	public AxParameter Clone() {
		AxParameter ret = (AxParameter)this.MemberwiseClone();
		// Only a multi-valued list gets its own copy. A single byte[] value is still shared
		// between the original and the clone.
		if (this.valu is ArrayList) {
			ret.valu = new ArrayList((ArrayList)this.valu);
		}
		return ret;
	}

	/// <summary> Returns the parameter's value as a string </summary>
	public override string ToString() {
		if (IsSet) {
			if (isMultiple) {
				return AxUtil.JoinElements((ArrayList)valu, ",");
			} else {
				return valu.ToString();
			}
		} else {
			return "";
		}
	}
}


}
