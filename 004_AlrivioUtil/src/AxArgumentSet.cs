using System;
using System.Collections.Generic;

namespace Alrivio.Util
{
    // A parameter argument set
    public class AxArgumentSet
    {
        // The index operator for arg sets
        // Values are always indexed in lower case regardless of case in param names
        public object this[String name] {
            get {
                if (name == null) {
                    throw new Exception("Attempt to use a null parameter name");
                }
                // The setter stores names lower-cased, so the getter lower-cases too; "Id" and
                // "ID" are the same entry.
                name = name.ToLower();
                if (!dict.ContainsKey(name)) {
                    return null;
                }
                return dict[name];
            }
            set {
                // Null values are refused, so a null read always means the name was never set.
                if (name == null || value == null) {
                    throw new Exception("Attempt to store a null parameter name or value");
                }
                name = name.ToLower();
                dict[name] = value;
            }
        }

        private Dictionary<string, object> dict = new Dictionary<string, object>();
    }
}
