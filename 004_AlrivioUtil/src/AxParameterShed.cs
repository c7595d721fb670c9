using System;
using System.Collections.Generic;

namespace Alrivio.Util {
[Serializable]
public class AxParameterShed {

/// <summary>
/// Add keeps the names in this list unique, ignoring case, and keeps them in the order they were
/// added.
/// </summary>
protected List<AxParameter> plist = new List<AxParameter>();
[NonSerialized]
protected OptionalFilterList optionalFilters = new OptionalFilterList();

/// <summary>
/// optionalFilters is not serialized, so it is null after deserialization, and this getter creates
/// an empty list again on first use.
/// </summary>
public OptionalFilterList OptionalFilters {
    get {
        if (optionalFilters == null) {
            optionalFilters = new OptionalFilterList();
        }
        return optionalFilters;
    }
}

public void Add(AxParameter ap, bool checkInconsistentType, bool overwrite) {

    // See if the parameter already exists
    AxParameter existing = this.Get(ap.Name, false);
    if (existing != null) {
        // The type check runs even when overwrite is false, so a clash can throw where no change
        // would be made.
        if (checkInconsistentType && !existing.TypeEquals(ap)) {
            throw new Exception("Two parameters with the same name must have the same type: " + ap.Name);
        }
        if (!overwrite) {
            return;
        }
        // Overwriting removes the old entry and appends the new one, so a replaced parameter moves
        // to the end of the list.
        plist.Remove(existing);
    }

    plist.Add(ap);
}

public void Add(AxParameterShed p2, bool checkInconsistentType, bool overwrite) {
    foreach (AxParameter p in p2.plist) {
        // Each parameter from p2 is cloned and merged in p2's order, with the same rules as a
        // single Add.
        Add(p.Clone(), checkInconsistentType, overwrite);
    }
}

public void Add(AxParameterShed p2, string name, bool checkInconsistentType) {
    // If p2 has no parameter of this name, nothing happens; if it has one, it always overwrites.
    AxParameter p = p2.Get(name, false);
    if (p != null) {
        Add(p.Clone(), checkInconsistentType, true);
    }
}

public void Clear() {
    plist.Clear();
}

public int Count {
    get {
        return plist.Count;
    }
}

public AxParameter Get(String name, bool throwException) {
    foreach (AxParameter p in plist) {
        // The comparison ignores case, so "Width" finds a parameter named "width"; the first match
        // is returned.
        if (String.Compare(p.Name, name, true) == 0) {
            return p;
        }
    }

    if (throwException) {
        throw new Exception("Parameter not found: " + name);
    }
    return null;
}

public string[] GetNames() {
    string[] results = new string[plist.Count];
    for (int i = 0; i != results.Length; ++i) {
        AxParameter p = plist[i];
        results[i] = p.Name;
    }
    return results;
}

public bool IsResolved() {
    foreach (AxParameter p in plist) {
        if (!p.IsSet) {
            return false;
        }
    }
    // A shed with no parameters counts as resolved.
    return true;
}

public void Remove(string name) {
    AxParameter p = this.Get(name, false);
    if (p == null) {
        return;
    }

    plist.Remove(p);
}

public virtual bool TraverseAxisIDs(string oldID, string newID) {
    bool changed = false;

    foreach (AxParameter p in plist) {

        string refType = p.RefAxisType;
        if (refType != null) {
            // With |= the update still runs for every parameter after the first change, and
            // changed reports whether any of them changed.
            changed |= AxUtil.UpdateAxisID(ref refType, oldID, newID, true);
            p.RefAxisType = refType;
        }
    }

    return changed;
}

// Applies the current values from an arg set to the (untyped) parameters, when possible
public void Apply(AxArgumentSet us) {

    foreach (AxParameter p in plist) {

        object o = us[p.Name];
        // An argument is a single value, so a multi-valued parameter keeps its values.
        if (o != null && !p.IsMultiple) {
            // The datatype isn't checked here: the SingleValue setter converts a numeric value
            // and refuses a value of another type.
            p.SingleValue = o;
        }
    }
}

}

}
