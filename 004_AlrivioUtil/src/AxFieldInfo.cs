/*
 * Pairs a field name with a primitive and a property, and compares and hashes by name alone, so
 * two infos with the same Name count as the same entry in a set or dictionary.
 */
using System;

namespace Alrivio.Util {
[Serializable]
public class AxFieldInfo {

    public string Name;
    public AxPrimitive ExtPrimitive;
    public AxProperty Property;

    public AxFieldInfo() {
        // default
    }

    public AxFieldInfo(string name, AxPrimitive prim, AxProperty prop) {
        Name = name;
        ExtPrimitive = prim;
        Property = prop;
    }

    public override bool Equals(object obj) {
        return (obj is AxFieldInfo) && ((AxFieldInfo)obj).Name.Equals(Name);
    }

    public override int GetHashCode() {
        return Name.GetHashCode();
    }
}

}
